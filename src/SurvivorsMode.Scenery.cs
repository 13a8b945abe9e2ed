/*
 * Builds the scenery for a freezer theme and a beach-avenue theme, plus shared city props,
 * entirely out of boxes. Each prop method stacks visual boxes with AddC around a ground point `c`.
 * Most props also add one simplified box with AddCol and pass a footprint radius to Block; the
 * small decor adds visual boxes only. BuildCopacabana measures everything from CopaShore, in bands
 * that run inland: sea, sand, a strip before the avenue, the avenue, a building row, then alley
 * furniture. NightGlow sets the final AddC argument for lamp heads, kiosk signs, tail lights and
 * some windows.
 */
using UnityEngine;
using Unity.Netcode;
using Unity.Collections;

namespace SelvaNex
{
    public partial class SurvivorsMode
    {
        // ============ THEMED: FREEZER ============
        void GeladeiraProps(Pal p)
        {
            // Each loop asks PickSpot for a spot with its own clearance values and places one prop
            // there. A failed PickSpot simply skips that iteration, so fewer props than the AK
            // count can appear.
            for (int i = 0; i < AK(40); i++)
                if (PickSpot(2f, 1f, 3f, out Vector3 c)) GiantIceCube(c);
            for (int i = 0; i < AK(26); i++)
                if (PickSpot(2.4f, 0.8f, 3f, out Vector3 c)) IceCreamTub(c, i);
            for (int i = 0; i < AK(22); i++)
                if (PickSpot(0.8f, 0.8f, 2f, out Vector3 c)) GiantPopsicle(c, i);
            for (int i = 0; i < AK(16); i++)
                if (PickSpot(1.4f, 0.8f, 2f, out Vector3 c)) MilkCarton(c);
            // The small filler adds two boxes per spot: a 0.5 cube resting on the ground and a
            // 0.14 cube offset up and to one side. It adds no collision box and calls no Block.
            for (int i = 0; i < AK(60); i++)
                if (PickSpot(0.5f, 0.6f, 1f, out Vector3 c))
                { AddC(c + Vector3.up * 0.25f, Vector3.one * 0.5f, H("6ac84a"), false); AddC(c + new Vector3(0.1f, 0.4f, 0.1f), Vector3.one * 0.14f, H("aaf08a"), false); }
        }

        // Giant ice cube — translucent with trapped bubbles
        void GiantIceCube(Vector3 c)
        {
            // The cube's size `s` scales every part below, including the collision box and the
            // Block radius.
            float s = R(1.6f, 3.2f);
            // Centring at s*0.5-0.2 sinks the cube 0.2 into the ground. For s = 2, it spans y -0.2
            // to 1.8.
            AddC(c + Vector3.up * (s * 0.5f - 0.2f), Vector3.one * s, H("bfeaff"), true);
            // The inner cube is 0.82 of the outer size and shares its centre, so it sits wholly
            // inside the outer shell.
            AddC(c + Vector3.up * (s * 0.5f - 0.2f), Vector3.one * s * 0.82f, H(""), true);
            // The highlight's z of s*0.501 lies just outside the front face at s*0.5, so the two
            // surfaces are not coplanar. For s = 2, the highlight is at y 1.64 and z 1.002.
            AddC(c + new Vector3(-s * 0.2f, s * 0.82f, s * 0.501f), new Vector3(s * 0.3f, s * 0.1f, 0.02f), Color.white, true);
            // The collision box is centred at s*0.5 without the 0.2 sink, so it rests on y 0
            // rather than matching the sunk visual.
            AddCol(c + Vector3.up * (s * 0.5f), Vector3.one * s);
            Block(c, s * 0.6f);
        }

        // Ice cream tub with a colourful lid
        void IceCreamTub(Vector3 c, int i)
        {
            string[] flavors = new[] { "ff8ac8", "8a5a3a", "fff4e8", "8aff8a" };
            float s = R(1.4f, 2.2f);
            // The body is centred at 0.6s with height 1.2s, so it stands on y 0. For s = 2, it
            // spans y 0 to 2.4.
            AddC(c + Vector3.up * (0.6f * s), new Vector3(2.4f * s, 1.2f * s, 1.8f * s), H(""), false); // tub body
            // The lid uses flavour index i%4 and the scoop uses (i+1)%4. With four entries, the
            // two indices always differ. For example, i = 3 gives a lid at index 3 and a scoop at
            // index 0.
            AddC(c + Vector3.up * (1.25f * s), new Vector3(2.2f * s, 0.2f * s, 1.6f * s), H(flavors[i % flavors.Length]), false); // lid
            AddC(c + new Vector3(0, 1.4f * s, 0), new Vector3(1.2f * s, 0.2f * s, 0.9f * s), H(flavors[(i + 1) % flavors.Length]), false); // scoop top
            // The label's z of 0.905s sits just past the body's half-depth of 0.9s, which keeps it
            // in front of the front face.
            AddC(c + new Vector3(0, 0.6f * s, 0.905f * s), new Vector3(1.6f * s, 0.5f * s, 0.01f), H(""), false); // nutrition label
            // Only the spoon's z offset of 0.2 and its width are unscaled, so the spoon keeps a
            // fixed thickness at any tub size.
            AddC(c + new Vector3(0.6f * s, 1.6f * s, 0.2f), new Vector3(0.2f, 1f * s, 0.2f), H(""), false); // spoon
            AddCol(c + Vector3.up * (0.65f * s), new Vector3(2.4f * s, 1.3f * s, 1.8f * s));
            Block(c, 1.4f * s);
        }

