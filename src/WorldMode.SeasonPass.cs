/*
 * Draws the season pass window and grants its rewards. It also routes the skill tree onto another
 * character's save and picks the sound for learning a tree node. The track is up to 50 level
 * columns, each with an optional free and extras reward (passFree, passPrem). Cards either claim
 * through ClaimPass or set passHover, which DrawPassPreview then draws after the scrolled group
 * closes. Claims are recorded in Save.passClaimed and saved right away. DrawTreeFor and
 * DiscardTreeFor set the shared TreeOverride fields only for the length of one call and always
 * clear them in finally.
 */
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode
    {
        /// <summary>
        /// Ownership check per reward kind. Kind 2 is a style-set piece checked through StyleSets,
        /// and kind 3 is an emote. Every other kind falls through to CosmeticOwned with the kind
        /// passed along. A kind 2 reward whose set index is out of range counts as not owned.
        /// </summary>
        bool RewardOwned(PassReward rw) => rw.kind switch
        {
            2 => PieceDef(rw, out int slot) is { } def && StyleSets.Owned(Save, def.id, slot),
            3 => EmoteOwned(rw.id),
            _ => CosmeticOwned(rw.kind, rw.id),
        };
        /// <summary>
        /// Unpacks a kind 2 reward id into set and slot, four slots per set. For example, id 9
        /// gives set 2, slot 1. Returns null for other kinds or a set index outside StyleSets.All,
        /// so callers must null-check before using slot.
        /// </summary>
        static StyleSets.Def PieceDef(PassReward rw, out int slot)
        {
            slot = Mathf.Clamp(rw.id % 4, 0, 3);
            int set = rw.id / 4;
            return rw.kind == 2 && set >= 0 && set < StyleSets.All.Length ? StyleSets.All[set] : null;
        }

        /// <summary>
        /// Grants one reward unless it is already claimed, the level is above PassLevel, or it is
        /// on the extras track without PassPremium. The claim is keyed as lvl * 2 plus 1 for the
        /// premium track, so free and premium at the same level never collide. For example, level 7
        /// gives 14 for free and 15 for premium. quiet skips the banner and sound so ClaimAllPass
        /// can show a single summary, but the save still happens on every call.
        /// </summary>
        void ClaimPass(int lvl, PassReward rw, bool quiet = false)
        {
            if (PassClaimed(lvl, rw.premium) || lvl > PassLevel || (rw.premium && !PassPremium)) return;
            Save.passClaimed.Add(lvl * 2 + (rw.premium ? 1 : 0));
            BuildOnPassClaim(rw.premium);
            string what;
            switch (rw.kind)
            {
                case 2:
                    var set = PieceDef(rw, out int slot);
                    if (set != null)
                    {
                        // Set pieces are stored in Save.cosmetics under the StyleSets key. The
                        // Contains check keeps a repeat grant from adding a duplicate entry.
                        string def = StyleSets.Key(set.id, slot);
                        if (!Save.cosmetics.Contains(def)) Save.cosmetics.Add(def);
                    }
                    what = "PEÇA DE CONJUNTO LIBERADA";
                    break;
                case 3:
                    GrantEmote(rw.id, false);
                    what = "EMOTE LIBERADO";
                    break;
                default:
                    // Titles (kind 0) use the "t:" prefix, and any other kind reaching here uses
                    // "n:". The banner text is chosen the same way, so only kinds 0 and 1 get a
                    // matching label.
                    string key = (rw.kind == 0 ? "t:" : "n:") + rw.id;
                    if (!Save.cosmetics.Contains(key)) Save.cosmetics.Add(key);
                    what = rw.kind == 0 ? "TÍTULO LIBERADO" : "ESTILO DE NOME LIBERADO";
                    break;
            }
            if (!quiet) { Fx.Banner(what, RewardName(rw) + (rw.kind == 2 ? "  ·  use na aba VISUAL (C)" : ""), rw.premium ? PassGold : PassFreeCol, 2.6f); Sfx.Play(Snd.Victory, 0.5f, 1.3f); }
            WorldSave.Save();
        }
        /// <summary>
        /// Claims every open reward from level 1 through PassLevel, free before extras at each
        /// level. It counts what it granted and shows one combined banner if that count is above
        /// zero. The conditions mirror ClaimPass's own guards, so n matches the number of claims
        /// actually made.
        /// </summary>
        int ClaimAllPass()
        {
            int n = 0;
            for (int i = PassLevel, l = 1; l <= i; l++)
            {
                if (passFree.TryGetValue(l, out var f) && !PassClaimed(l, false)) { ClaimPass(l, f, true); n++; }
                if (PassPremium && passPrem.TryGetValue(l, out var p) && !PassClaimed(l, true)) { ClaimPass(l, p, true); n++; }
            }
            if (n > 0) { Fx.Banner("RECOMPENSAS RESGATADAS", n + (n == 1 ? " item novo" : " itens novos") + "  ·  conjuntos na aba VISUAL (C), emotes na roda (G)", PassGold, 3f); Sfx.Play(Snd.Victory, 0.6f, 1.2f); }
            return n;
        }
        /// <summary>
        /// Counts with the same conditions as ClaimAllPass. That keeps the "Resgatar tudo (n)"
        /// label equal to what pressing it will grant.
        /// </summary>
        int PassClaimable()
        {
            int n = 0;
            for (int i = PassLevel, l = 1; l <= i; l++)
            {
                if (passFree.ContainsKey(l) && !PassClaimed(l, false)) n++;
                if (PassPremium && passPrem.ContainsKey(l) && !PassClaimed(l, true)) n++;
            }
            return n;
        }
        /// <summary>
        /// Display name per reward kind, or "?" when the id is out of range. Kind 2 shows the piece
        /// name at the slot decoded by PieceDef.
        /// </summary>
        static string RewardName(PassReward rw) => rw.kind switch
        {
            0 => !Titles.Valid(rw.id) ? "?" : Titles.All[rw.id].name,
            1 => !NameStyles.Valid(rw.id) ? "?" : NameStyles.All[rw.id].name,
            2 => PieceDef(rw, out int n) is { } set ? set.pieces[n] : "?",
            _ => rw.id < 0 || rw.id >= Emotes.All.Length ? "?" : Emotes.All[rw.id].name,
        };
        /// <summary>
        /// Opening the pass closes the other panels and scrolls so the column two levels before
        /// PassLevel sits at the left edge. For example, level 10 gives 8 * 132 = 1056 px, and
        /// levels 1 and 2 give 0. Setting both passScroll and the target passScrollT makes the jump
        /// instant instead of animated.
        /// </summary>
        void TogglePass()
        {
            showPass = !showPass;
            if (showPass)
            {
                EnsurePassSeason();
                showInv = showTree = showMap = showChar = showCart = showShopView = false;
                passScroll = passScrollT = Mathf.Max(0f, PassLevel - 2) * 132f;
            }
            Sfx.Play(Snd.Click, 0.5f, showPass ? 1.15f : 0.9f);
        }
        /// <summary>
        /// The main 1600x900 window is centred on the GUI canvas. It closes itself when there is no
        /// save loaded.
        /// </summary>
        void DrawPassPanel()
        {
            if (Save == null) { showPass = false; return; }
            EnsurePassSeason();
            var r = new Rect(Gui.W / 2f - 800, Gui.H / 2f - 450, 1600, 900);
            Gui.GlassPanel(r, 22);
            var mouse = Event.current.mousePosition;

            // While a shop order is pending, its view replaces the whole window, including the
            // close button and tabs.
            if (shopOrder != null)
            {
                DrawShopOrder(r, mouse);
                DrawShopError(r);
                return;
            }
            if (Gui.GlassClose(new Rect(r.xMax - 66, r.y + 26, 36, 36))) { showPass = false; return; }
            Gui.Text(new Rect(r.xMax - 92, r.y + 68, 70, 36), "F1 / Esc", 12, Gui.GlassHint, TextAnchor.UpperCenter, 0);
            // abas: Passe / Founder (próximos itens) / Meus visuais (o que já foi liberado)
            string[] tabLabel = { "Passe de Temporada", "Pacote de Fundador", "Meus visuais" };
            // Tab buttons map to passTab values through tabVal. A stored 2 is remapped to 0 before
            // drawing, so the selection highlight always lands on a shown tab.
            int[] tabVal = { 0, 1, 3 };
            if (passTab == 2) passTab = 0;
            float tx = r.x + 32;
            for (int ti = 0; ti < tabLabel.Length; ti++)
            {
                int v = tabVal[ti];
                // Each tab's width comes from its localized label plus 40 px of padding, and tx
                // advances by that width plus a 10 px gap.
                float w = Titles.Width(Loc.T(tabLabel[ti]), PEmber) + 40;
                var tr = new Rect(tx, r.y + 28, w, 44);
                bool sel = passTab == v, hov = tr.Contains(mouse);
                Gui.RoundRect(tr, sel ? new Color(PassGold.r, PassGold.g, PassGold.b, 0.22f) : new Color(1, 1, 1, hov ? 0.10f : 0.04f), 14);
                if (sel) Gui.RoundFrame(tr, new Color(PassGold.r, PassGold.g, PassGold.b, 0.8f), 1.5f, 14);
                Gui.Text(tr, tabLabel[ti], PEmber, sel ? Color.white : Gui.GlassSub, TextAnchor.MiddleCenter, 1);
                // Clicking the already-selected tab does nothing, so no click sound repeats.
                if (GUI.Button(tr, GUIContent.none, GUIStyle.none) && !sel) { passTab = v; Sfx.Play(Snd.Click, 0.4f, 1.2f); }
                tx += w + 10;
            }
            var body = new Rect(r.x + 32, r.y + 96, r.width - 64, r.height - 124);

            if (passTab == 0) DrawPassTrack(body, mouse);
            else if (passTab == 1) DrawFounderTab(body, mouse);
            else if (passTab == 3) DrawMyCosmetics(body, mouse);
            else
            {
                // Placeholder text for any passTab value that has no dedicated drawer.
                Gui.GlassInset(body, 20);
                string big = passTab == 1 ? "PACOTE DE FUNDADOR" : "LOJA DE VISUAIS";
                string sub = passTab == 1 ? "Título exclusivo de Fundador, visual especial e seu nome nos créditos do site.\nApoie o Draziland desde o começo. Em breve." : "Estilos de nome, rastros da Espada Voadora, acessórios de pet e decoração de casa.\nTudo só visual: nada que dê vantagem. Em breve.";
                Gui.Text(new Rect(body.x, body.y + body.height * 0.36f, body.width, 40), big, AscMax, PassGold, TextAnchor.MiddleCenter, 2);
                var st = new GUIStyle(GUI.skin.label) { alignment = TextAnchor.UpperCenter, wordWrap = true, fontSize = PEmber, fontStyle = FontStyle.Bold };
                st.normal.textColor = new Color(1, 1, 1, 0.75f);
                Gui.L(new Rect(body.x + 200, body.y + body.height * 0.36f + 50, body.width - 400, 80), sub, st);
            }
            DrawShopError(r);
        }
        /// <summary>
        /// Draws the pass track: a header with the level badge and XP bar, the claim-all button,
        /// the free-pass info box, and the horizontally scrolling level columns. The preview popup
        /// is drawn after EndGroup in outer coordinates so it is not clipped by the track.
        /// </summary>
        void DrawPassTrack(Rect body, Vector2 mouse)
        {
            int lvl = PassLevel;
            // cabeçalho: nível + barra de XP
            int season = 1;
            Titles.VoxelText(new Rect(body.x, body.y, 700, 44), "TEMPORADA " + season + "  ·  " + Loc.T(PassName), 28, PassGold, thick: 2, anchor: TextAnchor.MiddleLeft);
            Gui.Text(new Rect(body.x, body.y + 44, 900, 22), "Ganhe pontos jogando: monstros, chefes, masmorras e missões (metade do XP vira ponto do passe).", 14, Gui.GlassSub, TextAnchor.UpperLeft, 0);
            var badge = new Rect(body.x, body.y + 78, 74, 74);
            Gui.LevelBadge(badge, lvl);
            // Each level takes 1000 pass XP, and the bar shows the remainder. For example, passXp
            // 3450 gives 0.45 and "450 / 1000". From level 50 the bar is full and reads complete.
            float barP = lvl >= 50 ? 1f : Save.passXp % 1000 / 1000f;
            var barR = new Rect(badge.xMax + 18, badge.y + 30, 560, 16);
            Gui.Bar(barR, barP, PassGold, new Color(1, 1, 1, 0.10f));
            Gui.Text(new Rect(barR.x, barR.y - 26, 560, 22), lvl >= 50 ? "Passe completo!" : "Nível " + lvl + "  ·  " + Save.passXp % 1000 + " / " + 1000 + " para o próximo", 15, Color.white, TextAnchor.UpperLeft, 1);
            // "Resgatar tudo": coleta de uma vez o que está desbloqueado
            int claimable = PassClaimable();
            if (claimable > 0)
            {
                var allR = new Rect(barR.x + 330, barR.yMax + 4, 230, 34);
                // Pulse oscillates between 0 and 1 twice per second using unscaled time, so it
                // keeps animating while the game is paused.
                float pulse = 0.5f + 0.5f * Mathf.Sin(Time.unscaledTime * 4f);
                Gui.RoundRect(allR, new Color(PassGold.r, PassGold.g, PassGold.b, allR.Contains(mouse) ? 0.95f : 0.65f + 0.2f * pulse), 12);
                Gui.Text(allR, "Resgatar tudo (" + claimable + ")", 15, new Color(0.10f, 0.07f, 0.02f), TextAnchor.MiddleCenter, 0);
                if (GUI.Button(allR, GUIContent.none, GUIStyle.none)) ClaimAllPass();
            }
            var pr = new Rect(body.xMax - 560, body.y + 4, 560, 156);
            Gui.RoundRect(pr, new Color(0.12f, 0.08f, 0.02f, 0.55f), 18);
            Gui.RoundFrame(pr, new Color(PassGold.r, PassGold.g, PassGold.b, 0.8f), 2f, 18);
            Titles.VoxelText(new Rect(pr.x + 24, pr.y + 10, 500, 36), "PASSE GRATUITO", PObsidian, PassGold, thick: 2, anchor: TextAnchor.MiddleLeft);
            {
                var rst = new GUIStyle(GUI.skin.label) { wordWrap = true, fontSize = 15, fontStyle = FontStyle.Bold };
                rst.normal.textColor = Gui.GlassSub;
                Gui.L(new Rect(pr.x + 24, pr.y + 50, pr.width - 48, 60), "Tudo liberado para todos, só jogando: 3 conjuntos de aparência, emotes, cores de nome e títulos.", rst);
                Gui.Text(new Rect(pr.x + 24, pr.y + 108, 500, 36), "✔  Sem compras: as duas trilhas são grátis", PCrystal, new Color(0.5f, 1f, 0.6f), TextAnchor.MiddleLeft, 1);
            }

            // caminho de fases: GRÁTIS em cima, EXTRAS embaixo, rolando na horizontal
            var track = new Rect(body.x, body.y + 172, body.width, body.height - 172);
            Gui.GlassInset(track, 20);
            // The scroll limit is the width of 50 columns at 132 px each, minus the visible clip
            // width, and never below zero.
            float maxScroll = Mathf.Max(0, 50 * 132f - (track.width - 150));
            var tev = Event.current;
            if (track.Contains(mouse) && tev.type == EventType.ScrollWheel)
            {
                // The wheel moves the scroll target 40 px per delta unit, vertical and horizontal
                // combined. Use() consumes the event so nothing else under the panel scrolls.
                passScrollT = Mathf.Clamp(passScrollT + (tev.delta.y + tev.delta.x) * 40f, 0, maxScroll);
                tev.Use();
            }
            // Smoothing runs only on Repaint, once per frame. The exponential factor keeps the
            // easing the same at any frame rate. At 60 fps it closes about 15% of the remaining
            // distance per frame.
            if (tev.type == EventType.Repaint) passScroll = Mathf.Lerp(passScroll, passScrollT, 1f - Mathf.Exp(-Time.unscaledDeltaTime * 10f));
            float yFree = track.y + 70, yPrem = track.y + 70 + 230;
            Gui.Text(new Rect(track.x + 18, yFree + 60, 120, 24), "GRÁTIS", 15, PassFreeCol, TextAnchor.MiddleLeft, 1);
            Gui.Text(new Rect(track.x + 18, yPrem + 60, 120, 24), "EXTRAS", 15, PassGold, TextAnchor.MiddleLeft, 1);
            var clip = new Rect(track.x + 130, track.y + 10, track.width - 150, track.height - 20);
            // Cleared before the columns draw so that only a card under the mouse this frame sets
            // it.
            passHover = null;
            GUI.BeginGroup(clip);
            // BeginGroup shifts GUI coordinates to the clip's origin, so the mouse is re-read here
            // for the card hit tests. The outer mouse is still used for the preview.
            var lm = Event.current.mousePosition;
            for (int l = 1; l <= 50; l++)
            {
                float x = (l - 1) * 132f - passScroll;
                // Skips columns fully outside the clip. A column partly scrolled off the left,
                // with x above -132, is still drawn.
                if (x < -132f || x > clip.width) continue;
                bool reached = l <= lvl;
                // marcador do nível no topo da coluna
                var node = new Rect(x + 14, 4, 104, 40);
                Gui.RoundRect(node, reached ? new Color(PassGold.r, PassGold.g, PassGold.b, 0.85f) : new Color(1, 1, 1, 0.08f), 12);
                Gui.Text(node, l.ToString(), 20, reached ? new Color(0.15f, 0.10f, 0.02f) : Gui.GlassSub, TextAnchor.MiddleCenter, 0);
                // Only the next level to reach gets the pulsing outline.
                if (l == lvl + 1) Gui.RoundFrame(node, new Color(1, 1, 1, 0.6f + 0.3f * Mathf.Sin(Time.unscaledTime * 4f)), 2f, 12);
                var freeR = new Rect(x + 8, 60, 116, 200);
                if (passFree.TryGetValue(l, out var fw)) PassCard(freeR, l, fw, false, reached, lm);
                else PassCard(freeR, l, null, false, reached, lm);
                var premR = new Rect(x + 8, 290, 116, 200);
                if (passPrem.TryGetValue(l, out var pw)) PassCard(premR, l, pw, true, reached, lm);
                else PassCard(premR, l, null, true, reached, lm);
            }
            GUI.EndGroup();
            if (passHover.HasValue && clip.Contains(mouse)) DrawPassPreview(passHover.Value, mouse, body);
            // setas de rolagem
            if (Gui.Button(new Rect(track.x + 18, track.yMax - 60, 46, 46), "◀", Gui.PanelLight, PEmber, false)) passScrollT = Mathf.Max(0, passScrollT - 4 * 132f);
            // The arrow buttons move the target by four columns, clamped to the same range as
            // wheel scrolling.
            if (Gui.Button(new Rect(track.x + 72, track.yMax - 60, 46, 46), "▶", Gui.PanelLight, PEmber, false)) passScrollT = Mathf.Min(maxScroll, passScrollT + 4 * 132f);
        }
        /// <summary>
        /// Draws one reward card and its claim button. A null reward shows only a faint background.
        /// Extras cards are locked without PassPremium even when the level is reached. Hovering
        /// sets passHover for the preview.
        /// </summary>
        void PassCard(Rect r, int lvl, PassReward? rw, bool prem, bool reached, Vector2 m)
        {
            var tint = prem ? PassGold : PassFreeCol;
            if (rw == null)   // nível da temporada sem este tipo de recompensa: só o fundo apagado
            { Gui.RoundRect(r, new Color(1, 1, 1, 0.03f), 14); return; }
            var w = rw.Value;
            bool locked = !reached || (prem && !PassPremium);
            bool claimed = PassClaimed(lvl, prem);
            bool readyClaim = !locked && !claimed;
            bool hover = r.Contains(m);
            float pulse = readyClaim ? 0.5f + 0.5f * Mathf.Sin(Time.unscaledTime * 4f) : 0f;
            Gui.RoundRect(r, new Color(tint.r * 0.2f, tint.g * 0.2f, tint.b * 0.25f, 0.75f), 14);
            Gui.RoundFrame(r, new Color(tint.r, tint.g, tint.b, readyClaim ? 0.6f + 0.4f * pulse : hover ? 0.6f : 0.3f), readyClaim ? 2.5f : 1.5f, 14);
            if (hover) passHover = w;
            // Extras-track set pieces get a soft glow. Adding lvl to the sine phase keeps
            // neighbouring cards from pulsing in step.
            if (w.kind == 2 && prem) Gui.SoftGlow(r, new Color(tint.r, tint.g, tint.b, 0.12f + 0.08f * Mathf.Sin(Time.unscaledTime * 2f + lvl)), 10);   // peça da trilha extra: brilho suave
            // ícone conforme o tipo de recompensa
            var ic = new Rect(r.x + r.width / 2 - 34, r.y + 16, 68, 68);
            switch (w.kind)
            {
                case 0: MapIcons.Glyph(ic, "star", Titles.Valid(w.id) ? Titles.Col(Titles.All[w.id].rarity) : tint); break;
                case 1: Titles.VoxelText(new Rect(r.x, r.y + 20, r.width, 60), "Aa", 38, NameStyles.Col(w.id), thick: 3, anchor: TextAnchor.MiddleCenter); break;
                case 2:
                    { var setDef = PieceDef(w, out int slot);
                        if (setDef != null)
                        {
                            Gui.RoundRect(new Rect(ic.x - 4, ic.y - 4, ic.width + 8, ic.height + 8), new Color(setDef.color.r, setDef.color.g, setDef.color.b, 0.18f), 16);
                            ItemIcons.Slot(ic, StyleSets.Piece(setDef.id, slot));
                        } break; }
                default:
                    { var ed = w.id >= 0 && w.id < Emotes.All.Length ? Emotes.All[w.id] : null;
                        var ec = ed != null ? Emotes.RarityColor(ed.rarity) : tint;
                        Gui.RoundRect(ic, new Color(0.99f, 0.98f, 0.96f, 0.95f), 34);
                        Gui.RoundFrame(ic, ec, 2.5f, 34);
                        if (ed != null) MapIcons.Glyph(new Rect(ic.x + 14, ic.y + 14, 40, 40), ed.icon, Color.Lerp(ec, new Color(0.18f, 0.16f, 0.26f), 0.25f)); break; }
            }
            // The kind is clamped into RewardKinds, so an unexpected kind still shows a label
            // instead of indexing out of range.
            Gui.Text(new Rect(r.x + 6, r.y + 94, r.width - 12, 18), RewardKinds[Mathf.Clamp(w.kind, 0, RewardKinds.Length - 1)], PTile, Gui.GlassHint, TextAnchor.MiddleCenter, 0);
            Gui.TextFit(new Rect(r.x + 6, r.y + 114, r.width - 12, 40), RewardName(w), 15, Color.white, TextAnchor.UpperCenter, 1);
            var act = new Rect(r.x + 10, r.yMax - 42, r.width - 20, 32);
            if (claimed)
                Gui.Text(act, "✔ resgatado", 14, new Color(0.5f, 1f, 0.6f), TextAnchor.MiddleCenter, 1);
            else if (locked)
                Gui.Text(act, prem && !PassPremium ? "premium" : "nível " + lvl, PHay, Gui.GlassHint, TextAnchor.MiddleCenter, 0);
            else
            {
                Gui.RoundRect(act, new Color(tint.r, tint.g, tint.b, hover ? 0.95f : 0.75f), 10);
                Gui.Text(act, "Resgatar", 15, new Color(0.08f, 0.06f, 0.02f), TextAnchor.MiddleCenter, 0);
                // A single click claims with the banner and sound, because quiet is left false.
                if (GUI.Button(act, GUIContent.none, GUIStyle.none)) ClaimPass(lvl, w);
            }
            // The dark overlay is drawn last so it covers the icon, text and label of a locked
            // card.
            if (locked) Gui.RoundRect(r, new Color(0, 0, 0, 0.3f), 14);
        }
        // prévia do prêmio ao passar o mouse (some sozinha ao tirar o mouse)
        void DrawPassPreview(PassReward w, Vector2 mouse, Rect body)
        {
            bool isSet = w.kind == 2;
            float pw = isSet ? 320f : 340f, ph = isSet ? 420f : 150f;
            // The popup sits up-right of the cursor. It flips to the left if it would pass the
            // body's right edge, and drops below the cursor if it would rise above the body top.
            float px = mouse.x + 24, py = mouse.y - ph - 12;
            if (px + pw > body.xMax) px = mouse.x - pw - 24;
            if (py < body.y) py = mouse.y + 24;
            var pr = new Rect(px, py, pw, ph);
            var tint = w.premium ? PassGold : PassFreeCol;
            Gui.RoundRect(new Rect(pr.x + 3, pr.y + 6, pr.width, pr.height), new Color(0, 0, 0, 0.4f), 16);
            Gui.RoundRect(pr, new Color(0.05f, 0.06f, 0.11f, 0.97f), 16);
            Gui.RoundFrame(pr, new Color(tint.r, tint.g, tint.b, 0.9f), 2f, 16);
            string kind = RewardKinds[Mathf.Clamp(w.kind, 0, RewardKinds.Length - 1)];
            Gui.Text(new Rect(pr.x, pr.y + 10, pr.width, 18), kind + "  ·  GRÁTIS", 12, tint, TextAnchor.MiddleCenter, 1);
            Gui.TextFit(new Rect(pr.x + 12, pr.y + 30, pr.width - 24, 28), RewardName(w), 20, Color.white, TextAnchor.MiddleCenter, 1);
            string desc = "";
            switch (w.kind)
            {
                case 0:
                    if (Titles.Valid(w.id)) desc = "Título " + Titles.RarityNames[Titles.All[w.id].rarity] + ": aparece acima do seu nome para todos verem.";
                    break;
                case 1:
                    {
                        string nm = string.IsNullOrEmpty(Save.charName) ? "Herói" : Save.charName;
                        // Loc.Suspend is saved and restored rather than reset to false, so a
                        // caller that already had it set keeps it set after the player's name is
                        // drawn.
                        bool prevSuspend = Loc.Suspend;
                        Loc.Suspend = true;
                        Titles.VoxelText(new Rect(pr.x, pr.y + 62, pr.width, 44), nm, 26, NameStyles.Col(w.id), thick: 3, anchor: TextAnchor.MiddleCenter);
                        Loc.Suspend = prevSuspend;
                        desc = "A cor do seu nome para todos verem.";
                        break;
                    }
                case 2:
                    {
                        var set = PieceDef(w, out int slot);
                        if (set != null)
                        {
                            // Builds the four shown gear pieces and swaps in the rewarded piece at
                            // its slot. The character preview then shows the piece on the player's
                            // current look and weapon.
                            var gear = new Item[4];
                            for (int i = 0; i < 4; i++) gear[i] = Save.ShownGear(i);
                            gear[slot] = StyleSets.Piece(set.id, slot);
                            ItemPreview.DrawCharacter(new Rect(pr.x + 10, pr.y + 60, pr.width - 20, pr.height - 120), Save.look, gear[0], gear[1], gear[2], gear[3], EquippedWeaponItem(Save.weapon));
                            desc = "Conjunto " + set.name + "  ·  " + StyleSets.SlotNames[slot] + "\nSó visual: escolha na aba VISUAL (C).";
                        }
                        break;
                    }
                default:
                    if (w.id >= 0 && w.id < Emotes.All.Length)
                    {
                        var ed = Emotes.All[w.id];
                        desc = "Emote " + Emotes.RarityName(ed.rarity) + ": " + ed.desc;
                    }
                    break;
            }
            var st = new GUIStyle(GUI.skin.label) { alignment = TextAnchor.UpperCenter, wordWrap = true, fontSize = 14, fontStyle = FontStyle.Bold };
            st.normal.textColor = new Color(1, 1, 1, 0.78f);
            // The description's vertical position depends on the content above it: below the
            // character for sets, below the sample name for name styles, or right under the title
            // otherwise.
            Gui.L(new Rect(pr.x + 14, isSet ? pr.yMax - 58 : w.kind == 1 ? pr.y + 106 : pr.y + 64, pr.width - 28, 56), desc, st);
        }
        // aba "Meus visuais": escolha do estilo de nome entre os já liberados
        void DrawMyCosmetics(Rect body, Vector2 mouse)
        {
            Gui.GlassInset(body, 20);
            Gui.Text(new Rect(body.x + 28, body.y + 20, 400, 28), "ESTILO DO NOME", PEmber, CharSec, TextAnchor.UpperLeft, 1);
            Gui.Text(new Rect(body.x + 28, body.y + 48, 900, 22), "Muda a cor das letras de voxel do seu nome para todos verem. O título você escolhe no painel C.", PHay, Gui.GlassHint, TextAnchor.UpperLeft, 0);
            string nm = string.IsNullOrEmpty(Save.charName) ? "Herói" : Save.charName;
            for (int i = 0; i < NameStyles.All.Length; i++)
            {
                // Name style 0 always counts as owned. Other styles are owned through the kind 1
                // cosmetic check.
                bool owned = i == 0 || CosmeticOwned(1, i);
                // Grid of four columns with 376 px horizontal and 150 px vertical pitch. For
                // example, style 5 lands in column 1, row 1.
                var cell = new Rect(body.x + 28 + i % 4 * 376, body.y + 90 + i / 4 * 150, 360, 136);
                bool inUse = Save.nameStyle == i, hov = cell.Contains(mouse);
                Gui.GlassRow(cell, hov && owned, inUse, 16);
                bool prevSuspend = Loc.Suspend;
                Loc.Suspend = true;
                Titles.VoxelText(new Rect(cell.x, cell.y + 14, cell.width, 56), nm, 28, owned ? NameStyles.Col(i) : new Color(0.4f, 0.42f, 0.5f), owned ? 1f : 0.6f, 3, TextAnchor.MiddleCenter, false);
                Loc.Suspend = prevSuspend;
                Gui.Text(new Rect(cell.x, cell.y + 78, cell.width, 22), NameStyles.All[i].name, 16, owned ? Color.white : Gui.GlassHint, TextAnchor.MiddleCenter, 1);
                Gui.Text(new Rect(cell.x, cell.y + 102, cell.width, 20), inUse ? "em uso" : owned ? "clique para usar" : "Passe de Temporada", 12, inUse ? new Color(0.5f, 1f, 0.6f) : Gui.GlassHint, TextAnchor.MiddleCenter, 0);
                // Only an owned style that is not already in use reacts to a click. Choosing it
                // saves immediately.
                if (owned && !inUse && GUI.Button(cell, GUIContent.none, GUIStyle.none))
                {
                    Save.nameStyle = i;
                    WorldSave.Save();
                    Sfx.Play(Snd.Click, 0.5f, 1.25f);
                }
            }
        }
        /// <summary>Abre a Árvore num personagem qualquer (Arena Ranqueada) usando os NÓS do save dele: ao fechar
        /// o X ele devolve false (o host aplica o rollback no placar).</summary>
        public bool DrawTreeFor(WorldSave s, System.Action apply, System.Action save)
        {
            // The wrap styles are built on the first call only and then reused.
            if (wrap == null)
            {
                wrap = new GUIStyle(GUI.skin.label) { wordWrap = true, richText = true, fontSize = PObsidian };
                wrap.normal.textColor = Color.white;
                wrapSmall = new GUIStyle(wrap) { fontSize = 16 };
            }
            // The override fields point the tree drawing at the given save and callbacks. The
            // finally block clears them and resets showTree, even if drawing throws, so the normal
            // tree panel does not keep using the other save.
            TreeOverride = s; TreeOverrideApply = apply; TreeOverrideSave = save;
            try
            {
                showTree = true;
                treeTab = 0;
                if (loadoutWeaponTab == -2) loadoutWeaponTab = -1;
                DrawTree();
                // If the tree was closed this frame and a snapshot exists, the changes are
                // reverted before returning false.
                if (!showTree && treeSnapshot != null) TreeRevert();
                return showTree;                                       // false = o host reverte o placar
            }
            finally { TreeOverride = null; TreeOverrideApply = null; TreeOverrideSave = null; showTree = false; }
        }

        /// <summary>Descarta as mudanças de árvore feitas nessa sessão de atribuição (volta o save ao snapshot).</summary>
        public void DiscardTreeFor(WorldSave s, System.Action apply)
        {
            // Does nothing when no snapshot exists. Otherwise it reverts against the given save,
            // with no save callback set during the revert.
            if (treeSnapshot == null) return;
            TreeOverride = s; TreeOverrideApply = apply;
            try { TreeRevert(); }
            finally { TreeOverride = null; TreeOverrideApply = null; TreeOverrideSave = null; }
        }
        /// <summary>
        /// Major, Keystone, Mastery and Ascendancy nodes play the rune sound through PlayFixed.
        /// Every other node kind plays the ordinary tree-node click.
        /// </summary>
        static void PassiveLearnSound(PNodeKind kind)
        {
            if (kind is PNodeKind.Major or PNodeKind.Keystone or PNodeKind.Mastery or PNodeKind.Ascendancy)
                Sfx.PlayFixed(Snd.Rune, 0, 0.9f, 1f);
            else
                Sfx.Play(Snd.TreeNode, 0.7f);
        }
    }
}
