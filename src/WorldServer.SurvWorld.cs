using System.Collections.Generic;

namespace SelvaNex
{
    public partial class WorldServer
    {
        /// <summary>Um Mundo Survival carregado: a semente, o que os jogadores mudaram (diff) e
        /// quando cada bloco volta (regrow, segundos Unix). Salvo em survival/*.svw.</summary>
        public class SurvWorld
        {
            public string key;
            public int seed, gen;
            public string ownerKey, ownerName;
            public bool open, guild;
            public readonly List<string> allow = new List<string>();
            public readonly Dictionary<int, byte> diff = new Dictionary<int, byte>();
            public readonly Dictionary<int, long> regrow = new Dictionary<int, long>();
            public readonly List<uint> subs = new List<uint>();
            public bool dirty;
            public double saveAt, idleSince;
        }
    }
}
