/*
 * Connects the duel mode to the hall system. It describes the mode's options to the hall, turns a
 * settings string and a roster into a seat plan, and starts offline, standalone, online or
 * minigame sessions. Match ends are routed back through MatchOver or the minigame callback.
 * ApplySettings and CopyRoster fill shared fields (game, mapId, limits, hallRoster) that BuildDefs
 * reads, so they must run first, while the hallMode and minigame flags decide how leaving or
 * finishing is handled. Each frame, body poses are also animated from duelist state, that state is
 * packed into a bit word, and a procedural hall icon is sampled.
 */
using System;
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

namespace SelvaNex
{
    // "Duelo Arcano" — third-person duel mode (katana, adagas, shotgun): free-for-all, teams or 1x1,
    // offline with bots or online.
    public partial class DuelMode : MonoBehaviour, IHallMode
    {
        // ------------------------------------------------------------------ IHallMode
        public static IHallMode Hall => Ensure();
        public HallModeId Id => HallId;
        /// <summary>
        /// Invoked only by HallEnd, with true when players should return to the room and false when
        /// this client leaves on its own.
        /// </summary>
        public Action<bool> MatchOver { get; set; }

        /// <summary>
        /// Static description of the mode for the hall. Option values are strings that
        /// ApplySettings later reads back with HallModes.Opt and OptInt.
        /// </summary>
        public static HallModeInfo HallInfo()
        {
            // Eight seats, which is the same cap BuildDefs applies outside 1x1 duels.
            const int MaxSeats = 8;

            // --- OPTIONS ------------------------------------------
            var mapVals = new string[3];
            var mapLbls = new string[3];
            // Entry "-1" stands for a random map: ApplySettings treats any negative map value as a
            // random pick.
            mapVals[0] = "-1";
            mapLbls[0] = "Mapa aleatório";
            // Adds one entry per map, so mapVals ends as {"-1","0","1"} with labels "Mapa
            // aleatório", MapNames[0], MapNames[1].
            for (int i = 0; i < 2; i++)
            {
                mapVals[i + 1] = i.ToString();
                mapLbls[i + 1] = MapNames[i];
            }

            return new HallModeInfo
            {
                id = HallId,
                code = 'D',
                name = DisplayName,
                tab = "Duelo",
                tagline = "Ação em terceira pessoa: katana, adagas e escopeta",
                color = new Color(0.78f, 0.45f, 1f),
                color2 = new Color(1f, 0.55f, 0.3f),
                glow = new Color(0.85f, 0.55f, 1f),
                minPlayers = 2, maxPlayers = MaxSeats, defMax = MaxSeats, quickMax = 6, sessionMax = MaxSeats,
                options = new[]
                {
                    new HallOption { key = "game", label = "Modo", values = new[] { "ffa", "tdm", "duel" }, labels = new[] { "Todos contra todos", "Times", "Duelo 1x1" }, def = 0, quickMatch = true },
                    new HallOption { key = "map", label = "Mapa", values = mapVals, labels = mapLbls, def = 0, quickMatch = true, quickAny = 0 },
                    new HallOption { key = "rounds", label = "Rodadas (duelo)", values = new[] { "2", "3" }, labels = new[] { "Melhor de 3", "Melhor de 5" }, def = 0, summary = false },
                    new HallOption { key = "time", label = "Tempo", values = new[] { "300", "480", "600" }, labels = new[] { "5 min", "8 min", "10 min" }, def = 0, summary = false },
                    new HallOption { key = "bot", label = "Robôs", values = new[] { "0", "1", "2" }, labels = new[] { "Robôs fáceis", "Robôs normais", "Robôs difíceis" }, def = 1, summary = false },
                    new HallOption { key = "fill", label = "Lotação", values = new[] { "0", "4", "6", "8" }, labels = new[] { "Só a sala", "Completar até 4", "Completar até 6", "Completar até 8" }, def = 2, summary = false },
                },
            };
        }

        /// <summary>
        /// A running minigame is not torn down here; only a non-minigame session is exited before
        /// the hall flag is cleared.
        /// </summary>
        public void CleanupForHall()
        {
            if (running && !minigame) ExitCore();
            hallMode = false;
        }

