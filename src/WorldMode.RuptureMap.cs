/*
 * Draws and drives a scrollable vertical map of fifty nodes, numbered 1 to 50, inside Unity's
 * immediate-mode GUI. RnMapInput reads the current Event on each GUI pass. It picks the hovered
 * node, turns the mouse wheel, drag and arrow keys into a scroll target, and sends clicks to
 * RnClickNode and double clicks to RnBeginEnter; while a charge runs it blocks all of this. Once
 * per frame, RnTick eases rnView toward rnViewTarget, eases the background band toward the kind of
 * the hovered or selected node, and reveals unlocked nodes one by one. The draw methods act only
 * on Repaint: RnDrawFrame paints the panel and calls RnDrawBackground, RnDrawMap draws the spine,
 * veins, nodes and texts, and RnDrawOverlay adds the opening tear and the charge flash.
 */
using System;
using System.Buffers;
using UnityEngine;
using Unity.Collections.LowLevel.Unsafe;

namespace SelvaNex {
    public partial class WorldMode : MonoBehaviour {
        // ---------- raptura: entrada e desenho ----------
        void RnMapInput(Rect map, int maxT) {
            // Runs once for every GUI event. Hover is recomputed on every event type, so rnHover
            // stays current for the frame's RnTick and draws.
            Event e = Event.current;
            Vector2 mp = e.mousePosition;
            bool inMap = map.Contains(mp);
            bool charging = rnChargeAt >= 0f;
            // Zero means no node, since nodes are numbered from 1. Hover is suppressed during a
            // real drag and while charging.
            int hover = 0;
            if (inMap && !rnDragMoved && !charging) {
                for (int i = 1; i <= 50; i++) {
                    Vector2 p = RnPos(map, i);
                    // Nodes far above or below the map cannot be hovered. The loop stops at the
                    // first hit, so where circles overlap the lower index wins.
                    if (p.y < map.y - CorruptDonutOuter || p.y > map.yMax + CorruptDonutOuter) continue;
                    // The hit circle is 15% larger than the drawn one; a radius of 20 gives 23. It
                    // is compared squared to avoid a square root.
                    float r = RnRadius(i) * 1.15f;
                    if ((mp - p).sqrMagnitude <= r * r) { hover = i; break; }
                }
            }
            rnHover = hover;
            // While charging, presses and wheel turns inside the map are consumed so nothing else
            // reacts, any drag is dropped, and the early return also ignores keys.
            if (charging) {
                if (inMap && (e.type == EventType.MouseDown || e.type == EventType.ScrollWheel)) e.Use();
                rnDrag = false;
                return;
            }
            switch (e.type) {
                case EventType.ScrollWheel:
                    if (!inMap) break;
                    // Each wheel step moves the target one RnSpacing against the sign of delta.y,
                    // clamped to the view range. Near-zero deltas move nothing, but the event is
                    // still consumed.
                    if (Mathf.Abs(e.delta.y) > 0.001f)
                        rnViewTarget = Mathf.Clamp(rnViewTarget - Mathf.Sign(e.delta.y) * RnSpacing, RnViewMin(map), RnViewMax(map));
                    e.Use();
                    break;
                case EventType.MouseDown:
                    if (!inMap || e.button != 0) break;
                    // A left press only arms a drag. The click itself is decided on MouseUp, so a
                    // press that turns into a drag never selects anything.
                    rnDrag = true; rnDragMoved = false; rnDragDist = 0f; rnDragLast = mp;
                    // A double click enters only on the node that is already selected and unlocked
                    // (index at most maxT). Clearing rnDrag keeps the following MouseUp from also
                    // registering as a click.
                    if (e.clickCount == 2 && hover != 0 && hover == corruptSelTier && hover <= maxT) { rnDrag = false; RnBeginEnter(0); }
                    e.Use();
                    break;
                case EventType.MouseDrag:
                    if (!rnDrag) break;
                    Vector2 delta = mp - rnDragLast; rnDragLast = mp;
                    rnDragDist += delta.magnitude;
                    // Travel is summed as path length, so small wiggles add up too. Past 6 px the
                    // gesture becomes a scroll and can no longer be a click.
                    if (rnDragDist > 6f) rnDragMoved = true;
                    if (rnDragMoved) {
                        rnViewTarget = Mathf.Clamp(rnViewTarget + delta.y, RnViewMin(map), RnViewMax(map));
                        // Setting rnView directly bypasses the easing in RnTick, so the content
                        // follows the pointer with no lag.
                        rnView = rnViewTarget; // mapa colado no dedo
                    }
                    e.Use();
                    break;
                case EventType.MouseUp:
                    if (!rnDrag || e.button != 0) break;
                    rnDrag = false;
                    // A click selects only if the pointer never moved past the threshold and a
                    // node is hovered. clickCount < 2 keeps the second press of a double click
                    // from clicking again.
                    if (!rnDragMoved && hover != 0 && e.clickCount < 2) RnClickNode(hover, maxT);
                    rnDragMoved = false;
                    e.Use();
                    break;
                case EventType.KeyDown:
                    // Arrow keys act only when no control holds keyboard focus, so text fields
                    // keep them. Up and Right step +1; Down and Left step −1.
                    if (GUIUtility.keyboardControl == 0) {
                        if (e.keyCode == KeyCode.UpArrow || e.keyCode == KeyCode.RightArrow) { RnStep(+1, maxT); e.Use(); }
                        else if (e.keyCode == KeyCode.DownArrow || e.keyCode == KeyCode.LeftArrow) { RnStep(-1, maxT); e.Use(); }
                    }
                    break;
            }
        }

