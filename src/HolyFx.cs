// HolyFx.cs - holy visual helpers, built procedurally with VoxelFactory.
//   Angel           - layered voxel guardian that hovers behind a fighter, flaps its wings
//                     and swings its bells. Timed life: it shrinks away on its own.
//   BuildHammer     - big voxel warhammer.
//   BuildDome       - segmented bell dome of bars that spins in place; it starts at
//                     near-zero scale for the caller to grow.
//   BuildAngelSword - big voxel greatsword with a spinning halo above the pommel.
using System.Collections;
using UnityEngine;

namespace SelvaNex
{
    internal static class HolyFx
    {
        // MaterialPropertyBlock ids for the URP Lit base colour and the legacy colour.
        private static readonly int BaseColorId = Shader.PropertyToID("_BaseColor");
        private static readonly int ColorId = Shader.PropertyToID("_Color");

        private static Transform Root(string name, Vector3 pos, Quaternion rot)
        {
            Transform t = new GameObject(name).transform;
            t.position = pos;
            t.rotation = rot;
            return t;
        }

        // The caster's horizontal facing as a rotation (forward = +Z of the result).
        private static Quaternion Facing(Fighter who)
        {
            // The y part is dropped so the angel and its facing stay upright. A facing that is
            // almost vertical or zero falls back to world forward, which avoids LookRotation on a
            // zero vector.
            Vector3 f = who.facing;
            f.y = 0f;
            return Quaternion.LookRotation(f.sqrMagnitude > 0.001f ? f.normalized : Vector3.forward);
        }

        // Re-paints an object's meshes with their own colours at the given alpha, through a
        // per-instance MaterialPropertyBlock.
        private static void Tint(Transform root, float alpha)
        {
            MaterialPropertyBlock pb = new MaterialPropertyBlock();
            MeshRenderer[] meshes = root.GetComponentsInChildren<MeshRenderer>();
            for (int i = 0; i < meshes.Length; i++)
            {
                // Each renderer's own shared colour is kept and only its alpha is changed. Writing
                // both ids lets URP Lit and legacy shaders pick up the colour, and the shared
                // material itself is not edited.
                Color c = meshes[i].sharedMaterial != null ? meshes[i].sharedMaterial.color : Color.white;
                c.a = alpha;
                // The existing block is read first so that other per-renderer properties set on it
                // survive the rewrite.
                meshes[i].GetPropertyBlock(pb);
                pb.SetColor(BaseColorId, c);
                pb.SetColor(ColorId, c);
                meshes[i].SetPropertyBlock(pb);
            }
        }

