// Stand-in for UnityEngine's textures (Unity can't be had here): Texture, Texture2D (a real pixel array),
// RenderTexture (a size and settings; its content is blank), RenderTextureDescriptor, Sprite and the texture enums.
using System;
using UnityEngine.Experimental.Rendering;

namespace UnityEngine
{
    /// <summary>
    /// Texture2D stores pixels as Color values rounded to what its format can hold. SetPixel,
    /// SetPixels, SetPixelData and LoadRawTextureData write that array, and GetPixelBilinear and
    /// GetPixels32 read it back. RenderTexture tracks only size, format and a created flag.
    /// </summary>
    public enum TextureFormat { Alpha8 = 1, ARGB32 = 5, RGB24 = 3, RGBA32 = 4, R8 = 63 }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum RenderTextureFormat { ARGB32 = 0, Default = 7, DefaultHDR = 9 }
    [Flags] public enum CopyTextureSupport { RTToTexture = 16 }

    public class Texture : Object
    {
        protected int w, h;
        public int width => w;
        public int height => h;
        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public int anisoLevel { get; set; } = 1;
    }

    public class Texture2D : Texture
    {
        Color[] px;
        internal TextureFormat format { get; private set; }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
        /// <summary>
        /// mipChain and linear are ignored here. Unity uses them for the mip count and colour
        /// space, but this stub keeps a single level with no conversion.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            w = Math.Max(1, width); h = Math.Max(1, height); format = textureFormat;
            px = new Color[w * h];
        }
        /// <summary>
        /// format is ignored here. The texture is always RGBA32, whatever GraphicsFormat was asked
        /// for.
        /// </summary>
        public Texture2D(int width, int height, GraphicsFormat format, TextureCreationFlags flags)
            : this(width, height, TextureFormat.RGBA32, (flags & TextureCreationFlags.MipChain) != 0) { }

        static Texture2D white;
        public static Texture2D whiteTexture
        {
            get
            {
                if (white == null)
                {
                    white = new Texture2D(4, 4, TextureFormat.RGBA32, false) { name = "WhiteTexture" };
                    for (int i = 0; i < white.px.Length; i++) white.px[i] = new Color(1f, 1f, 1f, 1f);
                }
                return white;
            }
        }

        // O formato guarda só os canais que tem: R8 só vermelho, Alpha8 só alfa, RGB24 alfa 1.
        Color Store(Color c)
        {
            switch (format)
            {
                case TextureFormat.R8: return new Color(Q(c.r), 0f, 0f, 1f);
                case TextureFormat.Alpha8: return new Color(1f, 1f, 1f, Q(c.a));
                case TextureFormat.RGB24: return new Color(Q(c.r), Q(c.g), Q(c.b), 1f);
                default: return new Color(Q(c.r), Q(c.g), Q(c.b), Q(c.a));
            }
        }
        static float Q(float v) => (float)Math.Round(Math.Clamp(v, 0f, 1f) * 255f) / 255f;
        static Color ToColor(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
        static Color32 ToColor32(Color c) => new Color32((byte)Math.Round(Math.Clamp(c.r, 0f, 1f) * 255f), (byte)Math.Round(Math.Clamp(c.g, 0f, 1f) * 255f),
            (byte)Math.Round(Math.Clamp(c.b, 0f, 1f) * 255f), (byte)Math.Round(Math.Clamp(c.a, 0f, 1f) * 255f));

        int Wrap(int v, int size)
        {
            if (wrapMode == TextureWrapMode.Repeat) { v %= size; return v < 0 ? v + size : v; }
            return Math.Clamp(v, 0, size - 1);
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= w || y >= h) return;
            px[y * w + x] = Store(color);
        }
        /// <summary>
        /// Private here, while Unity's Texture2D.GetPixel is public. Outside code can read single
        /// pixels only through GetPixelBilinear or GetPixels32.
        /// </summary>
        Color GetPixel(int x, int y) => px[Wrap(y, h) * w + Wrap(x, w)];

        public Color GetPixelBilinear(float u, float v)
        {
            float fx = u * w - 0.5f, fy = v * h - 0.5f;
            int x0 = (int)Math.Floor(fx), y0 = (int)Math.Floor(fy);
            float tx = fx - x0, ty = fy - y0;
            Color a = GetPixel(x0, y0), b = GetPixel(x0 + 1, y0), c = GetPixel(x0, y0 + 1), d = GetPixel(x0 + 1, y0 + 1);
            return Color.Lerp(Color.Lerp(a, b, tx), Color.Lerp(c, d, tx), ty);
        }

        public void SetPixels(Color[] colors)
        {
            int n = Math.Min(colors.Length, px.Length);
            for (int i = 0; i < n; i++) px[i] = Store(colors[i]);
        }
        public void SetPixels32(Color32[] colors)
        {
            int n = Math.Min(colors.Length, px.Length);
            for (int i = 0; i < n; i++) px[i] = Store(ToColor(colors[i]));
        }
        public Color32[] GetPixels32()
        {
            var r = new Color32[px.Length];
            for (int i = 0; i < px.Length; i++) r[i] = ToColor32(px[i]);
            return r;
        }

