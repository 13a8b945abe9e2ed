using UnityEngine;

namespace SelvaNex
{
    // Árvore de lenhador do mundo: posição no chão, madeira (id de material), tamanho e semente do modelo.
    public class LumberTree
    {
        public Vector3 pos;
        public int mat;
        public float scale;
        public int seed;
    }
}
