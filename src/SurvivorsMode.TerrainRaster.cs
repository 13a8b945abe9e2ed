/*
 * Builds the playfield terrain on a square grid of tN by tN cells, one world unit per cell,
 * centred on the origin. Channel, Pool and Dig write cut depths into tDig, and RasterCrater,
 * RasterMassif and RasterBorder write float heights into tTmp; SoftenGround, the carving helpers,
 * FloodWalk, PaintTerrain and the mesh builders work on tH, whose short values are half-unit
 * height steps. The per-cell flag byte tF is shared by every stage: 16 marks raised ground and 8
 * the border; CarveRows sets 1, the altar sets 2 and 4, and Dig sets its core bits and 64.
 * FloodWalk fills tReg before TierReached and RepairPaths read it. PaintTerrain fills tCol and the
 * side colours, which the meshing stage then reads.
 */
namespace SelvaNex
{
    public partial class SurvivorsMode
    {
        /// <summary>
        /// Starts on a random edge of the inner square, or anywhere inside it when core is 32 in
        /// phase 2. It then walks in 6-unit segments, digging each one, until the step count runs
        /// out or the next point would leave the square.
        /// </summary>
        private void Channel(float w, float depth, byte core, int minSteps, int maxSteps)
        {
            float lim = PlayLim - 10f;
            UnityEngine.Vector2 pos;
            if (core == 32 && phase == 2)
            {
                pos = new UnityEngine.Vector2(R(-lim, lim), R(-lim, lim));
            }
            else
            {
                int side = mr.Next(4);
                float along = R(-lim, lim);
                if (side == 0) pos = new UnityEngine.Vector2(along, -lim);
                else if (side == 1) pos = new UnityEngine.Vector2(along, lim);
                else if (side == 2) pos = new UnityEngine.Vector2(-lim, along);
                else pos = new UnityEngine.Vector2(lim, along);
            }
            // Aims from the start point toward the origin, then turns the heading by up to 0.7
            // radians either way.
            float ang = UnityEngine.Mathf.Atan2(-pos.y, -pos.x) + R(-0.7f, 0.7f);
            float seed = R(0f, 200f);
            int steps = mr.Next(minSteps, maxSteps);
            for (int i = 0; i < steps; i++)
            {
                // PerlinNoise returns roughly 0..1, so each step turns by at most about 0.45
                // radians, and the turns drift smoothly along the path.
                ang += (UnityEngine.Mathf.PerlinNoise(seed + i * 0.17f, seed * 0.5f) - 0.5f) * 0.9f;
                UnityEngine.Vector2 next = pos + new UnityEngine.Vector2
                             (UnityEngine.Mathf.Cos(ang), UnityEngine.Mathf.Sin(ang))
                             * 6f;
                // The channel ends at the first segment that would cross the limit; that segment
                // is not dug.
                if (UnityEngine.Mathf.Abs(next.x) > lim || UnityEngine.Mathf.Abs(next.y) > lim) break;
                Dig(pos, next, w, depth, core);
                pos = next;
            }
        }

        /// <summary>
        /// Makes up to 120 placement tries and keeps the first spot that FeatureFree accepts and
        /// that stays clear of every earlier pool. It records the pool and its water level, then
        /// digs it as a single-point Dig with core flag 32. If every try fails, no pool is added.
        /// </summary>
        private void Pool(float r, float depth)
        {
            float lim = PlayLim - 14f;
            for (int attempt = 0; attempt < 120; attempt++)
            {
                float x = R(-lim, lim);
                float z = R(-lim, lim);
                if (!FeatureFree(x, z, r + 6f, 30f, 24f, 1f)) continue;
                bool clear = true;
                foreach (UnityEngine.Vector3 p in pools)
                {
                    // Pool entries pack the centre x and z into the vector's x and y, and the
                    // radius into z. The required gap is both radii plus 20 units.
                    if (new UnityEngine.Vector2(p.x - x, p.y - z).magnitude < p.z + r + 20f)
                    {
                        clear = false;
                        break;
                    }
                }
                if (!clear) continue;
                pools.Add(new UnityEngine.Vector3(x, z, r));
                // Matches the outer reach of Dig's sloped side. For example, r 8 and depth 1.8
                // give a slope of 4 and a rim of 14.
                float rim = r + depth / 0.45f + 2f;
                float level = float.MaxValue;
                ForDisc(new UnityEngine.Vector3(x, 0f, z), rim, new System.Action<int>((int i) =>
                {
                    // Negative indices passed to the callback are skipped. The lowest tTmp height
                    // inside the rim becomes the water level.
                    if (i >= 0 && tTmp[i] < level) level = tTmp[i];
                }));
                // If no cell was visited, level is still MaxValue, so the level falls back to
                // BaseH at the centre.
                poolLv.Add(new UnityEngine.Vector2(level == float.MaxValue ? BaseH(x, z) : level, depth));
                UnityEngine.Vector2 centre = new UnityEngine.Vector2(x, z);
                Dig(centre, centre, r, depth, 32);
                return;
            }
        }

