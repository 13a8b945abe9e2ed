/*
 * Handles lumberjack experience, keeps felled trees in step between online players, and defines
 * the main quest chain: its fixed list of steps, the upgrade of old saved progress, and where its
 * givers and hunts sit in the world. Quest progress lives in Save as mainStep (an index into
 * MqSteps), mainState (2 once a goal is met, 1 while a kill goal is still pending) and mainProg
 * (kills so far), and MqCur, MqWants and MqInvolved read it to pick crystal colours and dialogs.
 * The step table and hunt centres are built on first use and kept in static caches. Hunt centres
 * and givers' stalls are both found by snapping points on straight lines between cities onto
 * WorldGen.MainRoad, so they land on a road vertex.
 */
using System;
using System.IO;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>
        /// Adds xp to the lumberjack skill and levels up as many times as the pool allows, capped
        /// at 50. The level is clamped to 1..50 first so an out-of-range saved value cannot start
        /// the loop wrongly, and at 50 the gain is dropped. Example, if LumberXpNeed(3) were 100
        /// and LumberXpNeed(4) were 150: level 3 with 90 xp gaining 200 holds 290, pays 100 to
        /// reach level 4 with 190, then pays 150 to reach level 5 with 40 left.
        /// </summary>
        void GainLumberXp(int xp) {
            Save.lumberLevel = Mathf.Clamp(Save.lumberLevel, 1, 50);
            if (Save.lumberLevel >= 50) return;
            Save.lumberXp += xp;
            if (player != null)
                Fx.Text("+" + xp + " lenhador", player.transform.position + Vector3.up * 2.5f, VoxelFactory.Hex("b0e070"), 0.8f, 1.3f);
            // Each pass pays the current level's cost before raising the level, so leftover xp
            // carries over and one large gain can produce several toasts.
            while (Save.lumberLevel < 50 && Save.lumberXp >= LumberXpNeed(Save.lumberLevel)) {
                Save.lumberXp -= LumberXpNeed(Save.lumberLevel);
                Save.lumberLevel++;
                CraftToast("Lenhador", Save.lumberLevel);
                // The unlock messages test the exact level just reached, and the loop steps one
                // level at a time, so a multi-level jump still announces every unlock it passes.
                if (Save.lumberLevel == WoodReqLevel(25))
                    AddChat("", "Lenhador: agora você pode cortar árvores élficas (Madeira Élfica).", VoxelFactory.Hex("8ad05a"));
                if (Save.lumberLevel == WoodReqLevel(27))
                    AddChat("", "Lenhador: agora você pode cortar árvores de brasa (Madeira Ígnea).", VoxelFactory.Hex("8ad05a"));
            }
            // Xp left over at the cap is discarded so the stored value does not keep growing past
            // the last level.
            if (Save.lumberLevel >= 50) Save.lumberXp = 0;
        }

        // Tells the other players that a tree fell, and which way.
        void ShareTree(int i, Vector3 dir) {
            if (!WorldNet.Online) return;
            using (var ms = new MemoryStream())
            using (var w = new BinaryWriter(ms)) {
                // Message layout: type byte 5, the tree index as a 32-bit int, then the fall
                // direction's x and z as floats, 13 bytes in all; OnTreeChoppedByOther reads the
                // fields after the type byte in this order.
                w.Write((byte)5);
                w.Write(i);
                w.Write(dir.x);
                w.Write(dir.z);
                // Flushes the writer so everything it buffered is in the stream before ToArray
                // copies it out.
                w.Flush();
                WorldNet.I.SendBroadcast(ms.ToArray());
            }
        }

        /// <summary>
        /// Applies a tree fall announced by another player. The direction is optional: the two
        /// floats are read only when at least eight bytes remain, otherwise the tree falls toward
        /// +z.
        /// </summary>
        void OnTreeChoppedByOther(BinaryReader r) {
            int i = r.ReadInt32();
            Vector3 dir = Vector3.forward;
            if (r.BaseStream.Position + 8L <= r.BaseStream.Length) dir = new Vector3(r.ReadSingle(), 0f, r.ReadSingle());
            // Messages arriving before the world generator exists, or naming an index outside this
            // world's lumber tree list, are ignored.
            if (gen == null || i < 0 || i >= gen.lumberTrees.Count) return;
            // A NaN or almost-zero direction cannot be normalized into a usable heading, so it
            // becomes forward; for example (0.05, 0, 0.05) has sqrMagnitude 0.005 and is replaced.
            if (float.IsNaN(dir.x) || float.IsNaN(dir.z) || dir.sqrMagnitude < 0.01f) dir = Vector3.forward;
            dir.Normalize();
            // The saved key offsets the lumber index by LumberBase; a key already present means
            // this fall was applied before, so a repeated message changes nothing.
            int key = gen.LumberBase + i;
            if (Save.choppedTrees.Contains(key)) return;
            Save.choppedTrees.Add(key);
            // The current play time is stored in choppedAt next to the new key.
            Save.choppedAt.Add(Save.playTime);
            // Only a tree whose object exists and is active plays the fall coroutine; otherwise,
            // for an index past lumberObjs, a null entry or a hidden object, just the stump is
            // shown.
            if (i < lumberObjs.Length && lumberObjs[i] != null && lumberObjs[i].activeSelf) {
                StartCoroutine(TreeFall(i, dir, false));
                return;
            }
            ShowStump(i);
        }

        /// <summary>
        /// The chain in order: two Talk steps, Kill steps that name a hunt spot index, a kill count
        /// and a turn-in speech in done, two more Talk steps among them, then a Boat purchase, an
        /// Island exploration and a closing End step, 14 entries in all. Save.mainStep indexes this
        /// array directly, and the migrations below translate older saved indices into it.
        /// </summary>
        static MqStep[] MqSteps {
            get {
                // Built once and stored in the static mqSteps, so every WorldMode instance shares
                // one array.
                MqStep[] s = mqSteps;
                if (s == null) {
                    s = new[] {
                        new MqStep { kind = MqKind.Talk, npc = NpcThalor,
                            title = "O Chamado da Árvore Mãe", goal = "Fale com o Ancião Thalor, na frente da Árvore Mãe", xp = 40, gold = 10,
                            talk = "Você chegou... sozinho, ainda coberto de cinzas. Mais um que a Fratura expulsou das próprias terras.\n\nEu sinto muito pelo que a Fratura levou de você, criança. Quase todos aqui chegaram até a Árvore do mesmo jeito: expulsos de casa, de mãos vazias e com o coração em pedaços. Aqui em <b>Draziland</b>, os que ficam procuram um novo caminho e ajudam quem ainda precisa.\n\nQuando o Rei Fraturado afundou o Mundo Antigo, os poucos que ainda sabiam as <b>magias de proteção ancestrais</b> fugiram para esta terra distante e ergueram <b>Drazyg</b>, a Árvore Mãe, a última esperança de todas as raças. Mas o poder do Rei nunca parou de vazar, e os <b>Fraturados</b> estão voltando.\n\nSe quiser ajudar, suba pelo círculo mágico, aqui na frente da Árvore, até <b>Himmelstor</b>. A <b>Mensageira Lyra</b> espera você ao lado da fonte. Ela vai te mostrar o caminho."},
                        new MqStep { kind = MqKind.Talk, npc = NpcLyra,
                            title = "Himmelstor, a Cidade Sobre a Árvore", goal = "Suba pelo círculo mágico da Árvore e fale com a Mensageira Lyra, ao lado da fonte de Himmelstor", xp = 80, gold = 20,
                            talk = "Então você é o forasteiro que o Ancião Thalor mandou. Seja bem-vindo a Himmelstor.\n\nEu sei o que aconteceu com a sua vila... e com a sua família. Sinto muito, de verdade. Os <b>Fraturados</b>, as corrupções que nascem do poder do <b>Rei Fraturado</b>, não deixam nada para trás. Muitos aqui perderam alguém para eles.\n\nSe quiser entender contra o que lutamos, visite o <b>Memorial da Fratura</b>, ao lado da <b>Torre Celestial</b>, aqui em Himmelstor, e o Muro dos Nomes. Quando estiver pronto, desça pelo círculo mágico e siga a estrada para o <b>oeste</b>: limpe os Prados de Alvor e procure a <b>Patrulheira Bram</b>. Daqui em diante, o caminho é sempre para a frente."},
                        new MqStep { kind = MqKind.Kill, npc = NpcBram, hunt = 0,
                            title = "Primeiros Passos", goal = "Derrote monstros dos Prados de Alvor na estrada para o oeste", count = 20, xp = 600, gold = 120,
                            done = "Você é quem o Ancião mandou? Eu vi você abrindo caminho pelos prados... e vi as cinzas na sua roupa. Mais um que a Fratura expulsou das próprias terras, não é?\n\nA minha patrulha tinha seis. Hoje tem só eu. Os Fraturados vieram pela estrada numa noite sem lua, como sempre fazem. E os bichos daqui andam mais bravos do que nunca: é a Fratura mexendo com eles, mesmo de longe.\n\nNão sei quem você perdeu, mas conheço esse olhar. Vamos fazer eles pagarem. Mais adiante a estrada entra na floresta: limpe o caminho e procure o <b>Batedor Kael</b>, que vigia a estrada lá na frente."},
                        new MqStep { kind = MqKind.Kill, npc = NpcKael, hunt = 1,
                            title = "Estradas Seguras", goal = "Derrote monstros na estrada da floresta, a oeste", count = 20, xp = 1000, gold = 200,
                            done = "Ei, aqui! Você deve ser a ajuda que a Bram prometeu.\n\nPreciso te mostrar uma coisa. Do lado da estrada, onde passava a <b>estrada velha do Reino Antigo</b>, o chão rachou e começou a brilhar roxo. Os velhos chamam isso de <b>Fratura</b>: é o poder do Rei rachando a terra, mesmo tão longe dele. É um <b>ponto de corrupção</b>: os monstros que chegam perto saem de lá <b>Fraturados</b>, maiores e furiosos.\n\nA <b>Fenda da Estrada Velha</b> fica ali perto. Se quiser, vá lá e toque no Coração da Corrupção: é uma <b>missão de campo</b>, para quando você quiser, e vai ter briga. Mas a estrada não pode esperar: siga até a Cidade do Pântano e procure o <b>Guarda Nilo</b>.\n\nAh, e leve isto: o <b>planador</b> que eu uso para vigiar a floresta lá de cima. Pule de um lugar alto e, no ar, aperte U para abrir. Com ele você chega no pântano voando por cima das copas."},
                        new MqStep { kind = MqKind.Kill, npc = NpcNilo, hunt = 2,
                            title = "Lama e Sombras", goal = "Derrote monstros na estrada até a Vila de Lodobrejo, no Pântano", count = 40, xp = 2400, gold = 400,
                            done = "Então foi você que abriu a estrada! Os mercadores já voltaram a passar por ela.\n\nO pântano guarda histórias que eu não sei contar. Procure a <b>Barqueira Inês</b>, na praça da <b>Vila de Lodobrejo</b>, aqui ao lado. A família dela vive em cima da água desde que o brejo engoliu o Reino Antigo."},
                        new MqStep { kind = MqKind.Talk, npc = "Barqueira Inês",
                            title = "O Pântano que Engoliu um Reino", goal = "Fale com a Barqueira Inês, na praça da Vila de Lodobrejo", xp = 900, gold = 150,
                            talk = "Senta aqui, forasteiro. Vou te contar o que a minha avó contava.\n\nAntes do pântano, isto aqui era um vale de pomares do Reino Antigo, a ponta mais distante do Mundo Antigo. Quando o <b>Rei Fraturado</b> se levantou dos mortos, a Fratura correu pela terra como água num cano, até aqui. O vale afundou, os rios apodreceram e o que era pomar virou brejo.\n\nA minha avó perdeu os pais naquela época. Você também perdeu os seus, não foi? Dá para ver nos olhos. Pois então: ao sul daqui, a água borbulha roxa no <b>Charco Violeta</b>, e os barqueiros não passam mais por lá. Se um dia quiser limpar o charco, os nossos agradecem.\n\nOs elfos de <b>Lumenrael</b> pedem ajuda mais a oeste: siga a estrada até o vale e procure a <b>Sentinela Aeris</b>."},
                        new MqStep { kind = MqKind.Kill, npc = NpcAeris, hunt = 3,
                            title = "O Vale dos Elfos", goal = "Derrote monstros na estrada até o vale de Lumenrael", count = 40, xp = 4500, gold = 700,
                            done = "Humano corajoso... a floresta sussurrou o seu nome antes mesmo de você chegar.\n\nNós, Lumerianos, vivemos muito. A minha mestra conheceu <b>Bresten</b> em Magborg, quando ele ainda era um menino magro, de roupa remendada, que lia runas melhor do que todos os mestres. Os outros alunos riam dele. Os mestres tinham medo... menos um, obcecado por mandar no Império pelas sombras, que o pegou como aprendiz e o empurrou para uma arte que dizia ser para o bem da humanidade. Era magia negra: os dois estudavam a imortalidade e o poder absoluto, e o menino nem sabia. Quando descobriram os estudos do mestre, ele culpou o aluno pela arte proibida e fugiu. Aos dezesseis anos, o expulsaram do Império... e o mundo inteiro pagou por isso.\n\nDepois que ele virou o Rei Fraturado, o céu ficou roxo por cem anos. E agora a Fratura acorda nas areias a oeste: no caminho para <b>Aurivantus</b>, a duna se partiu e revelou uma ferida roxa, a <b>Duna Rachada</b>. Se quiser, purifique-a. Mas o seu caminho segue pela estrada: a <b>Guardiã Solenne</b> espera você na entrada de Aurivantus."},
                        new MqStep { kind = MqKind.Kill, npc = NpcSolenne, hunt = 4,
                            title = "Areias Douradas", goal = "Derrote monstros na estrada até Aurivantus", count = 40, xp = 7000, gold = 1000,
                            done = "Bem-vindo a Aurivantus, campeão! As runas do obelisco brilharam quando você se aproximou... elas reconhecem quem luta contra a Fratura.\n\nNós, Primordiais, guardamos o que se sabe de Bresten. Depois de fugir de Magborg, ele cobriu o próprio corpo de <b>escrituras rúnicas</b>, para ter aquele poder nas mãos se precisasse. Preso numa terra em guerra, despertou esse poder e misturou necromancia, invocação e o controle dos elementos. Destruiu a prisão para salvar os inocentes e, por um tempo, foi o herói dos sem-terra. Hoje, essas mesmas escrituras são o que mantém o Rei Fraturado de pé.\n\nErguemos um castelo inteiro no meio do mar, a leste, para conter o mal... e perdemos aquela terra. Hoje ela se chama <b>Reino Corrompido</b>, e nas cinco pontas dela pulsam as <b>Corrupções Ancestrais</b>, as fontes que alimentam o Rei.\n\nUm dia você vai até lá. Por enquanto, siga para os <b>Alpes</b>: a estrada sobe até a Cidade dos Picos. Procure o <b>Montanhês Brok</b> na chegada."},
                        new MqStep { kind = MqKind.Kill, npc = NpcBrok, hunt = 5,
                            title = "A Passagem dos Picos", goal = "Derrote monstros na estrada da montanha até a Cidade dos Picos", count = 40, xp = 11000, gold = 1500,
                            done = "Ha! Você subiu a montanha inteira na base do machado! Gostei de você.\n\nMas não é comigo que você tem que falar. A <b>Caçadora Freya</b>, na <b>Vila de Gelvale</b>, aqui do lado, viu coisas no gelo que nem eu acredito."},
                        new MqStep { kind = MqKind.Talk, npc = "Caçadora Freya",
                            title = "O que o Gelo Guarda", goal = "Fale com a Caçadora Freya, na praça da Vila de Gelvale", xp = 6000, gold = 900,
                            talk = "Feche a porta, o vento entra. Então você é o tal que atravessou o continente inteiro...\n\nO meu povo conta assim: o Rei não nasceu rei. Era um homem doente, dormindo numa tenda, cercado da legião que ele mesmo tinha salvado. Um dos seus o matou à noite, roubou tudo o que era dele e fugiu. E, antes do sol nascer, o morto se levantou. As escrituras gravadas no corpo dele não o deixaram morrer, coisa que nem ele sabia, mas levaram a consciência junto. Só sobrou o ódio.\n\nO gelo dos Alpes guarda os mortos do Reino Antigo, congelados no dia em que a Fratura chegou até aqui. E agora o gelo está <b>rachando por dentro</b>: na Geleira Fendida e no Coração de Gelo Negro brilha uma luz roxa.\n\nIsso pode esperar o seu tempo. Primeiro, desça até o <b>Porto Oeste</b>, no fim do continente. O mar guarda a resposta de para onde corre toda essa corrupção. O <b>Capitão Ivo</b> vai te dar um jeito de cruzar."},
                        new MqStep { kind = MqKind.Kill, npc = NpcIvo, hunt = 6,
                            title = "O Fim da Estrada", goal = "Derrote monstros na estrada até o Porto Oeste", count = 40, xp = 15000, gold = 2200,
                            done = "Então é você que atravessou o continente inteiro? Os marinheiros só falam disso!\n\nAlém deste mar existem ilhas que ninguém explora há anos: vulcões, cristais, piratas... e dizem que a Fratura chegou lá antes de nós. Os mais velhos contam que, muito além das ilhas e do Reino Corrompido, fica o <b>Continente Antigo</b>, onde o Rei Fraturado ainda anda. Nenhum barco voltou de lá.\n\nPara começar, você precisa de um barco. Eu vendo um <b>veleiro</b> e, para quem pode pagar, um <b>galeão</b>."},
                        new MqStep { kind = MqKind.Boat, npc = NpcIvo,
                            title = "Um Barco Para Chamar de Seu", goal = "Compre um veleiro ou um galeão com o Capitão Ivo, no Porto Oeste", xp = 3000, gold = 0,
                            done = "Que belezura de barco! Agora sim você está pronto para o mar.\n\nZarpe e explore uma das ilhas além do horizonte. Use os cais (F) para chamar o barco."},
                        new MqStep { kind = MqKind.Island, npc = NpcIvo,
                            title = "Além do Horizonte", goal = "Navegue e explore uma das ilhas grandes do mar", xp = 8000, gold = 1500 },
                        new MqStep { kind = MqKind.End,
                            title = "A Jornada Continua", goal = "Siga a história nas outras Missões Principais: o norte, o leste e as Ilhas Corrompidas" },
                    };
                    mqSteps = s;
                }
                return s;
            }
        }

        /// <summary>
        /// Converts a version-1 step index to version-2 numbering through MqV2Map; an index past
        /// the map becomes 16 and a negative one is left unchanged. mainVer is raised and the save
        /// written at once, so the early return keeps this from running twice on the same save.
        /// </summary>
        void MqMigrateV2() {
            if (Save == null || Save.mainVer >= 2) return;
            int s = Save.mainStep;
            if (s >= 0 && s < MqV2Map.Length) Save.mainStep = MqV2Map[s];
            else if (s >= MqV2Map.Length) Save.mainStep = 16;
            Save.mainVer = 2;
            WorldSave.Save();
        }

        /// <summary>
        /// Upgrades to version 3, first passing through version 2 when needed so MqV3Map always
        /// receives version-2 indices. Where MqV3WasPurify marks the old step, kill progress resets
        /// to 0 with mainState 1, so the new step starts pending. An index past the map goes to the
        /// last step, and the clamp catches negatives and any map entry beyond the current table.
        /// </summary>
        void MqMigrateV3() {
            if (Save == null || Save.mainVer >= 3) return;
            if (Save.mainVer < 2) MqMigrateV2();
            int s = Save.mainStep;
            if (s >= 0 && s < MqV3Map.Length) {
                Save.mainStep = MqV3Map[s];
                if (MqV3WasPurify[s]) { Save.mainProg = 0; Save.mainState = 1; }
            } else if (s >= MqV3Map.Length) Save.mainStep = MqSteps.Length - 1;
            Save.mainStep = Mathf.Clamp(Save.mainStep, 0, MqSteps.Length - 1);
            Save.mainVer = 3;
            WorldSave.Save();
        }


        /// <summary>
        /// Any out-of-range index yields the final End step, so callers never read past the table;
        /// with the 14 steps shown, mainStep 20 and mainStep -1 both give End.
        /// </summary>
        MqStep MqCur => Save.mainStep < 0 || Save.mainStep >= MqSteps.Length ? MqSteps[MqSteps.Length - 1] : MqSteps[Save.mainStep];

        // Snap a point onto the road network and give the along-route direction.
        static Vector2 RoadSnap(Vector2 p, out Vector2 dir) {
            var road = WorldGen.MainRoad;
            int bi = 0;
            float bd = float.MaxValue;
            // Returns the nearest road vertex, not a projection onto a segment, found by a linear
            // scan comparing squared distances.
            for (int i = 0; i < road.Length; i++) if ((road[i] - p).sqrMagnitude < bd) { bd = (road[i] - p).sqrMagnitude; bi = i; }
            // The direction spans the vertices on either side of the nearest one; at an end it
            // uses the vertex itself and its single neighbour, so bi = 0 gives road[1] - road[0].
            int hi = Mathf.Min(bi + 1, road.Length - 1), lo = Mathf.Max(bi - 1, 0);
            dir = (road[hi] - road[lo]).normalized;
            // A zero direction, as on a one-vertex road where hi and lo are both 0, becomes +x.
            if (dir.sqrMagnitude < 0.5f) dir = Vector2.right;
            return road[bi];
        }
        // A point on a road segment, pushed `side` metres sideways off it.
        static Vector2 RoadAt(Vector2 a, Vector2 b, float f, float side = 0f) {
            // Snaps the lerped point once for its direction and again for its position; both calls
            // get the same point and so the same vertex. (-d.y, d.x) is d turned 90 degrees
            // counterclockwise: for d = (1, 0) and side 4.5 the result moves 4.5 along +y.
            RoadSnap(Vector2.Lerp(a, b, f), out Vector2 d);
            var right = new Vector2(-d.y, d.x);
            return RoadSnap(Vector2.Lerp(a, b, f), out _) + right * side;
        }
        // Quest hunt spots, derived from the network so they always sit on a road.
        static Vector2 MqHuntC(int i) {
            // The seven centres are computed once into the static mqHunts; entry i is the centre
            // for the Kill step whose hunt field is i, and the trees endpoint is the world origin.
            if (mqHunts == null) {
                Vector2 trees = Vector2.zero, swamp = WorldGen.CityPantano, gate = WorldGen.ElfGate, dunes = WorldGen.CityDunas, peaks = WorldGen.CityPicos, port = WorldGen.CityPortoOeste;
                mqHunts = new[] {
                    RoadAt(trees, swamp, 0.16f),  // 0 Primeiros Passos
                    RoadAt(trees, swamp, 0.5f),   // 1 Estradas Seguras
                    RoadAt(trees, swamp, 0.83f),  // 2 Lama e Sombras
                    RoadAt(swamp, gate, 0.5f),    // 3 Vale dos Elfos
                    RoadAt(gate, dunes, 0.5f),    // 4 Areias Douradas
                    RoadAt(dunes, peaks, 0.5f),   // 5 Picos
                    RoadAt(peaks, port, 0.5f),    // 6 Mar Largo
                };
            }
            // Out-of-range indices clamp, so hunt 9 reuses the last centre and -1 the first.
            return mqHunts[Mathf.Clamp(i, 0, mqHunts.Length - 1)];
        }
        // A quest NPC's stall, on the road further along than its hunt spot.
        static void MqRoadSeg(int i, out Vector2 a, out Vector2 b, out float f) {
            // Case i pairs with hunt i on the same city pair but at a larger fraction, so the
            // stall lies further from a than the hunt; hunt 0 sits at 0.16 of trees to swamp and
            // stall 0 at 0.32. There is no port case: index 5 and every higher index share the
            // dunes-to-peaks stall at 0.93.
            Vector2 trees = Vector2.zero, swamp = WorldGen.CityPantano, gate = WorldGen.ElfGate, dunes = WorldGen.CityDunas, peaks = WorldGen.CityPicos;
            switch (i) {
                case 0: a = trees; b = swamp; f = 0.32f; break;
                case 1: a = trees; b = swamp; f = 0.66f; break;
                case 2: a = trees; b = swamp; f = 0.93f; break;
                case 3: a = swamp; b = gate; f = 0.95f; break;
                case 4: a = gate; b = dunes; f = 0.93f; break;
                default: a = dunes; b = peaks; f = 0.93f; break;
            }
        }
        /// <summary>
        /// Stalls sit 4.5 metres off the snapped road vertex, on the counterclockwise side of the
        /// road direction, so givers stand beside the road rather than on it.
        /// </summary>
        public static Vector2 MqRoadNpcSpot(int i) { MqRoadSeg(i, out Vector2 a, out Vector2 b, out float f); return RoadAt(a, b, f, 4.5f); }

        // ----- Main NPCs -----

        bool MqInvolved(string npcName) => MqCur is { kind: not MqKind.End, npc: var n } && n == npcName
                                    && !QuestOff("main") && !MqWants(npcName);
        /// <summary>
        /// Lists eight givers, Thalor through Brok; Ivo, Inês and Freya are absent, so when none of
        /// the earlier checks in NpcCrystalColor match they get ServiceOrange instead of no
        /// crystal.
        /// </summary>
        static bool IsMainQuestNpc(string n) => n == NpcLyra || n == NpcThalor || n == NpcBram || n == NpcKael
                                    || n == NpcNilo || n == NpcAeris || n == NpcSolenne || n == NpcBrok;

        // The crystal colour above a NPC: gold when a quest waits there, grey while
        // one is under way, otherwise the side quest or service colour.
        Color NpcCrystalColor(string name, Color roleCol) {
            // Checks run in priority order: anything waiting (main, chronicle or resumable quest)
            // wins over anything in progress, which wins over Bram's own colour, side quest
            // colours and finally the default.
            if (MqWants(name) || ChronWants(name) || QuestResumeWants(name)) return MainGold;
            // MqInvolved is true only while MqWants is false for the same NPC, so a Talk step
            // never shows grey, and a Kill giver shows grey until mainState reaches 2.
            if (MqInvolved(name) || ChronInvolved(name)) return QuestGrey;
            if (name == NpcBram) return BramCrystal();
            if (SideGiverByName(name, out SideGiver g)) return SideGiverColor(g);
            // Main quest givers with nothing to offer get a clear colour, every other NPC gets the
            // service orange.
            return IsMainQuestNpc(name) ? Color.clear : ServiceOrange;
        }

        // True when this NPC has something for the player now: the current talk
        // step, or a step whose goal is already met.
        bool MqWants(string npcName) => MqCur is { kind: var k, npc: var n } && k != MqKind.End && n == npcName
                                    && !QuestOff("main")
                                    && (k == MqKind.Talk || Save.mainState == 2);

        // Lyra, beside the fountain of Himmelstor.
        void BuildMainQuestSky() {
            // Lyra stands at fixed coordinates with y at 170, rather than being snapped onto a
            // road like the ground givers.
            mqNpcs[NpcLyra] = MakeNpc(NpcLyra, "Missão Principal", new Vector3(-7f, 170f, -13f),
                new CharacterLook { gender = 1, hairStyle = 11, eyeStyle = 3, outfitStyle = 2,
                    hairO = C("f8f4ec"), skinO = C("ffe0c7"), eyeO = C("f4b8d6"), outfitO = C("f8f4ec"), accentO = C("e0b84a"), accessory = 0 },
                () => MqTalkFallback(NpcLyra));
        }
        void BuildMainQuestGround() {
            // Side quests and corruption points are built and the mqRoad and mqClear lists emptied
            // before the realm check, so this part runs in every realm while the givers below are
            // created only when realm is 0.
            BuildSideQuests(); BuildCorruptPoints(); mqRoad.Clear(); mqClear.Clear();
            if (gen == null || gen.realm != 0) return;
            var tTreeDoor = WorldGen.TreeDoor;
            // Thalor stands 5 metres toward -x and 7 toward -z of the tree door, adjusted through
            // NpcStandSpot.
            mqNpcs[NpcThalor] = MakeNpc(NpcThalor, "Missão Principal", RavinePad(new Vector2(tTreeDoor.x - 5f, tTreeDoor.z - 7f)),
                new CharacterLook { hairStyle = 5, eyeStyle = 6, outfitStyle = 2,
                    hairO = C("eef2f6"), skinO = C("d9a57c"), eyeO = C("7affd8"), outfitO = C(""), accentO = C("d9b75a"), accessory = 0 },
                () => MqTalkFallback(NpcThalor));
            Vector2 portoOeste = WorldGen.CityPortoOeste;
            // ri is captured by the local RoadNpc and incremented on each call, so the call order
            // below fixes each stall: Bram 0, Kael 1, Nilo 2, Aeris 3, Solenne 4, Brok 5, matching
            // their hunt indices. Reordering these calls moves givers to other stalls.
            int ri = 0;
            RoadNpc(NpcBram,
                new CharacterLook { gender = 1, hairStyle = 8, eyeStyle = 1, outfitStyle = 4,
                    hairO = C("b8562e"), skinO = C("f0c49a"), eyeO = C("6fd65a"), outfitO = C(""), accentO = C("c8a05a"), accessory = 0 });
            RoadNpc(NpcKael,
                new CharacterLook { hairStyle = 4, eyeStyle = 2, outfitStyle = 4,
                    hairO = C("2b2233"), skinO = C("a86f4c"), eyeO = C(""), outfitO = C("5a4632"), accentO = C("d9433f"), accessory = 0 });
            RoadNpc(NpcNilo,
                new CharacterLook { hairStyle = 2, eyeStyle = 4, outfitStyle = 3,
                    hairO = C(""), skinO = C("c88f62"), eyeO = C("9ad35a"), outfitO = C(""), accentO = C("b0a070"), accessory = 0 });
            RoadNpc(NpcAeris,
                new CharacterLook { gender = 1, hairStyle = 11, eyeStyle = 3, outfitStyle = 2,
                    hairO = C(""), skinO = C(""), eyeO = C(""), outfitO = C(""), accentO = C(""), accessory = 0 });
            RoadNpc(NpcSolenne,
                new CharacterLook { gender = 1, hairStyle = 9, eyeStyle = 3, outfitStyle = 2,
                    hairO = C("f2d27a"), skinO = C("e8c19a"), eyeO = C(""), outfitO = C("f4ead2"), accentO = C("e0b84a"), accessory = 0 });
            RoadNpc(NpcBrok,
                new CharacterLook { hairStyle = 5, eyeStyle = 6, outfitStyle = 4,
                    hairO = C(""), skinO = C("e0b08a"), eyeO = C(""), outfitO = C(""), accentO = C(""), accessory = 0 });
            Dock iv = null;
            // Ivo is created only if a dock named Porto Oeste exists; without one, this method
            // adds no Ivo entry to mqNpcs.
            foreach (var d in gen.docks) if (d != null && d.name == "Porto Oeste") { iv = d; break; }
            if (iv != null) {
                // The stall is placed 4 metres from the dock landing toward the city centre and 3
                // metres to the side; Combat.Flat is applied before normalizing the direction.
                Vector3 dir = Combat.Flat(new Vector3(portoOeste.x, 0f, portoOeste.y) - iv.land).normalized;
                if (dir.sqrMagnitude < 0.5f) dir = Vector3.right;           // guard: the stall is placed toward the city, never on the dock
                // Cross(up, dir) gives a horizontal side vector; for dir = +x it is -z.
                Vector3 perp = Vector3.Cross(Vector3.up, dir);
                Vector3 spot = iv.land + dir * 4f + perp * 3f;
                mqNpcs[NpcIvo] = MakeNpc(NpcIvo, "Barcos", NpcStandSpot(new Vector2(spot.x, spot.z)),
                    new CharacterLook { hairStyle = 4, eyeStyle = 2, outfitStyle = 4,
                        hairO = C(""), skinO = C("b07a52"), eyeO = C(""), outfitO = C(""), accentO = C("d9433f"), accessory = 10 },
                    () => MqTalkFallback(NpcIvo));
            }

            // Local helper that only forwards to NpcStandSpot.
            Vector3 RavinePad(Vector2 p) => NpcStandSpot(p);

            // Each road NPC takes the next stall along the road.
            void RoadNpc(string name, CharacterLook look) {
                // Each lambda captures its own name parameter, so all road givers share
                // MqTalkFallback yet answer as themselves.
                mqNpcs[name] = MakeNpc(name, "Missão Principal", NpcStandSpot(MqRoadNpcSpot(ri++)), look,
                    () => MqTalkFallback(name));
            }
        }

        /// <summary>
        /// Talk callback handed to each main giver through MakeNpc. It gives a reminder of kills
        /// left when the current Kill step belongs to this NPC and its goal is still pending
        /// (mainState 1), otherwise a fixed farewell line.
        /// </summary>
        void MqTalkFallback(string who) {
            dialog = new Dialog { title = who, color = MainGold };
            // A kill step waiting on its giver: the player parked short of the hunt.
            if (MqCur is { kind: MqKind.Kill, npc: var gn } && gn == who && Save.mainState == 1 && !QuestOff("main")) {
                // Kills left are count minus mainProg, floored at zero; count 20 with mainProg 13
                // asks for 7 more, and a mainProg above count shows 0.
                dialog.text = "Você chegou rápido! Mas a estrada atrás de você ainda está cheia de monstros. Derrote mais "
                              + Mathf.Max(0, MqCur.count - Save.mainProg) + " e volte a falar comigo.";
            } else {
                // Kael, Nilo, Ivo and any other name get the generic road line.
                dialog.text = who == NpcLyra ? "Que a luz da fonte guie seus passos, viajante."
                       : who == NpcThalor ? "A Árvore Mãe observa você. Fique forte."
                       : who == NpcBram ? "Os prados estão mais calmos graças a você."
                       : who == NpcAeris ? "Que as folhas de Lumenrael protejam o seu caminho."
                       : who == NpcSolenne ? "O sol de Aurivantus brilha para quem tem coragem."
                       : who == NpcBrok ? "Cuidado com as avalanches, hein!"
                       : "Boa viagem! Mantenha os olhos na estrada.";
            }
            // Every dialog built here ends with one button that closes it.
            dialog.Add("Até mais", Close);
        }
    }
}
