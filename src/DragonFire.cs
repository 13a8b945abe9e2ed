/*
 * Spawns blue dragon fire on the ground. Line places flame patches evenly along a flattened
 * direction, and Area places a shock ring and one flame patch over a circle. Each then creates a
 * DragonFireSparks object that emits rising embers over the same region until its duration runs
 * out. Both clamp the duration to 0.5–8 s and snap positions to DragonLook.GroundY. The spark
 * object gets its region through public fields set right after AddComponent, before its first
 * Update.
 */
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Fogo azul dos ataques flamejantes do Dragão: chamas 3D (MeteorVis.Flames) ao longo de uma linha ou numa área,
    /// mais brasas ascendentes. Efeito cosmético com orçamento de custo (Fx.ExtraOk e GfxPrefs).
    /// </summary>
    public static class DragonFire
    {
        static readonly Color Hot = new Color(0.82f, 0.94f, 1f);

        public static void Line(Vector3 from, Vector3 dir, float len, float dur)
        {
            // The direction is flattened to the horizontal plane. A vertical or zero direction
            // falls back to forward, so Normalize never gets a zero vector.
            dir.y = 0f;
            if (dir.sqrMagnitude < 1e-4f) dir = Vector3.forward;
            dir.Normalize();
            dur = Mathf.Clamp(dur, 0.5f, 8f);
            // There is one flame per 2.6 units, clamped to 1..14. For example, len 10 gives
            // ceil(3.85) = 4 flames.
            int n = Mathf.Clamp(Mathf.CeilToInt(len / 2.6f), 1, 14);
            for (int i = 0; i < n; i++)
            {
                // Flames sit at the centres of n equal segments. With len 10 and n = 4, they land
                // at 1.25, 3.75, 6.25 and 8.75.
                Vector3 p = from + dir * (len * (i + 0.5f) / n);
                p.y = DragonLook.GroundY(p);
                if (Fx.ExtraOk(p, 1, 3f))
                    MeteorVis.Flames(p, 1.05f, DragonLook.Blue, Hot, dur);
            }
            var spark = new GameObject("FogoAzul").AddComponent<DragonFireSparks>();
            spark.from = from; spark.dir = dir; spark.len = len; spark.r = 0.8f; spark.dur = dur;
        }

        public static void Area(Vector3 c, float r, float dur)
        {
            dur = Mathf.Clamp(dur, 0.5f, 8f);
            c.y = DragonLook.GroundY(c);
            ShockRing.Spawn(c, r * 0.3f, r, DragonLook.Blue, 0.5f);
            if (Fx.ExtraOk(c, 1, r))
                MeteorVis.Flames(c, r * 0.75f, DragonLook.Blue, Hot, dur);
            var spark = new GameObject("FogoAzul").AddComponent<DragonFireSparks>();
            // A zero dir and len make the embers spread only over the disc of radius r around the
            // centre.
            spark.from = c; spark.dir = Vector3.zero; spark.len = 0f; spark.r = r * 0.85f; spark.dur = dur;
        }
    }

    /// <summary>Brasas que sobem do fogo (cosmético local, frequência conforme GfxPrefs).</summary>
    public class DragonFireSparks : MonoBehaviour
    {
        public Vector3 from, dir;
        public float len, r, dur;
        float t, emit;
        void Update()
        {
            float dt = Time.deltaTime;
            t += dt;
            emit -= dt;
            if (emit <= 0f && GfxPrefs.Particles > 0)
            {
                // Embers emit every 0.08 s at particle level 2 or more and every 0.2 s at level 1.
                // Level 0 emits nothing, but the object is still destroyed at dur.
                emit = GfxPrefs.Particles >= 2 ? 0.08f : 0.2f;
                var rr = Random.insideUnitCircle * r;
                Vector3 p = from + dir * Random.Range(0f, len) + new Vector3(rr.x, 0f, rr.y);
                p.y = DragonLook.GroundY(p) + 0.15f;
                bool ice = Random.value < 0.35f;
                using (NetSync.Local())
                    Fx.Mote(p, Vector3.up * Random.Range(1.5f, 3.5f) + new Vector3(rr.x, 0f, rr.y) * 0.3f, ice ? new Color(1f, 0.7f, 0.65f) : DragonLook.Core, ice ? DragonLook.Red : DragonLook.Blue, Random.Range(0.06f, 0.12f), Random.Range(0.4f, 0.8f), -1f);
            }
            if (t >= dur) Destroy(gameObject);
        }
    }
}
