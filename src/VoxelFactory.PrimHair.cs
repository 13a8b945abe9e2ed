/*
 * Builds voxel hair styles 65–70 and the underwear pieces out of small coloured cubes placed under
 * a character's head, torso and leg transforms, and holds the static caches, toggles and palette
 * constants that the rest of the VoxelFactory partial class reads. BuildPrimHair chooses one
 * hard-coded layout per style number and reports through its return value whether it handled the
 * style. Each piece goes through the Cube, Glow, Glyph and Fringe helpers with the given parent
 * transform, so all coordinates are local to that parent. The static dictionaries and lists are
 * shared by every caller for as long as the class is loaded.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public static partial class VoxelFactory
    {
        // Primitive hair styles 65–70, built from plain cubes in the palette
        // plus glowing rune accents. Returns false for styles it doesn't cover.
        private static bool BuildPrimHair(Transform head, int style, Color hair, Color hl, Color dark)
        {
            // These accent colours are fixed rather than derived from the hair palette, so ties,
            // collars and combs look the same whatever hair colour is passed in.
            Color crystal = Hex("d8d4cc"), steel = Hex("a8a29a");
            // hairRune is static and not readonly, and it is read on every call, so a new value
            // recolours the Glow and Glyph accents of every style built afterwards.
            Color A = hairRune;
            // Only styles 65 through 70 return true; any other number falls through to the false
            // at the end so the caller can handle it another way.
            switch (style)
            {
                case 65: // long back panel, rune column, braid, side locks with tie bands
                    // Declared without braces, these names belong to the whole switch block's
                    // declaration space, so no later case can declare variables with the same
                    // names.
                    float cdx = 0f, cdy = 0.6f, cdw = 0.14f;
                    {
                        Cube(head, new Vector3(cdx, cdy, 0.2f), new Vector3(0.012f, 0.012f, cdw), dark, false, false, false, "v");
                    }
                    // Backline band
                    Cube(head, new Vector3(0f, -0.4f, -0.3f), new Vector3(0.62f, 1.4f, 0.1f), hair, fx: "v");
                    // Six rows of two dashes, twelve in all, run from y 0.15 down to y -0.85. Even
                    // rows are 0.1 tall and odd rows 0.05. The z of -0.354 is just over half of
                    // the band's 0.1 depth behind its centre at -0.3, so the dashes sit on its
                    // back face.
                    for (int i = 0; i < 6; i++) // rune column down the spine
                        foreach (float rx in new[] { -0.13f, 0.13f })
                            Glow(head, new Vector3(rx, 0.15f - i * 0.2f, -0.354f),
                                new Vector3(0.014f, i % 2 == 0 ? 0.1f : 0.05f, 0.006f), A);
                    // Five segments span x -0.24 to 0.24 in steps of 0.12. Odd segments drop 0.06
                    // and take the highlight colour, which gives a zigzag plait. A centre y of
                    // -1.13 is 0.03 below the band's lower edge, since -0.4 - 1.4/2 = -1.1.
                    for (int i = 0; i < 5; i++) // plaited braid strand
                        Cube(head, new Vector3(-0.24f + i * 0.12f, -1.13f - (i % 2) * 0.06f, -0.3f),
                            new Vector3(0.1f, 0.1f, 0.09f), i % 2 == 0 ? hair : hl, fx: "v");
                    // s mirrors each piece onto the left (-1) and right (+1) side of the head.
                    foreach (float s in new[] { -1f, 1f })
                    {
                        Cube(head, new Vector3(s * 0.29f, 0f, 0.04f), new Vector3(0.07f, HeadScale, 0.18f), hair, fx: "v");      // lock
                        Cube(head, new Vector3(s * 0.21f, 0.33f, 0.262f), new Vector3(0.06f, 0.42f, 0.04f), hl, fx: "v");         // crown streak
                        Cube(head, new Vector3(s * 0.27f, -0.5f, 0.13f), new Vector3(0.07f, 0.5f, 0.1f), hair, fx: "v");          // coda
                        Cube(head, new Vector3(s * 0.27f, -0.28f, 0.13f), new Vector3(0.085f, 0.05f, 0.115f), crystal, fx: "v");  // tie band
                        Glow(head, new Vector3(s * 0.27f, -0.28f, 0.19f), new Vector3(0.03f, 0.012f, 0.006f), A);                //  + rune
                    }
                    return true;
                // The braces keep pb, len and ty local to this case.
                case 66: // fringe, four tails with tied tips, cheek locks
                    {
                    Fringe(head, hair, hl, 0.5f, 0.09f, 0.53f, 0.26f, false, 7);
                    Cube(head, new Vector3(0f, -0.1f, -0.3f), new Vector3(0.58f, 0.8f, 0.1f), hair, fx: "v"); // back panel
                    float[] pb = { -0.21f, -0.07f, 0.07f, 0.21f };
                    for (int s = 0; s < pb.Length; s++) // four tails
                    {
                        // The two inner tails (s = 1 and 2) get 10 segments and the outer tails
                        // get 8.
                        int len = 8 + (s == 1 || s == 2 ? 2 : 0); // a couple a bit longer
                        // Segments step 0.11 down from y -0.5, shift ±0.012 in x and alternate
                        // between hair and dark, which gives a twisted look.
                        for (int i = 0; i < len; i++)
                            Cube(head, new Vector3(pb[s] + (i % 2 == 0 ? 0.012f : -0.012f), -0.5f - i * 0.11f, -0.33f),
                                new Vector3(0.09f, 0.12f, 0.07f), i % 2 == 0 ? hair : dark, fx: "v");
                        // ty is one step past the last segment. With len 8 it is -0.5 - 0.88 =
                        // -1.38, while the last segment's centre is -1.27, so the tie at -1.36
                        // caps the tail end. With len 10 the tie lands at -1.58.
                        float ty = -0.5f - len * 0.11f;
                        Cube(head, new Vector3(pb[s], ty + 0.02f, -0.33f), new Vector3(0.08f, 0.07f, 0.08f), crystal, fx: "v"); // tie
                        Glow(head, new Vector3(pb[s], ty + 0.02f, -0.374f), new Vector3(0.03f, 0.03f, 0.006f), A);             //  + rune
                        // The steel band's y steps 0.04 lower per tail (-0.62, -0.66, -0.70,
                        // -0.74), so the bands are staggered across the four tails.
                        Cube(head, new Vector3(pb[s], -0.62f - s * 0.04f, -0.33f), new Vector3(0.1f, 0.04f, 0.085f), steel, fx: "v");
                    }
                    foreach (float s in new[] { -1f, 1f })
                    {
                        Cube(head, new Vector3(s * 0.29f, 0.12f, 0.03f), new Vector3(0.07f, 0.6f, 0.16f), hair, fx: "v"); // cheek lock
                        // Six stacked pieces from y 0 to -0.5 alternate highlight and dark. The
                        // crystal tie at -0.6 then sits one step below the last piece.
                        for (int i = 0; i < 6; i++)
                            Cube(head, new Vector3(s * 0.27f, -0f - i * 0.1f, 0.15f), new Vector3(0.065f, 0.11f, 0.065f), i % 2 == 0 ? hl : dark, fx: "v");
                        Cube(head, new Vector3(s * 0.27f, -0.6f, 0.15f), new Vector3(0.075f, 0.06f, 0.075f), crystal, fx: "v");
                        Glow(head, new Vector3(s * 0.27f, -0.6f, 0.19f), new Vector3(0.025f, 0.025f, 0.006f), A);
                    }
                    return true;
                    }
                case 67: // crown, backline with strands, front locks
                    Cube(head, new Vector3(0f, 0.63f, -0.02f), new Vector3(0.5f, 0.07f, 0.5f), hair, fx: "v"); // crown
                    Cube(head, new Vector3(0f, 0.52f, 0.25f), new Vector3(0.5f, 0.07f, 0.06f), hl, fx: "v"); // brow highlight
                    Cube(head, new Vector3(0f, -0.15f, -0.32f), new Vector3(0.72f, 1f, 0.16f), hair, fx: "v"); // backline
                    Cube(head, new Vector3(0f, -0.66f, -0.32f), new Vector3(0.56f, 0.12f, 0.14f), hl, fx: "v"); // neck cuff
                    // The four strands sit at x -0.2, -0.07, 0.06 and 0.19. Their z of -0.405 puts
                    // them just behind the backline, whose 0.16 depth around -0.32 reaches back to
                    // -0.40.
                    for (int i = 0; i < 4; i++) // vertical strands
                        Cube(head, new Vector3(-0.2f + i * 0.13f, -0.32f, -0.405f), new Vector3(0.02f, 0.7f, 0.01f),
                            i % 2 == 0 ? hl : dark, false, false, false, "v");
                    foreach (float s in new[] { -1f, 1f })
                    {
                        Cube(head, new Vector3(s * 0.31f, 0.1f, -0.03f), new Vector3(0.1f, 0.75f, 0.3f), hair, fx: "v"); // front-lock
                        Cube(head, new Vector3(s * 0.28f, -0.3f, 0.12f), new Vector3(0.08f, 0.32f, 0.1f), hair, fx: "v");
                        // The rune is thin in x and long in z, so it lies flat against the side of
                        // the front lock rather than facing forward.
                        Glow(head, new Vector3(s * 0.252f, 0.43f, 0.12f), new Vector3(0.006f, 0.014f, 0.16f), A); // lock rune
                        Cube(head, new Vector3(s * 0.28f, -0.42f, 0.12f), new Vector3(0.095f, 0.045f, 0.115f), crystal, fx: "v");
                    }
                    return true;
                case 68: // stepped crown, ponytail with tiered tassels
                    {
                    Cube(head, new Vector3(0f, 0f, -0.29f), new Vector3(0.56f, 0.5f, 0.08f), hair, fx: "v"); // backline
                    // Four tiers narrow from 0.2 to 0.08 as hy climbs 0.62, 0.70, 0.78, 0.86, and
                    // the colours alternate so the steps stay visible. The crystal ring at 0.62 is
                    // wider than the bottom tier and frames its base.
                    float[] brim = { 0.2f, 0.16f, 0.12f, 0.08f };
                    float hy = 0.62f;
                    for (int i = 0; i < brim.Length; i++)
                    {
                        Cube(head, new Vector3(0f, hy, -0.2f), new Vector3(brim[i], 0.08f, brim[i]), i % 2 == 0 ? hair : hl, fx: "v");
                        hy += 0.08f;
                    }
                    Cube(head, new Vector3(0f, 0.62f, -0.2f), new Vector3(0.23f, 0.035f, 0.23f), crystal, fx: "v");
                    Glow(head, new Vector3(0f, 0.7f, -0.13f), new Vector3(0.012f, 0.14f, 0.006f), A); // crown pip
                    // Cube's result exposes a transform, and the -10° turn about X is set after
                    // creation so the ponytail leans backward.
                    Cube(head, new Vector3(0f, 0.05f, -0.4f), new Vector3(0.14f, HeadScale, 0.12f), hair, fx: "v").transform.localRotation = Quaternion.Euler(-10f, 0, 0); // ponytail
                    // The tassels go down 0.28 and back 0.05 per tier: (0.25, -0.42), (-0.03,
                    // -0.47), (-0.31, -0.52). This follows the ponytail's lean, and each rune sits
                    // 0.08 behind its tassel.
                    for (int i = 0; i < 3; i++) // tiered tassels
                    {
                        Cube(head, new Vector3(0f, 0.25f - i * 0.28f, -0.42f - i * 0.05f),
                            new Vector3(0.17f, 0.04f, 0.15f), crystal, fx: "v");
                        Glow(head, new Vector3(0f, 0.25f - i * 0.28f, -0.5f - i * 0.05f), new Vector3(0.05f, 0.012f, 0.006f), A); // tassel rune
                    }
                    foreach (float s in new[] { -1f, 1f })
                        Cube(head, new Vector3(s * 0.23f, 0.3f, 0.262f), new Vector3(0.05f, 0.34f, 0.04f), hl, fx: "v"); // side strand
                    return true;
                    }
                case 69: // fringe, long back panel with glyph column, braid, hanging locks, crown collar
                {
                    Fringe(head, hair, hl, 0.5f, 0.08f, 0.53f, 0.26f, true, 8);
                    // back panel
                    Cube(head, new Vector3(0f, -0.6f, -0.3f), new Vector3(0.64f, 1.8f, 0.1f), hair, fx: "v");
                    // Rows run from y 0.05 downward in steps of 0.25. The right column's glyph
                    // index is offset by three from the left, so the two glyphs in one row differ.
                    for (int i = 0; i < 6; i++) // rune column down the panel
                        foreach (float rx in new[] { -0.14f, 0.14f })
                            Glyph(head, new Vector3(rx, 0.05f - i * 0.25f, -0.354f), 0.07f, i + (rx > 0 ? 3 : 0), A,
                                Vector3.left, Vector3.up, Vector3.back, 0f);
                    // Because this panel is longer (its bottom edge is at -0.6 - 1.8/2 = -1.5),
                    // the braid moves down to -1.53. That keeps the same 0.03 offset below the
                    // edge as style 65.
                    for (int i = 0; i < 5; i++) // braided tail strand at the nape
                        Cube(head, new Vector3(-0.24f + i * 0.12f, -1.53f - (i % 2) * 0.07f, -0.3f), new Vector3(0.1f, 0.1f, 0.09f), i % 2 == 0 ? hair : hl, fx: "v");
                    foreach (float s in new[] { -1f, 1f })
                    {
                        Cube(head, new Vector3(s * 0.29f, -0.05f, 0.04f), new Vector3(0.07f, 1f, 0.18f), hair, fx: "v"); // hanging lock
                        Cube(head, new Vector3(s * 0.27f, -0.62f, 0.13f), new Vector3(0.06f, 0.6f, 0.08f), hl, fx: "v");        // inner streak
                        Glow(head, new Vector3(s * 0.27f, -0.95f, 0.13f), new Vector3(0.05f, 0.06f, 0.06f), A);                // lock rune
                    }
                    Cube(head, new Vector3(0f, 0.455f, 0f), new Vector3(0.58f, 0.03f, 0.56f), crystal, fx: "v"); // crown collar, seated on the scalp
                    Glow(head, new Vector3(0f, 0.455f, 0.284f), new Vector3(0.05f, 0.022f, 0.006f), A);          //  + rune
                    return true;
                }
                case 70: // fringe, back panel, cheek bob, comb crown
                    Fringe(head, hair, hl, 0.5f, 0.1f, 0.53f, 0.26f, false, 7);
                    Cube(head, new Vector3(0f, -0.45f, -0.3f), new Vector3(0.64f, 1.5f, 0.1f), hair, fx: "v"); // back panel
                    // Six pieces span x -0.25 to 0.25. Their y alternates between -1.25 and -1.19,
                    // straddling the panel's lower edge at -0.45 - 1.5/2 = -1.2.
                    for (int i = 0; i < 6; i++) // straight bob panel at the nape
                        Cube(head, new Vector3(-0.25f + i * 0.1f, -1.25f + (i % 2) * 0.06f, -0.31f), new Vector3(0.11f, 0.12f, 0.09f),
                            i % 2 == 0 ? hl : hair, fx: "v");
                    foreach (float s in new[] { -1f, 1f })
                    {
                        // cheek bob
                        for (int i = 0; i < 6; i++)
                            Cube(head, new Vector3(s * (0.29f + (i % 2) * 0.012f), 0.15f - i * 0.15f, 0.06f),
                                new Vector3(0.075f, 0.16f, 0.18f), i % 2 == 0 ? hair : hl, fx: "v");
                        for (int i = 0; i < 5; i++) // side strand
                            Cube(head, new Vector3(s * 0.25f, -0.15f - i * 0.1f, 0.17f), new Vector3(0.06f, 0.1f, 0.06f),
                                i % 2 == 0 ? hl : dark, fx: "v");
                        Cube(head, new Vector3(s * 0.25f, -0.66f, 0.17f), new Vector3(0.07f, 0.05f, 0.07f), crystal, fx: "v");
                    }
                    // i / 8f is float division, so the nine teeth spread evenly from -110° to 110°
                    // in 27.5° steps. With x from sine and z from cosine, angle 0 (i = 4) lands at
                    // the front centre (0, 0.66, 0.27), and the outer teeth wrap past the sides
                    // toward the back.
                    for (int i = 0; i < 9; i++) // scalloped comb — a crown of teeth banding the crest
                    {
                        float ang = Mathf.Lerp(-110f, 110f, i / 8f) * Mathf.Deg2Rad;
                        Vector3 at = new Vector3(Mathf.Sin(ang) * 0.29f, 0.66f, Mathf.Cos(ang) * 0.29f - 0.02f);
                        // The centre tooth is tallest at 0.15, and the others alternate between
                        // 0.11 and 0.08, which gives the scalloped outline.
                        float th = i == 4 ? 0.15f : (i % 2 == 0 ? 0.11f : 0.08f);
                        // Offsetting by th/2 - 0.04 puts every tooth's base at y 0.62 whatever its
                        // height, so the teeth rise from the base plate at 0.6. The cap at th -
                        // 0.035 then sits 0.005 above each tooth's top.
                        Cube(head, at + Vector3.up * (th / 2 - 0.04f), new Vector3(0.04f, th, 0.04f), crystal, fx: "v");
                        Cube(head, at + Vector3.up * (th - 0.035f), new Vector3(0.055f, 0.02f, 0.055f), steel, fx: "v"); // 2-tone cap per tooth
                    }
                    Cube(head, new Vector3(0f, 0.6f, -0.02f), new Vector3(0.62f, 0.03f, 0.62f), steel, fx: "v"); // comb base plate
                    Glow(head, new Vector3(0f, 0.71f, 0.29f), new Vector3(0.03f, 0.05f, 0.006f), A); // front rune
                    return true;
            }
            return false;
        }

        /// <summary>
        /// m.legL, m.legR and m.torso must already exist, because every piece is parented under
        /// them.
        /// </summary>
        private static void BuildUnderwear(CharacterModel m, bool fem)
        {
            // shade is the base colour moved 30% toward black and is used only for the thin trim
            // strips.
            Color c = UnderCol, shade = Color.Lerp(c, Color.black, 0.3f);
            // Each leg band is 0.02 wider and 0.04 deeper than the leg width it is given (0.22
            // female, 0.26 male), so it wraps around the leg.
            float lw = fem ? 0.22f : 0.26f;
            foreach (var leg in new[] { m.legL, m.legR })
                Cube(leg, new Vector3(0, -0.08f, 0), new Vector3(lw + 0.02f, 0.18f, lw + 0.04f), c, fx: "v");
            if (fem)
            {
                // The female set has a lower band and a chest band. Each gets a trim strip 0.005
                // larger that sits on its edge: the top edge at 0.035 + 0.06 = 0.095 and the
                // bottom edge at 0.44 - 0.08 = 0.36. This lets the darker line show past the band.
                Cube(m.torso, new Vector3(0, 0.035f, 0), new Vector3(0.56f, 0.12f, 0.38f), c, fx: "v");
                Cube(m.torso, new Vector3(0, 0.090f, 0), new Vector3(0.565f, 0.02f, 0.385f), shade, fx: "v");
                Cube(m.torso, new Vector3(0, 0.440f, 0.005f), new Vector3(0.54f, 0.16f, 0.36f), c, fx: "v");
                Cube(m.torso, new Vector3(0, 0.370f, 0.005f), new Vector3(0.545f, 0.02f, 0.365f), shade, fx: "v");
            }
            else
            {
                // The male set has only the lower band and its trim, made wider to match the
                // broader torso.
                Cube(m.torso, new Vector3(0, 0.035f, 0), new Vector3(0.68f, 0.12f, 0.41f), c, fx: "v");
                Cube(m.torso, new Vector3(0, 0.090f, 0), new Vector3(0.685f, 0.02f, 0.415f), shade, fx: "v");
            }
        }

        // Cache materials so the thousand voxels don't create a thousand materials.
        static readonly Dictionary<int, Material> litCache = new Dictionary<int, Material>();
        /// <summary>
        /// Like litCache, this is keyed by int and static, so each cached material is reused by
        /// every later build instead of being created again.
        /// </summary>
        static readonly Dictionary<int, Material> unlitCache = new Dictionary<int, Material>();

        // Render with the pixel texture instead of solid voxels.
        public static bool PixelTexture = true;

        // Material per character palette (cached).
        static readonly Dictionary<long, Material> charCache = new Dictionary<long, Material>();

        // Default head-block silhouette.
        public static readonly Vector3 HeadShape = new Vector3(1.03f, 0.88f, 1.02f);
        static readonly Vector3 FaceKeep = new Vector3(0.98058254f, 1.0795455f, 1.0f);
        /// <summary>
        /// The list is a single static instance shared by all callers. Each ZBox entry holds a
        /// transform, two vectors c and h, a material and a fixedBox flag.
        /// </summary>
        static readonly List<ZBox> zboxes = new List<ZBox>();
        struct ZBox { public Transform t; public Vector3 c, h; public Material mat; public bool fixedBox; }

        public static bool AnimeFaces = false;
        public static bool ShowMouth = true;

        // Rune colour — default bright teal.
        static Color hairRune = new Color(0.39f, 0.9f, 1f);

        // Stroke glyphs: 4 floats per stroke (x0,y0,x1,y1).
        static readonly float[][] Glyphs = {
            new float[]{-0.2f,-0.5f,-0.2f,0.5f, -0.2f,0.45f,0.3f,0.15f, -0.2f,0.1f,0.3f,-0.2f},
            new float[]{0f,-0.5f,0f,0.5f, 0f,0.05f,-0.4f,0.5f, 0f,0.05f,0.4f,0.5f},
            new float[]{0f,0.5f,-0.4f,0.05f, -0.4f,0.05f,0f,-0.4f, 0f,-0.4f,0.4f,0.05f, 0.4f,0.05f,0f,0.5f},
            new float[]{-0.3f,-0.5f,-0.3f,0.5f, -0.3f,0.5f,0.3f,0.25f, 0.3f,0.25f,-0.3f,0f, -0.3f,0f,0.3f,-0.5f},
            new float[]{-0.35f,0.5f,0.35f,-0.5f, 0.35f,0.5f,-0.35f,-0.5f, 0f,-0.5f,0f,0.5f},
            new float[]{-0.3f,-0.5f,-0.3f,0.5f, 0.3f,-0.5f,0.3f,0.5f, -0.3f,0.5f,0.3f,0f, 0.3f,0.5f,-0.3f,0f},
        };

        // Underwear colour.
        static readonly Color UnderCol = new Color(0.86f, 0.84f, 0.8f);
    }
}