        // Giant popsicle stick with a colour
        void GiantPopsicle(Vector3 c, int i)
        {
            string[] cols = new[] { "ff5a8a", "ffd21a", "6ac8ff", "8aff6a" };
            // The pop height `h` stacks on top of the 1.2-tall stick. With h = 3, the pop spans y
            // 1.2 to 4.2.
            float h = R(2.4f, 4f);
            AddC(c + Vector3.up * 0.6f, new Vector3(0.24f, 1.2f, 0.16f), H("e8c48a"), false); // stick
            AddC(c + Vector3.up * (1.2f + h * 0.5f), new Vector3(1f, h, 0.5f), H(cols[i % cols.Length]), false); // popsicle
            // The cap band is centred at 0.85h with thickness 0.15h, so it covers 0.775h to 0.925h
            // above the stick. It is 0.02 wider and deeper than the pop so it shows around it.
            AddC(c + Vector3.up * (1.2f + h * 0.85f), new Vector3(1.02f, h * 0.15f, 0.52f), Shade(H(cols[i % cols.Length]), 1.15f), false); // cap
            AddC(c + new Vector3(-0.25f, 1.2f + h * 0.4f, 0.26f), new Vector3(0.12f, h * 0.5f, 0.01f), Color.white, false); // streak
            AddCol(c + Vector3.up * (1.2f + h * 0.5f), new Vector3(1f, h + 1.2f, 0.5f));
            Block(c, 0.6f);
        }

        // Milk carton tower
        void MilkCarton(Vector3 c)
        {
            // The carton body spans y 0 to 2.8. The gable top at 3.1, with height 0.6, reaches
            // 3.4.
            AddC(c + Vector3.up * 1.4f, new Vector3(1.4f, 2.8f, 1.4f), H(""), false);
            AddC(c + Vector3.up * 1.2f, new Vector3(1.42f, 1f, 1.42f), H(""), false); // gable base
            AddC(c + new Vector3(0, 3.1f, 0), new Vector3(1.4f, 0.6f, 0.6f), H(""), false); // gable top
            // The logo's z of 0.715 sits just past the body's half-depth of 0.7.
            AddC(c + new Vector3(0.35f, 1.3f, 0.715f), new Vector3(0.4f, 0.4f, 0.01f), H(""), false); // logo
            AddCol(c + Vector3.up * 1.6f, new Vector3(1.4f, 3.2f, 1.4f));
            Block(c, 1f);
        }

