/*
 * Runs the corruption dungeon's combat and effects: wave surges, pack relocation after a clear,
 * boss loot rolls, boss attack and intro visuals, the crystal shield links and the portal open
 * envelope. Surges and pack shifts follow one path: refresh player positions into corruptNear,
 * pick emptied packs (or new packs in rooms) by distance from those players, refill them with
 * RefillCorruptPack, then send their centres through CorruptAffixEvent as a kind 6 event. Boss
 * attacks run in two steps: CorruptBossAttackApply starts a charge and schedules
 * CorruptSweepImpact or CorruptSlamImpact for after the wind-up through CorruptVfx.After. The
 * intro banner is driven by corruptIntroUi and corruptIntroName, which CorruptBossIntroApply sets
 * and DrawCorruptBossIntro reads each GUI pass. StartRift sets riftState and riftT, which
 * RiftOpenK turns into a 0..1 open amount.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        // ---------------------------------------------------------------------------
        // CORRUPÇÃO — dungeon à parte em outra dimensão (y baixo): ondas de pacotes,
        // chefes corrompidos, drops dimensionais e os efeitos do portal.
        // ---------------------------------------------------------------------------

        // ---------------------------------------------------------------------------
        // ONDAS, CHEFES ACORDADOS E AFIXOS — a corrupção acorda em vez de repetir.
        // ---------------------------------------------------------------------------

        void CorruptSurge(int wave)
        {
            // corruptNear must be refreshed before any distance test below. With nobody nearby the
            // surge spawns nothing.
            CorruptPlayersPositions();
            if (corruptNear.Count == 0) return;
            var cand = new List<KeyValuePair<float, CPack>>();
            foreach (var pk in corruptPacks)
            {
                // Only fully emptied packs (no normals and no elite left) are candidates, so a
                // surge never refills a pack that is still fighting.
                if (pk.normalsLeft + (pk.eliteLeft ? 1 : 0) > 0) continue;
                // d ends as the flat distance from the pack centre to the nearest tracked player.
                float d = float.MaxValue;
                foreach (var p in corruptNear) d = Mathf.Min(d, Combat.Flat(p - pk.c).magnitude);
                if (d < 16f || d > 95f) continue;                // nem perto demais, nem longe demais
                cand.Add(new KeyValuePair<float, CPack>(d, pk));
            }
            // Sorted by ascending distance, so the closest eligible packs are refilled first.
            cand.Sort((x, y) => x.Key.CompareTo(y.Key));
            // Number of spawn points wanted. For example, wave 1 asks for 3.
            int pick = 2 + wave;
            var spawns = new List<Vector3>();
            for (int i = 0; i < cand.Count && spawns.Count < pick; i++)
            {
                // rng.Next(3) gives 0..2, so each pack gets 5–7 plus wave normals. Wave 2 yields
                // 7–9. An elite is requested.
                RefillCorruptPack(cand[i].Value, 5 + rng.Next(3) + wave, true);
                spawns.Add(cand[i].Value.c);
            }
            if (spawns.Count < pick)                              // poucas "ilhas": invoca em outras covas do setor
            {
                foreach (var room in corruptRooms)
                {
                    if (spawns.Count >= pick) break;
                    // The start room is never used for surge spawns.
                    if (room.start) continue;
                    float d = float.MaxValue;
                    foreach (var p in corruptNear) d = Mathf.Min(d, Combat.Flat(p - room.c).magnitude);
                    // Rooms use a slightly narrower band (22–85) than existing packs (16–95).
                    if (d < 22f || d > 85f) continue;
                    if (!CorruptFloorAt(room.c)) continue;
                    // The room's biome index is clamped into the biome list, so an out-of-range
                    // index falls back to the first or last biome.
                    Zone bz = corruptBiomes[Mathf.Clamp(room.bio, 0, corruptBiomes.Count - 1)];
                    var defs = CorruptDefsFor(bz);
                    // A room whose biome offers no monster definitions is skipped and does not
                    // count toward pick.
                    if (defs.Count == 0) continue;
                    int dp = rng.Next(defs.Count);
                    // The new pack sits at the room centre's x/z, with y taken from the corruption
                    // ground height there.
                    var pk = NewCorruptPack(new Vector3(room.c.x, CorruptGroundAt(room.c.x, room.c.z), room.c.z), bz, rng, 0);
                    pk.normals = 6;
                    // The same refill formula as above, so new and reused packs scale alike with
                    // the wave.
                    RefillCorruptPack(pk, 5 + rng.Next(3) + wave, true);
                    corruptPacks.Add(pk);
                    spawns.Add(pk.c);
                }
            }
            // The affix event goes out only when at least one point was found. It is anchored at
            // the floor point under the first tracked player and carries every spawn point.
            if (spawns.Count > 0)
                CorruptAffixEvent(6, CFloorPt(corruptNear[0]), 0, 0, 0, 0, spawns);
        }
        /// <summary>
        /// Resets a pack so it can be fought again. It sets the remaining counts, draws a fresh
        /// seed, empties the mob list and clears the active flag.
        /// </summary>
        void RefillCorruptPack(CPack pk, int normals, bool elite)
        {
            pk.normalsLeft = normals;
            // The elite is restored only when asked for and when the pack has an elite definition
            // (eliteDef >= 0).
            pk.eliteLeft = elite && pk.eliteDef >= 0;
            pk.seed = rng.Next();
            pk.mobs.Clear(); pk.active = false;
        }
        void CorruptOnPackCleared(CPack done)
        {
            // Shifts happen only in an unstable run, in phase 1, and only on the client that owns
            // the dungeon.
            if (!corruptUnstable || corruptPhase != 1 || !DungeonOwnerIsMe) return;
            // Cooldown: corruptShiftReadyAt is pushed 25 s ahead on every successful shift.
            if (Time.time < corruptShiftReadyAt) return;
            // Only about 35% of clears that pass the checks above go on to trigger a shift.
            if (rng.NextDouble() > 0.35) return;
            CorruptPlayersPositions();
            CPack dest = null;
            float bestD = float.MaxValue;
            foreach (var pk in corruptPacks)
            {
                // The destination must be an emptied pack other than the one just cleared.
                if (pk == done || pk.normalsLeft + (pk.eliteLeft ? 1 : 0) > 0) continue;
                float d = Combat.Flat(pk.c - done.c).magnitude;
                // It must be 30–110 units from the cleared pack.
                if (d < 30f || d > 110f) continue;
                bool foot = false;
                foreach (var p in corruptNear)
                    if (Combat.Flat(p - pk.c).magnitude < 18f) { foot = true; break; }
                if (foot) continue;
                // Among the remaining packs, the one nearest the cleared pack wins.
                if (d < bestD) { bestD = d; dest = pk; }
            }
            if (dest == null) return;
            corruptShiftReadyAt = Time.time + 25f;                // raro: janela cheia entre trocas
            // Unlike a surge, there is no wave bonus: 5–7 normals and a 60% chance of an elite.
            RefillCorruptPack(dest, 5 + rng.Next(3), rng.NextDouble() < 0.6);
            byte kind = 6;
            Vector3 pt = CFloorPt(dest.c);
            // The event reuses the surge's kind 6 with neutral angles, zero distance, scale 1 and
            // a single spawn point.
            float ang1 = 0f, ang2 = 0f, dist = 0f, s = 1f;
            var spawns = new List<Vector3> { dest.c };
            CorruptAffixEvent(kind, pt, ang1, ang2, dist, s, spawns);
        }

        // grau de um drop de chefe corrompido: a chance de Celestial/Lendário cresce com o tier
        static Rarity CorruptRollGrade(System.Random r, int tier, Rarity min)
        {
            // k maps tier 1..50 onto 0..1. Tier 25 gives k ≈ 0.49.
            float k = (Mathf.Clamp(tier, 1, 50) - 1f) / 49f;
            // Tier 1 gives 2% Celestial, 18% Legendary and 80% Epic. Tier 50 gives 22%, 45% and
            // 33%.
            double pCe = Mathf.Lerp(0.02f, 0.22f, k),
                   pL  = Mathf.Lerp(0.18f, 0.45f, k);
            double roll = r.NextDouble();
            // One roll against stacked bands: below pCe is Celestial, below pCe + pL is Legendary,
            // anything else is Epic.
            Rarity g = roll < pCe ? Rarity.Celestial
                     : (roll < pCe + pL ? Rarity.Legendary : Rarity.Epic);
            // The grade is compared as bytes against min, and min is returned whenever the roll
            // came out lower.
            return (byte)g >= (byte)min ? g : min;
        }
        // mítica de boss corrompido: arma (às vezes na base da arma equipada, se
        // clássica e permitida) ou peça de armadura
        Item CorruptMythicDrop(int level)
        {
            // A coin flip chooses weapon or armour.
            if (rng.NextDouble() < 0.5)
            {
                // -1 means the weapon is made with no fixed base.
                int wbase = -1;
                int f = Save.weapon;
                // 60% of weapon drops reuse the equipped weapon as the base, but only if it is
                // classic and in ItemGen.AllowedWeapons. A null list allows any weapon.
                if (rng.NextDouble() < 0.6 && WeaponRegistry.IsClassic(f)
                    && (ItemGen.AllowedWeapons == null || Array.IndexOf(ItemGen.AllowedWeapons, f) >= 0))
                    wbase = f;
                return ItemGen.MythicPiece(rng, level, ItemType.Weapon, wbase);
            }
            // For armour, one of the four slots is picked uniformly.
            var slots = new[] { ItemType.Head, ItemType.Chest, ItemType.Legs, ItemType.Back };
            return ItemGen.MythicPiece(rng, level, slots[rng.Next(slots.Length)]);
        }
        // cosmético dimensional: chance cresce com o tier até 15%; um que você ainda
        // não possui vai direto para a coleção
        public static float CorruptCosmeticChance(int tier)
        {
            // Linear in tier: tier 1 gives 3%, tier 25 about 8.9%, tier 50 gives 15%. Tiers
            // outside 1..50 are clamped.
            return Mathf.Lerp(0.03f, 0.15f, (Mathf.Clamp(tier, 1, 50) - 1f) / 49f);
        }
        void TryDropCorruptCosmetic(int tier, Vector3 pos, bool force = false)
        {
            // force skips the chance roll but still needs an unowned cosmetic to exist.
            if (!force && rng.NextDouble() >= CorruptCosmeticChance(tier)) return;
            var cand = new List<int>();
            // Candidates are dimensional cosmetics not yet owned, so a duplicate is never granted.
            for (int i = 0; i < EpicGear.All.Length; i++)
                if (EpicGear.All[i].dimensional && !EpicGear.Owned(i)) cand.Add(i);
            if (cand.Count == 0) return;                          // já possui todos
            int gear = cand[rng.Next(cand.Count)];
            // The cosmetic is unlocked directly rather than dropped. pos only places the floating
            // text.
            EpicGear.Unlock(gear);
            string nm = EpicGear.All[gear].name;
            Vector3 at = pos;
            Fx.Text("COSMÉTICO DIMENSIONAL!", at + Vector3.up * 4.4f, EpicGear.EpicColor, 0.9f, 2.4f);
            AddChat("Corrupção", "Você conseguiu um cosmético dimensional: " + nm + "! Ele foi para a sua coleção (use na Boutique da Aurora).", CorruptPurple);
            Fx.Banner("COSMÉTICO DIMENSIONAL!", nm + " foi para a sua coleção", EpicGear.EpicColor, 3.4f);
            Sfx.Play(Snd.Cheer, 0.5f, 1.1f, 0.06f);
        }
        // ---------------------------------------------------------------------------
        // ATAQUES DO CHEFE CORROMPIDO: carga de luz antes do golpe, impacto com FX
        // local + shake + hitstop suave em quem está perto. kind 10: lambida em
        // leque; demais: golpe no chão. O evento segue pelos afixos.
        // ---------------------------------------------------------------------------
        public void CorruptBossAttackFx(Fighter b, byte kind, Vector3 p,
                                        Vector3 dir, float wind, float size)
        {
            // Ignored unless the player is in the corruption and the fighter is the current
            // corrupt boss.
            if (!inCorruption || b == null || b != corruptBoss) return;
            Vector3 fd = Combat.Flat(dir);
            // Yaw in degrees from the flat direction: +z gives 0 and +x gives 90. A near-zero
            // direction falls back to 0.
            float ang = fd.sqrMagnitude > 0.0001f ? Mathf.Atan2(fd.x, fd.z) * Mathf.Rad2Deg : 0f;
            // The yaw, wind time and size travel in the event's three numeric slots, with the last
            // slot zero.
            CorruptAffixEvent(kind, p, ang, wind, size, 0f);
        }
        /// Altura efetiva do chefe corrompido (altura do look ou do controller × escala).
        float CorruptBossHeight(Fighter bf)
        {
            // The look component's height wins. Otherwise it uses controller height times vertical
            // scale, and 6 when there is no fighter or controller.
            var look = bf != null ? bf.GetComponent<CorruptBossLook>() : null;
            if (look != null) return look.Height;
            return bf != null && bf.cc != null ? bf.cc.height * bf.transform.localScale.y : 6f;
        }

        // Execução do ataque.
        // kind 10: LAMBIDA EM LEQUE — carga de luz na cabeça/mão e, após o wind,
        //   varredura em arco a partir do chefe.
        // Demais: carga nas mãos (ou na cabeça), runa no chão e impacto após o wind.
        // Este ataque usa a cor ígnea.
        void CorruptBossAttackApply(byte kind, Vector3 p, float ang, float wind, float size)
        {
            var b = CorruptBossRef;
            if (b == null || b.model == null) return;
            var m = b.model;
            // Rebuilds the flat direction from the yaw, reversing the Atan2 in
            // CorruptBossAttackFx.
            Vector3 dir = Quaternion.Euler(0, ang, 0) * Vector3.forward;
            float bh = CorruptBossHeight(b);
            // Biting bosses charge their head instead of a hand.
            bool bite = b.monsterDef != null && b.monsterDef.basic == MAttack.Bite;
            Color hot = CAffixColors[0];
            // The using block disposes the scope on every exit, including the early return for
            // kind 10.
            using (NetSync.Scope net = NetSync.Local())
            {
                // --- fase 1: luz na "arma" (cabeça se não há braço) com a runa no chão ---
                if (kind == 10)
                {
                    // The charge glow is sized at 9% of boss height on the head or right hand.
                    CorruptVfx.Charge(bite || m.handR == null ? m.head : m.handR, hot, wind, bh * 0.09f);
                    // The sweep is scheduled after wind with the captured direction and size. The
                    // return skips the floor rune, which only slams use.
                    CorruptVfx.After(wind, delegate { CorruptSweepImpact(dir, size); });
                    return;
                }
                // Without a right hand the head charge is used, slightly larger at 11% of height.
                // With hands, both glow when a left hand exists.
                if (bite || m.handR == null)
                    CorruptVfx.Charge(m.head, hot, wind, bh * 0.11f);
                else
                {
                    CorruptVfx.Charge(m.handR, hot, wind, bh * 0.09f);
                    if (m.handL != null)
                        CorruptVfx.Charge(m.handL, hot, wind, bh * 0.09f);
                }
                CorruptVfx.Rune(CFloorPt(p), size, new Color(1f, 0.25f, 0.55f), wind, 70f);
                // CFloorPt(p) is evaluated again when the delayed impact fires.
                CorruptVfx.After(wind, delegate { CorruptSlamImpact(CFloorPt(p), size); });
            }
        }
        /// Impacto do leque: arcos de corte, fogo no chão, destroços e anel de impacto;
        /// hitstop leve se o jogador local está no arco.
        void CorruptSweepImpact(Vector3 dir, float reach)
        {
            Fighter b = CorruptBossRef;
            // Rechecked because this runs after the wind-up: the player may have left or the boss
            // may have died.
            if (!inCorruption || b == null || !b.IsAlive) return;
            Vector3 o = b.transform.position;
            float bh = CorruptBossHeight(b);
            using (NetSync.Scope net = NetSync.Local())
            {
                using (Fx.EssentialScope est = Fx.Essential())                // visível para outro cliente
                {
                    Fx.SlashArc(o, dir, reach * 0.9f, 200f, CorruptPurple, bh * 0.35f, false, 0.35f);
                    Fx.SlashArc(o, dir, reach * 0.72f, 170f, Color.white, bh * 0.33f, false, 0.14f);
                }
                for (int i = 0; i < 5; i++)                                   // fogo correndo no chão
                {
                    // Five fire bursts from -90° to +90° in 45° steps, at 85% of reach, spanning
                    // the front half of the boss.
                    Vector3 q = o + Quaternion.Euler(0, -90 + i * 45, 0) * dir * reach * 0.85f;
                    Fx.Burst(new Vector3(q.x, CorruptY + 0.2f, q.z),
                        new Color(0.42f, 0.34f, 0.52f), 3, 3f, 0.22f, 0.6f, 6f, 0.3f);
                }
                CorruptVfx.Debris(o + dir * reach * 0.6f + Vector3.up * bh * 0.3f, 3, 8f, bh * 0.035f, CorruptY);
                ImpactRing.Spawn(CFloorPt(o), 0.4f, reach * 0.8f,
                    new Color(0.8f, 0.55f, 1f, 0.45f), 0.35f);
            }
            CorruptVfx.ShakeAt(o, 0.45f, 0.25f, 26f);
            // Hitstop applies only to the local player and only when inside the sweep.
            if (CorruptVfx.LocalInArc(o, dir, reach, 100f))
                Fx.HitStop(0.07f, 0.06f);
            // Only non-owner clients play the swing sound here.
            if (!DungeonOwnerIsMe) Sfx.Play(Snd.HeavySwing, 0.8f, 0.75f);
        }
        /// Impacto do golpe no chão: rachadura, onda de choque, faíscas e destroços;
        /// hitstop suave se o jogador local está no raio.
        void CorruptSlamImpact(Vector3 p, float rad)
        {
            if (!inCorruption) return;
            using (NetSync.Scope net = NetSync.Local())
            {
                // The crack extends 25% past the impact radius.
                CorruptVfx.Crack(p, rad * 1.25f, CorruptPurple, 4f);
                Fx.Shockwave(p, rad, CorruptPurple, 1.6f);
                Fx.Burst(p + Vector3.up * 0.4f, new Color(0.45f, 0.36f, 0.55f), 22, 9f,
                    0.22f, 0.8f, 18f, 1.0f);
                Fx.Sparks(p + Vector3.up * 0.3f, Vector3.up, CorruptVfx.Hot, 14, 16f, 0.9f, 0.4f);
                // Debris size is 9% of the radius, clamped to 0.15–0.6. Radius 4 gives 0.36, and
                // radius 10 is capped at 0.6.
                CorruptVfx.Debris(p + Vector3.up * 0.5f, 8, 9f,
                    Mathf.Clamp(rad * 0.09f, 0.15f, 0.6f), CorruptY, rad * 0.3f);
            }
            CorruptVfx.ShakeAt(p, 0.95f, 0.4f, 34f);
            // Hitstop applies only when the local player stands inside the radius.
            if (CorruptVfx.LocalInCircle(p, rad))
                Fx.HitStop(0.1f, 0.05f);
            // Only non-owner clients play the impact sounds here.
            if (!DungeonOwnerIsMe) { Sfx.Play(Snd.HeavyHit, 0.9f, 0.6f); Sfx.Play(Snd.Land, 0.9f, 0.8f); }
        }

        // ---------------------------------------------------------------------------
        // INTRO DO CHEFE CORROMPIDO — runa e chão rachado roxos + fenda e flash; o
        // chefe fica travado ajoelhado e depois se ergue, com uma faixa de
        // apresentação — nome do chefe + nível, sem pausa global.
        // ---------------------------------------------------------------------------
        void CorruptBossIntroApply(Vector3 p, int defId)
        {
            CorruptVfx.Root = dungeonRoot;
            CorruptVfx.IntroAt = Time.time;
            // Unscaled time, because DrawCorruptBossIntro measures the banner against
            // Time.unscaledTime.
            corruptIntroUi = Time.unscaledTime;
            // An out-of-range defId leaves the name empty, which makes DrawCorruptBossIntro draw
            // nothing.
            var mdef = defId >= 0 && defId < MonsterDefs.All.Count ? MonsterDefs.All[defId] : null;
            corruptIntroName = mdef != null ? mdef.name : "";
            string aff = CorruptAffixList();
            // The subtitle appends the affix list only when it is non-empty.
            corruptIntroSub = "Nível de Ruptura " + corruptTier
                              + (aff.Length > 0 ? "  •  " + aff : "");
            using (NetSync.Scope net = NetSync.Local())
            {
                CorruptVfx.Rune(p, 9f, CorruptPurple, 3.2f, 25f);
                CorruptVfx.Crack(p, 10f, CorruptPurple, 6f);
                CorruptVfx.Rift(p + Vector3.up * 0.2f, 13f, 5f, 0.6f, 1.1f, 0.6f,
                    CorruptPurple, true);
                Fx.Flash(new Color(0.5f, 0.2f, 0.9f), 0.25f);
            }
            CorruptVfx.ShakeAt(p, 0.5f, 0.8f, 70f);
            Sfx.Play(Snd.Portal, 0.9f, 0.6f, 0f);
            Sfx.Play(Snd.Vortex, 0.9f, 0.7f, 0f);
            // a explosão chega 1.35s depois
            CorruptVfx.After(1.35f, delegate
            {
                // The delayed burst is dropped if the player left the corruption during the 1.35
                // s.
                if (!inCorruption) return;
                using (NetSync.Scope net = NetSync.Local())
                {
                    Fx.Shockwave(p, 12f, CorruptPurple, 2f);
                    Fx.Ring(p, 1f, CorruptPurple, 64, 16f, 0.2f, 0.4f, 0.9f);
                    Fx.Flash(new Color(0.7f, 0.4f, 1f), 0.3f);
                }
                CorruptVfx.ShakeAt(p, 1.1f, 0.7f, 70f);
                Sfx.Play(Snd.Gong, 1f, 0.6f, 0f);
                Sfx.Play(Snd.UltBoom, 0.8f, 0.7f, 0f);
            });
        }
        /// Intro no dono: congela e ajoelha o chefe por 1.3s, depois ergue a pose e
        /// o libera após mais 1s.
        System.Collections.IEnumerator CorruptBossIntroOwner(Fighter f)
        {
            if (f == null) yield break;
            // The boss stays frozen through both poses, 2.3 s of waiting in all.
            f.frozen = true;
            f.invuln = 2.6f;                                          // invulnerável durante a intro
            Vector3 o = f.transform.position;
            // Snaps the boss to just above the dungeon floor before kneeling.
            f.Teleport(new Vector3(o.x, dungeonFloorY + 0.15f, o.z));
            f.Pose(new Vector3(30f, 0, 25f), new Vector3(30f, 0, -25f),
                   new Vector3(38f, 0, 0f), 30f);                     // joelhos · 1.3s
            yield return new WaitForSeconds(1.3f);
            // Stops if the boss is destroyed or killed during the kneel.
            if (f == null || !f.IsAlive) yield break;
            f.Pose(new Vector3(-150f, 0, 60f), new Vector3(-150f, 0, -60f),
                   new Vector3(-28f, 0, 0f), AltarTopR);              // ergue
            yield return new WaitForSeconds(1.0f);
            if (f == null) yield break;
            f.frozen = false;
            // The pose is cleared only if the fighter is not busy, so any action already running
            // keeps its pose.
            if (!f.Busy) f.ClearPose();
        }
        void DrawCorruptBossIntro()
        {
            // Elapsed real time since the intro. The banner lives 4.4 s and needs a name.
            float el = Time.unscaledTime - corruptIntroUi;
            if (el < 0f || el > 4.4f || string.IsNullOrEmpty(corruptIntroName)) return;
            // Letterbox amount eases in over 0.35 s and out between 3.9 and 4.4 s.
            float bh = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(el / 0.35f))
                     * (1f - Mathf.SmoothStep(0f, 1f, Mathf.Clamp01((el - 3.9f) / 0.5f)));
            // Each bar reaches 8.5% of screen height at full amount.
            float bar = Gui.H * 0.085f * bh;
            Gui.Rect(new Rect(0, 0, Gui.W, bar), new Color(0, 0, 0.01f, 0.88f));
            Gui.Rect(new Rect(0, Gui.H - bar, Gui.W, bar), new Color(0, 0, 0.01f, 0.88f));
            // Text reveal fades in from 0.4 to 0.85 s and out from 3.7 to 4.3 s. Below 0.002, only
            // the bars are drawn.
            float rev = Mathf.Clamp01((el - 0.4f) / 0.45f) * (1f - Mathf.Clamp01((el - 3.7f) / 0.6f));
            if (rev <= 0.002f) return;
            float y = Gui.H * 0.7f;
            float cx = Gui.W / 2f;
            // exp widens the rule lines from 0.45 to 1.15 s, up to a half-width of 400.
            float exp = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01((el - 0.45f) / 0.7f));
            Gui.RadialGlow(new Rect(cx - 440, y - 110, 880, 220), new Color(0.55f, 0.2f, 1f, 0.38f * rev));
            float sp = 400f * exp;
            Gui.Rect(new Rect(cx - sp, y - 34, sp * 2, 2), new Color(0.88f, 0.65f, 1f, 0.9f * rev));
            Gui.Rect(new Rect(cx - sp * 0.75f, y + 40, sp * 1.5f, 1.5f), new Color(0.88f, 0.65f, 1f, 0.6f * rev));
            Gui.RadialGlow(new Rect(cx - sp - 18, y - 47, 36, 28), new Color(1f, 0.85f, 1f, 0.8f * rev * exp));
            Gui.RadialGlow(new Rect(cx + sp - 18, y - 47, 36, 28), new Color(1f, 0.85f, 1f, 0.8f * rev * exp));
            Gui.Text(new Rect(0, y - 62, Gui.W, 24), "CHEFE CORRUPTO",
                     15, new Color(0.85f, 0.65f, 1f, rev), TextAnchor.MiddleCenter, 1);
            // The name starts 8% larger and settles to normal by 0.9 s. 44 × 1.08 rounds to 48.
            float pop = 1f + 0.08f * (1f - Mathf.SmoothStep(0f, 1f, Mathf.Clamp01((el - 0.4f) / 0.5f)));
            int fs = Mathf.RoundToInt(44 * pop);
            string nm = Loc.T(corruptIntroName).ToUpperInvariant();
            Gui.Text(new Rect(0, y - 30, Gui.W, 66), nm, fs, new Color(1f, 0.95f, 1f, rev),
                     TextAnchor.MiddleCenter, 3);
            // The subtitle fades in from 0.9 to 1.4 s, after the name.
            float sub = rev * Mathf.Clamp01((el - 0.9f) / 0.5f);
            Gui.Text(new Rect(0, y + 46, Gui.W, 24), corruptIntroSub,
                     16, new Color(0.92f, 0.8f, 1f, sub), TextAnchor.MiddleCenter, 1);
        }

        IEnumerator CorruptVictoryFanfare()
        {
            // Realtime wait, so a time-scale change does not stretch the delay.
            yield return new WaitForSecondsRealtime(1.6f);
            // Skipped if the player left or the phase is no longer 3 after the wait.
            if (!inCorruption || corruptPhase != 3) yield break;
            Fx.Banner("CORRUPÇÃO PURIFICADA!", "abra o baú do tesouro  •  o portal leva de volta ao altar", CorruptPurple, 3.4f);
            Sfx.Play(Snd.Victory, 1f, 0.95f);
            Fx.Flash(new Color(0.85f, 0.6f, 1f), 0.5f);
            showCorruptResult = true;
        }

        void AttachCorruptBossLook(Fighter f, bool owner)
        {
            if (f == null) return;
            // The root is only updated when a dungeon root exists; otherwise the previous one is
            // kept.
            if (dungeonRoot != null) CorruptVfx.Root = dungeonRoot;
            CorruptVfx.AttachBossLook(f, owner);
        }
        /// Escudo dos cristais: correntes de luz de cada cristal vivo até o chefe e uma
        /// runa de barreira girando no chão; desligado, some na hora. O dono usa os
        /// cristais locais; os clientes, os fantoches de rede.
        void CorruptShieldLinks(Fighter b, bool on)
        {
            // Turning off, or having no boss, clears the tethers and destroys the barrier rune at
            // once.
            if (!on || b == null)
            {
                CorruptVfx.Tethers(null, Vector3.zero, CorruptVfx.Ice);
                if (corruptShieldRune != null) { Destroy(corruptShieldRune); corruptShieldRune = null; }
                return;
            }
            float bh = CorruptBossHeight(b);
            // Tethers meet at mid-height of the boss.
            Vector3 to = b.transform.position + Vector3.up * bh * 0.5f;
            corruptTetherPts.Clear();
            // The owner reads its crystal fighters directly. Other clients resolve crystal net ids
            // to puppets, skipping unknown or dead ones.
            if (DungeonOwnerIsMe)
            {
                foreach (var c in corruptCrystals)
                    if (c != null && c.IsAlive) corruptTetherPts.Add(c.transform.position + Vector3.up * 1.7f);
            }
            else
            {
                foreach (uint id in corruptCrystalNet)
                {
                    MobPuppet mp;
                    if (mobPuppets.TryGetValue(id, out mp) && mp.f != null && mp.f.IsAlive)
                        corruptTetherPts.Add(mp.f.transform.position + Vector3.up * 1.7f);
                }
            }
            CorruptVfx.Tethers(corruptTetherPts, to, CorruptVfx.Ice);
            // The rune is created once and then kept. It follows the boss transform with an
            // unbounded duration and a radius of at least 4.
            if (corruptShieldRune == null)
            {
                var dc = CorruptVfx.Rune(CFloorPt(b.transform.position),
                                         Mathf.Max(4f, bh * 0.8f), CorruptVfx.Ice, float.MaxValue, -14f, null, b.transform);
                if (dc != null) corruptShieldRune = dc.gameObject;
            }
        }
        // ============================================================ PORTAL
        // Abertura em fases (abrindo, segurando, fechando), com visual por estilo.
        bool RiftBusy { get { return riftState != 0; } }
        /// <summary>
        /// The style index is clamped, so an unknown style uses the first or last look.
        /// </summary>
        RiftLook RL { get { return RiftLooks[Mathf.Clamp(riftStyle, 0, RiftLooks.Length - 1)]; } }
        /// <summary>
        /// Kind 1 maps to 3, and every other kind maps to 2.
        /// </summary>
        int RaidRift(int kind)
        {
            switch (kind)
            {
                case 1: return 3;
                default: return 2;
            }
        }
        /// Dispara o portal: sorteia a fenda e as estrelas e toca o som do estilo;
        /// se um portal já está ativo, chama mid na hora.
        void StartRift(Action mid, int style = 0)
        {
            // While a portal is running, the request is not queued: mid runs immediately.
            if (riftState != 0) { if (mid != null) mid(); return; }
            // State 1 is opening. riftMid holds the callback for later.
            riftState = 1; riftT = 0f; riftMid = mid; riftStyle = style;
            RiftLook L = RL;
            // A private generator seeded from rng, so the portal shape costs one draw from the
            // shared rng.
            System.Random r = new System.Random(rng.Next());
            for (int i = 0; i < 28; i++)
            {
                // Zigzag alternates sign with a magnitude of 60–100% of jag. Otherwise the offsets
                // are uniform in ±jag/2.
                riftJag[i] = L.zigzag
                    ? (i % 2 == 0 ? 1f : -1f) * L.jag * (0.6f + 0.4f * (float)r.NextDouble())   // relâmpago
                    : ((float)r.NextDouble() - 0.5f) * L.jag;

                riftWob[i] = (float)r.NextDouble() - 0.5f;
            }
            for (int i = 0; i < riftStars.Length; i++)
                riftStars[i] = new Vector4((float)r.NextDouble(), (float)r.NextDouble(),
                    1f + (float)r.NextDouble() * 2.6f, (float)r.NextDouble() * 10f);
            // Sparks from a previous portal are discarded.
            riftSparks.Clear(); riftSparkLife.Clear();
            Fx.Shake(0.3f, 0.5f);
            switch (style)
            {
                case 1: Sfx.Play(Snd.Creak, 0.8f, 0.6f); Sfx.Play(Snd.Land, 0.7f, 0.5f); break;  // hieroglyph: ranger/portão
                case 2: Sfx.Play(Snd.Gong, 0.6f, 0.45f); Sfx.Play(Snd.Vortex, 0.6f, 0.55f); break;// rupture: sino + aspiração
                case 3: Sfx.Play(Snd.Shatter, 0.7f, 0.7f); Sfx.Play(Snd.Wind, 0.6f, 0.8f); break;// estilhaço: gelo/vento
                default: Sfx.Play(Snd.Vortex, 0.8f, 0.75f); break;
            }
        }
        /// Chegada pelo portal: anel, onda e brilho na cor do estilo + o efeito
        /// próprio de cada estilo.
        void RiftArrive(Vector3 p)
        {
            // Uses the look of riftStyle, which was last set by StartRift.
            Color c = RL.glow;
            Fx.Ring(p, 0.4f, c, 48, 16f, 0.15f, 0.26f, 0.5f);
            Fx.Shockwave(p, 5f, c, 0.7f);
            Fx.GlowAt(p + Vector3.up * 1.5f, c, 12f, 2.4f, 0.8f);
            switch (riftStyle)
            {
                case 1:                                       // hieroglyph: areia + luz subindo
                    for (int i = 0; i < 26; i++)
                        Fx.Mote(p + new Vector3(UnityEngine.Random.Range(-4f, 4f), UnityEngine.Random.Range(0f, 0.6f),
                                UnityEngine.Random.Range(-4f, 4f)),
                            Vector3.up * UnityEngine.Random.Range(1.5f, 4f) + UnityEngine.Random.insideUnitSphere,
                            new Color(1f, 0.85f, 0.5f), new Color(1f, 0.45f, 0.1f),
                            0.1f, UnityEngine.Random.Range(0.8f, 1.6f), -0.6f);
                    Fx.Burst(p + Vector3.up * 0.3f, new Color(0.55f, 0.45f, 0.36f), 18, 6f, 0.16f, 0.7f, 8f, 0.6f);
                    break;
                case 2:                                       // rupture: pilar vermelho vertical
                    Fx.Pillar(p, new Color(1f, 0.2f, 0.25f), 9f, 1.3f, 0.6f);
                    for (int i = 0; i < 20; i++)
                        Fx.Mote(p + new Vector3(UnityEngine.Random.Range(-3.5f, 3.5f), UnityEngine.Random.Range(0f, 1f),
                                UnityEngine.Random.Range(-3.5f, 3.5f)),
                            Vector3.up * UnityEngine.Random.Range(1f, 2.6f),
                            new Color(0.75f, 1f, 0.8f), new Color(0.25f, 0.95f, 0.45f),
                            0.12f, UnityEngine.Random.Range(1f, 1.8f), -0.3f);
                    break;
                case 3:                                       // estilhaço: cristais caindo
                    Fx.Burst(p + Vector3.up * 1.2f, new Color(0.85f, 0.97f, 1f), 30, 7f, 0.12f, 0.9f, 1.2f, 0.6f);
                    for (int i = 0; i < 22; i++)
                        Fx.Mote(p + new Vector3(UnityEngine.Random.Range(-4f, 4f), UnityEngine.Random.Range(2.5f, 4.5f),
                                UnityEngine.Random.Range(-4f, 4f)),
                            new Vector3(UnityEngine.Random.Range(-0.4f, 0.4f), -UnityEngine.Random.Range(0.6f, 1.4f),
                                UnityEngine.Random.Range(-0.4f, 0.4f)),
                            Color.white, new Color(0.6f, 0.88f, 1f), 0.09f, UnityEngine.Random.Range(1.4f, 2.2f), 0f);
                    Sfx.Play(Snd.IceBig, 0.5f, 1.2f);
                    break;
                default: break;                               // standard já tem anel/onda/brilho
            }
        }
        /// Envelope de abertura do portal (0..1).
        float RiftOpenK
        {
            get
            {
                // Opening eases with smoothstep over 1.15 s. For example, riftT 0.575 gives q 0.5
                // and an envelope of 0.5.
                if (riftState == 1) { float q = Mathf.Clamp01(riftT / 1.15f); return q * q * (3 - 2 * q); }
                if (riftState == 2) return 1f;
                // Closing runs the same smoothstep in reverse over RiftClose.
                if (riftState == 3) { float q = Mathf.Clamp01(riftT / RiftClose); return 1f - q * q * (3 - 2 * q); }
                // State 0 or any other value means no portal is showing.
                return 0f;
            }
        }
    }
}
