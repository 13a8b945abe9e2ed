using System.IO;
using System.Text;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Diagnostic tools: an on-screen FPS counter (toggle with F9) and a click-to-copy performance report.
    /// Nothing about how the game renders changes. This only READS the frame time so those numbers can be
    /// shown rather than guessed.
    /// </summary>
    public class PerfHud : MonoBehaviour
    {
        public static PerfHud I;

        // A ring buffer of every frame's wall time, for the last several seconds. At 240 Hz, 4096 frames is about 17 seconds of history.
        // That is what gives an honest "1% lows" and minimum figure rather than one that only ever saw the last sample taken.
        const int N = 4096;
        /// <summary>
        /// Parallel to ats; head is the next slot to write, count saturates at N.
        /// </summary>
        readonly float[] dts = new float[N];   // wall-clock seconds each frame took to produce
        readonly float[] ats = new float[N];   // Time.unscaledTime when it happened
        int head, count;

        // This half-second accumulator is what the on-screen line is BUILT from; every other number this
        // class reports reads the ring above.
        float accT, worst;
        int accN;
        string line = "";
        Color lineCol = Color.white;

        void Awake() { I = this; useGUILayout = false; }

        void OnDestroy() { if (I == this) I = null; }

        void Update()
        {
            float dt = Time.unscaledDeltaTime;
            float now = Time.unscaledTime;
            dts[head] = dt;
            ats[head] = now;
            // Wraps head so the newest frame sits at head-1 and the oldest is overwritten once
            // 4096 are stored.
            head = (head + 1) % N;
            if (count < N) count++;

            accT += dt;
            accN++;
            if (dt > worst) worst = dt;
            // Rebuilds the line every half second only while it is shown; the accumulators reset
            // either way so toggling on starts fresh.
            if (accT >= 0.5f)
            {
                if (GfxPrefs.ShowFps) BuildLine();
                accT = 0f;
                accN = 0;
                worst = 0f;
            }

            // In the editor and for GMs the toggle also needs Shift held.
            if (InputUtil.KeyDown(AVKey.F9) && (!(Application.isEditor || WorldNet.IsGM) || InputUtil.KeyHeld(AVKey.Shift)))
            {
                GfxPrefs.ShowFps = !GfxPrefs.ShowFps;
                // Clearing the line makes OnGUI show "…" until the first half-second window
                // completes, instead of stale numbers.
                if (GfxPrefs.ShowFps) line = "";
            }
        }

        void BuildLine()
        {
            // Guards against division by zero on an empty window.
            if (accN <= 0 || accT <= 0f) return;
            // Raw average fps is fine for ~half a second, it is only ever a glance "is it healthy" number;
            // the ring-buffer Stats() below gives the fuller picture.
            float fps = accN / accT;
            float avgMs = accT / accN * 1000f;
            float res = GfxPrefs.ResScale;
            line = Mathf.RoundToInt(fps) + " FPS  ·  " + avgMs.ToString("0.0") + " ms  ·  max " + (worst * 1000f).ToString("0") + " ms"
                 + (res < 0.999f ? "  ·  " + Mathf.RoundToInt(res * 100f) + "%" : "");
            // Green at 55 fps and above, yellow from 30, red below.
            lineCol = fps >= 55f ? new Color(0.55f, 1f, 0.60f) : (fps >= 30f ? new Color(1f, 0.88f, 0.40f) : new Color(1f, 0.45f, 0.40f));
        }

        void OnGUI()
        {
            if (Event.current.type != EventType.Repaint) return;
            bool showFps = GfxPrefs.ShowFps && !WorldMode.Cinematic;
            // The toast keeps OnGUI running while pending, since DrawAutoToast does the wait, and
            // for 8 s once shown.
            bool showToast = GfxPrefs.AutoToastPending || (toastAt >= 0f && Time.unscaledTime - toastAt < 8f);
            if (!showFps && !showToast) return;

            Gui.Begin();
            GUI.depth = -9000; // always on top of everything else, this is a diagnostic, never clipped under a panel

            // Loc.Suspend while drawing the FPS line, a diagnostic belongs in a FIXED place.
            bool wasSusp = Loc.Suspend;
            if (showFps)
            {
                if (line.Length == 0) line = "…";
                Loc.Suspend = true;
                var box = new Rect(Gui.W / 2f - 160f, 4f, 320f, 22f);
                Gui.RoundRect(box, new Color(0.02f, 0.03f, 0.06f, 0.62f), 8f);
                Gui.Text(box, line, 14, lineCol, TextAnchor.MiddleCenter, 1);
                // Restores the previous Suspend state rather than forcing false, so an outer
                // suspend survives.
                Loc.Suspend = wasSusp;
            }
            if (showToast) DrawAutoToast();
        }

        // ---- First-run auto-settings note ----

        string toastSub;
        float toastAt = -1f;

        /// <summary>Waits until two seconds after launch and until the updater no longer blocks, then shows the note once for 8s.</summary>
        void DrawAutoToast()
        {
            if (GfxPrefs.AutoToastPending)
            {
                // Hold off until the first seconds after launch are over so the toast appears on a
                // settled world, not in the middle of the first-load jank.
                if (Time.realtimeSinceStartup < 2f || GameUpdater.Blocking) return;
                // Cleared the first time the conditions pass, so the note shows once; toastAt then
                // times the 8 s window.
                GfxPrefs.AutoToastPending = false;
                toastAt = Time.unscaledTime;
                toastSub = "Modo escolhido: " + GfxPrefs.PresetName(GfxPrefs.Preset);
            }

            float age = Time.unscaledTime - toastAt;
            // Fade in over 0.25s, hold, fade out over the final ~0.7s.
            float al = Mathf.Clamp01(age * 4f) * Mathf.Clamp01((8f - age) * 1.5f);
            // Nearly invisible frames are skipped, including after the 8 s are up.
            if (al <= 0.001f) return;

            const float W = 620f, H = 64f;
            var box = new Rect(Gui.W / 2f - W / 2f, 34f - (1f - Mathf.Clamp01(age * 4f)) * 10f, W, H);
            var accent = new Color(1f, 0.82f, 0.40f);
            Gui.RoundRect(box, new Color(0.04f, 0.04f, 0.08f, 0.90f * al), 12f);
            Gui.RoundFrame(box, new Color(accent.r, accent.g, accent.b, 0.75f * al), 1.5f, 12f);
            Gui.TextFit(new Rect(box.x + 16f, box.y + 8f, box.width - 32f, 26f),
                "Ajustamos os gráficos para o seu PC — mude em Opções", 18,
                new Color(1f, 1f, 1f, al), TextAnchor.MiddleCenter, 1);
            Gui.TextFit(new Rect(box.x + 16f, box.y + 36f, box.width - 32f, 20f),
                toastSub ?? "", 14, new Color(accent.r, accent.g, accent.b, al), TextAnchor.MiddleCenter, 0);
        }

        // ---- Reporting ----

        /// <summary>FPS stats over the window. avg = frames per wall second over the whole window, so a long
        /// stall counts in full; low1 = 1% low, which is what the game FEELS like (one 20ms stutter every
        /// second hides in an average, the 1% low reports it straight up).</summary>
        public void Stats(float seconds, out float avg, out float min, out float low1, out int frames)
        {
            avg = min = low1 = 0f;
            frames = 0;
            if (count == 0) return;

            float cutoff = Time.unscaledTime;
            float worstDt = 0f;
            float sum = 0f;
            int n = 0;
            for (int i = 0; i < count; i++)
            {
                // Walks newest to oldest; with head 0 and i 0 it reads slot 4095.
                int j = (head - 1 - i + N) % N;
                // Stops at the first frame older than the window; timestamps only grow, so all
                // earlier ones are older too.
                if (cutoff - ats[j] > seconds) break;
                sum += dts[j];
                n++;
                if (dts[j] > worstDt) worstDt = dts[j];
            }
            // Zero frames in the window or zero total time leaves every output at 0.
            if (n == 0 || sum <= 0f) return;

            frames = n;
            avg = n / sum;
            // min is the fps of the single slowest frame; a 50 ms frame gives 20.
            min = worstDt > 0f ? 1f / worstDt : 0f;

            var sorted = new float[n];
            // Re-reads the same n newest entries the loop above accepted.
            for (int i = 0; i < n; i++) sorted[i] = dts[(head - 1 - i + N) % N];
            System.Array.Sort(sorted);
            // At least one frame even with fewer than 100; with 600 frames the 6 slowest are
            // averaged.
            int lowN = Mathf.Max(1, n / 100); // the worst 1% of frames
            float lowSum = 0f;
            for (int i = n - lowN; i < n; i++) lowSum += sorted[i];
            // Reported as fps: 6 frames totalling 0.12 s gives a 1% low of 50.
            low1 = lowSum > 0f ? lowN / lowSum : 0f;
        }

        static string OnOff(bool b) => b ? "ligado" : "desligado";

        public static string BuildReport()
        {
            var sb = new StringBuilder(1024);
            sb.Append("Quarovia — relatório de desempenho\n");

            string ver = "";
            try
            {
                // Looks for build.txt beside the data folder; any IO error is swallowed and the
                // report falls back to Application.version.
                string proj = Path.GetDirectoryName(Application.dataPath) ?? "";
                string f = Path.Combine(proj, "build.txt");
                if (File.Exists(f)) ver = File.ReadAllText(f).Trim();
            }
            catch { }
            sb.Append("Versão: ").Append(string.IsNullOrEmpty(ver) ? Application.version : ver)
              .Append("  ·  ").Append(System.DateTime.Now.ToString("yyyy-MM-dd HH:mm")).Append('\n');

            sb.Append("\n[PC]\n");
            sb.Append("Placa de vídeo: ").Append(SystemInfo.graphicsDeviceName)
              .Append(" (").Append(SystemInfo.graphicsDeviceVendor).Append(")")
              .Append(GfxPrefs.IsIntegratedGpu(SystemInfo.graphicsDeviceName) ? " — integrada" : "").Append('\n');
            sb.Append("Memória de vídeo: ").Append(SystemInfo.graphicsMemorySize).Append(" MB\n");
            sb.Append("API gráfica: ").Append(SystemInfo.graphicsDeviceType)
              .Append("  ·  ").Append(SystemInfo.graphicsDeviceVersion)
              .Append("  ·  shader ").Append(SystemInfo.graphicsShaderLevel).Append('\n');
            sb.Append("Processador: ").Append(SystemInfo.processorType).Append("  ·  ")
              .Append(SystemInfo.processorCount).Append(" núcleos lógicos");
            if (SystemInfo.processorFrequency > 0) sb.Append("  ·  ").Append(SystemInfo.processorFrequency).Append(" MHz");
            sb.Append('\n');
            sb.Append("Memória RAM: ").Append(SystemInfo.systemMemorySize).Append(" MB\n");
            sb.Append("Sistema: ").Append(SystemInfo.operatingSystem).Append('\n');
            // Clamped to 0..2 so an out-of-range tier value cannot throw while indexing the three
            // names.
            sb.Append("PC detectado: ").Append(GfxPrefs.TierNames[Mathf.Clamp(GfxPrefs.PcTier, 0, 2)])
              .Append(" (").Append(GfxPrefs.PcTierWhy).Append(")\n");

            sb.Append("\n[Tela]\n");
            sb.Append("Resolução: ").Append(Screen.width).Append("×").Append(Screen.height)
              .Append(" @ ").Append(Mathf.RoundToInt(GfxPrefs.RefreshHz())).Append(" Hz  ·  ")
              .Append(Screen.fullScreenMode).Append('\n');
            var rt = ColorGrade.RenderSize;
            sb.Append("Mundo desenhado em: ").Append(Mathf.RoundToInt(GfxPrefs.ResScale * 100f)).Append("%");
            // The render size is printed only when it has a positive width.
            if (rt.x > 0) sb.Append(" (").Append(rt.x).Append("×").Append(rt.y).Append(")");
            sb.Append('\n');

            sb.Append("\n[Gráficos]\n");
            sb.Append("Modo: ").Append(GfxPrefs.PresetName(GfxPrefs.Preset)).Append('\n');
            sb.Append("Partículas: ").Append(GfxPrefs.ParticleNames[GfxPrefs.Particles])
              .Append("  ·  Vegetação: ").Append(GfxPrefs.VegetationNames[GfxPrefs.Vegetation])
              .Append("  ·  Sombras: ").Append(GfxPrefs.ShadowNames[GfxPrefs.Shadows])
              .Append("  ·  Visão: ").Append(CameraPrefs.ViewNames[CameraPrefs.ViewDist]).Append('\n');
            sb.Append("MSAA: ").Append(GfxPrefs.MsaaNames[GfxPrefs.Msaa]).Append(" (").Append(QualitySettings.antiAliasing).Append(")")
              .Append("  ·  FXAA: ").Append(OnOff(ColorGrade.Fxaa))
              .Append("  ·  Cores vivas: ").Append(OnOff(ColorGrade.On)).Append('\n');
            sb.Append("V-Sync: ").Append(OnOff(GfxPrefs.VSync)).Append(" (").Append(QualitySettings.vSyncCount).Append(")")
              .Append("  ·  Limite de FPS: ").Append(GfxPrefs.FpsNames[GfxPrefs.FpsCapIndex])
              .Append("  ·  targetFrameRate: ").Append(Application.targetFrameRate).Append('\n');
            sb.Append("Luzes por pixel: ").Append(QualitySettings.pixelLightCount)
              .Append("  ·  distância das sombras: ").Append(Mathf.RoundToInt(QualitySettings.shadowDistance)).Append(" m\n");

            sb.Append("\n[Desempenho]\n");
            // Without a live PerfHud the FPS section is left empty rather than failing.
            if (I != null)
            {
                I.Stats(10f, out float avg, out float min, out float low1, out int frames);
                sb.Append("FPS (últimos 10 s): média ").Append(avg.ToString("0.0"))
                  .Append("  ·  mínimo ").Append(min.ToString("0.0"))
                  .Append("  ·  1% mais lentos ").Append(low1.ToString("0.0"))
                  .Append("  ·  ").Append(frames).Append(" quadros\n");
            }
            sb.Append("Partículas vivas: ").Append(Fx.LiveCount).Append('\n');
            var w = WorldMode.I;
            if (WorldMode.Active && w.gen != null)
                sb.Append("Pedaços do mundo carregados: ").Append(w.gen.ChunksBuilt)
                  .Append("  ·  blocos de terreno: ").Append(w.gen.TilesLoaded).Append('\n');
            else
                sb.Append("Pedaços do mundo carregados: - (fora do Mundo)\n");
            return sb.ToString();
        }

        /// <summary>Copies the full performance report to the clipboard and writes it to the log.</summary>
        public static void CopyReport()
        {
            string report = BuildReport();
            // A clipboard failure is ignored; the report still reaches the log below.
            try { GUIUtility.systemCopyBuffer = report; } catch { }
            Debug.Log("[Quarovia] relatório de desempenho copiado:\n" + report);
        }
    }
}
