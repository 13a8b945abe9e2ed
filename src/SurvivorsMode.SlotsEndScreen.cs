/*
 * Draws the in-run IMGUI overlays for the survivors mode. These are the dash-charge boxes, passive
 * stat chips, the ultimate or skill slot, the weapon/rune/crystal slot grid, the level-up, chest
 * and shrine card picker, the offline pause menu and the end-of-run stat row. Each method reads
 * shared run state such as player, weapons, runes, crystalSlots and offer, and draws through the
 * Gui helpers. A few fields cache values between frames: the ultimate icon keyed by weapon id, the
 * level strings in lvNums, and the end-screen strings keyed by endKey. Picking a card, by click or
 * by keys 1–4, calls Choose and stops drawing for that pass.
 */
using Newtonsoft.Json;
using Unity.Collections;
using Unity.Netcode;
using Unity.Services.Authentication;
using Unity.Services.Core;
using Unity.Services.Leaderboards;
using Unity.Services.Leaderboards.Models;
using Unity.Services.Multiplayer;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using SGRandom = System.Random;

namespace SelvaNex
{
    public partial class SurvivorsMode : MonoBehaviour
    {
        /// <summary>
        /// One 34px box per maximum charge, laid out every 42px from at.x and vertically centred on
        /// at.y. Boxes below the current count are lit, the box at index `have` shows recharge
        /// progress, and later boxes stay dim. For example, max 3 and have 1 draws a lit box, a
        /// filling box and an empty box.
        /// </summary>
        void DrawDashCharges(Vector2 at)
        {
            int maxCh = player.dodgeMaxCharges;
            // With no charge capacity nothing is drawn, not even the SHIFT label.
            if (maxCh <= 0) return;
            int have = player.dodgeCharges; float rech = player.DodgeChargeFrac;
            for (int i = 0; i < maxCh; i++)
            {
                var sr = new Rect(at.x + i * 42f, at.y - 17f, 34f, 34f);
                bool on = i < have;
                Gui.RoundRect(new Rect(sr.x - 2, sr.y - 2, sr.width + 4, sr.height + 4), HudInk, 10);
                Gui.RoundRect(sr, new Color(0.04f, 0.07f, 0.12f, FluidMove), 9);
                if (on) Gui.RoundRect(sr, new Color(DashCol.r, DashCol.g, DashCol.b, 0.32f), 9);
                else if (i == have)
                {
                    // The recharge fill is the 30px inner height scaled by DodgeChargeFrac and
                    // grows up from the bottom edge, so 0.5 gives 15px. Fills of 1px or less are
                    // skipped.
                    float f = (sr.height - 4f) * rech;
                    if (f > 1f) Gui.RoundRect(new Rect(sr.x + 2, sr.yMax - 2 - f, sr.width - 4, f), new Color(DashCol.r, DashCol.g, DashCol.b, 0.22f), 6);
                }
                Gui.RoundFrame(sr, on ? DashCol : new Color(1, 1, 1, 0.22f), on ? 1.8f : 1f, 9);
                Icon(new Rect(sr.center.x - 10f, sr.center.y - 10f, 20f, 20f), "boot", on ? Color.white : new Color(1, 1, 1, 0.30f));
            }
            // The label spans the whole row, so 3 charges give a 126px-wide centred caption.
            Gui.Text(new Rect(at.x, at.y + 18f, maxCh * 42f, 16f), "SHIFT", 11, HudSub, TextAnchor.MiddleCenter);
        }
        /// <summary>
        /// Works in two passes over every stat index: it first counts stats with a level above zero
        /// to size the chips, then draws only those chips left to right with 3px gaps.
        /// </summary>
        void DrawPassiveChips(Rect r)
        {
            int n = 0; for (int i = 0; i < StatNames.Length; i++) if (Lv((SStat)i) > 0) n++;
            if (n == 0) { Gui.Text(r, "Passivas aparecem aqui", 12, new Color(1, 1, 1, 0.35f), TextAnchor.MiddleLeft); return; }
            // Chip side is the smaller of the row height and an equal share of the width after
            // gaps. For example, width 200, height 40 and 5 stats give (200 - 12) / 5 = 37.6.
            float cw = Mathf.Min(r.height, (r.width - (n - 1) * 3f) / n), x = r.x; var m = Event.current.mousePosition;
            for (int i = 0; i < StatNames.Length; i++)
            {
                var s = (SStat)i; int lv = Lv(s);
                if (lv <= 0) continue;
                Color c = StatColor(s);
                var cr = new Rect(x, r.y + (r.height - cw) / 2f, cw, cw);
                Gui.RoundRect(cr, new Color(c.r * 0.25f, c.g * 0.25f, c.b * 0.30f, 0.9f), 5);
                Gui.RoundFrame(cr, new Color(c.r, c.g, c.b, 0.8f), 1f, 5);
                Icon(new Rect(cr.x + cw * 0.18f, cr.y + cw * 0.10f, cw * 0.64f, cw * 0.64f), StatGlyph(s), c);
                // The chip's bottom edge is split into one bar per cap level, and bars up to the
                // current level take the stat colour. With cw 37.6 and cap 5, seg is 6.72 and each
                // bar is 5.72 wide.
                int mx = StatCap(s); float seg = (cw - 4f) / mx;
                for (int k = 0; k < mx; k++) Gui.Rect(new Rect(cr.x + 2 + k * seg, cr.yMax - 3, Mathf.Max(1, seg - 1), 2), k < lv ? c : new Color(1f, 1f, 1f, 0.15f));
                // The hover label uses the same index i that was cast to SStat, so StatNames must
                // follow the enum order.
                if (cr.Contains(m)) Gui.Text(new Rect(cr.x - 100, cr.y - 24, MiniSize + cw, 20), StatNames[i], 14, Color.white, TextAnchor.MiddleCenter, 2);
                x += cw + 3f;
            }
        }
        /// <summary>
        /// The fourth ability is either a cooldown skill (RIsSkill) or the Ultimate meter, and both
        /// modes are reduced to a 0–1 progress value and a ready flag that drive the same round
        /// slot.
        /// </summary>
        void DrawUltSlot(Rect r)
        {
            var t = Time.unscaledTime; var w = player.weapon;
            if (w == null) return;
            bool skill = w.RIsSkill; // o #4 de cada personagem pode ser HABILIDADE de cooldown. Senão, é a aura Ultimate.
            // For a skill, progress is 1 minus remaining over total cooldown, with the total
            // floored at 0.1 so it never divides by zero; 3s left of 12 gives 0.75. For the
            // Ultimate, the 0–100 meter becomes a fraction, so 40 gives 0.4.
            float prog = skill ? 1f - Mathf.Clamp01(w.rCooldown / Mathf.Max(0.1f, w.RCooldownMax)) : Mathf.Clamp01(player.ult / 100f);
            bool ready = skill ? (w.rCooldown <= 0f) : player.UltReady;
            Color hot = Gui.Accent;
            float rr = r.width * 0.5f;
            // The icon is rebuilt only when weaponId changes or the cached texture reads as null
            // through Unity's Object comparison. It comes from the fourth ability name when there
            // is one, and otherwise from the chosen weapon's icon.
            if (ultIconFor != player.weaponId || (Object)ultIconTex == null) { ultIconFor = player.weaponId; var nm = w.AbilityNames; ultIconTex = nm != null && nm.Length > 3 ? SkillIcons.Get(nm[3], hot) : null; if ((Object)ultIconTex == null) ultIconTex = WeaponIcon(chosenWeapon); }
            // pulse swings between 0 and 1 at 5 rad/s, and glow jumps to 1 at ultReadyT and fades
            // to 0 over about 0.67s.
            float pulse = 0.5f + 0.5f * Mathf.Sin(t * 5f), glow = Mathf.Clamp01(1f - (t - ultReadyT) * 1.5f);
            if (ready) Gui.RadialGlow(new Rect(r.x - 22, r.y - 22, r.width + 44, r.height + 44), new Color(hot.r, hot.g, hot.b, 0.35f + 0.25f * pulse + 0.40f * glow));
            Gui.RoundRect(new Rect(r.x, r.y + 3, r.width, r.height), new Color(0, 0, 0, 0.35f), rr);
            Gui.RoundRect(r, new Color(AuraDmgPerTier, 0.04f, 0.09f, 0.9f), rr);
            float fill = r.height * prog;
            // The fill is clipped by a group covering the bottom `fill` pixels, and a full-size
            // rounded rect is drawn at y = fill - height inside it so its rounded bottom shows.
            // Height 80 at progress 0.25 gives a 20px group with the rect at y -60.
            if (fill > 0.5f) { GUI.BeginGroup(new Rect(r.x, r.yMax - fill, r.width, fill)); Gui.RoundRect(new Rect(0, fill - r.height, r.width, r.height), new Color(hot.r, hot.g, hot.b, ready ? 0.42f : 0.26f), rr); GUI.EndGroup(); }
            // The texture is drawn only on Repaint, and GUI.color is restored afterwards so the
            // grey tint for the not-ready state does not leak into later controls.
            if ((Object)ultIconTex != null && Event.current.type == EventType.Repaint)
            {
                Color was = GUI.color;
                GUI.color = ready ? Color.white : new Color(0.62f, 0.62f, 0.68f, 0.95f);
                GUI.DrawTexture(new Rect(r.x + r.width * 0.2f, r.y + r.height * 0.2f, r.width * UltPerHit, r.height * UltPerHit), ultIconTex, ScaleMode.ScaleToFit, true);
                GUI.color = was;
            }
            Gui.RoundFrame(r, ready ? new Color(hot.r, hot.g, hot.b, 0.7f + 0.3f * pulse) : new Color(1, 1, 1, 0.30f), ready ? PadReach : 1.4f, rr);
            Gui.RoundFrame(new Rect(r.x - 4, r.y - 4, r.width + 8, r.height + 8), new Color(HudGold.r, HudGold.g, HudGold.b, 0.35f), 1f, rr + 4);
            // While not ready, the slot shows the remaining cooldown for a skill or the floored
            // meter percentage for the Ultimate.
            if (!ready) Gui.Text(new Rect(r.x, r.yMax - 30f, r.width, 20f), skill ? Gui.CdText(w.rCooldown) : PctText(Mathf.FloorToInt(player.ult)), 14, Color.white, TextAnchor.MiddleCenter, 2);
            var badge = new Rect(r.xMax - 24, r.yMax - 24, 24, 24);
            if (ready) Gui.SoftGlow(badge, new Color(1, 1, 1, 0.35f * pulse), 6);
            Gui.KeyCap(badge, "R");
            if (ready) Gui.Text(new Rect(r.x - 20, r.y - 22, r.width + 40, 20), "PRONTA!", 14, new Color(hot.r, hot.g, hot.b, 0.75f + 0.25f * pulse), TextAnchor.MiddleCenter, 2);
        }
        /// <summary>
        /// Anchors a 250px column 30px from the right edge and 282px from the bottom, with three
        /// rows 90px apart: weapons, runes and crystals. Each row holds 58px slots every 64px, and
        /// unfilled positions get EmptySlot.
        /// </summary>
        void DrawSlots(float W, float H)
        {
            float x = W - 30f - 250f, y = H - 282f;
            SlotHeader(new Rect(x, y, 250, CamDistMax), "swords", "ARMAS", Gui.Accent);
            // The first weapon position always holds the class weapon at classLv, so the loop
            // offsets auto weapons by one slot.
            Slot(new Rect(x, y + 22, 58, 58), WeaponRegistry.NameOf(chosenWeapon), classLv, WeaponMaxLv, Gui.Accent, WeaponIcon(chosenWeapon)); // #1 = arma classe (Espada)
            for (int i = 0; i < 3; i++)
            {
                var sr = new Rect(x + (i + 1) * 64f, y + 22, 58, 58);
                // Only the first three auto weapons are drawn.
                if (i < weapons.Count) Slot(sr, WeaponNames[weapons[i].kind], weapons[i].lv, WeaponMaxLv, WeaponColors[weapons[i].kind], AutoIcon(weapons[i].kind));
                else EmptySlot(sr);
            }
            y += 90;
            SlotHeader(new Rect(x, y, 250, CamDistMax), "rune", RunesLabel, new Color(0.75f, 0.85f, 1f));
            for (int i = 0; i < 4; i++)
            {
                var sr = new Rect(x + i * 64f, y + 22, 58, 58);
                if (i < runes.Count) Slot(sr, RuneShort((byte)runes[i].el), runes[i].lv, RuneMax, Elements.Color(runes[i].el), null, "rune");
                else EmptySlot(sr);
            }
            y += 90;
            SlotHeader(new Rect(x, y, 250, CamDistMax), "gem", CrystalsLabel, new Color(1f, 0.75f, 0.95f));
            for (int i = 0; i < 4; i++)
            {
                var sr = new Rect(x + i * 64f, y + 22, 58, 58);
                if (i < crystalSlots.Count) { var cs = crystalSlots[i]; Slot(sr, CrystalNames[(int)cs.kind], cs.lv, CrystalMax, CrystalColors[(int)cs.kind], CrystalIcon((int)cs.kind)); }
                else EmptySlot(sr);
            }
        }
        /// <summary>
        /// Draws the header icon and label, then a thin divider from 100px in to the right edge at
        /// the header's vertical centre.
        /// </summary>
        static void SlotHeader(Rect r, string glyph, string label, Color c)
        {
            Icon(new Rect(r.x, r.y + 1, 15f, 15f), glyph, c);
            Gui.Text(new Rect(r.x + 20, r.y - 2, MiniSize, 20), label, 13, new Color(1, 1, 1, 0.75f), TextAnchor.MiddleLeft);
            Gui.Rect(new Rect(r.x + 100f, r.center.y, r.width - 100f, 1f), new Color(c.r, c.g, c.b, 0.25f));
        }
        /// <summary>
        /// A faint panel with a plus sign built from two 12x2 bars.
        /// </summary>
        static void EmptySlot(Rect r)
        {
            Gui.RoundRect(r, new Color(AuraMovePerTier, 0.035f, 0.08f, 0.35f), 10);
            Gui.RoundFrame(r, new Color(1, 1, 1, 0.12f), 1f, 10);
            Gui.Rect(new Rect(r.center.x - 6, r.center.y - 1, 12, 2), new Color(1, 1, 1, 0.12f));
            Gui.Rect(new Rect(r.center.x - 1, r.center.y - 6, 2, 12), new Color(1, 1, 1, 0.12f));
        }
        /// <summary>
        /// Layers a 3px drop shadow, dark base, colour tint, top-third highlight and frame. The
        /// centre shows the texture if given, else the glyph, else the first letter of name, which
        /// then needs at least one character.
        /// </summary>
        static void Slot(Rect r, string name, int lv, int max, Color c, Texture2D icon, string glyph = null)
        {
            Gui.RoundRect(new Rect(r.x, r.y + 3, r.width, r.height), new Color(0, 0, 0, 0.30f), 10);
            Gui.RoundRect(r, new Color(AuraMovePerTier, 0.035f, 0.08f, 0.70f), 10);
            Gui.RoundRect(new Rect(r.x + 3, r.y + 3, r.width - 6, r.height - 6), new Color(c.r, c.g, c.b, 0.14f), 8);
            Gui.RoundRect(new Rect(r.x + 3, r.y + 3, r.width - 6, r.height * 0.32f), new Color(1f, 1f, 1f, 0.06f), 8);
            Gui.RoundFrame(r, new Color(c.r, c.g, c.b, 0.9f), 1.6f, 10);
            var ic = new Rect(r.x + 9, r.y + 6, r.width - CamDistMax, r.height - 20);
            if (icon != null) { if (Event.current.type == EventType.Repaint) GUI.DrawTexture(ic, icon, ScaleMode.ScaleToFit, true); }
            else if (glyph != null) Icon(new Rect(ic.center.x - 14, ic.center.y - 14, 28, 28), glyph, c);
            else Gui.Text(ic, name.Substring(0, 1), 26, c, TextAnchor.MiddleCenter, 2);
            // Caps of 10 or less draw one pip per level, and caps above 5 use narrower pips.
            if (max <= 10) Pips(new Rect(r.x + 4, r.yMax - 12, r.width - 8, 8), lv, max, Color.Lerp(c, Color.white, 0.35f), max > 5 ? 3.5f : 5f);
            else
            {
                // Above a cap of 10, pips show the position inside the current block of ten.
                // Levels 1–10 map to 1–10, 11 maps to 1, 20 to 10 and 23 to 3, while level 0 or
                // less shows none.
                int pip = lv <= 0 ? 0 : lv - (lv - 1) / 10 * 10;
                Pips(new Rect(r.x + 4, r.yMax - 12, r.width - 8, 8), pip, 10, Color.Lerp(c, Color.white, 0.35f), 3.5f);
            }
            // The numeric corner tag appears only past level 1 and only for caps above 5.
            if (lv > 1 && max > 5)
            {
                var tag = new Rect(r.xMax - 22, r.y + 2, 20, 15);
                Gui.RoundRect(tag, new Color(0, 0, 0, UltPerHit), 6);
                Gui.Text(tag, LvNum(lv), 11, Color.white, TextAnchor.MiddleCenter);
            }
            // A gold outer ring marks a slot at or beyond its cap.
            if (lv >= max) Gui.RoundFrame(new Rect(r.x - 2, r.y - 2, r.width + 4, r.height + 4), new Color(1f, 0.85f, 0.4f, 0.55f), 1f, 12);
            if (r.Contains(Event.current.mousePosition)) Gui.Text(new Rect(r.x - MiniSize, r.y - PulseMax, r.width + MiniSize, 22), name, 15, Color.white, TextAnchor.MiddleRight, 2);
        }
        /// <summary>
        /// Level strings for indices inside lvNums are created once and reused, so repeated OnGUI
        /// passes do not allocate. Values outside the array get a new string each call.
        /// </summary>
        static string LvNum(int lv) { if (lv < 0 || lv >= lvNums.Length) return lv.ToString(); return lvNums[lv] ?? (lvNums[lv] = lv.ToString()); }

