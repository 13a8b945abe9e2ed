using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using UnityEngine;
using Xunit;
using AVKey = UnityEngine.InputSystem.Key;
using Debug = UnityEngine.Debug;

namespace SelvaNex.Tests
{
    // O cliente do início ao menu: login (offline), a fogueira da seleção, a criação do herói e o visual da Arena,
    // as opções, o sair, o repasse do exe antigo, o atualizador e a sala online por código.
    public class ClientShellTests
    {
        // Build de desenvolvimento: Debug.isDebugBuild (o stand-in o liga por SELVANEX_DEBUG_BUILD=1) é o mesmo estado
        // que -dev dá ao WorldNet.ServerLocked: o campo do servidor aparece, e vazio joga offline.
        sealed class DevBuild : IDisposable
        {
            readonly string old = Environment.GetEnvironmentVariable("SELVANEX_DEBUG_BUILD");
            public DevBuild(bool dev = true) { Environment.SetEnvironmentVariable("SELVANEX_DEBUG_BUILD", dev ? "1" : null); }
            public void Dispose() { Environment.SetEnvironmentVariable("SELVANEX_DEBUG_BUILD", old); Account.Logout(); }
        }

        static void ClickAt(GameDriver g, float x, float y) { Event.QueueClick(new Vector2(x, y)); g.Frames(2); }
        static void TypeAt(GameDriver g, float x, float y, string s) { ClickAt(g, x, y); g.Type(s); }
        static void ClearAt(GameDriver g, float x, float y)
        {
            ClickAt(g, x, y);
            for (int i = 0; i < 64; i++) Event.QueueKey(KeyCode.Backspace);
            g.Frames(2);
        }
        static string Texts() => string.Join(" | ", GUI.Texts.Select(t => t.text).Distinct());

        // Campos do DrawLogin (painel em 90,306; uma linha a cada 78): usuário, senha, confirmação (só ao criar) e
        // servidor, que vem com o servidor salvo (o oficial numa pasta nova): quem joga offline o apaga.
        const float FieldX = 300f, UserY = 464f, PassY = 542f, Pass2Y = 620f, ServerY = 620f, ServerRegY = 698f;

        static void RegisterOffline(GameDriver g, string user, string pass)
        {
            g.Click("Criar uma conta nova");
            TypeAt(g, FieldX, UserY, user);
            TypeAt(g, FieldX, PassY, pass);
            TypeAt(g, FieldX, Pass2Y, pass);
            ClearAt(g, FieldX, ServerRegY);
            g.Click("CRIAR E ENTRAR");
            Assert.True(g.Until(() => g.Shows("PERSONAGENS"), 60), "a seleção de personagens não abriu: " + Texts());
        }

        static GameDriver StartToLogin()
        {
            var g = new GameDriver();
            Assert.True(g.Until(() => g.Shows("ENTRAR"), 300), "a tela de login não apareceu");
            return g;
        }

        // ------------------------------------------------------------------ 1. início

        [Fact]
        public void StartReachesTheLoginScreen()
        {
            using var g = new GameDriver();
            Assert.True(g.Until(() => g.Shows("ENTRAR"), 300), "a tela de login não apareceu");
            Assert.Empty(g.Errors);
        }

        // ------------------------------------------------------------------ 3. login / conta offline

        [Fact]
        public void OfflineAccountIsCreatedAndLogsInAgain()
        {
            using var dev = new DevBuild();
            using var g = StartToLogin();
            RegisterOffline(g, "ana_teste", "senha123");
            Assert.True(g.Shows("Conta: ana_teste") && g.Shows("offline"), Texts());
            Assert.True(Account.LoggedIn);

            g.Click("SAIR DA CONTA");
            Assert.True(g.Until(() => g.Shows("Entre com a sua conta"), 30), Texts());
            Assert.False(Account.LoggedIn);
            g.Click("Já tenho conta");
            // o usuário volta preenchido (Account.LastUser); senha errada não entra
            TypeAt(g, FieldX, PassY, "errada");
            ClearAt(g, FieldX, ServerY);
            g.Click("ENTRAR");
            Assert.True(g.Shows("Usuário ou senha incorretos."), Texts());
            Assert.False(Account.LoggedIn);
            ClearAt(g, FieldX, PassY);
            g.Type("senha123");
            g.Key(KeyCode.Return);   // Enter também entra
            Assert.True(g.Until(() => g.Shows("PERSONAGENS"), 30), Texts());
            Assert.Equal("ana_teste", Account.Current);
            Assert.Empty(g.Errors);
        }

