/*
 * Lists the alchemist's recipes and the helpers that check, spend and describe a recipe's cost
 * against a WorldSave. Each recipe pairs that cost with a craft action that adds a five-minute
 * buff. A cost is a flat array of material id and quantity pairs plus an amount of Ygras.
 */
using System.Text;

namespace SelvaNex
{
    // Receitas dos artesãos e o custo delas (materiais em pares id, quantidade + Ygras).
    public static class Crafting
    {
        /// <summary>
        /// Buff duration handed to AddBuff: 300 is five minutes in seconds.
        /// </summary>
        const float Minutes5 = 300f;

        /// <summary>Magias engarrafadas da Alquimista: cada uma dá um efeito de 5 minutos.</summary>
        public static readonly Recipe[] Alchemy =
        {
            new Recipe { name = "Poção de Fúria", desc = "+15% de dano por 5 min", mats = new[] { 0, 3, 4, 2 }, gold = 150,
                craft = wm => wm.AddBuff(BuffKind.Damage, Minutes5, "Poção de Fúria") },
            new Recipe { name = "Elixir do Foco", desc = "+8% de crítico por 5 min", mats = new[] { 5, 2, 6, 1 }, gold = 250,
                craft = wm => wm.AddBuff(BuffKind.Crit, Minutes5, "Elixir do Foco") },
            new Recipe { name = "Tônico do Vento", desc = "+10% de velocidade por 5 min", mats = new[] { 3, 2, 10, 1 }, gold = 200,
                craft = wm => wm.AddBuff(BuffKind.Speed, Minutes5, "Tônico do Vento") },
            new Recipe { name = "Pressa Arcana", desc = "-12% de recarga por 5 min", mats = new[] { 6, 2, 4, 2 }, gold = 300,
                craft = wm => wm.AddBuff(BuffKind.Cooldown, Minutes5, "Pressa Arcana") },
            new Recipe { name = "Bálsamo da Vida", desc = "regeneração de vida por 5 min", mats = new[] { 10, 2, 0, 2 }, gold = 150,
                craft = wm => wm.AddBuff(BuffKind.Regen, Minutes5, "Bálsamo da Vida") },
            new Recipe { name = "Essência do Sábio", desc = "mais XP por 5 min", mats = new[] { 9, 1, Materials.RuneDust, 3 }, gold = 400,
                craft = wm => wm.AddBuff(BuffKind.Xp, Minutes5, "Essência do Sábio") },
        };

        /// <summary>
        /// Walks the cost two entries at a time, so an odd trailing entry is ignored. An id outside
        /// the save's material array makes the check fail instead of throwing. For {0,3,4,2} the
        /// save needs at least 3 of material 0 and 2 of material 4.
        /// </summary>
        public static bool Has(WorldSave s, int[] mats, int gold)
        {
            if (s == null || s.gold < gold) return false;
            // A null material list checks only the gold.
            if (mats != null)
                for (int i = 0; i + 1 < mats.Length; i += 2)
                    if (mats[i] < 0 || mats[i] >= s.mats.Length || s.mats[mats[i]] < mats[i + 1]) return false;
            return true;
        }

        /// <summary>Gasta o custo; quem chama confere Has antes.</summary>
        public static void Pay(WorldSave s, int[] mats, int gold)
        {
            if (s == null) return;
            // Subtracts the gold, then each pair's quantity from its material slot.
            s.gold -= gold;
            if (mats != null)
                for (int i = 0; i + 1 < mats.Length; i += 2)
                    s.mats[mats[i]] -= mats[i + 1];
        }

        public static string Cost(int[] mats, int gold)
        {
            var sb = new StringBuilder();
            if (mats != null)
                for (int i = 0; i + 1 < mats.Length; i += 2)
                {
                    if (sb.Length > 0) sb.Append(", ");
                    // Each pair renders as the quantity, an x and the material name, with entries
                    // joined by commas. Gold comes last in N0 format, which uses the current
                    // culture's group separator. For example, {0,3,4,2} with 150 gold gives a 3x
                    // entry, a 2x entry and then 150 Ygras.
                    sb.Append(mats[i + 1]).Append("x ").Append(Materials.Names[mats[i]]);
                }
            // Zero gold is left out, so no materials and no gold give an empty string.
            if (gold > 0) { if (sb.Length > 0) sb.Append(", "); sb.Append(gold.ToString("N0")).Append(" Ygras"); }
            return sb.ToString();
        }
    }
}
