/*
 * Draws the party mode's immediate-mode GUI each frame and builds the 3D podium: board hints and
 * the space legend, fading toasts, floating name tags, the decision panel for the current ask, the
 * minigame HUD stages, final standings and the pause menu. Decision panels never change game state
 * themselves; a click calls SendInput with a kind matching askKind (1 roll, 2 fork, 3 confirm, 4
 * shop) plus an option and a value. The methods read shared state: seats and seatCount, the phase
 * st, mgId, the ask fields, and finalOrderPacked, which packs the seat index of each rank in 3
 * bits. The static helpers at the end map the extra item kinds 12 and up onto zero-based tables.
 */
using Unity.Netcode;
using UnityEngine;

/*
 * UI do Modo Festa: pistas do tabuleiro, painéis de decisão, HUD de minigame, placar,
 * resultado e final, mais as tabelas do pack de itens extras. Parte do PartyMode (partial).
 */
namespace SelvaNex
{
    public partial class PartyMode
    {
        /* =================== HUD AO VIVO DAS CASAS ESPECIAIS =================== */

        private void DrawHints()
        {
            float w = Gui.W, h = Gui.H;
            Gui.Text(new Rect(w - 520f, h - 40f, 500f, 24f), "Tab: visão geral do tabuleiro  •  Esc: menu",
                ItMeteor, Gui.GlassHint, TextAnchor.MiddleRight, 1);

            // The button returns true only on the frame it is clicked, so showLegend flips once,
            // and the check below sees the new value in the same frame.
            if (Gui.Button(new Rect(w - 180f, h - 84f, 160f, 36f), showLegend ? "fechar legenda" : "legenda das casas", Gui.PanelLight, ItMeteor))
                showLegend = !showLegend;

            if (!showLegend) return;
            // The panel sits above the legend button with a 12 px gap and grows 40 px per space
            // type; with 7 colors it is 280 tall and its top is at h - 376.
            Rect panel = new Rect(w - 520f, h - 84f - 12f - SpaceColors.Length * 40f, 500f, SpaceColors.Length * 40f);
            Gui.RoundRect(panel, new Color(0.03f, 0.04f, 0.08f, 0.85f), 14f);
            for (int i = 0; i < SpaceColors.Length; i++)
            {
                // Each row is 39 px apart and starts 8 px down, so all rows fit inside the
                // 40-per-entry panel height.
                Rect r = new Rect(panel.x + 14f, panel.y + 8f + i * 39f, panel.width - 28f, 36f);
                Gui.RoundRect(new Rect(r.x, r.y + 8f, 20f, 20f), SpaceColors[i], 5f);
                // Entry 6 takes its name and description from the goal when one is set, otherwise
                // from the static tables, so SpaceNames and SpaceDescs need at least as many
                // entries as SpaceColors.
                string sname = i == 6 && goal != null ? goal.SpaceName : SpaceNames[i];
                string sdesc = i == 6 && goal != null ? goal.SpaceDesc : SpaceDescs[i];
                Gui.Text(new Rect(r.x + 30f, r.y, 150f, 20f), sname, ItMeteor, Color.white, TextAnchor.MiddleLeft, 1);
                Gui.TextFit(new Rect(r.x + 30f, r.y + 18f, r.width - 30f, 18f), sdesc, 12, Gui.GlassSub, TextAnchor.MiddleLeft, 0);
            }
        }

        private void DrawToasts()
        {
            // Unscaled time keeps toasts aging and fading even when Time.timeScale is changed by
            // the pause menu.
            float now = Time.unscaledTime;
            // The loop walks backwards so RemoveAt does not shift an unchecked entry into the
            // current index; every toast lives 6 seconds.
            for (int i = toasts.Count - 1; i >= 0; i--)
                if (now - toasts[i].t > 6f) toasts.RemoveAt(i);

            float w = Gui.W, x = w - 470f, y0 = 120f;
            for (int i = 0; i < toasts.Count; i++)
            {
                PToast t = toasts[i];
                float age = now - t.t;
                // Alpha fades in over the first 0.2 s (age * 5 reaches 1) and fades out over the
                // last 0.67 s; at age 5.7 it is (6 - 5.7) * 1.5 = 0.45.
                float a = Mathf.Clamp01(age * 5f) * Mathf.Clamp01((6f - age) * 1.5f);
                // Toasts stack downward 44 px apart from y 120 in list order.
                Rect r = new Rect(x, y0 + i * 44f, 450f, 38f);
                Gui.RoundRect(r, new Color(0.03f, 0.04f, 0.08f, 0.7f * a), 10f);
                Gui.TextFit(new Rect(r.x + 12f, r.y, r.width - 24f, r.height), t.text, ItSwap,
                    new Color(t.color.r, t.color.g, t.color.b, a), TextAnchor.MiddleLeft, 1);
            }
        }

