/*
 * Spawns ambient creatures around the player and keeps them moving, and builds the voxel minimap.
 * The TrySpawn methods pick a random spot near the player and pass each creature to BuildCritter,
 * which assembles a voxel body under root and adds it to the shared critters list. MoveCritter
 * then moves each creature every frame, using its home, phase and legs. EnsureMap lazily creates
 * the map's material, mesh object, player arrow and disabled camera, and ClearMap destroys them
 * again. BuildMapMesh refills the shared vertex lists (mv, mc, mu0 to mu2, mt) from a 66 by 66
 * column window, with H and MWall reading the heights it stores in mapH.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public partial class BravanixMode : MonoBehaviour
    {
        void TrySpawnLand(Vector3 pp)
        {
            // Picks a random angle and a distance of 20 to 50 units, so land animals appear in a
            // ring around the player.
            float a = (float)rng.NextDouble() * Mathf.PI * 2f, d = 20f + (float)rng.NextDouble() * 30f;
            float x = pp.x + Mathf.Cos(a) * d, z = pp.z + Mathf.Sin(a) * d;
            // Skips the spawn when the column is not loaded, so no terrain is read there.
            if (!world.Loaded(Mathf.FloorToInt(x), Mathf.FloorToInt(z))) return;
            float y = world.SurfaceY(x, z);
            byte b = world.Get(Mathf.FloorToInt(x), Mathf.FloorToInt(y) - 1, Mathf.FloorToInt(z));
            // Rejects ground whose top block is 8 (the block BuildMapMesh draws as sea), leaves,
            // or a surface below 41.
            if (b == 8 || VoxelBlocks.IsLeaves(b) || y < 41f) return;
            // Only the biome is used here, and the column height from the out parameter is
            // discarded.
            VoxelGen.Biome bio = world.gen.Column(Mathf.FloorToInt(x), Mathf.FloorToInt(z), out _);
            Kind k;
            switch (bio)
            {
                case VoxelGen.Biome.Plains: k = rng.NextDouble() < .5 ? Kind.Sheep : Kind.Rabbit; break;
                case VoxelGen.Biome.Forest: case VoxelGen.Biome.Birch: k = rng.NextDouble() < .5 ? Kind.Deer : Kind.Rabbit; break;
                case VoxelGen.Biome.Jungle: case VoxelGen.Biome.Savanna: case VoxelGen.Biome.Swamp: k = Kind.Boar; break;
                case VoxelGen.Biome.Taiga: case VoxelGen.Biome.Alps: k = rng.NextDouble() < .6 ? Kind.Deer : Kind.Rabbit; break;
                case VoxelGen.Biome.Desert: case VoxelGen.Biome.Mesa: k = Kind.Rabbit; break;
                // Biomes not listed spawn nothing.
                default: return;
            }
            // rng.Next(2) returns 0 or 1, so sheep and deer come in groups of 2 to 3 and the other
            // kinds in groups of 1 to 2.
            int n = (k == Kind.Sheep || k == Kind.Deer) ? 2 + rng.Next(2) : 1 + rng.Next(2);
            // Each member gets up to 3 units of random x and z offset but uses the centre's
            // surface y. MoveCritter then eases them onto their own ground.
            for (int i = 0; i < n; i++)
                critters.Add(BuildCritter(k, new Vector3(x + (float)rng.NextDouble() * 3f, y, z + (float)rng.NextDouble() * 3f)));
        }

        /// <summary>
        /// Spawns a flock of five birds that circle a shared home point 25 to 50 units away.
        /// </summary>
        void TrySpawnBirds(Vector3 pp)
        {
            float a = (float)rng.NextDouble() * Mathf.PI * 2f, d = 25f + (float)rng.NextDouble() * 25f;
            Vector3 c = new Vector3(pp.x + Mathf.Cos(a) * d, 0f, pp.z + Mathf.Sin(a) * d);
            // Sets the flock height 14 to 24 units above the surface, or above 40 where the
            // surface is lower.
            c.y = Mathf.Max(world.SurfaceY(c.x, c.z), 40f) + 14f + (float)rng.NextDouble() * 10f;
            // Spawns nothing when the player is more than 6 units below their own column's
            // surface. The centre has already used random numbers by this point.
            if (pp.y < world.SurfaceY(pp.x, pp.z) - 6f) return;
            for (int i = 0; i < 5; i++)
            {
                // Places the birds in a staggered line: 1.4 apart in x, rising 0.3 each, and
                // alternating 0 or 1.2 in z.
                Critter ob = BuildCritter(Kind.Bird, c + new Vector3(i * 1.4f, i * .3f, (i % 2) * 1.2f));
                // Overrides BuildCritter's random phase with 0, 0.6, 1.2 and so on, so the birds
                // sit at evenly spread points on the same circle.
                ob.home = c; ob.phase = i * 0.6f; critters.Add(ob);
            }
        }
        void TrySpawnFish(Vector3 pp)
        {
            // Makes up to six attempts to find water, and stops after the first school is spawned.
            for (int t = 0; t < 6; t++)
            {
                float a = (float)rng.NextDouble() * Mathf.PI * 2f, d = 8f + (float)rng.NextDouble() * 26f;
                int x = Mathf.FloorToInt(pp.x + Mathf.Cos(a) * d), z = Mathf.FloorToInt(pp.z + Mathf.Sin(a) * d);
                // A column qualifies when it is loaded and its block at height 38 is 8.
                if (world.Loaded(x, z) && world.Get(x, 38, z) == 8)
                {
                    Vector3 c = new Vector3(x + .5f, 38f - (float)rng.NextDouble() * 3f, z + .5f);
                    // A school has 3 to 6 fish, centred 0 to 3 units below height 38.
                    int n = 3 + rng.Next(4);
                    // Gives one tint to the whole school. The first draw gives orange half the
                    // time, otherwise a second draw splits blue and yellow, so each takes a
                    // quarter.
                    Color tint = rng.NextDouble() < .5 ? new Color(1f, .6f, .2f) : rng.NextDouble() < .5 ? new Color(.4f, .8f, 1f) : new Color(1f, .9f, .4f);
                    for (int i = 0; i < n; i++)
                    {
                        Critter ob = BuildCritter(Kind.Fish, c + new Vector3((float)rng.NextDouble() * 2, (float)rng.NextDouble(), (float)rng.NextDouble() * 2), tint);
                        // All fish share the same home, and their phases step by 0.7 so they swim
                        // offset from each other.
                        ob.home = c; ob.phase = i * 0.7f;
                        critters.Add(ob);
                    }
                    break;
                }
            }
        }
        /// <summary>
        /// Creates an empty object under root named after the kind and builds the body from
        /// coloured cubes through the local helper V. Pivots added to legs are the joints that
        /// MoveCritter swings. Rabbits and fish get none, and birds get exactly two wings. Home
        /// starts at the spawn point, and the speed of 1 is replaced in every case.
        /// </summary>
        Critter BuildCritter(Kind k, Vector3 p, Color? tint = null)
        {
            Transform t = new GameObject(k.ToString()).transform;
            t.SetParent(root, false); t.position = p;
            void V(Vector3 lp, Vector3 sz, Color col) => VoxelFactory.Cube(t, lp, sz, col);
            var c = new Critter { k = k, t = t, home = p, timer = 0, speed = 1f };
            var legs = new List<Transform>();
            switch (k)
            {
                case Kind.Rabbit:
                    Color rc = rng.NextDouble() < .5 ? new Color(.92f, .9f, .86f) : new Color(.62f, .48f, .36f);
                    V(new Vector3(0, .22f, 0), new Vector3(.3f, .26f, .42f), rc);
                    V(new Vector3(0, .38f, .22f), new Vector3(.22f, .2f, .2f), rc);
                    V(new Vector3(-0.05f, .56f, .2f), new Vector3(.05f, .2f, .06f), rc);
                    V(new Vector3(0.05f, .56f, .2f), new Vector3(.05f, .2f, .06f), rc);
                    V(new Vector3(0, .26f, -.23f), new Vector3(.1f, .1f, .08f), Color.white);
                    V(new Vector3(.07f, .42f, .32f), new Vector3(.03f, .03f, .02f), Color.black);
                    V(new Vector3(-.07f, .42f, .32f), new Vector3(.03f, .03f, .02f), Color.black);
                    c.speed = 4.5f; break;
                case Kind.Deer:
                    Color dc = new Color(.66f, .46f, .3f);
                    V(new Vector3(0, .95f, 0), new Vector3(.45f, .42f, 1.05f), dc);
                    V(new Vector3(0, 1.3f, .55f), new Vector3(.22f, .45f, .22f), dc);
                    V(new Vector3(0, 1.55f, .72f), new Vector3(.24f, .24f, .36f), dc);
                    V(new Vector3(0, .96f, -.48f), new Vector3(.14f, .18f, .08f), Color.white);
                    Color ant = new Color(.85f, .78f, .62f);
                    foreach (float sx in new[] { -.1f, .1f }) { V(new Vector3(sx, 1.8f, .68f), new Vector3(.04f, .28f, .04f), ant); V(new Vector3(sx * 1.8f, 1.92f, .68f), new Vector3(.14f, .04f, .04f), ant); }
                    // Each leg is a pivot at hip height with its cube hung below it, so rotating
                    // the pivot swings the leg from the hip.
                    foreach (var lp in new[] { new Vector3(-.15f, MapYU, .38f), new Vector3(.15f, MapYU, .38f), new Vector3(-.15f, MapYU, -.38f), new Vector3(.15f, MapYU, -.38f) })
                    { Transform l = VoxelFactory.Pivot(c.t, lp, "Perna"); VoxelFactory.Cube(l, new Vector3(0, -.37f, 0), new Vector3(.1f, MapYU, .1f), Color.Lerp(dc, Color.black, .2f), false, false, true, "v"); legs.Add(l); }
                    c.speed = 5.5f; break;
                case Kind.Boar:
                    Color bc = new Color(.36f, .27f, .22f);
                    V(new Vector3(0, .5f, 0), new Vector3(.55f, .5f, .9f), bc);
                    V(new Vector3(0, .52f, .55f), new Vector3(.4f, .38f, .3f), bc);
                    V(new Vector3(0, .45f, .72f), new Vector3(.2f, .16f, .1f), new Color(MapYU, .5f, .45f));
                    foreach (float tx in new[] { -.12f, .12f }) V(new Vector3(tx, .38f, .74f), new Vector3(.04f, .14f, .04f), new Color(.95f, .92f, .85f));
                    foreach (var lp in new[] { new Vector3(-.18f, .25f, .3f), new Vector3(.18f, .25f, .3f), new Vector3(-.18f, .25f, -.3f), new Vector3(.18f, .25f, -.3f) })
                    { Transform l = VoxelFactory.Pivot(c.t, lp, "Perna"); VoxelFactory.Cube(l, new Vector3(0, -.13f, 0), new Vector3(.12f, .26f, .12f), Color.Lerp(bc, Color.black, .3f), false, false, true, "v"); legs.Add(l); }
                    c.speed = 3.8f; break;
                case Kind.Sheep:
                    Color wc = new Color(.95f, .95f, .92f);
                    V(new Vector3(0, .62f, 0), new Vector3(.6f, .55f, .85f), wc);
                    V(new Vector3(0, .7f, .5f), new Vector3(.3f, .3f, .3f), new Color(.3f, .26f, .24f));
                    foreach (var lp in new[] { new Vector3(-.18f, .35f, .28f), new Vector3(.18f, .35f, .28f), new Vector3(-.18f, .35f, -.28f), new Vector3(.18f, .35f, -.28f) })
                    { Transform l = VoxelFactory.Pivot(c.t, lp, "Perna"); VoxelFactory.Cube(l, new Vector3(0, -.18f, 0), new Vector3(.1f, .36f, .1f), new Color(.3f, .26f, .24f), false, false, true, "v"); legs.Add(l); }
                    c.speed = 2.6f; break;
                case Kind.Bird:
                    Color fc = rng.NextDouble() < .5 ? new Color(.95f, .95f, .95f) : new Color(.25f, .25f, .3f);
                    V(Vector3.zero, new Vector3(.18f, .14f, .38f), fc);
                    V(new Vector3(0, .03f, .24f), new Vector3(.06f, .05f, .1f), new Color(1f, MapYU, .3f));
                    // Each wing pivot sits at the body's side with its cube extending outward, so
                    // rotating it about z flaps the wing. MoveCritter relies on these two being
                    // the only entries in legs.
                    Transform gw = VoxelFactory.Pivot(c.t, new Vector3(-.09f, .02f, 0), "AsaE");
                    VoxelFactory.Cube(gw, new Vector3(-.28f, 0, 0), new Vector3(.56f, .03f, .22f), fc, false, false, false, "v");
                    Transform gw2 = VoxelFactory.Pivot(c.t, new Vector3(.09f, .02f, 0), "AsaD");
                    VoxelFactory.Cube(gw2, new Vector3(.28f, 0, 0), new Vector3(.56f, .03f, .22f), fc, false, false, false, "v");
                    legs.Add(gw); legs.Add(gw2);
                    c.speed = 7f; break;
                // Handles Fish and any other kind. The tint is only read here, and it falls back
                // to orange when none is given.
                default: // poisson
                    Color o = tint ?? new Color(1f, .6f, .2f);
                    V(Vector3.zero, new Vector3(.1f, .2f, .36f), o);
                    V(new Vector3(0, 0, -.24f), new Vector3(.04f, .18f, .12f), Color.Lerp(o, Color.white, .3f));
                    c.speed = 2.2f; break;
            }
            c.legs = legs.ToArray();
            // Gives a random phase from 0 to 6. Bird and fish spawners overwrite it after this
            // returns.
            c.phase = (float)rng.NextDouble() * 6f;
            return c;
        }

        /// <summary>
        /// Advances one creature by dt. t is the running time that drives the circling and gait
        /// cycles, and pp is the player's position.
        /// </summary>
        void MoveCritter(Critter c, float dt, float t, Vector3 pp)
        {
            // Unity's overloaded null check is true once the object has been destroyed, so
            // destroyed creatures are skipped.
            if (c.t == null) return;
            Vector3 p = c.t.position;
            // oiseaux : cercle au-dessus d'un point qui dérive vers le joueur (il finit par passer à portée)
            if (c.k == Kind.Bird)
            {
                // The circle point moves at 0.35 × 12 = 4.2 units per second, below the bird speed
                // of 7, so birds can keep up with it.
                float a = t * .35f + c.phase, r = 12f;
                Vector3 want = c.home + new Vector3(Mathf.Cos(a) * r, Mathf.Sin(t * .7f + c.phase) * 2f, Mathf.Sin(a) * r);
                Vector3 dir = want - p;
                // Turns only when the target is not almost on top of the bird, because
                // LookRotation needs a non-zero direction.
                if (dir.sqrMagnitude > .01f) c.t.rotation = Quaternion.Slerp(c.t.rotation, Quaternion.LookRotation(dir), dt * 3f);
                c.t.position = Vector3.MoveTowards(p, want, c.speed * dt);
                // The home keeps its height and slides toward the player's x and z at WC units per
                // second.
                c.home = Vector3.MoveTowards(c.home, new Vector3(pp.x, c.home.y, pp.z), dt * WC);
                // Wings swing ±40 degrees. The two sides get opposite angles so they move as a
                // mirror pair.
                float flap = Mathf.Sin(t * 14f + c.phase) * 40f;
                if (c.legs.Length == 2) { c.legs[0].localRotation = Quaternion.Euler(0, 0, flap); c.legs[1].localRotation = Quaternion.Euler(0, 0, -flap); }
                return;
            }
            if (c.k == Kind.Fish)
            {
                float a = t * .6f + c.phase;
                // The z term runs 1.3 times faster than x, so each fish traces a looping,
                // non-circular path of radius 3 with a ±0.4 bob.
                Vector3 want = c.home + new Vector3(Mathf.Cos(a) * 3f, Mathf.Sin(t + c.phase) * .4f, Mathf.Sin(a * 1.3f) * 3f);
                Vector3 dir = want - p;
                if (dir.sqrMagnitude > .001f) c.t.rotation = Quaternion.Slerp(c.t.rotation, Quaternion.LookRotation(dir), dt * 4f);
                c.t.position = Vector3.MoveTowards(p, want, c.speed * dt);
                // Within 3 units of the player (9 squared), the home is pushed away from the
                // player at 4 units per second. The shift stays after the player leaves.
                if ((p - pp).sqrMagnitude < 9f) c.home += (p - pp).normalized * dt * 4f;
                return;
            }
            // animal terrestre : flâne ; joueur proche => fuite
            c.timer -= dt;
            // fp points from the player to the animal, so its normalized value is the direction of
            // escape.
            Vector3 fp = Combat.Flat(p - pp);
            bool chase = fp.magnitude < 6f;
            if (chase) c.wish = fp.normalized;
            else if (c.timer <= 0) { c.timer = 2f + (float)rng.NextDouble() * 4f; c.wish = (rng.NextDouble() < .45 ? Vector3.zero : new Vector3((float)rng.NextDouble() * 2f - 1f, 0, (float)rng.NextDouble() * 2f - 1f).normalized); }
            // Wandering uses 35% of full speed. For example, a sheep at 2.6 wanders at about 0.91
            // units per second.
            float spd = c.speed * (chase ? 1f : .35f);
            Vector3 np = p + c.wish * spd * dt;
            float ny = world.SurfaceY(np.x, np.z);
            // pente raide ou eau : demi-tour
            if (ny - p.y > 1.2f || world.Get(Mathf.FloorToInt(np.x), Mathf.FloorToInt(ny) - 1, Mathf.FloorToInt(np.z)) == 8) { c.wish = -c.wish; np = p; ny = world.SurfaceY(p.x, p.z); }
            bool moving = c.wish.sqrMagnitude > .01f;
            // Rabbits hop while moving, with the absolute sine giving a bounce of 0 to 0.35 units.
            float bounce = c.k == Kind.Rabbit && moving ? Mathf.Abs(Mathf.Sin(t * 10f + c.phase)) * .35f : 0f;
            // Exponential smoothing that behaves the same at any frame rate. At 60 frames per
            // second each step covers about 21% of the gap to the ground.
            np.y = Mathf.Lerp(p.y, ny + bounce, 1f - Mathf.Exp(-dt * 14f));
            c.t.position = np;
            if (moving) c.t.rotation = Quaternion.Slerp(c.t.rotation, Quaternion.LookRotation(c.wish), dt * 6f);
            // Legs swing ±30 degrees, at frequency WFade when fleeing and 8 when wandering, and
            // stop when standing still.
            float gait = moving ? Mathf.Sin(t * (chase ? WFade : 8f) + c.phase) * 30f : 0f;
            // Given the leg order in BuildCritter, the left legs (even indices) swing opposite to
            // the right legs.
            for (int i = 0; i < c.legs.Length; i++) c.legs[i].localRotation = Quaternion.Euler(i % 2 == 0 ? gait : -gait, 0, 0);
        }
        void EnsureMap()
        {
            // The camera marks the map as built, so repeated calls do nothing until ClearMap.
            if (mapCam != null) return;
            Shader sh = Resources.Load<Shader>("DrazzygCubeMap");
            // Falls back to Unlit/Color when the custom shader is missing or unsupported.
            // HideAndDontSave keeps the material out of the hierarchy and out of saved scenes.
            mapMat = new Material(sh != null && sh.isSupported ? sh : Shader.Find("Unlit/Color")) { hideFlags = HideFlags.HideAndDontSave };
            var mo = new GameObject("ArivMapa") { layer = MapLayer };
            mapRoot = mo.transform; mapRoot.position = MapOrigin;
            var mr = mo.AddComponent<MeshRenderer>(); mr.sharedMaterial = mapMat;
            mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off; mr.receiveShadows = false;
            // 32-bit indices are needed because a 66 by 66 grid with its walls can exceed the
            // 65535 vertices that 16-bit indices allow. MarkDynamic suits a mesh that is rebuilt
            // often.
            mapMesh = new Mesh { name = "ArivMapa", indexFormat = UnityEngine.Rendering.IndexFormat.UInt32 };
            mapMesh.MarkDynamic(); mo.AddComponent<MeshFilter>().sharedMesh = mapMesh;
            mapMpb = new MaterialPropertyBlock();
            mapPlayer = new GameObject("Seta").transform; mapPlayer.SetParent(mapRoot, false);
            Color c = new Color(1f, .86f, .35f);
            VoxelFactory.Cube(mapPlayer, new Vector3(0, 0, .6f), new Vector3(.9f, .6f, .9f), Color.white, true, false, false, "v");
            VoxelFactory.Cube(mapPlayer, new Vector3(0, 0, 1.4f), new Vector3(.5f, .6f, .7f), c, true, false, false, "v");
            VoxelFactory.Cube(mapPlayer, new Vector3(0, 0, -.2f), new Vector3(1.6f, .6f, .7f), c, true, false, false, "v");
            // Moves the arrow and all its cube children onto MapLayer, the only layer the map
            // camera's culling mask includes.
            SetLayer(mapPlayer, MapLayer);
            var cg = new GameObject("ArivMapaCam"); mapCam = cg.AddComponent<Camera>();
            // The camera starts disabled so it does not render by itself every frame, and it
            // clears to transparent black.
            mapCam.enabled = false; mapCam.cullingMask = 1 << MapLayer;
            mapCam.clearFlags = CameraClearFlags.Color; mapCam.backgroundColor = new Color(0, 0, 0, 0);
            mapCam.fieldOfView = 24f; mapCam.allowHDR = false; mapCam.allowMSAA = true; mapCam.depth = -58f;
        }
        /// <summary>
        /// Sets the layer on a transform and, recursively, on every descendant.
        /// </summary>
        static void SetLayer(Transform t, int layer) { t.gameObject.layer = layer; for (int i = 0; i < t.childCount; i++) SetLayer(t.GetChild(i), layer); }
        void ClearMap()
        {
            if (mapCam != null) Destroy(mapCam.gameObject);
            if (mapRoot != null) Destroy(mapRoot.gameObject);
            if (mapMesh != null) Destroy(mapMesh);
            // The render texture is released before being destroyed.
            if (mapRT != null) { mapRT.Release(); Destroy(mapRT); }
            // Nulls the references so the next EnsureMap call builds everything again. mapCX is
            // reset to int.MinValue as a marker.
            mapCam = null; mapRoot = null; mapMesh = null; mapRT = null; mapPlayer = null;
            mapDots.Clear(); mapMates.Clear(); mapCX = int.MinValue;
        }
        void BuildMapMesh(int cx, int cz)
        {
            // The window covers cx − 33 to cx + 32 on each axis, which is 4356 columns.
            int n = 66, ox = cx - n / 2, oz = cz - n / 2;
            if (mapH == null || mapH.Length != n * n) mapH = new int[n * n];
            var bc = new Color32[n * n];
            int baseY = int.MaxValue;
            for (int iz = 0; iz < n; iz++)
                for (int ix = 0; ix < n; ix++)
                {
                    int x = ox + ix, z = oz + iz, k = iz * n + ix;
                    // An unloaded column uses the generator height, raised to at least 40, and
                    // counts as block 8 when the generated height is below 40 and block 1
                    // otherwise.
                    if (!world.Top(x, z, out int y, out byte top)) { world.gen.Column(x, z, out int g); y = Mathf.Max(g, 40); top = g < 40 ? (byte)8 : (byte)1; }
                    mapH[k] = y;
                    Color col;
                    if (top == 8)
                    {
                        int depth = SeaInfo(x, z);
                        // Water darkens with depth: a depth of 9 lands halfway between the light
                        // and deep blues, and 18 or more is fully deep. Perlin noise then lightens
                        // it by up to 8%.
                        col = Color.Lerp(new Color(.35f, .78f, .92f), new Color(.12f, .36f, .66f), Mathf.Clamp01(depth / 18f));
                        col = Color.Lerp(col, Color.white, Mathf.PerlinNoise(x * .3f, z * .3f) * .08f);
                    }
                    else col = VoxelBlocks.FaceColor(top, 0, x, y, z);
                    col.a = 1f; bc[k] = (Color32)col;
                    if (y < baseY) baseY = y;
                }
            // The map's floor sits 3 levels below the lowest column in the window, so every column
            // has wall showing above it.
            mapBaseY = baseY - 3;
            mv.Clear(); mc.Clear(); mu0.Clear(); mu1.Clear(); mu2.Clear(); mt.Clear();
            // The translucent base plate sits at bot, and the four rim plates hang from bot down
            // to apron, 1.05 units lower.
            float bot = (float)(mapBaseY - .4f) * MapYU, apron = bot - 1.05f;
            Color32 seaC = new Color32(70, 150, 235, 150), rimC = new Color32(40, 100, 190, 190);
            PlateQ(new Vector2(-1, -1), new Vector2(-1, 1), new Vector2(1, 1), new Vector2(1, -1), bot, bot, seaC, false);
            PlateQ(new Vector2(-1, -1), new Vector2(1, -1), new Vector2(1, -1), new Vector2(-1, -1), apron, bot, rimC, true);
            PlateQ(new Vector2(1, -1), new Vector2(1, 1), new Vector2(1, 1), new Vector2(1, -1), apron, bot, rimC, true);
            PlateQ(new Vector2(1, 1), new Vector2(-1, 1), new Vector2(-1, 1), new Vector2(1, 1), apron, bot, rimC, true);
            PlateQ(new Vector2(-1, 1), new Vector2(-1, -1), new Vector2(-1, -1), new Vector2(-1, 1), apron, bot, rimC, true);
            Vector2 dot = new Vector2(-100, 0);
            for (int iz = 0; iz < n; iz++)
                for (int ix = 0; ix < n; ix++)
                {
                    int k = iz * n + ix, x = ox + ix, z = oz + iz;
                    Vector2 cell = new Vector2(x + .5f, z + .5f);
                    int L = mapH[k];
                    float L1 = (L + 1) * MapYU;
                    Color col = (Color)bc[k];
                    // Darkens a cell by 16% when its west or north neighbour is higher, as a fake
                    // shadow. Neighbours outside the window return int.MinValue and never darken
                    // it.
                    if (Mathf.Max(H(ix - 1, iz, n), H(ix, iz + 1, n)) > L) col *= .84f;
                    // A ±3% checkerboard keeps flat ground from looking like one block.
                    col *= ((x + z) & 1) == 0 ? 1.03f : .97f;
                    col.a = 1f;
                    MQuad(new Vector3(x, L1, z), new Vector3(x, L1, z + 1), new Vector3(x + 1, L1, z + 1), new Vector3(x + 1, L1, z), col, cell, dot);
                    Color walc = Color.Lerp(col, new Color(.36f, .27f, .2f), .4f);
                    // Each of the four side walls gets a different darkness (0.88, 0.76, 0.68,
                    // 0.6), so the sides read as lit from one direction.
                    MWall(ix, iz - 1, n, L, new Vector3(x + 1, 0, z), new Vector3(x, 0, z), walc * .88f, cell, x, z - 1);
                    MWall(ix + 1, iz, n, L, new Vector3(x + 1, 0, z + 1), new Vector3(x + 1, 0, z), walc * .76f, cell, x + 1, z);
                    MWall(ix - 1, iz, n, L, new Vector3(x, 0, z), new Vector3(x, 0, z + 1), walc * .68f, cell, x - 1, z);
                    MWall(ix, iz + 1, n, L, new Vector3(x, 0, z + 1), new Vector3(x + 1, 0, z + 1), walc * .6f, cell, x, z + 1);
                }
            mapMesh.Clear();
            mapMesh.SetVertices(mv); mapMesh.SetColors(mc); mapMesh.SetUVs(0, mu0); mapMesh.SetUVs(1, mu1); mapMesh.SetUVs(2, mu2); mapMesh.SetTriangles(mt, 0);
            // Oversized bounds stop the renderer from culling the mesh, whatever MapOrigin and
            // MapYU place it at.
            mapMesh.bounds = new Bounds(new Vector3(cx, 0, cz), new Vector3(40000, 40000, 40000));
        }
        /// <summary>
        /// Returns the stored height, or int.MinValue for a position outside the window.
        /// </summary>
        int H(int ix, int iz, int n) { return ix < 0 || iz < 0 || ix >= n || iz >= n ? int.MinValue : mapH[iz * n + ix]; }
        void MWall(int nx, int nz, int n, int L, Vector3 a, Vector3 b, Color c, Vector2 cc, int wx, int wz)
        {
            // Draws the face of a column toward one neighbour. First comes a wall down to the top
            // of a lower neighbour inside the window.
            c.a = 1f; int nh = H(nx, nz, n); float L1 = (L + 1) * MapYU;
            if (nh != int.MinValue && nh < L) MWallQ(a, b, (nh + 1) * MapYU, L1, c, cc, new Vector2(-100, 0), Vector2.zero);
            // Then comes a slightly darker skirt from mapBaseY up to the lower of the two tops. At
            // the window edge there is no neighbour, so it runs the full height. For example, with
            // L = 50, nh = 47 and mapBaseY = 37, the upper wall spans levels 48 to 51 and the
            // skirt spans 37 to 48.
            int topY = nh == int.MinValue ? L : Mathf.Min(nh, L);
            if (topY + 1 > mapBaseY)
            {
                if (nh == int.MinValue) MWallQ(a, b, mapBaseY * MapYU, L1, c * .92f, cc, new Vector2(-100, 0), Vector2.zero);
                else MWallQ(a, b, mapBaseY * MapYU, (topY + 1) * MapYU, c * .92f, cc, new Vector2(-100, 1), new Vector2(wx + .5f, wz + .5f));
            }
        }
    }
}
