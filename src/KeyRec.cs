namespace SelvaNex
{
    /// <summary>Uma chave de acesso aos testes (keys.json): quem gerou, quando e quem usou.</summary>
    [System.Serializable]
    public class KeyRec
    {
        public string key;
        public string kind;        // "alpha", "founder"...
        public string createdBy;
        public long created;
        public string usedBy;      // vazio = livre
        public long usedAt;
    }
}
