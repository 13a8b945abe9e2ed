using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        // Ilhas do Lar pelo número do espaço (atalhos de depuração).
        internal static class HomeGen
        {
            /// <summary>Chegada na ilha do espaço slot: acima da origem da ilha "isl:slot".</summary>
            public static Vector3 Start(int slot) => HomeOriginOf("isl:" + slot) + Vector3.up * 4f;
        }
    }
}
