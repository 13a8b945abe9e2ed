/*
 * Builds the block models for furniture decorations: a stool, shelf, bed, chest, wardrobe,
 * counter, carpet and framed painting, plus a small stacked-flame helper. Each model method reads
 * a DecoCtx and writes boxes into a DecoOut as corner pairs (min x, y, z, then max x, y, z) on a
 * cell about 16 units wide. The variant number c.vr picks colours and extra parts. c.open switches
 * the chest and wardrobe between closed and open layouts, and neighbour tests change the counter's
 * overhang and the carpet's fringe. The methods share no state beyond the DecoOut they are given.
 */
using UnityEngine;

namespace SelvaNex
{
    public static partial class DecoDefs
    {
        /// <summary>
        /// Variants 1 to 4 each draw their own stool and return early. Any other vr, including 0,
        /// falls through to the three-legged wooden stool at the end. rot is set to 0 before any
        /// branch, so every variant gets it.
        /// </summary>
        private static void StoolModel(DecoOut o, DecoCtx c)
        {
            o.rot = 0;
            if (c.vr == 1)
            {
                var chr = H("2a2a2a");
                // Two overlapping boxes about the same centre, one wider in x and one wider in z,
                // give a stepped base instead of a plain square.
                o.Cen(8, 8, 5.5f, 4.5f, 0.5f, 6, chr); o.Cen(8, 8, 4.5f, 5.5f, 0.5f, 6, chr);
                o.Cen(8, 8, 4.5f, 4.5f, 6, 6.6f, Lt(chr)); o.Cen(8, 8, 1, 1, 6.2f, 6.8f, H("b8b0a8"));
                // The return stops the variant from also drawing the default stool below.
                o.C(3, 0, 3, 13, 6, 13); return;
            }
            if (c.vr == 2)
            {
                var cch = H("1a2230"); var cus = H("d8b880");
                o.Cen(8, 8, 4.5f, 3.6f, 0, 7, cch); o.Cen(8, 8, 3.6f, 4.5f, 0, 7, cch);
                o.Cen(8, 8, 3.8f, 3.8f, 7, 7.3f, cus);
                o.Cen(8, 8, 2.4f, 2.4f, 7.3f, 7.4f, Dk(cus, 0.15f));
                o.Cen(8, 8, 1, 1, 7.4f, 7.5f, cus);
                o.B(1.5f, 0, 6, 3.5f, 1.5f, 8, cch); o.B(11.5f, 0, 9, 14, 1.2f, 10.5f, cch);
                o.B(12, 3, 5, 12.6f, 4.4f, 5.6f, H("6fd65a"));
                o.C(3.5f, 0, 3.5f, 12.5f, 7.3f, 12.5f); return;
            }
            if (c.vr == 3)
            {
                var wood = H("1a1a1a"); var cushn = H("c8403a");
                o.Cen(8, 8, 0.8f, 0.8f, 1, 11, wood);
                o.Cen(8, 8, 3.6f, 3.6f, 0, 1, wood);
                o.Cen(8, 8, 3.0f, 0.4f, 5, 5.6f, wood); o.Cen(8, 8, 0.4f, 3.0f, 5, 5.6f, wood);
                o.Cen(8, 8, 3.6f, 3.6f, 11, 12.4f, cushn);
                o.Cen(8, 8, 3.0f, 3.0f, 12.4f, 12.8f, Lt(cushn, 0.15f));
                o.C(4, 0, 4, 12, 12.6f, 12); return;
            }
            if (c.vr == 4)
            {
                var cush = H("e8402a"); var cen = H("f4efe4");
                o.Cen(8, 8, 2, 2, 0, 5, cen);
                o.Cen(8, 8, 5.5f, 4.5f, 5, 7.5f, cush); o.Cen(8, 8, 4.5f, 5.5f, 5, 7.5f, cush);
                o.Cen(8, 8, 4, 4, 7.5f, 8.2f, cush);
                // The five dots span y 8.1 to 8.4, starting 0.1 below the cushion top at 8.2, so
                // they sit partly inside it and stay attached.
                foreach (var d in new Vector2[] { new Vector2(5, 6), new Vector2(10, 9.5f), new Vector2(8, 4), new Vector2(6, 11), new Vector2(11, 5.5f) })
                    o.Cen(d.x, d.y, 0.8f, 0.8f, 8.1f, 8.4f, Color.white);
                o.C(3, 0, 3, 13, 8, 13); return;
            }
            { var w = H("c08a52"); var wChr = Dk(w, 0.15f);
              o.Cen(8, 8, 4.5f, 4.5f, 6.4f, 7.6f, w);
              o.Cen(8, 8, 3.6f, 3.6f, 7.6f, 7.9f, Lt(w, 0.08f));
              foreach (var d in new Vector2[] { new Vector2(5, 5), new Vector2(11, 5), new Vector2(8, 11.5f) })
                  o.Cen(d.x, d.y, 0.8f, 0.8f, 0f, 6.4f, wChr);
              o.Cen(8, 6.8f, 3.4f, 0.4f, 2.6f, 3.2f, wChr);
              o.C(3.5f, 0, 3.5f, 12.5f, 7.6f, 12.5f);
            }
        }

