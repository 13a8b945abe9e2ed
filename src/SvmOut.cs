using UnityEngine;

namespace SelvaNex
{
    /// <summary>Imagem do mapa do mundo de sobrevivência, montada em segundo plano: w x h pixels
    /// de 'step' metros a partir de (x0, z0), do mundo de semente 'seed'; corrupt = centros das
    /// terras corrompidas (só quando pedidos).</summary>
    public class SvmOut
    {
        public Color32[] px;
        public int w, h;
        public float x0, z0, step;
        public int seed;
        public Vector2[] corrupt;
    }
}
