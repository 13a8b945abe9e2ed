using UnityEngine;

namespace SelvaNex
{
    /// <summary>Filão de minério no mundo: posição, material (índice em Materials) e zona.</summary>
    public class Vein
    {
        public Vector3 pos;
        public int mat;
        public Zone zone;
        /// <summary>Onde ficar para minerar: ao lado do filão, um pouco acima do chão.</summary>
        public Vector3 pick => pos + new Vector3(1.6f, 0.6f, 0f);
    }
}