        /// <summary>Suaviza o visual do mapa a cada frame: rolagem, banda de fundo, brilhos de desbloqueio em cascata e o blip quando o hover muda.</summary>
        void RnTick(Rect map, int maxT, float now) {
            // Unscaled time keeps the map animating when time scale is zero. The 0.05 cap keeps
            // one long frame from making everything jump.
            float dt = Mathf.Min(Time.unscaledDeltaTime, 0.05f);
            // The target is clamped again because the map rect, and so the allowed range, can
            // change between frames.
            rnViewTarget = Mathf.Clamp(rnViewTarget, RnViewMin(map), RnViewMax(map));
            // Exponential easing that does not depend on frame rate. At dt = 0.016 the factor is 1
            // − e^(−0.128) ≈ 0.12 of the remaining gap.
            rnView = Mathf.Lerp(rnView, rnViewTarget, 1f - Mathf.Exp(-dt * 8f));
            int targetKind = RnKind(rnHover != 0 ? rnHover : corruptSelTier);
            // A negative rnBandF means the band was never set, so the first tick snaps to the
            // target instead of fading in from below zero.
            if (rnBandF < 0f) rnBandF = targetKind;
            rnBandF = Mathf.Lerp(rnBandF, targetKind, 1f - Mathf.Exp(-dt * 3f));
            // The sound plays once per hover change and only for unlocked nodes. Pitch drops by
            // 0.04 per kind step; kind 3 gives 0.94.
            if (rnHover != rnHoverPrev) {
                if (rnHover != 0 && rnHover <= maxT)
                    RnPlay(rnTick, 0.2f, 1.06f - 0.04f * RnKind(rnHover));
                rnHoverPrev = rnHover;
            }
            // os nódulos que já abriram se acendem um a um, por posição — nunca piscam.
            if (rnLitPlayed < maxT) {
                // At most one node is revealed per tick. Each node after rnOpenFirst waits 0.05
                // more; with rnOpenFirst 5, node 8 is due NarrOut + 0.15 after rnOpenAt, and nodes
                // before rnOpenFirst share the base delay.
                int cand = rnLitPlayed + 1;
                float due = NarrOut + Mathf.Max(0, cand - rnOpenFirst) * 0.05f;
                if (now - rnOpenAt >= due) {
                    rnLitPlayed = cand;
                    Vector2 lp = RnPos(map, cand);
                    // The reveal sound plays only if the node lies inside the map's height. Pitch
                    // rises 0.045 per node and is capped at 1.3.
                    if (lp.y > map.y && lp.y < map.yMax) RnPlay(rnTick, 0.12f, Mathf.Min(1.3f, RiftClose + 0.045f * (cand - rnOpenFirst)));
                }
            }
        }

