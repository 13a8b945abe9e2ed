/*
 * Draws the corruption dungeon's minimap and full-screen map, runs the Void Arena boss's timed
 * area attacks, and drives the tier-selection map's layout, animation state and input reactions.
 * Both maps turn world positions into screen points through a local ToMap function: the minimap is
 * centred on the player, and the full map maps world positions onto 640-cell texture space,
 * cropped to the explored area. UpdateCorruptMechanics counts down a shared timer,
 * CorruptBossMechanic picks an attack and queues its events, and CorruptCastHold freezes the boss
 * while it charges. CorruptMechEvent turns an event into either a cast announcement or a CHazard,
 * which CorruptMechTick first telegraphs and later resolves. The tier map shares static node
 * positions built once by RnLayout and per-opening timestamps set by RnOnOpen, which the select,
 * deny, step and enter handlers update.
 */
namespace SelvaNex
{
    using System.Collections;
    using UnityEngine;

    public partial class WorldMode : MonoBehaviour
    {
        // ─── Mapa da Corrupção ───
        bool DrawCorruptMinimap(Rect r)
        {
            // Returns false without drawing anything when not in the corruption or when there is
            // no player, and true once the corruption minimap has been drawn.
            if (!inCorruption || player == null) return false;
            Vector3 pp = player.transform.position;
            Vector2 ToMap(Vector3 y)
            {
                // The offset from the player is divided by TravSpawnMin and scaled by the rect, so
                // the player sits at the centre and +z points up the screen. A point TravSpawnMin
                // units east of the player lands one full width right of centre, outside r, which
                // is why every marker is checked with r.Contains.
                Vector3 dp = (y - pp) / TravSpawnMin;
                return new Vector2(r.center.x + dp.x * r.width, r.center.y - dp.z * r.height);
            }
            // fundo do vazio
            Gui.Rect(r, new Color(0.04f, 0.02f, 0.07f));
            // Phase 2 and above counts as being in the arena; the cast hold below runs only while
            // the phase is exactly 2.
            bool atArena = corruptPhase >= 2;
            // chão explorado + coração descoberto
            if (!atArena && corruptMap != null)
            {
                // The explored-floor texture is sampled in a 55-cell window around the player's
                // cell, with every UV divided by 640. For example, cell (320,320) gives a UV rect
                // starting at 292.5/640 ≈ 0.457 and 55/640 ≈ 0.086 wide.
                Vector2Int cc = CCellOf(pp);
                float win = 55f;
                GUI.DrawTextureWithTexCoords(r, corruptMap, new Rect((cc.x - win / 2f) / 640f, (cc.y - win / 2f) / 640f, win / 640f, win / 640f));
                if (corruptHasHeart)
                {
                    Vector2 hm = ToMap(corruptHeart);
                    if (r.Contains(hm))
                    {
                        // Alpha pulses between 0.2 and 1.0. It uses unscaled time, so the pulse
                        // keeps going when the time scale changes.
                        float hp = 0.6f + 0.4f * Mathf.Sin(Time.unscaledTime * 3f);
                        Gui.RoundRect(new Rect(hm.x - 6, hm.y - 6, 12, 12), new Color(RiftClose, 0.4f, 1f, hp), 6);
                        Gui.RoundFrame(new Rect(hm.x - 8, hm.y - 8, FarCell, FarCell), new Color(1f, RiftClose, 1f, 0.8f), 1.5f, 8);
                    }
                }
            }
            else
            {
                // Arena do Vazio: só a arena
                Vector2 ac = ToMap(corruptArenaCenter);
                // The arena disc is a fixed fraction of the minimap width, not scaled through
                // ToMap, so its size on screen does not depend on TravSpawnMin.
                float ar = 0.4181818f * r.width;
                Gui.RoundRect(new Rect(ac.x - ar, ac.y - ar, ar * 2, ar * 2), new Color(NarrOut, 0.14f, NarrIn, 0.9f), ar);
                Gui.RoundFrame(new Rect(ac.x - ar, ac.y - ar, ar * 2, ar * 2), new Color(0.75f, NarrIn, 1f, 0.9f), 2, ar);
            }
            // monstros (só os visíveis/vistos), bosses destacados
            foreach (Fighter e in fighters)
            {
                // Null entries, non-monsters and dead fighters are skipped.
                if (e == null || !e.isMonster || !e.IsAlive) continue;
                Vector2 ep = ToMap(e.transform.position);
                if (!r.Contains(ep)) continue;
                // A monster counts as elite either through the corruptElites set or through its
                // definition's dungeonElite flag.
                bool isE = corruptElites.Contains(e) || (e.monsterDef != null && e.monsterDef.dungeonElite);
                bool isG = corruptNoGrow.Contains(e);
                // Bosses are drawn at 12 px, elites and no-grow monsters at 8 px, and the rest at
                // 5 px. For the colour, a boss wins over no-grow, and no-grow wins over elite.
                float s = e.isBoss ? 12 : (isE || isG ? 8 : 5);
                Gui.Rect(new Rect(ep.x - s / 2, ep.y - s / 2, s, s),
                    e.isBoss ? new Color(RiftClose, 0.35f, 1f) : (isG ? new Color(0.55f, RiftClose, 1f) : (isE ? new Color(1f, 0.75f, NarrOut) : new Color(1f, NarrOut, 0.35f))));
            }
            // aliados da mesma dungeon + libertações/coletáveis
            foreach (uint m in corruptMembers)
            {
                // Members whose remote fighter cannot be resolved are left off the map.
                Fighter rf = RemoteFighter(m); if (rf == null) continue;
                Vector2 mp = ToMap(rf.transform.position);
                if (r.Contains(mp)) Gui.Rect(new Rect(mp.x - 4, mp.y - 4, 8, 8), new Color(NarrIn, 1f, 0.6f));
            }
            foreach (Interactable iv in dungeonInteract)
            {
                Vector2 ip = ToMap(iv.pos);
                if (r.Contains(ip)) Gui.Rect(new Rect(ip.x - 4, ip.y - 4, 8, 8), CorruptPurple);
            }
            // você
            Gui.Rect(new Rect(r.center.x - 5, r.center.y - 5, 10, 10), Color.white);
            // onde está (bioma onde andaste / beco escuro / trilha)
            int rb = CorruptBioAt(pp);
            // The first match wins: arena, then within 26 flat units of the heart, then darkness
            // above 0.8, then a valid biome index, then the CVoid passage value. Anything else
            // falls back to the generic label.
            string whereTxt = atArena ? "Arena do Vazio"
                : (corruptHasHeart && Combat.Flat(pp - corruptHeart).magnitude < 26f ? "Coração da Corrupção"
                : (CorruptDarkAt(pp) > 0.8f ? "Recanto sombrio"
                : (rb >= 0 && rb < corruptBiomes.Count ? Zones.Name(corruptBiomes[rb]) : (rb == CVoid ? "Passagem corrompida" : "Corrupção"))));
            Gui.Text(new Rect(r.x, r.y + 4, r.width, SvmFogCell), whereTxt, 15, new Color(0.9f, 0.78f, 1f), TextAnchor.UpperCenter, 2);
            return true;
        }