        // The guardian itself. Pivots: body (hover/shrink) -> halo, wing roots (flap),
        // bells (swing). It arrives with a squeeze, tolls with the Gong/Pluck clips and
        // drifts gold motes. The whole thing is cosmetic and self-timed.
        public static void Angel(Fighter who, float scale = 1f, float life = 1.2f, int bellCount = 3)
        {
            if (who == null) return;
            Quaternion rot = Facing(who);
            // The root starts 0.8 behind the fighter's facing; the routine keeps that offset each
            // frame and adds the rise.
            Transform root = Root("HolyAngel", who.transform.position - rot * Vector3.forward * 0.8f, rot);
            Transform body = VoxelFactory.Pivot(root, Vector3.zero, "Body");
            // The body starts nearly invisible so that the pop-in in the routine grows it from a
            // point.
            body.localScale = Vector3.one * 0.01f;

            Color gown = VoxelFactory.Hex("fff6dc");
            Color gownShade = VoxelFactory.Hex("fbe9b8");
            Color skin = VoxelFactory.Hex("fff1e0");
            Color gold = VoxelFactory.Hex("ffd34d");
            Color quill = Color.white;
            Color innerQuill = VoxelFactory.Hex("e8f0ff");

            // ---- Figure (robe, skirt, gold hem, face, head and hair) ----
            VoxelFactory.Cube(body, new Vector3(0f, 1.62f, 0f), new Vector3(0.34f, 0.62f, 0.24f), gown, true, false, true, "v");
            VoxelFactory.Cube(body, new Vector3(0f, 1.22f, 0f), new Vector3(0.46f, 0.30f, 0.32f), gownShade, true, false, true, "v");
            VoxelFactory.Cube(body, new Vector3(0f, 1.08f, 0f), new Vector3(0.36f, 0.08f, 0.26f), gold, true, false, true, "v");
            VoxelFactory.Cube(body, new Vector3(0f, 1.74f, 0.16f), new Vector3(0.16f, 0.18f, 0.10f), skin, true, false, true, "v");
            VoxelFactory.Cube(body, new Vector3(0f, 2.10f, 0f), new Vector3(0.26f, 0.26f, 0.26f), skin, true, false, true, "v");
            VoxelFactory.Cube(body, new Vector3(0f, 2.22f, -0.03f), new Vector3(0.28f, 0.08f, 0.26f), VoxelFactory.Hex("ffe7a0"), true, false, true, "v");

            // Halo: a ring of small cubes on its own pivot that never stops turning.
            Transform halo = VoxelFactory.Pivot(body, new Vector3(0f, 2.42f, 0f), "Halo");
            for (int h = 0; h < 10; h++)
            {
                float ang = h / 10f * Mathf.PI * 2f;
                VoxelFactory.Cube(halo, new Vector3(Mathf.Cos(ang) * 0.2f, 0f, Mathf.Sin(ang) * 0.2f),
                    Vector3.one * 0.06f, gold, true, false, true, "v");
            }
            halo.gameObject.AddComponent<Spinner>().speed = new Vector3(0f, 120f, 0f);

            // ---- Wings: quills fanning out (-1 = character's left) ----
            Transform[] wings = new Transform[2];
            for (int s = 0; s < 2; s++)
            {
                float side = (s == 0) ? -1f : 1f;
                Transform wing = VoxelFactory.Pivot(body, new Vector3(side * 0.14f, 1.86f, -0.14f), "Wing");
                for (int col = 0; col < 6; col++)
                {
                    // The quills get shorter outward, from 0.95 at col 0 to 0.40 at col 5.
                    float length = 0.95f - col * 0.11f;      // tapers outward
                    // The x position spaces quills 0.20 apart. The y term lifts each one by 0.11
                    // per col, curves it back down by col² · 0.014, and centres it by subtracting
                    // half its length. At col 0, y = 0.12 - 0.475 + 0.3 = -0.055.
                    Vector3 blockPos = new Vector3(
                        side * (0.16f + col * 0.20f),
                        0.12f + col * 0.11f - col * col * 0.014f - length * 0.5f + 0.3f,
                        0f);
                    VoxelFactory.Cube(wing, blockPos, new Vector3(0.19f, length, 0.05f),
                        col % 2 == 0 ? quill : innerQuill, true, false, true, "v");
                    // Covert row along the top of each quill.
                    VoxelFactory.Cube(wing, blockPos + new Vector3(0f, length * 0.5f, 0f),
                        new Vector3(0.2f, 0.06f, 0.06f), VoxelFactory.Hex("fff3c4"), true, false, true, "v");
                }
                wings[s] = wing;
            }

            // ---- Bells: hung just off the wing tips, swung by their own pivots ----
            bellCount = Mathf.Clamp(bellCount, 0, 3);
            Transform[] bells = new Transform[bellCount];
            Vector3[] hangs = { new Vector3(-1.35f, 2.75f, 0.3f), new Vector3(1.35f, 2.75f, 0.3f), new Vector3(0f, 3.1f, 0.35f) };
            for (int b = 0; b < bellCount; b++)
            {
                Transform bell = VoxelFactory.Pivot(body, hangs[b], "Bell");
                VoxelFactory.Cube(bell, new Vector3(0f, -0.04f, 0f), new Vector3(0.07f, 0.08f, 0.07f), gold, true, false, true, "v");
                VoxelFactory.Cube(bell, new Vector3(0f, -0.17f, 0f), new Vector3(0.18f, 0.18f, 0.18f), gold, true, false, true, "v");
                VoxelFactory.Cube(bell, new Vector3(0f, -0.29f, 0f), new Vector3(0.27f, 0.07f, 0.27f), VoxelFactory.Hex("ffe9a0"), true, false, true, "v");
                VoxelFactory.Cube(bell, new Vector3(0f, -0.36f, 0f), new Vector3(0.06f, 0.06f, 0.06f), VoxelFactory.Hex("b8862e"), true, false, true, "v");
                bells[b] = bell;
            }

            // Pale and semi-transparent; destroyed a second after its life as a fallback.
            Tint(root, 0.6f);
            // This has to come after life, or the fallback would cut off the shrink. The routine
            // checks root for null, so whichever Destroy runs first, the other finds nothing left
            // to do.
            Object.Destroy(root.gameObject, life + 1f);
            // The routine runs on the fighter, so it ends with the fighter. The delayed Destroy
            // above is what clears the angel in that case.
            who.StartCoroutine(AngelRoutine(who, root, body, wings, bells, scale, life));

            Sfx.Play(Snd.Gong, 0.4f, 2.3f, 0.02f);
            Sfx.Play(Snd.Pluck, 0.3f, 2.6f, 0.02f);
        }

