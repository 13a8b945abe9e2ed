// Stand-in for UnityEngine's immediate-mode GUI (Unity can't be had here): GUI, GUIUtility, ScaleMode,
// ExitGUIException. Nothing is drawn (draw calls made during Repaint are counted in GUI.DrawCalls, and labelled texts are kept
// with their screen rects in GUI.Texts, so a driver can click a button by its text), but
// controls answer input for real: GUI.Button is true on a MouseUp inside its rect (through GUI.matrix and the
// open groups / clips / scroll views) after the MouseDown went down on it; TextField/TextArea edit their text
// from KeyDown events while they hold keyboard focus; HorizontalSlider drags; scroll views scroll with the wheel.
// The player loop calls GUI.RunGuiPass once per frame: a Layout event, one event per queued input, a Repaint.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ScaleMode { StretchToFill = 0, ScaleAndCrop = 1, ScaleToFit = 2 }

    public sealed class ExitGUIException : Exception { }

    public static class GUI
    {
        public static Color color { get; set; } = Color.white;
        public static bool enabled { get; set; } = true;
        public static int depth { get; set; }
        public static Matrix4x4 matrix
        {
            get => mtx;
            set { mtx = value; invDirty = true; }
        }
        public static GUISkin skin
        {
            get => _skin ??= new GUISkin();
            set => _skin = value;
        }
        public static int DrawCalls;   // draws made during Repaint events, for tests
        // The texts labelled in the last Repaint, with their rects in screen coordinates: a driver finds a button by its text.
        public static readonly List<(string text, Rect screen)> Texts = new List<(string text, Rect screen)>();
        public static Vector2? FindText(string text)
        {
            foreach (var t in Texts) if (t.text != null && t.text.Contains(text)) return t.screen.center;
            return null;
        }

        static Matrix4x4 mtx = Matrix4x4.identity, inv = Matrix4x4.identity;
        static bool invDirty;
        static GUISkin _skin;
        internal static bool inPass;

        // ---- coordinate spaces: screen (top-left) = matrix * (local + offset of the open groups) ----
        struct Clip { public Vector2 offset; public float x0, y0, x1, y1; }
        static readonly List<Clip> clips = new List<Clip>();
        static Vector2 Offset => clips.Count > 0 ? clips[clips.Count - 1].offset : Vector2.zero;

        static Matrix4x4 Inv
        {
            get { if (invDirty) { inv = mtx.inverse; invDirty = false; } return inv; }
        }
        internal static Vector2 ToLocal(Vector2 screen) => (Vector2)Inv.MultiplyPoint3x4(screen) - Offset;
        internal static Vector2 ToScreen(Vector2 local) => mtx.MultiplyPoint3x4(local + Offset);
        internal static Vector2 ToLocalVector(Vector2 v) => (Vector2)(Inv.MultiplyPoint3x4(v) - Inv.MultiplyPoint3x4(Vector3.zero));
        internal static Vector2 Unclip(Vector2 local) => local + Offset;

        static void Push(Rect r, Vector2 childOffset)
        {
            var o = Offset;
            var c = new Clip { offset = childOffset, x0 = r.x + o.x, y0 = r.y + o.y, x1 = r.x + o.x + r.width, y1 = r.y + o.y + r.height };
            if (clips.Count > 0)
            {
                var p = clips[clips.Count - 1];
                c.x0 = Math.Max(c.x0, p.x0); c.y0 = Math.Max(c.y0, p.y0); c.x1 = Math.Min(c.x1, p.x1); c.y1 = Math.Min(c.y1, p.y1);
            }
            clips.Add(c);
        }
        static void Pop() { if (clips.Count > 0) clips.RemoveAt(clips.Count - 1); }

        static bool Inside(Rect r, Vector2 p) => p.x >= r.x && p.x < r.x + r.width && p.y >= r.y && p.y < r.y + r.height;
        // The current event's mouse lies inside r and inside every open clip.
        static bool Hit(Rect r)
        {
            var e = Event.current;
            if (e == null) return false;
            var p = e.mousePosition;
            if (!Inside(r, p)) return false;
            if (clips.Count == 0) return true;
            var c = clips[clips.Count - 1]; var a = p + Offset;
            return a.x >= c.x0 && a.x < c.x1 && a.y >= c.y0 && a.y < c.y1;
        }
        // r's bounds on screen: identifies the control that took the MouseDown when ids shift between events.
        static Rect ScreenRect(Rect r)
        {
            Vector2 a = ToScreen(new Vector2(r.x, r.y)), b = ToScreen(new Vector2(r.x + r.width, r.y + r.height));
            Vector2 c = ToScreen(new Vector2(r.x + r.width, r.y)), d = ToScreen(new Vector2(r.x, r.y + r.height));
            float x0 = Math.Min(Math.Min(a.x, b.x), Math.Min(c.x, d.x)), y0 = Math.Min(Math.Min(a.y, b.y), Math.Min(c.y, d.y));
            float x1 = Math.Max(Math.Max(a.x, b.x), Math.Max(c.x, d.x)), y1 = Math.Max(Math.Max(a.y, b.y), Math.Max(c.y, d.y));
            return new Rect(x0, y0, x1 - x0, y1 - y0);
        }
        static bool Same(Rect a, Rect b) =>
            Math.Abs(a.x - b.x) < 0.5f && Math.Abs(a.y - b.y) < 0.5f && Math.Abs(a.width - b.width) < 0.5f && Math.Abs(a.height - b.height) < 0.5f;

        // ---- control ids, names, focus ----
        static int idBase, idSeq;
        static string nextName, focusRequest;
        static readonly Dictionary<int, string> names = new Dictionary<int, string>();
        static Rect hotRect;

        static int NextId()
        {
            int id = idBase + (++idSeq);
            if (nextName != null)
            {
                names[id] = nextName;
                if (focusRequest == nextName) { GUIUtility.keyboardControl = id; focusRequest = null; }
                nextName = null;
            }
            else names.Remove(id);
            return id;
        }
        static bool IsHot(int id, Rect r) => GUIUtility.hotControl != 0 && (GUIUtility.hotControl == id || Same(hotRect, ScreenRect(r)));
        static void TakeHot(int id, Rect r) { GUIUtility.hotControl = id; hotRect = ScreenRect(r); }

        public static void SetNextControlName(string name) => nextName = name;
        public static string GetNameOfFocusedControl() =>
            GUIUtility.keyboardControl != 0 && names.TryGetValue(GUIUtility.keyboardControl, out var n) ? n : "";
        public static void FocusControl(string name)
        {
            if (string.IsNullOrEmpty(name)) { GUIUtility.keyboardControl = 0; focusRequest = null; return; }
            foreach (var kv in names) if (kv.Value == name) { GUIUtility.keyboardControl = kv.Key; focusRequest = null; return; }
            focusRequest = name;   // taken by the control of that name when it is next drawn
        }

        // ---- the OnGUI pass (called by the player loop) ----
        public static void RunGuiPass(IReadOnlyList<Action> onGuis)
        {
            var events = new List<Event> { Event.Frame(EventType.Layout) };
            events.AddRange(Event.TakeQueued());
            events.Add(Event.Frame(EventType.Repaint));
            inPass = true;
            try
            {
                foreach (var ev in events)
                {
                    if (ev.type == EventType.Repaint) Texts.Clear();
                    for (int i = 0; i < (onGuis?.Count ?? 0); i++)
                    {
                        Event.current = ev;
                        matrix = Matrix4x4.identity; color = Color.white; enabled = true; depth = 0;
                        clips.Clear(); nextName = null;
                        idBase = (i + 1) * 100000; idSeq = 0;
                        try { onGuis[i]?.Invoke(); }
                        catch (ExitGUIException) { }
                        catch (Exception ex) { Debug.LogException(ex); }
                    }
                    if (ev.rawType == EventType.MouseUp) GUIUtility.hotControl = 0;
                }
            }
            finally
            {
                inPass = false;
                clips.Clear();
                Event.current = null;
            }
        }

        // ---- drawing (nothing is drawn) ----
        static void Drew() { if (Event.current != null && Event.current.type == EventType.Repaint) DrawCalls++; }

        /// <summary>
        /// The texture, scale mode, blending, colour and border arguments are all ignored, and the
        /// call is only counted; Unity draws the image.
        /// </summary>
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode = ScaleMode.StretchToFill, bool alphaBlend = true, float imageAspect = 0f) => Drew();
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend, float imageAspect,
            Color color, float borderWidth, float borderRadius) => Drew();
        public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords, bool alphaBlend = true) => Drew();

        static void Drew(Rect r, string text)
        {
            Drew();
            if (Event.current == null || Event.current.type != EventType.Repaint || string.IsNullOrEmpty(text)) return;
            Vector2 a = ToScreen(r.min), b = ToScreen(r.max);
            Texts.Add((text, Rect.MinMaxRect(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y), Mathf.Max(a.x, b.x), Mathf.Max(a.y, b.y))));
        }
        public static void Label(Rect position, string text) => Drew(position, text);
        public static void Label(Rect position, string text, GUIStyle style) => Drew(position, text);
        public static void Label(Rect position, GUIContent content) => Drew(position, content?.text);
        public static void Label(Rect position, GUIContent content, GUIStyle style) => Drew(position, content?.text);
        public static void Label(Rect position, Texture image) => Drew();
        /// <summary>
        /// The box text is neither drawn nor added to Texts, unlike Label's text. Unity draws it
        /// inside the box.
        /// </summary>
        public static void Box(Rect position, string text) => Drew();
        public static void Box(Rect position, string text, GUIStyle style) => Drew();
        public static void Box(Rect position, GUIContent content, GUIStyle style) => Drew();

        // ---- controls ----
        public static bool Button(Rect position, string text) => Button(position, GUIContent.none, skin.button);
        public static bool Button(Rect position, string text, GUIStyle style) => Button(position, GUIContent.none, style);
        public static bool Button(Rect position, Texture image) => Button(position, GUIContent.none, skin.button);
        /// <summary>
        /// The content and style are ignored, and no hover or active look is drawn as Unity would
        /// draw it. The result rests only on the press and the release.
        /// </summary>
        public static bool Button(Rect position, GUIContent content, GUIStyle style)
        {
            int id = NextId();
            var e = Event.current;
            if (e == null) return false;
            Drew();
            if (!enabled) return false;
            if (e.type == EventType.MouseDown && Hit(position)) { TakeHot(id, position); e.Use(); }
            else if (e.type == EventType.MouseUp && IsHot(id, position))
            {
                GUIUtility.hotControl = 0;
                e.Use();
                return Hit(position);
            }
            return false;
        }

        public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue)
        {
            int id = NextId();
            var e = Event.current;
            if (e == null) return value;
            Drew();
            if (!enabled) return value;
            bool set = false;
            if (e.type == EventType.MouseDown && Hit(position)) { TakeHot(id, position); set = true; }
            else if (e.type == EventType.MouseDrag && IsHot(id, position)) set = true;
            else if (e.type == EventType.MouseUp && IsHot(id, position)) { GUIUtility.hotControl = 0; e.Use(); }
            if (set)
            {
                float t = position.width > 0f ? (e.mousePosition.x - position.x) / position.width : 0f;
                value = leftValue + (rightValue - leftValue) * Math.Clamp(t, 0f, 1f);
                e.Use();
            }
            return value;
        }

        public static string TextField(Rect position, string text) => Edit(position, text, -1, false);
        public static string TextField(Rect position, string text, GUIStyle style) => Edit(position, text, -1, false);
        public static string TextField(Rect position, string text, int maxLength, GUIStyle style) => Edit(position, text, maxLength, false);
        public static string TextArea(Rect position, string text, int maxLength, GUIStyle style) => Edit(position, text, maxLength, true);

        static string Edit(Rect position, string text, int maxLength, bool multiline)
        {
            int id = NextId();
            text ??= "";
            var ed = (TextEditor)GUIUtility.GetStateObject(typeof(TextEditor), id);
            if (ed.text != text) ed.text = text;
            ed.cursor = Math.Clamp(ed.cursor, 0, ed.text.Length);
            var e = Event.current;
            if (e == null) return text;
            Drew();
            if (!enabled) return text;
            if (e.type == EventType.MouseDown && Hit(position))
            {
                GUIUtility.keyboardControl = id; ed.cursor = ed.text.Length; e.Use();
            }
            else if (e.type == EventType.KeyDown && GUIUtility.keyboardControl == id)
            {
                // Editing keeps only a cursor and no selection. Ctrl+C copies the whole text,
                // while Unity copies only the selected part. Keys such as Home, End, Up and Down
                // are not handled.
                string t = ed.text; int c = ed.cursor; bool used = true;
                if (e.keyCode == KeyCode.Backspace) { if (c > 0) { t = t.Remove(c - 1, 1); c--; } }
                else if (e.keyCode == KeyCode.Delete) { if (c < t.Length) t = t.Remove(c, 1); }
                else if (e.keyCode == KeyCode.LeftArrow) c = Math.Max(0, c - 1);
                else if (e.keyCode == KeyCode.RightArrow) c = Math.Min(t.Length, c + 1);
                else if ((e.control || e.command) && e.keyCode == KeyCode.V) Insert(ref t, ref c, GUIUtility.systemCopyBuffer, maxLength, multiline);
                else if ((e.control || e.command) && e.keyCode == KeyCode.C) GUIUtility.systemCopyBuffer = t;
                else if (e.character == '\n' || e.character == '\r') { if (multiline) Insert(ref t, ref c, "\n", maxLength, true); else used = false; }
                else if (e.character >= ' ') Insert(ref t, ref c, e.character.ToString(), maxLength, multiline);
                else used = false;
                if (used) { ed.text = t; ed.cursor = c; e.Use(); }
            }
            return ed.text;
        }
        static void Insert(ref string t, ref int c, string s, int maxLength, bool multiline)
        {
            if (string.IsNullOrEmpty(s)) return;
            if (!multiline) s = s.Replace("\r", "").Replace("\n", "");
            if (maxLength > 0) s = s.Substring(0, Math.Max(0, Math.Min(s.Length, maxLength - t.Length)));
            t = t.Insert(c, s); c += s.Length;
        }

        // ---- groups, clips, scroll views ----
        public static void BeginGroup(Rect position) => Push(position, Offset + new Vector2(position.x, position.y));
        public static void EndGroup() => Pop();
        public static void BeginClip(Rect position) => Push(position, Offset + new Vector2(position.x, position.y));
        public static void EndClip() => Pop();

        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect) =>
            BeginScrollView(position, scrollPosition, viewRect, false, false, null, null);
        /// <summary>
        /// No scrollbars are drawn, and the always-show flags and both scrollbar styles are
        /// ignored. Unity draws the bars when the view needs them and narrows the visible area to
        /// fit them.
        /// </summary>
        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect, bool alwaysShowHorizontal,
            bool alwaysShowVertical, GUIStyle horizontalScrollbar, GUIStyle verticalScrollbar)
        {
            NextId();
            var e = Event.current;
            if (e != null && enabled && e.type == EventType.ScrollWheel && Hit(position))
            {
                scrollPosition += e.delta * 20f;
                e.Use();
            }
            scrollPosition.x = Math.Clamp(scrollPosition.x, 0f, Math.Max(0f, viewRect.width - position.width));
            scrollPosition.y = Math.Clamp(scrollPosition.y, 0f, Math.Max(0f, viewRect.height - position.height));
            Push(position, Offset + new Vector2(position.x + viewRect.x - scrollPosition.x, position.y + viewRect.y - scrollPosition.y));
            return scrollPosition;
        }
        public static void EndScrollView() => Pop();
    }

    public static class GUIUtility
    {
        public static int keyboardControl { get; set; }
        /// <summary>
        /// This is internal here. In Unity, hotControl is public, so any script can read or set it.
        /// </summary>
        internal static int hotControl { get; set; }
        public static string systemCopyBuffer { get; set; } = "";

        // Rotates what is drawn next by angle degrees (clockwise on screen) around pivot (GUI space, unscaled).
        public static void RotateAroundPivot(float angle, Vector2 pivotPoint)
        {
            Vector3 p = GUI.Unclip(pivotPoint);
            GUI.matrix = Matrix4x4.TRS(p, Quaternion.Euler(0f, 0f, angle), Vector3.one) * Matrix4x4.TRS(-p, Quaternion.identity, Vector3.one) * GUI.matrix;
        }
        public static void ScaleAroundPivot(Vector2 scale, Vector2 pivotPoint)
        {
            Vector3 p = GUI.Unclip(pivotPoint);
            GUI.matrix = Matrix4x4.TRS(p, Quaternion.identity, new Vector3(scale.x, scale.y, 1f)) * Matrix4x4.TRS(-p, Quaternion.identity, Vector3.one) * GUI.matrix;
        }
        public static Vector2 GUIToScreenPoint(Vector2 guiPoint) => GUI.ToScreen(guiPoint);

        static readonly Dictionary<(Type, int), object> states = new Dictionary<(Type, int), object>();
        public static object GetStateObject(Type t, int controlID)
        {
            if (!states.TryGetValue((t, controlID), out var o)) states[(t, controlID)] = o = Activator.CreateInstance(t);
            return o;
        }
    }
}
