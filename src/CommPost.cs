namespace SelvaNex
{
    /// <summary>Uma mensagem de um tópico de comunidade.</summary>
    [System.Serializable]
    public class CommPost
    {
        public int id;
        public string author;
        public string authorKey;
        public string text;
        public long when;
    }
}
