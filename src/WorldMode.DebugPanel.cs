/*
 * Runs per-frame world effects and the developer action panel. UpdateSeaFloorView checks every
 * half second whether the player is in or near deep water. It switches the dive root and the deep
 * ocean plane on and off with a hold-off delay, then streams the seabed each frame while the view
 * is on. DrawDebugPanel filters debugActs by tab or by search text and lays the list out twice:
 * once to measure scroll height, once to draw. It runs the clicked action only after the drawing
 * group closes. UpdateDesertWeather eases sand density and heat distortion toward their targets
 * and drives UpdateSand, which builds two world-space particle systems on first use and retunes
 * them every frame.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>
        /// diveRoot stays null until first needed, so call this before touching it.
        /// </summary>
        void EnsureDiveRoot() { if (diveRoot == null) diveRoot = VoxelFactory.Pivot(root, Vector3.zero, "Mergulho"); }

        /// Vista do fundo do mar: liga perto de água funda (fora do barco/montaria) e solta com histerese.
        void UpdateSeaFloorView(Vector3 pp)
        {
            // Every depth query goes through gen, so nothing can be decided without it.
            if (gen == null) return;
            // The decision runs on a 0.5 s timer, not every frame, and seaFarT grows in those same
            // 0.5 steps.
            seaViewT -= Time.deltaTime;
            if (seaViewT <= 0f)
            {
                seaViewT = 0.5f;
                // Being on a boat or mount counts as being out of the water, unless the player is
                // diving.
                bool onLand = (onBoat || Riding) && !diving;
                // `land` is true when the view should be on: while diving, while swimming, or when
                // the player's own column is deep.
                bool land = !inSky && !inDungeon && !onLand && (diving || player.swimming || gen.IsDeep(pp.x, pp.z));
                // Otherwise it probes eight points on a 55-unit ring at 45° steps and stops at the
                // first deep hit. For example, k = 2 gives a = π/2, a probe 55 units along +z.
                if (!land && !inSky && !inDungeon && !onLand)
                    for (int k = 0; k < 8 && !land; k++) { float a = k * Mathf.PI / 4f; if (gen.IsDeep(pp.x + Mathf.Cos(a) * 55f, pp.z + Mathf.Sin(a) * 55f)) land = true; }
                // At 0.5 per far tick, the 6 s threshold below is crossed after 12 consecutive
                // ticks away from deep water.
                if (land) seaFarT = 0f; else seaFarT += 0.5f;
                // Histerese: só solta a visão depois de ~6 s continuamente longe da água funda.
                bool want = land || (!onLand && seaView && seaFarT < 6f);
                // The view changes only on a transition, so SetOceanPlaneDeep and the activation
                // run once per change.
                if (want != seaView)
                {
                    seaView = want;
                    // While diving, the root is kept active even if the view drops.
                    if (want) { EnsureDiveRoot(); diveRoot.gameObject.SetActive(true); }
                    else if (!diving && diveRoot != null) diveRoot.gameObject.SetActive(false);
                    SetOceanPlaneDeep(want);
                }
            }
            // Streaming runs every frame, outside the timer, and is skipped here during a dive.
            if (seaView && !diving) StreamSeabed(pp);
        }

        // ------------------ painel de testes ------------------

        /// Atalhos do Reino Corrompido: cais, castelo, altares da torre, colossos e a missão.
        void DebugForgottenActs(int tab)
        {
            // Section names shared by every shortcut below, so each one groups under the same
            // heading.
            const string isle = "Ilha e Torre do Firmamento", quest = "Missão das Corrupções";
            Dock fkDock = null, north = null;
            // Docks are matched by exact name; a dock that is not found simply gets no shortcut.
            foreach (var c in gen.docks)
            {
                if (c.name == "Cais do Reino Corrompido") fkDock = c;
                else if (c.name == "Cais do Norte") north = c;
            }
            if (fkDock != null) DA(tab, isle, "Cais do Reino Corrompido", null, "anchor", () => FkGo(FkGround(fkDock.land)), false, null);
            if (north != null) DA(tab, isle, "Cais do Norte", "Rota do Norte", "anchor", () => FkGo(FkGround(north.land)), false, null);
            DA(tab, isle, "Guardiã Lunara", "salão do castelo", "crown", () => FkGo(gen.fkGuardianPos + new Vector3(-6f, NarrOut, 0f)), false, null);
            DA(tab, isle, "Começo do parkour", "muralha norte", "flag", () => FkGo(FkGround(gen.fkReturnStone + new Vector3(3f, 0f, 0f))), false, null);
            for (int i = 0; i < gen.fkAltars.Count; i++)
            {
                // The for-loop index is shared across iterations, so each lambda needs its own
                // altar copy.
                Vector3 altar = gen.fkAltars[i];
                // The Roman index is clamped, so altars past the end of the table reuse its last
                // numeral.
                DA(tab, isle, "Torre: Altar " + Roman[Mathf.Min(i, Roman.Length - 1)], null, "shrine", () => FkGo(altar + Vector3.up * NarrOut), false, null);
            }
            DA(tab, isle, "Torre: Jardim (topo)", null, "shrine", () => FkGo(gen.fkTopArrival + new Vector3(0f, 0.4f, 0f)), false, null);

            foreach (var wb in gen.colossi)
            {
                var cb = wb;
                var def = MonsterDefs.Get(wb.def);
                // ColossusShort is indexed with the def's colossus number clamped to 0..4.
                DA(tab, "Corrupções Ancestrais", "Domínio: " + MonsterDefs.ColossusShort[Mathf.Clamp(def.colossus, 0, 4)], "Nv " + cb.level, "skull", () =>
                {
                    // The landing spot is ExploreRadius from the colossus, along the flattened
                    // direction toward FKCenter3.
                    Vector3 away = Combat.Flat(FKCenter3 - cb.pos).normalized;
                    FkGo(FkGround(cb.pos + away * ExploreRadius));
                    // Zeroing respawnAt on every boss spawn with this def sets it up to reappear
                    // when the player approaches, as the chat line says.
                    foreach (var s in gen.spawns) if (s.boss && s.def == cb.def) s.respawnAt = 0f;
                    AddChat("Sistema", def.name + " (Nv " + cb.level + ") desperta quando você chega perto.", Color.magenta);
                }, false, null);
            }

            DA(tab, quest, "Marcar as 5 Corrupções", "fale com a Guardiã depois", "quest", () =>
            {
                // 31 is binary 11111: five flags set, matching the 5/5 toast.
                Save.colossi = 31;
                // The quest stage only moves off 0, so a quest that is already further along is
                // not pushed back.
                if (Save.colossusQuest == 0) Save.colossusQuest = 1;
                RefreshColossusOrbs();
                Toast("Teste", "5/5 colossos  •  fale com a Guardiã", Color.magenta);
            }, false, null);
            DA(tab, quest, "Resetar Reino Corrompido", "missão, altares e torre", "unstuck", () =>
            {
                Save.colossi = 0;
                Save.colossusQuest = 0;
                Save.towerAltar = 0;
                Save.towerTop = false;
                Save.lakeReadyAt = 0f;
                // Refreshing the orbs after the reset lets the world show the cleared save state.
                RefreshColossusOrbs();
                Toast("Teste", "missão, altares e torre resetados", Color.magenta);
            }, false, null);
        }

        void DrawDebugPanel()
        {
            // showDebug is forced off as well, so the panel cannot stay flagged open where debug
            // is not allowed.
            if (!DebugAllowed) { showDebug = false; return; } // build final: nunca aparece
            var ev = Event.current;
            Gui.Rect(new Rect(0, 0, Gui.W, Gui.H), new Color(0f, 0f, 0f, NarrIn));
            // The panel is capped to the screen with a 24 px margin on each side.
            float W = Mathf.Min(AuriNearDist, Gui.W - 48), H = Mathf.Min(800, Gui.H - 48);
            var r = new Rect(Gui.W / 2f - W / 2f, Gui.H / 2f - H / 2f, W, H);
            Gui.GlassPanel(r, 22);
            Gui.OrnateTitle(r.center.x, r.y + 42, Application.isEditor ? "Painel de testes" : "Painel do GM", AscMax, EgShowR, 1);
            string badge = Application.isEditor ? "EDITOR" : "GM";
            var br = new Rect(r.x + 28, r.y + 26, Gui.TextWidth(badge, PHay) + 26, 26);
            Gui.RoundRect(br, new Color(1f, 0.35f, RiftClose, 0.16f), 13);
            Gui.RoundFrame(br, new Color(1f, 0.5f, 0.9f, 0.5f), 1, 13);
            Gui.Text(br, badge, PHay, new Color(1f, 0.75f, 0.95f), TextAnchor.MiddleCenter);
            // GMs online no servidor. Clique no chip (quando online) atualiza.
            if (Time.unscaledTime - gmOnlineAsked > 5f) RequestGmOnline(false);
            // A negative gmOnline means no answer has arrived yet, so the chip shows an ellipsis
            // while online.
            bool on = WorldNet.Online && gmOnline >= 0;
            string onTxt = on ? gmOnline + " online" : WorldNet.Online ? "online: …" : "offline";
            float chipW = Gui.TextWidth(onTxt, 15) + CorruptCrossL;
            var chip = new Rect(r.xMax - 76 - chipW, r.y + SvmFogCell, chipW, 32);
            var col = on ? new Color(NarrIn, 1f, 0.6f) : new Color(0.75f, 0.78f, RiftClose);
            Gui.RoundRect(chip, new Color(col.r, col.g, col.b, 0.14f), 16);
            Gui.RoundFrame(chip, new Color(col.r, col.g, col.b, 0.55f), 1, 16);
            // While online, the dot's alpha pulses between 0.2 and 1.0; offline it stays at 0.5.
            float bob = on ? 0.6f + 0.4f * Mathf.Sin(Time.unscaledTime * 3f) : 0.5f;
            Gui.RoundRect(new Rect(chip.x + TunnelCeil, chip.center.y - 5, 10, 10), new Color(col.r, col.g, col.b, bob), 5);
            Gui.Text(new Rect(chip.x + 30, chip.y, chipW - GlHalf, chip.height), onTxt, 15, col, TextAnchor.MiddleLeft);
            if (on && ev.type == EventType.MouseDown && chip.Contains(ev.mousePosition)) { RequestGmOnline(true); ev.Use(); }
            // Returns right away so nothing else is drawn or clicked once the panel closes.
            if (Gui.GlassClose(new Rect(r.xMax - 60, r.y + 22, GlHalf, GlHalf))) { CloseDebugPanel(); return; }

            // Text made only of whitespace counts as not searching.
            bool searching = !string.IsNullOrEmpty(debugSearch) && debugSearch.Trim().Length > 0;
            // A última aba aberta fica lembrada.
            int tab = Mathf.Clamp(debugTab, 0, DbgTabs.Length - 1);
            int n = DbgTabs.Length;
            // Tabs share the width minus the margins and gaps. For example, width 1000 with 5 tabs
            // gives (1000 − 56 − 32) / 5 = 182.4.
            float gap = 8, bw = (r.width - 56 - gap * (n - 1)) / n;
            for (int i = 0; i < n; i++)
            {
                var tr = new Rect(r.x + 28 + i * (bw + gap), r.y + GhX, bw, CorruptDonutOuter);
                // No tab is highlighted while a search is showing results from all tabs.
                bool on2 = !searching && tab == i;
                if (Gui.PillTab(tr, DbgTabs[i], DbgTabIcons[i], DbgTabCols[i], on2, 15))
                {
                    // Switching tab clears scroll, search and keyboard focus. A PlayerPrefs
                    // failure is swallowed, so the tab still switches.
                    debugTab = i; debugScroll = 0; debugSearch = "";
                    GUIUtility.keyboardControl = 0;
                    try { PlayerPrefs.SetInt("av_dbgTab", i); } catch { }
                }
            }

            // Busca: acha a ação em qualquer aba.
            var fieldR = new Rect(r.x + 28, r.y + CoreHalfGap, 380, CorruptDonutOuter);
            string prev = debugSearch;
            debugSearch = Gui.SearchBox(fieldR, debugSearch, "DbgSearch", "Buscar ação em todas as abas…");
            // Editing the query jumps back to the top.
            if (debugSearch != prev) debugScroll = 0;
            var rows = new List<DbgAct>();
            if (searching)
            {
                // Every non-empty token must occur in a.key (ordinal, AND logic). For example,
                // "altar torre" keeps only actions whose key contains both words. Double spaces
                // yield empty tokens, which are skipped.
                string[] toks = DbgNorm(debugSearch.Trim()).Split(' ');
                foreach (var a in debugActs)
                {
                    bool ok = true;
                    foreach (var t in toks) if (t.Length > 0 && a.key.IndexOf(t, StringComparison.Ordinal) < 0) { ok = false; break; }
                    if (ok) rows.Add(a);
                }
            }
            else foreach (var a in debugActs) if (a.tab == tab) rows.Add(a);
            string subText = searching ? rows.Count + " resultado(s)" : DbgTabSubs[tab];
            Gui.TextFit(new Rect(fieldR.xMax + GalHoldZ1, fieldR.y, r.xMax - 28 - fieldR.xMax - GalHoldZ1, fieldR.height), subText, 15, Gui.GlassSub, TextAnchor.MiddleRight);

            var list = new Rect(r.x + 28, r.y + 192, r.width - 56, r.height - 192 - 48);
            Gui.GlassInset(list, TunnelCeil);
            // Folga pra barra de rolagem (à direita) e espaço pro rodapé.
            var view = new Rect(list.x + TunnelCeil, list.y + 10, list.width - 28, list.height - GalHoldZ1);

            // A aba de equipamento (última) não usa o grid de ações: desenha a própria vitrine no lugar da lista.
            if (!searching && tab == DbgEquipTab)
            {
                DrawDebugEquip(view, ev);
                Gui.Text(new Rect(r.x, r.yMax - 34, r.width, GalHoldZ1), "F8 ou Esc fecha  ·  a busca procura em todas as abas  ·  a última aba fica lembrada", PHay, Gui.GlassHint, TextAnchor.UpperCenter);
                return;
            }

            // Columns come from floor((width + 10) / FallFxR), with at least one; cells fill the
            // width with 10 px gaps between them.
            int cols = Mathf.Max(1, Mathf.FloorToInt((view.width + 10) / FallFxR));
            float cellW = (view.width - 10 * (cols - 1)) / cols;
            // Layout: cabeçalhos de seção + grid → altura total e offset de cada linha.
            float total = 0f;
            {
                // This measuring pass must match the drawing loop step for step, or the scroll
                // range will drift from what is drawn.
                string cur = null;
                int cc = 0;
                foreach (var a in rows)
                {
                    string sect = searching ? DbgTabs[a.tab] + "  ·  " + a.sec : a.sec;
                    // A new section first closes any partial row, then adds 32 for its header.
                    if (sect != cur) { if (cc > 0) total += ExploreRadius; total += 32; cc = 0; cur = sect; }
                    cc++;
                    if (cc >= cols) { total += ExploreRadius; cc = 0; }
                }
                // Counts the last, partial row.
                if (cc > 0) total += ExploreRadius;
            }
            float maxScroll = Mathf.Max(0, total - view.height);
            if (ev.type == EventType.ScrollWheel && list.Contains(ev.mousePosition)) { debugScroll = Mathf.Clamp(debugScroll + ev.delta.y * 30f, 0, maxScroll); ev.Use(); }
            // Clamped every frame as well, so a list that shrank cannot leave the scroll past its
            // end.
            debugScroll = Mathf.Clamp(debugScroll, 0, maxScroll);
            if (rows.Count == 0)
            {
                // Tabs 5 and 2 get a fixed message about realm 0.
                string empty = searching ? "Nada encontrado. Tente outra palavra." : (tab == 5 || tab == 2) ? "Só existe em Draziland (reino 0)." : "Nenhuma ação aqui neste reino.";
                Gui.Text(new Rect(view.x, view.y + CorruptDonutOuter, view.width, 26), empty, 16, Gui.GlassSub, TextAnchor.UpperCenter);
            }

            DbgAct clicked = null;
            GUI.BeginGroup(view);
            {
                // Inside BeginGroup, mouse coordinates are relative to view, so the hover test
                // uses 0..width and 0..height.
                var mp = ev.mousePosition;
                bool over = mp.x >= 0 && mp.y >= 0 && mp.x <= view.width && mp.y <= view.height;
                float y = -debugScroll;
                string cur = null;
                int cc = 0;
                foreach (var a in rows)
                {
                    string sect = searching ? DbgTabs[a.tab] + "  ·  " + a.sec : a.sec;
                    if (sect != cur)
                    {
                        if (cc > 0) y += ExploreRadius;
                        cc = 0;
                        // A header is drawn only if it overlaps the visible band.
                        if (y + 32 > 0 && y < view.height) Gui.MenuSection(new Rect(0, y + 4, view.width, SvmFogCell), sect);
                        y += 32;
                        cur = sect;
                    }
                    var cellR = new Rect(cc * (cellW + 10), y, cellW, 60);
                    cc++;
                    if (cc >= cols) { y += ExploreRadius; cc = 0; }
                    // Off-screen cells are skipped only after the layout has advanced, so later
                    // cells keep the right positions.
                    if (cellR.yMax < 0 || cellR.y > view.height) continue;
                    bool h = over && cellR.Contains(mp);
                    // SafeOn turns an exception in a state lambda into "off", so one bad state
                    // cannot stop the panel from drawing.
                    bool lit = a.on != null && SafeOn(a.on);
                    Color ac = DbgTabCols[a.tab];
                    Gui.GlassRow(cellR, h, lit, 12);
                    if (lit) Gui.RoundRect(new Rect(cellR.x + 1, cellR.y + 12, 3, cellR.height - SvmFogCell), ac, 2);
                    var ib = new Rect(cellR.x + 10, cellR.y + 10, 40, 40);
                    Gui.RoundRect(ib, new Color(ac.r, ac.g, ac.b, h || lit ? 0.28f : 0.14f), 6);
                    DbgGlyph(new Rect(ib.x + 11, ib.y + 11, 18, 18), a.icon, h || lit ? UnityEngine.Color.white : new UnityEngine.Color(ac.r, ac.g, ac.b, 0.95f));
                    var tx = new Rect(ib.xMax + 12, cellR.y, cellR.xMax - ib.xMax - 22, cellR.height);
                    if (string.IsNullOrEmpty(a.desc)) Gui.TextFit(tx, a.label, 15, h ? UnityEngine.Color.white : new UnityEngine.Color(0.92f, 0.94f, 0.98f), TextAnchor.MiddleLeft, 1);
                    else
                    {
                        Gui.TextFit(new Rect(tx.x, cellR.y + 9, tx.width, 22), a.label, 15, h ? UnityEngine.Color.white : new UnityEngine.Color(0.92f, 0.94f, 0.98f), TextAnchor.MiddleLeft, 1);
                        Gui.TextFit(new Rect(tx.x, cellR.y + 31, tx.width, 18), a.desc, 12, Gui.GlassSub, TextAnchor.MiddleLeft);
                    }
                    // The action is only recorded here and runs after EndGroup, so it cannot
                    // disturb the group or the drawing loop.
                    if (h && ev.type == EventType.MouseDown && ev.button == 0) { clicked = a; ev.Use(); }
                }
            }
            GUI.EndGroup();

            // indicador de rolagem
            if (maxScroll > 0)
            {
                // The thumb length is view/total of the track, and its offset is
                // debugScroll/total.
                float th = view.height / Mathf.Max(1f, total);
                Gui.RoundRect(new Rect(list.xMax - 8, list.y + 8 + (debugScroll / total) * (list.height - FarCell), 4, (list.height - FarCell) * th), new Color(1f, 1f, 1f, AltarStepRise), 2);
            }

            Gui.Text(new Rect(r.x, r.yMax - 34, r.width, GalHoldZ1), "F8 ou Esc fecha  ·  a busca procura em todas as abas  ·  a última aba fica lembrada", PHay, Gui.GlassHint, TextAnchor.UpperCenter);

            if (clicked != null)
            {
                Sfx.Play(Snd.Click, 0.5f, 1.15f);
                // The panel closes before the action runs, so an action can reopen it or open its
                // own UI.
                if (!clicked.keep) CloseDebugPanel();   // alguns botões mantêm o painel aberto
                dialog = null; // qualquer botão que abra um diálogo próprio tem prioridade sobre a conversa atual
                // A failing action is logged, and the rest of the GUI pass carries on.
                try { clicked.run?.Invoke(); } catch (Exception e) { Debug.LogWarning("Painel de testes: " + e); }
                // painel ainda aberto: refaz a lista (os estados mudam com a ação)
                if (showDebug) BuildDebugActions();
            }
        }

        /// <summary>
        /// Any exception counts as false.
        /// </summary>
        static bool SafeOn(Func<bool> f) { try { return f(); } catch { return false; } }
        /// Glifo de linha no ícone das ações do painel.
        static void DbgGlyph(Rect r, string icon, Color c) => Gui.Glyph(r, icon, c);

        /// Onda de calor ativa e com areia quente por perto.
        public bool HeatWave { get => heatWaveOn && heatNear > 0.4f; }

        /// Clima do deserto: nuvem de areia em volta do jogador e, de vez em quando, onda de calor.
        void UpdateDesertWeather(Vector3 pp)
        {
            float dt = Time.deltaTime;
            Background bgW = Background.I;
            // Without a Background, the weather treats it as full day.
            float night = bgW != null ? bgW.Night : 0f;
            bool weatherOK = !inSky && !inDungeon && gen != null && !diving;
            bool inDesert = weatherOK && (ZoneHere(pp) == Zone.Desert);
            // In the desert the target is 1; elsewhere it is half of the clamped sandNear. For
            // example, sandNear 0.6 gives 0.3.
            float sandTarget = weatherOK ? (inDesert ? 1f : Mathf.Clamp01(sandNear) * 0.5f) : 0f;
            // dryK follows the same rule, without the halving.
            if (bgW != null) bgW.dryK = weatherOK ? (inDesert ? 1f : Mathf.Clamp01(sandNear)) : 0f;
            sandGustT += dt;
            // Lufada pontual (variação do vento só no tempo).
            float gust = Mathf.PerlinNoise(sandGustT * 0.06f, CarQd);
            gust = Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(NarrOut, 0.75f, gust));
            // The gust scales the target from 40% to 100%, and rain multiplies it by 0.3. For
            // example, target 1 with gust 0.5 in rain gives 0.7 × 0.3 = 0.21.
            float target = sandTarget * (0.4f + 0.6f * gust)
                * (bgW != null && bgW.IsRaining ? 0.3f : 1f); // chuva acalma o ar
            // Density changes by at most 0.35 per second, so 0 to 1 takes about 3 s.
            sandK = Mathf.MoveTowards(sandK, target, dt * 0.35f);
            UpdateSand(pp, sandK, gust); // sempre roda, pra recolher a areia quando zerar

            // Onda de calor: dura alguns minutos; só com sol aberto, sem noite nem chuva.
            bool hotOpen = weatherOK && heatNear > 0.4f && night < 0.35f && !(bgW != null && bgW.Rain > 0.05f);
            // A wave lasts 120–260 s and ends early if night passes 0.5; then a 150–360 s wait
            // starts. The wait only counts down while hotOpen holds.
            if (heatWaveOn)
            {
                heatWaveLeft -= dt;
                if (heatWaveLeft <= 0f || night > 0.5f) { heatWaveOn = false; heatWaveShown = false; heatWaveWait = UnityEngine.Random.Range(150f, 360f); }
            }
            else if (hotOpen)
            {
                heatWaveWait -= dt;
                if (heatWaveWait <= 0f) { heatWaveOn = true; heatWaveLeft = UnityEngine.Random.Range(120f, 260f); heatWaveShown = false; }
            }
            // The toast shows once per wave; heatWaveShown is reset each time a wave starts or
            // ends.
            if (heatWaveOn && hotOpen && !heatWaveShown)
            {
                heatWaveShown = true;
                Toast("Onda de Calor", "o ar tremula de tão quente  •  a temperatura subiu", new Color(1f, 0.62f, NarrOut));
            }

            // Distorção: só de dia aberto; sobe/desce devagar (nunca flicka).
            float want = heatWaveOn && hotOpen ? Mathf.Clamp01(heatNear) * (1f - night * 2f) : 0f;
            heatK = Mathf.MoveTowards(heatK, Mathf.Max(0, want), dt * AltarStepRise);
            // ColorGrade.Heat is static, so this value is what the color grade reads.
            ColorGrade.Heat = heatK;
        }

        /// Nuvem de partículas de areia em volta do jogador, soprada pelo vento deste clima.
        void UpdateSand(Vector3 pp, float k, float gust)
        {
            int mode = GfxPrefs.Particles;
            // Emission stops but live grains fade out; the null check keeps this from building the
            // systems just to stop them.
            if (k <= 0.01f || mode <= 0 || Application.isBatchMode) { if (sandGrains != null && sandGrains.isEmitting) { sandGrains.Stop(true, ParticleSystemStopBehavior.StopEmitting); sandVeils.Stop(true, ParticleSystemStopBehavior.StopEmitting); } return; }
            if (sandRoot == null) BuildSand();
            // Checked again because BuildSand leaves sandRoot null when no shader is available.
            if (sandRoot == null) return;
            // A direção do vento muda devagar (ruído lento), sem chacoalhar a nuvem sobre a câmera.
            float ang = Mathf.Lerp(-0.35f, 0.35f, Mathf.PerlinNoise(sandGustT * 0.01f, 9.1f));
            Vector3 dir = new Vector3(-Mathf.Cos(ang), 0, -Mathf.Sin(ang));
            float gy = gen != null ? gen.Ground(pp.x, pp.z) : pp.y;
            // The root is set TunnelCeil upwind of the player, with height at least 1 even over
            // low ground.
            sandRoot.position = new Vector3(pp.x, Mathf.Max(gy, 1f), pp.z) - dir * TunnelCeil;
            sandRoot.rotation = Quaternion.LookRotation(dir);
            // At k = 1, high quality emits 150 grains/s and 9 veils/s; mode 1 halves both.
            float qm = mode == 1 ? 0.5f : 1f; // low = metade
            float speed = 11f + 10f * gust; // lufada mais rápida
            SetSand(sandGrains, k * qm * 150, dir * speed, 2.2f);
            SetSand(sandVeils, k * qm * 9, dir * speed * RollTime, 0.6f);
        }
        static void SetSand(ParticleSystem ps, float rate, Vector3 vel, float yJitter)
        {
            var em = ps.emission; em.rateOverTime = rate;
            var vo = ps.velocityOverLifetime;
            // Horizontal velocity varies ±15% around the wind, and vertical jitter is asymmetric
            // around zero.
            vo.x = new ParticleSystem.MinMaxCurve(vel.x * 0.85f, vel.x * 1.15f);
            vo.y = new ParticleSystem.MinMaxCurve(-yJitter * NarrOut, yJitter * 0.5f);
            vo.z = new ParticleSystem.MinMaxCurve(vel.z * 0.85f, vel.z * 1.15f);
            // Restarts the system after UpdateSand has stopped it.
            if (!ps.isPlaying || !ps.isEmitting) ps.Play();
        }
        void BuildSand()
        {
            var sh = Resources.Load<Shader>("RennemexAlphaParticle");
            // If the bundled shader is missing or unsupported, Sprites/Default is used instead.
            if (sh == null || !sh.isSupported) sh = Shader.Find("Sprites/Default");
            if (sh == null) return; // sem nada pra renderizar a nuvem, a névoa simplesmente não aparece
            // Materials are created once and marked HideAndDontSave, so the scene neither saves
            // nor unloads them. Queue 3010 draws grains after the veils at 3009.
            if (sandGrainMat == null) sandGrainMat = new Material(sh) { hideFlags = HideFlags.HideAndDontSave, renderQueue = 3010, mainTexture = MagicFx.Tex(16, (dx, dy, r) => Mathf.Pow(Mathf.Clamp01(1 - r), 1.6f)) };
            if (sandVeilMat == null) sandVeilMat = new Material(sh) { hideFlags = HideFlags.HideAndDontSave, renderQueue = 3009, mainTexture = MagicFx.Tex(64, (dx, dy, r) =>
            {
                // véu alongado no sentido do vento, com fiapos e ondulação interna
                float across = Mathf.Exp(-(dy * dy) / 0.12f);
                // Fades to zero at the texture's left and right edges; the factor 3 keeps most of
                // the length at full strength.
                float along = Mathf.Clamp01(1f - Mathf.Abs(dx)) * Mathf.Clamp01((1f - Mathf.Abs(dx)) * 3f);
                float wisp = 0.65f + 0.35f * Mathf.Sin(dy * 31f + Mathf.Sin(dx * 7f) * 2f);
                return across * along * wisp;
            }) };
            sandRoot = new GameObject("VentoDeAreia").transform;
            sandRoot.SetParent(root, false);
            // Grains use a 46 × 3.2 × 30 box with at most 420 particles, stretched along their
            // velocity.
            sandGrains = SandPs("Graos", sandGrainMat, 420, new Vector3(46f, 3.2f, 30f), 1.6f, 2.6f, 0.035f, 0.075f, 0.42f, ParticleSystemRenderMode.Stretch, 0.07f, 2.5f);
            sandVeils = SandPs("Veus", sandVeilMat, IceRaidLevel, new Vector3(40f, 1.4f, 26f), 2.8f, 4.2f, 1.3f, 2.8f, 0.13f, ParticleSystemRenderMode.Stretch, 0.18f, 3.5f);
        }
        ParticleSystem SandPs(string name, Material mat, int max, Vector3 box, float life0, float life1, float size0, float size1, float alpha, ParticleSystemRenderMode mode, float velScale, float lenScale)
        {
            // Parenting to sandRoot makes the emitter box follow the player.
            var go = new GameObject(name); go.transform.SetParent(sandRoot, false);
            go.transform.localPosition = new Vector3(0, box.y * 0.5f + 0.05f, 0); // base da caixa perto do chão
            // Cleared and stopped at once, so nothing emits before SetSand sets a rate.
            var ps = go.AddComponent<ParticleSystem>(); ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            var main = ps.main;
            // World simulation keeps emitted grains in place in the world while the root moves.
            main.loop = true; main.playOnAwake = false; main.maxParticles = max; main.simulationSpace = ParticleSystemSimulationSpace.World;
            // Zero start speed leaves all motion to velocityOverLifetime, which SetSand sets.
            main.startSpeed = 0f;
            main.startLifetime = new ParticleSystem.MinMaxCurve(life0, life1);
            main.startSize = new ParticleSystem.MinMaxCurve(size0, size1);
            // Each particle's color falls between SandCol and a darker, more transparent tint.
            main.startColor = new ParticleSystem.MinMaxGradient(new Color(SandCol.r, SandCol.g, SandCol.b, alpha), new Color(SandCol.r * 0.88f, SandCol.g * 0.82f, SandCol.b * 0.75f, alpha * 0.7f));
            var em = ps.emission; em.rateOverTime = 0;
            var sh = ps.shape; sh.enabled = true; sh.shapeType = ParticleSystemShapeType.Box; sh.scale = new Vector3(box.x, box.y, box.z);
            var vo = ps.velocityOverLifetime; vo.enabled = true; vo.space = ParticleSystemSimulationSpace.World; // o jitter dá o micro-rodopio
            var col = ps.colorOverLifetime; col.enabled = true;
            var g = new Gradient();
            // Alpha fades in over the first 20% of life and out over the last 30%, so particles
            // never pop.
            g.SetKeys(new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) },
                      new[] { new GradientAlphaKey(0f, 0f), new GradientAlphaKey(1f, 0.2f), new GradientAlphaKey(1f, 0.7f), new GradientAlphaKey(0f, 1f) });
            col.color = new ParticleSystem.MinMaxGradient(g);
            var ren = ps.GetComponent<ParticleSystemRenderer>();
            ren.renderMode = mode; ren.velocityScale = velScale; ren.lengthScale = lenScale; ren.sharedMaterial = mat;
            ren.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off; ren.receiveShadows = false;
            // The sorting fudge shifts this system's order against other transparent objects.
            ren.sortingFudge = 2f;
            return ps;
        }
    }
}
