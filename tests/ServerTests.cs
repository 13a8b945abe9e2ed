using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using Newtonsoft.Json.Linq;
using SelvaNex;
using UnityEngine;
using Xunit;

namespace SelvaNex.Tests
{
    // Um processo do host como o README o inicia (servidor do mundo, robôs): a saída fica guardada.
    // O host é compilado antes dos testes pela referência em Tests.csproj e achado em host/bin.
    sealed class HostProcess : IDisposable
    {
        public readonly ConcurrentQueue<string> Output = new ConcurrentQueue<string>();
        Process proc;

        public HostProcess(IDictionary<string, string> env, params string[] args)
        {
            var psi = new ProcessStartInfo("dotnet")
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, CreateNoWindow = true,
            };
            psi.ArgumentList.Add(HostDll());
            foreach (var a in args) psi.ArgumentList.Add(a);
            if (env != null) foreach (var kv in env) psi.Environment[kv.Key] = kv.Value;
            var lines = Output;
            proc = Process.Start(psi);
            proc.OutputDataReceived += (s, e) => { if (e.Data != null) lines.Enqueue(e.Data); };
            proc.ErrorDataReceived += (s, e) => { if (e.Data != null) lines.Enqueue(e.Data); };
            proc.BeginOutputReadLine();
            proc.BeginErrorReadLine();
        }

        public string Text => string.Join("\n", Output);
        public bool Has(string s) => Output.Any(l => l.Contains(s));

        public void WaitFor(string text, double seconds = 60)
        {
            var sw = Stopwatch.StartNew();
            while (!Has(text))
            {
                Assert.False(proc.HasExited, "o processo parou: " + Text);
                Assert.True(sw.Elapsed.TotalSeconds < seconds, "não apareceu \"" + text + "\":\n" + Text);
                Thread.Sleep(50);
            }
        }

        public void Dispose()
        {
            if (proc == null) return;
            try { if (!proc.HasExited) { proc.Kill(true); proc.WaitForExit(10000); } } catch { }
            proc.Dispose();
            proc = null;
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

        /// <summary>Portas livres e distintas (duas chamadas seguidas podem devolver a mesma porta).</summary>
        public static int[] FreePorts(int n)
        {
            var ls = new List<TcpListener>();
            try
            {
                for (int i = 0; i < n; i++) { var l = new TcpListener(IPAddress.Loopback, 0); l.Start(); ls.Add(l); }
                return ls.Select(l => ((IPEndPoint)l.LocalEndpoint).Port).ToArray();
            }
            finally { foreach (var l in ls) l.Stop(); }
        }

        /// <summary>O servidor do mundo: "-drazigalserver -batchmode -port P -apiport A -data DIR".</summary>
        public static HostProcess StartServer(string data, out int port, out int apiPort)
        {
            var ports = FreePorts(2);
            port = ports[0]; apiPort = ports[1];
            var s = new HostProcess(null, "-drazigalserver", "-batchmode", "-port", port.ToString(),
                                    "-apiport", apiPort.ToString(), "-data", data);
            s.WaitFor("ouvindo na porta");
            return s;
        }

        /// <summary>O WorldNet deste processo conclui a conexão TCP numa thread do pool (a conclusão do
        /// socket passa pela fila do pool). Trabalho de mundo que outros testes deixaram na fila (Task.Run e
        /// Parallel.For da geração, centenas de blocos) atrasava essa conclusão além dos 7 s do
        /// WorldNet.Connect, e o login falhava com "Não foi possível conectar ao Servidor Oficial": esse é só o
        /// texto de um build sem -dev; o endereço tentado era o do teste. Antes de ligar, espera a fila do pool
        /// esvaziar e deixa threads mínimas folgadas (sem a espera da injeção de threads).</summary>
        public static void QuietThreadPool(double maxSeconds = 120)
        {
            ThreadPool.GetMinThreads(out int w, out int io);
            if (w < 64) ThreadPool.SetMinThreads(64, Math.Max(io, 64));
            var sw = Stopwatch.StartNew();
            for (int calm = 0; calm < 5 && sw.Elapsed.TotalSeconds < maxSeconds; Thread.Sleep(20))
                calm = ThreadPool.PendingWorkItemCount == 0 ? calm + 1 : 0;
        }
    }

