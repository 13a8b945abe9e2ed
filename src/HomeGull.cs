using UnityEngine;

namespace SelvaNex
{
    // Gaivota que circula sobre a Ilha do Lar (só ambiente).
    public class HomeGull
    {
        public Transform t;
        public Transform wl, wr;   // asas
        public Vector3 c;          // centro do voo
        public float ang;
        public float rad;
        public float h;            // altura
        public float speed;
        public float phase;
    }
}
