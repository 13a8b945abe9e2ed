/*
 * Builds the large galleon for World mode as one tree of pieces under a new "Galeao" transform
 * parented to root, and sets the shared ship fields (boat, helmLocal, shipHalfLen, extraSails,
 * boatSail, boatWheel and others) that the rest of the WorldMode partial class reads. Colours come
 * from the chosen galleon skin when one applies, otherwise from the CurLook palette picks or fixed
 * defaults. The build runs from the bottom up: hold, gun deck, main deck, forecastle, figurehead,
 * masts and rigging, jibs, stern cabin, poop deck and wheel. It ends by passing the section pivots
 * to GalSkinExtras and BuildGalDecor. The main-mast sail is stored in boatSail only after the mast
 * loop has filled extraSails.
 */
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>
        /// Every piece goes under one of four pivots that all sit at the boat origin, so each
        /// coordinate below is boat-local. Most x values come as s times a distance, which mirrors
        /// a piece across the centre line when s is -1 or 1.
        /// </summary>
        void BuildGalleonBig()
        {
            // Galeão — navio grande do modo Mundo: porão, coberta dos canhões, convés,
            // castelo de proa, cabine e tombadilho na popa, três mastros com três velas cada.
            BoatMax = GlHalf;
            // The hull pieces below span z from about -27.5 to 26.3, so 30 covers that length with
            // some margin.
            shipHalfLen = 30f;                 // meio-comprimento
            shipHalfW = GalHalfW;
            shipSink = 3f;
            shipTurn = 8f;                     // giro mais manobrável p/ o tamanho
            helmLocal = GalSeats[0];

            // SetParent with worldPositionStays false keeps the new transform's local values
            // relative to root, so the ship starts at root's origin.
            boat = new GameObject("Galeao").transform;
            boat.SetParent(root, false);
            // Splitting into hull, gun-deck, main-deck and stern pivots lets GalSkinExtras and
            // BuildGalDecor at the end address each section separately.
            Transform hullG = VoxelFactory.Pivot(boat, Vector3.zero, "Casco"),
                      cabG = VoxelFactory.Pivot(boat, Vector3.zero, "Coberta"),
                      convG = VoxelFactory.Pivot(boat, Vector3.zero, "Conves");
            Transform sternG = VoxelFactory.Pivot(boat, Vector3.zero, "Popa");

            // Indices 0 to 5 of look are read below: 0 hull, 1 sail, 2 stripe, 3 flag, 4 the extra
            // colour given only to the main sails, 5 the figurehead.
            var look = CurLook(1);
            WorldMode.GalCustom gal = CurGal();
            // Skin index 0, and any index at or past GalSkins.Length, gives null, and every colour
            // below then falls back to a palette pick or a fixed default.
            WorldMode.GalSkin sk = gal.skin > 0 && gal.skin < GalSkins.Length ? GalSkins[gal.skin] : null;
            Color hull = sk != null ? sk.hull : PalC(HullPal, look[0], "6b3f24");
            // Darker hull shade, made by moving the hull colour toward black by NarrOut.
            Color hullD = Color.Lerp(hull, Color.black, NarrOut);
            Color plank = sk != null ? sk.plank : C("b08050");
            Color dark = Color.Lerp(plank, Color.black, 0.18f);
            Color deckD = Color.Lerp(plank, Color.black, AltarStepRise);
            Color gold = sk != null ? sk.gold : C("d9b75a");
            Color stripe = sk != null ? sk.stripe : PalC(TrimPal, look[2], "a8322f");
            Color canvas = sk != null ? sk.sail : PalC(SailPal, look[1], "f2ece0");
            Color flagC = sk != null ? sk.flag : PalC(TrimPal, look[3], "a8322f");
            Color glass = sk != null ? sk.glass : C("ffe8b0");
            Color lanternC = sk != null ? sk.light : C("ffc878");
            // Trim glows only when a skin is active and sets glowTrim. Pieces built without a skin
            // never receive true for emit.
            bool emit = sk != null && sk.glowTrim;
            // Velas: skins em trapos usam o estilo 2 quando nenhum estilo foi escolhido.
            int sailMode = gal.sailStyle == 0 && sk != null && sk.tattered ? 2 : gal.sailStyle;
            Color rope = C("c8a070");
            Color iron = C("");
            Color cannonPlate = C("");
            Color hammock = C("");
            Color crate = C("");

            // Local copies of the deck heights. Each floor slab below is centred half its
            // thickness under its height, so the slab's top lands exactly on holdY, gunY, deckY,
            // fcY or poopY.
            float holdY = GalHoldY, gunY = GalGunY, deckY = GalDeckY, poopY = GalPoopY, fcY = GalFcY;
            float Wd = 54f;            // comprimento do casco
            // hullZ is the midpoint of stern -27.5 and bow 26.3: (-27.5 + 26.3) / 2 = -0.6. Pieces
            // of length Wd centred there span that 53.8-unit hull, the same bounds passed to
            // ShipTex.Hull.
            float hullZ = (-27.5f + 26.3f) / 2f;

            // ----- PORÃO: chapas do fundo + poço + juntas -----
            GB(hullG, 0, 0.5f, hullZ + 0.2f, 6, 1, Wd - 8, hullD, false, false, true);
            // This piece and the one above use hullZ and lengths shorter than Wd, so they stop
            // short of both ends of the hull.
            GB(hullG, 0, 1.6f, hullZ, 12.5f, 1.2f, Wd - 3f, hullD, false, false, true);
            GB(hullG, 0, holdY - 0.15f, 0, FarCell, NarrOut, CorruptDonutOuter, dark, true, false, true);
            // Fourteen thin seams at z = -18.6 + i * 2.8, from -18.6 to 17.8. They sit 0.005 above
            // holdY so they are not flush with the floor surface.
            for (int i = 0; i < 14; i++)
                GB(hullG, 0, holdY + 0.005f, -18.6f + i * 2.8f, 15.7f, 0.02f, 0.06f, Color.Lerp(dark, Color.black, 0.2f), false, false, false);

            // ----- amuradas laterais + forro interno + cavernas + gunwale -----
            float wallBase = RuneTrigger, wallH = deckY - 0.02f - wallBase, wallMid = wallBase + wallH / 2f;
            foreach (int s in new int[]{-1, 1})
            {
                GB(hullG, s * 8.2f, wallMid, hullZ, 0.6f, wallH, Wd, hull, true, false, true);     // amuradas
                // The inner lining and the ribs fill the height between the hold and the main
                // deck, less 0.1. Ten ribs stand at z = -18 + k * 4, from -18 to 18.
                GB(hullG, s * 7.88f, (holdY + deckY) / 2f, 0, 0.05f, deckY - holdY - 0.1f, CorruptDonutOuter, deckD, false, false, false);
                for (int k = 0; k < 10; k++) GB(hullG, s * 7.78f, (holdY + deckY) / 2f, -18f + k * 4f, 0.2f, deckY - holdY - 0.1f, 0.35f, Color.Lerp(deckD, Color.black, NarrOut), false, false, true);
                // This strip sits outboard of the wall (8.62 against 8.2) at half a unit under
                // deckY.
                GB(hullG, s * 8.62f, deckY - 0.5f, hullZ, 0.24f, 1f, Wd, hull, false, false, true);
            }
            // ----- anteparas de proa e popa -----
            GB(hullG, 0, (wallBase + deckY - AltarStepRise) / 2f, -23.8f, 15.8f, deckY - AltarStepRise - wallBase, 27.6f - 20f, hull, true, false, true);
            GB(hullG, 0, (wallBase + deckY - AltarStepRise) / 2f, 23.2f, 15.8f, deckY - AltarStepRise - wallBase, 26.4f - 20f, hull, true, false, true);
            // Three stepped pieces at z 27.5, 29.3 and 30.5 narrow from 12 to 7 to 3 units wide as
            // they go forward, and each one rises to about fcY.
            GB(hullG, 0, (2.4f + fcY - 0.2f) / 2f, 27.5f, 12f, fcY - 0.2f - 2.4f, RuneTrigger, hull, true, false, true);
            GB(hullG, 0, (RippleSpeed + fcY) / 2f, 29.3f, 7f, fcY - RippleSpeed, 1.4f, hull, true, false, true);
            GB(hullG, 0, (QdHold + fcY + 0.6f) / 2f, 30.5f, 3f, fcY + 0.6f - QdHold, 1f, hull, true, false, true);
            // These linings at z ±19.98 sit just outside the hold's ±19.9 deck texture range used
            // further down.
            GB(hullG, 0, (holdY + deckY) / 2f, -19.98f, 15.7f, deckY - holdY - 0.1f, 0.05f, deckD, false, false, false);
            GB(hullG, 0, (holdY + deckY) / 2f, 19.98f, 15.7f, deckY - holdY - 0.1f, 0.05f, deckD, false, false, false);

            // ----- faixas douradas e da cor de acabamento no casco -----
            foreach (int s in new int[]{-1, 1})
            {
                // Three trim lines per side at x 8.53, 8.54 and 8.76. Each sits slightly further
                // out than the 8.2-centred wall so it shows on its face.
                GB(hullG, s * 8.53f, 3.05f, hullZ, 0.06f, 0.18f, Wd, gold, false, emit, false);
                GB(hullG, s * 8.54f, 4.9f, hullZ, 0.08f, 0.6f, Wd, stripe, false, emit, false);
                GB(hullG, s * 8.76f, deckY - 0.15f, hullZ, 0.1f, 0.2f, Wd, gold, false, emit, false);
                // The integer 31 + s gives each side its own value, 30 for s = -1 and 32 for s =
                // 1.
                ShipTex.Hull(hullG, 8.505f, s, 2.25f, deckY - 0.32f, -27.5f, 26.3f, 0.42f, hull, 31 + s, 3.1f);
                // Only hullStyle 1 and 2 add pieces; any other value leaves the plain hull.
                if (gal.hullStyle == 1) {
                    // Polido: dois listões finos (dourado e cor de acabamento) em
                    // cada lado — sobressai ao casco.
                    GB(hullG, s * 8.55f, 6.05f, hullZ, 0.08f, NarrOut, Wd, gold, false, false, false);
                    GB(hullG, s * 8.55f, 9f, hullZ, 0.08f, 0.35f, Wd, stripe, false, false, false);
                } else if (gal.hullStyle == 2) {
                    // Coberto: placa de metal ao longo das portinholas, com rebites.
                    GB(hullG, s * 8.58f, 3.75f, hullZ, 0.12f, 1.3f, Wd - 1f, cannonPlate, false, false, true);
                    // Twelve rivets at z = -25.1 + k * 4.4, from -25.1 to 23.3, along the plate of
                    // length Wd - 1.
                    for (int k2 = 0; k2 < 12; k2++)
                        GB(hullG, s * 8.66f, 3.75f, -25.1f + k2 * 4.4f, 0.08f, 0.22f, 0.22f, C(""), false, false, false);
                }
            }

            GB(hullG, 0, 2.8f, -28.2f, 0.5f, 5.2f, StageH, hullD, false, false, true);
            foreach (int s in new int[]{-1, 1}) {
                // Iron pieces at z 23.5 on both sides, just outboard of the hull at 8.66. Two of
                // them are offset to z 24.6 and 22.4, ±1.1 from that centre.
                GB(hullG, s * 8.66f, 6.6f, 23.5f, 0.24f, 4.2f, 0.24f, iron, false, false, true);
                GB(hullG, s * 8.66f, GalHAx1, 23.5f, 0.24f, 0.24f, 2.4f, iron, false, false, true);
                GB(hullG, s * 8.66f, 4.95f, 24.6f, 0.24f, RollTime, 0.2f, iron, false, false, true);
                GB(hullG, s * 8.66f, 4.95f, 22.4f, 0.24f, RollTime, 0.2f, iron, false, false, true);
            }

            // ----- escadas de costado: montantes de corda + degraus -----
            foreach (int s in new int[]{-1, 1})
            {
                // The side ladder runs at z 4 from height 2.4 to 1.2 above the deck. Its two rope
                // uprights are offset -0.45 and NarrIn in z.
                float panX = s * 8.7f, pA0 = 2.4f, pA1 = deckY + 1.2f;
                foreach (float o in new float[]{ -0.45f, NarrIn })
                    GB(hullG, panX, (pA0 + pA1)/2f, 4f + o, 0.09f, pA1 - pA0, 0.09f, rope, false, false, false);
                // Rungs start NarrOut above the ladder foot and repeat every 0.55 while they stay
                // more than 0.1 under the top. The count therefore follows from deckY and is not
                // fixed.
                for (float yy = pA0 + NarrOut; yy < pA1 - 0.1f; yy += 0.55f)
                    GB(hullG, panX, yy, 4f, 0.08f, 0.08f, 0.98f, dark, false, false, false);
            }
            // ----- pilares e vigas do porão -----
            foreach (float bz in new float[]{-10f, 10f})
                GB(hullG, 0, (holdY + gunY)/2f, bz, 0.5f, gunY - holdY, 0.5f, Color.Lerp(deckD, Color.black, AltarStepRise), true, false, true);
            for (int i = 0; i < 9; i++)
                GB(hullG, 0, gunY - 0.4f, -18f + i * 4.5f, 15.7f, AltarStepRise, NarrOut, Color.Lerp(deckD, Color.black, NarrOut), false, false, true);
            // carga do porão: caixas e barris
            for (int i = 0; i < 3; i++)
                GB(hullG, 6.4f, holdY + 0.5f, 15.8f + i * NormDmg, 1f, 1f, 1f, i % 2 == 0 ? C("") : crate, true, false, true);
            GB(hullG, 6.4f, holdY + 1.45f, 16.4f, 0.9f, 0.9f, 0.9f, C(""), true, false, true);
            GB(hullG, -6.2f, holdY + 0.6f, 17.5f, 1.2f, 1.2f, 1.2f, C("a87a50"), true, false, true);
            GB(hullG, -6.2f, holdY + 1.6f, 17.5f, 0.9f, 0.8f, 0.9f, C("a87a50"), true, false, true);
            GB(hullG, -4.9f, holdY + 0.5f, 18.2f, 1f, 1f, 1f, crate, true, false, true);
            // redes de dormir penduradas no porão
            for (int k = 0; k < 5; k++)
            {
                // Five hammocks at z = -13 + k * 2.4, from -13 to -3.4, all on the port side at x
                // -6.4, each with a rope hanger just inboard.
                float hz = -13f + k * 2.4f;
                GB(hullG, -6.4f, holdY + 2f, hz, 2f, 0.1f, 0.8f, hammock, false, false, false);
                GB(hullG, -5.35f, holdY + RuneR, hz, 0.04f, 1.3f, 0.04f, rope, false, false, false);
            }
            GB(hullG, 0, gunY - 0.9f, 0, 0.42f, 0.46f, 0.42f, glass, false, true, false);   // lanterna do porão
            GalLight(hullG, new Vector3(0, gunY - 1.2f, 0), FarCell, 1.3f, lanternC);
            // The stairs from the hold to the gun deck sit at x -3.5, z 6 to 11, with 12 steps.
            // This matches the opening left in the gun-deck floor below.
            GalStairs(hullG, -3.5f, 2.1f, holdY, gunY, 6f, 11f, 12, plank, dark);

            // ===================== COBERTA DOS CANHÕES =====================
            float gunSlab = AltarStepRise, gunSlabY = gunY - gunSlab / 2f;
            // The gun-deck floor is assembled around a hole. The first slab covers z -20 to 6 and
            // the second covers 11 to 20. In the band between them, at z GalHalfW, the two side
            // pieces cover x -7.95 to -4.6 and -2.4 to 7.95, which leaves x -4.6 to -2.4 open for
            // the 2.1-wide stairs centred at -3.5.
            GB(cabG, 0, gunSlabY, -7f, 15.9f, gunSlab, 26f, plank, true, false, true);
            GB(cabG, 0, gunSlabY, 15.5f, 15.9f, gunSlab, 9f, plank, true, false, true);
            GB(cabG, -6.2749996f, gunSlabY, GalHalfW, 3.35f, gunSlab, 5f, plank, true, false, true);
            GB(cabG, 2.7749999f, gunSlabY, GalHalfW, 10.35f, gunSlab, 5f, plank, true, false, true);
            // Seams at cz = -18.8 + i * 2.5 skip the hatch band 5.9 to 11.1. For example, i = 10
            // gives 6.2 and i = 11 gives 8.7, so both are dropped, while i = 12 gives 11.2 and is
            // kept.
            for (int i = 0; i < 16; i++) { float cz = -18.8f + i * 2.5f; if (!(cz > 5.9f && cz < 11.1f)) GB(cabG, 0, gunY + 0.005f, cz, 15.7f, 0.02f, 0.06f, dark, false, false, false); }   // juntas das tábuas
            // braçola da escotilha
            GB(cabG, -4.68f, gunY + NarrIn, GalHalfW, 0.14f, 0.9f, 5f, hullD, true, false, true);
            GB(cabG, -2.3200002f, gunY + NarrIn, GalHalfW, 0.14f, 0.9f, 5f, hullD, true, false, true);
            GB(cabG, -3.5f, gunY + NarrIn, 5.93f, 2.4999998f, 0.9f, 0.14f, hullD, true, false, true);
            for (int i = 0; i < 9; i++)
                GB(cabG, 0, deckY - 0.4f, -18f + i * 4.5f, 15.7f, AltarStepRise, NarrOut, Color.Lerp(deckD, Color.black, NarrOut), false, false, true);
            // 7 portinholas por lado com canhão
            for (int s = -1; s <= 1; s += 2)
                for (int k = 0; k < 7; k++)
                {
                    // Seven gun ports per side at hz = -15 + k * 5, from -15 to 15. The port trim
                    // and lid go on the hull pivot, and the carriage and barrel go on the gun-deck
                    // pivot.
                    float hz = -15f + k * 5f;
                    GB(hullG, s * 8.52f, gunY + 1.05f, hz, 0.06f, 1.15f, 1.25f, stripe, false, emit, false);
                    GB(hullG, s * 8.54f, gunY + 1.05f, hz, 0.05f, 0.9f, 1f, iron, false, false, false);
                    GB(hullG, s * 8.9f, gunY + 1.05f, hz, 0.9f, 0.44f, 0.44f, cannonPlate, false, false, true);   // boca do canhão
                    GB(cabG, s * 6.85f, gunY + NarrOut, hz, 1.9f, 0.6f, 1f, C(""), true, false, true);          // reparo
                    GB(cabG, s * 7.3f, gunY + RiftClose, hz, 2f, 0.48f, 0.48f, cannonPlate, false, false, true); // cano
                    GB(cabG, s * SvReach, gunY + 0.17f, hz + 0.6f, HouseFloorY, HouseFloorY, HouseFloorY, iron, false, false, true);
                }
            // mesa e bancos da coberta
            GB(cabG, 0, gunY + 0.8f, -9f, 1.4f, 0.12f, 4f, plank, true, false, true);
            // The two loops place the table legs at z -9 ± 1.6 and the benches at x ±1.15 beside
            // the table.
            foreach (float s in new float[]{-1.6f, 1.6f}) GB(cabG, 0, gunY + 0.4f, -9f + s, 0.16f, 0.8f, 0.16f, dark, false, false, true);
            foreach (float s in new float[]{-1.15f, 1.15f}) GB(cabG, s, gunY + NarrIn, -9f, 0.42f, 0.1f, 3.8f, dark, true, false, true);
            // lanternas penduradas da coberta
            foreach (float cz in new float[]{-8.5f, GalHalfW})
            {
                // Each hanging lantern has four pieces and a GalLight, at z -8.5 and GalHalfW,
                // placed down from deckY.
                GB(cabG, 0, deckY - RiftClose, cz, 0.05f, 0.5f, 0.05f, iron, false, false, false);
                GB(cabG, 0, deckY - 1.25f, cz, 0.4f, 0.44f, 0.4f, glass, false, true, false);
                GB(cabG, 0, deckY - 1f, cz, 0.48f, 0.08f, 0.48f, iron, false, false, false);
                GalLight(cabG, new Vector3(0, deckY - 1.5f, cz), 13f, 1.2f, lanternC);
            }
            // The stairs from the gun deck to the main deck sit at x 3.5 and end at z 2.5,
            // matching the main-deck opening built next.
            GalStairs(cabG, 3.5f, 2.1f, gunY, deckY, GalHAz0, 2.5f, 12, plank, dark);

            // ===================== CONVÉS =====================
            float deckSlab = AltarStepRise, deckSlabY = deckY - deckSlab / 2f;
            // The main deck repeats the gun-deck layout. The slabs cover z -27.6 to -2.5 and 2.5
            // to 26.4. Between them, the piece at x -2.9 (10.6 wide) reaches x 2.4, and the piece
            // at x 6.4 closes the far side, so a hatch opens from x 2.4 for the stairs at 3.5.
            GB(convG, 0, deckSlabY, -15.05f, 16.4f, deckSlab, 25.1f, plank, true, false, true);
            GB(convG, 0, deckSlabY, 14.45f, 16.4f, deckSlab, 23.9f, plank, true, false, true);
            GB(convG, -2.8999999f, deckSlabY, 0, 10.6f, deckSlab, 5f, plank, true, false, true);
            GB(convG, 6.3999996f, deckSlabY, 0, RippleSpeed, deckSlab, 5f, plank, true, false, true);
            for (int i = 0; i < PObsidian; i++)
            {
                float cz = -16.2f + i * 1.6f;
                // Seams skip the hatch band from -2.6 to GainLife. Because cz only grows, the
                // break stops the loop for good once a seam would pass AltarTopR, where the
                // forecastle starts.
                if (!(cz > -2.6f && cz < GainLife))
                {
                    if (cz > AltarTopR) break;
                    GB(convG, 0, deckY + 0.005f, cz, FarCell, 0.02f, 0.06f, dark, false, false, false);   // juntas das tábuas
                }
            }
            // The texture pass takes the z range, a half-width of 7.9 for every z, and a list of
            // openings. The openings repeat the hatch gaps left between the slabs: (2.4, GalHAz0,
            // GalHAx1, 2.5) here, and for the gun deck also the 6-to-11 band. The hold deck passes
            // null, since nothing opens below it.
            ShipTex.Deck(convG, deckY + 0.025f, -27.300001f, 26.1f, z => 7.9f, HouseFloorY, plank, 41, new Vector4[]{ new Vector4(2.4f, GalHAz0, GalHAx1, 2.5f) });
            ShipTex.Deck(cabG, gunY + 0.025f, -19.9f, 19.9f, z => 7.85f, HouseFloorY, plank, 42, new Vector4[]{ new Vector4(GalHBx0, 6f, GalHBx1, 11f), new Vector4(2.4f, GalHAz0, GalHAx1, 2.5f) });
            ShipTex.Deck(hullG, holdY + 0.025f, -19.9f, 19.9f, z => 7.85f, HouseFloorY, dark, 43, null);
            // braçola da escotilha do convés
            GB(convG, 2.3200002f, deckY + NarrIn, 0f, 0.14f, 0.9f, 5f, hullD, true, false, true);
            GB(convG, 4.68f, deckY + NarrIn, 0f, 0.14f, 0.9f, 5f, hullD, true, false, true);
            GB(convG, 3.5f, deckY + NarrIn, -2.57f, 2.4999998f, 0.9f, 0.14f, hullD, true, false, true);
            GB(convG, 2.3200002f, deckY + 0.93f, 0f, 0.18f, 0.06f, 5f, gold, false, false, false);
            GB(convG, 4.68f, deckY + 0.93f, 0f, 0.18f, 0.06f, 5f, gold, false, false, false);
            // balaustrada da meia-nau
            float cabinZ = GalCabinZ, waistEnd = AltarTopR;
            foreach (int s in new int[]{-1, 1})
            {
                GB(convG, s * 8.25f, deckY + 0.6f, (cabinZ + waistEnd)/2f, 0.4f, 1.2f, waistEnd - cabinZ, hullD, true, false, true);
                GB(convG, s * 8.25f, deckY + 1.24f, (cabinZ + waistEnd)/2f, 0.55f, 0.1f, waistEnd - cabinZ + 0.1f, gold, false, emit, false);
                // There are PEmber balusters, spaced 1.95 apart starting one unit ahead of cabinZ.
                for (int k = 0; k < PEmber; k++)
                    GB(convG, s * 8f, deckY + 0.6f, cabinZ + 1f + k * 1.95f, 0.1f, NormDmg, 0.14f, Color.Lerp(hullD, gold, 0.4f), false, false, false);
            }
            // canhões do convés
            for (int s = -1; s <= 1; s += 2)
                foreach (float cz in GalDeckCannonZ)
                {
                    // Deck guns are placed at each z in GalDeckCannonZ on both sides, so that
                    // array alone sets how many there are.
                    GB(convG, s * 6.9f, deckY + 0.35f, cz, 1.4f, 0.6f, 1f, C(""), true, false, true);
                    GB(convG, s * RWallH, deckY + RiftClose, cz, 2f, 0.46f, 0.46f, cannonPlate, false, false, true);
                    GB(convG, s * 8.45f, deckY + RiftClose, cz, AltarStepRise, 0.56f, 0.56f, iron, false, false, true);
                }
            // cabrestante
            GB(convG, -4.2f, deckY + 0.55f, 14.8f, 1.2f, NormDmg, 1.2f, crate, true, false, true);
            GB(convG, -4.2f, deckY + 1.15f, 14.8f, 1.5f, 0.14f, 1.5f, dark, false, false, true);
            // One bar turned to 45° and one to 135° cross as an X on top of the capstan.
            foreach (float rot in new float[]{0f, 90f})
                GB(convG, -4.2f, deckY + 1.25f, 14.8f, 2.8f, 0.12f, 0.14f, plank, false, false, true).transform.localRotation = Quaternion.Euler(0, rot + 45f, 0);
            // rolo de corda
            GB(convG, -2.2f, deckY + 0.1f, -14.5f, 1.3f, 0.2f, 1.3f, rope, false, false, true);
            GB(convG, -2.2f, deckY + 0.27f, -14.5f, 0.8f, 0.14f, 0.8f, Color.Lerp(rope, Color.black, 0.2f), false, false, true);
            // balas de canhão empilhadas
            for (int i = 0; i < 3; i++) GB(convG, 2.3f + i * 0.4f, deckY + 0.19f, GalDeckY, 0.38f, 0.38f, 0.38f, iron, false, false, true);
            GB(convG, RuneR, deckY + 0.54f, GalDeckY, 0.38f, 0.38f, 0.38f, iron, false, false, true);
            // 2 postes de lanterna no convés
            foreach (Vector3 cv in new Vector3[] { new Vector3(-7.9f, 0, -12.5f), new Vector3(7.9f, 0, FarCell) })
            {
                // Each post rises from the deck with its glass and cap stacked at 2.95 and 3.28
                // above deckY.
                GB(convG, cv.x, deckY + StageH, cv.z, 0.14f, 2f, 0.14f, iron, false, false, true);
                GB(convG, cv.x, deckY + 2.95f, cv.z, 0.48f, 0.56f, 0.48f, glass, false, true, false);
                GB(convG, cv.x, deckY + 3.28f, cv.z, 0.56f, 0.1f, 0.56f, iron, false, false, true);
            }

            // ===================== CASTELO DE PROA =====================
            float fcZ = AltarTopR;
            // The forecastle deck covers z from fcZ to GalBowZ at the full 16.4 width, and a
            // narrower 12-wide piece at z 27.5 extends it into the tapering bow.
            GB(convG, 0, fcY - 0.1f, (fcZ + GalBowZ)/2f, 16.4f, 0.2f, GalBowZ - fcZ, plank, true, false, true);
            GB(convG, 0, fcY - 0.1f, 27.5f, 12f, 0.2f, RuneTrigger, plank, true, false, true);
            foreach (int s in new int[]{-1, 1})
            {
                GB(convG, s * 8.2f, (deckY + fcY)/2f, (fcZ + GalBowZ)/2f, 0.6f, fcY - deckY, GalBowZ - fcZ, hull, true, false, true);
                // The forecastle front wall is two halves at x ±4.55, each 6.7 wide, leaving a gap
                // at the centre line where the stairs come up.
                GB(convG, s * 4.55f, (deckY + fcY)/2f, fcZ, 6.7f, fcY - deckY, NarrOut, hull, true, false, true);
                GB(convG, s * 4f, deckY + 1.4f, fcZ - 0.17f, 0.8f, 0.6f, 0.04f, glass, false, true, false);
                // Rails run on the sides, on the tapering bow at x ±6 and ±7.1, and on the front
                // edge at fcZ. Each has a gold cap above it.
                GB(convG, s * 8.2f, fcY + 0.55f, (fcZ + GalBowZ)/2f, 0.6f, NormDmg, GalBowZ - fcZ, hullD, true, false, true);
                GB(convG, s * 6f, fcY + 0.55f, 27.5f, 0.4f, NormDmg, RuneTrigger, hullD, true, false, true);
                GB(convG, s * 7.1f, fcY + 0.55f, GalBowZ, RuneTrigger, NormDmg, 0.4f, hullD, true, false, true);
                GB(convG, s * 4.7f, fcY + 0.5f, fcZ, 7f, 1f, NarrOut, hullD, true, false, true);
                GB(convG, s * 8.2f, fcY + 1.14f, (fcZ + GalBowZ)/2f, 0.5f, 0.08f, GalBowZ - fcZ, gold, false, emit, false);
                GB(convG, s * 4.7f, fcY + 1.04f, fcZ, 7f, 0.08f, 0.42f, gold, false, emit, false);
            }
            GB(convG, 0, fcY + 0.55f, 28.6f, 12.4f, NormDmg, 0.4f, hullD, true, false, true);
            GB(convG, 0, fcY + 1.14f, 28.6f, 12.5f, 0.08f, 0.5f, gold, false, emit, false);
            // Nine stairs climb from the main deck to fcY, ending at the forecastle front and
            // starting 3.78 aft of it, through the gap in the front wall.
            GalStairs(convG, 0, 2.3f, deckY, fcY, fcZ - 3.78f, fcZ, 9, plank, dark);
            // sino do castelo
            GB(convG, 3f, fcY + StageH, fcZ + 1f, 0.12f, 1.6f, 0.12f, iron, false, false, true);
            GB(convG, 3f, fcY + GainLife, fcZ + 1f, 1f, 0.12f, 0.12f, iron, false, false, true);
            GB(convG, 3f, fcY + RuneTrigger, fcZ + 1f, 0.5f, 0.55f, 0.5f, gold, false, false, true);
            // lanterna de proa + gurupés
            GB(convG, 0, fcY + 2f, 28.4f, RollTime, 0.8f, RollTime, glass, false, true, true);
            GB(convG, 0, fcY + 2.45f, 28.4f, 0.8f, 0.14f, 0.8f, iron, false, false, true);
            // The bowsprit is centred 35.6 forward, past the hull, and tilted -14° about x.
            GB(convG, 0, fcY + 2.9f, 35.6f, RollTime, RollTime, TunnelCeil, hullD, false, false, true).transform.localRotation = Quaternion.Euler(-14f, 0, 0);

            // ----- figura de proa -----
            Transform fig = VoxelFactory.Pivot(hullG, new Vector3(0, fcY - RuneTrigger - 4.3399997f, 1.2999992f), "FigWrap"); fig.localScale = Vector3.one * 2.8f;
            Figurehead(fig, look[5], gold, hull);

            // ----- mastreação: 3 mastros, cada um com 3 vergas e 3 velas -----
            float[] genJ = new float[]{11.5f, 0f, -10.5f};
            float[] genTop = new float[]{CorruptDonutOuter, 48f, TrSpeed};
            float[] genLen = new float[]{0.4f, 0.66f, TrSitHeight};       // altura de cada verga, fração do mastro
            float[] genW = new float[]{26f, GalHoldZ1, TunnelCeil};      // comprimento de cada verga
            extraSails = new Transform[3];
            for (int gi = 0; gi < 3; gi++)
            {
                float gT = genTop[gi], gJV = genJ[gi];
                // The middle mast keeps full yard lengths. The fore mast uses 0.88 and the aft
                // mast 0.74. The middle mast is also thicker, 1.2 against 1.
                float sM = gi == 1 ? 1f : gi == 0 ? 0.88f : 0.74f;
                float sF = gi == 1 ? 1.2f : 1f;
                // The mast is centred at half its height, so it spans from deckY to deckY + gT.
                GB(convG, 0, deckY + gT / 2f, gJV, sF, gT, sF, hullD, false, false, true);
                GB(convG, 0, deckY + 0.4f, gJV, sF + RollTime, 0.8f, sF + RollTime, hull, true, false, true);   // pé do mastro
                float[] yy = new float[3];
                for (int k = 0; k < 3; k++) {
                    // Yard k sits at a fixed fraction of the mast height. For the middle mast (gT
                    // 48), k = 0 lands at deckY + 19.2 and k = 1 at deckY + 31.68. The first
                    // fore-mast yard is 26 * 0.88 = 22.88 long.
                    float lg = genW[k] * sM; yy[k] = deckY + gT * genLen[k];
                    GB(convG, 0, yy[k], gJV + 0.35f, lg, 0.42f, 0.42f, hullD, false, false, true);   // verga
                    GB(convG, lg/2f, yy[k], gJV + 0.35f, 0.5f, 0.5f, 0.5f, gold, false, false, true);   // ponteira direita
                    GB(convG, -lg/2f, yy[k], gJV + 0.35f, 0.5f, 0.5f, 0.5f, gold, false, false, true);  // ponteira esquerda
                }
                // vela principal — da verga de baixo até perto do convés
                float sBase = yy[0], sHg = deckY + 4.5f;
                var sm = VoxelFactory.Pivot(convG, new Vector3(0, (sBase + sHg)/2f, gJV + 0.75f), "Sail" + gi);
                // Only the main sail gets look[4], the stripe colour and true for the last
                // argument. The upper sails get 0, canvas and false. Widths shrink upward by 0.94,
                // 0.92 and 0.9 of their yards.
                GalSail(sm, genW[0] * sM * 0.94f, sBase - sHg, 0.22f, canvas, look[4], stripe, 6, sailMode, gold, gal, true);
                // extraSails keeps only the main-sail pivot of each mast. The upper sails are not
                // stored.
                extraSails[gi] = sm;
                // gávea — entre a 1ª e a 2ª verga
                float sTop = yy[1], sTopBase = yy[0] + 0.5f;
                var smt = VoxelFactory.Pivot(convG, new Vector3(0, (sTop + sTopBase)/2f, gJV + RollTime), "SailTop" + gi);
                GalSail(smt, genW[1] * sM * 0.92f, sTop - sTopBase, 0.18f, canvas, 0, canvas, 5, sailMode, gold, gal, false);
                // joanete — entre a 2ª e a 3ª verga
                float sTg = yy[2], sTgBase = yy[1] + 0.5f;
                var smk = VoxelFactory.Pivot(convG, new Vector3(0, (sTg + sTgBase)/2f, gJV + 0.65f), "SailTg" + gi);
                GalSail(smk, genW[2] * sM * 0.9f, sTg - sTgBase, 0.15f, canvas, 0, canvas, 4, sailMode, gold, gal, false);
                MastFlag(convG, new Vector3(0, deckY + gT + 0.8f, gJV), gi == 1 ? 5f : GalHoldY, gi == 1 ? 2.5f : KPersp, flagC, Color.Lerp(flagC, Color.white, NarrIn));
                // enxárcias do mastro à amurada, com enfrechates
                float gmY = deckY + gT * 0.6f;
                for (int s = -1; s <= 1; s += 2)
                {
                    for (int dz = -1; dz <= 1; dz++) Rope(convG, new Vector3(0, gmY, gJV + dz * 0.4f), new Vector3(s * 8.25f, deckY + 1.25f, gJV + dz * 1.6f), 0.09f, rope);
                    // Eight ratlines at fractions d / 9 (1/9 to 8/9) between the two outer
                    // shrouds, so none lands on the mast or the rail end.
                    for (int d = 1; d < 9; d++)
                    {
                        float frac = d / 9f;
                        Vector3 a = Vector3.Lerp(new Vector3(0, gmY, gJV - 0.4f), new Vector3(s * 8.25f, deckY + 1.25f, gJV - 1.6f), frac);
                        Vector3 bb = Vector3.Lerp(new Vector3(0, gmY, gJV + 0.4f), new Vector3(s * 8.25f, deckY + 1.25f, gJV + 1.6f), frac);
                        Rope(convG, a, bb, 0.06f, rope);
                    }
                }
                // ----- estai até o mastro seguinte -----
                if (gi < 2) Rope(convG, new Vector3(0, deckY + gT * 0.95f, gJV), new Vector3(0, deckY + genTop[gi + 1] * 0.75f, genJ[gi + 1]), 0.08f, rope);
            }
            // boatSail is the middle mast's main sail, index 1 of extraSails.
            boatSail = extraSails[1];

            // cesto da gávea do mastro grande
            float topY = deckY + genTop[1] * 0.72f;
            GB(convG, 0, topY, 0, GalHoldY, AltarStepRise, GalHoldY, hullD, false, false, true);
            foreach (float o in new float[]{-1.62f, 1.62f})
            {
                GB(convG, o, topY + 0.55f, 0, 0.14f, 1f, GalHoldY, hull, false, false, true);
                GB(convG, 0, topY + 0.55f, o, GalHoldY, 1f, 0.14f, hull, false, false, true);
            }
            // This stay runs from the bowsprit, 42 forward, to 90% up the fore mast (genJ[0]).
            Rope(convG, new Vector3(0, fcY + 4.5f, 42f), new Vector3(0, deckY + genTop[0] * 0.9f, genJ[0]), 0.09f, rope);   // estai do gurupés

            // ----- bujarronas: 2 velas triangulares em tiras -----
            for (int sfz = 0; sfz < 2; sfz++)
            {
                // Jib pivots sit at z 31 and 35, each 5 lower than the one before, and are tilted
                // -32°. Each of the five strips steps 2.4 down and grows deeper by 1.9. For the
                // first jib the depths are 1.3, 3.2, 5.1, 7.0 and 8.9, which gives a triangle, and
                // the second jib's strips are 0.8 shallower.
                var sfl = VoxelFactory.Pivot(convG, new Vector3(0, deckY + MemR - sfz * 5f, 31f + sfz * 4f), "SailJib" + sfz);
                sfl.localRotation = Quaternion.Euler(-32f, 0, 0);
                for (int k = 0; k < 5; k++) VoxelFactory.Cube(VoxelFactory.Pivot(sfl, new Vector3(0, 5f - k * 2.4f, -k * NarrOut), "Strip"), new Vector3(0, -1.2f, 0), new Vector3(0.2f, 2.42f, 1.3f + k * 1.9f - sfz * 0.8f), canvas, false, false, true, "v");
            }

            // ===================== CABINE DA POPA =====================
            float sternZ = GalSternZ;
            // The cabin fills the height from the main deck to the poop. It is centred between
            // sternZ and cabinZ, with length cabinZ - sternZ, so cabinZ must lie forward of sternZ
            // for a positive size.
            float cabH = poopY - deckY, cabMid = deckY + cabH / 2f;
            float cabZ = (sternZ + cabinZ) / 2f, cabLen = cabinZ - sternZ;
            float cabWallH = cabH - 0.02f, cabWallY = deckY + cabWallH / 2f;
            GB(convG, 0, deckY + 0.006f, cabZ, 15.6f, 0.02f, cabLen - NarrOut, C(""), false, false, false);   // piso da cabine
            foreach (int s in new int[]{-1, 1})
            {
                GB(convG, s * 8.2f, cabWallY, cabZ, 0.6f, cabWallH, cabLen, hull, true, false, true);   // laterais
                GB(convG, s * 7.88f, cabMid, cabZ, 0.05f, cabH - 0.1f, cabLen - NarrOut, deckD, false, false, false);   // forro interno
                // Two side windows per side at z -25 and -21.
                for (int k = 0; k < 2; k++)
                    GB(convG, s * 8.52f, cabMid + 0.2f, -25f + k * 4f, 0.05f, 0.9f, NormDmg, glass, false, true, false);   // janelas laterais
                GB(convG, s * 8.56f, poopY - 0.15f, cabZ, 0.12f, 0.2f, cabLen, gold, false, emit, false);
                // The front wall is two 6.9-wide halves at x ±4.45, leaving the door gap at the
                // centre. The header at poopY - 0.41 caps that gap.
                GB(convG, s * 4.45f, cabWallY, cabinZ, 6.9f, cabWallH, NarrOut, hull, true, false, true);   // parede frontal
                GB(convG, s * 3f, cabMid + AltarStepRise, cabinZ + 0.17f, 1f, 0.8f, 0.04f, glass, false, true, false);
            }
            GB(convG, 0, poopY - 0.41f, cabinZ, 2f, 0.78f, NarrOut, hull, true, false, true);   // verga da porta
            GB(convG, 0, poopY - RiftClose, cabinZ + 0.17f, 2.1f, 0.1f, 0.04f, gold, false, false, false);
            GB(convG, 0, cabWallY, sternZ, 17f, cabWallH, 0.4f, hull, true, false, true);      // painel de popa
            // Five stern windows at x -6 to 6, 3 apart, set 0.22 behind sternZ. The poop deck
            // below starts on that same plane.
            for (int k = 0; k < 5; k++)
                GB(convG, -6f + k * 3f, cabMid + 0.1f, sternZ - 0.22f, 1.5f, 1.3f, 0.04f, glass, false, true, false);   // vidraças da popa
            GB(convG, 0, cabMid + 0.95f, sternZ - AltarStepRise, 16.6f, 0.14f, 0.12f, gold, false, emit, false);
            GB(convG, 0, cabMid - 0.75f, sternZ - AltarStepRise, 16.6f, 0.14f, 0.12f, gold, false, emit, false);
            GB(convG, 0, deckY - 1.4f, sternZ - NarrOut, FarCell, NarrOut, 0.2f, stripe, false, emit, false);
            // mesa do capitão com mapa, cadeira e lanterna
            GB(convG, 0, deckY + RiftClose, -23f, 3f, 0.14f, StageH, crate, true, false, true);
            GB(convG, 0, deckY + 0.93f, -23f, 2f, 0.02f, 1.3f, C("efe0b0"), false, false, false);
            foreach (float lx in new float[]{-1.3f, 1.3f})
                foreach (float lz in new float[]{-0.7f, RollTime})
                    GB(convG, lx, deckY + 0.4f, -23f + lz, 0.14f, 0.8f, 0.14f, dark, false, false, true);
            GB(convG, 0, deckY + 0.28f, -24.7f, 0.8f, 0.56f, RollTime, stripe, false, false, true);
            GB(convG, 0, deckY + RiftClose, -25.05f, 0.8f, RollTime, 0.12f, stripe, false, false, true);
            GB(convG, 0, poopY - 0.6f, -22.3f, 0.38f, 0.42f, 0.38f, glass, false, true, false);
            GalLight(convG, new Vector3(0, poopY - 0.8f, -22.3f), 11f, NormDmg, lanternC);
            // Two stairs, at x ±6.6 outside the cabin front, climb from deckY to poopY over the
            // 4.4 units ahead of cabinZ.
            foreach (int s in new int[]{-1, 1})
                GalStairs(convG, s * 6.6f, StageH, deckY, poopY, cabinZ + 4.4f, cabinZ, PTile, plank, dark);

            // ===================== TOMBADILHO =====================
            float pz0 = sternZ - 0.22f, pz1 = cabinZ + 0.17f;
            GB(sternG, 0, poopY - 0.1f, (pz0 + pz1)/2f, 17.04f, 0.2f, pz1 - pz0, plank, true, false, true);
            // Seven seams step aft 1.4 apart, starting RollTime behind cabinZ.
            for (int i = 0; i < 7; i++)
                GB(sternG, 0, poopY + 0.005f, cabinZ - RollTime - i * 1.4f, 16.6f, 0.02f, 0.06f, dark, false, false, false);   // juntas das tábuas
            foreach (int s in new int[]{-1, 1})
            {
                GB(sternG, s * 8.3f, poopY + 0.55f, cabZ - 0.1f, 0.4f, NormDmg, cabLen + 0.2f, hullD, true, false, true);
                GB(sternG, s * 8.3f, poopY + 1.14f, cabZ - 0.1f, 0.55f, 0.08f, cabLen + 0.2f, gold, false, emit, false);
                // Seven balusters per side at sternZ + 0.8 + k * 1.45 cover the aft 0.8 to 9.5 of
                // the poop.
                for (int k = 0; k < 7; k++)
                    GB(sternG, s * 8.05f, poopY + 0.55f, sternZ + 0.8f + k * 1.45f, 0.1f, 1f, 0.14f, gold, false, false, false);
                // lanternas de popa
                GB(sternG, s * 7.2f, poopY + StageH, sternZ - 0.1f, 0.2f, RippleSpeed, 0.2f, iron, false, false, true);
                GB(sternG, s * 7.2f, poopY + 3.9f, sternZ - 0.1f, 0.9f, NormDmg, 0.9f, glass, false, true, true);
                GB(sternG, s * 7.2f, poopY + 4.55f, sternZ - 0.1f, 1f, 0.16f, 1f, iron, false, false, true);
            }
            GB(sternG, 0, poopY + 0.55f, sternZ - 0.2f, 17f, NormDmg, 0.4f, hullD, true, false, true);
            GB(sternG, 0, poopY + 1.14f, sternZ - 0.2f, 17.1f, 0.08f, 0.5f, gold, false, emit, false);
            GB(sternG, 0, poopY + 0.5f, cabinZ + 0.05f, 9.4f, 1f, 0.2f, hullD, true, false, true);
            GB(sternG, 0, poopY + 1.04f, cabinZ + 0.05f, 9.5f, 0.08f, NarrOut, gold, false, emit, false);
            GB(sternG, 0, poopY + 1.9f, sternZ - NarrOut, RippleSpeed, 1.6f, 0.15f, gold, false, false, true);
            GB(sternG, 0, poopY + 1.9f, sternZ - 0.4f, 2.4f, 1f, 0.05f, stripe, false, false, false);
            // Leme: roda giratória + pedestal e bitácula.
            boatWheel = VoxelFactory.Pivot(sternG, new Vector3(0, poopY + 1.5f, -20.3f), "Wheel");
            VoxelFactory.Cube(boatWheel, Vector3.zero, new Vector3(2.4f, 0.18f, 0.18f), gold, false, false, true, "v");
            VoxelFactory.Cube(boatWheel, Vector3.zero, new Vector3(0.18f, 2.4f, 0.18f), gold, false, false, true, "v");
            VoxelFactory.Cube(boatWheel, Vector3.zero, new Vector3(2.4f, 0.14f, 0.14f), gold, false, false, true, "v").transform.localRotation = Quaternion.Euler(0, 0, 45f);
            VoxelFactory.Cube(boatWheel, Vector3.zero, new Vector3(2.4f, 0.14f, 0.14f), gold, false, false, true, "v").transform.localRotation = Quaternion.Euler(0, 0, -45f);
            VoxelFactory.Cube(boatWheel, Vector3.zero, new Vector3(KPersp, KPersp, 0.12f), Color.Lerp(gold, Color.black, 0.35f), false, false, true, "v");
            // A pedestal stands just forward of the wheel at z -20.1, and the binnacle box with
            // its gold top is at -18.6.
            GB(sternG, 0, poopY + 0.75f, -20.1f, NarrIn, 1.5f, RollTime, hullD, true, false, true);
            GB(sternG, 0, poopY + 0.6f, -18.6f, RollTime, 1.2f, RollTime, crate, false, false, true);
            GB(sternG, 0, poopY + 1.25f, -18.6f, 0.6f, 0.12f, 0.6f, gold, false, false, true);

            // This runs after all standard pieces exist, so the skin extras are added on top of
            // the finished hull, deck and stern groups.
            GalSkinExtras(hullG, convG, sternG, gal.skin, gold, stripe, glass);
            // The order of this pivot array is significant: index 0, 1 and 3 are the main deck, 2
            // the stern, 4 the gun deck and 5 the hull.
            BuildGalDecor(new Transform[]{ convG, convG, sternG, convG, cabG, hullG }, gal, flagC, stripe, gold);
        }
    }
}