        private static void ShelfModel(DecoOut o, DecoCtx c)
        {
            // Frame first: side panels at x 0 to 1.4 and 14.6 to 16, a darker back at z 15 to 16,
            // and three 1.2-thick boards at y 0, 5.4 and 10.6.
            var wood = H("8a6040"); var bk = Dk(wood);
            o.B(0, 0, 3, 1.4f, 16, 16, wood); o.B(14.6f, 0, 3, 16, 16, 16, wood);
            o.B(1.4f, 0, 15, 14.6f, 16, 16, bk);
            // 3 shelves
            foreach (var sy in new float[] { 0f, 5.4f, 10.6f })
                o.B(1.4f, sy, 3, 14.6f, sy + 1.2f, 15, wood);
            o.B(-0.3f, 15f, 2.6f, 16.3f, 16.4f, 16f, Lt(wood, 0.1f)); // cap
            o.C(0, 0, 3, 16, 16, 16);
            var books = new[] { "a8322f", "3a6ad8", "4a9a4a", "e8b030", "6a3aa8", "e8e0d0", "8a4a2a", "2a7a8a" };
            for (var row = 0; row < 3; row++)
            {
                // Item rows start at y0 = row × 5.25 + 1.2, which gives 1.2, 6.45 and 11.7. Each
                // row packs items from x 1.6.
                float y0 = row * 5.25f + 1.2f, x = 1.6f; int k = 0;
                // Inside the switch, break only leaves the switch. Setting x to 99 is what ends
                // this loop once the next item would pass x 14.4.
                while (x < 14f)
                {
                    // The key mixes the row and the item index, so each slot gets its own value.
                    // For example, row 1 and item 2 give 31 + 14 = 45.
                    float wName = Rnd(c, row * 31 + k * 7);
                    switch (c.vr)
                    {
                        case 1: { // medicine bottles
                            // Bottles are 2.4 wide and step 2.7. From x 1.6 they land at 1.6, 4.3,
                            // 7.0 and 9.7. The next one at 12.4 would end at 14.8, so a row holds
                            // four.
                            const float w = 2.4f; if (x + w > 14.4f) { x = 99; break; }
                            // % 5 keeps the index in 0 to 4 even when wName × 5 reaches 5.
                            var liq = H((new[] { "ff8a2a", "e8402a", "6fd65a", "c8a0ff", "ffd23f" })[(int)(wName * 5) % 5]);
                            // Bottle height runs from 2.6 to 3.8 as wName goes from 0 to 1. The
                            // liquid fills three quarters of it inside the slightly larger
                            // transparent shell, and the cap sits on top. With wName 0.5, bh is
                            // 3.2, the liquid tops out at y0 + 2.4 and the cap spans y0 + 3.2 to
                            // y0 + 3.8.
                            float bh = 2.6f + wName * 1.2f;
                            o.B(x + 0.3f, y0, 6, x + w - 0.3f, y0 + bh * 0.75f, 12, liq);
                            o.W(x + 0.2f, y0, 5.8f, x + w - 0.2f, y0 + bh, 12.2f, new Color(0.85f, 0.95f, 1f, 0.30f), 0x3F); // glass body
                            o.B(x + 0.6f, y0 + bh, 7, x + w - 0.6f, y0 + bh + 0.6f, 11, H("d8b060")); // gold cap
                            x += w + 0.3f;
                            break; }
                        case 2: { // cookbooks (fat spines)
                            // Cookbooks step 3.6, so they land at 1.6, 5.2 and 8.8. A fourth would
                            // end at 15.6, so each row holds three.
                            const float w = 3.2f; if (x + w > 14.4f) { x = 99; break; }
                            var cb = H((new[] { "c8403a", "3a6ad8", "4a9a4a", "e8b030" })[(int)(wName * 4) % 4]);
                            // (k & 1) alternates the plain and shaded spine colour from one book
                            // to the next.
                            o.B(x, y0, 5, x + w, y0 + 1.6f, 13, (k & 1) == 0 ? cb : Dk(cb, 0.08f));
                            o.B(x + 0.4f, y0 + 1.6f, 6, x + w - 0.4f, y0 + 3.0f, 12, Lt(cb, 0.1f));
                            o.B(x + 1.2f, y0, 4.8f, x + 2.0f, y0 + 1.7f, 13.2f, H("c8403a")); // page edge
                            x += w + 0.4f;
                            break; }
                        case 3: { // potted plants
                            // Plants step 3.8, so they land at 1.6, 5.4 and 9.2. The fourth would
                            // end at 16.6, so each row holds three.
                            const float w = 3.6f; if (x + w > 14.4f) { x = 99; break; }
                            o.B(x + 0.6f, y0, 7, x + w - 0.6f, y0 + 1.8f, 11, H("c8704a")); // pot
                            // Leaf height grows by wName, and the green shade flips at wName 0.5.
                            // Only values above 0.6 add a bud on top.
                            o.B(x + 0.2f, y0 + 1.8f, 6.4f, x + w - 0.2f, y0 + 3.6f + wName, 11.6f, H(wName < 0.5f ? "4fae52" : "6fd65a")); // leaves
                            if (wName > 0.6f) o.B(x + 1.2f, y0 + 3.6f + wName, 8, x + 2.2f, y0 + 4.4f + wName, 9, H("ff8ad8")); // flower bud
                            x += w + 0.2f;
                            break; }
                        default: { // books of random width
                            // Book width ranges from 0.8 to 1.7 and height from 3 to 4.4, both
                            // taken from the same wName. Wider books are therefore also higher.
                            float w = 0.8f + wName * 0.9f; float bh = 3f + wName * 1.4f;
                            if (x + w > 14.4f) { x = 99; break; }
                            // When tall is true, the book starts 1 unit deeper in z and its height
                            // is scaled to 0.8 × bh.
                            bool tall = wName > 0.88f;
                            var card = H(books[(int)(wName * 97) % books.Length]);
                            bool gold = c.vr == 4;
                            // In variant 4, slots with wName above 0.75 draw a crystal instead of
                            // a book and advance x by a fixed 2.
                            if (gold && wName > 0.75f)
                            { // crystals
                                o.G(x + 0.2f, y0, 7.4f, x + 1.6f, y0 + 1.4f, 8.8f, H(wName > 0.85f ? "9ff0ff" : "c8a0ff"));
                                x += 2; break;
                            }
                            o.B(x, y0, 5 + (tall ? 1 : 0), x + w, y0 + (tall ? bh * 0.8f : bh), 13, gold ? Dk(card, 0.35f) : card);
                            // The band sits at 0.65 of the book height and reaches 0.02 past each
                            // side, so it shows over the spine faces.
                            o.B(x - 0.02f, y0 + bh * 0.65f, 4.9f, x + w + 0.02f, y0 + bh * 0.65f + 0.4f, 5.1f, gold ? H("f0c050") : Lt(card, 0.35f)); // label band
                            x += w + 0.1f; break; }
                    }
                    // k also counts slots per row, and the cap ends the row after 31 of them
                    // whatever x is.
                    k++; if (k > 30) break;
                }
            }
        }

