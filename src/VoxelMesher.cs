/*
 * Turns one 16×16×128 chunk of block ids into three vertex lists, reading the eight surrounding
 * chunks so that faces on chunk borders are culled correctly. Build walks every cell of the centre
 * chunk, asks Lookup for the neighbour in each of the six directions, and sends each surviving
 * face to the water, glow or lit output. Lit faces first get per-corner ambient occlusion from
 * CornerAO, then Face appends the quad. FaceCorners sets the corner order that Face, CornerAO
 * (through Corners) and Torch all use, so AO entry i always matches the vertex Face emits at start
 * + i. Data.Fill then copies a Part into a Unity Mesh.
 */
using System.Collections.Generic;
using Unity.Collections;
using UnityEngine;
using UnityEngine.Rendering;

namespace SelvaNex
{
    /// Builds a chunk's vertex-colored meshes: lit solid faces, glowing faces and water faces.
    /// Only faces next to non-opaque blocks are emitted; torches render as thin posts.
    public static class VoxelMesher
    {
        /// <summary>
        /// CS is the chunk's width and depth in cells and H its height; chunk arrays hold CS*CS*H
        /// entries indexed x + CS*(z + CS*y).
        /// </summary>
        const int CS = 16, H = 128;
        /// <summary>
        /// Face directions in a fixed order that every per-face index f follows: 0 up, 1 down, 2
        /// +x, 3 -x, 4 +z, 5 -z.
        /// </summary>
        static readonly Vector3Int[] Dirs =
        {
            new(0, 1, 0), new(0, -1, 0), new(1, 0, 0), new(-1, 0, 0), new(0, 0, 1), new(0, 0, -1)
        };
        /// <summary>
        /// Brightness multiplier per face, making top faces brightest and bottom faces darkest.
        /// </summary>
        static readonly float[] Shade = { 1f, 0.62f, 0.86f, 0.80f, 0.9f, 0.76f }; // up,down,+x,-x,+z,-z
        /// <summary>
        /// Color factor per AO level: level 0, the most enclosed corner, halves the color, and
        /// level 3 leaves it unchanged.
        /// </summary>
        static readonly float[] AoK = { 0.50f, 0.68f, 0.84f, 1f };

        /// Vertex positions, normals, colors and triangle indices of one mesh.
        public class Part
        {
            /// <summary>
            /// v, n and c each grow by four entries per quad and stay the same length; t grows by
            /// six indices per quad, each pointing into v.
            /// </summary>
            public readonly List<Vector3> v = new(), n = new();
            public readonly List<Color32> c = new();
            public readonly List<int> t = new();
        }

        /// Output of one Build call.
        public class Data
        {
            /// <summary>
            /// Build fills all three parts, and each can be copied into its own Mesh with Fill.
            /// </summary>
            public readonly Part lit = new(), glow = new(), water = new();
            /// Copies a Part into a Mesh.
            public void Fill(Part p, Mesh m)
            {
                // Clearing first means an empty Part leaves the mesh empty instead of keeping
                // geometry from an earlier fill.
                m.Clear();
                if (p.v.Count == 0) return;
                m.SetVertices(p.v); m.SetNormals(p.n); m.SetColors(p.c);
                m.SetTriangles(p.t, 0);
                m.RecalculateBounds();
            }
        }

        /// <summary>
        /// Resolves block ids for coordinates relative to the centre chunk, reaching at most one
        /// chunk beyond it on x and z.
        /// </summary>
        sealed class Lookup
        {
            /// <summary>
            /// Nine chunk arrays ordered by z then x, at index cz*3 + cx, with the centre chunk at
            /// 4.
            /// </summary>
            public byte[][] nb;

