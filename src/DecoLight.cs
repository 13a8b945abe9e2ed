using UnityEngine;

namespace SelvaNex
{
    // Luz pontual de uma peça de decoração (as mais perto do jogador viram Light de verdade).
    public class DecoLight
    {
        public Vector3 pos;
        public Color col;
        public float range;
        public float inten;
        public float flicker;   // 0 = firme
    }
}
