/*
 * Draws the race HUD with immediate-mode GUI calls (minimap, item slots, boost bar, status line,
 * name tags, pause and results screens) and runs the item rules for boxes, traps and the item
 * roulette. When a runner touches a box, the host or offline game consumes it, rolls an item
 * weighted by race position and starts a short roulette; when the roulette ends, UpdateItems puts
 * the item in the first empty hand slot. A network client only marks the box pending and sends a
 * request. UseItem pops the front slot, applies movement and defensive items locally, and resolves
 * lightning, traps and orbs on the host or sends them through NetUse. UpdateItems expects race
 * time t each frame and does nothing while t is negative.
 */
using System;
using System.Linq;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.InputSystem;
using Mesh = UnityEngine.Mesh;
using Material = UnityEngine.Material;
using Shader = UnityEngine.Shader;
using Random = UnityEngine.Random;
using Rect = UnityEngine.Rect;
using Color = UnityEngine.Color;
using Quaternion = UnityEngine.Quaternion;
using Vector3 = UnityEngine.Vector3;
using static SelvaNex.WorldGen;
using MB = SelvaNex.WorldGen.MB;
using Unity.Services.Multiplayer;
using Unity.Services.Leaderboards;

namespace SelvaNex
{
    public partial class RaceMode : MonoBehaviour, IHallMode
    {
        void DrawMinimap(Rect r)
        {
            // Without the minimap texture the whole panel is skipped, including the runner dots.
            if (miniTex == null) return;
            // The backing plate is 6 px larger than the map on every side, so it shows as a
            // rounded border.
            Gui.RoundRect(new Rect(r.x - 6, r.y - 6, r.width + 12, r.height + 12), new Color(0.02f, 0.03f, 0.06f, 0.55f), 14);
            // The tint is saved and restored around the draw so the track colour does not leak
            // into later GUI calls.
            var col = GUI.color;
            GUI.color = new Color(TrackColor(trackId).r, TrackColor(trackId).g, TrackColor(trackId).b, 0.9f);
            GUI.DrawTexture(r, miniTex);
            GUI.color = col;

            if (cpCount > 0)
            {
                // The finish marker sits on the last path point. GUI y grows downward, so v is
                // flipped: v = 0.25 in a 200 px tall rect lands 150 px below its top.
                Vector2 fin = MiniUV(pts[Mathf.Clamp(ptCount - 1, 0, ptCount - 1)].p);
                Gui.Rect(new Rect(r.x + fin.x * r.width - 4, r.y + (1 - fin.y) * r.height - 4, 8, 8), Color.white);
            }
            for (int i = 0; i < runners.Count; i++)
            {
                var o = runners[i];
                // The local runner is skipped here and drawn after the loop, so its dot sits above
                // the others.
                if (o.go == null || o == me) continue;
                Vector2 uv = MiniUV(o.Pos);
                Gui.RoundRect(new Rect(r.x + uv.x * r.width - 5, r.y + (1 - uv.y) * r.height - 5, 10, 10), o.color, 5);
            }
            if (me != null && me.go != null)
            {
                Vector2 uv = MiniUV(me.Pos);
                // A white 16 px disc under a 10 px coloured one gives the local runner's dot a 3
                // px outline.
                Gui.RoundRect(new Rect(r.x + uv.x * r.width - 8, r.y + (1 - uv.y) * r.height - 8, 16, 16), Color.white, 8);
                Gui.RoundRect(new Rect(r.x + uv.x * r.width - 5, r.y + (1 - uv.y) * r.height - 5, 10, 10), me.color, 5);
            }
        }