        private static IEnumerator AngelRoutine(Fighter who, Transform root, Transform body, Transform[] wings,
                                                Transform[] bells, float scale, float life)
        {
            float t = 0f;
            bool rang = false;
            float glow = 0f;
            Color gold = new Color(1f, 0.86f, 0.4f);
            // The loop also ends early if the root is gone, which covers the fallback Destroy and
            // any outside teardown.
            while (t < life && root != null)
            {
                t += Time.deltaTime;
                float k = Mathf.Clamp01(t / life);
                // pop eases out over the first 18% of the life: k = 0.09 gives 1 - 0.5^3 = 0.875,
                // and from k = 0.18 on it holds at 1.
                float pop = 1f - Mathf.Pow(1f - Mathf.Clamp01(k / 0.18f), 3f);       // quick squeeze in
                // shrink runs from 1 at k = 0.65 down to 0 at k = 1, but the Lerp below keeps the
                // body at 60% of scale at the end rather than letting it vanish.
                float shrink = k > 0.65f ? 1f - (k - 0.65f) / 0.35f : 1f;            // ...then away
                // The 0.01 floor keeps the scale from reaching zero while pop starts at 0 on the
                // first frame, and also when a caller passes scale as 0 or below.
                body.localScale = Vector3.one * Mathf.Max(0.01f, scale * pop * Mathf.Lerp(0.6f, 1f, shrink));

                // If the fighter is destroyed mid-life, the angel stays where it last was and
                // keeps animating until its time runs out.
                if (who != null)
                {
                    Quaternion faceRot = Facing(who);
                    // 1 - exp(-dt * 10) turns the turn rate into a per-frame blend that does not
                    // depend on frame rate: at 60 fps it covers about 15% of the remaining angle
                    // each frame.
                    root.rotation = Quaternion.Slerp(root.rotation, faceRot, 1f - Mathf.Exp(-Time.deltaTime * 10f));
                    // The root is placed from the smoothed rotation, not from faceRot, so it
                    // swings round behind the fighter at the same pace as it turns. It also climbs
                    // from 0.35 to 1.05 times scale above the fighter over the life.
                    root.position = who.transform.position - root.rotation * Vector3.forward * 0.8f
                                    + Vector3.up * ((0.35f + 0.7f * k) * scale);
                }

                // Wings flap (mirrored) at a fixed half-spread.
                float flap = Mathf.Sin(t * 7f) * 14f;
                if (wings[0] != null) wings[0].localRotation = Quaternion.Euler(0f, -22f, -flap);
                if (wings[1] != null) wings[1].localRotation = Quaternion.Euler(0f, 22f, flap);

                // Bells rock on two axes; the side-to-side swing dies down over the life.
                for (int i = 0; i < bells.Length; i++)
                {
                    if (bells[i] == null) continue;
                    // Each bell gets its own phase offset so they don't swing in step. The z swing
                    // fades to 40% of its size by the end of the life, since fade = 1 - 0.6k.
                    float phase = t * 9f + i * 1.3f;
                    float swing = Mathf.Sin(phase) * 10f;
                    float fade = Mathf.Clamp01(1f - k * 0.6f);
                    bells[i].localRotation = Quaternion.Euler(
                        swing,
                        0f,
                        Mathf.Sin(t * 12f + i * 2.1f) * 28f * fade);
                }

                // Slow, holy drift from the gown.
                glow -= Time.deltaTime;
                if (glow <= 0f)
                {
                    // A mote is spawned about every 0.09 s; on a frame longer than that, only one
                    // is spawned.
                    glow = 0.09f;
                    // The motes are made under a local net scope, so each client spawns its own
                    // purely cosmetic particles.
                    using (NetSync.Scope s = NetSync.Local())
                        Fx.Mote(root.position + Vector3.up * (1.8f * scale) + Random.insideUnitSphere * 0.9f * scale,
                            Vector3.up * 0.6f, Color.white, gold, 0.06f * scale, 0.6f, 0f);
                }

                // A second, higher toll once it has settled in.
                if (!rang && k > 0.35f)
                {
                    rang = true;
                    Sfx.Play(Snd.Gong, 0.3f, 2.8f, 0.02f);
                }
                yield return null;
            }
            // This is the normal end of the angel. The delayed Destroy in Angel only matters if
            // the coroutine stops early, for instance when the fighter's object is disabled or
            // destroyed.
            if (root != null) Object.Destroy(root.gameObject);
        }

