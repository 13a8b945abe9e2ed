/*
 * Spawns short-lived floating effects from a single integer id: tarot-card and music-note voxel
 * sprites, plus a skull, ice bubble, rune disc, crescent and X-mark. Spawn decodes optional motion
 * bits packed into the id by FlyId or OrbitId. It passes the low art slot to SpawnBase, which
 * picks a Build* method by id range and sets a minimum lifetime. Every Build* method parents its
 * meshes under the card transform. Update then drives each instance every frame: it scales on a
 * life-fraction envelope, moves by the selected mode (rise, orbit or fly), billboards toward the
 * main camera, and destroys itself when t reaches life.
 */
using UnityEngine;

namespace SelvaNex
{
    // Cartas dos Arcanos em voxel art — mesmos parametros do protótipo tools/arcana-cards.html.
    // Carta de habilidade: id 0..7 (O Louco .. O Carro)
    // Carta de habilidade grande (bolinha coloca na mao): id BigBase + (0..7)
    // Nota pedagogica: NoteBase + color*10 + figure; Mini: MiniNoteBase + color*10 + figure
    // Projetil voxel: id sem flag = slot da arte; com flag 2^30 = [bit30][speed:5][dirHeading:7][scale:6][baseArt 10] (encoder: FlyId)
    // Carta organica em orbita (flag 2^30 | 2^29 | 2^28 cont): [bit30][bit29][bit28 cont][radius:5][angle:7][scale:6][baseArt:10] (encoder: OrbitId)
    // Caveira da Necromancia: id 960 fixo.
    // Bolha do Gelo: id BubbleBase + cor (indice em BubbleColors), em orbita cont.
    public class ArcanaCardFx : MonoBehaviour
    {
        /// <summary>
        /// Ids in [BigBase, NoteBase) draw the same art as 0..7 but with big set to 2.4 in
        /// SpawnBase.
        /// </summary>
        public const int BigBase = 50;
        /// <summary>
        /// Note ids are NoteBase + color*10 + figure, so the ten slots per color leave room for
        /// figures 0..9, though only 0..3 have art.
        /// </summary>
        public const int NoteBase = 100;
        public const int MiniNoteBase = 200;
        /// <summary>
        /// Only BubbleBase..BubbleBase+9 are routed to bubbles; SkullId sits inside the 900s block
        /// and must be checked separately.
        /// </summary>
        public const int BubbleBase = 900, SkullId = 960;
        /// <summary>
        /// Each base owns ten ids below the next base (970–979, 980–989, 990–999), and the offset
        /// within the block is the color index.
        /// </summary>
        public const int RuneDiscBase = 970, MoonBase = 980, XMarkBase = 990;
        /// <summary>
        /// Eight card pictures, each 13 rows of character-coded voxels decoded by Pal; Build reads
        /// only the first 9 characters of a row and pads shorter rows.
        /// </summary>
        static readonly string[][] Art = new string[][]
        {
            new[]{
                "bbbbbbbyy","bbbbbbbyy","bbbbbbbbb","bbbwwbbbb","bbbssbkbb",
                "bbrrrrkbb","bbbrrbbbb","bbbyybbbb","bbbybybbb","bbbkbkbbw",
                "ggggggbbb","gggggggbb","kkkkkkkkk"},
            new[]{
                "yyyyyyyyy","yykyykyyy","yyykkyyyy","yyywwyyyy","yyyssyyyy",
                "yywwwwyyy","yoooowyyy","ooooowwyy","oookoowyy","ooooowyyy",
                "yoooogggy","gggggggggg","kkkkkkkkk"},
            new[]{
                "bwwbbbwwb","bbbyyybbb","bbyybyybb","byybybyyb","byyyryyyb",
                "byybybyyb","bbyybyybb","bbbyyybbb","bbbbybbbb","bbbbybbbb",
                "bwwbbbwwb","wwwbbbwww","kkkkkkkkk"},
            new[]{
                "rrrrrrrrr","rrrkkrrrr","rrrrrrwrr","rrrssrwrr","rrwwwwwrr",
                "rrrwwrrrr","rrrRRrrrr","rrRRRRrrr","yyyyyyyyy","ybyoygyry",
                "yyyyyyyyy","kkrrrkkrr","kkkkkkkkk"},
            new[]{
                "nnnnynnnn","nnnyyynnn","nyyyyyyyn","nnyyyyynn","nnynnnynn",
                "nwnnnnnwn","nnnnnnnnn","nnnssnnnn","nnbwwbnnn","nbnwwnbnn",
                "bbbbbbbbb","bbwbbbwbb","kkkkkkkkk"},
            new[]{
                "kkkkkykkk","kkkkykkkk","kkkyyykkk","kkyykkkkk","kkyGGkoyk",
                "kkGGGGkkk","kkGrGGkok","kkGGGGkkk","kkGGrGkkk","kkGGGGkok",
                "kkGGGGkkk","kGGGGGGkk","kkkkkkkkk"},
            new[]{
                "ynnnnnnny","nnngggnnn","nnggnggnn","ngnnsnngn","ngnrwbngn",
                "gnnnwnnng","gnnwwwnng","gnnnwnnng","ngnwnwngn","ngnnnnngn",
                "nnggnggnn","ynngggnny","kkkkkkkkk"},
            new[]{
                "nyynyynyn","nyyyyyyyn","nnnnsnnnn","nnbwwwbnn","nnbwywbnn",
                "nGGGGGGGn","nGrGyGrGn","nGGGGGGGn","wwnnnnnkk","wwwnnnkkk",
                "wkwnnnkwk","ggggggggg","kkkkkkkkk"}
        };
        /// <summary>
        /// Indexed like Art: entry i is the title of card id i.
        /// </summary>
        public static readonly string[] Names =
        {
            "O LOUCO", "A FORÇA", "A RODA DA FORTUNA", "O MAGO",
            "A ESTRELA", "A TORRE", "O MUNDO", "O CARRO"
        };
        /// <summary>
        /// Roman numerals per card, same indexing as Names.
        /// </summary>
        public static readonly string[] Numerals = { "0", "VIII", "X", "I", "XVII", "XVI", "XXI", "VII" };

