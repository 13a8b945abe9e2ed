namespace SelvaNex
{
    // Post de um tópico de comunidade.
    public class CommPostRow
    {
        public int id;
        public string author;
        public long when;     // ticks UTC
        public string text;
        public bool canDel;
    }
}
