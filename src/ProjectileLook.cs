/*
 * Builds the visual body of a projectile at runtime from generated textures, camera-facing glow
 * cards, voxel cubes, a trail, particle systems and an optional point light, chosen by a ProjStyle
 * value. Build attaches the component and calls one style builder, and each builder fills the
 * shared fields (cards, core, trail, ps, ps2, lt). After that, Move or Tick must be called every
 * frame to turn the cards toward the camera and spin or aim the core. End or Fade shuts the effect
 * down while the trail and particles finish. Impact is a separate static path that spawns a hit
 * effect through Fx for the same styles.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Per-projectile component. Textures, materials and the quad mesh are static and shared by
    /// every instance. The card mesh copies, the light and the child objects belong to this
    /// instance.
    /// </summary>
    public class ProjectileLook : MonoBehaviour
    {
        /// <summary>
        /// Read by Tick and BuildOrb to pick animation and colour rules. It can hold Shadow or Holy
        /// even though Build sends those styles to BuildOrb.
        /// </summary>
        public ProjStyle style;
        /// <summary>
        /// Tint passed to Build. Arrow, Bullet, Orb, Note, Glyph, Chakram and Card use it directly.
        /// </summary>
        Color col;
        /// <summary>
        /// Size given to Build, floored at 0.08. Several builders raise their own working scale
        /// further.
        /// </summary>
        float size;

        // визуальные узлы
        Transform core;
        /// <summary>
        /// Glow quads made by Cards. Tick reorients and pulses them every call, and Fade hides them
        /// and sets this to null.
        /// </summary>
        Transform[] cards;
        /// <summary>
        /// Scale each card was built with. Tick multiplies it by a pulse factor instead of
        /// compounding the current scale.
        /// </summary>
        float[] cardBase;
        /// <summary>
        /// Null when AddLight skipped the light because of the cap or distance, and after Fade has
        /// destroyed it.
        /// </summary>
        Light lt;
        /// <summary>
        /// Intensity given to AddLight. Tick scales from this value so the fire flicker does not
        /// drift.
        /// </summary>
        float ltBase;
        /// <summary>
        /// Random offset of 0 to 100 added to Time.time in Tick, so two projectiles built together
        /// do not rotate or pulse in step.
        /// </summary>
        float seed;

        /// <summary>
        /// Null for styles that never call Trail. Fade checks for that before stopping it.
        /// </summary>
        TrailRenderer trail;
        ParticleSystem ps, ps2;
        /// <summary>
        /// Set in Build and not read anywhere in this class.
        /// </summary>
        Vector3 lastPos;
        /// <summary>
        /// Per-card mesh copies made in Card. They are owned by this instance and destroyed in
        /// OnDestroy.
        /// </summary>
        readonly List<Mesh> cardMeshes = new List<Mesh>();
        /// <summary>
        /// Number of projectile lights alive across all instances. AddLight raises it. Fade or
        /// OnDestroy lowers it, whichever runs first, and it is clamped so it never goes below
        /// zero.
        /// </summary>
        static int liveLights;
        const int MaxLights = 3;

        // общие резурсы
        static Texture2D softTex, flameTex, sparkTex;
        /// <summary>
        /// The four shared materials are created together by EnsureMats. A non-null addSoft is the
        /// sign that all of them exist.
        /// </summary>
        static Material addSoft, addFlame, addSpark, alphaSmoke;
        static Mesh quad;

        /// <summary>
        /// Fills an n×n white texture whose alpha comes from f(u, v, r). u and v map pixel centres
        /// into the range -1 to 1, and r is the distance from the centre. With n = 64, pixel x = 0
        /// gives u = (0.5/64)·2 − 1 ≈ −0.984. Colour stays white so that vertex, trail or particle
        /// colours alone decide the hue.
        /// </summary>
        static Texture2D MakeTex(int n, Func<float, float, float, float> f)
        {
            var t = new Texture2D(n, n, TextureFormat.RGBA32, false)
            { wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear, hideFlags = HideFlags.HideAndDontSave };
            var px = new Color[n * n];
            for (int y = 0; y < n; y++)
                for (int x = 0; x < n; x++)
                {
                    float u = (x + 0.5f) / n * 2 - 1, v = (y + 0.5f) / n * 2 - 1;
                    float r = Mathf.Sqrt(u * u + v * v);
                    // Alpha is clamped, so a shape function may return values outside 0 to 1.
                    float a = Mathf.Clamp01(f(u, v, r));
                    px[y * n + x] = new Color(1, 1, 1, a);
                }
            t.SetPixels(px);
            t.Apply();
            return t;
        }

        /// <summary>
        /// Creates the shared textures and materials once. Build calls it first, so every builder
        /// can rely on addSoft, addFlame, addSpark and alphaSmoke being set.
        /// </summary>
        static void EnsureMats()
        {
            if (addSoft != null) return;
            // A radial falloff with a power of 2.2, which tightens the bright centre. At r = 0.5
            // the alpha is 0.5^2.2 ≈ 0.22. Alpha is zero at r ≥ 1.
            softTex = MakeTex(64, (u, v, r) => Mathf.Pow(Mathf.Clamp01(1 - r), 2.2f));
            flameTex = MakeTex(64, (u, v, r) =>
            {
                float ang = Mathf.Atan2(v, u);
                float n = 0.18f * Mathf.PerlinNoise(Mathf.Cos(ang) * 2.2f + 3, Mathf.Sin(ang) * 2.2f + 7)
                          + 0.08f * Mathf.Sin(ang * 7);
                // The edge radius wobbles around 0.72 by noise sampled along the angle plus a
                // sevenfold sine. This gives the flame texture an irregular outline instead of a
                // circle.
                float edge = 0.72f + n;
                float a = Mathf.Clamp01(1 - r / edge);
                float core = 0.75f + 0.25f * Mathf.PerlinNoise(u * 6f + 11, v * 6f + 5);
                return Mathf.Pow(a, 1.4f) * core;
            });
            sparkTex = MakeTex(32, (u, v, r) =>
            {
                // Takes the brightest of a small round dot and two thin bars along the u and v
                // axes, which produces a cross-shaped glint.
                return Mathf.Max(Mathf.Pow(Mathf.Clamp01(1 - r), 3), Mathf.Clamp01(1 - Mathf.Abs(u) * 9) * Mathf.Clamp01(1 - Mathf.Abs(v)) * 0.9f,
                                 Mathf.Clamp01(1 - Mathf.Abs(v) * 9) * Mathf.Clamp01(1 - Mathf.Abs(u)) * 0.9f);
            });

            var sh = Resources.Load<Shader>("RennemexAdditive");
            // If the additive shader resource is missing, the shader of VoxelFactory.UnlitBase is
            // used instead, so the materials still get created.
            if (sh == null) sh = VoxelFactory.UnlitBase.shader;
            // Render queues above 3000 are in Unity's transparent range. The order is smoke at
            // 3090, then soft glow, flame and spark at 3100 to 3102, so smoke draws beneath the
            // additive layers.
            addSoft = new Material(sh) { mainTexture = softTex, renderQueue = 3100 };
            addFlame = new Material(sh) { mainTexture = flameTex, renderQueue = 3101 };
            addSpark = new Material(sh) { mainTexture = sparkTex, renderQueue = 3102 };
            var sh2 = Resources.Load<Shader>("RennemexAlphaParticle");
            // The smoke material falls back to whatever shader the additive materials ended up
            // with.
            if (sh2 == null) sh2 = sh;
            alphaSmoke = new Material(sh2) { mainTexture = softTex, renderQueue = 3090 };
        }

        /// <summary>
        /// Builds the shared unit quad lazily, centred on the origin in the XY plane with white
        /// vertex colours. Card never renders this mesh directly. It renders tinted copies of it.
        /// </summary>
        static Mesh Quad()
        {
            if (quad != null) return quad;
            quad = new Mesh { name = "projCard" };
            quad.vertices = new[]
            {
                new Vector3(-0.5f, -0.5f, 0), new Vector3(0.5f, -0.5f, 0),
                new Vector3(0.5f, 0.5f, 0), new Vector3(-0.5f, 0.5f, 0)
            };
            quad.uv = new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1), new Vector2(0, 1) };
            quad.colors = new[] { Color.white, Color.white, Color.white, Color.white };
            // Both triangles wind clockwise as seen from −z. Tick turns each card so that −z faces
            // the camera.
            quad.triangles = new[] { 0, 2, 1, 0, 3, 2 };
            quad.RecalculateBounds();
            return quad;
        }

        /// <summary>По цвету + размеру угадать стиль, если его не задали.</summary>
        public static ProjStyle Infer(Color c, float size)
        {
            // Checks run in order, and the first match wins. Pure red (h 0, s 1, v 1) matches
            // Fire. A colour of (1, 0.8, 0.2) has h 0.125, s 0.8 and v 1, so it misses the Fire
            // hue range and lands on Holy. Any colour darker than v 0.32 becomes Cannon at size
            // 0.4 or more, and Shadow otherwise.
            Color.RGBToHSV(c, out float h, out float s, out float v);
            if (v < 0.32f) return size >= 0.4f ? ProjStyle.Cannon : ProjStyle.Shadow;
            if (s > 0.45f && (h < 0.11f || h > 0.95f) && v > 0.55f) return ProjStyle.Fire;
            if (h > 0.45f && h < 0.62f && s < 0.5f && v > 0.8f) return ProjStyle.Ice;
            if (h > 0.2f && h < 0.42f && s > 0.4f) return ProjStyle.Poison;
            if (h > 0.11f && h < 0.19f && v > 0.8f) return ProjStyle.Holy;
            if (h > 0.72f && h < 0.90f && v < 0.6f) return ProjStyle.Shadow;
            // Anything that matches no range falls back to Orb.
            return ProjStyle.Orb;
        }

        /// <summary>
        /// The only constructor path: it adds the component to go and builds one style. Shadow,
        /// Holy, Orb and any other unlisted style reach the default branch, and BuildOrb then tells
        /// them apart through the style field set here. The game object keeps its own position, and
        /// the visuals are added as children.
        /// </summary>
        public static ProjectileLook Build(GameObject go, ProjStyle style, Color c, float size, bool bright)
        {
            EnsureMats();
            var pl = go.AddComponent<ProjectileLook>();
            pl.style = style;
            pl.col = c;
            pl.size = Mathf.Max(0.08f, size);
            // Supplies the per-instance phase used by Tick.
            pl.seed = UnityEngine.Random.value * 100f;
            pl.lastPos = go.transform.position;
            switch (style)
            {
                case ProjStyle.Fire: pl.BuildFire(bright); break;
                case ProjStyle.Ice: pl.BuildIce(bright); break;
                case ProjStyle.Arrow: pl.BuildArrow(); break;
                case ProjStyle.Bullet: pl.BuildBullet(); break;
                case ProjStyle.Cannon: pl.BuildCannon(); break;
                // Water and Poison share one builder, and the flag selects the darker body and the
                // extra rising cloud.
                case ProjStyle.Water: pl.BuildWater(c, false); break;
                case ProjStyle.Poison: pl.BuildWater(c, true); break;
                case ProjStyle.Note: pl.BuildNote(); break;
                case ProjStyle.Chakram: pl.BuildChakram(); break;
                case ProjStyle.Card: pl.BuildCard(); break;
                case ProjStyle.Glyph: pl.BuildGlyph(); break;
                default: pl.BuildOrb(bright); break;
            }
            return pl;
        }

        // ---- строительные помощники ----

        Transform Card(Material m, Color c, float s)
        {
            // Adds one child quad at the local origin. Its scale is s, its vertex colours are c,
            // and it uses material m.
            var g = new GameObject("card");
            g.transform.SetParent(transform, false);
            g.transform.localScale = Vector3.one * s;
            g.AddComponent<MeshFilter>().sharedMesh = Quad();
            var r = g.AddComponent<MeshRenderer>();
            r.sharedMaterial = m;
            r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            r.receiveShadows = false;
            var mf = g.GetComponent<MeshFilter>();
            // The card gets its own copy of the quad so its vertex colours can differ from the
            // other cards. The shared quad stays white. The copy is recorded so OnDestroy can free
            // it.
            var qm = UnityEngine.Object.Instantiate(Quad());
            cardMeshes.Add(qm);
            qm.colors = new[] { c, c, c, c };
            mf.sharedMesh = qm;
            return g.transform;
        }

        /// <summary>
        /// Replaces cards and cardBase with one entry per tuple. Each builder calls this once at
        /// most, and the order of the tuples sets card index i, which decides spin direction and
        /// pulse phase in Tick.
        /// </summary>
        void Cards(params (Material m, Color c, float s)[] list)
        {
            cards = new Transform[list.Length];
            cardBase = new float[list.Length];
            for (int i = 0; i < list.Length; i++)
            {
                cards[i] = Card(list[i].m, list[i].c, list[i].s);
                cardBase[i] = list[i].s;
            }
        }

        /// <summary>
        /// Adds the trail to the projectile object itself, so it follows Move. The width tapers
        /// from widthMultiplier at the head to zero at the tail, and addSoft is used when no
        /// material is given.
        /// </summary>
        void Trail(float time, float width, Gradient g, Material m = null)
        {
            trail = gameObject.AddComponent<TrailRenderer>();
            trail.time = time;
            trail.minVertexDistance = 0.08f;
            trail.widthCurve = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 0));
            trail.widthMultiplier = width;
            trail.colorGradient = g;
            trail.sharedMaterial = m ?? addSoft;
            trail.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            trail.receiveShadows = false;
            trail.alignment = LineAlignment.View;
            trail.numCapVertices = 2;
        }

        /// <summary>
        /// Each tuple becomes one colour key and one alpha key at the same time t. The alpha comes
        /// from the colour's own a component, so a key such as (r, g, b, 0) fades out there.
        /// </summary>
        static Gradient Grad(params (Color c, float t)[] keys)
        {
            var g = new Gradient();
            var ck = new GradientColorKey[keys.Length];
            var ak = new GradientAlphaKey[keys.Length];
            for (int i = 0; i < keys.Length; i++)
            {
                ck[i] = new GradientColorKey(keys[i].c, keys[i].t);
                ak[i] = new GradientAlphaKey(keys[i].c.a, keys[i].t);
            }
            g.SetKeys(ck, ak);
            return g;
        }

        /// <summary>
        /// Creates one looping child particle system and returns it. Lifetime is randomised between
        /// 0.6·life and life, and speed between 0.3·speed and speed. A negative gravity makes
        /// particles rise. For example, rate 55 with life 0.45 keeps about 25 particles alive, well
        /// under the cap of 80.
        /// </summary>
        ParticleSystem Particles(Material m, float rate, float life, Vector2 sz, Gradient colorOverLife,
                                 float gravity, float speed, float shapeR, bool world = true)
        {
            var go = new GameObject("ps");
            go.transform.SetParent(transform, false);
            var ps = go.AddComponent<ParticleSystem>();
            // A freshly added particle system starts playing, and Unity allows main.duration to be
            // changed only while the system is stopped. Stopping and clearing first lets the
            // settings below apply, and Play at the end starts it again.
            ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            var main = ps.main;
            main.duration = 5f;
            main.loop = true;
            main.startLifetime = new ParticleSystem.MinMaxCurve(life * 0.6f, life);
            main.startSize = new ParticleSystem.MinMaxCurve(sz.x, sz.y);
            main.startSpeed = new ParticleSystem.MinMaxCurve(speed * 0.3f, speed);
            main.startRotation = new ParticleSystem.MinMaxCurve(0, Mathf.PI * 2);
            main.gravityModifier = gravity;
            // World space lets particles stay behind as the projectile moves, which every builder
            // here asks for.
            main.simulationSpace = world ? ParticleSystemSimulationSpace.World : ParticleSystemSimulationSpace.Local;
            main.maxParticles = 80;
            main.startColor = Color.white;
            // Hierarchy scaling lets the particles follow the scale of the parent objects.
            main.scalingMode = ParticleSystemScalingMode.Hierarchy;

            var emit = ps.emission;
            // The system is always given emission. Fade turns emission off instead of destroying
            // the system, so live particles finish their lifetime.
            emit.rateOverTime = rate;

            var shape = ps.shape;
            shape.shapeType = ParticleSystemShapeType.Sphere;
            shape.radius = shapeR;

            var col = ps.colorOverLifetime;
            col.enabled = true;
            col.color = new ParticleSystem.MinMaxGradient(colorOverLife);

            var siz = ps.sizeOverLifetime;
            siz.enabled = true;
            // Particles start at 60% size, reach full size at a quarter of their life, and shrink
            // to 20% by the end.
            siz.size = new ParticleSystem.MinMaxCurve(1f, new AnimationCurve(
                new Keyframe(0, 0.6f), new Keyframe(0.25f, 1f), new Keyframe(1, 0.2f)));

            var rot = ps.rotationOverLifetime;
            rot.enabled = true;
            rot.z = new ParticleSystem.MinMaxCurve(-3f, 3f);

            var r = go.GetComponent<ParticleSystemRenderer>();
            r.sharedMaterial = m;
            r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            r.receiveShadows = false;
            r.renderMode = ParticleSystemRenderMode.Billboard;
            ps.Play();
            return ps;
        }

        /// <summary>
        /// Adds at most one point light, following a global cap that depends on the performance
        /// tier. Level 2 or higher gives min(3, 1) = 1. Level 1 gives max(1, 3 − 2) = 1. Any other
        /// level gives 3. The light is also skipped when the projectile is beyond the
        /// DistanceCull.RealLight distance.
        /// </summary>
        void AddLight(Color c, float range, float intensity)
        {
            // см. Fx.GlowAt — много динамических огней режут мобильный fill-rate
            int cap = PerfTier.Level >= 2 ? Mathf.Min(MaxLights, 1) : PerfTier.Level == 1 ? Mathf.Max(1, MaxLights - 2) : MaxLights;
            if (liveLights >= cap) return;
            // Compares squared distances, so no square root is taken.
            if (DistanceCull.Dist2(transform.position) > DistanceCull.RealLight * DistanceCull.RealLight) return;
            var go = new GameObject("projLight");
            go.transform.SetParent(transform, false);
            lt = go.AddComponent<Light>();
            lt.type = LightType.Point;
            lt.color = c;
            lt.range = range;
            lt.intensity = intensity;
            lt.shadows = LightShadows.None;
            lt.renderMode = LightRenderMode.ForcePixel;
            // Stored so Tick can modulate intensity around this base.
            ltBase = intensity;
            // Each light built here must be matched by exactly one decrement, in Fade or in
            // OnDestroy.
            liveLights++;
        }

        void OnDestroy()
        {
            // If Fade already removed the light it set lt to null, so this does not decrement a
            // second time. The clamp stops the shared count from going below zero.
            if (lt != null) liveLights = Mathf.Max(0, liveLights - 1);
            foreach (var m in cardMeshes) if (m != null) UnityEngine.Object.Destroy(m);
            cardMeshes.Clear();
        }

        // ---- стили ----

        void BuildFire(bool bright)
        {
            // Four nested cards run from a wide soft halo (6.5×) to a white-hot centre (1.5×).
            // With size 0.2 they measure 1.3, 0.72, 0.48 and 0.3 units.
            float s = size;
            var fog = new Color(1f, 0.32f, 0.06f, 1f);
            Cards((addSoft, new Color(1f, 0.45f, 0.1f, 0.55f), s * 6.5f),
                  (addFlame, new Color(1f, 0.55f, 0.15f, 1f), s * 3.6f),
                  (addFlame, new Color(1f, 0.82f, 0.35f, 1f), s * 2.4f),
                  (addSoft, new Color(1f, 0.97f, 0.8f, 1f), s * 1.5f));
            // Five jittered cubes in alternating colours form the solid core, which Tick tumbles.
            core = VoxelFactory.Pivot(transform, Vector3.zero, "core");
            for (int i = 0; i < 5; i++)
            {
                VoxelFactory.Cube(core, UnityEngine.Random.insideUnitSphere * s * 0.35f,
                                  Vector3.one * s * UnityEngine.Random.Range(0.35f, 0.55f),
                                  i % 2 == 0 ? new Color(1f, 0.9f, 0.5f) : new Color(1f, 0.55f, 0.15f), true, false, false, "v");
            }
            // The fire trail uses the flame texture instead of the default soft texture.
            Trail(0.32f, s * 2.6f, Grad((new Color(1, .95f, .7f, .9f), 0), (new Color(1, .55f, .12f, .75f), .25f), (fog, .6f), (new Color(.3f, .05f, 0, 0), 1)), addFlame);
            ps = Particles(addFlame, 55, 0.45f, new Vector2(s * 0.9f, s * 2.0f),
                           Grad((new Color(1, .9f, .55f, 1), 0), (new Color(1, .45f, .08f, .9f), .35f), (new Color(.6f, .08f, 0, 0), 1)), -0.35f, 1.4f, s * 0.6f, true);
            // Sparks: fewer, smaller and faster than the flame particles, and they rise.
            ps2 = Particles(addSpark, 28, 0.7f, new Vector2(s * 0.18f, s * 0.38f),
                            Grad((new Color(1, .95f, .6f, 1), 0), (new Color(1, .4f, .05f, .8f), .6f), (new Color(1, .2f, 0, 0), 1)), -0.25f, 3.5f, s * 0.5f, true);
            // дым
            Particles(alphaSmoke, 14, 0.9f, new Vector2(s * 1.2f, s * 2.4f),
                      Grad((new Color(.25f, .2f, .18f, 0), 0), (new Color(.2f, .18f, .17f, .35f), .3f), (new Color(.35f, .33f, .32f, 0), 1)), -0.15f, 0.8f, s * 0.4f, true);
            // The light range grows with size, giving 6 units at size 0.2. A bright projectile
            // gets the stronger intensity.
            AddLight(new Color(1f, 0.55f, 0.2f), 5 + s * 5, bright ? 2.6f : 1.8f);
        }

        void BuildIce(bool bright)
        {
            float s = size;
            // Only two cards are used: a wide pale-blue halo and a bright inner one.
            Cards((addSoft, new Color(0.45f, 0.8f, 1f, 0.45f), s * 6f),
                  (addSoft, new Color(0.85f, 0.97f, 1f, 0.9f), s * 2.2f));
            core = VoxelFactory.Pivot(transform, Vector3.zero, "core");
            VoxelFactory.Cube(core, Vector3.zero, Vector3.one * s * 0.85f, new Color(0.92f, 0.99f, 1f), true, false, false, "v");
            for (int i = 0; i < 9; i++)
            {
                var dir = UnityEngine.Random.onUnitSphere;
                // Nine spikes sit on the surface of the core at random directions. Each is long on
                // its local z axis and turned by LookRotation(dir) so it points outward.
                var sp = VoxelFactory.Cube(core, dir * s * 0.45f,
                    new Vector3(s * 0.22f, s * 0.22f, s * UnityEngine.Random.Range(0.6f, 1.0f)),
                    i % 3 == 0 ? new Color(0.6f, 0.88f, 1f) : new Color(0.78f, 0.95f, 1f), true, false, false, "v");
                sp.transform.localRotation = Quaternion.LookRotation(dir);
            }
            Trail(0.3f, s * 1.8f, Grad((new Color(.95f, 1, 1, .85f), 0), (new Color(.5f, .85f, 1, .6f), .4f), (new Color(.2f, .5f, 1, 0), 1)));
            // Positive gravity makes the ice sparks fall, where the fire particles rise.
            ps = Particles(addSpark, 40, 0.6f, new Vector2(s * 0.15f, s * 0.35f),
                           Grad((new Color(1, 1, 1, 1), 0), (new Color(.6f, .9f, 1f, .8f), .5f), (new Color(.4f, .7f, 1, 0), 1)), 0.25f, 1.2f, s * 0.6f, true);
            ps2 = Particles(addSoft, 18, 0.7f, new Vector2(s * 1f, s * 1.8f),
                            Grad((new Color(.7f, .9f, 1f, 0), 0), (new Color(.7f, .9f, 1, .3f), .3f), (new Color(.8f, .95f, 1f, 0), 1)), 0.05f, 0.5f, s * 0.5f, true);
            AddLight(new Color(0.55f, 0.85f, 1f), 4 + s * 4, bright ? 1.8f : 1.2f);
        }

        void BuildArrow()
        {
            // Arrows use at least 0.18 as their scale, so small sizes still give a readable shape.
            float s = Mathf.Max(0.18f, size);
            var wood = new Color(0.45f, 0.3f, 0.18f);
            var tip = col;
            var hot = Color.Lerp(tip, Color.white, 0.35f);
            core = VoxelFactory.Pivot(transform, Vector3.zero, "arrow");
            // The model is built along local +z. The shaft spans from −2.8s to +0.4s, the head
            // sits ahead of it and the fletching behind. Tick aims +z along the velocity, so the
            // head leads.
            VoxelFactory.Cube(core, new Vector3(0, 0, -s * 1.2f), new Vector3(s * 0.12f, s * 0.12f, s * 3.2f), wood, false, false, false, "v");
            VoxelFactory.Cube(core, new Vector3(0, 0, s * 0.55f), new Vector3(s * 0.3f, s * 0.14f, s * 0.55f), hot, true, false, false, "v"); // наконечник
            VoxelFactory.Cube(core, new Vector3(0, 0, s * 0.9f), new Vector3(s * 0.12f, s * 0.08f, s * 0.25f), Color.white, true, false, false, "v");
            // The three fletching fins, one above and one on each side, use the raw tint. The head
            // uses the tint brightened by 35%.
            VoxelFactory.Cube(core, new Vector3(0, s * 0.14f, -s * 2.5f), new Vector3(s * 0.04f, s * 0.26f, s * 0.6f), tip, true, false, false, "v"); // оперение
            VoxelFactory.Cube(core, new Vector3(s * 0.14f, 0, -s * 2.5f), new Vector3(s * 0.26f, s * 0.04f, s * 0.6f), tip, true, false, false, "v");
            VoxelFactory.Cube(core, new Vector3(-s * 0.14f, 0, -s * 2.5f), new Vector3(s * 0.26f, s * 0.04f, s * 0.6f), tip, true, false, false, "v");
            Cards((addSoft, new Color(tip.r, tip.g, tip.b, 0.6f), s * 3.2f),
                  (addSoft, new Color(1, 1, 1, 0.85f), s * 1.1f));
            Trail(0.22f, s * 0.7f, Grad((new Color(1, 1, 1, .9f), 0), (new Color(tip.r, tip.g, tip.b, .7f), .3f), (new Color(tip.r, tip.g, tip.b, 0), 1)));
            ps = Particles(addSpark, 45, 0.4f, new Vector2(s * 0.15f, s * 0.35f),
                           Grad((new Color(1, 1, 1, 1), 0), (new Color(tip.r, tip.g, tip.b, .8f), .5f), (new Color(tip.r, tip.g, tip.b, 0), 1)), 0f, 0.8f, s * 0.2f, true);
        }

        void BuildBullet()
        {
            // Bullets use at least 0.1 as their scale. They get one card and a very short trail,
            // with no particles and no light.
            float s = Mathf.Max(0.1f, size);
            var tip = col;
            core = VoxelFactory.Pivot(transform, Vector3.zero, "bullet");
            VoxelFactory.Cube(core, Vector3.zero, new Vector3(s * 0.5f, s * 0.5f, s * 1.4f), new Color(1, .97f, .85f), true, false, false, "v");
            Cards((addSoft, new Color(tip.r, tip.g, tip.b, 0.7f), s * 3f));
            Trail(0.09f, s * 0.8f, Grad((new Color(1, 1, .9f, 1), 0), (new Color(tip.r, tip.g, tip.b, .6f), .4f), (new Color(tip.r, tip.g, tip.b, 0), 1)));
        }

        /// <summary>
        /// The cannonball uses opaque dark cubes without the glow flag and adds no cards. Its trail
        /// uses the alpha smoke material, so it darkens rather than adds light.
        /// </summary>
        void BuildCannon()
        {
            float s = size;
            core = VoxelFactory.Pivot(transform, Vector3.zero, "ball");
            VoxelFactory.Cube(core, Vector3.zero, Vector3.one * s, new Color(0.2f, 0.2f, 0.24f), false, false, false, "v");
            VoxelFactory.Cube(core, Vector3.zero, new Vector3(s * 1.15f, s * 0.7f, s * 0.7f), new Color(0.16f, 0.16f, 0.2f), false, false, false, "v");
            VoxelFactory.Cube(core, Vector3.zero, new Vector3(s * 0.7f, s * 1.15f, s * 0.7f), new Color(0.16f, 0.16f, 0.2f), false, false, false, "v");
            Trail(0.5f, s * 1.6f, Grad((new Color(.35f, .33f, .33f, .55f), 0), (new Color(.5f, .48f, .47f, .3f), .5f), (new Color(.6f, .6f, .6f, 0), 1)), alphaSmoke);
            ps = Particles(addSpark, 18, 0.35f, new Vector2(s * 0.12f, s * 0.25f),
                           Grad((new Color(1, .85f, .4f, 1), 0), (new Color(1, .3f, 0, 0), 1)), 0.6f, 1.2f, s * 0.3f, true);
        }

        void BuildWater(Color c, bool poison)
        {
            float s = size;
            // The highlight mixes the tint 55% toward white and drives the cards, trail and
            // particle heads.
            var hi = Color.Lerp(c, Color.white, 0.55f);
            // Plain water ignores the tint for its body colour and always uses a fixed blue.
            // Poison uses the tint darkened by 30%.
            var body = poison ? Color.Lerp(c, Color.black, 0.3f) : new Color(0.15f, 0.55f, 0.95f);
            core = VoxelFactory.Pivot(transform, Vector3.zero, "drop");
            VoxelFactory.Cube(core, Vector3.zero, Vector3.one * s, body, false, false, false, "v");
            VoxelFactory.Cube(core, Vector3.zero, new Vector3(s * 1.2f, s * 0.75f, s * 0.75f), body, false, false, false, "v");
            VoxelFactory.Cube(core, Vector3.zero, new Vector3(s * 0.75f, s * 1.2f, s * 0.75f), body, false, false, false, "v");
            // A small white cube offset up and back gives the drop a specular highlight.
            VoxelFactory.Cube(core, new Vector3(-s * 0.25f, s * 0.3f, -s * 0.3f), Vector3.one * s * 0.28f, Color.white, true, false, false, "v");
            Cards((addSoft, new Color(hi.r, hi.g, hi.b, 0.45f), s * 4f));
            Trail(0.25f, s * 1.3f, Grad((new Color(hi.r, hi.g, hi.b, .7f), 0), (new Color(c.r, c.g, c.b, .4f), .4f), (new Color(c.r, c.g, c.b, 0), 1)));
            // Gravity of 1.6 makes droplets fall quickly behind the projectile.
            ps = Particles(addSoft, 30, 0.5f, new Vector2(s * 0.18f, s * 0.4f),
                           Grad((new Color(hi.r, hi.g, hi.b, .9f), 0), (new Color(c.r, c.g, c.b, 0), 1)), 1.6f, 1.5f, s * 0.45f, true);
            if (poison)
                ps2 = Particles(addSoft, 10, 0.8f, new Vector2(s * 0.3f, s * 0.6f),
                                Grad((new Color(c.r, c.g, c.b, 0), 0), (new Color(c.r, c.g, c.b, .35f), .3f), (new Color(c.r, c.g, c.b, 0), 1)), -0.2f, 0.4f, s * 0.4f, true);
        }

        /// <summary>
        /// Shared builder for Orb, Shadow, Holy and any style Build does not list. Shadow gets a
        /// fixed violet centre instead of the tint lightened by 60%.
        /// </summary>
        void BuildOrb(bool bright)
        {
            float s = size;
            var c = col;
            var hot = style == ProjStyle.Shadow ? new Color(0.75f, 0.45f, 1f) : Color.Lerp(c, Color.white, 0.6f);
            Cards((addSoft, new Color(c.r, c.g, c.b, 0.5f), s * 5.5f),
                  (addFlame, new Color(c.r, c.g, c.b, 0.85f), s * 2.8f),
                  (addSoft, new Color(hot.r, hot.g, hot.b, 1f), s * 1.6f));
            core = VoxelFactory.Pivot(transform, Vector3.zero, "core");
            VoxelFactory.Cube(core, Vector3.zero, Vector3.one * s * 0.6f, hot, true, false, false, "v");
            var outer = VoxelFactory.Cube(core, Vector3.zero, Vector3.one * s * 0.95f,
                                          new Color(c.r, c.g, c.b, 1f), true, false, false, "v");
            // The outer cube is turned 45° on two axes so its corners stick out past the inner
            // cube.
            outer.transform.localRotation = Quaternion.Euler(45, 45, 0);
            Trail(0.28f, s * 1.8f, Grad((new Color(hot.r, hot.g, hot.b, .85f), 0), (new Color(c.r, c.g, c.b, .6f), .35f), (new Color(c.r, c.g, c.b, 0), 1)));
            ps = Particles(addSpark, 40, 0.5f, new Vector2(s * 0.15f, s * 0.35f),
                           Grad((new Color(1, 1, 1, 1), 0), (new Color(c.r, c.g, c.b, .8f), .5f), (new Color(c.r, c.g, c.b, 0), 1)),
                           style == ProjStyle.Holy ? -0.1f : 0f, 1.6f, s * 0.6f, true);
            // Orbs get a light only when they are bright and at least 0.25 in size, and even then
            // AddLight may refuse under the global cap.
            if (bright && size >= 0.25f) AddLight(Color.Lerp(c, Color.white, 0.25f), 3.5f + s * 4, 1.2f);
        }

        // --- Нота ---
        void BuildNote()
        {
            // The working scale is at least 0.2 and then enlarged by 30%.
            float s = Mathf.Max(0.2f, size) * 1.3f;
            var nc = col;
            var glow = Color.Lerp(nc, Color.white, 0.45f);
            core = VoxelFactory.Pivot(transform, Vector3.zero, "note");
            // Bitmap for the note sprite, 9 rows by 5 columns. Each 'X' becomes one cube.
            string[] rows = {".XX..", ".XXX.", ".X.XX", ".X..X", ".X...", ".X...", "XX...", "XXX..", "XX..."};
            // One cell measures s/5, so the 5 columns span the working scale.
            float u = s / 5f;
            for (int r = 0; r < rows.Length; r++)
                for (int x = 0; x < rows[r].Length; x++)
                    if (rows[r][x] == 'X')
                        VoxelFactory.Cube(core, new Vector3((x - 2) * u, (4 - r) * u, 0), new Vector3(u, u, u * 1.2f),
                                          (x + r) % 3 == 0 ? glow : nc, true, false, false, "v");
            Cards((addSoft, new Color(nc.r, nc.g, nc.b, 0.55f), s * 3.4f),
                  (addSoft, new Color(1, 1, 1, 0.6f), s * 1.2f));
            Trail(0.3f, s * 0.9f, Grad((new Color(glow.r, glow.g, glow.b, .85f), 0), (new Color(nc.r, nc.g, nc.b, .55f), .4f), (new Color(nc.r, nc.g, nc.b, 0), 1)));
            ps = Particles(addSpark, 34, 0.55f, new Vector2(s * 0.12f, s * 0.28f),
                           Grad((new Color(1, 1, 1, 1), 0), (new Color(nc.r, nc.g, nc.b, .85f), .5f), (new Color(nc.r, nc.g, nc.b, 0), 1)), -0.15f, 1f, s * 0.5f, true);
        }

        // --- Рунический камень ---
        static readonly string[][] Glyphs = {
            new[] {"X...X", ".X.X.", "..X..", ".X.X.", "X...X"},
            new[] {"XXXXX", "X...X", "X.X.X", "X...X", "XXXXX"},
            new[] {"..X..", ".XXX.", "X.X.X", "..X..", ".X.X."},
            new[] {"X.X.X", ".XXX.", "XX.XX", ".XXX.", "X.X.X"},
            new[] {"XXX..", "..X..", "..XXX", "..X..", "XXX.."},
            new[] {".XXX.", "X...X", "..XX.", ".X...", "XXXXX"},
            new[] {"X..XX", "X.X..", "XX...", "X.X..", "X..XX"},
            new[] {"..X..", "X.X.X", "XXXXX", "X.X.X", "..X.."}
        };

        void BuildGlyph()
        {
            // Glyph stones are at least 0.22 in size and then enlarged by 35%.
            float s = Mathf.Max(0.22f, size) * 1.35f;
            var c = col;
            var hot = Color.Lerp(c, Color.white, 0.5f);
            var dark = Color.Lerp(c, new Color(0.25f, 0.05f, 0.45f), 0.35f);
            core = VoxelFactory.Pivot(transform, Vector3.zero, "glyph");
            // The int overload of Random.Range excludes its upper bound, so this picks one of the
            // 8 patterns, index 0 to 7.
            var g = Glyphs[UnityEngine.Random.Range(0, Glyphs.Length)];
            float u = s / 5f;
            for (int r = 0; r < 5; r++)
                for (int x = 0; x < 5; x++)
                    if (g[r][x] == 'X')
                        VoxelFactory.Cube(core, new Vector3((x - 2) * u, (2 - r) * u, 0), new Vector3(u * 0.92f, u * 0.92f, u * 0.5f),
                                          (x + r) % 3 == 0 ? hot : (x * r) % 2 == 0 ? c : dark, true, false, false, "v");
            // ореол
            for (int i = 0; i < 12; i++)
            {
                // Twelve halo dots are spaced 30° apart on a circle of radius 0.78s in the glyph's
                // XY plane.
                float a = i / 12f * Mathf.PI * 2f;
                VoxelFactory.Cube(core, new Vector3(Mathf.Cos(a), Mathf.Sin(a), 0) * s * 0.78f,
                                  new Vector3(u * 0.35f, u * 0.35f, u * 0.3f), hot, true, false, false, "v");
            }
            Cards((addSoft, new Color(c.r, c.g, c.b, 0.5f), s * 3f),
                  (addSoft, new Color(1, 0.9f, 1f, 0.45f), s * 1.1f));
            Trail(0.26f, s * 0.7f, Grad((new Color(hot.r, hot.g, hot.b, .8f), 0), (new Color(c.r, c.g, c.b, .5f), .4f), (new Color(dark.r, dark.g, dark.b, 0), 1)));
            ps = Particles(addSpark, 30, 0.5f, new Vector2(s * 0.08f, s * 0.2f),
                           Grad((new Color(1, .9f, 1f, 1), 0), (new Color(c.r, c.g, c.b, .8f), .5f), (new Color(c.r, c.g, c.b, 0), 1)), -0.1f, 1.2f, s * 0.5f, true);
        }

        // --- Чакрам ---
        void BuildChakram()
        {
            // Chakrams are at least 0.3 in size and then enlarged by 40%.
            float s = Mathf.Max(0.3f, size) * 1.4f;
            var c = col;
            core = VoxelFactory.Pivot(transform, Vector3.zero, "ring");
            int n = 12;
            for (int i = 0; i < n; i++)
            {
                // Segments are placed every 30° around a ring in the XZ plane with radius 0.5s.
                // That flat plane matches the spin about the Y axis in Tick.
                float a = i * Mathf.PI * 2f / n;
                var v = VoxelFactory.Cube(core, new Vector3(Mathf.Cos(a), 0, Mathf.Sin(a)) * s * 0.5f,
                                          new Vector3(s * 0.28f, s * 0.07f, s * 0.12f),
                                          i % 2 == 0 ? Color.Lerp(c, Color.white, 0.5f) : c, true, false, false, "v");
                // Turns each segment so its long x side follows the ring instead of pointing at
                // the centre.
                v.transform.localRotation = Quaternion.Euler(0, -a * Mathf.Rad2Deg + 90, 0);
                // A stud is added on every third segment, i = 0, 3, 6 and 9, giving four studs at
                // radius 0.66s.
                if (i % 3 == 0)
                    VoxelFactory.Cube(core, new Vector3(Mathf.Cos(a), 0, Mathf.Sin(a)) * s * 0.66f,
                                      new Vector3(s * 0.1f, s * 0.05f, s * 0.1f), Color.white, true, false, false, "v")
                        .transform.localRotation = Quaternion.Euler(0, 45 - a * Mathf.Rad2Deg, 0);
            }
            Cards((addSoft, new Color(c.r, c.g, c.b, 0.45f), s * 2.6f));
            Trail(0.18f, s * 0.9f, Grad((new Color(1, 1, 1, .7f), 0), (new Color(c.r, c.g, c.b, .5f), .4f), (new Color(c.r, c.g, c.b, 0), 1)));
            ps = Particles(addSpark, 40, 0.35f, new Vector2(s * 0.08f, s * 0.18f),
                           Grad((new Color(1, 1, 1, 1), 0), (new Color(c.r, c.g, c.b, 0), 1)), 0.3f, 2.5f, s * 0.5f, true);
        }

        // --- Карты Аркана ---
        void BuildCard()
        {
            // Cards are at least 0.2 in size and then enlarged by 60%. The face, the inset and the
            // central diamond are stacked at small negative z offsets.
            float s = Mathf.Max(0.2f, size) * 1.6f;
            var c = col;
            core = VoxelFactory.Pivot(transform, Vector3.zero, "card");
            VoxelFactory.Cube(core, Vector3.zero, new Vector3(s * 0.62f, s * 0.95f, s * 0.04f), VoxelFactory.Hex("e8b84a"), true, false, false, "v");
            VoxelFactory.Cube(core, new Vector3(0, 0, -s * 0.01f), new Vector3(s * 0.52f, s * 0.85f, s * 0.05f), VoxelFactory.Hex("3a1a5a"), true, false, false, "v");
            // The small centre square is rolled 45° so it shows as a diamond in the tint colour.
            VoxelFactory.Cube(core, new Vector3(0, 0, -s * 0.02f), new Vector3(s * 0.2f, s * 0.2f, s * 0.06f), c, true, false, false, "v").transform.localRotation = Quaternion.Euler(0, 0, 45);
            Cards((addSoft, new Color(c.r, c.g, c.b, 0.5f), s * 2.4f));
            Trail(0.22f, s * 0.6f, Grad((new Color(1, .95f, .8f, .8f), 0), (new Color(c.r, c.g, c.b, .5f), .4f), (new Color(c.r, c.g, c.b, 0), 1)));
            ps = Particles(addSpark, 30, 0.45f, new Vector2(s * 0.08f, s * 0.2f),
                           Grad((new Color(1, .95f, .7f, 1), 0), (new Color(c.r, c.g, c.b, 0), 1)), 0f, 1f, s * 0.4f, true);
        }

        /// <summary>Бесхозный эффект без снаряда — например трейл Кроли.</summary>
        public static ProjectileLook Standalone(ProjStyle st, Vector3 pos, Color c, float size)
        {
            // In batch mode no effect is built and null is returned, so callers must handle a null
            // result.
            if (Application.isBatchMode) return null;
            var go = new GameObject("projFx");
            go.transform.position = pos;
            // bright is false here, so Fire and Ice get their lower light intensity and orbs get
            // no light at all.
            return Build(go, st, c, size, false);
        }

        // ---- вызывается сервером на клиентах ----

        /// <summary>Поставить на место и обновить скорость (для трейла).</summary>
        public void Move(Vector3 pos)
        {
            // Velocity is estimated from the jump since the last position. Moving 0.5 units in a
            // 0.02 s frame gives 25 units/s. The floor on deltaTime avoids dividing by zero on a
            // zero-length frame. The old position must be read before the assignment below.
            var vel = (pos - transform.position) / Mathf.Max(Time.deltaTime, 0.0001f);
            transform.position = pos;
            Tick(vel);
        }

        /// <summary>Цель попадания/конца жизни — потом удалиться сам.</summary>
        public void End() => UnityEngine.Object.Destroy(gameObject, Fade());

        /// <summary>
        /// Per-frame animation. Nothing in this class calls it except Move, so the cards and core
        /// stay still unless one of the two is called each frame. vel is used only to aim arrows
        /// and bullets.
        /// </summary>
        public void Tick(Vector3 vel)
        {
            float t = Time.time + seed;
            // Prefers the camera of CameraRig and falls back to Camera.main. With neither, the
            // cards and the camera-facing cores are left as they are.
            var cam = CameraRig.I != null ? CameraRig.I.cam : Camera.main;
            // лицом к игроку
            if (cards != null && cam != null)
                for (int i = 0; i < cards.Length; i++)
                {
                    var c = cards[i];
                    if (c == null) continue;
                    // Faces the camera and then rolls the card about its view axis. Even-indexed
                    // cards turn at +90°/s and odd ones at −140°/s, so stacked cards
                    // counter-rotate.
                    c.rotation = Quaternion.LookRotation(c.position - cam.transform.position, cam.transform.up)
                                 * Quaternion.Euler(0, 0, t * (i % 2 == 0 ? 90f : -140f) % 360f);
                    // Fire cards pulse with two fast sines, up to ±20% in total, for a flicker.
                    // Other styles breathe by ±5% at a slower rate.
                    float pulse = style == ProjStyle.Fire
                        ? 1f + 0.12f * Mathf.Sin(t * 31f + i * 2) + 0.08f * Mathf.Sin(t * 53 + i)
                        : 1f + 0.05f * Mathf.Sin(t * 12 + i);
                    c.localScale = Vector3.one * cardBase[i] * pulse;
                }
            if (core != null)
            {
                if (style == ProjStyle.Glyph && cam != null)
                    core.rotation = Quaternion.LookRotation(core.position - cam.transform.position, Vector3.up)
                                    * Quaternion.Euler(0, 0, t * 70 + seed * 10);
                else if (style == ProjStyle.Note && cam != null)
                    // лицом к камере + лёгкое покачивание
                    core.rotation = Quaternion.LookRotation(core.position - cam.transform.position, Vector3.up)
                                    * Quaternion.Euler(0, 0, Mathf.Sin(t * 9) * 18f);
                else if (style == ProjStyle.Chakram)
                    core.Rotate(Vector3.up, 1400 * Time.deltaTime, Space.Self);
                else if (style == ProjStyle.Card)
                    core.Rotate(Vector3.up, 720 * Time.deltaTime, Space.World);
                else if (style == ProjStyle.Arrow || style == ProjStyle.Bullet)
                {
                    // Below a speed of 0.1 the last heading is kept, because LookRotation of a
                    // zero vector is not a usable direction. The added roll spins the model once
                    // per second about its flight axis.
                    if (vel.sqrMagnitude > 0.01f)
                        core.rotation = Quaternion.LookRotation(vel.normalized) * Quaternion.Euler(0, 0, t * 360);
                }
                else
                    core.Rotate(new Vector3(1f, 0.7f, 0.3f), (style == ProjStyle.Ice ? 260 : 480) * Time.deltaTime, Space.Self);
            }
            if (lt != null)
                lt.intensity = ltBase * (style == ProjStyle.Fire ? 0.85f + 0.25f * Mathf.PerlinNoise(t * 9, 0.3f) : 1f);
        }

        /// <summary>Выключить всё кроме эммиттеров (чтобы дожили следы) и вернуть, сколько им осталось жить.</summary>
        public float Fade()
        {
            // Returns how long the remaining emitters still need: the longest of the trail time
            // and any particle system's maximum start lifetime, plus 0.05 s. For fire this gives
            // max(0.32, 0.45, 0.7, 0.9) + 0.05 = 0.95 s.
            float life = 0;
            if (cards != null) foreach (var c in cards) if (c != null) c.gameObject.SetActive(false);
            if (core != null) core.gameObject.SetActive(false);
            // The light is removed at once and the counter lowered here. Setting lt to null keeps
            // OnDestroy from lowering the counter a second time.
            if (lt != null) { lt.enabled = false; UnityEngine.Object.Destroy(lt.gameObject); liveLights = Mathf.Max(0, liveLights - 1); lt = null; }
            // Stopping emission leaves the existing trail segments to fade out over trail.time.
            if (trail != null) { trail.emitting = false; life = Mathf.Max(life, trail.time); }
            // Searches the children, so the smoke system that was never stored in ps or ps2 also
            // stops emitting.
            foreach (var p in GetComponentsInChildren<ParticleSystem>())
            {
                var em = p.emission;
                em.enabled = false;
                life = Mathf.Max(life, p.main.startLifetime.constantMax);
            }
            // Clearing these makes any later Tick skip the hidden cards and core.
            cards = null; core = null;
            return life + 0.05f;
        }

        // --- Как эхо снаряда превращается в эффект попадания ---

        static int NearestNote(Color c)
        {
            // Picks the entry of ArcanaCardFx.NoteColors closest to c by summed absolute RGB
            // difference. The start value 99 is above any difference between colours in the 0 to 1
            // range. On a tie the earlier index wins, and an empty table returns 0.
            int best = 0;
            float bd = 99;
            for (int i = 0; i < ArcanaCardFx.NoteColors.Length; i++)
            {
                var n = ArcanaCardFx.NoteColors[i];
                float d = Mathf.Abs(n.r - c.r) + Mathf.Abs(n.g - c.g) + Mathf.Abs(n.b - c.b);
                if (d < bd) { bd = d; best = i; }
            }
            return best;
        }

        /// <summary>
        /// Static and independent of any ProjectileLook instance: it spawns a one-shot hit effect
        /// at a point. The size is floored at 0.2 and used to scatter the smoke motes. Sparks are
        /// given the reversed velocity. Orb, Shadow, Holy and any unlisted style fall to the
        /// default case.
        /// </summary>
        public static void Impact(ProjStyle st, Vector3 at, Vector3 vel, Color c, float size)
        {
            float s = Mathf.Max(0.2f, size);
            switch (st)
            {
                case ProjStyle.Fire:
                    Fx.Burst(at, new Color(1, .6f, .15f), 16, 8f, 0.16f, 0.4f, 2f, 0.6f);
                    Fx.Burst(at, new Color(1, .9f, .5f), 8, 5f, 0.12f, 0.3f, 1f, 0.6f);
                    Fx.Sparks(at, -vel, new Color(1, .75f, .3f), 10, 10f, 1f, 0.35f);
                    // Five smoke motes start at random points within the size radius and drift
                    // upward while they fade.
                    for (int i = 0; i < 5; i++)
                        Fx.Mote(at + UnityEngine.Random.insideUnitSphere * s, Vector3.up * UnityEngine.Random.Range(1f, 2.5f) + UnityEngine.Random.insideUnitSphere, new Color(.3f, .25f, .22f), new Color(.5f, .48f, .46f), s * 0.9f, 0.9f, -0.5f);
                    Fx.GlowAt(at, new Color(1f, .55f, .2f), 7f, 2f, 0.35f);
                    break;
                case ProjStyle.Ice:
                    Fx.Burst(at, new Color(.75f, .95f, 1f), 14, 7f, 0.13f, 0.45f, 9f, 0.6f);
                    Fx.Burst(at, Color.white, 8, 4f, 0.08f, 0.5f, 6f, 0.6f);
                    Fx.Sparks(at, -vel, new Color(.6f, .9f, 1f), 8, 9f, 1f, 0.3f);
                    Fx.GlowAt(at, new Color(.55f, .85f, 1f), 6f, 1.5f, 0.3f);
                    break;
                case ProjStyle.Arrow:
                case ProjStyle.Bullet:
                    Fx.Sparks(at, -vel, Color.Lerp(c, Color.white, 0.4f), 8, 10f, 0.8f, 0.22f);
                    Fx.Burst(at, c, 5, 4f, 0.08f, 0.25f, 4f, 0.6f);
                    break;
                case ProjStyle.Cannon:
                    Fx.Burst(at, new Color(1, .6f, .2f), 12, 8f, 0.18f, 0.35f, 4f, 0.6f);
                    // The cannon gives six larger smoke motes, with more spread than fire, and no
                    // glow.
                    for (int i = 0; i < 6; i++)
                        Fx.Mote(at + UnityEngine.Random.insideUnitSphere * s, Vector3.up * UnityEngine.Random.Range(1f, 3f) + UnityEngine.Random.insideUnitSphere * 1.5f, new Color(.3f, .3f, .3f), new Color(.55f, .55f, .55f), s * 1.2f, 1f, -0.4f);
                    break;
                case ProjStyle.Note:
                {
                    // Matches the note colour to one of the note colours so the mini cards share
                    // its palette.
                    int n = NearestNote(c);
                    // Three mini note cards are stacked 0.25 apart starting 0.4 above the hit
                    // point, each with a random variant from 0 to 3 and a little horizontal
                    // jitter.
                    for (int i = 0; i < 3; i++)
                        Fx.ArcanaCard(at + new Vector3(UnityEngine.Random.Range(-.5f, .5f), 0.4f + i * 0.25f, UnityEngine.Random.Range(-.3f, .3f)), ArcanaCardFx.MiniNoteId(n, UnityEngine.Random.Range(0, 4)), 1.1f);
                    Fx.Burst(at, c, 10, 5f, 0.1f, 0.35f, 1f, 0.6f);
                    Fx.Sparks(at, -vel, Color.white, 6, 7f, 1f, 0.25f);
                    break;
                }
                case ProjStyle.Glyph:
                    Fx.Burst(at, Color.Lerp(c, Color.white, 0.35f), 10, 5f, 0.08f, 0.35f, 0.5f, 0.6f);
                    Fx.Sparks(at, -vel, new Color(.95f, .8f, 1f), 8, 9f, 1f, 0.25f);
                    Fx.GlowAt(at, c, 5f, 1.4f, 0.3f);
                    break;
                case ProjStyle.Chakram:
                case ProjStyle.Card:
                    Fx.Sparks(at, -vel, Color.Lerp(c, Color.white, 0.5f), 12, 12f, 1.2f, 0.25f);
                    Fx.Burst(at, c, 8, 5f, 0.1f, 0.3f, 2f, 0.6f);
                    break;
                case ProjStyle.Water:
                case ProjStyle.Poison:
                    // Water and poison use only bursts, with no sparks or glow. Both bursts pass a
                    // much larger value in the same argument slot than the other styles do.
                    Fx.Burst(at, Color.Lerp(c, Color.white, 0.4f), 14, 6f, 0.12f, 0.45f, 14f, 0.6f);
                    Fx.Burst(at, c, 8, 3f, 0.16f, 0.5f, 12f, 0.6f);
                    break;
                default:
                    // The default for orb-like styles is one burst in the projectile's own colour
                    // plus white sparks.
                    Fx.Burst(at, c, 12, 7f, 0.12f, 0.35f, 3f, 0.6f);
                    Fx.Sparks(at, -vel, Color.white, 8, 9f, 1f, 0.25f);
                    break;
            }
        }
    }
}
