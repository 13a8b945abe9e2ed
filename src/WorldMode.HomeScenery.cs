/*
 * Builds the home island's procedural scenery and draws its portal menu. SceneTree and SceneDeco
 * pick a shape family from a theme number and a weighted roll, then stack coloured blocks around a
 * base point. HFlower, HRock and HSnowman are shared pieces that both use. Every random choice
 * comes from the caller's System.Random in a fixed order, so the same generator state gives the
 * same layout. For the interface, OpenHomeUi sets homeUi, DrawHomeUI dispatches on it each GUI
 * pass, and the portal dialog is built from the HomeFrame, HomeCard and HomeBullet helpers, ending
 * in RequestHome or a switch to another panel.
 */
using System;
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>
        /// Theme 1 to 4 picks a tree family and any other value falls to the default branch; solid
        /// is forwarded only to trunk pieces, never to foliage.
        /// </summary>
        void SceneTree(Transform p, Vector3 b, int th, System.Random r, bool solid)
        {
            // Size multiplier in [0.85, 1.35) that scales heights and canopy widths, so one tree
            // can be about 60% larger than another of the same kind.
            float m = 0.85f + (float)r.NextDouble() * 0.5f;
            switch (th)
            {
                case 1: // palmeira
                    {
                        // Lean per axis in [-0.25, 0.25); the trunk offset below grows with i
                        // squared, so segment 5 sits 25*0.08 = 2 times the lean away from the
                        // base, at most half a unit.
                        float lx = ((float)r.NextDouble() - 0.5f) * 0.5f, lz = ((float)r.NextDouble() - 0.5f) * 0.5f;
                        // top ends up at the centre of the last trunk segment and anchors the
                        // fronds and fruit.
                        int seg = 6; Vector3 top = b;
                        for (int i = 0; i < seg; i++)
                        {
                            Vector3 sp = b + new Vector3(lx * i * i * 0.08f, 0.45f + i * 0.85f * m, lz * i * i * 0.08f);
                            // Alternating segment colours give the banded trunk; only the two
                            // lowest segments (i < 2) can be solid.
                            HC(p, sp, new Vector3(0.42f, 0.88f * m, 0.42f), C(i % 2 == 0 ? "a07a4a" : "8a6438"), false, solid && i < 2, true);
                            top = sp;
                        }
                        // Lifts the crown half a unit above the last segment's centre.
                        top += Vector3.up * 0.5f;
                        for (int f = 0; f < 7; f++)
                        {
                            // Seven fronds spaced 51 degrees apart cover 357 degrees. Along each
                            // frond, piece s sits (0.5 + 0.62s)*m out and drops s*s*0.14, so the
                            // tip (s = 3) hangs 1.26 below the crown.
                            float a = f * 51f * Mathf.Deg2Rad;
                            for (int s = 0; s < 4; s++)
                                HC(p, top + new Vector3(Mathf.Cos(a) * (0.5f + s * 0.62f) * m, -s * s * 0.14f, Mathf.Sin(a) * (0.5f + s * 0.62f) * m),
                                    new Vector3(0.62f, 0.12f, 0.62f), HJit(C(f % 2 == 0 ? "3fa84a" : "4ab856"), r, 0.06f), false, false, true);
                        }
                        // Three blocks at x = -0.26, 0 and 0.26, hanging 0.4 below the crown.
                        for (int co = 0; co < 3; co++)
                            HC(p, top + new Vector3((co - 1) * 0.26f, -0.4f, 0.12f), Vector3.one * 0.28f, C("5a3a1a"), false, false, true);
                        break;
                    }
                case 2: // pinheiro
                    {
                        // Trunk centre at half its height (1.1m of 2.2m), so its bottom rests on
                        // b.
                        HC(p, b + new Vector3(0, 1.1f * m, 0), new Vector3(0.5f, 2.2f * m, 0.5f), C("5a4630"), false, solid, true);
                        for (int l = 0; l < 4; l++)
                        {
                            // Four tiers. Width shrinks by 0.65 per tier (3, 2.35, 1.7, 1.05 times
                            // m) and centres rise by 1.05 (2, 3.05, 4.1, 5.15 times m), giving the
                            // tapering cone.
                            float w = (3f - l * 0.65f) * m, y = (2f + l * 1.05f) * m;
                            HC(p, b + new Vector3(0, y, 0), new Vector3(w, 1.0f * m, w), HJit(C(l % 2 == 0 ? "2e5a3a" : "36663f"), r, 0.04f), false, false, true);
                            // A thin slab at 82% width, 0.52m above each tier's centre, just past
                            // the tier's half-height of 0.5m, so it caps the tier's top face.
                            HC(p, b + new Vector3(0, y + 0.52f * m, 0), new Vector3(w * 0.82f, 0.16f, w * 0.82f), C("ecf6ff"), false, false, true);
                        }
                        // The single cap block sits at 6.4m, above the last tier's centre at
                        // 5.15m.
                        HC(p, b + new Vector3(0, 6.4f * m, 0), new Vector3(0.5f, 0.5f, 0.5f), C("ecf6ff"), false, false, true); // topo com neve
                        break;
                    }
                case 3: // outono
                    {
                        string[] cols = { "e0782a", "c8402f", "f0b030", "d85a28" };
                        // One colour is drawn per tree and reused for all canopy blocks and fallen
                        // leaves, so a tree never mixes these leaf colours.
                        Color leaf = C(cols[r.Next(cols.Length)]);
                        HC(p, b + new Vector3(0, 1.3f * m, 0), new Vector3(0.55f, 2.6f * m, 0.55f), C("5a3a1e"), false, solid, true);
                        HC(p, b + new Vector3(0, 3.2f * m, 0), new Vector3(3.4f * m, 1.8f * m, 3.4f * m), HJit(leaf, r, 0.06f), false, false, true);
                        // The upper canopy block is blended 25% toward a second colour before
                        // jitter, so it reads slightly apart from the rest.
                        HC(p, b + new Vector3(0.4f, 4.4f * m, -0.3f), new Vector3(2.3f * m, 1.2f * m, 2.3f * m), HJit(Color.Lerp(leaf, C("ffd060"), 0.25f), r, 0.06f), false, false, true);
                        HC(p, b + new Vector3(-1.2f, 2.7f * m, 0.6f), new Vector3(1.4f * m, 1.0f * m, 1.4f * m), HJit(leaf, r, 0.06f), false, false, true);
                        // Five flat tiles at radius 1.7 around the trunk, at angles 0, 1.3, 2.6,
                        // 3.9 and 5.2 radians; they skip jitter scaling of size and use their own
                        // jitter of 0.1.
                        for (int f = 0; f < 5; f++)
                        {
                            float a = f * 1.3f;
                            HC(p, b + new Vector3(Mathf.Cos(a) * 1.7f, 0.02f, Mathf.Sin(a) * 1.7f),
                                new Vector3(0.6f, 0.04f, 0.5f), HJit(leaf, r, 0.1f), false, false, false);
                        }
                        break;
                    }
                case 4: // cerejeira
                    {
                        // Cherry trunk plus a horizontal branch 0.5 to the side at 2.5m.
                        HC(p, b + new Vector3(0, 1.2f * m, 0), new Vector3(0.5f, 2.4f * m, 0.5f), C("5a4342"), false, solid, true);
                        HC(p, b + new Vector3(0.5f, 2.5f * m, 0), new Vector3(1.4f, 0.3f, 0.3f), C("5a4342"), false, false, true);
                        HC(p, b + new Vector3(0, 3f * m, 0), new Vector3(3.6f * m, 1.5f * m, 3.6f * m), HJit(C("ffb8d8"), r, 0.04f), false, false, true);
                        HC(p, b + new Vector3(-0.3f, 4.1f * m, 0.2f), new Vector3(2.4f * m, 1.1f * m, 2.4f * m), HJit(C("ffd2e8"), r, 0.04f), false, false, true);
                        HC(p, b + new Vector3(1.4f, 2.8f * m, -0.6f), new Vector3(1.4f * m, 0.9f * m, 1.4f * m), HJit(C("ff9fc6"), r, 0.04f), false, false, true);
                        // Six ground petals at radius 1.9 and 1.1 radians apart, spanning 0 to 5.5
                        // radians.
                        for (int f = 0; f < 6; f++)
                        {
                            float a = f * 1.1f;
                            HC(p, b + new Vector3(Mathf.Cos(a) * 1.9f, 0.02f, Mathf.Sin(a) * 1.9f), new Vector3(0.5f, 0.03f, 0.5f), C("ffc6de"), false, false, false);
                        }
                        break;
                    }
                default: // carvalho (normal)
                    // One chance in three (Next(3) returns 0..2) for the slim pale-trunk variant;
                    // this extra draw happens only in the default theme, which shifts every later
                    // random value compared to the other themes.
                    if (r.Next(3) == 0)
                    {
                        HC(p, b + new Vector3(0, 1.7f * m, 0), new Vector3(0.42f, 3.4f * m, 0.42f), C("ece8e0"), false, solid, true);
                        // Three thin marks at heights 0.8, 1.7 and 2.6 times m, 0.22 out on x,
                        // just past the trunk's 0.21 half-width so they show on its surface.
                        for (int i = 0; i < 3; i++) HC(p, b + new Vector3(0.22f, (0.8f + i * 0.9f) * m, 0), new Vector3(0.02f, 0.15f, 0.2f), C("3a3434"), false, false, true);
                        HC(p, b + new Vector3(0, 3.8f * m, 0), new Vector3(2.3f * m, 1.7f * m, 2.3f * m), HJit(C("8ac850"), r, 0.06f), false, false, true);
                        HC(p, b + new Vector3(0, 4.9f * m, 0), new Vector3(1.4f * m, 1.0f * m, 1.4f * m), HJit(C("9ad860"), r, 0.06f), false, false, true);
                    }
                    else
                    {
                        // Broad variant: a thicker trunk with three overlapping canopy blocks
                        // offset in different directions.
                        HC(p, b + new Vector3(0, 1.4f * m, 0), new Vector3(0.65f, 2.8f * m, 0.65f), C("7a4a1e"), false, solid, true);
                        HC(p, b + new Vector3(0, 3.4f * m, 0), new Vector3(3.4f * m, 1.9f * m, 3.4f * m), HJit(C("4fae52"), r, 0.06f), false, false, true);
                        HC(p, b + new Vector3(0.3f, 4.7f * m, -0.2f), new Vector3(2.3f * m, 1.3f * m, 2.3f * m), HJit(C("5fae52"), r, 0.06f), false, false, true);
                        HC(p, b + new Vector3(-1.3f, 3f * m, 0.5f), new Vector3(1.3f * m, 1.0f * m, 1.3f * m), HJit(C("4a9040"), r, 0.06f), false, false, true);
                    }
                    break;
            }
        }

        /// <summary>
        /// Draws one ground decoration per call. roll is 0..9, and each theme splits it into
        /// weighted bands.
        /// </summary>
        void SceneDeco(Transform p, Vector3 b, int th, System.Random r, bool solid)
        {
            int roll = r.Next(10);
            switch (th)
            {
                case 1: // praia: flores, arbusto, pedra da praia
                    // Beach: rolls 0-5 flowers (60%), 6-8 bush with a small accent block (30%), 9
                    // rock (10%).
                    if (roll < 6) HFlower(p, b, r, new[] { "ff4a6a", "ff9a2a", "ffd23f", "ff6ad0" }, 0.5f);
                    else if (roll < 9)
                    {
                        HC(p, b + new Vector3(0, 0.3f, 0), new Vector3(1.1f, 0.6f, 0.9f), HJit(C("4fae52"), r, 0.06f), false, solid, true);
                        HC(p, b + new Vector3(0.2f, 0.66f, 0.1f), new Vector3(0.24f, 0.2f, 0.24f), C("c24a6a"), false, false, true);
                    }
                    else HRock(p, b, r, "d8c8a0", solid); // pedra da praia
                    break;
                case 2: // neve: cristal de gelo, boneco de neve, pedra, neve funda
                    // Snow: rolls 0-3 two crystal blocks (40%), 4 snowman (10%), 5-7 rock (30%),
                    // 8-9 a low drift slab (20%).
                    if (roll < 4) { HC(p, b + new Vector3(0, 0.45f, 0), new Vector3(0.4f, 0.9f, 0.4f), C("aee0ff"), true, false, true); HC(p, b + new Vector3(0.3f, 0.25f, 0.1f), new Vector3(0.25f, 0.5f, 0.25f), C("cdeeff"), true, false, true); }
                    else if (roll < 5) HSnowman(p, b, solid);
                    else if (roll < 8) HRock(p, b, r, "c8d0dc", solid);
                    else HC(p, b + new Vector3(0, 0.15f, 0), new Vector3(0.9f, 0.3f, 0.7f), C("f0f6ff"), false, false, true);
                    break;
                case 3: // outono: cogumelo, folhagem, folha caida
                    // Autumn, rolls 0-2 (30%): mushroom of size h in [0.35, 0.6). Both blocks'
                    // positions and the main block's size scale with h, so proportions hold at any
                    // size. Rolls 3-6 flowers (40%), 7-9 a flat leaf (30%).
                    if (roll < 3) { float h = 0.35f + (float)r.NextDouble() * 0.25f; HC(p, b + new Vector3(0, h * 0.45f, 0), new Vector3(h * 1.3f, h * 0.9f, h * 1.3f), C("b03a1e"), false, solid, true); HC(p, b + new Vector3(0, h * 0.95f, 0), new Vector3(0.08f, 0.16f, 0.08f), C("e8c8a0"), false, false, true); }
                    else if (roll < 7) HFlower(p, b, r, new[] { "f0b030", "e0782a", "c8402f", "ffffff" }, 0.4f); // folhagem do outono
                    else HC(p, b + new Vector3(0, 0.02f, 0), new Vector3(0.7f, 0.04f, 0.6f), HJit(C("e0782a"), r, 0.1f), false, false, false);
                    break;
                case 4: // primavera: lanterna de pedra, flores, pedra
                    // Spring, roll 0 only (10%): a lantern of five stacked blocks from 0.3 up to
                    // 1.5. Rolls 1-7 flowers (70%), 8-9 rock (20%).
                    if (roll < 1) { HC(p, b + new Vector3(0, 0.3f, 0), new Vector3(0.5f, 0.6f, 0.5f), C("d8d0c4"), false, solid, true); HC(p, b + new Vector3(0, 0.8f, 0), new Vector3(0.18f, 0.4f, 0.18f), C("a8a090"), false, false, true); HC(p, b + new Vector3(0, 1.15f, 0), new Vector3(0.42f, 0.3f, 0.42f), C("ffe0a0"), true, false, true); HC(p, b + new Vector3(0, 1.38f, 0), new Vector3(0.7f, 0.14f, 0.7f), C("8a8478"), false, false, true); HC(p, b + new Vector3(0, 1.5f, 0), new Vector3(0.2f, 0.12f, 0.2f), C("8a8478"), false, false, true); }
                    else if (roll < 8) HFlower(p, b, r, new[] { "ffb8d8", "ffffff", "ff8fc0", "c8a0ff" }, 0.45f);
                    else HRock(p, b, r, "b0aca4", solid);
                    break;
                default: // normal: tufos e algumas flores do campo
                    // Default theme: rolls 0-6 flowers (70%), 7-8 a tuft with a green top (20%), 9
                    // rock (10%).
                    if (roll < 7) HFlower(p, b, r, new[] { "ff5a6a", "ffd23f", "ffffff", "ff8fc0", "8a6bff", "6ab8ff" }, 0.45f);
                    else if (roll < 9)
                    {
                        HC(p, b + new Vector3(0, 0.35f, 0), new Vector3(1.2f, 0.7f, 1.0f), HJit(C("9a9690"), r, 0.06f), false, solid, true);
                        HC(p, b + new Vector3(0.1f, 0.78f, 0), new Vector3(0.7f, 0.36f, 0.7f), HJit(C("5fae52"), r, 0.06f), false, false, true);
                    }
                    else HRock(p, b, r, "9a9690", solid);
                    break;
            }
        }

        /// <summary>
        /// Scatters a small clump of flowers around b. cols must hold at least one entry, since
        /// each head indexes it with Next(cols.Length).
        /// </summary>
        void HFlower(Transform p, Vector3 b, System.Random r, string[] cols, float h)
        {
            // Next(3) yields 0..2, so a clump has 2 to 4 flowers.
            int n = 2 + r.Next(3);
            for (int i = 0; i < n; i++)
            {
                // Each flower lands within ±0.4 of b on x and z.
                Vector3 o = b + new Vector3((float)r.NextDouble() * 0.8f - 0.4f, 0, (float)r.NextDouble() * 0.8f - 0.4f);
                // Stem height is h times [0.7, 1.3). With h = 0.5 a stem is 0.35 to 0.65 tall,
                // centred at half its height so it starts on the ground, and the head sits 0.05
                // above its top.
                float base_h = h * (0.7f + (float)r.NextDouble() * 0.6f);
                HC(p, o + new Vector3(0, base_h * 0.5f, 0), new Vector3(0.05f, base_h, 0.05f), C("3fa44f"), false, false, false);
                HC(p, o + new Vector3(0, base_h + 0.05f, 0), new Vector3(0.17f, 0.1f, 0.17f), C(cols[r.Next(cols.Length)]), false, false, false);
            }
        }

        /// <summary>
        /// Two-block rock with size m in [0.5, 1.2). The base spans 0 to 0.6m in height. The top
        /// block is centred at 0.68m and shifted 0.15m on x, so it overlaps the base's upper edge.
        /// </summary>
        void HRock(Transform p, Vector3 b, System.Random r, string col, bool solid)
        {
            float m = 0.5f + (float)r.NextDouble() * 0.7f;
            // Each block calls the jitter separately, so the two blocks can come out in different
            // shades.
            HC(p, b + new Vector3(0, m * 0.3f, 0), new Vector3(m * 1.2f, m * 0.6f, m), HJit(C(col), r, 0.06f), false, solid, true);
            HC(p, b + new Vector3(m * 0.15f, m * 0.68f, 0), new Vector3(m * 0.7f, m * 0.3f, m * 0.6f), HJit(C(col), r, 0.06f), false, false, true);
        }

        /// <summary>
        /// Fixed shape with no randomness. Body blocks shrink from 0.8 to 0.56 to 0.42 going up,
        /// and the face details sit on the negative z side.
        /// </summary>
        void HSnowman(Transform p, Vector3 b, bool solid)
        {
            Color w = C("f8faff");
            HC(p, b + new Vector3(0, 0.4f, 0), new Vector3(0.8f, 0.8f, 0.8f), w, false, solid, true);
            HC(p, b + new Vector3(0, 1.08f, 0), new Vector3(0.58f, 0.56f, 0.58f), w, false, false, true);
            HC(p, b + new Vector3(0, 1.58f, 0), new Vector3(0.42f, 0.42f, 0.42f), w, false, false, true);
            HC(p, b + new Vector3(0, 1.58f, -0.26f), new Vector3(0.07f, 0.07f, 0.16f), C("e08018"), false, false, true); // cenoura
            // Two eyes, mirrored at x = ±0.09.
            foreach (int e in new[] { -1, 1 }) HC(p, b + new Vector3(e * 0.09f, 1.66f, -0.21f), new Vector3(0.05f, 0.05f, 0.02f), C("1a1820"), false, false, true);
            HC(p, b + new Vector3(0, 1.32f, 0), new Vector3(0.64f, 0.1f, 0.64f), C("c8403a"), false, false, true); // cachecol
            HC(p, b + new Vector3(0.2f, 1.2f, -0.3f), new Vector3(0.14f, 0.3f, 0.06f), C("c8403a"), false, false, true);
            HC(p, b + new Vector3(0, 1.86f, 0), new Vector3(0.36f, 0.14f, 0.36f), C("2a2830"), false, false, true); // gorro
        }

        /// <summary>
        /// Clearing dialog and bmInvOpen first keeps another panel from drawing over this one, and
        /// the scroll reset makes each panel open at the top.
        /// </summary>
        void OpenHomeUi(int which, int tab = 0)
        {
            dialog = null; bmInvOpen = false;
            homeUi = which; homeUiTab = tab; homeScroll = Vector2.zero;
            Sfx.Play(Snd.Click, 0.5f, 1.1f);
        }

        void DrawHomeUI()
        {
            // homeUi 0 means no panel. Values outside 1..7 fall through the switch and draw
            // nothing.
            if (homeUi == 0) return;
            // While a dialog is up, nothing is drawn but homeUi keeps its value, so the panel
            // comes back once the dialog closes.
            if (dialog != null) return;
            switch (homeUi)
            {
                case 1: DrawHomePortalUi(); break; // dialogo do portal da ilha do lar
                case 2: DrawIslandUi(); break;
                case 3: DrawKitchenUi(false); break;
                case 4: DrawKitchenUi(true); break;
                case 5: DrawVendorUi(); break;
                case 6: DrawFairUi(); break;
                case 7: DrawTerrContractsUi(); break;
            }
        }

        // --- interface da ILHA DO LAR ---

        Rect HomeFrame(float w, float h, string title, string sub, out bool closed)
        {
            // A translucent full-screen overlay drawn before the panel dims the scene behind it.
            Gui.Rect(new Rect(0, 0, Gui.W, Gui.H), new Color(0, 0, 0, 0.45f));
            // Clamping keeps at least 20px of margin at the sides and 25px top and bottom on small
            // screens.
            w = Mathf.Min(w, Gui.W - 40f); h = Mathf.Min(h, Gui.H - 50f);
            Rect f = new Rect(Gui.W / 2f - w / 2f, Gui.H / 2f - h / 2f, w, h);
            Gui.GlassPanel(f, 22f);
            Gui.OrnateTitle(f.center.x, f.y + 38f, title, 26, 150f, 1f);
            if (!string.IsNullOrEmpty(sub)) Gui.TextFit(new Rect(f.x + 60f, f.y + 60f, f.width - 120f, 20f), sub, 13, Gui.GlassSub, TextAnchor.MiddleCenter);
            closed = Gui.GlassClose(new Rect(f.xMax - 54f, f.y + 18f, 34f, 34f));
            // Closing resets homeUi here, so callers only need to stop drawing when closed is
            // true.
            if (closed) { homeUi = 0; Sfx.Play(Snd.Click, 0.5f, 0.9f); }
            // The content area is inset 22px at the sides, 92px at the top (below title and
            // subtitle) and 20px at the bottom.
            return new Rect(f.x + 22f, f.y + 92f, f.width - 44f, f.height - 112f);
        }

        // cartao clicavel da ilha do lar
        bool HomeCard(Rect r, Color acc, bool sel = false, bool interactive = true)
        {
            // Drawn and hit-tested in one call; it returns true only on a left mouse-down over the
            // card during the current event.
            Event e = Event.current;
            // Non-interactive cards never hover or return true, so they can serve as plain
            // backgrounds.
            bool hov = interactive && r.Contains(e.mousePosition);
            Gui.RoundRect(new Rect(r.x + 2, r.y + 5, r.width, r.height), new Color(0, 0, 0, 0.25f), 12f);
            Gui.VGrad(r, new Color(0.16f, 0.20f, 0.29f, hov ? 0.97f : 0.86f), new Color(0.07f, 0.08f, 0.13f, hov ? 0.97f : 0.86f), 12f);
            // Border: full accent at 2px when selected, otherwise accent at 0.6 alpha on hover and
            // 0.16 at rest.
            Gui.RoundFrame(r, sel ? acc : new Color(acc.r, acc.g, acc.b, hov ? 0.6f : 0.16f), sel ? 2f : 1f, 12f);
            // Using the event stops controls drawn later in the same pass from reacting to the
            // same click.
            if (hov && e.type == EventType.MouseDown && e.button == 0) { e.Use(); Sfx.Play(Snd.Click, 0.45f, 1.15f); return true; }
            return false;
        }

        void HomeBullet(Rect r, string icon, Color c, string title, string text)
        {
            // Icon tile of 30x30 on the left, with title and description stacked to its right.
            Rect st = new Rect(r.x, r.y + 2, 30f, 30f);
            Gui.RoundRect(st, new Color(c.r, c.g, c.b, 0.18f), 8f);
            Gui.Glyph(new Rect(st.x + 7f, st.y + 7f, 16f, 16f), icon, c);
            Gui.TextFit(new Rect(st.xMax + 10f, r.y, r.width - 44f, 18f), title, 14, Color.white, TextAnchor.UpperLeft, 1);
            Gui.TextFit(new Rect(st.xMax + 10f, r.y + 18f, r.width - 44f, 18f), text, 12, Gui.GlassSub, TextAnchor.UpperLeft);
        }

        void Bar(Rect r, float k, Color c)
        {
            Gui.RoundRect(r, new Color(0, 0, 0, 0.45f), r.height / 2f);
            // Fill is clamped to [0, 1] and never narrower than the bar's height, so the rounded
            // ends stay whole. Example: k = 0.02 on a 200x12 bar gives 4px, raised to 12px. At k ≤
            // 0.001 only the track is drawn.
            if (k > 0.001f) Gui.RoundRect(new Rect(r.x, r.y, Mathf.Max(r.height, r.width * Mathf.Clamp01(k)), r.height), c, r.height / 2f);
        }

        // dialogo minimalista
        void DrawHomePortalUi()
        {
            // Local helper that turns a setting into coloured yes/no text for the privacy summary.
            string On(bool ag) => ag ? "<color=#8ae06a>sim</color>" : "<color=#ff8a80>não</color>";
            // Returns right away when the frame was closed this pass, so nothing draws after
            // homeUi is cleared.
            bool closed; Rect fr = HomeFrame(1040f, 640f, "Ilha do Lar", "uma ilha só sua, embaixo do mundo: construa, plante, crie animais e receba visitas", out closed); if (closed) return;
            // esquerda: a imagem (preview) em cima de uma aba minimalista do que a ilha faz
            Rect imgPane = new Rect(fr.x, fr.y, 420f, fr.height);
            Gui.VGrad(imgPane, new Color(0.45f, 0.72f, 0.95f, 0.95f), new Color(0.18f, 0.42f, 0.66f, 0.95f), 12f);
            Gui.RadialGlow(new Rect(imgPane.x + 40f, imgPane.y + 10f, imgPane.width - 80f, 300f), new Color(1f, 0.95f, 0.8f, 0.35f));
            // If no snapshot texture is available, IslandHeroIcon is drawn instead in a slightly
            // smaller rectangle.
            Texture2D snap = HomeSnapTex();
            DrawIcon(snap != null ? new Rect(imgPane.x + 8f, imgPane.y + 4f, imgPane.width - 16f, 306f)
                                  : new Rect(imgPane.x + 20f, imgPane.y + 6f, imgPane.width - 40f, 300f), snap != null ? snap : IslandHeroIcon(), "house", HomeCol, 1f);
            Gui.RoundFrame(imgPane, new Color(1f, 1f, 1f, 0.25f), 1f, 12f);
            // Feature bullets start below the picture at 316 and step 44 each, so the four rows
            // run to about 492.
            float ty = imgPane.y + 316f;
            string[][] feats = {
                new[] { "hammer", "Construir", "blocos, móveis, casas e projetos  •  G na ilha" },
                new[] { "leaf", "Plantar e criar animais", "horta, galinheiro, estábulo, colmeia..." },
                new[] { "tree", "Bosque de recursos", "árvores e pedras que voltam com o tempo" },
                new[] { "people", "Visitas e vizinhos", "amigos regam e alimentam; ilhas vizinhas em volta" } };
            foreach (var ft in feats) { HomeBullet(new Rect(imgPane.x + 18f, ty, imgPane.width - 36f, 40f), ft[0], Color.white, ft[1], ft[2]); ty += 44f; }
            // coluna de botoes/lista
            Rect col = new Rect(imgPane.xMax + 22f, fr.y, fr.xMax - imgPane.xMax - 22f, fr.height);
            Rect cMine = new Rect(col.x, col.y, col.width, 96f);
            // The own-island card closes the panel and calls RequestHome(null), with no name, then
            // returns so the rest of the dialog is skipped.
            if (HomeCard(cMine, HomeCol, false, true)) { homeUi = 0; RequestHome(null); return; }
            Gui.RoundRect(new Rect(cMine.x + 16f, cMine.y + 16f, 64f, 64f), new Color(HomeCol.r, HomeCol.g, HomeCol.b, 0.2f), 14f);
            Gui.Glyph(new Rect(cMine.x + 32f, cMine.y + 32f, 32f, 32f), "house", HomeCol);
            Gui.Text(new Rect(cMine.x + 96f, cMine.y + 18f, cMine.width - 110f, 30f), "Ir para minha ilha", 22, Color.white, TextAnchor.MiddleLeft, 1);
            // The subtitle depends only on WorldNet.Online.
            Gui.TextFit(new Rect(cMine.x + 96f, cMine.y + 50f, cMine.width - 110f, 22f), WorldNet.Online ? "a ilha fica guardada no servidor" : "offline: a ilha fica guardada neste computador", 13, Gui.GlassSub, TextAnchor.MiddleLeft);
            Rect cVis = new Rect(col.x, cMine.yMax + 14f, col.width, 300f);
            // Called non-interactive, so this card is only the background for the visit list and
            // field.
            HomeCard(cVis, C("8ad0ff"), false, false);
            Gui.Glyph(new Rect(cVis.x + 18f, cVis.y + 16f, 22f, 22f), "people", C("8ad0ff"));
            Gui.Text(new Rect(cVis.x + 48f, cVis.y + 12f, cVis.width - 60f, 30f), "Visitar a ilha de alguém", 19, Color.white, TextAnchor.MiddleLeft, 1);
            if (!WorldNet.Online)
            {
                Gui.TextFit(new Rect(cVis.x + 18f, cVis.y + 50f, cVis.width - 36f, 22f), "Visitar ilhas precisa do servidor online.", 13, Gui.GlassHint, TextAnchor.MiddleLeft);
            }
            else
            {
                // Sugestoes de quem voce pode visitar: familia, amigos, colegas de guilda
                List<string> names = new List<string>();
                // Adds a name only if it is non-empty, is not the player's own character, is not
                // already listed and the list has fewer than 12. The order spouse, family,
                // friends, then online guild members decides who is dropped once the cap is
                // reached.
                void AddN(string nm) { if (!string.IsNullOrEmpty(nm) && nm != Save.charName && !names.Contains(nm) && names.Count < 12) names.Add(nm); }
                if (!string.IsNullOrEmpty(Save.spouse)) AddN(Save.spouse);
                if (Save.family != null) foreach (string f in Save.family) AddN(f);
                if (Save.friends != null) foreach (string f in Save.friends) AddN(f);
                if (myGuild != null) foreach (GuildMember m in myGuild.members) { if (m.online) AddN(m.name); }
                Gui.TextFit(new Rect(cVis.x + 18f, cVis.y + 46f, cVis.width - 36f, 20f),
                    names.Count > 0 ? "Família, amigos e colegas de guilda:" : "Ninguém da família, dos amigos ou da guilda por aqui. Digite o nome:", 12, Gui.GlassSub, TextAnchor.MiddleLeft);
                float bx = cVis.x + 18f, by = cVis.y + 72f;
                // The previous Loc.Suspend value is saved here and restored on both exits: the
                // click path and the end of the loop.
                bool prevS = Loc.Suspend; Loc.Suspend = true;
                foreach (string nmv in names)
                {
                    // Chip width is text width plus 40, capped at 200. Chips wrap to a new row
                    // 38px down when they would pass the card's right edge.
                    float bw = Mathf.Min(200f, Gui.TextWidth(nmv, 13) + 40f);
                    if (bx + bw > cVis.xMax - 18f) { bx = cVis.x + 18f; by += 38f; }
                    // Stops laying out chips 100px above the card bottom, leaving space for the
                    // name field.
                    if (by > cVis.yMax - 100f) break;
                    Rect br = new Rect(bx, by, bw, 32f);
                    bool hv = br.Contains(Event.current.mousePosition);
                    Gui.RoundRect(br, new Color(0.55f, 0.82f, 1f, hv ? 0.3f : 0.12f), 16f);
                    Gui.RoundFrame(br, new Color(0.55f, 0.82f, 1f, hv ? 0.8f : 0.3f), 1f, 16f);
                    Gui.Text(new Rect(br.x + 10f, br.y, br.width - 16f, br.height), nmv, 13, Color.white, TextAnchor.MiddleCenter);
                    // The click copies the name, restores Loc.Suspend, closes the panel and
                    // requests that island at once.
                    if (hv && Event.current.type == EventType.MouseDown && Event.current.button == 0)
                    { Event.current.Use(); string n = nmv; Loc.Suspend = prevS; homeUi = 0; RequestHome(n); return; }
                    bx += bw + 8f;
                }
                Loc.Suspend = prevS;
                Rect fld = new Rect(cVis.x + 18f, cVis.yMax - 58f, cVis.width - 170f, 40f);
                // A null from the field is turned into an empty string, so the Trim calls below
                // always have text to work on.
                homeVisitName = Gui.Field(fld, homeVisitName, 24, false, "HomeVisitName") ?? "";
                // The placeholder shows only while the field is empty and does not have focus.
                if (string.IsNullOrEmpty(homeVisitName) && GUI.GetNameOfFocusedControl() != "HomeVisitName")
                    Gui.Text(new Rect(fld.x + 14f, fld.y, fld.width - 20f, fld.height), "nome do jogador", 14, Gui.GlassHint, TextAnchor.MiddleLeft);
                // Whitespace-only input is ignored. On a valid name, keyboard focus is cleared
                // before the request so the field does not keep it.
                if (Gui.Button(new Rect(fld.xMax + 10f, fld.y, 132f, 40f), "Visitar", HomeCol, 16) && homeVisitName.Trim().Length > 0)
                { string n = homeVisitName.Trim(); homeUi = 0; GUIUtility.keyboardControl = 0; RequestHome(n); return; }
            }
            // The privacy card takes whatever height is left below the visit card.
            Rect cPriv = new Rect(col.x, cVis.yMax + 14f, col.width, fr.yMax - cVis.yMax - 14f);
            // Opens panel 2 directly on tab 3 and returns, so the rest of this dialog is not drawn
            // in the same pass.
            if (HomeCard(cPriv, new Color(1, 0.78f, 0.45f), false, true)) { OpenHomeUi(2, 3); return; }
            Gui.Glyph(new Rect(cPriv.x + 18f, cPriv.y + (cPriv.height - 22f) / 2f, 22f, 22f), "lock", new Color(1, 0.78f, 0.45f));
            Gui.Text(new Rect(cPriv.x + 50f, cPriv.y, 260f, cPriv.height), "Quem pode visitar minha ilha", 16, Color.white, TextAnchor.MiddleLeft, 1);
            // Shows the four visit-permission flags on one line, each as coloured yes/no from On.
            Gui.TextFit(new Rect(cPriv.x + 310f, cPriv.y, cPriv.width - 326f, cPriv.height), "todos " + On(Save.homeOpen) + "  •  amigos " + On(Save.homeFriends) + "  •  família " + On(Save.homeFamily) + "  •  guilda " + On(Save.homeGuild), 12, Gui.GlassSub, TextAnchor.MiddleRight);
        }
    }
}
