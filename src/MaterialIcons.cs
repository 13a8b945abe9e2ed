/*
 * Paints one 64x64 inventory icon per material on first request and caches it, then draws
 * inventory slots, halos and tooltips around those icons with the IMGUI API. Get clears a set of
 * shared static rasters, lets a per-material composition routine paint albedo, height, specular,
 * emission and fixed-light values into them, and hands them to Render, which lights the heightmap,
 * adds an outline, drop shadow, glow and sparks, and uploads the result as a texture. Since every
 * raster is static and shared, the steps must run as Clear, Paint, Render, one icon at a time on
 * one thread. Slot and Halo read rarity from the material tier and animate with unscaled time, and
 * Tooltip lays text out around a Slot.
 */
using UnityEngine;

namespace SelvaNex
{
    // Ícones de material gerados em runtime para o inventário, em pixel art 64x64:
    // contornos escuros, sombreamento por heightmap com poucos níveis de luz e silhueta reconhecível.
    // Cada material tem uma composição própria, não só a cor de "minério".
    public static class MaterialIcons
    {
        /// <summary>
        /// Side length of every painted icon in pixels; all rasters below hold S*S cells in
        /// row-major order with y growing downward, so cell (x, y) is at index y*S + x.
        /// </summary>
        public const int S = 64;

        /// <summary>
        /// One texture slot per material index, filled lazily by Get; a null entry means that icon
        /// has not been painted yet.
        /// </summary>
        private static Texture2D[] cache;
        /// <summary>
        /// Cached tooltip sub-lines, built together on first use and rebuilt whenever the material
        /// count no longer matches the array length.
        /// </summary>
        private static string[] subLine;
        /// <summary>
        /// Halo color for the icon being painted, read by Render; composition routines and Get may
        /// both set it before Render runs.
        /// </summary>
        private static Color glowCol;
        /// <summary>
        /// Halo strength for the icon being painted; Clear resets it to 0, and while it stays 0
        /// Render skips the whole glow blur.
        /// </summary>
        private static float glowAmt;
        /// <summary>
        /// Ray textures and the small star texture used by Slot and Corners, created lazily on
        /// first use and kept for reuse.
        /// </summary>
        private static Texture2D rayA, rayB, starTex;
        /// <summary>
        /// Tooltip text styles, created on the first Tooltip call because GUI.skin is only usable
        /// while the GUI is running.
        /// </summary>
        private static GUIStyle tipWhat, tipWhere;

        /// <summary>
        /// Rarity names indexed by the value Grade returns, 0 through 5.
        /// </summary>
        public static readonly string[] GradeNames =
            { "Comum", "Incomum", "Raro", "Épico", "Lendário", "Celestial" };

        /// <summary>
        /// Fixed color used for grade 1 by both GradeColor and GradeColorStatic, in place of a
        /// RarityInfo entry.
        /// </summary>
        private static readonly Color Uncommon = new Color(0.50f, 0.85f, 0.54f);

        /// <summary>
        /// Item descriptions read by material index; Description and Tooltip fall back to an empty
        /// string for an index past the 30 entries.
        /// </summary>
        private static readonly string[] What =
        {
            "Gosma viscosa e translúcida de criaturas gelatinosas.",
            "Couro curtido e resistente, base de armaduras leves.",
            "Presa afiada de fera, usada em lâminas e adornos.",
            "Areia dourada que guarda o sopro do vento.",
            "Esporo venenoso que brilha no escuro.",
            "Cristal que nunca derrete, frio ao toque.",
            "Pedaço de tábua antiga com uma runa do trovão ainda acesa.",
            "Escama do Dragão do Trovão, dura como aço e cheia de faíscas.",
            "Vidro vulcânico negro, de corte muito afiado.",
            "Gema que parte a luz em todas as cores.",
            "Seiva endurecida das árvores gigantes da selva.",
            "Dobrão de ouro amaldiçoado de um tesouro afundado.",
            "Minério macio e avermelhado, o primeiro metal de todo ferreiro.",
            "Minério pesado, em camadas de ferro e ferrugem.",
            "Minério com fios de prata pura que brilham.",
            "Metal leve e frio, cortado por veios de luz azul.",
            "O metal mais duro que existe, vermelho como brasa fria.",
            "Geodo com cristais de luz de estrela por dentro.",
            "Cristal celestial que flutua sozinho.",
            "Sombra líquida presa num frasco.",
            "Carvão que queima para sempre sem se apagar.",
            "Pó mágico usado para criar e melhorar runas.",
            "Tora firme e clara de carvalho, boa para cabos e empunhaduras.",
            "Madeira avermelhada e cheirosa de pinheiro da neve, leve e resistente.",
            "Madeira escura das árvores ancestrais, dura e cheia de seiva roxa.",
            "Madeira branca dos elfos, com veios de luz azul que nunca se apagam.",
            "Tronco fibroso de palmeira, flexível como uma corda de arco.",
            "Madeira que nasceu na lava: queima por dentro e não vira cinza.",
            "Lasca roxa de cristal rachado, com o vazio se mexendo por dentro. Abre uma fenda no Cristal da Corrupção.",
            "Esfera de energia do vazio, recolhida nas Corrupções Dimensionais. Pulsa como um coração."
        };

        /// <summary>
        /// Where each material comes from, read by material index like What; Source and Tooltip
        /// return an empty string past its 30 entries.
        /// </summary>
        private static readonly string[] Where =
        {
            "Cai de Totas e Goros nos prados.",
            "Cai de Javalis nos prados.",
            "Cai de Lobos Sombrios, Goblins e Arvoredos nas florestas.",
            "Cai de Escorpiões, Golens de Areia e Cactos Andantes no deserto.",
            "Cai de Cogumelos Venenosos, Sapos Gigantes e Olhudos no pântano.",
            "Cai de Yetis, Espíritos de Gelo e Flocos de Neve; às vezes sai ao minerar.",
            "Cai de Cavaleiros do Trovão, Sentinelas Rúnicas e Mímicos nas ruínas; às vezes sai ao minerar.",
            "Cai de Raijorn, o Dragão do Trovão.",
            "Cai de Golens de Magma e Salamandras na ilha vulcânica.",
            "Cai de Golens de Cristal e Espíritos Prismáticos; também vem de tesouros do mar.",
            "Cai de Sapos Venenosos e Goblins da Selva; também vem de tesouros do mar.",
            "Cai de Esqueletos Piratas e Fantasmas do Mar; também vem de tesouros do mar.",
            "Minerado em veios nos prados e nas florestas.",
            "Minerado em veios nas florestas, no deserto e no pântano.",
            "Minerado em veios no pântano, nos picos gelados e na selva.",
            "Minerado nos picos gelados, ruínas, selva e ilha de cristal; também vem de mergulhos.",
            "Minerado nas ruínas, na ilha vulcânica e na enseada pirata; chefes também deixam cair.",
            "Minerado na ilha de cristal e no Reino Corrompido; gema rara ao minerar.",
            "Vem do Reino Corrompido e de chefes poderosos.",
            "Recompensa de masmorras e raids.",
            "Minerado em veios na ilha vulcânica.",
            "Vem de reciclar ou desmontar equipamentos.",
            "Cortada das árvores de lenha nos prados (e nas ruínas).",
            "Cortada dos pinheiros de lenha nos picos gelados e nos Alpes.",
            "Cortada das árvores de lenha da floresta sombria e do pântano.",
            "Cortada das árvores élficas no vale dos elfos (lenhador nível 15).",
            "Cortada das palmeiras de lenha nas praias, ilhas e na selva.",
            "Cortada das árvores de brasa da ilha vulcânica (lenhador nível 20). Rara e perigosa.",
            "Cai de monstros (raro), épicos e chefes: quanto mais forte o inimigo, maior a chance.",
            "Recompensa do Chefe Corrupto nas Corrupções Dimensionais."
        };

        // ---------- raster de altura: composição pintada do ícone ----------

        private static readonly Color[] alb = new Color[S * S];
        /// <summary>
        /// Paint rasters: alb holds color and coverage (alpha above 0.01 counts as painted), hgt
        /// the relief that Render turns into normals, spc the specular strength and emi the
        /// emission weight; Put writes all of them together.
        /// </summary>
        private static readonly float[] hgt = new float[S * S];
        private static readonly float[] spc = new float[S * S];
        private static readonly float[] emi = new float[S * S];
        /// <summary>
        /// Render uses this value directly as the light level when it is 0 or more, which is how
        /// Poly facets keep a flat shade instead of being lit from the heightmap.
        /// </summary>
        private static readonly float[] flt = new float[S * S];   // luz da pintura, -1 = calculada pela iluminação 3D

        /// <summary>
        /// Render's coverage mask: 1 for painted cells and, after the outline pass, for outline
        /// cells too; it feeds the drop shadow and the glow blur.
        /// </summary>
        private static readonly float[] msk = new float[S * S];
        /// <summary>
        /// Scratch buffer reused three times inside Render: first as the outline flag, then as the
        /// shifted shadow source, then as the first glow blur output, so those passes must keep
        /// their order.
        /// </summary>
        private static readonly float[] bufA = new float[S * S];
        private static readonly float[] bufB = new float[S * S];
        private static readonly float[] shd = new float[S * S];
        /// <summary>
        /// Intermediate for Blur's horizontal pass; since Blur always writes it, it must never be
        /// passed to Blur as the destination.
        /// </summary>
        private static readonly float[] blurTmp = new float[S * S];

        /// <summary>
        /// Lit color of every cell plus the outline, before shadow, glow and sparks are composited
        /// under or over it.
        /// </summary>
        private static readonly Color[] fin = new Color[S * S];
        /// <summary>
        /// Final composited image in the same top-down layout; Blend writes the sparks into it and
        /// Render flips it into the texture.
        /// </summary>
        private static readonly Color[] res = new Color[S * S];

        // pós-processo: faíscas ficam acima do blur, para brilharem nítidas
        private static readonly System.Collections.Generic.List<Vector3> sparks = new System.Collections.Generic.List<Vector3>();
        /// <summary>
        /// Colors paired by position with the sparks list, which stores x, y and arm length; Spark
        /// appends to both so their counts stay equal.
        /// </summary>
        private static readonly System.Collections.Generic.List<Color> sparkCol = new System.Collections.Generic.List<Color>();

        // ---------- paleta por raridade ----------

        public static int Grade(int m)
        {
            // Grade is the material tier minus one, clamped to 0..5; for example tier 3 gives
            // grade 2, tier 9 gives 5, and an index outside the material list gives 0.
            return m < 0 || m >= Materials.Count ? 0 : Mathf.Clamp(Materials.Tier[m] - 1, 0, 5);
        }

        // cor da raridade; a celestial varia com o tempo
        public static Color GradeColor(int g, float t)
        {
            // Grade 2 maps to RarityInfo.Colors[1], grade 3 to Colors[2] and grade 4 to Colors[3];
            // grade 1 uses the local Uncommon color instead of a table entry.
            if (g <= 0)
                return RarityInfo.Colors[0];
            if (g == 1)
                return Uncommon;
            if (g >= 5)
                return ItemIcons.CelestialColor(t * 0.12f);
            return RarityInfo.Colors[g - 1];
        }

        // só no momento de pintar
        private static Color GradeColorStatic(int g)
        {
            // Same mapping as GradeColor for grades 0 to 4, but grade 5 and above read Colors[4]
            // instead of a time-based color, so a baked icon gets one fixed glow color.
            if (g <= 0)
                return RarityInfo.Colors[0];
            if (g == 1)
                return Uncommon;
            // tons vibrantes para o brilho, o halo e o traço
            return RarityInfo.Colors[Mathf.Min(g - 1, 4)];
        }

        public static string Description(int m)
        {
            // Returns an empty string instead of throwing for a negative index or one past the end
            // of What.
            return m >= 0 && m < What.Length ? What[m] : "";
        }

        public static string Source(int m)
        {
            // Mirrors Description but reads the Where table.
            return m >= 0 && m < Where.Length ? Where[m] : "";
        }

        public static string SubLine(int m)
        {
            // The array length is compared with Materials.Count so that a change in the material
            // list rebuilds every line; each line joins the grade name, the raw tier and a kind
            // word, with Ember counted as ore.
            if (subLine == null || subLine.Length != Materials.Count)
            {
                subLine = new string[Materials.Count];
                for (int i = 0; i < subLine.Length; i++)
                    subLine[i] = GradeNames[Grade(i)] + "  •  nível " + Materials.Tier[i] +
                                 "  •  " + (Materials.IsOre(i) || i == Materials.Ember ? "Minério" : Materials.IsWood(i) ? "Madeira" : "Material");
            }
            // Out-of-range indices get an empty string, matching Description and Source.
            return m >= 0 && m < subLine.Length ? subLine[m] : "";
        }

        public static Texture2D Get(int m)
        {
            // If the material count changes, a new empty array replaces the cache, so every icon
            // is painted again the next time it is asked for.
            if (cache == null || cache.Length != Materials.Count)
                cache = new Texture2D[Materials.Count];
            if (m < 0 || m >= cache.Length)
                return null;

            // A cached texture is returned as it is; painting only happens on the first request
            // for each material.
            Texture2D t = cache[m];
            if (t != null)
                return t;

            // Clear must come first because every raster is shared static state; Paint only writes
            // the cells it covers, and anything left from the previous icon would show up in this
            // one.
            Clear();
            Paint(m);
            int g = Grade(m);
            // From grade 2 up, the rarity glow replaces whatever glow the composition set: glowAmt
            // is 0.22 at grade 2, 0.30 at 3, 0.38 at 4 and 0.46 at 5.
            if (g >= 2)
            {
                // The static color is used because the texture is baked once and cannot follow the
                // time-based celestial color.
                glowCol = GradeColorStatic(g);
                glowAmt = 0.22f + 0.08f * (g - 2);
            }
            else if (glowAmt <= 0f && Materials.Glows(m))
            {
                // Low-grade materials that Materials.Glows marks get a faint halo in their own
                // color, but only when Paint set no glow of its own.
                glowCol = Materials.Colors[m];
                glowAmt = 0.20f;
            }
            // The elf wood keeps its own cyan glow at any grade and takes at least 0.24 strength,
            // even above a lower rarity glow.
            if (m == Materials.WdElf)
            {
                glowCol = H("7ad8ff");
                glowAmt = Mathf.Max(glowAmt, 0.24f);
            }

            // Render reads glowCol and glowAmt as they stand here, so any glow change must happen
            // before this call.
            t = Render();
            t.name = "MatIcon_" + m;
            cache[m] = t;
            return t;
        }

        private static void Clear()
        {
            // Every cell goes back to transparent, flat, dull and unlit; flt is reset to -1 so
            // cells fall back to heightmap lighting unless a Poly sets a fixed light.
            for (int i = 0; i < S * S; i++)
            {
                alb[i] = new Color(0f, 0f, 0f, 0f);
                hgt[i] = 0f;
                spc[i] = 0f;
                emi[i] = 0f;
                flt[i] = -1f;
            }
            sparks.Clear();
            sparkCol.Clear();
            // Resetting glowAmt here lets Get tell whether the composition asked for a glow of its
            // own.
            glowAmt = 0f;
        }

        // ---------- primitivos de pintura ----------

        // atalhos de cor
        private static Color H(string hex) { return VoxelFactory.Hex(hex); }
        /// <summary>
        /// Same as the one-argument H but overrides the alpha, which the compositions use for
        /// translucent goo, glass and ice.
        /// </summary>
        private static Color H(string hex, float a) { Color c = VoxelFactory.Hex(hex); c.a = a; return c; }

        private static float Hash(int x, int y, int s)
        {
            // Integer hash of a cell and a seed; the multiplications rely on unchecked int
            // wraparound, which is C#'s default, and the unsigned shifts mix the high bits down.
            int h = x * 374761393 + y * 668265263 + s * 1442695041;
            h = (h ^ (int)((uint)h >> 13)) * 1274126177;
            // Keeps the low 24 bits and divides by 2^24 - 1, so the result lies in 0..1 inclusive
            // and is the same on every run for the same inputs.
            return ((h ^ (int)((uint)h >> 16)) & 0xFFFFFF) / 16777215f;
        }

        private static float Noise(float x, float y, int s)
        {
            // Value noise: hashes the four corners of the unit cell around (x, y) and blends them
            // bilinearly.
            int ix = Mathf.FloorToInt(x);
            int iy = Mathf.FloorToInt(y);
            float fx = x - ix;
            float fy = y - iy;
            // Smoothstep weights 3f^2 - 2f^3 remove the visible creases that linear interpolation
            // leaves along cell borders.
            fx = fx * fx * (3f - 2f * fx);
            fy = fy * fy * (3f - 2f * fy);
            float a = Mathf.Lerp(Hash(ix, iy, s), Hash(ix + 1, iy, s), fx);
            float b = Mathf.Lerp(Hash(ix, iy + 1, s), Hash(ix + 1, iy + 1, s), fx);
            return Mathf.Lerp(a, b, fy);
        }

        private static float Fbm(float x, float y, int s)
        {
            // Three octaves at weights 0.6, 0.3 and 0.1, which add up to 1, so the result stays in
            // 0..1 like a single Noise call.
            return Noise(x, y, s) * 0.6f + Noise(x * 2.1f, y * 2.1f, s + 7) * 0.3f + Noise(x * 4.3f, y * 4.3f, s + 13) * 0.1f;
        }

        private static bool On(int x, int y)
        {
            // Out-of-bounds cells count as empty, so Mark and Hgt can probe neighbors at the image
            // border without their own bounds checks.
            return x >= 0 && y >= 0 && x < S && y < S && alb[y * S + x].a > 0.01f;
        }

