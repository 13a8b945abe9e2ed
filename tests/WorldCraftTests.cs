using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

namespace SelvaNex.Tests
{
    /// <summary>Jobs 17 e 18 no mundo: bigorna, aprimorar, mesa rúnica, alquimia, visual, emotes, pets e montarias;
    /// passe de temporada, Pacote de Fundador, missões, prólogo e abertura, karaokê. O jogador chega a cada
    /// estação pelo círculo mágico da Árvore Mãe e é posto ao lado dela como o jogo o põe (Fighter.Teleport,
    /// o mesmo dos saltos do painel de GM); a partir daí tudo é tecla F, cliques e teclas.</summary>
    public class WorldCraftTests : IClassFixture<WorldFixture>
    {
        readonly GameDriver g;
        readonly WorldMode w;
        WorldSave S => WorldSave.Current;

        public WorldCraftTests(WorldFixture f)
        {
            g = f.G; w = f.W;
            Time.FrameStep = 1f / 60f;
            BackToPlay();
            g.Errors.Clear();
        }

        T Get<T>(string name) => WorldFixture.Get<T>(w, name);

        // Esc até o menu do mundo abrir (cada Esc fecha uma camada) e CONTINUAR.
        void BackToPlay()
        {
            for (int i = 0; i < 10 && !Get<bool>("menuOpen"); i++) g.Key(KeyCode.Escape);
            Assert.True(Get<bool>("menuOpen"), "Esc não chegou ao menu do mundo");
            g.Click("CONTINUAR");
            Assert.False(Get<bool>("menuOpen"));
        }

        // Clica no texto que é exatamente text (nomes que também aparecem dentro de outros textos).
        void ClickExact(string text, int wait = 600)
        {
            Assert.True(g.Until(() => GUI.Texts.Exists(t => t.text == text), wait), "não apareceu: " + text);
            Event.QueueClick(GUI.Texts.Find(t => t.text == text).screen.center);
            g.Frames(2);
        }

        // Clica no botão 'button' da linha cujo rótulo é exatamente 'row' (o botão mais perto dela).
        void ClickRowButton(string row, string button)
        {
            var r = GUI.Texts.Find(t => t.text == row).screen.center;
            Vector2? best = null; float bd = float.MaxValue;
            foreach (var t in GUI.Texts)
            {
                float d = Mathf.Abs(t.screen.center.y - r.y) + Mathf.Abs(t.screen.center.x - r.x) * 0.01f;
                if (t.text != null && t.text.Contains(button) && d < bd) { bd = d; best = t.screen.center; }
            }
            Assert.True(r != Vector2.zero && best != null, "sem botão " + button + " perto de " + row);
            Event.QueueClick(best.Value);
            g.Frames(2);
        }

        // Vai até o ponto de uso (posto ao lado dele, como o jogo põe o jogador) e aperta F.
        void Use(string prompt)
        {
            Interactable it = null;
            foreach (Interactable x in Get<IList>("interactables"))
                if (x.prompt != null && x.prompt.Contains(prompt) && (x.available == null || x.available())) { it = x; break; }
            Assert.True(it != null, "sem ponto de uso: " + prompt);
            w.player.Teleport(it.pos + new Vector3(0.6f, 0.3f, 0f));
            // a câmera alcança o jogador (senão o balão da fala ainda anda na tela)
            Vector3 last = Vector3.one * 1e6f;
            g.Until(() => { var c = Camera.main.transform.position; bool still = (c - last).sqrMagnitude < 1e-4f; last = c; return still; }, 120);
            Assert.True(g.Shows(it.prompt), "o aviso do ponto de uso não apareceu: " + it.prompt);
            g.Key(KeyCode.F);
        }

        // Fala com um NPC e clica no balão para mostrar a fala inteira (e os botões).
        void Talk(string npc)
        {
            Use("Falar com " + npc);
            Assert.True(g.Until(() => Get<object>("dialog") != null, 30), "o NPC não respondeu: " + npc);
            g.Click(WorldFixture.Get<string>(Get<object>("dialog"), "title"));
        }

        // Sobe a Himmelstor pelo círculo mágico da Árvore Mãe (ou fica lá).
        void ToSky()
        {
            if (Get<bool>("inSky")) return;
            Use("círculo mágico (Himmelstor)");
            Assert.True(g.Until(() => Get<bool>("inSky"), 60), "o círculo não subiu a Himmelstor");
            g.Frames(10);
        }

