/*
 * Boss attack patterns, each written as a coroutine that the caller steps frame by frame. Most of
 * them follow the same cycle: zero owner.actionMove, strike a pose, draw telegraphs that last for
 * a wind-up time, wait with W, then apply damage through the Combat helpers and play effects. The
 * phase argument ph scales counts, wind-ups and extra stages. Hit sets are created per strike and
 * passed to several Combat calls that belong to one blow. superArmor is switched on for the
 * channelled part and off before the final recovery wait. Lingering ground damage is started with
 * RunSide so the pattern itself can end.
 */
using System.Collections;
using UnityEngine;
using SelvaNex;

namespace SelvaNex
{
    public partial class MonsterWeapon : Weapon
    {
        #region Padrões exclusivos

        /// <summary>Coroa do Inverno: dois golpes em sequência, um anel (seguro perto do chefe) e um
        /// círculo (seguro longe dele), cada um com seu aviso textual. Antes da fase III o anel vem
        /// primeiro; depois, a ordem é sorteada.</summary>
        private IEnumerator WinterCrown(int ph)
        {
            owner.actionMove = 0f;
            owner.superArmor = true;
            owner.Pose(new Vector3(-175f, 20f, 0f), new Vector3(-175f, -20f, 0f), new Vector3(-25f, 0f, 0f), 12f);
            // Below phase III this is always true, so the ring comes first; from phase III on it
            // is a coin flip.
            var inFirst = ph < 3 || Random.value < 0.5f;
            FrostTitle(inFirst ? "COROA DO INVERNO  •  PERTO, DEPOIS LONGE" : "COROA DO INVERNO  •  LONGE, DEPOIS PERTO");
            // With bodyRadius 2: the ring leaves a safe hole of radius 6.5 inside an outer edge of
            // 30, and the circle covers radius 11, so the safe spots of the two strikes do not
            // overlap.
            float inner = owner.bodyRadius + 4.5f, outer = 30f, R = owner.bodyRadius + 9f;
            Fx.Magic(1, Pos, Vector3.forward, owner.bodyRadius + 3f, 3.5f, d.fx);
            for (int step = 0; step < 2; step++)
            {
                // Picks the shape for this step: if inFirst, step 0 is the ring and step 1 the
                // circle; otherwise the order is swapped.
                bool donut = (step == 0) == inFirst;
                // The first strike gets the longer base wind-up (1.8 s against 1.45 s) before
                // FrostWind adjusts it for the phase.
                float a = FrostWind(ph, step == 0 ? 1.8f : 1.45f);
                if (donut) Telegraph.Ring(Pos, outer, inner, a, TC(true), owner);
                else Telegraph.Circle(Pos, R, a, TC(true), owner);
                WarnUp(a);
                using (NetSync.Local()) Fx.Text(donut ? "PERTO!" : "LONGE!", Pos + Vector3.up * (1.6f * S),
                    donut ? IceWhite : d.fx, 1.8f, a);
                yield return W(a);
                if (donut)
                {
                    // Collects fighters whose centre lies inside the hole by a margin of 30% of
                    // their own radius (inner 6.5, bodyRadius 1 → distance under 6.2). The set is
                    // passed to Combat.Radial in the same argument slot the other patterns use for
                    // a shared hit set.
                    var heavy = new System.Collections.Generic.HashSet<Fighter>();
                    foreach (var f in Combat.Enemies(owner))
                        if ((Combat.Flat(f.transform.position - Pos)).magnitude < inner - f.bodyRadius * 0.3f) heavy.Add(f);
                    Combat.Radial(owner, Pos, outer, H(d.dmg * 1.5f, 0.5f, 5f), 12f, heavy);
                    for (int k = 0; k < 14; k++)
                    {
                        // Fourteen impacts evenly spaced by angle, each at a random distance
                        // between inner + 2 and 80% of outer.
                        float ang = k / 14f * Mathf.PI * 2f;
                        Fx.Impact(Pos + new Vector3(Mathf.Cos(ang), 0f, Mathf.Sin(ang)) * Random.Range(inner + 2f, outer * 0.8f), Vector3.up, d.fx, 1.5f);
                    }
                    Fx.MobRing(Pos, inner, IceWhite, 64, 18f, 0.2f, 0.4f, 0.7f);
                }
                else
                {
                    Combat.Radial(owner, Pos, R, H(d.dmg * 1.5f, 0.5f, 7f), 16f);
                    for (int k = 0; k < 10; k++)
                    {
                        float ang = k / 10f * Mathf.PI * 2f;
                        Fx.Impact(Pos + new Vector3(Mathf.Cos(ang), 0f, Mathf.Sin(ang)) * (R * 0.7f),
                            new Vector3(Mathf.Cos(ang), 0f, Mathf.Sin(ang)), d.fx, 1.6f);
                    }
                    Fx.Pillar(Pos, IceWhite, 14f, owner.bodyRadius + 2f, 0.6f);
                }
                // The shockwave size follows the shape that just fired: 60% of the ring's outer
                // edge, or the full circle radius.
                Fx.Shockwave(Pos, donut ? outer * 0.6f : R, d.fx, 1.6f);
                Fx.Shake(0.8f, 0.3f);
                Sfx.Play(Snd.UltBoom, 0.9f * MobVol, donut ? 0.7f : 0.85f);
                Sfx.Play(Snd.Shatter, 1f * MobVol, 0.7f);
            }
            // Armor is dropped before the recovery wait, so the boss can be interrupted during the
            // last 0.8 s.
            owner.superArmor = false;
            yield return W(0.8f);
        }