        private static void BedModel(DecoOut o, DecoCtx c)
        {
            var blanket = VarC(c, "c8403a", "3d6fb5", "4a9a4a", "8a4ac8", "c8302a", "8a6040");
            // vr 4 selects the bunk bed and vr 5 the striped one. The two flags also pick the
            // frame colour and the headboard height, 24 or 19.
            bool bunk = c.vr == 4, sold = c.vr == 5;
            Color frame = bunk ? H("3a2818") : sold ? H("2a2a2a") : H("8a6040");
            var bk = Dk(frame);
            o.C(0, 0, 0, 16, 9, 32); // keepout footprint
            // The bed runs along z from the footboard at 0 to the headboard ending at 32. Four
            // feet sit at z 0.5 and 29.5 on both x sides.
            o.B(1, 2, 0.5f, 15, 6, 31, frame); // base platform
            foreach (var fz in new float[] { 0.5f, 29.5f })
            { o.B(1, 0, fz, 2.6f, 2, fz + 1.6f, bk); o.B(13.4f, 0, fz, 15, 2, fz + 1.6f, bk); }
            o.B(1.5f, 6, 1.5f, 14.5f, 9, 30, H("f2eee6")); // sheet
            // The blanket covers z 1.2 to 22, leaving the sheet bare up to the pillow at z 24 to
            // 29. In the striped variant only the top layer takes the fixed red, and the side
            // flaps below still use the variant blanket colour.
            o.B(1.2f, 8.6f, 1.2f, 14.8f, 9.8f, 22, sold ? H("b8403a") : blanket); // pulled up half way
            o.B(1.2f, 4.5f, 1.2f, 1.6f, 9.8f, 22, Dk(blanket, 0.1f));
            o.B(14.4f, 4.5f, 1.2f, 14.8f, 9.8f, 22, Dk(blanket, 0.1f));
            o.B(1.2f, 9.8f, 19.5f, 14.8f, 10.4f, 22.5f, Lt(blanket, 0.25f)); // fold
            // Four dark stripes at z 3 to 4.6, 7.6 to 9.2, 12.2 to 13.8 and 16.8 to 18.4 all fall
            // within the blanket. Their y range 9.75 to 9.85 straddles the blanket top at 9.8.
            if (sold) { for (int s = 0; s < 4; s++) o.B(1.25f, 9.75f, 3 + s * 4.6f, 14.75f, 9.85f, 4.6f + s * 4.6f, H("1a1820")); }
            o.B(3, 9, 24, 13, 11.2f, 29, Color.white); // pillow
            o.B(3.5f, 11.2f, 24.5f, 12.5f, 11.6f, 28.5f, H("eef0f4")); // inner tuck
            // headboard
            o.B(0.5f, 0, 30.5f, 15.5f, bunk ? 24 : 19, 32, frame);
            o.B(1.5f, 8, 30.2f, 14.5f, bunk ? 21 : 17, 30.5f, Lt(frame, 0.1f));
            // footboard
            o.B(0.5f, 0, 0, 15.5f, 10.5f, 1.4f, frame);
            // The second C call covers the headboard above the first region's height of 9, using
            // the same bunk-dependent top.
            o.C(0.5f, 9, 30.5f, 15.5f, bunk ? 24 : 19, 32);
            if (bunk)
            { // top bunk
                o.G(7, 21.5f, 30, 9, 23.5f, 30.3f, H("e6e0d8")); // ladder rail
                // Corner posts at x 0.5 and 14.5 and z 0 and 31 rise to 34 and carry the upper
                // decking at y 33 to 34.
                foreach (var lx in new float[] { 0.5f, 14.5f })
                    foreach (var lz in new float[] { 0, 31f }) o.B(lx, 0, lz, lx + 1, 34, lz + 1, frame);
                o.B(0.5f, 33, 0, 15.5f, 34, 32, H("24181f")); // upper decking
                o.B(0.6f, 26, 0.2f, 1.2f, 33, 31.8f, A(H("c8305a"), 1)); // rails
                o.B(14.8f, 26, 0.2f, 15.4f, 33, 31.8f, H("c8305a"));
            }
            if (sold) // headboard bands
            {
                // The bands reach 0.2 past the headboard on each side, from x 0.3 to 15.7, so they
                // show around its edges.
                foreach (var by in new float[] { 12f, 16f })
                    o.B(0.3f, by, 30.3f, 15.7f, by + 1.4f, 32.2f, Dk(frame, 0.15f));
            }
        }

