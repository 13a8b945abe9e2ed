using System.Collections.Generic;
using SelvaNex;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Options for one kart race request: track, laps, items, bot skill, CC and teams.
    /// </summary>
    public class KartRaceOptions
    {
        /// <summary>Track index; -1 when none is preselected.</summary>
        public int track = -1;
        public int laps = 2;
        public bool items = true;
        /// <summary>Bot skill level.</summary>
        public int botLevel = 1;
        public int cc = 1;
        public bool online;
        public bool isHost;
        public bool battle;
        /// <summary>Team per seat (-1 for none).</summary>
        public int[] teams;
        public int totalRacers;
        public bool garage;
        /// <summary>Camera to use for the race, if any.</summary>
        public Camera cam;
    }

    /// <summary>Completion payload of a kart race.</summary>
    public class KartRaceResult
    {
        public int[] seatOrder;
        public float[] finishTimes;
        public bool completed;
        public int[] teamOrder;
        public int[] teamScore;
    }

    /// <summary>
    /// Public entry for starting, querying and aborting a kart race.
    /// </summary>
    public static class KartRace
    {
        public static bool Start(KartRaceOptions options, IReadOnlyList<HallPlayer> roster,
                                 System.Action<KartRaceResult> onDone)
        {
            // Ensure creates the mode on demand, so starting a race never requires a scene-placed
            // instance.
            return KartMode.Ensure().StartMinigame(options, roster, onDone);
        }

        public static bool Running { get { return KartMode.Active; } }

        public static void Abort()
        {
            // Abort does nothing when no race is running.
            if (KartMode.I != null && KartMode.Active) KartMode.I.Exit();
        }

        public static string[] TrackNames { get { return KartMode.TrackNames; } }
    }

}
