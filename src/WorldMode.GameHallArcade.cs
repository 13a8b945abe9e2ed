/*
 * Builds the sky game hall's scenery and animates it each frame: an arcade row with a ranking
 * board, a pitch with goals and ball, three trampolines, and a parkour course that ends at a bell
 * tower. The builders register interactables (arcade cabinets, ranking, bell), add pads to glPads,
 * and store goal, ball, start and bell positions for the runtime code to read. Everything is
 * placed around the hall origin at world x 60, z -178, and the sky floor sits at y 170. GlReset
 * empties those lists and references. UpdateGameLobby ticks the beat, pads, ball, parkour and bell
 * only while the player is alive in the sky, no load is running, and the player is within 120 m of
 * the origin.
 */
using Unity.Netcode;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>Modo Mundo — salão de jogos no céu: fliperamas, campo, camas elásticas e parkour até o sino.</summary>
    public partial class WorldMode
    {
        // ========================================================
        //  FLIPERAMAS — uma máquina por modo do Salão, marquise com
        //  letreiro e quadro de ranking ao lado.
        // ========================================================

        /// <summary>FLIPERAMAS + quadro de RANKING. Cada fliperama é um gabinete
        /// voxel na cor do modo; os modos disponíveis mostram o emblema na tela.</summary>
        void GlBuildArcade()
        {
            var gold = C("e8c46a");
            var panelC = C("1c1430");

            // One cabinet is built per entry in HallModes.All. The same count also sets the width
            // of the marquee, its trims and the spacing of the side columns.
            int nM = HallModes.All.Length;
            // mX0 is the first cabinet's local x and mStep is the spacing between cabinets. With
            // four modes, the cabinets stand at x 8, 11.3, 14.6 and 17.9.
            const float mX0 = 8f, mStep = 3.3f;
            // FAZ moves the row's frame along z, so the frame origin is at z -178 + 30.4 = -147.6.
            const float FAZ = 30.4f;

            // fileira de máquinas voltada para -Z
            GFr fz = new GFr(60f, -178f + FAZ, new Vector2(0f, -1f));
            // fzT is the parent for the mode icons added inside the loop.
            Transform fzT = FPivot(fz, "Fliperamas");

            // ── GABINETES: base + corpo + painel + tela + topo com letreiro ──
            for (int i = 0; i < nM; i++)
            {
                // This is the local x of cabinet i along the row.
                float fx = mX0 + i * mStep;
                HallModeInfo mi = HallModes.All[i];
                // Availability decides both the colours and whether the mode's icon is shown.
                // Every unavailable mode gets the same fallback colours.
                bool avail = HallModes.Available(mi.id);
                // dark is the mode colour at 55% brightness, for example (1, 0.5, 0) becomes
                // (0.55, 0.275, 0).
                Color dark = avail ? new Color(mi.color.r * 0.55f, mi.color.g * 0.55f,
                    mi.color.b * 0.55f, 1f) : C("4a3478");
                // glow moves each channel 35% of the way toward white, so a channel of 0.5 becomes
                // 0.675.
                Color glow = avail ? new Color(Mathf.Lerp(mi.color.r, 1f, 0.35f),
                    Mathf.Lerp(mi.color.g, 1f, 0.35f), Mathf.Lerp(mi.color.b, 1f, 0.35f), 1f) : C("");
                // The parts are stacked from y 0 up to the gold trim at 2.87. Parts drawn in the
                // glow colour pass true as the last flag, and the structural parts pass false.
                FB(fz, fx,  0f,    0.2f, 1.4f, 0.12f, 1.30f, panelC, true,  false);
                FB(fz, fx,  0.12f, NarrOut, 1.30f, 1.00f, 1.00f, dark,   true,  false);
                FB(fz, fx,  1.12f, -0.12f, 1.30f, 0.14f, 0.50f, C(""),  true,  false);
                FB(fz, fx,  1.12f, 0.35f, 1.30f, 1.25f, 0.80f, dark,   true,  false);
                FB(fz, fx,  1.30f,-0.05f, 1.14f, 0.92f, 0.04f, C("14101e"),  false, false);
                FB(fz, fx,  1.38f,-0.07f, 0.98f, 0.76f, 0.03f, glow,   false, true);
                FB(fz, fx,  2.37f, AltarStepRise, 1.36f, 0.50f, 1.00f, C(""),  false, false);
                FB(fz, fx,  2.42f,-0.26f, 1.26f, 0.40f, 0.03f, glow,   false, true);
                FB(fz, fx,  2.87f, AltarStepRise, 1.40f, 0.06f, 1.04f, gold,   false, false);

                // faixas de neon laterais
                foreach (float sx in new[] { -0.66f, 0.66f })
                    FB(fz, fx + sx, 0.12f, 0.2f, 0.04f, HeroDmg, 1.32f, glow, false, true);
                FB(fz, fx - 0.32f, 1.26f, -0.18f, 0.05f, 0.18f, 0.05f, C("3a3446"), false, false);
                FB(fz, fx - 0.32f, 1.44f, -0.18f, 0.12f, 0.12f, 0.12f, C(""), false, true);

                // botões de neon
                for (int k = 0; k < 3; k++)
                {
                    // The three buttons sit at x offsets 0.05, 0.22 and 0.39. k % 2 moves only the
                    // middle one (k = 1) back to z -0.14.
                    FB(fz, fx + 0.05f + k * 0.17f, 1.26f, -0.2f + (k % 2) * 0.06f,
                        0.1f, 0.04f, 0.1f,
                        k == 0 ? C("5ae8ff") : k == 1 ? C("") : C("ff5ad0"), false, true);
                }
                FB(fz, fx + 0.42f, RollTime, -0.21f, 0.14f, 0.2f, 0.02f, gold, false, false);

                // The icon is placed on the marquee at height 2.62. It receives index i, so it
                // matches this cabinet's mode.
                if (avail) GhIcon(fzT, new Vector3(fx, 2.62f, HomeSeaLevel), 0f, 0.42f, i);
                // o Fliperama é a ENTRADA do Salão de Jogos — toque pra entrar.
                interactables.Add(new Interactable {
                    pos = fz.W(fx, 0f, -1f), radius = 1.5f,
                    prompt = "Fliperama: abrir o Salão de Jogos",
                    available = () => inSky, use = EnterGameHall });
            }

            // mxid is the centre of the row. With four modes it is 8 + 3 × 3.3 × 0.5 = 12.95.
            float mxid = mX0 + (nM - 1) * mStep * 0.5f;
            // ── colunas laterais com luz no topo ──
            foreach (float side in new[] { -1f, 1f })
            {
                // The columns sit half the row's width plus 0.2 out from the centre. With four
                // modes that is 12.95 ± 6.8.
                FB(fz, mxid + side * (nM * mStep * 0.5f + 0.2f), 0f, 0.4f, NarrOut, GalHAx1, NarrOut, C("3a3446"), true, false);
                // The light cube starts at height GalHAx1, so it sits on top of its column.
                FB(fz, mxid + side * (nM * mStep * 0.5f + 0.2f), GalHAx1, 0.4f, 0.4f, 0.4f, 0.4f, C("ff5ad0"), false, true);
            }

            // ── MARQUISE + letreiro central ──
            FB(fz, mxid, GalHoldY, 0.4f, nM * mStep + 0.6f, NormDmg, 0.24f, panelC, false, false);
            // The two gold trims at 3.34 and 4.5 are 0.8 wider than the row and frame the sign at
            // 3.62.
            FB(fz, mxid, 3.34f, NarrOut, nM * mStep + 0.8f, 0.08f, GlBallR, gold, false, false);
            FB(fz, mxid, 4.5f, NarrOut, nM * mStep + 0.8f, 0.08f, GlBallR, gold, false, false);
            GlSign(fz, "ARCADE", mxid, 3.62f, 0.26f, 0.13f, C("5ae8ff"));
            // A single night light serves the whole row, placed at the marquee centre.
            AddNightLight(fz.W(mxid, 3.2f, GalHBx1), C(""), 12f, 1f);

            // ── QUADRO DE RANKING ──
            GFr rk = new GFr(90.5f, -161f, new Vector2(-1f, 0f));
            // The two posts stand at x ±1.9 of the ranking frame, one on each side of the board.
            foreach (float side in new[] { -1f, 1f })
                FB(rk, side * 1.9f, 0f, 0f, 0.26f, 3.2f, 0.26f, C(""), true, false);
            FB(rk, 0f, 0.9f, 0f, RippleSpeed, GainLife, 0.2f, C(""), true, false);
            FB(rk, 0f, 0.84f, -0.02f, 3.8f, 0.1f, 0.26f, gold, false, false);
            FB(rk, 0f, 3.5f, -0.02f, 3.8f, 0.1f, 0.26f, gold, false, false);
            GlSign(rk, "RANKING", 0f, 3f, -0.12f, 0.08f, C("ffe8a0"));
            // cinco linhas: medalha (as três primeiras acesas) + barra
            Color[] medal = { C(""), C("dfe6f0"), C("e0965a"), C(""), C("") };
            // Each row pairs a medal with a bar. The rows step down from y 2.55 by GlBallR per
            // rank.
            for (int r = 0; r < 5; r++)
            {
                float ry = 2.55f - r * GlBallR;
                // Only ranks 0 to 2 set the last flag, which lines up with the comment about the
                // first three medals being lit.
                FB(rk, -1.4f, ry, -0.12f, 0.24f, 0.24f, 0.04f, medal[r], false, r < 3);
                // Each lower rank's bar moves 0.05 to the right and loses AltarStepRise of width,
                // so the bars get shorter down the board.
                FB(rk, -0.2f + r * 0.05f, ry + 0.06f, -0.12f, 2f - r * AltarStepRise, 0.1f, 0.04f, C(""), false, false);
            }
            FB(rk, 0f, RippleSpeed, 0f, 1f, 0.22f, 0.24f, gold, false, false);
            // cz takes the values -1, 0 and 1, giving three crest pieces 0.38 apart. The middle
            // one is the tallest at 0.42.
            for (int cz = -1; cz <= 1; cz++)
                FB(rk, cz * 0.38f, 3.82f, 0f, 0.18f, cz == 0 ? 0.42f : NarrOut, 0.2f, gold, false, false);
            FB(rk, 0f, 4.28f, -0.02f, 0.14f, 0.14f, 0.14f, C("ff5ad0"), false, true);
            // The prompt sits 1.2 in front of the board and works only while inSky. Using it calls
            // GlShowRanking.
            interactables.Add(new Interactable {
                pos = rk.W(0f, 0f, -1.2f), radius = RuneTrigger,
                prompt = "Ver o ranking do Salão",
                available = () => inSky, use = GlShowRanking });
        }
        /// <summary>
        /// Lays out the pitch in local coordinates and stores glPitch, the goal centres and the
        /// ball's home in world coordinates for the runtime ball code.
        /// </summary>
        void GlBuildPitch()
        {
            // campo 22 × 18 m
            const float xa = 7f, xb = 29f, zc = -29f, zd = -11f;
            // With these bounds, xm = 18, zm = -20, W = 22 and D = 18.
            float xm = (xa + xb) * 0.5f, zm = (zc + zd) * 0.5f, W = xb - xa, D = zd - zc;
            // glPitch is inset 0.6 on every side and uses world coordinates: x starts at 67.6 with
            // width 20.8, and z starts at -206.4 with depth 16.8.
            glPitch = new Rect(60f + xa + 0.6f, -178f + zc + 0.6f, W - 1.2f, D - 1.2f);

            Color gA = C("5fb04a"), gB = C("6cc057"), line = C("f8f4ec");
            // faixas de grama alternadas
            for (int i = 0; i < PTile; i++)
                LB(xa + 1f + i * 2f, 0f, zm, 2f, 0.05f, D, i % 2 == 0 ? gA : gB);
            // linhas inscritas no tapete
            LB(xm, 0f, zc + 0.4f, W - 0.6f, 0.055f, 0.10f, line);
            // The lines at zc + 0.4 and zd - 0.4 mark the long sides. The next two calls mark the
            // x ends, and the call at xm is the halfway line.
            LB(xm, 0f, zd - 0.4f, W - 0.6f, 0.055f, 0.10f, line);
            LB(xa + 0.4f, 0f, zm, 0.10f, 0.055f, D - 0.6f, line);
            LB(xb - 0.4f, 0f, zm, 0.10f, 0.055f, D - 0.6f, line);
            LB(xm, 0f, zm, 0.10f, 0.055f, D - 0.6f, line);
            // RingBoxes receives coordinates that already include the hall origin (78, -198),
            // while the calls above pass local ones.
            RingBoxes(60f + xm, -178f + zm, GainLife, 28, 0.12f, 0f, 0.056f, line);

            // mureta em volta, com aberturas no meio dos lados de z
            void Board(float ax, float az, float bx, float bz)
            {
                // cx and cz are the midpoint of the segment from (ax, az) to (bx, bz).
                float cx = (ax + bx) * 0.5f, cz = (az + bz) * 0.5f;
                // A segment counts as running along x when its x span is more than 0.1. For
                // example, Board(xa, zc, xa, zd) gives hor false and len 18.
                bool hor = Mathf.Abs(bx - ax) > 0.1f;
                float len = hor ? Mathf.Abs(bx - ax) : Mathf.Abs(bz - az);
                // The thin dimension of the wall and of its cap is chosen from hor. The gold cap
                // sits on top at height 0.42.
                LB(cx, 0f, cz, hor ? len : NarrOut, 0.42f, hor ? NarrOut : len, C(""), true);
                LB(cx, 0.42f, cz, hor ? len : GlBallR, 0.06f, hor ? GlBallR : len, C("e8c46a"));
            }
            // These four calls split the long sides at xm ± 2, leaving a 4 m gap from x 16 to 20
            // on each side.
            Board(xa,      zc, xm - 2f, zc);
            Board(xm + 2f, zc, xb,      zc);
            Board(xa,      zd, xm - 2f, zd);
            Board(xm + 2f, zd, xb,      zd);
            // The two x ends run the full 18 m without a gap.
            Board(xa,      zc, xa,      zd);
            Board(xb,      zc, xb,      zd);

            // gols nas duas cabeceiras
            foreach (float side in new[] { -1f, 1f })
            {
                // The goal posts stand 0.9 inside each end (x 7.9 and 28.1). The net line ix is
                // 0.35 inside (x 7.35 and 28.65), behind the mouth of the goal.
                float gx = side < 0f ? xa + 0.9f : xb - 0.9f;
                float ix = side < 0f ? xa + 0.35f : xb - 0.35f;
                // The left goal is pink and the right goal is cyan.
                Color media = side < 0f ? C("ff5ad0") : C("5ae8ff");
                foreach (float sz in new[] { -1.6f, 1.6f })     // traves
                    LB(gx, 0f, zm + sz, 0.14f, 1.6f, 0.14f, line);
                // The crossbar is 3.34 long, spanning the posts at ±1.6 plus their thickness.
                LB(gx, 1.6f, zm, 0.14f, 0.14f, 3.34f, line);
                LB(gx, 1.74f, zm, 0.2f, 0.06f, GalHoldY, media, false, true);
                // rede: verticais, travessas e teto
                for (int r = 0; r <= 6; r++)
                    LB(ix, 0f, zm - 1.6f + r * 0.533f, 0.03f, 1.6f, 0.03f, C(""),
                        false, false);
                // Four horizontal net strands sit at heights of 1 to 4 times GlBallR.
                for (int r = 1; r <= 4; r++)
                    LB(ix, r * GlBallR, zm, 0.03f, 0.03f, 3.2f, C(""), false, false);
                // The net roof spans the 0.55 gap between the posts and the back line of the net.
                LB((gx + ix) * 0.5f, 1.6f, zm, Mathf.Abs(gx - ix), 0.03f, 3.2f, C(""),
                    false, false);
            }
            // The goal centres repeat the post positions in world coordinates: (67.9, 0, -198) and
            // (88.1, 0, -198).
            glGoalL = new Vector3(60f + xa + 0.9f, 0f, -178f + zm);
            glGoalR = new Vector3(60f + xb - 0.9f, 0f, -178f + zm);

            // a BOLA: três barras cruzadas + miolo, com marcas coloridas nas faces
            glBall = VoxelFactory.Pivot(glRoot, new Vector3(xm, GlBallR, zm), "Bola");
            var ballC = C("f8f4ec");
            var magenta = C("ff5ad0");
            VoxelFactory.Cube(glBall, Vector3.zero, new Vector3(RollTime, 0.46f, 0.46f), ballC, false, false, true, "v");
            VoxelFactory.Cube(glBall, Vector3.zero, new Vector3(0.46f, RollTime, 0.46f), ballC, false, false, true, "v");
            VoxelFactory.Cube(glBall, Vector3.zero, new Vector3(0.46f, 0.46f, RollTime), ballC, false, false, true, "v");
            VoxelFactory.Cube(glBall, Vector3.zero, new Vector3(0.62f, 0.62f, 0.62f), ballC, false, false, true, "v");
            // These face markings pass false as their third flag, unlike the four body pieces
            // above. The colours are magenta on ±y, cyan on ±x, and the third pair on ±z.
            VoxelFactory.Cube(glBall, new Vector3(0f,  0.31f, 0f), new Vector3(0.2f, 0.04f, 0.2f), magenta,
                false, false, false, "v");
            VoxelFactory.Cube(glBall, new Vector3(0f, -0.31f, 0f), new Vector3(0.2f, 0.04f, 0.2f), magenta,
                false, false, false, "v");
            VoxelFactory.Cube(glBall, new Vector3(0.31f, 0f, 0f), new Vector3(0.04f, 0.2f, 0.2f), C("5ae8ff"),
                false, false, false, "v");
            VoxelFactory.Cube(glBall, new Vector3(-0.31f, 0f, 0f), new Vector3(0.04f, 0.2f, 0.2f), C("5ae8ff"),
                false, false, false, "v");
            VoxelFactory.Cube(glBall, new Vector3(0f, 0f, 0.31f), new Vector3(0.2f, 0.2f, 0.04f), C(""),
                false, false, false, "v");
            VoxelFactory.Cube(glBall, new Vector3(0f, 0f, -0.31f), new Vector3(0.2f, 0.2f, 0.04f), C(""),
                false, false, false, "v");
            // The home is in world coordinates at the pitch centre, 0.36 above the sky floor.
            glBallHome = new Vector3(60f + xm, 170.36f, -178f + zm);
            // The ball starts at rest at its home.
            glBallP = glBallHome; glBallV = Vector3.zero;
            AddNightLight(new Vector3(60f + xm, 174.5f, -178f + zm), C(""), 13f, 0.9f);
        }

        // ========================================================
        //  CAMAS ELÁSTICAS
        // ========================================================

        void GlBuildTrampolines()
        {
            // três camas elásticas, cada uma num anel com borda dourada
            var spots = new[] { new Vector2(0.8f, GalSternZ), new Vector2(GalHoldY, -21.8f), new Vector2(-3.6f, -19.2f) };
            // Each spot is a local (x, z) offset and is turned into world coordinates below.
            foreach (var sp in spots)
            {
                float hx = 60f + sp.x, hz = -178f + sp.y;
                // The first ring is the dark, pink-edged surround. The second, smaller ring with a
                // gold top sits 0.5 above it.
                RingBoxes(hx, hz, 1.55f, PEmber, 0.42f, 0f, 0.50f, C("3a2860"), true, false, -999f, 0f, C("ff5ad0"));
                RingBoxes(hx, hz, 1.55f, PEmber, 0.46f, 0.5f, 0.06f, C("e8c46a"), false, false);
                // The bed is parented to skyRoot at y 170.42 and kept as the pad's top transform.
                Transform top = VoxelFactory.Pivot(skyRoot, new Vector3(hx, 170.42f, hz), "CamaElastica");
                VoxelFactory.Cube(top, Vector3.zero, new Vector3(2.4f, 0.06f, 2.4f), C("22202c"), false, false, true, "v");
                VoxelFactory.Cube(top, Vector3.zero, new Vector3(StageH, 0.065f, StageH), C("2c2448"), false, false, true, "v");
                // cruz luminosa no centro
                VoxelFactory.Cube(top, new Vector3(0f, 0.01f, 0f), new Vector3(0.9f, 0.06f, 0.2f),
                    C("5ae8ff"), true, false, false, "v");
                VoxelFactory.Cube(top, new Vector3(0f, 0.01f, 0f), new Vector3(0.2f, 0.06f, 0.9f),
                    C("5ae8ff"), true, false, false, "v");
                SB(hx, 0f, hz, RuneTrigger, 0.4f, RuneTrigger, C("3a3446"), true, false);   // degrau de acesso
                // These are kind 0 pads with a radius of 1.15 and an upward speed of 15.5. Their
                // position is 0.03 above the top pivot.
                glPads.Add(new GlPad { pos = new Vector3(hx, 170.45f, hz),
                    r = 1.15f, vy = 15.5f, kind = 0, top = top });
            }
        }

        // ========================================================
        //  PARKOUR: pisos de GlCourse (x, z, y, largura, fundo, tipo),
        //  da largada com impulso até a torre do sino.
        // ========================================================

        void GlBuildParkour()
        {
            Color stepA = C(""), stepB = C(""), gold = C("e8c46a"), bridgeC = C(""), glowC = C("");
            // Each row of GlCourse is one piece, and its columns follow the header comment: x, z,
            // y, width, depth, kind.
            int count = GlCourse.GetLength(0);
            for (int s = 0; s < count; s++)
            {
                // cy is the top surface height, and every piece hangs below it.
                float cx = GlCourse[s, 0], cz = GlCourse[s, 1], cy = GlCourse[s, 2];
                float w = GlCourse[s, 3], dp = GlCourse[s, 4];
                int kind = (int)GlCourse[s, 5];
                // The piece position is turned into world x/z by adding the hall origin.
                float px = 60f + cx, pz = -178f + cz;
                // Kind 1 is a bridge and kind 2 is a die. Any other kind is a platform, and kinds
                // 3 and 4 also get a jump pad.
                if (kind == 1)
                {
                    // passarela fina com luzes nas pontas
                    SB(px, cy - AltarStepRise, pz, w, AltarStepRise, dp, bridgeC, true, false);
                    SB(px, cy - NarrOut, pz, w + 0.04f, 0.05f, dp + 0.04f, gold, false, false);
                    // alongX decides which axis the two end lights follow.
                    bool alongX = w > dp;
                    // q takes only the values -0.5 and 0.5, giving two lights 0.2 in from each
                    // end. For w = 4 they sit at ±1.8.
                    for (float q = -0.5f; q <= 0.5f; q++)
                        SB(px + (alongX ? q * (w - 0.4f) : 0f), cy - 0.6f, pz + (alongX ? 0f : q * (dp - 0.4f)),
                            0.2f, NarrOut, 0.2f, glowC, false, true);
                }
                else if (kind == 2)
                {
                    // dado: cubo branco com pintas
                    SB(px, cy - w, pz, w, w, w, C("f8f4ec"), true, false);
                    // For w = 1, half = 0.5, pip = 0.16 and off = 0.26.
                    float half = w * 0.5f, pip = w * 0.16f, off = w * 0.26f;
                    // The centre pip plus the four corner pips put five pips on the top face.
                    SB(px, cy, pz, pip, 0.02f, pip, C("3a2860"), false, false);
                    foreach (float ox in new[] { -off, off })
                        foreach (float oz in new[] { -off, off })
                            SB(px + ox, cy, pz + oz, pip, 0.02f, pip, C("3a2860"), false, false);
                    foreach (float sd in new[] { -1f, 1f })
                    {
                        // The side pips sit 0.01 outside each face and half the size down from the
                        // top: pink on the x faces, cyan on the z faces.
                        SB(px + sd * (half + 0.01f), cy - half - pip * 0.5f, pz, 0.02f, pip, pip, C("ff5ad0"), false, false);
                        SB(px, cy - half - pip * 0.5f, pz + sd * (half + 0.01f), pip, pip, 0.02f, C("5ae8ff"), false, false);
                    }
                }
                else
                {
                    // plataforma com frisos dourados e base escalonada
                    Color pc = s % 2 == 0 ? stepA : stepB;
                    // The platform slab is 0.35 thick, and its colour alternates by row index.
                    SB(px, cy - 0.35f, pz, w, 0.35f, dp, pc, true, false);
                    // One gold strip runs across the middle, and two more follow the front and
                    // back edges.
                    SB(px, cy, pz, w + 0.02f, 0.03f, 0.12f, gold, false, false);
                    SB(px, cy, pz - dp * 0.5f + 0.06f, w, 0.03f, 0.12f, gold, false, false);
                    SB(px, cy, pz + dp * 0.5f - 0.06f, w, 0.03f, 0.12f, gold, false, false);
                    // Below the slab are a step at 60% of its footprint, darkened by 20%, and then
                    // a glowing base.
                    SB(px, cy - 0.75f, pz, w * 0.6f, 0.4f, dp * 0.6f, Color.Lerp(pc, Color.black, 0.2f), false, false);
                    SB(px, cy - 1.15f, pz, w * AltarStepRise, 0.4f, dp * AltarStepRise, glowC, false, true);
                    if (kind == 3 || kind == 4)
                    {
                        // Kind 4 pushes diagonally with (1.5, 0, 4.5) and vy 15.5. Kind 3 pushes
                        // +x by 9 when cz < -30 and +z by 9.5 otherwise, with vy 11.5.
                        Vector3 push = kind == 4 ? new Vector3(1.5f, 0f, 4.5f)
                            : cz < -30f ? new Vector3(9f, 0f, 0f) : new Vector3(0f, 0f, 9.5f);
                        float vy = kind == 4 ? 15.5f : 11.5f;
                        // The pad sits on the platform top, at world y 170 + cy.
                        GlJumpPad(new Vector3(px, 170f + cy, pz), push, vy);
                    }
                }
            }

            // LARGADA: base + impulso inicial + placa
            float startX = 27.7f, startZ = -208.4f;
            // startX and startZ are already world coordinates and get no hall offset.
            SB(startX, 0f, startZ, GainLife, 0.2f, GainLife, C("3a2860"), true, false);
            SB(startX, 0.2f, startZ, RuneR, 0.04f, 0.14f, gold, false, false);
            // glPkStart sits 0.2 above the floor, on top of the start base.
            glPkStart = new Vector3(startX, 170.2f, startZ);
            // GlJumpPad returns the pad, so kind 2 here replaces the kind 1 it sets, which marks
            // this one as the start pad.
            GlJumpPad(glPkStart, new Vector3(GainLife, 0f, -1.4f), 14.2f).kind = 2;
            // The sign frame is 1.6 left of and 2.4 beyond the start, facing -Z.
            GFr sign = new GFr(startX - 1.6f, startZ + 2.4f, new Vector2(0f, -1f));
            FB(sign, -1.3f, 0f, 0f, 0.2f, GainLife, 0.2f, C(""), true, false);
            FB(sign, 1.3f, 0f, 0f, 0.2f, GainLife, 0.2f, C(""), true, false);
            FB(sign, 0f, KPersp, 0f, 3.1f, 1f, 0.14f, C(""), false, false);
            FB(sign, 0f, 1.64f, -0.02f, 3.2f, 0.06f, 0.2f, gold, false, false);
            FB(sign, 0f, RuneR, -0.02f, 3.2f, 0.06f, 0.2f, gold, false, false);
            GlSign(sign, "PARKOUR", 0f, 1.98f, -0.09f, 0.085f, C("5ae8ff"));

            // TORRE DO SINO
            float bx = 91.5f, bz = -146.5f, bh = 15f;
            // The tower uses world coordinates. bh = 15 sets both its height and where the
            // parapet, belfry and bell sit.
            SB(bx, 0f, bz, GalHAx1, 0.5f, GalHAx1, C(""), true, false);
            SB(bx, 0.5f, bz, 3.8f, bh - 0.9f, 3.8f, C(""), true, false);
            // Gold bands repeat every RuneTrigger from y 1.6 while they stay below bh - 1. Each
            // has a glowing window just outside the -Z face.
            for (float fy = 1.6f; fy < bh - 1f; fy += RuneTrigger)
            {
                SB(bx, fy, bz, 3.96f, 0.16f, 3.96f, C("e8c46a"), false, false);
                SB(bx, fy + 0.6f, bz - 1.92f, 0.5f, 0.8f, 0.04f, C(""), false, true);
            }
            // This deck at bh - 0.4 is the standing floor that the parapet surrounds.
            SB(bx, bh - 0.4f, bz, KDrumZ, 0.4f, KDrumZ, C(""), true, false);
            SB(bx, bh - NarrIn, bz, 5.5f, 0.06f, 5.5f, C("e8c46a"), false, false);
            // parapeito, com abertura no lado -Z
            foreach (float side in new[] { -1f, 1f })
            {
                // The ±x and +z sides each get one full wall. The -Z side gets two 1.4 segments at
                // x ±2.
                SB(bx + side * GainLife, bh, bz, 0.2f, 0.5f, KDrumZ, C("e8c46a"), false, false);
                if (side > 0f)
                    SB(bx, bh, bz + GainLife, KDrumZ, 0.5f, 0.2f, C("e8c46a"), false, false);
                else
                {
                    SB(bx - 2f, bh, bz - GainLife, 1.4f, 0.5f, 0.2f, C("e8c46a"), false, false);
                    SB(bx + 2f, bh, bz - GainLife, 1.4f, 0.5f, 0.2f, C("e8c46a"), false, false);
                }
            }
            // campanário: quatro colunas + telhado em degraus
            foreach (float ox in new[] { -1f, 1f })
                foreach (float oz in new[] { -1f, 1f })
                    SB(bx + ox * 1.3f, bh, bz + oz * 1.3f + 0.6f, NarrOut, 2.8f, NarrOut, C(""), true, false);
            // The four roof tiers shrink by 0.8 each step and alternate between magenta and gold.
            for (int r = 0; r < 4; r++)
                SB(bx, bh + 2.8f + r * NarrOut, bz + 0.6f, GalHoldY - r * 0.8f, NarrOut, GalHoldY - r * 0.8f,
                    r % 2 == 0 ? C("c8389e") : C("e8c46a"), false, false);
            SB(bx, bh + 4f, bz + 0.6f, NarrOut, 0.6f, NarrOut, C(""), false, true);

            // o SINO
            glBellT = VoxelFactory.Pivot(skyRoot, new Vector3(bx, 170f + bh + GainLife, bz + 0.6f), "Sino");
            VoxelFactory.Cube(glBellT, new Vector3(0f, -0.15f, 0f), new Vector3(GlBallR, 0.2f, GlBallR), C("c9a24a"), false, false, true, "v");
            VoxelFactory.Cube(glBellT, new Vector3(0f, -0.45f, 0f), new Vector3(0.62f, 0.42f, 0.62f), C("e8c46a"), false, false, true, "v");
            VoxelFactory.Cube(glBellT, new Vector3(0f, -0.75f, 0f), new Vector3(TrSitHeight, 0.24f, TrSitHeight), C("d9b75a"), false, false, true, "v");
            VoxelFactory.Cube(glBellT, new Vector3(0f, -0.92f, 0f), new Vector3(0.94f, 0.1f, 0.94f), C("e8c46a"), false, false, true, "v");
            VoxelFactory.Cube(glBellT, new Vector3(0f, -1f, 0f), new Vector3(0.16f, 0.2f, 0.16f), C("8a6040"), false, false, true, "v");
            // glPkBell is the tower top and also where the bell's interactable is placed.
            glPkBell = new Vector3(bx, 170f + bh, bz);
            AddNightLight(new Vector3(bx, 170f + bh + 3.2f, bz), C("ffe0a0"), 12f, NormDmg);
            // Ringing works within 2.4 of the tower top while inSky, and it calls GlRingBell.
            interactables.Add(new Interactable {
                pos = glPkBell, radius = 2.4f,
                prompt = "Tocar o sino",
                available = () => inSky, use = GlRingBell });
        }

        /// <summary>Placa de impulso com seta apontando na direção do empurrão.</summary>
        GlPad GlJumpPad(Vector3 at, Vector3 push, float vy)
        {
            // The pad is raised 0.02 above the given point.
            Transform pad = VoxelFactory.Pivot(skyRoot, at + Vector3.up * 0.02f, "Impulso");
            VoxelFactory.Cube(pad, Vector3.zero, new Vector3(1.3f, 0.05f, 1.3f), C("2c2448"), false, false, true, "v");
            // The arrow uses only the horizontal part of the push. A push with a squared length of
            // 0.01 or less points the arrow forward.
            Vector3 dir = push.sqrMagnitude > 0.01f ? new Vector3(push.x, 0f, push.z).normalized : Vector3.forward;
            Transform arrow = VoxelFactory.Pivot(pad, new Vector3(0f, 0.035f, 0f), "Seta");
            // LookRotation turns the arrow's local +z toward dir, so the three pieces along z form
            // the shaft and head pointing that way.
            arrow.localRotation = Quaternion.LookRotation(dir);
            VoxelFactory.Cube(arrow, new Vector3(0f, 0f, -0.15f), new Vector3(0.22f, 0.04f, 0.6f), C("5ae8ff"), true, false, false, "v");
            VoxelFactory.Cube(arrow, new Vector3(0f, 0f, AltarStepRise), new Vector3(RollTime, 0.04f, 0.2f), C("5ae8ff"), true, false, false, "v");
            VoxelFactory.Cube(arrow, new Vector3(0f, 0f, 0.42f), new Vector3(GlBallR, 0.04f, 0.16f), C("5ae8ff"), true, false, false, "v");
            // Every pad made here gets kind 1 and radius RiftClose. The return value lets callers
            // change it afterwards.
            GlPad p = new GlPad { pos = at, r = RiftClose, vy = vy, push = push, kind = 1, top = pad };
            glPads.Add(p);
            return p;
        }

        /// <summary>
        /// The character name makes the key unique per character. Without a current save, all
        /// characters share the bare prefix.
        /// </summary>
        private static string GlPkKey => "Obsanix.HallParkour." + (WorldSave.Current != null ? WorldSave.Current.charName : "");

        // ========================================================
        //  RUNTIME
        // ========================================================

        void GlReset()
        {
            // This runs before a rebuild, so the lists that builders append to start empty.
            glTiles.Clear(); glLed.Clear(); glBeams.Clear();
            glEq.Clear(); glSpeakers.Clear(); glPads.Clear(); glCannons.Clear();
            glKickAt.Clear();
            glTileCur = null; glLedCur = null;
            glRoot = glDisco = glBall = null; glBellT = null; glDj = null;
            // Parkour is switched off and both scores go back to zero.
            glPkOn = false; glScoreL = glScoreR = 0;
            // Both timers are set in the past. No goal reset is pending, and Time.time <
            // glDropUntil stays false, so no drop is active.
            glGoalReset = -1f; glDropUntil = -99f;
            glNear = false; glBeamsOn = false;
        }

        /// <summary>Materiais unlit da paleta das telhas + DIM + HOT, criados sob demanda.</summary>
        Material GlMat(int i)
        {
            // The array is rebuilt when it is missing or empty, or when its first material has
            // been destroyed (Unity's null check).
            if (glMats == null || glMats.Length == 0 || glMats[0] == null)
            {
                // The array holds every palette slot plus two extra slots, which GlDimIdx and
                // GlHotIdx point to.
                glMats = new Material[GlTilePalette.Length + 2];
                for (int k = 0; k < GlTilePalette.Length; k++)
                    glMats[k] = VoxelFactory.Unlit(GlTilePalette[k]);
                glMats[GlTilePalette.Length]     = VoxelFactory.Unlit(GlDim);
                glMats[GlTilePalette.Length + 1] = VoxelFactory.Unlit(GlHot);
            }
            // Indices outside the range are clamped: negative values give the first palette
            // colour, and values that are too large give HOT.
            return glMats[Mathf.Clamp(i, 0, glMats.Length - 1)];
        }
        int GlDimIdx => GlTilePalette.Length;
        int GlHotIdx => GlTilePalette.Length + 1;

        /// <summary>
        /// This compares squared distance against 17² to avoid a square root.
        /// </summary>
        bool GlMusicHere(Vector3 pp) => inSky && glRoot != null && Combat.Flat(pp - glDanceC).sqrMagnitude < 17f * 17f;

        // ========================================================
        //  UPDATE
        // ========================================================

        void UpdateGameLobby(float dt)
        {
            // The animation stops while dead or loading, but parkour ends only if the player is
            // gone or has left the sky.
            if (glRoot == null || player == null || !inSky || dead || loading)
            {
                if (glPkOn && (player == null || !inSky)) GlStopParkour(false);
                return;
            }
            Vector3 pp = player.transform.position;
            // fc is the player's offset from the hall origin, and near means within 120 m of it.
            Vector2 fc = new Vector2(pp.x - 60f, pp.z + 178f);
            bool near = fc.sqrMagnitude < 120f * 120f;
            // glNear keeps the previous state, so the beams are switched off once, on the frame
            // the player leaves.
            if (near != glNear) { glNear = near; if (!near) GlBeams(false); }
            if (!near)
            {
                if (glPkOn) GlStopParkour(false);
                return;
            }
            // glLobbyT advances only while the player is near. It drives the bell swing and the
            // equaliser noise.
            glLobbyT += dt;

            GlBeatTick(dt, pp);
            GlPadsTick(dt, pp);
            GlBallTick(dt, pp);
            GlParkourTick(pp);

            if (glBellT != null)
            {
                // The swing decays toward zero at NarrIn per second. The bell rocks on x as
                // sin(7t) × 28° × swing.
                glBellSwing = Mathf.MoveTowards(glBellSwing, 0f, dt * NarrIn);
                glBellT.localRotation = Quaternion.Euler(
                    Mathf.Sin(glLobbyT * 7f) * 28f * glBellSwing, 0f, 0f);
            }
            // The position is saved after the ticks, so the next frame can compare against this
            // one.
            glLastPP = pp;
        }

        void GlBeatTick(float dt, Vector3 pp)
        {
            // While a drop is running, the beat uses a fixed, shorter length instead of GlBeatLen.
            bool drop = Time.time < glDropUntil;
            float bl = drop ? 0.2542373f : GlBeatLen;
            glBeatT += dt;
            bool tick = false;
            // The remainder carries into the next beat, but a long frame leaving more than a full
            // beat resets it to 0, so there is at most one beat per frame. For example, bl 0.5 and
            // glBeatT 1.3 gives 0.8, which is above 0.5, so it becomes 0.
            if (glBeatT >= bl) { glBeatT -= bl; if (glBeatT > bl) glBeatT = 0f; glBeat++; tick = true; }
            // f is a pulse that is 1 on the beat, e^-2.5 ≈ 0.08 at half a beat, and e^-5 ≈ 0.007
            // at its end.
            float f = Mathf.Exp(-(glBeatT / bl) * 5f);
            // The music range here is 70 m, much wider than the 17 m check in GlMusicHere.
            bool music = Combat.Flat(pp - glDanceC).sqrMagnitude < 70f * 70f;
            if (music)
            {
                foreach (Transform sp in glSpeakers)
                    if (sp != null) sp.localScale = new Vector3(1f + 0.07f * f, 1f + 0.07f * f, 1f + 0.6f * f);
                for (int i = 0; i < glEq.Count; i++)
                {
                    Transform bar = glEq[i];
                    if (bar == null) continue;
                    // i × RollTime gives each bar its own noise row, and time runs twice as fast
                    // during a drop.
                    float ph = Mathf.PerlinNoise(i * RollTime, glLobbyT * (drop ? 6f : 3f));
                    // The bar height combines noise with the beat pulse and is held between 0.1
                    // and 1.4.
                    bar.localScale = new Vector3(1f, Mathf.Clamp(0.15f + ph * NormDmg + f * 0.35f, 0.1f, 1.4f), 1f);
                }
            }
            // The beams are updated every frame, even out of range, so they also receive music =
            // false.
            GlBeamsTick(music, drop);
            // The tiles and the LED change only on a beat tick and only within music range.
            if (!tick || !music) return;
            GlPaintTiles(drop);
            GlPaintLed(drop);
            // During a drop, every even beat spawns a burst within ±6 of the dance centre, with
            // its colour cycling through the palette by beat count.
            if (drop && (glBeat & 1) == 0)
            {
                using (NetSync.Local())
                {
                    Fx.Burst(glDanceC + new Vector3(UnityEngine.Random.Range(-6f, 6f), 6f, UnityEngine.Random.Range(-6f, 6f)),
                        GlTilePalette[glBeat % GlTilePalette.Length], 10, 3f, 0.09f, 1.4f, 3f, 0.2f);
                }
            }
        }
    }
}
