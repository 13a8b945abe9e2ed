/*
 * Builds a character's head accessory out of many small coloured cubes, and draws pixel-font face
 * glyphs and branching armour cracks as thin glowing strokes. BuildHat picks one hand-placed
 * arrangement by accessory id and parents every piece to the head, optionally through rotated
 * pivots. Glyph and Crack turn 2D coordinates into points on a surface using caller-supplied
 * right, up and normal vectors, and both hand each stroke to Seg. Seg makes each stroke with Glow,
 * which is Cube with its glow flag set and the name "Rune". A crack's shape depends only on its
 * seed and parameters, so the same call always gives the same crack.
 */
using System;
using Unity.Netcode;
using UnityEngine;

namespace SelvaNex
{
    public static partial class VoxelFactory
    {
        // ═══ ACCESSORIES — hand-voxelled head options.
        // Every option composes into a frontal-symmetric silhouette. ═══
        private static void BuildHat(CharacterModel m, int acc, Color accent)
        {
            // Every piece is parented to the head transform, so all positions and sizes below are
            // in the head's local space and the hat moves with the head.
            Transform h = m.head;
            // Only ids 20 to 32 add anything; any other id reaches the default branch and leaves
            // the head bare.
            switch (acc)
            {
                case 20: // CHRISTMAS HAT — red beanie, white trim, white bobble punching out the top
                    {
                        Color red = Hex("d02f3a"), wht = Hex("f8f6f0");
                        Cube(h, new Vector3(0,.57f,0), new Vector3(.62f,.10f,.60f), wht);       // trim
                        Cube(h, new Vector3(0,.68f,-.02f), new Vector3(.54f,.14f,.52f), red);   // beanie body
                        // The beanie tip is three ever-smaller cubes, each shifted further right
                        // and back with a steeper tilt, so they bend into a drooping point that
                        // ends at the bobble.
                        Cube(h, new Vector3(.02f,.79f,-.06f), new Vector3(.40f,.14f,.38f), red).transform.localRotation = Quaternion.Euler(-12,0,-8); // top tilts back
                        Cube(h, new Vector3(.09f,.87f,-.16f), new Vector3(.26f,.12f,.26f), red).transform.localRotation = Quaternion.Euler(-30,0,-20);
                        Cube(h, new Vector3(.19f,.86f,-.29f), new Vector3(.15f,.11f,.15f), red).transform.localRotation = Quaternion.Euler(-50,0,-35);
                        Cube(h, new Vector3(.26f,.79f,-.35f), new Vector3(.14f,.14f,.14f), wht); // bobble
                        break;
                    }
                case 21: // CAPTAIN CAP — dark band cap with brim, striped back and gold trim
                    {
                        Color body = Hex("2a2230"), tip = Hex("b8322f"), gold = Hex("f0c040");
                        Cube(h, new Vector3(0,.6f,-.01f), new Vector3(.62f,.20f,.6f), body);     // band
                        Cube(h, new Vector3(0,.73f,-.02f), new Vector3(.50f,.08f,.48f), body);
                        Cube(h, new Vector3(0,.78f,-.02f), new Vector3(.06f,.04f,.40f), gold);   // trim stripe
                        // The brim sits at the front (z .31) and is pitched 18° about x so it
                        // angles off the face instead of lying flat.
                        Cube(h, new Vector3(0,.5f,.31f), new Vector3(.60f,.04f,.12f), body).transform.localRotation = Quaternion.Euler(18,0,0); // brim
                        // stacked bands down the back, each with a thin red stripe
                        for (int p = 0; p < 3; p++)
                        {
                            // Each band down the back is wider than the one above: widths .64, .70
                            // and .76 at heights .46, .38 and .30, and each sits .02 further back.
                            float a = .64f + p * .06f;
                            Cube(h, new Vector3(0,.46f - p * .08f,-.30f - p*.02f), new Vector3(a,.07f,.08f), body);
                            // The stripe's centre is .035 below its band's centre, which is half
                            // the band height, so it sits on the band's lower edge and is .01
                            // wider so it shows at the sides.
                            Cube(h, new Vector3(0,.425f- p * .08f,-.31f - p*.02f), new Vector3(a + .01f,.015f,.08f), tip);
                        }
                        // The array is float[], so -1 converts to -1f; s flips both the x offset
                        // and the sign of each rotation, so the left and right pieces mirror each
                        // other.
                        foreach (float s in new[]{-1,1f})
                        {
                            Cube(h, new Vector3(s*.34f,.47f,.12f), new Vector3(.06f,.16f,.18f), body).transform.localRotation = Quaternion.Euler(0,s*25,0);
                            Cube(h, new Vector3(s*.37f,.47f,.13f), new Vector3(.02f,.06f,.06f), gold);
                            Cube(h, new Vector3(s*.1f,.76f,.33f), new Vector3(.2f,.04f,.03f), gold).transform.localRotation = Quaternion.Euler(0,0,s*35);
                            Cube(h, new Vector3(s*.2f,.87f,.33f), new Vector3(.04f,.12f,.03f), gold).transform.localRotation = Quaternion.Euler(0,0,s*10);
                        }
                        Cube(h, new Vector3(0,.68f,.33f), new Vector3(.08f,.08f,.04f), gold);
                        break;
                    }
                case 22: // SHADOW HOOD — big hood behind, visor across the face
                    {
                        Color hood = Hex("23233a"), hood2 = Hex("2f2f4a");
                        Cube(h, new Vector3(0,.58f,-.02f), new Vector3(.62f,.18f,.60f), hood);
                        Cube(h, new Vector3(0,.69f,-.03f), new Vector3(.50f,.06f,.48f), hood2);
                        // The back drape and the two side panels are each .56 tall and centred at
                        // y .3, so together they wrap three sides of the head below the cap.
                        Cube(h, new Vector3(0,.3f,-.30f), new Vector3(.62f,.56f,.08f), hood);   // drape down the back
                        foreach (float s in new[]{-1,1f})
                            Cube(h, new Vector3(s*.31f,.3f,-.01f), new Vector3(.06f,.56f,.58f), hood);
                        Cube(h, new Vector3(0,.43f,.27f), new Vector3(.58f,.14f,.06f), hood);  // forehead band
                        // The visor block covers the lower face, and the thin strip in front of
                        // it, .032 further forward, gives it a visible slit line.
                        Cube(h, new Vector3(0,.09f,.27f), new Vector3(.58f,.17f,.06f), hood);   // visor block
                        Cube(h, new Vector3(0,.155f,.302f), new Vector3(.50f,.015f,.01f), hood2);
                        Cube(h, new Vector3(0,.5f,-.36f), new Vector3(.12f,.12f,.08f), hood2); // drawstring knob
                        foreach (float s in new[]{-1,1f})
                            Cube(h, new Vector3(s*.06f,.42f,-.48f), new Vector3(.07f,.05f,.26f), hood).transform.localRotation = Quaternion.Euler(35,s*18,0); // tails over shoulders
                        break;
                    }
                case 23: // FESTIVE MASK — flowers + ribbon sprigs
                    {
                        Color paper = Hex("8a3fd0"), flower = Hex("ff4f9a"), gold = Hex("f0c040"), leaf = Hex("3fd6a4"), trim = Hex("ffd34d");
                        Cube(h, new Vector3(0,.335f,.266f), new Vector3(.50f,.05f,.02f), paper); // forehead band
                        Cube(h, new Vector3(0,.168f,.266f), new Vector3(.44f,.04f,.02f), paper);  // cheek band
                        Cube(h, new Vector3(0,.25f,.266f), new Vector3(.06f,.14f,.02f), paper);    // nose bridge
                        Cube(h, new Vector3(0,.366f,.268f), new Vector3(.46f,.016f,.02f), gold);
                        // The trailing true is the same glow flag that Glow passes to Cube, so
                        // this dot is lit while the mask bands are not.
                        Cube(h, new Vector3(0,.25f,.278f), new Vector3(.03f,.03f,.010f), leaf, true);   // tiny glowing accent
                        foreach (float s in new[]{-1,1f})
                        {
                            // The colour choice is not mirrored: the left side uses the paper
                            // colour and the right side the flower colour, so the mask is
                            // two-toned.
                            Cube(h, new Vector3(s*.21f,.25f,.266f), new Vector3(.07f,.16f,.020f), s<0?paper:flower);
                            Cube(h, new Vector3(s*.27f,.35f,.256f), new Vector3(.12f,.05f,.020f), s<0?paper:flower).transform.localRotation = Quaternion.Euler(0,0,s*28);
                            Cube(h, new Vector3(s*.21f,.165f,.270f), new Vector3(.08f,.016f,.020f), gold);
                        }
                        // ribbon sprigs
                        Cube(h, new Vector3(.25f,.38f,.27f), new Vector3(.06f,.06f,.03f), gold);
                        // All three sprig strokes sit at positive x, with rolls of -18°, -38° and
                        // -4°, so they fan up from the gold knot at one temple only.
                        Cube(h, new Vector3(.28f,.53f,.24f), new Vector3(.05f,.30f,.02f), flower).transform.localRotation = Quaternion.Euler(0,0,-18);
                        Cube(h, new Vector3(.34f,.5f,.22f), new Vector3(.05f,.26f,.02f), leaf).transform.localRotation = Quaternion.Euler(0,0,-38);
                        Cube(h, new Vector3(.21f,.52f,.23f), new Vector3(.04f,.22f,.02f), trim).transform.localRotation = Quaternion.Euler(0,0,-4);
                        break;
                    }
                case 24: // WINGED HELM — valkyrie silver helm with feathered wings
                    {
                        Color helm = Hex("c8d0dc"), helmD = Hex("8a94a8");
                        Cube(h, new Vector3(0,.6f,-.01f), new Vector3(.62f,.18f,.60f), helm);  // dome
                        Cube(h, new Vector3(0,.72f,-.02f), new Vector3(.50f,.08f,.48f), helm);  // rounded top
                        Cube(h, new Vector3(0,.77f,-.02f), new Vector3(.07f,.05f,.5f), Hex("f0c040")); // gold centre ridge
                        Cube(h, new Vector3(0,.5f,-.01f), new Vector3(.64f,.07f,.62f), helmD); // brim
                        Cube(h, new Vector3(0,.39f,.30f), new Vector3(.06f,.18f,.04f), helmD); // nose guard
                        Cube(h, new Vector3(0,.36f,-.30f), new Vector3(.6f,.20f,.06f), helm); // nape guard
                        foreach (float s in new[]{-1,1f})
                        {
                            Cube(h, new Vector3(s*.31f,.4f,.1f), new Vector3(.05f,.18f,.16f), helm); // cheek piece
                            // wing: mount pivot at the helm side, angled up and back
                            Transform mount = Pivot(h, new Vector3(s*.32f,.6f,-.02f), "ValkWing");
                            // The pitch of -25° is shared, while the roll's sign follows s so both
                            // wings lean outward symmetrically.
                            mount.localRotation = Quaternion.Euler(-25, 0, -s*22);
                            Cube(mount, new Vector3(s*.02f,.02f,0), new Vector3(.05f,.08f,.10f), helmD); // attach block
                            for (int f = 0; f < 3; f++)
                            {
                                // feathers in a gentle fan: higher ones shorter and set further back
                                Cube(mount, new Vector3(s*(.03f),.07f+f*.07f,-.04f-f*.035f),
                                     new Vector3(.04f,.07f,.28f-f*.06f), Hex("f8f8f4"));
                            }
                        }
                        break;
                    }
                case 25: // PHANTOM CROWN — tall dark hood plus a rune ring
                    {
                        Color d = Hex("1e1a22");
                        Cube(h, new Vector3(0,.6f,0), new Vector3(.74f,.04f,.72f), d);                 // wide base
                        // The hood is .40 tall and centred at .82, so it rises from about .62 to
                        // 1.02, where the dark cap plate below sits on its top.
                        Cube(h, new Vector3(0,.82f,-0.01f), new Vector3(.44f,.40f,.44f), d);           // hood rises above
                        // This case and the halo case are the only ones that use the caller's
                        // accent colour; every other hat uses fixed colours.
                        Cube(h, new Vector3(0,.67f,-0.01f), new Vector3(.46f,.08f,.46f), accent);       // rune band — the chromatic tell
                        Cube(h, new Vector3(0,1.02f,-0.01f), new Vector3(.42f,.02f,.42f), Hex("2e2834")); // dark crown of the hood
                        break;
                    }
                case 26: // ANGEL HALO — accent-coloured cap with lit edges
                    {
                        // The glow colour is 55% of the way from accent to white; for example,
                        // accent (0.2, 0.4, 1.0) gives (0.64, 0.73, 1.0).
                        Color glow = Color.Lerp(accent, Color.white, .55f);
                        Cube(h, new Vector3(0,.6f,-0.01f), new Vector3(.60f,.14f,.58f), accent);
                        Cube(h, new Vector3(0,.69f,-0.02f), new Vector3(.48f,.06f,.46f), accent);
                        Cube(h, new Vector3(0,.73f,-0.02f), new Vector3(.06f,.03f,.06f), glow);         // faint lit top edge
                        Cube(h, new Vector3(0,.55f,-0.40f), new Vector3(.40f,.03f,.22f), glow);         // bright plate behind
                        Cube(h, new Vector3(0,.6f,0.296f), new Vector3(.16f,.10f,.01f), Color.white, true); // glowing front plate
                        break;
                    }
                case 27: // POCKET HAT — wide cowboy hat with a raised crown
                    {
                        Color h2 = Hex("8b5a35"), dk = Hex("3a2418");
                        Cube(h, new Vector3(0,.6f,0), new Vector3(.76f,.04f,.80f), h2);            // wide brim
                        foreach (float s in new[]{-1,1f}) // brim sides curl up
                            Cube(h, new Vector3(s*.42f,.64f,0), new Vector3(.12f,.04f,.72f), h2).transform.localRotation = Quaternion.Euler(0,0,s*35);
                        Cube(h, new Vector3(0,.74f,-.01f), new Vector3(.46f,.24f,.42f), h2);            // crown
                        Cube(h, new Vector3(0,.87f,-.01f), new Vector3(.38f,.04f,.30f), Color.Lerp(h2,Color.white,.12f)); // top
                        Cube(h, new Vector3(0,.65f,-.01f), new Vector3(.48f,.05f,.44f), dk);            // dark band
                        Cube(h, new Vector3(.12f,.65f,.215f), new Vector3(.05f,.05f,.02f), Hex("f0c040")); // buckle
                        break;
                    }
                case 28: // TOPPERS HAT — red hat with a canted brim and crown
                    {
                        Color red = Hex("c0453c"), reddk = Color.Lerp(red, Color.black, 0.30f);
                        Cube (h, new Vector3(0, .57f, -.01f), new Vector3(.56f, .04f, .54f), reddk);   // dark red underside
                        // The brim, crown and top knob step right by .04, .06 and .07 as they
                        // rise, and both wide layers roll -10°, so the whole hat leans to one
                        // side.
                        Cube (h, new Vector3(.04f,.63f,-.02f), new Vector3(.64f,.10f,.60f), red).transform.localRotation = Quaternion.Euler(0,0,-10); // brim, canted
                        Cube (h, new Vector3(.06f,.69f,-.02f), new Vector3(.50f,.06f,.48f), red).transform.localRotation = Quaternion.Euler(0,0,-10);  // crown top
                        Cube (h, new Vector3(.07f,.74f,-.02f), new Vector3(.04f,.06f,.04f), reddk);
                        break;
                    }
                case 29: // WIZARD HAT — wide brim, tall bending cone, glowing stars
                    {
                        Color blue = Hex("2d4a9a"), star = Hex("ffd34d");
                        Cube(h, new Vector3(0,.6f,0), new Vector3(.86f,.05f,.86f), blue);        // brim
                        Cube(h, new Vector3(0,.72f,-.02f), new Vector3(.48f,.18f,.48f), blue);   // cone base
                        Cube(h, new Vector3(0,.65f,-.02f), new Vector3(.50f,.05f,.50f), star);   // band
                        Cube(h, new Vector3(0,.88f,-.04f), new Vector3(.36f,.16f,.36f), blue);
                        // The cone tapers in four tiers, .48, .36, .24 and .12 wide, and each
                        // higher tier is set further back and pitched more (-8°, then -18°), so it
                        // bends backward.
                        Cube(h, new Vector3(0,1.02f,-.07f), new Vector3(.24f,.16f,.24f), blue).transform.localRotation = Quaternion.Euler(-8,0,0);
                        Cube(h, new Vector3(0,1.15f,-.12f), new Vector3(.12f,.14f,.12f), blue).transform.localRotation = Quaternion.Euler(-18,0,0); // tip bends back
                        // Rolling the small lit squares 45° about z makes them read as
                        // diamond-shaped stars.
                        Cube(h, new Vector3(.14f,.75f,.245f), new Vector3(.06f,.06f,.02f), star, true).transform.localRotation = Quaternion.Euler(0,0,45);
                        Cube(h, new Vector3(-.08f,.9f,.145f), new Vector3(.05f,.05f,.02f), star, true).transform.localRotation = Quaternion.Euler(0,0,45);
                        Cube(h, new Vector3(.04f,1.03f,.06f), new Vector3(.04f,.04f,.02f), star, true).transform.localRotation = Quaternion.Euler(0,0,45);
                        break;
                    }
                case 30: // TRICORN — three upturned flaps with gold trim, white emblem
                    {
                        Color dark = Hex("1e1a22"), gold = Hex("f0c040");
                        Cube(h, new Vector3(0,.66f,-.01f), new Vector3(.50f,.16f,.48f), dark);  // crown
                        Cube(h, new Vector3(0,.6f,-.01f), new Vector3(.60f,.04f,.58f), dark);   // base
                        // The three yaws are 120° apart, and 180° puts one flap straight at the
                        // back, so the other two frame the front corners.
                        foreach (float yaw in new[]{60f,180f,300f})
                        {
                            Transform side = Pivot(h, new Vector3(0,.6f,-.01f), "Tricorn");
                            side.localRotation = Quaternion.Euler(0, yaw, 0);
                            // The flap hinge is .27 forward along the yawed side pivot's z, so
                            // each flap sits on the rim in its own direction, then is tilted 22°
                            // about its local x.
                            Transform flap = Pivot(side, new Vector3(0,0,.27f), "Flap");
                            flap.localRotation = Quaternion.Euler(22, 0, 0);
                            // The flap and its trim are raised along the flap's local y, so they
                            // rise from the hinge line rather than hanging below it.
                            Cube(flap, new Vector3(0,.07f,0), new Vector3(.86f,.16f,.05f), dark);
                            Cube(flap, new Vector3(0,.155f,0), new Vector3(.88f,.025f,.07f), gold); // trim
                        }
                        Cube(h, new Vector3(0,.68f,.25f), new Vector3(.09f,.08f,.02f), Color.white); // emblem
                        Cube(h, new Vector3(0,.63f,.25f), new Vector3(.05f,.03f,.02f), Color.white);
                        break;
                    }
                case 31: // CHEF HAT — white band with a puffed top
                    {
                        Color wht = Hex("f8f8f4");
                        Cube(h, new Vector3(0,.6f,-.01f), new Vector3(.56f,.14f,.54f), Hex("e4e4e0")); // band
                        Cube(h, new Vector3(0,.78f,-.02f), new Vector3(.60f,.22f,.58f), wht);
                        Cube(h, new Vector3(0,.92f,-.02f), new Vector3(.46f,.08f,.44f), wht);
                        // The two nested loops place four puffs at the corners (±.15 in x, -.02 ±
                        // .14 in z) around the top block.
                        foreach (float sx in new[]{-1,1f})
                            foreach (float sz in new[]{-1,1f})
                                Cube(h, new Vector3(sx*.15f,.9f,-.02f+sz*.14f), new Vector3(.22f,.16f,.22f), wht); // puffs
                        break;
                    }
                case 32: // ROYAL CROWN — gold ring with points, red cap inside, glowing gems
                    {
                        Color gold = Hex("f0c040");
                        Cube(h, new Vector3(0,.68f,-.01f), new Vector3(.46f,.08f,.44f), Hex("b8322f")); // red cap
                        Cube(h, new Vector3(0,.6f,-.01f), new Vector3(.58f,.12f,.56f), gold);           // ring
                        // The x and sz loops give six crown points, three along the front at z .25
                        // and three along the back at z -.27, each a post with a small block on
                        // top.
                        for (int x = -1; x <= 1; x++)
                        {
                            foreach (float sz in new[]{-1,1f})
                            {
                                Cube(h, new Vector3(x*.2f,.72f,-.01f+sz*.26f), new Vector3(.08f,.14f,.06f), gold);
                                Cube(h, new Vector3(x*.2f,.81f,-.01f+sz*.26f), new Vector3(.05f,.05f,.05f), gold);
                            }
                        }
                        // Two more points at x ±.27 finish the ring with eight points; the side
                        // gems sit just outside the ring at x ±.295.
                        foreach (float s in new[]{-1,1f})
                        {
                            Cube(h, new Vector3(s*.27f,.72f,-.01f), new Vector3(.06f,.14f,.08f), gold);
                            Cube(h, new Vector3(s*.27f,.81f,-.01f), new Vector3(.05f,.05f,.05f), gold);
                            Cube(h, new Vector3(s*.295f,.6f,-.01f), new Vector3(.02f,.06f,.06f), Hex("43a0ff"), true); // side gems
                        }
                        Cube(h, new Vector3(0,.6f,.275f), new Vector3(.08f,.06f,.02f), Hex("ff4f6d"), true); // front gem
                        break;
                    }
                default: break;
            }
        }

