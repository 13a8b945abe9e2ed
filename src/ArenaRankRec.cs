using System.Collections.Generic;

namespace SelvaNex
{
    /// <summary>Registro de um personagem no ranking da Arena PvP: um valor por modo
    /// (Casual / 1v1 / 2v2) em cada arranjo.</summary>
    [System.Serializable]
    public class ArenaRankRec
    {
        public string key;
        public string name;
        public int season;
        public int cls = -1;
        public long last;
        public int[] rating, best, wins, losses, draws, games;
        public List<ArenaGameRec> hist = new List<ArenaGameRec>();
    }
}
