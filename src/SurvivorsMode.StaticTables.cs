/*
 * Holds the static data tables for the survivors game mode: two character rosters (classic and
 * Bag), items, auto weapons, runes, crystals, stats, maps, difficulties, HUD pixel icons, colours
 * and network message tags. Most tables are groups of parallel arrays, where index i in each array
 * of a group describes the same entry, so adding, removing or reordering an entry means changing
 * every array in that group together. The plain tables get their values from field initializers.
 * The Bag colour, rune, crystal, character and item tables are assigned in the static constructor,
 * which the runtime runs once, after those initializers and before any static member is first
 * used. The stored lambdas (character looks, item models and forge effect texts) run only when
 * other code invokes them.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public partial class SurvivorsMode : MonoBehaviour
    {
        /// <summary>
        /// Runs once, after every static field initializer of the class, and before any static
        /// member of SurvivorsMode is first touched or an instance is created. Because the class
        /// has an explicit static constructor, that timing is exact rather than lazy at the
        /// runtime's choice. It fills the Bag fields that are declared further down without
        /// initializers. An exception thrown here or in any initializer surfaces as a
        /// TypeInitializationException, and the whole class stays unusable for the rest of the run.
        /// </summary>
        static SurvivorsMode()
        {
            // Eight colours, one per auto weapon slot, index-aligned with BagAutoNames and
            // BagAutoDesc, just as ClassicAutoColors pairs with the classic names. Every Color
            // built from three channels gets alpha 1.
            BagAutoColors = new Color[] { new Color(0.95f, 0.45f, 0.40f), new Color(0.75f, UltPerHit, 0.45f), new Color(1f, 0.30f, 0.25f), new Color(0.85f, 0.88f, 0.95f), new Color(1f, 0.45f, 0.80f), new Color(1f, 0.85f, 0.30f), new Color(0.45f, 0.90f, 0.45f), new Color(0.40f, 0.75f, 1f) };
            // Five-colour palette. It is a different array from Confetti declared below, whose
            // values differ slightly, so editing one leaves the other unchanged.
            Confetti5 = new Color[] { new Color(1f, 0.35f, 0.50f), new Color(1f, 0.85f, 0.25f), new Color(0.35f, 0.85f, 1f), new Color(0.50f, 1f, 0.45f), new Color(0.80f, 0.50f, 1f) };
            // Eight rune names, index-aligned with BagRuneEffects: entry i of one array goes with
            // entry i of the other.
            BagRuneNames = new string[] { "Mandinga", "Pimenta Malagueta", "Picolé de Limão", "Tomada 220V", "Meia Suada", "Chá da Vó", "Boleto Vencido", "Ventilador Turbo" };
            // Same length as BagRuneNames, but slot 0 holds an empty string, so only slots 1 to 7
            // carry an effect sentence.
            BagRuneEffects = new string[] { "", "arde tanto que o monstro sai pegando fogo", "congela a testa do monstro e deixa ele lento", "dá choque e o raio pula em outro monstro", "o chulé envenena o monstro", "um golinho e você se cura um pouco", "a cobrança chega e você rouba vida do monstro", "o vento empurra o monstro para longe" };
            // Eight crystal names that line up by position with ClassicCrystalNames and
            // CrystalColors. All of these arrays, like crystalIcons, have exactly eight slots.
            BagCrystalNames = new string[] { "Repetida", "Professor", "Marombeiro", "Na Mosca", "Trevo de 4 Folhas", "Cafezinho", "Vampiro de Novela", "Ímã de Geladeira" };
            // Eight characters. Their weapon values run 100 to 107 and their costume values 1 to 8
            // in list order, so each one has its own weapon and costume number. Entries with
            // unlock 0 carry no unlockText. The texts link unlock 1, 2 and 4 to winning the first,
            // second and third map in BagMapNames, and unlock 3 to 1,000 kills. The hp, dmg,
            // speed, taken, cdr and area fields are multipliers near 1: Bartolo's hp of 1.15
            // matches the +15% in his passive text. The regen field is a fraction per second, so
            // Chef Miau's 0.003 is 0.3%. Each make lambda builds a new CharacterLook every time it
            // is called.
            BagChars = new SurvivorsCharacter[] {
                new SurvivorsCharacter{ id = "bag_padeiro", name = "Bartolo, o Padeiro Furioso", origin = "Padaria do Bairro  •  forno a lenha desde 1987", weapon = 100, unlock = 0, color = Hx("f2f0e8"), desc = "Acordou às 4 da manhã, a massa não cresceu e agora tem monstro na porta da padaria. Bate com o rolo e não aceita fiado.", passiveName = "Pão de Cada Dia", passiveDesc = "A cada 20 monstros derrotados sai um pãozinho quente que cura. +15% de vida.", hp = 1.15f, dmg = 1f, speed = 0.97f,
                    make = () => new CharacterLook { race = 0, gender = 0, hairStyle = 4, eyeStyle = 0, outfitStyle = 0, accessory = 0, costume = 1, hairO = Hx(""), skinO = Hx("dca878"), eyeO = Hx(""), outfitO = Hx("f4f2ea"), accentO = Hx("e8b060"), bodyHeight = -1, bodyBuild = 1 } },
                new SurvivorsCharacter{ id = "bag_vo", name = "Vó Zuleica, a Ninja do Tricô", origin = "Rua das Flores, 42  •  faixa preta em crochê", weapon = 101, unlock = 0, color = Hx("ff8ac8"), desc = "Oitenta e sete anos, dois netos, um gato e quarenta anos de treino secreto. Atira agulhas de tricô e nunca, nunca erra.", passiveName = "Reflexo de Vó", passiveDesc = "+15% de chance de esquivar de qualquer golpe. +6% de velocidade.", hp = 0.88f, dmg = 1.02f, speed = 1.06f,
                    make = () => new CharacterLook { race = 0, gender = 1, hairStyle = 5, eyeStyle = 3, outfitStyle = 0, accessory = 0, costume = 2, hairO = Hx("dcdce4"), skinO = Hx("e4b290"), eyeO = Hx(""), outfitO = Hx("a88ad8"), accentO = Hx("ff8ac8"), bodyHeight = -2, bodyBuild = -1 } },
                new SurvivorsCharacter{ id = "bag_pombo", name = "Gérson, o Pombo de Capacete", origin = "Praça da Matriz  •  pedreiro nas horas vagas", weapon = 102, unlock = 0, color = Hx("9aa0b4"), desc = "Dono da praça, fiscal de obra e campeão de corrida atrás de milho. Atira migalhas que perseguem os monstros sozinhas.", passiveName = "Presentinho", passiveDesc = "+12% de velocidade. Correndo, deixa um presentinho no chão de vez em quando: quem pisar fica lento.", hp = FluidMove, dmg = 1f, speed = 1.12f,
                    make = () => new CharacterLook { race = 0, gender = 0, hairStyle = 52, eyeStyle = 0, outfitStyle = 0, accessory = 0, costume = 3, hairO = Hx(""), skinO = Hx("bcb4a8"), eyeO = Hx(""), outfitO = Hx(""), accentO = Hx("5e6678"), bodyHeight = -1, bodyBuild = 0 } },
                new SurvivorsCharacter{ id = "bag_latinha", name = "Sir Latinha", origin = "Ordem da Lata Reciclada  •  cavaleiro de 350 ml", weapon = 103, unlock = 0, color = Hx("c8ccd6"), desc = "Cavaleiro feito de latinha amassada. Cada pancada que leva deixa ele mais bravo. Atira a tampa de panela como bumerangue.", passiveName = "Amassado mas Firme", passiveDesc = "Cada golpe recebido soma +3% de dano por 6 s (até +30%). -10% de dano recebido.", hp = 1.12f, dmg = 1f, speed = 0.96f, taken = 0.9f,
                    make = () => new CharacterLook { race = 0, gender = 0, hairStyle = 52, eyeStyle = 0, outfitStyle = 7, accessory = 0, costume = 4, hairO = Hx(""), skinO = Hx(""), eyeO = Hx("5ad8ff"), outfitO = Hx(""), accentO = Hx("e84848"), bodyHeight = 0, bodyBuild = 1 } },
                new SurvivorsCharacter{ id = "bag_estagiario", name = "Tavinho, o Estagiário de Magia", origin = "Academia Arcana  •  3º semestre (trancou 2)", weapon = 104, unlock = 1, color = Hx("9a8aff"), unlockText = "Vença o Bosque do Churrasco", desc = "Estagiário não remunerado da Academia Arcana. Nunca sabe qual feitiço vai sair, mas sempre sai alguma coisa.", passiveName = "Hora Extra", passiveDesc = "15% de chance de cada feitiço sair dobrado e 5% de sair um pato explosivo. -10% de recarga.", hp = 0.88f, dmg = 1.05f, speed = 1f, cdr = 0.90f, area = PulseDelay,
                    make = () => new CharacterLook { race = 0, gender = 0, hairStyle = 10, eyeStyle = 1, outfitStyle = 3, accessory = 0, costume = 5, hairO = Hx(""), skinO = Hx(""), eyeO = Hx(""), outfitO = Hx(""), accentO = Hx("ffe04a"), bodyHeight = 0, bodyBuild = -2 } },
                new SurvivorsCharacter{ id = "bag_goblin", name = "Brutus, o Goblin Marombeiro", origin = "Academia Caverna Fit  •  treina 7 dias por semana", weapon = 105, unlock = 2, color = Hx("7aff6a"), unlockText = "Vença Copacabana", desc = "Saiu da caverna, entrou na academia e nunca mais pulou o treino de perna. Bate com halteres e o chão treme.", passiveName = "Foco no Treino", passiveDesc = "Parado, o dano sobe até +30% (3% por meio segundo). Andando, o foco cai. +20% de vida.", hp = 1.20f, dmg = 1.03f, speed = 0.95f,
                    make = () => new CharacterLook { race = 0, gender = 0, hairStyle = 3, eyeStyle = 0, outfitStyle = 24, accessory = 0, costume = 6, hairO = Hx(""), skinO = Hx("6ab84a"), eyeO = Hx(""), outfitO = Hx("e84848"), accentO = Hx(""), bodyHeight = -1, bodyBuild = 2 } },
                new SurvivorsCharacter{ id = "bag_slime", name = "Kiko, o Slime Influencer", origin = "@kikoslime  •  3 milhões de seguidores gosmentos", weapon = 106, unlock = 3, color = Hx("6affd8"), unlockText = "Derrote 1.000 monstros", desc = "Faz live até no meio da horda. O flash da selfie atordoa os monstros e os fãs aparecem para ajudar.", passiveName = "Engajamento", passiveDesc = "A cada 15 monstros derrotados chega um fã (até 4) que pula nos monstros por 25 s. +8% de área.", hp = 0.95f, dmg = 1f, speed = 1.03f, area = 1.08f,
                    make = () => new CharacterLook { race = 0, gender = 0, hairStyle = 52, eyeStyle = 0, outfitStyle = 6, accessory = 0, costume = 7, hairO = Hx(""), skinO = Hx(""), eyeO = Hx("14101c"), outfitO = Hx(""), accentO = Hx(""), bodyHeight = -1, bodyBuild = 0 } },
                new SurvivorsCharacter{ id = "bag_gato", name = "Chef Miau", origin = "Bistrô Sete Vidas  •  uma estrela no guia (do bairro)", weapon = 107, unlock = 4, color = Hx("ffd45c"), unlockText = "Vença o Desertão do Outlet", desc = "Chef de cozinha, gato e perfeccionista. Não admite monstro mal passado. Bate com a frigideira e cozinha no meio da luta.", passiveName = "Sete Vidas Gourmet", passiveDesc = "A cada 18 monstros derrotados prepara um petisco (cura 7%). Regenera 0,3% da vida por segundo.", hp = 1.02f, dmg = 1f, speed = 1.02f, regen = 0.003f,
                    make = () => new CharacterLook { race = 0, gender = 0, hairStyle = 52, eyeStyle = 0, outfitStyle = 0, accessory = 0, costume = 8, hairO = Hx("f0a050"), skinO = Hx("f0a050"), eyeO = Hx("8aff6a"), outfitO = Hx("f4f2ea"), accentO = Hx("e84848"), bodyHeight = -1, bodyBuild = 0 } } };
            // Thirty item definitions. Each call passes a display name, a description, a hex
            // colour string, a lambda over t that calls BagProps helpers or IB and IR, and a final
            // flag. Only the last two entries pass true, and they are also the only descriptions
            // starting with LENDÁRIO. The model lambdas are stored here, not executed, so they
            // only run when other code hands them a t. Some items reuse a BagProps helper and add
            // a call, as Chinelo da Mãe does with Slipper.
            BagItems = new BagItemDef[] {
                new BagItemDef("Geladeira de Bolso", "Monstros perto de você ficam lentos (o raio cresce a cada pilha).", "bfeaff", t => BagProps.MiniFridge(t, UltPerHit), false),
                new BagItemDef("Chinelo Teleguiado", "Um chinelo voa sozinho atrás do monstro mais perto (mais pilhas: mais rápido e mais forte).", "2a6ae8", t => BagProps.Slipper(t), false),
                new BagItemDef("Pato de Borracha", "Seus golpes podem soltar um QUACK que atordoa os monstros em volta.", "ffd21a", t => BagProps.Duck(t, 0.9f), false),
                new BagItemDef("Ventilador de Mesa", "A cada 4 s um ventão empurra os monstros para longe.", "8ad0ff", t => { IB(t, new Vector3(0, -0.30f, 0), new Vector3(0.3f, 0.06f, 0.24f), "e8ecf2"); IB(t, new Vector3(0, -0.12f, 0), new Vector3(0.05f, 0.34f, 0.05f), "c8ccd6"); IB(t, new Vector3(0, 0.10f, 0), new Vector3(0.44f, 0.44f, 0.06f), "c8ccd6"); for (int b = 0; b < 3; b++) IR(t, new Vector3(0, 0.10f, 0.04f), new Vector3(0.12f, 0.36f, AuraMovePerTier), "6ac8ff", new Vector3(0, 0, b * 60)); IB(t, new Vector3(0, 0.10f, 0.06f), new Vector3(0.07f, 0.07f, AuraDmgPerTier), "4a4e58"); }, false),
                new BagItemDef("Controle Remoto sem Pilha", "-5% de recarga em tudo. (Ninguém sabe como funciona sem pilha.)", "3a3a44", t => { IB(t, Vector3.zero, new Vector3(0.18f, 0.5f, 0.07f), "2a2a32"); IB(t, new Vector3(0, 0.18f, 0.04f), new Vector3(0.06f, 0.06f, 0.01f), "e84848", true); for (int c = 0; c < 6; c++) IB(t, new Vector3(-0.04f + (c % 2) * 0.08f, 0.06f - (c / 2) * 0.08f, 0.04f), new Vector3(0.05f, 0.04f, 0.01f), "c8ccd6"); IB(t, new Vector3(0, -0.20f, -0.04f), new Vector3(0.14f, 0.08f, 0.01f), "6a6a7a"); }, false),
                new BagItemDef("Panela de Pressão de Estimação", "A cada 8 s ela pula num grupo de monstros e explode (e volta inteira).", "ff6a3a", t => { IB(t, Vector3.zero, new Vector3(0.5f, 0.4f, 0.5f), "c8ccd6"); IB(t, new Vector3(0, 0.22f, 0), new Vector3(0.46f, 0.05f, 0.46f), "8e96a6"); IB(t, new Vector3(0, 0.30f, 0), new Vector3(0.08f, 0.1f, 0.08f), "2a2a32"); IB(t, new Vector3(0, 0.38f, 0), new Vector3(0.05f, 0.05f, 0.05f), "ff6a3a", true); }, false),
                new BagItemDef("Abacaxi de Estimação", "Um abacaxi gira em volta de você machucando quem encostar.", "f0b828", t => BagProps.Pineapple(t, 0.7f), false),
                new BagItemDef("Guarda-Chuva Invertido", "+4% de chance de esquivar (a chuva cai para cima).", "e84848", t => { IB(t, new Vector3(0, 0.05f, 0), new Vector3(0.04f, UltPerHit, 0.04f), "4a3a2a"); for (int d = 0; d < 6; d++) IR(t, new Vector3(Mathf.Sin(d * 1.047f) * 0.16f, 0.36f, Mathf.Cos(d * 1.047f) * 0.16f), new Vector3(0.18f, AuraDmgPerTier, 0.30f), d % 2 == 0 ? "e84848" : "f4f4f0", new Vector3(30, d * 60, 0)); }, false),
                new BagItemDef("Sanduíche de 3 Andares", "+15% de vida máxima.", "f0c27a", t => { string[] lay = { "d89a4a", "6ac84a", "e84848", "ffd21a", "c88a5a", "6ac84a", "d89a4a" }; for (int b = 0; b < lay.Length; b++) IB(t, new Vector3(0, -0.24f + b * 0.08f, 0), new Vector3(0.46f - (b % 2) * 0.04f, 0.07f, 0.40f), lay[b]); IB(t, new Vector3(0, 0.36f, 0), new Vector3(AuraDmgPerTier, 0.18f, AuraDmgPerTier), "e8c48a"); IB(t, new Vector3(0, 0.46f, 0), new Vector3(0.06f, 0.05f, 0.06f), "e84848"); }, false),
                new BagItemDef("Óculos Escuros Estilosos", "+5% de chance de crítico. Muito estilo.", "2a3a5a", t => { IB(t, Vector3.zero, new Vector3(UltPerHit, 0.06f, 0.04f), "1a1a22"); foreach (int s in new int[] { -1, 1 }) { IB(t, new Vector3(s * 0.16f, -0.06f, 0), new Vector3(0.22f, 0.16f, 0.04f), "1a1a22"); IB(t, new Vector3(s * 0.16f, -0.06f, AuraMovePerTier), new Vector3(0.18f, 0.12f, 0.01f), "2a3a5a", true); } IB(t, new Vector3(-0.2f, -0.03f, AuraDmgPerTier), new Vector3(0.05f, AuraMovePerTier, 0.005f), "ffffff", true); }, false),
                new BagItemDef("Ímã de Geladeira", "+20% de alcance para pegar experiência e itens.", "ff6a4a", t => { IB(t, Vector3.zero, new Vector3(0.36f, 0.26f, 0.08f), "ff6a4a"); IB(t, new Vector3(0, 0, 0.045f), new Vector3(0.24f, 0.16f, 0.01f), "ffd21a"); IB(t, new Vector3(0, -0.02f, 0.05f), new Vector3(0.12f, 0.04f, 0.01f), "2a6ae8"); }, false),
                new BagItemDef("Lâmpada que Pisca", "A cada 5 s ela pisca forte e deixa os monstros em volta tontos.", "fff4a8", t => { IB(t, new Vector3(0, 0.10f, 0), new Vector3(0.30f, 0.34f, 0.30f), "fff4a8", true); IB(t, new Vector3(0, -0.12f, 0), new Vector3(0.18f, 0.12f, 0.18f), "c8ccd6"); IB(t, new Vector3(0, -0.22f, 0), new Vector3(0.10f, 0.06f, 0.10f), "8e96a6"); }, false),
                new BagItemDef("Boné ao Contrário", "+6% de velocidade. Aba para trás é mais aerodinâmico.", "ff4a8a", t => { IB(t, Vector3.zero, new Vector3(0.4f, 0.2f, 0.4f), "ff4a8a"); IB(t, new Vector3(0, -0.08f, -0.30f), new Vector3(0.32f, 0.04f, 0.24f), "c83a6a"); IB(t, new Vector3(0, 0.11f, 0), new Vector3(0.05f, AuraDmgPerTier, 0.05f), "ffffff"); }, false),
                new BagItemDef("Pão Francês Duro", "+8% de dano. Amanhecido, mas firme.", "d99a4a", t => BagProps.Baguette(t, 0.5f), false),
                new BagItemDef("Despertador", "+7% de velocidade de ataque. TRIIIM!", "e84848", t => { IB(t, Vector3.zero, new Vector3(0.4f, 0.4f, 0.16f), "e84848"); IB(t, new Vector3(0, 0, 0.085f), new Vector3(0.3f, 0.3f, 0.01f), "f4f4f0"); IB(t, new Vector3(0, 0.04f, 0.09f), new Vector3(AuraMovePerTier, 0.1f, 0.01f), "1a1a22"); IB(t, new Vector3(AuraDmgPerTier, 0, 0.09f), new Vector3(0.08f, AuraMovePerTier, 0.01f), "1a1a22"); foreach (int s in new int[] { -1, 1 }) IB(t, new Vector3(s * 0.14f, 0.26f, 0), new Vector3(0.14f, 0.08f, 0.14f), "ffd21a"); }, false),
                new BagItemDef("Bexiga de Hélio", "+10% de experiência. Você fica até mais leve.", "ff6aa8", t => { IB(t, new Vector3(0, 0.20f, 0), new Vector3(0.34f, 0.42f, 0.34f), "ff6aa8"); IB(t, new Vector3(-0.08f, 0.30f, 0.17f), new Vector3(0.06f, 0.1f, 0.01f), "ffffff", true); IB(t, new Vector3(0, -0.02f, 0), new Vector3(0.06f, 0.05f, 0.06f), "c83a7a"); IB(t, new Vector3(0, -0.24f, 0), new Vector3(0.015f, 0.4f, 0.015f), "f4f4f0"); }, false),
                new BagItemDef("Sabonete", "+5% de chance de esquivar: os golpes escorregam.", "8affe0", t => { IB(t, Vector3.zero, new Vector3(0.4f, 0.16f, 0.26f), "8affe0"); IB(t, new Vector3(0, 0.09f, 0), new Vector3(0.3f, AuraMovePerTier, 0.18f), "c8fff0"); for (int h = 0; h < 3; h++) IB(t, new Vector3(-0.1f + h * 0.1f, 0.20f + (h % 2) * 0.06f, 0), Vector3.one * 0.07f, "e8f8ff", true); }, false),
                new BagItemDef("Cadeira de Praia", "Parado, você recupera 1% da vida por segundo (relaxa!).", "4ac8ff", t => { IR(t, new Vector3(0, 0, 0.05f), new Vector3(0.36f, 0.04f, 0.30f), "4ac8ff", new Vector3(-15, 0, 0)); IR(t, new Vector3(0, 0.18f, -0.14f), new Vector3(0.36f, 0.36f, 0.04f), "4ac8ff", new Vector3(-20, 0, 0)); for (int i = 0; i < 3; i++) IR(t, new Vector3(0, 0.18f, -0.12f), new Vector3(0.36f, 0.04f, 0.045f), "ffffff", new Vector3(-20, 0, 0)); foreach (int s in new int[] { -1, 1 }) { IB(t, new Vector3(s * 0.17f, -0.12f, 0.12f), new Vector3(AuraDmgPerTier, 0.24f, AuraDmgPerTier), "c8ccd6"); IB(t, new Vector3(s * 0.17f, -0.12f, -0.1f), new Vector3(AuraDmgPerTier, 0.24f, AuraDmgPerTier), "c8ccd6"); } }, false),
                new BagItemDef("Fita Isolante", "-6% de dano recebido. Conserta tudo.", "2a2a32", t => { IB(t, Vector3.zero, new Vector3(0.4f, 0.4f, 0.12f), "2a2a32"); IR(t, Vector3.zero, new Vector3(0.38f, 0.38f, 0.12f), "1a1a22", new Vector3(0, 0, 45)); IB(t, Vector3.zero, new Vector3(0.18f, 0.18f, 0.13f), "e8e0c8"); IB(t, new Vector3(0.24f, -0.12f, 0), new Vector3(0.14f, 0.05f, 0.10f), "2a2a32"); }, false),
                new BagItemDef("Moeda da Sorte Lascada", "+12% de dano crítico. Falta um pedacinho, mas dá sorte.", "ffd34d", t => { IB(t, Vector3.zero, new Vector3(0.4f, 0.4f, 0.06f), "ffd34d"); IR(t, Vector3.zero, new Vector3(0.38f, 0.38f, 0.06f), "f0b828", new Vector3(0, 0, 45)); IB(t, new Vector3(0, 0, 0.035f), new Vector3(0.16f, 0.16f, 0.01f), "fff0a0", true); IB(t, new Vector3(0.2f, 0.18f, 0), new Vector3(0.1f, 0.1f, 0.08f), "1a1a22"); }, false),
                new BagItemDef("Tamagochi Faminto", "A cada 25 monstros derrotados ele come e você ganha +1% de dano para sempre (até +20% por pilha).", "b86aff", t => { IB(t, Vector3.zero, new Vector3(0.34f, 0.4f, 0.12f), "b86aff"); IB(t, new Vector3(0, 0.04f, 0.065f), new Vector3(0.22f, 0.18f, 0.01f), "c8f0a8", true); IB(t, new Vector3(0, 0.04f, 0.07f), new Vector3(0.08f, 0.08f, 0.005f), "2a3a2a"); for (int j = -1; j <= 1; j++) IB(t, new Vector3(j * 0.08f, -0.12f, 0.065f), new Vector3(0.05f, 0.05f, 0.01f), "ffd21a"); }, false),
                new BagItemDef("Panfleto de Promoção", "+1% de roubo de vida. LEVE 3, PAGUE 2!", "ffe04a", t => { IB(t, Vector3.zero, new Vector3(0.36f, 0.48f, AuraMovePerTier), "ffe04a"); IB(t, new Vector3(0, 0.14f, 0.015f), new Vector3(0.30f, 0.1f, 0.005f), "e84848"); IB(t, new Vector3(0, -0.04f, 0.015f), new Vector3(0.14f, 0.14f, 0.005f), "e84848"); IB(t, new Vector3(0, -0.18f, 0.015f), new Vector3(0.26f, 0.04f, 0.005f), "2a2a32"); }, false),
                new BagItemDef("Planta Carnívora", "Uma plantinha te segue e morde os monstros perto.", "4ac85a", t => { IB(t, new Vector3(0, -0.22f, 0), new Vector3(0.3f, 0.2f, 0.3f), "c8583a"); IB(t, new Vector3(0, -0.04f, 0), new Vector3(0.05f, 0.24f, 0.05f), "3aa84a"); IB(t, new Vector3(0, 0.16f, 0.04f), new Vector3(0.30f, 0.12f, 0.24f), "e84848"); IB(t, new Vector3(0, 0.26f, AuraMovePerTier), new Vector3(0.3f, 0.1f, 0.24f), "e84848"); for (int k = -1; k <= 1; k++) IB(t, new Vector3(k * 0.08f, 0.21f, 0.15f), new Vector3(0.04f, 0.05f, AuraMovePerTier), "ffffff"); }, false),
                new BagItemDef("Liquidificador", "A cada 6 s lâminas giram em volta de você por um tempinho.", "c8ccd6", t => { IB(t, new Vector3(0, -0.24f, 0), new Vector3(0.32f, 0.16f, 0.32f), "3a3a44"); IB(t, new Vector3(0, 0.06f, 0), new Vector3(0.28f, 0.44f, 0.28f), "bfeaff", true); IB(t, new Vector3(0, 0.30f, 0), new Vector3(0.30f, 0.06f, 0.30f), "2a2a32"); IB(t, new Vector3(0, -0.04f, 0), new Vector3(0.22f, AuraMovePerTier, 0.04f), "e8ecf2"); IB(t, new Vector3(0, AuraMovePerTier, 0), new Vector3(0.22f, 0.12f, 0.22f), "ff8a6a"); }, false),
                new BagItemDef("Rodinho", "Deixa chão molhado por onde passa: os monstros escorregam e ficam lentos.", "6ac8ff", t => { IB(t, new Vector3(0, 0.10f, 0), new Vector3(0.04f, 0.7f, 0.04f), "e8c48a"); IB(t, new Vector3(0, -0.26f, 0), new Vector3(0.44f, 0.06f, 0.08f), "2a6ae8"); IB(t, new Vector3(0, -0.30f, 0), new Vector3(0.44f, AuraDmgPerTier, 0.04f), "1a1a22"); }, false),
                new BagItemDef("Chaveiro de Lembrancinha", "+5% de área. \"Estive na praia e lembrei de você\".", "4ac8ff", t => { IB(t, new Vector3(0, 0.22f, 0), new Vector3(0.12f, 0.12f, AuraDmgPerTier), "c8ccd6"); IB(t, new Vector3(0, -0.02f, 0), new Vector3(0.30f, 0.30f, 0.06f), "4ac8ff"); IB(t, new Vector3(0, -0.06f, 0.035f), new Vector3(0.22f, 0.10f, 0.01f), "f4d08a"); IB(t, new Vector3(0.05f, 0.04f, 0.035f), new Vector3(0.08f, 0.08f, 0.01f), "ffd21a", true); }, false),
                new BagItemDef("Boia de Patinho", "+10% de vida e regenera 0,2% da vida por segundo.", "ffd21a", t => { IB(t, Vector3.zero, new Vector3(0.56f, 0.14f, 0.56f), "ffd21a"); IB(t, Vector3.zero, new Vector3(0.26f, 0.16f, 0.26f), "1a1a22"); IB(t, new Vector3(0, 0.12f, 0.24f), new Vector3(0.16f, 0.16f, 0.14f), "ffd21a"); IB(t, new Vector3(0, 0.10f, 0.33f), new Vector3(0.08f, 0.04f, 0.06f), "ff8a1a"); }, false),
                new BagItemDef("Bigode Falso", "+3% de crítico e +8% de dano crítico. Ninguém te reconhece.", "3a2418", t => { IB(t, Vector3.zero, new Vector3(0.36f, 0.08f, 0.05f), "3a2418"); foreach (int s in new int[] { -1, 1 }) IR(t, new Vector3(s * 0.22f, AuraDmgPerTier, 0), new Vector3(0.14f, 0.07f, 0.05f), "3a2418", new Vector3(0, 0, s * 28)); }, false),
                new BagItemDef("Chinelo da Mãe", "LENDÁRIO: a cada 7 s um chinelo GIGANTE cai do céu no monstro mais forte perto. Ninguém escapa.", "ffd34d", t => { BagProps.Slipper(t); IB(t, new Vector3(0, 0.12f, -0.2f), new Vector3(0.08f, 0.08f, 0.08f), "ffd34d", true); }, true),
                new BagItemDef("Geladeira Duplex", "LENDÁRIO: a cada 7 s solta uma rajada de gelo em volta que congela tudo. +10% de vida.", "8ae0ff", t => { BagProps.MiniFridge(t, 0.9f); IB(t, new Vector3(0, 0.55f, 0), new Vector3(0.3f, 0.06f, 0.3f), "8ae0ff", true); }, true),
            };
        }

        /// <summary>
        /// Five flat entries with no weights, so adding or removing a line only changes the array
        /// length.
        /// </summary>
        static readonly string[] ItemLines = { "Opa, um presente!", "Isso serve pra quê?", "Vou guardar no bolso.", "Que coisa linda!", "Tá valendo!" };

        /// <summary>
        /// Phase value for each Bag map. This array shares its index with BagMapNames, BagMapIcons,
        /// BagMapColors, BagMapTraits, BagPools and BagPoolExtra. All seven arrays hold five
        /// entries and must keep the same length and order. The values come from 0, 1 and 3, the
        /// same set MapPhase0 uses for the classic maps.
        /// </summary>
        static readonly int[] BagMapPhase = { 0, 1, 1, 3, 0 };
        /// <summary>
        /// Names of the five Bag maps. The unlock texts in BagChars quote the first three word for
        /// word.
        /// </summary>
        static readonly string[] BagMapNames = { "Bosque do Churrasco", "Copacabana", "Desertão do Outlet", "Geladeira do Mundo", "Cozinha dos Gigantes" };
        /// <summary>
        /// Each icon id here is also a key in HudArt below, so a rename has to happen in both
        /// places for the two to keep matching.
        /// </summary>
        static readonly string[] BagMapIcons = { "grill", "beach", "bag", "fridge", "pot" };
        /// <summary>
        /// One tint per map, in BagMapNames order.
        /// </summary>
        static readonly Color[] BagMapColors = { new Color(1f, 0.55f, 0.30f), new Color(0.35f, 0.88f, 1f), new Color(1f, 0.45f, 0.80f), new Color(UltPerHit, 0.90f, 1f), new Color(1f, 0.85f, 0.35f) };
        /// <summary>
        /// Three description lines for each map, kept in the same order as BagMapNames.
        /// </summary>
        static readonly string[][] BagMapTraits = {
            new[] { "Churrasqueiras abandonadas e cadeiras de plástico", "Isopores, espetos e uma linguiça perdida", "Do domingo de sol à fumaça da noite" },
            new[] { "Calçadão de ondas, areia branca e mar", "Quiosques, guarda-sóis e o morro ao fundo", "Do sol a pino ao pôr do sol e à noite iluminada" },
            new[] { "Dunas cheias de carrinhos de mercado", "Placas de liquidação e provadores perdidos", "Calor, promoção e muito caos" },
            new[] { "Montanhas de gelo e potes de sorvete", "Cubos de gelo gigantes e ímãs de geladeira", "Picolés despencam do céu: cuidado!" },
            new[] { "Chão de azulejo e talheres gigantes", "Panelas e pratos do tamanho de casas", "Migalhas, açúcar e muita fome" }
        };
        /// <summary>
        /// Monster name pool for each map, holding 8, 9, 7, 7 and 8 names. A name can appear in
        /// several pools; Cadeira de Plástico Raivosa is in the first two. Every name used here or
        /// in BagPoolExtra is also a MobLines key, so spelling and accents must match exactly.
        /// </summary>
        static readonly string[][] BagPools = {
            new[] { "Cogumelo de Pantufa", "Meia Perdida", "Cadeira de Plástico Raivosa", "Galinha-Bomba", "Espantalho Dançarino", "Coxinha Fujona", "Capivara Marrenta", "Pipoca Saltitante" },
            new[] { "Isopor Bravo", "Guarda-Chuva Bravo", "Pato de Borracha Gigante", "Sorvete Derretendo", "Cadeira de Plástico Raivosa", "Coxinha Fujona", "Pastel de Feira Voador", "Abacaxi Armado", "Pombo da Praça" },
            new[] { "Carrinho de Mercado Desgovernado", "Caixa de Papelão", "Meia Perdida", "Torradeira Possuída", "Tijolo de Bigode", "Lhama Cuspideira", "Abacaxi Armado" },
            new[] { "Sorvete Derretendo", "Repolho Ninja", "Nuvem de Mau Humor", "Pato de Borracha Gigante", "Isopor Bravo", "Fantasma de Lençol", "Panela de Pressão" },
            new[] { "Torradeira Possuída", "Panela de Pressão", "Repolho Ninja", "Coxinha Fujona", "Pastel de Feira Voador", "Pipoca Saltitante", "Galinha-Bomba", "Caixa de Papelão" }
        };
        /// <summary>
        /// Two extra names per map, all MobLines keys. Saci Redemoinho appears for both the first
        /// and the fourth map.
        /// </summary>
        static readonly string[][] BagPoolExtra = {
            new[] { "Saci Redemoinho", "Nuvem de Mau Humor" },
            new[] { "Lhama Cuspideira", "Capivara Marrenta" },
            new[] { "Fantasma de Lençol", "Galinha-Bomba" },
            new[] { "Saci Redemoinho", "Cogumelo de Pantufa" },
            new[] { "Tijolo de Bigode", "Cadeira de Plástico Raivosa" }
        };
        /// <summary>
        /// Three speech lines per monster name. The dictionary uses the default string comparer,
        /// which is ordinal and case-sensitive, so a lookup name must match character for
        /// character. Besides every pool name, it has four keys that appear in no pool: Rei Pombo
        /// Gordo, Geladeira Ancestral, Máquina de Lavar Centrifugadora and Torre de Pratos Sujos. A
        /// duplicate key in this collection initializer makes Add throw while the type initializes.
        /// </summary>
        static readonly Dictionary<string, string[]> MobLines = new Dictionary<string, string[]> {
            { "Cogumelo de Pantufa", new[] { "Tô de pantufa, respeita!", "Shhh, hora da soneca.", "Fungo, mas não fungo." } },
            { "Torradeira Possuída", new[] { "PLIM! Torrada no capricho!", "Queimei mais uma...", "220 VOLTS DE RAIVA!" } },
            { "Caixa de Papelão", new[] { "FRÁGIL! Cuidado!", "Este lado para cima!", "Sou só uma caixa..." } },
            { "Pato de Borracha Gigante", new[] { "QUACK!", "Quack quack!", "Banho? Agora?!" } },
            { "Meia Perdida", new[] { "Cadê meu par?!", "Fui pra máquina e nunca voltei!", "Tô furada, mas tô viva!" } },
            { "Sorvete Derretendo", new[] { "Ai, tô derretendo!", "Faz um calor...", "Casquinha crocante, coração gelado." } },
            { "Cadeira de Plástico Raivosa", new[] { "Senta aqui, se tiver coragem!", "Aguento até 100 kg!", "Churrasco é comigo!" } },
            { "Galinha-Bomba", new[] { "Có-có-CABUM!", "Cocoricó... tic-tac!", "Pó-pó-pó-pó!" } },
            { "Carrinho de Mercado Desgovernado", new[] { "Corredor 5, saindo da frente!", "Rodinha torta, coração reto!", "PROMOÇÃO!!" } },
            { "Nuvem de Mau Humor", new[] { "Hoje não.", "Vai chover na sua horta!", "Hmpf." } },
            { "Espantalho Dançarino", new[] { "Dança comigo!", "Xô, passarinho!", "Um, dois, três, rodopio!" } },
            { "Panela de Pressão", new[] { "Psssssss...", "Tô no ponto!", "Não abre não!" } },
            { "Fantasma de Lençol", new[] { "Buuu!", "Lavei e encolhi.", "Cadê meu outro chinelo?" } },
            { "Lhama Cuspideira", new[] { "Ptui!", "Não me olha assim.", "Drama? Eu?" } },
            { "Repolho Ninja", new[] { "Hai-yah!", "Folha por folha!", "Sou mais rápido que salada." } },
            { "Tijolo de Bigode", new[] { "Sou de obra!", "Bigode de respeito!", "Tô firme igual parede." } },
            { "Guarda-Chuva Bravo", new[] { "Abri dentro de casa: azar seu!", "Vai chover, hein!", "Sombra só pra mim!" } },
            { "Abacaxi Armado", new[] { "Descasca aí, se for capaz!", "Sou do verão!", "Água no rosto!" } },
            { "Coxinha Fujona", new[] { "Não me come!", "Sou de frango, não de briga!", "Socorroooo!" } },
            { "Pastel de Feira Voador", new[] { "Olha o pastel!", "De queijo ou de carne?", "Saindo quentinho!" } },
            { "Capivara Marrenta", new[] { "...", "Relaxa, vai ser rapidinho.", "Só tô de boa. Batendo." } },
            { "Saci Redemoinho", new[] { "Hehehe!", "Cadê meu gorro? Tá aqui!", "Rodopiooo!" } },
            { "Isopor Bravo", new[] { "Gelado é o meu coração!", "Olha a latinha!", "Ninguém mexe no meu gelo!" } },
            { "Pipoca Saltitante", new[] { "POC!", "Poc poc poc!", "Estourei!" } },
            { "Pombo da Praça", new[] { "Ru-ru!", "Cadê o milho?", "Ru... ru?" } },
            { "Rei Pombo Gordo", new[] { "RU-RU! ATAQUEM, SÚDITOS!", "Esta praça é MINHA!", "Tragam o milho real!" } },
            { "Geladeira Ancestral", new[] { "Fecha a porta, tá gastando luz!", "Tem pudim? Não é seu.", "Gelo eterno!" } },
            { "Máquina de Lavar Centrifugadora", new[] { "CENTRIFUGAAAR!", "Branco com colorido? Nunca!", "Ciclo pesado ativado!" } },
            { "Torre de Pratos Sujos", new[] { "Quem vai lavar a louça?!", "Sou a pilha da semana!", "Detergente? Jamais!" } }
        };
        /// <summary>
        /// Five-colour palette, a separate array from Confetti5, which is assigned in the static
        /// constructor.
        /// </summary>
        static readonly Color[] Confetti = { new Color(1f, 0.4f, UltPerHit), new Color(0.3f, 0.85f, 1f), new Color(1f, 0.85f, 0.25f), new Color(0.5f, 1f, 0.5f), new Color(0.75f, 0.5f, 1f) };

        /// <summary>
        /// Public static flag that starts false. Being static, its value is shared by every
        /// SurvivorsMode instance and is not reset when an instance goes away.
        /// </summary>
        public static bool BagEnabled = false;
        /// <summary>
        /// Three public static colours declared without readonly, so any code can reassign them.
        /// Color is a struct, so each assignment replaces the whole value.
        /// </summary>
        public static Color BagPink = new Color(1f, 0.45f, 0.72f), BagYellow = new Color(1f, 0.86f, 0.25f), BagCyan = new Color(0.35f, 0.9f, 1f);
        /// <summary>
        /// Assigned only in the static constructor above, which always completes before code
        /// outside the type initializer can read these fields.
        /// </summary>
        static Color[] BagAutoColors;
        static Color[] Confetti5;
        static string[] BagRuneNames, BagRuneEffects, BagCrystalNames;
        /// <summary>
        /// Static list that starts empty. Its contents are shared by every instance and outlive any
        /// one SurvivorsMode object.
        /// </summary>
        static List<int> shopList = new List<int>();
        /// <summary>
        /// Public roster filled by the static constructor. The field is not readonly, and array
        /// elements are writable by any caller.
        /// </summary>
        public static SurvivorsCharacter[] BagChars;
        /// <summary>
        /// Private item table filled by the static constructor. An item's position in this array is
        /// its index.
        /// </summary>
        static BagItemDef[] BagItems;

        /// <summary>
        /// Material cache keyed by int. It starts empty, and because it is static, its entries stay
        /// for as long as the class is loaded.
        /// </summary>
        static Dictionary<int, Material> bagPurpleMats = new Dictionary<int, Material>();

        /// <summary>
        /// Fixed snow and ice tints, each with alpha 1.
        /// </summary>
        static readonly Color Snow = new Color(0.95f, 0.97f, 1f), IceBlue = new Color(0.55f, 0.88f, 1f);
        static readonly Color BeyondCol = new Color(0.72f, 0.45f, 1f), LumenCyan = new Color(0.40f, 0.95f, 1f);
        /// <summary>
        /// Twenty stat names, index-aligned with StatDesc and StatCaps: entry i of all three arrays
        /// describes the same stat.
        /// </summary>
        static readonly string[] StatNames = {"Força", "Vitalidade", "Agilidade", "Precisão", "Foco", "Fúria", "Vampirismo", "Regeneração", "Magnetismo", "Sabedoria",
            "Armadura", "Pulo Extra", "Impulso", "Esquiva", "Rolamento", "Escudo", "Espinhos", "Área", "Alcance", "Segunda Chance"};
        /// <summary>
        /// Descriptions in StatNames order. The percentages are literal text, so any change to how
        /// a stat works has to be copied here by hand.
        /// </summary>
        static readonly string[] StatDesc = {"+10% de dano", "+15% de vida máxima", "+7% de velocidade", "+5% de chance de crítico", "-6% de recarga das armas", "+8% de velocidade de ataque",
            "+2% de roubo de vida", "regenera 0,5% da vida por segundo", "+30% de alcance de coleta", "+12% de experiência",
            "-5% de dano recebido", "+1 pulo no ar", "+10% de altura do pulo", "+5% de chance de desviar", "-12% de recarga da esquiva",
            "Escudo que bloqueia um golpe e recarrega", "Devolve dano a quem te acerta", "+8% de área das armas e habilidades", "+10% de alcance das armas automáticas", "Ao cair, volta com metade da vida (1x)"};
        /// <summary>
        /// Cap for each stat, aligned with StatNames. The first eleven stats cap at 8, Pulo Extra
        /// at 3, and Segunda Chance at 1, which matches the (1x) in its description. For example,
        /// StatCaps[13] is 6, the cap of Esquiva.
        /// </summary>
        static readonly int[] StatCaps = { 8, 8, 8, 8, 8, 8, 8, 8, 8, 8, 8, 3, 5, 6, 5, 5, 5, 6, 5, 1 };
        /// <summary>
        /// Eight classic auto weapon names. Slot i here and in BagAutoNames is the same slot in the
        /// two themes, and its description and colour sit at the same index.
        /// </summary>
        static readonly string[] ClassicAutoNames = { "Katana", "Arco", "Cajado", "Martelo", "Chakram", "Grimório", "Violão", "Pistolas" };
        /// <summary>
        /// Bag names for the same eight slots, read together with BagAutoDesc and BagAutoColors.
        /// </summary>
        static readonly string[] BagAutoNames = { "Faca de Churrasco", "Estilingue", "Bombinha de São João", "Martelo de Bater Bife", "Frisbee", "Livro de Receitas", "Cavaquinho", "Pistolas d'Água" };
        /// <summary>
        /// Weapon id for each of the eight auto slots, in the order of the name arrays. The ids are
        /// not sorted: slot 1 (Arco or Estilingue) maps to id 3. Characters also use weapon values
        /// outside this list, such as the Espadão's 8 and the Bag characters' 100 to 107.
        /// </summary>
        static readonly int[] WeaponIds = { 0, 3, 5, 1, 16, 2, 15, 4 };
        /// <summary>
        /// Bag slot descriptions, aligned with BagAutoNames.
        /// </summary>
        static readonly string[] BagAutoDesc = { "Cortes de churrasqueiro em volta de você", "Pedrinhas no monstro mais perto", "Bombinha que estoura em área", "Martelada no chão que empurra todo mundo",
            "Frisbee que vai e volta cortando", "Receitas que soltam raios nos monstros próximos", "Notas de samba girando em volta", "Jatos rápidos no monstro mais perto"};
        /// <summary>
        /// Classic slot descriptions, aligned with ClassicAutoNames. Slot for slot, they describe
        /// the same behaviour as the Bag texts.
        /// </summary>
        static readonly string[] ClassicAutoDesc = { "Cortes em área em volta de você", "Flechas no monstro mais perto", "Bola de fogo que explode em área", "Onda de choque em volta de você",
            "Disco que vai e volta cortando", "Raios nos monstros próximos", "Notas musicais girando em volta", "Tiros rápidos no monstro mais perto"};
        /// <summary>
        /// Colours for the eight classic slots, with alpha 1.
        /// </summary>
        static readonly Color[] ClassicAutoColors = { new Color(0.85f, 0.95f, 1f), new Color(UltPerHit, 1f, 0.5f), new Color(1f, 0.5f, 0.15f), new Color(1f, 0.8f, 0.4f),
            new Color(1f, 0.45f, 0.75f), new Color(UltPerHit, 0.75f, 1f), new Color(0.8f, UltPerHit, 1f), new Color(1f, 0.9f, 0.45f)};
        /// <summary>
        /// Sixty-four texture slots, all null at start, so valid indices run from 0 to 63.
        /// </summary>
        static Texture2D[] weaponIconCache = new Texture2D[64];
        /// <summary>
        /// Multiplier for each grade, aligned with GradeNames, GradeColors and GradeBonusText.
        /// Grade 1 gives 1.3, which the text shows as +30%, and grade 3 gives 2.1, shown as +110%.
        /// </summary>
        static readonly float[] GradeGain = { 1f, 1.3f, MiniScale, 2.1f };
        /// <summary>
        /// Four grade labels, from lowest to highest.
        /// </summary>
        static readonly string[] GradeNames = { "COMUM", "RARO", "ÉPICO", "LENDÁRIO" };
        /// <summary>
        /// One colour per grade, in GradeNames order.
        /// </summary>
        static readonly Color[] GradeColors = { new Color(0.82f, 0.86f, FluidMove), new Color(0.38f, 0.68f, 1f), new Color(0.76f, 0.45f, 1f), new Color(1f, 0.74f, 0.22f) };
        static readonly Color LuckyGold = new Color(1f, 0.85f, 0.25f);

        /// <summary>
        /// Six classic characters. The alternate fields are optional per entry: the Espadão sets
        /// only altHair, the samurai has no nameAlt, and the monk has no originAlt, so an unset
        /// alternate keeps its field default. The unlock texts tie 1 and 2 to the first two classic
        /// maps and 3 to 1,000 kills. The pickup, atk, crit, critBonus and steal fields are
        /// additive fractions: the archer's pickup of 0.2 is the +20% in the text. The hp, dmg and
        /// speed fields stay multipliers around 1. Each make lambda builds a new CharacterLook on
        /// every call.
        /// </summary>
        public static SurvivorsCharacter[] ClassicChars = new[] {
            new SurvivorsCharacter { id = "arqueiro", name = "Lumeriano Arqueiro", origin = "Elfo do Sol  •  Lumenrael", weapon = 3, unlock = 0, color = Hx("8fe06a"), nameAlt = "Lumeriana Arqueira", originAlt = "Elfa do Sol  •  Lumenrael", altHair = 61, desc = "Patrulheiro das florestas de Lumenrael. Rápido e certeiro, abate os monstros antes que cheguem perto.", passiveName = "Olhos de Lumenrael", passiveDesc = "A cada 4 disparos solta uma rajada de 3 flechas de luz extras. +20% de alcance para pegar experiência.", hp = 0.90f, dmg = 1f, speed = 1.06f, pickup = 0.2f,
                make = () => new CharacterLook { race = 1, gender = 0, hairStyle = 62, eyeStyle = 10, outfitStyle = 28, accessory = 34, hairO = Hx("f2d98a"), skinO = Hx(""), eyeO = Hx(""), outfitO = Hx(""), accentO = Hx("e2b65a"), bodyHeight = 1, bodyBuild = -1 } },
            new SurvivorsCharacter { id = "maga", name = "Maga Humana", origin = "Humana  •  Himmelstor, o Reino dos Céus", weapon = 5, unlock = 0, color = Hx("b28cff"), nameAlt = "Mago Humano", originAlt = "Humano  •  Himmelstor, o Reino dos Céus", altHair = 42, desc = "Estudiosa das torres de Himmelstor. Domina fogo, gelo e trovão com o cajado e cobre áreas enormes.", passiveName = "Bênção de Himmelstor", passiveDesc = "-15% de recarga em tudo e +25% de área das armas automáticas.", hp = 0.85f, dmg = 1.05f, speed = 1f, cdr = 0.85f, area = 1.25f,
                make = () => new CharacterLook { race = 0, gender = 1, hairStyle = 20, eyeStyle = 3, outfitStyle = 9, accessory = 15, makeup = 1, hairO = Hx(""), skinO = Hx("ffe6d2"), eyeO = Hx("6ad6ff"), outfitO = Hx(""), accentO = Hx(""), bodyHeight = 0, bodyBuild = -1 } },
            new SurvivorsCharacter { id = "espadao", name = "Espadão Primordial", origin = "Primordial  •  Aurivantus", weapon = 8, unlock = 0, color = Hx("c8ccd8"), altHair = MaxSlash, desc = "Gigante de mármore dos primeiros povos. Lento, mas aguenta a horda de frente e varre tudo com a lâmina.", passiveName = "Fúria Primordial", passiveDesc = "+30% de vida, -12% de dano recebido e, a cada 5 s, um tremor empurra os monstros em volta.", hp = 1.30f, dmg = 1f, speed = 0.95f, taken = 0.88f,
                make = () => new CharacterLook { race = 2, gender = 0, skin = 1, hairStyle = 67, eyeStyle = 1, outfitStyle = 7, hairO = Hx(""), eyeO = Hx(""), outfitO = Hx(""), accentO = Hx("e2b65a"), primFace = 3, runes = 1, cracks = 3, runeColor = 1, beard = 11, bodyHeight = 0, bodyBuild = 2 } },
            new SurvivorsCharacter { id = "samurai", name = "Samurai Errante", origin = "Humano  •  andarilho das estradas", weapon = 0, unlock = 1, color = Hx("ff7a3d"), originAlt = "Humana  •  andarilha das estradas", altHair = 34, unlockText = "Vença a Floresta Ancestral", desc = "Espadachim sem mestre que corta a horda com golpes rápidos e precisos da katana.", passiveName = "Lâmina Veloz", passiveDesc = "+12% de chance de crítico e os críticos causam +50% de dano.", hp = 1.00f, dmg = 1.05f, speed = 1.05f, crit = 0.12f, critBonus = 0.5f,
                make = () => new CharacterLook { race = 0, gender = 0, hairStyle = 14, eyeStyle = 1, outfitStyle = 2, hairO = Hx("2b2233"), skinO = Hx(""), eyeO = Hx(""), outfitO = Hx(""), accentO = Hx(""), bodyBuild = 1 } },
            new SurvivorsCharacter { id = "pistoleira", name = "Pistoleira do Desertão", origin = "Humana  •  caçadora de recompensas", weapon = 4, unlock = 2, color = Hx("ffb84a"), nameAlt = "Pistoleiro do Desertão", originAlt = "Humano  •  caçador de recompensas", altHair = 18, unlockText = "Vença o Desertão", desc = "Caçadora de recompensas das dunas. Atira sem parar com as duas pistolas e nunca fica parada.", passiveName = "Gatilho Rápido", passiveDesc = "+20% de velocidade de ataque e +40% de alcance para pegar experiência.", hp = 0.90f, dmg = 0.95f, speed = PulseDelay, atk = 0.20f, pickup = 0.4f,
                make = () => new CharacterLook { race = 0, gender = 1, hairStyle = 19, eyeStyle = 10, outfitStyle = 11, accessory = 27, hairO = Hx("d9433f"), skinO = Hx("dca27a"), eyeO = Hx(""), outfitO = Hx(""), accentO = Hx("") } },
            new SurvivorsCharacter { id = "monge", name = "Monge de Aurivantus", origin = "Primordial  •  Aurivantus", weapon = 6, unlock = 3, color = Hx("f5b042"), nameAlt = "Monja de Aurivantus", altHair = 69, unlockText = "Derrote 1.000 monstros", desc = "Monge das runas de Aurivantus. Luta de mãos nuas e se cura a cada golpe.", passiveName = "Corpo Fechado", passiveDesc = "+4% de roubo de vida e regenera 0,4% da vida por segundo.", hp = 1.15f, dmg = 1f, speed = 1.05f, steal = 0.04f, regen = 0.004f,
                make = () => new CharacterLook { race = 2, gender = 0, skin = 0, hairStyle = 68, eyeStyle = 2, outfitStyle = 0, hairO = Hx("2b2233"), eyeO = Hx("63e6ff"), outfitO = Hx("f08a24"), accentO = Hx(""), primFace = 1, runes = 4, cracks = 1, runeColor = 0, bodyHeight = -1, bodyBuild = 1 } },
        };

        /// <summary>
        /// Gold, cyan and pink accent colours for crystals and chests.
        /// </summary>
        static readonly Color CrystalCol = new Color(0.45f, 0.95f, 1f), CrystalBig = new Color(0.95f, 0.5f, 1f), ChestGold = new Color(1f, 0.82f, 0.35f);
        /// <summary>
        /// Flat on the z axis: 0.06 deep against 0.14 wide and tall.
        /// </summary>
        static readonly Vector3 GemScale = new Vector3(0.14f, 0.14f, 0.06f);
        /// <summary>
        /// Seven strictly ascending thresholds, from 60 to 540.
        /// </summary>
        static readonly int[] AuraGoals = { 60, 110, 170, 240, 320, 420, 540 };
        /// <summary>
        /// Eight names with an empty first slot, one more than AuraGoals, so the seven non-empty
        /// names match the seven goals in number.
        /// </summary>
        static readonly string[] AuraNames = { "", "Brilho Suave", "Centelhas", "Chama Viva", "Fragmentos de Luz", "Anel Duplo", "Prisma", "Auréola Celestial" };
        /// <summary>
        /// Dark and mid tones of the corruption palette.
        /// </summary>
        static readonly Color CorruptDark = new Color(0.09f, 0.05f, 0.14f), CorruptMid = new Color(0.20f, 0.09f, 0.30f);
        /// <summary>
        /// Glow tones that pair with the two corruption colours above.
        /// </summary>
        static readonly Color CorruptGlow = new Color(0.82f, 0.45f, 1f), CorruptGlowHot = new Color(1f, 0.78f, 1f);
        /// <summary>
        /// Classic counterpart of BagCrystalNames, with the same eight positions.
        /// </summary>
        static readonly string[] ClassicCrystalNames = { "Projéteis", "Experiência", "Dano", "Crítico", "Sorte", "Vel. Ataque", "Roubo de Vida", "Magnetismo" };
        /// <summary>
        /// One colour per crystal position, shared by both crystal name arrays.
        /// </summary>
        static readonly Color[] CrystalColors = { new Color(1f, 0.62f, 0.25f), new Color(0.45f, 1f, UltPerHit), new Color(1f, 0.32f, 0.32f), new Color(1f, FluidMove, 0.35f),
            new Color(0.4f, 1f, 0.85f), new Color(0.55f, 0.75f, 1f), new Color(0.95f, 0.35f, 0.75f), new Color(0.75f, 0.55f, 1f) };
        /// <summary>
        /// Eight texture slots, all null at start, matching the eight crystal positions.
        /// </summary>
        static Texture2D[] crystalIcons = new Texture2D[8];

        /// <summary>
        /// Gold, silver and bronze tints, each with alpha 1.
        /// </summary>
        static readonly Color DmgGold = new Color(1f, 0.82f, 0.35f), DmgSilver = new Color(0.82f, 0.88f, 0.96f), DmgBronze = new Color(0.9f, UltPerHit, 0.38f);
        /// <summary>
        /// Four costs. The first three Forge lines hold this same array by reference, so editing
        /// one element changes all three.
        /// </summary>
        static readonly int[] CapCost = { 250, 600, 1300, 2500 };
        /// <summary>
        /// Five costs, shared by reference by the last two Forge lines.
        /// </summary>
        static readonly int[] GainCost = { 120, 250, 450, 800, 1300 };
        /// <summary>
        /// Five forge lines. CapCost and GainCost are read while this initializer runs, so they
        /// must stay declared above it in this file: static initializers run in textual order, and
        /// a later declaration would still be null here. Each effect lambda turns a level n into
        /// text. For ganhocristal, n = 3 gives +45% de cristais; for ganhoexp, n = 2 gives +20% de
        /// experiência. In both, n = 0 gives a fixed baseline text instead.
        /// </summary>
        static readonly ForgeLine[] Forge = new[] {
            new ForgeLine { id = "armas", name = "Armas", glyph = "swords", col = new Color(1f, 0.72f, 0.35f), cost = CapCost, effect = n => CapText(n) },
            new ForgeLine { id = "runas", name = "Runas Mágicas", glyph = "rune", col = new Color(0.65f, 0.55f, 1f), cost = CapCost, effect = n => CapText(n) },
            new ForgeLine { id = "cristais", name = "Cristais de Poder", glyph = "gem", col = new Color(1f, 0.55f, 0.85f), cost = CapCost, effect = n => CapText(n) },
            new ForgeLine { id = "ganhocristal", name = "Ganho de Cristais", glyph = "chest", col = new Color(1f, 0.85f, 0.3f), cost = GainCost, effect = n => n == 0 ? "Cristais dos baús normais" : "+" + (15 * n) + "% de cristais (moeda dos baús)" },
            new ForgeLine { id = "ganhoexp", name = "Ganho de Experiência", glyph = "crown", col = new Color(0.5f, 1f, 0.65f), cost = GainCost, effect = n => n == 0 ? "Experiência normal" : "+" + (10 * n) + "% de experiência" }
        };

        /// <summary>
        /// Single essence tint.
        /// </summary>
        static readonly Color EssenceCol = new Color(0.62f, 0.85f, 1f);
        /// <summary>
        /// Four fountain colours.
        /// </summary>
        static readonly Color[] FountainCols = { new Color(0.45f, 0.85f, 1f), new Color(0.75f, 0.5f, 1f), new Color(1f, 0.5f, 0.8f), new Color(0.45f, 1f, 0.75f) };
        /// <summary>
        /// Fifteen gear definitions. The first seven pass true as the second argument and the last
        /// eight pass false. Each also gives a description, an icon name and a hex colour. Icon
        /// names repeat (heart, shield, gem and clock each occur more than once), so an icon does
        /// not identify a gear.
        /// </summary>
        static readonly GearDef[] Gears = new[] {
            new GearDef("Peitoral de Ferro", true, "+12% de vida máxima", "heart", "c8d0dc"),
            new GearDef("Elmo do Guardião", true, "-6% de dano recebido", "shield", "9ab8e8"),
            new GearDef("Botas Aladas", true, "+5% de velocidade", "boot", "8ae0c0"),
            new GearDef("Manto das Sombras", true, "+4% de chance de desviar", "eye", "8a7ac8"),
            new GearDef("Ombreiras Espinhosas", true, "devolve dano a quem te acerta", "blade", "d89a5a"),
            new GearDef("Cinto do Vigor", true, "regenera 0,3% da vida por segundo", "heart", "e86a7a"),
            new GearDef("Grevas de Pedra", true, "+8% de vida e -3% de dano recebido", "shield", "a89a88"),
            new GearDef("Anel de Rubi", false, "+8% de dano", "gem", "ff5a6a"),
            new GearDef("Amuleto da Pressa", false, "+6% de velocidade de ataque", "clock", "ffd25a"),
            new GearDef("Brinco do Caçador", false, "+4% de chance de crítico", "star", "ffb84a"),
            new GearDef("Colar de Ímã", false, "+15% de alcance de coleta", "gem", "5ad8ff"),
            new GearDef("Pingente do Sábio", false, "+7% de experiência", "book", "b89aff"),
            new GearDef("Bracelete Arcano", false, "+5% de área", "rune", "c86aff"),
            new GearDef("Relógio de Areia", false, "-5% de recarga", "clock", "e8d0a0"),
            new GearDef("Anel Vampírico", false, "+1% de roubo de vida", "gem", "b02a4a")
        };
        /// <summary>
        /// Single material tint.
        /// </summary>
        static readonly Color MatsCol = new Color(0.95f, 0.78f, 0.5f);
        /// <summary>
        /// Static list that starts empty and is shared by every instance.
        /// </summary>
        static List<int> accList = new List<int>();

        static readonly Color HudGold = new Color(0.95f, 0.8f, 0.48f);
        /// <summary>
        /// Translucent tone with alpha 0.62, like HudSub below.
        /// </summary>
        static readonly Color HudInk = new Color(AuraMovePerTier, 0.035f, 0.08f, 0.62f);
        /// <summary>
        /// White at 0.62 alpha.
        /// </summary>
        static readonly Color HudSub = new Color(1f, 1f, 1f, 0.62f);
        static readonly Color HudRed = new Color(1f, 0.38f, 0.32f);
        /// <summary>
        /// pctTexts has 101 slots, so indices 0 to 100 fit, and meterTexts has 1000. Both start
        /// with every slot null. The readonly keyword fixes only the array references, so their
        /// elements can still be written.
        /// </summary>
        static readonly string[] pctTexts = new string[101], meterTexts = new string[1000];
        /// <summary>
        /// Twelve pixel icons. Each is ten strings of ten characters made only of # and .
        /// characters. The keys include the three classic map icon ids and the five Bag map icon
        /// ids. Keeping every row at ten characters keeps each grid square, and a duplicate key
        /// would throw while the type initializes.
        /// </summary>
        static readonly Dictionary<string, string[]> HudArt = new Dictionary<string, string[]> {
            { "clock", new[] { "..######..", ".#......#.", "#....#...#", "#....#...#", "#....###.#", "#........#", "#........#", ".#......#.", "..######..", ".........." } },
            { "tree", new[] { "....##....", "...####...", "..######..", "...####...", "..######..", ".########.", "##########", "....##....", "....##....", "...####..." } },
            { "dune", new[] { "..........", ".##....#..", "####..###.", ".##....#..", "..........", "......###.", "...#######", ".#########", "##########", "##########" } },
            { "storm", new[] { ".....####.", "....####..", "...####...", "..####....", ".########.", "....####..", "...####...", "..###.....", ".##.......", "#........." } },
            { "rift", new[] { "....##....", "...####...", "..##.###..", ".###..###.", "####.#####", "#####.####", ".###..###.", "..###.##..", "...####...", "....##...." } },
            { "snow", new[] { "....##....", ".#..##..#.", "..#.##.#..", "...####...", "##########", "##########", "...####...", "..#.##.#..", ".#..##..#.", "....##...." } },
            { "boot", new[] { "...####...", "...####...", "...####...", "...####...", "...####...", "...#####..", "..#######.", ".#########", "##########", ".........." } },
            { "grill", new[] { "..#.#.#...", ".#.#.#....", "..........", "##########", "#.#.#.#.##", "##########", ".########.", "...#..#...", "..#....#..", ".#......#." } },
            { "beach", new[] { "...####...", ".########.", "##########", "....#.....", "....#.....", "....#.....", "....#.....", "..........", "##########", "#.#.#.#.#." } },
            { "bag", new[] { "...####...", "..#....#..", "..#....#..", "##########", "##########", "##########", "####..####", "##########", "##########", ".########." } },
            { "fridge", new[] { ".########.", ".#......#.", ".#.#....#.", ".########.", ".#......#.", ".#.#....#.", ".#.#....#.", ".#......#.", ".########.", ".#......#." } },
            { "pot", new[] { "....##....", "..######..", "##########", ".########.", ".########.", ".########.", ".########.", "..######..", "..........", ".........." } }
        };
        /// <summary>
        /// Texture cache keyed by string. It starts empty and is shared by every instance.
        /// </summary>
        static Dictionary<string, Texture2D> hudArtTex = new Dictionary<string, Texture2D>();
        /// <summary>
        /// Seven rank letters, ordered from D up to SSS.
        /// </summary>
        static readonly string[] RankLetters = { "D", "C", "B", "A", "S", "SS", "SSS" };
        /// <summary>
        /// Eight rank words, aligned with RankCols below.
        /// </summary>
        static readonly string[] RankWords = { "BOM!", "ÓTIMO!", "BRUTAL!", "ARRASADOR!", "SELVAGEM!", "IMPARÁVEL!", "LENDÁRIO!", "DIVINO!" };
        /// <summary>
        /// One colour per entry of RankWords, eight in all.
        /// </summary>
        static readonly Color[] RankCols = { new Color(0.62f, 0.72f, 0.9f), new Color(0.4f, 0.9f, 1f), new Color(0.45f, 1f, 0.55f), new Color(1f, 0.9f, 0.3f),
            new Color(1f, 0.58f, 0.2f), new Color(1f, 0.28f, 0.3f), new Color(1f, 0.35f, 0.85f), new Color(1f, FluidMove, UltPerHit) };
        static readonly Color DashCol = new Color(0.55f, 0.95f, 1f);
        /// <summary>
        /// Sixty-four string slots, all null at start.
        /// </summary>
        static readonly string[] lvNums = new string[64];
        /// <summary>
        /// Aligned with GradeNames. Slot 0 is empty, and each other entry starts with two spaces
        /// and a bullet, followed by the percentage that GradeGain gives.
        /// </summary>
        static readonly string[] GradeBonusText = { "", "  •  +30% de status", "  •  +65% de status", "  •  +110% de status" };
        /// <summary>
        /// Five card kinds, aligned with BagCardKinds and CardGlyphs. The two kind arrays differ
        /// only at indices 1 and 3.
        /// </summary>
        static readonly string[] ClassicCardKinds = { "ARMA", "RUNA MÁGICA", "PASSIVA", "CRISTAL", "BÊNÇÃO DO SINO" };
        static readonly string[] BagCardKinds = { "ARMA", "MANDINGA", "PASSIVA", "FIGURINHA", "BÊNÇÃO DO SINO" };
        /// <summary>
        /// Icon name for each of the five card kinds.
        /// </summary>
        static readonly string[] CardGlyphs = { "swords", "rune", "star", "gem", "shrine" };
        /// <summary>
        /// Four digit labels, 1 to 4, as strings.
        /// </summary>
        static readonly string[] CardKeys = { "1", "2", "3", "4" };
        /// <summary>
        /// Eight directions at 45-degree steps, turning counterclockwise from +x. 0.7071 is about
        /// half of the square root of 2, so the diagonals are also close to unit length.
        /// </summary>
        static readonly Vector2[] Dir8 = { new Vector2(1, 0), new Vector2(0.7071f, 0.7071f), new Vector2(0, 1), new Vector2(-0.7071f, 0.7071f), new Vector2(-1, 0), new Vector2(-0.7071f, -0.7071f), new Vector2(0, -1), new Vector2(0.7071f, -0.7071f) };
        /// <summary>
        /// Accent colours for altar, chest and mate markers.
        /// </summary>
        static readonly Color MapAltar = new Color(1f, UltPerHit, 0.35f), MapChest = new Color(1f, 0.85f, 0.35f), MapMate = new Color(0.45f, 0.8f, 1f);
        /// <summary>
        /// Phase for each classic map. This array shares its index with MapNames0, MapIconIds0,
        /// MapColors0 and MapTraits0, all three entries long.
        /// </summary>
        static readonly int[] MapPhase0 = { 0, 1, 3 };
        /// <summary>
        /// Classic map names. The classic unlock texts quote the first two.
        /// </summary>
        static readonly string[] MapNames0 = { "Floresta Ancestral", "Desertão", "Fendas Glaciais" };
        /// <summary>
        /// Each id is also a HudArt key.
        /// </summary>
        static readonly string[] MapIconIds0 = { "tree", "dune", "snow" };
        /// <summary>
        /// One tint per classic map.
        /// </summary>
        static readonly Color[] MapColors0 = { new Color(0.5f, 1f, 0.55f), new Color(1f, 0.8f, 0.4f), new Color(0.62f, 0.9f, 1f) };
        /// <summary>
        /// Three description lines for each classic map.
        /// </summary>
        static readonly string[][] MapTraits0 = {
            new[] { "Bosques gigantes, riachos e lagos", "Anéis de cogumelos e ruínas antigas", "Do verde ao outono e à mata corrompida" },
            new[] { "Dunas, mesas altas e oásis", "Leitos secos e ruínas de arenito", "Do sol forte à noite no deserto" },
            new[] { "Alpes nevados bem altos e pinheiros", "Fendas de gelo azul e chalés", "Gelo despenca do céu: fique atento" }
        };
        /// <summary>
        /// Three difficulties. DiffColors, DiffDesc, DiffDescLight, DiffMults and DiffRewards all
        /// share this index.
        /// </summary>
        static readonly string[] DiffNames = { "NORMAL", "DIFÍCIL", "INSANO" };
        static readonly Color[] DiffColors = { new Color(0.55f, 1f, UltPerHit), new Color(1f, 0.72f, 0.3f), new Color(1f, 0.32f, 0.38f) };
        /// <summary>
        /// Literal texts whose percentages match DiffMults and DiffRewards. They are not computed
        /// from those values, so an edit in one place needs a matching edit here.
        /// </summary>
        static readonly string[] DiffDesc = { "Monstros normais", "Monstros com 150% de vida e dano  •  +50% de recompensas", "Monstros com 200% de vida e dano  •  +150% de recompensas" };
        /// <summary>
        /// Alternate texts quoting different life figures (125% and 155%) that are also hard-coded.
        /// </summary>
        static readonly string[] DiffDescLight = { "Monstros normais", "Monstros com 125% de vida e 150% de dano  •  +50% de recompensas", "Monstros com 155% de vida e 200% de dano  •  +150% de recompensas" };
        /// <summary>
        /// Normal keeps 1. The 1.5 and 2 match the 150% and 200% quoted in DiffDesc.
        /// </summary>
        static readonly float[] DiffMults = { 1f, 1.5f, 2f };
        /// <summary>
        /// Index 1 gives 1.5, the +50% in the texts.
        /// </summary>
        static readonly float[] DiffRewards = { 1f, 1.5f, ReviveRange };
        static readonly Color MiniCol = new Color(1f, 0.55f, 0.2f);
        /// <summary>
        /// Fixed at true and readonly, so its value cannot change after type initialization.
        /// </summary>
        static readonly bool Released = true;
        /// <summary>
        /// Unlike most values here, it is a static float without readonly, so it can be reassigned
        /// at run time.
        /// </summary>
        static float MapHalf = 560f;
        /// <summary>
        /// Network message tags, all lowercase and all distinct. As compile-time constants they can
        /// be used as switch case labels, and their values are baked into any code that uses them
        /// when that code compiles.
        /// </summary>
        const string MHello = "hello", MDeny = "deny", MLobby = "lobby", MPick = "pick", MStart = "start", MState = "state", MStates = "states", MFx = "fx",
            MMobs = "mobs", MMobGone = "mobgone", MMobHit = "mobhit", MHurt = "hurt", MOrbs = "orbs", MOrbPick = "orbpick", MOrbGone = "orbgone", MRun = "run",
            MStage = "stage", MChests = "chests", MChestReq = "chestreq", MChestOpen = "chestopen", MChestNo = "chestno", MAltar = "altar", MBanner = "banner",
            MEnd = "end", MToLobby = "tolobby", MBye = "bye", MTowerReq = "towerreq", MTower = "tower", MAura = "aura", MRevive = "revive", MBeyond = "beyond";
        /// <summary>
        /// All 31 tags in declaration order. A tag added to the constants above has to be added
        /// here too if this list is to stay complete.
        /// </summary>
        static readonly string[] NetMsgs = { MHello, MDeny, MLobby, MPick, MStart, MState, MStates, MFx, MMobs, MMobGone, MMobHit, MHurt, MOrbs, MOrbPick, MOrbGone,
            MRun, MStage, MChests, MChestReq, MChestOpen, MChestNo, MAltar, MBanner, MEnd, MToLobby, MBye, MTowerReq, MTower, MAura, MRevive, MBeyond };

        /// <summary>
        /// Tints for network, dodge and shield feedback.
        /// </summary>
        static readonly Color NetBlue = new Color(0.55f, 0.9f, 1f), DodgeCol = new Color(0.55f, 0.95f, 1f), ShieldCol = new Color(UltPerHit, 0.82f, 1f);
        /// <summary>
        /// Tints for thorns, second chance, downed and revive feedback.
        /// </summary>
        static readonly Color ThornCol = new Color(0.75f, 1f, 0.45f), SecondCol = new Color(1f, 0.88f, 0.45f), DownRed = new Color(1f, 0.42f, 0.38f), ReviveCol = new Color(0.55f, 1f, 0.65f);
        /// <summary>
        /// Sixty-four string slots, all null at start.
        /// </summary>
        static readonly string[] secTexts = new string[64];
        /// <summary>
        /// Six blessings, aligned with BlessDesc and BlessGlyphs.
        /// </summary>
        static readonly string[] BlessNames = { "Golpe Devastador", "Executor", "Sorte do Sino", "Eco do Sino", "Pele de Bronze", "Vento do Peregrino" };
        /// <summary>
        /// Descriptions in BlessNames order, with their percentages written as literal text.
        /// </summary>
        static readonly string[] BlessDesc = { "+12% de dano crítico", "+10% de dano em inimigos com menos de 30% de vida", "Cartas com grau melhor: +4% de sorte", "O sino toca sozinho em volta de você de tempos em tempos, ferindo e empurrando os inimigos (mais forte e mais frequente a cada nível)", "-4% de dano recebido", "+4% de velocidade e +4% de velocidade de ataque" };
        /// <summary>
        /// Icon name for each blessing, in BlessNames order.
        /// </summary>
        static readonly string[] BlessGlyphs = { "star", "skull", "crown", "shrine", "shield", "boot" };
        static readonly Color BlessCol = new Color(1f, 0.82f, 0.4f);
        /// <summary>
        /// Four durations aligned with ShrineGradeNames, the first two being 5 and 7 and the last
        /// 12.
        /// </summary>
        static readonly float[] ShrineTime = { 5f, 7f, PulseSpeed, 12f };
        /// <summary>
        /// Same labels as GradeNames, but a separate array, so renaming one leaves the other
        /// unchanged.
        /// </summary>
        static readonly string[] ShrineGradeNames = { "COMUM", "RARO", "ÉPICO", "LENDÁRIO" };
        /// <summary>
        /// Four ascending values in steps of 3.
        /// </summary>
        static readonly int[] TierGate = { 0, 3, 6, 9 };
        /// <summary>
        /// Seventeen format strings, each with a single {0} slot, in the same order as the TStat
        /// keys of StatIcon below. For example, string.Format(StatTpl[0], 12) yields +12% de dano.
        /// A literal brace added to any template would have to be doubled for string.Format to
        /// accept it.
        /// </summary>
        static readonly string[] StatTpl = { "+{0}% de dano", "+{0}% de dano do ataque básico", "+{0}% de dano das habilidades", "+{0}% de dano da ultimate", "-{0}% de recarga das habilidades", "+{0}% de velocidade de ataque", "+{0}% de chance de crítico", "+{0}% de dano crítico", "+{0}% de velocidade de movimento", "+{0}% de vida máxima", "-{0}% de dano recebido", "+{0}% da vida por segundo (regeneração)", "+{0}% de roubo de vida", "+{0}% de área", "+{0}% de alcance de coleta", "+{0}% de carga da ultimate", "-{0}% de recarga da esquiva" };
        /// <summary>
        /// Seventeen TStat keys, each mapped to an icon name. Reading a key that is not present
        /// through the indexer throws KeyNotFoundException, so a new TStat value needs an entry
        /// here.
        /// </summary>
        static readonly Dictionary<TStat, string> StatIcon = new Dictionary<TStat, string> { { TStat.Dmg, "swords" }, { TStat.Basic, "blade" }, { TStat.Skill, "rune" }, { TStat.Ult, "star" }, { TStat.Cdr, "clock" }, { TStat.AtkSpd, "flame" }, { TStat.Crit, "eye" }, { TStat.CritDmg, "skull" }, { TStat.Move, "wings" }, { TStat.Hp, "heart" }, { TStat.Armor, "shield" }, { TStat.Regen, "lotus" }, { TStat.Steal, "gem" }, { TStat.Area, "portal" }, { TStat.Pickup, "hand" }, { TStat.UltCharge, "crown" }, { TStat.Dodge, "paw" } };
        /// <summary>
        /// Three ascending costs: 10, 20 and 35.
        /// </summary>
        static readonly int[] TowerCost = { 10, 20, 35 };
        /// <summary>
        /// One colour per entry of TowerCost.
        /// </summary>
        static readonly Color[] TowerCols = {
            new Color(0.45f, 0.85f, 1f), new Color(0.8f, 0.5f, 1f), new Color(1f, 0.82f, 0.35f)
        };
    }
}