        /// <summary>
        /// Six note colors; NoteId and BuildNote clamp the color index to this length.
        /// </summary>
        public static readonly Color[] NoteColors =
        {
            VoxelFactory.Hex("ffd34d"), VoxelFactory.Hex("6cff8a"), VoxelFactory.Hex("63d6ff"),
            VoxelFactory.Hex("c58aff"), VoxelFactory.Hex("ff8ac8"), VoxelFactory.Hex("ff9a3c")
        };

        // 7x10: X = mancha, ponto = fundo (4 figuras de dedilhado)
        static readonly string[][] NoteArt = new string[][]
        {
            new[] { ".XX....", ".XXX...", ".X.XX..", ".X..X..", ".X.....", ".X.....", ".X.....",
                    "XX.....", "XXX....", "XX....." },
            new[] { ".XXXXXX", ".XXXXXX", ".X....X", ".X....X", ".X....X", ".X....X",
                    "XX...XX", "XXX.XXX", "XX..XX." },
            new[] { "..X....", "..X....", "..X....", "..X....", "..X....", "..X....",
                    "XXX....", "XXX....", "XX....." },
            new[] { ".XX....", ".XXX...", ".XXXX..", ".X.XX..", ".X..X..", ".X.....",
                    "XX.....", "XXX....", "XX....." }
        };

        /// <summary>
        /// Example: NoteId(2, 3) = 100 + 20 + 3 = 123, and SpawnBase recovers color (123-100)/10 =
        /// 2 and figure 23 % 10 = 3.
        /// </summary>
        public static int NoteId(int color, int figure)
        {
            return NoteBase + Mathf.Clamp(color, 0, NoteColors.Length - 1) * 10 + Mathf.Clamp(figure, 0, 3);
        }

        /// <summary>
        /// Same layout as NoteId starting at 200; SpawnBase treats every id from 200 that no
        /// earlier range claimed as a mini note.
        /// </summary>
        public static int MiniNoteId(int color, int figure)
        {
            return MiniNoteBase + Mathf.Clamp(color, 0, NoteColors.Length - 1) * 10 + Mathf.Clamp(figure, 0, 3);
        }

        /// <summary>
        /// Bit 30 marks a packed motion id, bit 29 selects orbit instead of straight flight, and
        /// bit 28 makes an orbit start already grown-in.
        /// </summary>
        const int MoveFlag = 1 << 30, OrbitFlag = 1 << 29, ContFlag = 1 << 28;

        // bits: MoveFlag + speed(5) + direcao 0-127(7) + escala em oitavos(6) + arte(10)
        public static int FlyId(int baseId, Vector3 dir, float speed, float scale)
        {
            // Heading is measured from +Z toward +X, matching the Sin/Cos decode in Spawn; Repeat
            // maps negative angles into 0..360.
            float ang = Mathf.Repeat(Mathf.Atan2(dir.x, dir.z) * Mathf.Rad2Deg, 360f);
            // Speed is stored in steps of 2 units per second, so the decode speedCode*2 gives at
            // most 62.
            int s = Mathf.Clamp(Mathf.RoundToInt(speed * 0.5f), 0, 31);
            // Example: dir (1,0,0) gives 90°, and 90/360*128 = 32; the mask wraps 360° (128) back
            // to 0.
            int h = Mathf.RoundToInt(ang / 360f * 128f) & 127;
            // Scale is stored in eighths with a floor of 1, so the decoded multiplier ranges from
            // 0.125 to 7.875.
            int sc = Mathf.Clamp(Mathf.RoundToInt(scale * 8f), 1, 63);
            // Example: FlyId(3, (1,0,0), 10, 1.5) packs speed 5, heading 32 and scale 12 with art
            // 3; Spawn rebuilds a velocity of (1,0,0)*10 and multiplies big by 1.5.
            return MoveFlag | (s << 23) | h << 16 | sc << 10 | (baseId & 1023);
        }

        // bits: [bit30=1][bit29=1=orbita][bit28 cont][radius(5)][angle(7)][scale(6)][arte(10)]
        public static int OrbitId(int baseId, float radius, float angle, float scale, bool cont = false)
        {
            // Radius is stored in fifths, so 1.2 becomes 6, Spawn decodes 6/5 = 1.2, and the
            // maximum is 6.2.
            int r = Mathf.Clamp(Mathf.RoundToInt(radius * 5f), 0, 31);
            // The start angle uses the same 128-step quantization as the flight heading.
            int a = Mathf.RoundToInt(Mathf.Repeat(angle, 360f) / 360f * 128f) & 127;
            int sc = Mathf.Clamp(Mathf.RoundToInt(scale * 8f), 1, 63);
            // The radius occupies the same five bits that FlyId uses for speed; the orbit flag
            // tells Spawn which reading applies.
            return MoveFlag | OrbitFlag | (cont ? ContFlag : 0) | r << 23 | a << 16 | sc << 10 | (baseId & 1023);
        }

        /// <summary>
        /// Returns the living fighter closest to pos on the horizontal plane, or null when none is
        /// within the starting bound.
        /// </summary>
        static Fighter NearestAt(Vector3 pos)
        {
            Fighter best = null;
            // Squared horizontal distance a fighter must beat to be picked; farther fighters are
            // never returned.
            float bd = 6.7599993f;
            foreach (Fighter f in Combat.All)
            {
                if (f == null || !f.IsAlive)
                {
                    continue;
                }

                // Y is zeroed so height differences do not affect the choice.
                Vector3 d = f.transform.position - pos;
                d.y = 0f;
                if (d.sqrMagnitude < bd)
                {
                    bd = d.sqrMagnitude;
                    best = f;
                }
            }

            return best;
        }