        private static void ChestModel(DecoOut o, DecoCtx c)
        {
            var wood = VarC(c, "a87a48", "5a3d2e", "ffd34d", "c8302a");
            // The strap colour depends only on vr 2 and 3. Every other variant gets the dark
            // brown.
            var chr = c.vr == 2 ? H("e8402a") : c.vr == 3 ? H("24181f") : H("4a3018");
            var wChr = Dk(wood, 0.15f);
            // The body spans y 0 to 9, but the C call reaches y 12.5 in both the open and closed
            // layouts.
            o.B(1, 0, 2, 15, 9, 14, wood); o.C(1, 0, 2, 15, 12.5f, 14);
            // Straps at x 3 and 12 extend 0.2 past the front and back of the body so they show on
            // its faces.
            foreach (var fx in new float[] { 3, 12 }) o.B(fx, 0, 1.8f, fx + 1, 9, 14.2f, chr);
            o.B(0.8f, 0, 1.8f, 15.2f, 1.2f, 14.2f, wChr);
            if (!c.open)
            {
                // The closed lid fills y 9 to 12.5 with a narrower ridge up to 13.4. The straps
                // continue up to 13.6 over both.
                o.B(0.6f, 9, 1.6f, 15.4f, 12.5f, 14.4f, wChr);
                o.B(0.8f, 12.5f, 2.6f, 15.2f, 13.4f, 13.4f, wChr);
                foreach (var fx in new float[] { 3, 12 }) o.B(fx, 9, 1.4f, fx + 1, 13.6f, 14.6f, chr);
                // The lock is on the low-z face, which makes that side the chest front.
                o.B(7, 7, 1.2f, 9, 10.4f, 1.8f, H("d9b75a")); // lock
                o.B(7.6f, 7.6f, 1.0f, 8.4f, 8.6f, 1.2f, H("8a6420"));
                // The skull is drawn only when the chest is closed, because it sits on the lid top
                // at y 13.4.
                if (c.vr == 3) // skull
                {
                    var bone = H("eee8df"); var eye = H("1a1016");
                    o.B(6, 13.4f, 6.5f, 10, 14.6f, 9.5f, bone);
                    o.B(4.5f, 13.4f, 7.2f, 6, 14.2f, 8.8f, eye);
                    o.B(10, 13.4f, 7.2f, 11.5f, 14.2f, 8.8f, eye);
                }
            }
            else // open, contents raised above rim
            {
                var cloth = H("f6f1e9");
                // When open, the lid is redrawn standing upright behind the back wall, from z 13.4
                // to 16.8 and up to y 21.4.
                o.B(0.6f, 9, 13.4f, 15.4f, 21.4f, 16.8f, wChr); // lid standing up
                foreach (var fx in new float[] { 3, 12 }) o.B(fx, 9, 13.2f, fx + 1, 21.6f, 17, chr);
                // The cloth layer ends at y 8.8, just under the rim at 9, so the items on it rise
                // above the rim.
                o.B(2, 7.5f, 3, 14, 8.8f, 13, cloth);
                o.G(3, 8.8f, 4, 7, 9.6f, 8, cloth); o.G(8, 8.8f, 6, 11, 10, 10, H("ffe08a")); o.G(5, 8.8f, 9, 6.4f, 10.4f, 10.4f, cloth);
                o.B(11, 8.8f, 3.5f, 13.5f, 11, 6, H("c8403a"));
            }
        }

