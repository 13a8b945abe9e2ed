using System;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    // Weapon ids: 0-18 the original classics, 19-40 the job weapons, 41 the
    // Dragon Lance. Bag weapons use ids BagFirst..BagFirst + BagCount - 1.
    public static class WeaponRegistry
    {
        /// <summary>
        /// Names, ClassNames, ClassNamesF and the samples cache are all indexed 0..Count-1, so
        /// adding a weapon means growing all three tables and this count together.
        /// </summary>
        public const int Count = 42;
        /// <summary>
        /// Ids below this are the original classics; ClassicAll, IsClassic and ClassicIds all treat
        /// 0..Classic-1 as one contiguous block.
        /// </summary>
        public const int Classic = 19;

        // id 41, the Dragon Lance.
        public const int DragonLance = 41;

        /// <summary>
        /// Nothing shown here reads this value.
        /// </summary>
        public const int ArenaCount = 8;

        // Classic ids beyond the first Classic ones.
        public static readonly int[] NewClassic = { DragonLance };

        /// <summary>
        /// Stays null until ClassicAll is first read; after that the same array is handed out on
        /// every call.
        /// </summary>
        static int[] classicAll;

        // Every classic id (old 19 + new), lazily cached so the hot spawn /
        // boss-loot / jobmaster paths don't allocate.
        public static int[] ClassicAll
        {
            get
            {
                if (classicAll == null)
                {
                    // Sized as the contiguous block plus the appended ids: 19 + 1 = 20 entries,
                    // with the Dragon Lance at index 19.
                    classicAll = new int[Classic + NewClassic.Length];
                    for (int i = 0; i < Classic; i++) classicAll[i] = i;
                    for (int i = 0; i < NewClassic.Length; i++)
                        classicAll[Classic + i] = NewClassic[i];
                }
                // Callers get the shared cached array itself, so writing into it changes the
                // answer for every later caller. It also still holds removed ids; use ClassicIds
                // or Playable when a removal has to be honoured.
                return classicAll;
            }
        }

        // True for any classic id (old or new), independent of any removal.
        public static bool IsClassic(int id)
        {
            // NewClassic ids sit outside 0..Classic-1 (41 today), so they need this second check.
            // Job weapons 19-40 fail both tests.
            return (id >= 0 && id < Classic)
                   || Array.IndexOf(NewClassic, id) >= 0;
        }

        // A classic id that's currently allowed in a run.
        public static bool Playable(int id) { return IsClassic(id) && !Removed(id); }

        // Classic ids currently left out of runs (the Chakram).
        public static bool Removed(int id) { return id == 16; }

        // A random playable classic id (0 when none is left).
        public static int RandomClassic(System.Random r)
        {
            // Builds a fresh list on every call, so this allocates each time, unlike ClassicAll.
            List<int> ids = ClassicIds();
            // Guards r.Next against a zero count; 0 is returned as the fallback id even though 0
            // is itself a real weapon.
            if (ids.Count <= 0) return 0;
            return ids[r.Next(ids.Count)];
        }

        // Every playable classic id, old ones first.
        public static List<int> ClassicIds()
        {
            // Capacity is the upper bound before removals, so there is no regrowth even when
            // nothing is removed.
            List<int> ids = new List<int>(Classic + NewClassic.Length);
            for (int i = 0; i < Classic; i++)
                if (!Removed(i)) ids.Add(i);
            foreach (int id in NewClassic)
                if (!Removed(id)) ids.Add(id);
            return ids;
        }

        /// <summary>
        /// Indexed by weapon id, so order matters: 0-18 classics, 19-40 job weapons, 41 the Dragon
        /// Lance, 42 entries in all, matching Count.
        /// </summary>
        public static readonly string[] Names =
        {
            "Katana", "Martelo", "Grimório", "Arco",
            "Pistolas", "Cajado", "Punhos", "Katares", "Espadão",
            "Bestas Duplas", "Arcano", "Lâminas Duplas", "Maça Sagrada", "Escudos Gêmeos",
            "Cajado de Cura", "Violão", "Chakram", "Cartas Arcanas", "Orbe Dimensional",
            "Espada Curta", "Espada", "Espada Longa", "Lança", "Lança Longa", "Escudo", "Martelo de Guerra",
            "Cajado", "Grimório", "Orbe", "Maça Sagrada", "Punhos", "Cajado de Cura", "Lâminas Duplas", "Katares", "Katana", "Arco", "Pistolas", "Bestas", "Violão", "Chakram", "Cartas Arcanas", "Lança do Dragão"
        };

        // Class names parallel to Names. ClassNames holds the masculine forms,
        // ClassNamesF the feminine ones; ClassName picks by the hero's gender.
        public static readonly string[] ClassNames =
        {
            "Samurai", "Guerreiro", "Invocador", "Arqueiro", "Pistoleiro",
            "Elementalista", "Lutador", "Assassino", "Bárbaro", "Atirador",
            "Espadachim Arcano", "Ladino", "Clérigo", "Vanguarda", "Curandeiro",
            "Trovador", "Dançarino", "Cartomante", "Zênite", "Viajante",
            "Guerreiro", "Guerreiro", "Guerreiro", "Guerreiro", "Guerreiro", "Guerreiro",   // 20-25 swordsman line
            "Mago", "Mago", "Mago",                                                         // 26-28 magic line
            "Discípulo", "Discípulo", "Discípulo",                                          // 29-31 shaman line
            "Ladino", "Ladino", "Ladino",                                                   // 32-34 dexterity line
            "Arqueiro", "Arqueiro", "Arqueiro",                                             // 35-37 ranger line
            "Artista", "Artista", "Artista",                                                // 38-40 musician line
            "Lanceiro"                                                                      // 41 dragon lance
        };

        /// <summary>
        /// Must stay the same length and order as ClassNames, because ClassName swaps between the
        /// two tables using the same index.
        /// </summary>
        public static readonly string[] ClassNamesF =
        {
            "Samurai", "Guerreira", "Invocadora", "Arqueira", "Pistoleira",
            "Elementalista", "Lutadora", "Assassina", "Bárbara", "Atiradora",
            "Espadachim Arcana", "Ladina", "Clériga", "Vanguarda", "Curandeira",
            "Trovadora", "Dançarina", "Cartomante", "Zênite", "Viajante",
            "Guerreira", "Guerreira", "Guerreira", "Guerreira", "Guerreira", "Guerreira",   // 20-25 swordsman line
            "Maga", "Maga", "Maga",                                                         // 26-28 magic line
            "Discípula", "Discípula", "Discípula",                                          // 29-31 shaman line
            "Ladina", "Ladina", "Ladina",                                                   // 32-34 dexterity line
            "Arqueira", "Arqueira", "Arqueira",                                             // 35-37 ranger line
            "Artista", "Artista", "Artista",                                                // 38-40 musician line
            "Lanceira"                                                                      // 41 dragon lance
        };

        // True when the player avatar is presenting as a woman (save look,
        // read at call time so a menu change is picked up immediately).
        // Defaults to masculine when the profile isn't loaded.
        public static bool HeroFemale
        {
            get
            {
                // The current world save's look wins over the profile's look, so a per-world
                // gender overrides the account default.
                WorldSave ws = WorldSave.Current;
                if (ws != null && ws.look != null) return ws.look.gender == 1;
                return Profile.Current != null && Profile.Current.look != null
                       && Profile.Current.look.gender == 1;
            }
        }

        // Class name for a weapon id, in the hero's gender.
        public static string ClassName(int id)
        {
            // Out-of-range ids are clamped into 0..41, so id 99 shows the Dragon Lance title and
            // negative ids show the Katana title rather than throwing.
            string[] tbl = HeroFemale ? ClassNamesF : ClassNames;
            return tbl[Mathf.Clamp(id, 0, DragonLance)];
        }

        // the ascension rank label, gendered
        public static string Ascended => HeroFemale ? "Ascendida" : "Ascendido";

        /// <summary>
        /// Bag ids are checked first because the stance mapping and the hand-count ids below only
        /// cover non-bag weapons.
        /// </summary>
        public static bool DualWield(int id)
        {
            if (IsBag(id)) return BagWeapons.Dual(id);
            // the job stance sets the hand count: pistols, fists, katars,
            // crossbows and daggers use both hands
            id = Jobs.StanceId(id);
            // The result is compared after the id goes through Jobs.StanceId, so a job weapon
            // counts as two-handed when its stance is one of these classic ids.
            return id == 4 || id == 6 || id == 7 || id == 9 || id == 11;
        }

        // Bag weapons: `Create(id)` dispatches here for ids >= BagFirst.
        public const int BagFirst = 100;       // BagCount ids: 100..107
        /// <summary>
        /// Together with BagFirst this gives ids 100..107; the range must not overlap 0..Count-1.
        /// </summary>
        public const int BagCount = 8;
        public static bool IsBag(int id) { return id >= BagFirst && id < BagFirst + BagCount; }

        public static string NameOf(int id)
        {
            // Bag ids index BagWeapons.Names from 0, so id 103 reads entry 3. Any other id is
            // clamped, the same way as in ClassName.
            return IsBag(id) ? BagWeapons.Names[id - BagFirst] : Names[Mathf.Clamp(id, 0, DragonLance)];
        }

        public static Weapon Create(int id)
        {
            if (IsBag(id))
            {
                // The id is stamped after BagWeapons.Create, so the weapon carries its bag id in
                // the 100..107 range.
                Weapon bw = BagWeapons.Create(id); bw.id = id; return bw;
            }
            Weapon w = CreateRaw(id);
            // The stored id is clamped, so Create(57) builds a Katana (the default case) but
            // records id 41. The id and the weapon type can disagree for out-of-range input.
            w.id = Mathf.Clamp(id, 0, DragonLance);
            return w;
        }

        // 0=katana 1=hammer 2=spellbook 3=bow 4=pistols 5=staff 6=fists 7=katars 8=sword 9=crossbows 10=arcane 11=daggers 12=holymace 13=shields 14=healstaff 15=guitar 16=chakram 17=tarot 18=orb.
        // 19-40 = job weapons, 41 = Dragon Lance.
        static Weapon CreateRaw(int id)
        {
            // Any id with no case, including negative ones and 42..99, falls through to a Katana.
            switch (id)
            {
                case 1: return new Hammer();
                case 2: return new Grimoire();
                case 3: return new Bow();
                case 4: return new Pistols();
                case 5: return new Staff();
                case 6: return new Fists();
                case 7: return new Katars();
                case 8: return new Greatsword();
                case 9: return new Crossbow();
                case 10: return new Arcane();
                case 11: return new Daggers();
                case 12: return new HolyMace();
                case 13: return new TwinShields();
                case 14: return new HealStaff();
                case 15: return new Guitar();
                case 16: return new Chakram();
                case 17: return new TarotCards();
                case 18: return new DimensionalOrb();
                case 41: return new DragonLanceWeapon();
                // — new classes ——————————————————
                case 19: return new ShortSword();
                case 20: return new OneHandSword();
                case 21: return new TwoHandSword();
                case 22: return new OneHandSpear();
                case 23: return new TwoHandSpear();
                case 24: return new JobShield();
                case 25: return new WarHammer();
                case 26: return new MageStaff();
                case 27: return new MageGrimoire();
                case 28: return new MageOrb();
                // Each job line from here down shares one class across its three ids. Create sets
                // the id afterwards, and that id is the only thing telling them apart.
                case 29: case 30: case 31: return new DiscipleWeapon();
                case 32: case 33: case 34: return new RogueWeapon();
                case 35: case 36: case 37: return new ArcherWeapon();
                case 38: case 39: case 40: return new ArtistWeapon();
                default: return new Katana();
            }
        }

        static Weapon[] samples;
        static Weapon[] bagSamples; // lazily cached per bag id

        // Cached weapon instance for read-only uses (listing menus, boss loot
        // tables), built lazily.
        public static Weapon Sample(int id)
        {
            if (IsBag(id))
            {
                if (bagSamples == null) { bagSamples = new Weapon[BagCount]; for (int b = 0; b < BagCount; b++) bagSamples[b] = Create(BagFirst + b); }
                return bagSamples[id - BagFirst];
            }
            // Indexed without a clamp, so an id outside 0..Count-1 that is not a bag id throws,
            // unlike Create. The returned instance is shared between callers and must not be
            // modified.
            if (samples == null) { samples = new Weapon[Count]; for (int i = 0; i < Count; i++) samples[i] = Create(i); }
            return samples[id];
        }
    }
}
