/*
 * Holds the fixed skill data for each weapon. KitSkill is a plain record, and WeaponKit keeps two
 * static tables built once through the K helper: one with one to three skills per weapon and one
 * with a single ascension capstone per weapon. Both tables are read through Row, which turns a
 * weapon id into a row index, so table order matters: rows 0 to 18 follow the classic ids and the
 * final row belongs to the Dragon Lance. For hands out the first skills of a row and Ascension
 * hands out the capstone. Both return the very KitSkill objects stored in the tables, so a caller
 * that edits one changes it for every later lookup.
 */
using System;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Mutable holder for one skill with no behaviour of its own, so each number means whatever the
    /// code that runs its kind makes of it.
    /// </summary>
    public class KitSkill
    {
        /// <summary>
        /// Title and long description text, stored exactly as written in the table entries.
        /// </summary>
        public string name, desc;
        /// <summary>
        /// Taken from K's third argument; across both tables the values run from 6 (Mísseis
        /// Arcanos, Passo Dimensional) to 22 (Coração do Dragão, Égide Celestial).
        /// </summary>
        public float cd;
        /// <summary>
        /// Picks the effect family the numbers feed. Several skills share a kind with different
        /// numbers, e.g. Wave for both Onda de Corte and Fenda Sísmica.
        /// </summary>
        public KitKind kind;
        /// <summary>
        /// Read per kind. Where a desc gives a percentage, val holds it as a fraction: Flecha
        /// Glacial has val 0.5 for "50% mais lentos" and Asas Protetoras 0.35 for "-35% de dano".
        /// </summary>
        public float dmg, size, val;
        /// <summary>
        /// Defaults to 1 in K. Many entries match their desc, e.g. Mísseis Arcanos has count 7 for
        /// "7 mísseis" and Corrente Arcana 5 for "até 5 inimigos".
        /// </summary>
        public int count;
        /// <summary>
        /// False unless K is given true, which happens for five skills: Asas Protetoras, O Carro
        /// and A Estrela in the table, and Égide Celestial and Bênção do Firmamento among the
        /// capstones.
        /// </summary>
        public bool party;
        /// <summary>
        /// Null when K gets no hex string, as for Onda de Corte and Martelo Giratório. A value is
        /// set only for entries that pass a color.
        /// </summary>
        public Color? color;
        /// <summary>
        /// K has no parameter for speed, so every skill in both tables keeps this initializer's 40.
        /// </summary>
        public float speed = 40f;   // velocidade dos virotes/projéteis do golpe (a mesma dos virotes da besta)
    }

    // A fixed, hand-crafted skill kit for every weapon, plus an ascension
    // capstone per weapon. Colors are set per skill where the look benefits.
    public static class WeaponKit
    {
        /// <summary>
        /// Factory that keeps each table entry to one line. Positional arguments map straight onto
        /// fields, and the omitted optional ones give count 1, val 0, party false and no color.
        /// </summary>
        static KitSkill K(string n, string d, float cd, KitKind k, float dmg,
                          float size, int count = 1, float val = 0f, bool party = false,
                          string hex = null)
        {
            // The hex string goes through VoxelFactory.Hex only when one is given. The cast to
            // Color? lets the conditional return either null or a Color.
            return new KitSkill { name = n, desc = d, cd = cd, kind = k, dmg = dmg,
                size = size, count = count, val = val, party = party,
                color = hex == null ? (Color?)null : VoxelFactory.Hex(hex) };
        }

        /// <summary>
        /// Rows are in weapon-id order 0 to 18, with the Dragon Lance row last, 20 rows in all. Row
        /// depends on this order, so a row moved or inserted shifts which weapon gets it. Row
        /// lengths differ (Arcano has one skill, Espadão two, Katana three), and For accounts for
        /// that.
        /// </summary>
        static readonly KitSkill[][] table = new KitSkill[][]
        {
            // 0 Katana
            new[] {
                K("Onda de Corte", "Três saques seguidos: cada um solta uma lâmina de vento gigante que avança em linha cortando tudo; a terceira é a maior.", 7f, KitKind.Wave, 16f, 14f),
                K("Dança das Pétalas", "Gira como um redemoinho subindo no ar entre pétalas de cerejeira, cortando todos em volta e jogando os inimigos para cima a cada volta; no fim desce num corte que espalha as pétalas.", 8f, KitKind.Spin, 9f, 4.2f, 6, 0f, false, "ffb7d5"),
                K("Corte Fantasma", "Some e reaparece atrás do inimigo mais perto com um corte crítico.", 9f, KitKind.Assassin, 26f, 10f),
            },
            // 1 Martelo
            new[] {
                K("Martelo Giratório", "Gira o martelão num ciclone de vento e poeira andando devagar: cada volta esmaga e empurra longe quem encostar; no fim crava o martelo no chão com uma onda de choque.", 9f, KitKind.Spin, 10f, 3.8f, 5),
                K("Fenda Sísmica", "Um tremor enorme corre em linha reta pelo chão, rachando tudo e lançando os inimigos; a fenda fica aberta tremendo por 4,5 s, ferindo e travando quem ficar nela.", 9f, KitKind.Wave, 16f, 13f, 9, 4f, false, "c8955a"),
                K("Grito do Ferreiro", "Bate o martelo no peito: -40% de dano recebido por 6 s e empurra quem estiver perto.", 18f, KitKind.Guard, 6f, 4f, 6, 0.4f),
            },
            // 2 Grimório
            new[] {
                K("Corrente Arcana", "Um raio arcano salta entre até 5 inimigos.", 7f, KitKind.Chain, 11f, 9f, 5),
                K("Mísseis Arcanos", "Dispara 7 mísseis arcanos em leque.", 6f, KitKind.Fan, 7f, 50f, 7),
                K("Prisão Gravitacional", "Um vórtice puxa os inimigos para o centro e explode.", 12f, KitKind.Pull, 16f, 5f, 6),
            },
            // 3 Arco
            new[] {
                K("Flecha Glacial", "Uma flecha de gelo voa até o alvo e explode num estouro de cristais: fere todos em volta e deixa 50% mais lentos por 3 s.", 7f, KitKind.Bomb, 16f, 3.4f, 1, 0.5f, false, "9fe8ff"),
                K("Flechas Espirituais", "Cinco flechas de espírito saem em arco e perseguem os inimigos mais perto sozinhas.", 9f, KitKind.Homing, 9f, 16f, 5, 0f, false, "b8ffcf"),
                K("Leque de Flechas", "Cinco flechas pesadas em leque, que empurram.", 6f, KitKind.Fan, 10f, 40f, 5),
            },
            // 4 Pistolas
            new[] {
                K("Leque de Balas", "Esvazia o tambor: 9 balas em leque à frente.", 6f, KitKind.Fan, 6f, 70f, 9),
                K("Rolamento Tático", "Rola para o lado e atira três rajadas enquanto rola: sai do perigo sem parar de atirar.", 8f, KitKind.Roll, 7f, 6f, 3, 0f, false, "ffd38a"),
                K("Tiro Certeiro", "As duas pistolas juntas carregam e disparam um canhão laser: uma onda de energia enorme que segura por mais de 1 s atravessando tudo em linha, com um coice que empurra você para trás.", 11f, KitKind.Beam, 30f, 26f),
            },
            // 5 Cajado
            new[] {
                K("Tremor", "Um terremoto sacode a área escolhida por 4 s: o chão racha, pedras saltam e espinhos de pedra brotam. Fere quem estiver dentro e deixa 25% mais lento.", 10f, KitKind.Field, 4.5f, 4.2f, 4, 0.25f, false, "c8955a"),
                K("Campo Congelante", "Uma área de gelo fere e deixa os inimigos 40% mais lentos por 4 s.", 11f, KitKind.Field, 4f, 4f, 4, 0.4f, false, "9fe8ff"),
                K("Erupção", "O chão racha em brasa e abre uma cratera: um jato de lava e uma parede de fogo sobem dela, lançando e queimando quem estiver na área.", 12f, KitKind.Rain, 34f, 4.2f, 1, 0f, false, "ff6a2a"),
            },
            // 6 Punhos
            new[] {
                K("Rajada de Mil Socos", "Uma sequência rapidíssima de socos à frente.", 7f, KitKind.Barrage, 4.2f, 3.2f, 18),
                K("Fúria Energética", "Libera a fúria numa explosão de energia em volta, que fere e lança os inimigos. Depois fica 8 s em fúria: +30% de velocidade de ataque e +20% de chance de crítico.", 20f, KitKind.Nova, 26f, 5f, 8, 0f, false, "7ad8ff"),
                K("Corpo Fechado", "Um sino toca e uma bolha de ki dourada fecha em volta do corpo: medita por 3 s invencível, recuperando vida.", 18f, KitKind.Guard, 4f, 3f, 3, 0.45f),
            },
            // 7 Katares
            new[] {
                K("Golpe Fatal", "Aparece atrás do inimigo mais perto e crava as katares num X enorme: o X fica marcado no alvo, que sangra e fica envenenado por 5 s.", 9f, KitKind.Assassin, 30f, 10f),
                K("Luas Cortantes", "4 vezes seguidas, as katares cortam em leque e soltam meias-luas de luz para todas as direções: cada lua voa reto cortando quem atravessar.", 9f, KitKind.Boomerang, 15f, 10f, 4, 0f, false, "73c7ff"),
                K("Fumaça Venenosa", "Uma bomba de veneno estoura e uma névoa tóxica cobre uma área grande por 5 s: envenena e deixa lento quem ficar dentro.", 11f, KitKind.Field, 6f, 6.5f, 5, 0.25f, false, "8ae06a"),
            },
            // 8 Espadão
            new[] {
                K("Salto Vulcânico", "Salta alto sobre o inimigo, finca o espadão no chão e o fogo mágico explode em volta: ondas de jatos de fogo lançam e queimam todos, e a área fica ardendo.", 10f, KitKind.Leap, 22f, 3.6f, 1),
                K("Investida Infernal", "Avança em altíssima velocidade por até 4 s com o espadão em chamas apontado para a frente (você controla a direção), espetando e arrastando os inimigos e queimando tudo no caminho; no fim, uma estocada explode em fogo.", 12f, KitKind.Dash, 5f, 20f, 4),
            },
            // 9 Bestas
            new[] {
                K("Dança das Flechas", "Rola para a frente numa cambalhota disparando virotes em espiral para todos os lados e, ao cair, solta um anel de virotes em volta.", 9f, KitKind.Roll, 6f, 7f, 2),
                K("Torre de Bestas", "Monta uma besta automática no chão mirado: por 6 s ela atira sozinha no inimigo mais perto.", 14f, KitKind.Turret, 7f, 12f, 6),
            },
            // 10 Arcano
            new[] {
                K("Explosão Rúnica", "Uma runa gigante se acende dentro de um círculo mágico no ponto mirado: esferas de fogo, gelo e trovão giram cada vez mais rápido, lâminas de runa cortam e queimam tudo em volta, e no fim a runa explode em fogo, gelo e raios.", 10f, KitKind.Field, 24f, 5f, 1),
            },
            // 11 Lâminas Duplas
            new[] {
                K("Rolamento Fatal", "Salta numa cambalhota para a frente girando no ar com as lâminas gêmeas abertas: corta tudo no caminho (até quem está no ar) várias vezes e cai com um corte em X.", 7f, KitKind.Dash, 5.5f, 8.5f),
                K("Bomba de Fumaça", "Joga uma bomba de fumaça na área mirada: por 4 s os inimigos dentro tossem, levam dano e ficam 35% mais lentos, e você fica invisível por 3 s (monstros perdem você de vista; atacar revela).", 11f, KitKind.Field, 4f, 3.8f, 4, 0.35f, false, "9a8ab8"),
            },
            // 12 Maça Sagrada
            new[] {
                K("Martelo do Julgamento", "Salta e cai com a maça cheia de luz sobre o inimigo.", 10f, KitKind.Leap, 20f, 3.4f, 1, 0f, false, "ffe28a"),
                K("Relâmpago Sagrado", "Um relâmpago dourado sai da maça e salta em cadeia 12 vezes, ricocheteando entre inimigos e aliados: nos inimigos fere e atordoa um instante, nos aliados cura 5% da vida.", 15f, KitKind.Chain, 8f, 8.5f, 12, 1f, false, "ffe28a"),
            },
            // 13 Escudos
            new[] {
                K("Escudo Ricocheteante", "Arremessa uma projeção de escudo girando que pinga de inimigo em inimigo enquanto houver alvo perto (até 10 vezes) e volta para a mão.", 8f, KitKind.Chain, 11f, 10f, 10),
                K("Salto do Guardião", "Salta com o escudo e atordoa todos onde cair.", 10f, KitKind.Leap, 16f, 3.6f, 1),
            },
            // 14 Cajado de Cura
            new[] {
                K("Asas Protetoras", "Asas de luz envolvem você e os aliados em volta (10 m): -35% de dano recebido por 5 s.", 18f, KitKind.Guard, 0f, 10f, 5, 0.35f, true, "fff1a8"),
                K("Lança de Luz", "Um raio de luz que atravessa tudo em linha.", 8f, KitKind.Beam, 16f, 16f, 1, 0f, false, "fff1a8"),
            },
            // 15 Violão
            new[] {
                K("Riff Explosivo", "Um riff pesado: várias notas gigantes saem voando da sua frente e cada uma explode em área ao encostar em alguém.", 8f, KitKind.Nova, 11f, 3.2f, 5),
                K("Notas Saltitantes", "Notas acertam o alvo e ficam girando em volta dele; se ele encostar em outro inimigo, as notas passam para esse, e assim por diante. Sem passar por um tempo, todas explodem nele.", 7f, KitKind.Chain, 10f, 9f, 5),
            },
            // 16 Chakram
            new[] {
                K("Tempestade de Chakrams", "Arremessa 6 chakrams em leque.", 7f, KitKind.Fan, 8f, 80f, 6),
                K("Órbita Cortante", "Os chakrams giram em volta cortando tudo 4 vezes.", 8f, KitKind.Spin, 5f, 3.4f, 4),
            },
            // 17 Cartas Arcanas
            new[] {
                K("O Carro", "Arcano do Carro: avança numa carruagem de cartas que atropela e lança tudo no caminho; na chegada, você e os aliados em volta (10 m) ficam 30% mais rápidos por 6 s.", 8f, KitKind.Dash, 14f, 9f, 1, 0.3f, true, "dfa8ff"),
                K("A Estrela", "Uma chuva de estrelas cai sobre a área mirada por 2,5 s, explodindo onde caem: os inimigos ficam 40% mais lentos e você e os aliados dentro são curados. No fim, uma estrela gigante cai no centro.", 11f, KitKind.Rain, 5f, 4.5f, 10, 0.4f, true, "fff1a8"),
            },
            // 18 Orbe Dimensional
            new[] {
                K("Passo Dimensional", "Some por um portal e reaparece à frente; na chegada, um campo gravitacional rápido puxa os inimigos em volta e esmaga.", 6f, KitKind.Blink, 6f, 7f, 1, 0f, false, "6adcff"),
                K("Rajada de Raios", "O orbe dispara uma rajada de 8 raios de verdade à frente, em alta velocidade e com galhos de faísca, e um raio final mais forte.", 9f, KitKind.Beam, 4.5f, 17f, 8, 0f, false, "8ad8ff"),
                K("Esferas Orbitais", "10 esferas de energia passam a orbitar em volta de você; cada uma explode no primeiro inimigo que encostar (ficam até acertar alguém).", 12f, KitKind.Spin, 9f, 2.3f, 10, 0f, false, "6adcff"),
            },
            // Dragon Lance
            new[] {
                K("Lança Espectral", "Arremessa uma lança espectral colossal que voa girando e perfurando tudo numa linha longa: cada inimigo atravessado leva até 9 perfurações seguidas e um golpe forte no fim; logo depois ela reaparece na sua mão.", 9f, KitKind.Beam, 34f, 22f, 1, 0f, false, "4aa8ff"),
                K("Bafo do Dragão", "Três golpes no chão: duas varreduras horizontais com rastros de fogo azul e, no fim, um corte para cima com um dragão de fogo subindo em espiral, que joga os inimigos bem alto e deixa o chão pegando fogo.", 10f, KitKind.Wave, 22f, 5.2f, 3, 5f, false, "4aa8ff"),
                K("Coração do Dragão", "O coração do dragão desperta: +30% de velocidade de ataque, +20% de velocidade e +15% de chance de crítico por 8 s.", 22f, KitKind.Guard, 0f, 0f, 8, 0f, false, "4aa8ff"),
            },
        };

        // Lookup row for a weapon id — `== DragonLance` maps to the last row.
        static int Row(int weapon, int len)
        {
            // Id 41 goes straight to the last row. Any other id is clamped into 0 to Min(18, len -
            // 1), which also keeps the index in range for shorter tables. With 20 rows: id 25
            // gives Clamp(25, 0, 18) = 18, the Orbe Dimensional row; id -3 gives row 0; bag id 100
            // also gives 18.
            return weapon == WeaponRegistry.DragonLance ? len - 1 : Mathf.Clamp(weapon, 0, Mathf.Min(18, len - 1));
        }

        // the ascension capstone skill per weapon id.
        static readonly KitSkill[] ascension = new[] {
            K("Lâmina do Firmamento", "ASCENSÃO: um corte de luz celestial atravessa o campo inteiro em linha.", 14f, KitKind.Wave, 34f, 20f, 1, 0f, false, "fff0a0"),
            K("Martelo dos Céus", "ASCENSÃO: um martelo de luz gigante desce dos céus na área mirada.", 16f, KitKind.Rain, 52f, 6f, 1, 0f, false, "ffe680"),
            K("Constelação Arcana", "ASCENSÃO: estrelas ligadas por raios saltam entre até 9 inimigos.", 14f, KitKind.Chain, 18f, 13f, 9, 0f, false, "c8a0ff"),
            K("Chuva Estelar", "ASCENSÃO: estrelas cadentes caem sem parar sobre a área mirada.", 16f, KitKind.Rain, 9f, 6f, 18, 0f, false, "bff6ff"),
            K("Canhão Celeste", "ASCENSÃO: as pistolas se unem num canhão de luz que atravessa tudo.", 15f, KitKind.Beam, 46f, 26f, 1, 0f, false, "fff0a0"),
            K("Cometa Divino", "ASCENSÃO: um cometa enorme cai do céu depois de um instante.", 18f, KitKind.Rain, 62f, 6.5f, 1, 0f, false, "ffd34d"),
            K("Punho do Firmamento", "ASCENSÃO: uma sequência de socos dourados que fazem o ar tremer.", 14f, KitKind.Barrage, 5f, 3.6f, 20, 0f, false, "fff0a0"),
            K("Execução Astral", "ASCENSÃO: some entre as estrelas e reaparece com um golpe fatal no inimigo mais perto.", 14f, KitKind.Assassin, 56f, 14f, 1, 0f, false, "e0c0ff"),
            K("Julgamento", "ASCENSÃO: o espadão libera uma onda de luz que esmaga tudo à frente.", 15f, KitKind.Wave, 42f, 16f, 1, 0f, false, "ffe680"),
            K("Virote Solar", "ASCENSÃO: um virote de sol puro atravessa tudo em linha.", 14f, KitKind.Beam, 44f, 28f, 1, 0f, false, "ffd34d"),
            K("Espiral Etérea", "ASCENSÃO: lâminas arcanas giram em volta 6 vezes.", 15f, KitKind.Spin, 10f, 4.6f, 6, 0f, false, "c8a0ff"),
            K("Mil Lâminas Celestes", "ASCENSÃO: 14 lâminas de luz em leque.", 13f, KitKind.Fan, 9f, 120f, 14, 0f, false, "bff6ff"),
            K("Coro dos Anjos", "ASCENSÃO: uma explosão de luz sagrada em volta, 3 vezes.", 15f, KitKind.Nova, 18f, 7f, 3, 0f, false, "fff0a0"),
            K("Égide Celestial", "ASCENSÃO: escudo de luz: -60% de dano recebido por 6 s para você e o grupo.", 22f, KitKind.Guard, 10f, 5f, 6, 0.6f, true, "ffe680"),
            K("Bênção do Firmamento", "ASCENSÃO: uma chuva de luz cura você e os aliados na área e fere os inimigos.", 18f, KitKind.Rain, 6f, 6f, 12, 0.35f, true, "fff0c0"),
            K("Hino das Estrelas", "ASCENSÃO: uma melodia celestial cria um campo que fere e deixa os inimigos 30% mais lentos.", 16f, KitKind.Field, 7f, 6f, 6, 0.3f, false, "ffd0f0"),
            K("Órbita Solar", "ASCENSÃO: chakrams de fogo solar giram em volta 6 vezes.", 15f, KitKind.Spin, 9f, 5f, 6, 0f, false, "ffd34d"),
            K("O Mundo", "ASCENSÃO: a carta máxima: estrelas caem por toda a área mirada.", 16f, KitKind.Rain, 14f, 5.5f, 8, 0f, false, "c8a0ff"),
            K("Supernova", "ASCENSÃO: uma estrela colapsa no ponto mirado e explode varrendo a área.", 16f, KitKind.Nova, 30f, 7f, 2, 0f, false, "9adcff"),
            K("Lança do Firmamento", "ASCENSÃO: uma lança de luz azul atravessa o campo inteiro em linha.", 14f, KitKind.Beam, 40f, 26f, 1, 0f, false, "8fd0ff"),
        };

        /// <summary>
        /// Capstone for a weapon. It reuses Row, so the ascension array, which also has 20 entries
        /// with Lança do Firmamento last, lines up entry for entry with table.
        /// </summary>
        public static KitSkill Ascension(int weapon)
        {
            // Returns the instance held in ascension itself, not a copy.
            return ascension[Row(weapon, ascension.Length)];
        }

        /// <summary>
        /// Returns up to howMany skills from the front of the weapon's row, so a caller asking for
        /// fewer than the row holds gets the earliest ones.
        /// </summary>
        public static KitSkill[] For(int weapon, int howMany)
        {
            // A zero or negative request yields an empty array rather than null, and skips the
            // table lookup.
            if (howMany <= 0) return new KitSkill[0];
            KitSkill[] row = table[Row(weapon, table.Length)];
            // Capped by row length. For(8, 3) on the two-skill Espadão row gives n = Min(3, 2) =
            // 2, so the result can be shorter than asked.
            int n = Mathf.Min(howMany, row.Length);
            KitSkill[] r = new KitSkill[n];
            // Array.Copy copies references into the new array. The caller may reorder or replace
            // entries of r freely, but the KitSkill objects are the ones held in table.
            Array.Copy(row, r, n);
            return r;
        }
    }
}
