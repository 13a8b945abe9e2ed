namespace SelvaNex
{
    // Acessório Épico do catálogo (EpicGear.All).
    public class EpicDef
    {
        public string name;
        public EpicSlot slot;
        public int style;          // variação visual em EpicFx
        public int price;          // Ygras na Boutique da Aurora; 0 = só por conquista
        public string unlock;      // como se conquista (quando price == 0)
        public string desc;
        public bool dimensional;   // cai na Corrupção Dimensional
    }
}
