/*
 * Draws the weapon enhancement station and handles its input in a single immediate-mode GUI pass.
 * The pass has three areas: a list of the player's weapons on the left, a 3D voxel viewport in the
 * centre, and a right column with materials, smith-level info, the cost ledger and the apply
 * button. Clicking a weapon loads it into WeaponEditor, and edits build up in WeaponEditor.pending
 * until the apply button starts the EnhanceCraft coroutine with the gold, material counts, stat
 * gains and experience worked out in this same call. The hover preview is rebuilt into enhCells,
 * enhState and enhIdx on every event and is handed to the editor as ghosts only on Repaint. Mouse
 * drags span several events through enhanceDrag, enhanceDragged, enhanceDownAt and
 * enhanceRightIdx, and the busy flag blocks every edit.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using UnityEngine;
using Unity.Collections;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using UnityEngine.SceneManagement;
using UnityEngine.InputSystem;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>
        /// r is the station panel, y is the top of the content area, and busy locks all edits; the
        /// method both draws and consumes events, so it runs once for every GUI event.
        /// </summary>
        void DrawEnhance(Rect r, float y, bool busy)
        {
            Color hi = VoxelFactory.Hex("ff9a3c");
            Color redC = new Color(1f, 0.5f, 0.45f);
            Item wpn = WeaponEditor.item;
            int lv = Save.smithLevel;
            Event ev = Event.current;

            // ---- LEFT: the smith's own weapons, judged with the player's stat maths.
            Rect lp = new Rect(r.x + 20f, y, 250f, r.yMax - y - 20f);
            Gui.GlassInset(lp, 12f);
            Gui.Text(new Rect(lp.x + 14f, lp.y + 10f, 220f, 24f), "SUAS ARMAS", 16, Gui.Electric);

            // The weapon list is rebuilt on every call from Save.items, so it always matches the
            // current inventory.
            List<Item> mine = new List<Item>();
            foreach (Item it in Save.items) if (it.type == ItemType.Weapon) mine.Add(it);
            // Sorts by higher rarity first, then by higher Score within the same rarity; for
            // example, two rarity-2 weapons with Score 40 and 25 come after any rarity-3 weapon
            // and appear in the order 40, 25.
            mine.Sort((a, b) => b.rarity == a.rarity ? b.Score.CompareTo(a.Score) : b.rarity.CompareTo(a.rarity));

            Rect mineV = new Rect(lp.x + 6f, lp.y + 40f, lp.width - 12f, lp.height - 50f);
            // Rows are 64 px apart and the content is never shorter than the view; for example, 10
            // weapons give 640 px of content.
            enhanceScroll = GUI.BeginScrollView(mineV, enhanceScroll,
                new Rect(0, 0, mineV.width - 16f, Mathf.Max(mineV.height, mine.Count * 64f)));
            for (int i = 0; i < mine.Count; i++)
            {
                Item it = mine[i];
                Rect er = new Rect(0, i * 64f, mineV.width - 18f, CathGarden);
                bool chosen = wpn == it;
                Gui.GlassRow(er, er.Contains(ev.mousePosition), chosen, 10f);
                if (chosen) Gui.RoundRect(new Rect(er.x, er.y + 10f, 3f, er.height - 20f), hi, 1.5f);
                ItemIcons.Slot(new Rect(er.x + 6f, er.y + 5f, 48f, 48f), it, false);
                Gui.TextFit(new Rect(er.x + 60f, er.y + 6f, er.width - 66f, 22f), it.name, 14, it.RarityColor);
                Gui.TextFit(new Rect(er.x + 60f, er.y + 30f, er.width - 66f, 20f),
                    WeaponRegistry.Names[it.weaponType] + "  ·  " + it.adornCount + "/" + SmithBook.AdornLimit(it, lv) + " voxels",
                    12, Gui.GlassSub);
                // An invisible button covers each row; clicking the weapon already loaded does
                // nothing, and loading a new one resets enhanceDrag so a drag begun on the old
                // model does not carry over.
                if (GUI.Button(er, GUIContent.none, GUIStyle.none) && !busy && !chosen)
                {
                    WeaponEditor.Load(it);
                    enhanceDrag = 0;
                    Sfx.Play(Snd.Click, 0.4f, 1.2f);
                }
            }
            GUI.EndScrollView();
            // The empty-inventory hint is drawn after EndScrollView, so it uses panel coordinates
            // rather than scroll coordinates.
            if (mine.Count == 0)
                Gui.Text(new Rect(lp.x + 14f, lp.y + 50f, 220f, 60f), "Você não tem armas na mochila.", 14, Gui.GlassHint);

            // ---- CENTRE: the weapon being shaped, with the same tools as armour.
            float ex = lp.xMax + 16f;
            // The viewport side is the height left after the tool row (42) and the bottom tool
            // window (112), clamped to 300..540; for example, 800 px available gives
            // 800-20-42-112=626, clamped to 540.
            float viewH = Mathf.Clamp(r.yMax - y - 20f - 42f - 112f, 300f, 540f);
            float edW = viewH;

            // The pill width assumes four pills with three 8 px gaps; with edW 540 each pill is
            // (540-24)/4=129 px.
            float pill = 8f, pw = (edW - pill * 3f) / 4f;
            for (int i = 0; i < EnhTools.Length; i++)
                if (EnhPill(new Rect(ex + i * (pw + pill), y, pw, TrSpeed), EnhTools[i], enhanceTool == i, hi, !busy, 14))
                    if (!busy) enhanceTool = i;

            Rect edR = new Rect(ex, y + 42f, edW, edW);
            Gui.RoundRect(new Rect(edR.x - 4f, edR.y - 4f, edR.width + 8f, edR.height + 8f), new Color(0, 0, 0, 0.45f), 10f);
            Gui.RoundFrame(new Rect(edR.x - 4f, edR.y - 4f, edR.width + 8f, edR.height + 8f), new Color(0.55f, 0.62f, 0.75f, 0.25f), 1f, 10f);

            // With no weapon loaded the limit is 0, which later makes the bar show full and hides
            // the rarity bonus.
            int limit = wpn != null ? SmithBook.AdornLimit(wpn, lv) : 0;
            int reach = SmithBook.AdornReach(lv);

            if (wpn == null)
                Gui.Text(edR, "Escolha uma arma", 20, Gui.GlassHint, TextAnchor.MiddleCenter);
            else
            {
                bool overView = false;
                // The view pills sit along the lower left inside the viewport, and the first one
                // is narrower (46 px against 64 px).
                float vx = edR.x + 10f, vy = edR.yMax - GlHalf;
                for (int i = 0; i < EnhViews.Length; i++)
                {
                    Rect vr = new Rect(vx, vy, i == 0 ? 46 : 64f, 26f);
                    // overView stops a click on a view pill from also counting as an edit on the
                    // model beneath it.
                    if (vr.Contains(ev.mousePosition)) overView = true;
                    if (EnhPill(vr, EnhViews[i], false, Gui.Electric, !busy, 12) && !busy) WeaponEditor.View(i);
                    vx = vr.xMax + 6f;
                }

                // ---------------- interaction, exactly like the armour station
                Vector2 ms = ev.mousePosition;
                bool overEd = edR.Contains(ms) && !overView;
                // Holding Alt switches to tool 3 for this event only; enhanceTool itself is left
                // unchanged.
                int tool = ev.alt ? 3 : enhanceTool;
                WeaponEditor.Hit h = default;
                // Picking happens only while no drag is running; Pick is short-circuited
                // otherwise, so h stays default and no preview is built.
                bool hit = overEd && !busy && enhanceDrag == 0 && WeaponEditor.Pick(edR, ms, out h);

                // These three lists run in parallel: enhState holds one state per cell (0 allowed,
                // 1 blocked, 2 removal), and enhIdx is filled only by tools 1 and 2 with indices
                // into WeaponEditor.pending.
                enhCells.Clear(); enhState.Clear(); enhIdx.Clear();
                // why keeps the first blocking reason found, using the codes that EnhWhy turns
                // into messages.
                int why = 0;
                Color ghostC = Materials.Colors[enhanceMat];

                if (hit)
                {
                    if (tool == 0)
                    {
                        SmithBook.Vox place = h.place;
                        place.m = enhanceMat;
                        // Shape expands the single placement cell by the chosen brush and the
                        // mirror bitmask and fills enhCells.
                        WeaponEditor.Shape(place, h.normal, enhanceBrush, enhanceMirror, enhCells);
                        // budget is the number of free voxel slots; for example, with limit 20 and
                        // Total 18 it is 2, so if the brush gives 5 free in-reach cells, 2 are
                        // allowed and 3 are blocked with reason 3.
                        int budget = limit - WeaponEditor.Total;
                        int matBudget = MatLeft(enhanceMat);
                        // The loop runs backwards so RemoveAt does not shift cells that have not
                        // been checked yet.
                        for (int i = enhCells.Count - 1; i >= 0; i--)
                            if (WeaponEditor.Occupied(enhCells[i])) enhCells.RemoveAt(i);
                        for (int i = 0; i < enhCells.Count; i++)
                        {
                            int st = 0, cause = 0;
                            // Reasons are checked in order: reach first, then the voxel limit,
                            // then material; a blocked cell uses up neither budget.
                            if (!WeaponEditor.InReach(enhCells[i], reach)) cause = 2;
                            else if (budget <= 0) cause = 3;
                            else if (matBudget <= 0) cause = 4;
                            if (cause != 0) { st = 1; if (why == 0) why = cause; } else { budget--; matBudget--; }
                            enhState.Add(st);
                        }
                    }
                    else if (tool == 1)
                    {
                        // A hit of kind 1 carries an index into pending and can be removed; a hit
                        // of kind 2 is refused with reason 5.
                        if (h.kind == 1)
                        {
                            // The normal is passed negated here, unlike in placement, and the
                            // resulting cells are then filtered down to pending voxels.
                            WeaponEditor.Shape(h.at, h.normal * -1, enhanceBrush, enhanceMirror, enhCells);
                            for (int i = enhCells.Count - 1; i >= 0; i--)
                                if (WeaponEditor.PendingAt(enhCells[i]) < 0) enhCells.RemoveAt(i);
                            // State 2 marks each cell for removal, and enhIdx keeps its pending
                            // index for EnhApply.
                            foreach (SmithBook.Vox c in enhCells) { enhState.Add(2); enhIdx.Add(WeaponEditor.PendingAt(c)); }
                        }
                        else if (h.kind == 2) why = 5;
                    }
                    else if (tool == 2)
                    {
                        if (h.kind == 1)
                        {
                            // Repainting a voxel that already has the selected material shows
                            // reason 6 and builds no preview.
                            if (WeaponEditor.pending[h.index].m == enhanceMat) why = 6;
                            else
                            {
                                List<int> comp = new List<int>();
                                // Connected fills comp with the indices of the pending voxels
                                // linked to the one hit, so the whole group is repainted together.
                                WeaponEditor.Connected(h.index, comp);
                                int matBudget = MatLeft(enhanceMat);
                                foreach (int i in comp)
                                {
                                    SmithBook.Vox c = WeaponEditor.pending[i];
                                    enhCells.Add(c); enhIdx.Add(i);
                                    // Each repainted voxel uses one unit of material; for example,
                                    // a group of 5 with 3 units left gives 3 allowed and 2 blocked
                                    // with reason 4.
                                    if (matBudget > 0) { enhState.Add(0); matBudget--; }
                                    else { enhState.Add(1); if (why == 0) why = 4; }
                                }
                            }
                        }
                        else if (h.kind == 2) why = 5;
                    }
                    else if (tool == 3 && h.kind != 0)
                    {
                        // The eyedropper previews one cell in the colour of the voxel under the
                        // cursor rather than the selected material.
                        enhCells.Add(h.at); enhState.Add(0);
                        ghostC = Materials.Colors[h.at.m];
                    }
                }

                // Button presses are only taken while the cursor is over the model, not over the
                // view pills, and the station is not busy.
                if (overEd && !busy)
                {
                    if (ev.type == EventType.MouseDown && ev.button == 0)
                    {
                        // A left click on a hit applies the current tool; a left click on empty
                        // space starts an orbit drag (mode 2).
                        if (hit) EnhApply(tool, h, why); else { enhanceDrag = 2; enhanceDragged = false; enhanceDownAt = ms; }
                        ev.Use();
                    }
                    else if (ev.type == EventType.MouseDown && ev.button == 1)
                    {
                        // A right press only records the pending voxel under the cursor; the
                        // removal waits for release so that a right drag can orbit instead.
                        enhanceDrag = 1; enhanceDragged = false; enhanceDownAt = ms;
                        enhanceRightIdx = hit && h.kind == 1 ? h.index : -1;
                        ev.Use();
                    }
                    else if (ev.type == EventType.MouseDown && ev.button == 2)
                    {
                        enhanceDrag = 3; enhanceDragged = false; enhanceDownAt = ms;
                        ev.Use();
                    }
                    else if (ev.type == EventType.ScrollWheel) { WeaponEditor.Zoom(Mathf.Clamp(ev.delta.y / 3f, -2f, 2f)); ev.Use(); }
                }
                // Once a drag has started it is followed even if the cursor leaves the viewport;
                // mode 3 pans and the other modes orbit.
                if (enhanceDrag != 0 && ev.type == EventType.MouseDrag)
                {
                    Vector2 dp = ms - enhanceDownAt;
                    // Moving more than 4 px from the press point counts as a drag, which cancels
                    // the right-click removal.
                    if (dp.magnitude > 4f) enhanceDragged = true;
                    if (enhanceDrag == 3) WeaponEditor.Pan(ev.delta, edR); else WeaponEditor.Orbit(ev.delta);
                    ev.Use();
                }
                if (enhanceDrag != 0 && ev.type == EventType.MouseUp)
                {
                    if (enhanceDrag == 1 && !enhanceDragged && enhanceRightIdx >= 0 && !busy)
                    {
                        // A snapshot is taken before the removal so that undo can restore the
                        // removed voxel.
                        WeaponEditor.Snapshot();
                        WeaponEditor.RemovePending(enhanceRightIdx);
                        Sfx.Play(Snd.Click, 0.4f, 0.8f);
                    }
                    enhanceDrag = 0; enhanceRightIdx = -1;
                    ev.Use();
                }
                // Shortcuts are skipped while a text field holds keyboard focus; Ctrl and Cmd are
                // treated the same.
                if (ev.type == EventType.KeyDown && !busy && GUIUtility.keyboardControl == 0 && (ev.control || ev.command))
                {
                    if (ev.keyCode == KeyCode.Z)
                    {
                        // Ctrl+Z undoes and Ctrl+Shift+Z redoes; the click sound plays only when
                        // the editor reports that a step happened.
                        if (ev.shift ? WeaponEditor.Redo() : WeaponEditor.Undo()) Sfx.Play(Snd.Click, 0.4f, 1f);
                        ev.Use();
                    }
                    else if (ev.keyCode == KeyCode.Y) { if (WeaponEditor.Redo()) Sfx.Play(Snd.Click, 0.4f, 1f); ev.Use(); }
                }
                // The model turns on its own only when idle: no drag, cursor outside the viewport,
                // and more than 4 s since WeaponEditor.lastInput.
                if (ev.type == EventType.Repaint && enhanceDrag == 0 && !busy && !edR.Contains(ms) && Time.unscaledTime - WeaponEditor.lastInput > 4f)
                    WeaponEditor.Spin(8f);
                // Ghosts are set only on Repaint; passing null clears them whenever the station is
                // busy or nothing was hit.
                if (ev.type == EventType.Repaint)
                    WeaponEditor.SetGhosts(busy || !hit ? null : enhCells, enhState, ghostC);

                WeaponEditor.Draw(edR);

                // ---------------- readouts, over the viewport
                Gui.TextFit(new Rect(edR.x + 12f, edR.y + 8f, edR.width - 170f, 26f), wpn.name, PEmber, wpn.RarityColor, TextAnchor.UpperLeft, 2);
                int total = WeaponEditor.Total;
                // Reaching the limit turns both the counter and the bar red.
                bool atLimit = total >= limit;
                Gui.Text(new Rect(edR.xMax - 160f, edR.y + 8f, 148f, 24f), total + " / " + limit + " voxels", PCrystal, atLimit ? redC : Color.white, TextAnchor.UpperRight, 2);
                // The bar shows total/limit clamped to 0..1; a limit of 0 shows a full bar.
                Gui.Bar(new Rect(edR.xMax - 150f, edR.y + TrSpeed, 138f, 8f), limit > 0 ? Mathf.Clamp01((float)total / limit) : 1f, atLimit ? redC : hi);
                // A message from EnhSay stays on screen for 2.2 s after enhanceMsgT.
                bool msgGo = !string.IsNullOrEmpty(enhanceMsg) && Time.unscaledTime - enhanceMsgT < 2.2f;
                // Status priority is the recent message first, then the blocking reason for the
                // current hit, then the hint for the tool.
                string status = msgGo ? enhanceMsg : (hit && why != 0 ? EnhWhy(why) : EnhHints[tool]);
                Gui.TextFit(new Rect(edR.x + 12f, edR.y + GlHalf, edR.width - 180f, GalHoldZ1), status, PHay, msgGo || (hit && why != 0) ? redC : Gui.GlassSub);
                Gui.Text(new Rect(edR.xMax - 200f, edR.yMax - 32f, 188f, 22f), "Alcance " + reach, PHay, Gui.GlassSub, TextAnchor.MiddleRight);
            }

            // ---------------- tool window: forma, espelho
            Gui.TextFit(new Rect(ex, edR.yMax + 8f, edW, AltarTopR), "Arraste: girar  •  Botão do meio: mover  •  Roda: zoom  •  Alt: conta-gotas", 12, Gui.GlassHint, TextAnchor.MiddleCenter);

            float ty = edR.yMax + 32f;
            Gui.Text(new Rect(ex, ty, 60, 32f), "Forma", 14, Gui.GlassSub, TextAnchor.MiddleLeft);
            // Four brush pills share the width left after a 62 px label, with three 6 px gaps
            // between them.
            float sx1 = ex + 62f, sw = (edW - 62f - 6f * 3f) / 4f;
            for (int i = 0; i < EnhBrushes.Length; i++)
                if (EnhPill(new Rect(sx1 + i * (sw + 6f), ty, sw, 32f), EnhBrushes[i], enhanceBrush == i, Gui.Electric, !busy, PHay))
                    if (!busy) enhanceBrush = i;

            ty += 42f;
            Gui.Text(new Rect(ex, ty, 64, 32f), "Espelho", 14, Gui.GlassSub, TextAnchor.MiddleLeft);
            string[] mAxis = { "X", "Y", "Z" };
            // enhanceMirror is a bitmask with bit 0 for X, bit 1 for Y and bit 2 for Z, and XOR
            // toggles one axis; for example, 0b101 mirrors on X and Z.
            for (int a = 0; a < 3; a++)
                if (EnhPill(new Rect(ex + 66f + a * 42f, ty, LairRSafe, 32f), mAxis[a], (enhanceMirror & (1 << a)) != 0, Gui.Accent, !busy, PHay))
                    if (!busy) enhanceMirror ^= 1 << a;
            // The undo, redo and clear buttons split the rest of the row into three equal parts.
            float bx1 = ex + 66f + 3 * 42f + 8f, bw = (ex + edW - bx1 - 12f) / 3f;
            if (EnhPill(new Rect(bx1, ty, bw, 32f), "Desfazer", false, Color.white, !busy && WeaponEditor.CanUndo, PHay)) if (!busy) { WeaponEditor.Undo(); }
            if (EnhPill(new Rect(bx1 + bw + 6f, ty, bw, 32f), "Refazer", false, Color.white, !busy && WeaponEditor.CanRedo, PHay)) if (!busy) { WeaponEditor.Redo(); }
            // Clearing is enabled only while there are pending voxels.
            if (EnhPill(new Rect(bx1 + 2f * (bw + 6f), ty, bw, 32f), "Limpar novos", false, redC, !busy && WeaponEditor.pending.Count > 0, PHay)) if (!busy) WeaponEditor.ClearNew();

            // ---------------- right column: material, count, cost, apply
            float yy = y;
            float rx = edR.xMax + 18f;
            float rpW = r.xMax - rx - 20f;

            Gui.Text(new Rect(rx, yy, rpW, 22f), "MATERIAL DO VOXEL", 16, Gui.Electric);
            int cols = 3;
            // Three columns with 6 px gaps fill the right column.
            float cellW = (rpW - 6f * (cols - 1)) / cols;
            float cellH = 50f;
            int hover = -1;
            for (int i = 0; i < SmithBook.AdornMats.Length; i++)
            {
                int mat = SmithBook.AdornMats[i];
                // The cell goes in column i%cols and row i/cols; for example, i=4 lands in column
                // 1, row 1.
                Rect cell = new Rect(rx + (i % cols) * (cellW + 6f), yy + 28f + (i / cols) * (cellH + 6f), cellW, cellH);
                // AdornMatLv runs parallel to AdornMats and gives the smith level each material
                // needs.
                bool mlv = lv >= SmithBook.AdornMatLv[i];
                // A selected material that is still locked is not drawn as selected.
                bool on = enhanceMat == mat && mlv;
                bool hot = cell.Contains(ev.mousePosition);
                if (hot) hover = i;
                Color mc = Materials.Colors[mat];
                if (mlv)
                {
                    int have = MatLeft(mat);
                    Gui.GlassRow(cell, hot, on, 8f);
                    Gui.RoundFrame(cell, on ? Color.white : new Color(mc.r, mc.g, mc.b, 0.5f), on ? 2f : 1f, 8f);
                    GUI.DrawTexture(new Rect(cell.x + 5f, cell.y + 8f, TrSpeed, TrSpeed), ItemIcons.Material(mat), ScaleMode.ScaleToFit);
                    Gui.Text(new Rect(cell.x + 42f, cell.y + 6f, cellW - 46f, GalHoldZ1), "x" + have, 15, have > 0 ? Color.white : redC);
                    // Only the second stat is checked: a material with gB above 0 is labelled as
                    // crit, and any other as damage.
                    float gA, gB; SmithBook.AdornStats(mat, out gA, out gB);
                    Gui.Text(new Rect(cell.x + 42f, cell.y + 27f, cellW - 46f, AltarTopR), gB > 0f ? "crít." : "dano", 12, Gui.GlassHint);
                }
                else
                {
                    Gui.RoundRect(cell, new Color(0.12f, 0.13f, 0.16f, 0.75f), 8f);
                    Gui.RoundFrame(cell, new Color(1, 1, 1, 0.1f), 1f, 8f);
                    Color dim = GUI.color;
                    GUI.color = new Color(0.55f, 0.55f, 0.6f, 0.35f);
                    GUI.DrawTexture(new Rect(cell.x + 5f, cell.y + 4f, 30f, 30f), ItemIcons.Material(mat), ScaleMode.ScaleToFit);
                    GUI.color = dim;
                    DrawLock(new Rect(cell.xMax - GalHoldZ1, cell.y + 6f, 13f, 15f), new Color(1, 1, 1, 0.55f));
                    Gui.TextFit(new Rect(cell.x + 4f, cell.yMax - AltarTopR, cellW - 8f, 16f), SmithLvTag(SmithBook.AdornMatLv[i]), PTile, new Color(1f, 0.75f, 0.6f, 0.85f), TextAnchor.MiddleCenter);
                }
                // Clicking a locked material shows the level it needs and beeps instead of
                // selecting it.
                if (GUI.Button(cell, GUIContent.none, GUIStyle.none) && !busy)
                {
                    if (mlv) enhanceMat = mat;
                    else { EnhSay("Material bloqueado  •  " + SmithLvTag(SmithBook.AdornMatLv[i])); Sfx.Play(Snd.Beep, 0.4f, 0.7f); }
                }
            }
            // Rows round up; for example, 7 materials in 3 columns need 3 rows.
            int rows = Mathf.CeilToInt(SmithBook.AdornMats.Length / (float)cols);
            yy += 28f + rows * (cellH + 6f);

            // The info line shows the hovered material, or else the selected one; if the selection
            // is not in AdornMats, IndexOf gives -1 and the line is skipped.
            int shown = hover >= 0 ? hover : Array.IndexOf(SmithBook.AdornMats, enhanceMat);
            if (shown >= 0)
            {
                int sm = SmithBook.AdornMats[shown];
                bool slv = lv >= SmithBook.AdornMatLv[shown];
                Gui.TextFit(new Rect(rx, yy, rpW, GalHoldZ1),
                    Materials.Names[sm] + "  •  " + (!slv ? SmithLvTag(SmithBook.AdornMatLv[shown]) : (SmithBook.AdornGold(sm) + " Ygras por voxel")),
                    PHay, slv ? Materials.Colors[sm] : redC);
            }
            yy += 26f;

            Rect rpk = new Rect(rx, yy, rpW, 86f);
            Gui.GlassInset(rpk, 10f);
            Gui.Text(new Rect(rpk.x + 12f, rpk.y + 8f, rpW - 24f, 22f), SmithLvTag(lv), 15, hi);
            Gui.Text(new Rect(rpk.x + 12f, rpk.y + 8f, rpW - 24f, 22f), "Alcance " + reach, 14, Color.white, TextAnchor.UpperRight);
            // rarityBonus is whatever the weapon's limit adds above the base for the level tier,
            // and it is shown only when positive.
            int voxTier = SmithBook.AdornTierVox[SmithBook.AdornTier(lv)];
            int rarityBonus = wpn != null ? limit - voxTier : 0;
            Gui.TextFit(new Rect(rpk.x + 12f, rpk.y + 32f, rpW - 24f, GalHoldZ1),
                "Voxels por arma: " + voxTier + (rarityBonus > 0 ? " (+" + rarityBonus + " pela raridade)" : ""),
                PHay, Gui.GlassSub);
            Gui.TextFit(new Rect(rpk.x + 12f, rpk.y + 56f, rpW - 24f, GalHoldZ1), NextSmithUnlock(lv), PHay, Gui.Accent);
            yy = rpk.yMax + 10f;

            // Gold, experience and per-material counts are summed over the pending voxels; for
            // example, three pending voxels of one material give that material a count of 3.
            int goldCost = 0, xp = 0;
            Dictionary<int, int> matUse = new Dictionary<int, int>();
            foreach (SmithBook.Vox c in WeaponEditor.pending)
            {
                goldCost += SmithBook.AdornGold(c.m);
                xp += SmithBook.AdornXp(c.m);
                matUse[c.m] = (matUse.TryGetValue(c.m, out int v) ? v : 0) + 1;
            }
            // The gain is SHOWN before you pay: current vs after, as two lines.
            SmithBook.AdornBonus(WeaponEditor.Committed, null, out float curD, out float curC);
            SmithBook.AdornBonus(WeaponEditor.Committed, WeaponEditor.pending, out float newD, out float newC);
            float gainD = Mathf.Max(0f, newD - curD), gainC = Mathf.Max(0f, newC - curC);
            float applyY = r.yMax - 136f;

            // space left ABOVE the apply button: the material ledger + stat deltas live here
            Rect ledgR = new Rect(rx, yy, rpW, Mathf.Max(120f, applyY - 10f - yy));
            Gui.GlassInset(ledgR, 10f);
            Gui.Text(new Rect(ledgR.x + 12f, ledgR.y + 8f, rpW - 24f, 22f), "Voxels novos: " + WeaponEditor.pending.Count, 15, Color.white);
            // ok checks only gold; a material shortfall is shown in red on its ledger row.
            bool ok = Save.gold >= goldCost;
            float iy = ledgR.y + 32f;
            int lr = 0;
            // Rows follow AdornMats order, two entries per line, and skip materials that are not
            // used.
            foreach (int mat in SmithBook.AdornMats)
            {
                if (!matUse.TryGetValue(mat, out int need)) continue;
                // Listing stops once the next line would run into the 72–76 px footer that holds
                // cost and gains.
                if (iy + 22f > ledgR.yMax - 76f) break;
                float lx = ledgR.x + 12f + lr * ((rpW - 24f) / 2f);
                bool have = Save.mats[mat] >= need;
                GUI.DrawTexture(new Rect(lx, iy, GalHoldZ1, GalHoldZ1), ItemIcons.Material(mat), ScaleMode.ScaleToFit);
                Gui.TextFit(new Rect(lx + SvmFogCell, iy, (rpW - SvmFogCell) / 2f - 28f, GalHoldZ1), need + " / " + Save.mats[mat], PHay, have ? Color.white : redC, TextAnchor.MiddleLeft);
                lr++;
                if (lr >= 2) { lr = 0; iy += SvmFogCell; }
            }
            float gy = ledgR.yMax - 72f;
            Gui.TextFit(new Rect(ledgR.x + 12f, gy, rpW - 24f, GalHoldZ1), "Custo: " + goldCost + " Ygras + 1 material por voxel", PHay, ok ? Gui.Accent : redC);
            // Gains are fractions and are shown as percentages with one decimal; for example,
            // 0.034 reads as 3.4%.
            Gui.TextFit(new Rect(ledgR.x + 12f, gy + 22f, rpW - 24f, GalHoldZ1), "+" + (gainD * 100f).ToString("0.0") + "% de dano   +" + (gainC * 100f).ToString("0.0") + "% de crítico", PHay, new Color(0.6f, 1f, 0.7f));
            Gui.TextFit(new Rect(ledgR.x + 12f, gy + 44f, rpW - 24f, GalHoldZ1), "Teto dos voxels: " + (newD * 100f).ToString("0.0") + "/" + Mathf.RoundToInt(SmithBook.AdornCapDmg * 100f) + "% de dano  •  " + (newC * 100f).ToString("0.0") + "/" + Mathf.RoundToInt(SmithBook.AdornCapCrit * 100f) + "% de crítico", 12, Gui.GlassHint);

            // Applying needs a loaded weapon, at least one pending voxel, enough gold, and the
            // station not busy.
            bool canApply = !busy && wpn != null && WeaponEditor.pending.Count > 0 && ok;
            // The experience gain appears on the label only below smith level 50.
            string aLabel = busy ? "MARTELANDO..." : (WeaponEditor.pending.Count > 0 && lv < 50 ? "APRIMORAR  (+" + xp + " exp.)" : "APRIMORAR");
            // The coroutine receives the values worked out in this same call, so the preview shown
            // and the amount charged match.
            if (Gui.Button(new Rect(rx, applyY, rpW, 56f), aLabel,
                canApply ? Color.Lerp(hi, Color.black, 0.3f) : new Color(0.2f, 0.17f, 0.17f, 0.9f), PFine, false) && canApply)
                StartCoroutine(EnhanceCraft(wpn, goldCost, matUse, gainD, gainC, xp));

            // Leaving the station is blocked while a craft is running.
            if (Gui.Button(new Rect(rx, r.yMax - 72f, rpW, 50f), "SAIR DA BIGORNA", Gui.PanelLight, PEmber, false) && !busy)
                CloseStation();
        }

        /// <summary>
        /// Turns a reason code into its message; any code not listed here, including 0, gives an
        /// empty string.
        /// </summary>
        static string EnhWhy(int why) => why switch
        {
            2 => "Fora do alcance: suba o nível de ferreiro para ir mais longe",
            3 => "Limite de voxels desta arma atingido",
            4 => "Sem material suficiente",
            5 => "Voxels já forjados não saem",
            6 => "Esse voxel já é deste material",
            _ => "",
        };
    }
}
