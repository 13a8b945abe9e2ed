using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using SelvaNex;
using UnityEngine;
using Xunit;

namespace SelvaNex.Tests
{
    // SHARDBASH (SurvivorsMode): o jogador chega pelo botão da tela de Login, escolhe o personagem e o mapa, a horda
    // chega, o herói sobe de nível e escolhe uma carta, cai, e a pontuação aparece no ranking do modo.
    [Collection("PlayerLoop")]
    public class SurvivorsTests
    {
        const BindingFlags Any = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance;

        static object Get(SurvivorsMode m, string name) => typeof(SurvivorsMode).GetField(name, Any).GetValue(m);
        static void Set(SurvivorsMode m, string name, object v) => typeof(SurvivorsMode).GetField(name, Any).SetValue(m, v);
        static object Call(SurvivorsMode m, string name, params object[] args) => typeof(SurvivorsMode).GetMethod(name, Any).Invoke(m, args);
        static string St(SurvivorsMode m) => Get(m, "st").ToString();
        static int Int(SurvivorsMode m, string name) => (int)Get(m, name);

        // Login → SHARDBASH → INICIAR → COMEÇAR, como o jogador.
        static SurvivorsMode StartSolo(GameDriver g)
        {
            g.Click("SHARDBASH");
            SurvivorsMode sv = SurvivorsMode.I;
            Assert.True(sv != null, "o GameRoot não juntou o modo: " + string.Join(" | ", g.Errors));
            Assert.Same(g.Root.GetComponent<SurvivorsMode>(), sv);
            Assert.True(SurvivorsMode.Active, "o botão SHARDBASH do Login não abriu o modo: " + string.Join(" | ", g.Errors));
            Assert.Equal("Select", St(sv));
            g.Click("INICIAR");
            g.Click("COMEÇAR");
            Assert.Equal("Play", St(sv));
            Assert.NotNull(sv.player);
            return sv;
        }

        static Fighter AliveMob(SurvivorsMode sv) => sv.fighters.Find(f => f != null && f.isMonster && f.IsAlive);

        // Soma dos níveis de tudo o que as cartas de nível melhoram (classe, armas, runas, atributos, cristais).
        static int Upgrades(SurvivorsMode sv)
        {
            int n = Int(sv, "classLv");
            foreach (string list in new[] { "weapons", "runes", "crystalSlots" })
                foreach (object o in (IEnumerable)Get(sv, list))
                    n += (int)o.GetType().GetField("lv", Any).GetValue(o);
            foreach (object v in ((IDictionary)Get(sv, "stats")).Values) n += (int)v;
            return n;
        }

        [Fact]
        public void ShardbashFromLoginRunsLevelsUpDiesAndReachesTheRanking()
        {
            using var g = new GameDriver();
            SurvivorsMode sv = StartSolo(g);
            Fighter hero = sv.player;
            float step = Time.FrameStep;
            try
            {
                // a horda chega (um monstro a cada ~2,4 s no começo): o tempo corre mais rápido só na espera.
                // cada abate solta 1 de XP perto do herói; o nível 1 pede 5.
                Time.FrameStep = 0.2f;
                for (int k = 0; k < 12 && Int(sv, "plvl") < 2; k++)
                {
                    Assert.True(g.Until(() => AliveMob(sv) != null || St(sv) != "Play", 300), "a horda não chegou");
                    Fighter mob = AliveMob(sv);
                    if (mob == null) break;
                    mob.Teleport(hero.transform.position + Vector3.right * 1.5f);
                    mob.TakeTrueDamage(mob.hp + 1f, hero, Color.white, false);
                    g.Until(() => Int(sv, "plvl") >= 2 || ((IList)Get(sv, "orbs")).Count == 0, 30);
                }
            }
            finally { Time.FrameStep = step; }
            Assert.Equal(2, Int(sv, "plvl"));
            Assert.Equal(5, Int(sv, "kills"));
            Assert.Equal("LevelUp", St(sv));
            Assert.Equal(0f, Time.timeScale);

            // as cartas viram; a tecla 1 escolhe a primeira e a partida volta a correr
            Assert.True(g.Until(() => g.Shows("SUBIU DE NÍVEL!"), 10));
            int before = Upgrades(sv);
            g.Frames(40);
            g.Key(KeyCode.Alpha1);
            Assert.Equal("Play", St(sv));
            Assert.Equal(1f, Time.timeScale);
            Assert.Equal(before + 1, Upgrades(sv));

            // o herói cai: fim de partida com a pontuação
            hero.TakeTrueDamage(hero.maxHp * 100f, null, Color.white, false);
            g.Frames(2);
            Assert.Equal("Dead", St(sv));
            int score = Int(sv, "lastScore");
            Assert.True(score > 0);

            // RANKING na tela final: a minha posição com a pontuação da partida
            g.Click("RANKING");
            string pts = score.ToString("#,0", System.Globalization.CultureInfo.InvariantCulture).Replace(',', '.') + " pontos";
            Assert.True(g.Until(() => g.Shows("Sua posição: #1") && g.Shows(pts), 300), "o ranking não mostrou " + pts);
            g.Click("FECHAR");

            // voltar ao menu sai do modo e o GameRoot volta ao Login
            g.Click("VOLTAR AO MENU");
            Assert.False(SurvivorsMode.Active);
            Assert.True(g.Until(() => g.Shows("SHARDBASH"), 30));
            Assert.Empty(g.Errors);
        }