        /// <summary>
        /// Draw order is the layering: glow, drop shadow, body, background, top shade, borders,
        /// then corner spikes, each painted over the one before.
        /// </summary>
        void RnDrawFrame(Rect r, Rect map, float now) {
            if (Event.current.type != EventType.Repaint) return;
            // rnBandF can still hold its negative unset marker before the first tick, so it is
            // floored at 0 here.
            float band = Mathf.Max(0, rnBandF);
            float ch = RnChargeK(now);
            Color node = RnPal(RnNode, band);
            // Glow alpha is 0.2 base, a ±0.06 sine, up to +0.04 at band 6, and +0.3 at full
            // charge. Its size grows from 26 to 38 with charge.
            Gui.SoftGlow(r, new Color(node.r, node.g, node.b, 0.2f + 0.06f * Mathf.Sin(now * 1.6f) + 0.04f * band / 6f + 0.3f * ch), 26f + 12f * ch);
            Gui.RoundRect(new Rect(r.x + 3f, r.y + 8f, r.width, r.height), new Color(0f, 0f, 0f, 0.35f), 10f);
            Gui.RoundRect(r, new Color(0.02f, 0.01f, 0.03f, 0.98f), 10f);
            Rect bg = new Rect(r.x + 3f, r.y + 3f, r.width - 6f, r.height - 6f);
            RnDrawBackground(bg, map, now, ch);
            Gui.VGrad(new Rect(bg.x, bg.y, bg.width, 124f), new Color(0.01f, 0f, 0.02f, 0.62f), new Color(0.01f, 0f, 0.02f, 0f), 7f);
            Gui.RoundFrame(r, new Color(node.r, node.g, node.b, 0.55f), 1.5f, 10f);
            Gui.RoundFrame(new Rect(r.x + 4f, r.y + 4f, r.width - 8f, r.height - 8f), new Color(1f, 0.9f, 1f, 0.08f), 1f, 8f);
            Color spike = new Color(Mathf.Lerp(node.r, 0.1f, 0.35f), Mathf.Lerp(node.g, 0.02f, 0.35f), Mathf.Lerp(node.b, 0.12f, 0.35f), 0.85f);
            // The spikes are 22 long at band 0 and 36 at band 6, with a ±3 wobble.
            float sLen = 22f + 14f * band / 6f + 3f * Mathf.Sin(now * 2f);
            // c walks the four corners: 0 and 3 on the left, 1 and 2 on the right, 0 and 1 at the
            // top. Each corner draws a main spike and two shorter ones offset by SvmFogCell on
            // either side.
            for (int c = 0; c < 4; c++) {
                float x = c == 0 || c == 3 ? r.x + 12f : r.xMax - 12f;
                Vector2 corner = new Vector2(x, c < 2 ? r.y + 12f : r.yMax - 12f);
                float ang = c == 0 ? 225f : c == 1 ? 315f : c == 2 ? 45f : 135f;
                RnSpike(corner, ang, 0f, sLen, 11f, spike);
                RnSpike(corner, ang - SvmFogCell, 2f, sLen * 0.6f, 7f, spike);
                RnSpike(corner, ang + SvmFogCell, 2f, sLen * 0.6f, 7f, spike);
            }
        }

