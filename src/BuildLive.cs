using System.Collections.Generic;

namespace SelvaNex
{
    /// <summary>Um terreno de construção carregado no servidor e quem o acompanha.</summary>
    public class BuildLive
    {
        public BuildPlot plot;
        public readonly HashSet<uint> subs = new HashSet<uint>();
        public bool dirty;
        public double saveAt;
        public double idleSince;
    }
}