        // Sobe a Himmelstor, abre a bigorna e pula o guia dos primeiros passos.
        void OpenAnvil()
        {
            ToSky();
            Use("Bigorna");
            Assert.True(g.Until(() => g.Shows("BIGORNA  ·  "), 300), "a bigorna não abriu");
            if (g.Shows("PRIMEIROS PASSOS")) g.Click("Pular");
        }

        // Na aba Armas da bigorna, escolhe a Katana de Cobre.
        void PickCopperKatana()
        {
            ClickExact("Armas");
            var copper = GUI.Texts.Find(x => x.text == "Cobre").screen.center;       // o nó fica acima do nome
            Event.QueueClick(new Vector2(copper.x, copper.y - 56f * Gui.Scale));
            g.Frames(2);
        }

        // Aprimorar (3D): clica no meio da vista da arma, o que cola voxels nela.
        void ClickWeaponView(Item wpn)
        {
            Rect a = GUI.Texts.FindLast(t => t.text == wpn.name).screen, b = GUI.Texts.Find(t => t.text.StartsWith("Alcance ")).screen;
            Event.QueueClick(new Vector2((a.x + b.xMax) / 2f, (a.y + b.yMax) / 2f));
            g.Frames(2);
        }

        // O que o jogador junta minerando e caçando (materiais e Ygras), pelas mesmas funções do jogo.
        static void Stock(int mats = 40, int gold = 20000)
        {
            foreach (var m in Materials.All) if (WorldSave.Current.mats[m.id] < mats) WorldData.AddMaterial(m.id, mats - WorldSave.Current.mats[m.id]);
            if (WorldSave.Current.gold < gold) WorldData.AddKrw(gold - WorldSave.Current.gold);
        }

        // Uma obra-prima sai com "★ " antes do nome.
        int Count(string name) { int n = 0; foreach (var it in S.items) if (it.name == name || it.name == "★ " + name) n++; return n; }

        // Job 17: sobe pela Árvore Mãe e usa a bigorna de Himmelstor (F). Sem cobre ela diz o que falta e FORJAR não
        // cobra nada; com o minério forja a Katana de Cobre (cobra e dá experiência de ferreiro); Aprimorar +10 sobe a
        // arma do herói a +1 (o +1 não falha) e cobra Ygras.
        [Fact]
        public void ForgeAndEnhanceAtTheAnvil()
        {
            Stock();
            int ore = SmithBook.Ore[0], n0 = Count("Katana de Cobre"), gold0 = S.gold, xp0 = S.smithXp + S.smithLevel * 100000;
            S.mats[ore] = 0;
            OpenAnvil();
            PickCopperKatana();
            Assert.True(g.Shows("Faltam materiais"));
            g.Click("FORJAR");
            g.Frames(60);
            Assert.True(Get<Item>("craftReveal") == null && Count("Katana de Cobre") == n0 && S.gold == gold0, "forjou sem minério");
            Stock();
            g.Click("FORJAR");
            Assert.True(g.Until(() => Get<Item>("craftReveal") != null, 600), "a peça forjada não apareceu");
            Assert.True(g.Shows("Katana de Cobre"));
            g.Frames(30);
            g.Click("PEGAR");
            Assert.Equal(n0 + 1, Count("Katana de Cobre"));
            Assert.True(S.gold < gold0 && S.mats[ore] < 40, "forjar não cobrou");
            Assert.True(S.smithXp + S.smithLevel * 100000 > xp0, "forjar não deu experiência de ferreiro");

            g.Click("Aprimorar +10");
            Item sel = S.FindItem(Get<int>("plusSel"));
            Assert.True(sel != null && sel.plus == 0);
            gold0 = S.gold;
            g.Click("APRIMORAR  +1");
            Assert.True(g.Until(() => !Get<bool>("stationAnim") && sel.plus == 1, 600), "o +1 não saiu");
            Assert.True(S.gold < gold0 && Get<string>("plusMsg").Contains("Sucesso"));
            g.Click("SAIR DA BIGORNA");
            Assert.True(g.Until(() => Get<int>("craftStation") < 0, 120), "a bigorna não fechou");
            Assert.Empty(g.Errors);
        }

