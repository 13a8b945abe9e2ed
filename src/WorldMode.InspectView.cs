/*
 * Prepares and draws the inspection view of another player. SanitizeRemoteItem clamps a received
 * item's enums, numbers, strings and lists into fixed ranges. InspectGhost turns an InspectPayload
 * into a WorldSave whose item, equipment and weapon-experience tables keep only consistent
 * entries. The remaining static helpers draw a craft-skill row and an animated loading ring.
 * DrawInspectHeader combines the finished payload with the live remote-player record to lay out
 * the level badge, name, staff tag, title, class line, origin and guild.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Rendering;
using UnityEngine.Audio;
using UnityEngine.InputSystem;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        const int PCrystal = 17;

        const float SvmFogCell = 24f;

        /// <summary>
        /// Besides setting the grade that counts as ascended in the class line, this value is also
        /// the font size of the player name in DrawInspectHeader.
        /// </summary>
        const int AscMax = 30;

        const float AltarTopR = 18f;

        const float RiftClose = .85f;

        const float CorruptDonutOuter = 40f;
        const float CorruptCrossL = 44f;

        const float EgAnimR = 80f;

        const float ExploreRadius = 70f;

        const float FarCell = 16f;

        const float GalHoldZ1 = 20f;

        static readonly Color GuildCol = new Color(1f, .85f, .45f);

        const float GlHalf = 36f;

        const float TrSitHeight = .86f;

        const float FallFxR = 260f;

        /// <summary>Limita os campos de um item recebido de outro jogador a faixas válidas.</summary>
        static void SanitizeRemoteItem(Item it)
        {
            // The enum is narrowed to its low byte before clamping, so any received value ends up
            // between 0 and 5 inclusive.
            it.type = (ItemType)(byte)Mathf.Clamp((int)(byte)it.type, 0, 5);
            it.rarity = (Rarity)(byte)Mathf.Clamp((int)(byte)it.rarity, 0, 5);
            it.element = (Element)(byte)Mathf.Clamp((int)(byte)it.element, 0, 7);
            it.weaponType = Mathf.Clamp(it.weaponType, 0, 41);
            it.visual = Mathf.Clamp(it.visual, 0, 255);
            it.level = Mathf.Clamp(it.level, 1, 999);
            it.sockets = Mathf.Clamp(it.sockets, 0, 4);
            it.runeStat = Mathf.Clamp(it.runeStat, 0, RuneCraft.StatNames.Length - 1);
            it.smith = Mathf.Clamp(it.smith, 0, 999);
            it.adornCount = Mathf.Clamp(it.adornCount, 0, 99999);
            it.plus = Mathf.Clamp(it.plus, 0, 10);
            // Every stat and every perk value below passes through InspNum with this same cap.
            const float cap = 100f;
            it.atk = InspNum(it.atk, cap);
            it.def = InspNum(it.def, cap);
            it.hp = InspNum(it.hp, cap);
            it.crit = InspNum(it.crit, cap);
            it.speed = InspNum(it.speed, cap);
            it.cdr = InspNum(it.cdr, cap);
            it.aspd = InspNum(it.aspd, cap);
            it.power = InspNum(it.power, cap);
            it.skill = InspNum(it.skill, cap);
            it.name = InspClip(it.name, 48);
            // If the clipped name comes back empty, the item's type name is shown instead.
            if (it.name.Length == 0) it.name = it.TypeName;
            it.maker = InspClip(it.maker, 24);
            it.set = InspClip(it.set, 24);
            // Null lists become empty ones so later code can index and count them. Longer lists
            // keep only their first entries: 4 runes, 6 perks and 6 perk values.
            if (it.runes == null) it.runes = new List<int>();
            if (it.runes.Count > 4) it.runes.RemoveRange(4, it.runes.Count - 4);
            if (it.perks == null) it.perks = new List<int>();
            if (it.perks.Count > 6) it.perks.RemoveRange(6, it.perks.Count - 6);
            if (it.perkVal == null) it.perkVal = new List<float>();
            if (it.perkVal.Count > 6) it.perkVal.RemoveRange(6, it.perkVal.Count - 6);
            for (int k = 0; k < it.perkVal.Count; k++) it.perkVal[k] = InspNum(it.perkVal[k], cap);
        }

        /// <summary>Monta um save do jogador inspecionado a partir do recorte recebido.</summary>
        static WorldSave InspectGhost(InspectPayload d)
        {
            // The weapon index is clamped to 0..41 here. Later lines use g.weapon directly as an
            // index into weaponEquip and weaponXp.
            var g = new WorldSave
            {
                charCreated = true,
                charName = d.name,
                level = d.level,
                weapon = Mathf.Clamp(d.weapon, 0, 41),
                look = d.look,
                title = d.title,
                ascLevel = d.ascLevel,
                smithLevel = d.smithLevel,
                smithXp = d.smithXp,
                runeLevel = d.runeLevel,
                runeXp = d.runeXp,
                pickaxe = d.pickaxe,
                job = d.job,
                jobLevel = d.jobLevel,
                jobXp = d.jobXp,
                attr = d.attr,
                faction = d.faction,
            };
            // Só entram itens com uid válido e sem repetição.
            var seen = new HashSet<int>();
            // An item with a uid of zero or less is dropped. When a uid repeats, only its first
            // occurrence is kept, so FindItem below resolves each uid to exactly one item.
            foreach (var it in d.items)
                if (it.uid > 0 && seen.Add(it.uid)) g.items.Add(it);
            // A slot keeps its uid only if that item survived the filter and its type value equals
            // the slot index plus one. For example, slot 0 needs type 1. Any other case leaves the
            // slot at 0.
            for (int s = 0; s < 4; s++)
            {
                var it = g.FindItem(d.equip[s]);
                g.equip[s] = it != null && (int)it.type == s + 1 ? it.uid : 0; // índice e tipo precisam bater
            }
            // The held weapon is bound only when the referenced item really has the Weapon type.
            var w = g.FindItem(d.weaponUid);
            if (w != null && (int)w.type == (int)ItemType.Weapon)
                g.weaponEquip[g.weapon] = w.uid;
            // Owned ids and their experience are paired by position up to the shorter of the two
            // lists. Ids outside 0..41 are skipped.
            int ownedN = Mathf.Min(d.owned.Count, d.ownedXp.Count());
            for (int i = 0; i < ownedN; i++)
                if (d.owned[i] >= 0 && d.owned[i] <= 41) g.weaponXp[d.owned[i]] = d.ownedXp[i];
            // Runs after the loop, so the payload's own weaponXp overrides any value the owned
            // list gave the current weapon.
            g.weaponXp[g.weapon] = d.weaponXp;
            return g;
        }

        /// <summary>
        /// The bar is full once the level reaches max. Below that it shows xp/need clamped to 0..1,
        /// with need floored at 1 to avoid dividing by zero. For example, xp 30 and need 120 give
        /// 0.25.
        /// </summary>
        static void InspCraftCell(Rect r, string name, int lv, int max, int xp, int need, Color c)
        {
            Gui.GlassRow(r, false, false, 10f);
            Gui.TextFit(new Rect(r.x + 10f, r.y + 4f, r.width - GalHoldZ1, GalHoldZ1), name, 14, Gui.GlassSub, TextAnchor.UpperLeft);
            Gui.TextFit(new Rect(r.x + 10f, r.y + 22f, r.width - GalHoldZ1, GalHoldZ1), "nível " + lv + (lv >= max ? " (máx.)" : ""), 15, Color.white, TextAnchor.UpperLeft, 1);
            Gui.Bar(new Rect(r.x + 10f, r.y + CorruptCrossL, r.width - GalHoldZ1, 6f),
                lv >= max ? 1f : Mathf.Clamp01((float)xp / Mathf.Max(1, need)), c);
        }

        /// <summary>Indicador de carregamento: pontos em círculo com rastro que apaga.</summary>
        static void InspectSpinner(Vector2 c, float rad, Color col)
        {
            // Unscaled time moves the bright head 12 dots per second even when the game's time
            // scale is zero, cycling around the 10 dots.
            int head = Mathf.FloorToInt(Time.unscaledTime * 12f) % 10;
            for (int i = 0; i < 10; i++)
            {
                float ang = i / 10f * Mathf.PI * 2f;
                int age = (head - i + 10) % 10; // 0 = ponta mais brilhante
                // Alpha fades with distance behind the head. For example, head 2 and dot 5 give
                // age 7, so alpha is Lerp(1, .12, 7/9) ≈ 0.32.
                float a = Mathf.Lerp(1f, .12f, age / 9f);
                var p = c + new Vector2(Mathf.Cos(ang), Mathf.Sin(ang)) * rad;
                Gui.RoundRect(new Rect(p.x - 4f, p.y - 4f, 8f, 8f), new Color(col.r, col.g, col.b, a), 4f);
            }
        }

        void DrawInspectHeader(Rect full, InspectView v, WorldNet.Remote rm)
        {
            // The level and look come from the finished payload first. Title, name style, guild
            // and faction come from the live remote record first. Each falls back to the other
            // source, then to a default.
            var d = v.done ? v.d : null;
            int lv = d != null ? d.level : (rm != null ? rm.level : 1);
            int title = rm != null ? rm.title : (d != null ? d.title : -1);
            int nameStyle = rm != null ? rm.nameStyle : (d != null ? d.nameStyle : 0);
            string tag = rm != null ? rm.guildTag : (d != null ? d.guildTag : "");
            string guild = rm != null ? rm.guildName : (d != null ? d.guildName : "");
            int faction = rm != null ? rm.faction : (d != null ? d.faction : 0);
            var look = d != null && d.look != null ? d.look : (rm != null ? rm.look : null);
            bool isF = look != null && look.gender == 1;

            var bolha = new Rect(full.x + 28f, full.y + SvmFogCell, ExploreRadius, ExploreRadius);
            Gui.LevelBadge(bolha, lv);
            float tx = bolha.xMax + AltarTopR;
            // With a payload loaded, the right-hand area is reserved, with an extra 208 when
            // ascended. For example, with xMax 1000 and an ascended character: 1000-92-196-208-16
            // = 488, and with tx 116 that leaves nameAvail = 372. The floor is 120.
            float nameReserve = d != null ? full.xMax - 92f - 196f - (d.ascLevel > 0 ? 208 : 0) - FarCell : full.xMax - 74f;
            float nameAvail = Mathf.Max(120f, nameReserve - tx);
            // The previous Suspend value is saved and restored so the caller's translation state
            // is unchanged after the name is drawn.
            bool ePtBak = Loc.Suspend;
            Loc.Suspend = true; // o nome do jogador não passa pela tradução
            Gui.TextFit(new Rect(tx, full.y + FarCell, Mathf.Min(440f, nameAvail), CorruptDonutOuter), v.name, AscMax, nameStyle > 0 ? NameStyles.Col(nameStyle) : Color.white, TextAnchor.UpperLeft, 2);
            Loc.Suspend = ePtBak;
            // Selo de staff logo após o nome.
            float tagW = Titles.Width(v.name, AscMax);
            // The badge follows whichever is narrower, the measured name or its drawing box, plus
            // a 12 px gap. If a player is both admin and gm, only the admin tag is drawn.
            float badgeX = tx + Mathf.Min(Mathf.Min(440f, nameAvail), tagW) + 12f;
            if (rm != null && rm.admin) StaffTagsRight(badgeX, full.y + 22f, 22f);
            else if (rm != null && rm.gm) GmTag(new Rect(badgeX, full.y + 22f, GlHalf, 22f));
            if (Titles.Valid(title))
            {
                var td = Titles.All[title];
                var tc = Titles.Col(td.rarity);
                bool tePtBak = Loc.Suspend;
                Loc.Suspend = false; // nomes de títulos são traduzidos
                string name = Loc.T(td.name);
                Loc.Suspend = tePtBak;
                // Rarity 2 and above gets solid diamonds and a thicker voxel outline. Rarity 1
                // gets hollow diamonds. Lower rarities show the plain name.
                string label = td.rarity >= 2 ? "◆  " + name + "  ◆" : td.rarity == 1 ? "◇  " + name + "  ◇" : name;
                Titles.VoxelText(new Rect(tx, full.y + 54f, nameAvail, 26f),
                    label, 15, tc, 1f, td.rarity >= 2 ? 2 : 1, TextAnchor.MiddleLeft, false);
            }
            else Gui.Text(new Rect(tx, full.y + 56f, 300f, 22f), "sem título", 14, Gui.GlassHint, TextAnchor.MiddleLeft);
            // Classe, espada e ascensão do personagem.
            string sub = "";
            // done switches the class line to a gold color. Outside job mode it is set when the
            // weapon grade reaches AscMax or when any ascension class is chosen.
            bool done = false;
            if (d != null)
            {
                int w = Mathf.Clamp(d.weapon, 0, 41);
                int grade = WorldSave.WeaponLevelFromXp(d.weaponXp);
                done = !d.jobMode && grade >= AscMax;
                bool asc = !d.jobMode && d.ascMain > 0;
                if (asc) done = true;
                // Three formats: job mode shows job, weapon and job level. An ascended character
                // shows the ascension class, its level and the held weapon. Otherwise it shows the
                // weapon's class name, the weapon and its grade.
                sub = d.jobMode
                    ? Jobs.Name(d.job, isF) + "  •  " + WeaponRegistry.Names[w] + "  •  nível de classe " + d.jobLevel
                    : asc ? AscensionTree.AscClassName(d.ascMain - 1, isF) + "  •  Nv " + d.ascActiveLv + "  •  em mãos: " + WeaponRegistry.Names[w]
                    : (isF ? WeaponRegistry.ClassNamesF : WeaponRegistry.ClassNames)[w] + "  •  " + WeaponRegistry.Names[w] + "  •  nível " + grade + (done ? "  ★ ASCENDIDA" : "");
            }
            else if (rm != null)
                sub = WeaponRegistry.Names[Mathf.Clamp(rm.weapon, 0, 41)];
            float x0 = tx;
            // For ascended characters a celestial icon precedes the class line, shifting the text
            // 30 px to the right.
            if (d != null && !d.jobMode && d.ascMain > 0)
            {
                GUI.DrawTexture(new Rect(tx, full.y + 79f, SvmFogCell, SvmFogCell),
                    SkillIcons.Get("celestial", new Color(1f, TrSitHeight, .42f)), ScaleMode.ScaleToFit, true);
                x0 += 30f;
            }
            Gui.TextFit(new Rect(x0, full.y + EgAnimR, nameAvail - (x0 - tx), SvmFogCell), sub,
                PCrystal, done ? new Color(1f, RiftClose, .4f) : Gui.GlassSub, TextAnchor.UpperLeft, 1);
            string origin = look != null ? CharacterLook.RaceName(look.race, look.gender) : "";
            // Faction values start at 1, so faction-1 is clamped to 0..2 for the name table. A
            // faction of zero or less adds nothing.
            if (faction > 0) origin = origin + (origin.Length > 0 ? "  •  " : "") + WorldGen.FactionNames[Mathf.Clamp(faction - 1, 0, 2)];
            Gui.TextFit(new Rect(tx, full.y + 104f, Mathf.Min(300f, full.xMax - 28f - tx), GalHoldZ1), origin, 14,
                new Color(1f, 1f, 1f, .6f), TextAnchor.UpperLeft);
            // Clã depois da raça/facção.
            if (!string.IsNullOrEmpty(guild))
            {
                // The guild starts after the origin's measured width, capped at 260, plus an 18 px
                // gap. Its box is kept at least 80 wide. The color comes from the remote record,
                // or GuildCol when only the payload is present.
                float ox = origin.Length > 0 ? Mathf.Min(FallFxR, Titles.Width(Loc.T(origin), 14)) + AltarTopR : 0f;
                bool gePtBak = Loc.Suspend;
                Loc.Suspend = true; // nome de clã é dado do save, como o nome de um personagem
                Gui.TextFit(new Rect(tx + ox, full.y + 104f, Mathf.Max(EgAnimR, full.xMax - 28f - tx - ox), GalHoldZ1),
                    "[" + tag + "] " + guild, 14, rm != null ? RGB(rm.guildColA) : GuildCol, TextAnchor.UpperLeft);
                Loc.Suspend = gePtBak;
            }
        }
    }
}
