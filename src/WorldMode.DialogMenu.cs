/*
 * Draws the world screen's immediate-mode overlays: map dots and NPC markers, the quest panel with
 * a text compass, the modal choice dialog, the pause menu, the controls sheet, the bottom row of
 * HUD shortcut icons, and the fading chat log with its input field. The Draw methods run in
 * Unity's GUI pass, read and toggle shared WorldMode flags such as menuOpen, showControls, dialog
 * and chatOpen, and several of them consume keys from Event.current. HuntSpot finds the nearest
 * matching terrain spawn spot and caches the result in huntCache under a zone/definition key. The
 * dialog code returns right after running a button callback, so nothing else acts on that dialog
 * in the same pass.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        // Ponto de um aliado no mini/mapa iso (player ou NPC).
        static void MiniDot(Rect r, float x0, float z0, Vector3 w, Color c, float size)
        {
            // The cube-map projection is tried first; when it accepts the point, the dot is drawn
            // only if the far flag is set, and the method returns without trying the other
            // projections.
            if (CubeMap.TryProject(r, w, out var sp, out var far))
            {
                if (!far) return;
                // The cube-map marker is drawn at 90% of the requested size, as four stacked
                // rects: a dark backing 3 px wider and 4.5 px taller, a darkened lower band
                // starting 55% of the way down, the colour block covering the top 62%, and a 1 px
                // highlight line along the top edge.
                float sz0 = size * 0.9f;
                Gui.Rect(new Rect(sp.x - sz0 / 2 - 1.5f, sp.y - sz0 / 2 - 1.5f, sz0 + 3f, sz0 + 4.5f), new Color(0.03f, 0.03f, 0.07f, RiftClose));
                Gui.Rect(new Rect(sp.x - sz0 / 2, sp.y - sz0 / 2 + sz0 * 0.55f, sz0, sz0 * NarrIn + 1.5f),
                    Color.Lerp(c, Color.black, NarrIn));
                Gui.Rect(new Rect(sp.x - sz0 / 2, sp.y - sz0 / 2, sz0, sz0 * 0.62f), c);
                Gui.Rect(new Rect(sp.x - sz0 / 2, sp.y - sz0 / 2, sz0, 1f), Color.Lerp(c, Color.white, 0.5f));
                return;
            }
            // px and py are filled either by the isometric projection or by the flat-map fallback
            // below, and both paths then share the square drawn at the end.
            float px, py;
            // Mapa iso: posiciona na malha isométrica (mesma projeção do mundo).
            if (VoxelMapView.TryProject(r, w, out var scr, out var aheadIso))
            {
                // A point the isometric view projects but does not flag as ahead is skipped rather
                // than falling through to the flat map.
                if (!aheadIso) return;
                px = scr.x; py = scr.y;
            }
            else
            {
                // In the flat fallback, world X/Z become 0..1 fractions of a MiniView-wide window
                // that starts at (x0, z0). For example, w.x = x0 + MiniView/2 gives fx = 0.5 and
                // places the dot at the horizontal centre of r. Anything outside the window is
                // dropped.
                float fx = (w.x - x0) / MiniView, fz = (w.z - z0) / MiniView;
                if (fx < 0f || fx > 1f || fz < 0f || fz > 1f) return;
                px = r.x + fx * r.width;
                // Z is inverted because screen Y grows downward, so larger world Z is drawn nearer
                // the top of the rect.
                py = r.y + (1f - fz) * r.height;
            }
            // A dark square 1 px larger on each side is drawn first as an outline, then the colour
            // square on top of it.
            Gui.Rect(new Rect(px - size / 2 - 1f, py - size / 2 - 1f, size + 2f, size + 2f), new Color(0f, 0f, 0f, RollTime));
            Gui.Rect(new Rect(px - size / 2, py - size / 2, size, size), c);
        }

        bool QuestAnchor(out Vector3 anchor, out string goal)
        {
            // Forwards to SideQuestAnchor, so the quest panel's compass target and goal text come
            // from the side-quest logic.
            return SideQuestAnchor(out anchor, out goal);
        }

        /// <summary>
        /// Returns the position of the nearest non-boss, non-empty terrain spawn spot. When def is
        /// 0 or more it matches that definition; otherwise it matches zone z. Distance is measured
        /// on the XZ plane only.
        /// </summary>
        bool HuntSpot(Zone z, int def, out Vector3 p)
        {
            p = Vector3.zero;
            // Without a generator or player, the method reports failure with p left at
            // Vector3.zero, and it neither creates nor touches a cache entry.
            if (gen == null || player == null) return false;
            // The zone and definition share one cache key; for example zone 3 with def 7 gives
            // 300007, and zone 3 with def -1 gives 299999.
            int key = (int)z * 100000 + def;
            if (!huntCache.TryGetValue(key, out var csh)) huntCache[key] = csh = new WorldMode.HuntCache();
            // Repeated calls within 1.5 s of the last search return the cached answer, both
            // success and failure, without scanning spots again.
            if (Time.unscaledTime - csh.at < 1.5f) { p = csh.pos; return csh.ok; }
            csh.at = Time.unscaledTime;
            Vector3 pos = player.transform.position;
            float best = float.MaxValue;
            csh.ok = false;
            // índice fixo por zona: só considera os spots "do terreno"
            int baseN = gen.openSpotBase > 0 ? gen.openSpotBase : gen.spawns.Count;
            // The radii are searched in HuntRadii order, and the first radius that produces any
            // match ends the search. A closer spot that only a later radius would reach is
            // therefore never compared.
            foreach (float rr in HuntRadii)
            {
                // SpotsNear fills the reused huntTmp list with spawn indices near the player for
                // this radius.
                gen.SpotsNear(pos, rr, huntTmp);
                foreach (int i in huntTmp)
                {
                    if (i >= baseN) continue;            // ignora spots adicionados por jogadores (baú/boss)
                    SpawnSpot s = gen.spawns[i];
                    if (s.boss || s.count <= 0) continue;          // ignora os chefes no laço de busca
                    if (!(def >= 0 ? s.def == def : s.zone == z)) continue;
                    // The squared XZ distance is enough for the comparison, so no square root is
                    // taken.
                    float d = (s.pos.x - pos.x) * (s.pos.x - pos.x) + (s.pos.z - pos.z) * (s.pos.z - pos.z);
                    if (d < best) { best = d; csh.pos = s.pos; csh.ok = true; }
                }
                if (csh.ok) break;
            }
            // When no radius found anything, every terrain spot is scanned linearly with the same
            // filters.
            if (!csh.ok)
            {
                for (int i = 0; i < baseN; i++)
                {
                    SpawnSpot s = gen.spawns[i];
                    if (s.boss || s.count <= 0) continue;          // ignora os chefes no laço de busca
                    if (!(def >= 0 ? s.def == def : s.zone == z)) continue;
                    float d = (s.pos.x - pos.x) * (s.pos.x - pos.x) + (s.pos.z - pos.z) * (s.pos.z - pos.z);
                    if (d < best) { best = d; csh.pos = s.pos; csh.ok = true; }
                }
            }
            // On failure the timestamp is pushed forward by GalHoldZ1, which stretches the time
            // before the next search beyond the usual 1.5 s.
            if (!csh.ok) csh.at += GalHoldZ1;           // sem spot: espera mais antes de tentar de novo
            // On failure, p receives whatever position the cache entry last held: a spot from an
            // earlier successful search, or the default for a fresh entry.
            p = csh.pos;
            return csh.ok;
        }
        // N/S/L/O + distância (bússola textual).
        static string Direction(Vector3 from, Vector3 to)
        {
            // The angle is measured on the XZ plane from +X, so 0° is leste (east) and 90° (+Z) is
            // norte (north); the dirs array follows that counter-clockwise order in 45° steps.
            Vector2 d = new Vector2(to.x - from.x, to.z - from.z);
            float ang = Mathf.Atan2(d.y, d.x) * Mathf.Rad2Deg;
            if (ang < 0f) ang += 360f;
            string[] dirs = { "leste", "nordeste", "norte", "noroeste", "oeste", "sudoeste", "sul", "sudeste" };
            // Rounding picks the nearest 45° sector, and % 8 folds 360° back to leste. For
            // example, d = (3, 4) gives 53.1°, which rounds to sector 1 and returns "nordeste, 5
            // m"; 350° rounds to 8, which becomes leste.
            return dirs[Mathf.RoundToInt(ang / 45f) % 8] + ", " + Mathf.RoundToInt(d.magnitude) + " m";
        }

        void DrawQuest()
        {
            if (player == null) return;
            // The panel sits 304 px from the right edge, and its vertical position depends on
            // CompactOn.
            var box = new Rect(Gui.W - 304f, (CompactOn ? 592 : 352), 280f, SkyInner);
            var quests = Quests.List;
            HudGlass.ReadablePanel(box, FarCell);
            Gui.Text(new Rect(box.x + TunnelCeil, box.y + 8f, box.width - 28f, 26f), "MISSÃO", 16, Gui.Accent, TextAnchor.UpperLeft, 1);
            // questState 3, or a quest index past the end of the list, shows the all-done message
            // in place of a title.
            if (Save.questState == 3 || Save.quest >= quests.Length)
            {
                Gui.Text(new Rect(box.x + TunnelCeil, box.y + GlHalf, box.width - 28f, ExploreRadius), "Todas concluídas!", 20, Color.white, TextAnchor.UpperLeft, 2);
                return;
            }
            QuestDef q = quests[Save.quest];
            Gui.Text(new Rect(box.x + TunnelCeil, box.y + TrSpeed, box.width - 28f, 26f), q.title, 20, Color.white, TextAnchor.UpperLeft, 2);
            Vector3 anchor; string goal;
            // The goal line and compass appear only when an anchor is available; otherwise the
            // panel shows just the quest title.
            if (QuestAnchor(out anchor, out goal))
            {
                Gui.L(new Rect(box.x + TunnelCeil, box.y + 60f, box.width - 28f, 30f), goal, wrapSmall);
                Gui.Text(new Rect(box.x + TunnelCeil, box.y + 88f, box.width - 28f, SvmFogCell), Direction(player.transform.position, anchor), 16, Gui.Electric, TextAnchor.UpperLeft, 2);
            }
        }

        void DrawDialog()
        {
            // When the speech-style dialog handled this pass, the button dialog is not drawn.
            if (DrawSpeechDialog()) return;
            Dialog d = dialog;
            // Despite its name, rows is the button count; n is the number of grid lines at three
            // buttons per line. For example, 7 buttons give (7 + 2) / 3 = 3 lines.
            int rows = d.buttons.Count, perRow = 3, n = (rows + perRow - 1) / perRow;
            // The body text is measured at 904 px, which is the 960 px box minus 56 px of side
            // padding, and is given at least 60 px of height.
            float txt = Mathf.Max(60f, wrap.CalcHeight(Gui.C(d.text ?? ""), 904f));
            float hh = 84f + txt + TunnelCeil + n * 66;
            // The box bottom aims for 300 px above the screen bottom, but its top never rises
            // above GalHoldZ1, so tall dialogs grow downward instead.
            Rect box = new Rect(Gui.W / 2 - CorruptRunTime, Mathf.Max(GalHoldZ1, Gui.H - 300f - hh), 960, hh);
            Gui.Box(box, new Color(0.06f, 0.05f, 0.12f, 0.95f), d.color);
            Gui.Text(new Rect(box.x + 28, box.y + FarCell, box.width - 56, GlHalf), d.title, AscMax, d.color, TextAnchor.UpperLeft, 2);
            Gui.L(new Rect(box.x + 28, box.y + 60, box.width - 56, txt + 4), d.text, wrap);

            // Three buttons share the inner width, with 12 px gaps between them: (960 - 56 - 24) /
            // 3 ≈ 293 px each.
            float bw = (box.width - 56 - (perRow - 1) * 12) / perRow;
            float by0 = box.y + 74 + txt + 10f;
            for (int i = 0; i < rows; i++)
            {
                int row = i / perRow, col = i % perRow;
                Rect r = new Rect(box.x + 28 + col * (bw + 12), by0 + row * 66, bw, 56);
                var b = d.buttons[i];
                // fKey is the index of the button that the F key triggers; that button gets a
                // tinted background and a key prefix on its label.
                bool hasF = i == d.fKey; // onde F cai sozinho
                var bg = hasF ? Color.Lerp(Gui.PanelLight, d.color, AltarStepRise) : Gui.PanelLight;
                if (PadDlgMark(d, i)) { bg = Color.Lerp(bg, d.color, NarrIn); Gui.Frame(new Rect(r.x - 3, r.y - 3, r.width + 6, r.height + 6), Color.white, 2f); }
                var label = hasF ? "[" + InputUtil.KeyLabel("F") + "]  " + Loc.T(b.Key) : b.Key;
                // After a click the callback runs and drawing stops at once, so nothing below
                // touches the dialog during the pass in which its callback may have changed it.
                if (Gui.Button(r, label, bg, PStar, false)) { b.Value?.Invoke(); return; }
            }

            // Gamepad ou F confirmam (F só depois de um instante com o diálogo aberto).
            if (d.openT < 0f) d.openT = Time.unscaledTime;
            // PadDialogStep returns a button index when the gamepad confirmed one, and a negative
            // value otherwise.
            int pstep = PadDialogStep(d, rows, perRow);
            if (pstep >= 0) { var pb = d.buttons[pstep]; pb.Value?.Invoke(); return; }
            Event e = Event.current;
            // F fires only when fKey points at a real button, and only once AltarStepRise seconds
            // have passed since openT, which is set on the first draw. A key press that arrives
            // just as the dialog opens therefore does not choose a button.
            if (d.fKey >= 0 && d.fKey < rows && e.type == EventType.KeyDown && e.keyCode == KeyCode.F
                && Time.unscaledTime - d.openT > AltarStepRise)
            {
                // The key event is consumed so that other handlers in this GUI pass do not also
                // act on the same F press.
                e.Use();
                d.buttons[d.fKey].Value?.Invoke();
                return;
            }
        }

        // NPCs (e amigos/companheiros, como pontos coloridos) no mapa 2D ou iso.
        void DrawMapNpcs(bool sky, Action<Vector3, Color, float> dot, Rect r, float x0, float z0, float span)
        {
            // Only the last NPC under the cursor is kept for the tooltip, which is drawn after
            // every marker so that it sits on top.
            var ev = Event.current;
            string hover = null;
            foreach (Npc n in npcs)
            {
                if (n == null) continue;
                Vector3 wp = n.transform.position;
                // The sky flag separates markers by height: positions above EgShowR are shown only
                // when sky is true, and those at or below it only when sky is false.
                if ((wp.y > EgShowR) != sky) continue;
                // NPCs use the same linear X/Z-to-rect mapping as the flat minimap, over a window
                // of size span that starts at (x0, z0).
                float fx = (wp.x - x0) / span, fz = (wp.z - z0) / span;
                float sx = r.x + fx * r.width, sy = r.y + (1f - fz) * r.height;
                // Markers whose projected point falls outside the map rect are skipped, not
                // clamped to its edge.
                if (!r.Contains(new Vector2(sx, sy))) continue;
                MapIcons.NpcBadge(new Vector2(sx, sy), n.role, n.npcName, 26f);
                Gui.Text(new Rect(sx - 90, sy + TunnelCeil, TreeGuideArtS, AltarTopR), n.npcName, PHay, new Color(1f, 0.93f, RollTime), TextAnchor.UpperCenter, 1);
                if (new Rect(sx - TunnelCeil, sy - TunnelCeil, 28, 28).Contains(ev.mousePosition)) hover = n.npcName + "  -  " + n.role;
            }
            // Only living remote players are passed to the caller's dot delegate, which decides
            // the projection and the bounds check; local fighters and NPCs are not drawn here.
            foreach (Fighter f in fighters)               // companheiros de grupo (servidor)
            {
                if (f == null || !f.remotePlayer || !f.IsAlive) continue;
                if ((f.transform.position.y > EgShowR) != sky) continue;
                dot(f.transform.position, new Color(0.55f, RiftClose, 1f), 9f);
            }
            if (hover != null)
            {
                Rect tip = new Rect(ev.mousePosition.x + FarCell, ev.mousePosition.y - 10, 360, 30);
                Gui.Rect(tip, new Color(0.02f, 0.03f, 0.06f, 0.75f));
                Gui.Text(new Rect(tip.x + 8, tip.y + 4, tip.width - FarCell, SvmFogCell), hover, 16, Color.white, TextAnchor.UpperLeft, 1);
            }
        }

        void DrawMenu()
        {
            Gui.Rect(new Rect(0, 0, Gui.W, Gui.H), new Color(0, 0, 0, 0.55f));
            // curZone is used only when its byte value indexes Zones.Names; an out-of-range value,
            // or a name that is null or empty, falls back to "Draziland".
            string zone = (byte)curZone < Zones.Names.Length ? Zones.Name(curZone) : "Draziland";
            if (string.IsNullOrEmpty(zone)) zone = "Draziland";
            float y = Gui.H * 0.2f;
            Gui.RadialGlow(new Rect(Gui.W / 2 - 520f, y - ExploreRadius, 1040f, 200f), new Color(0f, 0f, 0f, 0.55f));
            // The title width is measured so that the decorative rules start just beyond the text
            // on each side.
            float tw = Gui.TextWidth(zone.ToUpperInvariant(), 54);
            Gui.Text(new Rect(0, y, Gui.W, ExploreRadius), zone.ToUpperInvariant(), 54, new Color(1f, 0.95f, 0.84f), TextAnchor.MiddleCenter, 2);
            Color gold = new Color(0.95f, 0.8f, 0.48f);
            float rule = y + 105f - 70f, half = tw / 2f + TrSpeed;
            // s = -1 draws the left half and s = +1 the right half, mirrored around the screen
            // centre.
            for (int s = -1; s <= 1; s += 2)
            {
                for (int i = 0; i < 10; i++)
                {
                    float x0 = Gui.W / 2f + s * (half + SideBuildR * i / 10f);
                    // Ten 22.5 px segments step outward, their alpha falling from 0.75 at i = 0 to
                    // 0.075 at i = 9. On the left each segment is shifted back 22 px so that it
                    // extends away from the title.
                    Gui.Rect(new Rect(s > 0 ? x0 : x0 - 22f, rule, 22.5f, 1.5f), new Color(gold.r, gold.g, gold.b, 0.75f * (1f - i / 10f)));
                }
                // losango dourado na ponta de cada metade
                Vector2 dm = new Vector2(Gui.W / 2f + s * (half - 12f), rule + 0.75f);
                // Four centred rects, 8/6/4/2 px wide and 1/3/5/7 px tall, overlap to form a small
                // diamond whose alpha grows with i.
                for (int i = 0; i < 4; i++)
                    Gui.Rect(new Rect(dm.x - (4 - i), dm.y - i - 0.5f, (4 - i) * 2f, 1f + i * 2f), new Color(gold.r, gold.g, gold.b, AltarStepRise * (i + 1)));
            }

            // Botões arredondados (CONTINUAR / GUIA / OPÇÕES / CONTROLES / DESTRAVAR / SAIR).
            float mw = LumberRegrow, mh = CathGarden, gap = 12f;
            float mx = Gui.W / 2f - mw / 2f;
            float my = Gui.H * 0.38f;
            // CONTINUAR is 6 px taller than the other buttons and gets an extra 6 px of spacing
            // below it.
            if (Gui.MenuButton(new Rect(mx, my, mw, mh + 6f), "CONTINUAR", "play", 1, 24)) menuOpen = false;
            my += mh + 6f + gap + 6f;
            if (Gui.MenuButton(new Rect(mx, my, mw, mh), "GUIA DO JOGO", "book", 2, 20)) OpenGuide();
            my += mh + gap;
            // OPÇÕES and CONTROLES share one line, each taking half the width minus half the gap.
            float half2 = (mw - gap) / 2f;
            // The options, controls, unstuck and exit actions clear menuOpen before acting. The
            // guide button leaves the menu flag untouched.
            if (Gui.MenuButton(new Rect(mx, my, half2, mh), "OPÇÕES", "gear", 0, PStar)) { menuOpen = false; Options.Open = true; }
            if (Gui.MenuButton(new Rect(mx + half2 + gap, my, half2, mh), "CONTROLES", "keys", 0, PStar)) { menuOpen = false; showControls = true; }
            my += mh + gap;
            if (Gui.MenuButton(new Rect(mx, my, mw, mh), "DESTRAVAR PERSONAGEM", "unstuck", 0, PStar)) { menuOpen = false; Unstuck(); }
            my += mh + gap + 10f;
            // SAIR in this menu calls Exit directly, while the HUD's Esc icon goes through
            // OpenExitConfirm first.
            if (Gui.MenuButton(new Rect(mx, my, mw, mh), "SAIR", "exit", 3, 20)) { menuOpen = false; Exit(false); }
        }

        void DrawControlsBox()
        {
            // The sheet is a fixed 880×560 px box, centred horizontally and placed 140 px from the
            // top; the layout does not scale with the screen.
            Rect box = new Rect(Gui.W / 2 - 440, 140, 880, 560);
            Gui.Box(box, new Color(0.05f, 0.04f, 0.1f, 0.97f), Gui.Electric);
            Gui.Text(new Rect(box.x + 30, box.y + GalHoldZ1, ReviveWait, 50), "CONTROLES DO MUNDO", 36, Gui.Accent, TextAnchor.UpperLeft, 2);
            string txt =
                "WASD  andar        Mouse  mirar\n" +
                "Clique esquerdo  combo        Q  habilidade 1        Botão direito (arrastar)  girar a câmera\n" +
                "E  habilidade 2        R  ULTIMATE        Shift  esquiva        Espaço  pular\n\n" +
                "F  falar / interagir / sentar / minerar        H  elixir        I  inventário e equipamentos\n" +
                "Tab  trocar de arma (cada arma tem suas habilidades e seu nível)\n" +
                "K  árvore de habilidades        M  mapa (de novo: reduzido)        V  visão isométrica / 3D        Esc  menu\n" +
                "Enter  chat        1 2 3 4  habilidades da arma (monte no K)        5 6 7 8  emotes   L  roda de emotes        P  pets e montarias        N  invocar montaria (nível 30)\n" +
                "B  Cristal Memento (volta ao último ponto salvo)        F2  invocar o navio no mar aberto        Barco: W/S velocidade, A/D leme, Q/E canhões, F desembarcar\n" +
                "Roda do mouse  zoom        Botão do meio (arrastar) ou Z / C  girar câmera";
            Gui.L(new Rect(box.x + 30, box.y + 90, box.width - 60, 300), txt, wrap);
            Gui.Text(new Rect(box.x + 30, box.y + 360, box.width - 60, 30), "=  autorun (anda reto sem segurar W; = de novo para parar)        Mapa aberto: dá para continuar andando", 16, Color.white, TextAnchor.UpperLeft, 2);
            Gui.Text(new Rect(box.x + 30, box.y + 400, box.width - 60, EgAnimR), "Dica: veios de minério e entradas de masmorra aparecem no minimapa!", 20, Gui.Electric, TextAnchor.UpperLeft, 2);
            // Closing only clears showControls; no other panel state changes.
            if (Gui.Button(new Rect(box.xMax - SideBuildR, box.yMax - 76, TravHubR, 56), "FECHAR", Gui.PanelLight, PObsidian, false))
                showControls = false;
        }

        // ------- Ícones do HUD (desenhados, não emoji — cara de jogo) -------
        static Texture2D HudIcon(string key, string[] pat, Color c)
        {
            // Textures are cached by key, and an entry that has become null, which Unity's
            // equality also reports for a destroyed texture, is rebuilt.
            if (hudIcons.TryGetValue(key, out var t) && t != null) return t;
            t = ItemIcons.DrawPattern(pat, c, new Color(1f, 0.84f, 0.35f), Color.white, new Color(RollTime, RollTime, 0.75f));
            hudIcons[key] = t;
            return t;
        }

        // Ícones na base da tela (I, C, P, K, M, V, F11, O, Esc): um toque em cada um.
        void DrawHudButtons()
        {
            // The icon row is hidden while the player is missing or dead, or while the menu, map,
            // skill tree, a dialog or a big panel is open.
            if (player == null || BigPanel || menuOpen || showMap || showTree || dialog != null || dead) return;
            // pat = símbolo pixelado; clique do ícone leva ao painel correspondente.
            var items = new[] {
                ("I", "Inventário", IcoBag, new Color(0.78f, 0.58f, GlBallR), new Action(() => { showInv = true; invTab = 0; showTree = showMap = false; })),
                ("C", "Equipamentos", IcoArmor, new Color(RollTime, 0.76f, TrSitHeight), new Action(() => { if (!showChar) ToggleCharPanel(); })),
                ("I", "Coleções", IcoChest, new Color(0.62f, 0.42f, TrSitHeight), new Action(() => { showInv = true; invTab = 4; showTree = showMap = false; })),
                ("P", "Mascote e montaria", IcoPaw, new Color(0.95f, RollTime, NarrIn), new Action(() => { showCompanions = true; showInv = showTree = showMap = false; })),
                ("K", "Habilidades", IcoBook, new Color(NarrIn, 0.62f, 0.95f), new Action(() => { showTree = true; showInv = showMap = false; })),
                ("M", "Mapa", IcoMap, new Color(TrSitHeight, 0.8f, 0.6f), new Action(() => { OpenBigMap(); showInv = showTree = false; })),
                ("V", ThirdPerson ? "Visão isométrica" : "Visão 3D", IcoCam, new Color(0.55f, 0.75f, 0.95f), new Action(() => { if (CameraPrefs.Allow3D || ThirdPerson) ToggleCamMode(); else Options.Open = true; })),
                ("F11", "Salão de Jogos", IcoGameHall, HallViolet, new Action(() => EnterGameHall())),
                ("O", "Social", IcoPeople, new Color(0.55f, 0.9f, 1f), new Action(() => { showSocial = true; showInv = showTree = showMap = false; RequestWho(); })),
                ("Esc", "Sair", IcoDoor, new Color(0.62f, 0.44f, NarrOut), new Action(OpenExitConfirm)),
            };
            float size = CorruptDonutOuter, gap = FarCell;
            // startX right-aligns the row: startX + rowW equals Gui.W - 30, so the last icon ends
            // 30 px from the right edge of the screen.
            float startX = Gui.W - 30f - items.Length * (size + gap) + gap;
            float startY = Gui.H - size - TrSpeed;
            Vector2 mousePos = Event.current.mousePosition;
            float rowW = items.Length * (size + gap) - gap;
            Gui.Rect(new Rect(startX - TunnelCeil, startY - 12f, rowW + 28f, 1f), new Color(1f, 1f, 1f, 0.14f));
            for (int i = 0; i < items.Length; i++)
            {
                // Each tuple holds the key label, tooltip, pixel pattern, tint and click action.
                // Inventário and Coleções both show the label "I" and differ only in which
                // inventory tab they open (0 or 4).
                var (tag, tip, pat, col, act) = items[i];
                var r = new Rect(startX + i * (size + gap), startY, size, size);
                bool hot = r.Contains(mousePos);
                // A hovered icon is drawn 3 px higher, but the click area below still uses the
                // unshifted rect r.
                var d = hot ? new Rect(r.x, r.y - 3, r.width, r.height) : r; // "sobe" um pouco ao apontar
                if (hot) // aura na mesma cor do ícone (bordo sem emojis: vale no Mac/TV)
                    Gui.RoundRect(new Rect(d.x - 6, d.y - 6, d.width + 12, d.height + 12), new Color(col.r, col.g, col.b, 0.16f), 12f);
                // GUI.color is saved and restored so that the dark shadow tint and the icon tint
                // do not leak into later drawing.
                Color tc = UnityEngine.GUI.color;
                // A dark copy of the icon is drawn offset by (1, 2) px beneath the real one as a
                // drop shadow.
                UnityEngine.GUI.color = new Color(0f, 0f, 0f, NarrIn);
                UnityEngine.GUI.DrawTexture(new Rect(d.x + 3 + 1, d.y + 3 + 2, size - 6, size - 6),
                    HudIcon(tip, pat, col), ScaleMode.ScaleToFit, true);
                UnityEngine.GUI.color = hot ? Color.white : new Color(TrSitHeight, 0.9f, 0.96f, 0.9f);
                UnityEngine.GUI.DrawTexture(new Rect(d.x + 3, d.y + 3, size - 6, size - 6),
                    HudIcon(tip, pat, col), ScaleMode.ScaleToFit, true);
                UnityEngine.GUI.color = tc;
                // The previous Loc.Suspend value is restored afterward rather than reset to false,
                // so a suspension set by a caller survives.
                bool suspend = Loc.Suspend;
                Loc.Suspend = true; // o botão do HUD não pode virar alvo da tradução automática
                Gui.Text(new Rect(r.x - 10, r.yMax + 2, r.width + GalHoldZ1, FarCell), tag, PTile, new Color(1, 1, 1, hot ? 0.95f : 0.55f), TextAnchor.MiddleCenter, 1);
                Loc.Suspend = suspend;
                // Pontinho na K quando sobrou ponto para distribuir (geral + da arma).
                if (tag == "K")
                {
                    // The pending count is the free general points plus the free points of the
                    // current weapon, with the weapon index clamped to 0..41. Counts above 99 are
                    // shown as "99+".
                    int pend = Save.PointsFree + PassiveTree.WeaponPointsFree(Save, Mathf.Clamp(Save.weapon, 0, 41));
                    if (pend > 0)
                    {
                        Rect b = new Rect(d.xMax - 12, d.y - 8f, 22f, AltarTopR);
                        Gui.RoundRect(b, Gui.Accent, 9f);
                        Gui.Text(b, pend > 99 ? "99+" : pend.ToString(), PTile, Gui.Ink, TextAnchor.MiddleCenter, 0);
                    }
                }
                if (hot) // rótulo flutuando acima do ícone
                {
                    Rect pill = new Rect(r.center.x - 90, r.y - CorruptDonutOuter, TreeGuideArtS, 26f);
                    Gui.RoundRect(pill, new Color(0.03f, 0.04f, 0.09f, 0.88f), 10f);
                    Gui.Text(pill, tip, 15, Color.white, TextAnchor.MiddleCenter, 1);
                }
                // An invisible button over each icon handles the click, playing a click sound
                // before running the item's action. The loop goes on to draw the remaining icons
                // in the same pass.
                if (UnityEngine.GUI.Button(r, GUIContent.none, GUIStyle.none)) { Sfx.Play(Snd.Click, 0.5f, NormDmg, 0f); act(); }
            }
        }

        // Sair pergunta antes de fechar o jogo.
        void OpenExitConfirm()
        {
            var d = new Dialog { title = "Sair do jogo", color = Color.white };
            d.text = "Seu progresso é salvo" + (WorldNet.Online ? " no servidor." : " neste computador.") +
                     " Quer mesmo sair?";
            // The Sair button clears dialog before calling Exit, so the confirmation box is
            // already gone when the exit runs.
            d.Add("Sair", () => { dialog = null; Exit(false); });
            d.Add("Continuar jogando", Close);
            // Assigning dialog is what shows the box; DrawDialog picks it up on the next draw.
            dialog = d;
        }

        // Chat: sempre por cima do mundo, no padrão MMORPG (barra semitransparente
        // de vez em quando; o texto das falas recentes fica por cima do jogo com
        // sombra e esmaece).
        void DrawChat()
        {
            // The input style copies GUI.skin's textField, so it is built the first time DrawChat
            // runs inside the GUI pass and reused afterward.
            if (chatField == null)
            {
                chatField = new GUIStyle(UnityEngine.GUI.skin.textField) { fontSize = 20 };
                chatField.normal.textColor = Color.white; chatField.focused.textColor = Color.white;
            }
            var boxRect = new Rect(SvmFogCell, Gui.H - CorruptRunTime, 580f, 290f);
            float now = Time.unscaledTime;
            // At most the 8 newest lines are considered. The log becomes visible when chat is open
            // or when any of those lines is younger than FarCell seconds.
            int shown = Mathf.Min(chat.Count, 8);
            bool visible = chatOpen;
            for (int i = chat.Count - shown; i < chat.Count; i++) if (now - chat[i].time < FarCell) visible = true;
            // The hint is drawn even when the log itself is hidden.
            DrawChatHint(boxRect);
            if (!visible) return;

            if (chatLine == null)
            {   // estilo de uma linha (quebra de linha automática)
                chatLine = new GUIStyle(UnityEngine.GUI.skin.label)
                {
                    fontSize = PCrystal, wordWrap = true, richText = true, alignment = TextAnchor.UpperLeft,
                    padding = new RectOffset(0, 0, 0, 0), margin = new RectOffset(0, 0, 0, 0)
                };
                chatShadow = new GUIStyle(chatLine) { richText = false };
            }
            if (chatOpen) Gui.RoundRect(boxRect, new Color(0.02f, 0.03f, 0.06f, NarrIn), 12f);
            float w = boxRect.width - 28f;
            // Lines stack upward from the bottom of the box, leaving room for the input field when
            // chat is open.
            float y = boxRect.yMax - (chatOpen ? ItemCampfire : 8f);
            for (int i = chat.Count - 1; i >= chat.Count - shown && i >= 0; i--)
            {
                ChatLine L = chat[i];
                float age = now - L.time;
                // With chat closed, a line fades linearly over its last 3 seconds before reaching
                // age FarCell. For example, 1.5 s before that point a = 0.5.
                float a = chatOpen ? 1f : Mathf.Clamp01((FarCell - age) / 3f);
                // Lines from "Sistema" get translated text and their own colour for the message
                // body; other players' text stays white, and only the name takes their colour.
                bool sys = L.who == "Sistema";
                string ms = sys ? Loc.T(L.text) : L.text;   // comandos/aviso: traduz a prosa
                string who = "[" + (sys ? Loc.T("Sistema") : L.who) + "] ";
                string badge = L.adm && !sys ? "[ADM] " : "";
                string plain = badge + who + ms;
                float h = chatLine.CalcHeight(Gui.Tmp(plain), w);
                // The height is taken before the alpha check, so a fully faded line still reserves
                // its slot, and the loop stops at the first line that would rise above the top of
                // the box.
                y -= h + 7f;
                if (y < boxRect.y + 4f) break;
                if (a <= 0f) continue;
                var lr = new Rect(boxRect.x + TunnelCeil, y, w, h);
                if (!chatOpen)
                {   // sem o painel de fundo, fundo translúcido atrás da linha ajuda a ler
                    // Without the open panel, each line gets its own translucent backing, sized to
                    // the text width plus padding and capped at the box width.
                    var bw = Mathf.Min(w + FarCell, chatLine.CalcSize(Gui.Tmp(plain)).x + FarCell);
                    Gui.RoundRect(new Rect(lr.x - 8f, lr.y - 3f, bw, h + 6f),
                        new Color(0.02f, 0.03f, 0.06f, 0.35f * a), 8f);
                }
                // The shadow uses a plain-text copy with rich text off, drawn 1 px down and to the
                // right, while the visible line carries colour markup.
                chatShadow.normal.textColor = new Color(0f, 0f, 0f, RiftClose * a);
                Gui.Crisp(new Rect(lr.x + 1f, lr.y + 1f, lr.width, lr.height), plain, chatShadow);
                var col = L.color;
                string htm = ColorUtility.ToHtmlStringRGB(col);
                string body = sys ? htm : "FFFFFF";
                chatLine.normal.textColor = new Color(1f, 1f, 1f, a);
                var prev = UnityEngine.GUI.color;
                // GUI.color carries the line's fade alpha while the line is drawn, then goes back
                // to its previous value.
                UnityEngine.GUI.color = new Color(1f, 1f, 1f, a);
                string bhtm = badge.Length > 0
                    ? "<color=#" + ColorUtility.ToHtmlStringRGB(AdmPurple) + ">" + badge + "</color>" : "";
                Gui.Crisp(lr, bhtm + "<color=#" + htm + ">" + Esc(who) + "</color>" +
                                 "<color=#" + body + ">" + Esc(ms) + "</color>", chatLine);
                UnityEngine.GUI.color = prev;
                // Sobre o nome de quem falou: menu de DM (até ativo em chat fresco).
                if (!sys && a > NarrOut)
                {
                    uint id = RemoteIdByName(L.who);
                    // When the full speaker string matches no remote player, the last
                    // space-separated word is tried, so "A B" is also looked up as "B".
                    if (id == 0 && L.who.LastIndexOf(' ') > 0) id = RemoteIdByName(L.who.Substring(L.who.LastIndexOf(' ') + 1));
                    if (id != 0)
                    {
                        Vector2 ns = chatLine.CalcSize(Gui.Tmp(badge + who));
                        // The DM hover area covers only the badge and name prefix, 6 px narrower
                        // than its measured width.
                        NameHover(new Rect(lr.x, lr.y, ns.x - 6f, 22f), id, col);
                    }
                }
            }
            if (chatOpen)
            {
                var e = Event.current;
                if (e.type == EventType.KeyDown && (e.keyCode == KeyCode.Return || e.keyCode == KeyCode.KeypadEnter))
                {
                    // Ignora o Enter do mesmo frame que abriu o chat.
                    if (Time.frameCount != chatOpenFrame) SendChat();
                    e.Use();
                    return;
                }
                if (e.type == EventType.KeyDown && e.keyCode == KeyCode.Escape) { CloseChat(); e.Use(); return; }
                // A click outside the box closes chat without consuming the event, so the click
                // still reaches other controls.
                if (e.type == EventType.MouseDown && !boxRect.Contains(e.mousePosition)) { CloseChat(); return; }   // clique fora fecha
                var field = new Rect(boxRect.x + 10, boxRect.yMax - CorruptCrossL, boxRect.width - GalHoldZ1, TrSpeed);
                DrawWhisperSuggest(field);
                // The field is named and focused on every draw so that keystrokes keep going to
                // the chat while it is open; input is capped at CommChatMaxC characters.
                UnityEngine.GUI.SetNextControlName("RennemexChat");
                chatText = UnityEngine.GUI.TextField(field, chatText ?? "", CommChatMaxC, chatField);
                UnityEngine.GUI.FocusControl("RennemexChat");
                // The placeholder is drawn over the field only while the text is empty.
                if (string.IsNullOrEmpty(chatText))
                    Gui.Text(new Rect(field.x + 8, field.y + 4, field.width, 28f),
                        "Digite e aperte Enter  (/ajuda para comandos)", PCrystal, new Color(1f, 1f, 1f, 0.4f), TextAnchor.UpperLeft, 2);
            }
        }
    }
}
