namespace SelvaNex
{
    /// <summary>
    /// Conjuntos de chefe: 4 peças lendárias de armadura (cabeça, peito, pernas, costas) com
    /// visual e nome do chefe e +15% em tudo, sem bônus de conjunto. O item guarda "boss_" + id.
    /// </summary>
    public static class BossSets
    {
        public const string Prefix = "boss_";
        // mesma ordem das paletas (EquipVisuals.BossPal) e dos visuais (EquipVisuals.BossVisualFor)
        public static readonly string[] Ids = { "corvo_placa", "corvo_couro", "corvo_mago", "samurai_placa", "samurai_couro" };
        public static readonly string[] Names = { "Corvo de Ferro", "Corvo das Sombras", "Corvo Arcano", "Samurai de Aço", "Samurai Errante" };
        /// <summary>Classe de armadura de cada conjunto: 1 = leve/arcana, 2 = pesada, 3 = couro.</summary>
        public static readonly int[] Class = { 2, 3, 1, 2, 3 };

        public static int IndexOf(Item it)
        {
            if (it == null || string.IsNullOrEmpty(it.set) || !it.set.StartsWith(Prefix)) return -1;
            return System.Array.IndexOf(Ids, it.set.Substring(Prefix.Length));
        }

        public static bool Is(Item it) { return IndexOf(it) >= 0; }

        public static string ClassLabel(int set)
        {
            switch (Class[UnityEngine.Mathf.Clamp(set, 0, Class.Length - 1)])
            {
                case 1: return "Armadura leve";
                case 2: return "Armadura pesada";
                default: return "Armadura de couro";
            }
        }

        public static string PieceName(int set, ItemType t)
        {
            set = UnityEngine.Mathf.Clamp(set, 0, Names.Length - 1);
            bool mage = Class[set] == 1;
            string piece;
            switch (t)
            {
                case ItemType.Head: piece = mage ? "Chapéu" : "Elmo"; break;
                case ItemType.Chest: piece = mage ? "Túnica" : Class[set] == 3 ? "Gibão" : "Couraça"; break;
                case ItemType.Legs: piece = mage ? "Calças" : "Grevas"; break;
                default: piece = "Capa"; break;
            }
            return piece + " do " + Names[set];
        }

        /// <summary>Linhas do conjunto no texto do item (peças vestidas de 4).</summary>
        public static string Describe(Item it, WorldSave save)
        {
            int k = IndexOf(it);
            if (k < 0) return "";
            int pieces = save != null ? save.SetPieces(it.set) : 0;
            return "<color=#ffb040>Conjunto de chefe: " + Names[k] + " (" + pieces + "/4)\n"
                + ClassLabel(k) + "  •  +15% em todos os atributos</color>\n";
        }
    }
}
