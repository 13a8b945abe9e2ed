/*
 * Draws the match HUD with immediate-mode GUI calls, so every method here is meant to run inside
 * an OnGUI pass. DrawMatch is the per-frame entry point. It draws world-anchored name, health and
 * ult bars, then floating Fx popups, then the top score and timer panel, then one or two player
 * panels, so later pieces paint over earlier ones. DrawScreenFx separately paints speed lines, the
 * banner and a full-screen flash. Popups go through PopText, which snaps text to a few font sizes
 * and scales GUI.matrix to cover the rest. DrawSkillSquares can swap in flight abilities through
 * FlyMode and can hand its tooltip to a caller through DeferTips and Deferred.
 */
using System;
using UnityEngine;

namespace SelvaNex
{
    public static class Hud
    {
        /// <summary>
        /// When true, popups drift sideways, bounce, tilt and get an extra size swell.
        /// </summary>
        public static bool Comic;
        /// <summary>
        /// Trailing health fraction for each fighter, indexed by position in mm.fighters and kept
        /// across frames. It holds eight entries, so DrawWorldBars needs the list index to stay
        /// below 8.
        /// </summary>
        private static readonly float[] ghostHp = new float[8];
        /// <summary>
        /// The only font sizes PopText renders at. Any other requested size is reached by scaling
        /// GUI.matrix from the nearest entry here.
        /// </summary>
        private static readonly int[] PopSizes = new int[] { 20, 26, 32, 40, 50, 62 };

        /// <summary>
        /// Built lazily from GUI.skin.label on the first panel draw. Each skill cell overwrites its
        /// text colour.
        /// </summary>
        static GUIStyle skillLabel;

        /// <summary>
        /// Online play shows a single panel for the local fighter. Offline play shows P1, plus a
        /// mirrored right-side panel when mm.Human(1) returns a second human.
        /// </summary>
        public static void DrawMatch(MatchManager mm, Camera cam)
        {
            if (mm == null || cam == null) return;
            DrawWorldBars(mm, cam);
            DrawPopups(cam);
            DrawTop(mm);

            Fighter me = mm.LocalFighter;
            if (me != null)
                DrawPlayerPanel(me, new Rect(30, Gui.H - 190, 560, 160),
                    NetSync.Online ? "VOCÊ" : "P1", true);
            Fighter p2 = NetSync.Online ? null : mm.Human(1);
            if (p2 != null)
                DrawPlayerPanel(p2, new Rect(Gui.W - 590, Gui.H - 190, 560, 160), "P2", false);
        }

        public static void DrawScreenFx()
        {
            Fx fx = Fx.I;
            if (fx == null) return;

            if (fx.speedLines > 0f)
                Gui.SpeedLines(fx.speedLines, fx.speedLinesColor);

            if (fx.bannerTime > 0f && !string.IsNullOrEmpty(fx.banner) && !WorldMode.UiBusy)
            {
                // age is bannerMax minus the time remaining. pop eases from 1.3 to 1 over the
                // first 0.12 s of age, and fade drops toward 0 once under 0.3 s remain.
                float age = fx.bannerMax - fx.bannerTime;
                float pop = age < 0.12f ? Mathf.Lerp(1.3f, 1f, age / 0.12f) : 1f;
                float fade = Mathf.Clamp01(fx.bannerTime / 0.3f);
                bool live = SurvivorsMode.Live;
                // Live mode uses a fixed 40. Otherwise banners of three characters or fewer get
                // 130 and longer ones 62. Example: a 3-character banner at pop 1.15 gives 149.5,
                // which rounds to 150.
                int big = Mathf.RoundToInt((live ? 40 : (fx.banner.Length <= 3 ? 130 : 62)) * pop);
                int small = live ? 18 : 26;
                float y = live ? 110f : Gui.H * 0.3f;

                // The band is taller when a subtitle line sits under the banner.
                float bandH = big + (string.IsNullOrEmpty(fx.bannerSub) ? 26 : 60);
                if (live)
                {
                    float bw = Mathf.Min(Gui.W, 900f);
                    Rect band = new Rect(Gui.W / 2f - bw / 2f, y - 10f, bw, bandH);
                    Gui.Rect(band, new Color(1, 1, 1, 0.1f * fade));
                    // The accent line grows with age and reaches full band width after 0.25 s.
                    Gui.Rect(new Rect(band.x, band.y, band.width * Mathf.Clamp01(age * 4f), 2f),
                        new Color(fx.bannerColor.r, fx.bannerColor.g, fx.bannerColor.b, 0.8f * fade));
                }
                else
                {
                    Gui.Rect(new Rect(0, y - 14f, Gui.W, bandH), new Color(0, 0, 0, 0.3f * fade));
                    Gui.Rect(new Rect(0, y - 14f, Gui.W * Mathf.Clamp01(age * 4f), 3f),
                        new Color(fx.bannerColor.r, fx.bannerColor.g, fx.bannerColor.b, fade));
                }
                // Live mode draws white text, the other mode uses the banner colour. Either way
                // the alpha is replaced by fade on the next line.
                Color c = live ? new Color(1f, 1f, 1f, fade) : fx.bannerColor;
                c.a = fade;
                Gui.Text(new Rect(0, y, Gui.W, big + 12), fx.banner, big, c, TextAnchor.MiddleCenter,
                    live ? 2 : 3);
                if (!string.IsNullOrEmpty(fx.bannerSub))
                    Gui.Text(new Rect(0, y + big + 6, Gui.W, 34), fx.bannerSub, small,
                        new Color(1, 1, 1, 0.8f * fade), TextAnchor.MiddleCenter, 1);
            }

            // Drawn last so the flash tints everything this method painted before it.
            if (fx.flashAlpha > 0f)
            {
                Color fc = fx.flashColor; fc.a = fx.flashAlpha;
                Gui.Rect(new Rect(0, 0, Gui.W, Gui.H), fc);
            }
        }

