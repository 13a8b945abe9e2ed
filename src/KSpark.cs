using UnityEngine;

namespace SelvaNex
{
    // Faísca de tela do karaokê (posição e velocidade em pixels, vida em segundos).
    public struct KSpark
    {
        public Vector2 p;
        public Vector2 v;
        public Color c;
        public float life;
        public float max;
        public float size;
    }
}
