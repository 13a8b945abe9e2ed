/*
 * Draws the on-screen HUD (health, level and weapon line, air, minimap with place name, clock and
 * coordinates, the 9-slot hotbar, the held-item line and mining progress), the inventory panel
 * with hotbar assignment and crafting, and the offline and online pause menus. It also keeps
 * populations of hostile mobs and ambient critters around the players. The drawing methods use
 * immediate-mode GUI, so the same pass both draws and reacts to clicks. Those clicks change shared
 * state such as hotbar, hotSel, inv, paused and Time.timeScale. UpdateMobs and UpdateFauna expect
 * to be called every frame with the frame's dt and the local player's position, and they count
 * down the spawnT and faunaT timers between calls.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public partial class BravanixMode : MonoBehaviour
    {
        // ---------- HUD: vida, nível, fôlego, minimapa, barra de 9 slots ------------------
        void DrawHud()
        {
            // With no player nothing is drawn at all, not even the crosshair, because every later
            // part reads player or its position.
            if (player == null) return;

            DrawCrosshair();
            DrawLevelBar();
            // The air bar stays up while diving and after surfacing until air is back to
            // essentially full, so the player sees it refill.
            if (diving || air < 0.999f) DrawAirBar();

            Rect hpRect = new Rect(30f, Gui.H - 70f, 360f, 26f);
            Gui.RoundRect(hpRect, new Color(0f, 0f, 0f, 0.55f), 8f);
            // Health fraction for both the fill width and the colour; Max(1, maxHp) keeps the
            // divisor at least 1. Example: hp 45 of 60 gives 0.75, a fill of 354 × 0.75 = 265.5
            // px.
            float hpK = Mathf.Clamp01(player.hp / Mathf.Max(1f, player.maxHp));
            // Fill colour slides from red at empty to green at full health.
            Gui.RoundRect(new Rect(hpRect.x + 3f, hpRect.y + 3f, (hpRect.width - 6f) * hpK, hpRect.height - 6f),
                Color.Lerp(new Color(0.9f, 0.25f, 0.25f), new Color(0.35f, 0.9f, 0.45f), hpK), 6f);
            // Rounding up means a player with 0.2 hp still reads 1 rather than 0.
            Gui.Text(hpRect, Mathf.CeilToInt(player.hp) + " / " + Mathf.CeilToInt(player.maxHp), 14, Color.white, TextAnchor.MiddleCenter, 1);

            Vector3 pos = player.transform.position;
            // Samples the biome of the integer column the player stands in; the extra output of
            // Column is discarded.
            VoxelGen.Biome biome = world.gen.Column(Mathf.FloorToInt(pos.x), Mathf.FloorToInt(pos.z), out _);
            // The player counts as in a cave when more than 6 units below the surface, e.g.
            // surface 64 and y 57; the title then reads "Cavernas" instead of the biome name.
            bool inCave = pos.y < world.SurfaceY(pos.x, pos.z) - 6f;

            Rect map = new Rect(Gui.W - 290f, 70f, 260f, 260f);
            DrawMinimap(map);
            Gui.OrnateTitle(map.center.x, 34f, inCave ? "Cavernas" : VoxelGen.BiomeName(biome), 20, 50f, 1f);
            // With no Background instance the clock part is an empty string and only the
            // coordinates remain.
            string clock = Background.I != null ? Background.I.ClockText : "";
            Gui.Text(new Rect(map.x - 40f, map.yMax + 10f, map.width + 80f, 22f),
                clock + "   ·   " + Mathf.FloorToInt(pos.x) + ", " + Mathf.FloorToInt(pos.y) + ", " + Mathf.FloorToInt(pos.z),
                13, new Color(1f, 1f, 1f, 0.75f), TextAnchor.MiddleCenter, 1);

            float slot = 58f;
            float gap = 6f;
            // Total hotbar width is 9 × 58 + 8 × 6 = 570 px, and barX centres that on the screen.
            float total = 9f * slot + 8f * gap;
            float barX = Gui.W / 2f - total / 2f;
            float barY = Gui.H - slot - 22f;
            for (int i = 0; i < 9; i++)
            {
                Rect r = new Rect(barX + i * (slot + gap), barY, slot, slot);
                bool sel = i == hotSel;
                // The selected slot gets a darker fill and a thicker gold frame.
                Gui.RoundRect(r, new Color(0.04f, 0.05f, 0.09f, sel ? 0.85f : 0.6f), 10f);
                Gui.RoundFrame(r, sel ? new Color(1f, 0.85f, 0.45f, 1f) : new Color(1f, 1f, 1f, 0.2f), sel ? 2.5f : 1f, 10f);
                byte id = hotbar[i];
                if (id != 0)
                    BlockIcon(new Rect(r.x + 10f, r.y + 8f, slot - 20f, slot - 20f), id, Count(id) > 0 ? 1f : 0.3f);
                // The count is always shown for stackable items, but for tools and weapons only
                // when more than one is held, because && binds tighter than ||.
                if (id != 0 && (!ArivItems.IsTool(id) && !ArivItems.IsWeapon(id) || Count(id) > 1))
                    Gui.Text(new Rect(r.x, r.yMax - 22f, r.width - 6f, 20f), Count(id).ToString(), 13, Color.white, TextAnchor.MiddleRight, 2);
                // Durability strip only for tools still in stock; DurBar clamps the fraction it
                // receives.
                if (ArivItems.IsTool(id) && Count(id) > 0)
                    DurBar(new Rect(r.x + 8f, r.yMax - 8f, r.width - 16f, 4f), ToolLeft(id));
                // Slot numbers are shown 1-based to match the labels 1–9.
                Gui.Text(new Rect(r.x + 5f, r.y + 2f, 20f, 16f), (i + 1).ToString(), 11, new Color(1f, 1f, 1f, 0.5f), TextAnchor.UpperLeft, 1);
            }

            // The line above the hotbar names the held item; weapons add their weapon level from
            // prog when progress exists.
            byte held = hotbar[hotSel];
            if (held != 0 && Count(held) > 0)
            {
                string desc = ArivItems.Desc(held);
                if (ArivItems.IsWeapon(held) && prog != null)
                    desc = desc + "  ·  nv " + prog.WeaponLevel(ArivItems.WeaponOf(held));
                Gui.Text(new Rect(0f, barY - 28f, Gui.W, 24f), ItemName(held) + (desc.Length > 0 ? "  ·  " + desc : ""), 16,
                    ArivItems.IsWeapon(held) ? new Color(1f, 0.9f, 0.7f) : Color.white, TextAnchor.MiddleCenter, 2);
            }

            // progresso da quebra do bloco mirado
            if (!Armed && mineT > 0f && hasTarget)
            {
                // Mining progress is mineT over the block's MineTime. Example: need 1.5 and mineT
                // 0.6 give k 0.4, a fill of 27.2 of 68 px. It is drawn below the screen centre
                // when the camera is locked, otherwise beside the mouse.
                byte block = world.Get(target.x, target.y, target.z);
                float need = MineTime(block);
                Vector2 at = lockedCam ? new Vector2(Gui.W / 2f - 35f, Gui.H / 2f + 6f) : Event.current.mousePosition;
                float k = Mathf.Clamp01(mineT / need);
                Gui.RoundRect(new Rect(at.x + 16f, at.y + 12f, 70f, 8f), new Color(0f, 0f, 0f, 0.6f), 4f);
                Gui.RoundRect(new Rect(at.x + 17f, at.y + 13f, 68f * k, 6f), new Color(1f, 0.85f, 0.4f), 3f);
                Gui.Text(new Rect(at.x + 16f, at.y + 20f, 200f, 20f), ItemName(block), 13, Color.white, TextAnchor.UpperLeft, 1);
            }
        }

        // ícone: item desenhado pela textura; bloco como cubo isométrico (topo + 2 lados)
        static void BlockIcon(Rect r, byte b, float alpha)
        {
            // Items draw their texture tinted by alpha through GUI.color, and the old colour is
            // restored so later GUI draws are not faded.
            if (ArivItems.IsItem(b))
            {
                Color old = GUI.color;
                GUI.color = new Color(1f, 1f, 1f, alpha);
                GUI.DrawTexture(r, ArivItems.Icon(b), ScaleMode.ScaleToFit, true);
                GUI.color = old;
                return;
            }
            // Face index 0 gives the top colour and 1 the side colour, and all faces share the
            // requested alpha.
            Color top = VoxelBlocks.FaceColor(b, 0, 0, 0, 0);
            Color side = VoxelBlocks.FaceColor(b, 1, 0, 0, 0);
            top.a = side.a = alpha;
            // The two visible sides are shaded to 85% and 68% of the side colour so the cube reads
            // as lit from one side.
            Color left = new Color(side.r * 0.85f, side.g * 0.85f, side.b * 0.85f, alpha);
            Color right = new Color(side.r * 0.68f, side.g * 0.68f, side.b * 0.68f, alpha);
            float w = r.width;
            float h = r.height;
            // The diamond-shaped top is built from 10 horizontal strips sampled at strip centres.
            // Half-width peaks at the middle: for w = 40, t = 0.05 gives half 2 and t = 0.45 gives
            // half 18. The +0.5 px height overlaps strips so no gaps show.
            int steps = 10;
            for (int i = 0; i < steps; i++)
            {
                float t = (i + 0.5f) / steps;
                float half = w * 0.5f * (1f - Mathf.Abs(t * 2f - 1f));
                Gui.Rect(new Rect(r.x + w / 2f - half, r.y + t * h * 0.5f - h * 0.025f, half * 2f, h * 0.05f + 0.5f), top);
            }
            // Each side is 10 vertical strips of height h/2. The left strips step down from h/4
            // and the right strips step up from h/2, forming two parallelograms that meet at the
            // centre line; the extra 0.6 px width closes seams.
            for (int i = 0; i < steps; i++)
            {
                float t = (float)i / steps;
                Gui.Rect(new Rect(r.x + t * w * 0.5f, r.y + h * 0.25f + t * h * 0.25f, w * 0.05f + 0.6f, h * 0.5f), left);
                Gui.Rect(new Rect(r.x + w * 0.5f + t * w * 0.5f, r.y + h * 0.5f - t * h * 0.25f, w * 0.05f + 0.6f, h * 0.5f), right);
            }
        }

        // ---------- inventário + receitas ---------------------------------------------------
        void DrawInventoryPanel()
        {
            // A dimmed full-screen backdrop sits behind a 1040 × 640 panel centred on screen.
            Gui.Rect(new Rect(0f, 0f, Gui.W, Gui.H), new Color(0f, 0f, 0f, 0.35f));
            Rect panel = new Rect(Gui.W / 2f - 520f, Gui.H / 2f - 320f, 1040f, 640f);
            Gui.GlassPanel(panel, 22f);
            Gui.OrnateTitle(panel.center.x, panel.y + 44f, "Inventário", 28, 120f, 1f);
            // Closing returns at once, so nothing else in the panel is drawn or clicked during
            // this pass.
            if (Gui.GlassClose(new Rect(panel.xMax - 58f, panel.y + 20f, 36f, 36f)))
            {
                showInv = false;
                return;
            }

            Rect items = new Rect(panel.x + 30f, panel.y + 90f, 620f, panel.height - 120f);
            Gui.Text(new Rect(items.x, items.y, 600f, 24f), "ITENS  (clique para pôr na barra, no espaço " + (hotSel + 1) + ")", 14, Gui.GlassSub, TextAnchor.MiddleLeft, 1);
            int n = 0;
            foreach (KeyValuePair<byte, int> kv in inv)
            {
                // Cells fill a 9-column grid in the order inv enumerates; n = 11 lands in column
                // 2, row 1, at 68 px and 76 px pitch.
                Rect cell = new Rect(items.x + n % 9 * 68, items.y + 32f + n / 9 * 76, 62f, 70f);
                bool hover = cell.Contains(Event.current.mousePosition);
                Gui.RoundRect(cell, new Color(1f, 1f, 1f, hover ? 0.14f : 0.06f), 10f);
                BlockIcon(new Rect(cell.x + 12f, cell.y + 6f, 38f, 38f), kv.Key, 1f);
                Gui.Text(new Rect(cell.x, cell.y + 46f, cell.width, 20f), kv.Value.ToString(), 14, Color.white, TextAnchor.MiddleCenter, 1);
                if (ArivItems.IsTool(kv.Key))
                    DurBar(new Rect(cell.x + 10f, cell.y + 44f, cell.width - 20f, 3f), ToolLeft(kv.Key));
                if (hover)
                {
                    string desc = ArivItems.Desc(kv.Key);
                    Gui.Text(new Rect(items.x, items.yMax - 26f, items.width, 22f), ItemName(kv.Key) + (desc.Length > 0 ? "  ·  " + desc : ""), 15, Color.white, TextAnchor.MiddleLeft, 1);
                }
                // An invisible button covers the whole cell, so a click anywhere on it assigns the
                // item to the selected hotbar slot.
                if (GUI.Button(cell, GUIContent.none, GUIStyle.none))
                {
                    // já estava na barra: troca de lugar com o slot selecionado
                    int at = System.Array.IndexOf(hotbar, kv.Key);
                    // If the item already sits in another slot, that slot receives whatever the
                    // selected slot held, so the item is never in two slots. Example: hotbar A,B,
                    // hotSel 0, clicking B gives B,A. If at equals hotSel the swap changes
                    // nothing.
                    if (at >= 0) hotbar[at] = hotbar[hotSel];
                    hotbar[hotSel] = kv.Key;
                    Sfx.Play(Snd.Click, 0.5f, 1.2f, 0f);
                }
                n++;
            }
            // The hint replaces the grid only when the inventory has no entries at all.
            if (inv.Count == 0)
                Gui.Text(new Rect(items.x, items.y + 40f, items.width, 24f), "Vazio. Sem a arma na mão, segure o clique num bloco para quebrar.", 15, Gui.GlassHint, TextAnchor.MiddleLeft, 0);

            Rect craft = new Rect(panel.x + 680f, panel.y + 90f, 330f, panel.height - 120f);
            Gui.GlassInset(craft, 14f);
            Gui.Text(new Rect(craft.x + 16f, craft.y + 10f, 300f, 24f), "CRIAR", 16, Color.white, TextAnchor.MiddleLeft, 1);
            Rect view = new Rect(craft.x, craft.y + 40f, craft.width, craft.height - 48f);
            // Content height is 66 px per recipe plus 8 px of padding, and 18 px of width is left
            // for the vertical scrollbar.
            recipeScroll = GUI.BeginScrollView(view, recipeScroll, new Rect(0f, 0f, view.width - 18f, Recipes.Length * 66f + 8f));
            float listW = view.width - 14f;
            float rowY = 0f;
            foreach (Recipe rc in Recipes)
            {
                // A weapon that is already held blocks its own recipe, and its cost line is
                // replaced by a notice.
                bool owned = ArivItems.IsWeapon(rc.outB) && Count(rc.outB) > 0;
                // Second and third ingredients count only when their required amount is above
                // zero, so one- and two-ingredient recipes work with the same fields.
                bool can = !owned && Count(rc.a) >= rc.an
                    && (rc.bn == 0 || Count(rc.b) >= rc.bn)
                    && (rc.cn == 0 || Count(rc.c) >= rc.cn);
                Rect row = new Rect(12f, rowY, listW - 24f, 60f);
                Gui.RoundRect(row, new Color(1f, 1f, 1f, can ? 0.1f : 0.04f), 10f);
                BlockIcon(new Rect(row.x + 8f, row.y + 10f, 40f, 40f), rc.outB, can ? 1f : 0.4f);
                Gui.TextFit(new Rect(row.x + 56f, row.y + 6f, row.width - 64f, 22f), rc.outN + "× " + ItemName(rc.outB), 15,
                    can ? Color.white : new Color(1f, 1f, 1f, 0.45f), TextAnchor.MiddleLeft, 1);
                string cost = owned ? "você já tem esta arma"
                    : rc.an + "× " + ItemName(rc.a)
                      + (rc.bn > 0 ? "  +  " + rc.bn + "× " + ItemName(rc.b) : "")
                      + (rc.cn > 0 ? "  +  " + rc.cn + "× " + ItemName(rc.c) : "");
                Gui.TextFit(new Rect(row.x + 56f, row.y + 30f, row.width - 64f, 20f), cost, 12, Gui.GlassSub, TextAnchor.MiddleLeft, 0);
                // Because of short-circuiting, rows that cannot be crafted get no button at all.
                // On a click the inputs are taken before the output is added.
                if (can && GUI.Button(row, GUIContent.none, GUIStyle.none))
                {
                    Take(rc.a, rc.an);
                    if (rc.bn > 0) Take(rc.b, rc.bn);
                    if (rc.cn > 0) Take(rc.c, rc.cn);
                    AddItem(rc.outB, rc.outN);
                    Sfx.Play(Snd.Anvil, 0.4f, 1.3f, 0f);
                }
                rowY += 66f;
            }
            GUI.EndScrollView();
        }

        /// <summary>
        /// Width uses the clamped fraction and Color.Lerp clamps its own factor, so out-of-range k
        /// still draws a bar from red (empty) to green (full).
        /// </summary>
        static void DurBar(Rect r, float k)
        {
            Gui.Rect(r, new Color(0f, 0f, 0f, 0.6f));
            Gui.Rect(new Rect(r.x, r.y, r.width * Mathf.Clamp01(k), r.height), Color.Lerp(new Color(1f, 0.3f, 0.25f), new Color(0.4f, 1f, 0.45f), k));
        }

        void DrawLevelBar()
        {
            // Without progress data the whole level block is skipped.
            if (prog == null) return;
            Rect box = new Rect(30f, Gui.H - 152f, 360f, 32f);
            Gui.RoundRect(new Rect(box.x, box.y, 44f, 32f), new Color(0.12f, 0.1f, 0.05f, 0.85f), 8f);
            Gui.Text(new Rect(box.x, box.y, 44f, 32f), prog.level.ToString(), 18, new Color(1f, 0.86f, 0.4f), TextAnchor.MiddleCenter, 1);
            Rect bar = new Rect(box.x + 50f, box.y + 10f, box.width - 50f, 12f);
            Gui.RoundRect(bar, new Color(0f, 0f, 0f, 0.55f), 6f);
            // At level 50 or above the bar is shown full; otherwise xp over the next threshold,
            // e.g. 120 of 300 gives 0.4. Max(1, …) keeps the divisor at least 1.
            float k = prog.level >= 50 ? 1f : (float)prog.xp / Mathf.Max(1, WorldSave.XpToNext(prog.level));
            Gui.RoundRect(new Rect(bar.x + 2f, bar.y + 2f, (bar.width - 4f) * Mathf.Clamp01(k), bar.height - 4f), new Color(1f, 0.8f, 0.3f), 4f);

            int free = PassiveTree.PointsFree(prog);
            // The weapon index is clamped to 0–41 before it indexes WeaponRegistry.Names and the
            // tree lookups.
            int weapon = Mathf.Clamp(prog.weapon, 0, 41);
            int weaponFree = PassiveTree.WeaponPointsFree(prog, weapon);
            string label = WeaponRegistry.Names[weapon] + " nv " + prog.WeaponLevel(weapon);
            // The label combines general and weapon points. When any are free it pulses between
            // gold and white once per second, using unscaled time so it still pulses while
            // Time.timeScale is changed.
            if (free + weaponFree > 0)
                label = label + "   •   " + (free + weaponFree) + " ponto(s) na árvore (K)";
            Gui.Text(new Rect(bar.x, box.y - 18f, 420f, 20f), label, 13,
                free + weaponFree > 0
                    ? Color.Lerp(new Color(1f, 0.86f, 0.4f), Color.white, Mathf.PingPong(Time.unscaledTime * 2f, 1f))
                    : new Color(1f, 1f, 1f, 0.7f),
                TextAnchor.MiddleLeft, 1);
        }

        void DrawAirBar()
        {
            // The air bar sits just below the screen centre and turns red under 25%.
            Rect r = new Rect(Gui.W / 2f - 150f, Gui.H / 2f + 70f, 300f, 14f);
            Gui.RoundRect(r, new Color(0f, 0f, 0f, 0.5f), 7f);
            Gui.RoundRect(new Rect(r.x + 2f, r.y + 2f, (r.width - 4f) * Mathf.Clamp01(air), r.height - 4f),
                air < 0.25f ? new Color(1f, 0.4f, 0.35f) : new Color(0.45f, 0.85f, 1f), 5f);
            Gui.Text(new Rect(r.x, r.y - 20f, r.width, 18f), "fôlego", 12, new Color(0.75f, 0.92f, 1f), TextAnchor.MiddleCenter, 1);
        }

        // ---------- pausa ------------------------------------------------------------------
        void DrawPause()
        {
            // The online branch is drawn separately and returns before the offline buttons.
            Gui.Rect(new Rect(0f, 0f, Gui.W, Gui.H), new Color(0f, 0f, 0f, 0.55f));
            Gui.OrnateTitle(Gui.W / 2f, Gui.H * 0.24f, worldName, 48, 220f, 1f);
            float w = 380f;
            float h = 58f;
            float x = Gui.W / 2f - w / 2f;
            float y = Gui.H * 0.38f;
            if (NetOn)
            {
                DrawPauseOnline(x, y, w, h);
                return;
            }
            // Continue, and save and exit, both clear paused and restore Time.timeScale to 1
            // before leaving the menu.
            if (Gui.MenuButton(new Rect(x, y, w, h), "CONTINUAR", null, 4, 22))
            {
                paused = false;
                Time.timeScale = 1f;
            }
            if (Gui.MenuButton(new Rect(x, y + 74f, w, h), "SALVAR", null, 2, 20))
            {
                SaveWorld();
                // The confirmation floats 2.4 units above the player, or at the world origin if
                // there is no player.
                Fx.Text("Mundo salvo", player != null ? player.transform.position + Vector3.up * 2.4f : Vector3.zero, Color.white, 0.8f, 1.2f);
            }
            if (Gui.MenuButton(new Rect(x, y + 148f, w, h), "SALVAR E SAIR", null, 3, 20))
            {
                paused = false;
                Time.timeScale = 1f;
                Exit();
            }
        }

        /// <summary>
        /// Hosts see the room code, copy, save, and save-and-close; guests only see the host name
        /// and a leave button. Each path restores the time scale before NetLeaveToMenu.
        /// </summary>
        void DrawPauseOnline(float x, float y, float w, float h)
        {
            Gui.Text(new Rect(0f, y - 56f, Gui.W, 26f),
                NetHost
                    ? "Sala online  •  código " + NetCode + "  •  o jogo não para enquanto a pausa está aberta"
                    : "Sala online  •  host " + hostName + "  •  o jogo não para enquanto a pausa está aberta",
                16, new Color(0.65f, 0.9f, 1f), TextAnchor.MiddleCenter, 1);
            if (Gui.MenuButton(new Rect(x, y, w, h), "CONTINUAR", null, 4, 22))
            {
                paused = false;
                Time.timeScale = 1f;
            }
            if (NetHost)
            {
                if (Gui.MenuButton(new Rect(x, y + 74f, w, h), "COPIAR CÓDIGO", null, 2, 20))
                {
                    // Copies the room code to the system clipboard.
                    GUIUtility.systemCopyBuffer = NetCode;
                    if (player != null)
                        Fx.Text("Copiado!", player.transform.position + Vector3.up * 2.4f, Color.white, 0.8f, 1.2f);
                }
                if (Gui.MenuButton(new Rect(x, y + 148f, w, h), "SALVAR", null, 2, 20))
                {
                    SaveWorld();
                    Fx.Text("Mundo salvo", player != null ? player.transform.position + Vector3.up * 2.4f : Vector3.zero, Color.white, 0.8f, 1.2f);
                }
                if (Gui.MenuButton(new Rect(x, y + 222f, w, h), "SALVAR E FECHAR A SALA", null, 3, 20))
                {
                    paused = false;
                    Time.timeScale = 1f;
                    NetLeaveToMenu("Sala fechada. O mundo foi salvo.", false);
                }
            }
            else if (Gui.MenuButton(new Rect(x, y + 74f, w, h), "SAIR DA SALA", null, 3, 20))
            {
                paused = false;
                Time.timeScale = 1f;
                NetLeaveToMenu("Você saiu da sala. Seu progresso neste mundo ficou salvo.", true);
            }
        }

        // ---------- mobs ao redor dos jogadores ---------------------------------------------
        void ClearMobs()
        {
            // Entries are null-checked because mobs destroyed elsewhere can still be listed here.
            foreach (Fighter m in mobs)
                if (m != null) Destroy(m.gameObject);
            mobs.Clear();
        }

        void UpdateMobs(float dt, Vector3 pp)
        {
            // Destroyed mobs are pruned first; net clients stop there and never despawn or spawn,
            // so that work runs only on the host or offline.
            mobs.RemoveAll(m => m == null);
            if (NetClient) return;

            // Spawn and despawn centres are the local player plus any positions NetAddMobCenters
            // appends.
            mobCenters.Clear();
            mobCenters.Add(pp);
            NetAddMobCenters(mobCenters);

            // longe de todos os jogadores (ou caiu do mundo): some
            for (int i = mobs.Count - 1; i >= 0; i--)
            {
                // Walks backwards so RemoveAt does not skip entries. A mob farther than 80 units
                // horizontally from every centre, or below y −25, is reported through NetMobGone
                // and removed from fighters, the scene and mobs.
                Vector3 pos = mobs[i].transform.position;
                bool near = false;
                foreach (Vector3 c in mobCenters)
                {
                    if (Combat.Flat(pos - c).magnitude <= 80f)
                    {
                        near = true;
                        break;
                    }
                }
                if (!near || pos.y < -25f)
                {
                    NetMobGone(mobs[i], false, null);
                    fighters.Remove(mobs[i]);
                    Destroy(mobs[i].gameObject);
                    mobs.RemoveAt(i);
                }
            }

            // Spawning waits on the spawnT countdown.
            spawnT -= dt;
            if (spawnT > 0f) return;

            // um jogador por rodada
            pp = mobCenters[spawnRound++ % mobCenters.Count];
            // spawnRound cycles through the centres, one per spawn tick (3 centres: 0,1,2,0…). An
            // unloaded column retries in 0.5 s, and because the counter has already advanced, the
            // next centre is tried then.
            if (!world.Loaded(Mathf.FloorToInt(pp.x), Mathf.FloorToInt(pp.z)))
            {
                spawnT = 0.5f;
                return;
            }
            float night = Background.I != null ? Background.I.Night : 0f;
            bool cave = pp.y < world.SurfaceY(pp.x, pp.z) - 6f;
            // The population cap is 10 in caves; on the surface it goes from 6 by day to 16 at
            // full night, e.g. night 0.5 gives 11.
            int cap = cave ? 10 : Mathf.RoundToInt(Mathf.Lerp(6f, 16f, night));
            // Counts mobs within 80 units of this centre only; at or over the cap it rechecks in
            // 0.25 s.
            int nearby = 0;
            foreach (Fighter m in mobs)
                if (Combat.Flat(m.transform.position - pp).magnitude <= 80f) nearby++;
            if (nearby >= cap)
            {
                spawnT = 0.25f;
                return;
            }
            // Dividing by the number of centres keeps each player's rate roughly steady under
            // round-robin. Example: day, surface, 2 centres gives 5 / 2 = 2.5 s; full night in a
            // cave with 1 centre gives 2 × 0.7 = 1.4 s.
            spawnT = Mathf.Lerp(5f, 2f, night) * (cave ? 0.7f : 1f) / mobCenters.Count;

            // Up to 8 random points on a ring 22–44 units out horizontally; unloaded columns are
            // skipped.
            for (int tries = 0; tries < 8; tries++)
            {
                float ang = (float)rng.NextDouble() * Mathf.PI * 2f;
                float dist = 22f + (float)rng.NextDouble() * 22f;
                float x = pp.x + Mathf.Cos(ang) * dist;
                float z = pp.z + Mathf.Sin(ang) * dist;
                int ix = Mathf.FloorToInt(x);
                int iz = Mathf.FloorToInt(z);
                if (!world.Loaded(ix, iz)) continue;

                float y;
                if (cave)
                {
                    // In caves the ground is searched downward from 4 units above the player. The
                    // point is rejected when it is more than 8 units vertically from the player,
                    // or when the cell at or above ground height is solid, so two open cells are
                    // needed.
                    y = world.GroundBelow(x, pp.y + 4f, z);
                    if (Mathf.Abs(y - pp.y) > 8f || VoxelBlocks.IsSolid(world.Get(ix, Mathf.FloorToInt(y), iz))) continue;
                    if (VoxelBlocks.IsSolid(world.Get(ix, Mathf.FloorToInt(y) + 1, iz))) continue;
                }
                else
                {
                    y = world.SurfaceY(x, z);
                    byte below = world.Get(ix, Mathf.FloorToInt(y) - 1, iz);
                    // On the surface the point is rejected over block id 8, over leaves, or where
                    // the surface is below 40.
                    if (below == 8 || VoxelBlocks.IsLeaves(below) || y < 40f) continue;
                }

                VoxelGen.Biome biome = world.gen.Column(ix, iz, out _);
                // Caves always use the Ruins zone; a missing or empty list wastes the try.
                List<MonsterDef> defs = MonsterDefs.ForZone(cave ? Zone.Ruins : VoxelGen.ZoneOf(biome));
                if (defs == null || defs.Count == 0) continue;

                MonsterDef def = defs[rng.Next(defs.Count)];
                float fromSpawn = new Vector2(x - spawn.x, z - spawn.z).magnitude;
                // Level grows by 1 per 140 units from spawn, +2 when night is above 0.5 and +3 in
                // caves, clamped to 1–60. Example: 700 units out at night on the surface gives 1 +
                // 5 + 2 = 8.
                int level = Mathf.Clamp(1 + Mathf.RoundToInt(fromSpawn / 140f) + (night > 0.5f ? 2 : 0) + (cave ? 3 : 0), 1, 60);
                Vector3 at = new Vector3(x, y + 0.1f, z);
                GameObject go = new GameObject(def.name);
                // Parented under root while keeping the world position set next.
                go.transform.SetParent(root, true);
                go.transform.position = at;
                Fighter mob = go.AddComponent<Fighter>();
                mob.InitMonster(def, level, new MonsterBrain(def, at));
                // The new mob faces the centre it spawned around, on the horizontal plane.
                mob.facing = Combat.Flat(pp - at).normalized;
                // Ids run 1 to 16777215 and wrap back to 1, never reaching 0. At 16777215 the
                // modulo gives 0, then +1 gives 1.
                mobCounter = mobCounter % 16777215u + 1u;
                mob.mobId = mobCounter;
                fighters.Add(mob);
                mobs.Add(mob);
                // Returning here limits spawning to at most one mob per tick.
                Fx.Burst(at + Vector3.up * 0.3f, new Color(0.25f, 0.2f, 0.3f), 6, 3f, 0.14f, 0.4f, 6f, 0.6f, null);
                return;
            }
        }

        // ---------- fauna ao redor do jogador -----------------------------------------------
        void ClearFauna()
        {
            // Entries whose transform is already gone are skipped, and the list is cleared
            // afterwards.
            foreach (Critter c in critters)
                if (c.t != null) Destroy(c.t.gameObject);
            critters.Clear();
        }

        void UpdateFauna(float dt, Vector3 pp)
        {
            // Walks backwards and removes critters whose transform is gone or that are more than
            // 90 units horizontally from the player, destroying any that still exist.
            for (int i = critters.Count - 1; i >= 0; i--)
            {
                Critter c = critters[i];
                if (c.t != null && Combat.Flat(c.t.position - pp).magnitude <= 90f) continue;
                if (c.t != null) Destroy(c.t.gameObject);
                critters.RemoveAt(i);
            }

            // Every 1.2 s the critters are counted by kind; anything neither Bird nor Fish counts
            // as land. Each spawner is called only while its kind has fewer than 10.
            faunaT -= dt;
            if (faunaT <= 0f)
            {
                faunaT = 1.2f;
                int land = 0;
                int birds = 0;
                int fish = 0;
                foreach (Critter c in critters)
                {
                    if (c.k == Kind.Bird) birds++;
                    else if (c.k == Kind.Fish) fish++;
                    else land++;
                }
                if (land < 10) TrySpawnLand(pp);
                if (birds < 10) TrySpawnBirds(pp);
                if (fish < 10) TrySpawnFish(pp);
            }

            // One Time.time value is shared by all critters moved this frame.
            float time = Time.time;
            foreach (Critter c in critters)
                MoveCritter(c, dt, time, pp);
        }
    }
}