        static void DrawTop(MatchManager mm)
        {
            float cx = Gui.W / 2f;
            Gui.Box(new Rect(cx - 230, 18, 460, 86), Gui.Panel, Gui.Electric);
            for (int t = 0; t < 2; t++)
            {
                // Falls back to two pips per team when no config is set.
                int n = mm.config != null ? mm.config.roundsToWin : 2;
                for (int i = 0; i < n; i++)
                {
                    // Team 0 pips run rightward from cx-200 and team 1 pips leftward from cx+170,
                    // 34 px apart. Example: i = 2 puts team 0 at cx-132 and team 1 at cx+102.
                    float x = t == 0 ? cx - 200 + i * 34 : cx + 170 - i * 34;
                    Color c = i < mm.score[t] ? MatchManager.TeamColors[t]
                        : new Color(1, 1, 1, 0.15f);
                    Gui.Rect(new Rect(x, 36, 26, 26), c);
                }
            }
            Gui.Text(new Rect(cx - 100, 22, 200, 40), "ROUND " + mm.round, 26, Color.white,
                TextAnchor.MiddleCenter, 2);
            // Whole seconds split into minutes and zero-padded seconds. Example: 125.7 becomes
            // 125, shown as 2:05.
            int sec = Mathf.FloorToInt(mm.roundTime);
            Gui.Text(new Rect(cx - 100, 58, 200, 40), string.Format("{0}:{1:00}", sec / 60, sec % 60), 30,
                new Color(1f, 1f, 1f, 0.85f), TextAnchor.MiddleCenter, 2);

            Storm storm = Storm.I;
            if (storm != null && mm.state == MatchManager.State.Fight)
            {
                string txt = null;
                Color tc = Gui.Electric;
                // The countdown shows only while the storm is inactive and under 15 s from
                // starting; CeilToInt turns 4.2 into 5. Once active, the text depends on
                // WallsElectrified. In any other case no text is drawn.
                if (!storm.Active && storm.TimeToStart > 0f && storm.TimeToStart < 15f)
                    txt = string.Format("TEMPESTADE EM {0}s", Mathf.CeilToInt(storm.TimeToStart));
                else if (storm.Active)
                    txt = storm.WallsElectrified ? "!! PAREDES ELETRIFICADAS !!"
                        : "A TEMPESTADE ESTÁ FECHANDO";
                if (txt != null)
                {
                    // Alpha pulses between 0.4 and 1.0.
                    float p = 0.7f + 0.3f * Mathf.Sin(Time.unscaledTime * 6f);
                    tc.a = p;
                    Gui.Text(new Rect(cx - 300, 110, 600, 40), txt, 26, tc, TextAnchor.MiddleCenter, 2);
                }
            }
        }

        static void DrawWorldBars(MatchManager mm, Camera cam)
        {
            for (int i = 0; i < mm.fighters.Count; i++)
            {
                Fighter f = mm.fighters[i];
                if (f == null || !f.IsAlive) continue;
                // The anchor sits 2.45 units above the fighter. A negative z means the point is
                // behind the camera, so the fighter is skipped.
                Vector3 sp = cam.WorldToScreenPoint(f.transform.position + Vector3.up * 2.45f);
                if (sp.z < 0f) continue;
                float x = sp.x / Gui.Scale;
                // Screen y is flipped because GUI y grows downward, and both axes are divided by
                // Gui.Scale to get GUI units.
                float y = (Screen.height - sp.y) / Gui.Scale;

                // Max snaps the ghost up at once when health rises. It then slides down toward the
                // real fraction at 0.6 per second. Example: a ghost at 0.8 with health at 0.5
                // catches up after 0.5 s. Skipped fighters keep their last ghost value.
                ghostHp[i] = Mathf.MoveTowards(Mathf.Max(ghostHp[i], f.HpFrac), f.HpFrac,
                    Time.unscaledDeltaTime * 0.6f);
                // Uses the shared team palette when team is a valid index, otherwise the fighter's
                // own teamColor.
                Color tc = f.team >= 0 && f.team < MatchManager.TeamColors.Length
                    ? MatchManager.TeamColors[f.team] : f.teamColor;
                // Online play marks only the local fighter. Offline play tags humans P1 or P2 by
                // humanIndex and leaves bots unmarked.
                string pref = NetSync.Online ? (f.isLocal ? "> " : "") : (f.isHuman ? (f.humanIndex == 0 ? "P1 " : "P2 ") : "");
                Gui.Text(new Rect(x - 120, y - 46, 240, 30), pref + f.displayName, 20, tc,
                    TextAnchor.MiddleCenter, 2);
                // The health bar turns red below 30%, and ghostHp is passed as the trailing value.
                Gui.Bar(new Rect(x - 55, y - 14, 110, 12), f.HpFrac,
                    f.HpFrac < 0.3f ? new Color(1f, 0.35f, 0.3f) : tc, null, ghostHp[i]);
                // ult is on a 0 to 100 scale. When UltReady is true the bar blinks between accent
                // and white.
                Gui.Bar(new Rect(x - 55, y + 2, 110, 5), f.ult / 100f,
                    f.UltReady ? Color.Lerp(Gui.Accent, Color.white, Mathf.PingPong(Time.unscaledTime * 3f, 1f))
                               : Gui.Accent);
            }
        }

