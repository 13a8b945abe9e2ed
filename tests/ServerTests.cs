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
    // O servidor do mundo roda como o jogo o inicia: um processo à parte com
    // "dotnet SelvaNexHost.dll -drazigalserver -batchmode -port P -data DIR" (o host é compilado
    // antes dos testes pela referência em Tests.csproj e achado em host/bin). O cliente é o WorldNet
    // do jogo, neste processo, com o laço do stand-in bombeado à mão; o segundo jogador da
    // retransmissão fala o protocolo direto pelo TcpPeer do jogo.
    [Collection("PlayerLoop")]
    public class ServerTests : IDisposable
    {
        readonly string root = Path.Combine(Path.GetTempPath(), "selvanex-server-" + Guid.NewGuid().ToString("N"));
        readonly string data;
        Process server;
        int port, apiPort;
        ConcurrentQueue<string> output = new ConcurrentQueue<string>();

        public ServerTests()
        {
            data = Path.Combine(root, "data");
            Directory.CreateDirectory(data);
            Application.SetDataFolder(Path.Combine(root, "client"));
        }

        public void Dispose()
        {
            if (WorldNet.I) WorldNet.I.Disconnect(null);
            StopServer();
            PlayerLoop.Reset();
            try { Directory.Delete(root, true); } catch { }
        }

        // ------------------------------------------------------------ servidor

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

        static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int p = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return p;
        }

        void StartServer()
        {
            port = FreePort(); apiPort = FreePort();
            var psi = new ProcessStartInfo("dotnet")
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, CreateNoWindow = true,
            };
            foreach (var a in new[] { HostDll(), "-drazigalserver", "-batchmode", "-port", port.ToString(),
                                      "-apiport", apiPort.ToString(), "-data", data })
                psi.ArgumentList.Add(a);
            var lines = output = new ConcurrentQueue<string>();
            server = Process.Start(psi);
            server.OutputDataReceived += (s, e) => { if (e.Data != null) lines.Enqueue(e.Data); };
            server.ErrorDataReceived += (s, e) => { if (e.Data != null) lines.Enqueue(e.Data); };
            server.BeginOutputReadLine();
            server.BeginErrorReadLine();
            var sw = Stopwatch.StartNew();
            while (!output.Any(l => l.Contains("ouvindo na porta")))
            {
                Assert.False(server.HasExited, "o servidor parou: " + string.Join("\n", output));
                Assert.True(sw.Elapsed.TotalSeconds < 60, "o servidor não abriu a porta: " + string.Join("\n", output));
                Thread.Sleep(50);
            }
        }

        void StopServer()
        {
            if (server == null) return;
            try { if (!server.HasExited) { server.Kill(true); server.WaitForExit(10000); } } catch { }
            server.Dispose();
            server = null;
        }

        // ------------------------------------------------------------ cliente (WorldNet do jogo)

        // O mesmo que a tela de login faz com o campo do servidor; devolve o erro (null = entrou).
        string Login(string user, string pass, bool register, string key = "")
        {
            string result = null; bool done = false;
            WorldNet.Ensure().Connect("127.0.0.1:" + port, user, pass, register, err => { result = err; done = true; }, key);
            Pump(() => done, "o login não respondeu");
            return result;
        }

        void Pump(Func<bool> until, string what, double seconds = 20)
        {
            var sw = Stopwatch.StartNew();
            while (!until())
            {
                Assert.True(sw.Elapsed.TotalSeconds < seconds, what + "\n" + string.Join("\n", output));
                PlayerLoop.Frame();
                Thread.Sleep(5);
            }
        }

        void EnableRegistration() => File.WriteAllText(Path.Combine(data, "registro_aberto.txt"), "");

        // ------------------------------------------------------------ testes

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
            Assert.Contains(output, l => l.Contains("1 conta(s) carregada(s)"));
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

        [Fact]
        public void SiteApiRegistersAndLogsInOnLoopback()
        {
            StartServer();
            using (var http = new HttpClient { BaseAddress = new Uri("http://127.0.0.1:" + apiPort) })
            {
                JObject Post(string path, params (string, string)[] form)
                {
                    var body = new FormUrlEncodedContent(form.Select(f => new KeyValuePair<string, string>(f.Item1, f.Item2)));
                    var resp = http.PostAsync(path, body).GetAwaiter().GetResult();
                    return JObject.Parse(resp.Content.ReadAsStringAsync().GetAwaiter().GetResult());
                }
                var reg = Post("/api/register", ("user", "Elisa"), ("pass", "senha-forte-5"), ("email", "elisa@example.com"));
                Assert.True((bool)reg["ok"], (string)reg["msg"]);
                Assert.Equal("Elisa", (string)reg["user"]);
                Assert.False(string.IsNullOrEmpty((string)reg["token"]));

                var login = Post("/api/login", ("user", "Elisa"), ("pass", "senha-forte-5"));
                Assert.True((bool)login["ok"], (string)login["msg"]);
                Assert.True((bool)login["access"]);
                var me = Post("/api/me", ("token", (string)login["token"]));
                Assert.True((bool)me["ok"]);

                var bad = Post("/api/login", ("user", "Elisa"), ("pass", "senha-errada-5"));
                Assert.False((bool)bad["ok"]);
                var taken = Post("/api/register", ("user", "elisa"), ("pass", "senha-forte-6"), ("email", "outra@example.com"));
                Assert.False((bool)taken["ok"]);
            }
        }

        [Fact]
        public void FiveWrongPasswordsLockTheAccount()
        {
            StartServer();
            using (var http = new HttpClient { BaseAddress = new Uri("http://127.0.0.1:" + apiPort) })
            {
                string Post(string path, string user, string pass)
                {
                    var body = new FormUrlEncodedContent(new[] { new KeyValuePair<string, string>("user", user), new KeyValuePair<string, string>("pass", pass),
                        new KeyValuePair<string, string>("email", user + "@example.com") });
                    return (string)JObject.Parse(http.PostAsync(path, body).GetAwaiter().GetResult().Content.ReadAsStringAsync().GetAwaiter().GetResult())["msg"];
                }
                Assert.Equal("", Post("/api/register", "Fabio", "senha-forte-7"));
                for (int i = 0; i < 5; i++) Assert.Equal("Usuário ou senha inválidos.", Post("/api/login", "Fabio", "senha-errada-7"));
                Assert.Equal("Muitas tentativas. Espere alguns minutos.", Post("/api/login", "Fabio", "senha-forte-7"));
            }
        }

        [Fact]
        public void RelaysBetweenTwoConnectedClients()
        {
            EnableRegistration();
            StartServer();
            Assert.Null(Login("Gabi", "senha-forte-8", true));
            uint gabi = WorldNet.I.MyId;

            // O segundo jogador: o mesmo protocolo (WorldProto/TcpPeer), sem a tela do jogo.
            var inbox = new ConcurrentQueue<NetPacket>();
            var tcp = new TcpClient();
            tcp.Connect(IPAddress.Loopback, port);
            var peer = new TcpPeer(tcp, inbox);
            try
            {
                var got = new List<byte[]>();
                byte[] Next(byte type)
                {
                    byte[] found = null;
                    Pump(() =>
                    {
                        while (inbox.TryDequeue(out var p)) if (p.data != null) got.Add(p.data);
                        found = got.FirstOrDefault(d => d[0] == type);
                        return found != null;
                    }, "mensagem " + type + " não chegou");
                    got.Remove(found);
                    return found;
                }
                peer.Send(WorldProto.Build(WorldProto.Login, w =>
                { w.Write(WorldProto.Version); w.Write(true); w.Write("Hugo"); w.Write("senha-forte-9"); w.Write(""); }));
                using (var r = WorldProto.Reader(Next(WorldProto.LoginResult), out _)) Assert.True(r.ReadBoolean(), r.ReadString());

                // Hugo mostra a aparência: chega ao WorldNet da Gabi.
                byte[] app;
                using (var ms = new MemoryStream())
                using (var w = new BinaryWriter(ms))
                {
                    w.Write("Hugo"); w.Write("{}"); w.Write((byte)0); w.Write((byte)1); w.Write((short)7);
                    w.Flush(); app = ms.ToArray();
                }
                peer.Send(WorldProto.Build(WorldProto.App, w => { w.Write(app.Length); w.Write(app); }));
                Pump(() => WorldNet.I.remotes.Values.Any(x => x.name == "Hugo"), "a aparência do Hugo não chegou à Gabi");

                // Gabi fala no chat: chega ao Hugo com o id dela.
                WorldNet.I.SendChat("olá, Hugo", 1);
                using (var r = WorldProto.Reader(Next(WorldProto.ChatOf), out _))
                {
                    Assert.Equal(gabi, r.ReadUInt32());
                    Assert.Equal("olá, Hugo", r.ReadString());
                }
            }
            finally { peer.Close(); }
        }
    }
}
