using System.Text;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Bônus de traje por classe de armadura (1 = arcana, 2 = pesada, 3 = couro). O valor cresce com
    /// o grau da peça mais fraca do traje (0..4, ver WorldSave.ArmorClassPieces).
    /// </summary>
    public static class ArmorSets
    {
        static int G(int tier) => Mathf.Clamp(tier, 0, 4);

        // arcana: 2 peças recarga, 4 peças inteligência
        public static float ArcCdr(int tier) => 0.06f + 0.02f * G(tier);
        public static float ArcInt(int tier) => 0.08f + 0.03f * G(tier);
        // pesada: 2 peças dano, 3 peças defesa + vida
        public static float HeavyDmg(int tier) => 0.05f + 0.02f * G(tier);
        public static float HeavyDef(int tier) => 0.06f + 0.02f * G(tier);
        public static float HeavyHp(int tier) => 0.08f + 0.03f * G(tier);
        // couro: 2 peças crítico, 3 peças velocidade de ataque + dano crítico
        public static float LeatherCrit(int tier) => 0.04f + 0.015f * G(tier);
        public static float LeatherAspd(int tier) => 0.05f + 0.02f * G(tier);
        public static float LeatherCritDmg(int tier) => 0.10f + 0.05f * G(tier);

        static string Pct(float v) => Mathf.RoundToInt(v * 100f) + "%";

        // Linhas de bônus bloqueadas ficam em cinza, como nos conjuntos nomeados.
        static void Line(StringBuilder sb, bool on, string text)
        {
            sb.Append(on ? "" : "<color=#7a8aa0>").Append(text).Append('\n').Append(on ? "" : "</color>");
        }

        /// <summary>Texto do bônus de traje da classe da peça; vazio se a peça não tem classe.</summary>
        public static string Describe(Item it, WorldSave save)
        {
            int cls = EquipVisuals.ArmorClass(it);
            if (cls == 0) return "";
            int tier = 0;
            int pieces = save != null ? save.ArmorClassPieces(cls, out tier) : 0;
            var sb = new StringBuilder();
            switch (cls)
            {
                case 1:
                    sb.Append("<color=#b69cff>Traje Arcano (").Append(pieces).Append("/4)\n");
                    Line(sb, pieces >= 2, "2 peças: -" + Pct(ArcCdr(tier)) + " de recarga");
                    Line(sb, pieces >= 4, "4 peças: +" + Pct(ArcInt(tier)) + " de Inteligência e +10% de carga da especial");
                    break;
                case 2:
                    sb.Append("<color=#ffb46a>Traje Pesado (").Append(pieces).Append("/3)\n");
                    Line(sb, pieces >= 2, "2 peças: +" + Pct(HeavyDmg(tier)) + " de dano");
                    Line(sb, pieces >= 3, "3 peças: -" + Pct(HeavyDef(tier)) + " de dano recebido, +" + Pct(HeavyHp(tier)) + " de vida e firmeza");
                    break;
                default:
                    sb.Append("<color=#9be07a>Traje de Couro (").Append(pieces).Append("/3)\n");
                    Line(sb, pieces >= 2, "2 peças: +" + Pct(LeatherCrit(tier)) + " de crítico");
                    Line(sb, pieces >= 3, "3 peças: +" + Pct(LeatherAspd(tier)) + " de velocidade de ataque e +" + Pct(LeatherCritDmg(tier)) + " de dano crítico");
                    break;
            }
            sb.Append("</color>\n");
            return sb.ToString();
        }
    }
}
