using UnityEngine;

namespace SelvaNex
{
    /// <summary>Crosta que desliza num rio de lava: o caminho, o comprimento acumulado, onde está e a velocidade.</summary>
    public class LavaCrust { public Transform t; public Vector2[] path; public float[] cum; public float s, speed; }
}
