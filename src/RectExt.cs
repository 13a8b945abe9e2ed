using UnityEngine;

namespace SelvaNex
{
    /// <summary>Atalhos de Rect usados pela interface.</summary>
    public static class RectExt
    {
        /// <summary>O mesmo retângulo com d a mais em cada lado (negativo encolhe).</summary>
        public static Rect Expand(this Rect r, float d) => new Rect(r.x - d, r.y - d, r.width + 2f * d, r.height + 2f * d);
    }
}
