/*
 * Turns a mount definition plus optional coat and mane indices into a MountLook of colors and
 * pattern flags. It also builds small tiling pattern textures procedurally and creates fur
 * materials that combine a color pair with one of those textures. Resolve chooses colors per mount
 * variant. The chosen pattern reaches PatternTex through Fur, which writes fur brightness to red
 * and a pattern mask to green. Textures and materials are kept in static caches that are never
 * cleared. Fur returns null whenever the fur shader cannot be found or is unsupported.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public static class MountCoats
    {
        /// <summary>
        /// Side length in pixels of every pattern texture; VNoise and Cells divide it by cell sizes
        /// 4, 8, 16 and 32, so it must stay a multiple of each for the patterns to tile.
        /// </summary>
        public const int TexN = 64;

        /// <summary>
        /// The array index is the coat number that Resolve and ValidCoat accept, so reordering or
        /// inserting entries changes which look a given number selects; there are 15 entries, valid
        /// indices 0..14.
        /// </summary>
        public static readonly CoatDef[] Coats = new CoatDef[]
        {
            new CoatDef{ name="Branco", body=C("eeebe3"), mane=C("f6f3ec"), points=C(""), pat=C(""), pattern=CoatPattern.Plain },
            new CoatDef{ name="Tordilho", body=C("a2a5ab"), mane=C(""), points=C(""), pat=C("dfe2e6"), pattern=CoatPattern.Dapple },
            new CoatDef{ name="Preto", body=C("221f25"), mane=C("141317"), points=C("19171c"), pat=C("2b2930"), pattern=CoatPattern.Plain },
            new CoatDef{ name="Alazão", body=C(""), mane=C("b0602e"), points=C(""), pat=C("b0602e"), pattern=CoatPattern.Plain, blaze=true },
            new CoatDef{ name="Castanho", body=C("7a4224"), mane=C("1a1517"), points=C("1d1719"), pat=C("8a5030"), pattern=CoatPattern.Plain, blaze=true },
            new CoatDef{ name="Baio", body=C("c9a46a"), mane=C(""), points=C(""), pat=C("d8b680"), pattern=CoatPattern.Plain, dorsal=true },
            new CoatDef{ name="Palomino", body=C(""), mane=C(""), points=C("c79c4a"), pat=C("e8c47a"), pattern=CoatPattern.Plain, blaze=true },
            new CoatDef{ name="Pampa", body=C(""), mane=C(""), points=C("f2eee6"), pat=C(""), pattern=CoatPattern.Pinto, socks=true, blaze=true },
            new CoatDef{ name="Pampa Negro", body=C("221f25"), mane=C("f2efe8"), points=C("f2eee6"), pat=C(""), pattern=CoatPattern.Pinto, socks=true, blaze=true },
            new CoatDef{ name="Appaloosa", body=C("ece8de"), mane=C(""), points=C("6e625a"), pat=C(""), pattern=CoatPattern.Spots },
            new CoatDef{ name="Lunar", body=C("c3cfee"), mane=C(""), points=C(""), pat=C("eef3ff"), pattern=CoatPattern.Dapple, fantasy=true },
            new CoatDef{ name="Aurora Rosa", body=C(""), mane=C("b06cf0"), points=C("d890b0"), pat=C("ffe0ee"), pattern=CoatPattern.Dapple, fantasy=true },
            new CoatDef{ name="Sombra Violeta", body=C("2e2448"), mane=C("9a7aff"), points=C("221a38"), pat=C(""), pattern=CoatPattern.Spots, fantasy=true },
            new CoatDef{ name="Ouro Real", body=C("e3b448"), mane=C(""), points=C("c08f30"), pat=C(""), pattern=CoatPattern.Dapple, fantasy=true },
            new CoatDef{ name="Esmeralda", body=C(""), mane=C(""), points=C("23684a"), pat=C(""), pattern=CoatPattern.Dapple, fantasy=true },
        };

        /// <summary>
        /// Parallel to ManeColors by index (11 entries each), but ValidMane checks only ManeColors,
        /// so the two arrays must keep the same length.
        /// </summary>
        public static readonly string[] ManeNames =
        {
            "Preto","Castanho Escuro","Ruivo","Loiro","Prata","Branco",
            "Azul Celeste","Violeta","Rosa","Fogo","Esmeralda"
        };
        public static readonly Color[] ManeColors =
        {
            C("151418"), C("3a2418"), C("b0602e"), C("ecdcb2"), C(""), C("f6f3ec"),
            C("5a8aff"), C("9a5aff"), C("ff80b8"), C(""), C("3fd68a")
        };

        static Color C(string h) { return VoxelFactory.Hex(h); }

        /// <summary>
        /// Any out-of-range index, such as 15 or -3, becomes -1, which Resolve treats as "no coat
        /// chosen, use the MountDef colors".
        /// </summary>
        public static int ValidCoat(int c) { return (c < 0 || c >= Coats.Length) ? -1 : c; }
        public static int ValidMane(int m) { return (m < 0 || m >= ManeColors.Length) ? -1 : m; }
        /// <summary>
        /// Encodes a possibly absent index in one byte: negatives become 255 as the "none" marker
        /// and real values clamp to 0..254, so -1 gives 255 and 300 gives 254; FromByte(255) gives
        /// -1 again.
        /// </summary>
        public static byte ToByte(int v) { return (byte)(v < 0 ? 255 : Mathf.Clamp(v, 0, 254)); }
        public static int FromByte(int b) { return b == 255 ? -1 : b; }

        /// <summary>
        /// Coat and mane overrides are validated first, so a bad index silently falls back to the
        /// definition's colors instead of throwing.
        /// </summary>
        public static MountLook Resolve(MountDef d, int coat, int mane)
        {
            coat = ValidCoat(coat); mane = ValidMane(mane);
            MountLook L = new MountLook();

            // Non-horse variants derive pattern, points and belly colors from the body by lerping
            // toward black or white, so one coat body color drives the whole palette.
            switch (d.variant)
            {
                case 1: // dragão
                    L.body = coat >= 0 ? Coats[coat].body : d.body;
                    // Mane priority is the explicit mane index, then the coat body darkened 35%,
                    // then the definition's second color.
                    L.mane = mane >= 0 ? ManeColors[mane] : (coat >= 0 ? Color.Lerp(Coats[coat].body, Color.black, 0.35f) : d.body2);
                    L.pat = Color.Lerp(L.body, Color.black, 0.28f);
                    L.points = Color.Lerp(L.body, Color.black, 0.12f);
                    L.belly = coat >= 0 ? Color.Lerp(L.body, Color.white, 0.35f) : d.detail;
                    L.pattern = CoatPattern.Scales;
                    break;
                case 2: // esqueleto: osso com padrão roseta em cores escuras
                    L.body = coat >= 0 ? Coats[coat].body : d.body;
                    // The pattern color also serves as the mane, so a mane override recolors both.
                    L.pat = mane >= 0 ? ManeColors[mane] : (coat >= 0 ? Color.Lerp(Coats[coat].body, Color.black, 0.72f) : d.body2);
                    L.mane = L.pat;
                    L.belly = coat >= 0 ? Color.Lerp(L.body, Color.white, 0.6f) : d.detail;
                    L.points = L.body;
                    L.pattern = CoatPattern.Rosette;
                    break;
                case 6: // montaria de lava: rocha incandescente
                    L.body = coat >= 0 ? Coats[coat].body : d.body;
                    L.mane = mane >= 0 ? ManeColors[mane] : (coat >= 0 ? Color.Lerp(L.body, Color.black, 0.30f) : d.body2);
                    // Belly blends 35% toward a fixed hex color whether or not a coat is chosen;
                    // only body and mane depend on the overrides.
                    L.pat = L.body; L.belly = Color.Lerp(L.body, C("ffd060"), 0.35f);
                    L.points = L.body; L.pattern = CoatPattern.Plain;
                    break;
                default: // cavalo
                    // Only this branch sets blaze, socks and dorsal; the other variants leave them
                    // as new MountLook() has them.
                    if (coat >= 0)
                    {
                        CoatDef c = Coats[coat];
                        L.body = c.body; L.mane = c.mane; L.points = c.points; L.pat = c.pat; L.pattern = c.pattern;
                        L.blaze = c.blaze; L.socks = c.socks; L.dorsal = c.dorsal; L.blazeCol = C("f6f2ea");
                    }
                    else
                    {
                        // With no coat, points sit 55% of the way from body to the second color,
                        // and a blaze is always on, tinted with the definition's detail color.
                        L.body = d.body; L.mane = d.body2; L.points = Color.Lerp(d.body, d.body2, 0.55f);
                        L.pat = d.body; L.pattern = CoatPattern.Plain; L.blaze = true; L.blazeCol = d.detail;
                    }
                    // Applied after either branch, so a mane index overrides even a coat's own
                    // mane color.
                    if (mane >= 0) L.mane = ManeColors[mane];
                    // Nested lerp equals moving 0.35 × 0.6 = 21% toward white; a body channel of
                    // 0.5 gives 0.5 + 0.21 × 0.5 = 0.605.
                    L.belly = Color.Lerp(L.body, Color.Lerp(L.body, Color.white, 0.6f), 0.35f);
                    break;
            }
            // Copies whatever blaze ended up as, so it is set only when the horse branch turned
            // blaze on.
            L.hasBlaze = L.blaze;
            L.muzzle = Color.Lerp(L.body, C("2a2326"), 0.45f);
            return L;
        }

        // ------------------------------------------------------------ padrões

        static uint Hash(int x, int y, int s)
        {
            // Integer overflow is intended here; unchecked keeps the multiplications wrapping,
            // even in a checked build.
            unchecked
            {
                uint h = (uint)(x * 374761393 + y * 668265263 + s * unchecked((int)0x85ebca77));
                h = (h ^ (h >> 13)) * 1274126177u;
                return h ^ (h >> 16);
            }
        }
        // valor 0..1
        static float H(int x, int y, int s) { return (Hash(x, y, s) & 0xFFFFFF) / 16777216f; }
        /// <summary>
        /// C# % keeps the sign of the left operand, so -1 % 64 is -1; adding TexN maps it to 63.
        /// </summary>
        static int Wrap(int v) { v %= TexN; return v < 0 ? v + TexN : v; }

        // ruído de valor suavizado (bilinear)
        static float VNoise(float x, float y, int cell, int s)
        {
            // Lattice has TexN / cell points per side (64 / 16 = 4); indices wrap modulo that
            // count so noise at column 63 blends back into column 0 and the texture tiles.
            int grid = TexN / cell;
            float fx = x / cell, fy = y / cell;
            int ix = Mathf.FloorToInt(fx), iy = Mathf.FloorToInt(fy);
            float tx = fx - ix, ty = fy - iy;
            // Smoothstep easing of the fractions; for x = 24 with cell 16, fx = 1.5, ix = 1 and tx
            // = 0.5, which stays 0.5 after easing.
            tx = tx * tx * (3 - 2 * tx); ty = ty * ty * (3 - 2 * ty);
            int x0 = ((ix % grid) + grid) % grid, y0 = ((iy % grid) + grid) % grid;
            int x1 = (x0 + 1) % grid, y1 = (y0 + 1) % grid;
            float n00 = H(x0, y0, s), n10 = H(x1, y0, s), n01 = H(x0, y1, s), n11 = H(x1, y1, s);
            return Mathf.Lerp(Mathf.Lerp(n00, n10, tx), Mathf.Lerp(n01, n11, tx), ty);
        }

        // Voronoi em grade com wrap: um ponto deslocado por célula
        static void Cells(int x, int y, int cell, int s, float jitter, out float d1, out float d2, out int id)
        {
            // Checks the 3×3 block of cells around the pixel: positions use the unwrapped cell
            // coordinates so distances are correct across the edge, while the hash uses wrapped
            // ones, so the cell above row 0 reuses row 7's point.
            int grid = TexN / cell;
            int gx = x / cell, gy = y / cell;
            d1 = d2 = 1e9f; id = 0;
            for (int oy = -1; oy <= 1; oy++)
                for (int ox = -1; ox <= 1; ox++)
                {
                    int cx = gx + ox, cy = gy + oy;
                    int wx = ((cx % grid) + grid) % grid, wy = ((cy % grid) + grid) % grid;
                    // Each point lies within ±jitter/2 of its cell centre; jitter 0.7 with cell 8
                    // allows up to 2.8 pixels of offset.
                    float px = cx * cell + cell * (0.5f + (H(wx, wy, s) - 0.5f) * jitter);
                    float py = cy * cell + cell * (0.5f + (H(wx, wy, s + 7) - 0.5f) * jitter);
                    float dx = px - (x + 0.5f), dy = py - (y + 0.5f);
                    float d = Mathf.Sqrt(dx * dx + dy * dy);
                    // Tracks the nearest (d1) and second-nearest (d2) distances in pixels; id is
                    // the wrapped index of the nearest cell, so edge-crossing copies of one cell
                    // share an id.
                    if (d < d1) { d2 = d1; d1 = d; id = wx + wy * grid; }
                    else if (d < d2) d2 = d;
                }
        }

        /// <summary>
        /// Indexed by the CoatPattern value, so every pattern used must have an int value from 0 to
        /// 6.
        /// </summary>
        static readonly Texture2D[] texCache = new Texture2D[7];

        public static Texture2D PatternTex(CoatPattern p)
        {
            int pi = (int)p;
            if (texCache[pi] != null) return texCache[pi];

            Texture2D t = new Texture2D(TexN, TexN, TextureFormat.RGBA32, false, false);
            // Point filtering keeps texels crisp; Repeat wrapping relies on the wrapped noise to
            // hide seams.
            t.filterMode = FilterMode.Point; t.wrapMode = TextureWrapMode.Repeat;
            // HideAndDontSave keeps the cached texture out of the hierarchy and saved scenes and
            // stops unused-asset unloading from destroying it.
            t.hideFlags = HideFlags.HideAndDontSave; t.name = "Pelo_" + p;
            Color32[] px = new Color32[TexN * TexN];
            // Each pattern gets its own seed, 11 + 31 × index, so the patterns are not correlated.
            int s = 11 + pi * 31;

            for (int yi = 0; yi < TexN; yi++)
            {
                // grã do pelo: cada faixa horizontal desloca em conjunto
                int rowW = (int)(H(0, yi, s + 3) * 4f);
                for (int xi = 0; xi < TexN; xi++)
                {
                    // --- valor: grã do pelo + micro-detalhe ---
                    float v;
                    float mask = 0f;
                    if (p == CoatPattern.Hair)
                    {
                        // pelo individual preto/branco: um fio por coluna
                        v = 0.30f + H(xi, 0, s) * 0.40f;
                        v += (VNoise(xi, yi, 16, s + 5) - 0.5f) * 0.25f;
                        if (H(xi, 1, s) > 0.82f) v *= 0.62f;          // fio escuro
                        if (H(xi, yi / 8, s + 9) > 0.93f) v += 0.12f; // fio claro
                    }
                    else
                    {
                        // Dividing by 4 groups four columns into one hashed strand per row, and
                        // each term is centred on zero around the 0.5 base.
                        float grain = (H(Wrap(xi + rowW) / 4, yi, s) - 0.5f) * 0.24f;   // fios por linha
                        float fiber = (H(xi, yi, s + 1) - 0.5f) * 0.08f;                 // pelo individual
                        float soft = (VNoise(xi, yi, 16, s + 2) - 0.5f) * 0.14f;         // maciez
                        v = 0.5f + grain + fiber + soft;
                    }

                    switch (p)
                    {
                        case CoatPattern.Dapple:
                        {
                            // manchas redondas em células irregulares
                            Cells(xi, yi, 8, s + 20, 0.7f, out float f1, out float f2, out int id);
                            float thr = 2.4f + H(xi / 8, yi / 8, s + 21) * 0.9f;
                            // Solid spot inside a per-8×8-block radius of 2.4..3.3 pixels, a
                            // half-strength rim one pixel wider, and no pattern elsewhere.
                            mask = f1 < thr ? 0.85f : (f1 < thr + 1f ? 0.4f : 0);
                            if (f2 - f1 < 1.2f) v -= 0.08f; // costura entre células
                        }
                            break;
                        case CoatPattern.Pinto:
                        {
                            // Pampa: manchas grandes de ruído suavizado e irregular
                            float n = VNoise(xi, yi, 32, s + 30) * 0.65f + VNoise(xi, yi, 16, s + 31) * 0.25f + VNoise(xi, yi, 4, s + 32) * 0.1f;
                            mask = n > 0.53f ? 1f : 0f;
                        }
                            break;
                        case CoatPattern.Spots:
                        {
                            Cells(xi, yi, 8, s + 40, 0.8f, out float f1, out _, out int id);
                            // Radius 1.3..2.7 pixels per cell, and about 62% of cells have a spot
                            // at all.
                            float r2 = 1.3f + H(id, 3, s + 41) * 1.4f; // raio da mancha
                            bool keep = H(id, 5, s + 42) < 0.62f;      // algumas células sem mancha
                            mask = (keep && f1 < r2) ? 1f : 0f;
                        }
                            break;
                        case CoatPattern.Rosette:
                        {
                            Cells(xi, yi, 8, s + 50, 0.6f, out float f1, out _, out int id);
                            float outer = 2.6f + H(id, 2, s + 51) * 0.8f;
                            // anel com falhas e centro preenchido de leve
                            bool hole = H(xi / 2 + id * 5, yi / 2, s + 52) > 0.8f;
                            // With outer = 3.0, the ring covers distances 1.8..3.4 except where a
                            // 2×2-block hash exceeds 0.8; the inside under 1.8 gets a faint 0.3
                            // mask.
                            if (f1 > outer - 1.2f && f1 < outer + 0.4f && !hole) mask = 1f;
                            else if (f1 < outer - 1.2f) mask = 0.3f;
                        }
                            break;
                        case CoatPattern.Scales:
                        {
                            Cells(xi, yi, 8, s + 60, 0.5f, out float f1, out float f2, out int id);
                            // Scales replace the fur grain with one brightness per cell,
                            // 0.45..0.65, plus slight noise, and mark outlines where the pixel is
                            // nearly equidistant from two points.
                            v = 0.45f + H(id, 1, s + 61) * 0.20f + (H(xi, yi, s + 62) - 0.5f) * 0.05f;
                            mask = (f2 - f1 < 1.1f) ? 0.9f : 0f; // contorno da escama
                        }
                            break;
                    }

                    // Row-major from the bottom row as SetPixels32 expects: red holds brightness,
                    // green the mask, blue is unused and alpha is opaque; Plain and Hair keep a
                    // zero mask.
                    px[yi * TexN + xi] = new Color32((byte)(Mathf.Clamp01(v) * 255f), (byte)(Mathf.Clamp01(mask) * 255f), 0, 255);
                }
            }
            t.SetPixels32(px);
            // No mipmaps, and the CPU copy is released, so the cached texture cannot be read back
            // or edited later.
            t.Apply(false, true);
            texCache[pi] = t;
            return t;
        }

        // ------------------------------------------------------------ materiais pelo

        static long Pack(Color c) { Color32 c32 = c; return ((long)c32.r << 16) | ((long)c32.g << 8) | c32.b; }
        static Shader furShader; static bool furTried;
        public static bool FurOk
        {
            get
            {
                // The lookup runs once; if no usable shader is found, FurOk stays false for the
                // rest of the run.
                if (!furTried)
                {
                    furTried = true;
                    // Tries a shader from Resources first, then by name, and accepts it only if
                    // the current GPU supports it.
                    Shader s = Resources.Load<Shader>("RennemexFurVoxel");
                    if (s == null) s = Shader.Find("Rennemex/FurVoxel");
                    furShader = (s != null && s.isSupported) ? s : null;
                }
                return furShader != null;
            }
        }

        static readonly Dictionary<long, Material> matCache = new Dictionary<long, Material>();

        /// <summary>Material de pelo: a textura é compartilhada por padrão.
        /// kind: 0 corpo denso, 1 crina/rabo grossos, 2 pelo individual (preto/branco).</summary>
        public static Material Fur(Color c, Color pat, CoatPattern p, int kind)
        {
            // Callers must handle null, which is returned whenever the fur shader is missing.
            if (!FurOk) return null;
            if (kind == 2) p = CoatPattern.Hair;
            // Places the two colors in bit ranges 26..49 and 2..25, with pattern and kind shifted
            // above them, all combined with XOR into one cache key.
            long key = (Pack(c) << 26) ^ (Pack(pat) << 2) ^ ((long)(byte)p << 52) ^ ((long)kind << 58);
            Material m;
            // The null check also catches cached materials that Unity has destroyed, rebuilding
            // them.
            if (matCache.TryGetValue(key, out m) && m != null) return m;

            m = new Material(furShader) { color = c, name = "Pelo" };
            m.mainTexture = PatternTex(p);
            m.SetColor("_PatColor", pat);
            m.SetFloat("_TexN", TexN);
            switch (kind)
            {
                case 0: // corpo
                    m.SetFloat("_Back", 0.12f);
                    m.SetFloat("_Belly", 0.10f);
                    break;
                case 1: // juba/rabo
                    m.SetFloat("_Back", 0.05f);
                    m.SetFloat("_Belly", 0.04f);
                    break;
                default: // pelo individual
                    m.SetFloat("_Back", 0.04f);
                    m.SetFloat("_Belly", 0.00f);
                    m.SetFloat("_Sheen", 1f);
                    m.SetFloat("_Edge", 0.06f);
                    m.SetFloat("_Pixel", 0.022f);
                    m.SetFloat("_Glossiness", 0.18f);
                    break;
            }
            // Materials stay cached for the process lifetime; there is no removal.
            matCache[key] = m;
            return m;
        }
    }
}