        // ============ THEMED: COPACABANA BEACH ============
        void BuildCopacabana(Pal p)
        {
            // The beach is laid out between -lim and lim along one axis. Each loop variable named
            // z runs along world X, and the shore offset named x becomes world Z; the boat and
            // building positions below build their vectors that way.
            float lim = PlayLim + 2f;
            // Sand width from the shoreline, and where the avenue begins
            float seaW = 55f, mainW = 63f;

            // Palms along both sides
            for (float z = -lim; z < lim; z += R(11f, 16f))
            {
                // Band offsets are measured from this shore line: sand reaches shore+seaW (55),
                // and the avenue starts at shore+mainW (63).
                float sh = CopaShore(z);
                // Sea-side palms sit 1.2 inside the sand edge. Their angle is -PI/2 plus an offset
                // from R(-0.4f, 0.4f), while the inland palms take an angle from the full R(0,
                // 2*PI).
                if (BandSpot(z, sh + seaW - 1.2f, 0.6f, 0.6f, out Vector3 c)) Palm(c, -Mathf.PI * 0.5f + R(-0.4f, 0.4f));
                // An inland palm is placed only when mr.NextDouble() is below 0.6. It is shifted 5
                // along the coast and 7 past the avenue start.
                if (mr.NextDouble() < 0.6 && BandSpot(z + 5, sh + mainW + 7f, 0.5f, 0.6f, out c)) Palm(c, R(0f, Mathf.PI * 2f));
            }
            // Street lamps along the sidewalk
            for (float z = -lim + 6; z < lim; z += 22f)
                if (BandSpot(z, CopaShore(z) + mainW - 0.6f, 0.3f, 0.6f, out Vector3 c)) Lamp(c);
            // Beach kiosks (Biosk)
            for (float z = -lim + 20; z < lim; z += R(70f, 110f))
                if (BandSpot(z, CopaShore(z) + seaW - 6f, 3.2f, 0.6f, out Vector3 c)) Kiosk(c);
            // Lifeguard towers (torre de salva-vidas)
            for (float z = -lim + 40; z < lim; z += R(150f, 210f))
                if (BandSpot(z, CopaShore(z) + 9, 1.8f, 0.8f, out Vector3 c)) LifeguardTower(c);

            // Beach clutter on the sand
            for (int k = 0; k < AK(220); k++)
            {
                // Clutter lies 8 to 46 from the shore, which stays inside the 55-wide sand band.
                float z = R(-lim, lim), x = CopaShore(z) + R(8f, 46f);
                if (!BandSpot(z, x, 1.2f, 0.6f, out Vector3 c)) continue;
                // Multiples of 9 are tested first. So k = 45 gives a volleyball net, and k = 10
                // gives a towel plus a cooler. The cooler takes the first colour when k is even,
                // and every other k gets an umbrella.
                if (k % 9 == 0) Volleyball(c);
                else if (k % 5 == 0) { Towel(c, k); Cooler(c + new Vector3(1.1f, 0, 0.3f), k % 2 == 0 ? H("f6f8fa") : H("5a6470")); }
                else BeachUmbrella(c, k);
            }
            // Beach-gear vendors (cangueiro / carrinho de agua de coco)
            for (float z = -lim + 30; z < lim; z += R(55f, 90f))
                if (BandSpot(z, CopaShore(z) + seaW + 2.2f, 0.9f, 0.6f, out Vector3 c)) VendorCart(c, mr.Next(3));
            // Cars parked on the avenida beira-mar
            for (float z = -lim + 15; z < lim; z += R(28f, 60f))
                if (BandSpot(z, CopaShore(z) + mainW + (mr.NextDouble() < 0.5 ? 2.6f : 11f), 1.6f, 0.6f, out Vector3 c)) Car(c, mr.Next(5));
            // Boats floating on the sea
            for (int i = 0; i < AK(14); i++)
            {
                // A negative shore offset puts boats on the sea side, between 12 and 52 out. They
                // sit at height -0.35.
                float z = R(-lim, lim), x = CopaShore(z) - R(12f, 52f), h = -0.35f;
                // Every fourth index gets a full Boat. The others get two stacked small boxes.
                if (i % 4 == 0) Boat(new Vector3(z, h, x));
                else { AddC(new Vector3(z, h + 0.1f, x), new Vector3(1.2f, 0.3f, 1.2f), H(""), false); AddC(new Vector3(z, h + 0.18f, x), new Vector3(0.5f, 0.32f, 0.5f), H(""), false); }
            }

            // Buildings rise beyond the avenue in one row, with gaps for cross streets
            float row1 = mainW + 18f;
            // zc sweeps along the coast and advances on every pass, whether a building is placed
            // or not.
            float zc = -lim;
            while (zc < lim)
            {
                float w = R(14f, 24f);
                // When mr.NextDouble() is below 0.28, the sweep skips 14 to 18 units, which leaves
                // an open cross street.
                if (mr.NextDouble() < 0.28) { zc += R(14f, 18f); }
                else
                {
                    // The building centre is half its width ahead of zc. Its depth position is
                    // shore+row1+8, which is shore+89.
                    float zb = zc + w * 0.5f, xb = CopaShore(zb) + row1 + 8f;
                    // zc < lim does not stop zb from passing lim, so the centre is checked again
                    // here. If FreeSpot rejects the spot, that width is still consumed and becomes
                    // a gap.
                    if (Mathf.Abs(zb) < lim && FreeSpot(new Vector3(zb, 0, xb), w * 0.5f))
                    {
                        Building(new Vector3(zb, GroundY(zb, xb), xb), w, R(10f, 30f));
                    }
                    // The step is the building width plus a 1 to 4 spacing, so neighbours never
                    // overlap along the coast.
                    zc += w + R(1f, 4f);
                }
            }

            // Alley furniture tucked between the buildings — phone booths, news stands, benches, little trees
            for (int k = 0; k < AK(110); k++)
            {
                if (!PickSpot(1.4f, 0.5f, 2f, out Vector3 c)) continue;
                // A spot is rejected when it lies nearer the shore than row1+24, which is 105.
                // Here c.x is the along-coast coordinate.
                if (c.z < CopaShore(c.x) + row1 + 24f) continue;
                // k%6 cycles through booth, news stand and bench for remainders 0 to 2. Remainders
                // 3 to 5 all produce trees, so about half of the accepted spots get trees.
                if (k % 6 == 0) PhoneBooth(c); else if (k % 6 == 1) NewsStand(c); else if (k % 6 == 2) Bench(c); else AlmondTree(c, p);
            }
        }