        // pinta uma célula; fl = luz fixa (facetas planas); -1 = calculada pela iluminação 3D
        private static void Put(int x, int y, Color c, float h, float sp, float em, float fl)
        {
            // Out-of-range cells are dropped silently, so shapes may extend past the icon edge;
            // inside the image a Put overwrites every raster, which is why later shapes cover
            // earlier ones.
            if (x < 0 || y < 0 || x >= S || y >= S)
                return;
            int i = y * S + x;
            alb[i] = c;
            hgt[i] = h;
            spc[i] = sp;
            emi[i] = em;
            flt[i] = fl;
        }

        // mancha orgânica irregular: borda ondulada por ruído e relevo mais alto no meio
        private static void Blob(float cx, float cy, float rx, float ry, float rot, Color c,
                                 float lift, float dome, float rough, int seed, float sp = 0f, float em = 0f, float tex = 0.12f)
        {
            // Filled, rotated ellipse whose height is a hemisphere-like dome on top of a flat
            // lift; each covered cell is written with Put, so it overwrites what lies under it.
            float cr = Mathf.Cos(rot);
            float sr = Mathf.Sin(rot);
            // The noise can push the edge out by up to rough times the radius, so the scan box is
            // widened by that factor plus one pixel.
            float reach = Mathf.Max(rx, ry) * (1f + rough) + 1f;
            int x0 = Mathf.FloorToInt(cx - reach);
            int x1 = Mathf.CeilToInt(cx + reach);
            int y0 = Mathf.FloorToInt(cy - reach);
            int y1 = Mathf.CeilToInt(cy + reach);
            for (int py = y0; py <= y1; py++)
            {
                for (int px = x0; px <= x1; px++)
                {
                    float dx = px + 0.5f - cx;
                    float dy = py + 0.5f - cy;
                    // Rotates the cell offset into the ellipse's own axes and divides by the
                    // radii, so d is 1 exactly on the unperturbed edge.
                    float ex = (dx * cr + dy * sr) / rx;
                    float ey = (-dx * sr + dy * cr) / ry;
                    float d = Mathf.Sqrt(ex * ex + ey * ey);
                    if (rough > 0f && d > 0.0001f)
                    {
                        // borda ondulada pelo ruído, conforme a direção
                        float ang = ex / d;
                        // ang and rad hold the unit direction of the cell from the center, so the
                        // noise depends only on direction and the edge wobbles as a function of
                        // angle.
                        float rad = ey / d;
                        float nz = Noise(ang * 1.7f + seed * 3.1f, rad * 1.7f, seed) +
                                   0.5f * Noise(ang * 3.6f + seed * 1.3f, rad * 3.6f, seed + 5);
                        // nz lies in 0..1.5, so the divisor ranges over 1 - rough to 1 + rough;
                        // with rough 0.2 the edge sits between 0.8 and 1.2 radii depending on
                        // direction.
                        d /= 1f + rough * (nz / 1.5f - 0.5f) * 2f;
                    }
                    if (d > 1f)
                        continue;
                    // Height is lift at the edge and lift + dome at the center; a negative dome,
                    // as in the Estrelita cavity, makes the middle lower than the rim.
                    float h = lift + dome * Mathf.Sqrt(1f - d * d);
                    Color col = c;
                    if (tex > 0f)
                    {
                        // The brightness factor varies by up to plus or minus tex around 1; with
                        // the default 0.12 a cell ranges from 0.88 to 1.12 times the base color,
                        // and alpha stays unchanged.
                        float v = 1f + tex * (Fbm(px * 0.21f, py * 0.21f, seed) - 0.5f) * 2f;
                        col = new Color(c.r * v, c.g * v, c.b * v, c.a);
                    }
                    Put(px, py, col, h, sp, em, -1f);
                }
            }
        }

        // faixa com espessura que afina e alarga
        private static void Seg(float x0, float y0, float x1, float y1, float r0, float r1,
                                Color c, float lift, float dome, float sp = 0f, float em = 0f)
        {
            // Capsule from (x0, y0) to (x1, y1) whose radius goes linearly from r0 to r1; cells
            // get a rounded height profile across the stroke, painted with Put.
            float reach = Mathf.Max(r0, r1) + 1f;
            int xa = Mathf.FloorToInt(Mathf.Min(x0, x1) - reach);
            int xb = Mathf.CeilToInt(Mathf.Max(x0, x1) + reach);
            int ya = Mathf.FloorToInt(Mathf.Min(y0, y1) - reach);
            int yb = Mathf.CeilToInt(Mathf.Max(y0, y1) + reach);
            float vx = x1 - x0, vy = y1 - y0;
            float l2 = vx * vx + vy * vy;
            for (int py = ya; py <= yb; py++)
            {
                for (int px = xa; px <= xb; px++)
                {
                    float dx = px + 0.5f - x0;
                    float dy = py + 0.5f - y0;
                    // t is the projection of the cell onto the segment, clamped to 0..1, which
                    // rounds off the ends; a zero-length segment falls back to t = 0 and draws a
                    // disk.
                    float t = l2 > 0.0001f ? Mathf.Clamp01((dx * vx + dy * vy) / l2) : 0f;
                    float ex = dx - vx * t;
                    float ey = dy - vy * t;
                    float d = Mathf.Sqrt(ex * ex + ey * ey);
                    // The radius never drops below half a pixel, so a tapering end that reaches
                    // zero still leaves a visible tip.
                    float r = Mathf.Max(0.5f, Mathf.Lerp(r0, r1, t));
                    if (d > r)
                        continue;
                    float nd = d / r;
                    Put(px, py, c, lift + dome * Mathf.Sqrt(1f - nd * nd), sp, em, -1f);
                }
            }
        }

        // caminho curvo com espessura afinando (gavinhas 3D)
        private static void Curl(float x, float y, float ang, float len, float bend,
                                 float r0, float r1, Color c, float lift, float sp, float em, bool mark = false)
        {
            // Splits the path into pieces of at most 1.5 pixels and at least 2 steps; for len 22
            // that is ceil(14.67) = 15 steps of about 1.47 pixels.
            int steps = Mathf.Max(2, Mathf.CeilToInt(len / 1.5f));
            float sl = len / steps;
            for (int k = 0; k < steps; k++)
            {
                float f0 = (float)k / steps;
                float f1 = (k + 1f) / steps;
                // Turning grows from 0.5 to almost 2 times bend per pixel along the path, so curls
                // tighten toward the tip; with bend 0.09 and len 22 the total turn is about 2.4
                // radians.
                ang += bend * (0.5f + 1.5f * f0) * sl;
                float nx = x + Mathf.Cos(ang) * sl;
                float ny = y + Mathf.Sin(ang) * sl;
                float ra = Mathf.Lerp(r0, r1, f0);
                float rb = Mathf.Lerp(r0, r1, f1);
                // In mark mode the pieces are drawn with Mark, which only recolors cells already
                // painted, so the swirl stays inside the shape under it; otherwise Seg paints new
                // cells anywhere.
                if (mark)
                    Mark(x, y, nx, ny, (ra + rb) * 0.5f, c, 0.6f, sp, em);
                else
                    Seg(x, y, nx, ny, ra, rb, c, lift, Mathf.Max(ra, rb) * 0.8f, sp, em);
                x = nx;
                y = ny;
            }
        }

        // paridade ray-casting
        private static bool Inside(float x, float y, float[] p)
        {
            // Even-odd ray casting: p holds x, y pairs, and the point is inside when a ray to its
            // right crosses the outline an odd number of times.
            bool inside = false;
            int n = p.Length / 2;
            for (int i = 0, j = n - 1; i < n; j = i++)
            {
                float xi = p[i * 2], yi = p[i * 2 + 1];
                float xj = p[j * 2], yj = p[j * 2 + 1];
                // The division is only reached when the edge spans y, which means yi and yj
                // differ, so it never divides by zero.
                if ((yi > y) != (yj > y) && x < (xj - xi) * (y - yi) / (yj - yi) + xi)
                    inside = !inside;
            }
            return inside;
        }

        // faceta poligonal plana: bright é a luz fixa da faceta, com uma leve variação por pixel
        private static void Poly(Color c, float bright, float lift, float em, params float[] p)
        {
            // Finds the bounding box of the polygon, then tests each cell center with Inside; 999
            // and -999 seed the min and max for any coordinates inside the icon.
            float xa = 999f, xb = -999f, ya = 999f, yb = -999f;
            for (int i = 0; i < p.Length; i += 2)
            {
                xa = Mathf.Min(xa, p[i]);
                xb = Mathf.Max(xb, p[i]);
                ya = Mathf.Min(ya, p[i + 1]);
                yb = Mathf.Max(yb, p[i + 1]);
            }
            for (int py = Mathf.FloorToInt(ya); py <= Mathf.CeilToInt(yb); py++)
            {
                for (int px = Mathf.FloorToInt(xa); px <= Mathf.CeilToInt(xb); px++)
                {
                    if (!Inside(px + 0.5f, py + 0.5f, p))
                        continue;
                    // Writes bright as a fixed light with plus or minus 3 percent per-cell hash
                    // jitter, so the facet is shaded flat while Render ignores the heightmap
                    // there; specular is forced to 0.
                    float v = bright * (1f + 0.06f * (Hash(px, py, 77) - 0.5f));
                    Put(px, py, c, lift, 0f, em, v);
                }
            }
        }

        // traço por cima do preenchimento (veios, reflexos, bordas): o relevo existente é preservado
        private static void Mark(float x0, float y0, float x1, float y1, float r, Color c,
                                 float dh, float sp = -1f, float em = -1f)
        {
            // Stroke of radius r that only touches cells already painted, so detail never extends
            // the silhouette.
            float reach = r + 1f;
            int xa = Mathf.FloorToInt(Mathf.Min(x0, x1) - reach);
            int xb = Mathf.CeilToInt(Mathf.Max(x0, x1) + reach);
            int ya = Mathf.FloorToInt(Mathf.Min(y0, y1) - reach);
            int yb = Mathf.CeilToInt(Mathf.Max(y0, y1) + reach);
            float vx = x1 - x0, vy = y1 - y0;
            float l2 = vx * vx + vy * vy;
            for (int py = ya; py <= yb; py++)
            {
                for (int px = xa; px <= xb; px++)
                {
                    // Skipping unpainted cells is why every composition paints bodies before
                    // veins, spots and highlights.
                    if (!On(px, py))
                        continue;
                    float dx = px + 0.5f - x0;
                    float dy = py + 0.5f - y0;
                    float t = l2 > 0.0001f ? Mathf.Clamp01((dx * vx + dy * vy) / l2) : 0f;
                    float ex = dx - vx * t;
                    float ey = dy - vy * t;
                    if (ex * ex + ey * ey > r * r)
                        continue;
                    int i = py * S + px;
                    // Color is replaced but alpha only grows, so an opaque mark on translucent goo
                    // raises coverage while a faint mark never makes a cell more transparent.
                    alb[i] = new Color(c.r, c.g, c.b, Mathf.Max(alb[i].a, c.a));
                    // Height is added, not set, so overlapping strokes stack: cells near a vertex
                    // shared by two consecutive Path segments get dh twice. A negative dh carves a
                    // groove that Render shades as a dent.
                    hgt[i] += dh;
                    if (sp >= 0f)
                        spc[i] = sp;
                    if (em >= 0f)
                        emi[i] = em;
                }
            }
        }

        private static void Spot(float x, float y, float r, Color c, float dh, float sp = -1f, float em = -1f)
        {
            // A zero-length Mark, which Mark's fallback turns into a disk of radius r.
            Mark(x, y, x, y, r, c, dh, sp, em);
        }

        private static void Path(float r, Color c, float dh, float sp, float em, params float[] p)
        {
            // Draws one Mark per consecutive pair of points; p needs at least 4 values, and fewer
            // draws nothing.
            for (int i = 0; i + 3 < p.Length; i += 2)
                Mark(p[i], p[i + 1], p[i + 2], p[i + 3], r, c, dh, sp, em);
        }

        private static void Ring(float cx, float cy, float rx, float ry, float r, Color c, float dh, float em = -1f)
        {
            // Approximates an ellipse outline with 28 Mark segments, so like Mark it only shows
            // over cells already painted.
            const int SEG = 28;
            for (int i = 0; i < SEG; i++)
            {
                float a0 = i / (float)SEG * Mathf.PI * 2f;
                float a1 = (i + 1) / (float)SEG * Mathf.PI * 2f;
                Mark(cx + Mathf.Cos(a0) * rx, cy + Mathf.Sin(a0) * ry,
                    cx + Mathf.Cos(a1) * rx, cy + Mathf.Sin(a1) * ry, r, c, dh, -1f, em);
            }
        }

        // agulha facetada: corpo claro à esquerda e escuro à direita, ponta em duas facetas e aresta de luz
        private static void Crystal(float bx, float by, float tx, float ty, float w, Color c, float em,
                                    float tipLen = 1.3f, float lift = 6f)
        {
            // Needle from base (bx, by) to tip (tx, ty) built from four flat facets and an edge
            // highlight; a length under 0.01 draws nothing because the direction cannot be
            // normalized.
            float vx = tx - bx, vy = ty - by;
            float len = Mathf.Sqrt(vx * vx + vy * vy);
            if (len < 0.01f)
                return;
            vx /= len;
            vy /= len;
            float nx = -vy, ny = vx;
            // (ex, ey) is where the tip facets start, w * tipLen back from the tip; with w = 5 and
            // tipLen 1.3 the point is 6.5 pixels long.
            float ex = tx - vx * w * tipLen;
            float ey = ty - vy * w * tipLen;
            // lado esquerdo (luz) e direito (sombra) do corpo
            Poly(c, 1.08f, lift, em, bx - nx * w, by - ny * w, ex - nx * w, ey - ny * w, ex, ey, bx, by);
            Poly(c, 0.68f, lift, em, bx, by, ex, ey, ex + nx * w, ey + ny * w, bx + nx * w, by + ny * w);
            // ponta esquerda (reflexo)
            Poly(c, 1.40f, lift, em, ex - nx * w, ey - ny * w, tx, ty, ex, ey);
            // ponta direita (sombra)
            Poly(c, 0.92f, lift, em, ex, ey, tx, ty, ex + nx * w, ey + ny * w);
            // aresta cortante
            Color edge = new Color(Mathf.Lerp(c.r, 1f, 0.6f), Mathf.Lerp(c.g, 1f, 0.6f), Mathf.Lerp(c.b, 1f, 0.6f), Mathf.Max(c.a, 0.95f));
            Mark(ex, ey, tx, ty, 0.6f, edge, 0f);
        }

        private static void Spark(float x, float y, int size, Color c)
        {
            // Only records the spark; Render draws it on top after shadow and glow so the cross
            // stays sharp.
            sparks.Add(new Vector3(x, y, size));
            sparkCol.Add(c);
        }

        private static float Hgt(int x, int y)
        {
            // Unpainted or out-of-range neighbors read as height 0, so every silhouette edge gets
            // a strong slope and a shaded rim.
            return On(x, y) ? hgt[y * S + x] : 0f;
        }

        // blur em duas passagens com alcance configurável, para a sombra e o halo
        private static void Blur(float[] src, float[] dst, int r)
        {
            // Separable box blur: a horizontal pass into blurTmp, then a vertical pass into dst,
            // each averaging 2r+1 cells.
            float inv = 1f / (2 * r + 1);
            for (int y = 0; y < S; y++)
            {
                for (int x = 0; x < S; x++)
                {
                    float s = 0f;
                    for (int k = -r; k <= r; k++)
                    {
                        int xx = x + k;
                        if (xx >= 0 && xx < S)
                            s += src[y * S + xx];
                    }
                    // The sum is always divided by the full window even where it is cut by the
                    // image border, so blurred values fall off near the edges.
                    blurTmp[y * S + x] = s * inv;
                }
            }
            for (int y = 0; y < S; y++)
            {
                for (int x = 0; x < S; x++)
                {
                    float s = 0f;
                    for (int k = -r; k <= r; k++)
                    {
                        int yy = y + k;
                        if (yy >= 0 && yy < S)
                            s += blurTmp[yy * S + x];
                    }
                    dst[y * S + x] = s * inv;
                }
            }
        }

        private static Color Over(Color d, Color s)
        {
            // Standard non-premultiplied "over": s is drawn on top of d, and the color is divided
            // back by the combined alpha.
            float a = s.a + d.a * (1f - s.a);
            if (a <= 0.0001f)
                return new Color(0f, 0f, 0f, 0f);
            float da = d.a * (1f - s.a);
            return new Color((s.r * s.a + d.r * da) / a, (s.g * s.a + d.g * da) / a, (s.b * s.a + d.b * da) / a, a);
        }

        private static void Blend(int x, int y, Color c, float a)
        {
            // Cells outside the image and zero or negative alpha are skipped; the alpha passed in
            // overrides c.a before compositing onto res.
            if (x < 0 || y < 0 || x >= S || y >= S || a <= 0f)
                return;
            c.a = Mathf.Clamp01(a);
            res[y * S + x] = Over(res[y * S + x], c);
        }

        // ---------- iluminação 3D pela heightmap, contorno, sombra, halo e faíscas ----------