        /// <summary>Lanças de Geada: raios em linha a partir do chefe (4, ou 6 a partir da fase II), em
        /// 2 conjuntos (3 a partir da fase III), cada conjunto girado meio passo em relação ao
        /// anterior. O ângulo inicial é sorteado entre 0° e 45°.</summary>
        private IEnumerator FrostLances(int ph)
        {
            owner.actionMove = 0f;
            owner.superArmor = true;
            owner.Pose(new Vector3(-90f, 60f, 0f), new Vector3(-90f, -60f, 0f), new Vector3(-10f, 0f, 0f), 14f);
            FrostTitle("LANÇAS DE GEADA");
            // The ray width grows with S. The starting angle is either 0° or 45°.
            float L = 38f, Wd = 4.5f + S * 0.3f, a0 = Random.value < 0.5f ? 0f : 45f;
            int sets = ph >= 3 ? 3 : 2, rays = ph >= 2 ? 6 : 4;
            for (int s = 0; s < sets; s++)
            {
                // Each set is offset by 180/rays degrees, half the gap between rays. With 4 rays
                // the offset is 45°. With 6 rays it is 30°, so in phase III the third set (offset
                // 60°) lands on the same angles as the first.
                float baseA = a0 + s * (180f / rays), a = FrostWind(ph, s == 0 ? 1.6f : 1.2f);
                for (int i = 0; i < rays; i++)
                {
                    Vector3 dir = Quaternion.Euler(0, baseA + i * 360f / rays, 0) * Vector3.forward;
                    Telegraph.Line(Pos, dir, L, Wd, a, TC(true), owner);
                }
                WarnUp(a);
                yield return W(a);
                // One hit set shared by every ray of the volley and created anew for each volley.
                var hit = new System.Collections.Generic.HashSet<Fighter>();
                for (int i = 0; i < rays; i++)
                {
                    Vector3 dir = Quaternion.Euler(0, baseA + i * 360f / rays, 0) * Vector3.forward;
                    Combat.Line(owner, Pos, dir, L, Wd, H(d.dmg * 1.3f, 0.45f, 3f), 10f, hit);
                    Fx.Shot(4, Pos + dir * owner.bodyRadius, dir, L, d.fx, 1.4f, 0.6f);
                    // Five impacts spread along the ray, at bodyRadius plus 1/6 through 5/6 of its
                    // length.
                    for (int k = 1; k <= 5; k++) Fx.Impact(Pos + dir * (owner.bodyRadius + k * L / 6f), dir, d.fx, 1.1f);
                }
                Fx.Shake(0.6f, 0.25f);
                Sfx.Play(Snd.Shatter, 1f * MobVol, 0.8f + s * 0.1f);
                Sfx.Play(Snd.HeavyHit, 0.8f * MobVol, 0.7f);
            }
            owner.superArmor = false;
            yield return W(0.7f);
        }

