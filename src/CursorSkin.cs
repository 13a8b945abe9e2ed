/*
 * Draws its own arrow cursor with IMGUI in place of the system one. Start builds three textures
 * once from one outline polygon at different scales and colours, and they are shared by every
 * instance. Update reads the mouse buttons each frame to choose the pressed look, a short bounce
 * after release, or normal. OnGUI draws the chosen texture at the mouse on each repaint. The
 * system cursor is shown while the window lacks focus and when the component is disabled.
 */
using UnityEngine;

namespace SelvaNex
{
    public class CursorSkin : MonoBehaviour
    {
        /// <summary>
        /// Static, so they are filled only by the first Start that finds normal still null.
        /// </summary>
        static Texture2D normal, pressed, bounce;
        /// <summary>
        /// Arrow outline in pixels, with the tip at the origin and y growing downward.
        /// </summary>
        static readonly Vector2[] Shape = new Vector2[]
        {
            new Vector2(0,0), new Vector2(0,27), new Vector2(7,21), new Vector2(11.5f,31),
            new Vector2(16,29), new Vector2(11.8f,19.5f), new Vector2(20.5f,19.5f),
        };

        /// <summary>
        /// Even-odd ray cast: each edge that a rightward ray from p crosses flips inside. The y
        /// test skips horizontal edges, so the division never gets a zero denominator.
        /// </summary>
        static bool InPoly(Vector2 p, Vector2[] poly)
        {
            bool inside = false;
            for (int i = 0, j = poly.Length - 1; i < poly.Length; j = i++)
                if ((poly[i].y > p.y) != (poly[j].y > p.y) &&
                    p.x < (poly[j].x - poly[i].x) * (p.y - poly[i].y) / (poly[j].y - poly[i].y) + poly[i].x)
                    inside = !inside;
            return inside;
        }
        /// <summary>
        /// Projects p onto each edge and clamps the projection to the segment. The Max guard stops
        /// a zero-length edge from dividing by zero.
        /// </summary>
        static float DistToPoly(Vector2 p, Vector2[] poly)
        {
            float best = float.MaxValue;
            for (int i = 0, j = poly.Length - 1; i < poly.Length; j = i++)
            {
                Vector2 a = poly[j], b = poly[i], ab = b - a;
                float f = Mathf.Clamp01(Vector2.Dot(p - a, ab) / Mathf.Max(0.0001f, ab.sqrMagnitude));
                best = Mathf.Min(best, Vector2.Distance(p, a + ab * f));
            }
            return best;
        }

        static Texture2D Make(float scale, Color top, Color bottom)
        {
            const int W = 48, H = 48;
            var t = new Texture2D(W, H, TextureFormat.RGBA32, false);
            t.filterMode = FilterMode.Bilinear;
            t.wrapMode = TextureWrapMode.Clamp;
            t.hideFlags = HideFlags.HideAndDontSave;
            var poly = new Vector2[Shape.Length];
            // Scale 1 gives 1.25× plus 3 px of padding, so the lowest point (11.5, 31) lands at
            // about (17.4, 41.8), inside the 48×48 texture.
            for (int i = 0; i < Shape.Length; i++)
                poly[i] = Shape[i] * 1.25f * scale + new Vector2(3f, 3f);
            var shadow = new Vector2[poly.Length];
            for (int i = 0; i < poly.Length; i++)
                shadow[i] = poly[i] + new Vector2(1.6f, 2.2f);

            var cols = new Color[W * H];
            for (int y = 0; y < H; y++)
            {
                for (int x = 0; x < W; x++)
                {
                    Vector2 p = new Vector2(x + 0.5f, y + 0.5f);
                    bool inside = InPoly(p, poly);
                    float d = DistToPoly(p, poly); // edge distance
                    Color c = new Color(0, 0, 0, 0);
                    // Drop shadow: soft falloff outside the cursor.
                    float sd = InPoly(p, shadow) ? 0f : DistToPoly(p, shadow);
                    // Shadow alpha is 0.45 inside the offset shape and fades to 0 at 2.8 px
                    // outside it. At 1.4 px out it is 0.225.
                    float sa = Mathf.Clamp01(1f - sd / 2.8f) * 0.45f;
                    c = new Color(0.05f, 0.07f, 0.12f, sa);
                    // Dark outline band: inside-edge ring and a surrounding halo.
                    float ol = inside ? Mathf.Clamp01(2f - d) : Mathf.Clamp01(1.9f - d);
                    if (inside || ol > 0f)
                    {
                        // light gradient: top colour at the tip fading to the bottom colour
                        float g = Mathf.Clamp01(p.y / (34f * scale));
                        Color gTop = Color.Lerp(top, bottom, g);
                        Color dark = new Color(0.10f, 0.12f, 0.20f, 1f);
                        // Interior pixels darken by up to 95% toward the edge. The body is then
                        // blended over the shadow by its own alpha, and the larger alpha is kept.
                        Color body = inside ? Color.Lerp(gTop, dark, ol * 0.95f) : new Color(dark.r, dark.g, dark.b, ol);
                        float a = body.a;
                        c = new Color(
                            Mathf.Lerp(c.r, body.r, a),
                            Mathf.Lerp(c.g, body.g, a),
                            Mathf.Lerp(c.b, body.b, a),
                            Mathf.Max(c.a, a));
                    }
                    // Texture rows start at the bottom, so row y is written at H-1-y to keep the
                    // tip at the top left.
                    cols[(H - 1 - y) * W + x] = c;
                }
            }
            t.SetPixels(cols);
            t.Apply();
            return t;
        }

