/*
 * Builds the Gothic cathedral decoration and holds shared colour and pattern tables for wood,
 * stone, tiles, paintings, flames, ornaments and tinted glass. CathedralModel picks one of five
 * glass palettes from c.vr and lays the stone masses. It then shapes six window columns with an
 * arch curve and fills each one row by row with coloured panes. The door and trapdoor helpers
 * carry their fixed arguments in small structs passed by ref, so each piece call lists only its
 * bounds and colour.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SelvaNex
{
    public static partial class DecoDefs
    {
        // ================== CATEDRAL — Castelo Gótico 3D ==================
        // Torreão + anexo à direita, contrafortes e 6 colunas de vitral ogival
        // (5 paletas escolhidas por c.vr).
        static void CathedralModel(DecoOut o, DecoCtx c)
        {
            Color stone = H("b8b4ac"), stoneD = Dk(stone, 0.12f);
            string[][] vq = {
                new []{"3a6aff","6ad8ff","f4f8ff","ffd34d"},
                new []{"e8304a","ff8a5a","ffd34d","7a1a3a"},
                new []{"3ac870","a8ff8a","ffd34d","1a6a4a"},
                new []{"ffb030","ffe08a","e8402a","8a4a1a"},
                new []{"9a5aff","d8b4ff","6ad8ff","3a1a6a"}};
            // Clamping sends any c.vr below 0 to the first palette and any above 4 to the last.
            // Within a palette, the four hex colours are picked by the icon index 0–3 below.
            string[] v = vq[Mathf.Clamp(c.vr, 0, vq.Length - 1)];
            Color mo = H("2a2830");
            o.B(0, 0, 6, 2.5f, 32, 10, stone);           // torreão
            o.B(13.5f, 0, 6, 16, 32, 10, stone);          // anexo
            o.B(-0.5f, 0, 3, 16.5f, 2, 10, Lt(stone, .06f));
            o.B(-.6f, 2, 5.4f, .4f, 24, 10.6f, stoneD);   // contraforte E
            o.B(15.6f, 2, 5.4f, 16.6f, 24, 10.6f, stoneD);// contraforte D
            // The six columns share the 11-unit span between the torreão, which ends at 2.5, and
            // the anexo, which starts at 13.5. That makes each column about 1.833 wide.
            float slotw = (13.5f - 2.5f) / 6f;
            for (int sl = 0; sl < 6; sl++)
            {
                float sx0 = 2.5f + sl * slotw, sx1 = sx0 + slotw, scx = (sx0 + sx1) * .5f;
                // arch is 1 at x 8, the middle of the span, and falls linearly toward the sides.
                // Slot 0 centres at 3.417, giving 1 − 4.583/5.6 ≈ 0.18; slots 2 and 3 give about
                // 0.84.
                float arch = 1f - Mathf.Abs(scx - 8f) / 5.6f;
                // The 0.55 power lifts small values, which rounds the pointed arch. Slot 0 peaks
                // at about 22 + 0.39·9.2 ≈ 25.6, slots 2 and 3 at about 30.3, and no column can
                // exceed 31.2.
                float apex = 22f + Mathf.Pow(Mathf.Clamp01(arch), .55f) * 9.2f;
                o.B(sx0, apex, 6, sx1, 32, 10, sl % 2 == 0 ? stone : stoneD);
                for (int row = 0; row < 15; row++)
                {
                    // Panes are 2 tall from y 2, and the last pane is cut at the apex. The loop
                    // stops at the first row starting at or above the apex; for slot 0 that is row
                    // 12, at y 26.
                    float ry0 = 2f + row * 2f, ry1 = Mathf.Min(ry0 + 2f, apex);
                    if (ry1 <= ry0) break;
                    int icon; float du = Mathf.Abs(sl - 2.5f), dw = Mathf.Abs(row - 10.5f);
                    // du and dw measure from the point between slots 2 and 3 and between rows 10
                    // and 11. The resulting disc covers rows 9–12 in slots 2–3 and rows 10–11 in
                    // slots 1 and 4. Inside it, rows equal to CatGlass or CatFurn take entry 2 and
                    // the rest take entry 3. Outside it, rows below 7 alternate entries 0 and 1 in
                    // a checker, and higher rows use entry 1 on every third row, shifted per
                    // column.
                    if (du * du + dw * dw < 4.5f) icon = row == CatGlass || row == CatFurn ? 2 : 3;
                    else if (row < 7) icon = (sl + row) % 2;
                    else icon = ((int)du + row) % 3 == 0 ? 1 : 0;
                    // The glass lies at depth 7.6–8.4, inside the 6–10 wall thickness.
                    o.W(sx0, ry0, 7.6f, sx1, ry1, 8.4f, A(H(v[icon]), .62f), 63);
                }
                // Each column gets a dark mullion on its left edge only, slightly deeper than the
                // glass, running up to that column's apex.
                o.B(sx0 - .15f, 2, 7.3f, sx0 + .15f, apex, 8.7f, mo);
            }
            // Odd bk places bars at y 4, 8, … 28, which is every second pane boundary, across the
            // full span.
            for (int bk = 1; bk < 15; bk += 2) o.B(2.5f, 2 + bk * 2f - .15f, 7.3f, 13.5f, 2 + bk * 2f + .15f,
                8.7f, mo);
            o.B(6.9f, 30.5f, 5.4f, 9.1f, 32.4f, 10.6f, Lt(stone, .15f)); // óculo
            // C receives only the outer block x 0–16, y 0–32, z 6–10. The base slab's forward
            // reach to z 3 lies outside it.
            o.C(0, 0, 6, 16, 32, 10);
        }

        static readonly List<DecoType> order = new List<DecoType>();

        // ================== MATERIAIS / CORES ==================
        internal static readonly string[] WoodNames = { "Carvalho", "Pinho", "Sombria", "Bambu", "\u00c9lfica" };
        internal static readonly string[] WoodCols = { "c08a52", "d8b07a", "6a4a3a", "b8c860", "9fe8ff" };

        internal static readonly string[] StoneNames =
            { "Pedregulho", "Tijolo de Pedra", "Tijolo Vermelho", "Arenito",
              "Pedra Polida", "Mármore", "Gesso", "Obsidiana" };

        internal static readonly string[] StoneCols =
            { "8a8680", "a8a49c", "b0563e", "e0c88a", "c0bcb4", "f2f0ea", "f4efe4", "3a3260" };

        // ================== TELHAS / VITRAL / ARTE 3D ==================

        internal static readonly string[] TileNames = { "Vermelha", "Azul", "Ardósia", "Verde", "Palha", "Madeira",
            "Cobre Antigo", "Roxa", "Nevada" };

        internal static readonly string[] TileCols = { "b85a3a", "3d6fb5", "4a4a58", "4a8a4a", "d8b860", "8a6040", "5aa890",
            "6a4a9a", "b85a3a" };

        /// <summary>
        /// Eight 12 by 12 grids of single-character cells, one string per row.
        /// </summary>
        static readonly string[][] Paintings = {
            new[] { "............","..ww....ww..",".wwww..wwww.","............",".....GG.....","....GGGG....","...ggggggg..","..aaaaaaaaa.","...nnnnnnn..","....nnnnn...",".....nnn....","......n....." },
            new[] { "oooooooooooo","oooyyyoooooo","ooyyyyyooxoo","ooyyyyyoxxxo","oxoyyyoxxoox","oxxxooxxoooo","oooxxxxxoooo","rrrrxxxrrrrr","rrrrrxrrrrrr","pppppppppppp","pppppppppppp","dddddddddddd" },
            new[] { "....GGGG....","..GGgggGGG..",".GGggcggggG.",".GgggggcggG.","..GGgggggG..","....nnnn....", ".....nn.....",".....nn.....","....nnnn....","...nn..nn...","gggggggggggg","GGGGGGGGGGGG" },
            new[] { "............",".....w......",".....ww.....",".....www....",".....wwww...",".....n......", "..nnnnnnnn..","...nnnnnn...","bbbbbbbbbbbb","bcbbbbbcbbbb","bbbbcbbbbbcb","bbbbbbbbbbbb" },
            new[] { "............",".....w......","....www.....","...wwsws....","..wssssss...",".sssssssss..","ssssssssss..","sssssGGsssss","ssGGGGGGGsss","GGGGGGGGGGGG", "gggggggggggg","gggggggggggg" },
            new[] { "pppppppppppp","ppoppppppopp","ppooppppoopp","ppoooooooopp","poowooowoopp","poooooooooop", "pooooknooopp","ppoooooooopp","pppoooooopp.","ppoooooooopp","pooooooooopp","pppppppppppp" },
            new[] { "dddddddddddd","ddwdddddddyd","dddddddddddd","dddddwwyyddd","ddddwwyydddd","dddwyyddddwd", "ddwydddddddd","dddddddddddd","dwdddddddwdd","dddddddddddd","GGGGGGGGGGGG","GGGGGGGGGGGG" },
            new[] { "............","....rrrr....","..rrwrrwrr..",".rrrrrrrrrr.",".rwrrrrrwrr.","...aaaaaa...", "...aannaa...","...aannaa...","gggaannaaggg","gggggggggggg","GGGGGGGGGGGG","GGGGGGGGGGGG" }
        };

        static readonly Color FlameO = new Color(1f, 0.55f, 0.18f);
        static readonly Color FlameY = new Color(1f, 0.88f, 0.4f);
        static readonly Color FlameB = new Color(0.35f, 0.75f, 1f);
        static readonly Color FlameBW = new Color(0.8f, 0.95f, 1f);
        static readonly string[] Orn = { "e8302a", "ffd34d", "3a8aff", "f4f4f4", "c040ff", "ff7a2a" };
        /// <summary>
        /// DX and DZ give the neighbour offsets +x, −x, +z and −z at matching indices, and lk holds
        /// one flag per direction in that order. Because lk is static, every caller shares it.
        /// </summary>
        static readonly int[] DX = { 1, -1, 0, 0 }, DZ = { 0, 0, 1, -1 }; static readonly bool[] lk = new bool[4];

        // Catálogo de vitral: TintNames/TintCols/TintA (alpha da vidraça) + StainedPats (7 motivos)

        static readonly string[] TintNames = { "Claro", "Fumê", "Azul", "Verde", "Âmbar", "Rosa", "Roxo", "Vermelho",
            "Fosco" };

        static readonly string[] TintCols = { "dff4ff", "5a6070", "5aa0ff", "6fd68a", "ffb040", "ff8fc0", "9a6aff",
            "e84a4a", "f4f8ff" };

        /// <summary>
        /// Pane alpha for each tint, aligned with TintNames, ranging from .26 (Claro) to .78
        /// (Fosco).
        /// </summary>
        static readonly float[] TintA = { .26f, .55f, .42f, .42f, .46f, .42f, .48f, .48f, .78f };

        static readonly string[][] StainedPats = {
            new[] { "##bbbb##","#bryyrb#","bryppyrb","bypwwpyb","bypwwpyb","bryppyrb","#bryyrb#","##bbbb##" },
            new[] { "bbbyybbb","bbbyybbb","bybyybyb","yyywwyyy","yyywwyyy","bybyybyb","bbbyybbb","bbbyybbb" },
            new[] { "ccgggccc","cggggggc","gggkgggg","cggggggc","cccooccc","cccooccc","cccooccc","gggggggg" },
            new[] { "bbbbbbcw","bbbbbccb","bwccccbb","bcbbbbbb","bccccccb","bbbbbbcb","bccccccb","cwbbbbbb" },
            new[] { "rrryyrrr","rryyyyrr","ryybbyyr","yybbbbyy","yybbbbyy","ryybbyyr","rryyyyrr","rrryyrrr" },
            new[] { "cccc#ppp","cyyc#pwp","yyyy#wwp","yooy#wpp","yyyy#wwp","cyyc#pwp","cccc#ppp","cccc#ppp" },
            new[] { "ccckkccc","ckkkkkkc","ckkyykkc","ccckkccc","cccgcccc","ccggccgc","cccgggcc","cccgcccc" } };

        [StructLayout(LayoutKind.Auto)]
        struct DoorCapture { public DecoOut o; public bool open, mir; public Color iron; }

        /// <summary>
        /// DoorPart only bundles the fixed DP arguments from a, so each call passes nothing but the box
        /// and colour.
        /// </summary>
        static void DoorPart(float u0, float u1, float y0, float y1, float t0, float t1,
            Color col, int k, ref DoorCapture a) => DP(a.o, a.open, a.mir, u0, u1, y0, y1, t0, t1, col, k);

        /// <summary>
        /// Both knob pieces use the same u and y ranges on opposite sides of t. The two iron pieces
        /// sit near y 5 and y 26.
        /// </summary>
        static void DoorHardware(Color knob, ref DoorCapture a)
        {
            DoorPart(12.6f, 14, 14.5f, 16.5f, -.9f, .5f, knob, 0, ref a);
            DoorPart(12.6f, 14, 14.5f, 16.5f, 2.5f, 3.9f, knob, 0, ref a);
            DoorPart(.4f, 2.6f, 5, 6.5f, -.25f, .4f, a.iron, 0, ref a);
            DoorPart(.4f, 2.6f, 25.5f, 27, -.25f, .4f, a.iron, 0, ref a);
        }

        [StructLayout(LayoutKind.Auto)]
        struct TrapdoorCapture { public bool open; public DecoOut o; }

        /// <summary>
        /// When closed, t is measured down from y 16, so t 0–3 gives y 13–16, and w runs along z.
        /// When open, w runs down from y 16 and t runs forward from z 13, so the same slab stands
        /// upright. If coll is set, the same bounds also go to C.
        /// </summary>
        static void TrapdoorPart(float u0, float u1, float w0, float w1, float t0, float t1, Color col, bool coll, ref TrapdoorCapture a)
        {
            if (!a.open) { a.o.B(u0, 16 - t1, w0, u1, 16 - t0, w1, col); if (coll) a.o.C(u0, 16 - t1, w0, u1, 16 - t0, w1); return; }
            a.o.B(u0, 16 - w1, 13 + t0, u1, 16 - w0, 13 + t1, col); if (coll) a.o.C(u0, 16 - w1, 13 + t0, u1, 16 - w0, 13 + t1);
        }
    }
}
