// Stand-in for UnityEngine's colours (Unity can't be had here): Color, Color32, ColorUtility, Gradient and its keys.
using System;
using System.Globalization;

namespace UnityEngine
{
    public struct Color : IEquatable<Color>
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public Color(float r, float g, float b) { this.r = r; this.g = g; this.b = b; a = 1f; }

        public static Color white => new Color(1f, 1f, 1f, 1f);
        public static Color black => new Color(0f, 0f, 0f, 1f);
        public static Color clear => new Color(0f, 0f, 0f, 0f);
        public static Color gray => new Color(0.5f, 0.5f, 0.5f, 1f);
        public static Color red => new Color(1f, 0f, 0f, 1f);
        public static Color magenta => new Color(1f, 0f, 1f, 1f);

        public float grayscale => 0.299f * r + 0.587f * g + 0.114f * b;

        public static Color Lerp(Color x, Color y, float t) => LerpUnclamped(x, y, Mathf.Clamp01(t));
        public static Color LerpUnclamped(Color x, Color y, float t)
            => new Color(x.r + (y.r - x.r) * t, x.g + (y.g - x.g) * t, x.b + (y.b - x.b) * t, x.a + (y.a - x.a) * t);

        public static Color operator +(Color x, Color y) => new Color(x.r + y.r, x.g + y.g, x.b + y.b, x.a + y.a);
        public static Color operator -(Color x, Color y) => new Color(x.r - y.r, x.g - y.g, x.b - y.b, x.a - y.a);
        public static Color operator *(Color x, Color y) => new Color(x.r * y.r, x.g * y.g, x.b * y.b, x.a * y.a);
        public static Color operator *(Color x, float d) => new Color(x.r * d, x.g * d, x.b * d, x.a * d);
        public static Color operator *(float d, Color x) => new Color(x.r * d, x.g * d, x.b * d, x.a * d);
        public static Color operator /(Color x, float d) => new Color(x.r / d, x.g / d, x.b / d, x.a / d);
        public static bool operator ==(Color x, Color y) => (Vector4)x == (Vector4)y;
        public static bool operator !=(Color x, Color y) => !(x == y);
        public static implicit operator Vector4(Color c) => new Vector4(c.r, c.g, c.b, c.a);
        public static implicit operator Color(Vector4 v) => new Color(v.x, v.y, v.z, v.w);

        public static Color HSVToRGB(float H, float S, float V) => HSVToRGB(H, S, V, true);
        public static Color HSVToRGB(float H, float S, float V, bool hdr)
        {
            if (S <= 0f) return Clip(new Color(V, V, V, 1f), hdr);
            float h = (H - (float)Math.Floor(H)) * 6f;
            int sector = (int)Math.Floor(h);
            float f = h - sector;
            float p = V * (1f - S), q = V * (1f - S * f), t = V * (1f - S * (1f - f));
            Color c;
            switch (sector)
            {
                case 0: c = new Color(V, t, p); break;
                case 1: c = new Color(q, V, p); break;
                case 2: c = new Color(p, V, t); break;
                case 3: c = new Color(p, q, V); break;
                case 4: c = new Color(t, p, V); break;
                default: c = new Color(V, p, q); break;
            }
            return Clip(c, hdr);
        }
        static Color Clip(Color c, bool hdr) => hdr ? c : new Color(Mathf.Clamp01(c.r), Mathf.Clamp01(c.g), Mathf.Clamp01(c.b), 1f);

        public static void RGBToHSV(Color rgb, out float H, out float S, out float V)
        {
            float max = Math.Max(rgb.r, Math.Max(rgb.g, rgb.b));
            float min = Math.Min(rgb.r, Math.Min(rgb.g, rgb.b));
            float d = max - min;
            V = max;
            S = max > 0f ? d / max : 0f;
            if (d <= 0f) { H = 0f; return; }
            float h;
            if (max == rgb.r) h = (rgb.g - rgb.b) / d;
            else if (max == rgb.g) h = 2f + (rgb.b - rgb.r) / d;
            else h = 4f + (rgb.r - rgb.g) / d;
            h /= 6f;
            if (h < 0f) h += 1f;
            H = h;
        }

