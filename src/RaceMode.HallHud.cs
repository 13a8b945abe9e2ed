/*
 * Runs the race minigame when it is started from the hall, and draws its IMGUI menu and race HUD.
 * Settings arrive as "key=value;" strings that Opt and OptInt read, and HallLineup turns the hall
 * roster into grid seats, with bots filling any gaps. Offline, BeginOffline copies the roster and
 * calls HallStartOffline, which builds the track and starts the race 4 seconds out; a time trial
 * also loads the ghost. Online, BeginOnline resets network state, builds mates from the roster and
 * enters Joining. HallHostMaybeStart then waits for every hello, or the deadline, before it sends
 * the start. OnGUI picks what to draw from st.
 */
namespace SelvaNex
{
    using System;
    using System.Collections.Generic;
    using Unity.Netcode;
    using Unity.Services.Multiplayer;
    using UnityEngine;

    public partial class RaceMode : MonoBehaviour, IHallMode
    {
        /// <summary>
        /// Moves the ghost along the recorded frames by interpolating between the two frames around
        /// t. ghostIdx only moves forward, so t must not go backwards unless ClearGhost has reset
        /// it. Example: with frames at t = 0, 0.5 and 1.0, a call with t = 0.75 moves ghostIdx to 1
        /// and gives k = 0.5, halfway between frames 1 and 2.
        /// </summary>
        private void PlayGhost(float t)
        {
            if (ghost == null || ghost.go == null || ghostPlay == null) return;
            if (t < 0f) t = 0f;
            while (ghostIdx < ghostPlay.Length - 2 && ghostPlay[ghostIdx + 1].t < t) ghostIdx++;
            GFrame fa = ghostPlay[ghostIdx];
            GFrame fb = ghostPlay[Mathf.Min(ghostIdx + 1, ghostPlay.Length - 1)];
            float k = fb.t > fa.t ? Mathf.Clamp01((t - fa.t) / (fb.t - fa.t)) : 1f;
            Vector3 pos = Vector3.Lerp(fa.p, fb.p, k);
            Vector3 prev = ghost.go.transform.position;
            ghost.go.transform.position = pos;
            ghost.yaw = Mathf.LerpAngle(fa.yaw, fb.yaw, k);
            // The animation is discrete, so it switches from fa to fb at the halfway point instead
            // of blending.
            ghost.anim = k < 0.5f ? fa.anim : fb.anim;
            // A small floor on dt keeps the speed division finite on a zero-length frame.
            float dt = Mathf.Max(0.0001f, Time.unscaledDeltaTime);
            // Animation speed is the Flat displacement since last frame divided by dt, eased 30%
            // toward that value each call to smooth out jitter.
            ghost.animSpeed = Mathf.Lerp(ghost.animSpeed, Flat(pos - prev).magnitude / dt, 0.3f);
            ghost.flags = 0;
            Animate(ghost, Time.unscaledDeltaTime, t);
        }
        /// <summary>
        /// Resetting ghostIdx to 0 matters because PlayGhost never searches backwards.
        /// </summary>
        private void ClearGhost()
        {
            if (ghost != null) ghost.Destroy();
            ghost = null;
            ghostPlay = null;
            ghostIdx = 0;
        }

