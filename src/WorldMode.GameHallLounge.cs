/*
 * Builds the game hall plaza, with a dance floor, a lighting truss, a mirror ball, lasers, a DJ
 * booth and an LED wall in GlBuildDance, and a lounge of puffs, sofas, cafés and a juice bar in
 * GlBuildLounge. Both work in coordinates local to a base of x 60, y 170, z -178; world positions
 * such as glDanceC, the interactables, the night lights and the seats add that base back by hand.
 * GlBuildDance clears and refills the shared lists glTiles, glBeams, glEq, glLed and glSpeakers,
 * adds to interactables and creates the glDj NPC. Each lounge helper adds its Seat entries to
 * seats.
 */
using System.Collections.Generic;
using UnityEngine;
namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        // ---- Salão de Jogos: pista de dança, mesa do DJ e painel de LED ----
        private void GlBuildDance()
        {
            float cx = GalCabinZ;
            float cz = AltarTopR;
            // World-space centre of the floor: the same local centre plus the plaza base, as every
            // world position in this file is built.
            glDanceC = new Vector3(60f + cx, 170f, -178f + cz);
            Color floorCol = C("1c1430");
            Color gold = C("e8c46a");
            Color metal = C("3a3446");
            Color pink = C("ff5ad0");
            Color cyan = C("5ae8ff");
            // Half the floor width: ten tiles of 1.2 span exactly 2 × 6 = 12 units.
            float half = 6f;

            LB(cx, 0f, cz, half * 2f + 0.8f, 0.2f, half * 2f + 0.8f, floorCol, true, false);
            LB(cx, 0.2f, cz - half - NarrOut, half * 2f + 0.8f, 0.04f, 0.2f, gold, false, false);
            LB(cx, 0.2f, cz + half + NarrOut, half * 2f + 0.8f, 0.04f, 0.2f, gold, false, false);
            LB(cx - half - NarrOut, 0.2f, cz, 0.2f, 0.04f, half * 2f + 0.8f, gold, false, false);
            LB(cx + half + NarrOut, 0.2f, cz, 0.2f, 0.04f, half * 2f + 0.8f, gold, false, false);

            Transform dance = VoxelFactory.Pivot(glRoot, new Vector3(cx, 0f, cz), "PistaDeDanca");
            // Cleared before refilling so that a second build does not leave stale renderers from
            // the first in the list.
            glTiles.Clear();
            for (int tx = 0; tx < 10; tx++)
            {
                for (int tz = 0; tz < 10; tz++)
                {
                    // Tile centres step by 1.2 from -half; tx 0 gives -6 + 0.6 = -5.4 and tx 9
                    // gives 5.4, so the grid is centred on the pivot.
                    Vector3 pos = new Vector3(-half + (tx + 0.5f) * 1.2f, 0.205f, -half + (tz + 0.5f) * 1.2f);
                    // A 1.12 tile on a 1.2 pitch leaves a 0.08 seam, and the (tx + tz) palette
                    // index makes diagonal colour stripes.
                    GameObject tile = VoxelFactory.Cube(dance, pos, new Vector3(1.12f, 0.02f, 1.12f),
                        GlTilePalette[(tx + tz) % GlTilePalette.Length], true, false, false, "Ladrilho");
                    glTiles.Add(tile.GetComponent<MeshRenderer>());
                }
            }

            // lâmpadas em volta da pista (letreiro piscante)
            var bulbs = new List<GameObject>();
            Vector3 bulbSize = new Vector3(0.14f, 0.08f, 0.14f);
            for (int idx = 0; idx < FounderTitle; idx++)
            {
                // Each step moves 12.6 / 25 = 0.504 units along an edge; the same offset is used
                // on all four edges, so each idx adds one bulb per side.
                float along = -half - NarrOut + idx * (half * 2f + 0.6f) / 25f;
                // Opposite edges use opposite parity tests, so facing bulbs alternate colour out
                // of phase.
                bulbs.Add(VoxelFactory.Cube(dance, new Vector3(along, 0.26f, -half - NarrOut), bulbSize, idx % 2 == 0 ? pink : cyan, true, false, false, "Lampada"));
                bulbs.Add(VoxelFactory.Cube(dance, new Vector3(along, 0.26f, half + NarrOut), bulbSize, idx % 2 == 1 ? pink : cyan, true, false, false, "Lampada"));
                bulbs.Add(VoxelFactory.Cube(dance, new Vector3(-half - NarrOut, 0.26f, along), bulbSize, idx % 2 == 0 ? C("") : pink, true, false, false, "Lampada"));
                bulbs.Add(VoxelFactory.Cube(dance, new Vector3(half + NarrOut, 0.26f, along), bulbSize, idx % 2 == 1 ? C("") : cyan, true, false, false, "Lampada"));
            }
            // The whole bulb list goes to one HallMarquee on the floor pivot as an array.
            dance.gameObject.AddComponent<HallMarquee>().bulbs = bulbs.ToArray();

            // treliça de luz: 4 torres nos cantos + vigas no topo
            float post = half + 0.9f;
            float trussH = TrRibWide;
            // The sx/sz sign pairs visit the four corners at ±post (6.9) around the floor centre.
            foreach (float sx in new[] { -1f, 1f })
            {
                foreach (float sz in new[] { -1f, 1f })
                {
                    float px = cx + sx * post;
                    float pz = cz + sz * post;
                    LB(px, 0f, pz, 0.9f, NarrOut, 0.9f, metal, true, false);
                    foreach (float ox in new[] { -0.22f, 0.22f })
                    {
                        foreach (float oz in new[] { -0.22f, 0.22f })
                        {
                            // Four thin uprights sit ±0.22 around each corner, running from height
                            // NarrOut up to trussH.
                            LB(px + ox, NarrOut, pz + oz, 0.1f, trussH - NarrOut, 0.1f, metal, true, false);
                        }
                    }
                    // Rings repeat every 0.9 and stop below trussH, so none is placed at the cap
                    // height.
                    for (float y = 0.9f; y < trussH; y += 0.9f)
                    {
                        LB(px, y, pz, 0.56f, 0.06f, 0.56f, gold, false, false);
                    }
                    LB(px, trussH, pz, RollTime, 0.4f, RollTime, metal, false, false);
                    // sx * sz is positive on two diagonally opposite corners, so each diagonal
                    // pair shares a colour.
                    LB(px, trussH + 0.4f, pz, NarrOut, NarrOut, NarrOut, sx * sz > 0f ? pink : cyan, false, true);
                }
            }
            foreach (float side in new[] { -1f, 1f })
            {
                LB(cx, trussH + 0.05f, cz + side * post, post * 2f, NarrOut, NarrOut, metal, false, false);
                LB(cx + side * post, trussH + 0.05f, cz, NarrOut, NarrOut, post * 2f, metal, false, false);
                LB(cx, trussH - 0.05f, cz + side * post, post * 2f, 0.06f, GlBallR, gold, false, false);
                LB(cx + side * post, trussH - 0.05f, cz, GlBallR, 0.06f, post * 2f, gold, false, false);
            }
            LB(cx, trussH + 0.1f, cz, post * 2f, 0.2f, 0.2f, metal, false, false);
            LB(cx, trussH + 0.1f, cz, 0.2f, 0.2f, post * 2f, metal, false, false);
            LB(cx, trussH - 1f, cz, 0.06f, NormDmg, 0.06f, C("c9ced8"), false, false);

            // globo espelhado: casca de voxels entre os raios 2,3 e 3,3
            glDisco = VoxelFactory.Pivot(glRoot, new Vector3(cx, trussH - KPersp, cz), "GloboEspelhado");
            Color mirrorA = C("e6ecf4");
            Color mirrorB = C("");
            for (int iy = -3; iy <= 3; iy++)
            {
                for (int ix = -3; ix <= 3; ix++)
                {
                    for (int iz = -3; iz <= 3; iz++)
                    {
                        // The ball is carved from a 7×7×7 integer grid; only cells at a distance
                        // between 2.3 and 3.3 from the centre are kept, which leaves a hollow
                        // shell.
                        float dist = Mathf.Sqrt(ix * ix + iy * iy + iz * iz);
                        if (dist > 3.3f || dist < 2.3f) continue;
                        // & 7 is the value mod 8 and stays non-negative for negative sums; for
                        // example (-3, 0, 1) gives -21 + 0 + 5 = -16, and -16 & 7 is 0, so that
                        // cell is lit.
                        bool lit = ((ix * 7 + iy * PHay + iz * 5) & 7) == 0;
                        // Lit cells are split by the parity of ix + iz, so (-3, 0, 1) gives -2,
                        // which is even, and turns pink; unlit cells are split by the parity of
                        // all three indices.
                        Color col = lit
                            ? (((ix + iz) & 1) == 0 ? pink : cyan)
                            : (((ix + iy + iz) & 1) == 0 ? mirrorA : mirrorB);
                        // Grid indices are scaled by 0.2, so the shell's outer radius is about
                        // 0.66 units, and the lit flag is passed on to the cube.
                        VoxelFactory.Cube(glDisco, new Vector3(ix, iy, iz) * 0.2f, Vector3.one * 0.2f, col, lit, false, false, "Espelho");
                    }
                }
            }
            glDisco.gameObject.AddComponent<Spinner>().speed = new Vector3(0f, 45f, 0f);

            // lasers nos cantos da treliça (raios começam desligados)
            glBeams.Clear();
            // Four colours for four corners; beamIdx walks the same corner order as the truss
            // loop, so each laser gets one entry.
            Color[] beamCols = { pink, cyan, C(""), C("") };
            int beamIdx = 0;
            foreach (float sx in new[] { -1f, 1f })
            {
                foreach (float sz in new[] { -1f, 1f })
                {
                    Transform laser = VoxelFactory.Pivot(glRoot, new Vector3(cx + sx * post, trussH - 0.2f, cz + sz * post), "Laser");
                    VoxelFactory.Cube(laser, Vector3.zero, new Vector3(GlBallR, NarrOut, GlBallR), metal, false, false, true, "v");
                    // The beam is the pivot's second child and is created inactive; glBeams keeps
                    // the pivots, not the beams.
                    VoxelFactory.Cube(laser, new Vector3(0f, 0f, GalHAx1), new Vector3(0.05f, 0.05f, 9f), beamCols[beamIdx % beamCols.Length], true, false, false, "Raio").SetActive(false);
                    glBeams.Add(laser);
                    beamIdx++;
                }
            }
            AddNightLight(new Vector3(60f + cx, 170f + trussH - 0.6f, -178f + cz), C("ff9af0"), 13f, 1.3f);

            Vector2[] spots =
            {
                Vector2.zero, new Vector2(-3.2f, -3.2f), new Vector2(3.2f, -3.2f),
                new Vector2(-3.2f, 3.2f), new Vector2(3.2f, 3.2f)
            };
            // Five dance spots: the floor centre and the four points at ±3.2 on both axes.
            foreach (Vector2 off in spots)
            {
                interactables.Add(new Interactable
                {
                    pos = new Vector3(60f + cx + off.x, 170.2f, -178f + cz + off.y),
                    radius = GainLife,
                    prompt = "Dançar na pista",
                    available = () => inSky && player != null && emote < 0 && !player.sitting,
                    use = () => { StartEmote(2); }
                });
            }

            // ---- mesa do DJ (frente voltada para a pista) ----
            float boothZ = cz + half + GalHAx1;
            // The booth sits past the floor's +z edge, and its direction vector (0, -1) points
            // back toward the floor.
            var booth = new GFr(60f + cx, -178f + boothZ, new Vector2(0f, -1f));
            FB(booth, 0f, 0f, 0f, 11f, 0.6f, GalHAx1, C("2c2448"), true, false);
            FB(booth, 0f, 0.6f, -2.25f, 11.04f, 0.06f, 0.14f, gold, false, false);
            FB(booth, 0f, 0f, -2.6f, 4f, NarrOut, 0.6f, C("3a2860"), true, false);
            FB(booth, 0f, NarrOut, -2.6f, 4f, 0.03f, 0.6f, pink, false, true);
            FB(booth, 0f, 0.6f, -0.4f, 4.2f, 1.05f, NormDmg, C("1a1426"), true, false);
            FB(booth, 0f, HeroCount, -0.4f, 4.3f, 0.08f, 1.2f, gold, false, false);
            FB(booth, 0f, RollTime, -0.97f, 4f, RiftClose, 0.04f, C(""), false, false);
            GlSign(booth, "DJ", -1.45f, TrSitHeight, -1f, 0.1f, C("ffe8a0"));
            Transform desk = FPivot(booth, "MesaDoDJ");

            // equalizador na frente da mesa
            glEq.Clear();
            // Twelve bars from x -0.7 to 1.61 in steps of 0.21, coloured in three groups of four;
            // each bar is its own pivot under the desk.
            for (int i = 0; i < 12; i++)
            {
                Transform bar = VoxelFactory.Pivot(desk, new Vector3(-0.7f + i * 0.21f, 0.76f, -1.02f), "Barra");
                VoxelFactory.Cube(bar, new Vector3(0f, NarrOut, 0f), new Vector3(0.14f, 0.6f, 0.03f), i < 4 ? cyan : i < 8 ? pink : C(""), true, false, false, "v");
                glEq.Add(bar);
            }

            // toca-discos girando
            foreach (float side in new[] { -1f, 1f })
            {
                FB(booth, side * 1.3f, 1.73f, -0.4f, 1f, 0.06f, 0.9f, C(""), false, false);
                Transform deck = VoxelFactory.Pivot(desk, new Vector3(side * 1.3f, 1.82f, -0.4f), "Disco");
                VoxelFactory.Cube(deck, Vector3.zero, new Vector3(0.78f, 0.03f, 0.78f), C("15131c"), false, false, true, "v");
                VoxelFactory.Cube(deck, Vector3.zero, new Vector3(0.6f, 0.035f, 0.6f), C("22202c"), false, false, true, "v");
                VoxelFactory.Cube(deck, Vector3.zero, new Vector3(0.22f, 0.04f, 0.22f), side < 0f ? pink : cyan, true, false, false, "v");
                // The small cube at x 0.26 is the only off-centre part of a deck, so it is what
                // shows the rotation.
                VoxelFactory.Cube(deck, new Vector3(0.26f, 0.03f, 0f), new Vector3(0.08f, 0.04f, 0.08f), C("f8f4ec"), false, false, true, "v");
                // The two decks spin at the same rate in opposite directions because the speed is
                // multiplied by side.
                deck.gameObject.AddComponent<Spinner>().speed = new Vector3(0f, 200f * side, 0f);
            }
            FB(booth, 0f, 1.73f, -0.4f, 0.9f, 0.1f, RollTime, C(""), false, false);
            for (int i = 0; i < 4; i++)
            {
                FB(booth, HomeSeaLevel + i * 0.2f, 1.83f, -0.55f + i % 2 * 0.2f, 0.08f, 0.06f, 0.08f, i % 2 == 0 ? pink : cyan, false, true);
            }

            // painel de LED ao fundo
            FB(booth, 0f, 0.6f, 1.95f, 9.4f, GalHAx1, 0.4f, C("15121e"), true, false);
            FB(booth, 0f, 5.2f, 1.95f, 9.6f, 0.2f, 0.5f, gold, false, false);
            Transform wall = FPivot(booth, "PainelLed");
            glLed.Clear();
            // 16 columns of pitch 0.525 cover x -4.2 to 4.2, and 6 rows of pitch 0.6333 cover y 1
            // to 4.8; the cells are 0.08 smaller than the pitch, which leaves seams.
            for (int column = 0; column < 16; column++)
            {
                for (int row = 0; row < 6; row++)
                {
                    GameObject led = VoxelFactory.Cube(wall,
                        new Vector3(-4.2f + (column + 0.5f) * 0.525f, 1f + (row + 0.5f) * 0.6333333f, 1.73f),
                        new Vector3(0.445f, 0.55333334f, 0.04f),
                        GlTilePalette[(column + row) % GlTilePalette.Length], true, false, false, "Led");
                    glLed.Add(led.GetComponent<MeshRenderer>());
                }
            }

            // pilhas de caixas de som dos dois lados
            glSpeakers.Clear();
            foreach (float side in new[] { -1f, 1f })
            {
                float sx = side * 4.4f;
                // Three cabinets are stacked per side, one NormDmg apart; only the middle one
                // (level 1) takes the lighter colour.
                for (int level = 0; level < 3; level++)
                {
                    float y = 0.6f + level * NormDmg;
                    FB(booth, sx, y, 0.4f, 1.4f, 1.06f, NormDmg, level == 1 ? C("22202c") : C("1a1822"), true, false);
                    FB(booth, sx, y + 1.04f, 0.4f, 1.44f, 0.04f, 1.14f, gold, false, false);
                    // Cones are parented to the LED wall pivot, not the booth frame, so their
                    // offsets are relative to that pivot; all six go into glSpeakers.
                    Transform cone = VoxelFactory.Pivot(wall, new Vector3(sx, y + 0.53f, -0.17f), "AltoFalante");
                    VoxelFactory.Cube(cone, Vector3.zero, new Vector3(0.82f, 0.82f, 0.05f), C("3a3446"), false, false, true, "v");
                    VoxelFactory.Cube(cone, new Vector3(0f, 0f, -0.02f), new Vector3(0.6f, 0.6f, 0.05f), C("12101a"), false, false, true, "v");
                    VoxelFactory.Cube(cone, new Vector3(0f, 0f, -0.04f), new Vector3(0.24f, 0.24f, 0.05f), side < 0f ? pink : cyan, true, false, false, "v");
                    glSpeakers.Add(cone);
                }
                FB(booth, sx, 3.9f, 0.4f, 0.5f, 0.5f, 0.5f, side < 0f ? pink : cyan, false, true);
            }
            AddNightLight(booth.W(0f, GalHoldY, -1.4f), C(""), 11f, NormDmg);

            interactables.Add(new Interactable
            {
                pos = booth.W(0f, 0.6f, -1.3f),
                radius = RuneTrigger,
                prompt = "Soltar o som (mesa do DJ)",
                available = () => inSky && Time.time > glDropUntil - 4f,
                use = GlDrop
            });

            glDj = MakeNpc("DJ Lumi", "DJ do Salão", booth.W(0f, 0.6f, NarrIn), new CharacterLook
            {
                gender = 1,
                hairStyle = 3,
                skin = 2,
                eyeStyle = 1,
                hairO = C("ff5ad0"),
                eyeO = C("5ae8ff"),
                outfitO = C("2c2448"),
                accentO = C("5ae8ff")
            }, () =>
            {
                var dlg = new Dialog
                {
                    title = "DJ Lumi",
                    color = C("ff5ad0"),
                    text = "Bem-vindo à praça do Salão de Jogos! Dança, parkour, bola e os fliperamas. Quer que eu solte o som?"
                };
                // Every choice clears dialog before acting, so the box closes whatever is picked.
                dlg.Add("Solta o som!", () => { dialog = null; GlDrop(); });
                dlg.Add("Abrir o Salão de Jogos", () => { dialog = null; EnterGameHall(); });
                dlg.Add("Agora não", () => { dialog = null; });
                dialog = dlg;
            });
            // MakeNpc may return null, in which case the DJ gets no facing or custom behaviour.
            if (glDj != null)
            {
                glDj.fixedFacing = true;
                // fixedFacing keeps this rotation; Vector3.back faces -z, toward the dance floor.
                glDj.model.root.rotation = Quaternion.LookRotation(Vector3.back);
                glDj.custom = GlDjDance;
            }
        }

        // ---- Salão de Jogos: lounge (puffs, sofás, cafés e bar de sucos) ----
        private void GlBuildLounge()
        {
            // Six colours shared by the rings; the index arithmetic below wraps with the modulo,
            // so any ci works.
            Color[] puffCols = { C("ff5ad0"), C("5ae8ff"), C(""), C(""), C(""), C("") };

            void PuffRing(float cx, float cz, int n, float r, int ci)
            {
                // The table gem uses index ci + 3; with ci 0 the table takes colour 3 while six
                // puffs use colours 0 to 5.
                GlLowTable(60f + cx, -178f + cz, puffCols[(ci + 3) % puffCols.Length]);
                for (int i = 0; i < n; i++)
                {
                    // Puffs are spaced evenly, 60° apart when n is 6, with the whole ring turned
                    // by NarrOut radians.
                    float ang = (float)i / n * Mathf.PI * 2f + NarrOut;
                    Vector2 dir = new Vector2(Mathf.Cos(ang), Mathf.Sin(ang));
                    // Passing -dir makes each puff face the ring centre, where the low table
                    // stands.
                    GlPuff(60f + cx + dir.x * r, -178f + cz + dir.y * r, puffCols[(ci + i) % puffCols.Length], -dir);
                }
            }

            RingBoxes(CorruptDonutOuter, -198f, 10.5f, CorruptActiveCap, 0.9f, 0f, 0.052f, C("c8389e"), false, false, -999f, 0f, C(""));
            RingBoxes(CorruptDonutOuter, -198f, 9.7f, 64, 0.5f, 0f, 0.054f, C("e8c46a"), false, false, -999f, 0f, null);
            PuffRing(-23f, -15f, 6, 2.5f, 0);
            PuffRing(-13.5f, -25f, 6, 2.5f, 2);
            PuffRing(-27.2f, -25.2f, 5, 2.3f, 4);
            GlSofa(43f, -191.4f, C("c8389e"), true);
            GlSofa(43f, -195.8f, C(""), false);
            GlLowTable(43f, -193.6f, C(""));
            GlCafe(29f, -190.5f, C("ff5ad0"));
            GlCafe(50.5f, -195.5f, C("5ae8ff"));
            GlJuiceBar(53.5f, -207.6f);
            AddNightLight(new Vector3(CorruptDonutOuter, 174f, -198f), C(""), 13f, 1f);
        }

        /// <summary>
        /// Stacks a base, a cushion and a top in shades of c, puts a backrest opposite face and
        /// registers one seat whose yaw looks along face.
        /// </summary>
        private void GlPuff(float x, float z, Color c, Vector2 face)
        {
            Color dark = Color.Lerp(c, Color.black, 0.22f);
            Color light = Color.Lerp(c, Color.white, AltarStepRise);
            SB(x, 0f, z, 1f, 0.28f, 1f, dark, true, false);
            SB(x, 0.28f, z, 1.08f, 0.14f, 1.08f, c, false, false);
            SB(x, 0.42f, z, 0.82f, 0.06f, 0.82f, light, false, false);
            // Normalising first keeps the backrest 0.42 behind the centre for any face length;
            // Unity returns a zero vector for a zero face, which puts the back at the centre.
            Vector2 back = -face.normalized * 0.42f;
            SB(x + back.x, GlBallR, z + back.y, 0.78f, 0.42f, 0.78f, c, false, false);
            SB(x + back.x * 1.15f, 0.78f, z + back.y * 1.15f, 0.56f, 0.14f, 0.56f, light, false, false);
            SB(x - back.x * 0.6f, 0.04f, z - back.y * 0.6f, 0.6f, 0.04f, 0.6f, C("f8f4ec"), false, false);
            seats.Add(new Seat
            {
                pos = new Vector3(x, 170.02f, z),
                yaw = Mathf.Atan2(face.x, face.y) * Mathf.Rad2Deg,
                height = 0.42f,
                label = "Sentar no puff"
            });
        }

        /// <summary>
        /// The gem sits at 0.47, directly on the 0.44 rim plus its 0.03 thickness.
        /// </summary>
        private void GlLowTable(float x, float z, Color gem)
        {
            SB(x, 0f, z, 0.5f, HouseFloorY, 0.5f, C(""), true, false);
            SB(x, HouseFloorY, z, 1.3f, 0.1f, 1.3f, C("8a6040"), true, false);
            SB(x, 0.44f, z, 1.34f, 0.03f, 1.34f, C("e8c46a"), false, false);
            SB(x, 0.47f, z, 0.24f, 0.24f, 0.24f, gem, false, true);
            SB(x + GlBallR, 0.47f, z - NarrOut, 0.16f, 0.2f, 0.16f, C("f8f4ec"), false, false);
            SB(x + GlBallR, 0.6f, z - NarrOut, 0.12f, 0.05f, 0.12f, C(""), false, false);
        }

        /// <summary>
        /// north selects which side the backrest is on: -0.45 in z when true, NarrIn otherwise; the
        /// cushions and seats shift by a tenth of that offset the other way.
        /// </summary>
        private void GlSofa(float x, float z, Color c, bool north)
        {
            Color dark = Color.Lerp(c, Color.black, AltarStepRise);
            Color light = Color.Lerp(c, Color.white, 0.22f);
            float backOff = north ? -0.45f : NarrIn;
            SB(x, 0f, z, GalHoldY, 0.12f, NormDmg, C("3a2860"), true, false);
            SB(x, 0.12f, z, 3.2f, NarrOut, 1f, dark, true, false);
            for (int i = -1; i <= 1; i++)
            {
                // Three cushions 1.04 apart, centred on x, with one seat registered at each below.
                SB(x + i * 1.04f, 0.42f, z - backOff * 0.1f, 0.98f, 0.14f, 0.8f, light, false, false);
            }
            SB(x, 0.42f, z + backOff, 3.2f, 0.72f, NarrOut, c, false, false);
            SB(x, 1.14f, z + backOff, 3.26f, 0.08f, GlBallR, C("e8c46a"), false, false);
            foreach (float side in new[] { -1f, 1f })
            {
                SB(x + side * 1.72f, 0.12f, z, NarrOut, 0.62f, 1.06f, c, false, false);
                SB(x + side * 1.72f, 0.74f, z, GlBallR, 0.06f, NormDmg, C("e8c46a"), false, false);
            }
            for (int i = -1; i <= 1; i++)
            {
                seats.Add(new Seat
                {
                    pos = new Vector3(x + i * 1.04f, 170.02f, z - backOff * 0.1f),
                    yaw = north ? 0f : TreeGuideArtS,
                    height = 0.5f,
                    label = "Sentar no sofá"
                });
            }
        }

        /// <summary>
        /// A table with a four-tier striped umbrella and four chairs, one per axis direction, each
        /// registered as a seat facing the table.
        /// </summary>
        private void GlCafe(float x, float z, Color c)
        {
            SB(x, 0f, z, 0.5f, 0.06f, 0.5f, C("3a3446"), true, false);
            SB(x, 0.06f, z, 0.12f, RollTime, 0.12f, C("3a3446"), true, false);
            SB(x, 0.76f, z, 1.2f, 0.06f, 1.2f, C("f8f4ec"), true, false);
            SB(x, 0.82f, z, 1.24f, 0.02f, 1.24f, C("e8c46a"), false, false);
            SB(x, 0.82f, z, 0.08f, RuneTrigger, 0.08f, C("e8c46a"), false, false);
            // guarda-sol em camadas listradas
            for (int tier = 0; tier < 4; tier++)
            {
                // Tiers shrink by 0.75 per step (3.2, 2.45, 1.7, 0.95) and alternate between c and
                // the cream colour.
                float size = 3.2f - tier * 0.75f;
                SB(x, 2.9f + tier * 0.16f, z, size, 0.16f, size, tier % 2 == 0 ? c : C("f8f4ec"), false, false);
            }
            SB(x, 3.54f, z, 0.2f, 0.2f, 0.2f, C(""), false, true);
            Vector2[] dirs = { new Vector2(1f, 0f), new Vector2(-1f, 0f), new Vector2(0f, 1f), new Vector2(0f, -1f) };
            foreach (Vector2 dir in dirs)
            {
                Vector2 chair = new Vector2(x, z) + dir * 1.05f;
                SB(chair.x, 0f, chair.y, 0.06f, NarrIn, 0.06f, C("3a3446"), false, false);
                SB(chair.x, 0.42f, chair.y, 0.52f, 0.06f, 0.52f, c, true, false);
                // The backrest sits 0.24 further out along dir, on the side away from the table.
                Vector2 back = chair + dir * 0.24f;
                // Chairs on the x axis need a backrest that is thin in x and wide in z; chairs on
                // the z axis need the reverse.
                bool sideways = Mathf.Abs(dir.x) > 0.5f;
                SB(back.x, 0.48f, back.y, sideways ? 0.06f : 0.5f, 0.55f, sideways ? 0.5f : 0.06f, C("e8c46a"), false, false);
                seats.Add(new Seat
                {
                    pos = new Vector3(chair.x, 170.02f, chair.y),
                    yaw = Mathf.Atan2(-dir.x, -dir.y) * Mathf.Rad2Deg,
                    height = 0.5f,
                    label = "Sentar na cadeira"
                });
            }
        }

        /// <summary>
        /// A counter with shelves of bottles behind it, a striped awning and four stools registered
        /// as seats in front.
        /// </summary>
        private void GlJuiceBar(float x, float z)
        {
            Color wood = C("8a6040");
            Color gold = C("e8c46a");
            SB(x, 0f, z, 4.4f, 1.05f, 1f, C(""), true, false);
            SB(x, 1.05f, z, GalHAx1, 0.08f, 1.2f, wood, true, false);
            SB(x, NarrOut, z + 0.51f, 4.2f, 0.12f, 0.02f, C("ff5ad0"), false, true);
            SB(x, 0f, z - 1.4f, GalHAx1, GainLife, 0.4f, C("ece6d8"), true, false);
            for (int shelf = 0; shelf < 2; shelf++)
            {
                SB(x, 1.3f + shelf * 0.6f, z - 1.12f, 4.2f, 0.06f, NarrOut, wood, false, false);
            }
            Color[] bottleCols = { C(""), C(""), C(""), C("ff5ad0"), C("5ae8ff"), C("") };
            for (int i = 0; i < 12; i++)
            {
                // i % 6 picks the column (x -1.9 to 1.9 in steps of 0.76) and i / 6 the shelf;
                // each bottle stands 0.06 above its shelf, and the +i / 6 term shifts the upper
                // row's colours by one, so bottle 6 takes index 1.
                SB(x - 1.9f + i % 6 * 0.76f, 1.36f + i / 6 * 0.6f, z - 1.12f, 0.16f, 0.4f, 0.16f, bottleCols[(i + i / 6) % bottleCols.Length], false, true);
            }
            // toldo listrado
            for (int i = 0; i < 8; i++)
            {
                // Eight 0.6-wide stripes from -2.1 to 2.1 butt edge to edge with no gap.
                SB(x - 2.1f + i * 0.6f, GainLife, z - 0.4f, 0.6f, 0.14f, 2.4f, i % 2 == 0 ? C("ff5ad0") : C("f8f4ec"), false, false);
            }
            foreach (float px in new[] { -2.2f, RuneTrigger })
            {
                SB(x + px, 0f, z + 0.6f, 0.12f, GainLife, 0.12f, gold, false, false);
            }
            // banquetas do balcão
            for (int i = 0; i < 4; i++)
            {
                // Stools are NormDmg apart, starting HeroCount to the left of the counter centre,
                // 1.25 in front of it.
                float sx = x - HeroCount + i * NormDmg;
                float sz = z + 1.25f;
                SB(sx, 0f, sz, 0.1f, 0.68f, 0.1f, C("3a3446"), false, false);
                SB(sx, 0.68f, sz, 0.52f, 0.1f, 0.52f, i % 2 == 0 ? C("5ae8ff") : C(""), true, false);
                seats.Add(new Seat
                {
                    pos = new Vector3(sx, 170.3f, sz),
                    yaw = TreeGuideArtS,
                    height = 0.5f,
                    label = "Sentar no balcão"
                });
            }
        }
    }
}