    // Um segundo jogador: o mesmo protocolo (WorldProto/TcpPeer), sem a tela do jogo. Enquanto espera,
    // bombeia o laço do stand-in (o WorldNet deste processo anda junto).
    sealed class RawClient : IDisposable
    {
        readonly ConcurrentQueue<NetPacket> inbox = new ConcurrentQueue<NetPacket>();
        readonly List<byte[]> got = new List<byte[]>();
        public readonly TcpPeer Peer;
        public uint Id;
        readonly Func<string> dump;

        public RawClient(int port, Func<string> dump)
        {
            this.dump = dump;
            var tcp = new TcpClient();
            tcp.Connect(IPAddress.Loopback, port);
            Peer = new TcpPeer(tcp, inbox);
        }

        public void Send(byte type, Action<BinaryWriter> write) => Peer.Send(WorldProto.Build(type, write));

        public static void Pump(Func<bool> until, string what, Func<string> dump, double seconds = 20)
        {
            var sw = Stopwatch.StartNew();
            while (!until())
            {
                Assert.True(sw.Elapsed.TotalSeconds < seconds, what + "\n" + dump?.Invoke());
                PlayerLoop.Frame();
                Thread.Sleep(5);
            }
        }

        /// <summary>A próxima mensagem do tipo pedido (e que passa em match); devolve o leitor já depois do tipo.</summary>
        public BinaryReader Next(byte type, Func<BinaryReader, bool> match = null, double seconds = 20)
        {
            byte[] found = null;
            Pump(() =>
            {
                while (inbox.TryDequeue(out var p)) if (p.data != null) got.Add(p.data);
                found = got.FirstOrDefault(d => d[0] == type && (match == null || match(WorldProto.Reader(d, out _))));
                return found != null;
            }, "mensagem " + type + " não chegou", dump, seconds);
            got.Remove(found);
            return WorldProto.Reader(found, out _);
        }

        /// <summary>Sem esperar: a primeira mensagem do tipo pedido que já chegou (o leitor depois do tipo), ou null.</summary>
        public BinaryReader Take(byte type)
        {
            while (inbox.TryDequeue(out var p)) if (p.data != null) got.Add(p.data);
            var d = got.FirstOrDefault(x => x[0] == type);
            if (d == null) return null;
            got.Remove(d);
            return WorldProto.Reader(d, out _);
        }

        /// <summary>A próxima mensagem social (25) do subtipo pedido; o leitor fica depois do subtipo.</summary>
        public BinaryReader NextSocial(byte sub)
        {
            var r = Next(WorldProto.SocialOf, x => x.ReadByte() == sub);
            r.ReadByte();
            return r;
        }

        /// <summary>Login (ou cadastro) como o WorldNet o manda; devolve o erro (null = entrou).</summary>
        public string Login(string user, string pass, bool register)
        {
            Send(WorldProto.Login, w => { w.Write(WorldProto.Version); w.Write(register); w.Write(user); w.Write(pass); w.Write(""); });
            var r = Next(WorldProto.LoginResult);
            bool ok = r.ReadBoolean(); string err = r.ReadString(); Id = r.ReadUInt32();
            return ok ? null : err;
        }

        /// <summary>Aparência (op 5): nome, visual, arma, facção, nível.</summary>
        public void SendApp(string name)
        {
            byte[] app;
            using (var ms = new MemoryStream())
            using (var w = new BinaryWriter(ms))
            {
                w.Write(name); w.Write("{}"); w.Write((byte)0); w.Write((byte)1); w.Write((short)7);
                w.Flush(); app = ms.ToArray();
            }
            Send(WorldProto.App, w => { w.Write(app.Length); w.Write(app); });
        }

        /// <summary>Estado com o mapa (reino, área) e a posição, como o servidor o lê (StatePos).</summary>
        public static byte[] State(byte realm, byte area, Vector3 p)
        {
            var s = new byte[14];
            s[0] = realm; s[1] = area;
            BitConverter.GetBytes(p.x).CopyTo(s, 2); BitConverter.GetBytes(p.y).CopyTo(s, 6); BitConverter.GetBytes(p.z).CopyTo(s, 10);
            return s;
        }
        public void SendState(byte realm, Vector3 p)
        {
            var s = State(realm, 0, p);
            Send(WorldProto.State, w => { w.Write(s.Length); w.Write(s); });
        }

