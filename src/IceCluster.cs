/*
 * Spawns a temporary or permanent cluster of ice spikes around a point, with a frost decal on the
 * floor. Ensure lazily builds the static materials, spike meshes and frost texture that all
 * clusters share. Create places the spikes in a jittered ring, plus an optional centre spike, and
 * adds the frost quad. AddSpike records each spike's target scale and start delay. Every frame,
 * Update advances the cluster's age, derives a melt factor once the lifetime has passed, and Apply
 * turns age and melt into per-spike scales. The object is destroyed when the melt completes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace SelvaNex
{
    /// <summary>
    /// Visual ice clusters: jagged spikes around a point with a frost film on the floor.
    /// They grow out quickly and melt away when their lifetime runs out.
    /// </summary>
    public class IceCluster : MonoBehaviour
    {
        /// <summary>
        /// Holds a spike's transform, the full-grown scale it grows toward, and the seconds after
        /// creation before it starts growing.
        /// </summary>
        class Spike { public Transform t; public Vector3 scale; public float delay; }
        readonly List<Spike> spikes = new List<Spike>();
        /// <summary>
        /// grow is the seconds each spike takes to reach full size. A life of -1 means the cluster
        /// is permanent until Create sets a value.
        /// </summary>
        float age, life = -1f, grow = 0.16f;

        static Material iceMat, coreMat, frostMat;
        static Mesh spikeMesh, coreMesh;
        Transform frost;

        static void Ensure()
        {
            // All shared statics are created together on the first call, so a non-null iceMat
            // means the rest exist too.
            if (iceMat != null) return;
            // ice blue, translucent-ish; plus an additive core material
            iceMat = new Material(Shader.Find("Sprites/Default")) { color = new Color(0.82f, 0.95f, 1f, 0.85f), renderQueue = 3006, hideFlags = HideFlags.HideAndDontSave };
            Shader addSh = Resources.Load<Shader>("RennemexAdditive");
            if (addSh == null || !addSh.isSupported) addSh = Shader.Find("Sprites/Default");
            coreMat = new Material(addSh) { mainTexture = Texture2D.whiteTexture, renderQueue = 3007, hideFlags = HideFlags.HideAndDontSave };
            // Queue 2470 draws the frost before the spikes at 3006.
            frostMat = new Material(Shader.Find("Sprites/Default")) { renderQueue = 2470, hideFlags = HideFlags.HideAndDontSave };  // under the spikes, over the arena
            spikeMesh = BuildSpike(new Color(1f, 1f, 1f, 1f));
            coreMesh = BuildSpike(new Color(0.55f, 0.85f, 1f, 0.5f));  // tinted, half-alpha variant
            // frost film: cold-blue noisy disc fading out towards the edge
            var ft = new Texture2D(64, 64, TextureFormat.RGBA32, false); ft.wrapMode = TextureWrapMode.Clamp;
            ft.hideFlags = HideFlags.HideAndDontSave;
            var ftx = ft;
            for (int y = 0; y < 64; y++) for (int x = 0; x < 64; x++)
                {
                    float dx = (x + 0.5f) / 32f - 1f, dy = (y + 0.5f) / 32f - 1f;
                    float r = Mathf.Sqrt(dx * dx + dy * dy);
                    float n = Mathf.PerlinNoise(x * 0.18f, y * 0.18f);
                    // The alpha falls off linearly with radius and is modulated by noise into a
                    // 0.45..1 factor. At the centre with noise 0.5, a ≈ 0.98 * 0.725 ≈ 0.71, and
                    // frostTexPx scales it to about 0.57.
                    float a = Mathf.Clamp01(1f - r) * (0.45f + n * 0.55f);
                    frostTexPx(ftx, x, y, a);
                }
            ft.Apply();
            frostMat.mainTexture = ft;
        }
        static void frostTexPx(Texture2D t, int x, int y, float a)
        {
            t.SetPixel(x, y, new Color(0.88f, 0.97f, 1f, a * 0.8f));
        }

        /// <summary>
        /// A six-sided spike about the origin: a tapering hexagonal frustum capped by a point,
        /// vertex-coloured — pale blue at the base, near-white at the top — with a shade
        /// from one fixed light direction.
        /// </summary>
        static Mesh BuildSpike(Color tint)
        {
            const int segs = 6;
            float baseR = 0.5f, ringH = 0.55f, height = 1f;
            Vector3 light = new Vector3(0.4f, 0.8f, -0.45f).normalized;
            var verts = new List<Vector3>(); var colors = new List<Color>(); var tris = new List<int>();
            // Each triangle has its own vertices and a flat colour. The light term maps to 0.5..1,
            // and the colour blends base to top by the triangle's mean height, which works because
            // the spike spans y = 0..1. The tint multiplies the result, and alpha runs from 0.75
            // to 1 times the tint alpha.
            void Tri(Vector3 a, Vector3 b, Vector3 c)
            {
                Vector3 n = Vector3.Cross(b - a, c - a).normalized;
                float lam = 0.5f + 0.5f * Mathf.Clamp01(Vector3.Dot(n, light) * 0.5f + 0.5f);
                float h = (a.y + b.y + c.y) / 3f;  // 0 base .. 1 top
                Color baseC = new Color(0.55f, 0.8f, 0.95f), topC = new Color(0.95f, 1f, 1f);
                Color col = Color.Lerp(baseC, topC, h);
                col = new Color(col.r * lam * tint.r, col.g * lam * tint.g, col.b * lam * tint.b, tint.a * Mathf.Lerp(0.75f, 1f, h));
                int i0 = verts.Count; verts.Add(a); verts.Add(b); verts.Add(c);
                colors.Add(col); colors.Add(col); colors.Add(col);
                tris.Add(i0); tris.Add(i0 + 1); tris.Add(i0 + 2);
            }
            Vector3 tip = new Vector3(0, height, 0);
            // Each of the six segments adds two side faces, from the radius-0.5 base up to a
            // radius-0.4 ring at 0.55, plus one face up to the tip. That makes 18 triangles with
            // no bottom cap.
            for (int i = 0; i < segs; i++)
            {
                float a0 = (float)i / segs * Mathf.PI * 2f, a1 = (float)(i + 1) / segs * Mathf.PI * 2f;
                Vector3 b0 = new Vector3(Mathf.Cos(a0) * baseR, 0, Mathf.Sin(a0) * baseR);
                Vector3 b1 = new Vector3(Mathf.Cos(a1) * baseR, 0, Mathf.Sin(a1) * baseR);
                Vector3 t0 = new Vector3(b0.x * 0.8f, ringH, b0.z * 0.8f);
                Vector3 t1 = new Vector3(b1.x * 0.8f, ringH, b1.z * 0.8f);
                Tri(b0, t0, t1);
                Tri(b0, t1, b1);
                Tri(t0, tip, t1);
            }
            var m = new Mesh { name = "IceSpike" };
            m.SetVertices(verts); m.SetColors(colors); m.SetTriangles(tris, 0);
            m.RecalculateNormals(); m.RecalculateBounds();
            return m;
        }

        /// <param name="life">seconds until it melts away; &lt;=0 = permanent</param>
        /// <param name="enclose">half the spikes stand on an inner ring and no central spike is added</param>
        public static IceCluster Create(Transform parent, Vector3 worldPos, float radius, float height, int count, float life, bool enclose)
        {
            // headless builds skip the visuals entirely; callers get null
            if (Application.isBatchMode) return null;
            Ensure();
            var go = new GameObject("IceSpikes");
            if (parent != null) go.transform.SetParent(parent, false);
            go.transform.position = worldPos;
            var ice = go.AddComponent<IceCluster>();
            ice.life = life;
            // One seeded System.Random per cluster drives all the per-spike jitter.
            var rnd = new System.Random(Random.Range(0, 99999));
            for (int i = 0; i < count; i++)
            {
                // Spikes are spread evenly around the circle, each with up to 0.4 rad of extra
                // angle.
                float a = (float)i / count * Mathf.PI * 2f + (float)rnd.NextDouble() * 0.4f;
                // When enclose is set, even indices form the inner ring. Otherwise every fourth
                // spike does (0, 4, 8, ...).
                bool center = enclose ? (i % 2 == 0) : (i % 4 == 0);
                // Inner spikes sit at 0.45 of the radius and are taller (0.95–1.3 × height), wider
                // and nearly upright (4–12°). Outer spikes sit at 0.8–1.1 of the radius, reach
                // 0.45–0.95 × height, and tilt 14–28° about the ring's tangent.
                float dist = center ? radius * 0.45f : radius * (0.8f + (float)rnd.NextDouble() * 0.3f);
                Vector3 local = new Vector3(Mathf.Cos(a) * dist, -0.05f, Mathf.Sin(a) * dist);
                float h = height * (center ? (0.95f + (float)rnd.NextDouble() * 0.35f) : (0.45f + (float)rnd.NextDouble() * 0.5f));
                float w = height * (center ? 0.42f : 0.32f) * (0.85f + (float)rnd.NextDouble() * 0.3f);
                Vector3 scale = new Vector3(w, h, w);
                float lean = center ? (4f + (float)rnd.NextDouble() * 8f) : (14f + (float)rnd.NextDouble() * 14f);
                // Each spike starts 0.012 s after the previous one, so in a cluster of 10 the last
                // begins growing at 0.108 s.
                ice.AddSpike(local, scale, Quaternion.AngleAxis(lean, new Vector3(-Mathf.Sin(a), 0, Mathf.Cos(a))), i * 0.012f);
            }
            if (!enclose) ice.AddSpike(new Vector3(0, -0.05f, 0), new Vector3(height * 0.36f, height * 1.25f, height * 0.36f), Quaternion.identity, 0f);

            var fr = new GameObject("Frost");
            fr.transform.SetParent(go.transform, false);
            fr.transform.localPosition = new Vector3(0, 0.04f, 0);
            var fm = new Mesh();
            // The frost quad spans 3.4 × radius on each side and sits 0.04 above the cluster
            // origin.
            float fx = radius * 1.7f;
            fm.vertices = new[] {
                new Vector3(-fx, 0, -fx), new Vector3(fx, 0, -fx), new Vector3(fx, 0, fx), new Vector3(-fx, 0, fx) };
            fm.uv = new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1), new Vector2(0, 1) };
            fm.triangles = new[] { 0, 2, 1, 0, 3, 2 };
            fm.colors = new[] { Color.white, Color.white, Color.white, Color.white };
            fr.AddComponent<MeshFilter>().sharedMesh = fm;
            var fmr = fr.AddComponent<MeshRenderer>();
            fmr.sharedMaterial = frostMat;
            fmr.shadowCastingMode = ShadowCastingMode.Off;
            ice.frost = fr.transform;

            // Applying at age 0 sets every spike's height to zero before its first render, so the
            // cluster never flashes at full size.
            ice.Apply(0f);
            return ice;
        }

        void AddSpike(Vector3 local, Vector3 scale, Quaternion rot, float delay)
        {
            var sp = new GameObject("Spike");
            sp.transform.SetParent(transform, false);
            sp.transform.localPosition = local;
            // Because the spike is six-sided, a random yaw of 0–60° covers every distinct
            // orientation.
            sp.transform.localRotation = rot * Quaternion.Euler(0, Random.Range(0f, 60f), 0);
            sp.AddComponent<MeshFilter>().sharedMesh = spikeMesh;
            var mr = sp.AddComponent<MeshRenderer>();
            mr.sharedMaterial = iceMat;
            mr.shadowCastingMode = ShadowCastingMode.Off;
            spikes.Add(new Spike { t = sp.transform, scale = scale, delay = delay });
        }

        void Apply(float melt)  // melt 0..1
        {
            foreach (var s in spikes)
            {
                // Growth runs from 0 to 1 over grow seconds after the spike's delay. The ease-out
                // makes it fast at first: halfway through the time, g is already 0.75.
                float g = Mathf.Clamp01((age - s.delay) / grow);
                g = 1f - (1f - g) * (1f - g);   // ease out
                // While growing, the width goes from 30% to 100% of the target. Melting shrinks
                // the width to 60% and the height to zero, so a fully melted spike is flat.
                float k = 1f - melt;
                s.t.localScale = new Vector3(
                    s.scale.x * Mathf.Lerp(0.3f, 1f, g) * Mathf.Lerp(0.6f, 1f, k),
                    s.scale.y * g * k,
                    s.scale.z * Mathf.Lerp(0.3f, 1f, g) * Mathf.Lerp(0.6f, 1f, k));
            }
            // The frost spreads to full size over 0.25 s and shrinks to half size as the melt
            // completes.
            if (frost != null) frost.localScale = Vector3.one * Mathf.Clamp01(age / 0.25f) * (1f - melt * 0.5f);
        }

        void Update()
        {
            age += Time.deltaTime;
            float melt = 0f;
            // The melt begins once age passes life and takes 0.35 s. For life 2, melt is 0.5 at
            // 2.175 s and the object is destroyed at 2.35 s.
            if (life > 0f)
            {
                melt = Mathf.Clamp01((age - life) / 0.35f);
                if (melt >= 1f) { Destroy(gameObject); return; }
            }
            Apply(melt);
        }
    }
}
