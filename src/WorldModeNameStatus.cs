/*
 * Draws an immediate-mode editor for the player's status text and a scrollable picker for titles,
 * plus a step function that cycles titles. The status field writes edits into Save.status as the
 * player types, flattened to one line and capped at 40 characters, but only clearing it or
 * pressing Enter calls WorldSave.Save. Title changes from both the picker and the cycle function
 * go through SetTitle, which stores the index, saves and plays a click. Index -1 means no title.
 */
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode
    {
        // edição inline do status e lista de títulos.
        void DrawStatusEditor(Rect r, Vector2 mouse)
        {
            Gui.Text(new Rect(r.x + 4, r.y - 24, r.width, 20), "MEU STATUS", 12, Gui.GlassHint, TextAnchor.LowerLeft);
            Gui.RoundRect(r, new Color(0.03f, 0.04f, 0.09f, 0.6f), r.height / 2);
            Gui.RoundFrame(r, new Color(0.5f, 1f, 0.65f, 0.5f), 1.5f, r.height / 2);

            // The field stops 40 px short of the right edge to leave room for the clear button at
            // r.xMax - 38.
            Rect fieldR = new Rect(r.x + 8, r.y + 4, r.width - 8 - 40, r.height - 8);
            string prev = Save.status ?? "";
            string txt = Gui.Field(fieldR, prev, 40, false, "SocialStatus");
            // Line breaks become spaces, so pasted multi-line text stays on one line.
            txt = (txt ?? "").Replace("\n", " ").Replace("\r", " ");
            // Truncating here keeps the stored status at 40 characters or fewer, whatever the
            // field returns.
            if (txt.Length > 40) txt = txt.Substring(0, 40);
            if (txt != prev) Save.status = txt;
            // The placeholder shows only while the field is empty and unfocused, so it disappears
            // as soon as the field takes focus.
            if (string.IsNullOrEmpty(txt) && GUI.GetNameOfFocusedControl() != "SocialStatus")
                Gui.TextFit(new Rect(fieldR.x + 10, fieldR.y, fieldR.width - 12, fieldR.height), "o que você está fazendo?", 13, Gui.GlassHint, TextAnchor.MiddleLeft);

            // botão ✕ para limpar
            Rect xr = new Rect(r.xMax - 38, r.y + 6, 30, r.height - 12);
            if (!string.IsNullOrEmpty(txt))
            {
                Gui.RoundRect(xr, new Color(1, 1, 1, xr.Contains(mouse) ? 0.18f : 0.08f), 10);
                Gui.Text(xr, "✕", 14, Color.white, TextAnchor.MiddleCenter);
                if (GUI.Button(xr, GUIContent.none, GUIStyle.none))
                {
                    Save.status = "";
                    // Dropping keyboard focus lets the field show the cleared value on the next
                    // pass.
                    GUIUtility.keyboardControl = 0;
                    WorldSave.Save();
                }
            }

            // Enter solta o foco e salva
            var ev = Event.current;
            if (ev.type == EventType.KeyDown)
            {
                if (ev.keyCode == KeyCode.Return || ev.keyCode == KeyCode.KeypadEnter)
                {
                    // Enter is handled only while the status field has focus. Elsewhere it passes
                    // through, and ev.Use stops other controls from also acting on it.
                    if (GUI.GetNameOfFocusedControl() == "SocialStatus")
                    {
                        GUIUtility.keyboardControl = 0;
                        WorldSave.Save();
                        ev.Use();
                    }
                }
            }
        }

        // troca o título
        void CycleTitle(int d)
        {
            int n = Titles.All.Length;
            // A locked or invalid saved title is treated as -1, the same "no title" slot the list
            // highlights.
            int cur = Titles.Unlocked(Save, Save.title) ? Save.title : -1;
            // At s = n+1 the pick wraps back to cur, which is either -1 or unlocked, so the loop
            // always ends in SetTitle.
            for (int s = 1; s <= n + 1; s++)
            {
                int pick = cur + d * s;
                // This wraps pick into -1..n-1 in both directions. With n=3 and d=1, cur=2 gives
                // 3, which becomes (4%4+4)%4-1 = -1. With d=-1, cur=-1 gives -2, which becomes
                // (-1%4+4)%4-1 = 2.
                pick = ((pick + 1) % (n + 1) + (n + 1)) % (n + 1) - 1;
                if (pick < 0 || Titles.Unlocked(Save, pick)) { SetTitle(pick); return; }
            }
        }
        void SetTitle(int i)
        {
            Save.title = i;
            WorldSave.Save();
            Sfx.Play(Snd.Click, 0.5f, 1.25f, 0);
        }
        void DrawTitleList(Rect area, Vector2 mouse)
        {
            Gui.Text(new Rect(area.x + 24, area.y + 16, 300, 26), "TÍTULOS", 18, CharSec, TextAnchor.UpperLeft, 1);
            Gui.Text(new Rect(area.x + 24, area.y + 42, area.width - 48, 20), "aparecem pequenos em cima do seu nome para todos", 13, Gui.GlassHint);
            // Returning before BeginScrollView avoids leaving an EndScrollView without its
            // matching begin.
            if (Gui.GlassClose(new Rect(area.xMax - 52, area.y + 16, 32, 32))) { showTitles = false; return; }

            Rect view = new Rect(area.x + 14, area.y + 72, area.width - 28, area.height - 86);
            int n = Titles.All.Length + 1;                     // +1 = "Sem título"
            float ch = 58;
            // Each row is 58 px tall with a 6 px gap, and 18 px of width is kept for the vertical
            // scrollbar.
            Rect content = new Rect(0, 0, view.width - 18, n * (ch + 6));
            titleScroll = GUI.BeginScrollView(view, titleScroll, content, false, false, GUIStyle.none, GUI.skin.verticalScrollbar);
            // Read inside the scroll view, the mouse position is in content coordinates, the same
            // space as the row rects.
            var ms = Event.current.mousePosition;
            for (int k = 0; k < n; k++)
            {
                int i = k - 1;                                 // -1 = nenhum (índice -1)
                Rect r = new Rect(0, k * (ch + 6), content.width, ch);
                bool un = i < 0 || Titles.Unlocked(Save, i);
                bool on = (i < 0 && !Titles.Unlocked(Save, Save.title)) || (i >= 0 && Save.title == i && un);
                bool over = r.Contains(ms);
                Gui.GlassRow(r, over && un, on);
                if (i < 0)
                    Gui.Text(new Rect(r.x + 18, r.y, r.width - 36, ch), "Sem título", 17, Gui.GlassSub, TextAnchor.MiddleLeft);
                else
                {
                    var t = Titles.All[i];
                    var rc = Titles.Col(t.rarity);
                    Gui.RoundRect(new Rect(r.x + 10, r.y + 12, 6, ch - 24), new Color(rc.r, rc.g, rc.b, un ? 1f : 0.35f), 3);
                    if (un)
                        Titles.VoxelText(new Rect(r.x + 28, r.y + 4, 360, 30), Loc.T(t.name), 17, rc, 1f, 1, TextAnchor.MiddleLeft);
                    else Gui.Text(new Rect(r.x + 28, r.y + 6, 360, 26), t.name, 17, new Color(0.6f, 0.62f, 0.7f), TextAnchor.MiddleLeft);
                    Gui.Text(new Rect(r.x + 28, r.y + 32, r.width - 160, 22), (un ? "" : "bloqueado  ·  ") + t.how, 13, un ? Gui.GlassSub : Gui.GlassHint);
                    Gui.Text(new Rect(r.xMax - 130, r.y, 116, ch), Titles.RarityNames[t.rarity], 13, new Color(rc.r, rc.g, rc.b, un ? 1 : 0.5f), TextAnchor.MiddleRight);
                }
                // Only unlocked rows respond to clicks, and choosing one also closes the list.
                if (un && GUI.Button(r, GUIContent.none, GUIStyle.none)) { SetTitle(i); showTitles = false; }
            }
            GUI.EndScrollView();
        }
    }
}
