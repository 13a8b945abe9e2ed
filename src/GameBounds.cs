using System;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Limites da fase em uso: meia largura do quadrado, altura mínima antes de cair para fora,
    /// a altura do chão (quando o modo tem terreno) e para onde volta quem sai do limite.
    /// </summary>
    public static class GameBounds
    {
        public static float Half = ArenaBuilder.Half;
        public static float MinY = -6f;
        public static Func<float, float, float> GroundAt;
        public static Func<Vector3, Vector3> Recover;

        /// <summary>De volta à arena clássica.</summary>
        public static void SetArena()
        {
            Half = ArenaBuilder.Half;
            MinY = -6f;
            GroundAt = null;
            Recover = null;
        }

        public static bool Outside(Vector3 p) => p.y < MinY || Mathf.Abs(p.x) > Half || Mathf.Abs(p.z) > Half;

        /// <summary>Ponto seguro para quem saiu: o do modo, ou o mesmo ponto trazido para dentro e posto no chão.</summary>
        public static Vector3 SafePoint(Vector3 p)
        {
            if (Recover != null) return Recover(p);
            float h = Half - 1f;
            p.x = Mathf.Clamp(p.x, -h, h);
            p.z = Mathf.Clamp(p.z, -h, h);
            p.y = (GroundAt != null ? GroundAt(p.x, p.z) : 0f) + 0.1f;
            return p;
        }
    }
}
