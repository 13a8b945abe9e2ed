/*
 * Draws the survivors-mode map interface: a corner minimap, a full-stage map toggled with M, hover
 * tooltips for the build screen and the achievements panel. MapUiInput sets the MapUiOpen and
 * tabOpen flags that the draw methods read, so the minimap hides while the big map is open and the
 * big map draws only while it is. The minimap places markers relative to the camera at a fixed
 * scale, clamping key markers to its border through Edge. The big map projects the whole stage
 * square onto the screen over a terrain texture that is cached until the stage changes.
 */
using UnityEngine;

namespace SelvaNex
{
    // Minimapa, mapa grande (M), tela de build (TAB), dicas e conquistas.
    public partial class SurvivorsMode : MonoBehaviour
    {
        /// <summary>
        /// Kept between frames as a toggle, unlike tabOpen, which is recomputed on every MapUiInput
        /// call.
        /// </summary>
        private bool MapUiOpen;
        private bool tabOpen;
        /// <summary>
        /// Owned here and destroyed only when the resolution changes; HideAndDontSave keeps it out
        /// of the scene.
        /// </summary>
        private Texture2D mapTex;

        // Chamado no LateUpdate: M abre/fecha o mapa grande, TAB segurado mostra a build.
        void MapUiInput()
        {
            bool inGame = running && player != null && (st == St.Play || st == St.Ghost);
            // Leaving play or ghost state closes both views, so a new run never starts with the
            // map already open.
            if (!inGame) { MapUiOpen = false; tabOpen = false; return; }
            // M does nothing while paused; the click plays at a higher pitch when opening and a
            // lower one when closing.
            if (InputUtil.KeyDown(AVKey.M) && !paused) { MapUiOpen = !MapUiOpen; Sfx.Play(Snd.Click, 0.5f, MapUiOpen ? 1.2f : 0.9f); }
            // Pausing or pressing Esc forces the big map shut even without pressing M.
            if (MapUiOpen && (paused || InputUtil.KeyDown(AVKey.Escape))) MapUiOpen = false;
            // The build view shows only while TAB is held, the big map is closed and the game is
            // not paused.
            tabOpen = !MapUiOpen && !paused && InputUtil.KeyHeld(AVKey.Tab);
        }

        // Minimapa no canto: o que está perto, com o norte para cima.
        void DrawMinimap()
        {
            if (player == null || MapUiOpen) return;
            Rect r = new Rect(30f, 42f, 180f, 180f);
            Gui.RoundRect(r, new Color(0.03f, 0.04f, 0.08f, 0.72f), 14f);
            Gui.RoundFrame(r, new Color(HudGold.r, HudGold.g, HudGold.b, 0.5f), 1.2f, 14f);
            Vector3 c = CamPos();
            // Pixels per world unit: MiniRange world units fill the radius minus an 8px margin,
            // e.g. 180px wide gives 82/MiniRange.
            float k = (r.width * 0.5f - 8f) / MiniRange;
            // World x maps to the right and world z to up, so z is subtracted because GUI y grows
            // downward; the centre is the camera position.
            System.Func<Vector3, Vector2> P = w => new Vector2(r.center.x + (w.x - c.x) * k, r.center.y - (w.z - c.z) * k);
            // Strict test with a 4px inset. Chests, camps, the boss and minis outside it are
            // skipped rather than clamped.
            System.Func<Vector2, bool> In = v => v.x > r.x + 4f && v.x < r.xMax - 4f && v.y > r.y + 4f && v.y < r.yMax - 4f;
            foreach (var ch in run.chests)
            {
                if (ch.opened) continue;
                Vector2 v = P(ch.pos);
                if (In(v)) Gui.RoundRect(new Rect(v.x - 3f, v.y - 3f, 6f, 6f), MapChest, 2f);
            }
            foreach (var cp in camps)
            {
                Vector2 v = P(cp.pos);
                if (In(v)) Gui.RoundRect(new Rect(v.x - 3f, v.y - 3f, 6f, 6f), TowerCols[0], 3f);
            }
            foreach (var f in fighters)
            {
                // Only the boss and fighters in minis are plotted; other fighters are ignored.
                if (f == null || !f.IsAlive || (f != boss && !minis.Contains(f))) continue;
                Vector2 v = P(f.transform.position);
                if (In(v)) Gui.RoundRect(new Rect(v.x - 5f, v.y - 5f, 10f, 10f), f == boss ? HudRed : MiniCol, 5f);
            }
            // The altar stays visible until the boss is called and sits on the border when out of
            // range.
            if (altarFound && !bossCalled)
            {
                Vector2 v = P(altarPos);
                if (!In(v)) v = Edge(r, v);
                Icon(new Rect(v.x - 8f, v.y - 8f, 16f, 16f), "shrine", MapAltar);
            }
            if (exitCrystal != null)
            {
                Vector2 v = P(exitPos);
                if (!In(v)) v = Edge(r, v);
                Icon(new Rect(v.x - 8f, v.y - 8f, 16f, 16f), "gem", LumenCyan);
            }
            foreach (var m in mates.Values)
            {
                if (!m.joined || m.f == null) continue;
                Vector2 v = P(m.f.transform.position);
                if (!In(v)) v = Edge(r, v);
                Gui.RoundRect(new Rect(v.x - 4f, v.y - 4f, 8f, 8f), MateDown(m) ? DownRed : MapMate, 4f);
            }
            // The player dot always sits at the centre, while other markers are offset from the
            // camera position.
            Vector2 me = r.center;
            // Near-zero facing falls back to forward, so the direction dot points up.
            Vector3 fw = player.facing.sqrMagnitude > 0.01f ? player.facing.normalized : Vector3.forward;
            Gui.RoundRect(new Rect(me.x - 4f, me.y - 4f, 8f, 8f), Color.white, 4f);
            // Direction dot sits 8px from the centre along facing, with z negated like P.
            Gui.RoundRect(new Rect(me.x + fw.x * 8f - 2f, me.y - fw.z * 8f - 2f, 4f, 4f), Gui.Accent, 2f);
            Gui.Text(new Rect(r.x, r.yMax + 2f, r.width, 18f), "[M] mapa", 12, Gui.GlassHint, TextAnchor.MiddleCenter, 0);
        }

