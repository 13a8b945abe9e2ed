using System.Collections.Generic;

namespace SelvaNex
{
    /// <summary>Melhor Ruptura de um personagem numa temporada do ranking das Corrupções.</summary>
    [System.Serializable]
    public class CorruptRankRec
    {
        public string key;
        public string name;
        public int season;
        public int tier;
        public int ms;
        public int cls = -1;
        public long when;
        public List<string> party = new List<string>();
    }
}
