using UnityEngine;

namespace SelvaNex
{
    /// <summary>Pose de um emote num instante (Emotes.Eval): ângulos de Euler de cada junta, altura do quadril e rapidez da interpolação.</summary>
    public struct EmoteFrame
    {
        public Vector3 armR, armL, torso, legR, legL, head, hips;
        public float hipY;      // deslocamento vertical do quadril (m)
        public float speed;     // quanto maior, mais rápido o corpo chega na pose
    }
}