        public void Dispose() => Peer.Close();
    }

    // O servidor do mundo roda como o jogo o inicia: um processo à parte com
    // "dotnet SelvaNexHost.dll -drazigalserver -batchmode -port P -data DIR". O cliente é o WorldNet
    // do jogo, neste processo, com o laço do stand-in bombeado à mão (ou o jogo inteiro pela tela de login).
    [Collection("PlayerLoop")]
    public class ServerTests : IDisposable
    {
        readonly string root = Path.Combine(Path.GetTempPath(), "selvanex-server-" + Guid.NewGuid().ToString("N"));
        readonly string data;
        HostProcess server;
        int port, apiPort;

        public ServerTests()
        {
            data = Path.Combine(root, "data");
            Directory.CreateDirectory(data);
            Application.SetDataFolder(Path.Combine(root, "client"));
            HostProcess.QuietThreadPool();
        }

        public void Dispose()
        {
            if (WorldNet.I) WorldNet.I.Disconnect(null);
            StopServer();
            PlayerLoop.Reset();
            try { Directory.Delete(root, true); } catch { }
        }

        void StartServer() { StopServer(); server = HostProcess.StartServer(data, out port, out apiPort); }
        void StopServer() { server?.Dispose(); server = null; }
        string Dump() => server?.Text;

        // O mesmo que a tela de login faz com o campo do servidor; devolve o erro (null = entrou).
        string Login(string user, string pass, bool register, string key = "")
        {
            string result = null; bool done = false;
            WorldNet.Ensure().Connect("127.0.0.1:" + port, user, pass, register, err => { result = err; done = true; }, key);
            RawClient.Pump(() => done, "o login não respondeu", Dump);
            return result;
        }

        void EnableRegistration() => File.WriteAllText(Path.Combine(data, "registro_aberto.txt"), "");

        JObject Post(HttpClient http, string path, params (string, string)[] form)
        {
            var body = new FormUrlEncodedContent(form.Select(f => new KeyValuePair<string, string>(f.Item1, f.Item2)));
            var resp = http.PostAsync(path, body).GetAwaiter().GetResult();
            return JObject.Parse(resp.Content.ReadAsStringAsync().GetAwaiter().GetResult());
        }

        // ------------------------------------------------------------ 3 (online): pela tela de login

        [Fact]
        public void ClientLogsInOnlineThroughTheLoginScreen()
        {
            EnableRegistration();
            StartServer();
            string oldDev = Environment.GetEnvironmentVariable("SELVANEX_DEBUG_BUILD");
            // Build de desenvolvimento (o mesmo que -dev): o campo do servidor aparece e aponta para esta máquina.
            Environment.SetEnvironmentVariable("SELVANEX_DEBUG_BUILD", "1");
            try
            {
                using var g = new GameDriver();
                string Texts() => string.Join(" | ", GUI.Texts.Select(t => t.text).Distinct()) + "\n" + Dump();
                void At(float y, string text, bool clear = false)
                {
                    Event.QueueClick(new Vector2(300f, y)); g.Frames(2);
                    if (clear) { for (int i = 0; i < 64; i++) Event.QueueKey(KeyCode.Backspace); g.Frames(2); }
                    g.Type(text);
                }
                bool Wait(Func<bool> cond) => g.Until(() => { Thread.Sleep(5); return cond(); }, 4000);

                Assert.True(g.Until(() => g.Shows("ENTRAR"), 300), "a tela de login não apareceu");
                Assert.True(g.Shows("vazio = jogar offline"), Texts());
                g.Click("Criar uma conta nova");
                At(464f, "carla_online"); At(542f, "senha-forte-10"); At(620f, "senha-forte-10");
                At(698f, "127.0.0.1:" + port, true);
                g.Click("CRIAR E ENTRAR");
                Assert.True(Wait(() => g.Shows("PERSONAGENS")), "não entrou: " + Texts());
                Assert.True(WorldNet.Online && g.Shows("Conta: carla_online   •   online"), Texts());
                Assert.Contains("Conta criada: carla_online", Dump());

                // Saiu e volta: o servidor digitado ficou guardado (WorldNet.SavedServer) e ENTRAR liga de novo.
                g.Click("SAIR DA CONTA");
                Assert.True(g.Until(() => g.Shows("Entre com a sua conta"), 60), Texts());
                Assert.Equal("127.0.0.1:" + port, WorldNet.SavedServer);
                g.Click("Já tenho conta");
                At(542f, "senha-forte-10");
                g.Click("ENTRAR");
                Assert.True(Wait(() => g.Shows("PERSONAGENS")), "não entrou de novo: " + Texts());
                Assert.True(WorldNet.Online, Texts());
                Assert.Empty(g.Errors);
            }
            finally { Environment.SetEnvironmentVariable("SELVANEX_DEBUG_BUILD", oldDev); Account.Logout(); }
        }

