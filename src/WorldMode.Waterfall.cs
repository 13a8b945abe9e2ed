/*
 * Keeps a bounded set of waterfall objects alive around the player and drives how each one looks
 * from frame to frame. UpdateWaterfalls first waits for a background task that lists the sites.
 * Once a second it then picks the nearest sites, destroys falls that left that set and builds at
 * most two new ones, remembering failed builds in fallBroken. Between scans, separate 0.25 s and
 * 0.5 s timers fade, hide, shift and re-tint each live fall through one shared
 * MaterialPropertyBlock. The static helpers lazily create and cache textures, materials and a foam
 * disc mesh shared by all falls, which DestroyFall leaves in place.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace SelvaNex {
    // ---------------- cachoeira ----------------
    /// Cachoeira: stylized waterfalls placed at the build-time sites from WorldGen.WaterfallSites.
    /// A fall appears and fades with the chunk fade of the ground at its top and bottom
    /// (ChunkFadeAt), dims with distance, and at most two are built per scan.
    public partial class WorldMode {
        /// <summary>
        /// Outside realm 0, in the sky or in a dungeon, every fall is torn down. Until the site
        /// task completes, the method returns early each frame, so nothing else runs.
        /// </summary>
        void UpdateWaterfalls(Vector3 pp) {
            if (gen == null || gen.realm != 0 || inSky || inDungeon) { if (falls.Count > 0) ClearWaterfalls(); return; }
            if (fallList == null) {
                // The lambda captures the local g, so the task keeps using the generator that was
                // current when it started even if the field changes.
                if (fallJob == null) { var g = gen; fallJob = Task.Run(() => g.WaterfallSites()); }
                if (!fallJob.IsCompleted) return;
                fallList = gen.WaterfallSites();
            }
            fallScan -= Time.deltaTime;
            // desired set, nearest first, capped so the whole map can never build at once
            if (fallScan <= 0) {
                fallScan = 1f;
                var pos = new Vector2(pp.x, pp.z);
                var want = new List<int>();
                // Distance is measured on the XZ plane and squared to skip the root. A top offset
                // of (1000, 2000) gives 5,000,000, which is under 2400² = 5,760,000, so that site
                // is kept.
                for (int i = 0; i < fallList.Count; i++) if ((fallList[i].top - pos).sqrMagnitude < 2400f * 2400f) want.Add(i);
                want.Sort((a, b) => (fallList[a].top - pos).sqrMagnitude.CompareTo((fallList[b].top - pos).sqrMagnitude));
                if (want.Count > 28) want.RemoveRange(28, want.Count - 28);
                var keep = new HashSet<int>(want);
                var drop = new List<int>();
                // Entries whose GameObject was destroyed elsewhere are dropped too, so a later
                // scan can rebuild them.
                foreach (var kv in falls) if (!keep.Contains(kv.Key) || kv.Value.go == null) drop.Add(kv.Key);
                foreach (var k in drop) { DestroyFall(falls[k]); falls.Remove(k); }
                int made = 0;
                foreach (var k in want) {
                    // At most two builds happen per scan, nearest first because want is sorted.
                    // The sites that were skipped are still missing from falls and get picked up
                    // on later scans.
                    if (falls.ContainsKey(k) || fallBroken.Contains(k) || made >= 2) continue;
                    made++;
                    try { falls[k] = BuildFall(fallList[k]); }
                    catch (Exception e) {
                        // a throwing build would otherwise retry and log on every scan, and
                        // leave the half-built object behind - stop for the session instead
                        fallBroken.Add(k);
                        Debug.LogWarning("[Cachoeira] não montou a " + k + ": " + e.Message);
                        if (fallBuilding != null) Destroy(fallBuilding);
                    }
                    // Clearing fallBuilding after every attempt means the catch path can only
                    // destroy the object from the attempt that just failed.
                    fallBuilding = null;
                }
            }
            float night = Background.I != null ? Background.I.Night : 0f;
            bool fadeTick = (fallFadeScan -= Time.deltaTime) <= 0f;
            if (fadeTick) fallFadeScan = 0.25f;
            bool fxTick = (fallFxScan -= Time.deltaTime) <= 0f;
            bool anyFading = gen.AnyChunkFading;
            if (fxTick) fallFxScan = 0.5f;
            float pscale = GfxPrefs.ParticleScale;
            foreach (var w in falls.Values) {
                if (w.go == null) continue;
                float d = Vector3.Distance(pp, w.bottom);
                // Ground and distance work runs on the quarter-second tick, or on every frame
                // while any chunk is fading, so a fall follows the ground fade smoothly.
                bool static_ = fadeTick | anyFading;
                if (static_) {
                    float g = FallGroundFade(w);
                    // Beyond EgShowR the visibility ramps up to 1 over 60 units. At d = EgShowR +
                    // 30, g is at least 0.5 even if the ground there has not faded in.
                    if (d > EgShowR) g = Mathf.Max(g, Mathf.Clamp01((d - EgShowR) / 60f));
                    if (w.elf) g = 1f;
                    bool on = g > 0.01f;
                    if (w.go.activeSelf != on) w.go.SetActive(on);
                    // Setting fade to -1 makes the comparison at the far check differ once the
                    // fall is shown again, so its property blocks are rewritten.
                    if (!on) { w.fade = -1f; continue; }
                    // Full strength holds up to 900 units, then drops linearly to 0.25 at 2400.
                    // The result is multiplied by g and snapped to 1/32. With d = 1650 and g = 1:
                    // clamp gives 0.5, 1 - 0.375 = 0.625, and 20/32 = 0.625.
                    float far = Mathf.Round((1f - Mathf.Clamp01((d - 900f) / 1500f) * 0.75f) * g * 32f) / 32f;
                    if (far != w.fade) { w.fade = far; ApplyFallBlocks(w); }
                    if (!w.site.stream) {
                        // while the ground under it fades, the curtain slides along the flow
                        // and up, in steps of 1/16 so it moves a few times instead of every tick
                        float push = Mathf.Round((1f - FallGroundFade(w)) * 16f) / 16f;
                        if (push != w.farPush) {
                            w.farPush = push;
                            // With a ground fade of 0.5, push is 0.5 and the curtain moves 5.5
                            // units along the flow and 1 unit up from basePos.
                            var fd = new Vector3(w.site.dir.x, 0f, w.site.dir.y);
                            w.go.transform.position = w.basePos + fd * (push * 11f) + Vector3.up * (push * 2f);
                        }
                    }
                }
                // Sound updates every frame for each fall that reaches this point. Particle work
                // waits for the half-second tick.
                UpdateFallSound(w, pp, d);
                if (fxTick) UpdateFallFx(w, pp, night, pscale);
            }
        }

        /// <summary>
        /// Uses the same 0.01 threshold that decides visibility in UpdateWaterfalls.
        /// </summary>
        bool FallGroundReady(Waterfall w) { return FallGroundFade(w) > 0.01f; }

        /// Worst drawn-chunk fade at either end of the fall, so it appears and fades in
        /// step with the mountain being built around it.
        float FallGroundFade(Waterfall w) {
            // Chunks are 32 units wide, and FloorToInt keeps negative coordinates correct: x = -5
            // maps to chunk -1, not 0. The top is a Vector2 whose y is world z.
            Vector2 t = w.site.top;
            return Mathf.Min(gen.ChunkFadeAt(Mathf.FloorToInt(t.x / 32f), Mathf.FloorToInt(t.y / 32f)),
                             gen.ChunkFadeAt(Mathf.FloorToInt(w.bottom.x / 32f), Mathf.FloorToInt(w.bottom.z / 32f)));
        }

        /// <summary>
        /// Each renderer gets its own values, so the shared block is cleared before each use to
        /// keep properties from one renderer out of the next. The back layer uses 0.6 glow, a
        /// shifted seed and flow 0.82, so it drifts out of step with the front.
        /// </summary>
        void ApplyFallBlocks(Waterfall w) {
            if (fallMpb == null) fallMpb = new MaterialPropertyBlock();
            if (w.front != null) {
                fallMpb.Clear();
                fallMpb.SetFloat(FallIdFade, w.fade);
                fallMpb.SetFloat(FallIdGlow, w.glow);
                fallMpb.SetFloat(FallIdSeed, w.seed);
                fallMpb.SetFloat(FallIdFlow, 1f);
                fallMpb.SetFloat(FallIdLayer, 0f);
                w.front.SetPropertyBlock(fallMpb);
            }
            if (w.back != null) {
                fallMpb.Clear();
                fallMpb.SetFloat(FallIdFade, w.fade);
                fallMpb.SetFloat(FallIdGlow, w.glow * 0.6f);
                fallMpb.SetFloat(FallIdSeed, w.seed + 17.3f);
                fallMpb.SetFloat(FallIdFlow, 0.82f);
                fallMpb.SetFloat(FallIdLayer, 1f);
                w.back.SetPropertyBlock(fallMpb);
            }
            if (w.foamR != null && w.foam != null) {
                fallMpb.Clear();
                // Foam radius and ring count are scaled by the foam's X scale, floored at 1. For
                // width 2 and scale 5: (1.4 + 1.6) / 5 = 0.6 radius and 5 / 1.4 ≈ 3.57 rings.
                float axial = Mathf.Max(1f, w.foam.localScale.x);
                fallMpb.SetFloat(FallIdFade, w.fade);
                fallMpb.SetFloat(FallIdGlow, w.glow);
                fallMpb.SetFloat(FallIdSeed, w.seed);
                fallMpb.SetFloat(FallIdFoamR, Mathf.Clamp((w.site.width * 0.7f + 1.6f) / axial, 0.15f, 0.8f));
                fallMpb.SetFloat(FallIdRings, axial / 1.4f);
                w.foamR.SetPropertyBlock(fallMpb);
            }
            for (int i = 0; i < w.streams.Count; i++) {
                var r = w.streams[i];
                if (r == null) continue;
                fallMpb.Clear();
                fallMpb.SetFloat(FallIdFade, w.fade);
                fallMpb.SetFloat(FallIdGlow, w.glow * 0.8f);
                // Offsetting the seed by i * 11.1 gives each stream its own pattern.
                fallMpb.SetFloat(FallIdSeed, w.seed + 5.3f + i * 11.1f);
                fallMpb.SetFloat(FallIdFlow, 1f);
                fallMpb.SetFloat(FallIdLayer, 0f);
                r.SetPropertyBlock(fallMpb);
            }
        }

        static void UpdateFallFx(Waterfall w, Vector3 pp, float night, float pscale) {
            if (w.halo != null) {
                // 28900 is 170², so the halo shows only at night levels above 0.3 within 170 units
                // of haloAt.
                bool h = night > 0.3f && (pp - w.haloAt).sqrMagnitude < 28900f;
                if (w.halo.enabled != h) w.halo.enabled = h;
            }
            if (w.fx == null) return;
            // The tint blends white toward a grey-blue as night rises, then toward a brighter blue
            // in proportion to night times glow.
            Color tint = Color.Lerp(Color.Lerp(Color.white, new Color(0.42f, 0.56f, 0.8f), night), new Color(0.45f, 0.75f, 1f), night * w.glow);
            for (int i = 0; i < w.fx.Length; i++) {
                var ps = w.fx[i];
                if (ps == null) continue;
                bool rb = ps == w.rainbow;
                // At full night the rainbow emits at 35% of its base rate. The other emitters
                // scale only with the particle preference.
                float rate = w.fxRate[i] * pscale * (rb ? Mathf.Lerp(1f, 0.35f, night) : 1f);
                // An emitter plays only with a nonzero preference, a meaningful rate and the
                // player inside its own range. Otherwise it is stopped.
                if (pscale > 0 && rate > 0.01f && (pp - ps.transform.position).sqrMagnitude < w.fxRange[i] * w.fxRange[i]) {
                    var em = ps.emission;
                    em.rateOverTimeMultiplier = rate;
                    var main = ps.main;
                    Color c = main.startColor.color;
                    Color want = rb ? (night > 0.5f ? new Color(0.55f, 0.85f, 1f, 1f) : Color.white) : new Color(tint.r, tint.g, tint.b, c.a);
                    // startColor is reassigned only when the summed RGB difference exceeds 0.02.
                    // Non-rainbow emitters keep their current alpha.
                    if (Mathf.Abs(c.r - want.r) + Mathf.Abs(c.g - want.g) + Mathf.Abs(c.b - want.b) > 0.02f) main.startColor = want;
                    if (!ps.isPlaying) ps.Play();
                } else if (ps.isPlaying) ps.Stop();
            }
        }

        void ClearWaterfalls() {
            foreach (var w in falls.Values) DestroyFall(w);
            falls.Clear();
        }
        /// <summary>
        /// Destroys the materials on renderers under WaterFx components, then every mesh except the
        /// shared cube and the shared disc, then the object itself.
        /// </summary>
        static void DestroyFall(Waterfall w) {
            if (w == null || w.go == null) return;
            foreach (var wf in w.go.GetComponentsInChildren<WaterFx>())
                foreach (var r in wf.GetComponentsInChildren<MeshRenderer>())
                    if (r.sharedMaterial != null) Destroy(r.sharedMaterial);
            foreach (var mf in w.go.GetComponentsInChildren<MeshFilter>())
                if (mf.sharedMesh != null && mf.sharedMesh != VoxelFactory.CubeMesh && mf.sharedMesh != fallDisc) Destroy(mf.sharedMesh);
            Destroy(w.go);
        }

        // ---------- waterfall fx ----------

        /// 64x128 streak texture, tiling along the flow
        static Texture2D FallTex() {
            if (fallTex != null) return fallTex;
            const int tw = 64, th = 128;
            fallTex = new Texture2D(tw, th, TextureFormat.RGBA32, true)
                { wrapMode = TextureWrapMode.Repeat, filterMode = FilterMode.Bilinear, hideFlags = HideFlags.HideAndDontSave };
            // A fixed seed makes the texture identical on every run.
            var rnd = new System.Random(4242);
            var col = new float[tw];
            for (int c = 0; c < tw; c++) col[c] = 0.55f + (float)rnd.NextDouble() * 0.45f;
            var px = new Color[tw * th];
            for (int r = 0; r < th; r++) {
                for (int c = 0; c < tw; c++) {
                    float v = col[c];
                    // The two sines complete 3 and 7 whole cycles over the 128 rows, so the
                    // texture tiles seamlessly along the flow. The per-column base sets streak
                    // brightness.
                    v *= 0.75f + 0.25f * Mathf.Sin(r / 128f * Mathf.PI * 2f * 3f + c * 0.9f);
                    v += 0.18f * Mathf.Sin(r / 128f * Mathf.PI * 2f * 7f + c * 2.3f);
                    // Values above 0.75 push the color from pale blue toward white, so the
                    // brightest streaks read as highlights.
                    float l = Mathf.Clamp01((v - 0.75f) * 2.5f);
                    px[r * tw + c] = new Color(Mathf.Lerp(0.62f, 1f, l), Mathf.Lerp(0.82f, 1f, l), 1f, Mathf.Clamp01(v));
                }
            }
            fallTex.SetPixels(px); fallTex.Apply(true);
            return fallTex;
        }
        static Texture2D FallSoft() {
            if (fallSoft != null) return fallSoft;
            const int size = 32;
            fallSoft = new Texture2D(size, size, TextureFormat.RGBA32, false)
                { wrapMode = TextureWrapMode.Clamp, hideFlags = HideFlags.HideAndDontSave };
            for (int y = 0; y < size; y++)
                for (int x = 0; x < size; x++) {
                    // u and v are pixel centres mapped to [-1, 1]. Alpha is (1 - radius)², so a
                    // centre pixel at radius 0.044 gets about 0.91.
                    float u = (x + 0.5f) / (size * 0.5f) - 1f, v = (y + 0.5f) / (size * 0.5f) - 1f;
                    fallSoft.SetPixel(x, y, new Color(1, 1, 1, Mathf.Pow(Mathf.Clamp01(1f - Mathf.Sqrt(u * u + v * v)), 2f)));
                }
            fallSoft.Apply();
            return fallSoft;
        }
        static Material FallParticleMat(string shader, int queue) {
            var sh = Resources.Load<Shader>(shader);
            // Falls back to the built-in sprite shader when the resource is missing or unsupported
            // on this device.
            if (sh == null || !sh.isSupported) sh = Shader.Find("Sprites/Default");
            return new Material(sh) { mainTexture = FallSoft(), renderQueue = queue, hideFlags = HideFlags.HideAndDontSave };
        }
        static void FallMaterials() {
            // The guard checks only fallMat, so every material here is built together exactly
            // once. Queues then order the curtain, foam, mist, jet and sparks.
            if (fallMat != null) return;
            var sh = Resources.Load<Shader>("RennemexWaterfall");
            if (sh != null && sh.isSupported) fallMat = new Material(sh) { renderQueue = 3001, hideFlags = HideFlags.HideAndDontSave };
            else fallMat = new Material(Shader.Find("Sprites/Default")) { mainTexture = FallTex(), renderQueue = 3001, hideFlags = HideFlags.HideAndDontSave };
            var fsh = Resources.Load<Shader>("RennemexWaterFoam");
            if (fsh != null && fsh.isSupported) fallFoamMat = new Material(fsh) { renderQueue = 3002, hideFlags = HideFlags.HideAndDontSave };
            else fallFoamMat = new Material(Shader.Find("Sprites/Default")) { mainTexture = FallSoft(), renderQueue = 3002, hideFlags = HideFlags.HideAndDontSave };
            fallJetMat = FallParticleMat("RennemexAlphaParticle", 3004);
            fallMistMat = FallParticleMat("RennemexAlphaParticle", 3003);
            fallSparkMat = FallParticleMat("RennemexAdditive", 3006);
        }
        /// Flat disc of radius 1 for the foam pool, fading out toward its rim
        static Mesh FallDisc() {
            if (fallDisc != null) return fallDisc;
            const int seg = 48;
            const int rings = 7;
            var v = new List<Vector3>();
            var uv = new List<Vector2>();
            var col = new List<Color>();
            var tri = new List<int>();
            // rings clustered toward the middle, where the foam detail lives
            for (int ring = 0; ring <= rings; ring++) {
                float t = ring / (float)rings;
                // t = 0.5 gives r = 0.0875 + 0.325 = 0.4125, so rings lie closer together near the
                // centre and r still reaches 1 at the rim.
                float r = t * t * 0.35f + t * 0.65f;
                for (int s = 0; s <= seg; s++) {
                    float a = s / (float)seg * Mathf.PI * 2f;
                    v.Add(new Vector3(Mathf.Cos(a) * r, 0, Mathf.Sin(a) * r));
                    uv.Add(new Vector2(s / (float)seg, r));
                    // u runs around the rim, v is the radius; the alpha fades out at the rim
                    col.Add(new Color(1, 1, 1, 1f - Mathf.SmoothStep(0.8f, 1f, r)));
                }
            }
            for (int ring = 0; ring < rings; ring++)
                for (int s = 0; s < seg; s++) {
                    // Each ring holds seg + 1 vertices because the seam vertex is repeated so u
                    // can reach 1. That gives 8 × 49 = 392 vertices and 7 × 48 × 2 = 672
                    // triangles.
                    int a = ring * (seg + 1) + s, b = a + seg + 1;
                    tri.Add(a); tri.Add(b); tri.Add(a + 1);
                    tri.Add(a + 1); tri.Add(b); tri.Add(b + 1);
                }
            fallDisc = new Mesh { name = "PeDaCachoeira", hideFlags = HideFlags.HideAndDontSave };
            fallDisc.SetVertices(v);
            fallDisc.SetUVs(0, uv);
            fallDisc.SetColors(col);
            fallDisc.SetTriangles(tri, 0);
            fallDisc.RecalculateNormals();
            fallDisc.RecalculateBounds();
            return fallDisc;
        }
        static ParticleSystem FallPs(Transform parent, string name, Vector3 pos, Material mat) {
            var ps = new GameObject(name).AddComponent<ParticleSystem>();
            ps.transform.SetParent(parent, false);
            ps.transform.position = pos;
            // Stopping and clearing at once, together with playOnAwake off, leaves the emitter
            // idle until UpdateFallFx starts it. World simulation space keeps emitted particles in
            // place when the fall is moved.
            ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            var main = ps.main;
            main.loop = true;
            main.duration = 4f;
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            main.playOnAwake = false;
            var r = ps.GetComponent<ParticleSystemRenderer>();
            r.sharedMaterial = mat;
            r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            r.receiveShadows = false;
            return ps;
        }
        static Gradient FallFadeGrad(float a0, float aMid, float midT) {
            var g = new Gradient();
            // Color stays white throughout. Alpha goes a0 at the start, aMid at midT and 0 at the
            // end.
            g.SetKeys(new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) },
                new[] { new GradientAlphaKey(a0, 0f), new GradientAlphaKey(aMid, midT), new GradientAlphaKey(0f, 1f) });
            return g;
        }
        /// Collects the fx while the fall is built; FallFinish freezes them into the array the frame pump reads
        static void FallAddFx(Waterfall w, ParticleSystem ps, float rate, float range) {
            // The three builder lists are created together and stay index-aligned, one entry per
            // emitter.
            if (w.fxB == null) { w.fxB = new List<ParticleSystem>(); w.rateB = new List<float>(); w.rangeB = new List<float>(); }
            w.fxB.Add(ps); w.rateB.Add(rate); w.rangeB.Add(range);
            var em = ps.emission;
            em.rateOverTime = rate;
        }
        void FallFinish(Waterfall w) {
            // UpdateFallFx indexes fx, fxRate and fxRange together. A fall with no emitters gets
            // empty arrays, so that loop simply runs zero times.
            if (w.fxB != null) { w.fx = w.fxB.ToArray(); w.fxRate = w.rateB.ToArray(); w.fxRange = w.rangeB.ToArray(); }
            else { w.fx = new ParticleSystem[0]; w.fxRate = new float[0]; w.fxRange = new float[0]; }
            w.fxB = null; w.rateB = null; w.rangeB = null;
            // A finished fall starts at full fade until the next distance check rewrites it.
            w.fade = 1f;
            ApplyFallBlocks(w);
        }

        /// <summary>
        /// Converts a centre and size into min/max corners. Deco boxes never collide.
        /// </summary>
        static void WfBox(List<WorldGen.Box> l, Vector3 c, Vector3 size, Color col, bool glow = false) {
            Vector3 h = size * 0.5f;
            l.Add(new WorldGen.Box { min = c - h, max = c + h, col = col, collide = false, glow = glow });
        }
        static Color WfA(Color c, float a) { c.a = a; return c; }
        /// <summary>
        /// Returns a uniform value from a up to, but not including, b.
        /// </summary>
        static float WfR(System.Random r, float a, float b) { return a + (float)r.NextDouble() * (b - a); }
        float FallG(Vector2 p) { return gen.Ground(p.x, p.y); }
        GameObject FallDecoMesh(Transform parent, string name, List<WorldGen.Box> boxes) {
            // Returns null when there are no boxes or the generator's materials are missing, so
            // callers must handle a null object.
            if (boxes.Count == 0 || gen.LitMat == null || gen.GlowMat == null) return null;
            var go = WorldGen.BuildBoxMesh(parent, name, boxes, gen.LitMat, gen.GlowMat, false, true);
            var r = go.GetComponent<MeshRenderer>();
            if (r != null) {
                r.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
                r.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
            }
            return go;
        }
        void FallRockCols(Vector2 p, out Color rock, out Color rockD, out Color moss) {
            // Zones without their own case use the default rock colors.
            switch (gen.ZoneAt(p.x, p.y)) {
                case Zone.Desert: rock = C("b98c5e"); rockD = C("94693f"); moss = C(""); return;
                case Zone.Ice: rock = C("9aa3ad"); rockD = C("7a838e"); moss = C(""); return;
                case Zone.Volcano: rock = C("4a4448"); rockD = C("353034"); moss = C(""); return;
                default: rock = C("858a80"); rockD = C("666c63"); moss = C(""); return;
            }
        }
        void FallReeds(List<WorldGen.Box> deco, System.Random rng, Vector2 at, float baseY, int count) {
            var stem = WfA(C(""), 0.35f);
            var stemL = WfA(C("85a84a"), 0.38f);
            var head = WfA(C(""), 0.4f);
            for (int i = 0; i < count; i++) {
                // Each stem is jittered up to 0.45 units on both axes around the given point.
                Vector2 o = at + new Vector2(WfR(rng, -0.45f, 0.45f), WfR(rng, -0.45f, 0.45f));
                float h = WfR(rng, 0.9f, 1.7f);
                // The box is centred at half its height, so its base sits on baseY. Even and odd
                // stems alternate between the two stem colors.
                WfBox(deco, new Vector3(o.x, baseY + h * 0.5f, o.y), new Vector3(0.07f, h, 0.07f), (i & 1) == 0 ? stem : stemL);
                // About 40% of stems get a head centred 0.22 below the tip and 0.32 tall, so its
                // top ends 0.06 below the tip.
                if (rng.NextDouble() < 0.4) WfBox(deco, new Vector3(o.x, baseY + h - 0.22f, o.y), new Vector3(0.13f, 0.32f, 0.13f), head);
            }
        }
    }
}
