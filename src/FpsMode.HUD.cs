/*
 * Draws the match HUD and its overlay screens with immediate-mode GUI calls, in Gui's virtual
 * W-by-H coordinate space rather than raw pixels. The screens are the domination bar, weapon
 * ladder, kill feed, minimap, death card, countdown, toast, scoreboard, arsenal, pause menu and
 * waiting panel. Each method reads shared match state (me, soldiers, game, mapId, killFeed,
 * pickups) and draws nothing persistent, so it must be called again on every GUI event. DrawBoard
 * relies on SortedBy refilling the shared boardTmp list before each team block is read. The pause
 * and arsenal screens write player preferences and persist them through SavePrefs. Slider keeps
 * its drag state in the shared dragSlider field across events.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using Unity.Netcode;
using Unity.Services.Multiplayer;
using Newtonsoft.Json;

namespace SelvaNex
{
    public partial class FpsMode : MonoBehaviour, IHallMode
    {
        // Menu de pausa
        bool paused;

        /// <summary>
        /// Draws a tug-of-war bar centred on cx for domCap. Negative values fill left of the middle
        /// in team 0's colour and positive values fill right in team 1's colour. It also draws an
        /// ownership caption and, when the crystal is on screen, a diamond marker with the distance
        /// to it.
        /// </summary>
        void DrawDomBar(float cx)
        {
            Rect r = new Rect(cx - 160, 84, 320, 14);
            Gui.RoundRect(r, new Color(0, 0, 0, 0.5f), 7);
            float mid = r.x + r.width * 0.5f;
            // Fill width is half the bar times |domCap|. For example, with domCap = -0.5 the rect
            // starts at mid - 80 and is 80 wide, so it ends exactly at the middle. A domCap of 0
            // draws no fill.
            if (domCap < 0) Gui.RoundRect(new Rect(mid + r.width * 0.5f * domCap, r.y, -r.width * 0.5f * domCap, r.height), TeamColors[0], 7);
            else if (domCap > 0) Gui.RoundRect(new Rect(mid, r.y, r.width * 0.5f * domCap, r.height), TeamColors[1], 7);
            // The white tick marks the neutral point and overhangs the bar by 3 units above and
            // below.
            Gui.Rect(new Rect(mid - 1, r.y - 3, 2, r.height + 6), Color.white);
            // domOwner below zero means no team holds the crystal; otherwise it is compared with
            // the local player's team.
            string own = domOwner < 0 ? "CRISTAL LIVRE" : domOwner == me.team ? "O CRISTAL É NOSSO" : "O INIMIGO TEM O CRISTAL";
            Gui.Text(new Rect(cx - 200, r.yMax + 2, 400, 20), own, 13, domOwner < 0 ? HudWhite : TeamColors[domOwner], TextAnchor.MiddleCenter);
            if (cam != null) {
                // The marker is projected 3 units above domPos so that it floats over the crystal.
                Vector3 sp = cam.WorldToScreenPoint(domPos + Vector3.up * 3f);
                // A z of 0 or less means the point is behind the camera, where the projected x and
                // y are meaningless.
                if (sp.z > 0) {
                    // Screen space has y growing upward and GUI space has y growing downward, so y
                    // is flipped. Dividing by Gui.Scale converts pixels to the HUD's virtual
                    // units.
                    float sx = sp.x / Gui.Scale, sy = (Screen.height - sp.y) / Gui.Scale;
                    // The marker is skipped entirely when it falls outside the virtual screen; it
                    // is not clamped to the edge.
                    if (sx > 0 && sx < Gui.W && sy > 0 && sy < Gui.H) {
                        float dist = Vector3.Distance(me.pos, domPos);
                        RotRect(new Rect(sx - 8, sy - 8, 16, 16), 45, new Vector2(sx, sy), new Color(DomColor.r, DomColor.g, DomColor.b, 0.85f));
                        Gui.Text(new Rect(sx - 60, sy + 10, 120, 18), Mathf.RoundToInt(dist) + " m", 12, HudWhite, TextAnchor.MiddleCenter);
                    }
                }
            }
        }

        // Escada de armas
        void DrawLadder(float cx)
        {
            // One 74-unit cell per ladder entry, centred on cx. With 10 entries, x0 = cx - 370.
            int n = Ladder.Length;
            float cw = 74f;
            float x0 = cx - n * cw * 0.5f;
            float y = 64f;
            for (int i = 0; i < n; i++) {
                Rect r = new Rect(x0 + i * cw + 2, y, cw - 4, 26);
                // Entries below the player's level are finished and drawn dimmed. The entry at the
                // level gets the weapon's glow fill and frame.
                bool cur = i == me.level, done = i < me.level;
                Gui.RoundRect(r, cur ? new Color(W(Ladder[i]).glow.r * 0.5f, W(Ladder[i]).glow.g * 0.5f, W(Ladder[i]).glow.b * 0.5f, 0.9f) : new Color(0.04f, 0.05f, 0.09f, done ? 0.4f : 0.65f), 6);
                if (cur) Gui.RoundFrame(r, W(Ladder[i]).glow, 2, 6);
                Gui.Text(r, W(Ladder[i]).shortName, 12, done ? HudDim : HudWhite, TextAnchor.MiddleCenter);
            }
            var leader = BySeat(LeaderSeat());
            // The clamp keeps the index valid even when level is at or past the ladder length.
            // When that weapon id is 6, the hint switches from the kill progress text to the
            // single-kill message.
            string wn = Ladder[Mathf.Clamp(me.level, 0, n - 1)] == 6 ? "Um abate com a adaga vence!"
                       : "Abates nesta arma: " + me.levelKills + "/" + killsPerLevel;
            Gui.Text(new Rect(cx - 250, y + 30, 500, 20), wn, 13, HudDim, TextAnchor.MiddleCenter);
            // The leader line is shown only when someone other than the local player leads; their
            // weapon name uses the same clamped lookup.
            if (leader != null && leader != me)
                Gui.Text(new Rect(cx + 80, 22, 260, 32), "Líder: " + leader.name + " (" + W(Ladder[Mathf.Clamp(leader.level, 0, n - 1)]).shortName + ")", 15, HudWhite, TextAnchor.MiddleLeft);
        }

        // Linhas do feed de abates: nome [arma]  ✶  nome
        void DrawFeed()
        {
            float y = 20, now = Time.unscaledTime;
            // Walks the list from the end, so the newest entry lands at the top and older ones
            // stack 30 units lower each.
            for (int i = killFeed.Count - 1; i >= 0; i--) {
                var fl = killFeed[i];
                float age = now - fl.t;
                // Entries older than 6 seconds are only skipped here, not removed.
                if (age > 6) continue;
                // Opacity is full for 5 seconds, then fades linearly across the sixth. At age 5.5
                // the alpha is 0.5.
                float a = age > 5 ? 6 - age : 1f;
                float wb = Gui.TextWidth(fl.b, 15), ww = Gui.TextWidth("[" + fl.w + "]", 13);
                float wa = string.IsNullOrEmpty(fl.a) ? 0 : Gui.TextWidth(fl.a, 15);
                // The pill width is measured from the text: killer, bracketed weapon and victim
                // widths, plus 22 for the headshot diamond and 34 of padding. The pill is then
                // right-aligned 24 units from the screen edge.
                float total = wa + ww + wb + (fl.head ? 22 : 0) + 34;
                Rect r = new Rect(Gui.W - 24 - total, y, total, 26);
                // Kills involving the local player (fl.mine) get a warm tint; all others use the
                // neutral dark fill.
                Gui.RoundRect(r, new Color(fl.mine ? 0.25f : 0.04f, fl.mine ? 0.18f : 0.05f, fl.mine ? 0.06f : 0.09f, 0.6f * a), 8);
                float x = r.x + 10;
                // An empty killer name leaves wa at 0, so the killer column and its spacing
                // collapse.
                if (wa > 0) { Gui.Text(new Rect(x, y + 3, wa + 4, 20), fl.a, 15, new Color(fl.ca.r, fl.ca.g, fl.ca.b, a)); x += wa + 8; }
                if (!string.IsNullOrEmpty(fl.w)) { Gui.Text(new Rect(x, y + 5, ww + 4, 18), "[" + fl.w + "]", 13, new Color(1, 1, 1, 0.7f * a)); x += ww + 6; }
                if (fl.head) { RotRect(new Rect(x + 3, y + 8, 10, 10), 45, new Vector2(x + 8, y + 13), new Color(Gui.Accent.r, Gui.Accent.g, Gui.Accent.b, a)); x += 22; }
                Gui.Text(new Rect(x, y + 3, wb + 4, 20), fl.b, 15, new Color(fl.cb.r, fl.cb.g, fl.cb.b, a));
                y += 30;
            }
        }

        // Radar panorâmico
        void DrawMinimap()
        {
            if (miniTex == null) return;
            Rect r = new Rect(24, 20, 180, 180);
            Gui.RoundRect(new Rect(r.x - 4, r.y - 4, r.width + 8, r.height + 8), new Color(0.03f, 0.04f, 0.07f, 0.7f), 12);
            // The negative height flips the minimap texture vertically to match GUI's downward y
            // axis.
            GUI.DrawTexture(new Rect(r.x, r.yMax, r.width, -r.height), miniTex);
            // eu, aliados e inimigos que atiraram nos últimos 2 s
            foreach (var s2 in soldiers) {
                if (!s2.alive || s2.go == null) continue;
                bool ally = !Enemy(me, s2) && s2 != me;
                // Enemies appear only within 2 seconds of their last shot. The player and allies
                // are always shown.
                bool seen = s2 == me || ally || Time.unscaledTime - s2.lastShotT < 2f;
                if (!seen) continue;
                Vector2 uv = MiniUV(s2.pos);
                // MiniUV gives 0..1 map coordinates; v is measured up from the bottom of the
                // radar, hence r.yMax minus.
                Vector2 p = new Vector2(r.x + uv.x * r.width, r.yMax - uv.y * r.height);
                // The local player gets a thin bar rotated by yaw as a heading pointer, drawn
                // under a dot in the accent colour.
                if (s2 == me) { RotRect(new Rect(p.x - 2, p.y - 9, 4, 9), s2.yaw, p, Color.white); Gui.RoundRect(new Rect(p.x - 4, p.y - 4, 8, 8), Gui.Accent, 4); }
                else Gui.RoundRect(new Rect(p.x - 3.5f, p.y - 3.5f, 7, 7), ally ? s2.color : HudRed, 3.5f);
            }
            // cristal (dominação)
            if (game == 3) {
                Vector2 uv = MiniUV(domPos);
                Vector2 p = new Vector2(r.x + uv.x * r.width, r.yMax - uv.y * r.height);
                RotRect(new Rect(p.x - 5, p.y - 5, 10, 10), 45, p, DomColor);
            }
            // armas
            foreach (var pk in pickups) {
                if (!pk.up) continue;
                Vector2 uv = MiniUV(pk.p);
                Vector2 p = new Vector2(r.x + uv.x * r.width, r.yMax - uv.y * r.height);
                // Pickups of kind 4 are drawn as larger diamonds and hidden in game mode 2. Every
                // other kind is a 3-unit square.
                if (pk.kind == 4) { if (game != 2) RotRect(new Rect(p.x - 3, p.y - 3, 6, 6), 45, p, PickColor(pk)); }
                else Gui.Rect(new Rect(p.x - 1.5f, p.y - 1.5f, 3, 3), PickColor(pk));
            }
            Gui.Text(new Rect(r.x, r.yMax + 4, r.width, 18), MapNames[mapId], 12, HudDim, TextAnchor.UpperCenter);
        }

        /// <summary>
        /// Shows who killed the player, with what, the killer's remaining health, and the respawn
        /// countdown.
        /// </summary>
        void DrawDeath()
        {
            var killer = BySeat(me.killer);
            float y = Gui.H * 0.62f;
            Rect r = new Rect(Gui.W * 0.5f - 260, y, 520, 110);
            Gui.RoundRect(r, new Color(0.05f, 0.03f, 0.06f, 0.7f), 16);
            // A missing killer, or the player themselves, falls back to the self-inflicted caption
            // in white.
            string who = killer != null && killer != me ? killer.name : "o próprio descuido";
            Gui.Text(new Rect(r.x, r.y + 12, r.width, 24), "ABATIDO POR", 14, HudDim, TextAnchor.MiddleCenter);
            Gui.Text(new Rect(r.x, r.y + 34, r.width, 34), who, 28, killer != null && killer != me ? killer.color : HudWhite, TextAnchor.MiddleCenter, 2);
            int kw = me.killerWeapon;
            // Non-negative ids inside WeaponCount name a weapon, and -1 to -3 map to grenade names
            // via -1 - kw. For example, -2 gives index 1. Any other value leaves the line empty.
            string wn = kw >= 0 && kw < WeaponCount ? W(kw).name : (kw <= -1 && kw >= -3 ? GrenadeNames[-1 - kw] : "");
            // Killer health is appended only while the killer is alive, with a separator only when
            // a weapon name already exists.
            if (killer != null && killer != me && killer.alive)
                wn = wn + (wn.Length > 0 ? "  •  " : "") + "Vida " + Mathf.CeilToInt(killer.hp);
            Gui.Text(new Rect(r.x, r.y + 68, r.width, 20), wn, 14, HudWhite, TextAnchor.MiddleCenter);
            // Mode 2 respawns after a fixed 2 seconds; other modes use RespawnDelay. The remainder
            // is floored at 0.
            float left = Mathf.Max(0f, (game == 2 ? 2f : RespawnDelay) - me.deadT);
            // Under 0.05 s the number would read 0.0, so a plain message is shown instead.
            Gui.Text(new Rect(r.x, r.y + 88, r.width, 18), left > 0.05f ? "Voltando em " + left.ToString("0.0") + " s" : "Voltando...", 13, HudDim, TextAnchor.MiddleCenter);
        }

        /// <summary>
        /// Before the match starts matchT is negative, and its magnitude is the time left. The
        /// screen shows a big countdown plus the control reference for the active input device.
        /// </summary>
        void DrawCountdown()
        {
            // For example, matchT = -2.3 gives c = 3 and frac = 0.3, so the digit is drawn at size
            // 92.
            int c = Mathf.CeilToInt(-matchT);
            float frac = -matchT - Mathf.Floor(-matchT);
            string s = c >= 4 ? "PREPARAR" : c.ToString();
            // Within each second frac falls from near 1 to 0, so the digit shrinks from about 120
            // to 80. Four or more seconds out shows the fixed-size prepare label instead.
            int size = c >= 4 ? 54 : Mathf.RoundToInt(80f + 40f * frac);
            Gui.Text(new Rect(0, Gui.H * 0.3f - 60, Gui.W, 120), s, size, Gui.Accent, TextAnchor.MiddleCenter, 4);
            Rect r = new Rect(Gui.W * 0.5f - 370, Gui.H * 0.58f, 740, 170);
            Gui.RoundRect(r, new Color(0.04f, 0.05f, 0.09f, 0.65f), 14);
            // The gamepad text is chosen whenever InputUtil.PadActive is true; otherwise keyboard
            // and mouse bindings are listed.
            string ctrl = InputUtil.PadActive
                ? "R2 atira  •  L2 mira  •  X pula  •  Círculo agacha/desliza  •  L3 corre\nCírculo + analógico de lado: rola  •  Pule deslizando: impulso\nQuadrado recarrega  •  Triângulo próxima arma  •  R3 golpe  •  R1 granada  •  L1 troca granada\nPasse nos pedestais para pegar armas  •  Create placar  •  Options pausa"
                : "Mouse mira  •  Esquerdo atira  •  Direito mira (ADS)  •  Shift corre  •  Ctrl agacha (correndo: desliza)\nQ/E inclina (espiar)  •  A/D duas vezes ou X: rola de lado  •  Pule deslizando: impulso\nR recarrega  •  1-9 armas  •  Z anterior  •  F golpe  •  G granada  •  T troca granada\nPasse nos pedestais para pegar armas  •  Tab placar  •  B arsenal  •  Esc pausa";
            // The team suffix and team colour are used only in team games once the player has a
            // team index.
            Gui.Text(new Rect(r.x, r.y + 8, r.width, 24), GameNames[game].ToUpperInvariant() + (Teams && me.team >= 0 ? "  •  " + TeamNames[me.team].ToUpperInvariant() : ""), 16, Teams && me.team >= 0 ? TeamColors[me.team] : Gui.Accent, TextAnchor.MiddleCenter);
            Gui.Text(new Rect(r.x, r.y + 36, r.width, 128), ctrl, 14, HudWhite, TextAnchor.MiddleCenter);
        }

        void DrawToast()
        {
            // Nothing is drawn when there is no toast text or when its end time has passed.
            if (string.IsNullOrEmpty(toast) || Time.unscaledTime > toastUntil) return;
            float age = Time.unscaledTime - toastStart;
            // Alpha stays at 1 until the last third of a second, then drops to 0 at toastUntil.
            float a = Mathf.Clamp01((toastUntil - Time.unscaledTime) * 3f);
            // The text starts 25% larger and settles to normal size within 1/6 s of toastStart, so
            // size 26 starts as 32 after rounding.
            float pop = 1f + 0.25f * Mathf.Max(0f, 1f - age * 6f);
            Color c = new Color(toastC.r, toastC.g, toastC.b, a);
            Gui.Text(new Rect(0, Gui.H * 0.36f, Gui.W, 50), toast, Mathf.RoundToInt(26f * pop), c, TextAnchor.MiddleCenter, 3);
        }

        /// <summary>
        /// Refills the shared boardTmp list rather than returning one, so callers must read
        /// boardTmp right after calling. A negative team includes every soldier.
        /// </summary>
        void SortedBy(int team)
        {
            boardTmp.Clear();
            foreach (var s2 in soldiers) if (team < 0 || s2.team == team) boardTmp.Add(s2);
            // In mode 2 the key is level * 100 + levelKills, sorted descending. Level 3 with 2
            // kills (302) outranks level 2 with 9 kills (209). Other modes sort by score, with
            // kills as the tie-breaker.
            if (game == 2) boardTmp.Sort((a, b) => (b.level * 100 + b.levelKills).CompareTo(a.level * 100 + a.levelKills));
            else boardTmp.Sort((a, b) => b.score != a.score ? b.score.CompareTo(a.score) : b.kills.CompareTo(a.kills));
        }

        /// <summary>
        /// Draws the scoreboard, one block per team in team games or a single block otherwise.
        /// final switches the title and shifts the panel 60 units lower.
        /// </summary>
        void DrawBoard(bool final)
        {
            float w = 760;
            int rows = (Teams ? 2 : 1);
            // Height reserves a 30-unit row per soldier plus two rows per block for the team
            // header and column labels.
            int n = soldiers.Count + rows * 2;
            float h = 90 + n * 30f;
            Rect r = new Rect(Gui.W * 0.5f - w * 0.5f, final ? Gui.H * 0.5f - h * 0.5f + 60 : Gui.H * 0.5f - h * 0.5f, w, h);
            Gui.GlassPanel(r, 18);
            Gui.Text(new Rect(r.x, r.y + 12, w, 30), final ? "RESULTADO" : GameNames[game].ToUpperInvariant() + "  •  " + MapNames[mapId], 20, Gui.Accent, TextAnchor.MiddleCenter, 2);
            float y = r.y + 50;
            // The last column shows ladder position in mode 2 and points in the other modes.
            string col5 = game == 2 ? "ARMA" : "PONTOS";
            for (int t = 0; t < rows; t++) {
                int team = Teams ? t : -1;
                if (Teams) {
                    Gui.RoundRect(new Rect(r.x + 16, y, w - 32, 26), new Color(TeamColors[t].r * 0.35f, TeamColors[t].g * 0.35f, TeamColors[t].b * 0.35f, 0.8f), 6);
                    Gui.Text(new Rect(r.x + 28, y + 2, 400, 22), TeamNames[t].ToUpperInvariant() + "   " + teamScore[t], 15, TeamColors[t], TextAnchor.MiddleLeft);
                    y += 30;
                }
                Gui.Text(new Rect(r.x + 330, y, 80, 20), "ABATES", 12, HudDim, TextAnchor.MiddleCenter);
                Gui.Text(new Rect(r.x + 410, y, 80, 20), "MORTES", 12, HudDim, TextAnchor.MiddleCenter);
                Gui.Text(new Rect(r.x + 490, y, 90, 20), "ASSIST.", 12, HudDim, TextAnchor.MiddleCenter);
                Gui.Text(new Rect(r.x + 580, y, 150, 20), col5, 12, HudDim, TextAnchor.MiddleCenter);
                y += 24;
                // Re-sorts for this block's team before drawing its rows.
                SortedBy(team);
                for (int i = 0; i < boardTmp.Count; i++) {
                    var s2 = boardTmp[i];
                    Rect rr = new Rect(r.x + 16, y, w - 32, 28);
                    // The local player's row is always highlighted. Other rows alternate a faint
                    // stripe on even indexes.
                    if (s2 == me) Gui.RoundRect(rr, new Color(1f, 0.85f, 0.4f, 0.16f), 6);
                    else if ((i & 1) == 0) Gui.RoundRect(rr, new Color(1, 1, 1, 0.04f), 6);
                    Gui.RoundRect(new Rect(rr.x + 8, rr.y + 9, 10, 10), s2.color, 5);
                    Gui.Text(new Rect(rr.x + 28, rr.y + 3, 290, 22), s2.name + (s2.bot ? "  (robô)" : "") + (s2.alive ? "" : "  (caído)"), 15, s2 == me ? Gui.Accent : HudWhite, TextAnchor.MiddleLeft);
                    Gui.Text(new Rect(r.x + 330, rr.y + 3, 80, 22), s2.kills.ToString(), 15, HudWhite, TextAnchor.MiddleCenter);
                    Gui.Text(new Rect(r.x + 410, rr.y + 3, 80, 22), s2.deaths.ToString(), 15, HudWhite, TextAnchor.MiddleCenter);
                    Gui.Text(new Rect(r.x + 490, rr.y + 3, 90, 22), s2.assists.ToString(), 15, HudWhite, TextAnchor.MiddleCenter);
                    // Ladder level is shown 1-based next to the clamped weapon's short name.
                    string v = game == 2 ? (s2.level + 1) + ". " + W(Ladder[Mathf.Clamp(s2.level, 0, Ladder.Length - 1)]).shortName : s2.score.ToString();
                    Gui.Text(new Rect(r.x + 580, rr.y + 3, 150, 22), v, 15, HudWhite, TextAnchor.MiddleCenter);
                    y += 30;
                }
                y += 8;
            }
        }

        /// <summary>
        /// Lets the player pick a preferred primary weapon and grenade. In mode 2 it shows only an
        /// explanation and a close button, because weapons there come from the ladder.
        /// </summary>
        void DrawArsenal()
        {
            Rect r = new Rect(Gui.W * 0.5f - 460, Gui.H * 0.5f - 300, 920, 600);
            Gui.GlassPanel(r, 22);
            Gui.Text(new Rect(r.x, r.y + 16, r.width, 34), "ARSENAL", 26, Gui.Accent, TextAnchor.MiddleCenter, 2);
            int[] plist = Primaries;
            if (game == 2) {
                Gui.Text(new Rect(r.x, r.y + 120, r.width, 60), "Na Corrida Armada as armas vêm pela escada:\ncada abate troca a sua arma pela próxima.", 18, HudWhite, TextAnchor.MiddleCenter);
                if (Gui.Button(new Rect(r.x + r.width * 0.5f - 120, r.yMax - 80, 240, 52), "Fechar", Gui.Accent, 20)) arsenalOpen = false;
                return;
            }
            Gui.Text(new Rect(r.x, r.y + 52, r.width, 22), "Arma principal (a pistola e a adaga vão junto)  •  vale no próximo renascimento  •  outras armas: nos pedestais do mapa", 14, HudDim, TextAnchor.MiddleCenter);
            float cw = 168, gap = 10, cy = r.y + 86, ch = 280;
            // Centres the row of cards: each takes 178 units and the trailing gap is given back.
            // With 5 primaries, (920 - 890 + 10) / 2 = 20.
            float x0 = r.x + (r.width - plist.Length * (cw + gap) + gap) * 0.5f;
            for (int i = 0; i < plist.Length; i++) {
                int id = plist[i];
                var d = W(id);
                Rect cr = new Rect(x0 + i * (cw + gap), cy, cw, ch);
                bool sel = prefPrimary == id;
                Gui.Slot(cr, sel, d.glow, 14);
                Gui.Text(new Rect(cr.x + 8, cr.y + 12, cw - 16, 22), d.name, 15, sel ? d.glow : HudWhite, TextAnchor.UpperCenter);
                Gui.ParaFit(new Rect(cr.x + 12, cr.y + 40, cw - 24, 70), WeaponBlurb(id), 12, HudDim, TextAnchor.UpperCenter);
                // Damage is normalised as dmg times pellets (at least 1) times 0.007, plus 0.3 for
                // snipers, then clamped. Multi-pellet weapons can easily reach 1.
                StatBar(cr, 0, "Dano", Mathf.Clamp01(d.dmg * Mathf.Max(1, d.pellets) * 0.7f / 100f + (d.kind == WKind.Sniper ? 0.3f : 0)), d.glow);
                // Fire rate maps a 0.08 s interval to 1.0 and a 0.1 s interval to 0.82. The
                // interval is floored at 0.05 s to keep the division bounded.
                StatBar(cr, 1, "Cadência", Mathf.Clamp01(0.08f / Mathf.Max(0.05f, d.interval) * 0.9f + 0.1f), d.glow);
                StatBar(cr, 2, "Alcance", Mathf.Clamp01(d.rangeEnd / 120f), d.glow);
                // moveMul of 0.85 reads as empty and 1.10 as full.
                StatBar(cr, 3, "Mobilidade", Mathf.Clamp01((d.moveMul - 0.85f) / 0.25f), d.glow);
                // An invisible button covering the whole card makes any click on it select the
                // weapon; it is drawn after the content so it sits on top.
                if (GUI.Button(cr, GUIContent.none, GUIStyle.none)) { prefPrimary = id; Sfx.Play(Snd.WeaponSwap, 0.5f, 1.1f); }
            }
            // granada equipada
            Gui.Text(new Rect(r.x, r.y + 384, r.width, 22), "Granada", 15, HudDim, TextAnchor.MiddleCenter);
            // Exactly three grenade slots; the index is what prefGren stores and what indexes
            // GrenadeNames and GrenadeColors.
            for (int i = 0; i < 3; i++) {
                Rect cr = new Rect(r.x + r.width * 0.5f - 300 + i * 205, r.y + 412, 190, 64);
                bool sel = prefGren == i;
                Gui.Slot(cr, sel, GrenadeColors[i], 12);
                RotRect(new Rect(cr.x + 18, cr.y + 22, 20, 20), 45, new Vector2(cr.x + 28, cr.y + 32), GrenadeColors[i]);
                Gui.Text(new Rect(cr.x + 48, cr.y + 8, 140, 22), GrenadeNames[i], 14, sel ? GrenadeColors[i] : HudWhite);
                Gui.Text(new Rect(cr.x + 48, cr.y + 32, 140, 20), i == 0 ? "Explode e deixa chamas" : i == 1 ? "Dano e lentidão" : "Vórtice que puxa", 12, HudDim);
                if (GUI.Button(cr, GUIContent.none, GUIStyle.none)) { prefGren = i; Sfx.Play(Snd.Click, 0.5f, 1.2f); }
            }
            // Confirming saves preferences. If the player is alive and still spawn-protected, the
            // new primary is applied immediately through GiveLoadout; otherwise it waits for the
            // next spawn.
            if (Gui.Button(new Rect(r.x + r.width * 0.5f - 130, r.yMax - 84, 260, 56), "Pronto", Gui.Accent, 22)) {
                arsenalOpen = false; SavePrefs();
                if (me != null && me.alive && me.spawnProtect > 0) { me.primary = prefPrimary; GiveLoadout(me); }
            }
        }

        /// <summary>
        /// Bars stack 36 units apart starting 128 below the card top, so index 3 sits at 236.
        /// </summary>
        static void StatBar(Rect cr, int i, string label, float v, Color c)
        {
            float y = cr.y + 128 + i * 36;
            Gui.Text(new Rect(cr.x + 12, y, cr.width - 24, 18), label, 12, HudDim);
            Gui.Bar(new Rect(cr.x + 12, y + 18, cr.width - 24, 7), v, c);
        }

        /// <summary>
        /// Immediate-mode slider: id must be unique per slider, because dragSlider records which
        /// one is being dragged. The value is returned rather than stored.
        /// </summary>
        float Slider(int id, Rect r, float v, float min, float max)
        {
            Event e = Event.current;
            Gui.RoundRect(new Rect(r.x, r.y + r.height * 0.5f - 3, r.width, 6), new Color(0, 0, 0, 0.45f), 3);
            float t = Mathf.InverseLerp(min, max, v);
            Gui.RoundRect(new Rect(r.x, r.y + r.height * 0.5f - 3, r.width * t, 6), Gui.Accent, 3);
            Gui.RoundRect(new Rect(r.x + r.width * t - 9, r.y + r.height * 0.5f - 9, 18, 18), Color.white, 9);
            // Pressing inside the rect claims the drag and consumes the event. Because of that,
            // the event no longer reads as MouseDown below, and the value first moves on the
            // following drag or repaint.
            if (e.type == EventType.MouseDown && r.Contains(e.mousePosition)) { dragSlider = id; e.Use(); }
            // Releasing anywhere ends this slider's drag and persists the setting.
            if (e.type == EventType.MouseUp && dragSlider == id) { dragSlider = -1; SavePrefs(); }
            if (dragSlider == id && (e.type == EventType.MouseDrag || e.type == EventType.MouseDown || e.type == EventType.Repaint))
                v = Mathf.Lerp(min, max, Mathf.Clamp01((e.mousePosition.x - r.x) / r.width));
            return v;
        }

        void DrawPause()
        {
            Gui.Rect(new Rect(0, 0, Gui.W, Gui.H), new Color(0, 0, 0, 0.45f));
            Rect r = new Rect(Gui.W * 0.5f - 300, Gui.H * 0.5f - 320, 600, 640);
            Gui.GlassPanel(r, 22);
            // Online sessions keep running, so the title says the match continues instead of
            // claiming a pause.
            Gui.Text(new Rect(r.x, r.y + 18, r.width, 36), NetOn ? "MENU (a partida continua)" : "PAUSA", 26, Gui.Accent, TextAnchor.MiddleCenter, 2);
            float y = r.y + 80;
            Gui.Text(new Rect(r.x + 40, y, 300, 22), "Sensibilidade da mira", 16, HudWhite);
            Gui.Text(new Rect(r.xMax - 140, y, 100, 22), sens.ToString("0.00"), 16, Gui.Accent, TextAnchor.UpperRight);
            sens = Slider(0, new Rect(r.x + 40, y + 26, r.width - 80, 26), sens, 0.2f, 3f);
            y += 70;
            Gui.Text(new Rect(r.x + 40, y, 300, 22), "Campo de visão", 16, HudWhite);
            Gui.Text(new Rect(r.xMax - 140, y, 100, 22), Mathf.RoundToInt(fovPref) + "°", 16, Gui.Accent, TextAnchor.UpperRight);
            fovPref = Slider(1, new Rect(r.x + 40, y + 26, r.width - 80, 26), fovPref, 65f, 100f);
            y += 70;
            if (Gui.Button(new Rect(r.x + 40, y, r.width - 80, 48), "Inverter eixo vertical: " + (invertY ? "SIM" : "NÃO"), new Color(0.30f, 0.32f, 0.40f), 18)) { invertY = !invertY; SavePrefs(); }
            y += 60;
            if (Gui.Button(new Rect(r.x + 40, y, r.width - 80, 48), "Números de dano: " + (dmgNumbers ? "SIM" : "NÃO"), new Color(0.30f, 0.32f, 0.40f), 18)) { dmgNumbers = !dmgNumbers; SavePrefs(); }
            y += 60;
            // Opening the arsenal closes the pause menu so that only one overlay is active.
            if (Gui.Button(new Rect(r.x + 40, y, r.width - 80, 48), "Arsenal", new Color(0.30f, 0.32f, 0.40f), 18)) { paused = false; arsenalOpen = true; }
            y += 60;
            if (Gui.Button(new Rect(r.x + 40, y, r.width - 80, 52), "Continuar", Gui.Accent, 20)) { paused = false; SavePrefs(); }
            y += 64;
            // The exit label depends on hall mode, whether networking is on, and whether this side
            // is the host; every case then calls LeaveMatch.
            string exitTxt = !hallMode ? "Sair" : (!NetOn ? "Voltar ao salão" : (NetHost ? "Encerrar e voltar à sala" : "Sair da partida"));
            if (Gui.Button(new Rect(r.x + 40, y, r.width - 80, 48), exitTxt, new Color(0.85f, 0.25f, 0.25f), 18)) { paused = false; SavePrefs(); LeaveMatch(); }
        }

        void DrawWaiting()
        {
            Rect r = new Rect(Gui.W * 0.5f - 280, Gui.H * 0.5f - 70, 560, 140);
            Gui.GlassPanel(r, 20);
            Gui.Text(new Rect(r.x, r.y + 22, r.width, 36), DisplayName.ToUpperInvariant(), 26, Gui.Accent, TextAnchor.UpperCenter);
            // Cycles 0 to 3 trailing dots, advancing twice per second.
            int dots = Mathf.FloorToInt(Time.unscaledTime * 2) % 4;
            Gui.Text(new Rect(r.x, r.y + 76, r.width, 26), (string.IsNullOrEmpty(netStatus) ? "Preparando..." : netStatus) + new string('.', dots), 16, HudWhite, TextAnchor.UpperCenter);
        }
    }
}
