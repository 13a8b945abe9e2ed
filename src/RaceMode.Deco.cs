/*
 * Scatters themed voxel-box decoration along and around a race track and applies the track theme
 * to the scene's atmosphere. SideDeco steps along a stretch of track and calls Prop at each spot.
 * Prop uses theme.kind and a draw from tr to pick a forest, desert or ice piece, and GiantTree,
 * Mushroom, Palm, Cactus and Pine build those pieces mostly from stacked VBox calls. GroundDeco
 * fills the wider area around the track bounds in the same way. ApplyTrackAtmosphere and
 * HoldAtmosphere push theme values onto the Background singleton, LateUpdate holds linear fog
 * while a race runs, and ResetRegionWeather clears regional snow and dust. Most of these methods
 * read the shared theme field, so it has to be set before they run.
 */
using Unity.Netcode;
using Unity.Services.Authentication;
using Unity.Services.Core;
using Unity.Services.Leaderboards;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace SelvaNex
{
    public partial class RaceMode
    {
        /// <summary>
        /// Places one prop per step along z, starting 1 to 4 units in and stopping before len. Each
        /// step is Rnd(6,11) divided by density, so density 2 halves the spacing to 3–5.5. A zero
        /// or negative density returns at once, which also keeps the step from becoming infinite or
        /// negative.
        /// </summary>
        void SideDeco(float len, float w, float density = 1f)
        {
            if (density <= 0f) return;
            for (float z = Rnd(1f, 4f); z < len; z += Rnd(6f, 11f) / density)
            {
                float side = tr.NextDouble() < 0.5 ? -1 : 1;
                // Props sit beyond the half-width by 1.6 to 5 units, on the side chosen with even
                // odds above; with w = 9 the offset is 6.1 to 9.5.
                float off = w * 0.5f + Rnd(1.6f, 5f);
                Prop(L(side * off, 0, z), side);
                // postes de luz
                if (tr.NextDouble() < 0.35)
                {
                    // About 35% of steps add a lamp post on the side opposite the prop. It stands
                    // just 0.45 beyond the half-width and one unit further along z.
                    var lp = L(-side * (w * 0.5f + 0.45f), 0, z + 1);
                    // The 1.8-tall post is centred at 0.9, so its base rests on lp. The glow cube
                    // centred at 1.95 spans about 1.73 to 2.18, which caps the post.
                    VBox(lp + Vector3.up * 0.9f, new Vector3(0.25f, 1.8f, 0.25f), BRot, theme.post);
                    VBox(lp + Vector3.up * 1.95f, new Vector3(0.45f, 0.45f, 0.45f), BRot, theme.glow, glow: true);
                }
            }
        }

        /// <summary>
        /// Picks one piece from a single draw r, tested against cumulative thresholds for each
        /// theme.kind. Kinds 0 and 1 are matched explicitly, and any other value gets the ice set.
        /// yaw is drawn before the branch, so it is consumed on every call, even when the chosen
        /// piece does not use it.
        /// </summary>
        void Prop(Vector3 b, float side)
        {
            double r = tr.NextDouble();
            Quaternion yaw = Quaternion.Euler(0, Rnd(0f, 90f), 0);
            if (theme.kind == 0)    // FLORESTA: arvores, cogumelos, feno
            {
                // Forest odds are 25% giant tree, shifted 3 units along world x in the side's
                // direction, and 40% mushroom. The remaining 35% is a low block topped by a second
                // block and a glowing dot.
                if (r < 0.25) { GiantTree(b + Vector3.right * side * 3f); return; }
                if (r < 0.65) { Mushroom(b, Rnd(1.6f, 3.4f)); return; }
                VBox(b + Vector3.down * 0.8f, new Vector3(3f, 1.6f, 3f), yaw, Jit(theme.floor2, 0.06f));
                VBox(b + Vector3.up * 0.6f, new Vector3(2f, 1.2f, 1.8f), yaw, Jit(H("c8a050"), 0.1f));
                VBox(b + new Vector3(0.5f, 1.3f, 0.2f), Vector3.one * 0.3f, yaw, H("ff9ad8"), glow: true);
            }
            else if (theme.kind == 1) // DESERTO: palmeiras, esfinges, dunas
            {
                // Desert odds are 30% tall capped column, 30% palm, and 40% a low base block with
                // a cactus.
                float h;
                if (r < 0.30)   // esfinge latejando no lado
                {
                    h = Rnd(10f, 22f);
                    // The column spans from 18 below b up to h, since its centre is (h - 18)/2 and
                    // its height h + 18; with h = 10 that is -18 to 10. The 0.6-thick cap centred
                    // at h + 0.3 then sits right on top.
                    VBox(b + Vector3.up * (h - 18f) * 0.5f, new Vector3(2f, h + 18f, 2f), yaw, Jit(theme.wall, 0.06f));
                    VBox(b + Vector3.up * (h + 0.3f), new Vector3(2.8f, 0.6f, 2.8f), yaw, Jit(H("c8b890"), 0.06f));
                }
                else if (r < 0.6) Palm(b);
                else { VBox(b + Vector3.down * 0.8f, new Vector3(3.4f, 1.6f, 3f), yaw, Jit(theme.floor2, 0.06f)); Cactus(b); }
            }
            else                    // GELO: pinheiros gelados, cristais, pilares
            {
                // Ice odds are 45% pine of height 4 to 8, 30% crystal, and 25% tall capped column.
                if (r < 0.45) Pine(b, Rnd(4f, 8f));
                else if (r < 0.75)
                {
                    VBox(b + Vector3.down * 0.8f, new Vector3(2.6f, 1.6f, 2.6f), yaw, Jit(theme.floor2, 0.06f));
                    // The crystal is two tilted boxes merged into one mesh builder. That builder
                    // becomes a single object at b, which is added to spinDeco instead of being
                    // built from separate VBox calls.
                    var mb = new WorldGen.MB();
                    float ch = Rnd(1.6f, 3f);
                    AddBox(mb, new Vector3(0, ch * 0.5f, 0), new Vector3(0.7f, ch, 0.7f), Quaternion.Euler(0, 45f, 12f), theme.glow, true, true);
                    AddBox(mb, new Vector3(0.5f, ch * 0.35f, 0), new Vector3(0.45f, ch * 0.6f, 0.45f), Quaternion.Euler(0, 20f, -22f), theme.accent, true, true);
                    spinDeco.Add(DynObj("Cristal", b, Quaternion.identity, mb));
                }
                else
                {
                    float h = Rnd(8f, 18f);
                    // This column reaches 20 below b: with h = 8, the height 28 centred at -6
                    // spans -20 to 8, and the cap is centred at h + 0.4.
                    VBox(b + Vector3.up * ((h - 20f) * 0.5f), new Vector3(2.4f, h + 20f, 2.4f), yaw, Jit(theme.wall, 0.08f));
                    VBox(b + Vector3.up * (h + 0.4f), new Vector3(3f, 0.8f, 3f), yaw, Jit(theme.floor, 0.04f));
                }
            }
        }

        void GiantTree(Vector3 b)
        {
            // The trunk of radius R runs from 34 below b up to topM in five segments of equal
            // height. With topM = 20 each segment is 10.8 tall, and the first spans -34 to -23.2.
            float R = Rnd(1.6f, 2.6f);
            float topM = Rnd(18f, 28f);
            float bottom = -34f;
            int segs = 5;
            for (int k = 0; k < segs; k++)
            {
                float d0 = Mathf.Lerp(bottom, topM, (float)k / segs);
                float d1 = Mathf.Lerp(bottom, topM, (float)(k + 1) / segs);
                // Width tapers from 1.15 to 0.79 of the diameter, because k / segs only reaches
                // 0.8. The extra 0.02 of height lets neighbouring segments overlap slightly, and
                // colours alternate between theme.wall and theme.post.
                float taper = R * 2f * Mathf.Lerp(1.15f, 0.7f, (float)k / segs);
                VBox(b + Vector3.up * ((d0 + d1) * 0.5f), new Vector3(taper, d1 - d0 + 0.02f, taper),
                     Quaternion.identity, Jit(k % 2 == 0 ? theme.wall : theme.post, 0.05f));
            }
            // copa em duas camadas
            Color gh = H("4e8b3c");
            Color gh2 = H("6ab04c");
            // Two canopy slabs are added: the lower, wider one 2.5 above topM and the narrower one
            // 6 above it. Each is widened beyond the trunk by its own random amount on x and z.
            VBox(b + Vector3.up * (topM + 2.5f), new Vector3(R * 2f + Rnd(9f, 12f), Rnd(4f, 6f), R * 2f + Rnd(9f, 12f)), Quaternion.identity, Jit(gh, 0.06f));
            VBox(b + Vector3.up * (topM + 6f), new Vector3(R * 2f + Rnd(5f, 8f), Rnd(3f, 4f), R * 2f + Rnd(5f, 8f)), Quaternion.identity, Jit(gh2, 0.06f));
            for (int k = 0; k < 4; k++)
            {
                // Four glow cubes are scattered within the trunk radius, 1 to 8 above b. The 1.05
                // factor scales the whole offset, height included.
                VBox(b + new Vector3(Rnd(-R, R), Rnd(1f, 8f), Rnd(-R, R)) * 1.05f, Vector3.one * 0.22f,
                     Quaternion.identity, theme.glow, glow: true);
            }
        }

        void Mushroom(Vector3 b, float h)
        {
            // The base block is centred 1 below b with height 2, so it fills -2 to 0, and the
            // stalk then rises from 0 to h.
            VBox(b + Vector3.down * 1f, new Vector3(2.6f, 2f, 2.6f), Quaternion.identity, Jit(theme.floor2, 0.06f));
            VBox(b + Vector3.up * (h * 0.5f), new Vector3(0.6f, h, 0.6f), Quaternion.identity, H("efe6d6"));
            Color cap = tr.NextDouble() < 0.5 ? H("e8525a") : H("b06ad8");
            // The cap spans h - 0.05 to h + 0.45, and the upper layer spans h + 0.4 to h + 0.8, so
            // the two overlap. With h = 2 their widths are 2.8 and 1.4.
            VBox(b + Vector3.up * (h + 0.2f), new Vector3(h * 1.1f + 0.6f, 0.5f, h * 1.1f + 0.6f), Quaternion.identity, cap);
            VBox(b + Vector3.up * (h + 0.6f), new Vector3(h * 0.7f, 0.4f, h * 0.7f), Quaternion.identity, cap);
            VBox(b + new Vector3(0.4f, h + 0.82f, 0.1f), Vector3.one * 0.22f, Quaternion.identity, Color.white, glow: true);
            VBox(b + new Vector3(-0.3f, h + 0.5f, -0.5f), Vector3.one * 0.2f, Quaternion.identity, Color.white, glow: true);
        }

        void Palm(Vector3 b)
        {
            VBox(b + Vector3.down * 0.8f, new Vector3(3f, 1.6f, 3f), Quaternion.identity, Jit(theme.floor2, 0.06f));
            float h = Rnd(4f, 7f);
            // Five trunk segments of height h/5 each shift 0.12 further along x per step, leaning
            // the trunk up to 0.48. The top point at x = 0.6 continues that lean.
            for (int k = 0; k < 5; k++)   // tronco curvado
                VBox(b + new Vector3(k * 0.12f, h * (k + 0.5f) / 5f, 0), new Vector3(0.5f, h / 5f + 0.02f, 0.5f), Quaternion.identity, Jit(H("a07848"), 0.06f));
            var top = b + new Vector3(0.6f, h, 0);
            for (int f = 0; f < 5; f++)   // folhas em leque
            {
                // Five leaves 72 degrees apart close a full circle, each pitched 18 degrees. Each
                // leaf's centre is 1.3 out along its rotated forward axis, half the 2.6 leaf
                // length, so every leaf starts at the top point.
                Quaternion rot = Quaternion.Euler(18f, f * 72f, 0f);
                VBox(top + rot * new Vector3(0, 0, 1.3f), new Vector3(0.6f, 0.15f, 2.6f), rot, Jit(H("4cae56"), 0.08f));
            }
        }

        void Cactus(Vector3 b)
        {
            float h = Rnd(1.8f, 3.6f);
            Color cc = H("7ebf5a");
            // The trunk fills 0 to h. A stub from x 0.3 to 0.9, coloured with the base colour
            // scaled by 0.85, joins the trunk to an upright arm at x = 0.85 that spans 0.45h to
            // 0.85h.
            VBox(b + Vector3.up * h * 0.5f, new Vector3(0.6f, h, 0.6f), Quaternion.identity, Jit(cc, 0.08f));
            VBox(b + new Vector3(0.6f, h * 0.5f, 0), new Vector3(0.6f, 0.4f, 0.4f), Quaternion.identity, Jit(cc * 0.85f, 0.06f));
            VBox(b + new Vector3(0.85f, h * 0.65f, 0), new Vector3(0.4f, h * 0.4f, 0.4f), Quaternion.identity, Jit(cc, 0.08f));
            VBox(b + Vector3.up * (h + 0.12f), Vector3.one * 0.26f, Quaternion.identity, H("ff7ab0"), glow: true); // flor
        }

        void Pine(Vector3 b, float h)
        {
            VBox(b + Vector3.down * 0.8f, new Vector3(3f, 1.6f, 3f), Quaternion.identity, Jit(theme.floor2, 0.06f));
            // The trunk fills 0 to 0.4h, under four tiers.
            VBox(b + Vector3.up * (h * 0.2f), new Vector3(0.5f, h * 0.4f, 0.5f), Quaternion.identity, H("6b4a2b"));
            for (int k = 0; k < 4; k++)
            {
                // Tier k sits at h·(0.3 + 0.18k) with width 0.42h·(1 - 0.22k), and each tier turns
                // 22 degrees further. With h = 6 the heights are 1.8, 2.88, 3.96 and 5.04, and the
                // widths are 2.52, 1.97, 1.41 and 0.86.
                float y = h * (0.3f + k * 0.18f);
                float w = (1f - k * 0.22f) * h * 0.42f;
                VBox(b + Vector3.up * y, new Vector3(w, h * 0.2f, w), Quaternion.Euler(0, k * 22f, 0), Jit(H("55c074"), 0.06f));
                // The thin white slab centred at y + 0.1h lies on the top face of the 0.2h-tall
                // tier.
                VBox(b + Vector3.up * (y + h * 0.1f), new Vector3(w * 0.9f, 0.18f, w * 0.9f), Quaternion.Euler(0, k * 22f, 0), H("ffffff"));
            }
        }

        void GroundDeco(Vector3 mn, Vector3 mx, float gy)
        {
            // Scatters a fixed 70 pieces over mn to mx, widened by 60 units on x and z, each
            // starting 1 above gy. Any kind other than 0 or 1 falls through to the ice set, as in
            // Prop.
            int count = 70;
            for (int i = 0; i < count; i++)
            {
                var p = new Vector3(Rnd(mn.x - 60, mx.x + 60), gy + 1f, Rnd(mn.z - 60, mx.z + 60));
                double r = tr.NextDouble();
                if (theme.kind == 0)
                {
                    // In the forest, half the pieces are a trunk 6 to 14 tall with a wide block on
                    // top, and the rest are low blocks.
                    if (r < 0.5)
                    {
                        float h = Rnd(6f, 14f);
                        VBox(p + Vector3.up * h * 0.5f, new Vector3(1.4f, h, 1.4f), Quaternion.identity, Jit(theme.wall, 0.06f));
                        VBox(p + Vector3.up * (h + 1.5f), new Vector3(6f, 3.5f, 6f), Quaternion.identity, Jit(theme.post, 0.08f));
                    }
                    else VBox(p + Vector3.up * 0.8f, new Vector3(Rnd(2f, 5f), 1.6f, Rnd(2f, 5f)), Quaternion.identity, Jit(theme.floor2, 0.1f));
                }
                else if (theme.kind == 1)   // planaltos + colunas de fundo
                {
                    // In the desert, 60% are low rotated slabs and the rest are upright columns.
                    if (r < 0.6) VBox(p + Vector3.up * 1.5f, new Vector3(Rnd(8f, 18f), 3f + Rnd(0f, 3f), Rnd(6f, 14f)), Quaternion.Euler(0, Rnd(0f, 90f), 0), Jit(theme.ground, 0.05f));
                    else { float h = Rnd(4f, 10f); VBox(p + Vector3.up * h * 0.5f, new Vector3(2f, h, 2f), Quaternion.identity, Jit(theme.floor2, 0.06f)); }
                }
                else
                {
                    // On ice, 60% are rotated slabs and the rest are pines starting 2 above gy.
                    if (r < 0.6)
                        VBox(p + Vector3.up * 2f, new Vector3(Rnd(5f, 12f), Rnd(3f, 7f), Rnd(5f, 12f)), Quaternion.Euler(0, Rnd(0f, 90f), 0), Jit(H("e8f2ff"), 0.04f));
                    else Pine(p + Vector3.up * 1f, Rnd(6f, 10f));
                }
            }
        }

        // ---------------- atmosfera por tema ----------------
        void ApplyTrackAtmosphere()
        {
            var bg = Background.I;
            // Without a Background instance, no atmosphere is changed.
            if (bg == null) return;
            bg.SetMood(theme.fog, theme.tint, 0f);
            // CLIMA unico e SINCRONIZADO: chove/neva a mesma coisa em qualquer
            // dispositivo
            bg.ForceWeather(false, false);
            bg.timeOfDay = theme.tod;
            // Snow is set only for kind 2 and dust only for kind 1. Every other kind zeroes both,
            // so a new track clears the previous theme's values.
            bg.regionSnow = theme.kind == 2 ? 0.6f : 0f;
            bg.regionDust = theme.kind == 1 ? 0.35f : 0f;
        }

        // reafirma o clima do tema: hora do dia, centro e sem chuva forcada
        void HoldAtmosphere(Vector3 focus)
        {
            // Reapplies time of day and unforced weather, and moves the background centre to
            // focus. Mood and regional snow and dust are left untouched.
            var bg = Background.I;
            if (bg == null) return;
            bg.timeOfDay = theme.tod;
            bg.center = focus;
            bg.ForceWeather(false, false);
        }

        void LateUpdate()
        {
            // Outside a running race the fog settings are left alone.
            if (!running) return;
            // garante o fog linear durante a corrida
            RenderSettings.fog = true;
            // Unity calls LateUpdate after every Update, so fog changes made during Update are
            // overwritten each frame. The fog is set to run linearly from 70 to 230 units.
            RenderSettings.fogMode = FogMode.Linear;
            RenderSettings.fogStartDistance = 70f;
            RenderSettings.fogEndDistance = 230f;
        }

        // fora da corrida: tema do hall sempre sem region*
        static void ResetRegionWeather()
        {
            // Only the regional values are cleared; time of day, mood and weather are left as they
            // were.
            var bg = Background.I;
            if (bg == null) return;
            bg.regionSnow = 0f;
            bg.regionDust = 0f;
        }
    }
}
