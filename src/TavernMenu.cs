/*
 * Fixed menu of four items, each tied to one buff kind, a duration in seconds and a price.
 */
namespace SelvaNex
{
    /// <summary>Cardápio das tavernas (igual em todas).</summary>
    public static class TavernMenu
    {
        /// <summary>
        /// Shorthand for parsing the hex colors below.
        /// </summary>
        static UnityEngine.Color C(string h) => VoxelFactory.Hex(h);

        /// <summary>
        /// Descriptions are hand-written and must match each buff and duration; 300 s is the 5 min
        /// shown.
        /// </summary>
        public static readonly TavernItem[] Items =
        {
            new TavernItem { name = "Ensopado do Bram", desc = "+10% de dano por 5 min", price = 15,
                buff = BuffKind.Damage, duration = 300f, drink = false, color = C("a0522d") },
            new TavernItem { name = "Hidromel", desc = "+15% de XP por 5 min", price = 12,
                buff = BuffKind.Xp, duration = 300f, drink = true, color = C("e8b040") },
            new TavernItem { name = "Chá de Ervas", desc = "+10% de velocidade por 4 min", price = 8,
                buff = BuffKind.Speed, duration = 240f, drink = true, color = C("7cc45f") },
            new TavernItem { name = "Pão com Mel", desc = "recupera vida aos poucos por 5 min", price = 6,
                buff = BuffKind.Regen, duration = 300f, drink = false, color = C("e0b47e") },
        };
    }
}
