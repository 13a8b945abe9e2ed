/*
 * Draws the character-selection panel and the in-run HUD with immediate-mode GUI calls that run on
 * every GUI event. DrawCharPanel routes by lock state and by the shared `charTab` field. A locked
 * character gets a silhouette and unlock hints. Otherwise DrawCharTabs draws the tab bar, and the
 * code branches to talents, to the gender/accessory editor (DrawCharVisual) or to the hero sheet
 * with its stat bars and traits. Visual choices go through SetCharChoice into PlayerPrefs. DrawHud
 * calls a fixed sequence of overlay painters, where later calls paint on top, and small helpers
 * cache strings and textures between frames.
 */
using System;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;

namespace SelvaNex
{
    public partial class SurvivorsMode : MonoBehaviour
    {
        /// <summary>
        /// Draws one character card for index `i` inside `r`. A locked character returns after the
        /// unlock hints. The talents tab returns after DrawTalents and the visual tab returns after
        /// DrawCharVisual. Only the HERÓI tab reaches the name, weapon, passive and stat rows.
        /// </summary>
        void DrawCharPanel(Rect r, int i)
        {
            var c = Chars[i];
            bool unlocked = IsUnlocked(i);
            // A locked character uses a neutral grey instead of its own color, so the frame, block
            // tint and later elements show no hint of the hidden character.
            Color col = unlocked ? c.color : new Color(0.55f, 0.55f, 0.6f);
            Gui.GlassPanel(r, 20f);
            Gui.RoundFrame(r, new Color(col.r, col.g, col.b, 0.85f), 2f, 20f);

            // The talents tab only works for unlocked characters. A locked one resets `charTab` to
            // 0, and the reset persists, so the next unlocked character opens on HERÓI.
            if (unlocked && charTab == 2) { DrawTalents(r, i, col); return; }
            if (!unlocked && charTab == 2) charTab = 0;

            // bloco do personagem
            var block = new Rect(r.x + 14, r.y + 14, 230, r.height - 28);
            // The block background is the character color at 20% brightness.
            Gui.RoundRect(block, new Color(col.r * 0.2f, col.g * 0.2f, col.b * 0.2f, 0.9f), 16f);
            Gui.RoundRect(new Rect(block.x + 30, block.yMax - 46, block.width - 60, 22),
                          new Color(col.r, col.g, col.b, 0.25f), 11);
            // GUI.color is saved because a locked character is drawn tinted almost black, which
            // makes its preview a silhouette. It must be restored before any text is drawn.
            Color prev = GUI.color;
            if (!unlocked) GUI.color = new Color(0f, 0f, 0f, 0.95f);
            ItemPreview.DrawCharacter(new Rect(block.x, block.y + 10, block.width, block.height - 30),
                                      c.Look, null, null, null, null, PreviewWeapon(i));
            GUI.color = prev;
            if (!unlocked) Gui.Text(block, "?", 90, new Color(1f, 1f, 1f, 0.4f), TextAnchor.MiddleCenter, 2);

            // info
            float x = block.xMax + 20, w = r.xMax - x - 18, y = r.y + 18;

            if (!unlocked)
            {
                Gui.Text(new Rect(x, y, w, 40), "???", 34, Color.white, TextAnchor.MiddleLeft, 2);
                Gui.Text(new Rect(x, y + 44, w, 24), "Personagem bloqueado", 17, new Color(1f, 0.6f, 0.45f), TextAnchor.MiddleLeft);
                Gui.Text(new Rect(x, y + 96, w, 22), "COMO LIBERAR", 14, new Color(1f, 1f, 1f, 0.55f), TextAnchor.MiddleLeft);
                Gui.TextFit(new Rect(x, y + 120, w, 34), c.unlockText, 24, Gui.Accent, TextAnchor.MiddleLeft, 2);
                // Unlock type 3 shows a kill bar whose fill is totalKills/1000, clamped. For
                // example, 250 kills fills 25% of the bar.
                if (c.unlock == 3)           // barra de progresso dos abates
                {
                    var pr = new Rect(x, y + 166, w, 20);
                    Gui.Bar(pr, Mathf.Clamp01(totalKills / 1000f), Gui.Accent);
                    Gui.Text(pr, UnlockProgress(c), 13, Color.white, TextAnchor.MiddleCenter, 1);
                }
                Gui.Para(new Rect(x, y + 206, w, 120), "Personagens novos aparecem aqui quando a condição é cumprida (no fim da partida).", 15, new Color(1f, 1f, 1f, 0.6f));
                return;
            }

            // abas: HERÓI (atributos) · VISUAL (gênero/acessório) · TALENTOS
            DrawCharTabs(x, y, w, col, i);
            // The tabs are 30 px tall, so advancing 40 leaves a 10 px gap. DrawCharTabs runs
            // before the `charTab == 1` check, so a click on VISUAL switches the view in the same
            // frame. A click on TALENTOS only takes effect on the next call.
            y += 40f;
            if (charTab == 1) { DrawCharVisual(c, x, y, w, r.yMax - 16f, col); return; }

            // nome com subtítulo: nome grande + subtítulo ao lado
            SplitCharName(c.name, out string cName, out string cSub);
            if (cSub.Length > 0)
            {
                // The main name's width is capped at 60% of the column, so the subtitle always
                // keeps the rest of the row minus a 12 px gap.
                float nw = Mathf.Min(Gui.TextWidth(cName, 32), w * 0.6f);
                Gui.TextFit(new Rect(x, y, nw + 4, 40), cName, 32, Color.white, TextAnchor.MiddleLeft, 2);
                Gui.TextFit(new Rect(x + nw + 12, y + 6, w - nw - 12, 34), cSub, 19,
                            new Color(1f, 0.92f, 0.75f, 0.9f), TextAnchor.MiddleLeft, 1);
            }
            else Gui.TextFit(new Rect(x, y, w, 40), c.name, 32, Color.white, TextAnchor.MiddleLeft, 2);
            Gui.TextFit(new Rect(x, y + 40, w, 24), c.origin, 16, col);
            float h1 = Gui.Para(new Rect(x, y + 72, w, 90), c.desc, 15, new Color(1f, 1f, 1f, 0.8f));
            // The description's measured height is clamped to 40–96 when advancing. For example,
            // h1 = 120 moves y by 72 + 96 + 10 = 178.
            y += 72 + Mathf.Clamp(h1, 40, 96) + 10;

            // arma inicial do personagem
            Texture2D wIcon = WeaponIcon(c.weapon);
            Gui.RoundRect(new Rect(x, y, w, 48), new Color(1f, 1f, 1f, 0.05f), 12f);
            if (wIcon != null) GUI.DrawTexture(new Rect(x + 8, y + 4, 40, 40), wIcon, ScaleMode.ScaleToFit, true);
            Gui.Text(new Rect(x + 56, y + 3, w - 60, 22), "ARMA INICIAL  •  ULTIMATE NO R", 12, new Color(1f, 1f, 1f, 0.55f), TextAnchor.MiddleLeft);
            Gui.TextFit(new Rect(x + 56, y + 22, w - 60, 24),
                WeaponRegistry.NameOf(c.weapon) + "  •  slot 1", 17, Color.white, TextAnchor.MiddleLeft);
            y += 58;

            // PASSIVA (traços de personagem, informados além dos atributos)
            var pRect = new Rect(x, y, w, 92f);
            Gui.RoundRect(pRect, new Color(1f, 0.85f, 0.4f, 0.08f), 12f);
            Gui.RoundFrame(pRect, new Color(1f, 0.85f, 0.4f, 0.5f), 1.5f, 12f);
            Gui.Text(new Rect(pRect.x + 12, pRect.y + 6, pRect.width - 24, 22), "PASSIVA  •  " + c.passiveName, 15, new Color(1f, 0.88f, 0.55f));
            Gui.Para(new Rect(pRect.x + 12, pRect.y + 32, pRect.width - 24, 56), c.passiveDesc, 14, new Color(1f, 1f, 1f, 0.82f));
            y += 92 + 10;

            // Each StatRow is 22 px tall and advances by 26.
            StatRow(new Rect(x, y, w, 22), "Vida", c.hp, col);
            y += 26; StatRow(new Rect(x, y, w, 22), "Dano", c.dmg, col);
            y += 26; StatRow(new Rect(x, y, w, 22), "Velocidade", c.speed, col);
            y += 26;

            // traços de personagem neutros (aparecem só quando o traço existe)
            string extra = "";
            // A trait appears only when it differs from neutral. `cdr` and `taken` are multipliers
            // where lower is better, so 0.85 reads as "-15% recarga". `area` 1.2 reads as "+20%
            // área". `crit`, `atk` and `steal` are additive fractions, so 0.1 reads as "+10%".
            if (c.cdr != 1f) extra += Pct(1f - c.cdr, "-") + " recarga   ";
            if (c.area != 1f) extra += Pct(c.area - 1f, "+") + " área   ";
            if (c.taken != 1f) extra += Pct(1f - c.taken, "-") + " dano recebido   ";
            if (c.crit > 0) extra += Pct(c.crit, "+") + " crítico   ";
            if (c.atk > 0) extra += Pct(c.atk, "+") + " vel. de ataque   ";
            if (c.steal > 0) extra += Pct(c.steal, "+") + " roubo de vida   ";
            // Each entry ends with spaces as a separator, and Trim removes the trailing ones
            // before drawing.
            if (extra.Length > 0)
                Gui.TextFit(new Rect(x, y + 2, w, 22), extra.Trim(), 14, new Color(0.75f, 0.9f, 1f));
        }