        /// <summary>Apply a hall settings string.</summary>
        void ApplySettings(string settings)
        {
            // A null string becomes empty, so every lookup below falls back to its default.
            hallSettings = settings ?? "";
            ResetTeamLook();
            var g = HallModes.Opt(hallSettings, "game", "ffa").ToLowerInvariant();
            // "tdm" maps to 1, "duel" to 2, and anything else, including unknown text, to
            // free-for-all 0.
            game = g == "tdm" ? 1 : g == "duel" ? 2 : 0;
            var m = HallModes.OptInt(hallSettings, "map", -1);
            // A valid map 0 or 1 is kept as given. Otherwise a duel picks one of the two at
            // random, and other modes start on map 0.
            mapId = m >= 0 && m < 2 ? m : game == 2 ? rng.Next(2) : 0;
            // A random pick outside duels then has a one-in-three chance of map 1. For example,
            // with m = -1 in ffa, rng.Next(3) returning 0 gives map 1, and any other result gives
            // map 0. An out-of-range positive value such as 5 stays on map 0, because this line
            // only fires for negative values.
            if (m < 0 && game != 2 && rng.Next(3) == 0) mapId = 1;
            // The time limit is in seconds and clamped to 120..1200, so "300" gives 5 minutes and
            // a value of 60 becomes 120.
            timeLimit = Mathf.Clamp(HallModes.OptInt(hallSettings, "time", 300), 120, 1200);
            botLevel = Mathf.Clamp(HallModes.OptInt(hallSettings, "bot", 1), 0, 2);
            fillTo = Mathf.Clamp(HallModes.OptInt(hallSettings, "fill", 6), 0, 8);
            // The "rounds" value is the number of round wins needed ("2" gives best of 3), clamped
            // to 1..4.
            roundsToWin = Mathf.Clamp(HallModes.OptInt(hallSettings, "rounds", 2), 1, 4);
            // Hall matches always use two teams and a 3 s respawn; StartMinigame sets its own
            // values for these instead.
            teamCount = 2;
            respawnDelay = 3f;
        }

        /// <summary>
        /// Copies the roster without its null entries and orders it by seat, so BuildDefs sees
        /// humans in seat order.
        /// </summary>
        void CopyRoster(IReadOnlyList<HallPlayer> roster)
        {
            hallRoster.Clear();
            if (roster != null) for (int i = 0; i < roster.Count; i++) if (roster[i] != null) hallRoster.Add(roster[i]);
            hallRoster.Sort((a, b) => a.seat.CompareTo(b.seat));
        }

        /// <summary>
        /// Returns a clone of the profile look, so changes made during a match don't touch the
        /// stored profile. A random look is used when there is no profile look.
        /// </summary>
        CharacterLook MyLook()
        {
            return Profile.Current != null && Profile.Current.look != null
                ? Profile.Current.look.Clone() : CharacterLook.Random();
        }

        /// <summary>Seat plan for the next match, CAPPED so nothing spawns beyond what the room allows.</summary>
        List<SeatDef> BuildDefs(bool online, ulong myOwner)
        {
            // In minigame mode the prepared seat list is returned as a copy, and roster and
            // settings are ignored.
            if (minigame) return new List<SeatDef>(miniDefs);
            var list = new List<SeatDef>();
            var humans = new List<HallPlayer>();
            var bots = new List<HallPlayer>();
            foreach (var h in hallRoster) (h.bot ? bots : humans).Add(h);
            // A 1x1 duel allows two seats; every other mode allows eight.
            int cap = game == 2 ? 2 : 8;

            // Seats are renumbered from 0 in the order they are added, regardless of the seat
            // numbers in the roster.
            int seat = 0;
            foreach (var h in humans)
            {
                if (list.Count >= cap) break;
                // Online, each human owns its own seat. Offline, every seat is owned by the local
                // id.
                ulong own = online ? h.clientId : myOwner;
                // offline: only the first human plays; the others are seated as bots
                if (!online && list.Count > 0) { bots.Insert(0, h); continue; }
                // The name is cleaned to at most 20 characters, with "Duelista" when empty. The
                // look comes from the roster first, then the local profile if the seat is owned
                // locally, otherwise it is random. Only the local player's seat gets its preferred
                // melee weapon.
                list.Add(new SeatDef
                {
                    seat = seat++,
                    name = RoomService.Clean(string.IsNullOrEmpty(h.name) ? "Duelista" : h.name, 20),
                    owner = own, bot = false,
                    look = h.look != null ? h.look.Clone() : own == myOwner ? MyLook() : CharacterLook.RandomAny(rng),
                    melee = own == myOwner ? prefMelee : 0,
                });
            }
            // Guarantees at least one human seat, for example with an empty roster, using the
            // stored local name and look.
            if (list.Count == 0)
                list.Add(new SeatDef { seat = seat++, name = BravanixMode.LoadName(), owner = myOwner, bot = false, look = MyLook(), melee = prefMelee });

            int botN = 0;
            foreach (var b in bots)
            {
                if (list.Count >= cap) break;
                if (game == 2 && list.Count >= 2) break;
                list.Add(new SeatDef
                {
                    seat = seat++,
                    name = string.IsNullOrEmpty(b.name) || !b.bot ? BotName(botN) : b.name,
                    owner = myOwner, bot = true,
                    look = b.look != null ? b.look.Clone() : CharacterLook.RandomAny(rng),
                    skill = BotSkill(botLevel, rng),
                    melee = rng.Next(2),
                });
                botN++;
            }
            // Bots are added up to the fill target, but never fewer than two seats. With fill 0
            // and one human, one filler bot is added. With fill 6, two humans and one roster bot,
            // three more are added. The cap of 8 still bounds the loop.
            int target = game == 2 ? 2 : Mathf.Max(fillTo, 2);
            while (list.Count < target && list.Count < cap)
            {
                list.Add(new SeatDef { seat = seat++, name = BotName(botN), owner = myOwner, bot = true, look = CharacterLook.RandomAny(rng), skill = BotSkill(botLevel, rng), melee = rng.Next(2) });
                botN++;
            }

            // Teams are assigned only after every seat exists, so the whole list is split at once.
            AssignTeams(list);
            return list;
        }