        public static IHallMode Hall => I;
        public HallModeId Id => HallModeId.Corrida;
        public Action<bool> MatchOver { get; set; }
        /// <summary>
        /// Reads a "key=value;key=value" string and returns the first part whose trimmed key
        /// matches, ignoring case. Parts with no '=' or with '=' first are skipped, and null or
        /// empty settings give def. Example: Opt("mode=trial; track=2", "TRACK", "") returns "2".
        /// </summary>
        private static string Opt(string settings, string key, string def)
        {
            if (string.IsNullOrEmpty(settings)) return def;
            foreach (string part in settings.Split(';'))
            {
                int eq = part.IndexOf('=');
                if (eq > 0 && string.Equals(part.Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase))
                    return part.Substring(eq + 1).Trim();
            }
            return def;
        }
        private static int OptInt(string settings, string key, int def)
        {
            // A missing key yields "" and a non-numeric value fails the parse, so both fall back
            // to def.
            return int.TryParse(Opt(settings, key, ""), out int v) ? v : def;
        }
        /// <summary>Arena que foi votada (0 = Parque, 1 = Praca, 2 = Cruzamento); fora do 0..2 = aleatoria.</summary>
        private int HallTrack(string settings)
        {
            // -1 as the default sends a missing key to the random branch. "track=5" or "track=-3"
            // also picks at random.
            int v = OptInt(settings, "track", -1);
            return v >= 0 && v < 3 ? v : hallRng.Next(3);
        }
        private void ApplyHallSettings(string settings)
        {
            // Null becomes "" so that every later Opt call on hallSettings simply returns its
            // default.
            hallSettings = settings ?? "";
            // Items are on unless the value is exactly "off", ignoring case; any other value keeps
            // them on.
            itemsOn = !string.Equals(Opt(hallSettings, "items", "on"), "off", StringComparison.OrdinalIgnoreCase);
            // Level defaults to 1 and is clamped to 0..2, so "level=7" gives 2.
            botLevel = Mathf.Clamp(OptInt(hallSettings, "level", 1), 0, 2);
        }
        /// <summary>Elenco da corrida a partir do salao: cada humano fica no seu seat do grid e bots completam o resto;
        /// na contra-o-relogio entram so os humanos.</summary>
        private List<SeatInfo> HallLineup(IReadOnlyList<HallPlayer> roster, bool online, bool trial)
        {
            // Seats run 0..7, and taken is shared by the roster pass and the bot fill so the two
            // never place two runners on one seat.
            List<SeatInfo> lineup = new List<SeatInfo>();
            HashSet<int> taken = new HashSet<int>();
            int botN = 0;
            if (roster != null)
                foreach (HallPlayer h in roster)
                {
                    if (h == null) continue;
                    // A time trial keeps only humans.
                    if (trial && h.bot) continue;
                    // An out-of-range seat is clamped, then a collision probes forward with
                    // wrap-around. Example: two players asking for seat 3 get 3 and 4; seat 7 when
                    // 7 is taken gets 0. guard stops after 8 steps, so on a full grid the seat is
                    // reused.
                    int seat = Mathf.Clamp(h.seat, 0, 7);
                    int guard = 0;
                    while (taken.Contains(seat) && guard < 8) { seat = (seat + 1) % 8; guard++; } 
                    taken.Add(seat);
                    // The look is chosen in this order: the player's own, a random one for a bot,
                    // the local profile's for a human, otherwise null.
                    CharacterLook look = h.look != null ? h.look : h.bot ? CharacterLook.RandomAny(hallRng) : Profile.Current != null ? Profile.Current.look : null;
                    // Object initializers run in order, so name reads botN before skill increments
                    // it, and a bot's name and skill share an index. Online humans keep their
                    // clientId as owner. Bots are owned by myNetId online, and every runner
                    // offline is owned by 0.
                    lineup.Add(new SeatInfo
                    {
                        seat = seat,
                        name = string.IsNullOrEmpty(h.name) ? h.bot ? BotName(botN) : "Corredor" : RoomService.Clean(h.name, 20),
                        owner = h.bot || !online ? (online ? myNetId : 0UL) : h.clientId,
                        bot = h.bot,
                        skill = h.bot ? BotSkill(botLevel, botN++) : 0f,
                        look = look,
                        ch = 0,
                    });
                    // The lineup never exceeds the 8 grid seats.
                    if (lineup.Count >= 8) break;
                }
            if (!trial) // bots so completam ate o total pedido, quando ha espaco
            {
                // want counts every runner, humans included: 1 plus the "bots" option, clamped to
                // 1..8. Example: bots=3 with 2 humans gives want 4, so 2 bots are added. A roster
                // already at or above want adds none.
                int want = Mathf.Clamp(1 + OptInt(hallSettings, "bots", 0), 1, 8);
                // Bots take the lowest free seats in ascending order.
                for (int s = 0; lineup.Count < want && s < 8; s++)
                {
                    if (taken.Contains(s)) continue;
                    taken.Add(s);
                    lineup.Add(new SeatInfo
                    {
                        seat = s,
                        name = BotName(botN),
                        owner = online ? myNetId : 0UL,
                        bot = true,
                        skill = BotSkill(botLevel, botN++),
                        look = CharacterLook.RandomAny(hallRng),
                    });
                }
            }
            return lineup;
        }

