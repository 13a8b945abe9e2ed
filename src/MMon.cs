using UnityEngine;

namespace SelvaNex
{
    /// <summary>Monstro de um mapa da Festa: o tipo, o covil e o raio do território.</summary>
    public class MMon { public byte kind; public Vector2 lair; public float r; }
}
