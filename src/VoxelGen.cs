/*
 * Builds the block data for one 16x16x128 chunk from a seed, so any chunk can be generated on its
 * own. The constructor picks a Style from the seed and version. Column turns a world (x, z) into a
 * height and a biome through layered noise. Fill runs Column over every column and writes rock,
 * soil and water through FillColumn, then carves Caves using the stored heights, and places Trees
 * last. Trees re-run Column for cells just outside the chunk, so neighbouring chunks draw matching
 * halves of any tree that crosses their border.
 */
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Gerador do mundo Bravanix: ruído → continente, relevo e clima → bioma de cada coluna;
    /// preenche um chunk (16 x 128 x 16) com rocha, solo do bioma, mar até y = 40, cavernas,
    /// minérios e árvores. Mesma semente + mesma versão = o mesmo mundo, bloco a bloco.
    /// </summary>
    public sealed class VoxelGen
    {
        /// <summary>
        /// ZoneOf, TreeChance and FillColumn switch on these values, and BiomeNames is read by the
        /// same order, so the two lists must stay aligned.
        /// </summary>
        public enum Biome { Ocean, Beach, Plains, Forest, Birch, Jungle, Savanna, Swamp, Taiga, Alps, Desert, Mesa }

        /// <summary>
        /// CS is the chunk width and depth, and H is the column height in blocks. Columns whose top
        /// is below Sea get water up to y = Sea inclusive.
        /// </summary>
        public const int CS = 16, H = 128, Sea = 40;

        /// <summary>Tipo de mundo. Versão 1 = gerador antigo (um tipo só); versão 2 sorteia pela semente.</summary>
        public struct Style
        {
            public int kind;        // índice em StyleNames
            public bool v2;         // gerador novo: ninguém nasce na praia
            public float land;      // viés de terra firme
            public float scale;     // tamanho das massas de terra
            public float hills;     // amplitude das colinas
            public float peaks;     // força das montanhas
        }

        /// <summary>
        /// Read by Style.kind; kind 0 comes only from worlds below version 2.
        /// </summary>
        static readonly string[] StyleNames = { "Clássico", "Continente", "Arquipélago", "Serras", "Planícies" };
        static readonly string[] BiomeNames =
            { "Oceano", "Praia", "Planície", "Floresta", "Bosque de Bétulas", "Selva", "Savana", "Pântano", "Taiga", "Alpes", "Deserto", "Planalto Rubro" };

        public readonly int seed, version;
        public readonly Style st;

        /// <summary>
        /// The style is fixed here, and no later method writes seed, version or st.
        /// </summary>
        public VoxelGen(int seed, int version)
        {
            this.seed = seed; this.version = version;
            st = StyleOf(seed, version);
        }

        /// <summary>
        /// From version 2 on, the seed hash picks one of four styles. For example, remainder 1
        /// gives kind 2 with land -0.08 and scale 0.55: less land bias and smaller land masses.
        /// </summary>
        static Style StyleOf(int seed, int version)
        {
            if (version < 2) return new Style { kind = 0, land = 0.04f, scale = 1f, hills = 1f, peaks = 1f };
            switch (VoxelNoise.Hash(seed, 0, 0, 4242) % 4u)
            {
                case 0: return new Style { kind = 1, v2 = true, land = 0.08f, scale = 1.3f, hills = 1f, peaks = 1f };
                case 1: return new Style { kind = 2, v2 = true, land = -0.08f, scale = 0.55f, hills = 0.8f, peaks = 0.6f };
                case 2: return new Style { kind = 3, v2 = true, land = 0.04f, scale = 1f, hills = 1.3f, peaks = 1.6f };
                default: return new Style { kind = 4, v2 = true, land = 0.1f, scale = 1.2f, hills = 0.55f, peaks = 0.4f };
            }
        }

        /// <summary>
        /// Rebuilds the style only to read its kind, so no generator instance is needed.
        /// </summary>
        public static string StyleName(int seed, int version) => StyleNames[StyleOf(seed, version).kind];

        public static string BiomeName(Biome b) => BiomeNames[Mathf.Clamp((int)b, 0, BiomeNames.Length - 1)];

        /// <summary>Zona dos monstros que aparecem no bioma.</summary>
        public static Zone ZoneOf(Biome b)
        {
            // Plains, Beach and any unlisted value fall through to Meadow.
            switch (b)
            {
                case Biome.Forest: case Biome.Birch: return Zone.Forest;
                case Biome.Jungle: return Zone.Jungle;
                case Biome.Swamp: return Zone.Swamp;
                case Biome.Taiga: case Biome.Alps: return Zone.Ice;
                case Biome.Desert: case Biome.Mesa: case Biome.Savanna: return Zone.Desert;
                case Biome.Ocean: return Zone.Ocean;
                default: return Zone.Meadow;
            }
        }

        /// <summary>Centro da terra inicial: o relevo garante terra firme em volta da origem.</summary>
        public Vector2Int SpawnCenter() => Vector2Int.zero;

        // ruído fractal esticado para ocupar 0..1
        float N(float x, float z, int salt, int oct) => Mathf.Clamp01((VoxelNoise.Fbm(x, z, seed + salt, oct) - 0.5f) * 2.4f + 0.5f);

        /// <summary>Bioma e altura (y do bloco do topo, sem contar a água) da coluna (x, z).</summary>
        public Biome Column(int x, int z, out int h)
        {
            // st.scale multiplies the 420 and 400 block divisors below, so a larger value spreads
            // continents and mountain zones over more blocks.
            float sc = st.scale;
            // Distance from the world origin drives both the land boost near spawn and the
            // mountain cut-off.
            float r = Mathf.Sqrt((float)x * x + (float)z * z);
            float land = N(x / (420f * sc), z / (420f * sc), 1, 4) + st.land;
            // Adds 0.25 at the origin and fades to nothing at 260 blocks. At r = 130 the boost is
            // 0.125.
            land += Mathf.Max(0f, 1f - r / 260f) * 0.25f;               // terra firme em volta do spawn
            // coast is 0 for land below 0.40, which is pure sea floor, and 1 above 0.52, which is
            // pure land. In between it blends, and it later mixes seaH and landH.
            float coast = Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(0.40f, 0.52f, land));
            float hills = N(x / 120f, z / 120f, 11, 3) - 0.5f;
            float detail = N(x / 28f, z / 28f, 23, 2) - 0.5f;
            // ridge is 1 where the noise crosses 0.5, and squaring sharpens those crests into
            // narrow ridges.
            float ridge = 1f - Mathf.Abs(2f * N(x / 150f, z / 150f, 41, 3) - 1f);
            ridge *= ridge;
            float mount = Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(0.55f, 0.8f, N(x / (400f * sc), z / (400f * sc), 37, 2)));
            // The distance factor is 0 up to r = 48 and reaches 1 at r = 208, so mountains fade in
            // away from the origin.
            mount = Mathf.Clamp01(mount * st.peaks) * Mathf.Clamp01(r / 160f - 0.3f);   // sem serra colada ao spawn

            // Worked example: with land 0.52 and hills, detail and mount all 0, landH = 40 + 3 =
            // 43, three blocks above the sea.
            float landH = Sea + 3f + (land - 0.52f) * 20f + hills * 22f * st.hills + detail * 5f + mount * (14f + ridge * 46f);
            // The sea floor sinks as land drops. At land 0.21 the clamp term is 1, so seaH = 40 -
            // 3 - 18 = 19, plus detail.
            float seaH = Sea - 3f - Mathf.Clamp01((0.46f - land) / 0.25f) * 18f + detail * 3f;
            // Above land 0.52 only landH counts, and below 0.40 only seaH counts.
            float hf = Mathf.Lerp(seaH, landH, coast);

            // clima: temperatura cai com a altitude; o detalhe deixa as bordas irregulares
            float temp = N(x / 600f, z / 600f, 53, 2) + detail * 0.08f - Mathf.Max(0f, hf - (Sea + 20f)) * 0.006f;
            // Temperature above drops 0.006 per block over y = 60, for example by 0.3 at height
            // 110, which pushes high ground toward Taiga. Humidity subtracts the detail that
            // temperature added, so the two borders wobble in opposite directions.
            float hum = N(x / 520f, z / 520f, 67, 2) - detail * 0.08f;

            // pântano: terra baixa, úmida e temperada, achatada rente à água
            float swampK = coast > 0.6f && temp > 0.35f && temp < 0.7f && mount < 0.2f
                ? Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(0.68f, 0.8f, hum)) : 0f;
            // Pulls the height toward Sea + 0.6 plus or minus 1.25 in proportion to swampK. At
            // swampK 1 the column floors to y 39 to 41.
            if (swampK > 0f) hf = Mathf.Lerp(hf, Sea + 0.6f + detail * 2.5f, swampK);
            // Only the stronger half of the blend counts as swamp when choosing the biome; weaker
            // blends just flatten the ground.
            bool swamp = swampK > 0.5f;

            // Halves everything above 100, so 120 becomes 110, which keeps peaks below the clamp.
            if (hf > 100f) hf = 100f + (hf - 100f) * 0.5f;
            // Clamped to 4..116, which leaves at least 12 blocks of air above any top.
            h = Mathf.Clamp(Mathf.FloorToInt(hf), 4, H - 12);

            // Sunken swamp columns at y 38 or 39 stay swamp under shallow water; deeper columns
            // are ocean.
            if (h < Sea) return swamp && h >= Sea - 2 ? Biome.Swamp : Biome.Ocean;
            if (swamp) return Biome.Swamp;
            // Beach covers the first two block levels above the sea, and only where coast has not
            // fully become land.
            if (h <= Sea + 1 && coast < 0.95f) return Biome.Beach;
            // The checks run in priority order: swamp, beach and alpine height come first, then
            // cold, then hot split by humidity, then temperate.
            if (mount > 0.35f && h > Sea + 30) return Biome.Alps;
            if (temp < 0.25f) return Biome.Taiga;
            if (temp > 0.68f)
            {
                // A separate noise splits dry hot land into Mesa patches inside the desert.
                if (hum < 0.35f) return N(x / 200f, z / 200f, 83, 2) > 0.6f ? Biome.Mesa : Biome.Desert;
                return hum < 0.58f ? Biome.Savanna : Biome.Jungle;
            }
            // Birch groves appear as patches inside humid temperate forest.
            if (hum > 0.55f) return N(x / 90f, z / 90f, 79, 2) > 0.62f ? Biome.Birch : Biome.Forest;
            return Biome.Plains;
        }

        /// <summary>
        /// The layout is y-major: each horizontal 16x16 layer takes 256 consecutive bytes, so b
        /// must hold 16 * 16 * 128 = 32768 entries.
        /// </summary>
        static int Idx(int x, int y, int z) => x + CS * (z + CS * y);

        /// <summary>Preenche o chunk (cx, cz): índice x + 16 * (z + 16 * y), como o VoxelMesher lê.</summary>
        public void Fill(byte[] b, int cx, int cz)
        {
            // Clearing comes first because the later passes only write up to the column top or sea
            // level. Everything above keeps the cleared value.
            System.Array.Clear(b, 0, b.Length);
            // Local (x, z) plus ox and oz gives world coordinates. Noise and hashes use world
            // coordinates, so chunk borders line up.
            int ox = cx * CS, oz = cz * CS;
            // Heights are kept for the cave pass, which needs each column's surface.
            var hs = new int[CS * CS];
            var bios = new Biome[CS * CS];
            for (int z = 0; z < CS; z++)
                for (int x = 0; x < CS; x++)
                {
                    int wx = ox + x, wz = oz + z;
                    Biome bio = Column(wx, wz, out int h);
                    hs[x + CS * z] = h; bios[x + CS * z] = bio;
                    FillColumn(b, x, z, wx, wz, h, bio);
                }
            // Caves run after every column is filled so they can cut through soil and ore. Trees
            // come last so they sit on the final terrain.
            Caves(b, ox, oz, hs);
            Trees(b, cx, cz);
        }

        void FillColumn(byte[] b, int x, int z, int wx, int wz, int h, Biome bio)
        {
            // top is the surface block and sub is the soil beneath it. subN is how many sub layers
            // lie under the top before stone or ore starts.
            byte top, sub; int subN;
            switch (bio)
            {
                // About 5% of plains surfaces, chosen by a hash of the column position, become
                // flowers.
                case Biome.Plains: top = VoxelNoise.Hash01(wx, h, wz, seed + 9) < 0.05f ? VoxelBlocks.Flowers : VoxelBlocks.Grass; sub = VoxelBlocks.Dirt; subN = 3; break;
                case Biome.Forest: top = VoxelBlocks.ForestGrass; sub = VoxelBlocks.Dirt; subN = 3; break;
                case Biome.Jungle: top = VoxelBlocks.Grass; sub = VoxelBlocks.Dirt; subN = 4; break;
                case Biome.Swamp: top = h < Sea ? VoxelBlocks.Mud : VoxelBlocks.SwampGrass; sub = VoxelBlocks.Mud; subN = 3; break;
                case Biome.Taiga: top = VoxelBlocks.SnowGrass; sub = VoxelBlocks.Dirt; subN = 3; break;
                case Biome.Alps:
                    // From y = 88 up, alpine tops are bare snow. With subN 0 no sub layer is
                    // written, so stone and ore start right under the snow.
                    if (h >= Sea + 48) { top = VoxelBlocks.Snow; sub = VoxelBlocks.Stone; subN = 0; }
                    else { top = VoxelBlocks.SnowGrass; sub = VoxelBlocks.Dirt; subN = 2; }
                    break;
                case Biome.Desert: top = VoxelBlocks.Sand; sub = VoxelBlocks.Sand; subN = 3; break;
                // Mesa soil is 12 layers deep, so the striped terracotta shows on slopes.
                case Biome.Mesa: top = VoxelBlocks.RedSand; sub = VoxelBlocks.Terracotta; subN = 12; break;
                case Biome.Beach: top = VoxelBlocks.Sand; sub = VoxelBlocks.Sand; subN = 3; break;
                case Biome.Ocean:
                    {
                        // Shifting wx and wz by 2 gives the same hash over each 4x4 patch, so the
                        // sea floor changes material in patches rather than per block.
                        float f = VoxelNoise.Hash01(wx >> 2, 0, wz >> 2, seed + 15);
                        // Floors above y = 32 are sand. Deeper floors take gravel for f below 0.5,
                        // clay for f up to 0.8, and sand above that.
                        top = h > Sea - 8 ? VoxelBlocks.Sand : f < 0.5f ? VoxelBlocks.Gravel : f < 0.8f ? VoxelBlocks.Clay : VoxelBlocks.Sand;
                        // Below y = 26, a per-column hash roll under 0.01 turns the top into
                        // obsidian.
                        if (h < Sea - 14 && VoxelNoise.Hash01(wx, h, wz, seed + 16) < 0.01f) top = VoxelBlocks.Obsidian;
                        sub = VoxelBlocks.Sand; subN = 2; break;
                    }
                default: top = VoxelBlocks.Grass; sub = VoxelBlocks.Dirt; subN = 3; break;
            }
            for (int y = 0; y <= h; y++)
            {
                byte v;
                // y = 0 is always bedrock, and y 1 and 2 are bedrock on a 50% hash roll each. This
                // gives an uneven floor that the cave pass never carves.
                if (y == 0 || (y <= 2 && VoxelNoise.Hash01(wx, y, wz, seed + 3) < 0.5f)) v = VoxelBlocks.Bedrock;
                else if (y == h) v = top;
                else if (h - y <= subN)
                {
                    v = sub;
                    // When y / 2 % 3 == 1, the pairs y 2-3, 8-9, 14-15 and so on turn red,
                    // striping the terracotta within the sub layers.
                    if (bio == Biome.Mesa && ((y / 2) % 3) == 1) v = VoxelBlocks.RedSand;       // faixas do planalto
                }
                else if ((bio == Biome.Desert || bio == Biome.Beach) && h - y <= subN + 4) v = VoxelBlocks.Sandstone;
                else v = Ore(wx, y, wz);
                b[Idx(x, y, z)] = v;
            }
            // Water fills from just above the top up to y = 40. Cold biomes turn only that top
            // water layer into ice, and columns at or above sea level skip the loop.
            bool cold = bio == Biome.Taiga || bio == Biome.Alps;
            for (int y = h + 1; y <= Sea; y++)
                b[Idx(x, y, z)] = cold && y == Sea ? VoxelBlocks.Ice : VoxelBlocks.Water;
        }

        // pedra com veios de minério: células 2x2x2 sorteadas, mais raros quanto mais fundo
        byte Ore(int wx, int y, int wz)
        {
            // o is shared by each 2x2x2 cell, so ore forms small clusters. The second per-block
            // hash then keeps only the blocks that roll 0.6 or less.
            float o = VoxelNoise.Hash01(wx >> 1, y >> 1, wz >> 1, seed + 500);
            if (o >= 0.032f || VoxelNoise.Hash01(wx, y, wz, seed + 501) > 0.6f) return VoxelBlocks.Stone;
            // The bands stack: o = 0.015 falls between 0.012 and 0.020, so it becomes copper if y
            // < 64 and stone otherwise. Rarer ores get narrower bands and lower depth limits, down
            // to crystal below y = 16.
            if (o < 0.012f) return y < 90 ? VoxelBlocks.Coal : VoxelBlocks.Stone;
            if (o < 0.020f) return y < 64 ? VoxelBlocks.CopperOre : VoxelBlocks.Stone;
            if (o < 0.026f) return y < 48 ? VoxelBlocks.IronOre : VoxelBlocks.Stone;
            if (o < 0.029f) return y < 30 ? VoxelBlocks.SilverOre : VoxelBlocks.Stone;
            if (o < 0.031f) return y < 22 ? VoxelBlocks.GoldOre : VoxelBlocks.Stone;
            return y < 16 ? VoxelBlocks.Crystal : VoxelBlocks.Stone;
        }

        // cavernas: túneis (cruzamento de duas superfícies de ruído) e salões, amostrados numa
        // grade de 4 blocos e interpolados; abaixo de y = 10 o vazio vira lava
        void Caves(byte[] b, int ox, int oz, int[] hs)
        {
            // A 5x5 grid with a sample every 4 blocks spans local 0..16, so x = 15 still has a
            // right neighbour. The NY = 33 layers cover y 0..128.
            const int S = 4, NY = H / S + 1;
            var tun = new float[5 * 5 * NY];
            var hall = new float[5 * 5 * NY];
            for (int k = 0; k < NY; k++)
                for (int j = 0; j < 5; j++)
                    for (int i = 0; i < 5; i++)
                    {
                        float wx = ox + i * S, wy = k * S, wz = oz + j * S;
                        float a = VoxelNoise.Noise(wx / 26f, wy / 14f, wz / 26f, seed + 101);
                        float c = VoxelNoise.Noise(wx / 26f, wy / 14f, wz / 26f, seed + 211);
                        // a*a + c*c is near zero only where both fields are near zero at once,
                        // along the line where two surfaces cross, which gives tubes rather than
                        // sheets.
                        tun[i + 5 * (j + 5 * k)] = a * a + c * c;
                        hall[i + 5 * (j + 5 * k)] = VoxelNoise.Noise(wx / 44f, wy / 20f, wz / 44f, seed + 307);
                    }
            for (int z = 0; z < CS; z++)
                for (int x = 0; x < CS; x++)
                {
                    int h = hs[x + CS * z];
                    // sob a água a caverna fica funda, para o mar não vazar por ela
                    int top = h <= Sea + 1 ? h - 6 : h;
                    int i0 = x / S, j0 = z / S; float fx = (x % S) / (float)S, fz = (z % S) / (float)S;
                    // Starting at y = 3 and stopping below top keeps the floor layers and the
                    // surface block intact.
                    for (int y = 3; y < top; y++)
                    {
                        int k0 = y / S; float fy = (y % S) / (float)S;
                        float t = Tri(tun, i0, j0, k0, fx, fy, fz);
                        float hl = Tri(hall, i0, j0, k0, fx, fy, fz);
                        // Halls need hall noise above 0.38 and at least 12 blocks of rock
                        // overhead, so large rooms stay buried. Tunnels have no such limit.
                        bool open = t < 0.006f || (hl > 0.38f && y < h - 12);
                        if (!open) continue;
                        int id = Idx(x, y, z);
                        if (b[id] == VoxelBlocks.Bedrock) continue;
                        // Open blocks at or below y = 10 become lava instead of air.
                        b[id] = y <= 10 ? VoxelBlocks.Lava : VoxelBlocks.Air;
                    }
                    // chão das cavernas: cogumelos que brilham
                    for (int y = 12; y < top - 8; y++)
                    {
                        // A mushroom needs a carved air block, a solid block under it and a 1.2%
                        // hash roll. Columns whose top is 20 or lower get none.
                        int id = Idx(x, y, z);
                        if (b[id] == VoxelBlocks.Air && VoxelBlocks.IsSolid(b[Idx(x, y - 1, z)])
                            && VoxelNoise.Hash01(ox + x, y, oz + z, seed + 33) < 0.012f)
                            b[id] = VoxelBlocks.GlowShroom;
                    }
                }
        }

        /// <summary>
        /// Trilinear interpolation: fx blends along i, fz along j, then fy between layers k and k +
        /// 1. i and j must be at most 3, which x / 4 and z / 4 guarantee.
        /// </summary>
        static float Tri(float[] g, int i, int j, int k, float fx, float fy, float fz)
        {
            float At(int a, int c, int e) => g[a + 5 * (c + 5 * e)];
            float x00 = Mathf.Lerp(At(i, j, k), At(i + 1, j, k), fx), x10 = Mathf.Lerp(At(i, j + 1, k), At(i + 1, j + 1, k), fx);
            float x01 = Mathf.Lerp(At(i, j, k + 1), At(i + 1, j, k + 1), fx), x11 = Mathf.Lerp(At(i, j + 1, k + 1), At(i + 1, j + 1, k + 1), fx);
            return Mathf.Lerp(Mathf.Lerp(x00, x10, fz), Mathf.Lerp(x01, x11, fz), fy);
        }

        // ---------------- árvores (atravessam a borda do chunk: cada chunk desenha a sua parte)

        const int Cell = 4, Margin = 5;

        /// <summary>
        /// The roll in Trees must fall below this value. Jungle's 0.8 is the highest chance, and
        /// Ocean and Beach get none.
        /// </summary>
        static float TreeChance(Biome b)
        {
            switch (b)
            {
                case Biome.Forest: return 0.55f;
                case Biome.Birch: return 0.5f;
                case Biome.Jungle: return 0.8f;
                case Biome.Taiga: return 0.5f;
                case Biome.Swamp: return 0.25f;
                case Biome.Savanna: return 0.1f;
                case Biome.Plains: return 0.06f;
                case Biome.Alps: return 0.1f;
                case Biome.Desert: return 0.12f;
                case Biome.Mesa: return 0.05f;
                default: return 0f;
            }
        }

        void Trees(byte[] b, int cx, int cz)
        {
            // The scan reaches 5 blocks past each chunk side, so trees rooted next door still draw
            // their crown here. Put drops any block that falls outside the chunk.
            int x0 = cx * CS - Margin, x1 = cx * CS + CS + Margin, z0 = cz * CS - Margin, z1 = cz * CS + CS + Margin;
            // Each 4x4 cell of world columns gets one candidate tree, and FloorDiv keeps the cells
            // aligned for negative coordinates.
            for (int gz = FloorDiv(z0, Cell); gz <= FloorDiv(z1, Cell); gz++)
                for (int gx = FloorDiv(x0, Cell); gx <= FloorDiv(x1, Cell); gx++)
                {
                    // The hash depends only on the cell and the seed, so every chunk scanning this
                    // cell places the same tree with the same shape.
                    uint hh = VoxelNoise.Hash(gx, 0, gz, seed + 700);
                    float roll = (hh & 0xFFFF) / 65536f;
                    if (roll >= 0.8f) continue;                          // nenhum bioma passa de 0.8
                    // Bits from 16 up pick the x offset 0..3 and bits from 20 up pick the z
                    // offset, placing the tree somewhere inside its cell.
                    int wx = gx * Cell + (int)((hh >> 16) % Cell), wz = gz * Cell + (int)((hh >> 20) % Cell);
                    Biome bio = Column(wx, wz, out int h);
                    // Trees need ground at sea level or higher and at most y = 108, so the tallest
                    // crown stays below H.
                    if (roll >= TreeChance(bio) || h < Sea || h > H - 20) continue;
                    // Alpine columns from y = 84 up stay bare, just below the snow caps that start
                    // at 88.
                    if (bio == Biome.Alps && h >= Sea + 44) continue;
                    Tree(b, cx, cz, wx, h + 1, wz, bio, hh);
                }
        }

        /// <summary>
        /// Rounds toward negative infinity: FloorDiv(-5, 4) = -((5 + 3) / 4) = -2, while -5 / 4 in
        /// C# gives -1.
        /// </summary>
        static int FloorDiv(int a, int d) => a >= 0 ? a / d : -((-a + d - 1) / d);

        void Tree(byte[] b, int cx, int cz, int x, int y, int z, Biome bio, uint hh)
        {
            // r3 (0..2) and r4 (0..3) vary trunk height and shape from the same cell hash.
            int r3 = (int)((hh >> 24) % 3u), r4 = (int)((hh >> 26) % 4u);
            void Put(int px, int py, int pz, byte v, bool leaf)
            {
                // Converts to chunk-local coordinates and drops anything outside this chunk or
                // outside y 1..127.
                int lx = px - cx * CS, lz = pz - cz * CS;
                if (lx < 0 || lx >= CS || lz < 0 || lz >= CS || py < 1 || py >= H) return;
                int id = Idx(lx, py, lz);
                byte cur = b[id];
                // Leaves go only into air. Trunks may also replace leaves, so a neighbour's crown
                // never cuts a trunk, but neither replaces terrain or water.
                if (leaf ? cur != VoxelBlocks.Air : (cur != VoxelBlocks.Air && !VoxelBlocks.IsLeaves(cur))) return;
                b[id] = v;
            }
            void Blob(int px, int py, int pz, int rad, byte v)
            {
                for (int dz = -rad; dz <= rad; dz++)
                    for (int dx = -rad; dx <= rad; dx++)
                    {
                        // cantos aparados (metade deles) para a copa não ficar um cubo
                        if (rad > 1 && Mathf.Abs(dx) == rad && Mathf.Abs(dz) == rad
                            && VoxelNoise.Hash01(px + dx, py, pz + dz, seed + 71) < 0.5f) continue;
                        Put(px + dx, py, pz + dz, v, true);
                    }
            }
            switch (bio)
            {
                case Biome.Desert: case Biome.Mesa:
                    // Cacti are 1 to 3 blocks tall.
                    for (int i = 0; i <= r3; i++) Put(x, y + i, z, VoxelBlocks.Cactus, false);
                    return;
                case Biome.Taiga: case Biome.Alps:
                    {
                        // The pine trunk is 6 to 9 blocks, with one leaf on top and leaf rings
                        // below it.
                        int th = 6 + r4;
                        for (int i = 0; i < th; i++) Put(x, y + i, z, VoxelBlocks.Log, false);
                        int top = y + th;
                        Put(x, top, z, VoxelBlocks.PineLeaves, true);
                        // The first ring has radius 1, and later rings use 1 + i % 2 + i / 4: i =
                        // 1 gives 2, i = 2 gives 1 and i = 5 gives 3, so the cone widens in steps.
                        for (int i = 0; i < th - 2; i++)
                            Blob(x, top - 1 - i, z, i == 0 ? 1 : 1 + (i % 2) + i / 4, VoxelBlocks.PineLeaves);
                        return;
                    }
                case Biome.Jungle:
                    {
                        // Jungle trunks run 7 to 12 blocks, topped by a wide three-layer crown.
                        int th = 7 + r4 + r3;
                        for (int i = 0; i < th; i++) Put(x, y + i, z, VoxelBlocks.Log, false);
                        int top = y + th;
                        Blob(x, top - 2, z, 3, VoxelBlocks.JungleLeaves);
                        Blob(x, top - 1, z, 3, VoxelBlocks.JungleLeaves);
                        Blob(x, top, z, 2, VoxelBlocks.JungleLeaves);
                        return;
                    }
                case Biome.Savanna:
                    {
                        int th = 4 + (r3 & 1);
                        for (int i = 0; i < th; i++) Put(x, y + i, z, VoxelBlocks.Log, false);
                        // Bits 0 and 1 of the hash choose which diagonal the acacia branch leans
                        // toward.
                        int dx = (hh & 1u) == 0 ? 1 : -1, dz = (hh & 2u) == 0 ? 1 : -1;
                        Put(x + dx, y + th, z + dz, VoxelBlocks.Log, false);
                        Put(x + 2 * dx, y + th + 1, z + 2 * dz, VoxelBlocks.Log, false);
                        Blob(x + 2 * dx, y + th + 2, z + 2 * dz, 3, VoxelBlocks.AcaciaLeaves);
                        Blob(x + 2 * dx, y + th + 3, z + 2 * dz, 1, VoxelBlocks.AcaciaLeaves);
                        return;
                    }
                // One swamp tree in four, where r4 == 0, becomes a giant mushroom; the rest fall
                // to the regular tree below.
                case Biome.Swamp when r4 == 0:
                    {
                        int th = 4 + r3;                                 // cogumelo gigante
                        for (int i = 0; i < th; i++) Put(x, y + i, z, VoxelBlocks.MushStem, false);
                        Blob(x, y + th, z, 2, VoxelBlocks.MushCap);
                        Blob(x, y + th + 1, z, 1, VoxelBlocks.MushCap);
                        return;
                    }
                default:
                    {
                        // Forest, Plains and the remaining swamp trees use the regular log. Birch
                        // switches to birch blocks and a trunk one block taller.
                        bool birch = bio == Biome.Birch;
                        byte log = birch ? VoxelBlocks.BirchLog : VoxelBlocks.Log;
                        byte leaf = birch ? VoxelBlocks.BirchLeaves : VoxelBlocks.Leaves;
                        int th = (birch ? 5 : 4) + r3;
                        for (int i = 0; i < th; i++) Put(x, y + i, z, log, false);
                        int top = y + th;
                        Blob(x, top - 2, z, 2, leaf);
                        Blob(x, top - 1, z, 2, leaf);
                        Blob(x, top, z, 1, leaf);
                        Put(x, top + 1, z, leaf, true);
                        return;
                    }
            }
        }
    }
}