        /// <summary>Corrida local pelo salao (lobby virtual do minigame): humanos entram em seats proprios no grid
        /// e bots completam o resto. Contra o relogio pode ser so 1 humano.</summary>
        public void BeginOffline(string settings, IReadOnlyList<HallPlayer> roster)
        {
            // Enter runs only when the mode is not already running, and any live network session
            // is shut down before a local race starts.
            if (!running) Enter(Camera.main);
            if (NetOn) NetShutdown(false);
            hallMode = true;
            ApplyHallSettings(settings);
            hallRoster.Clear();
            // The roster is copied into hallRoster so that HallStartOffline can rebuild a lineup
            // later without the caller's list.
            if (roster != null) hallRoster.AddRange(roster);
            HallStartOffline();
        }
        /// <summary>
        /// forceTrack of -1 or below means the track comes from the settings, or at random.
        /// </summary>
        private void HallStartOffline(int forceTrack = -1)
        {
            bool trial = string.Equals(Opt(hallSettings, "mode", "race"), "trial", StringComparison.OrdinalIgnoreCase);
            timeTrial = trial;
            int track = forceTrack >= 0 ? forceTrack : HallTrack(hallSettings);
            List<SeatInfo> lineup = HallLineup(hallRoster, false, trial);
            // When the lineup is empty, for example in a trial whose roster holds only bots, a
            // single local runner with the saved name is created so the race can still start.
            if (lineup.Count == 0)
                lineup.Add(new SeatInfo
                {
                    seat = 0,
                    name = BravanixMode.LoadName(),
                    owner = 0UL, 
                    look = Profile.Current != null ? Profile.Current.look : null
                });
            // The old race is cleared before the new track is built. The race then starts 4
            // seconds after simClock is reset to 0.
            ClearRace();
            BuildTrack(track);
            simClock = 0.0;
            BeginRace(lineup, simClock + 4.0, true);
            // The ghost is loaded only for a time trial, after the race and track exist.
            if (trial) LoadGhost(track);
        }

