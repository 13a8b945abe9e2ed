/*
 * Root object of the saved guild list, holding every guild record.
 */
using System.Collections.Generic;

namespace SelvaNex
{
    /// <summary>guilds.json.</summary>
    [System.Serializable]
    public class GuildStore
    {
        public List<GuildRec> list = new List<GuildRec>();
    }
}
