/*
 * Builds the giant props for the kitchen and fridge levels, the fridge's outer walls, and the stat
 * effects of bag items. KitchenGiants and FridgeGiants each run a series of placement loops. Each
 * loop asks GiantSpot for a point, and only on success calls a prop builder. The builder issues GB
 * and GStep calls with offsets relative to that point and the rotation, then finishes with one
 * Block call. The loop index i picks colours from small palettes so neighbouring props differ. Bag
 * items are read from bagPw through IP: ResetBagItems zeroes that state, and BagApplyItems folds
 * it into player and mode multipliers.
 */
using System;
using UnityEngine;
using Unity.Netcode;

namespace SelvaNex
{
    /// <summary>All giant stuff uses ONE solid colour per brick — no gaps, no
    /// outline — so the toys (cereal box, bottles, gelatine, pudding, fridge
    /// shelf) all read as flat-colour blocks like the rest of the game.
    ///
    /// Level 2 fills the map with kitchen props and level 3 with fridge props,
    /// closed in by the fridge walls.</summary>
    public partial class SurvivorsMode
    {
        void GiantSausage(Vector3 b, int rot)
        {
            // One base colour drives the whole sausage; the second layer uses a slightly darker
            // Shade of it, so changing c recolours both.
            Color c = H("a84034");
            GB(b, rot, 0, 1.2f, 0, 22f, 3.4f, 3f, c, true);
            GB(b, rot, 0, 1.2f, 0, 21f, 2.6f, 3.4f, Shade(c, .92f));
            // Runs with s = -1 and s = 1 only, mirroring the end piece to x = -11.4 and x = +11.4.
            for (int s = -1; s <= 1; s += 2)
                GB(b, rot, s * 11.4f, 1.2f, 0, 1f, 1, 1, H("ffd060"));
            // chop marks across the top
            for (int i = 0; i < 6; i++)
                GB(b, rot, -8 + i * 3.2f, 2.92f, 0, .4f, .06f, 2.8f, H("4a2018"));
            // Arguments follow the same x, z, height order used for every GStep in this file, so
            // this step sits at x = -6, z = 3.2 with height 1.6.
            GStep(b, rot, -6f, 3.2f, 1.6f, 2.6f, 2.4f, H("e8c890"));
            Block(b, 11);
        }

        void BottleCap(Vector3 b, int i)
        {
            // The palette index is i modulo 4, so i = 5 picks the second colour and any
            // non-negative i stays in range.
            string[] cols = { "e84848", "ffd21a", "4ac85a", "c8ccd6" };
            Color c = H(cols[i % cols.Length]);
            GB(b, 0, 0, .3f, 0, 2.6f, 1.6f, 2.6f, c, true);
            // Even t passes 2.9 then .5 for the two horizontal sizes and odd t swaps them, giving
            // bars along both axes from one loop.
            for (int t = 0; t < 4; t++)
                GB(b, 0, 0, .45f, 0, t % 2 == 0 ? 2.9f : .5f, 1.2f, t % 2 == 0 ? .5f : 2.9f, Shade(c, .88f));
            GB(b, 0, 0, 1.12f, 0, 1.6f, .04f, 1.6f, Color.white);
            Block(b, 1.6f);
        }

        // ================= KITCHEN (level 2) =================
        void KitchenGiants()
        {
            // The bound AK(n) is evaluated again on every pass, and a failed GiantSpot just skips
            // that pass, so fewer props than the bound can appear.
            for (int i = 0; i < AK(3); i++)
                if (GiantSpot(21f, 1.2f, out Vector3 t)) DinnerTable(t, mr.Next(4), i);
            for (int i = 0; i < AK(5); i++)
                if (GiantSpot(7f, 1f, out Vector3 t)) CerealBox(t, mr.Next(4), i, true);
            for (int i = 0; i < AK(5); i++)
                if (GiantSpot(9f, 1f, out Vector3 t)) CerealBox(t, mr.Next(4), i, false);
            for (int i = 0; i < AK(4); i++)
                if (GiantSpot(10f, 1f, out Vector3 t)) Toaster(t, mr.Next(4));
            for (int i = 0; i < AK(3); i++)
                if (GiantSpot(6f, 1f, out Vector3 t)) Blender(t, i);
            for (int i = 0; i < AK(6); i++)
                if (GiantSpot(6f, 1f, out Vector3 t)) BookTower(t, i);
            for (int i = 0; i < AK(4); i++)
                if (GiantSpot(11f, 1f, out Vector3 t)) GiantRollingPin(t, mr.Next(4));
            for (int i = 0; i < AK(5); i++)
                if (GiantSpot(8f, 1f, out Vector3 t)) FallenMug(t, mr.Next(4), i);
        }

