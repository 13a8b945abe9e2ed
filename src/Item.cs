/*
 * Holds one piece of equipment or one rune: its rarity, its stats as fractions (0.12 means 12%),
 * its sockets and perks, its set tag and who forged it. TypeName, RarityColor and Score are
 * computed from these fields whenever they are read. Describe turns the fields into a rich-text
 * tooltip for display. When a WorldSave is passed, Describe uses it to look up socketed gems and
 * count equipped set pieces; without one, every socket shows as empty and every set count shows as
 * 0. RuneChance is public and static, so the tooltip and other callers compute the same trigger
 * chance.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace SelvaNex
{
    [System.Serializable]
    public class Item
    {
        public int uid;
        public ItemType type;
        public int visual;                          // estilo visual do voxel (armaduras/acessórios)
        public int weaponType;
        public Rarity rarity;
        public string name;
        public int level = 1;
        // Atributos
        public float atk, def, hp, crit, speed, cdr, aspd, skill;
        public Element element;
        public float power;                          // força do efeito da runa
        /// <summary>
        /// Entry i is the id of the gem in socket i, and Describe resolves it through
        /// save.FindItem. The list can be shorter than sockets, and any socket past its end shows
        /// as empty.
        /// </summary>
        public List<int> runes = new List<int>();    // gemas engastadas
        public List<int> perks = new List<int>();
        /// <summary>
        /// Parallel to perks: perkVal[i] is the value of perks[i]. If the list is null or too
        /// short, Describe passes 0 for that perk.
        /// </summary>
        public List<float> perkVal = new List<float>();
        /// <summary>
        /// Describe draws this many socket slots, and only for weapons.
        /// </summary>
        public int sockets;                          // slots de engaste
        public string design;                        // desenho forjado por jogador (códigos de cor por voxel)
        /// <summary>
        /// Shown only when smith is 0; a smith level above 0 uses the fuller "forged by" line
        /// instead.
        /// </summary>
        public bool crafted;                         // forjada em uma bancada
        /// <summary>
        /// Describe checks "dragon", then "colossus", then MythicSets.IsSet, and prints at most one
        /// of these set blocks. BossSets.Is is checked on its own, before these.
        /// </summary>
        public string set;                           // conjunto lendário/celestial equipado juntos
        public int look;                             // variedade da aparência (semente estável da instância)
        public int smith;                              // nível de Ferreiro/Runas de quem forjou (0 = item de drop)
        public string maker;                           // nome do ferreiro
        public int runeStat;                           // tipo de atributo da runa de atributos
        public string adorn;                           // materiais engastados na fundição (ids em uma string)
        public int adornCount;
        /// <summary>
        /// Enhancement level. Above 0 it adds a colored "+N" to the header and raises RuneChance by
        /// 0.006 per point.
        /// </summary>
        public int plus;

        /// <summary>
        /// Runes are the only type that does not count as equipment.
        /// </summary>
        public bool IsEquipment => type != ItemType.Rune;

        public Color RarityColor => RarityInfo.Color(rarity);

        /// <summary>
        /// Weapon names are clamped to indices 0..41. Any type other than the four armor slots
        /// falls through to the rune label: runeStat above 0 names a stat (clamped to the StatNames
        /// range), otherwise the element is named.
        /// </summary>
        public string TypeName => type switch
        {
            ItemType.Weapon => WeaponRegistry.Names[Mathf.Clamp(weaponType, 0, 41)],
            ItemType.Head => "Cabeça",
            ItemType.Chest => "Peitoral",
            ItemType.Legs => "Pernas",
            ItemType.Back => "Costas",
            _ => runeStat > 0 ? "Runa de " + RuneCraft.StatNames[Mathf.Clamp(runeStat, 0, RuneCraft.StatNames.Length - 1)]
                              : "Runa de " + Elements.Names[(int)element],
        };

        /// <summary>Pontuação de equipamento (estilo Gearscore) pra ranquear conquistas e recordes.</summary>
        public int Score => Mathf.RoundToInt((atk * 300f + def * 300f + hp * 200f + crit * 300f + aspd * 280f + speed * 250f + cdr * 300f + skill * 260f + power * 100f) * 10f);

        /// <summary>
        /// Builds the text line by line with a newline after each, then trims at the end. save is
        /// optional and is used only for socket gems and set piece counts.
        /// </summary>
        public string Describe(WorldSave save = null)
        {
            var sb = new StringBuilder();
            // Header: rarity name in its color, then the type. An enhancement tag is added next,
            // and a level for anything that is not a rune.
            sb.Append("<color=").Append(RarityInfo.Hex(rarity)).Append(">").Append(RarityInfo.Name(rarity)).Append("</color>  ·  ").Append(TypeName);
            if (plus > 0)
                sb.Append("  ·  <color=").Append(Enhance.PlusHex(plus)).Append(">+").Append(plus).Append("</color>");
            if (type != ItemType.Rune) sb.Append("  ·  nível ").Append(level);
            sb.Append('\n');
            // par de cores escolhido com a maquineta (Lâminas Duplas inéditas)
            if (type == ItemType.Weapon && Jobs.StanceId(weaponType) == 11 && string.IsNullOrEmpty(design) && !MythicSets.IsSet(set))
                sb.Append("Par de cores: ").Append(TwinBladeLook.PairName(this)).Append('\n');
            // Bonuses print with a plus sign. def and cdr reduce damage taken and cooldown, so
            // those two print with a minus sign.
            if (atk > 0) sb.Append("+").Append(Pct(atk)).Append(" de dano\n");
            if (hp > 0) sb.Append("+").Append(Pct(hp)).Append(" de vida\n");
            if (def > 0) sb.Append("-").Append(Pct(def)).Append(" de dano recebido\n");
            if (crit > 0) sb.Append("+").Append(Pct(crit)).Append(" de crítico\n");
            if (aspd > 0) sb.Append("+").Append(Pct(aspd)).Append(" de velocidade de ataque\n");
            if (speed > 0) sb.Append("+").Append(Pct(speed)).Append(" de velocidade\n");
            if (cdr > 0) sb.Append("-").Append(Pct(cdr)).Append(" de recarga\n");
            if (skill > 0) sb.Append("+").Append(Pct(skill)).Append(" de Inteligência (dano das habilidades)\n");
            if (type != ItemType.Weapon && type != ItemType.Rune)
                sb.Append(ArmorSets.Describe(this, save));
            // Only element runes (runeStat 0) get a trigger line. For example, a rune whose rarity
            // has enum value 2 and plus 5 gives 0.10 + 0.12 + 0.03 = 0.25, which shows as 25%;
            // power 0.3 shows as "força 30".
            if (type == ItemType.Rune && runeStat == 0)
            {
                // chance calculada pelo gerador real (inclui o bônus do +N)
                int chance = Mathf.RoundToInt(RuneChance(this) * 100f);
                sb.Append("<color=#").Append(ColorUtility.ToHtmlStringRGB(Elements.Color(element))).Append(">")
                  .Append(chance).Append("% de chance por golpe: ").Append(Elements.Effects[(int)element])
                  .Append(" (força ").Append(Mathf.RoundToInt(power * 100f)).Append(")</color>\n");
            }
            // Lists one bracket per socket, showing a stat or element name and the gem's +N when
            // it has one.
            if (type == ItemType.Weapon && sockets > 0)
            {
                sb.Append("Engastes: ");
                for (int i = 0; i < sockets; i++)
                {
                    // A missing save, a socket past the end of runes, or a lookup that returns
                    // null all show "[ vazio ]".
                    Item gem = save != null && i < runes.Count ? save.FindItem(runes[i]) : null;
                    sb.Append(gem == null ? "[ vazio ] "
                        : "[" + (gem.runeStat > 0 ? RuneCraft.StatNames[Mathf.Clamp(gem.runeStat, 0, RuneCraft.StatNames.Length - 1)] : Elements.Names[(int)gem.element]) + (gem.plus > 0 ? " +" + gem.plus : "") + "] ");
                }
                sb.Append('\n');
            }
            // perks do item (com o valor de cada um)
            if (perks != null)
                for (int i = 0; i < perks.Count; i++)
                    sb.Append("<color=#ffb86a>✦ ").Append(SmithBook.PerkText(perks[i], perkVal != null && i < perkVal.Count ? perkVal[i] : 0f)).Append("</color>\n");
            // fundição marca os itens aprimorados: quantos voxels foram engastados
            if (adornCount > 0)
                sb.Append("<color=#9ad0ff>Aprimorada: ").Append(adornCount).Append(" voxels</color>\n");
            // The words change for runes ("Gravada", Rune Master) versus equipment ("Forjada",
            // Smith). An empty maker prints "você".
            if (smith > 0)
                sb.Append("<color=#ffd37a>").Append(type == ItemType.Rune ? "Gravada por " : "Forjada por ")
                  .Append(string.IsNullOrEmpty(maker) ? "você" : maker)
                  .Append(type == ItemType.Rune ? "  ·  Mestre de Runas nv " : "  ·  Ferreiro nv ").Append(smith).Append("</color>\n");
            else if (crafted)
                sb.Append("<color=#ffd37a>Forjada por você</color>\n");
            // Boss set text is appended separately, so it can appear together with the set blocks
            // below.
            if (BossSets.Is(this))
                sb.Append(BossSets.Describe(this, save));
            // Each bonus tier is wrapped in a gray color tag until enough pieces are worn. With 3
            // pieces, the 2-piece line shows normally and the 4-piece line is gray. With no save,
            // both are gray.
            if (set == "dragon")
            {
                int pieces = save != null ? save.SetPieces("dragon") : 0;
                sb.Append("<color=#63e6ff>Conjunto do Dragão do Trovão (").Append(pieces).Append("/5)\n")
                  .Append(pieces >= 2 ? "" : "<color=#7a8aa0>")
                  .Append("2 peças: +12% de dano\n")
                  .Append(pieces >= 2 ? "" : "</color>")
                  .Append(pieces >= 4 ? "" : "<color=#7a8aa0>")
                  .Append("4 peças: +20% de vida e golpes soltam raios\n")
                  .Append(pieces >= 4 ? "" : "</color>")
                  .Append("</color>");
            }
            else if (set == "colossus")
            {
                // Same gray-until-reached pattern as the dragon set, out of 5 pieces and with an
                // extra 5-piece tier.
                int pieces = save != null ? save.SetPieces("colossus") : 0;
                sb.Append("<color=#8af0ff>Conjunto Primordial (").Append(pieces).Append("/5)\n")
                  .Append(pieces >= 2 ? "" : "<color=#7a8aa0>")
                  .Append("2 peças: +15% de dano\n")
                  .Append(pieces >= 2 ? "" : "</color>")
                  .Append(pieces >= 4 ? "" : "<color=#7a8aa0>")
                  .Append("4 peças: +25% de vida e +8% de crítico\n")
                  .Append(pieces >= 4 ? "" : "</color>")
                  .Append(pieces >= 5 ? "" : "<color=#7a8aa0>")
                  .Append("5 peças: -15% de dano recebido e golpes soltam luz sagrada\n")
                  .Append(pieces >= 5 ? "" : "</color>")
                  .Append("</color>");
            }
            else if (MythicSets.IsSet(set))
            {
                // Mythic sets count out of 4 pieces and use MythicSets for the count, color and
                // name.
                int pieces = save != null ? MythicSets.ArmorPieces(save, set) : 0;
                sb.Append("<color=").Append(MythicSets.TextHex(set)).Append(">")
                  .Append(MythicSets.SetName(set)).Append(" (").Append(pieces).Append("/4)\n")
                  .Append(pieces >= 2 ? "" : "<color=#7a8aa0>")
                  .Append("2 peças: a energia do conjunto vaza da armadura\n")
                  .Append(pieces >= 2 ? "" : "</color>")
                  .Append(pieces >= 4 ? "" : "<color=#7a8aa0>")
                  .Append("4 peças: aura completa e coluna de luz\n")
                  .Append(pieces >= 4 ? "" : "</color>")
                  .Append("</color>");
            }
            // Removes the newline left after the last appended line so the tooltip does not end
            // with a blank row.
            return sb.ToString().TrimEnd('\n');
        }

        /// <summary>
        /// Rounds to a whole percent, so 0.037 shows as "4%".
        /// </summary>
        private static string Pct(float v) => Mathf.RoundToInt(v * 100f) + "%";

        /// <summary>Chance real de uma runa de elemento disparar. Usada no texto da tooltip
        /// e considera o <c>+N</c> da runa.</summary>
        public static float RuneChance(Item r) => 0.10f + 0.06f * (int)r.rarity + 0.006f * r.plus;
    }
}
