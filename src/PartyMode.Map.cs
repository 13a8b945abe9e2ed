/*
 * Builds the board world for each Party Mode map: a lazily cached table of six map descriptions
 * made of ellipses, polylines and loop points, and queries that turn the current mapDef into land,
 * height and water at any (x, z). GenMapPath samples the description's loop as a closed
 * Catmull-Rom spline into evenly spaced main spaces. It then appends branch spaces along open
 * splines, pushes branch spaces apart, calls MapHeights and places each branch's obstacle; spaces
 * and mapBrs are cleared and rebuilt on every call. DrawMapOverlay projects labels for weather,
 * obstacles, events and monsters onto the screen through WorldTag while the board state is active.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    /// Mundo de cada mapa do Party Mode e geração do caminho.
    public partial class PartyMode
    {
        // ---- geo: elipses e linhas que montam cada ilha -------------------
        static MEll E(float x, float z, float rx, float rz, float h = 0)
        {
            // Centre (x, z), radii rx and rz, and height h, which defaults to 0 so plain lakes and
            // isles need only four numbers.
            return new MEll { x = x, z = z, rx = rx, rz = rz, h = h };
        }
        /// <summary>
        /// Points are written as (x, z) on the ground plane, so the z coordinate is stored in the
        /// Vector2's y.
        /// </summary>
        static Vector2 V(float x, float z) { return new Vector2(x, z); }
        /// <summary>
        /// a and b are fractions of the main loop (0 to 1) where the branch leaves and rejoins; mid
        /// lists the curve points between them, and ob is copied to the branch's obstacle kind.
        /// </summary>
        static MBranch Br(float a, float b, byte ob, params Vector2[] mid)
        {
            return new MBranch { a = a, b = b, obst = ob, mid = mid };
        }
        /// <summary>
        /// w is the half-width: WaterAt counts a point as river when its distance to the polyline p
        /// is under w.
        /// </summary>
        static MRiver Rv(float w, params Vector2[] p)
        {
            return new MRiver { p = p, w = w };
        }
        /// <summary>
        /// The lair is stored as a 2D (x, z) point next to the kind and the radius r.
        /// </summary>
        static MMon Mn(byte kind, float x, float z, float r)
        {
            return new MMon { kind = kind, lair = new Vector2(x, z), r = r };
        }

        /// <summary>
        /// Built once and kept in the shared mapDefs field, so every later call returns the same
        /// array instances.
        /// </summary>
        static MapDef[] MapDefs()
        {
            if (mapDefs != null) return mapDefs;
            mapDefs = new MapDef[6];

            // Ground map with a raised plateau on the west whose river ends in a waterfall at the
            // plateau edge; its single lake sits inside the loop where the first branch crosses.
            mapDefs[0] = new MapDef
            {
                loop = new[]
                {
                    V(-10, -48), V(-26, -44), V(-34, -30), V(-32, -12), V(-30, 4),
                    V(-18, 12), V(0, 13), V(18, 12), V(32, 6), V(44, -8),
                    V(48, -26), V(38, -42), V(20, -50)
                },
                br = new[]
                {
                    Br(0.36f, 0.83f, 3, V(-8, 2), V(-4, -12), V(-1, -26), V(4, -38)),
                    Br(0.06f, 0.24f, 1, V(-36, -50), V(-46, -40), V(-49, -24), V(-46, -10), V(-40, -2)),
                    Br(0.6f, 0.73f, 0, V(52, -2), V(60, -14), V(58, -28)),
                    Br(0.87f, 0.98f, 2, V(34, -58), V(16, -62), V(0, -58)),
                },
                island = E(0, -16, 64, 48),
                plats = new[] { E(-52, -16, 16, 28, 6) },
                lakes = new[] { E(-2, -24, 13, 9), E(-32, -18, 5, 4) },
                rivers = new[]
                {
                    Rv(1.6f, V(-32, -18), V(-22, -20), V(-14, -22)),
                    Rv(1.8f, V(6, -32), V(10, -44), V(8, -74)),
                    Rv(1.2f, V(-52, -32), V(-45, -24), V(-38.6f, -18))
                },
                falls = new[]
                {
                    new MFall { top = new Vector3(-38.4f, 5.45f, -18), dir = new Vector2(1, 0),
                        width = 3.4f, bottom = -0.5f }
                },
                mons = new[] { Mn(0, 53, -17, 10), Mn(1, -55, -30, 9) },
                sweep = new MSweep { a = V(-44, 6), b = V(-20, 2) },
                currents = new[] { V(-32, -21), V(-32, -15) },
                currentPush = -3,
                portals = new[] { V(-46, -10), V(58, -26) },
                chests = new[] { V(-49, -24), V(60, -14), V(16, -62), V(-2, -20) },
                shops = new[] { V(24, 10), V(42, -38) }
            };

            // Sky map: there is no island ellipse, and land is only the isles list, each a dome
            // raised by its h. The fourth branch runs from 0.9 to 0.06, so it rejoins just past
            // the start by wrapping the index.
            mapDefs[1] = new MapDef
            {
                loop = new[]
                {
                    V(0, -36), V(-18, -34), V(-30, -24), V(-30, -6), V(-20, 2),
                    V(0, 0), V(20, 2), V(30, -8), V(30, -26), V(18, -36)
                },
                br = new[]
                {
                    Br(0.5f, 0.95f, 1, V(4, -10), V(-2, -24)),
                    Br(0.2f, 0.33f, 2, V(-46, -26), V(-56, -12), V(-44, 0)),
                    Br(0.7f, 0.83f, 0, V(46, -6), V(58, -22), V(44, -36)),
                    Br(0.9f, 0.06f, 0, V(8, -50), V(0, -60), V(-10, -50)),
                },
                sky = true,
                isles = new[]
                {
                    E(0, 22, 30, 10), E(0, -17, 35, 23), E(-52, -12, 11, 15, 3),
                    E(52, -22, 11, 14, 2), E(0, -58, 15, 9, 1), E(-31, 13, 7, 5, 1),
                    E(31, 13, 7, 5, 1)
                },
                falls = new[]
                {
                    new MFall { top = new Vector3(-50, 2.5f, -26.6f), dir = new Vector2(0, -1), width = 2.6f, bottom = -34 },
                    new MFall { top = new Vector3(55, 1.5f, -35.6f), dir = new Vector2(0, -1), width = 2.2f, bottom = -36 },
                    new MFall { top = new Vector3(-6, 0.5f, -66.6f), dir = new Vector2(0, -1), width = 2.4f, bottom = -40 },
                    new MFall { top = new Vector3(24, -0.5f, -35.5f), dir = new Vector2(0.5f, -1), width = 3, bottom = -38 }
                },
                mons = new[] { Mn(2, 53, -22, 11), Mn(2, -2, -58, 9) },
                sweep = new MSweep { a = V(-10, 1), b = V(10, 1) },
                currents = new[] { V(5, -46), V(-7, -46) },
                currentPush = 3,
                portals = new[] { V(-56, -12), V(58, -22) },
                chests = new[] { V(-48, -2), V(0, -60), V(52, -34), V(2, -16) },
                shops = new[] { V(-30, -14), V(30, -18) }
            };

            // Three plateaus at height 5 inside the loop; lakeKind 1 is the one water kind that
            // Walkable lets players cross.
            mapDefs[2] = new MapDef
            {
                loop = new[]
                {
                    V(0, -50), V(-22, -50), V(-40, -40), V(-48, -20), V(-44, 0),
                    V(-28, 10), V(-12, 4), V(-4, -10), V(4, -10), V(12, 4),
                    V(28, 10), V(44, 2), V(50, -18), V(42, -38), V(22, -50)
                },
                br = new[]
                {
                    Br(0.36f, 0.95f, 1, V(0, -24), V(0, -38)),
                    Br(0.12f, 0.26f, 2, V(-30, -30), V(-30, -12)),
                    Br(0.73f, 0.88f, 3, V(30, -14), V(26, -34))
                },
                island = E(0, -16, 62, 46),
                plats = new[] { E(-20, -18, 14, 14, 5), E(20, -18, 14, 14, 5), E(0, -22, 8, 8, 5) },
                lakes = new[] { E(30, -28, 12, 10) },
                lakeKind = 1,
                rivers = new[] { Rv(1.6f, V(-66, -26), V(-40, -28), V(-30, -24), V(-14, -30)) },
                riverKind = 2,
                mons = new[] { Mn(3, 0, -31, 9), Mn(3, -46, -32, 8) },
                sweep = new MSweep { a = V(16, -6), b = V(19, 12) },
                currents = new[] { V(30, -20), V(28, -28), V(27, -34) },
                currentPush = 2,
                chests = new[] { V(-30, -18), V(0, -24), V(-50, -10), V(40, -44) },
                shops = new[] { V(-36, 6), V(36, 6) }
            };

            // A wide river runs through the whole island, and a dry pad over it carries a branch
            // space and a chest, since pads override water in WaterAt.
            mapDefs[3] = new MapDef
            {
                loop = new[]
                {
                    V(-8, -50), V(-30, -46), V(-46, -32), V(-50, -12), V(-40, 4),
                    V(-22, 10), V(0, 8), V(22, 8), V(40, 0), V(50, -18),
                    V(44, -36), V(26, -50)
                },
                br = new[]
                {
                    Br(0.42f, 0.98f, 2, V(-2, -8), V(-6, -34)),
                    Br(0.12f, 0.3f, 1, V(-32, -30), V(-22, -17), V(-16, -2)),
                    Br(0.62f, 0.87f, 0, V(28, -8), V(18, -22), V(22, -38))
                },
                island = E(0, -18, 62, 46),
                plats = new[] { E(-50, -30, 10, 10, 3), E(46, -6, 10, 10, 3) },
                pads = new[] { E(-22, -17, 5.5f, 5f, 1) },
                rivers = new[] { Rv(3.4f, V(-70, 0), V(-44, -6), V(-28, -14), V(-10, -22), V(10, -28), V(30, -40), V(70, -48)) },
                riverKind = 2,
                mons = new[] { Mn(4, 35, -22, 10), Mn(4, -44, -20, 8) },
                sweep = new MSweep { a = V(10, -34), b = V(13, -58) },
                currents = new[] { V(-45, -6), V(37, -44) },
                currentPush = -2,
                portals = new[] { V(-46, -32), V(46, -8), V(-22, 10), V(26, -50) },
                chests = new[] { V(-22, -17), V(18, -22), V(0, 8), V(-50, -12) },
                shops = new[] { V(-10, -50), V(40, 0) }
            };

            // A single large central lake drains south through a broad river of half-width 5.
            mapDefs[4] = new MapDef
            {
                loop = new[]
                {
                    V(-16, -55), V(-30, -49), V(-42, -36), V(-46, -18), V(-38, -2),
                    V(-20, 8), V(0, 10), V(20, 8), V(38, -2), V(46, -20),
                    V(40, -40), V(26, -52), V(8, -57)
                },
                br = new[]
                {
                    Br(0.36f, 0.84f, 1, V(-6, -8), V(-4, -26), V(10, -36)),
                    Br(0.08f, 0.24f, 0, V(-48, -50), V(-60, -36), V(-58, -18)),
                    Br(0.58f, 0.74f, 3, V(52, 0), V(60, -14), V(56, -30))
                },
                island = E(0, -16, 62, 46),
                plats = new[] { E(-57, -46, 6, 5, 2.5f) },
                lakes = new[] { E(0, -28, 26, 17) },
                rivers = new[] { Rv(5, V(0, -40), V(0, -74)) },
                mons = new[] { Mn(5, 13, -26, 11), Mn(5, 7, -62, 8) },
                sweep = new MSweep { a = V(-24, -58), b = V(-6, -50) },
                currents = new[] { V(-5, -24), V(4, -32) },
                currentPush = -2,
                chests = new[] { V(-60, -36), V(58, -12), V(-4, -16), V(30, -50) },
                shops = new[] { V(-38, -2), V(20, 8) }
            };

            // The lake here shares the western plateau's centre with height 0, so a pool sits
            // inside the high plateau; both lakes and rivers use kind 3.
            mapDefs[5] = new MapDef
            {
                loop = new[]
                {
                    V(-14, -52), V(-32, -48), V(-38, -34), V(-34, -18), V(-30, -2),
                    V(-14, 8), V(4, 10), V(22, 6), V(34, -4), V(38, -22),
                    V(32, -40), V(14, -52)
                },
                br = new[]
                {
                    Br(0.12f, 0.29f, 1, V(-48, -46), V(-57, -30), V(-54, -12), V(-42, -6)),
                    Br(0.45f, 0.92f, 2, V(-2, -6), V(-8, -26), V(-2, -40)),
                    Br(0.66f, 0.80f, 3, V(46, -8), V(54, -20), V(48, -32))
                },
                island = E(0, -16, 62, 46),
                plats = new[]
                {
                    E(-50, -22, 13, 15, 8),
                    E(52, -21, 6, 7, 6)
                },
                lakes = new[] { E(-50, -22, 4.5f, 5.5f, 0) },
                lakeKind = 3,
                rivers = new[]
                {
                    Rv(1.8f, V(-40, -14), V(-24, -10), V(-6, -18), V(10, -14), V(30, -22), V(70, -24)),
                    Rv(1.6f, V(-40, -28), V(-26, -40), V(-10, -44), V(4, -60), V(6, -74))
                },
                riverKind = 3,
                mons = new[] { Mn(6, 53, -21, 13), Mn(7, -24, -38, 8) },
                sweep = new MSweep { a = V(-40, 4), b = V(-22, 12) },
                currents = new[] { V(-8, -28), V(35, -6) },
                currentPush = 2,
                chests = new[] { V(-57, -30), V(54, -24), V(-8, -20), V(4, 10) },
                shops = new[] { V(-34, -18), V(22, 6) }
            };
            return mapDefs;
        }

        // ---- forma ---------------------------------------------------------
        static float EllD(MEll e, float x, float z)
        {
            // Normalised elliptic distance: below 1 inside, exactly 1 on the rim. For the island
            // E(0, -16, 64, 48), the point (32, -16) gives dx 0.5 and dz 0, so 0.5.
            float dx = (x - e.x) / e.rx, dz = (z - e.z) / e.rz;
            return Mathf.Sqrt(dx * dx + dz * dz);
        }

        static float SegDist(float px, float pz, Vector2 a, Vector2 b, out float t)
        {
            // Projects the point onto segment a-b; t is the clamped projection parameter, 0 at a
            // and 1 at b.
            float dx = b.x - a.x, dz = b.y - a.y;
            float l2 = dx * dx + dz * dz;
            // A zero-length segment is treated as the point a. Example: a (0,0), b (10,0), p (4,3)
            // gives t 0.4 and distance 3, while p (-5,0) clamps t to 0 and gives 5.
            t = l2 < 1e-6f ? 0 : Mathf.Clamp01(((px - a.x) * dx + (pz - a.y) * dz) / l2);
            float ex = a.x + dx * t - px, ez = a.y + dz * t - pz;
            return Mathf.Sqrt(ex * ex + ez * ez);
        }

        static float PolyDist(float x, float z, Vector2[] p)
        {
            // Starts huge, so a polyline with fewer than two points returns 1e9 and never counts
            // as near.
            float best = 1e9f;
            for (int i = 0; i + 1 < p.Length; i++)
                best = Mathf.Min(best, SegDist(x, z, p[i], p[i + 1], out var _));
            return best;
        }

        /// <summary>
        /// Sky maps are land inside any isle; other maps use one island shape with a slightly noisy
        /// coastline.
        /// </summary>
        bool IsLand(float x, float z)
        {
            MapDef m = mapDef;
            if (m.sky)
            {
                for (int i = 0; i < m.isles.Length; i++)
                    if (EllD(m.isles[i], x, z) < 1f) return true;
                return false;
            }
            MEll e = m.island;
            float dx = Mathf.Abs((x - e.x) / e.rx), dz = Mathf.Abs((z - e.z) / e.rz);
            // An exponent of 2.6 makes a superellipse, squarer than an ellipse, so corners reach
            // further out than plain EllD would allow.
            float r = Mathf.Pow(Mathf.Pow(dx, 2.6f) + Mathf.Pow(dz, 2.6f), 1f / 2.6f); // superelipse
            // The sine-cosine term shifts the coastline by up to 0.05 of the radius, so a point at
            // r 0.97 may fall on either side of the shore depending on its position.
            return r + 0.05f * Mathf.Sin(x * 0.21f) * Mathf.Cos(z * 0.17f) < 1f;
        }

        float LandH(float x, float z)
        {
            // Returning far below every platform lets any fall logic treat the point as open void.
            if (!IsLand(x, z)) return -1000; // too far out: the void, let gravity win
            MapDef m = mapDef;
            // Base ground is height 0, and every Max below keeps the result at 0 or higher.
            float h = 0;
            if (m.sky)
            {
                for (int i = 0; i < m.isles.Length; i++)
                {
                    MEll e = m.isles[i];
                    float d = EllD(e, x, z);
                    // Each isle is a low dome: its h at the rim rising by up to 0.6 at the centre.
                    // Overlapping isles take the higher surface.
                    if (d < 1f) h = Mathf.Max(h, e.h + (1 - d) * 0.6f);
                }
                return h;
            }
            for (int i = 0; i < m.plats.Length; i++)
            {
                MEll e = m.plats[i];
                float d = EllD(e, x, z);
                // Plateaus have a flat top with a ramp over their outer 12% of radius. Example: h
                // 6 at d 0.94 gives (0.06 / 0.12) × 6 = 3, and any d at or below 0.88 gives the
                // full 6.
                if (d < 1f) h = Mathf.Max(h, e.h * Mathf.Clamp01((1 - d) / 0.12f));
            }
            // Pads are flat at full height right up to their rim, with no ramp.
            for (int i = 0; i < m.pads.Length; i++)
                if (EllD(m.pads[i], x, z) < 1f) h = Mathf.Max(h, m.pads[i].h);
            return h;
        }

        /// <summary>
        /// Returns -1 for dry ground or the water kind of the lake or river at the point.
        /// </summary>
        int WaterAt(float x, float z)
        {
            MapDef m = mapDef;
            if (m.sky) return -1;
            // Order sets precedence: a pad beats a lake, and a lake beats a river, so a point in
            // both a lake and a river reports lakeKind.
            for (int i = 0; i < m.pads.Length; i++) // pedras secas por cima da água
                if (EllD(m.pads[i], x, z) < 1f) return -1;
            for (int i = 0; i < m.lakes.Length; i++)
                if (EllD(m.lakes[i], x, z) < 1f) return m.lakeKind;
            for (int i = 0; i < m.rivers.Length; i++)
                if (PolyDist(x, z, m.rivers[i].p) < m.rivers[i].w) return m.riverKind;
            return -1;
        }

        bool Walkable(float x, float z)
        {
            if (!IsLand(x, z)) return false;
            int w = WaterAt(x, z);
            // Only kind 1 water is walkable; every other water kind blocks movement.
            return w < 0 || w == 1;
        }

        // ------------------------------------------------------------- tabuleiro
        static float Q(float v, float step) { return Mathf.Round(v / step) * step; }

        static Vector2 Catmull(Vector2 p0, Vector2 p1, Vector2 p2, Vector2 p3, float t)
        {
            float t2 = t * t, t3 = t2 * t;
            // Uniform Catmull-Rom: it passes through p1 at t 0 and p2 at t 1, with p0 and p3
            // shaping the tangents.
            return 0.5f * (2 * p1 + (-p0 + p2) * t + (2 * p0 - 5 * p1 + 4 * p2 - p3) * t2
                + (-p0 + 3 * p1 - 3 * p2 + p3) * t3);
        }

        static List<Vector2> SampleSpline(Vector2[] pts, bool closed, int per = 40)
        {
            var r = new List<Vector2>();
            // A closed curve has one segment per point, since the last point joins back to the
            // first; an open curve has one fewer.
            int n = pts.Length, segs = closed ? n : n - 1;
            for (int s = 0; s < segs; s++)
            {
                // Closed curves wrap neighbour indices; open curves repeat the end point as its
                // own neighbour so the first and last segments still have four controls.
                Vector2 p0 = closed ? pts[(s - 1 + n) % n] : pts[Mathf.Max(s - 1, 0)];
                Vector2 p1 = pts[s];
                Vector2 p2 = closed ? pts[(s + 1) % n] : pts[s + 1];
                Vector2 p3 = closed ? pts[(s + 2) % n] : pts[Mathf.Min(s + 2, n - 1)];
                // Samples t from 0 up to but not including 1, so shared segment ends are not
                // duplicated.
                for (int i = 0; i < per; i++) r.Add(Catmull(p0, p1, p2, p3, i / (float)per));
            }
            // Adds the final end, giving segs × per + 1 points; a 13-point closed loop yields 13 ×
            // 40 + 1 = 521.
            r.Add(closed ? pts[0] : pts[n - 1]);
            return r;
        }

        static float[] ArcLen(List<Vector2> p)
        {
            var c = new float[p.Count];
            // Cumulative chord length: c[0] is 0 and the last entry is the polyline's total
            // length.
            for (int i = 1; i < p.Count; i++) c[i] = c[i - 1] + (p[i] - p[i - 1]).magnitude;
            return c;
        }

        /// Ponto na posição s de arco, por busca binária.
        static Vector2 AtLen(List<Vector2> p, float[] c, float s)
        {
            // Clamping keeps the search inside the table for s below 0 or past the end.
            s = Mathf.Clamp(s, 0, c[c.Length - 1]);
            int lo = 0, hi = c.Length - 1;
            // Keeps c[lo] ≤ s ≤ c[hi] until the two indices are neighbours.
            while (hi - lo > 1)
            {
                int mid = (lo + hi) / 2;
                if (c[mid] <= s) lo = mid; else hi = mid;
            }
            float seg = c[hi] - c[lo];
            // Zero-length spans, from repeated points, return p[lo] instead of dividing by zero.
            return Vector2.Lerp(p[lo], p[hi], seg > 1e-5f ? (s - c[lo]) / seg : 0);
        }

        void GenMapPath(System.Random r) // r sobra no contrato: o mapa é forma pura
        {
            spaces.Clear();
            mapBrs.Clear();
            MapDef m = mapDef;
            var loop = SampleSpline(m.loop, true);
            float[] cum = ArcLen(loop);
            float total = cum[cum.Length - 1];
            // Evenly spaced by arc length, with at least 30 spaces. For example a 260-long loop
            // with spacing 4 gives 65 spaces.
            int n = Mathf.Max(30, Mathf.RoundToInt(total / m.spacing));
            // Indices 0 to mainCount-1 are the main loop; every branch space is appended after
            // them, which the repulsion pass relies on.
            mainCount = n;
            for (int i = 0; i < n; i++)
            {
                Vector2 p = AtLen(loop, cum, i * total / n);
                // The modulo makes the last space lead back to space 0, closing the loop.
                spaces.Add(new PSpace { pos = new Vector3(p.x, 0, p.y), next0 = (i + 1) % n });
            }

            // Branches: a side route leaving at a main space and rejoining
            // later, through the desc's curve points.
            for (int b = 0; b < m.br.Length; b++)
            {
                MBranch br = m.br[b];
                // Fractions map to main indices: with n 60, a 0.36 gives 22 and b 0.83 gives 50.
                // The modulo turns 1.0 into 0, and a later b than a is not required, as the
                // wrapping 0.9 to 0.06 branch shows.
                int fi = Mathf.RoundToInt(br.a * n) % n, ri = Mathf.RoundToInt(br.b * n) % n;
                if (fi == 0) fi = 1; // never branch from the entry: start stays a start
                // If two descriptions land on the same fork space, the earlier one wins.
                // PSpace.fork keeps the description index b, which then no longer matches the
                // mapBrs index.
                if (spaces[fi].next1 >= 0) continue; // occupied: this desc disables itself
                Vector2[] all = new Vector2[br.mid.Length + 2];
                all[0] = new Vector2(spaces[fi].pos.x, spaces[fi].pos.z);
                for (int k = 0; k < br.mid.Length; k++) all[1 + k] = br.mid[k];
                // The open spline runs from the fork space through the mid points to the rejoin
                // space, so the branch leaves and arrives smoothly.
                all[all.Length - 1] = new Vector2(spaces[ri].pos.x, spaces[ri].pos.z);
                var curve = SampleSpline(all, false);
                float[] cc = ArcLen(curve);
                float ct = cc[cc.Length - 1];
                // Counts only interior spaces, with at least 2; the fork and join endpoints are
                // existing main spaces.
                int cnt = Mathf.Max(2, Mathf.RoundToInt(ct / m.spacing) - 1); // interiors
                int first = spaces.Count;
                for (int k = 1; k <= cnt; k++)
                {
                    // Steps of ct / (cnt + 1) keep the spaces evenly spaced and skip both
                    // endpoints.
                    Vector2 p = AtLen(curve, cc, k * ct / (cnt + 1));
                    // spaces.Count is read before Add, so it is this space's own index and + 1 is
                    // the next branch space; the last one links to the join space.
                    spaces.Add(new PSpace { pos = new Vector3(p.x, 0, p.y), fork = b,
                        next0 = k < cnt ? spaces.Count + 1 : ri });
                }
                // Hooking next1 only after the interiors exist means a fork space points at a
                // complete chain.
                spaces[fi].next1 = first;
                mapBrs.Add(new MapBr { fork = fi, first = first, last = spaces.Count - 1, join = ri, obst = br.obst });
            }

            int total2 = spaces.Count;
            for (int pass = 0; pass < 12; pass++)
            {
                // Repulsão: casas dos ramos se afastam de casas que não são
                // vizinhas de caminho e estão a menos de 2.9; meio passo do vão.
                for (int i = n; i < total2; i++)
                    for (int j = 0; j < total2; j++)
                    {
                        // Neighbours along the path may sit closer than the minimum and are left
                        // alone.
                        if (i == j || Adjacent(i, j)) continue;
                        Vector3 a = spaces[i].pos, bh = spaces[j].pos;
                        float dx = a.x - bh.x, dz = a.z - bh.z, d = Mathf.Sqrt(dx * dx + dz * dz);
                        const float min = 2.9f;
                        // Only branch spaces move, so the main loop keeps its even spacing.
                        // Coincident points have no push direction and stay put.
                        if (d < min && d > 0.0001f)
                        {
                            // Moves by half the gap. At d 2.0 the push factor is 0.9 × 0.5 / 2 =
                            // 0.225, a move of 0.45. Positions update in place, so later pairs in
                            // the same pass see them.
                            float push = (min - d) * 0.5f / d;
                            spaces[i].pos = new Vector3(a.x + dx * push, 0, a.z + dz * push);
                        }
                    }
            }
            // Runs after repulsion, once every x and z is final; the loop above resets y to 0.
            MapHeights();

            for (int b = 0; b < mapBrs.Count; b++)
            {
                MapBr br = mapBrs[b];
                Vector3 fk = spaces[br.fork].pos, fr = spaces[br.first].pos;
                // The obstacle sits halfway between the fork and the first branch space, facing
                // along that step.
                br.obstPos = Vector3.Lerp(fk, fr, 0.5f);
                // Atan2(x, z) measures yaw from +z toward +x, so a step of (1, 0, 1) gives 45°.
                Vector3 d = fr - fk; d.y = 0; br.obstYaw = Mathf.Atan2(d.x, d.z) * Mathf.Rad2Deg;
            }
            // Fixed for every map, matching the z of -16 used by most island centres.
            boardCenter = new Vector3(0, 0, -16);
            boardSize = 120;
        }

        bool Adjacent(int i, int j)
        {
            PSpace a = spaces[i], b = spaces[j];
            // Checks both directions, so i and j count as neighbours if either links to the other
            // through next0 or next1.
            return a.next0 == j || a.next1 == j || b.next0 == i || b.next1 == i;
        }

        // ------------------------------------------------------------- overlay
        void DrawMapOverlay()
        {
            // Draws only on the board with no extension mode active, and needs a map and a camera
            // for projection.
            if (mapDef == null || cam == null || st != PSt.Board || mgExt || duelExt) return;
            // Weather index 0 draws no panel; other values index the name, colour and description
            // tables.
            if (mapWeather > 0)
            {
                // Anchored 470 units from the right edge of the GUI space, just below the top.
                var wr = new Rect(Gui.W - 470, 64, 450, 48);
                Gui.RoundRect(wr, new Color(0.03f, 0.04f, 0.08f, 0.72f), 12);
                Gui.RoundRect(new Rect(wr.x + 10, wr.y + 12, 24, 24), WeatherColors[mapWeather], 12);
                Gui.Text(new Rect(wr.x + 44, wr.y + 2, wr.width - 54, 24), WeatherNames[mapWeather],
                    17, WeatherColors[mapWeather], TextAnchor.MiddleLeft, 1);
                Gui.TextFit(new Rect(wr.x + 44, wr.y + 24, wr.width - 54, 20), WeatherDescs[mapWeather],
                    13, Gui.GlassSub, TextAnchor.MiddleLeft, 0);
            }
            // Tags do tabuleiro: pedágio, portão e ponte caída nos forks.
            for (int i = 0; i < mapObs.Count; i++)
            {
                MapOb ob = mapObs[i];
                Vector3 at = mapBrs[ob.br].obstPos + Vector3.up * 4.4f;
                string tag; Color tc;
                // Tolls always show their cost and gates show their state; any other obstacle kind
                // is labelled only while its state is nonzero, showing the fallen bridge's timer.
                if (ob.kind == 3) { tag = TollName + ": " + ob.toll + " moedas"; tc = Hex("ffd23f"); }
                else if (ob.kind == 1) { tag = GateName + (ob.state == 1 ? ": FECHADO" : ": aberto"); tc = ob.state == 1 ? Hex("ff8a7a") : Hex("9cff8a"); }
                else if (ob.state != 0) { tag = BridgeName + ": caída (" + ob.timer + ")"; tc = Hex("ff8a7a"); }
                else continue;
                WorldTag(at, tag, tc, 14);
            }
            // Marks the sweep's start point only while sweepState is 1.
            if (sweepState == 1 && sweepT != null)
                WorldTag(sweepA + Vector3.up * 3.2f, "! " + SweepName + " armado", Hex("ffb020"), 15);
            // The merchant and star are labelled only while their objects are active, so hidden
            // ones leave no floating text.
            if (merchantAt > 0 && merchantT != null && merchantT.gameObject.activeSelf)
                WorldTag(merchantT.position + Vector3.up * 3, "Mercador Andarilho", Hex("2ac8b8"), 13);
            if (starAt > 0 && starT != null && starT.gameObject.activeSelf)
                WorldTag(starT.position + Vector3.up * 1.2f, "Estrela Errante", Hex("ffd23f"), 13);
            for (int m = 0; m < mapMons.Count; m++)
            {
                MapMon mm = mapMons[m];
                // A monster is labelled only while it has marks; kinds 6 and 2 get taller offsets
                // of 6 and 7, others 3.4.
                if (mm.marks.Count > 0 && mm.root != null)
                    WorldTag(mm.root.position + Vector3.up * (mm.kind == 6 ? 6f : mm.kind == 2 ? 7 : 3.4f),
                        MonNames[mm.kind], Hex("ff6a5a"), 13);
            }
            // With askKind 2 and a valid askA, a toll fork previews its cost above the first
            // branch space, where the player would pay to enter.
            if (askKind == 2 && askA >= 0 && askA < spaces.Count)
            {
                MapOb ob = ObAtFork(askA);
                if (ob != null && ob.kind == 3 && spaces[askA].next1 >= 0)
                    WorldTag(spaces[spaces[askA].next1].pos + Vector3.up * 3.2f,
                        "pedágio: " + ob.toll + " moedas", Hex("ffd23f"), 16);
            }
        }

        void WorldTag(Vector3 world, string text, Color c, int size)
        {
            Vector3 sp = cam.WorldToScreenPoint(world);
            // Skips points behind or too close to the camera (depth under 1) and anything more
            // than 70 away.
            if (sp.z < 1 || sp.z > 70) return;
            // Screen y counts up from the bottom while GUI y counts down, so it is flipped, then
            // divided by Gui.Scale into GUI units.
            float x = sp.x / Gui.Scale, y = (Screen.height - sp.y) / Gui.Scale;
            // Tags well off screen are dropped; the margins let a wide tag whose centre is just
            // outside still show its visible half.
            if (x < -200 || x > Gui.W + 200 || y < -40 || y > Gui.H + 40) return;
            // Nunca faixa maciça: fonte pequena e fundo estreito.
            float w = Mathf.Clamp(text.Length * size * 0.56f + 24, 80, 360);
            var a = new Rect(x - w * 0.5f, y - 15, w, 30);
            Gui.RoundRect(a, new Color(0.03f, 0.04f, 0.08f, 0.66f), 9);
            // Insets the text by 8 on each side, and TextFit is given the remaining width, so long
            // labels stay inside the clamped box.
            Gui.TextFit(new Rect(a.x + 8, a.y, a.width - 16, a.height), text, size, c, TextAnchor.MiddleCenter, 1);
        }
    }
}
