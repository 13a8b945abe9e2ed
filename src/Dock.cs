using UnityEngine;

namespace SelvaNex
{
    // Cais do mundo: onde o jogador desembarca e onde o barco fica.
    public class Dock
    {
        public string name;
        public Vector3 land;   // ponta do cais em terra (no chão)
        public Vector3 boat;   // onde o barco atraca (na água)
        public float yaw;
        /// <summary>Onde se fica no cais (o ponto em terra).</summary>
        public Vector3 pos => land;
    }
}