        void DrawItems(Rect r)
        {
            // The big slot is a 104 px square flush with the right edge. The small slot is 74 px,
            // 10 px to its left and 30 px lower.
            Rect big = new Rect(r.xMax - 100 - 4, r.y, 100 + 4, 100 + 4);
            Rect small = new Rect(big.x - 84, r.y + 30, 74, 74);
            int a = me.item0, b = me.item1;
            // girando na roleta, sobe no lugar certo mesmo de Q/E
            bool roll = me.rollT > 0f && me.rollItem >= 0;
            // While the roulette spins, the display cycles through indices 0..6 at 14 per second
            // on unscaled time. The cycling index fills the first empty slot, the same slot
            // UpdateItems will fill when the roll ends.
            int sp = roll ? Mathf.FloorToInt(Time.unscaledTime * 14f) % 7 : -1;
            if (roll) { if (a < 0) a = sp; else if (b < 0) b = sp; }
            // The small slot shows the second held item (item1) and the big slot shows item0, the
            // one UseItem spends.
            ItemSlot(small, b, "Q", false);
            ItemSlot(big, a, "E", true);
            // The name of the front item is hidden during a roll, so it never names an item that
            // is still spinning.
            if (me.item0 >= 0 && !roll) Gui.Text(new Rect(r.xMax - 360, r.yMax - 6, 360, 22), ItemNames[me.item0], 15, ItemColors[me.item0], TextAnchor.MiddleRight, 1);
        }
        void ItemSlot(Rect r, int it, string key, bool big)
        {
            // An empty slot (negative index) gets a faint white frame and a dark fill instead of
            // the item colour.
            Color c = it >= 0 ? ItemColors[it] : new Color(1, 1, 1, 0.3f);
            // Drop shadow, offset 3 px right and 5 px down.
            Gui.RoundRect(new Rect(r.x + 3, r.y + 5, r.width, r.height), new Color(0, 0, 0, 0.4f), 16);
            Gui.RoundRect(r, it >= 0 ? new Color(c.r * 0.3f, c.g * 0.3f, c.b * 0.3f, 0.92f) : new Color(0.05f, 0.05f, 0.08f, 0.7f), 16);
            Gui.RoundFrame(r, new Color(c.r, c.g, c.b, it >= 0 ? 1f : 0.4f), big ? 3 : 2f, 16);
            var icon = ItemIcon(it);
            if (icon != null)
            {
                var col = GUI.color;
                GUI.color = c;
                // The icon is inset by 20% of the slot width on each side, so it fills the middle
                // 60%.
                float pad = r.width * 0.2f;
                GUI.DrawTexture(new Rect(r.x + pad, r.y + pad, r.width - pad * 2, r.height - pad * 2), icon, ScaleMode.ScaleToFit);
                GUI.color = col;
            }
            // letra no canto, como botão de controle
            Rect kr = new Rect(r.x - 6, r.y - 6, 26, 26);
            Gui.RoundRect(kr, new Color(0.1f, 0.1f, 0.14f, 0.95f), 6);
            Gui.Text(kr, key, 14, Color.white, TextAnchor.MiddleCenter, 0);
        }

        void DrawBoost(Rect r)
        {
            Gui.Text(new Rect(r.x, r.y - 28, r.width, 24), "ARRANCADA  [Shift]", 15, new Color(1f, 0.9f, 0.55f), TextAnchor.MiddleLeft, 1);
            // Three segments with two 8 px gaps between them: each segment is (width - 16) / 3
            // wide.
            float seg = (r.width - 16) / 3f;
            for (int i = 0; i < 3; i++)
            {
                Rect s = new Rect(r.x + i * (seg + 8), r.y, seg, r.height);
                // me.boost counts charges from 0 to 3. Segment i shows boost - i clamped to 0..1,
                // so boost 1.4 gives full, 40% and empty.
                float fill = Mathf.Clamp01(me.boost - i);
                Gui.RoundRect(s, new Color(0, 0, 0, 0.5f), 8);
                // Only full segments use the bright gold; a partly charged segment is drawn
                // dimmer.
                if (fill > 0)
                    Gui.RoundRect(new Rect(s.x + 2, s.y + 2, (s.width - 4) * fill, s.height - 4), fill >= 1 ? new Color(1f, 0.85f, 0.35f) : new Color(0.7f, 0.6f, 0.35f), 6);
            }
            if (me.boostT > 0)
                Gui.Text(new Rect(r.x, r.yMax + 4, r.width, 22), "ARRANCANDO!", 15, Gui.Accent, TextAnchor.MiddleLeft, 1);
        }

        void DrawStatus(Rect r)
        {
            // This is a priority chain, so only the first active timer is shown: freeze beats
            // slip, slip beats slow, and respawn comes last. The wings and shield timers round up,
            // so 2.1 s left reads 3 s.
            string s = null; Color c = Color.white;
            if (me.freezeT > 0) { s = "CONGELADO"; c = ItemColors[4]; }
            else if (me.slipT > 0) { s = "ESCORREGANDO"; c = ItemColors[3]; }
            else if (me.slowT > 0) { s = "LENTO (RAIO)"; c = ItemColors[2]; }
            else if (me.wingsT > 0) { s = "ASAS: pule para bater as asas  " + Mathf.CeilToInt(me.wingsT) + " s"; c = ItemColors[6]; }
            else if (me.shieldT > 0) { s = "BOLHA  " + Mathf.CeilToInt(me.shieldT) + " s"; c = ItemColors[1]; }
            else if (me.respawnT > 0) { s = "voltando..."; c = new Color(0.6f, 0.85f, 1f); }
            if (s != null) Gui.Text(r, s, 20, c, TextAnchor.MiddleCenter, 2);
        }