        /// <summary>DINNER TABLE: a long wooden table with a checkered tablecloth hanging
        /// down its sides, a pepper mill, salt shaker, shoe box, pan and glass of water on
        /// top, and a chair at the far end with coloured steps beside it.</summary>
        void DinnerTable(Vector3 b, int rot, int i)
        {
            // Four named colours are reused across table, chair and cloth so their pieces stay
            // consistent.
            Color wood = H("a8784a"), dark = H("5a3020"), red = H("e83a3a"), cream = H("f8f4ee");
            // Every table-top item below is offset from top, so raising the table moves everything
            // on it.
            float top = 10f;                      // table top surface height
            // long table top
            GB(b, rot, 0, top - .4f, 0, 30f, .8f, 18f, wood, true);
            // legs
            foreach (float lx in new[] { -13.5f, 13.5f })
                foreach (float lz in new[] { -7.5f, 7.5f })
                    GB(b, rot, lx, (top - .8f) * .5f - .5f, lz, 1.6f, top - .8f + 1f, 1.6f, dark, true);
            // checkered tablecloth on top, and its skirt hanging down the sides
            for (int j = 0; j < 6; j++)
                for (int s = 0; s < 4; s++)
                    GB(b, rot, -12.5f + j * 5f, top + .03f, -6.75f + s * 4.5f, 5f, .06f, 4.5f,
                        (j + s) % 2 == 0 ? red : cream);
            // The skirt is drawn on the two long sides at z = ±9.05. The +1 on the positive side
            // shifts its colour pattern by one tile, so the two sides start on opposite colours.
            for (int s = -1; s <= 1; s += 2)
                for (int j = 0; j < 6; j++)
                    GB(b, rot, -12.5f + j * 5f, top - 1.6f, s * 9.05f, 5f, 3.2f, .1f,
                        (j + (s > 0 ? 1 : 0)) % 2 == 0 ? red : cream);
            // checkered square on TOP
            GB(b, rot, -6, top + .25f, -2, 9f, .5f, 9f, cream, true);
            GB(b, rot, -6, top + .27f, -2, 9.2f, .2f, 9.2f, red);                 // red border of the checker
            // pepper mill
            GB(b, rot, -7, top + 1f, -2.5f, 3f, 1f, 2.5f, dark, true);
            GB(b, rot, -4.6f, top + 1f, -1f, 2.6f, 1f, 2.6f, dark, true);          // salt shaker
            // big shoe box on the table
            GB(b, rot, 6, top + 3f, 3f, 5f, 6f, 5f, H(i % 2 == 0 ? "e84848" : "2a6ae8"), true);
            // Uses the same i-parity colour test as the box itself, so handle and box always
            // match.
            GB(b, rot, 8.9f, top + 3f, 3f, 1f, 3.4f, 1f, H(i % 2 == 0 ? "e84848" : "2a6ae8")); // handle on the open face
            GB(b, rot, 6, top + 5.9f, 3f, 4.2f, .2f, 4.2f, H("fffffa"));            // white lid on top of the box
            // the pan on the table
            GB(b, rot, 7, top + .8f, -5f, 7f, 1.6f, 5f, dark, true);
            GB(b, rot, 6, top + 2.6f, -5f, 3.4f, 3.4f, 3.4f, H("e83a3a"), true);
            GB(b, rot, 6, top + 4.6f, -5f, .4f, 1f, .4f, H("1a1820"));
            GB(b, rot, 8.6f, top + 2.1f, -5.2f, 1.4f, 1.4f, 4.6f, dark, true);    // handle
            // the glass of water by the shoe box
            GB(b, rot, 0, top + 2f, 6, 1.8f, 4f, 1.8f, H("eaf6fc"), true);
            GB(b, rot, 0, top + 4.2f, 6, 2f, .6f, 2f, H("8ac8ff"));
            // This block uses x = -12 and z = 5, the far corner of the table top from the pan.
            GB(b, rot, -12f, top + 1.3f, 5f, 4f, 2.6f, 2.4f, H("d8954a"), true);
            // one chair seat at the far end for a same-scale feel
            float chairZ = 12f;
            // Seat height is top - 4.2, which is 5.8 with top = 10, below the table surface.
            GB(b, rot, 0, top - 4.2f, chairZ, 9f, .8f, 8f, wood, true);
            foreach (float lx in new[] { -4f, 4f })
                foreach (float lz in new[] { -3.4f, 3.4f })
                    GB(b, rot, lx, 2.5f, chairZ + lz, .9f, 6.2f, .9f, dark, false);
            // Adds one explicit collider for the chair base via GOff and GSz with the same rot, in
            // place of per-leg collision.
            AddCol(GOff(b, rot, 0, 2.6f, chairZ), GSz(rot, 8.4f, 5.2f, 7.4f));
            GB(b, rot, 0, 10.5f, chairZ + 3.6f, 9f, 9f, .8f, wood, true);          // chair back
            GB(b, rot, -3, 6.9f, chairZ + 1.5f, 2.4f, 1.4f, 2.4f, H("e83a3a"), true); // cushion
            // chair arm, and coloured steps beside the chair
            GB(b, rot, 1.5f, 7.4f, chairZ - .5f, 5f, 2.4f, 4f, dark, true);
            GB(b, rot, 1.5f, 7.4f, chairZ + 1.52f, 3f, 1.6f, .06f, dark);
            string[] mugCols = { "2a6ae8", "4ac85a", "e8b800" };
            // Three steps at x = -14, -11, -8 rising 1.6, 3.2 and 4.8, with depth shrinking by .6
            // each step, each coloured from mugCols[j].
            for (int j = 0; j < 3; j++)
                GStep(b, rot, -14f + j * 3f, chairZ + 1f, 1.6f * (j + 1), 5f, 5f - j * .6f, H(mugCols[j]));
            // Block gets 20, the largest value any kitchen prop passes.
            Block(b, 20f);
        }

