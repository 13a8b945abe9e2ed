using UnityEngine;

namespace SelvaNex
{
    // Área na tela ocupada por um item da bolsa (para achar o item sob o mouse).
    public class BagRect
    {
        public int uid;
        public Rect r;
    }
}
