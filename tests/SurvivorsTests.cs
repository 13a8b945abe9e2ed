using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using SelvaNex;
using UnityEngine;
using Xunit;

namespace SelvaNex.Tests
{
    // SHARDBASH (SurvivorsMode): uma partida começa como o GameRoot a chama (Enter com a câmera),
    // segue pela tela de escolha com Enter, a horda chega, o herói sobe de nível, cai e a
    // pontuação da partida chega ao ranking do modo.
    [Collection("PlayerLoop")]
    public class SurvivorsTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "selvanex-surv-" + Guid.NewGuid().ToString("N"));

        public SurvivorsTests() { Application.SetDataFolder(dir); }

        public void Dispose()
        {
            PlayerLoop.Reset();
            Time.FrameStep = 1f / 60f;
            Time.timeScale = 1f;
            Application.SetDataFolder(null);
            try { Directory.Delete(dir, true); } catch { }
        }

        static object Field(SurvivorsMode m, string name) =>
            typeof(SurvivorsMode).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(m);

        static void PumpUntil(Func<bool> done, int maxFrames)
        {
            for (int i = 0; i < maxFrames && !done(); i++) PlayerLoop.Frame();
        }

        [Fact]
        public void RunFromEnterSpawnsLevelsUpDiesAndReachesTheRanking()
        {
            PlayerLoop.Reset();
            UnityEngine.Random.InitState(7);
            var camGo = new GameObject("Camera");
            camGo.tag = "MainCamera";
            Camera cam = camGo.AddComponent<Camera>();
            // o GameRoot põe o modo no próprio objeto e chama Enter ao clicar no botão do Login
            var sv = new GameObject("GameRoot").AddComponent<SurvivorsMode>();
            bool exited = false;
            sv.onExit = () => exited = true;
            sv.Enter(cam);
            PlayerLoop.Frame();
            Assert.Equal("Select", Field(sv, "st").ToString());

            // Enter abre a escolha do mapa; Enter de novo começa a partida
            Event.QueueKey(KeyCode.Return, '\n');
            PlayerLoop.Frame();
            Event.QueueKey(KeyCode.Return, '\n');
            PlayerLoop.Frame();
            Assert.True(SurvivorsMode.Active);
            Assert.Equal("Play", Field(sv, "st").ToString());
            Fighter hero = sv.player;
            Assert.NotNull(hero);

            // a horda chega sozinha
            PumpUntil(() => sv.fighters.Exists(f => f != null && f.isMonster && f.IsAlive), 900);
            Assert.Contains(sv.fighters, f => f != null && f.isMonster && f.IsAlive);

            // abates perto do herói: os orbes de XP são atraídos e o nível sobe (5 de XP no nível 1)
            for (int k = 0; k < 60 && (int)Field(sv, "plvl") < 2; k++)
            {
                Fighter mob = sv.fighters.Find(f => f != null && f.isMonster && f.IsAlive);
                if (mob == null) { PlayerLoop.Frame(); continue; }
                mob.Teleport(hero.transform.position + Vector3.right * 1.5f);
                mob.TakeTrueDamage(mob.hp + 1f, hero, Color.white, false);
                for (int i = 0; i < 30 && (int)Field(sv, "plvl") < 2; i++) PlayerLoop.Frame();
            }
            Assert.True((int)Field(sv, "plvl") >= 2);
            Assert.Equal("LevelUp", Field(sv, "st").ToString());
            Assert.True((int)Field(sv, "kills") >= 5);

            // as cartas aparecem e a tecla 1 escolhe a primeira; a partida volta a correr
            for (int i = 0; i < 120; i++) PlayerLoop.Frame();
            Event.QueueKey(KeyCode.Alpha1, '1');
            PumpUntil(() => Field(sv, "st").ToString() != "LevelUp", 60);
            Assert.Equal("Play", Field(sv, "st").ToString());

            // o herói cai: fim de partida com a pontuação
            hero.TakeTrueDamage(hero.maxHp * 100f, null, Color.white, false);
            PlayerLoop.Frame();
            Assert.Equal("Dead", Field(sv, "st").ToString());
            int score = (int)Field(sv, "lastScore");
            Assert.True(score > 0);

            // e a pontuação é a que o ranking do modo devolve
            List<RankRow> rows = null;
            for (int i = 0; i < 180 && (rows == null || !rows.Exists(r => Math.Abs(r.score - score) < 0.01)); i++)
            {
                // uma leitura que chegou antes do envio fica em cache: Open a invalida
                if (rows != null) { GameRanking.Open(GameRanking.Survivors); GameRanking.WindowBoard = null; rows = null; }
                GameRanking.Fetch(GameRanking.Survivors, (r, mine) => rows = r);
                PlayerLoop.Frame();
            }
            Assert.NotNull(rows);
            Assert.Contains(rows, r => Math.Abs(r.score - score) < 0.01);

            // voltar ao menu sai do modo e avisa o GameRoot
            sv.Exit();
            Assert.False(SurvivorsMode.Active);
            Assert.True(exited);
        }
    }
}
