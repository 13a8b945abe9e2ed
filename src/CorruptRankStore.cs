/*
 * Ranking file root: the current season number and the stored best-run records.
 */
using System.Collections.Generic;

namespace SelvaNex
{
    /// <summary>corruption_rank.json.</summary>
    [System.Serializable]
    public class CorruptRankStore
    {
        public int season = 1;
        public List<CorruptRankRec> list = new List<CorruptRankRec>();
    }
}
