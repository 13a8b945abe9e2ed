using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Desvio do tabuleiro: a casa da bifurcação, a primeira e a última casa do desvio, onde ele volta ao
    /// caminho principal e o obstáculo (portão, ponte ou pedágio) com a sua posição e giro.
    /// </summary>
    public class MapBr { public int fork = -1, first = -1, last = -1, join = -1; public byte obst; public Vector3 obstPos; public float obstYaw; }
}