        void CerealBox(Vector3 b, int rot, int i, bool standing)
        {
            string[] cols = { "ffb02a", "e83a3a", "4ac8ff", "8a3ac8", "4ac85a" };
            Color c = H(cols[i % cols.Length]);
            // The second colour is two palette slots ahead of the first, so c and c2 always differ
            // in this five-colour palette; for example, i = 4 gives slots 4 and 1.
            Color c2 = H(cols[(i + 2) % cols.Length]);
            // The standing branch returns early, so the lying-box code below runs only when
            // standing is false.
            if (standing)
            {
                GStep(b, rot, 0, 0f, 15f, 10f, 4f, c);
                GB(b, rot, 0, 12.5f, 2.02f, 8f, 3f, .06f, Color.white);
                GB(b, rot, 0, 7, 2.03f, 5f, 5f, .06f, H("ffe080"));
                GB(b, rot, -1, 7.8f, 2.06f, .6f, .8f, .04f, H("1a1010"));
                GB(b, rot, 1, 7.8f, 2.06f, .6f, .8f, .04f, H("1a1010"));
                GB(b, rot, 0, 6.2f, 2.06f, 2.4f, .4f, .04f, H("1a1010"));
                GB(b, rot, 0, 2.4f, 2.03f, 6f, 2.4f, .06f, H("ffe080"));
                // Five small squares at x = -2.4 to 2.4 in steps of 1.2, in the contrasting colour
                // c2.
                for (int t = 0; t < 5; t++)
                    GB(b, rot, -2.4f + t * 1.2f, 3.8f, 2.05f, .8f, .8f, .04f, c2);
                Block(b, 6.5f);
                return;
            }
            // lying on its side: low wide box, cereal spilled out beside it
            GStep(b, rot, 0, 0f, 4f, 15f, 10f, c);
            GB(b, rot, 0, 4.02f, 0, 12f, .06f, 6f, Color.white);
            GB(b, rot, 7.6f, 2f, 0, .2f, 3.4f, 8f, Shade(c, .6f));
            // Ten cereal pieces scattered by R at x 9.5 plus 0 to 6 and z -5 to 5; Jit varies c2
            // slightly per piece.
            for (int i2 = 0; i2 < 10; i2++)
            {
                float xx = 9.5f + R(0, 6), zz = R(-5, 5);
                GB(b, rot, xx, .5f, zz, 1.4f, 1f, 1.4f, Jit(c2, .08f), true);
            }
            GStep(b, rot, -9f, 0f, 2f, 2.4f, 2.4f, H("fffaf4"));
            Block(b, 9f);
        }

        void Toaster(Vector3 b, int rot)
        {
            Color body = H("c8ccd6"), chrome = H("9aa0ac");
            // The toaster body is a GStep with height 7, which the slot pieces at y 7.02 sit just
            // above.
            GStep(b, rot, 0, 0f, 7f, 10f, 6f, body);
            GB(b, rot, 0, 1f, 0, 10.2f, .6f, 6.2f, chrome);
            // s = -1 and s = 1 place the two slots at x = ±2.2.
            for (int s = -1; s <= 1; s += 2)
            {   // two big slots with bread poking out
                GB(b, rot, s * 2.2f, 7.02f, 0, 1.2f, .06f, 4.6f, H("1a1412"));
                GB(b, rot, s * 2.2f, 8.6f, 0, 1f, 3.4f, 4.2f, H("d8954a"), true);
                GB(b, rot, s * 2.2f, 10.2f, 0, 1.02f, .3f, 4.2f, H("a8541a"));
            }
            GB(b, rot, 5.4f, 4f, 0, 1f, .8f, 1.6f, H("e83a3a"));
            // This is the only toaster piece that passes a second true flag.
            GB(b, rot, 0, 3.6f, 3.02f, 2f, .6f, .06f, H("1a1410"), false, true);
            // Four steps climb toward the toaster: x moves from -9.5 by 1.4, z drops from 4.5 by
            // 1.6, and height rises 1.5, 3, 4.5, 6.
            for (int i = 0; i < 4; i++)
                GStep(b, rot, -9.5f + i * 1.4f, 4.5f - i * 1.6f, 1.5f * (i + 1), 4f, 3f,
                    H(i % 2 == 0 ? "e8c48a" : "d8a868"));
            Block(b, 10f);
        }

