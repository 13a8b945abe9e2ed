/*
 * Holds the decoration type table for ids 64..127, plus the helpers that the model functions in
 * this partial class share. Ensure lazily creates a 128-slot array and runs every Register method,
 * each of which feeds Add. Get, Is and All each call Ensure, so the first access of any kind fills
 * the table. Value helpers add an open flag and a part index on top of BuildCore's encoding.
 * Geometry helpers map local directions and the parts of multi-cell pieces to world cells and
 * back. Emit draws a piece: it skips non-base parts, lowers tabletop items that stand on a table
 * or counter, and runs the model with any exception logged instead of thrown.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using static SelvaNex.VoxelFactory;

namespace SelvaNex
{
    /// <summary>TIPOS DE DECORAÇÃO — Móveis e Decorações.
    ///
    ///   Cada tipo é uma instância de DecoType com nome, categoria, preço, variantes (nome + cor)
    ///   e a função do modelador. As funções trabalham em coordenadas LOCAIS da célula, de 0 a 16.
    ///
    ///   A IDENTIDADE da peça é o par (tipo, variante). As ids 64..127 são a faixa das decorações.</summary>
    public static partial class DecoDefs
    {
        /// <summary>Faixa FECHADA de ids: 64 tipos.</summary>
        public const int First = 64, Last = 127;
        /// <summary>Bit do estado ABERTO (porta, portão, alçapão, baú...).</summary>
        public const int BitOpen = 1 << 13;
        /// <summary>Bit da variante espelhada.</summary>
        public const int MirrorVar = 1 << 3;

        /// <summary>
        /// The array is indexed directly by id. Its 128 slots fit ids up to 127, and slots 0..63
        /// stay null.
        /// </summary>
        static DecoType[] types;
        static void Ensure()
        {
            // Ensure assigns types before calling any Register method. Add calls Ensure again, and
            // this early return is what stops that nested call from re-registering everything.
            if (types != null) return;
            types = new DecoType[128];
            // The order of these calls is the order in which All lists the types, because Add
            // appends each new type to the end.
            RegisterStructure(); RegisterRoofs(); RegisterGlass();
            RegisterFurniture(); RegisterLights(); RegisterGarden(); RegisterXmas();
        }

        // CLASSE 0 — Estrutura
        public const int StairWood = 64, StairStone = 65, DoorWood = 66, DoorIron = 67,
            Trapdoor = 68, FenceWood = 69, FenceGate = 70, WallStone = 71, Railing = 72,
            Ladder = 73, Column = 74, Arch = 75;
        // CLASSE 1 — Telhados
        public const int RoofStraight = 76, RoofOuter = 77, RoofInner = 78, RoofRidge = 79,
            RoofLow = 80, Skylight = 81;
        // CLASSE 2 — Vidros e Janelas
        public const int GlassTint = 82, Stained = 83, Pane = 84, WindowFramed = 85,
            WindowArch = 86, WindowShutter = 87, WindowFlower = 88, Cathedral = 89;
        // CLASSE 3 — Mobília
        public const int Table = 90, Chair = 91, Bench = 92, Stool = 93, Bookshelf = 94,
            Bed = 95, Chest = 96, Wardrobe = 97, Counter = 98, Carpet = 99, Painting = 100;
        // CLASSE 4 — Iluminação e Chama
        public const int TorchWall = 101, TorchStand = 102, LanternHang = 103, LampPost = 104,
            Candles = 105, Chandelier = 106, StringLights = 107, CrystalLamp = 108,
            Campfire = 109, Fireplace = 110;
        // CLASSE 5 — Jardim e Exterior
        public const int FlowerPot = 111, Planter = 112, Hedge = 113, PottedTree = 114,
            GardenPath = 115, Fountain = 116, Trellis = 117, FlowerBed = 118;
        // CLASSE 6 — Natal / Inverno
        public const int XmasTree = 119, Garland = 120, Wreath = 121, Stocking = 122,
            Gifts = 123, CandyCane = 124, Snowman = 125, SnowBlock = 126, Sleigh = 127;

        // categorias das decorações no catálogo
        public const int CatStruct = 8, CatRoof = 9, CatGlass = 10, CatFurn = 11, CatLight = 12,
            CatGarden = 13, CatXmas = 14;

        // ferramenta que quebra a peça
        const int Pick = 0, Axe = 1;

        /// <summary>Registra/troca um tipo. Tipo sem variantes ganha uma variante vazia.</summary>
        public static void Add(DecoType t)
        {
            // A null type or an id outside 64..127 is rejected with a warning before Ensure runs,
            // so a bad registration never changes the table or the order list.
            if (t == null || t.id < First || t.id > Last)
            {
                Debug.LogWarning("[Draziland] peça de decoração com id fora de " + First + ".." + Last);
                return;
            }
            Ensure();
            // A type without variants gets one empty name. VarName then returns "" for it, and
            // FullName shows just the type name.
            if (t.vars == null || t.vars.Length == 0) t.vars = new[] { "" };
            // Registering an id again removes the old instance from the ordered list before adding
            // the new one. All then holds one entry per id, with the replacement moved to the end.
            if (types[t.id] != null) order.Remove(types[t.id]);
            types[t.id] = t;
            order.Add(t);
        }

        /// <summary>Todos os tipos, na ordem em que apareceram.</summary>
        public static IList<DecoType> All { get { Ensure(); return order; } }

        /// <summary>
        /// Ids outside the range return null without touching the array. In-range ids that were
        /// never registered also return null.
        /// </summary>
        public static DecoType Get(int t) { Ensure(); return t < First || t > Last ? null : types[t]; }
        public static bool Is(int t) { return Get(t) != null; }

        // ===== Os bits do VALOR de uma peça de decoração =====
        //  13     aberta (BitOpen)
        //  14..15 parte do conjunto (0 = base)
        public static int Var(ushort v) { return BuildCore.VShape(v); }
        public static bool Open(ushort v) { return (v & BitOpen) != 0; }

        /// <summary>
        /// Part is the 2-bit field at bits 14..15, so it is always 0..3. For example, a value with
        /// only bit 15 set gives part 2.
        /// </summary>
        public static int Part(ushort v) { return (v >> 14) & 3; }

        /// <summary>
        /// Part is masked to two bits before shifting, so a part of 5 is stored as 1. The open flag
        /// and part are ORed over whatever BuildCore.Val returns.
        /// </summary>
        public static ushort Make(int type, int var, int rot, bool open, int part)
        {
            return (ushort)(BuildCore.Val(type, var, rot) | (open ? BitOpen : 0) | ((part & 3) << 14));
        }
        public static ushort WithOpen(ushort v, bool open)
        {
            // Only bit 13 changes; every other bit of the value is kept.
            return open ? (ushort)(v | BitOpen) : (ushort)(v & ~BitOpen);
        }

        /// <summary>Nome da variante de um valor.</summary>
        public static string VarName(int t, int vr)
        {
            DecoType d = Get(t);
            if (d == null) return "";
            // For mirrorBit types only the low three bits index vars, so setting bit 3 (MirrorVar)
            // does not change the name. For example, vr 10 (8 | 2) reads entry 2.
            int i = d.mirrorBit ? vr & 7 : vr;
            // A negative or too-large index gives "" instead of throwing.
            return i >= 0 && i < d.vars.Length ? d.vars[i] : "";
        }
        public static string FullName(int t, int vr)
        {
            DecoType d = Get(t);
            // Ids that are not decorations fall back to BlockDefs.Name, so FullName works for any
            // block id.
            if (d == null) return BlockDefs.Name(t);
            string v = VarName(t, vr);
            // The variant is appended only when the type has more than one variant and the name is
            // not empty.
            return v.Length > 0 && d.vars.Length > 1 ? d.name + "  •  " + v : d.name;
        }

        // ===== Geometria de peça =====

        /// <summary>Direção global de uma direção LOCAL, pelo rot da peça.</summary>
        public static void LocalDir(int rot, int lx, int lz, out int wx, out int wz)
        {
            // Rotates a local offset by quarter turns. For example, local (0, 1) becomes (1, 0) at
            // rot 1, (0, -1) at rot 2 and (-1, 0) at rot 3. The mask maps any int, including
            // negatives, into 0..3.
            switch (rot & 3)
            {
                case 1: wx = lz; wz = -lx; break;
                case 2: wx = -lx; wz = -lz; break;
                case 3: wx = -lz; wz = lx; break;
                default: wx = lx; wz = lz; break;
            }
        }
        /// <summary>Rot que vira a peça para o lado (dx,dz).</summary>
        public static int RotFacing(float dx, float dz)
        {
            // The larger axis decides the result, and ties go to z. A negative dx gives 1, a
            // positive dx gives 3, a negative dz gives 0, and zero or positive dz gives 2.
            if (Mathf.Abs(dx) > Mathf.Abs(dz)) return dx < 0 ? 1 : 3;
            return dz < 0 ? 0 : 2;
        }
        /// <summary>Yaw correspondente a um rot.</summary>
        public static float YawOf(int rot)
        {
            // The yaw table is 0 → 180, 1 → 270, 2 → 0 and 3 → 90 degrees, again masking rot into
            // 0..3.
            switch (rot & 3)
            {
                case 1: return 270f;
                case 2: return 0f;
                case 3: return 90f;
                default: return 180f;
            }
        }

        /// <summary>Célula da parte k de uma peça cuja base está em (bx,byh,bz): peças altas
        /// empilham para cima, as demais seguem o +z local.</summary>
        public static void PartCell(DecoType d, int var, int rot, int k, int bx, int byh, int bz, out int x, out int yh, out int z)
        {
            // Part 0, or a null type, is the base cell itself.
            x = bx; yh = byh; z = bz;
            if (k == 0 || d == null) return;
            // For tall types each part sits 2 yh units higher. For example, k = 1 with byh 10
            // gives yh 12.
            if (d.Height(var) > 1)
            {
                yh = byh + 2 * k;
                return;
            }
            // Other multi-part pieces step k cells along local +z turned by rot. For example, rot
            // 1 with k = 1 gives (bx + 1, bz).
            int dx, dz;
            LocalDir(rot, 0, k, out dx, out dz);
            x = bx + dx;
            z = bz + dz;
        }

        /// <summary>Célula base de uma peça a partir de uma de suas partes.</summary>
        public static void BaseCell(ushort v, int x, int yh, int z, out int bx, out int byh, out int bz)
        {
            // BaseCell is the inverse of PartCell, and reads type, part, variant and rotation from
            // the value itself. For example, part 1 at rot 1 in cell (5, y, 3) has its base at (4,
            // y, 3).
            bx = x; byh = yh; bz = z;
            DecoType d = Get(BuildCore.VType(v));
            int k = Part(v);
            if (d == null || k == 0) return;
            if (d.Height(Var(v)) > 1)
            {
                byh = yh - 2 * k;
                return;
            }
            int dx, dz;
            LocalDir(BuildCore.VRot(v), 0, k, out dx, out dz);
            bx = x - dx;
            bz = z - dz;
        }

        /// <summary>Grupo de LIGAÇÃO de um tipo: peças do mesmo grupo se conectam entre si.
        /// Devolve 0 para tipos que não se ligam.</summary>
        public static int LinkGroup(int t)
        {
            // Cases use literal ids that match the constants above, for example 69 and 70 for
            // FenceWood and FenceGate, and 107 for StringLights. Changing a constant's value would
            // not update these cases.
            switch (t)
            {
                case 69: case 70: return 1; // cerca & portão
                case 71: return 2; // muro de pedra
                case 84: case 85: case 86: case 87: case 88: return 3; // vidraças
                case 72: return 4; // corrimão
                case 113: return 5; // cerca-viva
                case 107: return 6; // varal de luzes
                case 112: return 7; // canteiro
                case 99: return 8; // tapete
                case 118: return 9; // canteiro de flores
                case 120: return 10; // guirlanda
                default: return 0;
            }
        }

        // ===== Emissão =====

        public static void Emit(DecoOut o, DecoCtx c)
        {
            // Air, unregistered ids and types without a model draw nothing.
            DecoType d = Get(c.type);
            if (d == null || d.model == null) return;                  // ar ou desconhecido
            // Only part 0 draws, because the base model builds the whole multi-cell piece. Cells
            // holding parts k > 0 emit nothing.
            if (c.part > 0) return;                                    // parte k>0 do móvel
            // The saved origin is restored after the model runs, whether it returns or throws.
            // This keeps both the tabletop drop and any origin change made by a model out of the
            // next emission.
            Vector3 saved = o.origin;
            if (OnTabletop(c.type))
            {
                // The -2 offset is the cell below, the same query LanternModel uses.
                int below = c.TypeAt(0, -2, 0);
                if (below == Table || below == Counter)
                    o.origin = saved + Vector3.down * 0.0625f;         // assenta sobre mesa/balcão
            }
            // A model that throws is logged with the type name and message. Emission of the rest
            // of the world continues, and the origin is still restored.
            try { d.model(o, c); }
            catch (Exception e) { Debug.LogWarning("[Draziland] peça " + d.name + ": " + e.Message); }
            o.origin = saved;
        }

        /// <summary>Peças pequenas que descem para assentar sobre mesa/balcão.</summary>
        static bool OnTabletop(int t)
        {
            switch (t)
            {
                // The literal ids are 105 Candles, 111 FlowerPot, 123 Gifts, 108 CrystalLamp, 103
                // LanternHang and 114 PottedTree.
                case 105: case 111: case 123: case 108: case 103: case 114: return true;
                default: return false;
            }
        }

        // ===== Primitivas =====

        /// <summary>Cor a partir de um hex.</summary>
        public static Color H(string h) { return Hex(h); }
        /// <summary>
        /// Dk scales each RGB channel by 1 - k and keeps alpha. A negative k brightens:
        /// FireplaceModel's -0.2 gives a factor of 1.2, which can push channels above 1.
        /// </summary>
        public static Color Dk(Color c, float k = 0.2f) { return new Color(c.r * (1 - k), c.g * (1 - k), c.b * (1 - k), c.a); }
        /// <summary>
        /// Lt moves each channel k of the way toward 1. For example, r 0.5 with k 0.2 becomes 0.6,
        /// and alpha is kept.
        /// </summary>
        public static Color Lt(Color c, float k = 0.2f) { return new Color(c.r + (1 - c.r) * k, c.g + (1 - c.g) * k, c.b + (1 - c.b) * k, c.a); }
        public static Color A(Color c, float a) { return new Color(c.r, c.g, c.b, a); }

        /// <summary>
        /// Mixes the three coordinates with multipliers, an xor-shift and a multiply, relying on
        /// int wraparound for the large products.
        /// </summary>
        static int Hash(int x, int y, int z)
        {
            int h = x * 73856093 ^ y * 19349663 ^ z * 83492791;
            h = (h ^ (h >> 13)) * 1540483477;
            // Clearing the sign bit makes the result non-negative, which keeps Rnd's % 1000 in
            // 0..999 and its result in [0, 1).
            return (h ^ (h >> 15)) & int.MaxValue;
        }
        /// <summary>
        /// Md wraps negative remainders into 0..n-1. For example, Md(-3, 5) is 2, where plain %
        /// would give -3. An n of 0 throws.
        /// </summary>
        public static int Md(int a, int n) { int m = a % n; return m < 0 ? m + n : m; }

        /// <summary>Fração determinística [0,1) da célula.</summary>
        public static float Rnd(DecoCtx c, int salt) { return Hash(c.x * 7 + salt, c.yh * 3 - salt, c.z * 5 + salt * 13) % 1000 / 1000f; }

        // ===== CLASSE 3 — Mobília =====

        static void RegisterFurniture()
        {
            // Tool is Axe for the larger pieces and -1 for Carpet and Painting. Seat types carry
            // seatH and a label, and toggled types carry toggleWhat.
            Add(new DecoType { id = Table, name = "Mesa", cat = CatFurn, price = 30,
                tool = Axe, hard = 0.8f,
                from = "Mestre de Obras ou Bancada de Obras",
                vars = new[]{"Carvalho","Sombria","Redonda com Toalha","Pedra","Mármore e Ouro"}, varCols = new[]{"c08a52","5a3d2e","f4efe4","9a9690","f2f0ea"},
                cost = new[]{14,3},
                model = TableModel });
            Add(new DecoType { id = Chair, name = "Cadeira", cat = CatFurn, price = 20,
                tool = Axe, hard = 0.6f,
                seatH = 0.5f, seatLabel = "Sentar na cadeira",
                from = "Mestre de Obras ou Bancada de Obras",
                vars = new[]{"Carvalho","Sombria","Estofada Vermelha","Estofada Azul","Bambu","Real"}, varCols = new[]{"c08a52","5a3d2e","c8403a","3d6fb5","b8c860","ffd34d"},
                cost = new[]{14,2},
                model = ChairModel });
            Add(new DecoType { id = Bench, name = "Banco", cat = CatFurn, price = 24,
                tool = Axe, hard = 0.7f,
                seatH = 0.5f, seatLabel = "Sentar no banco",
                from = "Mestre de Obras ou Bancada de Obras",
                vars = new[]{"Jardim","Pedra","Ferro e Madeira","Sofá Vermelho","Sofá Verde"}, varCols = new[]{"c08a52","9a9690","3a3a44","c8403a","4a8a5a"},
                cost = new[]{14,3},
                model = BenchModel });
            // seatOf has five heights, one per variant, overriding seatH per variant. The tall
            // stool (index 3) sits highest at 0.72, and the pouf lowest at 0.38.
            Add(new DecoType { id = Stool, name = "Banquinho", cat = CatFurn, price = 12,
                tool = Axe, hard = 0.5f,
                seatH = 0.45f, seatLabel = "Sentar no banquinho",
                from = "Mestre de Obras ou Bancada de Obras",
                vars = new[]{"Madeira","Pufe","Toco","Banqueta Alta","Cogumelo"}, varCols = new[]{"c08a52","ff8fc0","8a6040","3a3a44","e8402a"},
                seatOf = new[]{0.45f,0.38f,0.45f,0.72f,0.5f},
                cost = new[]{14,1},
                model = StoolModel });
            Add(new DecoType { id = Bookshelf, name = "Estante", cat = CatFurn, price = 45,
                tool = Axe, hard = 1f,
                wall = true,
                from = "Mestre de Obras ou Bancada de Obras",
                vars = new[]{"Livros","Potes e Frascos","Pergaminhos","Plantas","Livros Arcanos"}, varCols = new[]{"8a5a3a","9cd8ff","e8d6a0","4fae52","9a5aff"},
                cost = new[]{14,4},
                model = ShelfModel });
            Add(new DecoType { id = Bed, name = "Cama", cat = CatFurn, price = 90,
                tool = Axe, hard = 0.8f,
                depth = 2,
                seatH = 0.55f, seatLabel = "Sentar na cama",
                from = "Mestre de Obras ou Bancada de Obras",
                vars = new[]{"Vermelha","Azul","Verde","Roxa","Real","Rústica"}, varCols = new[]{"c8403a","3d6fb5","4a9a4a","8a4ac8","ffd34d","8a6040"},
                cost = new[]{14,3,24,3},
                model = BedModel });
            Add(new DecoType { id = Chest, name = "Baú", cat = CatFurn, price = 40,
                tool = Axe, hard = 1f,
                toggle = true, toggleWhat = "o baú",
                from = "Mestre de Obras ou Bancada de Obras",
                vars = new[]{"Madeira","Reforçado","Dourado","Natalino"}, varCols = new[]{"a87a48","5a3d2e","ffd34d","c8302a"},
                cost = new[]{14,4,31,1},
                model = ChestModel });
            Add(new DecoType { id = Wardrobe, name = "Guarda-roupa", cat = CatFurn, price = 80,
                tool = Axe, hard = 1f,
                height = 2,
                toggle = true, toggleWhat = "o guarda-roupa",
                wall = true,
                from = "Mestre de Obras ou Bancada de Obras",
                vars = new[]{"Carvalho","Sombria","Branco","Azul Pintado"}, varCols = new[]{"a87a48","5a3d2e","f4efe4","5a8ac8"},
                cost = new[]{14,6},
                model = WardrobeModel });
            Add(new DecoType { id = Counter, name = "Balcão", cat = CatFurn, price = 35,
                tool = Axe, hard = 1f,
                wall = true,
                from = "Mestre de Obras ou Bancada de Obras",
                vars = new[]{"Madeira","Pedra","Mármore","Pia de Cozinha"}, varCols = new[]{"c08a52","9a9690","f2f0ea","e8e0d0"},
                cost = new[]{14,3,36,1},
                model = CounterModel });
            Add(new DecoType { id = Carpet, name = "Tapete", cat = CatFurn, price = 8,
                tool = -1, hard = 0.3f,
                outN = 2,
                from = "Mestre de Obras ou Bancada de Obras",
                vars = new[]{"Vermelho","Azul","Verde","Roxo","Bege","Xadrez","Dourado Real"}, varCols = new[]{"b8302a","2a5aa8","3a8a4a","6a3aa8","d8c4a0","e8e0d0","c89a2a"},
                cost = new[]{25,1},
                model = CarpetModel });
            Add(new DecoType { id = Painting, name = "Quadro", cat = CatFurn, price = 70,
                tool = -1, hard = 0.4f,
                wall = true,
                from = "Mestre de Obras ou Bancada de Obras",
                vars = new[]{"Ilha Flutuante","Dragão ao Pôr do Sol","Árvore Mãe","Navio no Mar","Montanha Nevada","Gato Laranja","Noite de Cometas","Casa de Cogumelo"}, varCols = new[]{"9fd8ff","ff8a2a","4fae52","3a6ad8","f4f8ff","ff9a3a","1a2040","e8402a"},
                cost = new[]{14,1,24,1},
                model = PaintingModel });
        }

        static void TableModel(DecoOut o, DecoCtx c)
        {
            o.rot = 0; // simétrica
            Color col = VarC(c, "c08a52", "5a3d2e", "f4efe4", "9a9690", "f2f0ea");
            o.C(0, 0, 0, 16, 15, 16);
            // The round tablecloth table returns early, so it never joins its neighbours or loses
            // legs.
            if (c.vr == 2)                           // redonda com toalha: pedestal + tampo redondo + toalha + vaso
            {
                Color col2 = H("8a6040");
                Color toa = H("f4efe4");
                o.Cen(8, 8, 1.5f, 1.5f, 0, 13, col2);
                o.Cen(8, 8, 4, 4, 0, 1, col2);
                o.Cen(8, 8, 7.5f, 5.5f, 13, 14.5f, toa);
                o.Cen(8, 8, 5.5f, 7.5f, 13, 14.5f, toa);
                o.Cen(8, 8, 6.6f, 6.6f, 13, 14.5f, toa);
                o.Cen(8, 8, 7.6f, 4.5f, 9.5f, 13, Dk(toa, 0.05f));
                o.Cen(8, 8, 4.5f, 7.6f, 9.5f, 13, Dk(toa, 0.05f));
                o.Cen(8, 8, 7.7f, 1.6f, 14.5f, 14.8f, H("c8403a")); // faixa vermelha
                o.Cen(8, 8, 1.2f, 1.2f, 14.8f, 17.5f, H("")); // vaso
                o.Cen(8, 8, 1.6f, 1.6f, 17.5f, 19, H(""));
                o.Cen(8.8f, 8, 0.8f, 0.8f, 18.4f, 19.6f, H(""));
                return;
            }
            bool pe = SameAt(c, +1, 0), pw = SameAt(c, -1, 0), pn = SameAt(c, 0, +1), ps = SameAt(c, 0, -1); // as vizinhas que TAMBÉM são Mesa
            // Sides joined to a matching neighbour extend the top to the cell edge, and free sides
            // are inset 0.5. For example, a table joined only at +x spans x 0.5..16.
            float x0 = pw ? 0 : .5f, x1 = pe ? 16 : 15.5f, z0 = ps ? 0 : .5f, z1 = pn ? 16 : 15.5f;           // quem liga encaixa o tampo
            bool spread = c.vr == 3, stone = c.vr == 4;
            Color slab = spread ? H("a8a49c") : col;
            // The stone variant (3) has a thicker top starting at 12.5 and skips the apron.
            o.B(x0, spread ? 12.5f : 13, z0, x1, 15, z1, slab);
            if (!spread)                              // saia do tampo nos lados livres
            {
                Color edge = Dk(col, 0.15f);
                if (!ps) o.B(x0 + 1, 11.5f, 1.2f, x1 - 1, 13, 2, edge);
                if (!pn) o.B(x0 + 1, 11.5f, 14, x1 - 1, 13, 14.8f, edge);
                if (!pw) o.B(1.2f, 11.5f, z0 + 1, 2, 13, z1 - 1, edge);
                if (!pe) o.B(14, 11.5f, z0 + 1, 14.8f, 13, z1 - 1, edge);
            }
            Color leg = stone ? H("9a9690") : spread ? H("8a8680") : Dk(col, 0.1f);
            float ls = spread ? 2.6f : 1.6f;
            // Bit 0 of i picks the east side (i even) or west side, and i < 2 picks north. For
            // example, i = 0 is the north-east leg, which is dropped if the table continues east
            // or north.
            for (int i = 0; i < 4; i++)
            {
                bool L = (i & 1) == 0, N = i < 2;
                if ((L ? pe : pw) || (N ? pn : ps)) continue;              // sem perna onde a mesa continua
                // Legs are inset so their outer face sits at 14.2 or starts at 1.8. With ls 1.6
                // the east leg spans 12.6..14.2.
                float lx = L ? 14.2f - ls : 1.8f, lz = N ? 14.2f - ls : 1.8f;
                o.B(lx, 0, lz, lx + ls, spread ? 12.5f : 13, lz + ls, leg);
                if (stone) o.B(lx - .3f, 0, lz - .3f, lx + ls + .3f, 1, lz + ls + .3f, Lt(leg, .2f));
            }
            if (stone)
            {
                o.B(x0, 14.9f, z0, x1, 15.3f, z0 + 0.5f, H("")); o.B(x0, 14.9f, z1 - .5f, x1, 15.3f, z1, H(""));
            }
            // Table-top items appear only on a table with no joined neighbour, and only where
            // Rnd(c, 3) is below 0.45. The choice is fixed per cell, so about 45% of lone tables
            // show them.
            if (!pw && !pe && !pn && !ps && Rnd(c, 3) < 0.45f) // enfeites sobre a mesa sozinha
            {
                o.Cen(8, 8, 2.6f, 2.6f, 15, 15.6f, H(""));
                o.Cen(7.2f, 7.4f, 0.9f, 0.9f, 15.6f, 17.2f, H("e8402a"));
                o.Cen(9, 8.6f, 0.9f, 0.9f, 15.6f, 17, H("6fd65a"));
                o.Cen(8.4f, 7, 0.8f, 0.8f, 15.6f, 16.8f, H(""));
            }
        }

        /// <summary>
        /// A neighbour counts only if it is at the same level and matches both type and variant.
        /// Tables of different variants therefore stay separate.
        /// </summary>
        static bool SameAt(DecoCtx c, int dx, int dz)
        { ushort w = c.At(dx, 0, dz); return BuildCore.VType(w) == c.type && Var(w) == c.vr; }

        static void ChairModel(DecoOut o, DecoCtx c)
        {
            Color col = VarC(c, "c08a52", "5a3d2e", "8a5a3a", "8a5a3a", "b8c860", "ffd34d");
            Color lg = Dk(col, 0.15f);
            // Variants 2, 3 and 5 get cushions. The others get three open back slats instead.
            bool upholstered = c.vr == 2 || c.vr == 3 || c.vr == 5;
            Color cushion = c.vr == 2 ? H("c8403a") : c.vr == 3 ? H("") : H("");
            // Four legs, 1.4 square, stand at 2.2 and 12.4 on each axis and reach height 7.
            foreach (float lx in new float[]{2.2f, 12.4f})
                foreach (float lz in new float[]{2.2f, 12.4f})
                    o.B(lx, 0, lz, lx + 1.4f, 7, lz + 1.4f, lg);
            o.B(2, 7, 2, 14, 8.6f, 14, col);          // assento
            o.C(2, 0, 2, 14, 8.6f, 14);
            // The backrest rises to 25 for variant 5 and 21 otherwise. Either way it extends above
            // the 16-unit cell.
            float top = c.vr == 5 ? 25 : 21;
            o.B(2.2f, 8.6f, 12.4f, 3.6f, top, 13.8f, lg); // encosto
            o.B(12.4f, 8.6f, 12.4f, 13.8f, top, 13.8f, lg);
            o.C(2, 8.6f, 12.4f, 14, top, 14);
            if (upholstered)
            {
                o.B(2.6f, 8.6f, 2.6f, 13.4f, 10, 12.4f, cushion);
                o.B(3.6f, 10, 12.6f, 12.4f, top - 1.5f, 13.6f, cushion);
                if (c.vr == 5) // encosto real: coroa no topo
                {
                    o.B(6.6f, top - 1, 12.4f, 9.4f, top + 1.6f, 13.8f, col);
                    o.G(7.4f, top + 1.6f, 12.8f, 8.6f, top + 2.6f, 13.4f, H(""));
                }
                o.B(2.2f, top - 1.5f, 12.4f, 13.8f, top, 13.8f, col);
            }
            else
            {
                // The open back has three slats spaced 3.4 apart: 11..12.6, 14.4..16 and
                // 17.8..19.4.
                for (int i = 0; i < 3; i++) o.B(3.6f, 11 + i * 3.4f, 12.8f, 12.4f, 12.6f + i * 3.4f, 13.4f, col);
            }
            // The loop variable is used as a height here, so variant 4 gets bands at 4..4.6 and
            // 16..16.6 on both back posts.
            if (c.vr == 4)
                foreach (float lx in new float[]{4, 16})
                {
                    o.B(2, lx, 12.2f, 3.8f, lx + .6f, 14, Dk(col, .35f));
                    o.B(12.2f, lx, 12.2f, 14f, lx + .6f, 14, Dk(col, .35f));
                }
        }

        static void BenchModel(DecoOut o, DecoCtx c)
        {
            Color col = VarC(c, "c08a52", "9a9690", "c08a52", "c8403a", "4a8a5a");
            bool pw = c.SameSide(-1, 0), pe = c.SameSide(1, 0); // mesma espécie do lado: assento/espaldar contínuo
            // An end with a matching neighbour runs to the cell edge, and a free end stops 1 unit
            // short, which makes joined benches one continuous seat.
            float x0 = pw ? 0 : 1, x1 = pe ? 16 : 15;
            o.C(0, 0, 2, 16, 8.6f, 14);
            switch (c.vr)
            {
                // Supports appear only on free ends. The low base between them is added only when
                // both ends are free, because the break exits first otherwise.
                case 1: // pedra: bloco de assento sobre dois apoios
                    o.B(x0, 6, 2.5f, x1, 9, 13.5f, col);
                    if (!pw) o.B(2, 0, 3.5f, 5, 6, 12.5f, Dk(col, 0.1f));
                    if (!pe) o.B(11, 0, 3.5f, 14, 6, 12.5f, Dk(col, 0.1f));
                    if (pw || pe) break;
                    o.B(5, 0, 3.5f, 11, 1, 12.5f, Dk(col, .15f)); break;
                // Armrests and feet appear only on ends without a neighbour. The foot at x 1
                // belongs to the west end and the foot at 14 to the east end.
                case 3: case 4: // sofás: estrado + assento + encosto alto
                    Color lg = Dk(col, 0.15f);
                    o.B(x0, 1.5f, 2, x1, 7, 14, lg);
                    o.B(x0 + (pw ? 0 : .5f), 7, 2.4f, x1 - (pe ? 0 : .5f), 9.4f, 12.5f, col);
                    o.B(x0, 7, 12, x1, 19, 15, lg);
                    o.B(x0 + .5f, 9.4f, 11, x1 - .5f, 17, 12.4f, Lt(col, .08f));
                    o.C(0, 8.6f, 12, 16, 19, 15);
                    if (!pw) o.B(0, 1.5f, 2, 2.2f, 12.5f, 15, lg);
                    if (!pe) o.B(13.8f, 1.5f, 2, 16, 12.5f, 15, lg);
                    foreach (float px in new float[]{1, 14})
                        if (px < 8 && !pw || px > 8 && !pe) { o.B(px, 0, 2.5f, px + 1, 1.5f, 3.5f, H("")); o.B(px, 0, 13, px + 1, 1.5f, 14, H("")); }
                    // Rnd(c, 1) places an extra piece on about half of the sofa cells, the same
                    // cells every time.
                    if (Rnd(c, 1) < 0.5f) o.B(10, 9.4f, 9, 13.5f, 13, 11.6f, H(""));
                    break;
                default: // jardim / ferro e madeira: tábuas de assento + espaldar
                    Color sc = c.vr == 2 ? H("2a2830") : Dk(col, 0.25f);
                    // Four seat planks step 2.6 along z, covering 2.8..4.8, 5.4..7.4, 8..10 and
                    // 10.6..12.6, with every other plank slightly darker.
                    for (int i = 0; i < 4; i++)
                        o.B(x0, 7.4f, 2.8f + i * 2.6f, x1, 8.6f, 4.8f + i * 2.6f, (i & 1) == 0 ? col : Dk(col, .06f));
                    for (int i = 0; i < 3; i++)
                        o.B(x0, 11f + i * 2.8f, 12.6f, x1, 12.8f + i * 2.8f, 13.6f, (i & 1) == 0 ? col : Dk(col, .06f));
                    o.C(0, 8.6f, 12.4f, 16, 19, 14);
                    // Side frames at x 1.4 and 13.4 are skipped on joined ends, so a row of
                    // benches has frames only at its outer ends.
                    foreach (int side in new[] { 0, 1 })    // armação lateral
                    {
                        if (side == 0 && pw || side == 1 && pe) continue;
                        float sx = side == 0 ? 1.4f : 13.4f;
                        o.B(sx, 0, 3, sx + 1.2f, 7.4f, 4.2f, sc); o.B(sx, 0, 12.2f, sx + 1.2f, 19, 13.4f, sc);
                        o.B(sx, 11, 3, sx + 1.2f, 12.2f, 13.4f, sc); o.B(sx, 7.4f, 3.4f, sx + 1.2f, 11, 4.2f, sc);
                    }
                    break;
            }
        }
    }
}