        private void DrawNameTags(bool mg)
        {
            // Name tags need the camera to project pawn positions, so nothing is drawn without
            // one.
            if (cam == null) return;
            for (int i = 0; i < seatCount; i++)
            {
                PSeat s = seats[i];
                if (s == null || s.pawn == null || !s.pawn.Visible) continue;
                Vector3 w = s.pawn.Head + Vector3.up * 0.25f;
                Vector3 sp = cam.WorldToScreenPoint(w);
                // sp.z is the depth in front of the camera; points behind it or closer than 0.5
                // units are skipped so tags don't appear mirrored or huge.
                if (sp.z < 0.5f) continue;
                // Screen coordinates have their origin at the bottom left in pixels; GUI rects use
                // a top-left origin in units scaled by Gui.Scale, so y is flipped and both axes
                // are divided.
                float x = sp.x / Gui.Scale;
                float y = (Screen.height - sp.y) / Gui.Scale;
                // Loc.Suspend is raised only around drawing a player name and lowered right after;
                // every name draw in this file is wrapped the same way, and the pair must stay
                // balanced so later text is unaffected.
                Loc.Suspend = true;
                Gui.Text(new Rect(x - 120f, y - 22f, 240f, 22f), s.name, mg ? ItMeteor : ItSwap, s.color, TextAnchor.MiddleCenter, 1);
                Loc.Suspend = false;
                // On the board, the remaining step count floats above the pawn whose turn it is,
                // and only while steps remain.
                if (!mg && s.moveLeft > 0 && i == turnSeat)
                    Gui.Text(new Rect(x - 60f, y - 78f, 120f, 54f), s.moveLeft.ToString(), 46, Color.white, TextAnchor.MiddleCenter, 3);
                // In minigame 4 the fuse is shown above the bomb holder, clamped so it never shows
                // a negative time.
                if (mg && st == PSt.MgPlay && mgId == 4 && i == bombHolder)
                    Gui.Text(new Rect(x - 60f, y - 70f, 120f, 40f), Mathf.Max(0f, bombFuse).ToString("0.0"), 26, Hex("ff7ac8"), TextAnchor.MiddleCenter, 2);
            }
        }