        /// <summary>Avalanche: 9 faixas paralelas centradas no alvo mais próximo, numa direção
        /// sorteada; a cada onda acendem as faixas alternadas (a outra metade é o escape). 2 ondas,
        /// 3 a partir da fase III.</summary>
        private IEnumerator Avalanche(int ph)
        {
            owner.actionMove = 0f;
            owner.superArmor = true;
            owner.Pose(new Vector3(-175f, 0f, 0f), new Vector3(-175f, 0f, 0f), new Vector3(-30f, 0f, 0f), 12f);
            FrostTitle("AVALANCHE");
            Fx.Shake(0.6f, 0.8f);
            Sfx.Play(Snd.Wind, 1f * MobVol, 0.5f);
            var t0 = Combat.NearestEnemy(owner, 50f);
            // If no enemy is within 50 units, the lanes are centred on the boss itself.
            Vector3 mid = t0 != null ? t0.transform.position : Pos;
            // The heading is one of eight compass directions: a multiple of 90° plus an optional
            // 45°.
            Vector3 along = Quaternion.Euler(0, Random.Range(0, 4) * 90f + 45f * Random.Range(0, 2), 0) * Vector3.forward;
            // Horizontal perpendicular to the lane direction, used to step the lanes sideways.
            Vector3 across = Vector3.Cross(Vector3.up, along);
            int lanes = 9, waves = ph >= 3 ? 3 : 2;
            for (int wv = 0; wv < waves; wv++)
            {
                float a = FrostWind(ph, wv == 0 ? 1.7f : 1.3f);
                // alterna lanes pares/ímpares por onda (a outra é o escape)
                var lit = new System.Collections.Generic.List<Vector3>();
                for (int i = 0; i < lanes; i++)
                {
                    // Wave 0 lights the even lanes (0,2,4,6,8 → five lanes) and wave 1 the odd
                    // ones (four lanes). Wave 2 repeats the even set.
                    if (((i + wv) % 2) == 1) continue;
                    // Lane i sits (i − 4) × 6 units to the side, so the nine 6-wide lanes span −24
                    // to +24 without gaps. The start point is pulled back 35 units so each 70-long
                    // lane is centred on mid.
                    Vector3 p = mid + across * ((i - lanes / 2) * 6f) - along * 70f * 0.5f;
                    lit.Add(p);
                    Telegraph.Line(p, along, 70f, 6f, a, TC(true), owner);
                }
                WarnUp(a);
                yield return W(a);
                var hit = new System.Collections.Generic.HashSet<Fighter>();
                foreach (var p in lit)
                {
                    Combat.Line(owner, p, along, 70f, 6f, H(d.dmg * 1.35f, 0.6f, 4f), 12f, hit);
                    Fx.Magic(3, p + along * 70f * 0.5f, along, 1.6f, 0.6f, d.fx);
                    // Six impacts, one in the middle of each sixth of the lane.
                    for (int k = 0; k < 6; k++) Fx.Impact(p + along * (k + 0.5f) * 70f / 6f, along, IceWhite, 1.2f);
                }
                Fx.Shake(0.9f, 0.35f);
                Sfx.Play(Snd.UltBoom, 0.8f * MobVol, 0.8f);
                Sfx.Play(Snd.Shatter, 1f * MobVol, 0.75f);
            }
            owner.superArmor = false;
            yield return W(0.8f);
        }

        /// <summary>Prisão de Gelo: círculos sob os inimigos próximos; a partir da fase II somam-se 4
        /// círculos em pontos aleatórios ao redor do chefe, e a partir da fase III, após um segundo
        /// aviso, espinhos de gelo em áreas maiores nos mesmos pontos.</summary>
        private IEnumerator FrozenPrison(int ph)
        {
            owner.actionMove = 0f;
            owner.superArmor = true;
            owner.Pose(new Vector3(-120f, 40f, 0f), new Vector3(-120f, -40f, 0f), new Vector3(-15f, 0f, 0f), 14f);
            FrostTitle("PRISÃO DE GELO");
            float r = 4f;
            var pts = new System.Collections.Generic.List<Vector3>();
            // Only positions at cast time are stored. The circles stay put while targets move,
            // giving the wind-up time to step out.
            foreach (var f in Combat.Enemies(owner)) // onde cada um está AGORA
                if ((Combat.Flat(f.transform.position - Pos)).magnitude < 55f) pts.Add(f.transform.position);
            if (ph >= 2) // emboscada: anéis em pontos aleatórios ao redor
                for (int i = 0; i < 4; i++)
                {
                    // From phase II, four extra points within 18 units of the boss, clamped to the
                    // arena around the boss.
                    Vector2 o = Random.insideUnitCircle * 18f;
                    pts.Add(Combat.ClampToArena(Pos, Pos + new Vector3(o.x, 0, o.y), 0.5f));
                }
            // A single wind-up shared by every circle, so they all close at once.
            float a = FrostWind(ph, 1.5f);
            foreach (var p in pts)
            {
                Telegraph.Circle(p, r, a, TC(true), owner);
                Fx.Magic(1, p, Vector3.forward, r, a, d.fx);
            }
            WarnUp(a);
            yield return W(a);
            var hit = new System.Collections.Generic.HashSet<Fighter>();
            foreach (var p in pts)
            {
                Combat.Radial(owner, p, r, H(d.dmg * 1.1f, 2.5f, 0f), 0f, hit);
                Fx.Magic(3, p, Vector3.forward, 1.6f, 1.6f, d.fx);
                Fx.Impact(p, Vector3.up, d.fx, 1.3f);
            }
            Sfx.Play(Snd.Shatter, 1f * MobVol, 0.6f);
            Fx.Shake(0.5f, 0.2f);
            if (ph >= 3) // espinhos de gelo — outro aviso
            {
                yield return W(0.6f);
                // The follow-up area is 2.2 times the first circle (radius 8.8 with r = 4) and
                // uses the TC(false) colour.
                foreach (var p in pts) Telegraph.Circle(p, r * 2.2f, 0.9f, TC(false), owner);
                yield return W(0.9f);
                foreach (var p in pts) IceSpikesAt(p, r * 2.2f, 0.9f);
            }
            owner.superArmor = false;
            yield return W(0.7f);
        }