        // nome em cima de cada corredor, como o elmo em cima do peão
        void DrawNameTags()
        {
            if (cam == null) return;
            Vector3 cp = cam.transform.position;
            // Loc.Suspend is held true only while runner names are drawn and is cleared
            // afterwards, so other HUD text is drawn without it.
            Loc.Suspend = true;
            for (int i = 0; i < runners.Count; i++)
            {
                var o = runners[i];
                if (o == me || o.go == null) continue;
                NameTag(o, cp, o.color);
            }
            // The ghost gets a fixed pale colour, and NameTag never adds a place to its label.
            if (ghost != null && ghost.go != null) NameTag(ghost, cp, new Color(0.75f, 0.9f, 1f, 0.8f));
            Loc.Suspend = false;
        }
        void NameTag(Runner o, Vector3 cp, Color c)
        {
            // The tag is anchored 2.45 units above the runner's position.
            Vector3 wp = o.Pos + Vector3.up * 2.45f;
            // Comparing squared distances avoids a square root; runners farther than 55 units get
            // no tag.
            if ((wp - cp).sqrMagnitude > 55f * 55f) return;
            Vector3 sp = cam.WorldToScreenPoint(wp);
            // A depth below 0.5 means the point is behind the camera or almost on its plane, where
            // the projection is meaningless.
            if (sp.z < 0.5f) return;
            // Screen pixels have their origin at the bottom left. They are divided by Gui.Scale
            // and y is flipped to get GUI coordinates.
            float x = sp.x / Gui.Scale, y = (Screen.height - sp.y) / Gui.Scale;
            string nm = o.name;
            // The place prefix appears only in normal races and only once a place has been
            // assigned (greater than 0).
            if (!timeTrial && o.place > 0 && o != ghost) nm = o.place + "º  " + nm;
            Gui.Text(new Rect(x - 130, y - 24, 260, 22), nm, 15, c, TextAnchor.MiddleCenter, 1);
        }

        void DrawPause()
        {
            Gui.Rect(new Rect(0, 0, Gui.W, Gui.H), new Color(0, 0, 0, 0.55f));
            // Online, the overlay does not stop the race, so the title and the extra line warn
            // that the race keeps running.
            Gui.Text(new Rect(0, Gui.H * 0.28f, Gui.W, 64), NetOn ? "PAUSA" : "PAUSADO", 56, Color.white, TextAnchor.MiddleCenter, 3);
            if (NetOn)
                Gui.Text(new Rect(0, Gui.H * 0.28f + 64, Gui.W, 26), "a corrida continua enquanto a pausa está aberta", 17, new Color(1f, 0.8f, 0.5f), TextAnchor.MiddleCenter, 1);
            float y = Gui.H * 0.46f;
            // The return stops the rest of the menu from being drawn or clicked in the same frame
            // after resuming.
            if (Gui.Button(new Rect(Gui.W / 2 - 170, y, 340, 58), "CONTINUAR", Gui.Accent, 22)) { paused = false; return; }
            // Online play offers only Continue and Leave. The host's label warns that leaving ends
            // the race for the room.
            if (NetOn)
            {
                if (Gui.Button(new Rect(Gui.W / 2 - 170, y + 72, 340, 52), NetHost ? "SAIR (a corrida acaba)" : "SAIR DA SALA", Gui.PanelLight, 18)) { paused = false; NetLeaveToRooms(""); }
                return;
            }
            if (Gui.Button(new Rect(Gui.W / 2 - 170, y + 72, 340, 52), "RECOMEÇAR", Gui.PanelLight, 18)) { paused = false; Restart(); return; }
            if (!hallMode && Gui.Button(new Rect(Gui.W / 2 - 170, y + 136, 340, 52), "MENU DA CORRIDA", Gui.PanelLight, 18)) { paused = false; BackToMenu(); return; }
            // In hall mode the race-menu button is hidden, and this button moves up into its slot
            // (y + 136 instead of y + 200).
            if (Gui.Button(new Rect(Gui.W / 2 - 170, y + (hallMode ? 136 : 200), 340, 52), hallMode ? "VOLTAR PARA A SALA" : "SAIR DO MODO", Gui.PanelLight, 18)) { paused = false; Exit(); }
        }

        void Restart()
        {
            // A hall race restarts through HallStartOffline on the same track; otherwise
            // StartOffline keeps the current time-trial setting.
            if (hallMode) { HallStartOffline(trackId); return; }
            StartOffline(timeTrial, trackId);
        }

