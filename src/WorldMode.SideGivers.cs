/*
 * Builds the world mode's table of quest-giving characters and their quests, then indexes them by
 * name and by quest id. EnsureSide collects the givers in a local list through small helpers. Each
 * helper records one way of placing a giver (a station number, a shrine in a zone, a craft flag,
 * or an offset around a settlement key) and appends the giver to the list. More then extends
 * givers that are already in the list, so every More call has to come after the call that added
 * its target. At the end the list is frozen into sideGivers, sideByName and sqById are cleared and
 * refilled, and each giver and quest receives derived fields: a look seed, a thanks line, a back
 * reference, a key and reward text.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>
        /// Runs at most once per build. The first call does all the work, and later calls leave at
        /// the guard while sideGivers is non-null. sideGivers, sideByName and sqById are only
        /// filled after this has run.
        /// </summary>
        void EnsureSide()
        {
            // Passes the fixed values "Tota", Zone.Meadow and 10 to Kq, together with the caller's
            // id, count, title, intro and a null, and then stores pick in portPick. Port quests
            // built this way differ only in id, count, title, intro and pick. The two ports below
            // use picks 0 and 1.
            SqDef PortQ(string id, int pick, int count, string title, string intro)
            { var k = Kq(id, 10, "Tota", Zone.Meadow, count, title, intro, null); k.portPick = pick; return k; }
            // Repeat calls return here, so the list is never rebuilt over an existing table. PortQ
            // above is only a local function declaration, so nothing has run before this check. If
            // sideGivers is set back to null, the next call rebuilds everything and clears both
            // dictionaries again.
            if (sideGivers != null) return;
            // L keeps givers in insertion order. That order becomes the order of sideGivers and
            // decides which giver More finds first for a given name.
            var L = new List<SideGiver>();
            // Stores the station, appends the giver and returns it. The stations used below run
            // from 0 to 6. Mirela's station 2 matches Wren's shrine fallback, and Teodoro's
            // station 6 matches Bastian's fallback.
            SideGiver At(SideGiver k, int station) { k.station = station; L.Add(k); return k; }
            // Marks the giver as placed at a shrine in zone z, with reference point refP and a
            // fallback station. It does not assign station itself, so that field keeps whatever
            // value Giver produced.
            SideGiver Shrine(SideGiver k, Zone z, Vector2 refP, int fallback)
            { k.atShrine = true; k.shrineZone = z; k.shrineRef = refP; k.fallbackStation = fallback; L.Add(k); return k; }
            // Wraps the single quest in a one-element array and sets the giver-level craft flag.
            // This flag is separate from sq.craft, which is read when the reward text is built. No
            // station, shrine or settlement field is set, and nothing is returned, so a Craft call
            // can't be chained like the other helpers.
            void Craft(string name, string greet, SqDef q)
            { var k = Giver(name, "Missões de ofício", greet, new[] { q }); k.craft = true; L.Add(k); }
            // Colocados espalhados pelos assentamentos.
            SideGiver Place(SideGiver k, string key, float ang, float r) { k.settleKey = key; k.settleAng = ang; k.settleR = r; L.Add(k); return k; }
            // Scans L for the first giver whose name equals who (an exact, case-sensitive string
            // compare), copies its quests into a list, appends qs and stores a new array. The
            // break means only the first match is extended. If no giver has that name, nothing is
            // added and no error is raised. For example, Isolde starts with 2 quests and two later
            // More calls take her to 3 and then 4, with the original order kept.
            void More(string who, SqDef[] qs) { foreach (var k0 in L) if (k0.name == who) { var l0 = new List<SqDef>(k0.quests); l0.AddRange(qs); k0.quests = l0.ToArray(); break; } }
            // Station 1. The first two Kq calls pass an extra closing line that the third omits,
            // and a fourth quest is appended later through More.
            At(Giver("Fazendeira Tilde", "Missões secundárias",
                "Bem-vindo à estação! Daqui os prados parecem calmos, mas as plantações vivem cheias de bicho.", new[] {
                Kq("raiko0", 2, "Tota", Zone.Meadow, 6, "Gosma no Prado",
                    "Os Totas estão comendo as plantações dos Prados de Alvor, logo ao sair da cidade. Elimine 6 deles.",
                    "Os fazendeiros agradecem!"),
                Kq("raiko1", 4, "Javali", Zone.Meadow, 5, "Javalis Furiosos",
                    "Javalis atacam quem passa pelas estradas. Cuidado com a investida deles: esquive para o lado!",
                    "As estradas estão seguras de novo."),
                Kq("sq_tilde_toio", 6, "Toio", Zone.Meadow, 10, "Toios na Horta",
                    "Os Toios cavaram a horta inteira atrás das cenouras. Derrote 10 nos prados antes que acabem com a colheita."),
            }), 1);
            // Station 0. This giver is extended twice by More near the end, the second time with
            // GliderQuest, so she ends up with four quests in total.
            At(Giver("Mercadora Isolde", "Missões secundárias",
                "Mercadorias do mar chegando, e monstros do prado querendo tudo de graça!", new[] {
                Kq("sq_isolde_laco", 8, "Laco", Zone.Meadow, 12, "Lacos Atrevidos",
                    "Os Lacos andam enrolando as cordas das carroças e derrubando as caixas. Derrote 12 deles nos prados."),
                Kq("sq_isolde_gota", 9, "Gota Viva", Zone.Meadow, 12, "Gotas no Cais",
                    "Gotas Vivas escorregam para dentro dos armazéns e estragam a farinha. Derrote 12 nos prados perto do porto."),
            }), 0);
            // Placed by shrine in the Forest with fallback 2. The shrine reference point is
            // whatever RoadAt returns for these arguments, not the Vector2.zero the other shrine
            // givers pass. The two quest arguments PTile and PHay appear in place of the plain
            // numbers used elsewhere.
            Shrine(Giver("Caçadora Wren", "Missões secundárias",
                "Silêncio... a floresta escuta tudo. Se veio ajudar, fale baixo.", new[] {
                Kq("raiko2", PTile, "Lobo Sombrio", Zone.Forest, 6, "Uivos na Floresta",
                    "Lobos sombrios andam em bando na Floresta Ancestral, depois dos prados. Derrote 6.",
                    "Os uivos pararam. Bom trabalho."),
                Kq("raiko3", 12, "Goblin", Zone.Forest, 8, "Acampamento Goblin",
                    "Goblins com lâminas roubadas montaram acampamentos na floresta. Derrote 8.",
                    "Os goblins fugiram para as sombras!"),
                Kq("sq_wren_orc", PHay, "Orc Machadeiro", Zone.Forest, 10, "Orcs na Trilha",
                    "Orcs machadeiros estão derrubando as árvores antigas para fazer barricadas. Derrote 10 na floresta."),
                Kq("sq_wren_spider", 14, "Aranha da Mata", Zone.Forest, 12, "Teias na Mata",
                    "As trilhas estão cobertas de teias. As aranhas da mata pegam quem passa distraído. Derrote 12."),
            }), Zone.Forest, RoadAt(Vector2.zero, WorldGen.CityPantano, NarrIn, 0f), 2);
            // Station 2, with three Swamp quests. PCrystal and PEmber fill the second Kq argument
            // here.
            At(Giver("Curandeira Mirela", "Missões secundárias",
                "Cheiro de esporo e de lama... eu cuido dos doentes da cidade, e eles não param de chegar.", new[] {
                Kq("raiko5", 16, "Cogumelo Venenoso", Zone.Swamp, 6, "Esporos Malditos",
                    "Ao sul, no Pântano Fúngico, cogumelos venenosos espalham esporos. Elimine 6.",
                    "O ar do pântano está mais limpo."),
                Kq("sq_mirela_undead", PCrystal, "Morto-vivo", Zone.Swamp, 12, "Mortos que Andam",
                    "Os mortos-vivos do brejo assustam quem vem buscar remédio. Derrote 12 no Pântano Fúngico."),
                Kq("sq_mirela_eye", PEmber, "Olhudo", Zone.Swamp, 12, "Olhos no Brejo",
                    "Os Olhudos vigiam a estrada e chamam outros monstros. Derrote 12 deles no pântano."),
            }), 2);
            // Station 3. Both of this giver's quests target Zone.Swamp, not a zone of its own.
            At(Giver("Guarda-florestal Elenwë", "Missões secundárias",
                "Lumenrael está em paz, mas a sombra do pântano chega cada vez mais perto do vale.", new[] {
                Kq("sq_elenwe_fairy", PStar, "Fada Sombria", Zone.Swamp, 12, "Fadas Sombrias",
                    "Fadas sombrias enganam os viajantes com luzes falsas e levam todos para o fundo do brejo. Derrote 12."),
                Kq("sq_elenwe_corrupt", 20, "Corrompido", Zone.Swamp, 12, "A Corrupção Avança",
                    "Criaturas tocadas pelo Rei Fraturado saem do pântano. Derrote 12 Corrompidos antes que cheguem ao vale."),
            }), 3);
            // Station 4, with three Desert quests. Only the first one passes a closing line.
            At(Giver("Caravaneiro Haziq", "Missões secundárias",
                "As caravanas param aqui antes de cruzar as dunas. Ultimamente, poucas chegam inteiras.", new[] {
                Kq("raiko4", PFine, "Golem de Areia", Zone.Desert, 3, "Areias Vivas",
                    "No Deserto de Âmbar, golems de areia esmagam as caravanas. Destrua 3. Fique longe quando aparecer o círculo vermelho!",
                    "O deserto respira aliviado."),
                Kq("sq_haziq_scorp", PObsidian, "Escorpião", Zone.Desert, 14, "Ferrões no Caminho",
                    "Escorpiões se escondem embaixo da areia e picam os camelos. Derrote 14 no deserto."),
                Kq("sq_haziq_worm", 24, "Verme da Areia", Zone.Desert, 10, "Vermes da Areia",
                    "Vermes enormes engolem pedaços da estrada. Derrote 10 Vermes da Areia e as caravanas voltam a passar."),
            }), 4);
            // Station 5. Two quest ids carry the prefix sq_ylva_ rather than the giver's name.
            // Only the id strings matter for sq.key and the sqById lookup, so any change to them
            // must keep every id unique.
            At(Giver("Escaladora Inge", "Missões secundárias",
                "Bem-vindo aos Picos! Agasalhe-se: aqui em cima até o vento morde.", new[] {
                Kq("raiko6", PPolished, "Yeti", Zone.Ice, 3, "Fera das Neves",
                    "Nos Picos Gelados, yetis enormes bloqueiam as trilhas. Derrote 3.",
                    "Lendário! Os picos são seus."),
                Kq("sq_ylva_spirit", 25, "Espírito de Gelo", Zone.Ice, 12, "Espíritos do Frio",
                    "Espíritos de gelo congelam as cordas de quem escala. Derrote 12 nos Picos Gelados."),
                Kq("sq_ylva_spider", FounderTitle, "Aranha Glacial", Zone.Ice, 12, "Teias Glaciais",
                    "Aranhas glaciais teceram teias de gelo nas passagens. Derrote 12 antes que fechem o caminho."),
            }), 5);
            // Placed by shrine in the Ruins at Vector2.zero with fallback 6. The last quest is the
            // only one in the table wrapped in BossQ, with a count of 1.
            Shrine(Giver("Arqueólogo Bastian", "Missões secundárias",
                "Cada pedra destas ruínas conta uma história... e quase todas terminam mal.", new[] {
                Kq("raiko7", FounderTitle, "Cavaleiro do Trovão", Zone.Ruins, 4, "Guardiões das Ruínas",
                    "A oeste ficam as Ruínas do Trovão. Cavaleiros amaldiçoados guardam o caminho até o dragão. Derrote 4.",
                    "O caminho para o covil está aberto..."),
                Kq("sq_bastian_sentinel", 27, "Sentinela Rúnica", Zone.Ruins, 10, "Sentinelas Rúnicas",
                    "As sentinelas rúnicas acordaram e atacam qualquer um que chegue perto das inscrições. Derrote 10."),
                Kq("sq_bastian_mimic", 28, "Mímico", Zone.Ruins, 6, "Baús que Mordem",
                    "Metade dos baús destas ruínas tem dentes! Derrote 6 Mímicos para eu poder estudar os de verdade."),
                BossQ(Kq("raiko8", AscMax, "Raijorn, o Dragão do Trovão", Zone.Ruins, 1, "O Dragão do Trovão",
                    "Raijorn, o Dragão do Trovão, desperta no covil das ruínas, no extremo oeste. Esta é a batalha final. Vá preparado!",
                    "Você derrotou Raijorn! Draziland canta seu nome.")),
            }), Zone.Ruins, Vector2.zero, 6);
            // Station 6, the same number Bastian uses as his shrine fallback.
            At(Giver("Marujo Teodoro", "Missões secundárias",
                "Fim do continente, começo do mar! Mas antes de zarpar, tem serviço por aqui.", new[] {
                Kq("sq_teodoro_skel", 29, "Esqueleto Ancestral", Zone.Ruins, 14, "Esqueletos Ancestrais",
                    "Esqueletos antigos saem das ruínas à noite e assustam os marinheiros. Derrote 14 Esqueletos Ancestrais."),
                Kq("sq_teodoro_voraz", AscMax, "Corrompido Voraz", Zone.Ruins, 14, "Corrompidos Vorazes",
                    "Os Corrompidos Vorazes são a pior coisa que já vi. Derrote 14 nas Ruínas do Trovão e eu pago bem."),
            }), 6);
            // This giver and the next three (Ignar, Opala, Vanda) all use Shrine with Vector2.zero
            // and a fallback of -1. They differ from each other only by zone.
            Shrine(Giver("Exploradora Kaia", "Missões secundárias",
                "Ilha nova, mapa novo! Só que a selva não gosta de visitas.", new[] {
                Kq("sq_kaia_plant", 25, "Planta Carnívora", Zone.Jungle, 12, "Selva Faminta",
                    "As plantas carnívoras engoliram duas das minhas mochilas! Derrote 12 na Selva Tropical."),
                Kq("sq_kaia_goblin", 27, "Goblin da Selva", Zone.Jungle, 14, "Goblins da Selva",
                    "Os goblins da selva roubaram minhas bússolas. Derrote 14 e talvez elas apareçam."),
            }), Zone.Jungle, Vector2.zero, -1);
            // Shrine giver in Zone.Volcano with two quests.
            Shrine(Giver("Forjador Ignar", "Missões secundárias",
                "O calor daqui é perfeito para forjar... se os monstros deixassem.", new[] {
                Kq("sq_ignar_sala", 27, "Salamandra", Zone.Volcano, 12, "Salamandras em Fúria",
                    "Salamandras cospem fogo na minha forja. Derrote 12 na Ilha Vulcânica."),
                Kq("sq_ignar_golem", 29, "Golem de Magma", Zone.Volcano, 8, "Corações de Magma",
                    "Golens de magma descem do vulcão derretendo tudo. Derrote 8 deles."),
            }), Zone.Volcano, Vector2.zero, -1);
            // Shrine giver in Zone.Crystal with two quests.
            Shrine(Giver("Vidente Opala", "Missões secundárias",
                "Os cristais me mostraram você chegando. Mostraram também os monstros.", new[] {
                Kq("sq_opala_prism", 29, "Espírito Prismático", Zone.Crystal, 12, "Prismas Rebeldes",
                    "Espíritos prismáticos estão quebrando a luz da ilha. Derrote 12 na Ilha de Cristal."),
                Kq("sq_opala_golem", 31, "Golem de Cristal", Zone.Crystal, 8, "Gigantes de Cristal",
                    "Golens de cristal acordaram e marcham para a costa. Derrote 8 deles."),
            }), Zone.Crystal, Vector2.zero, -1);
            // Quest ids use the prefix sq_nina_ while the giver is named Vanda. Lookups go by id,
            // so these stay consistent as long as they are unique.
            Shrine(Giver("Corsária Vanda", "Missões secundárias",
                "Pirata? Eu? Que nada. Só gosto de chapéus grandes. Precisa de trabalho?", new[] {
                Kq("sq_nina_skel", 31, "Esqueleto Pirata", Zone.Pirate, 15, "Ossos ao Mar",
                    "A tripulação do capitão morto ainda anda pela enseada. Derrote 15 Esqueletos Piratas."),
                Kq("sq_nina_ghost", 33, "Fantasma do Mar", Zone.Pirate, 12, "Fantasmas da Enseada",
                    "Fantasmas do mar assombram as praias à noite. Derrote 12 e a enseada volta a ser nossa."),
                Kq("sq_nina_crab", 34, "Caranguejo Couraçado", Zone.Pirate, 10, "Carapaças de Aço",
                    "Os caranguejos couraçados cortam as âncoras dos barcos. Derrote 10 na Enseada Pirata."),
            }), Zone.Pirate, Vector2.zero, -1);
            // Mestres de ofício: entregas de madeira e de minério.
            Craft("Lenhadora Brígida", "Cheiro de serragem é o melhor perfume que existe!",
                Cq("cq_oak", true, PObsidian, 8, "árvores de Carvalho", "Lenha para a Vila",
                    "O inverno vem aí e a vila precisa de lenha. Corte carvalhos por aqui e eu divido a madeira com você."));
            // In the craft group, the tree quests (oak, palm, pine, dark, elf, ember) pass true as
            // Cq's second argument and the vein quests pass false. Later the reward text chooses
            // "Lenhador" or "Mineração" from sq.wood.
            Craft("Carpinteiro Tavi", "Barco bom começa com tábua boa.",
                Cq("cq_palm", true, FounderTitle, 8, "palmeiras", "Tábuas de Palmeira",
                    "Estou montando um barco e preciso de palmeiras. Corte algumas aqui perto e eu te pago com madeira e Ygras."));
            // Tree quest with a count of 8, like the three before the later elf and ember quests,
            // which use 6.
            Craft("Lenhador Haldor", "Pinho cheiroso, machado afiado. Precisa de mais alguma coisa?",
                Cq("cq_pine", true, PPolished, 8, "árvores de Pinho", "Pinheiros Altos",
                    "Os pinheiros desta encosta são os melhores de Draziland. Corte alguns para a serraria."));
            Craft("Carvoeira Petra", "A madeira sombria queima devagar e esquenta a noite inteira.",
                Cq("cq_dark", true, 24, 8, "árvores Sombrias", "Madeira das Sombras",
                    "Preciso de madeira sombria para o carvão. Corte as árvores escuras daqui e eu te ensino uns truques."));
            Craft("Entalhador Faelan", "Cada galho élfico guarda um pouco de luz.",
                Cq("cq_elf", true, 25, 6, "árvores Élficas", "Galhos de Luz",
                    "Os entalhes de Lumenrael pedem madeira élfica. Corte com cuidado: elas brilham quando caem."));
            Craft("Guardiã Kora", "Cuidado onde pisa: aqui até a lenha está em brasa.",
                Cq("cq_ember", true, 27, 6, "árvores Ígneas", "Lenha que Não Apaga",
                    "As árvores ígneas nunca param de queimar. Corte algumas para as forjas da ilha."));
            // First of the six Craft calls that pass false to Cq. From here on, counts drop from 6
            // down to 4.
            Craft("Mineiro Otelo", "Picareta na mão e cobre no bolso!",
                Cq("cq_copper", false, 12, 6, "veios de Cobre", "Cobre para a Forja",
                    "As forjas estão sem cobre. Minere os veios daqui perto e eu te pago com minério e Ygras."));
            Craft("Mineira Greta", "Ferro bom é ferro bruto. O resto é conversa.",
                Cq("cq_iron", false, PHay, 6, "veios de Ferro", "Ferro Bruto",
                    "Preciso de ferro para as ferraduras da estrada. Minere os veios de ferro desta área."));
            Craft("Prateiro Anselmo", "Prata brilha mais quando é você que tira da pedra.",
                Cq("cq_silver", false, 14, 6, "veios de Prata", "Veios de Prata",
                    "Meus clientes querem joias de prata. Minere os veios daqui e eu divido o lucro."));
            Craft("Mineira Runa", "A lunarita canta quando a picareta acerta.",
                Cq("cq_mithril", false, 15, 5, "veios de Lunarita", "Lunarita Azul",
                    "A lunarita desta região é das boas. Minere alguns veios para mim."));
            Craft("Mestre Dvalin", "Adamantita não é para qualquer picareta.",
                Cq("cq_adamant", false, 16, 5, "veios de Adamantita", "Adamantita Rubra",
                    "Preciso de adamantita para uma encomenda real. Minere os veios vermelhos daqui."));
            // Last craft giver. It has the smallest count in this group (4) and passes PCrystal as
            // the third Cq argument.
            Craft("Astróloga Selene", "As estrelas caíram aqui há muito tempo. Ainda dá para colher.",
                Cq("cq_starite", false, PCrystal, 4, "veios de Estrelita", "Poeira de Estrela",
                    "A estrelita guarda a luz das estrelas caídas. Minere alguns veios para os meus estudos."));
            // Demais vilas.
            Place(Giver("Barqueira Inês", "Missões da vila",
                "Bem-vindo a Lodobrejo! Aqui a gente vive em cima da água desde que o pântano engoliu a velha estrada.", new[] {
                Kq("vl_lodo_1", 15, "Sapo Gigante", Zone.Swamp, 10, "Coaxar sem Fim",
                    "Os Sapos Gigantes cercaram as palafitas e ninguém dorme com esse coaxar. Derrote 10 deles no pântano.",
                    "Enfim silêncio! Hoje Lodobrejo dorme tranquila."),
                Kq("vl_lodo_2", PCrystal, "Bruxo Corrupto", Zone.Swamp, 8, "Feitiço no Lodo",
                    "Bruxos Corruptos andam lançando maldições nas estacas das casas e a madeira apodrece numa noite. Se continuar assim, a vila afunda! Derrote 8.",
                    "As estacas aguentam mais um inverno. Obrigada!"),
                Kq("vl_lodo_3", PStar, "Fada Sombria", Zone.Swamp, 8, "Luzes Enganosas",
                    "Fadas Sombrias acendem luzes falsas à noite e atraem os barqueiros para longe. Derrote 8 e as luzes da vila voltam a ser só as nossas."),
            }), "vila_lodobrejo", -60f, 9f);
            // Place stores a settlement key, an angle and a radius on the giver and appends it.
            // The first giver of each village uses angle -60 and radius 9. Camp givers below use
            // -60 and 5, and the later village givers reuse the same keys at 120. A giver only
            // appears where its settleKey string matches a settlement, so the key spelling must
            // stay in step with the rest of the program.
            Place(Giver("Guardião Kadir", "Missões da vila",
                "Água fresca e sombra, viajante. No Oásis de Miragem ninguém é recusado.", new[] {
                Kq("vl_mira_1", 20, "Escorpião", Zone.Desert, 10, "Ferrões na Areia",
                    "Escorpiões se esconderam nas dunas em volta do oásis e picam as caravanas que chegam. Derrote 10."),
                Kq("vl_mira_2", PObsidian, "Verme da Areia", Zone.Desert, 8, "Tremores nas Dunas",
                    "Vermes da areia estão cavando túneis até a nossa lagoa. Derrote 8 antes que a água suma."),
                Kq("vl_mira_3", 24, "Golem de Areia", Zone.Desert, 6, "Gigantes de Areia",
                    "Golens de areia acordaram com a última tempestade e marcham para o oásis. Derrote 6 deles."),
            }), "vila_miragem", -60f, 9f);
            // Same key-angle-radius pattern as the other villages. Freya is later paired with Olav
            // on vila_gelvale at angle 120.
            Place(Giver("Caçadora Freya", "Missões da vila",
                "Feche a porta, o vento entra! Em Gelvale a gente se aquece com histórias e fogo.", new[] {
                Kq("vl_gelv_1", PObsidian, "Yeti", Zone.Ice, 8, "Pegadas Gigantes",
                    "Os Yetis desceram das geleiras e reviraram o depósito de carne da vila. Derrote 8."),
                Kq("vl_gelv_2", 24, "Aranha Glacial", Zone.Ice, 10, "Teias de Gelo",
                    "Aranhas glaciais teceram teias congeladas na trilha dos lenhadores. Derrote 10."),
                Kq("vl_gelv_3", FounderTitle, "Espírito de Gelo", Zone.Ice, 8, "O Frio que Fala",
                    "Espíritos de gelo sussurram à noite e apagam as lareiras. Derrote 8 e Gelvale volta a ter calor."),
            }), "vila_gelvale", -60f, 9f);
            // Village giver on vila_raizantiga at -60 and 9. Alba is later placed on the same key
            // at 120.
            Place(Giver("Guarda-florestal Elias", "Missões da vila",
                "Raiz Antiga cresceu em volta de uma árvore que já era velha antes de Drazyg. Respeite a mata.", new[] {
                Kq("vl_raiz_1", 10, "Lobo Sombrio", Zone.Forest, 10, "Uivos na Mata",
                    "Uma matilha de Lobos Sombrios ronda a vila desde a lua cheia. Derrote 10 antes que ataquem as crianças."),
                Kq("vl_raiz_2", 12, "Orc Machadeiro", Zone.Forest, 8, "Machados nas Árvores Sagradas",
                    "Orcs machadeiros estão derrubando as árvores sagradas em volta da vila. Derrote 8."),
                Kq("vl_raiz_3", 14, "Xamã Goblin", Zone.Forest, 8, "O Feitiço dos Goblins",
                    "Xamãs goblins amaldiçoaram o poço da vila. Derrote 8 e o feitiço se desfaz."),
            }), "vila_raizantiga", -60f, 9f);
            // Village giver on vila_pedravelha. Gaspar later joins the same key at 120.
            Place(Giver("Arqueóloga Débora", "Missões da vila",
                "Pedravelha foi erguida com as pedras do reino antigo. Cada parede aqui tem mil anos.", new[] {
                Kq("vl_pedra_1", 25, "Esqueleto Ancestral", Zone.Ruins, 10, "Os Antigos Moradores",
                    "Os antigos moradores destas ruínas não descansam: esqueletos ancestrais andam pelas ruas à noite. Derrote 10."),
                Kq("vl_pedra_2", 27, "Diabrete do Trovão", Zone.Ruins, 8, "Faíscas no Telhado",
                    "Diabretes do trovão estão botando fogo nos telhados novos de lona. Derrote 8."),
                Kq("vl_pedra_3", 29, "Sentinela Rúnica", Zone.Ruins, 6, "Sentinelas Despertas",
                    "As sentinelas rúnicas do reino antigo acordaram e acham que nós somos os invasores. Derrote 6."),
            }), "vila_pedravelha", -60f, 9f);
            // Acampamentos temáticos.
            Place(Giver("Lenhador Gustavo", "Missões do acampamento",
                "Machado afiado e fogueira acesa: é o que um acampamento precisa.", new[] {
                Kq("ac_lenh_1", PTile, "Aranha da Mata", Zone.Forest, 8, "Teias no Machado",
                    "Aranhas da mata enchem de teia as árvores que vamos cortar. Derrote 8."),
                Kq("ac_lenh_2", PHay, "Orc Brigão", Zone.Forest, 8, "Orcs na Clareira",
                    "Orcs brigões roubam a nossa lenha à noite. Derrote 8."),
            }), "acamp_lenhadores", -60f, 5f);
            // A camp giver with a single Kq quest. More later adds an Lq quest to this name, so
            // the name string here must match exactly, including the "ç".
            Place(Giver("Caçador Rurik", "Missões do acampamento",
                "Silêncio... a caça ouve tudo.", new[] {
                Kq("ac_cac_1", 10, "Lobo do Bosque", Zone.Forest, 10, "A Matilha",
                    "Uma matilha de lobos do bosque está espantando toda a caça. Derrote 10."),
            }), "acamp_cacador", -60f, 5f);
            Place(Giver("Batedora Yuna", "Missões do acampamento",
                "Daqui a gente vigia as trilhas da floresta. Quer ajudar?", new[] {
                Kq("ac_bat_1", 12, "Goblin", Zone.Forest, 10, "Batedores Goblins",
                    "Batedores goblins estão mapeando as nossas trilhas. Derrote 10."),
                Kq("ac_bat_2", 14, "Esqueleto Guerreiro", Zone.Forest, 8, "Ossos na Trilha",
                    "Esqueletos guerreiros saíram de um túmulo esquecido. Derrote 8."),
            }), "acamp_batedores", -60f, 5f);
            // Camp giver on acamp_nevoa. Both quest arguments here, 16 and PEmber, reuse values
            // from Mirela's Swamp quests.
            Place(Giver("Vigia Corvo", "Missões do acampamento",
                "A névoa esconde coisas. Eu fico de olho.", new[] {
                Kq("ac_nev_1", 16, "Morto-vivo", Zone.Swamp, 8, "Os Que Andam na Névoa",
                    "Mortos-vivos atravessam a névoa em direção ao acampamento. Derrote 8."),
                Kq("ac_nev_2", PEmber, "Corrompido", Zone.Swamp, 8, "Marcas da Corrupção",
                    "Criaturas corrompidas apareceram no pântano. Derrote 8 antes que a corrupção se espalhe."),
            }), "acamp_nevoa", -60f, 5f);
            Place(Giver("Herborista Malva", "Missões do acampamento",
                "Cada erva do pântano cura ou mata. O segredo é saber qual.", new[] {
                Kq("ac_herb_1", 16, "Cogumelo Venenoso", Zone.Swamp, 10, "Esporos Venenosos",
                    "Cogumelos venenosos soltam esporos sobre as minhas ervas. Derrote 10."),
            }), "acamp_herboristas", -60f, 5f);
            // Camp giver on acamp_caravancara. More later appends a third quest to this name.
            Place(Giver("Mercador Zahir", "Missões do acampamento",
                "Caravana boa é caravana que chega. Me ajuda com isso?", new[] {
                Kq("ac_car_1", PFine, "Baro", Zone.Desert, 8, "Ladrões de Carga",
                    "Baros estão roubando a carga das caravanas. Derrote 8."),
                Kq("ac_car_2", PPolished, "Cacto Andante", Zone.Desert, 8, "Espinhos Ambulantes",
                    "Cactos andantes bloqueiam o caminho das caravanas. Derrote 8."),
            }), "acamp_caravancara", -60f, 5f);
            Place(Giver("Escavadora Tuma", "Missões do acampamento",
                "Achamos uma cidade inteira enterrada aqui embaixo!", new[] {
                Kq("ac_esc_1", 24, "Golem de Areia", Zone.Desert, 6, "A Escavação Viva",
                    "Toda vez que cavamos, um golem de areia se levanta. Derrote 6."),
            }), "acamp_escavadores", -60f, 5f);
            Place(Giver("Sentinela Rashid", "Missões do acampamento",
                "A areia aqui é vermelha por um motivo. Fique atento.", new[] {
                Kq("ac_arv_1", PFine, "Escorpião", Zone.Desert, 12, "Areia Vermelha",
                    "Um ninho de escorpiões cresce perto do posto. Derrote 12."),
            }), "acamp_areiavermelha", -60f, 5f);
            // Camp giver with two Ice quests. More later adds a third, giving Bjorn three in
            // total.
            Place(Giver("Guia Bjorn", "Missões do acampamento",
                "Ninguém atravessa estas montanhas sem um guia. Nem os monstros.", new[] {
                Kq("ac_mont_1", PPolished, "Floco de Neve", Zone.Ice, 10, "Nevasca Viva",
                    "Flocos de neve vivos estão soterrando a trilha. Derrote 10."),
                Kq("ac_mont_2", 25, "Yeti", Zone.Ice, 6, "O Rei da Montanha",
                    "Os yetis mais velhos voltaram para a encosta. Derrote 6."),
            }), "acamp_montanheses", -60f, 5f);
            Place(Giver("Exploradora Inga", "Missões do acampamento",
                "Esta geleira se mexe. Dá para ouvir à noite.", new[] {
                Kq("ac_gel_1", 24, "Espírito de Gelo", Zone.Ice, 10, "Vozes na Geleira",
                    "Espíritos de gelo cantam nas fendas e enlouquecem os exploradores. Derrote 10."),
            }), "acamp_geleira", -60f, 5f);
            // Camp giver on acamp_arqueologos. This is the only place besides Bastian where a
            // quest is titled "Baús que Mordem", but the ids differ, so both survive in sqById.
            Place(Giver("Professor Fabrício", "Missões do acampamento",
                "Cuidado onde pisa! Esse caco aí tem dois mil anos.", new[] {
                Kq("ac_arq_1", FounderTitle, "Mímico", Zone.Ruins, 6, "Baús que Mordem",
                    "Metade dos baús das ruínas são mímicos. Derrote 6 antes que mordam um aluno."),
                Kq("ac_arq_2", 27, "Esqueleto Ancestral", Zone.Ruins, 8, "Guardiões do Túmulo",
                    "Esqueletos ancestrais guardam o túmulo que queremos estudar. Derrote 8."),
            }), "acamp_arqueologos", -60f, 5f);
            // Last camp giver, with one quest. More later adds a purification quest.
            Place(Giver("Capitã Helga", "Missões do acampamento",
                "Este posto vigia o caminho do Covil do Dragão. Ninguém passa sem ser visto.", new[] {
                Kq("ac_vig_1", 28, "Corrompido Voraz", Zone.Ruins, 10, "A Vigília",
                    "Corrompidos vorazes atacam o posto toda madrugada. Derrote 10."),
            }), "acamp_vigilia", -60f, 5f);
            // Portos.
            Place(Giver("Comerciante Valéria", "Missões do porto",
                "Bem-vindo ao Porto Leste! Aqui tudo se compra, tudo se vende... e tudo chega pelo mar.", new[] {
                PortQ("pt_leste_1", 0, 10, "Mercadoria Atacada", "{m} estão atacando as carroças que levam a mercadoria do porto. Derrote {n}."),
                PortQ("pt_leste_2", 1, 8, "Rota Livre", "A estrada do porto está cheia de {m}. Derrote {n} e as caravanas voltam a passar."),
            }), "porto_leste", 120f, RWallH);
            // Both port givers use angle 120. Valéria's radius is RWallH while Halvard's is the
            // literal 7. Each gets two PortQ quests with picks 0 and 1. The {m} and {n}
            // placeholders in their intros are left unreplaced here.
            Place(Giver("Jarl Halvard", "Missões do porto",
                "Porto Oeste não teme nem a bruma nem o mar. Mas os monstros da costa... esses cansam.", new[] {
                PortQ("pt_oeste_1", 0, 10, "Bruma Perigosa", "{m} saem da bruma e atacam os pescadores na praia. Derrote {n}."),
                PortQ("pt_oeste_2", 1, 8, "Defesa do Estaleiro", "{m} rondam o estaleiro à noite. Derrote {n} para o galeão ficar pronto em paz."),
            }), "porto_oeste", 120f, 7f);
            // Missões de coleta nas vilas.
            Place(Giver("Pescador Juca", "Missões da vila",
                "Peixe bom é peixe de brejo. Quem disser o contrário nunca comeu um bagre de Lodobrejo.", new[] {
                Lq("vl2_lodo_1", 16, "Sapo Gigante", Zone.Swamp, 8, "Língua de Sapo", 0.5f, "Isca Viva",
                    "Os peixes daqui só mordem isca de língua de sapo gigante. Não me olhe assim! Traga 8 línguas dos Sapos Gigantes do pântano."),
                Lq("vl2_lodo_2", PEmber, "Cogumelo Venenoso", Zone.Swamp, 10, "Esporo Brilhante", NarrIn, "Lanternas de Esporo",
                    "À noite as passarelas ficam escuras e alguém sempre cai na água. Os esporos brilhantes dos Cogumelos Venenosos viram ótimas lanternas. Traga 10."),
                Pq("vl2_lodo_3", PStar, Zone.Swamp, 1, "Água Limpa",
                    "Enquanto houver ponto de corrupção no pântano, a água vai continuar roxa e os peixes vão continuar sumindo. Purifique um ponto de corrupção do Pântano."),
            }), "vila_lodobrejo", 120f, 9f);
            // Second giver on vila_miragem, beside Kadir. Kadir sits at -60 and this one at 120,
            // which are 180 apart at the same radius of 9. The five villages each get one giver at
            // each of these two angles.
            Place(Giver("Aguadeira Zaina", "Missões da vila",
                "Água é ouro no deserto. Aqui no oásis, eu sou a guardiã do ouro.", new[] {
                Lq("vl2_mira_1", PFine, "Escorpião", Zone.Desert, 8, "Ferrão de Escorpião", 0.5f, "Remédio Amargo",
                    "Ferrão de escorpião, moído bem fininho, vira remédio contra picada de escorpião. Ironia, não? Traga 8 ferrões."),
                Lq("vl2_mira_2", PPolished, "Cacto Andante", Zone.Desert, 10, "Polpa de Cacto", 0.55f, "Água das Pedras",
                    "Quando a cisterna baixa, a gente bebe a polpa dos cactos. Os Cactos Andantes têm a melhor (e a mais brava). Traga 10."),
                Pq("vl2_mira_3", 24, Zone.Desert, 1, "A Areia Roxa",
                    "As caravanas contam de areia roxa e sussurros à noite. Purifique um ponto de corrupção do Deserto e o oásis dorme em paz."),
            }), "vila_miragem", 120f, 9f);
            // Mixes Gq, Lq and Pq quests under one giver. The Gq call passes false and PHay, the
            // same pair that Greta's iron-vein Cq quest uses.
            Place(Giver("Ferreiro Olav", "Missões da vila",
                "Bigorna quente, vila segura. Mas meu estoque de ferro acabou.", new[] {
                Gq("vl2_gelv_1", PObsidian, false, PHay, 8, "veios de Ferro", "Ferro para as Ferraduras",
                    "Os cavalos escorregam no gelo sem ferradura nova. Minere 8 veios de Ferro (em qualquer lugar) e eu forjo para a vila inteira."),
                Lq("vl2_gelv_2", 24, "Yeti", Zone.Ice, 6, "Pelego de Yeti", 0.5f, "Casacos para o Inverno",
                    "As crianças da vila precisam de casacos. Nada esquenta mais que pelego de Yeti. Traga 6."),
                Pq("vl2_gelv_3", FounderTitle, Zone.Ice, 1, "O Gelo que Chora",
                    "O gelo dos Alpes está chorando água roxa. Purifique um ponto de corrupção dos Alpes."),
            }), "vila_gelvale", 120f, 9f);
            // Second giver on vila_raizantiga. Its Gq call passes true with PObsidian, matching
            // Brígida's oak Cq quest.
            Place(Giver("Curandeira Alba", "Missões da vila",
                "Respire fundo... a mata cura, se a gente souber pedir.", new[] {
                Lq("vl2_raiz_1", 10, "Aranha da Mata", Zone.Forest, 8, "Seda de Aranha", 0.5f, "Fios para Curativos",
                    "Seda de aranha fecha qualquer corte. As Aranhas da Mata têm a mais forte. Traga 8 novelos."),
                Gq("vl2_raiz_2", PTile, true, PObsidian, 8, "árvores de Carvalho", "Lenha para o Chá",
                    "Meu chá de casca de carvalho cura até mau-humor. Corte 8 árvores de Carvalho (em qualquer lugar) e traga a casca."),
                Lq("vl2_raiz_3", PHay, "Lobo Sombrio", Zone.Forest, 8, "Presa de Lobo", 0.5f, "Amuletos de Presa",
                    "Um amuleto de presa de lobo afasta pesadelos. Desde a corrupção, ninguém aqui dorme direito. Traga 8 presas."),
            }), "vila_raizantiga", 120f, 9f);
            // Last of the second-round village givers, on vila_pedravelha at angle 120.
            Place(Giver("Pedreiro Gaspar", "Missões da vila",
                "Cada pedra de Pedravelha foi de um castelo. Eu só coloco de volta no lugar.", new[] {
                Lq("vl2_pedra_1", FounderTitle, "Sentinela Rúnica", Zone.Ruins, 8, "Pedra Rúnica", 0.5f, "Pedras que Brilham",
                    "As Sentinelas Rúnicas são feitas das melhores pedras do Reino Antigo. Traga 8 Pedras Rúnicas para eu reforçar a muralha."),
                Lq("vl2_pedra_2", 28, "Cavaleiro do Trovão", Zone.Ruins, 6, "Brasão Partido", 0.5f, "Brasões do Reino Antigo",
                    "Os Cavaleiros do Trovão ainda carregam o brasão do reino que juraram proteger. Traga 6 brasões: eles merecem ficar num lugar de honra."),
                Pq("vl2_pedra_3", 29, Zone.Ruins, 1, "Muralhas Limpas",
                    "Não adianta reconstruir se a corrupção continuar brotando do chão. Purifique um ponto de corrupção das Ruínas."),
            }), "vila_pedravelha", 120f, 9f);
            // Acréscimos nos acampamentos temáticos.
            More("Lenhador Gustavo", new[] { Gq("ac_lenh_3", 12, true, PObsidian, 10, "árvores de Carvalho", "Encomenda de Lenha",
                "Um navio inteiro de lenha encomendada pelo Porto Leste! Corte 10 árvores de Carvalho e a gente divide o pagamento." )});
            // Each More call here only works because its target was added above. If one of these
            // names is misspelled, or its giver is removed, the quest is lost without notice.
            More("Caçador Rurik", new[] { Lq("ac_cac_2", PTile, "Lobo do Bosque", Zone.Forest, 8, "Pele de Lobo", 0.5f, "Peles para o Inverno",
                "O inverno vai ser duro. Traga 8 peles dos Lobos do Bosque e ninguém do acampamento passa frio." )});
            // Adds a Pq quest with a count of 1 to Yuna, giving her three quests.
            More("Batedora Yuna", new[] { Pq("ac_bat_3", 14, Zone.Forest, 1, "Olhos na Floresta",
                "Os meus batedores mapearam uma ferida roxa na floresta. Purifique um ponto de corrupção da Floresta." )});
            More("Vigia Corvo", new[] { Lq("ac_nev_3", PEmber, "Olhudo", Zone.Swamp, 6, "Olho de Olhudo", 0.5f, "Olhos que Vigiam",
                "Os Olhudos chamam os outros monstros quando nos veem. Traga 6 olhos e eu uso para vigiar a névoa no lugar deles." )});
            // Lq here passes NarrIn where most Lq calls pass 0.5f or 0.55f, as Juca's second quest
            // also does.
            More("Herborista Malva", new[] { Lq("ac_herb_2", PCrystal, "Fada Sombria", Zone.Swamp, 8, "Pó de Fada", NarrIn, "Pó Brilhante",
                "O pó das Fadas Sombrias, misturado com as minhas ervas, vira um tônico excelente. Traga 8 punhados." )});
            More("Mercador Zahir", new[] { Lq("ac_car_3", PObsidian, "Baro", Zone.Desert, 8, "Carga Roubada", 0.55f, "A Carga de Volta",
                "Os Baros esconderam a nossa carga nas dunas. Derrote-os e recupere 8 caixas." )});
            // Adds a Gq quest with false and PHay to Tuma, the same pairing as Olav's iron quest.
            More("Escavadora Tuma", new[] { Gq("ac_esc_2", PPolished, false, PHay, 8, "veios de Ferro", "Picaretas Novas",
                "Quebramos todas as picaretas na pedra da cidade enterrada. Minere 8 veios de Ferro para fazermos novas." )});
            More("Sentinela Rashid", new[] { Pq("ac_arv_2", PPolished, Zone.Desert, 1, "O Brilho na Duna",
                "Do alto do posto eu vejo um brilho roxo nas dunas toda noite. Purifique um ponto de corrupção do Deserto." )});
            More("Guia Bjorn", new[] { Lq("ac_mont_3", 25, "Aranha Glacial", Zone.Ice, 8, "Seda Glacial", 0.5f, "Cordas de Seda",
                "Corda de seda glacial não congela nem arrebenta. Traga 8 novelos das Aranhas Glaciais." )});
            More("Exploradora Inga", new[] { Lq("ac_gel_2", 25, "Floco de Neve", Zone.Ice, 10, "Cristal de Neve", 0.5f, "Amostras de Gelo",
                "Quero estudar os cristais que os Flocos de Neve vivos carregam. Traga 10 amostras." )});
            More("Professor Fabrício", new[] { Lq("ac_arq_3", 27, "Sentinela Rúnica", Zone.Ruins, 6, "Núcleo Rúnico", 0.5f, "Núcleos para Estudo",
                "O núcleo de uma Sentinela Rúnica guarda as ordens que ela recebeu há mil anos. Traga 6 e eu leio todas." )});
            More("Capitã Helga", new[] { Pq("ac_vig_2", 29, Zone.Ruins, 1, "Fogo na Ruína",
                "Enquanto houver um ponto de corrupção nas Ruínas, os corrompidos não param de vir. Purifique um." )});
            // Port givers are extended the same way as camp givers. Valéria's third quest is a
            // tree-cutting Gq call.
            More("Comerciante Valéria", new[] { Gq("pt_leste_3", 9, true, PObsidian, 8, "árvores de Carvalho", "Caixotes para o Cais",
                "Faltam caixotes para embarcar a mercadoria. Corte 8 árvores de Carvalho e eu pago bem pela madeira." )});
            More("Jarl Halvard", new[] { Gq("pt_oeste_3", 24, true, PPolished, 10, "árvores de Pinho", "Mastros Novos",
                "O galeão do estaleiro precisa de mastros novos. Corte 10 árvores de Pinho." )});
            // Tilde, added with At at the top, is also reachable through More. Her fourth quest
            // passes a trailing null to Lq that the other Lq calls don't pass.
            More("Fazendeira Tilde", new[] { Lq("sq_tilde_4", 5, "Javali", Zone.Meadow, 6, "Couro de Javali", 0.5f, "Couro para Arreios",
                "Os arreios dos bois arrebentaram. Couro de Javali é o mais resistente que tem. Traga 6.", null)});
            // First of two More calls for Isolde. Because this runs before the next call, the
            // glider quest becomes her last quest.
            More("Mercadora Isolde", new[] { Gq("sq_isolde_3", 7, true, PObsidian, 6, "árvores de Carvalho", "Caixas de Madeira",
                "Preciso de caixas novas para as mercadorias. Corte 6 árvores de Carvalho." )});
            // The id comes from GliderQuest rather than a literal, and the loop below compares
            // against the same constant to add the glider to the reward text.
            More("Mercadora Isolde", new[] { Gq(GliderQuest, 10, true, PObsidian, 6, "árvores de Carvalho", "O Planador de Lona",
                "Um amigo inventor costurou um planador de lona: com ele, quem pula de um lugar alto desce devagar e vai longe! "
                + "Só falta a armação. Corte 6 árvores de Carvalho e o planador é seu." )});
            // Freezes the list into the array that the early-return guard checks. Every More call
            // has to run before this line, or its additions are not included.
            sideGivers = L.ToArray();
            // Clears old entries so that a rebuild after sideGivers is reset doesn't leave stale
            // givers or quests in the lookups.
            sqById.Clear(); sideByName.Clear();
            // Walks givers in insertion order. Quests added through More are already in each
            // giver's quests array at this point.
            foreach (var g in sideGivers)
            {
                // The seed comes only from the name's characters. It starts at PCrystal and, for
                // each char, multiplies by 31 and adds the char code. For a two-letter name "AB"
                // that is (PCrystal*31 + 65)*31 + 66, so the same name always yields the same
                // seed, and the seed changes if the name is edited.
                int hs = PCrystal; foreach (char cc in g.name) hs = hs * 31 + cc;
                // Every giver gets this same thanks line, replacing any earlier value.
                g.lookSeed = hs; g.thanks = "Graças a você, esta região está bem mais segura. Obrigado por tudo!";
                // Uses the indexer, so a repeated name overwrites the earlier entry instead of
                // throwing. More, by contrast, picks the first giver with that name.
                sideByName[g.name] = g;
                // Each quest is finished here after all givers exist, so the back reference below
                // points at the final giver object.
                foreach (var sq in g.quests)
                {
                    // The key is the id with a "sq:" prefix, so raiko0 becomes "sq:raiko0". Ids
                    // must be unique for these keys to be unique.
                    sq.giver = g; sq.key = "sq:" + sq.id;
                    // Quests that are craft but not gather get a craft summary. All others get XP
                    // and gold only. For example, with craftXp 40, wood true, matN 5, bonusN 1 and
                    // gold 30, the text is "40 XP de Lenhador, 5x " + Names[mat] + ", 1x " +
                    // Names[bonusMat] + " e 30 Ygras". With xp 120 and gold 50 it is "120 XP e 50
                    // Ygras". mat and bonusMat must be valid indices into Materials.Names.
                    sq.rewardText = sq.craft && !sq.gather ? sq.craftXp + " XP de " + (sq.wood ? "Lenhador" : "Mineração") + ", " + sq.matN + "x " + Materials.Names[sq.mat] + ", " + sq.bonusN + "x " + Materials.Names[sq.bonusMat] + " e " + sq.gold + " Ygras" : sq.xp + " XP e " + sq.gold + " Ygras";
                    // Only the quest whose id equals GliderQuest gets this suffix, appended after
                    // the standard text, as in "... Ygras e o Planador".
                    if (sq.id == GliderQuest) sq.rewardText += " e o Planador";
                    // The indexer overwrites on a repeated id, so the later quest wins in the
                    // lookup, although both objects have already had their giver and key set.
                    sqById[sq.id] = sq;
                }
            }
        }
    }
}