        private static void WardrobeModel(DecoOut o, DecoCtx c)
        {
            var wood = VarC(c, "a87a48", "5a3d2e", "f4efe4", "5a8ac8");
            var wChr = Dk(wood, 0.15f);
            var brass = H("d9b75a");
            o.B(0.5f, 0, 3, 1.5f, 30, 16, wood); o.B(14.5f, 0, 3, 15.5f, 30, 16, wood);
            o.B(1.5f, 0, 15, 14.5f, 30, 16, wChr);
            o.B(1.5f, 0, 3, 14.5f, 2, 15, wood); o.B(1.5f, 28.5f, 3, 14.5f, 30, 15, wood); // base + top
            // The crown reaches x 0 to 16, past the sides at 0.5 and 15.5, and the dark plinth
            // below overhangs slightly as well.
            o.B(0, 30, 2.5f, 16, 32, 16.4f, Lt(wood, 0.08f));
            o.B(0.2f, 0, 2.6f, 15.8f, 0.8f, 16.2f, Dk(wood, 0.3f));
            o.C(0.5f, 0, 3, 15.5f, 32, 16);
            if (!c.open)
            {
                for (int d = 0; d < 2; d++)
                {
                    // The left door spans x 1.5 to 7.95 and the right 8.05 to 14.5, leaving a 0.1
                    // seam at the centre.
                    float x0 = d == 0 ? 1.5f : 8.05f, x1 = d == 0 ? 7.95f : 14.5f;
                    o.B(x0, 2, 2.2f, x1, 28.5f, 3.2f, wood); // door
                    o.B(x0 + 1, 16, 1.9f, x1 - 1, 26.5f, 2.2f, Lt(wood, 0.07f)); // raised panel
                    o.B(x0 + 1, 4, 1.9f, x1 - 1, 14, 2.2f, Lt(wood, 0.07f));
                    // Each knob sits beside the seam: at 6.55 on the left door and 8.65 on the
                    // right.
                    float kx = d == 0 ? x1 - 1.4f : x0 + 0.6f;
                    o.B(kx, 14.5f, 1.4f, kx + 0.8f, 16.5f, 2.2f, brass);
                }
            }
            else // open: backs exposed, dresses hung inside
            {
                // When open, the doors become thin panels along each side, reaching forward to z
                // -4.5 from the front.
                o.B(0.5f, 2, -4.5f, 1.5f, 28.5f, 2.2f, wood); o.B(14.5f, 2, -4.5f, 15.5f, 28.5f, 2.2f, wood);
                o.B(2, 26, 9, 14, 26.8f, 10, H("f2eee6")); // rail
                var dresses = new[] { "c8403a", "3d6fb5", "f2c83a", "4a9a4a", "8a4ac8" };
                for (int d = 0; d < 5; d++)
                {
                    // Five dresses sit at x 2.4, 4.8, 7.2, 9.6 and 12, each 2 wide. Each dress is
                    // 10 + Rnd × 5 long and hangs down from y 25.4.
                    float x = 2.4f + d * 2.4f; float len = 10 + Rnd(c, d) * 5;
                    o.B(x, 26 - len, 6.5f, x + 2, 25.4f, 12.5f, H(dresses[Md(d + c.x + c.z, dresses.Length)]));
                    o.B(x + 0.8f, 25.2f, 9.2f, x + 1.2f, 26.4f, 9.8f, H("f0e0d0")); // hanger
                }
                o.B(2, 2, 4, 6, 5, 12, wood); o.B(9, 2, 5, 13, 4.2f, 11, wood); // shoe racks
            }
        }