        private void DrawAskPanel()
        {
            float w = Gui.W, h = Gui.H;
            // Nothing is drawn when no question is pending or the asking seat index is invalid.
            if (askKind == 0 || !ValidSeat(askSeat)) return;
            // Players who are not deciding see a "choosing" banner in the asker's color, which is
            // hidden once askSent is set.
            if (!MyAsk)
            {
                if (askSent) return;
                Rect wt = new Rect(w / 2f - 300f, h - 86f, 600f, 46f);
                Gui.RoundRect(wt, new Color(0.03f, 0.04f, 0.08f, 0.6f), 12f);
                string nm;
                Loc.Suspend = true;
                nm = seats[askSeat].name;
                Loc.Suspend = false;
                Gui.TextFit(new Rect(wt.x + 12f, wt.y, wt.width - 24f, wt.height),
                    nm + " está escolhendo...", ItCage, seats[askSeat].color, TextAnchor.MiddleCenter, 1);
                return;
            }
            /* ----- É A SUA decisão: painéis comuns (quem decide é o local). ----- */
            PSeat me = seats[mySeat];
            // The mouse position is read once here for the shop cards' hover highlight.
            Vector2 mp = Event.current.mousePosition;

            switch (askKind)
            {
                case 1:
                    // Pick modes 1 and 3 hand the whole panel to the target picker; mode 2 shows
                    // the golden die number picker; any other mode shows the normal roll panel.
                    if (uiPickMode == 1 || uiPickMode == 3) { DrawPlusTargetPanel(); return; }
                    {
                        Rect p = new Rect(w / 2f - 430f, h - 250f, 860f, 220f);
                        Gui.GlassPanel(p);
                        if (uiPickMode == 2)
                        {
                            Gui.Text(new Rect(p.x, p.y + 14f, p.width, 30f), "Dado Dourado: escolha o número",
                                ItTriple, Hex("ffd23f"), TextAnchor.MiddleCenter, 1);
                            // Six 90 px buttons 102 px apart starting 130 px in leave 130 px on
                            // each side of the 860 px panel; a click sends the item slot being
                            // used and the chosen face 1..6.
                            for (int n = 1; n <= 6; n++)
                                if (Gui.Button(new Rect(p.x + 130f + (n - 1) * 102f, p.y + 62f, 90f, 80f), n.ToString(),
                                    new Color(0.45f, 0.35f, 0.1f, 1f), 34))
                                { SendInput(1, uiPickSlot, n); return; }
                            // Cancel only clears the local pick state; nothing is sent, so the
                            // player returns to the roll panel.
                            if (Gui.Button(new Rect(p.x + p.width / 2f - 90f, p.yMax - 58f, 180f, 44f),
                                "Cancelar", Gui.PanelLight, ItCage))
                            { uiPickMode = 0; uiPickSlot = -1; return; }
                        }
                        else
                        {
                            Gui.Text(new Rect(p.x + 24f, p.y + 12f, 400f, 30f), "SUA VEZ!", 24, Gui.Accent, TextAnchor.MiddleLeft, 2);
                            // A plain roll sends slot -1 and value 0, unlike the golden die, which
                            // carries the slot and the chosen face.
                            if (Gui.MenuButton(new Rect(p.x + 24f, p.y + 54f, 300f, 120f), "ROLAR O DADO", "play2", 4, 24))
                            { SendInput(1, -1, 0); return; }
                            Gui.Text(new Rect(p.x + 24f, p.y + 178f, 300f, 24f), "ou aperte Espaço", 13, Gui.GlassHint, TextAnchor.MiddleCenter, 0);
                            // askA == 1 marks that an item was already used this turn, and the
                            // item row is drawn in that state.
                            bool used = askA == 1;
                            Gui.Text(new Rect(p.x + 350f, p.y + 14f, 480f, 26f), used ? "já usou um item neste turno" : "itens (um por turno):", ItSwap, Gui.GlassSub, TextAnchor.MiddleLeft, 1);
                            DrawPlusItemRow(p, me, used);
                            return;
                        }
                    }
                    // This break is reached only in golden die mode on a frame with no click,
                    // because the roll branch always returns.
                    break;

                case 2:
                {
                    Rect p = new Rect(w / 2f - 330f, h - 170f, 660f, 140f);
                    Gui.GlassPanel(p);
                    Gui.Text(new Rect(p.x, p.y + 12f, p.width, 30f), "BIFURCAÇÃO! Escolha o caminho", ItBlink, Gui.Accent, TextAnchor.MiddleCenter, 2);
                    // ForkLeftOption says which of the options 0 and 1 lies on the screen's left,
                    // and the right button sends the other one.
                    int leftOpt = ForkLeftOption();
                    if (Gui.MenuButton(new Rect(p.x + 30f, p.y + 56f, 280f, 60f), "<  ESQUERDA", null, 2, ItTriple))
                    { SendInput(2, leftOpt, 0); return; }
                    if (Gui.MenuButton(new Rect(p.xMax - 310f, p.y + 56f, 280f, 60f), "DIREITA  >", null, 2, ItTriple))
                    { SendInput(2, 1 - leftOpt, 0); return; }
                    Gui.Text(new Rect(p.x, p.yMax - 22f, p.width, 20f), "A / D (ou setas)  •  as setas no tabuleiro mostram os dois caminhos", 12, Gui.GlassHint, TextAnchor.MiddleCenter, 0);
                    break;
                }

                case 3:
                {
                    Rect p = new Rect(w / 2f - 360f, h - 190f, 720f, 160f);
                    Gui.GlassPanel(p);
                    // The confirmation wording comes from the goal using the ask values, with
                    // generic texts when there is no goal; yes sends 1 and no sends 0.
                    Gui.TextFit(new Rect(p.x + 24f, p.y + 16f, p.width - 48f, 50f),
                        goal != null ? goal.BuyText(askA, askB, askC) : "Confirmar?", ItTriple, Color.white, TextAnchor.MiddleCenter, 1);
                    if (Gui.MenuButton(new Rect(p.x + 40f, p.y + 80f, 300f, 58f), goal != null ? goal.BuyYes(askA, askB, askC) : "SIM", null, 4, ItTriple))
                    { SendInput(3, 1, 0); return; }
                    if (Gui.Button(new Rect(p.xMax - 340f, p.y + 82f, 300f, 54f), goal != null ? goal.BuyNo(askA, askB, askC) : "NÃO", Gui.PanelLight, ItSteal))
                    { SendInput(3, 0, 0); return; }
                    break;
                }

                case 4:
                {
                    Rect p = new Rect(w / 2f - 420f, h - 260f, 840f, 230f);
                    Gui.GlassPanel(p);
                    Gui.Text(new Rect(p.x, p.y + 12f, p.width, 30f),
                        "LOJA DO MASCATE  •  você tem " + me.coins + " moedas", ItTriple, Hex("2ac8b8"), TextAnchor.MiddleCenter, 2);
                    for (int k = 0; k < 3; k++)
                    {
                        // askC packs up to three offered items, 6 bits each; askC = 2 | 5 << 6 |
                        // 13 << 12 offers items 2, 5 and 13, and a field value of ItemKinds or
                        // above marks an empty slot that is skipped.
                        int item = (askC >> (k * 6)) & 0x3F;
                        if (item >= ItemKinds) continue;
                        Rect card = new Rect(p.x + 24f + k * 266f, p.y + 52f, 256f, 116f);
                        // Whether the player can afford the item sets the card brightness, frame
                        // width, icon alpha, price color, and whether the card accepts clicks.
                        bool can = me.coins >= ItemPrice(item);
                        Gui.RoundRect(card, new Color(ItemColor(item).r * 0.22f, ItemColor(item).g * 0.22f, ItemColor(item).b * 0.22f, can && card.Contains(mp) ? 1f : 0.8f), 12f);
                        Gui.RoundFrame(card, ItemColor(item), can ? 1.6f : 0.6f, 12f);
                        DrawItemIcon(new Rect(card.x + 8f, card.y + 4f, 44f, 44f), item, can ? 1f : 0.5f);
                        Gui.TextFit(new Rect(card.x + 56f, card.y + 6f, card.width - 64f, 28f),
                            ItemName(item), ItHook, ItemColor(item), TextAnchor.MiddleLeft, 1);
                        Gui.ParaFit(new Rect(card.x + 10f, card.y + 48f, card.width - 20f, 42f),
                            ItemDesc(item), 12, new Color(1, 1, 1, 0.75f), TextAnchor.UpperLeft);
                        Gui.Text(new Rect(card.x, card.yMax - 26f, card.width, 22f),
                            ItemPrice(item) + " moedas", ItSwap, can ? Hex("ffe07a") : new Color(1f, 0.5f, 0.45f), TextAnchor.MiddleCenter, 1);
                        // The hover hook runs for every shown card, whether or not it is
                        // affordable.
                        PlusShopHover(card, item, k);
                        // An invisible button covers the whole card; it sends the slot index k,
                        // not the item kind, and declining sends -1.
                        if (can && GUI.Button(card, GUIContent.none, GUIStyle.none))
                        { SendInput(4, k, 0); return; }
                    }
                    if (Gui.Button(new Rect(p.x + p.width / 2f - 120f, p.yMax - 52f, 240f, 42f),
                        "Não, obrigado", Gui.PanelLight, ItCage))
                    { SendInput(4, -1, 0); return; }
                    break;
                }
            }
        }