        // Dados crus no layout do formato (1, 3 ou 4 bytes por pixel).
        public void LoadRawTextureData(byte[] data) => LoadBytes(data, 0);
        void LoadBytes(byte[] data, int start)
        {
            int bpp = format == TextureFormat.R8 || format == TextureFormat.Alpha8 ? 1 : format == TextureFormat.RGB24 ? 3 : 4;
            int n = Math.Min(px.Length, (data.Length - start) / bpp);
            for (int i = 0, o = start; i < n; i++, o += bpp)
            {
                switch (format)
                {
                    case TextureFormat.R8: px[i] = new Color(data[o] / 255f, 0f, 0f, 1f); break;
                    case TextureFormat.Alpha8: px[i] = new Color(1f, 1f, 1f, data[o] / 255f); break;
                    case TextureFormat.RGB24: px[i] = new Color(data[o] / 255f, data[o + 1] / 255f, data[o + 2] / 255f, 1f); break;
                    case TextureFormat.ARGB32: px[i] = new Color(data[o + 1] / 255f, data[o + 2] / 255f, data[o + 3] / 255f, data[o] / 255f); break;
                    default: px[i] = new Color(data[o] / 255f, data[o + 1] / 255f, data[o + 2] / 255f, data[o + 3] / 255f); break;
                }
            }
        }

        public void SetPixelData<T>(T[] data, int mipLevel, int sourceDataStartIndex = 0) where T : struct
        {
            // Any mip level other than 0 is silently skipped, since this stub keeps no mip levels.
            if (mipLevel != 0) return;
            if (data is byte[] b) { LoadBytes(b, sourceDataStartIndex); return; }
            if (data is Color32[] c32)
            {
                int n = Math.Min(px.Length, c32.Length - sourceDataStartIndex);
                for (int i = 0; i < n; i++) px[i] = Store(ToColor(c32[sourceDataStartIndex + i]));
                return;
            }
            if (data is Color[] c)
            {
                int n = Math.Min(px.Length, c.Length - sourceDataStartIndex);
                for (int i = 0; i < n; i++) px[i] = Store(c[sourceDataStartIndex + i]);
                return;
            }
            throw new ArgumentException("SetPixelData: tipo de dado não suportado: " + typeof(T).Name);
        }

        // O alvo ativo nunca recebe desenho: o que se lê dele é transparente.
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            int sw = (int)source.width, sh = (int)source.height;
            for (int y = 0; y < sh; y++)
                for (int x = 0; x < sw; x++)
                    SetPixel(destX + x, destY + y, new Color(0f, 0f, 0f, 0f));
        }

        /// <summary>
        /// Empty here. In Unity, Apply uploads the pixels and, with makeNoLongerReadable, makes
        /// later reads fail. Here the array stays readable.
        /// </summary>
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }

        internal void CopyFrom(Texture2D src)
        {
            int cw = Math.Min(w, src.w), ch = Math.Min(h, src.h);
            for (int y = 0; y < ch; y++)
                for (int x = 0; x < cw; x++)
                    px[y * w + x] = Store(src.px[y * src.w + x]);
        }
    }

    public struct RenderTextureDescriptor
    {
        internal int width, height;
        internal RenderTextureFormat colorFormat;
        public int msaaSamples { get; set; }
        public int depthBufferBits { get; set; }
        internal RenderTextureDescriptor(int width, int height, RenderTextureFormat colorFormat, int depthBufferBits)
        {
            this.width = width; this.height = height; this.colorFormat = colorFormat;
            msaaSamples = 1; this.depthBufferBits = depthBufferBits;
        }
    }

    public class RenderTexture : Texture
    {
        int aa = 1, depthBits;
        bool created;
        RenderTextureFormat fmt;

        public static RenderTexture active { get; set; }

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            w = width; h = height; depthBits = depth; fmt = format;
        }
        public RenderTexture(RenderTextureDescriptor desc) : this(desc.width, desc.height, desc.depthBufferBits, desc.colorFormat)
        {
            aa = Math.Max(1, desc.msaaSamples);
        }

        /// <summary>
        /// Fixed here: Unity reports the format the texture was made with, while this stub reports
        /// R8G8B8A8_UNorm for every format.
        /// </summary>
        public GraphicsFormat graphicsFormat => GraphicsFormat.R8G8B8A8_UNorm;
        public int antiAliasing { get => aa; set => aa = Math.Max(1, value); }
        public RenderTextureDescriptor descriptor =>
            new RenderTextureDescriptor(w, h, fmt, depthBits) { msaaSamples = aa };

        public bool Create() { created = true; return true; }
        public bool IsCreated() => created;
        public void Release() { created = false; }

        /// <summary>
        /// Unity may hand back a pooled texture. Here each call makes a new one already marked
        /// created.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format) =>
            new RenderTexture(width, height, depthBuffer, format) { created = true };
        public static RenderTexture GetTemporary(RenderTextureDescriptor desc) => new RenderTexture(desc) { created = true };
        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (temp == null) return;
            temp.Release();
            if (active == temp) active = null;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        internal Rect rect { get; private set; }
        internal Vector2 pivot { get; private set; }
        internal float pixelsPerUnit { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) =>
            new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit };
    }
}