        /// <summary>
        /// Pulls a point back onto a box inset 8px from r along the same line from the centre. With
        /// a 180px rect the inner half-size is 82; d=(164,41) gives m=max(2,0.5)=2, so the result
        /// is centre+(82,20.5). When m is 1 or less, v is returned unchanged.
        /// </summary>
        static Vector2 Edge(Rect r, Vector2 v)
        {
            Vector2 d = v - r.center;
            float m = Mathf.Max(Mathf.Abs(d.x) / (r.width * 0.5f - 8f), Mathf.Abs(d.y) / (r.height * 0.5f - 8f));
            return m > 1f ? r.center + d / m : v;
        }

        // Imagem do chão do mapa a partir das cores do terreno; refeita só quando o mapa muda.
        Texture2D MapTexture()
        {
            // With no terrain colours there is no texture, and the big map shows only markers.
            if (tCol == null || tN <= 0) return null;
            // The cache key mixes seed, phase, stage level and grid size; the pixels are rebuilt
            // only when it differs from mapTexKey.
            int key = builtSeed * 31 + phase * 7 + stageLevel * 131 + tN;
            if (mapTex != null && key == mapTexKey) return mapTex;
            mapTexKey = key;
            // Resolution is capped at 256: with tN=512 every texture pixel takes every second
            // terrain cell.
            int res = Mathf.Min(256, tN);
            // The texture object is reallocated only when the resolution changes; otherwise its
            // pixels are overwritten.
            if (mapTex == null || mapTex.width != res)
            {
                if (mapTex != null) Destroy(mapTex);
                mapTex = new Texture2D(res, res, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp, hideFlags = HideFlags.HideAndDontSave };
            }
            var px = new Color32[res * res];
            for (int y = 0; y < res; y++)
                for (int x = 0; x < res; x++)
                {
                    // Nearest-cell sampling: x=100 with tN=512 and res=256 gives tx=200. Texture
                    // row 0 is the bottom row in Unity, matching P, which puts low z at the
                    // bottom.
                    int tx = x * tN / res, tz = y * tN / res;
                    int i = tz * tN + tx;
                    // Indices past tCol become opaque black instead of throwing.
                    Color32 c = i < tCol.Length ? tCol[i] : new Color32(0, 0, 0, 255);
                    // Alpha is forced opaque so terrain transparency never shows through the map.
                    c.a = 255;
                    px[y * res + x] = c;
                }
            mapTex.SetPixels32(px);
            // SetPixels32 alone does not reach the GPU; Apply uploads the pixels.
            mapTex.Apply();
            return mapTex;
        }

