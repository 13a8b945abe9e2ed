using UnityEngine;

namespace SelvaNex
{
    // Anel (e chama, nos acertos bons) onde uma nota do karaokê foi acertada, em coordenadas de tela.
    public class KRing
    {
        public Vector2 p;
        public Color c;
        public float t0;
        public float size = 1f;
        public bool flame;
    }
}