        private static void CounterModel(DecoOut o, DecoCtx c)
        {
            var carcass = c.vr == 2 || c.vr == 3 ? H("f0ebe4") : H("a87a48");
            var top = c.vr == 0 ? H("c08a52") : c.vr == 1 ? H("9a9690") : H("f2f0ea");
            // A matching neighbour on a side removes that side's 0.5 overhang, so the worktop ends
            // exactly at x 0 or 16.
            bool exW = c.SameSide(-1, 0), exE = c.SameSide(1, 0);
            o.B(0, 1.2f, 4, 16, 13, 16, carcass);
            // The plinth starts at z 5, one unit behind the carcass front at z 4, forming a toe
            // recess.
            o.B(0, 0, 5, 16, 1.2f, 16, Dk(carcass, 0.4f));
            o.B(exW ? 0 : -0.5f, 13, 3, exE ? 16 : 16.5f, 15, 16.4f, top);
            o.C(0, 0, 3, 16, 15, 16);
            // doors
            for (int d = 0; d < 2; d++)
            {
                // The doors span x 1 to 7.8 and 8.2 to 15, and their handles sit next to the
                // centre gap.
                float x0 = d == 0 ? 1 : 8.2f, x1 = x0 + 6.8f;
                o.B(x0, 2.2f, 3.5f, x1, 11.8f, 4, Lt(carcass, 0.06f));
                o.B(x0 + 0.8f, 3, 3.3f, x1 - 0.8f, 11, 3.5f, Dk(carcass, 0.05f));
                float kx = d == 0 ? x1 - 1.6f : x0 + 0.8f;
                o.B(kx, 9.4f, 2.8f, kx + 0.8f, 10.4f, 3.5f, H("d9b975"));
            }
            // variant: glass-door hutch on top
            if (c.vr == 3)
            {
                o.B(3.5f, 14.4f, 5.0f, 12.5f, 15.2f, 13, H("e8410f"));
                o.W(4, 14.6f, 5.5f, 12, 14.9f, 12.5f, new Color(0.55f, 0.82f, 1f, 0.6f), 0x3F);
                o.B(7.4f, 15, 13.4f, 8.6f, 20, 14.6f, H("c8403a"));
                o.B(7.4f, 19, 10.6f, 8.6f, 20, 14.6f, H("c8403a"));
                return;
            }
            // variant: tea caddy on a counter without side neighbours
            if (!exW && !exE && Rnd(c, 9) < 0.6f)
            {
                o.Cen(5, 9, 1.6f, 1.6f, 15, 17.4f, H("8a8478"));
                o.Cen(5, 9, 1.2f, 1.2f, 17.4f, 17.8f, H("5a5650"));
                o.Cen(11, 9.5f, 1.2f, 2.4f, 15, 15.5f, H("c08a52"));
                o.Cen(11, 9, 0.8f, 0.8f, 15.5f, 16.6f, H("e8402a"));
            }
        }

