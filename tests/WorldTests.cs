using System;
using System.Diagnostics;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace SelvaNex.Tests
{
    public class WorldTests
    {
        readonly ITestOutputHelper log;
        public WorldTests(ITestOutputHelper log) { this.log = log; }

        // Clica no campo de texto logo abaixo do rótulo (o campo fica 24 unidades abaixo, 44 de altura).
        static void ClickFieldUnder(GameDriver g, string label, float dy = 35f, float dx = 0f)
        {
            Assert.True(g.Until(() => g.Shows(label), 120), "não apareceu: " + label);
            var p = GUI.FindText(label).Value;
            Event.QueueClick(new Vector2(p.x + dx * Gui.Scale, p.y + dy * Gui.Scale));
            g.Frames(2);
        }

        [Fact]
        public void Explore()
        {
            Environment.SetEnvironmentVariable("SELVANEX_DEBUG_BUILD", "1");
            using var g = new GameDriver();
            var sw = Stopwatch.StartNew();
            Assert.True(g.Until(() => g.Shows("ENTRAR"), 300));
            g.Click("Criar uma conta nova");
            ClickFieldUnder(g, "Usuário"); g.Type("jogador1");
            ClickFieldUnder(g, "Senha"); g.Type("senha123");
            ClickFieldUnder(g, "Confirmar senha"); g.Type("senha123");
            ClickFieldUnder(g, "Servidor");
            for (int i = 0; i < 30; i++) Event.QueueKey(KeyCode.Backspace);
            g.Frames(2);
            g.Click("CRIAR E ENTRAR");
            log.WriteLine("login " + sw.ElapsedMilliseconds + " errors " + string.Join("\n", g.Errors));
            g.Click("CRIAR PERSONAGEM", 300);
            ClickFieldUnder(g, "Nome", 0f, 150f);
            g.Type("Heroi");
            g.Click("CRIAR E ENTRAR NO MUNDO");
            log.WriteLine("enter " + sw.ElapsedMilliseconds);
            var w = WorldMode.I;
            log.WriteLine("I " + (w != null));
            var fl = typeof(WorldMode).GetField("loading", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            int n = 0;
            g.Until(() => { n++; if (n % 200 == 0) log.WriteLine(n + " frames " + sw.ElapsedMilliseconds + " " + string.Join(" | ", GUI.Texts.ConvertAll(t => t.text)).Substring(0, 0)); return g.Errors.Count > 0 || !(bool)fl.GetValue(w); }, 20000);
            log.WriteLine("loaded " + n + " frames " + sw.ElapsedMilliseconds);
            g.Frames(60);
            foreach (var e in g.Errors) log.WriteLine("ERR " + e);
            foreach (var t in GUI.Texts) log.WriteLine("T " + t.text);
        }
    }
}
