/*
 * Builds the mansion duel map from boxes, then turns its colliders into a walkable node graph for
 * pathfinding. BuildMansion sets the theme, spawns, ground slab, fences and building sections, and
 * the small builders (Planter, Fence, Parapet, SlabHoles, Rail, TowerStairs) place repeated pieces
 * from a few numbers. BuildNavCo runs as a coroutine over the mapMin..mapMax box: it ray-samples
 * ground nodes in 3 m columns, links neighbours through NavLink, and sets navReady only when both
 * passes finish. NearestNode and FindPath then read the shared navNodes list, and FindPath uses
 * the heap and heapF lists as its priority queue. The atmosphere and fog methods copy the current
 * theme into Background.I and RenderSettings, and UpdateMapFx turns spinners and emits ember motes
 * each frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public partial class DuelMode : MonoBehaviour, IHallMode
    {
        #region 建造器

        /// <summary>
        /// Stacks four boxes upward from base b; the two top boxes take the leaf colour through
        /// Jit, and the second box is a thin, wide slab at 0.72 m.
        /// </summary>
        void Planter(Vector3 b, Color leaf)
        {
            // 17.5f / 50f is 0.35, half of this box's 0.7 height.
            SB(b + Vector3.up * (17.5f / 50f), V(0.8f, 0.7f, 0.8f), H("a86a48"), false);
            VB(b + Vector3.up * 0.72f, V(0.9f, 0.08f, 0.9f), H("c8865a"), false);
            VB(b + Vector3.up * 1.15f, V(0.9f, 0.8f, 0.9f), Jit(leaf, 0.08f), false);
            VB(b + Vector3.up * 1.6f, V(0.5f, 0.4f, 0.5f), Jit(leaf, 0.08f), false);
        }

        void Fence(Vector3 a, Vector3 b)
        {
            var wood = H("4a4358"); var rail = H("8f8796"); var post = H("c9a24a");
            // The direction is flattened, so ends at different heights don't tilt the rails. Ends
            // closer than 0.1 m build nothing, which also keeps LookRotation and the division by
            // len away from a zero vector.
            Vector3 d = b - a; d.y = 0f; float len = d.magnitude; if (len < 0.1f) return;
            var fwd = d / len;
            Quaternion rt = Quaternion.LookRotation(fwd);
            var mid = (a + b) * 0.5f;
            VBR(mid + Vector3.up * DashLen, V(0.6f, 0.6f, len), rt, rail, false);
            VBR(mid + Vector3.up * 2.4f, V(0.12f, 0.1f, len), rt, wood, false);
            VBR(mid + Vector3.up * 1.4f, V(0.12f, 0.1f, len), rt, wood, false);
            CB(mid + Vector3.up * 5f, V(0.5f, 10f, len), rt);
            // Pickets sit at slice centres (i + 0.5) / n, so none lands on an end pillar. A 242 m
            // side gives n = round(605) = 605, and every even picket gets a cap.
            int n = Mathf.Max(2, Mathf.RoundToInt(len / 0.4f));
            for (int i = 0; i < n; i++)
            {
                var p = a + d * ((i + 0.5f) / n);
                VB(p + Vector3.up * 1.6f, V(0.07f, 2.2f, 0.07f), wood, false);
                if (i % 2 == 0) VB(p + Vector3.up * 2.75f, V(0.1f, 0.12f, 0.1f), post, false);
            }
            // The loop runs to i == posts, giving posts + 1 pillars with one at each end. A 242 m
            // side gives posts = round(30.25) = 30, so 31 pillars about 8.07 m apart. Fences
            // meeting at a corner each place a pillar there.
            int posts = Mathf.Max(1, Mathf.RoundToInt(len / 8f));
            for (int i = 0; i <= posts; i++)
            {
                var p = a + d * ((float)i / posts);
                VB(p + Vector3.up * 1.6f, V(0.8f, 3.2f, 0.8f), Jit(rail, 0.04f), false);
                VB(p + Vector3.up * 3.3f, V(1f, 0.2f, 1f), Color.Lerp(rail, Color.white, 0.2f), false);
                VB(p + Vector3.up * 3.6f, V(0.4f, 0.4f, 0.4f), H("ffd890"), true);
            }
        }

        /// <summary>
        /// Builds a 0.5 m thick, 1.1 m high wall ring on the rectangle at height y, then rows of
        /// cap blocks along all four sides.
        /// </summary>
        void Parapet(float x0, float z0, float x1, float z1, float y,
            Color col, Color cap)
        {
            float t = 0.5f, hgt = 1.1f;
            // The two walls at z0 and z1 span the full x range. The two walls at x0 and x1 are
            // inset by t at both ends, so the corners are not filled twice.
            SBox(V(x0, y, z0), V(x1, y + hgt, z0 + t), col);
            SBox(V(x0, y, z1 - t), V(x1, y + hgt, z1), col);
            SBox(V(x0, y, z0 + t), V(x0 + t, y + hgt, z1 - t), col);
            SBox(V(x1 - t, y, z0 + t), V(x1, y + hgt, z1 - t), col);
            // Caps start 0.6 m in and repeat every 1.6 m while short of 0.4 m from the far end.
            // With x1 - x0 = 10 that gives six caps, at offsets 0.6, 2.2, 3.8, 5.4, 7.0 and 8.6.
            // Each cap is 0.06 wider than the wall, so it overhangs both faces.
            for (float x = x0 + 0.6f; x < x1 - 0.4f; x += 1.6f)
            {
                VB(V(x, y + hgt + 0.25f, z0 + t * 0.5f),
                    V(0.7f, 0.5f, t + 0.06f), cap, false);
                VB(V(x, y + hgt + 0.25f, z1 - t * 0.5f),
                    V(0.7f, 0.5f, t + 0.06f), cap, false);
            }
            for (float z = z0 + 0.6f; z < z1 - 0.4f; z += 1.6f)
            {
                VB(V(x0 + t * 0.5f, y + hgt + 0.25f, z),
                    V(t + 0.06f, 0.5f, 0.7f), cap, false);
                VB(V(x1 - t * 0.5f, y + hgt + 0.25f, z),
                    V(t + 0.06f, 0.5f, 0.7f), cap, false);
            }
        }

        /// <summary>
        /// Fills the rectangle between y0 and y1 with slab boxes, leaving out rectangular holes. It
        /// cuts the slab into a grid at every hole edge and merges solid cells row by row.
        /// </summary>
        void SlabHoles(float x0, float z0, float x1, float z1,
            float y0, float y1, Color col, params float[] holes)
        {
            var xs = new List<float> { x0, x1 }; var zs = new List<float> { z0, z1 };
            // Each hole takes four numbers: min x, min z, max x, max z. Leftover values fewer than
            // four are ignored. Edges are clamped so every cut line stays inside the slab.
            for (int h = 0; h + 3 < holes.Length; h += 4)
            {
                xs.Add(Mathf.Clamp(holes[h], x0, x1)); xs.Add(Mathf.Clamp(holes[h + 2], x0, x1));
                zs.Add(Mathf.Clamp(holes[h + 1], z0, z1)); zs.Add(Mathf.Clamp(holes[h + 3], z0, z1));
            }
            // After sorting, neighbouring values bound the cells. Duplicate edges make zero-width
            // cells, which the 0.01 checks skip.
            xs.Sort(); zs.Sort();
            for (int zi = 0; zi + 1 < zs.Count; zi++)
            {
                float zA = zs[zi], zB = zs[zi + 1]; if (zB - zA < 0.01f) continue;
                // run is the x where the current solid stretch began, and NaN means none is open.
                // For the mansion ground, the strip z -90..-71.5 has cuts at -122, -30.6, -2.5,
                // 2.5, 30.6 and 122. The cell -2.5..2.5 is a hole, so the strip becomes two boxes:
                // -122..-2.5 and 2.5..122.
                float run = float.NaN;
                for (int xi = 0; xi + 1 < xs.Count; xi++)
                {
                    float xA = xs[xi], xB = xs[xi + 1]; if (xB - xA < 0.01f) continue;
                    // A cell never straddles a hole edge, so its centre decides the whole cell.
                    bool hole = InHole((xA + xB) * 0.5f, (zA + zB) * 0.5f, holes);
                    if (!hole && float.IsNaN(run)) run = xA;
                    if (hole && !float.IsNaN(run)) { SBox(V(run, y0, zA), V(xA, y1, zB), Jit(col, 0.02f)); run = float.NaN; }
                }
                if (!float.IsNaN(run)) SBox(V(run, y0, zA), V(xs[xs.Count - 1], y1, zB), Jit(col, 0.02f));
            }
        }

        /// <summary>
        /// Comparisons are strict, so a point exactly on an edge counts as solid. It reads the
        /// unclamped values, which gives the same result for centres inside the slab.
        /// </summary>
        static bool InHole(float x, float z, float[] holes)
        {
            if (holes == null) return false;
            for (int i = 0; i + 3 < holes.Length; i += 4)
                if (x > holes[i] && x < holes[i + 2] && z > holes[i + 1] && z < holes[i + 3]) return true;
            return false;
        }

        /// <summary>
        /// Lays balustrade segments from a0 to a1 along one axis at the fixed coordinate at,
        /// skipping each gap given as a start/end pair. An odd trailing value is ignored.
        /// </summary>
        void Rail(bool alongX, float at, float a0, float a1, float y,
            Color col, Color rail, params float[] gaps)
        {
            float p = a0;
            var gs = new List<Vector2>();
            for (int g = 0; g + 1 < gaps.Length; g += 2) gs.Add(new Vector2(gaps[g], gaps[g + 1]));
            // Gaps are sorted by start so the cursor p only moves forward through them.
            gs.Sort((x, q) => x.x.CompareTo(q.x));
            foreach (var g in gs)
            {
                // A segment is drawn only if the gap starts more than DashLen past the cursor. The
                // cursor never moves back, so overlapping gaps merge: with a0 = 0, a1 = 20 and
                // gaps (5,8) and (6,12), the pieces are 0..5 and then 12..20.
                if (g.x > p + DashLen) RailSeg(alongX, at, p, Mathf.Min(g.x, a1), y, col, rail);
                p = Mathf.Max(p, g.y);
            }
            // The tail after the last gap obeys the same DashLen minimum.
            if (a1 > p + DashLen) RailSeg(alongX, at, p, a1, y, col, rail);
        }

        void RailSeg(bool alongX, float at, float a0, float a1,
            float y, Color col, Color rail)
        {
            // With alongX, the rail runs in x at z = at; otherwise it runs in z at x = at. The
            // height is always 1.1.
            if (alongX) Balustrade(V(a0, y, at), V(a1, y, at), col, rail, 1.1f);
            else Balustrade(V(at, y, a0), V(at, y, a1), col, rail, 1.1f);
        }

        // cx/cz 是中心；mx 沿 x 的镜像。
        void TowerStairs(float cx, float cz, float mx, Color col, Color edge)
        {
            // The sign arrays walk the square's corners in order. A negative mx flips the x signs,
            // so the stair winds the other way.
            float[] cxs = { -1f, 1f, 1f, -1f }, czs = { -1f, -1f, 1f, 1f };
            // Twelve flights make three laps of the square, and flight i runs from corner i % 4 to
            // the next corner. Each flight rises 8 × 0.34375 = 2.75 m, which makes 33 m in all.
            for (int i = 0; i < 12; i++)
            {
                int a = i % 4, b = (i + 1) % 4;
                var p0 = V(cx + cxs[a] * ShotSpread * mx, 0f, cz + czs[a] * ShotSpread);
                var p1 = V(cx + cxs[b] * ShotSpread * mx, 0f, cz + czs[b] * ShotSpread);
                var seg = (p1 - p0).normalized;
                Quaternion rt = Quaternion.LookRotation(seg);
                float land = i * 2.75f;
                for (int j = 0; j < 8; j++)
                {
                    float top = land + 0.34375f * (j + 1);
                    // Steps start 2.48 m from the starting corner and sit 0.68 m apart. The eighth
                    // step's centre is 2.48 + 0.68 × 7.5 = 7.58 m along the side. Each step box is
                    // 0.36 high and centred 0.18 below top, so its upper face is at top.
                    var c = p0 + seg * (2.48f + 0.68f * (j + 0.5f));
                    SBR(V(c.x, top - 0.18f, c.z), V(4.4f, 0.36f, 0.7f), rt, Jit(col, 0.03f), false);
                    VBR(V(c.x, top + 0.01f, c.z) + seg * 0.306f, V(4.4f, 0.04f, 0.08f), rt, edge, false); // 踏步前沿凸线
                }
                // The landing at the end corner is level with the last step, and the next flight
                // starts from that same height, (i + 1) × 2.75.
                float hall = land + 2.75f;
                SB(V(p1.x, hall - 0.18f, p1.z), V(4.4f, 0.36f, 4.4f), Jit(col, 0.03f), false);
            }
        }

        void UpdateMapFx(float dt)
        {
            // Spinners turn 35 degrees per second about their own Y axis. Null entries are
            // skipped.
            for (int i = 0; i < spinners.Count; i++)
                if (spinners[i] != null) spinners[i].Rotate(0f, 35f * dt, 0f, Space.Self);
            if (embers.Count == 0) return;
            // Motes come out at most once per 0.06 s. The timer resets to zero rather than
            // subtracting, so leftover time is dropped.
            emberT += dt; if (emberT < 0.06f) return; emberT = 0f;
            var center = cam != null ? cam.transform.position : mapCenter;
            // Three random picks per tick. A pick may repeat, and a pick farther than 30 m is
            // skipped rather than redrawn, so zero to three motes appear. emberCols is read with
            // the same index j, so it must stay parallel to embers.
            for (int n = 0; n < 3; n++)
            {
                int j = Random.Range(0, embers.Count); var p = embers[j];
                if ((p - center).sqrMagnitude > 30f * 30f) continue; // 只在附近出火
                Fx.Mote(p + Random.insideUnitSphere * 0.15f, Vector3.up * Random.Range(0.4f, 1f),
                    Color.white, emberCols[j], Random.Range(0.04f, 0.08f), Random.Range(0.5f, 1f), 0f);
            }
        }

        void ApplyMapAtmosphere()
        {
            // Pins the background to the theme: both ForceWeather flags are off, regional snow and
            // dust are zeroed, and celestial is turned off.
            var bg = Background.I; if (bg == null) return;
            bg.SetMood(theme.fog, theme.tint, 0f);
            bg.ForceWeather(false, false); bg.timeOfDay = theme.tod;
            bg.regionSnow = 0f; bg.regionDust = 0f; bg.celestial = false;
        }

        void HoldAtmosphere(Vector3 focus)
        {
            // Also requires a built map. It re-pins the time of day and weather on every call
            // while moving bg.center to focus.
            var bg = Background.I; if (bg == null || builtMap < 0) return;
            bg.timeOfDay = theme.tod;
            bg.center = focus; bg.ForceWeather(false, false);
        }

        void ApplyFog()
        {
            if (builtMap < 0) return; // 没建图就不动 RenderSettings
            // For the mansion theme, fog starts at 110 and reaches full theme.fog colour at 360.
            RenderSettings.fog = true; RenderSettings.fogMode = FogMode.Linear;
            RenderSettings.fogStartDistance = theme.fogStart; RenderSettings.fogEndDistance = theme.fogEnd;
            RenderSettings.fogColor = theme.fog;
        }

        // 每 3m 一列自上而下射线采样地面节点（每列最多 8 层），再按 4 向相邻列连边；分帧执行。
        IEnumerator BuildNavCo()
        {
            // Clearing drops nodes from any earlier map, and navReady stays false until both
            // passes finish.
            navNodes.Clear(); navReady = false;
            Vector3 mn = mapMin, mx = mapMax;
            float top = mx.y + 2f;
            var cols = new Dictionary<long, List<int>>();
            // Columns start 1 m inside mapMin and stop short of 0.5 m inside mapMax. For x from
            // -122 to 122 the count is ceil(242.5 / 3) = 81, covering x -121 to 119. Max(0, ...)
            // yields an empty grid for a box that is too small.
            int nx = Mathf.Max(0, Mathf.CeilToInt((mx.x - 0.5f - (mn.x + 1f)) / 3f));
            int nz = Mathf.Max(0, Mathf.CeilToInt((mx.z - 0.5f - (mn.z + 1f)) / 3f));
            int work = 0;

            for (int cx = 0; cx < nx; cx++)
            {
                float x = mn.x + 1f + cx * 3f;
                for (int cz = 0; cz < nz; cz++)
                {
                    float z = mn.z + 1f + cz * 3f;
                    float y0 = top;
                    var list = new List<int>();
                    // Up to eight hits per column, from the top down, so one column can hold nodes
                    // on several stacked floors. A miss above killY ends the column.
                    for (int g = 0; g < 8; g++)
                    {
                        if (!MapRay(new Vector3(x, y0, z), Vector3.down, y0 - killY, out var h)) break;
                        var gp = h.point;
                        y0 = gp.y - DashLen; // 继续下探，天花板/陷阱之下的第二层地面也会被测到
                        // Surfaces with normal.y < 0.7 (tilted more than about 45.6 degrees) are
                        // rejected, as are points within 1 m of killY. y0 has already moved below
                        // them, so the search still continues underneath.
                        if (h.normal.y < 0.7f || gp.y < killY + 1f) continue;
                        if (MapRay(gp + Vector3.up * InterpDelay, Vector3.up, StandH, out _)) continue; // 天花板压着，站不下
                        if (CapsuleHitsMap(gp)) continue;
                        // The index is taken before the add, so list holds navNodes indices in
                        // top-to-bottom order.
                        list.Add(navNodes.Count);
                        navNodes.Add(new NavNode { p = gp });
                    }
                    cols[NavKey(cx, cz)] = list;
                    // Yields every 220 columns. If mapRoot is gone after a yield, the coroutine
                    // ends with navReady still false.
                    if (++work >= 220) { work = 0; yield return null; if (mapRoot == null) yield break; }
                }
            }
            // The offsets (1,0), (0,1), (1,1) and (1,-1) visit each neighbouring column pair of
            // the eight-neighbourhood once. The other four directions are the same pairs seen from
            // the other side.
            int[] ox = { 1, 0, 1, 1 }, oz = { 0, 1, 1, -1};
            for (int cx = 0; cx < nx; cx++)
                for (int cz = 0; cz < nz; cz++)
                {
                    if (!cols.TryGetValue(NavKey(cx, cz), out var a) || a.Count == 0) continue;
                    for (int d = 0; d < 4; d++)
                    {
                        if (!cols.TryGetValue(NavKey(cx + ox[d], cz + oz[d]), out var b)) continue;
                        // Every node is tried against every node of the neighbouring column, in
                        // both directions separately. NavLink is not symmetric, so an edge can be
                        // one-way, such as a drop that cannot be climbed back.
                        foreach (int ia in a) foreach (int ib in b)
                        {
                            var pa = navNodes[ia].p; var pb = navNodes[ib].p;
                            if (NavLink(pa, pb)) navNodes[ia].nb.Add(ib);
                            if (NavLink(pb, pa)) navNodes[ib].nb.Add(ia);
                        }
                    }
                    // Each column here costs many line checks, so yields come every 70 columns.
                    if (++work >= 70) { work = 0; yield return null; if (mapRoot == null) yield break; }
                }
            navReady = true; navCo = null;
        }

        /// <summary>
        /// Judges whether an agent can get from pa to pb by the rise d = pb.y - pa.y. A rise over
        /// 2.4 m or a drop over 14 m is refused outright.
        /// </summary>
        static bool NavLink(Vector3 pa, Vector3 pb)
        {
            float d = pb.y - pa.y;
            if (d > 2.4f || d < -14f) return false;
            var up = Vector3.up;
            // For climbs over 0.7 m, the path goes straight up from pa to 0.6 above pb's height,
            // then across to pb, and a head-height line must also be clear. With pa.y = 0 and pb.y
            // = 2, the turning point is above pa at y 2.6.
            if (d > 0.7f)
            {
                var mid = new Vector3(pa.x, pb.y + 0.6f, pa.z);
                return LineClear(pa + up * 0.6f, mid) && LineClear(mid, pb + up * 0.6f)
                    && LineClear(pa + up * 1.6f, new Vector3(pb.x, Mathf.Max(pa.y, pb.y) + 1.6f, pb.z));
            }
            // For drops over 1.3 m, the path goes level out to above pb, then straight down.
            if (d < -1.3f)
            {
                var mid = new Vector3(pb.x, pa.y + 0.6f, pb.z);
                return LineClear(pa + up * 0.6f, mid) && LineClear(mid, pb + up * 0.6f)
                    && LineClear(pa + up * 1.5f, mid + up * 0.9f);
            }
            // Near-level moves need a knee line raised by any rise, plus a head line. A ray from
            // 0.6 above the midpoint must also hit ground within 2.4 + |d|, so a gap between the
            // nodes breaks the link. With d = 0.5 from y 0, the ray runs from 0.85 down to -2.05.
            if (!LineClear(pa + up * (0.55f + Mathf.Max(0f, d)), pb + up * 0.55f)) return false;
            if (!LineClear(pa + up * 1.5f, pb + up * 1.5f)) return false;
            return MapRay((pa + pb) * 0.5f + up * 0.6f, Vector3.down, 2.4f + Mathf.Abs(d), out _);
        }

        /// <summary>
        /// x fills the high 32 bits and z's bit pattern the low 32. The uint cast stops a negative
        /// z from sign-extending over x, so every int pair gets a distinct key.
        /// </summary>
        static long NavKey(int x, int z) { return ((long)x << 32) ^ (uint)z; }

        // 站姿胶囊与地图碰撞体相交则站不下。
        static bool CapsuleHitsMap(Vector3 p)
        {
            // Hits land in the shared overlapCols buffer. Only colliders accepted by IsMapCol
            // count, so other colliders standing there don't block a node.
            int n = Physics.OverlapCapsuleNonAlloc(p + Vector3.up * 0.5f, p + Vector3.up * 1.4f,
                DashLen, overlapCols, ~0, QueryTriggerInteraction.Ignore);
            for (int i = 0; i < n; i++) if (IsMapCol(overlapCols[i])) return true;
            return false;
        }

        /// <summary>
        /// Scans every node, weighting the vertical offset four times in squared distance. A node 1
        /// m above scores 4 and loses to one 1.5 m to the side, which scores 2.25. With needLos, an
        /// improving candidate scoring over 4 also needs a clear line between points 0.8 m above
        /// each. Returns -1 when the list is empty or every candidate is rejected.
        /// </summary>
        int NearestNode(Vector3 p, bool needLos = false)
        {
            int best = -1; float bd = float.MaxValue;
            for (int i = 0; i < navNodes.Count; i++)
            {
                var d = navNodes[i].p - p;
                float v = d.x * d.x + d.z * d.z + d.y * d.y * 4f;
                if (v >= bd) continue;
                if (needLos && v > 4f && !LineClear(p + Vector3.up * 0.8f, navNodes[i].p + Vector3.up * 0.8f)) continue;
                bd = v; best = i;
            }
            return best;
        }

        /// <summary>
        /// heap holds node indices and heapF their priorities, kept parallel as a binary min-heap.
        /// A push sifts up while the parent is strictly larger.
        /// </summary>
        void HeapPush(int n, float f)
        {
            heap.Add(n); heapF.Add(f);
            for (int i = heap.Count - 1; i > 0;)
            {
                int par = (i - 1) / 2; if (heapF[par] <= heapF[i]) break;
                (heap[par], heap[i]) = (heap[i], heap[par]); (heapF[par], heapF[i]) = (heapF[i], heapF[par]); i = par;
            }
        }

        int HeapPop()
        {
            // The last entry replaces the root and sifts down to the smaller child. The heap must
            // not be empty. With a single entry, the root overwrites itself and the heap ends
            // empty.
            int r = heap[0], l = heap.Count - 1; heap[0] = heap[l]; heapF[0] = heapF[l]; heap.RemoveAt(l); heapF.RemoveAt(l);
            for (int i = 0; ;)
            {
                int c = i * 2 + 1, o = c + 1, k = i;
                if (c < heap.Count && heapF[c] < heapF[k]) k = c;
                if (o < heap.Count && heapF[o] < heapF[k]) k = o;
                if (k == i) break;
                (heap[k], heap[i]) = (heap[i], heap[k]); (heapF[k], heapF[i]) = (heapF[i], heapF[k]); i = k;
            }
            return r;
        }

        bool FindPath(int from, int to, List<int> path)
        {
            path.Clear();
            if (from < 0 || to < 0 || from >= navNodes.Count || to >= navNodes.Count) return false;
            // Bumping searchId takes the place of resetting every node. A node's g and from count
            // only where open or closed equals the current id.
            searchId++; heap.Clear(); heapF.Clear();
            var ns = navNodes[from]; ns.g = 0f; ns.from = -1; ns.open = searchId;
            var goal = navNodes[to].p;
            HeapPush(from, Vector3.Distance(ns.p, goal));
            int guard = 0;
            // The guard caps the search at 40000 pops; after that it returns false.
            while (heap.Count > 0 && guard++ < 40000)
            {
                int ci = HeapPop(); var cur = navNodes[ci];
                // A node can sit in the heap several times, since improvements push it again.
                // Entries after the first pop are skipped here.
                if (cur.closed == searchId) continue;
                cur.closed = searchId;
                if (ci == to)
                {
                    int t = to;
                    // The list runs from the goal back to the start, whose from is -1, and stops
                    // after 501 entries. When from == to, the list is just [to].
                    while (t >= 0) { path.Add(t); if (path.Count > 500) break; t = navNodes[t].from; }
                    return true;
                }
                foreach (int raw in cur.nb)
                {
                    var nb = navNodes[raw]; if (nb.closed == searchId) continue;
                    // Edge cost is length plus 1.5 times any climb, never less than the straight
                    // distance used as the estimate. A 3 m horizontal step with a 1 m climb costs
                    // 3.16 + 1.5 = 4.66. Descending adds nothing.
                    float step = Vector3.Distance(cur.p, nb.p) + Mathf.Max(0f, nb.p.y - cur.p.y) * 1.5f;
                    float g = cur.g + step;
                    if (nb.open == searchId && g >= nb.g) continue;
                    nb.g = g; nb.from = ci; nb.open = searchId; HeapPush(raw, g + Vector3.Distance(nb.p, goal));
                }
            }
            return false;
        }

        void BuildMansion()
        {
            // tod and the fog distances here feed the atmosphere methods and ApplyFog.
            theme = new MapTheme { fog = H("d8cfe2"), tint = H("f4ecff"), tod = 0.44f, fogStart = 110f, fogEnd = 360f };
            var gold = H("d9b45a"); var wallC = H("ece6dc");
            var wallDk = H("948ba6"); var slate = H("4c4266"); var parchment = H("5c5278");
            var roofR = H("f4ecff"); var crownC = H("d8cfe2"); var awningC = H("ffd890");
            var iceD = H("9dc9cc"); var iceHi = H("ffd890"); var floorC = H("4c4266");
            var domLead = H("3a3046");

            AddMansionSpawns();

            // withShadow only sets noShadow. The ground slab is built with it off, and it is
            // turned back on for everything after.
            void withShadow(bool on) { noShadow = !on; }

            withShadow(false);
            // The first hole, x ±30.6 by z ±26.6, lies just inside InFootprint's hall rectangle.
            // The second hole lies inside its narrow strip |x| < 6, z -91..-26.
            SlabHoles(-122f, -102f, 122f, 98f, -1f, 0f,
                H("7c5adb"), -30.6f, -26.6f, 30.6f, 26.6f, -2.5f, -90f, 2.5f, -71.5f);
            withShadow(true);

            for (int i = 0; i < 260; i++)
            {
                // 260 tries at random points; any inside InFootprint is dropped, so fewer patches
                // appear and none under the buildings.
                var p = V(Rnd(-118f, 118f), 0.01f, Rnd(-98f, 94f)); if (InFootprint(p.x, p.z)) continue;
                VB(p, V(Rnd(0.6f, 1.6f), 0.04f, Rnd(0.6f, 1.6f)), Jit(H("6ea25a"), 0.08f), false);
            }

            // 围栏
            Fence(V(-121f, 0f, -101f), V(121f, 0f, -101f));
            // The four fences share corners at x ±121 and z -101 and 97, 1 m inside the slab
            // edges.
            Fence(V(-121f, 0f, 97f), V(121f, 0f, 97f));
            Fence(V(-121f, 0f, -101f), V(-121f, 0f, 97f));
            Fence(V(121f, 0f, -101f), V(121f, 0f, 97f));

            // 门厅
            BuildGrandHall(floorC, gold, wallC, roofR, crownC, awningC,
                domLead, wallDk, slate, parchment, iceHi);
            BuildCrypt(floorC, gold, iceHi);

            // s = -1 and s = 1 build the two mirrored wings.
            for (int s = -1; s <= 1; s += 2) BuildWing(s, floorC, gold, crownC, awningC,
                domLead, wallDk, slate, parchment, iceHi);

            BuildLibrary(floorC, gold, crownC, awningC, domLead, slate, parchment, iceHi);

            BuildCourtyard(floorC, gold, iceD, iceHi, slate);

            BuildGrounds(floorC, gold, iceD, slate, iceHi);

        }

        static bool InFootprint(float x, float z)
        {
            // The wing test starts at |x| > 30 while the hall test ends at |x| < 31, so the two
            // overlap rather than leave a seam.
            if (Mathf.Abs(x) < 31f && z > -27f && z < 27f) return true;   // 门厅
            if (Mathf.Abs(x) > 30f && Mathf.Abs(x) < 121f && Mathf.Abs(z) < 23f) return true; // 主翼
            if (Mathf.Abs(x) < 37f && z > 25f && z < 91f) return true;    // 中庭
            if (Mathf.Abs(x) < 6f && z < -26f && z > -91f) return true;
            return false;
        }

        /// <summary>
        /// Registers 55 spawn points, mirrored in x by s. Thirty-nine pass -1 as the third
        /// argument. Eight pass 0, all at z -94..-40 with yaw 0. Another eight pass 1, at z 80..94
        /// with yaw 180. Only the final two pass true.
        /// </summary>
        void AddMansionSpawns()
        {
            for (int s = -1; s <= 1; s += 2)
            {
                // The yaw flips with the side: 90 for points at negative x and -90 for points at
                // positive x.
                float yaw = s < 0 ? 90f : -90f;
                AddSpawn(V(16f * s, 0f, -10f), yaw, -1, false);
                AddSpawn(V(16f * s, 0f, 10f), yaw, -1, false);
                AddSpawn(V(25.5f * s, 11f, -10f), yaw, -1, false);
                AddSpawn(V(16.2f * s, -9f, -11f), yaw, -1, false);
                AddSpawn(V(16.2f * s, -9f, 11f), yaw, -1, false);
                AddSpawn(V(50f * s, 0f, 0f), yaw, -1, false);
                AddSpawn(V(85f * s, 0f, 0f), yaw, -1, false);
                AddSpawn(V(ShotRange * s, 0f, -9f), yaw, -1, false);
                AddSpawn(V(58f * s, 0f, 10f), yaw, -1, false);
                AddSpawn(V(46f * s, 11f, -10f), yaw, -1, false);
                AddSpawn(V(86f * s, 11f, 11f), yaw, -1, false);
                AddSpawn(V(60f * s, LvR, -10f), yaw, -1, false);
                AddSpawn(V(10f * s, 0f, 36f), 0f, -1, false);
                AddSpawn(V(21.5f * s, 0f, -62f), 0f, -1, false);
                AddSpawn(V(85f * s, 0f, -40f), yaw, -1, false);
                AddSpawn(V(62f * s, 0f, 38f), yaw, -1, false);
            }
            AddSpawn(V(0f, 11f, LvR), 180f, -1, false);
            AddSpawn(V(0f, -9f, -50f), 0f, -1, false);
            AddSpawn(V(0f, 11f, 86f), 180f, -1, false);

            AddSpawn(V(ResultsWait, 0f, -82f), 0f, -1, false);
            AddSpawn(V(0f, LvR, -16f), 0f, -1, false);

            for (int s = -1; s <= 1; s += 2)
            {
                AddSpawn(V(10f * s, 0f, -94f), 0f, 0, false);
                AddSpawn(V(20f * s, 0f, -88f), 0f, 0, false);
                AddSpawn(V(30f * s, 0f, -76f), 0f, 0, false);
                AddSpawn(V(ResultsWait * s, 0f, -40f), 0f, 0, false);
                AddSpawn(V(8f * s, 0f, 84f), 180f, 1, false);
                AddSpawn(V(16f * s, 0f, 80f), 180f, 1, false);
                AddSpawn(V(ResultsWait * s, 11f, 86f), 180f, 1, false);
                AddSpawn(V(20f * s, 0f, 94f), 180f, 1, false);
            }
            AddSpawn(V(0f, 0f, -20f), 0f, -1, true);
            AddSpawn(V(0f, 0f, 6f), 180f, -1, true);
        }
        #endregion
    }
}