        public static void DrawPopups(Camera cam)
        {
            if (Fx.I == null) return;
            foreach (Fx.Popup p in Fx.I.popups)
            {
                Vector3 sp = cam.WorldToScreenPoint(p.world);
                if (sp.z < 0f) continue;
                // Popups projected well outside the screen margins are culled.
                if (sp.x < -300f || sp.x > Screen.width + 300f || sp.y < -200f ||
                    sp.y > Screen.height + 300f) continue;
                float x = sp.x / Gui.Scale;
                float y = (Screen.height - sp.y) / Gui.Scale;
                // k is life over max. A popup swells from 1.8 to 1 while k is below 0.12, and its
                // alpha falls from 1 at k = 0.7 to 0 at k = 1. Example: k = 0.85 gives alpha 0.5.
                float k = p.life / p.max;
                float pop = k < 0.12f ? Mathf.Lerp(1.8f, 1f, k / 0.12f) : 1f;
                Color c = p.color; c.a = 1f - Mathf.Clamp01((k - 0.7f) / 0.3f);

                float rot = 0f;
                if (Comic)
                {
                    // hx is a repeatable value in [-1, 1) derived from the world position and max,
                    // so a given popup drifts and tilts the same way on every frame.
                    float hx = Mathf.Repeat(p.world.x * 13.13f + p.world.z * 7.71f + p.max * 3.3f, 1f) * 2f - 1f;
                    x += hx * Mathf.Sqrt(k) * 46f;
                    // The hop bounces twice as k rises toward 0.625 and shrinks as k approaches 1.
                    y -= Mathf.Abs(Mathf.Sin(Mathf.Min(1f, k * 1.6f) * Mathf.PI * 2f)) * (1f - k) * 30f;
                    rot = hx * 12f * (1f - k);
                    pop *= k < 0.2f ? 1f + Mathf.Sin(k / 0.2f * Mathf.PI) * 0.35f : 1f;
                }

                // A leading marker character routes a popup to the crit or badge renderer, which
                // handle the rest of the text themselves.
                if (p.text != null && p.text.StartsWith("✦", StringComparison.Ordinal)) { DrawCritPopup(p, x, y, k, c.a); continue; }
                if (p.text != null && p.text.StartsWith("◈", StringComparison.Ordinal)) { DrawBadge(p, x, y, k, c.a); continue; }
                bool num = IsNumberPopup(p.text);
                // Numeric popups start from 27 and other text from 22. Non-numeric text is capped
                // at 44 so long words stay readable.
                int size = Mathf.RoundToInt((num ? 27f : 22f) * p.size * pop);
                if (!num) size = Mathf.Min(size, 44);
                // Rotation is applied only to numeric popups in comic mode. GUI.matrix is saved
                // and restored so the tilt does not leak into later draws.
                if (Comic && num && Mathf.Abs(rot) > 0.1f)
                {
                    Matrix4x4 m = GUI.matrix;
                    GUIUtility.RotateAroundPivot(rot, new Vector2(x, y - size * 0.4f) * Gui.Scale);
                    PopText(x, y, p.text, size * 1.08f, c, 3, 260f);
                    GUI.matrix = m;
                }
                else PopText(x, y, p.text, size, c, num ? 2 : 1, 260f);
            }
        }

        /// <summary>
        /// Returns the PopSizes entry closest to size. Because the comparison is strict, ties keep
        /// the smaller entry. Example: 36 is 4 from both 32 and 40 and returns 32.
        /// </summary>
        static int PopBase(float size)
        {
            int b = PopSizes[0];
            foreach (int s in PopSizes) if (Mathf.Abs(s - size) < Mathf.Abs(b - size)) b = s;
            return b;
        }

        /// <summary>
        /// Draws text at a base font size and scales GUI.matrix by size/base around a pivot, which
        /// gives smooth sizes without a new font size per pixel.
        /// </summary>
        static void PopText(float x, float y, string text, float size, Color c, int outline, float halfW)
        {
            int bs = PopBase(size);
            float zoom = size / bs;
            Matrix4x4 m = GUI.matrix;
            Vector2 pivot = new Vector2(x, y - size * 0.2f);
            if (Mathf.Abs(zoom - 1f) > 0.01f)
                GUIUtility.ScaleAroundPivot(new Vector2(zoom, zoom), pivot * Gui.Scale);
            // Pre-shifts the rect top so that, after scaling about pivot.y, it lands at y - size.
            // Example: size 36, base 32 and y 100 give pivot 92.8 and sy 67.2, which scales back
            // to 64.
            float sy = pivot.y + (y - size - pivot.y) / zoom;
            Gui.Text(new Rect(x - halfW, sy, halfW * 2f, bs * 1.6f), text, bs, c, TextAnchor.MiddleCenter, outline);
            GUI.matrix = m;
        }