        // Pole street lamp with a bulb
        void Lamp(Vector3 c)
        {
            AddC(c + Vector3.up * 2.5f, new Vector3(0.16f, 5f, 0.16f), H(""), false);
            // The arm is centred at z -0.5 with length 1, so it spans z 0 to -1. The head hangs at
            // its far end.
            AddC(c + new Vector3(0, 5f, -0.5f), new Vector3(0.12f, 0.12f, 1f), H(""), false);
            // NightGlow chooses both the head colour and the final AddC flag.
            AddC(c + new Vector3(0, 4.9f, -1f), new Vector3(0.5f, 0.24f, 0.5f), NightGlow ? H("") : H("e8eef4"), NightGlow);
            AddCol(c + Vector3.up * 2.5f, new Vector3(0.3f, 5f, 0.3f));
            Block(c, 0.3f);
        }

        // Biosk — boxy beach food shack with a tiled canopy
        void Kiosk(Vector3 c)
        {
            Color wall = H("3aa86a"), canopy = H("ffd2dc"), wood = H("a87a4a");
            // The wall box and the collision box below share the same centre and size.
            AddC(c + new Vector3(0, 1.3f, 0), new Vector3(4.4f, 2.6f, 3.4f), wall, false);
            AddC(c + new Vector3(0, 1.4f, 1.72f), new Vector3(3.6f, 1f, 0.06f), H(""), false); // hatch
            AddC(c + new Vector3(0, 0.95f, 2.0f), new Vector3(4f, 0.12f, 0.7f), wood, false); // counter
            // Three stools sit at x -1.3, 0 and 1.3, in front of the counter at z 2.6.
            for (int i = 0; i < 3; i++) AddC(c + new Vector3(-1.3f + i * 1.3f, 0.4f, 2.6f), new Vector3(0.5f, 0.8f, 0.5f), Jit(H("e84848"), 0.06f), false); // stools
            // Three canopy tiers shrink from 5.6 to 4.2 to 2.6 wide, stacked 0.2 apart, to form a
            // stepped roof.
            AddC(c + new Vector3(0, 2.75f, 0.3f), new Vector3(5.6f, 0.2f, 4.6f), canopy, false);
            AddC(c + new Vector3(0, 2.95f, 0.3f), new Vector3(4.2f, 0.2f, 3.4f), canopy, false);
            AddC(c + new Vector3(0, 3.15f, 0.3f), new Vector3(2.6f, 0.2f, 2f), canopy, false);
            AddC(c + new Vector3(0, 3.5f, 0.3f), new Vector3(0.2f, 0.6f, 0.2f), H(""), false); // aerial
            AddC(c + new Vector3(0, 2.35f, 1.74f), new Vector3(3f, 0.4f, 0.04f), H(""), NightGlow); // sign
            // Six bottles step 0.3 apart, from x -1.6 to -0.1, along the counter.
            for (int i = 0; i < 6; i++) AddC(c + new Vector3(-1.6f + i * 0.3f, 1.12f, 2.1f), new Vector3(0.24f, 0.26f, 0.24f), H("6ab84a"), false); // bottles display
            AddC(c + new Vector3(1.4f, 1.3f, 2.1f), new Vector3(0.05f, 0.4f, 0.05f), H("ff6aa8"), false); // straw
            AddCol(c + Vector3.up * 1.3f, new Vector3(4.4f, 2.6f, 3.4f));
            // A Block radius of 2.8 covers the half-diagonal of the 4.4 by 3.4 walls, which is
            // about 2.78.
            Block(c, 2.8f);
        }

