namespace SelvaNex
{
    // Linha do ranking do karaokê.
    public class KRank
    {
        public string name;
        public int score;
        public int song;
        public int diff;
    }
}
