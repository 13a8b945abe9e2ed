/*
 * Wraps the list of StoreRec entries as one serializable object.
 */
using System.Collections.Generic;

namespace SelvaNex
{
    /// <summary>estoques.json.</summary>
    [System.Serializable]
    public class StoreFile
    {
        public List<StoreRec> list = new List<StoreRec>();
    }
}
