using UnityEngine;

namespace SelvaNex
{
    /// <summary>A varredura de um mapa da Festa: vai do ponto a ao ponto b.</summary>
    public class MSweep { public Vector2 a, b; }
}