        // ------------------------------------------------------------------ sessions
        public void BeginOffline(string settings, IReadOnlyList<HallPlayer> roster)
        {
            // Enters with the main camera only when not already running; otherwise the current
            // scene is reused.
            if (!running) Enter(Camera.main);
            // Any network session is dropped before an offline match.
            NetShutdown();
            hallMode = true;
            ApplySettings(settings);
            CopyRoster(roster);
            // Local id 0 matches the myOwner of 0 passed to BuildDefs, so the local player
            // controls the owned seats.
            netRole = NetRole.Off; myNetId = 0;
            BeginMatch(BuildDefs(false, 0), 0);
        }

        /// <summary>Standalone offline match against bots.</summary>
        public void StartStandalone(string settings = "game=ffa;map=0;bot=1;fill=6")
        {
            if (!running) Enter(Camera.main);
            NetShutdown();
            // hallMode stays false, so LeaveMatch exits directly and calls onExit instead of
            // reporting to the hall.
            hallMode = false;
            ApplySettings(settings);
            hallRoster.Clear();
            // A one-player roster: the local player at seat 0, with the rest filled by bots from
            // the settings' fill value.
            hallRoster.Add(new HallPlayer { clientId = 0, name = BravanixMode.LoadName(), look = MyLook(), seat = 0, ready = true });
            netRole = NetRole.Off; myNetId = 0;
            BeginMatch(BuildDefs(false, 0), 0);
        }

        // ------------------------------------------------------------------ session
        public void BeginOnline(bool isHost, string settings, IReadOnlyList<HallPlayer> roster)
        {
            if (!running) Enter(Camera.main);
            NetShutdown();
            hallMode = true;
            ApplySettings(settings);
            CopyRoster(roster);
            var peers = new List<KeyValuePair<ulong, string>>();
            // Only human roster entries become network peers, keyed by client id and name.
            foreach (var h in hallRoster) if (h != null && !h.bot) peers.Add(new KeyValuePair<ulong, string>(h.clientId, h.name));
            NetBegin(isHost, peers);
            // Only the host builds the map at this point.
            if (isHost) BuildMap(mapId);
        }

        /// <summary>A player left the room: drop their seat; a 1x1 duel ends.</summary>
        public void PlayerLeft(ulong clientId)
        {
            // Ignored outside hall and minigame sessions.
            if (!hallMode && !minigame) return;
            hallRoster.RemoveAll(p => p != null && !p.bot && p.clientId == clientId);
            mates.Remove(clientId);
            // Only the host removes seats and notifies the others; clients just update their own
            // roster lists.
            if (!NetHost) return;
            // Iterating backwards means removals made during the loop cannot skip the next entry.
            for (int i = duelists.Count - 1; i >= 0; i--)
            {
                var s = duelists[i];
                // Leaves bots, other players' seats and the local duelist untouched.
                if (s.bot || s.owner != clientId || s == me) continue;
                int seat = s.seat;
                RemoveDuelist(s);
                // The seat travels as one byte, which is enough because seats are below 8.
                NetSendAll(MGone, RoomService.Build(w => w.Write((byte)seat)), NetworkDelivery.ReliableFragmentedSequenced, ulong.MaxValue);
                AddFeedText(s.name + " saiu da partida");
            }
            // A 1x1 duel still in play with fewer than two duelists ends at once: the remaining
            // duelist wins, or the winner is -1 when nobody is left.
            if (game == 2 && st == St.Play && !matchOver && duelists.Count < 2)
            {
                winnerSeat = duelists.Count > 0 ? duelists[0].seat : -1;
                EndMatchAuth();
            }
        }

