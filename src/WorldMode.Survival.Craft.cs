/*
 * Drives two pieces of survival UI: the arm pose of an attack swing and the backpack and crafting
 * panel. SvAtkAnimTick advances svAtkAnimT each call and poses the player until the swing ends.
 * SvDrawCraft draws the bag, station tabs, a search field and a filtered, scrolling recipe list.
 * Jumping to the recipe for a missing ingredient spans two draws: a click stores svJumpIdx, and
 * the next draw scrolls to that row and flashes it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>
        /// Scroll offset of the recipe list; it is reset whenever a station tab is clicked.
        /// </summary>
        Vector2 svCraftScroll;
        /// <summary>
        /// Unscaled time when the flash started; a row flashes for 1.6 s after it.
        /// </summary>
        float svCraftFlashT;

        // ---------- golpe de mão ou ferramenta (svAtkAnimKind: 0 direita, 1 esquerda, 2 ferramenta) ----------
        void SvAtkAnimTick()
        {
            // A negative svAtkAnimT means no swing is running.
            if (svAtkAnimT < 0f || player == null) return;
            svAtkAnimT += Time.deltaTime;
            // u is progress from 0 to 1; the duration is floored at 0.01 so the division never
            // reaches zero.
            float u = svAtkAnimT / Mathf.Max(0.01f, svAtkAnimDur);
            if (u >= 1f)
            {
                svAtkAnimT = -1f;
                // The pose is cleared only when the player is not busy and svMineKey still holds
                // int.MinValue.
                if (player.hasPose && !player.Busy && svMineKey == int.MinValue) player.ClearPose();
                return;
            }
            if (player.Busy) return;
            // k is 0 at the start and end and 1 at the midpoint; at u = 0.25 it is about 0.71.
            float k = Mathf.Sin(u * Mathf.PI);   // vai e volta
            switch (svAtkAnimKind)
            {
                case 2:
                    // The tool swing uses two fixed poses and switches at 40 % of the duration.
                    if (u < 0.4f) player.Pose(new Vector3(-150f, 8f, 0f), new Vector3(-40f, 10f, -10f), new Vector3(-10f, 0f, 0f), 30f);
                    else player.Pose(new Vector3(-50f, 0f, 0f), new Vector3(-35f, 12f, -8f), new Vector3(24f, 0f, 0f), 52f);
                    break;
                case 1:
                    player.Pose(new Vector3(-40f, -10f, 10f), new Vector3(-20f - 72f * k, 0f, 0f), new Vector3(0f, 14f * k, 0f), 60f);
                    break;
                default:
                    player.Pose(new Vector3(-20f - 72f * k, 0f, 0f), new Vector3(-40f, 10f, -10f), new Vector3(0f, -14f * k, 0f), 60f);
                    break;
            }
        }

        // ---------- painel I: mochila à esquerda, receitas à direita ----------
        void SvDrawCraft()
        {
            // Without an inventory the panel closes itself.
            if (svInv == null) { svPanel = 0; return; }
            Rect box = new Rect(Gui.W / 2f - 620f, Gui.H / 2f - 350f, 1240f, 700f);
            SvPanelFrame(box, "Mochila e Criar");
            // svPanel is checked again after the frame is drawn, and drawing stops if it no longer
            // equals 1.
            if (svPanel != 1) return;
            Event e = Event.current;
            Gui.Text(new Rect(box.x + 30f, box.y + 74f, 500f, 20f), "MOCHILA  (clique: vai para o espaço escolhido da barra)", 12, Gui.GlassSub, TextAnchor.UpperLeft, 1);
            SvDrawBag(new Rect(box.x + 30f, box.y + 100f, 500f, box.height - 160f), false);

            Rect right = new Rect(box.x + 560f, box.y + 70f, box.width - 590f, box.height - 100f);
            // estações: 0 = todas as que estão perto
            float tw = (right.width - 8f * 4f) / 5f;
            for (int s = 0; s < 5; s++)
            {
                // Tab 0 sets focus -1, which shows all recipes; tabs 1 to 4 focus their station. A
                // tab is highlighted when that station is near.
                int focus = s == 0 ? -1 : s;
                string label = s == 0 ? "Todas" : SvItems.StationNames[s];
                bool near = s == 0 || SvHasStation(s);
                if (Gui.PillTab(new Rect(right.x + s * (tw + 8f), right.y, tw, 34f), label, null, near ? Gui.Accent : Gui.PanelLight, svCraftFocus == focus, 13))
                { svCraftFocus = focus; svCraftScroll = Vector2.zero; }
            }
            svCraftSearch = Gui.Field(new Rect(right.x, right.y + 44f, right.width, 36f), svCraftSearch ?? "", 24, false, "SvCraftSearch");
            // The placeholder appears only while the field is empty and not focused.
            if (string.IsNullOrEmpty(svCraftSearch) && GUI.GetNameOfFocusedControl() != "SvCraftSearch")
                Gui.Text(new Rect(right.x + 12f, right.y + 44f, right.width - 24f, 36f), "procurar receita...", 14, Gui.GlassHint, TextAnchor.MiddleLeft, 0);

            var recipes = SvItems.Recipes;
            var shown = new List<int>();
            // Matching is a case-insensitive substring test against the output name or the
            // category.
            string q = (svCraftSearch ?? "").Trim().ToLowerInvariant();
            for (int i = 0; i < recipes.Count; i++)
            {
                SvItems.Recipe rc = recipes[i];
                if (svCraftFocus > 0 && rc.station != svCraftFocus) continue;
                if (q.Length > 0 && !SvItems.Name(rc.outId).ToLowerInvariant().Contains(q) && !(rc.cat ?? "").ToLowerInvariant().Contains(q)) continue;
                shown.Add(i);
            }
            Rect list = new Rect(right.x, right.y + 90f, right.width, right.height - 90f);
            const float rowH = 74f;
            // Content is at least as tall as the view, so an empty or short list still scrolls
            // correctly.
            Rect content = new Rect(0f, 0f, list.width - 20f, Mathf.Max(list.height, shown.Count * rowH));
            // pular até uma receita pedida (ingrediente que falta): rola e pisca a linha
            if (svJumpIdx >= 0)
            {
                int at = shown.IndexOf(svJumpIdx);
                // If a filter hides the target, the filters are cleared and the jump is kept for
                // the next draw. If the target is still not shown with no filter, the row is only
                // marked for flashing, without scrolling.
                if (at < 0 && (svCraftFocus > 0 || q.Length > 0)) { svCraftFocus = -1; svCraftSearch = ""; }
                else
                {
                    // Puts the row about 35 % down the view: row 10 with a list height of 400
                    // gives 740 - 140 = 600.
                    if (at >= 0) svCraftScroll.y = Mathf.Max(0f, at * rowH - list.height * 0.35f);
                    svCraftFlashIdx = svJumpIdx; svCraftFlashT = Time.unscaledTime; svJumpIdx = -1;
                }
            }
            // Rebuilt on every draw with all shown rows, off-screen ones included.
            svRecRows.Clear();
            svCraftScroll = GUI.BeginScrollView(list, svCraftScroll, content);
            for (int k = 0; k < shown.Count; k++)
            {
                int idx = shown[k];
                SvItems.Recipe rc = recipes[idx];
                Rect r = new Rect(0f, k * rowH, content.width, rowH - 6f);
                svRecRows.Add(new SvRecRow { recipe = idx, rect = r });
                // Rows outside the visible window (4 px margin) are recorded but not drawn.
                if (r.yMax < svCraftScroll.y - 4f || r.y > svCraftScroll.y + list.height + 4f) continue;
                bool ok = SvCanCraft(rc, out string need);
                bool locked = SvP.level < rc.minLevel;
                bool flash = idx == svCraftFlashIdx && Time.unscaledTime - svCraftFlashT < 1.6f;
                Gui.GlassRow(r, r.Contains(e.mousePosition), flash, 10f);
                if (flash) Gui.RoundFrame(r, new Color(SvGold.r, SvGold.g, SvGold.b, 0.5f + 0.5f * Mathf.Sin(Time.unscaledTime * 10f)), 2f, 10f);
                SvIcons.Draw(new Rect(r.x + 10f, r.y + 10f, 48f, 48f), rc.outId, ok && !locked ? 1f : 0.5f);
                Gui.TextFit(new Rect(r.x + 70f, r.y + 6f, r.width - 290f, 26f), SvItems.Name(rc.outId) + (rc.outN > 1 ? "  ×" + rc.outN : ""), 16, ok && !locked ? Color.white : new Color(1f, 1f, 1f, 0.6f), TextAnchor.MiddleLeft, 1);
                string sub = locked ? "sobrevivente nível " + rc.minLevel : need;
                Gui.TextFit(new Rect(r.x + 70f, r.y + 34f, r.width - 290f, 24f), sub, 12, ok && !locked ? Gui.GlassSub : new Color(1f, 0.7f, 0.55f), TextAnchor.MiddleLeft, 0);
                bool can = ok && !locked;
                // The button is always drawn, but a click crafts only when the recipe is both
                // possible and unlocked.
                if (Gui.Button(new Rect(r.xMax - 208f, r.y + 16f, 96f, 38f), "Criar", can ? SvCol * 0.7f : Gui.PanelLight, 15, false) && can)
                    SvCraft(rc, 1);
                if (Gui.Button(new Rect(r.xMax - 104f, r.y + 16f, 92f, 38f), "×5", can ? SvCol * 0.55f : Gui.PanelLight, 15, false) && can)
                    SvCraft(rc, 5);
                // clique no texto do que falta: pula para a receita que faz o primeiro ingrediente faltando
                if (!ok && !locked && e.type == EventType.MouseDown && e.button == 0 && new Rect(r.x + 70f, r.y + 30f, r.width - 290f, 30f).Contains(e.mousePosition))
                {
                    int want = SvFirstMissing(rc);
                    // A want of 0 means nothing is missing; the first recipe whose output equals
                    // want is chosen.
                    for (int j = 0; j < recipes.Count && want != 0; j++)
                        if (recipes[j].outId == want) { svJumpIdx = j; break; }
                    // Using the event keeps the same click from reaching other controls.
                    e.Use();
                }
            }
            GUI.EndScrollView();
            if (shown.Count == 0)
                Gui.Text(new Rect(list.x, list.y + 20f, list.width, 30f), "Nenhuma receita aqui.", 15, Gui.GlassHint, TextAnchor.UpperCenter, 0);
        }

        // primeiro ingrediente que falta (grupo = o primeiro item dele)
        int SvFirstMissing(SvItems.Recipe rc)
        {
            // inp holds pairs of item id and count; a trailing unpaired value is ignored.
            for (int i = 0; i + 1 < rc.inp.Length; i += 2)
            {
                if (SvCount(rc.inp[i]) >= rc.inp[i + 1]) continue;
                int[] g = SvItems.Group(rc.inp[i]);
                // When the id resolves to a non-empty group, its first member is returned instead
                // of the id.
                return g != null && g.Length > 0 ? g[0] : rc.inp[i];
            }
            return 0;
        }
    }
}