        /// <summary>
        /// Crit popup: a spring-sized number with shake, a spinning star burst and a halo, drawn
        /// with an offset shadow.
        /// </summary>
        static void DrawCritPopup(Fx.Popup p, float x, float y, float k, float alpha)
        {
            string body = p.text.Substring("✦".Length);
            // Size overshoots from 2.6 down to 0.92 by k = 0.1, springs to 1.05 by k = 0.18, then
            // shrinks slowly to about 0.95 at k = 1.
            float pop = k < 0.1f ? Mathf.Lerp(2.6f, 0.92f, k / 0.1f)
                : k < 0.18f ? Mathf.Lerp(0.92f, 1.05f, (k - 0.1f) / 0.08f)
                : 1.05f - (k - 0.18f) * 0.12f;
            // Shake amplitude starts at 7 px and reaches zero at k = 0.25.
            float jitter = k < 0.25f ? (0.25f - k) * 28f : 0f;
            x += Mathf.Sin(p.life * 90f) * jitter;
            y += Mathf.Cos(p.life * 77f) * jitter * 0.6f;
            int size = Mathf.RoundToInt(31f * p.size * pop);
            // Burst strength falls from 1 at k = 0 to 0 at k = 0.625, after which the rays and
            // halo are skipped.
            float ex = Mathf.Clamp01(1f - k * 1.6f);
            if (ex > 0.01f)
            {
                Matrix4x4 sv = GUI.matrix;
                Vector2 pc = new Vector2(x, y - size * 0.2f);
                float len = size * (1.4f + (1f - ex) * 0.8f);
                // Eight rays 45° apart spin with life. Even rays are wider and full length, odd
                // ones 70% length. The matrix is reset each pass so rotations do not stack.
                for (int i = 0; i < 8; i++)
                {
                    GUI.matrix = sv;
                    GUIUtility.RotateAroundPivot(i * 45f + p.life * 140f, pc * Gui.Scale);
                    float w = i % 2 == 0 ? 7f : 4f;
                    Gui.Rect(new Rect(pc.x - w / 2f, pc.y - len, w, len * (i % 2 == 0 ? 1f : 0.7f)),
                        new Color(1f, 0.85f, 0.3f, 0.55f * ex * alpha));
                }
                GUI.matrix = sv;
                // The halo widens as the burst fades.
                float hr = size * 1.2f * (0.6f + (1f - ex));
                Gui.RoundRect(new Rect(pc.x - hr / 2f, pc.y - hr / 2f, hr, hr),
                    new Color(1f, 0.95f, 0.6f, 0.22f * ex * alpha), hr / 2f);
            }
            float blink = 0.5f + 0.5f * Mathf.Sin(p.life * 38f);
            Color fill = k < 0.15f ? Color.white
                : Color.Lerp(new Color(1f, 0.92f, 0.3f), new Color(1f, 1f, 0.85f), blink * 0.6f);
            fill.a = alpha;
            Color edge = new Color(1f, 0.45f, 0.1f, alpha * 0.9f);
            // An orange copy offset by 3 px is drawn first as a shadow under the fill.
            PopText(x + 3f, y + 3f, body, size, edge, 3, 200f);
            PopText(x, y, body, size, fill, 3, 200f);
        }

