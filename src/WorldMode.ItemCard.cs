/*
 * Draws item tooltip cards and keeps the player's weapon model, rune effects and gear stats in
 * step with the save. The hover card looks up the equipped piece to compare against, then draws
 * one or two cards. Each card measures its full height first, then paints its sections top to
 * bottom in the same order, so the measured height matches what is drawn. The weapon slot helpers
 * write to Save.weaponEquip and Save.equipped, then rebuild stats and visuals when the active
 * weapon's item changes. The equipment refresh rebuilds both weapon sockets and fills the player's
 * three parallel rune arrays, while EquipStats adds up gear, the equipped weapon, its stat runes
 * and the job shield.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;
using NetVector3 = UnityEngine.Vector3;
using NetQuaternion = UnityEngine.Quaternion;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;

namespace SelvaNex
{
    // ------------------------- WORLD MODE GAMEPLAY -------------------------
    public partial class WorldMode : MonoBehaviour
    {
        // Big panels block gameplay the same way.
        bool BlockPanels { get { return showSmith || showRunecraft || showForge || showWardrobe || showRuneTable || showStarter || showTrade || showStorage || showShipyard || showGalCustom || showEmoteShop || showCart || showShopView || showPrologue || showWeaponShop || showDebug || showCorrupt || showArenaPvp || showLegendPick || bmInvOpen || homeUi != (int)HomeUi.None || storeOpen; } }
        /// <summary>
        /// A second group of panels, kept apart from BlockPanels; svPanel counts here only for its
        /// Companions and Friends values.
        /// </summary>
        bool WalkPanels { get { return showInv || showChar || showQuests || showPass || showGuide || showCompanions || showSocial || svPanel == (int)SvPanel.Companions || svPanel == (int)SvPanel.Friends; } }
        /// <summary>
        /// Combines almost every flag of the two properties above, except storeOpen, and is true
        /// for any svPanel other than Hub, so it is the broadest check of the three.
        /// </summary>
        bool BigPanel { get { return showSmith || showRunecraft || showInv || showForge || showWardrobe || showRuneTable || showStarter || showTrade || showCompanions || showSocial || showStorage || showShipyard || showGalCustom || showEmoteShop || showGuide || showCart || showShopView || showChar || showPass || showQuests || showPrologue || showWeaponShop || showDebug || showCorrupt || showArenaPvp || showLegendPick || bmInvOpen || homeUi != (int)HomeUi.None || svPanel != (int)SvPanel.Hub; } }

        // linhas extra da descrição do item, sem as linhas "+N"/"-N" nem a dos engastes
        static string CardExtras(Item it, WorldSave save)
        {
            // The loop starts at index 1, so the first line of the description is always dropped.
            string[] lines = it.Describe(save).Split('\n');
            StringBuilder sb = new StringBuilder();
            for (int i = 1; i < lines.Length; i++)
            {
                string ln = lines[i];
                // A stat line is a sign followed straight away by a digit, so "+12% Ataque" is
                // dropped but a lone "-" or "- nota" is kept.
                bool statLine = ln.Length > 1 && (ln[0] == '+' || ln[0] == '-') && char.IsDigit(ln[1]);
                if (statLine || ln.StartsWith("Engastes:")) continue;
                // The separator goes only between kept lines, so the result has no leading or
                // trailing newline; when nothing is kept it is empty and the card leaves out the
                // extras block.
                if (sb.Length > 0) sb.Append('\n');
                sb.Append(ln);
            }
            return sb.ToString();
        }

        //Desenha uma carta de item "AAA" no retângulo indicado.
        // Devolve a altura total da carta. compare = a peça equipada (para ▲▼).
        float DrawItemCard(float x, float y, float w, Item it, Item cmp, bool show3D, bool equippedTag, WorldSave src = null)
        {
            // When src is null the local Save is used; every lookup below (runes, mastery, extras,
            // 3D look) goes through sv.
            WorldSave sv = src ?? Save;
            // Unscaled time keeps the header waves moving while the time scale is zero.
            float t = Time.unscaledTime;
            Color rc = it.RarityColor;
            // GUI.skin can only be read during OnGUI, so the style is built on the first draw and
            // cached in cardStyle.
            if (cardStyle == null)
            {
                cardStyle = new GUIStyle(GUI.skin.label) { richText = true, wordWrap = true, fontSize = 14, fontStyle = FontStyle.Bold, font = Gui.UiFont };
                cardStyle.normal.textColor = new Color(1f, 1f, 1f, 0.85f);
            }
            Color up = new Color(0.45f, 1f, 0.5f);
            Color down = new Color(1f, 0.4f, 0.4f);

            // A stat row appears if either item has it, so a stat only the compared item has shows
            // as "–" with a red arrow; e.g. 0 vs 0.1 gives dv = -10 and "▼ 10%".
            List<int> stats = new List<int>();
            for (int s = 0; s < CardStatNames.Length; s++)
                if (CardStat(it, s) > 0f || (cmp != null && CardStat(cmp, s) > 0f)) stats.Add(s);
            string extras = CardExtras(it, sv);
            bool weapon = it.type == ItemType.Weapon;
            float extraH = string.IsNullOrEmpty(extras) ? 0f : cardStyle.CalcHeight(Gui.Tmp(Loc.T(extras)), w - 32f) + 10f;
            float headH = 168f;
            // The height is worked out before drawing so the shadow and background can go first;
            // the terms are header, power row, 26 per stat row, 14 for the divider, 40 for
            // sockets, the extras and a 52 or 30 footer. E.g. a non-weapon with 3 stats and no
            // extras: 168+40+78+14+30 = 330.
            float total = headH + 40f + stats.Count * 26f + 14f + (weapon && it.sockets > 0 ? 40f : 0f) + extraH + (weapon ? 52f : 30f);

            Rect card = new Rect(x, y, w, total);
            // The shadow sits 4 px lower and is painted first, so the card body covers all but its
            // bottom edge.
            Gui.RoundRect(new Rect(card.x, card.y + 4f, card.width, card.height), new Color(0f, 0f, 0f, 0.4f), 12f);
            Gui.RoundRect(card, new Color(0.08f, 0.09f, 0.13f, 0.97f), 12f);
            Rect head = new Rect(card.x, card.y, card.width, headH);
            // The header is the rarity colour at 30%, with a gradient from 50% down to 30% over
            // its top 80%.
            Gui.RoundRect(head, new Color(rc.r * 0.3f, rc.g * 0.3f, rc.b * 0.3f, 1f), 12f);
            Gui.VGrad(new Rect(head.x, head.y, head.width, headH * 0.8f), new Color(rc.r * 0.5f, rc.g * 0.5f, rc.b * 0.5f, 1f), new Color(rc.r * 0.3f, rc.g * 0.3f, rc.b * 0.3f, 1f), 12f);

            // ondas no cabeçalho, na cor da raridade
            Color oldCol = GUI.color;
            // The group clips the waves to the header and makes coordinates relative to it, which
            // is why the rects inside start at 0.
            GUI.BeginGroup(head);
            // The wave colour is the rarity colour moved 35% of the way towards white.
            Color wave = new Color(Mathf.Lerp(rc.r, 1f, 0.35f), Mathf.Lerp(rc.g, 1f, 0.35f), Mathf.Lerp(rc.b, 1f, 0.35f), 1f);
            float bob1 = Mathf.Sin(t * 0.7f + 1.4f) * headH * 0.035f;
            GUI.color = new Color(wave.r, wave.g, wave.b, 0.16f);
            // The UV x offset changes with time, so the texture scrolls; the two layers scroll in
            // opposite directions at different speeds and bob on separate sine waves.
            GUI.DrawTextureWithTexCoords(new Rect(0f, headH * 0.26f + bob1, head.width, headH * 0.8f), WaveTex(), new Rect(-t * 0.018f + 0.37f, 0f, 0.8f, 1f));
            float bob2 = Mathf.Sin(t * 0.9f) * headH * 0.04f;
            GUI.color = new Color(wave.r, wave.g, wave.b, 0.3f);
            GUI.DrawTextureWithTexCoords(new Rect(0f, headH * 0.36f + bob2, head.width, headH * 0.75f), WaveTex(), new Rect(t * 0.03f, 0f, 1.25f, 1f));
            // GUI.color is restored before any text, so later draws are not tinted with the wave
            // alpha.
            GUI.color = oldCol;
            // The current suspend flag is kept so it can be restored after the untranslated name
            // is drawn.
            bool locWas = Loc.Suspend;
            // A large rarity name at 8% alpha acts as a watermark behind the header content.
            Gui.Text(new Rect(head.width - 250f, 34f, 240f, 90f), RarityInfo.Name(it.rarity).ToUpperInvariant(), 44, new Color(1f, 1f, 1f, 0.08f), TextAnchor.MiddleRight, 0);
            GUI.EndGroup();

            // Either a live 3D preview, or the preview icon with the flat icon as fallback; if
            // both icons are null, nothing is drawn there.
            if (show3D)
                ItemPreview.Draw(new Rect(head.xMax - 160f, head.y + 8f, 150f, 150f), it, sv.look);
            else
            {
                Texture2D icon = ItemPreview.Icon(it);
                if (icon != null)
                    GUI.DrawTexture(new Rect(head.xMax - 150f, head.y + 10f, 140f, 140f), icon, ScaleMode.ScaleToFit, true);
                else
                {
                    Texture2D flat = ItemIcons.Get(it);
                    if (flat != null)
                        GUI.DrawTexture(new Rect(head.xMax - 118f, head.y + 26f, 96f, 96f), flat, ScaleMode.ScaleToFit, true);
                }
            }

            // o nome do item nunca é traduzido
            Loc.Suspend = true;
            // The name box is 30 px narrower when the "E" tag is shown at the top right.
            Gui.TextFit(new Rect(head.x + 14f, head.y + 10f, w - (equippedTag ? 70f : 40f), 26f), it.name, 19, Color.Lerp(rc, Color.white, 0.25f), TextAnchor.UpperLeft, 2);
            Loc.Suspend = locWas;
            Gui.Text(new Rect(head.x + 14f, head.y + 38f, 220f, 20f), "<color=" + RarityInfo.Hex(it.rarity) + ">" + RarityInfo.Name(it.rarity) + "</color>  " + it.TypeName, 14, Color.white, TextAnchor.UpperLeft, 2);
            // Runes have no item level block.
            if (it.type != ItemType.Rune)
            {
                Gui.Text(new Rect(head.x + 14f, head.y + 62f, 200f, 18f), "Nível do item", 13, new Color(1f, 1f, 1f, 0.8f), TextAnchor.UpperLeft, 2);
                Gui.Text(new Rect(head.x + 14f, head.y + 80f, 80f, 30f), it.level.ToString(), 24, Color.white, TextAnchor.UpperLeft, 2);
                if (cmp != null && cmp.level != it.level)
                {
                    // E.g. level 12 against 10 gives "▲ 2" in green, placed just after the
                    // measured width of the level number.
                    int dl = it.level - cmp.level;
                    Gui.Text(new Rect(head.x + 14f + Titles.Width(it.level.ToString(), 24) + 8f, head.y + 86f, 80f, 22f), (dl > 0 ? "▲ " : "▼ ") + Mathf.Abs(dl), 15, dl > 0 ? up : down, TextAnchor.UpperLeft, 2);
                }
            }
            if (equippedTag)
            {
                Rect tag = new Rect(head.xMax - 34f, head.y + 10f, 22f, 22f);
                Gui.RoundRect(tag, new Color(0.9f, 0.92f, 0.98f, 0.95f), 4f);
                Gui.Text(tag, "E", 14, new Color(0.1f, 0.1f, 0.15f), TextAnchor.MiddleCenter, 0);
            }

            // poder
            float cy = head.yMax + 8f;
            Rect pw = new Rect(card.x + 12f, cy, w - 24f, 28f);
            Gui.RoundRect(pw, new Color(1f, 0.85f, 0.45f, 0.1f), 8f);
            MapIcons.Glyph(new Rect(pw.x + 8f, pw.y + 7f, 14f, 14f), "blade", new Color(1f, 0.88f, 0.55f));
            Gui.Text(new Rect(pw.x + 28f, pw.y, 160f, pw.height), "Poder", 15, new Color(1f, 0.88f, 0.55f), TextAnchor.MiddleLeft, 1);
            Gui.Text(new Rect(pw.x, pw.y, pw.width - 10f, pw.height), it.Score.ToString("N0"), 16, Color.white, TextAnchor.MiddleRight, 1);
            // The difference is right-aligned to the left of the score, pushed in by the score's
            // measured width plus 18 px; e.g. 1,250 vs 1,400 gives "▼ 150" in red.
            if (cmp != null && cmp.Score != it.Score)
            {
                int ds = it.Score - cmp.Score;
                float sw = Titles.Width(it.Score.ToString("N0"), 16);
                Gui.Text(new Rect(pw.x, pw.y, pw.width - 18f - sw, pw.height), (ds > 0 ? "▲ " : "▼ ") + Mathf.Abs(ds).ToString("N0"), 13, ds > 0 ? up : down, TextAnchor.MiddleRight, 1);
            }

            // atributos
            cy = pw.yMax + 6f;
            foreach (int s in stats)
            {
                float v = CardStat(it, s);
                Rect row = new Rect(card.x + 16f, cy, w - 32f, 24f);
                Gui.Text(row, CardStatNames[s], 15, new Color(1f, 1f, 1f, 0.85f), TextAnchor.MiddleLeft, 1);
                // Values are fractions shown as percents, e.g. 0.08 becomes "+8%"; indices 2 and 6
                // take a minus sign instead, and zero shows "–".
                string val = v > 0f ? ((s == 2 || s == 6) ? "-" : "+") + Mathf.RoundToInt(v * 100f) + "%" : "–";
                Gui.Text(row, val, 15, Color.white, TextAnchor.MiddleRight, 1);
                if (cmp != null)
                {
                    // Rounding is done after subtracting, so a difference under half a percent
                    // shows no arrow.
                    int dv = Mathf.RoundToInt((v - CardStat(cmp, s)) * 100f);
                    if (dv != 0)
                    {
                        float vw = Titles.Width(val, 15);
                        Gui.Text(new Rect(row.x, row.y, row.width - vw - 8f, row.height), (dv > 0 ? "▲ " : "▼ ") + Mathf.Abs(dv) + "%", 13, dv > 0 ? up : down, TextAnchor.MiddleRight, 1);
                    }
                }
                // The step of 26 matches the per-row term in total.
                cy += 26f;
            }
            // A gold divider under the stats; the 14 px step after it matches the term in total.
            Gui.RoundRect(new Rect(card.x + 14f, cy + 4f, w - 28f, 3f), new Color(1f, 0.82f, 0.4f, 0.85f), 1.5f);
            cy += 14f;

            // engastes da arma
            if (weapon && it.sockets > 0)
            {
                // Each socket gets an equal share of the inner width; e.g. w = 360 with 3 sockets
                // gives cells of 328 / 3 ≈ 109.3 px.
                float cellW = (w - 32f) / Mathf.Max(1, it.sockets);
                for (int k = 0; k < it.sockets; k++)
                {
                    Rect sr = new Rect(card.x + 16f + k * cellW, cy + 4f, 28f, 28f);
                    // Sockets past the end of runes, or whose uid is not found in sv, are drawn as
                    // empty.
                    Item rune = k < it.runes.Count ? sv.FindItem(it.runes[k]) : null;
                    // The outer diamond's border takes the rune's element colour, or faint white
                    // when empty; the filled inner diamond appears only for a set rune.
                    UiDiamond(sr.center, 12f, new Color(0.15f, 0.17f, 0.24f, 1f), rune != null ? Elements.Color(rune.element) : new Color(1f, 1f, 1f, 0.3f), 1.5f, 3f);
                    if (rune != null) UiDiamond(sr.center, 6f, Elements.Color(rune.element), Color.clear, 0f, 2f);
                    Gui.TextFit(new Rect(sr.xMax + 6f, sr.y + 4f, cellW - 40f, 20f), rune != null ? "Runa de " + Elements.Names[(int)rune.element] : "Engaste vazio", 12, rune != null ? Elements.Color(rune.element) : new Color(1f, 1f, 1f, 0.45f), TextAnchor.UpperLeft, 1);
                }
                cy += 40f;
            }
            if (extraH > 0f)
            {
                // Drawn with the same style and width used to measure extraH.
                Gui.L(new Rect(card.x + 16f, cy, w - 32f, extraH), extras, cardStyle);
                cy += extraH;
            }
            Gui.Rect(new Rect(card.x + 10f, cy + 2f, w - 20f, 1f), new Color(1f, 1f, 1f, 0.12f));
            if (weapon)
            {
                // The weapon footer has two lines, class and mastery; progress is a fraction shown
                // as a percent, and at AscMax a star replaces the count.
                int lvl = sv.WeaponLevel(it.weaponType);
                Gui.Text(new Rect(card.x + 16f, cy + 6f, w - 32f, 20f), "Classe: " + WeaponRegistry.ClassName(it.weaponType), 13, new Color(0.7f, 0.85f, 1f), TextAnchor.UpperLeft, 1);
                Gui.Text(new Rect(card.x + 16f, cy + 26f, w - 32f, 20f), lvl >= AscMax ? "Maestria ★ máxima" : "Maestria " + lvl + " / " + AscMax + "  (" + Mathf.RoundToInt(sv.WeaponLevelProgress(it.weaponType) * 100f) + "%)", 13, lvl >= AscMax ? new Color(1f, 0.85f, 0.4f) : new Color(1f, 1f, 1f, 0.7f), TextAnchor.UpperLeft, 1);
            }
            else
                Gui.Text(new Rect(card.x + 16f, cy + 6f, w - 32f, 20f), it.type == ItemType.Rune ? "Engaste numa arma" : "Usável em todos os níveis", 13, new Color(1f, 1f, 1f, 0.6f), TextAnchor.UpperLeft, 1);
            // The rarity frame goes last, so it lies over both the header and the body.
            Gui.RoundFrame(card, new Color(rc.r, rc.g, rc.b, 0.6f), 1.4f, 12f);
            // The height is returned so callers can stack or place cards.
            return total;
        }

        /// <summary>
        /// Returns null for an equipped item, so it is never compared with itself. Weapons compare
        /// with the item chosen for their own type, or else for the active weapon. Head, chest,
        /// legs and back map to equip slots 0 to 3, and any other type gets no comparison.
        /// </summary>
        Item EquippedCounterpart(Item it)
        {
            if (it == null || Save.IsEquipped(it)) return null;
            if (it.type == ItemType.Weapon) return EquippedWeaponItemOf(it.weaponType) ?? EquippedWeaponItemOf(Save.weapon);
            int sl = it.type == ItemType.Head ? 0 : it.type == ItemType.Chest ? 1 : it.type == ItemType.Legs ? 2 : it.type == ItemType.Back ? 3 : -1;
            if (sl < 0) return null;
            return Save.FindItem(Save.equip[sl]);
        }

        // ficha do item ao lado da peça equipada correspondente
        void DrawItemHoverNew(Item it)
        {
            Vector2 m = Event.current.mousePosition;
            // The anchor is updated only on Repaint, so every other event up to the next repaint
            // uses the same position.
            if (Event.current.type == EventType.Repaint) hoverAt = m;
            Item cmp = EquippedCounterpart(it);
            float w = 360f;
            // The card starts 24 px right of the cursor and 140 px above it.
            float x = hoverAt.x + 24f; float y = hoverAt.y - 140f;
            float totalW = cmp != null ? w * 2f + 12f : w;
            // Flips to the cursor's left when the cards would pass the right margin; e.g. Gui.W
            // 1920, cursor x 1500, pair width 732: 1524 + 732 > 1910, so x = 1500 - 732 - 24 =
            // 744.
            if (x + totalW > Gui.W - 10f) x = hoverAt.x - totalW - 24f;
            x = Mathf.Max(10f, x);
            y = Mathf.Clamp(y, 10f, Gui.H - 640f);
            if (cmp != null)
            {
                // The hovered item on the left gets arrows and the 3D preview; the equipped piece
                // on the right gets the flat icon and the "E" tag, with no comparison.
                DrawItemCard(x, y, w, it, cmp, true, false);
                DrawItemCard(x + w + 12f, y, w, cmp, null, false, true);
            }
            else
                DrawItemCard(x, y, w, it, null, true, Save.IsEquipped(it));
        }

        // flash de engaste na arma
        void DrawSocketFlash(Rect sr, Item weapon, int idx)
        {
            // Plays only for the weapon whose uid matches socketFxUid; a negative idx lets any
            // socket of that weapon show it.
            if (weapon == null || weapon.uid != socketFxUid || (idx >= 0 && idx != socketFxIdx)) return;
            // p runs from 0 to 1 over 1.1 s after socketFxT, and the effect stops outside that
            // range.
            float p = (Time.unscaledTime - socketFxT) / 1.1f;
            if (p < 0f || p > 1f) return;
            Color fc = socketFxC;
            float fade = 1f - p;
            Gui.RadialGlow(new Rect(sr.x - 30f, sr.y - 30f, sr.width + 60f, sr.height + 60f), new Color(fc.r, fc.g, fc.b, 0.55f * fade));
            for (int ring = 0; ring < 2; ring++)
            {
                // The second ring starts 0.25 later, so ring 0 finishes at p ≈ 0.714 and ring 1 at
                // p ≈ 0.893; each grows from 4 to 30 px while fading and thinning.
                float e = Mathf.Clamp01(p * 1.4f - ring * 0.25f);
                float grow = 4f + e * 26f;
                Gui.RoundFrame(new Rect(sr.x - grow, sr.y - grow, sr.width + grow * 2f, sr.height + grow * 2f), new Color(Mathf.Lerp(1f, fc.r, e), Mathf.Lerp(1f, fc.g, e), Mathf.Lerp(1f, fc.b, e), (1f - e) * 0.9f), 3f - e * 2f, 12f + grow);
            }
            // Eight sparks 45° apart, turned by 0.4 rad, move from 20 to 66 px out and shrink to
            // nothing.
            for (int s = 0; s < 8; s++)
            {
                float ang = s * Mathf.PI / 4f + 0.4f;
                float dist = 20f + p * 46f;
                Vector2 c = sr.center + new Vector2(Mathf.Cos(ang), Mathf.Sin(ang)) * dist;
                float sz = 6f * (1f - p);
                Gui.RoundRect(new Rect(c.x - sz / 2f, c.y - sz / 2f, sz, sz), new Color(1f, 1f, 1f, fade), sz / 2f);
            }
            // The label rises 10 px and fades over the effect.
            Gui.Text(new Rect(sr.x - 40f, sr.y - 26f - p * 10f, sr.width + 80f, 22f), "ENGASTADA!", 15, new Color(Mathf.Lerp(1f, fc.r, 0.4f), Mathf.Lerp(1f, fc.g, 0.4f), Mathf.Lerp(1f, fc.b, 0.4f), fade), TextAnchor.MiddleCenter, 2);
        }

        // a runa arrastada ou escolhida com clique, se houver
        Item RuneInHand
        {
            get
            {
                // A dragged rune takes priority over one picked with a click; a uid of 0 means
                // none, and any found item that is not a rune gives null.
                if (dragging && dragUid != 0)
                {
                    Item d = Save.FindItem(dragUid);
                    if (d != null && d.type == ItemType.Rune) return d;
                }
                if (socketTarget > 0)
                {
                    Item s = Save.FindItem(socketTarget);
                    if (s != null && s.type == ItemType.Rune) return s;
                }
                return null;
            }
        }

        static Color RuneTint(Item r)
        {
            if (r == null) return Color.white;
            // Runes with runeStat of 0 or less are tinted by element, stat runes by their stat
            // colour, and null gives white.
            return r.runeStat <= 0 ? Elements.Color(r.element) : RuneCraft.StatColor(r.runeStat);
        }

        // realça as armas que ainda têm engaste livre para a runa na mão
        void RuneTargetGlow(Rect sr, Item weapon, bool over)
        {
            if (weapon == null || weapon.type != ItemType.Weapon) return;
            // A weapon has room when it holds fewer runes than sockets; pulse swings between 0 and
            // 1 at about one cycle per second.
            bool free = weapon.runes.Count < weapon.sockets;
            float pulse = 0.5f + 0.5f * Mathf.Sin(Time.unscaledTime * 6f);
            if (free)
            {
                // Hovering strengthens the glow and adds a frame; a full weapon is darkened
                // instead.
                Gui.SoftGlow(sr, new Color(0.45f, 1f, 0.6f, over ? 0.6f : 0.18f + 0.12f * pulse), over ? 14f : 9f);
                if (over)
                    Gui.RoundFrame(new Rect(sr.x - 3f, sr.y - 3f, sr.width + 6f, sr.height + 6f), new Color(0.6f, 1f, 0.7f, 0.95f), 2f, 12f);
            }
            else
                Gui.RoundRect(sr, new Color(0f, 0f, 0f, 0.45f), 10f);
            // Shows filled/total, e.g. "1/3" in green or "3/3" in red.
            Gui.Text(new Rect(sr.x, sr.yMax - 16f, sr.width - 3f, 15f), weapon.runes.Count + "/" + weapon.sockets, 11, free ? new Color(0.6f, 1f, 0.7f) : new Color(1f, 0.6f, 0.55f), TextAnchor.MiddleRight, 2);
        }

        bool HiddenFromBag(Item it)
        {
            if (it == null) return true;
            // A weapon leaves the bag only when it is the chosen item for its type and that type
            // is in a slot; weaponType is clamped to the array's range, and null counts as hidden.
            if (it.type == ItemType.Weapon)
                return Save.weaponEquip[Mathf.Clamp(it.weaponType, 0, Save.weaponEquip.Length - 1)] == it.uid && Save.IsWeaponEquipped(it.weaponType);
            return Save.IsEquipped(it);
        }

        // abre a escolha do slot para a arma, mantendo o item na bolsa
        void OpenWeaponSwap(Item it)
        {
            if (it == null || it.type != ItemType.Weapon) return;
            // The job equip path and the combat lock are checked before any slot state changes.
            if (JobEquip(it)) return;
            if (InCombat) { CombatLockMsg(); return; }
            Save.FixEquipped();
            swapUid = it.uid;
            invSel = it.uid;
            // The preselected slot is the one already holding this weapon type, else the first
            // empty slot (-1), else the active weapon's slot, falling back to 0.
            int cur = System.Array.IndexOf(Save.equipped, it.weaponType);
            swapSlot = cur >= 0 ? cur : System.Array.IndexOf(Save.equipped, -1);
            if (swapSlot < 0) swapSlot = Mathf.Max(0, System.Array.IndexOf(Save.equipped, Save.weapon));
            swapOpenT = Time.unscaledTime;
            Sfx.Play(Snd.Click, 0.6f, 1.3f, 0f);
        }

        void PutWeaponInSlot(Item it, int slot)
        {
            // Only slots 0 to 2 are accepted.
            if (it == null || it.type != ItemType.Weapon || slot < 0 || slot > 2) return;
            if (JobEquip(it)) return;
            if (InCombat) { CombatLockMsg(); return; }
            int wt = it.weaponType;
            // changed records whether the chosen item for this type differs, so stats and visuals
            // are rebuilt only when the item changed and its type is the active weapon.
            bool changed = Save.weaponEquip[wt] != it.uid;
            Save.weaponEquip[wt] = it.uid;
            // The slot is rewritten only if it holds a different weapon type.
            if (Save.equipped[slot] != wt) SetEquippedSlot(slot, wt);
            if (changed && Save.weapon == wt)
            {
                ApplyStats(false);
                RefreshEquipment();
            }
            invSel = it.uid;
            equipSlotSel = slot;
            Sfx.Play(Snd.Blink, 0.5f, 1.3f, 0f);
            // The save is written after every accepted placement, changed or not.
            WorldSave.Save();
        }

        Item EquippedWeaponItem(int w)
        {
            // The weapon type is clamped, so an out-of-range value reads the first or last entry.
            return Save.FindItem(Save.weaponEquip[Mathf.Clamp(w, 0, Save.weaponEquip.Length - 1)]);
        }

        void RefreshEquipmentCore()
        {
            // Does nothing until a player model exists.
            if (player == null || player.model == null) return;
            CharacterModel cm = player.model;
            // na sobrevivência só a arma base, sem peças nem runas
            if (inSurvival)
            {
                EquipVisuals.Apply(cm, null, null, null, null, true);
                ClearChildren(cm.weaponSocket);
                ClearChildren(cm.weaponSocketL);
                if (player.weapon != null)
                {
                    ItemStyle.Prepare(player.weapon, null);
                    player.weapon.BuildModel(cm.weaponSocket, false);
                    player.weapon.BuildOffhand(cm.weaponSocketL, false);
                }
                player.runeEls = new Element[0];
                player.runePow = new float[0];
                player.runeChance = new float[0];
                return;
            }
            EquipVisuals.Apply(cm, Save.ShownGear(0), Save.ShownGear(1), Save.ShownGear(2), Save.ShownGear(3), true);
            Item wi = EquippedWeaponItem(Save.weapon);
            // A skin item changes only the look; runes, rarity and stats still come from wi.
            Item shown = WeaponSkinItem(Save.weapon) ?? wi;
            ClearChildren(cm.weaponSocket);
            ClearChildren(cm.weaponSocketL);
            // A design string uses the forged builder, and dual-wield types get a second copy on
            // the left socket.
            if (shown != null && !string.IsNullOrEmpty(shown.design))
            {
                ForgedWeapon.Build(cm.weaponSocket, Save.weapon, shown.design);
                if (WeaponRegistry.DualWield(Save.weapon)) ForgedWeapon.Build(cm.weaponSocketL, Save.weapon, shown.design);
            }
            else
            {
                // Otherwise the default model is built, golden if the profile owns that weapon's
                // golden version.
                bool golden = Profile.Current.HasGoldenWeapon(Save.weapon);
                ItemStyle.Prepare(player.weapon, shown);
                player.weapon.BuildModel(cm.weaponSocket, golden);
                player.weapon.BuildOffhand(cm.weaponSocketL, golden);
                ItemStyle.StyleWeapon(cm.weaponSocket, shown, golden);
                // The offhand is styled only when building it actually added children.
                if (cm.weaponSocketL != null && cm.weaponSocketL.childCount > 0) ItemStyle.StyleWeapon(cm.weaponSocketL, shown, golden);
            }
            if (shown != null && !string.IsNullOrEmpty(shown.adorn))
            {
                SmithBook.BuildAdorn(cm.weaponSocket, shown.adorn);
                if (WeaponRegistry.DualWield(Save.weapon) && cm.weaponSocketL != null && cm.weaponSocketL.childCount > 0)
                    SmithBook.BuildAdorn(cm.weaponSocketL, shown.adorn);
            }

            // runas elementais engastadas + bónus de conjunto
            List<Element> els = new List<Element>();
            List<float> pows = new List<float>();
            List<float> chances = new List<float>();
            if (wi != null)
            {
                foreach (int ru in wi.runes)
                {
                    Item r = Save.FindItem(ru);
                    if (r != null && r.runeStat <= 0 && r.element != Element.None)
                    {
                        els.Add(r.element);
                        pows.Add(r.power);
                        chances.Add(Item.RuneChance(r));
                    }
                }
            }
            // Set bonuses add fixed entries: dragon with 4 or more pieces adds fire at 0.6 power
            // and 18% chance; colossus with 5 or more adds earth at 0.7 and 16%.
            if (Save.SetPieces("dragon") >= 4)
            {
                els.Add(Element.Fire);
                pows.Add(0.6f);
                chances.Add(0.18f);
            }
            if (Save.SetPieces("colossus") >= 5)
            {
                els.Add(Element.Earth);
                pows.Add(0.7f);
                chances.Add(0.16f);
            }
            player.runeEls = els.ToArray();
            player.runePow = pows.ToArray();
            player.runeChance = chances.ToArray();
            // The effect rarity comes from the equipped weapon item, or Common without one.
            Rarity rar = wi != null ? wi.rarity : Rarity.Common;
            WeaponFx.Attach(cm.weaponSocket, rar, player.runeEls, Save.weapon, 1f);
            if (WeaponRegistry.DualWield(Save.weapon)) WeaponFx.Attach(cm.weaponSocketL, rar, player.runeEls, Save.weapon, 1f);
            TreeMark.Attach(cm, Save.treeMark && !Save.markHidden);
            // Renderers are collected after all rebuilding, so the new weapon children are
            // included.
            cm.CollectRenderers();
        }

        static void ClearChildren(Transform t)
        {
            if (t == null) return;
            // Children are walked backwards and unparented before Destroy, because Destroy runs at
            // the end of the frame and the dying objects would otherwise still count as children.
            for (int i = t.childCount - 1; i >= 0; i--)
            {
                Transform c = t.GetChild(i);
                c.SetParent(null, false);
                Destroy(c.gameObject);
            }
        }

        // soma dos atributos das peças, arma equipada, runas de atributo e escudo do ofício
        void EquipStats(out float atk, out float def, out float hp, out float crit, out float speed, out float cdr)
        {
            // Every output starts at zero, and each item's values are simply added.
            atk = def = hp = crit = speed = cdr = 0f;
            List<Item> items = new List<Item>();
            // Equip uids that do not resolve to an item are skipped.
            foreach (int uid in Save.equip)
            {
                Item g = Save.FindItem(uid);
                if (g != null) items.Add(g);
            }
            Item wi = EquippedWeaponItem(Save.weapon);
            if (wi != null)
            {
                items.Add(wi);
                foreach (int ru in wi.runes)
                {
                    Item r = Save.FindItem(ru);
                    // Only stat runes (runeStat above 0) add stats; elemental runes feed the proc
                    // arrays in the equipment refresh.
                    if (r != null && r.runeStat > 0) items.Add(r);
                }
            }
            Item shield = JobShieldItem;
            if (shield != null) items.Add(shield);
            foreach (Item m in items)
            {
                atk += m.atk;
                def += m.def;
                hp += m.hp;
                crit += m.crit;
                speed += m.speed;
                cdr += m.cdr;
            }
        }
    }
}
