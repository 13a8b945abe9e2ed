using System;
using System.Collections.Generic;
using System.IO;
using SelvaNex;
using UnityEngine;
using Xunit;

namespace SelvaNex.Tests
{
    [Collection("PlayerLoop")]
    public class PartyTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "selvanex-party-" + Guid.NewGuid().ToString("N"));
        readonly float step = Time.FrameStep;

        public PartyTests()
        {
            PlayerLoop.Reset();
            Application.SetDataFolder(dir);
            // 20 quadros por segundo de jogo: a festa inteira cabe em poucos milhares de quadros.
            Time.FrameStep = 1f / 20f;
        }

        public void Dispose()
        {
            PlayerLoop.Reset();
            Time.FrameStep = step;
            Time.timeScale = 1f;
            MgRunner.ExternalPause = false;
            Application.SetDataFolder(null);
            try { Directory.Delete(dir, true); } catch { }
        }

        // Eu + bots, como o Salão entrega a lista da sala.
        static List<HallPlayer> Roster(int bots)
        {
            var l = new List<HallPlayer> { new HallPlayer { clientId = 0, name = "Eu", seat = 0, ready = true } };
            for (int i = 0; i < bots; i++) l.Add(new HallPlayer { clientId = ulong.MaxValue - (ulong)i, name = "Robo" + i, bot = true, seat = i + 1, ready = true });
            return l;
        }

        // Joga como uma pessoa: Espaço (rolar o dado, "pronto" no guia) e 1 (caminho da esquerda na bifurcação).
        static bool Pump(Func<bool> until, int maxFrames)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (i % 15 == 0) Input.TapKey(KeyCode.Space);
                if (i % 15 == 7) Input.TapKey(KeyCode.Alpha1);
                PlayerLoop.Frame();
                if (until()) return true;
            }
            return false;
        }

        static List<Transform> Named(string prefix)
        {
            var l = new List<Transform>();
            foreach (var t in UnityEngine.Object.FindObjectsByType<Transform>(FindObjectsSortMode.None))
                if (t != null && t.name.StartsWith(prefix)) l.Add(t);
            return l;
        }

        // A Festa aberta pelo Salão offline: a mesa toda joga a rodada 1 (dado e passos no tabuleiro) e
        // depois o mini-jogo extra roda no MgRunner até o resultado, que volta para a festa.
        [Fact]
        public void OfflinePartyPlaysABoardTurnAndAMinigameToItsResult()
        {
            var party = new GameObject("Jogo").AddComponent<PartyMode>();
            bool? over = null;
            party.MatchOver = back => over = back;
            party.BeginOffline("rounds=10;win=0;map=0;mg=new", Roster(2));

            var pawns = Named("Peao_");
            Assert.Equal(3, pawns.Count);
            var start = new List<Vector3>();
            foreach (var p in pawns) start.Add(p.position);

            // (um duelo pela casa, 1 x 1, também roda no MgRunner durante a vez: o da rodada é com a mesa toda)
            Assert.True(Pump(() => MgRunner.I != null && MgRunner.I.Running && MgRunner.I.players.Count == 3, 20 * 300), "o mini-jogo da rodada 1 não começou");
            bool moved = false;
            for (int i = 0; i < pawns.Count; i++) if ((pawns[i].position - start[i]).sqrMagnitude > 1f) moved = true;
            Assert.True(moved, "ninguém andou no tabuleiro");

            var run = MgRunner.I;
            Assert.True(run.setup.party);
            Assert.Equal(3, run.players.Count);
            Assert.NotNull(run.Me);
            MgResult result = null;
            var done = run.setup.onDone;
            run.setup.onDone = r => { result = r; done(r); };

            Assert.True(Pump(() => result != null, 20 * 240), "o mini-jogo não chegou ao resultado");
            Assert.False(result.aborted);
            Assert.Equal(3, result.playerRank.Length);
            Assert.Contains(0, result.playerRank);
            Assert.False(run.Running);

            // De volta ao tabuleiro: os peões reaparecem e a festa segue.
            Assert.True(Pump(() => pawns.TrueForAll(p => p != null && p.gameObject.activeSelf), 20 * 20), "a festa não voltou ao tabuleiro");
            Assert.Null(over);
        }

        // A Guerra dos Estandartes offline com um só mini-jogo na lista (Corrida de Karts, listada com o kart
        // liberado; o piloto é o que o jogo registra depois da cena): times sorteados, a rodada roda no
        // MgRunner por times e o placar volta para a guerra.
        [Fact]
        public void BannerWarPlaysOneRound()
        {
            Assert.Contains("Corrida de Karts", HallModes.Get(HallModeId.Estandartes).options[3].labels);
            MgKartAdapter.Host = new KartMgHost();
            var war = new GameObject("Jogo").AddComponent<BannerWarMode>();
            war.BeginOffline("teams=2;size=2;pick=random;list=3;rounds=3;points=321;bot=1", Roster(1));
            Assert.True(BannerWarMode.Active);

            Assert.True(Pump(() => MgRunner.I != null && MgRunner.I.Running, 20 * 60), "a rodada não começou");
            var run = MgRunner.I;
            Assert.Equal(MgFormat.Teams, run.setup.format);
            Assert.Equal(2, run.teams);
            Assert.Equal(4, run.players.Count);
            Assert.Equal("Corrida de Karts", run.game.Title);
            Assert.True(Pump(() => KartRace.Running, 20 * 10), "a corrida não começou");
            MgResult result = null;
            var done = run.setup.onDone;
            run.setup.onDone = r => { result = r; done(r); };

            Assert.True(Pump(() => result != null, 20 * 200), "a rodada não terminou");
            Assert.False(result.aborted);
            Assert.Equal(2, result.teamRank.Length);
            Assert.Contains(0, result.teamRank);
            Assert.False(run.Running);
            Assert.True(BannerWarMode.Active);
        }
    }
}
