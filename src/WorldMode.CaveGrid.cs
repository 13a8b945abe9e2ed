using UnityEngine;

namespace SelvaNex
{
    // Grade da caverna da Corrupção: 640×640 células de 1 m, a partir de
    // (corruptOrigin.x - CpFieldR, corruptOrigin.z - GalHoldZ1).
    public partial class WorldMode : MonoBehaviour
    {
        const int CGrid = 640;

        static int CI(int x, int z) => z * CGrid + x;
        static bool CIn(int x, int z) => x >= 0 && z >= 0 && x < CGrid && z < CGrid;
        Vector2Int CCellOf(Vector3 p) => new Vector2Int(Mathf.FloorToInt(p.x - (corruptOrigin.x - CpFieldR)), Mathf.FloorToInt(p.z - (corruptOrigin.z - GalHoldZ1)));
    }
}
