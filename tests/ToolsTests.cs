using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;

namespace SelvaNex.Tests
{
    // As ferramentas: os robôs de carga contra um servidor nesta máquina, a voz posicional (ADPCM, as regras
    // de repasse do servidor, o microfone de um jogador tocando no outro), o contador de FPS com o relatório e a foto (PhotoShot).
    [Collection("PlayerLoop")]
    public class ToolsTests : IDisposable
    {
        readonly string root = Path.Combine(Path.GetTempPath(), "selvanex-tools-" + Guid.NewGuid().ToString("N"));
        readonly string data;
        HostProcess server;
        int port;

        public ToolsTests()
        {
            data = Path.Combine(root, "data");
            Directory.CreateDirectory(data);
        }

        public void Dispose()
        {
            if (WorldNet.I) WorldNet.I.Disconnect(null);
            server?.Dispose();
            PlayerLoop.Reset();
            try { Directory.Delete(root, true); } catch { }
        }

        string Dump() => server?.Text;

        void StartServer()
        {
            Application.SetDataFolder(Path.Combine(root, "client"));
            HostProcess.QuietThreadPool();
            File.WriteAllText(Path.Combine(data, "registro_aberto.txt"), "");
            server = HostProcess.StartServer(data, out port, out _);
        }

        // ------------------------------------------------------------ 23. robôs de carga

        [Fact]
        public void BotsLogInToALocalServerAndAnswerTheChat()
        {
            // Os robôs saem todos desta máquina: o servidor os isenta do limite de conexões por IP.
            File.WriteAllText(Path.Combine(data, "ips_isentos.txt"), "127.0.0.1\n");
            StartServer();
            using var hugo = new RawClient(port, Dump);
            Assert.Null(hugo.Login("Hugo", "senha-forte-20", true));
            hugo.SendApp("Hugo");

            using var bots = new HostProcess(new Dictionary<string, string> { ["SELVANEX_DATA"] = Path.Combine(root, "bots") },
                "-drazigalbots", "2", "-host", "127.0.0.1:" + port, "-botfree", "0", "-batchmode");
            string Both() => Dump() + "\n--- robôs ---\n" + bots.Text;
            bots.WaitFor("Robôs de teste: 2 conectando em 127.0.0.1:" + port);

            // Cada robô entra (cria a conta na primeira vez) e mostra a aparência a quem está online.
            var ids = new HashSet<uint>();
            for (int i = 0; i < 2; i++)
            {
                var app = hugo.Next(WorldProto.AppOf, r =>
                {
                    uint id = r.ReadUInt32(); r.ReadInt32();
                    return !ids.Contains(id) && r.ReadString().EndsWith(" [bot]");
                }, 40);
                ids.Add(app.ReadUInt32());
            }
            Assert.True(server.Has("bot01 entrou") && server.Has("bot02 entrou"), Both());

            // Um robô responde a um "oi" com o nome de quem falou (o chat chega como id, nome, texto).
            string reply = null;
            foreach (var line in new[] { "oi", "olá", "salve", "opa", "eae", "oi gente", "olá pessoal" })
            {
                hugo.Send(WorldProto.Chat, w => { w.Write(line); w.Write((byte)0); });
                try
                {
                    var chat = hugo.Next(WorldProto.ChatOf, r => ids.Contains(r.ReadUInt32()) && r.ReadString().EndsWith(" [bot]") && r.ReadString().Contains("Hugo"), 5);
                    chat.ReadUInt32(); chat.ReadString();
                    reply = chat.ReadString();
                    break;
                }
                catch (Xunit.Sdk.XunitException) { }   // o robô da vez deixou passar (responde ~70% das vezes)
            }
            Assert.True(reply != null, "nenhum robô respondeu ao chat:\n" + Both());
        }

        // ------------------------------------------------------------ 21. voz posicional

        static float[] Tone(int n, float hz, float amp)
        {
            var s = new float[n];
            for (int i = 0; i < n; i++) s[i] = amp * Mathf.Sin(2f * Mathf.PI * hz * i / VoiceChat.Rate);
            return s;
        }

