using UnityEngine;

namespace SelvaNex
{
    /// <summary>Linha da lista de receitas da bancada de sobrevivência: a receita e onde a linha
    /// ficou desenhada (para o clique e para pular até ela).</summary>
    public struct SvRecRow
    {
        public int recipe;
        public Rect rect;
    }
}
