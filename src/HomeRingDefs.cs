/*
 * Fixed list of the home island's sacred rings.
 */
using System.Collections.Generic;

namespace SelvaNex
{
    // Catálogo dos anéis sagrados da Ilha do Lar.
    public static class HomeRingDefs
    {
        /// <summary>
        /// Each ring has an id, a name and a tier, with tier 1 being the golden rings.
        /// </summary>
        public static readonly List<HomeRing> All = new List<HomeRing>
        {
            new HomeRing { id = 1, tier = 0, name = "Anel de Prata da Ilha" },
            new HomeRing { id = 2, tier = 0, name = "Anel de Coral" },
            new HomeRing { id = 3, tier = 1, name = "Anel Dourado do Lar" },
            new HomeRing { id = 4, tier = 1, name = "Anel Dourado da Maré" },
        };
    }
}
