using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Anel de impacto no chão: abre de r0 até r1 e some em life segundos. bright acrescenta um
    /// segundo anel claro, mais curto e mais rápido, por dentro do primeiro.
    /// </summary>
    public static class ImpactRing
    {
        public static void Spawn(Vector3 pos, float r0, float r1, Color c, float life, bool bright = false)
        {
            ShockRing.Spawn(pos, r0, r1, c, life);
            if (bright) ShockRing.Spawn(pos, r0 * 0.5f, r1 * 0.6f, Color.Lerp(c, Color.white, 0.5f), life * 0.6f);
        }
    }
}
