using System;
using System.Collections;
using System.IO;
using UnityEngine;
using Xunit;

namespace SelvaNex.Tests
{
    // O gerador pendura o terreno em objetos da cena do stand-in: roda na mesma coleção dos testes que reiniciam o
    // laço (PlayerLoop.Reset destrói todos os objetos) e começa e termina com a cena vazia.
    [Collection("PlayerLoop")]
    public class WorldGenTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "selvanex-worldgen-" + Guid.NewGuid().ToString("N"));

        public WorldGenTests() { PlayerLoop.Reset(); Application.SetDataFolder(dir); }

        public void Dispose()
        {
            PlayerLoop.Reset();
            Application.SetDataFolder(null);
            try { Directory.Delete(dir, true); } catch { }
        }

        // Como o modo mundo: new WorldGen(reino) e a corrotina Generate até o fim.
        static WorldGen Generate(string name)
        {
            var gen = new WorldGen(1);
            Run(gen.Generate(new GameObject(name).transform, p => { }));
            return gen;
        }
        static void Run(IEnumerator e) { while (e.MoveNext()) if (e.Current is IEnumerator inner) Run(inner); }

        // A mesma semente dá o mesmo relevo e as mesmas zonas; santuários, chefes e pontos de
        // monstros ficam na zona do chão onde caem; o streaming monta os trechos em volta.
        [Fact]
        public void SameSeedGivesSameTerrainAndPlacesZones()
        {
            var a = Generate("MundoA");
            var b = Generate("MundoB");

            float lo = float.MaxValue, hi = float.MinValue;
            for (int z = -2000; z <= 2000; z += 97)
                for (int x = -2000; x <= 2000; x += 89)
                {
                    Assert.Equal(a.Height(x, z), b.Height(x, z));
                    Assert.Equal(a.ZoneAt(x, z), b.ZoneAt(x, z));
                    lo = Mathf.Min(lo, a.Height(x, z)); hi = Mathf.Max(hi, a.Height(x, z));
                }
            Assert.True(hi - lo > 2f, "o relevo não pode ser plano");

            Assert.NotEmpty(a.shrines);
            Assert.Equal(a.shrines.Length, a.shrineZones.Length);
            Assert.Equal(a.shrines, b.shrines);
            Assert.Equal(a.shrineZones, b.shrineZones);

            Assert.NotEmpty(a.worldBosses);
            foreach (var wb in a.worldBosses) Assert.Equal(a.ComputeZone(wb.pos.x, wb.pos.z), wb.zone);

            Assert.NotEmpty(a.spawns);
            Assert.Equal(a.spawns.Count, b.spawns.Count);
            var zones = new System.Collections.Generic.HashSet<Zone>();
            for (int i = 0; i < a.spawns.Count; i += 7)
            {
                var s = a.spawns[i];
                if (s.boss || s.count == 0) continue;
                Assert.Equal(a.ZoneAt(s.pos.x, s.pos.z), s.zone);
                zones.Add(s.zone);
            }
            Assert.True(zones.Count > 1, "os monstros devem cair em mais de uma zona");

            Vector3 at = new Vector3(a.shrines[0].x, 0f, a.shrines[0].z);
            a.EnsureArea(at, 64f);
            a.Stream(at, 64f, 4000);
            Assert.True(a.ChunksBuilt > 0, "nenhum trecho montado em volta do santuário");
            Assert.True(a.ChunkReady(Mathf.FloorToInt(at.x / WorldGen.ChunkSize), Mathf.FloorToInt(at.z / WorldGen.ChunkSize)), "o trecho do santuário não ficou pronto");
        }

        // A paleta do vulcão: a superfície da lava (água rasa) é um laranja claro, não o preto de uma cor que não se lê.
        [Fact]
        public void VolcanoCaveLavaSurfaceHasItsColour()
        {
            var kit = typeof(GameRoot).Assembly.GetType("SelvaNex.CaveKit");
            object pal = kit.GetMethod("Palette").Invoke(null, new[] { Enum.Parse(kit.GetNestedType("Theme"), "Volcano") });
            var c = (Color)pal.GetType().GetField("waterShallow").GetValue(pal);
            Assert.True(c.r > 0.5f && c.g > 0.3f, "lava rasa: " + c);
        }

        // Uma peça registrada por fora antes de qualquer consulta não apaga as peças da casa.
        [Fact]
        public void DecoAddedFirstKeepsTheBuiltInTypes()
        {
            StaticState.Restore();
            try
            {
                DecoDefs.Add(new DecoType { id = DecoDefs.Sleigh, name = "Trenó de teste" });
                Assert.NotNull(DecoDefs.Get(DecoDefs.Table));
                Assert.Equal("Trenó de teste", DecoDefs.Get(DecoDefs.Sleigh).name);
            }
            finally { StaticState.Restore(); }
        }

        // O lustre Dourado (variante 1) sai dourado; a Roda de Madeira (variante 3) não; o poste de Madeira (variante 1) não é de ferro.
        [Fact]
        public void ChandelierVariantsTakeTheirOwnColours()
        {
            System.Collections.Generic.List<DecoBox> Boxes(int type, int vr)
            {
                var o = new DecoOut { list = new System.Collections.Generic.List<DecoBox>() };
                DecoDefs.Emit(o, new DecoCtx { type = type, vr = vr });
                return o.list;
            }
            Color Ring(int vr) => Boxes(DecoDefs.Chandelier, vr).Find(b => Mathf.Abs(b.a.y - 15.2f / 16f) < 1e-4f).c;   // argola no teto
            Assert.Equal(VoxelFactory.Hex("ffd34d"), Ring(1));
            Assert.NotEqual(VoxelFactory.Hex("ffd34d"), Ring(3));
            Assert.Equal(VoxelFactory.Hex("2a2830"), Ring(0));
            Assert.NotEqual(VoxelFactory.Hex("2a2830"), Boxes(DecoDefs.LampPost, 1)[0].c);   // o Poste de Madeira não sai igual ao de ferro
        }

        // Tarefas de terreno chamam TrainKeep enquanto a linha do trem é montada pela primeira vez: quem já vê as estações
        // vê a linha inteira. O centro do mundo fica longe de toda estação: o terreno ali não é guardado para plataforma.
        [Fact]
        public void TrainKeepWhileTheTrainLineIsFirstBuilt()
        {
            const System.Reflection.BindingFlags F = System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic;
            var path = typeof(WorldGen).GetField("trPath", F); var stC = typeof(WorldGen).GetField("trStC", F);
            Assert.False(WorldGen.TrainKeep(0f, 0f));
            for (int round = 0; round < 40; round++)
            {
                path.SetValue(null, null); stC.SetValue(null, null);
                var kept = new bool[4]; var errs = new Exception[4];
                var th = new System.Threading.Thread[4];
                for (int i = 0; i < 4; i++)
                {
                    int k = i;
                    th[k] = new System.Threading.Thread(() => { try { while (stC.GetValue(null) == null) { } kept[k] = WorldGen.TrainKeep(0f, 0f); } catch (Exception e) { errs[k] = e; } });
                    th[k].Start();
                }
                WorldGen.TrainKeep(0f, 0f);
                foreach (var t in th) t.Join();
                Assert.All(errs, e => Assert.Null(e));
                Assert.DoesNotContain(true, kept);
            }
        }
    }
}