        private static void CarpetModel(DecoOut o, DecoCtx c)
        {
            o.rot = 0; // depends on neighbor contact, not rotation
            var wool = VarC(c, "b8302a", "2a5aa8", "3a8a4a", "6a3aa8", "d8c4a0", "e8e0d0", "c89a2a");
            // vr 6 uses gold for both the fringe and the inner pattern. vr 5 uses a dark fringe,
            // and other variants derive the fringe from the wool colour.
            var fray = c.vr == 6 ? H("ffe08a") : c.vr == 5 ? H("2a2830") : Lt(wool, 0.35f);
            var inner = c.vr == 6 ? H("ffe08a") : c.vr == 4 ? H("d9b75a") : H("2a5aa8");
            bool e = SameAt(c, 1, 0), w = SameAt(c, -1, 0), n2 = SameAt(c, 0, 1), s = SameAt(c, 0, -1);
            o.C(0, 0, 0, 16, 0.7f, 16);
            // vr 5 draws a 4 by 4 checkerboard of 4-unit squares. Adding c.x + c.z to the parity
            // inverts the pattern between neighbouring cells: square (0,0) is wool in cell (0,0)
            // but red in cell (1,0).
            if (c.vr == 5) for (int bz = 0; bz < 4; bz++) for (int bx = 0; bx < 4; bx++)
                o.B(bx * 4, 0, bz * 4, bx * 4 + 4, 0.7f, bz * 4 + 4, ((bx + bz + c.x + c.z) & 1) == 0 ? wool : H("c8403a"));
            else
            {
                o.B(0, 0, 0, 16, 0.7f, 16, wool);
                o.B(6, 0.7f, 6, 10, 0.95f, 10, inner);
                o.B(7, 0.95f, 7, 9, 1.1f, 9, wool);
            } // medallion
            // Only non-checker variants get the medallion and four spokes, so the inner colour
            // goes unused for vr 5.
            if (c.vr != 5)
            { // spokes
                o.B(7.3f, 0.7f, 3.5f, 8.7f, 0.9f, 5, inner); o.B(7.3f, 0.7f, 11, 8.7f, 0.9f, 12.5f, inner);
                o.B(3.5f, 0.7f, 7.3f, 5, 0.9f, 8.7f, inner); o.B(11, 0.7f, 7.3f, 12.5f, 0.9f, 8.7f, inner);
            }
            // exposed rim reads as a fringed edge
            if (!s) { o.B(0, 0, 0, 16, 0.9f, 1.6f, fray); for (int k = 0; k < 8; k++) o.B(k * 2 + 0.5f, 0, -1.2f, k * 2 + 1.3f, 0.4f, 0, fray); }
            // Only the north and south edges get eight tassels, at x 0.5 to 15.3, hanging 1.2
            // beyond the cell. West and east edges get just the fringe strip.
            if (!n2) { o.B(0, 0, 14.4f, 16, 0.9f, 16, fray); for (int k = 0; k < 8; k++) o.B(k * 2 + 0.5f, 0, 16, k * 2 + 1.3f, 0.4f, 17.2f, fray); }
            if (!w) o.B(0, 0, 0, 1.6f, 0.9f, 16, fray);
            if (!e) o.B(14.4f, 0, 0, 16, 0.9f, 16, fray);
        }

