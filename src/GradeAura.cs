using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Halo das peças de élite: um brilho macio no torso (núcleo + anel de luzes que gira) e,
    /// nos graus mais altos, faíscas que sobem. Os quads usam o material aditivo da aura.
    /// </summary>
    public class GradeAura : MonoBehaviour
    {
        Transform ring, coreQuad;
        Transform[] sparks;
        float[] sparkOff;
        float outer, pulse;

        /// <summary>
        /// outer: tamanho do halo (cresce com as peças vestidas); count: luzes do anel;
        /// spark: faíscas subindo; mat: material aditivo compartilhado.
        /// </summary>
        public static GradeAura Attach(Transform parent, Color core, Color mid, float outer, int count, bool spark, Material mat)
        {
            if (parent == null) return null;
            Transform root = VoxelFactory.Pivot(parent, new Vector3(0f, 0.4f, 0f), "GradeAura");
            var a = root.gameObject.AddComponent<GradeAura>();
            a.outer = outer;
            // A random phase keeps several auras from pulsing in step.
            a.pulse = Random.value * 6f;
            // Tint returns null when mat is null. Quad then leaves the primitive's default
            // material in place.
            Material coreMat = Tint(mat, new Color(core.r, core.g, core.b, 0.35f));
            Material midMat = Tint(mat, new Color(mid.r, mid.g, mid.b, 0.6f));
            a.coreQuad = Quad(root, Vector3.zero, outer * 0.5f, coreMat);
            a.ring = VoxelFactory.Pivot(root, Vector3.zero, "Anel");
            // Clamping to at least 1 avoids dividing by zero in the ring angles and the spark
            // offsets.
            count = Mathf.Max(1, count);
            for (int i = 0; i < count; i++)
            {
                float ang = i * Mathf.PI * 2f / count;
                Quad(a.ring, new Vector3(Mathf.Cos(ang), 0f, Mathf.Sin(ang)) * outer * 0.16f, 0.09f, midMat);
            }
            if (spark)
            {
                // There is one spark per ring light, so the spark arrays have the same length as
                // count.
                a.sparks = new Transform[count];
                a.sparkOff = new float[count];
                for (int i = 0; i < count; i++)
                {
                    a.sparks[i] = Quad(root, Vector3.zero, 0.05f, midMat);
                    // Offsets are spread evenly over [0, 1), so the sparks rise staggered rather
                    // than together.
                    a.sparkOff[i] = i / (float)count;
                }
            }
            return a;
        }

        static Material Tint(Material mat, Color c)
        {
            if (mat == null) return null;
            // Each call makes its own copy, so tinting never changes the shared aura material.
            return new Material(mat) { color = c, hideFlags = HideFlags.HideAndDontSave };
        }

        static Transform Quad(Transform parent, Vector3 pos, float size, Material mat)
        {
            GameObject q = GameObject.CreatePrimitive(PrimitiveType.Quad);
            Collider col = q.GetComponent<Collider>();
            // The collider is removed so the glow quads take no part in physics or raycasts.
            if (col != null) Object.Destroy(col);
            q.name = "Brilho";
            q.transform.SetParent(parent, false);
            q.transform.localPosition = pos;
            q.transform.localScale = Vector3.one * size;
            var r = q.GetComponent<MeshRenderer>();
            if (r != null)
            {
                if (mat != null) r.sharedMaterial = mat;
                r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                r.receiveShadows = false;
            }
            return q.transform;
        }

        void LateUpdate()
        {
            float t = Time.time + pulse;
            // 40° per second is one full turn every 9 s.
            if (ring != null) ring.localRotation = Quaternion.Euler(0f, t * 40f, 0f);
            // The core breathes ±8% around outer·0.5.
            if (coreQuad != null) coreQuad.localScale = Vector3.one * outer * 0.5f * (1f + Mathf.Sin(t * 2.2f) * 0.08f);
            if (sparks != null)
                for (int i = 0; i < sparks.Length; i++)
                {
                    // u runs 0→1 once every 2.5 s (1 / 0.4), then wraps.
                    float u = Mathf.Repeat(sparkOff[i] + t * 0.4f, 1f);
                    // The angle depends only on the offset, so each spark keeps its own column.
                    float ang = sparkOff[i] * 23f;
                    // Each spark rises from y = −0.3 to 0.6 on a slightly flattened ellipse (0.14
                    // by 0.1).
                    sparks[i].localPosition = new Vector3(Mathf.Cos(ang) * outer * 0.14f, -0.3f + u * 0.9f, Mathf.Sin(ang) * outer * 0.1f);
                    // sin(u·π) is 0 at both ends, so a spark grows from nothing and shrinks away
                    // before wrapping to the bottom.
                    sparks[i].localScale = Vector3.one * 0.05f * Mathf.Sin(u * Mathf.PI);
                }
            // os quads olham sempre para a câmera
            Camera cam = Camera.main;
            if (cam == null) return;
            Quaternion face = cam.transform.rotation;
            if (coreQuad != null) coreQuad.rotation = face;
            // This runs after the ring's spin is set. The world rotation overrides the spin the
            // lights inherit, so they stay facing the camera.
            if (ring != null) foreach (Transform q in ring) q.rotation = face;
            if (sparks != null) foreach (Transform q in sparks) if (q != null) q.rotation = face;
        }
    }
}