        void DrawResults()
        {
            float W = Gui.W;
            // el is the number of seconds since the results appeared and drives every animation
            // below.
            float el = Time.unscaledTime - resultsAt;
            // The dark overlay fades in over one third of a second.
            float fadeH = Mathf.Clamp01(el * 3f);
            Gui.Rect(new Rect(0, 0, W, Gui.H), new Color(0, 0, 0, 0.5f * fadeH));
            Rect card = new Rect(W / 2 - 430, 90, 860, 720);
            Gui.GlassPanel(card, 22);
            Gui.Text(new Rect(card.x, card.y + 16, card.width, 50), "RESULTADO", 44, Gui.Accent, TextAnchor.MiddleCenter, 3);
            Gui.Text(new Rect(card.x, card.y + 64, card.width, 24), TrackName(trackId), 17, TrackColor(trackId), TextAnchor.MiddleCenter, 1);
            float ry = card.y + 104;
            Loc.Suspend = true;
            for (int i = 0; i < orderN; i++)
            {
                var o = order[i];
                bool me2 = o == me;
                // The rows appear in sequence: k = clamp01(4·el - 0.25·i). Row 0 is fully in at
                // 0.25 s, while row 2 starts at 0.125 s and finishes at 0.375 s. Each row slides
                // 60 px from the right as k goes from 0 to 1.
                float k = Mathf.Clamp01((el * 4f) - i * 0.25f);
                Rect row = new Rect(card.x + 30 + (1 - k) * 60, ry + i * 62, card.width - 60, 54);
                // Accent, silver and bronze colours mark the first three places; lower places get
                // translucent white.
                Color pc = i == 0 ? Gui.Accent : i == 1 ? new Color(0.82f, 0.86f, 0.95f) : i == 2 ? new Color(0.9f, 0.6f, 0.35f) : new Color(1, 1, 1, 0.7f);
                Gui.RoundRect(row, me2 ? new Color(1f, 0.82f, 0.3f, 0.22f * k) : new Color(1, 1, 1, 0.06f * k), 12);
                if (me2) Gui.RoundFrame(row, new Color(1f, 0.82f, 0.3f, k), 2, 12);
                Gui.Text(new Rect(row.x + 14, row.y, 70, 54), (i + 1) + "º", 28, new Color(pc.r, pc.g, pc.b, k), TextAnchor.MiddleLeft, 2);
                Rect av = new Rect(row.x + 84, row.y + 5, 44, 44);
                Gui.RoundRect(av, new Color(o.color.r * 0.35f, o.color.g * 0.35f, o.color.b * 0.35f, 0.95f * k), 22);
                // RunnerPortrait can return null, in which case only the coloured disc is shown.
                var por = RunnerPortrait(o);
                if (por != null) GUI.DrawTexture(new Rect(av.x + 3, av.y + 3, av.width - 6, av.height - 6), por, ScaleMode.ScaleToFit);
                Gui.TextFit(new Rect(row.x + 140, row.y, 380, 54), o.name + (o.bot ? "  (robô)" : (me2 ? "  (você)" : "")), 19, new Color(1, 1, 1, k), TextAnchor.MiddleLeft, 1);
                // An unfinished runner shows progress over finishDist as a percentage, e.g. 300 of
                // 400 gives 75%. The Max(1, …) keeps a zero finish distance from dividing by zero.
                string od = o.finished ? Clock(o.finishTime) : "não terminou  •  " + Mathf.RoundToInt(100 * Mathf.Clamp01(o.progress / Mathf.Max(1, finishDist))) + "%";
                Gui.Text(new Rect(row.xMax - 260, row.y, 246, 54), od, 19, o.finished ? new Color(0.75f, 1f, 0.8f, k) : new Color(1f, 0.65f, 0.55f, k), TextAnchor.MiddleRight, 1);
            }
            Loc.Suspend = false;
            float ty = card.yMax - 150;
            float best = BestTime(trackId);
            // The pulse swings between 0.4 and 1.0 three times a second (sin at 6 rad/s), moving
            // the green channel from about 0.49 to 1.
            if (newRecord && me != null && me.finished)
            {
                float pulse = 0.7f + 0.3f * Mathf.Sin(Time.unscaledTime * 6f);
                Gui.Text(new Rect(card.x, ty, card.width, 34), "NOVO RECORDE!  " + Clock(me.finishTime), 28, new Color(1f, pulse * 0.85f + 0.15f, 0.3f), TextAnchor.MiddleCenter, 2);
                // The previous record is shown only if one existed (prevBest > 0).
                if (prevBest > 0) Gui.Text(new Rect(card.x, ty + 34, card.width, 22), "antes: " + Clock(prevBest), 15, Gui.GlassSub, TextAnchor.MiddleCenter, 0);
            }
            else
                Gui.Text(new Rect(card.x, ty + 6, card.width, 26), best > 0 ? "Seu recorde nesta pista: " + Clock(best) : "Termine a corrida para ter um recorde nesta pista", 17, Gui.GlassSub, TextAnchor.MiddleCenter, 1);
            float bx = card.x + 40, bw2 = card.width - 80, by = card.yMax - 84;
            if (NetOn)
            {
                // The countdown to the lobby is clamped at zero, so it never shows a negative
                // number.
                float back = Mathf.Max(0f, ResultsWait - el);
                if (NetHost)
                {
                    if (Gui.Button(new Rect(bx, by, bw2 * 0.6f, 60), "VOLTAR AO LOBBY", Gui.Accent, 22)) { HostBackToLobby(); return; }
                    Gui.Text(new Rect(bx, by + 62, bw2 * 0.6f, 20), "volta sozinho em " + Mathf.CeilToInt(back) + " s", 13, Gui.GlassHint, TextAnchor.MiddleCenter, 0);
                }
                else Gui.Text(new Rect(bx, by, bw2 * 0.6f, 60), "o lobby volta em " + Mathf.CeilToInt(back) + " s...", 19, NetBlue, TextAnchor.MiddleCenter, 1);
                if (Gui.Button(new Rect(bx + bw2 * 0.62f, by + 4, bw2 * 0.38f, 52), "SAIR DA SALA", Gui.PanelLight, 18)) { NetLeaveToRooms(""); return; }
                // Online results end here, so the offline replay and menu buttons below are never
                // drawn.
                return;
            }
            if (Gui.Button(new Rect(bx, by, bw2 * 0.4f, 60), "CORRER DE NOVO", Gui.Accent, 22)) { Restart(); return; }
            // In hall mode the race-menu button is dropped, leaving a gap before the Back button.
            if (!hallMode && Gui.Button(new Rect(bx + bw2 * 0.42f, by + 4, bw2 * 0.3f, 52), "MENU DA CORRIDA", Gui.PanelLight, 17)) { BackToMenu(); return; }
            if (Gui.Button(new Rect(bx + bw2 * 0.74f, by + 4, bw2 * 0.26f, 52), hallMode ? "VOLTAR" : "SAIR", Gui.PanelLight, 17)) { Exit(); return; }
        }