        // Esc no meio das marteladas fecha a bigorna: a peça não sai e o minério e as Ygras voltam.
        [Fact]
        public void LeavingTheAnvilMidForgeRefundsTheCost()
        {
            Stock();
            int ore = SmithBook.Ore[0], n0 = Count("Katana de Cobre"), gold0 = S.gold, ore0 = S.mats[ore];
            OpenAnvil();
            PickCopperKatana();
            g.Click("FORJAR");
            Assert.True(Get<bool>("stationAnim") && S.gold < gold0, "forjar não começou");
            g.Key(KeyCode.Escape);
            Assert.True(Get<int>("craftStation") < 0, "Esc não fechou a bigorna");
            g.Frames(240);
            Assert.Equal(n0, Count("Katana de Cobre"));
            Assert.Equal(gold0, S.gold);
            Assert.Equal(ore0, S.mats[ore]);
            Assert.Empty(g.Errors);
        }

        // Aprimorar (3D) na bigorna: um clique no meio da arma cola voxels nela (a contagem sobe) e APRIMORAR os grava na arma.
        [Fact]
        public void WeaponEditorPlacesVoxelsAtTheAnvil()
        {
            Stock();
            OpenAnvil();
            g.Click("Aprimorar (3D)");
            Item wpn = WeaponEditor.item;
            int n0 = wpn.adornCount;
            ClickWeaponView(wpn);
            int n = WeaponEditor.pending.Count;
            Assert.True(n > 0 && g.Shows(n0 + n + " / "), "o clique não colou voxel na arma");
            g.Click("APRIMORAR  (");
            Assert.True(g.Until(() => wpn.adornCount == n0 + n, 600), "APRIMORAR não gravou os voxels");
            Assert.Equal(n0 + n, SmithBook.ParseAdorn(wpn.adorn).Count);
            g.Click("PEGAR");
            g.Click("SAIR DA BIGORNA");
            Assert.True(g.Until(() => Get<int>("craftStation") < 0, 120), "a bigorna não fechou");
            Assert.Empty(g.Errors);
        }

        // Aprimorar (3D): sair da bigorna (Esc) enquanto o martelo bate devolve as Ygras e os materiais e não grava nada.
        [Fact]
        public void LeavingTheAnvilMidStrikeRefundsTheUpgrade()
        {
            Stock();
            OpenAnvil();
            g.Click("Aprimorar (3D)");
            Item wpn = WeaponEditor.item;
            int n0 = wpn.adornCount;
            ClickWeaponView(wpn);
            Assert.True(WeaponEditor.pending.Count > 0, "o clique não colou voxel na arma");
            int gold0 = S.gold; int[] mats0 = (int[])S.mats.Clone();
            g.Click("APRIMORAR  (");
            Assert.True(g.Until(() => Get<bool>("stationAnim"), 60), "o martelo não começou");
            g.Key(KeyCode.Escape);
            Assert.True(g.Until(() => Get<int>("craftStation") < 0 && !Get<bool>("stationAnim"), 120), "a bigorna não fechou");
            g.Frames(30);
            Assert.Equal(n0, wpn.adornCount);
            Assert.Equal(gold0, S.gold);
            Assert.Equal(mats0, S.mats);
            Assert.Empty(g.Errors);
        }

        // Mesa rúnica: criar direto grava a runa com pó de runa; Fundir runas troca a mesa pela fusão.
        [Fact]
        public void EngraveARuneAndOpenTheFusion()
        {
            Stock();
            ToSky();
            int runes0 = S.items.FindAll(it => it.type == ItemType.Rune).Count, dust0 = S.mats[Materials.RuneDust];
            Use("Mesa rúnica");
            Assert.True(g.Until(() => Get<bool>("showRunecraft"), 300), "a mesa rúnica não abriu");
            if (g.Shows("PRIMEIROS PASSOS")) g.Click("Pular");
            g.Click("CRIAR DIRETO");
            Assert.True(g.Until(() => Get<Item>("craftReveal") != null || Get<Item>("runeResult") != null, 600), "a runa não saiu");
            g.Frames(30);
            if (Get<Item>("craftReveal") != null) g.Click("PEGAR");
            Assert.Equal(runes0 + 1, S.items.FindAll(it => it.type == ItemType.Rune).Count);
            Assert.True(S.mats[Materials.RuneDust] < dust0, "a runa não gastou pó de runa");
            g.Click("Fundir runas");
            Assert.True(g.Until(() => Get<bool>("showRuneTable") && g.Shows("FUSÃO DE RUNAS"), 30) && Get<int>("craftStation") < 0, "a fusão não abriu no lugar da mesa");
            g.Click("FECHAR");
            Assert.False(Get<bool>("showRuneTable"));
            Assert.Empty(g.Errors);
        }

