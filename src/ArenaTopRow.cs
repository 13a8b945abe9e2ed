namespace SelvaNex
{
    // Linha do ranking da Arena PvP, como o servidor envia.
    public class ArenaTopRow
    {
        public string name;
        public string tag;
        public int rating;
        public int wins;
        public int losses;
        public int tier;
        public int cls = -1;   // -1 = sem classe
    }
}
