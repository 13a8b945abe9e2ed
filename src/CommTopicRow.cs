namespace SelvaNex
{
    // Tópico do fórum de uma comunidade.
    public class CommTopicRow
    {
        public int id;
        public string title;
        public string author;
        public long created;  // ticks UTC
        public long last;     // ticks UTC da última resposta
        public int replies;
        public bool pinned;
        public string lastBy;
    }
}