        // Alquimista Lira: a poção cobra materiais e Ygras e dá o efeito; sem Ygras a receita só apita.
        [Fact]
        public void BrewAPotionWithTheAlchemist()
        {
            Stock();
            ToSky();
            var rec = Crafting.Alchemy[0];
            Talk("Alquimista Lira");
            int gold0 = S.gold;
            ClickExact(rec.name);
            Assert.Equal(gold0 - rec.gold, S.gold);
            bool has = false; foreach (var b in Get<IList>("buffs")) if (WorldFixture.Get<string>(b, "name") == rec.name) has = true;
            Assert.True(has, "a poção não deu o efeito");
            int keep = S.gold; S.gold = 0;
            g.Click("Alquimista Lira");                                // a fala volta: um clique mostra tudo
            ClickExact(Crafting.Alchemy[1].name);
            Assert.Equal(0, S.gold);
            S.gold = keep;
            BackToPlay();
            Assert.Empty(g.Errors);
        }

        // Visual: compra um chapéu na Chapeleira Mimi (cobra e veste) e muda o gênero no espelho (PRONTO guarda).
        [Fact]
        public void BuyAHatAndChangeTheLook()
        {
            Stock();
            ToSky();
            Talk("Chapeleira Mimi");
            g.Click("Ver os chapéus");
            Assert.True(g.Until(() => Get<bool>("showWardrobe") && g.Shows("CHAPELARIA DA MIMI"), 30), "a chapelaria não abriu");
            var hat = Array.Find(Cosmetics.ShopHats, h => !Cosmetics.IsUnlocked(CosmeticKind.Accessory, h));
            int price = Cosmetics.Find(CosmeticKind.Accessory, hat).price, gold0 = S.gold;
            ClickRowButton(Cosmetics.Name(CosmeticKind.Accessory, hat), price + " Ygras");
            Assert.True(Cosmetics.IsUnlocked(CosmeticKind.Accessory, hat) && S.look.accessory == hat, "o chapéu não foi para a coleção");
            Assert.Equal(gold0 - price, S.gold);
            g.Click("PRONTO");
            Assert.False(Get<bool>("showWardrobe"));

            Use("espelho");
            Assert.True(g.Until(() => Get<bool>("showWardrobe"), 30), "o espelho não abriu o guarda-roupa");
            int gender0 = S.look.gender;
            ClickRowButton("Gênero", ">");
            g.Click("PRONTO");
            Assert.NotEqual(gender0, S.look.gender);
            Assert.Empty(g.Errors);
        }

        // Escreve no chat como o jogador (Enter, texto, Enter).
        void Say(string text)
        {
            Time.FrameStep = 0.1f; g.Frames(4); Time.FrameStep = 1f / 60f;   // Enter logo depois de fechar o chat não reabre
            g.Key(KeyCode.Return);
            Assert.True(Get<bool>("chatOpen"), "Enter não abriu o chat");
            g.Type(text);
            g.Key(KeyCode.Return);
        }

        // Emotes: L abre a roda, F5 faz o emote do atalho; um emote que não é seu (/rir) não roda até o Ator vendê-lo.
        [Fact]
        public void EmoteWheelShortcutsAndTheActorsShop()
        {
            Stock();
            ToSky();
            g.Key(KeyCode.L);
            Assert.True(Get<bool>("emoteWheel"), "L não abriu a roda");
            g.Key(KeyCode.Escape);
            Assert.False(Get<bool>("emoteWheel"), "Esc não fechou a roda");
            g.Key(KeyCode.F5);
            Assert.Equal(S.emoteBar[0], Get<int>("emote"));
            int id = Array.FindIndex(Emotes.All, e => e.price > 0 && e.unlock == null);
            var ed = Emotes.All[id];
            Say("/" + ed.cmd);
            Assert.NotEqual(id, Get<int>("emote"));                 // ainda não é seu
            bool told = false; foreach (var l in Get<IList>("chat")) if (WorldFixture.Get<string>(l, "text").Contains("ainda não tem o emote " + ed.name)) told = true;
            Assert.True(told, "o chat não disse que o emote falta");
            Talk("Ator Benício");
            g.Click("Ver os emotes");
            Assert.True(g.Until(() => Get<bool>("showEmoteShop"), 30), "a loja de emotes não abriu");
            ClickExact(ed.name);
            int gold0 = S.gold;
            g.Click("Comprar  •  ");
            Assert.Contains(id, S.emotes);
            Assert.Equal(gold0 - ed.price, S.gold);
            BackToPlay();
            Say("/" + ed.cmd);
            Assert.Equal(id, Get<int>("emote"));
            Assert.Empty(g.Errors);
        }

