using UnityEngine;

namespace SelvaNex
{
    // Um ponto marcado: posição no mundo, yaw da câmera na hora de marcar,
    // tipo, rótulo e altura do alvo.
    public class ElfSpot
    {
        public Vector3 pos;
        public float yaw;
        public int kind;
        public string label;
        /// <summary>
        /// Default height in world units for the marked target.
        /// </summary>
        public float height = 0.5f; // altura típica do alvo
    }
}
