/*
 * Plugs the kart race in as the host for the embedded kart minigame. After scene load it installs
 * itself on MgKartAdapter. BeginEmbedded turns the minigame setup into a hall roster with per-seat
 * teams, picks a track from the shared seed and starts KartRace. Done passes the finishing seat
 * order to the stored callback at most once.
 */
using System;
using System.Collections.Generic;
using SelvaNex;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Runs the embedded kart minigame through the kart race entry, with teams.
    /// </summary>
    public class KartMgHost : IKartMinigameHost
    {
        System.Action<int[]> finish;

        /// <summary>Registers this host with the minigame adapter when karts are available.</summary>
        [UnityEngine.RuntimeInitializeOnLoadMethod(UnityEngine.RuntimeInitializeLoadType.AfterSceneLoad)]
        private static void Register()
        {
            // Registers only when karts are available and no host is set yet, so an existing host
            // is kept.
            if (!KartMode.Available) return;
            if (SelvaNex.MgKartAdapter.Host == null)
                SelvaNex.MgKartAdapter.Host = new SelvaNex.KartMgHost();
        }

        public void BeginEmbedded(MgSetup setup, UnityEngine.Vector3 origin, System.Action<int[]> onFinish)
        {
            finish = onFinish;
            // A null setup finishes at once with an empty order.
            if (setup == null) { Done(new int[0]); return; }
            var roster = new List<HallPlayer>();
            // Holds one slot per seat 0–7; -1 means no team, and slots are filled only when
            // setup.teams is above 1.
            var seatTeam = new int[8] { -1, -1, -1, -1, -1, -1, -1, -1 };
            foreach (var p in setup.players)
            {
                if (p == null) continue;
                if (p.idx < 0 || p.idx >= 8) continue;
                // Bots get ulong.MaxValue minus their seat, for example seat 3 gives MaxValue-3,
                // so each bot id differs from the others.
                roster.Add(new HallPlayer {
                    clientId = p.bot ? (ulong.MaxValue - (ulong)p.idx) : p.owner,
                    name = p.name, look = p.look, bot = p.bot, ready = true, seat = p.idx });
                if (setup.teams > 1)
                    seatTeam[p.idx] = Mathf.Clamp(p.team, 0, SelvaNex.KartMode.TeamColors.Length - 1);
            }
            // The same seed picks the same track 0–5 on every machine.
            int track = new System.Random(setup.seed).Next(6);
            var opts = new KartRaceOptions {
                online = setup.online,
                isHost = setup.host,
                track = track,
                laps = setup.party ? 1 : 2,
                items = true,
                botLevel = 1,
                cc = 1,
                teams = seatTeam,
                totalRacers = roster.Count,
            };
            // A refused start, a null result or a null seatOrder all finish with an empty order.
            if (!KartRace.Start(opts, roster, res =>
                    Done(res != null && res.seatOrder != null ? res.seatOrder : new int[0])))
                Done(new int[0]);
        }

        public void AbortEmbedded()
        {
            finish = null;
            if (KartRace.Running) KartRace.Abort();
        }

        void Done(int[] order)
        {
            // Clears the callback before calling it, so a second Done, or one after AbortEmbedded,
            // calls nothing; exceptions from the callback are logged rather than thrown.
            var f = finish;
            finish = null;
            try { if (f != null) f(order); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }
}
