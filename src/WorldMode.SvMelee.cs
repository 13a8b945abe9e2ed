/*
 * Runs the player's primary mouse action each frame: it picks between striking a nearby target and
 * mining the aimed block, then applies the strike. SvPrimary asks SvFindMelee for the best fighter
 * or animal, which scores each one with SvMeleeScore within the reach from SvMeleeReach.
 * SvMeleeHit then takes its numbers from SvMeleeStats and routes damage to Fighter.TakeHit or
 * SvHitAnimal. The attack cooldown and swing-animation fields are shared between SvPrimary and
 * SvMeleeHit. The file also adds plant and crafting-station boxes, box colliders and light points
 * to a mesh output.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        private void SvPrimary(bool cursorFree)
        {
            // The cooldown drains before any early return, so it keeps counting down while the
            // button is up. It may go negative, which every check below treats as ready.
            svAtkCd -= Time.deltaTime;
            // Unscaled time is compared against the block deadline, so a changed timeScale does
            // not stretch the input block.
            if (!InputUtil.MouseHeld(0) || cursorFree || Time.unscaledTime <= KeyboardBrain.MouseBlockUntil) { SvStopMine(); return; }
            // This is true only on the press frame. It is used only for the empty swing at the
            // end, so holding the button with nothing in reach does not repeat swings.
            bool fire = InputUtil.MouseDown(0);
            // 맨손/도구/손에 든 블록 모두 — 가까이에 적이 있으면 채굴 대신 공격(마크처럼).
            int held = SvHeld;
            WorldMode.SvAnimal ba; float bd;
            // bd receives the score from SvMeleeScore, a surface gap with a possible 0.25 penalty,
            // not a centre distance.
            Fighter be = SvFindMelee(SvMeleeReach(held), out ba, out bd);
            bool meleeNear = be != null || ba != null;
            // 999 is the "no block" sentinel. It also matches SvFindMelee's miss value.
            float blockD = 999f;
            // This is the distance from the block's centre to the player's chest height (1.1 up).
            // It is a centre distance, while bd is a surface gap.
            if (svHasTarget && player != null) { blockD = (SvWorldOf(svTarget.x, svTarget.y, svTarget.z) + Vector3.one * 0.5f - (player.transform.position + Vector3.up * 1.1f)).magnitude; }
            // Melee wins when no block is targeted, or when the target scores within 0.4 of the
            // block. Example: block at 2.0, enemy at 2.3 gives an attack; enemy at 2.5 gives
            // mining.
            if (meleeNear && (!svHasTarget || bd <= blockD + 0.4f))
            {
                SvStopMine();                                                              // 블록 쪽이 확실히 더 가까울 때만 채굴 유지
                // While the cooldown runs, holding near an enemy only suppresses mining and lands
                // no hit.
                if (svAtkCd <= 0f) SvMeleeHit(be, ba, held);
            }
            else if (svHasTarget)
            {
                // 단발성 공격 모션(펀치/도구 휘두르기)을 보여 주는 중엔 채굴로 끊지 않는다.
                if (svAtkAnimT >= 0f && svAtkAnimT < svAtkAnimDur) { return; }
                // svMiningNow is set before SvMine, so mining resumes as soon as a swing animation
                // has finished.
                svMiningNow = true;
                SvMine();                                                                  // 클릭으로 시작한 채굴은 버튼을 떼기 전까지 계속된다
            }
            else { SvStopMine(); if (fire && svAtkCd <= 0f) SvMeleeHit(null, null, held); }   // 대상 없이 당겼을 때도 휘두르기 모션은 보여 준다
        }
        /// 가까운 범위의 근접 대상(레이 적중 또는 정면 원뿔 + 근접 반경, 플레이어/몬스터/동물).
        Fighter SvFindMelee(float reach, out WorldMode.SvAnimal animal, out float dist)
        {
            // These defaults are also the threshold: a candidate must score below 999 to be
            // picked, so a null result means nothing is in reach.
            animal = null; dist = 999f;
            if (player == null) return null;
            Camera cam = Camera.main; bool camOk = cam != null;
            // With a locked cursor the ray comes from the screen centre; otherwise it comes from
            // the mouse position. Without a main camera there is no ray and only the facing cone
            // applies.
            Ray ray = camOk ? cam.ScreenPointToRay((Cursor.lockState == CursorLockMode.Locked) ? new Vector2(Screen.width * 0.5f, Screen.height * 0.5f) : InputUtil.MousePos()) : default(Ray);
            Vector3 chest = player.transform.position + Vector3.up * 1.1f;
            // A facing with almost no horizontal length falls back to world forward, so the cone
            // test never uses a zero vector.
            Vector3 fwd = Combat.Flat(player.facing); fwd = fwd.sqrMagnitude > 0.001f ? fwd.normalized : Vector3.forward;
            Fighter best = null;
            foreach (Fighter f in fighters)
            {
                // Monsters on the player's team are skipped. Non-monsters count only when they are
                // remote players and CanPvp allows it, so local non-monster fighters are never
                // targeted.
                if (f == null || f == player || !f.IsAlive) continue;
                if (f.isMonster) { if (f.team == player.team) continue; }
                else if (!f.remotePlayer || !CanPvp(player, f)) continue;
                // The aim point height is bodyRadius × 1.6, clamped to 0.5–1.6. Example: radius
                // 0.5 puts it 0.8 above the feet.
                Vector3 c = f.transform.position + Vector3.up * Mathf.Clamp(f.bodyRadius * 1.6f, 0.5f, 1.6f);
                // Each fighter's hit radius is its body radius plus 0.35.
                float d = SvMeleeScore(camOk, ray, chest, fwd, c, f.bodyRadius + 0.35f, reach);
                if (d < dist) { dist = d; best = f; }
            }
            // Animals compete on the same dist after all fighters. A closer animal clears best, so
            // at most one of the return value and the animal output is non-null. Ties keep the
            // earlier candidate because the comparison is strict.
            foreach (WorldMode.SvAnimal a in svAnimals)
            {
                if (a == null || a.t == null) continue;
                // The hit radius depends on kind: 0 gives 0.75, 2 gives 0.6, and any other kind
                // gives 0.4. Only kind 0 is aimed higher (0.9 instead of 0.4).
                float rad = a.kind == 0 ? 0.75f : (a.kind == 2 ? 0.6f : 0.4f);
                Vector3 c = a.t.position + Vector3.up * (a.kind == 0 ? 0.9f : 0.4f);
                float d = SvMeleeScore(camOk, ray, chest, fwd, c, rad, reach);
                if (d < dist) { dist = d; best = null; animal = a; }
            }
            return best;
        }
        /// 근접 대상까지의 거리(없으면 999) — 레이 적중이거나 정면 원뿔·근접 반경 안일 때.
        static float SvMeleeScore(bool hasRay, Ray ray, Vector3 chest, Vector3 fwd, Vector3 center, float rad, float reach)
        {
            // The gap is the chest-to-centre distance minus the radius, floored at zero, so
            // standing inside the radius scores 0.
            float gap = Mathf.Max(0f, (center - chest).magnitude - rad);
            // Anything beyond reach is rejected before the ray or cone is tried.
            if (gap > reach) return 999f;
            if (hasRay)
            {
                // along is the target centre's depth along the ray. The next line needs it
                // positive, so targets behind the camera fail the ray test.
                Vector3 u = center - ray.origin; float along = Vector3.Dot(u, ray.direction);
                // The perpendicular distance from the ray must be under rad + 0.45. A ray hit
                // returns the plain gap.
                if (along > 0f && (u - ray.direction * along).magnitude < rad + 0.45f) return gap;
            }
            Vector3 dir = Combat.Flat(center - chest); float dm = dir.magnitude;
            // The cone fallback needs a vertical offset under 2, and either horizontal closeness
            // under 0.6 or a facing dot above 0.55. Short-circuiting means dir/dm is only
            // evaluated when dm ≥ 0.6, so it never divides by zero. The +0.25 makes a ray hit
            // outrank a cone-only hit: gap 1.4 scores 1.4 by ray and 1.65 by cone.
            if (Mathf.Abs(center.y - chest.y) < 2f && (dm < 0.6f || Vector3.Dot(dir / dm, fwd) > 0.55f)) return gap + 0.25f;
            return 999f;
        }
        /// 근접 타격(주먹/블록 쥠/도구) — 팔 휘두르기 애니.
        void SvMeleeHit(Fighter f, WorldMode.SvAnimal an, int held)
        {
            if (player == null) return;
            float dmg, cd, kb, launch; bool heavy; dmg = SvMeleeStats(held, out cd, out kb, out launch, out heavy);
            // Attack speed divides the base cooldown, and negative values count as zero. Example:
            // fist 0.36 with atkSpeed 0.2 gives 0.3.
            svAtkCd = cd / (1f + Mathf.Max(0f, player.atkSpeed));
            bool tool = SvItems.IsTool(held);
            if (tool) svAtkAnimKind = 2;
            else { svFistLeft = !svFistLeft; svAtkAnimKind = svFistLeft ? 1 : 0; }        // 맨손 — 왼손/오른손 교차 잽
            // Resetting svAtkAnimT to 0 starts the window in which SvPrimary refuses to start
            // mining. Tools hold it for 0.34 s, other swings for 0.24 s.
            svAtkAnimT = 0f; svAtkAnimDur = tool ? 0.34f : 0.24f; FpSvAttack(!tool && held == 0);
            Vector3 tp = Vector3.zero; if (f != null) tp = f.transform.position; else if (an != null) tp = an.t.position;
            // The player turns toward the target, except when it is almost directly above or
            // below, where the flat direction is too short to normalize.
            if (f != null || an != null) { Vector3 face = Combat.Flat(tp - player.transform.position); if (face.sqrMagnitude > 0.01f) player.facing = face.normalized; }
            Vector3 fwd = Combat.Flat(player.facing).normalized;
            // A swing with no target plays only a sound and returns, so tools do not wear on a
            // miss.
            if (f == null && an == null) { Sfx.Play(Snd.Dash, 0.18f, tool ? 0.9f : 1.35f, 0.08f); return; }                  // 헛스윙
            Color hueCol = (held == 0) ? new Color(1f, 0.92f, 0.75f) : SvItems.ItemColor(held);
            // The spark point sits at the target's aim height and is pulled 0.3 back toward the
            // player along the facing.
            Vector3 sp = ((f != null) ? f.transform.position + Vector3.up * Mathf.Clamp(f.bodyRadius * 1.6f, 0.5f, 1.6f) : an.t.position + Vector3.up * 0.5f) - fwd * 0.3f;
            // When TakeHit returns false, the method stops here: no sparks, shake, impact sound or
            // tool wear.
            if (f != null) { if (!f.TakeHit(new HitInfo { attacker = player, damage = dmg, knockback = fwd * kb, launch = launch, stun = (held == 0) ? 0.12f : 0.18f, heavy = heavy, fxColor = hueCol })) return; }
            else SvHitAnimal(an, dmg * player.DmgOut * (1f + SvNode(PHay) * 0.08f), fwd * kb * 0.12f);
            // Only the burst and ring are created inside the NetSync.Local scope; the shake and
            // sounds below are outside it.
            using (NetSync.Scope _ = NetSync.Local())
            {
                Fx.Burst(sp, (held == 0) ? new Color(1f, 1f, 1f, 0.9f) : hueCol, (held == 0) ? 7 : 10, 4.5f, 0.07f, 0.28f, 4f, 0.6f);
                Fx.Ring(sp, 0.15f, new Color(1f, 1f, 1f, 0.7f), 12, 3.2f, 0f, 0.08f, 0.22f);
            }
            Fx.Shake(heavy ? 0.16f : 0.09f, 0.08f);
            if (held == 0) { Sfx.Play(Snd.Slap, 0.42f, 1.05f + UnityEngine.Random.value * 0.2f); Sfx.Play(Snd.Hit, 0.35f, 1.25f, 0.06f); }
            else Sfx.Play(heavy ? Snd.Slam : Snd.Shoot, 0.5f, 1.05f, 0.08f);
            // Wear is applied only after a hit has landed on a fighter or animal.
            if (tool) SvWearOut(held);
        }
        /// 근접 타격(주먹/블록 쥠/도구)의 피해·쿨다운·넉백·띄움 — 장착 도구 등급이 반영된다.
        static float SvMeleeStats(int held, out float cd, out float kb, out float launch, out bool heavy)
        {
            // These defaults hold for every branch except those that set heavy or launch
            // themselves.
            heavy = false; launch = 2.2f;
            if (SvItems.IsTool(held))
            {
                // Each tool tier adds a percentage to the base damage. Example: kind 0 at tier 2
                // does 21 × 1.44 = 30.24.
                int tier = SvItems.ToolTier(held), kind = SvItems.ToolKind(held);
                if (kind == 0) { cd = 0.56f; kb = 6.5f; return 21f * (1f + 0.22f * tier); }
                // Kind 1 is the only heavy swing, which gives a larger screen shake and the slam
                // sound in SvMeleeHit.
                if (kind == 1) { cd = 0.62f; kb = 8.5f; heavy = true; launch = 3f; return 26f * (1f + 0.25f * tier); }
                // Every tool kind other than 0 and 1 shares this branch: fastest cooldown,
                // strongest knockback, lowest base damage.
                cd = 0.5f; kb = 10f; launch = 3.2f; return 16f * (1f + 0.2f * tier);
            }
            // An item id of 0 means an empty hand.
            if (held == 0) { cd = 0.36f; kb = 7.5f; return 18f; }                                      // 주먹
            cd = 0.42f; kb = 6f; return 14f;                                                          // 블록을 쥔 채 — 약한 훅
        }
        /// <summary>동물 타격 — 피해·도주, 짧은 넉백(바닥 위로), 죽으면 제거.</summary>
        void SvHitAnimal(WorldMode.SvAnimal a, float dmg, Vector3 push)
        {
            if (a == null || a.t == null) return;
            // Any hit sets flee to 6, even one that kills.
            Vector3 p = a.t.position; a.hp -= dmg; a.flee = 6f;
            // The pushed spot is converted to a block cell half a unit up, and a floor is searched
            // below it (search argument 3).
            Vector3 np = p + push; Vector3Int ci = SvBlockOf(np + Vector3.up * 0.5f);
            int fl = SvFloorBelow(ci.x, ci.y + 1, ci.z, 3);
            // The animal moves only if a floor is found and the cell above it is not water. Its
            // height snaps onto the floor top, so a push never leaves it floating or inside water;
            // otherwise it keeps its spot but still takes damage.
            if (fl >= 0 && SvGet(ci.x, fl + 1, ci.z) != (int)SvB.Water) a.t.position = new Vector3(np.x, svOrigin.y + fl + 1, np.z);
            using (NetSync.Scope _ = NetSync.Local()) Fx.Burst(p + Vector3.up * 0.6f, new Color(0.9f, 0.3f, 0.3f), 8, 3f, 0.08f, 0.4f, 9f, 0.6f);
            // The damage number is rounded for display only; hp keeps the fractional value.
            Fx.Text(Mathf.RoundToInt(dmg).ToString(), p + Vector3.up * 1.4f, Color.white, 0.6f, 0.7f);
            // SvAnimalDied runs before the object is destroyed. Removing the animal from svAnimals
            // keeps SvFindMelee from scoring it again.
            if (a.hp <= 0f) { SvAnimalDied(a); UnityEngine.Object.Destroy(a.t.gameObject); svAnimals.Remove(a); }
        }
        /// <summary>
        /// Bundles the mesh builder with the cell origin, so PlantBox can take one ref argument.
        /// </summary>
        private struct PlantCtx { public WorldMode.SvMB mb; public Vector3 p; public float j2; }
        /// <summary>
        /// Adds small coloured boxes for a decorative block, in cell-local units offset by the cell
        /// origin. Jitter values come from SvJit on world x/z, y and the seed, and tc is the
        /// block's top colour.
        /// </summary>
        static void SvPlant(WorldMode.SvMB mb, byte b, int x, int y, int z, int wx, int wz, int seed, WorldMode.SvMeshOut o)
        {
            PlantCtx l; l.mb = mb; l.p = new Vector3(x, y, z); float r = SvJit(wx, y, wz, seed), r2 = SvJit(wx + 7, y, wz - 3, seed); l.j2 = SvJit(wx - 5, y + 2, wz + 9, seed); Color tc = SvB.D[b].top;
            switch (b)
            {
                // 밑 덩굴
                case (byte)SvB.CaveVine:
                case (byte)SvB.CaveGlow:
                case (byte)SvB.CaveAlgae:
                    {
                        // Algae gets 3 strands up to 1.5 long. Vines and glow strands get 5, up to
                        // 0.7 and 0.75.
                        int n = (b == (byte)SvB.CaveAlgae) ? 3 : 5; float maxLen = (b == (byte)SvB.CaveAlgae) ? 1.5f : (b == (byte)SvB.CaveVine) ? 0.7f : 0.75f;
                        for (int a = 0; a < n; a++)
                        {
                            // Length is maxLen × (0.45 + 0.55 × jitter). The length jitter uses wx
                            // × a, so for strand 0 it does not depend on wx.
                            float fx = 0.12f + 0.7f * SvJit(wx + a * 3, y, wz - a, seed), fz = 0.12f + 0.7f * SvJit(wx - a, y + a, wz + a * 5, seed), ln = maxLen * (0.45f + 0.55f * SvJit(wx * a, y, wz + a, seed));
                            Color cc = (b == (byte)SvB.CaveAlgae) ? new Color(0.55f, 0.66f, 0.3f) : Color.Lerp(tc, new Color(0.62f, 0.85f, 0.35f), SvJit(wx, a, wz, seed) * 0.5f);
                            // Vines are two crossed flat boxes, one at 60% length and one at full
                            // length.
                            if (b == (byte)SvB.CaveVine) { PlantBox(fx - 0.18f, 0f, fz - 0.05f, fx + 0.18f, ln * 0.6f, fz + 0.05f, cc, 0.8f, false, ref l); PlantBox(fx - 0.05f, 0f, fz - 0.18f, fx + 0.05f, ln, fz + 0.18f, cc * 0.9f, 0.8f, false, ref l); }
                            else { PlantBox(fx - 0.04f, 0f, fz - 0.04f, fx + 0.04f, ln, fz + 0.04f, cc, 0.9f, false, ref l); }
                            // Only algae gets a brown cap on each strand tip.
                            if (b == (byte)SvB.CaveAlgae) { PlantBox(fx - 0.06f, ln, fz - 0.06f, fx + 0.06f, ln + 0.22f, fz + 0.06f, new Color(0.45f, 0.3f, 0.18f), 0.9f, false, ref l); }
                        }
                        break;
                    }
                case (byte)SvB.OreCoal: case (byte)SvB.OreIron: case (byte)SvB.OreCopper: case (byte)SvB.OreGold: case (byte)SvB.OreCrystal: case (byte)SvB.RuinSlab:
                    {
                        // The stem count is 2 + floor(r × 2). Example: r 0.3 gives 2 stems, r 0.7
                        // gives 3.
                        int n = 2 + (int)(r * 2f);
                        for (int a = 0; a < n; a++)
                        {
                            float bx = 0.2f + 0.6f * SvJit(wx + a, y, wz, seed + a), bz = 0.2f + 0.6f * SvJit(wx, y + a, wz + a, seed), h = 0.32f + 0.25f * SvJit(wx, y, wz + a * 2, seed);
                            PlantBox(bx - 0.025f, 0f, bz - 0.025f, bx + 0.025f, h, bz + 0.025f, new Color(0.3f, 0.6f, 0.25f), 0.9f, false, ref l);
                            PlantBox(bx - 0.1f, 0.06f, bz - 0.03f, bx + 0.02f, 0.1f, bz + 0.03f, new Color(0.35f, 0.66f, 0.28f), 0.9f, false, ref l);
                            float s = (b == (byte)SvB.RuinSlab) ? 0.05f : 0.09f;
                            // Each stem gets a stalk, a side leaf, a head in the block's top
                            // colour and a bright dot. RuinSlab heads are narrower (0.05
                            // half-width) and taller (0.22).
                            PlantBox(bx - s, h, bz - s, bx + s, h + ((b == (byte)SvB.RuinSlab) ? 0.22f : 0.08f), bz + s, tc, 0.9f, false, ref l);
                            PlantBox(bx - 0.03f, h + 0.06f, bz - 0.03f, bx + 0.03f, h + 0.11f, bz + 0.03f, (b == (byte)SvB.OreIron || b == (byte)SvB.OreCopper) ? new Color(1f, 0.75f, 0.2f) : new Color(1f, 0.95f, 0.6f), 0.9f, false, ref l);
                        }
                        break;
                    }
                // 심볼
                case (byte)SvB.RuinGolem: case (byte)SvB.RuinBolt: case (byte)SvB.RuinEye:
                    {
                        float len = (b == (byte)SvB.RuinEye) ? 0.46f : 0.4f; Color cc = (b == (byte)SvB.RuinEye) ? new Color(0.2f, 0.56f, 0.22f) : tc;
                        // Two stacked boxes are centred in the cell, the upper one 70% as wide and
                        // 10% brighter.
                        PlantBox(0.5f - len, 0f, 0.5f - len, 0.5f + len, 0.62f, 0.5f + len, cc, 0.25f, false, ref l);
                        PlantBox(0.5f - len * 0.7f, 0.5f, 0.5f - len * 0.7f, 0.5f + len * 0.7f, 0.82f, 0.5f + len * 0.7f, cc * 1.1f, 0.3f, false, ref l);
                        if (b == (byte)SvB.RuinGolem)
                        {
                            // Only RuinGolem gets 7 scattered dots, and every third one (a = 0, 3,
                            // 6) uses the second colour.
                            for (int a = 0; a < 7; a++) { float fx = 0.12f + 0.76f * SvJit(wx + a * 5, y, wz, seed), fz = 0.12f + 0.76f * SvJit(wx, y + a, wz + a * 3, seed), h = 0.2f + 0.5f * SvJit(wx, a, wz, seed); PlantBox(fx - 0.06f, h, fz - 0.06f, fx + 0.06f, h + 0.1f, fz + 0.06f, a % 3 == 0 ? new Color(0.35f, 0.25f, 0.8f) : new Color(0.9f, 0.15f, 0.25f), -1f, false, ref l); }
                        }
                        break;
                    }
                case (byte)SvB.RuinPyre:
                    {
                        // A thin post with two short arms at different heights on opposite sides.
                        PlantBox(0.47f, 0f, 0.47f, 0.53f, 0.45f, 0.53f, tc, 0.4f, false, ref l);
                        PlantBox(0.3f, 0.25f, 0.48f, 0.5f, 0.3f, 0.52f, tc, 0.4f, false, ref l);
                        PlantBox(0.5f, 0.35f, 0.48f, 0.72f, 0.4f, 0.52f, tc, 0.4f, false, ref l);
                        break;
                    }
                case (byte)SvB.RuinLanternA: case (byte)SvB.RuinLantern:
                    {
                        bool alt = (b == (byte)SvB.RuinLantern);
                        // The loop header declares the count a: 3 posts for RuinLantern and 1 for
                        // RuinLanternA. Only RuinLantern passes true as the box flag, and only
                        // RuinLanternA gets two white flecks on top.
                        for (int a = alt ? 3 : 1, i = 0; i < a; i++) { float fx = 0.25f + 0.5f * SvJit(wx + i, y, wz - i, seed), fz = 0.25f + 0.5f * SvJit(wx - i, y, wz + i, seed), h = (alt ? 0.18f : 0.22f) + 0.18f * SvJit(wx, y + i, wz, seed), hh = alt ? 0.08f + 0.06f * r2 : 0.15f; PlantBox(fx - 0.03f, 0f, fz - 0.03f, fx + 0.03f, h, fz + 0.03f, new Color(0.92f, 0.88f, 0.8f), -1f, false, ref l); PlantBox(fx - hh, h, fz - hh, fx + hh, h + 0.07f, fz + hh, tc, -1f, alt, ref l); if (!alt) { PlantBox(fx - 0.05f, h + 0.07f, fz - 0.08f, fx + 0f, h + 0.085f, fz - 0.03f, Color.white, -1f, false, ref l); PlantBox(fx + 0.04f, h + 0.07f, fz + 0.02f, fx + 0.08f, h + 0.085f, fz + 0.07f, Color.white, -1f, false, ref l); } }
                        // Lights and their colours are appended in pairs, so the two lists stay
                        // index-aligned; every light site below does the same.
                        if (alt) { o.lights.Add(new Vector3(wx + 0.5f, y + 0.4f, wz + 0.5f)); o.lightCol.Add(new Color(0.4f, 0.9f, 1f)); }
                        break;
                    }
                case (byte)SvB.RuinHive: case (byte)SvB.UpsideRoot:
                    {
                        bool cyn = (b == (byte)SvB.UpsideRoot); int seg = cyn ? 4 : 3;
                        for (int i = 0; i < seg; i++) { float fx = 0.25f + 0.5f * SvJit(wx + i * 2, y, wz, seed), fz = 0.25f + 0.5f * SvJit(wx, y, wz + i * 2, seed), h = (cyn ? 0.4f : 0.25f) + ((cyn) ? 0.6f : 0.35f) * SvJit(wx + i, y + i, wz, seed); float rra = cyn ? 0.07f + 0.05f * SvJit(wx, i, wz, seed) : 0.04f; PlantBox(fx - rra, 0f, fz - rra, fx + rra, h, fz + rra, tc, -1f, true, ref l); PlantBox(fx - rra * 0.5f, h, fz - rra * 0.5f, fx + rra * 0.5f, h + rra * 1.6f, fz + rra * 0.5f, Color.Lerp(tc, Color.white, 0.4f), -1f, true, ref l); }
                        // UpsideRoot always adds a light, while RuinHive adds one only when r <
                        // 0.3.
                        if (cyn || r < 0.3f) { o.lights.Add(new Vector3(wx + 0.5f, y + 0.5f, wz + 0.5f)); o.lightCol.Add(cyn ? new Color(0.5f, 0.95f, 1f) : new Color(0.75f, 0.4f, 1f)); }
                        break;
                    }
                case (byte)SvB.FungusUpside:
                    {
                        // The stalk is shifted along x by up to 0.1 × r, and a second stalk is
                        // added when r2 < 0.5.
                        PlantBox(0.38f + 0.1f * r, 0f, 0.4f, 0.52f + 0.1f * r, 1f, 0.54f, tc, 0.15f, false, ref l);
                        if (r2 < 0.5f) { PlantBox(0.55f, 0.3f, 0.3f, 0.64f, 1f, 0.4f, tc * 0.85f, 0.2f, false, ref l); }
                        break;
                    }
                // 차원 꽃
                case (byte)SvB.FlowerUpside:
                    {
                        PlantBox(0.42f, 0f, 0.42f, 0.58f, 1f, 0.58f, tc, 0.35f, false, ref l);
                        if (r < 0.4f) { PlantBox(0.35f, 0.3f, 0.45f, 0.65f, 0.45f, 0.55f, tc * 1.1f, 0.35f, false, ref l); }
                        break;
                    }
                // 밑 고치
                case (byte)SvB.CocoonUpside:
                    {
                        // Three cocoons, each with half-width sy and height 0.9 × sy.
                        for (int a = 0; a < 3; a++) { float fx = 0.15f + 0.6f * SvJit(wx + a, y, wz, seed), fz = 0.15f + 0.6f * SvJit(wx, y, wz + a, seed), sy = 0.06f + 0.07f * SvJit(wx - a, y, wz - a, seed); PlantBox(fx - sy, 0f, fz - sy, fx + sy, sy * 0.9f, fz + sy, tc * (0.85f + 0.3f * SvJit(wx, a, wz, seed)), -1f, false, ref l); }
                        break;
                    }
            }
        }
        /// <summary>
        /// Appends a collision box from min corner a to max corner b into cv/ct. It has a top and
        /// four sides but no bottom face.
        /// </summary>
        static void SvColBox(WorldMode.SvMeshOut o, Vector3 a, Vector3 b)
        {
            // Each face adds four vertices of its own and two triangles (ix, ix+1, ix+2) and (ix,
            // ix+2, ix+3), so no vertices are shared between faces.
            void Q(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3) { int ix = o.cv.Count; o.cv.Add(p0); o.cv.Add(p1); o.cv.Add(p2); o.cv.Add(p3); o.ct.Add(ix); o.ct.Add(ix + 1); o.ct.Add(ix + 2); o.ct.Add(ix); o.ct.Add(ix + 2); o.ct.Add(ix + 3); }
            Q(new Vector3(a.x, b.y, a.z), new Vector3(a.x, b.y, b.z), new Vector3(b.x, b.y, b.z), new Vector3(b.x, b.y, a.z));   // 위
            Q(new Vector3(b.x, a.y, a.z), new Vector3(b.x, b.y, a.z), new Vector3(b.x, b.y, b.z), new Vector3(b.x, a.y, b.z));
            Q(new Vector3(a.x, a.y, b.z), new Vector3(a.x, b.y, b.z), new Vector3(a.x, b.y, a.z), new Vector3(a.x, a.y, a.z));
            Q(new Vector3(b.x, a.y, b.z), new Vector3(b.x, b.y, b.z), new Vector3(a.x, b.y, b.z), new Vector3(a.x, a.y, b.z));
            Q(new Vector3(a.x, a.y, a.z), new Vector3(a.x, b.y, a.z), new Vector3(b.x, b.y, a.z), new Vector3(b.x, a.y, a.z));
        }
        private struct StationCtx { public WorldMode.SvMB mb; public Vector3 p; }
        static void SvStation(WorldMode.SvMB mb, WorldMode.SvMeshOut o, byte b, int x, int y, int z, int wx, int wz, int seed)
        {
            // Shared palette for the stations. lp is the default light point 0.8 above the cell
            // centre.
            StationCtx l; l.mb = mb; l.p = new Vector3(x, y, z); Color warm = new Color(0.66f, 0.47f, 0.28f), warmD = new Color(0.42f, 0.29f, 0.18f), dk = new Color(0.55f, 0.54f, 0.52f), stone = new Color(0.4f, 0.39f, 0.38f); Vector3 lp = new Vector3(wx + 0.5f, y + 0.8f, wz + 0.5f);
            switch (b)
            {
                case (byte)SvB.Workbench:
                    {
                        StationBox(0.02f, 0.78f, 0.02f, 0.98f, 0.96f, 0.98f, warm, false, ref l);
                        StationBox(0.02f, 0.9f, 0.02f, 0.98f, 0.97f, 0.12f, warmD, false, ref l);
                        // The four legs sit 0.06 in from each corner and are 0.12 square.
                        foreach (var lg in new[] { new { a = .06f, c = .06f }, new { a = .82f, c = .06f }, new { a = .06f, c = .82f }, new { a = .82f, c = .82f } }) StationBox(lg.a, 0f, lg.c, lg.a + .12f, 0.78f, lg.c + .12f, warmD, false, ref l);
                        StationBox(0.1f, 0.3f, 0.1f, 0.9f, 0.36f, 0.9f, warm * 0.9f, false, ref l);
                        StationBox(0.15f, 0.96f, 0.6f, 0.55f, 1f, 0.68f, new Color(0.6f, 0.6f, 0.65f), false, ref l);
                        StationBox(0.62f, 0.96f, 0.25f, 0.7f, 1.06f, 0.55f, warmD, false, ref l);
                        StationBox(0.58f, 1f, 0.22f, 0.74f, 1.1f, 0.3f, stone, false, ref l);
                        // The collider is the full unit cube even though parts of the top extend
                        // to 1.1.
                        SvColBox(o, l.p, l.p + new Vector3(1f, 1f, 1f));
                        break;
                    }
                case (byte)SvB.Furnace:
                    {
                        StationBox(0.04f, 0f, 0.04f, 0.96f, 0.92f, 0.96f, dk, false, ref l);
                        StationBox(0f, 0.86f, 0f, 1f, 1f, 1f, stone, false, ref l);
                        // The dark door frame sits at z −0.01, just outside the front face, with
                        // the flagged orange opening in front of it.
                        StationBox(0.25f, 0.12f, -0.01f, 0.75f, 0.5f, 0.05f, new Color(0.12f, 0.08f, 0.06f), false, ref l);
                        StationBox(0.3f, 0.15f, 0f, 0.7f, 0.32f, 0.04f, new Color(1f, 0.55f, 0.15f), true, ref l);
                        StationBox(0.4f, 1f, 0.4f, 0.6f, 1.25f, 0.6f, stone, false, ref l);
                        // The light is placed 0.2 in front of the cell's front face, facing the
                        // opening.
                        o.lights.Add(new Vector3(wx + 0.5f, y + 0.4f, wz - 0.2f)); o.lightCol.Add(new Color(1f, 0.6f, 0.25f));
                        SvColBox(o, l.p, l.p + new Vector3(1f, 1f, 1f));
                        break;
                    }
                case (byte)SvB.Cookfire:
                    {
                        StationBox(0.08f, 0f, 0.12f, 0.92f, 0.56f, 0.88f, warm, false, ref l);
                        StationBox(0.06f, 0.56f, 0.1f, 0.94f, 0.8f, 0.9f, warm * 1.08f, false, ref l);
                        StationBox(0.06f, 0.5f, 0.1f, 0.94f, 0.58f, 0.9f, warmD, false, ref l);
                        StationBox(0.44f, 0.4f, 0.07f, 0.56f, 0.62f, 0.12f, new Color(1f, 0.82f, 0.3f), false, ref l);
                        foreach (float sx in new[] { 0.1f, 0.84f }) StationBox(sx, 0f, 0.1f, sx + 0.06f, 0.8f, 0.9f, warmD, false, ref l);
                        // The collider follows the body's extents (0.06–0.94 by 0.1–0.9, height
                        // 0.8), not the full cell.
                        SvColBox(o, l.p + new Vector3(0.06f, 0, 0.1f), l.p + new Vector3(0.94f, 0.8f, 0.9f));
                        break;
                    }
                case (byte)SvB.AlchemyTable:
                    {
                        StationBox(0.02f, 0f, 0.02f, 0.98f, 0.3f, 0.98f, warmD, false, ref l);
                        StationBox(0.06f, 0.3f, 0.06f, 0.94f, 0.46f, 0.94f, new Color(0.95f, 0.93f, 0.88f), false, ref l);
                        StationBox(0.04f, 0.4f, 0.32f, 0.96f, 0.52f, 0.96f, new Color(0.78f, 0.22f, 0.22f), false, ref l);
                        StationBox(0.15f, 0.46f, 0.06f, 0.85f, 0.6f, 0.28f, Color.white, false, ref l);
                        StationBox(0f, 0.3f, 0f, 1f, 0.8f, 0.08f, warmD, false, ref l);
                        // The collider is half height, while the back panel rises to 0.8.
                        SvColBox(o, l.p, l.p + new Vector3(1f, 0.5f, 1f));
                        break;
                    }
                case (byte)SvB.SewingTable:
                    {
                        // Eight stones sit on a circle of radius 0.38 around the centre, at angle
                        // i/8 × 2π. Example: i = 2 gives (0.5, 0.88).
                        for (int i = 0; i < 8; i++) { float a = i / 8f * Mathf.PI * 2f, fx = 0.5f + Mathf.Cos(a) * 0.38f, fz = 0.5f + Mathf.Sin(a) * 0.38f; StationBox(fx - 0.08f, 0f, fz - 0.08f, fx + 0.08f, 0.12f, fz + 0.08f, dk * (0.85f + 0.3f * SvJit(wx, i, wz, seed)), false, ref l); }
                        StationBox(0.15f, 0.02f, 0.44f, 0.85f, 0.14f, 0.56f, warmD, false, ref l);
                        StationBox(0.44f, 0.08f, 0.15f, 0.56f, 0.2f, 0.85f, warmD, false, ref l);
                        StationBox(0.38f, 0.1f, 0.38f, 0.62f, 0.45f, 0.62f, new Color(1f, 0.5f, 0.12f), true, ref l);
                        StationBox(0.43f, 0.3f, 0.43f, 0.57f, 0.7f, 0.57f, new Color(1f, 0.8f, 0.3f), true, ref l);
                        StationBox(0.47f, 0.6f, 0.47f, 0.53f, 0.85f, 0.53f, new Color(1f, 0.95f, 0.6f), true, ref l);
                        // This station adds a light at lp but no collider.
                        o.lights.Add(lp); o.lightCol.Add(new Color(1f, 0.62f, 0.28f));
                        break;
                    }
                case (byte)SvB.RecallCrystal:
                    {
                        StationBox(0.45f, 0f, 0.45f, 0.55f, 0.6f, 0.55f, warmD, false, ref l);
                        StationBox(0.42f, 0.56f, 0.42f, 0.58f, 0.66f, 0.58f, new Color(0.3f, 0.22f, 0.15f), false, ref l);
                        StationBox(0.43f, 0.66f, 0.43f, 0.57f, 0.8f, 0.57f, new Color(1f, 0.7f, 0.25f), true, ref l);
                        StationBox(0.46f, 0.78f, 0.46f, 0.54f, 0.88f, 0.54f, new Color(1f, 0.95f, 0.65f), true, ref l);
                        // This one also adds a light but no collider; the light sits 0.9 above the
                        // floor, over the flagged top pieces.
                        o.lights.Add(new Vector3(wx + 0.5f, y + 0.9f, wz + 0.5f)); o.lightCol.Add(new Color(1f, 0.72f, 0.36f));
                        break;
                    }
                case (byte)SvB.StationHouse:
                    {
                        StationBox(0.25f, 0f, 0.25f, 0.75f, 0.2f, 0.75f, stone, false, ref l);
                        StationBox(0.35f, 0.2f, 0.38f, 0.65f, 0.55f, 0.62f, new Color(0.3f, 0.3f, 0.34f), false, ref l);
                        StationBox(0.05f, 0.55f, 0.3f, 0.95f, 0.78f, 0.7f, new Color(0.36f, 0.36f, 0.4f), false, ref l);
                        // This piece starts at x −0.05, sticking slightly out of the cell.
                        StationBox(-0.05f, 0.62f, 0.4f, 0.1f, 0.74f, 0.6f, new Color(0.36f, 0.36f, 0.4f), false, ref l);
                        SvColBox(o, l.p + new Vector3(0.05f, 0, 0.3f), l.p + new Vector3(0.95f, 0.78f, 0.7f));
                        break;
                    }
            }
        }
        /// <summary>
        /// Reach is 3 with a tool or 2.6 otherwise, plus half of SvSkillReach. Example: skill reach
        /// 1 with a bare fist gives 3.1.
        /// </summary>
        float SvMeleeReach(int held) { return ((SvItems.IsTool(held) ? 3f : 2.6f) + SvSkillReach() * 0.5f); }
    }
}
