/*
 * Lays out the cathedral area as static geometry and then adds its sunlight and warm lighting.
 * BuildCathedral first sets kOrigin to CathedralPos and issues a long run of K calls whose
 * coordinates span roughly -56 to 53 in x. Seats, night lights, benches, fountains, trees, kSun
 * and the two NPCs instead get world positions built explicitly from CathedralPos.
 * BuildCathedralSun reads kSun to place the beam sprites, a floor patch and three point lights
 * under skyRoot, so it needs BuildCathedral to have run first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Unity.Collections;
using Unity.Netcode;
using Unity.Services.Authentication;
using Unity.Services.Core;
using Unity.Services.Leaderboards;
using Unity.Services.Multiplayer;

namespace SelvaNex
{
public partial class WorldMode : MonoBehaviour
{
    // ---------------- Catedral Viva ----------------
    // nave com colunatas e vitrais, duas torres, bancos, altar, órgão e lustres;
    // ao redor, jardim com fontes, bancos, postes, árvores e canteiros.
    private void BuildCathedral()
    {
        // Both lists start empty so a repeated call does not keep entries from a previous build;
        // the tree loop near the end reads cathFountains after the fountain calls.
        cathFountains.Clear(); cathBeams.Clear();
        // kOrigin is assigned before the first K call; the calls that do not go through K all add
        // CathedralPos themselves.
        kOrigin = CathedralPos;
        Color marble = C("f2ece0"), stoneD = C("a69a85"), stoneL = C("cfc4ae"),
              goldL = C("d9b75a"), leaf = C("5c8f4e"), gold = C("c8a24f"),
              ember = C("a8322f");
        // laje plana do chão e o piso xadrez da nave
        K(0, 0, 0, EgAnimR, 0.05f, 41.2f, stoneD, true, false);
        // Only cells whose floor-index sum is even get a tile; C# keeps the sign of %, so odd
        // negative sums give -1 and are skipped. Example: cx2 = -39, cz2 = -10.6 gives -20 + -6 =
        // -26, placed; with cz2 = -12.6 it gives -27, skipped.
        for (float cx2 = -39f; cx2 < LairRSafe; cx2 += 2f)
            for (float cz2 = -12.6f; cz2 < 13.6f; cz2 += 2f)
                if ((Mathf.FloorToInt(cx2 / 2f) + Mathf.FloorToInt(cz2 / 2f)) % 2 == 0)
                    K(cx2, 0.05f, cz2, 2, 0.02f, 2, C("c9c0ad"), false, false);
        // a escadaria de entrada
        for (int r = 0; r < 3; r++) K(-46.5f + r * 1, r * 0.2f, 0, 1.2f, 0.2f, CorruptDonutOuter - r * 2f, r % 2 == 0 ? stoneD : marble, true, false);
        // a nave: colunatas, arcos de pedra gótica, vitrais
        for (int side = -1; side <= 1; side += 2)
        {
            // Thirteen bays per side: cx runs -40, -34, … 32, the pillars stand at cx + 2 and px =
            // cx + 3 (from -37 to 35) is the bay centre used for arches and windows.
            for (float cx = -40; cx < 37.9f; cx += 6)
            {
                float px = cx + 3;
                K(cx + 2, 0, side * 13.6f, 1.6f, 11, 1.6f, stoneD, true, false);                 // coluna-pilar
                K(cx + 2, 0, side * 13.6f, 2.1f, RollTime, 2.1f, stoneL, false, false);          // capitel largo
                K(cx + 2, GalDeckY, side * 13.6f, RuneTrigger, 0.8f, RuneTrigger, goldL, false, false);                     // base dourada
                // Bays whose centre px lies strictly between 4 and FarCell keep only the pillar
                // pieces above; they get no arch, windows, beam entry, light tiles, leaf bridge,
                // outer column or ribs.
                if (!(px > 4f && px < FarCell))
                {
                    K(px, 10.4f, side * 13.6f, 6, 0.6f, 1.6f, stoneL, false, false);             // verga do arco gótico
                    // Because px steps by 6, the index (int)((px + CorruptDonutOuter) / 6)
                    // advances by one per bay; the arcade window uses it directly, and the high
                    // window at 20.6 shifts it by 3, both wrapped by GlassArt.Length.
                    Vitral(px, 13, side * 13.6f, true, GlassArt[(int)((px + CorruptDonutOuter) / 6) % GlassArt.Length], 0.5f, 1.2f);
                    Vitral(px, RuneTrigger, side * 20.6f, true, GlassArt[((int)((px + CorruptDonutOuter) / 6) + 3) % GlassArt.Length], GlBallR, 1.2f);
                    // Records the high window's local x and z with y 0, and in w the unshifted
                    // index rather than the +3 index that window is drawn with.
                    cathBeams.Add(new Vector4(px, 0, side * 20.6f, (int)((px + CorruptDonutOuter) / 6)));
                    // azulejos de luz no chão, tingidos pelas cores dos vitrais
                    {
                        // Samples one fixed cell of the high window's pattern (index + 3) and sits
                        // at z 16.6, between that window and the arcade; the Lerp takes the tint
                        // 42% of the way from the green base toward the glass colour.
                        Color a = GlassCol(GlassArt[((int)((px + CorruptDonutOuter) / 6) + 3) % GlassArt.Length][8][3], 0, 0);
                        K(px + 1.2f, 0.07f, side * 16.6f, RuneTrigger, 0.01f, GainLife, Color.Lerp(C("3a8a66"), a, 0.42f), false, false);
                        // This tile samples the arcade window's own pattern and lies at z 8.6,
                        // inside the nave, on the inner side of that window.
                        Color b = GlassCol(GlassArt[(int)((px + CorruptDonutOuter) / 6) % GlassArt.Length][9][3], 0, 0);
                        K(px + 2f, 0.075f, side * 8.6f, GainLife, 0.01f, 3, Color.Lerp(C("3a8a66"), b, GlBallR), false, false);
                    }
                    // side * 34.2 / 2 is ±17.1, exactly midway between the arcade line at 13.6 and
                    // the window wall at 20.6.
                    K(px, 11, side * 34.2f / 2f, 6.4f, 0.5f, 8.6f, leaf, false, false);      // a ponte de folha
                    K(cx + 2, 0, side * 23.8f, 1.6f, 15, RuneTrigger, stoneD, true, false);                    // segunda coluna
                    K(cx + 2, 0, side * 23.8f, RuneTrigger, 1, 2.8f, stoneL, false, false);                     // base da segunda coluna
                    K(cx + 2, 15, side * 23.8f, RollTime, RuneTrigger, RollTime, stoneD, false, false);                   // capitel da segunda
                    K(cx + 2, 17.2f, side * 23.8f, NarrOut, 0.6f, NarrOut, goldL, false, false);                   // astrágalo dourado
                    // Five rib blocks climb toward the centre: d = 0 sits at y 13.5, z 22.8, and d
                    // = 4 at y 19.1, z 14.8, each step 1.4 higher and 2 further in.
                    for (int d = 0; d < 5; d++) K(cx + 2, 13.5f + d * 1.4f, side * (22.8f - d * 2f), 0.9f, 0.9f, 2, stoneD, false, false);  // nervuras que sobem ao tímpano
                }
            }
            K(-18, 11, side * 13.6f, 44.4f, 13, 1.2f, marble, true, false);   // vergas da nave
            K(27, 11, side * 13.6f, 22.4f, 13, 1.2f, marble, true, false);
            K(-18, 0, side * 20.6f, 44.6f, 11, 1.2f, marble, true, false);    // parede vitral alta
            K(27, 0, side * 20.6f, 23.2f, 11, 1.2f, marble, true, false);
            // o transepto
            K(10, 0, side * 26f, TunnelCeil, SvmFogCell, 1.2f, marble, true, false);
            // 46.6 / 2 is 23.3, so the two cross walls at x GalHoldY and 16.6 close each transept
            // arm at z ±23.3.
            K(GalHoldY, 0, side * 46.6f / 2f, 1.2f, SvmFogCell, 6.5999994f, marble, true, false);
            K(16.6f, 0, side * 46.6f / 2f, 1.2f, SvmFogCell, 6.5999994f, marble, true, false);
            // 39.6 / 2 puts the transept floor strip at z ±19.8 on each side.
            K(10, 0.06f, side * 39.6f / 2f, 13, 0.02f, GalPoopY, stoneD, false, false);
            RoseWindow(10, FarCell, side * 26, false, 9, 0.5f, 1.2f);
            // The lower transept window uses pattern 0 on the positive side and pattern 4 on the
            // negative side.
            Vitral(10, 2.5f, side * 26, true, GlassArt[side > 0 ? 0 : 4], 0.5f, 1.2f);
            // Each transept arm gets two towers, one at x GalHoldY and one at 16.6, each with a
            // cap at y 27 and a gold top at y 30.
            foreach (float x in new float[] { GalHoldY, 16.6f })
            {
                K(x, 0, side * 26.6f, StageH, 27, StageH, stoneD, true, false);
                K(x, 27, side * 26.6f, 0.8f, 3, 0.8f, stoneD, false, false);
                K(x, 30, side * 26.6f, NarrOut, 0.8f, NarrOut, goldL, false, false);
            }
        }
        // a fachada leste
        K(38.6f, 0, 0, 1.2f, SvmFogCell, 42.4f, marble, true, false);
        // side2 runs -1, 0, 1, giving three east windows at z -GalHAx1, 0 and GalHAx1 with
        // patterns 0, 2 and 4.
        for (int side2 = -1; side2 <= 1; side2++)
            Vitral(38.6f, 3.5f, side2 * GalHAx1, false, GlassArt[side2 == 0 ? 2 : side2 < 0 ? 0 : 4], 0.5f, 1.2f);
        RoseWindow(38.6f, 17.5f, 0, true, 6, 0.5f, 1.2f);
        // três pórticos cada vez menores
        for (int r = 0; r < 3; r++)
        {
            // Each porch steps 2.5 further east and shrinks: widths 30, 21 and 12, height lowered
            // by 2.5 per step, each with a leaf band on top.
            float rx = 40.5f + r * 2.5f, rw = 30 - r * 9f, rh = TunnelCeil - r * 2.5f;
            K(rx, 0, 0, GainLife, rh, rw, stoneD, true, false);
            K(rx, rh, 0, 3, 0.5f, rw + 0.6f, leaf, false, false);
        }
        // a fachada oeste
        {
            float bx = -40.6f;
            K(bx, 0, -7.5f, 2, 30, 7, marble, true, false);
            K(bx, 0, RWallH, 2, 30, 7, marble, true, false);
            K(bx, 9.5f, 0, 2, 20.5f, 8, marble, true, false);
            for (int l4 = 0; l4 < 4; l4++)   // arquivoltas do portal
            {
                // Each archivolt widens, rises and steps outward: layer 0 has posts at z ±4 and
                // height 9.5, while layer 3 has posts at z ±5.8, height 11.3 and sits 1.5 further
                // out in x.
                float ly = 8 + l4 * 1.2f, lx = bx - NormDmg - l4 * 0.5f;
                K(lx, 0, -ly / 2f, 0.6f, 9.5f + l4 * 0.6f, 0.6f, l4 % 2 == 0 ? stoneD : stoneL, false, false);
                K(lx, 0, ly / 2f, 0.6f, 9.5f + l4 * 0.6f, 0.6f, l4 % 2 == 0 ? stoneD : stoneL, false, false);
                K(lx, 9.5f + l4 * 0.6f, 0, 0.6f, 0.6f, ly + 0.6f, l4 % 2 == 0 ? stoneD : stoneL, false, false);
            }
            K(bx - 1.4f, 9.6f, 0, NarrOut, 2.4f, 6, C(""), false, true);
            // Five gold studs at z = r3 * NormDmg, each raised by HomeSeaLevel per step from the
            // centre, so the middle one is lowest.
            for (int r3 = -2; r3 <= 2; r3++)
                K(bx - 1.6f, 10.6f + Mathf.Abs(r3) * HomeSeaLevel, r3 * NormDmg, 0.1f, 0.4f, 0.4f, goldL, false, true);
            K(bx + 2.4f, 0.1f, -3.7f, RuneTrigger, 8.8f, AltarStepRise, gold, false, false);
            K(bx + 2.4f, 0.1f, CarQd, RuneTrigger, 8.8f, AltarStepRise, gold, false, false);
            K(bx - NormDmg, 13, 0, 0.6f, 0.4f, 21, stoneL, false, false);
            // Nine niches across the front, c5 from -4 to 4, spaced RuneTrigger apart; the fill
            // pieces are shifted NormDmg in z from their pillar.
            for (int c5 = -4; c5 <= 4; c5++)
            {
                K(bx - 1.15f, GalPoopY, c5 * RuneTrigger, 0.5f, 2.4f, NarrOut, stoneD, false, false);        // pilares
                K(bx - 1.25f, GalPoopY, c5 * RuneTrigger + NormDmg, 0.6f, 1.6f, RollTime, C(""), false, false);
                K(bx - 1.25f, 15, c5 * RuneTrigger + NormDmg, 0.5f, 0.5f, 0.5f, C(""), false, false);
                K(bx - 1.3f, 15.5f, c5 * RuneTrigger + NormDmg, 0.5f, 0.15f, 0.5f, goldL, false, false);
            }
            K(bx - NormDmg, 15.9f, 0, RollTime, 0.4f, 21, stoneL, false, false);                                        // crista
            RoseWindow(bx, 21.5f, 0, true, 9, 0.5f, 2);
            K(bx - NormDmg, 26.5f, 0, 0.8f, 0.5f, 21, stoneL, false, false);                                            // chapinha inferior
            // Nineteen small blocks (r2 from -9 to 9) stand between the lower and upper coping
            // strips.
            for (int r2 = -9; r2 <= 9; r2++) K(bx - NormDmg, 27, r2 * NormDmg, 0.4f, 1.6f, 0.4f, stoneD, false, false);
            K(bx - NormDmg, 28.6f, 0, 0.8f, 0.4f, 21, stoneL, false, false);                                            // chapinha superior
        }
        // as duas torres, ao norte e ao sul da fachada oeste
        for (int side = -1; side <= 1; side += 2)
        {
            // hz places one tower at z -16.5 and the other at +16.5; tx = -38 sits just inside the
            // west front at -40.6.
            float hz = side * 16.5f, tx = -38f;
            K(tx, 0, hz, 12, CorruptCrossL, 11, marble, true, false);
            // Four corner buttresses per tower, at x ±5.8 and z ±5.3 from its centre.
            foreach (int a in new[] { -1, 1 })
                foreach (int c in new[] { -1, 1 }) K(tx + a * 5.8f, 0, hz + c * 5.3f, 1.6f, CorruptCrossL, 1.6f, stoneD, false, false);
            // Four floor bands, at y 10, 19, 28 and 37.
            for (int f = 0; f < 4; f++) K(tx, 10 + f * 9, hz, 12.6f, 0.5f, 11.6f, stoneL, false, false);
            // Three door jambs, each 0.35 further west, 0.5 taller and 1 wider than the previous
            // one.
            for (int r = 0; r < 3; r++) K(tx - 6.1f - r * 0.35f, 0, hz, 0.4f, 7 + r * 0.5f, 5 + r * 1, r % 2 == 0 ? stoneL : stoneD, false, false);
            K(tx - 6.05f, 0.1f, hz, 0.2f, 6.2f, RippleSpeed, gold, false, false);
            // The tower window uses pattern 1 on the positive side and pattern 3 on the negative
            // side.
            Vitral(tx - 6f, MemR, hz, false, GlassArt[side > 0 ? 1 : 3], 0.5f, NarrOut);
            // janelas do campanário
            foreach (float zz in new float[] { -1f, 1f })
                for (int xx = -1; xx <= 1; xx += 2)
                {
                    // Two belfry openings on each of the north and south faces, at x ±2.4 from the
                    // tower centre.
                    K(tx + xx * 2.4f, 32, hz + zz * 5.55f, 1.4f, GalHalfW, 0.2f, C("2a2838"), false, false);
                    K(tx + xx * 2.4f, 40.5f, hz + zz * SvReach, StageH, 0.4f, 0.4f, stoneL, false, false);
                }
            for (int zz = -1; zz <= 1; zz += 2)
            {
                // The west face alone gets a further pair of openings, at z ±2.4; the east face
                // gets none.
                K(tx - 6.05f, 32, hz + zz * 2.4f, 0.2f, GalHalfW, 1.4f, C("2a2838"), false, false);
                K(tx - 6.1f, 40.5f, hz + zz * 2.4f, 0.4f, 0.4f, StageH, stoneL, false, false);
            }
            K(tx, CorruptCrossL, hz, GalFcY, 0.6f, 11.8f, stoneL, false, false);
            // ameias
            for (int p = -5; p <= 5; p++)
            {
                // p from -5 to 5 gives eleven merlons on each of the four parapet edges, 44 per
                // tower.
                K(tx + p * 1.15f, 44.6f, hz - SvReach, 0.35f, NormDmg, 0.35f, stoneD, false, false);
                K(tx + p * 1.15f, 44.6f, hz + SvReach, 0.35f, NormDmg, 0.35f, stoneD, false, false);
                K(tx - 6.1f, 44.6f, hz + p * 1f, 0.35f, NormDmg, 0.35f, stoneD, false, false);
                K(tx + 6.1f, 44.6f, hz + p * 1f, 0.35f, NormDmg, 0.35f, stoneD, false, false);
            }
            K(tx, 45.7f, hz, GalFcY, NarrOut, 11.8f, stoneL, false, false);
            // pináculos
            foreach (int a in new[] { -1, 1 })
                foreach (int c in new[] { -1, 1 })
                {
                    K(tx + a * 5.8f, 46, hz + c * 5.3f, 0.9f, GainLife, 0.9f, stoneD, false, false);
                    K(tx + a * 5.8f, 48.6f, hz + c * 5.3f, NarrOut, RollTime, NarrOut, goldL, false, false);
                }
            // Like the other AddNightLight calls and the seat heights, this uses an absolute y
            // (178) rather than one derived from CathedralPos.y.
            AddNightLight(new Vector3(CathedralPos.x + tx - 7f, 178f, CathedralPos.z + hz), C("ffe0a0"), TunnelCeil, NormDmg);
        }
        // a abóbada-jardim viva
        canopyTarget = new List<WorldGen.Box>();
        canopyLists.Add(canopyTarget);
        for (int i = 0; i < 8; i++)
        {
            // Eight layers, each 1.2 high: the nave layer narrows in z by RippleSpeed per level,
            // and the transept layer narrows in x from 14.4 at i = 0 to 3.2 at i = 7, in
            // alternating leaf shades.
            K(-1, SvmFogCell + i * 1.2f, 0, 79.6f, 1.2f, 29.6f - i * RippleSpeed, i % 2 == 0 ? leaf : Color.Lerp(leaf, Color.white, 0.12f), false, false);
            K(10, SvmFogCell + i * 1.2f, 0, 14.4f - i * 1.6f, 1.2f, 53.6f, i % 2 == 0 ? leaf : Color.Lerp(leaf, Color.white, 0.12f), false, false);
        }
        K(-1, 33.6f, 0, 79.6f, NarrOut, 0.6f, goldL, false, false);            // a crista dourada
        for (float bx = -38; bx < LairRSafe; bx += 6) K(bx, 22.8f, 0, 0.6f, 0.6f, 27.2f, stoneL, false, false);
        // Clearing the field here leaves it null for every piece built after the canopy.
        canopyTarget = null;
        // o sol: claraboia sobre o cruzeiro
        float ox = 10f;
        // kSun marks the crossing at local x 10 with an absolute y of 170; BuildCathedralSun
        // places its beams and spot relative to it.
        kSun = new Vector3(CathedralPos.x + ox, 170f, CathedralPos.z);
        foreach (int a in new[] { -1, 1 })
        {
            K(ox + a * 2.5f, 33.5f, 0, 0.12f, RuneTrigger, GalHoldY, C("ffe8a0"), false, true);
            K(ox, 33.5f, a * 2.5f, GalHoldY, RuneTrigger, 0.12f, C("ffe8a0"), false, true);
        }
        for (int r = 0; r < 9; r++)       // a cúpula da claraboia
        {
            // Nine rings with sides 5, 4.5, … 1, each with a gold rim 0.2 wider, stacking into a
            // stepped dome.
            float len = 5 - r * 0.5f;
            K(ox, 33f + r * GainLife, 0, len, GainLife, len, r % 2 == 0 ? leaf : Color.Lerp(leaf, Color.white, 0.18f), false, false);
            K(ox, 33f + r * GainLife, 0, len + 0.2f, 0.2f, len + 0.2f, goldL, false, false);
        }
        K(ox, 56.4f, 0, NarrOut, 3, NarrOut, goldL, false, false);
        K(ox, 58.2f, 0, 1.4f, NarrOut, NarrOut, goldL, false, false);
        // o tapete da nave
        K(-1, 0.08f, 0, CathGarden, 0.04f, 3.2f, ember, false, false);
        K(-1, 0.09f, 0, CathGarden, 0.04f, GainLife, C("c8403a"), false, false);
        // os bancos da nave
        for (float bx = -33f; bx <= 0f; bx += 2.8f)
            foreach (int s in new[] { -1, 1 })
            {
                // bz = ±7.2 sets the pews on either side of the central aisle; bx runs -33, -30.2,
                // … -2.2, which is twelve rows.
                float bz = s * 7.2f;
                K(bx, 0.42f, bz, 0.8f, 0.14f, 8.4f, gold, false, false);
                K(bx - 0.42f, 0.56f, bz, 0.12f, 0.95f, 8.4f, Color.Lerp(gold, Color.black, 0.12f), false, false);
                K(bx, 0, bz - s * 4.1f, 1, 1.55f, 0.18f, Color.Lerp(gold, Color.black, AltarStepRise), true, false);
                K(bx, 0, bz + s * 4.1f, 1, 1.55f, 0.18f, Color.Lerp(gold, Color.black, AltarStepRise), true, false);
                K(bx + NarrIn, 0.15f, bz, AltarStepRise, 0.12f, 8.2f, Color.Lerp(gold, Color.black, NarrOut), false, false);
                // Each pew adds three seats spaced GainLife apart along z, giving 72 nave seats
                // (12 rows × 2 sides × 3), all at yaw 90.
                for (int n = -1; n <= 1; n++)
                    seats.Add(new Seat { pos = new Vector3(CathedralPos.x + bx, 170.1f, CathedralPos.z + bz + n * GainLife), yaw = 90f, label = "Sentar no banco" });
            }
        // os bancos das naves laterais
        for (float bx = -32f; bx <= 0f; bx += 4f)
            foreach (int s in new[] { -1, 1 })
            {
                // The side aisles hold nine rows (bx from -32 to 0 in steps of 4) at z ±17.2, with
                // one seat each, 18 in all.
                float bz = s * 17.2f;
                K(bx, 0.42f, bz, 0.8f, 0.14f, 4.4f, gold, false, false);
                K(bx - 0.42f, 0.56f, bz, 0.12f, 0.95f, 4.4f, Color.Lerp(gold, Color.black, 0.12f), false, false);
                seats.Add(new Seat { pos = new Vector3(CathedralPos.x + bx, 170.1f, CathedralPos.z + bz), yaw = 90f, label = "Sentar no banco" });
            }
        // o presbitério e o altar
        float altarX = 30f;
        // Three chancel steps at x 30, 30.8 and 31.6, each raised by AltarStepRise and smaller in
        // both directions than the one below.
        for (int st = 0; st < 3; st++)
            K(22f + st * 0.8f + 8f, st * AltarStepRise, 0, AltarTopR - st * 1.6f, AltarStepRise, 22f - st * 2f, st % 2 == 0 ? stoneD : C(""), true, false);
        foreach (int s in new[] { -1, 1 })
            for (int n = 0; n < 5; n++)   // cadeiras do coro
            {
                // Five choir seats per side, at x 23 to 29.4, with their backs at z ±GalDeckY.
                K(23f + n * 1.6f, 0.75f, s * 9.5f, 1.2f, 0.5f, 1.2f, gold, false, false);
                K(23f + n * 1.6f, 1.25f, s * GalDeckY, 1.2f, 1.6f, 0.2f, Color.Lerp(gold, Color.black, 0.15f), false, false);
            }
        K(altarX + 2.5f, 0.75f, 0, RuneTrigger, 1.3f, SvReach, goldL, true, false);
        K(altarX + 2.5f, 2.05f, 0, 2.4f, 0.14f, 5.8f, C(""), false, false);
        K(altarX + 2.5f, 2.19f, 0, 1, 0.04f, 2, ember, false, false);
        // a cruz
        K(36.8f, 3, 0, NarrOut, 9, 0.8f, goldL, false, true);
        K(36.8f, GalHalfW, 0, NarrOut, 0.8f, 4.4f, goldL, false, true);
        // os tubos do órgão, abertos atrás da cruz
        for (int p = 0; p < 15; p++)
        {
            // The first pipes step 0.9 apart from -12 (p = 0) to -6.6 (p = 6), and p = 7 lands at
            // -5. From p = 8 the 10.5 jump moves them to 6.5 through 12.5, leaving the middle open
            // behind the cross.
            float pz = -12f + p * (p < 7 ? 0.9f : 1f) + (p >= 8 ? 10.5f : 0f);
            if (Mathf.Abs(pz) < 4f) continue;
            // Height is 4 plus up to 6 more, following a sine of p.
            float ph = 4f + Mathf.Sin(p / TunnelCeil * Mathf.PI) * 6f;
            K(37, RuneTrigger, pz, 0.6f, ph, 0.6f, p % 2 == 0 ? C("") : goldL, false, false);
        }
        // os castiçais do altar
        foreach (int s in new[] { -1, 1 })
            for (int n = 0; n < 3; n++)
            {
                // Three candlesticks per side, at z ±3.8, ±5.1 and ±6.4, each further one taller
                // by NarrOut.
                float cz = s * (3.8f + n * 1.3f);
                K(altarX, 0.75f, cz, AltarStepRise, 1.2f + n * NarrOut, AltarStepRise, goldL, true, false);
                K(altarX, 1.95f + n * NarrOut, cz, 0.16f, 0.4f, 0.16f, C(""), false, false);
                K(altarX, 2.35f + n * NarrOut, cz, 0.1f, 0.18f, 0.1f, C(""), false, true);
            }
        // os lustres da nave
        for (int l = 0; l < 6; l++)
        {
            // Six chandeliers, at x -34, -23, -12, -1, 10 and 21 along the nave centreline.
            float lx = -34f + l * 11f;
            K(lx, 15.5f, 0, 0.1f, GalHalfW, 0.1f, goldL, false, false);
            K(lx, 15.2f, 0, RippleSpeed, 0.2f, RippleSpeed, goldL, false, false);
            for (int v = 0; v < 8; v++)
            {
                // Eight candles per chandelier, 45° apart on a circle of radius 1.6.
                float va = v / 8f * Mathf.PI * 2f;
                K(lx + Mathf.Cos(va) * 1.6f, 15.4f, Mathf.Sin(va) * 1.6f, 0.12f, 0.35f, 0.12f, C(""), false, true);
            }
            AddNightLight(new Vector3(CathedralPos.x + lx, 184.5f, CathedralPos.z), C("ffe0a0"), AltarTopR, 1.3f);
        }
        AddNightLight(new Vector3(CathedralPos.x + altarX, 173.5f, CathedralPos.z), C("ffe0a0"), 12f, 1.4f);
        // o órgão da entrada, sobre o portal oeste
        K(-37.5f, 11, 0, 4, 0.5f, SvmFogCell, gold, false, false);
        for (int p = -8; p <= 8; p++)
        {
            if (Mathf.Abs(p) < 2) continue;
            // Pipes rise toward the gap: |p| = 2 gives 6 and |p| = 8 gives 3; the continue above
            // drops p = -1, 0 and 1, leaving 14 pipes.
            float ph = 3f + (8 - Mathf.Abs(p)) * 0.5f;
            K(-38.5f, 11.5f, p * 1.3f, 0.6f, ph, 0.6f, p % 2 == 0 ? C("") : goldL, false, false);
        }
        // o jardim: fontes e bancos
        GardenFountain(CathedralPos.x - 51f, CathedralPos.z - TunnelCeil, 3.2f);
        GardenFountain(CathedralPos.x - 51f, CathedralPos.z + TunnelCeil, 3.2f);
        GardenFountain(CathedralPos.x + 52f, CathedralPos.z, GainLife);
        foreach (int s in new[] { -1, 1 })
        {
            // Each side gets a bench beside its fountain, a bench west of it at yaw 90, and a row
            // of three benches 5 apart facing across the transept axis.
            Bench(CathedralPos.x - 51f, CathedralPos.z + s * TunnelCeil + s * 5.5f, s > 0 ? TreeGuideArtS : 0f, gold);
            Bench(CathedralPos.x - 56.5f, CathedralPos.z + s * TunnelCeil, 90f, gold);
            for (int n = 0; n < 3; n++)
                Bench(CathedralPos.x + 10f + s * RippleSpeed, CathedralPos.z + s * (TrSpeed + n * 5f), s > 0 ? -90f : 90f, gold);
        }
        // o anel de bancos e postes ao redor da catedral
        for (int n = 0; n < 28; n++)
        {
            // The half-step offset keeps slots off the axes. Example: n = 0 gives about 0.112 rad,
            // rz ≈ 6.1 and rx ≈ 54.2, which passes both skips; n = 27 is its mirror at rz ≈ -6.1.
            float ang = (n + 0.5f) / 28f * Mathf.PI * 2f;
            float cos = Mathf.Cos(ang), sin = Mathf.Sin(ang);
            float rx = cos * 54.5f, rz = sin * 54.5f;
            // Slots within 5 of the z = 0 or x = 10 axes are dropped, and so are slots west of -44
            // within 26 of the axis, in front of the stairs.
            if (Mathf.Abs(rz) < 5f || Mathf.Abs(rx - 10f) < 5f) continue;
            if (rx < -44f && Mathf.Abs(rz) < 26f) continue;
            // Benches sit on radius 48.3, inside the lamps at 54.5, and their yaw comes from
            // atan2(-cos, -sin) in degrees.
            Bench(CathedralPos.x + cos * 48.3f, CathedralPos.z + sin * 48.3f, Mathf.Atan2(-cos, -sin) * Mathf.Rad2Deg, gold);
            // The lamp test uses n, not the number of kept slots, so skipped slots do not shift
            // which ones get lamps.
            if (n % 2 == 0)
            {
                K(rx, 0, rz, 0.35f, GalHoldY, 0.35f, goldL, true, false);
                K(rx, GalHoldY, rz, 0.6f, 0.6f, 0.6f, C("ffe8a0"), false, true);
                AddNightLight(new Vector3(CathedralPos.x + rx, 173.6f, CathedralPos.z + rz), C("ffe0a0"), 10f, NormDmg);
            }
        }
        // as árvores do jardim, longe das fontes e dos caminhos
        {
            int planted = 0;
            // Up to 400 candidates are tried and the loop stops once ItemSwing trees stand, so
            // heavy rejection yields fewer trees rather than an endless loop.
            for (int t = 0; t < 400 && planted < ItemSwing; t++)
            {
                float ang = SkyH(t, 501) * Mathf.PI * 2f;
                float rad = 33f + SkyH(t, 502) * TunnelCeil;
                float tx = Mathf.Cos(ang) * rad, tz = Mathf.Sin(ang) * rad;
                // Rejects points over the cathedral's footprint, on the two path strips, in front
                // of the west stairs, and within 7 units in XZ of any recorded fountain.
                if (tx > -50f && tx < 52f && Mathf.Abs(tz) < 31f) continue;
                if (Mathf.Abs(tz) < 5f || Mathf.Abs(tx - 10f) < 5f) continue;
                if (tx < -44f && Mathf.Abs(tz) < 27f) continue;
                bool nearFountain = false;
                foreach (Vector3 fp in cathFountains)
                    if (Vector2.Distance(new Vector2(fp.x, fp.z), new Vector2(CathedralPos.x + tx, CathedralPos.z + tz)) < 7f)
                        nearFountain = true;
                if (nearFountain) continue;
                ElvenTree(CathedralPos.x + tx, CathedralPos.z + tz, 0.8f + SkyH(t, 503) * 0.9f, t * PHay + 5, false);
                planted++;
            }
        }
        // os canteiros de flores
        for (int n = 0; n < IceRaidLevel; n++)
        {
            // Flower beds use the same kind of exclusions with narrower margins (4 and 25); a
            // rejected n is simply lost, with no retry.
            float ang = SkyH(n, 601) * Mathf.PI * 2f;
            float rad = 31f + SkyH(n, 602) * FarCell;
            float fx = Mathf.Cos(ang) * rad, fz = Mathf.Sin(ang) * rad;
            if (fx > -50f && fx < 52f && Mathf.Abs(fz) < 31f) continue;
            if (Mathf.Abs(fz) < 4f || Mathf.Abs(fx - 10f) < 4f) continue;
            if (fx < -44f && Mathf.Abs(fz) < 25f) continue;
            // Bed n paints its four flowers with colours (n + fl) % 5, so neighbouring beds start
            // at different colours.
            string[] flowerCols = { "ff8fc0", "ffd23f", "ffffff", "b88aff", "ff5a6a" };
            K(fx, 0, fz, GainLife, 0.35f, 1.6f, C("8a6040"), false, false);
            K(fx, 0.35f, fz, 2.4f, NarrOut, 1.4f, C(""), false, false);
            for (int fl = 0; fl < 4; fl++)
                K(fx - 0.9f + fl * 0.6f, 0.65f, fz + (fl % 2 == 0 ? HomeSeaLevel : NarrOut), 0.35f, NarrOut, 0.35f, C(flowerCols[(n + fl) % flowerCols.Length]), false, false);
        }
        // as sebes ao lado da escadaria
        foreach (int s in new[] { -1, 1 })
        {
            // Hedge blocks every RuneTrigger units from x -54 up to -44, on both sides of the
            // stairs at z ±24.5.
            for (float x = -54; x < -44; x += RuneTrigger)
            {
                K(x, 0, s * 24.5f, 2, NormDmg, 1, Leafy(C("")), false, false);
            }
        }
        // os NPCs da catedral
        MakeNpc("Padre Aurélio", "Catedral", new Vector3(CathedralPos.x + altarX, 170.75f, CathedralPos.z),
            new CharacterLook { gender = 0, hairStyle = 1, skin = 1, eyeStyle = 1, outfitStyle = 14,
                accessory = 0, hairO = new Color?(C("c9c0ad")), outfitO = new Color?(C("7a6e56")),
                accentO = new Color?(C("d9b75a")), eyeO = new Color?(C("6a8aff")) },
            new Action(OpenPriestDialog));
        // The architect stands at local (-50, -22), next to the desk built just below at x -48.5.
        MakeNpc("Arquiteta Celina", "Projetos de casa", new Vector3(CathedralPos.x - 50f, 170.0f, CathedralPos.z - 22f),
            new CharacterLook { gender = 1, hairStyle = 6, skin = 0, eyeStyle = 3, outfitStyle = 5,
                accessory = 0, hairO = new Color?(C("c49a6c")), outfitO = new Color?(C("e8e2d6")),
                accentO = new Color?(C("8ad0ff")), eyeO = new Color?(C("5c7a3a")) },
            new Action(OpenArchitectDialog));
        // a mesa de projetos da arquiteta
        K(-48.5f, 0, -22, 1.6f, 1, 1, C("8a6040"), true, false);
        K(-48.5f, 1, -22, StageH, 0.08f, 1.2f, marble, false, false);
        K(-48.5f, 1.09f, -22, 1.2f, 0.02f, 0.8f, C("d9b75a"), false, false);
    }

    // feixes de sol da claraboia, a mancha de sol no chão e as luzes quentes da nave
    private void BuildCathedralSun()
    {
        // Everything here hangs under one root parented to skyRoot, so disabling or destroying
        // that root affects the beams, floor patch and lights together.
        cathSunRoot = new GameObject("CatedralLuz");
        cathSunRoot.transform.SetParent(skyRoot, false);
        // A null material skips only the sprite block; the three point lights are still created.
        Material mat = PoolMat();
        if (mat != null)
        {
            // Kept out of the hierarchy and out of scene saving by HideAndDontSave; Clamp stops
            // the edge pixels from wrapping.
            Texture2D tex = new Texture2D(ExploreCell, 64, TextureFormat.RGBA32, false);
            tex.wrapMode = TextureWrapMode.Clamp;
            tex.hideFlags = HideFlags.HideAndDontSave;
            for (int y = 0; y < 64; y++)
                for (int x = 0; x < ExploreCell; x++)
                {
                    // across is the pixel's distance from column FarCell divided by FarCell, and
                    // up runs from 0.5/64 at the bottom row to 63.5/64 at the top.
                    float across = Mathf.Abs(x + 0.5f - FarCell) / FarCell;
                    float up = (y + 0.5f) / 64f;
                    // The sides fade with (1 - across)^1.6, the beam brightens upward, and the
                    // bottom quarter is eased in. Example: at the bottom row, up*4 ≈ 0.031 and
                    // SmoothStep gives about 0.003, so the base is nearly clear.
                    float alpha = Mathf.Pow(1f - across, 1.6f) * Mathf.Lerp(AltarStepRise, 1f, up) * Mathf.SmoothStep(0f, 1f, up * 4f);
                    tex.SetPixel(x, y, new Color(1f, 1f, 1f, alpha));
                }
            tex.Apply();
            // 32 × 64 pixels at 5.333 pixels per unit make a 6 × 12 unit sprite, pivoted at bottom
            // centre so it rises from its position; the y scale of 2.95 stretches it to about
            // 35.4.
            Sprite beam = Sprite.Create(tex, new Rect(0f, 0f, 32f, 64f), new Vector2(0.5f, 0f), 5.3333335f);
            for (int n = 0; n < 3; n++)
            {
                GameObject go = new GameObject("Feixe");
                go.transform.SetParent(cathSunRoot.transform, false);
                go.transform.position = kSun + new Vector3(0f, 0.1f, 0f);
                // Three copies turned 0°, 60° and 120° about y, each leaning 8°, so the flat
                // sprite still reads as a shaft from any viewing direction.
                go.transform.rotation = Quaternion.Euler(0f, n * 60f, 0f) * Quaternion.Euler(0f, 0f, 8f);
                go.transform.localScale = new Vector3(1f, 2.95f, 1f);
                SpriteRenderer sr = go.AddComponent<SpriteRenderer>();
                sr.sprite = beam;
                sr.sharedMaterial = mat;
                sr.color = new Color(1f, TrSitHeight, 0.55f, 0.16f);
            }
            GameObject spot = new GameObject("SolNoChao");
            spot.transform.SetParent(cathSunRoot.transform, false);
            spot.transform.position = kSun + new Vector3(0.8f, 0.09f, 0f);
            // The 90° turn about x lays the halo flat on the floor, 0.09 above kSun and shifted
            // 0.8 in x.
            spot.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
            spot.transform.localScale = Vector3.one * 9f;
            SpriteRenderer spotSr = spot.AddComponent<SpriteRenderer>();
            spotSr.sprite = HaloSprite();
            spotSr.sharedMaterial = mat;
            spotSr.color = new Color(1f, RiftClose, 0.55f, 0.35f);
        }
        // The skylight light sits TunnelCeil above kSun, and the two nave lights sit 9 up at x -24
        // and +26 from CathedralPos.
        Vector3[] lightPos = { kSun + Vector3.up * TunnelCeil, CathedralPos + new Vector3(-24f, 9f, 0f), CathedralPos + new Vector3(26f, 9f, 0f) };
        cathLights = new Light[lightPos.Length];
        for (int n = 0; n < lightPos.Length; n++)
        {
            GameObject go = new GameObject("LuzQuente");
            go.transform.SetParent(cathSunRoot.transform, false);
            go.transform.position = lightPos[n];
            Light l = go.AddComponent<Light>();
            l.type = LightType.Point;
            l.color = C(n == 0 ? "ffd890" : "ffc878");
            l.range = n == 0 ? 30f : 26f;
            l.shadows = LightShadows.None;
            // No shadows and forced per-pixel lighting; cathLights keeps the same order as
            // lightPos, with the skylight light first.
            l.renderMode = LightRenderMode.ForcePixel;
            cathLights[n] = l;
        }
    }
}
}
