/*
 * Holds terrain precomputation and data types for the partial WorldGen class. ShapeData's static
 * constructor runs once on first use and samples LandRaw at every grid column centre. It then runs
 * Dijkstra from the centre column to fill a travel-cost field, builds a road polyline through the
 * Route anchors and buckets its segments into coarse cells for lookup. Last, it walks from each
 * port city out to its coast. MinHeap is the priority queue for that Dijkstra pass, and ColGrid
 * merges a 32x32 block of collision cells into as few faces as it can.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace SelvaNex
{
    // Deterministic chunk terrain.
    public partial class WorldGen
    {
        struct Stamp { public float x, z, target, inner, outer; public bool settle; }
        struct SettleDef
        {
            public string key, name;
            public int kind;
            public SettleStyle style;
            public Zone zone;
            public Vector2 anchor;
            public float r;
            public bool roadSide;
        }
        // Every visitable town's key, generated name and style.
        public class Settlement
        {
            public string name, key;
            public int kind;
            public SettleStyle style;
            public Zone zone;
            public Vector2 c;
            public float r, g;           // town radius and groundY
            public Vector2 front;
            public bool ok;
            public int shrine = -1;
        }
        public enum SettleStyle { Swamp = 0, Desert = 1, Ice = 2, Forest = 3, Ruins = 4, Camp = 5, PortEast = 6, PortWest = 7 }

        // Pure-data base built once: the land heightmap, the Dijkstra progress field,
        // the road polyline with its cell index, and the coast points of both ports.
        static class ShapeData
        {
            const int RCell = 64;
            const float RMargin = 470f;

            /// <summary>
            /// Both arrays are 262144 = 512x512 long while the loops filling them are bounded by
            /// GN, so GN*GN must not exceed this length.
            /// </summary>
            public static readonly float[] land = new float[262144];   // LandRaw per prism column
            public static readonly float[] prog = new float[262144];   // Dijkstra distance field
            public static readonly Vector2[] road;                      // dense centreline polyline
            public static readonly Dictionary<int, int[]> roadCells;    // RKey -> segment indices
            public static readonly Vector2 portEast, portWest;          // coast walked out from each port city

            static ShapeData()
            {
                // Each sample is taken at a column's centre (the +0.5), with column 0 starting at
                // -20480 on both axes.
                for (int z = 0; z < GN; z++)
                    for (int x = 0; x < GN; x++)
                        land[z * GN + x] = LandRaw(-20480f + (x + 0.5f) * GCell,
                                                    -20480f + (z + 0.5f) * GCell);
                // Order matters: BuildProgress reads land, so land must be filled first, and
                // BuildRoadCells indexes the polyline that BuildRoad returns.
                BuildProgress();
                road = BuildRoad();
                roadCells = BuildRoadCells(road);
                portEast = FindCoast(CityPortoLeste, new Vector2(1, 0));
                portWest = FindCoast(CityPortoOeste, new Vector2(-1, 0));
            }

            static void BuildProgress()
            {
                for (int i = 0; i < prog.Length; i++) prog[i] = float.MaxValue;
                // 131328 = 256*512 + 256, i.e. row 256, column 256 of a 512-wide grid.
                int seed = 131328;     // centre column
                prog[seed] = 0f;

                // 8-connected Dijkstra from the centre; water columns cost 1.6x land.
                var heap = new MinHeap(MapRes);
                heap.Push(0f, seed);
                int[] dx = { 1, -1, 0, 0, 1, 1, -1, -1 }, dz = { 0, 0, 1, -1, 1, -1, 1, -1 };
                float[] len = { 1, 1, 1, 1, 1.4142f, 1.4142f, 1.4142f, 1.4142f };
                while (heap.Count > 0)
                {
                    heap.Pop(out float d, out int cur);
                    // A column can be pushed again each time its cost improves; older, larger
                    // entries are skipped here instead of being removed from the heap.
                    if (d > prog[cur]) continue;
                    int cx = cur % GN, cz = cur / GN;
                    for (int k = 0; k < 8; k++)
                    {
                        int nx = cx + dx[k], nz = cz + dz[k];
                        if (nx < 0 || nz < 0 || nx >= GN || nz >= GN) continue;
                        int ni = nz * GN + nx;
                        // Edge cost is the step length in cells times GCell, times 1.6 when the
                        // entered column has land <= 0: a straight land step adds 1 GCell, a
                        // diagonal step into water about 2.26 GCell. No column is impassable, so
                        // every column ends with a finite value.
                        float sc = d + len[k] * GCell * (land[ni] > 0f ? 1f : 1.6f);
                        if (sc < prog[ni]) { prog[ni] = sc; heap.Push(sc, ni); }
                    }
                }
            }

            // Polyline through the route anchors: Perlin wander plus a sine detour near
            // the Alps, enveloped by sin(t*pi) so every anchor stays on the line.
            static Vector2[] BuildRoad()
            {
                var pts = new List<Vector2>();
                for (int s = 0; s < Route.Length - 1; s++)
                {
                    Vector2 a = Route[s], b = Route[s + 1];
                    float len = Vector2.Distance(a, b);
                    // At least two samples per segment, otherwise about one per 40 units: a
                    // 400-unit segment gives n=10 and t = 0, 0.1, ..., 0.9.
                    int n = Mathf.Max(2, Mathf.RoundToInt(len / 40f));
                    // Left-hand unit normal of a→b; dividing by len requires consecutive anchors
                    // to be distinct.
                    Vector2 nrm = new Vector2(-(b.y - a.y), b.x - a.x) / len;
                    for (int i = 0; i < n; i++)
                    {
                        // t stays below 1, so b is not added here; it becomes the next segment's
                        // t=0 point, and the final anchor is appended after the loop.
                        float t = (float)i / n;
                        Vector2 p = Vector2.Lerp(a, b, t);
                        // 1 at AlpsC, falling linearly to 0 at distance AlpsR and staying 0
                        // beyond, so the sine detour only bends the road near the Alps; for an
                        // 840-unit segment its argument runs from 0 to 2 radians.
                        float nearAlps = Mathf.Clamp01(1f - Vector2.Distance(p, AlpsC) / AlpsR);
                        float off = Mathf.Sin(t * 3.1415927f)
                                  * ((Perlin(p.x * .0007f + 3f, p.y * .0007f) - 0.5f) * 900f
                                     + nearAlps * Mathf.Sin(t * len / 420f) * 380f);
                        // Elfwood: straight walk, not a surveyor's road.
                        if (a == ElfRoadEnd || b == ElfRoadEnd) off = 0f;
                        pts.Add(p + nrm * off);
                    }
                }
                pts.Add(Route[Route.Length - 1]);
                return pts.ToArray();
            }

            /// <summary>
            /// Packs a cell pair into one int: cx=0, cz=0 gives 1000*4000+1000 = 4001000. Keys stay
            /// distinct while cz+1000 lies in 0..3999.
            /// </summary>
            public static int RKey(int cx, int cz) => (cx + 1000) * 4000 + (cz + 1000);

            static Dictionary<int, int[]> BuildRoadCells(Vector2[] pts)
            {
                var buckets = new Dictionary<int, List<int>>();
                for (int s = 0; s < pts.Length - 1; s++)
                {
                    Vector2 a = pts[s], b = pts[s + 1];
                    // Each segment's bounding box is grown by RMargin on every side before mapping
                    // to ElfGiantCell cells, so a point within RMargin of a segment on both axes
                    // lands in a cell that lists it.
                    int cxMin = Mathf.FloorToInt((Mathf.Min(a.x, b.x) - RMargin) / ElfGiantCell);
                    int cxMax = Mathf.FloorToInt((Mathf.Max(a.x, b.x) + RMargin) / ElfGiantCell);
                    int czMin = Mathf.FloorToInt((Mathf.Min(a.y, b.y) - RMargin) / ElfGiantCell);
                    int czMax = Mathf.FloorToInt((Mathf.Max(a.y, b.y) + RMargin) / ElfGiantCell);
                    for (int cz = czMin; cz <= czMax; cz++)
                        for (int cx = cxMin; cx <= cxMax; cx++)
                        {
                            int k = RKey(cx, cz);
                            if (!buckets.TryGetValue(k, out var list)) buckets[k] = list = new List<int>(4);
                            // Segments are visited in index order, so each cell's list is
                            // ascending and holds each index at most once.
                            list.Add(s);
                        }
                }
                var map = new Dictionary<int, int[]>(buckets.Count);
                foreach (var kv in buckets) map[kv.Key] = kv.Value.ToArray();
                return map;
            }

            // Walks outward from the city in LotHalf steps until the continent ends,
            // then backs off 30 u from the last land point.
            static Vector2 FindCoast(Vector2 from, Vector2 dir)
            {
                Vector2 p = from;
                for (int i = 0; i < 1200; i++)
                {
                    Vector2 q = p + dir * LotHalf;
                    // The threshold is tested on the next step before moving, so p is always the
                    // last point accepted; if the first step is already below 0.03, p stays at
                    // from.
                    if (ContinentL(q.x, q.y) < 0.03f) break;
                    p = q;
                }
                // Subtracting dir moves the result back toward the city; if 1200 steps never leave
                // land, it is the point after the last step minus 30.
                return p - dir * 30f;
            }
        }

        // Binary min-heap with parallel key/value arrays (one allocation pair, no node
        // objects). Resize is a fallback for a caller that outruns the initial capacity.
        sealed class MinHeap
        {
            float[] k;
            int[] v;
            int n;
            public int Count => n;
            /// <summary>
            /// Pop requires Count &gt; 0.
            /// </summary>
            public MinHeap(int cap) { k = new float[cap]; v = new int[cap]; }

            public void Push(float key, int val)
            {
                if (n == k.Length)
                {
                    Array.Resize(ref k, n * 2);
                    Array.Resize(ref v, n * 2);
                }
                int i = n++;
                while (i > 0)                     // sift up: bubble the hole, write once
                {
                    int p = (i - 1) >> 1;
                    if (k[p] <= key) break;
                    k[i] = k[p]; v[i] = v[p];
                    i = p;
                }
                k[i] = key; v[i] = val;
            }

            public void Pop(out float key, out int val)
            {
                key = k[0]; val = v[0];
                // The last element is detached and sifted down from the root into the hole; when
                // the heap empties, this writes the popped entry back into slot 0, which Count
                // already excludes.
                float lk = k[--n];
                int lv = v[n];
                int i = 0;
                while (true)                      // sift down: one move per level
                {
                    int c = (i << 1) + 1;
                    if (c >= n) break;
                    if (c + 1 < n && k[c + 1] < k[c]) c++;
                    if (k[c] >= lk) break;
                    k[i] = k[c]; v[i] = v[c];
                    i = c;
                }
                k[i] = lk; v[i] = lv;
            }
        }

        // 32x32 collision grid: top cells plus four side planes (+X, -X, +Z, -Z).
        sealed partial class ColGrid
        {
            public readonly bool[] on = new bool[1024];
            public readonly float[] h = new float[1024];
            /// <summary>
            /// Side planes are indexed face*1024 + z*32 + x, with face 0 +X, 1 -X, 2 +Z, 3 -Z.
            /// </summary>
            public readonly bool[] sOn = new bool[4096];
            public readonly float[] s0 = new float[4096];
            public readonly float[] s1 = new float[4096];

            // Greedy-merges equal-height top cells into rectangles and equal side cells
            // into runs, emitting each as one face.
            public void Emit(MB m, int x0, int z0)
            {
                for (int row = 0; row < 32; row++)
                    for (int col = 0; col < 32; col++)
                    {
                        int i = row * 32 + col;
                        if (!on[i]) continue;
                        float y = h[i];
                        // Width grows along the row first, then rows are added while the whole
                        // width matches: cells on at height 5 in columns 0..2 of rows 0 and 1 give
                        // one Top from (x0,z0) to (x0+3,z0+2).
                        int w = 1;
                        while (col + w < 32 && on[i + w] && h[i + w] == y) w++;
                        int d = 1;
                        for (; row + d < 32; d++)
                        {
                            int r = (row + d) * 32 + col;
                            bool full = true;
                            for (int k = 0; k < w; k++)
                                if (!on[r + k] || h[r + k] != y) { full = false; break; }
                            if (!full) break;
                        }
                        // Clearing on for covered cells stops later iterations emitting them
                        // again; this consumes the top grid, so on must be refilled before Emit
                        // runs again.
                        for (int dz = 0; dz < d; dz++)
                            for (int dx = 0; dx < w; dx++)
                                on[(row + dz) * 32 + col + dx] = false;
                        Top(m, x0 + col, z0 + row, x0 + col + w, z0 + row + d, y, Color.white, false);
                    }

                // The ±X planes merge along z within each x column; the +X face is placed at x+1,
                // the cell's far edge, and -X at x. The ±Z loop below mirrors this with x and z
                // swapped.
                for (int face = 0; face < 2; face++)
                    for (int x = 0; x < 32; x++)
                    {
                        int z = 0;
                        while (z < 32)
                        {
                            int i = face * 1024 + z * 32 + x;
                            if (!sOn[i]) { z++; continue; }
                            float y0 = s0[i], y1 = s1[i];
                            int end = z + 1;
                            for (; end < 32; end++)
                            {
                                int j = face * 1024 + end * 32 + x;
                                if (!sOn[j] || s0[j] != y0 || s1[j] != y1) break;
                            }
                            if (face == 0) SideXP(m, x0 + x + 1, z0 + z, z0 + end, y0, y1, Color.white, false);
                            else SideXN(m, x0 + x, z0 + z, z0 + end, y0, y1, Color.white, false);
                            // Jumping z to end skips the merged run, so side cells need no
                            // clearing and sOn is left unchanged.
                            z = end;
                        }
                    }

                for (int face = 2; face < 4; face++)
                    for (int z = 0; z < 32; z++)
                    {
                        int x = 0;
                        while (x < 32)
                        {
                            int i = face * 1024 + z * 32 + x;
                            if (!sOn[i]) { x++; continue; }
                            float y0 = s0[i], y1 = s1[i];
                            int end = x + 1;
                            for (; end < 32; end++)
                            {
                                int j = face * 1024 + z * 32 + end;
                                if (!sOn[j] || s0[j] != y0 || s1[j] != y1) break;
                            }
                            if (face == 2) SideZP(m, z0 + z + 1, x0 + x, x0 + end, y0, y1, Color.white, false);
                            else SideZN(m, z0 + z, x0 + x, x0 + end, y0, y1, Color.white, false);
                            x = end;
                        }
                    }
            }
        }

        class Bake
        {
            public GameObject go;
            public Mesh mesh;
            public Task task;
        }

        public struct Box
        {
            public Vector3 min, max; public Color32 col; public bool collide, glow, bottom;
            public Box(Vector3 min, Vector3 max, Color col, bool glow = false, bool collide = false)
            { this.min = min; this.max = max; this.col = col; this.glow = glow; this.collide = collide; bottom = false; }
        }

        public struct EntranceFrame
        {
            public float frontZ, doorY, doorH, halfW, pathZ, statueX;
        }

        public struct FallSite
        {
            public Vector2 top, dir;
            public float width;
            public bool cascade, stream;
            public byte style;
            public bool crack;
            public float lipY, drop;
            public Vector2 src;
            public float srcY, srcR, srcH;
            public Vector2 jet;
            public float jetY, jetV;
            public Vector2 pool;
            public float poolY, poolR, poolFloor;
            public bool poolInWater, dug;
            public Vector2[] upper, lower;
            public bool reachesWater;
        }

        public sealed class ChunkCopy
        {
            public int cx, cz;
            internal MB render, col, wtop;
            public float dist;
        }
    }
}
