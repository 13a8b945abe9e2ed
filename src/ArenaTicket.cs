using System.Collections.Generic;

namespace SelvaNex
{
    /// <summary>Um grupo na fila da Arena: o líder e os colegas, a média de rating do grupo no
    /// modo e desde quando espera (SecNow).</summary>
    public class ArenaTicket
    {
        public byte mode;
        public uint leader;
        public double since;
        public float avg;
        public readonly List<uint> ids = new List<uint>();
    }
}
