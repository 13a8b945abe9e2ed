using System;
using System.Diagnostics;
using System.Reflection;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace SelvaNex.Tests
{
    /// <summary>Um mundo só para a classe (gerar o mundo leva dezenas de segundos): o jogo começa pelo
    /// host (GameDriver), entra offline pela tela de login (build de desenvolvimento, campo do servidor
    /// vazio), cria a conta e o personagem e clica em "CRIAR E ENTRAR NO MUNDO"; pula a abertura e
    /// escolhe a classe inicial.</summary>
    public sealed class WorldFixture : IDisposable
    {
        public readonly GameDriver G;
        public readonly WorldMode W;
        public readonly double LoadSeconds;

        public WorldFixture()
        {
            Environment.SetEnvironmentVariable("SELVANEX_DEBUG_BUILD", "1");   // build de desenvolvimento
            G = new GameDriver();
            Assert.True(G.Until(() => G.Shows("ENTRAR"), 300), "a tela de login não apareceu");
            G.Click("Criar uma conta nova");
            ClickField("Usuário"); G.Type("jogador1");
            ClickField("Senha"); G.Type("senha123");
            ClickField("Confirmar senha"); G.Type("senha123");
            ClickField("Servidor");                     // vazio = jogar offline
            for (int i = 0; i < 40; i++) Event.QueueKey(KeyCode.Backspace);
            G.Frames(2);
            G.Click("CRIAR E ENTRAR");
            G.Click("CRIAR PERSONAGEM", 300);
            ClickField("Nome", 0f, 150f);
            for (int i = 0; i < 20; i++) Event.QueueKey(KeyCode.Backspace);
            G.Type("Heroi");
            var sw = Stopwatch.StartNew();
            G.Click("CRIAR E ENTRAR NO MUNDO");
            W = WorldMode.I;
            Assert.NotNull(W);
            // a geração corre em tarefas: quadros com folga para elas
            Assert.True(G.Until(() => { System.Threading.Thread.Sleep(5); return G.Errors.Count > 0 || (W.running && !Get<bool>(W, "loading")); }, 60000), "o mundo não terminou de carregar");
            LoadSeconds = sw.Elapsed.TotalSeconds;
            Assert.Empty(G.Errors);
            // abertura: Espaço pula a cena; depois a escolha da classe inicial
            G.Frames(30);
            G.Key(KeyCode.Space);
            G.Click("COMEÇAR COMO", 300);
            Assert.True(G.Until(() => !Get<bool>(W, "showStarter") && !G.Shows("ESCOLHA SUA CLASSE"), 1200), "a escolha da classe não fechou");
            G.Frames(30);
            Assert.Empty(G.Errors);
        }

        void ClickField(string label, float dy = 35f, float dx = 0f)
        {
            Assert.True(G.Until(() => G.Shows(label), 120), "não apareceu: " + label);
            var p = GUI.FindText(label).Value;
            Event.QueueClick(new Vector2(p.x + dx * Gui.Scale, p.y + dy * Gui.Scale));
            G.Frames(2);
        }

        public static T Get<T>(object o, string name) =>
            (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);
        public static void Set(object o, string name, object v) =>
            o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(o, v);

        public static object Call(object o, string name, params object[] a) =>
            o.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(o, a);

        public void Dispose()
        {
            G.Dispose();
            Environment.SetEnvironmentVariable("SELVANEX_DEBUG_BUILD", null);
        }
    }

    public class WorldTests : IClassFixture<WorldFixture>
    {
        readonly WorldFixture f;
        readonly GameDriver g;
        readonly WorldMode w;
        readonly ITestOutputHelper log;
        public WorldTests(WorldFixture f, ITestOutputHelper log)
        {
            this.f = f; g = f.G; w = f.W; this.log = log;
            BackToPlay();                                  // cada teste começa jogando, sem janela aberta
            g.Errors.Clear();
        }

        T Get<T>(string name) => WorldFixture.Get<T>(w, name);

        // Escreve no chat como o jogador (Enter, texto, Enter) e devolve as linhas que o chat ganhou.
        string Say(string text)
        {
            float step = Time.FrameStep;                     // Enter logo depois de fechar o chat não reabre (0,3 s)
            Time.FrameStep = 0.1f; g.Frames(4); Time.FrameStep = step;
            float t0 = Time.unscaledTime;
            g.Key(KeyCode.Return);
            Assert.True(Get<bool>("chatOpen"), "Enter não abriu o chat");
            g.Type(text);
            g.Key(KeyCode.Return);
            Assert.False(Get<bool>("chatOpen"), "Enter não enviou: " + text);
            var lines = new System.Collections.Generic.List<string>();
            foreach (object l in Get<System.Collections.IList>("chat"))
                if (WorldFixture.Get<float>(l, "time") >= t0) lines.Add(WorldFixture.Get<string>(l, "who") + ": " + WorldFixture.Get<string>(l, "text"));
            return string.Join("\n", lines);
        }

        void NoErrors() => Assert.True(g.Errors.Count == 0, "erros no laço: " + string.Join("\n", g.Errors.GetRange(0, Math.Min(2, g.Errors.Count))));

        // Clica no texto que é exatamente text (rótulos de abas, que aparecem dentro de outros textos).
        void ClickExact(string text)
        {
            Assert.True(g.Until(() => GUI.Texts.Exists(t => t.text == text), 60), "não apareceu: " + text);
            Event.QueueClick(GUI.Texts.Find(t => t.text == text).screen.center);
            g.Frames(2);
        }

        // Esc até o menu do mundo abrir (cada Esc fecha uma camada) e mais um para fechá-lo.
        void BackToPlay()
        {
            for (int i = 0; i < 8 && !Get<bool>("menuOpen"); i++) g.Key(KeyCode.Escape);
            Assert.True(Get<bool>("menuOpen"));
            g.Click("CONTINUAR");
            Assert.False(Get<bool>("menuOpen"));
        }

        // Job 14: o mundo carregou pelo início (login offline, personagem, JOGAR) e o herói anda com WASD.
        [Fact]
        public void EnterTheWorldAndWalk()
        {
            log.WriteLine("carregar o mundo: " + f.LoadSeconds.ToString("0.0") + " s");
            Assert.True(w.running);
            Assert.False(Get<bool>("loading"));
            Assert.Equal("Heroi", w.player.displayName);
            Assert.True(g.Shows("Nv 1"), "o HUD não apareceu");
            Vector3 p0 = w.player.transform.position;
            Input.SetKey(KeyCode.W, true); g.Frames(30); Input.SetKey(KeyCode.W, false);
            Vector3 p1 = w.player.transform.position;
            Assert.True((p1 - p0).magnitude > 1.5f, "W não andou: " + p0 + " -> " + p1);
            Input.SetKey(KeyCode.D, true); g.Frames(30); Input.SetKey(KeyCode.D, false);
            Vector3 p2 = w.player.transform.position;
            Assert.True((p2 - p1).magnitude > 1.5f, "D não andou");
            Assert.True(Mathf.Abs(Vector3.Dot((p1 - p0).normalized, (p2 - p1).normalized)) < 0.3f, "W e D andaram na mesma direção");
            Input.SetKey(KeyCode.S, true); g.Frames(30); Input.SetKey(KeyCode.S, false);
            Input.SetKey(KeyCode.A, true); g.Frames(30); Input.SetKey(KeyCode.A, false);
            Assert.True((w.player.transform.position - p0).magnitude < 0.5f * (p2 - p0).magnitude, "S e A não voltaram para perto do ponto de partida");
            g.Frames(30);
            NoErrors();
        }

        // Job 14: sair para a fogueira (Esc > SAIR) e voltar pelo JOGAR do personagem salvo, no ponto onde estava.
        [Fact]
        public void LeaveToTheCampfireAndPlayAgain()
        {
            g.Frames(30);
            Vector3 at = w.player.transform.position;
            g.Key(KeyCode.Escape);
            g.Click("SAIR");
            Assert.False(w.running);
            var sw = Stopwatch.StartNew();
            g.Click("JOGAR", 300);
            Assert.True(g.Until(() => { System.Threading.Thread.Sleep(5); return g.Errors.Count > 0 || (w.running && !Get<bool>("loading")); }, 60000), "o mundo não voltou");
            log.WriteLine("recarregar o mundo: " + sw.Elapsed.TotalSeconds.ToString("0.0") + " s");
            g.Frames(30);
            NoErrors();
            Assert.True(g.Until(() => g.Shows("Nv 1"), 300), "o HUD não voltou");
            Assert.True((w.player.transform.position - at).magnitude < 3f, "não voltou ao ponto salvo: " + at + " -> " + w.player.transform.position);
            NoErrors();
        }

        // Job 15: menu do mundo (Esc), mochila, equipamentos, coleções, árvore e ascensão, mapa.
        [Fact]
        public void WorldMenuPanelsAndMap()
        {
            g.Key(KeyCode.Escape);
            Assert.True(g.Shows("CONTINUAR"));
            g.Click("CONTROLES");
            Assert.True(g.Shows("CONTROLES DO MUNDO"));
            g.Click("FECHAR");
            g.Key(KeyCode.Escape);
            g.Click("GUIA DO JOGO");
            Assert.True(g.Until(() => g.Shows("Primeiros passos"), 30));
            BackToPlay();

            g.Key(KeyCode.I);
            Assert.True(g.Shows("MATERIAIS E MINÉRIOS"), "a mochila não abriu");
            g.Click("Coleções");
            Assert.Equal(4, Get<int>("invTab"));
            BackToPlay();

            g.Key(KeyCode.C);
            Assert.True(g.Shows("CLASSES"), "a página do personagem não abriu");
            BackToPlay();

            g.Key(KeyCode.K);
            Assert.True(Get<bool>("showTree"));
            if (Get<bool>("treeGuideOn")) g.Key(KeyCode.Escape);   // o guia da árvore abre sozinho na primeira vez
            g.Click("ASCENSÃO ✦");
            Assert.True(g.Until(() => g.Shows("ASCENSÃO DE CLASSE"), 30), "a aba da ascensão não abriu");
            BackToPlay();

            // minimapa: o − afasta um nível
            int zoom = Get<int>("miniZoomIdx");
            g.Click("−");
            Assert.Equal(zoom + 1, Get<int>("miniZoomIdx"));

            g.Key(KeyCode.M);
            Assert.True(Get<bool>("showMap"));
            Assert.True(g.Until(() => g.Shows("Regiões"), 30), "o mapa não mostrou as regiões");
            g.Frames(10);                                  // a lista de regiões pinta a cor de cada zona
            BackToPlay();
            NoErrors();
        }

        // Job 15: viagem rápida por um santuário liberado (pergunta do mapa, conjuração, chegada).
        [Fact]
        public void FastTravelToAnUnlockedShrine()
        {
            var gen = w.gen;
            int target = -1; float best = float.MaxValue;      // o santuário do campo mais perto a mais de 40 m
            for (int i = 0; i < gen.shrines.Length; i++)
            {
                float d = (gen.shrines[i] - w.player.transform.position).magnitude;
                if (!gen.IsCityShrine(i) && d > 40f && d < best) { best = d; target = i; }
            }
            Assert.True(target >= 0);
            WorldSave.Current.shrines[gen.ShrineSlot(target)] = true;    // já visitado
            g.Key(KeyCode.M);
            WorldFixture.Set(w, "shrineAsk", target);      // o clique duplo no santuário do mapa
            g.Click("TELEPORTAR");
            Assert.False(Get<bool>("showMap"));
            Assert.True(g.Until(() => (w.player.transform.position - gen.shrines[target]).magnitude < 12f, 900), "não chegou ao santuário");
            NoErrors();
        }

        // Job 16: o chat e os comandos (offline), o painel social.
        [Fact]
        public void ChatCommandsAndSocialPanel()
        {
            Assert.Contains("COMANDOS DO CHAT", Say("/help"));
            Assert.Contains("Sussurros precisam do servidor online.", Say("/w Ana oi"));
            Assert.Contains("Heroi: oi pessoal", Say("oi pessoal"));
            g.Key(KeyCode.O);
            Assert.True(Get<bool>("showSocial"), "O não abriu o painel social");
            Assert.True(g.Shows("Jogando sem servidor"), "o painel social não avisou que está offline");
            string[] tabs = { "Amigos", "Guilda", "Online", "Família", "Conversa", "Comunidades" };
            for (int i = 0; i < tabs.Length; i++)
            {
                ClickExact(tabs[i]);
                Assert.Equal(i + 1, Get<int>("socialTab"));
                g.Frames(3);
            }
            BackToPlay();
            NoErrors();
        }

        // As ramificações dos comandos sem servidor: cada uma responde o que falta.
        [Fact]
        public void SlashCommandsOfflineBranches()
        {
            Assert.Contains("Use: /w Nome mensagem", Say("/w Ana"));
            Assert.Contains("Ninguém sussurrou para você ainda.", Say("/r oi"));
            Assert.Contains("Você não está num grupo.", Say("/p oi"));
            Assert.Contains("Você não está num grupo.", Say("/grupo oi"));
            Assert.Contains("Você não está numa guilda.", Say("/g oi"));
            Assert.Contains("Escreva a mensagem depois do comando", Say("/f"));
            Assert.Contains("Você ainda não tem família", Say("/f oi"));
            Assert.Contains("Grupos precisam do servidor online.", Say("/convidar Ana"));
            Assert.Contains("Amizades precisam do servidor online.", Say("/amigo Ana"));
            Assert.Contains("Escreva a mensagem depois do comando. Ex.: /c oi!", Say("/c"));
            Assert.Contains("Comunidades precisam do servidor online.", Say("/c oi"));
            Say("/visitar Ana");
            Assert.Equal("visitar ilhas precisa do servidor online", Get<string>("toastSub"));
            Assert.Contains("Só contas de GM podem usar /gm.", Say("/gm oi"));
            Assert.Contains("Só contas de GM.", Say("/terrlivre"));
            Assert.Contains("para fincar o estandarte", Say("/estandarte"));
            Assert.Contains("Comando desconhecido", Say("/xyz"));
            NoErrors();
        }

        // Comandos de GM numa conta de GM (offline): aviso local, ajuda, blocos; as chaves pedem o servidor.
        [Fact]
        public void GmCommandsOnAGmAccount()
        {
            WorldNet.IsGM = true;
            try
            {
                Assert.Contains("/gm mensagem", Say("/help"));
                Assert.Contains("Use: /gm mensagem para todos", Say("/gm"));
                Assert.Contains("GM] [Heroi: Servidor reinicia já", Say("/gm Servidor reinicia já"));
                Assert.Equal("Servidor reinicia já", Get<string>("gmAnnText"));
                Assert.Contains("Só contas de GM online podem gerar chaves.", Say("/chaves 5"));
                int stone = WorldSave.Current.blocks[1];
                Assert.Contains("+99 de cada bloco", Say("/blocos"));
                Assert.True(WorldSave.Current.blocks[1] >= stone + 99 || !BlockDefs.Valid(1));
            }
            finally { WorldNet.IsGM = false; }
            NoErrors();
        }

        // Duelo e troca pedidos por outro jogador chegam endereçados (1..4 e 10..15) e abrem a pergunta.
        [Fact]
        public void DuelAndTradeRequestsReachThePlayer()
        {
            w.OnSocial(7, new byte[] { 1 }, false);
            g.Frames(2);
            Assert.True(g.Shows("Desafio de duelo"), "o desafio de duelo não apareceu");
            g.Key(KeyCode.Escape);
            w.OnSocial(7, new byte[] { 10 }, false);
            g.Frames(2);
            Assert.True(g.Shows("Pedido de troca"), "o pedido de troca não apareceu");
            g.Key(KeyCode.Escape);
            w.OnSocial(7, new byte[] { 3 }, false);
            w.OnSocial(7, new byte[] { 12 }, false);
            var chat = Get<System.Collections.IList>("chat");
            Assert.Contains("recusou o duelo", WorldFixture.Get<string>(chat[chat.Count - 2], "text"));
            Assert.Contains("recusou a troca", WorldFixture.Get<string>(chat[chat.Count - 1], "text"));

            // troca aceita: a oferta do outro (Ygras e itens em JSON), a trava dele e o cancelamento
            w.OnSocial(7, new byte[] { 11 }, false);
            Assert.True(Get<bool>("showTrade"));
            var ms = new System.IO.MemoryStream();
            using (var bw = new System.IO.BinaryWriter(ms)) { bw.Write((byte)13); bw.Write(250); bw.Write("{\"items\":[{\"uid\":5,\"name\":\"Espada\"}]}"); }
            w.OnSocial(7, ms.ToArray(), false);
            Assert.Equal(250, Get<int>("tradeTheirGold"));
            Assert.Single(Get<System.Collections.IList>("tradeTheirs"));
            w.OnSocial(7, new byte[] { 14, 1 }, false);
            Assert.True(Get<bool>("tradeLockThem"));
            w.OnSocial(8, new byte[] { 15 }, false);            // outro jogador não cancela a troca alheia
            Assert.True(Get<bool>("showTrade"));
            w.OnSocial(7, new byte[] { 15 }, false);
            Assert.False(Get<bool>("showTrade"));
            Assert.Equal(0u, Get<uint>("tradeWith"));
            NoErrors();
        }

        // Lista da família (57) de quem não é da família não entra, mesmo com o meu nome nela; a de um membro, sim.
        [Fact]
        public void FamilyListIsTakenOnlyFromAFamilyMember()
        {
            var fam = WorldSave.Current.family;
            byte[] List(params string[] names)
            {
                var ms = new System.IO.MemoryStream();
                using (var bw = new System.IO.BinaryWriter(ms)) { bw.Write((byte)57); bw.Write((byte)names.Length); foreach (var n in names) bw.Write(n); }
                return ms.ToArray();
            }
            try
            {
                fam.Clear();
                w.OnSocial(9, List("Heroi", "Intrusa"), false);
                Assert.Empty(fam);
                fam.Add("jogador");                                  // sem servidor, quem manda se chama "jogador"
                w.OnSocial(9, List("Heroi", "Ana"), false);
                Assert.Equal(new[] { "jogador", "Ana" }, fam);
            }
            finally { fam.Clear(); }
            NoErrors();
        }

        // Mergulho (F): mirando para x positivo, a primeira passada já sai do chão rumo à mira (não para de cara);
        // depois da subida o rasante segue no mesmo laço (não recomeça dentro de si) e termina ao chegar ao alvo.
        [Fact]
        public void FlyDiveAimedTowardPositiveXLeavesTheGroundAndEndsAtTheTarget()
        {
            g.Frames(2);                                   // o quadro que sai do menu ainda tem o tempo parado
            Assert.True(g.Until(() => w.player.Grounded, 120), "o herói não está no chão");
            var dive = (System.Collections.IEnumerator)WorldFixture.Call(w, "FlyDive");
            try
            {
                w.player.cmd.aim = Vector3.right;
                dive.MoveNext();
                Assert.True(w.player.knockVel.x > 1f, "o mergulho parou de cara: " + w.player.knockVel);
                for (int i = 0; i < 20; i++)
                {
                    Assert.True(dive.MoveNext());
                    Assert.False(dive.Current is System.Collections.IEnumerator, "o mergulho recomeçou dentro de si mesmo");
                }
                w.player.cmd.aim = Vector3.zero;   // sem mira: o alvo fica embaixo do herói
                Assert.False(dive.MoveNext(), "o mergulho não terminou ao chegar ao alvo");
                Assert.False(WorldFixture.Get<bool>(w, "flyDiving"));
            }
            finally { w.player.knockVel = Vector3.zero; WorldFixture.Set(w, "flyDiving", false); WorldFixture.Set(w, "diveCd", 0f); }
            g.Frames(2);
            NoErrors();
        }

        // Veios refeitos (sorteio novo): os pontos de mineração antigos saem da lista; só ficam os dos veios de agora.
        [Fact]
        public void RebuiltVeinsDropTheOldMiningPrompts()
        {
            Vector3 p0 = w.player.transform.position, near = Vector3.zero;
            float best = float.MaxValue;
            foreach (var v in w.gen.veins) { float d = (v.pos - p0).magnitude; if (d < best) { best = d; near = v.pos; } }
            w.player.Teleport(near + new Vector3(3f, 1f, 0f));
            try
            {
                Assert.True(g.Until(() => System.Linq.Enumerable.Any(Get<System.Collections.Generic.IEnumerable<int>>("builtVeins")), 120), "nenhum veio perto");
                var old = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Where(Get<Interactable[]>("veinInter"), x => x != null));
                WorldFixture.Call(w, "BuildVeins");
                var list = Get<System.Collections.Generic.List<Interactable>>("interactables");
                Assert.False(old.Exists(list.Contains), "os pontos de mineração antigos ficaram");
                g.Frames(60);
                NoErrors();
            }
            finally { w.player.Teleport(p0); g.Frames(10); }
        }
    }
}