        void Blender(Vector3 b, int i)
        {
            GStep(b, 0, 0, 0, 5f, 7f, 7f, H("3a3440"));
            // Three buttons at x -1.6, 0, 1.6; only the middle one (k == 1) gets the distinct
            // colour and the extra true flag.
            for (int k = 0; k < 3; k++)
                GB(b, 0, -1.6f + k * 1.6f, 2.5f, 3.52f, .9f, .9f, .06f, H(k == 1 ? "4affc8" : "c8ccd6"), false, k == 1);
            GB(b, 0, 0, 11, 0, 6f, 12f, 6f, H("dff2fa"), true);
            // Alternates between two fill colours by i parity.
            GB(b, 0, 0, 8.5f, 0, 5.4f, 6.8f, 5.4f, H(i % 2 == 0 ? "ff9a2a" : "8a3ac8"));
            GB(b, 0, 0, 17.4f, 0, 6.4f, .8f, 6.4f, H("c8ccd6"), true);
            GB(b, 0, 3.6f, 12, 0, 1.2f, 6f, 1.6f, H("8a949c"));
            Block(b, 5f);
        }

        void BookTower(Vector3 b, int i)
        {
            string[] cols = { "e83a3a", "2a6ae8", "4ac85a", "e8b800", "8a3ac8", "ff6aa8" };
            // y is the running height of the stack; it ends at 6 × 1.4 = 8.4 after the loop.
            float y = 0;
            for (int k = 0; k < 6; k++)
            {
                float h = 1.4f;
                // & 3 cycles rr through 0 to 3. rr 0 and 2 shift x by +1.8 and -1.8; rr 1 and 3
                // shift z by +1.8 and -1.8. Each book in a tower, and each tower's starting book,
                // is offset differently.
                int rr = (k + i) & 3;                     // each book shifted a different way
                float ox = rr == 0 ? 1.8f : rr == 2 ? -1.8f : 0f;
                float oz = rr == 1 ? 1.8f : rr == 3 ? -1.8f : 0f;
                Color c = H(cols[(k + i) % cols.Length]);
                // Only the bottom book is a GStep, with no y; the rest go through GB centred at y
                // + h/2 on the running height.
                if (k == 0) GStep(b, 0, ox, oz, h, 7f, 5f, c);
                else GB(b, 0, ox, y + h * .5f, oz, 7f, h, 5f, c, true);
                GB(b, 0, ox + 3.52f, y + h * .5f, oz, .06f, h * .8f, 4.6f, H("fff6d8")); // page stack
                y += h;
            }
            // The topping sits at y + 1.6, which is 10 after six books.
            GB(b, 0, 0, y + 1.6f, 0, 3.2f, 3.2f, 3.2f, H("8ac84a"), true);
            GStep(b, 0, -5.5f, 0, 1.2f, 2.4f, 2.4f, H("fffaf4"));
            Block(b, 6f);
        }

        void GiantRollingPin(Vector3 b, int rot)
        {
            Color c = H("d8b47a");
            GB(b, rot, 0, 1.6f, 0, 16f, 3.6f, 3.6f, c, true);
            GB(b, rot, 0, 1.6f, 0, 15.6f, 3.2f, 3.9f, Shade(c, .95f));
            // Handles at x = ±9.5, mirrored by s.
            for (int s = -1; s <= 1; s += 2)
                GB(b, rot, s * 9.5f, 1.4f, 0, 3f, 1.4f, 1.4f, H("a8784a"), true);
            for (int i = 0; i < 5; i++)
                GB(b, rot, -6 + i * 3f, 3.42f, R(-.8f, .8f), 1.2f, .06f, 1f, H("1a1010"));
            GStep(b, rot, 0, 3.6f, 1.6f, 2.4f, 2.4f, H("fffaf4"));
            Block(b, 10f);
        }