        // Huge warhammer: gold head with a pale gold band and white end caps, a white boss
        // on each striking face, a long pale haft with two gold bands and a gold pommel.
        public static Transform BuildHammer(Vector3 pos, Quaternion rot)
        {
            Transform root = Root("HolyHammer", pos, rot);
            Color gold = VoxelFactory.Hex("ffd34d");
            Color goldLight = VoxelFactory.Hex("fff1a8");
            Color white = VoxelFactory.Hex("fff8e0");

            // Head: gold box with a pale band round the middle and white end caps.
            VoxelFactory.Cube(root, new Vector3(0f, 0.45f, 0f), new Vector3(1.5f, 0.8f, 0.8f), gold, true, false, true, "v");
            VoxelFactory.Cube(root, new Vector3(0f, 0.45f, 0f), new Vector3(0.42f, 0.88f, 0.88f), goldLight, true, false, true, "v");
            foreach (float s in new[] { -1f, 1f })
                VoxelFactory.Cube(root, new Vector3(s * 0.8f, 0.45f, 0f), new Vector3(0.12f, 0.95f, 0.95f), white, true, false, true, "v");
            // White bosses on the front and back faces.
            VoxelFactory.Cube(root, new Vector3(0f, 0.45f, 0.45f), new Vector3(0.24f, 0.24f, 0.05f), Color.white, true, false, true, "v");
            VoxelFactory.Cube(root, new Vector3(0f, 0.45f, -0.45f), new Vector3(0.24f, 0.24f, 0.05f), Color.white, true, false, true, "v");

            // Haft: long pale shaft, two gold bands, and a gold pommel with a white core.
            VoxelFactory.Cube(root, new Vector3(0f, 1.8f, 0f), new Vector3(0.18f, 1.9f, 0.18f), VoxelFactory.Hex("f2ece0"), true, false, true, "v");
            VoxelFactory.Cube(root, new Vector3(0f, 2.25f, 0f), new Vector3(0.23f, 0.10f, 0.23f), gold, true, false, true, "v");
            VoxelFactory.Cube(root, new Vector3(0f, 2.5f, 0f), new Vector3(0.23f, 0.10f, 0.23f), gold, true, false, true, "v");
            VoxelFactory.Cube(root, new Vector3(0f, 2.85f, 0f), new Vector3(0.3f, 0.3f, 0.3f), gold, true, false, true, "v");
            VoxelFactory.Cube(root, new Vector3(0f, 2.85f, 0f), new Vector3(0.12f, 0.36f, 0.12f), Color.white, true, false, true, "v");
            return root;
        }

