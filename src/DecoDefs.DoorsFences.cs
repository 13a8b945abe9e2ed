/*
 * Builds the box models and colliders for door, trapdoor, fence, gate, wall, railing, ladder,
 * column and arch blocks, each from a static method that takes an output sink and a context
 * carrying the variant (vr), the open flag and neighbour queries. Door and trapdoor parts go
 * through LeafBox and Cb, which are handed the open and mirror flags, so one set of closed-pose
 * coordinates serves both states. Fence, wall and railing first fill the shared link array through
 * Links, then grow arms with Arm, whose k index follows the same +x, -x, +z, -z order as that
 * array. Wall and column also read the block type two units above (and, for columns, below) to
 * decide whether to add a cap or let the body run through.
 */
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Deco-block model generators: doors, trapdoors, fences, gates, walls,
    /// railings, ladders, columns and arches. Coordinates are model pixels of
    /// one cell (0..16 horizontally); o.B adds a box, o.C a collider and
    /// o.Cen a box centred on (x, z).
    /// </summary>
    public static partial class DecoDefs
    {
        // =====================================================================
        // 67 DOOR
        // vr & 7 = style; vr & 8 mirrors the open leaf.
        // The iron door type uses the vault styles below.
        // =====================================================================
        private static void DoorModel(DecoOut o, DecoCtx c)
        {
            bool open = c.open;
            bool mir = (c.vr & 8) != 0;
            // dr takes the low three bits, so it ranges 0..7, and bit 8 is read separately as the
            // mirror flag. For example, vr 13 gives dr 5 (cat style), mirrored.
            var dr = c.vr & 7;
            bool isIron = c.type == DoorIron;
            // The closed collider is a 3-pixel-deep slab at z 6.5..9.5, 16 wide and 32 tall, which
            // matches leaf parts whose heights run up to 31.5.
            if (!open)
            {
                // closed panel
                o.C(0, 0, 6.5f, 16, 32, 9.5f);
            }
            else
            {
                // Without mirroring, the open collider is a 3-pixel strip at x 0..3 that covers
                // the full 16 depth and 32 height.
                o.C(mir ? CatGarden : 0, 0, 0, mir ? 8 * 2 : 3, 16 * 2, 8 * 2);
            }
            var gl = new Color(0.78f, 0.92f, 1f, 0.32f);
            var brass = H("d9b75a");
            var iron = H("4a4752");
            if (!isIron)
            {
                var cols = new[] { H("c08a52"), H("d8b07a"), H("5a3d2e"), H("6a9ad8"),
                                   H("c8403a"), H("f4efe4") };
                // Mathf.Min clamps styles 6 and 7 onto the last entry. So dr 7 takes the cat
                // door's colour, but because isCat matches only 5, it still draws the plain
                // full-height slats.
                var col1 = cols[Mathf.Min(dr, 5)];
                var col2 = Dk(col1, 0.12f);
                // Five boundaries split the width 0.5..15.5 into four slats of 3.75 each. Slat i
                // spans segs[i]..segs[i+1], so the middle pair together covers 4.25..11.75, the
                // same x range the window boxes below use.
                var segs = new float[] { 0.5f, 4.25f, 8f, 11.75f, 15.5f };
                bool isRune = dr == 0 || dr == 4;   // pillar with arch window
                bool isCat = dr == 5;               // cat door : one full slab
                bool isSky = dr == 3;               // sky : high window
                // Slats alternate col1/col2 by index. For rune and sky styles the two middle slats
                // are split in height, leaving a gap (21..27 for rune, 24.5..29.5 for sky) that
                // the glass box later fills.
                for (int i = 0; i < 4; i++)
                {
                    var col = (i % 2 == 0) ? col1 : col2;
                    if (isCat)
                    {
                        // The cat style draws no slats; its frame and slab are built as
                        // whole-width pieces in the isCat block further down.
                        continue;
                    }
                    if (isRune && i >= 1 && i <= 2)
                    {
                        LeafBox(segs[i], segs[i + 1], 0, 21, 0.5f, 2.5f, col, 0, o, open, mir); // jambs
                        LeafBox(segs[i], segs[i + 1], 27, 31.5f, 0.5f, 2.5f, col, 0, o, open, mir);
                    }
                    else if (isSky && i >= 1 && i <= 2)
                    {
                        LeafBox(segs[i], segs[i + 1], 0, 24.5f, 0.5f, 2.5f, col, 0, o, open, mir);  // lower panel only
                        LeafBox(segs[i], segs[i + 1], 29.5f, 31.5f, 0.5f, 2.5f, col, 0, o, open, mir);
                    }
                    else
                    {
                        LeafBox(segs[i], segs[i + 1], 0, 31.5f, 0.5f, 2.5f, col, 0, o, open, mir);
                    }
                }
                // The pane uses the translucent gl colour with 2 as the eighth argument, as the
                // other gl panes do. The three dark strips then trim the window's bottom, top and
                // centre line.
                if (isRune)
                {
                    LeafBox(4.25f, 11.75f, 21, 27, 1.2f, 1.8f, gl, 2, o, open, mir);             // arch window
                    var rn = Dk(col1, 0.35f);
                    LeafBox(4, 12, 20.4f, 21.2f, 0.2f, 2.8f, rn, 0, o, open, mir);
                    LeafBox(4, 12, 26.8f, 27.6f, 0.2f, 2.8f, rn, 0, o, open, mir);
                    LeafBox(7.6f, 8.4f, 21, 27, 0.9f, 2.1f, rn, 0, o, open, mir);
                }
                if (isSky)
                {
                    LeafBox(4.25f, 11.75f, 24.5f, 29.5f, 1.2f, 1.8f, gl, 2, o, open, mir);       // high panel
                    LeafBox(4, 12, 24, 24.8f, 0.2f, 2.8f, Color.white, 0, o, open, mir);         // bright edge
                    LeafBox(4, 12, 29.2f, 30, 0.2f, 2.8f, Color.white, 0, o, open, mir);
                    // light plates on the lower panel
                    LeafBox(2.5f, 13.5f, 3, 11, 0.1f, 0.5f, Lt(col1, 0.55f), 0, o, open, mir);
                    LeafBox(2.5f, 13.5f, 13, 21.5f, 0.1f, 0.5f, Lt(col1, 0.55f), 0, o, open, mir);
                    LeafBox(3.5f, 12.5f, 4, 10, -0.2f, 0.1f, Lt(col1, 0.25f), 0, o, open, mir);
                    LeafBox(3.5f, 12.5f, 14, 20.5f, -0.2f, 0.1f, Lt(col1, 0.25f), 0, o, open, mir);
                }
                // Top, bottom and middle rails plus two stiles form the frame. The lower opening
                // is filled by a slab, and the upper one (y 15.5..29) by glass split into four
                // lights by one vertical and one horizontal bar.
                if (isCat)
                {
                    LeafBox(0.5f, 15.5f, 0, 2.5f, 0.5f, 2.5f, col1, 0, o, open, mir);            // one full slab
                    LeafBox(0.5f, 15.5f, 29, 31.5f, 0.5f, 2.5f, col1, 0, o, open, mir);
                    LeafBox(0.5f, 15.5f, 13, 15.5f, 0.5f, 2.5f, col1, 0, o, open, mir);
                    LeafBox(0.5f, 2.5f, 2.5f, 29, 0.5f, 2.5f, col1, 0, o, open, mir);
                    LeafBox(13.5f, 15.5f, 2.5f, 29, 0.5f, 2.5f, col1, 0, o, open, mir);
                    LeafBox(2.5f, 13.5f, 2.5f, 13, 0.5f, 2.5f, Dk(col1, 0.06f), 0, o, open, mir);  // darker lower slab
                    LeafBox(4, 12, 4, 11.5f, 0.2f, 0.5f, Dk(col1, 0.12f), 0, o, open, mir);      // inset panel
                    LeafBox(2.5f, 13.5f, 15.5f, 29, 1.2f, 1.8f, gl, 2, o, open, mir);            // cat window
                    LeafBox(7.6f, 8.4f, 15.5f, 29, 0.8f, 2.2f, col1, 0, o, open, mir);
                    LeafBox(2.5f, 13.5f, 21.9f, 22.6f, 0.8f, 2.2f, col1, 0, o, open, mir);
                }
                // Each step moves a stroke 2 right and 3.2 up: k 0 covers x 2..4.5 at y 6..9.2,
                // and k 5 covers x 12..14.5 at y 22..25.2. This gives one diagonal between the
                // horizontal strokes at y 4..6 and 25..27.
                if (dr == 1)
                {
                    // diagonal weathering strokes
                    LeafBox(0.5f, 15.5f, 4, 6, -0.4f, 0.5f, col2, 0, o, open, mir);
                    LeafBox(0.5f, 15.5f, 25, 27, -0.4f, 0.5f, col2, 0, o, open, mir);
                    for (int k = 0; k < 6; k++)
                    {
                        LeafBox(2 + k * 2f, 4.5f + k * 2f, 6 + k * 3.2f, 9.2f + k * 3.2f,
                            -0.4f, 0.5f, col2, 0, o, open, mir);
                    }
                }
                // Each band is drawn on both faces, at depth -0.3..0.5 in front of and 2.5..3.3
                // behind the 0.5..2.5 leaf body. The four nuts sit at x 2, 5.8, 9.6 and 13.4,
                // standing out past the front band.
                if (dr == 2)
                {
                    // iron bands + hinge nuts + a brass chevron
                    var bands = new[] { 5f, 16f, 27f };
                    foreach (var bd in bands)
                    {
                        LeafBox(0.5f, 15.5f, bd, bd + 1.6f, -0.3f, 0.5f, iron, 0, o, open, mir);
                        LeafBox(0.5f, 15.5f, bd, bd + 1.6f, 2.5f, 3.3f, iron, 0, o, open, mir);
                        for (int h = 0; h < 4; h++)
                        {
                            LeafBox(2 + h * 3.8f, 3 + h * 3.8f, bd + 0.3f, bd + 1.3f, -0.7f, -0.3f,
                                H("b8bcc8"), 0, o, open, mir);   // hinge nuts
                        }
                    }
                    // A horizontal bar and two legs, all at x 12..14.6, form the chevron.
                    LeafBox(12, 14.6f, 12.5f, 13.3f, -0.9f, -0.3f, brass, 0, o, open, mir);
                    LeafBox(12, 12.8f, 12.5f, 15, -0.9f, -0.3f, brass, 0, o, open, mir);
                    LeafBox(13.8f, 14.6f, 12.5f, 15, -0.9f, -0.3f, brass, 0, o, open, mir);
                }
                if (dr == 4)
                {
                    // white rune strokes
                    var runeC = H("f4efe4");
                    LeafBox(0.5f, 15.5f, 1, 2.2f, -0.3f, 0.5f, runeC, 0, o, open, mir);
                    LeafBox(0.5f, 15.5f, 18.5f, 19.7f, -0.3f, 0.5f, runeC, 0, o, open, mir);
                    // Two mirrored series run here: one climbs rightwards from x 1.5, the other
                    // leftwards from 12.7, both rising 2.3 per step from y 2.2. They cross near
                    // the centre around k 3 (x 7.5..9.3 and 6.7..8.5).
                    for (int k = 0; k < 7; k++)
                    {
                        LeafBox(1.5f + k * 2f, 3.3f + k * 2f, 2.2f + k * 2.3f, 4.2f + k * 2.3f,
                            -0.3f, 0.5f, runeC, 0, o, open, mir);
                        LeafBox(12.7f - k * 2f, 14.5f - k * 2f, 2.2f + k * 2.3f, 4.2f + k * 2.3f,
                            -0.3f, 0.5f, runeC, 0, o, open, mir);
                    }
                }
                // The banded style dr 2 gets iron buttons; every other wooden style gets brass.
                Buttons(dr == 2 ? iron : brass, iron, o, open, mir);
                // Returning here keeps wooden doors out of the iron-door switch below.
                return;
            }
            // iron vault door
            switch (dr)
            {
                // Six 1.2-wide slabs on a 2.7 pitch run from x 1..2.2 to x 14.5..15.7, alternating
                // light and dark, with full-width braces at y 1, 15 and 29.5.
                case 2:
                    // 6 heavy slabs + 3 cross-braces + hinge barrel + weld notches
                    var ironL = H("5e5c6a");
                    var ironD = H("24222c");
                    for (int k = 0; k < 6; k++)
                    {
                        LeafBox(1 + k * 2.7f, 2.2f + k * 2.7f, 0, 31.5f, 1, 2.2f,
                            k % 2 == 0 ? ironL : ironD, 0, o, open, mir);
                    }
                    foreach (var bz in new[] { 1f, 15f, 29.5f })
                    {
                        LeafBox(0.5f, 15.5f, bz, bz + 1.6f, 0.6f, 2.6f, ironL, 0, o, open, mir);
                    }
                    LeafBox(11.5f, 14.5f, 13.5f, 17, -0.5f, 0.6f, H("b8bcc8"), 0, o, open, mir);  // hinge barrel
                    LeafBox(12.5f, 13.5f, 14.5f, 15.6f, -0.7f, -0.5f, H("1a1820"), 0, o, open, mir);
                    LeafBox(0.4f, 2.6f, 5, 6.5f, -0.25f, 0.4f, ironL, 0, o, open, mir);
                    LeafBox(0.4f, 2.6f, 25.5f, 27, -0.25f, 0.4f, ironL, 0, o, open, mir);
                    break;
                // One full slab is drawn first, then thin dark strips on its front face outline
                // the edges and cut the inner seams.
                case 3:
                    // pale panel with dark seams
                    var frame = H("f4efe4");
                    var gap = H("161820");
                    LeafBox(0.5f, 15.5f, 0, 31.5f, 0.5f, 2.5f, frame, 0, o, open, mir);
                    LeafBox(0.5f, 15.5f, 0, 1.2f, 0.1f, 0.5f, gap, 0, o, open, mir);
                    LeafBox(0.5f, 15.5f, 30.3f, 31.5f, 0.1f, 0.5f, gap, 0, o, open, mir);
                    LeafBox(0.5f, 1.2f, 0, 31.5f, 0.1f, 0.5f, gap, 0, o, open, mir);
                    LeafBox(14.8f, 15.5f, 0, 31.5f, 0.1f, 0.5f, gap, 0, o, open, mir);
                    LeafBox(3, 13, 3, 3.7f, 0.0f, 0.5f, gap, 0, o, open, mir);
                    LeafBox(3, 13, 27.3f, 28, 0.0f, 0.5f, gap, 0, o, open, mir);
                    // This keyhole is the only door box that passes 1 as the eighth argument.
                    LeafBox(6.5f, 9.5f, 17, 20, -0.6f, 0.5f, gap, 1, o, open, mir);       // keyhole pip
                    for (int k = 0; k < 4; k++)
                    {
                        LeafBox(7.6f, 8.4f, 20 + k * 0f, 22.2f, -0.4f, 0.5f, gap, 0, o, open, mir);  // slim flush bars
                    }
                    LeafBox(7.6f, 8.4f, 14.8f, 17, -0.4f, 0.5f, gap, 0, o, open, mir);
                    LeafBox(4.3f, 6.5f, 18.1f, 18.9f, -0.4f, 0.5f, gap, 0, o, open, mir);
                    LeafBox(9.5f, 11.7f, 18.1f, 18.9f, -0.4f, 0.5f, gap, 0, o, open, mir);
                    Buttons(gap, iron, o, open, mir);
                    break;
                // The default case covers dr 0, 1 and 4..7; only dr 1 takes the orange tone and
                // the stone inlays.
                default:
                    // vault: panel with 2 bands, rivets and a glass slit
                    var vl = dr == 1 ? H("d8834a") : H("24283e");
                    var vd = Dk(vl, 0.18f);
                    LeafBox(0.5f, 15.5f, 0, 31.5f, 0.6f, 2.4f, vl, 0, o, open, mir);
                    foreach (var sz in new[] { 10f, 20.5f })
                    {
                        LeafBox(0.5f, 15.5f, sz, sz + 1.2f, 0.2f, 2.8f, vd, 0, o, open, mir);
                    }
                    for (int k = 0; k < 3; k++)
                    {
                        for (int v = 0; v < 4; v++)
                        {
                            var vz = 2 + k * 10.5f;
                            var vx = 2 + v * 3.8f;
                            LeafBox(vx, vx + 0.9f, vz, vz + 0.9f, 0.1f, 0.6f, Lt(vl, 0.3f), 0, o, open, mir);
                            LeafBox(vx, vx + 0.9f, vz + 6.5f, vz + 7.4f, 0.1f, 0.6f, Lt(vl, 0.3f), 0, o, open, mir);
                        }
                    }
                    // The slit spans x 5..11 and y 24..27.5, and the loop below crosses it with
                    // bars at x 5.8, 7.8 and 9.8.
                    LeafBox(5, 11, 24, 27.5f, 0.6f, 2.4f, new Color(0.2f, 0.22f, 0.28f, 1f), 0, o, open, mir);      // glow glass
                    for (int k = 0; k < 3; k++)
                    {
                        LeafBox(5.8f + k * 2f, 6.6f + k * 2f, 24, 27.5f, 0.2f, 2.8f, vd, 0, o, open, mir);
                    }
                    if (dr == 1)
                    {
                        // k % 2 alternates the inlay height: even k spans y 3..9 and odd k spans y
                        // 9..14, stepping 3.9 along x.
                        for (int k = 0; k < 4; k++)
                        {
                            LeafBox(1.5f + k * 3.9f, 2.6f + k * 3.9f, 3 + (k % 2) * 6, 9 + (k % 2) * 5,
                                0.4f, 0.6f, H("5aa890"), 0, o, open, mir);   // stone inlays
                        }
                    }
                    Buttons(vd, iron, o, open, mir);
                    break;
            }
        }

        // =====================================================================
        // 68 TRAPDOOR
        // vr = material (wood / dark / grille).
        // =====================================================================
        private static void TrapdoorModel(DecoOut o, DecoCtx c)
        {
            bool open = c.open;
            // The material comes straight from c.vr with no masking, so any value other than 1 or
            // 2 falls through to wood.
            switch (c.vr)
            {
                case 1:
                    var dk = H("2e2a3a");
                    var dm = Dk(dk, 0.2f);
                    // In every Cb call here, the bool is true for the main plate or frame pieces
                    // and false for trim.
                    Cb(0, 16, 0, 16, 0.6f, 3, dk, true, o, open);
                    Cb(0, 16, 7.4f, 8.6f, 0, 0.6f, dm, false, o, open);
                    Cb(7.4f, 8.6f, 0, 16, 0, 0.6f, dm, false, o, open);
                    // k % 2 picks the x end and k / 2 the z end, so the four studs land in the
                    // corners at 1.5..2.5 or 13.5..14.5 on each axis.
                    for (int k = 0; k < 4; k++)
                    {
                        Cb(1.5f + (k % 2) * 12, 2.5f + (k % 2) * 12,
                            1.5f + (k / 2) * 12, 2.5f + (k / 2) * 12,
                            0.1f, 0.6f, Lt(dk, 0.35f), false, o, open);
                    }
                    Cb(6.5f, 9.5f, 1, 2, -0.4f, 0.6f, dm, false, o, open);
                    break;
                case 2:
                    // iron grille: frame + 4 internal bars each way
                    var gr = H("a48098");
                    Cb(0, 16, 0, 1.5f, 0.8f, 2.6f, gr, true, o, open);
                    Cb(0, 16, 14.5f, 16, 0.8f, 2.6f, gr, true, o, open);
                    Cb(0, 1.5f, 1.5f, 14.5f, 0.8f, 2.6f, gr, true, o, open);
                    Cb(14.5f, 16, 1.5f, 14.5f, 0.8f, 2.6f, gr, true, o, open);
                    // Bars sit at 3.2, 6.4, 9.6 and 12.8, each 1 wide and running both ways. Their
                    // depth (1.2..2.2) lies inside the frame's 0.8..2.6.
                    for (int k = 1; k < 5; k++)
                    {
                        Cb(k * 3.2f - 0.5f, k * 3.2f + 0.5f, 1.5f, 14.5f, 1.2f, 2.2f, gr, false, o, open);
                        Cb(1.5f, 14.5f, k * 3.2f - 0.5f, k * 3.2f + 0.5f, 1.2f, 2.2f, gr, false, o, open);
                    }
                    o.C(0, c.open ? 0 : CatGarden, c.open ? CatGarden : 0, 16, 16, 16);
                    break;
                default:
                    // wood
                    var wd = H("b07c48");
                    var wm = Dk(wd, 0.15f);
                    // Four 4-wide planks cover 0..16 and alternate tone by parity.
                    for (int k = 0; k < 4; k++)
                    {
                        Cb(k * 4, k * 4 + 4, 0, 16, 0.8f, 3,
                            (k & 1) == 0 ? wd : wm, true, o, open);
                    }
                    // Two battens cross the planks, and a dark handle near one edge stands out to
                    // -0.4.
                    Cb(0, 16, 2.5f, 4.5f, 0.2f, 0.8f, Dk(wd, 0.3f), false, o, open);
                    Cb(0, 16, 11.5f, 13.5f, 0.2f, 0.8f, Dk(wd, 0.3f), false, o, open);
                    Cb(7, 9, 0.6f, 1.6f, -0.4f, 0.8f, H("3a2a1c"), false, o, open);
                    break;
            }
        }

        // ---------- shared helpers (Fence / Wall / Railing) ----------

        // Directional arm: k = +x 0 | -x 1 | +z 2 | -z 3.
        // coll adds a collider; collTop (>0) overrides its top.
        private static void Arm(DecoOut o, int k, float half, float from,
                                 float y0, float y1, Color col, bool coll, float collTop = -1f)
        {
            // lo1/hi1 are the x bounds and lo2/hi2 the z bounds, in o.B's argument order. Arms
            // along x get their z width from half around 8, and the reverse for z arms. For
            // example, k 0 with half 1 and from 2 gives x 10..16, z 7..9.
            float lo1, hi1, lo2, hi2;
            switch (k)
            {
                case 0: lo1 = 8 + from; hi1 = 16; lo2 = 8 - half; hi2 = 8 + half; break;
                case 1: lo1 = 0; hi1 = 8 - from; lo2 = 8 - half; hi2 = 8 + half; break;
                case 2: lo2 = 8 + from; hi2 = 16; lo1 = 8 - half; hi1 = 8 + half; break;
                default: lo1 = 8 - half; hi1 = 8 + half; lo2 = 0; hi2 = 8 - from; break;
            }
            o.B(lo1, y0, lo2, hi1, y1, hi2, col);
            // collTop applies only when above 0, so the default -1 (and 0) leave the collider top
            // at y1.
            if (coll) { o.C(lo1, 0, lo2, hi1, collTop > 0 ? collTop : y1, hi2); }
        }

        private static void Links(DecoCtx c, int group, bool[] l)
        {
            // Each direction is queried with DX and DZ at the same index, so l[k] lines up with
            // Arm's k. All four entries are overwritten on every call.
            for (int k = 0; k < 4; k++) { l[k] = c.Link(DX[k], DZ[k], group); }
        }

        // 20 FENCE. vr 3: stacked post with glow posts on the arms; vr 4: twisted rails.
        private static void FenceModel(DecoOut o, DecoCtx c)
        {
            // rot is set to 0, and the arm directions come from the link array instead.
            o.rot = 0;
            var wd = VarC(c, new[] { "b07c48", "d8b07a", "5a3d2e", "f4efe4", "b8c860" });
            var dm = Dk(wd, 0.15f);
            bool hatch = c.vr == 4;
            bool sky = c.vr == 3;
            // Fences link in group 1, walls in group 2 and railings in group 4.
            Links(c, 1, lk);
            o.Cen(8f, 8, 2, 2, 0, 15.5f, wd);                  // post
            // The post collider spans 6..10 and rises to 24, above the 16.5 visual post; the
            // bottom rails below also get 24-high colliders.
            o.C(6, 0, 6, 10, 24, 10);
            if (sky)
            {
                o.Cen(8f, 8, 1.4f, 1.4f, 15.5f, 16.8f, wd);    // lantern stack above the post
                o.Cen(8f, 8, 0.7f, 0.7f, 16.8f, 17.6f, wd);
            }
            else
            {
                o.Cen(8f, 8, 2.5f, 2.5f, 15.5f, 16.5f, Lt(wd, 0.1f));
            }
            if (hatch)
            {
                foreach (var cy in new[] { 4.5f, 10.5f })      // twist sleeves
                {
                    o.Cen(8f, 8, 2.3f, 2.3f, cy, cy + 0.8f, Dk(wd, 0.3f));
                }
            }
            // Only linked sides get rails, so an unlinked fence is a bare post.
            for (int a = 0; a < 4; a++)
            {
                if (!lk[a]) { continue; }
                if (hatch)
                {
                    foreach (var cy in new[] { 4f, 8f, 12f })  // square twisted rails
                    {
                        // (a & 1) == 0 selects the +x and +z arms, so those rails take wd and the
                        // -x and -z rails take the darker dm.
                        Arm(o, a, 0.9f, 2, cy, cy + 1.6f, (a & 1) == 0 ? wd : dm, false);
                    }
                }
                else
                {
                    Arm(o, a, 1.0f, 2, 5.5f, 8.5f, dm, false);             // mid rail
                    Arm(o, a, 1.0f, 2, 11.5f, 14.5f, dm, false);
                }
                // from 2 starts every arm at 10 or 6, matching the post collider's edges.
                Arm(o, a, 1.0f, 2, 0, 1, wd, true, 24f);                   // bottom rail
                if (sky)
                {
                    // The extra post sits 4 from the centre along each arm: at 12 on the + arms
                    // and 4 on the - arms. a < 2 are the x arms, so the offset goes on x there and
                    // on z otherwise.
                    float z = (a == 0 || a == 2) ? 12f : 4f;
                    if (a < 2) { o.B(z - 0.9f, 0, 7.5f, z + 0.9f, 15, 8.5f, wd); }
                    else { o.B(7.5f, 0, z - 0.9f, 8.5f, 15, z + 0.9f, wd); }
                }
            }
        }

        // 21 FENCEGATE. vr same as fence.
        private static void GateModel(DecoOut o, DecoCtx c)
        {
            var wd = VarC(c, new[] { "b07c48", "d8b07a", "5a3d2e", "f4efe4", "b8c860" });
            var dm = Dk(wd, 0.18f);
            bool open = c.open;
            // Closed, the collider covers z 7..9 across the full width. Open, two 2-wide strips at
            // the edges cover z 8..16, where the swung leaves lie.
            if (!open) { o.C(0, 0, 7, 16, 24, 9); }
            else { o.C(0, 0, 8, 2, 24, 16); o.C(14, 0, 8, 16, 24, 16); }
            for (int leaf = 0; leaf < 2; leaf++)
            {
                // P maps a leaf-local u (0 at the hinge side, up to 7.8 toward the centre) into
                // model space using the captured leaf and open values.
                void P(float u0, float u1, float y0, float y1, Color col)
                {
                    float mlo, mhi, zlo, zhi;
                    // Closed, the inner rail at u 6.4..7.8 lands at x 6.4..7.8 for leaf 0 and x
                    // 8.2..9.6 for leaf 1, leaving a 0.4 gap at the centre.
                    if (!open)
                    {
                        // leaf sits at z [7,9]; right leaf mirrored about the opening
                        if (leaf == 0) { mlo = u0; mhi = u1; } else { mlo = 16 - u1; mhi = 16 - u0; }
                        zlo = 7.2f; zhi = 8.8f;
                    }
                    else
                    {
                        // open leaves hug the post lines at model x 0.2/15.8
                        if (leaf == 0) { mlo = 0.2f; mhi = 1.8f; } else { mlo = 14.2f; mhi = 15.8f; }
                        // Open, u becomes depth, so both leaves extend along z 8..15.8 on the +z
                        // side, pressed against the x edges.
                        zlo = 8 + u0; zhi = 8 + u1;
                    }
                    o.B(mlo, y0, zlo, mhi, y1, zhi, col);
                }
                P(0, 1.6f, 0.5f, 15, wd);                 // outer rail
                P(6.4f, 7.8f, 1, 14, wd);                 // inner rail
                P(0, 7.8f, 2, 4, dm);                     // braces
                P(0, 7.8f, 11.5f, 13.5f, dm);
                for (int k = 0; k < 4; k++)
                {
                    // Four brace segments step 1.25 across and 1.9 up, from u 1.6..2.6 at y 4..6.4
                    // to u 5.35..6.35 at y 9.7..12.1.
                    P(1.6f + k * 1.25f, 2.6f + k * 1.25f, 4 + k * 1.9f, 6.4f + k * 1.9f, dm);
                }
                if (leaf == 1)
                {
                    // Only leaf 1 gets the latch.
                    P(6.6f, 7.6f, 7.5f, 8.5f, H("f2b857"));  // brass latch
                }
            }
        }

        // 71 WALL. Post + up to 4 linked arms; straight runs become one slab.
        private static void WallModel(DecoOut o, DecoCtx c)
        {
            o.rot = 0;
            var st = VarC(c, new[] { "8a8680", "a8a49c", "b0563e", "e0c88a", "f2f0ea", "7c8a70" });
            var cap = Lt(st, 0.12f);
            var dp = Dk(st, 0.15f);
            Links(c, 2, lk);
            // A straight run needs both opposite links on one axis and none on the other. Ends,
            // corners, T-junctions and crossings all take the post branch instead.
            bool explicitXl = (lk[0] && lk[1]) && !(lk[2] || lk[3]);
            bool explicitZl = (lk[2] && lk[3]) && !(lk[0] || lk[1]);
            // above selects a full 16-high post with no cap when the type two units up is
            // WallStone.
            bool above = c.TypeAt(0, 2, 0) == WallStone;
            if (explicitXl)
            {
                // The straight slab spans z 5..11, with a cap 0.5 wider on each side and a 24-high
                // collider.
                o.B(0, 0, 5, 16, 13, 11, st);
                o.B(0, 13, 4.5f, 16, 14.4f, 11.5f, cap);
                o.C(0, 0, 5, 16, 24, 11);
            }
            else if (explicitZl)
            {
                o.B(5, 0, 0, 11, 13, 16, st);
                o.B(4.5f, 13, 0, 11.5f, 14.4f, 16, cap);
                o.C(5, 0, 0, 11, 24, 16);
            }
            else
            {
                // The post occupies the same 4..12 square as its collider.
                o.Cen(8f, 8, 4, 4, 0, above ? 16 : 15, st);      // post, full height under another wall
                if (!above) { o.Cen(8f, 8, 4.7f, 4.7f, 15, 16.6f, cap); }
                o.C(4, 0, 4, 12, 24, 12);
                for (int k = 0; k < 4; k++)
                {
                    if (!lk[k]) { continue; }
                    // from 4 starts each arm at the post edge (12 or 4), and half 3 gives the same
                    // 5..11 width as the straight slab; the cap uses 3.5.
                    Arm(o, k, 3f, 4, 0, 13, st, true, 24f);
                    Arm(o, k, 3.5f, 4, 13, 14.4f, cap, false);
                }
            }
            for (int k = 0; k < 4; k++)             // stone dashes (no colliders)
            {
                // Seeds k and k + 7 (and 20 + k below) give each dash its own height and offset.
                // For example, ry 0.5 gives y 6, and dlo = 2 + rw * 10.
                float ry = Rnd(c, k), rw = Rnd(c, k + 7);
                var y = 1.5f + ry * 9; var dlo = 2 + rw * 10;
                // On an x-running wall the dashes lie along x on the z 5 face; otherwise they run
                // along z on the x 5 face. Each dash is 0.2 thick.
                if (explicitXl || (!explicitZl && (lk[0] || lk[1])))
                {
                    o.B(dlo, y, 4.85f, dlo + 2.6f, y + 1.6f, 5.05f, k % 2 == 0 ? dp : cap);
                }
                else
                {
                    o.B(4.85f, y, dlo, 5.05f, y + 1.6f, dlo + 2.6f, k % 2 == 0 ? dp : cap);
                }
            }
            // For vr 5, three brass bars are laid on the cap top (y 14.4..15) at z 4.6 + 2.4k.
            if (c.vr == 5)                          // dungeon crosses
            {
                for (int k = 0; k < 3; k++)
                {
                    float rx = Rnd(c, 20 + k);
                    o.B(2 + rx * 10, 14.4f, 4.6f + k * 2.4f, 4.5f + rx * 10, 15, 6.4f + k * 2.4f,
                        H("f2b857"));
                }
            }
        }

        // 16 RAILING. vr 2: square pickets; vr 3: ribbed; otherwise spindles.
        private static void RailingModel(DecoOut o, DecoCtx c)
        {
            o.rot = 0;
            var zn = VarC(c, new[] { "2a2830", "d8834a", "f2f0ea", "b07c48" });
            Links(c, 4, lk);
            int n = 0;
            for (int k = 0; k < 4; k++) { if (lk[k]) { n++; } }
            // With no neighbours, a straight run is forced from the low bit of c.rot: even picks x
            // (lk 0 and 1), odd picks z (lk 2 and 3).
            if (n == 0)
            {
                bool xl = (c.rot & 1) == 0;
                lk[xl ? 0 : 2] = lk[xl ? 1 : 3] = true;
            }
            // This uses the same straight-run test as the wall; on a straight run the post is left
            // out so the rails pass straight through.
            bool mid = (lk[0] && lk[1] && !(lk[2] || lk[3])) ||
                       (lk[2] && lk[3] && !(lk[0] || lk[1]));
            bool cross = c.vr == 2;
            bool ribbed = c.vr == 3;
            if (!mid)
            {
                o.Cen(8f, 8, 1.4f, 1.4f, 0, 16.5f, zn);                 // slim post
                o.Cen(8f, 8, 1.8f, 1.8f, 16, 17.2f, Lt(zn, 0.15f));
            }
            for (int k = 0; k < 4; k++)
            {
                if (!lk[k]) { continue; }
                // from 0 makes every arm start at the centre so they meet at 8. The handrail width
                // follows the style, and its collider reaches 20.
                Arm(o, k, cross ? 1.4f : ribbed ? 1.2f : 0.7f, 0, 14.5f, 16f,
                    ribbed ? Lt(zn, 0.08f) : zn, true, 20f);            // handrail
                Arm(o, k, cross ? 1.6f : 0.6f, 0, 0.5f, 2, zn, false);  // toe rail
                for (int k2 = 0; k2 < 2; k2++)
                {
                    // Each arm carries two uprights, 2.5 and 6.5 from the centre; on the +x arm
                    // that gives bx 10.5 and 14.5 with bz 8.
                    float ar = 2.5f + k2 * 4;
                    float bx = k == 0 ? 8 + ar : k == 1 ? 8 - ar : 8f;
                    float bz = k == 2 ? 8 + ar : k == 3 ? 8 - ar : 8f;
                    if (cross)
                    {
                        o.Cen(bx, bz, 0.9f, 0.9f, 2, 14.5f, zn);        // square picket
                        o.Cen(bx, bz, 1.4f, 1.4f, 4, 9, Dk(zn, 0.05f));
                    }
                    else if (ribbed)
                    {
                        o.Cen(bx, bz, 0.8f, 0.8f, 2, 14.5f, Dk(zn, 0.12f));
                    }
                    else
                    {
                        o.Cen(bx, bz, 0.35f, 0.35f, 2, 14.5f, zn);      // spindle
                        o.Cen(bx, bz, 0.8f, 0.8f, 7.5f, 8.5f, Lt(zn, 0.2f));  // midrail bracket
                    }
                }
            }
        }

        // 76 LADDER. wood / bright-rung / mine-scaffold rungs. Collidable solid.
        private static void LadderModel(DecoOut o, DecoCtx c)
        {
            var wd = VarC(c, new[] { "b07c48", "b8c860", "d8c49a", "8a8a94" });
            var rung = c.vr == 2 ? H("8a6040") : Lt(wd, 0.08f);
            var sd = c.vr == 2 ? H("c8b088") : wd;
            // t is the side thickness, which puts the sides at x 2..3.5 and 12.5..14 (or 2..2.8
            // and 13.2..14 for vr 2).
            float t = c.vr == 2 ? 0.8f : 1.5f;
            o.B(2f, 0, 13, 2 + t, 16, 14.6f, sd);                   // left side
            o.B(14f - t, 0, 13, 14f, 16, 14.6f, sd);                // right side
            // Four rungs 4 apart run from y 1.5 to 14.9, each reaching just past both sides.
            foreach (var j in new[] { 1.5f, 5.5f, 9.5f, 13.5f })    // rungs
            {
                o.B(2.2f, j, 12.6f, 13.8f, j + 1.4f, 14.4f, rung);
            }
            if (c.vr == 1)                                          // scuffed wear
            {
                foreach (var j in new[] { 3.5f, 11.5f })
                {
                    o.B(1.8f, j, 12.8f, 3.7f, j + 0.7f, 14.8f, Dk(wd, 0.3f));
                    o.B(12.3f, j, 12.8f, 14.2f, j + 0.7f, 14.8f, Dk(wd, 0.3f));
                }
            }
            if (c.vr == 2)
            {
                foreach (var j in new[] { 1.5f, 5.5f, 9.5f, 13.5f })
                {
                    o.B(1.6f, j - 0.3f, 12.6f, 3.2f, j + 1.7f, 14.8f, sd);  // lashing hoops around each rung
                    o.B(12.8f, j - 0.3f, 12.6f, 14.4f, j + 1.7f, 14.8f, sd);
                }
            }
            o.B(2.5f, 7, 14.6f, 3.5f, 8, 16, H("f2b857"));   // brass climb marks
            o.B(12.5f, 7, 14.6f, 13.5f, 8, 16, H("f2b857"));
            // The collider is a thin full-height plate at z 14..16 spanning x 1..15, just behind
            // most of the visible parts at z 12.6..14.8.
            o.C(1f, 0, 14, 15, 16, 16);
        }

        // =====================================================================
        // 74 COLUMN
        // The shaft runs through where another column sits above / below;
        // otherwise a capital / plinth is added.
        // vr 3: gold bands, vr 4: rune glow, vr 5: crest glow.
        // =====================================================================
        private static void ColumnModel(DecoOut o, DecoCtx c)
        {
            o.rot = 0;
            var st = VarC(c, new[] { "f2f0ea", "c0bcb4", "e0c88a", "8a6040", "b0563e", "2a2440" });
            var sd = Dk(st, c.vr == 5 ? -0.3f : 0.12f);
            var cap = Lt(st, 0.15f);
            // capped and dress check the type two units above and below.
            bool capped = c.TypeAt(0, 2, 0) == Column;
            bool dress = c.TypeAt(0, -2, 0) == Column;
            // A lone column gets a shaft of 3..13, plinth 0..2, base 2..3, bracket 13..14 and
            // abacus 14..16. A column with neighbours both above and below gets a bare 0..16
            // shaft.
            float b0 = dress ? 0 : 3, t0 = capped ? 16 : 13;
            o.Cen(8f, 8, 4f, 4, b0, t0, st);                       // shaft
            // The collider is always the full 4..12 square and 16 high, whatever caps are drawn.
            o.C(4, 0, 4, 12, 16, 12);
            if (!dress)
            {
                o.Cen(8f, 8, 6, 6, 0, 2, cap);                     // plinth
                o.Cen(8f, 8, 5, 5, 2, 3, st);                      // square base
            }
            if (!capped)                                           // capital
            {
                o.Cen(8f, 8, 5, 5, 13, 14, st);                    // bracket
                o.Cen(8f, 8, 6, 6, 14, 16, cap);                   // abacus flush at 16
                // Styles 0 and 5 add two crossing ribs around the bracket.
                if (c.vr == 0 || c.vr == 5)
                {
                    o.Cen(8f, 8, 6.4f, 1, 13.6f, 14.6f, cap);
                    o.Cen(8f, 8, 1, 6.4f, 13.6f, 14.6f, cap);
                }
            }
            // Flutes at 5.6..6.6 and 9.4..10.4 are drawn on all four faces, in thin plates
            // straddling the faces at 4 and 12, and they follow the shaft's b0..t0 span.
            for (int k = 0; k < 2; k++)
            {
                float gz = 5.6f + k * 3.8f, gz2 = gz + 1;
                o.B(gz, b0, 3.85f, gz2, t0, 4.05f, sd);
                o.B(gz, b0, 11.95f, gz2, t0, 12.15f, sd);
                o.B(3.85f, b0, gz, 4.05f, t0, gz2, sd);
                o.B(11.95f, b0, gz, 12.15f, t0, gz2, sd);
            }
            if (c.vr == 4)
            {
                for (int k = 0; k < 4; k++)
                {
                    // Rings sit at b0 + 1, +4, +7 and +10, which is 4, 7, 10 and 13 on a lone
                    // column.
                    float y = b0 + 1 + k * 3;
                    o.Cen(8f, 8, 4.06f, 4.06f, y, y + 0.4f, H("f4efe4"));
                }
            }
            if (c.vr == 5)
            {
                // CenG appears only here, for the vr 5 band at y 7.4..8.6.
                o.CenG(8f, 8, 4.1f, 4.1f, 7.4f, 8.6f, H("b48aff"));
            }
            if (c.vr == 3)
            {
                for (int k = 0; k < 2; k++)
                {
                    // These bands are fixed at y 5..6 and 10..11, independent of b0.
                    o.Cen(8f, 8, 4.3f, 4.3f, 5 + k * 5, 6 + k * 5, H("f2b857"));
                }
            }
        }

        // =====================================================================
        // 75 ARCH  (8 voussoir columns under a round opening)
        // vr: 0 stone | 1 brick | 2 pale stone | 3 oak | 4 sandstone.
        // =====================================================================
        private static void ArchModel(DecoOut o, DecoCtx c)
        {
            var aBase = VarC(c, new[] { "a8a49c", "b0563e", "f2f0ea", "8a6040", "e0c88a" });
            var alt = Dk(aBase, 0.12f);
            for (int i = 0; i < 8; i++)
            {
                // mid normalises each column's centre to -0.875..0.875 across the span.
                float lo1 = i * 2f, hi1 = lo1 + 2f;                 // 2-wide voussoir
                float mid = (lo1 + 1f - 8f) / 8f;
                // tp follows a circle of radius 9 and is rounded to half pixels. For i 0: mid
                // -0.875 gives sqrt(0.234) * 9 ≈ 4.36, which rounds to 4.5. Across the columns
                // this yields 4.5, 7, 8.5, 9, 9, 8.5, 7, 4.5.
                float tp = Mathf.Sqrt(Mathf.Max(0, 1f - mid * mid)) * 9f;
                tp = Mathf.Round(tp * 2f) / 2f;
                o.B(lo1, tp, 0, hi1, 16, 16, i % 2 == 0 ? aBase : alt);
                // Each column's collider covers only tp..16, so the opening below the curve stays
                // free.
                o.C(lo1, tp, 0, hi1, 16, 16);
                o.B(lo1, tp - 0.6f, 0, hi1, tp, 1.2f, Lt(aBase, 0.08f));        // lighter rim -z
                o.B(lo1, tp - 0.6f, 14.8f, hi1, tp, 16, Lt(aBase, 0.08f));      // lighter rim +z
            }
            // The keystone and lintel band reach past the cell bounds (to 16.6 in depth and
            // -0.4..16.4 along x).
            o.B(6.5f, 9.5f, -0.6f, 9.5f, 16, 16.6f, Lt(aBase, 0.2f));     // keystone
            o.B(-0.4f, 14.6f, -0.4f, 16.4f, 16, 16.4f, Lt(aBase, 0.1f));  // lintel band
        }
    }
}
