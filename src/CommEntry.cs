namespace SelvaNex
{
    // Linha da lista de comunidades.
    public class CommEntry
    {
        public int id;
        public string name;
        public string desc;
        public int color;     // RGB empacotado
        public int emblem;
        public string owner;
        public int members;
        public int topics;
        public bool member;
    }
}
