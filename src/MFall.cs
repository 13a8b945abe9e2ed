using UnityEngine;

namespace SelvaNex
{
    /// <summary>Cachoeira de um mapa da Festa: a borda de cima, a direção da queda, a largura e a altura do pé.</summary>
    public class MFall { public Vector3 top; public Vector2 dir; public float width = 2f, bottom; }
}
