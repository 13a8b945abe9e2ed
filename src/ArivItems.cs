/*
 * Maps one-byte item codes to names, descriptions, colours, tool stats, harvesting rules, icons
 * and held 3D models. Codes below 46 are blocks and defer to VoxelBlocks. 200 and 201 are crafting
 * materials. 210-218 are tools packed as 210 + kind*3 + tier. 230-248 are weapons that defer to
 * WeaponRegistry. Icons are painted pixel by pixel into 16x16 textures and cached per code, while
 * models are assembled from VoxelFactory cubes under a socket transform.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    // ===== Itens do modo Bravanix =====
    // Tool = kind 0 Picareta, 1 Machado, 2 Pá
    // × tier 0 Madeira / 1 Pedra / 2 Ferro — cada um tem um número de usos.
    public static class ArivItems
    {
        public const byte Stick = 200, IronIngot = 201;
        /// <summary>
        /// Tool codes run kind-major, so kind and tier come back by arithmetic: StoneAxe 214 gives
        /// (214-210)/3 = 1 (Axe) and (214-210)%3 = 1 (Stone), and Tool(1, 1) = 210 + 3 + 1 = 214
        /// again.
        /// </summary>
        public const byte WoodPick = 210, StonePick = 211, IronPick = 212;
        public const byte WoodAxe = 213, StoneAxe = 214, IronAxe = 215;
        public const byte WoodShovel = 216, StoneShovel = 217, IronShovel = 218;
        public const int Pick = 0, Axe = 1, Shovel = 2;

        // Armas como itens, em 230-248.
        public const byte WeaponBase = 230;
        /// <summary>
        /// Nineteen weapon slots, 230 through 248. WeaponOf and WeaponItem clamp to 0-18, so an
        /// out-of-range value maps to the nearest end slot instead of throwing.
        /// </summary>
        public static bool IsWeapon(byte b) => b >= WeaponBase && b < WeaponBase + 19;
        public static int WeaponOf(byte b) => Mathf.Clamp(b - WeaponBase, 0, 18);
        public static byte WeaponItem(int w) => (byte)(WeaponBase + Mathf.Clamp(w, 0, 18));
        /// <summary>
        /// True for every byte from 200 up, including unnamed gaps such as 202-209, 219-229 and
        /// 249-255.
        /// </summary>
        public static bool IsItem(byte b) => b >= Stick;
        public static bool IsTool(byte b) => b >= 210 && b <= 218;
        /// <summary>
        /// ToolKind and ToolTier only give 0-2 for bytes that pass IsTool; every caller in this
        /// class checks IsTool first.
        /// </summary>
        public static int ToolKind(byte b) => (b - 210) / 3;
        public static int ToolTier(byte b)   => (b - 210) % 3;
        public static byte Tool(int kind, int tier) => (byte)(210 + kind * 3 + tier);

        static readonly string[] TierNames = { "de Madeira", "de Pedra", "de Ferro" };
        static readonly string[] KindNames = { "Picareta", "Machado", "Pá" };
        static readonly Color Wood = new Color(.62f, .45f, .27f), StoneC = new Color(.55f, .55f, .6f), Iron = new Color(.86f, .86f, .9f);

        /// <summary>
        /// Checks run from specific to general. A byte below 46 indexes VoxelBlocks.Names, and
        /// anything else unmatched, such as 205, yields "?".
        /// </summary>
        public static string Name(byte b)
        {
            if (b == Stick) return "Graveto";
            if (b == IronIngot) return "Lingote de Ferro";
            if (IsTool(b)) return KindNames[ToolKind(b)] + " " + TierNames[ToolTier(b)];
            if (IsWeapon(b)) return WeaponRegistry.Names[WeaponOf(b)];
            return b < 46 ? VoxelBlocks.Names[b] : "?";
        }
        /// <summary>
        /// Weapons return their class name from WeaponRegistry, tools a text chosen by kind, and
        /// every other byte an empty string.
        /// </summary>
        public static string Desc(byte b)
        {
            if (IsWeapon(b)) return WeaponRegistry.ClassName(WeaponOf(b));
            if (!IsTool(b)) return "";
            int k = ToolKind(b);
            return k == 0 ? "Pedras e minérios mais rápido" : k == 1 ? "Madeira mais rápido" : "Terra, areia, neve e cascalho mais rápido";
        }
        /// <summary>
        /// Tier 0 is the wood colour moved 15% toward white. Any tier other than 0 or 1 falls
        /// through to iron.
        /// </summary>
        public static Color TierColor(int tier) => tier == 0 ? Color.Lerp(Wood, Color.white, .15f) : tier == 1 ? StoneC : Iron;
        public static Color ItemColor(byte b)
        {
            if (b == Stick) return Wood;
            if (b == IronIngot) return Iron;
            if (IsTool(b)) return TierColor(ToolTier(b));
            if (IsWeapon(b)) return WeaponRegistry.Sample(WeaponOf(b)).FxColor;
            return b < 46 ? VoxelBlocks.ItemColor(b) : Color.white;
        }
        /// <summary>
        /// Durability grows with tier (70, 160, 360), while non-tools report 0. Speed follows the
        /// same tier order and returns 1 for non-tools.
        /// </summary>
        public static int MaxUses(byte b) => IsTool(b) ? (ToolTier(b) == 0 ? 70 : ToolTier(b) == 1 ? 160 : 360) : 0;
        // multiplicador de velocidade com a ferramenta
        public static float Speed(byte b) => IsTool(b) ? (ToolTier(b) == 0 ? 2.2f : ToolTier(b) == 1 ? 3.6f : 5.6f) : 1f;
        /// <summary>
        /// Returns the tool kind (Pick, Axe, Shovel) that suits a block code, or -1 when no tool
        /// kind is listed for it.
        /// </summary>
        public static int NeedKind(byte b)
        {
            switch (b)
            {   // picareta
                case 3: case 5: case 7: case 11: case 12: case 13: case 14: case 15: case 18:
                case 29: case 31: case 35: case 42: case 44: case 45: return Pick;
                // machado
                case 9: case 17: case 21: case 25: case 26: case 27: return Axe;
                // pá
                case 1: case 2: case 4: case 6: case 19: case 20: case 22:
                case 30: case 32: case 33: case 36: case 39: case 41: return Shovel;
                default: return -1;
            }
        }
        /// <summary>
        /// Only four block codes have a tier requirement: 13 needs tier 1 or above, and 14, 35 and
        /// 42 need tier 2. Everything else returns -1.
        /// </summary>
        public static int NeedTier(byte b)   // mínimo pra quebrar o minério
        {
            switch (b)
            {
                case 14: case 35: case 42: return 2;
                case 13: return 1;
                default: return -1;
            }
        }

        /// <summary>
        /// Static cache shared by every caller. Entries are never removed, so each code's texture
        /// is built once per session.
        /// </summary>
        static readonly Dictionary<byte, Texture2D> icons = new Dictionary<byte, Texture2D>();
        public static Texture2D Icon(byte b)
        {
            // A weapon uses its type icon when ItemIcons provides one. If not, it falls through to
            // the cache and the procedural painter like any other code.
            if (IsWeapon(b)) { var wt = ItemIcons.WeaponTypeIcon(WeaponOf(b)); if (wt != null) return wt; }
            if (icons.TryGetValue(b, out var t) && t != null) return t;
            // Pixels left unwritten keep default(Color), fully transparent. A code matching none
            // of the branches below still yields a cached, empty 16x16 texture.
            var px = new Color[16 * 16];
            // P discards coordinates outside the grid, so shapes may overrun the edge. The index
            // is row-major, and SetPixels puts row 0 at the bottom, so larger y is higher on
            // screen.
            System.Action<int, int, Color> P = (x, y, c) => { if (x >= 0 && y >= 0 && x < 16 && y < 16) px[y * 16 + x] = c; };
            Color handle = new Color(.55f, .38f, .22f), handleDk = new Color(.36f, .24f, .13f);
            if (b == Stick)
            {   // graveto na diagonal
                for (int i = 2; i < 14; i++) { P(i, i, handle); P(i + 1, i, handleDk); }
            }
            else if (b == IronIngot)
            {   // lingote: barrinha com brilho
                Color hi = new Color(.86f, .87f, .92f), sh = new Color(.55f, .56f, .62f), sp = Color.white;
                // Each pair of rows trims one pixel per side: y 4-5 spans x 2-13, y 6-7 spans
                // 3-12, and y 8-9 spans 4-11. The top row is white and the bottom row shaded.
                for (int y = 4; y < 10; y++)
                    for (int x = 2 + ((y - 4) / 2); x < 14 - ((y - 4) / 2); x++) P(x, y, y == 9 ? sp : (y == 4 ? sh : hi));
            }
            else if (IsTool(b))
            {
                int kind = ToolKind(b);
                // Forces full opacity so the head never comes out translucent, whatever alpha
                // TierColor returns.
                var head = TierColor(ToolTier(b)); head.a = 1;
                Color headDk = Color.Lerp(head, Color.black, .35f), headHi = Color.Lerp(head, Color.white, .45f);
                for (int i = 1; i < 12; i++) { P(i, i, handle); P(i + 1, i, handleDk); }   // cabo na diagonal
                if (kind == 0)
                {   // picareta: cabeça em V no topo
                    int[,] pts = { { 5, 14 }, { 6, 14 }, { 7, 14 }, { 8, 13 }, { 9, 13 }, { 10, 12 }, { 11, 12 }, { 12, 11 }, { 13, 10 }, { 13, 9 }, { 14, 8 }, { 14, 7 }, { 14, 6 } };
                    // Every head point gets a dark twin one pixel down and left, giving a drop
                    // shadow.
                    for (int i = 0; i < pts.GetLength(0); i++) { P(pts[i, 0], pts[i, 1], head); P(pts[i, 0] - 1, pts[i, 1] - 1, headDk); }
                    P(5, 14, headHi); P(14, 6, headHi); P(11, 12, headHi);
                }
                else if (kind == 1)
                {   // machado: cunha curva
                    // Integer division makes a stepped wedge. At y=15 it spans x 7-11, at y=13 x
                    // 7-10, and at y=9 only x 7-8. The left column and top row are highlighted.
                    for (int y = 9; y < 16; y++) for (int x = 7; x < 12; x++)
                        { if ((x - 7) + ((15 - y) / 2) < 5) P(x, y, x == 7 || y == 15 ? headHi : head); }
                    for (int y = 9; y < 16; y++) P(12, y, headDk);
                }
                else
                {   // pá: pá arredondada
                    // Draws a disc of radius about 2.74 (√7.5) centred on (13,13), clipped by the
                    // 16-pixel edge. dx+dy above 1.5 lights the upper-right, and below -1.5
                    // darkens the lower-left.
                    for (int y = 11; y < 16; y++) for (int x = 11; x < 16; x++)
                    {
                        float dx = x - 13f, dy = y - 13f;
                        if (dx * dx + dy * dy < 7.5f) P(x, y, dx + dy > 1.5f ? headHi : (dx + dy < -1.5f ? headDk : head));
                    }
                }
            }
            // Point filtering and clamping keep the 16x16 pixel art sharp at any display size.
            var tex = new Texture2D(16, 16, TextureFormat.RGBA32, false); tex.filterMode = FilterMode.Point; tex.wrapMode = TextureWrapMode.Clamp;
            // HideAndDontSave keeps the runtime texture out of the hierarchy and saved scenes and
            // out of unused-asset unloading, which suits a cache held for the whole session.
            tex.hideFlags = HideFlags.HideAndDontSave;
            t = tex; t.SetPixels(px); t.Apply(); icons[b] = t; return t;
        }

        /// <summary>
        /// These entries are weapon indices in the 0-18 range, not item bytes. WeaponItem converts
        /// them, and the first one matches pickWeapon's default of 8.
        /// </summary>
        public static readonly int[] StarterWeapons = { 8, 5, 3, 11, 12 };

        // Modelo do item equipado, filho do socket.
        public static void BuildModel(Transform socket, byte b)
        {
            var stick = new Color(.5f, .34f, .2f);
            // If building the registry weapon's model throws, a thin bar in the weapon's effect
            // colour is placed instead, so the hand is never left empty.
            if (IsWeapon(b)) { try { WeaponRegistry.Create(WeaponOf(b)).BuildModel(socket, false); } catch { VoxelFactory.Cube(socket, new Vector3(0, 0, .3f), new Vector3(.08f, .08f, .7f), ItemColor(b), false, false, true, "v"); } return; }
            // Stick and any other non-tool item appear as one cube: a long thin rod for the stick
            // and a 0.26 block for everything else.
            if (!IsTool(b)) { var col = ItemColor(b); VoxelFactory.Cube(socket, new Vector3(0, 0, .16f), b == Stick ? new Vector3(.06f, .06f, .5f) : Vector3.one * .26f, col, false, false, true, "v"); return; }
            int kind = ToolKind(b); var head = TierColor(ToolTier(b)); var headDk = Color.Lerp(head, Color.black, .3f);
            // Every tool shares a handle along +z plus a darker pommel cap behind the grip at z
            // -0.1. Only the head parts below differ by kind.
            VoxelFactory.Cube(socket, new Vector3(0, 0, .28f), new Vector3(.07f, .07f, .85f), stick, false, false, true, "v");
            VoxelFactory.Cube(socket, new Vector3(0, 0, -.1f), new Vector3(.09f, .09f, .08f), Color.Lerp(stick, Color.black, .4f), false, false, true, "v");
            if (kind == 0)
            {
                // The pick is a wide crossbar with dark tips at x ±0.36 and a dark collar where it
                // meets the handle.
                VoxelFactory.Cube(socket, new Vector3(0, 0, .66f), new Vector3(.62f, .1f, .12f), head, false, false, true, "v");
                VoxelFactory.Cube(socket, new Vector3(.36f, 0, .6f), new Vector3(.12f, .08f, .12f), headDk, false, false, true, "v");
                VoxelFactory.Cube(socket, new Vector3(-.36f, 0, .6f), new Vector3(.12f, .08f, .12f), headDk, false, false, true, "v");
                VoxelFactory.Cube(socket, new Vector3(0, 0, .66f), new Vector3(.14f, .14f, .16f), headDk, false, false, true, "v");
            }
            else if (kind == 1)
            {
                // The axe blade sits off to +x, with a lighter edge strip at its outer side (x
                // 0.33) and a dark collar at the handle.
                VoxelFactory.Cube(socket, new Vector3(.17f, 0, .6f), new Vector3(.3f, .06f, .3f), head, false, false, true, "v");
                VoxelFactory.Cube(socket, new Vector3(.33f, 0, .6f), new Vector3(.05f, .07f, .36f), Color.Lerp(head, Color.white, .4f), false, false, true, "v");
                VoxelFactory.Cube(socket, new Vector3(0, 0, .6f), new Vector3(.12f, .12f, .16f), headDk, false, false, true, "v");
            }
            else
            {
                // The shovel has a flat blade near the top, a lighter strip at its tip (z 0.94)
                // and a dark neck below it.
                VoxelFactory.Cube(socket, new Vector3(0, 0, .78f), new Vector3(.26f, .05f, .3f), head, false, false, true, "v");
                VoxelFactory.Cube(socket, new Vector3(0, 0, .94f), new Vector3(.18f, .05f, .06f), Color.Lerp(head, Color.white, .35f), false, false, true, "v");
                VoxelFactory.Cube(socket, new Vector3(0, 0, .62f), new Vector3(.1f, .08f, .06f), headDk, false, false, true, "v");
            }
        }
    }
}