        // ── abas do HERÓI ──
        void DrawCharTabs(float x, float y, float w, Color col, int ci)
        {
            // Bagunca mode has no VISUAL button, so a leftover tab 1 is forced back to 0.
            int tabs = Bagunca ? 2 : 3;                         // bagunça: sem aba VISUAL
            if (Bagunca && charTab == 1) charTab = 0;
            // Tabs share the width minus 8 px gaps. For example, w = 400 with 3 tabs gives (400 −
            // 16)/3 = 128 px each.
            float tw = (w - 8 * (tabs - 1)) / tabs;
            if (Gui.Button(new Rect(x, y, tw, 30), "HERÓI", charTab == 0 ? col : Gui.PanelLight, 14, charTab == 0)) { charTab = 0; Sfx.Play(Snd.Click, 0.5f, 1.2f); }
            if (!Bagunca && Gui.Button(new Rect(x + tw + 8, y, tw, 30), "VISUAL", charTab == 1 ? col : Gui.PanelLight, 14, charTab == 1)) { charTab = 1; Sfx.Play(Snd.Click, 0.5f, 1.2f); }
            // TALENTOS always takes the last slot, the third with 3 tabs and the second with 2.
            var talBtn = new Rect(x + (tw + 8) * (tabs - 1), y, tw, 30);
            if (Gui.Button(talBtn, "TALENTOS", charTab == 2 ? col : Gui.PanelLight, 14, charTab == 2)) { charTab = 2; Sfx.Play(Snd.Click, 0.5f, 1.2f); }
            // When talent points are unspent, a small accent badge with the count overlaps the
            // TALENTOS button's top-right corner.
            int free = TalFree(ci);
            if (free > 0)
            {
                var badge = new Rect(talBtn.xMax - 14, talBtn.y - 8, 22, 22);
                Gui.RoundRect(badge, Gui.Accent, 11f);
                // Localization is suspended only while the number is drawn. The previous Suspend
                // value is restored rather than set to false.
                bool susp = Loc.Suspend; Loc.Suspend = true;
                Gui.Text(badge, free.ToString(), 12, new Color(0.2f, 0.12f, 0.02f), TextAnchor.MiddleCenter, 0);   // número não passa pelo dicionário
                Loc.Suspend = susp;
            }
        }
        /// <summary>
        /// The sign comes from the caller and the magnitude is |v|·100 rounded. For example,
        /// Pct(0.15f, "+") gives "+15%".
        /// </summary>
        static string Pct(float v, string sign) => sign + Mathf.RoundToInt(Mathf.Abs(v) * 100) + "%";