        /// <summary>
        /// The card type labels come from one of two tables chosen by Bagunca.
        /// </summary>
        static string[] CardKinds { get { return Bagunca ? BagCardKinds : ClassicCardKinds; } }

        /// <summary>
        /// Three variants share this screen: chest when chestPick is set, shrine when shrinePick is
        /// set without chestPick, and a normal level-up otherwise. All timing uses unscaled time
        /// measured from revealStart, so the animation does not depend on Time.timeScale.
        /// </summary>
        void DrawLevelUp()
        {
            var t = Time.unscaledTime; float age = t - revealStart;
            bool baú = chestPick, bell = shrinePick && !baú;
            // Backdrop, title and subtitle fade in over the first 0.25s.
            float intro = Mathf.Clamp01(age * 4f);
            Gui.Rect(new Rect(0, 0, Gui.W, Gui.H), new Color(0, 0, 0, (baú ? 0.62f : 0.55f) * intro));
            float cardsY = 270f;
            if (baú) DrawSunburst(new Vector2(Gui.W / 2f, cardsY + 165f), age);
            Color title = baú ? ChestGold : bell ? BlessCol : Gui.Accent;
            // The title starts at 1.3x size and shrinks to 1x by 0.25s, so size 52 goes from about
            // 68 down to 52.
            float pop = 1f + Mathf.Max(0f, 0.25f - age) * 1.2f;
            Gui.Text(new Rect(0, 150, Gui.W, 60), baú ? "BAÚ ABERTO!" : bell ? "O SINO TOCOU!" : "SUBIU DE NÍVEL!",
                Gui.QSize(Mathf.RoundToInt(52 * pop)), new Color(title.r, title.g, title.b, intro), TextAnchor.MiddleCenter, 3);
            Diamond(new Vector2(Gui.W / 2 - 260, 180), 8, new Color(title.r, title.g, title.b, intro));
            Diamond(new Vector2(Gui.W / 2 + 260, 180), 8, new Color(title.r, title.g, title.b, intro));
            string sub = baú ? "Escolha a sua recompensa  (1 - 4)" : bell ? "Escolha uma Bênção do Sino  (1 - " + offer.Count + ")"
                       : "Escolha uma melhoria  (1 - 4)";
            Gui.Text(new Rect(0, 212, Gui.W, 28), sub, 19, new Color(1, 1, 1, 0.8f * intro), TextAnchor.MiddleCenter);
            // The extra-pending-levels note is shown only for normal level-ups with more than one
            // level queued.
            if (!baú && !bell && pendingLevels > 1) Gui.Text(new Rect(Gui.W / 2f + 190f, 212, 240, 28), pendingText.Get(pendingLevels - 1), 19, Gui.Accent, TextAnchor.MiddleLeft);
            float cw = 300f, ch = 340f, gap = PulseMax;
            // Centres the row: the total width is count * 300 plus the gaps, and half of the
            // leftover screen width becomes the left margin.
            float sx = (Gui.W - (offer.Count * cw + (offer.Count - 1) * gap)) / 2f;
            var m = Event.current.mousePosition; bool allRevealed = true;
            for (int i = 0; i < offer.Count; i++)
            {
                var o = offer[i]; var r = new Rect(sx + i * (cw + gap), cardsY, cw, ch);
                float stagger = baú ? 0.25f : 0.05f, step = baú ? 0.16f : 0.07f, dur = baú ? 0.42f : 0.26f;
                // u is each card's reveal progress. On a chest, card i starts at 0.25 + 0.16i
                // seconds and takes 0.42s, so card 2 starts at 0.57s; otherwise cards start at
                // 0.05 + 0.07i and take 0.26s.
                float u = Mathf.Clamp01((age - stagger - i * step) / dur);
                if (u < 1f) allRevealed = false;
                // Width follows |cos(πu)|, so it is full at u = 0, zero at 0.5 and full again at
                // 1, which reads as a flip. The back face is drawn before 0.5 and the front after,
                // while the card rises 30px back to its resting position.
                float wdt = Mathf.Abs(Mathf.Cos(u * Mathf.PI));
                bool shown = u >= 0.5f; float rise = (1f - u) * 30f;
                var body = new Rect(r.center.x - r.width * wdt / 2f, r.y + rise, Mathf.Max(2, r.width * wdt), r.height);
                if (!shown)
                {
                    Color b = baú ? ChestGold : Gui.Accent;
                    Gui.RoundRect(body, new Color(b.r * 0.25f, b.g * 0.25f, b.b * 0.25f, 0.96f * intro), CamDistMax);
                    Gui.RoundFrame(body, new Color(b.r, b.g, b.b, intro), 2f, CamDistMax);
                    // Inner frame and "?" are drawn only once the back face is wider than 60px.
                    if (body.width > 60) { Gui.RoundFrame(new Rect(body.x + 10, body.y + 10, body.width - 20, body.height - 20), new Color(b.r, b.g, b.b, 0.35f * intro), 1f, 12f); Gui.Text(body, "?", 64, new Color(b.r, b.g, b.b, 0.8f * intro), TextAnchor.MiddleCenter, 2); }
                    continue;
                }
                // Hover lift is allowed only on fully revealed cards.
                bool hot = (u >= 1f) && r.Contains(m);
                if (hot) body.y -= 8;
                Color c = o.col;
                // Grade is clamped to 0–3 to index GradeColors, GradeNames and GradeBonusText.
                // Grades of 1 or more swap the glow and frame to the grade colour.
                int grade = Mathf.Clamp(o.grade, 0, 3);
                Color gcol = GradeColors[grade];
                bool decorate = grade >= 1;
                if (baú || decorate || hot)
                {
                    Color glow = decorate ? gcol : c;
                    Gui.SoftGlow(body, new Color(glow.r, glow.g, glow.b, (decorate ? 0.22f + 0.10f * grade : 0.25f) + 0.10f * Mathf.Sin(t * 3 + i)), 14 + 3 * grade);
                }
                Gui.RoundRect(new Rect(body.x + 3, body.y + 8, body.width, body.height), new Color(0, 0, 0, 0.35f), CamDistMax);
                Gui.VGrad(body, new Color(0.10f, 0.12f, 0.19f, 0.97f), new Color(0.04f, 0.05f, 0.09f, 0.97f), CamDistMax);
                Gui.RoundFrame(body, decorate ? gcol : c, (hot || grade >= 2) ? 3f : 2f, CamDistMax);
                // Card contents are skipped while the face is still narrow in mid-flip.
                if (body.width >= cw * UltPerHit)
                {
                    Gui.RoundFrame(new Rect(body.x + 7, body.y + 7, body.width - 14, body.height - 14), new Color(c.r, c.g, c.b, .22f), 1f, 13);
                    Gui.RoundRect(new Rect(body.x, body.y, body.width, 46), new Color(c.r, c.g, c.b, .28f), CamDistMax);
                    int grp = Mathf.Clamp(o.typeGroup, 0, CardKinds.Length - 1);
                    float ttw = Gui.TextWidth(CardKinds[grp], 17);
                    Icon(new Rect(body.center.x - ttw / 2f - PulseMax, body.y + 15, CamDistMax, CamDistMax), CardGlyphs[grp], c);
                    Gui.Text(new Rect(body.x, body.y + 8, body.width, 30), CardKinds[grp], 17, c, TextAnchor.MiddleCenter);
                    Diamond(new Vector2(body.center.x, body.y + 46), 7, c);
                    var badge = new Rect(body.x + 24, body.y + 52, body.width - 48, 24);
                    Gui.RoundRect(badge, new Color(gcol.r, gcol.g, gcol.b, grade == 0 ? 0.35f : 0.90f), 12);
                    if (grade >= 2) Gui.WaveSheen(badge, new Color(1, 1, 1, 0.35f), 0.4f, 120f, 0);
                    string gtxt = GradeNames[grade] + (grade > 0 ? GradeBonusText[grade] : "");
                    Gui.Text(badge, gtxt, 15, grade == 0 ? Color.white : new Color(0.12f, 0.08f, AuraMovePerTier), TextAnchor.MiddleCenter, 0);
                    var ic = new Rect(body.center.x - 42, body.y + 80, 84, 84);
                    Gui.RadialGlow(new Rect(ic.x - CamDistMax, ic.y - CamDistMax, ic.width + 36, ic.height + 36), new Color(c.r, c.g, c.b, 0.3f));
                    // UpClass cards use the class weapon icon, group 0 an auto weapon icon, and
                    // group 3 a crystal icon in a taller 52x76 rect. Every other case falls back
                    // to a disk with a rune, blessing or stat glyph.
                    Texture2D cardIcon = o.k == OptKind.UpClass ? WeaponIcon(chosenWeapon) : (o.typeGroup == 0 ? AutoIcon(o.id) : (o.typeGroup == 3 ? CrystalIcon(o.id) : null));
                    if (cardIcon != null) { if (Event.current.type == EventType.Repaint) GUI.DrawTexture(o.typeGroup == 3 ? new Rect(ic.center.x - PulseMax, ic.y + 4, 52, 76) : ic, cardIcon, ScaleMode.ScaleToFit, true); }
                    else
                    {
                        var disk = new Rect(ic.center.x - 36, ic.center.y - 36, 72, 72);
                        Gui.RoundRect(disk, new Color(c.r * 0.3f, c.g * 0.3f, c.b * 0.3f, 0.9f), 36);
                        Gui.RoundFrame(disk, c, 2f, 36);
                        Icon(new Rect(disk.center.x - 20, disk.center.y - 20, 40, 40), o.typeGroup == 1 ? "rune" : o.typeGroup == 4 ? BlessGlyphs[Mathf.Clamp(o.id, 0, BlessGlyphs.Length - 1)] : StatGlyph((SStat)Mathf.Clamp(o.id, 0, StatNames.Length - 1)), c);
                    }
                    float ty = body.y + 170;
                    Gui.TextFit(new Rect(body.x + 14, ty, body.width - 28, 40), o.title, 21, Color.white, TextAnchor.MiddleCenter, 2);
                    Gui.ParaFit(new Rect(body.x + 22, ty + 44, body.width - 44, body.yMax - 40 - (ty + 44)), o.desc, 16, new Color(1, 1, 1, 0.8f), TextAnchor.UpperCenter);
                    Gui.KeyCap(new Rect(body.center.x - 12, body.yMax - 34, 24, 24), CardKeys[Mathf.Clamp(i, 0, 3)]);
                    // Clicks count only after the card is fully revealed, and the method returns
                    // right after Choose so the rest of this pass does not draw from the current
                    // offer.
                    if (u >= 1f && GUI.Button(r, GUIContent.none, GUIStyle.none)) { Sfx.Play(Snd.Click, UltPerHit, 1.2f, 0f); Choose(i); return; }
                }
            }
            var ev = Event.current;
            // Number-row or keypad keys 1–4 map to indices 0–3 and act only once every card is
            // revealed. Picks beyond offer.Count are ignored, and the event is consumed before
            // Choose.
            if (allRevealed && ev.type == EventType.KeyDown)
            {
                int pick = ev.keyCode == KeyCode.Alpha1 || ev.keyCode == KeyCode.Keypad1 ? 0 : ev.keyCode == KeyCode.Alpha2 || ev.keyCode == KeyCode.Keypad2 ? 1
                         : ev.keyCode == KeyCode.Alpha3 || ev.keyCode == KeyCode.Keypad3 ? 2 : ev.keyCode == KeyCode.Alpha4 || ev.keyCode == KeyCode.Keypad4 ? 3 : -1;
                if (pick >= 0 && pick < offer.Count) { ev.Use(); Choose(pick); }
            }
        }
        /// <summary>
        /// Draws 14 translucent rays rotating at 14°/s around c, each an upright rect turned by
        /// GUI.matrix. The matrix is reset before every ray so rotations do not add up, and
        /// restored at the end. Ray length grows to 760 over 1/3s.
        /// </summary>
        void DrawSunburst(Vector2 c, float age)
        {
            if (Event.current.type != EventType.Repaint) return;
            float power = Mathf.Clamp01(age * ReviveRange);
            var old = GUI.matrix;
            float len = 760f * Mathf.Clamp01(age * 3f);
            for (int k = 0; k < 14; k++)
            {
                GUI.matrix = old;
                // The pivot is multiplied by Gui.Scale so rotation happens about the scaled screen
                // position of c.
                GUIUtility.RotateAroundPivot(k * (360f / 14f) + age * 14f, c * Gui.Scale);
                float w = 46f + 16f * Mathf.Sin(age * 2f + k);
                Gui.Rect(new Rect(c.x - w / 2, c.y - len, w, len), new Color(ChestGold.r, ChestGold.g, ChestGold.b, 0.07f * power));
                Gui.Rect(new Rect(c.x - w / 6, c.y - len * 0.8f, w / 3f, len * 0.8f), new Color(1f, 0.95f, 0.8f, 0.05f * power));
            }
            GUI.matrix = old;
        }