        /// <summary>
        /// Draws the full-screen map. The discovered texture is cropped to a square around the
        /// explored floor, and the heart, remaining packs (owner only), party members and the
        /// player arrow are placed through the same crop.
        /// </summary>
        void DrawCorruptionMap()
        {   // mapa em ecrã inteiro (a escura; descobre por onde andaste)
            Gui.Rect(new Rect(0, 0, Gui.W, Gui.H), new Color(0.01f, 0.01f, 0.03f, 0.84f));
            // The map is a square, limited by whichever screen dimension is tighter.
            float size = Mathf.Min(Gui.W - 120f, Gui.H - TravHubR);
            Rect map = new Rect(Gui.W / 2f - size / 2f, TravSpawnMin, size, size);
            Gui.GlassPanel(new Rect(map.x - TunnelCeil, map.y - TunnelCeil, map.width + 28, map.height + 28), 22);
            Gui.Rect(map, new Color(0.03f, 0.02f, 0.05f));
            // caixa envolvente do descoberto (a 2 m/célula), com folga; o mapa enche bem o ecrã
            int cx0 = 0, cz0 = 0, cx1 = 639, cz1 = 639;
            // With no cFloor grid, the whole 640×640 texture is shown.
            if (cFloor != null)
            {
                // The bounds start inverted, so the first floor cell found sets both the minimum
                // and the maximum.
                cx0 = 640; cz0 = 640; cx1 = 0; cz1 = 0;
                // Every second cell on both axes is tested (320×320 checks), which is enough for a
                // bounding box.
                for (int cz = 0; cz < 640; cz += 2)
                    for (int cx = 0; cx < 640; cx += 2)
                        if (cFloor[CI(cx, cz)])
                        {
                            cx0 = Mathf.Min(cx0, cx); cx1 = Mathf.Max(cx1, cx);
                            cz0 = Mathf.Min(cz0, cz); cz1 = Mathf.Max(cz1, cz);
                        }
                // If no floor cell was found, cx1 is still below cx0, and the bounds reset to the
                // full texture.
                if (cx1 < cx0) { cx0 = cz0 = 0; cx1 = cz1 = 639; }
            }
            // The crop is a square whose side is the larger explored extent plus 12 cells of
            // margin, centred on the box. For x 100–180 and z 200–240, this gives a side of 92 and
            // a centre of (140.5, 220.5).
            float crW = Mathf.Max(cx1 - cx0, cz1 - cz0) + 12f;
            float crX = (cx0 + cx1 + 1) * 0.5f, crZ = (cz0 + cz1 + 1) * 0.5f;
            Rect srcRect = new Rect(crX - crW / 2f, crZ - crW / 2f, crW, crW);
            Vector2 ToMap(Vector3 y)
            {
                // Converts world units to cells at 2 per cell, offset by CpFieldR and GalHoldZ1.
                // The result is normalised against srcRect, with screen y flipped from map.yMax.
                float cx = (y.x - corruptOrigin.x) / 2f + CpFieldR, cz = (y.z - corruptOrigin.z) / 2f + GalHoldZ1;
                return new Vector2(map.x + (cx - srcRect.x) / srcRect.width * map.width, map.yMax - (cz - srcRect.y) / srcRect.height * map.height);
            }
            if (corruptMap != null) GUI.DrawTextureWithTexCoords(map, corruptMap,
                new Rect(srcRect.x / 640f, srcRect.y / 640f, srcRect.width / 640f, srcRect.height / 640f));
            Gui.Text(new Rect(0, TrSpeed, Gui.W, CorruptDonutOuter), "CORRUPÇÃO DIMENSIONAL", AscMax, Color.white, TextAnchor.MiddleCenter, 2);
            string biomes = "";
            // Biome names are joined with bullets; an empty list gives an empty string.
            for (int i = 0; i < corruptBiomes.Count; i++) biomes += (i > 0 ? "  •  " : "") + Zones.Name(corruptBiomes[i]);
            Gui.Text(new Rect(0, 72, Gui.W, 26), "Nível de Ruptura " + corruptTier + "  •  " + biomes, 16, new Color(0.88f, 0.78f, 1f, 0.9f), TextAnchor.MiddleCenter, 2);
            if (corruptHasHeart)
            {   // coração da fenda
                Vector2 hm = ToMap(corruptHeart);
                if (map.Contains(hm))
                {
                    float hp = 0.6f + 0.4f * Mathf.Sin(Time.unscaledTime * 3f);
                    Gui.RoundRect(new Rect(hm.x - 7, hm.y - 7, TunnelCeil, TunnelCeil), new Color(RiftClose, 0.4f, 1f, hp), 7);
                    Gui.RoundFrame(new Rect(hm.x - 10, hm.y - 10, GalHoldZ1, GalHoldZ1), new Color(1, RiftClose, 1, RiftClose), 2, 10);
                }
            }
            // Only the dungeon owner sees packs, and packs with no normals and no elite left are
            // skipped.
            if (DungeonOwnerIsMe)
                foreach (CPack cq in corruptPacks)
                {
                    if (cq.normalsLeft + (cq.eliteLeft ? 1 : 0) <= 0) continue;
                    Vector2 pm = ToMap(cq.c);
                    if (!map.Contains(pm)) continue;
                    float pr = cq.eliteLeft ? 9 : 6;
                    Gui.Rect(new Rect(pm.x - pr / 2, pm.y - pr / 2, pr, pr), cq.eliteLeft ? new Color(1f, 0.72f, NarrOut, 0.9f) : new Color(1f, 0.35f, 0.4f, 0.8f));
                }
            foreach (uint m in corruptMembers)
            {
                Fighter rf = RemoteFighter(m); if (rf == null) continue;
                Vector2 mp = ToMap(rf.transform.position);
                if (map.Contains(mp)) Gui.Rect(new Rect(mp.x - 5, mp.y - 5, 10, 10), new Color(NarrIn, 1f, 0.6f));
            }
            // The arrow is hidden in the arena, where the text below is shown instead.
            if (player != null && corruptPhase < 2)
            {
                Vector2 pm = ToMap(player.transform.position);
                if (map.Contains(pm)) MapIcons.PlayerArrow(pm, MapIcons.Yaw(player.facing), 30);
            }
            if (corruptPhase >= 2)
                Gui.Text(new Rect(map.x, map.yMax - CorruptDonutOuter, map.width, 30), "Você está na Arena do Vazio", PEmber, new Color(0.9f, 0.75f, 1f), TextAnchor.MiddleCenter, 2);
        }