        [Fact]
        public void LoginFormRules()
        {
            // build final (sem -dev): servidor oficial travado, sem campo de servidor; criar conta leva ao site
            using (var release = new DevBuild(false))
            using (var g = StartToLogin())
            {
                Assert.True(g.Shows("Servidor Oficial"), Texts());
                Assert.False(g.Shows("vazio = jogar offline"));
                Application.OpenedUrls.Clear();
                g.Click("Criar conta (site)");
                Assert.Contains(GameRoot.SignupUrl, Application.OpenedUrls);
                Assert.False(g.Shows("Confirmar senha"));
            }
            // build de desenvolvimento: senhas diferentes não criam a conta
            using (var dev = new DevBuild())
            using (var g = StartToLogin())
            {
                Assert.True(g.Shows("vazio = jogar offline"), Texts());
                g.Click("Criar uma conta nova");
                TypeAt(g, FieldX, UserY, "bia_teste");
                TypeAt(g, FieldX, PassY, "senha123");
                TypeAt(g, FieldX, Pass2Y, "senha124");
                ClearAt(g, FieldX, ServerRegY);
                g.Click("CRIAR E ENTRAR");
                Assert.True(g.Shows("As senhas não são iguais."), Texts());
                Assert.False(Account.LoggedIn);
                Assert.NotNull(Account.Login("bia_teste", "senha123"));   // a conta não existe
                Assert.Empty(g.Errors);
            }
        }

        // ------------------------------------------------------------------ 4. seleção na fogueira

        static void SeedCharacter(int slot, string name, int level)
        {
            WorldSave.SelectSlot(slot);
            WorldSave ws = WorldSave.Current;
            ws.charName = name; ws.charCreated = true; ws.level = level; ws.look = CharacterLook.Random();
            WorldSave.SaveNow();
        }

        // Linha i da lista de personagens do DrawHome (painel em 60,248; linhas de 104 a partir de +52).
        static Vector2 SlotRow(int i) => new Vector2(295f, 248f + 52f + i * 104f + 47f);

        [Fact]
        public void CampfireSelectsDeletesPlaysAndLogsOut()
        {
            using var dev = new DevBuild();
            using var g = StartToLogin();
            RegisterOffline(g, "caio_teste", "senha123");
            SeedCharacter(1, "Lia", 7);
            SeedCharacter(0, "Rui", 3);
            g.Frames(3);
            Assert.True(g.Shows("Lia") && g.Shows("Rui") && g.Shows("+  Criar personagem"), Texts());
            Assert.True(g.Shows("Nível 3"), Texts());

            // escolher o herói do lugar 1
            ClickAt(g, SlotRow(1).x, SlotRow(1).y);
            Assert.Equal(1, WorldSave.Slot);
            Assert.True(g.Shows("Nível 7"), Texts());

            // dia/noite: o interruptor troca e fica salvo
            int sky = PlayerPrefs.GetInt("av_campNight", 1);
            ClickAt(g, Gui.W - 168 + 64, 94 + 20);
            Assert.Equal(1 - sky, PlayerPrefs.GetInt("av_campNight", -1));
            Assert.True(g.Shows(sky == 1 ? "Dia" : "Noite"), Texts());

            // um lugar vazio abre a criação; voltar cancela e devolve o herói de antes
            ClickAt(g, SlotRow(3).x, SlotRow(3).y);
            Assert.True(g.Until(() => g.Shows("Crie seu personagem"), 30), Texts());
            g.Frames(30);
            ClickAt(g, 77, 81);
            Assert.True(g.Until(() => g.Shows("PERSONAGENS"), 30), Texts());
            Assert.Equal(1, WorldSave.Slot);

            // excluir pede a segunda confirmação; depois o primeiro herói que sobrou fica escolhido
            g.Click("Excluir personagem");
            Assert.True(g.Shows("Excluir Lia para sempre?"), Texts());
            g.Click("SIM, EXCLUIR");
            Assert.Null(WorldSave.Peek(1));
            Assert.Equal(0, WorldSave.Slot);
            g.Frames(2);
            Assert.False(g.Shows("Lia"));

            // jogar entra no mundo com o herói escolhido; sair do mundo volta à fogueira
            var world = g.Root.GetComponent<WorldMode>();
            g.Click("JOGAR");
            Assert.True(world.running, "o mundo não começou");
            Assert.Equal("Rui", WorldSave.Current.charName);
            world.Exit(false);
            Assert.True(g.Until(() => g.Shows("PERSONAGENS"), 60), Texts());

            // sair da conta volta ao login
            g.Click("SAIR DA CONTA");
            Assert.True(g.Until(() => g.Shows("Entre com a sua conta"), 30), Texts());
            Assert.False(Account.LoggedIn);
            Assert.Empty(g.Errors);
        }

