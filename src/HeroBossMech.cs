/*
 * Adds a one-time rage and two telegraphed area attacks to heroic bosses; Init disables it for the
 * NecroId definition. Update works only for a live local fighter that has a brain and no
 * invulnerability. It applies the rage below half health, counts t down while no attack is
 * running, then starts one of the two coroutines at random. Each coroutine sets busy for its whole
 * run, warns with telegraphs before dealing damage, and clears busy at its end so the timer
 * resumes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    // Chefes heroicos ganham uma técnica extra (com telegrafia e evitável): a partir dos 50% de
    // vida ficam furiosos (dano/recarga), e de tempos em tempos usam uma técnica de ÁREA lenta
    // (anéis do abismo / ruína heroica). O Necromante não recebe esta mecânica. Só roda onde o
    // chefe não é remoto.
    public class HeroBossMech : MonoBehaviour
    {
        private Fighter f;
        private bool final;
        private bool raged;
        private bool busy;
        private float t;

        public void Init(Fighter fighter, bool isFinal)
        {
            f = fighter; final = isFinal;
            t = 14f;
            if (f.monsterDef != null && f.monsterDef.id == MonsterDefs.NecroId) { enabled = false; return; }
        }

        void Update()
        {
            if (f == null || !f.IsAlive || f.remoteMob) return;
            // Returning here also pauses the attack countdown while the boss is invulnerable or
            // has no brain.
            if (f.brain == null || f.invuln > 0f) return; // sem cérebro ou invulnerável: espera

            if (!raged && f.HpFrac < 0.5f)
            {
                raged = true;
                // Applied once: damage ×1.25 and cooldowns ×0.85, on top of existing multipliers.
                f.damageMult *= 1.25f; f.cooldownMult *= 0.85f;
                Color c = new Color(1f, 0.32f, 0.2f);
                Vector3 pos = f.transform.position;
                SupportFx.Recorded(() =>
                {
                    Fx.Burst(pos + Vector3.up * 3f, c, 50, 11f, 0.2f, 0.9f, 14f, 0.6f);
                    for (int i = 0; i < 3; i++) Fx.MobRing(pos, 0.5f + i, i == 1 ? Color.white : c, 56, 16f + i * 4f, 0.2f + i * 0.4f, 0.32f, 0.7f);
                });
                Fx.Banner("FÚRIA HEROICA", (f.displayName ?? "o chefe") + " fica mais forte e mais rápido", c, 2.4f);
                Sfx.Play(Snd.UltBoom, 0.9f, 0.7f);
                Fx.Shake(0.6f, 0.4f);
            }

            // While a coroutine runs the timer does not tick, so the next interval counts from
            // when it finishes.
            if (busy) return;
            t -= Time.deltaTime;
            if (t > 0f) return;
            if (Combat.NearestEnemy(f, 40f) == null) { t = 2f; return; }
            // The next gap is 16 to 19s, or 12 to 15s once raged. With no enemy within 40 units,
            // the check repeats every 2s instead.
            t = (raged ? 12f : 16f) + Random.value * 3f;
            StartCoroutine(Random.value < 0.5f ? AbyssRings() : Ruin());
        }

        private float Dmg => f.monsterDef != null ? f.monsterDef.dmg : 40f;
        private Color Col => f.monsterDef != null ? f.monsterDef.fx : new Color(1f, 0.4f, 0.3f);

        // Três anéis concêntricos que estouram de dentro para fora (1,4s e depois 0,9s de telegrafia).
        private IEnumerator AbyssRings()
        {
            busy = true;
            Color c = Col;
            // The centre is fixed at the boss's position when the cast begins, even if the boss
            // moves afterwards.
            Vector3 pos = f.transform.position;
            float s = f.transform.localScale.y;
            float cast = 1.4f;
            Fx.Text("ANÉIS DO ABISMO", pos + Vector3.up * (3f * s + 3f), c, 1.5f, 1.3f);
            // Bands run 0–6, 9–15 and 18–24 units from the centre, leaving nominal gaps at 6–9 and
            // 15–18. The first band is a filled circle since its inner radius is 0.
            float[] inner = { 0f, 9f, 18f };
            for (int i = 0; i < 3; i++)
            {
                if (f == null || !f.IsAlive) break;
                float r0 = inner[i], r1 = inner[i] + 6f;
                if (r0 < 0.5f) Telegraph.Circle(pos, r1, cast, Telegraph.Heavy, f);
                else Telegraph.Ring(pos, r1, r0, cast, Telegraph.Heavy, f);
                yield return new WaitForSeconds(cast);
                if (f == null || !f.IsAlive) break;
                HitInfo hit = Combat.Hit(Dmg * 1.25f, 0.5f, c, 5f, true);
                // Iterates a copy, so changes to the enemy collection during TakeHit cannot
                // disturb the loop.
                foreach (Fighter target in new List<Fighter>(Combat.Enemies(f)))
                {
                    if (target == null || !target.IsAlive) continue;
                    float dist = Combat.Flat(target.transform.position - pos).magnitude;
                    // Body radius widens the band: a target of radius 0.5 standing 6.3 units out
                    // is still hit by the first band.
                    if (dist < r0 - target.bodyRadius || dist > r1 + target.bodyRadius) continue;
                    HitInfo h = hit; h.attacker = f; h.knockback = Combat.Flat(target.transform.position - pos).normalized * 10f;
                    target.TakeHit(h);
                }
                Color cc = c; Vector3 pp = pos; float rr = r0;
                SupportFx.Recorded(() =>
                {
                    Fx.MobRing(pp + Vector3.up * 0.2f, Mathf.Max(0.5f, rr), cc, 60, 12f, 0.2f, 0.32f, 0.5f);
                });
                Sfx.Play(Snd.Explosion, 0.7f, 0.7f + i * 0.12f);
                Fx.Shake(0.35f, 0.2f);
                // Only the first band waits 1.4s; the two after it wait 0.9s each, so the whole
                // attack takes 3.2s.
                cast = 0.9f;
            }
            busy = false;
        }

        // Nova de estouros em volta dos alvos + cinco pontos aleatórios em volta do chefe.
        private IEnumerator Ruin()
        {
            busy = true;
            Color c = Col;
            List<Vector3> pts = new List<Vector3>();
            // Only enemies within 40 units when the cast starts are marked, at their positions at
            // that moment.
            foreach (Fighter t in Combat.Enemies(f))
                if (t != null && t.IsAlive && Combat.Flat(t.transform.position - f.transform.position).magnitude < 40f)
                    pts.Add(t.transform.position);
            Vector3 c0 = f.transform.position;
            for (int i = 0; i < 5; i++)
            {
                Vector2 o = Random.insideUnitCircle * 18f;
                // Adds five extra points within 18 units of the boss, each passed through
                // ClampToArena.
                pts.Add(Combat.ClampToArena(c0, c0 + new Vector3(o.x, 0f, o.y), 0.5f));
            }
            Fx.Text("RUÍNA HEROICA", c0 + Vector3.up * (3f * f.transform.localScale.y + 3f), c, 1.5f, 1.3f);
            foreach (Vector3 p in pts) Telegraph.Circle(p, 3.4f, 1.5f, Telegraph.Heavy, f);
            yield return new WaitForSeconds(1.5f);
            // Damage lands only if the boss survives the 1.5s warning. Busy is cleared either way.
            if (f != null && f.IsAlive)
            {
                foreach (Vector3 p in pts)
                {
                    Combat.Radial(f, p, 3.4f, Combat.Hit(Dmg * 1.1f, 0.4f, c, 6f, true), 8f);
                    Vector3 pp = p;
                    SupportFx.Recorded(() =>
                    {
                        Fx.Pillar(pp, c, 9f, 1.8f, 0.6f);
                        Fx.MobBurst(pp + Vector3.up, c, 10, 6f, 0.14f, 0.6f, 8f, 1f);
                    });
                }
                Sfx.Play(Snd.Explosion, 0.8f, 0.8f);
                Fx.Shake(0.4f, 0.25f);
            }
            busy = false;
        }
    }
}
