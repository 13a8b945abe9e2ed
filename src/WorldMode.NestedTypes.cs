/*
 * Two groups of nested types live inside WorldMode. The first is the cave generator's decoration
 * and crack routines: each takes a Reg holding a region's Sink, palette and random stream, and
 * adds boxes, posts, glows and lights to that sink. Floor cracks walk the cell grid step by step
 * and set a mark bit on each cell they cross; when one reaches a kind-0 cell it can hand over to a
 * wall vein, which then climbs the wall face. Because every call draws from the same g.rd, the
 * order of calls and branches decides every later random value. The second group is small data
 * holders for ranking, boats, guilds, galleon customisation, inspection, dialogs, loot and night
 * scenes, with a few helpers: GalCustom.Clone and Key, GFr's local-to-world mapping and Dialog's
 * chained builders.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        // ════════════════════════════ 동굴 생성기 — 장식·균열 ════════════════════════════
        private sealed partial class CGen
        {
            // 벽에서 바닥으로 뻗어 나오는 부패한 뿌리 한 줄기 + 끝에서 갈라지는 잔뿌리
            void RootBurst(Reg g, Vector3 face, Vector3 n, Vector3 al, float side, float fy)
            {
                CaveKit.Sink sink = g.s;
                System.Random rd = g.rd;
                Color dark = CaveKit.Prop(WorldMode.CHex("2e2224"));
                Color pale = CaveKit.Prop(WorldMode.CHex("3a2a2a"));
                // The root starts at the wall face flattened to y = 0 and shifted along the wall
                // by side, then grows outward along the normal n.
                Vector3 root = new Vector3(face.x, 0f, face.z) + al * side;
                // The root starts between 5 and 7.5 units above the floor height fy and curves
                // down to the floor over its length.
                float topY = fy + 5f + F(rd) * 2.5f;
                float reach = 7f + F(rd) * 6f;
                // Up to four tries to find a length whose end lies on floor and at least 9 units
                // from the arena, shrinking by a quarter each time. If all four fail, the last
                // shrunk value is still used, so 10 becomes 7.5, 5.625, 4.22 and finally about
                // 3.16.
                for (int tries = 0; tries < 4; tries++)
                {
                    Vector3 end = root + n * reach;
                    if (!NearArena(end, 9f) && FloorAt(end)) break;
                    reach *= 0.75f;
                }
                // Segment count scales with length divided by RollTime, with at least 6 segments,
                // so short roots stay smooth.
                int segs = Mathf.Max(6, Mathf.RoundToInt(reach / RollTime));
                for (int s = 0; s <= segs; s++)
                {
                    float t = (float)s / (float)segs;
                    // A sine term in t moves each segment sideways by up to 0.6 along the wall, so
                    // the root snakes instead of running straight. Using side as the phase makes
                    // roots at different positions bend differently.
                    Vector3 p = root + n * (t * reach) + al * (Mathf.Sin(t * 3.1f + side) * 0.6f);
                    // Height falls along 1 − t², starting at topY and ending at fy. For example,
                    // with topY = fy + 6, the midpoint t = 0.5 sits at fy + 4.5, so the root drops
                    // slowly first and steeply near its tip.
                    float y = fy + (topY - fy) * (1f - t * t);
                    // The thickness shrinks linearly from 1.05 at the wall to 0.35 at the tip, and
                    // each box spans y ± r.
                    float r = Mathf.Lerp(1.05f, 0.35f, t);
                    FBox(sink, sink.deco, p, n, NarrIn, r, y - r, y + r, s % 2 == 0 ? dark : pale, false);
                    // Odd segments get a thin purple band just above their top, passed with the
                    // final flag true; together with the dark/pale alternation this gives a banded
                    // look.
                    if (s % 2 == 1)
                        FBox(sink, sink.deco, p, n, 0.2f, 0.06f, y + r, y + r + 0.04f, CaveKit.Mul(WorldMode.CorruptPurple, 0.9f), true);
                }
                Vector3 tip = root + n * reach;
                // Three rootlets fan out from the tip: one along the heading of n, and one each
                // rotated by −RollTime and +RollTime around it.
                for (int k = 0; k < 3; k++)
                {
                    Vector3 dir = Dir(Mathf.Atan2(n.z, n.x) + (k - 1) * RollTime);
                    for (int step = 1; step <= 4; step++)
                    {
                        Vector3 foot = tip + dir * (step * 0.8f);
                        // A rootlet stops at its first step off the floor, so rootlets never reach
                        // over walls or gaps.
                        if (!FloorAt(foot)) break;
                        // Each step is a post 0.04 thinner and 0.04 shorter than the last, so the
                        // half-size goes 0.24, 0.20, 0.16, 0.12 over steps 1 to 4.
                        sink.Post(foot.x, foot.z, 0.28f - step * 0.04f, 0.28f - step * 0.04f, fy, fy + NarrOut - step * 0.04f, dark, false);
                    }
                }
                // A faint purple glow one unit above the tip marks where the root meets the floor.
                sink.Glow(new Vector3(tip.x, fy + 1f, tip.z), CaveKit.A(WorldMode.CorruptPurple, 0.12f), 2.4f, 0, 0f, F(rd));
            }

            // 벽에 층층이 붙은 선반버섯 세 장
            void ShelfFungus(Reg g, Vector3 face, Vector3 n, Vector3 al, float side, float fy)
            {
                CaveKit.Sink sink = g.s;
                System.Random rd = g.rd;
                CaveKit.Pal pal = g.pal;
                // The lowest shelf sits 1.2 above the floor plus a random part scaled by GainLife;
                // the other two stack 0.32 apart above it.
                float baseY = fy + 1.2f + F(rd) * GainLife;
                for (int s = 0; s < 3; s++)
                {
                    float y = baseY + s * 0.32f;
                    // Each shelf moves randomly by up to ±0.25 along the wall, so the stack is not
                    // perfectly aligned.
                    float along = side + (F(rd) - 0.5f) * 0.5f;
                    float depth = 0.18f + F(rd) * 0.16f;
                    float width = 0.22f + F(rd) * 0.14f;
                    // The centre is pushed out from the face by half the shelf depth, so the back
                    // edge of the box touches the wall.
                    Vector3 c = new Vector3(face.x, 0f, face.z) + al * along + n * (depth * 0.5f);
                    // The cap box is 0.07 thick. Directly below it, a 0.025 strip in the darkened
                    // gill colour is drawn with the final flag true.
                    FBox(sink, sink.deco, c, n, depth * 0.5f, width, y, y + 0.07f, CaveKit.Prop(pal.cap), false);
                    FBox(sink, sink.deco, c, n, depth * 0.5f, width, y - 0.025f, y, CaveKit.Mul(pal.gill, 0.75f), true);
                }
                // One glow serves the whole stack; it is placed just off the wall, offset by
                // NarrOut above the bottom shelf.
                sink.Glow(new Vector3(face.x, baseY + NarrOut, face.z) + n * NarrOut + al * side, CaveKit.A(pal.glowA, 0.2f), 1.6f, 0, 0f, F(rd));
            }

            // 천장에서 늘어진 고드름(가끔 끝에 빛나는 결정)
            void Icicle(Reg g, Vector3 top, float len, float w)
            {
                CaveKit.Sink sink = g.s;
                CaveKit.Pal pal = g.pal;
                System.Random rd = g.rd;
                // The ice colour mixes the palette's wall colour toward a fixed pale tint by
                // NarrOut, so icicles match each palette.
                Color ice = CaveKit.Prop(Color.Lerp(pal.wall, WorldMode.CHex("e8f8ff"), NarrOut));
                for (int s = 0; s < 4; s++)
                {
                    // The icicle is built from four stacked posts, each covering a quarter of len
                    // from the top down.
                    float t0 = s / 4f;
                    float t1 = (s + 1) / 4f;
                    // Width tapers from w at the top segment, through w·0.7875 and w·0.575, to
                    // w·0.3625 at the bottom segment.
                    float r = w * Mathf.Lerp(1f, 0.15f, t0);
                    // Each post extends 0.03 above its segment top, overlapping the one above so
                    // no seams show.
                    sink.Post(top.x, top.z, r, r, top.y - len * t1, top.y - len * t0 + 0.03f, ice, false);
                }
                // About 35% of icicles get a crystal bead just below the tip plus a small glow
                // there. This draw on rd happens for every icicle, including those without a bead.
                if (F(rd) < 0.35f)
                {
                    sink.Post(top.x, top.z, w * 0.15f, w * 0.15f, top.y - len - 0.15f, top.y - len + 0.05f, pal.crystalCore, true);
                    sink.Glow(new Vector3(top.x, top.y - len, top.z), CaveKit.A(pal.glowA, NarrOut), 0.8f, 0, 0f, F(rd));
                }
            }

            // 벽에 기대 선 얼음판 + 가운데 결정 줄
            void IceSlab(Reg g, Vector3 face, Vector3 n, Vector3 al, float side, float fy)
            {
                CaveKit.Sink sink = g.s;
                CaveKit.Pal pal = g.pal;
                System.Random rd = g.rd;
                // The slab stands 0.18 out from the wall face. It is 3 to 7 units tall and 0.9 to
                // 1.5 units in half-width.
                Vector3 c = new Vector3(face.x, 0f, face.z) + al * side + n * 0.18f;
                float height = 3f + F(rd) * 4f;
                FBox(sink, sink.deco, c, n, 0.2f, 0.9f + F(rd) * 0.6f, fy, fy + height, CaveKit.Prop(Color.Lerp(pal.wall, WorldMode.CHex("dff4ff"), 0.4f)), false);
                // The crystal strip sits 0.2 further out, at the slab's front, and runs from 0.4
                // above the floor to the RiftClose fraction of the slab height.
                FBox(sink, sink.deco, c + n * 0.2f, n, 0.02f, 0.12f, fy + 0.4f, fy + height * RiftClose, CaveKit.Mul(pal.crystalCore, 0.65f), true);
                sink.Glow(new Vector3(c.x, fy + height * 0.5f, c.z) + n * 0.4f, CaveKit.A(pal.glowA, 0.14f), RuneTrigger, 0, 0f, F(rd));
            }

            // 벽을 타고 흐르는 용암 줄기 + 발치 웅덩이 + 조명
            void LavaFall(Reg g, Vector3 face, Vector3 n, Vector3 al, float side, float fy)
            {
                CaveKit.Sink sink = g.s;
                CaveKit.Pal pal = g.pal;
                System.Random rd = g.rd;
                Vector3 c = new Vector3(face.x, 0f, face.z) + al * side;
                // The flow covers the full wall height RWallH above the floor.
                float top = fy + RWallH;
                Color lava = WorldMode.CHex("ff7a2a");
                Color core = WorldMode.CHex("ffd080");
                // Two sheets: a wide orange one 0.08 out and a narrow bright core 0.17 out, so the
                // core is drawn in front. The core stops 0.4 short of the top.
                FBox(sink, sink.deco, c + n * 0.08f, n, 0.08f, 0.55f, fy, top, lava, true);
                FBox(sink, sink.deco, c + n * 0.17f, n, 0.02f, 0.18f, fy, top - 0.4f, core, true);
                Vector3 pool = c + n * 1.4f;
                // A volcano-themed pool is placed 1.4 out from the wall, but only on floor and not
                // within 10 units of the arena.
                if (FloorAt(pool) && !NearArena(pool, 10f))
                    CaveKit.Pool(sink, new Vector3(pool.x, fy, pool.z), KPersp, 1.3f, pal, CaveKit.Theme.Volcano, rd, false, 0f);
                sink.Glow(new Vector3(c.x, fy + 3f, c.z) + n * 0.5f, CaveKit.A(lava, NarrOut), 4f, 0, 0f, F(rd));
                // Besides the glow, a real light is placed 1.5 out from the wall and 2.5 up, with
                // range 13.
                AddLight(new Vector3(c.x, fy + 2.5f, c.z) + n * 1.5f, WorldMode.CHex("ff8a3a"), 13f, 1.15f, 1);
            }

            // 바닥 균열: 벽에 닿으면 벽 균열(VeinFromCrack)로 이어진다
            void FloorCrack(Reg g, Vector3 p, float ang, float len, float w, int depth, float bright = 1f)
            {
                System.Random rd = g.rd;
                // Steps are about 0.55 apart with at least 2; for example, len 3 gives round(5.45)
                // = 5 steps.
                int steps = Mathf.Max(2, Mathf.RoundToInt(len / 0.55f));
                Color glow = Bright(rd, bright);
                Color burnt = Burnt(rd);
                // lastCell holds the index of the previous floor cell. It stays −1 until the first
                // floor step, so a crack that starts on a kind-0 cell never spawns a vein.
                int lastCell = -1;
                for (int s = 0; s < steps; s++)
                {
                    Vector2Int cell = C(p);
                    // Leaving the grid ends the crack silently.
                    if (!WorldMode.CIn(cell.x, cell.y)) return;
                    int idx = I(cell.x, cell.y);
                    int k = kind[idx];
                    // A kind-2 cell ends the crack with no vein.
                    if (k == 2) return;
                    if (k == 0)
                    {
                        // On a kind-0 cell, the floor walk ends. If a floor cell came before it
                        // and this crack is the main line or a first branch (depth < 2), the crack
                        // continues up the wall as a vein.
                        if (lastCell >= 0 && depth < 2) VeinFromCrack(g, cell.x, cell.y, lastCell, p, w, glow, burnt);
                        return;
                    }
                    lastCell = idx;
                    float fade = 1f - (float)s / (float)steps;
                    // Half-width fades toward the end, as w·(NarrOut + RollTime·fade)/2, but never
                    // goes below 0.025.
                    float hw = Mathf.Max(0.05f, w * (NarrOut + RollTime * fade)) * 0.5f;
                    float y = FloorYAt(idx) + 0.012f;
                    // A burnt pad 0.15 wider on every side is drawn first. The glowing strip sits
                    // 0.012 above it, so it covers the pad without z-fighting.
                    g.crk.Floor(p.x - hw - 0.15f, p.z - hw - 0.15f, p.x + hw + 0.15f, p.z + hw + 0.15f, y, burnt);
                    g.crk.Floor(p.x - hw, p.z - hw, p.x + hw, p.z + hw, y + 0.012f, glow);
                    // Bit 2 of mark records that a crack crosses this cell; other bits are kept.
                    mark[idx] |= 2;
                    // Sparks appear only on steps 4, 13, 22 and so on, with a chance of 0.35 times
                    // the sink's particles factor.
                    if (s % 9 == 4 && F(rd) < 0.35f * g.s.particles)
                        g.s.Glow(new Vector3(p.x, y + AltarStepRise + F(rd) * 0.6f, p.z), CaveKit.A(WorldMode.CorruptPurple, 0.4f), 0.07f, 1, 0.6f + F(rd), F(rd));
                    // The heading drifts by up to ±0.375 radians per step, then the point moves
                    // 0.55 in the new direction.
                    ang += (F(rd) - 0.5f) * 0.75f;
                    p += Dir(ang) * 0.55f;
                    // Past step 2, each step has a 10% chance to branch. The branch turns by
                    // +RollTime or −0.7 plus up to ±0.25 of jitter, gets half the length scaled by
                    // the current fade and 0.65 of the width, and goes at most three levels deep.
                    if (depth < 3 && s > 2 && F(rd) < 0.1f)
                        FloorCrack(g, p, ang + (F(rd) < 0.5f ? RollTime : -0.7f) + (F(rd) - 0.5f) * 0.5f, len * 0.5f * fade, w * 0.65f, depth + 1, bright);
                }
            }

            /// <summary>
            /// Starts a wall vein on wall cell (x, z), facing toward the floor cell the crack just
            /// left (fromI).
            /// </summary>
            void VeinFromCrack(Reg g, int x, int z, int fromI, Vector3 p, float w, Color col, Color bc)
            {
                int idx = I(x, z);
                // Only cells at wall distance 1 with no ledge get veins; anything else drops the
                // vein.
                if (ledge[idx] > 0 || wDist[idx] != 1) return;
                // fromI is split into a column (fromI % 640) and a row (fromI / 640) to find which
                // side the crack came from.
                int dx = fromI % 640 - x;
                int dz = fromI / 640 - z;
                int fx = 0;
                int fz = 0;
                // The x side is tried first and the z side second; the neighbour one step toward
                // the previous cell must be kind 1. If neither qualifies, no vein is drawn.
                if (dx != 0 && WorldMode.CIn(x + Math.Sign(dx), z) && kind[I(x + Math.Sign(dx), z)] == 1)
                    fx = Math.Sign(dx);
                else if (dz != 0 && WorldMode.CIn(x, z + Math.Sign(dz)) && kind[I(x, z + Math.Sign(dz))] == 1)
                    fz = Math.Sign(dz);
                else
                    return;
                // The tangent runs along the wall, perpendicular to the facing axis: a face in x
                // gives a tangent in z, and the reverse.
                Vector3 tangent = new Vector3(Mathf.Abs(fz), 0f, Mathf.Abs(fx));
                Vector3 center = W(x, z);
                // The crack's floor position is projected onto the wall tangent relative to the
                // cell centre and clamped to ±0.8, so the vein starts where the crack touched the
                // wall.
                float off = Mathf.Clamp(Vector3.Dot(Fl(p - center), tangent), -0.8f, 0.8f);
                System.Random rd = g.rd;
                // The vein starts at the floor height of the neighbouring floor cell. Its height
                // is 2.5 + 5·F + 4·g.k, for example 5 when F = 0.5 and g.k = 0.
                WallVein(g, x, z, fx, fz, off, FloorYAt(I(x + fx, z + fz)), 2.5f + F(rd) * 5f + g.k * 4f, w * 0.8f, 0, col, bc);
            }

            // 벽을 타고 오르는 균열: 옆 칸으로 옮겨 가며 가끔 갈라진다
            void WallVein(Reg g, int x, int z, int fx, int fz, float off, float y0, float h, float w, int depth, Color col, Color burnt)
            {
                System.Random rd = g.rd;
                // The vein starts 0.02 above y0 and climbs toward y0 + h in random segments. The
                // guard caps iterations at ItemCampfire.
                float cur = y0 + 0.02f;
                float end = y0 + h;
                int cx = x;
                int cz = z;
                Vector3 faceDir = new Vector3(fx, 0f, fz);
                Vector3 tangent = new Vector3(Mathf.Abs(fz), 0f, Mathf.Abs(fx));
                int stepX = Mathf.Abs(fz);
                int stepZ = Mathf.Abs(fx);
                int guard = 0;
                while (cur < end && guard++ < ItemCampfire)
                {
                    float segH = NarrOut + F(rd) * 0.35f;
                    // t is the fraction of the intended height already climbed. Clamping h to at
                    // least 0.1 avoids dividing by zero.
                    float t = (cur - y0) / Mathf.Max(0.1f, h);
                    // Width tapers to 35% at the top; for example, w = 0.4 gives a half-width of
                    // 0.2 at the bottom and 0.07 at full height, with a floor of 0.04.
                    float hw = Mathf.Max(0.04f, w * 0.5f * (1f - t * 0.65f));
                    Vector3 p = W(cx, cz) + faceDir + tangent * off;
                    // A segment whose top passes the cut height goes into the upper crack mesh, so
                    // the upper part can be handled apart from the lower one.
                    CorruptCrackMesh mesh = cur + segH > cut ? g.crkUp : g.crk;
                    // The burnt backing is 0.11 wider; the coloured line is pushed 0.012 off the
                    // face so it draws in front.
                    mesh.Wall(p, faceDir, tangent, hw + 0.11f, cur, cur + segH, burnt);
                    mesh.Wall(p + faceDir * 0.012f, faceDir, tangent, hw, cur, cur + segH, col);
                    cur += segH;
                    // The climb stops one unit below the cell's wall top, even if end is not yet
                    // reached.
                    if (cur > Y + wTop[I(cx, cz)] - 1f) break;
                    off += (F(rd) - 0.5f) * 0.6f;
                    // When the sideways drift passes RiftClose, the vein tries to move one cell
                    // along the wall in the direction of the drift.
                    if (Mathf.Abs(off) > RiftClose)
                    {
                        int sgn = off > 0f ? 1 : -1;
                        int nx = cx + sgn * stepX;
                        int nz = cz + sgn * stepZ;
                        // The move needs the next cell to also be a ledge-free kind-0 cell at wall
                        // distance 1, with a kind-1 cell in front of it on the same facing side.
                        bool ok = WorldMode.CIn(nx, nz) && WorldMode.CIn(nx + fx, nz + fz);
                        if (ok)
                        {
                            int ni = I(nx, nz);
                            ok = kind[ni] == 0 && ledge[ni] == 0 && wDist[ni] == 1 && kind[I(nx + fx, nz + fz)] == 1;
                        }
                        if (ok)
                        {
                            cx = nx;
                            cz = nz;
                            // After the move, off drops by 2 in the direction moved, so it is
                            // measured from the new cell.
                            off -= sgn * 2f;
                        }
                        else
                        {
                            // If the move is blocked, off is pinned at the edge and the vein keeps
                            // climbing on the same cell.
                            off = sgn * RiftClose;
                        }
                    }
                    // Each segment has a 12% branch chance for the first two levels. A branch
                    // starts at the current height, is offset ±0.35 (clamped to −0.85..RiftClose),
                    // is 0.65 as wide, and climbs 40–80% of the height still left.
                    if (depth < 2 && F(rd) < 0.12f)
                        WallVein(g, cx, cz, fx, fz, Mathf.Clamp(off + (F(rd) < 0.5f ? 0.35f : -0.35f), -0.85f, RiftClose), cur, (end - cur) * (0.4f + F(rd) * 0.4f), w * 0.65f, depth + 1, col, burnt);
                }
            }

            /// <summary>
            /// Ceiling counterpart of FloorCrack: steps about 0.6 apart, with everything drawn into
            /// the upper crack mesh.
            /// </summary>
            void CeilCrack(Reg g, Vector3 p, float ang, float len, float w, int depth)
            {
                System.Random rd = g.rd;
                int steps = Mathf.Max(2, Mathf.RoundToInt(len / 0.6f));
                Color glow = Bright(rd, 1f);
                Color burnt = Burnt(rd);
                for (int s = 0; s < steps; s++)
                {
                    int idx = IdxAt(p);
                    // A negative index from IdxAt (off grid) or a kind-0 cell ends the crack. This
                    // version never hands over to a wall vein and never sets mark bits.
                    if (idx < 0 || kind[idx] == 0) return;
                    float fade = 1f - (float)s / (float)steps;
                    float hw = Mathf.Max(0.05f, w * (NarrOut + RollTime * fade)) * 0.5f;
                    // The burnt pad hangs 0.02 below the ceiling. The glow sits 0.012 lower still,
                    // so it faces the viewer from beneath.
                    float y = Y + ceil[idx] - 0.02f;
                    g.crkUp.Floor(p.x - hw - 0.15f, p.z - hw - 0.15f, p.x + hw + 0.15f, p.z + hw + 0.15f, y, burnt);
                    g.crkUp.Floor(p.x - hw, p.z - hw, p.x + hw, p.z + hw, y - 0.012f, glow);
                    ang += (F(rd) - 0.5f) * 0.75f;
                    p += Dir(ang) * 0.6f;
                    // Branches turn a fixed ±0.8 radians and stop at depth 2, one level shallower
                    // than floor cracks.
                    if (depth < 2 && s > 2 && F(rd) < 0.1f)
                        CeilCrack(g, p, ang + (F(rd) < 0.5f ? 0.8f : -0.8f), len * 0.5f * fade, w * 0.65f, depth + 1);
                }
            }

            /// <summary>
            /// Per-region generation state passed to every decoration routine. The routines above
            /// take their sink, palette and random stream from here.
            /// </summary>
            private sealed class Reg
            {
                public int id;
                public int bio;
                public CaveKit.Theme th;
                public CaveKit.Pal pal;
                public CaveKit.Sink s;
                /// <summary>
                /// Three separate random streams; the routines above draw only from rd.
                /// </summary>
                public System.Random rg;
                public System.Random rd;
                public System.Random rp;
                public float k;
                public Vector3 ctr;
                /// <summary>
                /// hall and cor start at −1 until a region is tied to a hall or corridor.
                /// </summary>
                public int hall = -1;
                public int cor = -1;
                public readonly List<WorldGen.Box> geo = new List<WorldGen.Box>();
                public readonly List<WorldGen.Box> deco = new List<WorldGen.Box>();
                public readonly List<WorldGen.Box> hang = new List<WorldGen.Box>();
                /// <summary>
                /// crk takes floor cracks and wall segments below the cut height; crkUp takes
                /// ceiling cracks and wall segments that reach above it.
                /// </summary>
                public readonly CorruptCrackMesh crk = new CorruptCrackMesh();
                public readonly CorruptCrackMesh crkUp = new CorruptCrackMesh();
            }

            /// <summary>
            /// A corridor between a and b, with its path points in pts and radius values in rad.
            /// </summary>
            private sealed class Cor
            {
                public int a;
                public int b;
                public bool side;
                public bool voidPass;
                public readonly List<Vector3> pts = new List<Vector3>();
                public readonly List<float> rad = new List<float>();
            }

            private struct Chasm
            {
                public int hall;
                public Vector3 p0;
                public Vector3 t;
                public Vector3 n;
                public float len;
                public float hw;
            }

            private struct LSpec
            {
                public Vector3 p;
                public Color c;
                public float range;
                public float inten;
                public byte kind;
            }
        }

        private class CRankRow
        {
            public int tier;
            public int ms;
            /// <summary>
            /// The @ prefix lets the C# keyword when be used as a field name.
            /// </summary>
            public long @when;
            public string sub;
            public string date;
            public string name = "";
            public string tag = "";
            /// <summary>
            /// cls defaults to −1 and the name and tag strings to empty rather than null.
            /// </summary>
            public int cls = -1;
            public readonly List<string> party = new List<string>();
        }

        private class RemoteBoat
        {
            public uint owner;
            public Transform t;
            public Vector3 pos;
            public float yaw;
            public float seen;
            public bool active;
            public bool captain;
            public int captainSeat;
            public Interactable it;
            /// <summary>
            /// type defaults to −1 and look to an empty string.
            /// </summary>
            public int type = -1;
            public string look = "";
        }

        private class DbgAct
        {
            public int tab;
            public string sec;
            public string label;
            public string desc;
            public string icon;
            public Action run;
            public bool keep;
            public Func<bool> on;
            public string key;
        }

        private class BedChunk
        {
            public long key;
            public int cx;
            public int cz;
            public GameObject ground;
            public GameObject deco;
            public Mesh mesh;
            public Vector3[] v;
            public Color32[] baseCol;
            public Color32[] col;
            public readonly List<GameObject> extras = new List<GameObject>();
            public readonly List<Interactable> its = new List<Interactable>();
        }

        private class UnderFish
        {
            public Transform t;
            public Vector3 center;
            public Vector3 flee;
            public float radius;
            public float speed;
            public float phase;
            public float y;
            public float bob;
            public int kind;
        }

        private class GiantChest
        {
            public Transform root;
            public Transform body;
            public Transform lid;
            public Transform inner;
            public Transform orbit;
            public Light light;
        }

        private class BossSummon
        {
            public Fighter f;
            public IFighterBrain brain;
            public float until;
        }

        private class SunkModel
        {
            public Transform root;
            public Vector3 basePos;
            public float restoreAt;
        }

        private class PendingRoom
        {
            public Vector3 c;
            public float r;
            public readonly List<(MonsterDef, int, Vector3)> mobs = new List<(MonsterDef, int, Vector3)>();
        }

        private class PendingBoss
        {
            public MonsterDef def;
            public int lvl;
            public Vector3 pos;
            public float r;
            public readonly List<(MonsterDef, int, Vector3)> adds = new List<(MonsterDef, int, Vector3)>();
        }

        private class ElfFruit
        {
            public Transform pivot;
            public Transform halo;
            public Vector3 pos;
            public float phase;
            public float amp;
            public float haloS;
            public bool shown;
            public bool haloOn;
        }

        private class SoldierSlot
        {
            public int faction;
            public bool guard;
            public Vector3[] route;
            public Fighter f;
            public float respawnAt;
        }

        private class GainPopup
        {
            public int mat;
            public int n;
            public float t;
            public float slot;
        }

        private class ShipRoofs
        {
            public Renderer[] cover;
            public Renderer[] deck;
            public Renderer[] poop;
            public bool coverOff;
            public bool deckOff;
            public bool poopOff;
        }

        private class GalCustom
        {
            public int skin;
            public int hullStyle;
            public int sailStyle;
            public int emblem;
            public int colA;
            public int colB;
            public bool guildSails;
            public bool hasGuild;
            /// <summary>
            /// decor has one entry per GalSlots slot.
            /// </summary>
            public int[] decor = new int[GalSlots.Length];

            public GalCustom Clone()
            {
                // MemberwiseClone copies only references for arrays, so decor is cloned
                // separately; without that, editing the copy's decor would change the original's.
                GalCustom copy = (GalCustom)MemberwiseClone();
                copy.decor = (int[])decor.Clone();
                return copy;
            }

            /// <summary>
            /// Guild sails count as on only when both the player choice and guild membership are
            /// set.
            /// </summary>
            public bool GuildOn => guildSails && hasGuild;

            /// <summary>
            /// The key lists the skin, hull and sail styles, then guild emblem and colours only
            /// when guild sails are on, then one letter per decor slot.
            /// </summary>
            public string Key()
            {
                StringBuilder sb = new StringBuilder(48);
                sb.Append(skin).Append('.').Append(hullStyle).Append('.').Append(sailStyle).Append('.');
                if (GuildOn) sb.Append(emblem).Append('.').Append(colA).Append('.').Append(colB);
                sb.Append('.');
                // Each decor value becomes a letter counted from 'a'. For example, skin 1, hull 0,
                // sail 2, guild off and decor [0, 2] give "1.0.2..ac".
                foreach (int d in decor) sb.Append((char)('a' + d));
                return sb.ToString();
            }
        }

        private class GalSkin
        {
            public string name;
            public int price;
            public Color hull;
            public Color stripe;
            public Color sail;
            public Color flag;
            public Color gold;
            public Color plank;
            public Color glass;
            public Color light;
            public bool tattered;
            public bool glowTrim;
        }

        private struct GalSlotDef
        {
            public float x;
            public float z;
            public int area;

            public GalSlotDef(int area, float x, float z)
            {
                this.area = area;
                this.x = x;
                this.z = z;
            }
        }

        private struct GFr
        {
            public float x;
            public float z;
            public float sx;
            public float sz;
            public float bx;
            public float bz;
            public float yaw;

            /// <summary>
            /// Builds a ground frame from a position and a 2D front vector. The side axis is front
            /// rotated a quarter turn, and the back axis is −front.
            /// </summary>
            public GFr(float x, float z, Vector2 front)
            {
                this.x = x;
                this.z = z;
                sx = -front.y;
                sz = front.x;
                bx = -front.x;
                bz = -front.y;
                // yaw points along −front in degrees; for front (0, 1) it is atan2(0, −1) = 180.
                yaw = Mathf.Atan2(-front.x, -front.y) * Mathf.Rad2Deg;
            }

            public Vector3 W(float u, float y, float v)
            {
                // Maps a local point (u sideways, v backward, y up) to world space, with y
                // measured from a base height of 170. For example, with front (0, 1), W(1, 0, 2)
                // gives (x − 1, 170, z − 2).
                return new Vector3(x + sx * u + bx * v, 170f + y, z + sz * u + bz * v);
            }
        }

        private class GlPad
        {
            public Vector3 pos;
            public Vector3 push;
            public float r;
            public float vy;
            public float cd;
            public float squash;
            public int kind;
            public Transform top;
        }

        private class GlCannonInfo
        {
            public Vector3 mouth;
            public Vector3 dir;
            public Transform barrel;
            public Color col;
            public float lastT = -99f;
        }

        private class GuildMember
        {
            public string name;
            public int role;
            public bool online;
        }

        private class GuildInfo
        {
            public int colA;
            public int colB;
            public int emblem;
            public int emblemVer;
            public bool extServer;
            public string name = "";
            public string tag = "";
            public string leader = "";
            public readonly List<GuildMember> members = new List<GuildMember>();
            public GuildExtState ext = new GuildExtState();
            public string emblemData = "";
            public int[] perms = GuildProgress.NewPerms();
            public readonly List<GuildReqView> requests = new List<GuildReqView>();
        }

        private class GuildReqView
        {
            public string name;
            public string msg;
            public string ago;
        }

        private class GuildBoardEntry
        {
            public string name;
            public string tag;
            public string master;
            public string title;
            public string sub;
            public int emblem;
            public int colA;
            public int colB;
            public int ver;
            public int level;
            public int members;
            public int cap;
            public bool pending;
            public bool full;
        }

        private class GuildBadge
        {
            public int sig;
            public Texture2D tex;
            public string label;
            public Color col;
            public float labelW = -1f;
        }

        private class GuildEmblemKnown
        {
            public int ver;
            public string data = "";
        }

        private class BuildItemDef
        {
            public string name;
            public int price;
            public int cat;
            public float radius;
        }

        private class LotView
        {
            public string key;
            public Vector3 c;
            public bool sky;
            public Transform root;
            public Transform content;
            public Transform roof;
            public Interactable it;
            public Vector3 signPos;

            /// <summary>
            /// The plot is looked up by key on every access and is null when WorldMode.I is not
            /// set.
            /// </summary>
            public PlotData Data => WorldMode.I != null ? WorldMode.I.FindPlot(key) : null;
        }

        private sealed class MobPlateCmp : IComparer<MobPlate>
        {
            public int Compare(MobPlate a, MobPlate b)
            {
                // Orders plates by their key's CompareTo.
                return a.key.CompareTo(b.key);
            }
        }

        private class HuntCache
        {
            public Vector3 pos;
            public bool ok;
            public float at = -99f;
        }

        private class RemoteBubble
        {
            public string text;
            public float until;
            public float typingUntil;
        }

        [Serializable]
        private class InspectPayload
        {
            public int nameStyle;
            public int faction;
            public CharacterLook look;
            public int weapon;
            public int weaponXp;
            public int power;
            public int ascLevel;
            public int weaponUid;
            public bool hasStats;
            public int smithXp;
            public int runeXp;
            public int pickaxe;
            public bool merchant;
            public bool jobMode;
            public int job;
            public int jobXp;
            public int ascMain;
            public int ascActiveLv;
            /// <summary>
            /// v starts at 1, and level, smithLevel, runeLevel and jobLevel also start at 1 instead
            /// of 0.
            /// </summary>
            public int v = 1;
            public string name = "";
            public int level = 1;
            public int title = -1;
            public string guildTag = "";
            public string guildName = "";
            public List<Item> items = new List<Item>();
            /// <summary>
            /// equip, stats and attr have fixed sizes of 4, 9 and 6.
            /// </summary>
            public int[] equip = new int[4];
            public List<int> owned = new List<int>();
            public List<int> ownedXp = new List<int>();
            public float[] stats = new float[9];
            public int smithLevel = 1;
            public int runeLevel = 1;
            public int jobLevel = 1;
            public int[] attr = new int[6];
        }

        private class InspectView
        {
            public uint id;
            public float askedAt;
            public float gotAt;
            public bool done;
            public bool failed;
            public InspectPayload d;
            public WorldSave ghost;
            public string name = "";
        }

        private class NightPuppet
        {
            public Fighter f;
            public Vector3 from;
            public Vector3 to;
            public float t0;
            public float t1;
            public bool gone;
        }

        private class NightHouse
        {
            public Vector3 c;
            public Vector3 front;
            public float hx;
            public float hz;
            public float wall;
            public GameObject whole;
            public GameObject calm;
            public GameObject burn;
            public GameObject ruin;
            public bool lit;
            public Light light;
            public ParticleSystem fireTop;
            public ParticleSystem fireFront;
            public ParticleSystem smoke;
        }

        private class DgRow
        {
            public string name;
            public string kind;
            public string info;
            public int need;
            public Color col;
            public Action enter;
            public Vector3 pos;
        }

        private class GroundLoot
        {
            public Item item;
            public Transform root;
            public Transform gem;
            public Transform beam;
            public Vector3 pos;
            public float born;
            public float popT;
            public Vector3 from;
            public uint id;
            public uint owner;
            public string ownerName;
            public bool remote;
            public int stuck = -1;
        }

        private class MqStep
        {
            public MqKind kind;
            public string title;
            public string goal;
            public string npc;
            public string talk;
            public string done;
            public int count;
            public int xp;
            public int gold;
            public string cp;
            public int hunt = -1;
        }

        private class QEntry
        {
            public string key;
            public string title;
            public string goal;
            public string status;
            public string body;
            public string reward;
            public string foot;
            public string tag;
            public bool main;
            public bool craft;
            public bool special;
            public bool colList;
            public Color col;
            public int journey;
        }

        private class MapRegion
        {
            public string name;
            public Zone zone;
            public Vector3 pos;
            public float span;
            public string extra;
            public int terrIsle = -1;
        }

        private class RemoteCart
        {
            public bool on;
            public bool open;
            public int style;
            public CartRig rig;
            public Fighter f;
            public float seen;
            public string name = "";
        }

        [Serializable]
        private class ShopPack
        {
            public List<Item> items = new List<Item>();
            public List<int> prices = new List<int>();
        }

        private class MobPuppet
        {
            public Fighter f;
            public float seen;
            public uint owner;
        }

        private class Dialog
        {
            public string title;
            public string text;
            public Color color = Color.white;
            public readonly List<KeyValuePair<string, Action>> buttons = new List<KeyValuePair<string, Action>>();
            public int fKey = -1;
            public float openT = -1f;

            /// <summary>
            /// Returns the same dialog so Add calls can be chained.
            /// </summary>
            public Dialog Add(string label, Action a)
            {
                buttons.Add(new KeyValuePair<string, Action>(label, a));
                return this;
            }

            // 마지막으로 넣은 버튼을 F 키에 묶는다
            public Dialog F()
            {
                // Binds the button most recently added. Called before any Add, it sets −1, the
                // same as the default.
                fKey = buttons.Count - 1;
                return this;
            }
            /// <summary>
            /// Focus is another name for F.
            /// </summary>
            public Dialog Focus() => F();
        }

        private class NightLight
        {
            public Transform tr;
            public Color col;
            public Light light;
            public float baseIntensity;
            public bool sky;
            public SpriteRenderer halo;
            public SpriteRenderer pool;
            public float flicker;
            public float cur;
            /// <summary>
            /// halo and pool alpha default to 0.7 and 0.55.
            /// </summary>
            public float haloAlpha = 0.7f;
            public float poolAlpha = 0.55f;
        }

        private class Swimmer
        {
            public Transform t;
            public Vector3 center;
            public float radius;
            public float speed;
            public float phase;
            public float depth;
            public int kind;
            /// <summary>
            /// timer is the only per-swimmer state with no position or motion meaning.
            /// </summary>
            public float timer;
        }
    }
}