        /// <summary>
        /// The badge body after the marker is read as: first char 'B' for the large variant, second
        /// char '+' or '-' for a trend chip, and the rest as the icon spec. Bodies shorter than
        /// three chars draw nothing.
        /// </summary>
        static void DrawBadge(Fx.Popup p, float x, float y, float k, float alpha)
        {
            string body = p.text.Substring("◈".Length);
            if (body.Length < 3) return;
            bool legend = body[0] == 'B';
            int trend = body[1] == '+' ? 1 : body[1] == '-' ? -1 : 0;
            string icon = body.Substring(2);
            float sz = legend ? 50f : 30f;
            float pop = k < 0.14f ? Mathf.Lerp(1.7f, 0.94f, k / 0.14f)
                : k < 0.22f ? Mathf.Lerp(0.94f, 1f, (k - 0.14f) / 0.08f) : 1f;
            float size = sz * pop;
            Color tint = p.color;
            Color hi = Color.Lerp(tint, Color.white, 0.45f);
            Vector2 c = new Vector2(x, y - sz * 0.5f);
            Rect pill = new Rect(c.x - size / 2f, c.y - size / 2f, size, size);

            Gui.RadialGlow(new Rect(c.x - size * 1.3f, c.y - size * 1.3f, size * 2.6f, size * 2.6f),
                new Color(tint.r, tint.g, tint.b, (legend ? 0.5f : 0.3f) * alpha));
            if (legend)
            {
                // The large variant adds a ring that expands to 2.3x and fades out by k = 0.5.
                float sp = Mathf.Clamp01(k / 0.5f);
                float es = size * (1f + sp * 1.3f);
                Gui.RoundFrame(new Rect(c.x - es / 2f, c.y - es / 2f, es, es),
                    new Color(hi.r, hi.g, hi.b, 0.8f * (1f - sp) * alpha), 2f, es / 2f);
            }

            Gui.RoundRect(pill, new Color(0.05f, 0.06f, 0.1f, 0.85f * alpha), size / 2f);
            Gui.RoundRect(new Rect(pill.x + 2, pill.y + 2, pill.width - 4, pill.height * 0.5f),
                new Color(1f, 1f, 1f, 0.06f * alpha), size / 2f - 2);
            Gui.RoundFrame(pill, new Color(tint.r, tint.g, tint.b, alpha), legend ? 2.5f : 1.8f, size / 2f);
            Rect inner = new Rect(pill.x + 4, pill.y + 4, pill.width - 8, pill.height - 8);
            Gui.RoundFrame(inner, new Color(1f, 1f, 1f, 0.16f * alpha), 1f, inner.width / 2f);

            Color was = GUI.color;
            // Icon spec "icon:" draws a map glyph, "skill:" draws a skill texture (nothing if none
            // is returned), and anything else is drawn as literal text over a dark shadow.
            if (icon.StartsWith("icon:"))
            {
                float isz = Mathf.Round(size * 0.56f);
                MapIcons.Glyph(new Rect(c.x - isz / 2f, c.y - isz / 2f, isz, isz), icon.Substring(5),
                    new Color(hi.r, hi.g, hi.b, alpha));
            }
            else if (icon.StartsWith("skill:"))
            {
                Texture2D sk = SkillIcons.Get(icon.Substring(6), tint);
                float ssz = Mathf.Round(size * 0.66f);
                if (sk != null)
                {
                    GUI.color = new Color(1f, 1f, 1f, alpha);
                    GUI.DrawTexture(new Rect(c.x - ssz / 2f, c.y - ssz / 2f, ssz, ssz), sk, ScaleMode.ScaleToFit);
                    GUI.color = was;
                }
            }
            else
            {
                int fs = Mathf.RoundToInt(size * 0.58f);
                Gui.Text(new Rect(c.x - size, c.y - size / 2f + 1, size * 2f, size), icon, fs,
                    new Color(0, 0, 0, 0.5f * alpha), TextAnchor.MiddleCenter, 0);
                Gui.Text(new Rect(c.x - size, c.y - size / 2f - 1, size * 2f, size), icon, fs,
                    new Color(hi.r, hi.g, hi.b, alpha), TextAnchor.MiddleCenter, 1);
            }

            // The trend chip sits on the pill's upper-right corner and bobs. Its chevron is
            // rotated opposite ways for rising and falling, and a falling chip uses a fixed violet
            // instead of the tint.
            if (trend != 0)
            {
                float cs = Mathf.Round(size * 0.44f);
                float bob = Mathf.Sin(p.life * 9f) * 1.5f * trend;
                Rect chip = new Rect(pill.xMax - cs * 0.75f, pill.y - cs * 0.25f - bob, cs, cs);
                Color tc = trend > 0 ? tint : new Color(0.7f, 0.4f, 1f);
                Gui.RoundRect(chip, new Color(tc.r * 0.85f, tc.g * 0.85f, tc.b * 0.85f, alpha), cs / 2f);
                Gui.RoundFrame(chip, new Color(1f, 1f, 1f, 0.55f * alpha), 1f, cs / 2f);
                Matrix4x4 gm = GUI.matrix;
                GUIUtility.RotateAroundPivot(trend > 0 ? -90f : 90f, chip.center * Gui.Scale);
                float ug = cs * 0.7f;
                GUI.color = new Color(1f, 1f, 1f, alpha);
                GUI.DrawTexture(new Rect(chip.center.x - ug / 2f, chip.center.y - ug / 2f, ug, ug),
                    Gui.Chevron());
                GUI.color = was;
                GUI.matrix = gm;
            }
        }

        /// <summary>
        /// True only when every character is a digit or one of - + . , space ! and at least one
        /// digit is present. "-25!" qualifies; "+" and "MISS" do not.
        /// </summary>
        static bool IsNumberPopup(string t)
        {
            if (string.IsNullOrEmpty(t)) return false;
            bool hasDigit = false;
            foreach (char ch in t)
            {
                if (char.IsDigit(ch)) hasDigit = true;
                else if (!(ch == '-' || ch == '+' || ch == '.' || ch == ',' || ch == ' ' || ch == '!'))
                    return false;
            }
            return hasDigit;
        }

