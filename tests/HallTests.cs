using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using SelvaNex;
using UnityEngine;
using Xunit;

namespace SelvaNex.Tests
{
    // Arena clássica e os modos do Salão: cada um começa offline como o GameRoot e o GameHall o
    // chamam (StartMatch / BeginOffline com o elenco "eu + robôs" e as opções da sala) e joga até o
    // fim com robôs; e o ranking enviado depois de uma partida é o que a janela do Salão lê.
    [Collection("PlayerLoop")]
    public class HallTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "selvanex-hall-" + Guid.NewGuid().ToString("N"));

        public HallTests() { Application.SetDataFolder(dir); }

        public void Dispose()
        {
            PlayerLoop.Reset();
            Time.FrameStep = 1f / 60f;
            Application.SetDataFolder(null);
            try { Directory.Delete(dir, true); } catch { }
        }

        static Camera MainCamera()
        {
            var go = new GameObject("Camera");
            go.tag = "MainCamera";
            return go.AddComponent<Camera>();
        }

        // O elenco de uma partida solo do Salão (GameHall.StartOffline): eu no assento 0 e robôs.
        static List<HallPlayer> Roster(int bots)
        {
            var list = new List<HallPlayer> { new HallPlayer { clientId = 0, name = "Eu", look = CharacterLook.Random(), seat = 0, ready = true } };
            for (int seat = 1; seat <= bots; seat++)
                list.Add(new HallPlayer { clientId = ulong.MaxValue - (ulong)seat, name = "Robo " + seat, look = CharacterLook.Random(), bot = true, ready = true, seat = seat });
            return list;
        }

        static string Settings(HallModeId id, params (int option, int index)[] picks)
        {
            HallModeInfo info = HallModes.Get(id);
            int[] opt = info.Defaults();
            foreach (var p in picks) opt[p.option] = p.index;
            return info.Settings(opt);
        }

        // Estado interno do modo (St.Results etc.): os modos não o expõem.
        static string StateOf(object mode) =>
            mode.GetType().GetField("st", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(mode).ToString();

        static void PumpUntil(Func<bool> done, int maxFrames)
        {
            for (int i = 0; i < maxFrames && !done(); i++) PlayerLoop.Frame();
        }

        // Do início, como um jogador: MODO ARENA abre o Salão e o número livre, a janela de criar sala.
        static GameDriver CreateDialog()
        {
            var g = new GameDriver();
            g.Click("MODO ARENA", 300);
            g.Click("Livre");
            return g;
        }

        // O botão com o texto (o título da janela repete "CRIAR SALA" antes dele).
        static void ClickLast(GameDriver g, string text)
        {
            Event.QueueClick(GUI.Texts.FindLast(t => t.text == text).screen.center);
            g.Frames(2);
        }

        // Arena clássica num mapa temático (como o menu da Arena chama StartMatch): o mapa é
        // montado com os limites dele, os robôs lutam até o fim e o mapa sai junto com a partida.
        [Fact]
        public void ClassicArenaOnAThemedMapPlaysToTheResult()
        {
            PlayerLoop.Reset();
            UnityEngine.Random.InitState(5);
            var mm = new GameObject("Partida").AddComponent<MatchManager>();
            mm.StartMatch(new MatchConfig { mode = MatchMode.Duel1v1Bot, p1Weapon = 3, roundsToWin = 1, botDifficulty = 2, arenaMap = 2 });

            Assert.Equal(2, mm.ActiveMap);
            Assert.NotNull(ArenaBuilder.Custom);
            Assert.Single(UnityEngine.Object.FindObjectsByType<ArenaMapRuntime>());
            Assert.Equal(ArenaBuilder.Custom.radius + 4f, GameBounds.Half);
            foreach (Fighter f in mm.fighters)
            {
                f.brain = new BotBrain(2);
                Assert.True(ArenaBuilder.DistanceToWall(f.transform.position) > 0f);
            }

            PumpUntil(() => mm.state == MatchManager.State.MatchEnd, 60 * 240);

            Assert.Equal(MatchManager.State.MatchEnd, mm.state);
            Assert.Contains(mm.results, r => r.team == mm.winnerTeam && r.damage > 0f);
            Assert.Null(ArenaBuilder.Custom);
            Assert.Equal(ArenaBuilder.Half, GameBounds.Half);
        }

        // Arena solo pelo Salão: o modo registrado pelo GameHall entrega o mapa da sala para a
        // Arena offline; o sorteio (-1) vira um mapa de verdade na partida.
        [Fact]
        public void HallArenaOfflineHandsTheRoomMapToTheArena()
        {
            PlayerLoop.Reset();
            var hall = new GameObject("Salao").AddComponent<GameHall>();
            int opened = int.MinValue;
            hall.onArenaOffline = () => opened = ArenaHallMode.OfflineMap;
            IHallMode arena = HallModes.Mode(HallModeId.Arena);
            Assert.IsType<ArenaHallMode>(arena);

            arena.BeginOffline(Settings(HallModeId.Arena, (2, 3)), Roster(1));
            Assert.Equal(3, opened);
            var mm = new GameObject("Partida").AddComponent<MatchManager>();
            mm.StartMatch(new MatchConfig { mode = MatchMode.Duel1v1Bot, roundsToWin = 1, arenaMap = ArenaHallMode.OfflineMap });
            Assert.Equal(3, mm.ActiveMap);
            mm.Abort();
            Assert.Null(ArenaBuilder.Custom);

            arena.BeginOffline(Settings(HallModeId.Arena, (2, 4)), Roster(1));
            Assert.Equal(-1, opened);
            mm.StartMatch(new MatchConfig { mode = MatchMode.Duel1v1Bot, roundsToWin = 1, arenaMap = ArenaHallMode.OfflineMap });
            Assert.InRange(mm.ActiveMap, 0, 3);
            mm.Abort();
        }

        // Sala 2x2 da Arena aberta no Salão (online, no lobby e relay do stand-in): o anfitrião inicia, a
        // partida online põe um robô no time dele e dois no outro, chega ao resultado, o ranking da Arena
        // a recebe e SALA volta à sala de espera.
        [Fact]
        public void HostedHallArenaRoomPlaysOnlineToTheRanking()
        {
            using var g = CreateDialog();
            var fmt = GUI.Texts.Find(t => t.text == "1x1").screen.center;
            Event.QueueClick(new Vector2(1283f, fmt.y));   // a seta da direita do Formato: 2x2
            ClickLast(g, "CRIAR SALA");
            g.Click("INICIAR", 60);
            MatchManager mm = MatchManager.I;
            Assert.True(g.Until(() => mm.state == MatchManager.State.Fight));
            Assert.True(mm.config.IsOnline);
            Assert.Equal(new[] { 0, 0, 1, 1 }, mm.fighters.ConvertAll(f => f.team));
            double before = Mine(GameRanking.Arena);
            mm.config.roundsToWin = 1;
            foreach (Fighter f in mm.fighters) f.brain = new BotBrain(2);
            Assert.True(g.Until(() => mm.state == MatchManager.State.MatchEnd, 60 * 300));

            Assert.True(Mine(GameRanking.Arena) >= before + 5);   // derrota 5, vitória 30, mais 3 por abate
            g.Click("SALA");
            Assert.True(g.Until(() => g.Shows("INICIAR")));
            Assert.Empty(g.Errors);
        }

        // Corrida Relâmpago solo: pista 0 com sete robôs difíceis (a sala cheia), até a tela de resultado.
        // Com o jogador parado, às vezes todos os robôs voltam e voltam ao checkpoint 2 (o deslize os leva
        // rápidos demais ao vão das plataformas) e ninguém chega: a revanche do Salão (BeginOffline de novo)
        // corre outra vez, até três corridas.
        [Fact]
        public void RaceOfflineWithBotsReachesTheResults()
        {
            PlayerLoop.Reset();
            Time.FrameStep = 0.05f;
            MainCamera();
            var race = new GameObject("Corrida").AddComponent<RaceMode>();
            IHallMode mode = RaceMode.Hall;
            Assert.Same(race, mode);

            for (int run = 0; run < 3 && StateOf(race) != "Results"; run++)
            {
                mode.BeginOffline(Settings(HallModeId.Corrida, (0, 1), (2, 2)), Roster(7));
                Assert.True(RaceMode.Active);
                PumpUntil(() => StateOf(race) == "Results", 20 * 450);
            }

            Assert.Equal("Results", StateOf(race));
        }

        // Fronte Arcano solo: Corrida Armada no Bastião do Dragão, eu + cinco robôs, até o resultado.
        [Fact]
        public void FpsOfflineArmsRaceEndsWithAResult()
        {
            PlayerLoop.Reset();
            Time.FrameStep = 0.05f;
            MainCamera();
            var fps = new GameObject("Fronte").AddComponent<FpsMode>();
            IHallMode mode = FpsMode.Hall;
            Assert.Same(fps, mode);

            // jogo "arms", mapa "4", 5 min, robôs difíceis, só a sala
            mode.BeginOffline(Settings(HallModeId.Fps, (0, 2), (1, 5), (2, 0), (3, 2), (4, 0)), Roster(5));
            Assert.True(FpsMode.Active);
            PumpUntil(() => StateOf(fps) == "Results", 20 * 330);

            Assert.Equal("Results", StateOf(fps));
        }

        // Turbo Arcano solo: a garagem abre, Enter confirma e a batalha no Coliseu com três robôs
        // vai até o resultado (último de pé ou o relógio da batalha).
        [Fact]
        public void KartOfflineBattleWithBotsEnds()
        {
            PlayerLoop.Reset();
            Time.FrameStep = 0.05f;
            MainCamera();
            IHallMode mode = KartMode.Hall;
            var kart = KartMode.I;
            Assert.NotNull(kart);

            // tipo "battle", robôs difíceis
            mode.BeginOffline(Settings(HallModeId.Kart, (0, 2), (5, 2)), Roster(3));
            Assert.Equal("Garage", StateOf(kart));
            PlayerLoop.Frame();
            Input.TapKey(KeyCode.Return);
            PumpUntil(() => StateOf(kart) != "Garage", 10);
            Assert.Equal("Race", StateOf(kart));

            PumpUntil(() => StateOf(kart) == "Results", 20 * 200);
            Assert.Equal("Results", StateOf(kart));
        }

        // Duelo Arcano solo: duelo 1x1 no Salão dos Espelhos contra um robô, até o resultado.
        [Fact]
        public void DuelOfflineAgainstABotEndsWithAResult()
        {
            PlayerLoop.Reset();
            Time.FrameStep = 0.05f;
            MainCamera();
            IHallMode mode = DuelMode.Hall;
            var duel = DuelMode.I;
            Assert.NotNull(duel);
            Assert.True(DuelMode.Available);

            // jogo "duel", mapa "1", melhor de 3, robô difícil, só a sala
            mode.BeginOffline(Settings(HallModeId.Duelo, (0, 2), (1, 2), (2, 0), (4, 2), (5, 0)), Roster(1));
            Assert.True(DuelMode.Active);
            PumpUntil(() => StateOf(duel) == "Results", 20 * 400);

            Assert.Equal("Results", StateOf(duel));
        }

        // Duelo Arcano escolhido na janela de criar sala do Salão: a sala abre com a vaga de jogadores dele.
        [Fact]
        public void DuelRoomIsCreatedFromTheHallDialog()
        {
            using var g = CreateDialog();
            g.Click("Duelo Arcano");
            ClickLast(g, "CRIAR SALA");
            Assert.True(g.Until(() => g.Shows("DUELO ARCANO") && g.Shows("1/8 jogadores"), 60));
            Assert.Empty(g.Errors);
        }

        // O total da Arena enviado depois de uma partida aparece na janela de ranking que o botão
        // RANKING do Salão abre.
        [Fact]
        public void ArenaRankingSubmittedAfterAMatchIsTheOneTheHallWindowReads()
        {
            PlayerLoop.Reset();
            var hall = new GameObject("Salao").AddComponent<GameHall>();
            hall.gameObject.AddComponent<HallDrawer>().hall = hall;
            GameRanking.WindowBoard = null;
            PlayerLoop.Frame();
            // O total que o placar (do processo) já tinha: outra partida online do teste pode ter somado.
            double before = Mine(GameRanking.Arena);

            GameRanking.SubmitArena(true, 4, 90f, -1);   // vitória com 4 abates: 30 + 12
            PlayerLoop.Frame();

            // O botão RANKING fica na coluna da esquerda, abaixo da Fila rápida e da Arena offline;
            // com outros modos liberados, a lista de modos vem antes.
            float y = GameHall.ArenaOnly ? 390f : 468f + 64f * HallModes.AvailableCount();
            Event.QueueClick(new Vector2(185f, y) * Gui.Scale);
            PlayerLoop.Frame();
            Assert.Equal(GameRanking.Arena, GameRanking.WindowBoard);

            Assert.Equal(before + 42.0, Mine(GameRanking.WindowBoard), 2);
        }

        // A minha linha no placar, como a janela a lê.
        static double Mine(string board)
        {
            List<RankRow> rows = null;
            for (int i = 0; i < 120 && rows == null; i++)
            {
                GameRanking.Fetch(board, (r, mine) => rows = r);
                PlayerLoop.Frame();
            }
            return rows?.Find(r => r.me)?.score ?? 0;
        }

        // O OnGUI do GameRoot para a tela do Salão.
        class HallDrawer : MonoBehaviour
        {
            public GameHall hall;
            void OnGUI() { Gui.Begin(); hall.Draw(); }
        }
    }
}
