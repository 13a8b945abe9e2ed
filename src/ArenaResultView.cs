namespace SelvaNex
{
    // Resultado de uma partida da Arena PvP (rating antes/depois + MVP).
    public class ArenaResultView
    {
        public int matchId;
        public int mode;
        public int map;
        public int outcome;
        public int oldR;
        public int newR;
        public int tier;
        public int pos;
        public int mine;
        public int theirs;
        public string mvp;
        public int wins;
        public int losses;
    }
}
