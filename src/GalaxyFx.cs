/*
 * Draws a short-lived black-hole galaxy out of textured quads and a particle system, then bursts
 * and removes itself. Spawn raises the object above the ground, clamps radius and duration, and
 * calls Build. Build creates the shared procedural textures once through EnsureTex and T, stacks
 * six quad layers by render queue and sets up the spiralling stars. Each frame Update advances t,
 * turns it into a grow factor and passes that to Animate, which turns the round layers toward the
 * camera, scales every layer and spins the two arm layers. Meshes and materials made per instance
 * are kept in lists so OnDestroy can free them, while the static textures stay shared.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public class GalaxyFx : MonoBehaviour
    {
        /// <summary>
        /// Shared by every instance and built only once. OnDestroy never frees them, so later
        /// spawns reuse them.
        /// </summary>
        static Texture2D discTex, ringTex, armTex, glowTex;
        Transform horizon, photon, armsA, armsB, lens, core;
        ParticleSystem stars;
        /// <summary>
        /// Each mesh and material this instance creates is added to these lists so OnDestroy can
        /// destroy them.
        /// </summary>
        readonly List<Mesh> meshes = new List<Mesh>();
        readonly List<Material> mats = new List<Material>();
        /// <summary>
        /// R is the galaxy radius in world units, dur the lifetime in seconds, and t the elapsed
        /// time that drives every animation.
        /// </summary>
        float R, dur, t;
        Color col;

        /// <summary>
        /// Nothing is built in batch mode. The object floats 2.4 units above the ground point, and
        /// radius and duration are floored at 2 and 0.5 before Build runs.
        /// </summary>
        public static void Spawn(Vector3 ground, float radius, float duration, Color c)
        {
            if (Application.isBatchMode) return;
            GameObject go = new GameObject("GalaxiaDoVazio");
            go.transform.position = ground + Vector3.up * 2.4f;
            GalaxyFx f = go.AddComponent<GalaxyFx>();
            f.R = Mathf.Max(2f, radius);
            f.dur = Mathf.Max(0.5f, duration);
            f.col = c;
            f.Build();
        }

        /// <summary>
        /// Fills an n-by-n white texture whose alpha is f(r, a). Here r is the distance from the
        /// texture centre in units of half the width, and a is the polar angle from Atan2. Alpha is
        /// clamped to 0..1, so f may overshoot.
        /// </summary>
        static Texture2D T(int n, System.Func<float, float, float> f)
        {
            Texture2D t = new Texture2D(n, n, TextureFormat.RGBA32, true);
            t.wrapMode = TextureWrapMode.Clamp;
            t.filterMode = FilterMode.Bilinear;
            t.hideFlags = HideFlags.HideAndDontSave;
            Color[] px = new Color[n * n];
            for (int y = 0; y < n; y++)
                for (int x = 0; x < n; x++)
                {
                    // Maps pixel centres into -1..1. With n = 64, x = 0 gives u = 0.5 / 32 - 1 =
                    // -0.984. The corners reach r near 1.39, so every f must cope with r above 1.
                    float u = (x + 0.5f) / (n / 2f) - 1f, v = (y + 0.5f) / (n / 2f) - 1f;
                    float r = Mathf.Sqrt(u * u + v * v), a = Mathf.Atan2(v, u);
                    px[y * n + x] = new Color(1f, 1f, 1f, Mathf.Clamp01(f(r, a)));
                }
            t.SetPixels(px);
            // Apply(true) uploads the pixels and rebuilds the mip chain that the constructor
            // requested.
            t.Apply(true);
            return t;
        }

        static void EnsureTex()
        {
            // All four textures are assigned together, so checking one is enough. The disc's alpha
            // is 1 up to r = 0.8 and 0 from r = 0.92 (r = 0.86 gives 0.5), which gives the hole a
            // sharp rim.
            if (discTex != null) return;
            // Disco de borda dura: é o "buraco".
            discTex = T(64, (r, a) => Mathf.Clamp01((0.92f - r) / 0.12f));
            ringTex = T(128, (r, a) =>
            {
                // Anel fino de luz com um brilho suave em volta.
                float ring = Mathf.Clamp01(1f - Mathf.Abs(r - 0.62f) / 0.08f);
                // The wide glow adds up to 0.25, so near r = 0.62 the sum passes 1 and T clamps
                // it.
                float glow = Mathf.Clamp01(1f - Mathf.Abs(r - 0.62f) / 0.3f);
                return Mathf.Pow(ring, 1.5f) + glow * 0.25f;
            });
            armTex = T(256, (r, a) =>
            {
                // Leaves the texture corners outside the unit circle empty.
                if (r > 1f) return 0f;
                // Espiral logaritmica de dois bracos.
                float bands = Mathf.Pow(Mathf.Sin(a * 2f + Mathf.Log(r + 0.02f) * 5.5f) * 0.5f + 0.5f, 3f);
                // Faiscas no meio dos bracos.
                float sparkle = Mathf.Pow(Mathf.Sin(a * 13f + r * 40f) * 0.5f + 0.5f, 6f) * 0.5f;
                // Disco que some perto do centro e na borda, mais um halo central claro (bojo).
                float core = Mathf.Clamp01((r - 0.06f) / 0.1f) * Mathf.Pow(Mathf.Clamp01((1f - r) / 0.8f), 1.2f);
                // core ramps in from r = 0.06 to r = 0.16 and fades toward r = 1. coreGlow is a
                // separate bright bulge inside r = 0.3; for example, r = 0.15 gives 0.8 * 0.5^2 =
                // 0.2.
                float coreGlow = Mathf.Pow(Mathf.Clamp01(1f - r / 0.3f), 2f) * 0.8f;
                // Between the arms the disc keeps 18 percent brightness, and sparkle only shows
                // where bands is also high.
                return core * (0.18f + 0.82f * bands + sparkle * bands) + coreGlow;
            });
            // Soft radial falloff, for example alpha 0.25 at r = 0.5. It is reused for the lens,
            // the core and the star particles.
            glowTex = T(64, (r, a) => Mathf.Pow(Mathf.Clamp01(1f - r), 2f));
        }

        /// <summary>
        /// Creates a child unit quad tinted through vertex colours. Additive layers try
        /// RennemexAdditive from Resources and fall back to Sprites/Default when it is missing or
        /// unsupported; non-additive layers always use Sprites/Default. queue sets draw order among
        /// the layers.
        /// </summary>
        Transform Layer(string name, Texture2D tex, Color c, bool additive, int queue)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(transform, false);
            Mesh m = new Mesh();
            m.vertices = new Vector3[] { new Vector3(-0.5f, -0.5f, 0), new Vector3(0.5f, -0.5f, 0), new Vector3(0.5f, 0.5f, 0), new Vector3(-0.5f, 0.5f, 0) };
            m.uv = new Vector2[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1), new Vector2(0, 1) };
            // Both windings are listed, so the quad is visible from either side.
            m.triangles = new int[] { 0, 2, 1, 0, 3, 2, 0, 1, 2, 0, 2, 3 };
            m.colors = new Color[] { c, c, c, c };
            meshes.Add(m);
            go.AddComponent<MeshFilter>().sharedMesh = m;
            MeshRenderer mr = go.AddComponent<MeshRenderer>();
            Shader sh = additive ? Resources.Load<Shader>("RennemexAdditive") : null;
            if (sh == null || !sh.isSupported) sh = Shader.Find("Sprites/Default");
            Material mat = new Material(sh);
            mat.mainTexture = tex;
            mat.renderQueue = queue;
            mats.Add(mat);
            mr.sharedMaterial = mat;
            mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            mr.receiveShadows = false;
            return go.transform;
        }

        /// <summary>
        /// Render queues 3058 to 3063 order the layers from back to front: lens, outer arms, inner
        /// arms, core glow, the black horizon disc over them, then the photon ring. The stars use
        /// 3064 and draw last.
        /// </summary>
        void Build()
        {
            EnsureTex();
            Color armIn = Color.Lerp(col, new Color(1f, 0.8f, 0.95f), 0.55f);
            // Fundo de tudo: a aura em volta do buraco.
            lens = Layer("Lente", glowTex, new Color(col.r * 0.5f, col.g * 0.35f, col.b, 0.5f), true, 3058);
            armsB = Layer("BracosFora", armTex, new Color(0.35f, 0.5f, 1f, 0.6f), true, 3059);
            armsA = Layer("BracosDentro", armTex, new Color(armIn.r, armIn.g, armIn.b, 0.9f), true, 3060);
            core = Layer("Nucleo", glowTex, new Color(1f, 0.9f, 0.95f, 0.9f), true, 3061);
            // The horizon is the only non-additive layer, so its black covers the glows beneath it
            // instead of adding to them.
            horizon = Layer("Horizonte", discTex, Color.black, false, 3062);
            photon = Layer("Fotons", ringTex, new Color(1f, 0.85f, 0.95f, 0.95f), true, 3063);
            // Estrelas girando em redemoinho em direcao ao buraco (em espiral, nao reta),
            // no mesmo raio dos bracos.
            GameObject sgo = new GameObject("Estrelas");
            sgo.transform.SetParent(transform, false);
            stars = sgo.AddComponent<ParticleSystem>();
            // A freshly added ParticleSystem can already be playing. It is stopped and cleared
            // first because Unity refuses a main.duration change while the system plays.
            stars.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            var main = stars.main;
            main.loop = true;
            main.duration = 3f;
            main.maxParticles = 420;
            main.simulationSpace = ParticleSystemSimulationSpace.Local;
            // Vida curta em relacao a duracao da galaxia.
            main.startLifetime = new ParticleSystem.MinMaxCurve(0.9f, 1.6f);
            main.startSpeed = 0f;
            main.startSize = new ParticleSystem.MinMaxCurve(0.06f, 0.2f);
            main.startColor = new ParticleSystem.MinMaxGradient(Color.white, Color.Lerp(col, new Color(0.5f, 0.7f, 1f), 0.4f));
            var em = stars.emission;
            em.rateOverTime = 260f;
            // Nascem num anel (donut) deitado em volta do buraco.
            var sh = stars.shape;
            sh.enabled = true;
            sh.shapeType = ParticleSystemShapeType.Donut;
            sh.radius = R * 0.95f;
            sh.radiusThickness = 0.6f;
            // The -90 degree X rotation lays the donut flat, matching the orbit about Y set below.
            sh.rotation = new Vector3(-90f, 0f, 0f);
            var vel = stars.velocityOverLifetime;
            vel.enabled = true;
            vel.space = ParticleSystemSimulationSpace.Local;
            // Orbitam em torno do eixo vertical e sao puxadas pro centro (radial negativo).
            vel.orbitalX = new ParticleSystem.MinMaxCurve(0f, 0f);
            vel.orbitalZ = new ParticleSystem.MinMaxCurve(0f, 0f);
            vel.orbitalY = new ParticleSystem.MinMaxCurve(1.6f, 2.4f);
            // Inward speed scales with R. For example, R = 5 pulls stars toward the centre at 2.5
            // to 3.75 units per second while they orbit.
            vel.radial = new ParticleSystem.MinMaxCurve(-R * 0.75f, -R * 0.5f);
            vel.x = new ParticleSystem.MinMaxCurve(0f, 0f);
            vel.y = new ParticleSystem.MinMaxCurve(0f, 0f);
            vel.z = new ParticleSystem.MinMaxCurve(0f, 0f);
            var colm = stars.colorOverLifetime;
            colm.enabled = true;
            Gradient g = new Gradient();
            // Stars fade in over the first quarter of their life and fade out over the last fifth.
            g.SetKeys(new GradientColorKey[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) },
                new GradientAlphaKey[] { new GradientAlphaKey(0f, 0f), new GradientAlphaKey(1f, 0.25f), new GradientAlphaKey(1f, 0.8f), new GradientAlphaKey(0f, 1f) });
            colm.color = new ParticleSystem.MinMaxGradient(g);
            ParticleSystemRenderer pr = sgo.GetComponent<ParticleSystemRenderer>();
            pr.renderMode = ParticleSystemRenderMode.Stretch;
            // Stretch mode lengthens each star along its velocity, so stars show as streaks along
            // the spiral.
            pr.velocityScale = 0.05f;
            pr.lengthScale = 2f;
            // Additivo de verdade (RennemexAdditive), nao "alpha blend" do Sprites/Default.
            Shader addSh = Resources.Load<Shader>("RennemexAdditive");
            Material pmat = new Material(addSh != null && addSh.isSupported ? addSh : Shader.Find("Sprites/Default"));
            pmat.mainTexture = glowTex;
            pmat.renderQueue = 3064;
            mats.Add(pmat);
            pr.sharedMaterial = pmat;
            pr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            stars.Play();
            // Applying the minimal grow factor now stops the layers from showing at unit size
            // before the first Update.
            Animate(0.01f);
        }

        /// <summary>
        /// grow scales the size of every layer. The four round layers are turned toward the main
        /// camera, while the arm layers keep fixed tilts. With no main camera, the round layers
        /// keep their last rotation.
        /// </summary>
        void Animate(float grow)
        {
            Camera cam = Camera.main;
            float pulse = 1f + 0.05f * Mathf.Sin(t * 8f);
            if (cam != null)
            {
                Quaternion look = Quaternion.LookRotation(transform.position - cam.transform.position);
                horizon.rotation = look;
                photon.rotation = look;
                lens.rotation = look;
                core.rotation = look;
            }
            // Buraco/foton/nucleo tem tamanho limitado, independente do raio da galaxia.
            float r = Mathf.Clamp(R * 0.16f, 0.8f, 1.8f) * grow;
            horizon.localScale = Vector3.one * r * 2f * pulse;
            photon.localScale = Vector3.one * r * 3.4f * (1f + 0.07f * Mathf.Sin(t * 13f));
            core.localScale = Vector3.one * r * 5f * (1f + 0.1f * Mathf.Sin(t * 5f));
            lens.localScale = Vector3.one * R * 2.6f * grow;
            // Os dois bracos ficam quase deitados, com inclinacoes diferentes, e giram
            // em sentidos opostos.
            armsA.localRotation = Quaternion.Euler(84f, 0f, 0f) * Quaternion.Euler(0f, 0f, -t * 70f);
            armsB.localRotation = Quaternion.Euler(80f, 0f, 14f) * Quaternion.Euler(0f, 0f, t * 35f);
            armsA.localScale = Vector3.one * R * 1.9f * grow;
            armsB.localScale = Vector3.one * R * 2.5f * grow;
        }

        void Update()
        {
            t += Time.deltaTime;
            // Cresce em 0.6s e enfraquece nos ultimos 0.45s de vida, antes da explosao.
            float k = Mathf.Clamp01(t / 0.6f);
            // Quadratic ease-out over 0.6 seconds. For example, t = 0.3 gives k = 0.5, then 1 -
            // 0.25 = 0.75.
            k = 1f - (1f - k) * (1f - k);
            float fade = Mathf.Clamp01((dur - t) / 0.45f);
            // Smoothstep of fade. With dur = 3 and t = 2.775, fade is 0.5 and the factor is 0.5;
            // it reaches 0 at t = dur.
            k *= fade * fade * (3f - 2f * fade);
            // The 0.01 floor keeps every scale above zero.
            Animate(Mathf.Max(0.01f, k));
            // Emission stops half a second before the end so the remaining stars can fade out.
            // With the minimum duration of 0.5, it stops on the first frame.
            if (stars != null && t > dur - 0.5f)
            {
                var em = stars.emission;
                em.rateOverTime = 0f; // para de nascer, deixa as que restam sumirem
            }
            if (t >= dur)
            {
                // The closing burst and ring run inside a NetSync.Local scope. The ring sits 2.2
                // below the centre, near the ground point, since Spawn raised the object 2.4.
                using (NetSync.Scope _ = NetSync.Local())
                {
                    Fx.Burst(transform.position, Color.white, 30, 14f, 0.14f, 0.6f, 0f, 1f, col);
                    Fx.Ring(transform.position - Vector3.up * 2.2f, 0.3f, col, 50, 18f, 0.2f, 0.3f, 0.5f);
                }
                Destroy(gameObject);
            }
        }

        void OnDestroy()
        {
            // Only per-instance meshes and materials are destroyed, and the static textures remain
            // for later spawns.
            foreach (Mesh m in meshes) if (m != null) Destroy(m);
            foreach (Material mt in mats) if (mt != null) Destroy(mt);
        }
    }
}
