using UnityEngine;

namespace SelvaNex
{
    /// <summary>Luz de um tema do tabuleiro: sol (cor, intensidade, elevação, giro), céu, horizonte, chão e névoa.</summary>
    public class PLight { public Color sun, sky, eq, ground, fog; public float sunI, elev, yaw; }
}