        // ------------------------------------------------------------ login e contas

        [Fact]
        public void RegistersAndLogsInOverTcp()
        {
            EnableRegistration();
            StartServer();
            Assert.Null(Login("Alana", "senha-forte-1", true));
            Assert.True(WorldNet.Online);
            WorldNet.I.Disconnect(null);
            Assert.Null(Login("Alana", "senha-forte-1", false));
            WorldNet.I.Disconnect(null);
            Assert.Equal("Usuário ou senha incorretos.", Login("Alana", "senha-errada-1", false));
        }

        [Fact]
        public void RegistrationIsClosedWithoutTheServerSetting()
        {
            StartServer();
            Assert.Equal("Crie sua conta no site jogo-site.example.", Login("Bruno", "senha-forte-2", true));
        }

        [Fact]
        public void AccountSurvivesARestart()
        {
            EnableRegistration();
            StartServer();
            Assert.Null(Login("Caio", "senha-forte-3", true));
            WorldNet.I.Disconnect(null);
            StopServer();
            File.Delete(Path.Combine(data, "registro_aberto.txt"));
            StartServer();
            Assert.Null(Login("Caio", "senha-forte-3", false));
            Assert.Contains(server.Output, l => l.Contains("1 conta(s) carregada(s)"));
        }

        [Fact]
        public void AccountWithoutAccessIsRefusedAndAsksForTheKey()
        {
            EnableRegistration();
            StartServer();
            Assert.Null(Login("Duda", "senha-forte-4", true));
            WorldNet.I.Disconnect(null);
            StopServer();
            // Uma conta que ainda não ativou a chave (acesso fechado, já migrada).
            string path = Path.Combine(data, "accounts.json");
            var json = JObject.Parse(File.ReadAllText(path));
            var acc = json["list"].First(a => (string)a["user"] == "Duda");
            acc["access"] = false;
            File.WriteAllText(path, json.ToString());
            StartServer();

            string err = Login("Duda", "senha-forte-4", false);
            Assert.NotNull(err);
            Assert.StartsWith("[CHAVE]", err);
            Assert.False(WorldNet.Online);
            err = Login("Duda", "senha-forte-4", false, "DRZ-AAAA-BBBB-CCCC");
            Assert.Equal("[CHAVE]Chave inválida. Confira se digitou certinho.", err);
            // A senha errada não chega a falar da chave.
            Assert.Equal("Usuário ou senha incorretos.", Login("Duda", "senha-errada-4", false));
        }

        // ------------------------------------------------------------ API do site