        // Dome of bars: horizontal rings from the equator up toward the top, plus eight
        // meridian columns, on a spinning pivot. Starts at near-zero scale.
        public static Transform BuildDome(Vector3 center, float radius, Color c)
        {
            Transform root = Root("ShieldDome", center, Quaternion.identity);
            Transform spin = VoxelFactory.Pivot(root, Vector3.zero, "Spin");
            Color trim = Color.Lerp(c, Color.white, 0.45f);
            // Ring elevations in degrees: equator first (white), then bands up toward the top.
            float[] degs = { 0f, 22f, 44f, 64f, 80f };
            for (int d = 0; d < degs.Length; d++)
            {
                float phi = degs[d] * Mathf.Deg2Rad;
                float ringRadius = Mathf.Cos(phi) * radius;             // ring radius
                float y = Mathf.Sin(phi) * radius;                      // ring height
                // Each ring gets about 5 bars per unit of radius, with at least 8. For radius 3,
                // the equator has 15 bars and the 80° ring, at radius 0.52, falls back to 8.
                int bars = Mathf.Max(8, Mathf.RoundToInt(ringRadius * 5f));
                for (int i = 0; i < bars; i++)
                {
                    float ang = (i / (float)bars) * Mathf.PI * 2f;
                    Vector3 pos = new Vector3(Mathf.Cos(ang) * ringRadius, y, Mathf.Sin(ang) * ringRadius);
                    Color bar = (d == 0) ? Color.white : trim;
                    VoxelFactory.Cube(spin, pos, new Vector3(0.22f, 0.07f, 0.22f), bar, true, false, true, "v");
                }
            }
            // Meridians: short upright bars climbing from the equator toward the top.
            for (int m = 0; m < 8; m++)
            {
                float ang = (m / 8f) * Mathf.PI * 2f;
                // Steps run from 1 to 8 of 9, so the meridians skip both the equator ring and the
                // top, where the cap sits.
                for (int step = 1; step < 9; step++)
                {
                    float phi = (step / 9f) * Mathf.PI * 0.5f;
                    float rr = Mathf.Cos(phi) * radius;
                    Vector3 pos = new Vector3(Mathf.Cos(ang) * rr, Mathf.Sin(phi) * radius, Mathf.Sin(ang) * rr);
                    VoxelFactory.Cube(spin, pos, new Vector3(0.08f, 0.2f, 0.08f), c, true, false, true, "v");
                }
            }
            // White cap at the top.
            VoxelFactory.Cube(spin, new Vector3(0, radius, 0), new Vector3(0.35f, 0.12f, 0.35f), Color.white, true, false, true, "v");

            spin.gameObject.AddComponent<Spinner>().speed = new Vector3(0f, 14f, 0f);
            // The alpha is applied before the collapse; tinting does not depend on scale.
            Tint(root, 0.55f);
            // The scale is set after Tint and after the build, so the whole dome, spinner
            // included, is returned collapsed for the caller to grow.
            root.localScale = Vector3.one * 0.01f;
            return root;
        }