        /* ----------------------------- Resultado e minigames ----------------------------- */

        private void DrawMinigameHud()
        {
            float w = Gui.W, h = Gui.H;
            // A negative mgId means no minigame is active, so the HUD draws nothing.
            if (mgId < 0) return;

            if (st == PSt.MgIntro)
            {
                // The intro panel stays hidden while the minigame guide is on screen.
                if (MgGuidePanel.Showing) return;
                Rect p = new Rect(w / 2f - 470f, h * 0.16f, 940f, 560f);
                Gui.GlassPanel(p);
                Gui.Text(new Rect(p.x, p.y + 24f, p.width, 30f), "MINIGAME  •  todos contra todos", ItSteal, Gui.GlassSub, TextAnchor.MiddleCenter, 1);
                Gui.Text(new Rect(p.x, p.y + 56f, p.width, 64f), MgNames[mgId].ToUpperInvariant(), 50, Gui.Accent, TextAnchor.MiddleCenter, 3);
                Gui.Para(new Rect(p.x + 70f, p.y + 142f, p.width - 140f, 120f), MgHow[mgId], ItTriple, Color.white);
                Gui.Text(new Rect(p.x, p.y + 280f, p.width, 30f), "Objetivo: " + MgGoal[mgId], ItTriple, Hex("9cff8a"), TextAnchor.MiddleCenter, 1);
                Gui.Text(new Rect(p.x, p.y + 322f, p.width, 26f), "WASD ou setas: andar  •  Espaço ou Shift: impulso", ItCage, Gui.GlassSub, TextAnchor.MiddleCenter, 1);
                Gui.Text(new Rect(p.x, p.y + 356f, p.width, 26f), "Prêmio: 1º +10 moedas  •  2º +6  •  3º +4  •  depois +3, +2, +1", ItHook, Hex("ffe07a"), TextAnchor.MiddleCenter, 1);
                // Online the intro always lasts 9 s, offline it lasts AfkTime, both counted from
                // mgIntroAt; 3.2 s into a 9 s intro, left is 5.8 and the display shows 6.
                float left = (NetOn ? 9f : AfkTime) - (Time.unscaledTime - mgIntroAt);
                if (!NetOn)
                {
                    // The offline start button only sets mgReadyLocal; the move to the next phase
                    // is driven elsewhere.
                    if (Gui.MenuButton(new Rect(p.x + p.width / 2f - 180f, p.yMax - 120f, 360f, 70f), "COMEÇAR", "play2", 4, 26))
                        mgReadyLocal = true;
                    Gui.Text(new Rect(p.x, p.yMax - 42f, p.width, 24f), "ou aperte Espaço  •  começa sozinho em " + Mathf.Max(0, Mathf.CeilToInt(left)) + " s", ItMeteor, Gui.GlassHint, TextAnchor.MiddleCenter, 0);
                }
                else Gui.Text(new Rect(p.x, p.yMax - 100f, p.width, 50f), "começa em " + Mathf.Max(0, Mathf.CeilToInt(left)), 34, Color.white, TextAnchor.MiddleCenter, 2);
            }
            else if (st == PSt.MgCount)
            {
                // The countdown rounds up and never shows 0: 2.3 shows 3 and 0.2 shows 1.
                int n = Mathf.Max(1, Mathf.CeilToInt(mgCountT));
                Gui.Text(new Rect(0f, h * 0.32f, w, 160f), n.ToString(), 140, Color.white, TextAnchor.MiddleCenter, 4);
                Gui.Text(new Rect(0f, h * 0.32f + 160f, w, 40f), MgNames[mgId], 28, Gui.Accent, TextAnchor.MiddleCenter, 2);
            }
            else if (st == PSt.MgPlay)
            {
                // "VAI!" covers the first 0.8 s of play on top of the normal HUD.
                if (mgClock < 0.8f)
                    Gui.Text(new Rect(0f, h * 0.32f, w, 160f), "VAI!", 130, Hex("9cff8a"), TextAnchor.MiddleCenter, 4);
                /* tempo + contagem viva */
                Rect top = new Rect(w / 2f - 280f, 14f, 560f, 70f);
                Gui.RoundRect(top, new Color(0.03f, 0.04f, 0.08f, 0.62f), 14f);
                Gui.Text(new Rect(top.x, top.y + 4f, top.width, 30f), MgNames[mgId], ItReverse, Gui.Accent, TextAnchor.MiddleCenter, 2);
                // Elimination games add the number of players still in; the others show the live
                // score list instead.
                float left = Mathf.Max(0f, mgDurNow - mgClock);
                string info = MgElim[mgId]
                    ? "restam " + AliveCount() + "  •  " + Mathf.CeilToInt(left) + " s"
                    : Mathf.CeilToInt(left) + " s";
                Gui.Text(new Rect(top.x, top.y + 36f, top.width, 26f), info, ItSteal, Color.white, TextAnchor.MiddleCenter, 1);
                // In minigame 5 the banner takes the target tile's color, and its name turns into
                // "..." once colorDropped is set.
                if (mgId == 5 && colorTarget >= 0)
                {
                    Rect t = new Rect(w / 2f - 200f, 96f, 400f, 56f);
                    Gui.RoundRect(t, new Color(TileColors[colorTarget].r, TileColors[colorTarget].g, TileColors[colorTarget].b, 0.9f), 14f);
                    Gui.Text(t, colorDropped ? "..." : TileColorNames[colorTarget], 30, Color.white, TextAnchor.MiddleCenter, 2);
                }
                if (!MgElim[mgId]) DrawMgScores();
                // Only a local human who is out gets the spectating notice; in minigame 2 the
                // falling notice shows only when that player is not out.
                if (ValidSeat(mySeat) && seats[mySeat].mout && !seats[mySeat].bot)
                    Gui.Text(new Rect(0f, h - 90f, w, 30f), "Você saiu  •  assistindo o resto da rodada", ItTriple, Hex("ff8a7a"), TextAnchor.MiddleCenter, 2);
                else if (mgId == 2 && ValidSeat(mySeat) && seats[mySeat].falling)
                    Gui.Text(new Rect(0f, h - 90f, w, 30f), "Caiu! Voltando para a plataforma...", ItTriple, Hex("ff8a7a"), TextAnchor.MiddleCenter, 2);
            }
            else if (st == PSt.MgResults)
            {
                DrawMgResults();
            }
        }