        /// <summary>O fundo do mapa: o céu da banda atual — nébula profunda colorida, estrelas presas à ROLAGEM
        /// (descem conforme se sobe pela jornada: é onde a paralaxe se sente), funil espiral de estrelas e um anel
        /// de brasas. O escuro das pontas do cilindro vem no fim.</summary>
        void RnDrawBackground(Rect bg, Rect map, float now, float boost) {
            if (Event.current.type != EventType.Repaint) return;
            float band = Mathf.Max(0, rnBandF);
            // ch is band/6 plus boost scaled by NarrOut, clamped to 0..1. It drives almost every
            // intensity below.
            float ch = Mathf.Clamp01(band / 6f + boost * NarrOut);
            Color baseC = RnPal(RnBase, band);
            Color neb1 = RnPal(RnNeb1, band);
            Color neb2 = RnPal(RnNeb2, band);
            Color crack = RnPal(RnCrack, band);
            Color node = RnPal(RnNode, band);
            int tier = PerfTier.Level;
            Gui.RoundRect(bg, new Color(baseC.r, baseC.g, baseC.b, 0.98f), 7f);
            // The texture layers tint through GUI.color, so the caller's value is saved here and
            // restored after the fourth layer.
            Color oc = GUI.color;
            float w = bg.width, h = bg.height;
            // 1) nébula profunda da banda: manchas lentas de escuro colorido (a distância)
            Texture2D n = rnTex[1];
            if (n != null) {
                GUI.color = new Color(neb2.r, neb2.g, neb2.b, 0.85f);
                // Texture offsets wrap with Repeat and drift with both time and rnView. Smaller
                // rnView factors scroll slower, which makes the parallax: 0.00012 here, then
                // 0.0003, 0.0006 and 0.0014. Width divided by 620 means one texture repeat per 620
                // px.
                GUI.DrawTextureWithTexCoords(bg, n, new Rect(Mathf.Repeat(now * 0.006f, 1f), Mathf.Repeat(rnView * 0.00012f + now * 0.002f, 1f), w / 620f, h / 620f));
            }
            n = rnTex[0];
            if (n != null) {
                GUI.color = new Color(neb1.r, neb1.g, neb1.b, 0.32f + 0.3f * ch);
                GUI.DrawTextureWithTexCoords(bg, n, new Rect(Mathf.Repeat(0.37f - now * 0.009f, 1f), Mathf.Repeat(rnView * 0.0003f - now * 0.004f, 1f), w / 430f, h / 430f));
            }
            // 2) funil espiral de estrelas
            n = rnTex[4];
            if (n != null) {
                float diam = Mathf.Min(map.width, map.height) * 1.05f;
                // RnRot changes GUI.matrix, so the matrix is saved and restored after each rotated
                // draw; otherwise every later layer would be drawn rotated too.
                Matrix4x4 m0 = GUI.matrix;
                Color spiralTint = Color.Lerp(neb1, Color.white, 0.2f);
                // Spin speed rises from 5 to 17 degrees per unit of now as ch goes from 0 to 1.
                RnRot(Mathf.Repeat(now * (5f + 12f * ch), 360f), map.center);
                GUI.DrawTexture(new Rect(map.center.x - diam / 2f, map.center.y - diam / 2f, diam, diam), n, ScaleMode.StretchToFill, true, 0f,
                    new Color(spiralTint.r, spiralTint.g, spiralTint.b, 0.16f + 0.2f * ch + 0.25f * boost), 0f, 0f);
                GUI.matrix = m0;
                // Only PerfTier levels below 2 draw the second ring, at 60% size and turning the
                // other way.
                if (tier < 2) {
                    diam *= 0.6f; // o anel de brasas, menor
                    RnRot(Mathf.Repeat(40f - now * (9f + 14f * ch), 360f), map.center);
                    GUI.DrawTexture(new Rect(map.center.x - diam / 2f, map.center.y - diam / 2f, diam, diam), n, ScaleMode.StretchToFill, true, 0f,
                        new Color(node.r, node.g, node.b, 0.1f + 0.12f * ch + 0.2f * boost), 0f, 0f);
                    GUI.matrix = m0;
                }
            }
            // 3) estrelas presas à rolagem — descem por cima ao subir pela jornada
            n = rnTex[2];
            if (n != null) {
                GUI.color = new Color(1f, 0.95f, 1f, 0.55f);
                GUI.DrawTextureWithTexCoords(bg, n, new Rect(Mathf.Repeat(0.1f + now * 0.002f, 1f), rnView * 0.0006f, w / 256f, h / 256f));
                GUI.color = new Color(1f, 0.9f, 1f, 0.35f + 0.25f * Mathf.Sin(now * 0.8f));
                GUI.DrawTextureWithTexCoords(bg, n, new Rect(Mathf.Repeat(0.53f - now * 0.003f, 1f), 0.3f + rnView * 0.0014f, w / 400f, h / 400f));
            }
            // 4) braço de espiral de pontos de luz girando sobre o funil
            n = rnTex[3];
            if (n != null) {
                float breathA = 0.6f + 0.4f * Mathf.Sin(now * 1.25f), breathB = 0.6f + 0.4f * Mathf.Sin(now * 1.25f + 2.1f);
                float a1 = 0.08f + 0.42f * ch + 0.2f * boost;
                // sp is kept so the bright pass further down lands exactly on the same arm.
                Rect sp = new Rect(Mathf.Repeat(0.21f + now * 0.0015f, 1f), 0.64f + rnView * 0.0004f, w / SerpentR, h / SerpentR);
                GUI.color = new Color(crack.r, crack.g, crack.b, a1 * breathA);
                GUI.DrawTextureWithTexCoords(bg, n, sp);
                if (tier < 2) {
                    GUI.color = new Color(crack.r, crack.g, crack.b, a1 * 0.8f * breathB);
                    GUI.DrawTextureWithTexCoords(bg, n, new Rect(Mathf.Repeat(0.77f - now * 0.001f, 1f), 0.12f + rnView * 0.0007f, w / 470f, h / 470f));
                }
                // Above ch 0.6 a pale pass fades in, reaching alpha 0.36 at ch 1 before the
                // breathing factor.
                if (ch > 0.6f) {
                    GUI.color = new Color(1f, 0.96f, 0.98f, (ch - 0.6f) * 0.9f * breathA);
                    GUI.DrawTextureWithTexCoords(bg, n, sp); // nas bandas altas o braço ganha um reforço claro
                }
            }
            GUI.color = oc;
            // 5) brasas subindo
            int ember = tier >= 2 ? 10 : tier == 1 ? 20 : 32;
            ember = Mathf.RoundToInt(ember * (0.55f + 0.45f * ch));
            float cycle = bg.height + CorruptDonutOuter;
            for (int i = 0; i < ember; i++) {
                // Hashing the index with RnFrac gives each ember fixed pseudo-random traits, so
                // the embers stay stable from frame to frame with no stored state.
                float s0 = RnFrac(i * 12.9898f), s1 = RnFrac(i * 78.233f + 1.3f), s2 = RnFrac(i * 37.719f + 4.1f), s3 = RnFrac(i * 9.151f + 7.7f);
                float speed = 12f + 30f * s1 + 26f * ch;
                // y rises from below the bottom edge and wraps every cycle pixels; s2 spreads the
                // embers across that cycle.
                float y = bg.yMax + GalHoldZ1 - Mathf.Repeat(now * speed + s2 * cycle, cycle);
                float rad = 5f + 11f * s3 * (0.7f + 0.5f * ch);
                // The sideways sway is ±14 px, and the clamp keeps each glow inside bg.
                float x = Mathf.Clamp(bg.x + s0 * bg.width + Mathf.Sin(now * (0.4f + s3) + i) * 14f, bg.x + rad, bg.xMax - rad);
                // Alpha ramps in over the 80 px above the bottom and out over the 120 px below the
                // top; outside bg it is zero and the ember is skipped.
                float fade = Mathf.Clamp01((bg.yMax - y) / 80f) * Mathf.Clamp01((y - bg.y) / 120f);
                if (fade <= 0.01f) continue;
                Color c = Color.Lerp(node, crack, s1);
                Gui.RadialGlow(new Rect(x - rad, y - rad, rad * 2f, rad * 2f), new Color(c.r, c.g, c.b, (0.25f + 0.5f * s0) * fade));
            }
            // 6) o escuro mais profundo nas pontas do cilindro aberto — vem por último, em cima do funil
            n = rnTex[5];
            // Drawn last so it darkens every layer beneath it.
            if (n != null)
                GUI.DrawTexture(bg, n, ScaleMode.StretchToFill, true, 0f, new Color(0f, 0f, 0f, 0.92f), 0f, 0f);
        }