        /// <summary>Separa o subtítulo do nome do personagem: a primeira ", " é o corte.</summary>
        static void SplitCharName(string name, out string main, out string epithet)
        {
            // The split happens on the translated text. Requiring `i > 0` means a name that starts
            // with ", " stays whole. For example, "X, Y" splits into main "X" and epithet "Y".
            string n = Loc.T(name ?? "");
            int i = n.IndexOf(", ", StringComparison.Ordinal);
            if (i > 0) { main = n.Substring(0, i); epithet = n.Substring(i + 2); }
            else { main = n; epithet = ""; }
        }

        /// <summary>Lista os acessórios permitidos pela escolha de gênero do visual.</summary>
        static void BuildAccList(CharacterLook l)
        {
            // `accList` is shared static state, cleared and refilled on each call.
            accList.Clear();
            // A null look passes race −1 to AccessoryAllowed.
            int race = l != null ? l.GenderRace : -1;
            for (int k = 0; k < CharacterLook.AccessoryNames.Length; k++)
            {
                // Index 13 is always skipped.
                if (k == 13) continue;
                if (CharacterLook.AccessoryAllowed(k, race)) accList.Add(k);
            }
        }

        void DrawCharVisual(SurvivorsCharacter c, float x, float y, float w, float bottom, Color col)
        {
            Gui.TextFit(new Rect(x, y, w, 34), c.name, 28, Color.white, TextAnchor.MiddleLeft, 2);
            y += 42;

            Gui.MenuSection(new Rect(x, y, w, 22), "GÊNERO");
            y += 30;
            float gw = (w - 8) / 2;
            int g = c.Gender;
            // Clicking the already-selected gender does nothing. A change keeps the current
            // accessory.
            if (Gui.Button(new Rect(x, y, gw, 36), "Masculino", g == 0 ? col : Gui.PanelLight, 16, g == 0) && g != 0) SetCharChoice(c, 0, c.accessory);
            if (Gui.Button(new Rect(x + gw + 8, y, gw, 36), "Feminino", g == 1 ? col : Gui.PanelLight, 16, g == 1) && g != 1) SetCharChoice(c, 1, c.accessory);
            y += 48;

            Gui.MenuSection(new Rect(x, y, w, 22), "ACESSÓRIO");
            y += 30;
            // The same look object feeds both the filter and the highlighted entry.
            var lk = c.Look;                      // look resolvido UMA vez
            BuildAccList(lk);                     // ← filtra pela escolha de gênero
            // Accessory 0 is never removed here, while every other index must pass AccUsable.
            accList.RemoveAll(a => a != 0 && !AccUsable(c, a));   // ← só mostra o que PODE ser vestido
            // −2 is a sentinel for the shop cell, which is always the last entry.
            accList.Add(-2);                                       // célula "+ Mais na Loja"
            // `cur` is compared against list entries to pick the highlighted cell. A null look
            // highlights accessory 0.
            int cur = lk != null ? CharacterLook.ShownAcc(lk.accessory) : 0;
            float aw = (w - 8) / 2, ah = 26, gap = 4;
            // a grade cabe no que SOBRA até a borda: quando não cabe, as células ficam mais baixas
            int rowsAll = Mathf.CeilToInt(accList.Count / 2f);
            float avail = bottom - y;
            if (rowsAll * (ah + gap) > avail)
                ah = Mathf.Max(18f, avail / rowsAll - gap);
            for (int i = 0; i < accList.Count; i++)
            {
                int a = accList[i];
                // Even indices go in the left column and odd ones in the right, with 8 px between
                // the columns.
                var rr = new Rect(x + (i % 2) * (aw + 8), y + (i / 2) * (ah + gap), aw, ah);
                if (a == -2)
                {
                    // célula clicável que abre a loja
                    bool hov = rr.Contains(Event.current.mousePosition);
                    Gui.RoundRect(rr, new Color(HudGold.r, HudGold.g, HudGold.b, hov ? 0.3f : 0.16f), 8f);
                    Gui.RoundFrame(rr, new Color(HudGold.r, HudGold.g, HudGold.b, 0.8f), 1.2f, 8f);
                    Gui.TextFit(new Rect(rr.x + 8, rr.y, rr.width - 12, rr.height), "+ Mais na Loja", 14, HudGold, TextAnchor.MiddleCenter, 1);
                    // An invisible button over the drawn cell catches the click.
                    if (GUI.Button(rr, GUIContent.none, GUIStyle.none))
                    {
                        Sfx.Play(Snd.Click, 0.6f, 1.2f);
                        shopOpen = true;       // abre a loja
                        shopSel = -1;          // e abre no menu de TIPOS
                    }
                }
                else
                {
                    bool on = a == cur, hovA = rr.Contains(Event.current.mousePosition);
                    Gui.RoundRect(rr, on ? new Color(col.r, col.g, col.b, 0.35f) : new Color(1, 1, 1, hovA ? 0.1f : 0.05f), 8f);
                    if (on) Gui.RoundFrame(rr, col, 1.4f, 8f);
                    Gui.TextFit(new Rect(rr.x + 8, rr.y, rr.width - 12, rr.height), CharacterLook.AccessoryNames[a], 14, on ? Color.white : new Color(1, 1, 1, 0.8f), TextAnchor.MiddleLeft, 1);
                    // Clicking the highlighted accessory does nothing. Any other cell keeps the
                    // gender and switches the accessory.
                    if (GUI.Button(rr, GUIContent.none, GUIStyle.none) && !on) SetCharChoice(c, c.gender, a);
                }
            }
        }