        /// <summary>Corrida pelo salao compartilhado (online).</summary>
        public void BeginOnline(bool isHost, string settings, IReadOnlyList<HallPlayer> roster)
        {
            if (!running) Enter(Camera.main);
            if (NetOn) NetShutdown(false);
            hallMode = true;
            ApplyHallSettings(settings);
            hallRoster.Clear();
            if (roster != null) hallRoster.AddRange(roster);
            nm = RoomService.EnsureManager();
            session = null;
            netRole = isHost ? NetRole.Host : NetRole.Client;
            // The host is always id 0. A client uses the NetworkManager's local id, which is then
            // compared with roster clientIds.
            myNetId = isHost ? 0UL : nm.LocalClientId;
            mates.Clear();
            netKicks.Clear();
            hallHello.Clear();
            // mates holds every remote human, keyed by clientId. Their seat and order start from
            // the roster seat; HallHostMaybeStart later overwrites seat with the assigned one.
            foreach (HallPlayer h in hallRoster)
                if (h != null && !h.bot && h.clientId != myNetId)
                    mates[h.clientId] = new Mate
                    {
                        id = h.clientId,
                        name = h.name ?? "?",
                        joined = true,
                        seat = h.seat,
                        order = h.seat
                    };
            clockSynced = false;
            bestRtt = 9f;
            helloSent = false;
            helloT = 0f;
            netHandlers = false;
            inRace = false;
            timeTrial = false; // corrida de verdade com gente
            NetHook();
            // 6 seconds from now is the latest the host waits for hellos before it starts anyway.
            hallStartAt = Time.unscaledTime + 6f; // sem hello de todos, larga assim mesmo depois desse prazo
            // Joining makes OnGUI draw the joining screen until the race begins.
            st = St.Joining;
            roomTitle = "Corrida Relâmpago";
            netStatus = "Preparando a corrida...";
        }
        /// <summary>Host: espera o hello de todo mundo (ou o prazo), monta o elenco e manda a corrida.</summary>
        private void HallHostMaybeStart()
        {
            // Nothing happens until netHandlers is true.
            if (!netHandlers) return;
            bool all = true;
            foreach (Mate m in mates.Values)
                if (!hallHello.Contains(m.id)) { all = false; break; }
            // The start goes ahead once every mate's hello has arrived, or once hallStartAt has
            // passed, whichever comes first.
            if (!all && Time.unscaledTime < hallStartAt) return;
            inRace = true;
            int track = HallTrack(hallSettings);
            List<SeatInfo> lineup = HallLineup(hallRoster, true, false);
            // Each mate's seat is updated to the one the lineup gave it. PlayerLeft relies on that
            // seat to remove the right runner.
            foreach (SeatInfo si in lineup)
                if (!si.bot && mates.TryGetValue(si.owner, out Mate m)) m.seat = si.seat;
            SendStartAndRace(track, lineup);
        }
        public void PlayerLeft(ulong clientId)
        {
            if (!hallMode) return;
            // The leaver comes out of hallRoster first, so any later rebuild of the lineup leaves
            // them out.
            hallRoster.RemoveAll(p => p != null && !p.bot && p.clientId == clientId);
            // On the host, a known mate's seat is removed locally and broadcast as a single byte
            // with MGone on a reliable, sequenced channel so clients drop the same runner. A seat
            // below 0 skips both steps.
            if (NetHost && mates.TryGetValue(clientId, out Mate m))
            {
                int seat = m.seat;
                mates.Remove(clientId);
                if (seat >= 0)
                {
                    RemoveRunnerSeat(seat);
                    NetSendAll(MGone, RoomService.Build(w => w.Write((byte)seat)), NetworkDelivery.ReliableFragmentedSequenced);
                }
                return;
            }
            // Otherwise this clears every non-bot runner owned by the leaver, except the local
            // one. It walks backwards so indices stay valid if RemoveRunnerSeat shrinks runners.
            for (int i = runners.Count - 1; i >= 0; i--)
                if (runners[i].owner == clientId && !runners[i].bot && runners[i] != me) RemoveRunnerSeat(runners[i].seat);
        }
        /// <summary>
        /// The hallMode guard makes repeat calls return early. The network shuts down and the mode
        /// exits before MatchOver runs, and backToRoom is passed straight through to the callback.
        /// </summary>
        private void HallFinish(bool backToRoom)
        {
            if (!hallMode) return;
            hallEndPending = false;
            NetShutdown(false);
            hallMode = false;
            ExitCore();
            MatchOver?.Invoke(backToRoom);
        }
        /// <summary>
        /// Runs for each IMGUI event. Gui.Begin comes first, and the camera is fetched again if it
        /// was lost.
        /// </summary>
        private void OnGUI()
        {
            if (!running) return;
            Gui.Begin();
            if (cam == null) cam = Camera.main;
            switch (st)
            {
                case St.Menu: DrawMenu(); break;
                case St.Online: DrawOnlineMenu(); break;
                case St.Joining: DrawJoining(); break;
                case St.Lobby: DrawLobby(); break;
                // Popups need a camera. The pause overlay is drawn after the HUD so it sits on
                // top.
                case St.Race:
                    if (cam != null) Hud.DrawPopups(cam);
                    DrawRaceHud();
                    if (paused) DrawPause();
                    break;
                case St.Results:
                    DrawNameTags();
                    DrawResults(); break;
            }
        }
        private void DrawMenu()
        {
            // The three panels are 450, 480 and 420 wide with 30 px gaps, 1410 px in all. Starting
            // at W/2-700 centres them.
            float Wm = Gui.W;
            Gui.Rect(new Rect(0, 0, Wm, Gui.H), new Color(0.02f, 0.03f, 0.05f, 0.45f));
            Gui.Text(new Rect(0, 26, Wm, 70), "CORRIDA RELÂMPAGO", 58, Gui.Accent, TextAnchor.MiddleCenter, 3);
            Gui.Text(new Rect(0, 94, Wm, 28), "corrida de obstáculos  •  até 8 corredores  •  itens, atalhos e muita bagunça", 18,
                new Color(1, 1, 1, 0.8f), TextAnchor.MiddleCenter, 1);
            // painel esquerdo: personagem
            float left = Wm / 2f - 700f;
            float h = 600; float py = 146;
            Rect panel = new Rect(left, py, 450, h);
            Gui.GlassPanel(panel, 22);
            Gui.Text(new Rect(panel.x + 20, panel.y + 14, 300, 28), "PERSONAGEM", 20, Color.white, TextAnchor.MiddleLeft, 1);
            int pick = CharGrid(new Rect(panel.x + 16, panel.y + 52, panel.width - 32, 380), selChar);
            if (pick >= 0) selChar = pick;
            var def2 = CharDef(selChar);
            Gui.TextFit(new Rect(panel.x + 20, panel.y + 446, panel.width - 40, 30), def2.name, 22, def2.color, TextAnchor.MiddleLeft, 2);
            Gui.TextFit(new Rect(panel.x + 20, panel.y + 476, panel.width - 40, 22), def2.origin, 14, Gui.GlassSub, TextAnchor.MiddleLeft, 0);
            Gui.Para(new Rect(panel.x + 20, panel.y + 504, panel.width - 40, 80), "Na corrida todos têm a mesma velocidade: o que vale é pular na hora certa, usar os atalhos e os itens!",
                14, new Color(1, 1, 1, 0.7f));
            // painel do meio: pista
            Rect midp = new Rect(panel.xMax + 30, py, 480, h);
            Gui.GlassPanel(midp, 22);
            Gui.Text(new Rect(midp.x + 20, midp.y + 14, 300, 28), "PISTA", 20, Color.white, TextAnchor.MiddleLeft, 1);
            Vector2 mmp = Event.current.mousePosition;
            // The four track buttons sit 134 px apart. Index 3 maps to -1, which is stored in
            // selTrack as "random".
            for (int t = 0; t < 4; t++)
            {
                int tr = t < 3 ? t : -1; // 0..2 fixas, 3 = aleatoria
                Rect b = new Rect(midp.x + 16, midp.y + 52 + t * 134, midp.width - 32, 122);
                bool sel = selTrack == tr;
                bool o = b.Contains(mmp);
                Color tc = tr >= 0 ? TrackColor(tr) : new Color(0.85f, 0.85f, 0.95f);
                Gui.RoundRect(b, sel ? new Color(tc.r * 0.22f, tc.g * 0.22f, tc.b * 0.22f, 0.95f) : new Color(1, 1, 1, o ? 0.10f : 0.05f), 14);
                Gui.RoundFrame(b, new Color(tc.r, tc.g, tc.b, sel ? 1f : o ? 0.7f : 0.3f), sel ? 3f : 1.5f, 14);
                if (tr >= 0)
                {
                    Gui.Text(new Rect(b.x + 18, b.y + 10, b.width - 140, 30), TrackName(tr), 22, tc, TextAnchor.MiddleLeft, 2);
                    Gui.Text(new Rect(b.xMax - 120, b.y + 10, 104, 30), TrackStars(tr), 20, Gui.Accent, TextAnchor.MiddleRight, 1);
                    Gui.Para(new Rect(b.x + 18, b.y + 44, b.width - 36, 46), TrackDesc(tr), 14, new Color(1, 1, 1, 0.75f));
                    float rec = BestTime(tr);
                    Gui.Text(new Rect(b.x + 18, b.y + 92, b.width - 36, 22), "Seu recorde: " + (rec > 0f ? Clock(rec) : "--"),
                        14, rec > 0f ? new Color(0.7f, 1f, 0.75f) : Gui.GlassHint, TextAnchor.MiddleLeft, 0);
                }
                else
                {
                    Gui.Text(new Rect(b.x + 18, b.y + 10, b.width - 36, 30), "Aleatória", 22, tc, TextAnchor.MiddleLeft, 2);
                    Gui.Para(new Rect(b.x + 18, b.y + 44, b.width - 36, 46), "Uma das três pistas, sorteada na hora.", 14, new Color(1, 1, 1, 0.75f));
                }
                // A click counts only when it changes the selection. The menu backdrop track is
                // rebuilt if another track is loaded.
                if (GUI.Button(b, GUIContent.none, GUIStyle.none) && selTrack != tr)
                {
                    Sfx.Play(Snd.Click, 0.6f, 1.1f);
                    selTrack = tr;
                    if (trackId != MenuTrackId) { BuildTrack(MenuTrackId); MenuCamera(true); }
                }
            }
            // painel direito: configuracao da corrida e comandos
            Rect p3 = new Rect(midp.xMax + 30, py, 420, h);
            Gui.GlassPanel(p3, 22);
            Gui.Text(new Rect(p3.x + 20, p3.y + 14, 300, 28), "CORRIDA", 20, Color.white, TextAnchor.MiddleLeft, 1);
            float ry = p3.y + 60;
            Gui.Text(new Rect(p3.x + 20, ry, 200, 24), "Robôs", 16, Gui.GlassSub, TextAnchor.MiddleLeft, 0);
            // botCount stays in 0..7, so with the player there are at most 8 runners.
            if (Gui.Button(new Rect(p3.x + 200, ry - 6, 44, 40), "-", Gui.PanelLight, 22))
                botCount = Mathf.Max(0, botCount - 1);
            Gui.Text(new Rect(p3.x + 248, ry - 6, 70, 40), botCount.ToString(), 24, Color.white, TextAnchor.MiddleCenter, 1);
            if (Gui.Button(new Rect(p3.x + 322, ry - 6, 44, 40), "+", Gui.PanelLight, 22))
                botCount = Mathf.Min(7, botCount + 1);
            ry += 56;
            Gui.Text(new Rect(p3.x + 20, ry, 200, 24), "Dificuldade", 16, Gui.GlassSub, TextAnchor.MiddleLeft, 0);
            for (int d = 0; d < 3; d++)
            {
                bool s = botLevel == d;
                // Each difficulty button sets botLevel to its index, 0..2, the same range
                // ApplyHallSettings clamps to.
                if (Gui.Button(new Rect(p3.x + 20 + d * 128, ry + 28, 120, 42), LevelNames[d], s ? Gui.Accent : Gui.PanelLight, 16, s))
                    botLevel = d;
            }
            ry += 92;
            Gui.Text(new Rect(p3.x + 20, ry, 380, 24), "CONTROLES", 15, Gui.Accent, TextAnchor.MiddleLeft, 1);
            string[] ctrl = {
                "WASD  •  correr (relativo à câmera)",
                "Espaço  •  pular (no ar: pulo duplo)",
                "Shift  •  arrancada (gasta o medidor)",
                "E / clique  •  usar item      Q  •  trocar item",
                "Mouse  •  girar a câmera      Alt  •  soltar o cursor",
                "Esc  •  pausa",
                "Largada: aperte W ou Espaço bem no \"JÁ!\"",
            };
            for (int ci = 0; ci < ctrl.Length; ci++)
                Gui.Text(new Rect(p3.x + 20, ry + 30 + ci * 28, 390, 24), ctrl[ci], 14, new Color(1, 1, 1, 0.75f), TextAnchor.MiddleLeft, 0);
            float by = py + h + 20f;
            // Each start button returns right after changing state, so the rest of this frame's
            // menu is not drawn.
            if (Gui.Button(new Rect(Wm / 2f - 700, by, 450, 66), "CORRER!", Gui.Accent, 28))
            {
                Sfx.Play(Snd.Click, 0.7f, 1.2f);
                StartOffline(false);
                return;
            }
            if (Gui.Button(new Rect(Wm / 2f - 230, by + 4, 330, 58), "CONTRA O RELÓGIO", new Color(0.35f, 0.55f, 0.9f), 20))
            {
                Sfx.Play(Snd.Click, 0.7f, 1.2f);
                StartOffline(true);
                return;
            }
            if (Gui.Button(new Rect(Wm / 2f + 120, by + 4, 330, 58), "JOGAR ONLINE", new Color(0.25f, 0.5f, 0.85f), 20))
            {
                Sfx.Play(Snd.Click, 0.7f, 1.2f);
                // Preferences are saved before leaving for the online menu or exiting.
                SavePrefs();
                OpenOnline();
                return;
            }
            if (Gui.Button(new Rect(Wm / 2f + 470, by + 4, 230, 58), "VOLTAR", Gui.PanelLight, 20))
            {
                SavePrefs();
                Exit();
                return;
            }
            Gui.Text(new Rect(0, by + 80, Wm, 24), "Contra o relógio: sozinho na pista, contra o fantasma do seu recorde",
                15, new Color(1, 1, 1, 0.6f), TextAnchor.MiddleCenter, 1);
        }