        static string LocalBoard() => PlayerPrefs.GetString("Jaltevel.Rank.Local." + GameRanking.Survivors, "");
        static List<double> LocalScores()
        {
            var l = new List<double>();
            foreach (System.Text.RegularExpressions.Match m in System.Text.RegularExpressions.Regex.Matches(LocalBoard(), "\"score\":([0-9.]+)"))
                l.Add(double.Parse(m.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture));
            return l;
        }
        static int BankedKills() => PlayerPrefs.GetInt("Jaltevel.Surv.Kills", 0);

        // Cartas de nível: um ganho grande passa vários níveis pela curva (5, 9, 14...), cada nível fica na fila, o XP
        // que chega com as cartas abertas só soma, a oferta traz 4 melhorias diferentes e cada escolha aplica uma e
        // consome um nível. (O nível fica baixo: a pontuação deste teste não passa a do teste da partida no ranking.)
        [Fact]
        public void LevelUpsQueueAndEachChoiceAppliesOneUpgrade()
        {
            using var g = new GameDriver();
            SurvivorsMode sv = StartSolo(g);
            Set(sv, "xpMult", 1f);
            Call(sv, "GainXp", 14);                       // 5 (nível 1) + 9 (nível 2)
            Assert.Equal(3, Int(sv, "plvl"));
            Assert.Equal(0, Int(sv, "xp"));
            Assert.Equal(14, Int(sv, "xpNeed"));
            Assert.Equal(2, Int(sv, "pendingLevels"));
            Assert.Equal("LevelUp", St(sv));
            Assert.Equal(0f, Time.timeScale);

            Call(sv, "GainXp", 13);                       // com as cartas abertas: soma, sem nível novo
            Assert.Equal(3, Int(sv, "plvl"));
            Assert.Equal(13, Int(sv, "xp"));
            Assert.Equal(2, Int(sv, "pendingLevels"));
            Assert.Equal("LevelUp", St(sv));

            for (int left = 2; left > 0; left--)
            {
                var offer = (IList)Get(sv, "offer");
                Assert.Equal(4, offer.Count);
                var seen = new HashSet<string>();
                foreach (object o in offer)
                    Assert.True(seen.Add(o.GetType().GetField("k", Any).GetValue(o) + "/" + o.GetType().GetField("id", Any).GetValue(o)), "carta repetida na oferta");
                int before = Upgrades(sv);
                Call(sv, "Choose", left - 1);
                Assert.Equal(before + 1, Upgrades(sv));
                Assert.Equal(left - 1, Int(sv, "pendingLevels"));
                Assert.Equal(left > 1 ? "LevelUp" : "Play", St(sv));
            }
            Assert.Equal(1f, Time.timeScale);
            sv.Exit();                                      // solta os ganchos globais (câmera, limites do palco)
            Assert.Empty(g.Errors);
        }

        // Fim de partida: desistir no meio conta como derrota (a pontuação vai ao ranking e os abates são guardados),
        // uma nova partida começa do zero, e a morte seguida de VOLTAR AO MENU envia e guarda uma vez só.
        [Fact]
        public void GivingUpAndDyingEachEndTheRunOnce()
        {
            using var g = new GameDriver();
            SurvivorsMode sv = StartSolo(g);
            Set(sv, "kills", 2);
            Input.TapKey(KeyCode.Escape);
            g.Frames(2);
            Assert.True(g.Until(() => g.Shows("PAUSADO"), 10));
            Assert.Equal(0f, Time.timeScale);
            g.Click("DESISTIR");
            Assert.Equal("Select", St(sv));
            Assert.Equal(1f, Time.timeScale);
            Assert.Single(LocalScores());
            Assert.True(LocalScores()[0] > 0);
            Assert.Equal(2, BankedKills());

            g.Click("INICIAR");
            g.Click("COMEÇAR");
            Assert.Equal("Play", St(sv));
            Assert.Equal(0, Int(sv, "kills"));
            Assert.Equal(1, Int(sv, "plvl"));
            Assert.Equal(0, Int(sv, "lastScore"));
            Set(sv, "kills", 1);
            sv.player.TakeTrueDamage(sv.player.maxHp * 100f, null, Color.white, false);
            g.Frames(2);
            Assert.Equal("Dead", St(sv));
            int score = Int(sv, "lastScore");
            Assert.Equal(2, LocalScores().Count);
            Assert.Contains((double)score, LocalScores());
            Assert.Equal(3, BankedKills());

            g.Click("VOLTAR AO MENU");
            Assert.False(SurvivorsMode.Active);
            Assert.Equal(2, LocalScores().Count);
            Assert.Equal(3, BankedKills());
            Assert.Empty(g.Errors);
        }

