using UnityEngine;

namespace SelvaNex
{
    /// <summary>Item caído no mundo de sobrevivência: cai, quica (até 3 vezes), boia na água e,
    /// perto do jogador, é puxado pelo ímã até a cabeça. t = pivô no mundo, vis = o modelo que gira.</summary>
    public class SvDrop
    {
        public Transform t, vis;
        public int id, n;                 // item e quantidade
        public Vector3 vel;
        public float age, phase;
        public float scale = 1f;
        public float squash;              // 1 no impacto, volta a 0
        public int bounces;
        public bool landed, magnet, wet;
        public bool sprite;               // desenho chapado virado para a câmera
    }
}
