using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>Marcador de um curral/galinheiro da ilha: o ícone de "pronto para coletar",
        /// a tigela de "com fome" e o ponto de interação do cercado id da vista v.</summary>
        class PenMark
        {
            public BuildView v;
            public int id;
            public Transform icon, hungry;
            public Interactable it;
        }
    }
}
