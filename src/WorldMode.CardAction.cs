using System;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        // Ação do cartão de um jogador (inspecionar, sussurrar, convidar...).
        public struct CardAction
        {
            public string icon;
            public string label;
            public Color color;
            public Action run;
        }
    }
}
