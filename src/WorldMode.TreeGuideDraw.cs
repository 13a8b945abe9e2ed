/*
 * Draws the tree screen's step-by-step guide overlay and the "?" button that opens it. The overlay
 * dims the screen except for spotlight holes over the UI parts the current step explains, and
 * floats an explanation card with step dots and navigation buttons. Each frame DrawTreeGuide calls
 * TreeGuideHoles to fill the shared treeGuideHoles buffer from rects the tree UI recorded earlier
 * in the frame, and the dim, focus rings, card placement and dotted line then read its first n
 * entries. For step 2, three calls pick a node to spotlight: TreeGuideBeginNodeSearch resets the
 * search, TreeGuideTrackNode runs per drawn node, and TreeGuideEndNodeSearch publishes the winner
 * into treeUiNode. Hover fades and card movement advance only on Repaint events.
 */
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>
        /// Returns true only while the guide is open on step 2, so the caller can skip tracking
        /// otherwise. Both best distances are reset to float.MaxValue, which TreeGuideEndNodeSearch
        /// reads as "no node seen".
        /// </summary>
        bool TreeGuideBeginNodeSearch()
        {
            if (!treeGuideOn || treeGuideStep != 2) return false;
            treeGuideNodeCanD = treeGuideNodeAnyD = float.MaxValue;
            return true;
        }
        /// <summary>
        /// Keeps two winners by distance to a point just left of and below screen center: the
        /// nearest node of any kind, and the nearest where can is true. Nodes of kind 0, left of x
        /// 490, above y 130 or within 110 px of the bottom are ignored. Squared distance gives the
        /// same ordering without a square root.
        /// </summary>
        void TreeGuideTrackNode(PNode n, Vector2 p, Rect r, bool can)
        {
            if (n.kind == 0 || p.x < 490f || p.y < 130f || p.y > Gui.H - 110f) return;
            // Example: with Gui.W 1920 and Gui.H 1080 the reference point is (900, 560).
            float d = (p - new Vector2(Gui.W * 0.5f - 60f, Gui.H * 0.5f + 20f)).sqrMagnitude;
            if (can && d < treeGuideNodeCanD) { treeGuideNodeCanD = d; treeGuideNodeCan = r; }
            if (d < treeGuideNodeAnyD) { treeGuideNodeAnyD = d; treeGuideNodeAny = r; }
        }
        void TreeGuideEndNodeSearch()
        {
            // treeUiNodeOk is false when no node passed the filter, and TreeGuideHoles checks it
            // before using treeUiNode.
            treeUiNodeOk = treeGuideNodeAnyD < float.MaxValue;
            // Prefers the nearest node with can set, falling back to the nearest node of any kind.
            treeUiNode = treeGuideNodeCanD < float.MaxValue ? treeGuideNodeCan : treeGuideNodeAny;
        }
        void DrawTreeGuideButton()
        {
            // The button is hidden while TreeOverride is set or the guide is already open.
            if (TreeOverride != null || treeGuideOn) return;
            Event e = Event.current;
            Rect r = new Rect(Gui.W / 2f + 280f, 19f, 40f, 40f);
            bool hov = r.Contains(e.mousePosition);
            // Easing only on Repaint ties the fade to frames rather than to every IMGUI event in a
            // frame. At rate 7 a full fade takes about 0.14 s.
            if (e.type == EventType.Repaint)
                treeGuideHovHelp = Mathf.MoveTowards(treeGuideHovHelp, hov ? 1f : 0f, Time.unscaledDeltaTime * 7f);
            float h = treeGuideHovHelp;
            if (h > 0.01f) Gui.SoftGlow(r, new Color(1f, 0.82f, 0.4f, 0.3f * h), 8f);
            Gui.RoundRect(new Rect(r.x, r.y + 3f, r.width, r.height), new Color(0, 0, 0, 0.3f), 20f);
            Gui.RoundRect(r, Color.Lerp(new Color(0.07f, 0.08f, 0.16f, 0.92f), new Color(0.2f, 0.17f, 0.3f, 0.95f), h), 20f);
            Gui.RoundFrame(r, new Color(AscGold.r, AscGold.g, AscGold.b, 0.65f + 0.35f * h), 2f, 20f);
            Gui.Text(r, "?", 24, Color.Lerp(AscGold, Color.white, h), TextAnchor.MiddleCenter, 1);
            // An invisible button over the drawn shape takes the click after the visuals are
            // painted.
            if (GUI.Button(r, GUIContent.none, GUIStyle.none)) { Sfx.Play(Snd.Click, 0.5f, 1.1f); OpenTreeGuide(); }
        }
        /// <summary>
        /// Writes the current step's spotlight rects into treeGuideHoles, sets treeGuideRound and
        /// returns how many are valid. Steps without a case, such as 0, yield no holes, so the
        /// whole screen is dimmed.
        /// </summary>
        int TreeGuideHoles()
        {
            treeGuideRound = false;
            int m = 0;
            switch (treeGuideStep)
            {
                case 1:                     // the tree's points
                    // Width is the measured points width plus 24, clamped to 420 up to 60% of the
                    // screen. Example: treeGuidePointsW 300 gives 324, clamped up to 420. When the
                    // ascension tab is drawn, the width is then cut so the hole stays at least 20
                    // px right of the tab.
                    float w = Mathf.Clamp(treeGuidePointsW + 24f, 420f, Gui.W * 0.6f);
                    if (treeUiAscTab.width > 1f) w = Mathf.Min(w, treeUiPoints.xMax - (treeUiAscTab.xMax + 20f));
                    treeGuideHoles[m++] = new Rect(treeUiPoints.xMax - w, treeUiPoints.y, w, treeUiPoints.height); break;
                case 2:                     // a WHERE-IT-COULD-BE node, round
                    if (!treeUiNodeOk) break;
                    // A circle whose diameter is the node's longer side plus 22. Example: a 40×30
                    // node gives a 62×62 hole centered on it.
                    float d = Mathf.Max(treeUiNode.width, treeUiNode.height) + 22f;
                    treeGuideHoles[m++] = new Rect(treeUiNode.center.x - d / 2f, treeUiNode.center.y - d / 2f, d, d);
                    treeGuideRound = true; break;
                case 3:                      // Reset + Confirm
                    treeGuideHoles[m++] = treeUiConfirm; treeGuideHoles[m++] = treeUiReset; break;
                case 4:
                    treeGuideHoles[m++] = treeUiLoadout; break;
                case 5:                      // weapons line + ascension tab
                    treeGuideHoles[m++] = treeUiWeaponLine; treeGuideHoles[m++] = treeUiAscTab; break;
            }
            // pad into a compact list of real, padded holes
            int n = 0;
            // The compaction is done in place. n never exceeds i, so writing at n never overwrites
            // an entry still to be read. Rects under 1 px are UI parts not laid out this frame and
            // are dropped.
            for (int i = 0; i < m; i++)
            {
                Rect e = treeGuideHoles[i];
                if (e.width < 1f || e.height < 1f) continue;
                // Round holes get no extra padding because the 22 px was already added when they
                // were built.
                float p = treeGuideRound ? 0f : 8f;
                treeGuideHoles[n++] = new Rect(e.x - p, e.y - p, e.width + p * 2f, e.height + p * 2f);
            }
            return n;
        }
        /// <summary>
        /// Covers the screen with c everywhere except the first n holes, as horizontal bands. The
        /// screen edges and each hole's top and bottom become band boundaries, and each band is
        /// filled left of, between and right of the holes crossing it. treeGuideYs must hold 2 + 2n
        /// entries.
        /// </summary>
        void TreeGuideDim(int n, Color c)
        {
            if (c.a < 0.003f) return;
            float W = Gui.W, H = Gui.H;
            // Scanline coverage: split every screen row at each overlapping hole's x-range, so the
            // dim is complete even on overlapping padded holes.
            float[] ys = treeGuideYs; // reused buffer — no per-frame garbage
            int ny = 0;
            ys[ny++] = 0f; ys[ny++] = H;
            for (int i = 0; i < n; i++)
            {
                ys[ny++] = Mathf.Clamp(treeGuideHoles[i].yMin, 0f, H);
                ys[ny++] = Mathf.Clamp(treeGuideHoles[i].yMax, 0f, H);
            }
            // Insertion sort is enough for the handful of edges involved.
            for (int i = 1; i < ny; i++) // tiny insertion sort
            {
                float v = ys[i]; int j = i - 1;
                while (j >= 0 && ys[j] > v) { ys[j + 1] = ys[j]; j--; }
                ys[j + 1] = v;
            }
            for (int i = 0; i + 1 < ny; i++)
            {
                float y0 = ys[i], y1 = ys[i + 1];
                // Duplicate edges make zero-height bands, which are skipped.
                if (y1 - y0 < 0.01f) continue;
                // Every band boundary is a hole edge, so a hole covers either the whole band or
                // none of it, and testing the midpoint decides which.
                float mid = (y0 + y1) * 0.5f;
                // which holes overlap this band, left-to-right
                int a = -1, b = -1;
                for (int k = 0; k < n; k++)
                    if (mid >= treeGuideHoles[k].yMin && mid <= treeGuideHoles[k].yMax)
                    {
                        if (a < 0) a = k; else b = k;
                    }
                if (a >= 0 && b >= 0 && treeGuideHoles[b].xMin < treeGuideHoles[a].xMin) // order them L..R
                { int tmp = a; a = b; b = tmp; }
                // x is the fill cursor, and Max keeps overlapping holes from moving it backwards.
                // Example: with W 1000 and holes spanning x 100–300 and 250–500, it fills 0–100,
                // nothing between because 250 < 300, then 500–1000.
                float x = 0f;
                for (int k = 0; k < 2; k++)
                {
                    int h = k == 0 ? a : b;
                    if (h < 0) continue;
                    Rect e = treeGuideHoles[h];
                    if (e.xMin > x) Gui.RoundRect(new Rect(x, y0, e.xMin - x, y1 - y0), c, 0f);
                    x = Mathf.Max(x, e.xMax);
                }
                if (x < W) Gui.RoundRect(new Rect(x, y0, W - x, y1 - y0), c, 0f);
            }
        }
        /// <summary>
        /// Tries five card positions in order: centered, right edge, left at x 486, bottom center,
        /// then top at SkyInner. It returns the first whose rect, grown by 18 px on each side,
        /// overlaps none of the n holes.
        /// </summary>
        Vector2 TreeGuideCardTarget(int n, float cw, float ch)
        {
            // The inner Max keeps the clamp's upper bound from dropping below SkyInner when the
            // card is taller than the free space.
            float sy = Mathf.Clamp(Gui.H / 2f - ch / 2f + 10f, SkyInner, Mathf.Max(SkyInner, Gui.H - ch - 96f));
            Vector2[] cands = { new Vector2(Gui.W / 2f - cw / 2f, sy), new Vector2(Gui.W - cw - 48f, sy),
                new Vector2(486f, sy), new Vector2(Gui.W / 2f - cw / 2f, Gui.H - ch - 100f), new Vector2(Gui.W / 2f - cw / 2f, SkyInner) };
            for (int i = 0; i < 5; i++)
            {
                Rect c = new Rect(cands[i].x - 18f, cands[i].y - 18f, cw + 36f, ch + 36f);
                bool ok = true;
                for (int k = 0; k < n; k++) if (c.Overlaps(treeGuideHoles[k])) { ok = false; break; }
                if (ok) return cands[i];
            }
            return cands[0]; // overlap unavoidable
        }
        void DrawTreeGuide()
        {
            if (!treeGuideOn) return;
            // Cached title and body content and styles are rebuilt when missing or when the
            // language has changed.
            if (treeGuideBodyC == null || treeGuideLang != Loc.Lang) TreeGuideCache();
            Event e = Event.current;
            int N = TreeGuideTitles.Length;
            bool last = treeGuideStep >= N - 1;
            // Right arrow or Enter advances, or closes on the last step. Left arrow goes back. The
            // event is consumed and the method returns, so nothing else handles the key.
            if (e.type == EventType.KeyDown && (e.keyCode == KeyCode.RightArrow || e.keyCode == KeyCode.Return || e.keyCode == KeyCode.KeypadEnter))
            { if (last) TreeGuideClose(true); else TreeGuideGo(treeGuideStep + 1); e.Use(); return; }
            if (e.type == EventType.KeyDown && e.keyCode == KeyCode.LeftArrow)
            { TreeGuideGo(treeGuideStep - 1); e.Use(); return; }
            float now = Time.unscaledTime;
            // gp is the ease-in progress since the guide opened (0.3 s), and pp since the step
            // changed (0.28 s). Alphas are multiplied by them so the overlay and the step content
            // fade separately.
            float gp = TgEase((now - treeGuideOpenT) / 0.3f);
            float pp = TgEase((now - treeGuideStepT) / 0.28f);
            // Holes must be computed before the dim, the rings, the card target and the dotted
            // line, because all of them read the buffer.
            int n = TreeGuideHoles();
            TreeGuideDim(n, new Color(0.01f, 0.015f, 0.04f, 0.62f * gp));
            for (int i = 0; i < n; i++) // engraved holes — focus rings around the spotlit power
            {
                Rect r = treeGuideHoles[i];
                // Each hole's pulse is phase-shifted by its index so the rings don't throb in
                // unison.
                float a = 0.5f + 0.5f * Mathf.Sin(now * 3.2f + i * 1.3f);
                float pad = 2f + 3f * a;
                Rect ring = new Rect(r.x - pad, r.y - pad, r.width + pad * 2f, r.height + pad * 2f);
                // For round holes a radius of half the width turns the frame into a circle.
                float rr = treeGuideRound ? ring.width / 2f : 12f;
                Gui.SoftGlow(ring, new Color(1f, 0.82f, 0.4f, (0.16f + 0.2f * a) * gp * pp), 14f);
                Gui.RoundFrame(ring, new Color(1f, 0.86f, 0.42f, (0.55f + 0.4f * a) * gp * pp), 2.5f, rr);
                Gui.RoundFrame(new Rect(ring.x + 4f, ring.y + 4f, ring.width - 8f, ring.height - 8f),
                    new Color(1f, 1f, 1f, 0.16f * gp * pp), 1f, Mathf.Max(2f, rr - 4f));
            }
            // Two labeled boxes sit just below the Confirm button, shown only on step 3 when
            // treeSnapshot is null and Confirm has been laid out.
            if (treeGuideStep == 3 && treeSnapshot == null && treeUiConfirm.width > 1f)
            {
                // Exactly two things you can do on this step, right where you do them.
                float yy = treeUiConfirm.y + 30f;
                Rect a = new Rect(Gui.W / 2f - 250f, yy, 260f, 52f),
                     b = new Rect(Gui.W / 2f + 20f, yy, 230f, 52f);
                float d = 0.55f * gp * pp;
                Gui.RoundRect(a, new Color(0.9f, 0.7f, 0.3f, 0.22f * d), 6f);
                Gui.RoundFrame(a, new Color(1f, 0.86f, 0.42f, d), 1.5f, 6f);
                Gui.Text(a, "Confirmar alterações", 20, new Color(1f, 0.92f, 0.7f, d), TextAnchor.MiddleCenter, 1);
                Gui.RoundRect(b, new Color(0.3f, 0.35f, 0.5f, 0.25f * d), 6f);
                Gui.RoundFrame(b, new Color(0.7f, 0.78f, 0.95f, d), 1.5f, 6f);
                Gui.Text(b, "Cancelar alterações", 18, new Color(0.9f, 0.92f, 0.96f, d), TextAnchor.MiddleCenter, 1);
            }
            float cw = 700f, ch = treeGuideCardH;
            Vector2 to = TreeGuideCardTarget(n, cw, ch);
            // The first frame snaps the card to its target. Later frames ease toward it by 1 −
            // exp(−dt·9). dt is capped at 0.05, so a hitch moves at most about 36% of the
            // remaining distance.
            if (!treeGuideCardInit) { treeGuideCardPos = to; treeGuideCardInit = true; }
            else if (e.type == EventType.Repaint) // eased follow — per-frame, so it belongs in Repaint
                treeGuideCardPos = Vector2.Lerp(treeGuideCardPos, to, 1f - Mathf.Exp(-Mathf.Min(Time.unscaledDeltaTime, 0.05f) * 9f));
            // The card rises 16 px into place as gp goes from 0 to 1.
            Rect card = new Rect(treeGuideCardPos.x, treeGuideCardPos.y + 16f * (1f - gp), cw, ch);
            if (n > 0) // a faint dotted line from the card to the spotlit thing (only when far)
            {
                Rect h0 = treeGuideHoles[0];
                Vector2 from = card.center, tgt = h0.center;
                // t0 is the point on the card nearest the first hole, kept 16 px in from the
                // sides. t1 is the point of that hole nearest the card center. The line is drawn
                // only when that point lies outside the card and the gap exceeds 40 px.
                Vector2 t0 = new Vector2(Mathf.Clamp(tgt.x, card.xMin + 16f, card.xMax - 16f), Mathf.Clamp(tgt.y, card.yMin, card.yMax));
                Vector2 t1 = new Vector2(Mathf.Clamp(from.x, h0.xMin, h0.xMax), Mathf.Clamp(from.y, h0.yMin, h0.yMax));
                if (!card.Contains(t1) && (t0 - t1).sqrMagnitude > 40f * 40f)
                {
                    float sc = Mathf.Repeat(now * 0.9f, 1f); // dots crawl outward, they don't orbit
                    for (int i = 0; i < 10; i++)
                    {
                        // Positions advance with time and wrap about every 1.1 s. The sine fade
                        // hides dots at both ends, so the wrap is not visible.
                        float tt = (i + sc) / 10f;
                        TgDot(Vector2.Lerp(t0, t1, tt), 2.4f, new Color(1f, 0.86f, 0.42f, 0.55f * Mathf.Sin(tt * Mathf.PI) * gp * pp));
                    }
                }
            }
            Gui.RoundRect(new Rect(card.x + 4f, card.y + 10f, card.width, card.height), new Color(0, 0, 0, 0.35f * gp), 18f);
            Gui.VGrad(card, new Color(0.08f, 0.09f, 0.18f, 0.97f * gp), new Color(0.02f, 0.025f, 0.06f, 0.97f * gp), 16f);
            Gui.RadialGlow(new Rect(card.x - 60f, card.y - 80f, 420f, 300f), new Color(0.38f, 0.26f, 0.72f, 0.16f * gp));
            Gui.RadialGlow(new Rect(card.xMax - 300f, card.yMax - 200f, 360f, 260f), new Color(0.15f, 0.45f, 0.7f, 0.1f * gp));
            for (int i = 0; i < 30; i++) // constellation motes, drifting life
            {
                // Each mote's position is a fixed pseudo-random function of its index, so motes
                // keep their place from frame to frame and only their brightness varies.
                float rx = Mathf.Repeat(Mathf.Sin(i * 12.9898f) * 43758.547f, 1f);
                float ry = Mathf.Repeat(Mathf.Sin(i * 78.233f) * 12345.678f, 1f);
                float a = 0.3f + 0.7f * Mathf.Abs(Mathf.Sin(now * (0.5f + rx * 1.5f) + i));
                // Every seventh mote is drawn larger.
                float s = i % 7 == 0 ? 2.6f : 1.6f;
                Gui.RoundRect(new Rect(card.x + 8f + rx * (card.width - 16f), card.y + 8f + ry * (card.height - 16f), s, s), new Color(0.85f, 0.9f, 1f, 0.32f * a * gp), s / 2f);
            }
            Gui.RoundFrame(card, new Color(1f, 0.86f, 0.42f, 0.85f * gp), 2f, 16f);
            Rect core = new Rect(card.x + 6f, card.y + 6f, card.width - 12f, card.height - 12f);
            Gui.RoundFrame(core, new Color(1f, 0.86f, 0.42f, 0.2f * gp), 1f, 12f);
            Color mk = new Color(1f, 0.86f, 0.42f, 0.7f * gp);
            TgDiamond(new Vector2(core.x + 10f, core.y + 10f), 6f, mk); TgDiamond(new Vector2(core.xMax - 10f, core.y + 10f), 6f, mk);
            TgDiamond(new Vector2(core.x + 10f, core.yMax - 10f), 6f, mk); TgDiamond(new Vector2(core.xMax - 10f, core.yMax - 10f), 6f, mk);
            TgDiamond(new Vector2(card.center.x, card.y), 9f, new Color(1f, 0.9f, 0.6f, gp));
            Gui.Text(new Rect(card.x + 30f, card.y + 18f, 400f, 20f), "GUIA DA CONSTELAÇÃO", 13, new Color(1f, 0.86f, 0.42f, 0.75f * gp), TextAnchor.UpperLeft, 0);
            // The art and text slide in from the side given by treeGuideDir, starting 26 px off
            // and settling as pp reaches 1.
            float slide = treeGuideDir * 26f * (1f - pp), a2 = gp * pp;
            Rect art = new Rect(card.x + 28f + slide, card.y + 52f, 180f, 180f);
            Gui.RoundRect(art, new Color(0.01f, 0.015f, 0.04f, 0.55f * a2), 14f);
            Gui.RadialGlow(art, new Color(0.4f, 0.3f, 0.8f, 0.16f * a2));
            Gui.RoundFrame(art, new Color(1f, 0.86f, 0.42f, 0.3f * a2), 1.5f, 14f);
            DrawTreeGuideArt(treeGuideStep, art, a2, now);
            float px = art.xMax + 26f;
            Rect tr = new Rect(px, card.y + 48f, 438f, treeGuideTitleH + 2f);
            TgLabel(tr, treeGuideTitleC, treeGuideTitleSt, new Color(1f, 0.92f, 0.7f, a2));
            // Title and body heights come from the cached measurements, so the body starts 10 px
            // below the title.
            TgLabel(new Rect(px, tr.yMax + 10f, 438f, treeGuideBodyH + 4f), treeGuideBodyC, treeGuideBodySt, new Color(0.9f, 0.92f, 0.97f, a2));
            {
                // Current dot is 28 px wide, others 10, each followed by a 10 px gap, so the row
                // is 28 + (N−1)·20 wide and centered. Example: N 6 gives 128 px.
                float tbw = 28f + (N - 1) * 20f, tbx = card.center.x - tbw / 2f, tby = card.yMax - 96f;
                for (int i = 0; i < N; i++)
                {
                    bool on = i == treeGuideStep;
                    float tw = on ? 28f : 10f;
                    Rect p = new Rect(tbx, tby, tw, 10f);
                    if (on) Gui.SoftGlow(p, new Color(1f, 0.8f, 0.4f, 0.3f * gp), 6f);
                    Gui.RoundRect(p, on ? new Color(1f, 0.86f, 0.42f, gp) : i < treeGuideStep ? new Color(1f, 0.86f, 0.42f, 0.45f * gp) : new Color(1f, 1f, 1f, 0.22f * gp), 5f);
                    // The hit area is padded around each dot. Clicking the current dot does
                    // nothing.
                    if (GUI.Button(new Rect(p.x - 5f, p.y - 8f, p.width + 10f, 26f), GUIContent.none, GUIStyle.none) && !on) TreeGuideGo(i);
                    tbx += tw + 10f;
                }
                float ly = card.yMax - 64f; // ornate divider above the row
                for (int k = 0; k < 8; k++)
                {
                    float u = k / 8f;
                    Gui.RoundRect(new Rect(card.center.x - card.width * 0.42f * (1f - u), ly - 14f, card.width * 0.84f * (1f - u), 1f), new Color(1f, 0.86f, 0.42f, 0.05f * gp), 0f);
                }
                // Returns right after closing so the closed guide draws nothing more this event.
                if (TreeGuideBtn(new Rect(card.x + 24f, ly, 150f, 44f), "Pular guia", 0, true, gp, ref treeGuideHovSkip)) { TreeGuideClose(false); return; }
                Rect nx = new Rect(card.xMax - 24f - 180f, ly, 180f, 44f);
                // Previous is disabled on step 0.
                if (TreeGuideBtn(new Rect(nx.x - 160f, ly, 150f, 44f), "Anterior", 0, (treeGuideStep > 0), gp, ref treeGuideHovPrev)) TreeGuideGo(treeGuideStep - 1);
                if (TreeGuideBtn(nx, last ? "Começar!" : "Próximo", 1, true, gp, ref treeGuideHovNext))
                {
                    if (last) { TreeGuideClose(true); return; } else TreeGuideGo(treeGuideStep + 1);
                }
            }
        }
        /// <summary>
        /// Draws a guide button and returns true when it is clicked while enabled. Kind 1 is the
        /// pulsing gold primary style, and any other kind is the dark secondary style. hov is the
        /// caller's own eased hover value, passed by ref so each button keeps separate state.
        /// </summary>
        bool TreeGuideBtn(Rect r, string text, int kind, bool enabled, float a, ref float hov)
        {
            Event e = Event.current;
            bool isHov = enabled && r.Contains(e.mousePosition);
            if (e.type == EventType.Repaint)
                hov = Mathf.MoveTowards(hov, isHov ? 1f : 0f, Time.unscaledDeltaTime * 7f);
            // Disabled buttons draw at 40% alpha and never report hover.
            float a2 = a * (enabled ? 1f : 0.4f);
            if (kind == 1)
            {
                float pl = 0.5f + 0.5f * Mathf.Sin(Time.unscaledTime * 2.2f);
                Gui.SoftGlow(r, new Color(1f, 0.78f, 0.35f, (0.14f + 0.1f * pl + 0.22f * hov) * a2), 10f);
                Gui.RoundRect(new Rect(r.x, r.y + 2f, r.width, r.height), new Color(0f, 0f, 0f, 0.25f * a2), 7f);
                Gui.VGrad(r, Color.Lerp(new Color(0.95f, 0.79f, 0.38f, a2), new Color(1f, 0.9f, 0.6f, a2), hov * 0.6f), new Color(0.8f, 0.57f, 0.17f, a2), 7f);
                Gui.RoundRect(new Rect(r.x + 3f, r.y + 2f, r.width - 6f, r.height * 0.42f), new Color(1f, 1f, 1f, 0.16f * a2), 6f);
                Gui.Text(r, text, 19, new Color(0.18f, 0.12f, 0.04f, a2), TextAnchor.MiddleCenter, 0);
            }
            else
            {
                if (hov > 0.01f) Gui.SoftGlow(r, new Color(0.7f, 0.8f, 1f, 0.14f * hov * a2), 8f);
                Gui.RoundRect(new Rect(r.x, r.y + 2f, r.width, r.height), new Color(0f, 0f, 0f, 0.22f * a2), 7f);
                Gui.VGrad(r, Color.Lerp(new Color(0.17f, 0.21f, 0.29f, 0.96f * a2), new Color(0.25f, 0.29f, 0.38f, 0.96f * a2), hov), new Color(0.11f, 0.14f, 0.2f, 0.96f * a2), 7f);
                Gui.RoundFrame(r, new Color(1f, 0.86f, 0.42f, (0.25f + 0.35f * hov) * a2), 1f, 7f);
                Gui.Text(r, text, 17, new Color(0.9f, 0.92f, 0.96f, a2), TextAnchor.MiddleCenter, 1);
            }
            // The invisible button still catches clicks when disabled but returns false then.
            if (GUI.Button(r, GUIContent.none, GUIStyle.none) && enabled) { Sfx.Play(Snd.Click, 0.6f, 1f); return true; }
            return false;
        }
        /// <summary>
        /// Draws a dark shadow copy offset by (1, 1.5) at 60% of col's alpha, then the text itself.
        /// It overwrites st.normal.textColor, so the shared style is left set to col.
        /// </summary>
        static void TgLabel(Rect r, GUIContent c, GUIStyle st, Color col)
        {
            if (c == null || st == null || col.a < 0.003f) return;
            st.normal.textColor = new Color(0.01f, 0.01f, 0.03f, col.a * 0.6f);
            Gui.Crisp(new Rect(r.x + 1f, r.y + 1.5f, r.width, r.height), c, st);
            st.normal.textColor = col;
            Gui.Crisp(r, c, st);
        }
        static void TgDot(Vector2 c, float r, Color col)
        {
            if (col.a < 0.003f) return;
            Gui.RoundRect(new Rect(c.x - r, c.y - r, r * 2f, r * 2f), col, r);
        }
        /// <summary>
        /// Rotates the GUI matrix about a by the segment's angle, draws a horizontal rounded bar of
        /// the segment's length and width w, then restores the previous matrix. Segments shorter
        /// than half a pixel are skipped.
        /// </summary>
        static void TgLine(Vector2 a, Vector2 b, float w, Color c)
        {
            Vector2 d = b - a;
            float len = d.magnitude;
            if (len < 0.5f || c.a < 0.003f) return;
            Matrix4x4 prev = GUI.matrix;
            GUIUtility.RotateAroundPivot(Mathf.Atan2(d.y, d.x) * Mathf.Rad2Deg, a * Gui.Scale);
            Gui.RoundRect(new Rect(a.x, a.y - w / 2f, len, w), c, w / 2f);
            GUI.matrix = prev;
        }
        /// <summary>
        /// A diamond is a square of side s rotated 45 degrees about its center. The previous matrix
        /// is restored afterwards.
        /// </summary>
        static void TgDiamond(Vector2 c, float s, Color col)
        {
            if (col.a < 0.003f) return;
            Matrix4x4 prev = GUI.matrix;
            GUIUtility.RotateAroundPivot(45f, c * Gui.Scale);
            Gui.RoundRect(new Rect(c.x - s / 2f, c.y - s / 2f, s, s), col, 1f);
            GUI.matrix = prev;
        }
        /// <summary>
        /// Fades the texture by temporarily setting GUI.color's alpha, then restores the previous
        /// color.
        /// </summary>
        static void TgIcon(Rect r, Texture2D t, float a)
        {
            if (t == null || a < 0.003f) return;
            Color prev = GUI.color;
            GUI.color = new Color(1f, 1f, 1f, a);
            GUI.DrawTexture(r, t, ScaleMode.ScaleToFit, true);
            GUI.color = prev;
        }
        /// <summary>
        /// Draws a keycap with a drop shadow, and a glow and warm fill when lit. Font size is 52%
        /// of the height, capped at 15.
        /// </summary>
        static void TgKey(Rect r, string label, float a, bool lit)
        {
            Gui.RoundRect(new Rect(r.x, r.y + 3f, r.width, r.height), new Color(0, 0, 0, 0.4f * a), 6f);
            if (lit) Gui.SoftGlow(r, new Color(1f, 0.82f, 0.4f, 0.35f * a), 6f);
            Gui.RoundRect(r, lit ? new Color(1f, 0.88f, 0.55f, a) : new Color(0.93f, 0.95f, 1f, 0.92f * a), 6f);
            Gui.Text(r, label, Mathf.RoundToInt(Mathf.Min(15f, r.height * 0.52f)), new Color(0.1f, 0.1f, 0.14f, a), TextAnchor.MiddleCenter, 0);
        }
    }
}