        /// <summary>
        /// Online sessions use their own pause screen. Offline, "continue" and "give up" both reset
        /// Time.timeScale to 1, and the main-menu button calls Exit.
        /// </summary>
        void DrawPause()
        {
            if (NetOn) { DrawOnlinePause(); return; }
            Gui.Rect(new Rect(0, 0, Gui.W, Gui.H), new Color(0, 0, 0, 0.55f));
            Plaque(new Rect(Gui.W / 2f - 470, Gui.H * 0.30f - 30, 940, Gui.H * 0.28f + 30), HudGold, CamDistMax, true);
            Gui.Text(new Rect(0, Gui.H * 0.30f - 20, Gui.W, 60), "PAUSADO", 54, Color.white, TextAnchor.MiddleCenter, 3);
            DrawBuildSummary(Gui.H * 0.30f + 60f);
            float by = Gui.H * 0.62f;
            if (Gui.Button(new Rect(Gui.W / 2 - 160, by, 320, 56), "CONTINUAR", Gui.Accent, 22))
            { paused = false; Time.timeScale = 1f; }
            if (Gui.Button(new Rect(Gui.W / 2 - 160, by + CopaSea, 320, 50), "DESISTIR", Gui.PanelLight, 18))
            { paused = false; Time.timeScale = 1f; RunEnded(); ClearRun(); st = St.Select; ResetSelectCamera(); }
            if (Gui.Button(new Rect(Gui.W / 2 - 160, by + 132, 320, 50), "VOLTAR AO MENU", Gui.PanelLight, 18))
            { paused = false; Exit(); }
        }

