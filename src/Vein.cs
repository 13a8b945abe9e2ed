using UnityEngine;

namespace SelvaNex
{
    /// <summary>Filão de minério no mundo: posição, material (índice em Materials) e zona.</summary>
    public class Vein
    {
        public Vector3 pos;
        public int mat;
        public Zone zone;
    }
}