        private static Texture2D Render()
        {
            // Light comes from the upper left and toward the viewer, since image y grows downward.
            Vector3 L = new Vector3(-0.55f, -0.60f, 0.58f).normalized;
            // This local named H hides the H color method for the rest of Render, so no hex color
            // can be built inside this method.
            Vector3 H = (L + new Vector3(0f, 0f, 1f)).normalized;

            for (int py = 0; py < S; py++)
            {
                for (int px = 0; px < S; px++)
                {
                    int i = py * S + px;
                    Color a = alb[i];
                    // The mask uses the same 0.01 coverage threshold as On.
                    msk[i] = a.a > 0.01f ? 1f : 0f;
                    if (a.a <= 0.01f)
                    {
                        fin[i] = new Color(0f, 0f, 0f, 0f);
                        continue;
                    }
                    float light;
                    float spec = 0f;
                    // Fixed light from Poly takes priority and also skips specular, so flat facets
                    // never get a heightmap highlight.
                    if (flt[i] >= 0f)
                    {
                        light = flt[i];
                    }
                    else
                    {
                        // Central differences of height; Hgt returns 0 outside the drawing, so
                        // border cells see a steep drop.
                        float hx = (Hgt(px + 1, py) - Hgt(px - 1, py)) * 0.5f;
                        float hy = (Hgt(px, py + 1) - Hgt(px, py - 1)) * 0.5f;
                        // The 0.45 factor softens slopes; a surface rising toward the right tilts
                        // its normal toward -x, into the light, so it reads brighter.
                        Vector3 nm = new Vector3(-hx * 0.45f, -hy * 0.45f, 1f).normalized;
                        float nd = Mathf.Max(0f, Vector3.Dot(nm, L));
                        // Flat cells get light 0.40 + 0.95 * 0.58 = 0.95, which the 6-step
                        // rounding lifts to exactly 1, so flat faces show their pure albedo.
                        light = 0.40f + 0.95f * nd;
                        light = Mathf.Round(light * 6f) / 6f;
                        spec = Mathf.Pow(Mathf.Max(0f, Vector3.Dot(nm, H)), 22f) * spc[i];
                        // Specular snaps to quarter steps; on a flat cell with spc 1 the raw value
                        // is about 0.075, which rounds to 0, so only slopes facing the half vector
                        // shine.
                        spec = Mathf.Round(spec * 4f) / 4f;
                    }
                    Color c = new Color(a.r * light, a.g * light, a.b * light);
                    // Darker cells lose more red and green than blue, which tints shadows cool; at
                    // light 1 the term is 0 and leaves the color unchanged.
                    float ao = Mathf.Clamp01(1f - light) * 0.45f;
                    c.r *= 1f - ao * 0.24f;
                    c.g *= 1f - ao * 0.28f;
                    c.r += spec;
                    c.g += spec;
                    c.b += spec;
                    float em = emi[i];
                    // Emission blends toward a brightened albedo independent of the light, so
                    // glowing parts look lit even on shaded slopes.
                    if (em > 0f)
                        c = Color.Lerp(c, new Color(a.r * 1.15f + 0.08f, a.g * 1.15f + 0.08f, a.b * 1.15f + 0.08f), em);
                    c.r = Mathf.Clamp01(c.r);
                    c.g = Mathf.Clamp01(c.g);
                    c.b = Mathf.Clamp01(c.b);
                    // Specular and emission raise alpha, so highlights and glowing spots on
                    // translucent goo or glass appear more solid.
                    c.a = Mathf.Clamp01(Mathf.Max(a.a + spec * (1f - a.a), em * 0.9f));
                    fin[i] = c;
                }
            }

            // contorno escuro de 1 pixel em volta do desenho, tingido pela cor do corpo vizinho
            for (int y = 0; y < S; y++)
            {
                for (int x = 0; x < S; x++)
                {
                    int i = y * S + x;
                    // Only empty cells can become outline; painted cells are cleared in bufA so
                    // they are not counted twice.
                    if (msk[i] > 0f)
                    {
                        bufA[i] = 0f;
                        continue;
                    }
                    Color src = new Color(0f, 0f, 0f, 0f);
                    bool hit = false;
                    // Checks right, left, below, above in that order and takes the first neighbor
                    // with alpha over 0.2, which sets the outline tint; fainter neighbors produce
                    // no outline.
                    for (int k = 0; k < 4 && !hit; k++)
                    {
                        int x0 = x + (k == 0 ? 1 : (k == 1 ? -1 : 0));
                        int y0 = y + (k == 2 ? 1 : (k == 3 ? -1 : 0));
                        if (x0 >= 0 && y0 >= 0 && x0 < S && y0 < S && alb[y0 * S + x0].a > 0.2f)
                        {
                            hit = true;
                            src = alb[y0 * S + x0];
                        }
                    }
                    bufA[i] = hit ? 1f : 0f;
                    if (hit)
                        fin[i] = new Color(0.07f + src.r * 0.12f, 0.05f + src.g * 0.10f, 0.10f + src.b * 0.12f);
                }
            }

            // o contorno também entra na máscara
            for (int i = 0; i < S * S; i++)
                if (bufA[i] > 0f)
                    msk[i] = 1f;

            // sombra de contato, deslocada para baixo e para a direita
            for (int y = 0; y < S; y++)
            {
                for (int x = 0; x < S; x++)
                {
                    // Copies the mask shifted 2 pixels right and 3 down, so the shadow falls down
                    // and to the right, away from the light.
                    int x0 = x - 2;
                    int y0 = y - 3;
                    bufA[y * S + x] = x0 >= 0 && y0 >= 0 ? msk[y0 * S + x0] : 0f;
                }
            }
            // A radius-1 box blur softens the shadow edge into about a 3-pixel falloff.
            Blur(bufA, shd, 1);

            // Two radius-3 box passes give a soft, tent-shaped halo around the mask; with no glow
            // both passes are skipped.
            if (glowAmt > 0f)
            {
                Blur(msk, bufA, 3);
                Blur(bufA, bufB, 3);
            }

            for (int i = 0; i < S * S; i++)
            {
                Color d = new Color(0f, 0f, 0f, 0f);
                // Glow alpha is the blurred mask times glowAmt times 1.7, so a glowAmt of 0.30
                // gives at most about 0.51.
                if (glowAmt > 0f && bufB[i] > 0.01f)
                    d = Over(d, new Color(glowCol.r, glowCol.g, glowCol.b, Mathf.Clamp01(bufB[i] * glowAmt * 1.7f)));
                // Composite order is glow at the bottom, shadow on top of it, then the lit icon,
                // so the shadow darkens the glow rather than the other way round.
                if (shd[i] > 0.01f)
                    d = Over(d, new Color(0.02f, 0.02f, 0.05f, shd[i] * 0.40f));
                if (fin[i].a > 0f)
                    d = Over(d, fin[i]);
                res[i] = d;
            }

            // faíscas por cima: cruz de luz nítida
            for (int i = 0; i < sparks.Count; i++)
            {
                // Positions are rounded to whole pixels, and z holds the arm length as a float,
                // truncated back to an integer.
                int x = Mathf.RoundToInt(sparks[i].x);
                int y = Mathf.RoundToInt(sparks[i].y);
                int sz = (int)sparks[i].z;
                Color col = sparkCol[i];
                Blend(x, y, Color.white, 1f);
                for (int k = 1; k <= sz; k++)
                {
                    // Arm cells fade from white toward the spark color and lose alpha; with arm
                    // length 2 the two cells get f = 1/3 and 2/3, alpha 0.73 and 0.47.
                    float f = k / (float)(sz + 1);
                    Color ck = Color.Lerp(Color.white, col, f);
                    float a = 1f - f * 0.8f;
                    Blend(x + k, y, ck, a);
                    Blend(x - k, y, ck, a);
                    Blend(x, y + k, ck, a);
                    Blend(x, y - k, ck, a);
                }
                // Sparks of size 3 or more also get four diagonal pixels at alpha 0.55, which
                // makes a bigger star.
                if (sz >= 3)
                {
                    Color cd = Color.Lerp(Color.white, col, 0.5f);
                    Blend(x + 1, y + 1, cd, 0.55f);
                    Blend(x - 1, y + 1, cd, 0.55f);
                    Blend(x + 1, y - 1, cd, 0.55f);
                    Blend(x - 1, y - 1, cd, 0.55f);
                }
            }

            // Unity textures start at the bottom row, while painting uses y downward, so each row
            // is written to the mirrored row.
            Color32[] px32 = new Color32[S * S];
            for (int y = 0; y < S; y++)
                for (int x = 0; x < S; x++)
                    px32[(S - 1 - y) * S + x] = res[y * S + x];
            // Created with mipmaps and bilinear filtering so the icon scales down smoothly in
            // small slots.
            Texture2D t = new Texture2D(S, S, TextureFormat.RGBA32, true);
            t.filterMode = FilterMode.Bilinear;
            t.wrapMode = TextureWrapMode.Clamp;
            t.hideFlags = HideFlags.HideAndDontSave;
            t.SetPixels32(px32);
            // Apply with these arguments rebuilds the mip chain and frees the CPU copy, so the
            // pixels cannot be read back from this texture afterward.
            t.Apply(true, true);
            return t;
        }

        // ---------- composições ----------

        private static void Paint(int m)
        {
            // Chooses the composition by material id; each routine only writes the paint rasters
            // and may set glowCol or glowAmt, and materials without a case get a plain rough blob
            // in their list color.
            switch (m)
            {
                case Materials.Goo: Gosma(); break;
                case Materials.Leather: Couro(); break;
                case Materials.Fang: Presa(); break;
                case Materials.MagicDust: AreiaMagica(); break;
                case Materials.Spore: Esporo(); break;
                case Materials.IceCrystal: CristalGelo(); break;
                case Materials.RunicShard: FragmentoRunico(); break;
                case Materials.Scale: EscamaDragao(); break;
                case Materials.Obsidian: Obsidiana(); break;
                case Materials.Prism: CristalPrismatico(); break;
                case Materials.Resin: ResinaSelva(); break;
                case Materials.Coin: MoedaPirata(); break;
                case Materials.Copper: Cobre(); break;
                case Materials.Iron: Ferro(); break;
                case Materials.Silver: Prata(); break;
                case Materials.Mithril: Mitril(); break;
                case Materials.Adamantite: Adamantita(); break;
                case Materials.Starite: Estrelita(); break;
                case Materials.Celestium: Celestium(); break;
                case Materials.DarkEssence: EssenciaSombria(); break;
                case Materials.Ember: BrasaEterna(); break;
                case Materials.RunePowder: PoDeRuna(); break;
                // The six woods share Tora and differ only in colors, seed and kind; the kind
                // number picks the detail, matching the list in Tora's comment.
                case Materials.WdOak: Tora(H("7a5232"), H("4e321e"), H("e0b070"), H("a8763e"), 221, 0); break;
                case Materials.WdPine: Tora(H(""), H(""), H("f0cc90"), H("c08a50"), 222, 1); break;
                case Materials.WdEbony: Tora(H(""), H("24182e"), H("a888b8"), H(""), 223, 2); break;
                case Materials.WdElf: Tora(H(""), H(""), H(""), H("5ad0ff"), 224, 3); break;
                case Materials.WdPalm: Tora(H("c8a46a"), H(""), H(""), H("c8a46a"), 225, 4); break;
                case Materials.WdMagma: Tora(H(""), H("140a08"), H(""), H(""), 226, 5); break;
                case Materials.CorruptedShard: FragmentoCorrupto(); break;
                case Materials.DimOrb: OrbeDimensional(); break;
                default:
                    // The index clamp keeps the color lookup inside the list even for ids that
                    // have no composition.
                    Blob(32f, 38f, 18f, 15f, 0f, Materials.Colors[Mathf.Clamp(m, 0, Materials.Count - 1)], 0f, 10f, 0.2f, m, 0.3f);
                    break;
            }
        }

        // Gosma viscosa: poça, corpo com um bico no alto e pingos escorrendo
        private static void Gosma()
        {
            // Alpha below 1 keeps the goo translucent, and the high specular on every part gives
            // it a wet shine.
            Color g = H("6fd65a", 0.84f);
            Blob(32f, 51f, 23f, 6f, 0f, g, 0f, 2.5f, 0.3f, 1, 0.8f, 0.05f, 0.04f);
            Blob(32f, 40f, 17f, 14f, 0f, g, 1f, 12f, 0.06f, 2, 1.0f, 0.05f, 0.04f);
            Seg(32f, 31f, 31f, 16f, 9.5f, 3f, g, 3f, 8f, 1f, 0.05f);
            Seg(47f, 46f, 48f, 54f, 2.2f, 1.6f, g, 0.5f, 2f, 1f, 0.05f);
            Seg(18f, 47f, 16f, 53f, 1.8f, 1.3f, g, 0.5f, 2f, 1f, 0.05f);
            // miolo mais escuro
            Spot(36f, 44f, 6.5f, H("3f9a3a", 0.9f), -0.5f, -1f, -1f);
            Spot(37f, 45f, 3.5f, H("2f7a30", 0.92f), -0.5f, -1f, -1f);
            // bolhas
            Spot(25f, 46f, 2.8f, H("c8ffb8", 0.9f), 1.2f, 1f, -1f);
            // The smaller spot in the body color covers the middle of the light bubble, leaving
            // only a bright ring.
            Spot(25f, 46f, 1.6f, H("6fd65a", 0.84f), 0f, -1f, -1f);
            Spot(36f, 31f, 1.3f, H("c8ffb8", 0.9f), 1.0f, 1f, -1f);
            Spot(33f, 51f, 1.6f, H("c8ffb8", 0.9f), 0.8f, 1f, -1f);
            Spot(42f, 47f, 1.1f, H("c8ffb8", 0.9f), 0.6f, 1f, -1f);
            // reflexo
            Mark(23f, 36f, 25f, 30f, 1.8f, H("f4fff0", 0.98f), 1.0f, 1f, 0.7f);
            Spot(29f, 22f, 1.2f, H("f4fff0", 0.98f), 1.0f, 1f, 0.7f);
            Spark(24f, 31f, 2, H(""));
        }

        // Couro curtido: peça de couro com abas, costuras e pesponto
        private static void Couro()
        {
            // abas da pele e o corpo
            Color ck = H("");
            // The flaps are drawn first so the larger body blob covers their inner ends and only
            // the tips stick out.
            Blob(12f, 24f, 6f, 4f, 0.7f, ck, 0f, 3f, 0.3f, 12, 0.12f, 0f, 0.2f);
            Blob(12f, 50f, 6f, 4f, -0.7f, ck, 0f, 3f, 0.3f, 13, 0.12f, 0f, 0.2f);
            Blob(52f, 48f, 6f, 4f, 0.7f, ck, 0f, 3f, 0.3f, 14, 0.12f, 0f, 0.2f);

            Blob(31f, 36f, 23f, 17f, -0.12f, ck, 0f, 5f, 0.2f, 11, 0.12f, 0f, 0.2f);
            Poly(H("c48e62"), 1.08f, 6f, 0f, 37f, 17f, 53f, 21f, 45f, 34f);
            Mark(37f, 17f, 45f, 34f, 1.0f, H(""), -1f, -1f, -1f);
            Mark(46f, 22f, 47f, 28f, 0.7f, H("d8a678"), 0f, -1f, -1f);
            // pesponto tracejado em volta
            const int SEG = 34;
            // Steps i by 2 over 34 ellipse segments, drawing every other one, which gives 17
            // dashes; the ellipse is rotated by -0.12 like the body.
            for (int i = 0; i < SEG; i += 2)
            {
                float a0 = i / (float)SEG * Mathf.PI * 2f;
                float a1 = (i + 1) / (float)SEG * Mathf.PI * 2f;
                float cr = Mathf.Cos(-0.12f), sr = Mathf.Sin(-0.12f);
                float e0x = Mathf.Cos(a0) * 18f, e0y = Mathf.Sin(a0) * 12.5f;
                float e1x = Mathf.Cos(a1) * 18f, e1y = Mathf.Sin(a1) * 12.5f;
                float x0 = 31f + e0x * cr - e0y * sr, y0 = 36f + e0x * sr + e0y * cr;
                float x1 = 31f + e1x * cr - e1y * sr, y1 = 36f + e1x * sr + e1y * cr;
                // Dashes that start in the upper-right area are skipped, which is where the
                // folded-flap polygon sits, so the stitching stops at the fold.
                if (x0 > 38f && y0 < 30f)
                    continue;
                Mark(x0, y0, x1, y1, 0.75f, H("f0dcae"), 0.8f, 0.2f, -1f);
            }
            // vincos
            Path(0.6f, H("5e3826"), -0.6f, -1f, -1f, 18f, 40f, 24f, 43f, 29f, 42f);
            Path(0.6f, H("5e3826"), -0.6f, -1f, -1f, 30f, 30f, 34f, 33f);
            // manchinhas do couro
            for (int i = 0; i < 14; i++)
            {
                // Positions come from Hash with a fixed seed, so the spots land in the same places
                // on every run.
                float x = 14f + Hash(i, 1, 31) * 34f;
                float y = 25f + Hash(i, 2, 31) * 22f;
                Spot(x, y, 0.5f, H("6a4230"), -0.3f, -1f, -1f);
            }
        }

        // Presa: dois caninos curvos, um menor atrás
        private static void Presa()
        {
            // The smaller fang is drawn first so the larger one, painted later with Put, covers it
            // where they overlap.
            FangCurve(13f, 22f, 26f, 30f, 22f, 50f, 5.5f, H("d8ceb4"), H(""), 1);
            FangCurve(24f, 12f, 48f, 22f, 38f, 56f, 8.5f, H("f0ead8"), H("a07a5a"), 2);
            // anéis do esmalte no canino maior
            for (int i = 1; i < 4; i++)
            {
                // Enamel bands at t = 0.2, 0.4 and 0.6 along the curve; their half-width shrinks
                // with the fang, e.g. at t = 0.2 it is (8.5 - 1.5) * 0.8 = 5.6.
                float t = i / 5f;
                Vector2 p = Bez(24f, 12f, 48f, 22f, 38f, 56f, t);
                float r = Mathf.Lerp(8.5f, 1f, t) * 0.8f;
                Mark(p.x - r, p.y - 1.5f, p.x + r, p.y + 1.5f, 0.45f, H(""), -0.2f, -1f, -1f);
            }
            // brilho no gume
            for (int i = 1; i < 8; i++)
            {
                // Ten steps along the curve, offset toward the right edge by a fraction of the
                // local radius, form the gleam along the cutting side.
                Vector2 a = Bez(24f, 12f, 48f, 22f, 38f, 56f, i / 10f);
                Vector2 b = Bez(24f, 12f, 48f, 22f, 38f, 56f, (i + 1) / 10f);
                float r = Mathf.Lerp(8.5f, 1f, i / 10f) * 0.45f;
                Mark(a.x + r, a.y - r * 0.4f, b.x + r, b.y - r * 0.4f, 0.8f
                    , H(""), 0.4f, 0.8f, -1f);
            }
            Spark(42f, 44f, 2, H(""));
        }