        // ------------------------------------------------------------------ 5. criação e visual da Arena

        [Fact]
        public void CreateCharacterEntersTheWorldWithIt()
        {
            using var dev = new DevBuild();
            using var g = StartToLogin();
            RegisterOffline(g, "dora_teste", "senha123");
            g.Click("CRIAR PERSONAGEM");
            Assert.True(g.Until(() => g.Shows("Crie seu personagem"), 30), Texts());
            g.Frames(30);   // o painel termina de deslizar

            // o nome vem do perfil da Arena (primeiro lugar); curto demais não cria
            ClearAt(g, 416, 243);
            g.Type("Jo");
            g.Click("CRIAR E ENTRAR NO MUNDO");
            Assert.True(g.Shows("O nome precisa ter de 3 a 16 caracteres."), Texts());
            Assert.Null(WorldSave.Peek(0));

            g.Type("ana");
            // a seta ▶ da linha Gênero troca o gênero do rascunho
            int gender = Profile.Current.look.gender;   // o primeiro lugar parte do visual da Arena
            ClickAt(g, 609, GUI.FindText("Gênero").Value.y);
            Assert.True(g.Shows(CharacterLook.GenderNames[1 - gender]) && !g.Shows(CharacterLook.GenderNames[gender]), Texts());
            g.Click("ROSTO");
            Assert.True(g.Shows("Cor dos olhos"), Texts());
            g.Click("TRAJE");
            Assert.True(g.Shows("Cor da roupa") || g.Shows("Destaque"), Texts());
            g.Click("CRIAR E ENTRAR NO MUNDO");

            Assert.True(g.Root.GetComponent<WorldMode>().running, "o mundo não começou");
            WorldSave made = WorldSave.Peek(0);
            Assert.NotNull(made);
            Assert.Equal("Joana", made.charName);
            Assert.Equal(1 - gender, made.look.gender);
            Assert.False(made.look.underwear);
            Assert.Empty(g.Errors);
        }

        [Fact]
        public void ArenaLookIsEditedFromTheHallAndSaved()
        {
            using var g = StartToLogin();
            g.Click("MODO ARENA");
            g.Click("CUSTOMIZAR");
            Assert.True(g.Until(() => g.Shows("VISUAL DA ARENA"), 30), Texts());
            int gender = Profile.Current.look.gender;
            var row = GUI.FindText("Gênero").Value;
            // linha de 58: setas de 38 no fim do painel (60..660)
            ClickAt(g, 660 - 28 - 19, row.y);
            Assert.Equal(1 - gender, Profile.Current.look.gender);
            g.Click("SALVAR E VOLTAR");
            Assert.False(g.Shows("VISUAL DA ARENA"));
            Profile.Unload();
            Assert.Equal(1 - gender, Profile.Current.look.gender);   // gravado no perfil
            Assert.Empty(g.Errors);
        }

        // ------------------------------------------------------------------ 6. opções, ajuda dos controles, sair

