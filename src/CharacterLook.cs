/*
 * Describes a hero's look as wrapped indexes into the name and colour tables below, plus optional
 * fixed colours that override the palettes. Every index read goes through Mod, so a saved value
 * that is negative or out of range still lands on a valid entry. Race and gender fold into one
 * GenderRace key, which the Allowed family uses to filter hair, outfits, accessories and beards.
 * FixHair and FixRetired repair a loaded look, and Random and RandomAny build new ones. Several
 * rules depend on fixed index ranges in the name arrays, so inserting entries shifts those ranges.
 */
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Visual de um herói: índices de estilo e de paleta (o que o jogador escolhe) e cores
    /// fixas opcionais (NPCs, monstros). Vai no perfil e na rede com o JsonUtility, que grava
    /// só os campos públicos; as cores fixas (Color?) não entram no JSON.
    /// </summary>
    [System.Serializable]
    public class CharacterLook
    {
        // ---- escolhas (índices) ----
        public int race;            // 0 humano, 1 elfo, 2 primordial
        public int gender;          // 0 masculino, 1 feminino
        public int hairStyle, hairColor, skin, eyeStyle, eyeColor;
        public int mouthStyle, makeup;
        public int outfitStyle, outfit, accent, accessory, aura;
        public int beard;
        public int bodyHeight, bodyBuild;   // -2..2
        public int primFace, runes, cracks, runeColor;
        public bool underwear;
        public int costume;                 // 0 = sem fantasia (BagCostume)
        public int forcedOutfit = -1;       // roupa imposta (linhagem); -1 = a escolhida
        public int epicHead, epicBody, epicFeet, epicBack;
        public string hallGear = "";        // equipamento do Salão (HallLook)

        // ---- cores fixas: quando têm valor (alfa > 0), valem no lugar da paleta ----
        public Color? skinO, hairO, eyeO, outfitO, accentO;

        // ---- nomes ----
        public static readonly string[] GenderNames = { "Masculino", "Feminino" };
        public static readonly string[] HeightNames = { "Muito baixo", "Baixo", "Médio", "Alto", "Muito alto" };
        public static readonly string[] BuildNames = { "Esguio", "Magro", "Médio", "Forte", "Robusto" };

        /// <summary>
        /// The race checks use index ranges here: 59..64 are the elven styles and 65..70 the
        /// primordial ones. 10 and 38 are retired, and random picks leave out 52.
        /// </summary>
        public static readonly string[] HairStyleNames =
        {
            "Tufos", "Chanel reto", "Rabo simples", "Cascata", "Curto", "Coque com grampo", "Maria-chiquinha",
            "Franja longa", "Rabo de cavalo", "Liso com risca", "Raiado", "Ondulado com faixa", "Curto em camadas",
            "Mégua", "Chanel com laço", "Boné", "Raspado", "Mecha inclinada", "Leque", "Rabo com laço",
            "Chanel em camadas", "Coques laterais", "Longo nos ombros", "Chanel assimétrico", "Cachos altos",
            "Franja de lado", "Mechas radiais", "Longo com nó", "Topete", "Arrepiado", "Mechas laterais",
            "Longo com laço", "Maria-chiquinha alta", "Espirais", "Laço e trança", "Mecha lateral",
            "Penteado para trás", "Sete mechas", "Rajada", "Laçadas", "Franja partida", "Coque baixo",
            "Liso longo", "Franja em volta", "Chiquinhas com babado", "Chanel com faixa", "Chanel volumoso",
            "Mecha com laço", "Camadas com tiara", "Laço branco", "Coque alto", "Franja picada", "Crânio pintado",
            "Ondas suaves", "Franja e laço", "Volume com franja", "Cortina longa", "Camadas longas",
            "Cabelo de Koerai",
            "Élfico longo", "Élfico ondulado", "Élfico com tiara", "Élfico preso", "Élfico prateado", "Élfico com franja",
            "Pedra lisa", "Crista de pedra", "Coroa de lascas", "Juba rúnica", "Tranças de mármore", "Véu de cinzas",
        };
        /// <summary>
        /// RandomAny never picks index 12.
        /// </summary>
        public static readonly string[] EyeStyleNames =
        {
            "Clássico", "Redondo", "Amêndoa", "Brilho duplo", "Semicerrado", "Feliz", "Ponto", "Estrela",
            "Olho sagrado", "Estreito", "Felino", "Dragão", "Estrela de oito pontas", "Miúdo", "Piscadela",
        };
        /// <summary>
        /// RandomAny never draws the last mouth (Length - 1).
        /// </summary>
        public static readonly string[] MouthStyleNames = { "Neutra", "Sorriso", "Sorriso de lado", "Presas", "Aberta", "Língua doce" };
        public static readonly string[] MakeupNames = { "Nenhuma", "Blush", "Esfumado", "Sombra rosa", "Nude", "Beijo brilhante" };
        /// <summary>
        /// The gender and race rules use these index ranges: 16..18 are male only, 19..21 female
        /// only and 27..30 elven.
        /// </summary>
        public static readonly string[] OutfitStyleNames =
        {
            "Básica", "Lapelas cruzadas", "Painéis laterais", "Gola alta", "Colete de viagem", "Saia rodada",
            "Meia-perna", "Armadura de aço", "Saia com barra", "Manto dourado", "Blusa e casaco", "Capa sombria",
            "Túnica leve", "Casaca aberta", "Hábito", "Gibão",
            "Manto de caça", "Peles do norte", "Máscara de guerra",
            "Manto de caça", "Peles do norte", "Máscara de guerra",
            "Traje de Koerai", "Paladino", "Praia", "Praia", "Aprendiz",
            "Folhas élficas", "Seda élfica", "Vestido élfico", "Bosque élfico",
        };
        /// <summary>
        /// 13 is retired (ShownAcc and FixRetired turn it into 0). 33..35 are elven, and 35 is
        /// female only. 36..39 belong to the Survivors achievements.
        /// </summary>
        public static readonly string[] AccessoryNames =
        {
            "Nenhum", "Bandana", "Cachecol", "Chifres", "Orelhas de gato", "Máscara", "Óculos brilhantes",
            "Auréola", "Coroa", "Chifres de corso", "Óculos", "Fones", "Chapéu", "Pederneira", "Laço",
            "Visor pixel", "Orelhas de coelho", "Máscara de raposa", "Antenas", "Estrela",
            "Gorro natalino", "Quepe de capitão", "Capuz sombrio", "Máscara festiva", "Elmo alado",
            "Coroa fantasma", "Halo angelical", "Chapéu de caubói", "Cartola", "Chapéu de mago",
            "Tricórnio", "Chapéu de chef", "Coroa real",
            "Viseira élfica", "Fones élficos", "Guirlanda de margaridas",
            "Sino de cabelo", "Coroa astral", "Asas", "Halo do além",
        };
        /// <summary>
        /// Indexes 10..12 are the primordial beards; RandomAny only draws 1..9.
        /// </summary>
        public static readonly string[] BeardNames =
        {
            "Nenhuma", "Bigode", "Cavanhaque", "Barbicha", "Bigode ferradura", "Barba cheia", "Pineal",
            "O falso mestre", "Casa da Primeira Feiticeira", "Pai", "Matriarca", "Herdeiro", "Sucessores",
        };
        public static readonly string[] PrimFaceNames =
        {
            "Nenhum", "Olhar gélido", "Selado a fogo e gelo", "Orelhas de elfa", "Rosto talhado",
            "Códice do Halo", "Linha de Ley", "Marca da Presa", "Escamas de Véu",
        };
        public static readonly string[] RuneNames = { "Nenhuma", "Testa", "Bochechas", "Têmporas", "Maçãs do rosto", "Coroa de glifos", "Visão verdadeira" };
        public static readonly string[] CrackNames = { "Nenhuma", "Rosto e braços", "Rosto", "Braços", "Pernas", "Oco" };

        // ---- paletas ----
        public static readonly Color[] HairColors = Pal("2b2233", "5a3a22", "8b5a35", "b8562e", "f2d16b", "e8edf5", "c49a6c", "3f6fa0", "8a6aa8", "d96a9a");
        public static readonly Color[] SkinColors = Pal("ffe0c7", "f5c9a3", "f0c49a", "dca27a", "d9a57c", "c08a5e", "a86f4c", "7a4e32");
        public static readonly Color[] PrimSkinColors = Pal("e8e4dc", "d8d4cc", "c0c8d8", "b8b0a4", "9a9aa2", "7a7f8a", "5a5f6a", "d9c7a0");
        public static readonly Color[] EyeColors = Pal("3a2418", "5c7a3a", "3fb6ff", "6a8aff", "8b5a35", "5cff9a", "b46bff", "ffd23f");
        public static readonly Color[] OutfitColors = Pal("3f6fa0", "d9433f", "4f8a5a", "2b2233", "8a6aa8", "f4f0e6", "d9b75a", "7a4a3a", "2f6a5a", "e07a2a");
        public static readonly Color[] AccentColors = Pal("e0b84a", "f4f0e6", "d9433f", "3fb6ff", "2b2233", "5cff9a", "ff8ac8", "b46bff");
        public static readonly Color[] AuraColors = Pal("ffd23f", "3fb6ff", "ff5a3a", "5cff9a", "b46bff", "ffffff", "ff8ac8", "63e6ff");
        public static readonly Color[] RuneColors = Pal("63e6ff", "ffd23f", "b46bff", "ff8a2a", "5cff9a", "ffffff");

        /// <summary>
        /// Parses each hex code with a '#' put in front. The array keeps the argument order, so a
        /// colour's index is its position in the Pal call.
        /// </summary>
        static Color[] Pal(params string[] hex)
        {
            var c = new Color[hex.Length];
            for (int i = 0; i < hex.Length; i++) ColorUtility.TryParseHtmlString("#" + hex[i], out c[i]);
            return c;
        }

        // ---- cores resolvidas ----
        public bool Female => Mod(gender, 2) == 1;
        /// <summary>Gênero e raça numa chave só: gênero + 2 × raça (0..5). Par = masculino.</summary>
        public int GenderRace => Mod(gender, 2) + 2 * Mod(race, 3);
        /// <summary>
        /// Race 2 switches to the primordial skin tones. The skin index is wrapped by whichever
        /// palette is chosen, so after a race change it can point at a different tone.
        /// </summary>
        public Color[] SkinPalette => Mod(race, 3) == 2 ? PrimSkinColors : SkinColors;
        public Color Skin => Pick(skinO, SkinPalette, skin);
        public Color Hair => Pick(hairO, HairColors, hairColor);
        public Color Eye => Pick(eyeO, EyeColors, eyeColor);
        public Color Outfit => Pick(outfitO, OutfitColors, outfit);
        public Color Accent => Pick(accentO, AccentColors, accent);
        /// <summary>
        /// Aura and rune colour have no fixed override and always come from their palettes.
        /// </summary>
        public Color Aura => AuraColors[Mod(aura, AuraColors.Length)];
        public Color Rune => RuneColors[Mod(runeColor, RuneColors.Length)];
        /// <summary>
        /// Only the female look shows makeup; the male look reads it as 0, whatever value is
        /// stored.
        /// </summary>
        public int ShownMakeup => Female ? Mod(makeup, MakeupNames.Length) : 0;

        // cor fixa transparente (C("")) conta como "sem cor fixa"
        static Color Pick(Color? fixedColor, Color[] pal, int i)
        {
            if (fixedColor.HasValue && fixedColor.Value.a > 0f) return fixedColor.Value;
            // Example with a 10-colour palette: index 12 gives entry 2, and index -1 gives entry
            // 9.
            return pal[Mod(i, pal.Length)];
        }

        /// <summary>
        /// Wraps v into 0..n-1 for negatives too, where a plain % would stay negative: Mod(-1, 10)
        /// = ((-1 % 10) + 10) % 10 = 9. An n of 0 or less gives 0.
        /// </summary>
        public static int Mod(int v, int n) { return n <= 0 ? 0 : ((v % n) + n) % n; }

        /// <summary>
        /// Every field is a value type, a nullable Color or a string, so the shallow copy can be
        /// changed without touching the source.
        /// </summary>
        public CharacterLook Clone() { return (CharacterLook)MemberwiseClone(); }

        // ---- o que aparece no modelo ----
        public static int ShownHair(int i) { return Mod(i, HairStyleNames.Length); }
        /// <summary>
        /// These wrap a stored style index onto the current name list, so a saved value past the
        /// end still maps to a real entry.
        /// </summary>
        public static int ShownEye(int i) { return Mod(i, EyeStyleNames.Length); }
        public static int ShownMouth(int i) { return Mod(i, MouthStyleNames.Length); }
        // 13 (Pederneira) foi aposentado e não monta nada: mostra "sem acessório"
        public static int ShownAcc(int i) { int a = Mod(i, AccessoryNames.Length); return a == 13 ? 0 : a; }
        /// <summary>
        /// A forced outfit (0 or more) overrides the chosen style and is returned without wrapping.
        /// </summary>
        public static int StyleOf(CharacterLook l) { return l.forcedOutfit >= 0 ? l.forcedOutfit : Mod(l.outfitStyle, OutfitStyleNames.Length); }

        // ---- raça e gênero das peças ----
        public static bool IsElfHair(int h) { h = Mod(h, HairStyleNames.Length); return h >= 59 && h <= 64; }
        public static bool IsPrimHair(int h) { h = Mod(h, HairStyleNames.Length); return h >= 65 && h <= 70; }
        public static bool IsElfOutfit(int o) { o = Mod(o, OutfitStyleNames.Length); return o >= 27 && o <= 30; }
        /// <summary>
        /// Private, unlike the hair and outfit checks; other code reaches it through ItemRace.
        /// </summary>
        static bool IsElfAcc(int a) { a = Mod(a, AccessoryNames.Length); return a >= 33 && a <= 35; }
        /// <summary>Acessórios das conquistas do Survivors (Shardbash).</summary>
        public static bool IsSurvAcc(int a) { return a >= 36 && a <= 39; }
        // 10 = Raiado (dava problema) e 38: fora do catálogo; saves antigos são trocados (FixRetired)
        public static bool IsRetiredHair(int h) { h = Mod(h, HairStyleNames.Length); return h == 10 || h == 38; }

        /// <summary>Raça da peça: 0 = de todas as raças, 1 = élfica, 2 = primordial.</summary>
        public static int ItemRace(CosmeticKind k, int i)
        {
            // Only hair, outfits and accessories carry a race; any other kind counts as open to
            // all races.
            switch (k)
            {
                case CosmeticKind.Hair: return IsElfHair(i) ? 1 : IsPrimHair(i) ? 2 : 0;
                case CosmeticKind.Outfit: return IsElfOutfit(i) ? 1 : 0;
                case CosmeticKind.Accessory: return IsElfAcc(i) ? 1 : 0;
            }
            return 0;
        }

        // -1 = qualquer gênero, 0 = só masculino, 1 = só feminino
        static int GenderOf(CosmeticKind k, int i)
        {
            // Hair gender also covers the Koerai style through Cosmetics.KoeraiHair. The elven and
            // primordial styles split between male and female, and unlisted indexes fit both
            // genders.
            switch (k)
            {
                case CosmeticKind.Hair:
                    i = Mod(i, HairStyleNames.Length);
                    if (i == Cosmetics.KoeraiHair || i == 61 || i == 63 || i == 69 || i == 70) return 1;
                    if (i == 62 || i == 64 || i == 67 || i == 68) return 0;
                    return -1;
                case CosmeticKind.Outfit:
                    i = Mod(i, OutfitStyleNames.Length);
                    if ((i >= 16 && i <= 18) || i == Cosmetics.BeachMale) return 0;
                    if ((i >= 19 && i <= 21) || i == Cosmetics.KoeraiOutfit || i == Cosmetics.BeachFemale || i == 29) return 1;
                    return -1;
                case CosmeticKind.Accessory:
                    return Mod(i, AccessoryNames.Length) == 35 ? 1 : -1;
            }
            return -1;
        }

        // genderRace < 0 = sem filtro (qualquer visual)
        static bool Allowed(CosmeticKind k, int i, int genderRace)
        {
            // genderRace keeps the gender in the low bit and the race above it: gender + 2 × race.
            // Example: a primordial woman is 1 + 2×2 = 5; elven hair 61 has race 1, which differs
            // from 5 / 2 = 2, so it is refused before its gender is checked.
            if (genderRace < 0) return true;
            int r = ItemRace(k, i);
            if (r != 0 && r != genderRace / 2) return false;
            int g = GenderOf(k, i);
            // A piece passes the gender test when it fits either gender (-1) or matches genderRace
            // % 2.
            return g < 0 || g == genderRace % 2;
        }

        public static bool HairAllowed(int i, int genderRace) { return Allowed(CosmeticKind.Hair, i, genderRace); }
        public static bool OutfitAllowed(int i, int genderRace) { return Allowed(CosmeticKind.Outfit, i, genderRace); }
        public static bool AccessoryAllowed(int i, int genderRace) { return Allowed(CosmeticKind.Accessory, i, genderRace); }

        // barba: só no visual masculino, e os elfos não têm
        public static bool HasBeardOption(int genderRace) { return genderRace < 0 || (genderRace % 2 == 0 && genderRace / 2 != 1); }
        /// <summary>
        /// Beard 0 (none) is allowed for every look. Other beards need a male look that is not
        /// elven, and 10..12 also need race 2 or no filter.
        /// </summary>
        public static bool BeardAllowed(int b, int genderRace)
        {
            b = Mod(b, BeardNames.Length);
            if (b == 0) return true;
            if (!HasBeardOption(genderRace)) return false;
            // 10..12 são as barbas primordiais
            return b < 10 || genderRace < 0 || genderRace / 2 == 2;
        }
        /// <summary>Próxima barba permitida a partir de cur, na direção dir (dá a volta na lista).</summary>
        public static int StepBeard(int cur, int dir, int genderRace)
        {
            // Walks at most one full turn. Beard 0 is always allowed and the turn passes every
            // index, so the loop returns before the final line. Example: cur 9, dir +1, human male
            // (genderRace 0): 10, 11 and 12 are refused, and the walk wraps to 0.
            int n = BeardNames.Length, b = Mod(cur, n);
            for (int s = 0; s < n; s++)
            {
                b = Mod(b + (dir < 0 ? -1 : 1), n);
                if (BeardAllowed(b, genderRace)) return b;
            }
            return 0;
        }

        public static string RaceName(int race, int gender)
        {
            bool f = Mod(gender, 2) == 1;
            // Primordial has one name for both genders.
            switch (Mod(race, 3))
            {
                case 1: return f ? "Elfa" : "Elfo";
                case 2: return "Primordial";
                default: return f ? "Humana" : "Humano";
            }
        }

        /// <summary>
        /// The elven and primordial defaults come from the race's own range and match the gender
        /// limits in GenderOf (61/64, 69/67).
        /// </summary>
        static int DefaultHair(CharacterLook l)
        {
            switch (Mod(l.race, 3))
            {
                case 1: return l.Female ? 61 : 64;
                case 2: return l.Female ? 69 : 67;
                default: return l.Female ? 3 : 0;
            }
        }

        /// <summary>Troca o cabelo por um que cabe no gênero e na raça do visual.</summary>
        public static void FixHair(CharacterLook l)
        {
            if (l == null) return;
            // Unlike FixRetired, this also checks race and gender fit and does not report whether
            // anything changed.
            if (!HairAllowed(l.hairStyle, l.GenderRace) || IsRetiredHair(l.hairStyle)) l.hairStyle = DefaultHair(l);
        }

        /// <summary>Tira do visual as peças aposentadas. true = mudou algo (vale salvar).</summary>
        public static bool FixRetired(CharacterLook l)
        {
            if (l == null) return false;
            bool changed = false;
            if (IsRetiredHair(l.hairStyle)) { l.hairStyle = DefaultHair(l); changed = true; }
            // Accessory 13 is compared after wrapping, so any stored value that wraps to 13 is
            // cleared too.
            if (Mod(l.accessory, AccessoryNames.Length) == 13) { l.accessory = 0; changed = true; }
            return changed;
        }

        /// <summary>Visual sorteado só entre as peças grátis (botão "aleatório", bots do Salão).</summary>
        public static CharacterLook Random()
        {
            // Race stays at 0, so every look made here is human; the hair, eye, mouth, outfit and
            // accessory draws stay within the first few entries of each list.
            var l = new CharacterLook();
            l.gender = UnityEngine.Random.Range(0, 2);
            l.hairStyle = UnityEngine.Random.Range(0, 6);
            l.hairColor = UnityEngine.Random.Range(0, HairColors.Length);
            l.skin = UnityEngine.Random.Range(0, SkinColors.Length);
            l.eyeStyle = UnityEngine.Random.Range(0, 4);
            l.eyeColor = UnityEngine.Random.Range(0, EyeColors.Length);
            l.mouthStyle = UnityEngine.Random.Range(0, 5);
            // Makeup 2 becomes 0 instead of being redrawn, so none (0) gets two of the six
            // outcomes.
            if (l.Female) { l.makeup = UnityEngine.Random.Range(0, MakeupNames.Length); if (l.makeup == 2) l.makeup = 0; }
            l.outfitStyle = UnityEngine.Random.Range(0, 4);
            l.outfit = UnityEngine.Random.Range(0, OutfitColors.Length);
            l.accent = UnityEngine.Random.Range(0, AccentColors.Length);
            l.accessory = UnityEngine.Random.Range(0, 6);
            return l;
        }

        /// <summary>Visual sorteado entre todas as peças (NPCs e bots); a mesma semente dá o mesmo visual em todo lugar.</summary>
        public static CharacterLook RandomAny(System.Random r)
        {
            // Every value is drawn from r in a fixed order, so the same seed gives the same look;
            // adding or reordering a draw changes the look of every seeded NPC and bot.
            var l = new CharacterLook();
            l.gender = r.Next(2);
            // genderRace is taken once, after the gender and before any filtered pick; race stays
            // 0 (human).
            int gr = l.GenderRace;
            l.hairStyle = PickAllowed(r, CosmeticKind.Hair, HairStyleNames.Length, gr);
            l.hairColor = r.Next(HairColors.Length);
            l.skin = r.Next(SkinColors.Length);
            l.eyeStyle = r.Next(EyeStyleNames.Length);
            // Eye style 12 maps to 0 instead of being redrawn, so the number of draws stays the
            // same.
            if (l.eyeStyle == 12) l.eyeStyle = 0;
            l.eyeColor = r.Next(EyeColors.Length);
            l.mouthStyle = r.Next(MouthStyleNames.Length - 1);
            if (l.Female) { l.makeup = r.Next(MakeupNames.Length); if (l.makeup == 2) l.makeup = 0; }
            l.outfitStyle = PickAllowed(r, CosmeticKind.Outfit, OutfitStyleNames.Length, gr);
            l.outfit = r.Next(OutfitColors.Length);
            l.accent = r.Next(AccentColors.Length);
            // One look in three gets an accessory; the rest keep 0.
            l.accessory = r.Next(3) == 0 ? PickAllowed(r, CosmeticKind.Accessory, AccessoryNames.Length, gr) : 0;
            // Only male looks can get a beard, one time in three, and only beards 1..9, never the
            // primordial ones.
            if (!l.Female && r.Next(3) == 0) l.beard = 1 + r.Next(9);
            // Height and build land in -1..1 and never reach the extremes.
            l.bodyHeight = r.Next(3) - 1;
            l.bodyBuild = r.Next(3) - 1;
            return l;
        }

        // sorteia um índice de peça comum (raça 0) que cabe no gênero; fora as aposentadas e as de NPC
        static int PickAllowed(System.Random r, CosmeticKind k, int n, int gr)
        {
            // Makes up to 32 draws. A draw is skipped when it belongs to a race, fails the gender
            // filter or is one of the excluded indexes. If all 32 draws fail, index 0 is returned.
            for (int tries = 0; tries < 32; tries++)
            {
                int i = r.Next(n);
                if (ItemRace(k, i) != 0 || !Allowed(k, i, gr)) continue;
                if (k == CosmeticKind.Hair && (IsRetiredHair(i) || i == 52)) continue;
                if (k == CosmeticKind.Outfit && i == Jobs.MageStaff) continue;
                if (k == CosmeticKind.Accessory && i == 13) continue;
                return i;
            }
            return 0;
        }
    }
}