        /// <summary>
        /// Ids with bit 30 set and a positive value are unpacked here; all others go to SpawnBase
        /// unchanged.
        /// </summary>
        public static void Spawn(Vector3 pos, int id, float life)
        {
            if ((id & MoveFlag) != 0 && id > 0)
            {
                int speedCode = (id >> 23) & 31, heading = (id >> 16) & 127, sc = (id >> 10) & 63;
                bool orbitFlag = (id & OrbitFlag) != 0, cont = (id & ContFlag) != 0;
                // Only the low 10 bits pick the visual, so a packed id can carry any art or
                // special id below 1024.
                ArcanaCardFx fx = SpawnBase(pos, id & 1023, life);
                // Multiplies on top of what SpawnBase set, so a big card (2.4) with scale 0.5 ends
                // at 1.2; the 0.125 floor covers a raw scale field of 0.
                fx.big *= Mathf.Max(0.125f, sc / 8f);
                // Packed mini-note art renders at big instead of the fixed mini size of 0.42.
                fx.mini = false;
                if (orbitFlag)
                {
                    fx.orbit = true;
                    fx.cont = cont;
                    // The divisors mirror OrbitId's encoding (radius*5, angle/360*128).
                    fx.orbitR = speedCode / 5f;
                    fx.orbitA = heading / 128f * 360f;
                    // The orbit centers on the nearest fighter and keeps tracking it; with none
                    // nearby it circles the spawn point.
                    Fighter tgt = NearestAt(pos);
                    if (tgt != null)
                    {
                        fx.follow = tgt.transform;
                    }

                    if (cont)
                    {
                        // Starting at 20% of life skips the grow-in, because Update's orbit branch
                        // holds scale at 1 once u exceeds 0.2.
                        fx.t = 0.2f * fx.life;
                    }
                }
                else
                {
                    float a = heading / 128f * 360f * Mathf.Deg2Rad;
                    fx.fly = true;
                    // The nearest fighter at spawn is excluded from the flight's hit test, so the
                    // projectile is not removed by whoever stands at its origin.
                    fx.skip = NearestAt(pos);
                    // Sin for X and Cos for Z invert FlyId's Atan2(x, z).
                    fx.vel = new Vector3(Mathf.Sin(a), 0f, Mathf.Cos(a)) * (speedCode * 2f);
                }
            }
            else
            {
                SpawnBase(pos, id, life);
            }
        }

        // Bolha de gelo transparente (bordas de Fresnel reais + reflexo) — overlay transparente usa MSAA no nativo
        static Material bubRim, bubFill, bubShine;
        /// <summary>
        /// Only three colors; bubble ids 903–909 clamp to the last one.
        /// </summary>
        public static readonly Color[] BubbleColors = { new Color(1f, 0.85f, 0.35f), new Color(0.48f, 0.85f, 1f), new Color(0.7f, 1f, 0.75f) };
        bool bubble;
        /// <summary>
        /// Quad meshes returned by MagicFx.Quad for fill, rim and highlight; Update recolors them
        /// and OnDestroy destroys them.
        /// </summary>
        Mesh bubM0, bubM1, bubM2;
        Color bubC;

        /// <summary>
        /// Builds three stacked quads: a faint filled disc, a larger rim ring and a small
        /// off-center highlight.
        /// </summary>
        void BuildBubble(int color)
        {
            if (bubRim == null)
            {
                // Borda de Fresnel real em RAIO (Rim 0.55): anel grosso/brilhante dentro do disco, centro ~transparente
                bubRim = MagicFx.AddMat(MagicFx.Tex(256, (dx, dy, r) => {
                    // Outside the unit disc the texture is empty.
                    if (r > 1f)
                    {
                        return 0f;
                    }
                    // The first term is zero up to r = 0.55 and climbs steeply toward the edge,
                    // producing the ring.
                    float rim = Mathf.Pow(Mathf.Clamp01((r - 0.55f) / 0.42f), 2.6f) * 0.95f + MagicFx.Ln(r - 0.955f, 0.035f) * 0.6f;
                    float rx = Mathf.Abs(Mathf.Repeat(dx * 7f + dy * 4f, 2f) - 1f), ry = Mathf.Abs(Mathf.Repeat(dy * 8f, 2f) - 1f);
                    // The final factor fades the last 1/40 of the radius to zero so the disc edge
                    // is soft; the faint grid lines are damped near the center by Clamp01(r *
                    // 1.4).
                    return (rim + (MagicFx.Ln(rx - 0.92f, 0.08f) + MagicFx.Ln(ry - 0.92f, 0.08f)) * 0.09f * Mathf.Clamp01(r * 1.4f)) * Mathf.Clamp01((1f - r) * 40f);
                }), 3046);
                bubFill = MagicFx.AddMat(MagicFx.GlowTex, 3045);
                bubShine = MagicFx.AddMat(MagicFx.Tex(64, (dx, dy, r) => Mathf.Pow(Mathf.Clamp01(1f - r), 3f)), 3047);
            }

            card = new GameObject("Bolha").transform;
            card.SetParent(transform, false);
            bubC = BubbleColors[Mathf.Clamp(color, 0, BubbleColors.Length - 1)];
            Transform miolo = MagicFx.Quad(card, "Miolo", bubFill, out bubM0);
            // The rim quad is scaled larger than the fill (1.45 against 1.05), so the bright ring
            // sits outside the filled area.
            miolo.localScale = Vector3.one * 1.05f;
            Transform rimQ = MagicFx.Quad(card, "Borda", bubRim, out bubM1);
            rimQ.localScale = Vector3.one * 1.45f;
            Transform hl = MagicFx.Quad(card, "Reflexo", bubShine, out bubM2);
            hl.localScale = new Vector3(0.32f, 0.22f, 1f);
            // Negative local Z puts the highlight on the camera side, because Update aims the
            // object's forward away from the camera.
            hl.localPosition = new Vector3(-0.55f, 0.7f, -0.02f);
            // Near-zero until the first Update applies the life envelope, so no full-size frame
            // appears.
            card.localScale = Vector3.one * 0.01f;
            bubble = true;
        }

