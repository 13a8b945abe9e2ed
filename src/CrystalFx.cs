/*
 * Builds and animates a glowing crystal marker. Create assembles it as a root object with three
 * children: a faceted body, a Core nested inside the body so it follows the body's motion, and two
 * additive particle systems (a glow column and a one-particle halo). The body meshes are cached
 * per variant in a static dictionary, and the soft round sprite texture is made once and shared.
 * Update then turns, bobs and pulses the body and core each frame while the main camera is within
 * 150 m, giving each crystal its own time offset so they do not move in sync.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace SelvaNex
{
    /// <summary>
    /// The look of a placed crystal: a faceted crystal mesh, an additive core light, and a
    /// soft glow + sparkle column plus a halo so spawned crystals read at a glance.
    /// </summary>
    public class CrystalFx : MonoBehaviour
    {
        // shared meshes per variant — every crystal body of a variant uses the same mesh instance
        static readonly Dictionary<int, Mesh> meshes = new Dictionary<int, Mesh>();
        /// <summary>
        /// Returns the cached mesh for a variant, building it on first request. Even variants get
        /// six sides and odd ones five, and multiples of three get the longer tip, so variant 0 is
        /// a six-sided shard with a 0.62 tip and variant 3 is a five-sided one with a 0.62 tip.
        /// </summary>
        static Mesh CrystalMesh(int variant)
        {
            Mesh m;
            if (meshes.TryGetValue(variant, out m)) return m;
            int sides = variant % 2 == 0 ? 6 : 5;       // hexagonal or pentagonal cut
            float tipLen = variant % 3 == 0 ? 0.62f : 0.5f;
            float bottomLen = 0.38f, top = 0.18f, bot = -0.1f, radius = 0.32f;
            Vector3 light = new Vector3(0.4f, 0.8f, -0.45f).normalized;
            List<Vector3> v = new List<Vector3>();
            List<Color> c = new List<Color>();
            List<int> t = new List<int>();
            // Adds one triangle with its own three vertices, so no vertex is shared between faces
            // and RecalculateNormals gives flat facets. The brightness maps the facet's facing
            // from -1..1 onto 0..1 and then onto 0.55..1. Alpha follows the shade argument: the
            // top faces get 0.85, the belt 0.73 and the bottom 0.61.
            void Tri(Vector3 a, Vector3 b, Vector3 cc, float shade)
            {
                Vector3 n = Vector3.Cross(b - a, cc - a).normalized;
                float lam = 0.55f + 0.45f * Mathf.Clamp01(Vector3.Dot(n, light) * 0.5f + 0.5f);
                Color col = new Color(lam, lam, lam, Mathf.Lerp(0.55f, 0.85f, shade));
                int i0 = v.Count;
                v.Add(a); v.Add(b); v.Add(cc); c.Add(col); c.Add(col); c.Add(col);
                t.Add(i0); t.Add(i0 + 1); t.Add(i0 + 2);
            }
            Vector3 tip = new Vector3(0, top + tipLen, 0), bottom = new Vector3(0, bot - bottomLen, 0);
            // Each side adds four triangles: a top cone face, two belt faces spanning y = -0.1 to
            // 0.18, and a bottom cone face. A six-sided mesh therefore has 24 triangles and 72
            // vertices.
            for (int i = 0; i < sides; i++)
            {
                float a0 = (float)i / sides * Mathf.PI * 2f, a1 = (float)(i + 1) / sides * Mathf.PI * 2f;
                Vector3 b0 = new Vector3(Mathf.Cos(a0) * radius, 0, Mathf.Sin(a0) * radius);
                Vector3 b1 = new Vector3(Mathf.Cos(a1) * radius, 0, Mathf.Sin(a1) * radius);
                Vector3 t0 = b0 + Vector3.up * top, t1 = b1 + Vector3.up * top;
                Vector3 e0 = b0 + Vector3.up * bot, e1 = b1 + Vector3.up * bot;
                Tri(t0, tip, t1, 1f);                 // top cone, light faces
                Tri(e0, t0, t1, 0.6f); Tri(e0, t1, e1, 0.6f);   // belt
                Tri(e1, bottom, e0, 0.2f);            // bottom cone, shadow
            }
            m = new Mesh { name = "Crystal" + variant };
            m.SetVertices(v); m.SetColors(c); m.SetTriangles(t, 0);
            m.RecalculateNormals(); m.RecalculateBounds();
            meshes[variant] = m;
            return m;
        }
        static Texture2D soft;
        /// <summary>
        /// Lazily builds a 32x32 radial sprite with alpha (1 - distance)^2. Pixel centres are
        /// mapped to -0.97..0.97, so the centre is close to opaque and everything beyond radius 1,
        /// including the corners, is fully transparent.
        /// </summary>
        static Texture2D Soft()
        {
            if (soft != null) return soft;
            soft = new Texture2D(32, 32, TextureFormat.RGBA32, false); soft.wrapMode = TextureWrapMode.Clamp;
            soft.hideFlags = HideFlags.HideAndDontSave;
            for (int y = 0; y < 32; y++) for (int x = 0; x < 32; x++)
                {
                    float dx = (x + 0.5f) / 16f - 1f, dy = (y + 0.5f) / 16f - 1f;
                    float dist = Mathf.Sqrt(dx * dx + dy * dy);
                    soft.SetPixel(x, y, new Color(1, 1, 1, Mathf.Pow(Mathf.Clamp01(1f - dist), 2f)));
                }
            soft.Apply();
            return soft;
        }

        Transform body, core;
        Material coreMat;
        /// <summary>
        /// baseCore is the core's rest scale relative to the body. phase offsets Time.time per
        /// instance.
        /// </summary>
        float baseCore, phase;

        /// <param name="size">the crystal's bounding-ish size — scales mesh, glow, and sparkle reach</param>
        /// <param name="color">tint of the glow + sparkle column (the core light is brighter)</param>
        /// <param name="variant">angular mesh variant — same mesh for the same variant</param>
        public static CrystalFx Create(Transform parent, Vector3 worldPos, float size, Color color, int variant = 0, bool sparkles = true)
        {
            var go = new GameObject("Crystal");
            go.transform.SetParent(parent, false);
            go.transform.position = worldPos;
            var cf = go.AddComponent<CrystalFx>();
            // A random offset of 0..10 s keeps neighbouring crystals out of step in Update.
            cf.phase = Random.value * 10f;

            Shader addSh = Resources.Load<Shader>("RennemexAdditive");
            // Falls back to Sprites/Default when the additive shader cannot be loaded or is not
            // supported on this platform.
            if (addSh == null || !addSh.isSupported) addSh = Shader.Find("Sprites/Default");

            // the body: a faceted shard, its shading baked from one fixed light direction
            cf.body = new GameObject("Body").transform;
            cf.body.SetParent(go.transform, false);
            cf.body.localScale = Vector3.one * size;
            cf.body.gameObject.AddComponent<MeshFilter>().sharedMesh = CrystalMesh(variant);
            var bmr = cf.body.gameObject.AddComponent<MeshRenderer>();
            // The body colour is tinted 15% toward white. The render queues 3002, 3003 and 3004
            // draw the body, then the core, then the glow and halo on top.
            bmr.sharedMaterial = new Material(Shader.Find("Sprites/Default"))
            { color = Color.Lerp(color, Color.white, 0.15f), renderQueue = 3002 };
            bmr.shadowCastingMode = ShadowCastingMode.Off;

            // additive core, smaller, pulsing — the light inside the shard
            cf.core = new GameObject("Core").transform;
            // Parented to the body, so the core inherits the body's size, rotation and float. Its
            // 0.55 scale is relative to the body.
            cf.core.SetParent(cf.body, false);
            cf.baseCore = 0.55f;
            cf.core.localScale = Vector3.one * cf.baseCore;
            cf.core.gameObject.AddComponent<MeshFilter>().sharedMesh = CrystalMesh(variant);
            var cmr = cf.core.gameObject.AddComponent<MeshRenderer>();
            cf.coreMat = new Material(addSh) { mainTexture = Texture2D.whiteTexture, renderQueue = 3003 };
            cmr.sharedMaterial = cf.coreMat;
            cmr.shadowCastingMode = ShadowCastingMode.Off;
            // the core gets its own mesh copy whose vertex colours set the glow hue
            var cmesh = Object.Instantiate(CrystalMesh(variant));
            var cc = cmesh.colors;
            for (int i = 0; i < cc.Length; i++)
                cc[i] = new Color(Mathf.Lerp(color.r, 1f, 0.5f), Mathf.Lerp(color.g, 1f, 0.5f), Mathf.Lerp(color.b, 1f, 0.5f), 0.65f);
            cmesh.colors = cc;
            cf.core.GetComponent<MeshFilter>().sharedMesh = cmesh;

            // glow column: a soft-round point sprite, additive, drifting up slowly + sparkles
            var glow = new GameObject("Glow").AddComponent<ParticleSystem>();
            glow.transform.SetParent(go.transform, false);
            // A freshly added ParticleSystem plays on awake, and its duration cannot be changed
            // while it is playing, so it is stopped and cleared before being configured.
            glow.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            var gm = glow.main;
            // With sparkles, 8 particles per second living up to 2.6 s gives about 21 live
            // particles, under the cap of 24. Without sparkles the cap of 2 only has to hold the
            // repeating burst.
            gm.loop = true; gm.duration = 4f; gm.maxParticles = sparkles ? 24 : 2; gm.simulationSpace = ParticleSystemSimulationSpace.Local;
            gm.startSpeed = 0f; gm.startLifetime = new ParticleSystem.MinMaxCurve(1.6f, 2.6f);
            gm.startSize = new ParticleSystem.MinMaxCurve(size * 0.06f, size * 0.14f);
            gm.startColor = new ParticleSystem.MinMaxGradient(Color.white, color);
            var ge = glow.emission;
            ge.rateOverTime = sparkles ? 8f : 0f;
            // a repeating single puff so the crystal stays visible without sparkles
            ge.SetBursts(new[] { new ParticleSystem.Burst(0f, 1, 1, 0, 1.6f) });
            var gs = glow.shape; gs.enabled = true; gs.shapeType = ParticleSystemShapeType.Sphere;
            // A radiusThickness of 0.2 emits only from the outer fifth of the sphere of radius
            // 0.45 * size.
            gs.radius = size * 0.45f; gs.radiusThickness = 0.2f;
            var gv = glow.velocityOverLifetime; gv.enabled = true; gv.space = ParticleSystemSimulationSpace.Local;
            gv.orbitalY = new ParticleSystem.MinMaxCurve(1.6f);                // a slow orbit
            gv.x = new ParticleSystem.MinMaxCurve(0f, 0f);
            gv.y = new ParticleSystem.MinMaxCurve(0.1f, 0.35f);               // slow rise
            gv.z = new ParticleSystem.MinMaxCurve(0f, 0f);
            var gcol = glow.colorOverLifetime; gcol.enabled = true;
            var g = new Gradient();
            g.SetKeys(new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) },
                      new[] { new GradientAlphaKey(0f, 0f), new GradientAlphaKey(1f, 0.25f), new GradientAlphaKey(0f, 1f) });
            gcol.color = new ParticleSystem.MinMaxGradient(g);
            var grend = glow.GetComponent<ParticleSystemRenderer>();
            grend.sharedMaterial = new Material(addSh) { mainTexture = Soft(), renderQueue = 3004 };
            grend.shadowCastingMode = ShadowCastingMode.Off;
            glow.Play();
            FxCull.Attach(glow, size, 1f);

            // a single fixed-alpha halo behind the crystal so it still reads when the sparkles dim
            var halo = new GameObject("Halo").AddComponent<ParticleSystem>();
            halo.transform.SetParent(go.transform, false);
            halo.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            var hm = halo.main;
            // The very long lifetime combined with maxParticles = 1 keeps a single halo particle
            // alive. Later loop bursts cannot add a second particle.
            hm.loop = true; hm.duration = 1f; hm.maxParticles = 1; hm.startLifetime = 1e6f; hm.startSpeed = 0f;
            hm.startSize = size * 1.5f; hm.simulationSpace = ParticleSystemSimulationSpace.Local;
            hm.startColor = new Color(color.r, color.g, color.b, 0.35f);
            var he = halo.emission; he.rateOverTime = 0f; he.SetBursts(new[] { new ParticleSystem.Burst(0f, 1) });
            // With the shape module disabled, the halo particle is emitted at the object's origin.
            var hs = halo.shape; hs.enabled = false;
            var hrend = halo.GetComponent<ParticleSystemRenderer>();
            // The halo reuses the glow material, so both share the soft sprite and render queue
            // 3004.
            hrend.sharedMaterial = grend.sharedMaterial; hrend.shadowCastingMode = ShadowCastingMode.Off;
            halo.Play();
            FxCull.Attach(halo, size, 1f);
            return cf;
        }

        void Update()
        {
            Camera cam = Camera.main;
            // 22500 is 150 squared, so crystals farther than 150 m from the main camera stay
            // frozen. When there is no main camera, they always animate.
            if (cam != null && (cam.transform.position - transform.position).sqrMagnitude > 22500f) return;   // 150m
            float t = Time.time + phase;
            // The body spins at 35 degrees per second and nods up to ±4 degrees about z.
            body.localRotation = Quaternion.Euler(0, t * 35f, Mathf.Sin(t * 0.7f) * 4f);   // slow turn, slight nod
            // The bob amplitude scales with the body's size: for size 2 the body moves ±0.24
            // units.
            body.localPosition = Vector3.up * Mathf.Sin(t * 1.3f) * 0.12f * body.localScale.y; // gentle float
            // The core scale swings by ±12% around 0.55, which is about 0.48..0.62 of the body.
            core.localScale = Vector3.one * baseCore * (1f + 0.12f * Mathf.Sin(t * 2.6f));  // core pulse
        }
    }
}
