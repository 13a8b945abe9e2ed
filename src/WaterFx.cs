/*
 * Builds and animates a water effect under one GameObject. Create makes the object and the shared
 * textures and materials, and chained builder calls add a ring-shaped surface mesh and several
 * particle systems as children. Surface registers the instance in a static list that SurfaceAt
 * scans to answer height queries. Jets records landing points that then drive mist puffs, ripple
 * sprites and extra local waves in Update and Animate. Each frame Update may skip all work for a
 * distant camera or when PerfLod.Step declines. Otherwise it rewrites vertex heights and colours
 * and ages the pooled ripples.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace SelvaNex
{
    /// <summary>
    /// Procedural water display: a ring-shaped surface mesh animated through vertex positions and
    /// colours, particle jets and spouts, splash mist at the jets' landing points, ambient motes
    /// and pooled ripple sprites. SurfaceAt lets other code ask for the water height at a point.
    /// </summary>
    public class WaterFx : MonoBehaviour
    {
        /// <summary>
        /// One pooled ring sprite. An age of -1 marks it idle; otherwise age counts up towards life
        /// seconds while the sprite grows towards size and fades.
        /// </summary>
        class Ripple
        {
            public Transform t;
            public SpriteRenderer sr;
            public float life;
            public float size;
            public float age = -1f;
        }

        /// <summary>
        /// Registry shared by every instance, filled by Surface. Entries leave through OnDestroy,
        /// or lazily in SurfaceAt when Unity reports the object destroyed.
        /// </summary>
        static readonly List<WaterFx> surfaces = new List<WaterFx>();

        /// <summary>
        /// Built once by EnsureAssets and shared by all instances. They are flagged
        /// HideAndDontSave, so they stay out of the hierarchy and are not saved with the scene.
        /// </summary>
        static Texture2D softTex;
        static Texture2D ringTex;
        static Sprite ringSprite;
        static Material alphaMat;
        static Material addMat;
        static Material ringMat;

        Mesh mesh;
        /// <summary>
        /// baseV keeps the rest positions and verts is the working copy Animate overwrites each
        /// frame. cols lines up with verts index for index.
        /// </summary>
        Vector3[] baseV, verts;
        Color32[] cols;
        /// <summary>
        /// Values run from inner/outer on the innermost ring to 1 at the rim.
        /// </summary>
        float[] radK;   // normalised radius per vertex
        Color deep;
        Color shallow;
        float outerR;
        float innerR;
        float surfaceY;
        bool hasSurface;
        MeshRenderer surfMr;

        float rippleTimer;
        float ambientR;
        /// <summary>
        /// Accumulator handed by reference to PerfLod.Step on each Update.
        /// </summary>
        float lodAcc;
        ParticleSystem mist;
        float mistTimer;

        readonly List<Ripple> ripples = new List<Ripple>();
        /// <summary>
        /// Local-space landing points, one per jet, appended on every Jets call.
        /// </summary>
        readonly List<Vector3> impacts = new List<Vector3>();
        /// <summary>
        /// Base interval between ripples in seconds; Ambient raises it to 0.9.
        /// </summary>
        float rippleEvery = 0.35f;

        public float waveSpeed = 1f;
        public float waveAmp = 1f;
        public Color rippleColor = new Color(0.85f, 0.97f, 1f, 1f);

        /// <summary>
        /// Scans newest registrations first, so the most recently added matching surface wins where
        /// rings overlap. The returned height is the flat rest level, without the animated waves. y
        /// stays 0 when nothing matches.
        /// </summary>
        public static bool SurfaceAt(float x, float z, out float y)
        {
            y = 0f;
            for (int i = surfaces.Count - 1; i >= 0; i--)
            {
                WaterFx w = surfaces[i];
                // Unity's overloaded equality makes destroyed components compare equal to null, so
                // they are pruned here.
                if (w == null)
                {
                    surfaces.RemoveAt(i);
                    continue;
                }
                if (!w.hasSurface || w.surfMr == null || !w.surfMr.enabled || !w.surfMr.gameObject.activeInHierarchy)
                    continue;

                Vector3 centre = w.transform.position;
                // Only the X scale is used for both radii, so the ring test assumes uniform
                // horizontal scale.
                float scale = w.transform.lossyScale.x;
                float dx = x - centre.x;
                float dz = z - centre.z;
                float distSq = dx * dx + dz * dz;
                float outer = w.outerR * scale;
                float inner = w.innerR * scale;
                // Example: outerR 5, innerR 1 at scale 2 gives an outer radius of 10 and an inner
                // of 2. A point 1.5 units from the centre has distSq 2.25 < 4, so it falls in the
                // hole and is skipped.
                if (distSq > outer * outer || distSq < inner * inner)
                    continue;

                // Transforming the local point applies the object's full position, rotation and
                // scale to the surface level.
                y = w.transform.TransformPoint(new Vector3(0f, w.surfaceY, 0f)).y;
                return true;
            }
            return false;
        }

        void OnDestroy()
        {
            surfaces.Remove(this);
        }

        static void EnsureAssets()
        {
            if (softTex != null) return;

            // Soft round falloff: alpha is 1 at the centre and 0 at the edge. At r = 0.5 it is
            // 0.5^1.6 ≈ 0.33.
            softTex = MakeTex(32, r => Mathf.Pow(Mathf.Clamp01(1f - r), 1.6f));
            // Thin ring peaking at r = 0.82 and fading to 0 at 0.70 and 0.94. The second factor
            // dims the outer flank: at r = 0.94 it is 0.76. At r = 0.88 the first factor is 0.5,
            // so alpha is 0.5.
            ringTex = MakeTex(64, r => Mathf.Clamp01(1f - Mathf.Abs(r - 0.82f) / 0.12f) * Mathf.Clamp01((1f - r) * 6f + 0.4f));
            // 64 pixels per unit makes the sprite one world unit across at scale 1.
            ringSprite = Sprite.Create(ringTex, new Rect(0f, 0f, 64f, 64f), new Vector2(0.5f, 0.5f), 64f);

            // Each loaded shader is used only if it exists and is supported; otherwise
            // Sprites/Default stands in. The queues 3010–3012 draw all three materials after the
            // surface at 3001.
            Shader alphaShader = Resources.Load<Shader>("RennemexAlphaParticle");
            Shader addShader = Resources.Load<Shader>("RennemexAdditive");
            Shader fallback = Shader.Find("Sprites/Default");

            alphaMat = new Material(alphaShader != null && alphaShader.isSupported ? alphaShader : fallback)
            {
                mainTexture = softTex, renderQueue = 3010, hideFlags = HideFlags.HideAndDontSave
            };
            addMat = new Material(addShader != null && addShader.isSupported ? addShader : fallback)
            {
                mainTexture = softTex, renderQueue = 3012, hideFlags = HideFlags.HideAndDontSave
            };
            ringMat = new Material(addShader != null && addShader.isSupported ? addShader : fallback)
            {
                mainTexture = ringTex, renderQueue = 3011, hideFlags = HideFlags.HideAndDontSave
            };
        }

        /// <summary>
        /// Creates an n×n white texture whose alpha depends only on the distance of each pixel
        /// centre from the texture centre. That distance is scaled so the edge midpoints sit at
        /// about 1 and the corners exceed 1.
        /// </summary>
        static Texture2D MakeTex(int n, Func<float, float> alphaAt)
        {
            var tex = new Texture2D(n, n, TextureFormat.RGBA32, false);
            tex.wrapMode = TextureWrapMode.Clamp;
            tex.filterMode = FilterMode.Bilinear;
            tex.hideFlags = HideFlags.HideAndDontSave;
            float half = n / 2f;
            for (int row = 0; row < n; row++)
            {
                for (int col = 0; col < n; col++)
                {
                    // For n = 32, half is 16, and column 0 maps to (0.5 − 16)/16 ≈ −0.97.
                    float u = (col + 0.5f - half) / half;
                    float v = (row + 0.5f - half) / half;
                    tex.SetPixel(col, row, new Color(1f, 1f, 1f, alphaAt(Mathf.Sqrt(u * u + v * v))));
                }
            }
            tex.Apply();
            return tex;
        }

        /// <summary>
        /// Ensures the shared assets exist, because the particle and ripple setup reads the static
        /// materials. Parenting keeps local values, then the world position is set explicitly.
        /// </summary>
        public static WaterFx Create(Transform parent, Vector3 worldCenter, string name = "Water")
        {
            EnsureAssets();
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.transform.position = worldCenter;
            return go.AddComponent<WaterFx>();
        }

        /// <summary>
        /// Records the ring geometry, registers for SurfaceAt and builds the mesh child. This must
        /// run before Update can animate, because verts and mesh are created here.
        /// </summary>
        public WaterFx Surface(float outer, float inner, Color deepC, Color shallowC, float y = 0f)
        {
            outerR = outer;
            innerR = inner;
            deep = deepC;
            shallow = shallowC;
            surfaceY = y;
            hasSurface = true;
            if (!surfaces.Contains(this)) surfaces.Add(this);

            // Example: outer 4, inner 1 gives round(6.67) = 7 rings and round(36) = 36 segments,
            // so (7 + 1) × 36 = 288 vertices.
            int rings = Mathf.Clamp(Mathf.RoundToInt((outer - inner) / 0.45f), 3, 14);
            int segs = Mathf.Clamp(Mathf.RoundToInt(outer * 9f), 24, 72);

            var vList = new List<Vector3>();
            var tris = new List<int>();
            var radList = new List<float>();
            var uv0 = new List<Vector2>();
            var uv1 = new List<Vector2>();
            var normals = new List<Vector3>();

            // Creates rings + 1 circles from the inner to the outer radius. An inner radius of 0
            // collapses the first circle onto the centre.
            for (int ring = 0; ring <= rings; ring++)
            {
                float rad = Mathf.Lerp(inner, outer, (float)ring / rings);
                for (int s = 0; s < segs; s++)
                {
                    float ang = (float)s / segs * Mathf.PI * 2f;
                    vList.Add(new Vector3(Mathf.Cos(ang) * rad, y, Mathf.Sin(ang) * rad));
                    radList.Add(rad / outer);
                    uv0.Add(new Vector2(Mathf.Cos(ang) * rad, rad));
                    uv1.Add(new Vector2(rad / outer, 0.35f));
                    normals.Add(Vector3.up);
                }
            }
            for (int ring = 0; ring < rings; ring++)
            {
                for (int s = 0; s < segs; s++)
                {
                    // The vertex for ring r, segment s sits at index r*segs + s. The modulo wraps
                    // the last segment back to the first, and i2/i3 are the same angles one ring
                    // outward.
                    int i0 = ring * segs + s;
                    int i1 = ring * segs + (s + 1) % segs;
                    int i2 = i0 + segs;
                    int i3 = i1 + segs;
                    tris.Add(i0); tris.Add(i2); tris.Add(i1);
                    tris.Add(i1); tris.Add(i2); tris.Add(i3);
                }
            }

            // ToArray yields two separate arrays, so animating verts never disturbs the rest
            // positions.
            baseV = vList.ToArray();
            verts = vList.ToArray();
            radK = radList.ToArray();
            // Colours start as transparent black until Animate fills them.
            cols = new Color32[verts.Length];

            mesh = new Mesh { name = "WaterSurface" };
            mesh.vertices = verts;
            mesh.triangles = tris.ToArray();
            mesh.colors32 = cols;
            mesh.SetUVs(0, uv0);
            mesh.SetUVs(1, uv1);
            mesh.SetNormals(normals);
            mesh.RecalculateBounds();
            // Replaces the computed bounds with a fixed box 2 units tall, so vertex heights moved
            // by Animate stay inside it for culling.
            mesh.bounds = new Bounds(new Vector3(0f, y, 0f), new Vector3(outer * 2f, 2f, outer * 2f));

            var go = new GameObject("Surface");
            go.transform.SetParent(transform, false);
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            var mr = go.AddComponent<MeshRenderer>();
            Shader shader = Shader.Find("Sprites/Default");
            // Queue 3001 draws the surface before the particle and ripple materials.
            mr.sharedMaterial = new Material(shader) { renderQueue = 3001 };
            mr.shadowCastingMode = ShadowCastingMode.Off;
            mr.receiveShadows = false;
            surfMr = mr;

            // Fills heights and colours immediately, so the mesh is visible before the first
            // Update.
            Animate(0f, true);
            return this;
        }

        /// <summary>
        /// Scales Animate's time by speed and its height offsets by amp.
        /// </summary>
        public WaterFx Heavy(float speed, float amp)
        {
            waveSpeed = speed;
            waveAmp = amp;
            return this;
        }

        /// <summary>
        /// Takes effect only after Surface has created the renderer; a null material is ignored.
        /// </summary>
        public WaterFx SurfaceMaterial(Material m)
        {
            if (surfMr != null && m != null) surfMr.sharedMaterial = m;
            return this;
        }

        /// <summary>
        /// Emits count evenly spaced jets from a flat circle of radius r at height y. BurstSpread
        /// with arcSpread 1/count snaps the emission angles to count fixed positions. Each particle
        /// moves outward at about outSpeed, rises at upSpeed and falls under full gravity.
        /// </summary>
        public WaterFx Jets(int count, float r, float y, float outSpeed, float upSpeed, float landY, Color c, float width = 0.16f)
        {
            ParticleSystem ps = MakePs("Jets", alphaMat, 900);
            var main = ps.main;
            main.startLifetime = 2.2f;
            main.startSpeed = 0f;
            main.startSize = new ParticleSystem.MinMaxCurve(width * 0.85f, width * 1.15f);
            main.gravityModifier = 1f;
            main.startColor = new Color(c.r, c.g, c.b, 0.55f);

            var emission = ps.emission;
            // 38 particles per second per jet.
            emission.rateOverTime = count * 38f;

            var shape = ps.shape;
            shape.enabled = true;
            shape.shapeType = ParticleSystemShapeType.Circle;
            shape.radius = r;
            shape.radiusThickness = 0f;
            // Rotating −90° about X lays the emission circle in the XZ plane.
            shape.rotation = new Vector3(-90f, 0f, 0f);
            shape.arcMode = ParticleSystemShapeMultiModeValue.BurstSpread;
            shape.arcSpread = 1f / count;
            shape.position = new Vector3(0f, y, 0f);
            shape.randomDirectionAmount = 0f;

            var vel = ps.velocityOverLifetime;
            vel.enabled = true;
            vel.space = ParticleSystemSimulationSpace.Local;
            vel.radial = new ParticleSystem.MinMaxCurve(outSpeed * 0.96f, outSpeed * 1.04f);
            vel.x = new ParticleSystem.MinMaxCurve(0f);
            vel.z = new ParticleSystem.MinMaxCurve(0f);
            vel.y = new ParticleSystem.MinMaxCurve(upSpeed);

            var col = ps.colorOverLifetime;
            col.enabled = true;
            var grad = new Gradient();
            grad.SetKeys(
                new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(c, 1f) },
                new[] { new GradientAlphaKey(0.75f, 0f), new GradientAlphaKey(0.5f, 0.7f), new GradientAlphaKey(0.35f, 1f) });
            col.color = new ParticleSystem.MinMaxGradient(grad);

            var collision = ps.collision;
            collision.enabled = false;

            // Flight time until the arc falls from the nozzle height to the landing height.
            float gravity = 9.81f;
            float drop = y - landY;
            // Solves y + up·t − g·t²/2 = landY for the later root, with the drop floored at 0.05.
            // Example: up 2, drop 1 gives (2 + √(4 + 19.62))/9.81 ≈ 0.70 s. It assumes gravity of
            // 9.81, the default magnitude of Physics.gravity.
            float flight = (upSpeed + Mathf.Sqrt(upSpeed * upSpeed + 2f * gravity * Mathf.Max(0.05f, drop))) / gravity;
            // Replaces the 2.2 s set above, so particles vanish as they reach the landing height.
            main.startLifetime = flight;

            var psr = ps.GetComponent<ParticleSystemRenderer>();
            psr.renderMode = ParticleSystemRenderMode.Stretch;
            psr.velocityScale = 0.12f;
            psr.lengthScale = 2.2f;
            ps.Play();

            for (int i = 0; i < count; i++)
            {
                float ang = (float)i / count * Mathf.PI * 2f;
                // Horizontal reach is start radius plus radial speed times flight. For r 1,
                // outSpeed 1.5 and flight 0.70 it is about 2.05.
                float reach = r + outSpeed * flight;
                impacts.Add(new Vector3(Mathf.Cos(ang) * reach, landY, Mathf.Sin(ang) * reach));
            }
            // Creates a mist system that Update feeds at the impact points just recorded.
            Splashes(landY);
            return this;
        }

        /// <summary>
        /// A single upward cone fountain. It records no impacts, so it adds no ripples, mist or
        /// local waves.
        /// </summary>
        public WaterFx Spout(float y, float height, float spread, Color c, float landY)
        {
            ParticleSystem ps = MakePs("Spout", alphaMat, 400);
            var main = ps.main;
            // v = √(2g·h) makes the fastest particles peak at about height. For height 1.5, speed
            // ≈ 5.42; the 90–100% spread makes some fall short.
            float speed = Mathf.Sqrt(19.62f * height);
            main.startSpeed = new ParticleSystem.MinMaxCurve(speed * 0.9f, speed);
            // Same landing-time formula as Jets, with 19.62 standing for 2g.
            float flight = (speed + Mathf.Sqrt(speed * speed + 19.62f * Mathf.Max(0.05f, y - landY))) / 9.81f;
            main.startLifetime = flight;
            main.startSize = new ParticleSystem.MinMaxCurve(0.1f, 0.18f);
            main.gravityModifier = 1f;
            main.startColor = new Color(c.r, c.g, c.b, 0.55f);

            var emission = ps.emission;
            emission.rateOverTime = 90f;

            var shape = ps.shape;
            shape.enabled = true;
            shape.shapeType = ParticleSystemShapeType.Cone;
            shape.angle = spread;
            shape.radius = 0.06f;
            shape.rotation = new Vector3(-90f, 0f, 0f);
            shape.position = new Vector3(0f, y, 0f);

            var col = ps.colorOverLifetime;
            col.enabled = true;
            var grad = new Gradient();
            grad.SetKeys(
                new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(c, 1f) },
                new[] { new GradientAlphaKey(0.8f, 0f), new GradientAlphaKey(0.45f, 1f) });
            col.color = new ParticleSystem.MinMaxGradient(grad);

            var psr = ps.GetComponent<ParticleSystemRenderer>();
            psr.renderMode = ParticleSystemRenderMode.Stretch;
            psr.velocityScale = 0.1f;
            psr.lengthScale = 2f;
            ps.Play();
            return this;
        }

        /// <summary>
        /// Does nothing without impacts. Otherwise it builds a mist system with zero emission rate,
        /// so particles appear only through Update's Emit calls.
        /// </summary>
        void Splashes(float landY)
        {
            if (impacts.Count == 0) return;

            ParticleSystem ps = MakePs("Mist", alphaMat, 160);
            var main = ps.main;
            main.startLifetime = new ParticleSystem.MinMaxCurve(0.5f, 1.1f);
            main.startSpeed = new ParticleSystem.MinMaxCurve(0.4f, 1.3f);
            main.startSize = new ParticleSystem.MinMaxCurve(0.18f, 0.45f);
            main.gravityModifier = 0.35f;
            main.startColor = new Color(0.9f, 0.98f, 1f, 0.35f);

            var emission = ps.emission;
            emission.rateOverTime = 0f;

            var col = ps.colorOverLifetime;
            col.enabled = true;
            var grad = new Gradient();
            grad.SetKeys(
                new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) },
                new[] { new GradientAlphaKey(0.5f, 0f), new GradientAlphaKey(0f, 1f) });
            col.color = new ParticleSystem.MinMaxGradient(grad);

            var size = ps.sizeOverLifetime;
            size.enabled = true;
            // The size multiplier grows from 0.6 to 1.6 over each puff's life.
            size.size = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.Linear(0f, 0.6f, 1f, 1.6f));

            mist = ps;
        }

        /// <summary>
        /// Adds drifting additive motes and sets ambientR. Update uses ambientR for random ripples
        /// only when no jet impacts exist.
        /// </summary>
        public WaterFx Ambient(float radius, Color motes, int moteCount = 26)
        {
            ambientR = radius;
            rippleEvery = 0.9f;

            ParticleSystem ps = MakePs("Motes", addMat, moteCount);
            var main = ps.main;
            main.startLifetime = new ParticleSystem.MinMaxCurve(4f, 7f);
            main.startSpeed = 0f;
            main.startSize = new ParticleSystem.MinMaxCurve(0.12f, 0.28f);
            main.startColor = motes;

            var emission = ps.emission;
            // With an average lifetime of 5.5 s, a rate of moteCount/5 would keep about 1.1 ×
            // moteCount alive. maxParticles caps it at moteCount; for 26 that is 5.2 per second.
            emission.rateOverTime = moteCount / 5f;

            var shape = ps.shape;
            shape.enabled = true;
            shape.shapeType = ParticleSystemShapeType.Circle;
            shape.radius = radius;
            shape.rotation = new Vector3(-90f, 0f, 0f);
            // The height is measured from the object's origin, not from surfaceY.
            shape.position = new Vector3(0f, 0.3f, 0f);

            var vel = ps.velocityOverLifetime;
            vel.enabled = true;
            vel.space = ParticleSystemSimulationSpace.Local;
            vel.x = new ParticleSystem.MinMaxCurve(-0.15f, 0.15f);
            vel.y = new ParticleSystem.MinMaxCurve(0.05f, 0.25f);
            vel.z = new ParticleSystem.MinMaxCurve(-0.15f, 0.15f);

            var noise = ps.noise;
            noise.enabled = true;
            noise.strength = 0.35f;
            noise.frequency = 0.4f;
            noise.scrollSpeed = 0.3f;

            var col = ps.colorOverLifetime;
            col.enabled = true;
            var grad = new Gradient();
            grad.SetKeys(
                new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) },
                new[] { new GradientAlphaKey(0f, 0f), new GradientAlphaKey(1f, 0.2f), new GradientAlphaKey(0.7f, 0.7f), new GradientAlphaKey(0f, 1f) });
            col.color = new ParticleSystem.MinMaxGradient(grad);

            ps.Play();
            return this;
        }

        /// <summary>
        /// Creates a child particle system with shared defaults; the caller configures the modules
        /// and calls Play.
        /// </summary>
        ParticleSystem MakePs(string name, Material mat, int max)
        {
            var go = new GameObject(name);
            go.transform.SetParent(transform, false);
            var ps = go.AddComponent<ParticleSystem>();
            // Stopped and cleared first because Unity rejects duration changes on a playing
            // system.
            ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);

            var main = ps.main;
            main.loop = true;
            main.duration = 5f;
            main.playOnAwake = true;
            main.simulationSpace = ParticleSystemSimulationSpace.Local;
            main.maxParticles = max;
            // Hierarchy scaling lets the parent's scale resize the particles and shapes.
            main.scalingMode = ParticleSystemScalingMode.Hierarchy;

            var shape = ps.shape;
            shape.enabled = false;

            var psr = go.GetComponent<ParticleSystemRenderer>();
            psr.sharedMaterial = mat;
            psr.shadowCastingMode = ShadowCastingMode.Off;
            psr.receiveShadows = false;
            return ps;
        }

        /// <summary>
        /// Reuses the first idle ripple; otherwise it adds a new one until the pool holds 18, then
        /// returns null.
        /// </summary>
        Ripple GetRipple()
        {
            foreach (Ripple rp in ripples)
                if (rp.age < 0f) return rp;

            if (ripples.Count >= 18) return null;

            var go = new GameObject("Ripple");
            go.transform.SetParent(transform, false);
            // A 90° turn about X lays the sprite flat on the water.
            go.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
            var sr = go.AddComponent<SpriteRenderer>();
            sr.sprite = ringSprite;
            sr.sharedMaterial = ringMat;
            sr.shadowCastingMode = ShadowCastingMode.Off;
            var ripple = new Ripple { t = go.transform, sr = sr };
            ripples.Add(ripple);
            // Created inactive; SpawnRipple activates it.
            go.SetActive(false);
            return ripple;
        }

        /// <summary>
        /// Silently drops the ripple when the pool is exhausted. The 0.03 lift keeps the sprite
        /// just above the mesh's rest height.
        /// </summary>
        void SpawnRipple(Vector3 local, float size, float life)
        {
            Ripple rp = GetRipple();
            if (rp == null) return;
            rp.age = 0f;
            rp.life = life;
            rp.size = size;
            rp.t.localPosition = local + Vector3.up * 0.03f;
            rp.t.gameObject.SetActive(true);
        }

        void Update()
        {
            Vector3 pos = transform.position;
            Vector3 cam;
            // Skips the whole frame when no camera position is available or the camera is over 130
            // units away (16900 = 130²).
            if (!PerfLod.CamPos(out cam) || (cam - pos).sqrMagnitude > 16900f) return;

            float dt;
            if (!PerfLod.Step(pos, GetEntityId().GetHashCode(), ref lodAcc, Time.deltaTime, out dt)) return;

            // Waves use absolute time, so their phase stays continuous across frames PerfLod
            // skips; timers and ripple ages use the dt it returns.
            float th = Time.time;
            if (hasSurface && (surfMr == null || surfMr.isVisible))
                Animate(th, false);

            rippleTimer -= dt;
            if (rippleTimer <= 0f)
            {
                // A random interval of 60–140% of the base: 0.35 gives 0.21–0.49 s.
                rippleTimer = rippleEvery * UnityEngine.Random.Range(0.6f, 1.4f);
                // Jet impacts take precedence; ambient ripples appear only on surfaces without
                // jets.
                if (impacts.Count > 0)
                {
                    SpawnRipple(impacts[UnityEngine.Random.Range(0, impacts.Count)], 1.1f, 1.1f);
                }
                else if (ambientR > 0f)
                {
                    // Kept within 85% of the ambient radius, at the surface's rest height.
                    Vector2 p = UnityEngine.Random.insideUnitCircle * ambientR * 0.85f;
                    SpawnRipple(new Vector3(p.x, surfaceY, p.y), UnityEngine.Random.Range(0.8f, 1.6f), 2.2f);
                }
            }

            if (mist != null && impacts.Count > 0)
            {
                mistTimer -= dt;
                if (mistTimer <= 0f)
                {
                    // One puff every 0.07 s, about 14 per second, shared across all impact points.
                    mistTimer = 0.07f;
                    var ep = new ParticleSystem.EmitParams
                    {
                        position = impacts[UnityEngine.Random.Range(0, impacts.Count)] + Vector3.up * 0.05f,
                        applyShapeToPosition = false
                    };
                    mist.Emit(ep, 1);
                }
            }

            foreach (Ripple rp in ripples)
            {
                if (rp.age < 0f) continue;
                rp.age += dt;
                float k = rp.age / rp.life;
                if (k >= 1f)
                {
                    // Returns the ripple to the pool.
                    rp.age = -1f;
                    rp.t.gameObject.SetActive(false);
                }
                else
                {
                    // Ease-out growth from 0.25 to size. Example: size 1.1, k 0.5 gives 1 − 0.25 =
                    // 0.75, so scale ≈ 0.89 and alpha (1 − 0.5) × 0.55 = 0.275.
                    float s = Mathf.Lerp(0.25f, rp.size, 1f - (1f - k) * (1f - k));
                    rp.t.localScale = Vector3.one * s;
                    rp.sr.color = new Color(rippleColor.r, rippleColor.g, rippleColor.b, (1f - k) * 0.55f);
                }
            }
        }

        /// <summary>
        /// Rebuilds every vertex from its rest position. Height combines a radial wave, a crossed
        /// sine pattern and a ripple bump around each impact. Colour blends from deep to shallow by
        /// radius, then lightens where a glint pattern or a positive height peaks. Cost grows with
        /// vertices times impacts.
        /// </summary>
        void Animate(float tReal, bool first)
        {
            float t = tReal * waveSpeed;
            for (int i = 0; i < verts.Length; i++)
            {
                Vector3 bv = baseV[i];
                float rk = radK[i];
                float h = Mathf.Sin(rk * outerR * 2.1f - t * 2.4f) * 0.025f
                        + Mathf.Sin(bv.x * 0.9f + t * 1.3f) * Mathf.Cos(bv.z * 0.8f - t * 1.1f) * 0.018f;

                foreach (Vector3 imp in impacts)
                {
                    float dx = bv.x - imp.x;
                    float dz = bv.z - imp.z;
                    float dSq = dx * dx + dz * dz;
                    // The bump reaches √2.2 ≈ 1.48 units and fades linearly in squared distance to
                    // zero at that edge.
                    if (dSq < 2.2f)
                        h += Mathf.Sin(Mathf.Sqrt(dSq) * 6f - t * 7f) * 0.03f * (1f - dSq / 2.2f);
                }
                h *= waveAmp;
                verts[i] = new Vector3(bv.x, bv.y + h, bv.z);

                // Since rk starts at inner/outer, the inner edge is fully deep only when the inner
                // radius is 0.
                Color c = Color.Lerp(deep, shallow, Mathf.SmoothStep(0f, 1f, rk));
                float glint = Mathf.Sin(bv.x * 1.7f + t * 0.9f) * Mathf.Sin(bv.z * 1.5f - t * 0.7f);
                // The sixth power keeps only the sharpest glint peaks; raised crests add 4 ×
                // height.
                glint = Mathf.Pow(Mathf.Max(0f, glint), 6f) * 0.55f + Mathf.Max(0f, h) * 4f;
                c = Color.Lerp(c, Color.white, Mathf.Clamp01(glint));
                // Alpha may exceed 1 here; the conversion to Color32 clamps each channel.
                c.a = Mathf.Lerp(deep.a, shallow.a, rk) + glint * 0.2f;
                cols[i] = c;
            }
            // Bounds are not recalculated; the fixed box from Surface is kept.
            mesh.vertices = verts;
            mesh.colors32 = cols;
        }
    }
}