        // ====== itens, caixas, armadilhas, gelo (regra do host) ======

        void ItemRowAt(float z)
        {
            // Tracks 8 units or wider get four boxes per row, narrower ones three. The row spans
            // the width minus a 1.6 margin: for width 8, the gap is 1.6 and the boxes sit at -2.4,
            // -0.8, 0.8 and 2.4.
            int n = bW >= 8f ? 4 : 3;
            float gap = (bW - 1.6f) / n;
            for (int i = 0; i < n; i++)
            {
                float x = (i - (n - 1) * 0.5f) * gap;
                boxSpots.Add(new BoxSpot { p = L(x, 1.15f, z) });
            }
        }

        void BuildBoxes()
        {
            for (int i = 0; i < boxSpots.Count; i++)
            {
                var b = boxSpots[i];
                // Box colours cycle through BoxCols by spot index.
                Color c = BoxCols[i % BoxCols.Length];
                // Each box is a coloured cube, two white bands crossing it and a small cap turned
                // 45 degrees on top.
                var m = new MB();
                AddBox(m, Vector3.zero, Vector3.one * 0.9f, Quaternion.identity, c, false, true);
                AddBox(m, Vector3.zero, new Vector3(0.95f, 0.95f, 0.2f), Quaternion.identity, Color.white, true, true);
                AddBox(m, Vector3.zero, new Vector3(0.2f, 0.95f, 0.95f), Quaternion.identity, Color.white, true, true);
                AddBox(m, new Vector3(0, 0.55f, 0), new Vector3(0.35f, 0.18f, 0.35f), Quaternion.Euler(0, 45f, 0), Gui.Accent, true, true);
                // The transform from DynObj is kept on the spot so UpdateBoxAnim can show, hide
                // and move it.
                b.t = DynObj("Caixa", b.p, Quaternion.identity, m);
            }
        }