        /// <summary>
        /// Draws four ability cells: slots 0 and 1 from the weapon, slot 2 as either the R skill or
        /// the ultimate, and slot 3 as the dodge. The keyboard flag picks key or gamepad labels.
        /// </summary>
        public static void DrawPlayerPanel(Fighter f, Rect r, string tag, bool keyboard)
        {
            Gui.Box(r, Gui.Panel);
            Gui.Text(new Rect(r.x + 18, r.y + 8, 360, 30), tag + "  " + f.displayName, 22, Color.white,
                TextAnchor.UpperLeft, 2);
            Gui.Text(new Rect(r.x + 18, r.y + 10, r.width - 36, 30), f.weapon.Name, 18,
                new Color(1f, 1f, 1f, 0.65f), TextAnchor.UpperRight, 2);
            Rect bar = new Rect(r.x + 18, r.y + 42, r.width - 36, 14);
            Gui.Bar(bar, f.HpFrac,
                f.HpFrac < 0.3f ? new Color(1f, 0.38f, 0.34f) : new Color(0.42f, 0.95f, 0.6f),
                new Color(1, 1, 1, 0.12f), -1f);
            // Negative hp shows as 0, and CeilToInt keeps 0.2 hp displayed as 1 rather than 0.
            Gui.Text(new Rect(bar.x + 6, bar.y - 5, 200, 24),
                Mathf.CeilToInt(Mathf.Max(0f, f.hp)) + " / " + Mathf.RoundToInt(f.maxHp), 14, Color.white,
                TextAnchor.UpperLeft, 1);

            if (skillLabel == null)
                skillLabel = new GUIStyle(GUI.skin.label) { wordWrap = true, fontSize = 14, fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleLeft };

            string[] keyLab = keyboard
                ? new string[] { SkillKeys.LabelOf(0), SkillKeys.LabelOf(1), "R", "SH" }
                : new string[] { "LB", "RB", "Y", "B" };
            string[] nm = f.weapon.AbilityNames;
            float gap = 8f;
            // Four cells share the inner width with three 8 px gaps. Example: width 560 gives
            // cells of 125.
            float cw = (r.width - 36 - gap * 3) / 4f;
            for (int i = 0; i < 4; i++)
            {
                Rect cell = new Rect(r.x + 18 + i * (cw + gap), r.y + 68, cw, r.height - 80);
                float cd = 0f, total = 1f;
                bool ready;
                Color ac;
                string aname;
                if (i < 2)
                {
                    cd = f.weapon.cooldown[i];
                    total = f.weapon.SlotCd(i);
                    ready = cd <= 0f;
                    ac = f.weapon.FxColor;
                    aname = f.weapon.SlotName(i);
                }
                else if (i == 2 && f.weapon.RIsSkill)
                {
                    cd = f.weapon.rCooldown;
                    // The 0.1 floor keeps the cooldown fraction from dividing by zero.
                    total = Mathf.Max(0.1f, f.weapon.RCooldownMax);
                    ready = cd <= 0f;
                    ac = f.weapon.FxColor;
                    // Index 3 of AbilityNames names slot 2, so that array needs at least four
                    // entries.
                    aname = nm[3];
                }
                else if (i == 2)
                {
                    ready = f.UltReady;
                    // Ultimate progress is shown as the charge still missing out of 100, so the
                    // overlay shrinks as ult fills.
                    cd = 100f - f.ult;
                    total = 100f;
                    ac = Gui.Accent;
                    aname = nm[3];
                }
                else
                {
                    // Negative dodge cooldowns are clamped so the overlay and text never go below
                    // zero.
                    cd = Mathf.Max(0f, f.DodgeCooldown);
                    total = f.DodgeCdTotal;
                    ready = cd <= 0f;
                    ac = new Color(0.8f, 0.85f, 0.95f);
                    aname = "Esquiva";
                }

                Gui.Rect(cell, new Color(1, 1, 1, ready ? 0.10f : 0.05f));
                float iconSz = Mathf.Min(cell.height, 58f);
                Rect box = new Rect(cell.x + 2f, cell.y + (cell.height - iconSz) / 2f, iconSz, iconSz);
                Gui.Rect(box, new Color(0.03f, 0.04f, 0.07f, 0.55f));
                Texture2D icon = SkillIcons.Get(aname, ac);
                Color was = GUI.color;
                GUI.color = ready ? Color.white : new Color(0.55f, 0.55f, 0.6f, 0.9f);
                GUI.DrawTexture(new Rect(box.x + 5, box.y + 5, box.width - 10, box.height - 10), icon,
                    ScaleMode.ScaleToFit, true);
                GUI.color = was;
                if (!ready)
                {
                    // In this panel the dark overlay hangs from the top of the box and shortens as
                    // the cooldown runs out.
                    float frac = Mathf.Clamp01(cd / total);
                    Gui.Rect(new Rect(box.x, box.y, box.width, box.height * frac), new Color(0, 0, 0, 0.45f));
                    // Timed slots show seconds left; the ultimate shows its charge percentage
                    // instead.
                    if (i != 2 || f.weapon.RIsSkill)
                        Gui.Text(box, Gui.CdText(cd), 18, Color.white, TextAnchor.MiddleCenter, 2);
                    else
                        Gui.Text(box, Mathf.FloorToInt(f.ult) + "%", 16, Gui.Accent, TextAnchor.MiddleCenter, 2);
                }
                // The frame pulses only when the ultimate itself is ready.
                float frame = (i == 2 && ready && !f.weapon.RIsSkill)
                    ? 0.55f + 0.45f * Mathf.Sin(Time.unscaledTime * 5f) : 1f;
                Gui.Frame(box, ready ? new Color(ac.r, ac.g, ac.b, 0.9f * frame)
                    : new Color(1, 1, 1, 0.25f), ready ? 2f : 1f);
                // Multi-character key labels get a wider badge.
                Rect badge = new Rect(box.x - 3, box.yMax - 18, keyLab[i].Length > 1 ? 28 : 20, 20);
                Gui.Rect(badge, new Color(1, 1, 1, 0.9f));
                Gui.Text(badge, keyLab[i], 13, Gui.Ink, TextAnchor.MiddleCenter, 0);

                skillLabel.normal.textColor = ready ? Color.white : new Color(1, 1, 1, 0.5f);
                Gui.L(new Rect(box.xMax + 6, cell.y, cell.width - iconSz - 10, cell.height), aname, skillLabel);
            }
        }