        [Fact]
        public void AdpcmRoundTripKeepsTheVoice()
        {
            var pcm = Tone(VoiceChat.Frame, 440f, 0.5f);
            byte[] enc = Adpcm.Encode(pcm);
            Assert.Equal(4 + pcm.Length / 2, enc.Length);   // 4 bits por amostra + cabeçalho
            var dec = new float[VoiceChat.Frame];
            Assert.Equal(pcm.Length, Adpcm.Decode(enc, dec));
            double sig = 0, err = 0;
            for (int i = 0; i < pcm.Length; i++) { sig += pcm[i] * pcm[i]; err += (pcm[i] - dec[i]) * (pcm[i] - dec[i]); }
            Assert.True(10 * Math.Log10(sig / err) > 20, "SNR baixa demais: " + 10 * Math.Log10(sig / err));
            // Silêncio continua silêncio; o destino curto limita o que se escreve.
            Assert.Equal(8, Adpcm.Decode(Adpcm.Encode(new float[VoiceChat.Frame]), new float[8]));
            Adpcm.Decode(Adpcm.Encode(new float[VoiceChat.Frame]), dec);
            Assert.All(dec, x => Assert.True(Mathf.Abs(x) < 0.001f));
            // Pacote curto demais: nada.
            Assert.Equal(0, Adpcm.Decode(new byte[3], dec));
        }

        [Fact]
        public void VoiceReachesOnlyNearPlayersOnTheSameMapOrNamedTargets()
        {
            StartServer();
            string err = null; bool done = false;
            WorldNet.Ensure().Connect("127.0.0.1:" + port, "Gabi", "senha-forte-21", true, e => { err = e; done = true; });
            RawClient.Pump(() => done, "o login não respondeu", Dump);
            Assert.Null(err);
            uint gabi = WorldNet.I.MyId;
            var voice = VoiceChat.I;
            Assert.NotNull(voice);   // o WorldNet liga a voz
            WorldNet.I.SendState(RawClient.State(0, 0, Vector3.zero));

            using var hugo = new RawClient(port, Dump);
            Assert.Null(hugo.Login("Hugo", "senha-forte-22", true));
            int mark = 0;
            // Marca de ordem: uma aparência nova chega à Gabi depois de tudo o que o Hugo mandou antes.
            void Settle()
            {
                string nm = "Hugo" + (++mark);
                hugo.SendApp(nm);
                RawClient.Pump(() => WorldNet.I.remotes.TryGetValue(hugo.Id, out var r) && r.name == nm, "a marca não chegou", Dump);
            }
            ushort seq = 0;
            void Speak(byte realm, Vector3 at, params uint[] to)
            {
                hugo.SendState(realm, at);
                byte[] enc = Adpcm.Encode(Tone(VoiceChat.Frame, 300f, 0.4f));
                ushort sq = seq++;
                hugo.Send(WorldProto.Voice, w =>
                {
                    w.Write(sq); w.Write((ushort)enc.Length); w.Write(enc);
                    w.Write((byte)to.Length); foreach (var t in to) w.Write(t);
                });
            }
            void Quiet() { PlayerLoop.Run(40); Assert.False(voice.IsSpeaking(hugo.Id)); }

            Settle();
            Speak(0, new Vector3(10, 0, 0));                       // perto, no mesmo mapa: ouve
            RawClient.Pump(() => voice.IsSpeaking(hugo.Id), "a voz de perto não chegou", Dump);
            Quiet();
            Speak(0, new Vector3(100, 0, 0)); Settle();            // longe (além de 36 m): não ouve
            Assert.False(voice.IsSpeaking(hugo.Id), "ouviu a voz de longe");
            Speak(1, new Vector3(10, 0, 0)); Settle();             // perto, mas em outro mapa: não ouve
            Assert.False(voice.IsSpeaking(hugo.Id), "ouviu a voz de outro mapa");
            Speak(0, new Vector3(100, 0, 0), gabi);                // longe, mas a Gabi é destinatária (grupo): ouve
            RawClient.Pump(() => voice.IsSpeaking(hugo.Id), "a voz endereçada não chegou", Dump);
        }