        private void DrawMgScores()
        {
            // The panel grows 32 px per seat below a 30 px header.
            Rect p = new Rect(Gui.W - 300f, 100f, 280f, 30f + seatCount * 32f);
            Gui.RoundRect(p, new Color(0.03f, 0.04f, 0.08f, 0.62f), 12f);
            Gui.Text(new Rect(p.x + 14f, p.y + 6f, p.width - 28f, 22f),
                mgId == 2 ? "TEMPO NO CÍRCULO" : "CRISTAIS", ItMeteor, Gui.GlassSub, TextAnchor.MiddleLeft, 1);
            for (int i = 0; i < seatCount; i++)
            {
                PSeat s = seats[i];
                Rect row = new Rect(p.x + 14f, p.y + 30f + i * 32f, p.width - 28f, 30f);
                Loc.Suspend = true;
                Gui.TextFit(new Rect(row.x, row.y, row.width - 70f, row.height), s.name, ItSwap, s.color, TextAnchor.MiddleLeft, 1);
                Loc.Suspend = false;
                // In minigame 2 mscore counts tenths of a second, so 137 shows as "13.7 s"; other
                // games show the raw count.
                string sc = mgId == 2 ? (s.mscore / 10f).ToString("0.0") + " s" : s.mscore.ToString();
                Gui.Text(new Rect(row.xMax - 70f, row.y, 70f, row.height), sc, ItHook, Color.white, TextAnchor.MiddleRight);
            }
        }