        private static Vector2 Bez(float x0, float y0, float x1, float y1, float x2, float y2, float t)
        {
            // Quadratic Bezier point at t between 0 and 1: the curve starts at (x0, y0), bends
            // toward (x1, y1) and ends at (x2, y2).
            float u = 1f - t;
            return new Vector2(
                u * u * x0 + 2 * u * t * x1 + t * t * x2,
                u * u * y0 + 2 * u * t * y1 + t * t * y2);
        }

        // canino que afunila até uma ponta fina, com a raiz na base
        private static void FangCurve(float x0, float y0, float x1, float y1, float x2, float y2, float r, Color c, Color root, int seed)
        {
            // Chains 48 Seg pieces along the curve; the radius falls from r to 0.8 with a 1.3
            // power, so it stays wide longer before narrowing to the point.
            const int SEG = 48;
            for (int i = 0; i < SEG; i++)
            {
                Vector2 p = Bez(x0, y0, x1, y1, x2, y2, i / (float)SEG);
                Vector2 q = Bez(x0, y0, x1, y1, x2, y2, (i + 1) / (float)SEG);
                float ra = Mathf.Lerp(r, 0.8f, Mathf.Pow(i / (float)SEG, 1.3f));
                float rb = Mathf.Lerp(r, 0.8f, Mathf.Pow((i + 1) / (float)SEG, 1.3f));
                Seg(p.x, p.y, q.x, q.y, ra, rb, c, 2f, ra * 0.9f, 0.5f);
            }
            // The root blob is painted after the curve, so it sits on top of the wide end.
            Blob(x0, y0, r * 0.8f, r * 0.6f, 0.4f, root, 2f, r * 0.6f, 0.35f, seed, 0.1f, 0f, 0.25f);
            Spot(x0 - r * 0.15f, y0 - r * 0.15f, r * 0.3f, new Color(root.r * 0.75f, root.g * 0.7f, root.b * 0.7f), -0.5f, -1f, -1f);
        }

        // Areia mágica: montinho, grãos e uma espiral dourada acima dele
        private static void AreiaMagica()
        {
            // The large blob is the base of the mound and the smaller raised blob forms its peak.
            Color g = H("");
            Blob(32f, 48f, 24f, 10f, 0f, g, 0f, 9f, 0.12f, 31, 0.15f, 0f, 0.22f);
            Blob(31f, 41f, 14f, 9f, 0f, g, 3f, 9f, 0.15f, 32, 0.15f, 0f, 0.22f);
            // 80 hashed grains spread over the lower area; as Spots they only land on sand already
            // painted, and light grains also rise and shine while dark ones sink.
            for (int i = 0; i < 80; i++)
            {
                int x = 8 + (int)(Hash(i, 3, 33) * 48);
                int y = 30 + (int)(Hash(i, 4, 33) * 28);
                bool claro = Hash(i, 5, 33) > 0.5f;
                Spot(x + 0.5f, y + 0.5f, 0.5f, claro ? H("") : H("c89a50"), claro ? 0.3f : -0.3f, claro ? 0.9f : -1f, -1f);
            }
            // espiral de vento dourado
            for (int i = 0; i < 11; i++)
            {
                // Eleven emissive dots climb from y = 30 to about 8 while circling 2.6 turns with
                // a radius growing from 6 to 15 and alternating two colors.
                float t = i / 10f;
                float a = t * Mathf.PI * 2f * 2.6f;
                float x = 32f + Mathf.Cos(a) * (6f + 9f * t);
                float y = 30f - t * 22f + Mathf.Sin(a) * 2.5f;
                Blob(x, y, 1.3f - t * 0.4f, 1.3f - t * 0.4f, 0f, i % 2 == 0 ? H("") : H("ffb860"),
                    0f, 1f, 0f, 0, 0f, 0.85f, 0f);
            }
            Spark(22f, 36f, 2, H("ffe9a0"));
            Spark(42f, 22f, 3, H(""));
            Spark(40f, 44f, 1, H(""));
        }

        // Esporo: cogumelo de chapéu bojudo e manchado, com esporos acesos flutuando em volta
        private static void Esporo()
        {
            // chão de musgo
            Blob(32f, 57f, 11f, 3f, 0f, H("") , 0f, 2f, 0.3f, 41, 0f, 0f, 0.2f);
            // chapéu e a borda de baixo
            Color h = H("");
            // The cap blob comes first and the flatter rim blob below it overwrites its lower
            // edge.
            Blob(32f, 32f, 21f, 14f, 0f, h, 2f, 12f, 0.07f, 42, 0.35f, 0f, 0.1f);
            Blob(32f, 41f, 18f, 4.5f, 0f, H(""), 1f, 2f, 0.05f, 43, 0f, 0f, 0.05f);
            // lamelas debaixo do chapéu
            for (int i = -4; i <= 4; i++)
                Mark(32f + i * 3.5f, 38.5f, 32f + i * 4f, 43f, 0.5f, H("4a2470"), -0.5f, -1f, -1f);
            // haste gordinha
            Seg(32f, 56f, 32f, 41f, 5f, 4.2f, H(""), 0f, 5f, 0.1f);
            Mark(29f, 54f, 29f, 44f, 0.6f, H(""), 0.3f, -1f, -1f);
            // manchas do chapéu
            Spot(24f, 28f, 3f, H(""), 1f, -1f, -1f);
            Spot(36f, 24f, 2.4f, H(""), 1f, -1f, -1f);
            Spot(42f, 33f, 2.6f, H(""), 1f, -1f, -1f);
            Spot(30f, 35f, 1.8f, H(""), 0.6f, -1f, -1f);
            Spot(17f, 34f, 1.6f, H(""), 0.6f, -1f, -1f);
            // esporos soltos e acesos
            float[] dots = { 14, 16, 22, 9, 46, 12, 52, 22, 9, 25 };
            // The dots array holds five x, y pairs for the floating spores, each drawn as a small
            // emissive blob.
            for (int i = 0; i < dots.Length; i += 2)
                Blob(dots[i], dots[i + 1], 1.4f, 1.4f, 0f, H(""), 0f, 1f, 0f, 0, 0f, 0.9f, 0f);
            Spark(46f, 12f, 2, H("d090ff"));
            Spark(14f, 16f, 1, H(""));
        }

        // Cristal de gelo: agulhas de cristal facetadas sobre um monte de neve
        private static void CristalGelo()
        {
            // The snow mound goes first so every crystal, painted later, sits over it.
            Color ice = H("9fd6ff", 0.88f);
            Blob(32f, 53f, 22f, 6f, 0f, H("eef6ff"), 0f, 3f, 0.3f, 51, 0.3f, 0f, 0.08f);
            // Order sets overlap: the side needles, then the tallest middle one over them, then
            // the two small front needles last.
            Crystal(23f, 51f, 13f, 24f, 5.0f, ice, 0.12f, 1.3f, 6f);
            Crystal(41f, 51f, 51f, 27f, 4.5f, ice, 0.12f, 1.3f, 6f);
            Crystal(32f, 52f, 32f, 7f, 6.5f, ice, 0.15f, 1.3f, 6f);
            Crystal(27f, 54f, 21f, 41f, 3.0f, H("c8ecff", 0.9f), 0.12f, 1.3f, 6f);
            Crystal(38f, 54f, 44f, 44f, 2.5f, H("c8ecff", 0.9f), 0.12f, 1.3f, 6f);
            // reflexo no cristal do meio
            Path(0.6f, H("ffffff", 0.95f), 0f, -1f, -1f, 30f, 34f, 33f, 28f, 31f, 22f);
            Spot(33f, 47f, 3f, H("eef6ff"), 0f, -1f, -1f);
            Spark(32f, 9f, 3, H("bfe8ff"));
            Spark(15f, 27f, 1, H(""));
        }

        // Fragmento rúnico: tábua lascada com uma runa acesa entalhada
        private static void FragmentoRunico()
        {
            // The darker polygon is the same outline shifted 3 pixels right and down, so it shows
            // only as a thickness edge below and right of the face.
            Poly(H(""), 0.75f, 2f, 0f,
                17f, 19f, 33f, 13f, 47f, 17f, 53f, 27f, 49f, 33f, 55f, 43f, 47f, 57f, 31f, 59f, 21f, 51f, 15f, 37f, 19f, 29f);
            // The tablet face is painted at a higher lift than the edge polygon, but both are
            // fixed-light facets, so their shading comes from the bright values.
            Poly(H("5a5672"), 0.98f, 6f, 0f,
                14f, 16f, 30f, 10f, 44f, 14f, 50f, 24f, 46f, 30f, 52f, 40f, 44f, 54f, 28f, 56f, 18f, 48f, 12f, 34f, 16f, 26f);
            // pintas da superfície
            for (int i = 0; i < 40; i++)
            {
                // Forty hashed speckles; as Spots they only land on the tablet.
                float x = 14f + Hash(i, 1, 61) * 36f;
                float y = 12f + Hash(i, 2, 61) * 42f;
                Spot(x, y, 0.5f, Hash(i, 3, 61) > 0.5f ? H("") : H("44405a"), 0f, -1f, -1f);
            }
            Path(0.6f, H("2a2838"), 0f, -1f, -1f, 46f, 30f, 41f, 33f, 43f, 39f);
            Path(0.6f, H("2a2838"), 0f, -1f, -1f, 16f, 26f, 21f, 28f);
            // margem superior de luz
            Path(0.7f, H("")
                , 0f, -1f, -1f, 12f, 34f, 16f, 26f, 14f, 16f, 30f, 10f, 44f, 14f);
            // runa esculpida: sulco profundo e o brilho no meio
            Color deep = H("");
            Color lit = H("");
            float[] a = { 31, 19, 31, 47 };
            float[] b = { 31, 27, 24, 20 };
            float[] cBranch = { 31, 27, 38, 20 };
            float[] d = { 31, 37, 24, 44 };
            float[] e = { 31, 37, 38, 44 };
            float[][] marks = { a, b, cBranch, d, e };
            // Every groove is carved before any glowing core is drawn, so where strokes cross, a
            // later groove cannot cover light already drawn.
            foreach (float[] m in marks)
                Mark(m[0], m[1], m[2], m[3], 2.1f, deep, -0.5f, 0f, 0.75f);
            foreach (float[] m in marks)
                Mark(m[0], m[1], m[2], m[3], 0.9f, lit, 0f, 0f, 1f);
            // This glow only survives for grades below 2, because Get replaces glowCol and glowAmt
            // for rarer materials.
            glowCol = H("63e6ff");
            glowAmt = 0.18f;
            Spark(31f, 19f, 2, H("63e6ff"));
            Spark(38f, 44f, 1, H(""));
        }

        // Escama do Dragão: três escamas azuis sobrepostas
        private static void EscamaDragao()
        {
            // The largest scale is drawn last so it lies on top of the other two.
            DragonScale(41f, 19f, 8.5f, 11f, -0.15f, H("2448b8"), 71);
            DragonScale(20f, 26f, 9.5f, 12.5f, 0.50f, H(""), 72);
            DragonScale(35f, 37f, 13f, 17f, -0.22f, H("3a6aff"), 73);
            // raio dourado costurando as três, e faíscas
            Path(0.9f, H("ffe066"), 0.3f, 0.5f, 1f, 33f, 27f, 37f, 33f, 33f, 38f, 38f, 46f);
            Spark(38f, 46f, 2, H("ffe066"));
            Spark(16f, 20f, 1, H("cfe0ff"));
        }

        // escama em gota: topo arredondado, ponta embaixo, borda escura e crista clara no centro
        private static void DragonScale(float cx, float cy, float w, float h, float rot, Color c, int seed)
        {
            // Scans a square around the center, rotates each cell into scale space, and keeps only
            // cells inside a teardrop profile.
            float cr = Mathf.Cos(rot), sr = Mathf.Sin(rot);
            float reach = Mathf.Max(w, h) + 2f;
            Color rim = new Color(c.r * 0.55f, c.g * 0.6f, c.b * 0.75f);
            Color lip = new Color(Mathf.Lerp(c.r, 1f, 0.45f), Mathf.Lerp(c.g, 1f, 0.45f), Mathf.Lerp(c.b, 1f, 0.35f));
            for (int y = Mathf.FloorToInt(cy - reach); y <= Mathf.CeilToInt(cy + reach); y++)
            {
                for (int x = Mathf.FloorToInt(cx - reach); x <= Mathf.CeilToInt(cx + reach); x++)
                {
                    float dx = x + 0.5f - cx, dy = y + 0.5f - cy;
                    float e = (dx * cr + dy * sr) / w;
                    float f = (-dx * sr + dy * cr) / h;
                    // f runs from -1 at the rounded top to 1 at the point along the rotated axis;
                    // cells outside that range are skipped.
                    if (f < -1f || f > 1f)
                        continue;
                    // The upper half follows a circle for a round top, and the lower half shrinks
                    // as (1 - f)^0.8 to a point at f = 1.
                    float prof = f < 0f ? Mathf.Sqrt(Mathf.Max(0f, 1f - f * f)) : Mathf.Pow(1f - f, 0.8f);
                    if (prof <= 0.01f || Mathf.Abs(e) > prof)
                        continue;
                    float edge = Mathf.Abs(e) / prof;
                    // The center is highest: at e = 0, f = 0 the lift is 4 + 6 * 1 * 1 = 10,
                    // falling to 4 at the outline.
                    float lift = 4f + 6f * (1f - edge) * (0.6f + 0.4f * (1f - Mathf.Abs(f)));
                    // The outer 16 percent of the width and the last part of the point use the
                    // darker rim color.
                    Color col = edge > 0.84f || f > 0.86f ? rim : c;
                    // crista no centro
                    if (edge < 0.12f && f > -0.7f)
                        col = lip;
                    float v = 1f + 0.1f * (Fbm(x * 0.3f, y * 0.3f, seed) - 0.5f);
                    Put(x, y, new Color(col.r * v, col.g * v, col.b * v), lift, 0.7f, 0f, -1f);
                }
            }
        }

        // Obsidiana: quatro facetas planas com arestas de luz, lasca solta e marcas de fratura
        private static void Obsidiana()
        {
            // Four triangles share the apex (33, 33), which reads as a faceted pyramid with a
            // fixed light per face: brightest upper left, darkest lower right.
            Color g = H("");
            float ax = 37f, ay = 7f, bx = 13f, by = 34f, cx = 27f, cy = 57f;
            float dx = 51f, dy = 39f, ex = 33f, ey = 33f;
            // Each facet is a Poly, so it overwrites the others where they touch and keeps a flat
            // fixed shade.
            Poly(g, 1.6f, 6f, 0f, ax, ay, bx, by, ex, ey);
            Poly(g, 0.95f, 6f, 0f, bx, by, cx, cy, ex, ey);
            Poly(g, 0.6f, 6f, 0f, cx, cy, dx, dy, ex, ey);
            Poly(g, 1.2f, 6f, 0f, dx, dy, ax, ay, ex, ey);
            // lasca solta embaixo à direita e as ondas de fratura
            Poly(H(""), 1.4f, 4f, 0f, 46, 46, 56, 50, 50, 57);
            Poly(H(""), 0.7f, 4f, 0f, 46, 46, 50, 57, 44, 54);
            // Three arcs of radius 6, 11 and 16, each made of six short marks, form the fracture
            // ripples.
            for (int r = 0; r < 3; r++)
            {
                float rr = 6f + r * 5f;
                Color ring = H("5a4470");
                for (int i = 0; i < 6; i++)
                {
                    // The angles run from 1.9 to about 3.0 radians and the sine term is negated,
                    // so the arcs lie up and to the left of a point 4 pixels above the apex.
                    float t0 = 1.9f + i * 0.18f;
                    float t1 = t0 + 0.18f;
                    Mark(ex + Mathf.Cos(t0) * rr, ey - 4f + Mathf.Sin(t0) * rr * -1f,
                        ex + Mathf.Cos(t1) * rr, ey - 4f + Mathf.Sin(t1) * rr * -1f, 0.55f, ring, 0f, -1f, -1f);
                }
            }
            Mark(ax, ay, bx, by, 0.8f, H("b090e0"), 0f);
            Mark(ax, ay, ex, ey, 0.6f, H(""), 0f);
            Mark(ex, ey, cx, cy, 0.5f, H(""), 0f);
            Mark(20, 26, 26, 18, 0.9f, H(""), 0f);
            Spark(37f, 9f, 3, H(""));
            Spark(21f, 25f, 1, H(""));
        }

