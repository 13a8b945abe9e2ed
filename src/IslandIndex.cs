/*
 * Root object of the island index, mapping character names to home island keys.
 */
using System.Collections.Generic;

namespace SelvaNex
{
    /// <summary>build/ilhas.json.</summary>
    [System.Serializable]
    public class IslandIndex
    {
        public List<IslandIndexRec> list = new List<IslandIndexRec>();
    }
}