        private void DrawMgResults()
        {
            Rect p = new Rect(Gui.W / 2f - 360f, Gui.H * 0.14f, 720f, 90f + seatCount * 52f);
            Gui.GlassPanel(p);
            Gui.Text(new Rect(p.x, p.y + 16f, p.width, 40f), "RESULTADO  •  " + MgNames[mgId], 28, Gui.Accent, TextAnchor.MiddleCenter, 2);
            // For each rank the inner loop draws every seat with that mrank, so tied seats each
            // get their own row, and a seat whose mrank is outside 0..seatCount-1 is never listed.
            int rows = 0;
            for (int rank = 0; rank < seatCount; rank++)
                for (int s = 0; s < seatCount; s++)
                {
                    PSeat sit = seats[s];
                    if (sit.mrank != rank) continue;
                    Rect row = new Rect(p.x + 30f, p.y + 72f + rows * 52f, p.width - 60f, 46f);
                    // The local player's row is drawn more opaque than the others.
                    Gui.RoundRect(row, new Color(sit.color.r * 0.2f, sit.color.g * 0.2f, sit.color.b * 0.2f, s == mySeat ? 0.95f : 0.7f), 10f);
                    Gui.Text(new Rect(row.x + 14f, row.y, 60f, row.height), (rank + 1) + "º", 24, rank == 0 ? Gui.Accent : Color.white, TextAnchor.MiddleLeft, 2);
                    Loc.Suspend = true;
                    Gui.TextFit(new Rect(row.x + 80f, row.y, row.width - 260f, row.height), sit.name, 19, sit.color, TextAnchor.MiddleLeft, 1);
                    Loc.Suspend = false;
                    Gui.Text(new Rect(row.xMax - 170f, row.y, 156f, row.height),
                        "+" + sit.mgCoins + " moedas", ItSteal, Hex("ffe07a"), TextAnchor.MiddleRight);
                    rows++;
                }
        }

        /* ----------------------------- Pódio e final ----------------------------- */