        // ─── Mecânicas de chefe GIGA-DIFÍCEIS (na Arena do Vazio) ───
        void UpdateCorruptMechanics(Fighter b, float dt, float k)
        {
            // CorruptCastHold sets frozen, so this timer pauses while the boss is casting.
            if (b == null || b.frozen) return;
            corruptMechT -= dt;
            // If the boss is busy or a rift is pending, the timer stays at or below zero, and the
            // mechanic fires on the first free frame.
            if (corruptMechT > 0 || b.Busy || corruptRiftPending) return;
            // Mathf.Lerp clamps k, so the interval runs from AltarTopR at k=0 to 12 at k=1.
            corruptMechT = Mathf.Lerp(AltarTopR, 12f, k);
            CorruptBossMechanic(b, k);
        }

        void CorruptBossMechanic(Fighter b, float k)
        {
            // as mecânicas partem do CHÃO da arena, e não do ventre onde mora o boss
            Vector3 pos = CFloorPt(b.transform.position);
            float bw = corruptBossUnit * 1.2f, br = b.bodyRadius;
            // Attack radii grow with the boss's body radius. Cast time lerps from GalHoldY toward
            // 2.8, and the gap between paired attacks from RuneR toward RuneTrigger.
            float donutR = 9f + br * 0.6f, ringOut = 4.2f + br * RollTime, cast = Mathf.Lerp(GalHoldY, 2.8f, k), gap = Mathf.Lerp(RuneR, RuneTrigger, k);
            int kind = rng.Next(5);
            // A repeat is shifted by 1 to 4 modulo 5, which can never land back on the same kind.
            // Example: last 2, rolled 2, rng.Next(4)=3 gives (2+1+3)%5 = 1.
            if (kind == corruptMechLast) kind = (kind + 1 + rng.Next(4)) % 5;   // não repete a anterior
            corruptMechLast = kind;
            float total;
            switch (kind)
            {
                case 0: CorruptAffixEvent(12, pos, bw, cast, donutR, 0f, null); total = cast; break;   // solo (sai do anel)
                case 1: CorruptAffixEvent(PHay, pos, bw, cast, ringOut, 0f, null); total = cast; break;     // suba no anel
                // In CorruptMechEvent's argument order, the follow-up has delay cast+gap and show
                // time cast, so its warning appears only as the first attack detonates.
                case 2: CorruptAffixEvent(12, pos, bw, cast, donutR, 0f, null);                       // casca longe, depois colapso nele
                    CorruptAffixEvent(PHay, pos, bw, cast + gap, ringOut, cast, null); total = cast + gap; break;
                case 3: CorruptAffixEvent(PHay, pos, bw, cast, ringOut, 0f, null);                       // anel e, em seguida, na casca
                    CorruptAffixEvent(12, pos, bw, cast + gap, donutR, cast, null); total = cast + gap; break;
                default:
                    // Picks a 0° or 45° offset; the second cross is turned 45° further, so each
                    // cross covers the other's gaps.
                    float off = rng.Next(2) * 45f;                                                           // duas Cruzes (as ruas alternam)
                    CorruptAffixEvent(14, pos, bw, cast, off, 0f, null);
                    CorruptAffixEvent(14, pos, bw, cast + gap, off + 45f, cast, null); total = cast + gap; break;
            }
            // The announcement event carries the mechanic index where damage would go, and the
            // total duration and body radius in the next slots. This matches CorruptMechEvent's
            // kind-15 branch.
            CorruptAffixEvent(15, pos, kind, total, br, 0f, null);
            // Raises each of the six affix timers to at least total + 1.2 s, never shortening one
            // that is already longer.
            for (int i = 0; i < 6; i++) corruptAffixT[i] = Mathf.Max(corruptAffixT[i], total + 1.2f);
            StartCoroutine(CorruptCastHold(b, total));
        }

