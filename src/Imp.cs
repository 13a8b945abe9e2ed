/*
 * Builds blocky structures as data: ImpB gathers axis-aligned boxes and animated-prop records in
 * two public lists, and ImpFire and ImpRise are components that animate what gets built. Every
 * shape helper in ImpB ends in Box, which sorts corners, discards flat boxes and, while the shared
 * ghost flag is set, also discards small boxes and turns collision off. Dyn adds to the prop list
 * and does nothing in ghost mode. The ghost flag, drop and the palette are plain mutable fields
 * read at call time, so they must be set before the helper calls they should affect.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Retained-mode part builder: builders describe parts as a list of axis-aligned boxes plus animated
    /// props, so the same list can be played back solid or as a ghost.
    /// </summary>
    public sealed class ImpB
    {
        /// <summary>
        /// Receives every box from the shape helpers below, because each of them ends in a call to
        /// Box.
        /// </summary>
        public readonly List<WorldGen.Box> boxes = new List<WorldGen.Box>();
        /// <summary>
        /// Receives entries only through Dyn. Calls made while ghost is set add nothing here.
        /// </summary>
        public readonly List<ImpDyn> dyn = new List<ImpDyn>();
        /// <summary>Ghost mode: no collision, no dynamic props, tiny parts dropped.</summary>
        public bool ghost;
        /// <summary>Ground slabs are built from drop, so the settle animation reveals the foundation rising into the base.</summary>
        public float drop = 2f;
        /// <summary>
        /// Palette used by the helpers. The constructor sets all twenty colors, and because they
        /// are public, a color changed later affects only the helper calls made after the change.
        /// </summary>
        public Color A, B, Gold, Stone, StoneL, StoneD, Dark, Wood, WoodD, Marble, Roof, RoofD, Glass, Rune, Iron, Grass, Hedge, Sand, Water, Plaster;

        /// <summary>
        /// Shorthand that passes a hex string to VoxelFactory.Hex.
        /// </summary>
        static Color H(string h) { return VoxelFactory.Hex(h); }
        public ImpB(Color a, Color b)
        {
            // A and B are the caller's two colors. A is used for banner cloth, for the default Dyn
            // color and as the base of the derived roof and rune colors. B is used only for the
            // banner center stripe.
            A = a; B = b;
            Gold = H("e2b850"); Stone = H("9a9488"); StoneL = H("ada89a"); StoneD = H("8a857c"); Dark = H("2b2622");
            Wood = H("8b6342"); WoodD = H("6a4a32"); Marble = H("eeeae2"); Iron = H("4a4a4a");
            // Roof moves A 12% toward black and RoofD moves it 32%. Rune, on the next line, moves
            // A 45% toward white.
            Roof = Color.Lerp(a, Color.black, 0.12f); RoofD = Color.Lerp(a, Color.black, 0.32f);
            Glass = H("ffe2a0"); Rune = Color.Lerp(a, Color.white, 0.45f);
            Grass = H("6fae52"); Hedge = H("3d6a3a"); Sand = H("d8c07e"); Water = H("5c9ec0"); Plaster = H("ece2cc");
        }

        /// <summary>One axis-aligned box; corners may come in any order, degenerate boxes are skipped. Collider unless col=false.</summary>
        public void Box(float x0, float y0, float z0, float x1, float y1, float z1, Color c, bool col = true, bool glow = false)
        {
            // Swapping into min/max order lets callers, including C with a negative size, pass
            // corners in any order.
            if (x1 < x0) { (x0, x1) = (x1, x0); }
            if (y1 < y0) { (y0, y1) = (y1, y0); }
            if (z1 < z0) { (z0, z1) = (z1, z0); }
            // After the swaps no extent can be negative, so this test drops only zero or near-zero
            // thickness.
            if (x1 - x0 < 0.001f || y1 - y0 < 0.001f || z1 - z0 < 0.001f) { return; }
            // A box is dropped only when all three sides are below 0.45. For example, the Spire
            // finial rod (0.22×1.8×0.22) survives ghost mode because its height is 1.8.
            if (ghost && x1 - x0 < 0.45f && y1 - y0 < 0.45f && z1 - z0 < 0.45f) { return; }
            // Ghost mode forces collide off here, whatever col was passed.
            boxes.Add(new WorldGen.Box
            {
                min = new Vector3(x0, y0, z0), max = new Vector3(x1, y1, z1),
                col = c, collide = col && !ghost, glow = glow
            });
        }
        /// <summary>Centered-size form used by most helpers.</summary>
        public void C(float cx, float cy, float cz, float sx, float sy, float sz, Color c, bool col = true, bool glow = false)
        {
            // Converts a center and size into corners. Half of each size is taken on either side
            // of the center.
            Box(cx - sx * 0.5f, cy - sy * 0.5f, cz - sz * 0.5f, cx + sx * 0.5f, cy + sy * 0.5f, cz + sz * 0.5f, c, col, glow);
        }
        /// <summary>
        /// Decorative form of C that never collides.
        /// </summary>
        public void D(float cx, float cy, float cz, float sx, float sy, float sz, Color c, bool glow = false) { C(cx, cy, cz, sx, sy, sz, c, false, glow); }

        /// <summary>Animated sub-part of type t at p (banner emblems use 0, brazier flames 1). Skipped in ghost mode.</summary>
        public void Dyn(int t, Vector3 p, float a = 0, float b = 0, float c = 0, int n = 0, Color? col = null)
        {
            if (ghost) { return; }
            // When no color is given, the banner color A is used.
            dyn.Add(new ImpDyn { t = t, p = p, a = a, b = b, c = c, n = n, col = col ?? A });
        }

        /// <summary>Stone plinth from -drop to 0 with a trim band around its top edge.</summary>
        public void Foundation(float hw, float hd, Color? c = null)
        {
            // The slab's bottom comes from drop at call time, so drop must be set before calling.
            // The slab collides unless ghost is set.
            Box(-hw, -drop, -hd, hw, 0, hd, c ?? StoneD);
            // Each trim strip is 0.16 thick and offset 0.08, so it sits flush against the slab
            // face and spans y -0.4..0. Its length of 2·hw+0.3 overhangs each corner by 0.15, so
            // the strips overlap at the corners. For example, hw=6 gives strips 12.3 long.
            D(0, -0.2f, -hd - 0.08f, hw * 2 + 0.3f, 0.4f, 0.16f, StoneL);
            D(0, -0.2f, hd + 0.08f, hw * 2 + 0.3f, 0.4f, 0.16f, StoneL);
            D(-hw - 0.08f, -0.2f, 0, 0.16f, 0.4f, hd * 2 + 0.3f, StoneL);
            D(hw + 0.08f, -0.2f, 0, 0.16f, 0.4f, hd * 2 + 0.3f, StoneL);
        }

        /// <summary>Octagonal drum made of three overlapping boxes.</summary>
        public void Oct(float cx, float cz, float y0, float y1, float r, Color c, bool col = true, bool glow = false)
        {
            // Two cross-shaped boxes reach the full radius with a half-width of 0.42r, and a
            // square of half-size 0.72r fills the diagonals. For r=1 this gives arms of 2×0.84 and
            // a 1.44 square.
            float r1 = r * 0.42f, r2 = r * 0.72f;
            Box(cx - r, y0, cz - r1, cx + r, y1, cz + r1, c, col, glow);
            Box(cx - r1, y0, cz - r, cx + r1, y1, cz + r, c, col, glow);
            Box(cx - r2, y0, cz - r2, cx + r2, y1, cz + r2, c, col, glow);
        }

        /// <summary>Tiered spire of shrinking octagonal drums with a gold finial and an optional glowing orb.</summary>
        public void Spire(float cx, float cz, float y0, float r, float h, int steps, Color c, bool orb = true)
        {
            // Each tier is h/steps tall. The radius shrinks linearly and is floored at 0.18: r=2
            // with steps=4 gives 2, 1.5, 1, 0.5. Tiers alternate between two shades, and only the
            // two lowest tiers collide.
            float sh = h / steps;
            for (var i = 0; i < steps; i++)
            {
                float rr = Mathf.Max(0.18f, r * (1 - i / (float)steps));
                Oct(cx, cz, y0 + i * sh, y0 + (i + 1) * sh, rr, i % 2 == 0 ? c : Color.Lerp(c, Color.black, 0.18f), i < 2);
            }
            // The rod is 1.8 tall and centered 0.9 above the top, so it rises from the top of the
            // last tier. The orb is centered at top+2, so it overlaps the rod's tip, and at 0.55
            // per side it survives ghost mode.
            float top = y0 + h;
            D(cx, top + 0.9f, cz, 0.22f, 1.8f, 0.22f, Gold);
            if (orb) { D(cx, top + 2f, cz, 0.55f, 0.55f, 0.55f, Rune, true); }
        }

        /// <summary>Stepped pyramid roof, eaves first.</summary>
        public void Pyramid(float cx, float cz, float y0, float hw, float hd, float h, int steps, Color c)
        {
            // Tier i is scaled by 1 - i/steps, so steps=4 gives 1, 0.75, 0.5, 0.25. The apex keeps
            // a quarter of the footprint here and never reaches a point.
            float sh = h / steps;
            for (var i = 0; i < steps; i++)
            {
                float k = 1f - i / (float)steps;
                Box(cx - hw * k, y0 + i * sh, cz - hd * k, cx + hw * k, y0 + (i + 1) * sh, cz + hd * k,
                    i % 2 == 0 ? c : Color.Lerp(c, Color.black, 0.15f), i < 2);
            }
        }

        /// <summary>Gable roof over a Z-running hall. Ridge along Z.</summary>
        public void GableZ(float x0, float x1, float z0, float z1, float y0, int steps, float rise, Color c)
        {
            // Only the X width narrows per layer, and each layer keeps the full Z length. The roof
            // totals steps·rise in height, and the two lowest layers collide.
            float half = (x1 - x0) * 0.5f, mid = (x0 + x1) * 0.5f;
            for (var i = 0; i < steps; i++)
            {
                float w = half * (1f - i / (float)steps);
                Box(mid - w, y0 + i * rise, z0, mid + w, y0 + (i + 1) * rise, z1, i % 2 == 0 ? c : Color.Lerp(c, Color.black, 0.15f), i < 2);
            }
            // The ridge strip sits on the top layer and overhangs both gable ends by 0.1.
            D(mid, y0 + steps * rise + 0.15f, (z0 + z1) * 0.5f, 0.4f, 0.3f, (z1 - z0) + 0.2f, Gold);
        }
        /// <summary>Gable roof over an X-running hall. Ridge along X.</summary>
        public void GableX(float x0, float x1, float z0, float z1, float y0, int steps, float rise, Color c)
        {
            // Same as GableZ with the axes swapped: the Z width narrows and the full X length is
            // kept.
            float half = (z1 - z0) * 0.5f, mid = (z0 + z1) * 0.5f;
            for (var i = 0; i < steps; i++)
            {
                float w = half * (1f - i / (float)steps);
                Box(x0, y0 + i * rise, mid - w, x1, y0 + (i + 1) * rise, mid + w, i % 2 == 0 ? c : Color.Lerp(c, Color.black, 0.15f), i < 2);
            }
            D((x0 + x1) * 0.5f, y0 + steps * rise + 0.15f, mid, (x1 - x0) + 0.2f, 0.3f, 0.4f, Gold);
        }

        /// <summary>Merlons around a rectangle perimeter at grid-aligned spacing.</summary>
        public void Crenel(float x0, float z0, float x1, float z1, float y, float t = 0.7f, float mh = 1.3f, float mw = 0.9f, float gapW = 0, Color? c = null)
        {
            Color cr = c ?? StoneL;
            // Merlons of width mw alternate with gaps of mw, so centers are 2·mw apart. The 0.01
            // allows for float drift at the last merlon.
            float step = mw * 2;
            for (float x = x0 + mw * 0.5f; x <= x1 - mw * 0.5f + 0.01f; x += step)
            {
                // The gap test uses |x| from world x=0, not from the rectangle's center, and it
                // applies only to the z0 row. For example, gapW=4 omits z0 merlons centered within
                // 2 of x=0.
                if (gapW <= 0 || Mathf.Abs(x) > gapW * 0.5f)
                {
                    C(x, y + mh * 0.5f, z0 + t * 0.5f, mw, mh, t, cr);
                }
                C(x, y + mh * 0.5f, z1 - t * 0.5f, mw, mh, t, cr);
            }
            // The side rows start 1.5·mw in from z0, which leaves a gap after the corner merlons
            // that the front and back rows already placed.
            for (float z = z0 + mw * 1.5f; z <= z1 - mw * 1.5f + 0.01f; z += step)
            {
                C(x0 + t * 0.5f, y + mh * 0.5f, z, t, mh, mw, cr);
                C(x1 - t * 0.5f, y + mh * 0.5f, z, t, mh, mw, cr);
            }
        }

        /// <summary>Merlons around a circular wall. n points.</summary>
        public void RingCrenel(float cx, float cz, float r, float y, int n, float mh = 1.2f, float size = 0.9f, Color? c = null)
        {
            for (var i = 0; i < n; i++)
            {
                // Angles are evenly spaced starting on +X. Each merlon stays axis-aligned rather
                // than turning to face the center, and n=0 places none.
                float a = i / (float)n * Mathf.PI * 2;
                C(cx + Mathf.Cos(a) * r, y + mh * 0.5f, cz + Mathf.Sin(a) * r, size, mh, size, c ?? (Color)StoneL);
            }
        }

        /// <summary>Window: glowing pane + lintel + sill, with a mullion when wide. s=±1 toward the facing.</summary>
        public void WinZ(float x, float y, float zf, int s, float w, float h, Color? glass = null)
        {
            // Each layer is pushed further along s (0.05, 0.12, 0.16), so the lintel and sill
            // stand in front of the glowing pane. Every part is decorative.
            D(x, y, zf + s * 0.05f, w, h, 0.12f, glass ?? Glass, true);
            D(x, y + h * 0.5f + 0.14f, zf + s * 0.12f, w + 0.4f, 0.28f, 0.24f, StoneL);
            D(x, y - h * 0.5f - 0.1f, zf + s * 0.16f, w + 0.3f, 0.2f, 0.32f, StoneL);
            if (w > 0.9f) { D(x, y, zf + s * 0.1f, 0.12f, h, 0.1f, StoneL); }
        }
        /// <summary>
        /// Same layout as WinZ, with X as the facing axis.
        /// </summary>
        public void WinX(float xf, float y, float z, int s, float w, float h, Color? glass = null)
        {
            D(xf + s * 0.05f, y, z, 0.12f, h, w, glass ?? Glass, true);
            D(xf + s * 0.12f, y + h * 0.5f + 0.14f, z, 0.24f, 0.28f, w + 0.4f, StoneL);
            D(xf + s * 0.16f, y - h * 0.5f - 0.1f, z, 0.32f, 0.2f, w + 0.3f, StoneL);
            if (w > 0.9f) { D(xf + s * 0.1f, y, z, 0.1f, h, 0.12f, StoneL); }
        }
        /// <summary>Door cut into a Z-facing wall, with pilasters and lintel.</summary>
        public void DoorZ(float x, float y0, float zf, int s, float w, float h)
        {
            // A dark panel stands in for the opening. The pilasters sit just outside it, and the
            // 1.2-wider lintel spans both pilasters, which are 0.6 wide each.
            D(x, y0 + h * 0.5f, zf + s * 0.04f, w, h, 0.1f, Dark);
            D(x - w * 0.5f - 0.3f, y0 + h * 0.5f, zf + s * 0.15f, 0.6f, h, 0.3f, StoneL);
            D(x + w * 0.5f + 0.3f, y0 + h * 0.5f, zf + s * 0.15f, 0.6f, h, 0.3f, StoneL);
            D(x, y0 + h + 0.3f, zf + s * 0.15f, w + 1.2f, 0.6f, 0.3f, StoneL);
            D(x - w * 0.5f + 0.2f, y0 + h - 0.2f, zf + s * 0.08f, 0.4f, 0.4f, 0.14f, StoneL);
            D(x + w * 0.5f - 0.2f, y0 + h - 0.2f, zf + s * 0.08f, 0.4f, 0.4f, 0.14f, StoneL);
            // The keystone stands 0.24 out, in front of the lintel at 0.15, and rises 0.1 above
            // it.
            D(x, y0 + h + 0.35f, zf + s * 0.24f, 0.5f, 0.7f, 0.2f, Gold);
        }
        /// <summary>Hanging cloth bar with gold trim and a dynamic emblem near its top. emblem=false leaves the emblem out.</summary>
        public void BannerZ(float x, float yTop, float zf, int s, float w, float h, bool emblem = true)
        {
            // The end knobs at ±(w/2+0.35) cap the ends of the w+0.7 bar.
            D(x, yTop + 0.1f, zf + s * 0.3f, w + 0.7f, 0.2f, 0.2f, Gold);
            D(x - w * 0.5f - 0.35f, yTop + 0.1f, zf + s * 0.3f, 0.3f, 0.3f, 0.3f, Gold);
            D(x + w * 0.5f + 0.35f, yTop + 0.1f, zf + s * 0.3f, 0.3f, 0.3f, 0.3f, Gold);
            D(x, yTop - h * 0.5f, zf + s * 0.22f, w, h, 0.08f, A);
            D(x, yTop - h * 0.5f, zf + s * 0.27f, w * 0.18f, h, 0.04f, B);
            D(x, yTop - 0.4f, zf + s * 0.27f, w, 0.25f, 0.04f, Gold);
            // The two tails are each 0.1 narrower than half the cloth, which leaves a 0.2 slit
            // between them. They hang 0.6 below the cloth's bottom edge.
            D(x - w * 0.25f, yTop - h - 0.3f, zf + s * 0.22f, w * 0.5f - 0.1f, 0.6f, 0.08f, A);
            D(x + w * 0.25f, yTop - h - 0.3f, zf + s * 0.22f, w * 0.5f - 0.1f, 0.6f, 0.08f, A);
            // Passes a = 72% of the width and b = 0 for s<0, otherwise 180. BannerX passes 90 and
            // -90 for the same two facings.
            if (emblem) { Dyn(0, new Vector3(x, yTop - h * 0.42f, zf + s * 0.33f), w * 0.72f, s < 0 ? 0f : 180f, 0, 0); }
        }
        public void BannerX(float xf, float yTop, float z, int s, float w, float h, bool emblem = true)
        {
            // Unlike BannerZ, this version adds no end knobs to the bar.
            D(xf + s * 0.3f, yTop + 0.1f, z, 0.2f, 0.2f, w + 0.7f, Gold);
            D(xf + s * 0.22f, yTop - h * 0.5f, z, 0.08f, h, w, A);
            D(xf + s * 0.27f, yTop - h * 0.5f, z, 0.04f, h, w * 0.18f, B);
            D(xf + s * 0.27f, yTop - 0.4f, z, 0.04f, 0.25f, w, Gold);
            D(xf + s * 0.22f, yTop - h - 0.3f, z - w * 0.25f, 0.08f, 0.6f, w * 0.5f - 0.1f, A);
            D(xf + s * 0.22f, yTop - h - 0.3f, z + w * 0.25f, 0.08f, 0.6f, w * 0.5f - 0.1f, A);
            if (emblem) { Dyn(0, new Vector3(xf + s * 0.33f, yTop - h * 0.42f, z), w * 0.72f, s < 0 ? 90f : -90f, 0, 0); }
        }

        /// <summary>Column = plinth + octagonal shaft + gold necking + capital plate.</summary>
        public void Column(float cx, float cz, float y0, float h, float r, Color? c = null)
        {
            // From the bottom up: the plinth covers 0..0.6, the shaft reaches h-0.7 and the
            // capital covers h-0.7..h. The necking overlaps the top of the shaft and is the only
            // part that does not collide. For r=0.5 the plinth is 1.4 wide and the capital 1.5.
            C(cx, y0 + 0.3f, cz, r * 2.8f, 0.6f, r * 2.8f, StoneL);
            Oct(cx, cz, y0 + 0.6f, y0 + h - 0.7f, r, c ?? Marble);
            D(cx, y0 + h - 0.85f, cz, r * 2.3f, 0.25f, r * 2.3f, Gold);
            C(cx, y0 + h - 0.35f, cz, r * 3f, 0.7f, r * 3f, StoneL);
        }

        /// <summary>Staircase of treads descending outward from zEdge, flanked by stone cheek walls.</summary>
        public void StairsZ(float cx, float zEdge, int s, float width, float yTop, float run = 0.6f, Color? c = null)
        {
            // The tread count gives steps of at most 0.5 high. For example, yTop=1.2 gives n=3 and
            // rise=0.4. When yTop is 0, n is floored to 1 and the single tread has zero height, so
            // Box drops it.
            int n = Mathf.Max(1, Mathf.CeilToInt(yTop / 0.5f));
            float rise = yTop / n;
            for (var i = 0; i < n; i++)
            {
                // Min and Max keep the tread order valid when s is negative.
                float za = zEdge + s * i * run, zb = zEdge + s * (i + 1) * run;
                float y1 = yTop - i * rise;
                Color cc = c ?? StoneL;
                // Each tread is a solid block from the ground, with tops at 1.2, 0.8 and 0.4 in
                // the example above, highest at zEdge.
                Box(cx - width * 0.5f, 0, Mathf.Min(za, zb), cx + width * 0.5f, y1, Mathf.Max(za, zb),
                    i % 2 == 0 ? cc : Color.Lerp(cc, Color.black, 0.08f), true);
            }
            // The cheek walls rise from 0 to yTop+0.6 and run the full n·run length. They are
            // decorative.
            float lx = yTop, run2 = n * run;
            D(cx - width * 0.5f - 0.3f, lx * 0.5f + 0.3f, zEdge + s * run2 * 0.5f, 0.6f, lx + 0.6f, run2, Stone);
            D(cx + width * 0.5f + 0.3f, lx * 0.5f + 0.3f, zEdge + s * run2 * 0.5f, 0.6f, lx + 0.6f, run2, Stone);
        }

        public void Brazier(float x, float y, float z, float k = 1)
        {
            // Only the iron base collides, and k scales every part.
            C(x, y + 0.5f * k, z, 0.7f * k, 1f * k, 0.7f * k, Iron);
            D(x, y + 1.1f * k, z, 1.5f * k, 0.3f * k, 1.5f * k, Gold);
            D(x, y + 1.3f * k, z, 1.1f * k, 0.25f * k, 1.1f * k, H("ff8a3c"), true);
            // At k=1 both glowing layers survive ghost mode. At k=0.5 the 0.3-wide core falls
            // under the 0.45 limit and is dropped.
            D(x, y + 1.5f * k, z, 0.6f * k, 0.3f * k, 0.6f * k, H("ffd060"), true);   // bright cubic core
            // Passes k as the prop's a value.
            Dyn(1, new Vector3(x, y + 1.6f * k, z), k);
        }
        public void TorchZ(float x, float y, float zf, int s)
        {
            D(x, y - 0.2f, zf + s * 0.25f, 0.18f, 0.6f, 0.5f, Iron);
            // The glowing head is under 0.45 on every side, so ghost mode keeps only the bracket.
            // TorchZ adds no Dyn entry.
            D(x, y + 0.2f, zf + s * 0.45f, 0.3f, 0.35f, 0.3f, H("ffb040"), true);
        }

        /// <summary>Box raster over the radial band r0..r1 (absolute coords) at cell resolution; f gives each
        /// cell's vertical extent and color. Neighbouring cells along X with equal extent and color merge into one box.</summary>
        public delegate bool CellFn(float x, float z, float r, out float y0, out float y1, out Color c);
        public void Raster(float r0, float r1, float cell, CellFn f, bool col = true)
        {
            // The grid is centered on the origin, with half-size n·cell of at least r1.
            int n = Mathf.CeilToInt(r1 / cell);
            for (var j = -n; j < n; j++)
            {
                float z = (j + 0.5f) * cell;
                // Run state: the start cell index plus the extent and color of the open run.
                int start = 0; bool open = false; float oy0 = 0, oy1 = 0; Color oc = Color.white;
                for (var i = -n; i <= n; i++)
                {
                    float y0 = 0, y1 = 0; Color c = Color.white; bool ok = false;
                    // i == n is a sentinel column that always counts as empty, so it closes any
                    // run still open at the row's end.
                    if (i < n)
                    {
                        float x = (i + 0.5f) * cell, dd = Mathf.Sqrt(x * x + z * z);
                        // The ring test uses each cell's center distance, so a cell is in when its
                        // center lies in [r0, r1). Cells outside the band, and cells where f
                        // returns false, stay empty.
                        if (dd >= r0 && dd < r1) { ok = f(x, z, dd, out y0, out y1, out c); }
                    }
                    // Colors are compared at Color32 byte precision and heights within 0.01. The
                    // run keeps its first cell's values, so small differences across the run are
                    // lost.
                    bool match = ok && open
                        && Mathf.Abs(y0 - oy0) < 0.01f && Mathf.Abs(y1 - oy1) < 0.01f
                        && ((Color32)c).Equals((Color32)oc);
                    // The box spans the cell edges from start·cell to i·cell. For example,
                    // matching cells -2..1 become one box from -2·cell to 2·cell.
                    if (open && !match) { Box(start * cell, oy0, z - cell * 0.5f, i * cell, oy1, z + cell * 0.5f, oc, col); open = false; }
                    // A cell that just closed a mismatched run opens its own run in the same step.
                    if (ok && !open)
                    {
                        open = true; start = i; oy0 = y0; oy1 = y1; oc = c;
                    }
                }
            }
        }

        /// <summary>Checkerboard floor tiles: every other cell gets a thin inset slab, shifted by one each row.</summary>
        public void Tiles(float x0, float z0, float x1, float z1, float y, float cell, Color c)
        {
            int i = 0;
            for (float z = z0; z + cell <= z1 + 0.01f; z += cell, i++)
            {
                // Starting j at the row index shifts the checker by one cell on each row.
                int j = i;
                for (float x = x0; x + cell <= x1 + 0.01f; x += cell, j++)
                {
                    // Each tile is inset 0.06 per side and is 0.06 thick, resting on y. Only whole
                    // cells that fit before x1 and z1 are tiled, within 0.01.
                    if (j % 2 == 0) { D(x + cell * 0.5f, y + 0.03f, z + cell * 0.5f, cell - 0.12f, 0.06f, cell - 0.12f, c); }
                }
            }
        }

        /// <summary>Raster by shape: cells (0.5) within radius r where inside(x, z) holds become a slab from y0 to y0 + h
        /// (stone if solid, rune color if decorative).</summary>
        public void Raster(float y0, float r, float h, System.Func<float, float, bool> inside, bool col = true)
        {
            // r0=0 makes the band a full disc, and inside is given cell-center coordinates. col
            // picks both the collision setting and the color: StoneD when it collides, Rune when
            // it does not.
            Raster(0f, r, 0.5f, (float x, float z, float d, out float a, out float b, out Color c) =>
            { a = y0; b = y0 + h; c = col ? StoneD : Rune; return inside(x, z); }, col);
        }
    }

    /// <summary>Brazier/torch flame: scaled with the host, respects the particle setting, camera-gated.</summary>
    public class ImpFire : MonoBehaviour
    {
        /// <summary>
        /// Scales the spawn offset, speed and size.
        /// </summary>
        public float k = 1;
        /// <summary>
        /// Starts at 0, so the first Update can emit at once.
        /// </summary>
        float timer;
        /// <summary>
        /// Static, so all ImpFire instances share a single budget per frame.
        /// </summary>
        static int frame = -1, count;
        void Update()
        {
            timer -= Time.deltaTime;
            if (timer > 0 || GfxPrefs.Particles <= 0) { return; }
            // The next interval, 0.14–0.20 s, is set before the camera and budget checks. A
            // skipped fire therefore waits a full interval rather than retrying on the next frame.
            timer = 0.14f + Random.value * 0.06f;
            var cam = Camera.main;
            Vector3 p = transform.position;
            // Compares squared distance against 90² to avoid a square root. Without a main camera
            // nothing is emitted.
            if (cam == null || (cam.transform.position - p).sqrMagnitude > 90f * 90f) { return; }
            if (frame != Time.frameCount) { frame = Time.frameCount; count = 0; }
            // The seventh and later fires in a frame emit nothing.
            if (++count > 6) { return; }
            var c = Random.value < 0.5f ? new Color(1f, 0.75f, 0.25f) : new Color(1f, 0.45f, 0.12f);
            // The offset of ±0.3 on x and z, the upward speed of 1.6–2.6 and the 0.22 argument are
            // all multiplied by k.
            Fx.Mote(p + new Vector3(Random.Range(-0.3f, 0.3f), 0, Random.Range(-0.3f, 0.3f)) * k, Vector3.up * (1.6f + Random.value) * k,
                c, new Color(1f, 0.2f, 0.05f, 0f), 0.22f * k, 0.6f);
        }
    }

    /// <summary>Rise-from-the-earth driver: grows the building from flat over 1.8 s, kicking up dust along its
    /// footprint edges. Extent comes from the blueprint def. Ends at scale 1 and removes itself.</summary>
    public class ImpRise : MonoBehaviour
    {
        /// <summary>
        /// The half-extents default to 6 when Setup gets null or is never called.
        /// </summary>
        float t, hw = 6, hd = 6, dust;
        /// <summary>
        /// Setup squashes the height at once, so nothing shows at full height before the first
        /// Update.
        /// </summary>
        public void Setup(EmpireBp.Def d) { if (d != null) { hw = d.hw; hd = d.hd; } transform.localScale = new Vector3(1, 0.02f, 1); }
        void Update()
        {
            t += Time.deltaTime / 1.8f;
            float k = Mathf.Clamp01(t);
            // Cubic ease-out: k=0.5 gives e=0.875, so most of the growth happens early.
            float e = 1 - Mathf.Pow(1 - k, 3);
            transform.localScale = new Vector3(1, Mathf.Max(0.02f, e), 1);
            dust -= Time.deltaTime;
            // Dust puffs every 0.12 s and only while the building is still rising.
            if (dust <= 0 && k < 1)
            {
                dust = 0.12f;
                Vector3 c = transform.position;
                for (var i = 0; i < 3; i++)
                {
                    float px = Random.Range(-hw, hw), pz = Random.Range(-hd, hd);
                    // One coordinate snaps to the footprint edge, so puffs appear on the
                    // perimeter. For example, px=-2.3 becomes -hw.
                    if (Random.value < 0.5f) { px = Mathf.Sign(px) * hw; }
                    else { pz = Mathf.Sign(pz) * hd; }
                    // TransformPoint applies the object's rotation and its x/z scale. The height
                    // is then overwritten to 0.3 above the pivot.
                    Vector3 wp = transform.TransformPoint(new Vector3(px, 0, pz));
                    wp.y = c.y + 0.3f;
                    Fx.Mote(wp, new Vector3(Random.Range(-1f, 1f), 1.5f, Random.Range(-1f, 1f)),
                        new Color(0.85f, 0.8f, 0.7f, 0.8f), new Color(0.7f, 0.65f, 0.55f, 0f), 0.8f, 1.2f);
                }
            }
            // Snaps the scale exactly to one. Destroy(this) removes only this component, not the
            // GameObject.
            if (k >= 1) { transform.localScale = Vector3.one; Destroy(this); }
        }
    }
}
