/*
 * Adds equipment parts for the chest, leg and back slots to a character model. It picks a layout
 * from the item's visual id, and higher ids are handed to ChestY, LegsY and BackY before any work
 * is done. Each builder reads Detail(it) once and adds optional parts only when that level reaches
 * 1, 2 or 3. Colours come from the material colour mt and the trim colour tr, shifted with Tone or
 * blended with fixed hex colours. ChestX and BackX pass the caller's transform g, or transforms
 * that Group returns for arms and hips. LegsX repeats one layout per leg, and capes and wings get
 * pivots that carry CapeCloth or WingFlap components.
 */
using UnityEngine;

namespace SelvaNex
{
    // Chest, leg and back builders for the lower visual ids; higher ids are
    // handed to the Y builders.
    public static partial class EquipVisuals
    {
        // ===================================================================
        // CHESTS — visual>=12 routes to ChestY.
        // ===================================================================
        static void ChestX(CharacterModel m, Transform g, Item it,
            Color mt, Color tr, float tw, float td)
        {
            // Delegation returns at once, so ids 12 and above never reach the switch; only ids
            // below 12 are built in this method.
            if (it.visual >= 12) { ChestY(m, g, it, mt, tr, tw, td); return; }

            // Detail is read once and then compared against 1, 2 and 3 in the cases below; a level
            // of 0 or less keeps only the parts outside those checks.
            int detail = Detail(it);

            // Any id below 12 other than 6 to 10 falls to the wood and leaf default: 11, 0 to 5
            // and negative ids all do.
            switch (it.visual)
            {
                case 6: // *** LEATHER ***  (build/soft)
                    {
                        // base panel
                        Color c = Cloth(mt); // warm cloth tone
                        // The second vector adds .01 to the torso width tw and depth td. The
                        // front-facing parts in this case use z values of td/2 plus .01 to .03,
                        // which are larger than half of td+.01.
                        C(g, new Vector3(0, .32f, 0), new Vector3(tw+.01f, .56f, td+.01f), c);
                        // Flank lacing band — a strip of horizontal lace marks
                        int rows = 4;
                        // With rows = 4 the lace marks get y values .12, .25, .38 and .51, each
                        // .92 of tw wide. A fifth row would land at y .64, above the .60 that .32
                        // plus half of .56 reaches.
                        for (int j = 0; j < rows; j++)
                        {
                            C(g, new Vector3(0, .12f + j*.13f, td/2 + .01f),
                                new Vector3(tw*.92f, .015f, .01f), Tone(c, -.25f));
                        }
                        // Hip wrap (always present — leather waist yoke)
                        C(g, new Vector3(0,.08f,0), new Vector3(tw+.03f, .08f, td+.03f), LeatherD);
                        // The clasp shares the hip wrap's y of .08 and uses z td/2+.03, past half
                        // of the wrap's td+.03 depth (td/2+.015).
                        if (detail >= 1)
                        {
                            // Front clasp
                            C(g, new Vector3(0,.08f, td/2+.03f), new Vector3(.08f,.07f,.02f), tr);
                        }
                        // The loop visits armL, then armR. Each pad is passed the transform Group
                        // returns for that arm instead of g, and its vectors use no tw or td.
                        if (detail >= 2)
                        {
                            // Shoulder padding pair
                            Transform[] arms34 = new Transform[] { m.armL, m.armR };
                            for (int si = 0; si < 2; si++)
                            {
                                Transform sh = Group(arms34[si]);
                                C(sh, new Vector3(0,-.06f,0), new Vector3(.34f,.2f,.36f), Tone(c, .08f));
                            }
                        }
                        break;
                    }

                case 7: // *** CLOTH ***  (soft/embroidered)
                    {
                        // base tunic
                        C(g, new Vector3(0,.32f,0), new Vector3(tw+.02f,.56f,td+.02f), mt);
                        // embroidered front checker (always on)
                        float egs = .07f;
                        // ecols is how many .07 cells fit in 90% of tw, rounded down. For tw = .5,
                        // .45/.07 = 6.43 gives 6 columns. A tw below about .078 gives 0 columns,
                        // and the checker is skipped.
                        int ecols = Mathf.FloorToInt((tw*.9f)/egs);
                        for (int row = 0; row < 7; row++)
                        {
                            for (int col = 0; col < ecols; col++)
                            {
                                // Only cells where col+row is even are emitted, so the starting
                                // column alternates by row. With 6 columns and 7 rows that is 3
                                // cells per row, 21 in all.
                                if (((col + row) & 1) == 0)
                                {
                                    // The x term centres the grid on zero. With ecols = 6,
                                    // -6*.07/2 = -.21, and adding (col+.5)*.07 gives -.175 up to
                                    // .175 in steps of .07. Over the seven rows y runs from .1 to
                                    // .52.
                                    C(g, new Vector3(-ecols*egs/2f + (col+.5f)*egs, .1f + row*egs, td/2+.015f),
                                        new Vector3(egs*.9f, egs*.9f, .01f), Tone(mt, -.18f));
                                }
                            }
                        }
                        // hem sash belt
                        C(g, new Vector3(0,.07f,0), new Vector3(tw+.05f, .08f, td+.05f), Leather);
                        // The buckle shares the sash's y of .07. Its z of td/2+.04 is beyond half
                        // of the sash depth td+.05.
                        if (detail >= 1)
                        {
                            // sash centre buckle
                            C(g, new Vector3(0,.07f, td/2+.04f), new Vector3(.09f,.07f,.02f), tr);
                        }
                        if (detail >= 2)
                        {
                            // pauldron rings (two ring members on shoulder pivots)
                            Transform[] arms52 = new Transform[] { m.armL, m.armR };
                            // Each shoulder gets two members: the pad at y -.05 and a tr ring at y
                            // -.18, slightly larger in x and z (.37 by .39 against .36 by .38).
                            for (int ri = 0; ri < 2; ri++)
                            {
                                Transform sh = Group(arms52[ri]);
                                C(sh, new Vector3(0,-.05f,0), new Vector3(.36f,.24f,.38f), Tone(mt, -.1f));
                                C(sh, new Vector3(0,-.18f,0), new Vector3(.37f,.04f,.39f), tr); // ring
                            }
                        }
                        break;
                    }

                case 8: // *** ALIEN CHITIN ***  (build/dense)
                    {
                        // shell blends mt 35% toward a fixed hex colour. LegsX case 7 uses the
                        // same blend, so the chest and leg ids of this set share one tone.
                        Color shell = Color.Lerp(mt, VoxelFactory.Hex("3a6a4a"), .35f);
                        // base carapace
                        C(g, new Vector3(0,.32f,0), new Vector3(tw+.02f,.56f,td+.02f), Tone(shell, -.2f));
                        // chitin rows: offset lozenges down the torso (detail>=0 always)
                        for (int row = 0; row < 5; row++)
                        {
                            int cnt = 6;
                            // Six segments share 90% of tw. For tw = .5, segw = .075.
                            float segw = (tw*.9f)/cnt;
                            for (int i = 0; i < cnt; i++)
                            {
                                // Odd rows add .5 segw and then take away .25 segw, a net shift of
                                // a quarter segment. With tw = .5, even rows start at x -.1875 and
                                // odd rows at -.16875. A lozenge is lightened when (i+row) is a
                                // multiple of 3: at i 0 and 3 in row 0, and at i 2 and 5 in row 1.
                                C(g, new Vector3(-tw*.45f + (i + .5f + ((row & 1)*.5f))*segw
                                                 - ((row & 1)*segw*.25f), .12f + row*.1f, td/2+.02f),
                                    new Vector3(segw*.85f, .09f, .025f),
                                    (i + row) % 3 == 0 ? Tone(shell, .15f) : shell);
                            }
                        }
                        // integrated belt articulation
                        C(g, new Vector3(0,.07f,0), new Vector3(tw+.05f,.08f,td+.05f), tr);
                        // pauldron plates on shoulders
                        Transform[] arms7 = new Transform[] { m.armL, m.armR };
                        // Shoulder plates are built for both arms at every detail level; only
                        // their count and the extra top piece depend on detail.
                        for (int s = 0; s < 2; s++)
                        {
                            Transform sh = Group(arms7[s]);
                            // There are two plates per shoulder, or three at detail 2 and above.
                            // As k steps, y goes .02, -.07, -.16 while x shrinks .40, .37, .34 and
                            // z shrinks .40, .38, .36. The colour alternates between shell and a
                            // lighter shell.
                            for (int k = 0; k < 2 + (detail >= 2 ? 1 : 0); k++)
                            {
                                C(sh, new Vector3(0,.02f - k*.09f,0),
                                    new Vector3(.4f - k*.03f,.09f,.4f - k*.02f),
                                    (k & 1) == 0 ? shell : Tone(shell, .15f));
                            }
                            if (detail >= 3)
                            {
                                // The return value of this call is used for its transform, which
                                // is tilted -15 degrees about X. The piece sits at y .12, above
                                // the first plate.
                                C(sh, new Vector3(0,.12f,0), new Vector3(.06f,.16f,.06f), tr)
                                    .transform.localRotation = Quaternion.Euler(-15,0,0);
                            }
                        }
                        break;
                    }

                case 9: // *** CELESTIAL ***  (flowing/celestial)
                    {
                        // base robe bodice
                        C(g, new Vector3(0,.33f,0), new Vector3(tw+.03f,.56f,td+.03f), mt);
                        // layered draped panel (central drape)
                        C(g, new Vector3(0,.44f, td/2+.025f), new Vector3(tw*.85f,.24f,.02f),
                            Tone(mt, .15f));
                        // navy front panel with a trim inset (always on)
                        Color navy = Color.Lerp(VoxelFactory.Hex("2a4a9a"), tr, .2f);
                        // The navy blend keeps 80% of its fixed hex colour and takes 20% from tr.
                        // Both this panel and the inset below take z from td, so they follow the
                        // torso depth.
                        C(g, new Vector3(0,.18f, td/2+.035f), new Vector3(.3f,.3f,.015f), navy);
                        // The tr inset is .01 further forward than the navy panel, at a y .02
                        // higher, and it is much smaller in x and y.
                        C(g, new Vector3(0,.2f, td/2+.045f), new Vector3(.1f,.12f,.01f), tr);
                        // Sash panels front and back of the hips
                        Transform hp = Group(m.hips);
                        // These panels use the hips group but take z from the torso's td. One goes
                        // at +(td/2+.01) and one at -(td/2+.01), so front and back mirror each
                        // other.
                        C(hp, new Vector3(0,-.12f, td/2+.01f), new Vector3(.28f,.26f,.02f), navy);
                        C(hp, new Vector3(0,-.12f,-td/2-.01f), new Vector3(.28f,.26f,.02f), navy);
                        // shoulder pauldrons
                        Transform[] arms9 = new Transform[] { m.armL, m.armR };
                        for (int i = 0; i < 2; i++)
                        {
                            Transform sh = Group(arms9[i]);
                            C(sh, new Vector3(0,-.02f,0), new Vector3(.42f,.26f,.44f), mt);
                            C(sh, new Vector3(0,.1f,0), new Vector3(.36f,.06f,.38f), Tone(mt, .15f));
                            // Rivets are added only from detail 2. Each shoulder keeps its two
                            // pauldron members at any level.
                            if (detail >= 2)
                            {
                                Rivets(sh, new Vector3(-.12f,-.1f,.225f), new Vector3(.12f,0,0),
                                    3, tr, .03f);
                            }
                        }
                        // primary gem cap
                        if (detail >= 3)
                            Gem(g, new Vector3(0,.46f, td/2+.045f), .07f, Metal(it.rarity));
                        break;
                    }

                case 10: // *** DRAGONSCALE ***  (rigid/dense)
                    {
                        // ds and spike use the same blends as the default metal plate case in
                        // LegsX: ds is 55% toward a fixed dark hex, and spike takes 30% from tr.
                        Color ds = Color.Lerp(mt, VoxelFactory.Hex("2a3040"), .55f);
                        Color spike = Color.Lerp(VoxelFactory.Hex("63e6ff"), tr, .3f);
                        // base buttoned vest
                        C(g, new Vector3(0,.33f,0), new Vector3(tw+.03f,.56f,td+.03f), ds);
                        // scale ROWS — staggered 5-scale bands (detail>=0 always on)
                        Band(g, new Vector3(0,.5f, td/2+.02f), tw*.86f, .1f, .02f,
                            5, Tone(ds,.12f), Tone(ds,-.12f));
                        // The second band swaps the two tones of the first, so the rows at y .5
                        // and .2 run in opposite light and dark order.
                        Band(g, new Vector3(0,.2f, td/2+.02f), tw*.86f, .1f, .02f,
                            5, Tone(ds,-.12f), Tone(ds,.12f));
                        // spine ridge — glowing crest cross
                        C(g, new Vector3(0,.35f, td/2+.035f), new Vector3(.04f,.2f,.01f), spike, true);
                        // The vertical .04 by .2 bar and the horizontal .16 by .04 bar share one
                        // first vector and form the cross. Each spike-coloured part here passes a
                        // trailing true.
                        C(g, new Vector3(0,.35f, td/2+.035f), new Vector3(.16f,.04f,.01f), spike, true);
                        // pair of small cap spikes at crest ends
                        foreach (float xx in new float[] { -1, 1 })
                        {
                            // xx = -1 and 1 put the end spikes at x -.2 and .2, outside the cross
                            // bar's .08 half-width.
                            C(g, new Vector3(xx*.2f,.35f, td/2+.035f),
                                new Vector3(.03f,.1f,.01f), spike, true);
                        }
                        // belt cap plate at hip
                        C(g, new Vector3(0,.07f,0), new Vector3(tw+.06f,.09f,td+.06f), tr);
                        // shoulder cap plates
                        Transform[] arms10 = new Transform[] { m.armL, m.armR };
                        for (int s = 0; s < 2; s++)
                        {
                            Transform sh = Group(arms10[s]);
                            C(sh, new Vector3(0,-.03f,0), new Vector3(.44f,.28f,.46f), ds);
                            // The spike strip uses z .235, just past half of the shoulder plate's
                            // .46 depth (.23).
                            C(sh, new Vector3(0,-.03f,.235f), new Vector3(.12f,.04f,.01f), spike, true);
                            if (detail >= 3)
                            {
                                // The extra top piece appears only at detail 3 and above. It is
                                // turned 45 degrees about Y through the returned object's
                                // transform.
                                C(sh, new Vector3(0,.15f,0), new Vector3(.08f,.18f,.08f), Tone(ds, -.2f))
                                    .transform.localRotation = Quaternion.Euler(0,45,0);
                            }
                        }
                        break;
                    }

                default: // wood & leaf set
                    {
                        // wood keeps 80% of a fixed hex colour and takes 20% of mt. leaf does not
                        // depend on the item at all. glow takes 30% of tr.
                        Color wood = Color.Lerp(VoxelFactory.Hex("5a4632"), mt, .2f);
                        Color leaf = VoxelFactory.Hex("5aa04a");
                        Color glow = Color.Lerp(VoxelFactory.Hex("7affc8"), tr, .3f);
                        // wood base panel
                        C(g, new Vector3(0,.33f,0), new Vector3(tw+.04f,.58f,td+.04f), wood);
                        // vertical wood slats (always on)
                        for (int i = 0; i < 5; i++)
                        {
                            // x steps by .18tw from -.36tw to .36tw, so the five slats are
                            // symmetric about zero. Even i get a height of .5 and odd i a height
                            // of .4.
                            C(g, new Vector3(-tw*.36f + i*tw*.18f,.32f, td/2+.03f),
                                new Vector3(.05f,.5f - (i % 2)*.1f,.02f), Tone(wood,-.2f));
                        }
                        // glowing chest gem
                        Gem(g, new Vector3(0,.4f, td/2+.05f), .16f, glow, true);
                        // leaf bands across the shoulders
                        for (int vi = 0; vi < 4; vi++)
                        {
                            // vi = 0 to 3 gives x -.22, -.07, .08 and .23 at y .62. The z size is
                            // td*.9, so it tracks the torso depth.
                            C(g, new Vector3(-.22f + vi*.15f,.62f,-.02f),
                                new Vector3(.13f,.06f,td*.9f), leaf);
                        }
                        // sculpted shoulder members
                        Transform[] arms = new Transform[] { m.armL, m.armR };
                        for (int ai = 0; ai < 2; ai++)
                        {
                            Transform sh = Group(arms[ai]);
                            // relief shoulder flare panel
                            C(sh, new Vector3(0,-.03f,0), new Vector3(.46f,.3f,.48f), wood);
                            // The leaf cap at y .13 is narrower than the flare panel (.40 by .42
                            // against .46 by .48).
                            C(sh, new Vector3(0,.13f,0), new Vector3(.4f,.05f,.42f), leaf);
                            // vine plume
                            C(sh, new Vector3(0,.2f,-.08f), new Vector3(.05f,.2f,.05f), Tone(wood,-.25f))
                                .transform.localRotation = Quaternion.Euler(-25,0,10);
                        }
                        // belt plate line
                        C(g, new Vector3(0,.07f,0), new Vector3(tw+.07f,.09f,td+.07f), Tone(wood,-.3f));
                        break;
                    }
            }
        }

