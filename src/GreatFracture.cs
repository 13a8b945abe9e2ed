using System;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex {
// GREAT FRACTURE — a huge chasm crossing the Fractured Kingdom. The main crack starts
// R0 out from the kingdom centre along Dir and runs ~820 m along a wobbling path,
// tapering at both ends, with narrower side forks branching off it. Each point is a
// sphere of chasm radius swept along the path, so the crack has kinks and frayed
// offshoots instead of being a clean ribbon. Coverage is voxelised to a hash set
// (4 m cells) for an O(1) "is this point in the chasm?" test.
public static class GreatFracture {
    public struct Pt { public Vector2 p; public Vector2 dir;   public float w; public int depth; }

    static List<Pt> pts;
    static HashSet<long> cells;
    static readonly object lk = new object();

    public static Vector2 Dir { get { return new Vector2(-0.25f, -0.97f).normalized; } }
    public static Vector3 Center { get { Vector2 c = WorldGen.FKC + Dir * 740f; return new Vector3(c.x, 0f, c.y); } }

    // Centerline points (x,z) of the main crack and its forks.
    public static List<Pt> Points { get { Ensure(); return pts; } }

    public const float R0 = 330f, R1 = 1150f, Step = 2.2f;
    const float CellSize = 4f;

    // True where the Fracture eats the world.
    public static bool Covers(float x, float z) {
        Vector2 c = WorldGen.FKC;
        float dx = x - c.x, dz = z - c.y;
        // Cheap early out before building anything: 1450 m from the kingdom centre is past R1 and
        // past the farthest the crack can reach (R0 + 820 m walk plus forks), so points outside
        // never trigger the build.
        if (dx * dx + dz * dz > 1450f * 1450f) return false;
        Ensure();
        return cells.Contains(Key(Mathf.FloorToInt(x / CellSize), Mathf.FloorToInt(z / CellSize)));
    }

    /// <summary>
    /// Packs two signed cell indices into one long; the (uint) cast keeps a negative cz from
    /// sign-extending over the cx bits.
    /// </summary>
    static long Key(int cx, int cz) { return ((long)cx << 32) ^ (uint)cz; }

    /// <summary>
    /// Builds points and cells once, lazily, under a double-checked lock; cells is assigned last so
    /// a reader that sees it non-null also sees pts.
    /// </summary>
    static void Ensure() {
        if (cells != null) return;
        lock (lk) {
            if (cells != null) return;
            List<Pt> built = new List<Pt>();
            // Fixed seed, so every client and server walks the identical chasm; changing the seed
            // or the order of random draws reshapes the whole crack.
            System.Random rd = new System.Random(4242);
            Func<float, float, float> R = (a, b) => a + (float)rd.NextDouble() * (b - a);

            // WALKER — wobbles a sphere along a heading, spawning side forks.
            // Depth 0 is the main crack; forks are narrower/shorter.
            Action<Vector2, float, float, float, int> Walk = null;
            Walk = (p, ang, len, width, depth) => {
                // At least 2 steps so (steps - 1) below is never zero; e.g. len 820 / 2.2 gives
                // 373 steps.
                int steps = Mathf.Max(2, Mathf.RoundToInt(len / Step));
                float home = ang;
                for (int s = 0; s < steps; s++) {
                    float t = (float)s / (steps - 1);
                    // Main crack tapers to narrow at both ends via a sine hump (t * 1.06 makes it
                    // hit zero slightly before the last step); forks only taper towards their tip.
                    float taper = depth == 0 ? Mathf.Sin(Mathf.Clamp01(t * 1.06f) * Mathf.PI) : (1f - t);
                    // Width never drops under 0.6 m; with width 9 and taper 0 the base is 9 * 0.25
                    // = 2.25 m.
                    float w = Mathf.Max(0.6f, width * (0.25f + 0.75f * taper));
                    built.Add(new Pt { p = p, dir = new Vector2(Mathf.Cos(ang), Mathf.Sin(ang)), w = w, depth = depth });
                    ang += R(-0.16f, 0.16f);                              // wobble
                    // Pulls the heading 6% back toward the starting angle each step so the wobble
                    // meanders instead of drifting off course.
                    ang = Mathf.LerpAngle(ang * Mathf.Rad2Deg, home * Mathf.Rad2Deg, 0.06f) * Mathf.Deg2Rad;
                    p += new Vector2(Mathf.Cos(ang), Mathf.Sin(ang)) * Step;
                    // Forks only from depth 0 and 1 and never within 6 steps of either end, so
                    // recursion stops at depth 2.
                    if (depth < 2 && s > 6 && s < steps - 6 && rd.NextDouble() < (depth == 0 ? 0.035 : 0.05)) {
                        Walk(p, ang + (rd.NextDouble() < 0.5 ? 1f : -1f) * R(0.6f, 1.2f),  // fork off
                             R(60f, 190f) * (depth == 0 ? 1f : 0.5f), w * 0.55f, depth + 1);
                    }
                }
            };

            Vector2 d = Dir;
            Vector2 start = WorldGen.FKC + d * R0;
            Walk(start, Mathf.Atan2(d.y, d.x), 820f, 9f, 0);

            // Voxelise: any cell within the chasm radius of a centerline point.
            HashSet<long> set = new HashSet<long>();
            foreach (Pt pp in built) {
                // Radius widened by 3 m so cells on the edge of a sphere still count as chasm.
                float rr = pp.w + 3f;                                          // +3 m cushion
                // Marks every cell in the square bounding the widened radius, so coverage is
                // slightly generous at the corners.
                int x0 = Mathf.FloorToInt((pp.p.x - rr) / CellSize), x1 = Mathf.FloorToInt((pp.p.x + rr) / CellSize);
                int z0 = Mathf.FloorToInt((pp.p.y - rr) / CellSize), z1 = Mathf.FloorToInt((pp.p.y + rr) / CellSize);
                for (int cx = x0; cx <= x1; cx++)
                    for (int cz = z0; cz <= z1; cz++) set.Add(Key(cx, cz));
            }
            pts = built; cells = set;
        }
    }
}
}
