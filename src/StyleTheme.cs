/*
 * Holds a named colour set of metal, trim, glow and grip, each parsed from a hex string.
 */
using UnityEngine;

namespace SelvaNex
{
    public struct StyleTheme
    {
        public string name;
        public Color metal, trim, glow, grip;
        public StyleTheme(string n, string m, string t, string g, string gr)
        { name = n; metal = VoxelFactory.Hex(m); trim = VoxelFactory.Hex(t);
          glow = VoxelFactory.Hex(g); grip = VoxelFactory.Hex(gr); }
    }
}