        void RnDrawOverlay(Rect r, float now) {
            if (Event.current.type != EventType.Repaint) return;
            float band = Mathf.Max(0, rnBandF);
            // o rasgo de abertura: um rasgo em tom da banda se abre de nada, cresce e some enquanto o escuro ao redor desaparece.
            float t = (now - rnOpenAt) / 0.5f;
            if (t >= 0f && t < 1f) {
                // Ease-out cubic: the tear opens fast, then slows; t 0.5 gives 0.875.
                float ease = 1f - (1f - t) * (1f - t) * (1f - t);
                // Each row's tear center is shifted by its rnTearJag entry times FarCell, plus a
                // tilt that runs across the rows.
                int rows = rnTearJag.Length; float rowH = (r.height - 6f) / rows; float topRow = r.y + 3f;
                // The cover stays nearly opaque until late (alpha 0.9375 at t 0.5), then vanishes.
                Color blackOut = new Color(0.02f, 0f, 0.04f, 1f - t * t * t * t);
                Color tear = RnPal(RnCrack, band); Color glow = new Color(Mathf.Lerp(tear.r, 1f, 0.4f), Mathf.Lerp(tear.g, 1f, 0.4f), Mathf.Lerp(tear.b, 1f, 0.4f), 1f - t);
                // At full ease the tear spans 1.12 panel widths, so both covers are gone by the
                // end.
                float half = ease * r.width * 0.56f + 2f;
                for (int row = 0; row < rows; row++) {
                    float ry = topRow + row * rowH;
                    float tx = r.center.x + rnTearJag[row] * FarCell + (row / (float)rows - 0.5f) * CorruptDonutOuter;
                    float left = tx - half, right = tx + half;
                    // A cover and its glowing lip are drawn only while space remains on that side.
                    // The extra 0.6 px height overlaps rows to hide seams.
                    if (left > r.x + 3f) Gui.RoundRect(new Rect(r.x + 3f, ry, left - r.x - 3f, rowH + 0.6f), blackOut, 0f);
                    if (right < r.xMax - 3f) Gui.RoundRect(new Rect(right, ry, r.xMax - 3f - right, rowH + 0.6f), blackOut, 0f);
                    if (left > r.x + 3f) Gui.RoundRect(new Rect(left - 2f, ry, 3f, rowH + 0.6f), glow, 0f);
                    if (right < r.xMax - 3f) Gui.RoundRect(new Rect(right - 1f, ry, 3f, rowH + 0.6f), glow, 0f);
                }
                if (t < NarrOut) Gui.RadialGlow(new Rect(r.center.x - FallFxR, r.center.y - r.height * 0.6f, 520f, r.height * 1.2f), new Color(glow.r, glow.g, glow.b, (1f - t / 0.3f) * 0.6f));
            }
            float ch = RnChargeK(now);
            // The charge whiteout is cubic: ch 0.5 gives alpha 0.05, full charge 0.4.
            if (ch > 0f) Gui.RoundRect(r, new Color(1f, 0.92f, 1f, ch * ch * ch * 0.4f), 10f);
        }

