using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    // Grupo de monstros de um ponto da Corrupção: acorda quando o jogador chega e dorme quando ele sai.
    public class CPack
    {
        public Vector3 c;
        public Zone zone;
        public int seed;
        public int[] defs;          // ids dos monstros normais
        public int eliteDef = -1;   // -1 = sem elite
        public int normals;
        public int normalsLeft;
        public bool eliteLeft;
        public bool active;
        public readonly List<Fighter> mobs = new List<Fighter>();
    }
}
