using UnityEngine;

namespace SelvaNex
{
    /// <summary>Contexto de montagem de uma figurinha: pai dos cubos e escala.</summary>
    public struct StickerCtx
    {
        public Transform p;
        public float s;
    }
}
