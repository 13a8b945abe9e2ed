using System;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    // Catálogo de cosméticos + desbloqueio. Cada entrada tem um preço e uma regra
    // "earned": se o jogador já tem os pré-requisitos, o item se desbloqueia
    // sozinho (conquista de uma vez).
    public enum CosmeticKind { Hair, Outfit, Eyes, Accessory, Mouth, Makeup }

    public class CosmeticEntry
    {
        public CosmeticKind kind;
        public int index;
        public int price;                        // 0 = conquista (sem preço)
        public string requirement;               // texto mostrado no detalhe
        public Func<bool> earned;                // null = nunca é "conquistável"
    }

    public static class Cosmetics
    {
        private static readonly int[] FreeCount = { 6, 4, 4, 6, 999, 999 }; // 999 = todos os de boca/maquiagem grátis

        public static System.Action<CosmeticKind, int> OnUnlocked; // notifica o servidor (não é chamado pros grátis)

        static List<CosmeticEntry> all;

        public static List<CosmeticEntry> All
        {
            get
            {
                // The list is built once on first access and then cached, so requirement lambdas
                // read Profile.Current and WorldSave.Current each time they are called, not when
                // the list is built.
                if (all != null) return all;
                all = new List<CosmeticEntry>();

                // ---- CABELOS ----
                Add(CosmeticKind.Hair,  6, 120);   // último da Cruz (base) → Cruz
                Add(CosmeticKind.Hair,  7, 120);   // diadema → Cruz
                Add(CosmeticKind.Hair,  8, 180);   // gancho da Espada
                Add(CosmeticKind.Hair,  9, 150);   // espadas cruzadas → Cruz
                Earn(CosmeticKind.Hair, 10, "Chegue ao nível 15 no Mundo",
                     () => WorldSave.Current.level >= 15);       // Raiado (efeito estático)
                Add(CosmeticKind.Hair, 11, 220);   // Manto coberto → Espada
                Add(CosmeticKind.Hair, 12, 100);   // Moicano suave → Espada
                Add(CosmeticKind.Hair, 13, 160);   // Mégua (dragão do mundo) → Espada
                Earn(CosmeticKind.Hair, 14, "Grátis",
                     () => true);                            // raio caído (descontinuado)
                Add(CosmeticKind.Hair, 15, 120);   // Rabo de cavalo baixo
                Earn(CosmeticKind.Hair, 16, "Grátis",
                     () => true);                            // Capa-cabuz (descontinuado)
                Earn(CosmeticKind.Hair, 17, "Chegue ao nível 5 no Mundo",
                     () => WorldSave.Current.level >= 5);         // Mohawk (descontinuado)
                Add(CosmeticKind.Hair, 18, 140);   // Risca (descontinuado)
                Earn(CosmeticKind.Hair, 19, "Grátis",
                     () => true);                            // Olhar sombrio (descontinuado)
                Add(CosmeticKind.Hair, 20, 140);   // Roxo gelo (descontinuado)
                Add(CosmeticKind.Hair, 21, 120);   // Contas delicadas
                Add(CosmeticKind.Hair, 22, 160);   // Coroa de raizes
                Earn(CosmeticKind.Hair, 23, "Grátis",
                     () => true);                            // Bando de Kumo (passe → agora grátis)
                Earn(CosmeticKind.Hair, 24, "Chegue ao nível 25 no Mundo",
                     () => WorldSave.Current.level >= 25);   // Cachecol
                Add(CosmeticKind.Hair, 25, 150);   // Geada
                Add(CosmeticKind.Hair, 26, 180);   // Anel celeste
                Add(CosmeticKind.Hair, 27, 160);   // Tiara floral
                Add(CosmeticKind.Hair, 28, 140);
                Earn(CosmeticKind.Hair, 29, "Grátis",
                     () => true);                            // Diadema da Pá (passe → agora grátis)
                Add(CosmeticKind.Hair, 30, 180);   // Cabelo de raios da Mangual
                Add(CosmeticKind.Hair, 31, 200);   // Linhas de fissura do Gladio
                Add(CosmeticKind.Hair, 32, 160);   // Rabo de trovão
                Earn(CosmeticKind.Hair, 33, "Derrote um chefe de região",
                     () => WorldSave.Current.giantKills >= 1); // Casco (chefe gigante)
                Add(CosmeticKind.Hair, 34, 220);   // Olho sagrado + véu (preço cheio)
                Earn(CosmeticKind.Hair, 35, "Grátis",
                     () => true);                            // Tufo elétrico (passe → agora grátis)
                for (int h = 36; h <= 57; h++)              // 38-57 vêm do passe de temporada
                    if (!CharacterLook.IsRetiredHair(h))
                        Earn(CosmeticKind.Hair, h, "Grátis", () => true); // distribuído de graça

                // ---- ROUPAS ----
                for (int o = 16; o <= 21; o++)             // máscaras do passe (gratuitas)
                    Earn(CosmeticKind.Outfit, o, "Grátis", () => true);
                // Sexo matriarcal (formal → exclusivas de mulher)
                for (int h = 0; h < 6; h++)
                    Earn(CosmeticKind.Hair, 59 + h, "Grátis", () => true);
                for (int o = 0; o < 4; o++)
                    Earn(CosmeticKind.Outfit, 27 + o, "Grátis", () => true);
                for (int a = 0; a < 3; a++)
                    Earn(CosmeticKind.Accessory, 33 + a, "Grátis", () => true);
                for (int i = 0; i < 6; i++)
                    Earn(CosmeticKind.Hair, 65 + i, "Grátis", () => true);

                // ---- OLHOS ----
                Add(CosmeticKind.Eyes, 4, 140);
                Add(CosmeticKind.Eyes, 5, 90);
                Add(CosmeticKind.Eyes, 6, 140);
                Earn(CosmeticKind.Eyes, 7, "Vença 10 partidas na Arena",
                     () => Profile.Current.wins >= 10);        // íris brilhantes beirando laranja
                Add(CosmeticKind.Eyes, 8, 260); // Olho sagrado Shugenja (preço cheio)
                Add(CosmeticKind.Eyes, 9, 90);     // Olhos vivos → Cruz (preço baixo)
                for (int e = 10; e <= 14; e++)              // estrela oito pontas (12) fica escondida
                    if (e != 12) Earn(CosmeticKind.Eyes, e, "Grátis", () => true);

                // ---- ROUPAS DA LOJA ----
                Add(CosmeticKind.Outfit, 4, 200);
                Add(CosmeticKind.Outfit, 5, 260);
                Add(CosmeticKind.Outfit, 6, 180);
                Earn(CosmeticKind.Outfit, 7, "Derrote 4 Cavaleiros do Trovão (missão)",
                     () => WorldSave.Current.quest >= 8);
                Add(CosmeticKind.Outfit, 8, 320);
                Earn(CosmeticKind.Outfit, 9, "Derrote Raijorn, o Dragão do Trovão",
                     () => WorldSave.Current.bossKills >= 1);
                Add(CosmeticKind.Outfit, 10, 220);
                Add(CosmeticKind.Outfit, 11, 300);
                Add(CosmeticKind.Outfit, 12, 340);
                Add(CosmeticKind.Outfit, 13, 280);
                Add(CosmeticKind.Outfit, 14, 200);
                Add(CosmeticKind.Outfit, 15, 300);

                // ---- ACESSÓRIOS ----
                Add(CosmeticKind.Accessory, 6, 90);    // tampão de ouvido → Cruz (preço baixo)
                Earn(CosmeticKind.Accessory, 7, "Chegue ao nível 20 no Mundo",
                     () => WorldSave.Current.level >= 20);      // trevo celta de pelo → Espada
                Add(CosmeticKind.Accessory, 8, 120);   // Toco de charuto → Espada
                Add(CosmeticKind.Accessory, 9, 150);   // Chifres de corso → Cruz
                Add(CosmeticKind.Accessory,10, 110);   // Costelha -- Cruz
                Add(CosmeticKind.Accessory,11, 130);   // Cavanhaque Yakuza — Espada
                Add(CosmeticKind.Accessory,12, 160);   // Estacas da Orkuta — Espada
                // índice 13 = Pederneira, DESCONTINUADO (trocado pelo Cristal do Sopro da Tempestade)
                Add(CosmeticKind.Accessory,14, 90);    // Óculos de leitura — Cruz
                Add(CosmeticKind.Accessory,15, 240); // Catana de Saria — Espada (2ª mão)
                Add(CosmeticKind.Accessory,16, 130);   // Cigarro — Espada
                Add(CosmeticKind.Accessory,17, 180);   // Cigarrilha — Espada
                Earn(CosmeticKind.Accessory,18, "Derrote Raijorn, o Dragão do Trovão",
                     () => WorldSave.Current.bossKills >= 1); // Rabo de Raijorn — Espada
                Add(CosmeticKind.Accessory,19, 110);   // Brasa celta — Espada
                // Troféu ganho pelo DROP quando o jogador derrota cada boss (o drop dá
                // a peça direto — não entra na loja até o jogador derrotar o boss do
                // set). Aqui ficam registradas para o Profile.Unlock funcionar e o
                // Codex mostrar onde o item ficou.
                foreach (int h in BossHats)
                    Drop(CosmeticKind.Accessory, h);
                Add(CosmeticKind.Accessory, 25, 380); // Coração da Erupção — Espada
                // chapéus da Loja de Chapéu
                Add(CosmeticKind.Accessory, 26, 150);
                Add(CosmeticKind.Accessory, 27, 300);
                Add(CosmeticKind.Accessory, 28, 180);
                Add(CosmeticKind.Accessory, 29, 450);
                Add(CosmeticKind.Accessory, 30, 420);
                Add(CosmeticKind.Accessory, 31, 220);
                Add(CosmeticKind.Accessory, 32, 600);
                // conquistas do Shardbash: os 4 primeiros viram acessórios cosméticos
                for (int s = 0; s < 4; s++)
                {
                    int acc = 36 + s;
                    // ach is captured by the lambda. A null achievement leaves the item locked for
                    // good while its label still shows.
                    var ach = SurvAch.ForAccessory(acc);
                    Earn(CosmeticKind.Accessory, acc,
                         ach != null ? "Conquista do Shardbash: " + ach.name : "Conquista do Shardbash",
                         () => ach != null && SurvAch.Has(ach.id));
                }

                // ---- PERSONAGENS EXCLUSIVAS (drops raros de monstros) ----
                all.Add(new CosmeticEntry { kind = CosmeticKind.Hair,   index = KoeraiHair,   requirement = KoeraiDrop });
                all.Add(new CosmeticEntry { kind = CosmeticKind.Outfit, index = KoeraiOutfit, requirement = KoeraiDrop });

                // ---- SET PALADINO (coleção do GM) ----
                Earn(CosmeticKind.Outfit, PaladinOutfit, "Coleção do GM",
                     () => WorldNet.IsGM);
                // ---- SET DE PRAIA (drop raríssimo) ----
                all.Add(new CosmeticEntry { kind = CosmeticKind.Outfit, index = BeachMale,   requirement = BeachDrop });
                all.Add(new CosmeticEntry { kind = CosmeticKind.Outfit, index = BeachFemale, requirement = BeachDrop });

                return all;
            }
        }

        static void Add(CosmeticKind k, int i, int price)
        { all.Add(new CosmeticEntry { kind = k, index = i, price = price }); }

        static void Earn(CosmeticKind k, int i, string req, Func<bool> f)
        { all.Add(new CosmeticEntry { kind = k, index = i, requirement = req, earned = f }); }

        // recompensa de um chefe gigante (campanha): a peça não está à venda
        static void Drop(CosmeticKind k, int i)
        { all.Add(new CosmeticEntry { kind = k, index = i, requirement = BossDrop }); }

        // chapéus de qualquer chefe: caem no boss específico (BossHats × 5 bosses)
        public static readonly int[] BossHats = { 20, 21, 22, 23, 24 };
        // chapéus da Loja de Chapéu
        public static readonly int[] ShopHats = { 25, 26, 27, 28, 29, 30, 31, 32 };

        // ============================ DROP RARO — PERSONAGENS ============================
        public const string KoeraiDrop = "Drop raro de monstros (personagem feminina)";
        public const string BeachDrop = "Drop raro de monstros (coleção de praia)";
        public const string BossDrop = "Drop de chefe";   // recompensa de vencer um chefe de região
        public const int KoeraiHair = 58;       // da Hair da Koerai
        public const int KoeraiOutfit = 22;     // da Outfit da Koerai
        public const int PaladinOutfit = 23;    // SET PALADINO completo
        public const int BeachMale = 24;        // corpo do SET DE PRAIA
        public const int BeachFemale = 25;      // top do SET DE PRAIA

        public static bool IsBossDrop(CosmeticEntry e) { return e != null && e.requirement == BossDrop; }

        /// <summary>
        /// Profile.unlocks stores keys in the form "Hair:12". Renaming an enum member makes
        /// existing saved keys stop matching.
        /// </summary>
        public static string Key(CosmeticKind k, int i) { return k + ":" + i; }

        public static CosmeticEntry Find(CosmeticKind k, int i)
        {
            // Linear search that returns the first match; a kind and index registered twice
            // resolve to the earlier entry.
            foreach (var e in All) if (e.kind == k && e.index == i) return e;
            return null;
        }

        static bool Fits(CosmeticKind k, int i, int gender)
        {
            if (Hidden(k, i)) return false;                           // peça descontinuada
            // Makeup is allowed for every gender when gender is negative, and only when gender mod
            // 2 is 1 otherwise.
            if (k == CosmeticKind.Makeup) return gender < 0 || CharacterLook.Mod(gender, 2) == 1;
            switch (k)
            {
                case CosmeticKind.Accessory: return CharacterLook.AccessoryAllowed(i, gender);
                case CosmeticKind.Outfit: return CharacterLook.OutfitAllowed(i, gender);
                case CosmeticKind.Hair: return CharacterLook.HairAllowed(i, gender);
            }
            return true;
        }

        // peças escondidas do -/+ e do catálogo (preservadas pra não quebrar saves)
        public static bool Hidden(CosmeticKind k, int i)
        {
            // Hidden indices are compared after wrapping with Mod. If a name list shrinks, the
            // hidden positions checked here move with it.
            return (k == CosmeticKind.Eyes && CharacterLook.Mod(i, Count(k)) == 12)
                || (k == CosmeticKind.Mouth && CharacterLook.Mod(i, Count(k)) == 5)
                || (k == CosmeticKind.Makeup && CharacterLook.Mod(i, Count(k)) == 2)
                || (k == CosmeticKind.Accessory && CharacterLook.Mod(i, Count(k)) == 13)
                || (k == CosmeticKind.Hair && CharacterLook.IsRetiredHair(i));                                   // removidos do catálogo
        }

        // próximo índice desbloqueado e que cai em quem está escolhendo o gênero (gender -1 = todos)
        public static int Step(CosmeticKind k, int cur, int dir, int gender = -1)
        {
            int n = Count(k);
            int i = cur;
            for (int s = 0; s < n; s++)
            {
                // Mod wraps in both directions, so dir = -1 from index 0 moves to n-1. Each index
                // is visited at most once per call.
                i = CharacterLook.Mod(i + dir, n);
                if (IsUnlocked(k, i) && Fits(k, i, gender)) return i;
            }
            // If no other index is unlocked and fits, the current index is kept, even when the
            // current one is itself locked or hidden.
            return cur;
        }

        // índice sorteado entre os desbloqueados (nunca sorteia item trancado)
        public static int RandomUnlocked(CosmeticKind k, int gender = -1)
        {
            var pool = new List<int>();
            for (int i = 0; i < Count(k); i++) if (IsUnlocked(k, i) && Fits(k, i, gender)) pool.Add(i);
            // An empty pool gives 0. Index 0 is always unlocked because every FreeCount value is
            // above zero.
            return pool.Count == 0 ? 0 : pool[UnityEngine.Random.Range(0, pool.Count)];
        }

        public static int UnlockedCount(CosmeticKind k, int gender)
        {
            int n = 0;
            for (int i = 0; i < Count(k); i++) if (IsUnlocked(k, i) && Fits(k, i, gender)) n++;
            return n;
        }

        public static int CountFor(CosmeticKind k, int gender)
        {
            int n = 0;
            for (int i = 0; i < Count(k); i++) if (Fits(k, i, gender)) n++;
            return n;
        }

        public static bool IsUnlocked(CosmeticKind k, int i)
        {
            // Indices below FreeCount for their kind are always unlocked without touching the
            // profile; for Mouth and Makeup the 999 limit makes every index free.
            if (i < FreeCount[(int)k]) return true;
            // a conta do GM destranca TUDO (atalho — dev e GM movimentam e testam MUITO o jogo)
            if (WorldNet.IsGM) return true;
            var pr = Profile.Current;
            if (pr.unlocks != null && pr.unlocks.Contains(Key(k, i))) return true;
            var e = Find(k, i);
            if (e != null && e.earned != null)
            {
                bool ok;
                // A requirement that throws, for example because its save is not loaded yet,
                // counts as not earned instead of breaking the caller.
                try { ok = e.earned(); } catch { ok = false; }
                // A satisfied requirement is saved for good on first check, so the item stays
                // unlocked even if the condition later stops holding.
                if (ok) { Unlock(k, i); return true; }
            }
            return false;
        }

        public static void Unlock(CosmeticKind k, int i)
        {
            var pr = Profile.Current;
            if (pr.unlocks == null) pr.unlocks = new List<string>();
            string key = Key(k, i);
            // Duplicate unlocks return early, so Save and the server callback run at most once per
            // key.
            if (!pr.unlocks.Contains(key))
            {
                pr.unlocks.Add(key);
                Profile.Save();
                // Itens GRÁTIS (requirement == "Grátis") do catálogo só marcam local, não
                // avisam o servidor.
                var skipServer = Find(k, i);
                // Only entries whose requirement is exactly "Grátis" skip the server callback;
                // unknown indices, paid items and other earned items all raise OnUnlocked.
                if (skipServer == null || skipServer.requirement != "Grátis")
                {
                    // A throwing subscriber is logged and swallowed, because the key has already
                    // been added and saved by this point.
                    try { OnUnlocked?.Invoke(k, i); } catch (System.Exception ex) { Debug.LogException(ex); }
                }
            }
        }

        // destranca TUDO o que é destrancável (inclusive conquistas/passe)
        public static int UnlockAll()
        {
            var pr = Profile.Current;
            if (pr.unlocks == null) pr.unlocks = new List<string>();
            int n = 0;
            foreach (CosmeticKind k in System.Enum.GetValues(typeof(CosmeticKind)))
                for (int i = 0; i < Count(k); i++)
                {
                    // Hidden indices are skipped, so Profile.Load never has to remove keys this
                    // method wrote for retired pieces.
                    if (Hidden(k, i)) continue;          // entradas descontinuadas não viram destrancáveis
                    string key = Key(k, i);
                    // Returns only how many keys were new; keys already present are not counted.
                    if (!pr.unlocks.Contains(key)) { pr.unlocks.Add(key); n++; }
                }
            Profile.Save();
            return n;
        }

        public static int Count(CosmeticKind k)
        {
            switch (k)
            {
                case CosmeticKind.Hair: return CharacterLook.HairStyleNames.Length;
                case CosmeticKind.Eyes: return CharacterLook.EyeStyleNames.Length;
                case CosmeticKind.Outfit: return CharacterLook.OutfitStyleNames.Length;
                case CosmeticKind.Mouth: return CharacterLook.MouthStyleNames.Length;
                case CosmeticKind.Makeup: return CharacterLook.MakeupNames.Length;
                default: return CharacterLook.AccessoryNames.Length;
            }
        }

        public static string Name(CosmeticKind k, int i)
        {
            switch (k)
            {
                case CosmeticKind.Hair: return CharacterLook.HairStyleNames[CharacterLook.Mod(i, Count(k))];
                case CosmeticKind.Eyes: return CharacterLook.EyeStyleNames[CharacterLook.Mod(i, Count(k))];
                case CosmeticKind.Outfit: return CharacterLook.OutfitStyleNames[CharacterLook.Mod(i, Count(k))];
                case CosmeticKind.Mouth: return CharacterLook.MouthStyleNames[CharacterLook.Mod(i, Count(k))];
                case CosmeticKind.Makeup: return CharacterLook.MakeupNames[CharacterLook.Mod(i, Count(k))];
                default: return CharacterLook.AccessoryNames[CharacterLook.Mod(i, Count(k))];
            }
        }

        public static string KindName(CosmeticKind k)
        {
            switch (k)
            {
                case CosmeticKind.Hair: return "Cabelo";
                case CosmeticKind.Eyes: return "Olhos";
                case CosmeticKind.Outfit: return "Roupa";
                case CosmeticKind.Mouth: return "Boca";
                case CosmeticKind.Makeup: return "Maquiagem";
                default: return "Acessório";
            }
        }

        public static int UnlockedCount(CosmeticKind k)
        {
            int n = 0;
            // Unlike the gender overload, this counts every non-hidden unlocked index whatever
            // gender it fits.
            for (int i = 0; i < Count(k); i++) if (!Hidden(k, i) && IsUnlocked(k, i)) n++;
            return n;
        }
    }
}
