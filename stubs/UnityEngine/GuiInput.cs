// Stand-in for UnityEngine's legacy Input (Unity can't be had here): a device whose state a driver sets.
// Driver: SetKey / TapKey, SetMouseButton / TapMouseButton, SetMousePosition (bottom-left origin, like Unity),
// WarpMouse (no delta), AddMouseDelta (look without moving), SetScroll. "This frame" flags and the mouse
// delta / scroll live until EndFrame(), which the player loop calls at the end of every frame.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), tapped = new HashSet<KeyCode>();
        static readonly bool[] mHeld = new bool[8], mDown = new bool[8], mTapped = new bool[8];
        static Vector2 mousePos, mouseDelta, scroll;

        public static bool GetKey(KeyCode k) => held.Contains(k);
        public static bool GetKeyDown(KeyCode k) => down.Contains(k);
        public static bool GetMouseButton(int b) => b >= 0 && b < mHeld.Length && mHeld[b];
        public static bool GetMouseButtonDown(int b) => b >= 0 && b < mDown.Length && mDown[b];
        public static bool anyKeyDown
        {
            get { if (down.Count > 0) return true; foreach (var d in mDown) if (d) return true; return false; }
        }
        public static Vector3 mousePosition => new Vector3(mousePos.x, mousePos.y, 0f);
        public static Vector2 mouseScrollDelta => scroll;

        // "Mouse X"/"Mouse Y": movement this frame at 0.1 per pixel; "Horizontal"/"Vertical": -1, 0 or 1 from the keys.
        public static float GetAxisRaw(string axis)
        {
            switch (axis)
            {
                case "Mouse X": return mouseDelta.x * 0.1f;
                case "Mouse Y": return mouseDelta.y * 0.1f;
                case "Horizontal": return Dir(KeyCode.D, KeyCode.RightArrow) - Dir(KeyCode.A, KeyCode.LeftArrow);
                case "Vertical": return Dir(KeyCode.W, KeyCode.UpArrow) - Dir(KeyCode.S, KeyCode.DownArrow);
                case "Mouse ScrollWheel": return scroll.y * 0.1f;
                default: return 0f;
            }
        }
        static float Dir(KeyCode a, KeyCode b) => GetKey(a) || GetKey(b) ? 1f : 0f;

        // ---- driver ----
        public static void SetKey(KeyCode k, bool isDown)
        {
            if (isDown) { if (held.Add(k)) down.Add(k); }
            else held.Remove(k);
        }
        // Pressed this frame, released when the frame ends.
        public static void TapKey(KeyCode k) { SetKey(k, true); tapped.Add(k); }
        public static void SetMouseButton(int b, bool isDown)
        {
            if (b < 0 || b >= mHeld.Length) return;
            if (isDown && !mHeld[b]) mDown[b] = true;
            mHeld[b] = isDown;
        }
        public static void TapMouseButton(int b)
        {
            if (b < 0 || b >= mHeld.Length) return;
            SetMouseButton(b, true); mTapped[b] = true;
        }
        // Screen pixels, bottom-left origin. The move counts towards this frame's "Mouse X"/"Mouse Y".
        public static void SetMousePosition(Vector2 p) { mouseDelta += p - mousePos; mousePos = p; }
        public static void WarpMouse(Vector2 p) => mousePos = p;
        public static void AddMouseDelta(Vector2 d) => mouseDelta += d;
        public static void SetScroll(Vector2 s) => scroll = s;
        public static void ReleaseAll()
        {
            held.Clear(); down.Clear(); tapped.Clear();
            for (int i = 0; i < mHeld.Length; i++) mHeld[i] = mDown[i] = mTapped[i] = false;
            mouseDelta = scroll = Vector2.zero;
        }

        public static void EndFrame()
        {
            down.Clear();
            foreach (var k in tapped) held.Remove(k);
            tapped.Clear();
            for (int i = 0; i < mHeld.Length; i++)
            {
                mDown[i] = false;
                if (mTapped[i]) { mHeld[i] = false; mTapped[i] = false; }
            }
            mouseDelta = Vector2.zero;
            scroll = Vector2.zero;
        }

        internal static Vector2 ToGui(Vector2 screen) => new Vector2(screen.x, Screen.height - screen.y);
        internal static Vector2 FromGui(Vector2 gui) => new Vector2(gui.x, Screen.height - gui.y);
    }
}