        float pressT;
        /// <summary>
        /// Starting above 0.09 keeps the first frames from showing the bounce texture.
        /// </summary>
        float releaseT = 10f;

        void Start()
        {
            if (normal == null)
            {
                normal = Make(1f, new Color(1, 1, 1), new Color(0.90f, 0.93f, 0.98f));          // white → light blue
                pressed = Make(0.88f, new Color(0.88f, 0.95f, 1.0f), new Color(0.70f, 0.86f, 1.0f)); // cyan fill
                bounce = Make(1.06f, new Color(1, 1, 1), new Color(0.93f, 0.96f, 1f));    // chunky bounce
            }
        }
        void Update()
        {
            if (Application.isBatchMode) { return; }
            Cursor.visible = !Application.isFocused;
            if (InputUtil.MouseHeld(0) || InputUtil.MouseHeld(1)) // left or right while held
            { pressT += Time.unscaledDeltaTime; releaseT = 0f; state = 1; }
            else
            {
                // Both timers reset on release, so releaseT counts from that moment. State 2 lasts
                // 0.09 s of unscaled time.
                if (pressT > 0f) { pressT = 0f; releaseT = 0f; }
                releaseT += Time.unscaledDeltaTime;
                state = releaseT < 0.09f ? 2 : 0;
            }
        }
        void OnApplicationFocus(bool f) { if (!Application.isBatchMode) { Cursor.visible = !f; } }
        void OnDisable() { Cursor.visible = true; }

        // 0 normal, 1 pressed-hold, 2 bounce
        int state = -1;

        void OnGUI()
        {
            GUI.depth = -10_000;
            if (Application.isBatchMode || !Application.isFocused || normal == null || WorldMode.Cinematic) { return; }
            if (Event.current.type != EventType.Repaint) { return; }
            Matrix4x4 save = GUI.matrix;
            // Every early return after this line restores the saved matrix for the other GUI code.
            GUI.matrix = Matrix4x4.identity;
            if (Cursor.lockState == CursorLockMode.Locked) { GUI.matrix = save; return; }
            Texture2D tex = state == 1 ? pressed : (state == 2 ? bounce : normal);
            // Smooth sizing: scale stays continuous across resolutions, then snaps
            // to whole pixels so there is no shimmering.
            float scale = Mathf.Clamp(Screen.height / 1080f, 0.75f, 2f);
            // At 1440 px height this gives s = 45. At 720 px the scale clamps to 0.75, so s = 26.
            float s = Mathf.Round(scale * 34f);
            Vector2 m = InputUtil.MousePos();
            // Mouse y counts from the bottom of the screen, and GUI y from the top.
            var p = new Vector2(m.x, Screen.height - m.y);
            // Shift the texture up and left by a twelfth of its size so the
            // arrow's tip sits on the pointer.
            float panelShift = 0.0833333f * s;
            // With s = 34 the shift is about 2.8 px on each axis.
            GUI.DrawTexture(new Rect(p.x - panelShift, p.y - panelShift, s, s), tex);
            GUI.matrix = save;
        }
    }
}
