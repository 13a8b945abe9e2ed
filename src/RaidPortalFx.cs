using UnityEngine;
using UnityEngine.Rendering;

namespace SelvaNex
{
    /// <summary>
    /// One dungeon portal: swirl, rim and soft glow quads, a burst of drifting sparks in the viewer's colour,
    /// and, for portals that sit on the floor, an upward light beam turned toward the camera.
    /// The portal can also carry a second colour on its outer swirl layer and in the sparks.
    /// </summary>
    public class RaidPortalFx : MonoBehaviour
    {
        /// <summary>
        /// Only set when Build runs with floor true and a parent present; otherwise Update skips
        /// the beam turn.
        /// </summary>
        Transform front, back, rim, glow, beam;
        float rimBase, glowBase;
        float scale = 1f;
        bool floor;
        /// <summary>
        /// World-space distance from the main camera beyond which Update leaves every layer frozen;
        /// compared squared.
        /// </summary>
        public float activeDist = 160f;

        // ---- shared textures/meshes (process-wide, created once) ----------------------------------
        static Texture2D spiralTex, rimTex, softTex, beamTex;
        /// <summary>
        /// Shared template only: every layer and MakeQuad instantiate their own copy so vertex
        /// colours never leak between quads.
        /// </summary>
        static Mesh quad;

