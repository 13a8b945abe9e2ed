using System.Text.RegularExpressions;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Aprimoramento +1..+10 de equipamentos (bigorna) e runas (mesa rúnica): chance, custo, exp e
    /// o efeito nos atributos. Cada + multiplica os atributos do item (+10 = 1,5x do +0).
    /// </summary>
    public static class Enhance
    {
        public const int Max = 10;
        const float PerPlus = 0.05f;

        static readonly Color[] Cols = {
            new Color(0.85f, 0.85f, 0.85f),                                                     // +0
            new Color(0.55f, 1f, 0.65f), new Color(0.55f, 1f, 0.65f), new Color(0.55f, 1f, 0.65f),   // +1..3
            new Color(0.45f, 0.75f, 1f), new Color(0.45f, 0.75f, 1f), new Color(0.45f, 0.75f, 1f),   // +4..6
            new Color(0.8f, 0.5f, 1f), new Color(0.8f, 0.5f, 1f), new Color(0.8f, 0.5f, 1f),         // +7..9
            new Color(1f, 0.8f, 0.3f) };                                                        // +10

        public static Color PlusColor(int plus) => Cols[Mathf.Clamp(plus, 0, Max)];
        public static string PlusHex(int plus) => "#" + ColorUtility.ToHtmlStringRGB(PlusColor(plus));

        /// <summary>Chance de acertar o passo para +next: certo até +3, depois cai 10% por nível.</summary>
        public static float ChanceOf(int next) => next <= 3 ? 1f : Mathf.Max(0.3f, 1f - 0.1f * (next - 3));
        /// <summary>Do +7 em diante, falhar devolve um nível (o item nunca quebra).</summary>
        public static bool FailDrops(int next) => next >= 7;
        /// <summary>Nível de ferreiro / mestre de runas pedido para o passo.</summary>
        public static int ReqLevel(int next) => 1 + (Mathf.Clamp(next, 1, Max) - 1) * 5;
        public static int XpFor(int next, bool ok) { int xp = 20 + next * next * 4; return ok ? xp : xp / 2; }

        static float Mult(int plus) => 1f + PerPlus * Mathf.Clamp(plus, 0, Max);

        /// <summary>Muda o + do item escalando todos os atributos (e os valores dos talentos).</summary>
        public static void SetPlus(Item it, int plus)
        {
            if (it == null) return;
            plus = Mathf.Clamp(plus, 0, Max);
            float k = Mult(plus) / Mult(it.plus);
            it.atk *= k; it.def *= k; it.hp *= k; it.crit *= k; it.speed *= k;
            it.cdr *= k; it.aspd *= k; it.skill *= k; it.power *= k;
            if (it.perkVal != null) for (int i = 0; i < it.perkVal.Count; i++) it.perkVal[i] *= k;
            it.plus = plus;
        }

        /// <summary>Cópia do item como ficaria com +plus (só o que a prévia mostra).</summary>
        public static Item Preview(Item it, int plus)
        {
            var c = new Item
            {
                uid = it.uid, type = it.type, rarity = it.rarity, element = it.element, runeStat = it.runeStat,
                weaponType = it.weaponType, visual = it.visual, level = it.level, name = it.name, set = it.set,
                atk = it.atk, def = it.def, hp = it.hp, crit = it.crit, speed = it.speed, cdr = it.cdr,
                aspd = it.aspd, skill = it.skill, power = it.power, plus = it.plus,
            };
            if (it.perks != null) c.perks.AddRange(it.perks);
            if (it.perkVal != null) c.perkVal.AddRange(it.perkVal);
            SetPlus(c, plus);
            return c;
        }

        /// <summary>Nome sem um " +N" antigo no fim.</summary>
        public static string BaseName(string name) => string.IsNullOrEmpty(name) ? "" : Regex.Replace(name, @"\s*\+\d+$", "");

        static int Tier(Item it) => Mathf.Clamp(it.level / 10, 0, 6);

        /// <summary>Bigorna: minério do nível do item, pó de runa, material raro do +7 em diante e Ygras.</summary>
        public static void GearCost(Item it, int next, out int ore, out int oreN, out int dust, out int extra, out int extraN, out int gold)
        {
            ore = Materials.Copper + Tier(it);
            oreN = 2 + next;
            dust = next * 2;
            extra = next >= 7 ? Materials.Ember : -1;
            extraN = next >= 7 ? next - 6 : 0;
            gold = Mathf.RoundToInt(next * next * 40f * (1f + (int)it.rarity * 0.25f));
        }

        /// <summary>Mesa rúnica: pó de runa, fragmentos rúnicos, material raro do +7 em diante e Ygras.</summary>
        public static void RuneCost(Item it, int next, out int dust, out int shard, out int extra, out int extraN, out int gold)
        {
            dust = 2 + next * 2;
            shard = next >= 4 ? next - 3 : 0;
            extra = next >= 7 ? 9 : -1;   // Cristal Prismático
            extraN = extra >= 0 ? next - 6 : 0;
            gold = Mathf.RoundToInt(next * next * 30f * (1f + (int)it.rarity * 0.25f));
        }
    }
}
