/*
 * Encodes the build-mode tools and the bar slots as plain ints, and works out names, descriptions,
 * colours, break times, crafting recipes and voxel models from those numbers. A tool id packs a
 * kind and a tier; Kind and Tier unpack it and index the per-tier tables. NeedKind gives the right
 * kind and hardness for a block, and BreakTime combines that with the id held in the hand. Recipes
 * is built on its first read and reused after that. Icon renders through BuildModel, so the bag
 * icon and the held model share one shape.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Ferramentas da mochila de Obras e os slots da barra de construção.
    /// Itens (Save.buildItems, 64): 0 = graveto; 1.. = ferramentas, 1 + tipo*4 + grau.
    /// Tipos: 0 picareta, 1 machado, 2 pá, 3 enxada, 4 regador. Graus: madeira, pedra, ouro, cristal.
    /// Slot da barra: tipo do slot nos bits altos (1 bloco/decoração, 2 item/ferramenta, 3 objeto,
    /// 4 projeto, 5 semente) e o id nos 16 bits baixos; 0 = mão vazia.
    /// </summary>
    public static class BuildTools
    {
        /// <summary>
        /// Stick shares the value 0 with the empty hand of BreakTime; IsTool rejects 0, so a stick
        /// breaks blocks at bare-hand speed.
        /// </summary>
        public const int Stick = 0;
        public const int Kinds = 5, Tiers = 4;
        /// <summary>
        /// The kind numbers also index KindNames and form the kind term of Tool, so their order
        /// fixes every tool id.
        /// </summary>
        public const int Pick = 0, Axe = 1, Shovel = 2, Hoe = 3, Can = 4;

        static readonly string[] KindNames = { "Picareta", "Machado", "Pá", "Enxada", "Regador" };
        static readonly string[] TierNames = { "de Madeira", "de Pedra", "de Ouro", "de Cristal" };
        public static readonly string[] TierShort = { "Madeira", "Pedra", "Ouro", "Cristal" };
        /// <summary>Usos até quebrar, por grau.</summary>
        public static readonly int[] MaxUses = { 60, 150, 320, 700 };
        /// <summary>Multiplicador de velocidade de quebra, por grau.</summary>
        public static readonly float[] Speed = { 1f, 1.5f, 2.2f, 3.2f };
        /// <summary>
        /// One colour per tier, indexed by Tier.
        /// </summary>
        static readonly Color[] TierCol = {
            new Color(0.72f, 0.54f, 0.34f), new Color(0.62f, 0.62f, 0.66f),
            new Color(1f, 0.82f, 0.30f), new Color(0.55f, 0.95f, 1f) };
        static readonly Color Handle = new Color(0.55f, 0.40f, 0.25f);

        // ---------- slots ----------
        public static int Slot(int type, int id) => (type << 16) | (id & 0xFFFF);
        /// <summary>
        /// Example: Slot(2, 7) = (2 &lt;&lt; 16) | 7 = 131079; SlotType gives back 2 and SlotId
        /// gives back 7. Slot cuts ids above 0xFFFF to their low 16 bits.
        /// </summary>
        public static int SlotType(int slot) => slot >> 16;
        public static int SlotId(int slot) => slot & 0xFFFF;

        // ---------- itens ----------
        public static int Tool(int kind, int tier) => 1 + Mathf.Clamp(kind, 0, Kinds - 1) * Tiers + Mathf.Clamp(tier, 0, Tiers - 1);
        /// <summary>
        /// Valid tool ids run 1..20 (Kinds × Tiers); Tool clamps kind and tier, so it never leaves
        /// this range.
        /// </summary>
        public static bool IsTool(int id) => id >= 1 && id <= Kinds * Tiers;
        /// <summary>Tipo da ferramenta; -1 se o id não é ferramenta.</summary>
        public static int Kind(int id) => IsTool(id) ? (id - 1) / Tiers : -1;
        /// <summary>
        /// Example: the gold axe is Tool(1, 2) = 1 + 1×4 + 2 = 7; Kind(7) = 6 / 4 = 1 and Tier(7) =
        /// 6 % 4 = 2. Non-tools get tier 0 instead of -1, so the result can always index a per-tier
        /// array.
        /// </summary>
        public static int Tier(int id) => IsTool(id) ? (id - 1) % Tiers : 0;

        public static string Name(int id)
        {
            if (id == Stick) return "Graveto";
            // Both table lookups stay in range because IsTool has already bounded the id.
            if (IsTool(id)) return KindNames[Kind(id)] + " " + TierNames[Tier(id)];
            return "?";
        }

        public static string Desc(int id)
        {
            if (id == Stick) return "cabo das ferramentas";
            if (!IsTool(id)) return "";
            string uses = "  •  " + MaxUses[Tier(id)] + " usos";
            switch (Kind(id))
            {
                case Pick: return "pedra, tijolos, vidro e metal; também cava o chão do território" + uses;
                case Axe: return "tábuas, troncos, folhas e móveis de madeira" + uses;
                case Shovel: return "terra, grama, areia, neve e argila; também cava o chão do território" + uses;
                // Gold and crystal hoes and cans (tier 2 and up) work a 3x3 area, and the text
                // says so.
                case Hoe: return "ara a terra para plantar" + (Tier(id) >= 2 ? " (3x3)" : "") + uses;
                default: return "rega a plantação" + (Tier(id) >= 2 ? " (3x3)" : "") + uses;
            }
        }

        /// <summary>
        /// The stick and any non-tool id take the handle brown.
        /// </summary>
        public static Color ItemColor(int id) => IsTool(id) ? TierCol[Tier(id)] : Handle;

        // ---------- quebra de blocos ----------
        /// <summary>Ferramenta que quebra o bloco depressa (-1 = qualquer uma, até a mão) e sua dureza em segundos.</summary>
        public static int NeedKind(int type, out float hard)
        {
            // Decoration types carry their own tool and hardness in DecoDefs; a type with no
            // definition breaks in 1 second with any tool.
            if (BlockDefs.IsDeco(type))
            {
                DecoType d = DecoDefs.Get(type);
                hard = d != null ? d.hard : 1f;
                return d != null ? d.tool : -1;
            }
            // Block types not listed fall to the default branch: pickaxe, 1.6 s.
            switch (type)
            {
                case BlockDefs.Grass: case BlockDefs.AutumnGrass: hard = 0.7f; return Shovel;
                case BlockDefs.Dirt: case BlockDefs.Farmland: hard = 0.6f; return Shovel;
                case BlockDefs.Sand: hard = 0.5f; return Shovel;
                case BlockDefs.Snow: hard = 0.4f; return Shovel;
                case BlockDefs.Clay: hard = 0.7f; return Shovel;
                case BlockDefs.PlankOak: case BlockDefs.PlankPine: case BlockDefs.PlankDark:
                case BlockDefs.Bamboo: case BlockDefs.ElfWood: hard = 1f; return Axe;
                case BlockDefs.LogOak: case BlockDefs.LogPine: hard = 1.3f; return Axe;
                case BlockDefs.Leaves: case BlockDefs.AutumnLeaves: case BlockDefs.PinkLeaves: hard = 0.3f; return Axe;
                // Hay and wool return -1, so BreakTime uses their hardness as it is, whatever is
                // held.
                case BlockDefs.Hay: hard = 0.4f; return -1;
                case BlockDefs.WoolWhite: case BlockDefs.WoolRed: case BlockDefs.WoolBlue: case BlockDefs.WoolYellow:
                case BlockDefs.WoolGreen: case BlockDefs.WoolPurple: case BlockDefs.WoolBlack: hard = 0.5f; return -1;
                case BlockDefs.Glass: case BlockDefs.Lantern: hard = 0.6f; return Pick;
                case BlockDefs.Ice: hard = 0.8f; return Pick;
                case BlockDefs.Iron: case BlockDefs.Copper: hard = 2.5f; return Pick;
                case BlockDefs.RuneGold: case BlockDefs.SkyCrystal: case BlockDefs.MoonStone: case BlockDefs.DragonObsidian:
                case BlockDefs.RoyalMarble: case BlockDefs.Ember: case BlockDefs.StarStone: hard = 2.2f; return Pick;
                case BlockDefs.StoneBrick: case BlockDefs.RedBrick: case BlockDefs.Marble: hard = 1.8f; return Pick;
                default: hard = 1.6f; return Pick;   // pedra, pedregulho, telhas, gesso...
            }
        }

        /// <summary>Segundos para quebrar o bloco com a ferramenta na mão (0 = mão vazia).</summary>
        public static float BreakTime(int type, int tool)
        {
            // Worked example: an oak log needs Axe and has 1.3 s. A gold axe (Speed 2.2) takes 1.3
            // / 2.2 ≈ 0.59 s; a pickaxe, a stick or the empty hand takes 1.3 × 3 = 3.9 s. The tier
            // only matters when the kind matches.
            int need = NeedKind(type, out float hard);
            if (need < 0) return hard;
            if (IsTool(tool) && Kind(tool) == need) return hard / Speed[Tier(tool)];
            return hard * 3f;   // sem a ferramenta certa demora bem mais
        }

        // ---------- receitas (Criar) ----------
        /// <summary>Pares (id, quantidade) de itens, blocos e materiais.</summary>
        public class Recipe
        {
            /// <summary>
            /// outN is how many items one craft gives; each input array holds flat (id, count)
            /// pairs and stays empty when the recipe needs nothing of that type.
            /// </summary>
            public int outItem;
            public int outN = 1;
            public int[] items = new int[0];
            public int[] blocks = new int[0];
            public int[] mats = new int[0];
        }

        static List<Recipe> recipes;
        public static List<Recipe> Recipes
        {
            get
            {
                if (recipes != null) return recipes;
                // Recipe 0: one oak plank gives four sticks.
                recipes = new List<Recipe> { new Recipe { outItem = Stick, outN = 4, blocks = new[] { BlockDefs.PlankOak, 1 } } };
                int[] head = { BlockDefs.PlankOak, BlockDefs.Cobble, BlockDefs.RuneGold, BlockDefs.SkyCrystal };
                int[] headN = { 3, 3, 2, 2 };
                // Tier is the outer loop and kind the inner one, so after the stick recipe each
                // tool sits at index 1 + tier × 5 + kind. Every tool costs two sticks plus its
                // tier's head block, and the watering can takes one block more: the crystal can
                // costs 2 sticks and 3 SkyCrystal.
                for (int tier = 0; tier < Tiers; tier++)
                    for (int kind = 0; kind < Kinds; kind++)
                        recipes.Add(new Recipe { outItem = Tool(kind, tier), items = new[] { Stick, 2 },
                            blocks = new[] { head[tier], kind == Can ? headN[tier] + 1 : headN[tier] } });
                return recipes;
            }
        }

        // ---------- modelo e ícone ----------
        /// <summary>Modelo de voxel do item na mão; o cabo corre ao longo de +Z.</summary>
        public static void BuildModel(Transform pv, int id)
        {
            if (pv == null) return;
            // Any non-tool id, the stick included, gets only a bare handle rod.
            if (!IsTool(id))
            {
                VoxelFactory.Cube(pv, new Vector3(0f, 0f, 0.3f), new Vector3(0.04f, 0.04f, 0.6f), Handle, false, false, true);
                return;
            }
            Color h = TierCol[Tier(id)];
            // Only the crystal tier sets the shine flag on the head cubes.
            bool shine = Tier(id) == 3;
            int kind = Kind(id);
            // The watering can has no long handle: its body sits near the grip, the spout and
            // nozzle reach further along +Z, and a handle-coloured cube sits on top.
            if (kind == Can)
            {
                VoxelFactory.Cube(pv, new Vector3(0f, 0f, 0.16f), new Vector3(0.22f, 0.24f, 0.28f), h, shine, false, true);
                VoxelFactory.Cube(pv, new Vector3(0f, 0.06f, 0.38f), new Vector3(0.05f, 0.05f, 0.22f), h, shine, false, true);
                VoxelFactory.Cube(pv, new Vector3(0f, 0.1f, 0.5f), new Vector3(0.09f, 0.09f, 0.04f), h, shine, false, true);
                VoxelFactory.Cube(pv, new Vector3(0f, 0.16f, 0.04f), new Vector3(0.04f, 0.06f, 0.16f), Handle, false, false, true);
                return;
            }
            // Every other tool shares this 0.72-long handle and differs only in the head cubes
            // added below.
            VoxelFactory.Cube(pv, new Vector3(0f, 0f, 0.32f), new Vector3(0.05f, 0.05f, 0.72f), Handle, false, false, true);
            switch (kind)
            {
                case Pick:
                    VoxelFactory.Cube(pv, new Vector3(0f, 0f, 0.66f), new Vector3(0.46f, 0.07f, 0.08f), h, shine, false, true);
                    VoxelFactory.Cube(pv, new Vector3(0.25f, 0f, 0.62f), new Vector3(0.07f, 0.06f, 0.1f), h, shine, false, true);
                    VoxelFactory.Cube(pv, new Vector3(-0.25f, 0f, 0.62f), new Vector3(0.07f, 0.06f, 0.1f), h, shine, false, true);
                    break;
                case Axe:
                    VoxelFactory.Cube(pv, new Vector3(0.11f, 0f, 0.6f), new Vector3(0.18f, 0.05f, 0.2f), h, shine, false, true);
                    VoxelFactory.Cube(pv, new Vector3(0.2f, 0f, 0.6f), new Vector3(0.04f, 0.05f, 0.28f), h, shine, false, true);
                    break;
                case Shovel:
                    VoxelFactory.Cube(pv, new Vector3(0f, 0f, 0.8f), new Vector3(0.2f, 0.03f, 0.26f), h, shine, false, true);
                    break;
                default:   // enxada
                    VoxelFactory.Cube(pv, new Vector3(0.08f, 0f, 0.67f), new Vector3(0.16f, 0.05f, 0.06f), h, shine, false, true);
                    VoxelFactory.Cube(pv, new Vector3(0.16f, 0f, 0.62f), new Vector3(0.05f, 0.05f, 0.14f), h, shine, false, true);
                    break;
            }
        }

        public static Texture2D Icon(int id)
        {
            // The icon renders the same BuildModel used in the hand, under a key made from the id.
            return BagIcons.Get("btool" + id, t => BuildModel(t, id), new Vector3(-20f, 125f, -35f));
        }
    }
}