        /// <summary>
        /// When true, the local fighter's first three squares show flight abilities driven by
        /// FlyCd, FlyMax and FlyNames.
        /// </summary>
        public static bool FlyMode;
        /// <summary>
        /// Remaining flight cooldowns in seconds, written outside this class. Negative values are
        /// treated as ready.
        /// </summary>
        public static readonly float[] FlyCd = new float[3];
        /// <summary>
        /// Full cooldown length per flight ability, used as the denominator of the overlay
        /// fraction.
        /// </summary>
        public static readonly float[] FlyMax = new float[] { 7f, 2.5f, 12f };
        static readonly string[] FlyNames = new string[] { "Impulso", "Manobra evasiva", "Rasante" };
        static readonly string[] FlyDescs = new string[] {
            "Dispara: muito mais velocidade por alguns segundos.",
            "Gira no ar num parafuso, ganha um impulso para o lado e para a frente e fica 25% mais rápido por 5 s.",
            "Mergulha com tudo num ponto à frente e cai causando dano em área (ataques e invasões de território); depois volta a voar." };
        static GUIStyle tipStyle;
        /// <summary>
        /// When true, the hover tooltip is stored in Deferred instead of drawn, and the perform bar
        /// moves to Gui.H - 300.
        /// </summary>
        public static bool DeferTips;
        /// <summary>
        /// Assigned on every deferred hover and never cleared here, so the caller must invoke and
        /// reset it.
        /// </summary>
        public static Action Deferred;

        /// <summary>
        /// Centres four square slots on cx with hover tooltips. It mirrors DrawPlayerPanel's slot
        /// rules, except flight abilities can replace the first three.
        /// </summary>
        public static void DrawSkillSquares(Fighter f, float cx, float y, bool keyboard, float size = 62f)
        {
            string[] keyLab = keyboard ? new string[] { SkillKeys.LabelOf(0), SkillKeys.LabelOf(1), "R", "SH" }
                                       : new string[] { "LB", "RB", "Y", "B" };
            string[] nm = f.weapon.AbilityNames;
            float gap = 10f;
            // Example: size 62 and gap 10 make a 278 px row, so x0 = cx - 139.
            float x0 = cx - (4 * size + 3 * gap) / 2f;
            // Reads the mouse position from Event.current, so this must run during an OnGUI event.
            Vector2 m = Event.current.mousePosition;
            string hover = null, hoverDesc = null; Rect hoverR = default; Color hoverCol = Color.white;
            for (int i = 0; i < 4; i++)
            {
                Rect cell = new Rect(x0 + i * (size + gap), y, size, size);
                bool amber = FlyMode && f.isLocal && i < 3;
                // The SlotIsAsc decoration applies only to weapon slots 0 and 1, and never while
                // flight abilities replace them.
                bool asc = !amber && i < 2 && f.weapon.SlotIsAsc(i);
                if (asc)
                {
                    float glow = Time.unscaledTime;
                    Gui.RoundRect(new Rect(cell.x - 5, cell.y - 5, cell.width + 10, cell.height + 10), new Color(1f, 0.85f, 0.4f, 0.22f + 0.1f * Mathf.Sin(glow * 3f)), 18);
                    Gui.RoundFrame(new Rect(cell.x - 4, cell.y - 4, cell.width + 8, cell.height + 8), new Color(1f, 0.86f, 0.42f, 0.95f), 2.5f, 17);
                    Gui.RoundFrame(new Rect(cell.x - 1, cell.y - 1, cell.width + 2, cell.height + 2), new Color(1f, 0.97f, 0.8f, 0.7f), 1.2f, 15);
                    for (int d = 0; d < 4; d++)
                    {
                        // Four dots orbit the cell at radius 0.62 × width.
                        float ang = glow * 1.6f + d * Mathf.PI / 2f;
                        Vector2 p = cell.center + new Vector2(Mathf.Cos(ang), Mathf.Sin(ang)) * (cell.width * 0.62f);
                        Gui.Rect(new Rect(p.x - 2.5f, p.y - 2.5f, 5, 5), new Color(1f, 0.95f, 0.7f, 0.9f));
                    }
                }
                float cd, total; bool ready; Color ac; string aname;
                if (amber)
                {
                    cd = Mathf.Max(0f, FlyCd[i]); total = FlyMax[i]; ready = cd <= 0f;
                    ac = i == 2 ? new Color(1f, 0.6f, 0.35f) : new Color(0.55f, 0.85f, 1f);
                    aname = FlyNames[i];
                }
                else if (i < 2) { cd = f.weapon.cooldown[i]; total = f.weapon.SlotCd(i); ready = cd <= 0f; ac = f.weapon.FxColor; aname = f.weapon.SlotName(i); }
                else if (i == 2 && f.weapon.RIsSkill) { cd = f.weapon.rCooldown; total = Mathf.Max(0.1f, f.weapon.RCooldownMax); ready = cd <= 0f; ac = f.weapon.FxColor; aname = nm[3]; }
                else if (i == 2) { ready = f.UltReady; cd = 100f - f.ult; total = 100f; ac = Gui.Accent; aname = nm[3]; }
                else { cd = Mathf.Max(0f, f.DodgeCooldown); total = f.DodgeCdTotal; ready = cd <= 0f; ac = new Color(0.8f, 0.85f, 0.95f); aname = "Esquiva"; }

                // Only a ready ultimate outside fly mode pulses. The pulse is passed as the slot
                // colour's alpha.
                float frame = i == 2 && ready && !f.weapon.RIsSkill && !amber ? 0.55f + 0.45f * Mathf.Sin(Time.unscaledTime * 5f) : 1f;
                HudGlass.Slot(cell, ready, new Color(ac.r, ac.g, ac.b, frame), 14f);
                Texture2D icon = SkillIcons.Get(aname, ac);
                Color was = GUI.color;
                GUI.color = ready ? Color.white : new Color(0.5f, 0.5f, 0.55f, 0.85f);
                GUI.DrawTexture(new Rect(cell.x + 7, cell.y + 7, cell.width - 14, cell.height - 14), icon, ScaleMode.ScaleToFit, true);
                GUI.color = was;
                if (!ready)
                {
                    float frac = Mathf.Clamp01(cd / total);
                    // Here the overlay rises from the bottom and shrinks as the cooldown ends.
                    Gui.RoundRect(new Rect(cell.x, cell.y + cell.height * (1f - frac), cell.width, cell.height * frac), new Color(0, 0, 0, 0.45f), 12);
                    // Flight abilities always show seconds, even in slot 2.
                    if ((i != 2 || f.weapon.RIsSkill) || amber)
                        Gui.Text(cell, Gui.CdText(cd), 18, Color.white, TextAnchor.MiddleCenter, 2);
                    else
                        Gui.Text(cell, Mathf.FloorToInt(f.ult) + "%", 15, Gui.Accent, TextAnchor.MiddleCenter, 2);
                }
                Gui.KeyCap(new Rect(cell.x - 6, cell.y - 8, keyLab[i].Length > 1 ? 26 : 20, 20), keyLab[i]);

                if (cell.Contains(m))
                {
                    // Slot 0/1 and R tooltips append a grey rich-text cooldown line; "0.#" renders
                    // 2.5 as "2.5" and 7 as "7". When several cells are hovered, the last one
                    // wins.
                    hover = aname; hoverR = cell; hoverDesc = amber ? FlyDescs[i] : i < 2 ? (f.weapon.SlotDesc(i) + "\n<color=#9aa4b8>Recarga " + f.weapon.SlotCd(i).ToString("0.#") + " s</color>") : i == 2 ? (f.weapon.RIsSkill ? (f.weapon.RDesc + "\n<color=#9aa4b8>Recarga " + f.weapon.RCooldownMax.ToString("0.#") + " s</color>") : f.weapon.UltDesc) : "Esquiva rápida (Shift): fica intocável por um instante."; hoverCol = ac;
                }
            }
            // A negative progress means no perform bar. The bar shows 1 - prog of the row width,
            // with a 6 px minimum.
            float prog = f.weapon.PerformProgress;
            if (prog >= 0f)
            {
                Color ac = f.weapon.FxColor;
                float totalW = 4 * size + 3 * gap;
                Rect bar = new Rect(x0, DeferTips ? Gui.H - 300f : y - 30f, totalW, 10f);
                Gui.RoundRect(new Rect(bar.x - 2, bar.y - 2, bar.width + 4, bar.height + 4), new Color(0, 0, 0, 0.55f), 6);
                Gui.RoundRect(new Rect(bar.x, bar.y, Mathf.Max(6f, bar.width * (1f - prog)), bar.height), new Color(ac.r, ac.g, ac.b, 0.9f), 5);
                string nmPerf = f.weapon.PerformName ?? "";
                Gui.Text(new Rect(bar.x, bar.y - 24, bar.width, 22), nmPerf + "  •  " + Mathf.CeilToInt(f.weapon.PerformRemaining) + " s", 15, Color.white, TextAnchor.LowerCenter, 1);
            }
            // The tooltip values are copied into fresh locals so the deferred closure keeps this
            // frame's hover.
            if (hover != null) { if (DeferTips) { { string tipName=hover, tipDesc=hoverDesc; Rect tipRect=hoverR; Color tipCol=hoverCol; Deferred = () => DrawSkillTip(tipName, tipDesc, tipRect, tipCol); } } else DrawSkillTip(hover, hoverDesc, hoverR, hoverCol); }
        }

