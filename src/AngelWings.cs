/*
 * Builds a pair of feathered wings under this object and animates them on unscaled time. Init
 * creates both wing hierarchies and records every feather in one shared list. Update then sets the
 * wing pose from age. Once a feather's own release time passes, Update shrinks, drifts and spins
 * that feather. The whole object destroys itself after Life.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>Asas de penas feitas de cubos de voxel: desdobram, batem duas vezes e depois
    /// as penas se soltam, encolhem e sobem até o objeto se destruir.</summary>
    public class AngelWings : MonoBehaviour
    {
        private Transform wl, wr;
        private readonly List<Feather> feathers = new List<Feather>();
        private float age;

        // tempos: desdobrar, segurar até as penas soltarem, vida total
        private const float Unfold = 0.45f, Hold = 1.75f, Life = 2.7f;

        public void Init(Color tint)
        {
            var white = new Color(0.98f, 0.98f, 1f);
            var warm  = Color.Lerp(white, tint, 0.35f);
            wl = Build(-1, white, warm);
            wr = Build(1,  white, warm);
            Pose(0f, 0f);
        }

        private Transform Build(int side, Color white, Color warm)
        {
            var parent = new GameObject(side < 0 ? "WingL" : "WingR").transform;
            parent.SetParent(transform, false);
            parent.localPosition = new Vector3(side * 0.1f, 0f, 0f);
            // 3 camadas de penas: longa e branca, média e mista, curta e quente
            (int n, float maxH, float w, float upRaise, Color col)[] layers =
            {
                (7, 0.75f, 0.13f, 0.00f, white),
                (6, 0.48f, 0.12f, 0.05f, Color.Lerp(white, warm, 0.5f)),
                (5, 0.26f, 0.11f, 0.10f, warm),
            };
            int li = 0;
            foreach (var L in layers)
            {
                for (int k = 0; k < L.n; k++)
                {
                    // With n=7 and k=3, t is 0.5, so the feather sits at x = side*0.45 and y =
                    // 0.175 before the layer's upRaise is subtracted.
                    float t = k / (float)(L.n - 1);           // 0 junto da costa → 1 na ponta
                    var pos = new Vector3(side * Mathf.Lerp(0.05f, 0.85f, t),
                                          Mathf.Lerp(0f, 0.35f, t) - L.upRaise,
                                          -0.02f * li);
                    var f = new GameObject("F").transform; f.SetParent(parent, false);
                    f.localPosition = pos;
                    float ang = Mathf.Lerp(-12f, 62f, t) * side;      // penas abrem em leque para a ponta
                    // The extra 180 degrees turns the feather's local up axis downward, so the
                    // cube centred at +h/2 hangs below the feather root.
                    f.localRotation = Quaternion.Euler(0f, 0f, 180f + ang);
                    // The outer layer lengthens toward the tip (t=1 gives 0.75*1.1 = 0.825). The
                    // inner layers peak mid-row, because 1-|t-0.5| only ranges from 0.5 to 1.
                    float h = L.maxH * Mathf.Lerp(0.75f, 1.1f, li == 0 ? t : 1f - Mathf.Abs(t - 0.5f));
                    var box = VoxelFactory.Cube(f, new Vector3(0f, h * 0.5f, 0f), new Vector3(L.w, h, 0.025f), L.col, true, false, false, "v");
                    box.transform.localRotation = Quaternion.identity;
                    // Release time: tip feathers go up to 0.15 s before root feathers, and each
                    // inner layer goes 0.12 s later. With up to 0.18 s of jitter, releases span
                    // 1.75 to 2.32 s.
                    feathers.Add(new Feather
                    {
                        t = f, baseScale = Vector3.one,
                        release = Hold + (1f - t) * 0.15f + li * 0.12f + Random.Range(0f, 0.18f),
                        drift = new Vector3(side * Random.Range(0.2f, 0.7f), Random.Range(0.8f, 1.6f), Random.Range(-0.4f, 0.1f)),
                    });
                }
                li++;
            }
            return parent;
        }

        /// <summary>open: desdobramento 0..1.</summary>
        private void Pose(float open, float flap)
        {
            for (int s = 0; s < 2; s++)
            {
                var w = s == 0 ? wl : wr;
                int side = s == 0 ? -1 : 1;
                // Mathf.Lerp clamps its factor, so the EaseOutBack overshoot above 1 is flattened
                // here: yaw stops at 22 degrees and scale stops at 1.
                w.localRotation = Quaternion.Euler(0f, side * Mathf.Lerp(80f, 22f, open),
                                                   side * (Mathf.Lerp(-30f, 0f, open) + flap));
                w.localScale = Vector3.one * Mathf.Lerp(0.15f, 1f, open);
            }
        }

        private void Update()
        {
            age += Mathf.Min(Time.unscaledDeltaTime, 0.05f);
            float open = age < Unfold ? EaseOutBack(age / Unfold) : 1f;
            // Flapping starts only after unfolding. pA runs from 0 to 1 over 1.3 s, giving one
            // full sine period whose amplitude falls from 14 to 7 degrees; for example, pA=0.25
            // gives 14*0.875 = 12.25.
            float pA = Mathf.Clamp01((age - Unfold) / 1.3f);          // bate 2x enquanto está firme
            float flap = Mathf.Sin(pA * Mathf.PI * 2f) * 14f * (1f - pA * 0.5f);
            Pose(open, age < Unfold ? 0f : flap);
            foreach (var e in feathers)
            {
                if (e.t == null) continue;
                float q = (age - e.release) / 0.7f;
                if (q <= 0f) continue;
                q = Mathf.Clamp01(q);
                e.t.localScale = e.baseScale * (1f - q);
                e.t.localPosition += e.drift * Time.unscaledDeltaTime * (0.6f + q);
                e.t.localRotation *= Quaternion.Euler(0f, 0f, 90f * Time.unscaledDeltaTime);
            }
            if (age > Life) Destroy(gameObject);
        }

        private static float EaseOutBack(float x)
        {
            const float c = 1.70158f;
            return 1f + (c + 1f) * Mathf.Pow(x - 1f, 3f) + c * Mathf.Pow(x - 1f, 2f);
        }

        private class Feather { public Transform t; public Vector3 baseScale; public float release; public Vector3 drift; }
    }
}
