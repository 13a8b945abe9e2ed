/*
 * Maps abstract AVKey hotkeys onto legacy keyboard and mouse polling and, when a gamepad is
 * usable, onto matching pad buttons, so callers poll one function per action. Pad input passes
 * three gates: PadEnabled, a half-second quiet window after PadBrainAt, and PadUiMode. PadUiMode
 * withdraws world mirroring while UI code reports pad navigation through PadUiFrame. PadActive
 * tracks whether the last meaningful input came from the pad, and KeyLabel and PadName use it to
 * pick bind labels. All state is static and stamped with Time.frameCount, so results are computed
 * per frame.
 */
using UnityEngine;
using Input = UnityEngine.Input;
using KeyCode = UnityEngine.KeyCode;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

namespace SelvaNex
{
    /// <summary>Gamepad mirror layer. Hotkeys read through KeyDown/KeyHeld, so a pad button
    /// mapped to its keyboard equivalent here works wherever that key does. Mirroring is
    /// off while the pad is driving UI navigation.</summary>
    public static class InputUtil
    {
        /// <summary>
        /// BlockHotkeys silences every key query except Escape. CinematicLock silences KeyDown
        /// except Escape and ScrollLock. Either lock silences the pad attack queries.
        /// </summary>
        public static bool BlockHotkeys, CinematicLock;
        /// <summary>
        /// Radial dead zone for the movement stick in WASD only; the other stick readers use their
        /// own thresholds.
        /// </summary>
        private const float PadDead = 0.2f;
        /// <summary>
        /// Cache for TouchpadOf: the pad last looked up and the touchpad button found on it, which
        /// can be null.
        /// </summary>
        private static Gamepad tpPad;
        private static ButtonControl tpBtn;
        /// <summary>
        /// The keyboard key each AVKey reads from. Modifiers map to their left-hand key only, so
        /// right Shift, Ctrl and Alt do not count.
        /// </summary>
        private static KeyCode KeyOf(AVKey k)
        {
            switch (k)
            {
                case AVKey.Q: return KeyCode.Q;
                case AVKey.E: return KeyCode.E;
                case AVKey.R: return KeyCode.R;
                case AVKey.F: return KeyCode.F;
                case AVKey.Shift: return KeyCode.LeftShift;
                case AVKey.Space: return KeyCode.Space;
                case AVKey.Escape: return KeyCode.Escape;
                case AVKey.Enter: return KeyCode.Return;
                case AVKey.H: return KeyCode.H;
                case AVKey.K: return KeyCode.K;
                case AVKey.M: return KeyCode.M;
                case AVKey.Z: return KeyCode.Z;
                case AVKey.C: return KeyCode.C;
                case AVKey.Alpha1: return KeyCode.Alpha1;
                case AVKey.Alpha2: return KeyCode.Alpha2;
                case AVKey.Alpha3: return KeyCode.Alpha3;
                case AVKey.Alpha4: return KeyCode.Alpha4;
                case AVKey.I: return KeyCode.I;
                case AVKey.J: return KeyCode.J;
                case AVKey.Tab: return KeyCode.Tab;
                case AVKey.F9: return KeyCode.F9;
                case AVKey.F8: return KeyCode.F8;
                case AVKey.F5: return KeyCode.F5;
                case AVKey.F6: return KeyCode.F6;
                case AVKey.F7: return KeyCode.F7;
                case AVKey.F10: return KeyCode.F10;
                case AVKey.F11: return KeyCode.F11;
                case AVKey.F1: return KeyCode.F1;
                case AVKey.F2: return KeyCode.F2;
                case AVKey.F3: return KeyCode.F3;
                case AVKey.F4: return KeyCode.F4;
                case AVKey.B: return KeyCode.B;
                case AVKey.PageUp: return KeyCode.PageUp;
                case AVKey.PageDown: return KeyCode.PageDown;
                case AVKey.N: return KeyCode.N;
                case AVKey.T: return KeyCode.T;
                case AVKey.Equals: return KeyCode.Equals;
                case AVKey.L: return KeyCode.L;
                case AVKey.Y: return KeyCode.Y;
                case AVKey.Ctrl: return KeyCode.LeftControl;
                case AVKey.X: return KeyCode.X;
                case AVKey.ScrollLock: return KeyCode.ScrollLock;
                case AVKey.U: return KeyCode.U;
                case AVKey.Alt: return KeyCode.LeftAlt;
                case AVKey.Minus: return KeyCode.Minus;
                case AVKey.NumMinus: return KeyCode.KeypadMinus;
                case AVKey.Backspace: return KeyCode.Backspace;
                case AVKey.Delete: return KeyCode.Delete;
                case AVKey.V: return KeyCode.V;
                case AVKey.G: return KeyCode.G;
                case AVKey.P: return KeyCode.P;
                case AVKey.Alpha5: return KeyCode.Alpha5;
                case AVKey.Alpha6: return KeyCode.Alpha6;
                case AVKey.Alpha7: return KeyCode.Alpha7;
                case AVKey.Alpha8: return KeyCode.Alpha8;
                case AVKey.Alpha9: return KeyCode.Alpha9;
                case AVKey.O: return KeyCode.O;
                case AVKey.Insert: return KeyCode.Insert;
                default: return KeyCode.Tab;
            }
        }
        /// <summary>
        /// Checks, in order, the two locks, a key injected this frame, the keyboard, then the
        /// mirrored pad button, and returns at the first hit. The pad step is skipped while
        /// PadUiMode holds, and keys with no entry in PadOf never fire from the pad.
        /// </summary>
        public static bool KeyDown(AVKey k)
        {
            if (BlockHotkeys && k != AVKey.Escape) return false;
            if (CinematicLock && k != AVKey.Escape && k != AVKey.ScrollLock) return false;
            // An injected key counts as pressed for every caller during the frame it was injected
            // in, but the locks above still win.
            if (injFrame == Time.frameCount && injKey == k) return true;
            if (Input.GetKeyDown(KeyOf(k))) return true;
            var pad = MirrorPad; if (pad == null) return false;
            var b = PadOf(k, pad); return b != null && b.wasPressedThisFrame;
        }
        /// <summary>
        /// Same chain as KeyDown but with held state; CinematicLock is not checked here.
        /// </summary>
        public static bool KeyHeld(AVKey k)
        {
            if (BlockHotkeys && k != AVKey.Escape) return false;
            if (injFrame == Time.frameCount && injKey == k) return true;
            if (Input.GetKey(KeyOf(k))) return true;
            var pad = MirrorPad; if (pad == null) return false;
            var b = PadOf(k, pad); return b != null && b.isPressed;
        }
        /// <summary>
        /// Digital keys give -1, 0 or +1 on each axis, and the stick value is added on top.
        /// </summary>
        public static Vector2 WASD()
        {
            float x = 0, y = 0;
            if (Input.GetKey(KeyCode.D) || Input.GetKey(KeyCode.RightArrow)) x++;
            if (Input.GetKey(KeyCode.A) || Input.GetKey(KeyCode.LeftArrow)) x--;
            if (Input.GetKey(KeyCode.W) || Input.GetKey(KeyCode.UpArrow)) y++;
            if (Input.GetKey(KeyCode.S) || Input.GetKey(KeyCode.DownArrow)) y--;
            var pad = MirrorPad;
            if (pad != null)
            {
                var s = pad.leftStick.ReadValue();
                var m = s.magnitude;
                if (m > PadDead)
                {
                    // Rescales past the dead zone. A magnitude of 0.5 becomes InverseLerp(0.2,
                    // 0.95, 0.5) = 0.4 along the stick direction, and 0.95 or more becomes 1.
                    s = s / m * Mathf.InverseLerp(PadDead, 0.95f, m);
                    x += s.x; y += s.y;
                }
            }
            var v = new Vector2(x, y);
            // Holding a key while tilting the stick can push an axis past 1, so the sum is
            // normalized only when its length exceeds 1. Partial tilts on their own keep their
            // smaller magnitude.
            return v.sqrMagnitude > 1f ? v.normalized : v;
        }
        public static Vector2 MousePos() => Input.mousePosition;
        /// <summary>
        /// Raw legacy axes scaled by 10. KbMouseUsed compares the squared result against 9, which
        /// equals a raw movement of 0.3.
        /// </summary>
        public static Vector2 MouseDelta() => new Vector2(Input.GetAxisRaw("Mouse X"), Input.GetAxisRaw("Mouse Y")) * 10f;
        /// <summary>
        /// Right-stick scrolling is added here, and PadScroll supplies it only while the pad drives
        /// UI.
        /// </summary>
        public static float Scroll() => Input.mouseScrollDelta.y + PadScroll();
        public static bool MouseHeld(int button) => Input.GetMouseButton(button);
        public static bool MouseDown(int button) => Input.GetMouseButtonDown(button);
        public static int GamepadCount => Gamepad.all.Count;
        public static bool PadEnabled = true;
        /// <summary>
        /// Unscaled timestamp set from outside. AnyPad ignores the pad until 0.5 s after it, and
        /// the -99 default leaves the pad live from startup.
        /// </summary>
        public static float PadBrainAt = -99f;
        /// <summary>
        /// Evaluated at most once per frame; later reads in the same frame return the cached flag.
        /// The flag is sticky: pad input or a newly connected pad sets it, and it stays set until
        /// KbMouseUsed sees keyboard or mouse activity. It is forced false whenever AnyPad yields
        /// no pad.
        /// </summary>
        public static bool PadActive
        {
            get
            {
                if (actFrame != Time.frameCount)
                {
                    actFrame = Time.frameCount;
                    var pad = AnyPad;
                    // Pad never steals the cursor just by existing — a mouse touch always reclaims it,
                    // and only an actual controller input (button/stick, or a pad that just connected)
                    // puts the UI/camera into pad mode. Otherwise a controller plugged in but unused
                    // would lock the cursor and break keyboard+mouse play.
                    int pads = Gamepad.all.Count;
                    // lastPadCount starts at 0, so a pad that is already connected the first time
                    // this runs also counts as newly connected.
                    if (pads > lastPadCount && pad != null) padActive = true;
                    lastPadCount = pads;
                    // A squared stick length of 0.09 equals a tilt of 0.3. The dpad likewise needs
                    // a squared length over 0.1.
                    if (pad != null
                        && (pad.leftStick.ReadValue().sqrMagnitude > 0.09f
                            || pad.rightStick.ReadValue().sqrMagnitude > 0.09f
                            || pad.buttonSouth.isPressed || pad.buttonEast.isPressed || pad.buttonNorth.isPressed
                            || pad.buttonWest.isPressed || pad.leftShoulder.isPressed || pad.rightShoulder.isPressed
                            || pad.leftTrigger.isPressed || pad.rightTrigger.isPressed
                            || pad.startButton.isPressed || pad.dpad.ReadValue().sqrMagnitude > 0.1f))
                        padActive = true;
                    else if (KbMouseUsed()) padActive = false;
                    // Runs last, so a disabled pad, or one inside the PadBrainAt window, reports
                    // inactive even if the branches above set the flag.
                    if (pad == null) padActive = false;
                }
                return padActive;
            }
        }
        /// <summary>
        /// actFrame and uiFrame hold Time.frameCount stamps that limit the work in PadActive and
        /// PadUi to once per frame.
        /// </summary>
        private static int lastPadCount = 0, actFrame = -1, uiFrame = -1;
        private static bool padActive = false;
        /// <summary>Fresh mouse/key activity hands back to keyboard UI.</summary>
        private static bool KbMouseUsed()
        {
            // MouseDelta is ten times the raw axes, so this needs a raw mouse movement above 0.3
            // in one frame; smaller jitter does not return control to keyboard mode.
            if (MouseDelta().sqrMagnitude > 9f) return true;
            // Any fresh key press counts, except the joystick buttons excluded below.
            if (!Input.anyKeyDown) return false;
            // anyKeyDown fires for a bare gamepad button too — exclude joystick codes so a
            // controller tap never hands back keyboard mode.
            for (var k = KeyCode.JoystickButton0; k <= KeyCode.JoystickButton19; k++)
                if (Input.GetKeyDown(k)) return false;
            return true;
        }
        /// <summary>
        /// Returns the current pad unless pads are disabled or PadBrainAt was set less than 0.5 s
        /// of unscaled time ago. Unscaled time keeps the window running when timeScale is zero.
        /// </summary>
        private static Gamepad AnyPad => (PadEnabled && Time.unscaledTime - PadBrainAt > 0.5f) ? Gamepad.current : null;
        /// <summary>
        /// The pad used for mirroring into key queries, look and attack. It is null while the pad
        /// drives UI, so a confirm press is not also read as a world action.
        /// </summary>
        private static Gamepad MirrorPad => PadUiMode ? null : AnyPad;
        /// <summary>
        /// The pad half of KeyDown and KeyHeld. Keys not listed return null and have no pad
        /// equivalent. PadBtnFor repeats this table for every key except I, which has no PadBtn
        /// value.
        /// </summary>
        private static ButtonControl PadOf(AVKey k, Gamepad g)
        {
            switch (k)
            {
                case AVKey.Space: return g.buttonSouth;
                case AVKey.Shift: return g.buttonEast;
                case AVKey.F: return g.buttonNorth;
                case AVKey.Q: return g.leftShoulder;
                case AVKey.E: return g.rightShoulder;
                case AVKey.R: return g.leftTrigger;
                // Start stands in for Escape only after more than two frames have passed since
                // WorldPadFrame. If WorldPadFrame is 50, Start reads as Escape from frame 53 on.
                case AVKey.Escape: return Time.frameCount - WorldPadFrame > 2 ? g.startButton : null;
                case AVKey.M: return g.selectButton;
                case AVKey.I: return TouchpadOf(g);
                case AVKey.X: return g.rightStickButton;
                case AVKey.H: return g.dpad.up;
                case AVKey.Tab: return g.dpad.right;
                case AVKey.Alpha1: return g.dpad.left;
                case AVKey.Alpha2: return g.dpad.down;
                case AVKey.Equals: return g.leftStickButton;
                default: return null;
            }
        }
        /// <summary>
        /// Looks the touchpad button up by name once per pad and reuses it until Gamepad.current
        /// changes. A pad without one yields null, which KeyDown and KeyHeld treat as not pressed.
        /// </summary>
        private static ButtonControl TouchpadOf(Gamepad g)
        {
            if (g != tpPad)
            {
                tpPad = g;
                tpBtn = g.TryGetChildControl<ButtonControl>("touchpadButton");
            }
            return tpBtn;
        }
        /// <summary>
        /// Edge-triggered menu input from AnyPad, which does not consult PadUiMode. Only the first
        /// call in a frame gets values; later calls in the same frame get false and zero. Dpad up
        /// gives nav.y = -1 and down gives +1.
        /// </summary>
        public static void PadUi(out bool confirm, out bool alt, out bool back, out Vector2Int nav)
        {
            confirm = alt = back = false; nav = Vector2Int.zero;
            // uiFrame is stamped only when a pad exists, so calls made without a pad do not use up
            // the frame.
            if (uiFrame == Time.frameCount) return;
            var pad = AnyPad;
            if (pad == null) return;
            uiFrame = Time.frameCount;
            confirm = pad.buttonSouth.wasPressedThisFrame;
            alt = pad.buttonNorth.wasPressedThisFrame;
            back = pad.buttonEast.wasPressedThisFrame;
            if (pad.dpad.left.wasPressedThisFrame) nav.x = -1;
            else if (pad.dpad.right.wasPressedThisFrame) nav.x = 1;
            if (pad.dpad.up.wasPressedThisFrame) nav.y = -1;
            else if (pad.dpad.down.wasPressedThisFrame) nav.y = 1;
            var s = pad.leftStick.ReadValue();
            bool tilted = s.magnitude > 0.6f;
            // The stick steps once per tilt: it must fall back to 0.6 or below before it can step
            // again, and it is ignored in a frame where the dpad already set a direction. The
            // larger axis wins, and stick up (positive y) maps to nav.y = -1 to match the dpad.
            if (tilted && !uiStickHeld && nav == Vector2Int.zero)
            {
                if (Mathf.Abs(s.x) > Mathf.Abs(s.y)) nav.x = s.x > 0 ? 1 : -1;
                else nav.y = s.y > 0 ? -1 : 1;
            }
            uiStickHeld = tilted;
        }
        private static bool uiStickHeld;
        /// <summary>Frame of the last world pad action; Start is not mirrored to Escape for two frames after it.</summary>
        public static int WorldPadFrame = -10;
        /// <summary>
        /// Set by UI code when the pad navigates. A stamp of frame 100 keeps PadUiMode true on
        /// frames 100 and 101.
        /// </summary>
        public static int PadUiFrame = -10;
        /// <summary>True when the gamepad drove UI nav this frame or the one before.</summary>
        public static bool PadUiMode => Time.frameCount - PadUiFrame <= 1;

