/*
 * Draws the bottom-centre HUD console and the top-left frame of this partial class. DrawFrameNew
 * draws gold, the ascended class line and the party frames, then calls DrawBottomCore when
 * karaSlot is negative. DrawBottomCore lays out the HP block, the weapon crest with its level chip
 * and level-up banner, the liquid-filled player level gem, the power badge and the point pills,
 * all placed relative to CoreCenter. Animation state lives in fields that persist across frames
 * (lvShown, lvShownLevel, ringShown, hudLevelPop, hudLastLevel), eased with unscaled time so it
 * keeps moving while the timescale is zero. Hover tooltips are stored in pendingTip as closures
 * instead of being drawn in place.
 */
using UnityEngine; using System.Collections.Generic; using Unity.Netcode;
namespace SelvaNex {
public partial class WorldMode : MonoBehaviour {
    // The same liquid-glass level bar as the weapon mastery ring.
    void LevelLiquid(Rect lb, float frac) {
        // Unscaled time and delta are used so the liquid keeps flowing and easing even when
        // Time.timeScale is zero.
        float t = Time.unscaledTime, dt = Time.unscaledDeltaTime;
        // A negative lvShown or lvShownLevel means nothing has been shown yet, so the bar snaps to
        // the current fraction instead of filling up from empty.
        if (lvShown < 0f || lvShownLevel < 0) { lvShown = frac; lvShownLevel = Save.level; }
        // On a level change the bar keeps filling past full toward 1.05 at 1.2 per second, wraps
        // to 0 at 1.04 and adopts the new level. Otherwise it eases toward frac with the
        // frame-rate-independent factor 1 - exp(-2.2·dt), about 0.036 per frame at 60 fps.
        // Example: shown 0.8 when the level changes reaches 1.04 in 0.2 s, then eases from 0
        // toward the new fraction.
        if (Save.level != lvShownLevel) {
            lvShown = Mathf.MoveTowards(lvShown, 1.05f, dt * 1.2f);
            if (lvShown >= 1.04f) { lvShown = 0f; lvShownLevel = Save.level; }
        } else lvShown = Mathf.Lerp(lvShown, frac, 1f - Mathf.Exp(-dt * 2.2f));
        // The clamp is needed because lvShown overshoots up to 1.05 during the level-up wrap.
        float fill = Mathf.Clamp01(lvShown);
        if (fill <= 0.002f) return;
        float pad = 2f;
        // The tube is inset 2 px on every side, so the liquid never covers the gem's border.
        Rect tube = new Rect(lb.x + pad, lb.y + pad, lb.width - pad * 2f, lb.height - pad * 2f);
        // rcap is the radius of the semicircular end caps, and ccy is the vertical centre the cap
        // chords are measured from.
        float rcap = tube.height * 0.5f, ccy = tube.center.y;
        // The wave amplitude is 0.4 px when empty or full and peaks at 2.0 px at half fill
        // (1.6·sin(π/2)+0.4). This keeps the surface flat near the tube's ends.
        float amp = 1.6f * Mathf.Sin(Mathf.Clamp01(fill) * Mathf.PI) + 0.4f;
        // lvl is the resting surface y. Example: fill 0.25 in a 24 px tube puts it 6 px above the
        // tube's bottom.
        float lvl = tube.yMax - tube.height * fill;
        // Columns step 1.5 px but are drawn 1.8 px wide, so neighbouring columns overlap and leave
        // no gaps. wx is the column's centre.
        for (float fx = tube.x; fx < tube.xMax; fx += 1.5f) {
            float wx = fx + 0.75f;
            // dx is how far the column centre reaches into a rounded end cap, measured from that
            // cap's circle centre. It is 0 along the straight middle.
            float dx = wx < tube.x + rcap ? tube.x + rcap - wx : (wx > tube.xMax - rcap ? wx - (tube.xMax - rcap) : 0f);
            if (dx >= rcap) continue;
            // Half the chord of the cap circle at offset dx. Example: rcap 12 and dx 9 give half ≈
            // 7.9, so the column spans ccy ± 7.9.
            float half = Mathf.Sqrt(rcap * rcap - dx * dx);
            float top = ccy - half, bot = ccy + half;
            float u = (wx - tube.x) / tube.width;
            // Two sines with different spatial frequencies travel in opposite directions, so the
            // surface ripples instead of sliding as one wave.
            float wy = lvl + Mathf.Sin(u * 9f + t * 3.4f) * amp + Mathf.Sin(u * 4.3f - t * 2.1f + 1.2f) * amp * 0.6f;
            // The top is clipped to the cap chord, and a column whose wave dips below the chord
            // bottom draws nothing.
            float topC = Mathf.Max(top, wy);
            if (topC >= bot) continue;
            float ph = 0.5f + 0.5f * Mathf.Sin(u * 11f - t * 3.2f), ph2 = 0.5f + 0.5f * Mathf.Sin(u * 5f + t * 1.7f + 1.3f);
            // Hue drifts between orange and pale gold. The weights cap the blend at 0.9, so the
            // lighter colour is never fully reached.
            Color liq = Color.Lerp(new Color(0.9f, 0.55f, 0.12f), new Color(1f, 0.84f, 0.4f), ph * 0.55f + ph2 * 0.35f);
            Gui.Rect(new Rect(fx, topC, 1.8f, bot - topC), new Color(liq.r, liq.g, liq.b, 0.92f));
            // A darker band covers the lowest 35% of each column's chord but never starts above
            // the liquid surface.
            float db = Mathf.Max(topC, bot - (bot - top) * 0.35f);
            Gui.Rect(new Rect(fx, db, 1.8f, bot - db), new Color(0.6f, 0.3f, 0.05f, 0.25f));
            // The bright surface line is drawn only where the wave lies below, or within 1 px of,
            // the tube top, i.e. where the surface is actually visible.
            if (wy > top - 1f) Gui.Rect(new Rect(fx, topC, 1.8f, 1.6f), new Color(1f, 0.97f, 0.78f, 0.9f));
        }
        // Three bubbles rise from near the bottom to the surface, each with its own speed and
        // phase. Each keeps a fixed x inside the span inset 0.6·rcap from both ends.
        for (int k = 0; k < 3; k++) {
            float life = Mathf.Repeat(t * (0.5f + k * 0.17f) + k * 0.37f, 1f);
            float bx = tube.x + rcap * 0.6f + (tube.width - rcap * 1.2f) * Mathf.Repeat(k * 0.41f + 0.2f, 1f);
            float by = Mathf.Lerp(tube.yMax - 2f, lvl + 2f, life);
            // Bubbles that have reached the surface are skipped, and their alpha fades toward 0 as
            // life approaches 1.
            if (by <= lvl + 1f) continue;
            Gui.RoundRect(new Rect(bx - 1f, by - 1f, 2f, 2f), new Color(1f, 0.95f, 0.75f, 0.7f * (1f - life)), 1f);
        }
    }