        // Lifeguard tower (torre de salva-vidas) — tall, red and white, with a ladder and a flag
        void LifeguardTower(Vector3 c)
        {
            Color red = H("e84848"), white = H("ffffff");
            // The two nested loops produce the four corner legs at ±0.9. Each leg spans y 0 to
            // 3.2, just under the floor at 3.3.
            foreach (float lx in new[] { -0.9f, 0.9f })
                foreach (float lz in new[] { -0.9f, 0.9f })
                    AddC(c + new Vector3(lx, 1.6f, lz), new Vector3(0.18f, 3.2f, 0.18f), white, false); // legs
            AddC(c + new Vector3(0, 3.3f, 0), new Vector3(2.4f, 0.2f, 2.4f), red, false); // floor
            AddC(c + new Vector3(0, 4.2f, -0.9f), new Vector3(2.4f, 1.6f, 0.15f), white, false); // back wall
            AddC(c + new Vector3(0, 4.2f, -0.9f), new Vector3(2.42f, 0.4f, 0.16f), red, false); // red band
            AddC(c + new Vector3(0, 5.15f, 0), new Vector3(2.8f, 0.2f, 2.8f), red, false); // roof
            // Five steps climb from y 0.3 to 2.7 on the front side at z 1.4, outside the legs.
            for (int i = 0; i < 5; i++) AddC(c + new Vector3(0, 0.3f + i * 0.6f, 1.4f), new Vector3(0.8f, 0.08f, 0.2f), white, false); // ladder steps
            AddC(c + new Vector3(0, 6f, 0), new Vector3(0.06f, 1.6f, 0.06f), white, false); // flag pole
            AddC(c + new Vector3(0.35f, 6.5f, 0), new Vector3(0.7f, 0.45f, 0.02f), red, false); // flag
            // The collision box spans y 0 to 5.2, which covers the legs, cabin and roof but not
            // the flag above.
            AddCol(c + Vector3.up * 2.6f, new Vector3(2.4f, 5.2f, 2.4f));
            Block(c, 1.6f);
        }

        // Beach umbrella with a striped canopy
        void BeachUmbrella(Vector3 c, int i)
        {
            string[][] combos = new[] {
                new[] { "e84848", "f6f6f0" }, new[] { "2a8ae8", "ffd04a" }, new[] { "4ac85a", "ffd04a" }, new[] { "ff6aa8", "f6f6f0" }, new[] { "ff8a2a", "2a8ae8" } };
            // The umbrella index picks one of five colour pairs. Panels alternate between the
            // pair, and the towel and seat use the opposite member to the hub.
            string[] cols = combos[i % combos.Length];
            AddC(c + Vector3.up * 1.2f, new Vector3(0.08f, 2.4f, 0.08f), H(""), false); // pole
            for (int s = 0; s < 8; s++)
            {
                // Eight panels are spaced 45 degrees apart, 0.8 out from the pole.
                float a = s * Mathf.PI * 2f / 8f;
                Vector3 o = new Vector3(Mathf.Cos(a), 0, Mathf.Sin(a));
                // Each panel is stretched along its own direction. At 0 degrees it is 1.6 by 0.5;
                // at 45 degrees both sides are about 1.28.
                AddC(c + Vector3.up * 2.3f + o * 0.8f, new Vector3(Mathf.Abs(o.x) * 1.1f + 0.5f, 0.12f, Mathf.Abs(o.z) * 1.1f + 0.5f), H(cols[s % 2]), false); // panels
            }
            AddC(c + Vector3.up * 2.45f, new Vector3(0.8f, 0.14f, 0.8f), H(cols[0]), false); // hub
            Vector3 lean = c + new Vector3(0.8f, 0, 0.6f); // a towel and a chair leaning under the canopy
            AddC(lean + new Vector3(0, 0.3f, 0), new Vector3(0.6f, 0.06f, 0.8f), H(cols[1]), false); // towel
            AddC(lean + new Vector3(0, 0.6f, -0.45f), new Vector3(0.6f, 0.6f, 0.06f), H(cols[0]), false); // seat back
            // The umbrella adds no collision box and calls no Block, unlike the larger props.
            AddC(c + new Vector3(0, 0.02f, 0), new Vector3(2.4f, 0.02f, 2.4f), H("dcc490"), false); // sand mat
        }

        // Beach towel square
        void Towel(Vector3 c, int i)
        {
            string[] t = new[] { "ff6aa8", "2a8ae8", "ffd04a", "4ac85a" };
            Color col = H(t[i % t.Length]);
            AddC(c + new Vector3(0, 0.03f, 0), new Vector3(1f, 0.03f, 2f), col, false);
            // Three white stripes sit at z -0.6, 0 and 0.6 across the 2-long towel. Like the
            // umbrella, the towel adds no collision.
            for (int s = 0; s < 3; s++) AddC(c + new Vector3(0, 0.05f, -0.6f + s * 0.6f), new Vector3(1f, 0.02f, 0.18f), Color.white, false);
        }