        private static void PaintingModel(DecoOut o, DecoCtx c)
        {
            // The clamp makes a vr above the list's end use the last painting and a negative vr
            // use the first.
            var art = Paintings[Mathf.Clamp(c.vr, 0, Paintings.Length - 1)];
            // Even variants get gold backing and screw heads, and odd variants get dark backing.
            bool catty = (c.vr & 1) == 0;
            var backing = catty ? H("d9b75a") : H("1a1820");
            o.B(0.5f, 0.5f, 14.6f, 15.5f, 15.5f, 16, Dk(backing, 0.3f)); // backboard recess
            // Four border strips leave an opening from 2 to 14 on both x and y in front of the
            // recessed backboard.
            o.B(0.5f, 0.5f, 13.8f, 15.5f, 2, 15, backing);
            o.B(0.5f, 14, 13.8f, 15.5f, 15.5f, 15, backing);
            o.B(0.5f, 2, 13.8f, 2, 14, 15, backing);
            o.B(14, 2, 13.8f, 15.5f, 14, 15, backing);
            // Each painting must hold at least CatLight strings. Rows longer than CatLight are cut
            // to their first CatLight characters, and shorter rows are passed as they are.
            for (int r = 0; r < CatLight; r++)
                o.PixelRow(art[r].Length > CatLight ? art[r].Substring(0, CatLight) : art[r], PaintPal, 2, CatGarden - r, 1f, 1f, 14.3f, 14.7f);
            if (catty)
            { // brass screw heads
                foreach (var sx in new float[] { 0.5f, 14.7f }) foreach (var sy in new float[] { 0.5f, 14.7f })
                    o.B(sx, sy, 13.6f, sx + 0.8f, sy + 0.8f, 13.8f, H("d9b75a"));
            }
            o.C(0.5f, 0.5f, 13.8f, 15.5f, 15.5f, 16);
        }

        /// <summary>
        /// Maps one art character to a colour. Any character not listed, such as a space, returns
        /// null.
        /// </summary>
        private static Color? PaintPal(char ch) => ch switch
        {
            '.' => H("d5e3f1"), // sky
            'b' => H("8ec5ea"), // pale blue
            'w' => H("f2f0ea"), // cream
            'g' => H("4fae52"), // leaf
            'G' => H("2f7a32"), // dark leaf
            'n' => H("8a6040"), // bark
            'N' => H("5a3d2e"), // dark bark
            'y' => H("ffd34d"), // sun
            'o' => H("ff8a2a"), // orange
            'r' => H("e8402a"), // red
            'p' => H("ff8ad8"), // pink
            'k' => H("23272e"), // ink
            's' => H("9a9690"), // grey
            'd' => H("1a2040"), // dusk
            'c' => H("6ad8ff"), // moon
            'a' => H("ffe08a"), // highlight
            'x' => H("2a2830"),
            _ => null,
        };

        /// <summary>
        /// Draws three stacked boxes that narrow as they rise, all scaled by s around (cx, cz).
        /// With s = 1 and y = 0, their half widths are 1.2, 0.7 and 0.3 and their tops are at 2.4,
        /// 3.6 and 4.4, and each overlaps the one below. blue swaps the outer and middle colours
        /// for the blue set, while the core stays white.
        /// </summary>
        static void Flame(DecoOut o, float cx, float cz, float y, float s, bool blue = false)
        {
            o.T(cx - 1.2f * s, y, cz - 1.2f * s, cx + 1.2f * s, y + 2.4f * s, cz + 1.2f * s, blue ? FlameB : FlameO, 2);
            o.T(cx - 0.7f * s, y + 1.2f * s, cz - 0.7f * s, cx + 0.7f * s, y + 3.6f * s, cz + 0.7f * s, blue ? FlameBW : FlameY, 2);
            o.T(cx - 0.3f * s, y + 3.2f * s, cz - 0.3f * s, cx + 0.3f * s, y + 4.4f * s, cz + 0.3f * s, Color.white, 2);
        }
    }
}