        // balanço na altura com giro em eixo inclinado
        void UpdateBoxAnim(float rt)
        {
            for (int i = 0; i < boxSpots.Count; i++)
            {
                var b = boxSpots[i];
                if (b.t == null) continue;
                // A box is hidden when items are off, when it has been taken, or while this client
                // waits for the host to answer its pickup request.
                bool show = itemsOn && b.on && !b.pending;
                // SetActive is called only when visibility changes, not every frame.
                if (b.t.gameObject.activeSelf != show) b.t.gameObject.SetActive(show);
                if (!show) continue;
                // The bob is offset by the spot index so neighbouring boxes do not move in unison;
                // the height varies by ±0.14 at 2.2 rad/s.
                b.t.position = b.p + Vector3.up * (Mathf.Sin(rt * 2.2f + i) * 0.14f);
                // The tilt is fixed at 12 and 8 degrees; the yaw turns 90 degrees per second plus
                // 31 degrees per index.
                b.t.rotation = Quaternion.Euler(12f, rt * 90f + i * 31f, 8f);
            }
        }

        void ResetItems()
        {
            // All boxes are made available again. Trap and orb objects are destroyed, their lists
            // emptied and their id counters restarted at 0.
            foreach (var b in boxSpots) { b.on = true; b.pending = false; b.back = 0f; }
            foreach (var t in traps) if (t.t != null) Destroy(t.t.gameObject);
            traps.Clear();
            foreach (var o in orbs) if (o.t != null) Destroy(o.t.gameObject);
            orbs.Clear();
            trapSeq = 0; orbSeq = 0;
        }

        Runner BySeat(int seat)
        {
            // The first runner with a matching seat wins; null means no runner holds that seat.
            for (int i = 0; i < runners.Count; i++) if (runners[i].seat == seat) return runners[i];
            return null;
        }

        void UpdateItems(float dt, float t)
        {
            // A negative race time freezes the item logic, so no roulette ticks and no pickups or
            // trap hits happen.
            if (t < 0f) return;

            // caixas voltando
            for (int i = 0; i < boxSpots.Count; i++)
            {
                var b = boxSpots[i];
                // b.back is the absolute race time at which a taken box reappears.
                if (!b.on && t >= b.back) b.on = true;
                // A pending box is released 2.5 unscaled seconds after the request, so the client
                // can try again if no answer arrived.
                if (b.pending && Time.unscaledTime - b.pendT > 2.5f) b.pending = false;   // pedido perdido, pega de novo
            }
            for (int i = 0; i < runners.Count; i++)
            {
                var o = runners[i];
                // roleta girando: ao parar, o item vai para a mão
                if (o.rollT > 0f)
                {
                    // The roulette ticks for every runner, including puppets and finished runners.
                    o.rollT -= dt;
                    if (o.rollT <= 0f && o.rollItem >= 0)
                    {
                        // The rolled item fills item0 first, then item1. If both are full, it is
                        // discarded, because rollItem is cleared either way.
                        if (o.item0 < 0) o.item0 = o.rollItem; else if (o.item1 < 0) o.item1 = o.rollItem;
                        o.rollItem = -1;
                        if (o == me) Sfx.Play(Snd.Loot, 0.45f, 1.3f, 0f);
                    }
                }
                // Puppets, runners without an object, respawning runners and finished runners
                // cannot pick up boxes or trigger traps.
                if (o.puppet || o.go == null || o.respawnT > 0f || o.finished) continue;
                Vector3 wp = o.Pos;
                // caixas
                for (int bi = 0; itemsOn && bi < boxSpots.Count; bi++)
                {
                    var b = boxSpots[bi];
                    if (!b.on || b.pending) continue;
                    Vector3 d = b.p - wp;
                    // Contact is a vertical cylinder: within 1.5 units horizontally and from 0.6
                    // below to 2.4 above the runner's position.
                    if (d.x * d.x + d.z * d.z > 1.5f * 1.5f || d.y < -0.6f || d.y > 2.4f) continue;
                    // A client acts only for its own runner: it hides the box as pending, sends
                    // the request and plays the break effect without waiting. The host or offline
                    // game takes the box at once. The loop continues, so one runner can touch
                    // several boxes in a frame.
                    if (NetClient) { if (o == me) { b.pending = true; b.pendT = Time.unscaledTime; NetBoxReq(bi); BoxBreakFx(b.p); } }
                    else HostTakeBox(bi, o, t);
                }
                // armadilhas
                for (int k = traps.Count - 1; k >= 0; k--)
                {
                    var tr = traps[k];
                    Vector3 d = tr.p - wp;
                    if (d.x * d.x + d.z * d.z > 0.95f * 0.95f || Mathf.Abs(d.y) > 1.2f) continue;
                    // The trap's owner is immune to it for its first 1.2 s, so dropping it behind
                    // you doesn't trigger it.
                    if (tr.owner == o.seat && t - tr.born < 1.2f) continue;
                    // A client reports and removes only traps hit by its own runner. The host
                    // removes the trap and tells the clients it is gone.
                    if (NetClient) { if (o != me) continue; NetTrapHit(tr.id); RemoveTrap(tr.id); }
                    else { RemoveTrap(tr.id); if (NetHost) NetSendTrapGone(tr.id); }
                    ApplyEffect(o, 2, 1.1f);
                    // Only the host sends the hit message, and only for runners it does not
                    // puppet. The break limits every runner to one trap hit per frame.
                    if (!NetHost || o.puppet) break;
                    NetSendHit(o.seat, 2, 1.1f, true);
                    break;
                }
            }
            UpdateOrbs(dt, t);
            // regra do host: armadilha vencida
            if (!NetClient) for (int i = traps.Count - 1; i >= 0; i--)
                if (t - traps[i].born > 30f) { int id2 = traps[i].id; RemoveTrap(id2); if (NetHost) NetSendTrapGone(id2); }
            // pulso das armadilhas
            for (int i = 0; i < traps.Count; i++)
                if (traps[i].t != null) traps[i].t.localScale = Vector3.one * (1f + Mathf.Sin(Time.time * 4f + i) * 0.06f);
        }

