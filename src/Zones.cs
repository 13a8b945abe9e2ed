using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Tabela das zonas (índice = Zone): nome, faixa de nível dos monstros, clima do céu (névoa,
    /// tom do céu, tempestade, pétalas). No reino de Valhar as faixas sobem LevelOffset níveis.
    /// OldMinLv/OldMaxLv são as faixas para as quais os monstros de MonsterDefs foram escritos;
    /// quando diferem das atuais, MonsterDefs estica cada monstro para a faixa nova.
    /// </summary>
    public static class Zones
    {
        /// <summary>Reino do mundo carregado (WorldGen o ajusta ao gerar).</summary>
        public static int Realm;
        /// <summary>Níveis somados às faixas das zonas no reino atual (0 no mundo principal).</summary>
        public static int LevelOffset;

        //                                      Hub     Meadow     Forest      Desert     Swamp      Ice        Ruins      Ocean        Volcano    Crystal    Jungle     Pirate      Sky        Forgotten   StartIsland   Safe   World
        public static readonly string[] Names = { "Árvore Mãe", "Pradaria", "Floresta", "Deserto", "Pântano", "Geleira", "Ruínas", "Mar Aberto", "Vulcão", "Cristais", "Selva", "Costa Pirata", "Céu", "Reino Esquecido", "Ilha Inicial", "Zona Segura", "Draziland" };
        public static readonly int[] MinLv =    { 0, 1, 5, 10, 12, 15, 18, 20, 26, 28, 24, 30, 36, 45, 0, 0, 1 };
        public static readonly int[] MaxLv =    { 0, 5, 10, 15, 16, 20, 25, 32, 30, 32, 28, 35, 44, 50, 0, 0, 50 };
        public static readonly int[] OldMinLv = { 0, 1, 5, 10, 12, 15, 18, 20, 26, 28, 24, 30, 36, 45, 0, 0, 1 };
        public static readonly int[] OldMaxLv = { 0, 5, 10, 15, 16, 20, 25, 32, 30, 32, 28, 35, 44, 50, 0, 0, 50 };

        public static readonly Color[] Fog =
        {
            VoxelFactory.Hex("cfe6d8"), VoxelFactory.Hex("d6ecc4"), VoxelFactory.Hex("9cc2a0"), VoxelFactory.Hex("f0d9a8"),
            VoxelFactory.Hex("9fb58e"), VoxelFactory.Hex("dcebf8"), VoxelFactory.Hex("b8aec8"), VoxelFactory.Hex("bfe0f0"),
            VoxelFactory.Hex("c98a70"), VoxelFactory.Hex("d8c4f0"), VoxelFactory.Hex("a6cf98"), VoxelFactory.Hex("d8d0b0"),
            VoxelFactory.Hex("e6f0ff"), VoxelFactory.Hex("6a5a80"), VoxelFactory.Hex("d6ecc4"), VoxelFactory.Hex("cfe6d8"), VoxelFactory.Hex("d6ecc4"),
            // Home..Void (zonas da ilha, das cidades e dos biomas da Corrupção): as cores do bioma parecido
            VoxelFactory.Hex("d6ecc4"), VoxelFactory.Hex("cfe6d8"), VoxelFactory.Hex("dcebf8"), VoxelFactory.Hex("bfe0f0"), VoxelFactory.Hex("6a5a80"), VoxelFactory.Hex("9fb58e"), VoxelFactory.Hex("dcebf8"),
            VoxelFactory.Hex("e6f0ff"), VoxelFactory.Hex("f0d9a8"), VoxelFactory.Hex("d6ecc4"), VoxelFactory.Hex("b8aec8"), VoxelFactory.Hex("c98a70"), VoxelFactory.Hex("a6cf98"), VoxelFactory.Hex("6a5a80"),
        };
        public static readonly Color[] Sky =
        {
            VoxelFactory.Hex("bfe4ff"), VoxelFactory.Hex("b8e0ff"), VoxelFactory.Hex("a8d0e8"), VoxelFactory.Hex("ffe2b0"),
            VoxelFactory.Hex("b8c8a8"), VoxelFactory.Hex("e0f0ff"), VoxelFactory.Hex("c8b8e0"), VoxelFactory.Hex("a8d8ff"),
            VoxelFactory.Hex("ff9a70"), VoxelFactory.Hex("e0c8ff"), VoxelFactory.Hex("b8e8b0"), VoxelFactory.Hex("ffe0a8"),
            VoxelFactory.Hex("f4ecff"), VoxelFactory.Hex("8a70b0"), VoxelFactory.Hex("b8e0ff"), VoxelFactory.Hex("bfe4ff"), VoxelFactory.Hex("b8e0ff"),
            VoxelFactory.Hex("b8e0ff"), VoxelFactory.Hex("bfe4ff"), VoxelFactory.Hex("e0f0ff"), VoxelFactory.Hex("a8d8ff"), VoxelFactory.Hex("8a70b0"), VoxelFactory.Hex("b8c8a8"), VoxelFactory.Hex("e0f0ff"),
            VoxelFactory.Hex("f4ecff"), VoxelFactory.Hex("ffe2b0"), VoxelFactory.Hex("b8e0ff"), VoxelFactory.Hex("c8b8e0"), VoxelFactory.Hex("ff9a70"), VoxelFactory.Hex("b8e8b0"), VoxelFactory.Hex("8a70b0"),
        };
        /// <summary>Tempestade de fundo da zona (0 = céu limpo, 1 = tempestade cheia).</summary>
        public static readonly float[] Storm = { 0f, 0f, 0.1f, 0f, 0.25f, 0.15f, 0.35f, 0.1f, 0.45f, 0f, 0.2f, 0.1f, 0f, 0.6f, 0f, 0f, 0f, 0f, 0f, 0.15f, 0.1f, 0.6f, 0.25f, 0.15f, 0f, 0f, 0f, 0.35f, 0.45f, 0.2f, 0.6f };
        /// <summary>Se pétalas voam no céu da zona.</summary>
        public static readonly bool[] Petals = { true, true, true, false, false, false, false, false, false, true, true, false, true, false, true, true, true, true, true, false, false, false, false, false, true, false, true, false, false, true, false };

        static int Idx(Zone z) => (int)z;
        static bool Known(Zone z) => Idx(z) >= 0 && Idx(z) < Names.Length;

        public static string Name(Zone z)
        {
            if (!Known(z)) return "";
            if (z == Zone.Hub && Realm != 0) return "Capital de Valhar";
            return Names[Idx(z)];
        }

        /// <summary>Zona segura: sem monstros (faixa de nível vazia).</summary>
        public static bool Safe(Zone z) => !Known(z) || MaxLv[Idx(z)] <= 0;

        public static int Min(Zone z) => Safe(z) ? 0 : MinLv[Idx(z)] + LevelOffset;
        public static int Max(Zone z) => Safe(z) ? 0 : MaxLv[Idx(z)] + LevelOffset;

        /// <summary>"Nv 5-10", ou "zona segura".</summary>
        public static string LevelText(Zone z) => Safe(z) ? "zona segura" : "Nv " + Min(z) + "-" + Max(z);
    }
}