        // Mapa grande (M): o palco inteiro com altar, baús, acampamentos, saída e o grupo.
        void DrawBigMap()
        {
            if (!MapUiOpen || player == null) return;
            Gui.Rect(new Rect(0, 0, Gui.W, Gui.H), new Color(0.01f, 0.015f, 0.03f, 0.7f));
            // Square side that fits within 200px horizontal and 160px vertical margins; the rect
            // is then shifted 20px down to leave room for the title.
            float s = Mathf.Min(Gui.W - 200f, Gui.H - 160f);
            Rect r = new Rect(Gui.W / 2f - s / 2f, Gui.H / 2f - s / 2f + 20f, s, s);
            // The stage counter is clamped to show 1 to 3.
            Gui.OrnateTitle(Gui.W / 2f, r.y - 40f, PhaseName.ToUpperInvariant() + "  •  ETAPA " + (Mathf.Clamp(stageLevel, 0, 2) + 1) + "/3", 26, 200f);
            Gui.GlassInset(new Rect(r.x - 8f, r.y - 8f, r.width + 16f, r.height + 16f), 14f);
            Texture2D tex = MapTexture();
            // OnGUI runs for several event types, and the texture is drawn only during Repaint.
            if (tex != null && Event.current.type == EventType.Repaint) GUI.DrawTexture(r, tex, ScaleMode.StretchToFill, false);
            float half = MapHalf;
            // Maps world x and z in -half..half across the square, with z pointing up; e.g. the
            // world origin lands at the square's centre.
            System.Func<Vector3, Vector2> P = w => new Vector2(r.x + (w.x + half) / (2f * half) * r.width, r.yMax - (w.z + half) / (2f * half) * r.height);
            foreach (var ch in run.chests)
            {
                if (ch.opened) continue;
                Vector2 v = P(ch.pos);
                Gui.RoundRect(new Rect(v.x - 4f, v.y - 4f, 8f, 8f), MapChest, 2f);
            }
            foreach (var cp in camps)
            {
                Vector2 v = P(cp.pos);
                Icon(new Rect(v.x - 9f, v.y - 9f, 18f, 18f), "shield", TowerCols[0]);
            }
            if (altarFound)
            {
                Vector2 v = P(altarPos);
                Icon(new Rect(v.x - 12f, v.y - 12f, 24f, 24f), "shrine", MapAltar);
            }
            if (exitCrystal != null)
            {
                Vector2 v = P(exitPos);
                Icon(new Rect(v.x - 12f, v.y - 12f, 24f, 24f), "gem", LumenCyan);
            }
            if (boss != null && boss.IsAlive)
            {
                Vector2 v = P(boss.transform.position);
                Icon(new Rect(v.x - 11f, v.y - 11f, 22f, 22f), "skull", HudRed);
            }
            foreach (var m in mates.Values)
            {
                if (!m.joined || m.f == null) continue;
                Vector2 v = P(m.f.transform.position);
                Gui.RoundRect(new Rect(v.x - 6f, v.y - 6f, 12f, 12f), MateDown(m) ? DownRed : MapMate, 6f);
                // The teammate name is drawn with Loc.Suspend set, and the flag is cleared right
                // after so later text is unaffected.
                Loc.Suspend = true;
                Gui.Text(new Rect(v.x - 80f, v.y + 6f, 160f, 18f), m.name, 13, MapMate, TextAnchor.MiddleCenter, 1);
                Loc.Suspend = false;
            }
            Vector2 me = P(player.transform.position);
            Gui.RoundRect(new Rect(me.x - 7f, me.y - 7f, 14f, 14f), Color.white, 7f);
            Gui.RoundFrame(new Rect(me.x - 10f, me.y - 10f, 20f, 20f), Gui.Accent, 1.5f, 10f);
            Gui.Text(new Rect(0, r.yMax + 14f, Gui.W, 22f), "[M] ou [Esc] fecha o mapa", 15, Gui.GlassHint, TextAnchor.MiddleCenter, 0);
        }

        // ---------- dicas da tela de build ----------
        void Tip(Rect r, string title, string body, Color c, Texture2D icon)
        {
            // Records the tip only while the mouse is over r; when several hovered rects call it,
            // the last call's values remain.
            if (!r.Contains(Event.current.mousePosition)) return;
            tipTitle = title; tipBody = body; tipCol = c; tipIcon = icon;
        }

        // Altura aproximada de um parágrafo quebrado na largura w.
        static float EstimateH(string text, int size, float w)
        {
            // Empty text or a non-positive width yields one line's height.
            if (string.IsNullOrEmpty(text) || w <= 0f) return size * 1.4f;
            int lines = 0;
            foreach (string ln in text.Split('\n'))
                lines += Mathf.Max(1, Mathf.CeilToInt(Gui.TextWidth(ln, size) / w));
            return lines * size * 1.35f;
        }