        /// <summary>
        /// Applies the choice, then stores the character's `gender` and `accessory` fields as read
        /// after SetChoice, under keys made from the prefix plus `c.id`. Save writes them
        /// immediately.
        /// </summary>
        void SetCharChoice(SurvivorsCharacter c, int gender, int acc)
        {
            c.SetChoice(gender, acc);
            PlayerPrefs.SetInt(PrefGender + c.id, c.gender);
            PlayerPrefs.SetInt(PrefAcc + c.id, c.accessory);
            PlayerPrefs.Save();
            Sfx.Play(Snd.Click, 0.6f, 1.3f);
        }

        /// <summary>
        /// The bar fill is 0.5 + (mult − 1)·1.6, clamped. For example, 1.2 fills 0.82, 1.3125 or
        /// more fills the bar and 0.6875 or less empties it. The label reads "normal" at 1, "+20%"
        /// at 1.2 and "-20%" at 0.8. The color uses a ±0.001 tolerance around 1.
        /// </summary>
        void StatRow(Rect r, string label, float mult, Color col)
        {
            Gui.Text(new Rect(r.x, r.y, 110, r.height), label, 14, new Color(1, 1, 1, 0.75f), TextAnchor.MiddleLeft);
            // 50% = neutro (centro); maior = mais cheio, menor = mais vazio
            var bar = new Rect(r.x + 110, r.y + 5, r.width - 180, r.height - 10);
            Gui.Bar(bar, Mathf.Clamp01(0.5f + (mult - 1f) * 1.6f), col);
            string lab = Mathf.Approximately(mult, 1f) ? "normal" : ((mult > 1 ? "+" : "-") + Mathf.RoundToInt(Mathf.Abs(mult - 1) * 100) + "%");
            Gui.Text(new Rect(bar.xMax + 6, r.y, 64, r.height), lab, 14,
                     mult > 1.001f ? new Color(0.6f, 1f, 0.6f) : mult < 0.999f ? new Color(1f, 0.6f, 0.55f) : new Color(1, 1, 1, 0.6f), TextAnchor.MiddleRight);
        }