        [Fact]
        public void SiteApiRegistersAndLogsInOnLoopback()
        {
            EnableRegistration();
            StartServer();
            using (var http = new HttpClient { BaseAddress = new Uri("http://127.0.0.1:" + apiPort) })
            {
                var reg = Post(http, "/api/register", ("user", "Elisa"), ("pass", "senha-forte-5"), ("email", "elisa@example.com"));
                Assert.True((bool)reg["ok"], (string)reg["msg"]);
                Assert.Equal("Elisa", (string)reg["user"]);
                Assert.False(string.IsNullOrEmpty((string)reg["token"]));

                var login = Post(http, "/api/login", ("user", "Elisa"), ("pass", "senha-forte-5"));
                Assert.True((bool)login["ok"], (string)login["msg"]);
                Assert.True((bool)login["access"]);
                var me = Post(http, "/api/me", ("token", (string)login["token"]));
                Assert.True((bool)me["ok"]);

                var bad = Post(http, "/api/login", ("user", "Elisa"), ("pass", "senha-errada-5"));
                Assert.False((bool)bad["ok"]);
                var taken = Post(http, "/api/register", ("user", "elisa"), ("pass", "senha-forte-6"), ("email", "outra@example.com"));
                Assert.False((bool)taken["ok"]);

                // A conta do site entra no jogo (e lá a senha passa ao formato novo); a conta criada no
                // jogo entra no site: os dois lados conferem o mesmo hash.
                Assert.Null(Login("Elisa", "senha-forte-5", false));
                WorldNet.I.Disconnect(null);
                Assert.True((bool)Post(http, "/api/login", ("user", "Elisa"), ("pass", "senha-forte-5"))["ok"], "a conta do site não entra mais no site depois do jogo");
                Assert.Null(Login("Ivo", "senha-forte-11", true));
                WorldNet.I.Disconnect(null);
                var ivo = Post(http, "/api/login", ("user", "Ivo"), ("pass", "senha-forte-11"));
                Assert.True((bool)ivo["ok"], (string)ivo["msg"]);
                Assert.False((bool)Post(http, "/api/login", ("user", "Ivo"), ("pass", "senha-errada-11"))["ok"]);
            }
        }

        [Fact]
        public void FiveWrongPasswordsLockTheAccount()
        {
            StartServer();
            using (var http = new HttpClient { BaseAddress = new Uri("http://127.0.0.1:" + apiPort) })
            {
                string Msg(string path, string user, string pass) =>
                    (string)Post(http, path, ("user", user), ("pass", pass), ("email", user + "@example.com"))["msg"];
                Assert.Equal("", Msg("/api/register", "Fabio", "senha-forte-7"));
                for (int i = 0; i < 5; i++) Assert.Equal("Usuário ou senha inválidos.", Msg("/api/login", "Fabio", "senha-errada-7"));
                Assert.Equal("Muitas tentativas. Espere alguns minutos.", Msg("/api/login", "Fabio", "senha-forte-7"));
            }
        }

        // ------------------------------------------------------------ loja e pagamentos

        [Fact]
        public void ShopSellsNothingWhileThePixProviderIsTheTestStandIn()
        {
            EnableRegistration();
            StartServer();
            using var hugo = new RawClient(port, Dump);
            Assert.Null(hugo.Login("Hugo", "senha-forte-12", true));
            // Nada comprado, e a loja avisa que é de teste.
            var owned = hugo.NextSocial(WorldProto.SoShopOwned);
            Assert.Equal(0, owned.ReadByte());
            Assert.True(owned.ReadBoolean());
            // O pedido pelo Pix do jogo não vira cobrança.
            hugo.Send(WorldProto.Social, w => { w.Write(WorldProto.SoShopOrder); w.Write("founder"); });
            var err = hugo.NextSocial(WorldProto.SoShopError);
            Assert.Equal("A loja abre em breve.", err.ReadString());

            // No site: loja fechada para quem não é GM, nenhuma forma de pagamento à mostra.
            using (var http = new HttpClient { BaseAddress = new Uri("http://127.0.0.1:" + apiPort) })
            {
                var login = Post(http, "/api/login", ("user", "Hugo"), ("pass", "senha-forte-12"));
                Assert.True((bool)login["ok"], (string)login["msg"]);
                Assert.False((bool)login["pay"]["pagbank"]);
                var pay = Post(http, "/api/pay", ("token", (string)login["token"]), ("method", "pagbank"));
                Assert.False((bool)pay["ok"]);
                Assert.Equal("A loja abre em breve.", (string)pay["msg"]);
            }
        }

        // ------------------------------------------------------------ retransmissão e sub-protocolo

