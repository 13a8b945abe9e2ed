/*
 * Drives four necromancer boss attacks as coroutines, plus static name tables and colors that the
 * partial class shares. Each attack sets owner.actionMove to zero and turns on owner.superArmor.
 * It then draws a telegraph, yields for the wind-up, applies damage through Combat or HitOne,
 * spawns effects, and turns superArmor off again before its last yields. The phase number ph and
 * HeroInst raise counts, durations and gap sizes. When WorldMode.I exists, bone walls and clones
 * also hand spawn points to it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    // Boss Necromante: paredes que fecham espaço, correntes de dreno, cópias e zonas de área.
    // Pose que vende o golpe, telégrafo antes do dano, HeroBoost aumenta quantidade e duração.
    public partial class MonsterWeapon
    {
        // ---- MURALHAS DE OSSOS (bone_walls): 4–5 paredes que avançam sobre o jogador.
        // Cada parede tem UM buraco — espaço de verdade para atravessar.
        // Alto-fim: buraco menor, +1 parede.
        private IEnumerator NecroBoneWalls(int ph)
        {
            // The superArmor set here is only cleared at the end of the method, so any new early
            // exit must clear it too.
            owner.actionMove = 0f; owner.superArmor = true;
            Vector3 aim = LockAim();
            Vector3 side = Vector3.Cross(Vector3.up, aim);
            Vector3 home = NecroHome;
            // Phase 3 or later gives 5 walls, otherwise 4, and HeroInst adds one, so there are 4
            // to 6 walls.
            int walls = (ph >= 3 ? 5 : 4) + (HeroInst ? 1 : 0);
            owner.Pose(new Vector3(-160, 40f), new Vector3(-160, -40f), new Vector3(-25, 0), 12f);
            Fx.Text("MURALHAS DE OSSOS", Pos + Vector3.up * (2.6f * S), NecroBone, 1.8f, 1.5f);
            Sfx.Play(Snd.Rune, 1.0f * MobVol, 0.45f);
            List<Vector3> lastLine = null;
            for (int k = 0; k < walls; k++)
            {
                // Wall centers are spread evenly from -24 to +24 along aim. With 5 walls the step
                // is 12, giving -24, -12, 0, 12 and 24. Max keeps the divisor at least 1.
                float off = -24f + k * (48f / Mathf.Max(1, walls - 1));
                Vector3 lc = home + aim * off;
                // The integer Random.Range excludes its upper bound, so gapStart is 2 to 8. Even 8
                // plus a gap of 3 ends at index 10, so the hole always falls inside the 12
                // segments.
                int gapStart = Random.Range(2, 9); int gapLen = HeroInst || ph >= 3 ? 2 : 3;
                List<Vector3> line = new List<Vector3>();
                // The first wall gets the longer 1.3 wind-up. Later walls use 0.9.
                float t = Wind(k == 0 ? 1.3f : 0.9f);
                for (int i = 0; i < 12; i++)
                {
                    if (i >= gapStart && i < gapStart + gapLen) continue;
                    // Segment starts run from -36 to +30 along side, and each segment is 6 wide,
                    // so the wall spans -36 to +36 around lc.
                    Vector3 p = lc + side * ((i - 6f) * 6f);
                    Telegraph.Line(p, side, 6f, 1.8f, t, TC(true), owner);
                    // The segment center is stored, so the hit below subtracts half a width to get
                    // back the same start point the telegraph used.
                    line.Add(p + side * 6f * 0.5f);
                }
                WarnUp(t); yield return W(t);
                foreach (Vector3 seg in line)
                {
                    // The origin, direction, length and width match the telegraph, so the damage
                    // area is exactly the warned one.
                    Combat.Line(owner, seg - side * 6f * 0.5f, side, 6f, 1.8f, H(d.dmg * 1.2f, 0.5f, 7f), 6f);
                    Fx.Pillar(seg, NecroBone, 5.5f, 1.6f, 0.9f);
                    Fx.Pillar(seg + side * 2f, d.fx, 3.5f, 0.8f, 0.6f);
                    Fx.MobBurst(seg, NecroBone, 6, 6f, 0.16f, 0.6f);
                }
                Sfx.Play(Snd.Explosion, 0.8f * MobVol, 0.7f + k * 0.05f);
                Fx.Shake(0.45f, 0.2f);
                // Only the final wall's segments are kept for the raise step.
                lastLine = line;
                yield return W(0.2f);
            }
            // WorldMode ativo: as almas da ÚLTIMA parede se levantam — 4 esqueletos
            // (6 no Hero-Boost) invocados logo atrás dela.
            if (lastLine != null && WorldMode.I != null)
            {
                List<Vector3> raise = new List<Vector3>();
                int nn = HeroInst ? 6 : 4;
                // lastLine holds 12 minus gapLen points, so 9 or 10. The index i*Count/nn spreads
                // the picks: with Count 10 and nn 4 they are 0, 2, 5 and 7.
                for (int i = 0; i < nn && i < lastLine.Count; i++)
                {
                    // Each point is moved 3 units back along -aim, then clamped to the arena
                    // around home.
                    Vector3 sp = Combat.ClampToArena(home, lastLine[i * lastLine.Count / nn] - aim * 3f, 0.5f);
                    raise.Add(sp);
                }
                foreach (Vector3 sp in raise)
                {
                    Fx.MobRing(sp, 1.4f, d.fx, 20, 1f, 0.12f, 0.2f, 0.8f);
                    Fx.Pillar(sp, d.fx, 4f, 0.7f, 0.6f);
                }
                WorldMode.I.RaidSummon(owner, raise, 1f);
            }
            owner.superArmor = false; yield return W(0.6f);
        }
        // ---- DRENO DE ALMAS (soul_tether): corrente marca uns jogadores; cada um periodicamente
        // perde vida e cura o necromante. Corrente longe demais quebra (solta o dreno).
        // Alto-fim: +1 corrente, dura mais.
        // O dreno acaba quando o necromante morre.
        private IEnumerator NecroTether(int ph)
        {
            owner.actionMove = 0f; owner.superArmor = true;
            List<Fighter> cand = NecroTargets(40f);
            // The integer ph/2 gives 1 chain in phase 1, 2 in phases 2 and 3, and 3 in phase 4.
            // HeroInst adds one, and the total is capped by the number of candidates.
            int n = Mathf.Min(cand.Count, 1 + ph / 2 + (HeroInst ? 1 : 0));
            List<Fighter> linked = new List<Fighter>();
            while (linked.Count < n && cand.Count > 0)
            {
                // Picks at random without replacement by removing each chosen entry from cand.
                int k = Random.Range(0, cand.Count); linked.Add(cand[k]); cand.RemoveAt(k);
            }
            // With no target, armor is released and the attack ends before any pose, text or
            // sound.
            if (linked.Count == 0) { owner.superArmor = false; yield break; }
            owner.Pose(new Vector3(-120, 50f), new Vector3(-120, -50f), new Vector3(-15, 0), 12f);
            Fx.Text("DRENO DE ALMAS  •  CORRAM PARA LONGE", Pos + Vector3.up * (2.6f * S), NecroCurseC, 1.6f, 2.0f);
            foreach (Fighter t in linked)
                Fx.Text("CORRENTE DE ALMA! AFASTE-SE", t.transform.position + Vector3.up * 3.4f, NecroCurseC, 1.1f, 2.2f);
            Sfx.Play(Snd.DarkMagic, 1.0f * MobVol, 0.5f);
            float dur = HeroInst ? 7f : 6f;
            float tt = 0f, tick = 0.5f, ring = 0f;
            // alive runs in parallel with linked by index. Once false, a chain never reconnects,
            // even if its target comes back within range.
            List<bool> alive = new List<bool>();
            foreach (Fighter f in linked) alive.Add(true);
            // chave base por necromante, uma por corrente.
            int baseKey = 77800 + (owner.GetHashCode() & 255) * 4;
            // The loop also ends early once every chain has broken.
            while (tt < dur && owner != null && owner.IsAlive)
            {
                Vector3 cc = Pos + Vector3.up * (1.4f * S); bool any = false;
                for (int i = 0; i < linked.Count; i++)
                {
                    Fighter t = linked[i];
                    if (!alive[i]) continue;
                    if (t == null || !t.IsAlive) { alive[i] = false; continue; }
                    Vector3 tp = t.transform.position + Vector3.up;
                    // A target whose flattened distance from the boss passes 24 breaks its chain
                    // for good.
                    if (Combat.Flat(tp - Pos).magnitude > 24f)
                    {
                        // Quebra por DISTÂNCIA: solta o dreno.
                        alive[i] = false;
                        Fx.Text("CORRENTE QUEBRADA!", tp + Vector3.up * 2f, Color.white, 1.2f, 1.2f);
                        Fx.Burst(tp, NecroCurseC, 24, 8f, 0.14f, 0.6f, 14f);
                        Sfx.Play(Snd.Shatter, 0.9f * MobVol, 0.8f);
                        continue;
                    }
                    any = true;
                    Fx.Shot(1, cc, (tp - cc).normalized, (tp - cc).magnitude, NecroCurseC, 0.55f, baseKey + i);
                }
                if (!any) break;              // todas as correntes quebraram — o dreno acaba
                ring -= Time.deltaTime;
                // The ring is redrawn every 0.45 s with radius 24, the same as the break distance,
                // so it shows the escape limit.
                if (ring <= 0f) { ring = 0.45f; Fx.MobRing(Pos, 24f, NecroCurseC, 64, 0.3f, 0.12f, 0.22f, 0.5f); }
                tick -= Time.deltaTime;
                if (tick <= 0f)
                {
                    // tick is reset to 0.5 rather than incremented, so leftover frame time is
                    // dropped and ticks come about every 0.5 s or a little later.
                    tick = 0.5f; int live = 0;
                    for (int i = 0; i < linked.Count; i++)
                    {
                        if (!alive[i] || linked[i] == null) continue;
                        // Each tick deals 22% of d.dmg to each linked target.
                        HitInfo drain = H(d.dmg * 0.22f, 0f, 0f, false);
                        HitOne(linked[i], drain, Vector3.zero); live++;
                    }
                    if (live > 0)          // cura o dono por corrente ativa
                    {
                        // The boss heals 0.6% of maxHp per live chain per tick. Two chains held
                        // for the full 6 s give about 12 ticks, so 2 × 12 × 0.6% = 14.4% of maxHp.
                        owner.Heal(owner.maxHp * 0.006f * live, true);
                        Fx.MobBurst(cc, NecroCurseC, 6, 3f, 0.14f, 0.6f, -3f, 0.5f);
                    }
                }
                // tt grows by frame time, and yield return null resumes next frame, so dur is
                // measured in game seconds.
                tt += Time.deltaTime; yield return null;
            }
            owner.superArmor = false; yield return W(0.6f);
        }
        // ---- VÉU DAS SOMBRAS (shadow_clones): pulso ao redor + teleporte. O necromante reaparece
        // num ponto sorteado e sombras surgem nos demais. Alto-fim: +1 cópia.
        private IEnumerator NecroClones(int ph)
        {
            owner.actionMove = 0f; owner.superArmor = true;
            Vector3 home = NecroHome;
            Fx.Text("VÉU DAS SOMBRAS", Pos + Vector3.up * (2.6f * S), NecroCurseC, 1.8f, 1.5f);
            owner.Pose(new Vector3(-150, 80f), new Vector3(-150, -80f), new Vector3(-20, 0), 12f);
            Sfx.Play(Snd.Blink, 1.0f * MobVol, 0.5f);
            float t = Wind(0.9f);
            Telegraph.Circle(Pos, 7f, t, TC(true), owner); WarnUp(t); yield return W(t);
            // The hit uses the same radius 7 as the circle telegraphed just before it.
            Combat.Radial(owner, Pos, 7f, H(d.dmg * 0.9f, 0.4f, 5f), 12f);
            Fx.Warp(Pos, d.fx, false);                       // sumiço
            Fx.Burst(Pos + Vector3.up * 3f, NecroCurseC, 50, 12f, 0.2f, 0.8f, 14f);
            // pontos em volta do centro; o primeiro é o do necromante, os outros das cópias.
            int n = (ph >= 4 ? 3 : 2) + (HeroInst ? 1 : 0);
            float a0 = Random.value * 360f;
            List<Vector3> spots = new List<Vector3>();
            for (int k = 0; k <= n; k++)
            {
                // Angles are evenly spaced from a random start, so n=2 places points 120° apart.
                // Each point is 14 to 20 units from home, clamped to the arena.
                Vector3 dir = Quaternion.Euler(0f, a0 + k * 360f / (n + 1), 0f) * Vector3.forward;
                spots.Add(Combat.ClampToArena(home, home + dir * Random.Range(14f, 20f), 0.5f));
            }
            // The first spot goes to the boss, and the remaining ones go to the shades.
            Vector3 me = spots[0]; spots.RemoveAt(0);
            yield return W(0.35f); owner.Teleport(me);
            Fx.Warp(me, d.fx, true);
            Fx.MobRing(me, 1f, NecroCurseC, 40, 12f, 0.2f, 0.3f, 0.6f);
            // WorldMode ativo: cada ponto restante recebe uma sombra.
            WorldMode.I?.RaidSpawnShades(owner, spots);
            Fx.Shake(0.5f, 0.3f);
            Sfx.Play(Snd.Portal, 1.0f * MobVol, 0.5f);
            yield return W(0.5f);
            // Armor is dropped before Volley, so the volley runs without superArmor.
            owner.superArmor = false;
            yield return Volley(10, 160f, 0.7f);
        }
        // ---- CEMITÉRIO DESPERTO (graveyard_wake): dois padrões. RAIOS (fase 3+, metade das
        // vezes): 4 raios a partir do centro, em duas ondas, a segunda girada 45°. ANEL: aros
        // concêntricos que explodem de dentro pra fora.
        // Alto-fim (hero): +1 aro.
        private IEnumerator NecroGraveyard(int ph)
        {
            owner.actionMove = 0f; owner.superArmor = true;
            // The center is captured once, so rays and rings stay where the boss stood when the
            // attack began.
            Vector3 home = Pos;
            owner.Pose(new Vector3(-175, 20f), new Vector3(-175, -20f), new Vector3(-30, 0), 12f);
            Fx.Text("CEMITÉRIO DESPERTO", Pos + Vector3.up * (2.6f * S), NecroBone, 1.8f, 1.5f);
            Sfx.Play(Snd.UltCharge, 0.9f * MobVol, 0.4f);
            if (ph >= 3 && Random.value < 0.5f)
            {
                // RAIOS: 4 raios em cruz; a segunda onda gira 45°.
                float baseAng = Random.value * 45f;
                for (int k = 0; k < 2; k++)
                {
                    float t = Wind(k == 0 ? 1.3f : 1.0f);
                    List<Vector3> dirs = new List<Vector3>();
                    for (int ray = 0; ray < 4; ray++) dirs.Add(Quaternion.Euler(0f, baseAng + k * 45f + ray * 90f, 0f) * Vector3.forward);
                    foreach (Vector3 dir in dirs) Telegraph.Line(home, dir, 38f, 4.5f, t, TC(true), owner);
                    WarnUp(t); yield return W(t);
                    foreach (Vector3 dir in dirs)
                    {
                        Combat.Line(owner, home, dir, 38f, 4.5f, H(d.dmg * 1.3f, 0.5f, 6f), 9f);
                        for (int i = 1; i <= 9; i++)
                        {
                            // Effects sit every 4.1 units, up to 36.9, which stays inside the
                            // 38-long damage line.
                            Vector3 bp = home + dir * (i * 4.1f);
                            Fx.Pillar(bp, i % 2 == 0 ? NecroBone : d.fx, 4f + i % 3, 1.1f, 0.6f);
                            if (i % 3 == 0) Fx.MobBurst(bp, NecroBone, 6, 6f, 0.14f, 0.6f);
                        }
                    }
                    Sfx.Play(Snd.Explosion, 0.9f * MobVol, 0.7f);
                    Fx.Shake(0.5f, 0.25f);
                    yield return W(0.25f);
                }
            }
            else
            {
                // ANEL: aros concêntricos, de dentro pra fora.
                float gap = 8f; int rings = HeroInst ? 5 : 4;
                for (int ri = 0; ri < rings; ri++)
                {
                    // Ring 0 is the disc from 0 to 8, ring 1 is the band from 8 to 16, and so on.
                    // Only ring 0 uses a full circle telegraph.
                    float r0 = ri * gap, r1 = r0 + gap;
                    float t = Wind(ri == 0 ? 1.4f : 0.75f);
                    if (ri == 0) Telegraph.Circle(home, r1, t, TC(true), owner);
                    else Telegraph.Ring(home, r1, r0, t, TC(true), owner);
                    // Only the first ring calls WarnUp, and it also gets the longer 1.4 wind-up.
                    if (ri == 0) WarnUp(t);
                    yield return W(t);
                    // The query radius is padded by 10 and the band is then tested by hand. With
                    // r0=8, r1=16 and bodyRadius 0.5, a fighter at 7.5 to 16.5 is hit and pushed
                    // outward with strength 8.
                    foreach (Fighter f in NecroTargets(r1 + 10f))
                    {
                        float rr = Combat.Flat(f.transform.position - home).magnitude;
                        if (rr < r0 - f.bodyRadius || rr > r1 + f.bodyRadius) continue;
                        HitOne(f, H(d.dmg * 1.25f, 0.5f, 6f), Combat.Flat(f.transform.position - home).normalized * 8f);
                    }
                    // Effect counts grow with the ring: 8, 14, 20, 26, then 32.
                    int spots = 8 + ri * 6;
                    for (int i = 0; i < spots; i++)
                    {
                        // Each angle is jittered by up to half a slot, so effects don't land on an
                        // exact grid.
                        float an = (i + Random.value * 0.5f) / spots * Mathf.PI * 2f;
                        // Radii keep a 1-unit margin from both band edges. For ring 0 that range
                        // is 1 to 7.
                        Vector3 bp = home + new Vector3(Mathf.Cos(an), 0f, Mathf.Sin(an)) * Random.Range(r0 + 1f, r1 - 1f);
                        // Even indexes place pillars, with every fourth in d.fx color. Odd indexes
                        // place bursts.
                        if (i % 2 == 0) Fx.Pillar(bp, i % 4 == 0 ? d.fx : NecroBone, 3.5f + i % 3, 1f, 0.5f);
                        else Fx.MobBurst(bp, NecroBone, 5, 5f, 0.14f, 0.5f, 12f, 1.3f);
                    }
                    Sfx.Play(Snd.Explosion, 0.7f * MobVol, 0.6f + ri * 0.1f);
                    Fx.Shake(0.35f, 0.18f);
                }
            }
            owner.superArmor = false; yield return W(0.7f);
        }
        // ---------- COLOSSO: nomes das habilidades e das fases de cada andar. ---------
        private static readonly string[][] ColAbility = new string[][]
        {
            new string[] { "Mordida das Marés", "Tsunami Circular", "Mergulho Abissal", "Dilúvio" },
            new string[] { "Chifrada", "Investida Colossal", "Pisoteio Sísmico", "Avalanche" },
            new string[] { "Rajada das Asas", "Mergulho Celeste", "Ciclone", "Tempestade de Penas" },
            new string[] { "Punho de Pedra", "Punho Sísmico", "Correntes do Abismo", "Fúria do Gigante" },
            new string[] { "Garras Estelares", "Bote Relâmpago", "Rugido Estelar", "Cataclismo Ancestral" },
        };
        /// <summary>
        /// Five rows of three phase titles. The first title in each row is empty.
        /// </summary>
        private static readonly string[][] ColPhaseNames = new string[][]
        {
            new string[] { "", "A MARÉ SOBE", "O ABISMO DESPERTA" },
            new string[] { "", "A TERRA SE PARTE", "FÚRIA DA MONTANHA" },
            new string[] { "", "O VENTO ENLOUQUECE", "O OLHO DA TEMPESTADE" },
            new string[] { "", "O FERRO EM BRASA", "A FORJA DO ABISMO" },
            new string[] { "", "AS ESTRELAS CAEM", "O FIM DO FIRMAMENTO" },
        };
        private static readonly Color IceWhite = new Color(0.86f, 0.97f, 1f);
        private static readonly Color DesertSand = new Color(0.86f, 0.75f, 0.53f);
        private static readonly Color Tongue = new Color(1f, 0.45f, 0.55f);
        /// <summary>
        /// Static, so one list is shared by every MonsterWeapon instance.
        /// </summary>
        private static readonly List<Fighter> ringTmp = new List<Fighter>();
        private static readonly Color Warn = new Color(1f, 0.25f, 0.2f);
        private static readonly Color NecroCurseC = new Color(0.62f, 0.2f, 1f);
        private static readonly Color NecroBone = new Color(0.91f, 0.89f, 0.82f);
    }
}