        // textos de HUD em cache: sem alocação nova a cada quadro
        static string PctText(int n)
        {
            // Values are clamped to 0–100 before indexing, so `pctTexts` needs at least 101 slots.
            // Out-of-range values display as 0% or 100%.
            n = Mathf.Clamp(n, 0, 100);
            return pctTexts[n] ?? (pctTexts[n] = n + "%");
        }

        /// <summary>
        /// Only indices inside `meterTexts` are cached. Any other value builds a new string on
        /// every call.
        /// </summary>
        static string MeterText(int n) => n >= 0 && n < meterTexts.Length ? meterTexts[n] ?? (meterTexts[n] = n + "m") : n + "m";

        string HpText(float hp, float max)
        {
            // Both values are rounded up, and negative hp shows 0, so 0.3 hp reads as 1. The
            // string is rebuilt only when either integer differs from the pair stored in
            // `hpTextA`/`hpTextB`.
            int a = Mathf.CeilToInt(Mathf.Max(0f, hp)), b = Mathf.CeilToInt(max);
            if (a != hpTextA || b != hpTextB) { hpTextA = a; hpTextB = b; hpText = a + " / " + b; }
            return hpText;
        }

        // losango: quadrado girado 45° em torno do centro
        static void Diamond(Vector2 c, float s, Color col)
        {
            // Drawing happens only on Repaint. The pivot is scaled by Gui.Scale while the square
            // itself is given in unscaled coordinates. The old matrix is restored so later drawing
            // is not rotated.
            if (Event.current.type != EventType.Repaint) return;
            var old = GUI.matrix;
            GUIUtility.RotateAroundPivot(45f, c * Gui.Scale);
            Gui.Rect(new Rect(c.x - s / 2, c.y - s / 2, s, s), col);
            GUI.matrix = old;
        }