        void LeaveMatch()
        {
            // Minigames ignore this, since they end only through MinigameFinish.
            if (minigame) return;
            if (!hallMode) { ExitCore(); onExit?.Invoke(); return; }
            // An offline hall match returns straight to the room.
            if (!NetOn) { HallEnd(true); return; }
            // An online host sends everyone back to the lobby; a client leaves alone and reports
            // false so it does not return to the room.
            if (NetHost) HallBackAll();
            else HallEnd(false);
        }

        void HallBackAll()
        {
            // The lobby message goes out before HallEnd shuts down networking, which would
            // otherwise stop it being sent.
            if (NetHost)
                NetSendAll(MToLobby, RoomService.Build(w => w.Write((byte)1)), NetworkDelivery.ReliableFragmentedSequenced, ulong.MaxValue);
            HallEnd(true);
        }

        void HallEnd(bool backToRoom)
        {
            // The guard makes repeat calls do nothing once the hall session has ended.
            if (!hallMode) return;
            NetShutdown();
            hallMode = false;
            ExitCore();
            // The callback fires last, after networking and the scene are torn down.
            MatchOver?.Invoke(backToRoom);
        }

        void PlayAgainOffline()
        {
            // Only for offline, non-minigame matches.
            if (NetOn || minigame) return;
            // Settings are parsed again, so a random map is rolled anew for the rematch.
            ApplySettings(hallSettings);
            BeginMatch(BuildDefs(false, 0), 0);
        }

        internal bool StartMinigame(DuelMiniOptions o, List<DuelMiniSeat> list, Action<DuelMiniResult> done)
        {
            // Returns false, changing nothing, for missing options or an empty seat list.
            if (o == null || list == null || list.Count == 0) return false;
            // Refuses while a hall session or another minigame is active; a running standalone
            // match is taken over.
            if (running) { if (hallMode || minigame) return false; }
            // A miniEndAt of -1 means no finish is scheduled yet (see MinigameUpdate).
            minigame = true; miniDone = done; miniEndAt = -1f;
            if (!running) Enter(Camera.main);
            NetShutdown();
            hallMode = false;
            ResetTeamLook();
            // A minigame is either teams (1) or free-for-all (0), never a 1x1 duel.
            game = o.teams ? 1 : 0;
            teamCount = Mathf.Clamp(o.teamCount, 2, 4);
            if (o.teamColors != null)
                for (int i = 0; i < 4 && i < o.teamColors.Length; i++) teamColors[i] = o.teamColors[i];
            if (o.teamNames != null)
                for (int i = 0; i < 4 && i < o.teamNames.Length; i++) if (!string.IsNullOrEmpty(o.teamNames[i])) teamNames[i] = o.teamNames[i];
            mapId = Mathf.Clamp(o.map, 0, 1);
            // The time limit is rounded to whole seconds, with a floor of 30.
            timeLimit = Mathf.Max(30, Mathf.RoundToInt(o.timeLimit));
            botLevel = 1; respawnDelay = 2f; roundsToWin = 2;
            miniDefs.Clear(); hallRoster.Clear();
            ulong myOwner = 0;
            foreach (var s in list)
            {
                // Seats outside 0..7 are skipped, and the other seats keep their given index, so
                // gaps are possible.
                if (s == null || s.idx < 0 || s.idx >= 8) continue;
                // Bots and offline humans belong to local id 0; online humans keep their given
                // owner.
                ulong own = s.bot ? myOwner : o.online ? s.owner : 0;
                miniDefs.Add(new SeatDef
                {
                    seat = s.idx,
                    team = o.teams ? Mathf.Clamp(s.team, 0, 3) : -1,
                    name = RoomService.Clean(string.IsNullOrEmpty(s.name) ? "Duelista" : s.name, 20),
                    owner = own, bot = s.bot,
                    look = s.look != null ? s.look.Clone() : CharacterLook.RandomAny(rng),
                    skill = s.bot ? Mathf.Clamp01(s.skill) : 0f,
                    melee = s.bot ? (s.idx * 7 + o.seed) & 1 : prefMelee,
                    color = s.color, hasColor = !o.teams,
                });
                // Humans are also listed in hallRoster, so PlayerLeft can drop them.
                if (!s.bot) hallRoster.Add(new HallPlayer { clientId = own, name = s.name, look = s.look, seat = s.idx, ready = true });
            }
            if (o.online)
            {
                var peers = new List<KeyValuePair<ulong, string>>();
                // Peers get a placeholder name "?".
                if (o.peers != null) foreach (var p in o.peers) peers.Add(new KeyValuePair<ulong, string>(p, "?"));
                NetBegin(o.isHost, peers);
                if (o.isHost) BuildMap(mapId);
            }
            else
            {
                netRole = NetRole.Off;
                myNetId = myOwner;
                // BeginMatch receives a separate list, and miniDefs is kept for BuildDefs.
                BeginMatch(new List<SeatDef>(miniDefs), myOwner);
            }
            return true;
        }

