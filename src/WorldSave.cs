/*
 * Stores one character's save: a JSON copy of every public field, kept in PlayerPrefs under a key
 * for the account and character slot. A static cached instance is loaded lazily through Current.
 * Load parses the stored text, then repairs it: it grows short arrays, replaces null lists, pads
 * parallel lists and runs one-time migrations, each gated by a version flag or marker field.
 * Writes are batched: Save only marks the data dirty, Tick writes after a six-second gap, and
 * Flush, SaveNow, slot switching, Unload and application quit write at once. Slot selection,
 * deletion, backup, import and export use the same keys and clear the cache so the next Current
 * reloads.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// JsonUtility serializes every public field of this class, so each field here is part of the
    /// stored format; Load re-checks array lengths and nulls after parsing instead of trusting
    /// these initializers.
    /// </summary>
    [System.Serializable]
    public class WorldSave
    {
        /// <summary>
        /// Starting values for a character created with new WorldSave(), as done by Reset and by
        /// Load when no save text exists.
        /// </summary>
        public int level = 1;
        public int gold = 30;
        public int potions = 3;
        /// <summary>
        /// Indexed by skill-tree node; Load grows a shorter stored array to SkillTree.Count and
        /// keeps the existing ranks, and PointsSpent and SpentInBranch sum this array.
        /// </summary>
        public int[] ranks = new int[SkillTree.Count];

        public int xp;
        public int weapon;
        public int quest;
        public int questProgress;
        public int questState;
        public int mainStep;
        public int mainProg;
        public int bramQ;
        public int bramState;
        public int bramProg;
        public int sqVer;
        public int craftQuestsDone;
        public int cjTools;
        public int cjSmith;
        public int cjRune;
        /// <summary>
        /// Flags and counters below are read and written by gameplay code; only those named in
        /// Load's migrations (worldShape, passivesV2-V4, returnPointV2, keySlotsV1, toolsVer,
        /// openVer, chosenStart) change when a save is loaded.
        /// </summary>
        public bool tutSmith;
        public bool tutRune;
        public bool mainWest;
        public int mainVer;
        public bool loreSeen;
        public int memorialRead;
        public bool memorialFlower;
        public int openStep;
        public bool openDone;
        public bool openPlayed;
        public int openVer;
        public bool treeMark;
        public bool markHidden;
        public bool caravanCompass;
        /// <summary>
        /// Load resets any value outside 0..1 to 0, and WhereText treats 1 as the second region.
        /// </summary>
        public int realm;
        public bool charCreated;
        public CharacterLook look;
        public int faction;
        public int honor;
        public int pvpKills;
        public bool pvpOn;
        public bool hasBoat;
        public bool hasGalleon;
        public bool hasCaravel;
        public int shipType;
        public bool seenDiveTip;
        public bool seenTreeGuide;
        public int galSkin;
        public int galSkinsOwned;
        public int galHullStyle;
        public int galSailStyle;
        public bool galGuildSails;
        public float racialReadyAt;
        public float mementoReadyAt;
        public int dungeonClears;
        public int ruptureBest;
        public float ruptureBestTime;
        public int corruptClears;
        public int ruptureMythics;
        /// <summary>
        /// Load sets this when the character already holds items, and openVer's migration reads it;
        /// Load only re-seats the active weapon once this is true.
        /// </summary>
        public bool chosenStart;
        public float boatZ;
        public int bossKills;
        public int giantKills;
        public int colossi;
        public int colossusQuest;
        public int epicQuest;
        public int legendQuest;
        public int legendWeapons;
        public int towerAltar;
        public bool towerTop;
        public float lakeReadyAt;
        /// <summary>
        /// One-time migration markers: each false flag makes Load run its step once and then set
        /// the flag, so the step never repeats for the same save.
        /// </summary>
        public bool passivesV2;
        public bool passivesV3;
        public bool passivesV4;
        public bool returnPointV2;
        /// <summary>
        /// Last walked position; the worldShape migration clears hasLast unless the stored spot was
        /// in realm 1 or in the sky.
        /// </summary>
        public float lastX;
        public float lastY;
        public float lastZ;
        public bool lastSky;
        public bool hasLast;
        /// <summary>
        /// Stays null until other code fills it; once set, Load grows it to 168 entries and fills
        /// new ones with -1.
        /// </summary>
        public int[] keySlots;
        public bool keySlotsV1;
        public int job;
        public bool jobInit;
        /// <summary>
        /// Values below 1 trigger Load's shrine-range migration, which then stores 1.
        /// </summary>
        public int worldShape;
        public int jobQ;
        public int jobXp;
        public bool homeKit;
        public int animalFeed;
        public bool buildToolKit;
        public int nodeDay;
        public bool homeOpen;
        public int ascLevel;
        public int ascXp;
        public int ascPoints;
        public bool gliderOff;
        public bool glider;
        public bool swordArt;
        public int swordModel;
        public int swordColor;
        public int swordGlowLv;
        public int swordAuraLv;
        public bool flySword;
        public int flyMounts;
        /// <summary>
        /// Bit mask of ascended weapon types 0..31; ascWeaponsHi holds types 32..63, and both are
        /// read through AscBit and SetAscBit.
        /// </summary>
        public int ascWeapons;
        public int ascWeaponsHi;
        public long[] ascXpW;
        public int ascVer;
        public bool ascGuide;
        public int guildEmblem;
        public int petAcc;
        public int groundMounts;
        public bool cartLearned;
        public int cartStyle;
        public int merchSold;
        public int merchGold;
        public int pickaxe;
        public int pickaxeOwned;
        public int smithXp;
        public int runeXp;
        public int lumberXp;
        public int mineXp;
        public int axe;
        public int axeOwned;
        /// <summary>
        /// 0 marks a save from before the tool-tier change; Load converts it once and stores 1, and
        /// Reset creates new characters with 1 already set.
        /// </summary>
        public int toolsVer;
        public int kills;
        public float playTime;
        public int title;
        public int passSeason;
        public int passXp;
        public bool passPremium;
        public int passVer;
        public int nameStyle;
        public int idlePose;

        /// <summary>
        /// Upper clamp for lumberLevel and mineLevel in Load.
        /// </summary>
        public const int MaxLevel = 50;

        public int mainState = 1;
        // Quest history (local)
        public List<string> sqDone = new List<string>();
        /// <summary>
        /// sqActive and sqProg are matched by index; Load pads or trims sqProg to the same count as
        /// sqActive.
        /// </summary>
        public List<string> sqActive = new List<string>();
        public List<int> sqProg = new List<int>();
        public string sqTrack = "";
        public List<string> qHide = new List<string>();   // hidden quest-log entries
        public List<string> qOff = new List<string>();    // soft-locked (loot/deep/raid)
        // Self-paced crafting repeats
        public List<string> craftCdId = new List<string>();
        public List<long> craftCdAt = new List<long>();
        public List<string> cpDone = new List<string>();   // timed building projects finished
        /// <summary>
        /// cpCdId and cpCdAt are matched by index; Load pads cpCdAt with 0.
        /// </summary>
        public List<string> cpCdId = new List<string>();   // building cooldowns
        public List<long> cpCdAt = new List<long>();
        public List<string> chId = new List<string>();    // admin chains ("C5:CharacterName")
        /// <summary>
        /// chStep, chProg and chState are matched by index with chId; Load pads the first two with
        /// 0 and chState with 1.
        /// </summary>
        public List<int> chStep = new List<int>();
        public List<int> chProg = new List<int>();
        public List<int> chState = new List<int>();
        /// <summary>
        /// Load keeps at least 128 entries, copying any shorter stored array into a new one.
        /// </summary>
        public bool[] shrines = new bool[128];
        public string charName = "";
        public int[] mats = new int[Materials.Count];
        /// <summary>
        /// 42 is the number of weapon types used by every per-weapon array and loop in this class.
        /// </summary>
        public int[] weaponTier = new int[42];
        public string shipLook0 = "";  // per-model custom ship — the BOAT SHOP redesign
        public string shipLook1 = "";
        public string shipLook2 = "";
        public float sailHp = -1f;    // ship hulls — persistent damage; -1 = full
        public float galleonHp = -1f;
        public float caravelHp = -1f;
        public string galDecor = "";   // houses built on the galleon deck — "1,2/2,4|..."
        public int mementos = 3;
        public List<Item> items = new List<Item>();
        public int nextUid = 1;
        /// <summary>
        /// Holds item uids, not indices; 0 means an empty slot, since FindItem returns null for any
        /// uid of 0 or below.
        /// </summary>
        public int[] equip = new int[4];         // armor: 0 helm 1 chest 2 glove 3 boot
        /// <summary>
        /// Per weapon type, the uid of the owned item of that type; OwnsWeapon counts a type as
        /// owned only when this uid is found in items.
        /// </summary>
        public int[] weaponEquip = new int[42];
        public int[] weaponXp = new int[42];
        public bool showEquip = true;      // display gear?
        /// <summary>
        /// ShownGear also accepts a "w:" prefix here, which picks a wardrobe item by the id after
        /// the prefix.
        /// </summary>
        public string[] appear = new string[4]; // "" = mirror real gear · "-" = hidden · "<set>" = outfit
        public List<WardrobeSkin> wardrobe = new List<WardrobeSkin>();
        public List<string> wskin = new List<string>();          // Wardrobe skins — persist across logout
        /// <summary>
        /// Load raises stored values below 96 back to 96, and storageSize below 80 to 80.
        /// </summary>
        public int bagSize = 96;
        public List<Item> storage = new List<Item>();
        public int storageSize = 80;
        public List<int> minedVeins = new List<int>();
        public List<string> exploreMap = new List<string>();  // world explorer progress per skybox · "R:visited,total"
        public List<float> minedAt = new List<float>();
        public int ruptureMax = 1;        // deepest Rift saved so far
        public float boatX = 240f;        // persistent boat — reappears where you left it
        public float boatYaw = 90f;
        public List<int> chests = new List<int>();   // claimed world trunks this run
        /// <summary>
        /// The returnPointV2 migration resets this to -1 once.
        /// </summary>
        public int lastShrine = -1;                  // last shrine prayed at — where you wake (-1 = spawn)
        public List<int> passives = new List<int>();
        public int lastRealm = -1;
        public string lastPlace = "";
        public int charClass = -1;
        public int[] classLevel = new int[6];
        public int[] classXp = new int[6];
        public string[] classPassives = new string[6];
        /// <summary>
        /// Two entries per weapon type (42 × 2 = 84); LoadoutA and LoadoutB read indices w*2 and
        /// w*2+1.
        /// </summary>
        public int[] loadout = new int[84];
        /// <summary>
        /// -1 marks an empty slot; the passivesV3 migration clears all four back to -1.
        /// </summary>
        public int[] buffSlots = new[] { -1, -1, -1, -1 };
        /// <summary>
        /// The three-slot weapon belt; entries are weapon type indices, -1 is empty, and
        /// FixEquipped keeps them owned and without duplicates.
        /// </summary>
        public int[] equipped = new[] { -1, -1, -1 };
        public int jobE = 1;
        public int[] jobBar = new[] { 2, 3, -1, -1, -1, -1, -1, -1, -1 };
        public int jobLevel = 1;
        public int[] jobSkill = new int[112];
        public int[] attr = new int[6];
        public List<string> friends = new List<string>();
        public List<PlotData> plots = new List<PlotData>();
        public int[] houseProjects = new int[3];
        public int[] blocks = new int[128];
        public int[] seeds = new int[8];
        public int[] harvest = new int[16];
        public int[] buildBar = new int[9];
        public int[] buildItems = new int[64];
        public int[] toolWear = new int[64];
        public SurvivalSave surv = new SurvivalSave();
        public List<string> nodesUsed = new List<string>();
        public bool homeFriends = true;
        public bool homeFamily = true;
        public bool homeGuild = true;
        public string spouse = "";
        public int[] ascSpent = new int[6];
        public int[] ascRanks = new int[0];
        public int ascActive = -1;
        public string castleGuild = "";
        public List<string> family = new List<string>();
        public string guildName = "";
        public string guildTag = "";
        public int guildColA = 16765773;
        public int guildColB = 2962785;
        public string guildEmblemData = "";
        public GuildExtState guildExt = new GuildExtState();
        public List<int> pets = new List<int>();
        public int pet = -1;
        public string petName = "";
        public int mount = -1;
        public int[] mountCoat = new int[0];
        public int[] mountMane = new int[0];
        public List<int> emotes = new List<int>();
        public int[] emoteBar = new[] { 0, 1, 2, 3 };
        public int[] emoteWheel = new[] { 0, 1, 2, 3, -1, -1, -1, -1 };
        public bool cartOn = true;
        public List<Item> cart = new List<Item>();
        public int cartSize = 40;
        public List<int> cartPriceUid = new List<int>();
        public List<int> cartPriceGold = new List<int>();
        public string shopName = "";
        public int smithLevel = 1;
        public int runeLevel = 1;
        public int lumberLevel = 1;
        public int mineLevel = 1;
        public List<int> choppedTrees = new List<int>();
        public List<float> choppedAt = new List<float>();
        public int[] smithBest = new int[32];
        public int[] runeBest = new int[32];
        public List<int> passClaimed = new List<int>();
        public List<string> cosmetics = new List<string>();
        public string status = "";

        /// <summary>
        /// Slot numbers are clamped to 0..MaxChars-1 in the Slot getter and in SelectSlot, and
        /// FirstFreeSlot scans this many slots.
        /// </summary>
        public const int MaxChars = 4;   // up to 4 characters per account
        /// <summary>
        /// Base PlayerPrefs key; slot 0 also falls back to this bare key when its own key is empty
        /// and Account.ClaimLegacy() succeeds.
        /// </summary>
        private const string Key = "Rennemex.World.v1";
        /// <summary>
        /// Cache of the selected slot's data; null means the next read of Current runs Load.
        /// </summary>
        private static WorldSave current;

        /// <summary>Last place + region, for the character list.</summary>
        public string WhereText()
        {
            // lastSky wins; otherwise realm 1 is taken from lastRealm, or from realm when
            // lastRealm is still -1 (unknown). For example, lastRealm -1 with realm 1 gives the
            // second name, and lastRealm 0 gives the third whatever realm holds.
            string region = lastSky ? "Himmelstor"
                : (lastRealm == 1 || (lastRealm < 0 && realm == 1)) ? "Terras de Valhar" : "Draziland";
            // The place is prefixed only when it is set and differs from the region name, so the
            // text never repeats the same name twice.
            if (string.IsNullOrEmpty(lastPlace) || lastPlace == region) return region;
            return lastPlace + "  ·  " + region;
        }

        /// <summary>Ascension bit of staff w (0..63).</summary>
        public bool AscBit(int w)
        {
            // Negative types have no bit.
            if (w < 0) return false;
            if (w < 32) return (ascWeapons & (1 << w)) != 0;
            // Types 32..63 map to bits 0..31 of ascWeaponsHi; for example, w = 40 tests bit 8.
            // Anything at 64 or above returns false.
            return w < 64 && (ascWeaponsHi & (1 << (w - 32))) != 0;
        }
        /// <summary>
        /// Out-of-range types (below 0 or 64 and up) are ignored rather than wrapping into another
        /// bit.
        /// </summary>
        public void SetAscBit(int w)
        {
            if (w < 0) return;
            if (w < 32) { ascWeapons |= 1 << w; return; }
            if (w < 64) ascWeaponsHi |= 1 << (w - 32);
        }
        /// <summary>
        /// True when any bit in either half is set.
        /// </summary>
        public bool AnyAscBit => ascWeapons != 0 || ascWeaponsHi != 0;

        /// <summary>
        /// Slot 0 uses the key with no suffix, and slots 1 to 3 append ".c" plus the number, so
        /// slot 2 reads Key + account suffix + ".c2".
        /// </summary>
        private static string SlotKey(int slot) => Key + Account.Suffix + (slot > 0 ? ".c" + slot : "");
        /// <summary>
        /// Stored per account, so each account remembers its own selected character.
        /// </summary>
        private static string SlotPrefKey => "Obsanix.Slot" + Account.Suffix;
        /// <summary>Selected character (0-3) — one account, several chars.</summary>
        public static int Slot { get => Mathf.Clamp(PlayerPrefs.GetInt(SlotPrefKey, 0), 0, MaxChars - 1);
            // The getter clamps whatever is stored to 0..MaxChars-1; the setter writes the value
            // to disk at once.
            private set { PlayerPrefs.SetInt(SlotPrefKey, value); PlayerPrefs.Save(); } }

        /// <summary>Save data of this slot without selecting it (null = free).</summary>
        public static WorldSave Peek(int slot)
        {
            // For the selected slot with data already loaded, the cache is returned, including
            // changes not yet written.
            if (slot == Slot && current != null) return current.charCreated ? current : null;
            // Other slots are read raw from PlayerPrefs without Load's repairs, so the returned
            // object may have short arrays or null lists.
            try
            {
                string sv = PlayerPrefs.GetString(SlotKey(slot), "");
                // Same slot-0 fallback to the bare key as in Load.
                if (string.IsNullOrEmpty(sv) && slot == 0 && Account.LoggedIn && Account.ClaimLegacy())
                    sv = PlayerPrefs.GetString(Key, "");
                if (string.IsNullOrEmpty(sv)) return null;
                // Missing text, an unparseable string (caught below) and a save whose charCreated
                // is false all count as a free slot (null).
                var ws = JsonUtility.FromJson<WorldSave>(sv);
                return ws != null && ws.charCreated ? ws : null;
            }
            catch { return null; }
        }
        /// <summary>
        /// The outgoing character is written locally and, when online, flushed to WorldNet before
        /// the slot changes, so switching keeps its latest changes.
        /// </summary>
        public static void SelectSlot(int slot)
        {
            if (current != null)
            {
                SaveNow();
                if (WorldNet.Online) WorldNet.I.FlushSave();
            }
            // Clearing the cache after changing Slot makes the next Current load the new slot's
            // key.
            Slot = Mathf.Clamp(slot, 0, MaxChars - 1);
            current = null;
        }
        /// <summary>Slot for a NEW character (0 = upgrade of the account's oldest) — -1 if full.</summary>
        public static int FirstFreeSlot()
        {
            // Takes the lowest slot whose Peek returns null; returns -1 when all MaxChars slots
            // hold created characters.
            for (int s = 0; s < MaxChars; s++) if (Peek(s) == null) return s;
            return -1;
        }
        /// <summary>Delete a character — its own world, progress, bank, mail (authoritative server-side).</summary>
        public static void DeleteSlot(int slot)
        {
            // For the active slot, the pending flag is cleared and the cache dropped, so neither
            // Tick, Flush nor the quit hook can write the deleted data back.
            if (slot == Slot) pending = false;
            PlayerPrefs.DeleteKey(SlotKey(slot));
            PlayerPrefs.Save();
            if (slot == Slot) current = null;
            // The null-conditional call skips the server message when no WorldNet instance exists.
            WorldNet.I?.SendDelete(slot);
        }
        /// <summary>
        /// Lazy access: the first read after a slot switch, delete, import or Unload triggers Load.
        /// </summary>
        public static WorldSave Current { get { if (current == null) Load(); return current; } }

        /// <summary>
        /// Reads and repairs the selected slot into the cache. Steps that depend on others (for
        /// example FixEquipped at the end) come after the data they read has been cleaned.
        /// </summary>
        public static void Load()
        {
            try
            {
                // An empty string means no save yet and yields a fresh WorldSave with its field
                // defaults.
                string sv = PlayerPrefs.GetString(SlotKey(Slot), "");
                // When slot 0's key is empty, a save still held under the bare key can be taken
                // over once Account.ClaimLegacy() succeeds.
                if (string.IsNullOrEmpty(sv) && Slot == 0 && Account.LoggedIn && Account.ClaimLegacy())
                    sv = PlayerPrefs.GetString(Key, ""); // first login → take over the old save
                current = string.IsNullOrEmpty(sv) ? new WorldSave() : JsonUtility.FromJson<WorldSave>(sv);
            }
            catch (System.Exception e)
            {
                // On a parse failure the raw text is copied to SlotKey + ".unparsed" before a
                // fresh save replaces the cache, since the next SaveNow would overwrite the slot
                // key.
                Debug.LogException(e);
                // Keep the unreadable save under its own key so the next write cannot erase it.
                PlayerPrefs.SetString(SlotKey(Slot) + ".unparsed", PlayerPrefs.GetString(SlotKey(Slot), "")); PlayerPrefs.Save();
                current = new WorldSave();
            }
            // Repairs below run on every load, old or new, so each must leave already-correct data
            // unchanged.
            if (current.bagSize < 96) current.bagSize = 96;   // pre-expansion saves
            // Item names are passed through ItemGen.FixLegacyName for the bag, storage and cart
            // lists alike.
            if (current.items != null) foreach (var it in current.items) ItemGen.FixLegacyName(it);
            if (current.storage != null) foreach (var it in current.storage) ItemGen.FixLegacyName(it);
            if (current.cart != null) foreach (var it in current.cart) ItemGen.FixLegacyName(it);
            // New skill nodes appended to SkillTree get rank 0, and existing ranks keep their
            // indices.
            if (current.ranks == null || current.ranks.Length < SkillTree.Count)
            {
                var nr = new int[SkillTree.Count];
                if (current.ranks != null) System.Array.Copy(current.ranks, nr, Mathf.Min(current.ranks.Length, nr.Length));
                current.ranks = nr;
            }
            // First grows shrines to at least 16; the later check raises it to 128, so the final
            // length is at least 128 either way.
            if (current.shrines == null || current.shrines.Length < 16)
            {
                var n = new bool[16]; if (current.shrines != null) System.Array.Copy(current.shrines, n, Mathf.Min(current.shrines.Length, 16)); current.shrines = n;
            }
            if (current.mats == null || current.mats.Length < Materials.Count)
            {
                var n = new int[Materials.Count]; if (current.mats != null) System.Array.Copy(current.mats, n, Mathf.Min(current.mats.Length, n.Length)); current.mats = n;
            }
            // Grow keeps existing values and zero-fills new tail entries; see Grow below.
            current.blocks = Grow(current.blocks, 128);
            current.seeds = Grow(current.seeds, 8);
            current.harvest = Grow(current.harvest, 16);
            current.buildBar = Grow(current.buildBar, 9);
            current.buildItems = Grow(current.buildItems, 64);
            current.toolWear = Grow(current.toolWear, 64);
            // ??= fills only nulls, so lists that are present but empty stay as they are.
            current.nodesUsed ??= new System.Collections.Generic.List<string>();
            current.surv ??= new SurvivalSave();
            current.surv.worlds ??= new System.Collections.Generic.List<SvWorldInv>();
            current.surv.prog ??= new SvProg();
            current.surv.allow ??= new System.Collections.Generic.List<string>();
            // Survival progress arrays need at least 5 attribute entries and 40 node entries.
            if (current.surv.prog.attr == null || current.surv.prog.attr.Length < 5)
                current.surv.prog.attr = Grow(current.surv.prog.attr, 5);
            if (current.surv.prog.nodes == null || current.surv.prog.nodes.Length < 40)
                current.surv.prog.nodes = Grow(current.surv.prog.nodes, 40);
            // Copies the whole stored array; this branch runs only when it holds fewer than 42
            // entries.
            if (current.weaponTier == null || current.weaponTier.Length < 42)
            { var nt = new int[42]; if (current.weaponTier != null) System.Array.Copy(current.weaponTier, nt, current.weaponTier.Length); current.weaponTier = nt; }
            current.chests ??= new System.Collections.Generic.List<int>();
            current.sqDone ??= new System.Collections.Generic.List<string>();
            current.sqActive ??= new System.Collections.Generic.List<string>();
            current.sqProg ??= new System.Collections.Generic.List<int>();
            while (current.sqProg.Count < current.sqActive.Count) current.sqProg.Add(0);
            while (current.sqProg.Count > current.sqActive.Count) current.sqProg.RemoveAt(current.sqProg.Count - 1);
            current.sqTrack ??= "";
            current.qHide ??= new System.Collections.Generic.List<string>();
            current.qOff ??= new System.Collections.Generic.List<string>();
            current.craftCdId ??= new System.Collections.Generic.List<string>();
            current.craftCdAt ??= new System.Collections.Generic.List<long>();
            while (current.craftCdAt.Count < current.craftCdId.Count) current.craftCdAt.Add(0);
            current.cpDone ??= new System.Collections.Generic.List<string>();
            current.cpCdId ??= new System.Collections.Generic.List<string>();
            current.cpCdAt ??= new System.Collections.Generic.List<long>();
            while (current.cpCdAt.Count < current.cpCdId.Count) current.cpCdAt.Add(0);
            current.chId ??= new System.Collections.Generic.List<string>();
            current.chStep ??= new System.Collections.Generic.List<int>();
            current.chProg ??= new System.Collections.Generic.List<int>();
            current.chState ??= new System.Collections.Generic.List<int>();
            while (current.chStep.Count < current.chId.Count) current.chStep.Add(0);
            while (current.chProg.Count < current.chId.Count) current.chProg.Add(0);
            while (current.chState.Count < current.chId.Count) current.chState.Add(1);
            // A character without its own look or name takes them from the profile.
            if (current.look == null) current.look = Profile.Current.look.Clone();
            if (string.IsNullOrEmpty(current.charName)) current.charName = Profile.Current.playerName;
            // Second shrine check: stored arrays between 16 and 127 entries also grow to 128 here.
            if (current.shrines == null || current.shrines.Length < 128)
            {
                var n = new bool[128]; if (current.shrines != null) System.Array.Copy(current.shrines, n, current.shrines.Length); current.shrines = n;
            }
            // Unknown realm → back to the first one.
            if (current.realm < 0 || current.realm > 1) current.realm = 0;
            // Shrine array changed: a pre-shift save clears its old shrine range once.
            if (current.worldShape < 1)
            {
                // Runs once per save: shrine entries 4..62 are cleared, and the first exploreMap
                // entry is emptied.
                current.worldShape = 1;
                for (int i = 4; i < 63 && i < current.shrines.Length; i++) current.shrines[i] = false;
                if (current.exploreMap != null && current.exploreMap.Count > 0) current.exploreMap[0] = "";
                // The last-position return is dropped unless it was in realm 1 or in the sky.
                if (current.lastRealm != 1 && !current.lastSky) current.hasLast = false;   // used to be a no-clip den slot
            }
            current.items ??= new List<Item>();
            current.pets ??= new List<int>();
            current.passives ??= new List<int>();
            current.classLevel = Grow(current.classLevel, 6);
            current.classXp = Grow(current.classXp, 6);
            current.loadout = Grow(current.loadout, 84);
            // A short buffSlots array is replaced outright, not copied, so every slot becomes -1.
            if (current.buffSlots == null || current.buffSlots.Length < 4) current.buffSlots = new[] { -1, -1, -1, -1 };
            // Learning the merchant passive node also sets cartLearned; the check is skipped when
            // MerchantNode is 0 or negative.
            if (PassiveTree.MerchantNode > 0 && current.passives.Contains(PassiveTree.MerchantNode)) current.cartLearned = true;
            // On the first load after keySlotsV1 was added, hidden nodes are stripped and keySlots
            // dropped once; later loads only strip hidden nodes.
            if (!current.keySlotsV1) { PassiveTree.StripHidden(current); current.keySlots = null; current.keySlotsV1 = true; }
            else PassiveTree.StripHidden(current);   // hidden nodes never show up mapped
            // Grows to 168 entries (six classes); copied entries keep their values, and new ones
            // become -1, not 0, meaning unmapped.
            if (current.keySlots != null && current.keySlots.Length < 168)   // grew to 6 classes
            { var nk = new int[168]; for (int ki = 0; ki < nk.Length; ki++) nk[ki] = ki < current.keySlots.Length ? current.keySlots[ki] : -1; current.keySlots = nk; }
            if (current.equipped == null || current.equipped.Length < 3) current.equipped = new[] { -1, -1, -1 };
            current.friends ??= new List<string>();
            current.storage ??= new List<Item>();
            if (current.storageSize < 80) current.storageSize = 80;
            foreach (var it in current.storage)
                if (it != null) it.runes ??= new System.Collections.Generic.List<int>();
            current.guildName ??= "";
            current.guildTag ??= "";
            current.guildEmblemData ??= "";
            current.guildExt ??= new GuildExtState();
            // GuildExtState.Fix repairs the guild data after it is known to be non-null.
            current.guildExt.Fix();
            // Class levels folded into one: the highest reached level (other classes included) wins.
            if (!current.passivesV3)
            {
                // Starts from the character's own level, then looks at every other class index;
                // the highest level above it wins along with its XP. Example: level 10, charClass
                // 0, classLevel {0, 25, 12} gives level 25 and xp = classXp[1].
                int best = current.level; int bestXp = current.xp;
                if (current.classLevel != null)
                    for (int c = 0; c < current.classLevel.Length; c++)
                        if (c != current.charClass && current.classLevel[c] > best)
                        { best = current.classLevel[c]; bestXp = current.classXp != null && c < current.classXp.Length ? current.classXp[c] : 0; }
                // Level is never stored below 1, even when every stored level was 0.
                current.level = Mathf.Max(1, best); current.xp = bestXp;
                current.passives.Clear();           // old half-unlocked ranks would make the tree unreachable
                // Alternating 0,1 means LoadoutA returns 0 and LoadoutB returns 1 for every weapon
                // type.
                for (int i = 0; i < current.loadout.Length; i++) current.loadout[i] = i % 2;   // default both
                current.buffSlots = new[] { -1, -1, -1, -1 };                                  // must be re-mapped
                // Sets both flags so neither migration runs again.
                current.passivesV3 = current.passivesV2 = true;
            }
            if (!current.passivesV4)
            {
                // Passive reset: old picks go away.
                current.passives.Clear();
                // Clears picked passives once more for saves that passed the V3 step.
                current.passivesV4 = true;
            }
            if (!current.returnPointV2)
            {
                // From now on Death restores wherever you last walked — no more "last shrine wins".
                current.lastShrine = -1;
                // The returnPointV2 step clears lastShrine once and never again.
                current.returnPointV2 = true;
            }
            current.passClaimed ??= new List<int>();
            current.cosmetics ??= new List<string>();
            current.petName ??= "";
            foreach (var it in current.items) it.runes ??= new System.Collections.Generic.List<int>();
            current.equip = Grow(current.equip, 4);
            if (current.appear == null || current.appear.Length < 4)
            { var na = new string[4]; if (current.appear != null) System.Array.Copy(current.appear, na, current.appear.Length); current.appear = na; }
            for (int i = 0; i < 4; i++) if (current.appear[i] == null) current.appear[i] = "";
            current.wardrobe ??= new List<WardrobeSkin>();
            current.wskin ??= new List<string>();
            current.weaponEquip = Grow(current.weaponEquip, 42);
            current.weaponXp = Grow(current.weaponXp, 42);
            current.minedVeins ??= new System.Collections.Generic.List<int>();
            current.minedAt ??= new System.Collections.Generic.List<float>();
            current.choppedTrees ??= new System.Collections.Generic.List<int>();
            current.choppedAt ??= new System.Collections.Generic.List<float>();
            while (current.choppedAt.Count < current.choppedTrees.Count) current.choppedAt.Add(0f);
            // Gathering levels are held in 1..MaxLevel, and negative XP is raised to 0.
            current.lumberLevel = Mathf.Clamp(current.lumberLevel, 1, MaxLevel);
            current.mineLevel = Mathf.Clamp(current.mineLevel, 1, MaxLevel);
            if (current.mineXp < 0) current.mineXp = 0;
            // Tool levels overhaul (9→6 tiers). Owns +1 and level +1 together so everyone keeps
            // exactly what they had. Bare hands (lvl 0) stay bare.
            if (current.toolsVer < 1)
            {
                // Owned tier goes up by one, capped at 6, and 0 (bare hands) stays 0. Example:
                // pickaxeOwned 3, pickaxe 2 becomes owned 4, pickaxe 3; owned 6 stays 6.
                current.pickaxeOwned = current.pickaxeOwned > 0 ? Mathf.Min(6, current.pickaxeOwned + 1) : 0;
                // The selected pickaxe also goes up by one but can't exceed the new owned tier.
                current.pickaxe = current.pickaxe > 0 ? Mathf.Min(current.pickaxeOwned, current.pickaxe + 1) : 0;
                // Axes are reset to none for old saves.
                current.axe = 0; current.axeOwned = 0;   // axes weren't part of the old grid — start fresh
                current.toolsVer = 1;
            }
            // These clamps run on every load: owned tiers stay in 0..6, and the selected tool
            // never exceeds what is owned.
            current.pickaxeOwned = Mathf.Clamp(current.pickaxeOwned, 0, 6);
            current.pickaxe = Mathf.Clamp(current.pickaxe, 0, current.pickaxeOwned);
            current.axeOwned = Mathf.Clamp(current.axeOwned, 0, 6);
            current.axe = Mathf.Clamp(current.axe, 0, current.axeOwned);
            if (current.lumberXp < 0) current.lumberXp = 0;
            if (current.nextUid < 1) current.nextUid = 1;
            // nextUid is raised above the highest item uid, so AddItem never hands out a uid
            // already in the bag.
            foreach (var it in current.items) if (it.uid >= current.nextUid) current.nextUid = it.uid + 1;
            // A save that already holds items counts as past the starting choice.
            if (!current.chosenStart && current.items.Count > 0) current.chosenStart = true;
            // Loot Hall intro marker: anyone already past the intro (chosenStart IS the loot pick)
            // counts as done, so nobody gets a second pick.
            if (current.openVer < 1)
            {
                // Any sign of progress (starting pick, level above 1, main quest started, or items
                // held) marks the intro as done, so it is not offered again.
                if (current.chosenStart || current.level > 1 || current.mainStep > 0
                    || current.items.Count > 0)
                    current.openDone = true;
                current.openVer = 1;
            }
            // Drop loadout references to staff the account no longer owns.
            for (int w = 0; w < 42; w++)
                if (current.FindItem(current.weaponEquip[w]) == null) current.weaponEquip[w] = 0;
            // Jobs off: weapon slot 24 is cleared.
            if (!Jobs.Enabled && 24 < current.weaponEquip.Length) current.weaponEquip[24] = 0;
            // If the current weapon is not owned (imported character), adjust — only once started.
            if (current.chosenStart && !current.OwnsWeapon(current.weapon))
                for (int w = 0; w < 42; w++) if (current.OwnsWeapon(w)) { current.weapon = w; break; }
            // Runs last because it relies on weaponEquip entries for missing items having been set
            // to 0 and on the active weapon having been re-seated above.
            current.FixEquipped();
        }

        /// <summary>
        /// Returns the same array when it is already long enough; otherwise a zero-padded copy of
        /// length n (null gives all zeros). Example: Grow({5,7}, 4) gives {5,7,0,0}.
        /// </summary>
        static int[] Grow(int[] a, int n) { if (a != null && a.Length >= n) return a; var r = new int[n]; if (a != null) System.Array.Copy(a, r, a.Length); return r; }

        /// <summary>Outfit bonus: piece count of the class + the class' weakest-link grade (4 = Godlike).</summary>
        public int ArmorClassPieces(int cls, out int minGrade)
        {
            // g starts at the top grade 4 and only falls, so it ends as the lowest rarity among
            // matching pieces.
            int n = 0, g = 4;
            if (equip != null)
                foreach (int uid in equip)
                {
                    var it = FindItem(uid); if (it == null) continue;
                    if (EquipVisuals.ArmorClass(it) != cls) continue;
                    n++;
                    g = Mathf.Min(g, Mathf.Clamp((int)it.rarity, 0, 4));
                }
            // With no matching piece the grade reports 0 rather than 4. Example: two class pieces
            // of rarity 3 and 1 return 2 with minGrade 1.
            minGrade = n > 0 ? g : 0;
            return n;
        }
        /// <summary>Set pieces currently in use (armor + used weapon).</summary>
        public int SetPieces(string set)
        {
            // Armor pieces all count, but only the active weapon's item counts toward the set, not
            // every owned weapon.
            int n = 0;
            if (equip != null) foreach (int uid in equip) { var it = FindItem(uid); if (it != null && it.set == set) n++; }
            // The active weapon is skipped when its index is outside weaponEquip.
            if (weaponEquip != null && weapon >= 0 && weapon < weaponEquip.Length)
            { var it = FindItem(weaponEquip[weapon]); if (it != null && it.set == set) n++; }
            return n;
        }

        /// <summary>
        /// Joins with commas, so {3,7} becomes "3,7"; a null list gives "".
        /// </summary>
        static string Pack(List<int> l) => l != null ? string.Join(",", l) : "";
        /// <summary>
        /// Inverse of Pack: returns an empty list for null or empty text.
        /// </summary>
        static List<int> Unpack(string s)
        {
            var l = new List<int>();
            if (string.IsNullOrEmpty(s)) return l;
            // Pieces that aren't integers are skipped, so "3,,x,7" gives {3,7}.
            foreach (var p in s.Split(','))
                if (int.TryParse(p, out int v)) l.Add(v);
            return l;
        }

        /// <summary>Is this staff one of those currently slotted into the weapon belt?</summary>
        public bool IsWeaponEquipped(int w) => equipped != null && System.Array.IndexOf(equipped, w) >= 0;

        /// <summary>Normalise the weapon belt: clamp stale/duplicate slots to staves still owned,
        /// and make sure the active weapon holds one of the slots (filling a free one if needed).
        /// Staves are gearscore, not a class restriction — any owned one can sit here.</summary>
        public void FixEquipped()
        {
            // A missing or short belt is replaced by three empty slots.
            if (equipped == null || equipped.Length < 3) equipped = new[] { -1, -1, -1 };
            // With jobs on and the job set up, belt entries the job can't use, or that are
            // off-hand weapons, are emptied first.
            bool jobsOn = Jobs.Enabled && jobInit;
            if (jobsOn)
                for (int s = 0; s < 3; s++)
                    if (equipped[s] >= 0 && (!Jobs.CanUse(job, equipped[s]) || Jobs.IsOffhand(equipped[s])))
                        equipped[s] = -1;            // not this job's weapon any more
            // Each slot is emptied if its weapon is no longer owned or was removed from the
            // registry, or if an earlier slot already holds the same type, so the first copy wins.
            for (int s = 0; s < 3; s++)
            {
                // Each entry is re-checked against OwnsWeapon, which needs a live item uid in
                // weaponEquip.
                if (equipped[s] >= 0 && (!OwnsWeapon(equipped[s]) || WeaponRegistry.Removed(equipped[s]))) equipped[s] = -1;
                for (int o = 0; o < s; o++)
                    if (equipped[s] >= 0 && equipped[s] == equipped[o]) equipped[s] = -1;
            }
            // Prefer the active staff (the one you're already holding), then anything else you own.
            if (OwnsWeapon(weapon) && !IsWeaponEquipped(weapon) && !WeaponRegistry.Removed(weapon))
            { int e = System.Array.IndexOf(equipped, -1); equipped[e >= 0 ? e : 0] = weapon; }
            // Fills the remaining empty slots in ascending type order with owned weapons that pass
            // the job rules, or WeaponRegistry.Playable when jobs are off; it stops once no -1 is
            // left.
            for (int w = 0; w < 42 && System.Array.IndexOf(equipped, -1) >= 0; w++)
                if (OwnsWeapon(w) && !IsWeaponEquipped(w)
                    && (jobsOn ? (Jobs.CanUse(job, w) && !Jobs.IsOffhand(w)) : WeaponRegistry.Playable(w)))
                    equipped[System.Array.IndexOf(equipped, -1)] = w;
        }

        /// <summary>The two loadout passive trees of staff w (job-mapped — see PassiveTree.Ltree[A/B]).</summary>
        public int LoadoutA(int w) { int a = loadout[w * 2], b = loadout[w * 2 + 1]; return a != b ? a : 0; }
        /// <summary>
        /// LoadoutA and LoadoutB read the pair at w*2 and w*2+1; when both entries are equal,
        /// including the all-zero default, they return 0 and 1. Example: {2,5} gives A=2, B=5, and
        /// {3,3} gives A=0, B=1.
        /// </summary>
        public int LoadoutB(int w) { int a = loadout[w * 2], b = loadout[w * 2 + 1]; return a != b ? b : 1; }

        /// <summary>Gear score: sum of all equipped armor + the best-scoring weapon.</summary>
        public int PowerLevel()
        {
            // Every equipped armor piece adds its full Score.
            int p = 0;
            if (equip != null)
                foreach (int u in equip) { var it = FindItem(u); if (it != null) p += it.Score; }
            // Only the single highest-scoring item across all weapon types counts, whichever one
            // is active.
            int wb = 0;
            if (weaponEquip != null)
                foreach (int u in weaponEquip) { var it = FindItem(u); if (it != null && it.Score > wb) wb = it.Score; }
            return p + wb;
        }

        /// <summary>The owned weapon TYPE (staff index) with the highest WEAPON LEVEL — -1 if none owned.</summary>
        public int BestWeaponType()
        {
            // Strict > means ties go to the lower type index, and -1 is returned when no type is
            // owned.
            int best = -1; int bestLvl = -1;
            for (int t = 0; t < 42; t++)
            {
                if (!OwnsWeapon(t)) continue;
                int lvl = WeaponLevel(t);
                if (lvl > bestLvl) { bestLvl = lvl; best = t; }
            }
            return best;
        }

        /// <summary>Gear actually shown on body slot 0..3: per-slot appearance wins (worn from the wardrobe),
        /// otherwise the real equipped item when "show gear" is on (BDO-style appearance over the gearscore).</summary>
        public Item ShownGear(int slot)
        {
            // An out-of-range slot or a missing appear array counts as "", meaning the real gear
            // is mirrored.
            string pick = appear != null && slot >= 0 && slot < appear.Length ? appear[slot] : "";
            if (pick == "-") return null;
            // A "w:" entry looks up the wardrobe item by the id after the prefix; if that fails,
            // the full string still goes to the outfit check below.
            if (!string.IsNullOrEmpty(pick) && pick.StartsWith("w:"))
            {
                var wi = Wardrobe.GetItem(this, pick.Substring(2));
                if (wi != null) return wi;
            }
            // An outfit name shows its piece only when StyleSets says this character owns that
            // outfit for this slot.
            if (!string.IsNullOrEmpty(pick) && StyleSets.Owned(this, pick, slot))
                return StyleSets.Piece(pick, slot);
            // Falls back to the real equipped item, unless showing gear is turned off.
            if (!showEquip || equip == null || slot < 0 || slot >= equip.Length) return null;
            return FindItem(equip[slot]);
        }
        /// <summary>Outfit name on this slot — "" when mirroring real gear or "hide".</summary>
        public string ShownAppear(int slot)
        {
            // Same selection as ShownGear, but it returns only an owned outfit name; hidden,
            // wardrobe or unowned entries return "".
            string pick = appear != null && slot >= 0 && slot < appear.Length ? appear[slot] : "";
            return !string.IsNullOrEmpty(pick) && pick != "-" && StyleSets.Owned(this, pick, slot) ? pick : "";
        }

        /// <summary>
        /// Linear search of the bag; uid 0 and negative uids mean an empty reference and are never
        /// matched.
        /// </summary>
        public Item FindItem(int uid)
        {
            if (uid <= 0) return null;
            foreach (var it in items) if (it.uid == uid) return it;
            return null;
        }

        /// <summary>
        /// Any uid the item already had is replaced, and nextUid is advanced, so uids stay unique
        /// while Load's nextUid repair holds.
        /// </summary>
        public Item AddItem(Item it)
        {
            it.uid = nextUid++;
            it.runes ??= new System.Collections.Generic.List<int>();
            items.Add(it);
            return it;
        }

        /// <summary>
        /// A type counts as owned only while its weaponEquip uid points at an item still in items.
        /// </summary>
        public bool OwnsWeapon(int w) => w >= 0 && w < weaponEquip.Length && FindItem(weaponEquip[w]) != null;

        /// <summary>True while an item is on you — armor, weapon OR socketed into a weapon (a rune ON a
        /// weapon must never be vaporisable with it; only runes stuck in the BAG can be destroyed).</summary>
        public bool IsEquipped(Item it)
        {
            // Checks armor uids, then weapon uids, then every weapon's rune list, since socketed
            // runes are stored as uids on the weapon.
            if (it == null) return false;
            foreach (int u in equip) if (u == it.uid) return true;
            foreach (int u in weaponEquip) if (u == it.uid) return true;
            foreach (var other in items)
                if (other.type == ItemType.Weapon && other.runes.Contains(it.uid)) return true;
            return false;
        }

        /// <summary>Items sitting in the bag (not currently equipped — armor, used weapon, OR socketed runes).</summary>
        public int BagCount
        {
            // Counts items for which IsEquipped is false, so worn armor, assigned weapons and
            // socketed runes are left out.
            get { int n = 0; foreach (var it in items) if (!IsEquipped(it)) n++; return n; }
        }

        /// <summary>Is a staff fully ascended (level 30)?</summary>
        public bool IsAscended(int w) => WeaponLevel(w) >= WeaponMaxLevel;
        /// <summary>Has at least one staff been ascended?</summary>
        public bool AnyAscended()
        {
            // Scans every weapon type for a level at WeaponMaxLevel.
            for (int w = 0; w < weaponXp.Length; w++) if (IsAscended(w)) return true;
            return false;
        }

        // =====================  WEAPON LEVEL  =====================
        // Level 1..30; battle XP per staff.

        public const int WeaponMaxLevel = 30;

        /// <summary>
        /// xp is cumulative; each level's cost is subtracted until the next one can't be paid.
        /// Example: 150 XP pays 60 for level 2, leaves 90 (below 104), and returns level 2.
        /// </summary>
        public static int WeaponLevelFromXp(int xp)
        {
            int lv = 1; while (lv < WeaponMaxLevel && xp >= WeaponXpFor(lv)) { xp -= WeaponXpFor(lv); lv++; }
            return lv;
        }
        // XP from level L to L+1: 60 + 40(L-1) + 4(L-1)².
        public static int WeaponXpFor(int lvl)
        {
            // Per-step cost: L=1 costs 60, L=2 costs 104 and L=3 costs 156.
            return 60 + 40 * (lvl - 1) + 4 * (lvl - 1) * (lvl - 1);
        }
        /// <summary>
        /// The type index is clamped into the array, so out-of-range types read the first or last
        /// entry.
        /// </summary>
        public int WeaponLevel(int w) => WeaponLevelFromXp(weaponXp[Mathf.Clamp(w, 0, weaponXp.Length - 1)]);
        /// <summary>0..1 progress into the next weapon level.</summary>
        public float WeaponLevelProgress(int w)
        {
            // Same walk as WeaponLevelFromXp, keeping the leftover XP. Example: 150 XP leaves 90
            // toward level 3's 104, giving about 0.87; at level 30 it returns 1.
            int xp = weaponXp[w]; int lvl = 1;
            while (lvl < WeaponMaxLevel && xp >= WeaponXpFor(lvl)) { xp -= WeaponXpFor(lvl); lvl++; }
            return lvl < WeaponMaxLevel ? (float)xp / WeaponXpFor(lvl) : 1f;
        }

        // ---------------- Writes are batched: at most every few seconds, plus on quit ----------------
        const float WriteEvery = 6f;
        /// <summary>
        /// Set by Save; cleared by SaveNow, by DeleteSlot and by ImportJson for the active slot.
        /// </summary>
        static bool pending;
        /// <summary>
        /// Starting far in the past lets the first Tick after a Save write at once.
        /// </summary>
        static float lastWrite = -99f;

        /// <summary>Schedule a write (max every few seconds) — instead of PlayerPrefs.Save() per change.</summary>
        public static void Save() { pending = true; WorldNet.MarkDirty(); }
        /// <summary>Write immediately whatever is pending.</summary>
        public static void Flush() { if (pending && current != null) SaveNow(); }
        /// <summary>
        /// Clears pending, stamps the time and writes the selected slot; reading Current runs Load
        /// first if nothing was cached.
        /// </summary>
        public static void SaveNow()
        {
            pending = false;
            lastWrite = Time.realtimeSinceStartup;
            PlayerPrefs.SetString(SlotKey(Slot), JsonUtility.ToJson(Current));   // saves THIS character's slot only
            PlayerPrefs.Save();
        }
        /// <summary>
        /// Writes only when something is pending and at least WriteEvery seconds of real time have
        /// passed since the last write.
        /// </summary>
        public static void Tick()
        {
            if (pending && Time.realtimeSinceStartup - lastWrite >= WriteEvery) SaveNow();
        }
        /// <summary>
        /// Registered after the first scene loads, so a pending change is written on quit even if
        /// Tick never got another turn.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        static void HookQuit() => Application.quitting += () => { if (pending && current != null) SaveNow(); };

        // =====================  BACKUP  =====================
        public static void Backup(string tag)
        {
            // Writes the cached data, including unsaved changes, under the slot key plus "." and
            // the tag; it does nothing when no data is loaded.
            if (current == null) return;
            PlayerPrefs.SetString(SlotKey(Slot) + "." + tag, JsonUtility.ToJson(current)); PlayerPrefs.Save();
        }
        public static bool HasBackup(string tag) => PlayerPrefs.HasKey(SlotKey(Slot) + "." + tag);
        /// <summary>Restores the backup over the current character's slot.</summary>
        public static bool RestoreBackup(string tag)
        {
            // Restoring goes through ImportJson, so the cache is dropped and the next Current runs
            // Load's repairs on the backup.
            string k = SlotKey(Slot) + "." + tag; if (!PlayerPrefs.HasKey(k)) return false;
            ImportJson(Slot, PlayerPrefs.GetString(k)); return true;
        }
        /// <summary>Writes a raw JSON into a slot (restore / merge).</summary>
        public static void ImportJson(int slot, string json)
        {
            // Clearing pending and the cache keeps a later Tick or quit from overwriting the
            // imported text with the old data.
            if (slot == Slot) pending = false;   // the raw write below replaces whatever was pending
            PlayerPrefs.SetString(SlotKey(slot), json); PlayerPrefs.Save(); if (slot == Slot) current = null;
        }

        /// <summary>Raw JSON of a character's save — the source for cross-server merge / backup export.</summary>
        public static string ExportSlot(int slot)
            => (slot == Slot && current != null) ? JsonUtility.ToJson(current) : PlayerPrefs.GetString(SlotKey(slot), "");

        /// <summary>Drop this character's cached copy before loading another one (the cached copy would otherwise
        /// shadow the incoming data). Pending changes flush first.</summary>
        public static void Unload()
        {
            // Pending changes are written before the cache is dropped; the next Current reloads
            // from disk.
            if (pending && current != null) SaveNow();
            current = null;
        }

        /// <summary>
        /// Replaces the cache with a fresh character and schedules a write; nothing is written
        /// until Tick, Flush, SaveNow or quit.
        /// </summary>
        public static void Reset()
        {
            // A NEW character starts on the current rules — they must NOT get the legacy
            // tool-level migration (level 0→1 etc.), which exists only for old saves that own tools.
            current = new WorldSave { toolsVer = 1 };
            Save();
        }

        /// <summary>Battle-XP needed for the next level: 80 + 45(L-1) + 6(L-1)² (L = current level).</summary>
        public static int XpToNext(int lvl) => 80 + 45 * (lvl - 1) + 6 * (lvl - 1) * (lvl - 1);

        // tree helpers
        public int PointsTotal => PassiveTree.PointsTotal(this);
        public int PointsSpent { get { int t = 0; foreach (int r in ranks) t += r; return t; } }
        public int PointsFree => PassiveTree.PointsFree(this);
        /// <summary>
        /// Sums ranks only for SkillTree nodes whose branch matches b.
        /// </summary>
        public int SpentInBranch(int b)
        { int t = 0; for (int i = 0; i < SkillTree.Count; i++) if (SkillTree.Nodes[i].branch == b) t += ranks[i]; return t; }
    }
}