        IEnumerator CorruptCastHold(Fighter b, float secs)
        {   // o chefe fica parado em pose de conjuração enquanto o efeito carrega
            if (b == null) yield break;
            b.StopDash();
            b.frozen = true;
            b.Pose(new Vector3(-160, 0, CorruptDonutOuter), new Vector3(-160, 0, -40), new Vector3(GalHoldZ0, 0, 0), 12f);
            float t = 0;
            // Holds for secs + 0.35 s of scaled time. It stops early if the boss dies or is
            // destroyed, the player leaves the corruption, or the phase changes from 2.
            while (t < secs + 0.35f && b != null && b.IsAlive && inCorruption && corruptPhase == 2)
            { t += Time.deltaTime; yield return null; }
            // The boss may have been destroyed during the wait.
            if (b == null) yield break;
            b.frozen = false;
            // The pose is left alone if the boss is busy with another action.
            if (!b.Busy) b.ClearPose();
        }

        void CorruptMechEvent(byte kind, Vector3 p, float a, float b, float c, float d)
        {
            // Kind 15 is only an announcement and creates no hazard.
            if (kind == 15) { CorruptMechCast(p, Mathf.RoundToInt(a), b, c); return; }
            // Each hazard lives 0.1 s past its detonation. For kind PHay, c becomes the inner safe
            // radius and the outer radius is fixed at CorruptDonutOuter. c is also copied into
            // ang, which the cross kind reads as its angle.
            corruptHazards.Add(new CHazard { kind = kind, p = p, dmg = a, delay = b, showAt = d, life = b + 0.1f,
                radius = kind == PHay ? CorruptDonutOuter : c, inner = c, ang = c });
        }
        void CorruptMechCast(Vector3 p, int m, float secs, float br)
        {   // anúncio + aviso, e as rodas rúnicas (só efeito visual)
            // The index is clamped, so an out-of-range mechanic number still picks a name and
            // hint.
            int mi = Mathf.Clamp(m, 0, MechNames.Length - 1);
            // Index 4 is the cross. Indices 1 and 3 are the attacks that open with the ring, and
            // the rest open with the outer blast.
            Color mc = mi == 4 ? MechCross : (mi == 1 || mi == 3) ? MechIn : MechOut;
            // The banner lasts the cast time, capped at 3.2 s.
            Fx.Banner(MechNames[mi], MechHints[mi], mc, Mathf.Min(3.2f, secs));
            Sfx.Play(Snd.UltCharge, 0.9f, 0.55f, 0f); Sfx.Play(Snd.Rune, RollTime, 0.8f, 0f);
            using (NetSync.Scope ns = NetSync.Local())
            {
                CorruptVfx.Rune(p, br + 3f, mc, secs + NarrOut, 50f);                          // roda rúnica grande a girar
                CorruptVfx.Rune(p, br + 1.6f, Color.white, secs + NarrOut, -80f);              // roda interna ao contrário
                Fx.Magic(1, p, Vector3.forward, br + RuneTrigger, secs + 0.2f, mc);                 // partículas na roda
                Fighter boss = CorruptBossRef;
                if (boss != null && boss.model != null)
                {   // o efeito sobe pelas MÃOS do chefe (conjuração real) + coluna de força
                    float bh = CorruptBossHeight(boss);
                    if (boss.model.handR != null) CorruptVfx.Charge(boss.model.handR, mc, secs, bh * 0.09f);
                    if (boss.model.handL != null) CorruptVfx.Charge(boss.model.handL, mc, secs, bh * 0.09f);
                    // The head is used only when the right hand is missing.
                    if (boss.model.handR == null && boss.model.head != null) CorruptVfx.Charge(boss.model.head, mc, secs, bh * 0.11f);
                }
                Fx.Pillar(p, mc, TunnelCeil, br + 1.5f, 0.8f);
            }
        }