            public byte At(int x, int y, int z)
            {
                // Outside the vertical range no array is read: below the chunk the result is id
                // 16, above it id 0.
                if (y < 0) return 16;
                if (y >= H) return 0;
                // cx and cz pick the neighbour column: 0 for negative coordinates, 2 for CS or
                // more, 1 inside; offsets larger than one chunk would index out of range.
                int cx = x < 0 ? 0 : x >= CS ? 2 : 1;
                int cz = z < 0 ? 0 : z >= CS ? 2 : 1;
                byte[] chunk = nb[cz * 3 + cx];
                // A missing neighbour chunk reports id 3 for every cell.
                if (chunk == null) return 3;
                // Example: x = -1 selects cx = 0, giving lx = -1 + 16 = 15, the last column of the
                // chunk on that side; x = 16 gives cx = 2 and lx = 0.
                int lx = x - (cx - 1) * CS, lz = z - (cz - 1) * CS;
                return chunk[lx + CS * (lz + CS * y)];
            }

            /// <summary>
            /// Serves as the AO test: a glowing block never counts as occluding, even when opaque,
            /// so it never darkens neighbouring corners.
            /// </summary>
            public bool Occludes(int x, int y, int z)
            {
                byte b = At(x, y, z);
                return VoxelBlocks.IsOpaque(b) && !VoxelBlocks.Glow[b];
            }
        }

        /// <summary>
        /// nb must hold nine chunk arrays with the chunk being meshed at index 4; ccx and ccz are
        /// its chunk coordinates, used only to form world coordinates for FaceColor.
        /// </summary>
        public static Data Build(byte[][] nb, int ccx, int ccz)
        {
            Lookup lu = new() { nb = nb };
            var d = new Data();
            byte[] own = lu.nb[4];
            var ao = new int[4];
            for (int y = 0; y < H; y++)
            {
                for (int z = 0; z < CS; z++)
                {
                    for (int x = 0; x < CS; x++)
                    {
                        byte id = own[x + CS * (z + CS * y)];
                        if (id == 0) continue;
                        int wx = ccx * CS + x, wz = ccz * CS + z;
                        // Id 8 goes only to the water part, with no AO or shading and a fixed
                        // translucent color.
                        if (id == 8)
                        {
                            for (int f = 0; f < 6; f++)
                            {
                                // Bottom faces are never emitted for this id.
                                if (f == 1) continue;
                                var dd = Dirs[f];
                                byte nbk = lu.At(x + dd.x, y + dd.y, z + dd.z);
                                // A neighbour of the same id, an opaque block or id 7 hides the
                                // face.
                                if (nbk == 8 || VoxelBlocks.IsOpaque(nbk) || nbk == 7) continue;
                                // Side faces appear only against id 0, while the top face appears
                                // against any remaining neighbour.
                                if (f == 0 || nbk == 0)
                                {
                                    // At y = 40, a top face with id 0 above it is dropped.
                                    if (f == 0 && y == 40 && nbk == 0) continue;
                                    // The top face is drawn at height 0.88 instead of 1, because
                                    // topY lowers its upper corners.
                                    Face(d.water, x, y, z, f, new Color(0.24f, 0.55f, 0.86f, 0.72f), null, f == 0 ? 0.88f : 1f);
                                }
                            }
                            continue;
                        }
                        bool glow = VoxelBlocks.Glow[id], leaf = VoxelBlocks.IsLeaves(id);
                        // Id 28 is drawn as Torch geometry in the glow part and skips the face
                        // loop entirely.
                        if (id == 28) { Torch(d.glow, x, y, z); continue; }
                        for (int f = 0; f < 6; f++)
                        {
                            var dd = Dirs[f];
                            byte nbk = lu.At(x + dd.x, y + dd.y, z + dd.z);
                            if (VoxelBlocks.IsOpaque(nbk)) continue;
                            // A non-opaque block next to the same id hides the shared face, so
                            // runs of such cells show no inner walls.
                            if (nbk == id && !VoxelBlocks.IsOpaque(id)) continue;
                            byte bid = id;
                            // Row passed to FaceColor: 0 for the top, 2 for the bottom, 1 for all
                            // four sides.
                            int it = f == 0 ? 0 : f == 1 ? 2 : 1;
                            Color col = VoxelBlocks.FaceColor(bid, it, wx, y, wz);
                            // Glowing blocks keep their full color, with no directional shade and
                            // no AO.
                            if (glow) { Face(d.glow, x, y, z, f, col, null, 1f); continue; }
                            // CornerAO overwrites all four entries of the shared ao array, so it
                            // must run right before each Face call that reads it.
                            CornerAO(f, x, y, z, lu.Occludes, ao);
                            col.r *= Shade[f]; col.g *= Shade[f]; col.b *= Shade[f];
                            if (leaf) col.a = 0.42f; // alpha = see-through flag
                            Face(d.lit, x, y, z, f, col, ao, 1f);
                        }
                    }
                }
            }
            return d;
        }

