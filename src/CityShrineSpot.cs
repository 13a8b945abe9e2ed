using UnityEngine;

namespace SelvaNex
{
    // Santuário de cidade na fonte: onde fica o brilho, onde o jogador chega e para onde olha.
    public class CityShrineSpot
    {
        public Vector3 center;   // centro da fonte
        public float useR;       // raio de uso
        public float rimR;       // raio da borda que brilha
        public float rimY;
        public float beamY;
        public Color col;        // aceso
        public Color dim;        // apagado
        public Vector3 stand;
        public Vector3 face;
    }
}
