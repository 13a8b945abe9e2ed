/*
 * Builds and animates a vertical light beam as two child renderers, an outer beam and a brighter
 * core. Both share one lazily built static mesh and texture, and each has its own material so its
 * colour can change alone. Create sets up all the state, and every later frame Update calls Apply.
 * Apply turns the on flag, the breathing and the decaying burst into width and alpha. SetOn only
 * changes the flags, and the next Update shows the change.
 */
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Feixe de luz vertical de santuário (e de altares, núcleos e cristais): dois planos
    /// cruzados aditivos que somem no alto, com um miolo mais claro, respirando devagar.
    /// Apagado, o feixe fica fino e fraco; SetOn(true, true) acende com um estouro de brilho.
    /// important = visível de longe (não some com a distância).
    /// </summary>
    public class ShrineBeam : MonoBehaviour
    {
        static Texture2D tex;
        static Mesh mesh;
        static readonly Color DefaultCol = VoxelFactory.Hex("7ae0ff");

        /// <summary>
        /// There is one material per beam, so setting the colour in Apply touches only this beam.
        /// The mesh and texture are shared by all beams.
        /// </summary>
        Material mat, coreMat;
        Color col;
        float radius, height, burst, seed;
        bool on, important;
        Transform outer, core;

        public static ShrineBeam Create(Transform parent, Vector3 worldPos, bool important, float height, Color? col, float radius)
        {
            var go = new GameObject("FeixeDoSantuario");
            go.transform.SetParent(parent, false);
            go.transform.position = worldPos;
            var b = go.AddComponent<ShrineBeam>();
            b.col = col ?? DefaultCol;
            b.radius = radius;
            b.height = height;
            b.important = important;
            // This is a random phase offset added to time in Update, so nearby beams don't breathe
            // in step.
            b.seed = Random.value * 10f;
            // If the additive shader can't be loaded or isn't supported, Sprites/Default is used
            // instead.
            var sh = Resources.Load<Shader>("DrazzygAdditive");
            if (sh == null || !sh.isSupported) sh = Shader.Find("Sprites/Default");
            // The core's queue is one higher than the outer beam's, so the core draws on top of
            // it.
            b.mat = new Material(sh) { mainTexture = Tex, renderQueue = 3003 };
            b.coreMat = new Material(sh) { mainTexture = Tex, renderQueue = 3004 };
            b.outer = Part(go.transform, "Feixe", b.mat);
            b.core = Part(go.transform, "Miolo", b.coreMat);
            b.on = important;
            // Apply runs once here, so the beam has its size and colour before the first Update.
            b.Apply(0f);
            return b;
        }

        static Transform Part(Transform parent, string name, Material m)
        {
            var g = new GameObject(name);
            g.transform.SetParent(parent, false);
            g.AddComponent<MeshFilter>().sharedMesh = Mesh;
            var mr = g.AddComponent<MeshRenderer>();
            mr.sharedMaterial = m;
            mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            mr.receiveShadows = false;
            return g.transform;
        }

        /// <summary>Acende ou apaga; burst = estouro de luz na hora de acender.</summary>
        public void SetOn(bool v, bool burst = false)
        {
            on = v;
            if (v && burst) this.burst = 1f;
        }

        void Update()
        {
            // The burst drops at 0.6 per second, so a full burst of 1 fades out over about 1.67 s.
            burst = Mathf.MoveTowards(burst, 0f, Time.deltaTime * 0.6f);
            Apply(Time.time + seed);
        }

        void Apply(float t)
        {
            if (outer == null) return;
            float k = on ? 1f : 0.25f;
            float breathe = 1f + 0.08f * Mathf.Sin(t * 1.7f);
            // The mesh is 1 unit wide, so w is the width in world units. For example, radius 0.5,
            // on, at the peak of the breathing cycle (breathe 1.08) with burst 1 gives 1 × 1.08 ×
            // 2.5 = 2.7.
            float w = radius * 2f * (on ? 1f : 0.45f) * breathe * (1f + burst * 1.5f);
            outer.localScale = new Vector3(w, height, w);
            core.localScale = new Vector3(w * 0.35f, height, w * 0.35f);
            // When off, alpha falls to a quarter: 0.4 × 0.25 = 0.1 for a beam that isn't
            // important. A fresh burst adds 0.5, which can pass 1, so the value is clamped below.
            float a = (important ? 0.55f : 0.4f) * k * breathe + burst * 0.5f;
            mat.color = new Color(col.r, col.g, col.b, Mathf.Clamp01(a));
            // The core colour is moved 60% of the way toward white, and its alpha is 1.2 times
            // higher.
            coreMat.color = new Color(Mathf.Lerp(col.r, 1f, 0.6f), Mathf.Lerp(col.g, 1f, 0.6f), Mathf.Lerp(col.b, 1f, 0.6f), Mathf.Clamp01(a * 1.2f));
        }

        /// <summary>Dois planos cruzados de largura 1, da base (y 0) ao topo (y 1).</summary>
        static Mesh Mesh
        {
            get
            {
                // The mesh is built once and then reused by every beam.
                if (mesh != null) return mesh;
                mesh = new Mesh { name = "FeixeDoSantuario" };
                mesh.vertices = new[]
                {
                    new Vector3(-0.5f, 0, 0), new Vector3(-0.5f, 1, 0), new Vector3(0.5f, 1, 0), new Vector3(0.5f, 0, 0),
                    new Vector3(0, 0, -0.5f), new Vector3(0, 1, -0.5f), new Vector3(0, 1, 0.5f), new Vector3(0, 0, 0.5f),
                };
                mesh.uv = new[]
                {
                    new Vector2(0, 0), new Vector2(0, 1), new Vector2(1, 1), new Vector2(1, 0),
                    new Vector2(0, 0), new Vector2(0, 1), new Vector2(1, 1), new Vector2(1, 0),
                };
                // os dois lados de cada plano
                mesh.triangles = new[] { 0, 1, 2, 0, 2, 3, 2, 1, 0, 3, 2, 0, 4, 5, 6, 4, 6, 7, 6, 5, 4, 7, 6, 4 };
                mesh.RecalculateBounds();
                return mesh;
            }
        }

        /// <summary>Branco: forte no meio, some nas bordas e vai apagando para o alto.</summary>
        static Texture2D Tex
        {
            get
            {
                if (tex != null) return tex;
                // HideAndDontSave keeps the shared texture out of the hierarchy and out of saved
                // scenes.
                tex = new Texture2D(32, 128, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp, hideFlags = HideFlags.HideAndDontSave };
                for (int y = 0; y < 128; y++)
                    for (int x = 0; x < 32; x++)
                    {
                        // u goes from 0 at the centre column to about 1 at either edge. v goes
                        // from about 0 at the bottom to about 1 at the top.
                        float u = Mathf.Abs((x + 0.5f) / 32f * 2f - 1f);
                        float v = (y + 0.5f) / 128f;
                        // The last factor fades the base in over about the first 1/30 of the
                        // height. For example, the bottom row has v ≈ 0.0039, which gives a factor
                        // of 0.117.
                        float a = Mathf.Pow(1f - u, 2f) * Mathf.Pow(1f - v, 1.6f) * Mathf.Clamp01(v * 30f);
                        tex.SetPixel(x, y, new Color(1f, 1f, 1f, a));
                    }
                tex.Apply();
                return tex;
            }
        }
    }
}
