/*
 * Draws the party mode's IMGUI screens and makes the server's decisions for bots. OnGUI is the
 * entry point each GUI pass: it picks the setup, online, joining or lobby menu by state, or, once
 * a game is running, the in-game HUD layers. The banner helpers share the pb* fields, so a banner
 * set by PBanner or cleared by ClearPBanner is what DrawPartyBanner and PreloadGlyphs read on
 * later frames. BotAnswer and the local key handler both answer the current ask (askKind,
 * askA..askC), bots through HostInput and the local player through SendInput. HostFinal ranks
 * seats at game end and broadcasts the result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using Unity.Netcode;
using Unity.Services.Multiplayer;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// PARTY MODE — Festa do Tabuleiro: um jogo de tabuleiro (rodadas, casas, dados, itens, lojas,
    /// eventos) com um MINIGAME entre as rodadas, tudo misturado. Offline: o dono do
    /// jogo é o host; online: o host decide TUDO e manda o estado para os clientes. Bots
    /// completam as vagas.
    /// </summary>
    public partial class PartyMode : MonoBehaviour, IHallMode
    {
        /// <summary>
        /// Shows a title banner, or extends the one already up. A null or empty title does nothing,
        /// so it cannot replace a live banner.
        /// </summary>
        void PBanner(string title, string sub, Color c, float seconds)
        {
            if (string.IsNullOrEmpty(title)) return;
            sub = sub ?? "";
            float now = Time.unscaledTime;
            // The banner is still on screen while its age is under its duration; ClearPBanner's
            // start of -99 keeps this false.
            bool live = now - pbStart < pbDur;
            pbColor = c;
            // Repeating the same title and subtitle while it is live keeps the animation running
            // and only stretches the end. Example: started at t=10 for 2s, called again at t=11
            // with 2s, so pbDur = max(2, 1+2) = 3 and it ends at t=13 instead of popping in again.
            // The color still changes.
            if (live && title == pbTitle && sub == pbSub) { pbDur = Mathf.Max(pbDur, now - pbStart + seconds); return; }
            pbTitle = title; pbSub = sub; pbStart = now;
            // A new banner gets at least 0.4s, even for zero or negative seconds.
            pbDur = Mathf.Max(0.4f, seconds);
        }

        // Bake a cada repaint: os caracteres visíveis antes dos banners/telões aparecerem.
        void PreloadGlyphs()
        {
            Font f = Gui.UiFont;
            if (f == null) return;
            if (!string.IsNullOrEmpty(pbTitle) && Time.unscaledTime - pbStart < pbDur)
            {
                // Titles of three characters or fewer use the big size, matching the size
                // DrawPartyBanner picks, so the glyphs are baked at the size that will be drawn.
                f.RequestCharactersInTexture(Loc.T(pbTitle), Gui.QSize(pbTitle.Length <= 3 ? PbBigSize : PbSize), FontStyle.Bold);
                if (pbSub.Length > 0) f.RequestCharactersInTexture(Loc.T(pbSub), Gui.QSize(24), FontStyle.Bold);
            }
            // These are the characters the top bar draws (round label, digits, slash, intro and
            // end labels), requested ahead of time at size 24.
            f.RequestCharactersInTexture(Loc.T("RODADA 0123456789/ PREPARANDO A FESTA FIM DE JOGO"), Gui.QSize(24), FontStyle.Bold);
        }

        void ClearPBanner()
        {
            pbTitle = null; pbSub = "";
            // A start far in the past with zero duration makes both PBanner's live check and
            // DrawPartyBanner's age check fail.
            pbStart = -99f; pbDur = 0f;
        }

        void DrawPartyBanner()
        {
            if (string.IsNullOrEmpty(pbTitle)) return;
            float now = Time.unscaledTime;
            float age = now - pbStart;
            if (age < 0f || age > pbDur) return;
            // Alpha fades in over the first 0.1s and out over the last 0.3s. Example: pbDur 2 and
            // age 1.85 give 1 × (0.15/0.3) = 0.5.
            float a = Mathf.Clamp01(age / 0.1f) * Mathf.Clamp01((pbDur - age) / 0.3f);
            if (a <= 0.01f) return;
            // ease-out bounce
            float pop = age < 0.14f ? Mathf.Lerp(1.22f, 1f, age / 0.14f) : 1f;
            // The band sits at 30% of the screen height. Its height grows from 30 to 64 extra
            // units when there is a subtitle.
            float w = Gui.W, h = Gui.H * 0.3f;
            int titleSize = pbTitle.Length <= 3 ? PbBigSize : PbSize;
            bool hasSub = pbSub.Length > 0;
            float bh = titleSize + (hasSub ? 64 : 30);
            // The two colored lines grow out from the center to full width over the first 0.2s
            // (age × 5).
            float slide = Mathf.Clamp01(age * 5f);
            Color c = pbColor;
            Gui.Rect(new Rect(0, h - 14, w, bh), new Color(0.02f, 0.03f, 0.07f, 0.45f * a));
            Gui.Rect(new Rect(w * 0.5f * (1f - slide), h - 14, w * slide, 3), new Color(c.r, c.g, c.b, a));
            Gui.Rect(new Rect(w * 0.5f * (1f - slide), h - 14 + bh - 3, w * slide, 3), new Color(c.r, c.g, c.b, 0.6f * a));
            var gm = GUI.matrix;
            // The pivot is scaled by Gui.Scale because GUI.matrix works in screen pixels, while
            // the layout here is in Gui's virtual units.
            if (pop > 1.001f) GUIUtility.ScaleAroundPivot(new Vector2(pop, pop), new Vector2(w * 0.5f, h + titleSize * 0.5f) * Gui.Scale);
            Gui.Text(new Rect(0, h, w, titleSize + 12), pbTitle, titleSize, new Color(c.r, c.g, c.b, a), TextAnchor.MiddleCenter, 3);
            // The saved matrix is restored right after the title, so the pop scale does not reach
            // the subtitle or later drawing.
            GUI.matrix = gm;
            if (hasSub)
                Gui.Text(new Rect(0, h + titleSize + 8, w, 34), pbSub, 24, new Color(1, 1, 1, 0.85f * a), TextAnchor.MiddleCenter, 1);
        }

        // resposta automática do servidor para bots (e para perguntas sem resposta)
        void BotAnswer(int kind, int s)
        {
            // Server-side answer for seat s to the current ask of type kind. Bot choices aim at
            // the goal's target space; dist is 99 when the goal gives none, which rules out the
            // distance-based items.
            PSeat q = seats[s];
            int target = goal.BotTargetSpace(s);
            int dist = target >= 0 ? StepsTo(q.space, target, 40) : 99;
            switch (kind)
            {
                case 1:
                {
                    // askA equal to 1 makes the bot skip item use at once and answer -1.
                    if (askA == 1) { HostInput(s, kind, -1, 0); return; }
                    int use = -1, arg = 0;
                    // Up to three item slots are scanned; the first item whose condition holds is
                    // used, and the loop stops once use is set.
                    for (int i = 0; i < 3 && use < 0; i++)
                    {
                        int it = q.items[i];
                        if (it < 0) continue;
                        switch (it)
                        {
                            case 6:
                                if (q.hp <= 2) use = i;
                                // Inside this switch, continue moves on to the next slot, so the
                                // item kinds in these cases never reach the checks for 9 and up
                                // below.
                                continue;
                            case 7:
                                if (seatCount >= 3 || rng.Next(2) == 0) use = i;
                                continue;
                            case 8:
                                if ((dist > 6 && dist <= 9) || rng.Next(3) == 0) use = i;
                                continue;
                            case 5:
                                if (!q.shield && q.coins >= 10) use = i;
                                continue;
                            case 1:
                                // When the target is 1 to 6 steps away, the item is used with that
                                // distance as its argument. Otherwise there is a 1 in 4 chance to
                                // use it with 6.
                                if (dist >= 1 && dist <= 6) { use = i; arg = dist; }
                                else if (rng.Next(4) == 0) { use = i; arg = 6; }
                                continue;
                            case 0:
                                if ((dist > 6 && dist <= 14) || rng.Next(3) == 0) use = i;
                                continue;
                            case 4:
                                if (rng.Next(4) == 0) use = i;
                                continue;
                            case 3:
                                // The slot is used only if this space has no trap owner and is not
                                // space 0, and then only half the time.
                                if (trapOwner[q.space] < 0 && q.space != 0 && rng.Next(2) == 0) use = i;
                                continue;
                            case 2:
                            {
                                // rouba de quem está melhor (sem escudo)
                                int best = -1, bestScore = -1;
                                for (int j = 0; j < seatCount; j++)
                                {
                                    if (j == s || seats[j].shield) continue;
                                    // Goal score counts three times as much as coins. Example:
                                    // score 2 with 5 coins gives 11, and score 1 with 10 coins
                                    // gives 13, so the second seat is picked.
                                    int score = goal.ScoreOf(j) * 3 + seats[j].coins;
                                    if (score > bestScore) { bestScore = score; best = j; }
                                }
                                // The item is used only if the chosen victim holds at least 3
                                // coins; with no unshielded rival, it is not used.
                                if (best >= 0 && seats[best].coins >= 3) { use = i; arg = best; }
                                continue;
                            }
                        }
                        if (it >= 12)
                        {
                            // Item ids 12 and up are decided by PlusBotUse. The target it returns
                            // must also pass PlusValidTarget.
                            if (PlusBotUse(s, it, out int plusTarget) && PlusValidTarget(s, it, plusTarget)) { use = i; arg = plusTarget; }
                        }
                        else if (it >= 9 && goal.BotUseItem(it - 9, s, out int goalArg))
                        {
                            // Ids 9 to 11 are goal items; the goal receives them as 0 to 2 and
                            // supplies the argument.
                            use = i; arg = goalArg;
                        }
                    }
                    // use stays -1 when no item qualified, which is the same answer as a pass.
                    HostInput(s, kind, use, arg);
                    return;
                }
                case 2:
                {
                    // The fork is at askA when that is a valid space index; otherwise the bot's
                    // own space is used.
                    PSpace sp = spaces[askA >= 0 && askA < spaces.Count ? askA : q.space];
                    int pick = rng.Next(2);
                    if (target >= 0)
                    {
                        int d0 = sp.next0 >= 0 ? StepsTo(sp.next0, target, 40) : 99;
                        int d1 = sp.next1 >= 0 ? StepsTo(sp.next1, target, 40) : 99;
                        // When the two branches differ in distance to the target, the closer one
                        // is taken 85% of the time. Ties and the other 15% keep the coin flip.
                        if (d0 != d1 && rng.Next(100) >= 15) pick = d1 < d0 ? 1 : 0;
                    }
                    HostInput(s, kind, pick, 0);
                    return;
                }
                case 3:
                    HostInput(s, kind, goal.BotBuy(s, askA, askB, askC), 0);
                    return;
                case 4:
                {
                    int pick = -1;
                    // A bot tries to buy only 65% of the time; otherwise it answers -1.
                    if (rng.Next(100) < 65)
                    {
                        int bestPrice = -1;
                        for (int u = 0; u < 3; u++)
                        {
                            // askC packs three offered item ids in 6-bit fields, slot u at bits 6u
                            // to 6u+5. Values of ItemKinds or more are skipped as empty.
                            int it = (askC >> (u * 6)) & 63;
                            if (it >= ItemKinds) continue;
                            int price = ItemPrice(it);
                            // The bot picks the dearest item it can afford while keeping 8 coins
                            // spare. Example: 20 coins with prices 5, 12 and 15: 15+8 > 20 fails,
                            // 12+8 = 20 passes, so the 12-coin slot is picked.
                            if (q.coins >= price + 8 && price > bestPrice) { bestPrice = price; pick = u; }
                        }
                    }
                    HostInput(s, kind, pick, 0);
                    return;
                }
                default:
                    // Other ask kinds send no input; they only mark the host answer as given.
                    hostAnswered = true;
                    return;
            }
        }

        IEnumerator HostFinal()
        {
            // The game-end event is sent before the banner. The wait of 3s is a little longer than
            // the 2.6s banner.
            Emit(1, 10, 0, 0, 0, 0, null);
            Banner(1, 2.6f, "FIM DE JOGO!", "hora dos bônus");
            yield return new WaitForSeconds(3f);
            // The goal's end-of-game bonuses finish before scores are read for ranking.
            yield return StartCoroutine(goal.OnGameEnd());
            int[] rank = new int[seatCount];
            for (int i = 0; i < seatCount; i++) rank[i] = i;
            // The order is score, then the goal's tie-break, then coins, each highest first, and
            // finally lower seat index. Two seats never compare equal, so the ranking is the same
            // on every run.
            Array.Sort(rank, (x, y) =>
            {
                int sx = goal.ScoreOf(x), sy = goal.ScoreOf(y);
                if (sx != sy) return sy.CompareTo(sx);
                sx = goal.TieBreak(x); sy = goal.TieBreak(y);
                if (sx != sy) return sy.CompareTo(sx);
                if (seats[x].coins != seats[y].coins) return seats[y].coins.CompareTo(seats[x].coins);
                return x.CompareTo(y);
            });
            int packed = 0;
            // Each seat index takes 3 bits in finishing order, which is enough for 8 seats.
            // Example: rank [2,0,1] packs to 2 | 0<<3 | 1<<6 = 66.
            for (int i = 0; i < seatCount; i++) packed |= (rank[i] & 7) << (i * 3);
            Emit(24, rank[0], 0, 0, 0, packed, null);
            Banner(1, 4f, seats[rank[0]].name + " VENCEU A FESTA!", goal.ScoreText(rank[0]));
        }

        /// <summary>
        /// True only while the current ask belongs to the local human seat and no answer has been
        /// sent for it yet.
        /// </summary>
        bool MyAsk => askKind != 0 && askSeat == mySeat && ValidSeat(mySeat) && !seats[mySeat].bot && !askSent;

        void UpdateAskKeys()
        {
            if (!MyAsk || st != PSt.Board) return;
            // For ask kinds 1 and 4, keys handled by PlusAskKeys come first and end the frame's
            // handling.
            if ((askKind == 1 || askKind == 4) && PlusAskKeys()) return;
            // Space passes on item use, but only when uiPickMode is 0.
            if (askKind == 1 && uiPickMode == 0 && InputUtil.KeyDown(AVKey.Space)) { SendInput(1, -1, 0); return; }
            if (askKind == 2)
            {
                float x = InputUtil.WASD().x;
                int left = ForkLeftOption();
                // The stick only counts when it crosses ±0.5 since the last frame, so holding it
                // sends one choice. Left and right map to the branch that is on that side of the
                // screen, not to a fixed branch index.
                if (x < -0.5f && forkPrevX >= -0.5f) SendInput(2, left, 0);
                else if (x > 0.5f && forkPrevX <= 0.5f) SendInput(2, 1 - left, 0);
                else if (InputUtil.KeyDown(AVKey.Alpha1)) SendInput(2, left, 0);
                else if (InputUtil.KeyDown(AVKey.Alpha2)) SendInput(2, 1 - left, 0);
                forkPrevX = x;
                return;
            }
            // Outside a fork ask the previous x is reset, so the next fork starts from neutral and
            // a stick already held does not count as a crossing.
            forkPrevX = 0f;
        }

        // qual opção da bifurcação aparece à esquerda na tela
        int ForkLeftOption()
        {
            // Falls back to option 0 when there is no camera, the fork index is out of range or
            // the space has fewer than two exits.
            if (cam == null || askA < 0 || askA >= spaces.Count) return 0;
            PSpace sp = spaces[askA];
            if (sp.next0 < 0 || sp.next1 < 0) return 0;
            Vector3 p0 = cam.WorldToScreenPoint(spaces[sp.next0].pos);
            Vector3 p1 = cam.WorldToScreenPoint(spaces[sp.next1].pos);
            // When both successors project to the same x, option 0 counts as the left one.
            return p0.x <= p1.x ? 0 : 1;
        }

        // SETUP --------------------------------------------------------
        void DrawSetup()
        {
            float W = Gui.W;
            Gui.Rect(new Rect(0, 0, W, Gui.H), new Color(0.02f, 0.03f, 0.06f, 0.35f));
            Gui.Text(new Rect(0, 34, W, 70), DisplayName.ToUpperInvariant(), 58, Gui.Accent, TextAnchor.MiddleCenter, 3);
            Gui.Text(new Rect(0, 104, W, QuickWait), "2 a 8 jogadores  •  bots completam as vagas  •  um minigame por rodada", ItSteal, new Color(0.85f, 0.95f, 1f, 0.85f), TextAnchor.MiddleCenter, 1);
            if (goal != null)
                Gui.TextFit(new Rect(W / 2f - 640, 136, 1280, 28), goal.Rule, ItCage, new Color(1f, 0.9f, 0.6f), TextAnchor.MiddleCenter, 1);

            // personagem
            Rect panel = new Rect(W / 2f - 640, 190, 760, 560);
            Gui.GlassPanel(panel, 22);
            Gui.Text(new Rect(panel.x + 24, panel.y + 16, 400, 30), "SEU PERSONAGEM", ItReverse, Color.white, TextAnchor.MiddleLeft, 1);
            // The preview look is built once on the first setup frame and reused after that.
            if (setupLook == null) setupLook = MyLook();
            Rect sp = new Rect(panel.x + panel.width / 2f - 150, panel.y + 80, 300, 300);
            Gui.RoundRect(sp, new Color(0.2f, 0.25f, 0.35f, 0.9f), 150);
            // personagem inteiro (cabeça única cairia no dourado padrão do preview full-body)
            Texture2D setupPortrait = HeadPortraits.Get(SeatPortraitId(8), setupLook);
            if (setupPortrait != null) GUI.DrawTexture(new Rect(sp.x + 8, sp.y + 8, sp.width - 16, sp.height - 16), setupPortrait, ScaleMode.ScaleToFit, true);
            // Loc.Suspend is raised only around the player's name and lowered right after, so
            // labels drawn later are handled by Loc as usual.
            Loc.Suspend = true;
            Gui.Text(new Rect(panel.x, panel.y + 400, panel.width, 40), BravanixMode.LoadName(), 30, Color.white, TextAnchor.MiddleCenter, 2);
            Loc.Suspend = false;
            Gui.Text(new Rect(panel.x, panel.y + 446, panel.width, 26), "o seu personagem joga em todos os modos  •  os bots ganham visuais sorteados", ItSwap, Gui.GlassSub, TextAnchor.MiddleCenter, 1);

            // opções
            Rect op = new Rect(W / 2f + 140, 190, 500, 560);
            Gui.GlassPanel(op, 22);
            Gui.Text(new Rect(op.x + 24, op.y + 16, 400, 30), "PARTIDA", ItReverse, Color.white, TextAnchor.MiddleLeft, 1);
            float oy = op.y + 64;
            // Each row draws its controls and returns the new value, so a click takes effect on
            // the same pass. Total players is kept between 2 and 8.
            setupTotal = StepperRow(new Rect(op.x + 24, oy, op.width - 48, 50), "Jogadores (com bots)", setupTotal, 2, 8);
            oy += 62;
            setupRounds = RoundsRow(new Rect(op.x + 24, oy, op.width - 48, 50), setupRounds);
            oy += 62;
            setupWin = WinRow(new Rect(op.x + 24, oy, op.width - 48, 50), setupWin);
            oy += 66;
            ThemeRow(new Rect(op.x + 24, oy, op.width - 48, 50));
            oy += 62;
            mgPool = PoolRow(new Rect(op.x + 24, oy, op.width - 48, 50), mgPool);
            oy += 66;
            Gui.Para(new Rect(op.x + 24, oy, op.width - 48, 140), "Cada rodada: todos jogam o dado e andam pelo tabuleiro (casas, itens, lojas e eventos). No fim da rodada, um minigame: todos contra todos, 2 x 2 ou 1 contra 3. Moedas, itens e o objetivo decidem quem vence.", ItMeteor, new Color(1, 1, 1, 0.72f));

            float by = Gui.H - 210;
            if (Gui.MenuButton(new Rect(W / 2f - 330, by, 320, 70), "JOGAR", "play2", 4, 28))
            { Sfx.Play(Snd.Click, 0.7f, 1.2f); winHeight = WinHeightOptions[Mathf.Clamp(setupWin, 0, WinHeightOptions.Length - 1)]; StartOffline(); return; }
            if (Gui.MenuButton(new Rect(W / 2f + 10, by, 320, 70), "ONLINE", "swords", 2, 26))
            { OpenOnline(); return; }
            if (Gui.Button(new Rect(W / 2f - 140, by + 92, 280, 54), "SAIR DO MODO", Gui.PanelLight, ItTriple))
                Exit();
        }

        void DrawCharGrid(Rect area, int cols, bool online)
        {
            // Cell width splits the area among cols with gaps, rows round up, and cell height is
            // capped at 230. Example: width 1000 with 4 columns and a 14 gap gives cells (1000 −
            // 42)/4 = 239.5 wide.
            int looks = Looks;
            float gap = 14, cw = (area.width - gap * (cols - 1)) / cols;
            int rows = (looks + cols - 1) / cols;
            float ch = Mathf.Min(230, (area.height - gap * (rows - 1)) / rows);
            Vector2 m = Event.current.mousePosition;
            for (int i = 0; i < looks; i++)
            {
                Rect r = new Rect(area.x + (i % cols) * (cw + gap), area.y + (i / cols) * (ch + gap), cw, ch);
                SurvivorsCharacter ch2 = LookOf(i);
                bool sel = i == selChar;
                bool hover = r.Contains(m);
                Gui.RoundRect(r, sel ? new Color(ch2.color.r * 0.25f, ch2.color.g * 0.25f, ch2.color.b * 0.25f, 0.92f) : new Color(1, 1, 1, hover ? 0.12f : 0.05f), 16);
                if (sel) Gui.RoundFrame(r, ch2.color, 2, 16);
                float ps = Mathf.Min(r.width - 40, r.height - 70);
                Rect pr = new Rect(r.x + (r.width - ps) / 2f, r.y + 12, ps, ps);
                Gui.RoundRect(pr, new Color(ch2.color.r * 0.35f, ch2.color.g * 0.35f, ch2.color.b * 0.35f, 0.95f), ps / 2f);
                // personagem inteiro pequeno: cores → capuz único (HeadPortraits)
                Texture2D port = HeadPortraits.Get(PortraitId(i), ch2.Look);
                if (port != null) GUI.DrawTexture(new Rect(pr.x + 4, pr.y + 4, pr.width - 8, pr.height - 8), port, ScaleMode.ScaleToFit, true);
                Gui.TextFit(new Rect(r.x + 8, r.yMax - 50, r.width - 16, 24), ch2.name, ItHook, sel ? ch2.color : Color.white, TextAnchor.MiddleCenter, 1);
                Gui.TextFit(new Rect(r.x + 8, r.yMax - 28, r.width - 16, 20), ch2.origin, 12, Gui.GlassSub, TextAnchor.MiddleCenter, 0);
                // An invisible button covers the whole cell. Clicking the selected look again does
                // nothing.
                if (GUI.Button(r, GUIContent.none, GUIStyle.none) && i != selChar)
                {
                    Sfx.Play(Snd.Click, 0.6f, 1.1f);
                    selChar = i;
                    // The choice is saved in PlayerPrefs. Online, the host sends the whole lobby
                    // again, while a client sends only its pick.
                    PlayerPrefs.SetInt(PrefChar, selChar);
                    if (online) { if (NetHost) NetSendLobby(); else NetSendPick(); }
                }
            }
        }

        int StepperRow(Rect r, string label, int v, int min, int max)
        {
            Gui.Text(new Rect(r.x, r.y, r.width - 170, r.height), label, ItCage, Gui.GlassSub, TextAnchor.MiddleLeft, 1);
            // Minus and plus clamp to [min, max], so extra clicks at a limit change nothing.
            if (Gui.Button(new Rect(r.xMax - 160, r.y + 2, 46, 46), "-", Gui.PanelLight, ItReverse)) v = Mathf.Max(min, v - 1);
            Gui.Text(new Rect(r.xMax - 112, r.y, 64, r.height), v.ToString(), 24, Color.white, TextAnchor.MiddleCenter, 1);
            if (Gui.Button(new Rect(r.xMax - 46, r.y + 2, 46, 46), "+", Gui.PanelLight, ItReverse)) v = Mathf.Min(max, v + 1);
            return v;
        }

        int RoundsRow(Rect r, int v)
        {
            Gui.Text(new Rect(r.x, r.y, r.width - 250, r.height), "Rodadas", ItCage, Gui.GlassSub, TextAnchor.MiddleLeft, 1);
            // Only 10, 15 and 20 rounds are offered; the button for the current value is drawn as
            // selected.
            int[] opts = { 10, 15, 20 };
            for (int i = 0; i < opts.Length; i++)
                if (Gui.Button(new Rect(r.xMax - 240 + i * 82, r.y + 2, 76, 46), opts[i].ToString(), Gui.PanelLight, ItTriple, v == opts[i])) v = opts[i];
            return v;
        }

        // vitória antecipada por altura na torre ("não" = até o PLACAR); 0 = sem antecipar
        int WinRow(Rect r, int idx)
        {
            Gui.Text(new Rect(r.x, r.y - 8, r.width - 250, r.height), "Vitória antecipada", ItCage, Gui.GlassSub, TextAnchor.MiddleLeft, 1);
            Gui.Text(new Rect(r.x, r.y + 16, r.width - 250, r.height), "torre chega na altura", 12, Gui.GlassHint, TextAnchor.MiddleLeft, 0);
            for (int i = 0; i < WinHeightOptions.Length; i++)
            {
                // An option value of 0 is shown as "não".
                string lbl = WinHeightOptions[i] == 0 ? "não" : WinHeightOptions[i].ToString();
                if (Gui.Button(new Rect(r.xMax - 240 + i * 61, r.y + 2, 56, 46), lbl, Gui.PanelLight, ItHook, idx == i)) idx = i;
            }
            return idx;
        }

        void ThemeRow(Rect r)
        {
            Gui.Text(new Rect(r.x, r.y, 150, r.height), "Tabuleiro", ItCage, Gui.GlassSub, TextAnchor.MiddleLeft, 1);
            string label = boardThemeOpt < 0 ? "Sorteado" : ThemeNames[boardThemeOpt];
            int before = boardThemeOpt;
            // The theme option cycles -1..5 and wraps at both ends; -1 is shown as "Sorteado".
            if (Gui.ArrowButton(new Rect(r.xMax - 300, r.y + 4, 42, 42), -1, Gui.Accent)) boardThemeOpt = boardThemeOpt <= -1 ? 5 : boardThemeOpt - 1;
            Gui.TextFit(new Rect(r.xMax - 252, r.y, 204, r.height), label, ItHook, Color.white, TextAnchor.MiddleCenter, 1);
            if (Gui.ArrowButton(new Rect(r.xMax - 42, r.y + 4, 42, 42), 1, Gui.Accent)) boardThemeOpt = boardThemeOpt >= 5 ? -1 : boardThemeOpt + 1;
            if (before != boardThemeOpt)
            {
                // prévia: cena e música do tabuleiro mudam na tela inicial
                Sfx.Play(Snd.Click, 0.6f, 1.1f);
                // A changed theme rebuilds the board with the fixed preview seed and resets
                // atmosphere and music, so the menu background matches the choice.
                BuildBoard(PreviewSeed);
                ApplyAtmosphere();
                Sfx.PlayMusic(BoardMusic);
            }
        }

        // qual pool de minigames o tabuleiro usa (0 todos, 1 tabuleiro, 2 duelo)
        int PoolRow(Rect r, int v)
        {
            Gui.Text(new Rect(r.x, r.y, 140, r.height), "Minigames", ItCage, Gui.GlassSub, TextAnchor.MiddleLeft, 1);
            for (int i = 0; i < 3; i++)
                if (Gui.Button(new Rect(r.xMax - 300 + i * 102, r.y + 2, 96, 46), PoolNames[i], Gui.PanelLight, ItSwap, v == i)) v = i;
            return v;
        }

        // OnGUI / HUD --------------------------------------------------
        void OnGUI()
        {
            // Nothing is drawn unless the mode is running. The camera is fetched lazily, so popups
            // and fork sides keep working after the camera changes.
            if (!running) return;
            Gui.Begin();
            if (cam == null) cam = Camera.main;
            switch (st)
            {
                // When the hall drives the menus, the setup, online and lobby screens are skipped
                // here; the joining screen is drawn in every case.
                case PSt.Setup: if (!hallDriven) DrawSetup(); break;
                case PSt.Online: if (!hallDriven) DrawOnlineMenu(); break;
                case PSt.Joining: DrawJoining(); break;
                case PSt.Lobby: if (!hallDriven) DrawLobby(); break;
                default:
                    if (!gameOn) break;
                    // Glyphs are requested only on the Repaint event, not on layout or input
                    // events.
                    if (Event.current != null && Event.current.type == EventType.Repaint) PreloadGlyphs();
                    // In a duel hosted on the board, only toasts, the banner and the pause screen
                    // are drawn, and the early return skips the rest of the HUD.
                    if (duelExt)
                    {
                        // duelo usado no tabuleiro: só avisos, banner e pausa
                        DrawToasts();
                        DrawPartyBanner();
                        if (paused) DrawPause();
                        return;
                    }
                    if (cam != null) Hud.DrawPopups(cam);
                    // Minigame states swap the board HUD (seat cards, top bar, ask panel, hints)
                    // for the minigame HUD.
                    bool mgActive = st == PSt.MgIntro || st == PSt.MgCount || st == PSt.MgPlay || st == PSt.MgResults;
                    DrawNameTags(mgActive);
                    if (mgActive) DrawMinigameHud();
                    else
                    {
                        DrawSeatCards();
                        DrawTopBar();
                        if (st == PSt.Board) DrawAskPanel();
                        if (st == PSt.Final) DrawFinal();
                        DrawHints();
                        DrawPlusOverlay();
                    }
                    // Layers drawn later sit on top: toasts, goal overlay, map, banner, and the
                    // pause screen last.
                    DrawToasts();
                    goal?.DrawOverlay();
                    DrawMapOverlay();
                    DrawPartyBanner();
                    if (paused) DrawPause();
                    break;
            }
        }

        // cartões laterais com os personagens dos jogadores (cabeça = personagem escolhido)
        void DrawSeatCards()
        {
            for (int s = 0; s < seatCount; s++)
            {
                // Cards are stacked in turn order; order[s] gives the seat shown in row s.
                int seat = order[s];
                if (!ValidSeat(seat)) continue;
                var q = seats[seat];
                Rect card = new Rect(18, 18 + s * 98, 340, 92);
                // The seat whose turn it is gets a darker card and a thicker, opaque frame, but
                // only in the board state.
                bool tSeat = (seat == turnSeat) && st == PSt.Board;
                Gui.RoundRect(card, new Color(0.03f, 0.04f, 0.08f, tSeat ? 0.82f : 0.6f), 14);
                Gui.RoundFrame(card, new Color(q.color.r, q.color.g, q.color.b, tSeat ? 1f : 0.35f), tSeat ? 2.5f : 1.2f, 14);
                // avatar
                Rect av = new Rect(card.x + 10, card.y + 12, 60, 60);
                Gui.RoundRect(av, new Color(q.color.r * 0.4f, q.color.g * 0.4f, q.color.b * 0.4f, 0.95f), 30);
                // personagem inteiro cabe no card (cor → cabeça única, sem o dourado do preview)
                Texture2D port = HeadPortraits.Get(SeatPortraitId(seat), q.look);
                if (port != null) GUI.DrawTexture(new Rect(av.x + 3, av.y + 3, av.width - 6, av.height - 6), port, ScaleMode.ScaleToFit, true);
                Loc.Suspend = true;
                // "(você)" is added only to the local seat when it is not a bot.
                Gui.TextFit(new Rect(card.x + 80, card.y + 6, 140, 24), q.name + (seat == mySeat && !q.bot ? "  (você)" : ""), ItHook, q.color, TextAnchor.MiddleLeft, 1);
                Loc.Suspend = false;
                CoinGlyph(new Rect(card.x + 80, card.y + 36, 16, 16));
                Gui.Text(new Rect(card.x + 100, card.y + 32, 60, 24), q.coins.ToString(), ItCage, Hex("ffe07a"), TextAnchor.MiddleLeft, 1);
                // Five heart slots are drawn; slots below hp are filled.
                for (int h = 0; h < 5; h++) HeartGlyph(new Rect(card.x + 152 + h * 15, card.y + 38, 12, 12), h < q.hp);
                if (q.shield) Gui.Text(new Rect(card.x + 232, card.y + 32, 30, 24), "B", ItSwap, Hex("7ad8ff"), TextAnchor.MiddleLeft, 1);
                PlusSeatBadges(card, seat);
                for (int i = 0; i < 3; i++)
                {
                    Rect ib = new Rect(card.xMax - 110 + i * 34, card.y + 8, 30, 30);
                    int it = q.items[i];
                    // Empty item slots (negative id) draw as a faint box with no frame or icon.
                    Gui.RoundRect(ib, it >= 0 ? new Color(ItemColor(it).r * 0.35f, ItemColor(it).g * 0.35f, ItemColor(it).b * 0.35f, 0.95f) : new Color(1, 1, 1, 0.06f), 7);
                    if (it >= 0) { Gui.RoundFrame(ib, ItemColor(it), 1.2f, 7); DrawSeatItem(ib, it, seat); }
                }
                goal?.DrawSeatRow(new Rect(card.x + 80, card.y + 62, 250, 24), seat);
            }
        }

        // moedinha
        static void CoinGlyph(Rect r)
        {
            Gui.RoundRect(r, Hex("ffd23f"), r.width / 2);
            Gui.RoundRect(new Rect(r.x + r.width * 0.3f, r.y + r.height * 0.25f, r.width * 0.4f, r.height * 0.5f), Hex("e8a820"), 2);
        }

        static void HeartGlyph(Rect r, bool full)
        {
            Gui.RoundRect(r, full ? Hex("ff5a7a") : new Color(1, 1, 1, 0.15f), 4);
        }

        void DrawTopBar()
        {
            float W = Gui.W;
            // The bar is taller on the board, to make room for the line with whose turn it is.
            Rect bar = new Rect(W / 2f - 330, 14, 660, st == PSt.Board ? 92 : 64);
            Gui.RoundRect(bar, new Color(0.03f, 0.04f, 0.08f, 0.6f), 14);
            // The round shown is never below 1, so round 0 reads as round 1.
            string label = st == PSt.Intro ? "PREPARANDO A FESTA" : st == PSt.Final ? "FIM DE JOGO" : "RODADA " + Mathf.Max(1, round) + " / " + maxRounds;
            Gui.Text(new Rect(bar.x, bar.y + 6, bar.width, 30), label, 24, Gui.Accent, TextAnchor.MiddleCenter, 2);
            if (st == PSt.Board && ValidSeat(turnSeat))
            {
                var q = seats[turnSeat];
                // The name is read with Loc.Suspend raised, and raised again while it is drawn, so
                // it is not handled by Loc like the "Vez de" label.
                Loc.Suspend = true;
                string turnName = q.name;
                Loc.Suspend = false;
                Gui.Text(new Rect(bar.x, bar.y + 36, bar.width * 0.5f - 6, 24), "Vez de", ItHook, Gui.GlassSub, TextAnchor.MiddleRight, 1);
                Loc.Suspend = true;
                Gui.TextFit(new Rect(bar.x + bar.width * 0.5f + 6, bar.y + 36, bar.width * 0.5f - 20, 24), turnName, ItCage, q.color, TextAnchor.MiddleLeft, 1);
                Loc.Suspend = false;
            }
            if (goal != null) Gui.TextFit(new Rect(bar.x + 14, bar.yMax - 26, bar.width - 28, 22), goal.TopLine(), 13, new Color(1, 0.9f, 0.65f, 0.9f), TextAnchor.MiddleCenter, 0);
        }
    }
}