        [Fact]
        public void OptionsChangeSettingsRebindKeysAndShowControls()
        {
            using var g = StartToLogin();
            float vol = Sfx.VolMaster;
            bool shake = CameraPrefs.Shake;
            int preset = GfxPrefs.Preset;
            try
            {
                g.Click("OPÇÕES");
                Assert.True(g.Until(() => g.Shows("Opções") && g.Shows("Gráficos"), 30), Texts());

                // Gráficos: um modo pronto aplica todos os ajustes
                g.Click("Gráficos");
                g.Click(GfxPrefs.PresetName(GfxPrefs.PresetVeryLight));
                Assert.Equal(GfxPrefs.PresetVeryLight, GfxPrefs.Preset);

                // Jogo: o interruptor de tremer a tela
                g.Click("Jogo");
                g.Click(shake ? "Ligado" : "Desligado");
                Assert.Equal(!shake, CameraPrefs.Shake);

                // Som: clicar a um quarto da barra do volume geral
                g.Click("Som");
                var geral = GUI.FindText("Geral").Value;
                ClickAt(g, 1054.6f + 385.4f * 0.25f, geral.y);
                Assert.InRange(Sfx.VolMaster, 0.2f, 0.3f);

                // Controles: trocar a tecla da habilidade 1 para 5, depois voltar ao padrão
                g.Click("Controles");
                SkillKeys.ResetDefault();
                g.Click("Tecla  Q");
                Assert.True(g.Shows("aperte Q, E ou 1-9"), Texts());
                g.Key(KeyCode.Alpha5);
                Assert.Equal(AVKey.Alpha5, SkillKeys.Get(0));
                Assert.True(g.Shows("Tecla  5"), Texts());
                Event.QueueScroll(new Vector2(1000, 600), new Vector2(0, 10));   // a linha do padrão fica embaixo
                g.Frames(2);
                g.Click("PADRÃO");
                Assert.True(SkillKeys.IsDefault);

                // Interface: o idioma troca na hora (e volta)
                g.Click("Interface");
                g.Click("English");
                Assert.True(g.Until(() => g.Shows("Options"), 5), Texts());
                g.Click("Português");
                Assert.Equal(0, Loc.Lang);

                // a lista de controles fecha as opções e abre a ajuda
                g.Click("Controles");
                g.Click("VER");
                Assert.False(Options.Open);
                Assert.True(g.Shows("CONTROLES") && g.Shows("WASD"), Texts());
                g.Click("FECHAR");
                Assert.False(g.Shows("WASD"));

                // Esc fecha as opções
                g.Click("OPÇÕES");
                Assert.True(Options.Open);
                g.Key(KeyCode.Escape);
                Assert.False(Options.Open);
                Assert.Empty(g.Errors);
            }
            finally
            {
                Options.Open = false;
                Sfx.VolMaster = vol;
                CameraPrefs.Shake = shake;
                Loc.Lang = 0;
                GfxPrefs.ApplyPreset(preset);
            }
        }

        static string HostDll()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (dir != null && !File.Exists(Path.Combine(dir.FullName, "host", "Host.csproj"))) dir = dir.Parent;
            Assert.True(dir != null, "pasta do projeto (com host/Host.csproj) não encontrada");
            var dll = new DirectoryInfo(Path.Combine(dir.FullName, "host", "bin"))
                .GetFiles("SelvaNexHost.dll", SearchOption.AllDirectories)
                .OrderByDescending(f => f.LastWriteTimeUtc).FirstOrDefault();
            Assert.True(dll != null, "SelvaNexHost.dll não encontrado em host/bin: compile o host");
            return dll.FullName;
        }

