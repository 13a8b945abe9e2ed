/*
 * Builds the desert and waste biome props and helper shapes for SurvivorsMode out of boxes passed
 * to AddC, colliders passed to AddCol and circular entries appended to blockers, with each size
 * and offset drawn through R and mr. BuildDesert and BuildWaste loop over target counts from AK,
 * ask PickSpot or FlatSpot for a position and skip that attempt when none comes back, so every
 * count is an upper bound. Crystal spikes are not drawn at once: CrystalSpike queues them in
 * crystalParts, which BuildWaste clears first, and BuildCrystalMeshes must run afterwards to merge
 * them per 60-unit cell and then empty the list. EnsureCorruptMats loads the two shared materials
 * at most once per process.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using Unity.Netcode;
using Unity.Collections;
using Unity.Services.Core;
using Unity.Services.Authentication;
using Unity.Services.Multiplayer;
using Unity.Services.Leaderboards;
using Unity.Services.Leaderboards.Models;
using Newtonsoft.Json;

namespace SelvaNex
{
    public partial class SurvivorsMode : MonoBehaviour
    {
        void FallenLog(Vector3 b, Pal p)
        {
            // A coin flip lays the log along X or Z; ax is that axis and also picks which
            // components of each size vector get the length.
            bool along = mr.NextDouble() < 0.5;
            Vector3 ax = along ? Vector3.right : Vector3.forward;
            float len = R(6f, 10f), d = R(1f, 1.4f);
            // The length goes on the chosen axis and the thickness d on the other two, so a log
            // along X with len 8 and d 1.2 is 8 × 1.2 × 1.2.
            Vector3 size = along ? new Vector3(len, d, d) : new Vector3(d, d, len);
            // The centre is raised d*0.5-0.15, so the log's bottom sits 0.15 below b and reads as
            // partly sunk; AddCol below repeats this centre and size.
            AddC(b + Vector3.up * (d * 0.5f - 0.15f), size, Jit(p.trunk, 0.06f));
            // Only the positive end gets a cap: it sits 0.05 past half the length, is 0.1 thick on
            // the axis and uses a lighter trunk shade.
            AddC(b + ax * (len * 0.5f + 0.05f) + Vector3.up * (d * 0.5f - 0.15f),
                 along ? new Vector3(0.1f, d * 0.8f, d * 0.8f) : new Vector3(d * 0.8f, d * 0.8f, 0.1f), Shade(p.trunk, 1.25f));
            // Moss strip on top of the log, slid to a random point within 30% of the length either
            // side of the centre.
            AddC(b + Vector3.up * (d - 0.1f) + ax * R(-len * 0.3f, len * 0.3f),
                 along ? new Vector3(len * 0.4f, 0.12f, d * 0.7f) : new Vector3(d * 0.7f, 0.12f, len * 0.4f), Jit(p.leaf0, 0.08f));
            // toco escuro perto de uma ponta do tronco
            AddC(b + ax * (-len * 0.5f + UltPerHit) + Vector3.up * (d + 0.5f), new Vector3(0.3f, 1.2f, 0.3f), p.trunkD);
            AddCol(b + Vector3.up * (d * 0.5f - 0.15f), size);
            // Two blockers at a quarter of the length either side of the centre, each with d as
            // third component, stand in for the long shape; for len 8 along X they sit at x±2.
            blockers.Add(new Vector4(b.x + ax.x * len * 0.25f, b.z + ax.z * len * 0.25f, d, 0));
            blockers.Add(new Vector4(b.x - ax.x * len * 0.25f, b.z - ax.z * len * 0.25f, d, 0));
        }

        void MushroomRing(Vector3 b, Pal p)
        {
            // Ring size is 9 plus mr.Next(5), and the radius comes from R.
            int n = 9 + mr.Next(5);
            float r = R(2f, BossIntroDur);
            for (int i = 0; i < n; i++)
            {
                // Angles are evenly spaced, i*2π/n, so the mushrooms form a closed circle with no
                // jitter.
                float a = i * Mathf.PI * 2f / n;
                float x = b.x + Mathf.Cos(a) * r, z = b.z + Mathf.Sin(a) * r;
                // Each mushroom samples the ground at its own x,z, so the ring follows slopes
                // instead of using b.y.
                float gy = GroundY(x, z), h = R(0.3f, 0.7f);
                // Stem centred at h/2 above the ground so it spans from the ground to height h.
                AddC(new Vector3(x, gy + h * 0.5f, z), new Vector3(0.12f, h, 0.12f), H("c8d8b8"));
                // The 0.16-thick cap is centred at h+0.07, so its bottom is at h-0.01 and overlaps
                // the stem; indices 0, 3, 6 … get the accent blended 30% toward white.
                AddC(new Vector3(x, gy + h + 0.07f, z), new Vector3(R(0.35f, 0.55f), 0.16f, R(0.35f, 0.55f)),
                    i % 3 == 0 ? Color.Lerp(p.accent, Color.white, 0.3f) : p.accent, glow: true);
            }
        }

        // ruinas enterradas: lajes no chao + arcos em volta
        void RuinPocket(Vector3 b, Color stone, Color moss)
        {
            // umas pedras coladas no chao pra lembrar que e uma ruina soterrada
            for (int i = 0; i < 14; i++)
            {
                // Slabs scatter over a 12 × 12 square around b, each re-sampling the ground
                // height.
                float rx = b.x + R(-6f, 6f), rz = b.z + R(-6f, 6f);
                // Each slab is 0.12 tall and centred 0.06 above ground, so it lies flat on the
                // surface.
                AddC(new Vector3(rx, GroundY(rx, rz) + 0.06f, rz), new Vector3(R(1f, 2f), 0.12f, R(1f, 2f)), Jit(stone * 0.9f, 0.06f));
            }
            // arcos em volta, so onde o chao e plano
            int arches = 3 + mr.Next(3);
            // Arches are spread evenly around b, 3 plus mr.Next(3) of them, with ±0.3 rad of angle
            // jitter and a 5–8 radius.
            for (int i = 0; i < arches; i++)
            {
                float ang = i * Mathf.PI * 2f / arches + R(-0.3f, 0.3f), rad = R(5f, 8f);
                float px = b.x + Mathf.Cos(ang) * rad, pz = b.z + Mathf.Sin(ang) * rad;
                // An arch is placed only when FlatSpot succeeds; its out height py becomes the
                // arch's y, and a failed check drops that arch.
                if (!FlatSpot(px, pz, 3.5f, 1f, out float py)) continue;
                RuinArch(new Vector3(px, py, pz), stone, moss);
            }
        }

        // ----------------------------- O DESERTO -------------------------------
        void BuildDesert(Pal p)
        {
            // Every index either places something or is skipped when PickSpot fails; there is no
            // retry.
            int cactos = AK(270);
            for (int i = 0; i < cactos; i++)
            {
                if (!PickSpot(0.9f, 0.5f, 1.5f, out Vector3 sp)) continue;
                // Per ten indices, the five even ones give cacti, the odd multiples of five (5,
                // 15, …) give bones, and the remaining four give rocks.
                if (i % 2 == 0) Cactus(sp, p);
                else if (i % 5 == 0) Bones(sp);
                else Rock(sp, R(0.8f, 1.8f), p.rock, p.rock * 1.1f);
            }
            // Obelisks: a shaft and a wider cap stone.
            int obeliscos = AK(30);
            for (int i = 0; i < obeliscos; i++)
            {
                if (!PickSpot(1.2f, 0.5f, 2f, out Vector3 sp)) continue;
                float h = R(3f, 9f);
                // The shaft is h+0.6 tall centred at h/2-0.3, so it spans from 0.6 below the spot
                // up to h.
                AddC(sp + Vector3.up * (h * 0.5f - 0.3f), new Vector3(1.4f, h + 0.6f, 1.4f), Jit(H("9c9480"), 0.06f));
                // The 0.4-thick cap is centred at h+0.2, resting exactly on the shaft top from h
                // to h+0.4.
                AddC(sp + Vector3.up * (h + 0.2f), new Vector3(1.9f, 0.4f, 1.9f), Jit(H("c8b890"), 0.06f));
                // The collider covers only 0 to h and leaves out the sunk part and the cap.
                AddCol(sp + Vector3.up * (h * 0.5f), new Vector3(1.4f, h, 1.4f));
                blockers.Add(new Vector4(sp.x, sp.z, 1f, 0));
            }
            // Desert arches share one pair of sand-stone colours.
            int ruinas = AK(10);
            for (int i = 0; i < ruinas; i++)
            {
                if (!PickSpot(4f, 0.5f, 4f, out Vector3 sp)) continue;
                // RuinArch gets the picked spot with no flatness check beyond what PickSpot
                // applies.
                RuinArch(sp, H("9c9480"), H("c8b890"));
            }
            // palmeiras em volta de cada poco
            foreach (Vector3 pool in pools)
            {
                // Each pool stores its centre in x and y and a radius in z; palms go 2.5–6 units
                // outside that radius.
                int n = 5 + mr.Next(4);
                for (int i = 0; i < n; i++)
                {
                    // ang is also passed to Palm, which uses it to lean the trunk.
                    float ang = R(0f, Mathf.PI * 2f), rad = pool.z + R(2.5f, 6f);
                    float px = pool.x + Mathf.Cos(ang) * rad, pz = pool.y + Mathf.Sin(ang) * rad;
                    // Palms on ground that fails FlatSpot are dropped, so a pool may get fewer
                    // than n.
                    if (!FlatSpot(px, pz, 0.6f, 0.5f, out float py)) continue;
                    Palm(new Vector3(px, py, pz), ang);
                }
            }
            // pilares de rocha afinando pra cima
            for (int i = 0; i < AK(18); i++)
            {
                // AK(18) in the loop condition is evaluated again on each pass.
                if (!PickSpot(2.2f, 1f, 4f, out Vector3 sp)) continue;
                // per is the pillar's base width before tapering.
                float len = R(6f, 12f), per = R(1.8f, ChestReach);
                int seg = 4;
                for (int s = 0; s < seg; s++)
                {
                    // Segment 0 starts at -0.5 instead of 0 so the pillar sinks into the ground;
                    // with len 8 the spans are -0.5–2, 2–4, 4–6 and 6–8.
                    float a = s == 0 ? -0.5f : len * s / seg, b = len * (s + 1) / seg;
                    // The width factor falls from 1.1 by 0.125 per segment (1.1, 0.975, 0.85,
                    // 0.725); it never reaches 0.6 because s/seg stops at 0.75.
                    float t = Mathf.Lerp(1.1f, 0.6f, (float)s / seg);
                    // Depth gets an extra 0.8–1.1 factor per segment and colours alternate between
                    // rock and a 12% lighter rock.
                    AddC(sp + Vector3.up * ((a + b) * 0.5f), new Vector3(per * t, b - a, per * t * R(0.8f, 1.1f)),
                        Jit(s % 2 == 0 ? p.rock : p.rock * 1.12f, 0.05f));
                }
                // A single box collider 0.9*per wide covers the whole height from 0 to len and
                // ignores the taper.
                AddCol(sp + Vector3.up * (len * 0.5f), new Vector3(per * 0.9f, len, per * 0.9f));
                blockers.Add(new Vector4(sp.x, sp.z, per * 0.7f, 0));
            }
        }

        void Palm(Vector3 b, float ang)
        {
            // h is trunk height and dd the lean per unit of height.
            float h = R(5f, 8f), dd = R(0.12f, 0.22f);
            // The lean points opposite to (cos ang, sin ang); with the pool's angle from
            // BuildDesert this tilts the palm back toward the pool centre.
            Vector3 lean = -new Vector3(Mathf.Cos(ang), 0, Mathf.Sin(ang)) * dd;
            int seg = 6;
            Vector3 top = b;
            for (int i = 0; i < seg; i++) // tronco que inclina e vai afinando
            {
                // a and d are the bottom and top heights of segment i, each h/6 long.
                float a = h * i / seg, d = h * (i + 1) / seg;
                // Each segment centre shifts by lean times its mid-height, so the trunk drifts in
                // a straight line; segment 0 is dropped 0.3.
                Vector3 m = b + lean * ((a + d) * 0.5f) + Vector3.up * ((a + d) * 0.5f - (i == 0 ? 0.3f : 0));
                // Segment 0 is 0.6 taller; with h 6 it spans -0.6 to 1.0, burying the trunk base.
                AddC(m, new Vector3(0.5f, d - a + (i == 0 ? 0.6f : AuraMovePerTier), 0.5f), Jit(i % 2 == 0 ? H("96734a") : H("82643f"), 0.05f));
            }
            // The crown sits at the trunk's leaned top, lean*h sideways and h up from the base.
            top = b + lean * h + Vector3.up * h;
            for (int i = 0; i < 5; i++) // fronde
            {
                // Five fronds at 72° steps with ±0.2 rad jitter.
                float a = i * Mathf.PI * 2f / 5f + R(-0.2f, 0.2f);
                Vector3 off = new Vector3(Mathf.Cos(a), 0, Mathf.Sin(a));
                // Box extents grow with |cos| and |sin| of the frond direction, so a frond
                // pointing along X is long in X; a diagonal one is a wider square.
                AddC(top + off * 1.3f + Vector3.up * 0.1f, new Vector3(Mathf.Abs(off.x) * 2.4f + 0.5f, 0.16f, Mathf.Abs(off.z) * 2.4f + 0.5f), Jit(H("356a2c"), 0.08f));
                // An outer, lower frond piece 2.5 out and 0.35 down gives the drooping tip.
                AddC(top + off * 2.5f - Vector3.up * 0.35f, new Vector3(Mathf.Abs(off.x) * 0.8f + 0.4f, 0.14f, Mathf.Abs(off.z) * 0.8f + 0.4f), Jit(H("357a30"), 0.08f));
            }
            AddC(top - Vector3.up * 0.3f, new Vector3(0.6f, 0.4f, 0.6f), H("3c582c")); // miolo
            // The collider is an upright box at the base and does not follow the lean.
            AddCol(b + Vector3.up * (h * 0.5f), new Vector3(0.5f, h, 0.5f));
            blockers.Add(new Vector4(b.x, b.z, 0.5f, 0));
        }

        void Cactus(Vector3 b, Pal p)
        {
            // Main stem spans from 0.6 below the spot up to h, from a centre at h/2-0.3 and height
            // h+0.6.
            float h = R(1.8f, 4f);
            AddC(b + Vector3.up * (h * 0.5f - 0.3f), new Vector3(0.6f, h + 0.6f, 0.6f), Jit(p.trunk, 0.08f));
            // dir picks the side (-X or +X) that the single arm grows on.
            float dir = mr.NextDouble() < 0.5 ? -1 : 1;
            // A short horizontal joint at half height bridges from the stem to the upright arm at
            // 0.85 out.
            AddC(b + new Vector3(dir * 0.6f, h * 0.5f, 0), new Vector3(0.6f, 0.4f, 0.4f), p.trunkD);
            AddC(b + new Vector3(dir * 0.85f, h * 0.65f, 0), new Vector3(0.4f, h * 0.4f, 0.4f), Jit(p.trunk, 0.08f));
            // Half the cacti get a small leaf-coloured top box just above the stem tip.
            if (mr.NextDouble() < 0.5) AddC(b + Vector3.up * (h + 0.12f), Vector3.one * 0.26f, p.leaf0);
            AddCol(b + Vector3.up * h * 0.5f, new Vector3(0.6f, h, 0.6f));
            blockers.Add(new Vector4(b.x, b.z, 0.6f, 0));
        }

        void Bones(Vector3 b)
        {
            // Bones are decoration only: no collider or blocker is added.
            Color c = H("eee6d0");
            // A 3-long spine along X, then four ribs at x -1, -0.35, 0.3 and 0.95, each 1.4 deep
            // in Z.
            AddC(b + new Vector3(0, 0.2f, 0), new Vector3(3f, 0.25f, 0.3f), c);
            for (int i = 0; i < 4; i++)
                AddC(b + new Vector3(-1f + i * 0.65f, 0.6f, 0), new Vector3(0.18f, 0.9f, 1.4f), c);
            // Skull box at the +X end of the spine.
            AddC(b + new Vector3(1.8f, 0.4f, 0), new Vector3(0.8f, 0.7f, 0.7f), c);
        }

        // ------------------------------ O ERMO -----------------------------
        void BuildWaste(Pal p)
        {
            // Two fixed dark colours reused below for rocks, blocks, arches and shards.
            Color deadSky = H("2e2838"), hill = H("15101c");
            // arvores mortas e rochas
            int trees = AK(160);
            for (int i = 0; i < trees; i++)
            {
                // Even indices give dead trees; odd ones give rocks of radius r with a glowing
                // strip.
                if (!PickSpot(1.2f, 0.6f, 2f, out Vector3 sp)) continue;
                if (i % 2 == 0) DeadTree(sp, p);
                else
                {
                    float r = R(1f, 2.6f);
                    Rock(sp, r, hill, H("3a3242"));
                    // The strip is placed from r alone: 1.08r up and 0.15r along X, with 0.55r
                    // length.
                    AddC(sp + new Vector3(r * 0.15f, r * 1.08f, 0), new Vector3(r * 0.55f, 0.05f, 0.08f), p.accent, glow: true); // fenda da cor da magia
                }
            }
            // CRATERAS
            foreach (Vector3 cr in craters)
            {
                // Each crater entry holds x and z in its x and y and passes z on as Crater's third
                // argument; the centre's y is fixed at 0.
                Crater(new Vector3(cr.x, 0, cr.y), cr.z, p);
            }
            // cacos escuros com fenda brilhando espalhados
            int glass = AK(200);
            for (int i = 0; i < glass; i++)
            {
                // Shards scatter over the square ±PlayLim with no PickSpot call; the tile flags
                // decide instead.
                float gx = R(-PlayLim, PlayLim), gz = R(-PlayLim, PlayLim);
                int gi = TIdx(gx, gz);
                // A tile is kept only when bit 64 is set in its flags and none of the bits in mask
                // 37 are.
                if ((tF[gi] & 64) == 0 || (tF[gi] & 37) != 0) continue;
                // The base height is half the tile's tH value, and s sets both the rock and the
                // strip size.
                float gy = tH[gi] * 0.5f, s = R(0.4f, 0.9f);
                AddC(new Vector3(gx, gy + s * 0.4f, gz), new Vector3(s * 1.3f, s * 0.8f, s), Jit(hill, 0.1f));
                // The glowing strip sits at 0.82s, just above the rock's top at 0.8s.
                AddC(new Vector3(gx, gy + s * 0.82f, gz), new Vector3(s * 0.7f, 0.06f, s * 0.5f), p.accent, glow: true);
            }
            // RUINAS: fileiras de blocos de pedra
            int ru = AK(18);
            for (int i = 0; i < ru; i++)
            {
                if (!PickSpot(5f, 1f, 4f, out Vector3 sp)) continue;
                bool along = mr.NextDouble() < 0.5;
                // Each row holds 3 to 6 blocks, spaced 2 units along X or Z from the picked spot.
                int n = mr.Next(3, 7);
                for (int k = 0; k < n; k++)
                {
                    float size = R(1f, 5f);
                    float px = sp.x + (along ? k * 2 : 0), pz = sp.z + (along ? 0 : k * 2);
                    // Later blocks re-sample the ground, so only the first one uses the spot's
                    // checked height.
                    float py = GroundY(px, pz);
                    Vector3 at = new Vector3(px, py + size * 0.5f - 0.3f, pz);
                    // Each block is 2 wide and spans from 0.6 below ground (with the centre at
                    // size/2-0.3) up to size.
                    AddC(at, new Vector3(2f, size + 0.6f, 2f), Jit(deadSky, 0.08f));
                    // 40% of blocks get a strip offset 1.01 to the side, just past the block's
                    // half-width of 1, so it shows on the face; its height varies within a quarter
                    // of size.
                    if (mr.NextDouble() < 0.4) AddC(at + new Vector3(along ? 0 : 1.01f, R(-size, size) * 0.25f, along ? 1.01f : 0),
                        along ? new Vector3(1.4f, 0.08f, AuraDmgPerTier) : new Vector3(AuraDmgPerTier, 0.08f, 1.4f), p.accent, glow: true);
                    AddCol(at, new Vector3(2f, size + 0.6f, 2f));
                    // One blocker per block with third component 1.4.
                    blockers.Add(new Vector4(at.x, at.z, 1.4f, 0));
                }
            }
            // arcos em ruina
            for (int i = 0; i < AK(12); i++)
            {
                if (!PickSpot(4f, 0.5f, 4f, out Vector3 sp)) continue;
                // Waste arches take the dark block colour and p.leaf1 where the desert passes sand
                // tones.
                RuinArch(sp, deadSky, p.leaf1);
            }
            // TORRES QUEBRADAS
            int towers = AK(10);
            for (int i = 0; i < towers; i++)
            {
                if (!PickSpot(2.6f, 0.5f, 5f, out Vector3 sp)) continue;
                BrokenTower(sp, p);
            }
            // MONOLITOS de pedra escura com veios brilhando
            int mages = AK(12);
            for (int i = 0; i < mages; i++)
            {
                if (!PickSpot(1.2f, 0.5f, 2f, out Vector3 sp)) continue;
                // he is the shaft height, 7 to 14.
                float he = R(7f, 14f);
                AddC(sp + Vector3.up * (he * 0.5f - 0.3f), new Vector3(1.6f, he + 0.6f, 1.6f), H("1c1824"));
                // Veins sit at 0.81 from the centre, just outside the 1.6-wide shaft's half-width
                // of 0.8, one on the +X face and one on the -Z face.
                AddC(sp + new Vector3(0.81f, he * 0.5f, 0), new Vector3(0.06f, he * 0.8f, 0.3f), p.accent, glow: true);
                AddC(sp + new Vector3(0, he * 0.6f, -0.81f), new Vector3(0.3f, he * 0.5f, 0.06f), p.accent, glow: true);
                AddCol(sp + Vector3.up * (he * 0.5f), new Vector3(1.6f, he, 1.6f));
                blockers.Add(new Vector4(sp.x, sp.z, 1.2f, 0));
            }
            // ESTATUAS de rei (2 poses), raras
            for (int i = 0, placed = 0; i < AK(60) && placed < AK(10); i++)
            {
                if (!PickSpot(2.4f, 0.5f, 4f, out Vector3 sp)) continue;
                KingStatue(sp, p);
                placed++;
            }
            // AGLOMERADOS DE CRISTAL crescendo do chao (cor da magia), bem juntos formando massa
            crystalParts.Clear();
            crystalSpots.Clear();
            int clusters = AK(130);
            for (int i = 0; i < clusters; i++)
            {
                if (!PickSpot(1.4f, 0.6f, 2f, out Vector3 sp)) continue;
                // scale 0.7–1.3 sizes every part of the cluster.
                CrystalCluster(sp, R(0.7f, 1.3f), p);
            }
            // PICOS isolados enormes (o "cristal da cor da magia")
            int spires = AK(60);
            // Spires are capped by attempts (spires) and by successes (AK(14)); sk counts only
            // spires actually placed.
            for (int i = 0, sk = 0; i < spires && sk < AK(14); i++)
            {
                if (!PickSpot(3f, 1f, 6f, out Vector3 sp)) continue;
                CrystalSpire(sp, p);
                sk++;
            }
            // pedacos solitarios flutuando
            int loose = AK(34);
            for (int i = 0; i < loose; i++)
            {
                float gx = R(-PlayLim, PlayLim), gz = R(-PlayLim, PlayLim);
                int gi = TIdx(gx, gz);
                // Floating shards skip tiles whose flags share any bit with mask 12.
                if ((tF[gi] & 12) != 0) continue;
                // The shards' base height is half of tH, as for the glass shards above.
                FloatingShards(new Vector3(gx, tH[gi] * 0.5f, gz), hill, p);
            }
        }

        // guarda um espinho de cristal pra juntar depois num mesh so
        void CrystalSpike(Vector3 basePos, float h, float w, Vector3 tilt)
        {
            // The spike is tilted from straight up toward up+tilt; the Euler yaw on the right is
            // applied first, so each spike also gets a random spin about its own axis before the
            // tilt.
            Quaternion rot = Quaternion.FromToRotation(Vector3.up, (Vector3.up + tilt).normalized)
                           * Quaternion.Euler(0f, R(0f, 360f), 0f);
            // The spike is only queued as a CombineInstance using the shared SpikeMesh and a (w,
            // h, w) scale; nothing is drawn until BuildCrystalMeshes.
            crystalParts.Add(new CombineInstance { mesh = CorruptVfx.SpikeMesh, transform = Matrix4x4.TRS(basePos, rot, new Vector3(w, h, w)) });
        }

        void CrystalCluster(Vector3 b, float scale, Pal p)
        {
            // Between 3 and 5 spikes: the first is the centre and the rest are spread around it.
            int n = 3 + mr.Next(3);
            for (int i = 0; i < n; i++)
            {
                // Spike 0 stays at the centre (dist 0); the others sit 0.5–1.3 times scale away.
                float ang = R(0, Mathf.PI * 2f), dist = i == 0 ? 0f : R(0.5f, 1.3f) * scale;
                float x = b.x + Mathf.Cos(ang) * dist, z = b.z + Mathf.Sin(ang) * dist;
                float h = (i == 0 ? 2.6f : R(1f, 2f)) * scale; // o central e maior pra dar massa
                // Bases start 0.1 below ground so they don't float; outer spikes lean outward
                // along their angle by 0.15–0.4, the centre only by 0.06.
                CrystalSpike(new Vector3(x, GroundY(x, z) - 0.1f, z), h, (i == 0 ? UltHitRefill : 1.5f) * scale,
                             new Vector3(Mathf.Cos(ang), 0, Mathf.Sin(ang)) * (i == 0 ? 0.06f : R(0.15f, 0.4f)));
            }
            AddC(b + Vector3.up * AuraDmgPerTier, new Vector3(1.6f * scale, 0.05f, 1.6f * scale), Shade(p.accent, 0.55f), glow: true); // fendas brilhando
            // The collider is 0.8*scale wide and spans from b up to 2*scale, centred at scale.
            AddCol(b + Vector3.up * scale, new Vector3(0.8f * scale, 2f * scale, 0.8f * scale));
            // Blocker third component is 0.9 times scale.
            blockers.Add(new Vector4(b.x, b.z, 0.9f * scale, 0));
        }

        // um picao de cristal de varios metros, com cristais menores em volta
        void CrystalSpire(Vector3 b, Pal p)
        {
            // h is spire height 6–13 and w its width 4–6, reused to size the ring of small spikes.
            float h = R(6f, 13f), w = R(4f, 6f);
            // The main spike sinks 0.4 and tilts at most 0.12 on X and Z.
            CrystalSpike(b + Vector3.down * 0.4f, h, w, new Vector3(R(-0.12f, 0.12f), 0, R(-0.12f, 0.12f)));
            for (int i = 0; i < 5; i++) // cristais menores em circulo
            {
                // Five small spikes at 0.4π (72°) steps with ±0.3 rad jitter, 1.4–2.4 from the
                // centre.
                float a = i * Mathf.PI * 0.4f + R(-0.3f, 0.3f), dist = R(1.4f, 2.4f);
                float x = b.x + Mathf.Cos(a) * dist, z = b.z + Mathf.Sin(a) * dist;
                // Small spikes are 25–45% of the spire's height and half its width, sunk 0.2 and
                // leaning outward.
                CrystalSpike(new Vector3(x, GroundY(x, z) - 0.2f, z), h * R(0.25f, 0.45f), w * 0.5f,
                             new Vector3(Mathf.Cos(a), 0, Mathf.Sin(a)) * R(0.25f, 0.5f));
            }
            AddC(b + Vector3.up * 0.1f, new Vector3(4.2f, 0.6f, 4.2f), Jit(H("15101c"), 0.06f));    // base escura
            AddC(b + Vector3.up * 0.42f, new Vector3(3.4f, 0.06f, 3.4f), p.accent, glow: true);                // fendas brilhando
            // The collider spans 0 to 0.8h and is 0.3w wide, narrower than the spike's scale.
            AddCol(b + Vector3.up * (h * 0.4f), new Vector3(w * 0.3f, h * 0.8f, w * 0.3f));
            blockers.Add(new Vector4(b.x, b.z, UltHitRefill, 0));
            // Only spires are recorded in crystalSpots; clusters are not.
            crystalSpots.Add(b);
        }

        // junta TODOS os cristais num unico mesh por celula (+material), senao viravam milhares de draw calls avulsos.
        void BuildCrystalMeshes(SurvivorsMapCull cull)
        {
            // Nothing to merge, so no holder object is created.
            if (crystalParts.Count == 0) return;
            var cells = new Dictionary<long, List<CombineInstance>>();
            foreach (var ci in crystalParts)
            {
                // Column 3 of the TRS matrix is the spike's base position.
                Vector3 p = ci.transform.GetColumn(3);
                // Cells are 60 × 60 in XZ; the X index fills the upper 32 bits and the uint cast
                // keeps the Z index in the lower 32 without sign extension. Example: x 130, z -10
                // gives indices 2 and -1, so the key is 2 in the high half and 0xFFFFFFFF in the
                // low half.
                long key = ((long)Mathf.FloorToInt(p.x / 60f) << 32) ^ (uint)Mathf.FloorToInt(p.z / 60f);
                if (!cells.TryGetValue(key, out List<CombineInstance> l)) cells[key] = l = new List<CombineInstance>();
                l.Add(ci);
            }
            // One holder under mapRoot collects every cell object.
            var holder = new GameObject("CristaisDoVazio").transform;
            holder.SetParent(mapRoot, false);
            float range = PropRange;
            foreach (var kv in cells)
            {
                // 32-bit indices let a cell's merged mesh go past 65,535 vertices.
                Mesh m = new Mesh { name = "CristaisDoVazio", indexFormat = UnityEngine.Rendering.IndexFormat.UInt32 };
                // Sub-meshes are merged into one and each instance's matrix is baked into the
                // vertices, so the cell draws as a single mesh with one material.
                m.CombineMeshes(kv.Value.ToArray(), true, true);
                m.RecalculateBounds();
                GameObject go = new GameObject("Cristais");
                go.transform.SetParent(holder, false);
                go.AddComponent<MeshFilter>().sharedMesh = m;
                // Inside this loop mr is a local MeshRenderer that hides the field of the same
                // name.
                MeshRenderer mr = go.AddComponent<MeshRenderer>();
                mr.sharedMaterial = CorruptVfx.CrystalMat;
                mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                mr.receiveShadows = false;
                // Each cell renderer is registered with the cull component using PropRange.
                cull.Add(mr, range);
            }
            // Emptying the list keeps a second call from duplicating the meshes.
            crystalParts.Clear();
        }

        // estatua gigante de rei em pedra escura: sentada no trono ou deitada no chao
        void KingStatue(Vector3 b, Pal p)
        {
            // S scales every part of the statue; the gold and stone colours are fixed.
            float S = R(1.1f, 1.6f); // tamanho varia (1,1x a 1,6x)
            Color stone = H("3a3446"), dark = H("24202c"), gold = H("c9a24a");
            // base de pedra escura
            AddC(b + Vector3.up * (0.5f * S - 0.3f), new Vector3(2.6f * S, S + 0.6f, 2.6f * S), Jit(dark, 0.05f));
            // The base box spans from 0.6 below b up to S, and its collider from 0 to S.
            AddCol(b + Vector3.up * (0.5f * S), new Vector3(2.6f * S, S, 2.6f * S));
            // c is the top of the base, where the statue stands.
            Vector3 c = b + Vector3.up * S;
            // About 65% of draws give the seated pose; the rest give the lying pose.
            if (mr.NextDouble() < 0.65) // ---- PEDESTAL+TRONO ----
            {
                AddC(c + Vector3.up * 1.2f * S, new Vector3(1.4f * S, 2.4f * S, 1f * S), Jit(stone, 0.05f));   // pedestal
                AddC(c + Vector3.up * 3f * S, new Vector3(1.7f * S, 1.4f * S, PulseDelay * S), Jit(stone, 0.05f));   // trono
                AddC(c + new Vector3(0, 3.55f * S, -0.15f * S), new Vector3(UltHitRefill * S, 0.5f * S, 1.25f * S), dark); // encosto alto
                AddC(c + new Vector3(0.95f * S, 2.5f * S, 0.1f * S), new Vector3(0.45f * S, 1.6f * S, 0.45f * S), stone); // braco
                AddC(c + new Vector3(0.95f * S, 1.2f * S, 0.45f * S), new Vector3(0.15f * S, UltHitRefill * S, 0.15f * S), dark); // antebraco
                AddC(c + new Vector3(-0.95f * S, BossIntroDur * S, 0), new Vector3(0.45f * S, UltPerHit * S, 0.45f * S), stone);// braco do outro lado
                AddC(b + new Vector3(-1.9f * S, 0.25f, 0.8f * S), new Vector3(0.45f * S, 0.45f * S, 1.4f * S), stone);          // machado baixo
                // cabeca
                AddC(c + Vector3.up * 4.15f * S, new Vector3(0.9f * S, 0.9f * S, 0.9f * S), stone);
                // coroa na cabeca
                Crown(c + Vector3.up * 4.6f * S, S, gold, p.accent, false);
                // fendas nos olhos (cor da magia)
                AddC(c + new Vector3(-0.2f * S, 4.2f * S, 0.46f * S), new Vector3(0.14f * S, 0.07f * S, AuraDmgPerTier), p.accent, glow: true);
                AddC(c + new Vector3(0.2f * S, 4.2f * S, 0.46f * S), new Vector3(0.14f * S, 0.07f * S, AuraDmgPerTier), p.accent, glow: true);
                // fenda no peito
                AddC(c + new Vector3(0.25f * S, ChestReach * S, 0.56f * S), new Vector3(0.06f * S, 1.6f * S, AuraDmgPerTier), p.accent, glow: true);
                AddC(c + new Vector3(-0.3f * S, 1.4f * S, 0.51f * S), new Vector3(0.05f * S, PulseDelay * S, AuraDmgPerTier), p.accent, glow: true); // fenda no pedestal
                // One box collider 4.6S tall from the base top stands for the whole seated figure.
                AddCol(c + Vector3.up * 2.3f * S, new Vector3(1.6f * S, 4.6f * S, 1.2f * S));
            }
            else // ---- DEITADO OLHANDO PRO CEU ----
            {
                AddC(c + Vector3.up * 0.5f * S, new Vector3(1.4f * S, 1f * S, 1f * S), Jit(stone, 0.05f));
                // corpo deitado no chao
                Vector3 body = b + new Vector3(BossIntroDur * S, 0, 0);
                body.y = GroundY(body.x, body.z);
                AddC(body + Vector3.up * 0.55f * S, new Vector3(IntroDur * S, PulseDelay * S, 1.5f * S), Jit(stone, 0.05f));
                AddC(body + new Vector3(0.4f * S, 1.12f * S, 0.2f * S), new Vector3(2f * S, 0.06f, 0.05f), p.accent, glow: true);
                // cabeca descansada no chao
                Vector3 head = b + new Vector3(5.6f * S, 0, 0.8f * S);
                // The head is also re-sampled from the ground, 5.6S along X and 0.8S along Z.
                head.y = GroundY(head.x, head.z);
                AddC(head + Vector3.up * 0.45f * S, new Vector3(0.9f * S, 0.9f * S, 0.9f * S), stone);
                Crown(head + Vector3.up * 0.9f * S, S, gold, p.accent, true);
                AddCol(body + Vector3.up * 0.55f * S, new Vector3(IntroDur * S, PulseDelay * S, 1.5f * S));
                // Only the lying pose adds a second blocker at the body.
                blockers.Add(new Vector4(body.x, body.z, 1.6f * S, 0));
            }
            // Every statue gets a blocker at its base, whichever pose was chosen.
            blockers.Add(new Vector4(b.x, b.z, 1.6f * S, 0)); // bloqueio da base
        }

        // coroa de cinco pontas com uma gema; pontas mais baixas quando deitado
        void Crown(Vector3 c, float s, Color gold, Color gem, bool tilted)
        {
            // A flat gold band; the points are placed around it.
            AddC(c, new Vector3(1f * s, 0.18f * s, 1f * s), gold);
            for (int i = 0; i < 5; i++)
            {
                // Five points at 0.4π (72°) steps on a 0.38s circle.
                float a = i * Mathf.PI * 0.4f;
                // tilted lowers the points (0.1s up instead of 0.28s) and shortens them (0.25s
                // instead of 0.42s).
                Vector3 o = new Vector3(Mathf.Cos(a) * 0.38f * s, (tilted ? 0.1f : 0.28f) * s, Mathf.Sin(a) * 0.38f * s);
                AddC(c + o, new Vector3(0.18f * s, (tilted ? 0.25f : 0.42f) * s, 0.18f * s), gold);
            }
            // The gem is on the +Z side, 0.51s out, just past the band's half-width of 0.5s.
            AddC(c + new Vector3(0, 0.04f * s, 0.51f * s), new Vector3(0.22f * s, 0.22f * s, 0.06f), gem, glow: true);
        }

        // cacos flutuando no ar
        void FloatingShards(Vector3 b, Color glass, Pal p)
        {
            // One shared height 4–12 above b for the whole group, with ±1.5 per shard.
            float y = R(4f, 12f);
            // Between 2 and 5 shards spread within ±3.5 in X and Z.
            int n = 2 + mr.Next(4);
            for (int i = 0; i < n; i++)
            {
                float s = R(0.6f, 2.2f);
                Vector3 c = b + new Vector3(R(-3.5f, 3.5f), y + R(-1.5f, 1.5f), R(-3.5f, 3.5f));
                AddC(c, new Vector3(s, s * R(0.6f, 1.1f), s * R(0.7f, PulseDelay)), Jit(glass, 0.08f));
                // A smaller box under each shard, plus a glowing slab beneath it.
                AddC(c - Vector3.up * (s * 0.55f), new Vector3(s * 0.55f, s * 0.45f, s * 0.55f), Jit(glass, 0.08f));
                AddC(c - Vector3.up * (s * 0.32f + AuraMovePerTier), new Vector3(s * 0.8f, 0.05f, s * 0.8f), p.accent, glow: true);
            }
        }

        // ------------------- materiais das fendas e do ceu -------------------
        /// <summary>Carrega 1x so.</summary>
        static void EnsureCorruptMats()
        {
            // The flag is set before loading, so a missing or unsupported shader is not tried
            // again and the material stays unset.
            if (sCorruptTried) return;
            sCorruptTried = true;
            // A material is created only when the shader loads and is supported; HideAndDontSave
            // keeps it out of the scene and out of saving.
            if (Resources.Load<Shader>("RennemexVoidCrack") is Shader vc && vc.isSupported)
                sCrack = new Material(vc) { name = "SurvVoidCrack", hideFlags = HideFlags.HideAndDontSave };
            if (Resources.Load<Shader>("RennemexVoidSky") is Shader vs && vs.isSupported)
                sVoidSky = new Material(vs) { name = "SurvVoidSky", hideFlags = HideFlags.HideAndDontSave };
        }
    }
}
