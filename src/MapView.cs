using UnityEngine;

namespace SelvaNex
{
    /// <summary>Vista do mapa guardada no histórico (voltar): centro em metros e metros por pixel.</summary>
    public struct MapView
    {
        public Vector2 center;
        public float mpp;
    }
}