        // O cliente num processo próprio (o QuitGuard encerra o processo: nunca dentro do processo dos testes).
        static (int code, string output, double secs) RunClient(string dll, string data, params string[] args)
        {
            var psi = new ProcessStartInfo("dotnet") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            psi.ArgumentList.Add(dll);
            foreach (var a in args) psi.ArgumentList.Add(a);
            psi.Environment["SELVANEX_DATA"] = data;
            psi.Environment.Remove("SELVANEX_DEBUG_BUILD");
            var output = new ConcurrentQueue<string>();
            var sw = Stopwatch.StartNew();
            using var p = Process.Start(psi);
            p.OutputDataReceived += (s, e) => { if (e.Data != null) output.Enqueue(e.Data); };
            p.ErrorDataReceived += (s, e) => { if (e.Data != null) output.Enqueue(e.Data); };
            p.BeginOutputReadLine(); p.BeginErrorReadLine();
            if (!p.WaitForExit(60000)) { p.Kill(true); Assert.Fail("o cliente não terminou: " + string.Join("\n", output)); }
            p.WaitForExit();
            return (p.ExitCode, string.Join("\n", output), sw.Elapsed.TotalSeconds);
        }

        [Fact]
        public void QuitButtonEndsTheClientProcess()
        {
            string data = Path.Combine(Path.GetTempPath(), "selvanex-quit-" + Guid.NewGuid().ToString("N"));
            try
            {
                // 1800 quadros no ritmo do relógio = 30 s: sair pelo botão termina bem antes
                var r = RunClient(HostDll(), data, "-frames", "1800", "-click", "SAIR");
                Assert.True(r.code == 0, "saída " + r.code + ": " + r.output);
                Assert.True(r.secs < 20, "o cliente não saiu pelo botão SAIR (" + r.secs + " s)");
                Assert.DoesNotContain("Exception", r.output);
            }
            finally { try { Directory.Delete(data, true); } catch { } }
        }

        // ------------------------------------------------------------------ 2. exe antigo e atualizador

        [Fact]
        public void LegacyExeNameHandsOverToTheNewExe()
        {
            // o cliente aberto como Drazyg, com o Draziland.exe ao lado, abre o novo com os mesmos argumentos e fecha
            string dir = Path.Combine(Path.GetTempPath(), "selvanex-legacy-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                string hostDir = Path.GetDirectoryName(HostDll());
                foreach (var f in Directory.GetFiles(hostDir, "*.dll"))
                    File.Copy(f, Path.Combine(dir, Path.GetFileName(f) == "SelvaNexHost.dll" ? "Drazyg.dll" : Path.GetFileName(f)));
                File.Copy(Path.Combine(hostDir, "SelvaNexHost.runtimeconfig.json"), Path.Combine(dir, "Drazyg.runtimeconfig.json"));
                string got = Path.Combine(dir, "forwarded.txt");
                string exe = Path.Combine(dir, "Draziland.exe");
                File.WriteAllText(exe, "#!/bin/sh\nprintf '%s\\n' \"$@\" > '" + got + "'\n");
                if (!OperatingSystem.IsWindows()) File.SetUnixFileMode(exe, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);

                var r = RunClient(Path.Combine(dir, "Drazyg.dll"), Path.Combine(dir, "data"), "-frames", "1800", "-x", "a b");
                Assert.True(r.code == 0, "saída " + r.code + ": " + r.output);
                Assert.True(r.secs < 20, "o exe antigo não fechou (" + r.secs + " s)");
                for (int i = 0; i < 100 && !File.Exists(got); i++) Thread.Sleep(50);
                Assert.True(File.Exists(got), "o Draziland.exe não foi aberto: " + r.output);
                Thread.Sleep(100);
                Assert.Equal(new[] { "-frames", "1800", "-x", "a b" }, File.ReadAllLines(got));
                Assert.DoesNotContain("Login", r.output);   // não montou o jogo
            }
            finally { try { Directory.Delete(dir, true); } catch { } }
        }