        /// <summary>
        /// Corner positions per face, built once from FaceCorners so that CornerAO sees the same
        /// order as Face.
        /// </summary>
        static readonly Vector3[][] Corners = MakeCorners();
        /// <summary>
        /// Unit-cube corners of face f, listed in cyclic order around the face so that (a,b,c) and
        /// (a,c,d) form the quad.
        /// </summary>
        static void FaceCorners(int f, out Vector3 a, out Vector3 b, out Vector3 c, out Vector3 d)
        {
            switch (f)
            {
                case 0: a = new Vector3(0, 1, 0); b = new Vector3(0, 1, 1); c = new Vector3(1, 1, 1); d = new Vector3(1, 1, 0); break;
                case 1: a = new Vector3(0, 0, 0); b = new Vector3(1, 0, 0); c = new Vector3(1, 0, 1); d = new Vector3(0, 0, 1); break;
                case 2: a = new Vector3(1, 0, 0); b = new Vector3(1, 1, 0); c = new Vector3(1, 1, 1); d = new Vector3(1, 0, 1); break;
                case 3: a = new Vector3(0, 0, 1); b = new Vector3(0, 1, 1); c = new Vector3(0, 1, 0); d = new Vector3(0, 0, 0); break;
                case 4: a = new Vector3(1, 0, 1); b = new Vector3(1, 1, 1); c = new Vector3(0, 1, 1); d = new Vector3(0, 0, 1); break;
                default: a = new Vector3(0, 0, 0); b = new Vector3(0, 1, 0); c = new Vector3(1, 1, 0); d = new Vector3(1, 0, 0); break;
            }
        }
        static Vector3[][] MakeCorners()
        {
            var r = new Vector3[6][];
            for (int f = 0; f < 6; f++)
            {
                FaceCorners(f, out var a, out var b, out var c, out var d);
                r[f] = new[] { a, b, c, d };
            }
            return r;
        }

        /// Classic 0..3 vertex AO from the 3 blocks touching each corner of the face.
        static void CornerAO(int f, int x, int y, int z, System.Func<int, int, int, bool> occ, int[] ao)
        {
            // For each corner, the offset along the face normal is the normal itself; along each
            // in-plane axis it is +1 if the corner sits at 1 on that axis, otherwise -1.
            var dd = Dirs[f];
            var c = Corners[f];
            for (int i = 0; i < 4; i++)
            {
                int sx = dd.x != 0 ? dd.x : c[i].x > 0.5f ? 1 : -1;
                int sy = dd.y != 0 ? dd.y : c[i].y > 0.5f ? 1 : -1;
                int sz = dd.z != 0 ? dd.z : c[i].z > 0.5f ? 1 : -1;
                bool s1, s2;
                // s1 and s2 are the two edge neighbours in the layer in front of the face, and ce
                // is the diagonal one.
                if (dd.y != 0) { s1 = occ(x + sx, y + sy, z); s2 = occ(x, y + sy, z + sz); }
                else if (dd.x != 0) { s1 = occ(x + sx, y + sy, z); s2 = occ(x + sx, y, z + sz); }
                else { s1 = occ(x + sx, y, z + sz); s2 = occ(x, y + sy, z + sz); }
                bool ce = occ(x + sx, y + sy, z + sz);
                // If both edges are blocked, the level is 0 whatever ce is; otherwise it is 3
                // minus the blocked count. Example: s1 and ce blocked with s2 open gives 3 - 2 =
                // 1, which AoK turns into 0.68.
                ao[i] = s1 && s2 ? 0 : 3 - ((s1 ? 1 : 0) + (s2 ? 1 : 0) + (ce ? 1 : 0));
            }
        }

