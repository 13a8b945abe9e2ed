/*
 * Procedurally builds the rift effect's textures and keeps them in a static cache indexed by kind,
 * spreading the work over frames. RnBakeStep walks RnBakeOrder and sends each missing kind through
 * RnBake to one generator. A kind whose bake throws or returns null is flagged in rnTexBroken so
 * later calls skip it. Each generator fills a Color32 array from hash-based value noise, a
 * fixed-seed System.Random scatter or an analytic shape, then creates the texture with RnNewTex
 * and uploads it with RnFinish. The painting helpers below evaluate signed distances for one
 * sample point and composite outline, fill, shading and glow onto a caller's Color through RnOver.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        // Bakes pending rift textures in order, stopping once the frame's
        // time budget is spent. A texture that fails to bake is not retried.
        private static void RnBakeStep()
        {
            // The start time is read once, so the 0.004 s (4 ms) budget covers the whole loop. It
            // is checked only after a bake, so one slow texture can overrun it. The next call
            // resumes at the first kind that is still missing, because finished and flagged kinds
            // are skipped at no cost.
            float start = Time.realtimeSinceStartup;
            for (int i = 0; i < RnBakeOrder.Length; i++)
            {
                int kind = RnBakeOrder[i];
                if (rnTex[kind] != null || rnTexBroken[kind])
                {
                    continue;
                }
                try
                {
                    rnTex[kind] = RnBake(kind);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
                // A thrown exception skips the assignment and leaves the slot null, so a throwing
                // bake and a bake that returns null both end here and are flagged for good.
                if (rnTex[kind] == null)
                {
                    rnTexBroken[kind] = true;
                }
                if (Time.realtimeSinceStartup - start > 0.004f)
                {
                    break;
                }
            }
        }

        private static Texture2D RnBake(int kind)
        {
            // Kinds 0 to 7 map to fixed generators; every other value reaches RnBakeIcon with 8
            // subtracted, so kind 9 becomes icon 1.
            switch (kind)
            {
                case 0:
                    // The two nebula kinds differ only in seed and base period; period 4 packs
                    // twice as many noise cells across the same 128-pixel tile as period 2.
                    return RnBakeNebula(101, 4);
                case 1:
                    return RnBakeNebula(202, 2);
                case 2:
                    return RnBakeStars();
                case 3:
                    return RnBakeCracks();
                case 4:
                    return RnBakeSwirl();
                case 5:
                    return RnBakeVignette();
                case 6:
                    return RnBakeLine();
                case 7:
                    return RnBakeSpike();
                default:
                    return RnBakeIcon(kind - 8);
            }
        }

        private static Texture2D RnNewTex(string name, int w, int h, bool repeat)
        {
            // RGBA32 without mipmaps matches the Color32 arrays that the generators build; each
            // array must hold exactly w*h entries for SetPixels32.
            Texture2D tex = new Texture2D(w, h, TextureFormat.RGBA32, false) { name = name };
            // Repeat suits the textures whose generators wrap their indices modulo the size
            // (nebula, stars, cracks). Clamp keeps centred shapes from sampling the opposite edge
            // under bilinear filtering.
            tex.wrapMode = repeat ? TextureWrapMode.Repeat : TextureWrapMode.Clamp;
            tex.filterMode = FilterMode.Bilinear;
            // HideAndDontSave keeps the texture out of the hierarchy and out of saved scenes, and
            // stops unused-asset unloading from releasing it, so the cache alone owns its
            // lifetime.
            tex.hideFlags = HideFlags.HideAndDontSave;
            return tex;
        }

        private static Texture2D RnFinish(Texture2D t, Color32[] px)
        {
            t.SetPixels32(px);
            // No mipmap update; makeNoLongerReadable=true drops the CPU copy, so after this call
            // the pixels cannot be read or rewritten from script.
            t.Apply(false, true);
            return t;
        }

        private static float RnHash(int x, int y, int seed)
        {
            // The multiplications rely on int overflow wrapping in an unchecked context. The
            // unsigned shifts below mix the high bits down without sign extension.
            int h = x * 374761393 + y * 668265263 + seed * -2048144777;
            h = (h ^ (int)((uint)h >> 13)) * 1274126177;
            // Keeping the low 24 bits gives 0..16777215, which floats hold exactly; dividing by
            // 16777215 maps it onto [0, 1] inclusive.
            return (float)((h ^ (int)((uint)h >> 16)) & 0xFFFFFF) / 16777215f;
        }

        // Tileable value noise with smoothstep interpolation.
        private static float RnVNoise(float x, float y, int period, int seed)
        {
            int ix = Mathf.FloorToInt(x);
            int iy = Mathf.FloorToInt(y);
            float fx = x - ix;
            float fy = y - iy;
            // Smoothstep 3f²−2f³ flattens the blend at cell corners; fx = 0.25 becomes 0.15625.
            fx = fx * fx * (3f - 2f * fx);
            fy = fy * fy * (3f - 2f * fy);
            // The double modulo wraps negative cells to non-negative ones, so ix = −1 with period
            // 4 gives 3. x1 wraps cell period−1 back to cell 0, which makes the noise repeat every
            // period units.
            int x0 = (ix % period + period) % period;
            int y0 = (iy % period + period) % period;
            int x1 = (x0 + 1) % period;
            int y1 = (y0 + 1) % period;
            float h00 = RnHash(x0, y0, seed);
            float h10 = RnHash(x1, y0, seed);
            float h01 = RnHash(x0, y1, seed);
            float h11 = RnHash(x1, y1, seed);
            return Mathf.Lerp(Mathf.Lerp(h00, h10, fx), Mathf.Lerp(h01, h11, fx), fy);
        }

        private static float RnFbm(float u, float v, int basePeriod, int oct, int seed)
        {
            float sum = 0f;
            // Amplitude starts at 0.5 and halves while the period doubles. Dividing by the summed
            // amplitudes (0.875 for three octaves) keeps the result in [0, 1]. Each octave's
            // period is an integer multiple of basePeriod, so the sum tiles over the unit square
            // in u and v.
            float amp = 0.5f;
            float norm = 0f;
            int period = basePeriod;
            for (int i = 0; i < oct; i++)
            {
                // The seed is offset by 17 per octave so that octaves sample different hash
                // lattices.
                sum += amp * RnVNoise(u * period, v * period, period, seed + i * 17);
                norm += amp;
                amp *= 0.5f;
                period *= 2;
            }
            return sum / norm;
        }

        private static Texture2D RnBakeNebula(int seed, int per)
        {
            Color32[] px = new Color32[128 * 128];
            for (int y = 0; y < 128; y++)
            {
                for (int x = 0; x < 128; x++)
                {
                    float u = x / 128f;
                    float v = y / 128f;
                    // Both warp fields range over [−0.5, 0.5], so the lookup moves by at most
                    // ±0.225 (0.5 × 0.45). They are periodic on the unit square, so the warped
                    // nebula still tiles.
                    float warpX = RnFbm(u, v, 3, 3, seed + 5) - 0.5f;
                    float warpY = RnFbm(u, v, 3, 3, seed + 9) - 0.5f;
                    float n = RnFbm(u + warpX * 0.45f, v + warpY * 0.45f, per, 4, seed);
                    float alpha = RnSs(0.32f, 0.78f, n);
                    // alpha·√alpha is alpha^1.5: 0.5 becomes about 0.354, which thins the faint
                    // regions more than the dense ones.
                    alpha *= Mathf.Sqrt(alpha);
                    // Shade stays between 0.55 and 1.0 of white and follows a finer period-8 field
                    // sampled at a shifted position.
                    byte shade = (byte)(Mathf.Clamp01(0.55f + 0.45f * RnFbm(u + 0.3f, v, 8, 2, seed + 31)) * 255f);
                    px[y * 128 + x] = new Color32(shade, shade, shade, (byte)(Mathf.Clamp01(alpha) * 255f));
                }
            }
            return RnFinish(RnNewTex("RupturaNebula" + seed.ToString(), 128, 128, true), px);
        }

        private static Texture2D RnBakeStars()
        {
            float[] lum = new float[256 * 256];
            // The fixed seed makes every bake produce the same star field.
            System.Random rng = new System.Random(4242);
            for (int s = 0; s < 240; s++)
            {
                float sx = (float)rng.NextDouble() * 256f;
                float sy = (float)rng.NextDouble() * 256f;
                // Cubing a uniform value skews radii small, so most stars stay near 0.45 and a few
                // reach 2.15. The first 16 also get +0.6 and the flare below.
                float radius = 0.45f + Mathf.Pow((float)rng.NextDouble(), 3f) * 1.7f + (s < 16 ? 0.6f : 0f);
                float bright = 0.35f + 0.65f * (float)rng.NextDouble();
                // At three radii the falloff is exp(−9 × 1.6) ≈ 5.6e−7, so the extra pixel of
                // reach covers all of the visible glow.
                int reach = Mathf.CeilToInt(radius * 3f) + 1;
                int cx = (int)sx;
                int cy = (int)sy;
                for (int dy = -reach; dy <= reach; dy++)
                {
                    for (int dx = -reach; dx <= reach; dx++)
                    {
                        // Offsets run from each pixel centre (+0.5) to the star's exact sub-pixel
                        // position.
                        float ox = cx + dx + 0.5f - sx;
                        float oy = cy + dy + 0.5f - sy;
                        float value = bright * Mathf.Exp(-(ox * ox + oy * oy) / (radius * radius) * 1.6f);
                        // Both axes wrap modulo 256, so a star at an edge continues on the
                        // opposite side, which matches the Repeat wrap mode.
                        int idx = ((cy + dy) % 256 + 256) % 256 * 256 + ((cx + dx) % 256 + 256) % 256;
                        // Taking the maximum instead of summing lets overlapping stars keep the
                        // brighter value. Because bright ≤ 1, lum never exceeds 1.
                        if (value > lum[idx])
                        {
                            lum[idx] = value;
                        }
                    }
                }
                // The first stars get a cross-shaped flare.
                if (s < 16)
                {
                    for (int r = -8; r <= 8; r++)
                    {
                        // Quadratic falloff along each arm: r = 0 gives 0.7·bright and r = ±8
                        // gives 0.7·bright/81.
                        float flare = bright * 0.7f * Mathf.Pow(1f - Mathf.Abs(r) / 9f, 2f);
                        int idx = (cy % 256 + 256) % 256 * 256 + ((cx + r) % 256 + 256) % 256;
                        if (flare > lum[idx])
                        {
                            lum[idx] = flare;
                        }
                        idx = ((cy + r) % 256 + 256) % 256 * 256 + (cx % 256 + 256) % 256;
                        if (flare > lum[idx])
                        {
                            lum[idx] = flare;
                        }
                    }
                }
            }
            Color32[] px = new Color32[256 * 256];
            for (int i = 0; i < px.Length; i++)
            {
                // The colour is a constant near-white, so the star field lives entirely in alpha.
                px[i] = new Color32(255, 246, 255, (byte)(Mathf.Clamp01(lum[i]) * 255f));
            }
            return RnFinish(RnNewTex("RupturaStars", 256, 256, true), px);
        }

        /// <summary>
        /// Stamps one point with max-combining and toroidal wrap over an S×S grid. core gets a disc
        /// of radius tk with a one-pixel soft edge: tk = 1.3 at dist 1.0 gives 1.3+0.5−1.0 = 0.8.
        /// glow gets a quadratic falloff that is 0.55 at the centre and 0 at 4.5 pixels. Both are
        /// limited to the ±4.5-pixel box; RnBakeCracks passes widths no larger than 1.3.
        /// </summary>
        private static void RnStamp(float[] core, float[] glow, int S, float x, float y, float tk)
        {
            int minX = Mathf.FloorToInt(x - 4.5f);
            int maxX = Mathf.CeilToInt(x + 4.5f);
            int minY = Mathf.FloorToInt(y - 4.5f);
            int maxY = Mathf.CeilToInt(y + 4.5f);
            for (int py = minY; py <= maxY; py++)
            {
                for (int px = minX; px <= maxX; px++)
                {
                    float dx = px + 0.5f - x;
                    float dy = py + 0.5f - y;
                    float dist = Mathf.Sqrt(dx * dx + dy * dy);
                    int idx = (py % S + S) % S * S + (px % S + S) % S;
                    float coreValue = Mathf.Clamp01(tk + 0.5f - dist);
                    if (coreValue > core[idx])
                    {
                        core[idx] = coreValue;
                    }
                    float glowValue = dist < 4.5f ? (1f - dist / 4.5f) * (1f - dist / 4.5f) * 0.55f : 0f;
                    if (glowValue > glow[idx])
                    {
                        glow[idx] = glowValue;
                    }
                }
            }
        }

        private static Texture2D RnBakeCracks()
        {
            float[] core = new float[256 * 256];
            float[] glow = new float[256 * 256];
            System.Random rng = new System.Random(9137);
            // Each branch: x, y, heading, remaining steps.
            List<Vector4> branches = new List<Vector4>();
            List<float> thickness = new List<float>();
            for (int i = 0; i < 9; i++)
            {
                // Nine roots start at random positions with headings in [0, 2π) and 40 to 79
                // steps, since Next(40) returns 0..39.
                branches.Add(new Vector4((float)rng.NextDouble() * 256f, (float)rng.NextDouble() * 256f, (float)rng.NextDouble() * 6.283f, (float)(40 + rng.Next(40))));
                thickness.Add(1.3f);
            }
            int processed = 0;
            // Branches come off the end of the list (LIFO). thickness is a parallel list and must
            // be pushed and popped in step with branches. The counter stops after 400 branches,
            // and the 60-entry cap on pending forks also bounds the work.
            while (branches.Count > 0 && processed++ < 400)
            {
                Vector4 branch = branches[branches.Count - 1];
                float width = thickness[thickness.Count - 1];
                branches.RemoveAt(branches.Count - 1);
                thickness.RemoveAt(thickness.Count - 1);
                float x = branch.x;
                float y = branch.y;
                float heading = branch.z;
                int steps = (int)branch.w;
                for (int step = 0; step < steps; step++)
                {
                    // Heading does a random walk of up to ±0.4 rad per step, and each step
                    // advances 2.2 pixels.
                    heading += ((float)rng.NextDouble() - 0.5f) * 0.8f;
                    x += Mathf.Cos(heading) * 2.2f;
                    y += Mathf.Sin(heading) * 2.2f;
                    // Width tapers linearly toward 40% at the branch end: step 0 gives the full
                    // width and the last step about 0.4 of it.
                    float tk = width * (1f - 0.6f * step / steps);
                    RnStamp(core, glow, 256, x, y, tk);
                    if (rng.NextDouble() < 0.07 && branches.Count < 60)
                    {
                        // A fork turns ±0.9 rad and gets 60% of the remaining steps and 75% of the
                        // current thickness. Forking at step 10 of 50 gives (50−10)·0.6 = 24
                        // steps; the float is truncated when it is cast back to int.
                        branches.Add(new Vector4(x, y, heading + (rng.NextDouble() < 0.5 ? 0.9f : -0.9f), (steps - step) * 0.6f));
                        thickness.Add(tk * 0.75f);
                    }
                }
            }
            Color32[] px = new Color32[256 * 256];
            for (int i = 0; i < px.Length; i++)
            {
                float c = core[i];
                // Alpha is the stronger of core and glow. Shade runs from 0.45 where only glow is
                // present to 1.0 where the core dominates. The 0.001 guard avoids dividing by zero
                // in empty pixels.
                float a = Mathf.Max(c, glow[i]);
                byte shade = (byte)(255f * Mathf.Lerp(0.45f, 1f, a > 0.001f ? c / a : 0f));
                px[i] = new Color32(shade, shade, shade, (byte)(Mathf.Clamp01(a) * 255f));
            }
            return RnFinish(RnNewTex("RupturaCracks", 256, 256, true), px);
        }

        private static Texture2D RnBakeSwirl()
        {
            Color32[] px = new Color32[128 * 128];
            for (int y = 0; y < 128; y++)
            {
                for (int x = 0; x < 128; x++)
                {
                    // Pixel centres map onto [−1, 1] in both axes, so r is the distance from the
                    // texture's centre.
                    float u = (x + 0.5f) / 128f * 2f - 1f;
                    float v = (y + 0.5f) / 128f * 2f - 1f;
                    float r = Mathf.Sqrt(u * u + v * v);
                    // The factor 3 on the angle gives three arms; −8.5r twists them as the radius
                    // grows, and the inner sine adds a radial wobble. The power of 2.4 then
                    // narrows the bright part of each arm.
                    float arms = 0.5f + 0.5f * Mathf.Sin(3f * Mathf.Atan2(v, u) - 8.5f * r + 0.6f * Mathf.Sin(5f * r));
                    arms = Mathf.Pow(arms, 2.4f);
                    // Period-4 noise scales arm strength between 0.55 and 1.25 times.
                    float noise = RnFbm(x / 128f, y / 128f, 4, 3, 71);
                    float falloff = Mathf.Pow(Mathf.Clamp01(1f - r), 1.5f);
                    // The alpha sums three layers: noisy arms, a faint 0.1·falloff disc, and a
                    // central core worth 0.35 at r = 0.
                    float alpha = Mathf.Clamp01(arms * falloff * RnSs(0.02f, 0.25f, r) * (0.55f + 0.7f * noise) + falloff * 0.1f + Mathf.Exp(-r * r * 30f) * 0.35f);
                    // The core exponential is still above zero at the corners, so pixels outside
                    // the unit circle are forced to full transparency.
                    if (r >= 1f)
                    {
                        alpha = 0f;
                    }
                    byte shade = (byte)(255f * (0.7f + 0.3f * arms));
                    px[y * 128 + x] = new Color32(shade, shade, shade, (byte)(alpha * 255f));
                }
            }
            return RnFinish(RnNewTex("RupturaSwirl", 128, 128, false), px);
        }

        private static Texture2D RnBakeVignette()
        {
            Color32[] px = new Color32[64 * 64];
            for (int y = 0; y < 64; y++)
            {
                for (int x = 0; x < 64; x++)
                {
                    float u = (x + 0.5f) / 64f * 2f - 1f;
                    float v = (y + 0.5f) / 64f * 2f - 1f;
                    // Darkening begins at |u| = 0.5 and |v| = 0.4; the ramp lengths 0.5 and 0.6
                    // bring each to 1 at the border. u = 0.75, v = 0 gives edgeX = 0.5.
                    float edgeX = Mathf.Max(0f, Mathf.Abs(u) - 0.5f) / 0.5f;
                    float edgeY = Mathf.Max(0f, Mathf.Abs(v) - 0.4f) / 0.6f;
                    // The two edge ramps combine as a length, so corners darken first; black alpha
                    // peaks at 0.95 of 255.
                    float alpha = RnSs(0f, 1f, Mathf.Sqrt(edgeX * edgeX + edgeY * edgeY)) * 0.95f;
                    px[y * 64 + x] = new Color32(0, 0, 0, (byte)(alpha * 255f));
                }
            }
            return RnFinish(RnNewTex("RupturaVignette", 64, 64, false), px);
        }

        private static Texture2D RnBakeLine()
        {
            Color32[] px = new Color32[4 * 32];
            for (int y = 0; y < 32; y++)
            {
                float v = (y + 0.5f) / 32f * 2f - 1f;
                // Gaussian profile across the 32 rows: the centre rows get about 255 and the outer
                // rows (v ≈ ±0.97) about 4. All four columns are identical.
                byte alpha = (byte)(255f * Mathf.Exp(-v * v * 4.2f));
                for (int x = 0; x < 4; x++)
                {
                    px[y * 4 + x] = new Color32(255, 255, 255, alpha);
                }
            }
            return RnFinish(RnNewTex("RupturaLine", 4, 32, false), px);
        }

        private static Texture2D RnBakeSpike()
        {
            Color32[] px = new Color32[32 * 64];
            for (int y = 0; y < 64; y++)
            {
                for (int x = 0; x < 32; x++)
                {
                    float u = (x + 0.5f) / 32f * 2f - 1f;
                    float v = (y + 0.5f) / 64f;
                    // The half-width is 0.95·(1−v)^1.25 in u units. One pixel is 1/16 of u, so
                    // multiplying by 32 × 0.5 = 16 gives a one-pixel anti-aliased edge. The second
                    // factor fades the base in over the first 6% of the height.
                    float alpha = Mathf.Clamp01((Mathf.Pow(1f - v, 1.25f) * 0.95f - Mathf.Abs(u)) * 32f * 0.5f + 0.5f) * Mathf.Clamp01(v / 0.06f);
                    // The left half is lifted by 0.1 and the right lowered by 0.04, with
                    // brightness rising toward v = 1.
                    byte shade = (byte)(Mathf.Clamp01(0.55f + 0.4f * v + (u < 0f ? 0.1f : -0.04f)) * 255f);
                    px[y * 32 + x] = new Color32(shade, shade, shade, (byte)(alpha * 255f));
                }
            }
            return RnFinish(RnNewTex("RupturaSpike", 32, 64, false), px);
        }

        private static Vector2 RnV(float x, float y)
        {
            return new Vector2(x, y);
        }

        private static Vector2[] RnMirror(Vector2[] a)
        {
            Vector2[] mirrored = new Vector2[a.Length];
            for (int i = 0; i < a.Length; i++)
            {
                // Only x is negated and the vertex order is kept, which reverses the winding of
                // the polygon.
                mirrored[i] = new Vector2(-a[i].x, a[i].y);
            }
            return mirrored;
        }

        private static Color RnMul(Color c, float k)
        {
            // The result's alpha is always 1, whatever the input's alpha.
            return new Color(c.r * k, c.g * k, c.b * k, 1f);
        }

        // Anti-aliased coverage of a signed distance for a pixel width.
        private static float RnCov(float sd, float pw)
        {
            // Coverage is linear across one pixel width pw: sd = 0 gives 0.5, sd ≤ −pw/2 gives
            // full cover, and sd ≥ pw/2 gives none.
            return Mathf.Clamp01(0.5f - sd / pw);
        }

        private static void RnOver(ref Color o, Color c, float a)
        {
            // Straight-alpha "over": the new alpha is a + o.a(1−a), and the colours are weighted
            // by each layer's contribution. Over a transparent o the result is simply c at alpha
            // a. Past the early return, total is at least a > 0.0005, so the division is safe.
            a *= c.a;
            if (a <= 0.0005f)
            {
                return;
            }
            float below = o.a * (1f - a);
            float total = a + below;
            o.r = (c.r * a + o.r * below) / total;
            o.g = (c.g * a + o.g * below) / total;
            o.b = (c.b * a + o.b * below) / total;
            o.a = total;
        }

        private static float RnSdSeg(Vector2 p, Vector2 a, Vector2 b)
        {
            Vector2 pa = p - a;
            Vector2 ba = b - a;
            // Projects p onto the segment, with t clamped to [0, 1]. The 1e−6 floor keeps a
            // zero-length segment from dividing by zero, and that segment then measures the
            // distance to a.
            float t = Mathf.Clamp01(Vector2.Dot(pa, ba) / Mathf.Max(1e-06f, Vector2.Dot(ba, ba)));
            return (pa - ba * t).magnitude;
        }

        private static float RnSdPoly(Vector2 p, Vector2[] v)
        {
            // Squared distances are compared and a single square root is taken at the end. The
            // sign flips for each edge that straddles p's row (c1, c2) with p on one side of it
            // (c3), so the result is negative inside and positive outside. v must hold at least
            // one vertex.
            float dist = Vector2.Dot(p - v[0], p - v[0]);
            float sign = 1f;
            for (int i = 0, j = v.Length - 1; i < v.Length; i++)
            {
                Vector2 edge = v[j] - v[i];
                Vector2 w = p - v[i];
                Vector2 b = w - edge * Mathf.Clamp01(Vector2.Dot(w, edge) / Vector2.Dot(edge, edge));
                dist = Mathf.Min(dist, Vector2.Dot(b, b));
                bool c1 = p.y >= v[i].y;
                bool c2 = p.y < v[j].y;
                bool c3 = edge.x * w.y > edge.y * w.x;
                if ((c1 && c2 && c3) || (!c1 && !c2 && !c3))
                {
                    sign = -sign;
                }
                j = i;
            }
            return sign * Mathf.Sqrt(dist);
        }

        private static float RnSdHeart(Vector2 p)
        {
            p.x = Mathf.Abs(p.x);
            if (p.y + p.x > 1f)
            {
                // Above the line x+y = 1 the distance is to a lobe circle centred at (0.25, 0.75)
                // with radius √2/4 ≈ 0.35355, which passes through (0, 1) and (0.5, 0.5).
                return (p - RnV(0.25f, 0.75f)).magnitude - 0.35355f;
            }
            // Below that line the distance is the nearer of the point (0, 1) and the clamped
            // projection onto the diagonal y = x. The sign of x−y makes it negative where x < y.
            float top = (p - RnV(0f, 1f)).sqrMagnitude;
            float m = 0.5f * Mathf.Max(p.x + p.y, 0f);
            float diag = (p - new Vector2(m, m)).sqrMagnitude;
            return Mathf.Sqrt(Mathf.Min(top, diag)) * Mathf.Sign(p.x - p.y);
        }

        private static float RnLinesDist(Vector2 q, Vector2[][] lines)
        {
            // 9 is far beyond the 0.09 glow reach, so a null list paints no glow line. Each line
            // is a polyline of consecutive points, and a single-point line adds nothing.
            float best = 9f;
            if (lines == null)
            {
                return best;
            }
            for (int i = 0; i < lines.Length; i++)
            {
                Vector2[] line = lines[i];
                for (int j = 0; j + 1 < line.Length; j++)
                {
                    best = Mathf.Min(best, RnSdSeg(q, line[j], line[j + 1]));
                }
            }
            return best;
        }

        private static void RnPaintGlowLine(ref Color o, float d, float pw, Color glowC, Color hotC, float mask)
        {
            // Within 0.09 of a line, a quadratic glow of up to 0.55 goes down first, then a hot
            // core whose coverage is 0.5 at d = 0.013. mask scales both, so a fill coverage passed
            // in keeps the glow inside the shape.
            if (mask <= 0f || d > 0.09f)
            {
                return;
            }
            float g = 1f - d / 0.09f;
            RnOver(ref o, glowC, g * g * 0.55f * mask);
            RnOver(ref o, hotC, RnCov(d - 0.013f, pw) * mask);
        }

        private static Color RnCrystalShade(Vector2 q, float sd, Color deep, Color light)
        {
            float ax = Mathf.Abs(q.x);
            // Shading starts at 0.42, rises with y, and is lit from the left (+0.2 left, −0.05
            // right). The bands above and below the V-shaped facets shift it by +0.12 and −0.16,
            // the exponential adds a centre ridge, and the last term depends on the depth inside
            // the outline.
            float t = 0.42f + 0.2f * q.y + (q.x < 0f ? 0.2f : -0.05f);
            if (q.y > 0.22f + 0.4f * ax)
            {
                t += 0.12f;
            }
            if (q.y < -0.36f - 0.41f * ax)
            {
                t -= 0.16f;
            }
            t += Mathf.Exp(-q.x * q.x * 600f) * 0.22f;
            t -= RnSs(-0.14f, 0f, sd) * 0.28f;
            Color c = Color.Lerp(deep, light, Mathf.Clamp01(t));
            c.a = 1f;
            return c;
        }

        private static void RnPaintCrystal(ref Color o, Vector2 p, float pw, float sx, float sy, float oy, Color deep, Color light, Color ol, Vector2[][] cr1, Vector2[][] cr2, Color cg, Color ch)
        {
            // The point is normalised by sx, sy and oy; scaling sd back by min(sx, sy) gives pixel
            // units exactly only when sx equals sy.
            Vector2 q = new Vector2(p.x / sx, (p.y - oy) / sy);
            float sd = RnSdPoly(q, RnCrys) * Mathf.Min(sx, sy);
            // Beyond 0.1 outside the outline nothing is drawn, since neither the 0.045 rim nor the
            // fill can reach that far.
            if (sd > 0.1f)
            {
                return;
            }
            // The outline is an outward offset of 0.045 drawn before the fill, so only a rim of
            // that width stays visible.
            RnOver(ref o, ol, RnCov(sd - 0.045f, pw));
            float cover = RnCov(sd, pw);
            if (cover <= 0f)
            {
                return;
            }
            Color c = RnCrystalShade(q, sd, deep, light);
            // Two V-shaped facet lines, one upper and one lower, darken the fill toward 0.6·deep.
            float facet = Mathf.Min(
                Mathf.Min(RnSdSeg(q, RnV(-0.4f, 0.38f), RnV(0f, 0.22f)), RnSdSeg(q, RnV(0f, 0.22f), RnV(0.4f, 0.38f))),
                Mathf.Min(RnSdSeg(q, RnV(-0.34f, -0.5f), RnV(0f, -0.36f)), RnSdSeg(q, RnV(0f, -0.36f), RnV(0.34f, -0.5f))));
            c = Color.Lerp(c, RnMul(deep, 0.6f), RnCov(facet - 0.008f, pw) * 0.5f);
            c.a = 1f;
            RnOver(ref o, c, cover);
            // The crack glow is masked by the fill cover, so it never spills past the crystal's
            // edge.
            RnPaintGlowLine(ref o, Mathf.Min(RnLinesDist(q, cr1), RnLinesDist(q, cr2)), pw, cg, ch, cover);
        }

        private static void RnPaintShard(ref Color o, Vector2 p, float pw, Vector2[] poly, Color deep, Color light, Color ol)
        {
            float sd = RnSdPoly(p, poly);
            if (sd > 0.1f)
            {
                return;
            }
            // Same layering as the crystal: a rim dilated by 0.04, then the fill, with no crack
            // glow.
            RnOver(ref o, ol, RnCov(sd - 0.04f, pw));
            float cover = RnCov(sd, pw);
            if (cover <= 0f)
            {
                return;
            }
            // Lit from the upper left, with an sd-dependent term adjusting brightness near and
            // just inside the edge.
            float t = 0.3f + 0.25f * p.y + (p.x < 0f ? 0.08f : -0.06f) - RnSs(-0.1f, 0f, sd) * 0.25f + 0.18f * RnSs(-0.03f, -0.09f, sd);
            Color c = Color.Lerp(RnMul(deep, 0.8f), light, Mathf.Clamp01(t));
            c.a = 1f;
            RnOver(ref o, c, cover);
        }

        private static void RnPaintHorn(ref Color o, Vector2 p, float pw, Vector2[] poly, Color deep, Color light, Color crack, Color ol)
        {
            float sd = RnSdPoly(p, poly);
            if (sd > 0.1f)
            {
                return;
            }
            RnOver(ref o, ol, RnCov(sd - 0.04f, pw));
            float cover = RnCov(sd, pw);
            if (cover <= 0f)
            {
                return;
            }
            // tip runs from 0 at |x| = 0.24 to 1 at |x| = 0.8; the sine on |p| adds growth rings.
            float tip = Mathf.Clamp01((Mathf.Abs(p.x) - 0.24f) / 0.56f);
            float t = 0.25f + 0.35f * (1f - tip) + 0.12f * Mathf.Sin(p.magnitude * 46f) - RnSs(-0.1f, 0f, sd) * 0.2f;
            Color c = Color.Lerp(RnMul(deep, 0.7f), Color.Lerp(light, new Color(0.9f, 0.85f, 0.8f), 0.3f), Mathf.Clamp01(t));
            // Toward the tip the colour blends up to 80% of the way to crack.
            c = Color.Lerp(c, crack, RnSs(0.6f, 1f, tip) * 0.8f);
            c.a = 1f;
            RnOver(ref o, c, cover);
        }

        private static void RnPaintEye(ref Color o, Vector2 p, float pw, Vector2 c, float s, Color crack, Color node, Color ol)
        {
            Vector2 q = (p - c) / s;
            // The almond is the intersection (Max) of two circles of radius 0.36 offset ±0.24
            // vertically. They meet at x = ±√(0.36²−0.24²) ≈ ±0.27, which is the 0.27 used for the
            // white's tint below.
            float sd = Mathf.Max((q - RnV(0f, -0.24f)).magnitude - 0.36f, (q - RnV(0f, 0.24f)).magnitude - 0.36f) * s;
            if (sd > 0.08f)
            {
                return;
            }
            float halo = Mathf.Clamp01(1f - sd / 0.08f);
            // The halo goes down first so that the outline and eye paint over it.
            RnOver(ref o, crack, 0.5f * halo * halo);
            RnOver(ref o, ol, RnCov(sd - 0.03f * s, pw));
            float cover = RnCov(sd, pw);
            if (cover <= 0f)
            {
                return;
            }
            Color white = Color.Lerp(Color.white, crack, 0.35f + 0.4f * Mathf.Clamp01(Mathf.Abs(q.x) / 0.27f));
            white.a = 1f;
            RnOver(ref o, white, cover);
            float r = q.magnitude;
            // The iris has radius 0.11 and darkens toward 0.35·node at its edge.
            Color iris = Color.Lerp(node, RnMul(node, 0.35f), Mathf.Clamp01(r / 0.11f));
            iris.a = 1f;
            RnOver(ref o, iris, RnCov((r - 0.11f) * s, pw) * cover);
            // The pupil is a vertical ellipse of 0.03 × 0.1; its distance is approximated by
            // rescaling with the minor axis.
            float pupil = (new Vector2(q.x / 0.03f, q.y / 0.1f).magnitude - 1f) * 0.03f * s;
            RnOver(ref o, new Color(0.02f, 0f, 0.03f, 1f), RnCov(pupil, pw) * cover);
            // A small catch-light of radius 0.022 sits up and to the left of centre.
            RnOver(ref o, new Color(1f, 1f, 1f, 0.9f), RnCov(((q - RnV(-0.04f, 0.045f)).magnitude - 0.022f) * s, pw) * cover);
        }

        private static void RnPaintSkull(ref Color o, Vector2 p, float pw, Color deep, Color light, Color crack, Color hot, Color ol)
        {
            // The skull is the union (Min) of a cranium circle at (0, 0.18) with radius 0.43 and
            // the RnJaw polygon.
            float sd = Mathf.Min((p - RnV(0f, 0.18f)).magnitude - 0.43f, RnSdPoly(p, RnJaw));
            if (sd > 0.1f)
            {
                return;
            }
            RnOver(ref o, ol, RnCov(sd - 0.045f, pw));
            float cover = RnCov(sd, pw);
            if (cover <= 0f)
            {
                return;
            }
            float t = 0.46f + 0.24f * p.y + (p.x < 0f ? 0.16f : -0.04f) + Mathf.Exp(-p.x * p.x * 500f) * 0.12f - RnSs(-0.14f, 0f, sd) * 0.3f;
            Color c = Color.Lerp(deep, light, Mathf.Clamp01(t));
            float cheek = Mathf.Min(RnSdSeg(p, RnV(-0.4f, -0.02f), RnV(-0.2f, -0.1f)), RnSdSeg(p, RnV(0.4f, -0.02f), RnV(0.2f, -0.1f)));
            c = Color.Lerp(c, RnMul(deep, 0.6f), RnCov(cheek - 0.01f, pw) * 0.6f);
            // The teeth are one horizontal line at y = −0.44 plus five vertical lines at x = −0.15
            // to 0.15, spaced 0.075 apart.
            float teeth = RnSdSeg(p, RnV(-0.2f, -0.44f), RnV(0.2f, -0.44f));
            for (int i = -2; i <= 2; i++)
            {
                teeth = Mathf.Min(teeth, RnSdSeg(p, RnV(i * 0.075f, -0.36f), RnV(i * 0.075f, -0.52f)));
            }
            c = Color.Lerp(c, RnMul(deep, 0.35f), RnCov(teeth - 0.01f, pw) * 0.85f);
            c.a = 1f;
            RnOver(ref o, c, cover);
            RnPaintGlowLine(ref o, RnLinesDist(p, RnCrackSkull), pw, crack, hot, cover);
            // side takes only −1 and 1: an elliptical socket 0.13 × 0.105 at x = ±0.17, then a
            // glow within 0.12, then a hot dot of radius 0.035.
            for (int side = -1; side <= 1; side += 2)
            {
                Vector2 e = p - RnV(side * 0.17f, 0.1f);
                float socket = (new Vector2(e.x / 0.13f, e.y / 0.105f).magnitude - 1f) * 0.105f;
                RnOver(ref o, new Color(0.02f, 0f, 0.03f, 1f), RnCov(socket, pw) * cover);
                float glow = Mathf.Clamp01(1f - e.magnitude / 0.12f);
                RnOver(ref o, crack, glow * glow * 0.9f * cover);
                RnOver(ref o, hot, RnCov(e.magnitude - 0.035f, pw) * cover);
            }
            // The nose polygon is painted last, so it stays dark over the fill and the cracks.
            RnOver(ref o, new Color(0.03f, 0f, 0.04f, 1f), RnCov(RnSdPoly(p, RnNose), pw) * cover);
        }

        private static void RnPaintCrown(ref Color o, Vector2 p, float pw, Vector2 off, float s, Color gem, Color ol)
        {
            Vector2 q = (p - off) / s;
            float sd = RnSdPoly(q, RnCrown) * s;
            if (sd > 0.1f)
            {
                return;
            }
            RnOver(ref o, ol, RnCov(sd - 0.04f, pw));
            float cover = RnCov(sd, pw);
            if (cover <= 0f)
            {
                return;
            }
            // Gold shading brightens upward and toward the left; the band below q.y = 0.47 is
            // pulled 25% toward a darker brown.
            float t = 0.45f + 0.5f * (q.y - 0.3f) + (q.x < 0f ? 0.15f : -0.05f) - RnSs(-0.08f, 0f, sd) * 0.3f;
            Color c = Color.Lerp(new Color(0.36f, 0.2f, 0.06f), new Color(1f, 0.86f, 0.48f), Mathf.Clamp01(t));
            if (q.y < 0.47f)
            {
                c = Color.Lerp(c, new Color(0.55f, 0.3f, 0.1f), 0.25f);
            }
            // A thin dark line is drawn along q.y = 0.47 where the band meets the points.
            c = Color.Lerp(c, new Color(0.2f, 0.1f, 0.04f), RnCov(Mathf.Abs(q.y - 0.47f) * s - 0.008f, pw) * 0.7f);
            c.a = 1f;
            RnOver(ref o, c, cover);
            for (int i = -1; i <= 1; i++)
            {
                // Three gems at x = −0.25, 0 and 0.25: the centre one has radius 0.06 and the
                // sides 0.04. Each gets a highlight at 30% of its radius, offset up and left.
                Vector2 center = RnV(i * 0.25f, 0.385f);
                float radius = i == 0 ? 0.06f : 0.04f;
                RnOver(ref o, gem, RnCov(((q - center).magnitude - radius) * s, pw) * cover);
                RnOver(ref o, new Color(1f, 1f, 1f, 0.85f), RnCov(((q - center - RnV(-radius * 0.35f, radius * 0.35f)).magnitude - radius * 0.3f) * s, pw) * cover);
            }
        }

        // Vein segments (x0, y0, x1, y1) radiating from the heart's centre.
        private static List<Vector4> RnHeartVeins()
        {
            List<Vector4> veins = new List<Vector4>();
            // The fixed seed makes every call return the same layout.
            System.Random rng = new System.Random(505);
            for (int v = 0; v < 8; v++)
            {
                // Eight evenly spaced 45° directions, each jittered by up to 0.4 rad, start 0.12
                // from (0, 0.02).
                float angle = v * 3.1415927f * 2f / 8f + (float)rng.NextDouble() * 0.4f;
                Vector2 from = new Vector2(0f, 0.02f) + new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * 0.12f;
                for (int step = 0; step < 6; step++)
                {
                    // Each vein takes six 0.085-long steps that turn by up to ±0.45 rad.
                    angle += ((float)rng.NextDouble() - 0.5f) * 0.9f;
                    Vector2 to = from + new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * 0.085f;
                    veins.Add(new Vector4(from.x, from.y, to.x, to.y));
                    // At the third step there is a 70% chance of a two-segment side branch of 0.07
                    // per segment. That caps the list at 8 × (6+2) = 64 segments.
                    if (step == 2 && rng.NextDouble() < 0.7)
                    {
                        float branchAngle = angle + (rng.NextDouble() < 0.5 ? 0.8f : -0.8f);
                        Vector2 branchFrom = to;
                        for (int b = 0; b < 2; b++)
                        {
                            Vector2 branchTo = branchFrom + new Vector2(Mathf.Cos(branchAngle), Mathf.Sin(branchAngle)) * 0.07f;
                            veins.Add(new Vector4(branchFrom.x, branchFrom.y, branchTo.x, branchTo.y));
                            branchFrom = branchTo;
                            branchAngle += ((float)rng.NextDouble() - 0.5f) * 0.8f;
                        }
                    }
                    from = to;
                }
            }
            return veins;
        }
    }
}
