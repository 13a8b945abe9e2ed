/*
 * Builds a seeded raid instance out of voxel boxes. A layout pass places a chain of rooms and some
 * side rooms on a coarse slot grid, and a raster pass turns them into a per-tile floor mask and
 * wing map. GenerateRaid runs the whole sequence, then turns that mask into floor and wall boxes,
 * a baked vault ceiling, decorations, meshes, an exit portal and chests. The layout, raster and
 * ceiling steps pass their results through fields (raidRooms, linkFrom, rFloor, rWing, rCeil), so
 * they must run in that order. The colour and ceiling lookups read those arrays afterwards, and
 * the camera ceiling query sets no limit until rCeil exists.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        private void GenerateRaid()
        {
            // The previous instance is torn down first so that the new "Raid" root does not sit
            // beside an old one.
            ClearDungeonInstance();
            dungeonRoot = new GameObject("Raid").transform; dungeonRoot.SetParent(root, false);
            // Progress flags are reset because each raid build reuses the same fields on this
            // component.
            raidCleared = raidChestOpen = raidBossSpawned = false; raidPhaseShown = 0; rdUsed.Clear(); raidAtmos = null;
            rHero = instDiff == 1;
            // The hero values are the normal ones scaled by 1.5 (138/92 and 1242/828).
            rSlotN = rHero ? 138 : 92; rGridN = rHero ? 1242 : 828;
            rPathN = rHero ? PObsidian : 14;
            raidOrigin = RaidOriginOf(raidOwner);
            // The seed mixes owner, raid kind and difficulty, so the same three rebuild the same
            // layout. Every later random draw comes from this one generator in call order,
            // including the decorators and the chest offsets. Adding or removing a draw anywhere
            // earlier shifts everything after it.
            var rng = new System.Random(4242 + (int)(raidOwner % 100000) + raidKind * 7919 + (rHero ? 31337 : 0));
            // seed is a noise offset in 0..100, drawn after the generator is made and before the
            // layout. Floor shading and the vault use it.
            float baseY = CurRaidY, seed = (float)rng.NextDouble() * 100f;
            LayoutRaid(rng);
            RasterizeRaid();

            // floors becomes the RaidGeo mesh and deco the RaidDeco mesh; each is built as a
            // separate batch below.
            var floors = new List<WorldGen.Box>(); var deco = new List<WorldGen.Box>();
            // --- floor plates, wall blocks wherever there is no floor, and a
            // fog band ringing the grid
            void PaveFloor()
            {
                // Each row is scanned left to right and merged into runs. A floor run grows while
                // the next tile is floor with the same shade, and a wall run grows while the next
                // tile is void with the same wall colour. Each run becomes one box instead of one
                // box per tile.
                for (int gz = 0; gz < RN; gz++)
                {
                    int gx = 0;
                    while (gx < RN)
                    {
                        int ci = RI(gx, gz);
                        if (rFloor[ci])
                        {
                            var color = RaidFloorShade(gx, gz, seed);
                            int xe = gx;
                            while (xe + 1 < RN && rFloor[RI(xe + 1, gz)] && RaidFloorShade(xe + 1, gz, seed) == color) xe++;
                            // A run's box reaches one unit past the centres of its first and last
                            // tiles on x and z.
                            var p0 = RW(gx, gz) - new Vector3(1f, 0f, 1f); var p1 = RW(xe, gz) + new Vector3(1f, 0f, 1f);
                            // Floor plates are one unit thick with their top at baseY. The wall
                            // boxes below start at the same depth and rise RWallH above the floor.
                            Add(floors, new Vector3(p0.x, baseY - 1f, p0.z), new Vector3(p1.x, baseY, p1.z), color, true, false);
                            gx = xe + 1;
                        }
                        else
                        {
                            var wc = RaidWallCol(gx, gz); int xe = gx;
                            while (xe + 1 < RN && !rFloor[RI(xe + 1, gz)] && RaidWallCol(xe + 1, gz) == wc) xe++;
                            var p0 = RW(gx, gz) - new Vector3(1f, 0f, 1f); var p1 = RW(xe, gz) + new Vector3(1f, 0f, 1f);
                            Add(floors, new Vector3(p0.x, baseY - 1f, p0.z), new Vector3(p1.x, baseY + RWallH, p1.z), wc, true, false);
                            gx = xe + 1;
                        }
                    }
                }
                var fog = IceRaid ? VoxelFactory.Hex("0c1a2a") : VoxelFactory.Hex("100d14");
                var g0 = RW(0, 0) - new Vector3(1f, 0f, 1f); var g1 = RW(RN - 1, RN - 1) + new Vector3(1f, 0f, 1f);
                // The fog is four slabs, half a unit thick, level with the wall tops and band
                // units wide. The two side slabs cover the full z range including the corners, and
                // the front and back slabs cover only the grid's x range, so the four meet without
                // overlapping.
                float band = rHero ? 1400f : 900f;
                Add(deco, new Vector3(g0.x - band, baseY + RWallH - 0.5f, g0.z - band), new Vector3(g0.x, baseY + RWallH, g1.z + band), fog, false, false);
                Add(deco, new Vector3(g1.x, baseY + RWallH - 0.5f, g0.z - band), new Vector3(g1.x + band, baseY + RWallH, g1.z + band), fog, false, false);
                Add(deco, new Vector3(g0.x, baseY + RWallH - 0.5f, g0.z - band), new Vector3(g1.x, baseY + RWallH, g0.z), fog, false, false);
                Add(deco, new Vector3(g0.x, baseY + RWallH - 0.5f, g1.z), new Vector3(g1.x, baseY + RWallH, g1.z + band), fog, false, false);
            }
            PaveFloor();

            // --- the vault: per-cell ceilings, raised toward each chamber's
            // centre. Built as its own batch.
            var upper = new List<WorldGen.Box>();
            // Besides filling upper, this call allocates and bakes rCeil, which RaidCeilAt and
            // RaidCamCeil read later.
            BuildRaidVaults(upper, seed);

            // --- sculpting: ice raids by the ice decorators, the others by the
            // raid room, hall and corridor decorators
            if (IceRaid) try { foreach (var rm in raidRooms) DecorateIceRoom(rm, rng, floors, deco, upper); } catch (System.Exception ex) { Debug.LogException(ex); }
            if (IceRaid) try { DecorateIceCorridors(rng, floors, deco, upper); } catch (System.Exception ex) { Debug.LogException(ex); }
            if (!IceRaid)
            {
                // These decorators are not wrapped, so an exception here stops the build. They
                // draw from the shared generator in the order room, hall, corridor.
                foreach (var rm in raidRooms) DecorateRaidRoom(rm, rng, floors, deco);
                foreach (var rm in raidRooms) DecorateRaidHall(rm, rng, floors, deco, upper);
                DecorateRaidCorridors(rng, deco);
            }
            dungeonUpper = new GameObject("RaidUpper"); dungeonUpper.transform.SetParent(dungeonRoot, false);
            var litMat = IceRaid ? gen.LitMat : RaidStoneMat();
            // Vault, main geometry and decorations become three separate chunked meshes. Ice raids
            // use the generator's lit material for the first two, and other raids use a stone
            // material.
            WorldGen.BuildBoxMeshChunked(dungeonUpper.transform, "RaidVault", upper, litMat, gen.GlowMat, false, CorruptDonutOuter, true);
            WorldGen.BuildBoxMeshChunked(dungeonRoot, "RaidGeo", floors, litMat, gen.GlowMat, true, CorruptDonutOuter, true);
            WorldGen.BuildBoxMeshChunked(dungeonRoot, "RaidDeco", deco, gen.LitMat, gen.GlowMat, false, CorruptDonutOuter, false);

            // --- the exit in the lobby, and a chest in each branch room
            var lobby = raidRooms[0];
            dungeonStart = lobby.center + new Vector3(0f, 0.2f, -4f);
            // The portal sits hh*2-5 units toward -z from the lobby centre, and dungeonStart sits
            // four units toward -z. The leave callback only acts if inDungeon is still true when
            // the rift finishes.
            MakeDungeonPortal(lobby.center + new Vector3(0f, 0f, -(lobby.hh * 2f - 5f)), VoxelFactory.Hex("63e6ff"),
                IceRaid ? "Sair da Tumba de Gelo" : "Sair das Catacumbas", () => StartRift(() => { if (inDungeon) LeaveDungeon(true); }, RaidRift(raidKind)), null);
            // Each branch room gets one chest. It is offset up to three units on x, placed hh*2-5
            // units toward +z, and uses a level two above CurRaidLevel.
            foreach (var rm in raidRooms)
                if (rm.branch) MakeSmallChest(rm.center + new Vector3((float)rng.NextDouble() * 6f - 3f, 0f, rm.hh * 2f - 5f), CurRaidLevel + 2);

            BuildRaidShrines();

            if (IceRaid) try { DecorateIceAtmos(); } catch (System.Exception ex) { Debug.LogException(ex); }
            if (!IceRaid) DecorateRaidDread();
            BuildRaidMap();
        }

        /// <summary>
        /// Lay out the raid path and its branch rooms on a grid of slots.
        /// `raidRooms` rebuilds each call; each branch room records the path
        /// room it hangs off in `linkFrom`.
        /// </summary>
        private void LayoutRaid(System.Random r)
        {
            raidRooms.Clear();
            // The path is a random walk from the bottom-middle slot that never
            // revisits a slot, until it has exactly RPath rooms; a walk that
            // gets stuck is retried.
            int n = RN / RSlot;
            var dirs = new[] { new Vector2Int(0, 1), new Vector2Int(1, 0), new Vector2Int(-1, 0), new Vector2Int(0, -1) };
            List<Vector2Int> path = null;
            HashSet<Vector2Int> used = null;
            // Up to 400 walks are tried. tryUsed and tryPath are fresh on each attempt, so a dead
            // end leaves nothing behind.
            for (int attempt = 0; attempt < 400 && path == null; attempt++)
            {
                var tryUsed = new HashSet<Vector2Int>(); var tryPath = new List<Vector2Int>();
                // The walk starts at the bottom-middle slot; with n = 9 that is (4, 0).
                var c = new Vector2Int(n / 2, 0);
                tryUsed.Add(c); tryPath.Add(c);
                bool ok = true;
                while (tryPath.Count < RPath)
                {
                    var opts = new List<Vector2Int>();
                    foreach (var d in dirs)
                    {
                        var t = c + d;
                        // Neighbours that are off the grid or already visited are dropped. The
                        // upward one is added three times, so when up, left and right are all free
                        // the walk goes up with a chance of 3/5.
                        if (t.x < 0 || t.y < 0 || t.x >= n || t.y >= n || tryUsed.Contains(t)) continue;
                        opts.Add(t);
                        if (d.y == 1) { opts.Add(t); opts.Add(t); } // bias progress upward
                    }
                    // A walk boxed in by the grid edge and its own trail is abandoned, and the
                    // next attempt starts over.
                    if (opts.Count == 0) { ok = false; break; }
                    c = opts[r.Next(opts.Count)]; tryUsed.Add(c); tryPath.Add(c);
                }
                if (ok) { path = tryPath; used = tryUsed; }
            }
            if (path == null) // improbable: a plain boustrophedon always terminates
            {
                path = new List<Vector2Int>(); used = new HashSet<Vector2Int>();
                for (int i = 0; i < RPath; i++)
                {
                    // The fallback snakes row by row, with even rows running left to right and odd
                    // rows right to left. With n = 9, step 10 gives row 1, colI 1, so column 9-1-1
                    // = 7.
                    int row = i / n, colI = i % n; int col = (row % 2 == 0) ? colI : (n - 1 - colI);
                    var t = new Vector2Int(col, row); path.Add(t); used.Add(t);
                }
            }
            // Mini-boss rooms close the first three wings; the rooms after the
            // last one form the fourth wing up to the boss.
            int wingA = rHero ? 8 : 5, wingB = rHero ? 14 : 9, wingC = rHero ? PStar : 12;
            int k = 0;
            foreach (var c in path)
            {
                var rm = new RaidRoom { c = c, index = k };
                // path.Count equals RPath here, so the boss is the last path room, which
                // raidBossHall reads at the end.
                rm.entrance = k == 0; rm.boss = k == path.Count - 1;
                rm.miniboss = k == wingA || k == wingB || k == wingC;
                rm.wing = k <= wingA ? 0 : (k <= wingB ? 1 : (k <= wingC ? 2 : 3));
                // Chamber sizing: fixed half-sizes for the entrance, boss and
                // mini-boss halls, random ones for the rest.
                if (rHero)
                {
                    if (rm.entrance) { rm.hw = rm.hh = FounderTitle; rm.shape = 0; }
                    else if (rm.boss) { rm.hw = rm.hh = 66; rm.shape = 3; }
                    else if (rm.miniboss) { rm.hw = rm.hh = 54; rm.shape = 2; }
                    else { rm.hw = IceRaidLevel + r.Next(15); rm.hh = IceRaidLevel + r.Next(15); rm.shape = r.Next(3); }
                }
                else
                {
                    if (rm.entrance) { rm.hw = rm.hh = 20; rm.shape = 0; }
                    else if (rm.boss) { rm.hw = rm.hh = 44; rm.shape = 3; }
                    else if (rm.miniboss) { rm.hw = rm.hh = 36; rm.shape = 2; }
                    else { rm.hw = 27 + r.Next(10); rm.hh = 27 + r.Next(10); rm.shape = r.Next(3); }
                }
                raidRooms.Add(rm); k++;
            }
            // Branch rooms: up to six (nine on hero) spurs off path rooms that
            // are not mini-boss halls
            int branches = rHero ? 9 : 6;
            for (int b = 0; b < branches; b++)
            {
                // r.Next(RPath - 3) yields 0..RPath-4, so parents are path rooms 1..RPath-3. The
                // entrance and the last two path rooms never get a branch. Picking a mini-boss
                // uses up the attempt, so fewer branches can result.
                var rm = raidRooms[1 + r.Next(RPath - 3)]; // wing rooms 1..rPath-3 only
                if (rm.miniboss) continue;
                for (int tries = 0; tries < 8; tries++)
                {
                    // Off-grid or used slots (the path or earlier branches) are skipped, so
                    // branches never share a slot. After eight misses this attempt adds no branch.
                    var to = rm.c + dirs[r.Next(4)];
                    if (to.x < 0 || to.y < 0 || to.x >= n || to.y >= n || used.Contains(to)) continue;
                    used.Add(to);
                    int bw = rHero ? FounderTitle + r.Next(8) : PCrystal + r.Next(5), bh = rHero ? FounderTitle + r.Next(8) : PCrystal + r.Next(5);
                    // A branch copies its parent's index and wing, is always diamond-shaped and
                    // starts inactive.
                    raidRooms.Add(new RaidRoom { c = to, index = rm.index, wing = rm.wing, branch = true, hw = bw, hh = bh, shape = 2, active = false });
                    // Parents are appended in the same order as their branches, and RasterizeRaid
                    // pairs linkFrom[j] with room RPath + j, so the two lists must stay in step.
                    linkFrom.Add(rm); break;
                }
            }
            foreach (var rm in raidRooms)
            {
                // slot to tile coordinates, with up to two tiles of seeded
                // jitter off the slot centre (none for the entrance and boss)
                int ox = (rm.boss || rm.entrance) ? 0 : r.Next(5) - 2, oz = (rm.boss || rm.entrance) ? 0 : r.Next(5) - 2;
                // If RSlot were 92, slot (4, 0) with offsets (1, -2) would give tile (368+46+1,
                // 46-2) = (415, 44).
                var cell = new Vector2Int(rm.c.x * RSlot + RSlot / 2 + ox, rm.c.y * RSlot + RSlot / 2 + oz);
                // c changes here from slot to tile coordinates; everything after this reads it as
                // tiles.
                rm.c = cell; rm.center = RW(cell.x, cell.y); rm.center.y = CurRaidY;
            }
            // Index RPath-1 is the boss because the branches were appended after the path.
            raidBossHall = raidRooms[RPath - 1].center;
        }

        /// <summary>
        /// Rasterize the room floors and the L-shaped corridors between them
        /// into rFloor/rWing; a cell keeps the wing of whatever painted it first.
        /// The path rooms are linked in order, each branch room to its path room.
        /// </summary>
        private void RasterizeRaid()
        {
            // Both arrays are reallocated on each call, so tiles from an earlier raid never carry
            // over.
            rFloor = new bool[RN * RN]; rWing = new byte[RN * RN];
            void Set(int x, int z, int wing)
            {
                // A two-tile border always stays void, so the grid edge always paves as wall, and
                // rooms or corridors that reach the edge are clipped rather than written out of
                // range.
                if (x < 2 || z < 2 || x >= RN - 2 || z >= RN - 2) return;
                int i = RI(x, z);
                // rWing stores wing + 1, so 0 means unpainted. Only the first painter sets it, and
                // rooms are painted before corridors, so a corridor crossing a room leaves the
                // room's wing in place.
                if (!rFloor[i]) rWing[i] = (byte)(wing + 1);
                rFloor[i] = true;
            }
            void Corridor(RaidRoom a, RaidRoom b)
            {
                // Each corridor is an L. The horizontal leg runs along row az from ax to bx, the
                // vertical leg along column bx from az to bz, and they meet at (bx, az). Both legs
                // take b's wing.
                int ax = a.c.x, az = a.c.y, bx = b.c.x, bz = b.c.y;
                for (int x = Mathf.Min(ax, bx); x <= Mathf.Max(ax, bx); x++)
                {
                    // ice tunnels wind with their own half-width and offset
                    int w = IceRaid ? IceTunnelW(x, az) + (rHero ? 3 : 0) : (rHero ? 9 : 6);
                    for (int t = -w; t <= w; t++) Set(x, az + t + (IceRaid ? IceTunnelOff(x, az) : 0), b.wing);
                }
                for (int z = Mathf.Min(az, bz); z <= Mathf.Max(az, bz); z++)
                {
                    int w = IceRaid ? IceTunnelW(bx, z) + (rHero ? 3 : 0) : (rHero ? 9 : 6);
                    for (int t = -w; t <= w; t++) Set(bx + t + (IceRaid ? IceTunnelOff(z, bx) : 0), z, b.wing);
                }
            }
            foreach (var rm in raidRooms)
                for (int dz = -rm.hh; dz <= rm.hh; dz++)
                    for (int dx = -rm.hw; dx <= rm.hw; dx++)
                    {
                        bool keep;
                        switch (rm.shape)
                        {
                            // With hw = 30, the vertical arm keeps tiles with |dx| <= 11.
                            case 1: keep = Mathf.Abs(dx) <= rm.hw / 3 + 1 || Mathf.Abs(dz) <= rm.hh / 3 + 1; break; // cross
                            // With hw = hh = 36 the limit is 72-18 = 54, so (30, 24) is kept and
                            // (36, 20), summing to 56, is cut, which clips the corners.
                            case 2: keep = Mathf.Abs(dx) + Mathf.Abs(dz) <= rm.hw + rm.hh - Mathf.Min(rm.hw, rm.hh) / 2; break; // diamond
                            // hw is the radius; hh plays no part in this shape.
                            case 3: keep = dx * dx + dz * dz <= rm.hw * rm.hw; break; // rotunda
                            default: keep = true; break;
                        }
                        // In ice raids every room except the entrance ignores its shape, and
                        // IceCaveInside alone decides.
                        if (IceRaid && !rm.entrance) keep = IceCaveInside(rm, dx, dz);
                        if (keep) Set(rm.c.x + dx, rm.c.y + dz, rm.wing);
                    }
            int onPath = RPath;
            // Path rooms link in sequence, then each branch links to its parent.
            for (int i = 1; i < onPath; i++) Corridor(raidRooms[i - 1], raidRooms[i]);
            for (int i = onPath; i < raidRooms.Count; i++) Corridor(linkFrom[i - onPath], raidRooms[i]);
        }

        /// <summary>
        /// Unpainted tiles read as wing 0.
        /// </summary>
        private int WingAt(int x, int z) { int v = rWing[RI(x, z)] - 1; return v < 0 ? 0 : v; }

        /// <summary>Floor colour by wing (0 corner, 1..3 wings) — a checker with
        /// noise for texture, lighter cells over the noise threshold.</summary>
        private Color RaidFloorCol(int x, int z, float seed)
        {
            if (IceRaid) return IceFloorCol(x, z, seed);
            // The checker alternates every two tiles. Noise sampled at 0.13 per tile above 0.66
            // picks the lighter shade whatever the checker says.
            int w = WingAt(x, z), check = ((x >> 1) + (z >> 1)) & 1;
            bool hi = Mathf.PerlinNoise(x * 0.13f + seed, z * 0.13f + seed * 0.7f) > 0.66f;
            switch (w)
            {
                case 1: return hi ? VoxelFactory.Hex("3b4234") : (check == 0 ? VoxelFactory.Hex("343a30") : VoxelFactory.Hex("2d3229"));
                case 2: return hi ? VoxelFactory.Hex("3a3f52") : (check == 0 ? VoxelFactory.Hex("323748") : VoxelFactory.Hex("2b3040"));
                case 3: return hi ? VoxelFactory.Hex("2a2236") : (check == 0 ? VoxelFactory.Hex("221c2c") : VoxelFactory.Hex("1c1724"));
                default: return hi ? VoxelFactory.Hex("47424c") : (check == 0 ? VoxelFactory.Hex("3d3a44") : VoxelFactory.Hex("35323c"));
            }
        }

        private Color RaidWallCol(int x, int z)
        {
            if (IceRaid) return IceWallCol(x, z);
            int w = -1;
            // The first floor tile found while scanning the 5x5 neighbourhood from (-2,-2) row by
            // row decides the wing. A wall between two wings takes whichever lies first in that
            // order, and a wall with no floor within two tiles gets the dark void colour.
            for (int dz = -2; dz <= 2 && w < 0; dz++)
                for (int dx = -2; dx <= 2 && w < 0; dx++)
                    if (RFl(x + dx, z + dz)) w = WingAt(x + dx, z + dz);
            if (w < 0) return VoxelFactory.Hex("120f16");
            // + binds tighter than &, so this is ((x>>2)+(z>>2))&1, a checker of 4x4 tiles.
            bool hi = ((x >> 2) + (z >> 2) & 1) == 0;
            switch (w)
            {
                case 1: return hi ? VoxelFactory.Hex("444a3e") : VoxelFactory.Hex("3c4237");
                case 2: return hi ? VoxelFactory.Hex("454a5c") : VoxelFactory.Hex("3d4254");
                case 3: return hi ? VoxelFactory.Hex("3a3046") : VoxelFactory.Hex("32293e");
                default: return hi ? VoxelFactory.Hex("504a58") : VoxelFactory.Hex("47424f");
            }
        }

        private static Color RaidLightCol(int wing)
        {
            // Wing 0 and any value outside 1..3 get the warm default; RaidFlameCol does the same.
            switch (wing) { case 1: return VoxelFactory.Hex("b8ff8a"); case 2: return VoxelFactory.Hex("9fd8ff"); case 3: return VoxelFactory.Hex("c89aff"); }
            return VoxelFactory.Hex("ffc87a");
        }

        private static Color RaidFlameCol(int wing)
        {
            switch (wing) { case 1: return VoxelFactory.Hex("9aff5a"); case 2: return VoxelFactory.Hex("7fd8ff"); case 3: return VoxelFactory.Hex("b46bff"); }
            return VoxelFactory.Hex("ffb04a");
        }

        /// <summary>Baked ceiling height over a cell; off the floor, the
        /// default ceiling band.</summary>
        private float RaidCeilAt(int x, int z)
        {
            // Before rCeil is baked, or off the floor, this returns the same default band the
            // vault starts from (21 on hero).
            if (rCeil == null || !RFl(x, z)) return rHero ? 21f : WorldMode.FarCell;
            return rCeil[RI(x, z)];
        }

        /// <summary>
        /// Ceiling height for the camera: the lower of the ceilings over the
        /// player's cell and the camera's cell, less a margin, but never below
        /// GainLife above the raid floor.
        /// </summary>
        private float RaidCamCeil()
        {
            // Infinity means no cap while there is no ceiling data or no player.
            if (rCeil == null || player == null) return float.PositiveInfinity;
            var a = RCell(player.transform.position);
            var b = CameraRig.I != null ? RCell(CameraRig.I.transform.position) : a;
            // If the two ceilings are 30 and 24, the cap is CurRaidY + 22.8 (24 - 1.2), unless
            // GainLife is larger.
            return CurRaidY + Mathf.Max(GainLife, Mathf.Min(RaidCeilAt(a.x, a.y), RaidCeilAt(b.x, b.y)) - 1.2f);
        }

        private void BuildRaidVaults(List<WorldGen.Box> up, float seed)
        {
            float baseY = CurRaidY;
            // Non-floor tiles keep 0, and the floor tiles are set to the band on the next line.
            rCeil = new float[RN * RN];
            float band = rHero ? 21f : WorldMode.FarCell;
            for (int i = 0; i < rCeil.Length; i++) if (rFloor[i]) rCeil[i] = band;
            foreach (var r in raidRooms)
            {
                // Ordinary rooms get a taller peak as they grow. In a normal non-ice raid, hw + hh
                // = 62 adds (62-34)*0.5 = 14 over SvmFogCell. Hero raids use 54 as the base size
                // and 0.55 for ice.
                float pc = IceRaid ? (r.boss ? CorruptCrossL : r.miniboss ? GlHalf : r.entrance ? 22f : 26f + (r.hw + r.hh - 34) * 0.5f) : (r.boss ? CorruptCrossL : r.miniboss ? GlHalf : r.entrance ? WorldMode.SvmFogCell : WorldMode.SvmFogCell + (r.hw + r.hh - 34) * 0.5f);
                if (rHero) pc = IceRaid ? (r.boss ? WorldMode.ExploreRadius : r.miniboss ? 56f : r.entrance ? 32f : WorldMode.LairRSafe + (r.hw + r.hh - 54) * 0.55f) : (r.boss ? 66f : r.miniboss ? 54f : r.entrance ? WorldMode.TrSpeed : WorldMode.TrSpeed + (r.hw + r.hh - 54) * 0.5f);
                int rx = Mathf.CeilToInt(r.hw + 1.5f), rz = Mathf.CeilToInt(r.hh + 1.5f);
                for (int z = Mathf.Max(0, r.c.y - rz); z <= Mathf.Min(RN - 1, r.c.y + rz); z++)
                    for (int x = Mathf.Max(0, r.c.x - rx); x <= Mathf.Min(RN - 1, r.c.x + rx); x++)
                    {
                        int i = RI(x, z); if (!rFloor[i]) continue;
                        // Distances are scaled by half-size + 1.5, and edge is 1 at the centre and
                        // 0 at the rim. Taking the larger axis gives square contours.
                        float dx = Mathf.Abs(x - r.c.x) / (r.hw + 1.5f), dz = Mathf.Abs(z - r.c.y) / (r.hh + 1.5f);
                        if (dx >= 1f || dz >= 1f) continue;
                        float edge = 1f - Mathf.Max(dx, dz);
                        // The rise follows sqrt(min(1, edge*1.7)), so the full peak holds wherever
                        // edge >= 1/1.7 ≈ 0.59, and edge 0.2 gives sqrt(0.34) ≈ 0.58 of the rise.
                        // Keeping the maximum lets overlapping rooms keep the higher vault, and a
                        // peak below band never lowers the ceiling.
                        float cl = band + (pc - band) * Mathf.Sqrt(Mathf.Clamp01(edge * 1.7f));
                        if (cl > rCeil[i]) rCeil[i] = cl;
                    }
            }
            // Rounding to whole units gives the merge below longer runs of equal height.
            for (int i = 0; i < rCeil.Length; i++) if (rFloor[i]) rCeil[i] = Mathf.Round(rCeil[i]);
            // Shoulder wall cells: any void tile with a floor tile within two,
            // so the walls around the vault rise above them.
            var shoulder = new bool[RN * RN];
            for (int z = 0; z < RN; z++) for (int x = 0; x < RN; x++)
            {
                if (rFloor[RI(x, z)]) continue;
                bool nb = false;
                for (int dz = -2; dz <= 2 && !nb; dz++) for (int dx = -2; dx <= 2 && !nb; dx++)
                        nb = RFl(x + dx, z + dz);
                shoulder[RI(x, z)] = nb;
            }
            // Runs of equal ceiling height along a row merge into one box, and
            // runs of equally coloured shoulder cells into one wall block.
            var deep = IceRaid ? VoxelFactory.Hex("2a4a6a") : VoxelFactory.Hex("1d1924");
            for (int z = 0; z < RN; z++)
            {
                int x = 0;
                while (x < RN)
                {
                    int i = RI(x, z);
                    if (rFloor[i])
                    {
                        float ch = rCeil[i];
                        int xe = x;
                        while (xe + 1 < RN && rFloor[RI(xe + 1, z)] && Mathf.Abs(rCeil[RI(xe + 1, z)] - ch) < 0.01f) xe++;
                        var mn = RW(x, z) - new Vector3(1f, 0f, 1f);
                        var mx = RW(xe, z) + new Vector3(1f, 0f, 1f);
                        // The vault colour blends 35% or 47% of the wall colour into the deep
                        // shade, following a 4x4 checker.
                        var vc = Color.Lerp(deep, RaidWallCol(x, z), 0.35f + (((x >> 2) + (z >> 2) & 1) * 0.12f));
                        // Vault slabs are two units thick, with their underside at the baked
                        // ceiling height.
                        up.Add(new WorldGen.Box { min = new Vector3(mn.x, baseY + ch, mn.z), max = new Vector3(mx.x, baseY + ch + 2f, mx.z), col = vc });
                        x = xe + 1;
                    }
                    else if (shoulder[i])
                    {
                        var wc = RaidWallCol(x, z);
                        int xe = x;
                        while (xe + 1 < RN && shoulder[RI(xe + 1, z)] && !rFloor[RI(xe + 1, z)] && RaidWallCol(xe + 1, z) == wc) xe++;
                        var mn = RW(x, z) - new Vector3(1f, 0f, 1f);
                        var mx = RW(xe, z) + new Vector3(1f, 0f, 1f);
                        // Shoulder walls rise from RWallH to wt, which is 35 or 47 for normal
                        // non-ice or ice raids and 56 or 74 on hero, so they reach above the
                        // regular walls. They are darkened by 12%.
                        float wt = rHero ? (IceRaid ? 74f : 56f) : (IceRaid ? 47f : 35f);
                        up.Add(new WorldGen.Box { min = new Vector3(mn.x, baseY + WorldMode.RWallH, mn.z), max = new Vector3(mx.x, baseY + wt, mx.z), col = Color.Lerp(wc, Color.black, 0.12f) });
                        x = xe + 1;
                    }
                    else x++;
                }
            }
        }
    }
}