        /// <summary>
        /// Returns true on the tick the hazard detonates, and false before that.
        /// </summary>
        bool CorruptMechTick(CHazard h, Vector3 pp, bool alive)
        {   // o aviso dispara a roda; no detonar, o impacto, e dano único a quem está dentro/na linha
            Vector3 fwd = Vector3.forward;
            // The warning fires once, when the hazard's clock reaches showAt.
            if (!h.started && h.t >= h.showAt)
            {
                h.started = true;
                // The remaining time is floored at 0.35 s, so a late warning is still visible. For
                // example, delay 3 at t=2.9 gives 0.35.
                float rem = Mathf.Max(0.35f, h.delay - h.t);
                Vector3 hat = h.p + Vector3.up * 7f;
                using (Fx.EssentialScope es = Fx.Essential())
                {
                    if (h.kind == 12) { Telegraph.Spawn(Telegraph.Shape.Circle, h.p, fwd, h.radius, 0f, rem, Telegraph.Heavy); Fx.Text("SAIA!", hat, MechOut, 5f, rem); }
                    else if (h.kind == PHay) { Telegraph.Spawn(Telegraph.Shape.Ring, h.p, fwd, h.radius, h.inner, rem, Telegraph.Heavy); Fx.Text("PERTO DO CHEFE!", hat, MechSafe, 5f, rem); }
                    else for (int az = 0; az < 2; az++) { Vector3 tf = Quaternion.Euler(0, h.ang + az * 90f, 0) * fwd;
                        // Cross warnings are two perpendicular 88-unit lines, each starting 44
                        // units behind the centre.
                        Telegraph.Spawn(Telegraph.Shape.Line, h.p - tf * 44f, tf, 88f, 6f, rem, Telegraph.Heavy); }
                }
                using (NetSync.Scope ns = NetSync.Local())    // a roda rúnica a clarear até ao detonar
                {
                    if (h.kind == 12) CorruptVfx.Rune(h.p, h.radius, MechOut, rem + 0.1f, 35f);
                    else if (h.kind == PHay) { CorruptVfx.Rune(h.p, h.inner, MechSafe, rem + 0.1f, -45f); Fx.Ring(h.p, h.inner, MechSafe, 48, 0f, 0.12f, 0.35f, rem); }
                    else for (int az = 0; az < 2; az++)
                    {
                        Vector3 tf = Quaternion.Euler(0, h.ang + az * 90f, 0) * fwd;
                        // Six small runes mark each arm, at ±6, ±12 and ±18 units from the centre.
                        for (int k = -3; k <= 3; k++) if (k != 0) CorruptVfx.Rune(h.p + tf * (k * 6f), 1.6f, MechCross, rem + 0.1f, 90f);
                    }
                }
                Sfx.Play(Snd.Vortex, 0.6f, h.kind == PHay ? 1.4f : 1f, 0f);
            }
            // The hit flag makes the damage check run only once, at or after the delay.
            if (h.hit || h.t < h.delay) return false;
            h.hit = true;
            float pd = Combat.Flat(pp - h.p).magnitude;
            // If there is no player, a 0.4 body radius is used.
            float pRad = player != null ? player.bodyRadius : 0.4f;
            bool pIn = false;
            if (h.kind == 12)
            {
                using (NetSync.Scope ns = NetSync.Local())
                {
                    Fx.Pillar(h.p, Color.white, 34, 3f, 0.6f);
                    for (int i = 0; i < 10; i++) Fx.Pillar(h.p + Quaternion.Euler(0, i * 36f + Random.value * 18f, 0) * fwd * h.radius * Random.Range(0.45f, 0.92f), MechOut, 9f, 1.3f, 0.55f);
                    Fx.Shockwave(h.p, h.radius, MechOut, 5f); Fx.Ring(h.p, 0.5f, MechOut, 64, h.radius * 0.85f, 0.2f, 0.4f, 0.5f);
                    CorruptVfx.Crack(h.p, h.radius, MechOut, 3.5f);
                    Fx.Burst(h.p + Vector3.up, MechOut, 30, 12f, 0.2f, 0.8f, 34, 1.2f);
                }
                // The blast hits anyone within the radius plus half their body radius.
                CorruptVfx.ShakeAt(h.p, 1f, 0.45f, 55f); pIn = pd < h.radius + pRad * 0.5f;
            }
            else if (h.kind == PHay)
            {
                using (NetSync.Scope ns = NetSync.Local())
                {
                    float[] rr = { h.inner + 3f, h.inner + 9f, h.inner + 14f }; int[] ns2 = { 8, 12, 14 };
                    for (int az = 0; az < 3; az++) for (int i = 0; i < ns2[az]; i++) Fx.Pillar(h.p + Quaternion.Euler(0, (i + az * 0.5f) / ns2[az] * 360f, 0) * fwd * rr[az], az == 1 ? Color.white : MechIn, 10f - az * 1.5f, 1.4f, 0.55f);
                    Fx.Ring(h.p, h.inner, MechIn, 72, 26f, 0.2f, 0.45f, 1.2f); Fx.Shockwave(h.p, h.radius * 0.6f, MechIn, 1.6f);
                    CorruptVfx.Crack(h.p, h.radius * 0.6f, MechIn, 3.5f);
                }
                // The ring hits the band between just inside the inner radius and the outer
                // radius; standing inside the inner radius is safe.
                CorruptVfx.ShakeAt(h.p, 1f, 0.45f, 60f); pIn = pd > h.inner - pRad * 0.2f && pd < h.radius;
            }
            else
            {
                for (int a = 0; a < 2; a++)
                {
                    Vector3 tf = Quaternion.Euler(0, h.ang + a * 90f, 0) * fwd;
                    using (NetSync.Scope ns = NetSync.Local())
                    {
                        Fx.Shot(4, h.p - tf * 44f, tf, 88f, MechCross, 1.6f, 1.2f);
                        for (int k = -6; k <= 6; k++) if (k != 0) Fx.Pillar(h.p + tf * (k * 3.2f), k % 2 == 0 ? Color.white : MechCross, 8f, 1.6f, 0.4f);
                    }
                    Vector3 pl = Combat.Flat(pp - h.p);
                    // The player's flat offset is split into along-arm and perpendicular parts.
                    // With the arm along +z and an offset of (10,0,2), along is 2 and perp is 10,
                    // which misses.
                    float along = Vector3.Dot(pl, tf), perp = (pl - tf * along).magnitude;
                    // Either arm is enough to hit, and both arms are always checked.
                    if (Mathf.Abs(along) < 44f && perp < 3f + pRad * 0.4f) pIn = true;
                }
                CorruptVfx.ShakeAt(h.p, 0.8f, 0.4f, 60f);
            }
            Sfx.Play(Snd.UltBoom, 0.8f, h.kind == PHay ? 0.6f : 0.75f, 0f);
            Sfx.Play(Snd.Explosion, 0.8f, 1.2f, 0f);
            // Damage is applied only if the player is alive and inside the area; ring hits pass 10
            // where the others pass TunnelCeil.
            if (alive && pIn) { CorruptHazardHit(h.dmg, h.p, h.kind == PHay ? 10f : TunnelCeil, 0.45f); Fx.HitStop(0.08f, 0.05f); }
            return true;
        }