        void FallenMug(Vector3 b, int rot, int i)
        {
            // i parity picks one of two mug colours.
            Color c = H(i % 2 == 0 ? "f4f0e8" : "ffd04a");
            GB(b, rot, 0, 2.6f, 0, 9f, 5.6f, 6f, c, true);
            GB(b, rot, 4.52f, 2.6f, 0, .06f, 4.6f, 5f, H("dde4ee"));
            GB(b, rot, -1, 2.6f, 3.5f, 4f, 1.2f, 1f, c);                  // handle loop
            GB(b, rot, 9f, .05f, 0, 8f, .1f, 7f, H("e8508a"));           // spill
            // Two GStep blocks at heights 1.8 and 3.6 form a two-step climb on the mug's far side.
            GStep(b, rot, -8.6f, 0f, 1.8f, 2.4f, 2.4f, H("fffaf4"));
            GStep(b, rot, -6.2f, 0f, 3.6f, 2.4f, 2.4f, H("fffaf4"));
            Block(b, 8f);
        }

        // ================= FRIDGE (level 3) =================
        void FridgeGiants()
        {
            for (int i = 0; i < AK(3); i++)
                if (GiantSpot(23f, 2f, out Vector3 t)) GlassShelf(t, mr.Next(4), i);
            for (int i = 0; i < AK(5); i++)
                if (GiantSpot(10f, 1.6f, out Vector3 t)) EggCarton(t, mr.Next(4));
            for (int i = 0; i < AK(4); i++)
                if (GiantSpot(9f, 1.6f, out Vector3 t)) GiantIceCreamTub(t, mr.Next(4), i);
            for (int i = 0; i < AK(4); i++)
                if (GiantSpot(7f, 1.6f, out Vector3 t)) Pudim(t);
            for (int i = 0; i < AK(5); i++)
                if (GiantSpot(8f, 1.6f, out Vector3 t)) CheeseSteps(t, mr.Next(4));
            for (int i = 0; i < AK(6); i++)
                if (GiantSpot(3.5f, 1.4f, out Vector3 t)) BigBottle(t, i);
            for (int i = 0; i < AK(5); i++)
                if (GiantSpot(5f, 1.4f, out Vector3 t)) Gelatin(t, i);
        }

        /// <summary>The fridge interior, scaled: a glass shelf 40 units wide on four
        /// legs, food standing on it, and a zig-zag stair of pastel steps up the side,
        /// each drawn in ONE flat block colour.</summary>
        void GlassShelf(Vector3 b, int rot, int i)
        {
            // Everything on or under the shelf is measured from shelfY.
            float shelfY = 12f;
            // the glass plate
            GB(b, rot, 0, shelfY - .3f, 0, 40f, .6f, 16f, H("eaf6fc"), true);
            GB(b, rot, 0, shelfY - .62f, 7.9f, 40f, .3f, .3f, H("bfe8ff"), false, true);
            // a glass leg under each corner, with a coloured core and a cap
            string[] cupCols = { "c8203a", "8a3ac8", "ff8a2a", "e83a6a" };
            foreach (float lx in new[] { -17f, 17f })
                foreach (float zz in new[] { -6f, 6f })
                {
                    // Precedence makes this (i + (int)(lx + zz)) & 3, and & 3 keeps the index 0 to
                    // 3 even for negative sums. With i = 0, corners (-17, -6) and (-17, 6) give
                    // -23 and -11, both index 1; corners (17, -6) and (17, 6) give 11 and 23, both
                    // index 3.
                    Color c = H(cupCols[i + (int)(lx + zz) & 3]);
                    // Leg arguments mirror the table's, with shelfY = 12: they work out to 5.2 and
                    // 12.4.
                    GB(b, rot, lx, (shelfY - .6f) * .5f - .5f, zz, 4f, shelfY - .6f + 1f, 4f, H("eaf6fc"), true);
                    GB(b, rot, lx, (shelfY - .6f) * .4f, zz, 3.6f, (shelfY - .6f) * .7f, 3.6f, c);
                    GB(b, rot, lx, shelfY - 1f, zz, 4.4f, .8f, 4.4f, H("e8b800"));
                }
            // food standing on the shelf
            GB(b, rot, -12, shelfY + 4f, -3f, 3f, 8f, 3f, H("e83a3a"), true);
            // Several items here pass H an empty string, so their colour is whatever H returns for
            // "".
            GB(b, rot, -12, shelfY + 8.6f, -3f, 1.2f, 1.2f, 1.2f, H(""));
            GB(b, rot, -8, shelfY + 3.5f, -3f, 3f, 7f, 3f, H(""), true);
            for (int s = 0; s < 3; s++)
                GB(b, rot, 2 + s * 3f, shelfY + 1.5f, 3f, 2.4f, 3f, 2.4f, H(""), true);
            GB(b, rot, 12, shelfY + 1.6f, -2f, 7f, 3.2f, 5f, H(""), true);
            GB(b, rot, 12, shelfY + 3.2f, 3.5f, 5f, 3f, 5f, H("6ac84a"), true);
            // the path up: a zig-zag stair of steps beside the shelf
            string[] stepCols = { "ffb8d8", "f4f4f0", "b8e0ff", "fff0a8", "d8b8ff", "b8ffd0" };
            // Six steps of height 1.8 to 10.8. x zig-zags between -25.5 (even s) and -22.5 (odd
            // s), and z walks from 9 down to -4 in 2.6 steps. The top step stays below the shelf
            // at 12.
            for (int s = 0; s < 6; s++)
            {
                float h = 1.8f * (s + 1);
                float sx = s % 2 == 1 ? -22.5f : -25.5f;
                float sz = 9f - s * 2.6f;
                GStep(b, rot, sx, sz, h, 3.2f, 2.6f, H(stepCols[s]));
                // Each step gets a thin cap just above its top at h + .04.
                GB(b, rot, sx, h + .04f, sz, 2.8f, .08f, 2.2f, H(""));
            }
            // Block gets 23, the largest value in this file.
            Block(b, 23f);
        }