        /// <summary>
        /// Destroys only meshes this instance made; the static materials are shared by every
        /// instance and are kept.
        /// </summary>
        void OnDestroy()
        {
            if (bubM0 != null)
            {
                Destroy(bubM0);
            }

            if (bubM1 != null)
            {
                Destroy(bubM1);
            }

            if (bubM2 != null)
            {
                Destroy(bubM2);
            }

            if (skullHalo != null)
            {
                Destroy(skullHalo);
            }

            if (fxM0 != null)
            {
                Destroy(fxM0);
            }

            if (fxM1 != null)
            {
                Destroy(fxM1);
            }

            if (fxM2 != null)
            {
                Destroy(fxM2);
            }
        }

        // Caveira da Necromancia 15x12 (# = osso, olhos vermelho-incandescentes; mandibula abaixa em loop)
        static readonly string[] SkullArt =
        {
            "....#######....","..###########..",".#############.","###############",
            "###...###...###","##.....#.....##","###...###...###",
            "#######.#######",".#####...#####.","..###########..",
            "...#.#.#.#.#...","...#########..."
        };

        /// <summary>
        /// Set by BuildSkull; Update then uses the skull motion instead of the other movement
        /// branches.
        /// </summary>
        bool skull;
        /// <summary>
        /// Separate children so Update can lower the jaw and pulse the eyes without moving the rest
        /// of the skull.
        /// </summary>
        Transform jaw, skullEyes;
        Mesh skullHalo;
        static Material skullHaloMat;

        /// <summary>
        /// Builds the skull from SkullArt using 0.42-unit cubes centered on the card, with cut-out
        /// eyes and nose filled by dark recess cubes.
        /// </summary>
        void BuildSkull()
        {
            card = new GameObject("Caveira").transform;
            card.SetParent(transform, false);
            int H = SkullArt.Length, W = SkullArt[0].Length;
            Color bone = VoxelFactory.Hex("f4ecd8"), shade = VoxelFactory.Hex("a39a88");
            Color red = VoxelFactory.Hex("ff6a1a"), hot = VoxelFactory.Hex("ffd28a");
            jaw = new GameObject("Mandibula").transform;
            jaw.SetParent(card, false);
            skullEyes = new GameObject("Olhos").transform;
            skullEyes.SetParent(card, false);
            for (int y = 0; y < H; y++)
            {
                for (int x = 0; x < W; x++)
                {
                    char c = SkullArt[y][x];
                    // Centers the grid: with W = 15, x = 0 maps to -7 cells and x = 14 to +7
                    // cells.
                    Vector3 pos = new Vector3((x - (W - 1) * 0.5f) * 0.42f, ((H - 1) * 0.5f - y) * 0.42f, 0f);
                    if (c == '#')
                    {
                        // A bone cell counts as edge when it is in the outer column or a
                        // horizontal neighbor is not bone.
                        bool edge = x == 0 || x == W - 1 || SkullArt[y][Mathf.Max(0, x - 1)] != '#' || SkullArt[y][Mathf.Min(W - 1, x + 1)] != '#';
                        // Shading darkens going down (from row 2, by 1/12 per row) plus a quarter
                        // extra on edges, clamped to full shade.
                        Color col = Color.Lerp(bone, shade, Mathf.Clamp01((y - 2) / 12f + (edge ? 0.25f : 0f)));
                        // Rows 10 and below go under jaw, so the jaw's downward offset in Update
                        // opens the mouth.
                        VoxelFactory.Cube(y >= 10 ? jaw : card, pos, new Vector3(0.42f * 0.98f, 0.42f * 0.98f, 0.42f * 0.9f), col, false, false, false, "v");
                    }
                    else if (y >= 4 && y <= 6 && ((x >= 3 && x <= 5) || (x >= 9 && x <= 11)))
                    {
                        // Positive Z pushes the dark recess behind the bone face, away from the
                        // camera.
                        VoxelFactory.Cube(card, pos + new Vector3(0, 0, 0.42f * 0.3f), new Vector3(0.42f, 0.42f, 0.42f * 0.3f), VoxelFactory.Hex("1a0d0a"), true, false, false, "v");
                        // Only the center cell of each socket gets the larger, hotter glow cube.
                        bool hotC = y == 5 && (x == 4 || x == 10);
                        VoxelFactory.Cube(skullEyes, pos + new Vector3(0, 0, 0.42f * 0.1f), Vector3.one * 0.42f * (hotC ? 0.75f : 0.45f), hotC ? hot : red, true, false, false, "v");
                    }
                    else if ((y == 7 && x == 7) || (y == 8 && x >= 6 && x <= 8))
                    {
                        VoxelFactory.Cube(card, pos + new Vector3(0, 0, 0.42f * 0.3f), new Vector3(0.42f, 0.42f, 0.42f * 0.3f), VoxelFactory.Hex("1a0d0a"), true, false, false, "v");
                    }
                }
            }

            if (skullHaloMat == null)
            {
                skullHaloMat = MagicFx.AddMat(MagicFx.GlowTex, 3040);
            }

            Transform halo = MagicFx.Quad(card, "Brilho", skullHaloMat, out skullHalo);
            // The halo sits behind the skull on the far side from the camera.
            halo.localPosition = new Vector3(0f, 0f, 0.42f * 1.2f);
            // Sized to three quarters of the skull's width.
            halo.localScale = Vector3.one * W * 0.42f * 0.75f;
            card.localScale = Vector3.one * 0.01f;
            skull = true;
        }

