using System;
using UnityEngine;

namespace SelvaNex
{
    // Ponto de interação de um NPC: o jogador se aproxima e aparece uma placa.
    public class Interactable
    {
        public Vector3 pos;
        public string prompt;
        public Action use;
        public Func<bool> available;     // null = sempre ativo
        /// <summary>
        /// The default approach radius is 3.
        /// </summary>
        public float radius = 3f;
        public bool boatUse;
        public Fighter anchor;
        public Transform npcT;
    }
}