        // placa: painel legível, aro fino e gemas nas pontas
        static void Plaque(Rect r, Color accent, float radius = 14f, bool sideGems = true)
        {
            // The frame sits 2 px outside the panel at half the accent's alpha. The gems are
            // centered on the left and right edges.
            HudGlass.ReadablePanel(r, radius);
            Gui.RoundFrame(new Rect(r.x - 2, r.y - 2, r.width + 4, r.height + 4),
                           new Color(accent.r, accent.g, accent.b, 0.5f * accent.a), 1.2f, radius + 2f);
            if (!sideGems) return;
            Diamond(new Vector2(r.x - 1, r.center.y), 6, accent);
            Diamond(new Vector2(r.xMax + 1, r.center.y), 6, accent);
        }

        /// <summary>
        /// Draws `max` dots centered in `r`, with the first `n` in the `on` color. The spacing is
        /// at most dot + 3 but shrinks so all dots fit. For example, width 60, dot 6 and max 10
        /// give a spacing of 54/9 = 6. With max 1 the divisor is 1.
        /// </summary>
        static void Pips(Rect r, int n, int max, Color on, float dot = 6f)
        {
            if (max <= 0) return;
            float gap = Mathf.Min(dot + 3, (r.width - dot) / Mathf.Max(1, max - 1)), totw = dot + gap * (max - 1);
            float x0 = r.center.x - totw / 2f, y0 = r.center.y - dot / 2f;
            var back = new Color(0f, 0f, 0f, 0.45f);
            for (int i = 0; i < max; i++)
            {
                var pr = new Rect(x0 + i * gap, y0, dot, dot);
                Gui.RoundRect(new Rect(pr.x - 1, pr.y - 1, pr.width + 2, pr.height + 2), back, dot);
                Gui.RoundRect(pr, i < n ? on : new Color(1f, 1f, 1f, 0.16f), dot / 2f);
            }
        }