        // Greatsword: long blade in bone/ice tones with a pale gold fuller line on each face,
        // cross-guard with a jewel and side wings, grip, pommel and a spinning halo ring.
        public static Transform BuildAngelSword(Vector3 pos, Quaternion rot)
        {
            Transform root = Root("ArchangelSword", pos, rot);
            Color bone = VoxelFactory.Hex("eef4ff");
            Color ice = VoxelFactory.Hex("bcd2ff");
            Color gold = VoxelFactory.Hex("ffd34d");
            Color goldLight = VoxelFactory.Hex("fff1a8");
            Color white = VoxelFactory.Hex("fffaf0");
            Color jewel = VoxelFactory.Hex("7fb2ff");

            // Blade tip.
            VoxelFactory.Cube(root.transform, new Vector3(0f, 0.25f, 0f), new Vector3(0.22f, 0.5f, 0.12f), bone, true, false, true, "v");
            VoxelFactory.Cube(root.transform, new Vector3(0f, 0.8f, 0f), new Vector3(0.5f, 0.7f, 0.16f), bone, true, false, true, "v");

            // Blade: flat box with ice side edges.
            VoxelFactory.Cube(root.transform, new Vector3(0f, 3.1f, 0f), new Vector3(0.85f, 4.0f, 0.2f), bone, true, false, true, "v");
            foreach (float s in new[] { -1f, 1f })
                VoxelFactory.Cube(root.transform, new Vector3(s * 0.46f, 3.1f, 0f), new Vector3(0.08f, 4.0f, 0.14f), ice, true, false, true, "v");

            // Pale gold fuller line on each face.
            VoxelFactory.Cube(root.transform, new Vector3(0f, 3.2f, 0.11f), new Vector3(0.16f, 3.6f, 0.03f), goldLight, true, false, true, "v");
            VoxelFactory.Cube(root.transform, new Vector3(0f, 3.2f, -0.11f), new Vector3(0.16f, 3.6f, 0.03f), goldLight, true, false, true, "v");

            // Cross-guard with side wings.
            VoxelFactory.Cube(root.transform, new Vector3(0f, 5.25f, 0f), new Vector3(2.2f, 0.36f, 0.42f), gold, true, false, true, "v");
            VoxelFactory.Cube(root.transform, new Vector3(0f, 5.25f, 0.23f), new Vector3(0.38f, 0.38f, 0.06f), jewel, true, false, true, "v");
            VoxelFactory.Cube(root.transform, new Vector3(0f, 5.25f, -0.23f), new Vector3(0.38f, 0.38f, 0.06f), jewel, true, false, true, "v");
            foreach (float s in new[] { -1f, 1f })
            {
                for (int col = 0; col < 6; col++)
                {
                    // The guard wing columns spread outward 0.38 apart, starting 1.2 out, and
                    // shrink by 0.16 each. The y term raises each column 0.34 per step and drops
                    // it by 35% of its height, so the wings sweep upward.
                    float x = s * (1.2f + col * 0.38f);
                    float h = 1.5f - col * 0.16f;
                    VoxelFactory.Cube(root.transform, new Vector3(x, 5.35f + col * 0.34f - h * 0.35f, 0f), new Vector3(0.34f, h, 0.12f),
                        col % 2 == 0 ? white : goldLight, true, false, true, "v");
                }
            }

            // Grip.
            VoxelFactory.Cube(root.transform, new Vector3(0f, 6.15f, 0f), new Vector3(0.28f, 1.3f, 0.28f), VoxelFactory.Hex("f2ece0"), true, false, true, "v");
            VoxelFactory.Cube(root.transform, new Vector3(0f, 5.8f, 0f), new Vector3(0.34f, 0.1f, 0.34f), gold, true, false, true, "v");
            VoxelFactory.Cube(root.transform, new Vector3(0f, 6.45f, 0f), new Vector3(0.34f, 0.1f, 0.34f), gold, true, false, true, "v");

            // Pommel, with a spinning halo ring above it.
            VoxelFactory.Cube(root.transform, new Vector3(0f, 7.05f, 0f), new Vector3(0.5f, 0.5f, 0.5f), gold, true, false, true, "v");
            VoxelFactory.Cube(root.transform, new Vector3(0f, 7.05f, 0f), new Vector3(0.2f, 0.58f, 0.2f), Color.white, true, false, true, "v");
            // The halo sits 0.65 above the pommel's centre and spins at 90°/s about its own local
            // Y axis.
            Transform halo = VoxelFactory.Pivot(root.transform, new Vector3(0f, 7.7f, 0f), "Halo");
            for (int h = 0; h < 12; h++)
            {
                float ang = h / 12f * Mathf.PI * 2f;
                VoxelFactory.Cube(halo, new Vector3(Mathf.Cos(ang) * 0.6f, 0f, Mathf.Sin(ang) * 0.6f), Vector3.one * 0.12f, goldLight, true, false, true, "v");
            }
            halo.gameObject.AddComponent<Spinner>().speed = new Vector3(0f, 90f, 0f);
            return root;
        }
    }
}