        /// <summary>Investida Glacial: investidas (3, ou 4 a partir da fase III) contra alvos
        /// sorteados, cada uma telegrafada; o caminho deixa um rastro de geada que explode no
        /// fim.</summary>
        private IEnumerator GlacierCharge(int ph)
        {
            owner.actionMove = 0f;
            FrostTitle("INVESTIDA GLACIAL");
            int n = ph >= 3 ? 4 : 3;
            var trail = new System.Collections.Generic.List<Vector3>();
            for (int i = 0; i < n; i++)
            {
                // The nearest enemy within 60 units is only a fallback. Whenever any living enemy
                // exists, it is replaced by a random one, whatever its distance.
                var target = Combat.NearestEnemy(owner, 60f);
                var foes = new System.Collections.Generic.List<Fighter>();
                foreach (var f in Combat.Enemies(owner)) if (f != null && f.IsAlive) foes.Add(f);
                if (foes.Count > 0) target = foes[Random.Range(0, foes.Count)]; // alvos VARIADOS
                Vector3 dir = target != null ? Combat.Flat(target.transform.position - Pos).normalized : owner.facing;
                // Guards against a near-zero direction when the target stands on the boss's
                // position; normalizing that would give a useless heading.
                if (dir.sqrMagnitude < 0.01f) dir = owner.facing;
                owner.facing = dir;
                // The lane is the boss's full body width plus 1.5 units.
                float len = 30f, wd = owner.bodyRadius * 2f + 1.5f;
                float a = FrostWind(ph, i == 0 ? 1.3f : 1f);
                owner.Pose(new Vector3(20f, 0f, 0f), new Vector3(20f, 0f, 0f), new Vector3(35f, 0f, 0f), 20f);
                Telegraph.Line(Pos, dir, len, wd, a, TC(true), owner); // a 1ª carga é a mais lenta
                WarnUp(a);
                yield return W(a);
                owner.superArmor = true;
                // The speed is len / 0.6, which is 50 units/s for 0.6 s, so the dash covers
                // exactly the 30-unit telegraph.
                owner.Dash(dir * (len / 0.6f), 0.6f);
                Sfx.Play(Snd.Dash, 1f * MobVol, 0.5f);
                // O golpe acompanha o passo: arco à frente do corpo, varrido a cada frame.
                var hit = new System.Collections.Generic.HashSet<Fighter>();
                // drop starts at 0, so a trail point is laid on the first frame and then every 0.1
                // s, about six per charge. The trail list is never cleared between charges, so
                // three or four charges accumulate 18–24 points.
                float t = 0f, drop = 0f;
                while (t < 0.6f)
                {
                    t += Time.deltaTime;
                    drop -= Time.deltaTime;
                    if (drop <= 0f) { drop = 0.1f; trail.Add(Pos); Fx.MobBurst(Pos, IceWhite, 5, 5f, 0.14f, 0.5f, 0f); }
                    // The arc is re-swept every frame in front of the moving body. The per-charge
                    // hit set passed in is what keeps one dash from hitting the same fighter on
                    // each frame.
                    Combat.Arc(owner, Pos, dir, owner.bodyRadius + 2f, 110f, H(d.dmg * 1.3f, 0.5f, 5f), 16f, hit, 0.85f);
                    yield return null;
                }
                // Armor covers only the dash. The wind-up before each charge is left unarmored.
                owner.StopDash();
                owner.superArmor = false;
                Fx.Shake(0.5f, 0.2f);
            }
            foreach (var p in trail) Telegraph.Circle(p, 3f, 0.8f, TC(false), owner); // geada deixada
            yield return W(0.8f);
            // A single set for the whole trail explosion, shared across all its circles.
            var hit2 = new System.Collections.Generic.HashSet<Fighter>();
            for (int i = 0; i < trail.Count; i++)
            {
                // Impact effects are drawn on every other point only. Damage is still applied at
                // all of them.
                if (i % 2 == 0) Fx.Impact(trail[i], Vector3.up, d.fx, 1.2f);
                Combat.Radial(owner, trail[i], 3f, H(d.dmg * 0.9f, 0.3f, 4f, false), 8f, hit2);
            }
            Sfx.Play(Snd.Shatter, 1f * MobVol, 0.9f);
            yield return W(0.6f);
        }