        // Cristal prismático: gema facetada rosa, cada faceta puxando para outra cor do arco-íris
        private static void CristalPrismatico()
        {
            // Five crown facets above y = 27 and four pavilion facets that meet at (32, 57) make
            // the cut; the named points are shared so the facets fit without gaps.
            float tx = 8f, ty = 26f;
            float bx = 23f, by = 14f;
            float fxx = 41f, fyy = 14f;
            float gx = 56f, gy = 26f;
            float ex = 32f, ey = 27f; // vértice central da coroa
            float d1 = 20f, d1y = 27f;
            float d2 = 44f, d2y = 27f;
            float dx = 32f, dey = 57f;
            Color pinkA = H("ffb8e8", 0.92f);
            // Mixes the base pink toward another color by fraction k and resets alpha to 0.92, so
            // every tinted facet keeps the same translucency.
            Color Tint(string hx, float k)
            {
                Color col = Color.Lerp(pinkA, H(hx), k);
                col.a = 0.92f;
                return col;
            }
            // The fixed light drops from 1.42 on the upper facets to 0.52 on the lower right,
            // which supplies the whole shading since facets ignore the heightmap.
            Poly(Tint("b8f0ff", 0.35f), 1.30f, 6f, 0.10f, tx, ty, bx, by, d1, d1y);
            Poly(Tint("fff0a0", 0.30f), 1.15f, 6f, 0.10f, bx, by, ex, ey, d1, d1y);
            Poly(pinkA, 1.42f, 6f, 0.15f, bx, by, fxx, fyy, ex, ey);
            Poly(Tint("d8b8ff", 0.40f), 1.00f, 6f, 0.10f, fxx, fyy, d2, d2y, ex, ey);
            Poly(Tint("b8f0ff", 0.30f), 0.85f, 6f, 0.10f, fxx, fyy, gx, gy, d2, d2y);
            Poly(Tint("d8b8ff", 0.35f), 0.95f, 6f, 0.10f, tx, ty, d1, d1y, dx, dey);
            Poly(pinkA, 0.80f, 6f, 0.10f, d1, d1y, ex, ey, dx, dey);
            Poly(Tint("fff0a0", 0.35f), 0.68f, 6f, 0.10f, ex, ey, d2, d2y, dx, dey);
            Poly(Tint("b8f0ff", 0.40f), 0.52f, 6f, 0.10f, d2, d2y, gx, gy, dx, dey);
            Color sh = H("ffffff", 0.95f);
            Mark(bx, by, fxx, fyy, 0.7f, sh, 0f);
            Mark(tx, ty, bx, by, 0.6f, sh, 0f);
            Mark(tx, ty, gx, gy, 0.5f, H("ffe0f4"), 0f);
            Mark(d1, d1y, dx, dey, 0.45f, H(""), 0.0f);
            Spark(27f, 16f, 3, H(""));
            Spark(48f, 24f, 2, H(""));
            Spark(24f, 38f, 1, H(""));
        }


        // Resina da selva: galho com folha e uma gota de seiva verde-água escorrendo dele
        private static void ResinaSelva()
        {
            // The branch is painted first so the drop can hang from it and the leaf sits at its
            // end.
            Seg(8f, 21f, 56f, 13f, 3.2f, 2.4f, H(""), 0f, 3f, 0.05f); // galho oblíquo com casca
            Path(0.5f, H(""), -0.4f, -1f, -1f, 12f, 20f, 18f, 19f, 26f, 18f); // sulcos da casca
            Path(0.5f, H(""), -0.4f, -1f, -1f, 38f, 16f, 46f, 15f); // mais uma fenda na casca
            Blob(52f, 9f, 5.5f, 2.8f, -0.6f, H("4fa84a"), 2.0f, 2.5f, 0.1f, 101, 0.2f, 0f, 0.1f); // folha na ponta
            Mark(48f, 11f, 56f, 7f, 0.45f, H(""), -0.3f, -1f, -1f); // nervura da folha
            // gota de resina pendurada no galho
            Color rs = H("7affd8", 0.82f);
            // The drop's neck widens from 3.2 to 8 pixels as it descends, joining the branch to
            // the round body below.
            Seg(30f, 20f, 31f, 33f, 3.2f, 8f, rs, 2f, 6f, 1f, 0.08f);
            Blob(31f, 41f, 10.5f, 11f, 0f, rs, 2.0f, 10f, 0.04f, 102, 1f, 0.08f, 0.04f);
            Blob(32f, 57f, 2.6f, 3f, 0f, rs, 0f, 2f, 0f, 103, 1f, 0.08f, 0f);
            Spot(34f, 45f, 5f, H("3fc8a8", 0.88f), -0.5f, -1f, -1f); // miolo mais profundo
            // The light spot and the smaller spot of body color inside it leave a thin bright
            // ring, so the bubble reads as trapped in the resin.
            Spot(27f, 44f, 2f, H("d8fff4", 0.9f), 0.8f, 1.0f, -1f);  // bolha presa
            Spot(27f, 44f, 0.9f, H("7affd8", 0.82f), 0f, -1f, -1f);  // centro da bolha
            Path(0.7f, H("2a7a5a", 0.95f), 0f, -1f, -1f, 33f, 38f, 36f, 41f, 35f, 44f);
            Mark(25f, 36f, 26f, 32f, 1.4f, H("f4fffb", 0.98f), 1.0f, 1f, 0.7f);
            Spark(26f, 35f, 2, H(""));
        }

        // Moeda de pirata: pilha de dobrões, com um dobrão em pé e a caveira gravada
        private static void MoedaPirata()
        {
            // Coins stack upward: at i = 0..3 the top face sits at y = 51, 47, 43, 39, each with a
            // darker blob two pixels lower as its edge.
            Color gold = H("");
            Color gs = H("b88a1e");
            // pilha: cada moeda um pouco mais alta
            for (int i = 0; i < 4; i++)
            {
                // Lift grows by 2 per coin, so higher coins also stand higher in the heightmap.
                float y = 51 - i * 4;
                Blob(22f, y + 2, 14f, 5f, 0f, gs, i * 2f, 1.5f, 0f, 0, 0.6f, 0f, 0f);
                Blob(22f, y, 14f, 5f, 0f, gold, i * 2f + 1.5f, 1.2f, 0f, 0, 0.9f, 0f, 0.05f);
                // Seven short marks on the lower rim of each coin form the milled edge.
                for (int j = -3; j <= 3; j++)
                    Mark(22f + j * 3.8f, y + 3.4f, 22f + j * 3.8f, y + 5f, 0.4f, H("8a6410"), 0f, -1f, -1f);
            }
            Ring(22f, 39f, 10.5f, 3.4f, 0.5f, H("c8a030"), 0f);

            // dobrão em pé, cara de frente
            Blob(42f, 33f, 14f, 14f, 0f, gs, 4f, 3f, 0f, 0, 0.5f, 0f, 0f);
            // The upright coin is painted after the stack and overlaps it; its darker backing blob
            // sits one pixel down-right to show thickness.
            Blob(41f, 32f, 13f, 13f, 0f, gold, 6f, 4f, 0f, 0, 0.9f, 0f, 0.06f);
            Ring(41f, 32f, 10.5f, 10.5f, 0.7f, H("b88a1e"), -0.6f, -1f); // anel da cunhagem
            // caveira gravada
            Spot(41f, 30f, 4.6f, H("e8b838"), 1.2f, -1f, -1f);
            Spot(41f, 35f, 2.6f, H("e8b838"), 1.0f, -1f, -1f);
            // olhos fundos
            Spot(39f, 30f, 1.2f, H("7a5410"), -1f);
            Spot(43.2f, 30f, 1.2f, H("7a5410"), -1f);
            Mark(39.5f, 36f, 42.5f, 36f, 0.45f, H("7a5410"), -0.5f, -1f, -1f);
            // ossos cruzados
            Path(0.6f, H("b88a1e"), -0.3f, -1f, -1f, 34f, 24f, 48f, 40f);
            Path(0.6f, H("b88a1e"), -0.3f, -1f, -1f, 48f, 24f, 34f, 40f);
            // caveira de novo, para ficar por cima dos ossos
            Spot(41f, 30f, 4.6f, H("f0c848"), 0.4f, -1f, -1f);
            // The skull and its eyes are drawn a second time after the crossed bones so they cover
            // the bone strokes where these overlap.
            Spot(39f, 30f, 1.2f, H("7a5410"), -1f);
            Spot(43.2f, 30f, 1.2f, H("7a5410"), -1f);
            Spark(33f, 23f, 3, H(""));
            Spark(12f, 38f, 2, H(""));
        }

        // Cobre: minério em pepitas sobre rocha, com veios de verdete
        private static void Cobre()
        {
            // Three rock blobs, then the copper veins, nuggets and patina spots, all as Marks, so
            // detail stays inside the rock.
            Color rk = H("");
            Blob(32f, 42f, 25f, 13f, -0.08f, rk, 0f, 9f, 0.22f, 121, 0.05f, 0f, 0.2f);
            Blob(23f, 35f, 12f, 8f, 0.2f, rk, 3f, 7f, 0.25f, 122, 0.05f, 0f, 0.2f);
            Blob(42f, 37f, 9f, 6f, -0.3f, H("7a6656"), 3f, 6f, 0.3f, 123, 0.05f, 0f, 0.2f);
            // veios laranja do cobre por cima da rocha
            Color org = H("e08a4a");
            Color jade = H("");
            // Veins are raised by 2 and shiny, so Render lights them as ridges above the dull
            // rock.
            Path(1.5f, org, 2f, 0.9f, -1f, 12f, 43f, 20f, 39f, 27f, 36f, 35f, 40f, 43f, 37f, 51f, 41f);
            Path(1.2f, org, 2f, 0.9f, -1f, 27f, 36f, 28f, 29f, 25f, 26f);
            Path(1.1f, org, 2f, 0.9f, -1f, 35f, 40f, 38f, 47f);
            Path(1.1f, org, 2f, 0.9f, -1f, 43f, 37f, 45f, 31f, 49f, 30f);
            Path(1.0f, org, 2f, 0.9f, -1f, 20f, 39f, 18f, 47f);
            // pepitas que rompem o veio
            Spot(28f, 30f, 4f, org, 3f, 1f, -1f);
            Spot(45f, 42f, 3.2f, org, 2.5f, 1f, -1f);
            Spot(17f, 44f, 2.4f, org, 2.0f, 1f, -1f);
            // The tiny spots on top of the nuggets recolor part of them.
            Spot(27f, 29f, 1.2f, jade, 0.5f, 1f, -1f);
            Spot(44f, 41f, 1.0f, jade, 0.5f, 1f, -1f);
            // manchas de verdete
            Spot(31f, 33f, 1.6f, H("4fb89a"), 1.0f, 0.1f, -1f);
            Spot(39f, 39f, 1.3f, H("4fb89a"), 1.0f, 0.1f, -1f);
            Spot(22f, 40f, 1.2f, H(""), 0.8f, 0.1f, -1f);
            Spot(48f, 39f, 1.1f, H("4fb89a"), 0.8f, 0.1f, -1f);
            Spark(28f, 29f, 2, H(""));
        }

        // Ferro: torrões de minério amontoados, com veios de ferrugem e grânulos metálicos
        private static void Ferro()
        {
            // The large center chunk is painted last, so it covers the inner parts of the three
            // smaller lumps.
            Color rk = H("");
            Blob(22f, 27f, 10.5f, 9f, 0.30f, rk, 3f, 9f, 0.22f, 191, 0.8f, 0f, 0.07f);
            Blob(41f, 27f, 11.5f, 9.5f, -0.2f, rk, 3f, 9f, 0.22f, 192, 0.8f, 0f, 0.07f);
            Blob(45f, 44f, 9.5f, 8.5f, 0.40f, rk, 1f, 8f, 0.22f, 193, 0.8f, 0f, 0.07f);
            // The high specular on the chunks gives them a metallic sheen wherever their slopes
            // face the light.
            Blob(31f, 39f, 17f, 14f, 0.12f, rk, 0f, 13f, 0.2f, 194, 0.8f, 0f, 0.07f);

            // veios de ferrugem entre os torrões
            Color rust = H("c8a088");
            Color oxide = H("a8826e");
            Path(0.8f, rust, -0.6f, 0.1f, -1f, 29f, 25f, 31f, 30f, 34f, 33f);
            Path(0.7f, oxide, -0.6f, 0.1f, -1f, 39f, 39f, 42f, 37f, 47f, 37f);
            Spot(22f, 34f, 1.2f, rust, -0.4f, 0.1f, -1f);
            Spot(37f, 50f, 1.1f, rust, -0.4f, 0.1f, -1f);
            Spot(51f, 32f, 0.9f, oxide, -0.3f, 0.1f, -1f);

            // grânulos de crosta metálica
            Color ferro = H("4e5058");
            Color ironBase = H("");
            Spot(33f, 47f, 2.6f, ferro, 0.8f, 0.05f, -1f);
            Spot(34f, 48f, 1.3f, ironBase, 0.3f, -1f, -1f);
            Spot(47f, 22f, 2.0f, ferro, 0.8f, 0.05f, -1f);
            Spot(14f, 30f, 1.8f, ferro, 0.6f, 0.05f, -1f);
            Spot(50f, 47f, 1.5f, ironBase, 0.5f, 0.05f, -1f);
            Spot(24f, 42f, 1.1f, ferro, 0.4f, 0.05f, -1f);

            Mark(19f, 33f, 23f, 30f, 1.2f, H(""), 0.6f, 1.0f, -1f);
            Spot(36f, 22f, 1.2f, H(""), 0.6f, 1.0f, -1f);
            Spark(22f, 31f, 2, H(""));
            Spark(37f, 22f, 1, H(""));
        }

        // Prata: fios de prata enrolados saindo da rocha
        private static void Prata()
        {
            // Rock is painted first; the wires come after, with a lift near 10, so they stand
            // above it.
            Color rk = H("7a8090");
            Blob(31f, 43f, 16f, 15f, 0.1f, rk, 0f, 11.0f, 0.18f, 141, 0.1f, 0f, 0.18f);
            Blob(41f, 49f, 9f, 7f, 0f, H("6a7080"), 0f, 7f, 0.2f, 142, 0.1f, 0f, 0.18f);

            // cinco fios enovelados, cada um no seu giro, em cima da rocha
            Color sv = H("eef3fa");
            // Curl in non-mark mode draws with Seg, so wires are new painted cells and may extend
            // beyond the rock outline.
            Curl(27f, 32f, -1.9f, 22f, 0.09f, 2.2f, 1.1f, sv, 10f, 1f, 0.15f, false);
            Curl(33f, 31f, -1.3f, 24f, -0.08f, 2.3f, 1.1f, sv, 10f, 1f, 0.15f, false);
            Curl(38f, 36f, -0.6f, 16f, -0.12f, 1.9f, 1f, sv, 10f, 1f, 0.15f, false);
            Curl(22f, 38f, -2.5f, 12f, 0.14f, 1.7f, 0.9f, sv, 9f, 1f, 0.15f, false);
            Curl(30f, 31f, -1.6f, 14f, 0.16f, 1.6f, 0.9f, sv, 10f, 1f, 0.15f, false);

            // cravinhos de prata maciça
            Spot(24f, 46f, 1.6f, H("dfe6f2"), 1f, 1.0f, -1f);
            Spot(35f, 50f, 1.3f, H("dfe6f2"), 1f, 1.0f, -1f);
            Spot(38f, 41f, 1.1f, H("dfe6f2"), 1f, 1.0f, -1f);
            Spot(28f, 38f, 2f, H(""), 1.0f, 1f, -1f);
            Spark(20f, 12f, 2, H(""));
            Spark(44f, 10f, 3, H("e8eef8"));
            Spark(26f, 46f, 1, H(""));
        }

        // Mitril: veio de luz azul cortando rocha escura
        private static void Mitril()
        {
            // Two dark rock blobs, then a glowing vein that runs from top to bottom with two side
            // branches.
            Color rk = H("3e4660");
            Blob(23f, 38f, 14f, 16f, 0.15f, rk, 0f, 10f, 0.2f, 151, 0.1f, 0f, 0.18f);
            Blob(42f, 41f, 13f, 13f, -0.2f, H("464e6a"), 0f, 9f, 0.2f, 152, 0.1f, 0f, 0.18f);

            // veio grosso percorrendo a rocha de cima a baixo, com ramos
            Color cr = H("3aa8ff");
            Color core = H("");
            float[] V = { 32, 18, 29, 25, 34, 32, 29, 40, 35, 48, 32, 55 };
            // The wide stroke sinks the vein with dh -1 and the narrow core at full emission is
            // drawn over it, so the light sits in a groove.
            Path(2.6f, cr, -1f, 0f, 0.7f, V);
            Path(1.1f, core, 0f, 0f, 1f, V);
            Path(1.4f, cr, -0.6f, 0f, 0.8f, 34, 32, 40, 30, 45, 33);
            Path(0.6f, core, 0f, 0f, 1f, 34, 32, 40, 30, 45, 33);
            Path(1.2f, cr, -0.6f, 0f, 0.8f, 29f, 40f, 22f, 44f);

            // pedrinhas de brilho espalhadas
            Spot(18f, 30f, 1.4f, H("9fe6ff"), 1f, 1f, 0.5f);
            Spot(46f, 37f, 1.2f, H("9fe6ff"), 1f, 1f, 0.5f);
            Spot(21f, 47f, 1.0f, H("9fe6ff"), 1f, 1f, 0.5f);
            Spot(48f, 46f, 1.0f, H("9fe6ff"), 1f, 1f, 0.5f);
            // pontinhos de luz soltos no alto
            Blob(18f, 13f, 1.5f, 1.5f, 0f, H(""), 0f, 1f, 0f, 0, 0f, 1f, 0f);
            Blob(45f, 16f, 1.2f, 1.2f, 0f, H(""), 0f, 1f, 0f, 0, 0f, 1f, 0f);
            glowCol = H("7ad8ff");
            glowAmt = 0.20f;
            Spark(32f, 19f, 3, H("7ad8ff"));
            Spark(35f, 48f, 2, H(""));
        }

