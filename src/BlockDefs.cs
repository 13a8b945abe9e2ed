/*
 * Defines the catalogue of building materials and piece shapes. Materials use type ids 1..63,
 * shapes use indices 0..9, and the Def records live in a lazily built table indexed by type id
 * below 128. The table is created on the first use of All, Get or AddMaterial. Build then fills
 * the material entries through D, and RegisterDeco copies in each DecoDefs entry. Shapes are
 * stored as unrotated min/max box pairs in a unit cell, and Boxes rotates them on demand. Packed
 * cell values decoded by BuildCore are read here to decide whether a piece has rotation variants
 * and whether it blocks its cell.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Materiais de construção do Draziland.
    /// 1.. — materiais de terreno e construção. 64.. — decoração (DecoDefs).
    /// </summary>
    public static class BlockDefs
    {
        // ---------------------------------------------------------------
        // Tipos (mantidos dos blocos de terreno existentes — não mudar valores)
        // ---------------------------------------------------------------
        public const int Grass     = 1;
        public const int Dirt      = 2;
        public const int Stone     = 3;
        public const int Sand      = 4;
        public const int Snow      = 5;
        public const int Ice       = 6;
        public const int Bedrock   = 7;
        public const int Clay      = 8;

        // Pedras construídas
        public const int Cobble      = 9;
        public const int StoneBrick  = 10;
        public const int RedBrick    = 11;
        public const int Sandstone   = 12;
        public const int Marble      = 13;

        // Madeira
        public const int PlankOak    = 14;
        public const int PlankPine   = 15;
        public const int PlankDark   = 16;
        public const int LogOak      = 17;
        public const int LogPine     = 18;
        public const int Leaves      = 19;

        // Telhado e vidro
        public const int Glass       = 20;
        public const int TileRed     = 21;
        public const int TileBlue    = 22;
        public const int TileSlate   = 23;

        // Cores (lã)
        public const int WoolWhite   = 24;
        public const int WoolRed     = 25;
        public const int WoolBlue    = 26;
        public const int WoolYellow  = 27;
        public const int WoolGreen   = 28;
        public const int WoolPurple  = 29;
        public const int WoolBlack   = 30;

        // Metal e luz
        public const int Iron        = 31;
        public const int Copper      = 32;
        public const int Lantern     = 33;   // brilha

        // Natural
        public const int Farmland    = 34;
        public const int Hay         = 35;

        public const int Polished    = 36;   // Pedra Polida
        public const int Plaster     = 37;   // Gesso Branco
        public const int Bamboo      = 38;   // Bambu

        // === Temas de ilha ===
        public const int AutumnGrass = 39;
        // AutumnLeaves / PinkLeaves: folhagens temáticas
        public const int AutumnLeaves = 48;
        /// <summary>
        /// Material ids 1 through 49 are all taken by the constants here, so AddMaterial can use
        /// 50..63 without replacing a built-in entry.
        /// </summary>
        public const int PinkLeaves   = 49;
        public const int RuneGold      = 40;
        public const int SkyCrystal    = 41;
        public const int MoonStone     = 42;
        public const int DragonObsidian = 43;

        public const int RoyalMarble  = 44;
        public const int ElfWood      = 45;
        public const int Ember        = 46;
        public const int StarStone    = 47;

        // ---------------------------------------------------------------
        // DEZ FORMAS COMUNS.
        // ---------------------------------------------------------------
        public const int Cube     = 0;
        /// <summary>
        /// A shape constant is the index into both ShapeBox and ShapeNames, so all three must keep
        /// the same order. ShapeCount bounds the clamp in Boxes.
        /// </summary>
        public const int SlabLow  = 1;
        public const int SlabHigh = 2;
        public const int Stair    = 3;
        public const int Pillar   = 4;
        public const int Post     = 5;
        public const int Panel    = 6;
        public const int Carpet   = 7;
        public const int Small    = 8;
        public const int Beam     = 9;
        public const int ShapeCount = 10;

        // ---------------------------------------------------------------
        // Definição
        // ---------------------------------------------------------------
        public class Def
        {
            public string name;
            public Color top, side, bottom;
            /// <summary>
            /// cat is an index into Cats. Order lists a Def only when its cat is between 0 and 14,
            /// and RegisterDeco gives glow to decoration entries whose cat is 12.
            /// </summary>
            public int cat;
            /// <summary>
            /// glow, natural and special come from the arguments of D. unbreakable has no parameter
            /// and is set directly, as Build does for Bedrock.
            /// </summary>
            public bool glow, natural, special, unbreakable;
            /// <summary>
            /// noBuy is always derived as price &lt;= 0, both in D and in RegisterDeco; it is never
            /// passed in separately.
            /// </summary>
            public bool noBuy;          // true quando não tem preço
            public int  price;          // "Preço" no catálogo
            /// <summary>Item que o bloco deixa na mochila ao ser extraído. -1 = o próprio tipo.</summary>
            public int  drop = -1;
            public string from = "";   // "coleta na ilha" / "Bancada de Obras (madeira de pinho)" / ...
        }

        // Formas em caixas de voxel (pares min/max) por índice de formato; rotacionadas 0-3 vezes.
        //   Cube    → 1×1×1
        //   SlabLow → 1×0.5×1 no chão
        //   SlabHigh → 1×0.5×1 no teto
        //   Stair    → caixa baixa + meio-degrau alto
        //   Pillar   → 0.5×1×0.5
        //   Post     → 0.25×1×0.25
        //   Panel    → 1×1×0.25
        //   Carpet   → 1×0.0625×1
        //   Small    → 0.5×0.5×0.5
        //   Beam     → 1×0.5×0.5
        static readonly Vector3[][] ShapeBox = {
            new[]{ new Vector3(0,0,0),          new Vector3(1,1,1) },                                 // Cube
            new[]{ new Vector3(0,0,0),          new Vector3(1,0.5f,1) },                              // SlabLow
            new[]{ new Vector3(0,0.5f,0),       new Vector3(1,1,1) },                                 // SlabHigh
            new[]{ new Vector3(0,0,0),          new Vector3(1,0.5f,1),                                // Stair: caixa baixa + meio-degrau alto na frente
                   new Vector3(0,0.5f,0.5f),    new Vector3(1,1,1) },
            new[]{ new Vector3(0.25f,0,0.25f),  new Vector3(0.75f,1,0.75f) },                         // Pillar
            new[]{ new Vector3(0.375f,0,0.375f),new Vector3(0.625f,1,0.625f) },                       // Post (0.25×1×0.25 centrado)
            new[]{ new Vector3(0,0,0.375f),     new Vector3(1,1,0.625f) },                            // Panel (1×1×0.25 centrado em Z)
            new[]{ new Vector3(0,0,0),          new Vector3(1,0.0625f,1) },                           // Carpet (1/16 alto)
            new[]{ new Vector3(0.25f,0,0.25f),  new Vector3(0.75f,0.5f,0.75f) },                      // Small (meio cubinho)
            new[]{ new Vector3(0,0.25f,0.25f),  new Vector3(1,0.75f,0.75f) },                         // Beam (viga alongada em X)
        };

        /// <summary>
        /// The position in this array is the Def.cat value, and its 15 entries bound the outer loop
        /// of Order.
        /// </summary>
        public static readonly string[] Cats = { "Natural", "Pedra", "Madeira", "Telhado e vidro",
                                                 "Cores", "Metal e luz", "Especial",
                                                 "Plantio", "Estrutura", "Telhados", "Janelas e vidro",
                                                 "Móveis", "Iluminação", "Jardim", "Natal" };     // 15 categorias

        /// <summary>
        /// This array parallels the shape constants: ShapeNames[Stair] is the label for shape 3.
        /// </summary>
        public static readonly string[] ShapeNames = { "Bloco", "Meio bloco", "Meio bloco (alto)", "Degrau",
                                                       "Pilar", "Poste", "Painel", "Placa", "Cubinho", "Viga" };

        /// <summary>
        /// all stays null until Build runs and then holds Count slots indexed by type id. Slot 0,
        /// and any id that nothing registers, stays null.
        /// </summary>
        static Def[] all;

        /// Registra um material novo com id em 1..63.
        public static void AddMaterial(int id, string name, int cat, string top,
                                       string side = null, string bottom = null,
                                       int price = 0, string from = "", bool glow = false,
                                       bool natural = false, bool special = false, int drop = -1)
        {
            // The range check keeps materials below 64. The mesher treats types 64 and above as
            // decoration, and RegisterDeco fills those slots. An out-of-range id is logged and
            // ignored.
            if (id < 1 || id >= 64) { Debug.LogWarning("[Draziland] material com id fora de 1..63"); return; }
            // The table is built before writing, so a later access never triggers Build and wipes
            // the added entry. Reusing an existing id replaces that Def.
            if (all == null) Build();
            D(id, name, cat, top, side, bottom, price, from, glow, natural, special, drop);
        }

        public static Def[] All { get { if (all == null) Build(); return all; } }
        /// <summary>
        /// Get returns null for 0, for negative ids, for ids of 128 or more, and for an in-range id
        /// with no entry. For example, Get(60) is null until AddMaterial(60, ...) is called. Valid
        /// and Name both rely on this, and Name returns "?" for such ids.
        /// </summary>
        public static Def Get(int t) { return (t > 0 && t < Count) ? All[t] : null; }
        public static bool Valid(int t) { return Get(t) != null; }
        public static string Name(int t) { Def d = Get(t); return d == null ? "?" : d.name; }

        /// <summary>
        /// Count is 128 so that one table covers material ids 1..63 and decoration ids 64..127.
        /// </summary>
        public const int Count = 128;

        /// <summary>
        /// Colours are given as hex strings and parsed by VoxelFactory.Hex.
        /// </summary>
        static Color H(string h) { return VoxelFactory.Hex(h); }

        static void D(int id, string name, int cat, string top, string side = null, string bottom = null,
                      int price = 0, string from = "", bool glow = false, bool natural = false, bool special = false,
                      int drop = -1)
        {
            // Face colours fall back in a chain: when side is null it takes the top colour, and
            // when bottom is null it takes side if given, otherwise top. Dirt passes only a top
            // colour, so all three faces match. Stone passes top and side, so its bottom uses the
            // side colour.
            Color t = H(top);
            all[id] = new Def {
                name = name, cat = cat,
                top = t,
                side = side != null ? H(side) : t,
                bottom = bottom != null ? H(bottom) : (side != null ? H(side) : t),
                price = price, from = from, glow = glow, natural = natural, special = special,
                drop = drop, noBuy = price <= 0
            };
        }

        static void Build()
        {
            // Build allocates a fresh table. It runs only while all is null, so it never discards
            // later additions.
            all = new Def[Count];

            // Natural
            D(Grass,   "Grama",            0, "6cbf4a", "8a6a44", "7a5a38", 2, "coleta na ilha e nos territórios", false, true, false, Dirt); // colhe grama → terra na mochila
            D(Dirt,    "Terra",            0, "8a6a44",                    null, null,  2, "coleta na ilha e nos territórios", false, true);
            D(Stone,   "Pedra",            0, "9a9690", "8c8882",          null,  2, "coleta na ilha e nos territórios", false, true);
            D(Sand,    "Areia",            0, "e8d6a0", "dcc890",          null,  2, "coleta na ilha e nos territórios", false, true);
            D(Snow,    "Neve",             0, "f4f8ff", "e2eaf4",          null,  2, "coleta nos territórios gelados", false, true);
            D(Ice,     "Gelo",             0, "aee0ff", "9ad0f4",          null,  4, "coleta nos territórios gelados", false, true);
            D(Bedrock, "Rocha do Fundo",   0, "3a3640", null, null,             0, "", false, true);
            // unbreakable is set after D because D has no parameter for it. Bedrock also has price
            // 0, which makes it noBuy, and Order leaves it out of the palette.
            all[Bedrock].unbreakable = true;
            D(Clay,    "Argila",           0, "b8866a", "a87a60",          null,  3, "coleta na ilha e nos territórios", false, true);
            // Temas de ilha — Grama de Outono: mesmas propriedades do Grass, só a cor muda.
            D(AutumnGrass, "Grama de Outono",  0, "d0a040", "8a6a44", "7a5a38", 2, "ilha com o tema Outono ou Mestre de Obras", false, true, false, Dirt); // grama também dropa terra

            // Pedras construídas
            D(Cobble,     "Pedregulho",       1, "8a8680", "7c7872",          null, 3, "Bancada de Obras ou Mestre de Obras");
            D(StoneBrick, "Tijolo de Pedra",  1, "a8a49c", "9a968e",          null, 5, "Bancada de Obras ou Mestre de Obras");
            D(RedBrick,   "Tijolo Vermelho",  1, "b0563e", "a04c36",          null, 5, "Bancada de Obras (argila) ou Mestre de Obras");
            D(Sandstone,  "Arenito",          1, "e0c88a", "d4ba7c",          null, 4, "Bancada de Obras (areia) ou Mestre de Obras");
            D(Marble,     "Mármore",          1, "f2f0ea", "e6e2da",          null, LogPine, "Bancada de Obras ou Mestre de Obras");

            // Madeira
            D(PlankOak,  "Tábua de Carvalho", 2, "c08a52", "b07c48",          null, 4, "Bancada de Obras (madeira de carvalho) ou Mestre de Obras");
            D(PlankPine, "Tábua de Pinho",    2, "d8b07a", "c8a06c",          null, 4, "Bancada de Obras (madeira de pinho) ou Mestre de Obras");
            D(PlankDark, "Tábua Sombria",     2, "6a4a3a", "5c4032",          null, 6, "Bancada de Obras (madeira sombria) ou Mestre de Obras");
            D(LogOak,    "Tronco de Carvalho",2, "c8a070", "6b4a2f",          null, 5, "bosques, Bancada de Obras ou Mestre de Obras");
            D(LogPine,   "Tronco de Pinho",   2, "d8b880", "5a3d2e",          null, 5, "bosques, Bancada de Obras ou Mestre de Obras");
            D(Leaves,    "Folhagem",          2, "4f9a45", "468c3e",          null, 3, "bosques ou Mestre de Obras");
            // Temas de ilha — folhagens coloridas (outono e cerejeira).
            D(AutumnLeaves, "Folhagem de Outono", 2, "e0782a", "cc6a24", null, 3, "Mestre de Obras");
            D(PinkLeaves,   "Folhagem de Cerejeira", 2, "ffa8cc", "f294bc", null, 3, "Mestre de Obras");

            // Telhado e vidro
            D(Glass,    "Vidro",              3, "cfeeff", "bfe4fa", null, 8, "Bancada de Obras (areia) ou Mestre de Obras");
            D(TileRed,  "Telha Vermelha",     3, "b85a3a", "a44e32", null, 6, "Bancada de Obras (argila) ou Mestre de Obras");
            D(TileBlue, "Telha Azul",         3, "3d6fb5", "3462a2", null, 6, "Mestre de Obras");
            D(TileSlate,"Telha de Ardósia",   3, "4a4a58", "40404c", null, 6, "Mestre de Obras");

            // Cores
            D(WoolWhite,  "Lã Branca",  4, "f2f0ea", null, null, 6, "Mestre de Obras");
            D(WoolRed,    "Lã Vermelha",4, "c8403a", null, null, 6, "Mestre de Obras");
            D(WoolBlue,   "Lã Azul",    4, "3a6ad0", null, null, 6, "Mestre de Obras");
            D(WoolYellow, "Lã Amarela", 4, "f2c83a", null, null, 6, "Mestre de Obras");
            D(WoolGreen,  "Lã Verde",   4, "4aa84a", null, null, 6, "Mestre de Obras");
            D(WoolPurple, "Lã Roxa",    4, "8a4ac8", null, null, 6, "Mestre de Obras");
            D(WoolBlack,  "Lã Preta",   4, "2a2830", null, null, 6, "Mestre de Obras");

            // Metal e luz
            D(Iron,   "Bloco de Ferro",   5, "c8ccd4", "b4b8c0",          null, WoolRed, "Bancada de Obras (minério de ferro) ou Mestre de Obras");
            D(Copper, "Bloco de Cobre",   5, "d8834a", "c47640",          null, Glass, "Bancada de Obras (minério de cobre) ou Mestre de Obras");
            D(Lantern, "Lanterna",        5, "ffe8a0", "ffd880",          null, PlankPine, "Bancada de Obras ou Mestre de Obras", true);

            // Plantio
            D(Farmland, "Terra Arada",    7, "5a3d2a", "7a5a38",          null, 3, "Bancada de Obras, enxada na grama/terra ou Mestre de Obras");
            D(Hay,      "Fardo de Feno",  7, "e0c050", "d4b040",          null, 4, "Bancada de Obras (trigo) ou Mestre de Obras");

            D(Polished, "Pedra Polida",   1, "c0bcb4", "b4b0a8",          null, 6, "Bancada de Obras ou Mestre de Obras");
            D(Plaster,  "Gesso Branco",   1, "f4efe4", "ebe5d8",          null, 5, "Mestre de Obras");
            D(Bamboo,   "Bambu",          2, "b8c860", "a0b850",          null, 4, "Bancada de Obras (madeira de palmeira) ou Mestre de Obras");

            // === TEMAS DE ILHA ===
            // Sem preço (price=0 → noBuy=true): materiais especiais.
            D(RuneGold,       "Ouro Rúnico",        6, "ffd34d", "f0c040", null, 0, "chefes do mundo e de masmorra", true, false, true);
            D(SkyCrystal,     "Cristal Celeste",    6, "9ff0ff", "7ae0ff", null, 0, "missões secundárias e eventos", true, false, true);
            D(MoonStone,      "Pedra Lunar",        6, "d8dcff", "c4c8f0", null, 0, "monstros épicos e eventos", false, false, true);
            D(DragonObsidian, "Obsidiana do Dragão", 6, "2a2440", "3a3260", null, 0, "Raijorn e chefes gigantes", false, false, true);
            D(RoyalMarble,    "Mármore Real",       6, "fff8e8", "f0e4c4", null, 0, "Passe de Temporada", false, false, true);
            D(ElfWood,        "Madeira Élfica",     6, "9fe8ff", "6ad0e8", null, 0, "Bancada de Obras (madeira élfica)", true, false, true);
            D(Ember,          "Brasa Eterna",       6, "ff7a2a", "e8601a", null, 0, "chefes de masmorra", true, false, true);
            // Material premium do Passe de Temporada.
            D(StarStone,      "Pedra Estelar",      6, "fff1a0", "e8d880", null, 0, "Passe de Temporada (premium)", true, false, true);

            // Decoration entries are registered last, so any slot a DecoDefs entry uses replaces a
            // material written earlier at the same id.
            RegisterDeco();
        }

        /// <summary>Ordem de exibição da paleta no Mestre de Obras.</summary>
        public static List<int> Order()
        {
            // The outer loop is over categories and the inner loop over ascending ids, so the
            // palette is grouped by Cats order and then by id. Category 0, for example, yields
            // Grass, Dirt, Stone, Sand, Snow, Ice, Clay, AutumnGrass, with Bedrock skipped.
            // Decoration types appear too when their cat is in range. Any type whose cat is
            // outside 0..14 never appears.
            var o = new List<int>();
            for (int c = 0; c < Cats.Length; c++)
                for (int t = 1; t < Count; t++)
                {
                    var d = Get(t); if (d != null && d.cat == c && t != Bedrock) o.Add(t);
                }
            return o;
        }

        // ---------------------------------------------------------------
        // FORMAS
        // ---------------------------------------------------------------
        /// <summary>Formas cuja rotação gera uma variante diferente: degrau, painel e viga.</summary>
        public static bool Rotates(int s)
        {
            // Only these three shapes change under a quarter turn. Every other box set in ShapeBox
            // is symmetric about the vertical axis through the cell centre, so its rotations would
            // look the same.
            if (s == Stair || s == Panel) return true;
            return s == Beam;
        }

        static Vector3 Rot(Vector3 p, int r)
        {
            // Rotation is in 90° steps about the vertical axis through the cell centre (0.5, y,
            // 0.5), and y is left unchanged. r & 3 maps any int to 0..3, including negatives: -1
            // becomes 3. Case 1 sends (x, z) to (z, 1 − x).
            switch (r & 3)
            {
                case 1: return new Vector3(p.z,       p.y, 1f - p.x);
                case 2: return new Vector3(1f - p.x,  p.y, 1f - p.z);
                case 3: return new Vector3(1f - p.z,  p.y, p.x);
                default: return p;
            }
        }

        /// <summary>Caixas da forma girada (pares min/max).</summary>
        public static void Boxes(int shape, int rot, List<Vector3> outMinMax)
        {
            outMinMax.Clear();
            // An out-of-range shape is clamped to the nearest valid one: negative values draw as
            // Cube, and 10 or more draw as Beam.
            var src = ShapeBox[Mathf.Clamp(shape, 0, ShapeCount - 1)];
            for (int i = 0; i + 1 < src.Length; i += 2)
            {
                var a = Rot(src[i], rot); var b = Rot(src[i + 1], rot);
                // Min and Max re-sort the corners because rotation can swap which one is smaller.
                // The Stair's upper box (0,0.5,0.5)-(1,1,1) at rot 1 becomes (0.5,0.5,1) and
                // (1,1,0). Re-sorting gives (0.5,0.5,0)-(1,1,1), which moves the step to the +x
                // half. The caller's list is cleared first, so it holds only this shape's pairs.
                outMinMax.Add(Vector3.Min(a, b)); outMinMax.Add(Vector3.Max(a, b));
            }
        }

        // ---------------------------------------------------------------
        // DECORAÇÃO — cada tipo de DecoDefs ganha uma Def (cor da variante 0,
        // laterais e fundo escurecidos; a categoria Iluminação brilha).
        // ---------------------------------------------------------------
        static void RegisterDeco()
        {
            foreach (DecoType d in DecoDefs.All)
            {
                // The Def records variant 0's colour. These entries never set drop or natural, so
                // they keep -1 and false, and glow comes only from the category test.
                Color c = d.VarColor(0);
                all[d.id] = new Def {
                    name = d.name, cat = d.cat,
                    top = c,
                    side = DecoDefs.Dk(c, 0.1f),
                    bottom = DecoDefs.Dk(c, 0.3f),
                    price = d.price, noBuy = d.price <= 0, from = d.from,
                    glow = d.cat == 12      // Iluminação
                };
            }
        }

        /// <summary>
        /// This delegates to DecoDefs.Is rather than testing type &gt;= 64, which is the test the
        /// mesher uses.
        /// </summary>
        public static bool IsDeco(int t) { return DecoDefs.Is(t); }

        /// <summary>Rotação rende variante única: decoração ou forma que rotaciona.</summary>
        public static bool RotatesVal(ushort v)
        {
            // This is true for any decoration type whatever its shape bits, and for a material
            // only when its shape is Stair, Panel or Beam.
            return DecoDefs.Is(BuildCore.VType(v)) || Rotates(BuildCore.VShape(v));
        }
        /// <summary>Se a peça ocupa a célula como corpo sólido.</summary>
        public static bool BodyBlocks(ushort v)
        {
            int t = BuildCore.VType(v);
            // An empty cell, type 0, never blocks.
            if (t == 0) return false;
            var d = DecoDefs.Get(t);
            // A decoration decides by its own body flag and ignores the shape bits.
            if (d != null) return d.body;
            // For materials, every shape except 7 (Carpet) blocks the cell, including slabs, posts
            // and small cubes.
            return BuildCore.VShape(v) != 7;    // placa (tapete) não ocupa a célula
        }
    }
}