        // ─── Arena da Corrupção: o MAPA DAS TIERS ───
        static void RnLayout()
        {   // calculado uma só vez (fixo), nunca em cada frame
            // The positions are cached in static arrays; a non-null rnPY means they are already
            // built.
            if (rnPY != null) return;
            float[] px = new float[ItemScarecrow], py = new float[ItemScarecrow];
            float cum = 0f;
            for (int t = 1; t <= 50; t++)
            {
                // Each tier adds RnSpacing. Tiers divisible by 10, and the tier just after each,
                // add SvmFogCell more, and tier 50 adds CorruptCrossL on top.
                if (t > 1)
                {
                    cum += RnSpacing;
                    if (t % 10 == 0 || (t - 1) % 10 == 0) cum += SvmFogCell;          // a passarela de um patamar novo
                    if (t == 50) cum += CorruptCrossL;                                      // o bocão, o mais alto
                }
                // Horizontal position blends two sines and is clamped to [-1, 1]; tier 50 is
                // centred.
                px[t] = t == 50 ? 0f : Mathf.Clamp(0.74f * Mathf.Sin(t * 0.62f + NarrOut) + 0.24f * Mathf.Sin(t * 1.71f + 0.5f), -1f, 1f);
                py[t] = cum;
            }
            rnPX = px; rnPY = py;
        }