        /// <summary>
        /// An icon with an ASCII art entry becomes a point-filtered texture, cached per kind and
        /// rebuilt if missing or destroyed, then tinted by GUI.color. Any other kind falls back to
        /// MapIcons.Glyph.
        /// </summary>
        static void Icon(Rect r, string kind, Color c)
        {
            if (Event.current.type != EventType.Repaint) return;
            if (HudArt.TryGetValue(kind, out var art))
            {
                if (!hudArtTex.TryGetValue(kind, out var tex) || tex == null)
                {
                    // The art is treated as square: its row count is used as both texture width
                    // and height.
                    int n = art.Length;
                    tex = new Texture2D(n, n, TextureFormat.RGBA32, false)
                    {
                        filterMode = FilterMode.Point, wrapMode = TextureWrapMode.Clamp,
                        hideFlags = HideFlags.HideAndDontSave
                    };
                    // '#' becomes opaque white and anything else becomes transparent. Row `ay` is
                    // written to `n - 1 - ay` because texture rows count up from the bottom, which
                    // keeps the first string row at the top.
                    for (int ay = 0; ay < n; ay++)
                        for (int ax = 0; ax < n; ax++)
                            tex.SetPixel(ax, n - 1 - ay, art[ay][ax] == '#' ? Color.white : new Color(1, 1, 1, 0));
                    tex.Apply();
                    hudArtTex[kind] = tex;
                }
                var old = GUI.color;
                GUI.color = c;
                GUI.DrawTexture(r, tex);
                GUI.color = old;
                return;
            }
            MapIcons.Glyph(r, kind, c);
        }

        // ícone de cada atributo
        static string StatGlyph(SStat s)
        {
            // Several stats share a glyph, and any stat not listed gets "crown".
            switch (s)
            {
                case SStat.Dano: return "swords";
                case SStat.Vida: return "heart";
                case SStat.Velocidade: return "boot";
                case SStat.Critico: return "star";
                case SStat.Recarga: return "clock";
                case SStat.VelAtaque: return "flame";
                case SStat.RouboVida: return "potion";
                case SStat.Regeneracao: return "heart";
                case SStat.Coleta: return "gem";
                case SStat.Sabedoria: return "book";
                case SStat.Armadura: return "shield";
                case SStat.PuloExtra: return "wings";
                case SStat.Impulso: return "wings";
                case SStat.Esquiva: return "eye";
                case SStat.Rolamento: return "boot";
                case SStat.Escudo: return "shield";
                case SStat.Espinhos: return "blade";
                case SStat.Amplitude: return "rune";
                case SStat.Alcance: return "eye";
                default: return "crown";
            }
        }

        // ícone do mapa da fase (na bagunça, o do mapa sorteado)
        string PhaseIcon
        {
            get
            {
                // In Bagunca mode `runMap` is clamped to 0–4, so BagMapIcons must hold five
                // entries. Otherwise phases 0, 1 and 3 have their own icon and any other phase
                // gets "rift".
                if (Bagunca) return BagMapIcons[Mathf.Clamp(runMap, 0, 4)];
                switch (phase)
                {
                    case 0: return "tree";
                    case 1: return "dune";
                    case 3: return "snow";
                    default: return "rift";
                }
            }
        }