        void EggCarton(Vector3 b, int rot)
        {
            Color cup = H("c8b89a");
            GStep(b, rot, 0, 0, 1.2f, 18f, 7f, cup);
            // Ten eggs in two rows of five: xx runs -6.8 to 6.8 in steps of 3.4, and i < 5 picks
            // the z = -1.7 row.
            for (int i = 0; i < 10; i++)
            {
                float xx = -6.8f + (i % 5) * 3.4f, zz = (i < 5 ? -1.7f : 1.7f);
                // i*7 is a multiple of 5 only when i is, so eggs 0 and 5 are the brown ones, one
                // per row.
                bool brown = (i * 7) % 5 == 0;
                Color egg = brown ? H("d8a878") : H("f8f4ec");
                GB(b, rot, xx, 2.1f, zz, 2.2f, 1.8f, 2.2f, egg, true);
                GB(b, rot, xx, 3.15f, zz, 1.4f, .3f, 1.4f, egg);
            }
            // A tall thin slab at z = -3.8 stands along the back of the carton.
            GB(b, rot, 0, 4.7f, -3.8f, 18f, 7f, .6f, Shade(cup, .92f), true);
            Block(b, 10f);
        }

        void GiantIceCreamTub(Vector3 b, int rot, int i)
        {
            string[] fl = { "ff8ac8", "8a5a3a", "fff4e8", "8aff8a" };
            GStep(b, rot, 0, 0, 8f, 14f, 10f, H("c8ccd6"));
            // The base layer uses flavour i mod 4. Each scoop below uses (i + k + 1) mod 4, so the
            // first scoop never repeats the base flavour.
            GB(b, rot, 0, 8.1f, 0, 13f, .3f, 9f, H(fl[i % 4]), false, false);
            for (int k = 0; k < 4; k++)
                GB(b, rot, -4f + k * 2.6f, 8.6f, R(-2.5f, 2.5f), 2.4f, 1.2f, 2.4f, H(fl[(i + k + 1) % 4]), true);
            GB(b, rot, 0, 4.4f, 5.02f, 9f, 3f, .06f, H("3a2436"));
            GB(b, rot, 0, 6, -6.2f, 15f, 12f, 1f, H("d8dde4"), true);
            GB(b, rot, 4f, 12f, 0, .8f, 8f, .8f, H("e8508a"));
            // Four steps at x = -10 stepping z down from 7 by 2.6, with heights 1.8 to 7.2,
            // alternating two colours.
            for (int k = 0; k < 4; k++)
                GStep(b, rot, -10f, 7f - k * 2.6f, 1.8f * (k + 1), 3f, 2.6f, H(k % 2 == 0 ? "e8b06a" : "d8954a"));
            Block(b, 9f);
        }

