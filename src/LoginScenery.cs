/*
 * Builds a login backdrop out of axis-aligned boxes: a clearing with an S-shaped stream, a bridge,
 * a ring of slabs around a hearth, scattered plants, two bands of trees, a raised plateau and a
 * giant tree on it. Show creates one instance lazily at Origin, calls Build once, and afterwards
 * only toggles it active and sets the fog scale. Build seeds a fixed System.Random. Every
 * placement helper (Cube, Vary, Oak, Pine, Yggdrasil) draws from that generator and appends to the
 * shared boxes list, which becomes one mesh and is then cleared. Update dims the hearth light with
 * night and emits fireflies and falling leaves.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Íslenskur skógur - þéttur og dökkgrænn.
    /// Hann er byggður einu sinni í afskekktum hluta heimsins og falinn
    /// á milli heimsókna, svo spilarar sjái hann aldrei bygginguna.
    /// </summary>
    public class LoginScenery : MonoBehaviour
    {
        /// <summary>
        /// Origin is both the world position of the scenery root, set in Show, and the base of the
        /// firefly area in Update, so changing it moves both together.
        /// </summary>
        public static readonly Vector3 Origin = new Vector3(900, 0, 900);
        /// <summary>
        /// Spot lies 4 units along z and 0.02 up from Origin, directly above the hearth and its
        /// slab ring, which Build centres at local (0, y, 4).
        /// </summary>
        public static Vector3 Spot => Origin + new Vector3(0, 0.02f, 4f);

        /// <summary>
        /// Shared instance that stays non-null after the first Show(true), so Build runs once and
        /// later calls only toggle the GameObject.
        /// </summary>
        static LoginScenery inst;
        /// <summary>
        /// Seeded in Build. Every layout draw comes from this one stream, so adding, removing or
        /// reordering any draw shifts every placement after it.
        /// </summary>
        System.Random rng;
        /// <summary>
        /// Collects boxes in local coordinates until BuildBoxMesh runs in Build; boxes added after
        /// the Clear that follows are never meshed.
        /// </summary>
        readonly List<WorldGen.Box> boxes = new List<WorldGen.Box>();
        /// <summary>
        /// Seconds until the next firefly, counted down in unscaled time.
        /// </summary>
        float fireflyTimer;
        /// <summary>
        /// The hearth light, kept so Update can rescale its intensity every frame.
        /// </summary>
        Light glow;

        /// <summary>
        /// Show(true) creates and builds the scenery on first use. Show(false) before anything
        /// exists only resets the fog scale to 1. SetActive is called only when the state actually
        /// changes.
        /// </summary>
        public static void Show(bool on)
        {
            if (on && inst == null)
            {
                inst = new GameObject("LoginScenery").AddComponent<LoginScenery>();
                inst.transform.position = Origin;
                inst.Build();
            }
            if (inst != null && inst.gameObject.activeSelf != on) inst.gameObject.SetActive(on);
            // Fog is scaled to 2.4 while visible and back to 1 when hidden, whether or not the
            // scenery exists.
            if (Background.I != null) Background.I.fogScale = on ? 2.4f : 1f;
        }

        static Color C(string h) => VoxelFactory.Hex(h);
        /// <summary>
        /// Scales all three channels by one factor in [1 - amt/2, 1 + amt/2), so amt 0.12 gives
        /// 0.94 to 1.06, then clamps each channel to [0,1]; alpha becomes 1. It reads rng, so it
        /// only works once Build has seeded it.
        /// </summary>
        Color Vary(Color c, float amt)
        { float f = 1f + ((float)rng.NextDouble() - 0.5f) * amt; return new Color(Mathf.Clamp01(c.r*f), Mathf.Clamp01(c.g*f), Mathf.Clamp01(c.b*f)); }
        /// <summary>
        /// Turns a centre and full size into min/max corners: size (2, 0.3, 2) centred at y -0.35
        /// spans -0.5 to -0.2.
        /// </summary>
        void Cube(Vector3 local, Vector3 size, Color c, bool glow = false, bool shadows = true)
            => boxes.Add(new WorldGen.Box { min = local - size/2, max = local + size/2, col = c, glow = glow });

        /// <summary>
        /// Centre line of the stream. x swings between 4 and 10 with a period of about 34.9 units
        /// of z (2π / 0.18).
        /// </summary>
        static float StreamX(float z) => 7f + Mathf.Sin(z * 0.18f) * 3f;
        /// <summary>
        /// True within 1.6 + pad of the centre line, but only beyond z 6, so it never rejects
        /// placements in the hearth area.
        /// </summary>
        static bool NearStream(float x, float z, float pad)
            => z > 6f && Mathf.Abs(x - StreamX(z)) < 1.6f + pad;

        /// <summary>
        /// The fixed seed 77 makes the layout identical on every build. Steps run in this order:
        /// ground grid, stream features, bridge, hearth, small plants, trees, plateau, giant tree,
        /// one mesh from all boxes, then the light.
        /// </summary>
        void Build()
        {
            rng = new System.Random(77);
            Color floor = C("3c7432");

            // ---------- jörðin ----------
            for (int x = -74; x <= 74; x += 2)
            for (int z = -14; z <= 60; z += 2)
            {
                // Height is 0.25 ± 0.25 from noise, plus a ramp of 0.08 per unit beyond z 40,
                // capped at 20 units. The last row at z 60 therefore averages 0.25 + 1.6 = 1.85,
                // the same base height as the plateau that starts at z 62.
                float h = 0.25f + (Mathf.PerlinNoise(x * 0.08f + 3f, z * 0.08f) - 0.5f) * 0.5f
                              + (z > 40 ? Mathf.Min(z - 40, 20) * 0.08f : 0);
                // lækurinn rennur í S-beygju
                bool water = Mathf.Abs(x - StreamX(z)) < 1.6f && z > 8f;
                // Water needs z > 8 while the bank test and NearStream use z > 6, so the grid row
                // at z 8 becomes bank, not water.
                if (water)
                {
                    // Each water cell gets a bed slab from -0.5 to -0.2 and a thin glowing surface
                    // near -0.1, both without shadows.
                    Cube(new Vector3(x, -0.35f, z), new Vector3(2, 0.3f, 2), C("26556e"), false, false);
                    Cube(new Vector3(x, -0.1f, z), new Vector3(2, 0.04f, 2),
                        Color.Lerp(C("5fc7ef"), C("9be4ff"), Mathf.PerlinNoise(x*0.3f, z*0.3f)), true, false);
                }
                else if (z > 6f && Mathf.Abs(x - StreamX(z)) < 3.4f)
                {   // árbakkinn
                    // Ground columns span from -0.5 up to h: the centre is h/2 - 0.25 and the
                    // height h + 0.5. Bank cells lie within 3.4 of the centre line but outside the
                    // 1.6 water band, and 35% of them get a small stone at a jittered position.
                    Cube(new Vector3(x, h/2 - 0.25f, z), new Vector3(2, h + 0.5f, 2),
                        Vary(Color.Lerp(C("c8b88a"), floor, 0.55f), .1f), false, true);
                    if (rng.NextDouble() < 0.35)
                        Cube(new Vector3(x + (float)rng.NextDouble()-0.5f, h + 0.05f, z + (float)rng.NextDouble()-0.5f),
                             new Vector3(0.35f, 0.18f, 0.3f), Vary(C("6e665c"), .2f), false, false);
                }
                else
                    Cube(new Vector3(x, h/2 - 0.25f, z), new Vector3(2, h + 0.5f, 2),
                        Vary(Color.Lerp(floor, C("557f30"), Mathf.PerlinNoise(x*0.15f, z*0.15f)), .12f), false, true);
            }

            // steinar í læknum
            for (int i = 0; i < 9; i++)
            {
                // Nine stones about 3.6 apart from z 12 to roughly 42, each within ±0.8 of the
                // centre line. Every third stone (i = 0, 3, 6) gets a small glowing cube on top.
                float z = 12f + i * 3.6f + (float)rng.NextDouble() * 1.5f;
                float x = StreamX(z) + ((float)rng.NextDouble() - 0.5f) * 1.6f;
                Cube(new Vector3(x, -0.06f, z), new Vector3(0.6f, 0.04f, 0.6f), Vary(C("4fa84a"), .15f), false, false);
                if (i % 3 == 0) Cube(new Vector3(x + 0.1f, 0.02f, z), new Vector3(0.18f, 0.12f, 0.18f), C("3a3530"), true, false);
            }

            // brúin yfir lækinn
            float trailZ = 20f, trailX = StreamX(trailZ);
            // The bridge crosses at z = 20, where StreamX(20) = 7 + 3·sin(3.6) ≈ 5.67. Five planks
            // at 0.8 spacing cover about ±2 in x, which is wider than the ±1.6 water band.
            for (int i = -2; i <= 2; i++)
                Cube(new Vector3(trailX + i * 0.8f, 0.32f, trailZ), new Vector3(0.75f, 0.14f, 1.8f), Vary(C("8a6040"), .12f), false, true);
            // Rails sit at z ± 0.85, just inside the 1.8-deep planks, and posts stand at x offsets
            // -1.8, 0 and 1.8.
            foreach (float side in new[] { -0.85f, 0.85f })
            {
                Cube(new Vector3(trailX, 0.75f, trailZ + side), new Vector3(4.2f, 0.1f, 0.1f), C("9a9a8e"), false, true);
                for (int i = -2; i <= 2; i += 2)
                    Cube(new Vector3(trailX + i * 0.9f, 0.52f, trailZ + side), new Vector3(0.12f, 0.5f, 0.12f), C("9a9a8e"), false, true);
            }
            // ljósker á brúnni
            Cube(new Vector3(trailX - 1.9f, 1.0f, trailZ - 0.85f), Vector3.one*0.22f, C("ffb845"), true, false);
            // The two lanterns stand at opposite corners, one on each rail.
            Cube(new Vector3(trailX + 1.9f, 1.0f, trailZ + 0.85f), Vector3.one*0.22f, C("ffb845"), true, false);

            // flatar steinhellur í kring um eldstæðið
            for (int i = 0; i < 9; i++)
            {
                // Nine slabs on a circle of radius 1.4 around (0, 4), the same point as Spot, with
                // the flat firepit cube at the centre.
                float a = i / 9f * Mathf.PI * 2f;
                Cube(new Vector3(Mathf.Cos(a) * 1.4f, 0.03f, 4f + Mathf.Sin(a) * 1.4f), new Vector3(0.9f, 0.12f, 0.9f), Vary(C("565046"), .15f), false, true);
            }
            // eldstæðið
            Cube(new Vector3(0, 0.05f, 4f), new Vector3(1.4f, 0.1f, 1.4f), C("373030"), false, true);

            // ---------- blóm og strá ----------
            Color[] flowers = { C("ffd34d"), C("ff8cc6"), C("ffffff"), C("8ad8ff"), C("ff7a5a"), C("c89bff") };
            for (int i = 0; i < 220; i++)
            {
                // 220 attempts over x in [-25, 25) and z in [-4, 36). Rejected attempts are
                // skipped, not retried, so fewer plants result.
                float x = (float)rng.NextDouble() * 50 - 25f, z = (float)rng.NextDouble() * 40 - 4;
                // Keeps a 5 by 5 square around the hearth clear.
                if (Mathf.Abs(x) < 2.5f && Mathf.Abs(z - 4f) < 2.5f) continue;
                // 42.25 is 6.5 squared, so no plants grow within 6.5 of (0, 10).
                if (x*x + (z-10f)*(z-10f) < 42.25f) continue;
                if (NearStream(x, z, 0.6f)) continue;
                // 55% become a stem with a head from the flower palette and the rest a grass blade
                // 0.35 to 0.65 tall. All sit at fixed heights regardless of the ground noise.
                if (rng.NextDouble() < 0.55)
                {
                    Cube(new Vector3(x, 0.32f, z), new Vector3(0.06f, 0.3f, 0.06f), C("4b4b4b"), false, false);   // stöngulinn
                    Cube(new Vector3(x, 0.5f, z), new Vector3(0.16f, 0.12f, 0.16f), flowers[rng.Next(flowers.Length)], false, false);
                }
                else
                    Cube(new Vector3(x, 0.3f, z), new Vector3(0.12f, 0.35f + (float)rng.NextDouble()*0.3f, 0.12f), Vary(C("3e6430"), .3f), false, false);
            }

            // steinar og sveppir
            for (int i = 0; i < 26; i++)
            {
                // Uses the same rejection scheme with wider clearings: a strip |x| < 3 before z 8,
                // a disk of radius 10 (100 = 10²) around (0, 10), and 0.8 of extra stream padding.
                float x = (float)rng.NextDouble() * 44 - 22, z = (float)rng.NextDouble() * 34;
                if (Mathf.Abs(x) < 3f && z < 8f) continue;
                if (x*x + (z-10f)*(z-10f) < 100f) continue;
                if (NearStream(x, z, 0.8f)) continue;
                if (rng.NextDouble() < 0.5)
                    Cube(new Vector3(x, 0.25f, z), new Vector3(0.6f + (float)rng.NextDouble(), 0.5f, 0.7f),
                         Vary(C("3a3530"), .2f), false, true);
                else
                {
                    Cube(new Vector3(x, 0.25f, z), new Vector3(0.12f, 0.3f, 0.12f), C("f2ece0"), false, false);
                    // Cap colour and glow are separate draws, in that order: a 50/50 colour
                    // choice, then a 30% chance that the cap glows.
                    Cube(new Vector3(x, 0.45f, z), new Vector3(0.4f, 0.15f, 0.4f), rng.NextDouble() < 0.5 ? C("e8433f") : C("63e6ff"),
                         rng.NextDouble() < 0.3, false);
                }
            }

            // ---------- eik og fura ----------
            for (int i = 0; i < 46; i++)
            {
                // Even i go to -x and odd i to +x, 6 to 26 from x = 0, with z from 2 to 46.
                float x = (i % 2 == 0 ? -1f : 1f) * (6f + (float)rng.NextDouble() * 20f), z = 2f + (float)rng.NextDouble() * 44f;
                // Trees too close to the stream are pushed 5 units to its +x side. With pad 3.2
                // the NearStream threshold is 4.8, so a pushed tree passes the next check.
                if (Mathf.Abs(x - StreamX(z)) < 4.8f) x = StreamX(z) + 5f;
                if (NearStream(x, z, 3.2f)) continue;
                // Keeps |x| < 6.5 open up to z 36, and beyond that the band -10 < x < 6, which
                // lines up with the giant tree at x = -4.
                if (Mathf.Abs(x) < 6.5f && z < 36f) continue;
                if (Mathf.Abs(x + 2) < 8f && z >= 36f) continue;
                if (rng.NextDouble() < 0.5) Oak(new Vector3(x, 0, z), 0.8f + (float)rng.NextDouble()*0.6f);
                else Pine(new Vector3(x, 0, z), 0.8f + (float)rng.NextDouble()*0.7f);
            }
            // skógurinn þéttist með dýpinu - dökkur gróðurveggur á báðar hliðar
            for (int i = 0; i < 70; i++)
            {
                // No clearing checks here. 70 larger trees alternate sides, 27 to 71 from x = 0
                // and z from -12 to 60, inside the ±74 ground grid.
                float x = (i % 2 == 0 ? -1f : 1f) * (27f + (float)rng.NextDouble() * 44f), z = -12f + (float)rng.NextDouble() * 72f;
                if (rng.NextDouble() < 0.45) Oak(new Vector3(x, 0, z), 1f + (float)rng.NextDouble()*0.8f);
                else Pine(new Vector3(x, 0, z), 1.1f + (float)rng.NextDouble()*0.9f);
            }

            // hásléttan handan skógarins
            for (int x = -160; x <= 160; x += 4)
            for (int z = 62; z <= 236; z += 4)
            {
                // Plateau cells are 4 wide on an 81 by 44 grid starting at z 62. Height is 1.85 ±
                // 0.3, using the same column rule as the ground but without shadows.
                float h = 1.85f + (Mathf.PerlinNoise(x * 0.04f + 7f, z * 0.04f) - 0.5f) * 0.6f;
                Cube(new Vector3(x, h/2 - 0.25f, z), new Vector3(4, h + 0.5f, 4),
                    Vary(Color.Lerp(floor, C("557f30"), Mathf.PerlinNoise(x*0.07f, z*0.07f)), .1f), false, false);
            }
            // p is local to the root, and its y of 1.85 puts the tree's base at the plateau's mean
            // height. Its boxes join the same list, so the call must come before the mesh is
            // built.
            Yggdrasil(new Vector3(-4, 1.85f, 122), 1.2f);
            // If a shader is missing from Resources, the matching VoxelFactory material is copied
            // instead, so a null shader never reaches new Material.
            Shader litSh = Resources.Load<Shader>("RennemexVertexLit");
            Shader glowSh = Resources.Load<Shader>("RennemexVertexGlow");
            Material lit = litSh != null ? new Material(litSh) : new Material(VoxelFactory.Lit(Color.white));
            Material glowMat = glowSh != null ? new Material(glowSh) : new Material(VoxelFactory.Unlit(Color.white));
            // Every box collected so far, from ground to giant tree, goes into one mesh under this
            // transform, and the list is emptied afterwards.
            WorldGen.BuildBoxMesh(transform, "Floresta", boxes, lit, glowMat, false, true);
            boxes.Clear();

            // ljósgjafi
            var g = new GameObject("Glow").AddComponent<Light>();
            // The intensity of 1.1 lasts only until the first Update overwrites it.
            glow = g;
            // Placed 4 up and 2 beyond the hearth along z.
            g.transform.SetParent(transform, false); g.transform.localPosition = new Vector3(0, 4, 6);
            g.type = LightType.Point; g.color = C("ffe2a8"); g.range = 16; g.intensity = 1.1f;
        }

        /// <summary>
        /// The trunk rises 3.2·s from p. Seven leaf blocks cluster around a point 0.6·s above the
        /// trunk top. Each is offset up to ±1.5·s sideways and -0.48·s to +1.12·s vertically, and
        /// is 1.6·s to 2.8·s wide. The leaf colour varies once per tree and again per block.
        /// </summary>
        void Oak(Vector3 p, float s)
        {
            Color bark = Vary(C("5a4130"), .15f);
            float h = 3.2f * s;
            Cube(p + new Vector3(0, h/2, 0), new Vector3(0.7f*s, h, 0.7f*s), bark, false, true);
            Color lf = Vary(C("397038"), .25f);
            for (int i = 0; i < 7; i++)
            {
                Vector3 off = new Vector3(((float)rng.NextDouble()-0.5f)*3, ((float)rng.NextDouble()-.3f)*1.6f, ((float)rng.NextDouble()-0.5f)*3) * s;
                float r = (1.6f + (float)rng.NextDouble()*1.2f) * s;
                Cube(p + new Vector3(0, h + 0.6f*s, 0) + off, new Vector3(r, r*0.85f, r), Vary(lf, .15f), false, true);
            }
        }
        /// <summary>
        /// Five tiers 0.9·s tall sit at heights 1.8·s to 6.0·s in 1.05·s steps, narrowing from
        /// 3.2·s to 0.8·s by 0.6·s per tier. They stand above a 2.4·s trunk and below a tip at
        /// 7.05·s. Only the colours draw from rng, so pines differ in shape only by scale.
        /// </summary>
        void Pine(Vector3 p, float s)
        {
            Cube(p + new Vector3(0, 1.2f*s, 0), new Vector3(0.5f*s, 2.4f*s, 0.5f*s), C("4a3426"), false, true);
            Color nl = Vary(C("1c4a2c"), .2f);
            for (int i = 0; i < 5; i++)
            {
                float r = (3.2f - i*0.6f) * s;
                Cube(p + new Vector3(0, (1.8f + i*1.05f)*s, 0), new Vector3(r, 0.9f*s, r), Vary(nl, .12f), false, true);
            }
            Cube(p + new Vector3(0, 7.05f*s, 0), new Vector3(0.5f*s, 0.6f*s, 0.5f*s), Vary(nl, .12f), false, true);
        }

        // ---- Yggdrasil - risatréð á hásléttunni ----
        void Yggdrasil(Vector3 p, float s)
        {
            // Bark shades are picked by index, so neighbouring blocks and levels alternate.
            string[] bark = { "6b4a35", "5e4030", "7a5640" };
            // Bolurinn: tíu hringir af berki með glóandi rúnum.
            for (int lvl = 0; lvl < 10; lvl++)
            {
                // Ten rings of 28 blocks. Each ring is 7.5·s tall on a 7.4·s pitch, so rings
                // overlap by 0.1·s, and the radius narrows from 11.8·s to 7.75·s. The top reaches
                // 9·7.4·s + 7.5·s = 74.1·s, about the crown height held in child.
                float y = lvl * 7.4f * s;
                float r = (11.8f - lvl * 0.45f) * s;
                for (int i = 0; i < 28; i++)
                {
                    float a = i * Mathf.PI * 2f / 28f;
                    Cube(p + new Vector3(Mathf.Cos(a)*r, y + 3.75f*s, Mathf.Sin(a)*r), new Vector3(4.2f*s, 7.5f*s, 4.2f*s), C(bark[(i+lvl)%3]), false, true);
                    // Rune strips sit 2.15·s beyond the ring radius, straddling the outer face of
                    // the 4.2·s blocks. Adding lvl·3 to the index rotates the pattern on each
                    // level.
                    if ((i + lvl*3) % 5 == 0)
                        Cube(p + new Vector3(Mathf.Cos(a)*(r+2.15f*s), y + 3.75f*s, Mathf.Sin(a)*(r+2.15f*s)), new Vector3(0.6f*s, 5.5f*s, 0.6f*s), C("63e6ff"), true, false);
                }
            }
            // Rætur teygja sig út í tíu áttir.
            float child = 74f * s;
            // Ten root directions, which do not include 0° and 180°. Each root has seven segments
            // from 13·s to 28.6·s out, with heights tapering from 3.6·s to 0.6·s. The +0.6 and
            // -0.3 are unscaled, so every segment sinks to 0.6 below p.
            foreach (float ang in new[] { 30f, 60f, 120f, 150f, 210f, 240f, 300f, 330f, 270f, 90f })
            {
                float a = ang * Mathf.Deg2Rad;
                for (int lvl = 0; lvl < 7; lvl++)
                {
                    float dist = (13f + lvl*2.6f) * s;
                    float h = Mathf.Max(0.5f, 3.6f - lvl*0.5f) * s;
                    Cube(p + new Vector3(Mathf.Cos(a)*dist, h/2 - 0.3f, Mathf.Sin(a)*dist), new Vector3((3f - lvl*0.2f)*s, h + 0.6f, (3f - lvl*0.2f)*s), C(bark[lvl%3]), false, true);
                }
            }
            // Eight branches at 22.5° plus multiples of 45°, starting at heights that cycle 48·s,
            // 54·s, 60·s. Over nine segments each climbs 2.2·s and reaches 4.2·s further out per
            // step, thinning as it goes.
            for (int i = 0; i < 8; i++)
            {
                float a = (i*45f + 22.5f) * Mathf.Deg2Rad;
                float r = (48f + i%3*6f) * s;
                for (int o = 0; o < 9; o++)
                    Cube(p + new Vector3(Mathf.Cos(a)*(9f+o*4.2f)*s, r + o*2.2f*s, Mathf.Sin(a)*(9f+o*4.2f)*s),
                        new Vector3((3.2f - o*0.2f)*s, 2.6f*s, (3.2f - o*0.2f)*s), C(bark[o%3]), false, true);
            }

            // Flétt rótarkerfi grípa um búkinn.
            for (int i = 0; i < 22; i++)
            {
                // 22 vertical strands on a ring of 13.7·s, with random heights of 14·s to 44·s
                // standing on p. Every even strand gets a knot at a random height.
                float a = i * Mathf.PI * 2f / 22f;
                float h = (14f + (float)rng.NextDouble()*30f) * s;
                float ring = 11.5f*s + 2.2f*s;
                Cube(p + new Vector3(Mathf.Cos(a)*ring, h/2, Mathf.Sin(a)*ring), new Vector3(1.2f*s, h, 1.2f*s), C(i%2==0?"4a3426":"573d2c"), false, true);
                if (i%2==0) Cube(p + new Vector3(Mathf.Cos(a)*(ring + 0.3f*s), (2f+(float)rng.NextDouble()*20f)*s, Mathf.Sin(a)*(ring + 0.3f*s)), new Vector3(2.2f*s, 1.6f*s, 2.2f*s), Vary(C("5e4030"),.12f), false, true);
            }

            // Mosi og lauf mynda krónuna.
            string[] moss = { "2f6e3a", "2a5f36", "356f3e" };
            string[] leaf = { "4f9a45", "5fae52", "4a8f4a", "58a24c" };
            string[] frond = { "7cc45f", "8fd36a", "a6dc78" };
            for (int i = 0; i < 22; i++)
            {
                // Taking the square root of a uniform draw spreads the moss evenly over the disk's
                // area instead of crowding the centre. Height falls 0.15 per unit of radius from
                // around child.
                float a = (float)rng.NextDouble() * Mathf.PI * 2f, r = Mathf.Sqrt((float)rng.NextDouble()) * 40f * s;
                float sz = (13f + (float)rng.NextDouble()*7f) * s;
                Cube(p + new Vector3(Mathf.Cos(a)*r, child - 4f*s + (float)rng.NextDouble()*10f*s - r*0.15f, Mathf.Sin(a)*r),
                    new Vector3(sz, sz*0.55f, sz), C(moss[i%3]), false, true);
            }
            for (int f = 0; f < 46; f++)
            {
                // 46 clusters evenly spaced in angle with slight jitter, 26·s to 66·s out, sinking
                // 0.28 per unit of radius so the outer crown droops. Each cluster has a pad below,
                // a leaf block and four frond tips.
                float a = f * Mathf.PI * 2f / 46f + (float)rng.NextDouble()*0.05f;
                float r = (26f + (float)rng.NextDouble()*40f) * s;
                Vector3 fp = p + new Vector3(Mathf.Cos(a)*r, child - 2f*s - r*0.28f + (float)rng.NextDouble()*8f*s, Mathf.Sin(a)*r);
                float sz = (8f + (float)rng.NextDouble()*5f) * s;
                Cube(fp + new Vector3(0, -sz*0.3f, 0), new Vector3(sz*0.85f, 1.3f*s, sz*0.85f), C(moss[f%3]), false, true);
                Cube(fp, new Vector3(sz, sz*0.55f, sz), Vary(C(leaf[f%leaf.Length]), .06f), false, true);
                for (int k = 0; k < 4; k++)
                {
                    // Tips are about a quarter turn (1.57 rad) apart and rotated by f radians per
                    // cluster. Odd k are raised 0.8·s.
                    float ka = k*1.57f + f;
                    float ks = (2.6f+(float)rng.NextDouble()*2f)*s;
                    Cube(fp + new Vector3(Mathf.Cos(ka)*sz*0.5f, sz*0.25f + (k%2)*0.8f*s, Mathf.Sin(ka)*sz*0.5f),
                         new Vector3(ks, ks*0.7f, ks), C(frond[(f+k)%frond.Length]), false, true);
                }
                if (f%5==0) Cube(fp + new Vector3(-1f, sz*0.3f, 1f), new Vector3(2.4f*s, 1.2f*s, 2.4f*s), C(f%10==0?"d8c66a":"9fd8c4"), false, true);
                if (f%2==0) Cube(fp + new Vector3(sz*0.3f, -sz*0.2f, 0), Vector3.one*0.9f*s, f%4==0 ? C("ffd16a"):C("ffd16a"), true, false);
                // Clusters with f % 3 == 1 get a hanging strand with a glowing bulb. For f = 1, dy
                // = 7.5·s and the bulb centre sits 0.3 below the strand's end.
                if (f%3==1)
                {
                    float dy = (5f + (f%4)*2.5f)*s;
                    Cube(fp + new Vector3(0.6f,-sz*0.3f-dy*0.5f,0), new Vector3(0.3f*s,dy,0.3f*s), C("e8e2d4"), false, true);
                    Cube(fp + new Vector3(0.6f,-sz*0.3f-dy-0.3f,0), Vector3.one*0.5f*s, C("8af0ff"), true, false);
                }
            }

            // Yngri greinar rísa fjögur stigþrep upp á milli laufkrúna
            float[] rs = {38f,29f,20f,11f};
            // rs values are unscaled and get multiplied by s where used. Four tiers rise from
            // child + 7·s in 6.5·s steps. Branch counts shrink 8, 6, 4, 2, and each tier's ring is
            // turned by a further 0.13 of a turn.
            for (int i = 0; i < rs.Length; i++)
            {
                float ly = child + (7f + i*6.5f)*s, r = rs[i];
                // Even tiers take leaf[0] and leaf[2]; odd tiers take moss[1] and moss[0].
                Cube(p + new Vector3(0, ly + 3f*s, 0), new Vector3(r*1.1f*s,6f*s,r*1.1f*s), C(i%2==0 ? leaf[i] : moss[i%3]), false, true);
                int n = 8 - i*2;
                for (int b=0;b<n;b++)
                {
                    float ang=((float)b/n + i*0.13f)*Mathf.PI*2;
                    Vector3 bp = p + new Vector3(Mathf.Cos(ang)*r*0.6f*s, ly + 4*s, Mathf.Sin(ang)*r*0.6f*s);
                    Cube(bp, new Vector3((r*.5f+4)*s,5*s,(r*.5f+4)*s), C(leaf[(b+i)%leaf.Length]), false, true);
                    Cube(bp + new Vector3(1,3.2f*s,-0.8f), new Vector3(r*0.25f,1.5f,r*.25f)*s, C(frond[(b+i)%frond.Length]), false, true);
                }
            }

            // Ljósastaurar í hring um tréð.
            for (int i = 0; i < 16; i++)
            {
                // Sixteen posts 22.5° apart, offset by half a step, 27.5·s (33 at s 1.2) from the
                // trunk axis. Post and lamp sizes are not scaled.
                float a = (11.25f + 22.5f*i) * Mathf.Deg2Rad;
                Vector3 sp = p + new Vector3(Mathf.Cos(a)*27.5f*s, 0, Mathf.Sin(a)*27.5f*s);
                Cube(sp + new Vector3(0, 1.5f, 0), new Vector3(0.3f, 3f, 0.3f), C("3a3440"), false, true);
                Cube(sp + new Vector3(0, 3.1f, 0), Vector3.one * 0.7f, C("9200ff"), true, false);
            }

            // Ljósgjafi undir krónunni.
            var tl = new GameObject("YggGlow").AddComponent<Light>();
            // p is already local, so the light ends up 12 above the tree base and 14 toward -z.
            // Unlike the hearth light, its intensity is never changed afterwards.
            tl.transform.SetParent(transform, false); tl.transform.localPosition = p + new Vector3(0, 12, -14);
            tl.type = LightType.Point; tl.color = C("8af0ff"); tl.range = 40; tl.intensity = 1.4f;
        }
        /// <summary>
        /// Builds a tree at p with unscaled sizes: a seven-layer trunk, eight roots, a canopy near
        /// height 24 and a point light. Like Yggdrasil it draws from rng and appends to boxes, so
        /// its boxes are meshed only if it runs before BuildBoxMesh in Build.
        /// </summary>
        void MotherTree(Vector3 p)
        {
            string[] bark = { "7a5a3a", "6b4a2f", "5e4030" };
            // bolurinn: sjö lög af berki
            for (int lvl = 0; lvl < 7; lvl++)
            {
                // Layers shrink from 7.2 by 0.55 each and are 3.3 tall on a 3.2 pitch. Their six
                // ridges rotate 17° per layer, and every third index pair gets a knot.
                float size = 7.2f - lvl * 0.55f;
                Cube(p + new Vector3(0, 1.5f + lvl*3.2f, 0), new Vector3(size, 3.3f, size), C(bark[lvl%3]), false, true);
                for (int i = 0; i < 6; i++)
                {
                    float a = (i*60f + lvl*17f) * Mathf.Deg2Rad;
                    Cube(p + new Vector3(Mathf.Cos(a)*size*0.5f, 1.5f + lvl*3.2f, Mathf.Sin(a)*size*0.5f),
                         new Vector3(0.7f, 3.2f, 0.7f), C(i%2==0 ? "4a3426" : "573d2c"), false, true);
                    if ((i+lvl)%3==0) Cube(p + new Vector3(Mathf.Cos(a)*(size*0.5f+0.2f), 0.8f+lvl*3.2f, Mathf.Sin(a)*(size*0.5f+0.2f)), new Vector3(1.4f,1.2f,1.4f), Vary(C("504234"),.15f), false, true);
                }
            }
            // rætur í átta áttir með ljósi á endanum
            for (int s = 0; s < 8; s++)
            {
                // Roots start 0.06 of a turn off axis, with four segments from radius 4.2 to 10.2
                // and a glowing marker at 11 just past the last one. In this loop s is an index,
                // not a scale.
                float a = (s/8f + 0.06f)*Mathf.PI*2;
                for (int lvl = 0; lvl < 4; lvl++)
                {
                    float r = 4.2f + lvl*2f;
                    float w = 2.6f - lvl*0.55f;
                    Cube(p + new Vector3(Mathf.Cos(a)*r, w*0.5f, Mathf.Sin(a)*r), new Vector3(2.4f - lvl*0.35f, w, 2.4f - lvl*0.35f), C(bark[(s+lvl)%3]), false, true);
                }
                Cube(p + new Vector3(Mathf.Cos(a)*11f, 0.3f, Mathf.Sin(a)*11f), new Vector3(0.3f,0.6f,0.3f), C("8af0ff"), true, false);
            }
            // laufkrónan
            float top = 24f;
            string[] mossC = { "2f6e3a", "2a5f36", "356f3e" };
            string[] leafC = { "4f9a45", "5fae52", "4a8f4a" };
            string[] frondC = { "7cc45f", "8fd36a", "a6dc78" };
            for (int i=0;i<10;i++)
            {
                // Ten moss blocks scatter over 14 by 10 around the axis, between 24 and 29 high.
                Vector3 cp = new Vector3((float)rng.NextDouble()*14-7, top + (float)rng.NextDouble()*5, (float)rng.NextDouble()*10 - 5);
                float r = 7 + (float)rng.NextDouble()*4;
                Cube(p + cp, new Vector3(r, r*0.55f, r), C(mossC[i%3]), false, true);
            }
            for (int i=0;i<22;i++)
            {
                float a = i*Mathf.PI*2/22;
                float r = 9 + (float)rng.NextDouble()*8;
                // Leaf clusters lie on an ellipse with z squeezed to 0.75 of x, drooping 0.15 per
                // unit of radius.
                Vector3 lp = new Vector3(Mathf.Cos(a)*r, top - 1.5f - r*0.15f + (float)rng.NextDouble()*4, Mathf.Sin(a)*r*0.75f);
                float sz = 4.5f + (float)rng.NextDouble()*2.5f;
                Cube(p + lp + new Vector3(0,-0.8f,0), new Vector3(sz*0.85f,0.9f,sz*0.85f), C(mossC[i%3]), false, true);
                Cube(p + lp, new Vector3(sz,sz*0.55f,sz), Vary(C(leafC[i%3]),.1f), false, true);
                Cube(p + lp + new Vector3(0.4f, sz*0.35f,-0.3f), new Vector3(sz*0.55f,1,sz*0.55f), C(frondC[i%3]), false, true);
                if (i%3==0) Cube(p + lp + new Vector3(0,-0.9f,0), new Vector3(0.5f,0.5f,0.5f), i%2==0 ? C("3a7a40"):C("2c5e3a"), true, false);
                if (i%2==1)
                {
                    float dy = 2f + (i%4)*1.2f;
                    Cube(p + lp + new Vector3(0.5f,-1.2f-dy*0.5f,0), new Vector3(0.18f,dy,0.18f), C("8a7a6a"), false, true);
                    Cube(p + lp + new Vector3(0.5f,-1.4f-dy,0), new Vector3(0.32f,0.32f,0.32f), C("8af0ff"), true, false);
                }
            }
            // efri krúnur
            for (int l=0;l<3;l++)
            {
                float r = 12 - l*3.5f;
                // Three upper tiers narrow from 12 in steps of 3.5 and rise 3.4 apart above the
                // canopy.
                Cube(p + new Vector3(0, top + 5.5f + l*3.4f, 0), new Vector3(r,3.2f,r*0.8f), C(l%2==0 ? leafC[l] : mossC[l]), false, true);
                Cube(p + new Vector3(0.8f, top + 8.5f + l*3.4f, -0.5f), new Vector3(r*0.5f,0.9f,r*0.4f), C(frondC[l]), false, true);
            }

            // sex glóandi rúnir á bolnum
            for (int s = 0; s < 6; s++)
                Cube(p + new Vector3(0, 3 + s*3, -3.65f), new Vector3(0.6f,1.4f,0.1f), C("63e6ff"), true, false);

            // Placed 8 up and 6 toward -z from p, with a fixed intensity.
            var tl = new GameObject("TreeGlow").AddComponent<Light>();
            tl.transform.SetParent(transform, false); tl.transform.localPosition = p + new Vector3(0, 8, -6);
            tl.type = LightType.Point; tl.color = C("8af0ff"); tl.range = 34; tl.intensity = 1.6f;
        }

        /// <summary>
        /// Unity calls Update only while the GameObject is active, so hiding the scenery with
        /// Show(false) stops both the dimming and the fireflies.
        /// </summary>
        void Update()
        {
            // Lerp clamps Night to [0,1]: 0 gives 0.8, 1 gives 0.25 and 0.5 gives 0.525. Only the
            // hearth light is adjusted.
            if (glow != null) glow.intensity = Mathf.Lerp(0.8f, 0.25f, Background.I != null ? Background.I.Night : 0);

            // eldflugur
            fireflyTimer -= Time.unscaledDeltaTime;
            // When Fx.I is null the timer is not reset and keeps falling, so a mote spawns on the
            // first frame it is available. Unscaled time keeps the countdown running even at a
            // time scale of 0.
            if (fireflyTimer > 0 || Fx.I == null) return;
            // At most one firefly per frame, about 8 per second at frame rates above that.
            fireflyTimer = 0.12f;
            using (NetSync.Local())
            {
                // Positions use UnityEngine.Random rather than rng, so they never disturb the
                // seeded layout. Fireflies appear within x ±12, 0.4 to 4 high and z 0 to 26 from
                // Origin. A leaf has a 25% chance per tick and starts 7 high.
                Fx.Mote(Origin + new Vector3(UnityEngine.Random.Range(-12f, 12f), UnityEngine.Random.Range(0.4f, 4f), UnityEngine.Random.Range(0f, 26f)),
                    UnityEngine.Random.insideUnitSphere*0.4f + Vector3.up*0.15f,
                    C("e8f0a0"), C("ffd34d"), 0.07f, 2.6f, -0.05f);
                // stöku laufblað fellur
                if (UnityEngine.Random.value < 0.25f)
                    Fx.Mote(Origin + new Vector3(UnityEngine.Random.Range(-10f, 10f), 7f, UnityEngine.Random.Range(4f, 24f)),
                        new Vector3(0.6f, -0.6f, 0), C("8bd16a"), C("e0c060"), 0.1f, 4f, 0.05f);
            }
        }
    }
}