        public bool Equals(Color o) => r.Equals(o.r) && g.Equals(o.g) && b.Equals(o.b) && a.Equals(o.a);
        public override bool Equals(object o) => o is Color c && Equals(c);
        public override int GetHashCode() => ((Vector4)this).GetHashCode();
        public override string ToString() => ToString("F3");
        public string ToString(string format) => "RGBA(" + r.ToString(format, CultureInfo.InvariantCulture) + ", " + g.ToString(format, CultureInfo.InvariantCulture) + ", " + b.ToString(format, CultureInfo.InvariantCulture) + ", " + a.ToString(format, CultureInfo.InvariantCulture) + ")";
    }

    public struct Color32 : IEquatable<Color32>
    {
        public byte r, g, b, a;
        public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }

        static byte ToByte(float f) => (byte)Math.Round(Mathf.Clamp01(f) * 255f);
        public static implicit operator Color32(Color c) => new Color32(ToByte(c.r), ToByte(c.g), ToByte(c.b), ToByte(c.a));
        public static implicit operator Color(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);

        public bool Equals(Color32 o) => r == o.r && g == o.g && b == o.b && a == o.a;
        public override bool Equals(object o) => o is Color32 c && Equals(c);
        public override int GetHashCode() => r | g << 8 | b << 16 | a << 24;
        public override string ToString() => "RGBA(" + r + ", " + g + ", " + b + ", " + a + ")";
    }

    public static class ColorUtility
    {
        public static string ToHtmlStringRGB(Color color)
        {
            Color32 c = color;
            return c.r.ToString("X2") + c.g.ToString("X2") + c.b.ToString("X2");
        }

        // "#RGB", "#RGBA", "#RRGGBB", "#RRGGBBAA" ou um nome de cor HTML comum.
        public static bool TryParseHtmlString(string htmlString, out Color color)
        {
            color = new Color(0f, 0f, 0f, 1f);
            if (string.IsNullOrEmpty(htmlString)) return false;
            string s = htmlString.Trim();
            if (s[0] != '#')
            {
                string hex = Named(s.ToLowerInvariant());
                if (hex == null) return false;
                s = "#" + hex;
            }
            s = s.Substring(1);
            foreach (char ch in s) if (!Uri.IsHexDigit(ch)) return false;
            byte r, g, b, a = 255;
            if (s.Length == 3 || s.Length == 4)
            {
                r = (byte)(Convert.ToByte(s.Substring(0, 1), 16) * 17);
                g = (byte)(Convert.ToByte(s.Substring(1, 1), 16) * 17);
                b = (byte)(Convert.ToByte(s.Substring(2, 1), 16) * 17);
                if (s.Length == 4) a = (byte)(Convert.ToByte(s.Substring(3, 1), 16) * 17);
            }
            else if (s.Length == 6 || s.Length == 8)
            {
                r = Convert.ToByte(s.Substring(0, 2), 16);
                g = Convert.ToByte(s.Substring(2, 2), 16);
                b = Convert.ToByte(s.Substring(4, 2), 16);
                if (s.Length == 8) a = Convert.ToByte(s.Substring(6, 2), 16);
            }
            else return false;
            color = new Color32(r, g, b, a);
            return true;
        }

        static string Named(string n)
        {
            switch (n)
            {
                case "red": return "FF0000";
                case "cyan": case "aqua": return "00FFFF";
                case "blue": return "0000FF";
                case "darkblue": return "0000A0";
                case "lightblue": return "ADD8E6";
                case "purple": return "800080";
                case "yellow": return "FFFF00";
                case "lime": return "00FF00";
                case "fuchsia": case "magenta": return "FF00FF";
                case "white": return "FFFFFF";
                case "silver": return "C0C0C0";
                case "grey": case "gray": return "808080";
                case "black": return "000000";
                case "orange": return "FFA500";
                case "brown": return "A52A2A";
                case "maroon": return "800000";
                case "green": return "008000";
                case "olive": return "808000";
                case "navy": return "000080";
                case "teal": return "008080";
                default: return null;
            }
        }
    }

    public struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    public class Gradient
    {
        GradientColorKey[] colors = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        GradientAlphaKey[] alphas = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            colors = Sorted(colorKeys);
            alphas = Sorted(alphaKeys);
        }

        static GradientColorKey[] Sorted(GradientColorKey[] k)
        {
            var c = k == null ? new GradientColorKey[0] : (GradientColorKey[])k.Clone();
            Array.Sort(c, (p, q) => p.time.CompareTo(q.time));
            return c;
        }
        static GradientAlphaKey[] Sorted(GradientAlphaKey[] k)
        {
            var c = k == null ? new GradientAlphaKey[0] : (GradientAlphaKey[])k.Clone();
            Array.Sort(c, (p, q) => p.time.CompareTo(q.time));
            return c;
        }

        // Interpolação linear entre as chaves de cor e, à parte, as de alfa.
        public Color Evaluate(float time)
        {
            Color c = Color.white;
            if (colors.Length > 0)
            {
                int i = 0;
                while (i < colors.Length && colors[i].time < time) i++;
                if (i == 0) c = colors[0].color;
                else if (i == colors.Length) c = colors[i - 1].color;
                else
                {
                    var p = colors[i - 1]; var q = colors[i];
                    float span = q.time - p.time;
                    c = Color.LerpUnclamped(p.color, q.color, span > 0f ? (time - p.time) / span : 1f);
                }
            }
            float a = 1f;
            if (alphas.Length > 0)
            {
                int i = 0;
                while (i < alphas.Length && alphas[i].time < time) i++;
                if (i == 0) a = alphas[0].alpha;
                else if (i == alphas.Length) a = alphas[i - 1].alpha;
                else
                {
                    var p = alphas[i - 1]; var q = alphas[i];
                    float span = q.time - p.time;
                    a = p.alpha + (q.alpha - p.alpha) * (span > 0f ? (time - p.time) / span : 1f);
                }
            }
            c.a = a;
            return c;
        }
    }
}