        /// <summary>
        /// The tooltip height is 40 plus the wrapped body height at the 316 px text width. It sits
        /// 10 px above the hovered cell, clamped to stay 8 px inside the screen edges.
        /// </summary>
        static void DrawSkillTip(string hover, string hoverDesc, Rect hoverR, Color hoverCol)
        {
            // Built once with rich text enabled so the colour tags in descriptions render.
            if (tipStyle == null) { tipStyle = new GUIStyle(GUI.skin.label) { wordWrap = true, richText = true, fontSize = 15 }; tipStyle.normal.textColor = new Color(1, 1, 1, 0.9f); }
            float tw = 340f; string body = hoverDesc ?? "";
            float th = 40f + (body.Length > 0 ? tipStyle.CalcHeight(Gui.C(body), tw - 24f) : 0f);
            Rect pop = new Rect(Mathf.Clamp(hoverR.center.x - tw / 2f, 8f, Gui.W - tw - 8f), hoverR.y - th - 10f, tw, th);
            Gui.Rect(pop, new Color(0.03f, 0.04f, 0.08f, 0.95f));
            Gui.Rect(new Rect(pop.x, pop.y, pop.width, 3f), hoverCol);
            Gui.Frame(pop, new Color(hoverCol.r, hoverCol.g, hoverCol.b, 0.6f), 1f);
            Gui.Text(new Rect(pop.x + 12, pop.y + 8, pop.width - 24, 24), hover, 18, hoverCol, TextAnchor.UpperLeft, 1);
            if (body.Length > 0) Gui.L(new Rect(pop.x + 12, pop.y + 34, pop.width - 24, th - 38), body, tipStyle);
        }
    }
}
