using Unity.Collections;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace SelvaNex
{
    public partial class PartyMode : MonoBehaviour, IHallMode
    {
        // These are not palette accents but the whole map. Each board reads as a
        // different place at a glance: Parlour stays candy-bright, Meadow goes
        // soft and sunlit, Frost turns blue and pale, Rift is dusk and violet,
        // Harbor is sun and turquoise, and Volcano is coals and magma. Only the
        // materials change, so every board still plays the same.
        Color TGrass(int k)
        {
            switch (boardTheme)
            {
                case 1: return k == 0 ? Hex("8ad86a") : (k == 1 ? Hex("9be27a") : Hex("a8e888"));
                case 2: return k == 0 ? Hex("eef6ff") : (k == 1 ? Hex("dce8f4") : Hex("f6fbff"));
                case 3: return k == 0 ? Hex("7a64a0") : (k == 1 ? Hex("6c5892") : Hex("8a72b0"));
                case 4: return k == 0 ? Hex("7acb52") : (k == 1 ? Hex("ecdca4") : Hex("8ad05e"));
                case 5: return k == 0 ? Hex("7a6458") : (k == 1 ? Hex("6a564c") : Hex("86705e"));
                default: return k == 0 ? Hex("64be4c") : (k == 1 ? Hex("58b044") : Hex("74c85a")); // Parlour
            }
        }

        Color TSand
        {
            get
            {
                switch (boardTheme)
                {
                    case 1: return Hex("e8c060");   // golden autumn straw
                    case 2: return Hex("bfe8ff");   // pale ice
                    case 3: return Hex("3a2c54");   // dusk earth
                    case 4: return Hex("f4e6b8");   // sandy shore
                    case 5: return Hex("2a2224");   // ash and lava stone
                    default: return Hex("ecdca4");  // candy sand
                }
            }
        }

        Color TWater(bool dark)
        {
            switch (boardTheme)
            {
                case 1: return dark ? Hex("eef4ff") : Hex("ffffff");            // in Meadow the "water" is soft cloud
                case 2: return dark ? Hex("6a98bc") : Hex("7aa8cc");           // glacial pools
                case 3: return dark ? Hex("4a3072") : Hex("563a82");            // violet rift
                case 4: return dark ? Hex("2f8fc8") : Hex("3aa0d8");            // turquoise
                case 5: return dark ? Hex("3a6a88") : Hex("467a98");            // lava pools and slate water
                default: return dark ? Hex("2f86b8") : Hex("3a98cc");           // Parlour
            }
        }

        Color TStone
        {
            get
            {
                switch (boardTheme)
                {
                    case 1: return Hex("f2ece0");   // meadow path is a pale stone ring
                    case 2: return Hex("d8ecf8");   // ice
                    case 3: return Hex("a898c8");   // moonstone
                    case 4: return Hex("c8a878");   // weathered dock wood
                    case 5: return Hex("9a8a80");   // basalt
                    default: return Hex("e4d8b8");  // Parlour path
                }
            }
        }

        Color TTuft
        {
            get
            {
                switch (boardTheme)
                {
                    case 2: return Hex("ffffff");
                    case 3: return Hex("a07ac8");
                    case 4: return Hex("8fd05a");
                    case 5: return Hex("8a7a60");
                    default: return Hex("8fd862");
                }
            }
        }

        Color TFlower(bool alt)
        {
            switch (boardTheme)
            {
                case 1: return alt ? Hex("fff2c0") : Hex("8fe0ff");  // cream daisies, sky blue
                case 2: return alt ? Hex("bfe8ff") : Hex("e8f8ff");  // snowdrops and frost buds
                case 3: return alt ? Hex("e0a0ff") : Hex("c06aff");  // violet glow-blooms
                case 4: return alt ? Hex("ff9ac8") : Hex("ffd86a");  // tropical blush and sunflower
                case 5: return alt ? Hex("ff8a3a") : Hex("ffd06a");  // ember sparks and coal gleams
                default: return alt ? Hex("8fe0ff") : Hex("ffd86a"); // clovers and yellow wildflowers
            }
        }

        Color TRock(int k)
        {
            switch (boardTheme)
            {
                case 1: return k == 0 ? Hex("d8cfc0") : Hex("c4b9a8"); // pale meadow stones
                case 2: return k == 0 ? Hex("9aaab8") : Hex("8496a6"); // glacial boulders
                case 3: return k == 0 ? Hex("5e4c78") : Hex("504068"); // moon rock
                case 4: return k == 0 ? Hex("b89a72") : Hex("a4885f"); // coastal stone
                case 5: return k == 0 ? Hex("5e5050") : Hex("4e4244"); // basalt and slag
                default: return k == 0 ? Hex("8a7a64") : Hex("766852"); // earthy rock
            }
        }

        // ------------------------------------------------------------------ map
        /// True when a piece of this height at this spot would block the sight
        /// line: it stands near a tile in the lateral band ahead of it and rises
        /// above the allowed slope for that distance.
        bool Occludes(float x, float z, float h)
        {
            for (int i = 0; i < spaces.Count; i++)
            {
                Vector3 s = spaces[i].pos;
                float dz = s.z - z;
                // Only tiles from just behind (dz above -1.5) to 13 units ahead count, so pieces
                // far behind or far ahead of every tile never occlude.
                if (dz <= -1.5f || dz > 13f) continue;
                // The lateral band widens with height, so a piece of height 10 must stand more
                // than 4.8 units to the side of a tile to be ignored.
                if (Mathf.Abs(s.x - x) > 3.6f + h * 0.12f) continue;
                // The allowed height grows with distance ahead: a tile 4 units ahead tolerates h +
                // 0.5 up to 4 * 1.05 + 1.2 = 5.4, so h up to 4.9; tiles closer than 0.5 ahead use
                // the 0.5 floor, allowing h up to about 1.2.
                if (h + 0.5f > Mathf.Max(0.5f, dz) * 1.05f + 1.2f) return true;
            }
            return false;
        }

        /// A spot that is land, dry and clear of the walkway, far from a goal
        /// ring, and clear of every set piece keep zone.
        bool FreeSpot(float x, float z, float clear)
        {
            // WaterAt returns a non-negative value when the spot is in water, so any such result
            // rejects the spot.
            if (!IsLand(x, z) || WaterAt(x, z) >= 0) return false;
            if (NearPath(new Vector3(x, 0f, z), clear) || GoalReserved(x, z, 1f)) return false;
            for (int i = 0; i < mapKeep.Count; i++)
            {
                Vector4 k = mapKeep[i];
                // Each keep zone is stored as x, z and radius in w; the comparison uses squared
                // distances, and a point exactly on the rim counts as free.
                if ((k.x - x) * (k.x - x) + (k.z - z) * (k.z - z) < k.w * k.w) return false;
            }
            return true;
        }

        /// <summary>
        /// The y component is unused and kept at zero; FreeSpot reads only x, z and w.
        /// </summary>
        void Keep(float x, float z, float r) { mapKeep.Add(new Vector4(x, 0f, z, r)); }

        /// The ground height of a spot, snapped the same way as the terrain, so
        /// free decor never floats over slopes.
        float GroundAt(float x, float z)
        {
            // Snapping to 0.5 matches the terrain steps; an unsnapped height would leave decor
            // hovering or sunk on stepped slopes.
            return Q(LandH(x, z), 0.5f);
        }

        /// Per-map terrain personality, so all six boards read as different places.
        void BuildMapDecor(System.Random r)
        {
            switch (boardTheme)
            {
                case 1: DecorSky(r); break;
                case 2: DecorIce(r); break;
                case 3: DecorRift(r); break;
                case 4: DecorHarbor(r); break;
                case 5: DecorVolcano(r); break;
                default: DecorForest(r); break;
            }
            // scattered tufts and flowers to close the last bare holes
            for (int i = 0; i < 900; i++)
            {
                // The x range is a little narrower than in Scatter, and every failed spot is
                // simply dropped, so fewer than 900 pieces usually appear.
                float x = Rf(r, -62f, 62f), z = Rf(r, -66f, 30f);
                if (!FreeSpot(x, z, 1.25f)) continue;
                float y = GroundAt(x, z);
                float h = Rf(r, 0.18f, 0.45f);
                // Every fourth try becomes a flower, every eighth picks the alternate flower
                // colour, and every twelfth gets a glowing cap.
                bool bud = (i % 4 == 0);
                Color c = Jit(r, bud ? TFlower(i % 8 == 0) : TTuft, 0.10f);
                MapLeaf(new Vector3(x, y + h * 0.5f, z),
                    new Vector3(Rf(r, 0.12f, 0.24f), h, Rf(r, 0.12f, 0.24f)), c, 0.30f);
                // Themes 2 and 5 get no second blade; every other theme adds one slightly offset
                // and darker.
                if (!bud && boardTheme != 2 && boardTheme != 5)     // ice grass and ash stay bladeless
                    MapLeaf(new Vector3(x + 0.12f, y + h * 0.4f, z - 0.08f),
                        new Vector3(0.12f, h * 0.8f, 0.12f), Shade(c, 0.9f), 0.32f);
                // flowers get a small bright cap, some of them glowing
                if (bud)
                    MapBox(new Vector3(x, y + h + 0.05f, z), new Vector3(0.20f, 0.10f, 0.20f),
                        Shade(c, 1.15f), (i % 12 == 0));
            }
            // lanterns beside every fifth tile, alternating sides of the path
            for (int i = 4; i < mainCount; i += 5)
            {
                PSpace s = spaces[i];
                Vector3 along = spaces[s.next0].pos - s.pos; along.y = 0f;
                // A tile whose next tile sits at the same spot has no direction, and normalising
                // that would give no usable side vector.
                if (along.sqrMagnitude < 0.01f) continue;
                // Rotating the path direction a quarter turn in the ground plane gives the
                // sideways vector for the lamp offset.
                Vector3 pe = new Vector3(along.z, 0f, -along.x).normalized;
                Vector3 q = s.pos + pe * ((i / 5) % 2 == 0 ? 1.8f : -1.8f);
                // A lamp that lands off walkable ground, too close to the path or inside a goal
                // ring is skipped, not moved.
                if (!Walkable(q.x, q.z) || NearPath(q, 1f) || GoalReserved(q.x, q.z, 0.5f)) continue;
                q.y = GroundAt(q.x, q.z);
                MapLamp(q);
            }
        }

        /// A lamp post in the local style of each board.
        void MapLamp(Vector3 q)
        {
            switch (boardTheme)
            {
                case 1: // pale post with a pale blue lamp on top
                    MapBox(q + new Vector3(0f, 0.15f, 0f), new Vector3(0.6f, 0.3f, 0.6f), Hex("e2d8c6"), false);
                    MapBox(q + new Vector3(0f, 1.3f, 0f), new Vector3(0.34f, 2.2f, 0.34f), Hex("f6f0e4"), false);
                    MapBox(q + new Vector3(0f, 2.5f, 0f), new Vector3(0.62f, 0.2f, 0.62f), Hex("e8c060"), false);
                    MapOBox(q + new Vector3(0f, 2.85f, 0f), new Vector3(0.34f, 0.34f, 0.34f),
                        Quaternion.Euler(45f, 45f, 0f), Hex("bfe8ff"), true);
                    break;
                case 2: // iron post with an ice blue lamp and a white cap
                    MapBox(q + new Vector3(0f, 1f, 0f), new Vector3(0.2f, 2f, 0.2f), Hex("5a6674"), false);
                    MapBox(q + new Vector3(0f, 2.05f, 0f), new Vector3(0.46f, 0.12f, 0.46f), Hex("3a4654"), false);
                    MapBox(q + new Vector3(0f, 2.3f, 0f), new Vector3(0.34f, 0.38f, 0.34f), Hex("8fe0ff"), true);
                    MapBox(q + new Vector3(0f, 2.55f, 0f), new Vector3(0.5f, 0.1f, 0.5f), Hex("ffffff"), false);
                    break;
                case 3: // dark post and a violet star lamp
                    MapBox(q + new Vector3(0f, 0.6f, 0f), new Vector3(0.4f, 1.2f, 0.4f), Hex("2e2240"), false);
                    MapBox(q + new Vector3(0f, 1.3f, 0f), new Vector3(0.66f, 0.18f, 0.66f), Hex("1e1630"), false);
                    MapOBox(q + new Vector3(0f, 1.65f, 0f), new Vector3(0.3f, 0.5f, 0.3f),
                        Quaternion.Euler(0f, 45f, 12f), Hex("c06aff"), true);
                    break;
                case 4: // a dockyard lantern hanging from a wooden arm
                    MapBox(q + new Vector3(0f, 1.1f, 0f), new Vector3(0.18f, 2.2f, 0.18f), Hex("5a3a20"), false);
                    MapBox(q + new Vector3(0.25f, 2.1f, 0f), new Vector3(0.5f, 0.08f, 0.08f), Hex("5a3a20"), false);
                    MapBox(q + new Vector3(0.45f, 1.84f, 0f), new Vector3(0.26f, 0.32f, 0.26f), Hex("ffd27a"), true);
                    MapBox(q + new Vector3(0.45f, 2.04f, 0f), new Vector3(0.32f, 0.06f, 0.32f), Hex("2a2a2a"), false);
                    break;
                case 5: // ember cage post over the black stone
                    MapBox(q + new Vector3(0f, 0.45f, 0f), new Vector3(0.7f, 0.9f, 0.7f), Hex("2a2224"), false);
                    MapBox(q + new Vector3(0f, 0.95f, 0f), new Vector3(0.9f, 0.12f, 0.9f), Hex("3a3034"), false);
                    MapBox(q + new Vector3(0f, 1.12f, 0f), new Vector3(0.5f, 0.24f, 0.5f), Hex("ff8a2a"), true);
                    break;
                default: // cream post with a hanging lamp on a tilted arm
                    MapBox(q + new Vector3(0f, 0.1f, 0f), new Vector3(0.42f, 0.2f, 0.42f), Hex("e2d8c6"), false);
                    MapBox(q + new Vector3(0f, 1.2f, 0f), new Vector3(0.14f, 2.2f, 0.14f), Hex("f4eee2"), false);
                    MapOBox(q + new Vector3(0.18f, 2.38f, 0f), new Vector3(0.5f, 0.1f, 0.1f),
                        Quaternion.Euler(0f, 0f, 20f), Hex("e8c060"), false);
                    MapBox(q + new Vector3(0.4f, 2.32f, 0f), new Vector3(0.05f, 0.24f, 0.05f), Hex("c9a24a"), false);
                    MapBox(q + new Vector3(0.4f, 2.05f, 0f), new Vector3(0.26f, 0.32f, 0.26f), Hex("fff0b0"), true);
                    MapBox(q + new Vector3(0.4f, 2.24f, 0f), new Vector3(0.32f, 0.06f, 0.32f), Hex("e8c060"), false);
                    break;
            }
        }

        /// One rock outcrop: a low broad base, a tilted shoulder and a thin top
        /// layer, so it reads as stone and not as a block.
        void MapRock(Vector3 p, float s, System.Random r, Color top)
        {
            Color c0 = TRock(0), c1 = TRock(1);
            Quaternion tilt = Quaternion.Euler(0f, Rf(r, 0f, 90f), 0f);
            // All three layers share one random yaw, and the upper two add the same extra twist so
            // the shoulder and top stay aligned.
            MapOBox(p + new Vector3(0f, s * 0.35f, 0f), new Vector3(s * 1.3f, s * 0.7f, s), tilt,
                Jit(r, c0, 0.05f), false);
            MapOBox(p + new Vector3(s * 0.15f, s * 0.8f, -s * 0.05f),
                new Vector3(s * 0.9f, s * 0.5f, s * 0.75f), tilt * Quaternion.Euler(0f, 20f, 6f),
                Jit(r, c1, 0.05f), false);
            // The top layer has a fixed 0.12 thickness, whatever the scale, so it reads as a thin
            // capping stratum.
            MapOBox(p + new Vector3(s * 0.12f, s * 1.08f, -s * 0.05f),
                new Vector3(s * 0.8f, 0.12f, s * 0.6f), tilt * Quaternion.Euler(0f, 20f, 6f),
                Jit(r, top, 0.05f), false);
        }

        /// A tall tree that does not collapse into a matchstick with one sphere on
        /// it: straight trunk, splayed roots, two or three leafy limbs, and a
        /// layered crown with its own clusters.
        void LayeredTree(Vector3 p, float h, Color bark, Color leafA, Color leafB,
                         Color glowC, System.Random r, float glowChance)
        {
            // The trunk never gets thinner than 0.45; for a height of 10 it is 0.9 wide.
            float tw = Mathf.Max(0.45f, h * 0.09f);
            Quaternion lean = Quaternion.Euler(0f, Rf(r, 0f, 90f), 0f);
            // trunk and splayed roots
            MapOBox(p + new Vector3(0f, h * 0.5f, 0f), new Vector3(tw, h, tw), lean,
                Jit(r, bark, 0.03f), false);
            for (int k = 0; k < 4; k++)
            {
                // The four roots point at right angles to each other, turned by the same yaw as
                // the trunk.
                Vector3 run = (lean * Quaternion.Euler(0f, k * 90f, 0f)) * Vector3.forward;
                MapOBox(p + run * (tw * 0.75f) + Vector3.up * 0.18f,
                    new Vector3(tw * 0.45f, 0.36f, tw * 0.9f),
                    Quaternion.LookRotation(run) * Quaternion.Euler(-25f, 0f, 0f),
                    Shade(bark, 0.88f), false);
            }
            // limbs poking up through the leaves
            int limbs = 2 + r.Next(2);
            for (int k = 0; k < limbs; k++)
            {
                Vector3 dir = Quaternion.Euler(0f, Rf(r, 0f, 360f), 0f) * Vector3.forward;
                float up = h * Rf(r, 0.55f, 0.8f);
                MapOBox(p + Vector3.up * up + dir * (h * 0.12f),
                    new Vector3(tw * 0.45f, tw * 0.45f, h * 0.30f),
                    Quaternion.LookRotation(dir) * Quaternion.Euler(-35f, 0f, 0f),
                    Shade(bark, 0.95f), false);
                MapLeaf(p + Vector3.up * (up + h * 0.12f) + dir * (h * 0.26f),
                    new Vector3(h * 0.24f, h * 0.14f, h * 0.24f), Jit(r, leafB, 0.06f), 0.32f);
            }
            // wide crown, higher cluster, a lump on top and a darker shadow lump
            float cw = h * Rf(0.42f, 0.55f, r);
            MapLeaf(p + Vector3.up * (h + 0.1f), new Vector3(cw, h * 0.20f, cw),
                Jit(r, leafA, 0.06f), 0.35f);
            MapLeaf(p + Vector3.up * (h + h * 0.18f) + new Vector3(Rf(r, -0.3f, 0.3f), 0f, Rf(r, -0.3f, 0.3f)),
                new Vector3(cw * 0.75f, h * 0.18f, cw * 0.75f), Jit(r, leafB, 0.06f), 0.32f);
            MapLeaf(p + Vector3.up * (h + h * 0.33f), new Vector3(cw * 0.45f, h * 0.14f, cw * 0.45f),
                Jit(r, leafA, 0.06f), 0.30f);
            // The shadow lump sits just below the crown and is wider than it, so it shows as a
            // darker band beneath.
            MapLeaf(p + Vector3.up * (h - h * 0.08f), new Vector3(cw * 1.12f, h * 0.10f, cw * 0.9f),
                Jit(r, Shade(leafA, 0.9f), 0.06f), 0.36f);
            // hanging glow baubles, present on some trees only so the sky is not full
            int glows = (r.NextDouble() < glowChance) ? (2 + r.Next(3)) : 0;
            for (int k = 0; k < glows; k++)
            {
                Vector3 dir = Quaternion.Euler(0f, Rf(r, 0f, 360f), 0f) * Vector3.forward;
                Vector3 at = p + Vector3.up * (h - h * 0.12f) + dir * (cw * 0.45f);
                MapBox(at + Vector3.up * 0.25f, new Vector3(0.05f, 0.5f, 0.05f), Shade(bark, 0.7f), false);
                MapBox(at, new Vector3(0.22f, 0.26f, 0.22f), glowC, true);
            }
        }

        static float Rf(float a, float b, System.Random r) { return Mathf.Lerp(a, b, (float)r.NextDouble()); }

        /// Shared free-decor walk: try up to `tries` random spots (count*25 by
        /// default) and keep the first `count` that pass; pieces taller than 4
        /// that would block the sight line are skipped.
        void Scatter(System.Random r, int count, float clear, float height,
            System.Action<Vector3, int> place, int tries = 0)
        {
            int made = 0;
            // A tries value of zero or less means count * 25, so asking for 8 pieces allows 200
            // attempts.
            if (tries <= 0) tries = count * 25;
            for (int t = 0; t < tries && made < count; t++)
            {
                float x = Rf(r, -64f, 64f), z = Rf(r, -66f, 30f);
                if (!FreeSpot(x, z, clear)) continue;
                // Only pieces taller than 4 are tested for occlusion; shorter ones are placed even
                // in front of the camera's view.
                if (height > 4f && Occludes(x, z, height)) continue;
                // The callback receives the ground position and the index of the piece being
                // placed, counting from zero.
                place(new Vector3(x, GroundAt(x, z), z), made);
                made++;
            }
        }

        /// A garden arch straddling one walkway, with optional vines on both
        /// posts and a gem and lantern under the top.
        void PathArch(int i, Color stone, Color trim, Color gem, System.Random r, bool vines)
        {
            // Tile 0 and any index past the list are skipped, so no arch ever stands over the
            // first tile.
            if (i <= 0 || i >= spaces.Count) return;
            PSpace s = spaces[i];
            int fwd = s.next0;
            // A negative next index means the tile has no forward neighbour and no direction to
            // face.
            if (fwd < 0) return;
            Vector3 along = spaces[fwd].pos - s.pos; along.y = 0f;
            if (along.sqrMagnitude < 0.01f) return;
            along.Normalize();
            Vector3 across = new Vector3(along.z, 0f, -along.x);
            Vector3 p = s.pos + along * 1.75f;
            // The whole arch is skipped when its 4.4-tall frame would block the sight line.
            if (Occludes(p.x, p.z, 4.4f)) return;
            Quaternion rot = Quaternion.LookRotation(along);
            for (int sgn = -1; sgn <= 1; sgn += 2)
            {
                // sgn takes -1 then 1, placing one post 1.55 units to each side of the walkway.
                Vector3 f = p + across * (1.55f * sgn);
                MapOBox(f + Vector3.up * 0.15f, new Vector3(0.6f, 0.3f, 0.6f), rot, Shade(stone, 0.9f), false);
                MapOBox(f + Vector3.up * 1.8f, new Vector3(0.36f, 3.3f, 0.36f), rot, stone, false);
                MapOBox(f + Vector3.up * 3.5f, new Vector3(0.5f, 0.2f, 0.5f), rot, trim, false);
                if (vines)
                    for (int k = 0; k < 4; k++)
                        MapLeaf(f + Vector3.up * (0.8f + k * 0.7f)
                                + across * (0.12f * sgn) + along * Rf(r, -0.15f, 0.15f),
                            new Vector3(0.18f, 0.5f, 0.42f), Jit(r, Hex("4aa83a"), 0.08f), 0.38f);
            }
            // The beams are turned a quarter turn so their long axis runs across the walkway,
            // spanning both posts.
            MapOBox(p + Vector3.up * 3.75f, new Vector3(3.6f, 0.3f, 0.42f),
                rot * Quaternion.Euler(0f, 90f, 0f) * Quaternion.Euler(0f, 0f, 0f), stone, false);
            MapOBox(p + Vector3.up * 4.05f, new Vector3(2.2f, 0.3f, 0.34f), rot * Quaternion.Euler(0f, 90f, 0f), trim, false);
            MapOBox(p + Vector3.up * 4.35f, new Vector3(0.36f, 0.36f, 0.36f),
                rot * Quaternion.Euler(45f, 0f, 45f), gem, true);
            // a bloom lantern hanging under the key stone
            MapBox(p + Vector3.up * 3.35f, new Vector3(0.05f, 0.5f, 0.05f), trim, false);
            MapBox(p + Vector3.up * 3f, new Vector3(0.24f, 0.3f, 0.24f), gem, true);
        }
    }
}
