/*
 * Picks spots for open cave entrances and extra region caves and dungeons, builds a block
 * structure at each one, and then reserves and later fills spawn and vein rows for the open
 * entrances. PlaceOpenDungeons and PlaceExtraRegionSites sample hashed polar points and reject any
 * point that fails a zone, spacing or flatness test. The first point that passes is appended to
 * openEntrances and openZones, or to dungeonEntrances and dungeonZones, and is then built.
 * ReserveOpenSlots sizes its blocks from openEntrances.Count when it is called, so entrances added
 * after that call get no rows. FillOpenSlots writes into one entrance's block at most once, and
 * the static helpers give the name, colour and door point for each zone.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Unity.Netcode;
using Unity.Collections;

namespace SelvaNex
{
    public partial class WorldGen
    {
        /// <summary>
        /// Seeks one open entrance for each zone in OpenWant by sampling a disc of radius reach
        /// around the world origin. Each try hashes the try index and the zone with two salts. The
        /// first candidate that passes every test is kept and the loop breaks, so a zone whose
        /// 400000 tries all fail gets no entrance.
        /// </summary>
        private void PlaceOpenDungeons(float reach)
        {
            // Only realm 0 receives these entrances; any other realm returns with every list
            // untouched.
            if (realm != 0) return;
            foreach (var z in OpenWant)
            {
                for (int i = 0; i < 400000; i++)
                {
                    uint h = Mix(i, (byte)z, 97), g = Mix(i, (byte)z, 98);
                    // The angle uses h's low 16 bits as a fraction of a full turn. The radius uses
                    // the square root of g's low 16 bits as a fraction, which spreads points
                    // evenly by area instead of bunching them at the centre. For example, low bits
                    // of 0x4000 give 0.25, whose root is 0.5, so rad is half of reach.
                    float ang = (h & 0xffff) / 65536f * Mathf.PI * 2f, rad = Mathf.Sqrt((g & 0xffff) / 65536f) * reach;
                    int nx = Mathf.FloorToInt(Mathf.Cos(ang) * rad), nz = Mathf.FloorToInt(Mathf.Sin(ang) * rad);
                    // The cell must lie inside the world and its centre must be in the wanted zone
                    // before any costlier test runs.
                    if (!InWorld(nx, nz) || ComputeZone(nx + 0.5f, nz + 0.5f) != z) continue;
                    // mouth + cave interior stay inside the biome band
                    if (ComputeZone(nx + 14.5f, nz + 10.5f) != z || ComputeZone(nx - 13.5f, nz + 10.5f) != z || ComputeZone(nx + 0.5f, nz + 24.5f) != z) continue;
                    // Failing any one spacing rule rejects the candidate. The raid distance is
                    // tested only when hasRaid is set, while the boss distance is always tested.
                    var tooClose = false;
                    var p = new Vector2(nx, nz);
                    foreach (var e in dungeonEntrances) if (Vector2.Distance(p, new Vector2(e.x, e.z)) < 220f) tooClose = true;
                    foreach (var e in openEntrances) if (Vector2.Distance(p, new Vector2(e.x, e.z)) < 400f) tooClose = true;
                    if (hasRaid && Vector2.Distance(p, new Vector2(raidEntrance.x, raidEntrance.z)) < 220f) tooClose = true;
                    if (Vector2.Distance(p, new Vector2(bossPos.x, bossPos.z)) < 206f) tooClose = true;
                    if (tooClose) continue;
                    // GoodSpot supplies the ground height y. Flatness is checked around a point 8
                    // units toward +z, the side where the builders pile their masses;
                    // BuildCaveMouth, for example, centres its mound at p.z + 6.5.
                    if (!GoodSpot(nx, nz, out var y, out _) || !FlatAround(nx, nz + 8, 9)) continue;
                    // The +0.5 centres the entrance in its cell. openEntrances and openZones are
                    // appended together, so index i means the same entrance in both lists.
                    var pos = new Vector3(nx + 0.5f, y, nz + 0.5f);
                    openEntrances.Add(pos); openZones.Add(z);
                    BuildOpenEntrance(pos, z);
                    break;
                }
            }
        }

        // One far, scarce cave and/or dungeon per region. Each distance check counts only
        // what's already placed.
        private void PlaceExtraRegionSites()
        {
            // Far rejects a point that lies within dDun of a dungeon entrance, within dOpen of an
            // open entrance, within 220 of the raid entrance, within 206 of the boss or within 90
            // of a world boss, or that falls inside TrainKeep or InElfCity. It reads the lists as
            // they stand, so every site added earlier in this method also counts against later
            // ones.
            bool Far(Vector2 p, float dDun, float dOpen)
            {
                foreach (var e in dungeonEntrances) if (Vector2.Distance(p, new Vector2(e.x, e.z)) < dDun) return false;
                foreach (var e in openEntrances) if (Vector2.Distance(p, new Vector2(e.x, e.z)) < dOpen) return false;
                if (hasRaid && Vector2.Distance(p, new Vector2(raidEntrance.x, raidEntrance.z)) < 220f) return false;
                if (Vector2.Distance(p, new Vector2(bossPos.x, bossPos.z)) < 206f) return false;
                foreach (var wb in worldBosses) if (Vector2.Distance(p, new Vector2(wb.pos.x, wb.pos.z)) < 90f) return false;
                if (TrainKeep(p.x, p.y) || InElfCity(p.x, p.y)) return false;
                return true;
            }
            // Sites are placed in this order, and each placed site pushes the sites after it
            // apart. Swamp and Meadow get a cave only.
            var specs = new (Zone z, Vector2 ctr, bool cave, bool dungeon)[]
            {
                (Zone.Jungle, new Vector2(-12900f,-2900f), true,  true),   // far West
                (Zone.Forest, new Vector2(-10200f,  -500f), true,  true),  // far West caves & dungeons
                (Zone.Ice,    new Vector2(-14600f,   400f), true,  true),
                (Zone.Swamp,  new Vector2( -3600f,  2900f), true,  false),
                (Zone.Ruins,  new Vector2(  3600f, -2300f), true,  true),
                (Zone.Desert, new Vector2( -6900f,  -900f), true,  true),  // far West
                (Zone.Meadow, new Vector2( -1500f, -1400f), true,  false),
            };
            // n is the 1-based spec index that goes into each seed. For the first spec, n is 1 and
            // the cave seed is 31 plus the zone's byte value.
            int n = 0;
            foreach (var s in specs)
            {
                n++;
                if (s.cave)
                    for (int i = 0; i < 60000; i++)
                    {
                        uint h = Mix(i, n * 31 + (byte)s.z, 191);
                        // One hash feeds both coordinates: the low 16 bits give the angle, and the
                        // high 16 bits give an area-even radius up to 1800 from the region centre.
                        float ang = (h & 0xffff) / 65536f * Mathf.PI * 2f, rad = Mathf.Sqrt((h >> 16 & 0xffff) / 65536f) * 1800f;
                        int nx = Mathf.FloorToInt(s.ctr.x + Mathf.Cos(ang) * rad), nz = Mathf.FloorToInt(s.ctr.y + Mathf.Sin(ang) * rad);
                        if (!InWorld(nx, nz) || ComputeZone(nx + 0.5f, nz + 0.5f) != s.z) continue;
                        // These are the same three footprint probes used in PlaceOpenDungeons, so
                        // the cave's mouth and interior stay inside the zone.
                        if (ComputeZone(nx + 14.5f, nz + 10.5f) != s.z || ComputeZone(nx - 13.5f, nz + 10.5f) != s.z || ComputeZone(nx + 0.5f, nz + 24.5f) != s.z) continue;
                        // A cave keeps 220 from dungeons but 700 from other open entrances, which
                        // is wider than the 400 used by PlaceOpenDungeons.
                        if (!Far(new Vector2(nx, nz), 220f, 700f) || !GoodSpot(nx, nz, out var y, out _) || !FlatAround(nx, nz + 8, 9)) continue;
                        var pos = new Vector3(nx + 0.5f, y, nz + 0.5f);
                        openEntrances.Add(pos); openZones.Add(s.z);
                        BuildOpenEntrance(pos, s.z);
                        break;
                    }
                if (s.dungeon)
                    for (int i = 0; i < 60000; i++)
                    {
                        // The multiplier 37 and salt 193 give the dungeon a candidate sequence
                        // different from the cave's sequence in the same region.
                        uint h = Mix(i, n * 37 + (byte)s.z, 193);
                        float ang = (h & 0xffff) / 65536f * Mathf.PI * 2f, rad = Mathf.Sqrt((h >> 16 & 0xffff) / 65536f) * 1800f;
                        int nx = Mathf.FloorToInt(s.ctr.x + Mathf.Cos(ang) * rad), nz = Mathf.FloorToInt(s.ctr.y + Mathf.Sin(ang) * rad);
                        if (!InWorld(nx, nz) || ComputeZone(nx + 0.5f, nz + 0.5f) != s.z) continue;
                        // Dungeons swap the spacing, needing 600 from dungeons and 220 from open
                        // entrances. They skip the extra zone probes and need only a radius-4 flat
                        // patch at the point itself. A cave placed just before, in the same
                        // region, already counts here.
                        if (!Far(new Vector2(nx, nz), 600f, 220f) || !GoodSpot(nx, nz, out var y, out _) || !FlatAround(nx, nz, 4)) continue;
                        var pos = new Vector3(nx + 0.5f, y, nz + 0.5f);
                        dungeonEntrances.Add(pos); dungeonZones.Add(s.z);
                        BuildDungeonEntrance(pos, s.z);
                        break;
                    }
            }
        }

        // Reserves a block of spawn and vein rows per open entrance at the end of the
        // shared lists, parked far outside the world until the entrance is filled.
        private void ReserveOpenSlots()
        {
            // The spot block begins where the spawn list ends right now. Entrance i's rows start
            // at openSpotBase + i * OpenSpotsEach.
            openSpotBase = spawns.Count;
            // Parked rows sit 10,000,000 out on x and z, far outside the world. A count of 0 and a
            // respawnAt of float.MaxValue keep them idle until they are filled.
            var far = new Vector3(10000000f, 0, 10000000f);
            for (int i = 0; i < openEntrances.Count * OpenSpotsEach; i++)
                spawns.Add(new SpawnSpot { pos=far, zone=Zone.Meadow, def=0, level=1, count=0, respawnAt=float.MaxValue });
            // Each entrance gets 56 vein rows starting at openVeinBase + i * 56, so entrance 2
            // starts at openVeinBase + 112.
            openVeinBase = veins.Count;
            for (int i = 0; i < openEntrances.Count * 56; i++)
                veins.Add(new Vein { pos=far, mat=12, zone=Zone.Meadow });
        }

        // Fills an entrance's reserved blocks once, from the given spots and veins.
        public void FillOpenSlots(int i, List<SpawnSpot> spots, List<Vein> vs)
        {
            // Returns early for an index outside openEntrances, when openSpotBase is negative, or
            // when openFilled.Add reports that i is already present. A repeated call therefore
            // changes nothing, and i is marked as filled before any row is written.
            if (i < 0 || i >= openEntrances.Count || openSpotBase < 0 || !openFilled.Add(i)) return;
            // Only the first OpenSpotsEach source spots are used. If fewer are passed in, the
            // remaining reserved rows keep their parked values.
            for (int j = 0; j < OpenSpotsEach; j++)
            {
                // The global row is base + i * OpenSpotsEach + j. With OpenSpotsEach at 10,
                // entrance 3 slot 4 is openSpotBase + 34.
                var dst = spawns[openSpotBase + i * OpenSpotsEach + j];
                if (j < spots.Count)
                {
                    var s = spots[j];
                    dst.pos = s.pos; dst.zone = s.zone; dst.def = s.def; dst.level = s.level; dst.count = s.count;
                    // A respawnAt of 0 replaces the float.MaxValue set at reservation, and boss is
                    // cleared whatever the source says.
                    dst.boss = false; dst.respawnAt = 0;
                    // Each copied row is registered in spotBuckets under its global index, so
                    // parked rows never enter the buckets.
                    AddBucket(spotBuckets, dst.pos, openSpotBase + i * OpenSpotsEach + j);
                }
            }
            // Veins beyond the 56th are ignored, and missing ones leave their rows parked.
            for (int j = 0; j < 56; j++)
            {
                var dst = veins[openVeinBase + i * 56 + j];
                if (j < vs.Count)
                {
                    dst.pos = vs[j].pos; dst.mat = vs[j].mat; dst.zone = vs[j].zone;
                    // The vein bucket key uses the position with y set to 0.
                    AddBucket(veinBuckets, new Vector3(dst.pos.x, 0, dst.pos.z), openVeinBase + i * 56 + j);
                }
            }
        }
        /// <summary>
        /// True once FillOpenSlots has accepted index i.
        /// </summary>
        public bool OpenFilled(int i) => openFilled.Contains(i);

        /// <summary>
        /// Gives a display name for each zone; any zone without its own case gets the default name.
        /// </summary>
        public static string OpenName(Zone z)
        {
            switch (z)
            {
                case Zone.Meadow:  return "Gruta de Alvor";
                case Zone.Forest:  return "Caverna Sombria";
                case Zone.Desert:  return "Pirâmide de Sahrun";
                case Zone.Swamp:   return "Grota dos Cogumelos";
                case Zone.Ice:     return "Caverna do Gelo Eterno";
                case Zone.Ruins:   return "Catacumba Esquecida";
                case Zone.Jungle:  return "Templo da Selva";
                default:           return "Caverna Antiga";
            }
        }
        /// <summary>
        /// Meadow and every zone without its own case share one colour. BuildOpenEntrance passes
        /// this colour to EntranceGrandeur.
        /// </summary>
        public static Color OpenColor(Zone z)
        {
            switch (z)
            {
                case Zone.Meadow:  return C("d8b46e");
                case Zone.Forest:  return C("b48aff");
                case Zone.Desert:  return C("f2c84a");
                case Zone.Swamp:   return C("6affb0");
                case Zone.Ice:     return C("8fe8ff");
                case Zone.Ruins:   return C("9ab8ff");
                case Zone.Jungle:  return C("5affc8");
                default:           return C("d8b46e");
            }
        }
        /// <summary>
        /// The door point sits 0.4 above the entrance and is shifted along z by -4 for Jungle, +1.8
        /// for Ruins, -4.2 for Desert and -1.4 for every other zone. A Ruins entrance at z = 100
        /// has its door at z = 101.8.
        /// </summary>
        public static Vector3 OpenDoor(Vector3 p, Zone z)
        {
            return p + new Vector3(0f, 0.4f, z == Zone.Jungle ? -4f : z == Zone.Ruins ? 1.8f : z == Zone.Desert ? -4.2f : -1.4f);
        }
        /// <summary>
        /// Desert, Ice, Ruins and Jungle have their own builders, and every other zone goes to
        /// BuildCaveMouth. EntranceGrandeur runs after whichever builder was chosen.
        /// </summary>
        private void BuildOpenEntrance(Vector3 p, Zone z)
        {
            switch (z)
            {
                case Zone.Desert: BuildPyramid(p); break;
                case Zone.Ice:    BuildIceCave(p); break;
                case Zone.Ruins:  BuildCrypt(p); break;
                case Zone.Jungle: BuildJungleTemple(p); break;
                default:          BuildCaveMouth(p, z); break;
            }
            EntranceGrandeur(p, z, true, OpenColor(z));
        }

        /// <summary>
        /// The pyramid is centred LotHalf toward +z from the entrance and rests on a slab sized by
        /// FKCrownR.
        /// </summary>
        private void BuildPyramid(Vector3 p)
        {
            float gy = p.y;
            var sand = C("d8b46e"); var sand2 = C("c9a25c"); var sand3 = C("b8904e"); var gold = C("f2c84a");
            var deep = C("120c08"); var palm = C("4fae4a");
            float fz = p.z + LotHalf;
            Cube(p.x, gy - 0.4f, fz, FKCrownR, 0.5f, FKCrownR, sand3, true, false, false);
            // There are 11 terraces, each 1.25 tall, whose footprint shrinks by 2.15 per level
            // from FKTowerOfs. Only t % 3 == 1 picks sand2. The thin trim at +1.2 sits just under
            // each terrace's top.
            int terraces = 11;
            for (int t = 0; t < terraces; t++)
            {
                float o = FKTowerOfs - t * 2.15f;
                Cube(p.x, gy + t * 1.25f, fz, o, 1.25f, o, t % 3 == 0 ? sand : t % 3 == 1 ? sand2 : sand, true, false, false);
                Cube(p.x, gy + t * 1.25f + 1.2f, fz, o + 0.06f, 0.06f, o + 0.06f, sand3, false, false, false);
            }
            // The gold cap starts at 11 * 1.25 = 13.75, the top of the last terrace, which begins
            // at 10 * 1.25 = 12.5.
            Cube(p.x, gy + terraces * 1.25f, fz, 1.6f, 1.4f, 1.6f, gold, true, true, false);
            // flight of steps + tomb recess + gilded mask
            for (int s = 0; s < 4; s++)
                Cube(p.x, gy, fz - 12.6f + s * 0.7f, 4.6f, 0.3f * (s + 1), 0.7f, s % 2 == 0 ? sand : sand2, true, false, false);
            // The recess and mask layers sit at z offsets of -1.12, -1.15 and -1.18 from mz, so
            // each layer lies just in front of the one behind it. The four steps before this grow
            // 0.3 taller each, up to 1.2.
            float mz = fz - 12.2f;
            Cube(p.x, gy + 1.2f, mz - 0.3f, 5.4f, 6.2f, 1.6f, sand2, true, false, false);
            Cube(p.x, gy + 1.2f, mz - 1.12f, 3f, 4.4f, 0.1f, deep, false, false, false);
            Cube(p.x, gy + 1.25f, mz - 1.18f, 2.4f, 3.8f, 0.04f, palm, false, true, false);
            Cube(p.x, gy + 5.6f, mz - 1.15f, 3.8f, 0.5f, 0.2f, gold, false, false, false);          // headdress brow
            foreach (float ex in new[] { -1.75f, 1.75f })
                Cube(p.x + ex, gy + 1.2f, mz - 1.15f, 0.5f, 4.4f, 0.22f, gold, false, false, false); // down the fold
            Cube(p.x, gy + 6.1f, mz - 1.1f, 1f, 0.8f, 0.2f, C("5ad8ff"), false, true, false);        // sapphire

            // In the obelisk pair at ±8, the base is 0.6 tall, the shaft starts at 0.6 and rises
            // 6.5, and the gold tip sits at 7.1, where the shaft ends.
            foreach (float e in new[] { -8f, 8f })
            {
                Cube(p.x + e, gy, mz - 5f, 1.8f, 0.6f, 1.8f, sand3, true, false, false);
                Cube(p.x + e, gy + 0.6f, mz - 5f, 1.1f, 6.5f, 1.1f, sand, true, false, false);
                Cube(p.x + e, gy + 7.1f, mz - 5f, 0.7f, 0.9f, 0.7f, gold, true, true, false);
            }
            // Short pillars at ±3.6 stack a gold band at 1.3 and a palm top at 1.6, each starting
            // where the block below it ends.
            foreach (float e in new[] { -3.6f, 3.6f })
            {
                Cube(p.x + e, gy, mz - V, 0.9f, 1.3f, 0.9f, sand3, true, false, false);
                Cube(p.x + e, gy + 1.3f, mz - V, 1.1f, 0.3f, 1.1f, gold, true, false, false);
                Cube(p.x + e, gy + 1.6f, mz - V, 0.6f, 0.7f, 0.6f, palm, false, true, false);
            }
        }

        /// <summary>
        /// The mound is centred 6.5 toward +z, so the doorway plane vz = fz - 6.5 falls on the
        /// entrance's own z.
        /// </summary>
        private void BuildCaveMouth(Vector3 p, Zone z)
        {
            float gy = p.y;
            // Forest and Swamp have their own palettes, and every other zone, Meadow included,
            // takes the grey default.
            Color rock, rock2, glow, light; switch (z)
            {
                case Zone.Forest: rock = C("3a2e46"); rock2 = C("2e2538"); glow = C("26a94a"); light = C("b48aff"); break;
                case Zone.Swamp:  rock = C("2f3a30"); rock2 = C("24301f"); glow = C("6affb0"); light = C("6affb0"); break;
                default:          rock = C("7a7268"); rock2 = C("625b52"); glow = C("5fae4a"); light = C("5fae4a"); break;
            }
            var deep = C("0a0808");
            float fz = p.z + 6.5f;  // jagged mouth: cornice, chunks, boulders
            // The tiers stack on each other: the first starts at gy - 0.4 and is 4.2 tall, so its
            // top is at 3.8, where the second starts. The next tops follow at 3.8 + 3.2 = 7 and 7
            // + 2.4 = 9.4, and the glow trims sit at those same heights.
            Cube(p.x,        gy - 0.4f, fz, 17f, 4.2f, 13f, rock, true, false, false);
            Cube(p.x - 1.2f, gy + 3.8f, fz + 0.6f, 13f, 3.2f, 10.5f, rock2, true, false, false);
            Cube(p.x + 0.8f, gy + 7f,   fz + 1f,   8.5f, 2.4f, 7.5f, rock, true, false, false);
            Cube(p.x - 0.6f, gy + 9.4f, fz + 1.3f, 4.5f, 1.4f, 4.2f, rock2, true, false, false);
            Cube(p.x + 6.5f, gy - 0.3f, fz - 2.5f, 4f, 3f, 5f, rock2, true, false, false);
            Cube(p.x - 7f,   gy - 0.3f, fz - 1.8f, 3.6f, 2.4f, 4.6f, rock, true, false, false);
            Cube(p.x,        gy + 3.8f, fz - 0.2f, 16.6f, 0.3f, 12.4f, Sw(glow, 0.05f), false, false, false);
            Cube(p.x - 1.2f, gy + 7f,   fz + 0.5f, 12.6f, 0.3f, 10f, Sw(glow, 0.05f), false, false, false);
            Cube(p.x + 0.8f, gy + 9.4f, fz + 0.9f, 8.2f, 0.25f, 7.2f, Sw(glow, 0.05f), false, false, false);
            // doorway between wall jambs, under a lintel
            float vz = fz - 6.5f;
            // The doorway is a dark panel with a lintel at 4.4 and jambs at ±2.7, topped by a face
            // blended 55% toward deep.
            Cube(p.x, gy, vz - 0.05f, 4.6f, 4.4f, 0.1f, deep, false, false, false);
            Cube(p.x, gy + 4.4f, vz - 0.3f, 6.2f, 0.9f, 0.7f, rock2, false, false, false);
            foreach (float jx in new[] { -2.7f, 2.7f })
                Cube(p.x + jx, gy, vz - 0.3f, 1.1f, 4.6f, 0.8f, rock2, false, false, false);
            Cube(p.x, gy + 0.05f, vz - 0.12f, 3.8f, 3.6f, 0.04f, Color.Lerp(light, deep, 0.55f), false, true, false);
            // Meadow adds marble jambs, lamps, seven 1 m steps, a plinth and a scattered ring. Its
            // return skips the totems further down.
            if (z == Zone.Meadow)
            {
                var marble = C("d8cfe0"); var pine = C("6a4426"); var shrub = C("26a94a");
                foreach (float jx in new[] { -2.1f, 2.1f })
                    Cube(p.x + jx, gy, vz - 0.8f, 0.45f, 4.2f, 0.45f, marble, true, false, false); // jambs
                Cube(p.x, gy + 4.2f, vz - 0.8f, 5.2f, 0.5f, 0.55f, pine, true, false, false);
                foreach (float jx in new[] { -2.1f, 2.1f })
                {
                    Cube(p.x + jx, gy + 3f, vz - 1.2f, 0.4f, 0.55f, 0.4f, C("3a3030"), false, false, false);
                    Cube(p.x + jx, gy + 3.05f, vz - 1.2f, 0.28f, 0.42f, 0.28f, C("ffffff"), false, true, false);
                }
                for (int s = 0; s < 7; s++)                                                           // steps
                {
                    float zz = vz - 1.4f - s * 1f;
                    Cube(p.x, gy, zz, 2.2f, 0.12f, 0.3f, pine, false, false, false);
                    foreach (float jx in new[] { -0.75f, 0.75f })
                        Cube(p.x + jx, gy + 0.12f, zz, 0.12f, 0.1f, 1f, shrub, false, false, false);
                }
                Cube(p.x, gy + 0.25f, vz - 6.2f, 1.6f, 0.9f, 1.1f, pine, true, false, false);         // plinth
                Cube(p.x - 0.2f, gy + 1.15f, vz - 6.2f, 1f, 0.3f, 0.7f, C("d08a4a"), false, true, false); // reliquary
                // Ten small blocks lie on an ellipse, with an angle of c * 0.9 radians and an x
                // radius of 8, 9 or 10 set by c % 3. The z radius is 3, and the blocks alternate
                // between two colours.
                for (int c = 0; c < 10; c++)
                {
                    float a = c * 0.9f;
                    Cube(p.x + Mathf.Cos(a) * (8f + c % 3), gy, vz - 2f + Mathf.Sin(a) * 3f, 0.3f, 0.35f, 0.3f, c % 2 == 0 ? C("ffe36a") : C("ff8ac8"), false, false, false);
                }

                return;
            }
            // Forest also returns after its extras, so the totems and footprints go only to zones
            // that are neither Meadow nor Forest, such as Swamp.
            if (z == Zone.Forest)
            {
                // mineshaft frame, skulls with cobwebs, hanging roots
                var beam = C("4a3020"); var bone = C("d8cfe0");
                // Seven beams sit 0.7 apart starting at -2.1. Depending on b % 3, each is raised
                // by 0, 0.5 or 1 and shortened by the same amount, so every beam top ends at 4.4,
                // the lintel height.
                for (int b = 0; b < 7; b++)
                    Cube(p.x - 2.1f + b * 0.7f, gy + 2.2f + (b % 3) * 0.5f, vz - 0.45f, 0.18f, 2.2f - (b % 3) * 0.5f, 0.18f, beam, false, false, false);
                foreach (float wx in new[] { -4.2f, 3.8f, -6.3f, 5.6f })
                {
                    Cube(p.x + wx, gy, vz - 1.4f, 0.3f, 1.1f, 0.3f, bone, false, false, false);           // skull
                    Cube(p.x + wx, gy + 1.1f, vz - 1.4f, 1.3f, 0.35f, 1.3f, light, false, true, false);   // cobweb puff
                }
                {
                    var ash = C("52626a");
                    Cube(p.x + 1.4f, gy, vz - 2.4f, 0.5f, 0.45f, 0.45f, ash, false, false, false);        // pauldron
                    Cube(p.x - 1.7f, gy, vz - 3.1f, 0.45f, 0.4f, 0.4f, ash, false, false, false);         // bracer
                }
                for (int b = 0; b < 5; b++)
                    Cube(p.x - 3 + b * 1.5f, gy + 4.6f, vz - 0.2f, 0.3f, 1.4f + (b % 2), 0.3f, Sw(C("b97fd1"), 0.4f), false, false, false); // hanging roots
                return;
            }
            // One totem goes on each side at ±6, with a marble shaft, a wide cap at 4.2 and a
            // crown at 5.1.
            foreach (float e in new[] { -6f, 6f })                                                    // marble totems with flame tops
            {
                Cube(p.x + e, gy, vz - 1.6f, 0.7f, 4.2f, 0.7f, C("d8cfe0"), true, false, false);
                Cube(p.x + e, gy + 4.2f, vz - 1.6f, 4.2f, 0.9f, 4.2f, C("c04a7a"), false, false, false);
                Cube(p.x + e, gy + 5.1f, vz - 1.6f, V, 0.5f, V, C("e06a9a"), false, false, false);
                // Four flecks run across each crown, 0.9 apart in x and alternating ±0.9 in z.
                for (int f = 0; f < 4; f++)
                    Cube(p.x + e - 1.4f + f * 0.9f, gy + 5.05f, vz - 1.6f + (f % 2 - 0.5f) * 1.8f, 0.4f, 0.12f, 0.4f, C("ffe0f0"), false, false, false);
            }
            Cube(p.x - 4.6f, gy + 0.02f, vz - 4f, 3f, 0.06f, 2f, light, false, true, false);          // glowing
            Cube(p.x + 4.4f, gy + 0.02f, vz - 3.2f, 2f, 0.06f, 1.6f, light, false, true, false);      // footprints inside
        }

        // ---- iceberg & crypt masks ----
        private void BuildIceCave(Vector3 p)
        {
            // The iceberg mound mirrors the cave mouth: tiers 4.6, 3.4 and 2.6 tall start at -0.4,
            // 4.2 and 7.6, with a small peak at 10.2.
            float gy = p.y;
            var ice = C("bfe6ff"); var ice2 = C("9ad0ee"); var ice3 = C("7fb0d4"); var rock = C("3a4a5e");
            var deep = C("08121c"); var glow = C("8fe8ff"); var frost = C("e8f4ff");
            float fz = p.z + 6.5f;
            Cube(p.x,       gy - 0.4f, fz, 17f, 4.6f, 13f, rock, true, false, false);
            Cube(p.x - 1f,  gy + 4.2f, fz + 0.7f, 13f, 3.4f, 10.5f, ice, true, false, false);
            Cube(p.x + 0.6f, gy + 7.6f, fz + 1.1f, 8.5f, 2.6f, 7.5f, ice2, true, false, false);
            Cube(p.x + 0.2f, gy + 10.2f, fz + 1.4f, 4f, 1.6f, 4f, ice, true, false, false);
            Cube(p.x + 6.4f, gy - 0.3f, fz - 2.2f, 4f, 3.2f, 5f, ice, true, false, false);
            Cube(p.x - 6.8f, gy - 0.3f, fz - 1.6f, 3.8f, 2.6f, 4.6f, ice2, true, false, false);
            Cube(p.x,       gy + 4.2f, fz - 0.2f, 16.8f, 0.35f, 12.6f, frost, false, false, false);
            Cube(p.x - 1f,  gy + 7.6f, fz + 0.5f, 12.8f, 0.35f, 10.2f, frost, false, false, false); // frost rime
            // vault: lit doorway under an ice arch hung with icicles
            float vz = fz - 6.5f;
            Cube(p.x, gy, vz - 0.05f, 4.8f, 4.6f, 0.1f, deep, false, false, false);
            Cube(p.x, gy + 0.05f, vz - 0.12f, 4f, 3.8f, 0.04f, Color.Lerp(glow, deep, 0.45f), false, true, false);
            Cube(p.x, gy + 4.6f, vz - 0.35f, 6.6f, 1f, 0.8f, ice3, false, false, false);
            foreach (float jx in new[] { -2.8f, 2.8f })
                Cube(p.x + jx, gy, vz - 0.35f, 1.2f, 4.8f, 0.9f, ice3, false, false, false);
            // Eleven icicles, spaced 0.6 apart from -3 to +3, hang from the lintel's underside at
            // 4.6, because each starts at 4.6 - h and is h tall. Here h = 0.8 + (i * 7 % 5) *
            // 0.32, which gives 0.8, 1.44, 2.08 and 1.12 for i = 0 to 3.
            for (int i = 0; i < 11; i++)
            {
                float ix = -3f + i * 0.6f, h = 0.8f + (i * 7 % 5) * 0.32f;
                Cube(p.x + ix, gy + 4.6f - h, vz - 0.6f, 0.3f, h, 0.3f, i % 2 == 0 ? ice2 : ice, false, false, false);
                Cube(p.x + ix, gy + 4.6f - h - 0.35f, vz - 0.6f, 0.14f, 0.35f, 0.14f, ice2, false, false, false);
            }
            // The spires sit on a ring whose radius is 9.5, 11.1 or 12.7, with z squashed by 0.8.
            // Points with iz above 4 are dropped, and each spire stacks three blocks at 0, 0.55h
            // and 0.9h.
            for (int i = 0; i < 14; i++)                                           // pale crystal spires crowd the boulders
            {
                float a = i / 14f * Mathf.PI * 2f, rr = 9.5f + (i % 3) * 1.6f;
                float ix = Mathf.Cos(a) * rr, iz = Mathf.Sin(a) * rr * 0.8f;
                if (iz > 4f) continue;
                float h = 1.5f + (i % 4) * 0.9f;
                Cube(p.x + ix, gy, vz - 2f + iz, 0.9f, h * 0.55f, 0.9f, ice, true, false, false);
                Cube(p.x + ix, gy + h * 0.55f, vz - 2f + iz, 0.55f, h * 0.35f, 0.55f, ice2, false, false, false);
                Cube(p.x + ix, gy + h * 0.9f, vz - 2f + iz, 0.25f, h * 0.25f, 0.25f, ice2, false, false, false);
            }
            // Each of the three glow spots pairs a tall block with a shorter one offset 0.5 and
            // 0.3 from it.
            foreach (var fp in new[] { new Vector2(-4.3f, -1.2f), new Vector2(4.6f, -1.6f), new Vector2(-3.2f, -4.4f) })
            {
                Cube(p.x + fp.x, gy, vz + fp.y, 0.6f, 1.8f, 0.6f, glow, false, true, false);
                Cube(p.x + fp.x + 0.5f, gy, vz + fp.y + 0.3f, 0.4f, 1.1f, 0.4f, glow, false, true, false);
            }

        }

        /// <summary>
        /// The crypt's terrace and cliff centre on fz = p.z + 4, and the doorway plane cz sits 0.5
        /// in front of that.
        /// </summary>
        private void BuildCrypt(Vector3 p)
        {
            float gy = p.y;
            var slate = C("6a6670"); var slate2 = C("807c88"); var stone = C("3a3640");
            var deep = C("08080c"); var spirit = C("9ab8ff"); var gold = C("f2c84a");
            float fz = p.z + 4;
            Cube(p.x, gy - 0.3f, fz, 12f, 0.6f, 11f, stone, true, false, false);            // terrace ground
            Cube(p.x, gy, fz + 2.5f, 9f, 5.5f, 6f, slate, true, false, false);              // cliff block
            Cube(p.x, gy + 5.5f, fz + 2.5f, 9.6f, 0.6f, 6.6f, slate2, true, false, false);  //   + notched brow
            Cube(p.x, gy + 6.1f, fz + 2.5f, 6f, 1.2f, 4f, slate, true, false, false);
            Cube(p.x, gy + 7.3f, fz + 2.5f, 2.4f, 1.4f, 1.4f, slate2, true, false, false);

            // the cave: lintel-and-jamb arch, painted face, void behind
            float cz = fz - 0.5f;
            // The dark void comes first, then a face blended 50% toward deep, then a lintel at 4.2
            // on jambs at ±1.9.
            Cube(p.x, gy, cz - 0.05f, 3.4f, 4.2f, 0.1f, deep, false, false, false);
            Cube(p.x, gy + 0.05f, cz - 0.12f, 2.8f, 3.6f, 0.04f, Color.Lerp(spirit, deep, 0.5f), false, true, false);
            Cube(p.x, gy + 4.2f, cz - 0.2f, 4.4f, 0.6f, 0.4f, slate2, false, false, false);
            foreach (float jx in new[] { -1.9f, 1.9f })
                Cube(p.x + jx, gy, cz - 0.2f, 0.6f, 4.2f, 0.4f, slate2, false, false, false);

            // steps down into the vault
            for (int r = 0; r < 4; r++)
                Cube(p.x, gy - 0.05f - r * 0.12f, cz - 1.2f - r * 0.8f, 3.4f, 0.1f, 0.8f, r % 2 == 0 ? slate2 : slate, false, false, false);

            // ancestor stones and braziers on the terrace
            foreach (var st in new[] { new Vector3(-5.2f, 4.6f, -1.0f), new Vector3(5.2f, 3.2f, -1.0f), new Vector3(-5.2f, 2.2f, -4.5f), new Vector3(5.2f, 5.4f, -4.5f) })
            {
                // Each Vector3 in this loop packs the x offset, the shaft height in y and the z
                // offset from cz. The gold block at 0.5 rings the base of the shaft.
                Cube(p.x + st.x, gy, cz + st.z, 1.3f, 0.5f, 1.3f, slate2, true, false, false);     // plinth
                Cube(p.x + st.x, gy + 0.5f, cz + st.z, 0.9f, st.y, 0.9f, slate, true, false, false);
                Cube(p.x + st.x + 0.3f, gy + 0.5f + st.y, cz + st.z, 0.6f, 0.4f, 0.7f, slate2, false, false, false);
                Cube(p.x + st.x, gy + 0.5f, cz + st.z, 0.95f, 0.6f, 0.95f, gold, false, false, false);
            }
            // The braziers at ±3.1 put a spirit-coloured fire on a 1.2-tall stand.
            foreach (float bx in new[] { -3.1f, 3.1f })
            {
                Cube(p.x + bx, gy, cz - 1.2f, 0.7f, 1.2f, 0.7f, stone, true, false, false);
                Cube(p.x + bx, gy + 1.2f, cz - 1.2f, 0.5f, 0.7f, 0.5f, spirit, false, true, false);  // fires
            }
            // The gem hangs at 5.6, over the lintel.
            Cube(p.x, gy + 5.6f, cz - 0.35f, 1f, 1f, 0.2f, C("5ad8ff"), false, false, false);
        }

        // ---- jungle temple mask ----
        private void BuildJungleTemple(Vector3 p)
        {
            // The temple centres 8 toward +z from the entrance.
            float gy = p.y;
            var dirt = C("4a3020"); var dirt2 = C("6a4a2a"); var leaf = C("5fae4a");
            var deep = C("080c08"); var wax = C("e8c56a"); var mana = C("5affc8");
            float fz = p.z + 8;
            // Six terraces, 1.6 tall, have a width of 18 - 2.6t, and the top of the last one is at
            // 6 * 1.6 = 9.6, where the cap begins. The cap is 2.4 tall, so the final slab starts
            // at 12.
            for (int t = 0; t < 6; t++)
            {
                float o = 18f - t * 2.6f;
                Cube(p.x, gy + t * 1.6f, fz, o, 1.6f, o, t % 2 == 0 ? dirt : dirt2, true, false, false);
                Cube(p.x, gy + t * 1.6f + 1.55f, fz, o + 0.04f, 0.08f, o + 0.04f, Sw(leaf, 0.05f), false, false, false);
            }
            Cube(p.x, gy + 9.6f, fz, 4f, 2.4f, 4f, dirt, true, false, false);                   // cap
            Cube(p.x, gy + 12f, fz, 4.6f, 0.5f, 4.6f, dirt2, true, false, false);
            // Each stair step is 1.6 higher and 1.3 further back, starting at fz - 9.
            for (int t = 0; t < 6; t++)                                                          // stair up the front
                Cube(p.x, gy + t * 1.6f, fz - 9f + t * 1.3f, 3.6f, 1.6f, 1.3f, dirt2, true, false, false);
            // the doorway at the foot of the stair
            float tz = fz - 9f;
            // The doorway depth tz = fz - 9 equals p.z - 1, the foot of the stair.
            Cube(p.x, gy, tz - 1.6f, 4.2f, 4f, 1.2f, dirt, true, false, false);
            Cube(p.x, gy + 0.1f, tz - 2.25f, 2.6f, 3.2f, 0.1f, deep, false, false, false);
            Cube(p.x, gy + 0.15f, tz - 2.3f, 2f, 2.6f, 0.04f, Color.Lerp(mana, deep, 0.5f), false, true, false);
            foreach (float vx in new[] { -1.6f, 1.6f })
                Cube(p.x + vx, gy + 2.6f, tz - 2.3f, 0.35f, 0.35f, 0.1f, mana, false, true, false);
            // Nine candles run from ix -7 to +7 with heights cycling 2, 3.4 and 4.8. Each starts
            // at 6 - hh, so every top ends at 6. The z offset grows 0.3 per unit of |ix|, which
            // sets the outer candles at ±7 back by 2.1.
            for (int i = 0; i < 9; i++)                                                          // a candle every 1.75 m
            {
                float ix = -7 + i * 1.75f, hh = 2f + (i % 3) * 1.4f;
                Cube(p.x + ix, gy + 6f - hh, fz - 6.6f + Mathf.Abs(ix) * 0.3f, 0.25f, hh, 0.25f, Sw(wax, 0.35f), false, false, false);
            }
        }
        // ------------------------------------------------------------------
    }
}
