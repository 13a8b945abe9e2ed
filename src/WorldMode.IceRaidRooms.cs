/*
 * Builds the Winter raid's ice decoration and runs its monster and reward logic. DecorateIceRoom
 * chooses each room's props by its flags and wing, and hands entrance and boss rooms to their own
 * decorators. DecorateIceCorridors adds props along corridor walls. Two pieces of state are shared
 * between calls: the iceGlow pool, created lazily, and three parallel wisp lists that every room
 * appends to. DecorateIceAtmos has to run after all decoration, because it turns those into scene
 * objects, clears them and gathers every light under dungeonRoot. The rest picks wing monsters,
 * spawns the king's and other bosses' summons, and builds the throne-room chest and exit portal.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelvaNex
{
    public partial class WorldMode
    {
        // ===================== Sala de raid do Inverno (piratas de gelo) =====================

        // decoração de uma sala da raid do Inverno
        void DecorateIceRoom(RaidRoom room, System.Random r, List<WorldGen.Box> boxes, List<WorldGen.Box> deco, List<WorldGen.Box> up)
        {
            // The pool is created on first use; DecorateIceAtmos builds it and sets it back to
            // null, so the next raid starts with an empty pool.
            if (iceGlow == null) iceGlow = new RdPools();
            // hx and hz are room.hw and room.hh doubled and bound every random placement; for
            // example hw 10 and hh 8 give hx 20 and hz 16, so Rand(3f) lands within ±17 on x and
            // ±13 on z of the centre.
            float hx = room.hw * 2f, hz = room.hh * 2f;
            var ctr = room.center;
            // Returns a uniform random point in the room rectangle shrunk by margin on each side,
            // keeping the centre's height, so callers still test it with IceFl or IceRoomFor.
            Vector3 Rand(float margin) => ctr + new Vector3(((float)r.NextDouble() * 2f - 1f) * (hx - margin), 0f, ((float)r.NextDouble() * 2f - 1f) * (hz - margin));

            // luz de sala — cor por ala
            {
                var go = new GameObject("RaidLight");
                go.transform.SetParent(dungeonRoot, false);
                go.transform.position = ctr + new Vector3(0f, 8f, 0f);
                var lg = go.AddComponent<Light>();
                lg.type = LightType.Point; lg.color = IceLightCol(room.wing);
                // Range scales with the larger half of the room; for example hw 10 and hh 8 in a
                // normal room give 10 × 2 × 2.1 = 42, and boss rooms use the smaller 1.6 factor
                // with a brighter intensity.
                lg.range = Mathf.Max(room.hw, room.hh) * 2f * (room.boss ? 1.6f : 2.1f);
                lg.intensity = room.boss ? 1.5f : 1.25f; lg.shadows = LightShadows.None;
            }

            // pontos âncora dos wisps
            iceWispAnchors.Add(ctr);
            // The anchor, radius and count lists are parallel with one entry per room, and
            // DecorateIceAtmos reads them together by index, so all three must be appended
            // together.
            iceWispRadii.Add(Mathf.Min(hx, hz) * 0.75f);
            // The checks go in order: boss first, then wing 2, then branch. A wing‑2 branch
            // therefore gets 12 wisps, not 4.
            iceWispCounts.Add(room.boss ? 10 : room.wing == 2 ? 12 : room.branch ? 4 : 6);

            // detalhes de piso junto às paredes
            int fl = room.boss ? 36 : (room.branch ? 10 : 18);
            for (int i = 0; i < fl; i++)
            {
                // Angles are spread evenly around the room, with up to 0.2 radians of jitter so
                // the ring does not look regular.
                float a = i / (float)fl * Mathf.PI * 2f + (float)r.NextDouble() * 0.2f;
                var dir = new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a));
                Vector3 wp = ctr; bool got = false;
                // Walks outward from 4 units in 1.5‑unit steps until it leaves the floor, then
                // steps 2.2 units back, putting the prop just inside the wall.
                for (float s = 4f; s < Mathf.Max(hx, hz) + 6f; s += 1.5f)
                    if (!IceFl(ctr + dir * s)) { wp = ctr + dir * (s - 2.2f); got = true; break; }
                // Skipped when the walk never left the floor within max(hx, hz)+6 or when the
                // pulled‑back point is itself off the floor.
                if (!got || !IceFl(wp)) continue;
                // In the entrance room, props in a 12‑unit‑wide strip on the lower‑z side of the
                // centre are dropped.
                if (room.entrance && Mathf.Abs(wp.x - ctr.x) < 6f && wp.z < ctr.z) continue;
                // One roll splits the props: below 0.45 crystals (45%), up to 0.85 a spike cluster
                // (40%), otherwise flowers (15%).
                double roll = r.NextDouble();
                if (roll < 0.45)
                {   // cristais azuis (às vezes lilás na ala 2)
                    IceCrystals(wp, 0.8f + (float)r.NextDouble() * 0.7f, room.wing == 2 && r.NextDouble() < 0.4 ? IceLilac : IceGlowC, deco, up, r);
                }
                else if (roll < 0.85)
                {   // aglomerado de picos
                    // Three spikes scatter within ±1.1 units of the wall point; only the first
                    // gets true as the first flag.
                    for (int k = 0; k < 3; k++)
                        IceSpike(wp + new Vector3(((float)r.NextDouble() - 0.5f) * 2.2f, 0f, ((float)r.NextDouble() - 0.5f) * 2.2f),
                            1.6f + (float)r.NextDouble() * 3f, 0.6f + (float)r.NextDouble() * 0.5f, boxes, deco, up, k == 0, false);
                }
                else
                {   // flores de gelo
                    IceFlowers(wp, 6, 2.5f, r, deco, up);
                }
            }

            // estalactites
            int tall = room.boss ? 40 : (room.miniboss ? 26 : (room.branch ? 8 : 16));
            // Icicles only go into up; positions off the floor are skipped, so fewer than the
            // count may appear.
            for (int i = 0; i < tall; i++)
            {
                var p = Rand(3f);
                if (!IceFl(p)) continue;
                Icicle(p, 3f + (float)r.NextDouble() * 9f, 0.8f + (float)r.NextDouble() * 1.4f, up);
            }

            // Entrance takes precedence over boss, and both return early, so columns, branch and
            // wing dressing only reach ordinary and miniboss rooms.
            if (room.entrance)
            {
                DecorateIceEntrance(room, r, boxes, deco, up);
                return;
            }

            if (room.boss) { DecorateIceThrone(room, r, boxes, deco, up); return; }

            // colunas
            int cols = room.branch ? 0 : (room.miniboss ? 4 : 2 + r.Next(3));
            // Each column gets up to 8 random tries and stops at the first that passes; when every
            // try fails that column is missing. Ordinary rooms ask for 2–4 columns because
            // r.Next(3) yields 0–2.
            for (int i = 0; i < cols; i++)
                for (int t = 0; t < 8; t++)
                {
                    var pp = Rand(6f);
                    // Keeps columns out of the inner 45% of the smaller room extent, leaving the
                    // middle open.
                    if (Combat.Flat(pp - ctr).magnitude < Mathf.Min(hx, hz) * 0.45f) continue;
                    if (!IceRoomFor(pp, 3f)) continue;
                    IcePillar(pp, 1.3f + (float)r.NextDouble() * 0.6f, boxes, deco, up, r);
                    break;
                }

            if (room.branch)
            {   // ramais: cristais + flores
                // Five single‑try crystal spots that alternate colour by index, then a large
                // flower ring at the centre; the branch room returns before the wing switch.
                for (int i = 0; i < 5; i++)
                {
                    var p = Rand(4f);
                    if (!IceFl(p)) continue;
                    IceCrystals(p, 0.9f + (float)r.NextDouble() * 0.6f, i % 2 == 0 ? IceGlowC : IceLilac, deco, up, r);
                }
                IceFlowers(ctr, 18, Mathf.Min(hx, hz), r, deco, up);
                return;
            }

            switch (room.wing)
            {
                case 1: // lagos rasos + estátuas geladas
                {
                    // One lake in miniboss rooms, one or two otherwise, each with up to 10 tries.
                    int lakes = 1 + (room.miniboss ? 0 : r.Next(2));
                    for (int i = 0; i < lakes; i++)
                        for (int t = 0; t < 10; t++)
                        {
                            // The miniboss lake sits at a fixed spot on the lower‑z side, so its
                            // retries only roll new sizes until one fits IceRoomFor.
                            var lp = room.miniboss ? ctr + new Vector3(0f, 0f, -hz * 0.45f) : Rand(10f);
                            float lx = 5f + (float)r.NextDouble() * 5f, lz = 4f + (float)r.NextDouble() * 4f;
                            if (IceRoomFor(lp, Mathf.Min(lx, lz) * 0.8f)) { IceLake(lp, lx, lz, r, deco, up); break; }
                        }
                    // Two statues of variant 2, one try each, so zero to two appear.
                    for (int i = 0; i < 2; i++)
                    {
                        var sv = Rand(7f); if (IceRoomFor(sv, 1.6f)) IceStatue(sv, 2, 0.9f, boxes, deco, up);
                    }
                    IceFlowers(Rand(6f), 10, 6f, r, deco, up);
                    break;
                }
                case 2: // matos tortos + estátua gelada
                {
                    // Four trees in miniboss rooms, 3–5 otherwise, kept at least 7 units from the
                    // centre; each placed tree also gets a flower ring.
                    int trees = room.miniboss ? 4 : 3 + r.Next(3);
                    for (int i = 0; i < trees; i++)
                        for (int t = 0; t < 10; t++)
                        {
                            var tp = Rand(7f);
                            if (Combat.Flat(tp - ctr).magnitude < 7f) continue;
                            if (IceRoomFor(tp, 2.5f))
                            {
                                MagicTree(tp, 0.9f + (float)r.NextDouble() * 0.5f, r, boxes, deco, up);
                                IceFlowers(tp, 12, 6f, r, deco, up);
                                break;
                            }
                        }
                    for (int i = 0; i < 3; i++)
                        IceFlowers(Rand(5f), 10, 5f, r, deco, up);
                    // A single statue of variant 1, placed 60% of the time and only when its spot
                    // has room.
                    if (r.NextDouble() < 0.6) { var sv = Rand(8f); if (IceRoomFor(sv, 1.6f)) IceStatue(sv, 1, 1f, boxes, deco, up); }
                    break;
                }
                default: // estátuas e picos de gelo
                {
                    // Wing 0 and any other wing value land here: 4 statue groups in miniboss
                    // rooms, 2–3 otherwise, each needing StageH of clearance.
                    int groups = room.miniboss ? 4 : 2 + r.Next(2);
                    for (int i = 0; i < groups; i++)
                        for (int t = 0; t < 8; t++)
                        {
                            var p = Rand(7f);
                            if (Combat.Flat(p - ctr).magnitude < 6f) continue;
                            if (IceRoomFor(p, StageH))
                            {
                                // r.Next(3) picks statue variant 0, 1 or 2.
                                IceStatue(p, r.Next(3), 0.9f + (float)r.NextDouble() * 0.4f, boxes, deco, up);
                                break;
                            }
                        }
                    // Four single‑try spikes outside a 6‑unit centre radius, passing true for both
                    // flags.
                    for (int i = 0; i < 4; i++)
                    {
                        var p = Rand(5f);
                        if (!IceFl(p)) continue;
                        if (Combat.Flat(p - ctr).magnitude < 6f) continue;
                        IceSpike(p, 2f + (float)r.NextDouble() * 3.5f, 0.8f + (float)r.NextDouble() * 0.6f, boxes, deco, up, true, true);
                    }
                    IceFlowers(Rand(6f), 8, 5f, r, deco, up);
                    break;
                }
            }
        }

        // entrada do Inverno: estátuas de guarda, cristais e flores
        void DecorateIceEntrance(RaidRoom room, System.Random r, List<WorldGen.Box> boxes, List<WorldGen.Box> deco, List<WorldGen.Box> up)
        {
            // Mirrors the guard layout on both sides: statues at ±7 on x, 6 units toward higher z,
            // each only when IceRoomFor allows it.
            foreach (float side in new[] { -7f, 7f })
            {
                var sp = room.center + new Vector3(side, 0f, 6f);
                if (IceRoomFor(sp, 1.6f)) IceStatue(sp, 0, 1.15f, boxes, deco, up);
                // The crystals at ±11.2 on x and −4 on z go in without a floor check.
                IceCrystals(room.center + new Vector3(side * 1.6f, 0f, -4f), 1.1f, IceGlowC, deco, up, r);
            }
            IceFlowers(room.center + new Vector3(0f, 0f, 10f), 16, 10f, r, deco, up);
        }

        // sala do trono: anéis de runas, trono com tochas, picos iluminados, arcada e o coração de gelo giratório
        void DecorateIceThrone(RaidRoom room, System.Random r, List<WorldGen.Box> boxes, List<WorldGen.Box> deco, List<WorldGen.Box> up)
        {
            var ctr = room.center;
            var glow = IceGlowC;
            var glow2 = IceGlowW;
            // anéis de runas no piso
            foreach (var ring in new (float rad, int count)[] { (11f, 60), (8f, 44) })
                for (int i = 0; i < ring.count; i++)
                {
                    // Two rings of rune tiles, 60 at radius 11 and 44 at radius 8; every sixth
                    // tile uses the warmer glow, which gives 10 and 8 of them.
                    float a = i / (float)ring.count * Mathf.PI * 2f;
                    IceAt(deco, up, ctr + new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * ring.rad, new Vector3(0.55f, 0.05f, 0.55f), 0.02f,
                        i % 6 == 0 ? glow2 : glow, false, true);
                }

            // raios de cristal com ramos em V
            for (int k = 0; k < 6; k++)
            {
                // Six rays 60° apart.
                float a = k / 6f * Mathf.PI * 2f;
                var dir = new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a));
                var perp = new Vector3(-dir.z, 0f, dir.x);
                // Each ray has 17 tiles spaced 0.45 units apart, reaching 7.2 units from the
                // centre.
                for (int s = 0; s <= 16; s++)
                    IceAt(deco, up, ctr + dir * (s * 0.45f), new Vector3(0.38f, 0.04f, 0.38f), 0.02f, glow, false, true);
                // V branches start at 3.2 and 5.2 along the ray and widen by 0.45 sideways per
                // 0.35 forward; for example s=3 from 3.2 puts tiles 4.25 out and 1.35 to each
                // side.
                foreach (float q in new[] { 3.2f, 5.2f })
                    for (int s = 1; s <= 3; s++)
                    {
                        IceAt(deco, up, ctr + dir * (q + s * 0.35f) + perp * (s * 0.45f), new Vector3(0.3f, 0.04f, 0.3f), 0.02f, glow2, false, true);
                        IceAt(deco, up, ctr + dir * (q + s * 0.35f) - perp * (s * 0.45f), new Vector3(0.3f, 0.04f, 0.3f), 0.02f, glow2, false, true);
                    }
            }
            // Adds a large faint blue glow disc at raid floor height to the pool that
            // DecorateIceAtmos builds later.
            iceGlow?.Flat(new Vector3(ctr.x, CurRaidY, ctr.z), 26f, new Color(0.4f, 0.8f, 1f, 0.12f));

            // estrado e trono
            var thronePos = ctr + new Vector3(0f, 0f, 24f);
            // The throne group sits 24 units toward higher z from the centre; the dais, step, seat
            // and torch posts go into boxes, the rest into deco.
            IceAt(boxes, up, thronePos, new Vector3(13f, 0.6f, 7.5f), 0f, VoxelFactory.Hex("6e8cb8"), true, false);
            IceAt(boxes, up, thronePos + new Vector3(0f, 0f, -4f), new Vector3(7f, 0.3f, 1f), 0f, VoxelFactory.Hex("8aa8d0"), true, false);
            IceAt(boxes, up, thronePos, new Vector3(3.8f, 1.4f, 2.8f), 0.6f, IceSculpt2, true, false);
            IceAt(deco, up, thronePos + new Vector3(0f, 0f, 1.3f), new Vector3(4f, 6.5f, 1f), 0.6f, IceSculpt, false, false);
            // Arms, backrest points and torches are built mirrored on side −1 and +1.
            foreach (float side in new[] { -1f, 1f })
            {
                // braços do trono
                IceAt(deco, up, thronePos + new Vector3(side * 2.1f, 0f, 0f), new Vector3(0.6f, 1.8f, 2.6f), 0.6f, IceDeep, false, false);
                // A glowing cube sits at 2.4 height on the front of each arm.
                IceAt(deco, up, thronePos + new Vector3(side * 2.1f, 0f, -1.2f), new Vector3(0.5f, 0.5f, 0.5f), 2.4f, IceGlowC, false, true);
                // pontas do espaldar
                for (int v = 0; v < 3; v++)
                    IceAt(deco, up, thronePos + new Vector3(side * (0.9f + v * 0.9f), 0f, 1.4f), new Vector3(0.4f, 2.4f - v * 0.6f, 0.4f), 7.1f,
                        Color.Lerp(IceSculpt, IceGlowW, v * 0.3f), false, false);
                // tochas de gelo
                var torch = thronePos + new Vector3(side * 5f, 0f, -1.8f);
                // Each torch is a post with a cap at 3, a glow at 3.4 and a warmer core at 4.4.
                IceAt(boxes, up, torch, new Vector3(0.6f, 2.4f, 0.6f), 0.6f, IceDeep, true, false);
                IceAt(deco, up, torch, new Vector3(1.3f, 0.4f, 1.3f), 3f, IceSculpt2, false, false);
                IceAt(deco, up, torch, new Vector3(0.8f, 1f, 0.8f), 3.4f, IceGlowC, false, true);
                IceAt(deco, up, torch, new Vector3(0.4f, 0.7f, 0.4f), 4.4f, IceGlowW, false, true);
            }
            // A tall warm glow bar at 7.1 height fills the middle of the backrest between the side
            // points.
            IceAt(deco, up, thronePos + new Vector3(0f, 0f, 1.3f), new Vector3(0.6f, 3.2f, 0.6f), 7.1f, IceGlowW, false, true);

            // picos altos em volta do salão, com luz em metade deles
            for (int w = 0; w < 8; w++)
            {
                // Offsetting by half a step puts the spikes 22.5° off the rays, at radius 26.
                float a = (w + 0.5f) / 8f * Mathf.PI * 2f;
                var p = ctr + new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * 26f;
                if (!IceFl(p)) continue;
                // w % 3 cycles the heights through 12, 15 and 18.
                IceSpike(p, 12f + w % 3 * 3f, 3.2f, boxes, deco, up, true, true);
                // Only even indices get a light, so at most four, and none where the spike spot
                // failed the floor check.
                if (w % 2 == 0)
                {
                    var lgo = new GameObject("ThroneLight");
                    lgo.transform.SetParent(dungeonRoot, false);
                    // Adding CurRaidY+7−p.y cancels p.y, so the light sits at an absolute height
                    // of CurRaidY+7 whatever the floor height at p.
                    lgo.transform.position = p + new Vector3(0f, CurRaidY + 7f - p.y, 0f);
                    var lg = lgo.AddComponent<Light>();
                    lg.type = LightType.Point; lg.color = VoxelFactory.Hex("9fdcff");
                    lg.range = 24f; lg.intensity = 1.4f; lg.shadows = LightShadows.None;
                }
            }

            // arcada de estátuas no fundo
            for (int i = 0; i < 8; i++)
            {
                // The angles run from 1.1π to 1.9π in eight steps, so the statues sit at radius 31
                // on the lower‑z side, opposite the throne.
                float a = Mathf.PI * 1.1f + i / 7f * Mathf.PI * 0.8f;
                var p = ctr + new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * 31f;
                if (IceRoomFor(p, 1.2f))
                {
                    IceAt(boxes, up, p, new Vector3(1.6f, 0.4f, 1.6f), 0f, VoxelFactory.Hex("6e8cb8"), true, false);
                    IceAt(deco, up, p, new Vector3(0.9f, 0.8f, 1.2f), 0.4f, IceSculpt2, false, false);
                    IceAt(deco, up, p, new Vector3(1f, 1.3f, 0.75f), 1.2f, IceSculpt, false, false);
                    IceAt(deco, up, p, new Vector3(0.6f, 0.6f, 0.6f), 2.5f, IceSculpt2, false, false);
                    IceAt(deco, up, p, new Vector3(0.12f, 2.4f, 0.12f), 0.4f, IceGlowW, false, true);
                }
            }

            // coração de gelo suspenso
            var heart = VoxelFactory.Pivot(dungeonRoot, ctr + new Vector3(0f, CurRaidY + 17f - ctr.y, 0f), "IceHeart");
            // Seven cubes are stacked 1.1 apart from −3.3 to +3.3, forming a diamond.
            for (int i = 0; i < 7; i++)
            {
                // Width shrinks by 0.85 per step from the middle: 3.2, 2.35, 1.5, 0.65; the middle
                // cube uses the warm glow.
                float s = 3.2f - Mathf.Abs(i - 3) * 0.85f;
                VoxelFactory.Cube(heart, new Vector3(0f, (i - 3) * 1.1f, 0f), new Vector3(s, 1.15f, s),
                    i == 3 ? IceGlowW : IceGlowC, true, false, true, "v");
            }
            for (int i = 0; i < 6; i++)
            {
                float a = i / 6f * Mathf.PI * 2f;
                // Six shards orbit at radius 4.2 with heights from sin(i*1.3)*0.8, alternate lilac
                // and warm, and each is tilted 25° on z.
                VoxelFactory.Cube(heart, new Vector3(Mathf.Cos(a) * 4.2f, Mathf.Sin(i * 1.3f) * 0.8f, Mathf.Sin(a) * 4.2f),
                    new Vector3(0.7f, 1.4f, 0.7f), i % 2 == 0 ? IceLilac : IceGlowW, true, false, true, "v").transform.localRotation =
                    Quaternion.Euler(0f, 0f, 25f);
            }
            // Spinner turns and bobs the heart pivot, carrying the cubes and shards with it.
            var spin = heart.gameObject.AddComponent<Spinner>();
            spin.speed = new Vector3(0f, 22f, 0f); spin.bobAmount = 0.6f; spin.bobSpeed = 0.7f;
            {
                var lgo = new GameObject("ThroneLight");
                lgo.transform.SetParent(dungeonRoot, false);
                // Placed from the heart's position once, so the light stays 3 units below the
                // pivot's starting point and does not follow the bob.
                lgo.transform.position = heart.position + Vector3.down * 3f;
                var lg = lgo.AddComponent<Light>();
                lg.type = LightType.Point; lg.color = VoxelFactory.Hex("aeeaff");
                lg.range = 40f; lg.intensity = 1.6f; lg.shadows = LightShadows.None;
            }
        }

        // detalhes nos corredores: cristais, picos ou flores encostados numa parede, às vezes com estalactite
        void DecorateIceCorridors(System.Random r, List<WorldGen.Box> boxes, List<WorldGen.Box> deco, List<WorldGen.Box> up)
        {
            if (iceGlow == null) iceGlow = new RdPools();
            // Scans grid cells every 3 in both axes, staying 3 cells inside each edge of RN.
            for (int z = 3; z < RN - 3; z += 3)
                for (int x = 3; x < RN - 3; x += 3)
                {
                    if (!RFl(x, z)) continue;
                    bool noE = !RFl(x + 3, z);
                    bool noW = !RFl(x - 3, z);
                    bool noN = !RFl(x, z + 3);
                    bool noS = !RFl(x, z - 3);
                    // wallsZ means floor 3 cells away east and west but none north and south, a
                    // corridor along x; wallsX is the same case turned 90°. The two cannot both
                    // hold.
                    bool wallsZ = noN && noS && RFl(x + 3, z) && RFl(x - 3, z);
                    bool wallsX = noE && noW && RFl(x, z + 3) && RFl(x, z - 3);
                    if (!wallsZ && !wallsX) continue;
                    uint h = RdHash(x, z, 77);
                    // The hash is fixed per cell and salt 77, so the same layout always decorates
                    // the same quarter of matching cells.
                    if (h % 4u != 0u) continue;
                    var c = RW(x, z);
                    // Bit 16 of the hash picks which of the two walls faces the prop.
                    var dir = wallsZ ? new Vector3(0f, 0f, (h & 16u) != 0u ? 1 : -1) : new Vector3((h & 16u) != 0u ? 1 : -1, 0f, 0f);
                    int k = 1;
                    while (k < 5 && RFl(x + (int)dir.x * k, z + (int)dir.z * k)) k++;
                    // k stops at the first non‑floor cell toward the wall, at most 3 when the wall
                    // lies 3 cells away; for k=3 the prop sits 3.4 units from the cell centre.
                    var p = c + dir * (k * 2f - 2.6f);
                    if (!IceFl(p)) continue;
                    // Bits above 8 choose crystals, spike or flowers, and bit 64 picks the crystal
                    // colour.
                    switch ((h >> 8) % 3u)
                    {
                        case 0: IceCrystals(p, 0.7f, (h & 64u) != 0u ? IceLilac : IceGlowC, deco, up, r); break;
                        // Spike height is 1.5 plus 0 to 3 steps of 0.6, so 1.5–3.3.
                        case 1: IceSpike(p, 1.5f + ((h >> 12) % 4u) * 0.6f, 0.7f, boxes, deco, up, true, false); break;
                        default: IceFlowers(p, 5, 1.8f, r, deco, up); break;
                    }
                    // A third of decorated cells also get an icicle, over the cell centre rather
                    // than the prop.
                    if ((h >> 16) % 3u == 0u) Icicle(c, 1.5f, 0.6f, up);
                }
        }

        void DecorateIceAtmos()
        {
            // In batch mode or without a dungeon root, the pool is dropped and nothing visual is
            // built.
            if (Application.isBatchMode || dungeonRoot == null) { iceGlow = null; return; }
            // Builds the collected glow pools under dungeonRoot, then clears the reference so a
            // new raid starts fresh.
            iceGlow?.Build(dungeonRoot, "IceGlowPools"); iceGlow = null;
            // wisps de neve sobre o chão
            if (iceWispAnchors.Count > 0 && PoolMat() != null)
            {
                var wisps = new GameObject("IceWisps"); wisps.transform.SetParent(dungeonRoot, false);
                // The seed mixes raidOwner so wisp layout varies by owner but repeats for the same
                // one.
                wisps.AddComponent<IceWisps>().Init(iceWispAnchors, iceWispRadii, iceWispCounts, CurRaidY,
                    HaloSprite(), PoolMat(), 31u + raidOwner);
            }
            // Clearing here keeps anchors from one raid out of the next.
            iceWispAnchors.Clear(); iceWispRadii.Clear(); iceWispCounts.Clear();
            raidAtmos = dungeonRoot.gameObject.AddComponent<RaidAtmos>();
            // GetComponentsInChildren with true also returns inactive lights, so this must run
            // after every room and throne light is created.
            raidAtmos.ice = true; raidAtmos.Init(dungeonRoot.GetComponentsInChildren<Light>(true), RaidGlowMat(), 7u + raidOwner);
        }

        // --- elenco do Inverno por ala; o yeti aparece no máximo uma vez por sala ---
        int IcePick(int wing, System.Random r, ref bool bigUsed)
        {
            // One roll serves both the yeti check and the wing table, and bigUsed is passed by ref
            // so the caller limits the yeti to once per room.
            double roll = r.NextDouble();
            if (!bigUsed && roll < 0.08) { bigUsed = true; return MonsterDefs.YetiTombId; }
            switch (wing)
            {
                default:
                    // Once the yeti is used, rolls below 0.08 fall to the first entry; while it is
                    // still available that entry only covers 0.08–0.45.
                    return roll < 0.45 ? MonsterDefs.FrostanId
                        : roll < 0.65 ? MonsterDefs.IceWolfId
                        : roll < 0.85 ? MonsterDefs.WispTombId
                        : MonsterDefs.IcenusId;
                case 1:
                    // Wing 1 odds while the yeti is available: yeti 8%, Icenus 37%, WispTomb 20%,
                    // SpiderTomb 15%, Frostan 20%.
                    return roll < 0.45 ? MonsterDefs.IcenusId
                        : roll < 0.65 ? MonsterDefs.WispTombId
                        : roll < 0.80 ? MonsterDefs.SpiderTombId
                        : MonsterDefs.FrostanId;
                case 2:
                    return roll < 0.45 ? MonsterDefs.IceWolfId
                        : roll < 0.65 ? MonsterDefs.IcenusId
                        : roll < 0.85 ? MonsterDefs.FrostanId
                        : MonsterDefs.SpiderTombId;
            }
        }

        // invocações do rei: um yeti abaixo de 30% de vida, o resto alterna entre as criaturas de gelo
        void IceSummon(List<Vector3> pts, float hpFrac)
        {
            bool hasBig = false;
            // The cap counts everything already in raidSummons, not only this call's spawns.
            int cap = InstHeroic ? 22 : 14;
            for (int i = 0; i < pts.Count && raidSummons.Count < cap; i++)
            {
                int id;
                if (hpFrac < 0.3f && !hasBig && i == 0) { id = MonsterDefs.YetiTombId; hasBig = true; }
                else id = (i % 3 == 2) ? MonsterDefs.WispTombId : (i % 2 == 0 ? MonsterDefs.FrostanId : (hpFrac < 0.6f ? MonsterDefs.IceWolfId : MonsterDefs.IcenusId));
                var m = SpawnRaidMonster(id, CurRaidLevel, pts[i]);
                raidSummons.Add(m);
            }
        }

        // raid do Inverno concluída: baú da sala do trono (equipamento, peça de set, runas, ygras,
        // materiais e xp), baú heroico no modo heroico e portal de volta à superfície
        void IceRaidComplete()
        {
            bool hero = InstHeroic;
            Fx.Banner(hero ? "RAID HEROICA CONCLUÍDA!" : "RAID CONCLUÍDA!",
                (hero ? "o Rei do Inverno caiu — abram o baú do inverno e o Baú Heroico" : "o Rei do Inverno caiu — abra o baú do inverno"), Gui.Accent, 3.4f);
            Sfx.Play(Snd.Victory);
            // The chest sits 4 units toward higher z from the boss hall, at raid floor height.
            var cp = raidBossHall + new Vector3(0f, 0f, 4f); cp.y = CurRaidY;
            var chest = VoxelFactory.Pivot(dungeonRoot, cp, "WinterChest");
            VoxelFactory.Cube(chest, new Vector3(0f, 0.55f, 0f), new Vector3(2f, 1.1f, 1.3f), VoxelFactory.Hex("2a4a7a"), false, false, true, "v");
            VoxelFactory.Cube(chest, new Vector3(0f, 1.18f, 0f), new Vector3(2.1f, 0.3f, 1.4f), VoxelFactory.Hex("dff4ff"), false, false, true, "v");
            VoxelFactory.Cube(chest, new Vector3(0f, 0.7f, 0.66f), new Vector3(0.36f, 0.4f, 0.05f), IceGlowC, true, false, true, "v");
            foreach (float x in new[] { -0.85f, 0.85f }) VoxelFactory.Cube(chest, new Vector3(x, 0.6f, 0.66f), new Vector3(0.12f, 1f, 0.05f), VoxelFactory.Hex("dff4ff"), false, false, true, "v");
            for (int i = 0; i < 4; i++) VoxelFactory.Cube(chest, new Vector3(-0.75f + i * 0.5f, 1.5f, 0f), new Vector3(0.16f, 0.5f - (i % 2) * 0.2f, 0.16f), IceGlowW, true, false, true, "v");
            Fx.Pillar(cp, IceGlowC, 14f, 1.6f, 2.5f);
            // The prompt is only available while raidChestOpen is false.
            var chestInt = new Interactable { pos = cp, radius = 3f, prompt = "Abrir o baú do inverno",
                available = () => !raidChestOpen, use = delegate
            {
                // The flag is set before any drops so the chest cannot be opened a second time.
                raidChestOpen = true;
                // Item level is 43, or 47 in heroic mode.
                int il = 43 + (hero ? 4 : 0);
                // rng.Next(2) adds 0 or 1: 4–5 pieces normally, 6–7 in heroic; the first 2
                // (normal) or 3 (heroic) get true as the rarity flag.
                int nEq = hero ? (6 + rng.Next(2)) : (4 + rng.Next(2));
                for (int i = 0; i < nEq; i++)
                    DropItem(ItemGen.Equipment(rng, il, hero ? HeroRarity(il, i < 3, true) : ItemGen.RollRarity(rng, il, i < 2, true),
                        null), cp);
                DropItem(ItemGen.BossSetPiece(rng, il), cp);
                for (int i = 0; i < 2; i++)
                    DropItem(ItemGen.Rune(rng, il, hero ? HeroRarity(il, true, true) : ItemGen.RollRarity(rng, il, i == 0, true), Element.None), cp);
                // Gold is 6000–7799 normally, and 2.5 times that in heroic, rounded, for example
                // 7000 becoming 17500.
                int gold = Mathf.RoundToInt((6000 + rng.Next(1800)) * (hero ? 2.5f : 1f));
                Save.gold += gold;
                int mm = hero ? 2 : 1;
                // Materials 5, 15 and 18 are granted and doubled in heroic; the text shows the
                // same amounts.
                Save.mats[5] += 20 * mm; Save.mats[15] += 12 * mm; Save.mats[18] += 3 * mm;
                Fx.Text("+" + gold + " Ygras  +" + 20 * mm + " " + Materials.Names[5] + "  +" + 12 * mm + " " + Materials.Names[15] + "  +" + 3 * mm + " " + Materials.Names[18],
                    cp + Vector3.up * 2.6f, Gui.Accent, 1.1f, 3f);
                Sfx.Play(Snd.Coin, 1f, 0.9f, 0.06f);
                // XP is 14000, or 35000 in heroic.
                GainXp(Mathf.RoundToInt(14000f * (hero ? 2.5f : 1f)));
                chest.gameObject.SetActive(false);
                WorldSave.Save(); } };
            // The chest is registered in both the general and dungeon interactable lists.
            interactables.Add(chestInt); dungeonInteract.Add(chestInt);
            // The heroic chest goes 6 units to the side of the winter chest with level 47.
            if (hero) MakeHeroChest(raidBossHall + new Vector3(6f, 0f, 4f), 47, true);
            // The portal's rift callback checks inDungeon again, so it only leaves the dungeon if
            // the player is still inside when the rift finishes.
            MakeDungeonPortal(raidBossHall + new Vector3(0f, 0f, -8f), VoxelFactory.Hex("ffd37a"), "Voltar à superfície",
                delegate { StartRift(delegate { if (inDungeon) LeaveDungeon(true); }, 3); });
        }

        // sombras invocadas pelo chefe na raid que não é a do gelo
        public void RaidSpawnShades(Fighter caster, List<Vector3> pts)
        {
            // Runs only in a raid other than the ice one, for a local living caster, with a
            // dungeon root and a valid shade id.
            if (!inRaid || IceRaid || caster == null || caster.remoteMob || dungeonRoot == null ||
                MonsterDefs.NecroShadeId < 0) return;
            // Dead and destroyed shades are pruned first, so the cap of 4 or 6 counts only live
            // ones.
            necroShades.RemoveAll(f => f == null || !f.IsAlive);
            int cap = InstHeroic ? 6 : 4;
            foreach (var p in pts)
            {
                if (necroShades.Count >= cap) break;
                var m = SpawnRaidMonster(MonsterDefs.NecroShadeId, PFine, p);
                if (m == null) continue;
                // New shades copy the caster's facing.
                m.facing = caster.facing;
                necroShades.Add(m);
                using (NetSync.Local())
                    Fx.Warp(new Vector3(p.x, CurRaidY, p.z), VoxelFactory.Hex("c88cff"), true);
                // ShadeFuse is started per shade with 16 in heroic mode and 14 otherwise.
                StartCoroutine(ShadeFuse(m, InstHeroic ? 16f : 14f));
            }
        }
    }
}
