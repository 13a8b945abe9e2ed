/*
 * Root object of the saved karaoke best scores, one record each.
 */
using System.Collections.Generic;

namespace SelvaNex
{
    /// <summary>karaoke.json.</summary>
    [System.Serializable]
    public class KaraStore
    {
        public List<KaraRec> list = new List<KaraRec>();
    }
}
