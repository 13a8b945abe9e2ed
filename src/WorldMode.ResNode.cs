using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>Recurso do bosque da ilha (árvore, arbusto de frutinha, pedra...): full é o
        /// modelo cheio e stump o que sobra depois de colhido.</summary>
        class ResNode
        {
            public int idx, kind;
            public Vector3 local;        // posição no lote da ilha
            public Transform t, full, stump;
            public Interactable it;
        }
    }
}
