using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldGen
    {
        // =================================================================================================
        // Spatial hashing — spots/chests/veins are bucketed per 256 m square, so the near queries scan a
        // few buckets instead of the whole list. Buckets only ever grow and keep insertion order.
        // =================================================================================================
        static void AddBucket(Dictionary<long, List<int>> b, Vector3 p, int idx)
        {
            // Bucket key is the 256 m square holding the point; FloorDiv rounds toward negative
            // infinity, so x = -1 falls in bucket -1, not 0, and the squares on each side of the
            // origin are the same size.
            long k = Key2(FloorDiv(Mathf.FloorToInt(p.x), 256), FloorDiv(Mathf.FloorToInt(p.z), 256));
            List<int> l;
            if (!b.TryGetValue(k, out l)) b[k] = l = new List<int>();
            l.Add(idx);
        }

        static void Near(Dictionary<long, List<int>> b, Vector3 p, float radius, List<int> into)
        {
            // The output list is cleared first, so one scratch list can be reused across calls
            // without stale indices.
            into.Clear();
            // Every bucket the square of side 2*radius touches is returned whole, so results are a
            // superset that callers must still filter by exact distance; radius 10 at x = 250
            // scans buckets 0 and 1.
            int x0 = FloorDiv(Mathf.FloorToInt(p.x - radius), 256), x1 = FloorDiv(Mathf.FloorToInt(p.x + radius), 256);
            int z0 = FloorDiv(Mathf.FloorToInt(p.z - radius), 256), z1 = FloorDiv(Mathf.FloorToInt(p.z + radius), 256);
            // A spot may appear only once, because AddBucket puts each index into exactly one
            // bucket.
            for (int bz = z0; bz <= z1; bz++) for (int bx = x0; bx <= x1; bx++)
                {
                    List<int> l;
                    if (b.TryGetValue(Key2(bx, bz), out l)) into.AddRange(l);
                }
        }

        /// <summary>
        /// Settlement-marked entries are removed after the bucket scan, so indices stay stable
        /// while their content is hidden from nearby queries.
        /// </summary>
        public void SpotsNear(Vector3 p, float radius, List<int> into) { Near(spotBuckets, p, radius, into); DropMarked(into, settleSpots); }
        public void ChestsNear(Vector3 p, float radius, List<int> into) { Near(chestBuckets, p, radius, into); DropMarked(into, settleChests); }
        public void VeinsNear(Vector3 p, float radius, List<int> into) { Near(veinBuckets, p, radius, into); DropMarked(into, settleVeins); }
        bool GoodSpot(int x, int z, out float h, out Zone zn) { return GoodSpotT(x, z, false, out h, out zn); }

        /// Same check with settlement stamps ignored for its duration; `terr` lets territory islands through.
        bool GoodSpotT(int x, int z, bool terr, out float h, out Zone zn)
        {
            // The previous flag is saved and restored in finally, so a nested call or an exception
            // leaves settlement stamps as the caller had them.
            bool sv = noSettleStamps; noSettleStamps = true;
            try { return GoodSpotCore(x, z, terr, out h, out zn); }
            finally { noSettleStamps = sv; }
        }

        bool GoodSpotCore(int x, int z, bool terr, out float h, out Zone zn)
        {
            if (!terr && realm == 0 && WorldTerritories.IslandAt(x + 0.5f, z + 0.5f) >= 0) { h = 0; zn = Zone.Ocean; return false; } // territory islands only when asked
            byte lot; CellBase(x, z, out h, out zn, out lot);
            if (zn == Zone.Ocean || zn == Zone.Sky) return false;
            // Bit masks on the lot byte: 35 rejects the cell itself for bits 1, 2 and 32, while
            // the neighbour test below uses 34 and so ignores bit 1.
            if ((lot & 35) != 0) return false; // inside a lot / the safe keep / the wall
            float gx = x + 0.5f, gz = z + 0.5f;
            // Keeps a 264 m radius around the world origin empty in the main realm.
            if (realm == 0 && gx * gx + gz * gz < 264f * 264f) return false; // keep the spawn point clear
            if (realm == 0 && InElfCity(gx, gz)) return false; // nothing spawns on the city's floor
            if (realm == 0 && TrainKeep(gx, gz)) return false; // nor under the training hall
            // In realm 1 a spot needs at least 90 m from the nearest capital and 153 m from the
            // centre.
            if (realm == 1) { float cd; NearestCapital(gx, gz, out cd); if (cd < 90f || gx * gx + gz * gz < 153f * 153f) return false; } // keep off the capitals and the center
            for (int i = 0; i < 4; i++)
            {
                // The four orthogonal neighbours in order: +x, -x, +z, -z.
                int nx = x + (i == 0 ? 1 : i == 1 ? -1 : 0), nz = z + (i == 2 ? 1 : i == 3 ? -1 : 0);
                float nh; byte nlot; Zone nzn; CellBase(nx, nz, out nh, out nzn, out nlot);
                // A neighbour more than half a block higher or lower rejects the cell, so only
                // flat ground hosts spawns.
                if ((nlot & 34) != 0 || Mathf.Abs(nh - h) > 0.5f) return false; // keep hunts off walls and steps
            }
            return !NearSpecial(x, z); // don't roll under the special pads
        }

        /// <summary>
        /// Deterministic integer hash of a grid cell and salt; the same (a, b, s) always gives the
        /// same value, so placement repeats exactly across runs and machines. Each feature uses its
        /// own salt to keep its rolls independent.
        /// </summary>
        static uint Mix(int a, int b, int s) { uint h = unchecked((uint)(a * 73856093 ^ b * 19349663 ^ s * 83492791) ^ 0x9E3779B9u); h = (h ^ (h >> 13)) * 0x5bd1e995u; return h ^ (h >> 15); }
        void PlaceSpotsChestsVeins()
        {
            int lim = Half - 8;

            // SPOT BAND. Each row of spot cells is filled in parallel into its own list, and the lists are
            // merged in row order, so the result matches a serial scan of the grid.
            int rows = (2 * lim) / SpotGrid;
            var rowSpots = new List<SpawnSpot>[rows];
            int done = 0;
            // Each row writes only its own slot of rowSpots, so the rows share no list. done is
            // the only shared counter and is bumped with Interlocked.
            System.Threading.Tasks.Parallel.For(0, rows, r =>
            {
                var list = new List<SpawnSpot>();
                int gz = FloorDiv(-lim, SpotGrid) + r;
                for (int gx = FloorDiv(-lim, SpotGrid); gx * SpotGrid < lim; gx++)
                { if (realm == 0 && NearForgotten(gx * SpotGrid + 13f, gz * SpotGrid + 13f)) continue; SpotCell(gx, gz, list); } // Forgotten cells are placed separately below
                rowSpots[r] = list;
                // The spot band accounts for the first 75% of reported progress.
                System.Threading.Interlocked.Increment(ref done); spotProgress = 0.75f * done / rows;
            });
            // Rows are merged in index order, so spawn indices match a serial scan whatever order
            // the threads finished in.
            foreach (var l in rowSpots) if (l != null) spawns.AddRange(l);

            // Grading runs before the Forgotten cells and the bosses are appended, so only the
            // owned grid's natural spots are re-levelled.
            if (realm == 0) GradeZoneLevels();

            // The Forgotten cells are appended after the owned grid.
            if (realm == 0)
            {
                var fk = new List<SpawnSpot>();
                ForgottenCells(SpotGrid, (gx, gz) => SpotCell(gx, gz, fk));
                spawns.AddRange(fk);
            }

            spawns.Add(new SpawnSpot { pos = new Vector3(bossPos.x - 4, bossPos.y, bossPos.z), zone = Zone.Ruins, def = MonsterDefs.BossId, level = 30 + Zones.LevelOffset, count = 1, boss = true, dragon = true });
            foreach (var wb in worldBosses)
                spawns.Add(new SpawnSpot { pos = wb.pos, zone = wb.zone, def = wb.def, level = wb.level, count = 1, boss = true });
            // The colossi get boss spots too.
            foreach (var c in colossi)
                spawns.Add(new SpawnSpot { pos = c.pos, zone = c.zone, def = c.def, level = c.level, count = 1, boss = true });
            // Bucket the spots themselves (after all the appends above) so in-game spawn scans see them too.
            for (int i = 0; i < spawns.Count; i++) AddBucket(spotBuckets, spawns[i].pos, i);

            // CHESTS + VEINS: chests come before veins so veins can keep clear of them.
            for (int gz = FloorDiv(-lim, ChestGrid); gz * ChestGrid < lim; gz++)
            for (int gx = FloorDiv(-lim, ChestGrid); gx * ChestGrid < lim; gx++)
            { if (realm == 0 && NearForgotten(gx * ChestGrid + 75f, gz * ChestGrid + 75f)) continue; ChestCell(gx, gz); }
            // The Forgotten cells skipped in the loop above are rolled here, so each claimed cell
            // is visited exactly once.
            if (realm == 0) ForgottenCells(ChestGrid, ChestCell);
            spotProgress = 0.85f;
            for (int gz = FloorDiv(-lim, 56); gz * 56 < lim; gz++)
            for (int gx = FloorDiv(-lim, 56); gx * 56 < lim; gx++)
            { if (realm == 0 && NearForgotten(gx * 56 + 28f, gz * 56 + 28f)) continue; VeinCell(gx, gz); }
            if (realm == 0) ForgottenCells(56, VeinCell);
            ReserveOpenSlots();
            PlaceLumberTrees();
            PlaceTerritoryResources();
            MarkSettlementItems();
            spotProgress = 1;
        }

        // Every cell of the given grid within FKOuter of the Forgotten center that NearForgotten claims,
        // below the land bound.
        void ForgottenCells(int grid, System.Action<int, int> cell)
        {
            // The bounds are rounded outward (floor below, ceil above), so every cell touched by
            // the FKOuter square is tested.
            int x0 = FloorDiv(Mathf.FloorToInt(FKC.x - FKOuter), grid), x1 = FloorDiv(Mathf.CeilToInt(FKC.x + FKOuter), grid);
            int z0 = FloorDiv(Mathf.FloorToInt(FKC.y - FKOuter), grid), z1 = FloorDiv(Mathf.CeilToInt(FKC.y + FKOuter), grid);
            int lim = Half - 8;
            for (int gz = z0; gz <= z1; gz++) for (int gx = x0; gx <= x1; gx++)
                    if (gx * grid < lim && gz * grid < lim && NearForgotten(gx * grid + grid * 0.5f, gz * grid + grid * 0.5f)) cell(gx, gz);
        }

        // each zone's natural population is re-graded along its OWN progress bracket, so enemies get
        // stronger the farther a spot sits within its zone.
        void GradeZoneLevels()
        {
            var prog = new Dictionary<Zone, List<float>>();
            var progOf = new float[spawns.Count];
            for (int i = 0; i < spawns.Count; i++)
            {
                var s = spawns[i];
                // progOf stays 0 for skipped entries; the second pass skips them too, because
                // their zone has no lo entry or they are bosses.
                if (s.boss || s.zone == Zone.Ocean || s.zone == Zone.Forgotten || Zones.Safe(s.zone) || Zones.Max(s.zone) <= 0) continue;
                progOf[i] = Progress(s.pos.x, s.pos.z);
                List<float> l;
                if (!prog.TryGetValue(s.zone, out l)) prog[s.zone] = l = new List<float>();
                l.Add(progOf[i]);
            }
            var lo = new Dictionary<Zone, float>();
            var hi = new Dictionary<Zone, float>();
            foreach (var kv in prog) // 4th/96th percentile per zone
            {
                kv.Value.Sort();
                int n = kv.Value.Count;
                // With n = 50, lo is the 2nd sorted value (index 2) and hi is index 48; the clamp
                // keeps n = 1 at index 0.
                lo[kv.Key] = kv.Value[Mathf.Clamp((int)(n * 0.04f), 0, n - 1)];
                hi[kv.Key] = kv.Value[Mathf.Clamp((int)(n * 0.96f), 0, n - 1)];
            }
            for (int i = 0; i < spawns.Count; i++)
            {
                var s = spawns[i]; float pl, ph;
                if (!lo.TryGetValue(s.zone, out pl) || s.boss) continue;
                ph = hi[s.zone];
                // A zone whose spread is under one unit of progress takes the middle of its range.
                float t = ph > pl + 1f ? Mathf.Clamp01((progOf[i] - pl) / (ph - pl)) : 0.5f;
                // With no level offset, Meadow always starts at level 1 whatever its zone minimum
                // says.
                int zmin = s.zone == Zone.Meadow && Zones.LevelOffset == 0 ? 1 : Zones.Min(s.zone), zmax = Zones.Max(s.zone);
                var h = (uint)(Mathf.FloorToInt(s.pos.x) * 73856093 ^ Mathf.FloorToInt(s.pos.z) * 19349663);
                // h % 3 adds -0.5, 0 or +0.5, taken from the floored position, so the same spot
                // always gets the same jitter.
                float v = Mathf.Lerp(zmin, zmax, t) + (h % 3) * 0.5f - 0.5f; // steady climb along the bracket + ±0.5 noise
                var d = MonsterDefs.Get(s.def);
                // The elite +2 is added after the clamp, so elites can sit up to two levels above
                // the zone maximum.
                int lv = Mathf.Clamp(Mathf.RoundToInt(v), zmin, zmax) + (d != null && d.elite ? 2 : 0);

                // The elven band gets its own bracket where it reaches higher than the zone's.
                int bmin, bmax; float bt;
                if (ElfBand(s.pos.x, s.pos.z, out bmin, out bmax, out bt) && bmax > zmax)
                    lv = Mathf.Clamp(Mathf.RoundToInt(Mathf.Lerp(bmin, bmax, bt) + (h % 3) * 0.5f - 0.5f), bmin, bmax) + (d != null && d.elite ? 2 : 0);

                // Levels are never below 1.
                s.level = Mathf.Max(1, lv);
                spawns[i] = s;
            }
        }

        // One spawn roll per spot cell.
        void SpotCell(int gx, int gz, List<SpawnSpot> list)
        {
            // The spot lands 3 to 22 blocks into its cell, so neighbouring spots stay apart.
            var x = gx * SpotGrid + 3 + (int)(Mix(gx, gz, 1) % 20);
            var z = gz * SpotGrid + 3 + (int)(Mix(gx, gz, 2) % 20);
            if (!InWorld(x, z) || realm == 0 && OpenSea(x + 0.5f, z + 0.5f)) return;
            var hv = Mix(gx, gz, 3);
            if (!GoodSpot(x, z, out var h, out var zn)) return;
            if (zn == Zone.Forgotten && ForgottenNoSpawn(x + 0.5f, z + 0.5f)) return;
            float fill = zn == Zone.Ocean ? 0.4f : zn == Zone.Volcano || zn == Zone.Crystal ? 0.6f : zn == Zone.Swamp || zn == Zone.Ice || zn == Zone.Pirate ? 0.7f : zn == Zone.Meadow || zn == Zone.Forest ? 0.96f : zn == Zone.Forgotten ? 0.55f : 0.82f; // share of cells that get a spawn, by zone
            // The low 16 bits decide whether a spot exists and the high 16 bits pick the monster,
            // so the two choices don't track each other.
            if ((hv & 0xFFFF) / 65536f >= fill) return;
            var pool = MonsterDefs.ForZone(zn);
            if (pool == null || pool.Count == 0) return;
            var def = pool[(int)((hv >> 16) % (uint)pool.Count)];
            var elites = MonsterDefs.ElitesFor(zn);
            var ev = Mix(gx, gz, 4);
            if (elites != null && elites.Count > 0 && (ev % 100) < 6) // rare (~6%): an elite
                def = elites[(int)((ev >> 8) % (uint)elites.Count)];

            // The elven band keeps its theme: most monsters there come from the elven pack, with its
            // elites now and then.
            if (realm == 0 && zn != Zone.Ocean && MonsterDefs.ElfValley.Count > 0 && ElfBand(x + 0.5f, z + 0.5f, out var bmin, out _, out _))
            {
                uint hf = Mix(gx, gz, 6);
                if ((hf % 100) < 70) def = MonsterDefs.ElfValley[(int)((hf >> 8) % (uint)MonsterDefs.ElfValley.Count)];
                // Reuses ev, so a cell that rolled a zone elite rolls an elven elite instead when
                // the pack has any.
                if (MonsterDefs.ElfValleyElites.Count > 0 && (ev % 100) < 6) def = MonsterDefs.ElfValleyElites[(int)((ev >> 8) % (uint)MonsterDefs.ElfValleyElites.Count)];
            }

            // level inside the monster's own range, clamped to the zone's.
            int lo = Mathf.Max(def.lvMin + Zones.LevelOffset, Zones.Min(zn)), hi = Mathf.Min(def.lvMax + Zones.LevelOffset, Zones.Max(zn));
            if (realm == 1) { lo = Zones.Min(zn); hi = Zones.Max(zn); } // the Sky Realm pins the zone's own level band
            // When the monster's range and the zone's range don't overlap, the level falls back to
            // lo.
            if (hi < lo) hi = lo;
            var lv = Mix(gx, gz, 5);
            int level = lo + (int)(lv % (uint)(hi - lo + 1));
            if (realm == 0 && zn != Zone.Ocean && zn != Zone.Forgotten)
            {
                float prog = Mathf.Clamp01(Mathf.InverseLerp(300f, 12500f, Progress(x, z)));
                // que runs from 1 at progress 0 to 30 at full progress, plus 0 to 2 from the hash
                // bits.
                float que = 1 + Mathf.Pow(prog, 1.15f) * 29f + ((lv >> 12) % 3);               // fresh spawn 1-3, cap L30
                // Below 35% progress the level is que alone; above 85% it is the rolled level; in
                // between, a smooth blend of the two.
                float drown = Mathf.SmoothStep(0, 1, Mathf.InverseLerp(0.35f, 0.85f, prog)); // blend toward the rolled level further out
                level = Mathf.Max(1, Mathf.RoundToInt(Mathf.Lerp(que, level, drown)) + (def.elite ? 2 : 0));
            }
            list.Add(new SpawnSpot
            {
                pos = new Vector3(x + 0.5f, h, z + 0.5f),
                zone = zn,
                def = def.id,
                level = level,
                count = def.packMin + (int)((lv >> 8) % (uint)(def.packMax - def.packMin + 1)) + (!def.elite && (zn == Zone.Meadow || zn == Zone.Forest) ? 2 : 0),
            });
        }

        // chests rest on the surface; about a third of good cells hold one
        void ChestCell(int gx, int gz)
        {
            var x = gx * ChestGrid + 10 + (int)(Mix(gx, gz, 11) % 130);
            var z = gz * ChestGrid + 10 + (int)(Mix(gx, gz, 12) % 130);
            if (!InWorld(x, z) || realm == 0 && OpenSea(x + 0.5f, z + 0.5f)) return;
            var h = (Mix(gx, gz, 13) & 0xFFFF) / 65536f;
            // This early cut at 0.5 skips the GoodSpot cost for half of all cells; land keeps only
            // h ≤ 0.33.
            if (h > 0.5f) return;
            if (!GoodSpot(x, z, out var y, out var zn)) return;
            if (h > (zn == Zone.Ocean ? 0.5f : 0.33f)) return;
            // The bucket uses the corner, while the stored chest sits at the cell centre; both
            // fall in the same 256 m square.
            AddBucket(chestBuckets, new Vector3(x, 0, z), chests.Count);
            chests.Add(new Vector3(x + 0.5f, y, z + 0.5f));
            chestZones.Add(zn);
        }

        void VeinCell(int gx, int gz) { VeinCellT(gx, gz, false); }

        // `terr` lets territory land host a vein; such a cell must then lie on a territory island.
        void VeinCellT(int gx, int gz, bool terr)
        {
            var x = gx * 56 + 6 + (int)(Mix(gx, gz, 21) % 44);
            var z = gz * 56 + 6 + (int)(Mix(gx, gz, 22) % 44);
            if (!InWorld(x, z) || realm == 0 && OpenSea(x + 0.5f, z + 0.5f)) return;
            if (terr && WorldTerritories.IslandAt(x + 0.5f, z + 0.5f) < 0) return;
            if ((Mix(gx, gz, 23) & 0xFFFF) / 65536f > 0.75f) return;
            if (!GoodSpotT(x, z, terr, out var h, out var zn) || zn == Zone.Ocean) return;
            // keep clear of chests
            bool near = false;
            Near(chestBuckets, new Vector3(x, 0, z), 4f, veinTmp);
            // Rejects a vein within 3 blocks on both axes of any chest. The 4 m query radius
            // covers that box.
            foreach (var i in veinTmp) if (Mathf.Abs(chests[i].x - x) < 3f && Mathf.Abs(chests[i].z - z) < 3f) near = true;
            if (near) return;
            // Seeded from the cell hash, so the ore choice repeats on every run.
            var r = new System.Random((int)Mix(gx, gz, 24));
            AddBucket(veinBuckets, new Vector3(x, 0, z), veins.Count);
            veins.Add(new Vein { pos = new Vector3(x + 0.5f, h, z + 0.5f), mat = OreFor(zn, r), zone = zn });
        }

        public static int OreFor(Zone z, System.Random r)
        {
            switch (z)
            {
                case Zone.Meadow: return 12;
                case Zone.Forest: return r.NextDouble() < 0.6 ? 12 : 13;
                case Zone.Desert: return 13;
                case Zone.Swamp: return r.NextDouble() < 0.6 ? 13 : 14;
                case Zone.Ice: return r.NextDouble() < 0.6 ? 14 : 15;
                case Zone.Ruins: return r.NextDouble() < 0.6 ? 15 : 16;
                case Zone.Jungle: return r.NextDouble() < 0.7 ? 15 : 14;
                case Zone.Volcano: return r.NextDouble() < 0.6 ? 16 : 20;
                case Zone.Crystal: return r.NextDouble() < 0.7 ? 17 : 15;
                case Zone.Pirate: return r.NextDouble() < 0.5 ? 16 : 15;
                case Zone.Forgotten: return r.NextDouble() < 0.65 ? 17 : 18;
                default: return 12;
            }
        }

        // one dungeon entrance per dungeon zone, then one on each big island of such a zone still without one
        void PlaceDungeonEntrances()
        {
            Zone[] kinds = { Zone.Forest, Zone.Desert, Zone.Swamp, Zone.Ice, Zone.Ruins, Zone.Volcano, Zone.Crystal };
            // Main-realm candidates fall within 17000 m of the origin; other realms use coastIn.
            float reach = realm == 0 ? 17000f : coastIn;
            foreach (var zone in kinds)
            {
                for (int i = 0; i < 400000; i++)
                {
                    uint ha = Mix(i, (int)zone, 91), hr = Mix(i, (int)zone, 92);
                    float ang = (ha & 0xFFFF) / 65536f * Mathf.PI * 2f;
                    // The square root of a uniform value spreads samples evenly over the disc's
                    // area instead of crowding the centre.
                    float rad = Mathf.Sqrt((hr & 0xFFFF) / 65536f) * reach;
                    int x = Mathf.FloorToInt(Mathf.Cos(ang) * rad), z = Mathf.FloorToInt(Mathf.Sin(ang) * rad);
                    if (!InWorld(x, z) || ComputeZone(x + 0.5f, z + 0.5f) != zone) continue;
                    if (!GoodSpot(x, z, out var y, out _) || !FlatAround(x, z, 4)) continue;
                    var p = new Vector3(x + 0.5f, y, z + 0.5f);
                    dungeonEntrances.Add(p);
                    dungeonZones.Add(zone);
                    BuildDungeonEntrance(p, zone);
                    // Only the first passing sample is kept; a zone with no valid spot within
                    // 400000 tries gets no entrance.
                    break;
                }
            }
            if (realm == 0)
            {
                foreach (var isle in isles)
                {
                    // Only big isles of a dungeon kind whose zone has no entrance yet; once one is
                    // placed its zone is in dungeonZones, so later isles of that zone are skipped.
                    if (!isle.big || System.Array.IndexOf(kinds, isle.zone) < 0 || dungeonZones.Contains(isle.zone)) continue;
                    Vector2 c = ToWorld(isle.c);
                    for (int i = 0; i < 20000; i++)
                    {
                        uint hv = Mix(i, (int)isle.zone, 93);
                        float ang = (hv & 0xFFFF) / 65536f * Mathf.PI * 2f;
                        // Unlike the disc above, the radius is linear here, so samples gather
                        // toward the island centre, up to 900 m out.
                        float rad = ((hv >> 16) & 0xFFFF) / 65536f * 900f;
                        int x = Mathf.FloorToInt(c.x + Mathf.Cos(ang) * rad), z = Mathf.FloorToInt(c.y + Mathf.Sin(ang) * rad);
                        if (ComputeZone(x + 0.5f, z + 0.5f) != isle.zone) continue;
                        if (!GoodSpot(x, z, out var y, out _) || !FlatAround(x, z, 4)) continue;
                        var p = new Vector3(x + 0.5f, y, z + 0.5f);
                        dungeonEntrances.Add(p);
                        dungeonZones.Add(isle.zone);
                        BuildDungeonEntrance(p, isle.zone);
                        break;
                    }
                }
            }
            if (realm == 0)
            {
                PlaceRaidEntrance(reach);
                PlaceOpenDungeons(reach);
                PlaceExtraRegionSites();
                PlaceIceRaidEntrance(reach);
            }
            FreezeSpecials();
        }

        // the raid entrance sits on flat desert, clear of the boss and of every dungeon entrance
        void PlaceRaidEntrance(float reach)
        {
            for (int i = 0; i < 600000; i++)
            {
                uint ha = Mix(i, 777, 95), hr = Mix(i, 777, 96);
                float ang = (ha & 0xFFFF) / 65536f * Mathf.PI * 2f;
                float rad = Mathf.Sqrt((hr & 0xFFFF) / 65536f) * reach;
                int x = Mathf.FloorToInt(Mathf.Cos(ang) * rad), z = Mathf.FloorToInt(Mathf.Sin(ang) * rad);
                // Four probes (here, 15 ahead, 12 to each side) ensure the whole portal footprint
                // lies in desert.
                if (!InWorld(x, z) || ComputeZone(x + 0.5f, z + 0.5f) != Zone.Desert || ComputeZone(x + 0.5f, z + 15.5f) != Zone.Desert
                    || ComputeZone(x + 12.5f, z + 5.5f) != Zone.Desert || ComputeZone(x - 11.5f, z + 5.5f) != Zone.Desert) continue;
                var at = new Vector2(x, z);
                if (Vector2.Distance(at, new Vector2(bossPos.x, bossPos.z)) < 266f) continue;
                bool clear = true;
                foreach (var e in dungeonEntrances) if (Vector2.Distance(at, new Vector2(e.x, e.z)) < 150f) clear = false;
                // Flatness is checked around z + 5 with radius 11, covering the portal and the
                // entrance building 10 ahead of it.
                if (!clear || !GoodSpot(x, z, out var y, out _) || !FlatAround(x, z + 5, 11)) continue;
                raidEntrance = new Vector3(x + 0.5f, y, z + 0.5f);
                hasRaid = true;
                BuildRaidPortal(raidEntrance);
                BuildRaidEntrance(raidEntrance + new Vector3(0, 0, 10f));
                RaidGrandeur(raidEntrance, C("7affc8"), C("3c3846"), C("4c4858"), C("24202c"), Zone.Ruins);
                // Returns after the first success; if none is found, hasRaid is left untouched.
                return;
            }
        }
    }
}
