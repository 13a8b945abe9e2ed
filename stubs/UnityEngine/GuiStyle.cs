// Stand-in for UnityEngine's IMGUI styling types (Unity can't be had here): GUIStyle, GUIStyleState, GUIContent,
// GUISkin, RectOffset, Font, TextEditor, TextAnchor, TextClipping, FontStyle.
// Text is measured with a simple metric: a character is 0.55 * fontSize wide, a line 1.2 * fontSize high
// (fontSize 0 means 13); rich-text tags are not counted when richText is on; CalcHeight wraps words.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum TextClipping { Overflow = 0, Clip = 1 }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

    public class RectOffset
    {
        public int left, right, top, bottom;
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
        public int horizontal => left + right;
        public int vertical => top + bottom;
        internal RectOffset Copy() => new RectOffset(left, right, top, bottom);
    }

    public class GUIStyleState
    {
        public Color textColor = Color.black;
        public Texture2D background;
        internal GUIStyleState Copy() => new GUIStyleState { textColor = textColor, background = background };
    }

    public class GUIContent
    {
        public string text;
        public Texture image;
        public string tooltip;
        public GUIContent() { text = ""; tooltip = ""; }
        public GUIContent(string text) { this.text = text; tooltip = ""; }
        public GUIContent(string text, Texture image) { this.text = text; this.image = image; tooltip = ""; }
        public GUIContent(string text, string tooltip) { this.text = text; this.tooltip = tooltip; }
        public GUIContent(Texture image) { text = ""; this.image = image; tooltip = ""; }
        public static GUIContent none { get; } = new GUIContent();
    }

    public class GUIStyle
    {
        public int fontSize;
        public FontStyle fontStyle;
        public TextAnchor alignment;
        public bool wordWrap, richText;
        public TextClipping clipping;
        public Font font;
        public GUIStyleState normal = new GUIStyleState(), hover = new GUIStyleState(), active = new GUIStyleState(), focused = new GUIStyleState();
        public RectOffset padding = new RectOffset(), margin = new RectOffset(), border = new RectOffset();

        public GUIStyle() { }
        public GUIStyle(GUIStyle other)
        {
            if (other == null) return;
            fontSize = other.fontSize; fontStyle = other.fontStyle; alignment = other.alignment;
            wordWrap = other.wordWrap; richText = other.richText; clipping = other.clipping; font = other.font;
            normal = other.normal.Copy(); hover = other.hover.Copy(); active = other.active.Copy(); focused = other.focused.Copy();
            padding = other.padding.Copy(); margin = other.margin.Copy(); border = other.border.Copy();
        }
        public static GUIStyle none { get; } = new GUIStyle();

        float Size => fontSize > 0 ? fontSize : 13f;
        float CharWidth => Size * 0.55f;
        public float lineHeight => Size * 1.2f;

        static readonly Regex Tags = new Regex(@"</?(b|i|color|size|material|quad)(=[^>]*)?>", RegexOptions.IgnoreCase);
        string Plain(GUIContent c)
        {
            string t = c?.text ?? "";
            return richText ? Tags.Replace(t, "") : t;
        }

        /// <summary>
        /// Width and height come only from character counts. The font, fontStyle and any image in
        /// the content are not measured, whereas Unity measures the real glyphs and the image.
        /// </summary>
        public Vector2 CalcSize(GUIContent content)
        {
            var lines = Plain(content).Split('\n');
            int longest = 0;
            foreach (var l in lines) longest = Math.Max(longest, l.Length);
            return new Vector2(longest * CharWidth + padding.horizontal, lines.Length * lineHeight + padding.vertical);
        }

        public float CalcHeight(GUIContent content, float width)
        {
            var lines = Plain(content).Split('\n');
            int n = 0;
            int perLine = Math.Max(1, (int)((width - padding.horizontal) / CharWidth));
            foreach (var l in lines) n += wordWrap ? WrappedLines(l, perLine) : 1;
            return n * lineHeight + padding.vertical;
        }
        static int WrappedLines(string line, int perLine)
        {
            int n = 1, len = 0;
            foreach (var w in line.Split(' '))
            {
                int wl = w.Length;
                if (len == 0) len = wl;
                else if (len + 1 + wl <= perLine) len += 1 + wl;
                else { n++; len = wl; }
                while (len > perLine) { n++; len -= perLine; }
            }
            return n;
        }
    }

    public class GUISkin
    {
        public GUIStyle label, button, box, textField, textArea, window, verticalScrollbar, horizontalScrollbar;
        public GUISkin()
        {
            label = new GUIStyle { wordWrap = true, padding = new RectOffset(2, 2, 1, 2) };
            label.normal.textColor = new Color(0.9f, 0.9f, 0.9f, 1f);
            button = new GUIStyle { alignment = TextAnchor.MiddleCenter, padding = new RectOffset(6, 6, 3, 3), margin = new RectOffset(4, 4, 4, 4) };
            button.normal.textColor = button.hover.textColor = button.active.textColor = new Color(0.9f, 0.9f, 0.9f, 1f);
            box = new GUIStyle { alignment = TextAnchor.UpperCenter, padding = new RectOffset(4, 4, 4, 4) };
            box.normal.textColor = new Color(0.8f, 0.8f, 0.8f, 1f);
            textField = new GUIStyle { padding = new RectOffset(3, 3, 3, 3), clipping = TextClipping.Clip };
            textField.normal.textColor = textField.focused.textColor = new Color(0.8f, 0.8f, 0.8f, 1f);
            textArea = new GUIStyle(textField) { wordWrap = true };
            window = new GUIStyle { alignment = TextAnchor.UpperCenter, padding = new RectOffset(8, 8, 18, 8) };
            verticalScrollbar = new GUIStyle();
            horizontalScrollbar = new GUIStyle();
        }
    }

    public class Font : UnityEngine.Object
    {
        public Font() { }
        public Font(string name) { this.name = name; }
        /// <summary>
        /// The size argument is ignored and no OS font is loaded. The font only carries the name,
        /// where Unity builds a dynamic font from the installed one.
        /// </summary>
        public static Font CreateDynamicFontFromOSFont(string fontname, int size) => new Font(fontname);
        public static Font CreateDynamicFontFromOSFont(string[] fontnames, int size) =>
            new Font(fontnames != null && fontnames.Length > 0 ? fontnames[0] : "");
        // Glyphs are never rasterised here.
        public void RequestCharactersInTexture(string characters, int size = 0, FontStyle style = FontStyle.Normal) { }
    }

    /// <summary>
    /// Only the text and a cursor are kept. Unity's TextEditor also exposes cursorIndex,
    /// selectIndex and its editing methods.
    /// </summary>
    public class TextEditor
    {
        public string text = "";
        internal int cursor;
        public void MoveTextEnd() => cursor = text?.Length ?? 0;
    }
}
