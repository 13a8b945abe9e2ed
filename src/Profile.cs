using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    [System.Serializable]
    public class Profile
    {
        public static Profile Current
        {
            get
            {
                if (current == null) Load();
                return current;
            }
        }
        private const string Key = "Drazzyg.Profile.v1", OldKey = "ArenaTrovao.Profile.v1";
        private static Profile current;

        public string playerName = "Jogador";
        public int level = 1;
        public int xp;
        public int wins;
        public int losses;
        public int favoriteWeapon;
        public int[] masteryXp = new int[42];   // um por arma
        public CharacterLook look = new CharacterLook
            { hairStyle = 0, hairColor = 0, skin = 1, eyeColor = 0, outfit = 0, accent = 0, accessory = 2 };
        public List<string> unlocks = new List<string>();

        public static void Load()
        {
            try
            {
                // Chave por conta; uma conta criada DEPOIS da migração que ainda não salvou
                // nada reivindica o save antigo (contas antigas não são tocadas).
                string json = PlayerPrefs.GetString(Key + Account.Suffix, "");
                // Logged-in accounts with no per-account save try the unsuffixed key first and
                // then the older key, and only when ClaimLegacy agrees.
                if (string.IsNullOrEmpty(json) && Account.LoggedIn && Account.ClaimLegacy())
                    json = PlayerPrefs.GetString(Key, "");
                if (string.IsNullOrEmpty(json) && (!Account.LoggedIn || Account.ClaimLegacy()))
                    json = PlayerPrefs.GetString(OldKey, ""); // save do nome antigo
                // A JSON error falls to the catch and replaces the profile with defaults. The next
                // Save then overwrites the stored JSON.
                current = string.IsNullOrEmpty(json) ? new Profile() : JsonUtility.FromJson<Profile>(json);
            }
            catch { current = new Profile(); }

            // Older saves with a shorter or missing mastery array are widened to 42 entries with
            // their values kept, so MasteryLevel(weapon) stays inside the array.
            if (current.masteryXp == null || current.masteryXp.Length < 42)
            {
                var larger = new int[42];
                if (current.masteryXp != null)
                    System.Array.Copy(current.masteryXp, larger, current.masteryXp.Length);
                current.masteryXp = larger;
            }
            if (current.look == null) current.look = new CharacterLook();
            if (current.unlocks == null) current.unlocks = new List<string>();
            CharacterLook.FixRetired(current.look);
            // remove desbloqueios de peças aposentadas (ficam removidas do catálogo);
            // 10 = Raiado, retirado a pedido (estava bugando)
            current.unlocks.Remove(Cosmetics.Key(CosmeticKind.Accessory, 13));
            current.unlocks.Remove(Cosmetics.Key(CosmeticKind.Hair, 38));
            current.unlocks.Remove(Cosmetics.Key(CosmeticKind.Hair, 10));
        }

        public static void Save()
        {
            // chave por conta: saves de contas diferentes não se misturam
            PlayerPrefs.SetString(Key + Account.Suffix, JsonUtility.ToJson(Current));
            PlayerPrefs.Save();
            WorldNet.MarkDirty();           // o dinheiro/nível/missão vai pro servidor junto
        }

        // Backup/transferência em arquivo: troca o JSON do save e recarrega (disco → memória)
        public static void ImportJson(string json)
        {
            // A string that does not parse as a profile is ignored and the current save stays.
            try { if (JsonUtility.FromJson<Profile>(json) == null) return; }
            catch { return; }
            PlayerPrefs.SetString(Key + Account.Suffix, json);
            PlayerPrefs.Save();
            current = null;                 // o próximo acesso relê o que acabou de entrar
        }

        public static string ExportJson() { return JsonUtility.ToJson(Current); }

        // descarta o perfil em memória; o próximo acesso a Current recarrega do save
        public static void Unload() { current = null; }

        // XP para passar de um nível de jogador
        public static int XpForLevel(int lvl) { return 100 + (lvl - 1) * 60; }

        // ---- mestria por arma ----
        public static int MasteryLevelFromXp(int xp)
        {
            int l = 1;
            // Each mastery level costs 100 more than the one before: 150, 250, 350. So 400 xp
            // gives level 3 with 0 left over.
            while (xp >= MasteryXpForLevel(l)) { xp -= MasteryXpForLevel(l); l++; }
            return l;
        }
        public static int MasteryXpForLevel(int lvl) { return 150 + (lvl - 1) * 100; }

        public int MasteryLevel(int weapon) { return MasteryLevelFromXp(masteryXp[weapon]); }

        public float MasteryProgress(int weapon)
        {
            int xp = masteryXp[weapon], l = 1;
            while (xp >= MasteryXpForLevel(l)) { xp -= MasteryXpForLevel(l); l++; }
            // Gives the fraction of the current mastery level already filled, from 0 up to just
            // under 1. Example: 450 xp is level 3 with 50 of 350, about 0.14.
            return (float)xp / MasteryXpForLevel(l);
        }

        public bool HasAura(int weapon) { return MasteryLevel(weapon) >= 2; }
        public bool HasGoldenWeapon(int weapon) { return MasteryLevel(weapon) >= 4; }

        public MatchReward Award(bool won, float damage, int kills, int weapon)
        {
            var r = new MatchReward { won = won, oldLevel = level, oldMastery = MasteryLevel(weapon) };
            // Example: a win with 150 damage and 2 kills gives 100 + 60 + 50 = 210 xp.
            int gain = (won ? 100 : 40) + Mathf.RoundToInt(damage * 0.4f) + kills * 25;
            r.xp = gain;
            if (won) wins++; else losses++;
            xp += gain;
            // A single large gain can cross several levels; any leftover xp stays toward the next
            // one. Level 1 needs 100, level 2 needs 160.
            while (xp >= XpForLevel(level)) { xp -= XpForLevel(level); level++; }
            // Mastery XP for the weapon rises by the same amount as player XP. The weapon index
            // must be from 0 to 41.
            masteryXp[weapon] += gain;
            r.newLevel = level;
            r.newMastery = MasteryLevel(weapon);
            Save();
            return r;
        }
    }
}
