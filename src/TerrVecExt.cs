using UnityEngine;

namespace SelvaNex
{
    /// <summary>Atalhos de vetor dos territórios.</summary>
    public static class TerrVecExt
    {
        /// <summary>O vetor no chão (y = 0).</summary>
        public static Vector3 Flat(this Vector3 v) => new Vector3(v.x, 0f, v.z);
    }
}