        private void DrawRaceHud()
        {
            float W = Gui.W, H = Gui.H;
            // RaceT is negative before the start, so the clock is clamped to 0 during the
            // countdown and shows finishTime once finished.
            float t = RaceT;
            // nomes acima dos corredores (3D reprojetado)
            DrawNameTags();
            if (me == null) return;
            // cronometro central
            Gui.Text(new Rect(0, 18, W, 52), Clock(Mathf.Max(0, me.finished ? me.finishTime : t)), 44, Color.white, TextAnchor.MiddleCenter, 3);
            Gui.Text(new Rect(0, 68, W, 24), TrackName(trackId) + (timeTrial ? "  •  contra o relógio" : ""), 16, TrackColor(trackId), TextAnchor.MiddleCenter, 1);
            // aviso de fim de corrida
            if (endAt < float.MaxValue && !raceOver && !timeTrial)
            {
                float rem = Mathf.Max(0, endAt - t);
                Gui.Text(new Rect(0, 128, W, 32), "FIM DA CORRIDA EM " + Mathf.CeilToInt(rem), 26, new Color(1, 0.45f, 0.4f), TextAnchor.MiddleCenter, 2);
            }
            // barra de progresso com os corredores
            DrawProgressBar(new Rect(W / 2f - 400, 100, 800, 14));
            // posicao + lista ao lado, canto
            if (!timeTrial)
            {
                Gui.Text(new Rect(36, 14, 200, 96), me.place + "º", 84, me.place == 1 ? Gui.Accent : Color.white, TextAnchor.MiddleLeft, 3);
                // A two-digit place pushes the "/count" further right.
                Gui.Text(new Rect(36 + (me.place >= 10 ? 150 : 110), 52, 100, 40), "/" + runners.Count, 26, new Color(1, 1, 1, 0.7f), TextAnchor.MiddleLeft, 2);
                DrawStandings(new Rect(36, 118, 280, 26));
            }
            else if (ghostPlay != null)
            {
                float bb = BestTime(trackId);
                Gui.Text(new Rect(36, 24, 420, 30), "Fantasma: seu recorde " + Clock(bb), 20, new Color(0.75f, 0.9f, 1f), TextAnchor.MiddleLeft, 1);
            }
            else
            {
                Gui.Text(new Rect(36, 24, 420, 30), "Primeira vez nesta pista: faça o seu recorde!", 18, new Color(0.75f, 0.9f, 1f), TextAnchor.MiddleLeft, 1);
            }
            // minimapa + item + boost
            DrawMinimap(new Rect(W - 236, 20, 210, 210));
            DrawItems(new Rect(W - 250, H - 150, 220, 120));
            DrawBoost(new Rect(36, H - 96, 300, 22));
            DrawStatus(new Rect(0, H - 210, W, 30));
            if (NetOn)
                Gui.Text(new Rect(W - 520, H - 36, 500, 24), "Sala " + roomSlot + "  •  " + (NetHost ? "anfitrião" : "anfitrião " + hostName),
                    13, NetBlue, TextAnchor.MiddleRight, 0);
            // dica no comeco + contagem + toast
            if (t > 0f && t < 9f)
            {
                // The tip fades in over the first second and out over the last: t = 0.5 gives 0.5,
                // t = 4 gives 1 and t = 8.5 gives 0.5.
                float fade = Mathf.Clamp01(9 - t) * Mathf.Clamp01(t);
                Gui.Text(new Rect(0, H - 40, W, 24), "Espaço pula (2x no ar)  •  Shift arrancada  •  E usa item, Q troca  •  caiu? volta no checkpoint",
                    15, new Color(1, 1, 1, 0.7f * fade), TextAnchor.MiddleCenter, 1);
            }
            DrawCountdown(t);
            if (toast != null && Time.unscaledTime < toastUntil)
            {
                float age = Time.unscaledTime - toastStart;
                // The toast fades over its final third of a second. It pops in at 1.3 times scale
                // at age 0 and eases to normal size by 0.15 s, so size 38 starts near 49.
                float a = Mathf.Clamp01((toastUntil - Time.unscaledTime) * 3f);
                float scale = 1f + Mathf.Max(0f, 0.15f - age) * 2f;
                Gui.Text(new Rect(0, H * 0.30f, W, 60), toast, Mathf.RoundToInt(38 * scale),
                    new Color(toastC.r, toastC.g, toastC.b, a), TextAnchor.MiddleCenter, 3);
            }
            if (me.finished && !raceOver)
                Gui.Text(new Rect(0, H * 0.62f, W, 30), timeTrial ? "Chegou!" : "Chegou!  Esperando os outros...",
                    22, Gui.Accent, TextAnchor.MiddleCenter, 2);
        }