        void MinigameFinish(bool completed)
        {
            if (!minigame) return;
            // A run counts as completed only if the caller asked for it and the match actually
            // reached matchOver. Stats are stored in 8-slot arrays indexed by seat.
            var out_ = new DuelMiniResult { completed = completed && matchOver, kills = new int[8], deaths = new int[8], score = new int[8] };
            foreach (var s in duelists)
                if (s.seat >= 0 && s.seat < 8) { out_.kills[s.seat] = s.kills; out_.deaths[s.seat] = s.deaths; out_.score[s.seat] = s.score; }
            // The callback is taken and cleared before teardown, so it fires at most once.
            var cb = miniDone; miniDone = null;
            NetShutdown();
            ExitCore();
            minigame = false;
            // Exceptions from the callback are logged rather than thrown into the mode's update.
            try { if (cb != null) cb(out_); } catch (Exception ex) { Debug.LogException(ex); }
        }

        /// <summary>
        /// An empty seat reports 0 kills.
        /// </summary>
        internal int MiniKills(int seat) { var s = BySeat(seat); return s == null ? 0 : s.kills; }

        void MinigameUpdate()
        {
            if (!minigame) return;
            // Finishes once results are showing and the scheduled time has passed. Any value of
            // miniEndAt at or below 0 means nothing is scheduled, and unscaled time keeps this
            // working when the time scale changes.
            if (st == St.Results && miniEndAt > 0f && Time.unscaledTime >= miniEndAt) MinigameFinish(true);
        }

        // ------------------------------------------------------------------ gameplay
        // -- body animation: death, flip, dash rolls, legs, torso, head and arms --

        ushort FlagsOf(Duelist s)
        {
            // Packs pose state into bits: 1 grounded, 2 guard, 4 dashing, 8 on wall, 16 alive, 32
            // ranged slot, 64 melee variant 1, 128 attacking, 256 attack kind 1, 512 stunned, 1024
            // reloading, 2048 flipping, 4096 wall on positive side, 8192 climbing, 16384 dash kind
            // 1. For example, a grounded, alive duelist mid-attack with the katana gives 1+16+128
            // = 145.
            ushort f = 0;
            if (s.grounded) f |= 1;
            if (s.guard) f |= 2;
            // Timers at or above zero mean the action is running, and a negative value means idle.
            if (s.dashT >= 0f) { f |= 4; if (s.dashKind == 1) f |= 1 << 14; }
            if (s.wallT >= 0f) { f |= 8; if (s.wallClimb) f |= 1 << 13; else if (s.wallSide > 0) f |= 1 << 12; }
            if (s.alive) f |= 16;
            if (s.slot == 1) f |= 32;      // ranged
            if (s.melee == 1) f |= 64;
            if (s.atkT >= 0f) { f |= 128; if (s.atkKind == 1) f |= 256; }
            if (s.stunT > 0f) f |= 512;    // stunned
            if (s.reloadT >= 0f) f |= 1024;
            if (s.flipT >= 0f) f |= 2048;
            return f;
        }

        /// <summary>
        /// Smoothstep curve: 0 maps to 0, 0.5 to 0.5 and 1 to 1, with a gentle start and finish.
        /// </summary>
        static float Ease(float u) { return u * u * (3f - 2f * u); }

