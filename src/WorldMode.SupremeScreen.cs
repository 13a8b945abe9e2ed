/*
 * Draws a timed full-screen GL overlay during IMGUI repaint. SupremeScreen.Tick decides whether it
 * runs and supplies two clocks: age, which drives a 1.9-second entry, and rollAge, which drives
 * the phase after it. Each frame first draws a batch with riftAlphaMat: a vignette, letterbox bars
 * and a dark per-theme underlay from the first switch. It then draws a batch with riftAddMat:
 * flashes, speed lines, shock rings, sparks, a per-theme bright layer from the second switch, and
 * two central glows. SupremeScreen.Theme selects the cases, and every size scales with screen
 * height through S.
 */
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>
        /// Reads Event.current, so it only does work when called during IMGUI event handling. Every
        /// early return happens before GL.PushMatrix, which is paired with the PopMatrix at the
        /// end.
        /// </summary>
        void DrawSupremeScreen()
        {
            // IMGUI can run several event types per frame, such as layout and input. Drawing only
            // on Repaint keeps the overlay from being issued more than once a frame.
            if (Event.current.type != EventType.Repaint) return;
            // When Tick returns false nothing is drawn. Otherwise age, compared against enterDur
            // below, picks the phase.
            if (!SupremeScreen.Tick(out float age, out float rollAge)) return;
            RiftMats();
            if (riftAlphaMat == null) return;

            // t is unscaled time, so looping motion keeps running when Time.timeScale is changed.
            float sw = Screen.width, sh = Screen.height, t = Time.unscaledTime;
            // S scales against a 1080-pixel-tall screen. At 1440 pixels S is about 1.33, so a 6 *
            // S shake becomes 8 pixels.
            float S = sh / 1080f;
            const float enterDur = 1.9f, holdT = 1.2f;
            int theme = SupremeScreen.Theme;
            Color acc = SupremeScreen.ThemeColor(theme);
            Color glow = Color.Lerp(acc, Color.white, 0.55f);
            bool enter = age <= enterDur;
            // In entry, fade rises from 0 to 1 over the first 0.15 s and falls back to 0 over the
            // last NarrIn seconds before enterDur. In the roll phase it is (1 - rollAge / 1.2)
            // times (0.4 + 0.6 * min(rollAge / 0.12, 1)). That gives 0.4 at rollAge 0, 0.9 at
            // 0.12, 0.5 at 0.6 and 0 from 1.2 on.
            float fade = enter
                ? Mathf.Clamp01(age / 0.15f) * (1f - Mathf.Clamp01((age - (enterDur - NarrIn)) / NarrIn))
                : Mathf.Clamp01(1f - rollAge / holdT) * (0.4f + 0.6f * Mathf.Clamp01(rollAge / 0.12f));
            // flash is 1 at the start of each phase and reaches 0 after 0.9 s of age or 0.6 s of
            // rollAge. At age 0.45 it is 0.5.
            float flash = enter ? Mathf.Clamp01(1f - age / 0.9f) : Mathf.Clamp01(1f - rollAge / 0.6f);
            Vector2 c = new Vector2(sw * 0.5f, sh * 0.5f);
            // For the first half-second of entry the centre jitters by up to 6 * S pixels,
            // shrinking linearly (3 * S at age 0.25). Every shape placed relative to c shakes with
            // it.
            if (enter && age < 0.5f)
                c += new Vector2(Mathf.Sin(t * 83f), Mathf.Cos(t * 71f)) * 6f * S * (1f - age / 0.5f);

            // LoadPixelMatrix makes coordinates screen pixels with y = 0 at the bottom edge and y
            // = sh at the top. All positions below use this convention.
            GL.PushMatrix();
            GL.LoadPixelMatrix();
            riftAlphaMat.SetPass(0);
            GL.Begin(GL.TRIANGLES);
            GLVignette(sw, sh, acc, fade);

            const float Impact = 0.35f, Shatter = 0.4f;
            // letterK is 0 in the roll phase. In entry it eases up over the first AltarStepRise
            // seconds and eases back down during the final Shatter seconds, from age 1.5 to 1.9.
            float letterK = enter ? Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(age / AltarStepRise))
                                       * (1f - Mathf.SmoothStep(0f, 1f, Mathf.Clamp01((age - (enterDur - Shatter)) / Shatter))) : 0f;
            // At full letterK each bar is 10% of sh, 108 pixels on a 1080-pixel screen. Below half
            // a pixel the bars are skipped.
            float bar = sh * 0.1f * letterK;
            if (bar > 0.5f)
            {
                GLQuad(0f, sh - bar, sw, sh, new Color(0f, 0f, 0f, 0.92f));
                GLQuad(0f, 0f, sw, bar, new Color(0f, 0f, 0f, 0.92f));
            }

            // Underlay for themes 13, 11, 2 and 7. Any other theme adds nothing in this batch.
            switch (theme)
            {
                case 13:
                    float expand = enter ? Mathf.Clamp01(age / NarrOut) : 1f;
                    // ease bends expand so the bands grow fast, then slow: expand 0.5 gives ease
                    // 0.75.
                    float ease = 1f - (1f - expand) * (1f - expand);
                    float shutter = enter ? Mathf.Clamp01((age - 1.15f) / 0.6f) : 1f;
                    Color olA = new Color(0.22f, 0.2f, 0.18f, 0.94f * fade), olB = new Color(NarrOut, 0.27f, 0.23f, 0.94f * fade);
                    // shutter runs from age 1.15 to 1.75 and is squared, so the bands start moving
                    // slowly (a quarter of 0.6 * sh at shutter 0.5). In the roll phase open keeps
                    // growing by 0.9 * sh per second, carrying the bands off screen.
                    float open = shutter * shutter * sh * 0.6f + (enter ? 0f : rollAge * sh * 0.9f);
                    // Ten columns sit on both horizontal edges. The band at y = 0 reaches up to yT
                    // and slides toward negative y as open grows, while the band at sh slides past
                    // the top. Colours alternate by column parity and are swapped between the two
                    // edges.
                    for (int i = 0; i < 10; i++)
                    {
                        float x0 = sw * i / 10f, x1 = sw * (i + 1) / 10f;
                        float yT = sh * (0.12f + 0.08f * H01(i, PFine)) * ease, yB = sh * (0.12f + 0.08f * H01(i, PObsidian)) * ease;
                        GLQuad(x0, -open * (0.8f + 0.4f * H01(i, PPolished)), x1, yT - open * (0.8f + 0.4f * H01(i, PPolished)), i % 2 == 0 ? olA : olB);
                        GLQuad(x0, sh - yB + open * AltarStepRise, x1, sh + open * AltarStepRise, i % 2 == 0 ? olB : olA);
                    }
                    // Six rows do the same along the left and right edges and move outward by open
                    // * NarrOut.
                    for (int i = 0; i < 6; i++)
                    {
                        float y0 = sh * i / 6f, y1 = sh * (i + 1) / 6f;
                        float xL = sw * (0.08f + 0.06f * H01(i, 24)) * ease, xR = sw * (0.08f + 0.06f * H01(i, 25)) * ease;
                        GLQuad(-open * NarrOut, y0, xL - open * NarrOut, y1, i % 2 == 0 ? olA : olB);
                        GLQuad(sw - xR + open * NarrOut, y0, sw + open * NarrOut, y1, i % 2 == 0 ? olB : olA);
                    }
                    break;
                case 11:
                    for (int i = 0; i < 34; i++)
                    {
                        // side = i % 4 assigns glows to the edges in turn: 0 bottom, 1 top, 2
                        // left, 3 right. u places each glow along its edge.
                        int side = i % 4; float u = H01(i, 3);
                        Vector2 v = side == 0 ? new Vector2(u * sw, 0f) : side == 1 ? new Vector2(u * sw, sh)
                            : side == 2 ? new Vector2(0f, u * sh) : new Vector2(sw, u * sh);
                        // pull goes from 0 to 1 over 0.6 s of entry, then keeps rising in the roll
                        // phase (1.6 at rollAge 0.4). This draws the blobs further toward c while
                        // their size grows by 1 + rollAge.
                        float pull = enter ? Mathf.Clamp01(age / 0.6f) : 1f + rollAge * 1.5f;
                        GLGlow(Vector2.Lerp(v, c, 0.28f * pull + 0.05f * Mathf.Sin(t * 2f + i)), sh * (0.18f + 0.12f * H01(i, 5)) * (enter ? 1f : 1f + rollAge),
                            new Color(0.03f, 0.01f, 0.06f, 0.82f * fade));
                    }
                    break;
                case 2:
                    // sizeK grows over NarrIn seconds of entry and shrinks to 0 within 0.5 s of
                    // the roll. Squaring it in size softens the start of each change.
                    float sizeK = enter ? Mathf.Clamp01(age / NarrIn) : 1f - Mathf.Clamp01(rollAge / 0.5f);
                    float size = sw * 0.07f * sizeK * sizeK;
                    for (int l = 0; l < 24; l++)
                    {
                        float y0 = sh * l / SvmFogCell, y1 = sh * (l + 1) / SvmFogCell;
                        // A slice's bottom edge uses the H01 values of index l + 1, the same ones
                        // the next slice uses for its top. The 24 slices therefore join into one
                        // continuous jagged column around c.x.
                        float x0 = c.x + (H01(l, 7) - 0.5f) * sw * 0.09f, x1 = c.x + (H01(l + 1, 7) - 0.5f) * sw * 0.09f;
                        float m0 = size * (RollTime + 0.6f * H01(l, 8)), m1 = size * (RollTime + 0.6f * H01(l + 1, 8));
                        Color f0 = new Color(0.03f, 0f, 0.06f, 0.96f * fade);
                        // Two triangles fill the trapezoid between the top edge (x0 ± m0) and the
                        // bottom edge (x1 ± m1).
                        GLTri(new Vector2(x0 - m0, y0), new Vector2(x0 + m0, y0), new Vector2(x1 + m1, y1), f0, f0, f0);
                        GLTri(new Vector2(x0 - m0, y0), new Vector2(x1 + m1, y1), new Vector2(x1 - m1, y1), f0, f0, f0);
                    }
                    break;
                case 7:
                    // In the roll phase SupHeart is fed rollAge shifted by NarrOut. The resulting
                    // hb brightens this second, red vignette.
                    float hb = SupHeart(enter ? age : rollAge + NarrOut);
                    GLVignette(sw, sh, new Color(1f, 0.05f, 0.1f), fade * (0.55f + NarrIn * hb));
                    for (int g = 0; g < PObsidian; g++)
                    {
                        // Each glow stays at size zero until Impact (0.35 s) plus a per-glow
                        // offset of up to 0.4 * H01, then grows to full over 0.2 s. In the roll
                        // phase all glows are full size.
                        float delay = enter ? Mathf.Clamp01((age - Impact - H01(g, 34) * 0.4f) / 0.2f) : 1f;
                        GLGlow(c + new Vector2((H01(g, 31) - 0.5f) * sw * 0.95f, (H01(g, ExploreCell) - 0.5f) * sh * RiftClose),
                            (TunnelCeil + TrSpeed * H01(g, 33)) * S * delay * (1f + 0.15f * hb), new Color(NarrOut, 0f, 0.03f, 0.6f * fade));
                    }
                    break;
            }
            // Closes the first batch. The next material is bound with SetPass between batches, not
            // inside one.
            GL.End();

            riftAddMat.SetPass(0);
            GL.Begin(GL.TRIANGLES);
            // Entry flash is a full-screen quad whose alpha falls from 0.55 to 0 by age 0.18
            // (0.275 at 0.09). It ignores fade.
            if (enter && age < 0.18f) GLQuad(0f, 0f, sw, sh, SA(Color.Lerp(acc, Color.white, 0.6f), 0.55f * (1f - age / 0.18f)));
            if (!enter && rollAge < 0.12f) GLQuad(0f, 0f, sw, sh, SA(glow, NarrOut * (1f - rollAge / 0.12f)));
            // The 0.4 + 0.6 * flash term keeps the 72 speed lines at 40% of their fade-scaled
            // alpha once the flash has passed.
            GLSpeedLines(c, sw, sh, sh * 0.24f, SA(Color.Lerp(acc, Color.white, RollTime), 0.32f * fade * (0.4f + 0.6f * flash)), 72);

            // Shock ring start times: three in entry at 0.02, 0.22 and 0.5 s, and two in the roll
            // phase at 0 and 0.18 s.
            float[] mark = enter ? new float[] { 0.02f, 0.22f, 0.5f } : new float[] { 0f, 0.18f };
            foreach (float m in mark)
            {
                float age0 = (enter ? age : rollAge) - m;
                if (age0 < 0f || age0 > 0.9f) continue;
                // Each ring lives 0.9 s, and its radius follows the square root of progress. At
                // age0 0.225 a ring is halfway from 5% of sh to 75% of the larger screen side.
                // Thickness shrinks from 26 * S by AltarTopR * S per second.
                GLRing(c, Mathf.Lerp(sh * 0.05f, Mathf.Max(sw, sh) * 0.75f, Mathf.Sqrt(age0 / 0.9f)),
                    (26f - AltarTopR * age0) * S, SA(glow, 0.65f * (1f - age0 / 0.9f) * fade), 1f, 64);
            }
            // Each of the CorruptActiveCap sparks gets its own delay of up to 0.5 s, plus its own
            // lifetime, angle and distance from H01 with fixed keys.
            for (int p = 0; p < CorruptActiveCap; p++)
            {
                float delay = H01(p, 41) * 0.5f, age0 = (enter ? age : rollAge) - delay;
                if (age0 < 0f) continue;
                float dur = RollTime + 0.6f * H01(p, 42), ang = H01(p, 43) * Mathf.PI * 2f;
                if (age0 > dur) continue;
                float dist = (500f + 900f * H01(p, 44)) * S;
                // Travel is dist * age0 * (1 - 0.35 * age0), which slows over time. At age0 = 1
                // the head sits 0.65 * dist from c.
                Vector2 head = c + new Vector2(Mathf.Cos(ang), Mathf.Sin(ang)) * dist * age0 * (1f - 0.35f * age0);
                // tail is only a direction and length, not a point. The streak runs from head -
                // tail to head.
                Vector2 tail = new Vector2(Mathf.Cos(ang), Mathf.Sin(ang)) * (AltarTopR + 30f * H01(p, LegendLevel)) * S;
                float life = (1f - age0 / dur) * fade;
                // The streak fades from transparent at the tail to its head colour. Every third
                // spark (p % 3 == 0) has a white head; the rest use glow.
                GLLine(head - tail, head, (2f + 3f * H01(p, ItemSwing)) * S, SA(acc, 0f), SA(p % 3 == 0 ? Color.white : glow, life));
            }

            // Themes 8, 13, 2, 0, 11, 7 and 10 have their own cases, and any other value falls to
            // default.
            switch (theme)
            {
                case 8:
                    // Two rows of 34 flame tongues. r = 0 stands on the bottom edge and points up
                    // (sgn 1); r = 1 hangs from the top and points down.
                    for (int r = 0; r < 2; r++)
                    {
                        for (int seg = 0; seg < 34; seg++)
                        {
                            float x = (seg + 0.5f) / TrSpeed * sw + Mathf.Sin(t * 3f + seg) * TunnelCeil * S;
                            float down = sh * (r == 0 ? 0.2f + 0.26f * H01(seg, 1) : 0.1f + 0.12f * H01(seg, PTile)) * fade * (0.75f + AltarStepRise * Mathf.Sin(t * 10f + seg * KPersp));
                            float hw = sw / TrSpeed * KPersp, y0 = r == 0 ? 0f : sh, sgn = r == 0 ? 1f : -1f;
                            Vector2 apex = new Vector2(x + Mathf.Sin(t * 5f + seg) * SvmFogCell * S, y0 + sgn * down);
                            // The outer tongue fades to a transparent apex. The inner one is
                            // narrower (hw * NarrIn) and reaches only 60% of the way to the apex.
                            GLTri(new Vector2(x - hw, y0), new Vector2(x + hw, y0), apex, new Color(1f, 0.32f, 0.05f, RollTime * fade), new Color(1f, 0.32f, 0.05f, RollTime * fade), new Color(1f, RiftClose, NarrOut, 0f));
                            GLTri(new Vector2(x - hw * NarrIn, y0), new Vector2(x + hw * NarrIn, y0), Vector2.Lerp(new Vector2(x, y0), apex, 0.6f),
                                new Color(1f, 0.9f, 0.5f, 0.6f * fade), new Color(1f, 0.9f, 0.5f, 0.6f * fade), new Color(1f, 1f, 0.8f, 0f));
                        }
                    }
                    float orb = enter ? Mathf.Clamp01(age / 0.5f) : 1f;
                    for (int hh = 0; hh < 9; hh++)
                    {
                        float ang = hh / 9f * Mathf.PI * 2f + H01(hh, 12), chord = Mathf.Max(sw, sh) * 0.55f;
                        Vector2 p = c;
                        for (int sg = 1, segs = 6; sg <= segs; sg++)
                        {
                            float frac = (float)sg / segs;
                            // Segment sg needs orb ≥ sg / 6. At age 0.25 orb is 0.5, so segments 1
                            // to 3 are drawn and the rest of the branch is cut off.
                            if (frac > orb) break;
                            // The key hh * 10 + sg gives each branch-and-segment pair its own H01
                            // bend.
                            float rad = chord * frac, wob = ang + (H01(hh * 10 + sg, PHay) - 0.5f) * 0.35f;
                            Vector2 np = c + new Vector2(Mathf.Cos(wob), Mathf.Sin(wob)) * rad;
                            GLGlowLine(p, np, (5f - frac * 3f) * S, new Color(1f, 0.55f, 0.15f, RiftClose * fade));
                            // The third segment of each branch also sprouts a twig turned 0.8 rad
                            // from its direction.
                            if (sg == 3) GLGlowLine(np, np + new Vector2(Mathf.Cos(wob + 0.8f), Mathf.Sin(wob + 0.8f)) * rad * AltarStepRise,
                                2.5f * S, new Color(1f, 0.6f, 0.2f, RollTime * fade));
                            p = np;
                        }
                    }
                    for (int f = 0; f < 5; f++)
                    {
                        float fy = Mathf.Repeat(t * AltarStepRise + f * 0.2f, 1f) * sh;
                        GLQuad(0f, fy - 6f * S, sw, fy + 6f * S, new Color(1f, 0.5f, 0.15f, 0.05f * fade));
                    }
                    for (int e = 0; e < CommTitleMaxC; e++)
                    {
                        // Each ember loops life from 0 to 1 at its own speed and phase. Its alpha,
                        // 1 - life, fades it out before it wraps.
                        float life = Mathf.Repeat(t * (0.4f + 0.6f * H01(e, 2)) + H01(e, 3), 1f);
                        float ang = H01(e, 4) * Mathf.PI * 2f + t * (0.8f + H01(e, 5));
                        float dist = sh * (0.15f + NarrIn * H01(e, 6)) + life * sh * 0.15f;
                        // Embers orbit on an ellipse 1.5 times dist wide and 0.8 times dist tall.
                        // In the roll phase they are lifted by 0.6 * sh per second.
                        Vector2 pos = c + new Vector2(Mathf.Cos(ang) * dist * 1.5f, Mathf.Sin(ang) * dist * 0.8f
                            + (enter ? 0f : rollAge * sh * 0.6f));
                        float s = (2f + 4f * H01(e, 7)) * S;
                        GLQuad(pos.x - s, pos.y - s, pos.x + s, pos.y + s,
                            new Color(1f, 0.65f + NarrOut * H01(e, 8), AltarStepRise, (1f - life) * fade));
                    }
                    GLGlow(new Vector2(c.x, 0f), sh * 0.55f, new Color(1f, 0.35f, 0.05f, 0.35f * fade));
                    break;
                case 13:
                    // frame starts at AltarStepRise seconds of entry and is full half a second
                    // later.
                    float frame = enter ? Mathf.Clamp01((age - AltarStepRise) / 0.5f) : 1f;
                    // Seven brackets sit on a line at 6% of sh and seven at 94%, placed by column
                    // i % 7. Their vertical parts grow with frame toward the middle of the screen.
                    for (int i = 0; i < 14; i++)
                    {
                        bool top = i < 7;
                        float y0 = top ? sh * 0.06f : sh * 0.94f;
                        Vector2 corner = new Vector2(sw * (i % 7 + NarrOut) / 7f, y0);
                        Vector2 L = corner + new Vector2(sw * 0.06f * (H01(i, ItemScarecrow) - NarrOut), (top ? 1f : -1f) * sh * 0.07f * frame);
                        GLGlowLine(corner, L, 3.5f * S, new Color(1f, 0.55f, 0.15f, fade));
                        GLGlowLine(L, L + new Vector2(sw * 0.03f, (top ? 1f : -1f) * sh * 0.03f * frame), 2f * S, new Color(1f, RollTime, NarrOut, 0.8f * fade));
                    }
                    for (int k = 0; k < 8; k++)
                    {
                        float a = k / 8f * Mathf.PI * 2.0f + NarrOut;
                        Vector2 P = c + new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * sh * 0.12f * frame;
                        Vector2 P2 = P + new Vector2(Mathf.Cos(a + NarrOut), Mathf.Sin(a + NarrOut)) * sh * 0.1f * frame;
                        GLGlowLine(c, P, 3f * S, new Color(1f, 0.6f, 0.2f, RollTime * fade));
                        GLGlowLine(P, P2, 2f * S, new Color(1f, RollTime, NarrOut, 0.5f * fade));
                    }
                    for (int k = 0; k < 50; k++)
                    {
                        float life = Mathf.Repeat(t * 0.6f + H01(k, ItemWindmill), 1f);
                        // H01(k, 54) splits the fifty motes between bands at 12% and 88% of sh.
                        // Each mote drifts 10% of sh over its loop and grows as it fades.
                        Vector2 pos = new Vector2(H01(k, ItemPond) * sw, (H01(k, 54) < 0.5f ? sh * 0.12f : sh * 0.88f) + (life - 0.5f) * sh * 0.1f);
                        float s = (5f + 9f * H01(k, 55)) * S * (0.5f + life);
                        GLGlow(pos, s, new Color(0.8f, 0.6f, 0.4f, 0.18f * (1f - life) * fade));
                    }
                    // Roll phase only: ItemSwing squares start at the top edge and fall at their
                    // own speeds of (0.8 + H01) * sh per second.
                    if (!enter)
                    {
                        for (int e = 0; e < ItemSwing; e++)
                        {
                            float fall = rollAge * sh * (0.8f + H01(e, 2));
                            Vector2 pos = new Vector2(H01(e, 1) * sw, sh - fall);
                            float s = (5f + 10f * H01(e, 3)) * S;
                            GLQuad(pos.x - s, pos.y - s, pos.x + s, pos.y + s, new Color(0.6f, 0.48f, GlBallR, 0.6f * fade));
                            GLQuad(pos.x - s * 0.4f, pos.y - s * 0.4f, pos.x + s * 0.4f, pos.y + s * 0.4f, new Color(1f, 0.6f, 0.2f, 0.5f * fade));
                        }
                    }
                    GLGlow(c, sh * 0.5f, new Color(acc.r, acc.g, acc.b, AltarStepRise * fade));
                    break;
                case 2:
                    // sizeK, sz and the slice geometry below repeat the first switch's case 2.
                    // These glow lines therefore trace the edges of the dark column drawn there.
                    float sizeK = enter ? Mathf.Clamp01(age / NarrIn) : 1f - Mathf.Clamp01(rollAge / 0.5f);
                    float sz = sw * 0.07f * sizeK * sizeK;
                    // The rune circle's radius scales with sizeK * 1.3 clamped to 1, so it is full
                    // from sizeK of about 0.77.
                    GLRuneCircle(c, sh * 0.42f * Mathf.Clamp01(sizeK * 1.3f), t * 0.6f, SA(acc, 0.75f * fade), 0.5f);
                    // layers steps once every 1 / TunnelCeil seconds. Adding it to the bolt keys
                    // and the GLBolt argument changes the bolt layout in jumps rather than every
                    // frame.
                    int layers = Mathf.FloorToInt(t * TunnelCeil);
                    for (int l = 0; l < 24; l++)
                    {
                        float y0 = sh * l / SvmFogCell, y1 = sh * (l + 1) / SvmFogCell;
                        float x0 = c.x + (H01(l, 7) - 0.5f) * sw * 0.09f, x1 = c.x + (H01(l + 1, 7) - 0.5f) * sw * 0.09f;
                        float m0 = sz * (RollTime + 0.6f * H01(l, 8)), m1 = sz * (RollTime + 0.6f * H01(l + 1, 8));
                        GLGlowLine(new Vector2(x0 - m0, y0), new Vector2(x1 - m1, y1), 4f * S, SA(acc, fade));
                        GLGlowLine(new Vector2(x0 + m0, y0), new Vector2(x1 + m1, y1), 4f * S, SA(acc, fade));
                    }
                    for (int b = 0; b < 5; b++)
                    {
                        // A bolt slot is skipped when its H01 value is below 0.35. s picks the
                        // side of the column the bolt leaves from.
                        if (H01(b, layers + 61) < 0.35f) continue;
                        float ly = sh * (0.15f + RollTime * H01(b, layers + 62)), s = H01(b, layers + 63) < 0.5f ? -1f : 1f;
                        Vector2 s0 = new Vector2(c.x + s * sz, ly);
                        Vector2 s1 = s0 + new Vector2(s * sw * (0.15f + 0.2f * H01(b, layers + 64)), (H01(b, layers + ItemBunting) - 0.5f) * sh * NarrOut);
                        GLBolt(s0, s1, 7, 22f * S, 2.5f * S, new Color(RiftClose, 0.5f, 1f, 0.9f * fade), layers + b * 7);
                    }
                    for (int rr = 0; rr < CorruptActiveCap; rr++)
                    {
                        float u = Mathf.Repeat(t * (0.8f + 0.6f * H01(rr, 2)) + H01(rr, 9), 1f), ang = H01(rr, 3) * Mathf.PI * 2f;
                        Vector2 start = c + new Vector2(Mathf.Cos(ang) * sw * 0.55f, Mathf.Sin(ang) * sh * 0.55f);
                        // Particles slide horizontally from their start toward the centre column.
                        // u * u makes them speed up near the end, and their alpha rises with u.
                        Vector2 pos = Vector2.Lerp(start, new Vector2(c.x, start.y), u * u);
                        float s = (2f + 3f * H01(rr, 4)) * S;
                        GLQuad(pos.x - s, pos.y - s, pos.x + s, pos.y + s, new Color(1f, AltarStepRise, 0.4f, u * fade));
                    }
                    break;
                case 0:
                    // The first slash grows from (0, 8% of sh) to (sw, 92%) over 0.22 s. The
                    // second slash starts at age 0.14 from the opposite corner.
                    float yR = enter ? Mathf.Clamp01(age / 0.22f) : 1f;
                    float yB = enter ? Mathf.Clamp01((age - 0.14f) / 0.22f) : 1f;
                    // baseA leaves the slashes and cracks at full strength in entry and fades them
                    // out over the first 0.5 s of the roll.
                    float baseA = enter ? 1f : 1f - Mathf.Clamp01(rollAge / 0.5f);
                    Vector2 topL = new Vector2(0f, sh * 0.08f), topR = new Vector2(sw, sh * 0.92f);
                    Vector2 botL = new Vector2(sw, sh * 0.08f), botR = new Vector2(0f, sh * 0.92f);
                    GLLine(topL, Vector2.Lerp(topL, topR, yR), 60f * S, SA(acc, 0.18f * fade * baseA), SA(acc, 0.18f * fade * baseA));
                    GLGlowLine(topL, Vector2.Lerp(topL, topR, yR), 12f * S, SA(Color.white, fade * baseA));
                    GLLine(botL, Vector2.Lerp(botL, botR, yB), 60f * S, SA(acc, 0.18f * fade * baseA), SA(acc, 0.18f * fade * baseA));
                    GLGlowLine(botL, Vector2.Lerp(botL, botR, yB), 12f * S, SA(Color.white, fade * baseA));
                    for (int i = 0; i < 9; i++)
                    {
                        // Crack i starts at NarrOut + 0.08 * i seconds and extends from one end
                        // over 0.12 s. Until then it is skipped.
                        float begin = NarrOut + i * 0.08f;
                        float grow = enter ? Mathf.Clamp01((age - begin) / 0.12f) : 1f;
                        if (grow <= 0f) continue;
                        float ang = H01(i, 71) * Mathf.PI, half = Mathf.Max(sw, sh);
                        Vector2 dir = new Vector2(Mathf.Cos(ang), Mathf.Sin(ang)) * half;
                        Vector2 pivot = c + new Vector2((H01(i, 72) - 0.5f) * sw * 0.6f, (H01(i, 73) - 0.5f) * sh * 0.6f);
                        GLGlowLine(pivot - dir * 0.5f, Vector2.Lerp(pivot - dir * 0.5f, pivot + dir * 0.5f, grow),
                            3f * S, SA(glow, 0.8f * fade * baseA));
                    }
                    for (int e = 0; e < 44; e++)
                    {
                        // In the roll phase each shard sinks at (0.5 + H01) * sh per second.
                        Vector2 start = new Vector2(H01(e, 1) * sw, H01(e, 2) * sh - (enter ? 0f : rollAge * sh * (0.5f + H01(e, 6))));
                        float s = (12f + 26f * H01(e, 3)) * S;
                        float ang = t * (1f + H01(e, 4)) + e;
                        Vector2 a = start + new Vector2(Mathf.Cos(ang), Mathf.Sin(ang)) * s;
                        Vector2 b = start + new Vector2(Mathf.Cos(ang + RuneTrigger), Mathf.Sin(ang + RuneTrigger)) * s * RollTime;
                        GLTri(start, a, b, new Color(0.75f, 0.92f, 1f, 0.35f * fade),
                            new Color(1f, 1f, 1f, 0.55f * fade), new Color(0.75f, 0.92f, 1f, 0.35f * fade));
                    }
                    for (int e = 0; e < IceRaidLevel; e++)
                    {
                        float life = Mathf.Repeat(t * 0.35f + H01(e, 81), 1f);
                        // Flakes fall from the top edge (life 0) to the bottom (life 1) and wrap,
                        // swaying sideways by CorruptDonutOuter * S.
                        Vector2 p = new Vector2(H01(e, 82) * sw + Mathf.Sin(t * 2f + e) * CorruptDonutOuter * S, sh * (1f - life));
                        float s = (4f + 4f * H01(e, 83)) * S, rnr = t * 3f + e;
                        GLTri(p + new Vector2(Mathf.Cos(rnr), Mathf.Sin(rnr)) * s,
                            p + new Vector2(Mathf.Cos(rnr + 2.1f), Mathf.Sin(rnr + 2.1f)) * s * 0.5f,
                            p + new Vector2(Mathf.Cos(rnr + 4.2f), Mathf.Sin(rnr + 4.2f)) * s * 0.5f,
                            new Color(0.8f, 0.95f, 1f, RollTime * fade), new Color(0.6f, RiftClose, 1f, NarrOut * fade),
                            new Color(0.6f, RiftClose, 1f, NarrOut * fade));
                    }
                    break;
                case 11:
                    // th sets how far the tendrils reach. It grows over 0.8 s of entry and shrinks
                    // over RollTime seconds of the roll.
                    float th = enter ? Mathf.Clamp01(age / 0.8f) : 1f - Mathf.Clamp01(rollAge / RollTime);
                    for (int i = 0; i < 12; i++)
                    {
                        int side = i % 4; float u = H01(i, 91);
                        Vector2 rim = side == 0 ? new Vector2(u * sw, 0f) : side == 1 ? new Vector2(u * sw, sh) : side == 2 ? new Vector2(0f, u * sh) : new Vector2(sw, u * sh);
                        Vector2 prev = rim;
                        for (int s = 1; s <= 10; s++)
                        {
                            float f = s / 10f;
                            // Each tendril has 10 segments ending 55% of the way from its rim
                            // point to c, and each segment tapers from 12 * S toward 3 * S.
                            // Segments beyond th are not drawn.
                            if (f > th) break;
                            // The wave uses the normal to the rim-to-centre direction, so it bends
                            // the tendril sideways without moving points along it.
                            Vector2 dir = c - rim, perp = new Vector2(-dir.y, dir.x).normalized;
                            Vector2 cur = Vector2.Lerp(rim, c, f * 0.55f) + perp * Mathf.Sin(t * 3f + i + f * 6f) * CorruptDonutOuter * S;
                            GLLine(prev, cur, (12f - f * 9f) * S, new Color(NarrIn, 0.2f, 0.75f, 0.5f * fade), new Color(0.6f, NarrOut, 1f, 0.35f * fade));
                            prev = cur;
                        }
                    }
                    // flick drops to 0.1 while |sin(1.3 t)| is at most 0.08. That is about 0.12 s
                    // around each zero of the sine, roughly every 2.4 s.
                    float flick = Mathf.Abs(Mathf.Sin(t * 1.3f)) > 0.08f ? 1f : 0.1f;
                    float iR = enter ? Mathf.Clamp01((age - 0.35f) / NarrOut) : 1f;
                    foreach (float side in new[] { -1f, 1f })
                    {
                        // The two eyes sit 5.5% of sw either side of c and 4% of sh above it.
                        // Their glow and slit thickness scale with iR, which opens from age 0.35.
                        Vector2 ce = c + new Vector2(side * sw * 0.055f, sh * 0.04f);
                        GLGlow(ce, sh * 0.07f * iR, new Color(acc.r, acc.g, acc.b, 0.8f * fade * flick));
                        GLLine(ce - new Vector2(sh * 0.05f, 0f), ce + new Vector2(sh * 0.05f, 0f), sh * 0.018f * iR,
                            new Color(1f, 0.8f, 1f, fade * flick), new Color(1f, 0.8f, 1f, fade * flick));
                        GLGlow(ce, sh * 0.015f, new Color(1f, 1f, 1f, fade * flick));
                    }
                    for (int r = 0; r < 50; r++)
                    {
                        float life = Mathf.Repeat(t * RollTime + H01(r, 92), 1f);
                        Vector2 p = c + new Vector2((H01(r, 93) - 0.5f) * sw, (H01(r, 94) - 0.5f) * sh) * (0.4f + life * 0.6f);
                        float s = (2f + 3f * H01(r, 95)) * S;
                        GLQuad(p.x - s, p.y - s, p.x + s, p.y + s, new Color(RollTime, 0.35f, 1f, (1f - life) * 0.8f * fade));
                    }
                    break;
                case 7:
                    // In the roll phase cT continues as 1.9 + rollAge, matching enterDur, so the
                    // pulse rings keep their timing across the phase change.
                    float cT = enter ? age : 1.9f + rollAge, hb = SupHeart(enter ? age : rollAge + NarrOut);
                    Color red = new Color(1f, 0.08f, 0.14f), blood = new Color(1f, RollTime, 0.72f);
                    GLGlow(c, sh * (0.16f + 0.1f * hb) * fade, SA(red, (0.35f + NarrIn * hb) * fade));
                    for (int r = 0; r < 2; r++)
                    {
                        // Two rings, 0.4 s apart in a 0.8 s cycle, expand from 10% to 60% of sh
                        // while thinning and fading.
                        float pk = Mathf.Repeat(cT + r * 0.4f, 0.8f) / 0.8f;
                        GLRing(c, sh * (0.1f + 0.5f * pk), (FarCell - 10f * pk) * S, SA(red, 0.55f * (1f - pk) * fade), 1f, 64);
                    }
                    float loYr = cT * (enter ? 9f : 5f);
                    float det = enter ? Mathf.Clamp01(age / NarrOut) : 1f - Mathf.Clamp01(rollAge / 1.2f);
                    // Three spiral arms, 120 degrees apart, are squashed vertically to 0.62 and
                    // spun by loYr. det stretches them out in entry and pulls them back over 1.2 s
                    // of the roll.
                    for (int st = 0; st < 3; st++)
                    {
                        Vector2 prev = c;
                        for (int s = 1; s <= FounderTitle; s++)
                        {
                            float f = s / 26f, ang = loYr + st * Mathf.PI * 2f / 3f + f * 4.2f;
                            Vector2 cur = c + new Vector2(Mathf.Cos(ang), Mathf.Sin(ang) * 0.62f) * (sh * 0.06f + f * sh * 0.46f * det);
                            GLLine(prev, cur, (TunnelCeil - 10f * f) * S, SA(s % 2 == 0 ? red : blood, (1f - f) * 0.75f * fade), SA(red, (1f - f) * 0.6f * fade));
                            prev = cur;
                        }
                    }
                    for (int m = 0; m < ItemSwing; m++)
                    {
                        float orbit = loYr * (0.8f + 0.4f * H01(m, CorruptActiveCap)) + H01(m, 71) * Mathf.PI * 2f;
                        float rad = sh * (0.12f + 0.4f * Mathf.Repeat(H01(m, 72) + cT * 0.35f, 1f));
                        Vector2 p = c + new Vector2(Mathf.Cos(orbit), Mathf.Sin(orbit) * 0.62f) * rad;
                        GLGlow(p, (5f + 7f * H01(m, 73)) * S * (1f + NarrOut * hb), SA(m % 4 == 0 ? blood : red, RiftClose * fade));
                    }
                    for (int s = 0; s < PEmber; s++)
                    {
                        // Streaks start at 0.55 of the larger screen side and close in on c as u
                        // goes from 0 to 1. The angle advancing by 1.2 * u curls them slightly.
                        float u = Mathf.Repeat(cT * 0.9f + H01(s, 75), 1f), ang = H01(s, SvFarHalf) * Mathf.PI * 2f + u * 1.2f;
                        Vector2 dir = new Vector2(Mathf.Cos(ang), Mathf.Sin(ang));
                        Vector2 pos = c + dir * Mathf.Max(sw, sh) * 0.55f * (1f - u);
                        GLLine(pos + dir * (CorruptDonutOuter * S), pos, 4f * S, SA(red, 0f), SA(Color.white, RollTime * (1f - u) * fade));
                    }
                    float yL = enter ? Mathf.Clamp01((age - 0.75f) / AltarStepRise) : 1f - Mathf.Clamp01(rollAge / 0.8f);
                    // far is the half-extent of both diagonals on each axis. It grows from age
                    // 0.75 over AltarStepRise seconds, shrinks over 0.8 s of the roll, and pulses
                    // slightly with hb.
                    float far = sh * HouseFloorY * yL * (1f + 0.04f * hb), sw2 = (TunnelCeil + 8f * hb) * S;
                    GLLine(c - new Vector2(far, far), c + new Vector2(far, far), EgAnimR * S, SA(red, (0.18f + 0.2f * hb) * fade), SA(red, (0.18f + 0.2f * hb) * fade));
                    GLGlowLine(c - new Vector2(far, far), c + new Vector2(far, far), sw2, SA(blood, fade));
                    GLLine(c - new Vector2(-far, far), c + new Vector2(-far, far), EgAnimR * S, SA(red, (0.18f + 0.2f * hb) * fade), SA(red, (0.18f + 0.2f * hb) * fade));
                    GLGlowLine(c - new Vector2(-far, far), c + new Vector2(-far, far), sw2, SA(blood, fade));
                    break;
                case 10:
                    // The focus sits above the top edge, and the rays fan downward from it.
                    Vector2 focus = new Vector2(c.x, sh * 1.05f);
                    for (int rr = 0; rr < 20; rr++)
                    {
                        // rr - 9.5 gives offsets from -9.5 to 9.5 steps of 0.085 rad, about ±0.81
                        // rad around straight down, plus a slow sway.
                        float a = -Mathf.PI * 0.5f + (rr - 9.5f) * 0.085f + Mathf.Sin(t * 0.8f + rr) * 0.02f;
                        Vector2 tip = focus + new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * sh * 1.3f;
                        GLTri(focus, tip + new Vector2(-34f * S, 0f), tip + new Vector2(TrSpeed * S, 0f),
                            new Color(1f, 0.95f, 0.75f, 0.32f * fade), SA(acc, 0f), SA(acc, 0f));
                    }
                    GLRuneCircle(c - new Vector2(0f, sh * 0.18f), sh * 0.4f * (enter ? Mathf.Clamp01((age - 0.4f) / 0.5f) : 1f + rollAge), t * 0.5f,
                        new Color(1f, 0.9f, 0.55f, RiftClose * fade), 0.32f);
                    for (int b = 0; b < 10; b++)
                    {
                        float ang = b / 10f * Mathf.PI * 2f + t * 0.6f;
                        Vector2 slot = c + new Vector2(Mathf.Cos(ang) * sw * 0.21f, Mathf.Sin(ang) * sh * 0.12f);
                        // Ten marks ride a rotating ellipse around c. In entry each starts 0.75 *
                        // sh above its slot and settles with SmoothStep over NarrIn seconds, mark
                        // b starting 0.05 * b s later.
                        float down = enter ? 1f - Mathf.SmoothStep(0f, 1f, Mathf.Clamp01((age - b * 0.05f) / NarrIn)) : 0f;
                        Vector2 letter = slot + new Vector2(0f, down * sh * 0.75f);
                        GLLine(letter + new Vector2(0f, 54f * S), letter - new Vector2(0f, 12f * S), 22f * S, SA(acc, 0.2f * fade), SA(acc, 0.2f * fade));
                        GLGlowLine(letter + new Vector2(0f, 54f * S), letter - new Vector2(0f, 12f * S), 6f * S, SA(Color.white, fade));
                        GLLine(letter + new Vector2(-14f * S, 0f), letter + new Vector2(TunnelCeil * S, 0f), 4f * S, SA(acc, fade), SA(acc, fade));
                        // While a mark is still settling, a fading trail hangs above it and
                        // lengthens with down.
                        if (down > 0.02f) GLLine(letter + new Vector2(0f, 54f * S), letter + new Vector2(0f, 54f * S + down * sh * NarrOut), 3f * S,
                            SA(glow, 0.5f * fade), SA(glow, 0f));
                    }
                    for (int s = 0; s < IceRaidLevel; s++)
                    {
                        float tw = 0.5f + 0.5f * Mathf.Sin(t * (3f + 3f * H01(s, 101)) + s);
                        GLStar(new Vector2(H01(s, 102) * sw, H01(s, 103) * sh), (8f + FarCell * H01(s, 104)) * S * tw, new Color(1f, 0.95f, 0.75f, 0.8f * tw * fade));
                    }
                    if (!enter) GLGlow(c, sh * (NarrOut + rollAge), new Color(1f, 0.95f, 0.8f, 0.5f * fade));
                    break;
                default:
                    // Sixteen wedges, each 0.1 rad wide, rotate around c at 0.4 rad per second and
                    // fade from c outward.
                    for (int i = 0; i < 16; i++)
                    {
                        float ang = i / FarCell * Mathf.PI * 2f + t * 0.4f;
                        GLTri(c, c + new Vector2(Mathf.Cos(ang), Mathf.Sin(ang)) * sh,
                            c + new Vector2(Mathf.Cos(ang + 0.1f), Mathf.Sin(ang + 0.1f)) * sh,
                            SA(acc, NarrOut * fade), SA(acc, 0f), SA(acc, 0f));
                    }
                    GLRuneCircle(c, sh * HouseFloorY * (enter ? Mathf.Clamp01(age / 0.6f) : 1f + rollAge * 0.6f), t * RollTime,
                        SA(glow, 0.75f * fade), NarrIn);
                    for (int s = 0; s < AscMax; s++)
                    {
                        float tw = 0.5f + 0.5f * Mathf.Sin(t * 4f + s * 1.3f);
                        GLStar(new Vector2(H01(s, ObjStove) * sw, H01(s, 112) * sh), (8f + 12f * H01(s, ObjAlchemy)) * S * tw,
                            SA(glow, RollTime * tw * fade));
                    }
                    break;
            }

            // Closing glows for every theme: a wide accent glow and a smaller core that fades with
            // flash.
            GLGlow(c, sh * HouseFloorY, SA(acc, 0.2f * fade));
            GLGlow(c, sh * 0.12f, SA(glow, 0.35f * fade * flash));
            // Ends the second batch and restores the matrix pushed before the first.
            GL.End();
            GL.PopMatrix();
        }
    }
}
