using UnityEngine;
using Xunit;

namespace SelvaNex.Tests
{
    /// <summary>Trabalho 19: os territórios de guilda e o Império, como o jogador os alcança sem servidor:
    /// chega a uma ilha de territórios (painel do GM, F8 numa conta de GM: o teste faz o papel do servidor que
    /// marca a conta), vê o território, usa o Núcleo do Império (F), compra um projeto do Império e o ergue.</summary>
    public class WorldTerritoryTests : IClassFixture<WorldFixture>
    {
        readonly GameDriver g;
        readonly WorldMode w;
        public WorldTerritoryTests(WorldFixture f)
        {
            g = f.G; w = f.W;
            WorldNet.IsGM = false;
            for (int i = 0; i < 10 && !Get<bool>("menuOpen"); i++) g.Key(KeyCode.Escape);
            g.Click("CONTINUAR");
            g.Errors.Clear();
        }

        T Get<T>(string name) => WorldFixture.Get<T>(w, name);
        static WorldSave Save => WorldSave.Current;

        // O painel do GM: F8, busca a ação e clica nela.
        void Gm(string search)
        {
            WorldNet.IsGM = true;
            g.Key(KeyCode.F8);
            Assert.True(Get<bool>("showDebug"), "F8 não abriu o painel do GM");
            if (!string.IsNullOrEmpty(Get<string>("debugSearch"))) g.Click("Personagem");   // a aba limpa a busca anterior
            g.Click("Buscar ação em todas as abas");
            g.Type(search);
            Assert.True(g.Until(() => GUI.Texts.Exists(t => t.text == search), 30), "não apareceu: " + search);
            Event.QueueClick(GUI.Texts.FindLast(t => t.text == search).screen.center);
            g.Frames(20);
            Assert.False(Get<bool>("showDebug"), "a ação não rodou: " + search);
            WorldNet.IsGM = false;
        }

        // Chega a um território livre, o Núcleo do Império avisa que a conquista é online e abre
        // os Projetos do Império (offline): a Cidadela custa mais do que há; a Muralha é comprada,
        // gasta Ygras e materiais e vai para o inventário de projetos guardado neste computador; depois
        // é erguida no território com um clique no chão e sai do inventário.
        [Fact]
        public void TerritoryCoreAndAnEmpireProjectOffline()
        {
            Assert.True(WorldTerritories.CoresReady, "o terreno não informou os núcleos");
            Gm("Materiais, Ygras e itens");
            Gm("Moradia de teste");
            Gm(WorldTerritories.IslandName(0));
            var t = WorldTerritories.Get(Get<int>("terrHere"));
            Assert.True(t != null && t.island == 0, "não está num território da ilha: " + w.player.transform.position);
            Assert.True(t.Free);
            Assert.True(g.Until(() => Get<Interactable>("nearest")?.prompt == "Núcleo do Império de " + t.name, 120), "o Núcleo não apareceu");
            g.Key(KeyCode.F);
            Assert.True(g.Shows("Núcleo do Império  -  " + t.name));
            g.Click("Fincar o estandarte");
            var chat = Get<System.Collections.IList>("chat");
            Assert.Contains("A conquista dos territórios é só online.", WorldFixture.Get<string>(chat[chat.Count - 1], "text"));

            g.Key(KeyCode.F);
            g.Click("Projetos do Império (offline)");
            Assert.Equal(7, Get<int>("homeUi"));
            Assert.True(g.Until(() => g.Shows("CUSTO"), 30), "a vitrine de projetos não abriu");
            int gold = Save.gold, stone = Save.mats[13];
            Assert.True(gold < EmpireBp.Get(EmpireBp.Citadel).gold && gold >= EmpireBp.Get(EmpireBp.Wall).gold);
            g.Click("Comprar projeto");                               // a Cidadela, a primeira da vitrine
            Assert.Equal("faltam Ygras ou materiais", Get<string>("toastSub"));
            Assert.Equal(gold, Save.gold);
            g.Click("Muralha Imperial");
            Assert.Equal(EmpireBp.Wall, Get<int>("impSel"));
            g.Click("Comprar projeto");
            Assert.Equal(gold - 15000, Save.gold);
            Assert.Equal(stone - 6, Save.mats[13]);
            Assert.True(g.Until(() => g.Shows("Inventário e erguidos  (1)"), 10), "o projeto não entrou no inventário");
            string inv = System.IO.Path.Combine(Application.persistentDataPath, "construcao", "s" + WorldSave.Slot + "_projetos_imperio.txt");
            Assert.Equal("201:1", System.IO.File.ReadAllText(inv));

            // Erguer no território: o jogador sai 60 m do Núcleo, de costas para ele, e clica no chão à frente.
            g.Click("Erguer no território");
            Assert.True(Get<bool>("bpPlacing") && w.InputLocked);
            Vector3 core = WorldTerritories.CorePos(t.id);
            var isl = WorldTerritories.IslandData(0).c;
            Vector3 fora = Combat.Flat(core - new Vector3(isl.x, 0f, isl.y)).normalized;
            w.player.Teleport(core + fora * 60f);
            w.player.facing = fora;
            Input.SetMousePosition(new Vector2(Screen.width / 2f, Screen.height / 2f));
            Assert.True(g.Until(() => Get<bool>("bpOk"), 60), "não dá para erguer: " + Get<string>("bpWhy"));
            Assert.True(g.Shows("Clique para erguer aqui"));
            Input.TapMouseButton(0);
            g.Frames(2);
            Assert.False(Get<bool>("bpPlacing"));
            Assert.False(w.InputLocked);
            Assert.Equal("", System.IO.File.ReadAllText(inv));
            var plot = WorldFixture.Get<BuildPlot>(WorldFixture.Call(w, "ViewByKey", "ter:" + t.id), "plot");
            Assert.Equal(1, EmpireBp.CountKind(plot.objs, EmpireBp.Wall));
            Assert.Empty(g.Errors);
        }

        // O lojista do território vende no poste e, acabada a espera, volta para a loja.
        [Fact]
        public void TerritoryShopkeeperGoesBackToTheStoreAfterSelling()
        {
            var nested = System.Reflection.BindingFlags.NonPublic;
            object site = System.Activator.CreateInstance(typeof(WorldMode).GetNestedType("TerrNpcSite", nested));
            object a = System.Activator.CreateInstance(typeof(WorldMode).GetNestedType("TerrNpcActor", nested));
            Vector3 post = w.player.transform.position + new Vector3(200f, 0f, 0f), store = post + new Vector3(20f, 0f, 0f);
            WorldFixture.Set(site, "core", post);
            WorldFixture.Set(site, "store", store);
            WorldFixture.Get<System.Collections.Generic.List<Vector3>>(site, "nodes").Add(post);
            var npc = new GameObject("Lojista").AddComponent<Npc>();
            npc.transform.position = post;
            WorldFixture.Set(a, "npc", npc);
            WorldFixture.Set(a, "type", 1);
            WorldFixture.Set(a, "target", post);
            try
            {
                WorldFixture.Call(w, "TickTerrActor", site, a, 0.1f);     // chegou ao poste: vende
                Assert.True(WorldFixture.Get<bool>(a, "working"));
                WorldFixture.Call(w, "TickTerrActor", site, a, 10f);      // a espera acabou
                Assert.Equal(1, WorldFixture.Get<int>(a, "leg"));
                Assert.True(Combat.Flat(WorldFixture.Get<Vector3>(a, "target") - store).magnitude < 1.3f, "o lojista não voltou para a loja");
            }
            finally { Object.Destroy(npc.gameObject); }
        }
    }
}
