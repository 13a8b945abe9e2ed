/*
 * Fills one hall of the generated cave with scenery for its theme and with set pieces. ThemeHall
 * switches on the region's theme and runs a few placement loops. Each loop asks Spot, EdgeSpot or
 * FreeSpot for a position and passes it to a builder such as TempleBlock, RuinWall or LavaRiver,
 * which emits boxes, posts, glows and lights through the region's sink. Large pieces draw from the
 * rg stream and take their spots from Spot, while scatter uses rd, so adding, removing or
 * reordering a draw shifts every later value taken from that stream. Solid pieces call MarkSolid
 * before emitting geometry, and SetPieces adds bridges, shrines, statues, cages, bone fields and
 * alcoves to the same hall.
 */
using System.Linq;
using Unity.Netcode;
using Unity.Services.Leaderboards;
using UnityEngine;
using UnityEngine.InputSystem;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        private sealed partial class CGen
        {
            /// <summary>
            /// Runs the placement loops for the theme of hall h, whose index is hi. Each loop count
            /// comes from Cnt, given a base number and a density factor, and every case returns on
            /// its own, so no theme falls through into another.
            /// </summary>
            private void ThemeHall(CRoom h, int hi, Reg g)
            {
                var s = g.s;
                var pal = g.pal;
                var rg = g.rg;
                var rd = g.rd;
                // Density factor: 0.35 for the start hall, 0.55 for side halls and 1 otherwise.
                // The start flag is tested first, so a hall flagged as both start and side gets
                // 0.35.
                var fullness = h.start ? 0.35f : h.side ? 0.55f : 1f;
                // cV is the threshold for a second draw that decides ferns, reeds and moss, and
                // the Jungle case also folds it into its plant count.
                var cV = CaveVegK;
                // Scatter loops multiply fullness by this, so with the light preset on, a main
                // hall's factor becomes 0.6 and a start hall's 0.35 becomes 0.21 before Cnt sees
                // it.
                var light = GfxPrefs.LightPreset ? 0.6f : 1f;
                switch (g.th)
                {
                    // Forest: giant trees, then roots growing from the hall edges, then mushrooms
                    // and ferns on free floor.
                    case CaveKit.Theme.Forest:
                    {
                        Vector3 pos;
                        int j;
                        int n;
                        float trunk;
                        // The base of 2 to 4 comes from rg.Next(3), which yields 0 to 2. That draw
                        // happens once, when the loop starts, not on each pass.
                        for (j = 0, n = Cnt(2 + rg.Next(3), fullness); j < n; j++)
                        {
                            if (Spot(h, hi, rg, 0.5f, 0.92f, RippleSpeed, out pos))
                            {
                                // Trunk size lies between 1.4 and 2.2, and the solid mark reaches
                                // 0.6 beyond it, so a trunk of 1.8 marks a radius of 2.4.
                                trunk = 1.4f + F(rg) * 0.8f;
                                MarkSolid(pos, trunk + 0.6f);
                                // The tree is given the ceiling height at its spot, read with
                                // CeilAt.
                                GiantTree(g, pos, trunk, CeilAt(pos));
                            }
                        }

                        Vector3 dn;
                        int k;
                        int q;
                        // Root clusters start on the hall edge and grow along the direction
                        // EdgeSpot returns in dn.
                        for (k = 0, q = Cnt(12, fullness * light); k < q; k++)
                        {
                            if (EdgeSpot(h, rd, out pos, out dn)) FloorRoots(g, pos, dn);
                        }

                        int m;
                        int p;
                        for (m = 0, p = Cnt(10, fullness * light); m < p; m++)
                        {
                            if (!FreeSpot(h, rd, out pos)) continue;
                            // The else branch draws a fresh value. A fern appears only when the
                            // first draw is at least 0.5 and a separate second draw is below cV,
                            // so merging them into one draw would change both the odds and every
                            // later value taken from rd.
                            if (F(rd) < 0.5f) CaveKit.GlowMushroom(s, pos, RollTime + F(rd) * 0.6f, pal, true, F(rd), rd);
                            else if (F(rd) < cV) CaveKit.Fern(s, pos, 0.8f + F(rd) * 0.5f, pal, rd);
                        }
                        return;
                    }
                    // Jungle: stepped temple blocks, broad plants along the edges and clusters of
                    // glowing flowers.
                    case CaveKit.Theme.Jungle:
                    {
                        
                        int j;
                        int n;
                        for (j = 0, n = Cnt(2 + rg.Next(2), fullness); j < n; j++)
                        {
                            // Block half-width lies between 3 and 4.2, and TempleBlock marks w +
                            // 0.5 as solid.
                            if (Spot(h, hi, rg, 0.5f, 0.9f, 4.2f, out var pos))
                                TempleBlock(g, pos, 3f + F(rg) * 1.2f);
                        }

                        
                        int k;
                        int q;
                        // Unlike the edge loops of the other themes, the plant count is also
                        // scaled by cV.
                        for (k = 0, q = Cnt(14, fullness * light * cV); k < q; k++)
                        {
                            if (EdgeSpot(h, rd, out var pos, out var dn)) BigPlant(g, pos);
                        }

                        
                        int m;
                        int p;
                        for (m = 0, p = Cnt(10, fullness * light); m < p; m++)
                        {
                            if (FreeSpot(h, rd, out var pos)) GlowFlowers(g, pos);
                        }

                        return;
                    }
                    // Desert: broken walls, leaning buried columns, at most one obelisk, and sand
                    // mounds along the edges.
                    case CaveKit.Theme.Desert:
                    {
                        
                        int j;
                        int n;
                        for (j = 0, n = Cnt(2 + rg.Next(3), fullness); j < n; j++)
                        {
                            // Each wall runs along x or z with equal odds and has a half-length
                            // between 3.5 and 6. RuinWall's colour alternation depends on that
                            // value staying below 10.
                            if (Spot(h, hi, rg, 0.55f, 0.95f, 5f, out var pos))
                                RuinWall(g, pos, F(rg) < 0.5f, 3.5f + F(rg) * 2.5f);
                        }

                        
                        int k;
                        int q;
                        for (k = 0, q = Cnt(3 + rg.Next(3), fullness); k < q; k++)
                        {
                            // Places 3 to 5 leaning columns before scaling, and each one is
                            // half-buried in its own sand mound.
                            if (Spot(h, hi, rg, NarrIn, 0.95f, RuneTrigger, out var pos))
                                BuriedColumn(g, pos);
                        }

                        
                        // At most one obelisk per hall, and none in the start hall. Because &&
                        // short-circuits, Spot and its rg draws run only for halls that are not
                        // the start hall.
                        if (!h.start && Spot(h, hi, rg, 0.4f, 0.8f, 2f, out var pos2))
                            Obelisk(g, pos2);
                        
                        int m;
                        int p;
                        for (m = 0, p = Cnt(10, fullness * light); m < p; m++)
                        {
                            // Sand mound radius lies between 1.6 and 3.2.
                            if (EdgeSpot(h, rd, out var pos, out var dn)) SandMound(g, pos, 1.6f + F(rd) * 1.6f);
                        }

                        return;
                    }
                    // Ice: spike clusters, pools kept away from arenas, and frost patches along
                    // the edges.
                    case CaveKit.Theme.Ice:
                    {
                        
                        int j;
                        int n;
                        for (j = 0, n = Cnt(3 + rg.Next(3), fullness); j < n; j++)
                        {
                            // Places 3 to 5 clusters before scaling, each a ring of crystals
                            // around a solid base.
                            if (Spot(h, hi, rg, 0.5f, 0.95f, GainLife, out var pos))
                                IceSpikes(g, pos);
                        }

                        
                        int k;
                        int q;
                        for (k = 0, q = Cnt(3, fullness); k < q; k++)
                        {
                            // A pool is placed only on free floor that NearArena reports as not
                            // within TunnelCeil of an arena.
                            if (FreeSpot(h, rd, out var pos) && !NearArena(pos, TunnelCeil))
                                CaveKit.Pool(s, pos, GainLife + F(rd) * 2f, 2f + F(rd) * 1.6f, pal, g.th, rd);
                        }

                        
                        int m;
                        int p;
                        for (m = 0, p = Cnt(12, fullness * light); m < p; m++)
                        {
                            if (EdgeSpot(h, rd, out var pos, out var dn))
                            {
                                // Each frost patch is two stacked flat layers: a wider base from
                                // the floor to 0.12 above it, and a smaller top from 0.12 to 0.22.
                                s.Post(pos.x, pos.z, 1.2f + F(rd), 0.9f + F(rd), pos.y, pos.y + 0.12f, CaveKit.Prop(pal.mossB), false);
                                s.Post(pos.x, pos.z, RollTime, 0.5f, pos.y + 0.12f, pos.y + 0.22f, CaveKit.Prop(pal.moss), false);
                            }
                        }

                        return;
                    }
                    // Volcano: lava rivers, basalt blocks and ember spots.
                    case CaveKit.Theme.Volcano:
                    {
                        
                        int j;
                        int n;
                        // Mathf.Max guarantees at least one lava river in every volcano hall, even
                        // when Cnt returns zero for a low-density hall.
                        for (j = 0, n = Mathf.Max(1, Cnt(2, fullness)); j < n; j++) LavaRiver(g, h);

                        
                        int k;
                        int q;
                        for (k = 0, q = Cnt(3 + rg.Next(3), fullness); k < q; k++)
                        {
                            if (Spot(h, hi, rg, 0.5f, 0.95f, 3f, out var pos))
                            {
                                // The solid mark uses the fixed GainLife radius, while the basalt
                                // size itself ranges from 1.6 to 2.4.
                                MarkSolid(pos, GainLife);
                                Basalt(g, pos, 1.6f + F(rg) * 0.8f, 0f, false);
                            }
                        }

                        
                        int m;
                        int p;
                        for (m = 0, p = Cnt(14, fullness * light); m < p; m++)
                        {
                            if (FreeSpot(h, rd, out var pos))
                            {
                                // Each ember spot is a thin flagged post plus a glow raised by
                                // NarrOut, and both use the same colour literal.
                                s.Post(pos.x, pos.z, AltarStepRise, 0.2f, pos.y, pos.y + 0.05f, CHex("ff7a2a"), true);
                                s.Glow(pos + Vector3.up * NarrOut, CaveKit.A(CHex("ff7a2a"), NarrOut), 1.2f, 3, 0f, F(rd));
                            }
                        }

                        return;
                    }
                    // Swamp: pools, dead trees, and glowing mushrooms or reeds.
                    case CaveKit.Theme.Swamp:
                    {
                        
                        int j;
                        int n;
                        // The pool count draws from rd rather than rg, so it moves together with
                        // the scatter stream.
                        for (j = 0, n = Cnt(5 + rd.Next(3), fullness); j < n; j++)
                        {
                            // A pool needs free floor at least 15 units from an arena and a
                            // PathDist of more than 8 from the hall's path.
                            if (FreeSpot(h, rd, out var pos) && !NearArena(pos, 15f) && PathDist(h, pos) > 8f)
                                CaveKit.Pool(s, pos, 3f + F(rd) * 3f, 2.4f + F(rd) * 2.4f, pal, g.th, rd);
                        }

                        
                        int k;
                        int q;
                        for (k = 0, q = Cnt(2 + rg.Next(2), fullness); k < q; k++)
                        {
                            if (Spot(h, hi, rg, 0.5f, 0.95f, 2.4f, out var pos))
                            {
                                MarkSolid(pos, 1.2f);
                                // Dead trees get a first size from 0.55 upward and a height from 6
                                // to 9, while the solid mark stays fixed at 1.2.
                                DeadTree(g, pos, 0.55f + F(rg) * AltarStepRise, 6f + F(rg) * 3f);
                            }
                        }

                        
                        int m;
                        int p;
                        for (m = 0, p = Cnt(12, fullness * light); m < p; m++)
                        {
                            if (FreeSpot(h, rd, out var pos))
                            {
                                // 40% of spots get a mushroom. Otherwise reeds are placed only
                                // when a fresh draw falls below cV.
                                if (F(rd) < 0.4f) CaveKit.GlowMushroom(s, pos, 0.8f + F(rd) * 0.5f, pal, true, F(rd), rd);
                                else if (F(rd) < cV) CaveKit.Reeds(s, pos, pal, rd);
                            }
                        }

                        return;
                    }
                    // Crystal halls get only large crystal clusters: 5 to 8 before scaling, sized
                    // 1.2 to 2.2.
                    case CaveKit.Theme.Crystal:
                    {
                        
                        int j;
                        int n;
                        for (j = 0, n = Cnt(5 + rg.Next(4), fullness); j < n; j++)
                        {
                            if (Spot(h, hi, rg, NarrIn, 0.95f, GainLife, out var pos))
                                BigCrystal(g, pos, 1.2f + F(rg));
                        }

                        return;
                    }
                    // Ruins: Colonnade runs first and marks its pillars solid, and statues and
                    // rubble are placed after it.
                    case CaveKit.Theme.Ruins:
                    {
                        
                        Colonnade(h, hi, g);
                        
                        int j;
                        int n;
                        // The statue count has no random base; only the density factor changes it.
                        for (j = 0, n = Cnt(2, fullness); j < n; j++)
                        {
                            if (Spot(h, hi, rg, 0.5f, 0.9f, GainLife, out var pos))
                                Statue(g, pos);
                        }

                        
                        int k;
                        int q;
                        for (k = 0, q = Cnt(12, fullness * light); k < q; k++)
                        {
                            if (EdgeSpot(h, rd, out var pos, out var dn)) Rubble(g, pos);
                        }

                        return;
                    }
                    // Any other theme falls back to stalagmite clusters with mushrooms and moss.
                    default:
                    {
                        
                        for (int j = 0, n = Cnt(4 + rg.Next(3), fullness); j < n; j++)
                        {
                            if (Spot(h, hi, rg, 0.5f, 0.95f, 2.4f, out var pos)) StalCluster(g, pos);
                        }

                        for (int j = 0, n = Cnt(10, fullness * light); j < n; j++)
                        {
                            if (FreeSpot(h, rd, out var pos))
                            {
                                // Half the free spots get a cluster of three mushrooms. The rest
                                // get moss only when a fresh draw falls below cV.
                                if (F(rd) < 0.5f) CaveKit.MushroomCluster(s, pos, 0.9f, 3, pal, rd);
                                else if (F(rd) < cV) CaveKit.MossPatch(s, pos, 1.3f, pal, rd, true);
                            }
                        }

                        return;
                    }
                }
            }

            /// <summary>
            /// Grows 2 or 3 roots from an edge point p. Each root starts at the angle of dn plus up
            /// to ±0.7 radians, then advances 0.8 units per segment for up to 6 segments and turns
            /// by up to ±0.3 radians at each step. Segment radius falls by 0.04 from 0.32, giving
            /// 0.32, 0.28, 0.24, 0.20, 0.16 and 0.12, so the 0.1 floor in Mathf.Max is not reached
            /// within six segments.
            /// </summary>
            private void FloorRoots(Reg g, Vector3 p, Vector3 dn)
            {
                var s = g.s;
                var rd = g.rd;
                var bark = CaveKit.Prop(CHex("3a2a2a"));
                int n = 2 + rd.Next(2);
                for (int i = 0; i < n; i++)
                {
                    Vector3 d = Dir(Mathf.Atan2(dn.z, dn.x) + (F(rd) - 0.5f) * 1.4f);
                    var at = p;
                    float rr = 0.32f;
                    for (int k = 0; k < 6; k++)
                    {
                        at += d * 0.8f;
                        // The heading turns before FloorAt is checked, so this draw is spent even
                        // on the segment that ends the root.
                        d = Dir(Mathf.Atan2(d.z, d.x) + (F(rd) - 0.5f) * 0.6f);
                        // A root stops at the first segment whose point FloorAt rejects. Later
                        // roots still start from p.
                        if (!FloorAt(at)) break;
                        // Heights come from p.y, the root's starting point, not from the floor
                        // under each segment.
                        s.Post(at.x, at.z, rr, rr, p.y, p.y + rr * 0.9f, bark, false);
                        rr = Mathf.Max(0.1f, rr - 0.04f);
                    }
                }

                // In 40% of calls a thin flagged post is added above the root base, spanning from
                // NarrOut to GlBallR above p.y.
                if (F(rd) < 0.4f)
                    s.Post(p.x, p.z, 0.05f, 0.05f, p.y + NarrOut, p.y + GlBallR,
                        CaveKit.Mul(CorruptPurple, 0.9f), true);
            }

            /// <summary>
            /// Stacks three square tiers starting at level Y, not at p.y. Tier i has half-width
            /// w·(1 − 0.27i) and height 0.9 + 0.1i, so w = 3 gives half-widths 3, 2.19 and 1.38 and
            /// a total h of 3.0. Tiers alternate the two darkened wall colours, and each tier gets
            /// a band post 0.03 wider than itself, placed between fractions NarrIn and 0.55 of the
            /// tier's height.
            /// </summary>
            private void TempleBlock(Reg g, Vector3 p, float w)
            {
                var s = g.s;
                var pal = g.pal;
                var rd = g.rd;
                MarkSolid(p, w + 0.5f);
                Color a = Dk(pal.wall), c = Dk(pal.wall2);
                float h = 0f;
                for (int i = 0; i < 3; i++)
                {
                    float rr = w * (1f - i * 0.27f);
                    float hh = 0.9f + i * 0.1f;
                    s.Box(g.geo, new Vector3(p.x - rr, Y + h, p.z - rr), new Vector3(p.x + rr, Y + h + hh, p.z + rr),
                        i % 2 == 0 ? a : c, true);
                    s.Post(p.x, p.z, rr + 0.03f, rr + 0.03f, Y + h + hh * NarrIn, Y + h + hh * 0.55f,
                        CaveKit.Mul(CorruptPurple, RollTime), true);
                    // h accumulates the tier heights, so each tier starts where the previous one
                    // ends. The moss, drapes and glow below use the final total.
                    h += hh;
                }

                CaveKit.MossPatch(s, new Vector3(p.x, Y + h, p.z), w * 0.5f, pal, rd, false);
                for (int i = 0; i < 4; i++)
                {
                    // Up to four vines hang from the top on the −z face, each kept only when a
                    // draw falls below CaveVegK. They are spread ±0.8w in x and sit 0.05 outside
                    // the top tier, whose half-width is 0.46w.
                    if (F(rd) < CaveVegK) Drape(g, new Vector3(p.x + (F(rd) - 0.5f) * w * 1.6f, Y + h, p.z - w * 0.46f - 0.05f), 1f + F(rd) * 1.6f, pal.leaf, pal.leafB);
                }

                // The glow sits 0.5 above the top tier and has a radius of 1.6w.
                s.Glow(new Vector3(p.x, Y + h + 0.5f, p.z), CaveKit.A(CorruptPurple, 0.14f), w * 1.6f, 0, 0f, F(rd));
            }

            /// <summary>
            /// Spreads 4 to 6 blades in random directions around p. Each blade has four segments at
            /// t = 0, 1/3, 2/3 and 1, placed outward from NarrOut to NarrOut plus a reach of 1.2 to
            /// 2.4. Height adds 0.9 times the sine of t·π·RiftClose, segment radius shrinks by
            /// 0.1·t, and sway grows from 0.2 at the base to 0.7 at the tip.
            /// </summary>
            private void BigPlant(Reg g, Vector3 p)
            {
                var s = g.s;
                var pal = g.pal;
                var rd = g.rd;
                int blades = 4 + rd.Next(3);
                for (int i = 0; i < blades; i++)
                {
                    Vector3 d = Dir(F(rd) * 6.28f);
                    float reach = 1.2f + F(rd) * 1.2f;
                    for (int k = 0; k < 4; k++)
                    {
                        float t = k / 3f;
                        Vector3 at = p + d * (NarrOut + t * reach);
                        float yy = p.y + NarrOut + Mathf.Sin(t * Mathf.PI * RiftClose) * 0.9f;
                        s.Post(at.x, at.z, NarrOut - t * 0.1f, NarrOut - t * 0.1f, yy, yy + 0.06f,
                            CaveKit.Sway(Color.Lerp(pal.leaf, pal.leafB, F(rd)), 0.2f + t * 0.5f), false);
                    }
                }

                // A central stem rises 0.6 from p.
                s.Post(p.x, p.z, 0.1f, 0.1f, p.y, p.y + 0.6f, CaveKit.Sway(CaveKit.Mul(pal.leaf, 0.8f), 0.1f), false);
            }

            /// <summary>
            /// Places 3 to 6 thin stems within ±0.7 of p in x and z, with stem height AltarStepRise
            /// plus up to 0.4. Each stem is topped by a flagged head that uses glowA on even
            /// indices and a purple tint on odd ones.
            /// </summary>
            private void GlowFlowers(Reg g, Vector3 p)
            {
                var s = g.s;
                var pal = g.pal;
                var rd = g.rd;
                int n = 3 + rd.Next(4);
                for (int i = 0; i < n; i++)
                {
                    Vector3 at = p + new Vector3((F(rd) - 0.5f) * 1.4f, 0f, (F(rd) - 0.5f) * 1.4f);
                    float yy = AltarStepRise + F(rd) * 0.4f;
                    s.Post(at.x, at.z, 0.025f, 0.025f, p.y, p.y + yy, CaveKit.Sway(pal.leaf, 0.4f), false);
                    s.Post(at.x, at.z, 0.08f, 0.08f, p.y + yy, p.y + yy + 0.07f,
                        i % 2 == 0 ? pal.glowA : CaveKit.Mul(CorruptPurple, 0.9f), true);
                }

                // One soft glow of radius 1.4 covers the whole cluster, 0.4 above p.
                s.Glow(p + Vector3.up * 0.4f, CaveKit.A(pal.glowA, 0.12f), 1.4f, 0, 0f, F(rd));
            }

            /// <summary>
            /// Builds a broken wall of 1-unit blocks, 1.2 thick, along x or z, centred on p and
            /// spanning −half to half. With half = 4 the loop visits o = −4 … 3, eight blocks; a
            /// half of 4.5 gives o = −4.5 … 3.5, nine blocks. About 12% of blocks are skipped to
            /// leave gaps. Blocks and heights draw from rg, while the sand mound and loose stones
            /// draw from rd.
            /// </summary>
            private void RuinWall(Reg g, Vector3 p, bool alongX, float half)
            {
                var s = g.s;
                var pal = g.pal;
                var rd = g.rd;
                var rg = g.rg;
                MarkSolid(p, half + 0.8f);
                Color a = Dk(Color.Lerp(pal.wall, CHex("d8b888"), 0.2f));
                Color c = Dk(pal.wall2);
                for (float o = -half; o < half; o += 1f)
                {
                    if (F(rg) < 0.12f) continue;
                    // Height is 1.5, plus a sine term scaled by GainLife, plus up to 0.8.
                    // Including p.x in the phase makes walls at different x differ in profile.
                    float hh = 1.5f + Mathf.Abs(Mathf.Sin(o * RollTime + p.x)) * GainLife + F(rg) * 0.8f;
                    Vector3 lo = alongX ? new Vector3(p.x + o, Y, p.z - 0.6f) : new Vector3(p.x - 0.6f, Y, p.z + o);
                    Vector3 hi = alongX ? new Vector3(p.x + o + 1f, Y + hh, p.z + 0.6f) : new Vector3(p.x + 0.6f, Y + hh, p.z + o + 1f);
                    // C# remainder keeps the sign of a negative operand, so o is offset by 10
                    // before the cast. For the half-lengths of up to 6 that ThemeHall passes, this
                    // stays positive and the colours alternate block by block; for o = −4.5 and
                    // −3.5 the casts give 5 and 6.
                    s.Box(g.geo, lo, hi, ((int)(o + 10)) % 2 == 0 ? a : c, true);
                }

                // A sand mound of radius 0.8·half sits 1.5 units off one side of the wall, and
                // three small stones are scattered 1.4 to 2.4 out on the opposite side.
                var px = p + (alongX ? new Vector3(0, 0, 1.5f) : new Vector3(1.5f, 0, 0));
                SandMound(g, px, half * 0.8f);
                for (int i = 0; i < 3; i++)
                {
                    Vector3 at = p + (alongX
                        ? new Vector3((F(rd) - 0.5f) * half * 2f, 0, -1.4f - F(rd))
                        : new Vector3(-1.4f - F(rd), 0, (F(rd) - 0.5f) * half * 2f));
                    float d = NarrOut + F(rd) * NarrOut;
                    s.Post(at.x, at.z, d, d * 0.8f, Y, Y + d * NormDmg, CaveKit.Prop(a), false);
                }
            }

            /// <summary>
            /// Builds a leaning column of 1.6-wide blocks, 2 to 5 units tall, stacked every 0.6
            /// with 0.62-tall boxes, so neighbours overlap by 0.02. Each block shifts by lean·y
            /// along one axis, with lean within ±0.4; lean 0.3 puts the block at y 3 off by 0.9.
            /// Only blocks starting below 3 pass true as Box's last argument, and a flagged band
            /// post and a sand mound of radius RuneTrigger finish it.
            /// </summary>
            private void BuriedColumn(Reg g, Vector3 p)
            {
                var s = g.s;
                var pal = g.pal;
                var rg = g.rg;
                MarkSolid(p, 1.4f);
                Color stone = Dk(Color.Lerp(pal.wall, CHex("d8b888"), AltarStepRise));
                float lean = (F(rg) - 0.5f) * 0.8f;
                float h = 2f + F(rg) * 3f;
                bool alongX = F(rg) < 0.5f;
                for (float y = 0f; y < h; y += 0.6f)
                {
                    float shift = lean * y;
                    float px = p.x + (alongX ? shift : 0);
                    float pz = p.z + (alongX ? 0 : shift);
                    s.Box(g.geo, new Vector3(px - 0.8f, Y + y, pz - 0.8f), new Vector3(px + 0.8f, Y + y + 0.62f, pz + 0.8f), stone, y < 3f);
                }

                s.Post(p.x, p.z, 0.82f, 0.82f, Y + NormDmg, Y + 1.22f, CaveKit.Mul(CorruptPurple, 0.8f), true);
                SandMound(g, p, RuneTrigger);
            }

            /// <summary>
            /// A 2.6-wide base, 0.5 tall, carries five tapering shaft boxes over a height h of 7 to
            /// 9. Box i spans h·i/5 to h·(i+1)/5 above the base, and its half-width is lerped from
            /// 0.8 toward NarrIn at t = i/5. Because t stops at 0.8, the top box never reaches
            /// NarrIn, and only the lower two boxes pass true as Box's last argument.
            /// </summary>
            private void Obelisk(Reg g, Vector3 p)
            {
                var s = g.s;
                MarkSolid(p, 1.6f);
                Color stone = Dk(CHex("4a3a30"));
                s.Box(g.geo, new Vector3(p.x - 1.3f, Y, p.z - 1.3f), new Vector3(p.x + 1.3f, Y + 0.5f, p.z + 1.3f), stone, true);
                float h = 7f + F(g.rg) * 2f;
                for (int i = 0; i < 5; i++)
                {
                    float t = i / 5f;
                    float rr = Mathf.Lerp(0.8f, NarrIn, t);
                    s.Box(g.geo, new Vector3(p.x - rr, Y + 0.5f + h * t, p.z - rr), new Vector3(p.x + rr, Y + 0.5f + h * (i + 1) / 5f, p.z + rr), stone, i < 2);
                }

                s.Post(p.x, p.z, AltarStepRise, AltarStepRise, Y + 0.5f + h, Y + 1f + h, CHex("d58cff"), true);
                // Six small flagged posts run 0.8 apart up the −z face, alternating 0.2 left and
                // right of centre.
                for (int i = 0; i < 6; i++)
                    s.Post(p.x + (i % 2 == 0 ? -0.2f : 0.2f), p.z - 0.79f, 0.12f, 0.03f, Y + 1.5f + i * 0.8f, Y + StageH + i * 0.8f,
                        CaveKit.Mul(CorruptPurple, RiftClose), true);

                s.Glow(new Vector3(p.x, Y + 1f + h, p.z), CaveKit.A(CorruptPurple, 0.35f), 2.4f, 0, 0f, F(g.rd));
                // The light sits at half the shaft height, 1.6 out on the −z side, the same side
                // as those posts.
                AddLight(new Vector3(p.x, Y + h * 0.5f, p.z - 1.6f), CorruptPurple, 12f, 0.9f, 4);
            }

            /// <summary>
            /// Stacks three flat posts, each smaller and shifted toward +x: radius r0 up to 0.14,
            /// 0.65·r0 up to 0.26, then NarrOut·r0 up to GlBallR. The base height is the floor
            /// height of the cell at p when FloorAt(p) holds, and Y otherwise.
            /// </summary>
            private void SandMound(Reg g, Vector3 p, float r0)
            {
                var s = g.s;
                var pal = g.pal;
                var rd = g.rd;
                Color c = CaveKit.Prop(Color.Lerp(pal.moss, pal.mossB, F(rd)));
                float y = FloorAt(p) ? FloorYAt(IdxAt(p)) : Y;
                s.Post(p.x, p.z, r0, r0 * (0.6f + F(rd) * NarrOut), y, y + 0.14f, c, false);
                s.Post(p.x + 0.2f, p.z - 0.1f, r0 * 0.65f, r0 * 0.4f, y + 0.14f, y + 0.26f, c, false);
                s.Post(p.x + 0.35f, p.z, r0 * NarrOut, r0 * 0.2f, y + 0.26f, y + GlBallR, CaveKit.Prop(pal.mossB), false);
            }

            /// <summary>
            /// Builds a solid block of half-width NormDmg and height 1.4, with 4 to 7 crystals
            /// standing within NormDmg of p. Each crystal's tilt is its offset from p times 0.12,
            /// so crystals further out lean further away from the centre.
            /// </summary>
            private void IceSpikes(Reg g, Vector3 p)
            {
                var s = g.s;
                var pal = g.pal;
                var rd = g.rd;
                MarkSolid(p, 1.6f);
                s.Box(g.geo, new Vector3(p.x - NormDmg, Y, p.z - NormDmg), new Vector3(p.x + NormDmg, Y + 1.4f, p.z + NormDmg),
                    CaveKit.Prop(Color.Lerp(pal.wall, CHex("e8f8ff"), NarrOut)), true);
                int n = 4 + rd.Next(4);
                for (int i = 0; i < n; i++)
                {
                    Vector3 at = p + Dir(F(rd) * 6.28f) * (F(rd) * NormDmg);
                    CaveKit.Crystal(s, new Vector3(at.x, Y, at.z), 1.6f + F(rd) * GalHoldY, NarrOut + F(rd) * 0.2f,
                        Color.Lerp(pal.wall, CHex("dff4ff"), 0.4f), pal.crystalCore, (at.x - p.x) * 0.12f, (at.z - p.z) * 0.12f, F(rd));
                }
            }

            /// <summary>
            /// Traces a chain of lava pools along the hall's rim. It picks a random start angle and
            /// direction, then takes 14 angular steps of 3.2/h.r radians; h.r = 16 gives 0.2 rad
            /// per step and 2.8 rad in all. Each point sits at 0.84 of HallRad at that angle,
            /// wobbled by up to ±2 by a sine of the step.
            /// </summary>
            private void LavaRiver(Reg g, CRoom h)
            {
                var s = g.s;
                var pal = g.pal;
                var rd = g.rd;
                float a = F(rd) * 6.28f, side = F(rd) < 0.5f ? 1f : -1f;
                int placed = 0;
                Vector3 last = h.c;
                for (int step = 0; step < 14; step++)
                {
                    float th = a + side * step * (3.2f / h.r);
                    Vector3 at = h.c + Dir(th) * (HallRad(h, th) * 0.84f + Mathf.Sin(step * 0.9f) * 2f);
                    int id = IdxAt(at);
                    // A point is rejected if it falls outside the grid, its kind is not 1, bit 1
                    // of its mark is set, or it is near an arena, the path or the keep. Rejections
                    // before the first pool are skipped; after a pool is placed, the first
                    // rejection ends the river, so the pools form one unbroken run.
                    if (id < 0 || kind[id] != 1 || (mark[id] & 1) != 0 ||
                        NearArena(at, 13f) || PathDist(h, at) < 8f || NearKeep(at, 8f))
                    {
                        if (placed > 0) break;
                        continue;
                    }

                    // Each pool sits at its own cell's floor height, not at the y of the hall
                    // centre.
                    at.y = FloorYAt(id);
                    CaveKit.Pool(s, at, 2f + F(rd) * 1.2f, 1.6f + F(rd) * 1f, pal, CaveKit.Theme.Volcano, rd);
                    last = at;
                    placed++;
                }

                // A light is added only for rivers of three or more pools, two units above the
                // last pool.
                if (placed > 2) AddLight(last + Vector3.up * 2f, CHex("ff8a3a"), FarCell, 1.2f, 1);
            }

            /// <summary>
            /// Builds a solid base box of half-width sz with 3 to 5 crystal columns starting 0.6
            /// above Y. The first column stands at p, 4 to 7.5 tall and RollTime·sz wide; the
            /// others sit 0.4sz to sz away, 1.6 to 5.1 tall and 0.35sz wide. No collide argument is
            /// passed, so CrystalColumn sends all their boxes to deco.
            /// </summary>
            private void BigCrystal(Reg g, Vector3 p, float sz)
            {
                var s = g.s;
                var rd = g.rd;
                MarkSolid(p, sz * 1.3f);
                s.Box(g.geo, new Vector3(p.x - sz, Y, p.z - sz), new Vector3(p.x + sz, Y + 1.4f, p.z + sz),
                    CaveKit.Prop(CHex("4a2a6a")), true);
                int n = 3 + rd.Next(3);
                for (int i = 0; i < n; i++)
                {
                    Vector3 ctr = i == 0 ? p : p + Dir(F(rd) * 6.28f) * (sz * (0.4f + F(rd) * 0.6f));
                    CrystalColumn(s, new Vector3(ctr.x, Y + 0.6f, ctr.z), (i == 0 ? 4f : 1.6f) + F(rd) * 3.5f,
                        (i == 0 ? RollTime : 0.35f) * sz, 0.5f, rd);
                }
            }

            /// <summary>
            /// Places pillars 15.5 units out on both sides of the hall's path, at every sixth path
            /// point from index 6 up to Count − 7. Start halls and paths of fewer than 10 points
            /// are skipped. The direction at point i comes from its neighbours i − 1 and i + 1 and
            /// is turned 90° in the xz plane. Pillars are placed only where Clear passes, and a
            /// failed spot resets last, so no beam bridges over it.
            /// </summary>
            private void Colonnade(CRoom h, int hi, Reg g)
            {
                if (h.start || h.path.Count < 10) return;
                var s = g.s;
                var rg = g.rg;
                Color cap = Dk(Color.Lerp(g.pal.wall, CHex("b8ad98"), NarrOut));
                for (int side = -1; side <= 1; side += 2)
                {
                    bool last = false;
                    Vector3 prev = h.c;
                    for (int i = 6; i < h.path.Count - 6; i += 6)
                    {
                        var prior = h.path[i - 1];
                        var next = Fl(h.path[i + 1] - prior).normalized;
                        var perp = new Vector3(-next.z, 0f, next.x);
                        var at = h.path[i] + perp * (side * 15.5f);
                        // The gap draw happens before Clear, so every candidate spends one rg
                        // value whether or not a pillar is built.
                        bool gap = F(rg) < NarrOut;
                        if (!Clear(h, hi, at, StageH))
                        {
                            last = false;
                            continue;
                        }

                        MarkSolid(at, 1.6f);
                        float c = CeilAt(at);
                        Masonry(g, at, 0.9f, c, gap);
                        float xGap = Mathf.Abs(at.x - prev.x), zGap = Mathf.Abs(at.z - prev.z);
                        // A beam joins this pillar to the previous one only when last holds, this
                        // one is not a gap, they are under 13 apart, and the smaller of the x and
                        // z differences is under 1.6, because the beam is one axis-aligned box
                        // from the min to the max corner. Pillars at (0, 0) and (12, 1) differ by
                        // 12 and 1, so a beam spans them.
                        if (!gap && last && Fl(at - prev).magnitude < 13f && Mathf.Min(xGap, zGap) < 1.6f)
                        {
                            var lo = Vector3.Min(prev, at);
                            var hi2 = Vector3.Max(prev, at);
                            s.Box(g.deco, new Vector3(lo.x - RollTime, Y + 6.6f, lo.z - RollTime), new Vector3(hi2.x + RollTime, Y + 7.4f, hi2.z + RollTime), cap, false);
                            s.Box(g.deco, new Vector3(lo.x - 0.72f, Y + 6.95f, lo.z - 0.72f), new Vector3(hi2.x + 0.72f, Y + 7.05f, hi2.z + 0.72f),
                                CaveKit.Mul(CorruptPurple, 0.75f), false, true);
                        }

                        last = !gap;
                        prev = at;
                    }
                }
            }

            /// <summary>
            /// Scatters 3 to 6 stones of size 0.15 to 0.55 within ±1.2 of p, coloured between the
            /// two wall colours. A draw below AltarStepRise adds candles.
            /// </summary>
            private void Rubble(Reg g, Vector3 p)
            {
                var s = g.s;
                var pal = g.pal;
                var rd = g.rd;
                int n = 3 + rd.Next(4);
                for (int i = 0; i < n; i++)
                {
                    float d = 0.15f + F(rd) * 0.4f;
                    Vector3 at = p + new Vector3((F(rd) - 0.5f) * 2.4f, 0f, (F(rd) - 0.5f) * 2.4f);
                    s.Post(at.x, at.z, d, d * 0.8f, p.y, p.y + d * NormDmg, CaveKit.Prop(Color.Lerp(pal.wall, pal.wall2, F(rd))), false);
                }

                if (F(rd) < AltarStepRise) CaveKit.Candles(s, p, pal, rd);
            }

            /// <summary>
            /// Builds a solid 2×2 base, 1.3 tall, with one large stalagmite set at 1.25, sunk 0.05
            /// into the base, and three small stalagmites on a ring 1.4 to 2.4 out at level Y.
            /// </summary>
            private void StalCluster(Reg g, Vector3 p)
            {
                var s = g.s;
                var pal = g.pal;
                var rd = g.rd;
                MarkSolid(p, 1.5f);
                s.Box(g.geo, new Vector3(p.x - 1f, Y, p.z - 1f), new Vector3(p.x + 1f, Y + 1.3f, p.z + 1f), Dk(pal.wall2), true);
                CaveKit.Stalagmite(s, new Vector3(p.x, Y + 1.25f, p.z), GainLife + F(rd) * 2.4f, 0.75f, Dk(pal.wall2), Dk(pal.wall), (F(rd) - 0.5f) * 0.4f, (F(rd) - 0.5f) * 0.4f);
                for (int i = 0; i < 3; i++)
                {
                    Vector3 at = p + Dir(F(rd) * 6.28f) * (1.4f + F(rd));
                    CaveKit.Stalagmite(s, new Vector3(at.x, Y, at.z), 0.8f + F(rd) * 1.6f, 0.35f, Dk(pal.wall2), Dk(pal.wall), 0f, 0f);
                }
            }

            /// <summary>
            /// Builds a column from six stacked boxes with half-width w·(1 − 0.8t), where t = k/6,
            /// tapering to w/3 on the top box, and each box overlaps the next by 0.02. Boxes shift
            /// sideways by ex·h·t and ez·h·t, with ex and ez within ±lean/2. When collide is set,
            /// the lower two boxes stay vertical, go to geo and pass true; all other boxes go to
            /// deco. Colour depends only on k.
            /// </summary>
            private static void CrystalColumn(CaveKit.Sink s, Vector3 b, float h, float w, float lean, System.Random rd,
                bool collide = false)
            {
                float ex = (F(rd) - 0.5f) * lean, ez = (F(rd) - 0.5f) * lean;
                for (int k = 0; k < 6; k++)
                {
                    float t = k / 6f, t2 = (k + 1) / 6f;
                    float rr = w * (1f - t * 0.8f);
                    bool c = collide && k < 2;
                    Vector3 bot = c ? b + Vector3.up * (h * t) : b + new Vector3(ex * h * t, h * t, ez * h * t);
                    Color col = k >= 3 ? CHex(k == 5 ? "f0c8ff" : "c27aff") : CHex(k == 0 ? "5a1aa0" : "7a2ad8");
                    s.Box(c ? s.geo : s.deco, new Vector3(bot.x - rr, bot.y, bot.z - rr), new Vector3(bot.x + rr, b.y + h * t2 + 0.02f, bot.z + rr), col, c, k >= 2);
                }

                s.Glow(b + Vector3.up * h * 0.6f, CaveKit.A(CorruptPurple, 0.2f), h * 0.6f + 1f, 0, 0f, F(rd));
            }

            /// <summary>
            /// Hangs a vine of n segments down from top, where n is len / NarrIn rounded, with a
            /// minimum of 2. The top of segment i is NarrIn·i below top, and each post is 0.47
            /// tall. Position wanders by up to ±0.04 per segment, radius narrows from 0.12 toward
            /// 0.05, and sway grows from 0.1 toward RiftClose; since t = i/n stays below 1, neither
            /// end value is reached.
            /// </summary>
            private void Drape(Reg g, Vector3 top, float len, Color c0, Color c1)
            {
                var s = g.s;
                var rd = g.rd;
                float px = top.x, pz = top.z;
                int n = Mathf.Max(2, Mathf.RoundToInt(len / NarrIn));
                for (int i = 0; i < n; i++)
                {
                    float t = (float)(i) / n;
                    float yy = top.y - i * NarrIn;
                    float y1 = yy - 0.47f;
                    px += (F(rd) - 0.5f) * 0.08f;
                    pz += (F(rd) - 0.5f) * 0.08f;
                    float rr = Mathf.Lerp(0.12f, 0.05f, t);
                    s.Post(px, pz, rr, rr, y1, yy, CaveKit.Sway(Color.Lerp(c0, c1, F(rd)), Mathf.Lerp(0.1f, RiftClose, t)), false);
                }
            }

            /// <summary>
            /// Adds features to hall h that do not depend on its theme, starting with a bridge over
            /// every chasm whose hall index equals hi. Shrines: none in the start hall, 50% in side
            /// halls, 35% elsewhere. Statues: one attempt in the start hall, 0–1 in side halls, 0–2
            /// elsewhere. Cages: none in the start hall, 0–1 in side halls, 0–2 elsewhere.
            /// </summary>
            private void SetPieces(CRoom h, int hi, Reg g)
            {
                var rg = g.rg;
                Vector3 p;
                foreach (var c in chasms) if (c.hall == hi) Bridge(g, c);
                // Short-circuit order affects the rg stream: the NextDouble draw is skipped for
                // the start hall, and Spot runs only when the chance passes.
                if (!h.start && rg.NextDouble() < (h.side ? 0.5 : 0.35) &&
                    Spot(h, hi, rg, 0.35f, 0.8f, 4.4f, out p)) Shrine(g, p);
                int st = h.start ? 1 : h.side ? rg.Next(2) : rg.Next(3);
                for (int i = 0; i < st; i++) if (Spot(h, hi, rg, 0.4f, 0.92f, GainLife, out p)) Statue(g, p);
                int cg = h.start ? 0 : rg.Next(h.side ? 2 : 3);
                for (int i = 0; i < cg; i++) if (Spot(h, hi, rg, 0.55f, 0.98f, StageH, out p)) Cage(g, p);
                // The bone field roll uses rd rather than rg, at 45% for halls other than the
                // start hall.
                if (!h.start && g.rd.NextDouble() < 0.45) BoneField(h, g);
                // Each lobe whose y is above 0.5 gets an alcove.
                foreach (var l in h.lobes) if (l.y > 0.5f) Alcove(h, g, l);
            }
        }
    }
}