        private static AVKey injKey;
        private static int injFrame = -10;
        /// <summary>
        /// Only one key can be injected per frame; a second call in the same frame replaces the
        /// first.
        /// </summary>
        public static void InjectKey(AVKey k) { injKey = k; injFrame = Time.frameCount; }
        public enum PadBtn { South, East, North, West, Start, Select, L1, R1, L2, R2, L3, R3, Up, Down, Left, Right }
        /// <summary>
        /// Direct pad queries skip PadUiMode and the hotkey locks, but they still obey PadEnabled
        /// and the PadBrainAt window through AnyPad.
        /// </summary>
        public static bool PadDown(PadBtn b) { var g = AnyPad; var c = g != null ? PadBtnOf(g, b) : null; return c != null && c.wasPressedThisFrame; }
        public static bool PadHeld(PadBtn b) { var g = AnyPad; var c = g != null ? PadBtnOf(g, b) : null; return c != null && c.isPressed; }
        private static ButtonControl PadBtnOf(Gamepad g, PadBtn b)
        {
            switch (b)
            {
                case PadBtn.South: return g.buttonSouth;
                case PadBtn.East: return g.buttonEast;
                case PadBtn.North: return g.buttonNorth;
                case PadBtn.West: return g.buttonWest;
                case PadBtn.Start: return g.startButton;
                case PadBtn.Select: return g.selectButton;
                case PadBtn.L1: return g.leftShoulder;
                case PadBtn.R1: return g.rightShoulder;
                case PadBtn.L2: return g.leftTrigger;
                case PadBtn.R2: return g.rightTrigger;
                case PadBtn.L3: return g.leftStickButton;
                case PadBtn.R3: return g.rightStickButton;
                case PadBtn.Up: return g.dpad.up;
                case PadBtn.Down: return g.dpad.down;
                case PadBtn.Left: return g.dpad.left;
                default: return g.dpad.right;
            }
        }
        /// <summary>
        /// Uses a 0.18 dead zone with rescaling, so a tilt of 0.58 returns length 0.5 and 0.98 or
        /// more returns 1. It reads through AnyPad, so unlike PadLook it still works while the pad
        /// is in UI mode.
        /// </summary>
        public static Vector2 PadStick(bool right)
        {
            var pad = AnyPad; if (pad == null) return Vector2.zero;
            var s = (right ? pad.rightStick : pad.leftStick).ReadValue();
            var m = s.magnitude; if (m < 0.18f) return Vector2.zero;
            return s / m * Mathf.InverseLerp(0.18f, 0.98f, m);
        }
        /// <summary>
        /// Scrolls only while the pad drives UI, and the right stick's rescaled vertical value must
        /// exceed 0.25. At 60 fps a y of 0.5 scrolls 0.5 × 9 × 0.0167 ≈ 0.075 per frame. The 0.05 s
        /// cap stops a long frame from jumping far.
        /// </summary>
        private static float PadScroll()
        {
            if (!PadUiMode) return 0f;
            var s = PadStick(true);
            if (!(Mathf.Abs(s.y) > 0.25f)) return 0f;
            return s.y * 9f * Mathf.Min(Time.unscaledDeltaTime, 0.05f);
        }
        public static Vector2 PadLook()
        {
            var pad = MirrorPad; if (pad == null) return Vector2.zero;
            var s = pad.rightStick.ReadValue();
            var m = s.magnitude; if (m < 0.15f) return Vector2.zero;
            // Squaring the rescaled tilt gives fine control near the center: a raw tilt of 0.575
            // maps to 0.5, then to 0.25.
            float curve = Mathf.InverseLerp(0.15f, 1f, m);
            return s / m * (curve * curve);
        }
        /// <summary>
        /// West face button or right trigger. Both attack queries return false under either lock
        /// and in pad UI mode.
        /// </summary>
        public static bool PadAttackHeld()
        {
            if (BlockHotkeys || CinematicLock) return false;
            var pad = MirrorPad; return pad != null && (pad.buttonWest.isPressed || pad.rightTrigger.isPressed);
        }
        public static bool PadAttackDown()
        {
            if (BlockHotkeys || CinematicLock) return false;
            var pad = MirrorPad; return pad != null && (pad.buttonWest.wasPressedThisFrame || pad.rightTrigger.wasPressedThisFrame);
        }
        /// <summary>
        /// Moves the cursor by a pad-driven delta and keeps the result two pixels inside the screen
        /// edges. Deltas shorter than 0.01 are skipped, and the call does nothing without a mouse
        /// device.
        /// </summary>
        public static void PadMoveCursor(Vector2 delta)
        {
            var m = Mouse.current; if (m == null || delta.sqrMagnitude < 1e-4f) return;
            var p = MousePos() + delta;
            p.x = Mathf.Clamp(p.x, 2, Screen.width - 3);
            p.y = Mathf.Clamp(p.y, 2, Screen.height - 3);
            m.WarpCursorPosition(p);
        }
        /// <summary>
        /// Applies the same edge clamp as PadMoveCursor to an absolute screen position.
        /// </summary>
        public static void PadWarpCursor(Vector2 screen)
        {
            var m = Mouse.current; if (m == null) return;
            screen.x = Mathf.Clamp(screen.x, 2, Screen.width - 3);
            screen.y = Mathf.Clamp(screen.y, 2, Screen.height - 3);
            m.WarpCursorPosition(screen);
        }
        /// <summary>
        /// Returns false for keys without a pad binding; in that case b is left as South and
        /// carries no meaning.
        /// </summary>
        public static bool PadBtnFor(AVKey k, out PadBtn b)
        {
            b = PadBtn.South;
            switch (k)
            {
                case AVKey.Space: b = PadBtn.South; return true;
                case AVKey.Shift: b = PadBtn.East; return true;
                case AVKey.F: b = PadBtn.North; return true;
                case AVKey.Q: b = PadBtn.L1; return true;
                case AVKey.E: b = PadBtn.R1; return true;
                case AVKey.R: b = PadBtn.L2; return true;
                case AVKey.Escape: b = PadBtn.Start; return true;
                case AVKey.M: b = PadBtn.Select; return true;
                case AVKey.X: b = PadBtn.R3; return true;
                case AVKey.H: b = PadBtn.Up; return true;
                case AVKey.Tab: b = PadBtn.Right; return true;
                case AVKey.Alpha1: b = PadBtn.Left; return true;
                case AVKey.Alpha2: b = PadBtn.Down; return true;
                case AVKey.Equals: b = PadBtn.L3; return true;
                default: return false;
            }
        }
        /// <summary>A bindable key label ("lmb"/"f") -> pad button.</summary>
        public static bool PadBtnForKey(string key, out PadBtn b)
        {
            b = PadBtn.South;
            if (string.IsNullOrEmpty(key)) return false;
            // The label is trimmed and upper-cased with invariant rules, so " lmb " matches LMB.
            // The pad labels LB and RB are accepted as aliases for Q and E, and Space, Shift and
            // the click each accept more than one spelling.
            switch (key.Trim().ToUpperInvariant())
            {
                case "F": b = PadBtn.North; return true;
                case "LB": case "Q": b = PadBtn.L1; return true;
                case "RB": case "E": b = PadBtn.R1; return true;
                case "R": b = PadBtn.L2; return true;
                case "X": b = PadBtn.R3; return true;
                case "H": b = PadBtn.Up; return true;
                case "TAB": b = PadBtn.Right; return true;
                case "1": b = PadBtn.Left; return true;
                case "2": b = PadBtn.Down; return true;
                case "M": b = PadBtn.Select; return true;
                case "ESC": b = PadBtn.Start; return true;
                case "=": b = PadBtn.L3; return true;
                case "ESPAÇO": case "SPACE": b = PadBtn.South; return true;
                case "SH": case "SHIFT": b = PadBtn.East; return true;
                case "LMB": case "CLIQUE": b = PadBtn.West; return true;
                default: return false;
            }
        }
        /// <summary>Display name for a key-bind row: "F" -> "Triângulo" when a pad is active.</summary>
        public static string KeyLabel(string key)
        {
            // Returns the original text whenever the pad is inactive or the label has no pad
            // mapping.
            if (PadActive && PadBtnForKey(key, out var b)) return PadName(b);
            return key;
        }
        public static string PadName(PadBtn b)
        {
            // Face, Start/Select, shoulder, trigger and stick-click names follow the detected pad
            // family, while dpad directions show arrows on every pad.
            bool ps = IsPlayStation;
            switch (b)
            {
                case PadBtn.South: return ps ? "X" : "A";
                case PadBtn.East: return ps ? "Círculo" : "B";
                case PadBtn.North: return ps ? "Triângulo" : "Y";
                case PadBtn.West: return ps ? "Quadrado" : "X";
                case PadBtn.Start: return ps ? "Options" : "Menu";
                case PadBtn.Select: return ps ? "Create" : "View";
                case PadBtn.L1: return ps ? "L1" : "LB";
                case PadBtn.R1: return ps ? "R1" : "RB";
                case PadBtn.L2: return ps ? "L2" : "LT";
                case PadBtn.R2: return ps ? "R2" : "RT";
                case PadBtn.L3: return ps ? "L3" : "LS";
                case PadBtn.R3: return ps ? "R3" : "RS";
                case PadBtn.Up: return "↑";
                case PadBtn.Down: return "↓";
                case PadBtn.Left: return "←";
                case PadBtn.Right: return "→";
                default: return b.ToString();
            }
        }
        public static bool IsPlayStation
        {
            get
            {
                var p = Gamepad.current; if (p == null) return false;
                // Joins the layout and display name, lower-cases them, and checks for four family
                // markers. With no current pad this returns false, so the other family's names are
                // shown.
                var s = (p.layout + " " + p.displayName).ToLowerInvariant();
                return s.Contains("dualshock") || s.Contains("dualsense") || s.Contains("playstation") || s.Contains("wireless controller");
            }
        }
        public struct PadState
        {
            public bool connected;
            public Vector2 move, aim;
            public bool basic, skill1, skill2, ult, dodge, jump, start;
        }
        /// <summary>
        /// Takes a per-index snapshot straight from Gamepad.all and skips PadEnabled, the
        /// PadBrainAt window, UI mode and the locks. An out-of-range index returns a default state
        /// with connected false. Stick values are raw, with no dead zone.
        /// </summary>
        public static PadState Pad(int index)
        {
            var s = new PadState();
            if (index < 0 || index >= Gamepad.all.Count) return s;
            var g = Gamepad.all[index];
            s.connected = true;
            s.move = g.leftStick.ReadValue();
            s.aim = g.rightStick.ReadValue();
            s.basic = g.buttonWest.isPressed || g.rightTrigger.isPressed;
            // Skill, ult, dodge and start are edge flags that are true only in the frame of the
            // press, while basic and jump report held state.
            s.skill1 = g.leftShoulder.wasPressedThisFrame;
            s.skill2 = g.rightShoulder.wasPressedThisFrame;
            s.ult = g.buttonNorth.wasPressedThisFrame || g.leftTrigger.wasPressedThisFrame;
            s.dodge = g.buttonEast.wasPressedThisFrame || g.rightStickButton.wasPressedThisFrame;
            s.jump = g.buttonSouth.isPressed;
            s.start = g.startButton.wasPressedThisFrame;
            return s;
        }
    }
}
