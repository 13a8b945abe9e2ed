using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Objeto dos mini-jogos clássicos da Festa (0 bloco que cai, 1 cristal): id, tipo, valor, onde
    /// está (p, relativo à arena), quando apareceu e o visual com a sombra.
    /// </summary>
    public class MgObj
    {
        public int id, kind, val;
        public Vector3 p;
        public float t0;
        public bool live, landed, hit;
        public Transform tr, shadow;
    }
}
