/*
 * Serializable root of the Arena ranking: a season number starting at 1, plus per-character
 * records.
 */
using System.Collections.Generic;

namespace SelvaNex
{
    /// <summary>arena_rank.json.</summary>
    [System.Serializable]
    public class ArenaRankStore
    {
        public int season = 1;
        public List<ArenaRankRec> list = new List<ArenaRankRec>();
    }
}