        // Pets e montarias: P adota o pet grátis; N recusa abaixo do nível 30; depois compra, equipa e monta.
        [Fact]
        public void AdoptAPetAndRideAMount()
        {
            Stock(gold: 50000);
            ToSky();
            g.Key(KeyCode.P);
            Assert.True(Get<bool>("showCompanions"), "P não abriu os companheiros");
            g.Click("Pets");
            ClickExact(Companions.Pet(0).name);
            if (!S.pets.Contains(0)) g.Click("ADOTAR (grátis)");
            Assert.True(S.pets.Contains(0) && S.pet == 0, "o pet não foi adotado");
            BackToPlay();
            if (S.level < 30)
            {
                g.Key(KeyCode.N);
                Assert.True(!w.player.mounted && Get<float>("mountCastT") < 0f, "N invocou abaixo do nível 30");
                while (S.level < 30) w.player.GainXp(WorldSave.XpToNext(S.level) - S.xp);
                g.Frames(40);                                   // o aviso das montarias só fecha depois de um instante
                ClickExact("Entendi");
                Assert.False(g.Shows("MONTARIAS LIBERADAS"));
            }
            g.Key(KeyCode.P);
            ClickExact("Montarias");
            int mount = -1;
            for (int i = 0; i < Companions.Mounts.Length && mount < 0; i++) if (!Companions.IsFlying(i) && Companions.Mount(i).price > 0) mount = i;
            ClickExact(Companions.Mount(mount).name);
            int gold0 = S.gold;
            g.Click("COMPRAR  •  ");                     // comprar já equipa
            Assert.True(S.gold == gold0 - Companions.Mount(mount).price && S.mount == mount, "a compra da montaria falhou");
            Assert.True(g.Until(() => !w.player.Busy, 120));     // parado, sem golpe em curso
            g.Click("Invocar (N)");
            Assert.False(Get<bool>("showCompanions"));
            Assert.True(g.Until(() => w.player.mounted, 600), "a montaria não veio");
            g.Key(KeyCode.N);
            Assert.True(g.Until(() => !w.player.mounted, 60), "N não desmontou");
            Assert.Empty(g.Errors);
        }

        // Job 18: F1 abre o passe; jogar enche o passe (metade do XP) e "Resgatar tudo" entrega os prêmios.
        [Fact]
        public void SeasonPassFillsAndClaims()
        {
            g.Key(KeyCode.F1);
            Assert.True(Get<bool>("showPass") && g.Shows("Passe de Temporada") && g.Shows("PASSE GRATUITO"), "F1 não abriu o passe");
            BackToPlay();
            int pxp0 = S.passXp, need = (S.passXp / 1000 + 3) * 1000 - S.passXp;
            w.player.GainXp(need * 2 + 2);
            Assert.True(S.passXp >= pxp0 + need, "o XP não encheu o passe");
            g.Key(KeyCode.F1);
            g.Click("Resgatar tudo");
            var free = WorldFixture.Get<Dictionary<int, PassReward>>(w, "passFree");
            var prem = WorldFixture.Get<Dictionary<int, PassReward>>(w, "passPrem");
            for (int l = 1; l <= Mathf.Min(50, S.passXp / 1000); l++)
            {
                if (free.ContainsKey(l)) Assert.Contains(l * 2, S.passClaimed);
                if (prem.ContainsKey(l)) Assert.Contains(l * 2 + 1, S.passClaimed);
            }
            Assert.False(g.Shows("Resgatar tudo"));
            BackToPlay();
            Assert.Empty(g.Errors);
        }

