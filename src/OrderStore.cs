/*
 * Keeps every purchase order in one serializable list, wrapping them for purchases.json.
 */
using System.Collections.Generic;

namespace SelvaNex
{
    /// <summary>purchases.json.</summary>
    [System.Serializable]
    public class OrderStore
    {
        /// <summary>
        /// Starts empty, so a freshly built store holds no orders instead of null.
        /// </summary>
        public List<OrderRec> list = new List<OrderRec>();
    }
}