        void RnDrawMap(Rect map, int maxT, int done, float now) {
            // Drawing happens only on Repaint; hover and clicks are handled in RnMapInput.
            if (Event.current.type != EventType.Repaint) return;
            float ch = RnChargeK(now);
            RnDrawSpine(map, maxT);
            // 1) as veias entre nódulos — atrás dos selos
            for (int i = 1; i < 50; i++) {
                Vector2 a = RnPos(map, i), b = RnPos(map, i + 1);
                if (a.y < map.y - 30f && b.y < map.y - 30f) continue;
                if (a.y > map.yMax + 30f && b.y > map.yMax + 30f) continue;
                RnDrawVein(map, i, a, b, maxT, now);
            }
            // 2) os nódulos
            for (int i = 1; i <= 50; i++) {
                Vector2 p = RnPos(map, i);
                // The 60 px margin lets glows of nodes just outside the map still show.
                if (p.y < map.y - 60f || p.y > map.yMax + 60f) continue;
                RnDrawNode(map, i, p, maxT, done, now, ch);
            }
            // 3) textos, por cima de tudo
            Gui.Text(new Rect(map.x + 26f, map.y + 2f, LumberRegrow, GalHoldZ1), RnUnlockedStr(maxT), 13, new Color(0.88f, 0.76f, 1f, 0.85f), TextAnchor.MiddleLeft, 1);
            if (Save.ruptureBest > 0)
                Gui.Text(new Rect(map.x + 26f, map.y + 22f, LumberRegrow, AltarTopR), RnRecordStr(), 12, new Color(0.9f, 0.8f, 1f, 0.7f), TextAnchor.MiddleLeft, 0);
            Gui.TextFit(new Rect(map.x + GalHoldZ1, map.yMax - GalHoldZ1, map.width - 40f, GalHoldZ1), RnMapHint, 12, Gui.GlassHint, TextAnchor.MiddleCenter, 0);
            // The tooltip is drawn last so it sits above nodes and texts.
            if (rnHover != 0) RnDrawTip(map, rnHover, maxT, done);
        }

        /// <summary>O trilho de progressão à esquerda do mapa: fundo em névoa, o quanto já se desbloqueou,
        /// risquinhos nas faixas de 10 e o pedaço que o viewport está mostrando agora.</summary>
        void RnDrawSpine(Rect map, int maxT) {
            Rect tr = new Rect(map.x + 8f, map.y + 46f, 4f, map.height - RnSpacing);
            Gui.RoundRect(tr, new Color(1f, 1f, 1f, 0.08f), 2f);
            // rnPY holds each node's position along the path. Its value at 50 is the full length,
            // floored at 1 to avoid dividing by zero.
            float total = Mathf.Max(1f, rnPY[50]);
            float frac = rnPY[maxT] / total;
            Color band = RnPal(RnNode, Mathf.Max(0, rnBandF));
            // The fill grows from the bottom up and stays at least 4 px tall, so it is visible
            // even at zero progress.
            Gui.RoundRect(new Rect(tr.x, tr.yMax - tr.height * frac, tr.width, Mathf.Max(4f, tr.height * frac)), new Color(band.r, band.g, band.b, 0.7f), 2f);
            // Ticks mark nodes 10, 20, 30, 40 and 50 at their share of the length.
            for (int k = 10; k <= 50; k += 10) {
                float f = rnPY[k] / total;
                Gui.RoundRect(new Rect(tr.x - 2f, tr.yMax - tr.height * f - 1f, tr.width + 4f, 2f), new Color(1f, 0.85f, 0.5f, 0.5f), 1f);
            }
            // rnView is taken as the center of the visible span, half the map height each way, and
            // both ends become clamped fractions of the length.
            float v0 = Mathf.Clamp01((rnView - map.height * 0.5f) / total), v1 = Mathf.Clamp01((rnView + map.height * 0.5f) / total);
            Gui.RoundFrame(new Rect(tr.x - 3f, tr.yMax - tr.height * v1, tr.width + 6f, Mathf.Max(6f, tr.height * (v1 - v0))), new Color(1f, 1f, 1f, 0.35f), 1f, 3f);
        }

