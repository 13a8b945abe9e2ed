using System;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Qualidade gráfica (Opções > Gráficos), salva em PlayerPrefs.
    ///   Obsanix.Particles (0-2)  partículas/chuva/splashes: Desligado / Baixo / Alto.
    ///   Obsanix.Vegetation(0-3)  vegetação: Desligado / Baixo / Médio / Alto.
    ///   Obsanix.Shadows   (0-2)  Desligadas / Baixas / Altas.
    ///   Obsanix.Msaa, Obsanix.ResScale, Obsanix.FpsCap, Obsanix.ShowFps, av_vsync.
    ///
    /// O preset troca o conjunto INTEIRO de uma vez: "Modo Desempenho", "Modo Qualidade" ou
    /// "Muito leve" (ApplyPreset). Na primeira abertura o preset sai da deteccao de hardware.
    /// </summary>
    public static class GfxPrefs
    {
        static bool loaded;
        static int particles, vegetation, shadows, msaa, resScale, fpsCap;
        static bool showFps;

        public static readonly string[] ParticleNames = { "Desligado", "Baixo", "Alto" };
        public static readonly string[] VegetationNames = { "Desligado", "Baixo", "Médio", "Alto" };
        public static readonly string[] ShadowNames = { "Desligadas", "Baixas", "Altas" };
        public static readonly string[] MsaaNames = { "Desligado", "2x", "4x" };
        static readonly int[] MsaaSamples = { 0, 2, 4 };
        public static readonly string[] ResNames = { "100%", "85%", "70%", "50%" };
        static readonly float[] ResScales = { 1f, 0.85f, 0.7f, 0.5f };
        public static readonly string[] FpsNames = { "30", "60", "120", "Sem limite" };
        static readonly int[] FpsValues = { 30, 60, 120, 0 }; // 0 = sem limite (targetFrameRate -1)

        // --- Os presetes nomeados: PONTO UNICO de afinacao (ApplyPreset e Preset leem estes valores).
        // Muito leve
        const int VlParticles = 1, VlVegetation = 0, VlShadows = 0, VlView = 0, VlMsaa = 0, VlRes = 2;
        const bool VlGrade = false, VlFxaa = false;
        // Modo Desempenho
        const int PerfParticles = 1, PerfVegetation = 1, PerfShadows = 0, PerfView = 1, PerfMsaa = 0, PerfRes = 0;
        const bool PerfGrade = false, PerfFxaa = true;
        // Modo Qualidade
        const int QualParticles = 2, QualVegetation = 3, QualShadows = 2, QualView = 2, QualMsaa = 1, QualRes = 0;
        const bool QualGrade = true, QualFxaa = true;

        public const int PresetCustom = -1;
        public const int PresetPerformance = 0;
        public const int PresetQuality = 1;
        public const int PresetVeryLight = 2;

        static int pcTier = -1;
        static string pcWhy = "";

        static void Load()
        {
            // The flag is set before reading, so every property getter and setter calls Load
            // cheaply, and prefs are read from disk only once per session. Each stored level is
            // clamped to the range of its names table, so an edited or stale pref can never index
            // outside the arrays.
            if (loaded) return;
            loaded = true;
            particles = Mathf.Clamp(PlayerPrefs.GetInt("Obsanix.Particles", 2), 0, ParticleNames.Length - 1);
            vegetation = Mathf.Clamp(PlayerPrefs.GetInt("Obsanix.Vegetation", 3), 0, VegetationNames.Length - 1);
            shadows = Mathf.Clamp(PlayerPrefs.GetInt("Obsanix.Shadows", 2), 0, ShadowNames.Length - 1);
            ColorGrade.LoadPrefs();
            // Chave ausente = instalacao de antes do MSAA existir: quem estava no conjunto do Modo
            // Desempenho fica sem MSAA; os demais recebem 2x.
            if (PlayerPrefs.HasKey("Obsanix.Msaa"))
                msaa = Mathf.Clamp(PlayerPrefs.GetInt("Obsanix.Msaa", 1), 0, MsaaNames.Length - 1);
            else msaa = (particles == 1 && vegetation == 1 && shadows == 0 && CameraPrefs.ViewDist == 1 && !ColorGrade.On) ? 0 : 1;
            resScale = Mathf.Clamp(PlayerPrefs.GetInt("Obsanix.ResScale", 0), 0, ResNames.Length - 1);
            fpsCap = Mathf.Clamp(PlayerPrefs.GetInt("Obsanix.FpsCap", 1), 0, FpsNames.Length - 1);
            showFps = PlayerPrefs.GetInt("Obsanix.ShowFps", 0) == 1;
        }
        // Nivel no idioma ativo: tenta a chave "Qualidade: " + texto, senao a traducao simples.
        public static string LevelText(string pt)
        {
            // Language 0 and empty text are returned unchanged. Otherwise a graphics-specific
            // translation is tried first, falling back to the general one.
            if (Loc.Lang == 0 || string.IsNullOrEmpty(pt)) return pt;
            string g;
            return Loc.TryExact("Qualidade: " + pt, out g) ? g : Loc.T(pt);
        }

        public static int Particles
        {
            get { Load(); return particles; }
            set { Load(); particles = Mathf.Clamp(value, 0, ParticleNames.Length - 1); PlayerPrefs.SetInt("Obsanix.Particles", particles); PlayerPrefs.Save(); }
        }
        public static int Vegetation
        {
            get { Load(); return vegetation; }
            set { Load(); vegetation = Mathf.Clamp(value, 0, VegetationNames.Length - 1); PlayerPrefs.SetInt("Obsanix.Vegetation", vegetation); PlayerPrefs.Save(); }
        }
        public static int Shadows
        {
            get { Load(); return shadows; }
            set { Load(); shadows = Mathf.Clamp(value, 0, ShadowNames.Length - 1); PlayerPrefs.SetInt("Obsanix.Shadows", shadows); PlayerPrefs.Save(); ApplyShadows(); }
        }

        public static int Msaa
        {
            get { Load(); return msaa; }
            set { Load(); msaa = Mathf.Clamp(value, 0, MsaaNames.Length - 1); PlayerPrefs.SetInt("Obsanix.Msaa", msaa); PlayerPrefs.Save(); ApplyAA(); }
        }
        public static int ResIndex
        {
            get { Load(); return resScale; }
            set { Load(); resScale = Mathf.Clamp(value, 0, ResNames.Length - 1); PlayerPrefs.SetInt("Obsanix.ResScale", resScale); PlayerPrefs.Save(); }
        }
        /// <summary>
        /// ResScale and FpsCap go through the index properties, which load and clamp the value, so
        /// the array lookups stay in range.
        /// </summary>
        public static float ResScale { get { return ResScales[ResIndex]; } }
        public static int FpsCapIndex
        {
            get { Load(); return fpsCap; }
            set { Load(); fpsCap = Mathf.Clamp(value, 0, FpsNames.Length - 1); PlayerPrefs.SetInt("Obsanix.FpsCap", fpsCap); PlayerPrefs.Save(); ApplyFrameRate(); }
        }
        public static int FpsCap { get { return FpsValues[FpsCapIndex]; } }
        public static bool ShowFps
        {
            get { Load(); return showFps; }
            set { Load(); showFps = value; PlayerPrefs.SetInt("Obsanix.ShowFps", value ? 1 : 0); PlayerPrefs.Save(); }
        }

        /// <summary>VSync (Opções > Gráficos). Ligado por padrao.</summary>
        public static bool VSync
        {
            get { return PlayerPrefs.GetInt("av_vsync", 1) == 1; }
            set { PlayerPrefs.SetInt("av_vsync", value ? 1 : 0); PlayerPrefs.Save(); ApplyFrameRate(); }
        }

        // --- Como cada nivel vira efeito (consulte desses valores, nao do nivel): ---
        // Particulas: escala das emissoes, orcamento por frame da chuva e quantas
        // particulas podem viver ao mesmo tempo.
        public static float ParticleScale { get { return Particles >= 2 ? 1f : (Particles == 1 ? 0.35f : 0f); } } // 0 = desligado
        /// <summary>
        /// Levels 0 and 1 share the cap of 160 live particles; only level 2 raises it.
        /// </summary>
        public static int LiveCap { get { return Particles >= 2 ? 450 : 160; } } // teto de particulas vivas
        public static int FrameBudget { get { return Particles >= 2 ? 120 : (Particles == 1 ? 50 : 0); } } // splashes novos por frame (chuva)
        /// <summary>
        /// Rain keeps 25% even with particles off, while splashes and emissions drop to zero.
        /// </summary>
        public static float RainScale { get { return Particles >= 2 ? 1f : (Particles == 1 ? 0.5f : 0.25f); } }
        public static float SplashScale { get { return Particles >= 2 ? 1f : (Particles == 1 ? 0.4f : 0f); } }
        // Sombras: distancia perto/longe por nivel.
        //   Desligado: sem sombra.
        //   Baixo: sombras duras, resolucao media, 2 cascatas.
        //   Alto: sombras suaves, resolucao alta, 2 cascatas.
        public static float ShadowDist(bool far) { return Shadows >= 2 ? (far ? 110f : 100f) : (Shadows == 1 ? (far ? 85f : 70f) : 0f); }
        public static bool ForcePixelLights { get { return Shadows >= 2; } }
        public static void ApplyShadows()
        {
            if (Application.isBatchMode) return;
            if (Shadows >= 2)
            {
                QualitySettings.shadowDistance = ShadowDist(false);
                QualitySettings.shadowCascade2Split = 0.2f;
                QualitySettings.shadowResolution = ShadowResolution.High;
                QualitySettings.shadowCascades = 2;
                QualitySettings.shadowProjection = ShadowProjection.StableFit;
                QualitySettings.shadows = ShadowQuality.All;
                QualitySettings.pixelLightCount = 6;
            }
            else if (Shadows == 1)
            {
                QualitySettings.shadowDistance = ShadowDist(false);
                QualitySettings.shadowCascade2Split = 0.25f;
                QualitySettings.shadowResolution = ShadowResolution.Medium;
                QualitySettings.shadowCascades = 2;
                QualitySettings.shadowProjection = ShadowProjection.StableFit;
                QualitySettings.shadows = ShadowQuality.HardOnly;
                QualitySettings.pixelLightCount = 6;
            }
            else
            {
                QualitySettings.shadows = ShadowQuality.Disable;
                QualitySettings.shadowDistance = 0f;
                // Preset triggers Load and reads the other settings, so this value depends on the
                // full current set of settings, not only on the shadow level.
                QualitySettings.pixelLightCount = Preset == PresetVeryLight ? 2 : 3; // Muito leve: 2 luzes por pixel; demais: 3.
            }
        }

        // Anti-aliasing via QualitySettings.antiAliasing, so quando o valor muda.
        public static void ApplyAA()
        {
            if (Application.isBatchMode) return;
            int samples = MsaaSamples[Msaa];
            // The setter is only called when the sample count actually changes.
            if (QualitySettings.antiAliasing != samples) QualitySettings.antiAliasing = samples;
        }

        // Taxa da tela em Hz. Fail-safe: se falhar, 60.
        public static float RefreshHz()
        {
            double hz = 0;
            try { hz = Screen.currentResolution.refreshRateRatio.value; }
            catch { }
            // Any rate of 1 Hz or less, or an exception, is treated as 60 Hz. That keeps the hz /
            // fc division in ApplyFrameRate meaningful.
            return hz > 1 ? (float)hz : 60f;
        }

        // Teto de FPS (Opções > Gráficos). Com VSync ligado, o teto sai do vSyncCount (divisor da
        // taxa da tela, 1 a 4); sem VSync, do targetFrameRate.
        public static void ApplyFrameRate()
        {
            if (Application.isBatchMode) return;
            int fc = FpsCap;
            if (VSync)
            {
                int vs = 1;
                if (fc > 0)
                {
                    float hz = RefreshHz();
                    // Example with VSync on: on a 144 Hz screen with a cap of 60, 144 > 65, so
                    // vSyncCount = round(2.4) = 2, giving about 72 fps. On a 60 Hz screen with a
                    // cap of 60, 60 is not above 65, so vs stays 1. The clamp keeps the divisor
                    // between 1 and 4.
                    if (hz > fc + 5f) vs = Mathf.Clamp(Mathf.RoundToInt(hz / fc), 1, 4);
                }
                QualitySettings.vSyncCount = vs;
                // With VSync on, Unity ignores targetFrameRate, so it is reset to -1 and
                // vSyncCount alone sets the pace.
                Application.targetFrameRate = -1;
            }
            else
            {
                QualitySettings.vSyncCount = 0;
                // A cap index of "Sem limite" maps to 0, and 0 becomes -1, the platform default
                // with no explicit limit.
                Application.targetFrameRate = fc > 0 ? fc : -1;
            }
        }

        // Aplica sombras, AA e taxa de quadros de uma vez.
        public static void ApplyAll() { ApplyShadows(); ApplyAA(); ApplyFrameRate(); }

        // --- Preset: troca o conjunto inteiro de uma vez. O usuario escolhe "Modo Desempenho",
        // "Modo Qualidade" ou "Muito leve"; qualquer outra combinacao e Personalizado. ---
        public static int Preset
        {
            get
            {
                Load();
                // Preset reads the backing fields after Load rather than the properties, and it
                // also reads CameraPrefs.ViewDist and the ColorGrade flags. A preset only matches
                // when all eight values agree, so changing a single option makes the result
                // PresetCustom.
                int pv = particles, vv = vegetation, sh = shadows, vd = CameraPrefs.ViewDist, ax = msaa, rs = resScale;
                bool g = ColorGrade.On, f = ColorGrade.Fxaa;
                // "Modo Desempenho"
                if (pv == PerfParticles && vv == PerfVegetation && sh == PerfShadows && vd == PerfView && ax == PerfMsaa && rs == PerfRes && !g && f) return PresetPerformance;
                // "Modo Qualidade"
                if (pv == QualParticles && vv == QualVegetation && sh == QualShadows && vd == QualView && ax == QualMsaa && rs == QualRes && g && f) return PresetQuality;
                // "Muito leve": tudo no minimo + render 70%, sem grade nem FXAA.
                if (pv == VlParticles && vv == VlVegetation && sh == VlShadows && vd == VlView && ax == VlMsaa && rs == VlRes && !g && !f) return PresetVeryLight;
                return PresetCustom;
            }
        }
        // O conjunto atual e um dos presets leves (Desempenho ou Muito leve)?
        public static bool LightPreset { get { int p = Preset; return p == PresetPerformance || p == PresetVeryLight; } }
        public static string PresetName(int preset)
        {
            if (preset == PresetVeryLight) return "Muito leve";
            return preset == PresetQuality ? "Modo Qualidade" : (preset == PresetPerformance ? "Modo Desempenho" : "Personalizado");
        }

        public static void ApplyPreset(int preset)
        {
            bool perf = (preset == PresetPerformance), vl = (preset == PresetVeryLight);
            // Only the three named presets are applied; any other value, including PresetCustom,
            // returns before Load and changes nothing, so the flags computed above are harmless
            // for those values.
            if (preset != PresetPerformance && preset != PresetQuality && preset != PresetVeryLight) return;
            Load();
            particles = vl ? VlParticles : perf ? PerfParticles : QualParticles;
            vegetation = vl ? VlVegetation : perf ? PerfVegetation : QualVegetation;
            shadows = vl ? VlShadows : perf ? PerfShadows : QualShadows;
            msaa = vl ? VlMsaa : perf ? PerfMsaa : QualMsaa;
            resScale = vl ? VlRes : perf ? PerfRes : QualRes;
            // ApplyPreset writes the prefs without calling PlayerPrefs.Save. Callers have to save
            // afterwards, as AutoDetectIfFirstRun does. The frame-rate cap and VSync are not part
            // of any preset and are left unchanged.
            PlayerPrefs.SetInt("Obsanix.Particles", particles); PlayerPrefs.SetInt("Obsanix.Vegetation", vegetation); PlayerPrefs.SetInt("Obsanix.Shadows", shadows);
            PlayerPrefs.SetInt("Obsanix.Msaa", msaa); PlayerPrefs.SetInt("Obsanix.ResScale", resScale);
            ColorGrade.Set(vl ? VlGrade : perf ? PerfGrade : QualGrade);
            ColorGrade.SetFxaa(vl ? VlFxaa : perf ? PerfFxaa : QualFxaa);
            CameraPrefs.ViewDist = vl ? VlView : perf ? PerfView : QualView;
            // Shadows are applied after CameraPrefs.ViewDist and ColorGrade are set, because the
            // pixel-light count for shadows off depends on Preset, which reads those values. With
            // shadows off, Muito leve gets 2 pixel lights and Performance gets 3.
            ApplyShadows(); ApplyAA();
        }

        // Opcoes extremas: PC forte, Modo Qualidade ativo, ou sombra/particula/vegetacao no maximo com render 100%.
        public static bool ExtremeOk { get { return PcTier >= 2 || Preset == PresetQuality
            || (Shadows >= 2 && Particles >= 2 && Vegetation >= 3 && ResIndex == 0); }
        }

        // Tier do PC, detectado por hardware (GPU/VRAM/CPU/RAM pelo SystemInfo).
        public static int PcTier { get { if (pcTier < 0) pcTier = DetectTier(out pcWhy); return pcTier; } }
        public static string PcTierWhy { get { if (pcTier < 0) pcTier = DetectTier(out pcWhy); return pcWhy; } }

        // GPU integrada? A memoria de video reportada por ela e parte da RAM do sistema, entao nao
        // serve para medir a placa. Usado por DetectTier.
        public static bool IsIntegratedGpu(string gpuName)
        {
            string n = (gpuName ?? "").ToLowerInvariant();
            if (n.Length == 0) return false;
            // A name containing "intel" is decided on this line, so the uhd/iris checks below only
            // catch names without "intel". Arc A and B series are the only Intel names that count
            // as dedicated.
            if (n.Contains("intel")) return !(n.Contains("arc(tm) a") || n.Contains("arc a") || n.Contains("arc(tm) b") || n.Contains("arc b")); // UHD/Iris/HD da CPU; Arc e placa dedicada de verdade
            if (n.Contains("uhd") || n.Contains("iris") || n.Contains("hd graphics")) return true;
            if (n.Contains("radeon") || n.Contains("amd")) // "AMD Radeon(TM) Graphics" = Vega de APU
            {
                if (n.Contains("radeon(tm) graphics") || n.Contains("radeon graphics")) return true; // sem sigla de dedicada = APU
                if (n.Contains("vega") && (n.Contains("graphics") || !n.Contains("rx"))) return true; // "Vega 8/3 Graphics" de APU
                // Inside the Radeon/AMD branch, a name that contains "graphics" but has no " rx"
                // and no "pro w" is treated as integrated.
                if (n.Contains("graphics") && !n.Contains(" rx") && !n.Contains("pro w")) return true;
            }
            return false; // Mali/Adreno/PowerVR/Apple/Nvidia/Radeon RX/Arc nao entram aqui
        }

        // why: o motivo do tier (texto curto), para o log.
        static int DetectTier(out string why)
        {
            string gpuRaw = SystemInfo.graphicsDeviceName ?? "";
            string gpu = gpuRaw.ToLowerInvariant();
            int vram = SystemInfo.graphicsMemorySize, cores = SystemInfo.processorCount, ram = SystemInfo.systemMemorySize, shader = SystemInfo.graphicsShaderLevel;
            bool integrada = IsIntegratedGpu(gpuRaw);
            bool apple = gpu.Contains("apple"); // GPU de Mac nao e tratada como integrada
            // The order of the checks matters: every tier-0 reason is tested before the strong-PC
            // test, so a large VRAM value cannot lift a software renderer, an old shader level or
            // low RAM above tier 0.
            if (gpu.Contains("basic render") || gpu.Contains("llvmpipe") || gpu.Contains("software") || gpu.Contains("swiftshader")) { why = "vídeo sem driver (software)"; return 0; } // renderizacao por software
            // A value of 0 or less in the SystemInfo fields means unknown and is skipped. Because
            // of that, an unknown shader level or VRAM cannot reach tier 2, which needs shader >=
            // 50 and vram >= 6000.
            if (shader > 0 && shader < 45) { why = "placa de vídeo antiga (shader " + shader + ")"; return 0; }
            if (ram > 0 && ram < 6000) { why = "pouca memória RAM (" + ram + " MB)"; return 0; }
            if (cores > 0 && cores <= 2) { why = "processador com " + cores + " núcleos"; return 0; }
            // Apple GPUs report shared memory, so they are never placed in tier 0 because of
            // integration or VRAM, and they never reach tier 2 either. They settle at tier 1
            // unless RAM, core count or shader level puts them in tier 0.
            if (integrada && !apple) { why = "placa de vídeo integrada"; return 0; }
            if (vram > 0 && vram < 1800 && !apple) { why = "pouca memória de vídeo (" + vram + " MB)"; return 0; }
            // Example of a strong PC: a dedicated GPU with 8192 MB VRAM, 8 cores, 16384 MB RAM and
            // shader 50 gives tier 2, which picks Modo Qualidade.
            if (!integrada && !apple && vram >= 6000 && cores >= 8 && ram >= 15000 && shader >= 50) { why = "placa dedicada forte"; return 2; }
            why = apple ? "Mac (Apple)" : "PC intermediário";
            return 1;
        }
        public static readonly string[] TierNames = { "fraco", "médio", "forte" };

        // Na PRIMEIRA abertura o jogo escolhe sozinho o preset pelo hardware (fraco = Muito leve,
        // medio = Desempenho, forte = Qualidade). Roda uma vez por instalacao (marca "Obsanix.GfxAuto");
        // depois disso respeita a escolha manual.
        public static void AutoDetectIfFirstRun()
        {
            // Batch mode also returns before the flag is set, so a later graphical run still gets
            // the first-run detection.
            if (Application.isBatchMode) return; // server dedicado nao mexe em graficos
            if (PlayerPrefs.GetInt("Obsanix.GfxAuto", 0) == 1) return;
            // Quem ja escolheu qualquer chave de grafico manualmente nao e sobrescrito:
            // marca como "ja tratado" e mantem o que ele deixou.
            bool jaMexeu = PlayerPrefs.HasKey("Obsanix.Particles") || PlayerPrefs.HasKey("Obsanix.Vegetation") || PlayerPrefs.HasKey("Obsanix.Shadows") || PlayerPrefs.HasKey("Obsanix.ViewDist") || PlayerPrefs.HasKey("av_grade") || PlayerPrefs.HasKey("av_fxaa") || PlayerPrefs.HasKey("Obsanix.Msaa");
            // The flag is set before the early return, so an install that already changed any
            // graphics key is never auto-tuned later either.
            PlayerPrefs.SetInt("Obsanix.GfxAuto", 1);
            if (jaMexeu) { PlayerPrefs.Save(); return; }
            int tier = PcTier;
            int pick = tier <= 0 ? PresetVeryLight : (tier == 1 ? PresetPerformance : PresetQuality);
            ApplyPreset(pick);
            PlayerPrefs.Save();
            AutoToastPending = true; // o aviso discreto sai no menu, depois da abertura
            Debug.Log("[Draziland] gráficos automáticos: PC " + TierNames[Mathf.Clamp(tier, 0, 2)] + " (" + PcTierWhy + ") -> " + PresetName(pick) + "  |  " + SystemInfo.graphicsDeviceName + ", " + SystemInfo.graphicsMemorySize + " MB, " + SystemInfo.processorCount + " núcleos, " + SystemInfo.systemMemorySize + " MB RAM");
        }
        public static bool AutoToastPending;
    }
}