        /// <summary>A custard pudding on a plate: brown body, caramel on top and
        /// dripping down the side, a cherry, and steps up to it.</summary>
        void Pudim(Vector3 b)
        {
            GB(b, 0, 0, .2f, 0, 14f, 1.4f, 14f, H("f4f0e8"), true);      // plate
            GB(b, 0, 0, 3.2f, 0, 10f, 5f, 10f, H("8a5418"), true);       // pudding
            // Two crossed boxes, 8 by 11 and 11 by 8, in the same colour as the 10 by 10 body,
            // with slightly more height.
            GB(b, 0, 0, 3.2f, 0, 8f, 5.2f, 11f, H("8a5418"));
            GB(b, 0, 0, 3.2f, 0, 11f, 5.2f, 8f, H("8a5418"));
            GB(b, 0, 0, 5.85f, 0, 9f, .4f, 9f, H("a8541a"), true);       // caramel pool
            for (int i = 0; i < 6; i++)
                GB(b, 0, -4f + i * 1.6f, 4.6f, 5.06f, .6f, R(1f, 2.4f), .1f, H("a8541a"));
            GB(b, 0, 0, 6.6f, 0, 1.4f, 1.2f, 1.4f, H("e83a3a"));         // cherry
            // Three steps climbing toward the pudding with heights 1.8, 3.6 and 5, each moving
            // closer to the centre.
            GStep(b, 0, 11f, -2.5f, 1.8f, 2.4f, 2.4f, H("e83a3a"));
            GStep(b, 0, 8.8f, -1f, 3.6f, 2.4f, 2.4f, H("e83a5a"));
            GStep(b, 0, 6.6f, .5f, 5f, 2.4f, 2.4f, H("e83a3a"));
            Block(b, 7.5f);
        }

        void CheeseSteps(Vector3 b, int rot)
        {
            Color c = H("ffd24a");
            for (int i = 0; i < 4; i++)
            {
                // Tiers shrink in width 14, 11, 8, 5 while height grows 1.6, 3.2, 4.8, 6.4, and
                // each shifts 1.5 along x.
                float wide = 14f - i * 3f, tall = 1.6f * (i + 1);
                GStep(b, rot, i * 1.5f, 0, tall, wide, 8f, Jit(c, .03f));
                for (int k = 0; k < 2; k++)
                    GB(b, rot, i * 1.5f - wide * .3f + k * wide * .4f, tall - .8f, 4.02f,
                        1f, .8f, .06f, H("e8b030"));
            }
            Block(b, 8f);
        }

        void BigBottle(Vector3 b, int i)
        {
            string[] cols = { "f4f4f8", "ff9a2a", "4ac85a", "e83a3a" };
            Color c = H(cols[i % cols.Length]);
            // The body is a GStep and the neck and cap are GB pieces stacked at 12.6 and 14.4
            // above it.
            GStep(b, 0, 0, 0, 11f, 4.4f, 4.4f, c);
            GB(b, 0, 0, 12.6f, 0, 2.4f, 3.2f, 2.4f, c, true);
            GB(b, 0, 0, 14.4f, 0, 2.6f, .6f, 2.6f, H("c8203a"), true);
            GB(b, 0, 0, 6f, 2.22f, 3.6f, 3f, .06f, H("1a1018"));
            Block(b, 3f);
        }

        void Gelatin(Vector3 b, int i)
        {
            string[] cols = { "ff4a8a", "4ae86a", "ffb02a", "8a5aff" };
            Color c = H(cols[i % cols.Length]);
            GStep(b, 0, 0, 0, 3.8f, 8f, 8f, c);
            // This layer is the gelatine colour lerped a quarter toward white and passes the extra
            // true flag.
            GB(b, 0, 0, 1.9f, 0, 8.3f, 2.6f, 8.3f,
                Color.Lerp(c, Color.white, .25f), false, true);
            GB(b, 0, 1.6f, 3.82f, -1.6f, 2f, .06f, 1f, Color.white);
            GStep(b, 0, -5.5f, 0f, 2f, 2.4f, 2.4f, H("e83a3a"));
            Block(b, 5f);
        }

        /// <summary>The fridge walls around the map, with shelf edges and a bulb.</summary>
        void FridgeBorder(Pal p)
        {
            // Walls stand 22 in from MapHalf on every side.
            float R2 = MapHalf - 22f;
            // four frosted glass walls, floor to ceiling, with faint shelf edges
            for (int side = 0; side < 4; side++)
                for (float v = -R2; v < R2; v += 16f)
                {
                    // Sides 0 and 1 run along x at z = +R2 and -R2; sides 2 and 3 run along z at x
                    // = +R2 and -R2.
                    float x = (side == 0 || side == 1) ? v : (side == 2 ? R2 : -R2);
                    float z = side == 0 ? R2 : (side == 1 ? -R2 : v);
                    // ns swaps the two horizontal size values so each segment is 16 long along its
                    // wall and 6 thick across it.
                    bool ns = side < 2;
                    AddC(new Vector3(x, 14f, z),
                        new Vector3(ns ? 16f : 6f, 28f, ns ? 6f : 16f),
                        Jit(H("f2f6fa"), .02f), false);
                    // Three shelf-edge strips per segment at heights 7, 14 and 21.
                    for (int sh = 1; sh <= 3; sh++)
                        AddC(new Vector3(x, sh * 7f, z),
                            new Vector3(ns ? 16.2f : 7f, .5f, ns ? 7f : 16.2f), H("d8e4ee"));
                }
            // bulb up front
            AddC(new Vector3(0, 26f, R2 - 3.4f), new Vector3(10f, 2f, 1f), H("fffbe0"), true);
        }

