/*
 * Builds the game-hall plaza under a pivot hung from skyRoot. The pieces are a checkered floor
 * with gold grid lines, curbs with gaps, gate posts with bunting along the edges, an entrance
 * avenue and arch on the west side, and a central fountain ringed by columns and benches.
 * BuildGameHall is the only entry point: it calls GlReset, creates glRoot and then runs the area
 * builders in a fixed order. Pieces parented straight to glRoot, such as the fountain effect and
 * the spinning star, need that pivot to exist first. Animated pieces get Spinner or HallMarquee
 * components, and benches add entries to the shared seats list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        static Color GlModeCol(int i)
        {
            // Mathf.Abs before the modulo lets negative indices wrap as well. With five modes, i =
            // -7 picks index 2. The chosen mode's color is returned with alpha forced to 1.
            var m = HallModes.All[Mathf.Abs(i) % HallModes.All.Length];
            return new Color(m.color.r, m.color.g, m.color.b, 1f);
        }

        void BuildGameHall()
        {
            // Everything hangs below skyRoot through glRoot, so without skyRoot the whole hall is
            // skipped.
            if (skyRoot == null) return;
            GlReset();
            // Several later calls repeat this offset as literals: corner lights at 60 + x and -178
            // + z, and the fountain effect at (60, 170, -178). Moving the pivot means updating
            // those numbers too.
            glRoot = VoxelFactory.Pivot(skyRoot, new Vector3(60f, 170f, -178f), "PracaDoSalao");
            GlBuildFloor();
            GlBuildEntrance();
            GlBuildFountain();
            GlBuildPortal();
            // The sub-builders share glRoot and, in the fountain's case, the seats list.
            GlBuildDance(); GlBuildLounge(); GlBuildArcade();
            GlBuildPitch(); GlBuildTrampolines();
            GlBuildParkour();
        }

        void GlBuildFloor()
        {
            // The checker tiles and grid lines start at -H and cover 72 units in 6-unit steps, so
            // they meet the far edge only when GlHalf is 36.
            var creme = C("f2ead8"); var bege = C("ece6d8"); var dourado = C("d9b75a");
            // flags and fi are captured by GlBunting. flags stays null until it is assigned
            // further down, so GlBunting must not run before that point. fi keeps counting across
            // every bunting segment, so the colors carry on from one segment to the next.
            Color[] flags = null;
            int fi = 0;
            var goldB = C("e8c46a"); var curb = C("ece6d8"); var curbS = C("c8b38a");
            // Builds one curb from ca to cb along x (alongX) or z, sitting at fixedC on the other
            // axis. Each curb gets a base, a gold band at HouseFloorY and a bottom band 0.02
            // longer. Spans under 0.2 are dropped. With H = 36, GlCurb(true, -H, -H, -2.2f) gives
            // center v = -19.1 and length w = 33.8.
            void GlCurb(bool alongX, float fixedC, float ca, float cb)
            {
                if (cb - ca < 0.2f) return;
                float v = (ca + cb) * 0.5f, w = cb - ca;
                if (alongX)
                {
                    LB(v, 0f, fixedC, w, HouseFloorY, 0.8f, curb, true, false);
                    LB(v, HouseFloorY, fixedC, w, 0.08f, 0.9f, goldB, false, false);
                    LB(v, 0f, fixedC, w + 0.02f, 0.08f, 0.9f, curbS, false, false);
                }
                else
                {
                    LB(fixedC, 0f, v, 0.8f, HouseFloorY, w, curb, true, false);
                    LB(fixedC, HouseFloorY, v, 0.9f, 0.08f, w, goldB, false, false);
                    LB(fixedC, 0f, v, 0.9f, 0.08f, w + 0.02f, curbS, false, false);
                }
            }
            // Pennants go at q = k/11 along the segment for k from 1 while below PTile. Height
            // sags by a sine, so q = 0.5 gives 4.45 - 0.9 = 3.55. xAlong is true when the segment
            // runs along x by more than 0.5, and it swaps the thin and wide dimensions.
            void GlBunting(Vector2 pa, Vector2 pb)   // bandeirolas no beiral
            {
                for (int k = 1; k < PTile; k++)
                {
                    float q = k / 11f;
                    Vector2 pe = Vector2.Lerp(pa, pb, q);
                    float ht = 4.45f - Mathf.Sin(q * Mathf.PI) * 0.9f;
                    bool xAlong = Mathf.Abs(pb.x - pa.x) > 0.5f;
                    LB(pe.x, ht - 0.02f, pe.y, xAlong ? 1.12f : 0.03f, 0.03f, xAlong ? 0.03f : 1.12f,
                       C("8a6040"), false, false);
                    // The modulo cycles through the flag palette indefinitely however many
                    // pennants are placed.
                    Color flag = flags[fi++ % flags.Length];
                    LB(pe.x, ht - 0.4f, pe.y, xAlong ? HouseFloorY : 0.04f, 0.38f, xAlong ? 0.04f : HouseFloorY,
                       flag, false, false);
                    LB(pe.x, ht - 0.52f, pe.y, xAlong ? 0.16f : 0.04f, 0.12f, xAlong ? 0.04f : 0.16f,
                       flag, false, false);
                }
            }
            float H = GlHalf;
            // chão xadrez 12x12
            for (int gx = 0; gx < 12; gx++)
                for (int gz = 0; gz < 12; gz++)
                    LB(-H + 3f + gx * 6f, 0f, -H + 3f + gz * 6f, 6f, 0.04f, 6f,
                       ((gx + gz) & 1) == 0 ? creme : bege, false, false);
            // Thirteen lines per direction, at 6-unit spacing, include both edges. The two sets
            // differ in height (0.045 vs 0.046), so crossing lines do not share the same top
            // surface.
            for (int i = 0; i <= 12; i++)
            {
                float c = -H + i * 6f;
                LB(c, 0f, 0f, 0.1f, 0.045f, 2f * H, dourado, false, false);
                LB(0f, 0f, c, 2f * H, 0.046f, 0.1f, dourado, false, false);
            }
            // meios-fios da praça (com aberturas)
            GlCurb(true, -H, -H, -2.2f); GlCurb(true, -H, RuneTrigger, H);
            GlCurb(true, H, -H, -2.2f); GlCurb(true, H, RuneTrigger, H);
            GlCurb(false, H, -H, H); GlCurb(false, -H, -H, -6.5f); GlCurb(false, -H, TrRibWide, H);
            // portais de cada salão
            var ents = new List<Vector2>();
            // Gates sit every 12 units: 7 on each z edge, corners included, plus 5 interior ones
            // on each x edge. That makes 24, and corners are added only once.
            for (int s = 0; s <= 6; s++)
            {
                float c = -H + s * 12f;
                ents.Add(new Vector2(c, -H)); ents.Add(new Vector2(c, H));
                if (s > 0 && s < 6) { ents.Add(new Vector2(-H, c)); ents.Add(new Vector2(H, c)); }
            }
            // This assignment must come before the GlBunting calls below, which index into flags.
            flags = new[] { C("ff5ad0"), C("5ae8ff"), C(""), C(""), C(""), C("") };
            // Gates on the x = -H edge within 7 of z = 0 are skipped so the entrance stays open.
            // With H = 36 that is only the one at z = 0, and the corners at z = ±36 remain.
            foreach (var e in ents)
                if (!(Mathf.Abs(e.x + H) < 0.1f && Mathf.Abs(e.y) < 7f))
                {
                    LB(e.x, 0f, e.y, RollTime, NarrIn, RollTime, curbS, true, false);
                    LB(e.x, NarrIn, e.y, 0.32f, 4.1f, 0.32f, C("f8f4ec"), true, false);
                    for (int k = 0; k < 3; k++) LB(e.x, 1.2f + k * 1.1f, e.y, 0.38f, 0.08f, 0.38f, dourado, false, false);
                    LB(e.x, 4.55f, e.y, 0.6f, 0.12f, 0.6f, goldB, false, false);
                    LB(e.x, 4.67f, e.y, 0.44f, 0.5f, 0.44f, Color.white, false, true);
                    LB(e.x, 5.17f, e.y, 0.56f, 0.1f, 0.56f, goldB, false, false);
                    LB(e.x, 5.27f, e.y, 0.18f, NarrOut, 0.18f, C("c8389e"), false, true);   // selo rosa do arco
                }
            // Restarts the color cycle so the first pennant uses flags[0].
            fi = 0;
            for (int i = 0; i < 6; i++)
            {
                float c0 = -H + i * 12f, c1 = c0 + 12f;
                GlBunting(new Vector2(c0, -H), new Vector2(c1, -H));
                GlBunting(new Vector2(c0, H), new Vector2(c1, H));
                GlBunting(new Vector2(H, c0), new Vector2(H, c1));
                // On the west edge, any 12-unit segment overlapping -7..7 in z gets no bunting.
                // With H = 36 that is the segment from -12 to 0 and the one from 0 to 12.
                if (!(c0 < 7f && c1 > -7f)) GlBunting(new Vector2(-H, c0), new Vector2(-H, c1));
            }
            // luminárias nos cantos da praça
            foreach (var cp in new[] { new Vector2(-H, -H), new Vector2(H, -H), new Vector2(-H, H), new Vector2(H, H) })
                AddNightLight(new Vector3(60f + cp.x, 174.9f, -178f + cp.y), C("ffe0a0"), 11f, 1.1f);
        }

        // ----- portal e arco de entrada --------------------------------------
        void GlBuildEntrance()
        {
            var sun = C("d9b75a"); var goldB = C("e8c46a"); var pink = C("ff5ad0");
            var pinkD = C("a8287e"); var water = C("5ae8ff"); var rune = C("3a2860");
            var warm = C("");
            // The avenue runs from x = -54 to -36, outside the square's west edge when H is 36,
            // and is centered at acx = -45 with length 18.
            float ax0 = -54f, ax1 = -36f;
            float acx = (ax0 + ax1) * 0.5f;
            LB(acx, 0f, 0f, ax1 - ax0, 0.04f, 6.4f, Color.white, false, false);
            LB(acx, 0f, 0f, ax1 - ax0, 0.055f, 3.2f, pinkD, false, false);
            LB(acx, 0f, -KPersp, ax1 - ax0, 0.06f, 0.18f, sun, false, false);
            LB(acx, 0f, KPersp, ax1 - ax0, 0.06f, 0.18f, sun, false, false);
            // Floor markers start 1.5 in from ax0 and repeat every 2.4, stopping before 0.5 short
            // of ax1.
            for (float q = ax0 + 1.5f; q < ax1 - 0.5f; q += 2.4f)
                LB(q, 0f, 0f, 0.5f, 0.065f, 0.5f,
                   ((int)(q * 10f) & 1) == 0 ? water : Color.white, false, true);
            // Posts stand at q = -51, -45 and -39, one on each side at z = ±RippleSpeed. The
            // negative side takes the pink cap and the positive side the water cap.
            for (float q = ax0 + 3f; q < ax1 - 1f; q += 6f)
                foreach (float side in new[] { -1f, 1f })
                {
                    LB(q, 0f, side * RippleSpeed, 0.5f, NarrOut, 0.5f, Color.white, true, false);
                    LB(q, NarrOut, side * RippleSpeed, 0.22f, KPersp + 1.5f, 0.22f, sun, true, false);
                    LB(q, KPersp + 1.8f, side * RippleSpeed, 0.42f, 0.42f, 0.42f,
                       side < 0 ? pink : water, false, true);
                    LB(q, KPersp + 2.22f, side * RippleSpeed, 0.5f, 0.08f, 0.5f, goldB, false, false);
                }
            // The 60f + ax0 term puts the avenue's start into the same frame as the 60 + x light
            // positions.
            var dock = new GFr(60f + ax0 + 1.4f, -183.2f, new Vector2(-1f, 0f));
            FB(dock, 0f, 0f, 0f, 0.3f, 2.4f, 0.3f, Color.white, true, false);   // pés gesso
            FB(dock, 0f, 2f, 0f, GalHoldY, 1.2f, 0.16f, rune, false, false);     // fuste básica obsidiana
            FB(dock, 0f, 1.96f, 0f, 3.56f, 0.06f, 0.2f, goldB, false, false);    // faixas de beiral
            FB(dock, 0f, 3.2f, 0f, 3.56f, 0.06f, 0.2f, goldB, false, false);
            GlSign(dock, "GAME HALL", 0f, 2.32f, TrSitBack, 0.1f, C("ffe8a0"));   // placa
            FB(dock, 1.5f, 2.5f, TrSitBack, 0.26f, 0.12f, 0.04f, pink, false, true);   // seta rosa
            FB(dock, 1.68f, 2.45f, TrSitBack, 0.12f, 0.22f, 0.04f, pink, false, true);
            var plz = new GFr(SvmFogCell, -178f, new Vector2(-1f, 0f));
            foreach (float s in new[] { -1f, 1f })
            {
                // The two pillars mirror at bz = ±6.4. Side s picks the accent color: pink for
                // negative, water for positive.
                float bz = s * 6.4f;
                FB(plz, bz, 0f, 0f, 1.9f, 0.5f, 1.9f, sun, true, false);       // plinto
                FB(plz, bz, 0.5f, 0f, 1.5f, 6.6f, 1.5f, warm, true, false);    // fuste
                // Bands sit at 1.3, 2.8, 4.3 and 5.8. Even k uses plain gold, and odd k uses the
                // side color with the last flag set.
                for (int k = 0; k < 4; k++)
                    FB(plz, bz, 1.3f + k * 1.5f, 0f, 1.6f, 0.12f, 1.6f, k % 2 == 0 ? goldB : s < 0 ? pink : water, false, k % 2 == 1);
                FB(plz, bz, 7.1f, 0f, 1.9f, 0.3f, 1.9f, goldB, false, false);  // capitel
                FB(plz, bz, 7.4f, 0f, 0.9f, 0.9f, 0.9f, s < 0 ? pink : water, false, true);  // cubo pulsante
                FB(plz, bz, 8.3f, 0f, 0.3f, 0.5f, 0.3f, goldB, false, false);  // pináculo
            }
            FB(plz, 0f, 6.2f, 0f, 11.4f, 1.6f, 0.9f, rune, false, false);      // viga-placa obsidiana
            FB(plz, 0f, 6.1f, 0f, 11.6f, 0.12f, 1f, goldB, false, false);      // faixas de beiral
            FB(plz, 0f, 7.8f, 0f, 11.6f, 0.12f, 1f, goldB, false, false);
            GlSign(plz, "GAME HALL", 0f, 6.5f, -0.48f, 0.2f, C("ffe8a0"));     // viga é 0.9: a placa fica pra fora do centro-linha
            // A second sign on a frame facing +x gives the beam text on both faces.
            GlSign(new GFr(SvmFogCell, -178f, new Vector2(1f, 0f)),
                   "GAME HALL", 0f, 6.5f, -0.48f, 0.2f, C("ffe8a0"));
            {
                var bulbs = new List<GameObject>();
                var arch = FPivot(plz, "ArcoDaEntrada");
                // Two rows of bulbs at heights 7.72 and 6.18 start at bx = -5.5 and step 0.5. The
                // lower row's q % 3 color order is shifted by one, so at q = 0 the top bulb is
                // pink and the bottom one sun.
                for (int q = 0; q <= PObsidian; q++)
                {
                    float bx = -5.5f + q * 0.5f;
                    bulbs.Add(VoxelFactory.Cube(arch,
                        new Vector3(bx, 7.72f, -0.5f),
                        new Vector3(0.15f, 0.15f, 0.07f),
                        q % 3 == 0 ? pink : q % 3 == 1 ? sun : water, true, false, false, "Lampada"));
                    bulbs.Add(VoxelFactory.Cube(arch,
                        new Vector3(bx, 6.18f, -0.5f),
                        new Vector3(0.15f, 0.15f, 0.07f),
                        q % 3 == 2 ? pink : q % 3 == 0 ? sun : water, true, false, false, "Lampada"));
                }
                // The marquee is attached only after every bulb exists, so it receives the full
                // array in creation order: top bulb, then bottom bulb, for each q.
                arch.gameObject.AddComponent<HallMarquee>().bulbs = bulbs.ToArray(); // marquee de lâmpadas (HallMarquee)
                // dado suspenso girando acima do arco
                var chase = VoxelFactory.Pivot(arch, new Vector3(0f, 8.6f, 0f), "DadoDoArco");
                GhDie(chase, RollTime);
                var sp = chase.gameObject.AddComponent<Spinner>();
                // The die pivot is 8.6 above the arch. Spinner rotates it on all three axes and
                // bobs it 0.15 at speed 1.6.
                sp.speed = new Vector3(20f, 50f, TunnelCeil); sp.bobAmount = 0.15f; sp.bobSpeed = 1.6f;
                AddNightLight(plz.W(0f, KDrumZ, -1.2f), Color.white, 12f, 1.1f);
            }
        }

        void GlBuildFountain()
        {
            var stone = C(""); var bege = C("e2d6be");
            var acX = C("e8c46a");
            var palCore = C(""); var pink = C("ff5ad0"); var turq = C("5ae8ff");
            // cx, cz match the pivot's plaza center. The SB calls below take coordinates offset by
            // them, while the LB calls in GlBuildFloor use plaza-local values.
            float cx = 60f, cz = -178f;
            {
                RingBoxes(cx, cz, 7.6f, 44, 1f, 0f, 0.05f, pink, false, false, -999f, 0f, turq);                    // anel rosa-ciano
                RingBoxes(cx, cz, 9f, 56, RollTime, 0f, 0.052f, acX, false, false, -999f, 0f, null);               // anel âmbar
                RingBoxes(cx, cz, 13.6f, CommTitleMaxC, 0.55f, 0f, 0.05f, C(""), false, false, -999f, 0f, acX);   // anel externo com contas douradas
                // Sixteen rays sit 22.5° apart and alternate pink and turq. Along each ray, blocks
                // go from rr = 10.2 in 0.7 steps while under 13, and their width lerps from 0.8
                // toward AltarStepRise.
                for (int k = 0; k < 16; k++)                                        // raios rosa/ciano
                {
                    float a = k * Mathf.PI / 8f;
                    var cl = k % 2 == 0 ? pink : turq;
                    for (float rr = 10.2f; rr < 13f; rr += 0.7f)
                    {
                        float w = Mathf.Lerp(0.8f, AltarStepRise, (rr - 10.2f) / 2.8f);
                        SB(cx + Mathf.Cos(a) * rr, 0f, cz + Mathf.Sin(a) * rr, w, 0.05f, w, cl, false, false);
                    }
                }
                // 30 colunas, marca a cada 5
                for (int k = 0; k < AscMax; k++)
                {
                    float a = k * Mathf.PI * 2f / 30f;
                    float px = cx + Mathf.Cos(a) * SvReach, pz = cz + Mathf.Sin(a) * SvReach;
                    SB(px, 0f, pz, 1.35f, .95f, 1.35f, k % 2 == 0 ? stone : bege, true, false);
                    SB(px, .95f, pz, 1.5f, .14f, 1.5f, acX, false, false);
                    if (k % 5 == 0) SB(cx + Mathf.Cos(a) * 6.32f, .35f, cz + Mathf.Sin(a) * 6.32f,
                        .08f, .3f, .3f, k % 10 == 0 ? pink : turq, false, true);   // notches de mosaico
                }
                // Only grid points inside radius 4.9 (4.9² = 24.01) get tiles. C# % keeps the
                // sign, so for negative x + z only exact multiples of 3 give 0 and turn pink. x =
                // z = 0 gives 0, which is pink.
                for (float z = -QdHold; z <= QdHold; z += 1.6f)
                    for (float x = -QdHold; x <= QdHold; x += 1.6f)
                        if (x * x + z * z < 24.01f)
                            SB(cx + x, 0f, cz + z, 1.6f, .32f, 1.6f, (int)((x + z) * 10) % 3 == 0 ? pink : turq, false, false);  // diamantes no chão
                // Eight posts at radius 0.9 frame the central plinth.
                for (int k = 0; k < 8; k++)
                {
                    float a = k * Mathf.PI / 4f;
                    SB(cx + Mathf.Cos(a) * 0.9f, 0f, cz + Mathf.Sin(a) * 0.9f, 0.9f, 2.4f, 0.9f, bege, true, false);
                }
                SB(cx, 0f, cz, 1.5f, 2.4f, 1.5f, stone, true, false);   // plinto
                // Stems sit on a 2.3 radius with alternating colors.
                for (int k = 0; k < PEmber; k++)
                {
                    float a = k * Mathf.PI * 2f / AltarTopR;
                    SB(cx + Mathf.Cos(a) * 2.3f, 2.4f, cz + Mathf.Sin(a) * 2.3f,
                       .95f, NarrIn, .95f, k % 2 == 0 ? C("ff8ae0") : C("8af0ff"), false, false);    // caules rosa-ciano claros
                }
                SB(cx, 2.4f, cz, 3.8f, 0.3f, 3.8f, bege, false, false);                                       // cap topo
                SB(cx, 2.85f, cz, 0.8f, 1.6f, 0.8f, stone, false, false);                                     // pedestal
                // Four gold blocks at radius 0.6 step up by 0.4 on odd k.
                for (int k = 0; k < 4; k++)
                {
                    float a = k * Mathf.PI * 0.5f;
                    SB(cx + Mathf.Cos(a) * .6f, RippleSpeed + (k % 2) * .4f, cz + Mathf.Sin(a) * .6f,
                       .55f, .14f, .55f, acX, false, false);
                }
                SB(cx, 4.45f, cz, 1.6f, AltarStepRise, 1.6f, acX, false, false);                          // orbe
                SB(cx, 4.7f, cz, .6f, .6f, .6f, palCore, false, true);                                        // núcleo luminoso
                FountainFx.BuildSmall(glRoot, new Vector3(cx, 170f, cz));
                // estrela girando acima da fonte
                var emb = VoxelFactory.Pivot(glRoot, new Vector3(0f, 5.9f, 0f), "EstrelaDaFonte");
                // A cube tilted 45° is crossed by two flat bars, one along x and one along z.
                VoxelFactory.Cube(emb, Vector3.zero, Vector3.one * 0.55f, C("ffe0f8"), true, false, false, "v")
                    .transform.localRotation = Quaternion.Euler(45f, 0f, 45f);
                VoxelFactory.Cube(emb, Vector3.zero, new Vector3(.9f, .12f, .12f), pink, true, false, false, "v");
                VoxelFactory.Cube(emb, Vector3.zero, new Vector3(.12f, .12f, .9f), turq, true, false, false, "v");
                var sp = emb.gameObject.AddComponent<Spinner>();
                sp.speed = new Vector3(0f, 70f, 0f); sp.bobAmount = .2f; sp.bobSpeed = 1.4f;
                AddNightLight(new Vector3(cx, 175.2f, cz), C(""), 12f, 1f);
                // Benches are tried at 22.5° + 45°·i. Angles with |cos| > 0.7 are skipped (22.5°,
                // 157.5°, 202.5°, 337.5°), which leaves four benches at 67.5°, 112.5°, 247.5° and
                // 292.5°.
                for (int i = 0; i < 8; i++)
                {
                    // bancos ao redor da fonte
                    float a = (i * 45f + 22.5f) * Mathf.Deg2Rad;
                    var az = new Vector2(Mathf.Cos(a), Mathf.Sin(a));
                    if (az.x > 0.7f || az.x < -0.7f) continue;
                    // Each bench sits 11.3 from the center. For i = 1, az ≈ (0.383, 0.924), giving
                    // bp ≈ (64.33, -167.56).
                    var bp = new Vector2(cx, cz) + az * 11.3f;
                    SB(bp.x, 0f, bp.y, 1.5f, 0.42f, 1.5f, C("ece6d8"), true, false);
                    SB(bp.x, 0.42f, bp.y, 1.56f, 0.06f, 1.56f, i % 2 == 0 ? C("ff5ad0") : C("5ae8ff"), false, false);
                    // The seat height of 170.02 matches the pivot's y of 170. Yaw is atan2(x, z)
                    // in degrees, so i = 1 gives 22.5°.
                    seats.Add(new Seat { pos = new Vector3(bp.x, 170.02f, bp.y), yaw = Mathf.Atan2(az.x, az.y) * Mathf.Rad2Deg, height = .5f, label = "Sentar no banco" });
                }
            }
        }
    }
}
