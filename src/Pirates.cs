using UnityEngine;

namespace SelvaNex
{
    /// <summary>Os mares do Navio Fantasma do Capitão Morvaal: postos de vigia em volta das águas
    /// dele (na borda da arena do chefe), de onde dá para chegar navegando.</summary>
    public static class Pirates
    {
        /// <summary>Posto i (0..2) a 70 m das águas do Navio Fantasma, um a cada 120°.</summary>
        public static Vector3 PostPos(int i)
        {
            Vector3 home = WorldMode.DavyHome;
            float a = (i % 3) * 120f * Mathf.Deg2Rad;
            return new Vector3(home.x + Mathf.Cos(a) * 70f, WorldGen.WaterLevel, home.z + Mathf.Sin(a) * 70f);
        }
    }
}