        void DrawHud()
        {
            // Nothing is drawn without a player. The order of the calls below sets the layering,
            // so later calls paint over earlier ones.
            if (player == null) return;
            float W = Gui.W, H = Gui.H;
            DrawXpBar(W);
            DrawTimerPlaque(W);          // ao lado, no mesmo plano do XP
            DrawRightStats(W);
            DrawMatsCounter(W);
            DrawDamageRank(new Rect(W - 292, 48 + 116, 262, 0), false);
            DrawComboHud(W);
            DrawMinimap();
            DrawChestMarkers(player.transform.position);
            DrawFountainBars(player.transform.position);
            DrawShrineLabels(player.transform.position);
            DrawBossOrAltar(W, H);
            DrawMiniBossBar(W);
            DrawCampMarkers(player.transform.position);
            DrawPlayerFrame(H);
            if (runClock < 14f && st == St.Play)
            {
                // The controls hint fades in over the first 0.5 s, stays full until 13 s and fades
                // out by 14 s. For example, runClock 0.25 gives 0.5 and 13.5 gives 0.5.
                float t = Mathf.Clamp01(14f - runClock) * Mathf.Clamp01(runClock * 2);
                Gui.Text(new Rect(W / 2 - 520, H - 40, 1040, 24),
                         "Mouse gira a câmera  •  ataca para onde a câmera olha  •  Espaço pula (e pula da parede)  •  Ctrl desliza  •  Shift esquiva  •  R ultimate  •  F abre baús",
                         16, new Color(1, 1, 1, 0.7f * t), TextAnchor.MiddleCenter);
            }
            DrawSlots(W, H);
            DrawGearStrip(W, H);
        }

        void DrawXpBar(float W)
        {
            // barra de XP no topo central + cristal do nível à esquerda
            float t = Time.unscaledTime;                                       // (nunca timeScale)
            // A level change starts the pop at the current time. The first level seen after
            // `hudLastLv` is negative is only recorded and does not pop.
            if (plvl != hudLastLv) { if (hudLastLv >= 0) lvPopT = t; hudLastLv = plvl; }
            float frac = xpNeed > 0 ? Mathf.Clamp01((float)xp / xpNeed) : 0f;  // xp da partida (nunca o XP global)
            // The bar is at most 900 px wide and leaves 760 px for the side elements. For example,
            // W = 1920 gives 900 and W = 1400 gives 640.
            float cw = Mathf.Min(900f, W - 760f);
            var barRect = new Rect(W / 2 - cw / 2, 14, cw, 12);               // faixa fina
            var plate = new Rect(barRect.x - 4, barRect.y - 4, barRect.width + 8, barRect.height + 8);
            Gui.RoundRect(plate, HudInk, 10f);
            Gui.Bar(barRect, frac, new Color(0.45f, 0.85f, 1f), new Color(0.06f, 0.1f, 0.18f, 0.85f));
            // brilho que desliza no trecho cheio
            if (frac > 0.02f)
                Gui.WaveSheen(new Rect(barRect.x, barRect.y, barRect.width * frac, barRect.height),
                              new Color(1, 1, 1, 0.18f), 0.18f, 180f);
            Gui.RoundFrame(plate, new Color(HudGold.r, HudGold.g, HudGold.b, 0.45f), 1f, 10f);
            // cristal do nível: cresce e brilha por um instante ao subir de nível
            float pop = Mathf.Clamp01(1f - (t - lvPopT) * 2f);
            if (lvCrystalTex == null) lvCrystalTex = HudIcons.Crystal(new Color(0.55f, 0.8f, 1f));
            // The crystal is 46 px tall, about 52.9 px at full pop, and 72% as wide as it is tall.
            float ch = 46f * (1f + pop * 0.15f), cwr = ch * 0.72f;
            var badge = new Rect(barRect.x - 34 - cwr / 2, barRect.center.y + 4 - ch / 2, cwr, ch);
            if (pop > 0f) Gui.RadialGlow(new Rect(badge.x - 20, badge.y - 20, badge.width + 40, badge.height + 40),
                                         new Color(0.6f, 0.85f, 1f, 0.6f * pop));
            // The crystal texture is drawn only during Repaint. The level number beneath is drawn
            // on every event and drops to size 16 from level 100 on.
            if (Event.current.type == EventType.Repaint)
                GUI.DrawTexture(badge, lvCrystalTex, ScaleMode.ScaleToFit);
            // número do nível sobre o cristal
            Gui.Text(new Rect(badge.x - 10, badge.y + 4, badge.width + 20, badge.height - 8), lvText.Get(plvl), plvl >= 100 ? 16 : 20,
                     Color.white, TextAnchor.MiddleCenter, 2);
        }
    }

}
