/*
 * Draws animated IMGUI illustrations: a set of tutorial art panels chosen by an index, and a class
 * crest that shows the current weapon on a central disc while the other equipped weapons orbit it
 * on a flat ellipse. The rotation helpers change GUI.matrix so that later drawing turns about a
 * point, and every caller saves and restores the matrix around them. CrestOf keeps one CrestAnim
 * per id in crestAnims, so swap and spin state carries over between frames. DrawClassCrest updates
 * that state each call and then paints back-to-front: rear orbiters, halo and disc, the centre
 * weapon, then front orbiters. It draws each weapon through DrawWeaponArt.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>
        /// s picks the panel: cases 0 to 5 each draw their own scene, and any other value falls to
        /// default. a is an overall alpha that is multiplied into almost every colour, T is a time
        /// in seconds that drives all motion, and b is the area the art is laid out in.
        /// </summary>
        void DrawTreeGuideArt(int s, UnityEngine.Rect b, float a, float T)
        {
            // A near-zero alpha would make every shape invisible, so the method returns before
            // doing any layout.
            if (a < 0.01f) return;
            UnityEngine.Vector2 c = b.center;
            UnityEngine.Color gold = new UnityEngine.Color(1f, 0.86f, 0.42f, a);
            UnityEngine.Color rim = new UnityEngine.Color(0.01f, 0.01f, 0.03f, 0.9f * a);
            // pulse swings between 0 and 1 with a period of about 2π/2.4 ≈ 2.6 s, and cases 1 and
            // 3 reuse it for glow strength.
            float pulse = 0.5f + 0.5f * Mathf.Sin(T * 2.4f);
            switch (s)
            {
                case 0:
                    {
                        // Five nodes sit on a circle of radius 0.34 × width and turn slowly at
                        // 0.12 rad/s. The -π/2 offset places node 0 straight above the centre at
                        // T=0, because GUI y grows downward, and each later node is 72° further
                        // on.
                        const int Pts = 5;
                        float R = b.width * 0.34f;
                        int i;
                        for (i = 0; i < Pts; i++)
                        {
                            float a1 = i * Mathf.PI * 2f / Pts - Mathf.PI * 0.5f + T * 0.12f;
                            // a2 is the angle of the next node, so A→B draws the outer ring edges.
                            // For i=4, a2 wraps round to node 0 and closes the pentagon.
                            float a2 = a1 + Mathf.PI * 2f / Pts;
                            Vector2 A = c + new Vector2(Mathf.Cos(a1), Mathf.Sin(a1)) * R;
                            Vector2 B = c + new Vector2(Mathf.Cos(a2), Mathf.Sin(a2)) * R;
                            // Only the first three nodes are shown as active, with a bright spoke,
                            // a travelling spark and a glow. Indexing GroupColors by i needs at
                            // least five entries.
                            bool u = i < 3;
                            Color gc = PassiveTree.GroupColors[i];
                            TgLine(A, B, 1.2f, new Color(0.7f, 0.8f, 1f, 0.14f * a));
                            if (u)
                            {
                                TgLine(c, A, 6f, TgA(gc, 0.18f * a));
                                TgLine(c, A, 2.2f, TgA(Color.Lerp(gc, Color.white, 0.45f), a));
                                // run climbs from 0 to 1 every 1/0.35 ≈ 2.9 s and is offset by
                                // 0.31 per node so the sparks don't move together. sin(run·π)
                                // fades each spark in and out at the two ends of its spoke.
                                float run = Mathf.Repeat(T * 0.35f + i * 0.31f, 1f);
                                TgDot(Vector2.Lerp(c, A, run), 2.4f, new Color(1f, 1f, 1f, 0.8f * Mathf.Sin(run * Mathf.PI) * a));
                                TgDot(A, 15f * (1f + 0.08f * Mathf.Sin(T * 2.2f + i)), TgA(gc, 0.13f * a));
                            }
                            else TgLine(c, A, 1.5f, new Color(0.7f, 0.8f, 1f, 0.12f * a));
                            // A larger dark dot painted before a smaller coloured one leaves a
                            // dark outline, so these draw calls must stay in this order.
                            TgDot(A, 9f, rim);
                            TgDot(A, 7f, u ? TgA(gc, a) : TgA(Color.Lerp(gc, Color.black, 0.75f), a));
                            if (u) TgDot(A, 2.6f, new Color(1f, 1f, 1f, 0.9f * a));
                        }
                        // The hub is drawn after the loop so it covers the inner ends of all five
                        // spokes.
                        Gui.RadialGlow(new Rect(c.x - 50f, c.y - 50f, 100f, 100f), new Color(1f, 0.85f, 0.45f, 0.45f * a));
                        TgDot(c, 22f, rim);
                        TgDot(c, 19f, new Color(0.35f, 0.28f, 0.1f, a));
                        TgIcon(new Rect(c.x - 14f, c.y - 14f, 28f, 28f), treeGuideIcoStar, a);
                        Gui.RoundFrame(new Rect(c.x - 21f, c.y - 21f, 42f, 42f), gold, 2f, 21f);
                    }
                    break;
                case 1:
                    // Case 1 draws three orbs spaced 2.094 rad (≈2π/3) apart, circling a radius-60
                    // ring at 0.6 rad/s around a "+1" badge.
                    Gui.RoundFrame(new Rect(c.x - 60f, c.y - 60f, 120f, 120f), new Color(1f, 1f, 1f, 0.12f * a), 1f, 60f);
                    for (int L = 0; L < 3; L++)
                    {
                        float la = T * 0.6f + L * 2.094f;
                        Vector2 lp = c + new Vector2(Mathf.Cos(la), Mathf.Sin(la)) * 60f;
                        // L=0 takes Gui.Accent, L=1 takes Gui.Electric, and L=2 gets a fixed
                        // reddish colour.
                        Color lc = L == 1 ? Gui.Electric : L == 0 ? Gui.Accent : new Color(1f, 0.45f, 0.35f);
                        Gui.RadialGlow(new Rect(lp.x - 20f, lp.y - 20f, 40f, 40f), TgA(lc, 0.4f * a));
                        TgDot(lp, 9.5f, rim);
                        TgDot(lp, 7.5f, TgA(lc, a));
                        TgDot(lp + new Vector2(-2.2f, -2.2f), 2.2f, new Color(1f, 1f, 1f, 0.8f * a));
                    }
                    // The centre glow alpha follows pulse between 0.25·a and 0.40·a.
                    Gui.RadialGlow(new Rect(c.x - 62f, c.y - 62f, 124f, 124f), new Color(1f, 0.85f, 0.45f, (0.25f + 0.15f * pulse) * a));
                    TgDot(c, 35f, rim);
                    TgDot(c, 32f, new Color(0.3f, 0.24f, 0.08f, a));
                    Gui.RoundFrame(new Rect(c.x - 34f, c.y - 34f, 68f, 68f), gold, 2.5f, 34f);
                    Gui.Text(new Rect(c.x - 40f, c.y - 22f, 80f, 44f), "+1", 30, new Color(1f, 0.95f, 0.75f, a), TextAnchor.MiddleCenter, 2);
                    break;
                case 2:
                    {
                        Color EgC = PassiveTree.GroupColors[0];
                        // Case 2 uses three anchors: bl near the bottom-left, gem just off the
                        // centre, and ex near the top-right. A bright path with a moving spark
                        // runs from bl to gem, and a thin line joins gem to ex.
                        Vector2 bl = new Vector2(b.x + 36f, b.yMax - 44f);
                        Vector2 gem = new Vector2(c.x + 4f, c.y - 6f);
                        Vector2 ex = new Vector2(b.xMax - 32f, b.y + 38f);
                        TgLine(bl, gem, 6f, TgA(EgC, 0.18f * a));
                        TgLine(bl, gem, 2.2f, TgA(Color.Lerp(EgC, Color.white, 0.45f), a));
                        // The spark travels the full bl→gem path every 2.5 s.
                        float runF = Mathf.Repeat(T * 0.4f, 1f);
                        TgDot(Vector2.Lerp(bl, gem, runF), 2.4f, new Color(1f, 1f, 1f, 0.8f * Mathf.Sin(runF * Mathf.PI) * a));
                        TgLine(gem, ex, 1.8f, new Color(1f, 1f, 1f, 0.32f * a));
                        TgDot(bl, 12f, TgA(EgC, 0.13f * a));
                        TgDot(bl, 10.5f, rim);
                        TgDot(bl, 7.5f, TgA(EgC, a));
                        // Two 26-px crossing lines over the bl dot form a crosshair.
                        TgLine(bl - new Vector2(13f, 0f), bl + new Vector2(13f, 0f), 1.5f, new Color(1f, 1f, 1f, 0.55f * a));
                        TgLine(bl - new Vector2(0f, 13f), bl + new Vector2(0f, 13f), 1.5f, new Color(1f, 1f, 1f, 0.55f * a));
                        TgDot(bl, 3.3f, new Color(1f, 1f, 1f, 0.9f * a));
                        // The gem halo breathes by ±6% around 32.
                        TgDot(gem, 32f * (1f + 0.06f * Mathf.Sin(T * 2.2f)), TgA(EgC, 0.13f * a));
                        TgDot(gem, 26f, rim);
                        TgDot(gem, 23f, TgA(EgC, a));
                        TgIcon(new Rect(gem.x - 16f, gem.y - 16f, 32f, 32f), treeGuideIcoBig, a);
                        Gui.RoundFrame(new Rect(gem.x - 23f, gem.y - 23f, 46f, 46f), new Color(1f, 0.95f, 0.8f, 0.95f * a), 2f, 23f);
                        TgDot(ex, 10.5f, rim);
                        TgDot(ex, 7.5f, TgA(Color.Lerp(EgC, Color.black, 0.5f), a));
                        // The ring radius swings between 11 and 15 and its alpha between 0 and
                        // 0.8·a, both on the same sin(5T) so the ring is brightest when it is
                        // largest.
                        float rr = 13f + 2f * Mathf.Sin(T * 5f);
                        Gui.RoundFrame(new Rect(ex.x - rr, ex.y - rr, rr * 2f, rr * 2f),
                            new Color(1f, 1f, 1f, (0.4f + 0.4f * Mathf.Sin(T * 5f)) * a), 2f, rr);
                    }
                    break;
                case 3:
                    {
                        Color dark = new Color(0.18f, 0.12f, 0.04f, a);
                        // Case 3 stacks a gold bar with a check mark, a dark bar with a cross, and
                        // a coin labelled "Y". Each is placed relative to the one above it: 12 px
                        // below the gold bar, then 26 px below the dark bar to the coin centre.
                        Rect cu = new Rect(b.x + 24f, b.y + 32f, b.width - 48f, 42f);
                        Gui.SoftGlow(cu, new Color(1f, 0.78f, 0.35f, (0.16f + 0.14f * pulse) * a), 8f);
                        Gui.VGrad(cu, new Color(0.95f, 0.79f, 0.38f, a), new Color(0.8f, 0.57f, 0.17f, a), 7f);
                        Vector2 cuC = cu.center;
                        TgLine(cuC + new Vector2(-12f, 0f), cuC + new Vector2(-3f, 9f), 4f, dark);
                        TgLine(cuC + new Vector2(-3f, 9f), cuC + new Vector2(13f, -9f), 4f, dark);
                        Rect no = new Rect(b.x + 24f, cu.yMax + 12f, b.width - 48f, 36f);
                        Gui.VGrad(no, new Color(0.17f, 0.21f, 0.29f, 0.96f * a), new Color(0.11f, 0.14f, 0.2f, 0.96f * a), 7f);
                        Gui.RoundFrame(no, new Color(1f, 0.86f, 0.42f, 0.3f * a), 1f, 7f);
                        Vector2 noC = no.center;
                        TgLine(noC + new Vector2(-8f, -8f), noC + new Vector2(8f, 8f), 3f, new Color(1f, 1f, 1f, 0.85f * a));
                        TgLine(noC + new Vector2(-8f, 8f), noC + new Vector2(8f, -8f), 3f, new Color(1f, 1f, 1f, 0.85f * a));
                        Vector2 ball = new Vector2(c.x, no.yMax + 26f);
                        // The darker disc shifted 2 px down acts as the coin's edge or shadow.
                        TgDot(ball + new Vector2(0f, 2f), 15f, new Color(0.55f, 0.36f, 0.05f, a));
                        TgDot(ball, 15f, new Color(1f, 0.78f, 0.2f, a));
                        TgDot(ball, 10f, new Color(1f, 0.88f, 0.42f, a));
                        Gui.RoundFrame(new Rect(ball.x - 10f, ball.y - 10f, 20f, 20f), new Color(0.8f, 0.55f, 0.1f, a), 1.5f, 10f);
                        Gui.Text(new Rect(ball.x - 10f, ball.y - 10f, 20f, 20f), "Y", 13, new Color(0.62f, 0.38f, 0.04f, a), TextAnchor.MiddleCenter, 0);
                    }
                    break;
                case 4:
                    {
                        Color ep = treeGuideWCol;
                        // armorSpot is true for the first half of each 1/0.6 ≈ 1.67 s cycle.
                        // (sl==0)==armorSpot makes slot 0 glow in that half and slot 1 in the
                        // other, so exactly one slot is lit at any time.
                        bool armorSpot = Mathf.Repeat(T * 0.6f, 1f) < 0.5f;
                        for (int sl = 0; sl < 2; sl++)
                        {
                            // The right cell starts 84 px from the right edge, which is a 26 px
                            // margin plus the 58 px cell, mirroring the left cell.
                            Rect cell = sl == 0 ? new Rect(b.x + 26f, b.y + 22f, 58f, 58f) : new Rect(b.xMax - 84f, b.y + 22f, 58f, 58f);
                            bool glow = (sl == 0) == armorSpot;
                            // The black rect offset 4 px down is a drop shadow, drawn before the
                            // glow and the cell body.
                            Gui.RoundRect(new Rect(cell.x, cell.y + 4f, cell.width, cell.height), new Color(0f, 0f, 0f, 0.28f * a), 10f);
                            if (glow) Gui.SoftGlow(cell, TgA(ep, 0.3f * a), 8f);
                            Gui.RoundRect(cell, new Color(0.06f, 0.07f, 0.13f, 0.85f * a), 10f);
                            Gui.RoundFrame(cell, TgA(ep, (glow ? 0.95f : 0.45f) * a), 2f, 10f);
                            TgIcon(new Rect(cell.x + 7f, cell.y + 7f, cell.width - 14f, cell.height - 14f),
                                sl == 0 ? treeGuideIcoA : treeGuideIcoB, a);
                            // The key label sits 9 px below its cell and is highlighted together
                            // with that cell.
                            TgKey(new Rect(cell.center.x - 15f, cell.yMax + 9f, 30f, 26f), sl == 0 ? "Q" : "E", a, glow);
                        }
                        float vw = 30f, gp = 8f;
                        // Four 30-px cells with three 8-px gaps span 144 px, so vx = c.x − 72
                        // centres the row. TreeGuideNums needs at least four entries.
                        float vx = c.x - (vw * 4f + gp * 3f) / 2f;
                        float vy = b.yMax - 44f;
                        for (int dot = 0; dot < 4; dot++)
                        {
                            Rect cell = new Rect(vx + dot * (vw + gp), vy, vw, vw);
                            Color p = BuffSkills.GroupColor(dot);
                            Gui.RoundRect(cell, TgA(p, 0.16f * a), 6f);
                            Gui.RoundFrame(cell, TgA(p, 0.7f * a), 1.5f, 6f);
                            Gui.Text(cell, TreeGuideNums[dot], 14, new Color(1f, 1f, 1f, 0.9f * a), TextAnchor.MiddleCenter, 1);
                        }
                    }
                    break;
                case 5:
                    {
                        Color ePc = treeGuideWCol;
                        // Case 5 places a sword orb oa at the left and a star target ob at the
                        // top-right. Five dots at t = 1/6 … 5/6 mark the path between them without
                        // touching either end.
                        Vector2 oa = new Vector2(b.x + 60f, b.y + 72f);
                        Vector2 ob = new Vector2(b.xMax - 40f, b.y + 42f);
                        int dN;
                        for (dN = 0; dN < 5; dN++)
                            TgDot(Vector2.Lerp(oa, ob, (dN + 1) / 6f), 1.8f, new Color(1f, 0.86f, 0.42f, 0.4f * a));
                        Gui.RadialGlow(new Rect(oa.x - 50f, oa.y - 50f, 100f, 100f), TgA(ePc, 0.3f * a));
                        TgDot(oa, 34f, rim);
                        TgDot(oa, 31f, TgA(Color.Lerp(ePc, Color.black, 0.6f), a));
                        TgIcon(new Rect(oa.x - 22f, oa.y - 22f, 44f, 44f), treeGuideIcoSword, a);
                        Gui.RoundFrame(new Rect(oa.x - 33f, oa.y - 33f, 66f, 66f), TgA(ePc, 0.9f * a), 2f, 33f);
                        int cN;
                        for (cN = 0; cN < 2; cN++)
                        {
                            // Two chevrons half a cycle apart rise 26 px beside the sword every
                            // 1.25 s, fading in and out through sin(cr·π).
                            float cr = Mathf.Repeat(T * 0.8f + cN * 0.5f, 1f);
                            Vector2 cc = new Vector2(oa.x + 46f, oa.y + 14f - cr * 26f);
                            Color clr = new Color(0.55f, 1f, 0.6f, Mathf.Sin(cr * Mathf.PI) * a);
                            TgLine(cc + new Vector2(-7f, 6f), cc, 3f, clr);
                            TgLine(cc, cc + new Vector2(7f, 6f), 3f, clr);
                        }
                        float rA = T * 0.5f;
                        // dN is reused to draw eight rays 45° apart that turn at 0.5 rad/s around
                        // the star.
                        for (dN = 0; dN < 8; dN++)
                        {
                            float ang = rA + dN * Mathf.PI / 4f;
                            TgLine(ob, ob + new Vector2(Mathf.Cos(ang), Mathf.Sin(ang)) * 32f, 2f,
                                new Color(1f, 0.86f, 0.42f, 0.35f * a));
                        }
                        TgDot(ob, 23f, rim);
                        TgDot(ob, 20f, new Color(0.35f, 0.28f, 0.1f, a));
                        TgIcon(new Rect(ob.x - 14f, ob.y - 14f, 28f, 28f), treeGuideIcoStar, a);
                        Gui.RoundFrame(new Rect(ob.x - 22f, ob.y - 22f, 44f, 44f), gold, 2.5f, 22f);
                        Rect bar = new Rect(b.x + 20f, b.yMax - 38f, b.width - 40f, 12f);
                        // The progress bar refills every 4 s.
                        float prog = Mathf.Repeat(T * 0.25f, 1f);
                        Gui.RoundRect(new Rect(bar.x - 1f, bar.y - 1f, bar.width + 2f, bar.height + 2f), new Color(0f, 0f, 0f, 0.4f * a), 7f);
                        Gui.RoundRect(bar, new Color(0.1f, 0.1f, 0.14f, 0.7f * a), 6f);
                        // The fill is never narrower than the bar height, so its rounded ends keep
                        // their shape. For example, a 200-px bar at prog 0.02 would give 4 px,
                        // which is raised to 12.
                        float fillW = Mathf.Max(bar.height, bar.width * prog);
                        Gui.RoundRect(new Rect(bar.x, bar.y, fillW, bar.height), TgA(ePc, a), 6f);
                        // The sheen strip is inset 2 px on each side, and its width is clamped at
                        // 0 so it cannot go negative.
                        Gui.RoundRect(new Rect(bar.x + 2f, bar.y + 1f, Mathf.Max(0f, fillW - 4f), bar.height * 0.38f), new Color(1f, 1f, 1f, 0.25f * a), 3f);
                    }
                    break;
                default:
                    {
                        // Default panel: a mouse outline followed by keys. hl advances about every
                        // 0.71 s through six targets: 0 is the left mouse button, then Q, E, R,
                        // Shift and Tab.
                        int hl = Mathf.FloorToInt(T * 1.4f) % 6;
                        Rect bg = new Rect(b.x + 24f, b.y + 24f, 34f, 50f);
                        Gui.RoundRect(new Rect(bg.x - 1.5f, bg.y - 1.5f, bg.width + 3f, bg.height + 3f), new Color(0f, 0f, 0f, 0.35f * a), 17f);
                        Gui.RoundFrame(bg, new Color(1f, 1f, 1f, 0.85f * a), 2f, 17f);
                        Gui.RoundRect(new Rect(bg.x + 3f, bg.y + 3f, bg.width / 2f - 4f, bg.height * 0.4f),
                            new Color(1f, 0.82f, 0.3f, (hl == 0 ? 0.95f : 0.45f) * a), 8f);
                        Gui.RoundRect(new Rect(bg.center.x - 1f, bg.y + 4f, 2f, bg.height * 0.34f), new Color(1f, 1f, 1f, 0.85f * a), 1f);
                        float kx = bg.xMax + 14f, ky = b.y + 30f;
                        TgKey(new Rect(kx, ky, 30f, 30f), "Q", a, hl == 1);
                        TgKey(new Rect(kx + 36f, ky, 30f, 30f), "E", a, hl == 2);
                        TgKey(new Rect(kx + 72f, ky, 30f, 30f), "R", a, hl == 3);
                        TgKey(new Rect(b.x + 24f, b.y + 92f, 66f, 30f), "Shift", a, hl == 4);
                        TgKey(new Rect(b.x + 100f, b.y + 92f, 54f, 30f), "Tab", a, hl == 5);
                        // rt lights one of three markers, moving to the next about every 1.43 s.
                        int rt = Mathf.FloorToInt(T * 0.7f) % 3;
                        for (int m = 0; m < 3; m++)
                        {
                            // The markers sit 34 px apart and are centred on c.x.
                            Vector2 mp = new Vector2(c.x - 34f + m * 34f, b.yMax - 30f);
                            bool on = m == rt;
                            Color mc = on ? treeGuideWCol : new Color(0.6f, 0.65f, 0.8f);
                            TgDot(mp, on ? 12f : 9f, rim);
                            TgDot(mp, on ? 10f : 7f, TgA(mc, on ? a : 0.5f * a));
                            if (on) Gui.RoundFrame(new Rect(mp.x - 12f, mp.y - 12f, 24f, 24f), gold, 1.5f, 12f);
                        }
                    }
                    break;
            }
        }
        static void UiRotate(float deg, Vector2 p)
        {
            // Multiplying the current matrix by translate(p)·rotate·translate(−p) rotates later
            // drawing by deg about p while keeping any existing transform. The effect builds up,
            // so callers restore the saved matrix afterward.
            GUI.matrix = GUI.matrix
                * Matrix4x4.TRS(p, Quaternion.Euler(0f, 0f, deg), Vector3.one)
                * Matrix4x4.TRS(-p, Quaternion.identity, Vector3.one);
        }
        static void UiLine(Vector2 a, Vector2 b, float w, Color c)
        {
            // The line is an unrotated rect of length len, centred on the stroke width, that is
            // rotated about its start point a to the segment's angle.
            Vector2 dir = b - a;
            float len = dir.magnitude;
            // Segments shorter than half a pixel are skipped, since they draw nothing visible and
            // have no stable direction.
            if (len < 0.5f) return;
            Matrix4x4 old = GUI.matrix;
            UiRotate(Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg, a);
            Gui.Rect(new Rect(a.x, a.y - w / 2f, len, w), c);
            GUI.matrix = old;
        }
        static void UiDiamond(Vector2 c, float half, Color fill, Color edge, float edgeW, float radius = 6f)
        {
            Matrix4x4 old = GUI.matrix;
            UiRotate(45f, c);
            // half is the distance from the centre to each corner after the 45° turn, so side =
            // half·√2. For half = 10, the side is 14.14 and the corners land 10 px out.
            float side = half * 1.4142f;
            Rect box = new Rect(c.x - side / 2f, c.y - side / 2f, side, side);
            // A fill or edge with zero alpha is skipped entirely.
            if (fill.a > 0f) Gui.RoundRect(box, fill, radius);
            if (edge.a > 0f) Gui.RoundFrame(box, edge, edgeW, radius);
            GUI.matrix = old;
        }
        CrestAnim CrestOf(uint id) {
            CrestAnim o;
            // A missing id gets a new CrestAnim that is stored in the dictionary, so later frames
            // keep animating the same state.
            if (!crestAnims.TryGetValue(id, out o)) { o = new CrestAnim(); crestAnims[id] = o; }
            return o;
        }
        /// <summary>
        /// The crest is drawn as a cluster of up to three weapons centred on r, scaled from half
        /// the width of r.
        /// </summary>
        void DrawClassCrest(Rect r, int[] equipped, int current, CrestAnim anim, Color accent, float xpFill = -1f)
        {
            float now = Time.unscaledTime;
            Vector2 c = r.center;
            float R = r.width * 0.5f;
            List<int> list = new List<int>(3);
            // current goes first and becomes the centre. When current is negative, the first
            // non-negative equipped entry takes the centre instead. Entries equal to current are
            // skipped, and the list stops at three.
            if (current >= 0) list.Add(current);
            if (equipped != null)
            {
                foreach (int wi in equipped)
                    if (wi >= 0 && wi != current && list.Count < 3) list.Add(wi);
            }
            // With no valid weapon the method returns before touching anim.
            if (list.Count == 0) return;
            if (anim.lastCur != current)
            {
                // The swap animation starts only when the previous value was non-negative, so a
                // change away from a negative lastCur just records the new value.
                if (anim.lastCur >= 0) anim.swap = 1f;
                anim.lastCur = current;
            }
            // swap falls from 1 to 0 in 1/1.6 ≈ 0.63 s, and SmoothStep eases it. The spin speed
            // runs from 544°/s just after a swap down to the idle 24°/s.
            anim.swap = Mathf.MoveTowards(anim.swap, 0f, Time.unscaledDeltaTime * 1.6f);
            float sw = Mathf.SmoothStep(0f, 1f, anim.swap);
            anim.ang += Time.unscaledDeltaTime * (24f + sw * 520f);
            int orbitN = list.Count - 1;
            // An ellipse 1.72R wide and 0.5R tall makes the orbit read as a tilted ring.
            float rx = R * 1.72f, ry = R * 0.5f;
            Vector2[] pos = new Vector2[orbitN];
            float[] depth = new float[orbitN];
            void Orbiter(int idx)
            {
                // depth = sin(angle) runs from −1 to 1. Because GUI y grows downward, orbiters
                // lower on screen count as nearer and are drawn larger (0.83R→1.26R) and more
                // opaque (0.45→1). list[idx+1] skips the centre weapon.
                float near = Mathf.InverseLerp(-1f, 1f, depth[idx]);
                float sz = Mathf.Lerp(R * 0.83f, R * 1.26f, near);
                DrawWeaponArt(list[idx + 1], pos[idx], sz, Mathf.Lerp(0.45f, 1f, near), false, 0f);
            }
            for (int oi = 0; oi < orbitN; oi++)
            {
                // With two orbiters the spacing is 180°, so they sit opposite each other.
                float ang = (anim.ang + oi * (360f / Mathf.Max(2, orbitN))) * Mathf.Deg2Rad;
                pos[oi] = c + new Vector2(Mathf.Cos(ang) * rx, Mathf.Sin(ang) * ry);
                depth[oi] = Mathf.Sin(ang);
            }
            // 44 faint dots trace the orbit ellipse and drift round it at 0.3 rad/s.
            for (int k = 0; k < 44; k++)
            {
                float ta = k / 44f * Mathf.PI * 2f + now * 0.3f;
                Vector2 q = c + new Vector2(Mathf.Cos(ta) * rx, Mathf.Sin(ta) * ry);
                Gui.Rect(new Rect(q.x - 1f, q.y - 1f, 2f, 2f), new Color(0.8f, 0.9f, 1f, 0.22f));
            }
            for (int sp = 0; sp < 8; sp++)
            {
                // Eight sparkles follow independent sine paths within ±1.5R by ±0.8R, and their
                // size and alpha twinkle together.
                float st = now * 0.5f + sp * 1.1f;
                Vector2 sq = c + new Vector2(Mathf.Cos(st * 1.2f + sp) * R * 1.5f, Mathf.Sin(st + sp * 2f) * R * 0.8f);
                float tw = 0.4f + 0.6f * Mathf.Abs(Mathf.Sin(now * 2.4f + sp));
                float ss = 2f + tw * 2f;
                Gui.RoundRect(new Rect(sq.x - ss / 2f, sq.y - ss / 2f, ss, ss), new Color(0.85f, 0.95f, 1f, 0.45f * tw), ss / 2f);
            }
            // Orbiters in the back half are drawn before the halo and disc so the disc covers
            // them. The front half is drawn last, which makes these loops order-dependent.
            for (int bi = 0; bi < orbitN; bi++)
                if (depth[bi] < 0f) Orbiter(bi);
            // The halo takes the centre weapon's effect colour, and its alpha rises from 0.18 to
            // 0.33 during a swap.
            Color fx = WeaponRegistry.Sample(list[0]).FxColor;
            float halo = R * (1.02f + 0.03f * Mathf.Sin(now * 3f));
            Gui.RoundRect(new Rect(c.x - halo, c.y - halo, halo * 2f, halo * 2f), new Color(fx.r, fx.g, fx.b, 0.18f + 0.15f * sw), halo);
            Rect disc = new Rect(c.x - R * 0.9f, c.y - R * 0.9f, R * 1.8f, R * 1.8f);
            Gui.RoundRect(disc, HudGlass.Gray(0.78f), R * 0.9f);
            Gui.RoundFrame(disc, new Color(1f, 1f, 1f, 0.28f), 1.2f, R * 0.9f);
            // The default xpFill of −1 means no ring is drawn. Any other value is clamped to 0–1.
            if (xpFill >= 0f) RingProgress(c, R * 0.92f, Mathf.Clamp01(xpFill));
            // During a swap the centre icon grows by up to 12% and is spun through swap.
            DrawWeaponArt(list[0], c, R * (1.25f + 0.12f * sw), 1f, true, sw);
            for (int fi = 0; fi < orbitN; fi++)
                if (depth[fi] >= 0f) Orbiter(fi);
        }
        void DrawWeaponArt(int w, Vector2 p, float size, float alpha, bool center, float swap)
        {
            float now = Time.unscaledTime;
            // Orbiting weapons get a coloured glow and a round plate behind the icon. The centre
            // weapon relies on the crest disc instead, and the plate is drawn even when no icon is
            // found.
            Color fx = WeaponRegistry.Sample(w).FxColor;
            Texture2D ico = ItemIcons.Get(ItemGen.Starter(w));
            if (!center)
            {
                Gui.RoundRect(new Rect(p.x - size * 0.42f, p.y - size * 0.42f, size * 0.84f, size * 0.84f),
                    new Color(fx.r, fx.g, fx.b, 0.16f * alpha), size * 0.42f);
                Rect plate = new Rect(p.x - size * 0.34f, p.y - size * 0.34f, size * 0.68f, size * 0.68f);
                Gui.RoundRect(plate, HudGlass.Gray(0.55f * alpha), size * 0.34f);
                // The frame colour is the effect colour blended 40% toward white.
                Gui.RoundFrame(plate, new Color(Mathf.Lerp(fx.r, 1f, 0.4f), Mathf.Lerp(fx.g, 1f, 0.4f), Mathf.Lerp(fx.b, 1f, 0.4f), 0.7f * alpha),
                    1.4f, size * 0.34f);
            }
            if (ico == null) return;
            Color oldCol = GUI.color;
            Matrix4x4 oldMat = GUI.matrix;
            // The bob and the tilt are phased by the weapon id so that different weapons move out
            // of step. The bob is 3% of size.
            float bob = Mathf.Sin(now * 2f + w) * size * 0.03f;
            // swap·360 adds one extra full turn that unwinds as swap decays from 1 to 0.
            UiRotate((center ? -18f : -12f) + Mathf.Sin(now * 1.3f + w) * 6f + swap * 360f, p);
            float s = size * (center ? 0.72f : 0.62f);
            GUI.color = new Color(0f, 0f, 0f, 0.45f * alpha);
            // A dark copy offset by (2, 4) is drawn first as a shadow, and the tinted icon is
            // drawn on top. GUI.color and the matrix are restored afterward so later GUI drawing
            // is unaffected.
            GUI.DrawTexture(new Rect(p.x - s / 2f + 2f, p.y - s / 2f + 4f + bob, s, s), ico, ScaleMode.ScaleToFit, true);
            GUI.color = new Color(1f, 1f, 1f, alpha);
            GUI.DrawTexture(new Rect(p.x - s / 2f, p.y - s / 2f + bob, s, s), ico, ScaleMode.ScaleToFit, true);
            GUI.matrix = oldMat;
            GUI.color = oldCol;
        }
    }
}
