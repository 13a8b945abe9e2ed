using System.Collections.Generic;

namespace SelvaNex
{
    /// <summary>One homestead plot: its placed items and an optional built house
    /// (house = -1 means no house; houseRot in degrees).</summary>
    [System.Serializable]
    public class PlotData
    {
        public string key;
        public string owner;
        public List<PlotItem> items = new List<PlotItem>();
        /// <summary>
        /// House -1 means no house is built on the plot.
        /// </summary>
        public int house = -1;
        public float houseX, houseZ, houseRot;
    }

    /// <summary>One cosmetic skin held in the wardrobe: item type, weapon tree,
    /// visual, rarity, level, optional set name, the designer grid and the
    /// voxel adornment.</summary>
    [System.Serializable]
    public class WardrobeSkin
    {
        public string key = "";
        public int type;
        public int wt;
        public int visual;
        public int rarity;
        public int level;
        public int look;
        /// <summary>
        /// An empty set name marks a solo skin that belongs to no set.
        /// </summary>
        public string set = "";               // "" = solo skin
        public string name = "";
        public string design = "";            // the Smithbook grid serialized
        public string adorn = "";             // voxel adornment ("x,y,z,m;...")
        /// <summary>
        /// Stored as a long, the same type PlotData would use for any 64-bit timestamp or counter.
        /// </summary>
        public long got;
    }

    /// <summary>One placed item on a plot: kind, position and rotation.</summary>
    [System.Serializable]
    public class PlotItem
    {
        public int kind;
        public float x, z, rot;
    }
}