        /// <summary>A veia do corredor <c>i → i+1</c>: desbloqueada, cresce da origem até o destino na cor do nódulo e, completa,
        /// leva uma faísca que a percorre; trancada, fica um fio apagado.</summary>
        void RnDrawVein(Rect map, int i, Vector2 a, Vector2 b, int maxT, float now) {
            // The vein is lit when its destination node is unlocked.
            int cand = i + 1;
            bool lit = cand <= maxT;
            int kind = RnKind(cand);
            float cress = lit ? kind / 6f : 0f;
            // Lit veins grow with the destination's reveal. Locked ones are fully drawn but dimmed
            // by show, which follows the reveal of the first locked node; the vein into that node
            // pulses between 0.5 and 1, the others stay at 0.6.
            float grow = lit ? RnLit(cand, maxT, now) : 1f;
            float show = lit ? 1f : RnLit(maxT + 1, maxT, now) * (cand == maxT + 1 ? 0.75f + 0.25f * Mathf.Sin(now * 3f) : 0.6f);
            if (grow <= 0.001f || show <= 0.001f) return;
            Vector2 perp = (b - a); perp = new Vector2(-perp.y, perp.x).normalized;
            // The bow alternates side with parity and is 16% of the length, capped at 16 px; a 60
            // px vein bows 9.6 px.
            float bow = (i % 2 == 0 ? 1f : -1f) * Mathf.Min(16f, (b - a).magnitude * 0.16f);
            Color sealC = RnNode[kind];
            Color sealHot = Color.Lerp(sealC, Color.white, 0.35f);
            float pulse = 0.85f + 0.15f * Mathf.Sin(now * 2.2f + i * 0.7f);
            Vector2 prev = a;
            // Four segments are drawn, and growth cuts them short. With grow 0.6, segments 1 to 3
            // are drawn and the third stops at 0.6.
            for (int seg = 1; seg <= 4; seg++) {
                float u = (seg - 1) / 4f;
                if (u >= grow) break;
                float t2 = Mathf.Min(seg / 4f, grow);
                // The sine bulge is zero at both ends and largest in the middle.
                Vector2 q = Vector2.Lerp(a, b, t2) + perp * bow * Mathf.Sin(t2 * Mathf.PI);
                float fade = RnEdgeFade(map, (prev + q) * 0.5f);
                if (fade > 0.01f) {
                    if (lit) {
                        RnLine(prev, q, 13f + 5f * cress, new Color(sealC.r, sealC.g, sealC.b, (0.2f + 0.08f * cress) * pulse * fade));
                        RnLine(prev, q, 3.4f, new Color(sealHot.r, sealHot.g, sealHot.b, 0.9f * fade));
                    } else {
                        RnLine(prev, q, 2.4f, new Color(0.55f, 0.45f, 0.7f, 0.2f * fade * show));
                    }
                }
                prev = q;
            }
            // The spark runs only once the vein is complete. Its sine alpha makes it fade in and
            // out at each end.
            if (lit && grow >= 1f) {
                float f = Mathf.Repeat(now * 0.55f + i * 0.37f, 1f);
                Vector2 q = Vector2.Lerp(a, b, f) + perp * bow * Mathf.Sin(f * Mathf.PI);
                float fade = RnEdgeFade(map, q);
                if (fade > 0.01f)
                    RnGlow(q, 8f, Color.Lerp(RnCrack[kind], Color.white, 0.5f), 0.85f * Mathf.Sin(f * Mathf.PI) * fade);
            }
        }

