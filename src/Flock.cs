using UnityEngine;

namespace SelvaNex
{
    // Bando de pássaros: o centro voa numa direção que vira devagar, a uma altura sobre o chão.
    public class Flock
    {
        public Vector3 center;
        public Vector3 dir;
        public float turn;     // giro atual (-0.5..0.5)
        public float height;
    }
}
