using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using SelvaNex;
using UnityEngine;
using Xunit;

namespace SelvaNex.Tests
{
    // Bravanix (mundo de voxels): não lançado, o Login só o oferece no editor (o stand-in o liga por SELVANEX_EDITOR=1).
    // Entra pelo botão do Login, cria um mundo pelo menu, minera e coloca um bloco com o mouse, sai (salva, o GameRoot
    // volta ao Login) e abre o mesmo mundo de novo pela lista.
    [Collection("PlayerLoop")]
    public class BravanixTests : IDisposable
    {
        readonly string oldEditor = Environment.GetEnvironmentVariable("SELVANEX_EDITOR");
        public void Dispose() { Input.ReleaseAll(); Environment.SetEnvironmentVariable("SELVANEX_EDITOR", oldEditor); }

        // Estado interno do modo: ele não o expõe.
        static T Get<T>(object mode, string field) =>
            (T)mode.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(mode);

        static void PumpUntil(Func<bool> done, int maxFrames)
        {
            for (int i = 0; i < maxFrames && !done(); i++) PlayerLoop.Frame();
        }

        static void Click(Vector2 gui) { Event.QueueClick(gui * Gui.Scale); PlayerLoop.Frame(); }

        [Fact]
        public void NewWorldIsGeneratedMinedBuiltOnSavedAndLoaded()
        {
            using var g = new GameDriver();
            Assert.True(g.Until(() => g.Shows("SHARDBASH"), 60));
            Assert.False(BravanixMode.Available || g.Shows("BRAVANIX"));   // não lançado: o Login não o oferece
            var mode = g.Root.GetComponent<BravanixMode>();
            Assert.NotNull(mode);
            Environment.SetEnvironmentVariable("SELVANEX_EDITOR", "1");
            g.Click("BRAVANIX");
            // NOVO MUNDO: semente 777 no campo e "CRIAR E JOGAR"
            float nx = Gui.W * 0.5f + 60f;
            Click(new Vector2(nx + 100f, 395f));
            for (int i = 0; i < 8; i++) Event.QueueKey(KeyCode.Backspace);
            Event.QueueText("777");
            PlayerLoop.Frame();
            Click(new Vector2(nx + 280f, 702f));
            Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "bravanix", "Meu Mundo.ariv")));
            PumpUntil(() => Get<object>(mode, "st").ToString() == "Play", 3000);
            Assert.Equal("Play", Get<object>(mode, "st").ToString());

            // terreno gerado: o jogador está de pé na superfície, sobre bloco sólido, rocha-mãe no fundo
            VoxelWorld world = Get<VoxelWorld>(mode, "world");
            Fighter player = Get<Fighter>(mode, "player");
            PlayerLoop.Run(30);
            Vector3 p = player.transform.position;
            int px = Mathf.FloorToInt(p.x), pz = Mathf.FloorToInt(p.z);
            Assert.True(world.Loaded(px, pz));
            Assert.Equal(0, world.Pending);
            Assert.True(VoxelBlocks.IsSolid(world.Get(px, Mathf.FloorToInt(p.y - 0.5f), pz)));
            Assert.InRange(p.y, world.SurfaceY(p.x, p.z) - 0.1f, world.SurfaceY(p.x, p.z) + 0.3f);
            Assert.Equal(VoxelBlocks.Bedrock, world.Get(px, 0, pz));

            // mão vazia (slot 2), câmera olhando para o chão à frente, botão esquerdo segurado
            Input.TapKey(KeyCode.Alpha2);
            PlayerLoop.Frame();
            Input.AddMouseDelta(new Vector2(0f, -800f));
            PlayerLoop.Run(20);
            Assert.True(Get<bool>(mode, "hasTarget"));
            Vector3Int mined = Get<Vector3Int>(mode, "target");
            byte before = world.Get(mined.x, mined.y, mined.z);
            byte drop = VoxelBlocks.Drop[before];
            Assert.NotEqual(VoxelBlocks.Air, drop);
            Input.SetMouseButton(0, true);
            PumpUntil(() => world.Get(mined.x, mined.y, mined.z) == VoxelBlocks.Air, 900);
            Input.SetMouseButton(0, false);
            Assert.Equal(VoxelBlocks.Air, world.Get(mined.x, mined.y, mined.z));
            var inv = Get<Dictionary<byte, int>>(mode, "inv");
            PumpUntil(() => inv.ContainsKey(drop), 600);
            Assert.Equal(1, inv[drop]);

            // botão direito: o bloco apanhado volta ao mundo na face mirada
            PlayerLoop.Run(5);
            Vector3Int at = Get<Vector3Int>(mode, "target") + Get<Vector3Int>(mode, "targetN");
            Assert.Equal(VoxelBlocks.Air, world.Get(at.x, at.y, at.z));
            Input.TapMouseButton(1);
            PlayerLoop.Frame();
            Assert.Equal(drop, world.Get(at.x, at.y, at.z));
            Assert.False(inv.ContainsKey(drop));

            // sair salva e devolve o GameRoot ao Login; o mundo aberto de novo pela lista traz as edições
            mode.Exit();
            PlayerLoop.Frame();
            g.Click("BRAVANIX", 30);
            Click(new Vector2(Gui.W * 0.5f - 620f + 16f + 424f, 294f));
            PumpUntil(() => Get<object>(mode, "st").ToString() == "Play", 3000);
            Assert.Equal("Play", Get<object>(mode, "st").ToString());
            VoxelWorld again = Get<VoxelWorld>(mode, "world");
            Assert.NotSame(world, again);
            Assert.Equal(777, again.gen.seed);
            Assert.Equal(drop, again.Get(at.x, at.y, at.z));
            if (at != mined) Assert.Equal(VoxelBlocks.Air, again.Get(mined.x, mined.y, mined.z));
            mode.Exit();
            Assert.Empty(g.Errors);
        }
    }
}