        // Adamantita: poliedro rubi com arestas de luz e pedras escuras na base
        private static void Adamantita()
        {
            // Nine facets spanning the named points, all in one gem color with fixed light;
            // brightness falls from about 1.38 at the upper left to 0.55 at the lower right.
            Color gem = H("c04a6a");

            // vértices do poliedro, do topo para a base
            float tipX = 16f, tipY = 22f;
            float topX = 30f, topY = 11f;
            float hiX = 46f, hiY = 15f;
            float gx = 56f, gy = 30f;
            float n1x = 51f, n1y = 48f;
            float yx = 34f, yy = 57f;
            float rx = 15f, ry = 50f;
            float b1x = 8f, b1y = 35f;
            float b2x = 28f; float b2y = 24f;
            float a1rx = 42f, a1ry = 26f;
            float a1lx = 36f, a1ly = 40f;
            float a2x = 22f, a2y = 38f;
            // The names label facet corners and are shared across facets so the edges line up
            // exactly.
            Poly(gem, 1.38f, 6f, 0f, tipX, tipY, topX, topY, b2x, b2y);
            Poly(gem, 1.24f, 6f, 0f, topX, topY, hiX, hiY, a1rx, a1ry, b2x, b2y);
            Poly(gem, 0.95f, 6f, 0f, hiX, hiY, gx, gy, a1rx, a1ry);
            Poly(gem, 1.12f, 6f, 0f, tipX, tipY, b2x, b2y, a2x, a2y, b1x, b1y);
            Poly(gem, 1.04f, 6f, 0f, b2x, b2y, a1rx, a1ry, a1lx, a1ly, a2x, a2y);
            Poly(gem, 0.7f, 6f, 0f, a1rx, a1ry, gx, gy, n1x, n1y, a1lx, a1ly);
            Poly(gem, 0.86f, 6f, 0f, b1x, b1y, a2x, a2y, rx, ry);
            Poly(gem, 0.74f, 6f, 0f, a2x, a2y, a1lx, a1ly, yx, yy, rx, ry);
            Poly(gem, 0.55f, 6f, 0f, a1lx, a1ly, n1x, n1y, yx, yy);
            Color rockdK = H("4a3440");
            // The dark stones are Spots, so they only recolor lower facets already painted and do
            // not extend the silhouette.
            Spot(13f, 45, 4f, rockdK, 0f, -1f, -1f);
            Spot(18f, 50, 3f, rockdK, 0f, -1f, -1f);
            Spot(47f, 51f, 3.4f, rockdK, 0f, -1f, -1f);
            Spot(52f, 46f, 2.4f, rockdK, 0f, -1f, -1f);
            Spot(14f, 44, 1.2f, H("6a5060"), 0f, -1f, -1f);
            Spot(47f, 50f, 1.2f, H("6a5060"), 0f, -1f, -1f);
            // arestas internas claras
            Color bl = H("ffa8c0");
            Mark(topX, topY, b2x, b2y, 0.6f, bl, 0f, -1f, -1f);
            Mark(b2x, b2y, a2x, a2y, 0.6f, bl, 0f, -1f, -1f);
            Mark(b2x, b2y, a1rx, a1ry, 0.6f, bl, 0f, -1f, -1f);
            // brilho nas arestas de frente
            Mark(tipX, tipY, topX, topY, 0.7f, H(""), 0f, -1f, -1f);
            Mark(topX, topY, hiX, hiY, 0.6f, H(""), 0f, -1f, -1f);
            Mark(a1lx, a1ly, yx, yy, 0.5f, H(""), 0f, -1f, -1f);
            Spark(30f, 13f, 3, H("ff9ab4"));
            Spark(24f, 31f, 1, H(""));
        }

        // Estrelita: geodo com uma coroa de cristais apontando para dentro e uma estrela dourada no centro
        private static void Estrelita()
        {
            // casca externa
            Blob(32f, 36f, 24f, 22f, 0f, H(""), 0f, 8f, 0.12f, 171, 0.05f, 0f, 0.2f);
            // aro de rocha clara
            Ring(32f, 36f, 19.5f, 17.5f, 1.4f, H("a89070"), 0.5f, -1f);
            // cavidade
            Blob(32f, 36f, 17f, 15f, 0f, H(""), 7f, -5f, 0.08f, 172, 0f, 0f, 0.15f);
            // cristais da borda apontando para o centro
            Color stri = H("");
            // The cavity blob uses lift 7 and dome -5, so it is 2 high at the middle and 7 at its
            // edge, and Render shades it as a hollow.
            const int DT = 14;
            for (int i = 0; i < DT; i++)
            {
                // Fourteen crystals are spaced evenly around the rim with a 0.2 radian offset.
                float ad = i / (float)DT * Mathf.PI * 2f + 0.2f;
                float dx = Mathf.Cos(ad), dy = Mathf.Sin(ad);
                const float aw = 15.5f;
                float ah = 7.5f + (i % 2) * 2f;
                // Bases sit on a slightly flattened ellipse near radius 15.5 and tips point inward
                // to radius 7.5 or 9.5, alternating; every third crystal takes the golden color.
                Crystal(32f + dx * aw * 1.08f, 36f + dy * aw * 0.94f, 32f + dx * ah, 36f + dy * ah * 0.9f, 2.4f, (i % 3) == 0 ? H("ffe070") : stri, 0.3f, 1.2f, 3f);
            }
            // estrela central de cinco pontas
            float[] star = new float[20];
            // Ten vertices starting straight up and stepping by 36 degrees, alternating radius 8
            // and 3.4, give a five-pointed star.
            for (int i = 0; i < 10; i++)
            {
                // -pi/2 puts the first vertex at the top, since image y grows downward.
                float a = -Mathf.PI * 0.5f + i * Mathf.PI / 5f;
                float rad = i % 2 == 0 ? 8f : 3.4f;
                star[i * 2] = 32f + Mathf.Cos(a) * rad;
                star[i * 2 + 1] = 36f + Mathf.Sin(a) * rad;
            }
            Poly(H(""), 1.35f, 8f, 0.7f, star);
            Spot(31f, 35f, 1.6f, H(""), 0f, -1f, 1f);
            glowCol = H("");
            glowAmt = 0.20f;
            Spark(32f, 28f, 3, H(""));
            Spark(17f, 24f, 1, H(""));
            Spark(46f, 48f, 2, H("ffe070"));
        }

        // Celestium: três cristais flutuando dentro de um anel de luz inclinado
        private static void Celestium()
        {
            // The back half of the ring is drawn first, the crystals next, and the front half
            // last, which makes the ring pass behind and in front of them.
            Color ring = H("");

            // metade de trás primeiro, assim o anel passa por trás dos cristais
            for (int i = 0; i < 14; i++)
            {
                // Angles from pi to 2 pi give negative sines, which is the upper, far side of the
                // tilted ellipse.
                float a0 = Mathf.PI + i / 14f * Mathf.PI;
                float a1 = Mathf.PI + (i + 1) / 14f * Mathf.PI;
                RingSeg(a0, a1, ring);
            }

            // três cristais, cada um na sua altura
            BiPyr(32f, 6f, 52f, 12f, 32f, H("aef8ff", 0.88f));
            // Each BiPyr is painted with Put, so later crystals cover earlier ones where they
            // overlap.
            BiPyr(13f, 16f, 28f, 4f, 22f, H("d8c8ff", 0.88f));
            BiPyr(51f, 34f, 46f, 3.5f, 40, H("ffd8f0", 0.88f));

            for (int i = 0; i < 14; i++)
            {
                // Angles from 0 to pi are the lower, near side; these Seg calls overwrite the
                // crystals where the ring crosses them.
                float a0 = (i / 14f) * Mathf.PI;
                float a1 = ((i + 1) / 14f) * Mathf.PI;
                RingSeg(a0, a1, ring);
            }

            // reflexos no cristal maior
            Mark(26, 20, 29, 13, 0.8f, H("ffffff", 0.98f), 0f, -1f, -1f);
            Mark(36, 36, 38, 42, 0.7f, H("ffb8e8", 0.95f), 0f, -1f, -1f);
            Mark(24, 32, 28, 40, 0.6f, H("b9a6ff", 0.95f), 0f, -1f, -1f);

            // ponto de luz embaixo da ponta
            Blob(32f, 58, 1.3f, 1.3f, 0f, H(""), 0f, 1f, 0f, 0, 0f, 1f, 0f);

            Spark(32f, 7f, 3, H("aef8ff"));
            Spark(13, 17, 2, H(""));
            Spark(50, 36, 2, H(""));
            Spark(44, 22, 1, H(""));
        }

        // pedaço do anel de luz inclinado
        private static void RingSeg(float a0, float a1, Color c)
        {
            // Ellipse with radii 25 and 6.5 around (32, 34), rotated by -0.25 radians; each piece
            // is an emissive Seg with lift 8.
            float cr = Mathf.Cos(-0.25f), sr = Mathf.Sin(-0.25f);
            float a0x = Mathf.Cos(a0) * 25f, a0y = Mathf.Sin(a0) * 6.5f;
            float a1x = Mathf.Cos(a1) * 25f, a1y = Mathf.Sin(a1) * 6.5f;
            Seg(32f + a0x * cr - a0y * sr, 34f + a0x * sr + a0y * cr,
                32f + a1x * cr - a1y * sr, 34f + a1x * sr + a1y * cr, 0.9f, 0.9f, c, 8f, 0.5f, 0f, 1f);
        }

        // bipirâmide de quatro facetas
        private static void BiPyr(float cx, float top, float bottom, float w, float mid, Color c)
        {
            // The middle point wx sits 4 percent of the height below mid, so the center edge bends
            // slightly; for top 6, bottom 52, mid 32 it is 33.84.
            float wx = mid + (bottom - top) * 0.04f;
            Poly(c, 1.38f, 6f, 0.35f, cx, top, cx - w, mid, cx, wx);
            Poly(c, 1.00f, 6f, 0.35f, cx, top, cx, wx, cx + w, mid);
            Poly(c, 0.86f, 6f, 0.35f, cx - w, mid, cx, bottom, cx, wx);
            Poly(c, 0.62f, 6f, 0.35f, cx, wx, cx, bottom, cx + w, mid);
            Mark(cx - w, mid, cx, wx, 0.5f, new Color(1f, 1f, 1f, 0.95f), 0f, -1f, -1f);
        }

        // Essência sombria: frasco de vidro com sombra líquida rodopiando
        private static void EssenciaSombria()
        {
            // The glass uses alpha 0.42, so it stays translucent and the outline and shadow still
            // form around it.
            Color k = H("c8b8e8", 0.42f);
            Blob(32f, 41f, 16f, 16f, 0f, k, 0f, 10f, 0f, 191, 1f, 0f, 0f);
            Seg(32f, 27f, 32f, 17f, 4.8f, 4.8f, k, 4f, 3f, 1f);
            Seg(26.5f, 16f, 37.5f, 16f, 2.2f, 2.2f, H("d8ccf0", 0.6f), 5f, 2f, 1f);
            Blob(32f, 12f, 5f, 4f, 0f, H(""), 5f, 3f, 0.1f, 192, 0.05f, 0f, 0.25f);
            // líquido roxo escuro dentro do vidro
            Color vd = H("5a2a8a", 0.95f);
            // The liquid blob is smaller than the glass and drawn over it, so a rim of clear glass
            // remains.
            Blob(32f, 44f, 13.5f, 12.5f, 0f, vd, 1f, 8f, 0f, 193, 0.6f, 0.4f, 0.06f);
            // 2 espirais de sombra
            Curl(26f, 46f, -0.4f, 22f, 0.10f, 1.3f, 0.6f, H("c080ff"), 0f, 0f, 0.95f, true);
            // Mark-mode curls only recolor the liquid and glass already painted, so the swirls
            // never leave the flask.
            Curl(37f, 40f, 2.6f, 14f, 0.12f, 1.0f, 0.5f, H(""), 0f, 0f, 0.90f, true);
            Spot(34f, 50f, 1.4f, H(""), 0f, -1f, 1f);
            // reflexo no vidro
            Mark(21f, 38f, 23f, 31f, 1.5f, H("ffffff", 0.95f), 1.0f, 1f, 0.6f);
            Spot(26f, 29f, 1.0f, H("ffffff", 0.95f), 0.5f, 1f, 0.6f);
            // fio de fumaça saindo da rolha
            Curl(33f, 8f, -1.6f, 9f, 0.25f, 1.6f, 0.8f, H("7a4aaa", 0.6f), 6f, 0f, 0.3f, false);
            glowCol = H("");
            // Max keeps any stronger glow already set; Get still replaces it for materials of
            // grade 2 and up.
            glowAmt = Mathf.Max(glowAmt, 0.18f);
            Spark(34f, 50f, 1, H(""));
            Spark(22f, 33f, 2, H(""));
        }

        // Fragmento corrompido: lasca de cristal roxo com um olho escuro e aceso no meio
        private static void FragmentoCorrupto()
        {
            // Five flat facets that share the point (33, 30) form the shard; Tint mixes the base
            // purple toward another color and resets alpha to 0.95.
            Color g = H("8a3ae0", 0.95f);
            Color Tint(string hx, float k) { Color col = Color.Lerp(g, H(hx), k); col.a = 0.95f; return col; }
            // Each facet also carries a little emission, so its shade brightens slightly toward
            // the albedo.
            Poly(Tint("c88aff", 0.45f), 1.35f, 6f, 0.25f, 30, 6, 40, 20, 33, 30);
            Poly(Tint("5a1a9a", 0.40f), 0.90f, 6f, 0.20f, 30, 6, 33, 30, 22, 24);
            Poly(g, 1.10f, 6f, 0.3f, 22, 24, 33, 30, 28, 58);
            Poly(Tint("3a0a6a", 0.50f), 0.70f, 6f, 0.2f, 33, 30, 40, 20, 44, 44);
            Poly(Tint("6a2ab8", 0.30f), 0.80f, 6f, 0.25f, 33, 30, 44, 44, 28, 58);
            // olho escuro com pontos acesos
            Spot(32f, 36f, 5.2f, H("140422", 0.96f), -0.4f, 0f, 0.1f);
            // The smaller inner disk is drawn over the outer dark disk, giving the eye two rings.
            Spot(31f, 37f, 3.0f, H("2a0a48", 0.96f), -0.2f, 0f, 0.2f);
            Spot(30f, 34f, 0.7f, H(""), 0.2f, 1f, 1f);
            Spot(34f, 39f, 0.6f, H(""), 0.2f, 1f, 1f);
            Spot(33f, 33f, 0.5f, H(""), 0.2f, 1f, 1f);
            // rachaduras acesas
            Path(0.55f, H(""), 0.2f, 0f, 1f, 26, 22, 31, 29, 29, 40, 33, 50);
            Path(0.45f, H(""), 0.2f, 0f, 1f, 38, 22, 35, 31, 41, 40);
            // arestas de luz no topo
            Mark(30f, 6f, 40f, 20f, 0.7f, H("ffffff", 0.95f), 0f, -1f, -1f);
            Mark(30f, 6f, 22f, 24f, 0.5f, H(""), 0f, -1f, -1f);
            glowCol = H("");
            glowAmt = Mathf.Max(glowAmt, 0.30f);
            Spark(41f, 15f, 3, H(""));
            Spark(20f, 30f, 2, H("c88aff"));
            Spark(45f, 48f, 1, H(""));
        }

        // Orbe dimensional: esfera roxa com um redemoinho em duas espirais opostas e um anel em volta
        private static void OrbeDimensional()
        {
            // The outer sphere is darker and the inner one brighter and more emissive, so the
            // center seems to glow from inside.
            Blob(32f, 34f, 19f, 19f, 0f, H("2a0a4a", 0.96f), 2f, 12f, 0f, 291, 0.6f, 0.15f, 0.04f);
            Blob(32f, 34f, 15f, 15f, 0f, H("5a1aa0", 0.9f), 1f, 10f, 0f, 292, 0.5f, 0.35f, 0.04f);
            // duas espirais saindo do centro em sentidos opostos
            Curl(32f, 34f, 0.30f, 16f, 0.16f, 1.6f, 0.5f, H("d08aff"), 0f, 0f, 1f, true);
            // The second spiral starts at 3.44 radians, pi past the first one's 0.30, so the two
            // leave the center in opposite directions.
            Curl(32f, 34f, 3.44f, 16f, 0.16f, 1.6f, 0.5f, H(""), 0f, 0f, 1f, true);
            Spot(32f, 34f, 3.4f, H("ffe0ff"), 0.4f, 1f, 1f);
            Spot(32f, 34f, 1.6f, H(""), 0.4f, 1f, 1f);
            Spot(24f, 28f, 0.6f, H(""), 0.2f, 1f, 1f);
            Spot(40f, 40f, 0.6f, H(""), 0.2f, 1f, 1f);
            Spot(38f, 26f, 0.5f, H(""), 0.2f, 1f, 1f);
            // anel achatado em volta da esfera
            Ring(32f, 35f, 24f, 7f, 0.9f, H(""), 0.3f, 1f);
            // reflexo
            Mark(21f, 27f, 25f, 21f, 1.2f, H("ffffff", 0.8f), 1f, 1f, 0.6f);
            glowCol = H("c070ff");
            // Max keeps the stronger of any earlier glow and 0.34.
            glowAmt = Mathf.Max(glowAmt, 0.34f);
            Spark(48f, 18f, 3, H(""));
            Spark(15f, 44f, 2, H("d08aff"));
        }