        /// <summary>
        /// Builds a numeric key from the displayed stats and skips rebuilding the cached end
        /// strings while it equals endKey, so repeated draws reuse the same strings.
        /// </summary>
        void EndTexts()
        {
            int key = kills * 7919 + plvl * 104729 + run.chestsOpened * 31 + Mathf.FloorToInt(runClock) * 13 + comboBest * 3 + charIndex * 1009 + phase * 50021 + runDiff * 7;
            if (key == endKey) return; endKey = key;
            endClock = Clock(runClock); endKills = kills.ToString(); endLevel = plvl.ToString();
            endChests = run.chestsOpened.ToString(); endCombo = comboBest.ToString();
            endSub = Char.name + "   •   " + PhaseName + "  (" + DiffTag + ")";
        }
        void DrawEndStats(float y)
        {
            // Five 150px stat columns start at the screen centre minus cw * ReviveRange.
            EndTexts(); float cw = 150f, left = Gui.W / 2 - cw * ReviveRange;
            EndStat(new Rect(left, y, cw, 34), "clock", endClock, Color.white);
            EndStat(new Rect(left + cw, y, cw, 34), "skull", endKills, new Color(1f, 0.9f, 0.85f));
            EndStat(new Rect(left + cw * 2, y, cw, 34), "crown", endLevel, new Color(UltPerHit, 0.85f, 1f));
            EndStat(new Rect(left + cw * 3, y, cw, 34), "chest", endChests, ChestGold);
            EndStat(new Rect(left + cw * 4, y, cw, 34), "flame", endCombo, new Color(1f, UltPerHit, 0.3f));
        }
        /// <summary>
        /// Draws a 20px glyph with its value text to the right inside one stat column.
        /// </summary>
        static void EndStat(Rect r, string glyph, string value, Color c)
        {
            Icon(new Rect(r.x + 22, r.y + 7, 20, 20), glyph, c);
            Gui.Text(new Rect(r.x + 48, r.y, r.width - 52, r.height), value, 22, Color.white, TextAnchor.MiddleLeft, 2);
        }

        /// <summary>
        /// Online sessions get their own end screen; offline goes to DrawEndScreen.
        /// </summary>
        void DrawEnd(bool win)
        {
            if (NetOn) { DrawOnlineEndScreen(win); return; }
            DrawEndScreen(win);
        }
    }
}
