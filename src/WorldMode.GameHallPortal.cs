/*
 * Builds the game hall portal scenery around the point (GhX, -178) and registers its interactive
 * parts. GlBuildPortal lays down stepped floor tiers and rings, then builds a door arch slice by
 * slice from the sill upward, then adds lamps, medallions, pillars, signs, banners and two
 * cannons, calling GlBanner and GlCannon twice each. Bulbs made through VoxelFactory.Cube go into
 * one list that becomes the bulbs array of a HallMarquee, so they must all exist before that
 * assignment. Interactables are appended to the shared interactables list, and each cannon is also
 * added to glCannons.
 */
using UnityEngine;
using System.Collections.Generic;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        void GlBuildPortal()
        {
            // Frame r, with origin (GhX, -178) and direction (-1, 0), is the reference for most
            // placements below; only the second sign builds its own frame.
            GFr r = new GFr(GhX, -178f, new Vector2(-1, 0));
            Color pCorrupt = C("3a2860"), pCorrupt2 = C("4a3478"), pGold = C("d9b75a"), paintG = C("e8c46a"), paint = C(""), paint2 = C(""), red = C("ff5ad0"), cyan = C("5ae8ff"), po = C(""), pr = C("");
            // One radius per tier, used both for the tier's strips and for its trim ring.
            float[] gRad = new float[] { 7.2f, 6.3f, KDrumZ };
            for (int k = 0; k < 3; k++)
            {
                // Each tier sits 0.2 higher than the last, giving floors 0, 0.2 and 0.4.
                float radius = gRad[k], floor = k * 0.2f;
                Color c = k == 1 ? paint2 : paint;
                // Strips step 0.5 across the diameter; the -0.01 keeps rounding error from adding
                // a strip past the far edge.
                for (float z = -radius; z < radius - 0.01f; z += 0.5f)
                {
                    // d is the half-chord of the circle at zM, so each strip's width follows the
                    // disc outline; for radius 7.2 and zM 0, d is 7.2 and the width 14.4. Max(0,
                    // ...) stops a negative square root when the AltarStepRise offset pushes zM
                    // past the radius.
                    float zM = z + AltarStepRise, d = Mathf.Sqrt(Mathf.Max(0, radius * radius - zM * zM));
                    // Slivers under 0.2 near the rim are dropped.
                    if (d < 0.2f) continue;
                    SB(GhX, floor, -178f + zM, d * 2, 0.2f, 0.5f, c, true, false);
                }
                // Ring count scales with radius: 7.2 gives RoundToInt(64.8) = 65 and 6.3 gives 57.
                // The height floor + 0.2 matches the tier's top.
                RingBoxes(GhX, -178f, radius - 0.12f, Mathf.RoundToInt(radius * 9), 0.26f, floor + 0.2f, 0.018f, k == 2 ? paintG : pGold, false, false, -999, 0, null);
            }
            RingBoxes(GhX, -178f, 4.2f, 34, 0.5f, 0.6f, 0.016f, red, false, false, -999, 0, cyan);
            RingBoxes(GhX, -178f, 3.2f, FounderTitle, GlBallR, 0.6f, 0.018f, paintG, false, false, -999, 0, null);

            // hbDepth is the half-width of the arch circle at hbSpan below its centre: sqrt(2.379²
            // - 1.586²) ≈ 1.773, so the straight lower opening meets the curve without a step.
            float doorHH = 2.379f, doorHW = 2.7816f, lintelH = 0.42f, sillZ = 0.6f, topZ = 3.162f, sillT = 0.2f, hbSpan = 1.586f, hbDepth = Mathf.Sqrt(doorHH * doorHH - hbSpan * hbSpan);
            float laceY = -lintelH * 0.5f, docY = lintelH * 0.5f;
            int si = 0;
            // Slices of height 0.2 run from 0.6 to just under topZ + doorHW (≈ 5.94), giving 27
            // slices with z from 0.6 to 5.8; si counts them for colour alternation.
            for (float z = sillZ; z < topZ + doorHW - 0.01f; z += sillT, si++)
            {
                // zC is the slice centre measured from topZ, the height of the arch centre.
                float zC = z + sillT * 0.5f - topZ;
                // Below the centre the outer edge is a fixed doorHW; above it, the edge follows a
                // circle of radius doorHW, so the top rounds off.
                float sideSlope = zC <= 0 ? doorHW : Mathf.Sqrt(Mathf.Max(0, doorHW * doorHW - zC * zC));
                // archDepth is the half-width of the opening: hbDepth in the lower straight part,
                // the doorHH circle near the centre, and 0 once the slice is above the opening. At
                // zC = 0 it is 2.379 against an outer 2.7816.
                float archDepth = zC < -hbSpan ? hbDepth : (Mathf.Abs(zC) < doorHH ? Mathf.Sqrt(doorHH * doorHH - zC * zC) : 0);
                // Both widths are rounded to 0.05 steps so adjacent slices line up.
                sideSlope = Mathf.Round(sideSlope * 20) / 20;
                archDepth = Mathf.Round(archDepth * 20) / 20;
                // Near the crown, slices of 0.05 or less are skipped.
                if (sideSlope <= 0.05f) continue;
                Color gc = ((si & 1) == 0) ? pCorrupt : pCorrupt2;
                // Only slices below the arch centre pass true for this argument.
                bool fire = zC < 0;
                // Slices with no opening get one full-width call.
                if (archDepth <= 0.01f)
                {
                    FB(r, 0, z, 0, sideSlope * 2, sillT, lintelH, gc, false, false);
                    // Only the topmost slice (z 5.8, since 5.8 + 0.2 reaches the limit) gets trim
                    // at both laceY and docY; every other solid slice gets a single trim strip at
                    // least 0.2 wide.
                    if (z + sillT >= topZ + doorHW - 0.01f)
                    {
                        FB(r, 0, z + sillT - 0.05f, laceY - 0.02f, sideSlope * 2, 0.06f, 0.04f, paintG, false, false);
                        FB(r, 0, z + sillT - 0.05f, docY + 0.02f, sideSlope * 2, 0.06f, 0.04f, paintG, false, false);
                    }
                    else FB(r, 0, z, laceY - 0.02f, Mathf.Max(0.2f, sideSlope * 0.5f), 0.05f, 0.04f, pGold, false, false);
                }
                else
                {
                    foreach (float sd in new[] { -1f, 1f })
                    {
                        // dep is the jamb width between opening and outer edge, and cx its centre,
                        // mirrored by sd for the two sides.
                        float dep = sideSlope - archDepth, cx = sd * (archDepth + dep * 0.5f);
                        FB(r, cx, z, 0, dep, sillT, lintelH, gc, fire, false);
                        // laceY and docY are ±lintelH/2, so trim is repeated on both faces of the
                        // wall.
                        foreach (float dy in new[] { laceY - 0.02f, docY + 0.02f })
                        {
                            FB(r, sd * (archDepth + 0.05f), z, dy, 0.1f, sillT, 0.04f, pGold, false, false);
                            FB(r, sd * (sideSlope - 0.04f), z, dy, 0.08f, sillT, 0.04f, paintG, false, false);
                        }
                    }
                }
            }
            foreach (float bs in new float[] { -1f, 1f })
            {
                // bx is midway between the opening edge hbDepth and the outer edge doorHW, and the
                // widths below extend doorHW - hbDepth by 0.24 and 0.08.
                float bx = bs * (hbDepth + doorHW) * 0.5f;
                FB(r, bx, sillZ, 0, doorHW - hbDepth + 0.24f, 0.2f, lintelH + 0.2f, paintG, true, false);
                FB(r, bx, sillZ + 0.2f, 0, doorHW - hbDepth + 0.08f, 0.06f, lintelH + 0.08f, pGold, false, false);
                // The left side gets red and the right gets cyan.
                FB(r, bx, sillZ + 0.06f, laceY - 0.12f, 0.18f, 0.18f, 0.04f, bs < 0 ? red : cyan, false, true);
            }

            Transform lamps = FPivot(r, "PortalDoSalao");
            List<GameObject> gBulbs = new List<GameObject>();
            Color[] xmasBulb = new Color[] { red, po, cyan };
            int xb = 0;
            // gCyR, the mean of doorHH and doorHW (≈ 2.58), is the radius on which bulbs circle
            // the arch centre (0, topZ).
            float gCyR = (doorHH + doorHW) * 0.5f;
            // Angles are in degrees and converted below; xb cycles the colours red, po, cyan and
            // keeps counting through the side bulbs, so the pattern continues unbroken.
            foreach (float dg in new float[] { -40f, GalHoldZ0, 0f, GalHoldZ1, CorruptDonutOuter, 60f, EgAnimR, 100f, 120f, 140f, HeroRaidDrop, TreeGuideArtS, 200f, SideBuildR })
            {
                float deg = dg * Mathf.Deg2Rad;
                gBulbs.Add(VoxelFactory.Cube(lamps, new Vector3(Mathf.Cos(deg) * gCyR, topZ + Mathf.Sin(deg) * gCyR, laceY - 0.05f), new Vector3(0.17f, 0.17f, 0.07f), xmasBulb[xb++ % 3], true, false, false, "Lampada"));
            }
            // Each side gets three bulbs at x = ±gCyR, from sillZ + 0.5 in 0.42 steps.
            foreach (float ld in new float[] { -1f, 1f })
                for (int sc = 0; sc < 3; sc++) gBulbs.Add(VoxelFactory.Cube(lamps, new Vector3(ld * gCyR, sillZ + 0.5f + sc * 0.42f, laceY - 0.05f), new Vector3(0.17f, 0.17f, 0.07f), xmasBulb[xb++ % 3], true, false, false, "Lampada"));
            // The 45° roll around z turns the square into a diamond on the arch top.
            Transform gKeystone = VoxelFactory.Pivot(lamps, new Vector3(0, topZ + doorHW - HouseFloorY, laceY - 0.12f), "PedraChave");
            gKeystone.localRotation = Quaternion.Euler(0, 0, 45);
            VoxelFactory.Cube(gKeystone, new Vector3(0, 0, 0.06f), new Vector3(0.56f, 0.56f, 0.1f), paintG, false, false, true, "v");
            GhDie(VoxelFactory.Pivot(gKeystone, new Vector3(0, 0, -0.08f), "DadoDaChave"), GlBallR);
            foreach (float ll in new float[] { -1f, 1f })
            {
                // One medallion per side at the bulb radius and arch-centre height, named by side.
                Transform gMedal = VoxelFactory.Pivot(lamps, new Vector3(ll * gCyR, topZ, laceY - 0.04f), ll < 0 ? "MedalhaoRoda" : "MedalhaoBomba");
                gMedal.localRotation = Quaternion.Euler(0, 0, 45);
                VoxelFactory.Cube(gMedal, Vector3.zero, new Vector3(0.62f, 0.62f, 0.06f), pGold, false, false, true, "v");
                VoxelFactory.Cube(gMedal, new Vector3(0, 0, -0.02f), new Vector3(0.5f, 0.5f, 0.05f), ll < 0 ? C("") : C(""), false, false, true, "v");
                Transform isoPiv = VoxelFactory.Pivot(lamps, new Vector3(ll * gCyR, topZ, laceY - 0.22f), "Icone");
                // Only the right-hand pivot is nudged down 0.07 before its icon is drawn.
                if (ll < 0) GhWheel(isoPiv, 0.26f, cyan); else { isoPiv.localPosition += new Vector3(0, -0.07f, 0); GhBomb(isoPiv, 0.38f, red); }
            }
            // Two RaidPortalFx are built with the same arguments; the second differs only by its
            // pivot's yaw of TreeGuideArtS and its z of +0.02 against -0.02.
            VoxelFactory.Pivot(lamps, new Vector3(0, topZ, -0.02f), "SalaoPortalFx").gameObject.AddComponent<RaidPortalFx>().Build(red, 0.61f, cyan, false);
            Transform gFxPairB = VoxelFactory.Pivot(lamps, new Vector3(0, topZ, 0.02f), "SalaoPortalFxB");
            gFxPairB.localRotation = Quaternion.Euler(0, TreeGuideArtS, 0);
            gFxPairB.gameObject.AddComponent<RaidPortalFx>().Build(red, 0.61f, cyan, false);
            GhConfetti(lamps, new Vector3(0, sillZ + 0.1f, 0), new[] { red, cyan, paintG, po });

            // Two rune circles share the GalHBx1 spot with different radii, colours and last
            // arguments of opposite sign.
            RuneCircle.Create(glRoot, r.W(0f, 0.625f, GalHBx1), 1.25f, new UnityEngine.Color(1f, 0.82f, 0.45f, 0.6f), 10f);
            RuneCircle.Create(glRoot, r.W(0f, 0.63f, GalHBx1), 0.8f, new UnityEngine.Color(0.45f, 0.95f, 1f, 0.55f), -16f);

            AddNightGlow(r.W(0f, topZ, -0.5f), C("ff7ae0"), 12f, 1.2f, true, RollTime, 6f, r.W(0f, 0.65f, -2.2f), 0.05f, 0f, 0.5f);
            foreach (float gb in new float[] { -1f, 1f })
            {
                // Pillars stand at u = ±4.3; barCol and seatCol switch with the side.
                float px = gb * 4.3f;
                Color barCol = gb < 0 ? C("c8389e") : C("");
                Color seatCol = gb < 0 ? red : cyan;
                FB(r, px, 0.6f, 0, NormDmg, NarrOut, NormDmg, paintG, true, false);
                FB(r, px, 0.9f, 0, 0.8f, 5f, 0.8f, paint, true, false);
                // Four gold bands at heights 1.6, 2.75, 3.9 and 5.05.
                for (int gc = 0; gc < 4; gc++) FB(r, px, 1.6f + gc * 1.15f, 0, 0.88f, 0.07f, 0.88f, pGold, false, false);
                FB(r, px, 5.9f, 0, 1.12f, NarrOut, 1.12f, paintG, false, false);
                FB(r, px, 6.2f, 0, 0.62f, RollTime, 0.62f, po, false, true);
                // The nested loops give four calls at the ±GlBallR corners around the pillar.
                foreach (float gx in new float[] { -GlBallR, GlBallR }) foreach (float gz in new float[] { -GlBallR, GlBallR })
                        FB(r, px + gx, 6.2f, gz, 0.12f, RollTime, 0.12f, pGold, false, false);
                FB(r, px, 6.9f, 0, TrSitHeight, 0.24f, TrSitHeight, pCorrupt, false, false);
                FB(r, px, 7.14f, 0, 0.44f, NarrOut, 0.44f, pCorrupt, false, false);
                FB(r, px, 7.44f, 0, 0.14f, 0.4f, 0.14f, paintG, false, false);
                FB(r, px, 4.9f, -0.43f, RollTime, 0.1f, 0.05f, paintG, false, false);
                FB(r, px, 3.1f, -0.43f, 0.54f, StageH, 0.03f, barCol, false, false);
                FB(r, px - 0.14f, 2.88f, -0.43f, 0.24f, 0.24f, 0.03f, barCol, false, false);
                FB(r, px + 0.14f, 2.88f, -0.43f, 0.24f, 0.24f, 0.03f, barCol, false, false);
                FB(r, px, 4.1f, -0.45f, NarrOut, 0.09f, 0.03f, seatCol, false, true);
                FB(r, px, 3.98f, -0.45f, 0.09f, HouseFloorY, 0.03f, seatCol, false, true);
                AddNightLight(r.W(px, 6.6f, 0), C("ffe0a0"), 9f, 0.9f);
            }
            foreach (float ge in new float[] { -1f, 1f })
            {
                // A second, taller pair at u = ±5.9, all at v = GalHoldY.
                float pz = ge * 5.9f;
                FB(r, pz, 0, GalHoldY, 1.3f, 0.5f, 1.3f, paint2, true, false);
                FB(r, pz, 0.5f, GalHoldY, 0.9f, GalDeckY, 0.9f, paint, true, false);
                // Six bands 1.5 apart alternate gold with the side colour, and only the odd bands
                // pass true as the last argument.
                for (int gk = 0; gk < 6; gk++) FB(r, pz, 1.2f + gk * 1.5f, GalHoldY, 1f, 0.1f, 1f, gk % 2 == 0 ? pGold : ge < 0 ? red : cyan, false, gk % 2 == 1);
                FB(r, pz, 10.7f, GalHoldY, 1.2f, NarrOut, 1.2f, paintG, false, false);
                FB(r, pz, 11f, GalHoldY, 0.6f, 0.6f, 0.6f, ge < 0 ? red : cyan, false, true);
            }
            FB(r, 0, 7.1f, GalHoldY, 11f, 2.4f, NarrIn, pr, false, false);
            FB(r, 0, 7.02f, 3.35f, 11.3f, 0.12f, 0.6f, paintG, false, false);
            FB(r, 0, 9.5f, 3.35f, 11.3f, 0.12f, 0.6f, paintG, false, false);
            GlSign(r, "GAME HALL", 0, 7.65f, 3.14f, 0.25f, C("ffe8a0"));
            // The same text again, through a frame with direction (1, 0) and v -3.66 against 3.14
            // for the first sign.
            GlSign(new GFr(GhX, -178f, new Vector2(1, 0)), "GAME HALL", 0, 7.65f, -3.66f, 0.25f, C("ffe8a0"));

            Transform ga = FPivot(r, "PainelDoSalao");
            // Marquise do salão: 22 lâmpadas (painel), por cima da fachada
            for (int gg = 0; gg <= PFine; gg++)
            {
                // Columns start at -5.25 and step 0.5; the two rows at 9.34 and 7.26 offset their
                // colour index by one, so bulbs above each other never match.
                float gmx = -5.25f + gg * 0.5f;
                gBulbs.Add(VoxelFactory.Cube(ga, new Vector3(gmx, 9.34f, 3.13f), new Vector3(0.17f, 0.17f, 0.07f), xmasBulb[gg % 3], true, false, false, "Lampada"));
                gBulbs.Add(VoxelFactory.Cube(ga, new Vector3(gmx, 7.26f, 3.13f), new Vector3(0.17f, 0.17f, 0.07f), xmasBulb[(gg + 1) % 3], true, false, false, "Lampada"));
            }
            // ToArray runs after the last bulb is added, so the marquee gets both the arch bulbs
            // and the panel bulbs.
            lamps.gameObject.AddComponent<HallMarquee>().bulbs = gBulbs.ToArray();
            // Ícones do procura-um-jogo nas laterais da fachada
            GhIcon(ga, new Vector3(-4.85f, 8.3f, 3.12f), 0f, 0.8f, 0);
            // The left icon passes mode 0 and the right passes GhFeatured(1).
            GhIcon(ga, new Vector3(4.85f, 8.3f, 3.12f), 0f, 0.8f, GhFeatured(1));
            // Dado gigante acima do letreiro + globo de gemas dos modos do Saguão
            FB(r, 0, 9.62f, GalHoldY, GalHoldY, NarrOut, 0.4f, paintG, false, false);
            FB(r, 0, 9.92f, GalHoldY, StageH, NarrOut, 0.4f, pGold, false, false);
            Transform gDado = VoxelFactory.Pivot(ga, new Vector3(0, 11.4f, GalHoldY), "DadoDoSalao");
            GhDie(gDado, 1.2f);
            Spinner gDadoSpin = gDado.gameObject.AddComponent<Spinner>();
            // The die rotates on all three axes and bobs 0.2 at rate 1.3.
            gDadoSpin.speed = new Vector3(18, 40, 11); gDadoSpin.bobAmount = 0.2f; gDadoSpin.bobSpeed = 1.3f;
            Transform gGems = VoxelFactory.Pivot(ga, new Vector3(0, 11.4f, GalHoldY), "GemasDosModos");
            for (int gm = 0; gm < HallModes.All.Length; gm++)
            {
                // Gems are spaced evenly by index around a circle of radius StageH, one per entry
                // in HallModes.All; with four modes they sit 90° apart.
                float ga2 = gm * Mathf.PI * 2 / HallModes.All.Length;
                VoxelFactory.Cube(gGems, new Vector3(Mathf.Cos(ga2) * StageH, 0, Mathf.Sin(ga2) * StageH), Vector3.one * NarrOut, GlModeCol(gm), true, false, false, "Gema").transform.localRotation = Quaternion.Euler(45, 0, 45);
            }
            // The gem ring spins about y, independent of the die's Spinner.
            gGems.gameObject.AddComponent<Spinner>().speed = new Vector3(0, -55f, 0);
            AddNightLight(r.W(0f, 8.3f, 1.9f), C(""), 13f, 1.2f);
            // Banners at u = ±5.9 show featured modes 2 and 3.
            GlBanner(r, ga, -5.9f, 2.94f, 6.6f, 2.4f, GhFeatured(2));
            GlBanner(r, ga, 5.9f, 2.94f, 6.6f, 2.4f, GhFeatured(3));
            foreach (float gb1 in new float[] { -1f, 1f })
            {
                Vector3 gp = r.W(gb1 * 6f, 0, -5.2f);
                // Each cannon is yawed 25° outward from the frame's yaw, left red and right cyan.
                GlCannon(gp, gb1 < 0 ? red : cyan, r.yaw + gb1 * 25f);
            }
            // The hall door prompt is offered only while inSky is true and inDungeon is false.
            interactables.Add(new Interactable { pos = GameHallDoor, radius = 3.4f, prompt = "Salão de Jogos (salas, convidar amigos)", available = () => inSky && !inDungeon, use = EnterGameHall });
        }

        void GlBanner(GFr f, Transform iconParent, float u, float v, float yTop, float len, int mode)
        {
            // The index is clamped, so an out-of-range mode shows the first or last entry of
            // HallModes.All.
            HallModeInfo m = HallModes.All[Mathf.Clamp(mode, 0, HallModes.All.Length - 1)];
            bool av = HallModes.Available(m.id);
            // Available modes use the mode colour scaled to 72% with alpha forced to 1.
            Color tint = av ? new Color(m.color.r * 0.72f, m.color.g * 0.72f, m.color.b * 0.72f, 1f) : C("");
            Color gold = C("e8c46a");
            FB(f, u, yTop - len, v, 1.1f, len, 0.06f, tint, false, false);
            FB(f, u - NarrOut, yTop - len - 0.26f, v, 0.5f, 0.26f, 0.06f, tint, false, false);
            FB(f, u + NarrOut, yTop - len - 0.26f, v, 0.5f, 0.26f, 0.06f, tint, false, false);
            FB(f, u - 0.55f, yTop - len, v - 0.01f, 0.07f, len, 0.08f, gold, false, false);
            FB(f, u + 0.55f, yTop - len, v - 0.01f, 0.07f, len, 0.08f, gold, false, false);
            FB(f, u, yTop - 0.03f, v, 1.44f, 0.12f, 0.16f, C("d9b75a"), false, false);
            // The icon sits len * NarrIn below the top, but never more than 1.1.
            float iy = yTop - Mathf.Min(len * NarrIn, 1.1f);
            // Without an available mode no icon is drawn; the two calls swap the 0.16 and 0.6
            // sizes and are offset from iy.
            if (av) GhIcon(iconParent, new Vector3(u, iy, v - 0.05f), 0, Mathf.Min(TrSitHeight, len * 0.6f), mode);
            else { FB(f, u, iy - NarrOut, v - 0.03f, 0.16f, 0.6f, 0.06f, gold, false, true); FB(f, u, iy - 0.08f, v - 0.03f, 0.6f, 0.16f, 0.06f, gold, false, true); }
        }

        void GlCannon(Vector3 at, Color c, float yaw)
        {
            // The two stacked SB calls at the cannon's position use the ground-level y values 0
            // and NarrOut.
            SB(at.x, 0, at.z, 1.2f, NarrOut, 1.2f, C("3a2860"), true, false);
            SB(at.x, NarrOut, at.z, 0.9f, NarrOut, 0.9f, C("e8c46a"), true, false);
            // The barrel pivot hangs under skyRoot at height 170.75 and is pitched up 40° before
            // the yaw.
            Transform piv = VoxelFactory.Pivot(skyRoot, new Vector3(at.x, 170.75f, at.z), "CanhaoDeConfete");
            piv.localRotation = Quaternion.Euler(-40, yaw, 0);
            VoxelFactory.Cube(piv, new Vector3(0, 0, NarrIn), new Vector3(0.5f, 0.5f, 1.3f), C("2c2448"), false, false, true, "v");
            for (int k = 0; k < 3; k++) VoxelFactory.Cube(piv, new Vector3(0, 0, 0.1f + k * 0.38f), new Vector3(0.56f, 0.56f, 0.12f), k % 2 == 0 ? c : C("e8c46a"), false, false, true, "v");
            VoxelFactory.Cube(piv, new Vector3(0, 0, 1.12f), new Vector3(0.62f, 0.62f, 0.1f), C("e8c46a"), false, false, true, "v");
            VoxelFactory.Cube(piv, new Vector3(0, 0, 1.16f), new Vector3(GlBallR, GlBallR, 0.04f), c, true, false, false, "v");
            // mouth is 1.3 along the pivot's local z, so dir is the barrel's forward axis after
            // rotation.
            Vector3 mouth = piv.TransformPoint(new Vector3(0, 0, 1.3f));
            Vector3 dir = (mouth - piv.position).normalized;
            // cbInfo is the object captured by both lambdas below, so a lastT stored on it by
            // firing is what the prompt checks.
            GlCannonInfo cbInfo = new GlCannonInfo { mouth = mouth, dir = dir, barrel = piv, col = c };
            glCannons.Add(cbInfo);
            // The prompt is offered only in the sky and at least 1.2 s after cbInfo.lastT; its use
            // fires the cannon, passing true.
            interactables.Add(new Interactable { pos = new Vector3(at.x, 170f, at.z), radius = RuneTrigger, prompt = "Disparar o canhão de confete", available = () => inSky && Time.time - cbInfo.lastT > 1.2f, use = () => GlFireCannon(cbInfo, true) });
        }
    }
}