        // Dois jogadores perto um do outro no mundo online. A Gabi é o jogo inteiro (entra pela tela de login); o Hugo
        // (RawClient) devolve como voz dele o que ouve da Gabi, um eco pelo servidor, de perto e depois de longe. Sem
        // microfone, a Gabi avisa e não manda nada; com um plugado, segura T e fala: a voz vai e volta pelo servidor, e
        // o VoiceChat dela a decodifica e toca no alto-falante do Hugo, mais alto perto do que longe.
        [Fact]
        public void MicrophoneVoiceReachesTheOtherPlayerLouderNearThanFar()
        {
            StartServer();
            Environment.SetEnvironmentVariable("SELVANEX_DEBUG_BUILD", "1");   // o campo do servidor aparece
            try
            {
                using var g = new GameDriver();
                string Texts() => string.Join(" | ", GUI.Texts.Select(t => t.text).Distinct()) + "\n" + Dump();
                void At(string label, string text, float dx = 0f)
                {
                    Assert.True(g.Until(() => g.Shows(label), 300), "não apareceu: " + label);
                    var p = GUI.FindText(label).Value;
                    Event.QueueClick(new Vector2(p.x + dx * Gui.Scale, p.y + (dx > 0 ? 0f : 35f) * Gui.Scale)); g.Frames(2);
                    for (int i = 0; i < 40; i++) Event.QueueKey(KeyCode.Backspace);
                    g.Type(text);
                }
                Assert.True(g.Until(() => g.Shows("ENTRAR"), 300), Texts());
                g.Click("Criar uma conta nova");
                At("Usuário", "gabi_voz"); At("Senha", "senha-forte-23"); At("Confirmar senha", "senha-forte-23");
                At("Servidor", "127.0.0.1:" + port);
                bool Wait(Func<bool> cond, int max) => g.Until(() => { Thread.Sleep(5); return g.Errors.Count > 0 || cond(); }, max);
                g.Click("CRIAR E ENTRAR");
                Assert.True(Wait(() => g.Shows("CRIAR PERSONAGEM"), 4000), Texts());
                g.Click("CRIAR PERSONAGEM");
                At("Nome", "Gabi", 150f);
                g.Click("CRIAR E ENTRAR NO MUNDO");
                var world = WorldMode.I;
                Assert.True(Wait(() => WorldMode.Active && world.player != null, 60000), Texts());
                g.Frames(30); g.Key(KeyCode.Space); g.Click("COMEÇAR COMO", 300);   // abertura e classe inicial
                uint gabi = WorldNet.I.MyId;
                var voice = VoiceChat.I;

                using var hugo = new RawClient(port, Dump);
                Assert.Null(hugo.Login("Hugo", "senha-forte-24", true));
                hugo.SendApp("Hugo");
                hugo.SendState(0, Vector3.zero);
                hugo.Send(WorldProto.Watch, w => w.Write(gabi));
                byte[] her = null;   // a Gabi como o servidor a vê: mapa, área, posição e o resto do estado
                RawClient.Pump(() =>
                {
                    var r = hugo.Take(WorldProto.Snapshot);
                    for (int n = r?.ReadInt32() ?? 0; n > 0; n--) { uint id = r.ReadUInt32(); var b = r.ReadBytes(r.ReadInt32()); if (id == gabi) her = b; }
                    return her != null;
                }, "o estado da Gabi não chegou ao Hugo", Dump);
                var herPos = new Vector3(BitConverter.ToSingle(her, 2), BitConverter.ToSingle(her, 6), BitConverter.ToSingle(her, 10));

                // Um quadro no ritmo do relógio (o servidor aceita 15 quadros de voz por segundo de verdade); o Hugo
                // manda a posição a cada quadro e devolve cada quadro de voz da Gabi como dele.
                Vector3 hugoAt = herPos + new Vector3(3, 0, 0);
                int heard = 0, firstSeq = -1;
                ushort echo = 0;
                bool Run(Func<bool> done, int max)
                {
                    for (; max > 0 && !done(); max--)
                    {
                        g.Frames(1); Thread.Sleep(15);
                        hugo.Send(WorldProto.State, w =>
                        {
                            var st = (byte[])her.Clone();   // o estado inteiro dela, com a posição dele
                            RawClient.State(her[0], her[1], hugoAt).AsSpan(2).CopyTo(st.AsSpan(2));
                            w.Write(st.Length); w.Write(st);
                        });
                        for (BinaryReader r; (r = hugo.Take(WorldProto.VoiceOf)) != null;)
                        {
                            r.ReadUInt32(); ushort sq = r.ReadUInt16(); var enc = r.ReadBytes(r.ReadUInt16());
                            if (heard++ == 0) firstSeq = sq;
                            ushort mine = echo++;
                            hugo.Send(WorldProto.Voice, w => { w.Write(mine); w.Write((ushort)enc.Length); w.Write(enc); w.Write((byte)0); });
                        }
                    }
                    return done();
                }
                // O som do alto-falante do Hugo: o pico do clipe em loop em que o VoiceChat escreve.
                float Loud()
                {
                    var clip = voice.transform.Find("Voice_" + hugo.Id).GetComponent<AudioSource>().clip;
                    var data = new float[clip.samples];
                    clip.GetData(data, 0);
                    return data.Max(Mathf.Abs);
                }

                // Sem microfone: o aviso, e nada sai mesmo segurando T.
                Input.SetKey(KeyCode.T, true);
                Assert.True(Run(() => g.Shows("Nenhum microfone encontrado"), 120), Texts());
                Run(() => false, 60);
                Assert.True(heard == 0 && !voice.MicRunning && !voice.Transmitting);

                // Pluga um microfone que ouve um tom: o VoiceChat o abre na próxima tentativa e fala.
                var tone = new float[48000];
                for (int i = 0; i < tone.Length; i++) tone[i] = 0.3f * Mathf.Sin(2f * Mathf.PI * 440f * i / 48000f);
                Microphone.Plug("Microfone USB");
                Microphone.Feed("Microfone USB", tone, true);
                Assert.True(Run(() => voice.IsSpeaking(hugo.Id), 600), "a voz não voltou pelo Hugo\n" + Texts());
                Assert.Equal(0, firstSeq);   // o primeiro quadro que saiu foi o primeiro do microfone
                Assert.True(voice.Transmitting && voice.MicRunning && voice.MicError == null);
                Run(() => false, 120);
                float near = Loud();
                hugoAt = herPos + new Vector3(30, 0, 0);
                Run(() => false, 120);
                float far = Loud();
                Assert.True(near > 0.05f && far > 0.01f && near > 2f * far, "perto " + near + ", longe " + far);
                Assert.Empty(g.Errors);
            }
            finally
            {
                Input.ReleaseAll(); Microphone.Unplug("Microfone USB");
                Environment.SetEnvironmentVariable("SELVANEX_DEBUG_BUILD", null); Account.Logout();
            }
        }

