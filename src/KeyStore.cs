using System.Collections.Generic;

namespace SelvaNex
{
    /// <summary>keys.json: todas as chaves de acesso geradas pelos GMs.</summary>
    [System.Serializable]
    public class KeyStore
    {
        public List<KeyRec> list = new List<KeyRec>();
    }
}
