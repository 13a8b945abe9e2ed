using UnityEngine;
using static SelvaNex.HiVoxel;

namespace SelvaNex
{
    /// <summary>Boca do goblin: escurece só os voxels já pintados dentro da caixa da boca (vira o vão da boca).</summary>
    public class GoblinMouth
    {
        public VG g;

        static readonly Color Dark = VoxelFactory.Hex("2a0e10");

        public Color? Gap(Vector3 p)
        {
            return g != null && g.v.ContainsKey(g.Key(p)) ? Dark : (Color?)null;
        }
    }
}