        // Disco de Runa (970+color): circulo magico pequeno com cor de destaque (reaproveita MagicCircle, gira no Update)
        bool runeDisc;
        public static readonly Color[] RuneDiscColors = { new Color(0.72f, 0.45f, 1f), new Color(0.55f, 0.85f, 1f), new Color(1f, 0.55f, 0.2f), new Color(1f, 0.9f, 0.55f) };

        /// <summary>
        /// Wraps a MagicCircle of radius 0.75 under card so it inherits the envelope scale and the
        /// spin set in Update.
        /// </summary>
        void BuildRuneDisc(int color)
        {
            card = new GameObject("DiscoDeRuna").transform;
            card.SetParent(transform, false);
            // Ids 974–979 clamp to the last of the four colors.
            Color c = RuneDiscColors[Mathf.Clamp(color, 0, RuneDiscColors.Length - 1)];
            Component circle = MagicCircle.Create(card.position, card.rotation, 0.75f, c, MagicFx.Accent(c), 0f, card);
            // Zeroed after Create because card is still at world position at that moment and a
            // local offset would otherwise remain.
            circle.transform.localPosition = Vector3.zero;
            circle.transform.localRotation = Quaternion.identity;
            card.localScale = Vector3.one * 0.01f;
            runeDisc = true;
        }

        // Lua do ataque / X do block: quads-corte como no protótipo
        bool moon, xmark;
        /// <summary>
        /// Meshes for the moon and X-mark quads; fxM2 is only created for the X-mark.
        /// </summary>
        Mesh fxM0, fxM1, fxM2;
        Color fxC;
        static Material moonMat, slashMat;
        public static readonly Color[] SlashColors = { new Color(0.45f, 0.78f, 1f), new Color(1f, 0.25f, 0.4f), new Color(0.85f, 0.65f, 1f) };

        /// <summary>
        /// Creates both shared slash materials on first use; checking moonMat alone works because
        /// both are always assigned together.
        /// </summary>
        static void EnsureSlashMats()
        {
            if (moonMat != null)
            {
                return;
            }

            // Banana/lua crescente de Ataque — exatamente o SHADER lua do protótipo (chifres voltados para cima/frente)
            moonMat = MagicFx.AddMat(MagicFx.Tex(256, (dx, dy, r) => {
                // Everything below a thin band under the center is empty, leaving only the upper
                // half of the ring.
                if (dy < -0.05f)
                {
                    return 0f;
                }
                // Angle above the horizontal on either side; the tiny offset avoids Atan2(0, 0) on
                // the vertical axis.
                float a = Mathf.Atan2(dy, Mathf.Abs(dx) + 0.0001f);
                // w grows from 0.03 at the horizontal to 0.14 straight up, making the crescent
                // thick in the middle and thin at the tips.
                float w = 0.03f + 0.11f * Mathf.Sin(Mathf.Clamp01(a / 1.5708f) * 1.5708f);
                // The last factor fades the lower cut in over dy from -0.05 to 0.075.
                return (MagicFx.Ln(r - 0.8f, w) + MagicFx.Ln(r - 0.8f, w * 2.6f) * 0.35f) * Mathf.Clamp01((dy + 0.05f) * 8f);
            }), 3062);
            // Barra da cruz do block: Gaussiana no v (faixa fina) x cap suave no u; inclinação ±45° aplicada na rotação do quad
            slashMat = MagicFx.AddMat(MagicFx.Tex(256, (dx, dy, r) => {
                float ax = Mathf.Abs(dx);
                // Outside the bar's length the texture is empty.
                if (ax > 1f)
                {
                    return 0f;
                }
                // w shrinks from 0.054 at the center to 0.004 at the ends, tapering the bar.
                float w = 0.05f * (1f - ax * ax) + 0.004f;
                return MagicFx.Ln(dy, w) + MagicFx.Ln(dy, w * 4f) * 0.3f;
            }), 3063);
        }

        /// <summary>
        /// Two quads share the crescent material: fxM0 gets the color and fxM1 gets a white overlay
        /// in Update.
        /// </summary>
        void BuildMoon(int color)
        {
            EnsureSlashMats();
            card = new GameObject("Lua").transform;
            card.SetParent(transform, false);
            // Crescent color comes from the id offset within 980–989, clamped to the three slash
            // colors.
            fxC = SlashColors[Mathf.Clamp(color, 0, SlashColors.Length - 1)];
            Transform ciel = MagicFx.Quad(card, "Lua", moonMat, out fxM0);
            ciel.localScale = Vector3.one * 0.9f;
            Transform fio = MagicFx.Quad(card, "Fio", moonMat, out fxM1);
            fio.localScale = Vector3.one * 0.86f;
            card.localScale = Vector3.one * 0.01f;
            moon = true;
        }

        /// <summary>
        /// Two crossed bars at ±45° plus a soft glow; Update fades all three and colors them.
        /// </summary>
        void BuildXMark(int color)
        {
            EnsureSlashMats();
            card = new GameObject("MarcaX").transform;
            card.SetParent(transform, false);
            fxC = SlashColors[Mathf.Clamp(color, 0, SlashColors.Length - 1)];
            Transform t1 = MagicFx.Quad(card, "Corte1", slashMat, out fxM0);
            t1.localRotation = Quaternion.Euler(0f, 0f, 45f);
            t1.localScale = new Vector3(1f, 1f, 1f);
            Transform t2 = MagicFx.Quad(card, "Corte2", slashMat, out fxM1);
            t2.localRotation = Quaternion.Euler(0f, 0f, -45f);
            t2.localScale = new Vector3(1f, 1f, 1f);
            // Unlike the bubble and skull materials, this glow material is made on every call
            // rather than cached.
            Transform g = MagicFx.Quad(card, "Brilho", MagicFx.AddMat(MagicFx.GlowTex, 3061), out fxM2);
            g.localScale = Vector3.one * 0.55f;
            card.localScale = Vector3.one * 0.01f;
            xmark = true;
        }