        // Beach volleyball net — grey posts, white netting, white cross-band, and a ball on the sand
        void Volleyball(Vector3 c)
        {
            // Posts stand at x ±4. Each post adds its own collision box, and they are the only
            // collision the net has.
            foreach (float dx in new[] { -4f, 4f })
            {
                AddC(c + new Vector3(dx, 1.25f, 0), new Vector3(0.12f, 2.5f, 0.12f), H("5a6470"), false); // post
                AddCol(c + new Vector3(dx, 1.25f, 0), new Vector3(0.2f, 2.5f, 0.2f));
            }
            AddC(c + new Vector3(0, 2.35f, 0), new Vector3(8f, 0.06f, 0.04f), H("dce4ec"), false); // top band
            // Four net rows run from y 1.75 to 2.29, below the top band at 2.35.
            for (int s = 0; s < 4; s++) AddC(c + new Vector3(0, 1.75f + s * 0.18f, 0), new Vector3(8f, 0.02f, 0.02f), H("dce4ec"), false); // net rows
            // Sixteen strands are spaced 0.5 apart, from x -3.75 to 3.75, within the 8-wide net.
            for (int s = 0; s < 16; s++) AddC(c + new Vector3(-3.75f + s * 0.5f, 2.05f, 0), new Vector3(0.02f, 0.6f, 0.02f), H("dce4ec"), false); // vertical strands
            AddC(c + new Vector3(1.4f, 0.2f, 1.6f), Vector3.one * 0.4f, H("f6f6f0"), false); // a ball, left out on the sand
        }

        // Beach-gear vendor cart (cangueiro / agua de coco) — wheeled cart, umbrella, and its ware
        void VendorCart(Vector3 c, int kind)
        {
            // The kinds are 0, 1 and anything else, so the caller's mr.Next(3) covers all three
            // branches.
            Color body = kind == 0 ? H("ffffff") : kind == 1 ? H("3a2a1a") : H("4ac8ff");
            AddC(c + new Vector3(0, 0.75f, 0), new Vector3(1.6f, 0.9f, 0.9f), body, false); // cart
            foreach (float wx in new[] { -0.6f, 0.6f }) AddC(c + new Vector3(wx, 0.2f, 0.46f), new Vector3(0.36f, 0.36f, 0.08f), H("1a1a1a"), false); // wheels
            AddC(c + new Vector3(-0.9f, 1.1f, 0), new Vector3(0.6f, 0.06f, 0.06f), H("1a1a1a"), false); // handle
            if (kind == 0) // cangueiro — storage boxes stacked on the cart
            {
                AddC(c + new Vector3(-0.4f, 1.5f, 0), new Vector3(0.4f, 0.6f, 0.4f), H("5ac8ff"), false);
                AddC(c + new Vector3(0.4f, 1.5f, 0), new Vector3(0.4f, 0.6f, 0.4f), H("ffd04a"), false);
                AddC(c + new Vector3(-0.4f, 1.5f, 0.205f), new Vector3(0.3f, 0.2f, 0.01f), H("e8a050"), false); // biscuit packet
                AddC(c + new Vector3(0.4f, 1.5f, 0.205f), new Vector3(0.3f, 0.2f, 0.01f), H("ffe04a"), false); // chip packet
            }
            else if (kind == 1) // agua de coco — fruit piles on the deck
                AddC(c + new Vector3(0, 1.35f, 0), new Vector3(1.2f, 0.3f, 0.6f), H("ffe08a"), false);
            else // ice cream — a box freezer
                AddC(c + new Vector3(0, 1.3f, 0), new Vector3(1.4f, 0.2f, 0.7f), H("f4f8fa"), false);
            AddC(c + new Vector3(0, 2.4f, 0), new Vector3(0.06f, 1.4f, 0.06f), H("1a1a1a"), false); // umbrella pole
            // Only kind 2 gets the same pale canopy as its freezer box. The other kinds share one
            // canopy colour.
            AddC(c + new Vector3(0, 3.1f, 0), new Vector3(1.8f, 0.1f, 1.4f), kind == 2 ? H("f4f8fa") : H("e84848"), false); // canopy
            AddCol(c + Vector3.up * 0.75f, new Vector3(1.6f, 1.5f, 0.9f));
            Block(c, 0.9f);
        }

