/*
 * MatchConfig holds one match's setup, and its properties derive team size, a second local player
 * and online play from the mode. FighterResult holds one fighter's stats.
 */
namespace SelvaNex
{
    /// <summary>Everything one match needs to boot.</summary>
    public class MatchConfig
    {
        public MatchMode mode;
        public int p1Weapon;
        public int p2Weapon = 1;
        public int arenaMap;
        public int botDifficulty = 1;
        public int roundsToWin = 2;   // best of 3

        /// <summary>
        /// Only the three 2v2 modes give teams of two; every other mode gives one.
        /// </summary>
        public int TeamSize => mode == MatchMode.Team2v2Bot || mode == MatchMode.Team2v2Local || mode == MatchMode.Online2v2 ? 2 : 1;
        public bool HasP2 => mode == MatchMode.Duel1v1Local || mode == MatchMode.Team2v2Local;
        public bool IsOnline => mode == MatchMode.Online1v1 || mode == MatchMode.Online2v2;
    }

    public class FighterResult
    {
        public string name;
        public int team;
        public bool human;
        public int humanIndex;
        public int weaponId;
        public float damage;
        public int kills;
        /// <summary>
        /// The owner field starts at -1 until it is assigned.
        /// </summary>
        public long owner = -1;
    }
}
