namespace SelvaNex
{
    // Uma partida do histórico da Arena PvP.
    public class ArenaHistRow
    {
        public long when;      // ticks UTC
        public int mode;
        public int map;
        public int outcome;    // 1 vitória, 2 empate, resto derrota
        public int delta;
        public int rating;
        public int sa;
        public int sb;
        public string mates;
        public string foes;
        public string date;    // data formatada, cacheada ao desenhar
    }
}