        static void Face(Part p, int x, int y, int z, int f, Color col, int[] ao, float topY)
        {
            FaceCorners(f, out var a, out var b, out var c, out var d);
            var o = new Vector3(x, y, z);
            // A topY below 1 moves every corner at height 1 down to topY; corners at height 0 stay
            // where they are.
            if (topY < 1f)
            {
                if (a.y > 0.5f) a.y = topY;
                if (b.y > 0.5f) b.y = topY;
                if (c.y > 0.5f) c.y = topY;
                if (d.y > 0.5f) d.y = topY;
            }
            int start = p.v.Count;
            p.v.Add(o + a); p.v.Add(o + b); p.v.Add(o + c); p.v.Add(o + d);
            var n = (Vector3)Dirs[f];
            for (int i = 0; i < 4; i++)
            {
                p.n.Add(n);
                // ao == null → flat color without the AO factor
                float k = ao != null ? AoK[ao[i]] : 1f;
                p.c.Add(new Color(col.r * k, col.g * k, col.b * k, col.a));
            }
            // When corners 0 and 2 are darker in total than 1 and 3, the quad is split along the
            // 1–3 diagonal instead of 0–2. The cyclic order, and so the facing, stays the same,
            // and the shading is interpolated along the brighter pair.
            if (ao != null && ao[0] + ao[2] < ao[1] + ao[3])
            { p.t.Add(start + 1); p.t.Add(start + 2); p.t.Add(start + 3); p.t.Add(start + 1); p.t.Add(start + 3); p.t.Add(start); }
            else
            { p.t.Add(start); p.t.Add(start + 1); p.t.Add(start + 2); p.t.Add(start); p.t.Add(start + 2); p.t.Add(start + 3); }
        }

        /// <summary>
        /// Emits two axis-aligned boxes centred in the cell, each with all six faces, fixed colors
        /// and no culling against neighbours: a post 0.12 wide from 0 to 0.55, topped by a 0.2 wide
        /// box up to 0.78.
        /// </summary>
        static void Torch(Part p, int x, int y, int z)
        {
            void Box(Vector3 mn, Vector3 mx, Color col)
            {
                for (int f = 0; f < 6; f++)
                {
                    FaceCorners(f, out var a, out var b, out var c, out var dd);
                    var cs = new[] { a, b, c, dd };
                    int start = p.v.Count;
                    for (int i = 0; i < 4; i++)
                    {
                        var q = cs[i];
                        // Lerp maps each unit corner coordinate of 0 or 1 onto mn or mx, turning
                        // FaceCorners' unit cube into the box.
                        p.v.Add(new Vector3(x + Mathf.Lerp(mn.x, mx.x, q.x), y + Mathf.Lerp(mn.y, mx.y, q.y), z + Mathf.Lerp(mn.z, mx.z, q.z)));
                        p.n.Add(Dirs[f]);
                        p.c.Add(col);
                    }
                    p.t.Add(start); p.t.Add(start + 1); p.t.Add(start + 2); p.t.Add(start); p.t.Add(start + 2); p.t.Add(start + 3);
                }
            }
            Box(new Vector3(0.44f, 0, 0.44f), new Vector3(0.56f, 0.55f, 0.56f), new Color(0.42f, 0.3f, 0.18f, 1f));
            Box(new Vector3(0.4f, 0.55f, 0.4f), new Vector3(0.6f, 0.78f, 0.6f), new Color(1f, 0.78f, 0.3f, 1f));
        }
    }
}