        /// <summary>
        /// Creates the GameObject, picks the visual from the id range, and sets life with a
        /// per-type minimum. The special 900s ranges are tested before the generic note and card
        /// ranges, because the mini-note test (id &gt;= 200) would otherwise claim them.
        /// </summary>
        static ArcanaCardFx SpawnBase(Vector3 pos, int id, float life)
        {
            ArcanaCardFx fx = new GameObject("ArcanaCard") { transform = { position = pos } }.AddComponent<ArcanaCardFx>();
            // Covers 980–999; the inner test splits it into X-marks (990+) and crescents.
            if (id >= MoonBase && id < XMarkBase || id >= XMarkBase && id < 1000)
            {
                if (id >= XMarkBase)
                {
                    fx.BuildXMark(id - XMarkBase);
                }
                else
                {
                    fx.BuildMoon(id - MoonBase);
                }

                // These blocks return early, so they skip the card and note setup below and keep
                // big at 1.
                fx.life = Mathf.Max(0.15f, life);
                fx.basePos = pos;
                return fx;
            }

            if (id >= RuneDiscBase && id < MoonBase)
            {
                fx.BuildRuneDisc(id - RuneDiscBase);
                fx.life = Mathf.Max(0.2f, life);
                fx.basePos = pos;
                return fx;
            }

            if (id == SkullId)
            {
                fx.BuildSkull();
                fx.life = Mathf.Max(0.5f, life);
                fx.basePos = pos;
                return fx;
            }

            if (id >= BubbleBase && id < BubbleBase + 10)
            {
                fx.BuildBubble(id - BubbleBase);
                fx.life = Mathf.Max(0.3f, life);
                fx.basePos = pos;
                return fx;
            }

            if (id >= MiniNoteBase)
            {
                // Mini notes reuse the full note art, and Update shrinks them to 0.42 and drifts
                // them sideways.
                fx.BuildNote((id - MiniNoteBase) / 10, (id - MiniNoteBase) % 10);
                fx.mini = true;
                // Random sideways drift per mini note, applied as drift*u over its life.
                fx.drift = Random.Range(-0.5f, 0.5f);
            }
            else if (id >= NoteBase)
            {
                fx.BuildNote((id - NoteBase) / 10, (id - NoteBase) % 10);
            }
            else if (id >= BigBase)
            {
                // Big cards use art 0..7 at 2.4 times size; offsets past 7 clamp to the last card.
                fx.Build(Mathf.Clamp(id - BigBase, 0, Art.Length - 1));
                fx.big = 2.4f;
            }
            else
            {
                // Ids 0..49 clamp into 0..7, so 8 through 49 all show the last card.
                fx.Build(Mathf.Clamp(id, 0, Art.Length - 1));
            }

            fx.life = Mathf.Max(0.3f, life);
            fx.basePos = pos;
            return fx;
        }

        /// <summary>
        /// t is seconds since spawn and life is total seconds; u = t/life drives every fade.
        /// </summary>
        float t, life;
        /// <summary>
        /// Size multiplier applied by Update; Spawn may scale it and SpawnBase sets it to 2.4 for
        /// big cards.
        /// </summary>
        float big = 1f;
        Transform card;
        Vector3 basePos;
        Vector3 vel;
        /// <summary>
        /// Fighter ignored by the flight hit test.
        /// </summary>
        Fighter skip;
        /// <summary>
        /// Distance travelled so far; the hit test waits until it passes 1.4.
        /// </summary>
        float flown;
        bool mini;
        bool fly;
        bool orbit, cont;
        /// <summary>
        /// Orbit radius in units and start angle in degrees.
        /// </summary>
        float orbitR, orbitA;
        Transform follow;
        bool note;
        float drift;

        /// <summary>
        /// Draws a 9-wide card: a back plate, a slightly smaller gold frame, one flat voxel per art
        /// cell, and four corner studs.
        /// </summary>
        void Build(int id)
        {
            card = new GameObject("Card").transform;
            card.SetParent(transform, false);
            string[] pw = Art[id];
            const int W = 9;
            int H = pw.Length;
            const float C = 0.1f;
            Color gold = VoxelFactory.Hex("e8b84a");

            // The plate is one cell wider on each side than the art and sits farthest from the
            // camera.
            VoxelFactory.Cube(card, new Vector3(0, 0, 0.02f), new Vector3((W + 2) * C, (H + 2) * C, 0.03f),
                VoxelFactory.Hex("3a1a5a"), true, false, false, "v");
            VoxelFactory.Cube(card, new Vector3(0, 0, 0f), new Vector3((W + 1.4f) * C, (H + 1.4f) * C, 0.02f),
                gold, true, false, false, "v");

            for (int y = 0; y < H; y++)
            {
                string row = pw[y];
                for (int x = 0; x < W; x++)
                {
                    // Missing characters become '.', which Pal's default colors.
                    char c = x < row.Length ? row[x] : '.';
                    // Negative Z places the picture in front of the frame (camera side); with C =
                    // 0.1, x runs from -0.4 to 0.4.
                    Vector3 pos = new Vector3((x - (W - 1) * 0.5f) * C, ((H - 1) * 0.5f - y) * C, -0.015f);
                    VoxelFactory.Cube(card, pos, new Vector3(C, C, 0.01f), Pal(c), true, false, false, "v");
                }
            }

            Vector2[] rm = { new Vector2(-1, 1), new Vector2(1, 1), new Vector2(-1, -1), new Vector2(1, -1) };
            foreach (Vector2 p in rm)
            {
                // Corner studs sit just inside the frame corners and in front of everything else.
                VoxelFactory.Cube(card, new Vector3(p.x * (W + 0.6f) * C * 0.5f, p.y * (H + 0.6f) * C * 0.5f, -0.03f),
                    new Vector3(0.06f, 0.06f, 0.01f), Color.white, true, false, false, "v");
            }

            card.localScale = Vector3.one * 0.01f;
        }