        [Fact]
        public void RelaysBetweenTwoConnectedClients()
        {
            EnableRegistration();
            StartServer();
            Assert.Null(Login("Gabi", "senha-forte-8", true));
            uint gabi = WorldNet.I.MyId;

            using var hugo = new RawClient(port, Dump);
            Assert.Null(hugo.Login("Hugo", "senha-forte-9", true));

            // Hugo mostra a aparência: chega ao WorldNet da Gabi.
            hugo.SendApp("Hugo");
            RawClient.Pump(() => WorldNet.I.remotes.Values.Any(x => x.name == "Hugo"), "a aparência do Hugo não chegou à Gabi", Dump);
            // E a Gabi aparece para ele (a do login dela).
            WorldNet.I.SendApp(new byte[] { 4, (byte)'G', (byte)'a', (byte)'b', (byte)'i', 2, (byte)'{', (byte)'}', 0, 1, 7, 0 });

            // Gabi fala no chat: chega ao Hugo com o id dela, o nome e depois o texto (como o WorldNet e os robôs leem).
            WorldNet.I.SendChat("olá, Hugo", 1);
            var chat = hugo.Next(WorldProto.ChatOf);
            Assert.Equal(gabi, chat.ReadUInt32());
            Assert.Equal("Gabi", chat.ReadString());
            Assert.Equal("olá, Hugo", chat.ReadString());
            Assert.Equal(1, chat.ReadByte());

            // Pacote endereçado (op 20 → 21) e aviso aos próximos (op 22 → 23): id de quem mandou, tamanho, corpo.
            WorldNet.I.SendRelay(hugo.Id, new byte[] { 72, 1, 2, 3 });
            var rel = hugo.Next(WorldProto.RelayFrom);
            Assert.Equal(gabi, rel.ReadUInt32());
            Assert.Equal(new byte[] { 72, 1, 2, 3 }, rel.ReadBytes(rel.ReadInt32()));
            WorldNet.I.SendBroadcast(new byte[] { 61, 9 });
            var near = hugo.Next(WorldProto.BroadcastFrom);
            Assert.Equal(gabi, near.ReadUInt32());
            Assert.Equal(new byte[] { 61, 9 }, near.ReadBytes(near.ReadInt32()));

            // Recado pelo nome (social 2): o Hugo recebe como um 21 com o id da Gabi; nome offline volta como 3.
            WorldNet.I.SendToName("Hugo", new byte[] { 80, 5 });
            var byName = hugo.Next(WorldProto.RelayFrom);
            Assert.Equal(gabi, byName.ReadUInt32());
            Assert.Equal(new byte[] { 80, 5 }, byName.ReadBytes(byName.ReadInt32()));
            hugo.Send(WorldProto.Social, w => { w.Write(WorldProto.SoToName); w.Write("Ninguem"); w.Write(1); w.Write((byte)80); });
            var missing = hugo.NextSocial(WorldProto.SoNotFound);
            Assert.Equal("Ninguem", missing.ReadString());

            // O Hugo derrubou a Gabi: o servidor dá o crédito a ele com o nome dela (op 13, lido como texto pelo WorldNet).
            WorldNet.I.SendKilled(hugo.Id);
            Assert.Equal("Gabi", hugo.Next(WorldProto.KillCredit).ReadString());

            // A Gabi marca o local 345 do reino 2 (op 16): a resposta (op 18) traz o reino e ela como dona (SpotIsMine).
            WorldNet.I.SendClaims(2, new List<int> { 345 });
            RawClient.Pump(() => WorldNet.I.spotRealm == 2 && WorldNet.I.spotOwners.TryGetValue(345, out var o) && o == gabi, "o dono do local não chegou", Dump);
        }

        // Conta criada pelo site: a senha vai para o accounts.json no formato PBKDF2 (o mesmo do jogo), não num SHA-256 só.
        [Fact]
        public void SiteRegistrationStoresASlowPasswordHash()
        {
            StartServer();
            using (var http = new HttpClient { BaseAddress = new Uri("http://127.0.0.1:" + apiPort) })
            {
                Assert.True((bool)Post(http, "/api/register", ("user", "Lia"), ("pass", "senha-forte-13"), ("email", "lia@example.com"))["ok"]);
                var acc = JObject.Parse(File.ReadAllText(Path.Combine(data, "accounts.json")))["list"].First(a => (string)a["user"] == "Lia");
                Assert.StartsWith("pbkdf2$", (string)acc["hash"]);
                Assert.True((bool)Post(http, "/api/login", ("user", "Lia"), ("pass", "senha-forte-13"))["ok"]);
                Assert.False((bool)Post(http, "/api/login", ("user", "Lia"), ("pass", "senha-errada-13"))["ok"]);
            }
        }
    }
}