        // Alpha-encoded textures: the RGB stays white and the alpha channel carries the strength, so the
        // colour comes from the material / vertex colour and the edges fade out smoothly.
        static Texture2D Tex(int n, System.Func<float, float, float, float, float> f)
        {
            var t = new Texture2D(n, n, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear, hideFlags = HideFlags.HideAndDontSave };
            var px = new Color[n * n];
            for (int y = 0; y < n; y++) for (int x = 0; x < n; x++)
            {
                // Maps pixel centres to -1..1, so r is 0 at the middle and 1 at the edge
                // midpoints; corners reach about 1.41.
                float u = (x + 0.5f) / n * 2f - 1f, v = (y + 0.5f) / n * 2f - 1f;
                float r = Mathf.Sqrt(u * u + v * v), a = Mathf.Atan2(v, u);
                // White RGB, strength in A.
                px[y * n + x] = new Color(1f, 1f, 1f, Mathf.Clamp01(f(u, v, r, a)));
            }
            t.SetPixels(px); t.Apply(); return t;
        }
        static void Ensure()
        {
            // The spiral texture doubles as the "already built" flag, so all four textures and the
            // quad are made together on first use.
            if (spiralTex != null) return;
            // A spiral arm: radial distance plus k·angle, pinched by a radial profile so it thins out at the rim
            // and the core instead of smearing a circle around.
            spiralTex = Tex(128, (u, v, r, a) =>
            {
                if (r > 1f) return 0f;
                // Three arms (a·3) that twist with radius (r·9); squaring-ish power 2.2 sharpens
                // them from a sine into thin bands.
                float arms = Mathf.Pow(0.5f + 0.5f * Mathf.Sin(a * 3f + r * 9f), 2.2f);
                float vign = Mathf.Clamp01((1f - r) * 3f);
                float core = Mathf.Pow(Mathf.Clamp01(1f - r * 2.2f), 2f);
                // Clamp01(r·3) hides the arms inside r<1/3 where the core takes over; vign brings
                // everything to 0 at r=1.
                return (arms * 0.75f * Mathf.Clamp01(r * 3f) + core) * vign;
            });
            // The lit ring itself: a bright annulus around r≈0.9.
            rimTex = Tex(128, (u, v, r, a) =>
            {
                // Narrow band: reaches 0 at |r-0.9|=1/11≈0.09, so about r 0.81..0.99; hot widens
                // to ±0.25 at a quarter strength.
                float ring = Mathf.Pow(Mathf.Clamp01(1f - Mathf.Abs(r - 0.9f) * 11f), 1.6f);
                float hot = Mathf.Pow(Mathf.Clamp01(1f - Mathf.Abs(r - 0.9f) * 4f), 2f);
                return ring + hot * 0.25f;
            });
            // Soft radial glow behind the rest.
            softTex = Tex(64, (u, v, r, a) => Mathf.Pow(Mathf.Clamp01(1f - r), 2f));
            // Vertical column for the floor beam.
            beamTex = Tex(32, (u, v, r, a) =>
                Mathf.Pow(Mathf.Clamp01(1f - Mathf.Abs(u)), 2f) *
                Mathf.Clamp01((1f - (v + 1f) * 0.5f) * 1.2f));
            // A unit quad; each instance gets a copy with its own vertex colours.
            quad = new Mesh
            {
                name = "portalQuad",
                vertices = new[] { new Vector3(-0.5f, -0.5f, 0), new Vector3(0.5f, -0.5f, 0), new Vector3(0.5f, 0.5f, 0), new Vector3(-0.5f, 0.5f, 0) },
                uv = new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1), new Vector2(0, 1) },
                // Both windings, so the quad stays visible when a layer is seen from its mirrored side.
                triangles = new[] { 0, 2, 1, 0, 3, 2, 0, 1, 2, 0, 2, 3 }
            };
            // Bounds are needed for culling; the instantiated copies keep these same vertices.
            quad.RecalculateBounds();
        }
        public static Texture2D RimTexture { get { Ensure(); return rimTex; } }
        public static Texture2D SpiralTexture { get { Ensure(); return spiralTex; } }
        public static Texture2D SoftTexture { get { Ensure(); return softTex; } }

        /// <summary>A vertex-coloured quad under <paramref name="parent"/> using one of the shared
        /// alpha-encoded textures, so other builders can reuse the portal's look.</summary>
        public static Transform MakeQuad(Transform parent, string name, Texture2D tex, Color c, float size, bool additive, int queue)
        {
            Ensure();
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.transform.localScale = Vector3.one * size;
            // A per-quad mesh copy is what makes the colour per instance; the material colour is
            // set too and multiplies with it.
            var m = Object.Instantiate(quad);
            m.colors = new[] { c, c, c, c };
            go.AddComponent<MeshFilter>().sharedMesh = m;
            var mr = go.AddComponent<MeshRenderer>();
            // Additive quads try the resource shader and fall back to Sprites/Default when it is
            // absent; non-additive ones always use Sprites/Default.
            var sh = additive ? Resources.Load<Shader>("DrazzygAdditive") : null;
            if (sh == null) sh = Shader.Find("Sprites/Default");
            mr.sharedMaterial = new Material(sh) { mainTexture = tex, renderQueue = queue, color = c };
            mr.shadowCastingMode = ShadowCastingMode.Off; mr.receiveShadows = false;
            return go.transform;
        }

        Transform Layer(string name, Texture2D tex, Color c, float size, bool additive, int queue, float z)
        {
            var go = new GameObject(name);
            go.transform.SetParent(transform, false);
            go.transform.localPosition = new Vector3(0, 0, z);
            go.transform.localScale = Vector3.one * size;
            go.AddComponent<MeshFilter>().sharedMesh = quad;
            var mr = go.AddComponent<MeshRenderer>();
            var sh = additive ? Resources.Load<Shader>("DrazzygAdditive") : null;
            if (sh == null) sh = Shader.Find("Sprites/Default");
            var mat = new Material(sh) { mainTexture = tex, renderQueue = queue, color = c };
            mr.sharedMaterial = mat;
            mr.shadowCastingMode = ShadowCastingMode.Off; mr.receiveShadows = false;
            // Replaces the shared quad assigned above with a private copy, so setting colours does
            // not tint every other layer.
            var m = Object.Instantiate(quad);
            m.colors = new[] { c, c, c, c };
            go.GetComponent<MeshFilter>().sharedMesh = m;
            return go.transform;
        }

        /// <summary>Build the portal. <paramref name="soul"/> is the viewer's colour sample; <paramref name="second"/>
        /// is optional and, when present, tints the outer spiral layer so the two colours read as a gradient
        /// rather than one ball of paint.</summary>
        public void Build(Color soul, float scale = 1f, Color? second = null, bool floor = false)
        {
            Ensure();
            // Without a second colour the outer layer and late spark colour use this fixed hex
            // value.
            Color c2 = second ?? VoxelFactory.Hex("b46bff");
            this.scale = scale;
            this.floor = floor;
            // Base width of the portal in local units before per-layer multipliers; at scale 1 the
            // rim is 7.4·1.08≈7.99 wide.
            float size = 7.4f * scale;

            // Outer layer carries the second colour and spins the other way; the inner layer is the viewer's.
            back = Layer("Vortex2", spiralTex, new Color(c2.r, c2.g, c2.b, 0.45f), size * 1.02f,
                         false, 3000, 0.03f);
            // Render queues 3000..3005 fix the draw order back to front: outer swirl, inner swirl,
            // glow, rim, beam, sparks.
            front = Layer("Vortex", spiralTex, new Color(soul.r, soul.g, soul.b, 0.55f), size * 0.92f,
                          false, 3001, 0f);
            glow = Layer("Glow", softTex, new Color(Mathf.Lerp(soul.r, 1f, 0.5f), Mathf.Lerp(soul.g, 1f, 0.5f), Mathf.Lerp(soul.b, 1f, 0.5f), 0.6f),
                         size * 0.7f, true, 3002, -0.02f);
            rim = Layer("Rim", rimTex, new Color(Mathf.Lerp(soul.r, 1f, 0.35f), Mathf.Lerp(soul.g, 1f, 0.35f), Mathf.Lerp(soul.b, 1f, 0.35f), 0.85f),
                        size * 1.08f, true, 3003, -0.03f);
            // Stored because Update rewrites localScale every frame as a pulse around these bases.
            rimBase = size * 1.08f;
            glowBase = size * 0.7f;

            // The beam needs a parent to sit beside; a root portal gets no beam even when floor is
            // true.
            if (floor && transform.parent != null)
            {
                // Kept as a sibling, not a child, so the beam can be turned on its own.
                var beamGo = new GameObject("Beam").transform;
                beamGo.SetParent(transform.parent, false);
                beamGo.position = transform.position;
                // Beam height grows with the portal: at scale 1, 3.4 + 7.4·0.25 = 5.25 units.
                float h = 3.4f + size * 0.25f;
                var beamQuad = Layer("BeamQuad", beamTex, new Color(soul.r, soul.g, soul.b, 0.5f), 1f, true, 3004, 0f);
                beamQuad.SetParent(beamGo, false);
                // Lifts the quad by half its height so the beam's bottom edge sits at the portal
                // position.
                beamQuad.localPosition = new Vector3(0, h * 0.5f, 0f);
                beamQuad.localRotation = Quaternion.identity;
                beamQuad.localScale = new Vector3(size * 0.42f, h, 1f);
                this.beam = beamGo;
            }

            // ---- the sparks: many small motes drawn into the same swirl --------------------------------
            var sg = new GameObject("Sparks");
            sg.transform.SetParent(transform, false);
            var ps = sg.AddComponent<ParticleSystem>();
            // Stops and clears first so the settings below apply before any particle is emitted,
            // then Play restarts it.
            ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            var main = ps.main;
            main.loop = true; main.duration = 5f;
            main.startLifetime = new ParticleSystem.MinMaxCurve(1.2f, 2.4f);
            main.startSpeed = new ParticleSystem.MinMaxCurve(0.3f, 1.2f);
            // Size floor of 0.6 keeps sparks visible on small portals: at scale 0.3 they stay
            // 0.048..0.12.
            main.startSize = new ParticleSystem.MinMaxCurve(0.08f * Mathf.Max(0.6f, scale), 0.2f * Mathf.Max(0.6f, scale));
            main.simulationSpace = ParticleSystemSimulationSpace.Local;
            // 14 per second with at most 2.4 s life is about 34 alive, well under the cap of 60.
            main.maxParticles = 60;
            main.startColor = Color.white;
            var em = ps.emission; em.rateOverTime = 14f;
            var shape = ps.shape;
            shape.shapeType = ParticleSystemShapeType.Circle;       // a ring ~ the portal's rim
            // radiusThickness 0.4 spawns only in the outer 40 % of the circle, near the rim rather
            // than the centre.
            shape.radius = size * 0.45f; shape.radiusThickness = 0.4f;
            // Colour over life: white at birth, the soul colour, then the second colour, fading out at the end.
            var col = ps.colorOverLifetime; col.enabled = true;
            var grad = new Gradient();
            grad.SetKeys(
                new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(soul, 0.4f), new GradientColorKey(c2, 1f) },
                new[] { new GradientAlphaKey(0f, 0f), new GradientAlphaKey(0.9f, 0.2f), new GradientAlphaKey(0f, 1f) });
            col.color = new ParticleSystem.MinMaxGradient(grad);
            // Tangential swirl, so the motes orbit the ring instead of shooting out along their own velocity.
            var vel = ps.velocityOverLifetime; vel.enabled = true;
            vel.space = ParticleSystemSimulationSpace.Local;
            vel.orbitalZ = new ParticleSystem.MinMaxCurve(0.6f);
            vel.radial = new ParticleSystem.MinMaxCurve(-0.25f);    // a touch of inflow
            // The constant negative z pushes sparks out of the portal plane along local -Z.
            vel.x = new ParticleSystem.MinMaxCurve(0f); vel.y = new ParticleSystem.MinMaxCurve(0f); vel.z = new ParticleSystem.MinMaxCurve(-0.6f);
            var pr = sg.GetComponent<ParticleSystemRenderer>();
            var pm = Resources.Load<Shader>("DrazzygAdditive");
            pr.sharedMaterial = new Material(pm != null ? pm : Shader.Find("Sprites/Default")) { mainTexture = softTex, renderQueue = 3005 };
            pr.shadowCastingMode = ShadowCastingMode.Off; pr.receiveShadows = false;
            ps.Play();
        }

        void Update()
        {
            var cam = Camera.main;
            // With no main camera the effect keeps animating; the beam turn below is skipped
            // instead.
            if (cam != null && (cam.transform.position - transform.position).sqrMagnitude > activeDist * activeDist) return;
            // Absolute time, so an idle portal jumps straight to the current pose when it becomes
            // active again.
            float t = Time.time;
            if (front != null) front.localRotation = Quaternion.Euler(0, 0, -t * 55f);
            if (back != null) back.localRotation = Quaternion.Euler(0, 0, t * 32f);
            if (rim != null)
            {
                rim.localScale = Vector3.one * rimBase * (1f + 0.025f * Mathf.Sin(t * 2.4f));
                rim.localRotation = Quaternion.Euler(0, 0, t * 12f);
            }
            if (glow != null) glow.localScale = Vector3.one * glowBase * (1f + 0.08f * Mathf.Sin(t * 3.1f));
            // Keep the floor beam turned toward the camera.
            if (beam != null && cam != null)
            {
                var to = cam.transform.position - beam.position; to.y = 0;
                // Skipped when the camera is almost straight above the beam, where the flattened
                // direction is near zero and LookRotation would be undefined.
                if (to.sqrMagnitude > 0.01f) beam.rotation = Quaternion.LookRotation(-to.normalized, Vector3.up);
            }
        }
    }
}
