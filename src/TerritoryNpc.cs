using UnityEngine;

namespace SelvaNex
{
    /// <summary>Regras dos funcionários por aluguel do bando.</summary>
    public static class TerritoryNpcRules
    {
        /// <summary>
        /// These numbers index Names, Plural, Icons, Desc, Max, Price7 and Price30, so all of those
        /// arrays must stay in the same order.
        /// </summary>
        public const int Guard = 0, Worker = 1, Merchant = 2, Builder = 3;
        public const int Smith = 4, Artisan = 5, Innkeeper = 6, Trader = 7;
        public static readonly string[] Names = { "Guarda", "Trabalhador", "Comerciante", "Construtor", "Ferreiro", "Artesão", "Taverneiro", "Mercador" };
        public static readonly string[] Plural = { "Guardas", "Trabalhadores", "Comerciantes", "Construtores", "Ferreiros", "Artesãos", "Taverneiros", "Mercadores" };
        public static readonly string[] Icons = { "shield", "pick", "coin", "hammer", "anvil", "rune", "mug", "bag" };
        public static readonly string[] Desc =
        {
            "patrulha o Núcleo do Império e defende nas guerras",
            "coleta as jazidas da zona sozinho e enche o Armazém do Império",
            "barraca de materiais perto do Núcleo: blocos, sementes e ração",
            "trabalha nas construções: projetos prontos 25% mais baratos (e, nas guerras, conserta os blocos)",
            "forja do império: forjar armas e melhorar picareta e machado",
            "bancada de criação: blocos, móveis e decorações",
            "taverna: refeição que cura e enche os elixires por poucas Ygras",
            "sementes, ração e compra da colheita e dos produtos dos animais"
        };
        /// <summary>
        /// The most of each type that can be hired at once.
        /// </summary>
        public static readonly int[] Max = { 8, 4, 1, 4, 1, 1, 1, 1 };
        public static readonly int[] Price7 = { 6000, 4000, 5000, 5000, 5000, 4500, 4000, 4500 };
        public static readonly int[] Price30 = { 20000, 13000, 16000, 16000, 16000, 15000, 13000, 15000 };
        /// <summary>Preço do aluguel: tabela de 30 dias a partir de 30, senão a de 7 dias.</summary>
        public static int Price(int type, int days) { return days >= 30 ? Price30[type] : Price7[type]; }
        public static bool Valid(int type, int days) { return type >= 0 && type < Types && (days == 7 || days == 30); }

        /// <summary>
        /// Every per-type array must have exactly this many entries.
        /// </summary>
        public const int Types = 8;                 // novo tipo = novo número aqui
        public const int CrateSecs = 6 * 3600;      // um caixote cai a cada 6 h
        public const int MaxCrates = 40;            // teto de caixotes acumulados
        /// <summary>
        /// 0.25 takes 25% off, so a 60000 project costs 45000.
        /// </summary>
        public const float BuilderDiscount = 0.25f; // o construtor baixa o preço nas obras do bando
    }

    /// <summary>Linha de um funcionário alugado.</summary>
    public sealed class TerritoryNpc
    {
        public int type;       // TerritoryNpcRules.Guard .. TerritoryNpcRules.Trader
        public long until;     // unix: até quando vale o aluguel
    }
}
