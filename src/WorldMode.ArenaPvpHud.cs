/*
 * Draws every arena PvP screen with immediate-mode GUI calls on the partial WorldMode: the
 * match-found accept/decline modal, the queue pill, the in-match top panel with score, phase and
 * clock, both team lists, the spectator bar, the kill feed, the end-of-match results and the arena
 * minimap. The drawing reads state kept on WorldMode (arenaCore, the arenaFound* fields,
 * arenaKills, arenaResult) and acts through calls such as ArenaAnswerFound, ArenaAskForfeit,
 * LeaveArenaPvp and ArenaLeaveQueue. DrawArenaPvpHud is the branch point: outside a match it draws
 * only the queue pill, and inside one it draws the panels and hands phase 4 to DrawArenaEndScreen.
 * DrawArenaEndScreen refills a ResultsScreen through BuildArenaEnd at most twice a second. The
 * phase is an int, named in the panel as 0 entering, 1 preparation, 2 round, 3 end of round, and
 * any other value end of match.
 */
using System;
using Unity.Netcode;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        // ---------------- Arena PvP ----------------

        // Modal "Partida encontrada": prazo pra responder, quem já aceitou e os botões Aceitar/Recusar.
        void DrawArenaFound()
        {
            // The modal stays hidden with no pending match, or while inside a real match; during
            // practice it can still appear, so a found match can be answered from practice.
            if (!arenaFoundOn || (inArenaPvp && !arenaPractice)) return;
            float now = Time.unscaledTime;
            // Remaining time is clamped at zero so the countdown never goes negative after the
            // deadline; nothing here closes the modal when time runs out.
            float left = Mathf.Max(0f, arenaFoundEnd - now);
            float boxW = 560f, boxH = 300f;
            // The box is centred horizontally, and its centre sits at 30% of the screen height.
            var box = new Rect(Gui.W / 2f - boxW / 2f, Gui.H * 0.3f - boxH / 2f, boxW, boxH);
            Color mapColor = ArenaPvp.MapColor(arenaFoundMap);
            Gui.Rect(new Rect(0f, 0f, Gui.W, Gui.H), new Color(0f, 0f, 0f, 0.25f));
            // The glow alpha swings between 0.2 and 0.5 at 5 radians per second.
            Gui.SoftGlow(box, new Color(1f, 0.6f, 0.3f, 0.35f + 0.15f * Mathf.Sin(now * 5f)), 28f);
            Gui.GlassPanel(box, 22f);
            Gui.RoundFrame(new Rect(box.x + 3f, box.y + 3f, box.width - 6f, box.height - 6f), new Color(1f, 0.75f, 0.4f, 0.6f), 1.5f, 8f);
            Gui.OrnateTitle(box.center.x, box.y + 40f, "Partida encontrada", 28, 110f, 1f);
            // arenaFoundMode and arenaFoundMap index the name arrays directly, so they must be
            // valid indices.
            Gui.Text(new Rect(box.x, box.y + 68f, box.width, 26f), ArenaPvp.ModeNames[arenaFoundMode] + "  •  " + ArenaPvp.MapNames[arenaFoundMap], 19, mapColor, TextAnchor.MiddleCenter, 1);

            // barra do prazo (10 s)
            var bar = new Rect(box.x + 40f, box.y + 108f, box.width - 80f, 14f);
            Gui.RoundRect(bar, new Color(0f, 0f, 0f, 0.5f), 7f);
            // The bar assumes a 10 second window: 4.2 s left fills 42% of it, and any deadline
            // more than 10 s away keeps it full.
            float frac = Mathf.Clamp01(left / 10f);
            // Below 1% the fill is skipped instead of drawing a sliver narrower than its own 7 px
            // corner radius.
            if (frac > 0.01f)
                Gui.VGrad(new Rect(bar.x, bar.y, bar.width * frac, bar.height), new Color(1f, 0.85f, 0.45f), new Color(1f, 0.5f, 0.2f), 7f);
            // Rounding up means 0.3 s left still reads "1 s", and "0 s" shows only once the time
            // is fully spent.
            Gui.Text(new Rect(box.x, bar.yMax + 4f, box.width, 20f), Mathf.CeilToInt(left) + " s", 14, Color.white, TextAnchor.MiddleCenter, 1);

            // uma bolinha por jogador: acesas = já aceitaram
            int total = Mathf.Max(1, arenaFoundTotal);
            float dot = 18f, gap = 8f;
            // The row is centred on the box; with 4 players it is 4*18 + 3*8 = 96 px wide and
            // starts 48 px left of centre.
            float rowW = total * dot + (total - 1) * gap;
            float startX = box.center.x - rowW / 2f;
            for (int i = 0; i < total; i++)
            {
                var pip = new Rect(startX + i * (dot + gap), box.y + 150f, dot, dot);
                // Pips are not tied to particular players: the first arenaFoundYes pips light up,
                // so the row only shows a count.
                bool ready = i < arenaFoundYes;
                Gui.RoundRect(pip, ready ? new Color(0.5f, 1f, 0.6f) : new Color(1f, 1f, 1f, 0.15f), dot / 2f);
                Gui.RoundFrame(pip, new Color(1f, 1f, 1f, 0.5f), 1f, dot / 2f);
            }
            Gui.Text(new Rect(box.x, box.y + 172f, box.width, 20f), arenaFoundYes + " / " + total + " prontos", 13, Gui.GlassSub, TextAnchor.MiddleCenter, 0);

            // After the local player accepts, the buttons and the hint are replaced by a waiting
            // message.
            if (arenaFoundMine)
            {
                Gui.Text(new Rect(box.x, box.y + 214f, box.width, 30f), "Aceito! Esperando os outros...", 19, new Color(0.6f, 1f, 0.7f), TextAnchor.MiddleCenter, 1);
                return;
            }
            var acceptBtn = new Rect(box.center.x - 230f, box.y + 206f, 220f, 50f);
            var declineBtn = new Rect(box.center.x + 10f, box.y + 206f, 220f, 50f);
            // Both buttons are tested on every GUI event, and a single click reaches only the
            // button under it.
            if (Gui.Button(acceptBtn, "Aceitar", ArenaGold, 21, false))
                ArenaAnswerFound(true);
            if (Gui.Button(declineBtn, "Recusar", new Color(0.85f, 0.22f, 0.2f, 1f), 19, false))
                ArenaAnswerFound(false);
            // The hint shown depends on whether the player is currently in a dungeon.
            string hint = inDungeon ? "aceitar tira você da masmorra (volta para o portal da arena no fim)" : "recusar deixa você 1 minuto fora da fila";
            Gui.Text(new Rect(box.x, box.yMax - 32f, box.width, 20f), hint, 12, Gui.GlassHint, TextAnchor.MiddleCenter, 0);
        }

        // HUD da partida: painel horizontal no topo (time A vs B ao redor do placar, rodada + fase no meio),
        // listas dos times, contagem dos portões, espectador e feed de abates.
        void DrawArenaPvpHud()
        {
            // Outside a match the queue pill is the only arena HUD, and it draws nothing itself
            // unless the player is queued.
            if (!inArenaPvp)
            {
                DrawArenaQueuePill();
                return;
            }
            ArenaCore core = arenaCore;
            // Both checks guard the later reads of core fields and of player.IsAlive.
            if (core == null || player == null) return;
            float now = Time.unscaledTime;
            int myTeam = ArenaMyTeam;
            // Captured once so that the kill feed, which takes no input, is drawn only on Repaint
            // events and skipped on layout and input passes.
            bool repaint = Event.current.type == EventType.Repaint;

            // Solo free practice gets a plain banner with a leave button and returns early,
            // skipping the score panel, team lists, kill feed and end screen.
            if (arenaSolo)
            {
                var solo = new Rect(Gui.W / 2f - 230f, 16f, 460f, 56f);
                Gui.RoundRect(solo, new Color(0.04f, 0.04f, 0.08f, 0.8f), 12f);
                Gui.RoundFrame(solo, new Color(ArenaGold.r, ArenaGold.g, ArenaGold.b, 0.6f), 1.5f, 12f);
                Gui.Text(new Rect(solo.x, solo.y + 4f, solo.width, 26f), "TREINO LIVRE  •  " + ArenaPvp.MapNames[core.map].ToUpperInvariant(), 17, ArenaGold, TextAnchor.MiddleCenter, 1);
                Gui.Text(new Rect(solo.x, solo.y + 30f, solo.width, 20f), "sem rodadas e sem rating  •  F8 ou o botão sai", 12, Gui.GlassSub, TextAnchor.MiddleCenter, 0);
                if (Gui.Button(new Rect(solo.xMax + 10f, solo.y + 10f, 110f, 36f), "Sair", Gui.PanelLight, 16, false))
                    LeaveArenaPvp(true);
                return;
            }

            // Scores are remapped from team 0/1 to mine/theirs, so the local team always sits on
            // the left, in blue, whichever side it is on.
            int myScore = myTeam == 0 ? core.scoreA : core.scoreB;
            int theirScore = myTeam == 0 ? core.scoreB : core.scoreA;
            var panel = new Rect(Gui.W / 2f - 240f, 14f, 480f, 74f);
            Gui.RoundRect(new Rect(panel.x, panel.y + 4f, panel.width, panel.height), new Color(0f, 0f, 0f, 0.35f), 14f);
            Gui.VGrad(panel, new Color(0.1f, 0.1f, 0.16f, 0.94f), new Color(0.04f, 0.04f, 0.08f, 0.94f), 14f);
            Gui.RoundFrame(panel, new Color(1f, 0.8f, 0.45f, 0.55f), 1.5f, 14f);
            var mineBox = new Rect(panel.x + 8f, panel.y + 8f, 120f, panel.height - 16f);
            var rivalBox = new Rect(panel.xMax - 128f, panel.y + 8f, 120f, panel.height - 16f);
            Gui.RoundRect(mineBox, new Color(ArenaBlue.r, ArenaBlue.g, ArenaBlue.b, 0.22f), 10f);
            Gui.RoundRect(rivalBox, new Color(ArenaRed.r, ArenaRed.g, ArenaRed.b, 0.22f), 10f);
            Gui.Text(new Rect(mineBox.x, mineBox.y + 2f, mineBox.width, 16f), "SEU TIME", 11, ArenaBlue, TextAnchor.MiddleCenter, 0);
            Gui.Text(new Rect(rivalBox.x, rivalBox.y + 2f, rivalBox.width, 16f), "RIVAIS", 11, ArenaRed, TextAnchor.MiddleCenter, 0);
            Gui.Text(new Rect(mineBox.x, mineBox.y + 14f, mineBox.width, mineBox.height - 14f), myScore.ToString(), 36, Color.white, TextAnchor.MiddleCenter, 2);
            Gui.Text(new Rect(rivalBox.x, rivalBox.y + 14f, rivalBox.width, rivalBox.height - 14f), theirScore.ToString(), 36, Color.white, TextAnchor.MiddleCenter, 2);

            // Any phase code other than 0 to 3 falls through to the end-of-match label.
            string phaseName = core.phase == 0 ? "ENTRANDO"
                : core.phase == 1 ? "PREPARO"
                : core.phase == 2 ? "RODADA " + core.round
                : core.phase == 3 ? "FIM DA RODADA"
                : "FIM DA PARTIDA";
            Gui.Text(new Rect(panel.x + 130f, panel.y + 8f, panel.width - 260f, 18f), phaseName, 13, ArenaGold, TextAnchor.MiddleCenter, 1);
            // Closing marks the last 30 s of a round; it drives the red clock pulse, the warning
            // line and, with the same test, the ring on the minimap.
            bool closing = core.phase == 2 && core.phaseLeft < 30f;
            // The pulse runs from 0 to 1 at 6 radians per second and is used both for the clock
            // tint and for the warning colour.
            float pulse = closing ? 0.5f + 0.5f * Mathf.Sin(now * 6f) : 0f;
            // At match end the clock is replaced by a dash because phaseLeft no longer means
            // anything to the player.
            string clock = core.phase == 4 ? "—" : ArenaPvp.Clock(core.phaseLeft);
            Gui.Text(new Rect(panel.x + 130f, panel.y + 24f, panel.width - 260f, 38f), clock, 30, closing ? Color.Lerp(Color.white, ArenaRed, pulse) : Color.white, TextAnchor.MiddleCenter, 2);
            Gui.Text(new Rect(panel.x + 130f, panel.y + 56f, panel.width - 260f, 14f), ArenaPvp.ModeNames[core.mode] + "  •  melhor de 3", 10, Gui.GlassHint, TextAnchor.MiddleCenter, 0);
            if (closing)
                Gui.Text(new Rect(panel.x, panel.yMax + 6f, panel.width, 22f), "O ANEL ESTÁ FECHANDO", 16, Color.Lerp(ArenaRed, Color.white, pulse * 0.4f), TextAnchor.MiddleCenter, 2);
            // The forfeit button is hidden once the end screen takes over.
            if (core.phase != 4)
            {
                // In practice the button reads "Sair" and leaves at once; in a real match
                // ArenaAskForfeit only opens a confirmation dialog.
                if (Gui.Button(new Rect(panel.xMax + 10f, panel.y + 18f, 110f, 36f), arenaPractice ? "Sair" : "Desistir", Gui.PanelLight, 15, false))
                {
                    ArenaAskForfeit();
                    if (!inArenaPvp) return;   // practice leaves at once: the match is gone, nothing left to draw
                }
            }

            // My team goes on the left at 30% of the height and rivals on the right at a fixed y;
            // 1 - myTeam assumes the team ids are 0 and 1.
            DrawArenaTeam(new Rect(18f, Gui.H * 0.3f, 250f, 0f), myTeam, true);
            DrawArenaTeam(new Rect(Gui.W - 268f, 318f, 250f, 0f), 1 - myTeam, false);

            if (core.phase == 1)
            {
                // Preparation countdown: with phaseLeft 2.3 the digit is 3, sub is 0.3, alpha 0.75
                // and size round(96 + 12) = 108. Each second the digit shrinks from 136 toward 96
                // and fades out over its last 0.4 s.
                int secs = Mathf.CeilToInt(core.phaseLeft);
                float sub = core.phaseLeft - Mathf.Floor(core.phaseLeft);
                float alpha = Mathf.Clamp01(sub * 2.5f);
                int size = Mathf.RoundToInt(96f + 40f * sub);
                Gui.Text(new Rect(0f, Gui.H * 0.3f - 20f, Gui.W, 30f), "OS PORTÕES ABREM EM", 18, new Color(1f, 1f, 1f, 0.85f), TextAnchor.MiddleCenter, 2);
                // Max(1) keeps the countdown from ever showing 0.
                Gui.Text(new Rect(0f, Gui.H * 0.3f + 6f, Gui.W, 150f), Mathf.Max(1, secs).ToString(), size, new Color(1f, 0.85f, 0.45f, alpha), TextAnchor.MiddleCenter, 3);
            }
            else if (core.phase == 0)
            {
                // phaseLeft is clamped before rounding up so a late frame never prints a negative
                // wait.
                Gui.Text(new Rect(0f, Gui.H * 0.3f, Gui.W, 30f), "Esperando todos chegarem...  •  " + Mathf.CeilToInt(Mathf.Max(0f, core.phaseLeft)) + " s", 18, Color.white, TextAnchor.MiddleCenter, 2);
            }

            // caído: tela de espectador
            if (!player.IsAlive && core.phase != 4)
            {
                // arenaSpectate holds a player id, and the lookup can return null when that
                // fighter is not present.
                Fighter watched = ArenaFighterOf(arenaSpectate);
                var bar = new Rect(Gui.W / 2f - 260f, Gui.H - 250f, 520f, 44f);
                Gui.RoundRect(bar, new Color(0.04f, 0.04f, 0.08f, 0.82f), 12f);
                Gui.RoundFrame(bar, new Color(ArenaBlue.r, ArenaBlue.g, ArenaBlue.b, 0.6f), 1.5f, 12f);
                // If no fighter is being watched, or the watched one is the local player, the bar
                // falls back to the "you fell" message.
                string watchedName = watched != null && watched != player ? watched.displayName : null;
                if (watchedName != null)
                {
                    string line = Loc.T("Assistindo") + ": " + watchedName + "  •  " + Loc.T("Q / E troca quem você assiste");
                    // The static Loc.Suspend flag is saved, forced on for this draw and restored
                    // afterwards, so an outer setting survives; the fixed parts of the line
                    // already went through Loc.T, and the player name did not.
                    bool suspended = Loc.Suspend;
                    Loc.Suspend = true;
                    Gui.TextFit(new Rect(bar.x + 16f, bar.y, bar.width - 32f, bar.height), line, 17, Color.white, TextAnchor.MiddleCenter, 1);
                    Loc.Suspend = suspended;
                }
                else
                {
                    // This line contains no player name, so it is drawn without touching
                    // Loc.Suspend.
                    Gui.Text(bar, "Você caiu  •  aguarde a próxima rodada", 17, Color.white, TextAnchor.MiddleCenter, 1);
                }
            }

            // feed de abates (7 s cada)
            if (repaint)
            {
                // The feed starts 34 px below the panel, clearing the ring warning, which spans
                // from 6 to 28 px below it.
                float y = panel.yMax + 34f;
                foreach (ArenaKill kill in arenaKills)
                {
                    float age = now - kill.at;
                    // Entries older than 7 s are skipped but stay in the list, and y advances only
                    // for visible rows, so newer entries move up.
                    if (age > 7f) continue;
                    // Rows stay opaque until the last two thirds of a second: at age 6.5 the fade
                    // is 0.5 * 1.5 = 0.75.
                    float fade = Mathf.Clamp01((7f - age) * 1.5f);
                    var row = new Rect(Gui.W / 2f - 200f, y, 400f, 24f);
                    Gui.RoundRect(row, new Color(0f, 0f, 0f, 0.45f * fade), 8f);
                    // With no killer the row reads as a fall of the victim alone.
                    string line = string.IsNullOrEmpty(kill.killer) ? Loc.T("Caiu") + ": " + kill.victim : kill.killer + "  ⚔  " + kill.victim;
                    bool suspended = Loc.Suspend;
                    Loc.Suspend = true;
                    // Rows flagged mine are tinted gold; all the others are white.
                    Gui.TextFit(new Rect(row.x + 10f, row.y, row.width - 20f, row.height), line, 14, kill.mine ? new Color(1f, 0.85f, 0.45f, fade) : new Color(1f, 1f, 1f, fade), TextAnchor.MiddleCenter, 1);
                    Loc.Suspend = suspended;
                    y += 27f;
                }
            }

            // The end screen is drawn last so it covers the rest of the HUD.
            if (core.phase == 4)
                DrawArenaEndScreen(core, myTeam);
        }

        // Lista de um time: nome, estado (saiu/caído/abates) e barra de vida.
        void DrawArenaTeam(Rect at, int team, bool mineSide)
        {
            // Every player in core.players is scanned and filtered by team, and each one takes a
            // 48 px row; at.height is not used.
            ArenaCore core = arenaCore;
            float y = at.y;
            Color teamColor = mineSide ? ArenaBlue : ArenaRed;
            Gui.Text(new Rect(at.x, y, at.width, 20f), mineSide ? "SEU TIME" : "RIVAIS", 12, teamColor, TextAnchor.MiddleLeft, 1);
            y += 22f;
            foreach (ArenaCore.P p in core.players)
            {
                if (p.team != team) continue;
                var row = new Rect(at.x, y, at.width, 42f);
                bool isMe = p.id == ArenaMe;
                Fighter fighter = ArenaFighterOf(p.id);
                // vida: do lutador local quando ele existe aqui, senão a que veio da partida
                float hp = p.left ? 0f
                    : fighter != null && (isMe || fighter.remotePlayer || arenaBots.ContainsKey(p.id)) ? (fighter.IsAlive ? fighter.HpFrac : 0f)
                    : (p.alive ? p.hp : 0f);
                // During preparation (phase 1) the replicated alive flag is ignored, so only
                // leaving or zero health greys a row.
                bool down = p.left || hp <= 0.001f || (!p.alive && core.phase != 1);
                Gui.RoundRect(row, new Color(0.04f, 0.04f, 0.08f, down ? 0.55f : 0.8f), 8f);
                Gui.RoundFrame(row, new Color(teamColor.r, teamColor.g, teamColor.b, isMe ? 0.9f : 0.35f), isMe ? 1.5f : 1f, 8f);
                bool suspended = Loc.Suspend;
                Loc.Suspend = true;
                Gui.TextFit(new Rect(row.x + 10f, row.y + 2f, row.width - 70f, 20f), p.name, 14, down ? new Color(1f, 1f, 1f, 0.45f) : Color.white, TextAnchor.MiddleLeft, 1);
                Loc.Suspend = suspended;
                // The tag takes the first match in this order: left, down, kill count, or nothing
                // when the player has no kills.
                string tag = p.left ? "SAIU" : down ? "CAÍDO" : p.kills > 0 ? "x" + p.kills : "";
                Gui.Text(new Rect(row.xMax - 64f, row.y + 2f, 56f, 20f), tag, 11, p.left ? new Color(1f, 0.55f, 0.5f) : Gui.GlassSub, TextAnchor.MiddleRight, 0);
                var hpBar = new Rect(row.x + 10f, row.y + 25f, row.width - 20f, 9f);
                Gui.RoundRect(hpBar, new Color(0f, 0f, 0f, 0.55f), 4f);
                // The fill is never narrower than its own height so low health still shows a
                // rounded stub: at 230 px wide and hp 0.02 it draws 9 px, not 4.6.
                if (hp > 0.002f)
                    Gui.VGrad(new Rect(hpBar.x, hpBar.y, Mathf.Max(hpBar.height, hpBar.width * hp), hpBar.height), Color.Lerp(teamColor, Color.white, 0.25f), Color.Lerp(teamColor, Color.black, 0.3f), 4f);
                y += 48f;
            }
        }

        // Tela de fim REPLICADA (ResultsScreen), reconstruída a cada meio segundo com os dados da partida.
        void DrawArenaEndScreen(ArenaCore c, int myTeam)
        {
            float now = Time.unscaledTime;
            // A new match id resets the screen: shownAt goes to -1, and arenaEndBuilt to -9 so the
            // half-second check below passes on the first frame.
            if (arenaEndMatch != c.id)
            {
                arenaEndMatch = c.id;
                arenaEnd.shownAt = -1f;
                arenaEndBuilt = -9f;
            }
            // OnGUI runs several times per frame, so rows are rebuilt at most every 0.5 s; this
            // still lets a rating result that arrives late appear.
            if (now - arenaEndBuilt > 0.5f)
            {
                arenaEndBuilt = now;
                BuildArenaEnd(c, myTeam);
            }
            Rect frame = arenaEnd.Draw();
            // The countdown is display only; nothing in this method leaves when it reaches zero.
            float left = Mathf.Max(0f, arenaEndAt - now);
            // The button's rect is taken from the frame that arenaEnd.Draw returned, so the button
            // follows the screen's layout.
            Rect back = ResultsScreen.Btn(frame, 0, 1, 280f, 16f);
            if (Gui.Button(back, "Voltar ao mundo", ArenaGold, 19, false))
                LeaveArenaPvp(true);
            Gui.Text(new Rect(back.x, back.yMax + 2f, back.width, 16f), "voltando em " + Mathf.CeilToInt(left) + " s", 12, Gui.GlassHint, TextAnchor.MiddleCenter, 0);
        }

        void BuildArenaEnd(ArenaCore c, int myTeam)
        {
            ArenaCore.P me = ArenaMeP;
            // winner 2 means a draw. A player who left always sees a loss, even when their team
            // won.
            bool draw = c.winner == 2;
            bool won = c.winner == myTeam && (me == null || !me.left);
            // The rating result counts only when it belongs to this match and the match is not
            // practice; otherwise the rewards show a placeholder.
            ArenaResultView result = arenaResult != null && arenaResult.matchId == c.id && !arenaPractice ? arenaResult : null;
            ResultsScreen screen = arenaEnd;
            // The screen is cleared and refilled on every rebuild, so rows and stats never pile up
            // across rebuilds.
            screen.Clear();
            screen.outcome = draw ? 2 : won ? 1 : 0;
            int myScore = myTeam == 0 ? c.scoreA : c.scoreB;
            int theirScore = myTeam == 0 ? c.scoreB : c.scoreA;
            screen.mode = "ARENA PVP  •  " + ArenaPvp.ModeNames[c.mode] + (arenaPractice ? "  •  modo treino" : "");
            screen.sub = myScore + "  x  " + theirScore + "   •   " + ArenaPvp.MapNames[c.map];
            screen.rowsTitle = "JOGADORES";
            screen.cols = new[] { "ABATES", "QUEDAS", "DANO" };
            string mvpName = result != null ? result.mvp : "";
            ResultsScreen.Row best = null;
            foreach (ArenaCore.P p in c.players)
            {
                bool ally = p.team == myTeam;
                bool isMe = p.id == ArenaMe;
                Texture portrait = null;
                if (isMe)
                {
                    if (Save.look != null)
                        portrait = HeadPortraits.Get(ArenaMe, Save.look, null);
                }
                else
                {
                    portrait = PartyPortrait(p.id);
                }
                // Sort key: kills in practice; otherwise damage with kills as a tiny tiebreak, so
                // 1200 damage and 3 kills gives 1200.003. Practice also hides damage behind a
                // dash.
                var row = new ResultsScreen.Row
                {
                    name = p.name,
                    sub = p.left ? "saiu da partida" : ally ? "Seu time" : "Rivais",
                    color = ally ? ArenaBlue : ArenaRed,
                    portrait = portrait,
                    vals = new[] { p.kills.ToString(), p.deaths.ToString(), arenaPractice ? "—" : ResultsScreen.Short(p.dmg) },
                    sort = arenaPractice ? p.kills : p.dmg + p.kills * 0.001f,
                    me = isMe,
                    gone = p.left,
                    mvp = !string.IsNullOrEmpty(mvpName) && p.name == mvpName
                };
                // The first row with the highest sort key wins ties; it becomes the MVP only when
                // the server named none, there are at least two rows and its key is above zero.
                if (best == null || row.sort > best.sort)
                    best = row;
                screen.rows.Add(row);
            }
            // sem MVP do servidor: destaca o melhor da tabela
            if (string.IsNullOrEmpty(mvpName) && best != null && screen.rows.Count > 1 && best.sort > 0f)
                best.mvp = true;

            // The score colour is white for a draw, gold for a win and red for a loss.
            screen.AddStat("swords", "Placar final", myScore + "  x  " + theirScore, draw ? Color.white : won ? ArenaGold : ArenaRed);
            screen.AddStat("flag", "Mapa da arena", ArenaPvp.MapNames[c.map], null);
            screen.AddStat("party", "Modo de jogo", ArenaPvp.ModeNames[c.mode], null);
            // Personal kills are listed only when the local player's entry was found.
            if (me != null)
                screen.AddStat("skull", "Seus abates", me.kills.ToString(), new Color(1f, 0.88f, 0.84f));
            // With a rating result the screen gets league, record and rating change, and returns
            // before the placeholder below. A move from 1500 to 1524 reads "1500 → 1524  (+24)"; a
            // negative delta carries its own minus sign.
            if (result != null)
            {
                screen.AddStat("shield", "Liga atual", ArenaPvp.TierNames[result.tier] + (result.pos > 0 ? "  •  #" + result.pos : ""), ArenaPvp.TierColor(result.tier));
                screen.AddStat("crown", "Vitórias / derrotas", result.wins + " / " + result.losses, null);
                int delta = result.newR - result.oldR;
                screen.totalLabel = "Rating:";
                screen.totalValue = result.oldR + " → " + result.newR + "  (" + (delta > 0 ? "+" : "") + delta + ")";
                screen.AddReward("shield", ArenaPvp.TierColor(result.tier), "", "Liga atual: " + ArenaPvp.TierNames[result.tier]);
                screen.AddReward("star", delta >= 0 ? new Color(0.5f, 1f, 0.6f) : new Color(1f, 0.5f, 0.48f), (delta > 0 ? "+" : "") + delta, "Rating");
                screen.rewardsNote = "Na Arena o prêmio é o rating: suba de liga e entre no ranking da temporada.";
                return;
            }
            // With no result, the rewards area says either that practice has no rating or that the
            // rating is still being worked out.
            screen.rewardsEmpty = arenaPractice ? "Treino: sem rating" : "Calculando o rating...";
        }

        // Desistir: no treino sai direto; na partida valendo pede confirmação (conta como derrota).
        void ArenaAskForfeit()
        {
            // Practice leaves without asking, since it has no rating to lose.
            if (arenaPractice)
            {
                LeaveArenaPvp(true);
                return;
            }
            var confirm = new Dialog { title = "Desistir da partida?", color = ArenaRed };
            confirm.text = "Sair agora conta como derrota (e o seu time continua com um a menos).";
            // The dialog is cleared before leaving so it does not stay open after the match ends.
            confirm.Add("Desistir", () =>
            {
                dialog = null;
                LeaveArenaPvp(true);
            });
            // Close is passed as a method group and simply dismisses the dialog.
            confirm.Add("Continuar lutando", Close);
            dialog = confirm;
        }

        // Pílula da fila (canto direito): modo + tempo esperando, com o X pra sair da fila.
        void DrawArenaQueuePill()
        {
            // Shown only while arenaQ is 1 and the arena panel is closed, so queue status never
            // appears twice.
            if (arenaQ != 1 || showArenaPvp) return;
            float now = Time.unscaledTime;
            var pill = new Rect(Gui.W - 304f, 306f, 280f, 40f);
            Gui.RoundRect(pill, new Color(0.04f, 0.04f, 0.08f, 0.85f), 20f);
            // The border alpha pulses between 0.25 and 0.85.
            Gui.RoundFrame(pill, new Color(1f, 0.75f, 0.35f, 0.55f + 0.3f * Mathf.Sin(now * 3f)), 1.5f, 20f);
            Gui.Glyph(new Rect(pill.x + 14f, pill.y + 11f, 18f, 18f), "swords", ArenaGold);
            // The elapsed time is counted from arenaQAt with unscaled time, so it keeps running if
            // the game's time scale changes.
            Gui.Text(new Rect(pill.x + 40f, pill.y, pill.width - 90f, pill.height), "FILA " + ArenaPvp.ModeNames[arenaQMode] + "  •  " + ArenaPvp.Clock(now - arenaQAt), 15, Color.white, TextAnchor.MiddleLeft, 1);
            if (Gui.GlassClose(new Rect(pill.xMax - 36f, pill.y + 8f, 24f, 24f)))
                ArenaLeaveQueue();
        }

        // Minimapa da arena: cercado, anel de fogo, portões no preparo, aliados/rivais vivos e você.
        bool DrawArenaMinimap(Rect r)
        {
            // Returns false without drawing when there is no match, no core or no player.
            if (!inArenaPvp || arenaCore == null || player == null) return false;
            ArenaCore core = arenaCore;
            // The map covers the arena diameter plus 6 units on each side: with arenaR 20 the span
            // is 52 world units.
            float view = (arenaR + 6f) * 2f;
            // World x runs right and world z runs up, with screen y flipped; height is ignored.
            // With a span of 52, a point 13 units east of the origin lands a quarter of the width
            // right of centre.
            Vector2 ToMap(Vector3 world)
            {
                Vector3 p = (world - arenaOrigin) / view;
                return new Vector2(r.center.x + p.x * r.width, r.center.y - p.z * r.height);
            }
            Color mapColor = ArenaPvp.MapColor(core.map);
            Gui.Rect(r, new Color(0.05f, 0.05f, 0.08f, 1f));
            // The arena disc takes 2R/span of the width, e.g. 40/52 of the rect.
            float size = r.width * (arenaR * 2f / view);
            var field = new Rect(r.center.x - size / 2f, r.center.y - size / 2f, size, size);
            Gui.RoundRect(field, Color.Lerp(mapColor, Color.black, 0.65f), size / 2f);
            Gui.RoundFrame(field, new Color(mapColor.r, mapColor.g, mapColor.b, 0.8f), 2f, size / 2f);
            float ring = ArenaPvp.RingRadius(core.mode, core.phase, core.phaseLeft);
            // The ring is drawn only in the last 30 s of a round and never in solo, the same test
            // the HUD clock uses.
            if (core.phase == 2 && core.phaseLeft < 30f && !arenaSolo)
            {
                float ringSize = r.width * (ring * 2f / view);
                Gui.RoundFrame(new Rect(r.center.x - ringSize / 2f, r.center.y - ringSize / 2f, ringSize, ringSize), ArenaRed, 2f, ringSize / 2f);
            }
            if (core.phase == 1 || core.phase == 0)
            {
                // GateZ is scaled by the span into pixels; the blue line sits below centre and the
                // red one mirrors it above, whatever the local team.
                float gate = ArenaPvp.GateZ(core.mode) / view * r.height;
                Gui.Rect(new Rect(field.x + 6f, r.center.y + gate - 1f, field.width - 12f, 2f), ArenaBlue);
                Gui.Rect(new Rect(field.x + 6f, r.center.y - gate - 1f, field.width - 12f, 2f), ArenaRed);
            }
            int myTeam = ArenaMyTeam;
            foreach (ArenaCore.P p in core.players)
            {
                // The local player is skipped here and drawn last, on top; players who left are
                // skipped too.
                if (p.id == ArenaMe || p.left) continue;
                Fighter fighter = ArenaFighterOf(p.id);
                // Only fighters that exist locally and are alive are plotted, using their
                // transform positions rather than data from the match.
                if (fighter == null || !fighter.IsAlive) continue;
                Vector2 at = ToMap(fighter.transform.position);
                float dot = 9f;
                Gui.RoundRect(new Rect(at.x - dot / 2f, at.y - dot / 2f, dot, dot), p.team == myTeam ? ArenaBlue : ArenaRed, dot / 2f);
            }
            // The local marker is larger and white, and it is drawn after every other dot.
            Vector2 mine = ToMap(player.transform.position);
            Gui.RoundRect(new Rect(mine.x - 6f, mine.y - 6f, 12f, 12f), Color.white, 6f);
            Gui.Text(new Rect(r.x, r.y + 2f, r.width, 20f), ArenaPvp.MapNames[core.map], 13, mapColor, TextAnchor.UpperCenter, 1);
            return true;
        }
    }
}
