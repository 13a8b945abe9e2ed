// Ajudante dos testes: inicia o jogo como o host o inicia (ganchos [RuntimeInitializeOnLoadMethod], GameRoot num
// GameObject) numa pasta de dados própria, bombeia quadros e o dirige pelos dispositivos do stand-in: clica um botão
// pelo texto que ele mostra (GUI.Texts), tecla, digita. Guarda as exceções que o laço registra. Cada driver novo
// devolve os estáticos do jogo ao estado do início do processo (StaticState).
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SelvaNex.Tests
{
    public sealed class GameDriver : IDisposable
    {
        public GameRoot Root;
        public readonly string Data;
        public readonly List<string> Errors = new List<string>();

        public GameDriver(bool startGame = true)
        {
            PlayerLoop.Reset();
            StaticState.Restore();
            Data = Path.Combine(Path.GetTempPath(), "selvanex-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Data);
            Application.SetDataFolder(Data);
            PlayerPrefs.Reload();
            Screen.width = 1920; Screen.height = 1080;
            Debug.LogHandler = (t, m) => { if (t == LogType.Exception || t == LogType.Error) lock (Errors) Errors.Add(m); };
            if (!startGame) return;
            var game = typeof(GameRoot).Assembly;
            PlayerLoop.RunInitializeHooks(game, RuntimeInitializeLoadType.SubsystemRegistration, RuntimeInitializeLoadType.BeforeSceneLoad);
            Root = new GameObject("GameRoot").AddComponent<GameRoot>();
            PlayerLoop.RunInitializeHooks(game, RuntimeInitializeLoadType.AfterSceneLoad);
            Frames(3);
        }

        public void Frames(int n) { for (int i = 0; i < n; i++) PlayerLoop.Frame(); }

        /// <summary>Bombeia quadros até a condição valer (no máximo max quadros).</summary>
        public bool Until(Func<bool> cond, int max = 600)
        {
            for (int i = 0; i < max; i++) { if (cond()) return true; PlayerLoop.Frame(); }
            return cond();
        }

        public bool Shows(string text) => GUI.FindText(text) != null;

        /// <summary>Espera o texto aparecer na tela e clica no meio dele.</summary>
        public void Click(string text, int wait = 120)
        {
            Assert.True(Until(() => Shows(text), wait), "não apareceu na tela: " + text);
            Event.QueueClick(GUI.FindText(text).Value);
            Frames(2);
        }

        public void Key(KeyCode k) { Event.QueueKey(k); Frames(2); }
        public void Type(string s) { Event.QueueText(s); Frames(2); }

        public void Dispose()
        {
            PlayerLoop.Reset();
            Debug.LogHandler = null;
            try { Directory.Delete(Data, true); } catch { }
        }
    }
}
