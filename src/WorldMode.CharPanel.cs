/*
 * Draws the character panel and handles two chat commands. Each frame, the panel lays out a header
 * (name, class line, guild, power and gold), then a left column with either the five equipment
 * slots or the visual tab. A centre display follows, then a right column of live stats, summed
 * equipment bonuses, crafts, tools and owned classes. The left column picks the item the centre
 * shows in the same frame. The panel's state lives in the fields showChar, charTab, charSel,
 * showTitles and descStyle. FamilyChat sends one packet to each family member, and ShowHelp prints
 * the command list into the chat.
 */
using System.Text;
using UnityEngine;
using Unity.Netcode;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        void DrawCharPanel()
        {
            // A missing save closes the panel and returns before any layout, so every later line
            // can read Save without a null check.
            if (Save == null) { showChar = false; return; }
            // The style is cached in a field and built on the first draw, because it copies
            // GUI.skin, which Unity only exposes during OnGUI.
            if (descStyle == null)
            {
                descStyle = new GUIStyle(GUI.skin.label) { richText = true, wordWrap = true, fontSize = PEmber, fontStyle = FontStyle.Bold };
                descStyle.normal.textColor = new Color(0.92f, 0.92f, 0.96f);
            }
            // The panel is a fixed 1600x900 box centred on Gui.W and Gui.H; for example, 1920x1080
            // puts its corner at (160, 90).
            Rect p = new Rect(Gui.W / 2f - 800f, Gui.H / 2f - 450f, 1600f, 900f);
            Gui.GlassPanel(p, 22f);
            Vector2 m = Event.current.mousePosition;
            // The weapon index is clamped to 0..41 before it indexes WeaponRegistry.Names, but
            // weaponEquip is still length-checked on its own, and 0 is passed to FindItem when it
            // is too short.
            int w = Mathf.Clamp(Save.weapon, 0, 41);
            Item hand = Save.FindItem(Save.weaponEquip != null && w < Save.weaponEquip.Length ? Save.weaponEquip[w] : 0);
            // The ascended flag adds the star to the class line and turns it gold.
            bool asc = Save.IsAscended(w);

            // === Cabeçalho (medalha + título da classe) ===
            Rect medal = new Rect(p.x + 32, p.y + 26, 76, 76);
            Gui.LevelBadge(medal, Save.level);
            // An empty or null name falls back to "Herói"; the same string is reused later for the
            // title plate under the preview.
            string who = string.IsNullOrEmpty(Save.charName) ? "Herói" : Save.charName;
            Gui.TextFit(new Rect(medal.xMax + AltarTopR, medal.y + 2, ReviveWait, CorruptDonutOuter), who, 34, Color.white, TextAnchor.UpperLeft, 2);
            // The ascension tree is only consulted outside job mode; -1 means no ascension class,
            // which leaves three cases for the class line: job, ascension class, or plain weapon
            // class.
            int asClass = JobMode ? -1 : AscensionTree.Active(Save);
            string classStr;
            // In job mode the gender flag is true only when a look exists with gender 1, and the
            // line shows the job level rather than a weapon level.
            if (JobMode) classStr = Jobs.Name(Save.job, Save.look != null && Save.look.gender == 1) + "  •  " + WeaponRegistry.Names[w] + "  •  nível de classe " + Save.jobLevel;
            else if (asClass >= 0) classStr = AscensionTree.AscClassName(asClass) + "  •  Nv " + AscensionTree.ShownLevel(Save, asClass) + "  •  em mãos: " + WeaponRegistry.Names[w];
            else classStr = WeaponRegistry.ClassName(w) + "  •  " + WeaponRegistry.Names[w] + "  •  nível " + Save.WeaponLevel(w) + (asc ? "  ★ ASCENDIDA" : "");
            float cx = medal.xMax + AltarTopR;
            // When an ascension class is active, a celestial icon is drawn first and cx moves 32
            // px right, so the class text starts after it.
            if (asClass >= 0) { GUI.DrawTexture(new Rect(cx, medal.y + CorruptCrossL, 26, 26), SkillIcons.Get("celestial", new Color(1f, TrSitHeight, 0.42f)), ScaleMode.ScaleToFit, true); cx += 32; }
            // The text turns gold for either an ascended weapon or an active ascension class;
            // otherwise it uses the subdued glass colour.
            Gui.TextFit(new Rect(cx, medal.y + CorruptCrossL, TerrSubR, 26), classStr, PStar, (asc || asClass >= 0) ? new Color(1f, RiftClose, 0.4f) : Gui.GlassSub, TextAnchor.UpperLeft, 1);
            if (!string.IsNullOrEmpty(Save.guildName))
                Gui.TextFit(new Rect(medal.xMax + AltarTopR, medal.y + ExploreRadius, ReviveWait, 22), "[" + Save.guildTag + "] " + Save.guildName, 15, new Color(1f, 1, 1, RollTime), TextAnchor.UpperLeft, 1);

            // poder + ygras (à direita)
            float posW = 210f, orbX = 74f, icW = TunnelCeil;
            // The gold box is anchored to the right edge, and the power box sits to its left with
            // an icW gap.
            Rect oF = new Rect(p.xMax - RnSpacing - posW, p.y + 26, posW, orbX);
            Rect oP = new Rect(oF.x - icW - posW, oF.y, posW, orbX);
            // Rect equality tells the two boxes apart inside the loop, so the power box gets the
            // stronger frame alpha (0.55 against 0.35).
            foreach (Rect o in new Rect[] { oP, oF })
            {
                Gui.RoundRect(o, new Color(0, 0, 0, 0.28f), FarCell);
                Gui.RoundFrame(o, new Color(1, 0.82f, 0.4f, o == oP ? 0.55f : 0.35f), 1.5f, FarCell);
            }
            Gui.Text(new Rect(oP.x + FarCell, oP.y + 10, posW - 32, AltarTopR), "PODER", PHay, Gui.GlassSub);
            MapIcons.Glyph(new Rect(oP.x + FarCell, oP.y + GlHalf, SvmFogCell, SvmFogCell), "star", Gui.Accent);
            Gui.TextFit(new Rect(oP.x + 48, oP.y + 30, posW - 62, GlHalf), Save.PowerLevel().ToString("N0"), 28, Gui.Accent, TextAnchor.MiddleLeft, 2);
            Gui.Text(new Rect(oF.x + FarCell, oF.y + 10, posW - 32, AltarTopR), "YGRAS", PHay, Gui.GlassSub);
            Gui.Gold(new Rect(oF.x + FarCell, oF.y + TrSpeed, posW - 32, 30), Save.gold, FounderTitle, TextAnchor.UpperLeft);
            // Closing returns at once, so nothing below is drawn in the frame the button is
            // pressed.
            if (Gui.GlassClose(new Rect(p.xMax - 66, p.y + 26, GlHalf, GlHalf))) { showChar = false; return; }
            Gui.Text(new Rect(p.xMax - 92, p.y + 68, ExploreRadius, GlHalf), "C / Esc", 12, Gui.GlassHint, TextAnchor.UpperCenter);

            // === abas + listas ===
            float ty = p.y + EgCell;
            // The left column is 400 px wide and runs down to 28 px above the panel bottom; its
            // height also sizes the centre and right columns.
            Rect cols = new Rect(p.x + 30, ty, 400f, p.yMax - ty - 28);
            // Two tabs on a 166 px stride; a click only counts when the tab is not already active,
            // so re-clicking plays no sound.
            for (int t = 0; t < 2; t++)
            {
                Rect tb = new Rect(cols.x + t * 166, cols.y - 6, 156, 32);
                bool on = charTab == t, th = tb.Contains(m);
                Gui.RoundRect(tb, on ? new Color(CharSec.r, CharSec.g, CharSec.b, 0.22f) : new Color(1, 1, 1, th ? 0.10f : 0.04f), 12);
                if (on) Gui.RoundFrame(tb, new Color(CharSec.r, CharSec.g, CharSec.b, 0.8f), 1.4f, 12);
                Gui.Text(tb, t == 0 ? "EQUIPAMENTO" : "VISUAL", 15, on ? Color.white : Gui.GlassSub, TextAnchor.MiddleCenter, 1);
                if (GUI.Button(tb, GUIContent.none, GUIStyle.none) && !on) { charTab = t; Sfx.Play(Snd.Click); }
            }
            // Labels match slot order: indices 0..3 are armour from Save.equip and index 4 is the
            // held weapon.
            string[] ns = { "Cabeça", "Peitoral", "Pernas", "Costas", "Arma" };
            Item shown = null;
            // The visual tab returns the item to preview; in the equipment tab, shown is set only
            // while the mouse is over a filled row.
            if (charTab == 1) shown = DrawVisualColumn(cols, m);
            else for (int i = 0; i < 5; i++)
            {
                // Armour slots look up Save.equip by uid, while the weapon slot reuses hand,
                // resolved once from weaponEquip at the top.
                Item it = i < 4 ? Save.FindItem(Save.equip[i]) : hand;
                Rect r = new Rect(cols.x, cols.y + TrSpeed + i * 136, cols.width, 126);
                bool h = r.Contains(m);
                // charSel holds an item uid, and 0 stands for the weapon slot. So the weapon row
                // is selected when charSel is 0, and any row is selected when its uid matches.
                bool sel = it != null && (charSel == it.uid || (charSel == 0 && i == 4));
                Gui.GlassRow(r, h, sel, FarCell);
                Rect ic = new Rect(r.x + TunnelCeil, r.y + TunnelCeil, 98, 98);
                if (it != null)
                {
                    // The pulse runs from 0 to 1 and is phase-shifted by slot index so rows do not
                    // glow in step; the halo alpha swings between 0.14 and 0.24.
                    Color c = it.RarityColor; float pu = 0.5f + 0.5f * Mathf.Sin(Time.unscaledTime * 2 + i);
                    Gui.RoundRect(new Rect(ic.x - 5, ic.y - 5, ic.width + 10, ic.height + 10), new Color(c.r, c.g, c.b, 0.14f + 0.10f * pu), AltarTopR);
                    Gui.RoundFrame(new Rect(ic.x - 3, ic.y - 3, ic.width + 6, ic.height + 6), new Color(c.r, c.g, c.b, 0.8f), 2f, FarCell);
                }
                ItemIcons.Slot(ic, it, sel, false);
                Gui.Text(new Rect(ic.xMax + FarCell, r.y + TunnelCeil, 250, GalHoldZ1), ns[i], 14, Gui.GlassHint);
                if (it != null)
                {
                    Gui.TextFit(new Rect(ic.xMax + FarCell, r.y + TrSpeed, r.width - ic.width - CorruptCrossL, 30), it.name, PFine, it.RarityColor, TextAnchor.UpperLeft, 1);
                    Gui.TextFit(new Rect(ic.xMax + FarCell, r.y + 66, r.width - ic.width - CorruptCrossL, 22), RarityInfo.Name(it.rarity) + "  ·  nível " + it.level, 15, Gui.GlassSub, TextAnchor.UpperLeft, 0);
                    Gui.Text(new Rect(ic.xMax + FarCell, r.y + 90, CorruptNeed, 22), "Poder " + it.Score.ToString("N0"), 15, Gui.Accent, TextAnchor.UpperLeft, 1);
                    if (h) shown = it;
                    // Clicking the weapon row stores 0 instead of its uid, so the selection
                    // follows whichever weapon is in hand after a switch.
                    if (GUI.Button(r, GUIContent.none, GUIStyle.none)) { charSel = i == 4 ? 0 : it.uid; Sfx.Play(Snd.Click); }
                }
                else Gui.Text(new Rect(ic.xMax + FarCell, r.y + CorruptDonutOuter, 250, 28), "vazio", PStar, Gui.GlassHint);
            }

            // === Exibição da peça ===
            Rect fr = new Rect(cols.xMax + SvmFogCell, ty, 500, cols.height);
            // The centre display depends entirely on what the left column chose this frame, so
            // moving the mouse off a row returns it to the character preview.
            Item fi = shown;
            Gui.GlassInset(fr, GalHoldZ1);

            // The title list takes precedence over both previews whenever showTitles is set.
            if (showTitles) DrawTitleList(fr, m);
            else if (fi == null)
            {
                // SEM peça selecionada: mostra o boneco do próprio personagem com os equipamentos (passe o mouse numa peça para detalhar)
                Rect dr = new Rect(fr.x + GalHoldZ1, fr.y + 64, fr.width - CorruptDonutOuter, fr.height - EgShowR);
                Gui.RoundRect(new Rect(dr.x + 60, dr.y + 60, dr.width - 120, dr.height - 120), new Color(0.5f, 0.75f, 1f, 0.06f), 140);
                // The doll uses ShownGear for the four armour slots, but hand for the weapon.
                ItemPreview.DrawCharacter(dr, Save.look, Save.ShownGear(0), Save.ShownGear(1), Save.ShownGear(2), Save.ShownGear(3), hand);
                DrawTitlePicker(new Rect(fr.x + GalHoldZ1, fr.y + TunnelCeil, fr.width - CorruptDonutOuter, CorruptCrossL), m);
                if (IdlePoses.Enabled) DrawPosePicker(new Rect(fr.x + GalHoldZ1, dr.yMax - 50, fr.width - CorruptDonutOuter, 42), m);
                // Loc.Suspend is saved and restored around the plate, so the flag is only forced
                // on while the name plate is drawn.
                bool wasS = Loc.Suspend; Loc.Suspend = true;
                // The saved title is passed only if it is unlocked; otherwise -1 draws the plate
                // without one.
                Titles.Plate(new Vector2(fr.center.x, fr.yMax - TrSpeed), who, Color.white, Titles.Unlocked(Save, Save.title) ? Save.title : -1, 1f, FounderTitle, false);
                Loc.Suspend = wasS;
                Gui.Text(new Rect(fr.x + SvmFogCell, fr.yMax - 30, fr.width - 48, 22), "passe o mouse num item para ver de perto", PHay, Gui.GlassHint, TextAnchor.UpperCenter);
            }
            else
            {
                Color glow = fi.RarityColor;
                Rect dr = new Rect(fr.x + 30, fr.y + GalHoldZ1, fr.width - 60, LumberRegrow);
                float pu = 0.5f + 0.5f * Mathf.Sin(Time.unscaledTime * 1.6f);
                // The glow alpha swings between 0.07 and 0.12 with a slower pulse than the slot
                // rows.
                Gui.RoundRect(new Rect(dr.x + CorruptDonutOuter, dr.y + CorruptDonutOuter, dr.width - EgAnimR, dr.height - EgAnimR), new Color(glow.r, glow.g, glow.b, 0.07f + 0.05f * pu), 120);
                ItemPreview.Draw(dr, fi, Save.look);
                Gui.TextFit(new Rect(fr.x + SvmFogCell, dr.yMax + 6, fr.width - 48, TrSpeed), fi.name, 25, glow, TextAnchor.UpperCenter, 2);
                var sty = new GUIStyle(descStyle) { fontSize = 16, alignment = TextAnchor.UpperCenter };
                // Items that belong to a style set skip Describe and show a fixed appearance text
                // with the owned piece count out of 4.
                StyleSets.Def sd = StyleSets.Find(StyleSets.SetOf(fi)); // aparência de conjunto: SÓ visual
                string desc = sd == null ? fi.Describe(Save)
                    : "Aparência  ·  conjunto " + sd.name + "\nSó visual: veste por cima da sua armadura e não muda os atributos.\nPeças do conjunto: " + StyleSets.OwnedCount(Save, sd.id) + " / 4";
                Gui.L(new Rect(fr.x + 30, dr.yMax + 46, fr.width - 60, fr.yMax - (dr.yMax + 46) - 10), desc, sty);
            }

            // === Atributos + ofícios (direita) ===
            Rect sr = new Rect(fr.xMax + SvmFogCell, ty, p.xMax - fr.xMax - 54, cols.height);
            // Half is the width of one of two columns separated by a FarCell gap; the stat,
            // attribute and craft grids all use it.
            float sy = sr.y, half = (sr.width - FarCell) / 2f;
            Gui.Text(new Rect(sr.x, sy, 300, 26), "STATUS", PEmber, CharSec, TextAnchor.UpperLeft, 1);
            sy += 30;
            // Stats come from the live fighter, not the save; when player is null, every value
            // shows "-".
            Fighter pl = player;
            string hpStr = pl != null ? Mathf.CeilToInt(pl.hp) + " / " + Mathf.CeilToInt(pl.maxHp) : "-";
            string[] sn = { "Vida", "Dano", "Defesa", "Crítico", "Vel. de ataque", "Recarga", "Velocidade", "Roubo de vida" };
            // Defence is 1 - TakenOut (for example, 0.8 shows 20%), and cooldown is 1 -
            // cooldownMult*CdrOut (0.9 and 0.9 give 0.81, shown as "-19%").
            string[] sv =
            {
                hpStr,
                pl != null ? Pct(pl.DmgOut) : "-",
                pl != null ? Mathf.RoundToInt((1f - pl.TakenOut) * 100f) + "%" : "-",
                pl != null ? Mathf.RoundToInt(pl.CritOut * 100f) + "%" : "-",
                pl != null ? "x" + pl.AtkSpeedOut.ToString("0.00") : "-",
                pl != null ? "-" + Mathf.RoundToInt((1f - pl.cooldownMult * pl.CdrOut) * 100f) + "%" : "-",
                pl != null ? Pct(pl.MoveOut) : "-",
                pl != null ? Mathf.RoundToInt(pl.StealOut * 100f) + "%" : "-"
            };
            for (int i = 0; i < sn.Length; i++)
            {
                // Two-column grid: i%2 picks the column and i/2 the row, on a 34 px pitch, so
                // eight entries fill four rows.
                Rect sRow = new Rect(sr.x + i % 2 * (half + FarCell), sy + i / 2 * 34, half, 30);
                Gui.GlassRow(sRow, false, false, 10f);
                Gui.Text(new Rect(sRow.x + 12, sRow.y + 5, half - SvmFogCell, 22), sn[i], 15, Gui.GlassSub);
                Gui.Text(new Rect(sRow.x + 12, sRow.y + 4, half - SvmFogCell, 22), sv[i], 16, Color.white, TextAnchor.UpperRight, 1);
            }
            sy += EgShowR;
            // Job mode replaces every section below with the job attributes and class row, then
            // returns.
            if (JobMode)
            {
                sy = DrawJobAttributes(sr, sy);
                DrawJobClassRow(sr, sy);
                return;
            }

            Gui.Text(new Rect(sr.x, sy, 400, 26), "ATRIBUTOS DO EQUIPAMENTO", PEmber, CharSec, TextAnchor.UpperLeft, 1);
            sy += 30;
            // Raw item fractions are summed over the same five slots as the left column, then
            // shown as rounded percentages; def is labelled as damage taken, hence the minus sign.
            float atk = 0f, hp = 0f, def = 0f, crit = 0f, aspd = 0f, spd = 0f, cdr = 0f, skill = 0f;
            for (int i = 0; i < 5; i++)
            {
                Item eq = i < 4 ? Save.FindItem(Save.equip[i]) : hand;
                if (eq == null) continue;
                atk += eq.atk; hp += eq.hp; def += eq.def; crit += eq.crit;
                aspd += eq.aspd; spd += eq.speed; cdr += eq.cdr; skill += eq.skill;
            }
            string[] an = { "Dano", "Vida", "Dano recebido", "Crítico", "Vel. de ataque", "Velocidade", "Recarga", "Inteligência" };
            string[] av =
            {
                "+" + Mathf.RoundToInt(atk * 100f) + "%",
                "+" + Mathf.RoundToInt(hp * 100f) + "%",
                "-" + Mathf.RoundToInt(def * 100f) + "%",
                "+" + Mathf.RoundToInt(crit * 100f) + "%",
                "+" + Mathf.RoundToInt(aspd * 100f) + "%",
                "+" + Mathf.RoundToInt(spd * 100f) + "%",
                "-" + Mathf.RoundToInt(cdr * 100f) + "%",
                "+" + Mathf.RoundToInt(skill * 100f) + "%"
            };
            for (int i = 0; i < an.Length; i++)
            {
                Rect aRow = new Rect(sr.x + i % 2 * (half + FarCell), sy + i / 2 * 34, half, 30);
                Gui.GlassRow(aRow, false, false, 10f);
                Gui.Text(new Rect(aRow.x + 12, aRow.y + 5, half - SvmFogCell, 22), an[i], 15, Gui.GlassSub);
                Gui.Text(new Rect(aRow.x + 12, aRow.y + 4, half - SvmFogCell, 22), av[i], 16, Gui.Accent, TextAnchor.UpperRight, 1);
            }
            sy += EgShowR;

            Gui.Text(new Rect(sr.x, sy, 400, 26), "OFÍCIOS", PEmber, CharSec, TextAnchor.UpperLeft, 1);
            sy += 30;
            // Each craft caps at level 50, and each takes its XP requirement from its own system
            // for the current level.
            CraftRow(new Rect(sr.x, sy, half, 54), "Ferreiro", Save.smithLevel, 50, Save.smithXp, SmithBook.XpNeed(Save.smithLevel), new Color(1f, 0.62f, NarrOut));
            CraftRow(new Rect(sr.x + half + FarCell, sy, half, 54), "Mestre de Runas", Save.runeLevel, 50, Save.runeXp, RuneCraft.XpNeed(Save.runeLevel), new Color(RollTime, 0.55f, 1f));
            sy += 60;
            CraftRow(new Rect(sr.x, sy, half, 54), "Mineração", Save.mineLevel, 50, Save.mineXp, MineXpNeed(Save.mineLevel), new Color(0.78f, 0.72f, 0.66f));
            CraftRow(new Rect(sr.x + half + FarCell, sy, half, 54), "Lenhador", Save.lumberLevel, 50, Save.lumberXp, LumberXpNeed(Save.lumberLevel), new Color(0.55f, 0.82f, GlBallR));
            sy += 60;

            Rect mr = new Rect(sr.x, sy, half, 30);
            Gui.GlassRow(mr, false, false, 10f);
            Gui.Text(new Rect(mr.x + 12, mr.y + 5, half - SvmFogCell, 22), "Mercador", 15, Gui.GlassSub);
            Gui.Text(new Rect(mr.x + 12, mr.y + 4, half - SvmFogCell, 22), IsMerchant ? "liberado" : "não", 16, IsMerchant ? new Color(0.55f, 1f, 0.6f) : Gui.GlassHint, TextAnchor.UpperRight, 1);

            Rect tr = new Rect(sr.x + half + FarCell, sy, half, 30);
            Gui.GlassRow(tr, false, false, 10f);
            Texture2D pickIcon = ToolIcon(false, Save.pickaxe);
            Texture2D axeIcon = ToolIcon(true, Save.axe);
            if (pickIcon != null) GUI.DrawTexture(new Rect(tr.x + 10, tr.y + 4, 22, 22), pickIcon, ScaleMode.ScaleToFit);
            if (axeIcon != null) GUI.DrawTexture(new Rect(tr.x + TrSpeed, tr.y + 4, 22, 22), axeIcon, ScaleMode.ScaleToFit);
            // Tool tiers are clamped to 0..6 before indexing ToolMetal; the icons are skipped when
            // ToolIcon returns null.
            Gui.TextFit(new Rect(tr.x + 62, tr.y + 4, half - 74, 22), ToolMetal[Mathf.Clamp(Save.pickaxe, 0, 6)] + " / " + ToolMetal[Mathf.Clamp(Save.axe, 0, 6)], 15, Color.white, TextAnchor.UpperRight, 1);
            sy += CorruptCrossL;

            Gui.Text(new Rect(sr.x, sy, 400, 26), "CLASSES", PEmber, CharSec, TextAnchor.UpperLeft, 1);
            sy += 30;
            float cw = (sr.width - FarCell) / 3f;
            int shownClasses = 0;
            // Only owned, non-removed classes are listed, three per row. The loop stops at the
            // first cell that would cross the column bottom, so later classes are not drawn.
            foreach (int wi in WeaponRegistry.ClassicAll)
            {
                if (!Save.OwnsWeapon(wi) || WeaponRegistry.Removed(wi)) continue;
                Rect cr = new Rect(sr.x + shownClasses % 3 * (cw + 8), sy + shownClasses / 3 * AscMax, cw, 26);
                if (cr.yMax > sr.yMax) break;
                bool ca = Save.IsAscended(wi);
                // The held weapon's class row is drawn selected with white text.
                Gui.GlassRow(cr, false, wi == w, 8f);
                Gui.TextFit(new Rect(cr.x + 8, cr.y + 4, cw - 54, GalHoldZ1), WeaponRegistry.Names[wi], 14, wi == w ? Color.white : Gui.GlassSub, TextAnchor.UpperLeft, 0);
                Gui.Text(new Rect(cr.x + 8, cr.y + 3, cw - FarCell, GalHoldZ1), (ca ? "★ " : "") + Save.WeaponLevel(wi), 15, ca ? new Color(1f, RiftClose, 0.4f) : Color.white, TextAnchor.UpperRight, 1);
                shownClasses++;
            }
            // The placeholder takes the first row's position, since nothing else was drawn there.
            if (shownClasses == 0)
                Gui.Text(new Rect(sr.x, sy, sr.width, SvmFogCell), "nenhuma classe ainda", 15, Gui.GlassHint);
        }

        // Texto do bônus em porcentagem a partir de um multiplicador
        static string Pct(float mult)
        {
            // The multiplier becomes a signed bonus: 1.25 gives "+25%", while 0.9 gives -10 and
            // only gets the minus from the number itself.
            int v = Mathf.RoundToInt((mult - 1f) * 100f);
            return (v >= 0 ? "+" : "") + v + "%";
        }

        // Uma barra de nível de ofício
        static void CraftRow(Rect r, string name, int lv, int max, int xp, int need, Color c)
        {
            Gui.GlassRow(r);
            Gui.Text(new Rect(r.x + 12, r.y + 6, r.width - SvmFogCell, 22), name, 15, Gui.GlassSub);
            // At or above max, the label adds "(máx.)".
            Gui.Text(new Rect(r.x + 12, r.y + 5, r.width - SvmFogCell, 22), "nível " + lv + (lv >= max ? " (máx.)" : ""), 16, Color.white, TextAnchor.UpperRight, 1);
            // The bar is full at max; otherwise it shows xp/need, with need floored at 1 so 0
            // cannot divide and the ratio clamped to 0..1 (xp 30 of 120 gives 0.25).
            Gui.Bar(new Rect(r.x + 12, r.y + TrSpeed, r.width - SvmFogCell, 8), lv >= max ? 1f : Mathf.Clamp01((float)xp / Mathf.Max(1, need)), c);
        }

        // --- /family: chat privado da família (cônjuge, pais, herdeiros) ---
        void FamilyChat(string text)
        {
            // Null text becomes empty before trimming, so whitespace-only input falls into the
            // usage hint.
            text = (text ?? "").Trim();
            // The checks run in order (empty text, no family, then offline), and each one answers
            // in chat and sends nothing.
            if (text.Length == 0) { AddChat("Sistema", "Use: /family mensagem", Gui.Electric); return; }
            if (Save.family == null || Save.family.Count == 0) { AddChat("Família", "Você ainda não tem família. Case na Catedral de Himmelstor ou aceite um convite de família.", FamilyCol); return; }
            if (!WorldNet.Online) { AddChat("Família", "O chat da família precisa do servidor online.", FamilyCol); return; }
            // famQuiet is rebuilt on every send with the lowercased name of each recipient.
            famQuiet.Clear(); string me = Save.charName ?? "", msg = text;
            // Empty entries and the sender's own name are skipped.
            foreach (var nm in Save.family) if (!string.IsNullOrEmpty(nm) && nm != me)
                {
                    famQuiet.Add(nm.ToLowerInvariant());
                    // One packet of type 59, carrying sender and text, goes to each member by
                    // name.
                    WorldNet.I.SendToName(nm, Pack(59, w => { w.Write(me); w.Write(msg); }));
                }
            // The sender sees a local echo instead of a packet sent back to themselves.
            AddChat("Família] [" + me, text, FamilyCol);
        }

        // --- /help: lista dos comandos do chat ---
        void ShowHelp()
        {
            // Lines print in a fixed order; colour S marks general commands and T marks the
            // ascension-style gold headers.
            Color S = Gui.Electric, T = new Color(1f, TrSitHeight, 0.42f);
            AddChat("Ajuda", "══════ COMANDOS DO CHAT ══════", T);
            AddChat("Conversa", "/w Nome msg  (ou /s) sussurrar  •  /r msg responder o último sussurro", WhisperCol);
            AddChat("Conversa", "/p msg  ou  /party msg  ou  /grupo msg  -  chat do grupo", PartyCol);
            AddChat("Conversa", "/g msg  ou  /guild msg  ou  /guilda msg  -  chat da guilda", GuildCol);
            AddChat("Conversa", "/f msg  ou  /family msg  ou  /familia msg  -  chat da família", FamilyCol);
            AddChat("Social", "/convidar Nome (grupo)  •  /sairgrupo  •  /amigo Nome  •  /social ou /guilda (painel social)", S);
            AddChat("Personagem", "/sentar (assento mais perto)  •  Insert: sentar no chão", S);
            var emo = new StringBuilder();
            // Only owned emotes are listed, each prefixed with "/" and separated by single spaces;
            // with none owned, the line reads "nenhum ainda".
            for (int e = 0; e < Emotes.All.Length; e++)
                if (EmoteOwned(e)) { if (emo.Length > 0) emo.Append(' '); emo.Append('/').Append(Emotes.All[e].cmd); }
            AddChat("Emotes", (emo.Length > 0 ? emo.ToString() : "nenhum ainda") + "   •   L roda de emotes  •  F5-F8 atalhos", new Color(1f, RollTime, 0.35f));
            // The GM command lines are printed only when the client is flagged as GM.
            if (WorldNet.IsGM) AddChat("GM", "/gm mensagem  -  aviso em destaque para todos os jogadores", GmGold);
            if (WorldNet.IsGM) AddChat("GM", "/chaves 10  -  gera chaves de acesso aos testes (copiadas para a área de transferência)", GmGold);
            AddChat("Ajuda", "/help ou /ajuda: esta lista  •  Esc > GUIA DO JOGO explica todos os sistemas", T);
            AddChat("Teclas", "I inventário  •  K árvore (e aba ASCENSÃO)  •  M mapa  •  P companheiros  •  O social  •  Y ver loja de mercador  •  F interagir  •  Enter chat", S);
        }
    }
}