        /// <summary>
        /// Out-of-range kinds clamp to the first or last weapon id.
        /// </summary>
        static Texture2D AutoIcon(int kind) => WeaponIcon(WeaponIds[Mathf.Clamp(kind, 0, WeaponIds.Length - 1)]);

        // ---------- conquistas ----------
        void DrawAchPanel()
        {
            float W = Gui.W, H = Gui.H;
            Gui.Rect(new Rect(0, 0, W, H), new Color(0.02f, 0.03f, 0.05f, 0.75f));
            Rect p = new Rect(W / 2f - 560f, 70f, 1120f, H - 150f);
            Gui.GlassPanel(p, 22f);
            Gui.OrnateTitle(p.center.x, p.y + 38f, "CONQUISTAS", 32, 220f);
            int done = 0;
            foreach (SurvAch.Def d in SurvAch.All) if (SurvAch.Has(d.id)) done++;
            Gui.Text(new Rect(p.x, p.y + 66f, p.width, 22f), done + " de " + SurvAch.All.Length + " conquistadas", 16, HudSub, TextAnchor.MiddleCenter, 1);
            float colW = (p.width - 60f) / 2f, rowH = 74f;
            for (int i = 0; i < SurvAch.All.Length; i++)
            {
                SurvAch.Def d = SurvAch.All[i];
                bool has = SurvAch.Has(d.id);
                // Progress is capped at max so the bar and counter never exceed the goal.
                int prog = Mathf.Min(AchProgress(d), d.max);
                // Two columns: i%2 picks the column and i/2 the row, e.g. i=5 is the right column
                // at p.y+100+2·82.
                Rect r = new Rect(p.x + 20f + (i % 2) * (colW + 20f), p.y + 100f + (i / 2) * (rowH + 8f), colW, rowH);
                // Stops at the first card that would reach into the button area; later
                // achievements are not drawn.
                if (r.yMax > p.yMax - 70f) break;
                Color c = has ? Gui.Accent : new Color(0.7f, 0.75f, 0.85f);
                Gui.RoundRect(r, new Color(c.r * 0.15f, c.g * 0.15f, c.b * 0.15f, 0.9f), 12f);
                Gui.RoundFrame(r, new Color(c.r, c.g, c.b, has ? 0.9f : 0.35f), has ? 2f : 1.2f, 12f);
                Icon(new Rect(r.x + 14f, r.y + 20f, 32f, 32f), has ? "crown" : "star", c);
                Gui.TextFit(new Rect(r.x + 58f, r.y + 6f, r.width - 180f, 28f), d.name, 19, has ? c : Color.white, TextAnchor.MiddleLeft, 2);
                Gui.TextFit(new Rect(r.x + 58f, r.y + 34f, r.width - 180f, 22f), d.desc, 14, Gui.GlassSub, TextAnchor.MiddleLeft, 0);
                // A title reward takes priority, then an accessory when acc is 0 or more;
                // otherwise no reward line is drawn.
                string reward = !string.IsNullOrEmpty(d.title) ? "título: " + d.title : d.acc >= 0 ? "acessório" : "";
                if (reward.Length > 0) Gui.TextFit(new Rect(r.x + 58f, r.y + 54f, r.width - 180f, 18f), reward, 12, new Color(1f, 0.85f, 0.5f, 0.85f), TextAnchor.MiddleLeft, 0);
                if (has) Gui.Text(new Rect(r.xMax - 120f, r.y, 106f, r.height), "FEITO", 17, Gui.Accent, TextAnchor.MiddleRight, 2);
                else
                {
                    // A max of 0 shows an empty bar instead of dividing by zero.
                    Gui.Bar(new Rect(r.xMax - 120f, r.center.y - 5f, 106f, 10f), d.max > 0 ? (float)prog / d.max : 0f, c, new Color(0f, 0f, 0f, 0.5f));
                    Gui.Text(new Rect(r.xMax - 120f, r.center.y + 6f, 106f, 18f), prog.ToString("N0") + " / " + d.max.ToString("N0"), 12, Gui.GlassSub, TextAnchor.MiddleCenter, 0);
                }
            }
            // Returns immediately after closing so the Esc check does not run on the same event.
            if (Gui.MenuButton(new Rect(p.center.x - 130f, p.yMax - 64f, 260f, 50f), "FECHAR", "exit")) { achOpen = false; return; }
            Event e = Event.current;
            // The Esc event is consumed so other GUI code in the same pass does not also handle
            // it.
            if (e.type == EventType.KeyDown && e.keyCode == KeyCode.Escape) { e.Use(); achOpen = false; }
        }
    }
}
