/*
 * Runs the rune-carving rhythm mini-game and what comes after it. DrawGlyph redraws the board on
 * every GUI pass, grades clicks on the current point, and calls FinishGlyph with a quality score.
 * That call happens when the step index passes the last point, or with a failure when misses
 * exceed the allowed count. FinishGlyph charges the costs, or takes part of the dust on failure,
 * and starts RuneCraftAnim, which either refunds those costs or makes the rune and awards XP
 * through GainRuneXp. The rest of the file places the lower realm's ship NPC, the boat
 * interactions and the Mother Tree scenery.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>
        /// Draws and drives one frame of the game from the glyph* fields. glyphGrades holds -1 for
        /// a point not yet hit and 1..3 (Ok/Bom/Perfeito) once hit, and glyphHitT holds the time of
        /// that hit. Timing uses unscaled time, so the game keeps running while the game clock is
        /// paused or slowed.
        /// </summary>
        private void DrawGlyph(Rect r, Color purple) {
            Color treeC = RuneCraft.TreeColor(glyphTree);
            Color bright = Color.Lerp(treeC, Color.white, 0.5f);
            float now = Time.unscaledTime;
            int n = glyphPts.Count;
            float rad = RuneCraft.NoteRadius(glyphTier);
            // The number of misses tolerated before the rune cracks; reaching it only turns the
            // counter red, and going past it fails the craft.
            int honest = RuneCraft.MaxMisses(glyphTier);

            Gui.Text(new Rect(r.x, r.y + 96f, r.width, 34f), RuneCraft.TreeName(glyphTree) + "  ·  " + RarityInfo.Name((Rarity)(byte)glyphTier), 26, bright, TextAnchor.MiddleCenter, 2);
            Gui.Text(new Rect(r.x, r.y + 132f, r.width, 24f), "Runa " + RuneCraft.ShapeNames[RuneCraft.ShapeOf(glyphTree, glyphTier)] + "   —   clique no ponto quando o anel encostar nele", 16, new Color(1f, 1f, 1f, 0.75f), TextAnchor.MiddleCenter, 1);
            int got = 0; float total = 0f;
            // Shown precision is the mean of grade/3 over the hit points only, e.g. grades 3, 2, 2
            // give (1 + 0.667 + 0.667) / 3 = 78%. It shows 100% before anything is hit.
            for (int i = 0; i < n; i++) if (glyphGrades[i] >= 0) { got++; total += glyphGrades[i] / 3f; }
            Gui.Text(new Rect(r.x + 40f, r.y + 160f, 300f, 30f), "Harmonia  x" + glyphCombo, 20, glyphCombo >= 5 ? Gui.Accent : Color.white, TextAnchor.MiddleLeft, 2);
            Gui.Text(new Rect(r.x + 40f, r.y + 188f, 300f, 24f), "Precisão " + Mathf.RoundToInt(got > 0 ? total / got * 100f : 100f) + "%", 16, new Color(1f, 1f, 1f, 0.75f), TextAnchor.MiddleLeft, 1);
            Gui.Text(new Rect(r.xMax - 340f, r.y + 160f, 300f, 30f), "Falhas " + glyphMistakes + " / " + honest, 18, glyphMistakes >= honest ? new Color(1f, 0.45f, 0.4f) : new Color(1f, 1f, 1f, 0.8f), TextAnchor.MiddleRight, 2);
            Gui.Bar(new Rect(r.x + 200f, r.y + 220f, r.width - 400f, 6f), (float)got / n, treeC);
            // The board is a square of at most 600 px that shrinks to leave 320 px for the header
            // and the quit button.
            float sz = Mathf.Min(600f, r.height - 320f);
            var board = new Rect(r.center.x - sz / 2f, r.y + 250f, sz, sz);
            float wob = 0.5f + 0.5f * Mathf.Sin(now * 2.2f);
            Gui.RoundRect(board, new Color(0.04f, 0.035f, 0.08f, 0.96f), sz / 2f);
            Gui.RoundFrame(board, new Color(treeC.r, treeC.g, treeC.b, 0.22f + 0.15f * wob), 1.5f, sz / 2f);
            Gui.RoundFrame(new Rect(board.x + 22f, board.y + 22f, sz - 44f, sz - 44f), new Color(treeC.r, treeC.g, treeC.b, 0.08f), 1f, sz / 2f - 22f);
            for (int i = 0; i < 24; i++) {
                float ang = now * 0.12f + i * Mathf.PI * 2f / 24f;
                Vector2 pt = board.center + new Vector2(Mathf.Cos(ang), Mathf.Sin(ang)) * (sz / 2f - 12f);
                float ss = i % 3 == 0 ? 4f : 2.5f;
                Gui.RoundRect(new Rect(pt.x - ss / 2f, pt.y - ss / 2f, ss, ss), new Color(treeC.r, treeC.g, treeC.b, 0.35f), ss / 2f);
            }
            // A red tint fades over about one second after a miss sets glyphFlash, counted down
            // here with unscaled frame time.
            if (glyphFlash > 0f) { glyphFlash -= Time.unscaledDeltaTime; Gui.RoundRect(board, new Color(1f, 0.25f, 0.2f, Mathf.Clamp01(glyphFlash) * 0.18f), sz / 2f); }
            float sp = sz * 0.36f;
            // Maps glyph coordinates to screen space: ±1 reaches 36% of the board size from the
            // centre, and y is negated because GUI y grows downward.
            System.Func<int, Vector2> P = i => board.center + new Vector2(glyphPts[i].x * sp, -glyphPts[i].y * sp);
            // A point joins its predecessor unless glyphJump marks a jump at its index. Indices
            // past the end of glyphJump count as joined, and point 0 never joins anything.
            System.Func<int, bool> Linked = i => i > 0 && (i >= glyphJump.Count || !glyphJump[i]);
            for (int i = 1; i < n; i++) if (Linked(i)) Line(P(i - 1), P(i), 1f, new Color(treeC.r, treeC.g, treeC.b, 0.1f));
            bool ending = glyphStep >= n;
            // fade ramps from 0 to 1 over the 0.4 s after the end time is stamped, thickening the
            // finished strokes. It stays 0 while glyphEndT is still negative.
            float fade = ending && glyphEndT > 0f ? Mathf.Clamp01((now - glyphEndT) / 0.4f) : 0f;
            for (int i = 1; i < n; i++) {
                // A bright stroke appears only when both ends are hit, and it grows from the
                // earlier point to the later one over 0.16 s after the later hit, with a white dot
                // riding its tip.
                if (Linked(i) && glyphGrades[i] >= 0 && glyphGrades[i - 1] >= 0) {
                    float grow = Mathf.Clamp01((now - glyphHitT[i]) / 0.16f);
                    Vector2 a = P(i - 1), c = Vector2.Lerp(a, P(i), grow);
                    float ww = 7f + fade * 8f;
                    Line(a, c, ww, new Color(treeC.r, treeC.g, treeC.b, 0.18f + 0.1f * wob + fade * 0.25f));
                    Line(a, c, 2.2f + fade * 1.5f, new Color(bright.r, bright.g, bright.b, 0.95f));
                    if (grow < 1f) Gui.RoundRect(new Rect(c.x - 5f, c.y - 5f, 10f, 10f), Color.white, 5f);
                }
            }
            // A scrolling dashed hint from the last hit point to the one now due, skipped across
            // jumps.
            if (!ending && glyphStep > 0 && Linked(glyphStep)) DashLine(P(glyphStep - 1), P(glyphStep), new Color(bright.r, bright.g, bright.b, 0.3f), now);
            // notas batidas: anel branco curto a cada ponto que caiu na linha, de acordo com o corte
            for (int i = 0; i < n; i++) {
                if (glyphGrades[i] < 0) continue;
                Vector2 q = P(i);
                float pop = Mathf.Clamp01((now - glyphHitT[i]) / 0.2f);
                // The hit dot shrinks from radius 13 to 7 over 0.2 s after the hit, then grows
                // slightly as the finish fade rises.
                float a = 7f + (1f - pop) * 6f + fade * 2f;
                Gui.RoundRect(new Rect(q.x - (a + 5f), q.y - (a + 5f), (a + 5f) * 2f, (a + 5f) * 2f), new Color(treeC.r, treeC.g, treeC.b, 0.22f + 0.1f * wob), a + 5f);
                Gui.RoundRect(new Rect(q.x - a, q.y - a, a * 2f, a * 2f), glyphGrades[i] == 3 ? Color.white : bright, a);
            }
            if (!ending) {
                // A faint outline previews the point after the current one.
                if (glyphStep + 1 < n) { Vector2 q = P(glyphStep + 1); Gui.RoundFrame(new Rect(q.x - rad * 0.6f, q.y - rad * 0.6f, rad * 1.2f, rad * 1.2f), new Color(bright.r, bright.g, bright.b, 0.18f), 1f, rad * 0.6f); }
                Vector2 cur = P(glyphStep);
                // The current point fades in over AltarStepRise seconds, counted from the previous
                // hit. For the first point it counts from 0.3 s before glyphStart, so it starts
                // already partly visible.
                float around = Mathf.Clamp01((now - (glyphStep > 0 ? glyphHitT[glyphStep - 1] : glyphStart - 0.3f)) / AltarStepRise);
                float ar = rad * (0.6f + 0.4f * around);
                Gui.RoundRect(new Rect(cur.x - (ar + 8f), cur.y - (ar + 8f), (ar + 8f) * 2f, (ar + 8f) * 2f), new Color(treeC.r, treeC.g, treeC.b, 0.2f * around), ar + 8f);
                Gui.RoundRect(new Rect(cur.x - ar, cur.y - ar, ar * 2f, ar * 2f), new Color(treeC.r * 0.3f, treeC.g * 0.3f, treeC.b * 0.3f, 0.9f * around), ar);
                Gui.RoundFrame(new Rect(cur.x - ar, cur.y - ar, ar * 2f, ar * 2f), new Color(bright.r, bright.g, bright.b, around), 2f, ar);
                Gui.RoundRect(new Rect(cur.x - 3f, cur.y - 3f, 6f, 6f), new Color(1f, 1f, 1f, 0.8f * around), 3f);
                // The approach ring's radius is ar·(1 + 2.2k), so it closes onto the point as k
                // falls toward 0. Below 0.12 it is drawn white and thicker as the cue to click.
                float k = GlyphRing(now), big = ar * (1f + 2.2f * k);
                bool perfect = k < 0.12f;
                Gui.RoundFrame(new Rect(cur.x - big, cur.y - big, big * 2f, big * 2f), perfect ? new Color(1f, 1f, 1f, around) : new Color(bright.r, bright.g, bright.b, 0.7f * around), perfect ? 2.5f : 1.5f, big);
            }
            // rótulos dos cortes que ainda flutuam
            for (int i = 0; i < n; i++) {
                if (glyphGrades[i] < 0) continue;
                float age = now - glyphHitT[i];
                if (age > 0.6f) continue;
                // Each grade label lives 0.6 s: its ring widens by 40 px and its word rises 16 px
                // while both fade out.
                float f = age / 0.6f;
                Vector2 q = P(i);
                int g2 = glyphGrades[i];
                Color lc = g2 == 3 ? Gui.Accent : g2 == 2 ? new Color(0.6f, 1f, 0.75f) : new Color(0.7f, 0.85f, 1f);
                float rr = rad * 0.6f + 40f * f;
                Gui.RoundFrame(new Rect(q.x - rr, q.y - rr, rr * 2f, rr * 2f), new Color(lc.r, lc.g, lc.b, (1f - f) * 0.8f), 1.5f, rr);
                string word = g2 == 3 ? "Perfeito" : g2 == 2 ? "Bom" : "Ok";
                Gui.Text(new Rect(q.x - 90f, q.y - rad - 30f - 16f * f, 180f, 24f), word, 15, new Color(lc.r, lc.g, lc.b, 1f - f), TextAnchor.MiddleCenter, 1);
            }
            // The miss label floats for half a second at the spot recorded for the miss.
            if (now - glyphMissT < 0.5f) {
                float f = (now - glyphMissT) / 0.5f;
                Gui.Text(new Rect(glyphMissP.x - 80f, glyphMissP.y - 30f - 14f * f, 160f, 24f), "Falhou", 15, new Color(1f, 0.5f, 0.45f, 1f - f), TextAnchor.MiddleCenter, 1);
            }
            Event ev = Event.current;
            // Only a left press inside the board counts. Clicks elsewhere, such as on the quit
            // button, are ignored here.
            if (!ending && ev.type == EventType.MouseDown && ev.button == 0 && board.Contains(ev.mousePosition)) {
                Vector2 v = P(glyphStep); float d = (ev.mousePosition - v).magnitude;
                // A press within 1.6 note radii of the current point is judged, and anything
                // farther away is a miss.
                if (d <= rad * 1.6f) {
                    // e measures how far the ring is from either end of its cycle, so k = 0.05 or
                    // k = 0.95 both give e = 0.05 and grade 3. Grade 2 applies below
                    // AltarStepRise, and anything else is graded 1.
                    float k = GlyphRing(now), e = Mathf.Min(k, 1f - k);
                    int g = e < 0.1f ? 3 : e < AltarStepRise ? 2 : 1;
                    // A press outside the note radius but inside 1.6 radii costs one grade, never
                    // dropping below Ok; for example, a would-be 3 becomes 2.
                    if (d > rad) g = Mathf.Max(1, g - 1);
                    JudgeNote(glyphStep, g, now);
                }
                else GlyphMistake(ev.mousePosition, now);
                // Consuming the event keeps other GUI controls from reacting to the same press.
                ev.Use();
            }
            if (glyphMistakes > honest) { FinishGlyph(false, 0f); return; }
            else if (ending) {
                // Runs once when the last point is graded: it stamps the end time, which also
                // starts the fade, and plays the finish sounds.
                if (glyphEndT < 0f) { glyphEndT = now; Sfx.Play(Snd.Rune, 0.55f, 1.25f); Sfx.Play(Snd.Blink, 0.25f, 1.8f); }
                if (now - glyphEndT > 1f) {
                    // One second after the end, accuracy is the mean of grade/3 over all points,
                    // counting -1 as 0. Each miss then scales it down, by at most 30%.
                    float acc = 0f; foreach (int gr in glyphGrades) acc += Mathf.Max(0, gr) / 3f;
                    acc /= n;
                    acc *= 1f - Mathf.Clamp01(glyphMistakes / (honest + 1f)) * 0.3f;
                    // Worked example with 4 misses allowed and 2 made: all-perfect accuracy 1
                    // becomes 1 − (2/5)·0.3 = 0.88, and quality is 0.85 + 0.35·0.88 = 1.158. The
                    // range is 0.85 to 1.2.
                    FinishGlyph(true, Mathf.Clamp(0.85f + 0.35f * acc, 0.85f, 1.2f));
                    return;
                }
            }
            // Quitting only closes the game. Costs are charged only by FinishGlyph, which this
            // path does not call.
            if (Gui.Button(new Rect(r.center.x - 120f, board.yMax + 20f, 240f, 44f), "Desistir", Gui.PanelLight, PEmber)) { glyphOn = false; glyphDrag = false; }
        }

        /// <summary>
        /// Breaks a-to-b into dashes about every 16 px, each half a period long, shifted by a phase
        /// that cycles 1.6 times per second to make them crawl. For example, an 80 px span gives 5
        /// dashes; a dash that would start past b is skipped, and one running past b is clipped at
        /// b.
        /// </summary>
        private static void DashLine(Vector2 a, Vector2 b, Color c, float now) {
            float d = (b - a).magnitude;
            int n = Mathf.Max(1, Mathf.FloorToInt(d / 16f));
            float sc = (now * 1.6f) % 1f;
            for (int i = 0; i < n; i++) {
                float t0 = (i + sc) / n, t1 = Mathf.Min(1f, (i + sc + 0.5f) / n);
                if (t0 >= 1f) continue;
                Line(Vector2.Lerp(a, b, t0), Vector2.Lerp(a, b, t1), 3f, c);
            }
        }

        /// <summary>
        /// Draws a line of width w as a rectangle rotated about a. The pivot is multiplied by
        /// Gui.Scale to match the scaled GUI matrix, and the saved matrix is restored afterwards so
        /// later drawing is unaffected. Spans under half a pixel are skipped.
        /// </summary>
        private static void Line(Vector2 a, Vector2 b, float w, Color c) {
            Vector2 d = b - a; float len = d.magnitude;
            if (len < 0.5f) return;
            float ang = Mathf.Atan2(d.y, d.x) * Mathf.Rad2Deg;
            Matrix4x4 m = GUI.matrix;
            GUIUtility.RotateAroundPivot(ang, a * Gui.Scale);
            Gui.Rect(new Rect(a.x, a.y - w / 2f, len, w), c);
            GUI.matrix = m;
        }

        /// <summary>
        /// Skips the game: it sets the recipe and the direct flag and completes at quality 1, which
        /// RuneCraftAnim labels "Criada direto".
        /// </summary>
        private void CraftRuneDirect(int tree, int tier) {
            glyphTree = tree; glyphTier = tier; runeDirect = true;
            runeResult = null;
            FinishGlyph(true, 1f);
        }

        /// <summary>
        /// On failure, it removes the lost dust, grants 5 XP and saves. On success, it charges
        /// every cost right away and leaves making the item to the coroutine, which refunds the
        /// exact same amounts if the craft is abandoned.
        /// </summary>
        private void FinishGlyph(bool ok, float quality) {
            glyphOn = false;
            glyphDrag = false;
            int tree = glyphTree, tier = glyphTier;
            int mat = RuneCraft.MatOf(tree, tier), qty = RuneCraft.MatQty(tier),
                dust = RuneDustCost(tier), shards = RuneCraft.ShardCost(tier),
                gold = RuneCraft.GoldCost(tier);
            if (!ok) {
                // Half the dust is at risk, reduced by twice runeSave. For example, 12 dust with
                // runeSave 0.1 loses 6 × 0.8 = 4.8, rounded to 5; a runeSave of 0.5 or more loses
                // nothing.
                int sav = Mathf.Max(0, Mathf.RoundToInt((dust / 2f) * (1f - Mathf.Clamp01(CraftStats.runeSave * 2f))));
                Save.mats[PFine] = Mathf.Max(0, Save.mats[PFine] - sav);
                runeMsg = sav > 0 ? ("A runa rachou! Você perdeu " + sav + " Pó de Runa.") : "A runa rachou, mas o Pó Abençoado se salvou!";
                runeMsgT = Time.unscaledTime + 4f;
                Fx.Burst(TableTop, new Color(0.6f, 0.6f, 0.65f), 10, 3f, 0.1f, 0.5f, 6f, 0.6f);
                Sfx.Play(Snd.Shatter, 0.5f, 1.3f);
                GainRuneXp(5);
                WorldSave.Save();
                return;
            }
            // When the recipe's material is Pó de Runa itself, its quantity is folded into the
            // same deduction so that slot is charged only once.
            Save.mats[PFine] -= dust + (mat == PFine ? qty : 0);
            if (mat != PFine) Save.mats[mat] -= qty;
            if (shards > 0) Save.mats[6] -= shards;
            Save.gold -= gold;
            StartCoroutine(RuneCraftAnim(tree, tier, quality));
        }

        /// <summary>
        /// Plays eight pulses 0.17 s apart while stationAnim is set. The loop checks after each
        /// pulse whether the player is still at the rune table (station 1).
        /// </summary>
        private IEnumerator RuneCraftAnim(int tree, int tier, float quality) {
            stationAnim = true;
            Color c = RuneCraft.TreeColor(tree);
            if (player != null) { player.Pose(new Vector3(-95f, 20f, 0f), new Vector3(-95f, -20f, 0f), new Vector3(18f, 0f, 0f), 12f); }
            for (int i = 0; i < 8; i++) {
                if (craftStation != 1) break;
                Fx.Ring(TableTop, 0.15f + i * 0.04f, new Color(c.r, c.g, c.b, 0.8f), 16, 2.2f + i * 0.3f, 0f, 0.06f, 0.45f);
                for (int m = 0; m < 5; m++)
                    Fx.Mote(TableTop + new Vector3(UnityEngine.Random.Range(-0.45f, 0.45f), 0f, UnityEngine.Random.Range(-0.45f, 0.45f)),
                        Vector3.up * UnityEngine.Random.Range(0.8f, 2f), Color.white, c, 0.07f, 0.9f, 0f);
                Sfx.Play(Snd.Rune, 0.3f, 0.9f + i * 0.09f);
                yield return new WaitForSeconds(0.17f);
            }
            // Reverses each deduction FinishGlyph made, recomputing the costs from the same tree
            // and tier.
            if (craftStation != 1) {
                // saiu da mesa no meio: devolve o que FinishGlyph cobrou
                int mat = RuneCraft.MatOf(tree, tier), qty = RuneCraft.MatQty(tier);
                Save.mats[PFine] += RuneDustCost(tier) + (mat == PFine ? qty : 0);
                if (mat != PFine) Save.mats[mat] += qty;
                Save.mats[6] += RuneCraft.ShardCost(tier);
                Save.gold += RuneCraft.GoldCost(tier);
                stationAnim = false; yield break;
            }
            // CraftStats.runePower multiplies the quality from the mini-game before the item is
            // made.
            Item it = RuneCraft.Make(tree, tier, quality * (1f + CraftStats.runePower), Save.runeLevel, MakerName, rng);
            GiveItem(it, player != null ? player.transform.position : stationPos, false);
            // runeBest stores the highest tier made plus one, so a tier at or above it is a first
            // craft and earns double XP.
            bool first = Save.runeBest[tree] <= tier;
            Save.runeBest[tree] = Mathf.Max(Save.runeBest[tree], tier + 1);
            GainRuneXp(RuneCraft.XpFor(tier) * (first ? 2 : 1));
            Fx.Ring(TableTop, 0.2f, c, 26, 6f, 0f, 0.1f, 0.6f);
            Fx.Burst(TableTop + Vector3.up * 0.3f, c, 18, 3.5f, 0.09f, 0.9f, -2f, 0.6f);
            Fx.Pillar(stationPos, c, 5f, 0.6f, 0.8f);
            Sfx.Play(Snd.Rune, 1f, 1.2f); Sfx.Play(Snd.Loot, 0.6f, 1.2f);
            // The label is based on quality before runePower: for example, 1.158 reads "Traço
            // perfeito!", 1.05 reads "Bom traço" and 0.9 reads "Traço tremido".
            string grade = runeDirect ? "Criada direto" : quality >= 1.12f ? "Traço perfeito!" : quality >= 1f ? "Bom traço" : "Traço tremido";
            runeDirect = false;
            AddChat("", "Você gravou: " + it.name + "  (" + grade + ")", c);
            runeResult = it; runeResultT = Time.unscaledTime + 6f;
            ShowReveal(it, "RUNA GRAVADA!  ·  " + grade);
            if (player != null) { player.Pose(new Vector3(-80f, 18f, 0f), new Vector3(-80f, -18f, 0f), new Vector3(14f, 0f, 0f), 8f); }
            WorldSave.Save();
            stationAnim = false;
        }

        private void GainRuneXp(int xp) {
            // The runeXp bonus scales the XP with a floor of 1, e.g. 5 × 1.2 = 6. At level 50
            // nothing is added.
            xp = Mathf.Max(1, Mathf.RoundToInt(xp * (1f + CraftStats.runeXp)));
            if (Save.runeLevel >= 50) return;
            Save.runeXp += xp;
            if (player != null) Fx.Text("+" + xp + " mestre de runas", player.transform.position + Vector3.up * 2.5f, VoxelFactory.Hex("c89aff"), 0.8f, 1.3f);
            // The loop allows one large gain to climb several levels, and each level toasts
            // separately. Leftover XP is cleared at the cap.
            while (Save.runeLevel < 50 && Save.runeXp >= RuneCraft.XpNeed(Save.runeLevel)) {
                Save.runeXp -= RuneCraft.XpNeed(Save.runeLevel);
                Save.runeLevel++;
                CraftToast("Mestre de Runas", Save.runeLevel);
            }
            if (Save.runeLevel >= 50) Save.runeXp = 0;
        }

        /// <summary>
        /// True only when the chosen ship type is 1 and the galleon is owned.
        /// </summary>
        private bool IsGalleon { get { return Save.shipType == 1 && Save.hasGalleon; } }
        private string ShipName { get { return ShipLower(CurShipType); } }

        private void BuildLowerRealmLife() {
            float g = 2f;
            // Mother Tree content is built only in realm 0, while the dock, boat and ship NPC are
            // built in every lower realm.
            if (gen.realm == 0) BuildTreeLife(g);
            Dock spit = gen.docks[0];
            // The NPC is placed relative to the first dock: 4 m along the Combat.Flat direction of
            // the negated landing point and 3 m to its side, found by crossing with up, then
            // snapped to ground height.
            Vector3 outwardL = Combat.Flat(-spit.land).normalized;
            Vector3 sideL = Vector3.Cross(Vector3.up, outwardL);
            Vector3 mp = spit.land + outwardL * 4f + sideL * 3f;
            Vector3 mpos = new Vector3(mp.x, gen.Ground(mp.x, mp.z), mp.z);
            MakeNpc(NpcMara, "Veleiros", mpos,
                new CharacterLook { gender = 1, eyeStyle = 1, outfitStyle = 4, hairStyle = 8,
                    hairO = C("2b2233"), skinO = C("a86f4c"), eyeO = C(""), outfitO = C("d9433f"), accentO = C("d9433f"), accessory = 10 },
                OpenCaptainDialog);
            BuildShipyard();
            foreach (Dock d in gen.docks) {
                // Each call interactable captures its own dock. It is offered while the player
                // owns any ship, is ashore, and the cooldown is over, and only if the boat is
                // hidden or more than 6 m from this dock's mooring point.
                Dock dk = d;
                interactables.Add(new Interactable { pos = d.land, radius = 4.5f,
                    prompt = "Chamar o barco (" + d.name + ")", use = () => CallBoat(dk),
                    available = () => (Save.hasBoat || Save.hasCaravel || Save.hasGalleon) && !onBoat && boat != null && ShipCooldown(CurShipType) <= 0f
                        && (!boat.gameObject.activeSelf || Combat.Flat(boat.position - dk.boat).magnitude > 6f) });
            }
            BuildBoat();
            // The boarding interactable starts at the origin.
            boatInteract = new Interactable { pos = Vector3.zero, radius = 8.5f, prompt = "Embarcar no veleiro",
                use = UseBoatInteract,
                available = () => (Save.hasBoat || Save.hasCaravel || Save.hasGalleon) && !onBoat && boat != null && boat.gameObject.activeSelf
                                  && !shipPortalBusy };
            interactables.Add(boatInteract);
        }

        private void BuildTreeLife(float g) {
            BuildMotherTreeFx(g);
            // benchSpots is read under its lock. Each entry packs a position in xyz and a yaw in
            // w.
            lock (gen.benchSpots)
                foreach (Vector4 s0 in gen.benchSpots) {
                    Seat seat = new Seat { pos = new Vector3(s0.x, s0.y, s0.z), yaw = s0.w, height = 0.47f,
                        label = "Sentar no banco" };
                    // A seat is offered only when it is free, the player is not already sitting,
                    // and the player is within 2.2 m of its height, so benches on other levels of
                    // the tree stay out of reach.
                    interactables.Add(new Interactable { pos = seat.pos, radius = 1.5f,
                        prompt = seat.label, use = () => SitDown(seat),
                        available = () => !seat.taken && player != null && !player.sitting
                                          && Mathf.Abs(player.transform.position.y - seat.pos.y) < 2.2f });
                }
            MakeNpc("Sentinela Aldric", "Guardião da Árvore Mãe", WorldGen.SentinelPos,
                new CharacterLook { hairStyle = 4, hairO = C("e8edf5"), skinO = C("dca27a"),
                    eyeO = C("63e6ff"), outfitO = C("f8f4ec"), accentO = C("d9b75a"), accessory = 0 },
                OpenSentinelDialog);
            BuildMainQuestGround();
            Vector3 dead = WorldGen.TreeCircle;
            Transform portal = VoxelFactory.Pivot(root, new Vector3(dead.x, g + 0.12f, dead.z), "TreePortal");
            // The portal pivot is turned 90° about x.
            portal.localRotation = Quaternion.Euler(90f, 0f, 0f);
            portal.gameObject.AddComponent<RaidPortalFx>().Build(C("63e6ff"), 0.95f, C(""));
            RuneCircle.Create(root, new Vector3(dead.x, g + 0.1f, dead.z), 6.2f, new Color(0.55f, 0.95f, 1f, 0.75f), 9f);
            RuneCircle.Create(root, new Vector3(dead.x, g + 0.11f, dead.z), 4.3f, new Color(0.85f, 0.6f, 1f, 0.6f), -14f);
            LightPillar.Create(root, new Vector3(dead.x, g + 0.1f, dead.z), 166f - g, 3.2f, C("8af0ff"));
            Transform orbit = VoxelFactory.Pivot(root, new Vector3(dead.x, g + 1.4f, dead.z), "TreeOrbit");
            orbit.gameObject.AddComponent<Spinner>().speed = new Vector3(0f, -30f, 0f);
            // Six orbs spaced 60° apart on a 5.4 m circle alternate between two colours. Each
            // spins and bobs at a slightly different speed, so they fall out of step.
            for (int i = 0; i < 6; i++) {
                float aa = i / 6f * Mathf.PI * 2f;
                Transform orb = VoxelFactory.Pivot(orbit, new Vector3(Mathf.Cos(aa) * 5.4f, 0f, Mathf.Sin(aa) * 5.4f), "Orb");
                VoxelFactory.Cube(orb, Vector3.zero, Vector3.one * 0.28f, i % 2 == 0 ? C("8af0ff") : C("d98dff"), true, false, true, "v");
                Spinner os = orb.gameObject.AddComponent<Spinner>();
                os.speed = new Vector3(40f, 60f, 0f); os.bobAmount = 0.35f; os.bobSpeed = 1.4f + i * 0.1f;
            }
            GameObject lgo = new GameObject("TreeLight"); lgo.transform.SetParent(root, false);
            lgo.transform.position = new Vector3(dead.x, g + 4f, dead.z);
            Light tl = lgo.AddComponent<Light>(); tl.type = LightType.Point; tl.color = C("8af0ff");
            tl.range = 16f; tl.intensity = 1.6f;
            // The circle's interactable has no availability check, and using it calls GoSky(true,
            // true).
            interactables.Add(new Interactable { pos = new Vector3(dead.x, g, dead.z), radius = 5f,
                prompt = "Entrar no círculo mágico (Himmelstor)", use = () => GoSky(true, true) });
        }
    }
}