        /// <summary>
        /// Only 'X' cells become cubes, 0.09 units wide and thicker than card pixels so the note
        /// reads as solid.
        /// </summary>
        void BuildNote(int color, int figure)
        {
            card = new GameObject("Note").transform;
            card.SetParent(transform, false);
            // Color and figure are clamped again because SpawnBase passes raw offsets, so figure 5
            // draws figure 3.
            Color baseC = NoteColors[Mathf.Clamp(color, 0, NoteColors.Length - 1)];
            Color hi = Color.Lerp(baseC, Color.white, 0.55f);
            string[] pw = NoteArt[Mathf.Clamp(figure, 0, NoteArt.Length - 1)];
            int W = 7, H = pw.Length;
            const float C = 0.09f;
            for (int y = 0; y < H; y++)
            {
                for (int x = 0; x < W; x++)
                {
                    if (x >= pw[y].Length || pw[y][x] != 'X')
                    {
                        continue;
                    }

                    Vector3 pos = new Vector3((x - (W - 1) * 0.5f) * C, ((H - 1) * 0.5f - y) * C, 0f);
                    // Every cell where (x+y) is a multiple of 3 uses the color mixed 55% toward
                    // white, giving a diagonal speckle.
                    VoxelFactory.Cube(card, pos, new Vector3(C, C, 0.05f), (x + y) % 3 == 0 ? hi : baseC,
                        true, false, false, "v");
                }
            }

            card.localScale = Vector3.one * 0.01f;
            note = true;
        }

        /// <summary>
        /// Maps art characters to colors; any character not listed, including '.', gets the
        /// default.
        /// </summary>
        static Color Pal(char c)
        {
            switch (c)
            {
                case 'b':
                    return VoxelFactory.Hex("6fb6ff");
                case 'y':
                    return VoxelFactory.Hex("ffd34d");
                case 'w':
                    return VoxelFactory.Hex("fff8ea");
                case 's':
                    return VoxelFactory.Hex("f5c9a3");
                case 'r':
                    return VoxelFactory.Hex("d9433f");
                case 'R':
                    return VoxelFactory.Hex("8a1f2a");
                case 'o':
                    return VoxelFactory.Hex("e8902a");
                case 'g':
                    return VoxelFactory.Hex("5cbf4a");
                case 'k':
                    return VoxelFactory.Hex("2a1f3a");
                case 'n':
                    return VoxelFactory.Hex("1f2a5a");
                case 'G':
                    return VoxelFactory.Hex("8a8478");
                default:
                    return VoxelFactory.Hex("f4e8c8");
            }
        }