        // Pacote de Fundador: offline a compra é no site e nada fica pago. Do servidor, o provedor de teste não
        // vende e a cobrança PIX fica aguardando; só a confirmação do servidor (chamada do próprio teste) libera.
        [Fact]
        public void FounderPackStaysUnpaidUntilTheServerConfirms()
        {
            g.Key(KeyCode.F1);
            g.Click("Pacote de Fundador");
            Assert.True(g.Shows("PACOTE DE FUNDADOR"));
            int urls = Application.OpenedUrls.Count;
            g.Click("Comprar no site");
            Assert.Equal(urls + 1, Application.OpenedUrls.Count);
            Assert.False(WorldMode.ShopHas("founder"));
            try
            {
                w.OnServerSocial(31, Packet(b => { b.Write("A1"); b.Write("founder"); b.Write("Pacote de Fundador"); b.Write(4990); b.Write("PIX DE TESTE"); b.Write(true); }));
                g.Frames(2);
                Assert.True(Get<object>("shopOrder") == null && g.Shows("A loja abre em breve."), "o provedor de teste vendeu");
                w.OnServerSocial(31, Packet(b => { b.Write("A2"); b.Write("founder"); b.Write("Pacote de Fundador"); b.Write(4990); b.Write("00020126PIXCOPIAECOLA"); b.Write(false); }));
                g.Frames(2);
                Assert.True(g.Shows("PAGAR COM PIX") && g.Shows("Aguardando o pagamento") && !WorldMode.ShopHas("founder"));
                w.OnServerSocial(33, Packet(b => b.Write("founder")));   // a confirmação do pagamento
                g.Frames(2);
                Assert.True(Get<object>("shopOrder") == null && WorldMode.ShopHas("founder") && g.Shows("Você é Fundador"));
            }
            finally
            {
                w.OnServerSocial(32, Packet(b => b.Write((byte)0)));   // o conjunto de itens do servidor volta vazio
            }
            Assert.False(WorldMode.ShopHas("founder"));
            BackToPlay();
            Assert.Empty(g.Errors);
        }

        static BinaryReader Packet(Action<BinaryWriter> write)
        {
            var ms = new MemoryStream(); var bw = new BinaryWriter(ms);
            write(bw); bw.Flush(); ms.Position = 0;
            return new BinaryReader(ms);
        }

        // Missões: J mostra o diário; o Ancião Thalor, na frente da Árvore Mãe, começa a jornada principal.
        [Fact]
        public void QuestLogAndTheMainQuestStart()
        {
            g.Key(KeyCode.J);
            Assert.True(Get<bool>("showQuests") && g.Shows("PRINCIPAL"), "J não abriu as missões");
            BackToPlay();
            if (Get<bool>("inSky"))
            {
                Use("Descer para Drazyg");
                Assert.True(g.Until(() => !Get<bool>("inSky"), 60), "não desceu para Drazyg");
                g.Frames(10);
            }
            Talk("Ancião Thalor");
            g.Click("Iniciar a jornada");
            Assert.Equal(1, S.mainStep);
            g.Frames(5);
            Assert.False(g.Shows("Fale com o Ancião Thalor"), "o rastreador não andou");
            Assert.Empty(g.Errors);
        }

        // Prólogo: o guia do jogo (Esc) tem a história de Draziland e o botão do prólogo, página por página.
        [Fact]
        public void PrologueFromTheGameGuide()
        {
            g.Key(KeyCode.Escape);
            g.Click("GUIA DO JOGO");
            g.Click("A história de Draziland");
            g.Click("Ver o prólogo");
            Assert.True(Get<bool>("showPrologue"), "o prólogo não abriu");
            int pages = 0;
            while (Get<bool>("showPrologue") && pages < 10)
            {
                Time.FrameStep = 0.1f; g.Frames(20); Time.FrameStep = 1f / 60f;     // lendo a página
                int p = Get<int>("prologuePage");
                g.Click(g.Shows("CONTINUAR") ? "CONTINUAR" : "COMEÇAR A JORNADA");
                pages++;
                if (Get<bool>("showPrologue")) Assert.Equal(p + 1, Get<int>("prologuePage"));
            }
            Assert.Equal(5, pages);
            Assert.True(S.loreSeen);
            Assert.Empty(g.Errors);
        }