        private void StartPodium()
        {
            // The old podium is destroyed first so repeated calls never stack two podiums; without
            // a root nothing is built.
            DestroyPodium();
            if (root == null) return;
            podiumRoot = VoxelFactory.Pivot(root, PodiumPos, "Podio");
            Color marble = Hex("f2ece0");
            Color gold = Hex("ffd23f");
            // Index 0 is the center step and the tallest, index 1 the left, index 2 the right,
            // matching ranks 1st, 2nd and 3rd.
            float[] hs = { 1.2f, 0.8f, 0.5f };
            float[] xs = { 0f, -2.2f, 2.2f };
            for (int s = 0; s < 3; s++)
            {
                // Each block is centered at half its height, so its base rests on the podium
                // pivot's floor.
                VoxelFactory.Cube(podiumRoot, new Vector3(xs[s], hs[s] * 0.5f, 0f), new Vector3(2f, hs[s], 2f), marble, false, false, true);
                // A thin plaque just above the front top edge of each step is gold, silver or
                // bronze by step.
                VoxelFactory.Cube(podiumRoot, new Vector3(xs[s], hs[s] + 0.02f, 0.95f), new Vector3(0.6f, 0.04f, 0.1f),
                    s == 0 ? gold : (s == 1 ? Hex("d8d8e8") : Hex("d89a5a")), true, false, false);
            }
            /* Competidores nos degraus (1º/2º/3º) ou ao lado (4º/5º) — sempre O MESMO peão que corria. */
            for (int rank = 0; rank < seatCount; rank++)
            {
                // Rank r's seat sits in bits 3r..3r+2; finalOrderPacked = 17 (binary 010 001) puts
                // seat 1 first and seat 2 second.
                int s = (finalOrderPacked >> (rank * 3)) & 7;
                if (!ValidSeat(s) || seats[s].pawn == null) continue;
                PartyPawn pw = seats[s].pawn;
                // The top three stand on their step tops; lower ranks stand on the ground in a row
                // 3 units in front, 1.8 apart starting at x -4.5.
                Vector3 pos = rank < 3 ? PodiumPos + new Vector3(xs[rank], hs[rank], 0f)
                                       : PodiumPos + new Vector3(-4.5f + (rank - 3) * 1.8f, 0f, 3f);
                pw.SetVisible(true);
                pw.Place(pos);
                pw.yaw = 180f;
                // The winner gets pose 1, the other step places pose 0, and everyone else pose 2.
                pw.pose = rank == 0 ? 1 : (rank < 3 ? 0 : 2);
            }
            Fx.Burst(PodiumPos + Vector3.up * 3f, gold, 30, 9f);
            Sfx.Play(Snd.Cheer, 0.8f, 1f, 0f);
        }

        private void DestroyPodium()
        {
            // Unity's Destroy takes effect at the end of the frame, so the reference is cleared
            // now so that no later code uses the dying object.
            if (podiumRoot != null) Destroy(podiumRoot.gameObject);
            podiumRoot = null;
        }

        private void DrawFinal()
        {
            // The final screen stays empty until finalStep reaches 1.
            if (finalStep < 1) return;
            float w = Gui.W, h = Gui.H;

            Rect board = new Rect(w - 560f, 130f, 520f, 110f + seatCount * 46f);
            Gui.GlassPanel(board);
            Gui.Text(new Rect(board.x, board.y + 16f, board.width, 36f), "CLASSIFICAÇÃO FINAL", 26, Gui.Accent, TextAnchor.MiddleCenter, 2);
            for (int r = 0; r < seatCount; r++)
            {
                // Rows read the same 3-bit packed order as the podium, so both show the same
                // ranking.
                int s = (finalOrderPacked >> (r * 3)) & 7;
                if (!ValidSeat(s)) continue;
                Rect row = new Rect(board.x + 20f, board.y + 64f + r * 46f, board.width - 40f, 40f);
                Gui.RoundRect(row, new Color(seats[s].color.r * 0.2f, seats[s].color.g * 0.2f, seats[s].color.b * 0.2f, 0.8f), 10f);
                Gui.Text(new Rect(row.x + 10f, row.y, 50f, row.height), (r + 1) + "º", ItTriple, r == 0 ? Gui.Accent : Color.white, TextAnchor.MiddleLeft, 2);
                Loc.Suspend = true;
                Gui.TextFit(new Rect(row.x + 56f, row.y, 170f, row.height), seats[s].name, ItHook, seats[s].color, TextAnchor.MiddleLeft, 1);
                Loc.Suspend = false;
                // The goal's score text, when there is a goal, is shown before the coin count.
                Gui.TextFit(new Rect(row.x + 230f, row.y, row.width - 240f, row.height),
                    (goal != null ? goal.ScoreText(s) : "") + "  •  " + seats[s].coins + " moedas",
                    ItMeteor, Color.white, TextAnchor.MiddleRight);
            }

            float fy = h - 120f;
            // Four button sets follow: offline from the hall, plain offline, online host, and
            // online guest.
            if (!NetOn && hallDriven)
            {
                /* Na festa do Saguão: um toque e todo mundo volta para o pátio. */
                if (Gui.MenuButton(new Rect(w / 2f - 160f, fy, 320f, 64f), "VOLTAR", null, 4, ItReverse))
                    HallEnd(true);
            }
            else if (!NetOn)
            {
                // The return after StartOffline stops the rest of this draw from running against
                // the new match.
                if (Gui.MenuButton(new Rect(w / 2f - 330f, fy, 320f, 64f), "JOGAR DE NOVO", "play2", 4, ItReverse))
                { StartOffline(); return; }
                if (Gui.Button(new Rect(w / 2f + 10f, fy + 4f, 320f, 56f), "VOLTAR", Gui.PanelLight, ItTriple))
                    BackToSetup();
            }
            else if (NetHost)
            {
                if (Gui.MenuButton(new Rect(w / 2f - 330f, fy, 320f, 64f), "VOLTAR À SALA", null, 4, ItReverse))
                { HostBackToLobby(); return; }
                if (Gui.Button(new Rect(w / 2f + 10f, fy + 4f, 320f, 56f), "SAIR DA SALA", Gui.PanelLight, ItTriple))
                    LeaveMatch();
            }
            else
            {
                Gui.Text(new Rect(0f, fy - 40f, w, 30f), "Esperando o anfitrião voltar para a sala...", ItSteal, NetBlue, TextAnchor.MiddleCenter, 1);
                if (Gui.Button(new Rect(w / 2f - 160f, fy + 4f, 320f, 56f), "SAIR DA SALA", Gui.PanelLight, ItTriple))
                    LeaveMatch();
            }
        }