    // Animated progress arc: after a level-up the arc keeps advancing past the full turn,
    // restarts from empty and then eases toward the progress reached.
    static void RingProgress(Vector2 c, float rad, float p) {
        // Unscaled time keeps the arc animating while the game timescale is zero.
        float t = Time.unscaledTime, dt = Time.unscaledDeltaTime;
        // A negative ringShown means it is uninitialised, so it snaps to p on first use.
        if (ringShown < 0f) ringShown = p;
        // A drop of more than 0.05 below the shown value counts as a level-up wrap; smaller drops
        // just ease down. Example: shown 0.9 and p 0.1 advance to 1.01 at 0.8/s (about 0.14 s),
        // reset to 0, then the easing branch rises to 0.1.
        if (p < ringShown - 0.05f) {
            // Leveled up: keep advancing past the round turn until reaching p again.
            ringShown = Mathf.MoveTowards(ringShown, 1.02f, dt * 0.8f);
            if (ringShown >= 1.01f) ringShown = 0f;
        } else ringShown = Mathf.Lerp(ringShown, p, 1f - Mathf.Exp(-dt * 2.2f));
        // Ascended: the ring is always full.
        float ep = crestAscended ? 1f : Mathf.Clamp01(ringShown);
        // P maps a turn fraction to a point on the circle. It starts at the top (angle −π/2) and,
        // with GUI y pointing down, runs clockwise: a = 0.25 lands on the right.
        Vector2 P(float a) => c + new Vector2(Mathf.Cos(a * Mathf.PI * 2f - Mathf.PI / 2f),
                                              Mathf.Sin(a * Mathf.PI * 2f - Mathf.PI / 2f)) * rad;
        // W is the stroke width shared by the track and the progress dots.
        float W = 6.5f;
        // Muted dark track: only the progress itself glows (less clutter).
        Gui.RoundFrame(new Rect(c.x - rad - W * 0.5f, c.y - rad - W * 0.5f, (rad + W * 0.5f) * 2f, (rad + W * 0.5f) * 2f),
            new Color(0.06f, 0.07f, 0.12f, 0.9f), W, rad + W * 0.5f);
        // A thin light outline just outside the dark track marks the ring's full extent even when
        // progress is empty.
        Gui.RoundFrame(new Rect(c.x - rad - 7f, c.y - rad - 7f, (rad + 7f) * 2f, (rad + 7f) * 2f),
            new Color(0.85f, 0.88f, 0.95f, 0.4f), 1.2f, rad + 7f);
        if (ep <= 0.001f) return;
        // Dense progress arc with flowing sine-wave hues: orange when ascended, gold otherwise.
        int seg = Mathf.Max(2, Mathf.CeilToInt(180f * ep));
        // The arc is sampled every 1/180 turn (2°), with the last sample clamped to ep. Example:
        // ep 0.5 gives seg 90 and 91 dots. Max(2, …) guarantees at least three samples for tiny
        // progress.
        for (int k = 0; k <= seg; k++) {
            float a = Mathf.Min(ep, k / 180f);
            Vector2 q = P(a);
            Color col;
            if (crestAscended) {
                float ph = 0.5f + 0.5f * Mathf.Sin(a * 18f - t * 4f), ph2 = 0.5f + 0.5f * Mathf.Sin(a * 7f + t * 2.3f);
                col = Color.Lerp(new Color(1f, 0.38f, 0.05f), new Color(1f, 0.9f, 0.55f), ph * 0.7f + ph2 * 0.3f);
            } else {
                float ph = 0.5f + 0.5f * Mathf.Sin(a * 22f - t * 3.2f), ph2 = 0.5f + 0.5f * Mathf.Sin(a * 9f - t * 1.7f + 1.3f);
                col = Color.Lerp(new Color(0.92f, 0.58f, 0.14f), new Color(1f, 0.86f, 0.42f), ph * 0.55f + ph2 * 0.35f);
                // The leading segment flares, like the bus pellet.
                float lead = Mathf.Clamp01(1f - (ep - a) / 0.06f);
                // lead is 1 at the tip and falls to 0 at 0.06 turn behind it, so only the leading
                // stretch is whitened, by up to 60%.
                col = Color.Lerp(col, new Color(1f, 0.97f, 0.82f), lead * 0.6f);
            }
            // Each sample is a faint halo of radius W under a solid dot of radius W/2.
            Gui.RoundRect(new Rect(q.x - W, q.y - W, W * 2f, W * 2f), new Color(col.r, col.g, col.b, 0.06f), W);
            Gui.RoundRect(new Rect(q.x - W / 2f, q.y - W / 2f, W, W), col, W / 2f);
        }
        // Small tick marks along the filled arc.
        for (int k = 0; k <= seg; k += 2) {
            // Tick marks use every second sample, placed 1.5 px inside the arc's radius.
            float a = Mathf.Min(ep, k / 180f);
            float da = a * Mathf.PI * 2f - Mathf.PI / 2f;
            Vector2 q = c + new Vector2(Mathf.Cos(da), Mathf.Sin(da)) * (rad - 1.5f);
            Gui.RoundRect(new Rect(q.x - 1f, q.y - 1f, 2f, 2f), new Color(1f, 1f, 0.9f, 0.35f), 1f);
        }
        // Pulsing head at the tip of the current progress.
        if (!crestAscended && ep < 0.999f) {
            // The pulsing head is drawn only while not ascended and not complete; a full ring has
            // no moving tip.
            Vector2 head = P(ep);
            // pulse swings between 0.2 and 1.0, modulating only the outer halo's alpha.
            float pulse = 0.6f + 0.4f * Mathf.Sin(t * 5f);
            Gui.RoundRect(new Rect(head.x - 11f, head.y - 11f, 22f, 22f), new Color(1f, 0.8f, 0.35f, 0.16f * pulse), 11f);
            Gui.RoundRect(new Rect(head.x - 6f, head.y - 6f, 12f, 12f), new Color(1f, 0.9f, 0.55f, 0.45f), 6f);
            Gui.RoundRect(new Rect(head.x - 2.5f, head.y - 2.5f, 5f, 5f), Color.white, 2.5f);
        }
        // Travelling sparks over the whole ring once ascended.
        if (crestAscended) for (int s = 0; s < 3; s++) {
            // Three comets are spaced a third of a turn apart, each lapping the ring about every
            // 4.5 s (1/0.22).
            float life = Mathf.Repeat(t * 0.22f + s / 3f, 1f);
            // Trailing comet (tail + bright head) instead of a single pellet.
            for (int k = 8; k >= 0; k--) {
                // Nine tail dots trail 0.006 turn apart. Negative fractions still land correctly
                // because cos and sin are periodic. Drawing from k = 8 down to 0 puts the larger,
                // brighter dots nearest the head on top.
                Vector2 q = P(life - k * 0.006f);
                float ks = 3f + (8 - k) * 1.1f;
                Gui.RoundRect(new Rect(q.x - ks / 2f, q.y - ks / 2f, ks, ks),
                    new Color(1f, 0.6f + (8 - k) * 0.04f, 0.2f, 0.06f + (8 - k) * 0.06f), ks / 2f);
            }
            Vector2 h2 = P(life);
            Gui.RoundRect(new Rect(h2.x - 2.5f, h2.y - 2.5f, 5f, 5f), Color.white, 2.5f);
        }
    }

