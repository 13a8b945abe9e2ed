using UnityEngine;

namespace SelvaNex
{
    /// <summary>Prato ou bebida do cardápio da taverna: preço em Ygras, o buff que dá e por
    /// quanto tempo (segundos). drink = vem na caneca; color = cor do que vai no prato/caneca.</summary>
    public class TavernItem
    {
        public string name, desc;
        public int price;
        public BuffKind buff;
        public float duration;
        public bool drink;
        public Color color;
    }
}