        // ===================================================================
        // LEGS — visual>=9 routes to LegsY.
        // ===================================================================
        static void LegsX(CharacterModel m, Item it, Color mt, Color tr)
        {
            // Ids 9 and above go to LegsY and return. Ids below 9 that are not 5, 6 or 7 use the
            // metal plate default, which includes 8 and every id below 5.
            if (it.visual >= 9) { LegsY(m, it, mt, tr); return; }
            int detail = Detail(it);

            // The switch runs inside this loop, so every part is built once under legL's group and
            // once under legR's. Both legs use identical vectors, with no sign flip between them.
            foreach (Transform leg in new[] { m.legL, m.legR })
            {
                Transform g = Group(leg);

                switch (it.visual)
                {
                    case 5: // LEATHER — straps + buckles
                        // The leather set uses id 5 here but id 6 in ChestX; the cloth and chitin
                        // leg ids are also one lower than their chest ids.
                        C(g, new Vector3(0,-.6f,.03f), new Vector3(.31f,.34f,.33f), Leather);
                        C(g, new Vector3(0,-.42f,.03f), new Vector3(.33f,.07f,.35f), Tone(Leather,.15f));
                        // Three strap marks step y -.5, -.57, -.64 at z .2.
                        for (int i = 0; i < 3; i++)
                        {
                            C(g, new Vector3(0,-.5f - i*.07f,.2f), new Vector3(.12f,.015f,.01f), Tone(Leather,.35f));
                        }
                        // The cuff is the only leather part that depends on detail. It needs level
                        // 1 or more.
                        if (detail >= 1)
                        {
                            C(g, new Vector3(0,-.76f,.05f), new Vector3(.32f,.04f,.37f), LeatherD); // cuff
                        }
                        break;

                    case 6: // CLOTH — flat panel with stitch
                        C(g, new Vector3(0,-.34f,.01f), new Vector3(.3f,.5f,.32f), mt);
                        // The 6-by-3 checker keeps cells where col+row is even: columns 0 and 2 on
                        // even rows and column 1 on odd rows, 9 cells per leg. The x values are
                        // -.09, 0 and .09, and y goes from -.14 down to -.49.
                        for (int row = 0; row < 6; row++)
                        {
                            for (int col = 0; col < 3; col++)
                            {
                                if (((col + row) & 1) == 0)
                                {
                                    C(g, new Vector3(-.09f + col*.09f,-.14f - row*.07f,.17f),
                                        new Vector3(.08f,.06f,.01f), Tone(mt,-.18f));
                                }
                            }
                        }
                        C(g, new Vector3(0,-.68f,.05f), new Vector3(.32f,.2f,.38f), Leather); // cuff
                        // The tr patch needs detail 2. Levels 0 and 1 give the same cloth leg.
                        if (detail >= 2)
                        {
                            C(g, new Vector3(0,-.26f,.18f), new Vector3(.16f,.1f,.03f), tr);
                        }
                        break;

                    case 7: // ALIEN CHITIN — chitin greaves
                        {
                            Color shell7 = Color.Lerp(mt, VoxelFactory.Hex("3a6a4a"), .35f);
                            C(g, new Vector3(0,-.36f,.02f), new Vector3(.31f,.52f,.33f), Tone(shell7,-.2f));
                            for (int k = 0; k < 4; k++)
                            {
                                // Odd k shift x by .03 and use the lighter shell, so the four
                                // bands stagger. Their y values are -.16, -.27, -.38 and -.49.
                                C(g, new Vector3((k & 1)*.03f,-.16f - k*.11f,.185f),
                                    new Vector3(.22f,.08f,.02f), (k & 1) == 0 ? shell7 : Tone(shell7,.15f));
                            }
                            C(g, new Vector3(0,-.68f,.06f), new Vector3(.33f,.22f,.4f),
                                Tone(shell7,-.1f)); // boot chitin
                            // The tr stud appears only at detail 3 and above. This leg case has no
                            // level-1 or level-2 extras.
                            if (detail >= 3)
                            {
                                C(g, new Vector3(0,-.24f,.2f), new Vector3(.06f,.06f,.04f), tr);
                            }
                            break;
                        }

                    default: // METAL plate
                        {
                            // metal and glow use the same blends as ChestX case 10, and this case
                            // never reads detail.
                            Color metal = Color.Lerp(mt, VoxelFactory.Hex("2a3040"), .55f);
                            Color glow = Color.Lerp(VoxelFactory.Hex("63e6ff"), tr, .3f);
                            C(g, new Vector3(0,-.36f,.02f), new Vector3(.32f,.52f,.34f), metal);
                            C(g, new Vector3(0,-.24f,.19f), new Vector3(.18f,.16f,.03f), Tone(metal,.12f));
                            // glowing shin line
                            C(g, new Vector3(0,-.44f,.19f), new Vector3(.03f,.18f,.01f), glow, true);
                            // armoured boot block
                            C(g, new Vector3(0,-.69f,.07f), new Vector3(.34f,.22f,.42f), Tone(metal,-.1f));
                            // The tr band uses y -.6, within the boot block that runs .22 high
                            // around y -.69, and it is larger by .01 in x and z.
                            C(g, new Vector3(0,-.6f,.07f), new Vector3(.35f,.03f,.43f), tr);
                            break;
                        }
                }
            }
        }

