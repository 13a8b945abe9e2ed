/*
 * Lists crafting materials as parallel arrays indexed by material id: Names, Colors, Tier and Elem
 * each hold 30 entries, in the same order. Count is taken from Names alone, so a new material must
 * be added at the same position in all four arrays, or the lookups for its id go out of range.
 * Named constants give ids to single materials. IsOre and IsWood rely on those ids forming
 * contiguous ranges, and Glows marks a fixed set of ids.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Materiais de craft do MVP.
    ///
    /// Mantido o bloco original dos 12 materiais (0-11). Materiais adicionais partem do Id 12 em
    /// diante porque os IDs antigos já aparecem em inventários e saves existentes.
    /// </summary>
    public static class Materials
    {
        /// <summary>
        /// Position in this array is the material id, and All yields each id with its name.
        /// </summary>
        public static readonly string[] Names = new string[]
        {
            "Gosma", "Couro", "Presa", "Areia Mágica", "Esporo", "Cristal de Gelo",
            "Fragmento Rúnico", "Escama de Dragão", "Obsidiana",
            "Cristal Prismático", "Resina da Selva", "Moeda Pirata",
            // Fundição
            "Minério de Cobre", "Minério de Ferro", "Minério de Prata", "Lunarita",
            "Adamantita", "Estrelita", "Celestium", "Essência Sombria",
            "Brasa Eterna", "Pó de Runa",
            "Madeira de Carvalho", "Madeira de Pinho", "Madeira Sombria",
            "Madeira Élfica", "Madeira de Palmeira", "Madeira Ígnea",
            "Fragmento Corrupto", "Orbe Dimensional",
        };

        /// <summary>
        /// Display color for each id, parsed from hex by VoxelFactory.Hex when the class is first
        /// used.
        /// </summary>
        public static readonly UnityEngine.Color[] Colors =
        {
            VoxelFactory.Hex("6fd65a"), VoxelFactory.Hex("8b5a3c"), VoxelFactory.Hex("f0ead8"),
            VoxelFactory.Hex("ffd28a"), VoxelFactory.Hex("b46bff"), VoxelFactory.Hex("9fd6ff"),
            VoxelFactory.Hex("63e6ff"), VoxelFactory.Hex("3a6aff"), VoxelFactory.Hex("3a2a3a"),
            VoxelFactory.Hex("ffb8e8"), VoxelFactory.Hex("7affd8"), VoxelFactory.Hex("ffd34d"),
            VoxelFactory.Hex("d8834a"), VoxelFactory.Hex("a8b0bc"), VoxelFactory.Hex("e8eef8"),
            VoxelFactory.Hex("7ad8ff"), VoxelFactory.Hex("c04a6a"), VoxelFactory.Hex("fff1a0"),
            VoxelFactory.Hex("aef8ff"), VoxelFactory.Hex("5a2a8a"), VoxelFactory.Hex("ff7a2a"),
            VoxelFactory.Hex("d8c8ff"),
            // madeiras — tons distintos pra diferenciar cada espécie na UI
            VoxelFactory.Hex("b07a46"), VoxelFactory.Hex("c98a5a"), VoxelFactory.Hex("6a4a78"),
            VoxelFactory.Hex("9fe8ff"), VoxelFactory.Hex("e2c48a"), VoxelFactory.Hex("ff6a2a"),
            VoxelFactory.Hex("a24dff"), VoxelFactory.Hex("d08aff"),
        };

        /// <summary>
        /// Material tier for each id, ranging from 1 to 6.
        /// </summary>
        public static readonly int[] Tier =
        {
            1, 1, 2, 2, 2, 3, 3, 5, 4,
            4, 4, 4,
            1, 2, 3, 4, 5, 5, 6, 4, 4, 1,
            1, 2, 3, 5, 2, 5, 6, 6
        };

        /// <summary>
        /// Element linked to each id; Element.None marks the neutral materials.
        /// </summary>
        public static readonly Element[] Elem =
        {
            Element.Poison, Element.None, Element.None, Element.Wind, Element.Poison,
            Element.Ice, Element.Thunder, Element.Thunder, Element.Fire,
            Element.Holy, Element.Wind, Element.Shadow,
            Element.None, Element.None, Element.None, Element.Ice,
            Element.Fire, Element.Holy, Element.Holy, Element.Shadow,
            Element.Fire, Element.None, Element.None, Element.None,
            Element.None, Element.None, Element.None, Element.None,
            Element.None, Element.None,
        };

        /// <summary>
        /// Copper through Celestium must stay at ids 12..18. IsOre tests this range, and
        /// ItemGen.SalvageOre returns 12 plus a tier clamped to 0..6, which always lands inside it.
        /// </summary>
        public const int Copper = 12;
        public const int Iron = 13;
        public const int Silver = 14;
        public const int Mithril = 15;
        public const int Adamant = 16;
        public const int Starite = 17;
        public const int Celestium = 18;
        public const int ShadowEssence = 19;
        public const int Ember = 20;
        /// <summary>
        /// Rune dust sits right after Ember and before the woods, so it lies outside both the ore
        /// range and the wood range.
        /// </summary>
        public const int RuneDust = 21;
        // Madeiras (comum → mítica), seguindo a progressão de minérios
        public const int Oak = 22;
        /// <summary>
        /// Oak through EmberWood (22..27) must stay contiguous, because IsWood checks the range
        /// rather than each id.
        /// </summary>
        public const int Pine = 23;
        public const int DarkWood = 24;
        public const int ElfWood = 25;
        public const int PalmWood = 26;
        public const int EmberWood = 27;
        // Entregas de vilarejo: fragmento corrupto e orbe dimensional
        public const int CorruptShard = 28;
        /// <summary>
        /// Last id, 29, which equals Count - 1 while Names has 30 entries.
        /// </summary>
        public const int VoidOrb = 29;

        // Nomes de cada id (mesma ordem de Names)
        public const int Goo = 0, Leather = 1, Fang = 2, MagicDust = 3, Spore = 4, IceCrystal = 5,
            RunicShard = 6, Scale = 7, Obsidian = 8, Prism = 9, Resin = 10, Coin = 11,
            Adamantite = Adamant, DarkEssence = ShadowEssence, RunePowder = RuneDust,
            WdOak = Oak, WdPine = Pine, WdEbony = DarkWood, WdElf = ElfWood, WdPalm = PalmWood, WdMagma = EmberWood,
            CorruptedShard = CorruptShard, DimOrb = VoidOrb;

        /// <summary>Todos os materiais, com id e nome.</summary>
        public static IEnumerable<(int id, string name)> All { get { for (int i = 0; i < Count; i++) yield return (i, Names[i]); } }

        /// <summary>
        /// Every loop over materials and every id range check depends on this matching the length
        /// of the other arrays.
        /// </summary>
        public static int Count => Names.Length;
        /// <summary>Verdadeiro pra qualquer minério de refino (cobre…celestium).</summary>
        public static bool IsOre(int i) => i >= Copper && i <= Celestium;
        /// <summary>Verdadeiro pra qualquer madeira de fundição (carvalho…madeira ígnea).</summary>
        public static bool IsWood(int i) => i >= Oak && i <= EmberWood;
        /// <summary>
        /// The raw ids 5, 6 and 9 are IceCrystal, RunicShard and Prism in the alias constants. The
        /// rest are listed by name, so any glowing material added later has to be added to this
        /// list by hand.
        /// </summary>
        public static bool Glows(int i) => i == 5 || i == 6 || i == 9 || i == Starite || i == Celestium || i == Ember
            || i == ElfWood || i == EmberWood || i == CorruptShard || i == VoidOrb;
    }
}