        /// <summary>
        /// Cuts a capsule around segment a–b: full depth out to distance w, then a linear falloff
        /// to zero at w + depth/0.45, so the banks fall 0.45 per unit. For example, w 3 and depth
        /// 0.9 give a slope of 2, and a cell at distance 4 is cut (5-4)*0.45 = 0.45. tDig keeps the
        /// largest cut, so overlapping digs do not stack.
        /// </summary>
        private void Dig(UnityEngine.Vector2 a, UnityEngine.Vector2 b, float w, float depth, byte core)
        {
            float slope = depth / 0.45f;
            float reach = w + slope + 1f;
            int x0 = CellI(UnityEngine.Mathf.Min(a.x, b.x) - reach);
            int x1 = CellI(UnityEngine.Mathf.Max(a.x, b.x) + reach);
            int z0 = CellI(UnityEngine.Mathf.Min(a.y, b.y) - reach);
            int z1 = CellI(UnityEngine.Mathf.Max(a.y, b.y) + reach);
            UnityEngine.Vector2 seg = b - a;
            float segLen2 = seg.sqrMagnitude;
            for (int cz = z0; cz <= z1; cz++)
            {
                for (int cx = x0; cx <= x1; cx++)
                {
                    UnityEngine.Vector2 pt = new UnityEngine.Vector2(CX(cx), CX(cz));
                    float sx = pt.x - StartCenter.x;
                    float sz = pt.y - StartCenter.z;
                    // Leaves a 34-unit radius (34² = 1156) around StartCenter untouched.
                    if (sx * sx + sz * sz < 1156f) continue;

                    // Projects the cell onto the segment and clamps to its ends. A zero-length
                    // segment, as used by Pool, measures from a.
                    float t = segLen2 > 0.0001f
                        ? UnityEngine.Mathf.Clamp01(UnityEngine.Vector2.Dot(pt - a, seg) / segLen2)
                        : 0f;
                    float dist = (pt - (a + seg * t)).magnitude;
                    float cut = UnityEngine.Mathf.Min(depth, (w + slope - dist) * 0.45f);
                    if (cut <= 0f) continue;
                    int k = cz * tN + cx;
                    if (cut > tDig[k]) tDig[k] = cut;
                    // The inner 85% of the width gets the caller's core bits. The band just
                    // outside gets bit 64, but only in phase 2 or when core itself is 64.
                    if (dist < w * 0.85f) tF[k] |= core;
                    else if ((phase == 2 || core == 64) && dist < w + slope * 0.6f) tF[k] |= 64;
                }
            }
        }

        /// <summary>
        /// c holds the centre in x and y and the radius in z. The shape is added to tTmp, so
        /// overlapping craters accumulate. For example, radius 10 gives a bowl depth of 2.2: the
        /// centre drops 2.2, and a cell at distance 10 gains the full 0.75 rim.
        /// </summary>
        private void RasterCrater(UnityEngine.Vector3 c)
        {
            float radius = c.z;
            float bowlDepth = UnityEngine.Mathf.Min(radius * 0.22f, 2.5f);
            float reach = radius + 3.2f;
            int x0 = CellI(c.x - reach);
            int x1 = CellI(c.x + reach);
            int z0 = CellI(c.y - reach);
            int z1 = CellI(c.y + reach);
            for (int cz = z0; cz <= z1; cz++)
            {
                for (int cx = x0; cx <= x1; cx++)
                {
                    float dx = CX(cx) - c.x;
                    float dz = CX(cz) - c.y;
                    float dist = UnityEngine.Mathf.Sqrt(dx * dx + dz * dz);
                    if (dist > reach) continue;
                    // The rim is a triangular bump peaking at the radius and fading to zero 3
                    // units inside and outside it.
                    float rim = 0.75f * UnityEngine.Mathf.Max(0f, 1f - UnityEngine.Mathf.Abs(dist - radius) / 3f);
                    float bowl = dist < radius ? bowlDepth * (1f - dist / radius) : 0f;
                    tTmp[cz * tN + cx] += rim - bowl;
                }
            }
        }

        /// <summary>
        /// Stamps a stepped plateau. Distance from the centre is warped by two Perlin layers, so
        /// tier outlines are irregular. The highest tier whose radius still contains the warped
        /// distance sets the height, which only ever raises tTmp.
        /// </summary>
        private void RasterMassif(SurvivorsMode.Massif m)
        {
            float reach = m.r * 1.35f + 4f;
            int x0 = CellI(m.x - reach);
            int x1 = CellI(m.x + reach);
            int z0 = CellI(m.z - reach);
            int z1 = CellI(m.z + reach);
            // Kind 3 uses a smaller radial warp (±7.5% against ±27.5%), so its outline stays
            // closer to a circle.
            float warp = m.kind == 3 ? 0.15f : 0.55f;
            int tiers = m.tops.Length;
            for (int cz = z0; cz <= z1; cz++)
            {
                float wz = CX(cz);
                float dz = wz - m.z;
                for (int cx = x0; cx <= x1; cx++)
                {
                    float wx = CX(cx);
                    float dx = wx - m.x;
                    float d2 = dx * dx + dz * dz;
                    if (d2 > reach * reach) continue;
                    float dist = UnityEngine.Mathf.Sqrt(d2)
                        * (1f + (UnityEngine.Mathf.PerlinNoise(wx * 0.03f + m.seed, wz * 0.03f + m.seed * 0.7f) - 0.5f) * warp)
                        + (UnityEngine.Mathf.PerlinNoise(wx * 0.11f + m.seed * 1.3f, wz * 0.11f + m.seed) - 0.5f) * m.wig;
                    int tier = -1;
                    for (int t = 0; t < tiers; t++)
                    {
                        // Tier t reaches out to r*(1-0.8t/tiers). For example, with 3 tiers and r
                        // 20 the limits are 20, 14.67 and 9.33, so a warped distance of 12 lands
                        // on tier 1.
                        if (!(dist < m.r * (1f - 0.8f * t / tiers))) break;
                        tier = t;
                    }
                    if (tier < 0) continue;
                    float top = m.baseY + m.tops[tier];
                    int k = cz * tN + cx;
                    if (top > tTmp[k])
                    {
                        tTmp[k] = top;
                        // Raised cells get flag 16, and bits 32 and 64 are cleared so channel
                        // markings do not show on the plateau.
                        tF[k] = (byte)((tF[k] | 16) & ~96);
                    }
                }
            }
        }