        // ===================================================================
        // CAPES & WINGS — visual>=11 routes to BackY.
        // ===================================================================
        static void BackX(CharacterModel m, Transform g, Item it, Color mt, Color tr, float back)
        {
            // Ids 11 and above go to BackY. The ember wing default covers 10 and every id below 5.
            if (it.visual >= 11) { BackY(m, g, it, mt, tr, back); return; }
            int detail = Detail(it);

            switch (it.visual)
            {
                case 5: // *** LEATHER BACKPACK ***
                    // Main pack body
                    C(g, new Vector3(0,.34f,back-.10f), new Vector3(.46f,.44f,.20f), Leather);
                    // The flap's z of back-.205 is past the body's back-.10 minus half its .20
                    // depth (back-.20). The clasp goes another .01 beyond that.
                    C(g, new Vector3(0,.46f,back-.205f), new Vector3(.40f,.18f,.02f), Tone(Leather,.12f));
                    // Flap front face
                    C(g, new Vector3(0,.42f,back-.215f), new Vector3(.06f,.08f,.01f), tr);
                    // Top buckle strap
                    C(g, new Vector3(0,.6f,back-.10f), new Vector3(.56f,.12f,.14f),
                        Color.Lerp(VoxelFactory.Hex("4a7a3a"), mt, .2f));
                    // Strap loops (small buckles)
                    foreach (float xx in new[] { -1f, 1f })
                    {
                        // The two loops use xx = -1 and 1, giving x -.18 and .18 on the strap at y
                        // .6.
                        C(g, new Vector3(xx*.18f,.6f, back-.10f), new Vector3(.03f,.13f,.15f), LeatherD);
                    }
                    // Level 1 adds one pouch on +x at .26. Level 2 adds the roll on the opposite
                    // side at -.26, so the pack is lopsided at level 1.
                    if (detail >= 1)
                    {
                        // Side pouch bulges
                        C(g, new Vector3( .26f,.24f,back-.12f), new Vector3(.10f,.12f,.10f), VoxelFactory.Hex("a8b0bc"));
                    }
                    if (detail >= 2)
                    {
                        // Waterskin / bedroll vertical line
                        C(g, new Vector3(-.26f,.3f,back-.12f), new Vector3(.08f,.28f,.08f), Tone(Leather,-.1f));
                    }
                    break;

                // Ids 6 and 7 share one block. silk decides the colour, the tier count, the width
                // step and the extras.
                case 6: // *** CLOTH CAPE ***
                case 7: // *** SILK CAPE ***
                    {
                        bool silk = it.visual == 7;
                        // The silk colour takes 20% of mt into a fixed hex. Cloth goes through
                        // Cloth(mt).
                        Color cc = silk ? Color.Lerp(VoxelFactory.Hex("7a1a2a"), mt, .2f) : Cloth(mt);
                        // a hanging PIVOT — one rigid transform swung by walk+wind
                        Transform cape = VoxelFactory.Pivot(g, new Vector3(0,.56f,back), "cape");
                        // tilted slightly back
                        cape.localRotation = Quaternion.Euler(8, 0, 0);
                        // segmented hem: successive tiers widen (0=neck .. n=hem)
                        int segs = silk ? 7 : 6;
                        // Tier rows are passed the cape pivot, so they tilt with it. The neck
                        // parts added after the loop are passed g instead.
                        for (int row = 0; row < segs; row++)
                        {
                            // Cloth tiers widen from .64 to .79 in steps of .03. Silk tiers widen
                            // from .64 to .88 in steps of .04 and have one more tier.
                            float wbase = .64f + row*(silk ? .04f : .03f);
                            Color tone = (row & 1) == 0 ? cc : Tone(cc, -.08f);
                            // The last tier uses tr instead of the alternating tone. Tier y is
                            // -.08 - row*.15, which puts the cloth hem at -.83 and the silk hem at
                            // -.98.
                            C(cape, new Vector3(0,-.08f - row*.15f,0),
                                new Vector3(wbase, .16f,.05f),
                                row == segs-1 ? tr : tone);
                            // beaded hem on the last segment
                            if (silk && detail >= 2 && row == segs - 1)
                            {
                                // On the silk hem (row 6, wbase .88) the five beads spread at x
                                // -.352, -.176, 0, .176 and .352, with y .06 below the hem tier at
                                // -1.04.
                                for (int bd = 0; bd < 5; bd++)
                                {
                                    C(cape, new Vector3(-wbase/2f + (bd+.5f)*wbase/5f,
                                            -.08f - row*.15f - .06f,0),
                                        new Vector3(.05f,.05f,.06f), Tone(tr,.2f));
                                }
                            }
                        }
                        if (silk && detail >= 1)
                        {
                            // This silk-only tr panel uses z -.035, on the opposite side of the
                            // tier row at z 0 from the beads.
                            C(cape, new Vector3(0,-.4f,-.035f), new Vector3(.18f,.2f,.01f), tr);
                        }
                        // CapeCloth is added only after every tier, bead and panel is in place
                        // under cape.
                        cape.gameObject.AddComponent<CapeCloth>();
                        if (silk)
                        {
                            // pale collar bar
                            Color bone = VoxelFactory.Hex("f0ece4");
                            // The collar and studs are passed g, not cape, so they are not under
                            // the pivot or its 8 degree tilt.
                            C(g, new Vector3(0,.6f, back+.04f), new Vector3(.78f,.14f,.16f), bone);
                            // dark studs along the collar
                            for (int p2 = 0; p2 < 6; p2++)
                            {
                                // Only even p2 pass, so three studs go at x -.30, -.06 and .18.
                                if ((p2 & 1) == 0)
                                {
                                    C(g, new Vector3(-.30f + p2*.12f,.6f, back-.045f),
                                        new Vector3(.04f,.06f,.01f),
                                        VoxelFactory.Hex("2a2a2a"));
                                }
                            }
                        }
                        else
                        {
                            // darker yoke band and trim bar at the neck
                            C(g, new Vector3(0,.60f, back-.04f), new Vector3(.50f,.18f,.16f), Tone(cc, -.10f));
                            // The cloth yoke uses z back-.04 and the trim bar uses back+.02. This
                            // is the mirror of the silk collar's back+.04 and stud back-.045
                            // placement.
                            C(g, new Vector3(0,.58f, back+.02f), new Vector3(.66f,.08f,.08f), tr);
                        }
                        break;
                    }

                case 8: // *** CRYSTAL WINGS ***  (glowing cyan and pink panels)
                    {
                        Color sk = Color.Lerp(VoxelFactory.Hex("8af0ff"), tr, .3f);
                        Color pu = Color.Lerp(VoxelFactory.Hex("ff9cd8"), tr, .3f);
                        // side = -1 and then 1 builds a mirrored pair. Every x offset and angle
                        // below is multiplied by side.
                        foreach (float side in new[] { -1f, 1f })
                        {
                            Transform wing = VoxelFactory.Pivot(g, new Vector3(side*.1f,.48f,back), "wing");
                            // A Y turn of side*-18 gives +18 degrees for the -1 wing and -18
                            // degrees for the +1 wing.
                            wing.localRotation = Quaternion.Euler(0, side*-18f, 0);
                            // upper glowing panel
                            C(wing, new Vector3(side*.32f,.22f,-.04f),
                                new Vector3(.52f,.36f,.02f), sk, true)
                                .transform.localRotation = Quaternion.Euler(0, 0, side*25f);
                            // lower glowing panel
                            C(wing, new Vector3(side*.24f,-.12f,-.05f),
                                new Vector3(.34f,.26f,.02f), pu, true)
                                .transform.localRotation = Quaternion.Euler(0, 0, side*-25f);
                            // Studs step x side*.2, .32, .44 and y .2, .25, .3, climbing outward.
                            if (detail >= 2)
                            {
                                // row of small white glow studs
                                for (int s = 0; s < 3; s++)
                                {
                                    C(wing, new Vector3(side*(.2f + s*.12f), .2f + s*.05f, -.035f),
                                        new Vector3(.04f,.04f,.01f), Color.white, true);
                                }
                            }
                            // WingFlap.side gets the same sign used to mirror this wing's
                            // geometry.
                            wing.gameObject.AddComponent<WingFlap>().side = side;
                        }
                        break;
                    }

                case 9: // *** BAT WINGS ***  (membrane panels + ribs)
                    {
                        Color memb = VoxelFactory.Hex("2a2030");
                        Color crim = Color.Lerp(VoxelFactory.Hex("4a2040"), mt, .2f);
                        foreach (float sign in new[] { -1f, 1f })
                        {
                            Transform wing = VoxelFactory.Pivot(g, new Vector3(sign*.14f,.5f,back), "wing");
                            // The bat wing is turned about both Y and Z by side-scaled angles, -22
                            // and -14 degrees times sign.
                            wing.localRotation = Quaternion.Euler(0, sign*-22f, sign*-14f);
                            // trailing membrane band
                            C(wing, new Vector3(sign*.5f,.34f,-.04f),
                                new Vector3(1.0f,.07f,.07f), memb);
                            // membrane panels, each with a thin rib on its inner side
                            for (int i = 0; i < 4; i++)
                            {
                                // rh shrinks .62, .54, .46, .38. A y of .3 - rh/2 plus half of a
                                // height of rh is .3 for every i, so all panel tops line up at .3.
                                float rh = .62f - i*.08f;
                                Color sc = (i & 1) == 0 ? crim : Tone(crim, -.12f);
                                // Panel x steps sign*(.22, .46, .70, .94) with a width of .22. The
                                // rib is placed .12 closer to the body, at the inner edge of its
                                // panel.
                                C(wing, new Vector3(sign*(.22f + i*.24f), .3f - rh/2, -.05f),
                                    new Vector3(.22f, rh, .025f), sc);
                                C(wing, new Vector3(sign*(.1f + i*.24f), .3f - rh/2, -.04f),
                                    new Vector3(.025f, rh, .03f), memb);
                            }
                            // outer-tip claw
                            C(wing, new Vector3(sign*1.02f,.4f,-.04f), new Vector3(.06f,.14f,.06f),
                                VoxelFactory.Hex("e8e2d0"))
                                .transform.localRotation = Quaternion.Euler(0,0,sign*-30f);
                            // The gem is only for detail 3 and above, at the wing's base near x
                            // sign*.06.
                            if (detail >= 3)
                            {
                                // small ruby gem inset at base crook
                                C(wing, new Vector3(sign*.06f,.34f,-.02f),
                                    new Vector3(.05f,.05f,.02f),
                                    VoxelFactory.Hex("ff3a5a"), true);
                            }
                            wing.gameObject.AddComponent<WingFlap>().side = sign;
                        }
                        break;
                    }

                default: // ember rib wings with glowing claws
                    {
                        Color ember = VoxelFactory.Hex("ff4a1a");
                        Color glow  = VoxelFactory.Hex("ff9a2a");
                        Color core  = VoxelFactory.Hex("ffe07a");
                        // The colour fraction divides by ribs-1, so ribs must stay above 1 to keep
                        // that divisor nonzero.
                        int ribs = 6;
                        foreach (float side in new[] { -1f, 1f })
                        {
                            Transform wing = VoxelFactory.Pivot(g, new Vector3(side*.12f, .46f, back), "wing");
                            wing.localRotation = Quaternion.Euler(0, side*-20f, side*-18f);
                            for (int i = 0; i < ribs; i++)
                            {
                                // Rib heights fall from .6 to .3 as i goes 0 to 5.
                                float rh  = .6f - i*.06f;                 // tapers outward
                                // Rib x steps from side*.16 to side*1.01 in steps of .17.
                                float rx  = side*(.16f + i*.17f);
                                // i = 0 gives ember and i = 5 gives glow, with even steps in
                                // between. Each rib's y plus half its height is .18 + i*.08, so
                                // the tops rise from .18 to .58. The claw sits .04 below each
                                // rib's bottom.
                                Color rc  = Color.Lerp(ember, glow, (float)i/(ribs-1));
                                // rib strut
                                C(wing, new Vector3(rx, .18f + i*.08f - rh/2, -.04f),
                                    new Vector3(.15f, rh, .05f), rc);
                                // glowing claw tip at the foot of each rib
                                C(wing, new Vector3(rx, .18f + i*.08f - rh - .04f, -.04f),
                                    new Vector3(.1f,.1f,.05f), core, true);
                            }
                            // leading claw spar
                            C(wing, new Vector3(side*.52f, .36f,-.04f),
                                new Vector3(.9f,.07f,.06f), core, true);
                            // WingFlap.side receives the same side sign that mirrored this wing's
                            // rotation and rib positions.
                            wing.gameObject.AddComponent<WingFlap>().side = side;
                        }
                        break;
                    }
            }
        }
    }
}
