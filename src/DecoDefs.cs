using System;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// CATÁLOGO DE DÉCO — definição de um tipo de decoração.
    /// </summary>
    public sealed class DecoType
    {
        public int id;
        public int cat;
        public int price;
        public string name;
        public int[] cost = new int[0];
        public int[] mats = new int[0];
        public int tool = -1;
        public int height = 1;
        public int depth = 1;
        public float[] seatOf;
        public int outN = 1;
        public float hard = 1f;
        public float seatH = -1f;   // -1 = sem assento
        public float seatZ = 0.5f;
        public string[] varCols;
        public string[] vars = { "" };
        public int[] heightOf;      // altura por opção
        public string from = "";
        public bool wall;
        public bool toggle;
        public bool ladder;
        public bool body;
        public bool full;
        public bool mirrorBit;
        public string seatLabel = "Sentar";
        public string toggleWhat = "a porta";
        public Action<DecoOut, DecoCtx> model;

        public int Vars { get { return vars.Length; } }
        /// <summary>
        /// An option outside heightOf, or no heightOf at all, falls back to the base height.
        /// </summary>
        public int Height(int var) { return heightOf == null || var < 0 || var >= heightOf.Length ? height : heightOf[var]; }
        /// <summary>
        /// Part count is the larger of height and depth, so a deep but low décor still gets one
        /// part per depth cell.
        /// </summary>
        public int Parts(int var) { return Mathf.Max(Height(var), depth); }
        public float Seat(int var) { return seatOf == null || var < 0 || var >= seatOf.Length ? seatH : seatOf[var]; }
        public Color VarColor(int var)
        {
            if (varCols == null || varCols.Length == 0) return Color.gray;
            // The option index is clamped to the list, so out-of-range options reuse the first or
            // last colour.
            return VoxelFactory.Hex(varCols[Mathf.Clamp(var, 0, varCols.Length - 1)]);
        }
    }

    /// <summary>
    /// Contexto de montagem de um déco: posição, valor e acesso aos vizinhos.
    /// </summary>
    public sealed class DecoCtx
    {
        public int x, yh, z;
        public int type, vr, rot, part;
        public bool open;
        public ushort val;
        public Func<int, int, int, ushort> get;
        /// <summary>
        /// With no neighbour lookup set, every neighbour reads as 0 (type 0).
        /// </summary>
        public ushort At(int dx, int dyh, int dz) { return get == null ? (ushort)0 : get(x + dx, yh + dyh, z + dz); }
        public int TypeAt(int dx, int dyh, int dz) { return BuildCore.VType(At(dx, dyh, dz)); }
        /// <summary>Vizinho em coordenada LOCAL do déco: a frente é
        /// sempre +z local, girada conforme rot.</summary>
        public ushort AtLocal(int lx, int dyh, int lz)
        {
            int dx, dz; DecoDefs.LocalDir(rot, lx, lz, out dx, out dz);
            return At(dx, dyh, dz);
        }
        /// <summary>vizinho local é do mesmo tipo e com a mesma rotação?</summary>
        public bool SameSide(int lx, int lz)
        {
            ushort v = AtLocal(lx, 0, lz);
            // Both type and rotation must match. A same-type neighbour turned another way does not
            // count as a side.
            return BuildCore.VType(v) == type && BuildCore.VRot(v) == rot;
        }
        /// <summary>vizinho liga? 'full' liga sempre; senão, mesmo grupo (diferente de 0)</summary>
        public bool Link(int dx, int dz, int group)
        {
            ushort v = At(dx, 0, dz);
            int t = BuildCore.VType(v);
            if (t == 0) return false;
            DecoType d = DecoDefs.Get(t);
            // Types without a DecoType definition link only when their shape is 0.
            if (d == null) return BuildCore.VShape(v) == 0;
            if (d.full) return true;
            // Group 0 never links, so types with no group join only through 'full'.
            return DecoDefs.LinkGroup(t) == group && group != 0;
        }
    }
}
