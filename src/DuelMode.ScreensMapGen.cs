/*
 * Draws the duel mode's immediate-mode screens (countdown, controls hint, scoreboard, weapon
 * choice, pause menu, waiting and results screens) and builds the static geometry of the two
 * arenas. For a map, BuildMap resets shared state and runs one builder, which places boxes through
 * the VB/SB helpers. Those helpers append box faces into meshes grouped by 24-unit ground cells,
 * and the SB variants also add colliders that widen mapMin/mapMax. Each cell then becomes one mesh
 * object, the bounds give the map centre and fall-death height, and navigation building starts.
 * The MapRay/MapSphere/LineClear queries then test against map colliders only, ignoring triggers,
 * character controllers and capsules.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public partial class DuelMode : MonoBehaviour, IHallMode
    {
        void DrawCountdown(float left)
        {
            // Only whole seconds 1 to 9 are shown. The fractional part drives a shrinking pulse.
            // For left = 2.7, n = 3 and f = 0.7, so the digit is drawn at size 101. At left = 2.0
            // it is drawn at size 80.
            int n = Mathf.CeilToInt(left);
            if (n <= 0 || n > 9) { return; }
            float f = left - Mathf.Floor(left);
            Gui.Text(new Rect(0, Gui.H * 0.36f, Gui.W, 120), n.ToString(), Mathf.RoundToInt(80 + 30 * f), Gui.Accent, TextAnchor.MiddleCenter, 4);
        }

        void DrawControlsHint()
        {
            Rect r = new Rect(Gui.W * 0.5f - 330f, Gui.H - 150f, 660f, 54f);
            Gui.RoundRect(r, new Color(0.04f, 0.04f, 0.09f, 0.55f), 12f);
            // The hint text depends on whether a gamepad is currently the active input.
            string s = InputUtil.PadActive
                ? "X pula (2x no ar)  •  Círculo investida  •  R2 ataca/atira  •  L2 defende  •  Triângulo troca a arma"
                : "Espaço pula (2x no ar, rente à parede corre nela)  •  2 toques em W/A/S/D: investida  •  clique: ataca/atira  •  direito: defende  •  Q: troca";
            Gui.ParaFit(new Rect(r.x + 14, r.y + 6, r.width - 28, r.height - 12), s, 14, HudWhite, TextAnchor.MiddleCenter);
        }

        void DrawBoard(bool results)
        {
            // Sorts a copy so the order of the duelists collection itself is left unchanged.
            List<Duelist> list = new List<Duelist>(duelists);
            list.Sort((a, b) =>
            {
                // With teams, rows are grouped by ascending team number first. Within a group,
                // rows are ordered by round wins when game == 2 and by kills otherwise, highest
                // first. Equal counts fall back to higher score first.
                if (Teams && a.team != b.team) { return a.team.CompareTo(b.team); }
                int ka = game == 2 ? a.roundWins : a.kills;
                int kb = game == 2 ? b.roundWins : b.kills;
                if (ka == kb) { return b.score.CompareTo(a.score); }
                return kb.CompareTo(ka);
            });
            float rowH = 34f;
            float boardW = 640f;
            // The height covers the header, one row each and a 30-pixel team title per team. For
            // example, 4 duelists with teamCount 2 give 60 + 136 + 60 = 256.
            float boardH = 60f + list.Count * rowH + (Teams ? 30f * teamCount : 0f);
            // On the results screen the board sits at a fixed y so it clears the title and
            // highlight line that DrawResults draws above it.
            Rect board = new Rect(Gui.W * 0.5f - boardW * 0.5f, results ? 190f : Gui.H * 0.5f - boardH * 0.5f, boardW, boardH);
            Gui.GlassPanel(board, 18);
            float y = board.y + 16;
            string kTitle = game == 2 ? "Rodadas" : "Abates";
            Gui.Text(new Rect(board.x + 24, y, 260, LvR), "Duelista", 14, HudDim, TextAnchor.UpperLeft);
            Gui.Text(new Rect(board.x + 300, y, 90, LvR), kTitle, 14, HudDim, TextAnchor.UpperCenter);
            Gui.Text(new Rect(board.x + 390, y, 80, LvR), "Quedas", 14, HudDim, TextAnchor.UpperCenter);
            Gui.Text(new Rect(board.x + 470, y, 80, LvR), "Ajudas", 14, HudDim, TextAnchor.UpperCenter);
            Gui.Text(new Rect(board.x + 550, y, 70, LvR), "Pontos", 14, HudDim, TextAnchor.UpperCenter);
            y += 32f;
            // Starts at a value no team uses, so the first row always emits a team title.
            int lastTeam = -9;

            foreach (Duelist d in list)
            {
                if (Teams && d.team != lastTeam)
                {
                    lastTeam = d.team;
                    // The clamp keeps the index within the four-entry team name, score and colour
                    // arrays.
                    int ti = Mathf.Clamp(d.team, 0, 3);
                    Gui.Text(new Rect(board.x + 24, y + 2, 400, 24), teamNames[ti] + "  —  " + teamScore[ti], 16,
                        teamColors[ti], TextAnchor.UpperLeft);
                    y += 30f;
                }
                Rect row = new Rect(board.x + 12, y, board.width - 24, rowH - 4);
                if (d == me)
                {
                    Gui.RoundRect(row, new Color(1f, 0.82f, 0.3f, 0.14f), 8);
                }
                Gui.RoundRect(new Rect(row.x + 8, row.y + 8, 14, 14), d.color, 7);
                Gui.Text(new Rect(row.x + 30, row.y, 250, row.height), d.name + (d.bot ? "  (robô)" : ""), 16,
                    d.alive || st == St.Results ? HudWhite : HudDim, TextAnchor.MiddleLeft);
                Gui.Text(new Rect(board.x + 300, row.y, 90, row.height),
                    (game == 2 ? d.roundWins : d.kills).ToString(), 16, HudWhite, TextAnchor.MiddleCenter);
                Gui.Text(new Rect(board.x + 390, row.y, 80, row.height), d.deaths.ToString(), 16, HudWhite, TextAnchor.MiddleCenter);
                Gui.Text(new Rect(board.x + 470, row.y, 80, row.height), d.assists.ToString(), 16, HudWhite, TextAnchor.MiddleCenter);
                Gui.Text(new Rect(board.x + 550, row.y, 70, row.height), d.score.ToString(), 16, Gui.Accent, TextAnchor.MiddleCenter);
                y += rowH;
            }
        }

        void DrawLoadout()
        {
            Gui.Rect(new Rect(0, 0, Gui.W, Gui.H), new Color(0, 0, 0, 0.4f));
            Rect p = new Rect(Gui.W * 0.5f - 340f, Gui.H * 0.5f - 190f, 680f, 380f);
            Gui.GlassPanel(p, LvR);
            Gui.Text(new Rect(p.x, p.y + 18f, p.width, 34f), "ARMA BRANCA", 26, Gui.Accent, TextAnchor.MiddleCenter, 2);
            string[] desc = {
                "3 golpes largos e pesados. O terceiro (de cima para baixo) lança o inimigo para o alto.",
                "4 golpes muito rápidos e curtos. O último é um giro que empurra quem estiver em volta." };
            for (int i = 0; i < 2; i++)
            {
                Rect card = new Rect(p.x + 30f + i * 315f, p.y + 76f, 305f, 210f);
                // The highlighted card follows the pending choice first, then the local duelist's
                // current weapon, then the saved preference. The pause menu uses the same order.
                bool sel = (pendingMelee >= 0 ? pendingMelee : (me != null ? me.melee : prefMelee)) == i;
                Gui.RoundRect(card, sel ? new Color(1f, 0.82f, 0.3f, 0.16f) : new Color(1, 1, 1, 0.06f), 14);
                if (sel) { Gui.RoundFrame(card, Gui.Accent, 2, 14); }
                Gui.Text(new Rect(card.x, card.y + 14f, card.width, 30f), WeaponNames[i], 22, sel ? Gui.Accent : HudWhite, TextAnchor.MiddleCenter, 2);
                Gui.ParaFit(new Rect(card.x + 18f, card.y + 56f, card.width - 36f, 90f), desc[i], 15, HudWhite, TextAnchor.UpperCenter);
                if (Gui.Button(new Rect(card.x + 40f, card.yMax - 58f, card.width - 80f, 44f), sel ? "Escolhida" : "Escolher",
                    sel ? new Color(0.3f, 0.32f, 0.4f) : Gui.Accent, 18))
                {
                    // SetMelee handles the change. This screen only redraws with the new selection
                    // on the next frame.
                    SetMelee(i);
                }
            }
            if (Gui.Button(new Rect(p.x + p.width * 0.5f - 120f, p.yMax - 66f, 240f, 48f), "Fechar", new Color(0.3f, 0.32f, 0.4f), 18))
            {
                loadoutOpen = false;
            }
        }

        // barra arrastável; devolve o novo valor (id evita confundir controles)
        float Slider(int id, Rect r, float v, float min, float max)
        {
            // Drag state lives in the shared dragSlider field. The id tells which slider owns the
            // drag, and -1 means none.
            Event e = Event.current;
            Gui.RoundRect(new Rect(r.x, r.y + r.height * 0.5f - 3, r.width, 6), new Color(0f, 0f, 0f, 0.45f), 3f);
            float t = Mathf.InverseLerp(min, max, v);
            Gui.RoundRect(new Rect(r.x, r.y + r.height * 0.5f - 3, r.width * t, 6), Gui.Accent, 3f);
            Gui.RoundRect(new Rect(r.x + r.width * t - 9, r.y + r.height * 0.5f - 9, 18, 18), Color.white, 9f);
            // A press inside the track claims the drag and consumes the event so other controls
            // under the mouse do not react to it.
            if (e.type == EventType.MouseDown && r.Contains(e.mousePosition)) { dragSlider = id; e.Use(); }
            // Release ends the drag wherever the mouse is and saves the preferences once, not on
            // every move.
            if (e.type == EventType.MouseUp && dragSlider == id) { dragSlider = -1; SavePrefs(); }
            if (dragSlider == id && (e.type == EventType.Repaint || e.type == EventType.MouseDown || e.type == EventType.MouseDrag))
            {
                // While dragging, the value tracks the mouse x, clamped to the track. For a track
                // at x = 100 with width 520 and the mouse at 360, t = 0.5, so a 0.2–3 range gives
                // 1.6.
                v = Mathf.Lerp(min, max, Mathf.Clamp01((e.mousePosition.x - r.x) / r.width));
            }
            return v;
        }

        void DrawPause()
        {
            Gui.Rect(new Rect(0, 0, Gui.W, Gui.H), new Color(0, 0, 0, 0.45f));
            Rect panel = new Rect(Gui.W * 0.5f - 300f, Gui.H * 0.5f - 300f, 600f, 600f);
            Gui.GlassPanel(panel, LvR);
            // With networking on, the title notes that the match keeps running behind this menu.
            Gui.Text(new Rect(panel.x, panel.y + 18f, panel.width, 36f), NetOn ? "MENU (a partida continua)" : "PAUSA", 26, Gui.Accent,
                TextAnchor.MiddleCenter, 2);
            const int lbl = 16;
            float y = panel.y + 80f;
            Gui.Text(new Rect(panel.x + 40f, y, 300f, 22f), "Sensibilidade da mira", lbl, HudWhite, TextAnchor.UpperLeft);
            Gui.Text(new Rect(panel.xMax - 140f, y, 100f, 22f), sens.ToString("0.00"), lbl, Gui.Accent, TextAnchor.UpperRight);
            // The slider's return value is written straight back, so sens changes live during the
            // drag.
            sens = Slider(0, new Rect(panel.x + 40f, y + 26f, panel.width - 80f, 26f), sens, 0.2f, 3f);
            y += 70f;
            Gui.Text(new Rect(panel.x + 40f, y, 300f, 22f), "Campo de visão", lbl, HudWhite, TextAnchor.UpperLeft);
            Gui.Text(new Rect(panel.xMax - 140f, y, 100f, 22f), Mathf.RoundToInt(fovPref) + "°", lbl, Gui.Accent, TextAnchor.UpperRight);
            fovPref = Slider(1, new Rect(panel.x + 40f, y + 26f, panel.width - 80f, 26f), fovPref, 60f, 95f);
            y += 70f;
            if (Gui.Button(new Rect(panel.x + 40f, y, panel.width - 80f, 48f), invertY ? "Inverter eixo vertical: SIM" : "Inverter eixo vertical: NÃO",
                new Color(0.3f, 0.32f, 0.4f), 18))
            {
                invertY = !invertY;
                SavePrefs();
            }
            y += 60f;
            int cM = pendingMelee >= 0 ? pendingMelee : (me != null ? me.melee : prefMelee);
            if (Gui.Button(new Rect(panel.x + 40f, y, panel.width - 80f, 48f), "Arma branca: " + WeaponNames[cM], new Color(0.3f, 0.32f, 0.4f), 18))
            {
                // 1 - cM toggles between the two weapon indices 0 and 1.
                SetMelee(1 - cM);
            }
            y += 60f;
            if (Gui.Button(new Rect(panel.x + 40f, y, panel.width - 80f, 52f), "Continuar", Gui.Accent, 20))
            {
                paused = false;
                SavePrefs();
            }
            y += 64f;
            // The leave label depends on context: outside the hall it is plain exit, offline in
            // the hall it returns to the hall, the host ends the match for the room, and a client
            // leaves only itself. All four cases lead to LeaveMatch.
            string zap = !hallMode ? "Sair" : !NetOn ? "Voltar ao salão" : NetHost ? "Encerrar e voltar à sala" : "Sair da partida";
            if (Gui.Button(new Rect(panel.x + 40f, y, panel.width - 80f, 48f), zap, new Color(0.85f, 0.25f, 0.25f), 18))
            {
                paused = false;
                SavePrefs();
                LeaveMatch();
            }
            y += 60f;
            Gui.ParaFit(new Rect(panel.x + 30f, y, panel.width - 60f, panel.yMax - y - 10f),
                "Dica: atire e troque na hora para a arma branca (Q ou 1) — o tiro é cancelado e o corte sai na mesma hora.",
                13, HudDim, TextAnchor.UpperCenter);
        }

        void DrawWaiting()
        {
            Rect p = new Rect(Gui.W * 0.5f - 280f, Gui.H * 0.5f - 70f, 560f, 140f);
            Gui.GlassPanel(p, 20);
            Gui.Text(new Rect(p.x, p.y + 22f, p.width, 36f), DisplayName.ToUpperInvariant(), 28, Gui.Accent,
                TextAnchor.MiddleCenter, 2);
            // Unscaled time keeps the trailing dots cycling from 0 to 3, two steps per second,
            // even when the time scale is changed.
            int dots = Mathf.FloorToInt(Time.unscaledTime * 2) % 4;
            Gui.Text(new Rect(p.x, p.y + 76f, p.width, 26f), (string.IsNullOrEmpty(netStatus) ? "Preparando..." : netStatus) + new string('.', dots), 16, HudWhite, TextAnchor.MiddleCenter);
        }

        void DrawMiniEnd()
        {
            Gui.Text(new Rect(0, Gui.H * 0.30f, Gui.W, 70), "FIM DO DUELO!", 52, Gui.Accent, TextAnchor.MiddleCenter, 4);
        }

        void DrawResults()
        {
            Gui.Rect(new Rect(0, 0, Gui.W, Gui.H), new Color(0, 0, 0, 0.35f));
            string title;
            Color titleCol;
            if (Teams)
            {
                // A negative winnerTeam means no team won, which is shown as a draw.
                if (winnerTeam < 0) { title = "EMPATE"; titleCol = HudWhite; }
                else if (me != null && me.team == winnerTeam) { title = "VITÓRIA!"; titleCol = teamColors[winnerTeam]; }
                else { title = teamNames[Mathf.Clamp(winnerTeam, 0, 3)].ToUpperInvariant() + " VENCE"; titleCol = teamColors[Mathf.Clamp(winnerTeam, 0, 3)]; }
            }
            else
            {
                // Without teams, the winner is looked up by seat. A missing duelist produces a
                // neutral end title.
                Duelist w = BySeat(winnerSeat);
                if (w != null && w == me) { title = "VOCÊ VENCEU!"; titleCol = Gui.Accent; }
                else { title = w != null ? "VENCEDOR: " + w.name.ToUpperInvariant() : "FIM DE JOGO"; titleCol = w != null ? w.color : HudWhite; }
            }
            // Pop-in scale: 1.2 at resultsAt, easing linearly to 1 over a third of a second. The
            // title font goes from 72 to 60.
            float t = 1f + 0.2f * Mathf.Max(0f, 1f - (Time.unscaledTime - resultsAt) * 3f);
            Gui.Text(new Rect(0, 60f, Gui.W, 80f), title, Mathf.RoundToInt(60 * t), titleCol, TextAnchor.MiddleCenter, 4);
            Duelist best = null;
            foreach (Duelist d in duelists)
            {
                // The strict comparison means the earliest duelist in the list keeps the highlight
                // on a score tie.
                if (best == null || d.score > best.score) { best = d; }
            }
            if (best != null)
            {
                Gui.Text(new Rect(0, 140f, Gui.W, 30f), "Destaque da partida: " + best.name + "  •  " + best.kills + " abates", 18, Gui.Accent, TextAnchor.MiddleCenter);
            }
            DrawBoard(true);
            float by = Gui.H - 110f;
            if (!NetOn)
            {
                if (Gui.Button(new Rect(Gui.W * 0.5f - 290f, by, 280f, 60f), "Jogar de novo", Gui.Accent, 22)) { PlayAgainOffline(); }
                if (Gui.Button(new Rect(Gui.W * 0.5f + 10f, by, 280f, 60f), hallMode ? "Voltar ao salão" : "Sair", new Color(0.3f, 0.32f, 0.4f), 22))
                {
                    LeaveMatch();
                }
            }
            else if (NetHost)
            {
                // The host's button shows whole seconds left in the ResultsWait window, counted
                // from resultsAt and floored at zero.
                float left = Mathf.Max(0f, ResultsWait - (Time.unscaledTime - resultsAt));
                if (Gui.Button(new Rect(Gui.W * 0.5f - 160f, by, 320f, 60f), "Voltar à sala (" + Mathf.CeilToInt(left) + ")", Gui.Accent, 22))
                {
                    HallBackAll();
                }
            }
            else
            {
                Gui.Text(new Rect(0, by - 34f, Gui.W, 24f), "Voltando à sala de espera...", 16, HudDim, TextAnchor.MiddleCenter);
                if (Gui.Button(new Rect(Gui.W * 0.5f - 140f, by, 280f, 56f), "Sair da sala", new Color(0.3f, 0.32f, 0.4f), 20))
                {
                    LeaveMatch();
                }
            }
        }

        static void EnsureMats()
        {
            // Lazy, static one-time setup that is shared by every instance and keyed on dLit
            // alone.
            if (dLit != null) { return; }
            var ls = Resources.Load<Shader>("RennemexVertexLit");
            var gs = Resources.Load<Shader>("RennemexVertexGlow");
            // If a shader is not found in Resources, a material derived from VoxelFactory's lit or
            // unlit white material is used instead.
            dLit = ls != null ? new Material(ls) : new Material(VoxelFactory.Lit(Color.white));
            dGlow = gs != null ? new Material(gs) : new Material(VoxelFactory.Unlit(Color.white));
        }

        /// <summary>
        /// Forces full opacity on a colour.
        /// </summary>
        static Color A1(Color c) { c.a = 1f; return c; }

        static void FBox(WorldGen.MB mb, Vector3 center, Vector3 size, Color col, bool glow = false)
        {
            FBoxR(mb, center, size, Quaternion.identity, col, glow);
        }

        static void FBoxR(WorldGen.MB mb, Vector3 center, Vector3 size, Quaternion rot, Color col, bool glow = false)
        {
            // Remembers where this box's vertices begin so only the newly appended vertices are
            // transformed, not earlier ones in the shared mesh builder.
            int start = mb.v.Count;
            Vector3 h = size * 0.5f;
            // The box is generated centred on the origin, rotated about that centre, and only then
            // moved to center. Reversing the order would swing it around the world origin.
            WorldGen.BoxFaces(mb, -h, h, A1(col), glow, true);
            for (int i = start; i < mb.v.Count; i++)
            {
                mb.v[i] = center + rot * mb.v[i];
                // Normals get the rotation but not the offset.
                mb.n[i] = rot * mb.n[i];
            }
        }

        static Transform MakePart(Transform parent, string name, Vector3 pos, WorldGen.MB mb, bool shadows)
        {
            Transform t = VoxelFactory.Pivot(parent, pos, name);
            // An empty builder yields a bare pivot with no mesh object under it.
            if (mb.v.Count == 0) { return t; }
            EnsureMats();
            // Shifts the passed builder's vertices in place so they become local to the pivot at
            // pos. The builder is altered by this call.
            for (int i = 0; i < mb.v.Count; i++) { mb.v[i] -= pos; }
            GameObject o = WorldGen.MakeObject(t, name + "_m", mb, new WorldGen.MB(), dLit, dGlow, false);
            MeshRenderer r = o.GetComponent<MeshRenderer>();
            if (r != null && !shadows)
            {
                r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                r.receiveShadows = false;
            }
            return t;
        }

        // ---- geração dos mapas (peças estáticas agrupadas por bloco) ----
        void BuildMap(int id)
        {
            // Only map ids 0 and 1 exist. Any other value is clamped onto one of them.
            id = Mathf.Clamp(id, 0, 1);
            // Asking again for the map that is already standing does nothing.
            if (builtMap == id && mapRoot != null) { return; }
            DestroyMap();
            EnsureMats();
            builtMap = id;
            mapRoot = new GameObject("Mapa " + MapNames[id]).transform;
            mapRoot.SetParent(root, false);
            colRoot = VoxelFactory.Pivot(mapRoot, Vector3.zero, "Colisao");
            // The seed depends only on the map id, so Jit and Rnd produce the same colour and size
            // variation every time a given map is built.
            mr = new System.Random(7001 + id * 131);
            spawns.Clear(); embers.Clear(); emberCols.Clear();
            // The bounds start inverted at ±9999 so the first collider added by CB replaces them
            // on every axis.
            mapMin = Origin + new Vector3(9999, 9999, 9999);
            mapMax = Origin - new Vector3(9999, 9999, 9999);
            noShadow = false;
            // Builders only fill the chunk dictionaries, colliders, spawns, lights and embers. The
            // meshes themselves are created by the two loops below.
            if (id == 0) { BuildMansion(); }
            else { BuildMirrorHall(); }
            int extra = 0;
            // Each 24-unit cell becomes one combined mesh object. The counter runs across both
            // loops so every object name is distinct.
            foreach (KeyValuePair<long, WorldGen.MB> kv in chunks)
            {
                WorldGen.MakeObject(mapRoot, "Bloco_" + (extra++), kv.Value, new WorldGen.MB(), dLit, dGlow, false);
            }
            foreach (KeyValuePair<long, WorldGen.MB> kv in chunksNoShadow)
            {
                MeshRenderer r = WorldGen.MakeObject(mapRoot, "Bloco_ns_" + (extra++), kv.Value, new WorldGen.MB(), dLit, dGlow, false).GetComponent<MeshRenderer>();
                if (r != null) { r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off; }
            }
            // The builders are emptied once turned into objects, so the next build starts fresh.
            chunks.Clear();
            chunksNoShadow.Clear();
            mapCenter = (mapMin + mapMax) * 0.5f;
            mapCenter.y = Origin.y;
            // Anything falling 12 units below the lowest collider counts as out of the map.
            killY = mapMin.y - 12f;
            // Pushes the new collider transforms to physics so ray and sphere casts made while
            // building navigation see them at once.
            Physics.SyncTransforms();
            navNodes.Clear();
            navReady = false;
            // Navigation is only built where Authority holds, as a coroutine kept in navCo so
            // DestroyMap can stop it.
            if (Authority) { navCo = StartCoroutine(BuildNavCo()); }
            ApplyMapAtmosphere();
        }

        void DestroyMap()
        {
            if (mapRoot != null) { UnityEngine.Object.Destroy(mapRoot.gameObject); }
            mapRoot = null; colRoot = null;
            chunks.Clear();
            chunksNoShadow.Clear();
            spawns.Clear(); spinners.Clear(); mapLights.Clear(); embers.Clear(); emberCols.Clear();
            // Stops a navigation build still in progress so it cannot keep working on a torn-down
            // map.
            if (navCo != null) { StopCoroutine(navCo); navCo = null; }
            navNodes.Clear();
            navReady = false;
            // Resetting to -1 makes the next BuildMap rebuild even for the same id.
            builtMap = -1;
        }

        WorldGen.MB ChunkAt(Vector3 p)
        {
            // The key packs the 24-unit x cell into the high 32 bits and the z cell into the low
            // 32 bits. Casting z to uint keeps a negative cell from filling the high bits. For p =
            // (30, 0, -5), x cell 1 and z cell -1 give key 0x1FFFFFFFF.
            long k = (((long)Mathf.FloorToInt(p.x / 24f)) << 32) ^ (uint)Mathf.FloorToInt(p.z / 24f);
            // The noShadow flag set by a builder decides whether geometry goes to meshes that cast
            // shadows or to meshes that do not.
            Dictionary<long, WorldGen.MB> dict = noShadow ? chunksNoShadow : chunks;
            WorldGen.MB mb;
            if (!dict.TryGetValue(k, out mb)) { dict[k] = mb = new WorldGen.MB(); }
            return mb;
        }

        Color Jit(Color c, float amt = 0.05f)
        {
            // Scales all three channels by one random factor in [1 - amt, 1 + amt], so the default
            // gives 0.95–1.05 and keeps the hue. Alpha is set to 1.
            float m = 1f + ((float)mr.NextDouble() * 2f - 1f) * amt;
            return new Color(c.r * m, c.g * m, c.b * m, 1f);
        }

        float Rnd(float a, float b)
        {
            return Mathf.Lerp(a, b, (float)mr.NextDouble());
        }

        static Vector3 V(float x, float y, float z) { return new Vector3(x, y, z); }

        // VB/SB/VBR/SBR: mesh no bloco + colisor ("S")
        void VB(Vector3 c, Vector3 size, Color col, bool glow = false) { Vector3 w = Origin + c; FBox(ChunkAt(w), w, size, col, glow); }
        /// <summary>
        /// All positions passed to these helpers are relative to Origin. The chunk is chosen from
        /// the box centre, so a large box belongs wholly to the cell of its centre.
        /// </summary>
        void VBR(Vector3 c, Vector3 size, Quaternion rot, Color col, bool glow = false) { Vector3 w = Origin + c; FBoxR(ChunkAt(w), w, size, rot, col, glow); }
        void SB(Vector3 c, Vector3 size, Color col, bool glow = false) { VB(c, size, col, glow); CB(c, size, Quaternion.identity); }
        void SBR(Vector3 c, Vector3 size, Quaternion rot, Color col, bool glow = false) { VBR(c, size, rot, col, glow); CB(c, size, rot); }
        void CB(Vector3 c, Vector3 size, Quaternion rot)
        {
            GameObject g = new GameObject("c");
            g.transform.SetParent(colRoot, false);
            g.transform.SetPositionAndRotation(Origin + c, rot);
            g.AddComponent<BoxCollider>().size = size;
            // For rotated boxes the bounds use a cube with half the diagonal as its half-side,
            // which holds any rotation. A box of size (2, 2, 1) has diagonal 3, giving 1.5 on
            // every axis.
            Vector3 half = rot == Quaternion.identity ? size * 0.5f : Vector3.one * size.magnitude * 0.5f;
            mapMin = Vector3.Min(mapMin, Origin + c - half);
            mapMax = Vector3.Max(mapMax, Origin + c + half);
        }
        void SBox(Vector3 a, Vector3 b, Color col)
        {
            // Takes two opposite corners. a must be the lower corner on each axis for the size to
            // come out positive.
            SB((a + b) * 0.5f, b - a, col);
        }
        void VBox(Vector3 a, Vector3 b, Color col, bool glow = false)
        {
            VB((a + b) * 0.5f, b - a, col, glow);
        }
        void AddSpawn(Vector3 p, float yaw, int team, bool duel = false)
        {
            // Lifted 0.05 above the given point so a spawn on a floor starts just above its
            // surface.
            spawns.Add(new DSpawn() { p = Origin + p + new Vector3(0, 0.05f, 0), yaw = yaw, team = team, duel = duel });
        }
        void Ember(Vector3 p, Color c)
        {
            embers.Add(Origin + p);
            emberCols.Add(c);
        }
        void PointLight(Vector3 p, Color c, float range, float intensity = 1.3f)
        {
            // At most 16 map lights are created. Further requests are dropped silently.
            if (mapLights.Count >= 16) { return; }
            GameObject go = new GameObject("Luz");
            go.transform.SetParent(mapRoot, false);
            go.transform.position = Origin + p;
            Light l = go.AddComponent<Light>();
            l.type = LightType.Point;
            l.color = c;
            l.range = range;
            l.intensity = intensity;
            l.shadows = LightShadows.None;
            mapLights.Add(l);
        }

        Transform Spinner(Vector3 p, System.Action<WorldGen.MB> build)
        {
            WorldGen.MB mb = new WorldGen.MB();
            build(mb);
            // With a zero pivot position no vertices are shifted, so the callback's geometry stays
            // around the local origin. Moving the pivot afterwards makes that origin the centre of
            // rotation.
            Transform t = MakePart(mapRoot, "Gira", Vector3.zero, mb, true);
            t.position = Origin + p;
            // Spinners are kept in a list so other code can turn them, and DestroyMap clears that
            // list.
            spinners.Add(t);
            return t;
        }

        static bool IsMapCol(Collider c)
        {
            // Counts solid colliders only, leaving out triggers, character controllers and
            // capsules so casts pass through bodies and stop on level geometry.
            return c != null && !c.isTrigger && !(c is CharacterController) && !(c is CapsuleCollider);
        }

        static bool MapRay(Vector3 o, Vector3 d, float len, out RaycastHit hit)
        {
            hit = default;
            // A zero or negative length or a near-zero direction reports no hit without casting.
            if (len <= 0f || d.sqrMagnitude < 1e-8f) { return false; }
            // Hits are written into the shared rayHits buffer, whose length caps how many are
            // seen. The buffer is not sorted by distance, so the loop below keeps the nearest
            // accepted hit.
            int k = Physics.RaycastNonAlloc(o, d.normalized, rayHits, len, ~0, QueryTriggerInteraction.Ignore);
            float best = float.MaxValue;
            bool any = false;
            for (int i = 0; i < k; i++)
            {
                RaycastHit h = rayHits[i];
                if (!IsMapCol(h.collider) || h.distance >= best) { continue; }
                best = h.distance;
                hit = h;
                any = true;
            }
            return any;
        }

        static bool MapSphere(Vector3 o, float r, Vector3 d, float len, out RaycastHit hit)
        {
            hit = default;
            if (len <= 0f || d.sqrMagnitude < 1e-8f) { return false; }
            int k = Physics.SphereCastNonAlloc(o, r, d.normalized, rayHits, len, ~0, QueryTriggerInteraction.Ignore);
            float best = float.MaxValue;
            bool any = false;
            for (int i = 0; i < k; i++)
            {
                RaycastHit h = rayHits[i];
                if (!IsMapCol(h.collider) || h.distance >= best) { continue; }
                // A sphere cast that starts already overlapping a collider reports distance 0 and
                // point zero. Those hits are skipped so only contacts along the sweep count.
                if (h.distance <= 0f && h.point == Vector3.zero) { continue; }
                best = h.distance;
                hit = h;
                any = true;
            }
            return any;
        }

        static bool LineClear(Vector3 a, Vector3 b)
        {
            Vector3 d = b - a;
            // True when no map collider lies on the segment from a to b. Equal points give zero
            // length and therefore count as clear.
            return !MapRay(a, d, d.magnitude, out _);
        }
    }
}
