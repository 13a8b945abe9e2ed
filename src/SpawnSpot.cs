using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>Ponto de nascimento de monstros: que monstro (def), nível, quantos, e os vivos
    /// que saíram dele. Chefes (boss) nascem sozinhos; dragon = o Dragão do Trovão.</summary>
    public class SpawnSpot
    {
        public Vector3 pos;
        public Zone zone;
        public int def, level, count;
        public bool boss, dragon;
        public bool active;                                  // monstros montados agora
        public float respawnAt;                              // Time.time em que volta a nascer
        public readonly List<Fighter> alive = new List<Fighter>();
        /// <summary>O monstro do ponto é de elite.</summary>
        public bool elite => MonsterDefs.Get(def).elite;
    }
}