        /// <summary>
        /// Advances time, destroys at end of life, applies the scale envelope, then runs one
        /// movement branch (skull, fly, orbit or rise) and finally billboards. The moon and X-mark
        /// blocks overwrite the envelope scale with their own.
        /// </summary>
        void Update()
        {
            t += Time.deltaTime;
            float u = t / life;
            if (u >= 1f)
            {
                // Returns at once so nothing touches the destroyed object this frame.
                Destroy(gameObject);
                return;
            }

            // Envelope: grows to 1.15 over the first 12% of life, settles to 1 by 20%, and shrinks
            // to 0 over the last 15%. Example: life 2 s at t = 1.8 gives u = 0.9 and scale 1 -
            // 0.05/0.15 ≈ 0.67.
            float a = u < 0.12f ? Mathf.SmoothStep(0f, 1.15f, u / 0.12f)
                : u < 0.2f ? Mathf.Lerp(1.15f, 1f, (u - 0.12f) / 0.08f)
                : u > 0.85f ? Mathf.Lerp(1f, 0f, (u - 0.85f) / 0.15f) : 1f;
            if (orbit && u > 0.2f)
            {
                // Orbiters hold full size until 92% and then vanish quickly, overriding the fade
                // that starts at 85%.
                a = u > 0.92f ? Mathf.Lerp(1f, 0f, (u - 0.92f) / 0.08f) : 1f;
            }

            // Mini notes ignore big and use a fixed 0.42.
            card.localScale = Vector3.one * a * (mini ? 0.42f : big);
            if (runeDisc)
            {
                // Spins 720° per second about the facing axis.
                card.localRotation = Quaternion.Euler(0f, 0f, -t * 720f);
            }

            if (moon)
            {
                // Opacity ramps up over the first 15% and down over the last 30%.
                float ga = u < 0.15f ? u / 0.15f : u > 0.7f ? 1f - (u - 0.7f) / 0.3f : 1f;
                MagicFx.SetCol(fxM0, fxC, 0.95f * ga);
                MagicFx.SetCol(fxM1, Color.white, 0.6f * ga);
                // Replaces the envelope scale: the crescent stays at big and stretches up to 30%
                // taller in Y by the end of life.
                card.localScale = new Vector3(big, big * (1f + u * 0.3f), big);
            }

            if (xmark)
            {
                // pop uses seconds, not life fraction, so the cross always opens in 0.12 s; go
                // fades it over the last quarter of life.
                float pop = Mathf.Clamp01(t / 0.12f), go = u > 0.75f ? 1f - (u - 0.75f) / 0.25f : 1f;
                float fl = 0.85f + 0.15f * Mathf.Sin(t * 6f);
                // Both bars start white and shift to the slash color within a third of a second.
                MagicFx.SetCol(fxM0, Color.Lerp(Color.white, fxC, Mathf.Clamp01(t * 3f)), go * fl);
                MagicFx.SetCol(fxM1, Color.Lerp(Color.white, fxC, Mathf.Clamp01(t * 3f)), go * fl);
                MagicFx.SetCol(fxM2, fxC, 0.35f * go * fl);
                // Only X and Y pop; Z stays at big.
                card.localScale = new Vector3(big * pop, big * pop, big);
            }

            if (skull)
            {
                // The skull rises 5 units over the first 45% of its life while swaying sideways
                // 0.15 units.
                float rise = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(u / 0.45f));
                transform.position = basePos + Vector3.up * (rise * 5f) + Vector3.right * (Mathf.Sin(t * 2.2f) * 0.15f);
                bool gape = u > 0.3f && u < 0.85f;
                if (jaw != null)
                {
                    // The jaw chatters only while u is between 0.3 and 0.85 and closes outside
                    // that window.
                    jaw.localPosition = new Vector3(0f, gape ? -Mathf.Abs(Mathf.Sin(t * 13f)) * 0.32f : 0f, 0f);
                }

                if (skullEyes != null)
                {
                    skullEyes.localScale = Vector3.one * (0.85f + 0.3f * Mathf.Abs(Mathf.Sin(t * 7f)));
                }

                MagicFx.SetCol(skullHalo, new Color(1f, 0.45f, 0.12f), 0.55f + 0.2f * Mathf.Sin(t * 5f));
            }
            else if (fly)
            {
                // basePos carries the flight path; the visible position adds a bob on top.
                basePos += vel * Time.deltaTime;
                flown += vel.magnitude * Time.deltaTime;
                // The hit test runs only after 1.4 units of travel, only for enlarged projectiles
                // (big over 1.2), and never for crescents.
                if (flown > 1.4f && big > 1.2f && !moon)
                {
                    foreach (Fighter f in Combat.All)
                    {
                        if (f == null || f == skip || !f.IsAlive)
                        {
                            continue;
                        }

                        Vector3 d = f.transform.position - basePos;
                        d.y = 0f;
                        // Hit distance is 1.1 plus the fighter's bodyRadius, measured
                        // horizontally.
                        float hit = 1.1f + f.bodyRadius;
                        if (d.sqrMagnitude < hit * hit)
                        {
                            // A hit only removes the effect; this code applies nothing to the
                            // fighter.
                            Destroy(gameObject);
                            return;
                        }
                    }
                }

                transform.position = basePos + Vector3.up * (Mathf.Sin(t * 9f) * 0.12f);
            }
            else if (orbit)
            {
                // Uses Time.time, not t, so orbiters with equal start angles stay in step whatever
                // their spawn time; they turn 200° per second.
                float ang = (orbitA + Time.time * 200f) * Mathf.Deg2Rad;
                Vector3 center = follow != null ? follow.position : basePos;
                if (follow != null)
                {
                    // Keeps basePos on the followed fighter, so a later fallback circles the last
                    // known spot.
                    basePos = center;
                }

                // Height above the center: bubbles at 1, X-marks at 1.15, anything else bobbing
                // between 1.05 and 1.55.
                float hov = bubble ? 1f : (xmark ? 1.15f : 1.3f + Mathf.Sin(Time.time * 4f + orbitA) * 0.25f);
                transform.position = center + new Vector3(Mathf.Cos(ang) * orbitR, hov, Mathf.Sin(ang) * orbitR);
                if (bubble)
                {
                    float pul = 0.85f + 0.15f * Mathf.Sin(t * 5f);
                    MagicFx.SetCol(bubM0, bubC, 0.16f * pul);
                    // The rim gets an extra flash over the first 15% of life, adding up to 0.6 at
                    // spawn.
                    MagicFx.SetCol(bubM1, bubC, 0.9f * pul + (u < 0.15f ? (0.15f - u) * 4f : 0f));
                    MagicFx.SetCol(bubM2, Color.white, 0.55f);
                }
            }
            else
            {
                // Non-moving effects: mini notes drift and rise 0.75 along a square-root curve,
                // notes rise 0.9 linearly with a sway, and cards rise 0.35 over the first third of
                // life and then bob.
                transform.position = basePos + (mini
                    ? new Vector3(drift * u + Mathf.Sin(t * 5f) * 0.06f, 0.75f * Mathf.Sqrt(u), 0f)
                    : (note ? new Vector3(Mathf.Sin(t * 3.1f) * 0.12f, 0.9f * u, 0f)
                        : Vector3.up * (0.35f * Mathf.Min(1f, u * 3f) + Mathf.Sin(t * 2.4f) * 0.06f)));
            }

            Camera cam = Camera.main;
            if (cam != null)
            {
                Vector3 d = transform.position - cam.transform.position;
                // Skips the billboard when the object sits on the camera, where the direction
                // would be undefined.
                if (d.sqrMagnitude > 0.001f)
                {
                    // Points forward away from the camera so the negative-Z faces show, plus a
                    // slow roll wobble of up to 3°.
                    transform.rotation = Quaternion.LookRotation(d.normalized, Vector3.up)
                        * Quaternion.Euler(0f, 0f, Mathf.Sin(t * 1.7f) * 3f);
                }
            }

            if (moon && vel.sqrMagnitude > 0.01f)
            {
                // A flying crescent drops the billboard: it is laid with its face up and its top
                // along the travel direction.
                transform.rotation = Quaternion.LookRotation(Vector3.up, vel.normalized);
            }
        }
    }
}
