// O início: faz a parte do motor, e nada mais. Põe o GameRoot num GameObject como a cena o teria,
// roda os ganchos [RuntimeInitializeOnLoadMethod] e bombeia quadros pelo laço do stand-in até Application.Quit.
// Com -drazigalserver o mesmo início roda o servidor do mundo (GameRoot decide); -frames N para depois de N quadros;
// -click TEXTO (repetível) clica, em ordem, cada botão com esse texto assim que ele aparece (o mouse do jogador);
// -mic tone pluga um microfone ("Microfone de teste") que ouve um tom de 440 Hz sem parar.
using System;
using System.Collections.Generic;
using UnityEngine;
using SelvaNex;

static class Program
{
    static int Main(string[] args)
    {
        int frames = -1;
        var clicks = new Queue<string>();
        for (int i = 0; i < args.Length - 1; i++)
        {
            if (args[i] == "-frames" && int.TryParse(args[i + 1], out var n)) frames = n;
            if (args[i] == "-click") clicks.Enqueue(args[i + 1]);
            if (args[i] == "-mic" && args[i + 1] == "tone")
            {
                var tone = new float[48000];
                for (int k = 0; k < tone.Length; k++) tone[k] = 0.3f * Mathf.Sin(2f * Mathf.PI * 440f * k / 48000f);
                Microphone.Plug("Microfone de teste");
                Microphone.Feed("Microfone de teste", tone, true);
            }
        }
        PlayerLoop.BeforeFrame = () =>
        {
            if (clicks.Count > 0 && GUI.FindText(clicks.Peek()) is Vector2 at) { clicks.Dequeue(); Event.QueueClick(at); }
        };
        var game = typeof(GameRoot).Assembly;
        PlayerLoop.Paced = true;   // quadros no ritmo do relógio real (timeouts de rede e do servidor contam em segundos de verdade)
        PlayerLoop.RunInitializeHooks(game, RuntimeInitializeLoadType.SubsystemRegistration, RuntimeInitializeLoadType.BeforeSceneLoad);
        new GameObject("GameRoot").AddComponent<GameRoot>();
        PlayerLoop.RunInitializeHooks(game, RuntimeInitializeLoadType.AfterSceneLoad);
        PlayerLoop.Run(frames);
        return PlayerLoop.ExitCode;
    }
}