        // ================= BAG ITEMS =================
        static GameObject IB(Transform p, Vector3 pos, Vector3 size, string hex, bool glow = false)
        {
            // Each bag-item part is a VoxelFactory cube named "v" under parent p, with its colour
            // parsed from hex by VoxelFactory.Hex and glow passed through.
            return VoxelFactory.Cube(p, pos, size, VoxelFactory.Hex(hex), glow, false, false, "v");
        }

        static GameObject IR(Transform p, Vector3 pos, Vector3 size, string hex, Vector3 e, bool glow = false)
        {
            // Builds the cube first, then sets its local rotation from the Euler angles e, so the
            // rotation is relative to p.
            GameObject g = IB(p, pos, size, hex, glow);
            g.transform.localRotation = Quaternion.Euler(e);
            return g;
        }

        /// <summary>
        /// Returns the stored power value for bag item slot i; callers below read fixed slot
        /// numbers.
        /// </summary>
        float IP(int i) => bagPw[i];

        void ResetBagItems()
        {
            // Zeroes every entry of the three per-item arrays in place without reallocating them,
            // then resets the kill counter, the bonus and the recent list, and clears the item
            // visuals.
            Array.Clear(bagN, 0, bagN.Length);
            Array.Clear(bagPw, 0, bagPw.Length);
            Array.Clear(bagItemT, 0, bagItemT.Length);
            tamaKills = 0;
            tamaBonus = 0f;
            bagRecent.Clear();
            ClearItemVisuals();
        }

        float BagItemDodge
        {
            get
            {
                // Gives no dodge at all outside Bagunca, whatever is stored.
                if (!Bagunca) return 0f;
                // Linear and uncapped here: IP(16) = 2 and IP(7) = 1 give .10 + .04 = .14.
                return .05f * IP(16) + .04f * IP(7);
            }
        }

        void BagApplyItems()
        {
            if (player == null) return;
            // The health fraction is taken before maxHp changes so the player keeps the same
            // fraction after scaling. A maxHp of zero or less counts as full health.
            float hpFrac = player.maxHp > 0f ? player.hp / player.maxHp : 1f;
            // Bonuses add before multiplying: IP(8) = 2 and IP(26) = 1 give × 1.4, so 100 max at
            // 50 hp becomes 140 max at 70 hp.
            player.maxHp *= 1f + .15f * IP(8) + .1f * IP(26) + .1f * IP(29);
            // Clamped to at least 1, so scaling can never leave the player at zero.
            player.hp = Mathf.Clamp(player.maxHp * hpFrac, 1f, player.maxHp);
            // Each point of IP(18) multiplies damage taken by .94, floored at .2; three points
            // give about .83.
            player.damageTakenMult = Mathf.Max(.2f, player.damageTakenMult * Mathf.Pow(.94f, IP(18)));
            // The speed bonus is capped at +60%, which 10 points of IP(12) reach.
            player.moveMult *= 1f + Mathf.Min(.6f, .06f * IP(12));
            // The tamaBonus factor multiplies on top of the item bonus; 2 points of IP(13) with
            // tamaBonus .1 give 1.16 × 1.1 = 1.276.
            player.damageMult *= (1f + .08f * IP(13)) * (1f + tamaBonus);
            // Attack speed is added, not multiplied, and the added amount is capped at 1.2.
            player.atkSpeed += Mathf.Min(1.2f, .07f * IP(14));
            // The cap of .6 limits only the amount added in this call, not the resulting crit
            // chance.
            player.critChance += Mathf.Min(.6f, .05f * IP(9) + .03f * IP(27));
            player.critMult += .12f * IP(19) + .08f * IP(27);
            pickupR *= 1f + .2f * IP(10);
            xpMult *= 1f + .1f * IP(15);
            areaMult *= 1f + .05f * IP(25);
            player.skillArea *= 1f + .05f * IP(25);
            // Each point of IP(4) cuts cooldowns to .95 of the current value, floored at .25; four
            // points give about .81.
            player.cooldownMult = Mathf.Max(.25f, player.cooldownMult * Mathf.Pow(.95f, IP(4)));
            // Unlike the crit cap, this cap of .4 applies to the total lifesteal after adding.
            player.lifesteal = Mathf.Min(.4f, player.lifesteal + .01f * IP(21));
            // IP(26) also raised maxHp above, so that item feeds both health and regeneration.
            regen += .002f * IP(26);
        }
    }
}