        void AnimateBody(Duelist s, float dt)
        {
            // Without a built visual or model there is nothing to pose.
            if (s.vis == null || s.m == null) return;
            // Arms are rebuilt when the melee variant differs from the one the arms were built
            // for.
            if (s.armsBuilt != s.melee) RebuildArms(s);
            ShowArms(s);
            if (s.hitFlash > 0f) s.hitFlash -= dt;

            if (!s.alive)
            {
                s.deadT += dt;
                // The body tips back over 0.45 s, with k squared so the fall speeds up.
                float k = Mathf.Clamp01(s.deadT / 0.45f);
                s.vis.localRotation = Quaternion.Euler(-85f * k * k, s.bodyYaw, 0f);
                // After 1.6 s the body sinks 0.6 units over 1.2 s. For example, at deadT 2.2 it
                // has sunk 0.5 × 0.6 = 0.3.
                s.vis.localPosition = new Vector3(0f, -Mathf.Clamp01((s.deadT - 1.6f) / 1.2f) * 0.6f + 0.12f * k, 0f);
                // The visual is hidden once 2.8 s have passed after death.
                bool vis_ = s.deadT < 2.8f;
                if (s.vis.gameObject.activeSelf != vis_) s.vis.gameObject.SetActive(vis_);
                return;
            }
            // Re-shows the visual after respawn.
            if (!s.vis.gameObject.activeSelf) s.vis.gameObject.SetActive(true);

            float faceYaw = s.yaw;
            bool onWall = s.wallT >= 0f;
            // Sliding along a wall faces the travel direction; climbing faces into the wall,
            // opposite its normal.
            if (onWall && !s.wallClimb && s.wallAlong.sqrMagnitude > 0.01f)
                faceYaw = Mathf.Atan2(s.wallAlong.x, s.wallAlong.z) * Mathf.Rad2Deg;
            else if (onWall && s.wallClimb)
                faceYaw = Mathf.Atan2(-s.wallN.x, -s.wallN.z) * Mathf.Rad2Deg;
            // Exponential smoothing that doesn't depend on frame rate. At dt = 1/60 off the wall
            // it closes about 31% of the gap per frame (1 - e^-0.367).
            s.bodyYaw = Mathf.LerpAngle(s.bodyYaw, faceYaw, 1f - Mathf.Exp(-dt * (onWall ? 16f : 22f)));
            var yawQ = Quaternion.Euler(0f, s.bodyYaw, 0f);

            // Rolls turn about a point 0.9 units up, near the body's centre, rather than the feet.
            Vector3 pivot = Vector3.up * 0.9f;
            Quaternion roll = Quaternion.identity;
            Vector3 rollOff = Vector3.zero;

            // Only one roll applies per frame, in this priority: flip, dash, wall run, climb,
            // counter strike, spin step, stun. A flip is a full forward somersault over 0.42 s.
            if (s.flipT >= 0f)
            {
                float f = Mathf.Clamp01(s.flipT / 0.42f);
                roll = Quaternion.AngleAxis(360f * Ease(f), Vector3.right);
            }
            else if (s.dashT >= 0f && s.dashLen > 0f)
            {
                float u = Mathf.Clamp01(s.dashT / s.dashLen);
                var a = s.dashLocal;
                if (s.dashKind == 1)
                {
                    // A kind-1 dash spins about the vertical axis, with its direction set by the
                    // sign of the sideways input.
                    float sgn = a.x < 0f ? 1f : -1f;
                    roll = Quaternion.AngleAxis(360f * Ease(u) * sgn, Vector3.up);
                }
                else if (Mathf.Abs(a.x) > Mathf.Abs(a.y))
                {
                    roll = Quaternion.AngleAxis(-Mathf.Sign(a.x) * 360f * Ease(u), Vector3.forward);
                    rollOff.y -= 0.25f * Mathf.Sin(u * Mathf.PI);
                }
                else if (a.y < 0f)
                {
                    roll = Quaternion.AngleAxis(-360f * Ease(u), Vector3.right);
                    rollOff.y += 0.2f * Mathf.Sin(u * Mathf.PI);
                }
                else
                {
                    // A forward dash only leans the body, up to 28° at mid-dash.
                    roll = Quaternion.Euler(28f * Mathf.Sin(u * Mathf.PI), 0f, 0f);
                }
            }
            else if (onWall && !s.wallClimb)
            {
                roll = Quaternion.Euler(0f, 0f, -s.wallSide * 24f);
            }
            else if (onWall)
            {
                roll = Quaternion.Euler(-12f, 0f, 0f);
            }
            else if (s.atkT >= 0f && s.atkKind == 1)
            {
                roll = Quaternion.Euler(30f, 0f, 0f);
            }
            else if (s.atkT >= 0f && s.melee == 1 && s.atkStep == 4)
            {
                float u = Mathf.Clamp01(s.atkT / Mathf.Max(0.05f, s.atkLen));
                roll = Quaternion.AngleAxis(-360f * Ease(u), Vector3.up);
            }
            else if (s.stunT > 0f)
            {
                roll = Quaternion.Euler(Mathf.Sin(Time.time * 18f) * 6f - 10f, 0f, Mathf.Cos(Time.time * 14f) * 8f);
            }

            var total = yawQ * roll;
            // Offsetting by pivot minus the rotated pivot keeps the pivot point fixed. A yaw-only
            // rotation leaves the up-axis pivot unchanged, giving an offset of zero.
            s.vis.localPosition = pivot - total * pivot + rollOff;
            s.vis.rotation = total;

            var model = s.m;
            float spd = s.animSpeed;
            bool fall = !s.grounded && !onWall;
            // The walk cycle advances only above speed 0.4, and faster at higher speed.
            s.animT += dt * (spd > 0.4f ? 2.4f + spd * 0.95f : 0f);
            // The stride is zero in the air and full from speed 4 upward; legs swing up to ±44°.
            float stride = fall ? 0f : Mathf.Clamp01(spd / 4f);
            float bob = Mathf.Sin(s.animT) * 44f * stride;

            if (model.hips != null)
                model.hips.localPosition = new Vector3(0f, model.hipsY + Mathf.Abs(Mathf.Cos(s.animT)) * 0.05f * stride - (s.guard ? 0.08f : 0f), 0f);

            // Legs are tucked in the air, more during a flip.
            float upLeg = fall ? (s.flipT >= 0f ? 70f : 28f) : 0f;
            if (model.legL != null) model.legL.localRotation = Quaternion.Euler(bob - upLeg * 1.1f, 0f, 0f);
            if (model.legR != null) model.legR.localRotation = Quaternion.Euler(-bob - upLeg * 0.6f, 0f, 0f);

            float pitchC = Mathf.Clamp(s.pitch, -70f, 70f);
            // The lean reaches its 1.3 cap at about speed 10.9 (8.4 × 1.3), and is weaker in the
            // air.
            float lean = Mathf.Clamp(spd / 8.4f, 0f, 1.3f) * (s.grounded ? 10f : 4f);
            float twist = 0f;
            float torsoP = pitchC * 0.25f + lean;

            // ---- arms & weapons ----
            float hk = s.atkT >= 0f ? Mathf.Clamp01(s.atkT / Mathf.Max(0.05f, s.atkLen)) : 0f;
            float elaps = Ease(Mathf.Clamp01(hk * 1.6f));
            Quaternion r1, r2;
            if (s.slot == 1)
            {
                // shotgun held up: kick right after a shot, pump while reloading
                float kick = Mathf.Clamp01(1f - (Time.time - s.lastShotT) / 0.25f);
                if (s.puppet) kick = 0f;
                float pump = s.reloadT >= 0f ? (Mathf.Sin(Time.time * 14f) * 8f - 20f) : 0f;
                r1 = Quaternion.Euler(-86f + pitchC * 0.8f - kick * 28f + pump, 6f, 0f);
                r2 = Quaternion.Euler(-78f + pitchC * 0.8f - kick * 20f, -38f, 0f);
                twist = -12f;
            }
            else if (s.guard)
            {
                r1 = Quaternion.Euler(-92f + pitchC * 0.3f, 0f, 62f);
                r2 = Quaternion.Euler(-80f, 0f, -52f);
                torsoP += 6f;
            }
            else if (s.atkT >= 0f && s.atkKind == 1)
            {
                // counter dash strike: both arms sweep from overhead to the front
                var k2 = Ease(hk);
                r1 = Quaternion.Euler(Mathf.Lerp(-200f, -40f, k2), 0f, 0f);
                r2 = Quaternion.Euler(Mathf.Lerp(-190f, -50f, k2), 0f, 0f);
                torsoP += Mathf.Lerp(-12f, 26f, k2);
            }
            else if (s.atkT >= 0f && s.melee == 0)
            {
                // katana combo: two wide slashes, then an overhead cut
                if (s.atkStep == 1)
                {
                    twist = Mathf.Lerp(55f, -65f, elaps);
                    r1 = Quaternion.Euler(-88f, 0f, Mathf.Lerp(-30f, 40f, elaps));
                }
                else if (s.atkStep == 2)
                {
                    twist = Mathf.Lerp(-60f, 60f, elaps);
                    r1 = Quaternion.Euler(-100f, 0f, Mathf.Lerp(50f, -40f, elaps));
                }
                else
                {
                    twist = 0f;
                    r1 = Quaternion.Euler(Mathf.Lerp(-195f, -30f, elaps), 0f, 0f);
                    torsoP += Mathf.Lerp(-10f, 22f, elaps);
                }
                r2 = Quaternion.Euler(-30f - elaps * 20f, 0f, -20f);
            }
            else if (s.atkT >= 0f)
            {
                // alternating punches; the spin step spreads both arms
                float bounce = Mathf.Sin(Mathf.Clamp01(hk * 1.3f) * Mathf.PI);
                // Step 4 spreads both arms to match the spin roll chosen above.
                if (s.atkStep == 4)
                {
                    r1 = Quaternion.Euler(-90f, 0f, 80f);
                    r2 = Quaternion.Euler(-90f, 0f, -80f);
                }
                else if (s.atkStep % 2 == 1)
                {
                    r1 = Quaternion.Euler(-30f - bounce * 75f, 0f, -10f);
                    r2 = Quaternion.Euler(-40f, 0f, -18f);
                    twist = -bounce * 25f;
                }
                else
                {
                    r2 = Quaternion.Euler(-30f - bounce * 75f, 0f, 10f);
                    r1 = Quaternion.Euler(-40f, 0f, 18f);
                    twist = bounce * 25f;
                }
            }
            else if (onWall && !s.wallClimb)
            {
                r1 = Quaternion.Euler(-20f + bob * 0.4f, 0f, s.wallSide > 0 ? 70f : 10f);
                r2 = Quaternion.Euler(-20f - bob * 0.4f, 0f, s.wallSide < 0 ? -70f : -10f);
            }
            else if (fall)
            {
                // jump pose: arms out
                r1 = Quaternion.Euler(-40f, 0f, 35f);
                r2 = Quaternion.Euler(-40f, 0f, -35f);
            }
            else
            {
                r1 = s.melee == 0 ? Quaternion.Euler(-35f + pitchC * 0.3f + bob * 0.3f, 0f, 0f) : Quaternion.Euler(-45f + bob * 0.4f, 0f, 8f);
                r2 = Quaternion.Euler(-bob * 0.8f - (s.melee == 1 ? 30f : 0f), 0f, s.melee == 1 ? -8f : 0f);
            }
            if (model.torso != null) model.torso.localRotation = Quaternion.Euler(torsoP, twist, 0f);
            // The head pitches with aim and partly offsets the torso twist.
            if (model.head != null) model.head.localRotation = Quaternion.Euler(pitchC * 0.5f, -twist * 0.6f, 0f);
            if (model.armR != null) model.armR.localRotation = r1;
            if (model.armL != null) model.armL.localRotation = r2;

            // katana trail while slashing
            if (s.atkT >= 0f && s.slot == 0 && hk > 0.15f && hk < 0.6f && s.bladeR != null && UnityEngine.Random.value < dt * 40f)
                if (me == null || (me.pos - s.pos).sqrMagnitude < 900f)
                    Fx.Mote(s.bladeR.position + s.bladeR.forward * (s.melee == 0 ? 0.8f : 0.35f), Vector3.zero,
                        Color.white, BladeGlow(s), 0.07f, 0.18f, 0f);
        }