        // Brasa eterna: carvão com chamas e rachaduras incandescentes
        private static void BrasaEterna()
        {
            // The back coal is painted first, then the flames, then a front coal blob that covers
            // the flame bases.
            Color ash = H("");
            Blob(33f, 44f, 20f, 13f, 0f, ash, 0f, 10f, 0.25f, 201, 0.15f, 0f, 0.2f);
            Blob(24f, 38f, 10f, 9f, 0.3f, ash, 3f, 7f, 0.25f, 202, 0.15f, 0f, 0.2f);

            // chamas: camada laranja por fora e núcleo amarelo
            Curl(25f, 36f, -1.95f, 22f, 0.035f, 5.5f, 0.7f, H("ff7a2a", 0.92f), 6f, 0f, 1f);
            // Each flame is a non-mark Curl that thins from several pixels to under one; the
            // orange outer layer comes before the yellow core drawn inside it.
            Curl(37f, 35f, -1.4f, 26f, -0.03f, 6f, 0.7f, H("ff7a2a", 0.92f), 6f, 0f, 1f);
            Curl(46f, 39f, -1.2f, 14f, -0.05f, 3.6f, 0.6f, H("ff7a2a", 0.92f), 6f, 0f, 1f);
            Curl(25f, 35f, -1.9f, 14f, 0.045f, 3f, 0.6f, H("ffd060"), 7f, 0f, 1f);
            Curl(37f, 34f, -1.45f, 17f, -0.035f, 3.4f, 0.6f, H("ffd060"), 7f, 0f, 1f);

            // carvão da frente, com rachaduras acesas
            Blob(32f, 46f, 20f, 11f, 0f, ash, 0f, 9f, 0.25f, 203, 0.15f, 0f, 0.2f);
            // Four polylines for the glowing cracks; the first crosses the coal and the others
            // branch off it.
            float[] U = { 14f, 44f, 21f, 41f, 27f, 45f, 33f, 42f, 40f, 46f, 48f, 43f };
            float[] u = { 27f, 45f, 26f, 52f };
            float[] v = { 33f, 42f, 35f, 37f, 40f, 37f };
            float[] w = { 40f, 46f, 43f, 53f };
            float[][] brands = { U, u, v, w };
            // All cracks are carved before any bright core is drawn, so a later groove cannot
            // cover light where cracks cross.
            foreach (var q in brands)
                Path(1.6f, H(""), -0.5f, 0f, 0.85f, q);
            foreach (var q in brands)
                Path(0.6f, H(""), 0f, 0f, 1f, q);
            Spot(20f, 47f, 1.4f, H(""), 0f, 0f, 1f);
            Spot(45f, 49f, 1.2f, H(""), 0f, 0f, 1f);
            // fagulhas soltas
            Blob(16f, 20f, 1.2f, 1.2f, 0f, H("ffd060"), 0f, 1f, 0f, 0, 0f, 1f, 0f);
            Blob(51f, 14f, 1.0f, 1.0f, 0f, H("ffd060"), 0f, 1f, 0f, 0, 0f, 1f, 0f);
            glowCol = H("");
            glowAmt = 0.24f;
            Spark(41f, 10f, 2, H("ffd060"));
            Spark(16f, 20f, 1, H("ffb040"));
        }

        // Pó de runa: saquinho amarrado, com pó brilhante escorrendo e fagulhas soltas
        private static void PoDeRuna()
        {
            // The heap beside the sack and the sack body come first, then the neck and mouth over
            // them.
            Color dust = H("a88a64");

            // montinho de pó caído ao lado, e o corpo do saco
            Blob(48f, 55f, 11f, 3.5f, 0f, H(""), 0f, 2.5f, 0.2f, 211, 0.2f, 0.45f, 0.3f);
            // The body blob starts at lift 0; the neck and mouth use higher lifts, so they stand
            // above it in the heightmap.
            Blob(31f, 43, 16, 14, 0f, dust, 0f, 10f, 0.10f, 212, 0.05f, 0f, 0.25f);

            // gargalo e boca do saco
            Blob(31f, 28, 7.5f, 4, 0f, dust, 6f, 3f, 0.1f, 213, 0.05f, 0f, 0.2f);
            Blob(31f, 23f, 11f, 4.2f, 0f, H("bfa078"), 7f, 3f, 0.25f, 214, 0.05f, 0f, 0.2f);

            // pó aceso na boca e o cordão amarrado
            Blob(31f, 22f, 7.5f, 2.4f, 0f, H(""), 9f, 1.5f, 0.15f, 215, 0.3f, 0.7f, 0.3f);
            Mark(23f, 28.5f, 39f, 28.5f, 1.3f, H(""), 0.6f, -1f, -1f);
            // pontas do cordão
            Seg(37, 29, 41f, 35f, 1.0f, 0.8f, H(""), 6f, 1.0f, 0f, 0f);
            Seg(37, 29, 43, 32, 1.0f, 0.8f, H(""), 6f, 1.0f, 0f, 0f);

            // dobras do pano
            Path(0.6f, H("7a6244"), -0.6f, -1f, -1f, 25f, 32f, 22f, 40f, 23f, 50f);
            Path(0.6f, H("7a6244"), -0.6f, -1f, -1f, 36f, 33f, 40f, 44f);

            // runa brilhante bordada no saco
            Color mag = H("");
            Path(0.8f, mag, 0.3f, 0f, 0.9f, 31f, 38f, 36f, 44f, 31f, 50f, 26f, 44f, 31f, 38f);
            Path(0.6f, mag, 0.3f, 0f, 0.9f, 31f, 41f, 31f, 47f);

            // fagulhas soltas de pó brilhante
            Blob(22f, 13f, 1.2f, 1.2f, 0f, mag, 0f, 1f, 0f, 0, 0f, 1f, 0f);
            Blob(41f, 11f, 1.0f, 1.0f, 0f, mag, 0f, 1f, 0f, 0, 0f, 1f, 0f);
            Blob(33f, 8f, 0.9f, 0.9f, 0f, H(""), 0f, 1f, 0f, 0, 0f, 1f, 0f);
            glowCol = H("");
            glowAmt = 0.14f;
            Spark(28f, 20f, 2, H(""));
            Spark(46f, 52f, 1, H(""));
        }


        // Tora: o mesmo tronco 3D inclinado para todas as madeiras, com o corte mostrando os anéis;
        // muda a cor e um detalhe próprio de cada uma.
        // kind: 0 carvalho (galho com folha), 1 pinheiro (agulhas e gota de resina), 2 ébano (nós roxos),
        // 3 élfica (veios de luz azul), 4 palmeira (folhas e anéis no tronco), 5 magma (rachaduras de lava)
        private static void Tora(Color bark, Color barkD, Color core, Color ring, int seed, int kind)
        {
            // The log axis runs from (9, 45) to (45, 24) with radius 11; ux, uy is the unit
            // direction and nx, ny its perpendicular.
            float x0 = 9f, y0 = 45f, x1 = 45f, y1 = 24f;
            float r = 11f;
            float ux = x1 - x0, uy = y1 - y0;
            // The axis length is sqrt(36^2 + 21^2), about 41.7, which also bounds the cylinder and
            // the groove placement.
            float len = Mathf.Sqrt(ux * ux + uy * uy);
            ux /= len;
            uy /= len;
            float nx = -uy, ny = ux;

            // Every kind except the palm gets a side branch whose tip detail depends on kind; the
            // palm gets two fronds instead.
            if (kind != 4)
            {
                // galho saindo do tronco
                Seg(24f, 34f, 20f, 18f, 2.6f, 1.6f, bark, 2f, 2.5f, 0.05f);
                if (kind == 0)
                {
                    Blob(19f, 15f, 6f, 3.6f, -0.5f, H("5fae52"), 3f, 2.5f, 0.15f, seed + 1, 0.15f, 0f, 0.12f);
                    Mark(15f, 17f, 23f, 13f, 0.45f, H(""), -0.3f, -1f, -1f);
                }
                else if (kind == 1)
                {
                    for (int i = 0; i < 4; i++)
                        Seg(20f, 18f, 14f + i * 4f, 10f + (i % 2) * 2f, 1.1f, 0.6f, H(""), 3f, 1.2f);
                }
                else if (kind == 2)
                {
                    Blob(19f, 15f, 5.5f, 3.4f, -0.4f, H(""), 3f, 2.5f, 0.2f, seed + 1, 0.15f, 0.1f, 0.15f);
                }
                else if (kind == 3)
                {
                    Blob(19f, 15f, 5.5f, 3.4f, -0.4f, H(""), 3f, 2.5f, 0.15f, seed + 1, 0.3f, 0.35f, 0.1f);
                }
                else
                {
                    Blob(20f, 15f, 3f, 3f, 0f, H(""), 3f, 2f, 0.3f, seed + 1, 0f, 1f, 0.1f);
                    Blob(20f, 13f, 1.6f, 1.6f, 0f, H(""), 4f, 1f, 0f, seed + 2, 0f, 1f, 0f);
                }
            }
            else
            {
                // folhas de palmeira
                Curl(12f, 40f, -2.2f, 20f, 0.1f, 2.6f, 0.8f, H("4fa84a"), 3f, 0.15f, 0f, false);
                Curl(12f, 40f, -1.4f, 16f, 0.12f, 2.2f, 0.7f, H(""), 3f, 0.15f, 0f, false);
            }

            // corpo do tronco: ponta de trás arredondada e cilindro ao longo do eixo
            float ang = Mathf.Atan2(uy, ux);
            float shine = kind == 3 ? 0.3f : 0.08f;
            // The back end is an ellipse with radius 5.2 along the axis and r across, rotated to
            // the axis angle, which rounds the far end.
            Blob(x0, y0, 5.2f, r, ang, bark, 0f, 9f, 0f, seed + 3, shine, 0f, 0.1f);
            // Scans the axis bounding box widened by r + 1 and paints the cells whose projection
            // falls on the axis and within r of it.
            for (int py = Mathf.FloorToInt(Mathf.Min(y0, y1) - r - 1f); py <= Mathf.CeilToInt(Mathf.Max(y0, y1) + r + 1f); py++)
            {
                for (int px = Mathf.FloorToInt(Mathf.Min(x0, x1) - r - 1f); px <= Mathf.CeilToInt(Mathf.Max(x0, x1) + r + 1f); px++)
                {
                    float dx = px + 0.5f - x0, dy = py + 0.5f - y0;
                    float along = dx * ux + dy * uy;
                    float across = dx * nx + dy * ny;
                    // along is the distance along the axis and across the signed distance from it;
                    // cells outside 0..len or beyond r belong to the back cap or to nothing.
                    if (along < 0f || along > len || Mathf.Abs(across) > r)
                        continue;
                    float k = across / r;
                    float grain = 1f + 0.12f * (Fbm(px * 0.25f, py * 0.25f, seed) - 0.5f) * 2f;
                    // Height is 9 * sqrt(1 - k^2), a circular cross-section: 9 on the axis and 0
                    // at the side edges, so Render shades the log as round.
                    Put(px, py, new Color(bark.r * grain, bark.g * grain, bark.b * grain), 9f * Mathf.Sqrt(Mathf.Max(0f, 1f - k * k)), shine, 0f, -1f);
                }
            }

            // sulcos da casca ao longo do tronco
            for (int i = -2; i <= 2; i++)
            {
                // Five grooves at offsets near -8.4 to 8.4 across the axis with up to 0.8 of
                // hashed jitter, starting 3 to 8 pixels in and ending 9 to 15 short of the cut.
                float o = i * 4.2f + (Hash(i, seed, 3) - 0.5f) * 1.6f;
                float t0 = 3f + Hash(i, seed, 4) * 5f;
                float t1 = len - 9f - Hash(i, seed, 5) * 6f;
                Mark(x0 + ux * t0 + nx * o, y0 + uy * t0 + ny * o, x0 + ux * t1 + nx * o, y0 + uy * t1 + ny * o, 0.6f, barkD, -0.8f, -1f, -1f);
            }
            // nós da casca
            for (int i = 0; i < 5; i++)
            {
                // Knots fall between 6 and len - 10 along the axis and up to 7 pixels to either
                // side, hashed with the wood's seed so each wood keeps the same layout.
                float t0 = 6f + Hash(i, seed, 6) * (len - 16f);
                float o = (Hash(i, seed, 7) - 0.5f) * 14f;
                Spot(x0 + ux * t0 + nx * o, y0 + uy * t0 + ny * o, 1.1f + Hash(i, seed, 8), barkD, -0.6f, -1f, -1f);
            }
            // palmeira: anéis atravessando o tronco
            if (kind == 4)
            {
                // Six bands at 5.2 pixel spacing cross the full width, starting 4 pixels from the
                // back end.
                for (int i = 0; i < 6; i++)
                {
                    float t0 = 4f + i * 5.2f;
                    Mark(x0 + ux * t0 - nx * r, y0 + uy * t0 - ny * r, x0 + ux * t0 + nx * r, y0 + uy * t0 + ny * r, 0.7f, barkD, -0.6f, -1f, -1f);
                }
            }
            // ébano: dois nós roxos
            if (kind == 2)
            {
                Spot(x0 + ux * 12f - nx * 7f, y0 + uy * 12f - ny * 7f, 2.2f, H(""), 0.6f, 0.1f, 0.6f);
                Spot(x0 + ux * 24f + nx * 5f, y0 + uy * 24f + ny * 5f, 1.6f, H(""), 0.5f, 0.1f, 0.5f);
            }
            // élfica: veio de luz azul
            if (kind == 3)
            {
                float[] vein =
                {
                    x0 + ux * 6f - nx * 4f, y0 + uy * 6f - ny * 4f,
                    x0 + ux * 14f + nx * 1f, y0 + uy * 14f + ny * 1f,
                    x0 + ux * 22f - nx * 3f, y0 + uy * 22f - ny * 3f,
                    x0 + ux * 30f + nx * 2f, y0 + uy * 30f + ny * 2f
                };
                Path(1.4f, H("5ad0ff"), -0.3f, 0f, 0.8f, vein);
                Path(0.6f, H(""), 0f, 0f, 1f, vein);
            }
            // magma: rachadura de lava
            if (kind == 5)
            {
                float[] crack =
                {
                    x0 + ux * 5f + nx * 3f, y0 + uy * 5f + ny * 3f,
                    x0 + ux * 13f - nx * 2f, y0 + uy * 13f - ny * 2f,
                    x0 + ux * 21f + nx * 4f, y0 + uy * 21f + ny * 4f,
                    x0 + ux * 31f - nx * 1f, y0 + uy * 31f - ny * 1f
                };
                Path(1.5f, H(""), -0.5f, 0f, 0.85f, crack);
                Path(0.55f, H(""), 0f, 0f, 1f, crack);
            }

            // corte da ponta com os anéis
            float ex = x1, ey = y1;
            bool lava = kind == 5;
            bool elf = kind == 3;
            // The cut face is drawn at the front end with lift 6; lava wood gets emission 0.75,
            // elf wood 0.3, and the others none.
            Blob(ex, ey, 5.2f, r, ang, core, 6.0f, 2.5f, 0.04f, seed, 0.1f, lava ? 0.75f : elf ? 0.3f : 0f, 0.08f);
            // Three growth rings at 1/4, 2/4 and 3/4 of the face size, each made of 22 segments.
            for (int k = 1; k <= 3; k++)
            {
                // rr scales both face radii, so every ring keeps the elongated shape of the cut.
                float rr = k / 4f;
                for (int i = 0; i < 22; i++)
                {
                    float a0 = i / 22f * Mathf.PI * 2f, a1 = (i + 1) / 22f * Mathf.PI * 2f;
                    Mark(ex + (ux * Mathf.Cos(a0) * 5.2f + nx * Mathf.Sin(a0) * r) * rr, ey + (uy * Mathf.Cos(a0) * 5.2f + ny * Mathf.Sin(a0) * r) * rr,
                         ex + (ux * Mathf.Cos(a1) * 5.2f + nx * Mathf.Sin(a1) * r) * rr, ey + (uy * Mathf.Cos(a1) * 5.2f + ny * Mathf.Sin(a1) * r) * rr,
                         0.45f, ring, -0.2f, -1f, lava || elf ? 0.9f : -1f);
                }
            }
            // casca em volta do corte
            for (int i = 0; i < 26; i++)
            {
                float a0 = i / 26f * Mathf.PI * 2f, a1 = (i + 1) / 26f * Mathf.PI * 2f;
                Mark(ex + ux * Mathf.Cos(a0) * 5.2f + nx * Mathf.Sin(a0) * r, ey + uy * Mathf.Cos(a0) * 5.2f + ny * Mathf.Sin(a0) * r,
                     ex + ux * Mathf.Cos(a1) * 5.2f + nx * Mathf.Sin(a1) * r, ey + uy * Mathf.Cos(a1) * 5.2f + ny * Mathf.Sin(a1) * r,
                     1f, barkD, -0.4f, -1f, -1f);
            }
            // The center dot of the cut uses a separate color for lava wood and the ring color
            // otherwise, and glows fully for lava and elf wood.
            Spot(ex, ey, 1.2f, lava ? H("") : ring, 0f, -1f, lava || elf ? 1f : -1f);
            // pinheiro: gota de resina na casca
            if (kind == 1)
                Spot(x0 + ux * 18f + nx * 8f, y0 + uy * 18f + ny * 8f, 1.8f, H("ffb84a", 0.95f), 1.0f, 1f, 0.3f);
            // Elf and lava wood set their glow and spark and return early, so they skip the small
            // default spark at the end.
            if (kind == 3)
            {
                glowCol = H("7ad8ff");
                glowAmt = 0.22f;
                Spark(ex - 2f, ey - 6f, 2, H(""));
                return;
            }
            if (kind == 5)
            {
                glowCol = H("");
                glowAmt = 0.22f;
                Spark(ex, ey - 3f, 2, H("ffd060"));
                Blob(48f, 10, 1.1f, 1.1f, 0f, H("ffd060"), 0f, 1f, 0f, 0, 0f, 1f, 0f);
                return;
            }
            Spark(ex - 3f, ey - 5f, 1, H(""));
        }

