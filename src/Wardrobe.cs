namespace SelvaNex
{
    /// <summary>
    /// Guarda-roupa: toda arma ou peça de armadura que passou pelo inventário vira uma
    /// aparência guardada (WardrobeSkin em Save.wardrobe), que dá para vestir por cima do
    /// equipamento ("w:" + chave em Save.appear) ou na arma (Save.wskin). A chave junta tudo o
    /// que muda o visual, então duas cópias iguais guardam uma só aparência.
    /// </summary>
    public static class Wardrobe
    {
        /// <summary>Só armas e armaduras têm aparência (runas não).</summary>
        public static bool Eligible(Item it) => it != null && it.type != ItemType.Rune;

        /// <summary>Slot de aparência do tipo de item: 0..3 para as armaduras, 4 para a arma, -1 sem slot.</summary>
        public static int SlotOf(int type)
        {
            if (type == (int)ItemType.Weapon) return 4;
            if (type >= (int)ItemType.Head && type <= (int)ItemType.Back) return type - 1;
            return -1;
        }

        /// <summary>Chave da aparência: tipo, árvore da arma, visual, raridade, variedade, conjunto,
        /// nome e o desenho/adorno forjados (por hash).</summary>
        public static string Key(Item it)
        {
            if (it == null) return "";
            unchecked
            {
                int h = 17;
                foreach (char c in (it.design ?? "") + "#" + (it.adorn ?? "")) h = h * 31 + c;
                return (int)it.type + "." + it.weaponType + "." + it.visual + "." + (int)it.rarity + "." + it.look
                    + "." + (it.set ?? "") + "." + (it.name ?? "") + "." + (h & 0x7fffffff).ToString("x");
            }
        }

        public static WardrobeSkin From(Item it) => new WardrobeSkin
        {
            key = Key(it),
            type = (int)it.type,
            wt = it.weaponType,
            visual = it.visual,
            rarity = (int)it.rarity,
            level = it.level,
            look = it.look,
            set = it.set ?? "",
            name = it.name ?? "",
            design = it.design ?? "",
            adorn = it.adorn ?? "",
            got = System.DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
        };

        /// <summary>Item só de vitrine com a aparência guardada (sem atributos).</summary>
        public static Item ToItem(WardrobeSkin w)
        {
            if (w == null) return null;
            return new Item
            {
                type = (ItemType)w.type,
                weaponType = w.wt,
                visual = w.visual,
                rarity = (Rarity)w.rarity,
                level = w.level,
                look = w.look,
                set = string.IsNullOrEmpty(w.set) ? null : w.set,
                name = w.name,
                design = string.IsNullOrEmpty(w.design) ? null : w.design,
                adorn = string.IsNullOrEmpty(w.adorn) ? null : w.adorn,
            };
        }

        public static WardrobeSkin Find(WorldSave s, string key)
        {
            if (s == null || s.wardrobe == null || string.IsNullOrEmpty(key)) return null;
            foreach (var w in s.wardrobe) if (w != null && w.key == key) return w;
            return null;
        }

        public static Item GetItem(WorldSave s, string key) => ToItem(Find(s, key));
    }
}