    /// <summary>
    /// Returns null for a negative or out-of-range slot or when there is no save; otherwise it
    /// resolves the id stored in weaponEquip through Save.FindItem.
    /// </summary>
    Item EquippedWeaponItemOf(int w) {
        if (w < 0 || Save == null || w >= Save.weaponEquip.Length) return null;
        return Save.FindItem(Save.weaponEquip[w]);
    }
    // Top-left frame: gold, the ascended class line and the party frames.
    void DrawFrameNew() {
        float lx = SvmFogCell + 0f, ly = AltarTopR;
        Gui.Gold(new Rect(lx, ly + 2f, 360f, SvmFogCell), Save.gold, 16, TextAnchor.UpperLeft);
        // Weapon indices are clamped to 0..41, so a bad save value still indexes the registries.
        int cur = Mathf.Clamp(Save.weapon, 0, 41);
        float ny = ly + 32f;
        // In JobMode the main ascended class is ignored. A negative result means no active tree,
        // which falls through to the current weapon's ascension check.
        int atree = JobMode ? -1 : AscensionTree.Active(Save);     // main ascended class' tree
        if (atree >= 0) {
            // ap oscillates between 0.5 and 1.0, pulsing only the green channel of the gold text.
            float ap = 0.75f + 0.25f * Mathf.Sin(Time.unscaledTime * 3f);
            Color ac = new Color(1f, 0.86f * ap + 0.1f, 0.42f);
            GUI.DrawTexture(new Rect(lx, ny - 1f, 20f, 20f), SkillIcons.Get("celestial", ac), ScaleMode.ScaleToFit, true);
            Gui.Text(new Rect(lx + SvmFogCell, ny, 360f, 20f), AscensionTree.AscClassName(atree) + "  •  Nv "
                + AscensionTree.ShownLevel(Save, atree), 14, ac, TextAnchor.UpperLeft, 2);
            ny += 22f;
        } else if (Save.IsAscended(cur)) {
            float ap = 0.75f + 0.25f * Mathf.Sin(Time.unscaledTime * 3f);
            // tree chooses between the ascension tree's class name and shown level, or the
            // registry class name plus its Ascended suffix.
            bool tree = AscensionTree.Ascended(Save, cur);
            string txt = "✦ " + (tree ? AscensionTree.AscClassName(cur) + "  •  Nv " + AscensionTree.ShownLevel(Save, cur)
                              : WeaponRegistry.ClassName(cur) + " " + WeaponRegistry.Ascended);
            Gui.Text(new Rect(lx, ny, 360f, 20f), txt, 14,
                new Color(1f, 0.86f * ap + 0.1f, 0.42f), TextAnchor.UpperLeft, 2);
            ny += 22f;
        }
        // ny has advanced 22 px per class line drawn, so the party frames always sit just below
        // whatever was shown.
        DrawPartyFrames(ny + 4f);
        // The bottom console is drawn only while karaSlot is negative.
        if (karaSlot < 0) DrawBottomCore();
    }

