using System.Collections.Generic;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Arena hall mode: hands the hall's online session to the <see cref="NetGame"/>
    /// match machinery and only watches the authoritative state so the hall
    /// gets its lobby back when the match ends or the session collapses.
    /// </summary>
    public class ArenaHallMode : MonoBehaviour, IHallMode
    {
        /// <summary>Active adapter (arena sessions are one at a time).</summary>
        public static ArenaHallMode I;

        NetGame net;
        bool active;
        bool host;
        /// <summary>
        /// Together these flags ensure handlers are swapped and the match started at most once per
        /// session.
        /// </summary>
        bool started;            // host already handed control to StartOnlineMatch
        bool swapped;            // our callbacks are installed on NetGame
        System.Action savedLeft; // NetGame's session-left handler, restored on detach
        float startAt;           // host: start once everyone is seated (bounded)
        int pending = -1;        // -1 none, 0 collapse, 1 natural finish
        readonly Dictionary<long, int> teamOf = new Dictionary<long, int>();
        readonly List<long> expect = new List<long>(); // remote ids the start waits for

        public HallModeId Id { get { return HallModeId.Arena; } }
        public System.Action<bool> MatchOver { get; set; }
        public bool Active { get { return active; } }

        void Awake() { I = this; }

        /// <summary>Hand the already-established NetGame session to the real match.</summary>
        public void BeginOnline(bool isHost, string settings, IReadOnlyList<HallPlayer> roster)
        {
            // A second begin closes the previous session quietly, restoring handlers without
            // raising MatchOver.
            if (active) Finish(true, false);
            net = NetGame.I;
            var nm = NetworkManager.Singleton;
            // Without a listening transport the session is marked to collapse, and Update reports
            // it on the next frame.
            if (net == null || nm == null || !nm.IsListening)
            {
                // No transport: nothing to swap; finish on the next update.
                swapped = false;
                active = true;
                pending = 0;
                return;
            }
            host = isHost;
            int teams = Mathf.Clamp(HallModes.OptInt(settings, "team", 1), 1, 2);
            int bots = Mathf.Clamp(HallModes.OptInt(settings, "bot", 1), 0, 2);
            teamOf.Clear();
            expect.Clear();
            ulong me = isHost ? 0UL : nm.LocalClientId;
            if (roster != null)
                foreach (var h in roster)
                {
                    if (h == null || h.bot) continue;
                    // Teams come from seat parity, so seats 0, 2, 4... are team 0 and odd seats
                    // team 1.
                    teamOf[(long)h.clientId] = Mathf.Abs(h.seat) % 2;
                    // Only remote humans are awaited; the local player and bots are already
                    // present.
                    if (h.clientId != me) expect.Add((long)h.clientId);
                }
            net.UseHallSession(isHost, teams == 2 ? MatchMode.TeamOnlineArena
                                                  : MatchMode.OnlineArena, bots);
            net.arenaMap = ParseMap(settings);
            int myTeam;
            // The local player's team is applied right away so it shows before the host's roster
            // arrives.
            if (teamOf.TryGetValue(NetSync.LocalId, out myTeam))
                foreach (var pi in net.roster)
                    if (pi.id == NetSync.LocalId) pi.team = myTeam;
            // The previous session-left handler is saved so Finish can put it back.
            savedLeft = net.onLeftSession;
            net.onLeftSession = OnNetLeft;
            net.onHallLeave = OnNetLeave;
            net.onHallBack = OnHostBack;
            swapped = true;
            active = true;
            started = false;
            pending = -1;
            // The host waits at most six seconds for expected players before starting anyway.
            startAt = Time.unscaledTime + 6f;
        }

        /// <summary>Map picked for the offline arena.</summary>
        public static int OfflineMap;

        public void BeginOffline(string settings, IReadOnlyList<HallPlayer> roster)
        {
            OfflineMap = ParseMap(settings);
            var gh = GameHall.I;
            if (gh != null && gh.onArenaOffline != null) gh.onArenaOffline();
        }

        static int ParseMap(string settings)
        {
            return Mathf.Clamp(HallModes.OptInt(settings, "map", 0), -1, 3);
        }

        public void PlayerLeft(ulong clientId) { }

        // ----- session lifecycle hooks (NetGame / NetSync) -----

        void OnNetLeft()
        {
            // The first reason recorded wins; a later event never overwrites a pending one.
            if (active && pending < 0) pending = 1;
        }

        void OnNetLeave()
        {
            if (!active) return;
            var mm = MatchManager.I;
            // Leaving mid-match counts as a collapse, while leaving from the lobby or match end
            // counts as a normal return.
            bool matchLive = mm != null && mm.state != MatchManager.State.Idle
                                        && mm.state != MatchManager.State.MatchEnd;
            pending = matchLive ? 0 : 1;
        }

        void OnHostBack()
        {
            if (active) pending = 1;
        }

        static bool Alive(bool asHost)
        {
            var nm = NetworkManager.Singleton;
            return nm != null && nm.IsListening && (asHost || nm.IsConnectedClient);
        }

        void Update()
        {
            if (!active) return;
            if (pending >= 0)
            {
                // pending is cleared before Finish runs, so each event is handled only once.
                int p = pending;
                pending = -1;
                Finish(p == 1, true);
                return;
            }
            // A lost transport, or for a client a lost connection, ends the session as a collapse.
            if (net == null || !Alive(host)) { Finish(false, true); return; }
            if (host && !started)
            {
                // Wait for every expected player (bounded by startAt), then apply the
                // hall teams to the roster and start the match.
                bool all = true;
                for (int i = 0; i < expect.Count && all; i++)
                {
                    bool here = false;
                    foreach (var info in net.roster)
                        if (info.id == expect[i]) { here = true; break; }
                    if (!here) all = false;
                }
                // Hall teams override the roster and are broadcast before the match starts, so
                // every peer sees the same teams.
                if (all || Time.unscaledTime >= startAt)
                {
                    started = true;
                    foreach (var info in net.roster)
                    {
                        int t;
                        if (teamOf.TryGetValue(info.id, out t)) info.team = t;
                    }
                    net.SendRoster();
                    net.StartOnlineMatch();
                }
            }
        }

        void Finish(bool back, bool notify)
        {
            // Finish is idempotent: after the first call active is false and later calls return.
            if (!active) return;
            active = false;
            if (net != null && swapped)
            {
                swapped = false;
                // Restore NetGame's handlers and detach from the hall session.
                net.onLeftSession = savedLeft;
                net.onHallLeave = null;
                net.onHallBack = null;
                net.HallDetach();
            }
            savedLeft = null;
            if (!notify) return;
            // The lobby is kept only for a normal end while the connection is still alive.
            bool keep = back && Alive(host);
            var over = MatchOver;
            if (over != null) over(keep);
        }

        void OnDestroy()
        {
            // Destruction detaches silently, without raising MatchOver.
            if (active) Finish(false, false);
        }
    }
}