        /* ----------------------------- Pausa ----------------------------- */

        private void DrawPause()
        {
            float w = Gui.W, h = Gui.H;
            // A half-transparent black layer dims the whole screen under the menu.
            Gui.Rect(new Rect(0f, 0f, w, h), new Color(0f, 0f, 0f, 0.5f));
            Gui.Text(new Rect(0f, h * 0.26f, w, 70f), NetOn ? "MENU" : "PAUSA", 60, Color.white, TextAnchor.MiddleCenter, 3);
            // The online branches never touch Time.timeScale, while the offline exits reset it to
            // 1.
            if (NetOn) Gui.Text(new Rect(0f, h * 0.26f + 70f, w, 26f), "online a partida não para", ItCage, new Color(1f, 0.8f, 0.5f), TextAnchor.MiddleCenter, 1);
            float y = h * 0.45f;
            if (Gui.Button(new Rect(w / 2f - 170f, y, 340f, 60f), "CONTINUAR", Gui.Accent, 24))
            {
                // Continuing restores normal time before leaving the menu.
                paused = false;
                Time.timeScale = 1f;
                return;
            }
            if (!NetOn)
            {
                if (Gui.Button(new Rect(w / 2f - 170f, y + 76f, 340f, 54f), "SAIR DA PARTIDA", Gui.PanelLight, ItTriple))
                {
                    paused = false;
                    Time.timeScale = 1f;
                    // Offline exit goes back to the hall when the match was started from it,
                    // otherwise to the setup screen.
                    if (hallDriven) HallEnd(true);
                    else BackToSetup();
                    return;
                }
            }
            else if (Gui.Button(new Rect(w / 2f - 170f, y + 76f, 340f, 54f), NetHost ? "ENCERRAR A PARTIDA" : "SAIR DA SALA", Gui.PanelLight, ItTriple))
            { paused = false; LeaveMatch(); return; }
            // The exit-mode button is hidden for hall-driven matches, which leave only through the
            // hall.
            if (!hallDriven && Gui.Button(new Rect(w / 2f - 170f, y + 146f, 340f, 54f), "SAIR DO MODO", Gui.PanelLight, ItTriple))
            { paused = false; Time.timeScale = 1f; Exit(); }
        }

        /* ----------------------------- Itens (pack extra, kinds 12+) ----------------------------- */

        private static int PlAim(int it)
        {
            // Extra items occupy kinds 12..ItemKinds-1 and index their tables at it - 12; any
            // other kind gets 0.
            return it >= 12 && it < ItemKinds ? PlusAimKind[it - 12] : 0;
        }

        private static int PlRange(int it)
        {
            return it >= 12 && it < ItemKinds ? PlusRanges[it - 12] : 0;
        }

        private static bool IsPlus(int it)
        {
            return it >= 12 && it < ItemKinds;
        }

        private int PlAimAny(int it)
        {
            // Items that need a target always report aim kind 1; others use their table value.
            if (!ItemNeedsTarget(it)) return PlAim(it);
            return 1;
        }

        private string PlusItemName(int it)
        {
            // The index is clamped to 0..12 with no kind check, so the tables need at least 13
            // entries, a kind below 12 reads entry 0, and one above 24 reads entry 12 instead of
            // throwing.
            return PlusNames[Mathf.Clamp(it - 12, 0, 12)];
        }

        private string PlusItemDesc(int it)
        {
            return PlusDescs[Mathf.Clamp(it - 12, 0, 12)];
        }

        private static Color PlusItemColor(int it)
        {
            return PlusColors[Mathf.Clamp(it - 12, 0, 12)];
        }

        private static int PlusPrice(int it)
        {
            return PlusPrices[Mathf.Clamp(it - 12, 0, 12)];
        }
    }
}