        /// <summary>
        /// Surrounds the map with terraced walls. Cells within 46 units of the square's edge get
        /// their edge distance jittered by up to ±8. Those that still fall under 36 get stepped
        /// heights in 8-unit bands, from 7 inward up to 46 at the rim.
        /// </summary>
        private void RasterBorder()
        {
            for (int cz = 0; cz < tN; cz++)
            {
                float wz = CX(cz);
                for (int cx = 0; cx < tN; cx++)
                {
                    float wx = CX(cx);
                    float edge = MapHalf - UnityEngine.Mathf.Max(UnityEngine.Mathf.Abs(wx), UnityEngine.Mathf.Abs(wz));
                    if (edge > 46f) continue;
                    float k = edge + (UnityEngine.Mathf.PerlinNoise(wx * 0.035f + bOz, wz * 0.035f + bOx) - 0.5f) * 16f;
                    if (k >= 36f) continue;
                    float h = k < 4f ? 46f : k < 12f ? 36f : k < 20f ? 25f : k < 28f ? 15f : 7f;
                    // Adds 1.5 for each step of a floored Perlin value, so wall tops vary in small
                    // steps.
                    h += UnityEngine.Mathf.Floor(UnityEngine.Mathf.PerlinNoise(wx * 0.09f + bOx, wz * 0.09f + bOz) * 3f) * 1.5f;
                    int i = cz * tN + cx;
                    if (h > tTmp[i]) tTmp[i] = h;
                    // Flags 16 and 8 are set, and 32 and 64 cleared, even where the wall did not
                    // raise the cell. Bit 8 later blocks FloodWalk and CarveRows.
                    tF[i] = (byte)((tF[i] | 16 | 8) & ~96);
                }
            }
        }

        /// <summary>
        /// Runs a two-pass limit over cells without flag 16. The forward pass compares left and up
        /// neighbours, and the backward pass right and down. Afterwards no such cell stands more
        /// than one step above an unflagged 4-neighbour, which matches FloodWalk's step rule.
        /// Heights are only lowered, and flagged cells neither change nor constrain their
        /// neighbours.
        /// </summary>
        private void SoftenGround()
        {
            for (int z = 0; z < tN; z++)
            {
                for (int x = 0; x < tN; x++)
                {
                    int i = z * tN + x;
                    if ((tF[i] & 16) != 0) continue;
                    int h = tH[i];
                    if (x > 0 && (tF[i - 1] & 16) == 0 && tH[i - 1] + 1 < h) h = tH[i - 1] + 1;
                    if (z > 0 && (tF[i - tN] & 16) == 0 && tH[i - tN] + 1 < h) h = tH[i - tN] + 1;
                    tH[i] = (short)h;
                }
            }
            for (int z = tN - 1; z >= 0; z--)
            {
                for (int x = tN - 1; x >= 0; x--)
                {
                    int i = z * tN + x;
                    if ((tF[i] & 16) != 0) continue;
                    int h = tH[i];
                    if (x < tN - 1 && (tF[i + 1] & 16) == 0 && tH[i + 1] + 1 < h) h = tH[i + 1] + 1;
                    if (z < tN - 1 && (tF[i + tN] & 16) == 0 && tH[i + tN] + 1 < h) h = tH[i + tN] + 1;
                    tH[i] = (short)h;
                }
            }
        }

        /// <summary>
        /// Builds a straight ramp off the plateau at height top in direction dir (0 +x, 1 -x, 2 +z,
        /// 3 -z). It is 2*halfW+1 cells wide and starts three rows back from the edge that EdgeOf
        /// finds.
        /// </summary>
        private void Carve(int cx, int cz, short top, int dir, int halfW)
        {
            int dx = dir == 0 ? 1 : dir == 1 ? -1 : 0;
            int dz = dir == 2 ? 1 : dir == 3 ? -1 : 0;
            int ex, ez;
            if (!EdgeOf(cx, cz, top, dx, dz, out ex, out ez)) return;
            CarveRows(ex, ez, dx, dz, dz != 0 ? 1 : 0, dx != 0 ? 1 : 0, -halfW, halfW, top, -3);
        }

        /// <summary>
        /// Builds a ramp that runs sideways along the edge found in direction dir, toward sgn. Its
        /// columns are the w cells outward from that edge, and it starts one row back.
        /// </summary>
        private void CarveAlong(int cx, int cz, short top, int dir, int sgn, int w)
        {
            int dx = dir == 0 ? 1 : dir == 1 ? -1 : 0;
            int dz = dir == 2 ? 1 : dir == 3 ? -1 : 0;
            int ex, ez;
            if (!EdgeOf(cx, cz, top, dx, dz, out ex, out ez)) return;
            CarveRows(ex, ez, dz != 0 ? sgn : 0, dx != 0 ? sgn : 0, dx, dz, 1, w, top, -1);
        }

