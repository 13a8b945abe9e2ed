/*
 * Builds the open variant of the Corruption area and handles its online ranking.
 * GenerateOpenCorruption asks gen for a terrain region and copies its heights and zones into
 * per-cell grids, shifted onto the CorruptY layer. It then lays a smoothed route from a start
 * point to an altar and places monster packs along the route, around the waypoint rooms and beside
 * the altar. Decorations, walls and lights follow, and terrain chunks are meshed partly at once
 * and partly by a coroutine. The ranking methods send WorldNet social sub-codes 64 (request the
 * top list) and 63 (submit a clear), parse the replies, and cache display strings on each row.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Unity.Netcode;
using UnityEngine.InputSystem;

namespace SelvaNex
{
    public partial class WorldMode
    {
        /// <summary>
        /// Returns false without building anything when gen is null or no region can be picked. The
        /// cell grids are assigned to the c* fields before any OpenTop or CorruptFloorAt query
        /// below. The pack and route draws use rng, and every decoration draw uses a second stream,
        /// rd; both are seeded from corruptSeed.
        /// </summary>
        bool GenerateOpenCorruption()
        {
            if (gen == null) return false;
            // XOR with a constant separates this stream from the decoration stream, which uses a
            // different constant on the same seed.
            var rng = new System.Random(corruptSeed ^ 0x51CE0);
            var order = new List<Zone>();
            // Fills rx and rz (the region's corner in source terrain), baseH (the reference
            // height) and the ordered zone list. The 640 matches the grid width W below.
            if (!gen.PickCorruptRegion(rng, 640, out int rx, out int rz, out float baseH, order)) return false;

            // O trecho de terreno escolhido é copiado para a camada da
            // Corrupção, deslocado para a altura CorruptY.
            float y0 = CorruptY;
            Vector3 shift = new Vector3(corruptOrigin.x - CpFieldR - rx, y0 - baseH, corruptOrigin.z - GalHoldZ1 - rz);
            corruptBiomes.Clear();
            // Keeps at most three zones, so biome indexes stored in bioC and in rooms are 0 to 2.
            // The first zone names the area.
            for (int i = 0; i < order.Count && i < 3; i++) corruptBiomes.Add(order[i]);
            corruptOpenName = Zones.Name(corruptBiomes[0]);

            // === Mapa: altura, bioma e piso de cada cela a partir do
            //     terreno copiado.
            int W = 640;
            // Each array holds W*W cells indexed by CI. markC is a bit set: 1 marks a non-floor
            // cell, 2 marks a scar trail and 4 marks a crystal cluster. darkC is left all zero
            // here.
            var floorC = new bool[W * W]; var bioC = new byte[W * W];
            var darkC = new byte[W * W];
            var kindC = new byte[W * W]; var hqC = new byte[W * W];
            var markC = new byte[W * W];
            // Cells skipped by the copy loop keep height y0 and stay non-floor, with mark 0.
            var gy = new float[W * W]; for (int i = 0; i < gy.Length; i++) gy[i] = y0;
            // wx1 is the x and wx0 is the z of the window's minimum corner; both equal that
            // corner's source coordinate plus shift.
            float wx0 = corruptOrigin.z - GalHoldZ1, wx1 = corruptOrigin.x - CpFieldR;
            for (int cz = 0; cz < W; cz++)
                for (int cx = 0; cx < W; cx++)
                {
                    Vector3 wp = CWorld(cx, cz);
                    // Cells within 1 unit of the window edge, or outside it, are skipped so that
                    // the 2x2 sampling below stays inside the copied window.
                    if (wp.x < wx1 + 1 || wp.x > wx1 + W - 1 || wp.z < wx0 + 1 || wp.z > wx0 + W - 1) continue;
                    int lx = Mathf.FloorToInt(wp.x - shift.x), lz = Mathf.FloorToInt(wp.z - shift.z);
                    int ci = CI(cx, cz);
                    // Samples a 2x2 block of source cells. For k = 1, 2, 3 the offsets are (+1,0),
                    // (0,+1) and (+1,+1). Height becomes the maximum of the four. A neighbour that
                    // is not floor clears the floor flag only when CopyWater reports water there.
                    bool fl = gen.CopyCell(lx, lz, out float gh, out Zone zn);
                    for (int k = 1; k < 4; k++)
                    {
                        bool f2 = gen.CopyCell(lx + (k & 1), lz + (k >> 1), out float h2, out Zone z2);
                        gh = Mathf.Max(gh, h2);
                        fl &= f2 || !gen.CopyWater(lx + (k & 1), lz + (k >> 1));
                    }
                    gy[ci] = gh + shift.y;
                    // Stores height above baseH in quarter units, clamped to 0..255. For example,
                    // gh = baseH + 2.3 gives 9.2, which rounds to 9.
                    hqC[ci] = (byte)Mathf.Clamp(Mathf.RoundToInt((gh - baseH) * 4f), 0, 255);
                    // Zones outside the three kept ones fall back to biome index 0.
                    int bi = corruptBiomes.IndexOf(zn); bioC[ci] = (byte)(bi >= 0 ? bi : 0);
                    if (fl) { floorC[ci] = true; kindC[ci] = 1; } else markC[ci] |= 1;
                }
            cFloor = floorC; cBio = bioC; cDark = darkC; cKind = kindC; cHq = hqC; cMark = markC; cGround = gy;

            // === Percurso: curva suave do início ao altar, passando por
            //     pontos sorteados.
            var start = new Vector3(corruptOrigin.x, 0, corruptOrigin.z + 22);
            // The altar lies 585 ahead of the origin in z and within ±EgAnimR of it in x. The
            // start lies 22 ahead.
            var altar = new Vector3(corruptOrigin.x + ((float)rng.NextDouble() * 2 - 1) * EgAnimR, 0,
                                    corruptOrigin.z + 585);
            var pts = new List<Vector3> { start };
            // Six intermediate waypoints sit at even z steps of i/7 and are randomised within
            // ±TravHubR in x. For i = 1, z is start.z + 563/7, about origin.z + 102.4.
            for (int i = 1; i < 7; i++)
            {
                float tt = i / 7f;
                pts.Add(new Vector3(corruptOrigin.x + ((float)rng.NextDouble() * 2 - 1) * TravHubR,
                    0, Mathf.Lerp(start.z, altar.z, tt)));
            }
            pts.Add(altar);
            var path = new List<Vector3>();
            for (int i = 0; i < pts.Count - 1; i++)
            {
                // These are Catmull-Rom control points. At either end the missing neighbour reuses
                // the end point.
                Vector3 p0 = pts[Mathf.Max(0, i - 1)], p1 = pts[i], p2 = pts[i + 1], p3 = pts[Mathf.Min(pts.Count - 1, i + 2)];
                // Samples about every 1.5 units of flat distance, so an 80-unit segment gives
                // ceil(53.3) = 54 samples. Because k stops before n, each segment's end point is
                // emitted as the next segment's first sample, and the altar is appended after the
                // loop. A zero-length segment adds no samples.
                float segLen = Combat.Flat(p2 - p1).magnitude; int n = Mathf.CeilToInt(segLen / 1.5f);
                for (int k = 0; k < n; k++) path.Add(CatRom(p0, p1, p2, p3, k / (float)n));
            }
            path.Add(altar);
            corruptRooms.Clear();
            // Adds one room per waypoint, including the start and the altar. A room's biome comes
            // from the zone under its centre in source coordinates.
            for (int i = 0; i < pts.Count; i++)
            {
                Vector3 c = pts[i]; c.y = OpenTop(c);
                Zone zz = gen.ZoneAt(c.x - shift.x, c.z - shift.z);
                int bi = corruptBiomes.IndexOf(zz);
                corruptRooms.Add(new CRoom { c = c, r = CathGarden, main = true, order = i,
                    start = i == 0, last = i == pts.Count - 1, bio = bi >= 0 ? bi : 0 });
            }

            corruptPacks.Clear();
            var packAt = new List<Vector3>();
            // dAcc is the flat distance walked along the path. The first pack is tried at 30. side
            // alternates the pack between the left and right of the path.
            float dAcc = 0, nextPack = 30, side = 1;
            for (int i = 1; i < path.Count; i++)
            {
                dAcc += Combat.Flat(path[i] - path[i - 1]).magnitude;
                // The last 12 path samples never receive a path pack.
                if (dAcc < nextPack || i > path.Count - 12) continue;
                Vector3 dd = Combat.Flat(path[i] - path[i - 1]).normalized;
                // (-dd.z, 0, dd.x) is the horizontal perpendicular to the path direction. The
                // offset ranges from 4 to 4 + FarCell units on the current side.
                Vector3 pp = path[i] + new Vector3(-dd.z, 0, dd.x) * ((float)side * (4 + (float)rng.NextDouble() * FarCell));
                side = -side;
                // OpenTryPlace can move pp through ref. On success the next attempt waits 21 to 26
                // more units of path; on failure it retries 4 units later. The side flips either
                // way.
                if (OpenTryPlace(ref pp))
                {
                    packAt.Add(pp);
                    corruptPacks.Add(NewCorruptPack(new Vector3(pp.x, OpenTop(pp), pp.z), OpenZoneAt(pp), rng, 0));
                    nextPack = dAcc + 21 + (float)rng.NextDouble() * 5;
                }
                else nextPack = dAcc + 4;
            }
            foreach (CRoom rm in corruptRooms)
            {
                if (rm.start) continue;
                // Each room other than the start gets up to two packs, within AscMax attempts.
                // Candidates lie on a ring 26 to 76 units from the room centre and are rejected
                // within 22 units of the sampled path.
                for (int k = 0, placed = 0; placed < 2 && k < AscMax; k++)
                {
                    float sa = (float)rng.NextDouble() * Mathf.PI * 2;
                    float sr = 26 + (float)rng.NextDouble() * 50;
                    Vector3 pp = rm.c + new Vector3(Mathf.Cos(sa), 0, Mathf.Sin(sa)) * sr;
                    if (OpenPathDist(path, pp) < 22) continue;
                    if (!OpenTryPlace(ref pp)) continue;
                    packAt.Add(pp);
                    corruptPacks.Add(NewCorruptPack(new Vector3(pp.x, OpenTop(pp), pp.z), OpenZoneAt(pp), rng, 0)); placed++;
                }
            }
            // The altar pack sits 16 units before the altar in z. A bonus of 2 adds two extra
            // normals to it.
            Vector3 pc = altar + new Vector3(0, 0, -16);
            if (OpenTryPlace(ref pc))
            {
                packAt.Add(pc);
                corruptPacks.Add(NewCorruptPack(new Vector3(pc.x, OpenTop(pc), pc.z), OpenZoneAt(pc), rng, 2));
            }

            // O terreno copiado ganha seu visual em chunks: os mais próximos
            // do início saem já, o resto aparece aos poucos.
            var terr = new GameObject("TrechoCorrompido").transform;
            terr.SetParent(dungeonRoot, false);
            // Moving the terrain root to shift lets chunks built in source coordinates appear on
            // the corruption layer.
            terr.position = shift;
            var modeCenter = new Vector2(start.x - shift.x, start.z - shift.z);
            // modeCenter is the start point expressed in source coordinates, and each chunk's dist
            // is measured from it.
            var chunks = gen.ComputeRegion(rx, rz, W, modeCenter);
            Func<Vector3, Color32, Color32> tint = OpenTint;
            // Counts the chunks whose dist is below 12100. That many chunks are taken from the
            // front of the list and built now; the coroutine continues from that index.
            int first = 0;
            for (int i = 0; i < chunks.Count; i++)
                if (chunks[i].dist < 12100f) first++;
            for (int i = 0; i < first; i++) gen.BuildCopy(terr, chunks[i], tint);
            if (first < chunks.Count)
                StartCoroutine(BuildOpenChunksLater(terr, chunks, first, tint));

            var deco = new List<WorldGen.Box>(); var solid = new List<WorldGen.Box>();
            var lights = new List<Vector4>(); var lightCol = new List<Color>();

            // === Rastros no chão (enfeite): cicatrizes roxas e selos em
            //     posição aleatória, ao longo do percurso e pelo trecho.
            var rd = new System.Random(corruptSeed ^ 0x7E11);
            // Every decoration draw goes through rd, so the number of decorations does not shift
            // the values rng produces.
            float OpenR() => (float)rd.NextDouble();
            Color crackA = new Color(0.78f, 0.42f, 1f); Color sealA = new Color(1f, 0.55f, 0.95f);
            Color crysA = new Color(GlBallR, 0.12f, 0.62f); Color vein = new Color(0.62f, NarrOut, 0.95f);
            // Every third scar (i = 0, 3, 6…) starts within ±12 of a random path sample. The
            // others start anywhere in the window. The square root biases their z toward the far
            // edge: a draw of 0.25 becomes 0.5, which is 312 units in.
            for (int i = 0; i < EgMaxFruits; i++)
            {
                Vector3 w;
                if (i % 3 == 0)
                {
                    var bite = path[rd.Next(path.Count)];
                    w = bite + new Vector3(OpenR() * 24f - 12f, 0, OpenR() * 24f - 12f);
                }
                else w = new Vector3(wx1 + 8 + OpenR() * 624f, 0, wx0 + 8 + Mathf.Sqrt(OpenR()) * 624f);
                if (!CorruptFloorAt(w)) continue;
                float a = OpenR() * Mathf.PI * 2;
                // A trail takes 10 to 10 + PEmber - 1 steps of 0.55 units. Its heading wanders up
                // to ±0.45 rad per step, its half-width shrinks from 0.34 to 0.12, and it stops at
                // the first step off floor.
                int n = 10 + rd.Next(PEmber);
                Color scar = OpenR() < 0.5f ? crackA : sealA;
                for (int k = 0; k < n; k++)
                {
                    a += ((float)OpenR() - 0.5f) * 0.9f;
                    w += new Vector3(Mathf.Cos(a), 0, Mathf.Sin(a)) * 0.55f;
                    if (!CorruptFloorAt(w)) break;
                    float g = OpenTop(w);
                    float bd = Mathf.Lerp(0.34f, 0.12f, k / (float)n);
                    Jagged(deco, new Vector3(w.x - bd, g + 0.01f, w.z - bd), new Vector3(w.x + bd, g + 0.07f, w.z + bd), scar, true, false);
                    var wc = CCellOf(w);
                    if (CIn(wc.x, wc.y)) markC[CI(wc.x, wc.y)] |= 2;
                    // After step 3 there is an 8% chance per step of a side branch. The branch
                    // turns 0.6 to 1.2 rad either way and runs at most 6 steps of 0.5 units.
                    if (k > 3 && OpenR() < 0.08f)
                    {
                        float a2 = a + (OpenR() < 0.5f ? 1 : -1) * (0.6f + OpenR() * 0.6f);
                        var w2 = w;
                        for (int m = 0; m < 6; m++)
                        {
                            w2 += new Vector3(Mathf.Cos(a2), 0, Mathf.Sin(a2)) * 0.5f;
                            if (!CorruptFloorAt(w2)) break;
                            float g2 = OpenTop(w2); float r2 = 0.12f;
                            Jagged(deco, new Vector3(w2.x - r2, g2 + 0.01f, w2.z - r2), new Vector3(w2.x + r2, g2 + 0.06f, w2.z + r2), scar, true, false);
                        }
                    }
                }
            }
            int gaps = 0;
            // Makes up to 900 attempts to place at most 170 crystal clusters. The acceptance
            // chance, AltarStepRise + 0.75·zz, grows toward the far z edge.
            for (int i = 0; i < 900 && gaps < 170; i++) // frestas chamuscadas
            {
                Vector3 w = new Vector3(wx1 + 6 + OpenR() * 628f, 0, wx0 + 6 + OpenR() * 628f);
                float zz = Mathf.Clamp01((w.z - wx0) / 640f);
                if (OpenR() > AltarStepRise + 0.75f * zz) continue;
                if (!CorruptFloorAt(w)) continue;
                if (OpenPathDist(path, w) < 3.5f) continue;
                // 64 is 8 squared, so clusters keep at least 8 units of flat distance from every
                // placed pack.
                bool clear = false; foreach (Vector3 o in packAt) if (Combat.Flat(o - w).sqrMagnitude < 64f) { clear = true; break; }
                if (clear) continue;
                {
                    float g = OpenTop(w); int n = 2 + rd.Next(4);
                    // Cristais irregulares em escala, afunilados em degraus.
                    float fan = RollTime + OpenR() * NormDmg + zz * 0.8f; Color gold = sealA, hotC = vein;
                    for (int k = 0; k < n; k++)
                    {
                        Vector3 off = new Vector3(OpenR() * 2.4f - 1.2f, 0, OpenR() * 2.4f - 1.2f) * fan;
                        float hh = (1.4f + OpenR() * GalHoldY) * fan, sz = (0.22f + OpenR() * AltarStepRise) * fan;
                        Vector3 cc = w + off; float g2 = OpenTop(cc) - NarrOut;
                        // Each crystal is three stacked boxes: a body up to hh·NarrIn, a band up
                        // to 0.8·hh, and a tip up to hh. The base is sunk NarrOut below the
                        // ground.
                        Jagged(deco, new Vector3(cc.x - sz, g2, cc.z - sz), new Vector3(cc.x + sz, g2 + hh * NarrIn, cc.z + sz), crysA, false, false); // corpo
                        Jagged(deco, new Vector3(cc.x - sz * 0.75f, g2 + hh * NarrIn, cc.z - sz * 0.75f), new Vector3(cc.x + sz * 0.75f, g2 + hh * 0.8f, cc.z + sz * 0.75f), hotC, false, false); // brasa
                        Jagged(deco, new Vector3(cc.x - sz * NarrIn, g2 + hh * 0.8f, cc.z - sz * NarrIn), new Vector3(cc.x + sz * NarrIn, g2 + hh, cc.z + sz * NarrIn), gold, true, false); // enfeite vivo
                    }
                    var wc = CCellOf(w); if (CIn(wc.x, wc.y)) markC[CI(wc.x, wc.y)] |= 4;
                    // Clusters 0, 5, 10 and so on each get a light of range 13, placed 2.4 above
                    // the ground.
                    if (gaps % 5 == 0) { lights.Add(new Vector4(w.x, g + 2.4f, w.z, 13)); lightCol.Add(hotC); }
                    gaps++;
                }
            }
            // Walls close the four window edges in 8-unit pieces; with W = 640 that is 80 pieces
            // per edge.
            for (float s = 0; s < W; s += 8)
            {
                corruptWall(new Vector3(wx1 + s, 0, wx0), new Vector3(wx1 + s + 8, 0, wx0));
                corruptWall(new Vector3(wx1 + s, 0, wx0 + W), new Vector3(wx1 + s + 8, 0, wx0 + W));
                corruptWall(new Vector3(wx1, 0, wx0 + s), new Vector3(wx1, 0, wx0 + s + 8));
                corruptWall(new Vector3(wx1 + W, 0, wx0 + s), new Vector3(wx1 + W, 0, wx0 + s + 8));
            }

            // === Horizonte: cristais flutuando ao longe
            for (int i = 0; i < CorruptActiveCap; i++)
            {
                // Horizon crystals sit on a ring 340 to 430 units from a centre at wx0 + CpFieldR,
                // between 8 and 58 units above y0. About half also get a hanging vein piece.
                float fy = OpenR() * Mathf.PI * 2;
                Vector3 center = new Vector3(corruptOrigin.x, 0, wx0 + CpFieldR);
                float far = 340 + OpenR() * 90;
                Vector3 cp = center + new Vector3(Mathf.Cos(fy), 0, Mathf.Sin(fy)) * far;
                float cty = y0 + 8 + OpenR() * 50; float sz = 2 + OpenR() * 7;
                Jagged(deco, new Vector3(cp.x - sz, cty, cp.z - sz * 0.8f), new Vector3(cp.x + sz, cty + sz * RollTime, cp.z + sz * 0.8f), Color.Lerp(crysA, Color.black, 0.55f), false, false);
                if (OpenR() < 0.5f) Jagged(deco, new Vector3(cp.x - sz * 0.4f, cty - sz * 0.6f, cp.z - sz * NarrOut), new Vector3(cp.x + sz * 0.4f, cty, cp.z + sz * NarrOut), vein, true, false);
            }

            // === Altar central ===
            float hy = OpenTop(altar); var boss = new Vector3(altar.x, hy, altar.z);
            // This altar pillar is the only box in the solid list. That list is built as
            // AbertaSolido with the true flag; everything else goes into deco.
            Jagged(solid, boss + new Vector3(-2.2f, -0.5f, -2.2f), boss + new Vector3(RuneTrigger, 7, RuneTrigger), crysA, false, true);
            Jagged(deco, boss + new Vector3(-1.6f, 7, -1.6f), boss + new Vector3(1.6f, 12, 1.6f), vein, false, false);
            Jagged(deco, boss + new Vector3(-0.9f, 12, -0.9f), boss + new Vector3(0.9f, FarCell, 0.9f), sealA, true, false);
            Jagged(deco, boss + new Vector3(GalHAz0, 3, GalHAz0), boss + new Vector3(2.5f, 4.2f, 2.5f), crackA, true, false);
            // Eight posts are spaced evenly at radius RWallH around the altar. Their heights
            // alternate between 3 and 5.5, and each is capped with a glowing box.
            for (int i = 0; i < 8; i++)
            {
                float fy = i / 8f * Mathf.PI * 2;
                Vector3 pp = boss + new Vector3(Mathf.Cos(fy), 0, Mathf.Sin(fy)) * RWallH; pp.y = OpenTop(pp);
                float plh = 3 + (i % 2) * 2.5f;
                Jagged(deco, pp + new Vector3(-0.6f, HomeSeaLevel, -0.6f), pp + new Vector3(0.6f, plh, 0.6f), vein, false, false);
                Jagged(deco, pp + new Vector3(-0.35f, plh, -0.35f), pp + new Vector3(0.35f, plh + 1.4f, 0.35f), sealA, true, false);
            }
            // The altar has two lights: one of range 30, nine units up, and one of range
            // AltarTopR, two units up.
            lights.Add(new Vector4(boss.x, boss.y + 9, boss.z, 30)); lightCol.Add(sealA);
            lights.Add(new Vector4(boss.x, boss.y + 2, boss.z, AltarTopR)); lightCol.Add(crackA);

            corruptHeart = boss; corruptHasHeart = true;

            WorldGen.BuildBoxMeshChunked(dungeonRoot, "AbertaSolido", solid, gen.LitMat, gen.GlowMat, true, CorruptDonutOuter, false);
            WorldGen.BuildBoxMeshChunked(dungeonRoot, "AbertaEnfeite", deco, gen.LitMat, gen.GlowMat, false, CorruptDonutOuter, false);
            var lr = new GameObject("CorruptLights").transform; lr.SetParent(dungeonRoot, false);
            // These are parallel arrays in which index i describes lights[i]; CorruptCaveMood
            // receives them all.
            var lights_ = new Light[lights.Count]; var lpos = new Vector3[lights.Count]; var baseI = new float[lights.Count];
            var range = new float[lights.Count]; var phase = new float[lights.Count]; var kind = new byte[lights.Count];
            for (int i = 0; i < lights.Count; i++)
            {
                Vector4 L = lights[i];
                var go = new GameObject("Luz"); go.transform.SetParent(lr, false);
                go.transform.position = new Vector3(L.x, L.y, L.z);
                var lt = go.AddComponent<Light>();
                // Lights start disabled with intensity 0, and shadows are off.
                lt.type = LightType.Point; lt.color = lightCol[i]; lt.range = L.w; lt.intensity = 0f;
                lt.shadows = LightShadows.None; lt.enabled = false;
                lights_[i] = lt; lpos[i] = go.transform.position;
                // Lights with range above GalHoldZ1 get base intensity 3 and kind 0; the rest get
                // 2 and kind 1.
                baseI[i] = L.w > GalHoldZ1 ? 3f : 2f; range[i] = L.w;
                kind[i] = (byte)(L.w > GalHoldZ1 ? 0 : 1);
                // The phase is derived from position and wrapped to 0..2π, so a light at the same
                // spot always gets the same phase.
                phase[i] = Mathf.Repeat(L.x * 0.37f + L.z * 0.11f, 6.2832f);
            }
            var mood = lr.gameObject.AddComponent<CorruptCaveMood>();
            mood.wm = this; mood.lights = lights_; mood.lpos = lpos; mood.baseI = baseI; mood.range = range; mood.phase = phase; mood.kind = kind;
            mood.open = true;
            // The run start is lifted 0.2 above the ground at the start point and is shared as
            // dungeonStart.
            corruptRunStart = new Vector3(start.x, OpenTop(start), start.z) + Vector3.up * 0.2f;
            dungeonStart = corruptRunStart;

            // === Portal de saída: volta ao mundo — a Corrupção não tem recompensa.
            Vector3 gp = start + new Vector3(0, 0, -9);
            // The exit portal stands 9 units behind the start in z, on the ground there.
            // ExitCorruption is the action and CanExitCorruption the condition.
            MakeDungeonPortal(new Vector3(gp.x, OpenTop(gp), gp.z), CorruptPurple,
                "Sair da Corrupção (sem recompensa)", ExitCorruption, CanExitCorruption);
            return true;
        }

        /// <summary>Monta os chunks restantes do trecho aos poucos, gastando
        /// no máximo cerca de 5 ms por frame.</summary>
        IEnumerator BuildOpenChunksLater(Transform rootT, List<WorldGen.ChunkCopy> chunks, int from, Func<Vector3, Color32, Color32> tint)
        {
            // Each pass first yields a frame, then builds at least one chunk and keeps building
            // until 5 ms have passed. It stops early if the root has been destroyed (Unity's ==
            // null) or gen is gone.
            var sw = new System.Diagnostics.Stopwatch();
            int i = from;
            while (i < chunks.Count)
            {
                yield return null;
                if (rootT == null || gen == null) yield break;
                sw.Restart();
                do gen.BuildCopy(rootT, chunks[i++], tint);
                while (i < chunks.Count && sw.ElapsedMilliseconds < 5);
            }
        }

    static Vector3 CatRom(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
    {
        // Uniform Catmull-Rom interpolation: t = 0 gives p1 and t = 1 gives p2, and the curve
        // passes through every control point.
        float t2 = t * t, t3 = t2 * t;
        return 0.5f * (2f * p1 + (-p0 + p2) * t + (2f * p0 - 5f * p1 + 4f * p2 - p3) * t2 + (-p0 + 3f * p1 - 3f * p2 + p3) * t3);
    }

    static float OpenPathDist(List<Vector3> path, Vector3 p)
    {
        float best = float.MaxValue;
        // Only every other sample is checked, so the result is the distance to the nearest
        // even-indexed sample. An empty path returns sqrt(float.MaxValue).
        for (int i = 0; i < path.Count; i += 2)
        {
            float dx = path[i].x - p.x, dz = path[i].z - p.z;
            float d = dx * dx + dz * dz;
            if (d < best) best = d;
        }
        return Mathf.Sqrt(best);
    }

    /// <summary>Pacote da Corrupção: 2 a 3 monstros do bioma, às vezes um
    /// de outro bioma da Corrupção, e um elite.</summary>
    CPack NewCorruptPack(Vector3 p, Zone zone, System.Random r, int bonus)
    {
        // Wants 2 monster types, or 3 with a 45% chance. Twelve draws at most, with duplicates
        // dropped, so a zone with few definitions can yield fewer.
        var own = CorruptDefsFor(zone); var defs = new List<int>();
        int want = 2 + (r.NextDouble() < 0.45 ? 1 : 0);
        for (int t = 0; t < 12 && defs.Count < want && own.Count > 0; t++)
        {
            int id = own[r.Next(own.Count)].id; if (!defs.Contains(id)) defs.Add(id);
        }
        // With a 28% chance, one type is added from another kept biome. Drawing the pack's own
        // zone adds nothing.
        if (corruptBiomes.Count > 1 && r.NextDouble() < 0.28)
        {
            Zone other = corruptBiomes[r.Next(corruptBiomes.Count)];
            if (other != zone)
            {
                var od = CorruptDefsFor(other);
                if (od.Count > 0) { int oid = od[r.Next(od.Count)].id; if (!defs.Contains(oid)) defs.Add(oid); }
            }
        }
        // Fallbacks guarantee at least one type: the zone's first definition, otherwise the first
        // Meadow definition.
        if (defs.Count == 0 && own.Count > 0) defs.Add(own[0].id);
        if (defs.Count == 0) defs.Add(MonsterDefs.ForZone(Zone.Meadow)[0].id);
        int elite = defs[r.Next(defs.Count)];
        // With a 15% chance the elite is replaced by the strongest definition of the pack's own
        // zone.
        if (r.NextDouble() < 0.15 && own.Count > 0) elite = Strongest(own).id;
        var pk = new CPack { c = p, zone = zone, seed = r.Next(), defs = defs.ToArray(),
            normals = 7 + r.Next(4) + bonus, eliteDef = MonsterDefs.DungeonElite(elite) };
        pk.normalsLeft = pk.normals; pk.eliteLeft = true;
        return pk;
    }

    // ========= Ranking da Corrupção (global por nível da Ruptura) =========
    void RequestCorruptTop()
    {
        // Does nothing offline. The request time is recorded before sub-code 64 is sent with no
        // payload.
        if (!WorldNet.Online || WorldNet.I == null) return;
        corruptTopReqAt = Time.unscaledTime;
        WorldNet.I.SendSocial(64, null);
    }

    void SubmitCorruptRank(int tier, float clearTime, bool test = false)
    {
        WorldNet net = WorldNet.I;
        if (!WorldNet.Online || net == null) return;
        // The tier is clamped to 1..50 and the time is sent in non-negative whole milliseconds;
        // 2.3456 s becomes 2346. A weapon outside 0..CVoid is sent as 255.
        int t = Mathf.Clamp(tier, 1, 50);
        int ms = Mathf.Max(0, Mathf.RoundToInt(clearTime * 1000f));
        int cls = Save.weapon >= 0 && Save.weapon <= CVoid ? Save.weapon : 255;
        var party = new List<string>();
        // Collects up to four distinct remote member names, skipping the local player, unknown
        // ids, and empty or "?" names.
        foreach (uint cid in corruptMembers)
        {
            if (cid == net.MyId || !net.remotes.TryGetValue(cid, out var rem) || rem == null) continue;
            if (string.IsNullOrEmpty(rem.name) || rem.name == "?") continue;
            if (!party.Contains(rem.name)) party.Add(rem.name);
            if (party.Count >= 4) break;
        }
        // The payload order is tier byte, ms int32, class byte, name count byte, the names, then
        // the test flag.
        net.SendSocial(63, w => {
            w.Write((byte)t); w.Write(ms); w.Write((byte)cls);
            w.Write((byte)party.Count);
            foreach (string nm in party) w.Write(nm);
            w.Write(test);
        });
    }

    static CRankRow ReadCorruptRow(BinaryReader r)
    {
        // Object initializers evaluate in written order, which fixes the read order: name, tag,
        // tier, ms, when, class byte, party count, then names. Class 255 becomes -1.
        var x = new CRankRow { name = r.ReadString(), tag = r.ReadString(),
            tier = r.ReadByte(), ms = r.ReadInt32(), when = r.ReadInt64() };
        int cl = r.ReadByte(); x.cls = cl == 255 ? -1 : cl;
        int n = r.ReadByte();
        for (int i = 0; i < n; i++) x.party.Add(r.ReadString());
        return x;
    }

    void OnCorruptRankSocial(byte sub, BinaryReader r)
    {
        if (sub == 64)
        {
            // Reply layout: season, total, row count byte, the rows, then the player's position.
            // The player's own row follows only when that position is beyond the listed rows.
            corruptTop.Clear(); corruptTopMine = null;
            corruptTopSeason = r.ReadInt32(); corruptTopTotal = r.ReadInt32(); int cnt = r.ReadByte();
            for (int i = 0; i < cnt; i++) corruptTop.Add(ReadCorruptRow(r));
            corruptTopPos = r.ReadInt32();
            if (corruptTopPos > cnt) corruptTopMine = ReadCorruptRow(r);
            corruptTopGot = true;
            return;
        }
        // Other replies carry a status byte, a position and a limit byte. Status 0 is a new
        // record, with a toast only when the position is known; 1 means the earlier record stands;
        // 2 means rejected; 3 means the tier is above the limit; 4 asks the player to wait. Other
        // values show nothing.
        byte stc = r.ReadByte(); int pos = r.ReadInt32(); int lim = r.ReadByte();
        string posTxt = pos > 0 ? "  •  #" + pos : "";
        switch (stc)
        {
            case 0:
                AddChat("Corrupção", "Ranking: novo recorde registrado" + posTxt, CorruptPurple);
                if (pos > 0) Toast("Ranking da Corrupção", "novo recorde  •  #" + pos, CorruptPurple);
                break;
            case 1: AddChat("Corrupção", "Ranking: seu recorde anterior continua melhor" + posTxt, CorruptPurple); break;
            case 2: AddChat("Corrupção", "Ranking: resultado recusado (tempo ou nível fora do limite).", new Color(1f, 0.6f, 0.55f)); break;
            case 3: AddChat("Corrupção", "Ranking: Ruptura acima da liberada  •  o servidor aceita até a Ruptura " + lim, new Color(1f, 0.6f, 0.55f)); break;
            case 4: AddChat("Corrupção", "Ranking: espere alguns segundos antes de enviar outro resultado.", new Color(1f, 0.6f, 0.55f)); break;
        }
    }

    static string CorruptRowSub(CRankRow x)
    {
        // Builds the subtitle once and caches it on the row. For example, a class name plus "  •
        // em grupo com A, B"; with no class the separator is left out.
        if (x.sub != null) return x.sub;
        string s = x.cls >= 0 ? Loc.T(WeaponRegistry.ClassName(x.cls)) : "";
        if (x.party.Count > 0)
            s += (s.Length > 0 ? "  •  " : "") + Loc.T("em grupo com") + " " + string.Join(", ", x.party);
        x.sub = s;
        return s;
    }

    static string CorruptRowDate(CRankRow x)
    {
        if (x.date != null) return x.date;
        // when is read as UTC DateTime ticks and shown in local time as dd/MM/yy. A zero, a
        // negative value or an out-of-range value gives "—", which is cached like any other
        // result.
        if (x.when <= 0) x.date = "—"; else try { x.date = new DateTime(x.when, DateTimeKind.Utc).ToLocalTime().ToString("dd/MM/yy"); } catch { x.date = "—"; }
        return x.date;
    }
}
}