        void RnDrawNode(Rect map, int i, Vector2 p, int maxT, int done, float now, float ch) {
            float fade = RnEdgeFade(map, p);
            if (fade <= 0.01f) return;
            int kind = RnKind(i);
            // contest marks the furthest unlocked node that is not yet cleared.
            bool locked = i > maxT, cleared = i <= done, contest = i == maxT && !cleared;
            bool sel = i == corruptSelTier, hover = i == rnHover;
            float grow = RnLit(i, maxT, now);
            // Locked nodes reach at most 0.8 as they are revealed; unlocked ones rise from 0.35 to
            // 1.
            float show = fade * (locked ? 0.8f * grow : Mathf.Lerp(0.35f, 1f, grow));
            if (show <= 0.01f) return;
            float r = RnRadius(i);
            // p is a by-value copy, so the shake moves only this draw: 8 px, fading to nothing
            // over 0.4.
            if (i == rnDenyNode) { // a raptura recua num solavanco, sem som de erro
                float dk = (now - rnDenyAt) / 0.4f;
                if (dk >= 0f && dk < 1f) p.x += Mathf.Sin(now * 75f) * 8f * (1f - dk);
            }
            // Size bump: selected 1.15 with a ±0.035 breath, hovered 1.08.
            float bump = sel ? 1.15f + 0.035f * Mathf.Sin(now * 3.2f) : hover ? 1.08f : 1f;
            float fk = (now - rnSelAt) / 0.38f;
            // The pop after selection lasts 0.38; at fk 0.5 it adds 0.14.
            if (sel && fk >= 0f && fk < 1f) bump += 0.28f * Mathf.Sin(fk * Mathf.PI) * (1f - fk);
            if (sel && ch > 0f) bump += 0.3f * ch;
            r *= bump;
            Color c = RnNode[kind];
            Color hot = Color.Lerp(c, Color.white, 0.4f);
            // Every tenth node gets a rune ring; node 50 uses PEmber runes and turns the other
            // way.
            if (i % 10 == 0) RnRuneRing(p, r * 1.42f, i >= 50 ? PEmber : 12, c, show * (locked ? 0.35f : 0.8f), now * (i >= 50 ? -16f : 12f));
            if (contest && grow > 0.6f) { // o mais avançado livre respira em ondas
                for (int w = 0; w < 2; w++) {
                    // The two waves run half a cycle apart, so one is always expanding.
                    float t = Mathf.Repeat(now * 0.65f + w * 0.5f, 1f);
                    float wr = r * (1.05f + 1.6f * t);
                    Gui.RoundFrame(new Rect(p.x - wr, p.y - wr, wr * 2f, wr * 2f), new Color(c.r, c.g, c.b, Mathf.Pow(1f - t, 1.6f) * 0.75f * show), 2f, wr);
                }
            }
            if (sel && ch > 0f) { // carregando a entrada: o selo escolhido brilha e pulsa em anéis
                RnGlow(p, r * (2f + 5f * ch), c, 0.5f * ch * show);
                float f = Mathf.Repeat(now * GainLife, 1f);
                float wr = r * (1f + 2.2f * f);
                Gui.RoundFrame(new Rect(p.x - wr, p.y - wr, wr * 2f, wr * 2f), new Color(hot.r, hot.g, hot.b, (1f - f) * 0.8f * ch), 2.5f, wr);
            }
            // The art glow peaks halfway through the reveal and is zero before and after.
            float glo = grow > 0f && grow < 1f ? Mathf.Sin(grow * Mathf.PI) : 0f;
            RnArt(p, r, kind, show, grow, locked, i, now, false, glo + (hover ? 0.35f : 0f) + (sel ? 0.5f : 0f));
            if (locked) RnPadlock(new Vector2(p.x, p.y + r * 0.5f), r * 0.46f, show);
            if (cleared) RnCheck(new Vector2(p.x + r * 0.8f, p.y - r * 0.74f), Mathf.Max(7f, r * 0.3f), show);
            if (sel) { // a joia escolhida respira dentro do próprio nódulo
                float hr = r * 1.28f + 2f * Mathf.Sin(now * 3.2f);
                Gui.RoundFrame(new Rect(p.x - hr, p.y - hr, hr * 2f, hr * 2f), new Color(hot.r, hot.g, hot.b, 0.9f * show), 2.5f, hr);
                int orbs = PerfTier.Level >= 2 ? 3 : 6;
                for (int o = 0; o < orbs; o++) {
                    float a = now * 1.6f + o * Mathf.PI * 2f / orbs;
                    RnGlow(p + new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * (hr + 4f), 7f, hot, 0.9f * show);
                }
                float kk = (now - rnSelAt) / 0.65f; // o estalo de seleção: anéis se abrem e luz por cima
                if (kk >= 0f && kk < 1f) {
                    // Ease-out cubic over 0.65, so the rings open fast and then settle.
                    float ke = 1f - Mathf.Pow(1f - kk, 3f);
                    float gr = r * (1f + 3f * ke), wr = r * (1f + 1.8f * ke);
                    Color crack = RnCrack[kind];
                    Gui.RoundFrame(new Rect(p.x - gr, p.y - gr, gr * 2f, gr * 2f), new Color(hot.r, hot.g, hot.b, (1f - kk) * 0.85f * show), 1.5f + 3f * (1f - kk), gr);
                    Gui.RoundFrame(new Rect(p.x - wr, p.y - wr, wr * 2f, wr * 2f), new Color(crack.r, crack.g, crack.b, (1f - kk) * 0.5f * show), 1.5f, wr);
                    if (kk < 0.4f) RnGlow(p, r * 3f, Color.white, (0.4f - kk) * 1.2f * show);
                }
            }
            // The label sits lower under a selected node to clear its larger ring.
            float ng = p.y + r * (sel ? 1.42f : 1.12f) + 1f;
            Color nc = locked ? new Color(0.62f, 0.56f, 0.72f, 0.55f * show) : sel ? Color.white : new Color(0.93f, 0.86f, 1f, 0.9f * show);
            Gui.Text(new Rect(p.x - 40f, ng, 80f, GalHoldZ1), RnNumStr(i), i % 10 == 0 ? PCrystal : 14, nc, TextAnchor.MiddleCenter, 1);
        }
    }
}
