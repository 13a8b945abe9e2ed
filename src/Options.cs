/*
 * Draws a modal options window with immediate-mode GUI and applies each change as soon as a
 * control reports a click or drag. Draw runs once per GUI event while Open is true. It lazily
 * builds one list of Row descriptions per settings line, filters them by the selected tab or by a
 * search over all tabs, and lays them out in a scrolled viewport. Rows are drawn through Seg,
 * Toggle, Btn, Stepper and SliderCtl. Sliders share the dragging id, and volumes are applied once
 * per pass and saved on mouse-up or Close. Window mode, resolution and monitor are held as pending
 * choices that PrepDisplay refreshes each pass and ApplyDisplay commits only when the apply button
 * is pressed.
 */
using System;
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>Janela de opções. Tudo se ajusta na hora e salva sozinho.</summary>
    public static class Options
    {
        /// <summary>
        /// Draw does nothing while this is false. Close clears it, and so does the controls-list
        /// row just before it hands control to the host callback.
        /// </summary>
        public static bool Open;

        /// <summary>
        /// Id of the slider that owns the mouse, or -1. Ids in use are 0-3 for the main volumes,
        /// 10-12 for voice, and 20 plus the list index for nearby players. It is reset on mouse-up
        /// in Draw, on tab change and in Close.
        /// </summary>
        static int dragging = -1;
        /// <summary>
        /// Index order matches TGfx..TGame and the parallel arrays TabIcons, TabSubs and TabCols.
        /// Row.tab indexes all four, so they must keep the same length and order.
        /// </summary>
        static readonly string[] Tabs = { "Gráficos", "Som", "Controles", "Interface", "Jogo" };
        static readonly string[] TabIcons = { "eye", "music", "keys", "chat", "gear" };
        static readonly string[] TabSubs = { "Modos prontos, qualidade dos efeitos e tela", "Volumes e chat de voz", "Câmera e lista de teclas", "Idioma do jogo", "Câmera e sensação dos golpes" };
        static readonly Color[] TabCols = { new Color(1f, .82f, .4f), new Color(.55f, .95f, .6f), new Color(.45f, .85f, 1f), new Color(.78f, .6f, 1f), new Color(1f, .6f, .45f) };
        const int TGfx = 0, TSound = 1, TControls = 2, TUi = 3, TGame = 4;
        /// <summary>
        /// On the first Draw this is read from PlayerPrefs key "av_optTab" and clamped to a valid
        /// tab. Clicking a tab writes it back.
        /// </summary>
        static int tab = -1; // -1 = lê a aba salva
        /// <summary>
        /// Pixel offset of the row list. Each pass clamps it to [0, content height - viewport
        /// height]. It is reset to 0 when the tab or the search text changes.
        /// </summary>
        static float scroll;
        /// <summary>
        /// Any non-blank text switches to cross-tab search mode. Esc clears it before Esc can close
        /// the window.
        /// </summary>
        static string search = "";
        /// <summary>
        /// Set from the latest Draw call. The controls-list row is hidden while it is null.
        /// </summary>
        static Action showControlsHost;

        /// <summary>
        /// One settings line. If full is set, it draws the whole rect. Otherwise DrawRow draws the
        /// label and description on the left and ctl in the remaining width on the right.
        /// </summary>
        class Row
        {
            public int tab;
            public string sec, label, desc, words;
            public float h;
            /// <summary>
            /// When set, it overrides h. The nearby-players row uses it so its height follows the
            /// live player count.
            /// </summary>
            public Func<float> dynH;
            public Action<Rect> ctl;           // controle alinhado à direita; null = só texto
            public Action<Rect> full;          // linha desenhada inteira (ex.: presets)
            public Func<bool> visible;
            public Func<string> dynDesc;       // aviso ao vivo na descrição
            /// <summary>
            /// Rebuilt by RowKey whenever keyLang differs from Loc.Lang. The language row forces a
            /// rebuild by setting keyLang to -99 on every row.
            /// </summary>
            public string key;                 // busca normalizada (+ traduções), em cache
            public int keyLang = -99;
            public float H => dynH != null ? dynH() : h;
        }
        /// <summary>
        /// Built once, in display order. Within a tab, consecutive rows with the same sec share one
        /// section header, so insertion order also decides the grouping.
        /// </summary>
        static List<Row> rows;
        /// <summary>
        /// Cleared before the rows are drawn. Volume sliders OR their change flag into it, so
        /// Sfx.ApplyVolumes runs at most once per pass.
        /// </summary>
        static bool volChanged;
        /// <summary>
        /// True only while rows are drawn inside the viewport group and the mouse lies within it.
        /// All hover and click tests require it, so the parts of rows scrolled outside the viewport
        /// cannot be clicked.
        /// </summary>
        static bool mIn;
        /// <summary>
        /// A per-player voice volume changed but was not yet saved. It is flushed on drag release
        /// or Close, not on every drag step.
        /// </summary>
        static bool pvolDirty;
        /// <summary>
        /// Unscaled time of the last report copy. Starting at -99 keeps the 2.5 s "copied" flash
        /// off until a copy happens.
        /// </summary>
        static float reportCopiedAt = -99f;

        /// <summary>
        /// Creates a row, appends it to rows and returns it, so callers can chain dynDesc, dynH or
        /// visible. The default height is 60 px.
        /// </summary>
        static Row R(int t, string sec, string label, string desc, Action<Rect> ctl, float h = 60f, string words = null)
        {
            var r = new Row { tab = t, sec = sec, label = label, desc = desc, ctl = ctl, h = h, words = words };
            rows.Add(r);
            return r;
        }
        /// <summary>
        /// A null array yields an empty string, so the search words of a row never contain the text
        /// "null".
        /// </summary>
        static string Join(string[] a) { return a != null ? string.Join(" ", a) : ""; }

        /// <summary>
        /// The order of the calls below is the order rows appear in each tab and in search results.
        /// </summary>
        static void BuildRows()
        {
            // Replacing the list drops all cached search keys. Draw calls this only while rows is
            // null.
            rows = new List<Row>();

            // PADRÕES ----------------------------------------------------------
            rows.Add(new Row { tab = TGfx, sec = "Modo de jogo", label = "Modo Desempenho", desc = "Modo Qualidade  •  Muito leve  •  Personalizado", h = 112f,
                full = DrawPresets, words = "fps desempenho qualidade leve pesado integrada fraco" });

            // QUALIDADE --------------------------------------------------------
            R(TGfx, "Qualidade", "Partículas", "Efeitos dos golpes, chuva e brilhos no ar (os avisos dos chefes sempre aparecem)",
                r => { int s = Seg(r, GfxPrefs.ParticleNames, GfxPrefs.Particles, TabCols[0], true); if (s >= 0) GfxPrefs.Particles = s; }, 60f,
                Join(GfxPrefs.ParticleNames));
            // Seg returns -1 unless a different segment was clicked, so the setting is written
            // only on a real change. Passing true makes Seg show the names through
            // GfxPrefs.LevelText.
            R(TGfx, "Qualidade", "Vegetação", "Grama, flores e arbustos pequenos (as árvores continuam)",
                r => { int s = Seg(r, GfxPrefs.VegetationNames, GfxPrefs.Vegetation, TabCols[0], true); if (s >= 0) GfxPrefs.Vegetation = s; }, 60f,
                Join(GfxPrefs.VegetationNames));
            R(TGfx, "Qualidade", "Sombras", "Sombras e luzes dos efeitos (desligadas = bem mais leve)",
                r => { int s = Seg(r, GfxPrefs.ShadowNames, GfxPrefs.Shadows, TabCols[0], true); if (s >= 0) GfxPrefs.Shadows = s; }, 60f,
                Join(GfxPrefs.ShadowNames));
            // When the PC is not ExtremeOk, the last view segment is passed as dim and drawn
            // faded, but it stays selectable. If it is chosen anyway, dynDesc replaces the
            // description with a warning. For example, with 4 view names, dim is 3, and selecting
            // 3 on such a PC shows the warning text.
            R(TGfx, "Qualidade", "Visão", "Quanto do mundo fica carregado em volta (menos = mais leve)",
                r => { bool ext = GfxPrefs.ExtremeOk; int s = Seg(r, CameraPrefs.ViewNames, CameraPrefs.ViewDist, TabCols[0], true, ext ? -1 : CameraPrefs.ViewNames.Length - 1); if (s >= 0) CameraPrefs.ViewDist = s; }, 60f,
                Join(CameraPrefs.ViewNames) + " distancia").dynDesc = () => GfxPrefs.ExtremeOk || CameraPrefs.ViewDist < CameraPrefs.ViewNames.Length - 1 ? null : "Extrema é muito pesada para este PC (pode travar)";
            // Toggle returns true on a click, so the new value is !on. PlayerPrefs.Save is called
            // right after ColorGrade.Set here and in the FXAA row.
            R(TGfx, "Qualidade", "Cores vivas", "Contraste, cor e vinheta na tela (pós-processamento)",
                r => { bool on = ColorGrade.On; if (Toggle(r, on, TabCols[0])) { ColorGrade.Set(!on); PlayerPrefs.Save(); } }, 60f, "cor saturacao");
            R(TGfx, "Qualidade", "Suavizar bordas", "Anti-serrilhado: tira o tremido das linhas finas e dos paredões ao longe",
                r => { bool on = ColorGrade.Fxaa; if (Toggle(r, on, TabCols[0])) { ColorGrade.SetFxaa(!on); PlayerPrefs.Save(); } }, 60f, "serrilhado antialiasing fxaa bordas");
            R(TGfx, "Qualidade", "MSAA", "Anti-serrilhado das bordas dos blocos (pesa na placa de vídeo; 2x já basta com o FXAA)",
                r => { int s = Seg(r, GfxPrefs.MsaaNames, GfxPrefs.Msaa, TabCols[0], true); if (s >= 0) GfxPrefs.Msaa = s; }, 60f, "msaa serrilhado antialiasing amostras");
            // Passing false to Seg keeps these names raw instead of sending them through
            // LevelText.
            R(TGfx, "Qualidade", "Resolução do mundo", "Desenha o mundo menor e estica na tela (a interface fica nítida). 70% ajuda muito em placas integradas",
                r => { int s = Seg(r, GfxPrefs.ResNames, GfxPrefs.ResIndex, TabCols[0], false); if (s >= 0) GfxPrefs.ResIndex = s; }, 60f,
                "escala resolucao render scale nitidez integrada");

            // TELA -------------------------------------------------------------
            R(TGfx, "Tela", "Modo da janela", null,
                r => { int s = Seg(r, ModeNames, pMode, TabCols[0], false); if (s >= 0) pMode = s; }, 52f, Join(ModeNames));
            // resList is sorted largest first. So "<" (st -1) moves to pRes+1, a smaller size, and
            // ">" moves to pRes-1, a larger one, clamped at both ends. For example, with
            // [1920×1080, 1600×900, 1280×720] and pRes 1, "<" gives 1280×720. Only the pending
            // index changes; the screen changes at "Aplicar a tela".
            R(TGfx, "Tela", "Resolução", null,
                r => { if (resList == null || resList.Count == 0) return; Vector2Int rs = resList[Mathf.Clamp(pRes, 0, resList.Count - 1)]; string val; bool sl = Loc.Suspend; Loc.Suspend = true; val = rs.x + " × " + rs.y; Loc.Suspend = sl; int st = Stepper(r, val, false); if (st < 0) pRes = Mathf.Min(resList.Count - 1, pRes + 1); else if (st > 0) pRes = Mathf.Max(0, pRes - 1); }, 52f);
            // n is at least 1, so "1/1" shows even with an empty display list. Names over 22
            // characters are cut and end with "…". Stepping wraps: with pMon 0, n 2 and st -1,
            // (0+2-1)%2 gives 1. With one monitor nothing changes.
            R(TGfx, "Tela", "Monitor", null,
                r => { int n = Mathf.Max(1, displays.Count); string nm = pMon < displays.Count ? displays[pMon].name : ""; if (nm != null && nm.Length > 22) nm = nm.Substring(0, 22) + "…"; string val = (pMon + 1) + "/" + n + (string.IsNullOrEmpty(nm) ? "" : "  " + nm); int st = Stepper(r, val, false); if (st != 0 && n > 1) pMon = (pMon + n + st) % n; }, 52f);
            R(TGfx, "Tela", "V-Sync", "Sincroniza com o monitor (sem cortes na imagem)",
                r => { bool on = GfxPrefs.VSync; if (Toggle(r, on, TabCols[0])) GfxPrefs.VSync = !on; }, 60f, "vsync");
            R(TGfx, "Tela", "Limite de FPS", "Menos quadros = PC e notebook mais frios e silenciosos (com V-Sync, segue o monitor)",
                r => { int s = Seg(r, GfxPrefs.FpsNames, GfxPrefs.FpsCapIndex, TabCols[0], false); if (s >= 0) GfxPrefs.FpsCapIndex = s; }, 60f,
                "fps limite quadros 30 60 120 notebook bateria");
            // Pending means any choice differs from the live state: mode, monitor, or the Screen
            // width or height. The button is primary and clickable only then, and ApplyDisplay
            // receives the already clamped resolution.
            R(TGfx, "Tela", "Aplicar a tela", "Modo da janela, resolução e monitor só mudam ao aplicar",
                r => { if (resList == null || resList.Count == 0) return; var res = resList[Mathf.Clamp(pRes, 0, resList.Count - 1)]; bool pend = pMode != CurMode() || pMon != curMon || res.x != Screen.width || res.y != Screen.height;
                    if (Btn(new Rect(r.xMax - 220f, r.y + (r.height - 38f) / 2f, 220f, 38f), pend ? "APLICAR TELA" : "Tela aplicada", pend, TabCols[0]) && pend) ApplyDisplay(res, pMode, pMon, curMon); }, 60f);

            // DESEMPENHO -------------------------------------------------------
            R(TGfx, "Desempenho", "Contador de FPS", "Quadros por segundo no alto da tela (atalho F9)",
                r => { bool on = GfxPrefs.ShowFps; if (Toggle(r, on, TabCols[0])) GfxPrefs.ShowFps = !on; }, 60f, "fps contador quadros f9");
            // For 2.5 s after a copy the button reads "Copiado!", is drawn as secondary and
            // ignores clicks, because of the && !flash check.
            R(TGfx, "Desempenho", "Relatório de desempenho", "Copia placa de vídeo, processador, memória e FPS para colar no Discord",
                r => { Rect br = new Rect(r.xMax - 220f, r.y + (r.height - 38f) / 2f, 220f, 38f); bool flash = Time.unscaledTime - reportCopiedAt < 2.5f;
                    // The time is recorded only after CopyReport returns, which starts the flash
                    // window.
                    if (Btn(br, flash ? "Copiado!" : "COPIAR RELATÓRIO", !flash, TabCols[0]) && !flash) { PerfHud.CopyReport(); reportCopiedAt = Time.unscaledTime; } }, 60f,
                "relatorio desempenho fps copiar discord placa video");

            // SOM --------------------------------------------------------------
            R(TSound, "Volume", "Geral", null, r => volChanged |= SliderCtl(0, r, ref Sfx.VolMaster), 52f, "volume");
            // SliderCtl writes straight into the Sfx volume fields through ref. The distinct ids
            // 0-3 let each slider keep its own drag.
            R(TSound, "Volume", "Música", null, r => volChanged |= SliderCtl(1, r, ref Sfx.VolMusic), 52f, "volume");
            R(TSound, "Volume", "Efeitos e golpes", null, r => volChanged |= SliderCtl(2, r, ref Sfx.VolFx), 52f, "volume");
            R(TSound, "Volume", "Ambiente (chuva, floresta, rio, animais)", null, r => volChanged |= SliderCtl(3, r, ref Sfx.VolAmb), 52f, "volume");
            // The mode is reassigned only when it differs from the current one, unlike the
            // graphics rows that assign any returned segment.
            R(TSound, "Chat de voz (proximidade)", "Modo do microfone", null,
                r => { int s = Seg(r, VoiceChat.ModeNames, VoiceChat.Mode, TabCols[1], false); if (s >= 0 && s != VoiceChat.Mode) VoiceChat.Mode = s; }, 52f, Join(VoiceChat.ModeNames) + " voz");
            // Each click moves to the next microphone. A device name is shown truncated to 34
            // characters with Loc suspended. The fallback label keeps translation, because
            // suspension applies only when dev is not null.
            R(TSound, "Chat de voz (proximidade)", "Microfone", "Clique para trocar de microfone",
                r =>
                {
                    string nm = VoiceChat.MicName;
                    string dev = string.IsNullOrEmpty(nm) ? null : (nm.Length > 34 ? nm.Substring(0, 34) + "…" : nm);
                    Rect b = new Rect(r.x, r.y + (r.height - 38f) / 2f, r.width, 38f);
                    bool sl = Loc.Suspend;
                    if (dev != null) Loc.Suspend = true;
                    if (Btn(b, dev ?? "Padrão do Windows", false, TabCols[1])) VoiceChat.NextMic();
                    Loc.Suspend = sl;
                }, 60f, "mic");
            R(TSound, "Chat de voz (proximidade)", "Ouvir outros jogadores", null,
                r => { bool on = VoiceChat.Hear; if (Toggle(r, on, TabCols[1])) VoiceChat.Hear = !on; }, 52f, "voz");
            // A max of 2 makes the slider run from 0 to 200% with a 100% tick. The value goes
            // through a local copy and the setter runs only when SliderCtl reports a change.
            R(TSound, "Chat de voz (proximidade)", "Volume das vozes", "Todas as vozes dos outros jogadores (até 200%)",
                r => { float v = VoiceChat.Volume; if (SliderCtl(10, r, ref v, 2f)) VoiceChat.Volume = v; }, 60f, "voz volume");
            R(TSound, "Chat de voz (proximidade)", "Volume do meu microfone", "Aumenta ou diminui a sua voz para os outros",
                r => { float v = VoiceChat.MicGain; if (SliderCtl(12, r, ref v, 2f)) VoiceChat.MicGain = v; }, 60f, "voz mic ganho volume");
            R(TSound, "Chat de voz (proximidade)", "Ganho automático", "Deixa a sua voz sempre no mesmo volume (recomendado)",
                r => { bool on = VoiceChat.AutoGain; if (Toggle(r, on, TabCols[1])) VoiceChat.AutoGain = !on; }, 60f, "voz mic ganho agc");
            // The 72 px height leaves 18 px under the slider for the level meter.
            R(TSound, "Chat de voz (proximidade)", "Sensibilidade do microfone", "Microfone aberto: a voz só vai quando a barra passa da marca",
                r =>
                {
                    float v = VoiceChat.Gate;
                    // The slider gets the row minus the 18 px strip that the meter uses.
                    Rect sr = new Rect(r.x, r.y, r.width, r.height - 18f);
                    if (SliderCtl(11, sr, ref v)) VoiceChat.Gate = v;
                    // The meter starts at r.x+4 and is r.width-70 wide, the same as the slider
                    // track (width minus 56 px label minus 14). So the gate mark lines up under
                    // the slider knob.
                    DrawMicMeter(new Rect(r.x + 4f, r.yMax - 14f, r.width - 56f - 14f, 8f), v);
                }, 72f, "voz mic medidor nivel");
            R(TSound, "Chat de voz (proximidade)", "Testar microfone", "Ouça a própria voz como os outros ouvem (no Mundo)",
                r => { bool on = VoiceChat.Loopback; if (Toggle(r, on, TabCols[1])) VoiceChat.Loopback = !on; }, 60f, "voz mic teste eco");
            // Height is 60 plus 40 per listed player, with at least one slot: 3 nearby gives 180
            // px, and none gives 100 px for the empty message. The 40 px step matches the row
            // spacing in DrawNearby.
            R(TSound, "Chat de voz (proximidade)", "Jogadores por perto", "Volume e silenciar de cada jogador", DrawNearby,
                60f, "silenciar mudo voz volume").dynH = () => 60f + Mathf.Max(1, VoiceChat.Nearby(6).Count) * 40f;

            // CONTROLES --------------------------------------------------------
            R(TControls, "Câmera", "Câmera de ação", "Ação  •  mouse gira a câmera  •  botão direito: olhar em volta  •  Ctrl: soltar o cursor  •  C personagem", null, 60f, "mouse cursor");
            // The callback is copied before Open is cleared and volumes are saved, then invoked.
            // The visible predicate hides this row in both tab and search views when no host
            // callback was passed to Draw.
            R(TControls, "Teclas", "Lista de controles", "Todas as teclas do jogo",
                r => { if (Btn(new Rect(r.xMax - 160f, r.y + (r.height - 38f) / 2f, 160f, 38f), "VER", true, TabCols[2]) && showControlsHost != null) { var cb = showControlsHost; Open = false; Sfx.SaveVolumes(); cb(); } }, 60f, "teclado atalhos").visible = () => showControlsHost != null;
            // A C# for-loop variable is shared by all iterations, so each closure captures its own
            // copy in slot.
            for (int i = 0; i < 6; i++)
            {
                int slot = i;
                // Slots 0 and 1 get the weapon-skill description; slots 2-5 get the bar
                // description.
                R(TControls, "Atalhos das habilidades", SkillKeys.SlotNames[slot], slot < 2 ? "Habilidade da arma (escolhida no K)" : "Habilidade da barra 1-4 (escolhida no K)  •  R, X e Shift são fixos", r =>
                {
                    // Capturing holds a single slot, so at most one key button waits for input.
                    // While it waits, PollCapture runs on every draw of that row.
                    bool cap = SkillKeys.Capturing == slot;
                    if (cap) SkillKeys.PollCapture();
                    // Clicking the waiting button cancels the capture (-1). Clicking any other
                    // slot switches capture to that slot.
                    if (Btn(new Rect(r.xMax - 200f, r.y + (r.height - 38f) / 2f, 200f, 38f), cap ? "aperte Q, E ou 1-9..." : "Tecla  " + SkillKeys.LabelOf(slot), !cap, TabCols[2]))
                        SkillKeys.Capturing = cap ? -1 : slot;
                }, 60f, "atalho tecla habilidade q e 1 2 3 4 trocar");
            }
            R(TControls, "Atalhos das habilidades", "Atalhos padrão", "Volta para Q, E e 1-4 (escolher uma tecla que já está em uso troca as duas)", r =>
            {
                // The button is primary only when the keys differ from the defaults, but Btn still
                // reports clicks either way. A click always resets the keys and ends any capture.
                if (Btn(new Rect(r.xMax - 160f, r.y + (r.height - 38f) / 2f, 160f, 38f), "PADRÃO", !SkillKeys.IsDefault, TabCols[2]))
                { SkillKeys.ResetDefault(); SkillKeys.Capturing = -1; }
            }, 60f, "atalho padrao resetar");

            // INTERFACE --------------------------------------------------------
            R(TUi, "Idioma", "Idioma / Language", "Cada idioma aparece escrito nele mesmo", r =>
            {
                // Four languages are listed, each named by Loc.LangName in its own language.
                string[] names = new string[4];
                for (int i = 0; i < 4; i++) names[i] = Loc.LangName(i);
                // Suspending Loc keeps each language name from being translated into the current
                // language.
                bool sl = Loc.Suspend; Loc.Suspend = true;
                int s = Seg(r, names, Loc.Lang, TabCols[3], false);
                Loc.Suspend = sl;
                // After a language switch, every row's cached search key is marked stale so RowKey
                // rebuilds it with the new translations.
                if (s >= 0 && s != Loc.Lang) { Loc.Lang = s; foreach (var row in rows) row.keyLang = -99; }
            }, 60f, "language idioma english espanol deutsch portugues");

            // JOGO -------------------------------------------------------------
            R(TGame, "Câmera", "Tremer a tela", "Golpes e explosões balançam a câmera",
                r => { bool on = CameraPrefs.Shake; if (Toggle(r, on, TabCols[4])) CameraPrefs.Shake = !on; }, 60f, "tremor shake");
            // Mode is written whenever Seg returns a segment, which only happens for a newly
            // chosen one.
            R(TGame, "Combate", "Magias de área", "Segurar e soltar: segure Q/E/R, mire o círculo mágico e solte. Rápido: sai na hora no ponto da mira",
                r => { int s = Seg(r, CastAim.ModeNames, CastAim.Mode, TabCols[4], false); if (s >= 0) CastAim.Mode = s; }, 60f,
                "mira circulo magia cajado orbe area lancamento rapido automatica cast");
        }

        /// <summary>
        /// Builds the lowercase-normalized text that search matches against, cached per language.
        /// </summary>
        static string RowKey(Row r)
        {
            // Cache hit: same language and already built.
            if (r.keyLang == Loc.Lang && r.key != null) return r.key;
            r.keyLang = Loc.Lang;
            // texto cru + traduzido, para achar nos dois idiomas
            string raw = r.label + " " + r.desc + " " + r.sec + " " + Tabs[r.tab] + " " + r.words;
            // The second half holds the translated label, description, section and tab name.
            // Searching then matches words in either the raw text or the current language. For
            // example, an English player can find "Vegetação" by its translated label.
            string tx = Loc.T(r.label) + " " + Loc.T(r.desc ?? "") + " " + Loc.T(r.sec) + " " + Loc.T(Tabs[r.tab]);
            // Each search word is also run through GfxPrefs.LevelText, so translated level names
            // are searchable too.
            if (r.words != null)
                foreach (string w in r.words.Split(' '))
                    tx += " " + GfxPrefs.LevelText(w);
            // Both halves pass through Gui.SearchNorm so that they compare the same way as the
            // normalized query.
            r.key = Gui.SearchNorm(raw) + " " + Gui.SearchNorm(tx);
            return r.key;
        }

        // API ----------------------------------------------------------------
        public static void Draw(Action showControls = null)
        {
            // Runs for every GUI event while open. Layout, input and drawing all happen in this
            // one pass.
            if (!Open) return;
            // The host callback is refreshed on each call, so passing null on a later call hides
            // the controls-list row.
            showControlsHost = showControls;
            // Rows are built once, on the first open.
            if (rows == null) BuildRows();
            // A PlayerPrefs failure falls back to the graphics tab.
            if (tab < 0) { try { tab = Mathf.Clamp(PlayerPrefs.GetInt("av_optTab", TGfx), 0, Tabs.Length - 1); } catch { tab = TGfx; } }
            // Refreshes the monitor list and the pending display choices on every pass, before any
            // row reads them.
            PrepDisplay();
            Event e = Event.current;
            // Esc is consumed here so nothing behind the window reacts to it. The first press
            // clears an active search and its keyboard focus; the next press closes.
            if (e.type == EventType.KeyDown && e.keyCode == KeyCode.Escape)
            {
                e.Use();
                if (!string.IsNullOrEmpty(search)) { search = ""; GUIUtility.keyboardControl = 0; }
                else { Close(); return; }
            }

            // Dark backdrop over the whole screen behind the window.
            Gui.Rect(new Rect(0, 0, Gui.W, Gui.H), new Color(0f, 0f, 0f, 0.45f));
            // The window is at most 1200×820 and keeps a 24 px margin on each side on smaller
            // screens.
            float W = Mathf.Min(1200f, Gui.W - 48f), H = Mathf.Min(820f, Gui.H - 48f);
            Rect box = new Rect(Gui.W / 2f - W / 2f, Gui.H / 2f - H / 2f, W, H);
            Gui.GlassPanel(box);
            Gui.OrnateTitle(box.center.x, box.y + 42f, "Opções");
            // Returning right after Close skips drawing the rest for this event.
            if (Gui.GlassClose(new Rect(box.xMax - 60f, box.y + 22f, 36f, 36f))) { Close(); return; }

            // Computed before the search box is drawn, so tab highlighting uses last pass's search
            // state. It is recomputed after the search box.
            bool isSearch = !string.IsNullOrEmpty(search) && search.Trim().Length > 0;

            // painel lateral: as abas (a busca procura em todas)
            Rect side = new Rect(box.x + 24f, box.y + 84f, 236f, box.height - 84f - 52f);
            Gui.GlassSide(side);
            // No tab is highlighted during a search. Clicking a tab ends the search, scrolls to
            // the top, drops focus and any slider drag, and saves the tab.
            for (int i = 0; i < Tabs.Length; i++)
                if (Gui.PillTab(new Rect(side.x + 12f, side.y + 14f + i * 54f, side.width - 24f, 44f), Tabs[i], TabIcons[i], TabCols[i], !isSearch && tab == i, 16))
                {
                    tab = i; scroll = 0f; search = ""; GUIUtility.keyboardControl = 0; dragging = -1;
                    try { PlayerPrefs.SetInt("av_optTab", i); } catch { }
                }
            // The preset card at the bottom of the side panel shows the current graphics preset
            // name in the graphics tab color.
            string preset = GfxPrefs.PresetName(GfxPrefs.Preset);
            Rect card = new Rect(side.x + 12f, side.yMax - 50f, side.width - 24f, 36f);
            Color pc = TabCols[TGfx];
            Gui.RoundRect(card, new Color(pc.r, pc.g, pc.b, .1f), 8f); Gui.RoundFrame(card, new Color(pc.r, pc.g, pc.b, .35f), 1f, 8f);
            Gui.TextFit(new Rect(card.x + 12f, card.y, card.width - 24f, card.height), preset, 14, pc, TextAnchor.MiddleCenter);
            Gui.Text(new Rect(card.x, card.y - 22f, card.width, 18f), "Gráficos", 12, Gui.GlassHint, TextAnchor.UpperCenter);

            // área da direita
            Rect rgt = new Rect(box.x + 24f + 236f + 20f, box.y + 84f, box.xMax - 24f - (box.x + 24f + 236f + 20f), box.height - 84f - 52f);
            // The search box takes at most 380 px or half of the right area, whichever is smaller.
            Rect buscaR = new Rect(rgt.x, rgt.y, Mathf.Min(380f, rgt.width * .5f), 40f);
            string ant = search;
            search = Gui.SearchBox(buscaR, search, "OptSearch", "Buscar opção em todas as abas…");
            // New search text restarts the list at the top.
            if (search != ant) scroll = 0f;
            isSearch = !string.IsNullOrEmpty(search) && search.Trim().Length > 0;

            // filtra as linhas
            var vis = new List<Row>();
            // In search mode the rows from all tabs are candidates, still subject to each row's
            // visible predicate.
            if (isSearch)
            {
                // The normalized query is split on spaces. Empty tokens from repeated spaces are
                // skipped below.
                string[] tk = Gui.SearchNorm(search.Trim()).Split(' ');
                foreach (var rr in rows)
                {
                    if (rr.visible != null && !rr.visible()) continue;
                    string key = RowKey(rr); bool ok = true;
                    // Every token must occur in the key (AND, ordinal). For example, "voz volume"
                    // matches the voice volume rows but not "Geral", whose key lacks "voz".
                    foreach (string t in tk) if (t.Length > 0 && key.IndexOf(t, StringComparison.Ordinal) < 0) { ok = false; break; }
                    if (ok) vis.Add(rr);
                }
            }
            else foreach (var rr in rows) if (rr.tab == tab && (rr.visible == null || rr.visible())) vis.Add(rr);

            // The header line shows the number of results while searching, otherwise the tab
            // subtitle.
            Gui.TextFit(new Rect(buscaR.xMax + 20f, buscaR.y, rgt.xMax - buscaR.xMax - 20f, buscaR.height),
                isSearch ? vis.Count + " resultado(s)" : TabSubs[tab], 15, Gui.GlassSub, TextAnchor.MiddleRight);

            Rect panel = new Rect(rgt.x, rgt.y + 54f, rgt.width, rgt.height - 54f);
            Gui.GlassInset(panel);
            Rect vp = new Rect(panel.x + 14f, panel.y + 10f, panel.width - 28f, panel.height - 20f);
            // Content height is computed with the same rules as the drawing loop: 32 px for each
            // new section header plus each row's height and an 8 px gap.
            float total = 0f;
            { string lastS0 = null; foreach (var rr in vis) { string s0 = isSearch ? Tabs[rr.tab] + "  ·  " + rr.sec : rr.sec; if (s0 != lastS0) { total += 32f; lastS0 = s0; } total += rr.H + 8f; } }
            // Zero when everything fits, which disables both scrolling and the scrollbar.
            float maxScroll = Mathf.Max(0f, total - vp.height);
            // Each wheel delta unit scrolls 30 px, but only with the pointer over the panel.
            if (e.type == EventType.ScrollWheel && panel.Contains(e.mousePosition)) { scroll = Mathf.Clamp(scroll + e.delta.y * 30f, 0f, maxScroll); e.Use(); }
            // Clamped again every pass because the content can shrink, for example when the search
            // narrows.
            scroll = Mathf.Clamp(scroll, 0f, maxScroll);

            // With no rows, the loop below draws nothing and this hint stands alone.
            if (vis.Count == 0) Gui.Text(new Rect(vp.x, vp.y + 40f, vp.width, 26f), "Nada encontrado. Tente outra palavra.", 16, Gui.GlassSub, TextAnchor.UpperCenter);

            // Cleared here so only slider changes from this pass trigger ApplyVolumes.
            volChanged = false;
            // Inside the group, coordinates are relative to the viewport, so mouse and rows share
            // the origin (0,0).
            GUI.BeginGroup(vp);
            Vector2 mouse = e.mousePosition;
            // mIn is computed in group-local coordinates; controls test it together with their own
            // rects.
            mIn = mouse.x >= 0 && mouse.y >= 0 && mouse.x <= vp.width && mouse.y <= vp.height;
            // Starting at -scroll shifts every row up by the scroll offset.
            float yy = -scroll;
            { string lastSec = null; foreach (var rr in vis)
            {
                string sec = isSearch ? Tabs[rr.tab] + "  ·  " + rr.sec : rr.sec;
                // Headers are drawn only when inside the viewport but always advance yy, so the
                // layout matches the total computed above.
                if (sec != lastSec) { if (yy + 32f > 0 && yy < vp.height) Gui.MenuSection(new Rect(0, yy + 4f, vp.width, 24f), sec); yy += 32f; lastSec = sec; }
                float rh = rr.H; Rect rr_ = new Rect(0, yy, vp.width, rh); yy += rh + 8f;
                // Off-screen rows are skipped only after yy has advanced, so visible rows keep
                // their positions.
                if (rr_.yMax < 0 || rr_.y > vp.height) continue;
                DrawRow(rr_, rr, mouse);
            } }
            // Clearing mIn stops any control outside the viewport from reacting to hover or
            // clicks.
            GUI.EndGroup(); mIn = false;
            // Thumb height is the visible fraction of the panel track: total 1600 and viewport 640
            // give 40% of the track. Its top moves by scroll/total of the track.
            if (maxScroll > 0f) { float ph = vp.height / Mathf.Max(1f, total); Gui.RoundRect(new Rect(panel.xMax - 8f, panel.y + 8f + (scroll / total) * (panel.height - 16f), 4f, (panel.height - 16f) * ph), new Color(1f, 1f, 1f, .25f), 2f); }

            Gui.Text(new Rect(box.x, box.yMax - 34f, box.width, 20f), "Esc fecha  ·  a busca procura em todas as abas  ·  os ajustes valem na hora e ficam salvos", 13, Gui.GlassHint, TextAnchor.UpperCenter);
            // One apply per pass after all volume sliders have written their fields.
            if (volChanged) Sfx.ApplyVolumes();
            // Releasing the mouse anywhere ends a drag. Only then are per-player volumes and the
            // main volumes saved and a click played, instead of on every drag step.
            if (e.type == EventType.MouseUp && dragging >= 0)
            {
                dragging = -1; if (pvolDirty) { pvolDirty = false; VoiceChat.SavePlayerVolumes(); }
                Sfx.SaveVolumes(); Sfx.Play(Snd.Click, 0.7f, 1f, 0);
            }
        }

        /// <summary>
        /// Saves the same data as a drag release, then hides the window and drops any drag and
        /// keyboard focus.
        /// </summary>
        static void Close()
        {
            if (pvolDirty) { pvolDirty = false; VoiceChat.SavePlayerVolumes(); }
            Sfx.SaveVolumes();
            Open = false; dragging = -1; GUIUtility.keyboardControl = 0;
        }

        // LINHAS ----------------------------------------------------------------

        static void DrawRow(Rect rr, Row row, Vector2 mouse)
        {
            // Hover requires mIn, so a row outside the viewport group never shows hover.
            bool hover = mIn && rr.Contains(mouse);
            // Full-width rows draw their own background and content, so no row panel is drawn for
            // them.
            if (row.full != null) { row.full(rr); return; }
            Gui.GlassRow(rr, hover);
            // Label column width: the full row minus padding without a control, otherwise 42% of
            // the row but at least 200 px. An 800 px row gives 336 px.
            float wL = row.ctl == null ? rr.width - 32f : Mathf.Max(200f, rr.width * 0.42f);
            Rect labRect = new Rect(rr.x + 16f, rr.y, wL, rr.height);
            // A live warning replaces the static description and is drawn in orange.
            string dyn = row.dynDesc != null ? row.dynDesc() : null;
            // With nothing under the label, it is centered vertically alone.
            if (string.IsNullOrEmpty(row.desc) && dyn == null)
                Gui.TextFit(labRect, row.label, 16, hover ? Color.white : new Color(.92f, .94f, .98f), TextAnchor.MiddleLeft, 1);
            else
            {
                // Label (24 px) and description (18 px) form a 44 px block, centered in the row
                // but at least 6 px from the top.
                float y0 = rr.y + Mathf.Max(6f, (rr.height - 44f) / 2f);
                Gui.TextFit(new Rect(labRect.x, y0, labRect.width, 24f), row.label, 16, hover ? Color.white : new Color(.92f, .94f, .98f), TextAnchor.MiddleLeft, 1);
                if (dyn != null) Gui.TextFit(new Rect(labRect.x, y0 + 24f, labRect.width, 18f), dyn, 12, new Color(1f, .62f, .45f), TextAnchor.MiddleLeft);
                else Gui.TextFit(new Rect(labRect.x, y0 + 24f, labRect.width, 18f), row.desc, 12, Gui.GlassSub, TextAnchor.MiddleLeft);
            }
            if (row.ctl == null) return;
            // The control gets the rest of the row after the label column plus 16 px gaps, inset 8
            // px top and bottom.
            Rect cr = new Rect(rr.x + 16f + wL + 16f, rr.y + 8f, rr.xMax - 16f - (rr.x + 16f + wL + 16f), rr.height - 16f);
            // A throwing control is logged and skipped, so the rest of the window still draws this
            // pass.
            try { row.ctl(cr); } catch (Exception ex) { Debug.LogWarning("Opções: " + ex.Message); }
        }

        // CONTROLES --------------------------------------------------------------

        /// <summary>Segmentos iguais: clique escolhe. Retorna a opção clicada ou -1.</summary>
        static int Seg(Rect r, string[] names, int sel, Color tc, bool level, int dim = -1)
        {
            // Segment width is the row width minus the 6 px gaps, split evenly: 400 px with 3
            // names gives (400-12)/3 ≈ 129 px. Height is at most 38 px.
            Event e = Event.current;
            int n = names.Length; float gap = 6f, w = (r.width - gap * (n - 1)) / n, h = Mathf.Min(38f, r.height);
            int click = -1;
            for (int i = 0; i < n; i++)
            {
                Rect b = new Rect(r.x + i * (w + gap), r.y + (r.height - h) / 2f, w, h);
                // on marks the saved choice and hov needs mIn, so only segments inside the
                // viewport react.
                bool on = i == sel, hov = mIn && b.Contains(e.mousePosition);
                Gui.RoundRect(b, on ? new Color(tc.r, tc.g, tc.b, .26f) : new Color(1f, 1f, 1f, hov ? .1f : .04f), 8f);
                Gui.RoundFrame(b, on ? new Color(tc.r, tc.g, tc.b, .85f) : new Color(1f, 1f, 1f, hov ? .3f : .14f), on ? 1.5f : 1f, 8f);
                // Level names are shown through GfxPrefs.LevelText and drawn with Loc suspended,
                // as other text that must not pass through Loc.
                string label = level ? GfxPrefs.LevelText(names[i]) : names[i];
                bool sl = Loc.Suspend; if (level) Loc.Suspend = true;
                Gui.TextFit(new Rect(b.x + 6f, b.y, b.width - 12f, b.height), label, 14,
                    on ? (i == dim ? new Color(1f, .7f, .55f) : Color.white) : new Color(1f, 1f, 1f, i == dim ? (hov ? .6f : .35f) : (hov ? .95f : .75f)), TextAnchor.MiddleCenter, on ? 1 : 0);
                Loc.Suspend = sl;
                // The event is consumed on any left click, even on the already selected segment.
                if (hov && e.type == EventType.MouseDown && e.button == 0) { click = i; e.Use(); }
            }
            // Only a different choice is reported, with a local click sound. Clicking the current
            // segment returns -1.
            if (click >= 0 && click != sel) { using (NetSync.Local()) Sfx.Play(Snd.Click, .55f, 1.1f, 0); return click; }
            return -1;
        }

        /// <summary>
        /// Returns true on a click and leaves the state unchanged; callers store !on themselves.
        /// </summary>
        static bool Toggle(Rect r, bool on, Color tc)
        {
            Event e = Event.current;
            Rect sw = new Rect(r.xMax - 58f, r.y + (r.height - 28f) / 2f, 58f, 28f);
            // The clickable area is the rightmost 200 px of the control rect, covering both the
            // switch and its "Ligado"/"Desligado" text.
            Rect hit = new Rect(r.xMax - 200f, r.y, 200f, r.height);
            bool hov = mIn && hit.Contains(e.mousePosition);
            Gui.RoundRect(sw, on ? new Color(tc.r, tc.g, tc.b, .75f) : new Color(1f, 1f, 1f, hov ? .16f : .1f), 14f);
            Gui.RoundFrame(sw, on ? new Color(tc.r, tc.g, tc.b, 1f) : new Color(1f, 1f, 1f, .3f), 1f, 14f);
            // The knob sits at the right end when on and at the left end when off.
            Gui.RoundRect(new Rect(on ? sw.xMax - 25f : sw.x + 3f, sw.y + 3f, 22f, 22f), on ? Color.white : new Color(.85f, .88f, .94f), 11f);
            Gui.Text(new Rect(sw.x - 150f, r.y, 138f, r.height), on ? "Ligado" : "Desligado", 14, on ? tc : Gui.GlassSub, TextAnchor.MiddleRight);
            if (hov && e.type == EventType.MouseDown && e.button == 0) { e.Use(); using (NetSync.Local()) Sfx.Play(Snd.Click, .6f, 1.1f, 0); return true; }
            return false;
        }

        /// <summary>
        /// Primary buttons are filled with the tab color; others are outlined.
        /// </summary>
        static bool Btn(Rect b, string text, bool primary, Color tc)
        {
            Event e = Event.current;
            bool hov = mIn && b.Contains(e.mousePosition);
            if (primary)
            {
                Gui.RoundRect(b, new Color(tc.r, tc.g, tc.b, hov ? .95f : .8f), 8f);
                Gui.TextFit(new Rect(b.x + 8f, b.y, b.width - 16f, b.height), text, 15, new Color(.14f, .1f, .05f), TextAnchor.MiddleCenter);
            }
            else
            {
                Gui.RoundRect(b, new Color(1f, 1f, 1f, hov ? .13f : .06f), 8f);
                Gui.RoundFrame(b, new Color(1f, 1f, 1f, hov ? .35f : .18f), 1f, 8f);
                Gui.TextFit(new Rect(b.x + 8f, b.y, b.width - 16f, b.height), text, 15, hov ? Color.white : new Color(1f, 1f, 1f, .85f), TextAnchor.MiddleCenter);
            }
            // A click is reported whether the button is primary or not. Callers that need a
            // disabled state check it themselves, as the display and report rows do.
            if (hov && e.type == EventType.MouseDown && e.button == 0) { e.Use(); using (NetSync.Local()) Sfx.Play(Snd.Click, .6f, 1f, 0); return true; }
            return false;
        }

        /// <summary>◀ valor ▶ — retorna -1, 0 ou 1.</summary>
        static int Stepper(Rect r, string value, bool translate)
        {
            // Buttons and value box are at most 38 px tall and vertically centered in the rect.
            float h = Mathf.Min(38f, r.height), y = r.y + (r.height - h) / 2f;
            int st = 0;
            // The left button reports -1 and the right button reports +1.
            if (Btn(new Rect(r.x, y, 44f, h), "<", false, Color.white)) st = -1;
            Gui.RoundRect(new Rect(r.x + 50f, y, r.width - 100f, h), new Color(1f, 1f, 1f, .05f), 8f);
            // With translate false the value text is drawn with Loc suspended, so sizes and
            // monitor names are shown as they are.
            bool sl = Loc.Suspend; if (!translate) Loc.Suspend = true;
            Gui.TextFit(new Rect(r.x + 58f, y, r.width - 116f, h), value, 16, Color.white, TextAnchor.MiddleCenter);
            Loc.Suspend = sl;
            if (Btn(new Rect(r.xMax - 44f, y, 44f, h), ">", false, Color.white)) st = 1;
            return st;
        }

        /// <summary>Barra de volume arrastável; grava direto no ponteiro. max passa de 100% (ex.: volume das vozes).</summary>
        static bool SliderCtl(int id, Rect r, ref float v, float max = 1f)
        {
            // Changes v only while this slider's id owns the drag, and returns true only then.
            Event e = Event.current;
            float bw = 56f;
            // Knob position is the value as a fraction of max: v 1.5 with max 2 gives 0.75.
            float t = Mathf.Clamp01(v / max);
            Rect track = new Rect(r.x + 4f, r.y + r.height / 2f - 4f, r.width - bw - 14f, 8f);
            Gui.RoundRect(track, new Color(1f, 1f, 1f, .14f), 4f);
            // The fill is never narrower than 8 px, so a zero volume still shows a rounded stub.
            Gui.RoundRect(new Rect(track.x, track.y, Mathf.Max(8f, track.width * t), track.height), new Color(1f, .84f, .38f, .95f), 4f);
            // With max 2 the tick sits at half the track width, which is where 100% lies.
            if (max > 1f) Gui.Rect(new Rect(track.x + track.width / max - 1f, track.y - 3f, 2f, track.height + 6f), new Color(1f, 1f, 1f, .45f)); // marca o 100%
            Rect knob = new Rect(track.x + track.width * t - 9f, track.center.y - 9f, 18f, 18f);
            Gui.RoundRect(knob, Color.white, 9f); Gui.RoundFrame(knob, new Color(1f, .84f, .38f, 1f), 1.5f, 9f);
            bool sl = Loc.Suspend; Loc.Suspend = true;
            // The readout is v×100 rounded, so 1.5 shows "150%".
            Gui.Text(new Rect(r.xMax - bw, r.y, bw, r.height), Mathf.RoundToInt(v * 100f) + "%", 16, Color.white, TextAnchor.MiddleRight, bold: 1);
            Loc.Suspend = sl;
            // The grab area extends 10 px past each end and 14 px above and below the 8 px track.
            Rect hitArea = new Rect(track.x - 10f, track.y - 14f, track.width + 20f, track.height + 28f);
            // A press inside the grab area claims the drag. From then on, position updates do not
            // need hover, so the drag continues after the pointer leaves the track.
            if (mIn && e.type == EventType.MouseDown && e.button == 0 && hitArea.Contains(e.mousePosition)) dragging = id;
            if (dragging == id && (e.type == EventType.MouseDrag || e.type == EventType.MouseDown))
            {
                // The pointer x is mapped to the track and scaled by max. A press also jumps the
                // value to the click point.
                float nv = Mathf.Clamp01((e.mousePosition.x - track.x) / track.width) * max;
                // Within 3% of max around 100% the value snaps to exactly 1. With max 2, anything
                // from 0.94 to 1.06 becomes 1.
                if (max > 1f && Mathf.Abs(nv - 1f) < .03f * max) nv = 1f; // encaixa no 100%
                e.Use();
                // Changes under 0.001 are ignored, so a still pointer reports no change.
                if (Mathf.Abs(nv - v) > .001f) { v = nv; return true; }
            }
            return false;
        }

        /// <summary>
        /// Three preset cards side by side, each a third of the row minus two 12 px gaps.
        /// </summary>
        static void DrawPresets(Rect rr)
        {
            Event e = Event.current;
            int cur = GfxPrefs.Preset;
            Color tc = TabCols[TGfx];
            float gap = 12f, bw = (rr.width - gap * 2f) / 3f, bh = 72f;
            string[] sub = { "PCs fracos e placas integradas", "Mais FPS: menos efeitos e sombras", "O visual completo do jogo" };
            string[] icon = { "wings", "flame", "gem" };
            // Display position maps to preset id: light (2) first, then performance (0), then
            // quality (1). cur matches against these ids.
            int[] val = { 2, 0, 1 };
            for (int i = 0; i < 3; i++)
            {
                Rect b = new Rect(rr.x + i * (bw + gap), rr.y, bw, bh);
                bool hov = mIn && b.Contains(e.mousePosition), on = cur == val[i];
                Gui.GlassRow(b, hov, on);
                if (on) { Gui.RoundRect(new Rect(b.x + 1f, b.y + 12f, 3f, b.height - 24f), tc, 2f); Gui.RoundFrame(b, new Color(tc.r, tc.g, tc.b, .8f), 1.5f, 5f); }
                Rect icoR = new Rect(b.x + 14f, b.y + 14f, 44f, 44f);
                Gui.RoundRect(icoR, new Color(tc.r, tc.g, tc.b, (hov || on) ? .3f : .14f), 8f);
                Gui.Glyph(new Rect(icoR.x + 12f, icoR.y + 12f, 20f, 20f), icon[i], hov || on ? Color.white : tc);
                Rect txt = new Rect(icoR.xMax + 14f, b.y, b.xMax - icoR.xMax - 26f, bh);
                Gui.TextFit(new Rect(txt.x, b.y + 13f, txt.width, 26f), GfxPrefs.PresetName(val[i]), 19, on ? tc : (hov ? Color.white : new Color(.92f, .94f, .98f)), TextAnchor.MiddleLeft, 1);
                Gui.TextFit(new Rect(txt.x, b.y + 40f, txt.width, 18f), sub[i], 12, Gui.GlassSub, TextAnchor.MiddleLeft);
                if (hov && e.type == EventType.MouseDown && e.button == 0)
                {
                    e.Use();
                    using (NetSync.Local()) Sfx.Play(Snd.Click, 0.6f, 1.1f, 0f);
                    // Clicking applies the preset even when it is already active.
                    GfxPrefs.ApplyPreset(val[i]);
                }
            }
            Rect cust = new Rect(rr.x, rr.y + bh + 10f, rr.width, 28f);
            // A preset of -1 means a setting has been changed away from a preset. The chip and
            // hint then invite picking a mode again.
            if (cur == -1)
            {
                string cn = "Personalizado";
                // The chip is sized from the translated text width plus 30 px, since Gui.Text
                // draws the translated string.
                float cw = Gui.TextWidth(Loc.T(cn), 14) + 30f;
                Rect chip = new Rect(cust.x, cust.y, cw, 26f);
                Gui.RoundRect(chip, new Color(tc.r, tc.g, tc.b, .2f), 13f); Gui.RoundFrame(chip, new Color(tc.r, tc.g, tc.b, .75f), 1f, 13f);
                Gui.Text(chip, cn, 14, tc, TextAnchor.MiddleCenter);
                Gui.TextFit(new Rect(chip.xMax + 12f, cust.y, cust.width - cw - 12f, 26f), "Você mudou algum ajuste abaixo. Escolha um modo para voltar ao pronto.", 13, Gui.GlassSub, TextAnchor.MiddleLeft);
            }
            else Gui.TextFit(new Rect(cust.x, cust.y, cust.width, 26f), "Mudar qualquer ajuste abaixo vira \"Personalizado\".", 13, Gui.GlassHint, TextAnchor.MiddleLeft);
        }

        static void DrawNearby(Rect r)
        {
            // At most 6 players are listed, the same call the row's dynH uses for its height.
            var list = VoiceChat.Nearby(6);
            if (list.Count == 0) { Gui.TextFit(new Rect(r.x, r.y, r.width, 30f), "Ninguém por perto para silenciar (só online)", 14, Gui.GlassSub, TextAnchor.MiddleLeft); return; }
            float y = r.y;
            for (int i = 0; i < list.Count; i++)
            {
                var rem = list[i];
                // Mute state and per-player volume are looked up by player name.
                bool muted = VoiceChat.IsMuted(rem.name);
                bool talking = VoiceChat.I != null && VoiceChat.I.IsSpeaking(rem.id);
                Rect rr = new Rect(r.x, y, r.width, 34f);
                Gui.RoundRect(rr, new Color(1f, 1f, 1f, .05f), 6f);
                float nameW = Mathf.Min(170f, rr.width * .3f);
                // Player names are drawn with Loc suspended so they are never translated.
                bool sl = Loc.Suspend; Loc.Suspend = true;
                Gui.TextFit(new Rect(rr.x + 10f, rr.y + 4f, nameW - 30f, 26f), rem.name, 15, muted ? new Color(1f, 1f, 1f, .4f) : Color.white, TextAnchor.MiddleLeft, 1);
                Loc.Suspend = sl;
                if (talking && !muted) VoiceChat.DrawNameMic(new Rect(rr.x + nameW - 16f, rr.y + 5f, 18f, 24f));
                float pv = VoiceChat.PlayerVolume(rem.name);
                // The slider fills the space between the name column and the 150 px mute button,
                // with 8 and 10 px gaps.
                Rect sr = new Rect(rr.x + nameW + 8f, rr.y, rr.width - nameW - 8f - 150f - 10f, rr.height);
                // Slider ids start at 20 so they never collide with the volume sliders (0-12). The
                // change is only marked dirty here and is saved on drag release or Close.
                if (SliderCtl(20 + i, sr, ref pv, 2f)) { VoiceChat.SetPlayerVolume(rem.name, pv, false); pvolDirty = true; }
                // The button is primary while the player is muted and turns the voice back on.
                if (Btn(new Rect(rr.xMax - 150f, rr.y + 2f, 146f, 30f), muted ? "Ativar voz" : "Silenciar", muted, TabCols[1]))
                    VoiceChat.SetMuted(rem.name, !muted);
                // 40 px per player, a 34 px row plus a 6 px gap, matching the dynH step.
                y += 40f;
            }
        }

        /// <summary>Medidor de entrada do microfone com a marca do silêncio.</summary>
        static void DrawMicMeter(Rect mb, float gate)
        {
            // VoiceChat.I may be null. When it is null or the mic is not running, a text message
            // replaces the meter.
            VoiceChat vc = VoiceChat.I;
            if (vc == null || !vc.MicRunning)
            {
                // A reported mic error takes priority. Otherwise mode 0 shows "mic off", and other
                // modes say the level appears once in the world.
                string msg = vc != null && !string.IsNullOrEmpty(vc.MicError) ? vc.MicError
                           : VoiceChat.Mode == 0 ? "Microfone desligado" : "Entre no Mundo para ver o nível do microfone";
                Gui.TextFit(new Rect(mb.x, mb.y - 5f, mb.width, 16f), msg, 11, Gui.GlassHint, TextAnchor.MiddleLeft);
                return;
            }
            Gui.RoundRect(mb, new Color(1f, 1f, 1f, .1f), 3f);
            bool open = vc.MicOpen;
            // The bar width is the live level as a fraction of the meter, at least 4 px. It turns
            // green while the gate is open.
            Gui.RoundRect(new Rect(mb.x, mb.y, Mathf.Max(4f, mb.width * vc.MicMeter), mb.height), open ? new Color(.5f, 1f, .6f, .95f) : new Color(1f, 1f, 1f, .45f), 3f);
            // The gate mark sits at gate×width: 0.3 on a 300 px meter is 90 px from the left.
            Gui.Rect(new Rect(mb.x + mb.width * gate - 1f, mb.y - 3f, 2f, mb.height + 6f), new Color(1f, .84f, .38f, 1f));
        }

        // MONITOR ---------------------------------------------------------------
        public static readonly string[] ModeNames = { "Tela cheia", "Janela sem borda", "Janela" };
        /// <summary>
        /// Same order as ModeNames, so a segment index picks its FullScreenMode directly.
        /// </summary>
        static readonly FullScreenMode[] Modes = { FullScreenMode.ExclusiveFullScreen, FullScreenMode.FullScreenWindow, FullScreenMode.Windowed };
        /// <summary>
        /// Pending display choices. -1 means PrepDisplay takes the value from the live screen. -2
        /// differs from any monitor index, so the first pass builds the resolution list.
        /// </summary>
        static int pMode = -1, pRes = -1, pMon = -1, resForMon = -2;
        /// <summary>
        /// Reused list, refilled by CurMon on every Draw.
        /// </summary>
        static readonly List<DisplayInfo> displays = new List<DisplayInfo>();

        /// <summary>
        /// After the first scene loads, the frame rate setting is applied, except in batch mode.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        static void InitDisplay()
        {
            if (Application.isBatchMode) return; // servidor sem tela
            GfxPrefs.ApplyFrameRate();
        }

        /// <summary>
        /// FullScreenWindow and any other mode not listed map to 1, borderless.
        /// </summary>
        static int CurMode()
        {
            switch (Screen.fullScreenMode) { case FullScreenMode.Windowed: return 2; case FullScreenMode.ExclusiveFullScreen: return 0; default: return 1; }
        }

        /// <summary>
        /// Finds the monitor holding the main window by matching name, size and work-area x. It
        /// returns 0 when no entry matches or the layout query failed.
        /// </summary>
        static int CurMon()
        {
            displays.Clear();
            // A failing layout query is swallowed and leaves the list empty.
            try { Screen.GetDisplayLayout(displays); } catch { }
            DisplayInfo wd = Screen.mainWindowDisplayInfo;
            for (int i = 0; i < displays.Count; i++)
                if (displays[i].name == wd.name && displays[i].width == wd.width && displays[i].height == wd.height
                    && displays[i].workArea.x == wd.workArea.x) return i;
            return 0;
        }

        static List<Vector2Int> resList;
        /// <summary>
        /// Lists the resolutions offered for one monitor, largest first.
        /// </summary>
        static void BuildRes(int mon)
        {
            // Recording the monitor lets PrepDisplay tell when this list is stale.
            resForMon = mon;
            resList = new List<Vector2Int>();
            int mw = 0, mh = 0;
            if (mon >= 0 && mon < displays.Count) { mw = displays[mon].width; mh = displays[mon].height; }
            foreach (var sr in Screen.resolutions)
            {
                var v = new Vector2Int(sr.width, sr.height);
                // Sizes larger than the monitor are skipped, and duplicates (the same size at
                // other refresh rates) are added once.
                if (mw > 0 && (v.x > mw || v.y > mh)) continue; // cabe neste monitor
                if (!resList.Contains(v)) resList.Add(v);
            }
            Vector2Int[] extra = { new Vector2Int(3840, 2160), new Vector2Int(2560, 1440), new Vector2Int(1920, 1080), new Vector2Int(1600, 900), new Vector2Int(1366, 768), new Vector2Int(1280, 720) };
            foreach (var v in extra)
                if (!resList.Contains(v) && (mw == 0 || (v.x <= mw && v.y <= mh))) resList.Add(v);
            // The monitor's own size is always offered.
            if (mw > 0 && !resList.Contains(new Vector2Int(mw, mh))) resList.Add(new Vector2Int(mw, mh)); // sempre inclui a do monitor
            // Sorted by width, then height, descending, which the resolution stepper's direction
            // relies on.
            resList.Sort((a, b) => b.x != a.x ? b.x.CompareTo(a.x) : b.y.CompareTo(a.y));
        }
        /// <summary>
        /// Picks the list entry with the smallest sum of width and height differences.
        /// </summary>
        static int NearestRes(int w, int h)
        {
            int best = 0; long bd = long.MaxValue;
            for (int i = 0; i < resList.Count; i++)
            {
                // For example, a 1850×1000 window is 150 from 1920×1080 and 350 from 1600×900, so
                // 1920×1080 wins. Ties keep the earlier, larger entry.
                long d = (long)Mathf.Abs(resList[i].x - w) + Mathf.Abs(resList[i].y - h);
                if (d < bd) { bd = d; best = i; }
            }
            // An empty list returns 0; the rows that read resList return early when it is empty.
            return best;
        }

        static int curMon;
        /// <summary>
        /// Keeps the pending choices valid for the current display setup on each Draw.
        /// </summary>
        static void PrepDisplay()
        {
            curMon = CurMon();
            // A pending monitor beyond the current count, for example after unplugging, falls back
            // to the monitor holding the window.
            if (pMon < 0 || pMon >= Mathf.Max(1, displays.Count)) pMon = curMon;
            if (pMode < 0) pMode = CurMode();
            // A list built for another monitor, or cleared after a move, is rebuilt.
            if (resList == null || resForMon != pMon)
            {
                BuildRes(pMon);
                pRes = -1; // reelege pelo tamanho atual
            }
            // An invalid index is re-picked as the size closest to the current window.
            if (pRes < 0 || pRes >= resList.Count) pRes = NearestRes(Screen.width, Screen.height);
        }

        // Monitor mudou: move a janela (pode trocar a resolução do monitor) e RE-APLICA a
        // resolução depois — o menu mostra o que ficou, senão fica desalinhado com a tela.
        static void ApplyDisplay(Vector2Int res, int mode, int mon, int curMon)
        {
            // The mode index is clamped to the three entries in Modes.
            var fm = Modes[Mathf.Clamp(mode, 0, 2)];
            // The window is moved only to another valid monitor. Otherwise the resolution is set
            // in place.
            if (mon != curMon && mon >= 0 && mon < displays.Count)
            {
                var d = displays[mon];
                // In windowed mode the window is centered on the target monitor: a 1920×1080
                // window on a 2560×1440 display gets (320, 180). Other modes use (0, 0).
                Vector2Int pos = fm == FullScreenMode.Windowed ? new Vector2Int(Mathf.Max(0, (d.width - res.x) / 2), Mathf.Max(0, (d.height - res.y) / 2)) : Vector2Int.zero;
                // Clearing resList makes the next Draw rebuild sizes for the new monitor and
                // re-pick the pending resolution.
                Screen.MoveMainWindowTo(ref d, pos).completed += _ => { Screen.SetResolution(res.x, res.y, fm); resList = null; };
            }
            else Screen.SetResolution(res.x, res.y, fm);
            // Confirms the apply with the click sound.
            Sfx.Play(Snd.Click, 0.7f, 1f, 0f);
        }
    }
}
