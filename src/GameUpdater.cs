/*
 * Finds out at startup which game files differ from the server's published list and replaces them
 * before play. Start reads the local build and launch name, then a background thread (Work)
 * fetches the manifest, compares each file by size and SHA-256, and downloads the changed ones
 * into an "_update" staging folder. The thread and the main thread share state, status and
 * progress: Draw shows them every frame, and Update waits for Applying before writing a PowerShell
 * or bash script. That script waits for this process to exit, copies the staged files over the
 * install and relaunches the game, while the game quits so its files are released.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace SelvaNex
{
    /// <summary>
    /// Baixa as novidades do jogo quando a pessoa abre o Draziland.exe.
    /// O servidor publica o manifest.json e, na pasta files/, todo arquivo do jogo pelo
    /// caminho em "p" -- só os trocados baixam.
    /// Se não conseguir falar com o servidor, a pessoa tenta de novo ou joga com o que tem.
    /// </summary>
    public class GameUpdater : MonoBehaviour
    {
        /// <summary>
        /// Set in Start, so Blocking reports false until this component has started.
        /// </summary>
        public static GameUpdater I;

        enum State { Checking, Downloading, Applying, UpToDate, Failed }
        /// <summary>
        /// Written by the worker thread and read by Update, Draw and Blocking on the main thread;
        /// volatile keeps those reads current. It moves Checking → Downloading → Applying, or ends
        /// in UpToDate or Failed.
        /// </summary>
        volatile State state;

        /// <summary>
        /// JsonUtility fills these by field name. p is a path relative to the game folder and to
        /// the server's files folder, s is the size in bytes, and h is lowercase hex SHA-256 in the
        /// same form Sha returns.
        /// </summary>
        [Serializable] public class FileEntry { public string p; public long s; public string h; }
        [Serializable] public class Manifest { public string build = ""; public string notes = "";
            public List<FileEntry> files = new List<FileEntry>(); }

        /// <summary>Quando true, a tela inicial espera: ainda tem atualização sendo vista.</summary>
        public static bool Blocking
        {
            get
            {
                // Failed counts as blocking, so the start screen stays until the player picks
                // retry or play; only UpToDate lets it through.
                return I != null && (I.state == State.Checking || I.state == State.Downloading
                    || I.state == State.Applying || I.state == State.Failed);
            }
        }
        /// <summary>
        /// Written from the worker thread and from download callbacks, read each frame by Draw.
        /// </summary>
        volatile string status = "Procurando atualizações...";
        volatile float progress;
        string remoteBuild = "", localBuild = "", notes = "", error = "";
        /// <summary>
        /// Update waits at least one second after this before applying, so the restart message is
        /// seen.
        /// </summary>
        float shownAt;
        string myExeName = "";   // com que nome o jogo foi aberto (Draziland, Velterex...)

        static string BaseUrl { get { return baseUrl; } }        // "http://HOST/"
        static string baseUrl;
        /// <summary>
        /// Cuts at the last colon when it is not the first character, dropping a port: "host:7777"
        /// gives "host". Blank input falls back to a fixed default host.
        /// </summary>
        static string HostOnly(string addr)
        {
            addr = (addr ?? "").Trim();
            if (addr.Length == 0) addr = "203.0.113.10";
            int c = addr.LastIndexOf(':');
            return c > 0 ? addr.Substring(0, c) : addr;
        }
        static string GameDir { get { return gameDir; } }        // pasta do jogo
        static string gameDir;
        // nomes antigos do mesmo jogo: atualiza por cima (brinquedos e mundos ficam),
        // e o jogo reabre com o nome novo
        static readonly string[] LegacyNames = new[] { "Obsanix", "Velterex" };
        static string ManifestName { get { return isMac ? "manifest_mac.json" : "manifest.json"; } }
        static string FilesDir { get { return isMac ? "files_mac/" : "files/"; } }   // como o servidor monta isso
        static bool isMac;

        /// <summary>False no editor, fora do Windows e do Mac e com -noupdate no comando.</summary>
        public static bool ShouldRun()
        {
            if (Application.isEditor) return false;
            if (Application.platform != RuntimePlatform.WindowsPlayer
                && Application.platform != RuntimePlatform.OSXPlayer) return false;
            foreach (string a in Environment.GetCommandLineArgs())
                if (a == "-noupdate") return false;
            return true;
        }

        void Start()
        {
            I = this;
            shownAt = Time.unscaledTime;
            isMac = Application.platform == RuntimePlatform.OSXPlayer;
            // Data folder's parent, which is where Windows keeps the executable and build.txt.
            gameDir = Path.GetFullPath(Path.Combine(Application.dataPath, ".."));
            // Port is dropped, so the manifest and files are fetched over HTTP on the default
            // port.
            baseUrl = "http://" + HostOnly(WorldNet.SavedServer) + "/";   // a atualização vem do mesmo prédio do jogo
            // A missing or unreadable build.txt leaves localBuild empty, which only hides the
            // version text in Draw.
            try { localBuild = File.Exists(Path.Combine(GameDir, "build.txt"))
                    ? File.ReadAllText(Path.Combine(GameDir, "build.txt")).Trim() : ""; } catch { }
            if (isMac) localBuild = Application.version; // não tem build.txt no pacote Mac
            // Argument 0 is the launch path; its bare name decides SkipLegacy and HopToNewName.
            try { myExeName = Path.GetFileNameWithoutExtension(Environment.GetCommandLineArgs()[0]); }
            catch { myExeName = ""; }
            // abriu pelo nome antigo e o Draziland.exe já está lá: entra na hora, sem baixar nada
            if (HopToNewName()) { state = State.UpToDate; status = "Abrindo o Draziland..."; return; }

            // Background thread, so the main thread keeps drawing and quitting the game does not
            // wait on it.
            new Thread(Work) { IsBackground = true, Name = "DrazilandUpdater" }.Start();
        }

        // arquivo antigo não entra: ele abriria o jogo de volta com o nome que a pessoa fechou
        bool SkipLegacy(string p)
        {
            // Skips an old name's executable or "_Data/" subtree unless this process was launched
            // under that same name. Running as "Velterex", the entry "Obsanix.exe" is skipped but
            // "Velterex.exe" is checked; paths are compared ordinally with forward slashes.
            foreach (string n in LegacyNames)
                if (!myExeName.Equals(n, StringComparison.OrdinalIgnoreCase)
                    && (p == n + ".exe" || p.StartsWith(n + "_Data/", StringComparison.Ordinal)))
                    return true;
            return false;
        }

        /// <summary>Já instalado e aberto pelo nome antigo: sobe o Draziland.exe e fecha este.</summary>
        bool HopToNewName()
        {
            if (isMac) return false;
            bool old = false;
            foreach (string n in LegacyNames) if (myExeName.Equals(n, StringComparison.OrdinalIgnoreCase)) old = true;
            // Only launches under one of the old names go on to try the hop.
            if (!old) return false;
            try
            {
                string local = Path.Combine(GameDir, "Draziland.exe");
                // Needs both the new executable and its data folder, otherwise this launch falls
                // through to the normal update.
                if (!File.Exists(local) || !Directory.Exists(Path.Combine(GameDir, "Draziland_Data"))) return false;
                string[] a = Environment.GetCommandLineArgs();
                var sb = new StringBuilder();
                // Each original argument after the executable is wrapped in double quotes with
                // inner quotes backslash-escaped, so arguments with spaces arrive intact.
                for (int i = 1; i < a.Length; i++) sb.Append(i > 1 ? " " : "").Append('"')
                    .Append(a[i].Replace("\"", "\\\"")).Append('"');
                Process.Start(new ProcessStartInfo(local, sb.ToString()) { UseShellExecute = false, WorkingDirectory = GameDir });
                // Quit right after starting the new process; returning true makes Start skip the
                // update thread.
                Application.Quit();
                return true;
            }
            catch (Exception e) { Debug.LogWarning("[DrazilandUpdater] não abriu o Draziland.exe: " + e.Message); return false; }
        }

        // ---------------- thread: fala com o servidor ----------------

        void Work()
        {
            try
            {
                ServicePointManager.DefaultConnectionLimit = 8;
                byte[] mbytes;
                using (var wc = new TimeoutWebClient(8000))
                    mbytes = wc.DownloadData(BaseUrl + ManifestName + "?t=" + DateTime.UtcNow.Ticks);
                var man = JsonUtility.FromJson<Manifest>(Encoding.UTF8.GetString(mbytes));
                // An empty or unparsable list is treated as failure, not as up to date.
                if (man == null || man.files == null || man.files.Count == 0)
                    throw new Exception("lista de arquivos vazia");
                remoteBuild = man.build ?? ""; notes = man.notes ?? "";

                status = "Conferindo os arquivos do jogo...";
                var need = new List<FileEntry>();
                long total = 0;
                for (int i = 0; i < man.files.Count; i++)
                {
                    FileEntry f = man.files[i];
                    // During checking, progress is the fraction of entries examined, not bytes.
                    progress = (float)i / man.files.Count;
                    if (!SafePath(f.p) || SkipLegacy(f.p)) continue;
                    string local = Path.Combine(GameDir, f.p);
                    // Kept when it exists with the same length and hash; the length test comes
                    // first, so files of the wrong size are never hashed.
                    if (File.Exists(local) && new FileInfo(local).Length == f.s && Sha(local) == f.h) continue;
                    need.Add(f); total += f.s;
                }
                // Nothing changed: no staging folder is made and Blocking turns false.
                if (need.Count == 0) { progress = 1; state = State.UpToDate; return; }

                state = State.Downloading;
                string stage = Path.Combine(GameDir, "_update");
                // Cleared each run so leftovers from an earlier attempt are never copied into the
                // install.
                if (Directory.Exists(stage)) Directory.Delete(stage, true);
                Directory.CreateDirectory(stage);

                long done = 0;
                foreach (FileEntry f in need)
                {
                    status = "Baixando atualização  •  " + Mb(done) + " de " + Mb(total);
                    string dst = Path.Combine(stage, f.p);
                    Directory.CreateDirectory(Path.GetDirectoryName(dst));
                    // Bytes finished before this file; the callback adds the file's received
                    // bytes, so with 3 MB done and 1 MB received the bar shows 4 MB.
                    long before = done;
                    // uma tentativa por arquivo: 30s de timeout por pedido, 10 min no total
                    using (var wc = new TimeoutWebClient(30000))
                    {
                        ManualResetEvent ev = new ManualResetEvent(false);
                        Exception err = null;
                        wc.DownloadProgressChanged += (s, e) => {
                            long cur = before + e.BytesReceived;
                            progress = total > 0 ? (float)cur / total : 1f;
                            status = "Baixando atualização  •  " + Mb(cur) + " de " + Mb(total);
                        };
                        wc.DownloadFileCompleted += (s, e) => { err = e.Error; ev.Set(); };
                        wc.DownloadFileAsync(new Uri(BaseUrl + FilesDir + UrlPath(f.p)), dst);
                        // Blocks this worker thread until the completed callback fires, at most
                        // ten minutes; a timeout or error fails the whole update.
                        if (!ev.WaitOne(600000)) throw new Exception("download parou: " + f.p);
                        if (err != null) throw err;
                    }
                    // The staged copy must match the manifest hash, so a truncated or altered
                    // download never reaches the apply step.
                    if (Sha(dst) != f.h) throw new Exception("arquivo corrompido no download: " + f.p);
                    // Advances by the manifest size, keeping the next file's count aligned with
                    // total.
                    done += f.s;
                }
                // Only Update on the main thread acts on Applying, since quitting and starting
                // processes happen there.
                progress = 1; state = State.Applying;
                status = "Instalando a atualização...";
            }
            catch (Exception e)
            {
                error = e.Message;
                Debug.LogWarning("[DrazilandUpdater] " + e);
                // Any exception on this thread ends here, and Draw then offers retry or play.
                state = State.Failed;
                status = "Não deu para procurar atualizações.";
            }
        }

        static bool SafePath(string p)
        {
            // Rejects empty paths, any "..", rooted paths and anything beginning with "_update",
            // so no entry can write outside the game folder or into the staging folder.
            return !string.IsNullOrEmpty(p) && !p.Contains("..") && !Path.IsPathRooted(p)
                && !p.StartsWith("_update", StringComparison.OrdinalIgnoreCase);
        }

        static string UrlPath(string p)  // "Draziland_Data/Managed/x.dll" → escapado por parte
        {
            // Backslashes become slashes and each segment is escaped alone, so "A B/c.dll" becomes
            // "A%20B/c.dll" with its separator kept.
            string[] parts = p.Replace('\\', '/').Split('/');
            for (int i = 0; i < parts.Length; i++) parts[i] = Uri.EscapeDataString(parts[i]);
            return string.Join("/", parts);
        }

        /// <summary>
        /// Divides by 1048576, one decimal: 1572864 bytes shows as 1.5 MB.
        /// </summary>
        static string Mb(long b) { return (b / 1048576f).ToString("0.0") + " MB"; }

        public static string Sha(string path)
        {
            using (SHA256 sha = SHA256.Create())
            using (FileStream fs = File.OpenRead(path))
            {
                byte[] h = sha.ComputeHash(fs);
                var sb = new StringBuilder(64);
                // Two lowercase hex digits per byte, 64 characters, matching the manifest's h.
                foreach (byte b in h) sb.Append(b.ToString("x2"));
                return sb.ToString();
            }
        }

        // ---------------- main: troca os arquivos e reabre ----------------

        bool applying;
        void Update()
        {
            // The applying flag makes sure ApplyAndRestart runs once even though Update is called
            // every frame.
            if (state == State.Applying && !applying && Time.unscaledTime - shownAt > 1.0f)
            {
                applying = true;
                ApplyAndRestart();
            }
        }

        void ApplyAndRestart()
        {
            if (isMac) { ApplyAndRestartMac(); return; }   // Mac: app em Contents/, não com exe ao lado
            try
            {
                string dir = GameDir;
                // Executable taken from the launch name inside the game folder, falling back to
                // the default name if that file is absent.
                string myExe = Path.Combine(dir, Path.GetFileName(Environment.GetCommandLineArgs()[0]));
                if (!File.Exists(myExe)) myExe = Path.Combine(dir, "Draziland.exe");
                string myName = Path.GetFileNameWithoutExtension(myExe);
                bool legacy = false;
                foreach (string n in LegacyNames) if (myName.Equals(n, StringComparison.OrdinalIgnoreCase)) legacy = true;
                // abriu com o nome antigo: depois de atualizar, o jogo reabre como Draziland.exe
                if (legacy && (File.Exists(Path.Combine(dir, "_update", "Draziland.exe"))
                               || File.Exists(Path.Combine(dir, "Draziland.exe"))))
                    myExe = Path.Combine(dir, "Draziland.exe");
                int pid = Process.GetCurrentProcess().Id;
                string ps1 = Path.Combine(dir, "_update.ps1");
                // Script waits up to 30 s for this process, retries the copy up to 10 times a
                // second apart while files stay locked, removes staging, starts the game and
                // deletes itself; single quotes are doubled for PowerShell literal strings.
                File.WriteAllText(ps1,
                    "$ErrorActionPreference = 'SilentlyContinue'\r\n" +
                    "try { Wait-Process -Id " + pid + " -Timeout 30 } catch {}\r\n" +
                    "Start-Sleep -Milliseconds 400\r\n" +
                    "$src = '" + Path.Combine(dir, "_update").Replace("'", "''") + "'\r\n" +
                    "$dst = '" + dir.Replace("'", "''") + "'\r\n" +
                    "for ($i = 0; $i -lt 10; $i++) { try { Copy-Item -Path (Join-Path $src '*') -Destination $dst -Recurse -Force -ErrorAction Stop; break } catch { Start-Sleep -Seconds 1 } }\r\n" +
                    "Remove-Item -Path $src -Recurse -Force\r\n" +
                    "Start-Process -FilePath '" + myExe.Replace("'", "''") + "' -WorkingDirectory $dst\r\n" +
                    "Remove-Item -Path $MyInvocation.MyCommand.Path -Force\r\n",
                    new UTF8Encoding(true));
                // Hidden window and execution policy bypass, so the script runs without a console
                // or a policy prompt.
                var psi = new ProcessStartInfo("powershell.exe",
                    "-NoProfile -ExecutionPolicy Bypass -WindowStyle Hidden -File \"" + ps1 + "\"")
                { UseShellExecute = false, CreateNoWindow = true, WorkingDirectory = dir };
                Process.Start(psi);
                // Quitting releases the files the script is waiting to overwrite.
                Application.Quit();
            }
            catch (Exception e)
            {
                error = e.Message;
                state = State.Failed;
                status = "Não deu para instalar a atualização.";
            }
        }

        void ApplyAndRestartMac()
        {
            // Wraps in single quotes and turns each inner ' into '\'' (close, escaped quote,
            // reopen).
            string Q(string x) { return "'" + x.Replace("'", "'\\''") + "'"; }  // citação de shell: sem espaço, nem aspa, nada quebra
            try
            {
                // Trailing slash removed so the "/Contents/MacOS" and "/." joins below produce
                // single slashes.
                string dir = GameDir.TrimEnd('/');
                string src = Path.Combine(dir, "_update");
                int pid = Process.GetCurrentProcess().Id;
                string sh = Path.Combine(Path.GetTempPath(), "velterex_update.sh");
                // Polls the process 100 times at 0.3 s, about 30 s, then copies staging contents
                // with "/.", so hidden files come too, restores exec bits, strips extended
                // attributes and opens the app. No BOM, because the shebang must be the first
                // bytes.
                File.WriteAllText(sh,
                    "#!/bin/bash\n" +
                    "for i in $(seq 1 100); do kill -0 " + pid + " 2>/dev/null || break; sleep 0.3; done\n" +
                    "sleep 0.4\n" +
                    "cp -R " + Q(src) + "/. " + Q(dir) + "/\n" +
                    "rm -rf " + Q(src) + "\n" +
                    "chmod +x " + Q(dir) + "/Contents/MacOS/*\n" +
                    "xattr -cr " + Q(dir) + " 2>/dev/null\n" +   // sem assinatura da Apple: o Mac barra o app se ficar etiqueta de download nele
                    "open " + Q(dir) + "\n" +
                    "rm -f \"$0\"\n",
                    new UTF8Encoding(false));
                Process.Start(new ProcessStartInfo("/bin/bash", "\"" + sh + "\"")
                    { UseShellExecute = false, CreateNoWindow = true });
                Application.Quit();
            }
            catch (Exception e)
            {
                error = e.Message;
                state = State.Failed;
                status = "Não deu para instalar a atualização.";
            }
        }

        // ---------------- tela ----------------

        public void Draw()
        {
            float t = Time.unscaledTime;
            Gui.Rect(new Rect(0, 0, Gui.W, Gui.H), new Color(0.02f, 0.03f, 0.06f, 0.55f));
            float lw = 640f, lh = 424f;
            Gui.Logo(new Rect(Gui.W / 2 - lw / 2, Gui.H * 0.12f + Mathf.Sin(t * 1.1f) * 4f, lw, lh));
            // The failed panel is taller to fit the error line and two buttons.
            var r = new Rect(Gui.W / 2 - 340, Gui.H * 0.12f + lh + 20, 680, state == State.Failed ? 200f : 150f);
            Gui.Box(r, Gui.Panel);

            string head = state == State.Downloading ? "ATUALIZANDO"
                        : state == State.Applying ? "REINICIANDO"
                        : state == State.Failed ? "SEM CONEXÃO COM AS ATUALIZAÇÕES" : "INICIANDO";
            Gui.Text(new Rect(r.x, r.y + 14, r.width, 32), head, 22, Gui.Accent, TextAnchor.MiddleCenter, 1);
            Gui.Text(new Rect(r.x + 30, r.y + 50, r.width - 60, 26), status, 16, Color.white, TextAnchor.MiddleCenter, 1);

            if (state != State.Failed)
            {
                // barra pulsando enquanto conferimos; progresso real no resto
                float bar = state == State.Checking
                    ? (0.5f + 0.5f * Mathf.Sin(t * 3f)) * 0.15f + progress * 0.85f : progress;
                Gui.Bar(new Rect(r.x + 40, r.y + 88, r.width - 80, 18), bar, Gui.Accent);
                // Shows "local → remote" only while downloading, when remoteBuild is known.
                string ver = (string.IsNullOrEmpty(localBuild) ? "" : "versão " + localBuild)
                    + (state == State.Downloading && !string.IsNullOrEmpty(remoteBuild) ? "  →  " + remoteBuild : "");
                Gui.Text(new Rect(r.x, r.y + 114, r.width, 22), ver, 13, new Color(1, 1, 1, 0.55f),
                    TextAnchor.MiddleCenter, 1);
                return;
            }

            Gui.Text(new Rect(r.x + 30, r.y + 78, r.width - 60, 22), error, 13,
                new Color(1, 0.75f, 0.7f), TextAnchor.MiddleCenter, 1);
            if (Gui.Button(new Rect(r.x + 40, r.y + 120, r.width / 2 - 50, 52), "TENTAR DE NOVO", new Color(1, 1, 1, 0.2f), 18))
            {
                // State is reset before the new thread starts, so Draw leaves the failed layout at
                // once.
                state = State.Checking; error = ""; status = "Procurando atualizações...";
                progress = 0f;
                new Thread(Work) { IsBackground = true, Name = "DrazilandUpdater" }.Start();
            }
            // Sets UpToDate so Blocking turns false and play starts on the current files.
            if (Gui.Button(new Rect(r.x + r.width / 2 + 10, r.y + 120, r.width / 2 - 50, 52), "JOGAR ASSIM MESMO", Gui.Accent, 18))
                state = State.UpToDate;
        }

        // DownloadData/DownloadFileAsync não têm timeout: bloqueia a thread pra sempre em conexão morta.
        class TimeoutWebClient : WebClient
        {
            readonly int ms;
            public TimeoutWebClient(int ms) { this.ms = ms; }
            protected override WebRequest GetWebRequest(Uri address)
            {
                WebRequest r = base.GetWebRequest(address);
                // Applies the given milliseconds as Timeout on every request this client creates.
                if (r != null) r.Timeout = ms;
                return r;
            }
        }
    }

}
