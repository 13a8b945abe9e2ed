using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Tipos de bloco e suas cores. O ID do bloco é um byte — até 256 tipos.
    /// Cores por rosto: topo, lados e base (ex.: grama: verde/terra/terra escura).
    /// </summary>
    public static class VoxelBlocks
    {
        // ---- IDs (NÃO alterar: estão salvos nos mundos) ----
        public const byte Air = 0;
        /// <summary>
        /// Values are stored in saved worlds and sent over the network; changing a number
        /// reinterprets existing blocks.
        /// </summary>
        public const byte Grass = 1;
        public const byte Dirt = 2;
        public const byte Stone = 3;
        public const byte Sand = 4;
        public const byte Sandstone = 5;
        public const byte Snow = 6;
        public const byte Ice = 7;
        public const byte Water = 8;
        public const byte Log = 9;
        public const byte Leaves = 10;
        public const byte Coal = 11;        // carvão
        public const byte CopperOre = 12;   // cobre
        public const byte IronOre = 13;     // ferro
        public const byte SilverOre = 14;   // prata
        public const byte Crystal = 15;     // luminoso
        public const byte Bedrock = 16;     // fundo do mundo, indestrutível
        // Blocos construídos (toda a partir do inventário)
        public const byte Planks = 17;      // tábuas
        public const byte Cobble = 18;      // pedregulho (pedra "arranhada")
        public const byte Gravel = 19;      // cascalho
        public const byte Clay = 20;        // argila
        public const byte Cactus = 21;      // cacto
        // Variantes de bioma (ficam no final de propósito — ids antigos não mudam)
        public const byte ForestGrass = 22; // grama da floresta: capim mais escuro
        public const byte JungleLeaves = 23;// folhas da selva: verde vivo, bem densas
        public const byte PineLeaves = 24;  // folhas de pinheiro: verde-azulado sem frutos
        public const byte BirchLog = 25;    // tronco de bétula: casca CLARA, quase branca
        public const byte MushStem = 26;    // caule de cogumelo gigante: bege macio
        public const byte MushCap = 27;     // chapéu de cogumelo gigante: coral, sólido
        public const byte Torch = 28;       // tocha: fogo suave, Luz. Leve e iluminante
        public const byte Brick = 29;       // tijolo vermelho
        public const byte RedSand = 30;     // areia vermelha do deserto
        public const byte Terracotta = 31;  // terracota laranja disco
        public const byte SwampGrass = 32;  // grama do pântano: marrom-esverdeado
        public const byte Mud = 33;         // lama: marrom-escura, úmida
        public const byte Lava = 34;        // lava: laranja-vermelha, Luz (fonte se espalha pelas cavernas)
        public const byte Obsidian = 35;    // obsidiana: preto-roxo, duríssima (rasa/oceano)
        public const byte DarkGrass = 36;   // grama sombria: lilás escura (floresta torta)
        public const byte DarkLeaves = 37;  // folhas sombrias: roxas escuras
        public const byte GlowShroom = 38;  // cogumelo brilhante: rosa, Luz fraca (cavernas)
        public const byte SnowGrass = 39;   // grama nevada: verde coberta de neve (montanha baixa)
        public const byte AcaciaLeaves = 40;// folhas de acácia: verde-dourado (savana)
        public const byte Flowers = 41;     // canteiro de flores: grama FLORIDA colorida
        // ---- ID a partir daqui são NOVOS — nunca reordenar/renumerar (ver VoxelSave).
        public const byte GoldOre = 42;     // ouro: amarelo fosco, pontinhos quentes
        public const byte BirchLeaves = 43; // folhas de bétula: verde clarinho e leve
        public const byte StoneBrick = 44;  // tijolo de pedra do castelo: cinza-azulado
        public const byte Glass = 45;       // vidro: sólido, mas transparente
        /// <summary>
        /// Sizes every table; a new ID must be below Count and Count raised with it, or def writes
        /// past the arrays.
        /// </summary>
        public const byte Count = 46;

        /// <summary>
        /// All tables are indexed by block ID, from 0 to Count - 1.
        /// </summary>
        public static readonly string[] Names;

        // Índice 0..45 preenchido por Define() abaixo. Hardness = segundos para quebrar (mineração).
        static readonly Color[] top, side, bottom;
        public static readonly float[] Hardness;
        public static readonly byte[] Drop;      // bloco que cai ao quebrar (Ar = nada cai)

        /// <summary>Sólido/não-sólido. Água e ar passam; o resto alimenta o raycast.</summary>
        public static readonly bool[] Solid;
        /// <summary>Bloco emite luz (mesh levemente brilhante) — cristais.</summary>
        public static readonly bool[] Glow;
        /// <summary>Bloco é folhas/copa: folhagem de árvore. Controla que view-distance vale
        /// nos enfeites do jogador (<see cref="AdvMap.Structure"/>.<c>foliage</c>).</summary>
        public static readonly bool[] Foliage;

        /// <summary>
        /// drop 255 means "drops itself", so ID 255 can never be a block type. Note the default is
        /// solid, so only non-solid blocks must pass false.
        /// </summary>
        internal static void Define(byte id, string name, string t, string s, string b, float hard,
                        byte drop = 255, bool glow = false, bool foliage = false, bool solid = true)
        {
            Names[id] = name; top[id] = Hex(t); side[id] = Hex(s); bottom[id] = Hex(b);
            // Example: Stone passes Cobble, so it drops 18; Leaves pass Air, so nothing drops.
            Hardness[id] = hard; Drop[id] = drop == 255 ? id : drop; Glow[id] = glow;
            Foliage[id] = foliage; Solid[id] = solid;
        }

        /// <summary>
        /// The arrays must be allocated before any def call; def writes into them directly.
        /// </summary>
        static VoxelBlocks()
        {
            Names = new string[Count];
            top = new Color[Count]; side = new Color[Count]; bottom = new Color[Count];
            Hardness = new float[Count]; Drop = new byte[Count];
            Solid = new bool[Count]; Glow = new bool[Count]; Foliage = new bool[Count];

            // Air takes the explicit drop 0, not the default 255, which would also resolve to 0
            // via the self-drop rule.
            Define(Air,        "Ar",            "000000","000000","000000", 0f, 0, false, false, false);
            Define(Grass,      "Grama",         "6cbf4a","7a6a46","7a5a3a", 0.5f, Dirt, false, false, true);
            Define(Dirt,       "Terra",         "8a6a46","7e5f3e","6e5236", 0.45f, Dirt);
            Define(Stone,      "Pedra",         "8c8a92","7f7d86","6e6c75", 1.4f, Cobble);
            Define(Sand,       "Areia",         "e8d49a","dcc78c","cdb87e", 0.4f, Sand);
            Define(Sandstone,  "Arenito",       "e0c486","d2b070","c4a262", 1.1f, Sandstone);
            Define(Snow,       "Neve",          "f4f8ff","e6eef8","d8e2f0", 0.35f, Snow);
            Define(Ice,        "Gelo",          "a8d8f4","98cdee","88c0e4", 0.7f, Ice);
            // Hardness 0 and non-solid: the mining raycast passes through water, and it drops
            // nothing.
            Define(Water,      "Água",          "3a8ad4","3a8ad4","3a8ad4", 0f,  Air, false, false, false);
            Define(Log,        "Tronco",        "a8865a","6b4a2f","a8865a", 1f,  Log);
            Define(Leaves,     "Folhas",        "4f9a3a","4a9036","448432", 0.2f, Air, false, true);
            Define(Coal,       "Carvão",        "5a5860","4e4c54","45434a", 1.6f, Coal);
            Define(CopperOre,  "Minério de Cobre","c07a4a","b06e42","9e623a", 1.8f, CopperOre);
            Define(IronOre,    "Minério de Ferro","c8b0a0","b8a090","a89080", 2.1f, IronOre);
            Define(SilverOre,  "Minério de Prata","d8e0ec","c8d0dc","b8c0cc", 2.4f, SilverOre);
            Define(Crystal,    "Cristal",       "8fe8ff","6fd8f4","5ac8e8", 1.2f, Crystal, true);
            // Hardness 999 s makes the bottom of the world effectively unbreakable by mining.
            Define(Bedrock,    "Rocha-mãe",     "2e2c34","2a2830","26242c", 999f, Bedrock);

            // Blocos de construção
            Define(Planks,     "Tábuas",        "c49a64","b48a56","a47c4a", 0.8f, Planks);
            Define(Cobble,     "Pedregulho",    "7a7880","6e6c74","626068", 1.3f, Cobble);
            Define(Gravel,     "Cascalho",      "8a8480","7e7874","726c68", 0.55f, Gravel);
            Define(Clay,       "Argila",        "a8aeb8","9ca2ac","9096a0", 0.5f, Clay);
            Define(Cactus,     "Cacto",         "5aa040","4e9238","448430", 0.4f, Cactus);

            // Variantes de bioma
            Define(ForestGrass,"Grama da Floresta","4f9a3e","6e5e40","6e5236", 0.5f, Dirt, false, false, true);
            Define(JungleLeaves,"Folhas da Selva","3fae3a","38a034","30902e", 0.2f, Air, false, true);
            Define(PineLeaves, "Folhas de Pinheiro","2f6a3e","2a6038","245432", 0.2f, Air, false, true);
            Define(BirchLog,   "Tronco de Bétula","e8e2d4","d8d2c4","e8e2d4", 1f, BirchLog);
            Define(MushStem,   "Caule de Cogumelo","e8dcd0","d8ccc0","c8bcb0", 0.4f, MushStem);
            Define(MushCap,    "Chapéu de Cogumelo","d04a5a","c0404e","a03644", 0.3f, MushCap);

            // Construção e natureza de bioma (mais tipos para criar — 256 cabem)
            Define(Torch,      "Tocha",         "ffd36a","ffb84a","c08a3a", 0.1f, Torch, true);
            Define(Brick,      "Tijolo",        "b8584a","a84c40","984238", 1.6f, Brick);
            Define(RedSand,    "Areia Vermelha","d88a4a","c87c40","b87038", 0.4f, RedSand);
            Define(Terracotta, "Terracota",     "c06a46","b46040","a4563a", 1.2f, Terracotta);
            Define(SwampGrass, "Grama do Pântano","5a7a3a","5a5236","4e4630", 0.5f, Mud, false, false, true);
            Define(Mud,        "Lama",          "5a4a36","52422e","4a3c2a", 0.45f, Mud);
            // Lava: manda Hardness enorme — o jogador nunca a quebra direto (a fonte é o
            // que tem vida na mão). Solid=false: o raycast de mineração passa por cima dela.
            Define(Lava,       "Lava",          "ff7a2a","ff6a1a","e05a14", 999f, Air, true, false, false);
            Define(Obsidian,   "Obsidiana",     "2a2234","241e2e","1e1828", 4f, Obsidian);
            Define(DarkGrass,  "Grama Sombria", "6a4a9a","4a3a5a","3e3050", 0.5f, Dirt, false, false, true);
            Define(DarkLeaves, "Folhas Sombrias","8a4aba","7a40a8","6a3896", 0.2f, Air, false, true);
            Define(GlowShroom, "Cogumelo Brilhante","ff5a7a","e04a6a","c03a5a", 0.3f, GlowShroom, true);
            Define(SnowGrass,  "Grama Nevada",  "eef4fa","8a7a5a","6e5236", 0.5f, Dirt, false, false, true);
            Define(AcaciaLeaves,"Folhas de Acácia","8aa83a","7e9a34","728c2e", 0.2f, Air, false, true);
            Define(Flowers,    "Grama Florida", "7cc44e","7a6a46","7a5a3a", 0.5f, Dirt, false, false, true);  // recolhe como grama

            // ---- Bloco novo: gerar no FINAL, nunca no meio (ver VoxelSave).
            Define(GoldOre,     "Minério de Ouro", "f2c84a","e0b63e","cea434", 2.2f, GoldOre);  // amarelo fosco, pontinhos acima do ferro
            Define(BirchLeaves, "Folhas de Bétula", "8ac25a","80b652","76aa4a", 0.2f, Air, false, true);  // verde clarinho, mais leve
            Define(StoneBrick,  "Tijolo de Pedra","9a98a2","8c8a94","7e7c86", 1.6f, StoneBrick);  // cinza-azulado, menos frio que o Brick
            // Solid for collision and raycast, but IsOpaque reports false for it, so neighbouring
            // faces still render.
            Define(Glass,       "Vidro",         "cfeeff","bfe6ff","afdcf8", 0.3f, Glass, false, false, true);  // transparente em massa: sólido, NÃO-opaco (ver IsOpaque)
        }

        static Color Hex(string h)
        {
            // Expects a six-digit hex string RRGGBB, with no '#'; any other input makes Convert
            // throw.
            int v = System.Convert.ToInt32(h, 16);
            // Example: "6cbf4a" gives r=0x6c/255≈0.42, g=0xbf/255=0.75, b=0x4a/255≈0.29.
            return new Color(((v >> 16) & 0xFF) / 255f, ((v >> 8) & 0xFF) / 255f, (v & 0xFF) / 255f);
        }

        /// <summary>
        /// IDs at or above Count count as non-solid instead of indexing past the array.
        /// </summary>
        public static bool IsSolid(byte b) => b < Count && Solid[b];

        /// <summary>Preenche o bloco na malha ESCONDENDO a face do lado que ele encosta?
        /// Exceções: Ar e os líquidos (Água/Lava) NÃO são sólidos para o raycast (ver
        /// <see cref="AdvEngine"/> — dá pra mineirar *através* deles), mas ainda assim têm
        /// que desenhar a face de cima e encostar nos blocos ao redor, ou aparece um furo na
        /// superfície da água/lava ou cai o bloco de terra que ficou coberto por baixo.</summary>
        public static bool IsOpaque(byte b)
        {
            // Torch is drawn as non-opaque, so blocks behind it keep their faces.
            if (b == Air || b == Water || b == Lava || b == Glass || b == Torch) return false;
            // Unknown IDs at or above Count are treated as non-opaque.
            return b < Count;  // Glass: sólido mas totalmente transparente — vê-se a água/terreno por dentro
        }

        /// <summary>Bloco é folhagem de copa (árvore normal/Acácia/Bétula/Selva/Pinheiro/Sombria)?</summary>
        public static bool IsLeaves(byte b) => b < Count && Foliage[b];

        /// <summary>Cor de uma face: 0=topo, 1=lados, 2=base — com leve variação de brilho
        /// determinística (mesma posição, mesma cor) pra não ficar chapado.</summary>
        public static Color FaceColor(byte b, int face, int wx, int wy, int wz)
        {
            Color c;
            // Only 2 selects the bottom and only 0 the top; any other face value falls to the side
            // colour.
            if (face == 2) c = bottom[b];
            else if (face == 0) c = top[b];
            else c = side[b];
            // The same position and block always hash to the same value, so the colour holds
            // steady between remeshes. Water gets ±0.02 instead of ±0.045 so its surface stays
            // even.
            float jit = (VoxelNoise.Hash01(wx, wy, wz, b) - 0.5f) * (b == Water ? 0.04f : 0.09f);
            // Varia o TOPO do Canteiro entre as cores das 4 flores (-mesmo truque do Caça
            // Buracos, ingrediente comprovado): a grama sem flor continua verde, ponto a ponto.
            if (b == Flowers && face == 0)
            {
                uint h = VoxelNoise.Hash(wx, wy, wz, 77);
                // The low two bits select about one top face in four to get a flower; the next two
                // bits pick which of the four colours.
                if ((h & 3u) == 0u) c = flowerCols[(h >> 2) & 3];
            }
            // The jitter moves all three channels equally, shifting brightness, not hue; it is
            // clamped so it never exceeds 0–1.
            return new Color(Mathf.Clamp01(c.r + jit), Mathf.Clamp01(c.g + jit), Mathf.Clamp01(c.b + jit), 1f);
        }

        /// <summary>Cor do bloco pra ícone de item (usa o topo).</summary>
        public static Color ItemColor(byte b) => b < Count ? top[b] : Color.white;

        // As 4 cores de flor do Canteiro — as mesmas do Caça Buracos (FacedMap.flower).
        static readonly Color[] flowerCols = { Hex("ffe36a"), Hex("ff8ac8"), Hex("ffffff"), Hex("9a8aff") };
    }
}
