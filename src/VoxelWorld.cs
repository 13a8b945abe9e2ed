/*
 * Procedurally builds a square voxel arena under this object: a 32 by 32 tile floor, a two-high
 * wall ring with trim and corner lanterns, four pillars with spinning crystals, and a floating
 * underside of rock. Build must run first, because it fills the tiles and wallTrim lists that the
 * later runtime calls read. Ripple queues entries that Update turns into tile lifts each frame,
 * and SetElectrified swaps trim materials and enables sparks; ResetArena undoes both. The static
 * helpers answer wall-distance queries and defer to Custom when one is set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public class ArenaWall : MonoBehaviour { }  // tag component for collision logic

    /// <summary>Builds the 32x32 voxel arena: patterned floor, walls, corner pillars and a visible underside.</summary>
    public class ArenaBuilder : MonoBehaviour
    {
        /// <summary>
        /// Assigned in Awake, so it refers to the most recently awakened ArenaBuilder.
        /// </summary>
        public static ArenaBuilder I;
        /// <summary>
        /// Half-width of the playable square, which spans -16 to 16 on both x and z.
        /// </summary>
        public const float Half = 16f;

        /// <summary>
        /// Each floor cube's transform and rest height, so ripples can offset tiles and ResetArena
        /// can restore them.
        /// </summary>
        readonly List<Tile> tiles = new List<Tile>();
        readonly List<RippleData> ripples = new List<RippleData>();
        readonly List<Renderer> wallTrim = new List<Renderer>();
        readonly List<Renderer> crystals = new List<Renderer>();
        /// <summary>
        /// Current trim state, compared in SetElectrified so repeated calls don't rebuild
        /// materials.
        /// </summary>
        bool electrified;

        /// <summary>
        /// When non-null, the static distance and direction queries use this map instead of the
        /// square arena.
        /// </summary>
        public static ArenaMapBuild Custom;

        public static readonly Vector3[] PillarPos =
            { new Vector3(-8,0,-8), new Vector3(8,0,-8), new Vector3(-8,0,8), new Vector3(8,0,8) };

        class Tile { public Transform t; public float baseY; }
        struct RippleData { public Vector3 c; public float start, strength, radius; }

        void Awake() { I = this; }

        public void Build()
        {
            var panel = VoxelFactory.Hex("5f5b78");
            var panelB = VoxelFactory.Hex("69658a");
            var frame = VoxelFactory.Hex("7a76a3");
            var glow = VoxelFactory.Hex("63e6ff");
            var moss = VoxelFactory.Hex("5f8a5a");

            var floorPivot = VoxelFactory.Pivot(transform, Vector3.zero, "Floor");
            // n = 16, so x and z run from -16 to 15, giving 1024 tiles with centers from -15.5 to
            // 15.5.
            int n = Mathf.RoundToInt(Half);
            for (int x = -n; x < n; x++)
            {
                for (int z = -n; z < n; z++)
                {
                    // voxel sits with its top face AT y=0 (underfoot) so landing is solid
                    var pos = new Vector3(x + 0.5f, -0.25f, z + 0.5f);
                    float dist = new Vector2(pos.x, pos.z).magnitude;
                    // Checkerboard parity; & 1 still gives parity for negative sums, e.g. x=-16,
                    // z=-15 gives -31, which is odd, so panelB.
                    Color col = ((x + z) & 1) == 0 ? panel : panelB;
                    // Darkens each tile by a random 0 to 8 percent, so shading differs on every
                    // build.
                    col = Color.Lerp(col, Color.black, UnityEngine.Random.Range(0f, 0.08f));
                    bool emissive = false;
                    if (dist < 3.2f && dist > 2.4f) col = frame;              // center ring
                    // Later checks overwrite earlier ones, so the glow strip wins over the ring.
                    // Tile (0.5, 0.5) has |0.5 - 0.2| = 0.3 < 0.6 and so glows.
                    if (Mathf.Abs(pos.x - pos.z * 0.4f) < 0.6f && Mathf.Abs(pos.z) < 1.9f)
                    { col = glow; emissive = true; }                            // diagonal glow strip
                    // With x in -16..15, |x| >= 15 matches x = -16, -15 and 15 (likewise z), and
                    // 30 percent of those tiles turn moss.
                    if (Mathf.Abs(x) >= n - 1 || Mathf.Abs(z) >= n - 1)        // outer rim moss
                        if (UnityEngine.Random.value < 0.3f) col = moss;
                    var t = VoxelFactory.Cube(floorPivot, pos, new Vector3(0.97f, 0.5f, 0.97f), col, emissive, false, false);
                    tiles.Add(new Tile { t = t.transform, baseY = pos.y });
                }
            }
            // One box gives the floor its collision: centered at y -0.5 with height 1, its top
            // face is y = 0, and at 34 wide it reaches under the wall ring.
            var floorCol = new GameObject("FloorCollider").AddComponent<BoxCollider>();
            floorCol.transform.SetParent(transform, false);
            floorCol.center = new Vector3(0, -0.5f, 0);
            floorCol.size = new Vector3(34, 1f, 34);

            BuildWalls();
            foreach (var p in PillarPos) BuildPillar(p);
            BuildUnderside();
        }

        void BuildWalls()
        {
            var wallCol = VoxelFactory.Hex("454158");
            var wallCol2 = VoxelFactory.Hex("4e4a63");
            var cap = VoxelFactory.Hex("d9c48c");
            var pivot = VoxelFactory.Pivot(transform, Vector3.zero, "Walls");
            int n = Mathf.RoundToInt(Half);
            // two voxel layers tall
            for (int i = -n - 1; i <= n; i++)
                for (int side = 0; side < 4; side++)
                {
                    // Sides 0 and 1 are the z = -16.5 and z = 16.5 rows; sides 2 and 3 are the x =
                    // -16.5 and x = 16.5 columns.
                    Vector3 p = side switch
                    {
                        0 => new Vector3(i + 0.5f, 0, -n - 0.5f),
                        1 => new Vector3(i + 0.5f, 0, n + 0.5f),
                        2 => new Vector3(-n - 0.5f, 0, i + 0.5f),
                        _ => new Vector3(n + 0.5f, 0, i + 0.5f),
                    };
                    // The x-side columns skip i = -17 and 16, whose corner cubes the z-side rows
                    // already placed. That leaves 34 + 34 + 32 + 32 = 132 columns, and one trim
                    // renderer each.
                    if (side >= 2 && (i == -n - 1 || i == n)) continue;
                    for (int h = 0; h < 2; h++)
                        VoxelFactory.Cube(pivot, p + Vector3.up * (h + 0.5f), Vector3.one * 0.99f, ((i + h) & 1) == 0 ? wallCol : wallCol2);
                    // Trim sits just above the two cube layers, whose tops are at 2.0. Its
                    // renderer is kept for SetElectrified and the spark effect.
                    var trim = VoxelFactory.Cube(pivot, p + Vector3.up * 2.1f, new Vector3(1f, 0.2f, 1f), cap);
                    wallTrim.Add(trim.GetComponent<Renderer>());
                }

            // Invisible player boundary only. Matches the visible voxel rim and walkable tile plane.
            float inner = Half * 2f + 2f;
            MakeWallCollider(pivot, new Vector3(0, 2.5f, -Half - 0.5f), new Vector3(inner, 5, 1));
            MakeWallCollider(pivot, new Vector3(0, 2.5f, Half + 0.5f), new Vector3(inner, 5, 1));
            MakeWallCollider(pivot, new Vector3(-Half - 0.5f, 2.5f, 0), new Vector3(1, 5, inner));
            MakeWallCollider(pivot, new Vector3(Half + 0.5f, 2.5f, 0), new Vector3(1, 5, inner));

            // lanterns on corners
            foreach (var c in new[] { new Vector3(-1, 0, -1), new Vector3(1, 0, -1), new Vector3(-1, 0, 1), new Vector3(1, 0, 1) })
            {
                // Corner sign times 16.5 lands on the corner wall column, so each 4-high lantern
                // post overlays it.
                var at = new Vector3(c.x * (Half + 0.5f), 0, c.z * (Half + 0.5f));
                for (int h = 0; h < 4; h++)
                    VoxelFactory.Cube(pivot, at + Vector3.up * (h + 0.5f), new Vector3(1.6f, 1, 1.6f), h % 2 == 0 ? wallCol : wallCol2);
                VoxelFactory.Cube(pivot, at + Vector3.up * 4.15f, new Vector3(2f, 0.3f, 2f), VoxelFactory.Hex("b8323a"));
                VoxelFactory.Cube(pivot, at + Vector3.up * 4.5f, new Vector3(1.4f, 0.4f, 1.4f), VoxelFactory.Hex("8f262d"));
                // Negating the corner sign shifts the flame 0.85 toward the arena center, at
                // height 3.3.
                var flame = VoxelFactory.Cube(pivot, at + Vector3.up * 3.3f + new Vector3(-c.x, 0, -c.z) * 0.85f, new Vector3(0.35f, 0.45f, 0.35f), VoxelFactory.Hex("ffc35c"), true);
                flame.AddComponent<Spinner>().speed = new Vector3(0, 30, 0);
                // Parented to the flame so the light follows it.
                var lt = new GameObject("LanternLight").AddComponent<Light>();
                lt.transform.SetParent(flame.transform, false);
                lt.type = LightType.Point;
                lt.range = 7;
                lt.intensity = 1.6f;
                lt.color = VoxelFactory.Hex("ffb35c");
            }
        }

        /// <summary>
        /// Each collider carries ArenaWall, as the pillar colliders do, so collision code can treat
        /// both kinds alike.
        /// </summary>
        static void MakeWallCollider(Transform parent, Vector3 center, Vector3 size)
        {
            var go = new GameObject("WallCollider");
            go.transform.SetParent(parent, false);
            go.transform.localPosition = center;
            var col = go.AddComponent<BoxCollider>();
            col.size = size;
            go.AddComponent<ArenaWall>();
        }

        void BuildPillar(Vector3 at)
        {
            var pivot = VoxelFactory.Pivot(transform, at, "Pillar");
            var c1 = VoxelFactory.Hex("4a4660");
            var c2 = VoxelFactory.Hex("55516e");
            // A 2x2 footprint, three layers high, with cube centers at ±0.5 around the pillar
            // position; colors alternate by x + z + h parity.
            for (int h = 0; h < 3; h++)
                for (int x = 0; x < 2; x++)
                    for (int z = 0; z < 2; z++)
                        VoxelFactory.Cube(pivot, new Vector3(x - .5f, h + .5f, z - .5f), Vector3.one * 0.98f, (x + z + h) % 2 == 0 ? c1 : c2);
            VoxelFactory.Cube(pivot, new Vector3(0, 3.1f, 0), new Vector3(2.2f, .2f, 2.2f), VoxelFactory.Hex("d9c48c"));
            var crystal = VoxelFactory.Cube(pivot, new Vector3(0, 3.9f, 0), new Vector3(.5f, .9f, .5f), VoxelFactory.Hex("63e6ff"), true);
            crystal.transform.localRotation = Quaternion.Euler(0, 45, 0);
            var s = crystal.AddComponent<Spinner>();
            s.speed = new Vector3(0, 60, 0); s.bobAmount = .15f; s.bobSpeed = 2f;
            crystals.Add(crystal.GetComponent<Renderer>());
            // One 2x4x2 box spans y 0 to 4, covering the cubes, the cap at 3.1 and the base of the
            // crystal.
            var col = pivot.gameObject.AddComponent<BoxCollider>();
            col.center = new Vector3(0, 2, 0);
            col.size = new Vector3(2, 4, 2);
            pivot.gameObject.AddComponent<ArenaWall>();
        }

        void BuildUnderside()
        {
            var pivot = VoxelFactory.Pivot(transform, Vector3.zero, "Underside");
            var c1 = VoxelFactory.Hex("4a3f52");
            var c2 = VoxelFactory.Hex("3b3245");
            var moss = VoxelFactory.Hex("4f7d4c");
            // s = 35, slightly wider than the 34-unit wall ring.
            float s = Half * 2 + 3;
            // grass base under the center
            VoxelFactory.Cube(pivot, new Vector3(0, -0.6f, 0), new Vector3(s, .3f, s), moss, false, false, false);
            // tapering chunks
            for (int i = 0; i < 6; i++)
            {
                // Chunks shrink linearly and step down 1.4 each: i=0 is 35 wide at y -1.5, and i=5
                // is 35 * 0.375 = 13.125 wide at y -8.5.
                float size = s * Mathf.Lerp(1f, .25f, i / 6f);
                VoxelFactory.Cube(pivot, new Vector3(UnityEngine.Random.Range(-.6f, .6f), -1.5f - i * 1.4f, UnityEngine.Random.Range(-.6f, .6f)),
                    new Vector3(size, 1.4f, size), i % 2 == 0 ? c1 : c2, false, false, false);
            }
            // jagged rock shards around the sides so it reads as floating in space
            for (int i = 0; i < 14; i++)
            {
                float ang = UnityEngine.Random.value * Mathf.PI * 2f;
                // A radius of 20 to 28 keeps the shards outside the ±16 playfield on every side.
                float dist = UnityEngine.Random.Range(20f, 28f);
                var p = new Vector3(Mathf.Cos(ang) * dist, UnityEngine.Random.Range(-8f, -1f), Mathf.Sin(ang) * dist);
                var rock = VoxelFactory.Cube(pivot, p, Vector3.one * UnityEngine.Random.Range(.6f, 1.8f), UnityEngine.Random.value < .5f ? c1 : c2, false, false, false);
                // The moss cap is a child of the rock, so it spins and bobs with it.
                VoxelFactory.Cube(rock.transform, new Vector3(0, .55f, 0), new Vector3(1f, .15f, 1f), moss, false, false, false);
                var sp = rock.AddComponent<Spinner>();
                sp.speed = new Vector3(0, UnityEngine.Random.Range(-15f, 15f), 0);
                sp.bobAmount = UnityEngine.Random.Range(.2f, .6f);
                sp.bobSpeed = UnityEngine.Random.Range(.5f, 1.2f);
            }
        }

        public void Ripple(Vector3 center, float radius, float strength)
        {
            // While NetSync is recording, the center, radius and strength are also written as a
            // Ripple event before the local queue entry.
            if (NetSync.Recording)
            {
                var w = NetSync.Ev(EvOp.Ripple); w.W(center); w.Write(radius); w.Write(strength);
            }
            ripples.Add(new RippleData { c = center, start = Time.time, strength = strength, radius = radius });
        }

        public void SetElectrified(bool on)
        {
            if (on == electrified) return;
            electrified = on;
            // On uses an unlit material in the storm bolt color; off restores the lit cap color
            // the trim was built with.
            var col = on ? Storm.BoltColor : VoxelFactory.Hex("d9c48c");
            foreach (var r in wallTrim)
                if (r) r.sharedMaterial = on ? VoxelFactory.Unlit(col) : VoxelFactory.Lit(col);
        }

        public void ResetArena()
        {
            ripples.Clear();
            // Snaps every tile straight back to its rest height, since clearing the list alone
            // would leave tiles mid-lift.
            foreach (var t in tiles) { var p = t.t.localPosition; p.y = t.baseY; t.t.localPosition = p; }
            SetElectrified(false);
        }

        void Update()
        {
            // Purely visual -> runs in the local net scope
            using (NetSync.Local()) { UpdateVisuals(); }
        }

        void UpdateVisuals()
        {
            // ripple animation: deform top face tiles as an expanding ring with spring back
            if (ripples.Count > 0)
            {
                // Ripples expire 1.2 s after they start; removal runs backwards so indices stay
                // valid.
                float now = Time.time;
                for (int i = ripples.Count - 1; i >= 0; i--)
                    if (now - ripples[i].start > 1.2f) ripples.RemoveAt(i);

                foreach (var t in tiles)
                {
                    // Every tile restarts at its rest height each frame, and the contributions of
                    // all active ripples add together. A frame whose list has just emptied
                    // therefore still returns the tiles to rest.
                    float y = t.baseY;
                    var wp = t.t.localPosition;
                    foreach (var r in ripples)
                    {
                        float age = now - r.start;
                        // The ring moves out at 16 units per second, reaching 19.2 by expiry. A
                        // ripple only reaches tiles within its radius.
                        float ringR = age * Half; // travels outward
                        float d = Vector2.Distance(new Vector2(wp.x, wp.z), new Vector2(r.c.x, r.c.z));
                        if (d > r.radius) continue;
                        // Lift falls linearly from full on the ring to zero 1.4 units away. With
                        // age 0.5, ringR = 8, and a tile at d = 8.7 gets onRing 0.5 and amp 0.583
                        // * strength, so it lifts 0.29 * strength.
                        float onRing = 1f - Mathf.Abs(d - ringR) / 1.4f;
                        if (onRing <= 0) continue;
                        float amp = r.strength * (1f - age / 1.2f);
                        y += onRing * amp;
                    }
                    wp.y = y;
                    t.t.localPosition = wp;
                }
                if (ripples.Count == 0)
                    foreach (var t in tiles) { var p = t.t.localPosition; p.y = t.baseY; t.t.localPosition = p; }
            }

            // Chance per frame scales with deltaTime, so sparks average about six per second
            // whatever the frame rate.
            if (electrified && UnityEngine.Random.value < Time.deltaTime * 6f && wallTrim.Count > 0)
            {
                // a small spark rising from a random piece of wall trim
                var r = wallTrim[UnityEngine.Random.Range(0, wallTrim.Count)];
                if (r != null)
                {
                    var p = r.transform.position;
                    Fx.Lightning(p + Vector3.up * 0.1f, p + Vector3.up * UnityEngine.Random.Range(0.8f, 1.8f) + UnityEngine.Random.insideUnitSphere * 0.5f, Storm.BoltColor, 0.04f, 4, 0.12f);
                }
            }
        }

        public static float DistanceToWall(Vector3 p)
        {
            if (Custom != null) return Custom.DistanceToWall(p);
            // The smaller margin to the x or z wall, negative outside the square. For p = (10, 0,
            // -14), dx = 6 and dz = 2, giving 2. Pillars are not considered here.
            float dx = Half - Mathf.Abs(p.x), dz = Half - Mathf.Abs(p.z);
            return Mathf.Min(dx, dz);
        }

        public static Vector3 DirToNearestWall(Vector3 p)
        {
            if (Custom != null) return Custom.DirToWall(p);
            float dx = Half - Mathf.Abs(p.x), dz = Half - Mathf.Abs(p.z);
            // Points outward along the axis with the smaller margin; ties choose z. Mathf.Sign(0)
            // is 1, so the center maps to +z.
            Vector3 d = dx < dz ? new Vector3(Mathf.Sign(p.x), 0, 0) : new Vector3(0, 0, Mathf.Sign(p.z));
            float dist = Mathf.Min(dx, dz);
            foreach (var pl in PillarPos)  // consider pillars as also wally
            {
                Vector3 to = Combat.Flat(pl - p);
                // The pillar distance is reduced by 1.2 for its body. The sqrMagnitude guard
                // avoids normalizing a near-zero vector at a pillar's center. For p = (7, 0, 7),
                // the pillar at (8, 0, 8) gives 0.21 < 9, so the result points toward it.
                float r = to.magnitude - 1.2f;
                if (r < dist && to.sqrMagnitude > 0.01f) { dist = r; d = to.normalized; }
            }
            return d;
        }

        public static Vector3 SpawnPoint(int team, int slot, int teamSize)
        {
            // Team 0 spawns at z = -9 and every other team at z = 9. A solo team stands at x = 0;
            // otherwise slot 0 is at -3 and every other slot at +3, all at y 0.1, just above the
            // floor top.
            float z = team == 0 ? -9f : 9f;
            return new Vector3(teamSize == 1 ? 0 : (slot == 0 ? -3f : 3f), 0.1f, z);
        }
    }
}
