// Stand-in for UnityEngine's IMGUI event (Unity can't be had here): Event, EventType, KeyCode.
// A driver (test or host) queues input events with Event.Queue / Event.QueueClick / QueueKey / QueueText;
// GUI.RunGuiPass drains the queue once per frame, one OnGUI pass per event.
// mousePosition is in GUI space (top-left origin); while an event is current inside a GUI pass it is
// mapped through the inverse of GUI.matrix and the open groups / clips / scroll views, like Unity.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum EventType
    {
        MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6,
        Repaint = 7, Layout = 8, Ignore = 11, Used = 12, ContextClick = 16
    }

    // Values follow ASCII for printable keys; the rest are distinct values above 255.
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, Minus = 45,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Equals = 61,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        Keypad1 = 257, Keypad2, Keypad3, Keypad4,
        KeypadMinus = 269, KeypadEnter = 271,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Insert = 277,
        PageUp = 280, PageDown = 281,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11,
        ScrollLock = 302, RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306,
        RightAlt = 307, LeftAlt = 308, LeftCommand = 310, RightCommand = 309,
        JoystickButton0 = 330, JoystickButton1, JoystickButton2, JoystickButton3, JoystickButton4,
        JoystickButton5, JoystickButton6, JoystickButton7, JoystickButton8, JoystickButton9,
        JoystickButton10, JoystickButton11, JoystickButton12, JoystickButton13, JoystickButton14,
        JoystickButton15, JoystickButton16, JoystickButton17, JoystickButton18, JoystickButton19
    }

    public class Event
    {
        public static Event current { get; set; }

        EventType _type = EventType.Ignore, _raw = EventType.Ignore;
        Vector2 rawPos, rawDelta;

        // Setting type to Used/Ignore keeps rawType, so code can still see what the event was.
        public EventType type
        {
            get => _type;
            set { _type = value; if (value != EventType.Used && value != EventType.Ignore) _raw = value; }
        }
        public EventType rawType => _raw;
        public Vector2 mousePosition
        {
            get => Mapped ? GUI.ToLocal(rawPos) : rawPos;
            set => rawPos = Mapped ? GUI.ToScreen(value) : value;
        }
        public Vector2 delta
        {
            get => Mapped && _raw != EventType.ScrollWheel ? GUI.ToLocalVector(rawDelta) : rawDelta;
            set => rawDelta = value;
        }
        public int button { get; set; }
        public int clickCount { get; set; }
        public KeyCode keyCode { get; set; }
        public char character { get; set; }
        public bool shift { get; set; }
        public bool alt { get; set; }
        public bool control { get; set; }
        public bool command { get; set; }

        bool Mapped => GUI.inPass && ReferenceEquals(this, current);
        internal Vector2 screenPosition => rawPos;

        public Event() { }
        public Event(EventType t) { type = t; }

        public void Use() { if (_type != EventType.Repaint && _type != EventType.Layout) _type = EventType.Used; }

        // ---- driver queue ----
        static readonly List<Event> queue = new List<Event>();

        public static void Queue(Event e) { if (e != null) queue.Add(e); }
        public static int QueuedCount => queue.Count;
        public static List<Event> TakeQueued() { var l = new List<Event>(queue); queue.Clear(); return l; }

        static Event Make(EventType t, Vector2 guiPos)
        {
            return new Event(t)
            {
                rawPos = guiPos,
                shift = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift),
                control = Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl),
                alt = Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt),
                command = Input.GetKey(KeyCode.LeftCommand) || Input.GetKey(KeyCode.RightCommand),
            };
        }
        static Vector2 CurrentGuiMouse => Input.ToGui(Input.mousePosition);

        // Mouse helpers take GUI coordinates (top-left origin, screen pixels) and move the legacy mouse too.
        public static void QueueMouseDown(Vector2 guiPos, int button = 0, int clickCount = 1)
        {
            Input.SetMousePosition(Input.FromGui(guiPos));
            Input.SetMouseButton(button, true);
            var e = Make(EventType.MouseDown, guiPos); e.button = button; e.clickCount = clickCount; Queue(e);
        }
        public static void QueueMouseUp(Vector2 guiPos, int button = 0, int clickCount = 1)
        {
            Input.SetMousePosition(Input.FromGui(guiPos));
            Input.SetMouseButton(button, false);
            var e = Make(EventType.MouseUp, guiPos); e.button = button; e.clickCount = clickCount; Queue(e);
        }
        // A MouseDown then a MouseUp at the same point; legacy Input sees a press this frame, released after it.
        public static void QueueClick(Vector2 guiPos, int button = 0, int clickCount = 1)
        {
            Input.SetMousePosition(Input.FromGui(guiPos));
            Input.TapMouseButton(button);
            var d = Make(EventType.MouseDown, guiPos); d.button = button; d.clickCount = clickCount; Queue(d);
            var u = Make(EventType.MouseUp, guiPos); u.button = button; u.clickCount = clickCount; Queue(u);
        }
        // A MouseDrag from the current mouse position to guiPos (the button is expected to be down).
        public static void QueueDrag(Vector2 guiPos, int button = 0)
        {
            var from = CurrentGuiMouse;
            Input.SetMousePosition(Input.FromGui(guiPos));
            var e = Make(EventType.MouseDrag, guiPos); e.button = button; e.rawDelta = guiPos - from; Queue(e);
        }
        public static void QueueMouseMove(Vector2 guiPos)
        {
            var from = CurrentGuiMouse;
            Input.SetMousePosition(Input.FromGui(guiPos));
            var e = Make(EventType.MouseMove, guiPos); e.rawDelta = guiPos - from; Queue(e);
        }
        // delta in IMGUI terms (y > 0 = wheel towards the user); legacy mouseScrollDelta gets the opposite y.
        public static void QueueScroll(Vector2 guiPos, Vector2 delta)
        {
            Input.SetMousePosition(Input.FromGui(guiPos));
            Input.SetScroll(new Vector2(delta.x, -delta.y));
            var e = Make(EventType.ScrollWheel, guiPos); e.rawDelta = delta; Queue(e);
        }
        // A KeyDown event; legacy Input sees the key pressed this frame and released after it.
        public static void QueueKey(KeyCode k, char c = '\0')
        {
            Input.TapKey(k);
            var e = Make(EventType.KeyDown, CurrentGuiMouse); e.keyCode = k; e.character = c; Queue(e);
        }
        public static void QueueKeyUp(KeyCode k)
        {
            var e = Make(EventType.KeyUp, CurrentGuiMouse); e.keyCode = k; Queue(e);
        }
        // One KeyDown per character (what a focused GUI.TextField types); legacy key state is left alone.
        public static void QueueText(string s)
        {
            if (s == null) return;
            foreach (char c in s)
            {
                var e = Make(EventType.KeyDown, CurrentGuiMouse); e.keyCode = KeyOfChar(c); e.character = c; Queue(e);
            }
        }
        static KeyCode KeyOfChar(char c)
        {
            char l = char.ToLowerInvariant(c);
            if (l >= 'a' && l <= 'z') return (KeyCode)l;
            if (c >= '0' && c <= '9') return (KeyCode)c;
            if (c == ' ') return KeyCode.Space;
            if (c == '-') return KeyCode.Minus;
            if (c == '=') return KeyCode.Equals;
            return KeyCode.None;
        }

        internal static Event Frame(EventType t) => new Event(t) { rawPos = CurrentGuiMouse };
    }
}