        // Car parked on the avenue — a saloon with a cabin, wheels and tail lights
        void Car(Vector3 c, int kind)
        {
            // kind indexes a five-entry array, so it must be 0 to 4. The caller passes mr.Next(5).
            Color body = H(new[] { "e84848", "2a8ae8", "ffd04a", "4ac85a", "f6f6f0" }[kind]);
            AddC(c + new Vector3(0, 0.65f, 0), new Vector3(3.8f, 0.8f, 1.8f), body, false); // body
            AddC(c + new Vector3(-0.2f, 1.35f, 0), new Vector3(2f, 0.7f, 1.6f), Shade(body, 1.08f), false); // cabin
            AddC(c + new Vector3(-0.2f, 1.35f, 0), new Vector3(1.9f, 0.5f, 1.62f), H("5a6470"), false); // windows
            foreach (float wx in new[] { -1.2f, 1.2f }) foreach (float wz in new[] { -0.9f, 0.9f })
                    AddC(c + new Vector3(wx, 0.3f, wz), new Vector3(0.6f, 0.6f, 0.2f), H("1a1a1a"), false); // wheels
            // The tail lights at x 1.91 sit just past the body's half-length of 1.9. Their last
            // AddC argument is NightGlow.
            AddC(c + new Vector3(1.91f, 0.75f, 0.6f), new Vector3(0.02f, 0.2f, 0.3f), H("ff4838"), NightGlow); // tail lights
            AddC(c + new Vector3(1.91f, 0.75f, -0.6f), new Vector3(0.02f, 0.2f, 0.3f), H("ff4838"), NightGlow);
            // Only kind 2 adds the extra roof box.
            if (kind == 2) AddC(c + new Vector3(-0.2f, 1.75f, 0), new Vector3(0.8f, 0.2f, 0.4f), H("1a1a1a"), false); // hatchback roof shade
            AddCol(c + Vector3.up * 0.9f, new Vector3(3.8f, 1.8f, 1.8f));
            Block(c, 1.7f);
        }

        // Fishing boat anchored on the sea
        void Boat(Vector3 c)
        {
            AddC(c + new Vector3(0, 0.2f, 0), new Vector3(1.6f, 0.5f, 4f), H("8a5030"), false); // hull
            AddC(c + new Vector3(0, 0.3f, 0), new Vector3(1.66f, 0.12f, 4.04f), H("5a3018"), false); // rub strake
            // The bow at z 2.1 extends past the hull's half-length of 2. The boat adds no
            // collision box or Block.
            AddC(c + new Vector3(0, 0.4f, 2.1f), new Vector3(1f, 0.4f, 0.5f), H("5a3018"), false); // bow
            AddC(c + new Vector3(0, 2.0f, -0.4f), new Vector3(0.1f, 3.4f, 0.1f), H("8a5030"), false); // mast
            AddC(c + new Vector3(0, 2.2f, 0.2f), new Vector3(0.04f, 2.4f, 1.2f), H("f4f8fa"), false); // sail
        }

        // ============ SHARED: BUILDINGS & CLUTTER ============
        void Building(Vector3 c, float w, float h)
        {
            string[] walls = { "f4c8a0", "a8d8f0", "f0e0a0", "f0b0c0", "c8e8c0", "e8e4dc", "ffd8a8" };
            Color wallCol = H(walls[mr.Next(walls.Length)]);
            // Every building is 14 deep. Only its width and height vary.
            float d = 14f;
            // The main box spans y -1 to h, so it sinks 1 below the ground point.
            AddC(c + Vector3.up * (h / 2 - 0.5f), new Vector3(w, h + 1f, d), wallCol, false);
            // a parapet and a flat roof cap
            AddC(c + Vector3.up * (h + 0.3f), new Vector3(w + 0.6f, 0.6f, d + 0.6f), Shade(wallCol, 0.85f), false);
            // window grid on the facing wall
            Color winOff = H("9ec4de"), winLit = H("ffe8a0");
            // For h = 10 and w = 14, this gives 3 rows and 4 columns. The minimum of 2 applies
            // only to small sizes.
            int rows = Mathf.Max(2, Mathf.FloorToInt(h / 3f));
            int cols = Mathf.Max(2, Mathf.FloorToInt(w / 3f));
            // zF places the windows and door 0.03 in front of the -z face.
            float zF = -d * 0.5f - 0.03f;
            for (int r = 0; r < rows; r++)
            {
                for (int cc = 0; cc < cols; cc++)
                {
                    // Columns are centred in equal slices of the width. For w = 14 and 4 columns,
                    // the centres fall at ±1.75 and ±5.25.
                    float wx = -w * 0.5f + (cc + 0.5f) * (w / cols);
                    float wy = 1.6f + r * 3f;
                    // Rows start at y 1.6 and rise in steps of 3. Any row above h-0.5 is dropped,
                    // so the top window never pokes through the roof.
                    if (wy > h - 0.5f) continue;
                    // Lit windows follow a fixed pattern over row, column and the integer part of
                    // c.x. For r = 1, cc = 2 and c.x = 10, the sum is 43, and 43 % 3 = 1, so that
                    // window stays unlit.
                    bool lit = NightGlow && ((r * 7 + cc * 13 + (int)c.x) % 3 == 0);
                    AddC(c + new Vector3(wx, wy, zF), new Vector3(1.4f, 1.3f, 0.06f), lit ? winLit : winOff, lit);
                    // window ledge every other row
                    if (r % 2 == 1) AddC(c + new Vector3(wx, wy - 0.8f, zF - 0.5f), new Vector3(2f, 0.12f, 1f), Shade(wallCol, 0.9f), false);
                }
            }
            // door at ground
            AddC(c + new Vector3(0, 1.4f, zF), new Vector3(3, 2.8f, 0.1f), H("6a4a2a"), false);
            // The collision box spans y 0 to h and does not include the 1-unit sink or the
            // parapet.
            AddCol(c + Vector3.up * (h / 2), new Vector3(w, h, d));
            // The footprint goes straight into blockers with radius 0.55 times the larger side.
            // For w = 20, that is 11.
            blockers.Add(new Vector4(c.x, c.z, Mathf.Max(w, d) * 0.55f, 0));
        }

