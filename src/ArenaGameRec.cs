namespace SelvaNex
{
    /// <summary>Uma partida no histórico de um personagem da Arena PvP (as últimas 20).</summary>
    [System.Serializable]
    public class ArenaGameRec
    {
        public long when;
        public int mode, map;
        public int outcome;        // 0 derrota, 1 vitória, 2 empate, 3 desistência
        public int delta, rating;
        public int sa, sb;         // placar: o time dele primeiro
        public string mates, foes;
    }
}