        /// <summary>
        /// Tiers below 50 take their band; tier 50 uses a separate colour index, 6.
        /// </summary>
        static int RnKind(int tier) { return tier < 50 ? CorruptBand(tier) : 6; }   // a cor do nó

        static float RnRadius(int i)
        {   // secundário 25 · elite (10/20/30/40) 35 · o Chefe 46
            return i >= 50 ? 46f : (i % 10 == 0 ? 35f : 25f);
        }

        /// <summary>
        /// x spreads up to 31% of the width either side of centre. y rises with rnPY, and a larger
        /// rnView scrolls the nodes down.
        /// </summary>
        Vector2 RnPos(Rect map, int i) { return new Vector2(map.center.x + rnPX[i] * map.width * 0.31f, map.center.y - (rnPY[i] - rnView)); }

        float RnViewMin(Rect map) { return map.height * 0.5f - 74f; }
        /// <summary>
        /// The maximum is never below the minimum, so the scroll range cannot invert on a tall map.
        /// </summary>
        float RnViewMax(Rect map) { return Mathf.Max(RnViewMin(map), rnPY[50] - map.height * 0.5f + 100f); }

        /// <summary>
        /// A negative rnChargeAt means no charge; otherwise the charge goes from 0 to 1 over 0.8 s.
        /// </summary>
        float RnChargeK(float now) { return rnChargeAt < 0 ? 0f : Mathf.Clamp01((now - rnChargeAt) / 0.8f); }

        static float RnEdgeFade(Rect map, Vector2 p)
        {   // o esbater perto das margens de cima e de baixo
            // Fades over 46 px at the top edge and 46 px above the bottom inset of AltarTopR.
            return Mathf.Clamp01((p.y - map.y) / 46f) * Mathf.Clamp01((map.yMax - AltarTopR - p.y) / 46f);
        }

        float RnLit(int i, int maxT, float now)
        {   // o acender, nó a nó, de baixo p'ra cima (0-1 de cada um)
            // Each node waits an extra 0.05 s per step after rnOpenFirst, and nodes past maxT + 1
            // share its delay. For example, with rnOpenFirst 6, node 9 starts at NarrOut + 0.15 s
            // and lights over 0.28 s.
            float fa = NarrOut + Mathf.Max(0, Mathf.Min(i, maxT + 1) - rnOpenFirst) * 0.05f;
            return RnSs(0f, 1f, (now - rnOpenAt - fa) / 0.28f);
        }

        static Color RnPal(Color[] p, float f)
        {   // gradação entre tons da paleta
            // The fraction blends adjacent colours. With three colours and f = 1.25, the result is
            // 75% p[1] and 25% p[2].
            f = Mathf.Clamp(f, 0f, p.Length - 1);
            int i = Mathf.FloorToInt(f), j = Mathf.Min(i + 1, p.Length - 1);
            return Color.Lerp(p[i], p[j], f - i);
        }

        void RnOnOpen()
        {   // a ABERTURA do mapa
            RnLayout();
            RnEnsureSounds();
            float now = Time.unscaledTime;
            rnOpenAt = now;
            // Setting -99 makes every timed effect read as long finished.
            rnSelAt = rnDenyAt = rnShakeAt = rnDenyMsgUntil = -99f;
            rnChargeAt = -1f; rnDrag = rnDragMoved = false;
            rnHover = rnHoverPrev = 0;
            int st = Mathf.Clamp(corruptSelTier, 1, 50);
            // The lighting sequence starts four tiers below the selection, but never below tier 1.
            rnOpenFirst = Mathf.Max(1, st - 4);
            rnLitPlayed = rnOpenFirst - 1;
            // a vista começa um pouco abaixo do passe e desliza ao alvo
            rnViewTarget = rnPY[st];
            rnView = rnViewTarget - CorruptNeed;
            rnBandF = RnKind(st);
            var tearRnd = new System.Random(rng.Next());
            // Fresh jag values in [-1, 1) for each opening, seeded from rng.
            for (int j = 0; j < rnTearJag.Length; j++) rnTearJag[j] = (float)tearRnd.NextDouble() * 2f - 1f;
            int kind = RnKind(st);
            if (rnTear != null)
            {   // o som do rasgo + o carrilhão
                // Pitch drops 0.03 per band, so higher bands sound deeper.
                RnPlay(rnTear, 0.5f, 1f - 0.03f * kind);
                RnPlay(rnChime, 0.20f, 0.9f - 0.03f * kind);
            }
            else Sfx.Play(Snd.Vortex, 0.5f, 1.3f, 0f);           // som de recurso
        }