        void HostTakeBox(int i, Runner r, float t)
        {
            var b = boxSpots[i];
            // This guard drops a box that is already taken, for example when two runners or a late
            // client request reach it in the same frame.
            if (!b.on) return;
            b.on = false; b.back = t + BoxRespawn;
            BoxBreakFx(b.p);
            // o que sorteou fica na mão depois de girar
            int item = HasFreeSlot(r) ? RollItem(r) : -1;
            // A puppet's item is not given locally; NetSendBox carries the roll to the clients.
            if (!r.puppet) GiveItem(r, item);
            if (NetHost) NetSendBox(i, r.seat, item, b.back);
        }

        void BoxBreakFx(Vector3 p)
        {
            // Particles show only near the view (Near within 50 units); the sound plays only
            // within 15 units of the camera.
            if (Near(p, 50f)) Fx.Burst(p, new Color(1f, 0.9f, 0.6f), 12, 6f, 0.15f, 0.45f, 8f, 0.6f, null);
            if (cam != null && (cam.transform.position - p).sqrMagnitude < 15f * 15f) Sfx.Play(Snd.Coin, 0.4f, 1.2f, 0.06f);
        }

        // cabe item NOVO na roleta (girando sobe no lugar marcado)
        static bool HasFreeSlot(Runner r) { return (r.item0 < 0 ? 1 : 0) + (r.item1 < 0 ? 1 : 0) - (r.rollItem >= 0 ? 1 : 0) > 0; }

        void GiveItem(Runner r, int item)
        {
            // GiveItem rechecks the hand, so a -1 roll or a runner whose slots are now spoken for
            // gets nothing.
            if (item < 0 || !HasFreeSlot(r)) return;
            r.rollItem = item;
            // Setting rollT starts the 0.9 s roulette that UpdateItems counts down before handing
            // over the item.
            r.rollT = 0.9f;                                 // roleta aparece girando
        }

        // o que sorteia muda com a posição
        int RollItem(Runner r)
        {
            // Two measures of being behind are combined. back is the normalised place: with 5
            // runners, place 4 gives 0.75. gap is the progress deficit to the leader over 120
            // units, clamped to 1.
            int n = runners.Count;
            Runner lead = Leader;
            float back = n > 1 ? (r.place - 1f) / (n - 1f) : 0f;                    // 0 líder, 1 lanterninha
            float gap = lead == null || lead == r ? 0f : Mathf.Clamp01((lead.progress - r.progress) / 120f);
            float b = Mathf.Max(back, gap);                                          // quem ta atrás OU longe do líder ganha força
            // Leadish means first place or racing alone. Both disable lightning, the ice orb and
            // the magnet, and being alone also disables traps.
            bool leadish = r.place <= 1 || n <= 1;                                  // o primeiro não rola raio/orbe/ímã
            // At b = 0 a leader among others weighs speed 3, bubble 3, trap 3.5 and wings 0.8
            // (total 10.3). At b = 1 the weights become 6, 2, 2.7, 1, 3, 2.5 and 2.3.
            itemW[0] = 3f + 3f * b;             // velocidade
            itemW[1] = 3f - 1f * b;             // bolha
            itemW[2] = leadish ? 0f : 0.3f + 2.4f * b; // raio
            itemW[3] = (n <= 1) ? 0f : 3.5f - 2.5f * b;// armadilha
            itemW[4] = leadish ? 0 : 1f + 2f * b;  // orbe de gelo
            itemW[5] = leadish ? 0f : 0.3f + 2.2f * b; // ímã
            itemW[6] = 0.8f + 1.5f * b;         // asas
            float tot = 0; for (int i = 0; i < 7; i++) tot += Mathf.Max(0f, itemW[i]);
            // Weighted pick: a uniform value in [0, total) has each weight subtracted in turn, and
            // the index that takes it to zero or below wins. The final return 0 only covers
            // floating-point leftovers.
            float x = (float)rng.NextDouble() * tot;
            for (int i = 0; i < 7; i++) { x -= Mathf.Max(0f, itemW[i]); if (x <= 0) return i; }
            return 0;
        }

