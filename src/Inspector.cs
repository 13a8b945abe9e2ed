using UnityEngine;

namespace SelvaNex
{
    // Cursor de layout da coluna de status do painel de inspeção (duas colunas de largura half).
    public struct Inspector
    {
        public Rect colR;
        public float y;
        public float half;
    }
}
