/*
 * Builds the sky-level scenery out of voxel boxes: scattered houses, trees and hedges along the
 * axes, floating islets, the descent platform and its portal, a library tower, a training yard and
 * a colosseum. Nearly every piece goes through SB; SBList collects boxes into a list that
 * BuildLibrary merges into one roof mesh. Placement shares the reserved map.
 * BuildSkyTreesAndHouses checks IsReserved and calls Reserve, and the hedge pass reads reserved
 * directly, so houses are claimed before trees and both before hedges. Lights, glows, seats and TP
 * positions use a world height of 170 plus the local box height. TB, TP and TYaw map a building's
 * local frame onto one of four facings.
 */
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;
using Unity.Collections;
using UnityEngine.InputSystem;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>
        /// Stacks one house at (x, z) scaled by s: a plinth, walls with corner posts, a dentil
        /// frieze, stepped roof tiers and a finial, then awnings on all four walls plus a door on
        /// the wall facing the origin. Footprint and height scale with s, so s = 1 gives a 7 by 7
        /// house with 4.2-high walls.
        /// </summary>
        void ElvenHouse(float x, float z, float s, Color roof)
        {
            float w = 7f * s, d = 7f * s, h = 4.2f * s;
            Color cream = C("f8f4ec"), cream2 = C("ece6d8"), stone = C("e2dacb"), gold = C("d9b75a");

            // Both base slabs are wider than the walls, so the house sits on a stepped plinth.
            SB(x, 0, z, w + StageH, 0.2f, d + StageH, stone, true);
            SB(x, 0.2f, z, w + 1, AltarStepRise, d + 1, cream2, true);
            float wallY = NarrIn;
            SB(x, wallY, z, w, h, d, cream, true);
            SB(x, wallY, z, w + NarrOut, NarrIn, d + NarrOut, stone);
            SB(x, wallY + h * 0.62f, z, w + 0.14f, 0.16f, d + 0.14f, gold);
            Vector2[] cs = { new Vector2(-1, -1), new Vector2(1, -1), new Vector2(-1, 1), new Vector2(1, 1) };
            var corners = new List<Vector2>();
            // Scales the unit corner signs by the half extents, so with s = 1 the posts land at
            // (±3.5, ±3.5) from the centre.
            foreach (var k in cs) corners.Add(new Vector2(k.x * w / 2, k.y * d / 2));
            foreach (var cn in corners)
            {
                SB(x + cn.x, wallY, z + cn.y, 0.8f, h, 0.8f, cream2, true);
                SB(x + cn.x, wallY, z + cn.y, 1f, 0.35f, 1f, stone);
                SB(x + cn.x, wallY + h - 0.35f, z + cn.y, 1.05f, 0.35f, 1.05f, stone);
            }
            float top = wallY + h;
            SB(x, top - NarrOut, z, w + 0.5f, NarrOut, d + 0.5f, stone);
            // Dentils run along the front and back edges every 0.6, starting 0.4 in from one
            // corner and stopping NarrOut short of the other. The next loop does the same along
            // the two side edges, with the box sizes swapped.
            for (float fx = -w / 2 + 0.4f; fx <= w / 2 - NarrOut; fx += 0.6f)
            {
                SB(x + fx, top - 0.52f, z - d / 2 - 0.2f, 0.28f, 0.22f, 0.22f, cream2);
                SB(x + fx, top - 0.52f, z + d / 2 + 0.2f, 0.28f, 0.22f, 0.22f, cream2);
            }
            for (float fz = -d / 2 + 0.4f; fz <= d / 2 - NarrOut; fz += 0.6f)
            {
                SB(x - w / 2 - 0.2f, top - 0.52f, z + fz, 0.22f, 0.22f, 0.28f, cream2);
                SB(x + w / 2 + 0.2f, top - 0.52f, z + fz, 0.22f, 0.22f, 0.28f, cream2);
            }
            SB(x, top, z, w + 1, 0.22f, d + 1, cream2);
            float roofY = top + 0.22f;
            SB(x, roofY, z, w + 1.6f, 0.18f, d + 1.6f, Color.Lerp(roof, Color.black, AltarStepRise));
            // Tier offsets are added to the wall size, so the roof first overhangs and then
            // narrows. With s = 1 the widths are 8.2, 7.2, 5.8, 4.4 and 3.0. The loop stops at the
            // first tier narrower than 0.8.
            float[] tiers = { 1.2f, 0.2f, -1.2f, -2.6f, -4.0f };
            for (int i = 0; i < tiers.Length; i++)
            {
                float tw = w + tiers[i] * s;
                if (tw < 0.8f) break;
                // Even tiers use the roof colour and odd tiers a slightly lighter tint, and each
                // tier is topped by a thin gold band.
                SB(x, roofY + 0.18f + i * 0.6f * s, z, tw, 0.6f * s, d + tiers[i] * s, i % 2 == 0 ? roof : Color.Lerp(roof, Color.white, 0.15f));
                SB(x, roofY + 0.18f + i * 0.6f * s, z, tw + 0.1f, 0.08f, d + tiers[i] * s + 0.1f, gold);
            }
            SB(x, roofY + 3f * s, z, 0.4f, RuneTrigger * s, 0.4f, gold);
            SB(x, roofY + 3f * s + RuneTrigger * s, z, 0.5f, 0.5f, 0.5f, C(""), false, true);

            // The main facade faces the origin along whichever axis is farther from it. For a
            // house at (20, -5), toCenter is (-20, 5), so xDominant is true and xc is -1, which
            // picks side 1 (the -x wall). When both distances are equal, the z axis wins.
            Vector2 toCenter = new Vector2(-x, -z);
            bool xDominant = Mathf.Abs(toCenter.x) > Mathf.Abs(toCenter.y);
            float xc = xDominant ? Mathf.Sign(toCenter.x) : Mathf.Sign(toCenter.y);
            // Sides 0 and 1 are the +x and -x walls; sides 2 and 3 are the +z and -z walls.
            for (int side = 0; side < 4; side++)
            {
                bool isX = side < 2;
                float sgn = side % 2 == 0 ? 1 : -1;
                bool main = (isX == xDominant) && sgn == xc;
                float half = (isX ? w / 2f : d / 2f);
                // B places a box in wall-local terms: u runs along the wall, v is the height, and
                // o is the outward distance past the wall face. su, sv and so are the sizes along
                // the wall, vertically and outward. On x walls the world x and z sizes are swapped
                // so the outward size stays on the wall's normal.
                System.Action<float, float, float, float, float, float, Color, bool> B =
                    (u, v, o, su, sv, so, col, glow) =>
                    {
                        if (isX) SB(x + sgn * (half + o), v, z + u, so, sv, su, col, false, glow);
                        else SB(x + u, v, z + sgn * (half + o), su, sv, so, col, false, glow);
                    };

                float aY = wallY + 1.2f * s;
                Vector3 outDir = isX ? new Vector3(sgn, 0, 0) : new Vector3(0, 0, sgn);
                {
                    // The main wall's two awnings sit farther apart (±2.1 s) than those on the
                    // other walls (±1.6 s), leaving room for the door between them.
                    float[] awnU = main ? new[] { -2.1f * s, 2.1f * s } : new[] { -1.6f * s, 1.6f * s };
                    foreach (float awn in awnU)
                    {
                        B(awn, aY, 0.04f, 1.0f, 1.3f, 0.12f, C("ffe8a0"), true); // lanterna
                        // The glow position repeats B's mapping, but only 0.12 outside the wall
                        // and at 170 plus the lantern height. The extra point passed to
                        // AddNightGlow lies 1.9 farther out along the wall normal.
                        Vector3 lwp = new Vector3(isX ? x + sgn * (half + 0.12f) : x + awn, 170f + aY + 0.65f, isX ? z + awn : z + sgn * (half + 0.12f));
                        AddNightGlow(lwp, C(""), 6f, 0f, false, 1.9f, 3.8f, lwp + outDir * 1.9f, 0.12f, 0.5f, 0.5f);
                        B(awn, aY, 0f, 0.16f, 1.3f, NarrOut, stone, false);                 // calha
                        B(awn - 0.62f, aY, 0.1f, 0.22f, 1.3f, 0.26f, stone, false);      // suporte esq.
                        B(awn + 0.62f, aY, 0.1f, 0.22f, 1.3f, 0.26f, stone, false);      // suporte dir.
                        B(awn, aY - 0.18f, 0.16f, 1.6f, 0.18f, 0.38f, cream2, false);    // tecido
                        B(awn, aY + 1.3f, 0.12f, 1.55f, 0.22f, 0.32f, stone, false);     // borda externa
                        B(awn, aY + 1.52f, 0.14f, 1.2f, 0.16f, NarrOut, gold, false);       // fita
                        B(awn, aY - 0.42f, 0.22f, NormDmg, 0.24f, NarrOut, C(""), false);  // volan
                        B(awn, aY - 0.18f + 0, NarrOut, 0.9f, 0.14f, 0.18f, C(""), false);  // barra fixação
                    }
                }
                if (main)
                {
                    float doorY = wallY;
                    // The door glow hangs 1.6 out from the main wall at 170 + doorY + GainLife, on
                    // the wall's centre line.
                    Vector3 lapos = new Vector3(isX ? x + sgn * (half + 1.6f) : x, 170f + doorY + GainLife, isX ? z : z + sgn * (half + 1.6f));
                    AddNightGlow(lapos, C(""), 8f, 0.9f, true, 0f, 0f, null, 0.08f, RollTime, 0.55f);
                    B(0f, doorY, 0.06f, 1.5f, 2.5f, 0.16f, C("8a6040"), false);
                    B(0f, doorY + 1.2f, 0.16f, 0.12f, 0.12f, 0.08f, gold, false);
                    B(-1f, doorY, 0.18f, 0.40f, 2.8f, 0.4f, cream2, false);
                    B(1f, doorY, 0.18f, 0.40f, 2.8f, 0.4f, cream2, false);
                    B(0f, doorY + 2.8f, 0.2f, GainLife, AltarStepRise, 0.5f, stone, false);
                    B(0f, doorY + 3.05f, 0.2f, 1.9f, AltarStepRise, 0.46f, cream2, false);
                    B(0f, doorY + 3.3f, 0.2f, NormDmg, AltarStepRise, 0.42f, stone, false);
                    B(0f, doorY + 3.55f, 0.2f, 0.4f, AltarStepRise, 0.38f, gold, false);
                    // The last two boxes extend the doorstep outward from the wall at ground
                    // level, where the plinth lies.
                    B(0f, 0.2f, 0.75f, 2.4f, AltarStepRise, 1.0f, cream2, false);
                    B(0f, 0f, 1.2f, 2.8f, 0.2f, 1.2f, stone, false);
                }
            }
        }

                /// <summary>
                /// Scatters up to 16 houses and 95 trees on rings around the origin, then lines the
                /// four axis roads with hedge trees. Each accepted spot is reserved, so later
                /// placements avoid it.
                /// </summary>
                void BuildSkyTreesAndHouses()
        {
            Color[] hc1 = { C("2f8a7a"), C("3d8fb5"), C("4aa88a"), C("d9b75a"), C("7a6ab8") };
            int placed = 0;
            // Gives up after 600 attempts even if fewer than 16 houses fit. Houses lie at a random
            // angle between ExploreRadius and ExploreRadius + LairRSafe.
            for (int att = 0; att < 600 && placed < 16; att++)
            {
                float ang = (float)srng.NextDouble() * Mathf.PI * 2;
                float radO = ExploreRadius + (float)srng.NextDouble() * LairRSafe;
                float px = Mathf.Cos(ang) * radO, pz = Mathf.Sin(ang) * radO;
                // The free-space test uses a fixed radius of 6, but the reservation below grows
                // with the house scale (7 s, at most 8.75 for s up to 1.25).
                if (IsReserved(px, pz, 6f)) continue;
                float s = 0.9f + (float)srng.NextDouble() * 0.35f;
                // House colours cycle through hc1 by placement count, so the sixth house reuses
                // the first colour.
                ElvenHouse(px, pz, s, hc1[placed % hc1.Length]);
                Reserve(px, pz, 7f * s);
                placed++;
            }

            int trees = 0;
            for (int att = 0; att < 2500 && trees < 95; att++)
            {
                float ang = (float)srng.NextDouble() * Mathf.PI * 2;
                float radO = 33f + (float)srng.NextDouble() * EgAnimR;
                float px = Mathf.Cos(ang) * radO, pz = Mathf.Sin(ang) * radO;
                if (IsReserved(px, pz, 1.5f)) continue;
                // About 15% of trees draw a wider scale range (up to RollTime + 1.3) than the rest
                // (up to RollTime + 0.8).
                float sc = RollTime + (float)srng.NextDouble() * (srng.NextDouble() < 0.15 ? 1.3f : 0.8f);
                // A spot that GameHallSpot accepts is reserved and counted toward the 95 trees,
                // but no tree is drawn there.
                if (GameHallSpot(px, pz, 3.2f * sc))
                {
                    Reserve(px, pz, 3.2f * sc);
                    trees++;
                    continue;
                }
                // Uses trees * 7 + 3 as the seed, so each accepted tree gets a distinct value.
                ElvenTree(px, pz, sc, trees * 7 + 3, true);
                Reserve(px, pz, 3.2f * sc);
                trees++;
            }

            // sebes nos eixos
            for (float d = TrSpeed; d < 112; d += 9f)
                foreach (var dir in new[] { new Vector2(1, 0), new Vector2(-1, 0), new Vector2(0, 1), new Vector2(0, -1) })
                {
                    // base_ is dir turned 90°, so each hedge pair sits 7.2 to either side of the
                    // road along that axis.
                    var base_ = new Vector2(-dir.y, dir.x);
                    for (int sid = -1; sid <= 1; sid += 2)
                    {
                        Vector2 sp = dir * d + base_ * 7.2f * sid;
                        // Distances strictly between 54 and 66 are skipped on every axis, leaving
                        // a gap in all four hedge lines at that ring.
                        if (d > 54 && d < 66) continue;
                        bool occ = false;
                        // reserved maps centres to radii. A hedge is dropped if its spot falls
                        // inside any reserved circle. Hedges do not reserve their own spots.
                        foreach (var kv in reserved) if (Vector2.Distance(kv.Key, sp) < kv.Value) { occ = true; break; }
                        if (occ) continue;
                        SB(sp.x, 0f, sp.y, 1.6f, 0.4f, 1.6f, C("ece6d8"), true);
                        ElvenTree(sp.x, sp.y, 0.75f, (int)(d + sid), true);
                    }
                }
        }

        // ===== Ilhas à deriva =====
        void BuildFloatingIslets()
        {
            // Places nine islets. Angle steps by CorruptDonutOuter degrees from 10°, distance
            // cycles over three rings via i % 3, and height cycles through -6, -1, 4 and 9 via i %
            // 4.
            for (int i = 0; i < 9; i++)
            {
                float a = ((i * CorruptDonutOuter + 10f) * Mathf.Deg2Rad);
                float dist = DomeR + (i % 3) * TunnelCeil;
                float px = Mathf.Cos(a) * dist, pz = Mathf.Sin(a) * dist;
                float py = -6f + (i % 4) * 5f;
                // The radius cycles 5, 7, 9. Each islet is a grass slab 2 rr wide over strata that
                // narrow to 1.6 rr, rr and 0.4 rr going down, which gives a tapering rock
                // underside.
                float rr = 5f + (i % 3) * 2f;
                SB(px, py, pz, rr * 2f, 1.2f, rr * 2f, C("9ccf86"));
                SB(px, py - 3f, pz, rr * 1.6f, 3f, rr * 1.6f, C("c9c0ae"));
                SB(px, py - 6f, pz, rr, 3f, rr, C("a89e8a"));
                SB(px, py - GalHalfW, pz, rr * 0.4f, 2.5f, rr * 0.4f, C("8a6040"));
                ElvenTreeDeco(px, py + 1.2f, pz, 0.8f + (i % 2) * NarrOut, i);
                // Every third islet (i = 0, 3, 6) gets a glowing block offset half a radius from
                // the tree.
                if (i % 3 == 0) SB(px + rr * 0.5f, py + 1.2f, pz, 0.8f, 1.6f, 0.8f, C("63e6ff"), false, true);
            }
        }

                /// <summary>
                /// Builds a trunk with two stacked canopy layers. The seed picks the lower canopy
                /// colour modulo 3, and the upper layer takes the next colour, so the two layers
                /// always differ.
                /// </summary>
                void ElvenTreeDeco(float x, float y0, float z, float s, int seed)
        {
            string[] lc = { "a8e0c0", "f0d880", "ffc8e0" };
            SB(x, y0, z, 0.8f * s, 3.5f * s, 0.8f * s, C("6b4a1e"));
            SB(x, y0 + 3.5f * s, z, 4f * s, 1.4f * s, 4f * s, C(lc[seed % 3]));
            SB(x, y0 + 4.9f * s, z, 2.4f * s, 1.2f * s, 2.4f * s, C(lc[(seed + 1) % 3]));
        }

        /// <summary>
        /// Builds the portal plaza at SkyDescend: a checkered stone disc, gold rings, a dark inner
        /// disc, the spinning portal and rune circles, six crystal pillars, a guide light, and an
        /// interactable that leaves the sky.
        /// </summary>
        void BuildDescentCircle()
        {
            Vector3 c = SkyDescend;
            // plataforma de pedra
            for (float dz = -7.5f; dz <= RWallH; dz += 1.5f)
                for (float dx = -7.5f; dx <= RWallH; dx += 1.5f)
                {
                    // Tiles lie on a 1.5 grid and are kept only within radius 7.6. Tiles inside
                    // 5.3 get a second layer, which raises the inner part of the plaza.
                    float r = Mathf.Sqrt(dx * dx + dz * dz);
                    if (r > 7.6f) continue;
                    // Tile colour alternates by the parity of the grid indices. Negative odd sums
                    // give a remainder of -1, which is still non-zero, so the checker pattern
                    // holds across the centre.
                    bool alt = ((Mathf.Floor(dx / 1.5f) + Mathf.Floor(dz / 1.5f)) % 2 == 0);
                    SB(c.x + dx, 0, c.z + dz, 1.5f, AltarStepRise, 1.5f, alt ? C("f8f4ec") : C("ece6d8"), true);
                    if (r < 5.3f) SB(c.x + dx, AltarStepRise, c.z + dz, 1.5f, AltarStepRise, 1.5f, alt ? C("efe9dc") : C("f3efe6"), true);
                }
            RingBoxes(c.x, c.z, 7.9f, 48, 0.9f, 0f, 0.32f, C("d9b75a"));
            RingBoxes(c.x, c.z, 5.5f, 36, RollTime, AltarStepRise, 0.32f, C("d9b75a"));
            // eclipse de abismo no anel interno
            for (float dz2 = -4.2f; dz2 <= 4.2f; dz2 += RollTime)
                for (float dx2 = -4.2f; dx2 <= 4.2f; dx2 += RollTime)
                {
                    float r = Mathf.Sqrt(dx2 * dx2 + dz2 * dz2);
                    if (r > 4.3f) continue;
                    // The inner disc shades from the first colour at the centre to the second at
                    // radius 4.3.
                    Color co = Color.Lerp(C("0a1638"), C("1a2f5c"), Mathf.Clamp01(r / 4.3f));
                    SB(c.x + dx2, 0.5f, c.z + dz2, 0.72f, 0.03f, 0.72f, co, false, true);
                }
            // portal central
            var portPiv = VoxelFactory.Pivot(skyRoot, c + new Vector3(0f, 0.6f, 0f), "DescentPortal");
            // Rotating the pivot 90° about x stands the portal effect up on its end.
            portPiv.localRotation = Quaternion.Euler(90f, 0, 0);
            portPiv.gameObject.AddComponent<RaidPortalFx>().Build(C("63c8ee"), 0.62f, C(""), false);
            RuneCircle.Create(skyRoot, c + new Vector3(0, 0.58f, 0), 5.1f, new Color(1, RiftClose, NarrIn, RollTime), -10);
            RuneCircle.Create(skyRoot, c + new Vector3(0, 0.59f, 0), GalHoldY, new Color(0.6f, 0.95f, 1f, 0.6f), FarCell);
            for (int i = 0; i < 6; i++)
            {
                // The pillars sit at 30°, 90°, 150° and so on, on radius 6.6, which is between the
                // two gold rings.
                float a = ((60f * i) + 30f) * Mathf.Deg2Rad;
                float rr = 6.6f;
                float px = c.x + Mathf.Cos(a) * rr, pz = c.z + Mathf.Sin(a) * rr;
                SB(px, AltarStepRise, pz, 1.3f, 0.5f, 1.3f, C("ece6d8"), true);
                SB(px, 0.75f, pz, RiftClose, 4.2f, RiftClose, C("f8f4ec"), true);
                SB(px, 0.75f, pz, 0.95f, AltarStepRise, 0.95f, C("d9b75a"));
                SB(px, 4.95f, pz, 1.15f, NarrOut, 1.15f, C("d9b75a"));
                SB(px, GainLife, pz, 0.9f, 0.14f, 0.9f, C("63e6ff"), false, true);
                // The crystal height 176.1 is 170 plus 6.1, just above the pillar caps at 4.95 +
                // NarrOut. Crystal colours alternate between even and odd pillars.
                CrystalFx.Create(skyRoot, new Vector3(px, 176.1f, pz), NormDmg, C(i % 2 == 0 ? "8af0ff" : "c8a8ff"), i, true);
            }
            // círculo central suspenso sobre a plataforma
            var shard = RuneCircle.Create(skyRoot, c + new Vector3(0, GalHalfW, 0), RippleSpeed, new Color(1f, 0.9f, 0.6f, 0.55f), -30f);
            var sp = shard.GetComponent<Spinner>();
            // The floating shard bobs 0.4 up and down at RollTime speed, through the Spinner that
            // RuneCircle.Create attaches.
            sp.bobAmount = 0.4f; sp.bobSpeed = RollTime;
            ShrineBeam.Create(skyRoot, c + new Vector3(0, NarrOut, 0), true, CorruptDonutOuter, C("63c8ee"), 0.4f);
            // luz-guia do portal
            var lo = new GameObject("PortalLight"); lo.transform.SetParent(skyRoot, false);
            lo.transform.position = c + new Vector3(0, 3f, 0);
            var lt = lo.AddComponent<Light>(); lt.type = LightType.Point; lt.color = C("8af0ff"); lt.range = FarCell; lt.intensity = 1.4f;
            // Standing within 5 of the plaza centre offers the prompt, and using it calls
            // GoSky(false).
            interactables.Add(new Interactable
            {
                pos = c, radius = 5f, prompt = "Descer para Drazyg",
                use = () => GoSky(false)
            });
        }

        /// <summary>
        /// Decrements portalFxT by the frame time. It returns early while the timer is still
        /// positive or while the player is farther than ColRegionMax in squared distance from
        /// SkyDescend. Otherwise it rearms the timer to 0.06.
        /// </summary>
        void UpdateDescentFx(Vector3 pp)
        {
            portalFxT -= Time.deltaTime;
            if (portalFxT > 0f || (pp - SkyDescend).sqrMagnitude > ColRegionMax) return;
            portalFxT = 0.06f;
        }

        // ===== Torre do Sábio =====
        void BuildLibrary()
        {
            // The tower is fixed at (-30, -40). The ring of columns uses radius 3.8 around it.
            float x = -30f, z = -40f;
            SB(x, 0f, z, 9f, 0.4f, 9f, C("f4eef9"), true);
            // 20 colunas em volta da torre
            for (int i = 0; i < 20; i++)
            {
                float a = i / GalHoldZ1 * Mathf.PI * 2;
                Color cc = i % 2 == 0 ? C("f8f4ec") : C("ece6d8");
                float cx = x + Mathf.Cos(a) * 3.8f, cz = z + Mathf.Sin(a) * 3.8f;
                // Columns whose nominal angle i * AltarTopR lies within GalHoldZ1 degrees of 0
                // start higher, at RippleSpeed, and stop at 8.8 tall. This leaves an opening on
                // that side, with a gold collar at 3.3.
                if (Mathf.Abs(Mathf.DeltaAngle(i * AltarTopR, 0f)) < GalHoldZ1)
                {
                    SB(cx, RippleSpeed, cz, 1.5f, 8.8f, 1.5f, cc, true);
                    SB(cx, 3.3f, cz, 1.6f, 0.35f, 1.6f, C("d9b75a"));
                }
                else
                {
                    SB(cx, 0.4f, cz, 1.5f, 12f, 1.5f, cc, true);
                    float a2 = a + Mathf.PI / 20f;
                    // Filler columns go half a step further round at radius RippleSpeed. They are
                    // left out within 30° of the opening.
                    if (Mathf.Abs(Mathf.DeltaAngle(i * AltarTopR + 9f, 0f)) >= 30f)
                        SB(x + Mathf.Cos(a2) * RippleSpeed, 0.4f, z + Mathf.Sin(a2) * RippleSpeed, 1.4f, 12f, 1.4f, C("efe9dc"));
                    SB(cx, 4.4f, cz, 1.62f, AltarStepRise, 1.62f, C("d9b75a"));
                    SB(cx, 8.4f, cz, 1.62f, AltarStepRise, 1.62f, C("d9b75a"));
                    SB(cx, 0.4f, cz, KPersp, 0.6f, KPersp, C("d9b75a"));
                }
            }
            // A pair of gold posts on the +x side, 1.75 either side of the centre line.
            foreach (float side in new[] { -1f, 1f })
                SB(x + 3.9f, 0.4f, z + side * 1.75f, 0.5f, 3.2f, 0.5f, C("d9b75a"));
            // The upper stack is collected rather than built box by box, then merged into one
            // "Roof_Torre" mesh. That mesh is registered with a 6.6-square area centred on the
            // tower, so it can be handled as a roof.
            var library = new List<WorldGen.Box>();
            SBList(library, x, 12.4f, z, 9.4f, 0.6f, 9.4f, C("d9b75a"), false, true);
            SBList(library, x, 13f, z, 7f, 1f, 7f, C("f8f4ec"), false, true);
            SBList(library, x, TunnelCeil, z, 5f, 1f, 5f, C("f8f4ec"), false, true);
            SBList(library, x, 15f, z, 3f, 1f, 3f, C("f8f4ec"), false, true);
            SBList(library, x, FarCell, z, 0.6f, 3f, 0.6f, C("d9b75a"), false, true);
            // Only the top cube glows. All roof boxes collide.
            SBList(library, x, MemR, z, 1f, 1f, 1f, C("f8f4ec"), true, true);
            taverns.Add(new TavernInfo { name = "Torre do Sábio", tavern = false, area = new Rect(x - 3.3f, z - 3.3f, 6.6f, 6.6f), roof = WorldGen.BuildBoxMesh(skyRoot, "Roof_Torre", library, gen.LitMat, gen.GlowMat, false, false) });
            // degraus com brilho
            for (int i = 0; i < 4; i++)
                SB(x + (i - 1.5f) * 2f, 4f + i * 2.0f, z + 3.85f, RollTime, 1.2f, 0.2f, C("f8f4ec"), false, true);
        }

        // ===== Arena de treino =====
        void BuildTrainingYard()
        {
            // The yard is fixed at (-44, 50). Posts stand on radius 8 at a nominal 15° per index.
            float cxT = -44, czT = 50;
            for (int i = 0; i < 24; i++) // postes com lamparina
            {
                float a = i / SvmFogCell * Mathf.PI * 2;
                // Posts whose nominal angle lies within FarCell degrees of 0 are skipped, leaving
                // an entrance on the +x side.
                if (Mathf.Abs(Mathf.DeltaAngle(i * 15, 0)) < FarCell) continue;
                SB(cxT + Mathf.Cos(a) * 8, 0, czT + Mathf.Sin(a) * 8, 0.4f, 1.0f, 0.4f, C("8a6040"), true);
                SB(cxT + Mathf.Cos(a) * 8, 0.8f, czT + Mathf.Sin(a) * 8, RuneTrigger, 0.18f, RuneTrigger, C("fff0a8"));
            }
            // palco circular plano
            for (float z = czT - 7; z <= czT + 7; z += 2f)
                for (float x = cxT - 7; x <= cxT + 7; x += 2f)
                {
                    // Keeps 2-unit tiles whose centres lie strictly inside radius 7.
                    if ((x - cxT) * (x - cxT) + (z - czT) * (z - czT) >= 49f) continue;
                    // Bit 2 of the truncated x + z picks the tile colour, which alternates the
                    // colours in bands as the grid steps by 2.
                    SB(x, 0.005f, z, 2f, 0.03f, 2f, (((int)(x + z) & 2) == 0 ? C("f8f4ec") : C("dcc490")));
                }
        }

        // ===== Colosseu dos Raides (arena, arquibancada e camarote) =====
                void BuildColosseum()
        {
            // rpCol is the gate bearing in degrees. At 270° the opening faces -z, and tiers, outer
            // wall and pillars all leave a gap around it.
            Vector3 cc = ColoCenter;
            float rpCol = 270f;
            // plataforma da arena
            RingBoxes(cc.x, cc.z, 15.1f, 56, StageH, 0f, 1.4f, C("f8f4ec"), true, false, -999, 0, C("ece6d8"));
            RingBoxes(cc.x, cc.z, 15.1f, 56, 2.0f, 1.4f, 0.16f, C("d9b75a"));

            // anéis de arquibancada
            for (int i = 0; i < 6; i++)
            {
                float rr = 16.9f + i * 2.0f;
                // The box count keeps roughly 1.9 of arc per box. For the first tier, 2π · 16.9 /
                // 1.9 ≈ 55.9, which rounds to 56.
                int n = Mathf.RoundToInt(2 * Mathf.PI * rr / 1.9f);
                RingBoxes(cc.x, cc.z, rr, n, 2.5f, 0f, 0.5f * (i + 1), i % 2 == 0 ? C("f8f4ec") : C("efe9dc"),
                    true, false, rpCol, 9f);
                if (i % 2 == 1)
                    for (int j = 0; j < 10; j++) // assentos virados para o centro
                    {
                        // Seats go only on odd tiers, at j * GlHalf + AltarTopR degrees. Any
                        // within 22° of the gate are dropped.
                        float bang = j * GlHalf + AltarTopR;
                        if (Mathf.Abs(Mathf.DeltaAngle(bang, rpCol)) < 22f) continue;
                        float br = bang * Mathf.Deg2Rad; float frr = rr - 0.2f;
                        // Seats sit 1.2 in from the tier edge at 170 plus the tier's step height.
                        // The yaw Atan2(-cos, -sin) points each seat toward the arena centre.
                        seats.Add(new Seat
                        {
                            pos = new Vector3(cc.x + Mathf.Cos(br) * (frr - 1.2f), 170f + 0.5f * i, cc.z + Mathf.Sin(br) * (frr - 1.2f)),
                            yaw = Mathf.Atan2(-Mathf.Cos(br), -Mathf.Sin(br)) * Mathf.Rad2Deg, height = 0.5f,
                            label = "Sentar na arquibancada"
                        });
                    }
            }
            // muralhas externas
            float wr = 28.6f;
            // 2π · 28.6 / 1.5 ≈ 119.8, which rounds to 120 wall boxes.
            RingBoxes(cc.x, cc.z, wr, Mathf.RoundToInt(2 * Mathf.PI * wr / 1.5f), 2.4f, 0f, 3.0f,
                C("f8f4ec"), true, false, rpCol, 9f, C("efe9dc"));
            // pilares externos
            float pr = 30.3f;
            int pillarN = 72;
            for (int i = 0; i < pillarN; i++)
            {
                // There are 72 pillars, one every 5°. Index 54 falls exactly on the 270° gate
                // bearing.
                float pang = i * 360f / pillarN; float a = pang * Mathf.Deg2Rad;
                float px = cc.x + Mathf.Cos(a) * pr, pz = cc.z + Mathf.Sin(a) * pr;
                // Pillars within 9° of the gate start at 5.2 instead of the ground, so the passage
                // below stays open.
                if (Mathf.Abs(Mathf.DeltaAngle(pang, rpCol)) < 9f)
                {
                    SB(px, 5.2f, pz, GainLife, 4.0f, GainLife, C("f8f4ec"), true); // trecho aberto
                }
                else
                {
                    SB(px, 0f, pz, GainLife, 9.2f, GainLife, i % 2 == 0 ? C("f8f4ec") : C("efe9dc"), true);
                    if (i % 3 == 1)
                        SB(Mathf.LerpUnclamped(cc.x, px, 1.04f), 3.0f, Mathf.LerpUnclamped(cc.z, pz, 1.04f), 1.2f, GalHoldY, 1.2f, C("e2dacb"));
                }
                SB(px, 9.2f, pz, 2.9f, 0.4f, 2.9f, C("d9b75a")); // base dourada
                // estandarte a cada 6o pilar: mastro com bandeira lisa
                if (i % 6 == 0)
                {
                    SB(px, 9.6f, pz, 0.9f, 2.4f, 0.9f, C("f8f4ec")); // pé
                    SB(px, 12.0f, pz, 1.2f, 0.4f, 1.2f, C("d9b75a")); // bico do mastro
                    Color[] flagCol = { C("c0453c"), C("3d6fb5"), C("2f8a7a"), C("d9b75a") };
                    SB(px, 12.4f, pz, 0.15f, 2.4f, 0.15f, C("8a6040")); // mastro
                    // Flag colours cycle by banner number (i / 6), so consecutive banners differ
                    // and the pattern repeats every four banners.
                    SB(px + 0.6f, 13.6f, pz, NormDmg, 0.8f, 0.1f, flagCol[(i / 6) % flagCol.Length]); // tecido liso
                }
            }
            // portal do colosseu
            float pc = rpCol * Mathf.Deg2Rad;
            // The gate stands 1.6 beyond the pillar ring on the rpCol bearing. At 270° that is
            // directly -z of the centre, so the posts spread along x.
            Vector2 gate = new Vector2(cc.x + Mathf.Cos(pc) * (pr + 1.6f), cc.z + Mathf.Sin(pc) * (pr + 1.6f));
            for (int side = -1; side <= 1; side += 2)
            {
                SB(gate.x + side * RippleSpeed, 0f, gate.y, 1.6f, 11f, 1.6f, C("f8f4ec"), true);
                SB(gate.x + side * RippleSpeed, 11f, gate.y, 2.0f, 0.5f, 2.0f, C("d9b75a"));
                SB(gate.x + side * RippleSpeed, 11.5f, gate.y, RollTime, RollTime, RollTime, C(""), false, true);
            }
            SB(gate.x, 9f, gate.y, 8.8f, 1.2f, 1.6f, C("f8f4ec")); // lintel de ponta a ponta
            SB(gate.x, GalDeckY, gate.y, 5.0f, 0.9f, 0.4f, C("d9b75a"), false, true);
            // camarote
            float boxZ = 28.5f;
            SB(cc.x, 3f, cc.z + boxZ, 8f, 0.4f, 2.4f, C("d9b75a"));
            SB(cc.x, GalHoldY, cc.z + boxZ + 0.8f, 7f, GainLife, NarrOut, C("c0453c"));
            // 8 pilones com luz
            for (int i = 0; i < 8; i++)
            {
                // The pylons stand at 22.5° plus multiples of 45° on the platform edge, so none
                // falls on the gate axis. Only the even ones get a light, at 170 + 3.6.
                float a = (i * 45f + 22.5f) * Mathf.Deg2Rad;
                float px = cc.x + Mathf.Cos(a) * 15.1f, pz = cc.z + Mathf.Sin(a) * 15.1f;
                SB(px, 1.56f, pz, 0.4f, 1.6f, 0.4f, C("d9b75a")); // pedestal
                SB(px, 3.16f, pz, 0.6f, 0.6f, 0.6f, C(""), false, true);
                if (i % 2 == 0) AddNightLight(new Vector3(px, 173.6f, pz), C("ffc070"), TunnelCeil, 1.4f);
            }
            BuildColosseumLife();
        }

        // caixa em coordenadas locais de um edifício virado para um dos quatro lados
        void TB(Vector2 o, int side, float lx, float y0, float lz, float sx, float sy, float sz, Color col, bool collide = true, bool glow = false, List<WorldGen.Box> list = null)
        {
            // Rotates local (lx, lz) into world offsets for the chosen facing. For example, side 0
            // with lx = 1 and lz = 2 gives an offset of (2, -1). Sides 0 and 1 also swap the x and
            // z sizes so the box turns with the frame.
            Vector2 off;
            bool swap = false;
            switch (side)
            {
                case 0: off = new Vector2(lz, -lx); swap = true; break;
                case 1: off = new Vector2(-lz, lx); swap = true; break;
                case 2: off = new Vector2(lx, lz); break;
                default: off = new Vector2(-lx, -lz); break;
            }
            float px = o.x + off.x, pz = o.y + off.y;
            float wx = swap ? sz : sx, wz = swap ? sx : sz;
            // When a list is given, the box is only collected for a later merged mesh and not
            // built on its own.
            if (list != null)
            {
                SBList(list, px, y0, pz, wx, sy, wz, col, glow, collide);
                return;
            }
            SB(px, y0, pz, wx, sy, wz, col, collide, glow);
        }

        /// <summary>
        /// Returns the same rotated point as TB, at the sky base height of 170, for placing lights,
        /// seats or markers on a building.
        /// </summary>
        Vector3 TP(Vector2 o, int side, float lx, float lz)
        {
            switch (side)
            {
                case 0: return new Vector3(o.x + lz, 170f, o.y - lx);
                case 1: return new Vector3(o.x - lz, 170f, o.y + lx);
                case 2: return new Vector3(o.x + lx, 170f, o.y + lz);
                default: return new Vector3(o.x - lx, 170f, o.y - lz);
            }
        }

        /// <summary>
        /// Adds the yaw of each facing to a local yaw: 0 for side 2, -90 for side 1 and 90 for side
        /// 0. Any other side uses TreeGuideArtS.
        /// </summary>
        float TYaw(int side, float localYaw)
        {
            float baseYaw;
            switch (side)
            {
                case 2: baseYaw = 0f; break;
                case 1: baseYaw = -90f; break;
                case 0: baseYaw = 90f; break;
                default: baseYaw = TreeGuideArtS; break;
            }
            return localYaw + baseYaw;
        }
    }
}
