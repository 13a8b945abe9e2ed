/*
 * Runs the in-world building tool for the player's own lot: each call of UpdateBuild snaps the
 * cursor onto the lot's ground plane, checks whether the selected house or item may go there,
 * moves a tinted preview to that spot, and on a click edits the lot's PlotData and rebuilds the
 * lot. DrawBuildBar draws the selection bar and stores its rectangle in buildUi, which UpdateBuild
 * reads to ignore clicks over the bar. Selection state (buildCat, buildSel, buildRot) is shared
 * between the two. BuildHouse and BuildItemModel create geometry through HC, which either places
 * loose cubes or records boxes into buildRec. FlushRec then merges each recorded list into one
 * mesh per parent transform.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        // Build mode on your own lot: houses from bought plans, items for Ygras,
        // left click places, right click removes (items refund half), Q/E rotate.
        private void UpdateBuild(Vector3 pp)
        {
            if (buildLot == null) return;
            PlotData data = buildLot.Data;
            // Leaves build mode if the data is gone, editing is not allowed, the player is missing
            // or dead, or the lot that LotAt finds around the player with an 8-unit reach is not
            // the lot being edited.
            if (data == null || !CanEditPlot(data) || player == null || !player.IsAlive || LotAt(pp, 8f) != buildLot)
            {
                ExitBuild();
                return;
            }
            // This deadline is pushed 0.15 s ahead on every call, so it stays in the future while
            // build mode runs and runs out shortly after leaving.
            KeyboardBrain.MouseBlockUntil = Time.unscaledTime + 0.15f;
            // Open dialogs, menus and chat pause all building input, but the exit checks above
            // still run.
            if (dialog != null || menuOpen || chatOpen) return;
            // The frame check stops the same G press that entered build mode from also leaving it
            // in that frame.
            if (InputUtil.KeyDown(AVKey.G) && Time.frameCount != buildEnterFrame)
            {
                ExitBuild();
                return;
            }
            // Houses turn in 90° steps and items in 45° steps. buildRot is never wrapped, so it
            // can go past ±360. The DeltaAngle tests below still work; for example -90 gives
            // DeltaAngle(-90, 270) = 0, which counts as sideways.
            if (InputUtil.KeyDown(AVKey.Q)) buildRot -= buildCat == 0 ? 90f : 45f;
            if (InputUtil.KeyDown(AVKey.E)) buildRot += buildCat == 0 ? 90f : 45f;

            Camera cam = Camera.main;
            if (cam == null) return;
            Vector2 mouse = InputUtil.MousePos();
            Ray ray = cam.ScreenPointToRay(new Vector3(mouse.x, mouse.y, 0f));
            // A horizontal plane at the lot centre's height. The raycast fails and the frame is
            // skipped when the ray is parallel to it or points away from it.
            Plane ground = new Plane(Vector3.up, buildLot.c);
            float dist;
            if (!ground.Raycast(ray, out dist)) return;
            Vector3 hit = ray.GetPoint(dist);
            Vector3 local = hit - buildLot.c;

            // A negative kind means a house, with type -1 - kind (so -1 is type 0 and -3 is type
            // 2). A kind of 0 or more indexes BuildItems.
            int kind = SelectedKind();
            Vector2 half = kind < 0 ? HouseSize[-1 - kind] * 0.5f : Vector2.one * BuildItems[kind].radius;
            bool sideways = Mathf.Abs(Mathf.DeltaAngle(buildRot, 90f)) < 1f || Mathf.Abs(Mathf.DeltaAngle(buildRot, 270f)) < 1f;
            // A house turned 90° or 270° swaps its footprint axes. Items use a square of their
            // radius, so they need no swap.
            if (kind < 0 && sideways) half = new Vector2(half.y, half.x);
            float edge = 9.7f;
            // Snaps to a 0.5 grid, then clamps so the footprint stays inside ±9.7. Example: x =
            // 9.3 for a house 8 wide gives half 4; 9.3 rounds to 9.5, which is clamped to 5.7.
            local.x = Mathf.Clamp(Mathf.Round(local.x * 2f) / 2f, -edge + half.x, edge - half.x);
            local.z = Mathf.Clamp(Mathf.Round(local.z * 2f) / 2f, -edge + half.y, edge - half.y);
            local.y = 0f;
            buildLocal = local;

            ghostOk = true;
            if (kind < 0)
            {
                int houseType = -1 - kind;
                // A lot holds at most one house, and placing one needs at least one remaining
                // project of that type.
                if (data.house >= 0 || Save.houseProjects[houseType] <= 0) ghostOk = false;
            }
            else
            {
                if (Save.gold < BuildItems[kind].price) ghostOk = false;
                if (IsInterior(kind))
                {
                    // The negative pad shrinks the house box by 0.6 × radius. An item of radius 1
                    // must therefore have its centre 0.6 inside every wall.
                    if (data.house < 0 || !InsideHouse(data, local, -BuildItems[kind].radius * 0.6f)) ghostOk = false;
                }
                else if (data.house >= 0 && InsideHouse(data, local, 0.4f))
                {
                    ghostOk = false;
                }
                // The item list is capped at 120 entries.
                if (data.items.Count >= 120) ghostOk = false;
            }

            // The preview is rebuilt only when the selection changes. Because p is buildGhost,
            // BuildHouse does not record boxes here, and BuildItemModel gets solid false. The
            // preview therefore keeps separate renderers that can be recoloured. Its colliders and
            // lights are stripped.
            if (ghostKind != kind)
            {
                if (buildGhost != null) Destroy(buildGhost.gameObject);
                buildGhost = VoxelFactory.Pivot(buildLot.root, Vector3.zero, "Fantasma");
                if (kind < 0) BuildHouse(buildGhost, -1 - kind);
                else BuildItemModel(buildGhost, kind, false);
                foreach (Collider col in buildGhost.GetComponentsInChildren<Collider>()) Destroy(col);
                foreach (Light lamp in buildGhost.GetComponentsInChildren<Light>()) Destroy(lamp);
                ghostKind = kind;
            }
            // Both preview materials are made once and reused. They use queue 3005, which lies in
            // the transparent range, and fall back to the unlit base shader when Sprites/Default
            // is not found.
            if (ghostMatOk == null)
            {
                Shader shader = Shader.Find("Sprites/Default");
                Shader ghostShader = shader != null ? shader : VoxelFactory.UnlitBase.shader;
                ghostMatOk = new Material(ghostShader) { color = new Color(0.5f, 1f, 0.6f, 0.45f), renderQueue = 3005 };
                ghostMatBad = new Material(ghostShader) { color = new Color(1f, 0.4f, 0.35f, 0.45f), renderQueue = 3005 };
            }
            // Runs every frame, so the tint follows ghostOk immediately. Inactive children are
            // included.
            foreach (MeshRenderer mr in buildGhost.GetComponentsInChildren<MeshRenderer>(true))
            {
                mr.sharedMaterial = ghostOk ? ghostMatOk : ghostMatBad;
                mr.shadowCastingMode = ShadowCastingMode.Off;
            }
            // Interior items sit on the house floor height. The extra 0.02 lifts the preview just
            // off the surface below it.
            buildGhost.localPosition = local + Vector3.up * (0.02f + (IsInterior(kind) ? HouseFloorY : 0f));
            buildGhost.localRotation = Quaternion.Euler(0f, buildRot, 0f);
            // buildUi comes from DrawBuildBar in GUI coordinates, which is why the mouse is
            // converted by GuiMouse. Over the bar the preview hides and clicks are left to the
            // GUI.
            bool overUi = buildUi.Contains(GuiMouse());
            buildGhost.gameObject.SetActive(!overUi);
            if (overUi) return;

            if (InputUtil.MouseDown(0))
            {
                // An invalid click always beeps. A message appears only for an affordable interior
                // item placed outside the house, or for a house blocked by an existing house or by
                // a missing project.
                if (!ghostOk)
                {
                    Sfx.Play(Snd.Beep, 0.5f, 0.7f, 0f);
                    if (kind >= 0 && IsInterior(kind) && Save.gold >= BuildItems[kind].price)
                    {
                        Toast("Só dentro da casa", "móveis e decoração de interior vão dentro da sua casa", C(""));
                        return;
                    }
                    if (kind < 0)
                    {
                        Toast(data.house >= 0 ? "O terreno já tem uma casa" : "Sem projeto de " + HouseNames[-1 - kind],
                              data.house >= 0 ? "remova a casa atual (botão direito) para trocar" : "compre com a Arquiteta Celina em Himmelstor",
                              C(""));
                    }
                    return;
                }
                // Placing a house uses up one project and stores its pose. Outdoor items now under
                // the footprint (pad 0.2) are dropped without a refund.
                if (kind < 0)
                {
                    int houseType = -1 - kind;
                    Save.houseProjects[houseType]--;
                    data.house = houseType;
                    data.houseX = local.x;
                    data.houseZ = local.z;
                    data.houseRot = buildRot;
                    data.items.RemoveAll(item => !IsInterior(item.kind) && InsideHouse(data, new Vector3(item.x, 0f, item.z), 0.2f));
                    Sfx.Play(Snd.Anvil, 0.8f, 0.9f, 0f);
                    Fx.Banner(HouseNames[houseType].ToUpperInvariant() + " CONSTRUÍDO(A)!", "bem-vindo ao seu lar", C(""), 2.4f);
                }
                else
                {
                    // Items cost their full price when placed, but give back only half when
                    // removed below.
                    Save.gold -= BuildItems[kind].price;
                    data.items.Add(new PlotItem { kind = kind, x = local.x, z = local.z, rot = buildRot });
                    Sfx.Play(Snd.Land, 0.6f, 1.2f, 0f);
                }
                using (NetSync.Local())
                {
                    Fx.Burst(buildLot.c + local + Vector3.up * 0.3f, C(""), 12, 4f, 0.12f, 0.5f, 3f, 0.6f, null);
                }
                // The lot is redrawn from the changed data after every successful placement.
                RebuildLotContent(buildLot);
                return;
            }

            if (InputUtil.MouseDown(1))
            {
                // Picks the item nearest the raw, unsnapped hit point, up to a distance of 1.6.
                // Items take priority over the house.
                int nearest = -1;
                float best = 1.6f;
                for (int i = 0; i < data.items.Count; i++)
                {
                    PlotItem item = data.items[i];
                    float d = Vector2.Distance(new Vector2(item.x, item.z), new Vector2(hit.x - buildLot.c.x, hit.z - buildLot.c.z));
                    if (d < best)
                    {
                        best = d;
                        nearest = i;
                    }
                }
                if (nearest >= 0)
                {
                    PlotItem removed = data.items[nearest];
                    // Refunds half of the removed item's price.
                    Save.gold += BuildItems[removed.kind].price / 2;
                    data.items.RemoveAt(nearest);
                    Sfx.Play(Snd.Click, 0.6f, 0.8f, 0f);
                    RebuildLotContent(buildLot);
                    return;
                }
                // The house is offered for removal only when no item was close enough and the
                // click falls inside its unpadded footprint.
                if (data.house >= 0 && InsideHouse(data, hit - buildLot.c, 0f))
                {
                    Dialog confirm = new Dialog
                    {
                        title = "Remover a casa?",
                        color = C(""),
                        text = "O projeto de " + HouseNames[data.house] + " volta para você e dá para construir de novo."
                    };
                    // The callback returns the house project, clears the house and saves the
                    // world. It reads buildLot when it runs, while data is the value captured now.
                    confirm.Add("Remover", () =>
                    {
                        dialog = null;
                        Save.houseProjects[data.house]++;
                        data.house = -1;
                        RebuildLotContent(buildLot);
                        WorldSave.Save();
                    });
                    confirm.Add("Cancelar", Close);
                    dialog = confirm;
                }
            }
        }

        /// <summary>
        /// Turns the point into the house's own frame by moving it to the house centre and rotating
        /// it by -houseRot, then tests against half the size plus pad. Example: an 8×6 house at
        /// (2,0,0) turned 90°, with the point (2,0,3.5), gives rel.x = -3.5. Since |-3.5| &lt; 4,
        /// the point is inside. Returns false when the lot has no house.
        /// </summary>
        private static bool InsideHouse(PlotData d, Vector3 local, float pad)
        {
            if (d.house < 0) return false;
            Vector3 rel = Quaternion.Euler(0f, -d.houseRot, 0f) * (local - new Vector3(d.houseX, 0f, d.houseZ));
            Vector2 half = HouseSize[d.house] * 0.5f;
            return Mathf.Abs(rel.x) < half.x + pad && Mathf.Abs(rel.z) < half.y + pad;
        }

        /// <summary>
        /// Converts screen pixels, which count upward from the bottom, into GUI units that count
        /// downward from the top, scaled by Gui.Scale.
        /// </summary>
        private static Vector2 GuiMouse()
        {
            Vector2 mouse = InputUtil.MousePos();
            return new Vector2(mouse.x / Gui.Scale, (Screen.height - mouse.y) / Gui.Scale);
        }

        private void DrawBuildBar()
        {
            if (buildLot == null) return;
            PlotData data = buildLot.Data;
            if (data == null) return;

            // The bar is at most 1300 wide with a 20 margin on each side, and sits 120 above the
            // bottom edge.
            float barW = Mathf.Min(1300f, Gui.W - 40f);
            float barH = 170f;
            Rect bar = new Rect(Gui.W / 2f - barW / 2f, Gui.H - barH - 120f, barW, barH);
            // Stored on every draw so that UpdateBuild knows which screen area belongs to the bar.
            buildUi = bar;
            Gui.RoundRect(bar, new Color(0.05f, 0.05f, 0.09f, 0.93f), 14f);
            Gui.RoundFrame(bar, new Color(1f, 0.83f, 0.3f, 0.6f), 1.5f, 14f);
            Gui.Text(new Rect(bar.x + 18f, bar.y + 8f, 400f, 26f), "MODO CONSTRUÇÃO", 20, C(""), TextAnchor.UpperLeft, 1);
            Gui.Text(new Rect(bar.x + 240f, bar.y + 11f, barW - 420f, 22f),
                     "clique: colocar  •  botão direito: remover  •  Q/E: girar  •  G ou Esc: sair",
                     13, new Color(1f, 1f, 1f, 0.6f), TextAnchor.UpperLeft, 0);
            Gui.Gold(new Rect(bar.xMax - 180f, bar.y + 6f, 170f, 30f), Save.gold, 18, TextAnchor.UpperLeft);

            Event ev = Event.current;
            // Clicking any category button, including the current one, resets the slot choice and
            // the rotation.
            for (int cat = 0; cat < BuildCats.Length; cat++)
            {
                if (Gui.Button(new Rect(bar.x + 18f + cat * 150f, bar.y + 40f, 140f, 34f), BuildCats[cat],
                               buildCat == cat ? new Color(0.6f, 0.45f, 0.15f) : Gui.PanelLight, 16, buildCat == cat))
                {
                    buildCat = cat;
                    buildSel = 0;
                    buildRot = 0f;
                }
            }

            float x0 = bar.x + 18f;
            float y0 = bar.y + 84f;
            float slotW = 150f;
            float slotH = 74f;

            // The house category always shows three fixed slots. A slot is chosen from the raw
            // MouseDown event, and ev.Use consumes that event.
            if (buildCat == 0)
            {
                for (int k = 0; k < 3; k++)
                {
                    Rect slot = new Rect(x0 + k * (slotW + 8f), y0, slotW, slotH);
                    bool selected = buildSel == k;
                    bool hover = slot.Contains(ev.mousePosition);
                    Gui.RoundRect(slot, selected ? new Color(1f, 0.83f, 0.3f, 0.3f) : new Color(1f, 1f, 1f, hover ? 0.12f : 0.06f), 10f);
                    Gui.Text(new Rect(slot.x, slot.y + 8f, slot.width, 22f), HouseNames[k], 15, Color.white, TextAnchor.MiddleCenter, 0);
                    Gui.Text(new Rect(slot.x, slot.y + 34f, slot.width, 20f), "Projetos: " + Save.houseProjects[k].ToString(), 13,
                             Save.houseProjects[k] > 0 ? C("8ae06a") : new Color(1f, 1f, 1f, 0.45f), TextAnchor.MiddleCenter, 0);
                    if (hover && ev.type == EventType.MouseDown && ev.button == 0)
                    {
                        buildSel = k;
                        ev.Use();
                    }
                }
                Gui.Text(new Rect(x0 + 3f * (slotW + 8f) + 10f, y0 + 10f, 520f, 50f),
                         data.house >= 0 ? "Este terreno já tem: " + HouseNames[data.house] + ".  Botão direito na casa para remover."
                                         : "Projetos de casa: Arquiteta Celina, em Himmelstor.",
                         14, new Color(1f, 1f, 1f, 0.7f), TextAnchor.UpperLeft, 0);
                // The return keeps the item loop below from drawing over the house slots.
                return;
            }

            // buildSel is a position in this list, not a BuildItems index.
            List<int> items = CatItems(buildCat);
            for (int p = 0; p < items.Count; p++)
            {
                BuildItemDef def = BuildItems[items[p]];
                Rect slot = new Rect(x0 + p * (slotW + 8f), y0, slotW, slotH);
                // Slots that would pass the right edge of the bar are not drawn and so cannot be
                // chosen.
                if (slot.xMax > bar.xMax - 10f) break;
                bool selected = buildSel == p;
                bool hover = slot.Contains(ev.mousePosition);
                Gui.RoundRect(slot, selected ? new Color(1f, 0.83f, 0.3f, 0.3f) : new Color(1f, 1f, 1f, hover ? 0.12f : 0.06f), 10f);
                Gui.Text(new Rect(slot.x + 4f, slot.y + 8f, slot.width - 8f, 22f), def.name, 15, Color.white, TextAnchor.MiddleCenter, 0);
                // The price turns reddish when the player cannot afford it.
                Gui.Text(new Rect(slot.x, slot.y + 36f, slot.width, 20f), def.price.ToString("N0") + " Ygras", 13,
                         Save.gold >= def.price ? Gui.Accent : new Color(1f, 0.5f, 0.45f), TextAnchor.MiddleCenter, 0);
                if (hover && ev.type == EventType.MouseDown && ev.button == 0)
                {
                    buildSel = p;
                    ev.Use();
                }
            }
        }

        // House cube: recorded into a merged mesh while buildRec is active, else a loose cube.
        private void HC(Transform p, Vector3 lp, Vector3 sc, Color c, bool unlit = false, bool collider = false, bool shadows = true)
        {
            // The box is recorded only when the parent has a list in buildRec. A centre of (0,1,0)
            // and size (2,2,2) become min (-1,0,-1) and max (1,2,1). In this path unlit becomes
            // glow, and the shadows argument is not used.
            List<WorldGen.Box> boxes;
            if (buildRec != null && buildRec.TryGetValue(p, out boxes))
            {
                boxes.Add(new WorldGen.Box { min = lp - sc * 0.5f, max = lp + sc * 0.5f, col = (Color32)c, collide = collider, glow = unlit });
                return;
            }
            VoxelFactory.Cube(p, lp, sc, c, unlit, collider, shadows, "v");
        }

        private void FlushRec()
        {
            // buildRec is cleared before the meshes are built, so HC calls made afterwards create
            // loose cubes again. If gen is null, the recorded boxes are dropped.
            Dictionary<Transform, List<WorldGen.Box>> rec = buildRec;
            buildRec = null;
            if (rec == null || gen == null) return;
            foreach (KeyValuePair<Transform, List<WorldGen.Box>> entry in rec)
            {
                if (entry.Key != null && entry.Value.Count > 0)
                    WorldGen.BuildBoxMesh(entry.Key, "Malha", entry.Value, gen.LitMat, gen.GlowMat, true, true);
            }
        }

        private Transform BuildHouse(Transform p, int type)
        {
            // Only the outermost caller starts a recording and flushes it, so nested builds join
            // the caller's recording. The preview never records.
            bool ownsRec = buildRec == null && p != buildGhost;
            if (ownsRec)
                buildRec = new Dictionary<Transform, List<WorldGen.Box>> { [p] = new List<WorldGen.Box>() };

            Vector2 size = HouseSize[type];
            float hx = size.x / 2f;
            float hz = size.y / 2f;
            // Wall heights by type: 4.6, 6.2 and 7.4. Walls span from 0.3 to wallH + 0.3, on top
            // of the foundation.
            float wallH = type == 0 ? 4.6f : type == 1 ? 6.2f : 7.4f;
            Color wall = type == 0 ? C("c8a078") : type == 1 ? C("f2ece0") : C("");
            Color plinth = Color.Lerp(wall, Color.black, 0.15f);
            Color trim = type == 2 ? C("d9b75a") : C("");
            Color roofCol = type == 0 ? C("b85a3a") : type == 1 ? C("") : C("");
            Color floor = C("a07a4a");
            float thick = 0.35f;

            // foundation and floor
            HC(p, new Vector3(0f, 0.15f, 0f), new Vector3(size.x + 0.6f, 0.3f, size.y + 0.6f), C("9a9284"), false, true, true);
            HC(p, new Vector3(0f, 0.32f, 0f), new Vector3(size.x - 0.2f, 0.04f, size.y - 0.2f), floor, false, false, true);

            // walls with a door gap in the front (-Z)
            float door = type == 2 ? 2.6f : 1.8f;
            float wallY = wallH / 2f + 0.3f;
            // Back and side walls are solid. The front wall is made of two side pieces and a
            // lintel. Example: width 8 and door 1.8 give side = 3.1 and sideX = 2.45, so each
            // piece runs from ±0.9 to ±4.
            HC(p, new Vector3(0f, wallY, hz - thick / 2f), new Vector3(size.x, wallH, thick), wall, false, true, true);
            HC(p, new Vector3(-hx + thick / 2f, wallY, 0f), new Vector3(thick, wallH, size.y), wall, false, true, true);
            HC(p, new Vector3(hx - thick / 2f, wallY, 0f), new Vector3(thick, wallH, size.y), wall, false, true, true);
            float side = (size.x - door) / 2f;
            float sideX = door / 2f + side / 2f;
            HC(p, new Vector3(-sideX, wallY, -hz + thick / 2f), new Vector3(side, wallH, thick), wall, false, true, true);
            HC(p, new Vector3(sideX, wallY, -hz + thick / 2f), new Vector3(side, wallH, thick), wall, false, true, true);
            // The lintel's lower edge is at 3.1, which leaves the doorway open up to that height.
            HC(p, new Vector3(0f, 2.8f + (wallH - 2.5f) / 2f + 0.3f, -hz + thick / 2f), new Vector3(door, wallH - 2.5f, thick), wall, false, true, true);

            // plinth band
            HC(p, new Vector3(0f, 0.6f, hz + 0.04f), new Vector3(size.x + 0.16f, 0.5f, 0.08f), plinth, false, false, true);
            HC(p, new Vector3(-hx - 0.04f, 0.6f, 0f), new Vector3(0.08f, 0.5f, size.y + 0.16f), plinth, false, false, true);
            HC(p, new Vector3(hx + 0.04f, 0.6f, 0f), new Vector3(0.08f, 0.5f, size.y + 0.16f), plinth, false, false, true);
            HC(p, new Vector3(-sideX, 0.6f, -hz - 0.04f), new Vector3(side, 0.5f, 0.08f), plinth, false, false, true);
            HC(p, new Vector3(sideX, 0.6f, -hz - 0.04f), new Vector3(side, 0.5f, 0.08f), plinth, false, false, true);

            // corner posts and eave
            for (int sx = -1; sx <= 1; sx += 2)
            {
                // One trim post stands at each of the four corners, 0.15 inside the corner.
                for (int sz = -1; sz <= 1; sz += 2)
                    HC(p, new Vector3(sx * (hx - 0.15f), wallY, sz * (hz - 0.15f)), new Vector3(0.42f, wallH + 0.1f, 0.42f), trim, false, false, true);
            }
            HC(p, new Vector3(0f, wallH + 0.25f, 0f), new Vector3(size.x + 0.2f, 0.18f, size.y + 0.2f), trim, false, false, true);

            // open door leaf and front step
            HC(p, new Vector3(-door / 2f + 0.1f, 1.55f, -hz - 0.45f), new Vector3(0.1f, 2.4f, 0.9f), C(""), false, false, true);
            HC(p, new Vector3(0f, 0.1f, -hz - 0.5f), new Vector3(door + 0.6f, 0.2f, 0.8f), C("9a9284"), false, true, true);

            // lit windows, flower boxes under the ground floor ones
            int floors = type == 0 ? 1 : 2;
            for (int f = 0; f < floors; f++)
            {
                float wy = 1.9f + f * 2.6f;
                for (int sx = -1; sx <= 1; sx += 2)
                {
                    float wx = sx * sideX;
                    HC(p, new Vector3(wx, wy, -hz - 0.02f), new Vector3(1.2f, 1.1f, 0.08f), C("ffe8a0"), true, false, false);
                    HC(p, new Vector3(wx, wy, -hz - 0.06f), new Vector3(0.08f, 1.1f, 0.06f), trim, false, false, true);
                    HC(p, new Vector3(wx, wy, -hz - 0.06f), new Vector3(1.2f, 0.08f, 0.06f), trim, false, false, true);
                    if (f == 0)
                    {
                        HC(p, new Vector3(wx, wy - 0.7f, -hz - 0.22f), new Vector3(1.3f, 0.25f, 0.3f), C(""), false, false, true);
                        // Four flower cubes are spaced 0.3 apart and alternate between two
                        // colours.
                        for (int fl = 0; fl < 4; fl++)
                            HC(p, new Vector3(wx - 0.45f + fl * 0.3f, wy - 0.5f, -hz - 0.22f), new Vector3(0.18f, 0.18f, 0.18f),
                               C(fl % 2 == 0 ? "ff7ab0" : "ffd34d"), false, false, true);
                    }
                    // A matching window is lit on each side wall.
                    HC(p, new Vector3(sx * (hx + 0.02f), wy, 0f), new Vector3(0.08f, 1.1f, 1.4f), C("ffe8a0"), true, false, false);
                }
                if (f == 1)
                    HC(p, new Vector3(0f, wy, -hz - 0.02f), new Vector3(1.4f, 1.1f, 0.08f), C("ffe8a0"), true, false, false);
            }

            // balcony
            if (type == 1)
            {
                HC(p, new Vector3(0f, 3f, -hz - 0.9f), new Vector3(size.x * 0.6f, 0.2f, 1.8f), C("8a6040"), false, true, true);
                for (int r = 0; r < 7; r++)
                    HC(p, new Vector3(-size.x * 0.3f + r * size.x * 0.1f, 3.45f, -hz - 1.75f), new Vector3(0.1f, 0.7f, 0.1f), C(""), false, false, true);
                HC(p, new Vector3(0f, 3.8f, -hz - 1.75f), new Vector3(size.x * 0.6f, 0.1f, 0.12f), C(""), false, false, true);
            }

            // portico with columns
            if (type == 2)
            {
                // Columns stand at ±1.6 and ±3.2. The middle one is skipped so the door stays
                // clear.
                for (int col = -2; col <= 2; col++)
                {
                    if (col == 0) continue;
                    HC(p, new Vector3(col * 1.6f, 2.7f, -hz - 1.6f), new Vector3(0.6f, 5f, 0.6f), C(""), false, true, true);
                    HC(p, new Vector3(col * 1.6f, 5.25f, -hz - 1.6f), new Vector3(0.8f, 0.2f, 0.8f), C("d9b75a"), false, false, true);
                }
                HC(p, new Vector3(0f, 5.5f, -hz - 1.4f), new Vector3(7.6f, 0.4f, 2.8f), C(""), false, false, true);
                HC(p, new Vector3(0f, 5.95f, -hz - 1.4f), new Vector3(3f, 0.5f, 2.6f), C("d9b75a"), false, false, true);
                HC(p, new Vector3(0f, 0.15f, -hz - 1.6f), new Vector3(8.4f, 0.3f, 3.2f), C(""), false, true, true);
            }

            // ceiling lamp
            HC(p, new Vector3(0f, wallH - 0.2f, 0f), new Vector3(0.08f, 0.4f, 0.08f), trim, false, false, true);
            HC(p, new Vector3(0f, wallH - 0.5f, 0f), new Vector3(1.4f, 0.12f, 1.4f), trim, false, false, true);
            for (int i = 0; i < 4; i++)
            {
                float off = i % 2 == 0 ? 0.6f : -0.6f;
                HC(p, new Vector3(off * (i < 2 ? 1 : 0), wallH - 0.3f, off * (i >= 2 ? 1 : 0)), new Vector3(0.18f, 0.25f, 0.18f), C("ffe8a0"), true, false, true);
            }
            // The light is a real object and never part of a merged mesh. Its range covers the
            // longer side of the house.
            GameObject lightGo = new GameObject("Luz");
            lightGo.transform.SetParent(p, false);
            lightGo.transform.localPosition = new Vector3(0f, wallH - 0.6f, 0f);
            Light light = lightGo.AddComponent<Light>();
            light.type = LightType.Point;
            light.color = C("");
            light.range = Mathf.Max(size.x, size.y);
            light.intensity = 1.2f;
            light.shadows = LightShadows.None;

            // stepped roof, ridge and chimney
            Transform roof = VoxelFactory.Pivot(p, Vector3.zero, "Telhado");
            if (buildRec != null) buildRec[roof] = new List<WorldGen.Box>();
            int layers = type == 0 ? 4 : type == 1 ? 5 : 6;
            for (int i = 0; i < layers; i++)
            {
                float t = (float)i / (float)layers;
                // Each layer narrows from size.x + 1.2 toward 1.2. For a house 8 wide with 4
                // layers, the widths are 9.2, 7.2, 5.2 and 3.2. The ridge sits on top of the last
                // layer.
                float width = Mathf.Lerp(size.x + 1.2f, 1.2f, t);
                HC(roof, new Vector3(0f, wallH + 0.55f + i * 0.55f, 0f), new Vector3(width, 0.55f, size.y + 1.2f),
                   i % 2 == 0 ? roofCol : Color.Lerp(roofCol, Color.black, 0.12f), false, false, true);
            }
            HC(roof, new Vector3(0f, wallH + 0.55f + layers * 0.55f, 0f), new Vector3(0.6f, 0.25f, size.y + 1.4f), trim, false, false, true);
            HC(roof, new Vector3(hx * 0.5f, wallH + 2.2f, hz * 0.3f), new Vector3(0.8f, 3f, 0.8f), C("8a7468"), false, false, true);
            HC(roof, new Vector3(hx * 0.5f, wallH + 3.75f, hz * 0.3f), new Vector3(1f, 0.2f, 1f), C(""), false, false, true);

            // side towers
            if (type == 2)
            {
                // Type 2 adds two towers, each 0.6 beyond a side wall and 2 taller than it. Their
                // stepped caps go into the roof pivot and shrink by 0.65 per step.
                for (int sx = -1; sx <= 1; sx += 2)
                {
                    HC(p, new Vector3(sx * (hx + 0.6f), (wallH + 2f) / 2f + 0.3f, -hz + 1.2f), new Vector3(2.4f, wallH + 2f, 2.4f), wall, false, true, true);
                    for (int i = 0; i < 4; i++)
                        HC(roof, new Vector3(sx * (hx + 0.6f), wallH + 2.3f + i * 0.6f, -hz + 1.2f), new Vector3(2.8f - i * 0.65f, 0.6f, 2.8f - i * 0.65f), roofCol, false, false, true);
                    HC(p, new Vector3(sx * (hx + 0.6f), wallH * 0.6f, -hz - 0.05f), new Vector3(0.8f, 1.2f, 0.08f), C("ffe8a0"), true, false, true);
                }
            }

            if (ownsRec) FlushRec();
            return roof;
        }

        private void BuildItemModel(Transform p, int kind, bool solid)
        {
            // A recording is started only for a solid model when none is already active. Non-solid
            // models skip the merge step.
            bool ownsRec = solid && buildRec == null;
            if (ownsRec)
                buildRec = new Dictionary<Transform, List<WorldGen.Box>> { [p] = new List<WorldGen.Box>() };
            BuildItemBoxes(p, kind, solid);
            if (ownsRec) FlushRec();
        }
    }
}