        // glowing cube used for glyph and crack strokes
        private static GameObject Glow(Transform t, Vector3 p, Vector3 s, Color c) => Cube(t, p, s, c, true, false, false, "Rune");

        // ═══ FACE GLYPHS — tiny pixel-font strokes ═══
        private static void Glyph(Transform t, Vector3 c, float size, int id, Color col,
                                  Vector3 right, Vector3 up, Vector3 n, float thick = 0f)
        {
            // The glyph index comes from CharacterLook.Mod(id, Glyphs.Length). Each entry is a
            // flat list of strokes, four numbers per stroke: x0, y0, x1, y1 in glyph units.
            float[] segs = Glyphs[CharacterLook.Mod(id, Glyphs.Length)];
            // A positive thick value wins; otherwise the width is 15% of size with a floor of
            // .008. For example, size .04 gives .006, which is raised to .008, and size .1 gives
            // .015.
            float w = thick > 0 ? thick : Mathf.Max(.008f, size * .15f);
            // The i + 3 test stops before a trailing group of fewer than four numbers, so an
            // incomplete final stroke is ignored.
            for (int i = 0; i + 3 < segs.Length; i += 4)
            {
                // Glyph units are scaled by size and laid along right and up around the centre c,
                // so these vectors must be in t's local space.
                var a = c + (right * segs[i]   + up * segs[i+1]) * size;
                var b = c + (right * segs[i+2] + up * segs[i+3]) * size;
                Seg(t, a, b, w, col, n);
            }
        }