        // textura de raios (10 raios) girada por phase, para o brilho atrás do ícone
        private static Texture2D RayTex(float phase)
        {
            // Builds an S by S alpha mask of 10 rays; phase turns the rays by that many radians.
            const int N = 10;
            Texture2D t = new Texture2D(S, S, TextureFormat.RGBA32, false);
            t.filterMode = FilterMode.Bilinear;
            t.wrapMode = TextureWrapMode.Clamp;
            t.hideFlags = HideFlags.HideAndDontSave;
            Color32[] px = new Color32[S * S];
            for (int y = 0; y < S; y++)
                for (int x = 0; x < S; x++)
                {
                    float dx = (x + 0.5f) / S * 2f - 1f, dy = (y + 0.5f) / S * 2f - 1f;
                    float radius = Mathf.Sqrt(dx * dx + dy * dy);
                    float ang = Mathf.Atan2(dy, dx) + phase;
                    // |cos(5 * angle)| peaks every pi/5, which is 10 rays around the circle, and
                    // the sixth power narrows each ray.
                    float v = Mathf.Pow(Mathf.Abs(Mathf.Cos(ang * N * 0.5f)), 6f);
                    // The fade rises from 0 at the center to full at radius 1/3 and falls to 0 at
                    // radius 1.25; at radius 0.5 it is 0.75.
                    float fade = Mathf.Clamp01(radius * 3f) * Mathf.Clamp01(1.25f - radius);
                    px[y * S + x] = new Color(1f, 1f, 1f, v * fade);
                }
            t.SetPixels32(px);
            t.Apply(false, true);
            return t;
        }

        // estrelinha de 4 pontas com halo central
        private static Texture2D StarTex()
        {
            // Built once and kept, since Slot and Corners request it every repaint.
            if (starTex != null) return starTex;
            starTex = new Texture2D(16, 16, TextureFormat.RGBA32, false);
            starTex.filterMode = FilterMode.Bilinear;
            starTex.wrapMode = TextureWrapMode.Clamp;
            starTex.hideFlags = HideFlags.HideAndDontSave;
            Color32[] px = new Color32[16 * 16];
            for (int y = 0; y < 16; y++)
                for (int x = 0; x < 16; x++)
                {
                    float ax = Mathf.Abs((x + 0.5f) / 16f * 2f - 1f), ay = Mathf.Abs((y + 0.5f) / 16f * 2f - 1f);
                    // Each bar is bright along one axis and limited to 1/7 of the half-size across
                    // the other; squaring v sharpens the bars and the halo adds a soft round
                    // center.
                    float v = Mathf.Max(Mathf.Clamp01(1f - ax) * Mathf.Clamp01(1f - ay * 7f), Mathf.Clamp01(1f - ay) * Mathf.Clamp01(1f - ax * 7f));
                    float halo = Mathf.Clamp01(1f - Mathf.Sqrt(ax * ax + ay * ay) * 2.5f);
                    px[y * 16 + x] = new Color(1f, 1f, 1f, Mathf.Clamp01(v * v + halo));
                }
            starTex.SetPixels32(px);
            starTex.Apply(false, true);
            return starTex;
        }

        // quadro de inventário: fundo em degradê na cor da raridade, brilho radial, e a partir do épico
        // raios girando atrás do ícone, faixa de luz e estrelinhas. dim desenha o mesmo quadro apagado
        public static void Slot(Rect r, int m, bool dim = false)
        {
            // Draws a full slot into r during OnGUI; Event.current must exist, and indices outside
            // the material list draw nothing.
            if (m < 0 || m >= Materials.Count) return;
            // Animated layers run only for Repaint events, so layout and input passes skip the
            // extra drawing.
            bool paint = Event.current.type == EventType.Repaint;
            int g = Grade(m);
            float a = dim ? 0.4f : 1f;
            // Offsetting time by 0.61 seconds per material keeps neighboring slots from pulsing in
            // step.
            float t = Time.unscaledTime + m * 0.61f;
            Color acc = GradeColor(g, t);
            Rect icon = new Rect(r.x + 1, r.y + 1, r.width - 2, r.height - 2);

            // halo fora da borda, para lendário e celestial
            if (paint && !dim && g >= 4)
            {
                // l pulses between 0 and 1; celestial gets a wider and stronger outer glow than
                // legendary.
                float l = 0.5f + 0.5f * Mathf.Sin(t * 2.2f);
                if (g >= 5) Gui.SoftGlow(r, new Color(acc.r, acc.g, acc.b, 0.30f + 0.25f * l), 5f + 3f * l);
                else Gui.SoftGlow(r, new Color(acc.r, acc.g, acc.b, 0.10f + 0.10f * l), 4f);
            }

            // fundo: moldura + degradê
            Gui.RoundRect(r, new Color(0.09f, 0.10f, 0.14f, 0.92f * a), 3f);
            // Common slots get a flat panel, uncommon a dim vertical gradient, and grade 2 and up
            // a brighter gradient with animated layers.
            if (g == 0)
            {
                Gui.RoundRect(icon, new Color(0.15f, 0.16f, 0.19f, 0.9f * a), 2f);
            }
            else if (g == 1)
            {
                Gui.VGrad(icon, new Color(acc.r * 0.10f, acc.g * 0.10f, acc.b * 0.10f, 0.92f * a),
                                new Color(acc.r * 0.26f, acc.g * 0.26f, acc.b * 0.26f, 0.92f * a), 2f);
            }
            else
            {
                // raridade alta: o fundo fica mais claro a cada grau, para distinguir de longe
                float dark = 0.12f + 0.04f * g, lite = 0.30f + 0.07f * g;
                // Both ends of the gradient brighten with grade: dark is 0.20 and lite 0.44 at
                // grade 2, rising to 0.32 and 0.65 at grade 5.
                Gui.VGrad(icon, new Color(acc.r * dark, acc.g * dark, acc.b * dark, 0.95f * a),
                                new Color(acc.r * lite, acc.g * lite, acc.b * lite, 0.95f * a), 2f);
                if (paint)
                {
                    // brilho radial pulsando no fundo do quadro
                    float pulse = dim ? 0f : 0.5f + 0.5f * Mathf.Sin(t * (1.1f + 0.2f * g));
                    // The radial glow size pulses between 0.90 and 1.02 of the slot width, and
                    // stays at 0.90 when the slot is dimmed.
                    float gs = r.width * (0.90f + 0.12f * pulse);
                    Gui.RadialGlow(new Rect(r.center.x - gs / 2f, r.center.y - gs / 2f, gs, gs),
                        new Color(acc.r, acc.g, acc.b, (0.14f + 0.05f * g + 0.08f * pulse) * a));
                }
                if (paint && !dim && g >= 3)
                {
                    // raios alternando entre duas texturas defasadas
                    if (rayA == null) rayA = RayTex(0f);
                    // The second texture is offset by pi/10, half the spacing between rays, so
                    // fading between the two looks like the rays shifting.
                    if (rayB == null) rayB = RayTex(Mathf.PI / 10f);
                    float pulse = 0.5f + 0.5f * Mathf.Sin(t * 0.9f);
                    // The two ray layers split intensity by pulse and 1 - pulse, so their sum
                    // stays at 0.10 for grade 3, 0.16 for grade 4 and 0.22 for grade 5.
                    float intensity = 0.10f + 0.06f * (g - 3);
                    Color rc = new Color(Mathf.Lerp(acc.r, 1f, 0.4f), Mathf.Lerp(acc.g, 1f, 0.4f), Mathf.Lerp(acc.b, 1f, 0.4f), intensity * pulse);
                    GUI.DrawTexture(icon, rayA, ScaleMode.StretchToFill, true, 0, rc, 0, 0);
                    rc.a = intensity * (1f - pulse);
                    GUI.DrawTexture(icon, rayB, ScaleMode.StretchToFill, true, 0, rc, 0, 0);
                    Gui.WaveSheen(icon, new Color(Mathf.Lerp(acc.r, 1f, 0.5f), Mathf.Lerp(acc.g, 1f, 0.5f), Mathf.Lerp(acc.b, 1f, 0.5f), 0.06f + 0.04f * g), 0.12f + 0.03f * g, r.width * 2.2f, m * 0.21f);
                    // estrelinhas aparecendo e sumindo: uma a menos que o grau
                    Texture2D st = StarTex();
                    // Grade 3 shows two stars, grade 4 three and grade 5 four.
                    int n = g - 1;
                    for (int i = 0; i < n; i++)
                    {
                        // Each star has its own phase, 0.37 of a cycle apart, and a cycle lasts
                        // about 2.2 seconds; life rises and falls as a half sine over it.
                        float ph = Mathf.Repeat(t * 0.45f + i * 0.37f, 1f);
                        float life = Mathf.Sin(ph * Mathf.PI);
                        // The seed changes exactly when the phase wraps, where life is 0, so a
                        // star jumps to its new position while invisible.
                        int seed = Mathf.FloorToInt(t * 0.45f + i * 0.37f);
                        // Hash-like position: the fractional part of a large sine product, kept
                        // inside a 4-pixel inset so stars stay within the slot.
                        float sx = Mathf.Repeat(Mathf.Sin((m * 17 + i * 31) * 12.9898f + seed * 3.1f) * 43758.5f, 1f);
                        float sy = Mathf.Repeat(sx * 7.13f + i * 0.29f, 1f);
                        // Stars grow by up to 6 pixels at the peak of their life, from a base of 6
                        // for grade 4 and up, or 4 for grade 3.
                        float s = (g >= 4 ? 6f : 4f) + 6f * life;
                        GUI.DrawTexture(new Rect(icon.x + 4 + sx * (icon.width - 8) - s / 2f, icon.y + 4 + sy * (icon.height - 8) - s / 2f, s, s), st, ScaleMode.StretchToFill, true, 0, new Color(1f, 0.97f, 0.88f, 0.75f * life), 0, 0);
                    }
                    // celestial: segunda faixa de luz na cor celestial
                    if (g >= 5)
                    {
                        Color gc = ItemIcons.CelestialColor(t * 0.12f + 0.4f);
                        Gui.WaveSheen(icon, new Color(gc.r, gc.g, gc.b, 0.20f), -0.09f, r.width * 1.6f, 0.5f);
                    }
                }
            }

            // barra de realce na base, mais forte a partir do raro
            if (g >= 1)
                Gui.RoundRect(new Rect(icon.x + 2, icon.yMax - 2f, icon.width - 4f, 2f), new Color(acc.r, acc.g, acc.b, (g == 1 ? 0.45f : 0.80f) * a), 1f);
            // From grade 2 the frame takes the rarity color, more opaque with each grade; lower
            // grades get a dark frame.
            Gui.RoundFrame(r, g >= 2 ? new Color(acc.r, acc.g, acc.b, (0.35f + 0.10f * g) * a) : new Color(0f, 0f, 0f, 0.55f * a), 1f, 3f);
            Gui.RoundFrame(icon, new Color(1f, 1f, 1f, 0.06f * a), 1f, 2f);
            if (g >= 4) Corners(r, acc, g, t, a);

            // Get paints the icon on first use, so the first Slot for a material also pays for its
            // painting.
            Texture2D tx = Get(m);
            if (tx != null)
            {
                Color prev = GUI.color;
                // The dimmed icon only scales the existing GUI alpha, and GUI.color is restored
                // afterward so later controls are not affected.
                if (dim) GUI.color = new Color(prev.r, prev.g, prev.b, prev.a * 0.3f);
                GUI.DrawTexture(new Rect(r.x + 3, r.y + 3, r.width - 6, r.height - 6), tx, ScaleMode.ScaleToFit);
                GUI.color = prev;
            }
        }

        // cantoneiras claras nos quatro cantos, cada uma com uma estrelinha;
        // no celestial as estrelas pulsam e mudam de cor
        private static void Corners(Rect r, Color rc, int g, float tt, float fa)
        {
            // Corner brackets mix the rarity color toward a warm light tone; fa carries the dim
            // factor from Slot.
            Color bc = Color.Lerp(rc, new Color(1f, 0.9f, 0.62f), 0.55f);
            bc.a = 0.95f * fa;
            // Bracket length is 20 percent of the width, limited to 6..14 pixels; a 64-pixel slot
            // gets 12.8.
            float len = Mathf.Clamp(r.width * 0.20f, 6f, 14f);
            float th = r.width >= 40f ? 2f : 1.5f;
            for (int i = 0; i < 4; i++)
            {
                bool right = i == 1 || i == 2, bottom = i >= 2;
                float bx = right ? r.xMax - len : r.x, by = bottom ? r.yMax - th : r.y;
                Gui.RoundRect(new Rect(bx, by, len, th), bc, 0.5f);
                float vx = right ? r.xMax - th : r.x, vy = bottom ? r.yMax - len : r.y;
                Gui.RoundRect(new Rect(vx, vy, th, len), bc, 0.5f);
            }
            // Stars are skipped outside repaint and when dimmed, because Slot passes a value below
            // 1 only for dimmed slots.
            if (Event.current.type != EventType.Repaint || fa < 1f) return;
            Texture2D st = StarTex();
            for (int i = 0; i < 4; i++)
            {
                // Celestial stars pulse out of phase by about a quarter turn per corner and shift
                // color; legendary stars stay at a fixed 0.55 alpha.
                float l = g >= 5 ? 0.45f + 0.45f * Mathf.Sin(tt * 2.4f + i * 1.57f) : 0.55f;
                Color sc = g >= 5 ? ItemIcons.CelestialColor(tt * 0.12f + i * 0.25f) : new Color(1f, 0.95f, 0.75f);
                sc.a = l;
                float s = g >= 5 ? 9f : 7f;
                float px = (i == 1 || i == 2) ? r.xMax : r.x, py = i >= 2 ? r.yMax : r.y;
                GUI.DrawTexture(new Rect(px - s / 2f, py - s / 2f, s, s), st, ScaleMode.StretchToFill, true, 0, sc, 0, 0);
            }
        }

        // brilho radial atrás dos materiais de raridade alta, para achá-los rápido num inventário cheio
        public static void Halo(Rect r, int m, float alpha = 1f)
        {
            // Common and uncommon materials get no halo, and nothing is drawn outside repaint.
            int g = Grade(m);
            if (g < 2 || Event.current.type != EventType.Repaint) return;
            Color acc = GradeColor(g, Time.unscaledTime + m * 0.61f);
            // The glow square is 1.7 times the slot width around its center, with alpha 0.30 at
            // grade 2 rising to 0.51 at grade 5, scaled by alpha.
            float sz = r.width * 1.7f;
            Gui.RadialGlow(new Rect(r.center.x - sz / 2f, r.center.y - sz / 2f, sz, sz),
                new Color(acc.r, acc.g, acc.b, (0.16f + 0.07f * g) * alpha));
        }

        // dica ao passar o mouse: ícone, nome, raridade, descrição e origem
        public static void Tooltip(int m, Vector2 at)
        {
            // Draws a 400-pixel-wide card near the point at; it must run inside OnGUI, and invalid
            // indices draw nothing.
            if (m < 0 || m >= Materials.Count) return;
            // Styles are created once, on the first call, because GUI.skin can only be read while
            // the GUI is running.
            if (tipWhat == null)
            {
                tipWhat = new GUIStyle(GUI.skin.label) { richText = false, wordWrap = true, fontSize = 15, fontStyle = FontStyle.Bold, font = Gui.UiFont };
                tipWhat.normal.textColor = new Color(0.92f, 0.93f, 0.97f);
                tipWhere = new GUIStyle(tipWhat) { fontSize = 14 };
                tipWhere.normal.textColor = new Color(0.62f, 0.72f, 0.86f);
            }
            int g = Grade(m);
            Color acc = GradeColor(g, Time.unscaledTime + m * 0.61f);
            const float W = 372f;
            GUIContent cWhat = Gui.C(What.Length > m ? What[m] : "");
            GUIContent cWhere = Gui.C(Where.Length > m ? Where[m] : "");
            float hw = tipWhat.CalcHeight(cWhat, W);
            float hs = tipWhere.CalcHeight(cWhere, W);
            // Height is the fixed padding and icon row, 112 pixels, plus the measured heights of
            // the two wrapped text blocks.
            float totalH = 14 + 64 + 14 + hw + 6 + hs + 14;
            float x = at.x + 22f, y = at.y + 18f;
            // The card normally sits 22 pixels right and 18 below the point, but flips to the left
            // or above when it would pass Gui.W or Gui.H minus 10.
            if (x + 400f > Gui.W - 10f) x = at.x - 400f - 22f;
            if (y + totalH > Gui.H - 10f) y = at.y - totalH - 12f;
            Rect box = new Rect(x, y, 400f, totalH);
            Gui.RoundRect(new Rect(box.x, box.y + 4, box.width, box.height), new Color(0f, 0f, 0f, 0.30f), 12f);
            Gui.RoundRect(box, new Color(0.04f, 0.045f, 0.08f, 0.95f), 12f);
            // faixa suave no topo, na cor da raridade
            if (g >= 2)
                Gui.RoundRect(new Rect(box.x + 2, box.y + 2, box.width - 4, 80), new Color(acc.r, acc.g, acc.b, 0.07f + 0.02f * g), 10f);
            Gui.RoundFrame(box, new Color(acc.r, acc.g, acc.b, g >= 2 ? 0.85f : 0.4f), g >= 2 ? 2f : 1f, 12f);
            // The card reuses Slot for its icon, so the tooltip shows the same animated frame as
            // the inventory.
            Slot(new Rect(box.x + 14, box.y + 14, 64, 64), m, false);
            Color name = Color.Lerp(Materials.Colors[m], Color.white, 0.4f);
            Gui.TextFit(new Rect(box.x + 92, box.y + 16, W - 78, 28), Materials.Names[m], 20, name, TextAnchor.UpperLeft, 1);
            Gui.TextFit(new Rect(box.x + 92, box.y + 46, W - 78, 22), SubLine(m), 14, Color.Lerp(acc, Color.white, 0.2f), TextAnchor.UpperLeft, 0);
            Gui.Crisp(new Rect(box.x + 14, box.y + 92, W, hw), cWhat, tipWhat);
            Gui.Crisp(new Rect(box.x + 14, box.y + 92 + hw + 6, W, hs), cWhere, tipWhere);
        }
    }
}
