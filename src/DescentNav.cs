using UnityEngine;

namespace SelvaNex
{
    // Navegação da descida do céu: distância na horizontal e tempo estimado planando.
    public static class DescentNav
    {
        const float GlideSpeed = 12f;   // a mesma velocidade de planar do Fighter

        public static float SkyDistH(Vector3 a, Vector3 b)
        {
            float dx = a.x - b.x, dz = a.z - b.z;
            return Mathf.Sqrt(dx * dx + dz * dz);
        }

        /// <summary>Texto da dica: distância do jogador (pts[0]) até o destino e o tempo planando.</summary>
        public static string EtaText(Vector3[] pts, Vector3 to)
        {
            if (pts == null || pts.Length == 0) return "Clique para traçar a rota.";
            float d = SkyDistH(pts[0], to);
            int secs = Mathf.CeilToInt(d / GlideSpeed);
            string eta = secs >= 60 ? (secs / 60) + " min " + (secs % 60) + " s" : secs + " s";
            return Mathf.RoundToInt(d) + " m  •  ~" + eta + " planando\nClique para traçar a rota.";
        }
    }
}
