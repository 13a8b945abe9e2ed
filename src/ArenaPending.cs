using System.Collections.Generic;

namespace SelvaNex
{
    /// <summary>Partida encontrada esperando o aceite de todos até until.</summary>
    public class ArenaPending
    {
        public int id;
        public byte mode, map;
        public double until;
        public readonly List<ArenaTicket> teamA = new List<ArenaTicket>();
        public readonly List<ArenaTicket> teamB = new List<ArenaTicket>();
        public readonly HashSet<uint> yes = new HashSet<uint>();

        /// <summary>Os grupos dos dois times, A primeiro.</summary>
        public IEnumerable<ArenaTicket> All
        {
            get
            {
                foreach (var t in teamA) yield return t;
                foreach (var t in teamB) yield return t;
            }
        }
    }
}
