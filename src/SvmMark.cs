using UnityEngine;

namespace SelvaNex
{
    /// <summary>Marco do jogador no mapa de sobrevivência (b = posição no chão, x/z);
    /// kind 0 bancada, 1 baú, 2 fogueira.</summary>
    public struct SvmMark
    {
        public Vector2 b;
        public int kind;
    }
}