        void PhoneBooth(Vector3 c)
        {
            AddC(c + Vector3.up * 1.1f, new Vector3(0.14f, 2.2f, 0.14f), H("202020"), false); // pole
            // The booth hangs at 2.1, raised on the pole, and is offset 0.25 toward +z.
            AddC(c + new Vector3(0, 2.1f, 0.25f), new Vector3(1.1f, 1.2f, 0.9f), H("e04848"), false); // booth
            AddC(c + new Vector3(0, 2.1f, 0.5f), new Vector3(0.9f, 1f, 0.5f), H("ffa84a"), false); // list
            AddC(c + new Vector3(0, 2f, 0.1f), new Vector3(0.3f, 0.4f, 0.1f), H("1a1a1a"), false); // phone
            // The collision box spans y 0 to 2.8, enclosing both the pole and the raised booth.
            AddCol(c + Vector3.up * 1.4f, new Vector3(1, 2.8f, 1));
            Block(c, 0.6f);
        }

        void NewsStand(Vector3 c)
        {
            AddC(c + Vector3.up * 1.3f, new Vector3(3f, 2.6f, 2f), H("6a4a2a"), false); // display
            AddC(c + new Vector3(0, 1.4f, 1.02f), new Vector3(2.6f, 1.6f, 0.04f), H("ffe8a0"), false); // papers
            // Six clippings step 0.4 apart from x -1. They alternate height and colour on even and
            // odd k.
            for (int k = 0; k < 6; k++) AddC(c + new Vector3(-1 + k * 0.4f, 1.4f + (k % 2) * 0.4f, 1.05f), new Vector3(0.3f, 0.36f, 0.01f), H(k % 2 == 0 ? "e84848" : "2a8ae8"), false);
            AddC(c + new Vector3(0, 2.7f, 0.2f), new Vector3(3.4f, 0.16f, 2.6f), H("c04848"), false); // awning
            AddCol(c + Vector3.up * 1.3f, new Vector3(3f, 2.6f, 2f));
            Block(c, 1.7f);
        }

        void Bench(Vector3 c)
        {
            AddC(c + new Vector3(0, 0.45f, 0), new Vector3(2f, 0.1f, 0.6f), H("a87a4a"), false);
            AddC(c + new Vector3(0, 0.8f, -0.28f), new Vector3(2f, 0.5f, 0.08f), H("a87a4a"), false);
            // The bench adds visual boxes only, with no collision and no Block.
            foreach (float x in new[] { -0.8f, 0.8f }) AddC(c + new Vector3(x, 0.22f, 0), new Vector3(0.1f, 0.44f, 0.5f), H("1a1a1a"), false);
        }

        void AlmondTree(Vector3 c, Pal p)
        {
            float h = R(4f, 6f);
            // The trunk spans y -0.3 to h+0.3, reaching into the lower canopy layer.
            AddC(c + Vector3.up * (h / 2 - 0.3f), new Vector3(0.5f, h + 0.6f, 0.5f), Jit(H("5a3a1e"), 0.06f), false);
            // The two canopy layers take their base colours from the palette's leaf0 and leaf1.
            // The upper layer is narrower and sits 0.9 higher.
            AddC(c + Vector3.up * (h + 0.4f), new Vector3(R(3.5f, 5f), 1.2f, R(3.5f, 5f)), Jit(p.leaf0, 0.08f), false);
            AddC(c + Vector3.up * (h + 1.3f), new Vector3(R(2.4f, 3.4f), 1.0f, R(2.4f, 3.4f)), Jit(p.leaf1, 0.08f), false);
            // The collision box covers only the trunk, from y 0 to h, so the canopy does not
            // collide.
            AddCol(c + Vector3.up * (h / 2), new Vector3(0.5f, h, 0.5f));
            Block(c, 0.5f);
        }
    }
}
