// Stand-in for UnityEngine's Application, Debug, SystemInfo, Screen and Cursor (Unity can't be had here).
// Application: isBatchMode from -batchmode on the command line; a player, the editor only when SELVANEX_EDITOR=1. persistentDataPath is a folder
// on this machine (the SELVANEX_DATA environment variable or Application.SetDataFolder moves it; default: SelvaNex under
// the user's local application data, else under the temp folder); dataPath is "Data" inside a folder so set, else
// "SelvaNex_Data" beside the program (dataPath/.. is then the program's folder). Quit asks wantsToQuit, sends OnApplicationQuit, raises
// quitting, saves PlayerPrefs and sets PlayerLoop.QuitRequested. OpenURL opens nothing: it logs and records the address.
// Debug writes Log to standard output and the rest to standard error (or to Debug.LogHandler when set); isDebugBuild is
// true only when SELVANEX_DEBUG_BUILD=1. SystemInfo reads the machine where it can; the graphics values are plain.
// Screen is one 1920x1080 display; a driver may set width/height.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXPlayer = 1,
        WindowsPlayer = 2,
        LinuxPlayer = 13,
    }

    public static class Application
    {
        static bool? batch;
        static string dataRoot, dataPathOverride;
        static Func<bool> wants;
        public static readonly List<string> OpenedUrls = new List<string>();

        public static bool isBatchMode
        {
            get => batch ??= Array.Exists(Environment.GetCommandLineArgs(), a => string.Equals(a, "-batchmode", StringComparison.OrdinalIgnoreCase));
            // Unity's isBatchMode is read-only; here a setter exists, and the value found on the
            // first read is cached.
            set => batch = value;
        }
        public static bool isEditor => Environment.GetEnvironmentVariable("SELVANEX_EDITOR") == "1";
        /// <summary>
        /// Always true here, where Unity gives false in the editor outside Play mode.
        /// </summary>
        public static bool isPlaying => true;
        public static bool isFocused { get; set; } = true;
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }
        /// <summary>
        /// A fixed string, where Unity returns the version set in the Player Settings.
        /// </summary>
        public static string version => "1.0";

        /// <summary>
        /// Only player values come back, even when isEditor is true, while Unity reports its editor
        /// platforms, such as WindowsEditor, when run in the editor.
        /// </summary>
        public static RuntimePlatform platform =>
            RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? RuntimePlatform.WindowsPlayer
            : RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? RuntimePlatform.OSXPlayer
            : RuntimePlatform.LinuxPlayer;

        // ---- folders ----
        public static void SetDataFolder(string dir)
        {
            SetRoot(dir);
            PlayerPrefs.Reload();
        }

        static void SetRoot(string dir)
        {
            dataRoot = string.IsNullOrEmpty(dir) ? null : Path.GetFullPath(dir);
            dataPathOverride = dataRoot == null ? null : Path.Combine(dataRoot, "Data");
        }

        static string Root
        {
            get
            {
                if (dataRoot == null)
                {
                    string env = Environment.GetEnvironmentVariable("SELVANEX_DATA");
                    if (!string.IsNullOrEmpty(env)) SetRoot(env);
                    else
                    {
                        string local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                        dataRoot = Path.Combine(string.IsNullOrEmpty(local) ? Path.GetTempPath() : local, "SelvaNex");
                    }
                }
                return dataRoot;
            }
        }

        public static string persistentDataPath
        {
            get
            {
                string p = Root;
                Directory.CreateDirectory(p);
                return p;
            }
        }

        public static string dataPath
        {
            get
            {
                _ = Root;
                return dataPathOverride ?? Path.Combine(AppContext.BaseDirectory, "SelvaNex_Data");
            }
        }

        // ---- quitting ----
        public static event Action quitting;
        public static event Func<bool> wantsToQuit { add => wants += value; remove => wants -= value; }
        internal static Delegate[] WantsToQuitHandlers() => wants?.GetInvocationList() ?? Array.Empty<Delegate>();
        internal static void RaiseQuitting()
        {
            try { quitting?.Invoke(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        public static void Quit() => PlayerLoop.RequestQuit(0);
        public static void Quit(int exitCode) => PlayerLoop.RequestQuit(exitCode);

        public static void OpenURL(string url)
        {
            lock (OpenedUrls) OpenedUrls.Add(url);
            Debug.Log("[OpenURL] " + url);
        }
    }

    /// <summary>
    /// Unity's LogType also has Assert = 1, which this enum lacks.
    /// </summary>
    public enum LogType
    {
        Error = 0,
        Warning = 2,
        Log = 3,
        Exception = 4,
    }

    public static class Debug
    {
        // Quando posto, recebe as mensagens no lugar do console.
        public static Action<LogType, string> LogHandler;

        public static bool isDebugBuild => Environment.GetEnvironmentVariable("SELVANEX_DEBUG_BUILD") == "1";

        public static void Log(object message) => Write(LogType.Log, message?.ToString() ?? "Null");
        public static void LogWarning(object message) => Write(LogType.Warning, message?.ToString() ?? "Null");
        public static void LogError(object message) => Write(LogType.Error, message?.ToString() ?? "Null");
        public static void LogException(Exception exception) => Write(LogType.Exception, exception?.ToString() ?? "Null");

        static void Write(LogType type, string text)
        {
            var h = LogHandler;
            if (h != null) { h(type, text); return; }
            if (type == LogType.Log) Console.Out.WriteLine(text);
            else Console.Error.WriteLine((type == LogType.Warning ? "Warning: " : type == LogType.Error ? "Error: " : "") + text);
        }
    }

    public static class SystemInfo
    {
        static string cpuModel;
        static int cpuMhz = -1;

        public static int processorCount => Environment.ProcessorCount;
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
        public static string operatingSystem => RuntimeInformation.OSDescription;
        public static string processorType { get { ReadCpu(); return cpuModel; } }
        public static int processorFrequency { get { ReadCpu(); return cpuMhz; } }

        public static string graphicsDeviceName => "stand-in";
        public static string graphicsDeviceVendor => "stand-in";
        public static string graphicsDeviceVersion => "stand-in";
        /// <summary>
        /// A string here, while Unity's graphicsDeviceType is a GraphicsDeviceType enum value.
        /// </summary>
        public static string graphicsDeviceType => "Null";
        public static int graphicsMemorySize => 0;
        public static int graphicsShaderLevel => 0;
        public static CopyTextureSupport copyTextureSupport => 0;
        public static bool SupportsRenderTextureFormat(RenderTextureFormat format) => true;

        static void ReadCpu()
        {
            if (cpuMhz >= 0) return;
            cpuModel = RuntimeInformation.ProcessArchitecture.ToString();
            cpuMhz = 0;
            try
            {
                if (!File.Exists("/proc/cpuinfo")) return;
                foreach (var line in File.ReadLines("/proc/cpuinfo"))
                {
                    int i = line.IndexOf(':');
                    if (i < 0) continue;
                    string k = line.Substring(0, i).Trim(), v = line.Substring(i + 1).Trim();
                    if (k == "model name" && cpuModel == RuntimeInformation.ProcessArchitecture.ToString()) cpuModel = v;
                    else if (k == "cpu MHz" && cpuMhz == 0 && double.TryParse(v, System.Globalization.NumberStyles.Float,
                                 System.Globalization.CultureInfo.InvariantCulture, out double mhz)) cpuMhz = (int)mhz;
                }
            }
            catch (Exception) { }
        }
    }

    /// <summary>
    /// Unity also has MaximizedWindow = 2, which is missing here.
    /// </summary>
    public enum FullScreenMode
    {
        ExclusiveFullScreen = 0,
        FullScreenWindow = 1,
        Windowed = 3,
    }

    public struct RefreshRate
    {
        public uint numerator, denominator;
        public double value => denominator == 0 ? 0 : (double)numerator / denominator;
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public RefreshRate refreshRateRatio { get; set; }
        public override string ToString() => width + " x " + height + " @ " + refreshRateRatio.value + "Hz";
    }

    public struct DisplayInfo
    {
        public string name;
        public int width, height;
        public RectInt workArea;
    }

    public static class Screen
    {
        const int MonitorW = 1920, MonitorH = 1080;
        public static int width { get; set; } = MonitorW;
        public static int height { get; set; } = MonitorH;
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;

        static Resolution Res(int w, int h) => new Resolution { width = w, height = h, refreshRateRatio = new RefreshRate { numerator = 60, denominator = 1 } };
        public static Resolution currentResolution => Res(MonitorW, MonitorH);
        public static Resolution[] resolutions => new[] { Res(1280, 720), Res(1600, 900), Res(MonitorW, MonitorH) };

        /// <summary>
        /// The new size shows at once in width and height, where Unity applies a resolution change
        /// only after the current frame ends.
        /// </summary>
        public static void SetResolution(int w, int h, FullScreenMode mode)
        {
            width = w;
            height = h;
            fullScreenMode = mode;
        }

        static DisplayInfo Display => new DisplayInfo { name = "stand-in", width = MonitorW, height = MonitorH, workArea = new RectInt(0, 0, MonitorW, MonitorH) };
        public static DisplayInfo mainWindowDisplayInfo => Display;
        public static void GetDisplayLayout(List<DisplayInfo> displayLayout)
        {
            displayLayout.Clear();
            displayLayout.Add(Display);
        }
        /// <summary>
        /// Nothing moves, and the operation is already done when returned, unlike Unity, which
        /// moves the main window.
        /// </summary>
        public static AsyncOperation MoveMainWindowTo(ref DisplayInfo display, Vector2Int position) => AsyncOperation.Done();
    }

    public enum CursorLockMode
    {
        None = 0,
        Locked = 1,
    }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }
}
