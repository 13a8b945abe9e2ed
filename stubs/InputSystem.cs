// Stand-in for Unity's Input System package (Unity can't be had here): Key, InputControl, InputDevice, Gamepad,
// Mouse, InputState, Controls (ButtonControl, Vector2Control, StickControl, DpadControl), Utilities.ReadOnlyArray
// and a placeholder in InputSystem.UI. Devices are plain state a driver sets:
//   var pad = Gamepad.Add();  pad.buttonSouth.SetPressed(true);  pad.leftStick.SetValue(new Vector2(1, 0));
//   pad.dpad.SetValue(Vector2.up);  pad.rightTrigger.SetValue(0.8f);  Gamepad.Remove(pad);
// wasPressedThisFrame / wasReleasedThisFrame hold until InputState.EndFrame(), called by the player loop.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// Only some keys exist, and their numbers differ from Unity's Key enum, which also has letters
    /// such as A, D, S and W, plus Alpha0 and F12; casting a key to int gives other values than in
    /// Unity.
    /// </summary>
    public enum Key
    {
        None = 0,
        Space, Enter, Tab, Escape, Backspace, Delete, Insert, PageUp, PageDown, ScrollLock, Minus, Equals, NumMinus,
        Shift, Ctrl, Alt,
        Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        B, C, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, T, U, V, X, Y, Z,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11
    }

    public class InputControl
    {
        public string name { get; internal set; }
        public string displayName { get; set; }
        public string layout { get; set; }
        public InputDevice device { get; internal set; }
        internal readonly List<InputControl> children = new List<InputControl>();

        internal T Child<T>(string n, T c) where T : InputControl
        {
            c.name = n; c.displayName = n; c.device = this as InputDevice ?? device;
            children.Add(c);
            foreach (var g in c.children) g.device = c.device;
            return c;
        }
        // Finds a control by name or by a "/"-separated path of names below this one.
        public T TryGetChildControl<T>(string path) where T : InputControl
        {
            InputControl at = this;
            foreach (var part in (path ?? "").Split('/'))
            {
                InputControl next = null;
                foreach (var c in at.children) if (string.Equals(c.name, part, StringComparison.OrdinalIgnoreCase)) { next = c; break; }
                if (next == null) return null;
                at = next;
            }
            return at as T;
        }
    }

    public class InputDevice : InputControl { }

    public class Gamepad : InputDevice
    {
        static readonly List<Gamepad> pads = new List<Gamepad>();
        public static Gamepad current { get; private set; }
        public static ReadOnlyArray<Gamepad> all => new ReadOnlyArray<Gamepad>(pads.ToArray());

        public readonly ButtonControl buttonSouth, buttonEast, buttonNorth, buttonWest, leftShoulder, rightShoulder,
            leftTrigger, rightTrigger, startButton, selectButton, leftStickButton, rightStickButton;
        public readonly StickControl leftStick, rightStick;
        public readonly DpadControl dpad;

        public Gamepad(string layout = "Gamepad", string displayName = "Gamepad", bool touchpad = false)
        {
            this.layout = layout; this.displayName = displayName; name = layout;
            buttonSouth = Child("buttonSouth", new ButtonControl()); buttonEast = Child("buttonEast", new ButtonControl());
            buttonNorth = Child("buttonNorth", new ButtonControl()); buttonWest = Child("buttonWest", new ButtonControl());
            leftShoulder = Child("leftShoulder", new ButtonControl()); rightShoulder = Child("rightShoulder", new ButtonControl());
            leftTrigger = Child("leftTrigger", new ButtonControl()); rightTrigger = Child("rightTrigger", new ButtonControl());
            startButton = Child("start", new ButtonControl()); selectButton = Child("select", new ButtonControl());
            leftStickButton = Child("leftStickPress", new ButtonControl()); rightStickButton = Child("rightStickPress", new ButtonControl());
            leftStick = Child("leftStick", new StickControl()); rightStick = Child("rightStick", new StickControl());
            dpad = Child("dpad", new DpadControl());
            if (touchpad) Child("touchpadButton", new ButtonControl());
        }

        // ---- driver: connect / disconnect pads; the newest (or last used) is current ----
        public static Gamepad Add(string layout = "Gamepad", string displayName = "Gamepad", bool touchpad = false)
        {
            var p = new Gamepad(layout, displayName, touchpad);
            pads.Add(p); current = p;
            return p;
        }
        public static void Remove(Gamepad p)
        {
            pads.Remove(p);
            if (current == p) current = pads.Count > 0 ? pads[pads.Count - 1] : null;
        }
        public static void RemoveAll() { pads.Clear(); current = null; }
        internal static void Touched(InputDevice d) { if (d is Gamepad g && pads.Contains(g)) current = g; }
    }

    public class Mouse : InputDevice
    {
        /// <summary>
        /// Never null and has no child controls, so TryGetChildControl finds nothing under it;
        /// Unity's Mouse.current is null when no mouse is present and carries position and button
        /// controls.
        /// </summary>
        public static Mouse current { get; } = new Mouse { name = "Mouse", layout = "Mouse", displayName = "Mouse" };
        // Screen pixels, bottom-left origin; moves the legacy Input mouse without producing a mouse delta.
        public void WarpCursorPosition(Vector2 position) => Input.WarpMouse(position);
    }

    public static class InputState
    {
        static readonly List<ButtonControl> changed = new List<ButtonControl>();
        internal static void Changed(ButtonControl b) { if (!changed.Contains(b)) changed.Add(b); }
        public static void EndFrame()
        {
            foreach (var b in changed) b.ClearFrame();
            changed.Clear();
        }
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl : InputControl
    {
        float value;
        bool pressedNow, releasedNow;
        public float pressPoint = 0.5f;

        public bool isPressed => value >= pressPoint;
        public bool wasPressedThisFrame => pressedNow;
        public bool wasReleasedThisFrame => releasedNow;
        public float ReadValue() => value;

        // ---- driver ----
        public void SetValue(float v)
        {
            bool was = isPressed;
            value = v;
            if (isPressed != was)
            {
                if (isPressed) pressedNow = true; else releasedNow = true;
                InputState.Changed(this);
            }
            Gamepad.Touched(device);
        }
        public void SetPressed(bool down) => SetValue(down ? 1f : 0f);
        internal void ClearFrame() { pressedNow = releasedNow = false; }
    }

    public class Vector2Control : InputControl
    {
        Vector2 value;
        public virtual Vector2 ReadValue() => value;
        public virtual void SetValue(Vector2 v) { value = v; Gamepad.Touched(device); }
    }

    /// <summary>
    /// Has no up, down, left or right child buttons and no deadzone: ReadValue returns exactly what
    /// SetValue stored, while Unity's gamepad sticks apply a stick deadzone.
    /// </summary>
    public class StickControl : Vector2Control { }

    // The d-pad is four buttons; its value is (right - left, up - down).
    public class DpadControl : Vector2Control
    {
        public readonly ButtonControl up, down, left, right;
        public DpadControl()
        {
            up = Child("up", new ButtonControl()); down = Child("down", new ButtonControl());
            left = Child("left", new ButtonControl()); right = Child("right", new ButtonControl());
        }
        /// <summary>
        /// A diagonal reads (1, 1) here; Unity's d-pad normalizes it to about (0.707, 0.707).
        /// </summary>
        public override Vector2 ReadValue() =>
            new Vector2((right.isPressed ? 1f : 0f) - (left.isPressed ? 1f : 0f), (up.isPressed ? 1f : 0f) - (down.isPressed ? 1f : 0f));
        public override void SetValue(Vector2 v)
        {
            right.SetPressed(v.x > 0.5f); left.SetPressed(v.x < -0.5f);
            up.SetPressed(v.y > 0.5f); down.SetPressed(v.y < -0.5f);
        }
    }
}

namespace UnityEngine.InputSystem.Utilities
{
    public readonly struct ReadOnlyArray<T> : IReadOnlyList<T>
    {
        readonly T[] items;
        public ReadOnlyArray(T[] items) { this.items = items ?? Array.Empty<T>(); }
        public int Count => items?.Length ?? 0;
        public T this[int index] => items[index];
        public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)(items ?? Array.Empty<T>())).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace UnityEngine.InputSystem.UI
{
    // Only named by using directives in src; nothing reads it.
    public sealed class InputSystemUIInputModule { }
}