        // Servidor de atualizações nesta máquina: publica o manifest.json e files/ (como o prédio do jogo).
        sealed class UpdateSite : IDisposable
        {
            readonly HttpListener http = new HttpListener();
            public readonly ConcurrentDictionary<string, byte[]> Files = new ConcurrentDictionary<string, byte[]>();
            public readonly ConcurrentQueue<string> Asked = new ConcurrentQueue<string>();
            public readonly string Url;
            public UpdateSite()
            {
                var l = new TcpListener(IPAddress.Loopback, 0); l.Start();
                int port = ((IPEndPoint)l.LocalEndpoint).Port; l.Stop();
                Url = "http://127.0.0.1:" + port + "/";
                http.Prefixes.Add(Url);
                http.Start();
                new Thread(Serve) { IsBackground = true }.Start();
            }
            void Serve()
            {
                while (http.IsListening)
                {
                    HttpListenerContext c;
                    try { c = http.GetContext(); } catch { return; }
                    string path = Uri.UnescapeDataString(c.Request.Url.AbsolutePath.TrimStart('/'));
                    Asked.Enqueue(path);
                    if (Files.TryGetValue(path, out var b)) { c.Response.ContentLength64 = b.Length; c.Response.OutputStream.Write(b, 0, b.Length); }
                    else c.Response.StatusCode = 404;
                    c.Response.Close();
                }
            }
            public void Dispose() { try { http.Stop(); http.Close(); } catch { } }
        }

