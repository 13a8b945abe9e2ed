/*
 * Root of the territory save: one list holding each territory record.
 */
using System.Collections.Generic;

namespace SelvaNex
{
    /// <summary>territorios.json.</summary>
    [System.Serializable]
    public class TerrFile
    {
        public List<TerrRec> list = new List<TerrRec>();
    }
}