        // Abertura: a conta de GM (aqui o teste faz o papel do servidor) revê a cinemática pelo painel F8;
        // ela toca até o fim e devolve o herói na frente da Árvore Mãe.
        [Fact]
        public void OpeningCinematicReplaysToTheEnd()
        {
            ToSky();
            WorldNet.IsGM = true;
            try
            {
                g.Key(KeyCode.F8);
                Assert.True(Get<bool>("showDebug"), "F8 não abriu o painel de GM");
                g.Click("Servidor");
                g.Click("Rever a abertura");
                Assert.True(Get<bool>("cutOn") && !Get<bool>("inSky"), "a cinemática não começou");
                Time.FrameStep = 0.05f;                       // os planos andam no máximo 0,05 s por quadro
                Assert.True(g.Until(() => !Get<bool>("cutOn"), 3000), "a cinemática não terminou");
                Time.FrameStep = 1f / 60f;
                g.Frames(60);
                Assert.True(w.player.enabled && S.openDone);
                var p = w.player.transform.position;
                Assert.True(new Vector2(p.x, p.z).magnitude < 60f, "o herói não voltou à Árvore Mãe");
            }
            finally { WorldNet.IsGM = false; Time.FrameStep = 1f / 60f; }
            Assert.Empty(g.Errors);
        }

        // Karaokê: na guitarra do palco, TOCAR começa a música; as notas acertadas (Q W O P) somam pontos e
        // no fim o resultado vai para o ranking do palco.
        [Fact]
        public void KaraokeSongScoresAndRanks()
        {
            ToSky();
            Use("Guitarra 1");
            Assert.True(g.Until(() => g.Shows("DEDOS NERVOSOS") && g.Shows("TOCAR"), 60), "o palco não abriu");
            g.Click("Fácil");
            g.Click("TOCAR");
            Assert.True(Get<bool>("karaPlaying"), "a música não começou");
            var chart = Get<List<KNote>>("karaChart");
            float start = Get<float>("karaStartT");
            KeyCode[] lanes = { KeyCode.Q, KeyCode.W, KeyCode.O, KeyCode.P };
            int played = 0;
            for (int i = 0; i < chart.Count && played < 6; i++)
            {
                if (i > 0 && chart[i].t - chart[i - 1].t < 0.05f) continue;
                // até a nota em passos grandes; o último quadro cai logo antes dela
                while (Time.unscaledTime - start < chart[i].t - 0.01f)
                { Time.FrameStep = Mathf.Clamp(chart[i].t - 0.005f - (Time.unscaledTime - start), 1f / 60f, 0.5f); g.Frames(1); }
                Time.FrameStep = 1f / 60f;
                Event.QueueKey(lanes[chart[i].lane]); g.Frames(1);
                Event.QueueKeyUp(lanes[chart[i].lane]); g.Frames(1);
                played++;
            }
            Assert.True(Get<int>("karaHits") >= 5, "as notas tocadas não contaram: " + Get<int>("karaHits"));
            Time.FrameStep = 1f;                          // o resto da música, só ouvindo
            try { Assert.True(g.Until(() => Get<bool>("karaResults"), 600), "a música não terminou"); }
            finally { Time.FrameStep = 1f / 60f; }
            g.Frames(2);
            int score = Get<int>("karaScore");
            Assert.True(score > 0 && g.Shows("Resultado: " + score + " pontos"), "sem o resultado");
            bool ranked = false;
            foreach (var k in Get<IList>("karaTop")) if (WorldFixture.Get<int>(k, "score") == score) ranked = true;
            Assert.True(ranked, "o resultado não entrou no ranking do palco");
            g.Click("Sair");
            Assert.True(Get<int>("karaSlot") < 0);
            Assert.Empty(g.Errors);
        }

        // Forja voxel a voxel: um clique (sem arrastar) numa célula vazia da grade a pinta com o material escolhido.
        [Fact]
        public void ForgeClickPaintsOneCell()
        {
            WorldFixture.Call(w, "OpenForge");
            g.Frames(2);
            Assert.True(g.Shows("FORJA  ·  crie sua arma voxel a voxel"), "a forja não abriu");
            var grid = Get<int[,]>("forgeGrid");
            int x = 0, z = 19;
            for (int i = 0; i < 7 * 17 && grid[x, z] >= 0; i++) { x = i % 7; z = 19 - i / 7; }
            Assert.True(grid[x, z] < 0, "a grade não tem célula vazia");
            float cs = 36f, gx = Gui.W / 2f - 800f + 330f, gy = 60f + 90f;    // a grade: 7 x 20 células de 36
            Event.QueueClick(new Vector2((gx + (x + 0.5f) * cs) * Gui.Scale, (gy + (19 - z + 0.5f) * cs) * Gui.Scale));
            g.Frames(2);
            Assert.Equal(Get<int>("forgeMat"), grid[x, z]);
            g.Click("FECHAR");
            Assert.False(Get<bool>("showForge"), "a forja não fechou");
            Assert.Empty(g.Errors);
        }
    }
}
