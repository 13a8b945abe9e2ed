using System.Collections.Generic;

namespace SelvaNex
{
    /// <summary>Um estoque: itens (kind*100000+idx) em k e as quantidades em n, na mesma ordem.</summary>
    [System.Serializable]
    public class StoreRec
    {
        public string key;
        public List<int> k = new List<int>();
        public List<int> n = new List<int>();
    }
}
