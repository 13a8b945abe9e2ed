using System.Collections.Generic;

namespace SelvaNex
{
    /// <summary>Tópico do fórum de uma comunidade; o primeiro post é o que abre o tópico.</summary>
    [System.Serializable]
    public class CommTopic
    {
        public int id;
        public string title;
        public string author;
        public string authorKey;
        public long created;
        public long last;
        public bool pinned;
        public int nextPost = 1;
        public List<CommPost> posts = new List<CommPost>();
    }
}
