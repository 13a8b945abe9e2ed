using System.Collections.Generic;

namespace SelvaNex
{
    /// <summary>Uma comunidade no índice communities.json. set espelha members para consulta
    /// rápida e é refeito ao carregar.</summary>
    [System.Serializable]
    public class CommRec
    {
        public int id;
        public string name;
        public string desc;
        public int color;
        public int emblem;
        public string owner;        // chave do dono (conta|nome)
        public string ownerName;
        public int topics;
        public long created;
        public long last;
        public List<string> members = new List<string>();
        [System.NonSerialized] public HashSet<string> set = new HashSet<string>();
    }
}
