/*
 * Shows a timed boss title card: Show spawns an object carrying this component, then Update and
 * OnGUI both measure time past the start delay on the unscaled clock, so a changed time scale does
 * not stall it. Update plays the gong once and destroys the object 0.2s after life ends. OnGUI, on
 * repaint only, draws the vignette, accent line, dropping name, light sweep, subtitle and optional
 * heroic badge.
 */
using UnityEngine;

namespace SelvaNex
{
    // Cartão dramático de entrada de chefe: só desenho em OnGUI, com um gongo ao aparecer;
    // some sozinho depois da duração.
    public class BossTitleCard : MonoBehaviour
    {
        private string nm, title;
        private Color col;
        private bool hero;
        private bool big;
        private float t0;
        private float delay;
        private float life;
        private bool sounded;

        public static void Show(string name, string title, Color c, bool heroic, bool big, float delay, float life)
        {
            GameObject go = new GameObject("BossTitleCard");
            var card = go.AddComponent<BossTitleCard>();
            card.nm = name ?? ""; card.title = title ?? ""; card.col = c; card.hero = heroic; card.big = big;
            // A delay below zero becomes 0 and life is at least 1s, so the 0.35s fade-in and 0.6s
            // fade-out in OnGUI both fit inside the card's life.
            card.t0 = Time.unscaledTime; card.delay = Mathf.Max(0f, delay); card.life = Mathf.Max(1f, life);
            // Turning off GUILayout skips Unity's layout pass, since OnGUI only draws with
            // explicit rects.
            card.useGUILayout = false;
        }

        void Update()
        {
            float t = Time.unscaledTime - t0 - delay;
            if (!sounded && t >= 0f) { sounded = true; Sfx.Play(Snd.Gong, 0.75f, big ? 0.55f : 0.7f, 0f); }
            if (t > life + 0.2f) Destroy(gameObject);
        }

        void OnGUI()
        {
            if (Event.current.type != EventType.Repaint) return;
            float t = Time.unscaledTime - t0 - delay;
            if (t < 0f || t > life) return;
            GUI.depth = -80;
            Gui.Begin();
            // Alpha is the lower of a 0.35s fade-in and a 0.6s fade-out. With life 3 and t 2.7, fo
            // is 0.5, so the card is half transparent.
            float io = Mathf.Clamp01(t / 0.35f), fo = Mathf.Clamp01((life - t) / 0.6f), alpha = Mathf.Min(io, fo);
            // Cubic ease-out over 0.55s: at t 0.275 the clamp gives 0.5 and grow is 1 - 0.125 =
            // 0.875.
            float grow = 1f - Mathf.Pow(1f - Mathf.Clamp01(t / 0.55f), 3f);
            float cy = Gui.H * (big ? 0.64f : 0.24f);
            float vig = big ? 210f : 130f;

            Color was = GUI.color; GUI.color = new Color(1f, 1f, 1f, alpha);
            Gui.RadialGlow(new Rect(Gui.W * 0.5f - Gui.W * 0.42f, cy - vig * 0.7f, Gui.W * 0.84f, vig * 1.4f), new Color(0, 0, 0, 0.62f));
            Gui.RadialGlow(new Rect(Gui.W * 0.5f - Gui.W * 0.3f, cy - vig * 0.45f, Gui.W * 0.6f, vig * 0.9f), new Color(col.r, col.g, col.b, 0.22f));
            GUI.color = was;

            int nmSize = big ? 84 : 54;
            float nw = Gui.TextWidth(nm, nmSize);
            float lineP = Mathf.Clamp01((t - 0.15f) / 0.6f);
            float lineW = (nw * 0.5f + 40f + 220f * (big ? 1f : 0.6f)) * (1f - Mathf.Pow(1f - lineP, 3f));
            Color lc = new Color(Mathf.Lerp(col.r, 1f, 0.35f), Mathf.Lerp(col.g, 1f, 0.35f), Mathf.Lerp(col.b, 1f, 0.35f), 0.85f * alpha);
            float lineY = cy + nmSize * 0.62f;
            Gui.Rect(new Rect(Gui.W * 0.5f - lineW, lineY, lineW * 2f, 2f), lc);
            Gui.Rect(new Rect(Gui.W * 0.5f - lineW * 0.7f, lineY + 5f, lineW * 1.4f, 1f), new Color(lc.r, lc.g, lc.b, lc.a * 0.6f));
            Gui.Rect(new Rect(Gui.W * 0.5f - 5f, lineY - 4f, 10f, 10f), lc);

            // The name starts 18px higher and settles into place as grow reaches 1. The heroic
            // badge uses the same offset so it moves with the name.
            float dropY = (1f - grow) * -18f;
            Color nc = new Color(1f, 0.97f, 0.92f, alpha);
            Gui.Text(new Rect(Gui.W * 0.5f - nw * 0.5f - 60f, cy - nmSize * 0.62f + dropY, nw + 120f, nmSize * 1.3f), nm, nmSize, nc, TextAnchor.MiddleCenter,
                3);

            if (t < 0.9f) // flash de luz que varre o nome no primeiro movimento
            {
                // The sweep runs from 0.6 name-widths left of the name to 0.6 past its right end
                // while the glow fades out.
                float f = Mathf.Lerp(-0.6f, 1.6f, t / 0.9f);
                GUI.color = new Color(1f, 1f, 1f, alpha * 0.5f * (1f - t / 0.9f));
                Gui.SoftGlow(new Rect(Gui.W * 0.5f - nw * 0.5f + nw * f - 30f, cy - nmSize * 0.5f, 60f, nmSize), new Color(col.r, col.g, col.b, 0.6f), 18f);
                GUI.color = was;
            }

            // The subtitle and badge fade in from t 0.35 over 0.4s, scaled by the card's overall
            // alpha.
            float subP = alpha * Mathf.Clamp01((t - 0.35f) / 0.4f);
            int titleSize = big ? 30 : 22;
            Gui.Text(new Rect(0f, lineY + 12f, Gui.W, titleSize * 1.5f), "— " + Loc.T(title) + " —", titleSize,
                new Color(Mathf.Lerp(col.r, 1f, 0.55f), Mathf.Lerp(col.g, 1f, 0.55f), Mathf.Lerp(col.b, 1f, 0.55f), subP), TextAnchor.MiddleCenter,
                2);

            if (hero)
            {
                string sct = Loc.T("HEROICO");
                float sw = Gui.TextWidth(sct, 16) + 28f;
                Rect pill = new Rect(Gui.W * 0.5f - sw * 0.5f, cy - nmSize * 0.62f - 34f + dropY, sw, 26f);
                Gui.RoundRect(pill, new Color(0.25f, 0.05f, 0.03f, 0.85f * subP), 13f);
                Gui.RoundFrame(pill, new Color(1f, 0.45f, 0.22f, subP), 1.5f, 13f);
                Gui.Text(pill, sct, 16, new Color(1f, 0.62f, 0.35f, subP), TextAnchor.MiddleCenter, 1);
            }
        }
    }
}
