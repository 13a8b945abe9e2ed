using System.Collections.Generic;

namespace SelvaNex
{
    /// <summary>communities.json: o índice de todas as comunidades.</summary>
    [System.Serializable]
    public class CommStore
    {
        public int nextId = 1;
        public List<CommRec> list = new List<CommRec>();
    }
}
