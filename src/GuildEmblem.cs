/*
 * Stores a guild emblem as a 24x24 grid of palette indices with a 16-entry palette, and moves it
 * between the grid, a texture and a compact text form. FromPattern fills the grid and palette from
 * a 16x16 character pattern, Paint turns grid and palette into texture pixels, and Encode/Decode
 * convert to and from the text form. The caller owns the cells array (at least 576 entries to hold
 * the whole grid) and the palette array, and the methods write into them. Valid and Decode share
 * Raw, so a string Valid accepts is one Decode can read.
 */
using System;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Brasão desenhado da guilda: grade 24x24 de índices (0 = vazio) numa paleta de 16 cores
    /// (0 sem uso). No fio e no save vira texto: "E1:" + base64 de 15 cores RGB (paleta 1..15)
    /// e 288 bytes com duas células por byte.
    /// </summary>
    public static class GuildEmblem
    {
        /// <summary>
        /// Colors is 16, but index 0 means empty and is never stored, so only 15 palette entries
        /// travel.
        /// </summary>
        public const int Size = 24, Colors = 16;
        const string Head = "E1:";
        /// <summary>
        /// PalBytes = 15*3 = 45 and CellBytes = 576/2 = 288, so an encoded emblem is always 333 raw
        /// bytes.
        /// </summary>
        const int PalBytes = (Colors - 1) * 3, CellBytes = Size * Size / 2, Bytes = PalBytes + CellBytes;

        // paleta padrão de um desenho novo (1..3 vêm da cor da guilda)
        static readonly Color32[] Base = {
            new Color32(0, 0, 0, 0), new Color32(0, 0, 0, 255), new Color32(0, 0, 0, 255), new Color32(0, 0, 0, 255),
            new Color32(255, 255, 255, 255), new Color32(20, 20, 26, 255), new Color32(255, 211, 77, 255), new Color32(217, 67, 63, 255),
            new Color32(61, 138, 216, 255), new Color32(90, 200, 110, 255), new Color32(180, 107, 255, 255), new Color32(255, 154, 60, 255),
            new Color32(99, 230, 255, 255), new Color32(139, 90, 60, 255), new Color32(160, 160, 170, 255), new Color32(255, 143, 192, 255) };

        public static Texture2D NewTex()
        {
            // Point filtering keeps the 24 cells as sharp squares when the texture is drawn
            // larger.
            return new Texture2D(Size, Size, TextureFormat.RGBA32, false)
            { filterMode = FilterMode.Point, wrapMode = TextureWrapMode.Clamp, hideFlags = HideFlags.HideAndDontSave };
        }

        /// <summary>
        /// A null grid counts as empty, like a grid of all zeros.
        /// </summary>
        public static bool IsEmpty(byte[] cells)
        {
            if (cells == null) return true;
            foreach (byte b in cells) if (b != 0) return false;
            return true;
        }

        /// <summary>Monta a grade a partir de um ícone 16x16 (os códigos de ItemIcons), centrado.</summary>
        public static void FromPattern(string[] pat, Color colA, byte[] cells, Color32[] pal)
        {
            // The palette is reset before the null-pattern check, so a null pattern still yields a
            // cleared grid with the default palette.
            if (cells == null || pal == null) return;
            Array.Clear(cells, 0, cells.Length);
            for (int i = 0; i < pal.Length && i < Base.Length; i++) pal[i] = Base[i];
            pal[1] = colA;
            pal[2] = Color.Lerp(colA, Color.white, 0.45f);
            pal[3] = Color.Lerp(colA, Color.black, 0.35f);
            // Lerp keeps colA's alpha, so alpha is forced opaque on the three derived shades.
            for (int i = 1; i <= 3; i++) pal[i].a = 255;
            if (pat == null) return;
            // off is (24-16)/2 = 4, so pattern cell (0,0) lands at grid index 4*24+4 = 100 and the
            // pattern sits centred with a 4-cell border.
            const int off = (Size - 16) / 2;
            for (int row = 0; row < 16 && row < pat.Length; row++)
                for (int col = 0; col < 16 && col < pat[row].Length; col++)
                {
                    byte v;
                    switch (pat[row][col])
                    {
                        case 'b': v = 1; break;
                        case 'h': case 'l': case 'c': case 'r': v = 2; break;
                        case 'd': case 'k': case 'y': v = 3; break;
                        case 'w': case 'p': v = 4; break;
                        case 'g': v = 6; break;
                        case 'e': v = 12; break;
                        case '.': case ' ': v = 0; break;
                        // Any character not listed, including upper case, becomes colour 5.
                        default: v = 5; break;
                    }
                    int idx = (off + row) * Size + off + col;
                    if (idx < cells.Length) cells[idx] = v;
                }
        }

        /// <summary>Pinta a textura: células na cor da paleta, vazio na cor de fundo, moldura mais escura.</summary>
        public static void Paint(Texture2D tex, byte[] cells, Color32[] pal, Color colB, Color32[] buf)
        {
            if (tex == null || cells == null || pal == null) return;
            int w = tex.width, h = tex.height;
            // A missing or wrongly sized buffer is replaced by a local array, so the caller's buf
            // is only reused when it already fits.
            if (buf == null || buf.Length != w * h) buf = new Color32[w * h];
            Color32 back = colB, rim = Color.Lerp(colB, Color.black, 0.45f);
            back.a = rim.a = 255;
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    // Works for any texture size; on a 48x48 texture, x = 47 maps to cell 47*24/48
                    // = 23, and y is flipped because texture row 0 is the bottom.
                    int cx = x * Size / w, cy = (h - 1 - y) * Size / h;   // linha 0 da grade fica no topo
                    byte v = cells[cy * Size + cx];
                    bool edge = cx == 0 || cy == 0 || cx == Size - 1 || cy == Size - 1;
                    // Indices at or past the palette length are treated as empty and show the
                    // background or rim.
                    Color32 c = v != 0 && v < pal.Length ? pal[v] : (edge ? rim : back);
                    c.a = 255;
                    buf[y * w + x] = c;
                }
            tex.SetPixels32(buf);
            tex.Apply();
        }

        public static string Encode(byte[] cells, Color32[] pal)
        {
            var b = new byte[Bytes];
            for (int i = 1; i < Colors; i++)
            {
                Color32 c = pal != null && i < pal.Length ? pal[i] : new Color32(0, 0, 0, 255);
                b[(i - 1) * 3] = c.r; b[(i - 1) * 3 + 1] = c.g; b[(i - 1) * 3 + 2] = c.b;
            }
            for (int i = 0; i < Size * Size; i += 2)
            {
                // Each value is masked to 4 bits, so grid values above 15 lose their high bits;
                // even cells fill the low nibble and odd cells the high one.
                int lo = cells != null && i < cells.Length ? cells[i] & 15 : 0;
                int hi = cells != null && i + 1 < cells.Length ? cells[i + 1] & 15 : 0;
                b[PalBytes + i / 2] = (byte)(lo | (hi << 4));
            }
            return Head + Convert.ToBase64String(b);
        }

        static byte[] Raw(string data)
        {
            if (string.IsNullOrEmpty(data) || !data.StartsWith(Head, StringComparison.Ordinal)) return null;
            // 333 bytes encode to (333+2)/3*4 = 444 base64 characters, so longer strings are
            // rejected before decoding.
            if (data.Length > Head.Length + (Bytes + 2) / 3 * 4) return null;
            try
            {
                byte[] b = Convert.FromBase64String(data.Substring(Head.Length));
                // A string that decodes but has the wrong byte count is rejected as well.
                return b.Length == Bytes ? b : null;
            }
            catch (FormatException) { return null; }
        }

        public static bool Valid(string data) => Raw(data) != null;

        /// <summary>Lê o texto para a grade e a paleta; false (sem mexer em nada) se for inválido ou vazio.</summary>
        public static bool Decode(string data, byte[] cells, Color32[] pal)
        {
            byte[] b = Raw(data);
            // Everything is checked before the first write, so a false result leaves cells and pal
            // as they were.
            if (b == null || cells == null || pal == null) return false;
            if (pal.Length > 0) pal[0] = new Color32(0, 0, 0, 0);
            for (int i = 1; i < Colors && i < pal.Length; i++)
                pal[i] = new Color32(b[(i - 1) * 3], b[(i - 1) * 3 + 1], b[(i - 1) * 3 + 2], 255);
            for (int i = 0; i < Size * Size && i < cells.Length; i++)
            {
                byte p = b[PalBytes + i / 2];
                cells[i] = (byte)((i & 1) == 0 ? p & 15 : p >> 4);
            }
            return true;
        }
    }
}