        static string Sha(byte[] b) => Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(b)).ToLowerInvariant();

        static void SetStatic(string field, object v) =>
            typeof(GameUpdater).GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, v);
        static object Call(GameUpdater u, string method) =>
            typeof(GameUpdater).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(u, null);
        static string Field(GameUpdater u, string field) =>
            typeof(GameUpdater).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(u)?.ToString();

        [Fact]
        public void UpdaterFetchesOnlyChangedFilesAndChecksTheirHashes()
        {
            // Aqui não há download de verdade (o endereço vem do servidor salvo, na porta 80): o endereço do
            // prédio e a pasta do jogo apontam para um site nesta máquina, e o Work do atualizador roda como na thread.
            string game = Path.Combine(Path.GetTempPath(), "selvanex-upd-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(game, "Draziland_Data"));
            PlayerLoop.Reset();
            using var site = new UpdateSite();
            try
            {
                byte[] same = Encoding.UTF8.GetBytes("igual"), oldB = Encoding.UTF8.GetBytes("velho"), newB = Encoding.UTF8.GetBytes("novo conteudo");
                File.WriteAllBytes(Path.Combine(game, "same.txt"), same);
                File.WriteAllBytes(Path.Combine(game, "Draziland_Data", "x y.dll"), oldB);
                site.Files["files/Draziland_Data/x y.dll"] = newB;
                site.Files["files/same.txt"] = same;
                site.Files["files/Velterex.exe"] = newB;
                site.Files["files/evil.txt"] = newB;
                string Entry(string p, byte[] b) => "{\"p\":\"" + p + "\",\"s\":" + b.Length + ",\"h\":\"" + Sha(b) + "\"}";
                site.Files["manifest.json"] = Encoding.UTF8.GetBytes("{\"build\":\"42\",\"notes\":\"n\",\"files\":[" + string.Join(",",
                    Entry("same.txt", same), Entry("Draziland_Data/x y.dll", newB), Entry("../evil.txt", newB),
                    Entry("_update/evil.txt", newB), Entry("Velterex.exe", newB)) + "]}");

                var u = new GameObject("Updater").AddComponent<GameUpdater>();
                GameUpdater.I = u;
                SetStatic("gameDir", game);
                SetStatic("baseUrl", site.Url);
                Call(u, "Work");
                Assert.True(GameUpdater.Blocking, "estado: " + Field(u, "state") + " " + Field(u, "error"));
                Assert.Equal("Applying", Field(u, "state"));
                Assert.Equal("42", Field(u, "remoteBuild"));
                // só o arquivo trocado baixou, para a pasta _update, e o jogo ainda não foi tocado
                string staged = Path.Combine(game, "_update");
                Assert.Equal(new[] { Path.Combine(staged, "Draziland_Data", "x y.dll") }, Directory.GetFiles(staged, "*", SearchOption.AllDirectories));
                Assert.Equal(newB, File.ReadAllBytes(Path.Combine(staged, "Draziland_Data", "x y.dll")));
                Assert.Equal(oldB, File.ReadAllBytes(Path.Combine(game, "Draziland_Data", "x y.dll")));
                Assert.DoesNotContain("files/same.txt", site.Asked);
                Assert.DoesNotContain(site.Asked, a => a.Contains("evil") || a.Contains("Velterex"));

                if (!OperatingSystem.IsWindows())
                {
                    // troca: o script copia _update por cima da pasta e reabre o jogo; aqui não há powershell, então a
                    // instalação falha sem fechar o jogo
                    Call(u, "ApplyAndRestart");
                    string ps1 = File.ReadAllText(Path.Combine(game, "_update.ps1"));
                    Assert.Contains("Wait-Process -Id " + Process.GetCurrentProcess().Id, ps1);
                    Assert.Contains("$src = '" + staged + "'", ps1);
                    Assert.Contains("Copy-Item -Path (Join-Path $src '*') -Destination $dst", ps1);
                    Assert.Equal("Failed", Field(u, "state"));
                    Assert.False(PlayerLoop.QuitRequested);
                }

                // arquivo que chega diferente do hash do manifest: falha, nada a instalar
                site.Files["files/Draziland_Data/x y.dll"] = Encoding.UTF8.GetBytes("corrompido!!!");
                Call(u, "Work");
                Assert.Equal("Failed", Field(u, "state"));
                Assert.Contains("arquivo corrompido no download", Field(u, "error"));

                // tudo igual: em dia, a tela inicial segue
                File.WriteAllBytes(Path.Combine(game, "Draziland_Data", "x y.dll"), newB);
                site.Files["files/Draziland_Data/x y.dll"] = newB;
                Call(u, "Work");
                Assert.Equal("UpToDate", Field(u, "state"));
                Assert.False(GameUpdater.Blocking);

                // aberto por um nome antigo sem a pasta Draziland_Data nova ao lado: não pula para o exe novo
                typeof(GameUpdater).GetField("myExeName", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(u, "Velterex");
                File.WriteAllText(Path.Combine(game, "Draziland.exe"), "");
                Directory.Delete(Path.Combine(game, "Draziland_Data"), true);
                Assert.False((bool)Call(u, "HopToNewName"));
                Assert.False(PlayerLoop.QuitRequested);
            }
            finally
            {
                GameUpdater.I = null;
                PlayerLoop.Reset();
                try { Directory.Delete(game, true); } catch { }
            }
        }

        // ------------------------------------------------------------------ 8. sala online por código

        // NetSync é estado do processo (um jogador por processo). Aqui os dois jogadores dividem um processo: cada lado
        // roda os seus quadros com o seu NetSync e o outro lado parado.
        static void Side(GameDriver g, bool host, NetGame hostNet, NetworkManager hostNm, NetGame joinNet, NetworkManager joinNm, int frames)
        {
            hostNet.enabled = hostNm.enabled = host;
            joinNet.enabled = joinNm.enabled = !host;
            NetSync.Online = true; NetSync.IsHost = host; NetSync.LocalId = host ? 0 : (long)joinNm.LocalClientId;
            g.Frames(frames);
        }

        [Fact]
        public void OnlineRoomIsCreatedAndJoinedByCode()
        {
            using var g = StartToLogin();
            try
            {
                g.Click("MODO ARENA");
                g.Click("ARENA OFFLINE");
                g.Click("ONLINE");
                g.Click("CRIAR SALA");
                Assert.True(g.Until(() => g.Shows("CÓDIGO DA SALA"), 60), Texts());
                NetGame hostNet = g.Root.GetComponent<NetGame>();
                string code = hostNet.Code;
                Assert.Equal(6, code.Length);
                Assert.True(g.Shows(code));
                NetworkManager hostNm = NetworkManager.Singleton;

                // o amigo: outro NetGame com o seu NetworkManager; erros de código primeiro
                var friend = new GameObject("Amigo");
                friend.AddComponent<UnityTransport>();
                NetworkManager joinNm = friend.AddComponent<NetworkManager>();
                joinNm.SetSingleton();
                // os ganchos do processo (NetGame.I, o cérebro remoto, a volta ao lobby) continuam os do host
                var brains = NetSync.MakeRemoteBrain; var back = NetReplay.onBackToLobby;
                NetGame joinNet = friend.AddComponent<NetGame>();
                NetGame.I = hostNet; NetSync.MakeRemoteBrain = brains; NetReplay.onBackToLobby = back;
                joinNet.JoinRoom("ab");
                Assert.Equal("Digite o código da sala.", joinNet.status);
                Assert.Equal(NetGame.Phase.Offline, joinNet.phase);
                joinNet.JoinRoom("ZZZZZZ");
                Assert.StartsWith("Não foi possível entrar na sala", joinNet.status);
                Assert.Equal(NetGame.Phase.Offline, joinNet.phase);
                NetSync.Online = true; NetSync.IsHost = true; NetSync.LocalId = 0;   // o erro zerou o NetSync do "processo" do amigo
                g.Errors.Clear();   // a falha registrada de propósito

                joinNet.JoinRoom(code.ToLowerInvariant() + " ");
                Assert.Equal(NetGame.Phase.Lobby, joinNet.phase);
                Assert.False(NetSync.IsHost);
                hostNm.SetSingleton();


                // o host aceita a conexão; o amigo manda o seu "olá"; o host põe o amigo na lista e devolve a lista
                Side(g, true, hostNet, hostNm, joinNet, joinNm, 3);
                Side(g, false, hostNet, hostNm, joinNet, joinNm, 3);
                long joinId = (long)joinNm.LocalClientId;
                Assert.NotEqual(0, joinId);
                Side(g, true, hostNet, hostNm, joinNet, joinNm, 3);
                Assert.Equal(2, hostNet.roster.Count);
                Assert.Contains(hostNet.roster, p => p.id == joinId && p.team == 1);
                Side(g, false, hostNet, hostNm, joinNet, joinNm, 3);
                Assert.Equal(2, joinNet.roster.Count);
                Assert.Contains(joinNet.roster, p => p.id == 0);

                // o host vê os dois na sala; sair da sala volta à criação
                Side(g, true, hostNet, hostNm, joinNet, joinNm, 2);
                Assert.True(g.Shows("[host]") && g.Shows("(você)"), Texts());
                // o host começa: a partida tem o lutador do amigo (comandado pela rede)
                g.Click("COMEÇAR PARTIDA");
                Assert.Equal(NetGame.Phase.InMatch, hostNet.phase);
                Assert.Contains(MatchManager.I.fighters, f => f.owner == joinId && f.brain is RemoteBrain);
                // Esc abre o menu; o host encerra e volta à sala com o amigo
                g.Key(KeyCode.Escape);
                g.Click("ENCERRAR (VOLTAR À SALA)");
                Assert.Equal(NetGame.Phase.Lobby, hostNet.phase);
                Assert.True(g.Until(() => g.Shows("CÓDIGO DA SALA"), 10), Texts());
                g.Click("SAIR DA SALA");
                Assert.Equal(NetGame.Phase.Offline, hostNet.phase);
                Assert.True(g.Until(() => g.Shows("CRIAR SALA"), 10), Texts());
                // a sala fechou: o amigo cai para fora dela com o aviso
                Side(g, false, hostNet, hostNm, joinNet, joinNm, 3);
                Assert.Equal(NetGame.Phase.Offline, joinNet.phase);
                Assert.Equal("A conexão com o host caiu.", joinNet.status);
                Assert.Empty(g.Errors);
            }
            finally { NetSync.Reset(); }
        }

        // As cachoeiras do fundo do login ficam em pé: cortinas da altura da queda, não folhas deitadas no ar.
        [Fact]
        public void LoginBackdropWaterfallsStandUpright()
        {
            using var g = StartToLogin();
            var falls = UnityEngine.Object.FindObjectsByType<MeshFilter>().Where(m => m.gameObject.name == "Cachoeira").ToList();
            Assert.NotEmpty(falls);
            foreach (var m in falls)
            {
                Vector3 size = Vector3.Scale(m.sharedMesh.bounds.size, m.transform.localScale);
                Assert.True(size.y > 1f && size.z < 0.01f, "cachoeira deitada: " + size);
            }
        }
    }
}