        void RnShake(float amp, float dur) { rnShakeAt = Time.unscaledTime; rnShakeAmp = amp; rnShakeDur = Mathf.Max(0.05f, dur); }

        Vector2 RnShakeOffset(float now)
        {
            float a = 0f;
            float u = (now - rnShakeAt) / rnShakeDur;
            // The shake decays quadratically; halfway through, it is a quarter of rnShakeAmp.
            if (u >= 0f && u < 1f) a = rnShakeAmp * (1f - u) * (1f - u);   // o tremor da recusa, a cair
            // While charging, the shake is at least 1.2, rising to 5.7 at full charge.
            if (rnChargeAt >= 0f) a = Mathf.Max(a, 1.2f + 4.5f * RnChargeK(now));
            if (a <= 0.01f) return Vector2.zero;
            // Different frequencies on each axis keep the shake from tracing a straight line.
            return new Vector2(Mathf.Sin(now * 83f) * a, Mathf.Cos(now * 71f) * a * RollTime);
        }

        void RnSelect(int i, bool center)
        {   // o som da banda + o estremecimento na moldura
            corruptSelTier = i;
            rnSelAt = Time.unscaledTime;
            int kind = RnKind(i);
            RnPlay(rnBoom, 0.6f, 1.05f - 0.05f * kind);
            RnPlay(rnChime, 0.28f, 1f - 0.035f * kind);
            RnShake(3.5f + 0.4f * kind, 0.24f);
            if (center) rnViewTarget = rnPY[i];                  // o jogador CHAMOU este passe: vai até ele
        }

        void RnDeny(int i)
        {   // tier bloqueado: som de recusa, tremor e aviso
            rnDenyNode = i;
            rnDenyAt = Time.unscaledTime;
            rnDenyMsgTier = i;
            rnDenyMsgUntil = Time.unscaledTime + 2.4f;
            RnSndDenied();
            RnShake(4.5f, NarrOut);
        }

        void RnClickNode(int i, int maxT)
        {   // os nós ficam sempre clicáveis: os bloqueados dão recusa
            // Locked tiers are checked first, then a change of selection; clicking the current
            // tier only plays the chime.
            if (i > maxT) { RnDeny(i); return; }
            if (i != corruptSelTier) { RnSelect(i, false); return; }
            RnPlay(rnChime, 0.18f, 1.05f - 0.035f * RnKind(i));  // o já selecionado: só o carrilhão
        }

        void RnStep(int dir, int maxT)
        {   // as SETAS: passo a passo pelo mapa, o tom assenta a cada degrau
            int n = corruptSelTier + dir;
            // Steps past tier 1 or 50 are ignored.
            if (n < 1 || n > 50) return;
            // A locked tier is denied, but the view still scrolls to it.
            if (n > maxT) { RnDeny(n); rnViewTarget = rnPY[n]; return; }
            RnSelect(n, true);
        }

        void RnBeginEnter(int via)
        {   // a ENTRADA: carrega a fenda e entra
            // Ignored while a charge is already running or a rift is busy.
            if (rnChargeAt >= 0f || RiftBusy) return;
            // Below level 50, the player gets only the deny feedback.
            if (Save.level < 50) { rnDenyNode = corruptSelTier; rnDenyAt = Time.unscaledTime; RnSndDenied(); RnShake(4.5f, NarrOut); return; }
            // With no crown, the map shakes and TryOpenCorruption is called with false, without
            // starting the charge.
            if (Save.mats[(int)Drops.CorruptedCrown] < 1)
            { RnShake(4.5f, NarrOut); TryOpenCorruption(via, false); return; }   // sem coroa
            // Starting the charge sets rnChargeAt, which RnChargeK and RnShakeOffset read.
            rnChargeAt = Time.unscaledTime; rnChargeVia = via;
            int k = RnKind(corruptSelTier);
            RnPlay(rnRumble, 0.72f, 1f - 0.03f * k); RnPlay(rnBoom, NarrIn, 0.8f - 0.03f * k);
        }

        void RnSndDenied()
        {
            // Plays a beep when no deny clip is loaded.
            if (rnDenied != null) RnPlay(rnDenied, 0.55f, 1f);
            else Sfx.Play(Snd.Beep, 0.6f, RollTime, 0.06f);
        }
    }
}
