/*
 * DecoOut turns decoration shapes given in sixteenth-of-a-block units into boxes, quads and
 * lights. It rotates each shape by quarter turns about the unit cell's vertical centre line and
 * then offsets it by origin. When list is set, each box-producing call appends a tagged DecoBox
 * and returns before touching any mesh, and collision boxes and lights are skipped. Otherwise
 * output goes to the render, collision, glass or waving builders and to lights. Callers set
 * origin, rot, jit and the targets before drawing. The waving path also fills three per-vertex
 * lists that must stay aligned with tw.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    // ---------------- Parametric decor -----------------
    // Each decoration is a small C# function that emits METERED boxes through
    // DecoOut into either chunk part-meshers or a flat box list (preview).
    // Rotation is folded into the coords (rot*90 about Y).
    public sealed class DecoOut
    {
        /// <summary>visual mesh</summary>
        public WorldGen.MB render;
        /// <summary>collision mesh</summary>
        public WorldGen.MB col;
        /// <summary>translucent hull mesh</summary>
        public WorldGen.MB glass;
        /// <summary>translucent waving mesh</summary>
        public WorldGen.MB tw;
        /// <summary>
        /// Filled only by L, and only when list is null.
        /// </summary>
        public List<DecoLight> lights;
        /// <summary>preview box list</summary>
        public List<DecoBox> list;
        /// <summary>
        /// Added after rotation, so rotation always pivots inside the unit cell at (0.5, 0.5) in x
        /// and z, never around the world origin.
        /// </summary>
        public Vector3 origin;
        /// <summary>0..3 rotates coords by rot*90 about Y</summary>
        public int rot;
        /// <summary>brightness offset added to every channel</summary>
        public float jit;
        /// <summary>
        /// One sixteenth: a coordinate of 16 spans a full unit, so x = 8 maps to 0.5.
        /// </summary>
        const float U = 0.0625f;

        /// <summary>
        /// Quarter-turn rotation of a point in the unit cell with y untouched; r &amp; 3 wraps any
        /// integer, so -1 behaves as 3. Example for r = 1: (0.25, y, 0) becomes (0, y, 0.75).
        /// </summary>
        public static Vector3 RotP(Vector3 p, int r)
        {
            switch (r & 3)
            {
                case 1: return new Vector3(p.z, p.y, 1f - p.x);
                case 2: return new Vector3(1f - p.x, p.y, 1f - p.z);
                case 3: return new Vector3(1f - p.z, p.y, p.x);
                default: return p;
            }
        }
        /// <summary>
        /// Both corners are scaled and rotated separately, so a may no longer be the low corner.
        /// With rot 2, x 0..4 becomes 1 and 0.75, and Min/Max restore a as the minimum.
        /// </summary>
        void Corners(float x0, float y0, float z0, float x1, float y1, float z1, out Vector3 a, out Vector3 b)
        {
            var p = RotP(new Vector3(x0 * U, y0 * U, z0 * U), rot);
            var q = RotP(new Vector3(x1 * U, y1 * U, z1 * U), rot);
            a = Vector3.Min(p, q) + origin;
            b = Vector3.Max(p, q) + origin;
        }
        /// <summary>
        /// Adds jit to each colour channel, clamped to 0..1, and keeps alpha; a zero offset returns
        /// the colour untouched.
        /// </summary>
        Color J(Color c)
        {
            if (jit == 0f) return c;
            return new Color(Mathf.Clamp01(c.r + jit), Mathf.Clamp01(c.g + jit), Mathf.Clamp01(c.b + jit), c.a);
        }

        /// <summary>visual slab</summary>
        public void B(float x0, float y0, float z0, float x1, float y1, float z1, Color c)
        {
            // Empty or inverted extents are dropped silently; G, W, T and C apply the same rule.
            if (x1 <= x0 || y1 <= y0 || z1 <= z0) return;
            Corners(x0, y0, z0, x1, y1, z1, out var a, out var b);
            // Preview records the unjittered colour, and k = 0 tags a visual box.
            if (list != null) { list.Add(new DecoBox { a = a, b = b, c = c, k = 0 }); return; }
            if (render == null) return;
            var cc = J(c);
            BuildMesher.Box(render, a, b, cc, cc, false);
        }
        /// <summary>visual slab + hard box</summary>
        public void BC(float x0, float y0, float z0, float x1, float y1, float z1, Color c)
        {
            // In preview mode only the visual box is recorded, because C bails out when list is
            // set.
            B(x0, y0, z0, x1, y1, z1, c);
            C(x0, y0, z0, x1, y1, z1);
        }
        /// <summary>hard box (collision only)</summary>
        public void C(float x0, float y0, float z0, float x1, float y1, float z1)
        {
            // Produces nothing in preview mode or when no collision builder is attached.
            if (col == null || list != null || x1 <= x0 || y1 <= y0 || z1 <= z0) return;
            Corners(x0, y0, z0, x1, y1, z1, out var a, out var b);
            BuildMesher.Box(col, a, b, Color.white, Color.white, false);
        }
        /// <summary>translucent slab (grates)</summary>
        public void G(float x0, float y0, float z0, float x1, float y1, float z1, Color c)
        {
            if (x1 <= x0 || y1 <= y0 || z1 <= z0) return;
            Corners(x0, y0, z0, x1, y1, z1, out var a, out var b);
            // k = 1 tags grates. Unlike B, the colour is not jittered and the box is built with
            // the flag set to true.
            if (list != null) { list.Add(new DecoBox { a = a, b = b, c = c, k = 1 }); return; }
            if (render == null) return;
            BuildMesher.Box(render, a, b, c, c, true);
        }

        /// <summary>
        /// Face bits: default W draws all six faces, and Cube tests the same bits in its mask.
        /// </summary>
        const int FR = 1, FL = 2, FT = 4, FB = 8, FF = 16, FK = 32;

        /// <summary>
        /// Scales rgb but keeps alpha, so hull translucency survives shading; Sh1 instead forces
        /// alpha to 1.
        /// </summary>
        static Color Sh(Color c, float k) { return new Color(c.r * k, c.g * k, c.b * k, c.a); }

        /// <summary>
        /// flat translucent HULL box on the glass mesh (falls back to the visual
        /// mesh). Per-face so silhouette boxes can drop faces they don't need.
        /// </summary>
        public void W(float x0, float y0, float z0, float x1, float y1, float z1, Color c, int faces = FT | FB | FR | FL | FF | FK)
        {
            if (x1 <= x0 || y1 <= y0 || z1 <= z0) return;
            Corners(x0, y0, z0, x1, y1, z1, out var a, out var b);
            if (list != null) { list.Add(new DecoBox { a = a, b = b, c = c, k = 2 }); return; }
            // Falls back to the visual mesh when no glass builder exists.
            var m = glass ?? render;
            if (m == null) return;
            // per-face shade so the box still reads 3D
            GlassBox(m, a, b, c, faces);
        }
        /// <summary>
        /// One quad per set bit, shaded top 1.05, bottom 0.75, x faces 0.88 and z faces 0.95. The
        /// top shade is not clamped, so a channel of 0.96 becomes about 1.01.
        /// </summary>
        static void GlassBox(WorldGen.MB m, Vector3 a, Vector3 b, Color c, int faces)
        {
            if ((faces & FT) != 0) m.Quad(new Vector3(a.x, b.y, a.z), new Vector3(a.x, b.y, b.z), new Vector3(b.x, b.y, b.z), new Vector3(b.x, b.y, a.z), Vector3.up, Sh(c, 1.05f), false);
            if ((faces & FB) != 0) m.Quad(new Vector3(a.x, a.y, a.z), new Vector3(b.x, a.y, a.z), new Vector3(b.x, a.y, b.z), new Vector3(a.x, a.y, b.z), Vector3.down, Sh(c, 0.75f), false);
            if ((faces & FR) != 0) m.Quad(new Vector3(b.x, a.y, a.z), new Vector3(b.x, b.y, a.z), new Vector3(b.x, b.y, b.z), new Vector3(b.x, a.y, b.z), Vector3.right, Sh(c, 0.88f), false);
            if ((faces & FL) != 0) m.Quad(new Vector3(a.x, a.y, b.z), new Vector3(a.x, b.y, b.z), new Vector3(a.x, b.y, a.z), new Vector3(a.x, a.y, a.z), Vector3.left, Sh(c, 0.88f), false);
            if ((faces & FF) != 0) m.Quad(new Vector3(b.x, a.y, b.z), new Vector3(b.x, b.y, b.z), new Vector3(a.x, b.y, b.z), new Vector3(a.x, a.y, b.z), Vector3.forward, Sh(c, 0.95f), false);
            if ((faces & FK) != 0) m.Quad(new Vector3(a.x, a.y, a.z), new Vector3(a.x, b.y, a.z), new Vector3(b.x, b.y, a.z), new Vector3(b.x, a.y, a.z), Vector3.back, Sh(c, 0.95f), false);
        }

        /// <summary>translucent waving slab. mode is stored per vertex in twMode</summary>
        public void T(float x0, float y0, float z0, float x1, float y1, float z1, Color c, int mode)
        {
            if (x1 <= x0 || y1 <= y0 || z1 <= z0) return;
            Corners(x0, y0, z0, x1, y1, z1, out var a, out var b);
            if (list != null) { list.Add(new DecoBox { a = a, b = b, c = c, k = 3 }); return; }
            var m = tw;
            // Without a waving builder the slab lands on the render mesh as a translucent box, and
            // the streams receive nothing.
            if (m == null) { if (render != null) BuildMesher.Box(render, a, b, c, c, true); return; }
            var cen = (a + b) * 0.5f;
            // Phase comes from the box centre wrapped into 0 to 2π, so boxes sharing a centre wave
            // in step. A centre at (1, 0, 0) gives phase 1.37.
            var ph = Mathf.Repeat(cen.x * 1.37f + cen.y * 2.11f + cen.z * 0.73f + cen.x * cen.z * 0.013f, 6.2831855f);
            // 6 faces, each 4 verts; mode, phase and per-face brightness in parallel streams.
            void Q(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, Vector3 n, float k)
            {
                // Alpha is forced to 1 here, so c.a has no effect on waving slabs.
                m.Quad(p0, p1, p2, p3, n, new Color(c.r * k, c.g * k, c.b * k, 1f), true);
                // One entry per quad corner; the streams only line up with tw's vertices while
                // every quad on tw comes through this helper.
                for (int v = 0; v < 4; v++) { twMode.Add((byte)mode); twPhase.Add(ph); twShade.Add(k); }
            }
            Q(new Vector3(a.x, b.y, a.z), new Vector3(a.x, b.y, b.z), new Vector3(b.x, b.y, b.z), new Vector3(b.x, b.y, a.z), Vector3.up, 1.0f);
            Q(new Vector3(a.x, a.y, a.z), new Vector3(b.x, a.y, a.z), new Vector3(b.x, a.y, b.z), new Vector3(a.x, a.y, b.z), Vector3.down, 0.7f);
            Q(new Vector3(b.x, a.y, a.z), new Vector3(b.x, b.y, a.z), new Vector3(b.x, b.y, b.z), new Vector3(b.x, a.y, b.z), Vector3.right, 0.85f);
            Q(new Vector3(a.x, a.y, b.z), new Vector3(a.x, b.y, b.z), new Vector3(a.x, b.y, a.z), new Vector3(a.x, a.y, a.z), Vector3.left, 0.85f);
            Q(new Vector3(b.x, a.y, b.z), new Vector3(b.x, b.y, b.z), new Vector3(a.x, b.y, b.z), new Vector3(a.x, a.y, b.z), Vector3.forward, 0.92f);
            Q(new Vector3(a.x, a.y, a.z), new Vector3(a.x, b.y, a.z), new Vector3(b.x, b.y, a.z), new Vector3(b.x, a.y, a.z), Vector3.back, 0.92f);
        }

        /// <summary>full voxel cube; mask selects faces, band paints a top strip of band sixteenths in bandC</summary>
        public void Cube(Color top, Color side, Color bot, int mask, float band, Color bandC)
        {
            // Ignores rot and U and always spans exactly one unit from origin.
            var a = origin; var b = origin + Vector3.one;
            if (list != null)
            {
                list.Add(new DecoBox { a = a, b = b, c = side, k = 0 });
                // Preview approximates the band as a box painted in top, not bandC, grown by 0.002
                // so it covers the side box. A band of 4 starts 0.25 below the top.
                if (band > 0f) list.Add(new DecoBox { a = new Vector3(a.x - 0.002f, b.y - band * U, a.z - 0.002f), b = new Vector3(b.x + 0.002f, b.y + 0.002f, b.z + 0.002f), c = top, k = 0 });
                return;
            }
            var m = render; if (m == null) return;
            // Jitter is applied before face shading, so every face shifts by the same offset
            // first.
            top = J(top); side = J(side); bot = J(bot); bandC = J(bandC);
            // Bottom of the band strip, for example b.y minus 0.5 for band 8.
            var y1 = b.y - band * U;
            if ((mask & FT) != 0) m.Quad(new Vector3(a.x, b.y, a.z), new Vector3(a.x, b.y, b.z), new Vector3(b.x, b.y, b.z), new Vector3(b.x, b.y, a.z), Vector3.up, top, false);
            // Bottom faces get the darkest shade, 0.6 of bot.
            if ((mask & FB) != 0) m.Quad(new Vector3(a.x, a.y, a.z), new Vector3(b.x, a.y, a.z), new Vector3(b.x, a.y, b.z), new Vector3(a.x, a.y, b.z), Vector3.down, Sh1(bot, 0.6f), false);
            for (int k = 0; k < 4; k++)
            {
                // k maps 0 to +x, 1 to -x, 2 to +z and 3 to -z. The x sides are shaded 0.8 and the
                // z sides 0.9.
                int bit = k == 0 ? FR : k == 1 ? FL : k == 2 ? FF : FK;
                if ((mask & bit) == 0) continue;
                float fsh = k < 2 ? 0.8f : 0.9f;
                // With a band, each side splits: side colour below y1 and bandC from y1 up to the
                // top.
                SideQ(m, k, a, b, a.y, band > 0f ? y1 : b.y, Sh1(side, fsh));
                if (band > 0f) SideQ(m, k, a, b, y1, b.y, Sh1(bandC, fsh));
            }
            // Collision is a full cube regardless of mask or band.
            if (col != null) BuildMesher.Box(col, a, b, Color.white, Color.white, false);
        }
        static Color Sh1(Color c, float k) { return new Color(c.r * k, c.g * k, c.b * k, 1f); }
        /// <summary>
        /// Emits one vertical quad on side k between heights y0 and y1, with the winding and normal
        /// matching Cube's face order.
        /// </summary>
        static void SideQ(WorldGen.MB m, int k, Vector3 a, Vector3 b, float y0, float y1, Color c)
        {
            switch (k)
            {
                case 0: m.Quad(new Vector3(b.x, y0, a.z), new Vector3(b.x, y1, a.z), new Vector3(b.x, y1, b.z), new Vector3(b.x, y0, b.z), Vector3.right, c, false); break;
                case 1: m.Quad(new Vector3(a.x, y0, b.z), new Vector3(a.x, y1, b.z), new Vector3(a.x, y1, a.z), new Vector3(a.x, y0, a.z), Vector3.left, c, false); break;
                case 2: m.Quad(new Vector3(b.x, y0, b.z), new Vector3(b.x, y1, b.z), new Vector3(a.x, y1, b.z), new Vector3(a.x, y0, b.z), Vector3.forward, c, false); break;
                default: m.Quad(new Vector3(a.x, y0, a.z), new Vector3(a.x, y1, a.z), new Vector3(b.x, y1, a.z), new Vector3(b.x, y0, a.z), Vector3.back, c, false); break;
            }
        }

        /// <summary>emissive point light</summary>
        public void L(float x, float y, float z, Color c, float range, float inten, float flicker = 0.2f)
        {
            // No lights in preview mode or without a light list.
            if (lights == null || list != null) return;
            // Uses the same scale, rotation and origin as boxes, so a light stays attached to its
            // rotated decoration.
            var p = RotP(new Vector3(x * U, y * U, z * U), rot) + origin;
            lights.Add(new DecoLight { pos = p, col = c, range = range, inten = inten, flicker = flicker });
        }

        /// <summary>centered footprint: (cx,cz) half-widths (hx,hz), height y0..y1</summary>
        public void Cen(float cx, float cz, float hx, float hz, float y0, float y1, Color c) { B(cx - hx, y0, cz - hz, cx + hx, y1, cz + hz, c); }
        /// <summary>grate centered footprint</summary>
        public void CenG(float cx, float cz, float hx, float hz, float y0, float y1, Color c) { G(cx - hx, y0, cz - hz, cx + hx, y1, cz + hz, c); }

        /// <summary>One row of glyphs; the palette returns null for glyphs to skip.
        /// Adjacent equal glyphs merge into one box; glassy rows draw through W
        /// with the given alpha.</summary>
        public void PixelRow(string row, System.Func<char, Color?> pal, float x0, float y0, float px, float py, float z0, float z1, bool glassy = false, float alpha = 1f)
        {
            // Run-length scan: each run of equal glyphs gets one palette lookup and one box. For
            // "aab" with x0 0 and px 2, 'a' covers 0 to 4 and 'b' covers 4 to 6.
            int n = row.Length, i = 0;
            while (i < n)
            {
                char g = row[i]; int j = i + 1;
                while (j < n && row[j] == g) j++;
                var c = pal(g);
                if (c != null)
                {
                    float ax = x0 + i * px, bx = x0 + j * px;
                    // Glassy rows replace the palette alpha with alpha.
                    if (glassy) W(ax, y0, z0, bx, y0 + py, z1, new Color(c.Value.r, c.Value.g, c.Value.b, alpha));
                    else B(ax, y0, z0, bx, y0 + py, z1, c.Value);
                }
                i = j;
            }
        }

        // ---- tint-wave streams (parallel to the waving mesh verts) ----
        public readonly List<byte> twMode = new List<byte>();
        /// <summary>
        /// Phase in radians for each waving vertex.
        /// </summary>
        public readonly List<float> twPhase = new List<float>();
        /// <summary>
        /// Face brightness factor for each waving vertex, matching the shade baked into its colour.
        /// </summary>
        public readonly List<float> twShade = new List<float>();
    }
}