        // one stroke of the glyph: a plane spanning from a to b, facing `n`
        private static void Seg(Transform t, Vector3 a, Vector3 b, float w, Color col, Vector3 n)
        {
            // The stroke is measured once; its direction and length set both its rotation and its
            // size.
            Vector3 dv = b - a; float len = dv.magnitude;
            // Strokes shorter than .0005 are dropped, which also avoids dividing by zero in the
            // rotation below.
            if (len < .0005f) return;
            // The box is centred at the midpoint, w wide and .008 thick. Its length is stretched
            // by .6 of the width so consecutive strokes overlap at shared ends instead of leaving
            // gaps.
            var g = Glow(t, (a+b) * .5f, new Vector3(w, len + w * .6f, .008f), col);
            // LookRotation points local z along n and turns local y toward the stroke direction,
            // so the long side runs from a to b and the thin side faces along n.
            g.transform.localRotation = Quaternion.LookRotation(n, dv / len);
        }

        // ═══ ARMOR CRACK — random walk of random-direction segments from one point ═══
        private static void Crack(Transform t, Vector3 start, Vector2 dir, float len, int seed, Color col,
                                  Vector3 right, Vector3 up, Vector3 n, float w = .014f)
        {
            // Seeding the generator makes the same seed and parameters always give the same crack.
            System.Random r = new System.Random(seed);
            // A zero dir stays zero after normalising, so every step has zero length and Seg drops
            // them all, drawing nothing.
            dir.Normalize();
            // The segment count is about one per .045 of length, kept between 3 and 9. For
            // example, len .2 gives 4.44, rounded to 4 segments of .05 each; len .05 still gives
            // 3.
            int segs = Mathf.Clamp(Mathf.RoundToInt(len / .045f), 3, 9);
            float sl = len / segs;
            // cur is the walk's offset in 2D surface coordinates from start, and prev is the end
            // of the last drawn segment.
            Vector2 cur = Vector2.zero;
            Vector3 prev = start;
            for (int i = 0; i < segs; i++)
            {
                // A random value in [0, 1) minus .5, times 1.3, gives a turn in [-.65, .65)
                // radians.
                float turn = (float)(r.NextDouble() - .5) * 1.3f;   // ±37° per step
                // The 2D rotation is applied to the original dir on every step, not to the last
                // step's direction, so the crack wiggles around one heading instead of curling
                // away.
                Vector2 d = new Vector2(dir.x * Mathf.Cos(turn) - dir.y * Mathf.Sin(turn),
                                        dir.x * Mathf.Sin(turn) + dir.y * Mathf.Cos(turn));
                // Advancing cur and mapping it through right and up puts each new point on the
                // surface plane that passes through start.
                cur += d * sl;
                var p = start + right * cur.x + up * cur.y;
                // The width narrows linearly toward the tip. With 4 segments the factors are 1,
                // .8875, .775 and .6625 of w.
                Seg(t, prev, p, w * (1 - i / (float)segs * .45f), col, n);
                // The integer midpoint segs / 2 (2 of 4, 4 of 9) gets the branch. A 3-segment
                // crack has none, and its random draw is skipped, so only longer cracks use that
                // extra number.
                if (i == segs / 2 && segs > 3)
                {   // one hairline branch off the middle for a forked look
                    // The branch turns .9 radian to a randomly chosen side of dir. This draw comes
                    // before later turns, so it changes every later step for a given seed.
                    float bt = (r.NextDouble() < .5 ? -1 : 1) * .9f;
                    Vector2 bd = new Vector2(dir.x * Mathf.Cos(bt) - dir.y * Mathf.Sin(bt),
                                             dir.x * Mathf.Sin(bt) + dir.y * Mathf.Cos(bt));
                    // The branch is 1.4 segment lengths long and drawn at .6 of the base width,
                    // starting from the current walk point.
                    var e = p + (right * bd.x + up * bd.y) * sl * 1.4f;
                    Seg(t, p, e, w * .6f, col, n);
                }
                // Each segment starts where the last one ended, keeping the main crack one
                // connected line.
                prev = p;
            }
        }
    }
}
