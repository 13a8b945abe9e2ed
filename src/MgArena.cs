/*
 * Builds themed voxel arena scenery out of axis-aligned coloured boxes and sets the matching scene
 * lighting. Each shape method appends boxes to the shared `boxes` list. It takes layout choices
 * from the seeded `r` and colours from per-theme palettes. `Bake` then turns whatever is still in
 * the list into chunked meshes and empties it. Moving parts are first cut out of the list with
 * `Group`, rebuilt as their own mesh under a pivot below `root`, and handed to the `MgAmbient`
 * behind `Amb` to sway, spin, pulse, bob or drift. Static helpers grade ambient light, fog and sun
 * toward a theme, and keep or restore those settings in one saved slot.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// An instance is bound to one theme and one random source. Set `root` before building any
    /// animated part. Without it `Group` returns null and `Amb` stays null, so those parts are
    /// baked static with everything else.
    /// </summary>
    public class MgArena
    {
        /// <summary>
        /// `r` drives every layout choice, so the same seed and the same call order rebuild the
        /// same scenery. Animation timings use UnityEngine.Random instead and never advance `r`.
        /// `theme` indexes every palette below.
        /// </summary>
        public System.Random r; public int theme;
        /// <summary>
        /// Shared by all instances and created once by `EnsureMats`. `lit` draws ordinary boxes and
        /// `glow` draws boxes added with the glow flag.
        /// </summary>
        private static Material lit, glow;
        public Transform root;
        /// <summary>
        /// Cached by the `Amb` property; it stays null until first requested while `root` is set.
        /// </summary>
        MgAmbient amb;
        /// <summary>
        /// Count the banners and braziers that got their own animated group. Past 40 banners or 32
        /// braziers, later ones stay in `boxes` and are baked static.
        /// </summary>
        int animBraziers, animBanners;

        /// <summary>
        /// Theme ids are indexes into the palette arrays below, so their order must match the array
        /// order; the constructor clamps any theme to 0..`ThemeClock`.
        /// </summary>
        public const int ThemeSky = 0;
        public const int ThemeCorrupt = 1;
        public const int ThemeIce = 2;
        public const int ThemeMine = 3;
        public const int ThemeCrypt = 4;
        public const int ThemeSea = 5;
        public const int ThemeForest = 6;
        public const int ThemeVolcano = 7;
        public const int ThemeDesert = 8;
        public const int ThemeFrozen = 9;
        public const int ThemeClock = 10;
        /// <summary>
        /// Equals the length of every per-theme array (11 entries). A new theme needs an entry in
        /// each array and in each theme switch.
        /// </summary>
        public const int ThemeCount = 11;

        /// <summary>
        /// Per-theme colour tables with one hex string per theme id, in id order. The properties
        /// below clamp the index, so an out-of-range theme falls back to the first or last entry.
        /// </summary>
        static readonly string[] PStone = { "f2ece0", "6a52a0", "cfe4f2", "8a7262", "8a86a8", "b88a5a", "8e9c7e", "4a3e3c", "e0c28a", "a8bcd8", "d8d0c4" };
        static readonly string[] PStone2 = { "e2d8c6", "524084", "b4d2e8", "6e5a4c", "6e6a8c", "9a6e44", "6e7e60", "352c2a", "c8a46a", "8aa0c0", "b8ac98" };
        static readonly string[] PTrim = { "e8c060", "c06aff", "8fe0ff", "ffb23a", "8affc8", "ffd23f", "e8d080", "ff7a2a", "3ab0a8", "7affd8", "d8a040" };
        static readonly string[] PLight = { "fff2b0", "e0a0ff", "c8f4ff", "ffd27a", "b8ffe0", "fff0a0", "d8ffb0", "ffc070", "a0fff0", "c8fff0", "ffe8a0" };
        static readonly string[] PFloor = { "f2ece0", "6a54a0", "e4f2fa", "b08a62", "8a86a4", "d8b080", "8ad06a", "7a5c50", "e8cc94", "d4ecfa", "c89a5a" };
        static readonly string[] PFloor2 = { "e6dccb", "5a4690", "d0e6f2", "9a7652", "767294", "c49a6a", "78c05a", "684c42", "dcbc80", "bcdcf0", "b8884a" };
        static readonly string[] PGrass = { "7acb52", "5a3a7a", "f4faff", "7a6a60", "6a6a7a", "ecdca4", "6fc25a", "3a302e", "ecd49a", "f0f8ff", "c8b090" };
        /// <summary>
        /// Each read parses the hex string again through `Hex`. The shape methods therefore often
        /// copy a colour into a local before their loops.
        /// </summary>
        public Color Stone => Hex(PStone[Mathf.Clamp(theme, 0, PStone.Length - 1)]);
        public Color Stone2 => Hex(PStone2[Mathf.Clamp(theme, 0, PStone2.Length - 1)]);
        public Color Trim => Hex(PTrim[Mathf.Clamp(theme, 0, PTrim.Length - 1)]);
        public Color Light => Hex(PLight[Mathf.Clamp(theme, 0, PLight.Length - 1)]);
        public Color Floor => Hex(PFloor[Mathf.Clamp(theme, 0, PFloor.Length - 1)]);
        public Color Floor2 => Hex(PFloor2[Mathf.Clamp(theme, 0, PFloor2.Length - 1)]);
        public Color Grass => Hex(PGrass[Mathf.Clamp(theme, 0, PGrass.Length - 1)]);
        /// <summary>
        /// Static lookups by theme id, clamped the same way, usable without an instance.
        /// </summary>
        public static Color TrimOf(int th) => Hex(PTrim[Mathf.Clamp(th, 0, PTrim.Length - 1)]);
        public static Color LightOf(int th) => Hex(PLight[Mathf.Clamp(th, 0, PLight.Length - 1)]);
        /// <summary>
        /// Sky, Sea and Forest count as green. In `Island`, `Rock`, `DiskEdge` and `GroundDetail`
        /// these themes get grass, flowers and trees instead of the themed props.
        /// </summary>
        public bool Green => theme == ThemeSky || theme == ThemeSea || theme == ThemeForest;
        /// <summary>
        /// Grading targets per theme: trilight ambient sky, equator and ground colours, fog colour,
        /// sun colour, sun intensity and a time of day for `Background`.
        /// </summary>
        static readonly string[] GAmbSky = { "c8dcff", "b89ae8", "d4ecff", "ffd8a8", "a8e8d8", "bfe4ff", "c8f0c8", "ffb890", "ffe4b8", "b8e8ff", "ffe8c0" };
        static readonly string[] GAmbEq = { "f0e8dc", "a088c8", "d8e8f4", "d8b890", "98b8c0", "e8e0cc", "d8e8b8", "e09878", "f0d4a8", "a8c8e8", "f0dcb8" };
        static readonly string[] GAmbGnd = { "b8a890", "6a5090", "a8bcd0", "8a6a50", "607a80", "a89070", "7a9a60", "8a5040", "c8a878", "8aa0c0", "a88a60" };
        static readonly string[] GFog = { "dcecff", "b49ae0", "e0f0fa", "e8c8a0", "a8d8c8", "cfe8f6", "d4f0dc", "f0a878", "fbe4bc", "a8d0f0", "f8e8cc" };
        static readonly string[] GSun = { "fff2dc", "f0d8ff", "f0f8ff", "ffe0b0", "e0fff0", "fff4dc", "fff4d0", "ffc890", "fff0c8", "e0f4ff", "fff0d0" };
        /// <summary>
        /// Sun intensity targets. `Grade` only ever raises the sun toward these, never lowers it.
        /// </summary>
        static readonly float[] GSunI = { 1.25f, 1.15f, 1.2f, 1.2f, 1.1f, 1.3f, 1.25f, 1.15f, 1.35f, 1.15f, 1.3f };
        /// <summary>
        /// Time-of-day values per theme, copied into `Background.timeOfDay` by `Atmosphere` through
        /// `GradeTod`.
        /// </summary>
        static readonly float[] GTod = { 0.45f, 0.62f, 0.4f, 0.58f, 0.6f, 0.55f, 0.42f, 0.64f, 0.52f, 0.66f, 0.6f };
        public static Color GradeFog(int th) { return Hex(GFog[Mathf.Clamp(th, 0, GFog.Length - 1)]); }
        public static float GradeTod(int th) { return GTod[Mathf.Clamp(th, 0, GTod.Length - 1)]; }
        /// <summary>
        /// Blends the current render settings toward the theme's grade by `k`, clamped to 0..1.
        /// Each call lerps from whatever is current, so repeated calls converge on the target. A k
        /// of 0 or less changes nothing, not even the ambient mode. Fog colour moves only 85% as
        /// far as the rest. Example: sun intensity 1.0, Sky target 1.25 and k 0.5 give 1.125. A sun
        /// already at 1.4 is left as is.
        /// </summary>
        public static void Grade(int th, float k) {
            k = Mathf.Clamp01(k); if (k <= 0f) { return; }
            // The equator and ground colours set next only take effect in trilight mode, so the
            // mode is switched first.
            if (RenderSettings.ambientMode != UnityEngine.Rendering.AmbientMode.Trilight) { RenderSettings.ambientMode = UnityEngine.Rendering.AmbientMode.Trilight; }
            RenderSettings.ambientSkyColor = Color.Lerp(RenderSettings.ambientSkyColor, Hex(GAmbSky[Mathf.Clamp(th, 0, GAmbSky.Length - 1)]), k);
            RenderSettings.ambientEquatorColor = Color.Lerp(RenderSettings.ambientEquatorColor, Hex(GAmbEq[Mathf.Clamp(th, 0, GAmbEq.Length - 1)]), k);
            RenderSettings.ambientGroundColor = Color.Lerp(RenderSettings.ambientGroundColor, Hex(GAmbGnd[Mathf.Clamp(th, 0, GAmbGnd.Length - 1)]), k);
            // Fog is scaled by 0.85: at k = 1 it reaches 85% of the way to the theme's fog colour.
            RenderSettings.fogColor = Color.Lerp(RenderSettings.fogColor, Hex(GFog[Mathf.Clamp(th, 0, GFog.Length - 1)]), k * 0.85f);
            var sun = RenderSettings.sun;
            // With no sun, sun colour and intensity are skipped. Intensity changes only while it
            // is below the target.
            if (sun != null) { sun.color = Color.Lerp(sun.color, Hex(GSun[Mathf.Clamp(th, 0, GSun.Length - 1)]), k); float tgt = GSunI[Mathf.Clamp(th, 0, GSunI.Length - 1)]; if (sun.intensity < tgt) { sun.intensity = Mathf.Lerp(sun.intensity, tgt, k); } }
        }
        /// <summary>
        /// Every hex string in this class is converted through VoxelFactory.Hex.
        /// </summary>
        public static Color Hex(string h) { return VoxelFactory.Hex(h); }
        /// <summary>
        /// Single snapshot slot for `SaveLook` and `RestoreLook`, shared by all instances. A second
        /// save before a restore overwrites the first.
        /// </summary>
        static MgArena.Look saved;
        /// <summary>
        /// Appends one box by its corners. The colour becomes a Color32 with alpha forced to 255.
        /// Unity's Color-to-Color32 conversion clamps each channel, so `Jit` results above 1
        /// saturate instead of wrapping.
        /// </summary>
        public void Add(Vector3 min, Vector3 max, Color c, bool glowOn = false)
        {
            Color32 co = c; co.a = 255;
            boxes.Add(new WorldGen.Box { min = min, max = max, col = co, glow = glowOn });
        }
        /// <summary>
        /// Centre and full-size form used by nearly every shape: a size of 2 at the origin spans
        /// -1..1 on that axis.
        /// </summary>
        public void AddC(Vector3 center, Vector3 size, Color c, bool glowOn = false)
        {
            Add(center - size * 0.5f, center + size * 0.5f, c, glowOn);
        }
        /// <summary>
        /// Uniform value in [a, b) with one draw from `r` per call. If a &gt; b, the range simply
        /// runs backwards.
        /// </summary>
        public float Rf(float a, float b) { return Mathf.Lerp(a, b, (float)r.NextDouble()); }
        /// <summary>
        /// Scales RGB by one random factor in [1-a, 1+a), which keeps the hue and shifts the
        /// brightness. For example, a = 0.05 gives a factor between 0.95 and 1.05. Alpha is reset
        /// to 1, and each call draws once from `r`.
        /// </summary>
        public Color Jit(Color c, float a = 0.05f)
        {
            float f = 1f + (((float)r.NextDouble() * 2f) - 1f) * a;
            return new Color(c.r * f, c.g * f, c.b * f, 1f);
        }
        /// <summary>
        /// Pending boxes for the next bake; 6000 is only the initial capacity. Shape methods append
        /// here, `Group` removes a tail, and `Bake` empties the list.
        /// </summary>
        public readonly List<WorldGen.Box> boxes = new List<WorldGen.Box>(6000);
        /// <summary>
        /// Meshes all pending boxes under `parent` with the shared materials. The list is then
        /// cleared even if it was empty, so each bake starts fresh. Boxes already moved out by
        /// `Group` are not included.
        /// </summary>
        public void Bake(Transform parent, string name)
        {
            EnsureMats();
            // An empty list builds nothing, so a bake with no shapes adds no objects.
            if (boxes.Count > 0) { WorldGen.BuildBoxMeshChunked(parent, name, boxes, lit, glow, false, 18f, false); }
            boxes.Clear();
        }
        /// <summary>
        /// Moves every box added since index `start` into its own mesh under a pivot at `at`, so it
        /// can be animated about that point. Callers note `boxes.Count` just before adding the
        /// moving part. Returns null when `root` is unset or nothing was added since `start`. In
        /// that case the boxes stay in place and are baked static.
        /// </summary>
        public Transform Group(Vector3 at, string name, int start)
        {
            if (root == null || start >= boxes.Count) { return null; }
            EnsureMats();
            tmpBoxes.Clear();
            // Each box in the tail is shifted by `at` into pivot-local coordinates and placed in
            // the shared scratch list.
            for (int i = start; i < boxes.Count; i++) { var b = boxes[i]; b.min -= at; b.max -= at; tmpBoxes.Add(b); }
            // Dropping the tail from `boxes` keeps `Bake` from drawing these boxes a second time.
            boxes.RemoveRange(start, boxes.Count - start);
            var t = VoxelFactory.Pivot(root, at, name);
            WorldGen.BuildBoxMesh(t, name, tmpBoxes, lit, glow, false, false);
            tmpBoxes.Clear();
            return t;
        }
        /// <summary>
        /// Random index below n. For n of 1 or less it returns 0 without drawing, so `r` stays
        /// where it was.
        /// </summary>
        public int Ri(int n) { return n > 1 ? r.Next(n) : 0; }
        /// <summary>
        /// Finds or adds the `MgAmbient` component on `root` the first time, and hands it the theme
        /// only then. It is null whenever `root` is null, which is why callers test it before each
        /// animation call.
        /// </summary>
        public MgAmbient Amb
        {
            get { if (amb == null && root != null) { amb = root.GetComponent<MgAmbient>(); if (amb == null) { amb = root.gameObject.AddComponent<MgAmbient>(); } amb.theme = theme; } return amb; }
        }
        /// <summary>
        /// Scratch list reused by every `Group` call and cleared both before and after use.
        /// </summary>
        static readonly List<WorldGen.Box> tmpBoxes = new List<WorldGen.Box>(256);
        /// <summary>
        /// Creates the two shared materials once, on the first bake or group. It prefers the two
        /// named shaders from Resources. If either shader is missing, it copies the material that
        /// VoxelFactory.Lit or Unlit returns instead. Testing `lit` alone is enough because both
        /// materials are always set together.
        /// </summary>
        static void EnsureMats()
        {
            if (lit != null) { return; }
            var ls = Resources.Load<Shader>("RennemexVertexLit"); var gs = Resources.Load<Shader>("RennemexVertexGlow");
            lit = ls != null ? new Material(ls) : new Material(VoxelFactory.Lit(Color.white));
            glow = gs != null ? new Material(gs) : new Material(VoxelFactory.Unlit(Color.white));
        }
        /// <summary>
        /// Checkerboard floor covering -half..half on X and Z, with tile tops at y and `depth`
        /// deep. Each tile is inset 0.03 per side so the backing slab shows through as grout. The
        /// `half - 0.01` bound keeps float drift from adding an extra row. Example: half 10 and
        /// tile 2 give x = -10, -8 .. 8, which is ten tiles.
        /// </summary>
        public void TiledFloor(float half, float y, float tile, Color a, Color b, float depth = 1.2f)
        {
            for (float x = -half; x < half - 0.01f; x += tile)
            {
                for (float z = -half; z < half - 0.01f; z += tile)
                {
                    // Parity comes from rounded tile indices, not the float position, so
                    // accumulated error cannot flip a tile's colour. Example: half 10, tile 2, x =
                    // -8, z = -10 give indices 1 + 0, which is odd, so colour b.
                    bool alt = (Mathf.RoundToInt((x + half) / tile) + Mathf.RoundToInt((z + half) / tile)) % 2 == 0;
                    Add(new Vector3(x + 0.03f, y - depth, z + 0.03f), new Vector3(x + tile - 0.03f, y, z + tile - 0.03f), Jit(alt ? a : b, 0.025f), false);
                }
            }
            // Backing slab whose top is just under the tile tops (y - 0.05), reaching below them,
            // in b darkened 40%. It fills the gaps between tiles.
            Add(new Vector3(-half, y - depth - 0.6f, -half), new Vector3(half, y - 0.05f, half), Color.Lerp(b, Color.black, 0.4f), false);
            // Surface scatter stays 0.5 inside the edge, with a count that scales with area. For
            // example, half 20 gives round(400 × 0.30) = 120 items.
            GroundDetail(half - 0.5f, y, false, Mathf.RoundToInt(half * half * 0.30f));
        }
        /// <summary>
        /// Square border of four 0.5-thick walls around the -half..half floor, running from 1 below
        /// y to h above it. It also adds crenels, trim and four corner pillars with glowing caps.
        /// </summary>
        public void Rim(float half, float y, float h = 0.6f)
        {
            var stone = Stone; var st2 = Stone2; var tr = Trim;
            float t = 0.5f;
            // The -Z and +Z walls span the full outer width, corners included. The ±X walls fill
            // only the gap between them, so corners are not built twice.
            Add(new Vector3(-half - t, y - 1f, -half - t), new Vector3(half + t, y + h, -half), stone, false);
            Add(new Vector3(-half - t, y - 1f, half), new Vector3(half + t, y + h, half + t), stone, false);
            Add(new Vector3(-half - t, y - 1f, -half), new Vector3(-half, y + h, half), stone, false);
            Add(new Vector3(half, y - 1f, -half), new Vector3(half + t, y + h, half), stone, false);
            // Every 2 units, the +Z wall gets raised Stone2 crenels. The -Z wall gets only a thin
            // trim strip 0.08 high, so that side stays lower than the other three.
            for (float x = -half; x <= half; x += 2f)
            {
                AddC(new Vector3(x, y + h + 0.15f, half + t * 0.5f), new Vector3(0.7f, 0.3f, t + 0.04f), st2, false);
                AddC(new Vector3(x, y + h + 0.04f, -half - t * 0.5f), new Vector3(0.7f, 0.08f, t + 0.04f), tr, false);
            }
            for (float z = -half; z <= half; z += 2f)
            {
                AddC(new Vector3(half + t * 0.5f, y + h + 0.15f, z), new Vector3(t + 0.04f, 0.3f, 0.7f), st2, false);
                AddC(new Vector3(-half - t * 0.5f, y + h + 0.15f, z), new Vector3(t + 0.04f, 0.3f, 0.7f), st2, false);
            }
            // i picks the corner: even i is -X and odd i is +X; i < 2 is -Z, otherwise +Z. Each
            // corner gets a pillar, a trim cap and a glowing Light cube.
            for (int i = 0; i < 4; i++)
            {
                float sx = (i % 2 == 0) ? -1f : 1f; float sz = (i < 2) ? -1f : 1f;
                var p = new Vector3(sx * (half + t * 0.5f), y, sz * (half + t * 0.5f));
                AddC(p + new Vector3(0f, h + 0.6f, 0f), new Vector3(1f, 1.2f + h, 1f), st2, false);
                AddC(p + new Vector3(0f, h * 2f + 0.8f, 0f), new Vector3(1.2f, 0.25f, 1.2f), tr, false);
                AddC(p + new Vector3(0f, h * 2f + 1.15f, 0f), new Vector3(0.45f, 0.45f, 0.45f), Light, true);
            }
        }
        /// <summary>
        /// Round platform of square cells, with tops at y and 1.4 deep. Below it come a tapering
        /// underside, a glowing core, an edge ring and surface scatter. A cell is kept when its
        /// centre is inside the radius, so the outline is stepped.
        /// </summary>
        public void Disk(float radius, float y, Color top, Color top2, float cell = 0.75f)
        {
            for (float x = -radius; x < radius; x += cell)
            {
                for (float z = -radius; z < radius; z += cell)
                {
                    float cx = x + cell * 0.5f, cz = z + cell * 0.5f;
                    float d = Mathf.Sqrt(cx * cx + cz * cz);
                    if (d > radius) { continue; }
                    // The outer 0.8 band uses Trim. Inside it, colours alternate in rings 1.6 wide
                    // by distance. Example: d = 2.5 gives floor(1.56) = 1, which is odd, so top2;
                    // d = 3.3 gives 2, so top.
                    Color c = d > radius - 0.8f ? Trim : Jit((Mathf.FloorToInt(d / 1.6f) % 2 == 0) ? top : top2, 0.02f);
                    Add(new Vector3(x, y - 1.4f, z), new Vector3(x + cell, y, z + cell), c, false);
                }
            }
            // Four underside slabs, each with an 18% smaller radius and 1.1 lower. For radius 10
            // their side lengths are about 13.1, 10.2, 7.4 and 4.5.
            for (int i = 1; i < 5; i++)
            {
                float rr = radius * (1f - i * 0.18f); float yy = y - 1.4f - i * 1.1f;
                AddC(new Vector3(0f, yy, 0f), new Vector3(rr * 1.6f, 1.1f, rr * 1.6f), Jit((i % 2 == 0) ? Stone : Stone2, 0.04f), false);
            }
            // The last underside slab reaches down to y - 6.35. This 1.6-tall glowing cube centred
            // at y - 7.6 hangs just below it, with a small gap.
            AddC(new Vector3(0f, y - 7.6f, 0f), new Vector3(1.2f, 1.6f, 1.2f), Light, true);
            DiskEdge(radius, y);
            // Scatter count scales with area; radius 12 gives round(144 × 0.35) = 50 tries. The
            // round flag drops points outside the circle, so fewer items may land.
            GroundDetail(radius - 1.0f, y, true, Mathf.RoundToInt(radius * radius * 0.35f));
        }
        /// <summary>
        /// Records fog, ambient and sun settings, plus the `Background` fields that `Atmosphere`
        /// changes, so `RestoreLook` can undo a themed look.
        /// </summary>
        public static void SaveLook()
        {
            var bg = Background.I;
            // With no `Background`, the snapshot stores time 0.32, petals on, the other flags off,
            // sun scale 1 and centre at the origin. With no sun, it stores white at intensity 1.
            saved = new MgArena.Look
            {
                ok = true,
                fog = RenderSettings.fog, fogMode = RenderSettings.fogMode, fogS = RenderSettings.fogStartDistance, fogE = RenderSettings.fogEndDistance, fogC = RenderSettings.fogColor,
                aSky = RenderSettings.ambientSkyColor, aEq = RenderSettings.ambientEquatorColor, aGnd = RenderSettings.ambientGroundColor, amb = RenderSettings.ambientMode,
                sunC = RenderSettings.sun != null ? RenderSettings.sun.color : Color.white, sunI = RenderSettings.sun != null ? RenderSettings.sun.intensity : 1f,
                tod = bg != null ? bg.timeOfDay : 0.32f,
                celestial = bg != null && bg.celestial,
                underground = bg != null && bg.underground,
                petals = bg == null || bg.petals,
                sunScale = bg != null ? bg.sunScale : 1f,
                center = bg != null ? bg.center : Vector3.zero,
            };
        }
        /// <summary>
        /// Applies the snapshot once: `ok` is cleared first, so a second call without a new
        /// `SaveLook` does nothing. Sun and `Background` values are skipped when those objects do
        /// not exist at restore time.
        /// </summary>
        public static void RestoreLook()
        {
            if (!saved.ok) { return; }
            saved.ok = false;
            RenderSettings.fog = saved.fog; RenderSettings.fogMode = saved.fogMode; RenderSettings.fogStartDistance = saved.fogS; RenderSettings.fogEndDistance = saved.fogE; RenderSettings.fogColor = saved.fogC;
            RenderSettings.ambientMode = saved.amb; RenderSettings.ambientSkyColor = saved.aSky; RenderSettings.ambientEquatorColor = saved.aEq; RenderSettings.ambientGroundColor = saved.aGnd;
            if (RenderSettings.sun != null) { RenderSettings.sun.color = saved.sunC; RenderSettings.sun.intensity = saved.sunI; }
            var bg = Background.I;
            if (bg != null) { bg.timeOfDay = saved.tod; bg.celestial = saved.celestial; bg.underground = saved.underground; bg.petals = saved.petals; bg.sunScale = saved.sunScale; bg.center = saved.center; }
        }
        /// <summary>
        /// Sets up the `Background` singleton for a theme. Weather is forced off and the centre
        /// moved. Celestial is on for Sky and Clock, petals for Sky and Forest, and underground
        /// never. Sun scale becomes 1 and time of day the theme's `GTod` value. Without a
        /// `Background` it does nothing.
        /// </summary>
        public static void Atmosphere(int theme, Vector3 center)
        {
            var bg = Background.I; if (bg == null) { return; }
            bg.ForceWeather(false, false);
            bg.center = center;
            bg.celestial = (theme == ThemeSky || theme == ThemeClock);
            bg.underground = false;
            bg.petals = (theme == ThemeSky || theme == ThemeForest);
            bg.sunScale = 1f;
            bg.timeOfDay = GradeTod(theme);
            // Each theme's first mood colour is the same value as its `GFog` entry, so the two
            // tables must change together. Sky has no case of its own and uses the default.
            switch (theme)
            {
                case ThemeCorrupt: bg.SetMood(Hex("b49ae0"), Hex("c08aff"), 0f); break;
                case ThemeIce: bg.SetMood(Hex("e0f0fa"), Hex("8ad0ff"), 0f); break;
                case ThemeMine: bg.SetMood(Hex("e8c8a0"), Hex("ffb87a"), 0f); break;
                case ThemeCrypt: bg.SetMood(Hex("a8d8c8"), Hex("7ae0c0"), 0f); break;
                case ThemeSea: bg.SetMood(Hex("cfe8f6"), Hex("5ab8ff"), 0f); break;
                case ThemeForest: bg.SetMood(Hex("d4f0dc"), Hex("6ad8a8"), 0f); break;
                case ThemeVolcano: bg.SetMood(Hex("f0a878"), Hex("ff8a4a"), 0f); break;
                case ThemeDesert: bg.SetMood(Hex("fbe4bc"), Hex("ffc06a"), 0f); break;
                case ThemeFrozen: bg.SetMood(Hex("a8d0f0"), Hex("6affd0"), 0f); break;
                case ThemeClock: bg.SetMood(Hex("f8e8cc"), Hex("ffc87a"), 0f); break;
                default: bg.SetMood(Hex("dcecff"), Hex("6ab8ff"), 0f); break;
            }
        }
        /// <summary>
        /// Turns on linear fog. The five themes listed get a nearer band, 70 to 200 instead of 90
        /// to 260. Fog colour is left to `Grade`.
        /// </summary>
        public static void FogFor(int theme)
        {
            RenderSettings.fog = true;
            RenderSettings.fogMode = FogMode.Linear;
            bool closeFog = (theme == ThemeMine || theme == ThemeCrypt || theme == ThemeCorrupt || theme == ThemeVolcano || theme == ThemeFrozen);
            RenderSettings.fogStartDistance = closeFog ? 70f : 90f;
            RenderSettings.fogEndDistance = closeFog ? 200f : 260f;
        }

        /// <summary>
        /// Drops the vertical part and normalises. Anything shorter than 0.01 becomes +Z, so later
        /// side vectors and LookRotation never see a zero vector.
        /// </summary>
        Vector3 Flat(Vector3 v) { v.y = 0f; return v.sqrMagnitude > 0.0001f ? v.normalized : Vector3.forward; }

        /// <summary>
        /// Column on p: a two-step plinth, then a shaft h tall whose base is at p.y + 0.6. Four
        /// thin strips run down its faces, and a trim band, a cap and an optional glowing gem sit
        /// on top.
        /// </summary>
        public void Column(Vector3 p, float h, float w = 1f, bool gem = true)
        {
            var a = Stone; var b = Stone2; var c = Trim;
            AddC(p + new Vector3(0f, 0.2f, 0f), new Vector3(w * 1.7f, 0.4f, w * 1.7f), b, false);
            AddC(p + new Vector3(0f, 0.5f, 0f), new Vector3(w * 1.4f, 0.2f, w * 1.4f), a, false);
            AddC(p + new Vector3(0f, 0.6f + h * 0.5f, 0f), new Vector3(w, h, w), Jit(a, 0.03f), false);
            for (int i = 0; i < 4; i++)
            {
                float ang = i * Mathf.PI * 0.5f;
                var off = new Vector3(Mathf.Cos(ang), 0f, Mathf.Sin(ang));
                // Each strip is thin (0.04) along the direction it sits from the centre and 0.14
                // across, so it lies flat against its face of the shaft.
                AddC(p + off * (w * 0.5f) + new Vector3(0f, 0.6f + h * 0.5f, 0f), new Vector3(Mathf.Abs(off.x) > 0.5f ? 0.04f : 0.14f, h * 0.9f, Mathf.Abs(off.z) > 0.5f ? 0.04f : 0.14f), b, false);
            }
            AddC(p + new Vector3(0f, 0.7f + h, 0f), new Vector3(w * 1.35f, 0.22f, w * 1.35f), c, false);
            AddC(p + new Vector3(0f, 0.92f + h, 0f), new Vector3(w * 1.6f, 0.24f, w * 1.6f), a, false);
            if (gem) { AddC(p + new Vector3(0f, 1.3f + h, 0f), new Vector3(w * 0.45f, w * 0.55f, w * 0.45f), Light, true); }
        }
        /// <summary>
        /// Pole with a banner hanging from a sideways crossbar. `facing` is an angle in radians on
        /// the XZ plane, with cos to X and sin to Z. `f` is that direction, and `sd` is the
        /// perpendicular the cloth spreads along. Extents use |sd|, so the cloth is exact for
        /// axis-aligned facings and turns into a wider square block for diagonal ones.
        /// </summary>
        public void Banner(Vector3 p, Color c, float h = 4f, float facing = 0f)
        {
            var pole = Hex("8a6a4a"); var gold = Hex("e8c060");
            AddC(p + new Vector3(0f, h * 0.5f, 0f), new Vector3(0.16f, h, 0.16f), pole, false);
            AddC(p + new Vector3(0f, h + 0.15f, 0f), new Vector3(0.3f, 0.3f, 0.3f), gold, true);
            var f = new Vector3(Mathf.Cos(facing), 0f, Mathf.Sin(facing));
            var sd = new Vector3(-f.z, 0f, f.x);
            float wd = 1.3f;
            var top = p + new Vector3(0f, h - 0.25f, 0f) + sd * (wd * 0.5f + 0.08f);
            AddC(top, new Vector3(Mathf.Abs(sd.x) * wd + 0.08f, 0.1f, Mathf.Abs(sd.z) * wd + 0.08f), gold, false);
            // Everything added after this point becomes the swaying group: cloth, hem, both
            // emblems and the tassels. The pole and crossbar stay static.
            int banner = boxes.Count;
            var body = top + new Vector3(0f, -1f, 0f);
            AddC(body, new Vector3(Mathf.Abs(sd.x) * wd + 0.06f, 1.9f, Mathf.Abs(sd.z) * wd + 0.06f), c, false);
            var hem = Color.Lerp(c, Color.black, 0.35f);
            AddC(body + new Vector3(0f, -0.8f, 0f) + f * 0.01f, new Vector3(Mathf.Abs(sd.x) * wd + 0.07f, 0.16f, Mathf.Abs(sd.z) * wd + 0.07f), hem, false);
            // The emblem is drawn twice, 0.03 in front of the cloth and 0.03 behind it, so it
            // shows from both sides.
            AddC(body + new Vector3(0f, 0.2f, 0f) + f * 0.03f, new Vector3(Mathf.Abs(sd.x) * 0.5f + 0.07f, 0.5f, Mathf.Abs(sd.z) * 0.5f + 0.07f), Color.Lerp(c, Color.white, 0.55f), true);
            AddC(body + new Vector3(0f, 0.2f, 0f) - f * 0.03f, new Vector3(Mathf.Abs(sd.x) * 0.5f + 0.07f, 0.5f, Mathf.Abs(sd.z) * 0.5f + 0.07f), Color.Lerp(c, Color.white, 0.55f), true);
            for (int i = 0; i < 4; i++)
            {
                // Four tassels spread across the width at (i - 1.5) quarter-widths; odd ones hang
                // 0.12 lower.
                var t = body + sd * ((i - 1.5f) * wd / 4f) + new Vector3(0f, -1.05f - (i % 2) * 0.12f, 0f);
                AddC(t, new Vector3(Mathf.Abs(sd.x) * 0.22f + 0.05f, 0.24f, Mathf.Abs(sd.z) * 0.22f + 0.05f), hem, false);
            }
            // Animated only while `root` exists and this instance has grouped fewer than 40
            // banners.
            if (root != null && animBanners < 40)
            {
                animBanners++;
                // The pivot sits at the crossbar so the sway swings the cloth from its top. Sway
                // timings use UnityEngine.Random and leave `r` alone.
                var sway = Group(top, "Estandarte", banner);
                if (Amb != null) { Amb.Sway(sway, sd, Random.Range(6f, 10f), Random.Range(0.28f, 0.42f)); }
            }
        }
        /// <summary>
        /// Stone pedestal, dark bowl and trim rim, then three glowing flame boxes, each lighter
        /// than the last. Up to 32 flames per instance are grouped at the bowl top (p.y + 1.14) and
        /// flicker. Later flames are baked static.
        /// </summary>
        public void Brazier(Vector3 p, Color flame)
        {
            AddC(p + new Vector3(0f, 0.45f, 0f), new Vector3(0.36f, 0.9f, 0.36f), Stone2, false);
            AddC(p + new Vector3(0f, 0.95f, 0f), new Vector3(0.9f, 0.18f, 0.9f), Hex("5a4a3a"), false);
            AddC(p + new Vector3(0f, 1.08f, 0f), new Vector3(0.75f, 0.1f, 0.75f), Trim, false);
            int fl = boxes.Count;
            AddC(p + new Vector3(0f, 1.3f, 0f), new Vector3(0.5f, 0.35f, 0.5f), flame, true);
            AddC(p + new Vector3(0f, 1.58f, 0f), new Vector3(0.3f, 0.3f, 0.3f), Color.Lerp(flame, Color.white, 0.5f), true);
            AddC(p + new Vector3(0.08f, 1.82f, -0.05f), new Vector3(0.14f, 0.2f, 0.14f), Color.Lerp(flame, Color.white, 0.75f), true);
            if (root != null && animBraziers < 32)
            {
                animBraziers++;
                var fire = Group(p + new Vector3(0f, 1.14f, 0f), "Chama", fl);
                if (Amb != null) { Amb.Flicker(fire, 0.22f, Random.Range(1.1f, 1.6f)); }
            }
        }

        /// <summary>
        /// Cluster of 3 to 5 glowing shards on a stone base. Shard 0 is central, 1.6 × size tall
        /// and the widest. The others stand on a ring at 0.35 × size, evenly spaced with up to 0.8
        /// rad of jitter. Every shard gets a lighter tip.
        /// </summary>
        public void Crystal(Vector3 p, float size, Color c)
        {
            int n = 3 + r.Next(3);
            for (int i = 0; i < n; i++)
            {
                float a = (i / (float)n) * Mathf.PI * 2f + Rf(0f, 0.8f);
                float rad = i == 0 ? 0f : size * 0.35f;
                var b = p + new Vector3(Mathf.Cos(a) * rad, 0f, Mathf.Sin(a) * rad);
                float h = size * (i == 0 ? 1.6f : Rf(0.7f, 1.2f));
                float w = size * (i == 0 ? 0.42f : 0.28f);
                AddC(b + new Vector3(0f, h * 0.4f, 0f), new Vector3(w, h * 0.8f, w), Jit(c, 0.08f), true);
                AddC(b + new Vector3(0f, h * 0.85f, 0f), new Vector3(w * 0.6f, h * 0.2f, w * 0.6f), Color.Lerp(c, Color.white, 0.45f), true);
            }
            AddC(p + new Vector3(0f, 0.08f, 0f), new Vector3(size * 1.1f, 0.16f, size * 1.1f), Stone2, false);
        }
        /// <summary>
        /// Cloud of 4 to 7 flat boxes scattered around p within ±size on X, ±0.6 size on Z and a
        /// small vertical spread. The boxes alternate between two theme colours, and unlisted
        /// themes use the default pair.
        /// </summary>
        public void Cloud(Vector3 p, float size)
        {
            Color a, b;
            switch (theme)
            {
                case ThemeCorrupt: a = Hex("8a6ab0"); b = Hex("6a4a90"); break;
                case ThemeVolcano: a = Hex("5a4a48"); b = Hex("463a38"); break;
                case ThemeFrozen: a = Hex("8a9ab8"); b = Hex("6e7e9c"); break;
                case ThemeDesert: a = Hex("fff4e0"); b = Hex("f4e2c4"); break;
                case ThemeClock: a = Hex("fffaf0"); b = Hex("f4e8d4"); break;
                default: a = Hex("ffffff"); b = Hex("e8f0ff"); break;
            }
            int n = 4 + r.Next(4);
            for (int i = 0; i < n; i++)
            {
                var c = p + new Vector3(Rf(-1f, 1f) * size, Rf(-0.2f, 0.3f) * size * 0.5f, Rf(-0.6f, 0.6f) * size);
                float s = size * Rf(0.5f, 0.9f);
                AddC(c, new Vector3(s * 1.4f, s * 0.6f, s), i % 2 == 0 ? a : b, false);
            }
        }
        /// <summary>
        /// Floating island whose top surface is at c.y. It is built from five stacked 0.8-thick
        /// slabs that shrink downward, a hanging rock tip and a theme-chosen decoration. Where a
        /// theme has two variants, `tree` picks between them.
        /// </summary>
        public void Island(Vector3 c, float rad, Color top, bool tree = true)
        {
            Color rock, rock2;
            switch (theme)
            {
                case ThemeCorrupt: rock = Hex("3a2c54"); break;
                case ThemeIce: case ThemeFrozen: rock = Hex("9ab8cc"); break;
                case ThemeVolcano: rock = Hex("3a302e"); break;
                case ThemeDesert: rock = Hex("c8a46a"); break;
                case ThemeClock: rock = Hex("a89880"); break;
                case ThemeForest: rock = Hex("7a7a62"); break;
                default: rock = Hex("8a7a6a"); break;
            }
            // From Volcano on (Volcano, Desert, Frozen, Clock), the passed `top` colour is ignored
            // and the theme's Grass colour is used.
            if (theme >= ThemeVolcano) { top = Grass; }
            rock2 = Color.Lerp(rock, Color.black, 0.18f);
            float topY = c.y;
            for (int i = 0; i < 5; i++)
            {
                // Slab i has radius rad × (1 - 0.19 i); rad 4 gives 4, 3.24, 2.48, 1.72 and 0.96.
                // Only slab 0 uses the top colour. X extent is 2r and Z extent 1.8r, so islands
                // come out slightly oval.
                float r = rad * (1f - i * 0.19f);
                float h = 0.8f;
                AddC(new Vector3(c.x, topY - h * 0.5f - i * h, c.z), new Vector3(r * 2f, h, r * 1.8f), i == 0 ? Jit(top, 0.04f) : Jit(i % 2 == 0 ? rock : rock2, 0.04f), false);
            }
            AddC(new Vector3(c.x, topY - 4.6f, c.z), new Vector3(rad * 0.3f, 1.4f, rad * 0.3f), rock2, false);
            // Green themes get six grass strands hanging round the rim. With `tree`, Forest adds
            // an elf tree and the others a plain tree. All other themes get one centred prop, and
            // Crypt and Mine fall through to a Trim crystal.
            if (Green)
            {
                Color grass = theme == ThemeForest ? Hex("4aa84a") : Hex("6fbf4a");
                for (int i = 0; i < 6; i++)
                {
                    float a = (i / 6f) * Mathf.PI * 2f;
                    AddC(new Vector3(c.x + Mathf.Cos(a) * rad * 0.92f, topY - 0.9f, c.z + Mathf.Sin(a) * rad * 0.82f), new Vector3(0.3f, Rf(0.6f, 1.4f), 0.3f), grass, false);
                }
                if (tree)
                {
                    var tp = new Vector3(c.x + Rf(-rad, rad) * 0.3f, topY, c.z + Rf(-rad, rad) * 0.3f);
                    if (theme == ThemeForest) { ElfTree(tp, Rf(2.6f, 4f)); }
                    else { Tree(tp, Rf(2.2f, 3.6f)); }
                }
            }
            else if (theme == ThemeCorrupt) { Spire(new Vector3(c.x, topY, c.z), Rf(2f, 4f)); }
            else if (theme == ThemeIce) { IceSpike(new Vector3(c.x, topY, c.z), Rf(1.6f, 3f)); }
            else if (theme == ThemeFrozen) { if (tree) { Pine(new Vector3(c.x, topY, c.z), Rf(2.4f, 3.8f)); } else { IceSpike(new Vector3(c.x, topY, c.z), Rf(1.4f, 2.6f)); } }
            else if (theme == ThemeVolcano) { ObsidianShard(new Vector3(c.x, topY, c.z), Rf(1.6f, 3.2f)); }
            else if (theme == ThemeDesert) { if (tree) { Palm(new Vector3(c.x, topY, c.z), Rf(2.6f, 3.8f)); } else { BrokenColumn(new Vector3(c.x, topY, c.z), Rf(1.2f, 2.4f)); } }
            else if (theme == ThemeClock) { LampPost(new Vector3(c.x, topY, c.z), Rf(1.6f, 2.4f)); }
            else { Crystal(new Vector3(c.x, topY, c.z), 0.7f, Trim); }
        }
        /// <summary>
        /// Trunk h tall on p with a two-tier crown. The crown colours and an optional glowing fruit
        /// are chosen from `r` with 35%, 50% and 50% odds.
        /// </summary>
        public void Tree(Vector3 p, float h)
        {
            float tw = Rf(0.45f, 0.65f);
            AddC(p + new Vector3(0f, h * 0.5f, 0f), new Vector3(tw, h, tw), Jit(Hex("efe6d4"), 0.03f), false);
            Color crown = r.NextDouble() < 0.35 ? Hex("ffd86a") : Hex("9be070");
            Color crown2 = r.NextDouble() < 0.5 ? Hex("fff2c0") : Hex("7acb52");
            float cw = Rf(2f, 2.8f);
            AddC(p + new Vector3(0f, h + 0.4f, 0f), new Vector3(cw, 1.2f, cw), Jit(crown, 0.06f), false);
            AddC(p + new Vector3(Rf(-0.3f, 0.3f), h + 1.3f, Rf(-0.3f, 0.3f)), new Vector3(cw * 0.66f, 0.9f, cw * 0.66f), Jit(crown2, 0.06f), false);
            if (r.NextDouble() < 0.5) { AddC(p + new Vector3(cw * 0.42f, h - 0.3f, 0f), new Vector3(0.16f, 0.2f, 0.16f), Hex("fff0a0"), true); }
        }
        /// <summary>
        /// Stack of 0.8-high blocks, each 84% as wide as the one below, drifting on X by up to
        /// ±0.12 per step. The block count is round(h / 0.8) but at least 2; h 4 gives 5 blocks,
        /// the top one about 0.6 wide. Odd blocks carry a glowing strip on their +X face.
        /// </summary>
        public void Spire(Vector3 p, float h) // purple corruption spire
        {
            Color a = Hex("3a2c54"), b = Hex("2a1e40"), glowC = Hex("d080ff");
            float size = 1.2f;
            float yy = p.y, lean = 0f;
            int n = Mathf.Max(2, Mathf.RoundToInt(h / 0.8f));
            for (int i = 0; i < n; i++)
            {
                lean += Rf(-0.12f, 0.12f);
                AddC(new Vector3(p.x + lean, yy + 0.4f, p.z), new Vector3(size, 0.82f, size), (i % 2 == 0) ? a : b, false);
                if (i % 2 == 1) { AddC(new Vector3(p.x + lean + size * 0.5f, yy + 0.4f, p.z), new Vector3(0.05f, 0.5f, 0.12f), glowC, true); }
                yy += 0.8f; size *= 0.84f;
            }
            AddC(new Vector3(p.x + lean, yy + 0.25f, p.z), new Vector3(0.35f, 0.5f, 0.35f), glowC, true);
        }
        /// <summary>
        /// Four equal segments totalling h. The first is 0.4 h wide and each next one is 68% of the
        /// last; only the top segment glows.
        /// </summary>
        public void IceSpike(Vector3 p, float h)
        {
            Color a = Hex("bfe8ff"), b = Hex("8fd0f4");
            float w = h * 0.4f;
            float yy = p.y;
            for (int i = 0; i < 4; i++)
            {
                float sh = h / 4f;
                AddC(new Vector3(p.x, yy + sh * 0.5f, p.z), new Vector3(w, sh, w), (i % 2 == 0) ? a : b, i == 3);
                yy += sh; w *= 0.68f;
            }
        }
        /// <summary>
        /// Post with a glowing Light box between two trim plates, all centred on p.
        /// </summary>
        public void Lantern(Vector3 p, float h = 2.2f)
        {
            AddC(p + new Vector3(0f, h * 0.5f, 0f), new Vector3(0.14f, h, 0.14f), Stone, false);
            AddC(p + new Vector3(0f, h + 0.1f, 0f), new Vector3(0.4f, 0.12f, 0.4f), Trim, false);
            AddC(p + new Vector3(0f, h + 0.36f, 0f), new Vector3(0.26f, 0.36f, 0.26f), Light, true);
            AddC(p + new Vector3(0f, h + 0.6f, 0f), new Vector3(0.36f, 0.1f, 0.36f), Trim, false);
        }
        /// <summary>
        /// Segmented trunk of round(h / 0.8) parts, at least 3, with a small X random walk and a 4%
        /// taper per part. Parts overlap by 0.02 to hide seams. A three-tier crown and two glowing
        /// fruits sit on top.
        /// </summary>
        public void ElfTree(Vector3 p, float h)
        {
            Color bark = Hex("e8dcc0"), bark2 = Hex("cfc0a0");
            float tw = Rf(0.5f, 0.7f);
            float lean = 0f;
            int n = Mathf.Max(3, Mathf.RoundToInt(h / 0.8f));
            for (int i = 0; i < n; i++)
            {
                lean += Rf(-0.06f, 0.06f);
                float seg = h / n;
                float w = tw * (1f - i * 0.04f);
                AddC(p + new Vector3(lean, i * seg + seg * 0.5f, 0f), new Vector3(w, seg + 0.02f, w), (i % 2 == 0) ? bark : bark2, false);
            }
            var crownAt = p + new Vector3(lean, h, 0f);
            Color leaf = Hex("8ad86a"), leaf2 = Hex("b8f08a"), star = Hex("ffe08a");
            AddC(crownAt + new Vector3(0f, 0.3f, 0f), new Vector3(3.2f, 1f, 2.8f), Jit(leaf, 0.05f), false);
            AddC(crownAt + new Vector3(Rf(-0.3f, 0.3f), 1.1f, Rf(-0.3f, 0.3f)), new Vector3(2.4f, 0.9f, 2.2f), Jit(leaf2, 0.05f), false);
            AddC(crownAt + new Vector3(0f, 1.8f, 0f), new Vector3(1.2f, 0.6f, 1.2f), Jit(star, 0.05f), false);
            AddC(crownAt + new Vector3(1.2f, -0.35f, 0.4f), new Vector3(0.18f, 0.24f, 0.18f), Hex("fff4b0"), true);
            AddC(crownAt + new Vector3(-1.1f, -0.4f, -0.5f), new Vector3(0.18f, 0.24f, 0.18f), Hex("c8ffb0"), true);
        }
        /// <summary>
        /// Trunk 0.4 h tall, then four needle tiers at 0.3, 0.5, 0.7 and 0.9 of h. Their widths are
        /// 2.4, 1.8, 1.2 and 0.6, and each carries a thin snow plate on top.
        /// </summary>
        public void Pine(Vector3 p, float h)
        {
            AddC(p + new Vector3(0f, h * 0.2f, 0f), new Vector3(0.4f, h * 0.4f, 0.4f), Hex("6a4a32"), false);
            Color needle = Hex("2f5a4a"), needle2 = Hex("3a6a58"), snow = Hex("f4faff");
            for (int i = 0; i < 4; i++)
            {
                float w = Mathf.Lerp(2.4f, 0.6f, i / 3f);
                float yy = h * 0.3f + i * h * 0.2f;
                AddC(p + new Vector3(0f, yy, 0f), new Vector3(w, h * 0.2f, w), (i % 2 == 0) ? needle : needle2, false);
                AddC(p + new Vector3(0f, yy + h * 0.1f + 0.04f, 0f), new Vector3(w * 0.7f, 0.1f, w * 0.7f), snow, false);
            }
        }
        /// <summary>
        /// Dark shard of four segments. Width starts at 0.36 h and shrinks to 70% each step, with
        /// an X random walk. Segment 1 carries a glowing vein on its +X face, and a flat slab marks
        /// the base.
        /// </summary>
        public void ObsidianShard(Vector3 p, float h)
        {
            Color a = Hex("2a2224"), b = Hex("3a3034"), vein = Hex("ff7a2a");
            float w = h * 0.36f;
            float yy = p.y, lean = 0f;
            for (int i = 0; i < 4; i++)
            {
                float sh = h / 4f;
                lean += Rf(-0.1f, 0.1f);
                AddC(new Vector3(p.x + lean, yy + sh * 0.5f, p.z), new Vector3(w, sh, w * 0.8f), (i % 2 == 0) ? a : b, false);
                if (i == 1) { AddC(new Vector3(p.x + lean + w * 0.5f, yy + sh * 0.5f, p.z), new Vector3(0.06f, sh * 0.8f, 0.14f), vein, true); }
                yy += sh; w *= 0.7f;
            }
            AddC(new Vector3(p.x, p.y + 0.06f, p.z), new Vector3(h * 0.6f, 0.12f, h * 0.6f), Hex("3a2a24"), false);
        }
        /// <summary>
        /// Six trunk segments bent along X by bend × t² × 0.4 h, so the lean grows toward the top.
        /// The crown sits at the full bend, t = 1. Four frond pairs point 0.4 rad off the axes,
        /// each with an inner flat leaf and a lower outer one.
        /// </summary>
        public void Palm(Vector3 p, float h)
        {
            Color trunk = Hex("a8845a"), trunk2 = Hex("8a6a44");
            float bend = Rf(-0.5f, 0.5f);
            int n = 6;
            for (int i = 0; i < n; i++)
            {
                float t = i / (float)n;
                // Here t runs from 0 to 5/6, so the top segment falls a little short of the crown
                // offset. Example: h 3 and bend 0.5 give about 0.42 at the top segment against 0.6
                // at the crown.
                AddC(p + new Vector3(bend * t * t * h * 0.4f, (i + 0.5f) * h / n, 0f), new Vector3(0.36f, h / n + 0.02f, 0.36f), (i % 2 == 0) ? trunk : trunk2, false);
            }
            var top = p + new Vector3(bend * h * 0.4f, h, 0f);
            Color leaf = Hex("6ab84a"), leaf2 = Hex("8ad05a");
            for (int i = 0; i < 4; i++)
            {
                float ang = i * Mathf.PI * 0.5f + 0.4f;
                var d = new Vector3(Mathf.Cos(ang), 0f, Mathf.Sin(ang));
                AddC(top + d * 0.9f + new Vector3(0f, 0.05f, 0f), new Vector3(Mathf.Abs(d.x) * 1.6f + 0.4f, 0.12f, Mathf.Abs(d.z) * 1.6f + 0.4f), (i % 2 == 0) ? leaf : leaf2, false);
                AddC(top + d * 1.8f + new Vector3(0f, -0.3f, 0f), new Vector3(Mathf.Abs(d.x) * 0.7f + 0.3f, 0.12f, Mathf.Abs(d.z) * 0.7f + 0.3f), leaf, false);
            }
            AddC(top + new Vector3(0f, -0.2f, 0f), new Vector3(0.5f, 0.3f, 0.5f), Hex("6a4a2a"), false);
        }
        /// <summary>
        /// Low plinth, a stub column h tall, a capital piece shifted off-centre, and two fallen
        /// blocks beside it.
        /// </summary>
        public void BrokenColumn(Vector3 p, float h)
        {
            var a = Stone; var b = Stone2;
            AddC(p + new Vector3(0f, 0.15f, 0f), new Vector3(1.4f, 0.3f, 1.4f), b, false);
            AddC(p + new Vector3(0f, 0.3f + h * 0.5f, 0f), new Vector3(0.8f, h, 0.8f), Jit(a, 0.04f), false);
            AddC(p + new Vector3(0.15f, 0.3f + h + 0.1f, 0f), new Vector3(0.5f, 0.2f, 0.6f), a, false);
            AddC(p + new Vector3(1.2f, 0.3f, 0.4f), new Vector3(1.6f, 0.6f, 0.6f), Jit(a, 0.05f), false);
            AddC(p + new Vector3(-0.9f, 0.18f, -0.6f), new Vector3(0.5f, 0.36f, 0.5f), b, false);
        }
        /// <summary>
        /// Iron base and post with a brass collar, and a glowing lamp box between two brass plates
        /// at the top.
        /// </summary>
        public void LampPost(Vector3 p, float h)
        {
            Color brass = Hex("c89a40"), iron = Hex("5a4a3a");
            AddC(p + new Vector3(0f, 0.12f, 0f), new Vector3(0.6f, 0.24f, 0.6f), iron, false);
            AddC(p + new Vector3(0f, h * 0.5f, 0f), new Vector3(0.16f, h, 0.16f), iron, false);
            AddC(p + new Vector3(0f, h * 0.7f, 0f), new Vector3(0.3f, 0.12f, 0.3f), brass, false);
            AddC(p + new Vector3(0f, h + 0.05f, 0f), new Vector3(0.5f, 0.1f, 0.5f), brass, false);
            AddC(p + new Vector3(0f, h + 0.32f, 0f), new Vector3(0.34f, 0.44f, 0.34f), Hex("ffe8a0"), true);
            AddC(p + new Vector3(0f, h + 0.6f, 0f), new Vector3(0.44f, 0.12f, 0.44f), brass, false);
        }
        /// <summary>
        /// Three stacked, jittered blocks at scale s. Green themes add a moss plate and Ice or
        /// Frozen a snow plate. Volcano adds a glowing crack on the +X side; other themes add
        /// nothing.
        /// </summary>
        public void Rock(Vector3 p, float s)
        {
            var a = Stone2; var b = Stone;
            AddC(p + new Vector3(0f, s * 0.35f, 0f), new Vector3(s * 1.6f, s * 0.7f, s * 1.4f), Jit(a, 0.05f), false);
            AddC(p + new Vector3(s * 0.1f, s * 0.85f, -s * 0.05f), new Vector3(s * 1.1f, s * 0.4f, s * 1f), Jit(b, 0.05f), false);
            AddC(p + new Vector3(-s * 0.15f, s * 1.1f, s * 0.1f), new Vector3(s * 0.6f, s * 0.2f, s * 0.6f), Jit(b, 0.04f), false);
            if (Green) { AddC(p + new Vector3(0f, s * 1.06f, 0f), new Vector3(s * 0.9f, 0.06f, s * 0.8f), Hex("7ac85a"), false); }
            else if (theme == ThemeFrozen || theme == ThemeIce) { AddC(p + new Vector3(0f, s * 1.06f, 0f), new Vector3(s * 0.9f, 0.08f, s * 0.8f), Hex("f4faff"), false); }
            else if (theme == ThemeVolcano) { AddC(p + new Vector3(s * 0.8f, s * 0.4f, 0f), new Vector3(0.06f, s * 0.5f, 0.2f), Hex("ff7a2a"), true); }
        }
        /// <summary>
        /// Cube of side s resting on p, with two bands crossing it. Clock uses its own wood and
        /// band colours.
        /// </summary>
        public void Crate(Vector3 p, float s)
        {
            Color wood = theme == ThemeClock ? Hex("b8884a") : Hex("a87a4a");
            Color band = theme == ThemeClock ? Hex("d8a040") : Hex("6a4a2a");
            AddC(p + new Vector3(0f, s * 0.5f, 0f), new Vector3(s, s, s), Jit(wood, 0.05f), false);
            AddC(p + new Vector3(0f, s * 0.5f, 0f), new Vector3(s + 0.04f, s * 0.14f, s + 0.04f), band, false);
            AddC(p + new Vector3(0f, s * 0.5f, 0f), new Vector3(s * 0.14f, s + 0.04f, s + 0.04f), band, false);
        }

        /// <summary>
        /// Ground plane far below the arena, spanning -half..half. Themes from Forest up are
        /// handled by `AbyssNew`. Sea gets 10-unit water tiles. Corrupt, Crypt and Mine get a dark
        /// slab with 26 glowing patches in the middle 70%. Sky and Ice get a pale slab with 30
        /// clouds.
        /// </summary>
        public void Abyss(float y, float half)
        {
            if (theme >= ThemeForest) { AbyssNew(y, half); return; }
            if (theme == ThemeSea)
            {
                for (float x = -half; x < half; x += 10f)
                {
                    for (float z = -half; z < half; z += 10f)
                    {
                        // Tile parity comes from truncated grid indices. For example, half 60
                        // gives x = -60, -50 .. 50, which are indices -6 .. 5.
                        bool a = ((int)(x / 10f) + (int)(z / 10f)) % 2 == 0;
                        Add(new Vector3(x, y - 1f, z), new Vector3(x + 10f, y, z + 10f), a ? Hex("3a9ad8") : Hex("2f88c8"), false);
                    }
                }
                return;
            }
            if (theme == ThemeCorrupt || theme == ThemeCrypt || theme == ThemeMine)
            {
                Color dark = theme == ThemeCorrupt ? Hex("1a0e2a") : theme == ThemeCrypt ? Hex("0e1a1a") : Hex("1a120e");
                Add(new Vector3(-half, y - 1f, -half), new Vector3(half, y, half), dark, false);
                for (int i = 0; i < 26; i++)
                {
                    Vector3 p = new Vector3(Rf(-half, half) * 0.7f, y + 0.1f, Rf(-half, half) * 0.7f);
                    AddC(p, new Vector3(Rf(1f, 3f), 0.1f, Rf(1f, 3f)), (theme == ThemeMine) ? Hex("ff7a2a") : Trim, true);
                }
                return;
            }
            Add(new Vector3(-half, y - 1.2f, -half), new Vector3(half, y, half), (theme == ThemeIce) ? Hex("e4f2ff") : Hex("f4f8ff"), false);
            for (int i = 0; i < 30; i++)
            {
                Cloud(new Vector3(Rf(-half, half) * 0.8f, y + 0.4f, Rf(-half, half) * 0.8f), Rf(2f, 4.5f));
            }
        }
        /// <summary>
        /// Ring of 14 set pieces just outside the arena, followed by clouds, the abyss and the
        /// vista. Pieces are evenly spaced by angle with ±0.15 rad jitter, at distance inner +
        /// 6..14. A piece counts as south when z &lt; -0.4 inner. South pieces sit 5 to 9 below y 0
        /// instead of within ±3, which keeps that side low.
        /// </summary>
        public void Backdrop(float inner, float fallY)
        {
            int n = 14;
            for (int k = 0; k < n; k++)
            {
                float ang = (k / (float)n) * Mathf.PI * 2f + Rf(-0.15f, 0.15f);
                float rr = inner + Rf(6f, 14f);
                var p = new Vector3(Mathf.Cos(ang) * rr, 0f, Mathf.Sin(ang) * rr);
                bool south = p.z < -inner * 0.4f;
                float yTop = south ? Rf(-9f, -5f) : Rf(-3f, 3f);
                // The prop depends on k (every 2nd or 3rd slot) and on south. South slots never
                // get the tall column, spire or spike forms, and in the default case they get
                // nothing.
                switch (theme)
                {
                    case ThemeSky:
                        if (k % 3 == 0 && !south) { Column(new Vector3(p.x, yTop, p.z), Rf(5f, 9f), 1.2f, true); }
                        else { Island(new Vector3(p.x, yTop, p.z), Rf(2.5f, 4.5f), Hex("7acb52"), true); }
                        break;
                    case ThemeCorrupt:
                        if (!south && k % 2 == 0) { Spire(new Vector3(p.x, yTop - 4f, p.z), Rf(8f, 14f)); }
                        else { Island(new Vector3(p.x, yTop, p.z), Rf(2.5f, 4f), Hex("5a3a7a"), false); }
                        break;
                    case ThemeIce:
                        if (!south) { IceSpike(new Vector3(p.x, yTop - 3f, p.z), Rf(5f, 10f)); }
                        else { Island(new Vector3(p.x, yTop, p.z), Rf(2.5f, 4f), Hex("f4faff"), false); }
                        break;
                    case ThemeSea:
                        Island(new Vector3(p.x, -2.5f, p.z), Rf(3f, 5f), Hex("ecdca4"), true);
                        break;
                    case ThemeForest:
                    case ThemeVolcano:
                    case ThemeDesert:
                    case ThemeFrozen:
                    // All five newer themes share one per-slot handler.
                    case ThemeClock:
                        BackdropNew(k, p, yTop, south);
                        break;
                    default:
                        if (!south)
                        {
                            float w = Rf(6f, 12f);
                            AddC(new Vector3(p.x, yTop + w * 0.5f - 6f, p.z), new Vector3(Rf(3f, 6f), w, Rf(3f, 6f)), Jit(Stone2, 0.06f), false);
                            AddC(new Vector3(p.x, yTop + w - 6f + 0.2f, p.z), new Vector3(Rf(2f, 4f), 0.4f, Rf(2f, 4f)), Jit(Stone, 0.06f), false);
                            Crystal(new Vector3(p.x, yTop + w - 5.6f, p.z), Rf(0.6f, 1.1f), Trim);
                        }
                        break;
                }
            }
            // Ten cloud spots at distance inner + 10..30 and height 4..12, lowered by 10 on the -Z
            // side. Positions are drawn from `r` for every theme, but only the listed themes add a
            // cloud.
            for (int i = 0; i < 10; i++)
            {
                float ang = Rf(0f, Mathf.PI * 2f);
                float rr = inner + Rf(10f, 30f);
                var p = new Vector3(Mathf.Cos(ang) * rr, Rf(4f, 12f), Mathf.Sin(ang) * rr);
                if (p.z < 0f) { p.y -= 10f; }
                if (theme == ThemeSky || theme == ThemeIce || theme == ThemeSea || theme == ThemeClock || theme == ThemeVolcano || theme == ThemeFrozen)
                {
                    Cloud(p, Rf(2f, 4f));
                }
            }
            // The abyss top is 8 below fallY and reaches 50 past inner on each side. `Vista` uses
            // the same fallY - 8 as its base.
            Abyss(fallY - 8f, inner + 50f);
            Vista(inner, fallY);
            // Ambient motes around the arena: 46 for Desert, 34 for every other theme.
            if (Amb != null) { Amb.Motes(theme, Vector3.zero, inner + 4f, -2f, 10f, theme == ThemeDesert ? 46 : 34); }
        }
        /// <summary>
        /// Abyss floors for Forest, Volcano, Desert and Frozen; Clock arrives through the default
        /// case.
        /// </summary>
        void AbyssNew(float y, float half)
        {
            switch (theme)
            {
                case ThemeForest:
                    for (float x = -half; x < half; x += 10f)
                    {
                        for (float z = -half; z < half; z += 10f)
                        {
                            bool a = ((int)(x / 10f) + (int)(z / 10f)) % 2 == 0;
                            Add(new Vector3(x, y - 1f, z), new Vector3(x + 10f, y, z + 10f), a ? Hex("3a9a8a") : Hex("348e80"), false);
                        }
                    }
                    // Forty flat pads in the middle 70%; every fifth one also gets a small glowing
                    // bloom.
                    for (int i = 0; i < 40; i++)
                    {
                        var c = new Vector3(Rf(-half, half) * 0.7f, y + 0.06f, Rf(-half, half) * 0.7f);
                        float s = Rf(0.8f, 1.8f);
                        AddC(c, new Vector3(s, 0.1f, s * 0.9f), i % 3 == 0 ? Hex("7ac85a") : Hex("5aa84a"), false);
                        if (i % 5 == 0) { AddC(c + new Vector3(0.2f, 0.16f, 0f), new Vector3(0.3f, 0.2f, 0.3f), Hex("ffb0d8"), true); }
                    }
                    for (int i = 0; i < 10; i++) { Rock(new Vector3(Rf(-half, half) * 0.6f, y - 0.4f, Rf(-half, half) * 0.6f), Rf(1.2f, 2.4f)); }
                    break;
                case ThemeVolcano:
                    // Glowing lava slab whose top is 0.1 below y, so the 0.3-thick crusts centred
                    // on y stand out above it.
                    Add(new Vector3(-half, y - 1f, -half), new Vector3(half, y - 0.1f, half), Hex("ff6a1a"), true);
                    for (int i = 0; i < 70; i++)
                    {
                        var c = new Vector3(Rf(-half, half) * 0.85f, y, Rf(-half, half) * 0.85f);
                        float s = Rf(2f, 6f);
                        AddC(c, new Vector3(s, 0.3f, s * Rf(0.6f, 1f)), Jit(i % 2 == 0 ? Hex("2a2020") : Hex("3a2c28"), 0.06f), false);
                    }
                    for (int i = 0; i < 16; i++) { AddC(new Vector3(Rf(-half, half) * 0.6f, y + 0.05f, Rf(-half, half) * 0.6f), new Vector3(Rf(0.6f, 1.6f), 0.1f, Rf(0.6f, 1.6f)), Hex("ffd27a"), true); }
                    // Six lava bubbles near the centre, each its own group pulsing at a random
                    // rate. Without `Amb`, `Group` is never called and they bake static.
                    for (int i = 0; i < 6; i++)
                    {
                        var c = new Vector3(Rf(-half, half) * 0.4f, y + 0.2f, Rf(-half, half) * 0.4f);
                        int lb = boxes.Count;
                        AddC(c, new Vector3(1.2f, 0.5f, 1.2f), Hex("ffb23a"), true);
                        AddC(c + new Vector3(0f, 0.3f, 0f), new Vector3(0.6f, 0.3f, 0.6f), Hex("fff0a0"), true);
                        if (Amb != null) { Amb.Pulse(Group(c, "BolhaLava", lb), 0.25f, Random.Range(0.4f, 0.8f)); }
                    }
                    break;
                case ThemeDesert:
                    Add(new Vector3(-half, y - 1f, -half), new Vector3(half, y, half), Hex("e0bc80"), false);
                    // 26 dunes, each built from three stacked boxes that get taller and narrower
                    // and step 0.6 along +Z. For k = 0, 1 and 2 the height is 0.3, 0.6 and 0.9 of
                    // h, centred at half that, so every layer rests on y.
                    for (int i = 0; i < 26; i++)
                    {
                        var c = new Vector3(Rf(-half, half) * 0.8f, y, Rf(-half, half) * 0.8f);
                        float w = Rf(6f, 16f);
                        float h = Rf(0.8f, 2.6f);
                        for (int k = 0; k < 3; k++)
                        {
                            AddC(c + new Vector3(0f, h * (0.3f + k * 0.3f) * 0.5f, k * 0.6f), new Vector3(w * (1f - k * 0.25f), h * (0.3f + k * 0.3f), Rf(3f, 5f) * (1f - k * 0.2f)), Jit(k == 2 ? Hex("f0d4a0") : Hex("e8c890"), 0.03f), false);
                        }
                    }
                    for (int i = 0; i < 8; i++) { BrokenColumn(new Vector3(Rf(-half, half) * 0.5f, y, Rf(-half, half) * 0.5f), Rf(1.5f, 3.5f)); }
                    break;
                case ThemeFrozen:
                    for (float x = -half; x < half; x += 10f)
                    {
                        for (float z = -half; z < half; z += 10f)
                        {
                            bool a = ((int)(x / 10f) + (int)(z / 10f)) % 2 == 0;
                            Add(new Vector3(x, y - 1f, z), new Vector3(x + 10f, y, z + 10f), Jit(a ? Hex("bfe0f4") : Hex("aed4ee"), 0.02f), false);
                        }
                    }
                    for (int i = 0; i < 40; i++)
                    {
                        var c = new Vector3(Rf(-half, half) * 0.8f, y + 0.02f, Rf(-half, half) * 0.8f);
                        // Cracks alternate between running along X and along Z.
                        bool horizontal = i % 2 == 0;
                        AddC(c, horizontal ? new Vector3(Rf(2f, 6f), 0.04f, 0.12f) : new Vector3(0.12f, 0.04f, Rf(2f, 6f)), Hex("8ab4d4"), false);
                    }
                    // Three aurora reflections. Each is a chain of 2.3-long glowing strips every
                    // 2.2 along X, following z = z0 + amp × sin(0.08 x + phase). Each chain is
                    // grouped about (0, y, 0) and drifts along +X, and each later band drifts
                    // faster.
                    Color[] aur = { Hex("6affd0"), Hex("5ad8ff"), Hex("c87aff") };
                    for (int b = 0; b < 3; b++)
                    {
                        float z0 = Rf(10f, half * 0.6f);
                        float amp = Rf(4f, 9f);
                        float ph = Rf(0f, 6f);
                        int ab = boxes.Count;
                        for (float x = -half * 0.8f; x < half * 0.8f; x += 2.2f)
                        {
                            AddC(new Vector3(x, y + 0.04f, z0 + Mathf.Sin(x * 0.08f + ph) * amp), new Vector3(2.3f, 0.05f, Rf(0.8f, 1.6f)), aur[b], true);
                        }
                        if (Amb != null) { Amb.Drift(Group(new Vector3(0f, y, 0f), "ReflexoAurora", ab), Vector3.right, 0.6f + b * 0.3f, 4.4f); }
                    }
                    for (int i = 0; i < 14; i++) { IceSpike(new Vector3(Rf(-half, half) * 0.6f, y, Rf(-half, half) * 0.6f), Rf(2f, 5f)); }
                    break;
                // Only Clock reaches here: a cream slab, clouds, and five gears lying flat (axis
                // up) that alternate spin direction and colour. Their Z range, -0.1 half to 0.5
                // half, leans toward +Z.
                default:
                    Add(new Vector3(-half, y - 1.2f, -half), new Vector3(half, y, half), Hex("fff4e4"), false);
                    for (int i = 0; i < 26; i++) { Cloud(new Vector3(Rf(-half, half) * 0.8f, y + 0.4f, Rf(-half, half) * 0.8f), Rf(2f, 4.5f)); }
                    for (int i = 0; i < 5; i++) { Gear(new Vector3(Rf(-half, half) * 0.5f, y + Rf(1f, 4f), Rf(-half * 0.2f, half) * 0.5f), Rf(1.8f, 3.4f), Vector3.up, Rf(8f, 20f) * (i % 2 == 0 ? 1f : -1f), i % 2 == 0 ? Hex("d8a040") : Hex("a8a0a0")); }
                    break;
            }
        }
        /// <summary>
        /// Per-slot prop for the newer themes, given the slot index, ring position, height and
        /// south flag from `Backdrop`.
        /// </summary>
        void BackdropNew(int k, Vector3 p, float yTop, bool south)
        {
            switch (theme)
            {
                case ThemeForest:
                    if (!south && k % 3 == 0) { Rock(new Vector3(p.x, yTop - 3f, p.z), Rf(2f, 3f)); ElfTree(new Vector3(p.x, yTop - 0.6f, p.z), Rf(6f, 9f)); }
                    else { Island(new Vector3(p.x, yTop, p.z), Rf(2.5f, 4.5f), Hex("6fc25a"), true); }
                    break;
                case ThemeVolcano:
                    if (!south && k % 2 == 0) { ObsidianShard(new Vector3(p.x, yTop - 6f, p.z), Rf(9f, 15f)); }
                    else { Island(new Vector3(p.x, yTop, p.z), Rf(2.5f, 4f), Grass, false); }
                    break;
                case ThemeDesert:
                    if (!south && k % 3 == 0) { Obelisk(new Vector3(p.x, yTop - 5f, p.z), Rf(9f, 13f)); }
                    else { Island(new Vector3(p.x, yTop, p.z), Rf(2.5f, 4.5f), Grass, k % 2 == 0); }
                    break;
                case ThemeFrozen:
                    if (!south && k % 3 == 1) { IceSpike(new Vector3(p.x, yTop - 4f, p.z), Rf(6f, 11f)); }
                    else { Island(new Vector3(p.x, yTop, p.z), Rf(2.5f, 4f), Grass, true); }
                    break;
                default:
                    // Every third non-south Clock slot gets a gear whose axis is Flat(-p),
                    // pointing at the arena centre. Its spin direction alternates with k; other
                    // slots get an island.
                    if (!south && k % 3 == 0) { Gear(new Vector3(p.x, yTop + Rf(1f, 4f), p.z), Rf(2f, 3.4f), Flat(-p), Rf(10f, 25f) * (k % 2 == 0 ? 1f : -1f), Hex("d8a040")); }
                    else { Island(new Vector3(p.x, yTop, p.z), Rf(2.5f, 4f), Grass, false); }
                    break;
            }
        }

        /// <summary>
        /// Three landmarks, A, B and C, on circles around the centre at base height fallY - 8.
        /// Shapes that need world height add -baseY to come back to y 0. For example, A + (0,
        /// -baseY + 4, 0) sits at y 4.
        /// </summary>
        public void Vista(float inner, float fallY)
        {
            float baseY = fallY - 8f;
            Vector3 At(float deg, float n)
            {
                float a = deg * Mathf.Deg2Rad;
                return new Vector3(Mathf.Cos(a) * n, baseY, Mathf.Sin(a) * n);
            }
            // Picks one of three angle layouts, in degrees on the XZ plane. Every angle lies
            // between 12 and 168, so every landmark lands on +Z. In layout 0, B is 32 or 148 and C
            // goes to the opposite side: B at 32 gives C at 160. Only layout 0 makes the extra
            // draw for B. A is farthest out and C nearest.
            int pick = Ri(3);
            float dA = pick == 1 ? 62f : pick == 0 ? 90f : 118f,
                  dB = pick == 1 ? 132f : pick == 0 ? (Ri(2) == 0 ? 32f : 148f) : 48f,
                  dC = pick == 1 ? 12f : pick == 0 ? (dB < 90f ? 160f : 20f) : 168f;
            var A = At(dA, inner + Rf(18f, 26f));
            var B = At(dB, inner + Rf(14f, 22f));
            var C = At(dC, inner + Rf(10f, 16f));
            // Drawn for every theme, even those that never read it.
            int alt = Ri(2);
            switch (theme)
            {
                case ThemeForest: // a waterfall, a giant tree or a second fall, a giant tree
                    // The lip is 2..6 above y 0 and the drop is -baseY + 6. The foot therefore
                    // ends between 4 below the base and the base itself.
                    Waterfall(A + new Vector3(0f, -baseY + Rf(2f, 6f), 0f), -baseY + 6f, Rf(5f, 8f), Flat(-A));
                    if (alt == 0) { GiantTree(B, -baseY + Rf(12f, 18f)); }
                    else { Waterfall(B + new Vector3(0f, -baseY + Rf(0f, 3f), 0f), -baseY + 3f, Rf(3f, 5f), Flat(-B)); }
                    GiantTree(C, -baseY + Rf(8f, 12f));
                    break;
                case ThemeVolcano: // the volcano, a dragon skull, a small skull or a shard
                    Volcano(A, -baseY + Rf(10f, 16f), Rf(12f, 16f));
                    DragonSkull(B + new Vector3(0f, 0.5f, 0f), Rf(2.2f, 3f), Flat(-B));
                    if (alt == 0) { DragonSkull(C + new Vector3(0f, 0.3f, 0f), Rf(1.2f, 1.6f), Flat(-C)); }
                    else { ObsidianShard(C, -baseY + Rf(6f, 10f)); }
                    break;
                case ThemeDesert: // a pyramid, a colossus, a ruin arch
                    if (alt == 0) { Pyramid(A, Rf(20f, 26f), Flat(-A)); } else { Colossus(A, Rf(3.4f, 4.2f), Flat(-A)); }
                    if (alt == 0) { Colossus(B, Rf(2.2f, 2.8f), Flat(-B)); } else { Pyramid(B, Rf(14f, 18f), Flat(-B)); }
                    RuinArch(C, Rf(6f, 8f), -baseY + Rf(5f, 9f), Flat(-C));
                    break;
                case ThemeFrozen: // a palace, a frozen fall, pine skyline
                    IcePalace(A, -baseY + Rf(10f, 16f));
                    FrozenFall(B + new Vector3(0f, -baseY + Rf(1f, 4f), 0f), -baseY + 4f, Rf(4f, 6f), Flat(-B));
                    for (int i = 0; i < 3; i++) { Pine(C + new Vector3(Rf(-3f, 3f), -baseY - 2f + Rf(-1f, 1f), Rf(-3f, 3f)), Rf(4f, 7f)); }
                    break;
                case ThemeClock: // the tower, an airship, a great gear
                    ClockTower(A, -baseY + Rf(14f, 20f), Flat(-A));
                    Airship(B + new Vector3(0f, -baseY + Rf(4f, 8f), 0f), Rf(1f, 1.4f));
                    Gear(C + new Vector3(0f, -baseY + Rf(2f, 5f), 0f), Rf(3f, 4.4f), Flat(-C), Rf(8f, 14f), Hex("d8a040"));
                    break;
                case ThemeSky: // the floating castle, a fall, an airship
                    // Castle scaled 1..1.3 and lifted 1..5 above y 0. The B waterfall starts from
                    // its own island because `fromIsland` is true.
                    FloatingCastle(A + new Vector3(0f, -baseY + Rf(1f, 5f), 0f), Rf(1f, 1.3f), Flat(-A));
                    Waterfall(B + new Vector3(0f, -baseY + Rf(0f, 3f), 0f), -baseY + 4f, Rf(3f, 4.5f), Flat(-B), true);
                    if (alt == 0) { Airship(C + new Vector3(0f, -baseY + Rf(5f, 9f), 0f), Rf(0.8f, 1f)); }
                    else { Island(C + new Vector3(0f, -baseY + Rf(-2f, 2f), 0f), Rf(3f, 4.5f), Hex("7acb52"), true); }
                    break;
                case ThemeCorrupt: // the rift, spires
                    RiftPortal(A + new Vector3(0f, -baseY + Rf(2f, 6f), 0f), Rf(4.5f, 6f), Flat(-A));
                    Spire(B, -baseY + Rf(10f, 16f));
                    Spire(C, -baseY + Rf(6f, 10f));
                    break;
                case ThemeIce: // the ice palace, a frozen fall, ice spires
                    IcePalace(A, -baseY + Rf(10f, 15f));
                    FrozenFall(B + new Vector3(0f, -baseY + Rf(1f, 4f), 0f), -baseY + 4f, Rf(3f, 5f), Flat(-B));
                    IceSpike(C, -baseY + Rf(6f, 9f));
                    break;
                case ThemeMine: // the mine head, crystals
                    MineHead(A, Rf(1.2f, 1.5f), Flat(-A));
                    Crystal(B, Rf(2.4f, 3.2f), Trim);
                    Crystal(C, Rf(1.6f, 2.2f), Hex("8fe0ff"));
                    break;
                case ThemeCrypt: // the mausoleum, hooded statues
                    Mausoleum(A, Rf(1.1f, 1.4f), Flat(-A));
                    HoodedStatue(B, Rf(13f, 17f), Flat(-B));
                    HoodedStatue(C, Rf(9f, 12f), Flat(-C));
                    break;
                case ThemeSea: // the galleon beyond, lighthouse
                    // Sunk 0.4 below the base height, which is also where `Abyss` puts the top of
                    // the Sea water tiles.
                    Galleon(A + new Vector3(0f, -0.4f, 0f), Rf(1.1f, 1.4f), Flat(-A));
                    Lighthouse(B + new Vector3(0f, 1f, 0f), Rf(12f, 16f));
                    if (alt == 0) { Galleon(C + new Vector3(0f, -0.4f, 0f), Rf(0.7f, 0.9f), Flat(-C)); }
                    break;
            }
        }
        /// <summary>
        /// Cliff with water pouring off `lip` toward the arena; `a` is the flat direction to the
        /// arena and `s` runs across. Cliff boxes are stacked behind the lip every 2.2 down to drop
        /// + 1. They are ragged in width and offset, alternate colour per band, and have a 45%
        /// chance of a small ledge piece on the front. The sheet hangs from the lip down to lip -
        /// drop.
        /// </summary>
        public void Waterfall(Vector3 lip, float drop, float w, Vector3 toArena, bool fromIsland = false)
        {
            var a = Flat(toArena);
            var s = new Vector3(-a.z, 0f, a.x);
            Color a1 = theme == ThemeSky ? Hex("8a7a6a") : Hex("6e7a64");
            Color a2 = Color.Lerp(a1, Color.black, 0.15f);
            Color water = theme == ThemeSky ? Hex("7acb52") : Hex("5ab04a");
            float wide = w + 5f;
            for (float d = 0f; d < drop + 1f; d += 2.2f)
            {
                float ww = wide + Rf(-1.2f, 1.6f);
                float depth = Rf(3.5f, 5f);
                var at = lip - a * (depth * 0.5f + 0.2f) + Vector3.down * (d + 1.1f) + s * Rf(-0.6f, 0.6f);
                AddC(at, Abs(s) * ww + Abs(a) * depth + Vector3.up * 2.3f, Jit((int)(d / 2.2f) % 2 == 0 ? a1 : a2, 0.04f), false);
                if (Rf(0f, 1f) < 0.45f)
                {
                    AddC(at + a * (depth * 0.5f) + s * Rf(-ww * 0.4f, ww * 0.4f) + Vector3.up * 0.9f, Abs(s) * Rf(0.6f, 1.6f) + Abs(a) * 0.3f + Vector3.up * Rf(0.4f, 1f), water, false);
                }
            }
            if (fromIsland)
            {
                Island(lip - a * 2.5f + Vector3.up * 0.2f, wide * 0.55f, Hex("7acb52"), true);
            }
            else
            {
                // Without an island, the top is a flat slab 5 deep behind the lip.
                AddC(lip - a * 2.4f + Vector3.up * 0.25f, Abs(s) * (wide + 1f) + Abs(a) * 5f + Vector3.up * 0.5f, water, false);
            }
            Color body = Hex("5ab0e8");
            Color core = Hex("7ac8f4");
            Color mist = Hex("eaf8ff");
            AddC(lip + a * 0.35f + Vector3.down * (drop * 0.5f), Abs(s) * w + Abs(a) * 0.5f + Vector3.up * drop, body, false);
            AddC(lip + a * 0.55f + Vector3.down * (drop * 0.5f) + s * (w * 0.25f), Abs(s) * (w * 0.3f) + Abs(a) * 0.2f + Vector3.up * drop, core, false);
            AddC(lip + a * 0.2f + Vector3.up * 0.1f, Abs(s) * (w + 0.4f) + Abs(a) * 1.2f + Vector3.up * 0.3f, Hex("bfe8ff"), false);
            int cur = boxes.Count;
            // At least 3 streak columns, otherwise round(w / 0.9); w 6 gives 7 columns from -2.7
            // to 2.7, 0.9 apart. Each column starts at (0.37 i mod 1) × 2.4 and repeats every 2.4.
            // That spacing matches the 2.4 passed to `Fall`.
            int nStr = Mathf.Max(3, Mathf.RoundToInt(w / 0.9f));
            for (int i = 0; i < nStr; i++)
            {
                float off = Mathf.Lerp(-w * 0.45f, w * 0.45f, i / (float)(nStr - 1));
                for (float k = (i * 0.37f % 1f) * 2.4f; k < drop - 0.6f; k += 2.4f)
                {
                    AddC(lip + a * 0.66f + s * off + Vector3.down * (k + 0.6f), Abs(s) * 0.22f + Abs(a) * 0.12f + Vector3.up * Rf(0.8f, 1.3f), mist, true);
                }
            }
            // The glowing streaks form one group at the lip. The foam, which pulses, and the mist,
            // which bobs, become separate groups at the foot.
            if (Amb != null) { Amb.Fall(Group(lip, "Cascata", cur), 4.5f, 2.4f); }
            var foam = lip + Vector3.down * drop + a * 0.8f;
            int fm = boxes.Count;
            for (int i = 0; i < 7; i++)
            {
                AddC(foam + s * Rf(-w * 0.6f, w * 0.6f) + a * Rf(-0.4f, 1.2f), new Vector3(Rf(0.8f, 1.6f), Rf(0.4f, 0.9f), Rf(0.8f, 1.6f)), i % 2 == 0 ? mist : Hex("d4f0ff"), false);
            }
            if (Amb != null) { Amb.Pulse(Group(foam, "Espuma", fm), 0.08f, 0.9f); }
            int mi = boxes.Count;
            for (int i = 0; i < 5; i++)
            {
                AddC(foam + s * Rf(-w * 0.7f, w * 0.7f) + a * Rf(0.5f, 2f) + Vector3.up * Rf(0.6f, 2.2f), new Vector3(Rf(1.4f, 2.4f), Rf(0.6f, 1f), Rf(1.2f, 2f)), Hex("f4fbff"), false);
            }
            if (Amb != null) { Amb.Bob(Group(foam, "Nevoa", mi), 0.35f, 0.2f); }
        }
        /// <summary>
        /// Component-wise absolute value. It turns a direction into box extents, so `Abs(s) * w`
        /// spans w across whichever axis `s` lies on.
        /// </summary>
        static Vector3 Abs(Vector3 v) { return new Vector3(Mathf.Abs(v.x), Mathf.Abs(v.y), Mathf.Abs(v.z)); }
        /// <summary>
        /// Huge tree: four roots, and a seven-layer trunk 0.75 h tall with radius easing from 2 to
        /// 1.1 and ember strips on odd layers. Four branches carry leaf clusters and hanging
        /// lanterns, and a three-tier crown sits on top.
        /// </summary>
        public void GiantTree(Vector3 b, float h)
        {
            Color bark = Hex("e2d4b4"), bark2 = Hex("cbbb98"), ember = Hex("ffe8a0");
            for (int i = 0; i < 4; i++)
            {
                float ang = i * Mathf.PI * 0.5f + 0.4f;
                var d = new Vector3(Mathf.Cos(ang), 0f, Mathf.Sin(ang));
                AddC(b + d * 2.2f + Vector3.up * 1.2f, Abs(d) * 2.6f + new Vector3(0.9f, 2.4f, 0.9f), bark2, false);
            }
            int n = 7;
            for (int i = 0; i < n; i++)
            {
                float r = Mathf.Lerp(2f, 1.1f, i / (float)(n - 1));
                // `Cyl` takes an absolute bottom height, so b.y is added here, while the ember
                // strip uses offsets from b.
                Cyl(b, r, b.y + i * h * 0.75f / n, h * 0.75f / n + 0.05f, (i % 2 == 0) ? bark : bark2, false);
                if (i % 2 == 1) { AddC(b + new Vector3(r * 0.98f, i * h * 0.75f / n + h * 0.37f / n, 0f), new Vector3(0.1f, h * 0.5f / n, 0.3f), ember, true); }
            }
            float yTop = b.y + h * 0.75f;
            Color leaf = Hex("7ad05a"), leaf2 = Hex("a8e87a"), star = Hex("ffe08a");
            for (int i = 0; i < 4; i++)
            {
                float ang = i * Mathf.PI * 0.5f;
                var d = new Vector3(Mathf.Cos(ang), 0f, Mathf.Sin(ang));
                AddC(new Vector3(b.x, yTop - 1f, b.z) + d * 2.6f, Abs(d) * 4f + new Vector3(0.7f, 0.7f, 0.7f), bark2, false);
                AddC(new Vector3(b.x, yTop + 0.4f, b.z) + d * 4.4f, new Vector3(4.6f, 1.6f, 4.6f), Jit(i % 2 == 0 ? leaf : leaf2, 0.05f), false);
                var lp = new Vector3(b.x, yTop - 1.2f, b.z) + d * 4.8f;
                // Each lantern is its own group, pivoted at its hanging point, swaying about the
                // horizontal axis perpendicular to its branch.
                int lb = boxes.Count;
                AddC(lp + Vector3.down * 0.6f, new Vector3(0.06f, 1.2f, 0.06f), Hex("8a6a4a"), false);
                AddC(lp + Vector3.down * 1.4f, new Vector3(0.4f, 0.5f, 0.4f), Hex("fff0a0"), true);
                if (Amb != null) { Amb.Sway(Group(lp, "Lanterna", lb), new Vector3(d.z, 0f, -d.x), Random.Range(5f, 9f), Random.Range(0.3f, 0.5f)); }
            }
            AddC(new Vector3(b.x, yTop + 1.4f, b.z), new Vector3(8.5f, 2.2f, 8f), Jit(leaf, 0.04f), false);
            AddC(new Vector3(b.x + Rf(-0.6f, 0.6f), yTop + 3f, b.z + Rf(-0.6f, 0.6f)), new Vector3(6.2f, 1.8f, 6f), Jit(leaf2, 0.04f), false);
            AddC(new Vector3(b.x, yTop + 4.3f, b.z), new Vector3(3.4f, 1.2f, 3.4f), Jit(star, 0.05f), false);
        }
        /// <summary>
        /// Nine-layer cone with three lava streams down the arena-facing slope. A glowing crater
        /// core pulses and three smoke columns drift up.
        /// </summary>
        public void Volcano(Vector3 b, float h, float rad)
        {
            Color rock = Hex("3a302e"), rock2 = Hex("2c2422");
            Cone(b, rad, h, rock, rock2, 9);
            var toward = Flat(-b); var sd = new Vector3(-toward.z, 0f, toward.x);
            Color lava = Hex("ff6a1a"), ember = Hex("ffb23a");
            // side -1, 0 and 1 give three streams, spread across the slope by 22% of the radius
            // plus jitter. They draw together near the summit as (1 - f) shrinks.
            for (int side = -1; side <= 1; side++)
            {
                float off = side * rad * 0.22f + Rf(-0.6f, 0.6f);
                for (int k = 0; k < 9; k++)
                {
                    float f = k / 9f;
                    // Each step follows the cone's shrinking radius up the slope. At k = 0 it sits
                    // 0.95 × (rad + 0.2) out and h/18 up, and by k = 8 it is near the top.
                    float r = rad * (1f - f) + 0.2f;
                    var p = b + toward * (r * 0.95f) + sd * (off * (1f - f)) + Vector3.up * (f * h + h / 18f);
                    AddC(p, Abs(sd) * 0.5f + Abs(toward) * 0.3f + Vector3.up * (h / 9f + 0.05f), k % 2 == 0 ? lava : ember, true);
                }
            }
            var top = b + Vector3.up * h;
            AddC(top + Vector3.up * 0.1f, new Vector3(rad * 0.3f, 0.3f, rad * 0.3f), ember, true);
            int cur = boxes.Count;
            AddC(top + Vector3.up * 0.4f, new Vector3(rad * 0.2f, 0.6f, rad * 0.2f), Hex("fff0a0"), true);
            if (Amb != null) { Amb.Pulse(Group(top, "Cratera", cur), 0.15f, 0.5f); }
            // Three smoke columns of four puffs, all pivoted at the crater and drifting up with a
            // slight +X lean; later columns start higher and move faster.
            for (int k = 0; k < 3; k++)
            {
                int sm = boxes.Count;
                for (int i = 0; i < 4; i++)
                {
                    AddC(top + new Vector3(Rf(-2f, 2f), 1.5f + i * 2.4f + k * 0.8f, Rf(-2f, 2f)), Vector3.one * Rf(1.4f, 2.6f), i % 2 == 0 ? Hex("5a4e4c") : Hex("6a5e5a"), false);
                }
                if (Amb != null) { Amb.Drift(Group(top, "Fumaca", sm), new Vector3(0.25f, 1f, 0f).normalized, 1.1f + k * 0.3f, 6f); }
            }
        }
        /// <summary>
        /// Skull built in its own frame: `f` forward, `sd` across, and `Sz(along, up, across)`
        /// mapping those to box extents.
        /// </summary>
        public void DragonSkull(Vector3 p, float s, Vector3 facing)
        {
            Color bone = Hex("e8dcc4"), bone2 = Hex("d0c2a6"), dark = Hex("2a2020");
            var f = Flat(facing); var sd = new Vector3(-f.z, 0f, f.x);
            Vector3 Sz(float along, float up, float across) { return Abs(f) * along + Vector3.up * up + Abs(sd) * across; }
            AddC(p + Vector3.up * (s * 1.1f), Sz(s * 2.2f, s * 2f, s * 2.2f), bone, false);
            AddC(p + f * (s * 1.9f) + Vector3.up * (s * 0.8f), Sz(s * 2f, s * 1.1f, s * 1.5f), bone2, false);
            AddC(p + f * (s * 2.9f) + Vector3.up * (s * 0.7f), Sz(s * 0.5f, s * 0.6f, s * 1.1f), bone, false);
            AddC(p + f * (s * 1.8f) + Vector3.up * (s * 0.12f), Sz(s * 2.2f, s * 0.35f, s * 1.3f), bone2, false);
            // Five tooth pairs along the jaw, one tooth on each side.
            for (int i = 0; i < 5; i++)
            {
                for (int k = -1; k <= 1; k += 2)
                {
                    AddC(p + f * (s * (1.2f + i * 0.4f)) + sd * (k * s * 0.6f) + Vector3.up * (s * 0.42f), Sz(s * 0.14f, s * 0.3f, s * 0.14f), Hex("fff8e8"), false);
                }
            }
            for (int k = -1; k <= 1; k += 2)
            {
                AddC(p + f * (s * 0.9f) + sd * (k * s * 0.7f) + Vector3.up * (s * 1.5f), Sz(s * 0.5f, s * 0.5f, s * 0.3f), dark, false);
                int lb = boxes.Count;
                AddC(p + f * (s * 1.05f) + sd * (k * s * 0.7f) + Vector3.up * (s * 1.5f), Sz(s * 0.24f, s * 0.24f, s * 0.16f), Hex("ff5a2a"), true);
                if (Amb != null) { Amb.Pulse(Group(p + f * (s * 1.05f) + sd * (k * s * 0.7f) + Vector3.up * (s * 1.5f), "OlhoDragao", lb), 0.3f, 0.35f); }
                // Horn of five blocks running back along -f and out along sd. It rises by 0.35 j -
                // 0.06 j² (times s): j = 0..4 gives 0, 0.29, 0.46, 0.51 and 0.44, so it curls over
                // and down.
                Vector3 hornBase = p + sd * (k * s * 0.9f) + Vector3.up * (s * 2f);
                for (int j = 0; j < 5; j++)
                {
                    AddC(hornBase - f * (s * 0.5f * j) + sd * (k * s * 0.15f * j) + Vector3.up * (s * 0.35f * j - s * 0.06f * j * j), Sz(s * 0.55f, s * 0.5f * (1f - j * 0.15f), s * 0.5f * (1f - j * 0.15f)), j % 2 == 0 ? bone2 : bone, false);
                }
            }
            // Five rib arches trailing behind the skull, 1.5 s apart, each lower and narrower than
            // the last.
            for (int i = 0; i < 5; i++)
            {
                var q = p - f * (s * (2.6f + i * 1.5f));
                float hh = s * (2.6f - i * 0.25f);
                float ww = s * (1.8f - i * 0.12f);
                for (int k = -1; k <= 1; k += 2)
                {
                    AddC(q + sd * (k * ww) + Vector3.up * (hh * 0.5f), Sz(s * 0.3f, hh, s * 0.3f), bone2, false);
                    AddC(q + sd * (k * ww * 0.6f) + Vector3.up * (hh + s * 0.1f), Sz(s * 0.3f, s * 0.3f, ww * 0.7f), bone, false);
                }
                AddC(q + Vector3.up * (hh + s * 0.25f), Sz(s * 0.5f, s * 0.4f, s * 0.5f), bone, false);
            }
        }
        /// <summary>
        /// Stepped pyramid of nine layers, each 0.075 w high, with layer i of side w × (1 - i/9).
        /// An accent band circles layer 4, a dark door faces the arena and a gold cap pulses on
        /// top. Example: w 20 gives 1.5-high layers and a stack 13.5 high.
        /// </summary>
        public void Pyramid(Vector3 b, float w, Vector3 facing)
        {
            Color stone = Hex("e0c28a"), stone2 = Hex("d0ae74"), accent = Hex("3ab0a8"), gold = Hex("ffd23f");
            int layers = 9;
            float h = w * 0.075f;
            for (int i = 0; i < layers; i++)
            {
                float r = w * (1f - i / (float)layers);
                AddC(b + Vector3.up * (i * h + h * 0.5f), new Vector3(r, h + 0.02f, r), Jit(i % 2 == 0 ? stone : stone2, 0.02f), false);
                if (i == 4) { AddC(b + Vector3.up * (i * h + h * 0.5f), new Vector3(r + 0.1f, h * 0.3f, r + 0.1f), accent, false); }
            }
            var f = Flat(facing);
            // The door is sized with |f| and the absolute side vector, so it stays a thin slab on
            // the arena face for axis-aligned facings.
            AddC(b + f * (w * 0.32f) + Vector3.up * (h * 2.4f), Abs(f) * 1.2f + new Vector3(0f, h * 2.2f, 0f) + Abs(new Vector3(-f.z, 0f, f.x)) * (w * 0.1f), Hex("3a2a1a"), false);
            int cur = boxes.Count;
            // Only the cap is grouped, so it pulses alone.
            AddC(b + Vector3.up * (layers * h + h * 0.5f), new Vector3(w * 0.08f, h * 1.2f, w * 0.08f), gold, true);
            if (Amb != null) { Amb.Pulse(Group(b + Vector3.up * (layers * h + h * 0.5f), "TopoPiramide", cur), 0.12f, 0.4f); }
        }
        /// <summary>
        /// Base, then four tapering segments, each 88% as wide as the last, with a glowing glyph
        /// strip on the -Z face of each. A glowing tip caps it.
        /// </summary>
        public void Obelisk(Vector3 b, float h)
        {
            Color stone = Stone, glyph = Trim;
            AddC(b + Vector3.up * 0.4f, new Vector3(2.4f, 0.8f, 2.4f), Stone2, false);
            float w = 1.4f, yy = b.y + 0.8f;
            for (int i = 0; i < 4; i++)
            {
                float sh = h / 4f;
                AddC(new Vector3(b.x, yy + sh * 0.5f, b.z), new Vector3(w, sh, w), Jit(stone, 0.03f), false);
                AddC(new Vector3(b.x, yy + sh * 0.5f, b.z - w * 0.5f - 0.02f), new Vector3(0.18f, sh * 0.6f, 0.04f), glyph, true);
                yy += sh; w *= 0.88f;
            }
            AddC(new Vector3(b.x, yy + 0.4f, b.z), new Vector3(w * 0.6f, 0.8f, w * 0.6f), Hex("ffd23f"), true);
        }
        /// <summary>
        /// Ruined arch: the +s pillar stands full height and the -s pillar breaks off at 70%. The
        /// lintel is shifted toward +s, a glowing trim strip faces f, and five rubble blocks lie on
        /// the -s half.
        /// </summary>
        public void RuinArch(Vector3 b, float w, float h, Vector3 facing)
        {
            var f = Flat(facing); var s = new Vector3(-f.z, 0f, f.x);
            Color a = Stone, c = Stone2;
            AddC(b + s * (w * 0.5f) + Vector3.up * (h * 0.5f), Abs(s) * 1.4f + Abs(f) * 1.4f + Vector3.up * h, Jit(a, 0.04f), false);
            AddC(b - s * (w * 0.5f) + Vector3.up * (h * 0.35f), Abs(s) * 1.4f + Abs(f) * 1.4f + Vector3.up * (h * 0.7f), Jit(c, 0.04f), false);
            AddC(b + s * (w * 0.15f) + Vector3.up * (h + 0.4f), Abs(s) * (w * 0.8f) + Abs(f) * 1.6f + Vector3.up * 0.8f, a, false);
            AddC(b + s * (w * 0.2f) + Vector3.up * (h + 0.4f) + f * 0.81f, Abs(s) * (w * 0.5f) + Vector3.up * 0.2f, Trim, true);
            for (int i = 0; i < 5; i++)
            {
                AddC(b - s * Rf(0f, w * 0.6f) + f * Rf(-2f, 2f) + Vector3.up * 0.3f, Vector3.one * Rf(0.5f, 1.1f), Jit(c, 0.05f), false);
            }
        }
        /// <summary>
        /// Large block facing `f`, built with the same along/up/across helper as the skull. Its
        /// front face carries smaller details, two of them glowing. A row of five blocks runs along
        /// the top, and a base slab sits underneath.
        /// </summary>
        public void Colossus(Vector3 b, float s, Vector3 facing)
        {
            var f = Flat(facing); var sd = new Vector3(-f.z, 0f, f.x);
            Vector3 Sz(float a, float u, float n) { return Abs(f) * a + Vector3.up * u + Abs(sd) * n; }
            Color stone = Hex("d8b880"), old = Hex("c8a46a");
            AddC(b + Vector3.up * (s * 1.2f), Sz(s * 2.4f, s * 2.6f, s * 2.4f), Jit(stone, 0.03f), false);
            AddC(b + f * (s * 1.3f) + Vector3.up * (s * 1.1f), Sz(s * 0.5f, s * 0.9f, s * 0.5f), old, false);
            AddC(b + f * (s * 1.22f) + Vector3.up * (s * 1.65f), Sz(s * 0.3f, s * 0.3f, s * 2f), old, false);
            for (int k = -1; k <= 1; k += 2)
            {
                AddC(b + f * (s * 1.23f) + sd * (k * s * 0.55f) + Vector3.up * (s * 1.4f), Sz(s * 0.1f, s * 0.22f, s * 0.4f), Trim, true);
            }
            AddC(b + f * (s * 1.22f) + Vector3.up * (s * 0.55f), Sz(s * 0.1f, s * 0.14f, s * 0.9f), Hex("8a6a44"), false);
            // In C#, -2 % 2 is 0, so k = -2, 0 and 2 get the taller blocks.
            for (int k = -2; k <= 2; k++)
            {
                AddC(b + sd * (k * s * 0.45f) + Vector3.up * (s * 2.7f + (k % 2 == 0 ? s * 0.25f : 0f)), Sz(s * 0.5f, s * 0.6f + (k % 2 == 0 ? s * 0.5f : 0f), s * 0.35f), Hex("ffd23f"), false);
            }
            AddC(b + Vector3.up * 0.3f, Sz(s * 3.4f, 0.6f, s * 3.4f), Hex("e8c890"), false);
        }
        /// <summary>
        /// Axis-aligned palace with no arena direction: a hall block, a roof slab and three glowing
        /// windows on the -Z face. One spike stands on the roof and four stand around it.
        /// </summary>
        public void IcePalace(Vector3 b, float h)
        {
            Color wall = Hex("d8f0ff"), wall2 = Hex("b8dcf4"), crystal = Hex("8affe0");
            AddC(b + Vector3.up * (h * 0.3f), new Vector3(8f, h * 0.6f, 6f), wall2, false);
            AddC(b + Vector3.up * (h * 0.62f), new Vector3(9f, 0.6f, 7f), wall, false);
            for (int x = -1; x <= 1; x++)
            {
                AddC(b + new Vector3(x * 2.4f, h * 0.4f, -3.02f), new Vector3(0.8f, 1.6f, 0.06f), crystal, true);
            }
            IceSpike(b + new Vector3(0f, h * 0.62f, 0f), h * 0.6f);
            IceSpike(b + new Vector3(-5f, 0f, 0f), h * 0.85f);
            IceSpike(b + new Vector3(5f, 0f, 0f), h * 0.75f);
            IceSpike(b + new Vector3(-3f, 0f, 3f), h * 0.6f);
            IceSpike(b + new Vector3(3.4f, 0f, 3.4f), h * 0.65f);
        }
        /// <summary>
        /// Static frozen counterpart of `Waterfall`: blue cliff blocks every 2.4, a snow cap and a
        /// pale ice sheet. Icicle strips hang at random lengths of 30..90% of drop, and every third
        /// one glows.
        /// </summary>
        public void FrozenFall(Vector3 lip, float drop, float w, Vector3 toArena)
        {
            var a = Flat(toArena);
            var s = new Vector3(-a.z, 0f, a.x);
            Color blue = Hex("8aa0c0");
            for (float d = 0f; d < drop + 1f; d += 2.4f)
            {
                AddC(lip - a * 2.2f + Vector3.down * (d + 1.2f), Abs(s) * (w + 4f + Rf(-1f, 1f)) + Abs(a) * 4f + Vector3.up * 2.5f, Jit(blue, 0.05f), false);
            }
            AddC(lip - a * 2.2f + Vector3.up * 0.3f, Abs(s) * (w + 5f) + Abs(a) * 4.6f + Vector3.up * 0.6f, Hex("f4faff"), false);
            AddC(lip + a * 0.3f + Vector3.down * (drop * 0.5f), Abs(s) * w + Abs(a) * 0.6f + Vector3.up * drop, Hex("bfe8ff"), false);
            int nStr = Mathf.Max(3, Mathf.RoundToInt(w / 0.8f));
            for (int i = 0; i < nStr; i++)
            {
                float off = Mathf.Lerp(-w * 0.48f, w * 0.48f, i / (float)(nStr - 1));
                float hh = Rf(drop * 0.3f, drop * 0.9f);
                AddC(lip + a * 0.7f + s * off + Vector3.down * (hh * 0.5f), Abs(s) * 0.3f + Abs(a) * 0.3f + Vector3.up * hh, i % 2 == 0 ? Hex("e4f6ff") : Hex("a8e0ff"), i % 3 == 0);
            }
        }
        /// <summary>
        /// Gear laid out flat in the XY plane around c with its axle along Z: a hub, a glowing
        /// axle, 14 teeth at 0.82 rad with an extra outer tooth on every second one, and four
        /// spokes. It is grouped, turned so local Z points along `axis`, and spun about that local
        /// axis.
        /// </summary>
        public void Gear(Vector3 c, float rad, Vector3 axis, float degPerSec, Color col)
        {
            int start = boxes.Count;
            Color dark = Color.Lerp(col, Color.black, 0.3f);
            float w = Mathf.Max(0.3f, rad * 0.22f);
            AddC(c, new Vector3(rad * 0.5f, rad * 0.5f, w * 1.4f), dark, false);
            AddC(c, new Vector3(rad * 0.22f, rad * 0.22f, w * 1.8f), Hex("fff0b0"), true);
            int n = 14;
            for (int i = 0; i < n; i++)
            {
                float a = (i / (float)n) * Mathf.PI * 2f;
                var q = c + new Vector3(Mathf.Cos(a), Mathf.Sin(a), 0f) * rad * 0.82f;
                AddC(q, new Vector3(rad * 0.42f, rad * 0.42f, w), col, false);
                // Even i adds an outer tooth at 1.12 rad, giving 7 of them.
                if (i % 2 == 0) { AddC(c + new Vector3(Mathf.Cos(a), Mathf.Sin(a), 0f) * rad * 1.12f, new Vector3(rad * 0.24f, rad * 0.24f, w), col, false); }
            }
            for (int i = 0; i < 4; i++)
            {
                float a = i * Mathf.PI * 0.5f + 0.4f;
                AddC(c + new Vector3(Mathf.Cos(a), Mathf.Sin(a), 0f) * rad * 0.45f, new Vector3(rad * 0.18f + Mathf.Abs(Mathf.Cos(a)) * rad * 0.4f, rad * 0.18f + Mathf.Abs(Mathf.Sin(a)) * rad * 0.4f, w * 0.8f), dark, false);
            }
            var gear = Group(c, "Engrenagem", start);
            // With no group, the boxes stay in `boxes` and bake unrotated in the XY plane.
            if (gear == null) { return; }
            var ax = axis.sqrMagnitude > 0.0001f ? axis.normalized : Vector3.forward;
            // LookRotation needs an up hint that is not parallel to the axis, so a near-vertical
            // axis (|dot| > 0.9) uses +Z as the hint.
            gear.localRotation = Quaternion.LookRotation(ax, Mathf.Abs(Vector3.Dot(ax, Vector3.up)) > 0.9f ? Vector3.forward : Vector3.up);
            if (Amb != null) { Amb.Spin(gear, Vector3.forward, degPerSec); }
        }
        /// <summary>
        /// Six tiers, each h/6 tall, narrowing from 6 by 0.25 per tier, with gold bands between. It
        /// adds a clock face toward f at 0.82 h, two spinning hands, a conical roof with a glowing
        /// tip, and two side gears turning opposite ways.
        /// </summary>
        public void ClockTower(Vector3 b, float h, Vector3 facing)
        {
            var f = Flat(facing); var s = new Vector3(-f.z, 0f, f.x);
            Color stone = Hex("d8d0c4"), stone2 = Hex("b8ac98"), gold = Hex("d8a040"), dark = Hex("5a4a3a");
            for (int i = 0; i < 6; i++)
            {
                float w = 6f - i * 0.25f;
                AddC(b + Vector3.up * (i * h / 6f + h / 12f), new Vector3(w, h / 6f + 0.02f, w), Jit(i % 2 == 0 ? stone : stone2, 0.02f), false);
                AddC(b + Vector3.up * ((i + 1) * h / 6f), new Vector3(w + 0.3f, 0.25f, w + 0.3f), gold, false);
            }
            // 3.05 out along f puts the face just beyond the 6-wide lowest tier.
            var face = b + Vector3.up * (h * 0.82f) + f * 3.05f;
            AddC(face, Abs(s) * 4.2f + Abs(f) * 0.2f + Vector3.up * 4.2f, Hex("fff4dc"), false);
            AddC(face - f * 0.02f, Abs(s) * 4.6f + Abs(f) * 0.16f + Vector3.up * 4.6f, gold, false);
            for (int i = 0; i < 12; i++)
            {
                float a = (i / 12f) * Mathf.PI * 2f;
                AddC(face + f * 0.12f + s * (Mathf.Cos(a) * 1.7f) + Vector3.up * (Mathf.Sin(a) * 1.7f), Abs(s) * 0.24f + Abs(f) * 0.1f + Vector3.up * 0.24f, dark, false);
            }
            // i = 0 is the short hour hand at 4°/s; i = 1 is the longer minute hand at 36°/s. Each
            // hand box reaches upward from its pivot at the face centre, so spinning about f
            // sweeps it round the dial.
            for (int i = 0; i < 2; i++)
            {
                int hs = boxes.Count;
                float len = i == 0 ? 1.1f : 1.6f;
                AddC(face + f * (0.2f + i * 0.06f) + Vector3.up * (len * 0.5f), Abs(s) * (i == 0 ? 0.24f : 0.16f) + Abs(f) * 0.06f + Vector3.up * len, dark, false);
                var hand = Group(face + f * (0.2f + i * 0.06f), i == 0 ? "PonteiroHoras" : "PonteiroMinutos", hs);
                if (hand != null && Amb != null) { Amb.Spin(hand, f, i == 0 ? 4f : 36f); }
            }
            AddC(face + f * 0.3f, Abs(s) * 0.3f + Abs(f) * 0.1f + Vector3.up * 0.3f, gold, true);
            Cone(b + Vector3.up * (h + 0.2f), 3.6f, 5f, gold, Hex("c08a30"), 5);
            AddC(b + Vector3.up * (h + 5.6f), new Vector3(0.5f, 1.2f, 0.5f), Hex("ffe8a0"), true);
            Gear(b + Vector3.up * (h * 0.45f) + s * 3.4f, 2.2f, s, 20f, gold);
            Gear(b + Vector3.up * (h * 0.55f) - s * 3.4f, 1.6f, s, -28f, Hex("a8a0a0"));
        }
        /// <summary>
        /// Airship aligned with X whatever the arena direction: a layered envelope with gold bands,
        /// crossed tail fins at -X and a gondola below. The hull becomes one group. The propeller
        /// is built afterwards as its own group and reparented under the hull, keeping its world
        /// pose. It therefore bobs with the ship while spinning about X at 540°/s.
        /// </summary>
        public void Airship(Vector3 p, float s)
        {
            int start = boxes.Count;
            Color hull = Hex("e8d8b8"), hull2 = Hex("d8c49c"), gold = Hex("d8a040"), rope = Hex("8a5a32");
            AddC(p, new Vector3(9f * s, 3.2f * s, 3.4f * s), hull, false);
            AddC(p, new Vector3(7f * s, 3.8f * s, 3.9f * s), hull2, false);
            AddC(p, new Vector3(4.6f * s, 4.2f * s, 4.3f * s), hull, false);
            for (int i = -1; i <= 1; i++)
            {
                AddC(p + new Vector3(i * 2.2f * s, 0f, 0f), new Vector3(0.2f * s, 4.3f * s, 4.4f * s), gold, false);
            }
            AddC(p + new Vector3(-4.8f * s, 0f, 0f), new Vector3(1.2f * s, 2.6f * s, 0.2f * s), Hex("c86a4a"), false);
            AddC(p + new Vector3(-4.8f * s, 0f, 0f), new Vector3(1.2f * s, 0.2f * s, 2.6f * s), Hex("c86a4a"), false);
            AddC(p + new Vector3(0f, -2.9f * s, 0f), new Vector3(4f * s, 1f * s, 1.6f * s), rope, false);
            AddC(p + new Vector3(0f, -2.35f * s, 0f), new Vector3(4.2f * s, 0.14f * s, 1.8f * s), gold, false);
            for (int k = -1; k <= 1; k += 2)
            {
                AddC(p + new Vector3(k * 1.4f * s, -1.95f * s, 0f), new Vector3(0.08f, 0.9f * s, 0.08f), Hex("6a4a2a"), false);
            }
            AddC(p + new Vector3(0.6f * s, -2.9f * s, 0.81f * s), new Vector3(0.4f * s, 0.3f * s, 0.04f), Hex("fff0a0"), true);
            // Everything added since `start` is the hull; the propeller boxes come after this call
            // so they are not part of it.
            var ship = Group(p, "Dirigivel", start);
            int hs = boxes.Count;
            var engine = p + new Vector3(2.4f * s, -2.9f * s, 0f);
            AddC(engine + new Vector3(0.1f, 0f, 0f), new Vector3(0.1f, 2f * s, 0.3f * s), dark0, false);
            AddC(engine + new Vector3(0.1f, 0f, 0f), new Vector3(0.1f, 0.3f * s, 2f * s), dark0, false);
            var prop = Group(engine, "Helice", hs);
            if (ship != null)
            {
                // `true` keeps the propeller's world position while it becomes a child of the
                // ship.
                if (prop != null) { prop.SetParent(ship, true); }
                if (Amb != null) { Amb.Spin(prop, Vector3.right, 540f); Amb.Bob(ship, 0.5f, 0.12f); }
            }
        }
        /// <summary>
        /// Dark colour used for the propeller blades.
        /// </summary>
        static readonly Color dark0 = new Color(0.25f, 0.2f, 0.16f);
        /// <summary>
        /// Castle on an island of radius 7 s: a keep with a battlement and pyramid roof, and four
        /// corner towers, the odd ones 1 s taller. Each tower has a glowing window toward f; a door
        /// faces f and a banner stands on the roof.
        /// </summary>
        public void FloatingCastle(Vector3 c, float s, Vector3 facing)
        {
            Island(c, 7f * s, Hex("7acb52"), false);
            Color wall = Hex("f2ece0"), wall2 = Hex("e2d8c6"), roof = Hex("e8c060"), roof2 = Hex("d8a840");
            AddC(c + Vector3.up * (2.2f * s), new Vector3(6f * s, 4.4f * s, 5f * s), wall, false);
            AddC(c + Vector3.up * (4.6f * s), new Vector3(6.4f * s, 0.4f * s, 5.4f * s), wall2, false);
            Cone(c + Vector3.up * (4.8f * s), 2.6f * s, 4f * s, roof, roof2, 4);
            for (int i = 0; i < 4; i++)
            {
                float sx = (i % 2 == 0) ? -1f : 1f, sz = (i < 2) ? -1f : 1f;
                var t = c + new Vector3(sx * 3.4f * s, 0f, sz * 2.8f * s);
                // `Cyl` takes an absolute bottom, so the towers start at the island top, c.y.
                Cyl(t, 1.1f * s, c.y, 6f * s + (i % 2) * s, wall2, false);
                Cone(t + Vector3.up * (6f * s + (i % 2) * s), 1.4f * s, 3f * s, roof, roof2, 3);
                AddC(t + Vector3.up * (4.5f * s) + Flat(facing) * (1.15f * s), new Vector3(0.4f, 0.7f, 0.4f) * s, Hex("fff2b0"), true);
            }
            var f = Flat(facing);
            AddC(c + f * (2.55f * s) + Vector3.up * (1.2f * s), Abs(new Vector3(-f.z, 0f, f.x)) * (1.6f * s) + Abs(f) * 0.2f + Vector3.up * (2.4f * s), Hex("6a5040"), false);
            // `Banner` takes an angle; atan2(f.z, f.x) turns the facing vector back into the angle
            // whose cos and sin give f.
            Banner(c + Vector3.up * (8.6f * s), Hex("4aa8ff"), 2.5f * s, Mathf.Atan2(f.z, f.x));
        }
        /// <summary>
        /// Portal made of two spinning parts, each laid out in the XY plane around c and turned so
        /// its plane faces along f. The first is a 10-block frame ring with glowing beads, turning
        /// at 10°/s. The second is a three-ring vortex of glowing cubes turning at -45°/s. A spire
        /// stands below.
        /// </summary>
        public void RiftPortal(Vector3 c, float rad, Vector3 facing)
        {
            var f = Flat(facing);
            Color frame = Hex("3a2c54"), ring = Hex("d080ff");
            int s0 = boxes.Count;
            for (int i = 0; i < 10; i++)
            {
                float a = (i / 10f) * Mathf.PI * 2f;
                var p = c + new Vector3(Mathf.Cos(a) * rad, Mathf.Sin(a) * rad, 0f);
                AddC(p, Vector3.one * Rf(1.2f, 1.8f), (i % 2 == 0) ? frame : Hex("4a3a66"), false);
                // Beads sit at local -Z, which after LookRotation(f) is the side facing away along
                // -f.
                AddC(p + new Vector3(0f, 0f, -0.9f), Vector3.one * 0.4f, ring, true);
            }
            var g = Group(c, "AnelPortal", s0);
            if (g != null) { g.localRotation = Quaternion.LookRotation(f); }
            if (g != null && Amb != null) { Amb.Spin(g, Vector3.forward, 10f); }
            int s1 = boxes.Count;
            for (int j = 0; j < 3; j++)
            {
                // Ring radii are 0.75, 0.53 and 0.31 of rad, each ring rotated 0.4 rad further
                // than the last.
                float rr = rad * (0.75f - j * 0.22f);
                for (int i = 0; i < 8; i++)
                {
                    float a = (i / 8f) * Mathf.PI * 2f + j * 0.4f;
                    AddC(c + new Vector3(Mathf.Cos(a) * rr, Mathf.Sin(a) * rr, 0f), Vector3.one * (rad * 0.32f), (j == 2) ? Hex("ffe0ff") : (j == 1 ? Hex("d080ff") : Hex("8a4ac8")), true);
                }
            }
            var g2 = Group(c, "Vortice", s1);
            if (g2 != null) { g2.localRotation = Quaternion.LookRotation(f); }
            if (g2 != null && Amb != null) { Amb.Spin(g2, Vector3.forward, -45f); }
            Spire(c + new Vector3(0f, -rad - 6f, 0f), 5f);
        }
        /// <summary>
        /// Three steps, a hall block, five columns across the front along f, a pediment, a stepped
        /// roof and a glowing doorway, all scaled by s.
        /// </summary>
        public void Mausoleum(Vector3 b, float s, Vector3 facing)
        {
            var f = Flat(facing); var sd = new Vector3(-f.z, 0f, f.x);
            Color stone = Hex("7a7088"), stone2 = Hex("625a72");
            for (int i = 0; i < 3; i++)
            {
                AddC(b + Vector3.up * (i * 0.6f * s + 0.3f * s), new Vector3(12f - i * 1.2f, 0.6f, 10f - i * 1.2f) * s, i % 2 == 0 ? stone2 : stone, false);
            }
            AddC(b + Vector3.up * (4f * s), new Vector3(8f, 5f, 6f) * s, stone, false);
            for (int k = -2; k <= 2; k++)
            {
                // Columns start at b.y + 1.8 s because `Cyl` takes an absolute bottom height; the
                // centre argument only supplies X and Z.
                Cyl(b + f * (3.6f * s) + sd * (k * 1.6f * s) + Vector3.up * (1.8f * s), 0.4f * s, b.y + 1.8f * s, 4.6f * s, Hex("8a8298"), false);
            }
            AddC(b + f * (3.4f * s) + Vector3.up * (6.8f * s), Abs(sd) * (8.6f * s) + Abs(f) * (1.6f * s) + Vector3.up * (0.8f * s), stone2, false);
            Cone(b + Vector3.up * (6.5f * s), 4.4f * s, 3f * s, stone, stone2, 3);
            AddC(b + f * (3.02f * s) + Vector3.up * (3.4f * s), Abs(sd) * (1.8f * s) + Abs(f) * 0.06f + Vector3.up * (3f * s), Hex("8affc8"), true);
        }
        /// <summary>
        /// Cloaked figure h tall: a base, body and hood, with a dark inset and a thin glowing strip
        /// on the f side and a narrow vertical piece in front. Box sizes stay axis-aligned; only
        /// the front offsets follow f.
        /// </summary>
        public void HoodedStatue(Vector3 b, float h, Vector3 facing)
        {
            var f = Flat(facing);
            Color cloak = Hex("6a6278"), cloak2 = Hex("5a5268");
            AddC(b + Vector3.up * (h * 0.08f), new Vector3(h * 0.4f, h * 0.16f, h * 0.4f), cloak2, false);
            AddC(b + Vector3.up * (h * 0.45f), new Vector3(h * 0.3f, h * 0.6f, h * 0.26f), cloak, false);
            AddC(b + Vector3.up * (h * 0.82f), new Vector3(h * 0.22f, h * 0.2f, h * 0.22f), cloak2, false);
            AddC(b + Vector3.up * (h * 0.82f) + f * (h * 0.1f), new Vector3(h * 0.14f, h * 0.12f, h * 0.14f), Hex("1a1622"), false);
            AddC(b + Vector3.up * (h * 0.83f) + f * (h * 0.12f), new Vector3(h * 0.08f, h * 0.025f, h * 0.08f), Hex("8affc8"), true);
            AddC(b + Vector3.up * (h * 0.55f) + f * (h * 0.14f), new Vector3(h * 0.08f, h * 0.36f, h * 0.06f), Hex("8a8298"), false);
        }
        /// <summary>
        /// Frame of two six-part legs that step inward toward the top, with crossbeams at levels 1,
        /// 3 and 5 and a base slab. A gear with axis sd spins on top. A hanging line, a small block
        /// and a brazier to one side complete it.
        /// </summary>
        public void MineHead(Vector3 b, float s, Vector3 facing)
        {
            var f = Flat(facing); var sd = new Vector3(-f.z, 0f, f.x);
            Color oak = Hex("8a5a32"), oak2 = Hex("6a4224");
            float h = 12f * s;
            for (int k = -1; k <= 1; k += 2)
            {
                for (int i = 0; i < 6; i++)
                {
                    float yy = i * h / 6f;
                    // Leg part i is (3 - 0.4 i) × s out along sd, so the legs close from 3 s to 1
                    // s apart per side.
                    AddC(b + sd * (k * (3f - i * 0.4f) * s) + Vector3.up * (yy + h / 12f), new Vector3(0.6f, h / 6f + 0.05f, 0.6f) * s, i % 2 == 0 ? oak : oak2, false);
                }
            }
            for (int i = 1; i < 6; i += 2)
            {
                AddC(b + Vector3.up * (i * h / 6f), Abs(sd) * ((6f - i * 0.8f) * s) + new Vector3(0.3f, 0.3f, 0.3f) * s, oak2, false);
            }
            AddC(b + Vector3.up * 0.3f, new Vector3(8f, 0.6f, 6f) * s, Hex("5a4a40"), false);
            Gear(b + Vector3.up * (h + 0.6f * s), 1.8f * s, sd, 50f, Hex("a8a8b0"));
            AddC(b + Vector3.up * (h * 0.5f) + f * 0.6f, new Vector3(0.06f, h, 0.06f), Hex("3a3030"), false);
            AddC(b + Vector3.up * (h * 0.15f), new Vector3(1.6f, 1.2f, 1.2f) * s, Hex("6a5a52"), false);
            Brazier(b + sd * (4f * s), Hex("ffb23a"));
        }
        /// <summary>
        /// Ship whose length runs along sd: a hull, deck, gold rail and a raised stern at -5 s. Two
        /// masts each carry two sails and a pennant, and five glowing ports face f. The whole ship
        /// is one group that both bobs and sways.
        /// </summary>
        public void Galleon(Vector3 p, float s, Vector3 facing)
        {
            var f = Flat(facing); var sd = new Vector3(-f.z, 0f, f.x);
            Color wood = Hex("8a5a32"), wood2 = Hex("6a4224"), gold = Hex("e8c060"), sail = Hex("f4ecd8");
            int start = boxes.Count;
            AddC(p + Vector3.up * (0.8f * s), Abs(sd) * (12f * s) + Abs(f) * (3.6f * s) + Vector3.up * (1.6f * s), wood, false);
            AddC(p + Vector3.up * (2f * s), Abs(sd) * (13f * s) + Abs(f) * (4f * s) + Vector3.up * (0.8f * s), wood2, false);
            AddC(p + Vector3.up * (2.45f * s), Abs(sd) * (13.2f * s) + Abs(f) * (4.1f * s) + Vector3.up * (0.12f * s), gold, false);
            AddC(p + sd * (-5f * s) + Vector3.up * (3.4f * s), Abs(sd) * (3f * s) + Abs(f) * (3.6f * s) + Vector3.up * (1.8f * s), wood, false);
            for (int k = -1; k <= 1; k += 2)
            {
                var m = p + sd * (k * 2.6f * s);
                AddC(m + Vector3.up * (7f * s), new Vector3(0.4f, 10f, 0.4f) * s, wood2, false);
                AddC(m + Vector3.up * (6f * s) + f * 0.3f, Abs(sd) * (4.4f * s) + Abs(f) * 0.15f + Vector3.up * (3.6f * s), sail, false);
                AddC(m + Vector3.up * (9.6f * s) + f * 0.3f, Abs(sd) * (3.4f * s) + Abs(f) * 0.15f + Vector3.up * (2.4f * s), sail, false);
                AddC(m + Vector3.up * (12.3f * s) + sd * (0.6f * s), Abs(sd) * (1.2f * s) + Abs(f) * 0.08f + Vector3.up * (0.5f * s), Hex("ff5a6a"), false);
            }
            // i = -4, -2, 0, 2, 4 gives five ports 2 s apart along the hull.
            for (int i = -4; i <= 4; i += 2)
            {
                AddC(p + sd * (i * s) + f * (2.02f * s) + Vector3.up * (1.6f * s), Abs(sd) * (0.4f * s) + Abs(f) * 0.05f + Vector3.up * (0.4f * s), Hex("fff0a0"), true);
            }
            var ship = Group(p, "Galeao", start);
            if (Amb != null) { Amb.Bob(ship, 0.3f * s, 0.18f); Amb.Sway(ship, sd, 2.5f, 0.15f); }
        }
        /// <summary>
        /// Rock base, then six striped tiers starting 2 above b, each 0.12 narrower in radius. A
        /// cap plate, a pulsing lamp and a two-layer roof sit on top.
        /// </summary>
        public void Lighthouse(Vector3 b, float h)
        {
            Rock(b + Vector3.down * 1f, 3f);
            int n = 6;
            for (int i = 0; i < n; i++)
            {
                float r = 1.6f - i * 0.12f;
                // Tiers alternate between two colours and overlap by 0.02 to hide seams.
                Cyl(b + Vector3.up * 2f, r, b.y + 2f + i * h / n, h / n + 0.02f, (i % 2 == 0) ? Hex("f4f0e8") : Hex("e05a4a"), false);
            }
            var top = b + Vector3.up * (2f + h);
            AddC(top + Vector3.up * 0.2f, new Vector3(2.4f, 0.4f, 2.4f), Hex("3a3a40"), false);
            int lb = boxes.Count;
            AddC(top + Vector3.up * 1f, new Vector3(1.2f, 1.2f, 1.2f), Hex("fff4a0"), true);
            // Only the lamp box is grouped, so it pulses alone.
            if (Amb != null) { Amb.Pulse(Group(top + Vector3.up * 1f, "LuzFarol", lb), 0.25f, 0.5f); }
            Cone(top + Vector3.up * 1.6f, 1.3f, 1.6f, Hex("e05a4a"), Hex("c04a3a"), 2);
        }

        /// <summary>
        /// Snapshot for `SaveLook`; `ok` marks that it holds settings not yet restored.
        /// </summary>
        struct Look
        {
            public bool ok, fog, celestial, underground, petals;
            public FogMode fogMode; public float fogS, fogE, tod, sunScale, sunI;
            public Color fogC, aSky, aEq, aGnd, sunC;
            public Vector3 center;
            public UnityEngine.Rendering.AmbientMode amb;
        }
        /// <summary>
        /// Scatters `count` small surface items at random x, z in -half..half at height y. Both
        /// coordinates are drawn on every pass, so `r` advances the same whether or not an item
        /// lands. The item kind cycles with i within each theme.
        /// </summary>
        public void GroundDetail(float half, float y, bool round, int count = 70) {
            for (int i = 0; i < count; i++) {
                float x = Rf(-half, half), z = Rf(-half, half);
                // With `round`, points beyond √0.92 ≈ 0.96 of half are skipped, so fewer than
                // `count` items land.
                if (round && x * x + z * z > half * half * 0.92f) { continue; }
                var p = new Vector3(x, y, z);
                switch (theme) {
                    case ThemeSky: case ThemeSea: case ThemeForest: {
                        var grass = theme == ThemeForest ? Hex("5ac04a") : Hex("7ad05a");
                        if (i % 3 == 0) {
                            AddC(p + new Vector3(0f, 0.05f, 0f), new Vector3(0.1f, 0.1f, 0.1f), Jit(grass, 0.1f), false);
                            AddC(p + new Vector3(0.09f, 0.04f, 0.04f), new Vector3(0.08f, 0.08f, 0.08f), Jit(grass, 0.1f), false);
                            AddC(p + new Vector3(-0.07f, 0.035f, -0.05f), new Vector3(0.08f, 0.07f, 0.08f), Jit(grass, 0.1f), false);
                        } else if (i % 3 == 1) {
                            // Flower colour by index: even i gets the first colour, odd multiples
                            // of 5 the second, and the rest the third. For example, i = 4 gets the
                            // first, 25 the second and 7 the third. Flowers glow only in Forest.
                            Color fl = (i % 2 == 0) ? Hex("ffb0d8") : (i % 5 == 0 ? Hex("8ad8ff") : Hex("fff08a"));
                            AddC(p + new Vector3(0f, 0.04f, 0f), new Vector3(0.12f, 0.06f, 0.12f), fl, theme == ThemeForest);
                        } else {
                            // Every third item is a flat patch a little lighter than the floor
                            // colour, 0.016 thick.
                            AddC(p + new Vector3(0f, 0.008f, 0f), new Vector3(Rf(0.4f, 0.9f), 0.016f, Rf(0.3f, 0.7f)), Jit(Color.Lerp(Floor, Color.white, 0.12f), 0.04f), false);
                        }
                        break;
                    }
                    // Desert: every fourth item is a pebble in Stone2; the rest are long thin
                    // streaks lighter than the floor.
                    case ThemeDesert: {
                        if (i % 4 == 0) {
                            AddC(p + new Vector3(0f, 0.04f, 0f), new Vector3(0.16f, 0.08f, 0.14f), Stone2, false);
                        } else {
                            AddC(p + new Vector3(0f, 0.01f, 0f), new Vector3(Rf(0.8f, 1.8f), 0.02f, 0.08f), Color.Lerp(Floor, Color.white, 0.25f), false);
                        }
                        break;
                    }
                    // Ice and Frozen cycle through a white patch, a thin blue crack and a small
                    // glowing fleck.
                    case ThemeIce: case ThemeFrozen: {
                        if (i % 3 == 0) {
                            AddC(p + new Vector3(0f, 0.02f, 0f), new Vector3(Rf(0.5f, 1.2f), 0.04f, Rf(0.4f, 1f)), Hex("ffffff"), false);
                        } else if (i % 3 == 1) {
                            AddC(p + new Vector3(0f, 0.01f, 0f), new Vector3(Rf(0.5f, 1.1f), 0.015f, 0.05f), Hex("9ac4e4"), false);
                        } else {
                            AddC(p + new Vector3(0f, 0.03f, 0f), new Vector3(0.08f, 0.06f, 0.08f), Hex("c8fff0"), true);
                        }
                        break;
                    }
                    // Volcano: glowing cracks alternating between X-long and Z-long.
                    case ThemeVolcano: {
                        if (i % 2 == 0) {
                            AddC(p + new Vector3(0f, 0.008f, 0f), new Vector3(Rf(0.5f, 1.3f), 0.016f, 0.07f), Hex("ff7a2a"), true);
                        } else {
                            AddC(p + new Vector3(0f, 0.008f, 0f), new Vector3(0.07f, 0.016f, Rf(0.4f, 1f)), Hex("ffb23a"), true);
                        }
                        break;
                    }
                    // Clock: a small stud every third item, otherwise a floor patch tinted 30%
                    // toward the stud colour.
                    case ThemeClock: {
                        if (i % 3 == 0) {
                            AddC(p + new Vector3(0f, 0.02f, 0f), new Vector3(0.1f, 0.04f, 0.1f), Hex("e8b850"), false);
                        } else {
                            AddC(p + new Vector3(0f, 0.008f, 0f), new Vector3(Rf(0.5f, 1f), 0.016f, Rf(0.5f, 1f)), Jit(Color.Lerp(Floor, Hex("e8b850"), 0.3f), 0.04f), false);
                        }
                        break;
                    }
                    case ThemeCorrupt: {
                        if (i % 3 == 0) {
                            // Corrupt: a glowing Trim streak every third item, otherwise a small
                            // fleck that glows only on even i.
                            AddC(p + new Vector3(0f, 0.008f, 0f), new Vector3(Rf(0.5f, 1.2f), 0.016f, 0.06f), Trim, true);
                        } else {
                            AddC(p + new Vector3(0f, 0.03f, 0f), new Vector3(0.12f, 0.06f, 0.12f), Hex("e0a0ff"), i % 2 == 0);
                        }
                        break;
                    }
                    // Mine and Crypt: dark cracks, a patch coloured per theme, and small glowing
                    // Light specks.
                    default: {
                        if (i % 3 == 0) {
                            AddC(p + new Vector3(0f, 0.006f, 0f), new Vector3(Rf(0.4f, 1f), 0.012f, 0.05f), Color.Lerp(Floor2, Color.black, 0.45f), false);
                        } else if (i % 3 == 1) {
                            AddC(p + new Vector3(0f, 0.02f, 0f), new Vector3(Rf(0.3f, 0.7f), 0.04f, Rf(0.3f, 0.6f)), (theme == ThemeMine) ? Hex("a88a6a") : Hex("6aa874"), false);
                        } else {
                            AddC(p + new Vector3(0f, 0.03f, 0f), new Vector3(0.08f, 0.06f, 0.08f), Light, true);
                        }
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// Ring under the disk rim with n = max(16, round(radius × 4)) slots; radius 12 gives 48.
        /// Each slot has an edge block, and even slots add a glowing bead. Slots with i % 4 == 1
        /// add a hanging drip, 0.4..1.1 long, below the disk.
        /// </summary>
        public void DiskEdge(float radius, float y) {
            int n = Mathf.Max(16, Mathf.RoundToInt(radius * 4f));
            var edgeC = Color.Lerp(Stone2, Color.black, 0.25f);
            for (int i = 0; i < n; i++) {
                float a = i / (float)n * Mathf.PI * 2f;
                var dir = new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a));
                AddC(dir * (radius + 0.06f) + new Vector3(0f, y - 0.55f, 0f), new Vector3(0.7f, 0.22f, 0.7f), edgeC, false);
                if (i % 2 == 0) {
                    AddC(dir * (radius + 0.12f) + new Vector3(0f, y - 0.25f, 0f), new Vector3(0.16f, 0.16f, 0.16f), Light, true);
                }
                if (i % 4 == 1) {
                    float tall = Rf(0.4f, 1.1f);
                    // The drip colour has four cases: green themes, Ice and Frozen, and Volcano
                    // each get their own colour, and all others use Trim. Only Volcano and Corrupt
                    // drips glow.
                    Color drop = Green ? Hex("6fbf4a") : (theme == ThemeFrozen || theme == ThemeIce ? Hex("dff4ff") : (theme == ThemeVolcano ? Hex("ff7a2a") : Trim));
                    AddC(dir * (radius - 0.2f) + new Vector3(0f, y - 1.4f - tall * 0.5f, 0f), new Vector3(0.22f, tall, 0.22f), drop, theme == ThemeVolcano || theme == ThemeCorrupt);
                }
            }
        }
        /// <summary>
        /// Round-looking column built from two crossed boxes, 2r by 1.24r and the reverse, which
        /// gives an eight-sided outline. y0 is the absolute bottom, and c.y is ignored.
        /// </summary>
        public void Cyl(Vector3 c, float rad, float y0, float h, Color col, bool glowOn = false) {
            AddC(new Vector3(c.x, y0 + h * 0.5f, c.z), new Vector3(rad * 2f, h, rad * 1.24f), col, glowOn);
            AddC(new Vector3(c.x, y0 + h * 0.5f, c.z), new Vector3(rad * 1.24f, h, rad * 2f), col, glowOn);
        }
        /// <summary>
        /// Stacked `Cyl` layers, each h/layers tall, overlapping by 0.02. The radius shrinks
        /// linearly from rad, padded by 0.15 so the top layer never vanishes. Example: rad 4 with 4
        /// layers gives 4.15, 3.15, 2.15 and 1.15.
        /// </summary>
        public void Cone(Vector3 b, float rad, float h, Color a, Color c2, int layers) {
            float hh = h / layers;
            for (int i = 0; i < layers; i++) {
                float r = rad * (1f - i / (float)layers) + 0.15f;
                Cyl(b, r, b.y + i * hh, hh + 0.02f, Jit((i % 2 == 0) ? a : c2, 0.03f), false);
            }
        }

        /// <summary>
        /// Theme is clamped to 0..ThemeClock. `root` is not set here and must be assigned before
        /// any animated part is built.
        /// </summary>
        public MgArena(System.Random r, int theme) { this.r = r; this.theme = Mathf.Clamp(theme, 0, ThemeClock); }
    }
}