        /// <summary>
        /// Returns false if the start cell is below top. Otherwise it walks at most 220 cells in
        /// the direction while the next cell is in the grid and at least top, and returns the last
        /// such cell.
        /// </summary>
        private bool EdgeOf(int cx, int cz, short top, int dx, int dz, out int ex, out int ez)
        {
            ex = cx;
            ez = cz;
            if (tH[cz * tN + cx] < top) return false;
            for (int step = 0; step < 220; step++)
            {
                int nx = ex + dx;
                int nz = ez + dz;
                if (nx < 0 || nx >= tN || nz < 0 || nz >= tN || tH[nz * tN + nx] < top) break;
                ex = nx;
                ez = nz;
            }
            return true;
        }

        /// <summary>
        /// Walks rows outward along (ax,az), spanning columns c0..c1 along (bx,bz), and raises each
        /// cell to the current level (never lowering) and marks it with flag 1; border cells are
        /// skipped. The first row that leaves the plateau stays at top. Each later row sits one
        /// step lower, until a row raises nothing because the ground already meets the ramp.
        /// </summary>
        private void CarveRows(int ex, int ez, int ax, int az, int bx, int bz, int c0, int c1, short top, int j0)
        {
            int drop = 0;
            for (int step = j0; step <= 150; step++)
            {
                int level = top - drop;
                bool raised = false;
                bool onTop = true;
                for (int s = c0; s <= c1; s++)
                {
                    int x = ex + ax * step + bx * s;
                    int z = ez + az * step + bz * s;
                    if (x < 0 || x >= tN || z < 0 || z >= tN) continue;
                    int i = z * tN + x;
                    if ((tF[i] & 8) != 0) continue;
                    if (tH[i] < top) onTop = false;
                    if (tH[i] < level)
                    {
                        tH[i] = (short)level;
                        raised = true;
                    }
                    tF[i] |= 1;
                }
                // Dropping starts at the first row past step 0 with a cell below top, and
                // continues every row after that.
                if (step > 0 && (!onTop || drop != 0))
                {
                    // A row that is fully out of bounds or fully border also raises nothing, so it
                    // ends the ramp once dropping has begun.
                    if (drop > 0 && !raised) break;
                    drop++;
                }
            }
        }

        /// <summary>
        /// Flattens a 15.5-unit disc around altarPos to a single height ph, in tH step units, and
        /// flags it 2|4|16. It also flags a ring out to 19 units with 2, and carves four
        /// 7-cell-wide ramps down from the plateau. Finally it writes the plateau's world height to
        /// altarPos.y.
        /// </summary>
        private void BuildAltarPlateau()
        {
            int idx = TIdx(altarPos.x, altarPos.z);
            // Converts the current cell height to units, floored at 0, adds the offset, and
            // divides by 0.5 to get back to half-unit steps.
            short ph = (short)UnityEngine.Mathf.RoundToInt(
                (UnityEngine.Mathf.Max(0f, tH[idx] * 0.5f) + Q(R(4.5f, 6.5f))) / 0.5f);
            ForDisc(altarPos, 15.5f, new System.Action<int>((int i) =>
            {
                tH[i] = ph;
                tF[i] |= 22;
            }));
            ForDisc(altarPos, 19f, new System.Action<int>((int i) =>
            {
                tF[i] |= 2;
            }));
            int cx = CellI(altarPos.x);
            int cz = CellI(altarPos.z);
            for (int dir = 0; dir < 4; dir++)
                Carve(cx, cz, ph, dir, 3);
            altarPos.y = ph * 0.5f;
        }

