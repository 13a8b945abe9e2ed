/*
 * Builds one giant tree scene from boxes, all placed through Cube, with the trunk centred at (0.5,
 * 0.5) in x and z and the ground at baseY. BuildYggdrasil lays out a tapering trunk with a doorway
 * facing 270°, then roots, moss, branches, several canopy layers and hanging vines, then pond
 * edging and a lamp per entry in Ponds, houses, posts, and an outer fence with four gated gaps.
 * Most random sizes and offsets come from the shared rng field, so the layout depends on that
 * generator's state on entry. Each pond lamp's position is also appended to lampSpots under a
 * lock.
 */
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldGen
    {
        /// <summary>
        /// Every piece is placed as a centre x/z plus a y that the stacking here treats as the
        /// box's bottom; for example, a post of height 3 at baseY has its cap at baseY + 3.
        /// </summary>
        private void BuildYggdrasil()
        {
            float baseY = 2f;
            bool sol = true;
            string[] bark = { "6b4a35", "5e4030", "7a5640" };
            // The trunk is 10 rings of 40 segments, each ring 7.4 higher and 0.45 narrower. For
            // example, tier 3 sits at ty = 2 + 22.2 = 24.2 with radius 11.8 - 1.35 = 10.45.
            // Segments are 7.5 tall, so stacked tiers overlap by 0.1, and the trunk top comes out
            // at baseY + 74.
            for (int tier = 0; tier < 10; tier++)
            {
                float ty = baseY + tier * 7.4f;
                float tr = 11.8f - tier * 0.45f;
                int segs = 40;
                for (int s = 0; s < segs; s++)
                {
                    float deg = s * 360f / segs;
                    // With 9° steps, only s = 29, 30 and 31 (261°, 270° and 279°) fall within 15°
                    // of 270. At 270° the cosine is 0, so the doorway faces negative z at x = 0.5.
                    bool door = Mathf.Abs(Mathf.DeltaAngle(deg, 270f)) < 15f;
                    float an = deg * Mathf.Deg2Rad;
                    float px = Mathf.Cos(an) * tr + 0.5f, pz = Mathf.Sin(an) * tr + 0.5f;
                    float py = ty, ph = 7.5f;
                    // On the ground tier, door segments shrink to a 0.5-high lintel at baseY + 7,
                    // which leaves the span from baseY up to it open as the doorway under the gold
                    // frame built below.
                    if (door && tier == 0)
                    {
                        py = baseY + 7f;
                        ph = 0.5f;
                    }
                    // Adding tier to s shifts the bark tone each ring, so vertical seams don't
                    // line up.
                    Cube(px, py, pz, 4.4f, ph, 4.4f, C(bark[(s + tier) % 3]), sol, false, false);
                    // Adding tier * 3 before the mod 7 spirals the thin strips around the trunk
                    // from ring to ring. Their radius, tr + 1.85, puts them just outside the
                    // 4.4-wide segments.
                    if ((s + tier * 3) % 7 == 0)
                        Cube(Mathf.Cos(an) * (tr + 1.85f) + 0.5f, ty + 1f, Mathf.Sin(an) * (tr + 1.85f) + 0.5f, 0.35f, 5.5f, 0.35f, C("63e6ff"), false, true, false);
                }
            }
            float top = baseY + 74f;
            // Roots skip a wider band (22°) around 270 than the door, so the entrance stays clear.
            // Each root's radius follows the trunk taper at the root's mid-height. For example, ry
            // = 2 and rh = 30 give a mid-height of 17, so rr = 11.8 - 17/7.4*0.45 + 1.95 ≈ 12.72.
            for (int i = 0; i < 26; i++)
            {
                float deg = i * 360f / 26f + 4f;
                if (Mathf.Abs(Mathf.DeltaAngle(deg, 270f)) < 22f) continue;
                float an = deg * Mathf.Deg2Rad;
                float ry = (float)rng.NextDouble() * 6f;
                float rh = 14f + (float)rng.NextDouble() * 34f;
                float rr = 11.8f - (ry + rh * 0.5f) / 7.4f * 0.45f + 1.95f;
                Cube(Mathf.Cos(an) * rr + 0.5f, baseY + ry, Mathf.Sin(an) * rr + 0.5f, 1.1f, rh, 1.1f, C(i % 2 == 0 ? "4a3426" : "573d2c"), false, false, false);
            }
            string[] moss = { "4f7d3a", "5c8a3a", "6f9a45", "3f6e35" };
            for (int i = 0; i < 70; i++)
            {
                float deg = (float)rng.NextDouble() * 360f;
                if (Mathf.Abs(Mathf.DeltaAngle(deg, 270f)) < 18f) continue;
                float an = deg * Mathf.Deg2Rad;
                // Raising the random value to the power 1.6 biases moss toward the lower trunk; u
                // = 0.5 gives about 0.33 * 50 = 16.5 above base.
                float my = baseY + Mathf.Pow((float)rng.NextDouble(), 1.6f) * 50f;
                float mr = 11.8f - (my - baseY) / 7.4f * 0.45f + 2.05f;
                float mw = 1.4f + (float)rng.NextDouble() * 2.6f;
                float mh = 0.8f + (float)rng.NextDouble() * 2.2f;
                // Every sixth patch is flattened to half height and given the alternative tone.
                bool flat = i % 6 == 0;
                Cube(Mathf.Cos(an) * mr + 0.5f, my, Mathf.Sin(an) * mr + 0.5f, mw * 0.7f, flat ? mh * 0.5f : mh, mw * 0.7f, flat ? C("") : C(moss[i % moss.Length]), false, false, false);
            }
            // Two posts at x = -2.9 and 3.9 straddle the door's centre x of 0.5. The lintel spans
            // 8 across them at baseY + 7, matching the trunk's lintel height.
            Cube(-2.9f, baseY, -11.5f, 1.2f, 7.5f, 1.6f, C("d9b75a"), sol, false, false);
            Cube(3.9f, baseY, -11.5f, 1.2f, 7.5f, 1.6f, C("d9b75a"), sol, false, false);
            Cube(0.5f, baseY + 7f, -11.5f, 8f, 1f, 1.6f, C("d9b75a"), sol, false, false);
            Cube(0.5f, baseY, 0.5f, 18f, 0.08f, 18f, C(""), false, false, false);
            // Twenty-four tiles alternate tones around a 7.2 radius ring, laid just above the
            // 0.08-thick floor slab.
            for (int i = 0; i < 24; i++)
            {
                float an = i / 24f * Mathf.PI * 2f;
                Cube(Mathf.Cos(an) * 7.2f + 0.5f, baseY + 0.08f, Mathf.Sin(an) * 7.2f + 0.5f, 1.1f, 0.1f, 1.1f, i % 2 == 0 ? C("") : C("3f3448"), false, false, false);
            }
            // The eight ridge angles avoid 0°, 90°, 180° and 270°, which are the axes of the
            // doorway and the fence gates.
            foreach (float deg in new[] { 30f, 60f, 120f, 150f, 210f, 240f, 300f, 330f })
            {
                float an = deg * Mathf.Deg2Rad;
                // Each ridge runs outward from 13 to 28.6 in 2.6 steps, narrowing by 0.2 per step,
                // with heights clamped to at least 0.5. Only the first five steps get a moss cap
                // placed on their top at baseY + rh.
                for (int k = 0; k < 7; k++)
                {
                    float rr = 13f + k * 2.6f;
                    float rh = Mathf.Max(0.5f, 3.6f - k * 0.5f);
                    Cube(Mathf.Cos(an) * rr + 0.5f, baseY, Mathf.Sin(an) * rr + 0.5f, 3f - k * 0.2f, rh, 3f - k * 0.2f, C(bark[k % 3]), sol, false, false);
                    if (k < 5)
                        Cube(Mathf.Cos(an) * rr + 0.5f, baseY + rh, Mathf.Sin(an) * rr + 0.5f, 2.2f - k * 0.2f, 0.25f, 2.2f - k * 0.2f, Sw(C(moss[k % moss.Length]), 0.1f), false, false, false);
                }
                // Five small capped stems are scattered at radius 27–31 past each ridge end, with
                // a small angular jitter of at most ±0.06 rad. Only even k gets the accented cap
                // tone.
                for (int k = 0; k < 5; k++)
                {
                    float mr = 27f + (float)rng.NextDouble() * 4f;
                    float jit = ((float)rng.NextDouble() - 0.5f) * 0.12f;
                    float mx = Mathf.Cos(an + jit) * mr + 0.5f;
                    float mz = Mathf.Sin(an + jit) * mr + 0.5f;
                    float mh = 0.25f + (float)rng.NextDouble() * 0.35f;
                    Cube(mx, baseY, mz, 0.14f, mh, 0.14f, C(""), false, false, false);
                    Cube(mx, baseY + mh, mz, 0.42f, 0.16f, 0.42f, k % 2 == 0 ? C("8af0ff") : C(""), false, true, false);
                }
            }
            // Ten branches start at 18° and are spaced 36° apart. Their start heights cycle
            // through baseY + 44, 50 and 56 via b % 3, and each climbs 1.9 per segment while
            // reaching from radius 8 out to 42.
            for (int b = 0; b < 10; b++)
            {
                float an = (b * 36f + 18f) * Mathf.Deg2Rad;
                float by = baseY + 44f + b % 3 * 6f;
                for (int k = 0; k < 11; k++)
                {
                    float br = 8f + k * 3.4f;
                    float bw = Mathf.Max(1.6f, 5.2f - k * 0.34f);
                    Cube(Mathf.Cos(an) * br + 0.5f, by + k * 1.9f, Mathf.Sin(an) * br + 0.5f, bw, bw * 0.85f, bw, C(bark[k % 3]), false, false, false);
                    // Forks split off at segments 4 and 7, turning +0.45 rad and -0.4 rad
                    // respectively. Each fork adds five pieces that keep climbing 1.6 per step and
                    // thin out with a floor of 1.2.
                    if (k == 4 || k == 7)
                    {
                        float fa = an + (k == 4 ? 0.45f : -0.4f);
                        for (int f = 1; f <= 5; f++)
                        {
                            float fr = br + f * 2.8f;
                            float fw = Mathf.Max(1.2f, bw * 0.7f - f * 0.22f);
                            Cube(Mathf.Cos(fa) * fr + 0.5f, by + k * 1.9f + f * 1.6f, Mathf.Sin(fa) * fr + 0.5f, fw, fw * 0.85f, fw, C(bark[(k + f) % 3]), false, false, false);
                        }
                    }
                }
            }
            string[] dark = { "2f6e3a", "2a5f36", "356f3e" };
            string[] mid = { "4f9a45", "5fae52", "4a8f4a", "58a24c" };
            string[] light = { "7cc45f", "8fd36a", "a6dc78", "9ccf6a" };
            string[] bloom = { "ff9cc7", "ffd37a", "8af0ff", "ffffff" };
            for (int i = 0; i < 24; i++)
            {
                float an = (float)rng.NextDouble() * Mathf.PI * 2f;
                // Taking the square root of the random value spreads these dark clumps evenly over
                // the area of a radius-42 disc, rather than crowding them at the centre. Dropping
                // y by 0.15 * cr lets the canopy sag outward.
                float cr = Mathf.Sqrt((float)rng.NextDouble()) * 42f;
                float cy = top - 6f + (float)rng.NextDouble() * 12f - cr * 0.15f;
                float cw = 13f + (float)rng.NextDouble() * 7f;
                float cx = Mathf.Cos(an) * cr + 0.5f, cz = Mathf.Sin(an) * cr + 0.5f;
                Cube(cx, cy, cz, cw, cw * 0.55f, cw, Sw(C(dark[i % dark.Length]), 0.05f), false, false, false);
            }
            for (int i = 0; i < 52; i++)
            {
                // The 52 outer clumps sit evenly around the circle plus at most 0.02 of a turn of
                // jitter. Their y falls by 0.28 per unit of radius; at cr = 26 that puts them
                // between top - 11.28 and top - 3.28.
                float an = (i / 52f + (float)rng.NextDouble() * 0.02f) * Mathf.PI * 2f;
                float cr = 26f + (float)rng.NextDouble() * 42f;
                float cx = Mathf.Cos(an) * cr + 0.5f, cz = Mathf.Sin(an) * cr + 0.5f;
                float cy = top - 4f - cr * 0.28f + (float)rng.NextDouble() * 8f;
                float cw = 11f + (float)rng.NextDouble() * 5f;
                Cube(cx, cy - 1.2f, cz, cw * 0.85f, 1.3f, cw * 0.85f, Sw(C(dark[i % dark.Length]), 0.1f), false, false, false);
                Cube(cx, cy, cz, cw, cw * 0.55f, cw, Sw(C(mid[i % mid.Length]), 0.15f), false, false, false);
                for (int k = 0; k < 5; k++)
                {
                    // Since 1.256 * 5 is about 2π, the five tufts ring the clump. Adding i rotates
                    // the ring differently for each clump.
                    float ka = k * 1.256f + i;
                    float kr = cw * 0.5f;
                    float kw = 2.6f + (float)rng.NextDouble() * 2f;
                    Cube(cx + Mathf.Cos(ka) * kr, cy + cw * 0.2f + k % 2 * 0.8f, cz + Mathf.Sin(ka) * kr, kw, kw * 0.7f, kw, Sw(C(light[(i + k) % light.Length]), 0.45f), false, false, false);
                }
                Cube(cx + 0.6f, cy + cw * 0.55f, cz - 0.4f, cw * 0.5f, 1.4f, cw * 0.5f, Sw(C(light[i % light.Length]), 0.4f), false, false, false);
                // Every fifth clump gets a cap, with tones alternating between every tenth and the
                // rest.
                if (i % 5 == 0)
                    Cube(cx - 1f, cy + cw * 0.5f, cz + 1f, 2.4f, 1.2f, 2.4f, Sw(C(i % 10 == 0 ? "d8c66a" : "9fd8c4"), 0.5f), false, false, false);
                for (int k = 0; k < 3; k++)
                {
                    float ka = (float)rng.NextDouble() * Mathf.PI * 2f;
                    Cube(cx + Mathf.Cos(ka) * cw * 0.45f, cy + 0.4f + k * 0.9f, cz + Mathf.Sin(ka) * cw * 0.45f, 0.75f, 0.75f, 0.75f, C(bloom[(i + k) % bloom.Length]), false, true, false);
                }
            }
            // A 7-unit grid from -70 to 70 (21 values per axis) fills gaps in the canopy inside a
            // radius-70 disc. Of the grid points, only (0, 0) is skipped by d < 5. Perlin noise at
            // 0.05 scale gently varies the height and width.
            for (float gz = -70f; gz <= 70f; gz += 7f)
            {
                for (float gx = -70f; gx <= 70f; gx += 7f)
                {
                    float d = Mathf.Sqrt(gx * gx + gz * gz);
                    if (d < 5f || d > 70f) continue;
                    float n = Mathf.PerlinNoise(gx * 0.05f + 3f, gz * 0.05f + 5f);
                    float gy = top - 7f - d * 0.28f + n * 1.2f;
                    float gw = 11f + n * 2.5f;
                    // Bit 8 of the truncated gx + gz chooses between the palettes; for example, a
                    // sum of 0 or 7 takes dark, while 14 takes mid. The modulo keeps the
                    // noise-derived index inside the array.
                    Cube(gx + 0.5f, gy - 2.6f, gz + 0.5f, gw, 6.4f, gw, Sw(C(((int)(gx + gz) & 8) == 0 ? dark[(int)(n * 3f) % 3] : mid[(int)(n * 4f) % mid.Length]), 0.05f), false, false, false);
                    Cube(gx + 0.5f, gy - 3.4f, gz + 0.5f, gw * 0.92f, 1.2f, gw * 0.92f, Sw(C(""), 0.05f), false, false, false);
                }
            }
            // Four stacked layers rise 6.5 apart from top + 7, with radii 38 down to 11 and piece
            // counts 9, 7, 5 and 3. The l * 0.13 turn offset rotates each layer against the one
            // below, and the central slab at 0.9 of the layer radius fills the middle.
            float[] layerR = { 38f, 29f, 20f, 11f };
            for (int l = 0; l < layerR.Length; l++)
            {
                float ly = top + 7f + l * 6.5f;
                int cnt = 9 - l * 2;
                for (int k = 0; k < cnt; k++)
                {
                    float an = ((float)k / cnt + l * 0.13f) * Mathf.PI * 2f;
                    float lx = Mathf.Cos(an) * layerR[l] * 0.6f + 0.5f;
                    float lz = Mathf.Sin(an) * layerR[l] * 0.6f + 0.5f;
                    float lw = layerR[l] * 0.55f + 4f;
                    Cube(lx, ly, lz, lw, 5.5f, lw, Sw(C(l % 2 == 0 ? mid[k % mid.Length] : dark[k % dark.Length]), 0.12f), false, false, false);
                    Cube(lx + 1f, ly + 5.5f, lz - 0.8f, lw * 0.45f, 1.6f, lw * 0.45f, Sw(C(light[(k + l) % light.Length]), 0.4f), false, false, false);
                    if (k % 2 == 0)
                        Cube(lx, ly + 6f, lz, 0.9f, 0.9f, 0.9f, C(bloom[(k + l) % bloom.Length]), false, true, false);
                }
                Cube(0.5f, ly, 0.5f, layerR[l] * 0.9f, 6f, layerR[l] * 0.9f, Sw(C(mid[l % mid.Length]), 0.08f), false, false, false);
            }
            // Vines hang from the sloped canopy underside, using the same 0.28 per unit drop as
            // the outer clumps. Segments stack downward from vy in 1.3 steps, and the end piece at
            // vy - len * 1.3 - 0.45 hangs just below the last segment.
            for (int i = 0; i < 60; i++)
            {
                float an = i / 60f * Mathf.PI * 2f + (float)rng.NextDouble() * 0.1f;
                float vr = 18f + (float)rng.NextDouble() * 46f;
                float vx = Mathf.Cos(an) * vr + 0.5f, vz = Mathf.Sin(an) * vr + 0.5f;
                float vy = top - 6f - vr * 0.28f;
                int len = 5 + rng.Next(8);
                for (int k = 0; k < len; k++)
                {
                    float sy = vy - (k + 1) * 1.3f;
                    Cube(vx, sy, vz, 0.28f, 1.3f, 0.28f, Sw(C(k % 2 == 0 ? "3f7a3a" : "4f8f45"), 0.75f), false, false, false);
                    if (k % 2 == 1)
                        Cube(vx + 0.25f, sy + 0.4f, vz, 0.5f, 0.3f, 0.35f, Sw(C(light[k % light.Length]), 0.8f), false, false, false);
                }
                Cube(vx, vy - len * 1.3f - 0.45f, vz, 0.45f, 0.45f, 0.45f, C(bloom[i % bloom.Length]), false, true, false);
            }
            // Each entry in Ponds is read as an x/z centre, using .x and .y.
            foreach (Vector2 pond in Ponds)
            {
                for (int k = 0; k < 34; k++)
                {
                    float an = k / 34f * Mathf.PI * 2f;
                    float sx = pond.x + Mathf.Cos(an) * 7.5f;
                    float sz = pond.y + Mathf.Sin(an) * 7.5f;
                    float sw = 0.9f + (float)rng.NextDouble() * 0.9f;
                    float sh = 0.35f + (float)rng.NextDouble() * 0.45f;
                    // Stones start 0.4 below baseY with height sh + 0.4, so their tops sit at
                    // baseY + sh. That is where the moss caps on every third stone are placed.
                    Cube(sx, baseY - 0.4f, sz, sw, sh + 0.4f, sw * 0.9f, C(k % 3 == 0 ? "8f8a80" : k % 3 == 1 ? "a39a88" : "7d786e"), sol, false, false);
                    if (k % 3 == 0)
                        Cube(sx, baseY + sh, sz, sw * 0.8f, 0.12f, sw * 0.7f, Sw(C(moss[k % moss.Length]), 0.1f), false, false, false);
                }
                // Reeds form three clumps at 30°, 150° and 270°, each fanning six stems across
                // ±0.175 rad. Their heights here are absolute rather than offset by baseY. Each
                // stem tops out at kh + 1.0, and the 0.45 head on even stems tops out at kh + 1.1.
                for (int r = 0; r < 3; r++)
                {
                    float ra = (r * 120f + 30f) * Mathf.Deg2Rad;
                    for (int k = 0; k < 6; k++)
                    {
                        float ka = ra + (k - 2.5f) * 0.07f;
                        float kr = 6f + k % 2 * 0.4f;
                        float kx = pond.x + Mathf.Cos(ka) * kr;
                        float kz = pond.y + Mathf.Sin(ka) * kr;
                        float kh = 1.3f + k % 3 * 0.35f;
                        Cube(kx, 0.39999998f, kz, 0.1f, kh + 0.6f, 0.1f, Sw(C(""), 0.85f), false, false, false);
                        if (k % 2 == 0)
                            Cube(kx, 1f + kh - 0.35f, kz, 0.18f, 0.45f, 0.18f, Sw(C(""), 0.85f), false, false, false);
                    }
                }
                for (int k = 0; k < 9; k++)
                {
                    // The 2.4 rad step scatters the pads around the centre, and adding pond.x
                    // rotates the pattern differently for each pond. Radii cycle through 1.2,
                    // 2.35, 3.5 and 4.65.
                    float ka = k * 2.4f + pond.x;
                    float kr = 1.2f + k % 4 * 1.15f;
                    float lx = pond.x + Mathf.Cos(ka) * kr;
                    float lz = pond.y + Mathf.Sin(ka) * kr;
                    Cube(lx, 1.02f, lz, 1f, 0.05f, 0.9f, C(k % 2 == 0 ? "4f9a45" : "5fae52"), false, false, false);
                    Cube(lx + 0.25f, 1.03f, lz + 0.2f, 0.3f, 0.05f, 0.3f, C(""), false, false, false);
                    if (k % 3 == 0)
                    {
                        Cube(lx, 1.07f, lz, 0.5f, 0.18f, 0.5f, C(k % 2 == 0 ? "ffb8d8" : "ffffff"), false, false, false);
                        Cube(lx, 1.25f, lz, 0.22f, 0.12f, 0.22f, C(""), false, true, false);
                    }
                }
                // This scales the pond centre outward along its ray from the origin, to a distance
                // PondR + 2.4 beyond the centre. It divides by pond.magnitude, so pond centres
                // must lie off the origin.
                Vector2 em = pond * ((pond.magnitude + PondR + 2.4f) / pond.magnitude);
                Cube(em.x, baseY, em.y, 0.9f, 0.3f, 0.9f, C(""), sol, false, false);
                Cube(em.x, baseY + 0.3f, em.y, 0.35f, 1.1f, 0.35f, C("a39a88"), sol, false, false);
                Cube(em.x, baseY + 1.4f, em.y, 0.8f, 0.6f, 0.8f, C("9a9488"), sol, false, false);
                Cube(em.x, baseY + 1.5f, em.y, 0.5f, 0.4f, 0.5f, C("ffe2a8"), false, true, true);
                Cube(em.x, baseY + 2f, em.y, 1.1f, 0.25f, 1.1f, C(""), sol, false, false);
                Cube(em.x, baseY + 2.25f, em.y, 0.4f, 0.25f, 0.4f, C(""), sol, false, false);
                // The add happens under a lock on the list itself, so other code locking lampSpots
                // sees each add as a whole. The stored y, baseY + 1.7, is the middle of the
                // 0.4-high piece at baseY + 1.5.
                lock (lampSpots)
                {
                    lampSpots.Add(new Vector3(em.x, baseY + 1.7f, em.y));
                }
            }
            string[] wallC = { "efe6d2", "e6d6b8", "f2ece0", "d9c6a5" };
            string[] roofC = { "2f8a7a", "3d6fb5", "c0453c", "8a4fb0" };
            // Eight houses stand at radius 40, offset 22.5° from the axes. Each gets the negated,
            // normalized direction to its position, which points from the house back toward the
            // origin.
            for (int i = 0; i < 8; i++)
            {
                float an = (22.5f + 45f * i) * Mathf.Deg2Rad;
                float hx = Mathf.Cos(an) * 40f, hz = Mathf.Sin(an) * 40f;
                House(hx, baseY, hz, C(wallC[i % 4]), C(roofC[i % 4]), -new Vector2(hx, hz).normalized);
            }
            // The posts sit at radius 27.5, spaced 22.5° apart starting from 11.25°, with an orb
            // on each 3-high post.
            for (int i = 0; i < ElfSpotRuneOrb; i++)
            {
                float an = (11.25f + 22.5f * i) * Mathf.Deg2Rad;
                float px = Mathf.Cos(an) * 27.5f, pz = Mathf.Sin(an) * 27.5f;
                Cube(px, baseY, pz, 0.3f, 3.0f, 0.3f, C("3a3440"), sol, false, false);
                Cube(px, baseY + 3.0f, pz, 0.6f, 0.6f, 0.6f, C("a6e0ff"), false, true, false);
            }
            // The fence ring at radius 54 steps 2.4° per piece. Pieces within 4.5 of either axis
            // are skipped, so i = 0, 1 and 149 drop at 0° and similar gaps open at 90°, 180° and
            // 270°. Every fifth piece gets a cap on top.
            for (int i = 0; i < 150; i++)
            {
                float an = i / 150f * Mathf.PI * 2f;
                float cx = Mathf.Cos(an) * 54f, cz = Mathf.Sin(an) * 54f;
                if (Mathf.Abs(cx) < 4.5f || Mathf.Abs(cz) < 4.5f) continue;
                Cube(cx, baseY, cz, 1.6f, 1.1f, 1.6f, C(i % 2 == 0 ? "8a6a3a" : "b07b2e"), sol, false, false);
                if (i % 5 == 0) Cube(cx, baseY + 1.1f, cz, 0.5f, 0.3f, 0.5f, C("e0b04a"), false, false, false);
            }
            // For each axis direction, perp is its 90° rotation. The two gate pillars sit at 54
            // along the axis and ±4 to the side, inside the fence gap left by the ±4.5 skip.
            foreach (var g in new[] { new Vector2(1, 0), new Vector2(-1, 0), new Vector2(0, 1), new Vector2(0, -1) })
            {
                Vector2 perp = new Vector2(-g.y, g.x);
                for (int s = -1; s <= 1; s += 2)
                {
                    Vector2 pp = g * 54f + perp * 4f * s;
                    Cube(pp.x, baseY, pp.y, 1.2f, 4.0f, 1.2f, C("e8e4da"), sol, false, false);
                    Cube(pp.x, baseY + 4.0f, pp.y, 1.5f, 0.5f, 1.5f, C("ffe28a"), sol, false, false);
                }
            }
        }
    }
}
