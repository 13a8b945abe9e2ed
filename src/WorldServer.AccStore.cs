using System;
using System.Collections.Generic;

namespace SelvaNex
{
    public partial class WorldServer
    {
        /// <summary>accounts.json: todas as contas do servidor.</summary>
        [Serializable] class AccStore
        {
            public List<Acc> list = new List<Acc>();
        }
    }
}