        /// <summary>Inverno Eterno: três ondas de espinhos de gelo sob os inimigos e em pontos
        /// aleatórios; depois um golpe na posição do alvo mais próximo e, por fim, uma grande
        /// explosão ao redor do chefe.</summary>
        private IEnumerator EternalWinter()
        {
            owner.actionMove = 0f;
            owner.superArmor = true;
            owner.Pose(new Vector3(-175f, 10f, 0f), new Vector3(-175f, -10f, 0f), new Vector3(-25f, 0f, 0f), 12f);
            Fx.Text("INVERNO ETERNO", Pos + Vector3.up * (3f * S), d.fx, 1.7f, 1.6f);
            Sfx.Play(Snd.UltCharge, 1f * MobVol, 0.5f, 0f);
            Fx.Spell(0, Pos, 16f, 5f, d.fx);
            Fx.Flash(d.fx, 0.25f);
            // ---- três ondas de espinhos ----
            for (int wave = 0; wave < 3; wave++)
            {
                var pts = new System.Collections.Generic.List<Vector3>();
                // Unlike the other patterns, this range check uses the full 3D distance rather
                // than Combat.Flat, so height differences count toward the 50-unit limit.
                foreach (var f in Combat.Enemies(owner))
                {
                    var vv = f.transform.position - Pos;
                    if (vv.magnitude < 50f) pts.Add(f.transform.position);
                }
                // Three random points within 13 units of the boss are added to every wave. Enemy
                // positions are re-read each wave.
                for (int i = 0; i < 3; i++)
                {
                    Vector2 o = Random.insideUnitCircle * 13f;
                    pts.Add(Combat.ClampToArena(Pos, Pos + new Vector3(o.x, 0, o.y), 0.5f));
                }
                foreach (var p in pts) Telegraph.Circle(p, 2.6f, 0.9f, TC(false), owner);
                yield return W(0.9f);
                foreach (var p in pts) IceSpikesAt(p, 2.6f, 0.95f);
                Sfx.Play(Snd.Shatter, 0.8f * MobVol, 1.2f);
                Fx.Shake(0.3f, 0.15f);
            }
            // ---- golpe no alvo mais próximo, depois a explosão grande ----
            var t = Combat.NearestEnemy(owner, 30f);
            // The targeted strike is skipped when no enemy is within 30 units, and the pattern
            // goes straight to the big explosion.
            if (t != null)
            {
                Vector3 bp = t.transform.position;
                Telegraph.Circle(bp, 4.2f, 1.1f, TC(true), owner);
                Fx.Magic(3, bp, Vector3.forward, 2.2f, 1.2f, d.fx);
                yield return W(1.1f);
                Combat.Radial(owner, bp, 4.2f, H(d.dmg * 1.6f, 0.6f, 6f), 14f);
                Fx.Shockwave(bp, 6f, d.fx, 1.2f);
            }
            // With bodyRadius 2 the final blast covers radius 15.
            float big = 12f + owner.bodyRadius * 1.5f;
            Telegraph.Circle(Pos, big, 1.4f, TC(true), owner);
            WarnUp(1.4f);
            yield return W(1.4f);
            Combat.Radial(owner, Pos, big, H(d.dmg * 2f, 0.8f, 8f), 20f);
            for (int k = 0; k < 4; k++)
                Fx.MobRing(Pos, 0.5f + k * 0.5f, k % 2 == 0 ? d.fx : Color.white, 56, 16f + k * 4f, 0.2f + k * 0.3f, 0.3f, 0.7f);
            for (int k = 0; k < 10; k++)
            {
                float a = k / 10f * Mathf.PI * 2f;
                Fx.Impact(Pos + new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * 7f, new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)), d.fx, 1.8f);
            }
            Fx.Flash(d.fx, 0.5f);
            Fx.Shake(1.1f, 0.45f);
            Sfx.Play(Snd.UltBoom, 1f * MobVol, 0.8f, 0f);
            owner.superArmor = false;
            yield return W(1f);
        }

        /// <summary>Clarão Solar: disco de calor ao redor do chefe, telegrafado; após o estouro ficam
        /// poças de calor que causam dano contínuo.</summary>
        private IEnumerator SunFlare()
        {
            owner.actionMove = 0f;
            owner.superArmor = true;
            // Radius 3 until S exceeds about 1.43; at S = 2 it becomes 4.2.
            float R = 3f * Mathf.Max(1f, S * 0.7f);
            owner.Pose(new Vector3(-120f, 40f, 0f), new Vector3(-120f, -40f, 0f), new Vector3(-20f, 0f, 0f), 16f);
            float WIND = Wind(0.75f);
            Telegraph.Circle(Pos, R, WIND, TC(true), owner);
            WarnUp(WIND);
            // The label sits above the character controller's height when there is one, otherwise
            // at 2 × S.
            Fx.Text("CLARÃO SOLAR", Pos + Vector3.up * (owner.cc != null ? owner.cc.height + 0.6f : 2f * S), d.fx, 1.1f, 0.9f);
            Sfx.Play(Snd.UltCharge, 0.4f * MobVol, 1.4f);
            for (int i = 0; i < 8; i++) // partículas convergindo para o peito — a pose de canalização
            {
                var from = Chest + Random.insideUnitSphere * (1.3f * S);
                Fx.Mote(from, (Chest - from) * 2.2f, new Color(1f, 0.9f, 0.5f), d.fx, 0.1f, 0.45f, 0f);
            }
            yield return W(WIND);
            owner.Pose(new Vector3(30f, 0f, 0f), new Vector3(30f, 0f, 0f), new Vector3(25f, 0f, 0f), 60f); // o estouro
            // The blast centre is captured once, so the puddles stay where the flare went off.
            Vector3 c = Pos;
            Combat.Radial(owner, c, R, H(d.dmg * 1.3f, 0.4f, 4f), 9f);
            Fx.MobRing(c, 0.3f, d.fx, 30, 10f, 0.2f, 0.25f, 0.45f);
            Fx.MobRing(c, 0.5f, new Color(1f, 0.95f, 0.7f), 24, 7f, 0.5f, 0.2f, 0.4f);
            Fx.MobBurst(Chest, d.fx, 22, 9f, 0.16f, 0.6f, 4f, 1f, d.color2);
            Fx.Shake(0.35f, 0.2f);
            Sfx.Play(Snd.Explosion, 0.7f * MobVol, 1.3f);
            // poças de calor: uma no centro e cinco ao redor
            var blooms = new System.Collections.Generic.List<Vector3>(6) { c };
            for (int k = 0; k < 5; k++)
            {
                // Five points spaced 72° apart, each shifted by its own random 0–1 radian offset,
                // at 62% of the flare radius, clamped to the arena.
                float a = k / 5f * Mathf.PI * 2f + Random.value;
                blooms.Add(Combat.ClampToArena(c, c + new Vector3(Mathf.Cos(a), 0, Mathf.Sin(a)) * (R * 0.62f), 0.5f));
            }
            float br = 1.2f * Mathf.Max(1f, S * 0.6f); // base
            Fx.Spell(9, c, R * 0.8f, 3f, d.fx);
            foreach (var p in blooms) Fx.MobGround(p, br, d.fx, 3.2f);
            // Runs the lingering damage as a side coroutine with 18% of base damage, so this
            // pattern returns after its 0.6 s wait while the puddles keep working.
            RunSide(Lingering(blooms, br, 3f, d.dmg * 0.18f, colorA: d.fx));
            owner.superArmor = false;
            yield return W(0.6f);
        }

        /// <summary>
        /// Targets only an enemy within 16 units. With none, it waits 0.1 s and ends without posing
        /// or telegraphing.
        /// </summary>
        private IEnumerator GlassRain()
        {
            var t0 = Combat.NearestEnemy(owner, 16f);
            if (t0 == null) { yield return W(0.1f); yield break; }
            owner.actionMove = 0f;
            owner.Pose(new Vector3(-170f, 25f, 0f), new Vector3(-170f, -25f, 0f), new Vector3(-14f, 0f, 0f), 14f);
            Fx.Text("CHUVA DE VIDRO", Pos + Vector3.up * (owner.cc != null ? owner.cc.height + 0.6f : 2f * S), d.color2, 1.1f, 0.9f);
            // Seven impact points for Big, otherwise five.
            int n = (Big ? 7 : 5);
            Vector3 p0 = t0.transform.position;
            var pts = new System.Collections.Generic.List<Vector3> { p0 };   // puxados na POSIÇÃO ATUAL do alvo
            float a0 = Random.value * 360f;
            for (int i = 1; i < n; i++)
            {
                // The first point is the target itself. The other n − 1 are evenly spaced around
                // it from a random start angle (with n = 5: every 90°), each 2.2–3.6 units away.
                Vector3 dir = Quaternion.Euler(0, a0 + i * 360f / (n - 1), 0) * Vector3.forward;
                pts.Add(Combat.ClampToArena(p0, p0 + dir * Random.Range(2.2f, 3.6f), 0.5f));
            }
            float r = 1.5f * Mathf.Max(1f, S * 0.6f);   // base
            float wind = Wind(0.55f);
            // Each circle lasts the wind-up plus 0.75 s, plus 0.06 s per index to match the 0.06 s
            // gap between launches below.
            for (int i = 0; i < n; i++) Telegraph.Circle(pts[i], r, wind + 0.75f + i * 0.06f, TC(false), owner);
            WarnUp(wind);
            Sfx.Play(Snd.Rune, 0.5f * MobVol, 1.5f);
            Fx.MobBurst(Chest + Vector3.up * 0.4f * S, d.color2, 12, 4f, 0.1f, 0.4f, -2f, 1f, d.fx);
            yield return W(wind);
            owner.Pose(new Vector3(-80f, 0f, 0f), new Vector3(-80f, 0f, 0f), new Vector3(10f, 0f, 0f), 50f);
            var h = H(d.dmg * 0.75f, 0.3f, 2f, false);
            // The boss reference is copied into a local so the explode callback can check whether
            // it still exists when the shard lands.
            var self = owner;
            var glass = Color.Lerp(d.color2, Color.white, 0.25f);
            for (int i = 0; i < n; i++)
            {
                // at is declared inside the loop, so each callback captures its own landing point
                // rather than the last one.
                Vector3 at = pts[i];
                var proj = Projectile.SpawnArc(owner, Chest + Vector3.up * (0.5f * S), at, 0.75f, h, 3f, glass, 0.32f);
                if (proj != null)
                    proj.onExplode = _ => { if (self != null) Combat.Radial(self, at, r, h, 3f); };
                Sfx.Play(Snd.Bolt, 0.45f * MobVol, 1.3f + i * 0.04f);
                yield return W(0.06f);
            }
            // Fixed 0.69 s pause after the last launch before the ground patches appear.
            yield return W(Mathf.Max(0.05f, 0.69f));
            foreach (var p in pts) Fx.MobGround(p, r, glass, 3.2f);
            Sfx.Play(Snd.Shatter, 0.6f * MobVol, 1.2f);
            // The shards' lingering damage is 12% of base damage over the same points and radius
            // as the impacts.
            RunSide(Lingering(pts, r, 3f, d.dmg * 0.12f, anim: -0.35f, colorA: glass));
            yield return W(0.4f);
        }

        private IEnumerator SandVortex()
        {
            var t0 = Combat.NearestEnemy(owner, 16f);
            if (t0 == null) { yield return W(0.1f); yield break; }
            // Facing is locked to the target's direction for the whole cast.
            Vector3 dir = DirTo(t0);
            owner.facing = dir; owner.lockFacing = true;
            owner.actionMove = 0f;
            float wd = 2.2f + 0.3f * S;
            owner.Pose(new Vector3(-150f, 30f, 0f), new Vector3(-150f, -30f, 0f), new Vector3(-15f, 0f, 0f), 18f);
            float wind = Wind(0.6f);
            // The line lasts the wind-up plus the full 1.6 s of travel. Moving 7 units/s for 1.6 s
            // covers 11.2 units from a start 0.8 ahead, matching the 12-unit line.
            Telegraph.Line(Pos, dir, 12f, wd, wind + 1.6f, TC(true), owner); // o trajeto, por inteiro, é o aviso
            WarnUp(wind);
            Fx.Text("REDEMOINHO DE AREIA", Pos + Vector3.up * (owner.cc != null ? owner.cc.height + 0.6f : 2f * S), d.fx, 1.1f, 0.9f);
            Sfx.Play(Snd.Wind, 0.7f * MobVol, 0.8f);
            yield return W(wind);
            owner.Pose(new Vector3(-80f, 0f, 0f), new Vector3(-80f, 0f, 0f), new Vector3(10f, 0f, 0f), 50f);
            var h = H(d.dmg * 0.45f, 0.2f, 0f, false);
            Color sand = Color.Lerp(d.color, DesertSand, 0.5f);
            Vector3 p = Pos + dir * 0.8f;
            float speed = 7f, t = 0, tick = 0, fx = 0, spinV = 0;
            // Travel stops early if the boss dies.
            while (t < 1.6f && owner.IsAlive)
            {
                float s = Time.deltaTime;
                t += s; tick -= s; fx -= s; spinV += s * 14f;
                p += dir * speed * s;
                if (GameBounds.GroundAt != null)          // o redemoinho desliza pelas rampas
                {
                    float y = GameBounds.GroundAt(p.x, p.z);
                    // The vortex snaps to the ground only when the ground is within 3 units
                    // vertically, so it does not jump onto a ledge or into a pit.
                    if (Mathf.Abs(y - p.y) < 3f) p.y = y;
                }
                if (fx <= 0)
                {
                    fx = 0.08f;
                    // 2 cintas de areia girando
                    for (int k = 0; k < 2; k++)
                    {
                        // Two sand bands half a turn apart. Each mote is launched tangentially
                        // plus upward so the bands appear to spin.
                        float ang = spinV + k * Mathf.PI;
                        float curl = 0.45f + k * 0.35f + Mathf.Sin(spinV * 0.7f) * 0.1f;
                        Vector3 off = new Vector3(Mathf.Cos(ang) * curl, 0.3f + k * 0.9f + Random.value * 0.6f, Mathf.Sin(ang) * curl);
                        Vector3 tan = new Vector3(-Mathf.Sin(ang), 0, Mathf.Cos(ang)) * 4f;
                        Fx.Mote(p + off, tan + Vector3.up * 2.2f, sand, new Color(sand.r, sand.g, sand.b, 0f), 0.2f + k * 0.06f, 0.5f, 0f);
                    }
                    if (Random.value < 0.5f) Fx.MobBurst(p, sand, 3, 3f, 0.14f, 0.5f, 6f, 0.5f);
                }
                // Damage ticks every 0.25 s, and no hit set is kept. A fighter who stays inside
                // can be hit on several ticks, roughly six over the full run.
                if (tick <= 0)
                {
                    tick = 0.25f;
                    float rad = wd * 0.6f;
                    // ringTmp is a shared list, so it is cleared before filling and again
                    // afterwards; targets are gathered first and hit in a second pass.
                    ringTmp.Clear();
                    foreach (var f in Combat.Enemies(owner))
                        if (f != null && f.IsAlive && (Combat.Flat(p - f.transform.position)).magnitude <= rad + f.bodyRadius)
                            ringTmp.Add(f);
                    for (int i = 0; i < ringTmp.Count; i++)
                    {
                        var f = ringTmp[i];
                        if (f == null || !f.IsAlive) continue;
                        var away = Combat.Flat(p - f.transform.position);
                        float m2 = away.magnitude;
                        // p − f.position points from the fighter toward the vortex, so the vector
                        // passed to HitOne is 3.5 units toward the centre plus 2 along the travel
                        // direction. When the fighter is almost at the centre, the travel
                        // direction is used instead.
                        Vector3 kv = (m2 > 0.05f ? away / m2 : dir) * 3.5f + dir * 2f;
                        HitOne(f, h, kv);
                    }
                    ringTmp.Clear();
                    Sfx.Play(Snd.Wind, 0.3f * MobVol, 1.2f + Random.value * 0.2f);
                }
                yield return null;
            }
            Fx.MobBurst(p, sand, 14, 6f, 0.18f, 0.7f, 8f, 1f);
            yield return W(0.5f);
        }
        #endregion
    }
}
