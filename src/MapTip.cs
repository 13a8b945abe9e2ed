using UnityEngine;

namespace SelvaNex
{
    /// <summary>Dica do mapa: título e linha de baixo que aparecem com o mouse perto de pos
    /// (raio rad, em pixels de tela). area = a dica vale para a região toda, não para um ícone.</summary>
    public class MapTip
    {
        public Vector2 pos;
        public float rad;
        public string title, sub;
        public Color col;
        public bool area;
    }
}