        // ------------------------------------------------------------ 24. FPS, relatório e foto

        [Fact]
        public void F9ShowsTheFpsCounterAndOptionsCopyTheReport()
        {
            using var g = new GameDriver();
            Assert.True(g.Until(() => g.Shows("ENTRAR"), 300));
            Assert.False(g.Shows(" FPS  ·  "));
            Input.TapKey(KeyCode.F9);
            Assert.True(g.Until(() => g.Shows(" FPS  ·  "), 120), "F9 não mostrou o contador");
            Assert.True(g.Shows("60 FPS  ·  16.7 ms"), string.Join(" | ", GUI.Texts.Select(t => t.text)));
            Input.TapKey(KeyCode.F9);
            g.Frames(3);
            Assert.False(g.Shows(" FPS  ·  "));

            // Opções → busca "relatório" → COPIAR RELATÓRIO: vai para a área de transferência com as médias dos quadros.
            g.Click("OPÇÕES");
            g.Click("Buscar opção em todas as abas");
            g.Type("relatorio");
            g.Click("COPIAR RELATÓRIO");
            string report = GUIUtility.systemCopyBuffer;
            Assert.Contains("relatório de desempenho", report);
            Assert.Contains("FPS (últimos 10 s): média 60.0", report);
            Assert.Contains("Pedaços do mundo carregados: - (fora do Mundo)", report);
            g.Key(KeyCode.Escape);   // Esc fecha a busca e depois as opções
            g.Key(KeyCode.Escape);
            Assert.False(Options.Open);
            Assert.Empty(g.Errors);
        }

        // A foto como a janela do editor a usa: liga sobre a câmera principal, salva um PNG do tamanho pedido
        // (na pasta de dados do teste: OutDir fica ao lado de dataPath) e, ao desligar, devolve o campo de visão.
        [Fact]
        public void PhotoShotSavesAPngAndGivesTheCameraBack()
        {
            using var g = new GameDriver();
            Assert.True(g.Until(() => g.Shows("ENTRAR"), 300));
            var cam = Camera.main;
            Assert.NotNull(cam);
            float fov = cam.fieldOfView;
            var shot = PhotoShot.Ensure();
            shot.SetOn(true);
            Assert.True(PhotoShot.Active);
            shot.fov = 25f;
            g.Frames(2);
            Assert.Equal(25f, cam.fieldOfView);

            string path = shot.Save("teste", 40, 24);
            Assert.StartsWith(g.Data, path);
            byte[] png = File.ReadAllBytes(path);
            Assert.Equal(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0, 0, 0, 13, (byte)'I', (byte)'H', (byte)'D', (byte)'R' }, png.Take(16).ToArray());
            Assert.Equal(40, (png[18] << 8) | png[19]);
            Assert.Equal(24, (png[22] << 8) | png[23]);

            shot.SetOn(false);
            Assert.False(PhotoShot.Active);
            Assert.Equal(fov, cam.fieldOfView);
            Assert.Empty(g.Errors);
        }
    }
}
