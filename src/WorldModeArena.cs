/*
 * Draws four arena tabs of the world-mode menu: the ranked queue with one card per format, a
 * scrolling top-player ranking, a season page with the tier ladder, and the recent-match history.
 * Every method reads arena state kept in fields of the partial class, such as queue state,
 * ratings, tiers, cached ranking lists and history rows, and changes the world only through
 * ArenaJoinQueue, ArenaLeaveQueue, RequestArenaTop and RequestArenaHist. The three formats share
 * one index from 0 to 2, which selects the same slot in each parallel array. These methods run on
 * every GUI event, so they redraw everything each time and pace their server requests with
 * timestamps instead of timers.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>Aba Fila: os 3 formatos e a fila ranqueada.</summary>
        private void DrawArenaQueueTab(Rect body)
        {
            // The leader check below reads WorldNet.I.MyId, and the && short-circuit means it only
            // does so when an instance exists.
            bool online = WorldNet.Online && WorldNet.I != null;
            // Unscaled time keeps the pulses, queue clocks and penalty countdown moving even when
            // the game's time scale is zero.
            float now = Time.unscaledTime;
            // The level gate only blocks joining and changes the status text; the cards and the
            // ranking still draw below level 20.
            bool canQueue = Save.level >= 20;
            // Só o líder coloca o grupo na fila.
            bool leader = online && InParty && partyLeader == WorldNet.I.MyId;
            // A solo player counts as 1, so partySize is never zero; it is only used by the group
            // button.
            int partySize = InParty ? partyIds.Count : 1;
            float gap = 16f;
            // The three cards split the width left after two gaps; a 900 px body gives (900 - 32)
            // / 3 ≈ 289.3 px per card.
            float cardW = (body.width - gap * 2f) / 3f;
            float cardH = 318f;
            for (int i = 0; i < 3; i++)
            {
                // Each card starts one card width plus one gap to the right of the previous one.
                Rect card = new Rect(body.x + i * (cardW + gap), body.y, cardW, cardH);
                // Only queue state 1 with a matching arenaQMode marks a card, so when a match is
                // found (state 2) no card is highlighted.
                bool queued = arenaQ == 1 && arenaQMode == i;
                // The glow alpha swings between 0.15 and 0.45 with sin(now * 4), giving the queued
                // card a pulse.
                if (queued) Gui.SoftGlow(card, new Color(1f, 0.6f, 0.3f, 0.3f + 0.15f * Mathf.Sin(now * 4f)), 14f);
                Gui.GlassInset(card, 14f);
                if (queued) Gui.RoundFrame(card, new Color(1f, 0.75f, 0.35f, 0.9f), 2f, 6f);

                Gui.Text(new Rect(card.x, card.y + 10f, card.width, 44f), ArenaPvp.ModeNames[i], 38, Color.white, TextAnchor.MiddleCenter, 2);
                // The player-count suffix switches to the singular form only when the team size is
                // exactly 1.
                Gui.Text(new Rect(card.x, card.y + 52f, card.width, 20f), ArenaModeSubs[i] + "  •  " + ArenaPvp.TeamSize(i) + (ArenaPvp.TeamSize(i) == 1 ? " jogador por time" : " jogadores por time"),
                    13, Gui.GlassSub, TextAnchor.MiddleCenter, 0);

                // Seu tier + seu rating, grandes.
                int tier = arenaTiers[i];
                // The pulse ranges from 0.2 to 1.0, and the + i phase offset keeps the three
                // badges out of step.
                ArenaTierBadge(new Rect(card.center.x - 34f, card.y + 82f, 68f, 68f), tier, 0.6f + 0.4f * Mathf.Sin(now * 2f + i));
                // The tier stored per format indexes TierNames and TierColor directly, so it must
                // stay within the ladder's range.
                Gui.Text(new Rect(card.x, card.y + 154f, card.width, 24f), ArenaPvp.TierNames[tier], 19, ArenaPvp.TierColor(tier), TextAnchor.MiddleCenter, 1);
                Gui.Text(new Rect(card.x, card.y + 178f, card.width, 34f), arenaRating[i].ToString(), 30, Color.white, TextAnchor.MiddleCenter, 2);
                // Draws and the ranking position are appended only when positive, so a player with
                // neither sees just wins and losses.
                Gui.Text(new Rect(card.x, card.y + 210f, card.width, 18f),
                    arenaWins[i] + " vitórias  •  " + arenaLosses[i] + " derrotas"
                    + (arenaDraws[i] > 0 ? "  •  " + arenaDraws[i] + " empates" : "")
                    + (arenaPos[i] > 0 ? "  •  #" + arenaPos[i] : ""),
                    13, Gui.GlassSub, TextAnchor.MiddleCenter, 0);

                // btnRow holds the main join/leave button, and btn, one row lower, holds either
                // the group button or the queue clock.
                Rect btnRow = new Rect(card.x + 16f, card.y + 236f, card.width - 32f, 34f);
                Rect btn = new Rect(card.x + 16f, card.y + 274f, card.width - 32f, 30f);
                // Joining needs the server, the level, no current queue state at all (0) and an
                // expired decline penalty, so every card is disabled while a match is pending.
                bool canJoin = online && canQueue && arenaQ == 0 && now >= arenaPenaltyEnd;

                if (queued)
                {
                    // Leaving is offered on the queued card whatever canJoin says, because canJoin
                    // is always false while queued.
                    if (Gui.Button(btnRow, "Sair da fila", new Color(0.85f, 0.22f, 0.2f, 1f), 17, false)) ArenaLeaveQueue();
                }
                else
                {
                    // The button is drawn and evaluated before the && test, so it still renders
                    // grey when disabled, but clicks are then thrown away.
                    if (Gui.Button(btnRow, "Entrar na fila", canJoin ? ArenaGold : new Color(0.25f, 0.25f, 0.3f, 0.7f), 17, false) && canJoin)
                        ArenaJoinQueue(i, false);
                }

                // Com o grupo: o grupo inteiro pareia.
                if (!queued && ArenaPvp.TeamSize(i) > 1 && InParty)
                {
                    // A party fits when it is no larger than one team; for example, 3 members fit
                    // a team size of 4 but not of 2.
                    bool fits = partySize <= ArenaPvp.TeamSize(i);
                    bool canGroup = canJoin && leader && fits;
                    // The label reports the first failing rule, the leader check before the size
                    // check, and shows the party size only when both pass.
                    string gLabel = !leader ? "Grupo: só o líder"
                        : !fits ? "Grupo grande demais"
                        : "Com o grupo (" + partySize + ")";
                    if (Gui.Button(btn, gLabel, canGroup ? Gui.PanelLight : new Color(0.2f, 0.2f, 0.25f, 0.6f), 14, false) && canGroup)
                        ArenaJoinQueue(i, true);
                }
                else if (queued)
                {
                    // The first clock counts up from arenaQAt and the second shows the estimate
                    // arenaQEst, both formatted by ArenaPvp.Clock.
                    Gui.Text(btn, ArenaPvp.Clock(now - arenaQAt) + "  •  ~" + ArenaPvp.Clock(arenaQEst), 15, ArenaGold, TextAnchor.MiddleCenter, 1);
                }
            }

            // Status da fila/penalidade
            Rect statusRow = new Rect(body.x, body.y + cardH + 14f, body.width, 56f);
            // The status line takes the first matching case in order: offline, under level,
            // queued, match found, penalty, status not yet loaded, and finally idle advice.
            Gui.GlassInset(statusRow, 14f);
            string st;
            Color stCol = Color.white;
            if (!online) { st = "Sem servidor: a fila ranqueada precisa do servidor online."; stCol = new Color(1f, 0.75f, 0.55f); }
            else if (!canQueue) { st = "Disponível a partir do nível " + 20 + "  •  você ainda pode ver o ranking"; stCol = new Color(1f, 0.55f, 0.5f); }
            else if (arenaQ == 1)
            {
                // The party size and leader are appended only for a group of more than one, and
                // the leader's name only when it is non-empty.
                st = Loc.T("Na fila") + " " + ArenaPvp.ModeNames[arenaQMode] + "  •  " + ArenaPvp.Clock(now - arenaQAt) + "  •  " + Loc.T("estimativa") + " ~" + ArenaPvp.Clock(arenaQEst)
                    + (arenaQParty > 1 ? "  •  " + Loc.T("grupo de") + " " + arenaQParty + (string.IsNullOrEmpty(arenaQLeader) ? "" : " (" + Loc.T("líder") + ": " + arenaQLeader + ")") : "");
                // The plain-literal branches are not wrapped in Loc.T, while this queued text
                // translates its fixed words piece by piece before joining them.
                stCol = ArenaGold;
            }
            else if (arenaQ == 2) { st = "Partida encontrada! Aceite no aviso."; stCol = ArenaGold; }
            else if (now < arenaPenaltyEnd) { st = "Você recusou uma partida  •  pode voltar à fila em " + ArenaPvp.Clock(arenaPenaltyEnd - now); stCol = new Color(1f, 0.6f, 0.55f); }
            else if (!arenaStatusGot) { st = "Carregando a sua situação..."; stCol = Gui.GlassSub; }
            else
            {
                st = InParty
                    ? (leader
                        ? "Você é o líder: coloque o grupo na fila 2x2 ou 4x4 (vagas sobrando são completadas com jogadores sozinhos)."
                        : "Só o líder do grupo coloca o grupo na fila. Você pode entrar sozinho.")
                    : "Escolha um formato. O pareamento junta jogadores de rating parecido.";
            }
            // The previous Suspend value is saved and restored after drawing, so whatever state
            // the caller had survives this line.
            bool szLoc = Loc.Suspend;
            // Translation is suspended only in queue state 1, whose text mixes already translated
            // words with live clock digits.
            if (arenaQ == 1) Loc.Suspend = true; // contagem do tempo: dígitos não traduzem
            Gui.TextFit(new Rect(statusRow.x + 18f, statusRow.y, statusRow.width - 36f, statusRow.height), st, 16, stCol, TextAnchor.MiddleCenter, 1);
            Loc.Suspend = szLoc;

            // Mapas
            float mapTop = statusRow.yMax + 12f;
            // This rules line is a fixed literal and is not built from any match setting in code.
            Gui.Text(new Rect(body.x, mapTop, body.width, 20f), "Melhor de 3 rodadas  •  2:30 por rodada  •  vida e recargas voltam a cada rodada  •  poções desligadas  •  sair = derrota", 13, Gui.GlassHint, TextAnchor.MiddleCenter, 0);
            mapTop += 24f;
            // Three map chips share the width after two 10 px gaps, the same layout as the cards
            // above.
            float mw = (body.width - 20f) / 3f;
            for (int i = 0; i < 3; i++)
            {
                Rect chip = new Rect(body.x + i * (mw + 10f), mapTop, mw, 46f);
                Color c = ArenaPvp.MapColor(i);
                // The chip takes its map's colour at 0.1 alpha for the fill and 0.45 for the
                // frame, with the name drawn at full colour.
                Gui.RoundRect(chip, new Color(c.r, c.g, c.b, 0.1f), 6f);
                Gui.RoundFrame(chip, new Color(c.r, c.g, c.b, 0.45f), 1f, 6f);
                Gui.TextFit(new Rect(chip.x + 12f, chip.y + 4f, chip.width - 24f, 20f), ArenaPvp.MapNames[i], 15, c, TextAnchor.MiddleLeft, 1);
                Gui.TextFit(new Rect(chip.x + 12f, chip.y + 24f, chip.width - 24f, 18f), ArenaPvp.MapSubs[i], 12, Gui.GlassSub, TextAnchor.MiddleLeft, 0);
            }
        }

        /// <summary>Aba Ranking: os melhores de 1 modo (subabas por modo) +
        /// a sua posição e seu tier.</summary>
        private void DrawArenaRanking(Rect body)
        {
            // The ranking shows one format at a time, chosen by arenaRankMode, with its own cache,
            // position, total and scroll position.
            Gui.GlassInset(body, 14f);
            Event ev = Event.current;
            bool online = WorldNet.Online && WorldNet.I != null;
            float now = Time.unscaledTime;
            Rect r = new Rect(body.x + 14f, body.y + 10f, body.width - 28f, body.height - 20f);

            // Subabas dos modos (cada um tem seu ranking próprio)
            for (int i = 0; i < 3; i++)
            {
                // The mode tabs sit at a fixed 120 px pitch and do not scale with the body width.
                Rect tabR = new Rect(r.x + i * 120, r.y, 110f, 32f);
                // Switching tabs resets the scroll to the top, and it re-requests that mode's list
                // only when the last request is more than 5 s old.
                if (Gui.PillTab(tabR, ArenaPvp.ModeNames[i], "swords", ArenaGold, arenaRankMode == i, 15))
                {
                    arenaRankMode = i; arenaRankScroll = Vector2.zero;
                    if (now - arenaTopAt[i] > 5f) RequestArenaTop(i);
                }
            }
            // m is read once, so everything below draws one mode even if a tab click changed
            // arenaRankMode earlier in this event.
            int m = arenaRankMode;
            // Auto-refresh: pede de novo se o cache tiver mais de 30 s.
            if (online && ev.type == EventType.Repaint && now - arenaTopAt[m] > 30f) RequestArenaTop(m);
            // The auto-refresh above fires only on Repaint events, so it can send at most one
            // request per frame; the 3, 5, 8 and 30 s thresholds all count from arenaTopAt[m].
            Rect refresh = new Rect(r.xMax - 130f, r.y + 1f, 130f, 30f);
            // Anti-spam: o botão fica desabilitado por 3 s após cada pedido.
            bool can = now - arenaTopAt[m] > 3f;
            // A click while can is false still draws the greyed button but sends no request.
            if (online && Gui.Button(refresh, "Atualizar", can ? Gui.PanelLight : new Color(0.2f, 0.2f, 0.25f, 0.6f), 14, false) && can) RequestArenaTop(m);
            if (arenaTopGot[m])
            {
                // A position of 0 or less means the player is unranked; the text is translated in
                // parts before translation is suspended around drawing it.
                string mineTxt = arenaTopPos[m] > 0 ? Loc.T("Sua posição") + ": #" + arenaTopPos[m] : Loc.T("Você ainda não está no ranking");
                bool lzK = Loc.Suspend; Loc.Suspend = true;
                Gui.TextFit(new Rect(r.x + 380f, r.y, r.width - 380f - 140f, 32f), mineTxt,
                    15, arenaTopPos[m] > 0 ? ArenaGold : Gui.GlassSub, TextAnchor.MiddleRight, 1);
                Loc.Suspend = lzK;
            }

            // Offline, the method returns after the tabs, the refresh area and any cached
            // position, so no table or footer is drawn.
            if (!online)
            {
                Gui.Para(new Rect(r.x + 10f, r.y + 60f, r.width - 20f, 60f), "Sem servidor: o ranking dos 100 melhores precisa do servidor online.", 16, new Color(1f, 0.8f, 0.6f));
                return;
            }

            // Cabeçalho da tabela
            Rect head = new Rect(r.x, r.y + 42f, r.width - 20f, 22f);
            Color hc = new Color(1f, 0.85f, 0.6f, 0.85f);
            // Columns after the name are placed from the right edge, and DrawArenaRankRow uses the
            // same offsets from its own width, which keeps headers and rows aligned.
            float headW = head.width;
            Gui.Text(new Rect(head.x + 6f, head.y, 50f, head.height), "#", 13, hc, TextAnchor.MiddleCenter, 0);
            Gui.Text(new Rect(head.x + 64f, head.y, headW - 500f, head.height), "Jogador", 13, hc, TextAnchor.MiddleLeft, 0);
            Gui.Text(new Rect(head.x + headW - 430f, head.y, 90f, head.height), "Guilda", 13, hc, TextAnchor.MiddleCenter, 0);
            Gui.Text(new Rect(head.x + headW - 330f, head.y, 130f, head.height), "Tier", 13, hc, TextAnchor.MiddleCenter, 0);
            Gui.Text(new Rect(head.x + headW - 196f, head.y, 90f, head.height), "Rating", 13, hc, TextAnchor.MiddleCenter, 0);
            Gui.Text(new Rect(head.x + headW - 100f, head.y, 90f, head.height), "V / D", 13, hc, TextAnchor.MiddleCenter, 0);
            Gui.Rect(new Rect(r.x, head.yMax + 1f, r.width, 1f), new Color(1f, 1f, 1f, 0.12f));

            // list and mine are the cached ranking and the player's own row for this mode; mine
            // may be null.
            List<ArenaTopRow> list = arenaTop[m];
            ArenaTopRow mine = arenaTopMine[m];
            float rowH = 44f;
            float listTop = head.yMax + 6f;
            // The list stops 22 px above the bottom for the footer, plus another 54 px when a
            // pinned own row must fit below it.
            float listBottom = r.yMax - 22f - (mine != null ? 54f : 0f);
            Rect listR = new Rect(r.x, listTop, r.width, listBottom - listTop);

            if (!arenaTopGot[m])
            {
                // After 8 s with no reply the loading text changes to a no-response warning; it is
                // not an error state stored anywhere.
                bool slow = now - arenaTopAt[m] > 8f;
                Gui.Para(new Rect(listR.x + 20f, listR.y + 40f, listR.width - 40f, 80f),
                    slow ? "O servidor não respondeu. Ele pode estar desatualizado (a Arena PvP precisa do servidor novo)."
                         : "Carregando o ranking...",
                    16, slow ? new Color(1f, 0.7f, 0.6f) : Gui.GlassSub);
            }
            else if (list.Count == 0)
            {
                Gui.Para(new Rect(listR.x + 20f, listR.y + 40f, listR.width - 40f, 80f),
                    "Ninguém no ranking ainda. Jogue uma partida para ser o primeiro!", 16, Gui.GlassSub);
            }
            else
            {
                // The scroll content is at least as tall as the viewport, so a short list does not
                // collapse the scroll view.
                Rect content = new Rect(0f, 0f, listR.width - 20f, Mathf.Max(listR.height, list.Count * rowH));
                arenaRankScroll = GUI.BeginScrollView(listR, arenaRankScroll, content);
                // Only visible rows are drawn, with one row of margin on each side; at scroll 440,
                // height 300 and rowH 44, first = 10 - 1 = 9 and last = ceil(740 / 44) + 1 = 18,
                // clamped to the list's end.
                int first = Mathf.Max(0, Mathf.FloorToInt(arenaRankScroll.y / rowH) - 1);
                int last = Mathf.Min(list.Count - 1, Mathf.CeilToInt((arenaRankScroll.y + listR.height) / rowH) + 1);
                // A row's rank is its index plus 1, and it is highlighted as the player's own when
                // that rank equals arenaTopPos[m].
                for (int i = first; i <= last; i++) DrawArenaRankRow(new Rect(0f, i * rowH, content.width, rowH - 6f), i + 1, list[i], i + 1 == arenaTopPos[m]);
                GUI.EndScrollView();
            }
            if (mine != null)
            {
                // The pinned own row sits under the scroll view and is drawn even when the same
                // entry is also visible in the list.
                Rect mineRow = new Rect(r.x, listBottom + 6f, r.width - 20f, rowH - 6f);
                DrawArenaRankRow(mineRow, arenaTopPos[m], mine, true);
            }

            // Rodapé
            string foot = (arenaTopGot[m] ? Loc.T("Personagens no ranking") + ": " + arenaTopTotal[m] + "  •  " : "") + Loc.T("Lenda = top 100 com rating de Mestre") + "  •  " + Loc.T("atualiza a cada 30 s");
            bool lzR = Loc.Suspend; Loc.Suspend = true;
            Gui.TextFit(new Rect(r.x, r.yMax - 20f, r.width, 20f), foot, 12, Gui.GlassHint, TextAnchor.MiddleCenter, 0);
            Loc.Suspend = lzR;
        }

        /// <summary>Uma linha do ranking. Top 3: ouro/prata/bronze. Sua linha fica destacada.</summary>
        private void DrawArenaRankRow(Rect row, int pos, ArenaTopRow x, bool me)
        {
            Event ev = Event.current;
            // Hover uses the event's mouse position, which is in the same local coordinates as the
            // row when it is drawn inside a scroll view.
            Gui.GlassRow(row, row.Contains(ev.mousePosition), me, 12f);
            // The player's own frame replaces the medal strip, so an own row in the top 3 gets the
            // gold frame instead.
            if (me) Gui.RoundFrame(row, new Color(ArenaGold.r, ArenaGold.g, ArenaGold.b, 0.9f), 1.5f, 5f);
            else if (pos >= 1 && pos <= 3)
            {
                // Ranks 1, 2 and 3 map to gold, silver and bronze, and only those ranks get the 4
                // px strip on the left edge.
                Color medal = pos == 1 ? RankGold : pos == 2 ? RankSilver : RankBronze;
                Gui.RoundRect(new Rect(row.x, row.y, 4f, row.height), new Color(medal.r, medal.g, medal.b, 0.85f), 2f);
            }

            float W = row.width;
            // Posição
            CorruptRankBadge(new Rect(row.x + 6f, row.y, 50f, row.height), pos);

            // Nome (linha 1) e classe (linha 2, dim)
            float nameX = row.x + 64f, nameW = W - 64f - 440f;
            // A negative class id means no class, which switches the name to one line centred
            // vertically.
            string clsName = x.cls >= 0 ? Loc.T(WeaponRegistry.ClassName(x.cls)) : "";
            // Nomes e tags vêm prontos: não passam pela tradução.
            bool szC = Loc.Suspend; Loc.Suspend = true;
            // First place keeps the gold name colour even when it is the player's own row.
            Color nameC = pos == 1 ? RankGold : me ? new Color(1f, 0.92f, 0.75f) : Color.white;
            if (!string.IsNullOrEmpty(clsName))
            {
                Gui.TextFit(new Rect(nameX, row.y + 3f, nameW, 22f), x.name, 16, nameC, TextAnchor.MiddleLeft, 1);
                Gui.TextFit(new Rect(nameX, row.y + 23f, nameW, 16f), clsName, 11, Gui.GlassHint, TextAnchor.MiddleLeft, 0);
            }
            else Gui.TextFit(new Rect(nameX, row.y, nameW, row.height), x.name, 16, nameC, TextAnchor.MiddleLeft, 1);

            // Guilda
            Gui.TextFit(new Rect(row.x + W - 430f, row.y, 90f, row.height), string.IsNullOrEmpty(x.tag) ? "—" : "[" + x.tag + "]", 14,
                string.IsNullOrEmpty(x.tag) ? Gui.GlassHint : Gui.Electric, TextAnchor.MiddleCenter, 0);
            // Restoring here matters because the tier names below are drawn with translation back
            // in its prior state.
            Loc.Suspend = szC;

            // Tier (emblema + nome)
            ArenaTierBadge(new Rect(row.x + W - 322f, row.y + (row.height - 26f) / 2f, 26f, 26f), x.tier, 0f);
            // The tier value from the server indexes TierNames and TierColor directly.
            Gui.TextFit(new Rect(row.x + W - 290f, row.y, 92f, row.height), ArenaPvp.TierNames[x.tier], 14, ArenaPvp.TierColor(x.tier), TextAnchor.MiddleLeft, 1);

            // Rating (grande) + V/D
            Gui.Text(new Rect(row.x + W - 196f, row.y, 90f, row.height), x.rating.ToString(), 19, Color.white, TextAnchor.MiddleCenter, 1);
            // Wins and losses are shown, but draws are not, unlike on the queue cards.
            Gui.Text(new Rect(row.x + W - 100f, row.y, 90f, row.height), x.wins + " / " + x.losses, 15, Gui.GlassSub, TextAnchor.MiddleCenter, 0);
        }

        /// <summary>Aba Temporada: como o rating funciona, seus tiers e a escada de tiers.</summary>
        private void DrawArenaSeason(Rect body)
        {
            Gui.GlassInset(body, 14f);
            Rect r = new Rect(body.x + 18f, body.y + 14f, body.width - 36f, body.height - 28f);
            // The season number comes from arenaSeason; all other text on this page is fixed.
            Gui.Text(new Rect(r.x, r.y, r.width * 0.5f, 34f), "Temporada " + arenaSeason, 26, Color.white, TextAnchor.MiddleLeft, 2);
            Gui.Para(new Rect(r.x, r.y + 40f, r.width * 0.5f - 20f, 120f),
                "Cada formato (1x1, 2x2 e 4x4) tem o seu rating, que começa em 1000. "
                + "Vencer contra quem tem rating maior vale mais; perder para quem tem menos custa mais. "
                + "Nas primeiras partidas o rating anda mais rápido.", 14, new Color(1f, 1f, 1f, 0.8f));
            Gui.Para(new Rect(r.x, r.y + 150f, r.width * 0.5f - 20f, 80f),
                "Quando uma temporada nova começar, todo mundo volta para 1000 (ainda sem data). Recompensas de temporada chegam em breve.",
                13, Gui.GlassHint);

            // Seus tiers
            float sy = r.y + 230f;
            Gui.MenuSection(new Rect(r.x, sy, r.width * 0.5f - 20f, 24f), "Seus tiers");
            for (int i = 0; i < 3; i++)
            {
                // The per-format rows are stacked at a 56 px pitch below the section header.
                Rect rr = new Rect(r.x, sy + 32f + i * 56, r.width * 0.5f - 20f, 50f);
                Gui.GlassRow(rr, false, false, 12f);
                ArenaTierBadge(new Rect(rr.x + 10f, rr.y + 6f, 38f, 38f), arenaTiers[i], 0f);
                Gui.Text(new Rect(rr.x + 58f, rr.y + 4f, 80f, 22f), ArenaPvp.ModeNames[i], 18, ArenaGold, TextAnchor.MiddleLeft, 1);
                Gui.Text(new Rect(rr.x + 58f, rr.y + 26f, 200f, 20f), ArenaPvp.TierNames[arenaTiers[i]] + "  •  " + arenaRating[i], 13, ArenaPvp.TierColor(arenaTiers[i]), TextAnchor.MiddleLeft, 0);
                // arenaBest is drawn directly for each format, with no comparison against the
                // current rating.
                Gui.Text(new Rect(rr.xMax - 200f, rr.y, 190f, rr.height), "melhor rating: " + arenaBest[i], 13, Gui.GlassSub, TextAnchor.MiddleRight, 0);
            }

            // Escada de tiers
            float tx = r.x + r.width * 0.5f + 10f, tw = r.width * 0.5f - 10f;
            Gui.MenuSection(new Rect(tx, r.y + 4f, tw, 24f), "Tiers");
            // The ladder is drawn top-down, so row i shows tier Length - 1 - i, and the highest
            // tier appears first.
            for (int i = 0; i < ArenaPvp.TierNames.Length; i++)
            {
                int t = ArenaPvp.TierNames.Length - 1 - i; // de cima pra baixo
                Rect rr = new Rect(tx, r.y + 34f + i * 58, tw, 52f);
                // A tier is highlighted if any of the three formats currently sits in it, so up to
                // three rows can be highlighted.
                bool mine = t == arenaTiers[0] || t == arenaTiers[1] || t == arenaTiers[2];
                Gui.GlassRow(rr, false, mine, 12f);
                ArenaTierBadge(new Rect(rr.x + 10f, rr.y + 6f, 40f, 40f), t, 0f);
                Gui.Text(new Rect(rr.x + 62f, rr.y, 160f, rr.height), ArenaPvp.TierNames[t], 19, ArenaPvp.TierColor(t), TextAnchor.MiddleLeft, 1);
                // Tier 6 uses a fixed top-100 text, tier 0 shows "below" the next tier's minimum,
                // and every other tier shows its own TierMin followed by +.
                string req = t == 6 ? "top " + 100 + " com " + 1900 + "+"
                    : t == 0 ? "abaixo de " + ArenaPvp.TierMin[1]
                    : ArenaPvp.TierMin[t] + "+";
                // The requirement is right-aligned in a 250 px box at the row's right edge.
                Gui.Text(new Rect(rr.xMax - 260f, rr.y, 250f, rr.height), req, 15, Gui.GlassSub, TextAnchor.MiddleRight, 0);
            }
        }

        /// <summary>Aba "Rodadas": suas últimas 20 partidas ranqueadas.</summary>
        private void DrawArenaHistory(Rect body)
        {
            Gui.GlassInset(body, 14f);
            bool online = WorldNet.Online && WorldNet.I != null;
            Rect r = new Rect(body.x + 14f, body.y + 10f, body.width - 28f, body.height - 20f);
            Gui.Text(new Rect(r.x + 4f, r.y, r.width, 30f), "Suas últimas 20 partidas", 18, Color.white, TextAnchor.MiddleLeft, 1);
            // The button is never greyed, but clicks within 2 s of arenaHistAt send nothing.
            if (online && Gui.Button(new Rect(r.xMax - 130f, r.y, 130f, 30f), "Atualizar", Gui.PanelLight, 14, false) && Time.unscaledTime - arenaHistAt > 2f)
                RequestArenaHist();
            if (!online)
            {
                Gui.Para(new Rect(r.x + 10f, r.y + 60f, r.width - 20f, 60f), "Sem servidor: o histórico fica guardado no servidor.", 16, new Color(1f, 0.8f, 0.6f));
                return;
            }
            // raw is the list area under the 40 px header line.
            Rect raw = new Rect(r.x, r.y + 40f, r.width, r.height - 40f);
            // Until history arrives, the text switches to a no-response message once 8 s have
            // passed since arenaHistAt.
            if (!arenaHistGot)
            {
                Gui.Para(new Rect(raw.x + 20f, raw.y + 30f, raw.width - 40f, 60f),
                    Time.unscaledTime - arenaHistAt > 8f ? "O servidor não respondeu." : "Carregando...", 16, Gui.GlassSub);
                return;
            }
            // An empty loaded history gets its own message instead of an empty scroll view.
            if (arenaHist.Count == 0)
            {
                Gui.Para(new Rect(raw.x + 20f, raw.y + 30f, raw.width - 40f, 60f),
                    "Nenhuma partida ainda. Entre na fila no portal!", 16, Gui.GlassSub);
                return;
            }

            float rowH = 56f;
            // The content is at least as tall as the viewport, and each entry takes 56 px
            // including a 6 px gap.
            Rect content = new Rect(0f, 0f, raw.width - 20f, Mathf.Max(raw.height, arenaHist.Count * rowH));
            arenaHistScroll = GUI.BeginScrollView(raw, arenaHistScroll, content);
            for (int i = 0; i < arenaHist.Count; i++)
            {
                ArenaHistRow x = arenaHist[i];
                Rect row = new Rect(0f, i * rowH, content.width, rowH - 6f);
                // Rows wholly outside the viewport are skipped; at scroll 200, row 2 (ending at y
                // 162) is skipped and row 3 (from y 168) is drawn.
                if (row.yMax < arenaHistScroll.y || row.y > arenaHistScroll.y + raw.height) continue;
                Gui.GlassRow(row, row.Contains(Event.current.mousePosition), false, 12f);

                // Outcome 1 is green and 2 is white; any other value is red.
                Color oc = x.outcome == 1 ? new Color(0.5f, 1f, 0.6f) : x.outcome == 2 ? Color.white : new Color(1f, 0.5f, 0.48f);
                Gui.RoundRect(new Rect(row.x, row.y, 4f, row.height), oc, 2f);

                // Data (calculada uma vez por linha).
                if (x.date == null)
                {
                    // when is read as UTC ticks; a tick value out of range throws, and the catch
                    // stores a dash so the conversion is not retried.
                    try { x.date = new System.DateTime(x.when, System.DateTimeKind.Utc).ToLocalTime().ToString("dd/MM  HH:mm"); }
                    catch { x.date = "—"; }
                }
                // The date line and mode name share a 110 px column at the row's left.
                Gui.Text(new Rect(row.x + 14f, row.y + 4f, 110f, 22f), x.date, 13, Gui.GlassSub, TextAnchor.MiddleLeft, 0);
                Gui.Text(new Rect(row.x + 14f, row.y + 26f, 110f, 22f), ArenaPvp.ModeNames[x.mode], 17, ArenaGold, TextAnchor.MiddleLeft, 1);

                // Resultado + placar + mapa
                Gui.Text(new Rect(row.x + 130f, row.y + 4f, 160f, 24f), ArenaOutcomeName(x.outcome).ToUpperInvariant(), 17, oc, TextAnchor.MiddleLeft, 1);
                // The score shows sa then sb, followed by the map name looked up by index.
                Gui.Text(new Rect(row.x + 130f, row.y + 26f, 160f, 22f), x.sa + " x " + x.sb + "  •  " + ArenaPvp.MapNames[x.map], 12, Gui.GlassSub, TextAnchor.MiddleLeft, 0);

                // Nomes dos times (aliados e rivais), longos: truncam de verdade.
                string teams = (x.mates.Length > 0 ? Loc.T("Aliados") + ": " + x.mates + "  •  " : "") + Loc.T("Rivais") + ": " + (x.foes.Length > 0 ? x.foes : "—");
                // The allies part is dropped when mates is empty, while rivals always appear and
                // fall back to a dash; the labels are translated before translation is suspended.
                bool szT = Loc.Suspend; Loc.Suspend = true;
                Gui.TextFit(new Rect(row.x + 330f, row.y, row.width - 330f - 190f, row.height),
                    teams, 13, new Color(1f, 1f, 1f, 0.8f), TextAnchor.MiddleLeft, 0);
                Loc.Suspend = szT;

                // Delta de rating + rating
                Color dc = x.delta > 0 ? new Color(0.5f, 1f, 0.6f) : x.delta < 0 ? new Color(1f, 0.5f, 0.48f) : Color.white;
                // Positive deltas get an explicit +, and negative values already carry their minus
                // from the number, so zero shows as a plain white 0.
                Gui.Text(new Rect(row.xMax - 180f, row.y, 80f, row.height), (x.delta > 0 ? "+" : "") + x.delta, 19, dc, TextAnchor.MiddleCenter, 1);
                Gui.Text(new Rect(row.xMax - 100f, row.y, 90f, row.height), x.rating.ToString(), 16, Color.white, TextAnchor.MiddleCenter, 0);
            }
            // The scroll view opened above must be closed here, and no return sits between the two
            // calls.
            GUI.EndScrollView();
        }
    }
}