        /// <summary>
        /// Before -3 it shows the preparation text, from -3 to 0 a number, then "JÁ!" until 0.9. p
        /// is progress within the current number and drives the entry zoom.
        /// </summary>
        private void DrawCountdown(float t)
        {
            if (t > 0.9f) return; // so na parte de "prepara + contagem + JA!"
            string s;
            Color c;
            float p; // 0..1 dentro do numero atual (zoom)
            if (t < -3f) { s = "PREPARAR..."; c = new Color(1f, 1f, 1f); p = Mathf.Repeat(t, 1f); }
            else if (t < 0f)
            {
                // Example: t = -2.4 gives n = 3 and p = 1 - 0.4 = 0.6. Just after -3, p is near 0,
                // so each number appears at its largest.
                int n = Mathf.CeilToInt(-t);
                s = n.ToString();
                c = n == 1 ? new Color(1f, 0.85f, 0.3f) : new Color(1f, 0.55f, 0.45f);
                p = 1f - Mathf.Repeat(-t, 1f);
            }
            else { s = "JÁ!"; c = new Color(0.5f, 1f, 0.55f); p = t; }
            // Scale is 1.4 at p = 0 and reaches 1 from p = 0.25 onward.
            float scale = 1f + Mathf.Max(0f, 0.25f - p) * 1.6f; // zoom de entrada
            // Short strings (numbers and "JÁ!") scale from 150; longer text uses a fixed 64.
            int size = s.Length <= 3 ? Mathf.RoundToInt(150f * scale) : 64;
            // "JÁ!" stays opaque until t = 0.57 and fades to 0 by 0.9. At t = 0.6 the alpha is
            // 0.9.
            float a = t >= 0f ? Mathf.Clamp01((0.9f - t) * 3f) : 1f;
            Gui.Text(new Rect(0, Gui.H * 0.26f, Gui.W, 180), s, size, new Color(c.r, c.g, c.b, a),
                TextAnchor.MiddleCenter, 4);
            if (t < -3f)
                Gui.Text(new Rect(0, Gui.H * 0.26f + 150, Gui.W, 30), "aperte W ou Espaço bem no \"JÁ!\" para largar na frente",
                    20, new Color(1, 1, 1, 0.8f), TextAnchor.MiddleCenter, 1);
        }
        private void DrawProgressBar(Rect r)
        {
            // A trackLen of 1 or less means there is nothing to scale positions against.
            if (trackLen <= 1f) return;
            Gui.RoundRect(new Rect(r.x - 2, r.y - 2, r.width + 4, r.height + 4), new Color(0, 0, 0, 0.45f), r.height);
            Gui.RoundRect(r, new Color(1, 1, 1, 0.12f), r.height * 0.5f);
            // Positions are fractions of the finish distance, falling back to trackLen when that
            // is unset. Checkpoint marks start at index 1 to skip the start line.
            float fd = finishDist > 1f ? finishDist : trackLen;
            for (int i = 1; i < cpCount; i++) // marcas dos checkpoints
                Gui.Rect(new Rect(r.x + r.width * Mathf.Clamp01(cpDist[i] / fd) - 1, r.y - 4, 2, r.height + 8), new Color(0.5f, 1f, 0.6f, 0.7f));
            Gui.Rect(new Rect(r.xMax - 3, r.y - 6, 6, r.height + 12), Color.white); // bandeira de chegada
            // fantasma do recorde
            if (ghost != null && ghost.go != null && ghostPlay != null)
            {
                // The ghost's progress is refreshed here because the bar is its only user in this
                // code.
                UpdateProgressLite(ghost);
                Gui.RoundRect(new Rect(r.x + r.width * Mathf.Clamp01(ghost.progress / fd) - 6, r.y - 2, 12, r.height + 4),
                    new Color(0.75f, 0.9f, 1f, 0.7f), 6);
            }
            for (int i = 0; i < runners.Count; i++)
            {
                Runner g = runners[i];
                if (g == me) continue;
                // Finished runners are pinned to the flag whatever their progress.
                Gui.RoundRect(new Rect(r.x + r.width * Mathf.Clamp01((g.finished ? fd : g.progress) / fd) - 7, r.y - 1, 14, r.height + 2), g.color, 7);
            }
            // The local runner is drawn last so it stays on top, with a white outline behind its
            // colour.
            float myx = r.x + r.width * Mathf.Clamp01((me.finished ? fd : me.progress) / fd);
            Gui.RoundRect(new Rect(myx - 11, r.y - 5, 22, r.height + 10), Color.white, 11);
            Gui.RoundRect(new Rect(myx - 8, r.y - 2, 16, r.height + 4), me.color, 8);
        }
        /// <summary>
        /// A recomputed ptIdx more than 2 points behind the old one is reverted. Example: from 40,
        /// a result of 37 goes back to 40, while 38 is kept.
        /// </summary>
        private void UpdateProgressLite(Runner r)
        {
            int i0 = r.ptIdx;
            UpdateProgress(r);
            if (r.ptIdx < i0 - 2) r.ptIdx = i0; // nao anda pra tras de volta
        }
        private void DrawStandings(Rect r)
        {
            int shown = 0;
            // Loc.Suspend is raised only while these rows are drawn and lowered afterwards.
            Loc.Suspend = true;
            // Only the first 4 entries of order are shown, and the place shown is i+1.
            for (int i = 0; i < orderN && shown < 4; shown++, i++)
            {
                Runner g = order[i];
                bool mem = g == me;
                Rect rr = new Rect(r.x, r.y + shown * (r.height + 4), r.width, r.height);
                Gui.RoundRect(rr, mem ? new Color(1f, 0.82f, 0.3f, 0.25f) : new Color(0, 0, 0, 0.35f), 8);
                Gui.Text(new Rect(rr.x + 8, rr.y, 36, rr.height), (i + 1) + "º", 15, i == 0 ? Gui.Accent : Color.white, TextAnchor.MiddleLeft, 1);
                Gui.RoundRect(new Rect(rr.x + 46, rr.y + 7, 12, 12), g.color, 6);
                Gui.TextFit(new Rect(rr.x + 64, rr.y, rr.width - 72, rr.height), g.name + (g.finished ? "  ✔" : ""),
                    14, mem ? Color.white : new Color(1, 1, 1, 0.85f), TextAnchor.MiddleLeft, 0);
            }
            Loc.Suspend = false;
        }
    }
}