        // ------------------------------------------------------------------ icon
        // sample(0..1, 0..1 top-down) for the hall tile: a blade pointing NE over a second,
        // crossed weapon pointing SW.
        public static Color IconSample(float u, float v)
        {
            // Transparent outside both weapons.
            var bg = new Color(0, 0, 0, 0);
            var blade = new Color(0.88f, 0.92f, 1f);
            var blade2 = new Color(0.65f, 0.95f, 1f);
            var spark = new Color(1f, 0.8f, 0.3f);
            var purp = new Color(0.4f, 0.22f, 0.55f);
            var pink = new Color(0.85f, 0.6f, 0.32f);
            var teal = new Color(0.2f, 0.18f, 0.26f);
            var tile = new Color(0.52f, 0.32f, 0.2f);
            var warm = new Color(1f, 0.6f, 0.25f);

            // blade with a highlight edge
            Seg(u, v, 0.14f, 0.86f, 0.88f, 0.12f, out float t, out float d);
            if (t > 0.3f && t < 1f)
            {
                // Full width until t = 0.92, then tapering linearly to zero at the tip.
                float w = 0.045f * (t > 0.92f ? (1f - t) / 0.08f : 1f);
                // The highlight is the inner 45% of the width, on one side of the line only.
                if (d < w * 0.45f && Side(u, v, 0.14f, 0.86f, 0.88f, 0.12f) > 0f)
                    return blade2;
                if (d < w)
                    return blade;
            }
            // guard pip
            if (t > 0.25f && t <= 0.3f && d < 0.1f)
                return spark;
            // handle wrap
            if (t >= 0f && t <= 0.25f && d < 0.05f)
            {
                // The wrap alternates stripes every 1/40 of t.
                var hh = Mathf.Repeat(t * 40f, 2f);
                return hh < 1f ? purp : Color.Lerp(purp, Color.white, 0.25f);
            }
            // second weapon — SOUTH-WEST
            Seg(u, v, 0.86f, 0.84f, 0.16f, 0.16f, out t, out d);
            // Sections along the second weapon: handle to 0.24, a guard with a warm core to 0.44,
            // then a blade with a dark centre line and dark tip past 0.94.
            if (t >= 0f && t < 0.24f && d < 0.075f)
                return tile;
            if (t >= 0.24f && t < 0.44f && d < 0.07f)
            {
                if (d < 0.02f) return warm; return teal;
            }
            if (t >= 0.44f && t <= 1f && d < 0.05f)
            {
                if (d < 0.012f) return teal;
                return t > 0.94f ? teal : pink;
            }
            return bg;
        }
    }
}
