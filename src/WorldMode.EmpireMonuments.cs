using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        static Color ImpHex(string h) { return VoxelFactory.Hex(h); }
        // === The Colossus of Rubble Queen — a monument of SMASHED to her own colossus. ===
        static void MColossus(ImpB b)
        {
            b.Foundation(9f, 9f);
            b.Box(-8.4f, 0f, -8.4f, 8.4f, 1.2f, 8.4f, b.StoneD, true);              // low plinth
            b.Box(-7f, 1.2f, -7f, 7f, 4.8f, 7f, b.Marble, true);                     // lower base
            b.D(0f, 1.4f, 0f, 14.3f, 0.35f, 14.3f, b.Gold, false);                   // gold belt
            b.D(0f, 4.6f, 0f, 14.3f, 0.35f, 14.3f, b.Gold, false);                   // second belt
            b.Box(-6.2f, 4.8f, -6.2f, 6.2f, 6f, 6.2f, b.StoneL, true);               // upper tier (light stone)
            b.StairsZ(0f, -8.4f, -1, 5f, 1.2f, 0.4f, null);                          // step in from the sea
            b.D(0f, 3f, -7.06f, 4.4f, 2.6f, 0.12f, b.Gold, false);                   // gold door banner
            b.Dyn(0, new Vector3(0f, 3f, -7.2f), 2.3f, 0f, 0f, 0, null);
            // One brazier stands at each corner of the plinth, at (±7.7, ±7.7), on the plinth top
            // at height 1.2.
            for (int sx = -1; sx <= 1; sx += 2) for (int sz = -1; sz <= 1; sz += 2) b.Brazier(sx * 7.7f, 1.2f, sz * 7.7f, 1.1f);
            Color crack = b.Marble, steel = Color.Lerp(b.Marble, b.StoneD, 0.35f), gold = b.Gold;
            // g is the top of the upper tier at 6, and every part of the figure is placed relative
            // to it.
            float g = 6f;
            for (int s = -1; s <= 1; s += 2)
            {
                b.Box(s * 0.5f, g, -1.8f, s * 2.9f, g + 2.2f, 1.6f, steel, true);   // toppled greaves
                b.Box(s * 0.7f, g + 2.2f, -1.2f, s * 2.6f, g + 10f, 1.1f, crack, true); // raised calves
                b.D(s * 1.65f, g + 6.2f, -1.35f, 2.2f, 1.4f, 0.4f, gold, false);     // arm banners
                b.D(s * 1.65f, g + 2.4f, -1.9f, 2.6f, 0.4f, 0.3f, gold, false);
            }
            b.Box(-3.1f, g + 10f, -1.7f, 3.1f, g + 12.6f, 1.7f, steel, true);        // torso slab
            b.D(0f, g + 12.4f, 0f, 6.5f, 0.6f, 3.7f, gold, false);                   // gorget band
            b.Box(-3.4f, g + 12.6f, -1.9f, 3.4f, g + 19f, 1.9f, crack, true);        // hold (heart reliquary)
            b.D(0f, g + 16f, -2f, 5.4f, 4.6f, 0.3f, Color.Lerp(crack, Color.white, 0.4f), false); // pale reliquary face
            b.D(0f, g + 16.4f, -2.2f, 1.6f, 1.6f, 0.2f, gold, true);                 // reliquary frame
            for (int r = 0; r < 8; r++)
            {
                // The eight gold studs are 45° apart on a circle of radius 1.4 around the
                // reliquary frame at height g + 16.4.
                float a = r * Mathf.PI / 4f;
                b.D(Mathf.Cos(a) * 1.4f, g + 16.4f + Mathf.Sin(a) * 1.4f, -2.25f, 0.4f, 0.4f, 0.12f, gold, false);
            }
            for (int s = -1; s <= 1; s += 2)
            {
                b.Box(s * 3.2f, g + 17.2f, -2.1f, s * 5.6f, g + 19.7f, 2.1f, crack, true); // shoulder pauldron
                b.D(s * 4.4f, g + 19.8f, 0f, 2.6f, 0.3f, 4.4f, gold, false);
                b.Box(s * 3.4f, g + 13.6f, -1.4f, s * 5.1f, g + 17.4f, 1.2f, crack, true); // upper arm
                b.Box(s * 2.8f, g + 12.6f, -2.8f, s * 4.6f, g + 14.6f, 0.4f, crack, true); // forearm out in front
                b.Box(s * 1.2f, g + 11.6f, -4.7f, s * 3.2f, g + 13.6f, -2.4f, crack, true); // fist
            }
            b.Box(-1.8f, g + 11.2f, -5.3f, 1.8f, g + 13.3f, -3.6f, gold, true);      // her staff beside the heart
            b.Box(-0.5f, 4.8f, -4.9f, 0.5f, g + 10.8f, -3.9f, ImpHex("dfe6f0"), true);
            b.D(0f, g + 4.6f, -4.95f, 0.25f, 9f, 0.1f, Color.Lerp(b.A, Color.white, 0.5f), true);
            b.Box(-2.7f, g + 10.8f, -5f, 2.7f, g + 11.4f, -3.8f, gold, true);
            b.Box(-0.6f, g + 13.2f, -5f, 0.6f, g + 14.2f, -3.8f, gold, true);
            b.Box(-1f, g + 19f, -1f, 1f, g + 20f, 1f, steel, true);                  // neck
            b.Box(-1.8f, g + 20f, -1.9f, 1.8f, g + 23.4f, 1.9f, crack, true);        // head block
            b.D(0f, g + 21.8f, -1.96f, 2.6f, 0.4f, 0.1f, Color.Lerp(b.A, Color.white, 0.55f), true); // visor slit glows
            b.D(0f, g + 21f, -2f, 0.4f, 1.6f, 0.12f, gold, false);                   // brow nose-guard
            b.Box(-0.3f, g + 23.4f, -2.2f, 0.3f, g + 25f, 2.4f, b.A, true);          // radiant shard crown
            b.Box(-0.3f, g + 24.4f, 0.8f, 0.3f, g + 25.6f, 3.6f, b.A, true);
            b.D(0f, g + 25.2f, 3.4f, 0.6f, 1.2f, 1.4f, b.RoofD, false);
            b.Box(-4.2f, g + 6f, 1.9f, 4.2f, g + 19f, 2.7f, b.A, true);
            b.Box(-4.8f, g + 2.6f, 2.4f, 4.8f, g + 8f, 3.4f, b.A, true);
            b.D(0f, g + 2.8f, 3.45f, 9.6f, 0.4f, 0.1f, gold, false);                 // shattered cloak (back)
            for (int k = -2; k <= 2; k++) b.D(k*1.8f, g + 9f, 2.75f, 0.5f, 12f, 0.1f, b.RoofD, false);
            b.D(0f, g + 19.2f, 2.3f, 8.8f, 0.5f, 0.9f, b.B, false);                  // the great cleave across the chest
        }

        // The arena plateau: a walled rim, two raised rings, a lamp ring, the
        // entrance lintel with banners, her hut and the rune circle with braziers.
        static void MArena(ImpB b)
        {
            b.Foundation(27.6f, 27.6f);
            Color sand = b.Sand, sl = b.StoneL, st = b.Stone, sd = b.StoneD;
            // heroic seal: a solid low cliff base (hides the wall footings)
            b.Raster(0f, 27.4f, 2f, (x, z) => { float hx = Mathf.Cos(Mathf.Atan2(z, x)) * 27.5f, hz = Mathf.Sin(Mathf.Atan2(z, x)) * 27.5f; return Mathf.Sqrt((x - hx) * (x - hx) + (z - hz) * (z - hz)) < 0.8f; }, true);
            // the dark rim wall with glass caps, broken at the south entrance
            int n = 28;
            for (int i = 0; i < n; i++) {
                // The half-step angle offset puts the segments between the axes. The later
                // outer-ring posts use whole steps, so they fall in between the segments.
                float ang = (i + 0.5f) / n * Mathf.PI * 2f, cx = Mathf.Cos(ang), cz = Mathf.Sin(ang);
                // Only the wall segments whose x offset lies within 3.5 of the centre line on the
                // negative-z side are skipped, which opens a gap about 7 wide at the south. The
                // half-step offset keeps every segment off the exact axes, so the gap stays
                // symmetric about x = 0.
                if (Mathf.Abs(cx * 27.5f) < 3.5f && cz < 0f) continue; // the south gap = entrance
                b.D(cx * 27.55f, 3.6f, cz * 27.55f, 2.1f, 3.6f, 2.1f, b.Dark, false);
                b.D(cx * 27.55f, 10.2f, cz * 27.55f, 2.1f, 3.4f, 2.1f, b.Dark, false);
                b.D(cx * 27.7f, 15.4f, cz * 27.7f, 1.2f, 1.2f, 1.2f, b.Glass, true);
            }
            for (int i = 0; i < n; i++)
                b.D(Mathf.Cos(i / (float)n * Mathf.PI * 2f) * 27.75f, 9f, Mathf.Sin(i / (float)n * Mathf.PI * 2f) * 27.75f, 0.9f, 18f, 0.9f, sl, false); // outer ring

            // two raised rings around the centre
            b.Raster(26.8f, 28.2f, 1.4f, (x, z) => { float d = Mathf.Sqrt(x * x + z * z); if (d <= 10.5f) return false; float tw = Mathf.Cos(Mathf.Atan2(z, x)); return d < 12.9f && Mathf.Abs(tw) > 0.45f; }, false);
            // The inner ring covers radius 5.9 to 7.8 and keeps cells where |cos(angle)| > 0.3,
            // which leaves narrower openings toward ±z than the outer ring.
            b.Raster(26.8f, 28.2f, 1.4f, (x, z) => { float d = Mathf.Sqrt(x * x + z * z); if (d > 7.8f || d <= 5.9f) return false; float tw = Mathf.Cos(Mathf.Atan2(z, x)); return Mathf.Abs(tw) > 0.3f; }, false);
            for (int i = 0; i < 32; i++) {
                float ang = i / 32f * Mathf.PI * 2f;
                b.C(Mathf.Cos(ang) * 26.6f, 18.6f, Mathf.Sin(ang) * 26.6f, 1f, 1.2f, 1f, sl, true);
            }
            for (int i = 0; i < 16; i++) { // bright lamps around the rim
                // The half-step offset places the lamps between the 32 ring caps. Alternate lamps
                // take b.A and b.B.
                float ang = (i + 0.5f) / 16f * Mathf.PI * 2f, cx = Mathf.Cos(ang) * 25.6f, cz = Mathf.Sin(ang) * 25.6f;
                b.D(cx, 21f, cz, 0.25f, 6f, 0.25f, b.WoodD, false);   // post
                b.D(cx, 24.2f, cz, 0.4f, 0.4f, 0.4f, b.Gold, false);  // lamp cap
                b.D(cx + 0.9f, 22.8f, cz, 1.6f, 1.4f, 0.08f, (i % 2 == 0) ? b.A : b.B, false); // lit by two of the realm's wisps
            }
            // the gap's stone lintels
            b.D(0f, 5.6f, -27.7f, 7.6f, 0.8f, 1.2f, b.StoneL, false);
            b.D(0f, 6.2f, -28.25f, 1f, 1f, 0.3f, b.Gold, false); // emblem under it
            b.BannerZ(-4.8f, 16.8f, -27.4f, -1, 2.2f, 7.4f, true);
            b.BannerZ(4.8f, 16.8f, -27.4f, -1, 2.2f, 7.4f, true);
            // her lair: a hut on the plateau — a bluff, columns and a pyramid roof
            b.Box(-5.5f, 11f, 19.4f, 5.5f, 13.4f, 23.6f, sl, true); // the hut's bluff
            for (int i = -2; i <= 2; i++)
                b.Column(i * 2.6f, 19.8f, 13.4f, 4.6f, 0.35f); // front columns
            b.Pyramid(0f, 21.6f, 18f, 6.2f, 2.8f, 2.4f, 4, b.Roof); // the hut's roof
            b.D(0f, 14.4f, 19.3f, 10.8f, 1.2f, 0.12f, b.A, false); // soft glowing card on the gable
            b.Dyn(0, new Vector3(0f, 16f, 19.2f), 2.2f, 180f, 0f, 0, null); // guide arrow on the card
            // the plateau's magic symbol on the ground + braziers around it
            b.Raster(3f, 4f, 0.5f, (x, z) => { float r = Mathf.Sqrt(x * x + z * z), th = Mathf.Atan2(z, x) - Time.time * 3.6f; return Mathf.Abs(r - 2.7f) < 0.5f || (x * x + z * z < 0.7f && (x * x + z * z > 0.3f) && (Mathf.Cos(th * 6f) > 0.55f)); }, false);
            // The four braziers sit on the diagonals at 45°, 135°, 225° and 315°, at radius 12.8.
            for (int i = 0; i < 4; i++) { float a = i * Mathf.PI / 2f + Mathf.PI * 0.25f; b.Brazier(Mathf.Cos(a) * 12.8f, 2.6f, Mathf.Sin(a) * 12.8f, 0.8f); }

        }
        // The harbour: a stone quay with a tiled floor, wooden decks on pilings,
        // bollards and a bench, the keeper's half-timbered house, net floats,
        // stacked troughs and a lighthouse.
        static void MHarbor(ImpB b)
        {
            // The quay body and the pilings reach down to -wd, and the lighthouse plinth starts
            // below that, so all three follow whatever depth b.drop holds.
            float wd = b.drop; // depth the quay and pilings reach down to
            b.Box(-15f, -wd, 5f, 15f, 0f, 18f, b.StoneD, true);
            b.Tiles(-14f, 6f, 14f, 17f, 0f, 2f, b.StoneL); // the quay's tiled floor
            void Deck(float x0, float z0, float x1, float z1) {
                b.Box(x0, -0.5f, z0, x1, 0f, z1, b.Wood, true);
                // Seams begin 0.6 in from the west edge and repeat every 2.4 while they stay
                // inside the deck. The dock deck (x from -5 to 5) gets seams at -4.4, -2.0, 0.4
                // and 2.8.
                for (float x = x0 + 0.6f; x < x1; x += 2.4f) // plank seams
                    b.D(x, 0.01f, (z0 + z1) * 0.5f, 0.08f, 0.04f, z1 - z0, b.WoodD, false);
                // pilings down below the deck — one post at each grid crossing
                for (float x = x0 + 0.5f; x <= x1 - 0.4f; x += Mathf.Max(1f, (x1 - x0 - 1f) / Mathf.Max(1, Mathf.RoundToInt((x1 - x0) / 4f))))
                    for (float z = z0 + 0.5f; z <= z1 - 0.4f; z += Mathf.Max(1f, (z1 - z0 - 1f) / Mathf.Max(1, Mathf.RoundToInt((z1 - z0) / 4f))))
                        b.Box(x - 0.4f, -wd - 0.5f, z - 0.4f, x + 0.4f, -0.5f, z + 0.4f, b.StoneD, true);
            }
            b.D(0f, -0.2f, 4.9f, 30f, 0.4f, 0.3f, b.StoneL, false);      // the quay's edge slab
            Deck(-5f, -18f, 5f, 5f);         // dock deck out from the quay toward the sea
            Deck(-15f, -11f, -5f, -7.5f);    // west deck
            Deck(5f, -3f, 15f, 0.5f);        // east deck
            Deck(8.5f, -12f, 11.5f, -3f);    // south deck
            // -- the harbour's mooring hardware: bollards spaced along the decks
            foreach (Vector2 mb in new Vector2[]{new Vector2(-4.5f,-17.4f),new Vector2(4.5f,-17.4f),
                new Vector2(-14.5f,-9.2f),new Vector2(14.5f,-1.2f),new Vector2(-4.5f,-6f),new Vector2(4.5f,-8f)})
            {
                b.D(mb.x, 0.35f, mb.y, 0.5f, 0.7f, 0.5f, b.Iron, false); // bollard post
                b.D(mb.x, 0.75f, mb.y, 0.7f, 0.12f, 0.7f, b.Iron, false); // the head of it
            }
            // a bench + a mooring line: the working harbour, atmosphere only
            b.D(-10f, -0.1f, -14.5f, 2.4f, 1.2f, 6f, b.WoodD, false); // bench base
            b.D(-10f, 0.5f, -14.5f, 2.6f, 0.2f, 6.2f, b.Wood, false); // bench seat
            b.D(-10f, 3f, -14.2f, 0.2f, 5f, 0.2f, b.WoodD, false);    // mooring-line post
            b.D(-10f, 3.4f, -14.4f, 0.06f, 3f, 2.4f, b.Plaster, false); // hull silhouette over the bench (a moored boat seen across the harbour)
            b.D(-10f, 3.4f, -14.4f, 0.08f, 0.6f, 2.4f, b.A, false);     // its name-plate, gold-lit
            // the Keeper's House: a two-storey half-timbered house on the quay
            b.Box(-14f, 0f, 9f, -1f, 6f, 17f, b.Plaster, true); // cream plaster body
            b.Box(-14.3f, 0f, 8.7f, -0.7f, 1.4f, 17.3f, b.StoneD, true); // stone foundation
            for (int k = 0; k < 6; k++) b.D(-13.5f + k * 2.5f, 3.4f, 8.95f, 0.3f, 5.2f, 0.12f, b.WoodD, false); // half-timber framing
            b.D(-7.5f, 4f, 8.95f, 13f, 0.3f, 0.12f, b.WoodD, false); // a floor band
            b.DoorZ(-7.5f, 0f, 9f, -1, 3.4f, 3.6f); // the ground doorway
            b.WinZ(-12f, 3.6f, 9f, -1, 1f, 1.2f);
            b.WinZ(-3f, 3.6f, 9f, -1, 1f, 1.2f);
            b.GableX(-14.6f, -0.4f, 8.4f, 17.6f, 6f, 6, 0.75f, b.Roof); // the pitched roof
            b.BannerZ(-7.5f, 10.3f, 8.4f, -1, 1.8f, 3.2f, false);     // its pennant
            for (int i = 0; i < 5; i++) // net-floats on the quay
                b.C(2f + (i % 3) * 1.3f, 0.6f + (i/3) * 1.2f, 8f + (i%2)*0.3f, 1.2f, 1.2f, 1.2f, (i%2==0)?b.Wood:b.WoodD, true);
            for (int i = 0; i < 3; i++) b.C(7f + i * 1.1f, 0.65f, 7.2f, 0.9f, 1.3f, 0.9f, ImpHex("8a5a34"), true); // buoy stack
            // rope coil by the stacked flower-troughs
            b.Box(11f, 0f, 10f, 12.2f, 9f, 11.2f, b.WoodD, true); // stacked troughs
            b.D(9.4f, 8.6f, 10.6f, 5f, 0.5f, 0.5f, b.WoodD, false); // rope coil
            b.D(7.3f, 6.2f, 10.6f, 0.06f, 4.4f, 0.06f, b.Iron, false); // a mast post
            b.D(7.3f, 3.6f, 10.6f, 1.1f, 1.1f, 1.1f, b.Wood, false); // a lantern on that post

            // === THE TOWER: a lighthouse — a submerged plinth, eight stone rings, an
            // iron collar with crenellations, a lit lantern room with posts, a cone
            // roof and a door at its foot.
            float cx = 10f, cz = -14f;
            b.Oct(cx, cz, -wd - 0.5f, 1.2f, 3.8f, b.StoneD, true); // submerged plinth
            // Eight rings, each 0.08 narrower than the one below.
            for (int i = 0; i < 8; i++)
                b.Oct(cx, cz, 1.2f + i*3.1f, 1.2f + (i+1)*3.1f, 2.7f - i*0.08f, (i%2==0)?ImpHex("f2efe6"):b.A, true); // stone rings
            b.Oct(cx, cz, 26f, 26.7f, 3.3f, b.Iron, true); // iron collar
            b.RingCrenel(cx, cz, 3.1f, 26.7f, 12, 0.7f, 0.25f, b.Iron); // rim crenellations
            b.Oct(cx, cz, 26.7f, 29.8f, 1.8f, ImpHex("fff1b0"), true, true); // floodlit lantern room
            // The lantern-room posts are set on the diagonals at radius 1.75, just inside the 1.8
            // lantern shell.
            for (int i = 0; i < 4; i++) { float ang = i*Mathf.PI/2f+Mathf.PI/4f; b.D(cx+Mathf.Cos(ang)*1.75f, 28.25f, cz+Mathf.Sin(ang)*1.75f, 0.25f, 3.1f, 0.25f, b.Iron, false); }
            b.Spire(cx, cz, 29.8f, 2.3f, 3.4f, 4, b.Roof, true); // cone roof
            b.DoorZ(cx, 1.2f, cz - 2.7f, -1, 1.2f, 2.2f); // door at the foot
            b.Dyn(4, new Vector3(cx, 28.3f, cz), 26f, 0f, 0f, 0, null); // the lantern's light
        }
        // THE MAGE TOWER: a stepped stone base, a tall glowing core banded with
        // rune rings, a spiral of blocks with gold studs climbing it, alternating
        // windows, the base door, a top platform with a parapet, marble posts, a
        // cap and a tall spire, with its lights and effects.
        static void MMageTower(ImpB b)
        {
            Color moss = ImpHex("5a5f86"), shg = ImpHex("7a80aa");
            b.Foundation(8f, 8f);
            float[] rr = new float[]{7.6f,7.2f,6.8f,6.4f,6.0f,5.6f};
            // Each tier is 0.5 tall and 0.4 narrower than the one below. The stack runs from
            // radius 7.6 down to 5.6 and ends at height 3.0, where the core begins. The lower
            // three tiers use dark stone.
            for (int k = 0; k < rr.Length; k++) b.Oct(0f, 0f, k*0.5f, (k+1)*0.5f, rr[k], (k<3)?b.StoneD:shg, true); // stone stack
            // These runes sit at 1.53, just above the top of the third tier at 1.5, so they rest
            // on its exposed ledge at radius 6.55.
            for (int i = 0; i < 16; i++) { float a = i*Mathf.PI/8f; b.D(Mathf.Cos(a)*6.55f, 1.53f, Mathf.Sin(a)*6.55f, 0.45f, 0.06f, 0.45f, b.Rune, true); }
            // the glowing core and its bright rune rings
            b.Oct(0f, 0f, 3f, 40f, 4.4f, moss, true); // core
            // The bright rings have radius 4.56, a little wider than the 4.4 core, so they show
            // around it. They start at y 8 and repeat every 5.6, with the last one at 36.
            for (int i = 0; i < 6; i++) b.Oct(0f, 0f, 8f+i*5.6f, 8.35f+i*5.6f, 4.56f, b.Rune, false, true); // bright rings
            // a spiral of blocks climbing the core, each with a gold stud
            for (int i = 0; i < 18; i++) { float a = i*0.85f, y = 5f+i*1.95f; float x = Mathf.Cos(a)*4.9f, z = Mathf.Sin(a)*4.9f;
                b.C(x, y, z, 1.2f, 2.6f, 1.2f, shg, true);
                b.D(Mathf.Cos(a)*5.55f, y+1.1f, Mathf.Sin(a)*5.55f, 0.35f, 0.35f, 0.35f, b.Gold, true); }
            // windows, alternating between the z faces and the x faces
            for (int i = 0; i < 5; i++) {
                // Window heights follow the ring spacing of 5.6 and sit 2.8 above each ring (8 +
                // 2.8), which puts every window midway between two bands.
                float y = 10.8f+i*5.6f; Color gl = Color.Lerp(b.A, Color.white, 0.4f);
                // Even rows face ±z and odd rows face ±x, so the openings alternate between the
                // two axes as the tower rises.
                if (i%2 == 0) { b.WinZ(0f, y, -4.42f, -1, 0.9f, 2f, gl); b.WinZ(0f, y, 4.42f, 1, 0.9f, 2f, gl); }
                else          { b.WinX(-4.42f, y, 0f, -1, 0.9f, 2f, gl); b.WinX(4.42f, y, 0f, 1, 0.9f, 2f, gl); }
            }
            b.DoorZ(0f, 3f, -4.42f, -1, 1.6f, 3.0f); // the base door
            b.Oct(0f, 0f, 40f, 41f, 6f, shg, true); // top platform
            for (int i = 0; i < 16; i++) { float a = i*Mathf.PI/8f; b.D(Mathf.Cos(a)*5.6f, 39.5f, Mathf.Sin(a)*5.6f, 0.7f, 1f, 0.7f, moss, false); } // parapet
            for (int i = 0; i < 6; i++) { float a = i*Mathf.PI/3f, px = Mathf.Cos(a)*4.9f, pz = Mathf.Sin(a)*4.9f; b.Oct(px, pz, 41f, 49f, 0.5f, b.Marble, true); b.D(px, 45f, pz, 1.2f, 0.3f, 1.2f, b.Rune, true); } // marble posts with rune bands
            b.Oct(0f, 0f, 49f, 50.2f, 5.9f, shg, true); // cap
            b.Spire(0f, 0f, 50.2f, 4.6f, 7.6f, 8, b.Roof, true); // the spire
            b.Dyn(2, new Vector3(0f, 45f, 0f), 4.4f, 2f, 0f, 0, null);
            b.Dyn(3, new Vector3(0f, 45f, 0f), 3f, 18f, 60f, 14, b.Rune);
            b.Dyn(3, new Vector3(0f, 22f, 0f), 7.2f, 8f, -24f, 22, b.Rune);
            b.Dyn(3, new Vector3(0f, 33f, 0f), 6.4f, -10f, 30f, 20, Color.Lerp(b.B, Color.white, 0.4f));
        }
        // The Palace: a lawn with roads, fenced gardens and flowerbeds, a still
        // pool with a fountain column, the raised court with two wings, the
        // central hall with its door, and a tapering crown on top.
        static void MPalace(ImpB b)
        {
            // GENTLE ENTRY: level floor at y 0, walls start at y 0 and rise.
            b.Foundation(26f, 21f);
            b.Box(-25.4f, 0f, -20.4f, 25.4f, 0.25f, 3.4f, b.Grass, false); // lawn reaching the fence
            b.D(0f, 0.27f, -8.5f, 4f, 0.06f, 23.8f, ImpHex("ddd2b6"), false); // the approach road
            b.D(0f, 0.27f, -9f, 49f, 0.06f, 3f, ImpHex("ddd2b6"), false); // the cross road
            // the fences at the lawn's edge, a gap kept in the middle
            for (int s = -1; s <= 1; s += 2)
            {
                b.Box(s*2.6f, 0f, -21f, s*26f, 1.1f, -20.5f, b.StoneL, true);   // south fence
                b.Box(s*25.5f, 0f, -21f, s*26f, 1.1f, 3.5f, b.StoneL, true);    // side fence
                for (int i = 0; i < 7; i++) // post + gold finial along the fence
                {
                    // The fence posts start at x = 3 and step by 3.8, so the seventh post lands at
                    // 25.8. That sits just inside the side fence, which runs from 25.5 to 26.
                    float x = s * (3f + i * 3.8f);
                    b.D(x, 1.5f, -20.75f, 0.5f, 0.9f, 0.5f, b.StoneL, false);
                    b.D(x, 2.1f, -20.75f, 0.4f, 0.4f, 0.4f, b.Gold, false);
                }
                // gate pillars with gold orbs on either side of the middle gap
                b.C(s*2.6f, 1.8f, -20.75f, 1.1f, 3.6f, 1.1f, b.Marble, true);
                b.D(s*2.6f, 4f, -20.75f, 0.8f, 0.8f, 0.8f, b.Gold, true);
                // hedges inside, then the flowerbeds
                // (deep reds, pinks, golds, yellows, violets)
                float ha = s*5f, hb = s*23f, hL = Mathf.Min(ha,hb), hH = Mathf.Max(ha,hb);
                foreach (float hz in new[]{-18.5f,-11f,-7f,0.5f}) b.Box(hL, 0.25f, hz-0.45f, hH, 1.4f, hz+0.45f, b.Hedge, true);
                b.Box(hL, 0.25f, -18.5f, hL+0.9f, 1.4f, 0.5f, b.Hedge, true); // end caps
                b.Box(hH-0.9f, 0.25f, -18.5f, hH, 1.4f, 0.5f, b.Hedge, true);
                string[] FL = new[]{"ff7ab0","ffd34d","f4f0ff","e8584a","b98aff"};
                int fi = 0;
                // fi keeps counting across both flowerbeds and both sides, so the colour sequence
                // continues instead of restarting. The second bed offsets the index by 2 to start
                // on a different colour.
                for (float px = hL + 2f; px < hH - 1.5f; px += 2.4f)
                { for (float pz = -16.6f; pz < -12.6f; pz += 1.6f) { b.D(px, 0.55f, pz, 0.9f, 0.6f, 0.9f, ImpHex(FL[fi%FL.Length]), false); fi++; } }
                for (float px = hL + 2f; px < hH - 1.5f; px += 2.4f)
                { for (float pz = -5.2f; pz < -1.2f; pz += 1.6f) { b.D(px, 0.55f, pz, 0.9f, 0.6f, 0.9f, ImpHex(FL[(fi+2)%FL.Length]), false); fi++; } }
                // the cross road's pillars
                b.C(s*14f, 1.2f, -9f, 1.6f, 2.4f, 1.6f, b.StoneL, true);                // post footing
                b.C(s*14f, 3.4f, -9f, 0.9f, 2f, 0.7f, b.Marble, true);                  // pillar
                b.C(s*14f, 4.8f, -9f, 0.6f, 0.8f, 0.6f, b.Marble, true);                // pillar cap
                for (int j = 0; j < 4; j++) // iron lamp posts along the approach road
                {
                    float lz = -18f + j * 5.4f;
                    b.D(s*3f, 1.6f, lz, 0.25f, 3.2f, 0.25f, b.Iron, false);
                    b.D(s*3f, 3.4f, lz, 0.6f, 0.6f, 0.6f, b.Glass, true);
                }
            }
            // the STILL WATER POOL at the courtyard's heart: a low stone rim with
            // the surface just below its top, a marble column with a gold top and
            // four spring caps.
            b.Oct(0f, -9f, 0.25f, 1.1f, 4.2f, b.StoneL, true);
            // The water disc has radius 3.6 inside the rim of 4.2, and its top is at 1.0, just
            // below the rim's top at 1.1.
            b.Oct(0f, -9f, 0.6f, 1f, 3.6f, b.Water, false, false);
            b.Box(-0.6f, 1f, -9.6f, 0.6f, 7.4f, -8.4f, b.Marble, true);
            b.D(0f, 7.8f, -9f, 0.7f, 0.8f, 0.7f, b.Gold, true);
            for (int i = 0; i < 4; i++) { float a = i*Mathf.PI/2f; b.D(Mathf.Cos(a)*1.4f, 1.6f, -9f+Mathf.Sin(a)*1.4f, 0.3f, 1.2f, 0.3f, Color.Lerp(b.Water, Color.white, 0.5f), true); } // spring caps
            // the raised court
            b.Box(-24.5f, 0f, 4f, 24.5f, 2f, 20.5f, b.StoneL, true);
            b.StairsZ(0f, 4f, -1, 14f, 2f, 0.6f, null); // its entry steps
            // the two wings on the court, each with a corner tower
            for (int s = -1; s <= 1; s += 2)
            {
                // All three x positions are mirrored by s, so for s = -1 the inner edge is -12 and
                // the outer edge is -24, and Box receives them in descending order.
                float rx = s*12f, rw = s*24f, rp = s*18f;      // inner edge, outer edge, middle
                b.Box(rx, 2f, 8f, rw, 13f, 19.5f, b.Marble, true);
                b.D(rp, 7.4f, 7.9f, 12.2f, 0.4f, 0.2f, b.Gold, false);
                for (int k = 0; k < 4; k++) { b.WinZ(s*(13.6f+k*3f), 5f, 8f, -1, 1.2f, 2.6f); b.WinZ(s*(13.6f+k*3f), 10f, 8f, -1, 1.2f, 2.6f); }
                // The side windows face outward along ±x, using s as their facing sign so that
                // each wing's windows point away from the hall.
                b.WinX(rw, 5f, 12f, s, 1.2f, 2.6f);        // outer side windows
                b.WinX(rw, 5f, 16f, s, 1.2f, 2.6f);
                b.WinX(rw, 10f, 12f, s, 1.2f, 2.6f);
                b.WinX(rw, 10f, 16f, s, 1.2f, 2.6f);
                b.Pyramid(rp, 13.75f, 13f, 6.4f, 6.2f, 4f, 5, b.Roof);
                // the corner tower and its spire
                b.Oct(rw-s*0.4f, 8f, 2f, 16f, 1.6f, b.StoneL, true);
                b.Spire(rw-s*0.4f, 8f, 16f, 1.8f, 5f, 5, b.Roof, true);
                b.BannerZ(rp, 12.4f, 8f, -1, 2.2f, 5f, false); // the wing's banner
            }
            b.Box(-12f, 2f, 7f, 12f, 18f, 19.5f, b.Marble, true);   // the central hall
            b.D(0f, 10f, 6.9f, 24.2f, 0.4f, 0.2f, b.Gold, false);   // golden brim band
            for (int k = -2; k <= 2; k++) b.WinZ(k*4.4f, 11.5f, 7f, -1, 1.4f, 3f); // upper windows
            b.DoorZ(0f, 2f, 7f, -1, 3.2f, 5.2f);                     // the hall door
            for (int k = 0; k < 6; k++) b.Column(-10f+k*4f, 5.4f, 2f, 12f, 0.5f); // the front columns
            b.Box(-11.6f, 14f, 4.4f, 11.6f, 15.4f, 7f, b.Marble, true); // entablature over the columns
            b.D(0f, 14.7f, 4.35f, 23.2f, 0.4f, 0.12f, b.Gold, false);
            // Each pediment step is 0.6 higher and 2.2 narrower on each side than the one below.
            // The widths run from 22 down to 4.4, and only the lowest two steps are solid.
            for (int k = 0; k < 5; k++) b.Box(-11f+k*2.2f, 15.4f+k*0.6f, 4.6f, 11f-k*2.2f, 16f+k*0.6f, 7f, b.Marble, k<2); // stepped pediment
            b.Dyn(0, new Vector3(0f, 16.6f, 4.45f), 1.9f, 0f, 0f, 0, null); // the guide arrow
            b.Crenel(-12f, 7f, 12f, 19.5f, 18f, 0.4f, 0.7f, 0.7f, 0f, b.Gold);
            // THE CROWN: a marble drum with glass lights around it, then tapering
            // gold rings up to a marble mast with a glowing tip.
            b.Oct(0f, 13f, 18f, 22f, 6.6f, b.Marble, true);
            for (int k = 0; k < 8; k++) { float a = k*Mathf.PI/4f; b.D(Mathf.Cos(a)*6.7f, 20f, 13f+Mathf.Sin(a)*6.7f, 0.8f, 2.4f, 0.8f, b.Glass, true); }
            // The crown rings are each 1.15 tall, so the seven of them stack from 22 up to about
            // 30.05. The mast starts at 30. Every third ring uses b.A instead of gold, and only
            // the first three are solid.
            float[] ringR = new float[]{6.4f, 6.1f, 5.6f, 4.9f, 4f, 2.9f, 1.6f};
            for (int k = 0; k < ringR.Length; k++)
                b.Oct(0f, 13f, 22f + k*1.15f, 23.15f + k*1.15f, ringR[k], (k%3 == 2) ? b.A : b.Gold, k < 3); // tapering crown rings
            b.Oct(0f, 13f, 30f, 32f, 0.8f, b.Marble, true); // the mast
            b.D(0f, 32.9f, 13f, 1f, 1f, 1f, b.Rune, true);  // its glowing tip
        }
    }
}