    // ---- Central HUD rune console -------------------------------------------------
    // The bottom HUD is centered on Gui.W/2 and measured from the bottom edge, so the
    // layout adapts to any screen instead of hardcoding the resolution.
    public static Vector2 CoreCenter => new Vector2(Gui.W / 2f, Gui.H - 132f);
    /// <summary>
    /// The bar row sits 30 px below the core centre.
    /// </summary>
    public static float CoreRowY => CoreCenter.y + 30f;
    /// <summary>
    /// The bars are mirrored around a gap of CoreHalfGap on each side of centre. The left bar
    /// subtracts its own width, so its right edge ends at the gap.
    /// </summary>
    public static float CoreRightX => CoreCenter.x + CoreHalfGap;          // XP bar (right)
    public static float CoreLeftX => CoreCenter.x - CoreHalfGap - CoreLeftW;  // HP bar (left)

    // The two bar blocks are connected to the core with an animated neon link.
    static void CoreLink(Vector2 a, Vector2 b, Color col) {
        float t = Time.unscaledTime;
        // The dim base line is drawn first, so the moving pellets appear over it.
        UiLine(a, b, 2f, new Color(0.85f, 0.88f, 0.95f, 0.35f));
        float len = (b - a).magnitude;
        // Three pellets, a third apart, travel from a to b about every 1.67 s (1/0.6). Their alpha
        // follows sin(life·π), so they fade in and out at the ends.
        for (int k = 0; k < 3; k++) {
            float life = Mathf.Repeat(t * 0.6f + k / 3f, 1f);
            Vector2 s = Vector2.Lerp(a, b, life);
            float fade = Mathf.Sin(life * Mathf.PI);
            Gui.RoundRect(new Rect(s.x - 3f, s.y - 3f, 6f, 6f), new Color(col.r, col.g, col.b, 0.8f * fade), 3f);
        }
        if (len > 1f) {   // end knobs so the link reads as a conduit, not a thin line
            UiDiamond(a, 6f, new Color(0.85f, 0.88f, 0.95f, 0.9f), Color.clear, 0f, 2f);
            UiDiamond(b, 5f, new Color(col.r, col.g, col.b, 0.9f), Color.clear, 0f, 2f);
        }
    }
    // Weapon level-up banner: halo + cartouche + glyph + "+1 ponto" + rising sparks.
    void DrawWeaponLevelUp(Vector2 c, float ringR, Rect badge, Color acc) {
        // age counts seconds since weaponUpT. Negative ages and anything past 2.8 s draw nothing.
        float age = Time.unscaledTime - weaponUpT;
        if (age < 0f || age > 2.8f) return;
        Color hot = Color.Lerp(acc, Color.white, 0.5f);
        // fade stays at 1 until 2.3 s, then smoothsteps to 0 at 2.8 s, matching the visibility
        // window.
        float fade = 1f - Mathf.SmoothStep(0f, 1f, Mathf.Clamp01((age - 2.3f) / 0.5f));
        // Two expanding rings around the center.
        for (int i = 0; i < 2; i++) {
            // The second ring starts 0.18 s later. Each expands for 0.7 s and is skipped outside
            // that span.
            float lt = Mathf.Clamp01((age - i * 0.18f) / 0.7f);
            if (lt <= 0f || lt >= 1f) continue;
            // The diameter grows by 45% from (ringR+6)·2. Example: ringR 62 goes from 136 to about
            // 197 px while its alpha falls to 0.
            float d = (ringR + 6f) * 2f * (1f + lt * 0.45f);
            Gui.RoundFrame(new Rect(c.x - d / 2f, c.y - d / 2f, d, d), new Color(hot.r, hot.g, hot.b, 0.75f * (1f - lt)), 2.5f - i, d / 2f);
        }
        // Badge glow + border.
        float bump = Mathf.Exp(-age * 2.2f);
        // bump decays exponentially, e.g. ≈0.11 after 1 s, so the badge glow and border flash
        // briefly.
        Gui.SoftGlow(badge, new Color(acc.r, acc.g, acc.b, 0.7f * bump), 10f);
        Gui.RoundFrame(new Rect(badge.x - 2f, badge.y - 2f, badge.width + 4f, badge.height + 4f), new Color(hot.r, hot.g, hot.b, 0.9f * bump), 1.5f, 12f);
        // Big floating number above the core: pops in, holds, then rises and fades.
        float inT = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(age / 0.45f));
        // The scale pops from 0.6 to 1.12 over 0.45 s, then settles to 1 by 0.7 s. With base size
        // 30 the font goes 18 → 34 → 30.
        float scl = age < 0.45f ? Mathf.Lerp(0.6f, 1.12f, age / 0.45f) : Mathf.Lerp(1.12f, 1f, Mathf.Clamp01((age - 0.45f) / 0.25f));
        // The number rises 30 px above the badge as inT goes from 0 to 1.
        float yy = badge.y - 8f - inT * 30f;
        int fs = Mathf.RoundToInt(30f * scl);
        Color numCol = new Color(acc.r * 0.3f, acc.g * 0.3f, acc.b * 0.3f, 0.8f * fade);
        Gui.RadialGlow(new Rect(c.x - 90f, yy - 40f, 180f, 80f), new Color(acc.r, acc.g, acc.b, 0.35f * fade));
        // A darker copy drawn 2 px lower first acts as a drop shadow for the bright text drawn
        // next.
        Gui.Text(new Rect(c.x - 120f, yy - fs + 2f, 240f, fs + 8f), "Nv " + weaponUpLv, fs, numCol, TextAnchor.MiddleCenter, 0);
        Gui.Text(new Rect(c.x - 120f, yy - fs, 240f, fs + 8f), "Nv " + weaponUpLv, fs, new Color(hot.r, hot.g, hot.b, fade), TextAnchor.MiddleCenter, 2);
        // The measured text width places the arrow chip just right of the number at any font size.
        float txtW = Gui.TextWidth("Nv " + weaponUpLv, fs);
        // A bobbing arrow chip beside the number.
        Rect arrow = new Rect(c.x + txtW / 2f + 6f, yy - fs * 0.8f + Mathf.Sin(age * 8f) * 1.5f, 18f, 18f);
        Gui.RoundRect(arrow, new Color(acc.r * 0.85f, acc.g * 0.85f, acc.b * 0.85f, fade), 9f);
        // GUI.matrix and GUI.color are saved and restored, so the −90° rotation and the alpha tint
        // affect only the chevron.
        Matrix4x4 matSav = GUI.matrix;
        GUIUtility.RotateAroundPivot(-90f, arrow.center * Gui.Scale);
        Color colSav = GUI.color;
        GUI.color = new Color(1f, 1f, 1f, fade);
        GUI.DrawTexture(new Rect(arrow.center.x - 6f, arrow.center.y - 6f, 12f, 12f), Gui.Chevron());
        GUI.color = colSav;
        GUI.matrix = matSav;
        // "+1 point" floating sub-line under the big number.
        float subA = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01((age - 0.35f) / 0.35f)) * fade;
        // Loc.Suspend is cleared just for this sub-line and restored afterwards; the other text
        // blocks here set it true instead.
        bool loSav = Loc.Suspend; Loc.Suspend = false;
        Gui.Text(new Rect(c.x - 200f, yy + 6f, 400f, 18f), "+1 ponto da arma  •  +3% de dano com ela  (K)", 12, new Color(1f, 1f, 1f, 0.8f * subA), TextAnchor.MiddleCenter, 1);
        Loc.Suspend = loSav;
        // Small celebratory sparks rising over the core.
        for (int k = 0; k < 12; k++) {
            // Sparks launch 0.06 s apart, and each lives for 1.2 s.
            float kt = age - k * 0.06f;
            if (kt <= 0f || kt > 1.2f) continue;
            float lt = kt / 1.2f;
            // Stepping by about 2.4 rad (the golden angle) spreads the twelve sparks evenly around
            // the ring without clustering.
            float a = k * 2.399f;
            float x = c.x + Mathf.Cos(a) * (ringR * 0.7f) + Mathf.Sin(kt * 4f + k) * 4f;
            // The Abs keeps every spark starting above the centre, and each rises at 70 px per
            // second.
            float y = c.y - Mathf.Abs(Mathf.Sin(a)) * ringR * 0.5f - kt * 70f;
            float s = 6f * (1f - lt * 0.6f);
            Gui.RoundRect(new Rect(x - s / 2f, y - s / 2f, s, s), new Color(hot.r, hot.g, hot.b, 0.85f * Mathf.Sin(lt * Mathf.PI)), s / 2f);
        }
    }

    void DrawBottomCore() {
        float t = Time.unscaledTime;
        Vector2 c = CoreCenter;
        int cur = Mathf.Clamp(Save.weapon, 0, 41);
        // acc is the current weapon's effect colour, used as the accent for the crest, the chip
        // banner and the tooltip.
        Color acc = WeaponRegistry.Sample(cur).FxColor;

        // ---- LEFT BLOCK: life orb + HP bar, linked to the core ----
        Rect leftBar = new Rect(CoreLeftX, c.y - 8f, CoreLeftW, FarCell);                // centre on the row
        // The link runs from 6 px right of the HP bar to 70 px left of centre, i.e. 8 px outside a
        // ring of radius 62.
        CoreLink(new Vector2(leftBar.xMax + 6f, c.y), new Vector2(c.x - 62f - 8f, c.y), new Color(1f, 0.4f, 0.4f));
        DrawHpBar(leftBar);   // orb + bar + shields
        Rect barR = leftBar;
        // Active effects: their own icon row above the HP bar.
        if (player.activeBuffs.Count > 0 || buffs.Count > 0)
            DrawEffectIcons(barR.x, barR.y - 58f);

        // In survival mode only the HP block and effect icons are drawn.
        if (inSurvival) return;

        // ---- CENTRE: ascended-weapon crest — same size as the tree progress ring -----------
        Rect tiaraR = new Rect(c.x - 67f, c.y - 67f, 134f, 134f);
        // crestAscended is set just for the DrawClassCrest call and cleared right after;
        // RingProgress reads it to choose the full orange ring.
        crestAscended = Save.IsAscended(cur);
        // An ascended weapon passes progress 1, so the crest's arc is full regardless of mastery.
        DrawClassCrest(tiaraR, Save.equipped, cur, CrestOf(0u), acc, crestAscended ? 1f : Save.WeaponLevelProgress(cur));
        crestAscended = false;                                                                  // arc done for this frame
        // Hover: the ascended class and the weapon variant.
        Rect hatR = new Rect(c.x - 56f, c.y - 56f, (112f), (112f));
        // Only a closure is stored; later hovers in this method replace it in pendingTip.
        if (hatR.Contains(Event.current.mousePosition))
            pendingTip = () => Tooltip(new Vector2(c.x, hatR.y - 6f),
                (AscensionTree.Active(Save) >= 0 && !JobMode ? "✦ " + AscensionTree.AscClassName(AscensionTree.Active(Save)) + " (classe principal)  •  " : WeaponRegistry.ClassName(cur) + "  •  ")
                + WeaponRegistry.Names[cur], "Maestria " + Save.WeaponLevel(cur) + " / " + AscMax + " (" + Mathf.FloorToInt(Save.WeaponLevelProgress(cur) * 100f)
                + "%)  •  Tab troca de arma", acc, true);

        // ---- Skill and weapon points pills ----
        CorePoints(c, 62f, cur);

        // Weapon level chip above the crest
        float pulse;
        {
            int lv = Save.WeaponLevel(cur); bool asc = Save.IsAscended(cur);
            // Loc.Suspend is set for the chip and the swap hint, and the saved value is restored
            // at the end of this block.
            bool loS = Loc.Suspend; Loc.Suspend = true;
            // The chip sits 30 px above the top of the 62 px ring.
            Rect chip = new Rect(c.x - 34f, c.y - 62f - 30f, 68f, 20f);
            {
                Gui.RoundRect(chip, HudGlass.Gray(0.85f), 10f);
                Gui.RoundFrame(chip, asc ? new Color(1f, 0.6f, 0.2f, 0.9f) : new Color(1f, 0.85f, 0.45f, 0.7f), 1.2f, 10f);
                Gui.Text(chip, (asc ? "★ " : "") + "Nv " + lv, 13, asc ? new Color(1f, 0.7f, 0.3f) : new Color(1f, 0.9f, 0.6f), TextAnchor.MiddleCenter, 2);
            }
            // The banner plays only when the weapon that levelled up is the one currently shown.
            if (weaponUpW == cur) DrawWeaponLevelUp(c, 62, chip, acc);
        // Weapon-swap hint (Tab / pad button): sits below-right of the crest.
        Vector2 kp = c + new Vector2(0.62f, 0.8f) * 72f;
        // The hint pill is anchored 72 px from centre along (0.62, 0.8), below-right of the crest.
        Rect kpBtn = new Rect(kp.x - 4f, kp.y - 8f, 52f, 16f);
        Gui.RoundRect(kpBtn, HudGlass.Gray(0.6f), 8f);
        Gui.RoundFrame(kpBtn, new Color(1f, 1f, 1f, 0.18f), 1f, 8f);
        Color kpCol = new Color(0.85f, 0.92f, 1f, 0.85f);
        float kx = kpBtn.x + 7f, ky = kpBtn.center.y;       // small swap-arrows icon
        // Two horizontal strokes with heads at opposite ends form the swap-arrows icon.
        UiLine(new Vector2(kx, ky - 3f), new Vector2(kx + 11f, ky - 3f), 1.5f, kpCol);
        UiLine(new Vector2(kx + 11f, ky - 3f), new Vector2(kx + 8f, ky - 6f), 1.5f, kpCol);
        UiLine(new Vector2(kx, ky + 3f), new Vector2(kx + 11f, ky + 3f), 1.5f, kpCol);
        UiLine(new Vector2(kx, ky + 3f), new Vector2(kx + 3f, ky + 6f), 1.5f, kpCol);
        // A gamepad shows its right-button glyph; otherwise the "Tab" label is shown.
        if (InputUtil.PadActive) PadGlyphs.Draw(new Rect(kpBtn.x + 24f, kpBtn.y - 1f, 18f, 18f), InputUtil.PadBtn.Right);
        else Gui.Text(new Rect(kpBtn.x + 21f, kpBtn.y, 30f, kpBtn.height), "Tab", 10, new Color(1f, 1f, 1f, 0.8f), TextAnchor.MiddleLeft, 1);
        Loc.Suspend = loS;
        }
        // Player level gem: pops on level-up, the liquid fill shows the XP progress (0..100%).
        if (Save.level != hudLastLevel) {
            // The pop plays only when the level rises from a known positive value; the first frame
            // or a drop just syncs hudLastLevel.
            if (hudLastLevel > 0 && Save.level > hudLastLevel) hudLevelPop = 1f;
            hudLastLevel = Save.level;
        }
        // hudLevelPop decays from 1 to 0 in about 0.83 s. pulse = sin(pop·π) is 0 at both ends and
        // peaks at 1 midway.
        hudLevelPop = Mathf.MoveTowards(hudLevelPop, 0f, Time.unscaledDeltaTime * 1.2f);
        pulse = Mathf.Sin(hudLevelPop * Mathf.PI);
        // Level 50 is treated as the cap, where the gem shows full.
        bool maxed = Save.level >= 50;
        int need = WorldSave.XpToNext(Save.level);
        // Example: xp 150 with need 600 gives 0.25. The clamp keeps excess XP from overfilling the
        // liquid.
        float xpFrac = maxed ? 1f : Mathf.Clamp01((float)Save.xp / need);

        Rect lb = new Rect(c.x - SvmFogCell, c.y + 62f - FarCell, 48f, 28f);
        // Order matters: grey base, then the liquid, then the border, so the border stays crisp
        // over the liquid.
        Gui.RoundRect(lb, HudGlass.Gray(0.92f), 14f);                           // grey gem
        LevelLiquid(lb, xpFrac);                                                  // liquid 0..100% inside the tube
        Gui.RoundFrame(lb, new Color(1f, 0.85f, 0.45f, 0.85f), 1.4f, 14f);             // bright level border
        // The digit grows from 18 to about 23 px at the peak of the pop (18 × 1.3 rounded).
        int lvFs = Mathf.RoundToInt(18 * (1 + pulse * 0.3f));                    // grows while popping
        Titles.VoxelText(new Rect(lb.x, lb.y, lb.width, lb.height - 2f), Save.level.ToString(), lvFs,
            Color.Lerp(Color.white, new Color(1f, 0.85f, 0.4f), pulse), 1f, 2, TextAnchor.MiddleCenter, false);
        if (lb.Contains(Event.current.mousePosition)) pendingTip = () => Tooltip(new Vector2(lb.center.x, lb.y - 4f),
            "Nível " + Save.level, maxed ? "Nível máximo" : "Experiência: " + Save.xp.ToString("N0") + " / " + need.ToString("N0") + " (" + Mathf.FloorToInt(xpFrac * 100f) + "%)", new Color(0.55f, 0.75f, 1f), true);

        // Power badge under the XP gem: one rounded pill with a blade icon and the number.
        {
            int pwr = Save.PowerLevel();
            bool loP = Loc.Suspend; Loc.Suspend = true;
            string pwStr = pwr.ToString("N0");
            // Only the number is measured; the "Poder" label appears solely in the hover tooltip.
            float pwNum = Gui.TextWidth(pwStr, 13);       // compact: the number only ("Poder" hovers)
            // 29 px covers the blade icon column and 10 px is right padding, so the pill width
            // follows the number.
            float pwBw = 29f + pwNum + 10f;                  // icon column + number
            // The pill is centred on the core and sits 4 px below the level gem.
            Rect pw = new Rect(c.x - pwBw / 2f, lb.yMax + 4f, pwBw, 22f);   // adopts the central bars' alignment
            Gui.RoundRect(new Rect(pw.x, pw.y + 2f, pw.width, pw.height), new Color(0f, 0f, 0f, 0.3f), 11f);  // grounding shadow
            Gui.RoundRect(pw, HudGlass.Gray(0.92f), 11f);                       // grey glossy pill
            Gui.RoundRect(new Rect(pw.x + 3f, pw.y + 2f, pw.width - 6f, pw.height * 0.42f), new Color(1f, 1f, 1f, 0.05f), 8f);  // soft sheen
            Gui.RoundFrame(pw, new Color(1f, 0.85f, 0.45f, 0.85f), 1.4f, 11f);
            MapIcons.Glyph(new Rect(pw.x + 10f, pw.y + 4f, 14f, 14f), "blade", new Color(1f, 0.88f, 0.55f));   // power = a blade
            Gui.Text(new Rect(pw.x + 29f, pw.y, pwNum + 6f, pw.height), pwStr, 13, new Color(1f, 0.92f, 0.7f), TextAnchor.MiddleLeft, 2);
            Loc.Suspend = loP;
            if (pw.Contains(Event.current.mousePosition)) pendingTip = () => Tooltip(new Vector2(pw.center.x, pw.y - 4f),
                "Nível de poder", "Força do personagem: nível, equipamentos e passivas.", new Color(1f, 0.85f, 0.45f), true);
        }
    }

    // Points →  two pills (aligned with the other bars): [crest][ + ] and [icon][ + ], near the XP bar.
    void CorePoints(Vector2 c, float ringR, int cur) {
        float t = Time.unscaledTime;
        int free = Save.PointsFree;
        int wfree = PassiveTree.WeaponPointsFree(Save, cur);
        Event cev = Event.current;
        // pill draws one stacked pill, in the left column for skill points or the right for weapon
        // points. It returns true only on a mouse-down inside it.
        System.Func<bool, int, Color, Texture2D, string, string, bool> pill = (left, num, col, icon, title, tip) => {
            // Both columns share the same y, derived from TrSpeed and FarCell, and a fixed 22 px
            // width.
            Rect b = new Rect(left ? c.x - 39f : c.x + 25f, c.y + TrSpeed - FarCell, 22f, FarCell);   // stacked (one per column)
            Gui.RoundRect(new Rect(b.x, b.y + 2f, b.width, b.height), new Color(0f, 0f, 0f, 0.3f), 11f);   // grounding shadow
            var (hi, lo) = HudGlass.Tiers(col);                                                   // coloured top, darker base
            Gui.VGradientRect(b, hi, lo);
            Gui.RoundRect(new Rect(b.x + 3f, b.y + 2f, b.width - 6f, b.height * 0.42f), new Color(1f, 1f, 1f, 0.06f), 8f);  // soft glossy sheen
            Gui.RoundFrame(new Rect(b.x + 1f, b.y + 1f, b.width - 2f, b.height - 2f), new Color(1f, 1f, 1f, 0.18f), 1.2f, 11f);   // inner bevel
            Gui.RoundFrame(b, new Color(1f, 0.85f, 0.4f, 0.75f), 1.2f, 11f);
            Rect pl = b;
            bool lo2 = Loc.Suspend; Loc.Suspend = true;
            // Weapon points show the class icon; skill points show a "+" with a hover highlight.
            if (icon != null) GUI.DrawTexture(new Rect(pl.x + 2f, pl.y + 2f, 16f, 16f), icon, ScaleMode.ScaleToFit, true);   // weapon pts = its class icon
            else {
                Rect plus = new Rect(pl.x + 2f, pl.y + 2f, 16f, 16f);
                if (plus.Contains(cev.mousePosition)) Gui.RoundRect(plus.Expand(2f), new Color(1f, 1f, 1f, 0.08f), 5f);
                Gui.Text(plus, "+", 12, Color.white, TextAnchor.MiddleCenter, 2);
            }
            Gui.Text(new Rect(pl.x + 18f, pl.y, b.width - 22f, b.height), num.ToString(), 11, new Color(1f, 0.9f, 0.6f), TextAnchor.MiddleCenter, 2);
            Loc.Suspend = lo2;
            // A click returns before the tooltip is set, so a clicked pill shows no tooltip that
            // frame.
            if (cev.type == EventType.MouseDown && b.Contains(cev.mousePosition)) return true;   // open the tree
            if (b.Contains(cev.mousePosition)) pendingTip = () => Tooltip(new Vector2(b.center.x, b.y - 4f), title, tip, new Color(1f, 0.85f, 0.4f));
            return false;
        };
        // The pill is drawn only when points are free. A click opens the tree and closes the
        // inventory and map.
        if (free > 0 && pill(true, free, Gui.Accent, null, "Pontos de habilidade", "Clique (ou K) para abrir a árvore de habilidades."))
            { showTree = true; showInv = showMap = false; }
        if (wfree > 0) {
            // The weapon pill uses the weapon's effect colour lightened 20% toward white.
            Color wcol = Color.Lerp(WeaponRegistry.Sample(cur).FxColor, Color.white, 0.2f);
            if (pill(false, wfree, wcol, ItemIcons.Get(ItemGen.Starter(cur)), "Pontos de " + WeaponRegistry.Names[cur], "Suba o nível da arma para ganhar mais. Clique (ou K) para gastar na árvore."))
                { showTree = true; showInv = showMap = false; }
        }
    }

    // A circular rune slot (soft shadow + grey gem + white rune border; accent ring when lit).
    public static void RoundSlot(Rect r, bool active, Color accent, string key) {
        float t = Time.unscaledTime;
        Vector2 c = r.center; float rad = r.width / 2f;
        // A soft shadow 3 px below the cap grounds the slot.
        Gui.RoundRect(new Rect(r.x, r.y + 3f, r.width, r.height), new Color(0f, 0f, 0f, 0.35f), rad);
        // Active slots get a halo 4 px wider whose alpha pulses between 0.08 and 0.28.
        if (active) Gui.RoundRect(new Rect(r.x - 4f, r.y - 4f, r.width + 8f, r.height + 8f), new Color(accent.r, accent.g, accent.b, 0.18f + 0.1f * Mathf.Sin(t * 3f)), rad + 4f);
        Gui.RoundRect(r, HudGlass.Gray(0.9f), rad);                                            // grey cap
        Gui.RoundRect(new Rect(r.x + 5f, r.y + 5f, r.width - 10f, r.height * 0.45f), new Color(1f, 1f, 1f, 0.06f), rad - 5f);   // soft sheen
        Gui.RoundFrame(r, new Color(0.85f, 0.88f, 0.95f, 0.9f), 2.2f, rad);                       // rune border
        Gui.RoundFrame(new Rect(r.x + 5f, r.y + 5f, r.width - 10f, r.height - 10f), active ? new Color(accent.r, accent.g, accent.b, 0.95f) : new Color(1f, 1f, 1f, 0.2f), active ? 2f : 1.2f, rad - 5f);
        // Multi-character keys get a 26 px keycap instead of 20, centred horizontally and
        // overlapping the slot's bottom edge.
        if (!string.IsNullOrEmpty(key)) Gui.KeyCap(new Rect(c.x - (key.Length > 1 ? 13 : 10), r.yMax - 10f, key.Length > 1 ? 26 : 20, 20f), key);
    }
}
}