        static void ClickExact(GameDriver g, string text)
        {
            Assert.True(g.Until(() => GUI.Texts.Exists(t => t.text == text), 120), "não apareceu na tela: " + text);
            Event.QueueClick(GUI.Texts.Find(t => t.text == text).screen.center);
            g.Frames(2);
        }

        static IDictionary Mates(SurvivorsMode m) => (IDictionary)Get(m, "mates");
        static int Joined(SurvivorsMode m)
        {
            int n = 0;
            foreach (object o in Mates(m).Values) if ((bool)o.GetType().GetField("joined", Any).GetValue(o)) n++;
            return n;
        }

        // Sala co-op com dois jogos no mesmo processo (o do GameRoot é o host; o convidado tem o seu NetworkManager) pelos
        // stand-ins de sessão e relay: senha errada é recusada, o host só começa com todos prontos, os dois entram no
        // mesmo mapa e se veem, e quem sai no meio não volta enquanto a partida corre.
        [Fact]
        public void CoopRoomChecksPasswordWaitsForReadyStartsBothAndRefusesJoinsMidRun()
        {
            using var g = new GameDriver();
            g.Click("SHARDBASH");
            SurvivorsMode host = SurvivorsMode.I;
            Assert.True(SurvivorsMode.Active, "o botão SHARDBASH do Login não abriu o modo: " + string.Join(" | ", g.Errors));
            g.Click("JOGAR ONLINE");
            Assert.Equal("Online", St(host));
            // senha no campo abaixo do rótulo, sala para 2, CRIAR
            Event.QueueClick(GUI.FindText("Senha (opcional)").Value + new Vector2(0f, 35f * Gui.Scale));
            g.Frames(2);
            g.Type("lobo");
            ClickExact(g, "2");
            ClickExact(g, "CRIAR");
            Assert.True(g.Until(() => St(host) == "Lobby", 60), "a sala não abriu: " + Get(host, "netStatus"));
            string code = (string)typeof(SurvivorsMode).GetProperty("NetCode", Any).GetValue(host);
            Assert.Equal(6, code.Length);
            Assert.True(g.Shows("código " + code));

            // o segundo jogo: outro NetworkManager e outro modo (SurvivorsMode.I segue sendo o do GameRoot)
            var netGo = new GameObject("RedeConvidado");
            netGo.AddComponent<Unity.Netcode.Transports.UTP.UnityTransport>();
            var guestNet = netGo.AddComponent<Unity.Netcode.NetworkManager>();
            var camGo = new GameObject("CameraConvidado");
            var guest = new GameObject("Convidado").AddComponent<SurvivorsMode>();
            SurvivorsMode.I = host;
            guest.Enter(camGo.AddComponent<Camera>());
            Call(guest, "OpenOnline");
            guestNet.SetSingleton();

            // senha errada: o host recusa e o convidado volta à lista de salas com o motivo
            Call(guest, "NetJoin", "", code.ToLowerInvariant(), "gato", code);
            Assert.True(g.Until(() => St(guest) == "Online" && (string)Get(guest, "netStatus") != "", 120));
            Assert.Equal("Senha errada.", Get(guest, "netStatus"));
            Assert.True(g.Until(() => Mates(host).Count == 0, 300), "o recusado continua na sala");

            // senha certa: os dois no lobby
            Call(guest, "NetJoin", "", code, "lobo", code);
            Assert.True(g.Until(() => St(guest) == "Lobby" && Joined(host) == 1, 120), "o convidado não entrou: " + Get(guest, "netStatus"));
            Assert.Equal(1, Joined(guest));                          // o host na lista do convidado

            // ninguém começa sem todos prontos
            Call(host, "HostStartRun");
            Assert.Equal("Lobby", St(host));
            Set(guest, "lobbyReady", true);
            Call(guest, "NetSendPick");
            Assert.True(g.Until(() => (bool)typeof(SurvivorsMode).GetMethod("AllReady", Any).Invoke(host, null), 60));
            Call(host, "HostStartRun");
            Assert.Equal("Play", St(host));
            Assert.True(g.Until(() => St(guest) == "Play", 120));
            Assert.Equal(Get(host, "mapSeed"), Get(guest, "mapSeed"));
            Assert.Equal(Get(host, "runMap"), Get(guest, "runMap"));
            // cada um vê o outro em cena
            Assert.True(g.Until(() => host.fighters.Exists(f => f != null && f != host.player && !f.isMonster)
                                   && guest.fighters.Exists(f => f != null && f != guest.player && !f.isMonster), 120), "os jogadores não se veem");

            // o convidado sai no meio: o host segue sozinho e não o aceita de volta enquanto a partida corre
            Call(guest, "NetLeaveToRooms", "");
            Assert.Equal("Online", St(guest));
            Assert.True(g.Until(() => Joined(host) == 0, 120));
            Assert.Equal("Play", St(host));
            Call(guest, "NetJoin", "", code, "lobo", code);
            Assert.True(g.Until(() => St(guest) == "Online" && (string)Get(guest, "netStatus") != "", 120));
            Assert.StartsWith("A partida já começou", (string)Get(guest, "netStatus"));
            guest.Exit();
            host.Exit();
            Assert.Empty(g.Errors);
        }
    }
}