        /// <summary>
        /// Scans the four axis lines from the massif centre, up to ceil(1.4r)+4 cells each, for a
        /// cell that is exactly at height h and marked reached in tReg. It only gives a meaningful
        /// answer after FloodWalk has filled tReg.
        /// </summary>
        private bool TierReached(SurvivorsMode.Massif m, int h)
        {
            int cx = CellI(m.x);
            int cz = CellI(m.z);
            int reach = UnityEngine.Mathf.CeilToInt(m.r * 1.4f) + 4;
            for (int dir = 0; dir < 4; dir++)
            {
                int dx = dir == 0 ? 1 : dir == 1 ? -1 : 0;
                int dz = dir == 2 ? 1 : dir == 3 ? -1 : 0;
                for (int step = 0; step <= reach; step++)
                {
                    int x = cx + dx * step;
                    int z = cz + dz * step;
                    if (x < 0 || x >= tN || z < 0 || z >= tN) break;
                    int k = z * tN + x;
                    if (tH[k] == h && tReg[k] == 1) return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Repeats up to six times. Each pass takes every massif of a kind other than 1 or 3 whose
        /// centre cell is unreached, and carves one ramp from its lowest tier that the axis scan
        /// cannot find reached. After any carving, tReg is cleared and refilled from s0. The loop
        /// stops early once a pass carves nothing.
        /// </summary>
        private void RepairPaths(int s0)
        {
            for (int pass = 0; pass < 6; pass++)
            {
                bool carved = false;
                foreach (SurvivorsMode.Massif m in massifs)
                {
                    if (m.kind == 1 || m.kind == 3) continue;
                    int cx = CellI(m.x);
                    int cz = CellI(m.z);
                    if (tReg[cz * tN + cx] == 1) continue;
                    for (int t = 0; t < m.tops.Length; t++)
                    {
                        // Tier heights go through the same rounding to half-unit steps that tH
                        // uses, so the equality test in TierReached can match.
                        short h = (short)UnityEngine.Mathf.RoundToInt((m.baseY + m.tops[t]) / 0.5f);
                        if (!TierReached(m, h))
                        {
                            // The direction is rotated by the pass number, so a massif that stays
                            // cut off gets its next ramp on a different side.
                            Carve(cx, cz, h, (m.dir0 + pass + 1) & 3, m.halfW);
                            carved = true;
                            break;
                        }
                    }
                }
                if (!carved) break;
                System.Array.Clear(tReg, 0, tReg.Length);
                FloodWalk(s0);
            }
        }

        /// <summary>
        /// Breadth-first fill over 4-neighbours from start. It marks tReg with 1 for cells whose
        /// height differs by at most one step (0.5 units) from the cell they are reached from, and
        /// never enters cells with flag 8. Each cell is marked when it is queued, so it is queued
        /// at most once, and tQ needs room for every cell. The caller must clear tReg first.
        /// </summary>
        private void FloodWalk(int start)
        {
            int head = 0;
            int tail = 0;
            tReg[start] = 1;
            tQ[tail++] = start;
            while (head < tail)
            {
                int cur = tQ[head++];
                int x = cur % tN;
                int z = cur / tN;
                int h = tH[cur];
                for (int dir = 0; dir < 4; dir++)
                {
                    int next;
                    if (dir == 0)
                    {
                        if (x == 0) continue;
                        next = cur - 1;
                    }
                    else if (dir == 1)
                    {
                        if (x == tN - 1) continue;
                        next = cur + 1;
                    }
                    else if (dir == 2)
                    {
                        if (z == 0) continue;
                        next = cur - tN;
                    }
                    else
                    {
                        if (z == tN - 1) continue;
                        next = cur + tN;
                    }
                    if (tReg[next] != 0 || (tF[next] & 8) != 0) continue;
                    int diff = tH[next] - h;
                    if (diff <= 1 && diff >= -1)
                    {
                        tReg[next] = 1;
                        tQ[tail++] = next;
                    }
                }
            }
        }

        /// <summary>
        /// Mixes two coordinates into a 32-bit value with multiply and xor steps. Integer overflow
        /// wraps, and the same inputs always give the same result.
        /// </summary>
        private static uint Hash(int x, int z)
        {
            uint h = (uint)(x * 73856093 ^ z * 19349663);
            h = (h ^ (h >> 13)) * 1540483477u;
            return h ^ (h >> 15);
        }

        /// <summary>
        /// Picks one colour per cell and writes it to tCol with a small per-block brightness
        /// jitter. It also sets the wall colours sideDirt, sideRockA and sideRockB used by
        /// EmitSide. The flag tests run in priority order: border, tiles, ramps, bit 32 and bit 64
        /// come first. After them come the phase-specific looks: snow in phase 3 (cold), greened
        /// massif tops, moss around pools in phase 1, and dark noise patches in phase 2.
        /// </summary>
        private void PaintTerrain(SurvivorsMode.Pal p)
        {
            bool cold = phase == 3;
            UnityEngine.Color ramp = phase == 0 ? (stageLevel == 2 ? H("4a4054") : H("9a8058"))
                : phase == 1 ? Shade(p.rock, 1.12f)
                : cold ? (stageLevel == 0 ? H("a89a84") : H(""))
                : Shade(p.rock, 1.15f);
            UnityEngine.Color tileA = phase == 0 ? H("8a9688") : phase == 1 ? H("e2c890") : cold ? H("") : H("44444e");
            UnityEngine.Color tileB = phase == 0 ? H("76826f") : phase == 1 ? H("cfae70") : cold ? H("a4acb8") : H("36363f");
            UnityEngine.Color massifTop = phase == 0 ? UnityEngine.Color.Lerp(p.leaf0, p.g2, 0.45f)
                : phase == 1 ? Shade(p.g2, 1.04f)
                : UnityEngine.Color.Lerp(p.g2, p.rock, 0.5f);
            UnityEngine.Color borderCol = phase == 0 ? UnityEngine.Color.Lerp(p.leaf0, p.g2, 0.25f)
                : phase == 1 ? Shade(p.rock, 1.05f)
                : Shade(p.rock, 0.85f);
            sideDirt = phase == 0 ? Shade(UnityEngine.Color.Lerp(p.g1, p.trunk, 0.5f), 0.9f) : Shade(p.g1, 0.82f);
            sideRockA = phase == 0 ? UnityEngine.Color.Lerp(p.rock, p.g2, 0.18f) : p.rock;
            sideRockB = Shade(sideRockA, 0.86f);
            UnityEngine.Color veinCol = phase == 1 ? H("")
                : cold ? (stageLevel == 2 ? H("") : H(""))
                : stageLevel == 2 ? H("") : stageLevel == 1 ? H("") : H("");
            float snowLine = SnowLine;
            UnityEngine.Color glowCol = UnityEngine.Color.Lerp(p.accent, UnityEngine.Color.white, 0.2f);
            UnityEngine.Color moss = H("7aa848");
            for (int z = 0; z < tN; z++)
            {
                for (int x = 0; x < tN; x++)
                {
                    int k = z * tN + x;
                    byte flags = tF[k];
                    // Hashing 8×8 blocks makes the grass shade change in blocks of 8 cells, not
                    // cell by cell.
                    uint hash = Hash(x >> 3, z >> 3);
                    float pick = (hash & 1023u) / 1023f;
                    UnityEngine.Color col = pick < 0.33f ? p.g0 : pick < 0.66f ? p.g1 : p.g2;
                    if ((flags & 8) != 0)
                    {
                        col = borderCol;
                    }
                    else if ((flags & 4) != 0)
                    {
                        // Tiled cells form a checkerboard of 2×2-cell squares.
                        col = (((x >> 1) + (z >> 1)) & 1) == 0 ? tileA : tileB;
                    }
                    else if ((flags & 1) != 0)
                    {
                        col = ramp;
                    }
                    else if ((flags & 32) != 0)
                    {
                        col = phase == 2 ? glowCol : veinCol;
                    }
                    else if ((flags & 64) != 0)
                    {
                        col = phase == 1
                            ? Shade(UnityEngine.Color.Lerp(p.g1, p.rock, 0.45f), 0.9f)
                            : UnityEngine.Color.Lerp(col, H(""), 0.6f);
                    }
                    else if (cold)
                    {
                        // Height in units, jittered by up to ±2, is compared with the snow line.
                        // Raised ground just below the line is blended toward rock.
                        float alt = tH[k] * 0.5f + (UnityEngine.Mathf.PerlinNoise(x * 0.09f + bOx, z * 0.09f + bOz) - 0.5f) * 4f;
                        if (alt > snowLine)
                            col = pick < 0.5f ? Snow : H("e6eef8");
                        else if (alt > snowLine - 3.5f && (flags & 16) != 0)
                            col = UnityEngine.Color.Lerp(p.rock, col, 0.3f);
                    }
                    else if ((flags & 16) != 0 && tH[k] * 0.5f >= 12f)
                    {
                        col = UnityEngine.Color.Lerp(col, massifTop, 0.55f);
                    }
                    else if (phase == 1 && pools.Count > 0)
                    {
                        float wx = CX(x);
                        float wz = CX(z);
                        foreach (UnityEngine.Vector3 pool in pools)
                        {
                            float dx = wx - pool.x;
                            float dz = wz - pool.y;
                            if (dx * dx + dz * dz < (pool.z + 7f) * (pool.z + 7f))
                            {
                                col = UnityEngine.Color.Lerp(col, moss, 0.75f);
                                break;
                            }
                        }
                    }
                    else if (phase == 2)
                    {
                        // Sampling at x>>2 makes the dark patches change in 4-cell steps.
                        float n = UnityEngine.Mathf.PerlinNoise((x >> 2) * 0.18f + bOx, (z >> 2) * 0.18f + bOz);
                        if (n > 0.64f)
                            col = UnityEngine.Color.Lerp(col, H("120d18"), 0.75f);
                        else if (n > 0.57f)
                            col = UnityEngine.Color.Lerp(col, H("3a2056"), 0.45f);
                    }
                    // Uses hash bits 10–12, separate from the bits used for pick, to scale
                    // brightness between about 0.958 and 1.042.
                    float shade = 1f + ((int)((hash >> 10) & 7u) - 3.5f) * 0.012f;
                    tCol[k] = new UnityEngine.Color(col.r * shade, col.g * shade, col.b * shade, 1f);
                }
            }
            // BagPaintTerrain runs after the main pass with the same palette.
            if (BagTheme >= 0) BagPaintTerrain(p);
        }

        /// <summary>
        /// Splits the grid into TChunk-square chunks, clipping the last row and column at tN. Each
        /// chunk gets two builders: one with coloured tops merged by height and colour, and one
        /// with white tops merged by height only; Sides adds walls to both. Every chunk object is
        /// registered with the culler at TerrainRange. The used buffer is shared across chunks and
        /// cleared by Tops.
        /// </summary>
        private void BuildTerrainMeshes(SurvivorsMode.Pal p, SurvivorsMapCull cull)
        {
            UnityEngine.Transform root = new UnityEngine.GameObject("Terreno").transform;
            root.SetParent(mapRoot, false);
            bool[] used = new bool[TChunk * TChunk];
            float range = TerrainRange;
            int count = 0;
            for (int z0 = 0; z0 < tN; z0 += TChunk)
            {
                for (int x0 = 0; x0 < tN; x0 += TChunk)
                {
                    int x1 = UnityEngine.Mathf.Min(x0 + TChunk, tN);
                    int z1 = UnityEngine.Mathf.Min(z0 + TChunk, tN);
                    WorldGen.MB colorMesh = new WorldGen.MB();
                    WorldGen.MB plainMesh = new WorldGen.MB();
                    Tops(colorMesh, x0, z0, x1, z1, used, true);
                    Tops(plainMesh, x0, z0, x1, z1, used, false);
                    Sides(colorMesh, plainMesh, x0, z0, x1, z1);
                    UnityEngine.GameObject go = WorldGen.MakeObject(root, "Chao_" + count++, colorMesh, plainMesh, sLit, sGlow, true);
                    cull.Add(go.GetComponent<UnityEngine.MeshRenderer>(), range);
                }
            }
        }

        /// <summary>
        /// Heights must match exactly. For coloured meshes RGB must match too, and alpha is
        /// ignored.
        /// </summary>
        private bool SameTop(int gi, short h, UnityEngine.Color32 c, bool colored)
        {
            if (tH[gi] != h) return false;
            if (!colored) return true;
            UnityEngine.Color32 own = tCol[gi];
            return own.r == c.r && own.g == c.g && own.b == c.b;
        }

        /// <summary>
        /// Greedy merge of flat tops within one chunk. From each unused cell it extends a run in x
        /// while cells match, then adds rows in z while the whole run matches. It marks the
        /// rectangle used and emits one quad at y = h*0.5.
        /// </summary>
        private void Tops(WorldGen.MB m, int x0, int z0, int x1, int z1, bool[] used, bool colored)
        {
            int width = x1 - x0;
            int depth = z1 - z0;
            System.Array.Clear(used, 0, used.Length);
            for (int rz = 0; rz < depth; rz++)
            {
                for (int rx = 0; rx < width; rx++)
                {
                    int u = rz * TChunk + rx;
                    if (used[u]) continue;
                    int gi = (z0 + rz) * tN + x0 + rx;
                    short h = tH[gi];
                    UnityEngine.Color32 col = tCol[gi];
                    int spanX = 1;
                    while (rx + spanX < width && !used[u + spanX] && SameTop(gi + spanX, h, col, colored))
                        spanX++;
                    int spanZ = 1;
                    for (; rz + spanZ < depth; spanZ++)
                    {
                        bool rowOk = true;
                        for (int s = 0; s < spanX; s++)
                        {
                            if (used[(rz + spanZ) * TChunk + rx + s]
                                || !SameTop((z0 + rz + spanZ) * tN + x0 + rx + s, h, col, colored))
                            {
                                rowOk = false;
                                break;
                            }
                        }
                        if (!rowOk) break;
                    }
                    for (int t = 0; t < spanZ; t++)
                        for (int s = 0; s < spanX; s++)
                            used[(rz + t) * TChunk + rx + s] = true;
                    float ax = -MapHalf + (x0 + rx);
                    float az = -MapHalf + (z0 + rz);
                    float bx = ax + spanX;
                    float bz = az + spanZ;
                    float y = h * 0.5f;
                    // Glow needs bit 32 with neither bit 1 nor bit 4 set (37 = 32|4|1), in phase 2
                    // or in phase 3 at stage level 2. Only the rectangle's first cell is tested.
                    bool glow = colored && (phase == 2 || (phase == 3 && stageLevel == 2)) && (tF[gi] & 37) == 32;
                    m.Quad(new UnityEngine.Vector3(ax, y, az), new UnityEngine.Vector3(ax, y, bz),
                        new UnityEngine.Vector3(bx, y, bz), new UnityEngine.Vector3(bx, y, az),
                        UnityEngine.Vector3.up, colored ? (UnityEngine.Color)col : UnityEngine.Color.white, glow);
                }
            }
        }

        /// <summary>
        /// For each direction and each line across the chunk, finds cells whose neighbour in that
        /// direction is lower. Consecutive cells with the same own and neighbour heights are merged
        /// into one wall run. Neighbours outside the grid never count as lower, so no walls are
        /// built at the map's outer edge.
        /// </summary>
        private void Sides(WorldGen.MB rm, WorldGen.MB cm, int x0, int z0, int x1, int z1)
        {
            for (int dir = 0; dir < 4; dir++)
            {
                bool alongZ = dir < 2;
                int dx = dir == 0 ? 1 : dir == 1 ? -1 : 0;
                int dz = dir == 2 ? 1 : dir == 3 ? -1 : 0;
                int oFrom = alongZ ? x0 : z0;
                int oTo = alongZ ? x1 : z1;
                int qFrom = alongZ ? z0 : x0;
                int qTo = alongZ ? z1 : x1;
                for (int o = oFrom; o < oTo; o++)
                {
                    int runStart = -1;
                    int runH = 0;
                    int runHn = 0;
                    // The extra iteration at q == qTo is never exposed, so it flushes a run that
                    // reaches the chunk's end.
                    for (int q = qFrom; q <= qTo; q++)
                    {
                        bool exposed = false;
                        int h = 0;
                        int hn = 0;
                        if (q < qTo)
                        {
                            int x = alongZ ? o : q;
                            int z = alongZ ? q : o;
                            int nx = x + dx;
                            int nz = z + dz;
                            if (nx >= 0 && nx < tN && nz >= 0 && nz < tN)
                            {
                                h = tH[z * tN + x];
                                hn = tH[nz * tN + nx];
                                exposed = hn < h;
                            }
                        }
                        if (runStart >= 0 && (!exposed || h != runH || hn != runHn))
                        {
                            EmitSide(rm, cm, dir, o, runStart, q, runH, runHn);
                            runStart = -1;
                        }
                        if (exposed && runStart < 0)
                        {
                            runStart = q;
                            runH = h;
                            runHn = hn;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Spans the wall from the neighbour's height up to the cell's height. The vertex order in
        /// each branch is set by its facing so that the quad lines up with its normal. The coloured
        /// builder gets the shaded colour and the other gets white.
        /// </summary>
        private void EmitSide(WorldGen.MB rm, WorldGen.MB cm, int dir, int o, int qa, int qb, int h, int hn)
        {
            float yLow = hn * 0.5f;
            float yHigh = h * 0.5f;
            // Drops of two steps (one unit) or less use dirt. Taller walls alternate between the
            // two rock colours in 2.5-unit bands of their top height; for example, yHigh 6 gives
            // band 2, which is even, so rock A.
            UnityEngine.Color col = h - hn <= 2 ? sideDirt
                : ((int)(yHigh / 2.5f) & 1) == 0 ? sideRockA : sideRockB;
            // Walls facing along x are darkened more (0.8) than walls facing along z (0.9).
            float shade = dir < 2 ? 0.8f : 0.9f;
            col = new UnityEngine.Color(col.r * shade, col.g * shade, col.b * shade, 1f);
            float qaW = -MapHalf + qa;
            float qbW = -MapHalf + qb;
            UnityEngine.Vector3 v0, v1, v2, v3, normal;
            if (dir == 0)
            {
                float x = -MapHalf + (o + 1);
                v0 = new UnityEngine.Vector3(x, yLow, qaW);
                v1 = new UnityEngine.Vector3(x, yHigh, qaW);
                v2 = new UnityEngine.Vector3(x, yHigh, qbW);
                v3 = new UnityEngine.Vector3(x, yLow, qbW);
                normal = UnityEngine.Vector3.right;
            }
            else if (dir == 1)
            {
                float x = -MapHalf + o;
                v0 = new UnityEngine.Vector3(x, yLow, qbW);
                v1 = new UnityEngine.Vector3(x, yHigh, qbW);
                v2 = new UnityEngine.Vector3(x, yHigh, qaW);
                v3 = new UnityEngine.Vector3(x, yLow, qaW);
                normal = UnityEngine.Vector3.left;
            }
            else if (dir == 2)
            {
                float z = -MapHalf + (o + 1);
                v0 = new UnityEngine.Vector3(qbW, yLow, z);
                v1 = new UnityEngine.Vector3(qbW, yHigh, z);
                v2 = new UnityEngine.Vector3(qaW, yHigh, z);
                v3 = new UnityEngine.Vector3(qaW, yLow, z);
                normal = UnityEngine.Vector3.forward;
            }
            else
            {
                float z = -MapHalf + o;
                v0 = new UnityEngine.Vector3(qaW, yLow, z);
                v1 = new UnityEngine.Vector3(qaW, yHigh, z);
                v2 = new UnityEngine.Vector3(qbW, yHigh, z);
                v3 = new UnityEngine.Vector3(qbW, yLow, z);
                normal = UnityEngine.Vector3.back;
            }
            rm.Quad(v0, v1, v2, v3, normal, col, false);
            cm.Quad(v0, v1, v2, v3, normal, UnityEngine.Color.white, false);
        }

        private static bool InPlay(float x, float z)
        {
            // Strict bounds, so points exactly on the limit count as outside.
            return x > -PlayLim && x < PlayLim && z > -PlayLim && z < PlayLim;
        }

        /// <summary>
        /// Searches rings from r0 outward in 2-unit steps for 44 units, testing eight directions on
        /// each ring. It returns the first in-play, walkable, free point at ground height, or
        /// StartCenter at y 0 if none is found.
        /// </summary>
        private UnityEngine.Vector3 WalkableNear(UnityEngine.Vector3 c, float r0)
        {
            for (float r = r0; r < r0 + 44f; r += 2f)
            {
                for (int i = 0; i < 8; i++)
                {
                    float x = c.x + Dir8[i].x * r;
                    float z = c.z + Dir8[i].y * r;
                    if (InPlay(x, z) && Walkable(x, z) && FreeSpot(new UnityEngine.Vector3(x, 0f, z), 1.2f))
                        return new UnityEngine.Vector3(x, GroundY(x, z), z);
                }
            }
            return new UnityEngine.Vector3(StartCenter.x, 0f, StartCenter.z);
        }

        private UnityEngine.Vector3 SafeGround(UnityEngine.Vector3 p)
        {
            UnityEngine.Vector3 pos = new UnityEngine.Vector3(
                UnityEngine.Mathf.Clamp(p.x, -PlayLim, PlayLim), 0f,
                UnityEngine.Mathf.Clamp(p.z, -PlayLim, PlayLim));
            // Before tReg exists, the walkability search is skipped and the clamped point is used
            // as is.
            if (tReg != null && !Walkable(pos.x, pos.z))
                pos = WalkableNear(pos, 2f);
            // Returns a point one unit above the ground.
            pos.y = GroundY(pos.x, pos.z) + 1f;
            return pos;
        }

        /// <summary>
        /// Samples the centre and four points at distance r along the axes. It fails if any sample
        /// has bit 1, 2, 4, 8 or 32 set (47), or if the heights spread by more than tol. On success
        /// it outputs the lowest sampled height.
        /// </summary>
        private bool FlatSpot(float x, float z, float r, float tol, out float y)
        {
            y = 0f;
            float lo = 1e9f;
            float hi = -1e9f;
            for (int i = 0; i < 5; i++)
            {
                float sx = x;
                float sz = z;
                if (i == 1) sx += r;
                else if (i == 2) sx -= r;
                else if (i == 3) sz += r;
                else if (i == 4) sz -= r;
                int k = TIdx(sx, sz);
                if ((tF[k] & 47) != 0) return false;
                float h = tH[k] * 0.5f;
                if (h < lo) lo = h;
                if (h > hi) hi = h;
            }
            if (hi - lo > tol) return false;
            y = lo;
            return true;
        }

        /// <summary>
        /// Tests a single candidate from R within PlayLim+6. It fails on reserved or uneven ground,
        /// and b still holds the candidate at y 0 when it fails.
        /// </summary>
        private bool PickSpot(float r, float tol, float pad, out UnityEngine.Vector3 b)
        {
            float lim = PlayLim + 6f;
            float x = R(-lim, lim);
            float z = R(-lim, lim);
            b = new UnityEngine.Vector3(x, 0f, z);
            if (Reserved(x, z, r + pad)) return false;
            float y;
            if (!FlatSpot(x, z, r, tol, out y)) return false;
            b.y = y;
            return true;
        }

        public int AltarState
        {
            get
            {
                // 0 before the boss is called, 1 while it is called and not down, 2 once it is
                // down.
                if (!bossCalled) return 0;
                return bossDown ? 2 : 1;
            }
        }

        public UnityEngine.Vector3 AltarViewer
        {
            get
            {
                // With no camera focus, it returns a point at y -999.
                if (CamFocus == null) return new UnityEngine.Vector3(0f, -999f, 0f);
                return CamFocus.position;
            }
        }
    }
}
