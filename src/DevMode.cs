using System.Collections.Generic;

namespace SelvaNex
{
    // Atalhos do modo de desenvolvimento.
    public static class DevMode
    {
        /// <summary>Todos os visuais do catálogo (roupas, cabelos, acessórios...).</summary>
        public static IEnumerable<CosmeticEntry> AllStyleOptions() => Cosmetics.All;
    }
}
