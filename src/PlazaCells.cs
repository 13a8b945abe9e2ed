using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Células do chão da praça do império (ImpB.Raster): o calçamento em anéis de pedra clara e
    /// pedra (com um anel na cor da guilda) e a sebe baixa na borda.
    /// </summary>
    public class PlazaCells
    {
        public Color sl, st, a;       // pedra clara, pedra, cor da guilda
        public Color hedge;

        /// <summary>Calçamento: anéis de 1,5 m alternando pedra clara e pedra; o anel entre 4,6 e
        /// 5,4 m é da cor da guilda; as lajes saem levemente desniveladas.</summary>
        public bool PavingCell(float x, float z, float r, out float y0, out float y1, out Color c)
        {
            y0 = 0f;
            int ring = Mathf.FloorToInt(r / 1.5f);
            if (r >= 4.6f && r < 5.4f) c = a;
            else c = ring % 2 == 0 ? sl : st;
            // laje: uma em cada três sobe um dedo
            int h = (Mathf.FloorToInt(x) * 73856093) ^ (Mathf.FloorToInt(z) * 19349663);
            y1 = 0.12f + ((h & 3) == 0 ? 0.03f : 0f);
            return true;
        }

        /// <summary>Sebe: 1 m de altura, com um vão a cada 90° para as entradas.</summary>
        public bool HedgeCell(float x, float z, float r, out float y0, out float y1, out Color c)
        {
            y0 = 0f; y1 = 0f; c = hedge;
            if (Mathf.Abs(x) < 1.6f || Mathf.Abs(z) < 1.6f) return false;   // entradas nos quatro lados
            y1 = 1f;
            return true;
        }
    }
}
