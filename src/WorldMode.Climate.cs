/*
 * Drives the player's local climate and the character wardrobe screen. UpdateClimate recomputes a
 * target temperature and the cold, swamp, sand and heat nearness values every 0.4 seconds, then
 * eases the shown temperature and the background's regional tints toward them each frame and
 * spawns breath puffs when it is cold. DrawTemperature reads that eased value for the HUD
 * thermometer and the screen-edge frost overlay, whose texture FrostTex builds once and caches.
 * RefreshCollLooks, CollWorn and CollHeader build per-kind lists of owned cosmetic indices, read
 * the worn piece of a look and lay out section headers.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex {
    public partial class WorldMode : MonoBehaviour {
        /// <summary>
        /// Example: if ZoneTemp gives 20 and coldNear is 0.5 outside ice, the cold pull is Lerp(20,
        /// -6, 0.4) = 9.6. Night, rain and heat wave then shift that value, and a dungeon overrides
        /// the result.
        /// </summary>
        private void UpdateClimate(Vector3 pp) {
            var bg = Background.I;
            climateTimer -= Time.deltaTime;
            if (climateTimer <= 0f) {
                climateTimer = .4f;
                // In the sky, in a dungeon or with no generator, every nearness value is forced to
                // 0, so no regional tint or zone blending applies.
                bool spot = !inSky && !inDungeon && gen != null;
                coldNear = spot ? Nearness(pp, Zone.Ice) : 0f;
                swampNear = spot && ZoneHere(pp) == Zone.Swamp ? 1f : 0f;
                sandNear = spot ? Nearness(pp, Zone.Desert) : 0f;
                heatNear = spot ? Mathf.Max(sandNear, Nearness(pp, Zone.Volcano)) : 0f;
                var zone = ZoneHere(pp);
                float t = ZoneTemp(zone);
                if (zone != Zone.Ice) t = Mathf.Lerp(t, -6f, coldNear * .8f);
                switch (zone) {
                    case Zone.Desert: break;
                    case Zone.Volcano: break;
                    // Desert and volcano keep their own zone temperature; every other zone is
                    // pulled up to 50% of the way toward 32 by nearby heat.
                    default: t = Mathf.Lerp(t, 32f, heatNear * .5f); break;
                }
                float fall = bg != null ? bg.Night : 0f;
                // Night cooling scales with bg.Night and is about three times as strong in desert
                // (22 against 7), giving cold desert nights.
                t -= fall * (zone == Zone.Desert ? 22f : 7f);
                if (bg != null && bg.IsRaining && !inSky) t -= 3f;
                if (HeatWave) t += 7f * Mathf.Clamp01(heatNear);
                // A dungeon ignores all of the above and sits at a fixed 13.
                if (inDungeon) t = 13f;
                temperature = t;
            }
            // The shown value chases the target at 2.5 degrees per second, so the HUD, breath and
            // frost change gradually rather than jumping every 0.4 s tick.
            tempShown = Mathf.MoveTowards(tempShown, temperature, Time.deltaTime * 2.5f);
            UpdateDesertWeather(pp);
            if (bg != null) {
                // Regional tints fade in and out slowly, at 0.3 and 0.25 units per second.
                bg.regionCold = Mathf.MoveTowards(bg.regionCold, coldNear, Time.deltaTime * .3f);
                bg.regionSwamp = Mathf.MoveTowards(bg.regionSwamp, swampNear, Time.deltaTime * .25f);
            }
            // Breath appears whenever the eased temperature is below 3, one degree above the point
            // where frost begins to fade in.
            if (player != null && tempShown < 3f && player.model != null) {
                breathTimer -= Time.deltaTime;
                if (breathTimer <= 0f) {
                    breathTimer = Random.Range(1.6f, 2.4f);
                    Vector3 mouth = player.model.head != null ? player.model.head.position + Vector3.up * .2f
                        : pp + Vector3.up * 1.6f;
                    // A near-zero facing vector would normalize badly, so world forward is used
                    // instead.
                    Vector3 fwd = player.facing.sqrMagnitude > .01f ? player.facing.normalized : Vector3.forward;
                    // Each puff is five faint white motes that fade to transparent, emitted
                    // forward and slightly upward from just in front of the mouth, inside the
                    // NetSync.Local scope.
                    using (NetSync.Local())
                        for (int i = 0; i < 5; i++)
                            Fx.Mote(mouth + fwd * .35f + Random.insideUnitSphere * .05f,
                                fwd * Random.Range(.5f, .9f) + Vector3.up * .25f, new Color(1f, 1f, 1f, .55f), new Color(1f, 1f, 1f, 0f), Random.Range(.08f, .14f), Random.Range(.6f, .9f), 0f);
                }
            }
        }
        private void DrawTemperature(Rect clock) {
            if (inDungeon) { return; }
            int c = Mathf.RoundToInt(tempShown);
            // Colour bands: 0 and below is icy blue, 32 and above is orange, anything between is
            // near-white.
            var col = c <= 0 ? new Color(.6f, .85f, 1f) : c >= 32 ? new Color(1f, .6f, .35f) : new Color(.92f, .95f, 1f);
            var tr = new Rect(clock.x + 176f, clock.y, 78f, 28f);
            Gui.Box(tr, new Color(0, 0, 0, .55f), Color.clear);
            Rect ball = new Rect(tr.x + 9, tr.y + 15, 9, 9);              // thermometer: tube + bulb
            Gui.Rect(new Rect(tr.x + 11, tr.y + 5, 5, 12), new Color(1, 1, 1, .35f));
            float f = Mathf.InverseLerp(-20f, 45f, c);                    // -20 .. 45 °C
            // Example: at 12°C, f = 32/65 ≈ 0.49, so about 5.4 of the 11 tube pixels fill from the
            // bottom. InverseLerp clamps, so readings outside -20..45 show an empty or full tube.
            Gui.Rect(new Rect(tr.x + 12, tr.y + 6 + 11 * (1 - f), 3, 11 * f), col);
            Gui.RoundRect(ball, col, 4.5f);
            Gui.Text(new Rect(tr.x + 22, tr.y + 2, 54, 24), c + "°C", 16, col, TextAnchor.UpperLeft, 2);
            // Frost over the screen edges, fading in below 2°C.
            if (tempShown < 3) {
                // The strength is 0 at 2°C and reaches 1 at -12°C. At -5°C it is 0.5, which gives
                // an overlay alpha of 0.375.
                float svm = Mathf.Clamp01(Mathf.InverseLerp(2f, -12f, tempShown));
                // GUI.DrawTexture only draws during the Repaint event, so other IMGUI passes skip
                // the texture work.
                if (svm > .01f && Event.current.type == EventType.Repaint) {
                    var tex = FrostTex();
                    if (tex != null) { var pc = GUI.color; GUI.color = new Color(1, 1, 1, .75f * svm); GUI.DrawTexture(new Rect(0, 0, Gui.W, Gui.H), tex, ScaleMode.StretchToFill, true); GUI.color = pc; }
                }
            }
        }

        // Pale-blue rime creeping in from the screen edges, with branching ice crystals grown from the borders.
        private static Texture2D FrostTex() {
            // Built lazily once and kept in the static field. The fixed seed means each build
            // produces the same pattern.
            if (frostTex != null) return frostTex;
            const int W = 384, H = 216;
            var alpha = new float[W * H];
            var rnd = new System.Random(1711);
            // Out-of-range points are dropped, and the max keeps the brighter value where strokes
            // overlap.
            void Plot(float fx, float fy, float val) {
                int px = Mathf.RoundToInt(fx), py = Mathf.RoundToInt(fy);
                if (px < 0 || py < 0 || px >= W || py >= H) return;
                int idx = py * W + px;
                alpha[idx] = Mathf.Max(alpha[idx], val);
            }
            // Walks one pixel per step with a slight random angle drift, fading to 40% of val at
            // the end. Each step has a 7% chance of a side branch turned 0.6-1.0 rad, 25-50% as
            // long and at 85% brightness, so recursion stops after depth levels.
            void Branch(float x, float y, float ang, float len, float val, int depth) {
                const float step = 1f;
                for (float s = 0f; s < len; s += step) {
                    x += Mathf.Cos(ang) * step;
                    y += Mathf.Sin(ang) * step;
                    ang += ((float)rnd.NextDouble() - .5f) * .08f;
                    float v = val * (1f - s / len * .6f);
                    Plot(x, y, v);
                    Plot(x + 1f, y, v * .35f);
                    if (depth > 0 && rnd.NextDouble() < .07) {
                        float side = rnd.NextDouble() < .5 ? -1f : 1f;
                        Branch(x, y, ang + side * (.6f + (float)rnd.NextDouble() * .4f), len * (.25f + (float)rnd.NextDouble() * .25f), v * .85f, depth - 1);
                    }
                }
            }
            for (int y = 0; y < H; y++) {
                for (int x = 0; x < W; x++) {
                    float u = x / 383f;
                    float v = y / 215f;
                    // Horizontal distance is scaled by about W/H, so the rim is about as wide in
                    // pixels on the sides as on the top and bottom.
                    float ex = Mathf.Min(u, 1f - u) * 1.78f;
                    float ey = Mathf.Min(v, 1f - v);
                    float edge = Mathf.Min(ex, ey);
                    float corner = Mathf.Clamp01(1f - Mathf.Sqrt(Mathf.Min(u, 1f - u) * Mathf.Min(v, 1f - v)) * 3.2f);
                    float n = Mathf.PerlinNoise(x * .045f, y * .045f) * .6f + Mathf.PerlinNoise(x * .16f + 31f, y * .16f + 7f) * .4f;
                    // Full opacity at the border, fading to zero around 0.075-0.125 inward
                    // depending on noise. For example, edge 0 with n = 0.5 gives rim 1 and alpha
                    // 0.42.
                    float rim = Mathf.Clamp01((.075f + n * .05f - edge) / .075f);
                    alpha[y * W + x] = Mathf.Max(rim * rim * .42f, corner * corner * .3f * n);
                }
            }
            // There are 90 crystals. The easing below pushes t toward 0 or 1, so most start near
            // the corners, where off is largest and crystals grow longer and brighter.
            for (int k = 0; k < 90; k++) {
                int side = rnd.Next(4);
                float t = (float)rnd.NextDouble();
                t = t < .5f ? Mathf.Pow(t * 2f, 2.2f) * .5f : 1f - Mathf.Pow((1f - t) * 2f, 2.2f) * .5f;
                float sx = side == 0 ? 0f : side == 1 ? 383f : t * 384f;
                float sy = side == 2 ? 0f : side == 3 ? 215f : t * 216f;
                // The start angle points into the image from the chosen side, with up to ±0.65 rad
                // of spread.
                float baseAng = side == 0 ? 0f : side == 1 ? Mathf.PI : side == 2 ? Mathf.PI / 2f : -Mathf.PI / 2f;
                float ang = baseAng + ((float)rnd.NextDouble() - .5f) * 1.3f;
                float off = Mathf.Abs(t - .5f) * 2f;
                Branch(sx, sy, ang, 10f + (float)rnd.NextDouble() * 22f * (.5f + off), .5f + .25f * off, 3);
            }
            var pixels = new Color[W * H];
            for (int y = 0; y < H; y++) {
                for (int x = 0; x < W; x++) {
                    float a = Mathf.Clamp01(alpha[y * W + x]);
                    // More opaque pixels are also lighter, so dense frost reads whiter than the
                    // faint blue haze.
                    float v = Mathf.Clamp01(a * 1.6f);
                    pixels[y * W + x] = new Color(Mathf.Lerp(.78f, .97f, v), Mathf.Lerp(.9f, .99f, v), 1f, a);
                }
            }
            var tex = new Texture2D(W, H, TextureFormat.RGBA32, false);
            tex.wrapMode = TextureWrapMode.Clamp;
            tex.filterMode = FilterMode.Bilinear;
            tex.name = "FrostEdge";
            frostTex = tex;
            frostTex.SetPixels(pixels);
            // No mipmaps are generated, and the CPU-side pixel copy is released after upload.
            frostTex.Apply(false, true);
            return frostTex;
        }

        /// <summary>
        /// The lists are reused and cleared, not reallocated. The gender and the unscaled time of
        /// the refresh are recorded for later comparison.
        /// </summary>
        void RefreshCollLooks(int gender) {
            if (collLooks == null) collLooks = new List<int>[CollKinds.Length];
            for (int ki = 0; ki < CollKinds.Length; ki++) {
                if (collLooks[ki] == null) collLooks[ki] = new List<int>();
                else collLooks[ki].Clear();
                var k = CollKinds[ki];
                int n = Cosmetics.Count(k);
                for (int s = 0; s < n; s++) {
                    if (k == CosmeticKind.Hair && !CharacterLook.HairAllowed(s, gender)) continue;
                    if (k == CosmeticKind.Outfit && !CharacterLook.OutfitAllowed(s, gender)) continue;
                    if (k == CosmeticKind.Accessory && !CharacterLook.AccessoryAllowed(s, gender)) continue;
                    if (Cosmetics.Hidden(k, s)) continue;
                    // Makeup is listed only when bit 0 of gender is set.
                    if (k == CosmeticKind.Makeup && (gender & 1) != 1) continue;
                    if (!Cosmetics.IsUnlocked(k, s)) continue;   // wardrobe walk = owned pieces only
                    collLooks[ki].Add(s);
                }
            }
            collLooksGender = gender;
            collLooksAt = Time.unscaledTime;
        }

        /// <summary>
        /// A null look gives -1, and any kind not named in the switch falls back to the accessory
        /// slot.
        /// </summary>
        static int CollWorn(CharacterLook l, CosmeticKind k)
        {
            if (l == null) return -1;
            switch (k)
            {
                case CosmeticKind.Hair: return l.hairStyle;
                case CosmeticKind.Eyes: return l.eyeStyle;
                case CosmeticKind.Outfit: return l.outfitStyle;
                case CosmeticKind.Mouth: return l.mouthStyle;
                case CosmeticKind.Makeup: return l.makeup;
                default: return l.accessory;
            }
        }

        /// <summary>
        /// Returns the y position for the next row, 42 below the header's top.
        /// </summary>
        float CollHeader(float y, float w, string title, string info, Color c) {
            Gui.Text(new Rect(0, y, w, 28), title, 20, c);
            if (!string.IsNullOrEmpty(info)) Gui.Text(new Rect(0, y + 4, w, 24), info, 14, new Color(1, 1, 1, .55f), TextAnchor.UpperRight, 1);
            Gui.RoundRect(new Rect(0, y + 31, w, 2), new Color(c.r, c.g, c.b, .35f));
            return y + 42;
        }
    }
}
