/*
 * Spawns a short-lived patch of voxel flames at a world point that animates itself and then
 * disappears. Flames builds a GameObject with one stretched cube per tongue and stores each
 * tongue's transform, phase seed and base scale on a FlamePatch component. FlamePatch.Update reads
 * those arrays every frame to flicker the tongues and emit embers, and destroys the object once
 * dur seconds have passed. In batch mode nothing is created.
 */
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Chamas 3D de voxel num ponto do chão: línguas de fogo que tremulam, sobem brasas e se
    /// apagam ao fim de dur segundos.
    /// </summary>
    public static class MeteorVis
    {
        public static void Flames(Vector3 p, float r, Color c, Color hot, float dur)
        {
            // Headless runs return before any object exists, so there is nothing to animate or
            // clean up.
            if (Application.isBatchMode) return;
            var go = new GameObject("Chamas");
            go.transform.position = p;
            var f = go.AddComponent<FlamePatch>();
            // Radius and duration are floored at 0.3. The tongue count is r/0.6*3 rounded and
            // clamped to 3..12: r 1.2 gives 6 tongues, r 0.3 gives 1.5, which rounds to 2 and is
            // raised to 3, and r 3 gives 15, which is capped at 12.
            f.r = Mathf.Max(0.3f, r); f.c = c; f.hot = hot; f.dur = Mathf.Max(0.3f, dur);
            // uma língua por ~0,6 de raio, de 3 a 12
            int n = Mathf.Clamp(Mathf.RoundToInt(f.r / 0.6f * 3f), 3, 12);
            f.tongues = new Transform[n]; f.seed = new float[n]; f.baseScale = new Vector3[n];
            for (int i = 0; i < n; i++)
            {
                // Tongues scatter within 80% of the radius, and their height grows with the square
                // root of r, so wide patches don't get proportionally tall flames.
                Vector2 d = Random.insideUnitCircle * f.r * 0.8f;
                float h = Random.Range(0.6f, 1.2f) * Mathf.Sqrt(f.r);
                // Every third tongue (i % 3 == 0) takes the hot colour. It sits at half its
                // height, the same centring that Update reapplies each frame.
                var t = VoxelFactory.Cube(go.transform, new Vector3(d.x, h * 0.5f, d.y), Vector3.one, i % 3 == 0 ? hot : c, true, false, false, "Chama").transform;
                f.baseScale[i] = new Vector3(0.35f, h, 0.35f) * Random.Range(0.7f, 1.1f);
                t.localScale = f.baseScale[i];
                // The random seed offsets each tongue's sine phases so the tongues don't flicker
                // in step.
                f.tongues[i] = t; f.seed[i] = Random.value * 10f;
            }
        }

        class FlamePatch : MonoBehaviour
        {
            public float r, dur, t, emberAcc;
            public Color c, hot;
            public Transform[] tongues;
            public float[] seed;
            public Vector3[] baseScale;

            void Update()
            {
                t += Time.deltaTime;
                if (t >= dur) { Destroy(gameObject); return; }
                // acende em 0,2 s e se apaga nos últimos 0,5 s
                float life = Mathf.Clamp01(t / 0.2f) * Mathf.Clamp01((dur - t) / 0.5f);
                for (int i = 0; i < tongues.Length; i++)
                {
                    // Two summed sines keep fl between 0.4 and 1.1 (0.75 ± 0.25 ± 0.1).
                    float fl = 0.75f + 0.25f * Mathf.Sin(t * 11f + seed[i]) + 0.1f * Mathf.Sin(t * 23f + seed[i] * 2f);
                    var s = baseScale[i];
                    // At life 0 the width drops to 60% while the height drops to zero, so tongues
                    // grow out of the ground when they light and sink back into it at the end.
                    tongues[i].localScale = new Vector3(s.x * (0.6f + 0.4f * life), s.y * fl * life, s.z * (0.6f + 0.4f * life));
                    // The tongue is re-centred at half its new height so its base stays on the
                    // ground while it stretches.
                    var lp = tongues[i].localPosition; lp.y = tongues[i].localScale.y * 0.5f;
                    tongues[i].localPosition = lp;
                }
                // The accumulator releases 6*r embers per second. With r 1 at 60 fps it gains 0.1
                // per frame, so one ember leaves every tenth frame, and the while loop releases
                // several after a long frame.
                emberAcc += Time.deltaTime * 6f * r;
                while (emberAcc >= 1f)
                {
                    emberAcc -= 1f;
                    Vector2 d = Random.insideUnitCircle * r;
                    using (NetSync.Local())
                        Fx.Mote(transform.position + new Vector3(d.x, 0.3f, d.y), Vector3.up * Random.Range(1.5f, 3f), hot, new Color(c.r, c.g, c.b, 0f), 0.08f, 0.8f, -0.5f);
                }
            }
        }
    }
}