        void UseItem(Runner r)
        {
            // Only the front item is used. item1 moves up and the second slot is freed, even when
            // the effect is later resolved by the host.
            int it = r.item0;
            if (it < 0) return;
            // a roleta avança uma casa (o de baixo sobe)
            r.item0 = r.item1; r.item1 = -1;
            Vector3 wp = r.Pos, f = Fwd(r.yaw);
            switch (it)
            {
                // Speed sets at least 2.2 s of speed time and raises horizontal speed to at least
                // FastSpeed. It keeps the current direction of travel, or uses the facing
                // direction when nearly stopped (squared speed of 1 or less).
                case 0: r.speedT = Mathf.Max(r.speedT, 2.2f); r.hv = (r.hv.sqrMagnitude > 1f ? r.hv.normalized : f) * Mathf.Max(r.hv.magnitude, FastSpeed); if (r == me) { Fx.SpeedLines(2.2f, ItemColors[0]); Sfx.Play(Snd.Dash, 0.8f, 1.2f, 0.06f); } break;
                case 1: r.shieldT = 6f; if (r == me) Sfx.Play(Snd.Rune, 0.6f, 1.3f, 0.06f); break;
                // Wings give 3.5 s and one air jump. A grounded runner is also launched upward at
                // 9 units per second.
                case 6: r.wingsT = 3.5f; r.airJumps = 1; if (r.grounded) { r.vy = 9f; r.grounded = false; r.jumpedNow = true; } if (r == me) Sfx.Play(Snd.Wind, 0.6f, 1.3f, 0.06f); break;  // sobe com asas e pode bater as asas no ar
                case 5:
                    // Without a runner ahead, the magnet turns into a 1.2 s speed boost.
                    r.magnetTarget = RunnerAhead(r);
                    if (r.magnetTarget != null) r.magnetT = 2.5f;
                    else r.speedT = Mathf.Max(r.speedT, 1.2f);     // ninguém na frente pra puxar
                    if (r == me) Sfx.Play(Snd.Vortex, 0.5f, 1.4f, 0.06f); break;
                // Lightning, trap and orb are resolved by the host or offline game. A client only
                // sends the item with its position and yaw. The trap goes 1.6 units behind the
                // runner; the orb starts 1.2 up and 1.2 ahead along the facing direction.
                case 2: if (NetClient) NetUse(it, wp, r.yaw); else DoRaio(r); break;
                case 3: if (NetClient) NetUse(it, wp - f * 1.6f, r.yaw); else HostDropTrap(r.seat, wp - f * 1.6f); break;
                case 4: if (NetClient) NetUse(it, wp, r.yaw); else HostLaunchOrb(r.seat, wp + Vector3.up * 1.2f + f * 1.2f, f); break;
            }
            if (r == me) Toast(ItemNames[it].ToUpperInvariant() + "!", ItemColors[it], 0.9f);
            if (Near(wp, 40f)) Fx.Burst(wp + Vector3.up * 1.2f, ItemColors[it], 10, 5f, 0.13f, 0.4f, 4f, 0.6f, null);
        }

        void DoRaio(Runner user)
        {
            bool any = false;
            for (int i = 0; i < runners.Count; i++)
            {
                var o = runners[i];
                // Every unfinished runner with more progress than the user is hit with effect 0
                // for 2.5 s, not just the one directly ahead.
                if (o == user || o.finished || o.progress <= user.progress) continue;    // acerta quem ta na FRENTE
                DeliverEffect(o, 0, 2.5f);
                any = true;
            }
            if (user == me) Toast(any ? "RAIO NOS QUE ESTÃO NA FRENTE!" : "NINGUÉM NA SUA FRENTE", ItemColors[2], 1.2f);
            // The thunder plays whoever used the item, not only for the local runner.
            Sfx.Play(Snd.Thunder, 0.45f, 1.3f, 0.06f);
        }
    }
}
