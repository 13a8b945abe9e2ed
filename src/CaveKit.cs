/*
 * Builds the props for themed cave chambers and the shared materials they render with. Each Zone
 * maps to a Theme, and Palette(Theme) returns a cached Pal of colours, amounts and feature flags.
 * The static builders (stalactites, mushrooms, crystals, ferns, vines, moss, reeds, pools,
 * torches, braziers, urns, bones, candles, motes) turn a position, a size and a System.Random into
 * axis-aligned boxes, sprite quads and pool geometry, all pushed into a Sink. The Sink's Box moves
 * any non-hang box that rises above cutY into the hang list, and its Glow chooses the high or low
 * sprite mesh by the same cut. The builders draw from the Random in a fixed order, so the same
 * seed rebuilds the same layout only while that order of calls stays unchanged.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    // Toolkit procedural para as cavernas temáticas das zonas (Floresta, Pântano, Gelo,
    // Deserto, Ruínas, Selva, Vulcão, Cristal). Cada helper monta geometria num destes
    // "baldes": caixas de solo (deco), caixas de teto (hang), sprites (alto/baixo) ou
    // a malha de água, com as cores da paleta do tema.
    internal static class CaveKit
    {
        /// <summary>
        /// Grotto is the catch-all theme: ThemeOf returns it for any zone without its own case, and
        /// Palette uses the Grotto values as the base every other theme starts from.
        /// </summary>
        public enum Theme { Grotto, Forest, Swamp, Ice, Desert, Ruins, Jungle, Volcano, Crystal }

        /// <summary>
        /// Plain one-to-one mapping for the eight named zones; any other Zone value, including ones
        /// added later, falls to the default branch and gets Grotto.
        /// </summary>
        public static Theme ThemeOf(Zone z)
        {
            switch (z)
            {
                case Zone.Forest:  return Theme.Forest;
                case Zone.Swamp:   return Theme.Swamp;
                case Zone.Ice:     return Theme.Ice;
                case Zone.Desert:  return Theme.Desert;
                case Zone.Ruins:   return Theme.Ruins;
                case Zone.Jungle:  return Theme.Jungle;
                case Zone.Volcano: return Theme.Volcano;
                case Zone.Crystal: return Theme.Crystal;
                default:           return Theme.Grotto;
            }
        }

        // Temas que ganham câmara construída.
        public static bool Built(Theme t) => t == Theme.Desert || t == Theme.Ruins || t == Theme.Jungle;

        /// <summary>
        /// Short alias so the palette tables stay readable; parsing is done by VoxelFactory.Hex, so
        /// whatever alpha it returns is kept by every colour not passed through Prop, Sway or A.
        /// </summary>
        static Color H(string s) { return VoxelFactory.Hex(s); }

        /// <summary>
        /// Keyed by the theme's int value; each entry is filled the first time Palette is asked for
        /// that theme.
        /// </summary>
        static readonly Dictionary<int, Pal> palCache = new Dictionary<int, Pal>();

        /// <summary>
        /// Pal is a struct, so Palette hands back a copy: a caller that edits its Pal changes
        /// neither the cached entry nor what later callers get.
        /// </summary>
        public struct Pal
        {
            public Color floor, floor2, floorEdge, wall, wall2, accent;
            public Color moss, mossB, leaf, leafB, root, stem, cap, capTop, gill;
            public Color glowA, glowB, crystal, crystalCore, torch;
            public Color bone, metal, waterShallow, waterDeep, waterGlow, fog, fill, bounce;
            public float mossAmt, wet, fillAmt, waterEmit, waterRipple, waterAlpha;
            public float stalChance, floraK, vineK, poolK;
            public bool icicles, mushrooms, ferns, crystals, braziers, reeds, lava;
        }

        /// <summary>
        /// Builds the Grotto base, lets the switch overwrite only the fields that differ for the
        /// requested theme, then caches the result. Any field a theme case does not assign keeps
        /// its base value; for example Swamp never sets root or bone, so it shares Grotto's.
        /// </summary>
        public static Pal Palette(Theme t)
        {
            Pal P;
            // A cache hit skips every H call; only the first request per theme pays for the hex
            // parsing.
            if (palCache.TryGetValue((int)t, out P)) return P;
            // Flags not listed here (icicles, ferns, reeds, lava) take the bool default false, so
            // a theme only turns them on by setting them itself.
            P = new Pal
            {
                floor = H("48443a"), floor2 = H("524538"), floorEdge = H("3a3129"),
                wall = H("76695a"), wall2 = H("645849"), accent = H("f0c870"),
                moss = H("6a924a"), mossB = H("527e3e"), leaf = H("46803a"), leafB = H("74a052"),
                root = H("4a3020"), stem = H("8a7a5a"), cap = H("b88e52"), capTop = H("d0aa68"),
                gill = H("ffd890"),
                glowA = H("88d070"), glowB = H("ffe9b8"), crystal = H("d8b468"), crystalCore = H("fff0c0"),
                torch = H("ffb060"),
                bone = H("2a2520"), metal = H("3a3430"), waterShallow = H("2a4652"), waterDeep = H("0c2228"),
                waterGlow = H("4f9c8e"), fog = H("17140f"), fill = new Color(0.42f, 0.40f, 0.36f),
                bounce = new Color(0.36f, 0.31f, 0.25f),
                mossAmt = 0.45f, wet = 0.45f, fillAmt = 0.30f, waterEmit = 0f,
                waterRipple = 1f, waterAlpha = 0.86f, stalChance = 0.70f, floraK = 0.7f, vineK = 0.3f, poolK = 1f,
                mushrooms = true, crystals = true, braziers = true
            };

            // Theme.Grotto has no case and keeps the base values unchanged.
            switch (t)
            {
                case Theme.Forest:
                    P.floor = H("3e3830"); P.floor2 = H("37322b"); P.floorEdge = H("26231f");
                    P.wall = H("4e4840"); P.wall2 = H("423d36"); P.accent = H("d8d0c0");
                    P.moss = H("5e7838"); P.mossB = H("527e3e"); P.leaf = H("46803a"); P.leafB = H("5a9446");
                    P.root = H("4a3020"); P.stem = H("8a8a78"); P.cap = H("7060a0"); P.capTop = H("86709e"); P.gill = H("c4aaec");
                    P.glowA = H("a890ff"); P.glowB = H("d8c8ff"); P.crystal = H("d8d0c0"); P.crystalCore = H("d0ffe8");
                    P.torch = H("ffb060");
                    P.waterShallow = H("3e5238"); P.waterDeep = H("08181c"); P.waterGlow = H("4f9c8e");
                    P.fog = H("0f140f"); P.fill = new Color(0.36f, 0.42f, 0.38f); P.bounce = new Color(0.28f, 0.30f, 0.22f);
                    P.mossAmt = 0.8f; P.wet = 0.5f; P.stalChance = 0.6f; P.floraK = 1f; P.vineK = 1f;
                    // Forest keeps mushrooms from the base, gains ferns, and drops crystals and
                    // braziers.
                    P.ferns = true; P.crystals = false; P.braziers = false;
                    break;
                case Theme.Swamp:
                    P.floor = H("3e3a29"); P.floor2 = H("34342a"); P.floorEdge = H("22231a");
                    P.wall = H("4a432f"); P.wall2 = H("3e3428"); P.accent = H("d8c8a0");
                    P.moss = H("4a5830"); P.mossB = H("3a4527"); P.leaf = H("3e4a24"); P.leafB = H("566634");
                    P.stem = H("55543a"); P.cap = H("a85a7a"); P.capTop = H("c07090"); P.gill = H("e8a0b8");
                    P.glowA = H("ff9ac8"); P.glowB = H("ffd8e0"); P.crystal = H("d8c8a0"); P.crystalCore = H("fff0d0");
                    P.torch = H("ffb060");
                    P.waterShallow = H("27391f"); P.waterDeep = H("101a0c"); P.waterGlow = H("4a5830");
                    P.waterEmit = 0.35f; P.fog = H("121510"); P.fill = new Color(0.36f, 0.40f, 0.34f);
                    P.bounce = new Color(0.30f, 0.30f, 0.20f);
                    P.mossAmt = 0.6f; P.wet = 1.0f; P.stalChance = 0.5f; P.floraK = 1f; P.vineK = 0.6f; P.poolK = 1.6f;
                    // poolK 1.6 is the largest pool factor in the table, and wet 1.0 the highest
                    // wetness; reeds also make Pool plant reeds at the shore.
                    P.reeds = true; P.crystals = false; P.braziers = false;
                    break;
                case Theme.Ice:
                    P.floor = H("707f92"); P.floor2 = H("677889"); P.floorEdge = H("5e7290");
                    P.wall = H("b4cce4"); P.wall2 = H("a6bdd6"); P.accent = H("9fe8ff");
                    P.moss = H("e4f0fa"); P.mossB = H("d8e6f2"); P.leaf = H("a9c2d2"); P.leafB = H("b9cede");
                    P.stem = H("d2e0ec"); P.cap = H("c0dce8"); P.capTop = H("c8ecff"); P.gill = H("82c4ec");
                    P.glowA = H("9fe0ff"); P.glowB = H("cff2ff");
                    P.crystal = H("9ad8ff"); P.crystalCore = H("dff6ff"); P.torch = H("a8e4ff");
                    P.bone = H("e8eef4");
                    P.waterShallow = H("b8dcec"); P.waterDeep = H("112a46"); P.waterGlow = H("4f9c8e");
                    P.waterRipple = 0.12f; P.waterAlpha = 0.93f; P.fog = H("0e1622");
                    P.fill = new Color(0.45f, 0.52f, 0.62f); P.bounce = new Color(0.35f, 0.42f, 0.55f);
                    P.mossAmt = 0.6f; P.wet = 0.25f; P.fillAmt = 0.32f; P.stalChance = 1f;
                    P.floraK = 0.3f; P.vineK = 0f; P.poolK = 0.8f;
                    // stalChance 1 is the highest in the table and vineK 0 the lowest; Ice keeps
                    // crystals from the base and is the only theme with icicles.
                    P.icicles = true; P.mushrooms = false; P.braziers = false;
                    break;
                case Theme.Desert:
                    P.floor = H("b08a5e"); P.floor2 = H("a68054"); P.floorEdge = H("6e5434");
                    P.wall = H("c49a68"); P.wall2 = H("b0885a"); P.accent = H("e0c080");
                    P.moss = H("d8bc88"); P.mossB = H("e4c894"); P.leaf = H("8a7240"); P.leafB = H("a08a52");
                    P.root = H("7a6030"); P.glowA = H("ffc070"); P.glowB = H("ffe0a0");
                    P.crystal = H("e8c070"); P.crystalCore = H("fff0c8"); P.torch = H("ffa040");
                    P.bone = H("e8dcc0"); P.metal = H("6a5030");
                    P.waterShallow = H("6e522e"); P.waterDeep = H("3e2c14"); P.waterGlow = H("d0a050");
                    P.fog = H("1c140c"); P.fill = new Color(0.48f, 0.40f, 0.32f); P.bounce = new Color(0.42f, 0.34f, 0.24f);
                    P.mossAmt = 0f; P.wet = 0.05f; P.stalChance = 0.08f;
                    P.floraK = 0.25f; P.vineK = 0f; P.poolK = 0.3f;
                    // Desert keeps only braziers from the base flags, and with mossAmt 0 the Pool
                    // shore gets no vegetation at all.
                    P.mushrooms = false; P.crystals = false;
                    break;
                case Theme.Ruins:
                    P.floor = H("5a5866"); P.floor2 = H("52505e"); P.floorEdge = H("34333e");
                    P.wall = H("727083"); P.wall2 = H("66626f"); P.accent = H("9ab8ff");
                    P.moss = H("6a7c8c"); P.mossB = H("5e7080"); P.leaf = H("586a7a"); P.leafB = H("667a8a");
                    P.stem = H("8a96a8"); P.root = H("44415a"); P.glowA = H("a0c0ff"); P.glowB = H("cfe2ff");
                    P.crystal = H("9ab8ff"); P.crystalCore = H("dfeaff"); P.torch = H("ffb060");
                    P.bone = H("8a8692"); P.metal = H("58566a");
                    P.waterShallow = H("2a4066"); P.waterDeep = H("0a1422"); P.waterGlow = H("4f80a0");
                    P.fog = H("10111a"); P.fill = new Color(0.40f, 0.42f, 0.52f); P.bounce = new Color(0.30f, 0.30f, 0.38f);
                    P.mossAmt = 0.25f; P.wet = 0.35f; P.stalChance = 0.3f; P.floraK = 0.3f; P.vineK = 0.15f; P.poolK = 0.5f;
                    P.mushrooms = false;
                    break;
                case Theme.Jungle:
                    P.floor = H("3e4a3c"); P.floor2 = H("46523e"); P.floorEdge = H("2e3828");
                    P.wall = H("6a7458"); P.wall2 = H("5c664c"); P.accent = H("d8e0b0");
                    P.moss = H("7a8e48"); P.mossB = H("6a8040"); P.leaf = H("5a9446"); P.leafB = H("5aa04a");
                    P.stem = H("8a8870"); P.cap = H("5a9274"); P.capTop = H("5aa08a"); P.gill = H("a0ffe0");
                    P.glowA = H("78c890"); P.glowB = H("ffe08a");
                    P.crystal = H("b0d080"); P.crystalCore = H("e8ffd0"); P.torch = H("ffb060");
                    P.waterShallow = H("2a4a38"); P.waterDeep = H("0a2018"); P.waterGlow = H("4f9c8e");
                    P.fog = H("0e150e"); P.fill = new Color(0.36f, 0.44f, 0.36f); P.bounce = new Color(0.30f, 0.32f, 0.22f);
                    P.mossAmt = 0.85f; P.wet = 0.6f; P.stalChance = 0.25f; P.floraK = 1f; P.vineK = 1.2f; P.poolK = 1.2f;
                    // Jungle sets both ferns and reeds; in Pool the reeds test comes first, so its
                    // shores get reeds and not ferns.
                    P.ferns = true; P.reeds = true; P.crystals = false;
                    break;
                case Theme.Volcano:
                    P.floor = H("2a2222"); P.floor2 = H("342826"); P.floorEdge = H("201818");
                    P.wall = H("3a3034"); P.wall2 = H("2e2628"); P.accent = H("ffa060");
                    P.moss = H("3a3028"); P.mossB = H("2e262a"); P.root = H("2a2020");
                    P.glowA = H("ff7c40"); P.glowB = H("ffc060"); P.crystal = H("c85a30"); P.crystalCore = H("ffd080");
                    P.torch = H("ff8040");
                    P.bone = H("2a2228"); P.metal = H("2a2424");
                    P.waterShallow = H("e8a060"); P.waterDeep = H("8a2c12"); P.waterGlow = H("ffd080");
                    P.waterEmit = 1.4f; P.waterRipple = 0.4f; P.waterAlpha = 0.97f;
                    P.fog = H("1a100e"); P.fill = new Color(0.45f, 0.32f, 0.28f); P.bounce = new Color(0.50f, 0.25f, 0.15f);
                    P.mossAmt = 0.2f; P.wet = 0f; P.stalChance = 0.5f; P.floraK = 0.2f; P.vineK = 0f;
                    // Volcano's waterEmit 1.4 is far above Pool's 0.2 threshold, and lava makes
                    // that pool glow sprite use alpha 0.30 in place of 0.14.
                    P.mushrooms = false; P.lava = true;
                    break;
                case Theme.Crystal:
                    P.floor = H("5a506a"); P.floor2 = H("a496c0"); P.floorEdge = H("46405a");
                    P.wall = H("dcd2ec"); P.wall2 = H("c4b8da"); P.accent = H("c8a8ff");
                    P.moss = H("7a50b0"); P.mossB = H("8a60c0"); P.glowA = H("c090ff"); P.glowB = H("e8c8ff");
                    P.crystal = H("f0c0ec"); P.crystalCore = H("faeeff"); P.torch = H("ffa0e0");
                    P.waterShallow = H("60458a"); P.waterDeep = H("39205a"); P.waterGlow = H("d0a8ff");
                    P.waterEmit = 0.3f; P.fog = H("15101e"); P.fill = new Color(0.50f, 0.46f, 0.56f);
                    P.bounce = new Color(0.40f, 0.36f, 0.46f);
                    P.mossAmt = 0.2f; P.wet = 0.2f; P.stalChance = 0.8f; P.floraK = 0.3f; P.vineK = 0f;
                    P.mushrooms = false; P.braziers = false;
                    break;
            }
            // Stored under the same int key used by the lookup above.
            palCache[(int)t] = P;
            return P;
        }

        // ------------------------------------------------------------------
        // Cor dos materiais: o RGB vira o tom; o canal alpha é lido pelo shader.
        // ------------------------------------------------------------------
        public static Color Prop(Color c) { c.a = 0.94f; return c; }
        /// <summary>
        /// Sway maps a 0..1 sway amount linearly onto alpha 0.5..0 (sway 0.2 gives 0.4, 0.8 gives
        /// 0.1); input outside 0..1 is clamped first. Prop, just above, fixes alpha at 0.94 in the
        /// same channel.
        /// </summary>
        public static Color Sway(Color c, float sway) { c.a = 0.5f - Mathf.Clamp01(sway) * 0.5f; return c; }
        public static Color A(Color c, float a) { c.a = a; return c; }
        /// <summary>
        /// Scales only RGB and keeps the incoming alpha, so Mul can be applied before or after
        /// Prop/Sway without losing the shader flag.
        /// </summary>
        public static Color Mul(Color c, float k) { return new Color(c.r * k, c.g * k, c.b * k, c.a); }

        /// <summary>
        /// One uniform draw in [0,1) from the caller's Random; every builder below advances the
        /// same generator through this.
        /// </summary>
        internal static float F(System.Random rd) { return (float)rd.NextDouble(); }
        /// <summary>
        /// Brightness jitter in [1-amt, 1+amt): amt 0.1 gives a factor between 0.9 and 1.1. It
        /// consumes one Random draw per call.
        /// </summary>
        static Color Var(Color c, System.Random rd, float amt) { return Mul(c, 1f + (F(rd) - 0.5f) * 2f * amt); }

        // Materiais compartilhados (um por tema, criados UMA vez e reusados); as cores
        // de flat-shading ainda vão nos vértices.
        static readonly Dictionary<int, Material> rockMats = new Dictionary<int, Material>();
        /// <summary>
        /// One water material per theme, built only when the water shader loaded; otherwise the
        /// single fallback below is used for all themes.
        /// </summary>
        static readonly Dictionary<int, Material> waterMats = new Dictionary<int, Material>();
        /// <summary>
        /// A single sprite material shared by every theme; theme colour travels in the sprite
        /// vertex colours.
        /// </summary>
        static Material spriteMat;
        /// <summary>
        /// Set before loading, so shader loading runs at most once even when every load fails.
        /// </summary>
        static bool shTried;
        /// <summary>
        /// Shared by all themes when the water shader is missing; tint then comes only from the
        /// WaterMesh vertex colours.
        /// </summary>
        static Material waterFallbackMat;

        /// <summary>
        /// Loads the three shaders once and nulls any that the platform reports as unsupported, so
        /// callers only have to test for null.
        /// </summary>
        static void LoadShaders()
        {
            if (shTried) return;
            shTried = true;
            rockSh = Resources.Load<Shader>("RennemexCaveRock");
            // A shader that exists but cannot run is treated the same as a missing one.
            if (rockSh != null && !rockSh.isSupported) rockSh = null;
            waterSh = Resources.Load<Shader>("RennemexCaveWater");
            if (waterSh != null && !waterSh.isSupported) waterSh = null;
            spriteSh = Resources.Load<Shader>("RennemexCaveSprites");
            if (spriteSh != null && !spriteSh.isSupported) spriteSh = null;
            // Logged once, as this block is behind the shTried guard.
            if (rockSh == null || waterSh == null || spriteSh == null)
                Debug.LogWarning("[Quarovia] Shaders das cavernas não encontrados em Resources (usando os de reserva).");
        }
        static Shader rockSh, waterSh, spriteSh;

        // Material de pedra compartilhado do tema "t"; _FloorY é atualizado a cada chamada.
        public static Material RockMat(Theme t, float floorY, Material fallback)
        {
            // Returns the caller's fallback when the rock shader is unavailable, so the caller
            // always gets a material to assign.
            LoadShaders();
            if (rockSh == null) return fallback;
            Material m;
            // The m == null test uses Unity's destroyed-object check, so a cached material that
            // was destroyed is rebuilt here.
            if (!rockMats.TryGetValue((int)t, out m) || m == null)
            {
                Pal P = Palette(t);
                m = new Material(rockSh)
                {
                    name = "CaveRock_" + t,
                    hideFlags = HideFlags.HideAndDontSave
                };
                m.SetFloat("_Theme", (float)(int)t);
                m.SetFloat("_Fill", P.fillAmt);
                m.SetVector("_FillCol", P.fill);
                m.SetVector("_BounceCol", P.bounce);
                m.SetVector("_MossCol", P.moss);
                m.SetFloat("_Moss", P.mossAmt);
                m.SetFloat("_Wet", P.wet);
                rockMats[(int)t] = m;
            }
            // Because the material is shared per theme, the value set here is the one every
            // renderer using that theme's material sees until the next call.
            m.SetFloat("_FloorY", floorY);
            return m;
        }

        // Material da água com os tons do tema.
        public static Material WaterMat(Theme t)
        {
            LoadShaders();
            if (waterSh == null)
            {
                if (waterFallbackMat == null)
                {
                    // Queue 3001 matches the themed water material, so the fallback sorts in the
                    // same position relative to the sprites at 3005.
                    waterFallbackMat = new Material(Shader.Find("Sprites/Default"))
                    {
                        renderQueue = 3001,
                        hideFlags = HideFlags.HideAndDontSave
                    };
                }
                return waterFallbackMat;
            }
            Material m;
            // Same destroyed-object check as RockMat: a destroyed entry falls through and is
            // recreated.
            if (waterMats.TryGetValue((int)t, out m) && m != null) return m;
            Pal P = Palette(t);
            // Render queue 3001 sits just after the default transparent queue and before the
            // sprite material's 3005, so Unity draws water before the glow sprites.
            m = new Material(waterSh)
            {
                name = "CaveWater_" + t,
                renderQueue = 3001,
                hideFlags = HideFlags.HideAndDontSave
            };
            m.SetVector("_Shallow", P.waterShallow);
            m.SetVector("_Deep", P.waterDeep);
            m.SetVector("_GlowCol", P.waterGlow);
            m.SetFloat("_Emit", P.waterEmit);
            m.SetFloat("_Ripple", P.waterRipple);
            m.SetFloat("_Alpha", P.waterAlpha);
            waterMats[(int)t] = m;
            return m;
        }

        public static Material SpriteMat()
        {
            LoadShaders();
            // Callers must handle null; SpriteMesh.Build relies on this to skip building sprites
            // when the shader is missing.
            if (spriteSh == null) return null;
            if (spriteMat == null)
                spriteMat = new Material(spriteSh)
                {
                    name = "CaveSprites",
                    renderQueue = 3005,
                    hideFlags = HideFlags.HideAndDontSave
                };
            return spriteMat;
        }

        // Sprites: quads com os 4 vértices no centro, abertos pelo shader de sprites.
        public sealed class SpriteMesh
        {
            readonly List<Vector3> v = new List<Vector3>();
            readonly List<Color> c = new List<Color>();
            readonly List<Vector2> uv0 = new List<Vector2>(), uv1 = new List<Vector2>(), uv2 = new List<Vector2>();
            readonly List<int> tri = new List<int>();
            /// <summary>
            /// Every sprite adds exactly four vertices, so the quad count is the vertex count
            /// divided by four.
            /// </summary>
            public int Count { get { return v.Count / 4; } }

            /// <summary>
            /// All four corners share the same position, colour, uv1 and uv2; only uv0 differs,
            /// giving the shader the corner direction it needs to open the quad around the centre.
            /// </summary>
            public void Add(Vector3 center, Color col, float size, int mode, float param, float seed)
            {
                // Base index of this quad, captured before adding so the triangles below point at
                // its own four vertices.
                int b = v.Count;
                for (int i = 0; i < 4; i++)
                {
                    v.Add(center); c.Add(col);
                    // uv1 carries (size, mode) and uv2 (param, seed) on all four corners; the
                    // integer mode is stored as a float.
                    uv1.Add(new Vector2(size, mode));
                    uv2.Add(new Vector2(param, seed));
                }
                // Corner order (-1,-1), (-1,1), (1,1), (1,-1) goes round the quad, matching the
                // two triangles b,b+1,b+2 and b,b+2,b+3.
                uv0.Add(new Vector2(-1f, -1f)); uv0.Add(new Vector2(-1f, 1f));
                uv0.Add(new Vector2(1f, 1f)); uv0.Add(new Vector2(1f, -1f));
                // Two triangles split the quad along the b to b+2 diagonal.
                tri.Add(b); tri.Add(b + 1); tri.Add(b + 2);
                tri.Add(b); tri.Add(b + 2); tri.Add(b + 3);
            }

            public GameObject Build(Transform parent, string name)
            {
                Material mat = SpriteMat();
                // Returns null both when the sprite shader is missing and when nothing was added,
                // so an empty Sink creates no GameObject.
                if (mat == null || v.Count == 0) return null;
                GameObject go = new GameObject(name);
                go.transform.SetParent(parent, false);
                // 32-bit indices let one mesh pass the 65535-vertex limit of 16-bit indices, about
                // 16383 sprites.
                Mesh m = new Mesh { indexFormat = UnityEngine.Rendering.IndexFormat.UInt32, name = name };
                m.SetVertices(v); m.SetColors(c);
                m.SetUVs(0, uv0); m.SetUVs(1, uv1); m.SetUVs(2, uv2);
                m.SetTriangles(tri, 0);
                m.RecalculateBounds();
                // Os vértices ficam no centro dos sprites: amplia o bounds contra o culling.
                Bounds bb = m.bounds;
                // Bounds.Expand grows the box size by 8 units on each axis, 4 on each side,
                // because the computed bounds only cover the collapsed sprite centres.
                bb.Expand(8f);
                m.bounds = bb;
                go.AddComponent<MeshFilter>().sharedMesh = m;
                MeshRenderer rb = go.AddComponent<MeshRenderer>();
                rb.sharedMaterial = mat;
                rb.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                rb.receiveShadows = false;
                return go;
            }
        }

        // Água do chão: cada poça é um leque central + 4 anéis de 20 vértices seguindo
        // o contorno. uv1 = (semente da gota, gota ligada); uv2 = centro da poça.
        public sealed class WaterMesh
        {
            readonly List<Vector3> v = new List<Vector3>();
            readonly List<Color> c = new List<Color>();
            readonly List<Vector2> uv0 = new List<Vector2>(), uv1 = new List<Vector2>(), uv2 = new List<Vector2>();
            readonly List<int> tri = new List<int>();
            /// <summary>
            /// Read by AddPool at the moment each pool is added, so a pool's vertices keep the
            /// colour set just before its call; later changes do not recolour earlier pools.
            /// </summary>
            public Color fallbackCol = new Color(0.25f, 0.45f, 0.5f, 0.75f);

            /// <summary>
            /// Each pool adds 81 vertices (one centre plus 4 rings of 20) and 140 triangles (a
            /// 20-triangle fan plus 3 bands of 40). Ring radius at angle θ is PoolR(θ)·ri/4 scaled
            /// by rx on X and rz on Z.
            /// </summary>
            public void AddPool(Vector3 center, float rx, float rz, float ph1, float ph2, float dripSeed, bool drip)
            {
                int b = v.Count;
                Vector2 ax = new Vector2(center.x, center.z);
                // uv1 stores (dripSeed, 1 or 0 for drip) and uv2 the pool centre on XZ; both are
                // repeated on every vertex of the pool.
                Vector2 pl = new Vector2(dripSeed, drip ? 1f : 0f);
                // Centre vertex at index b, with uv0 (0,0) as the zero point of the ring
                // coordinate.
                v.Add(center); c.Add(fallbackCol);
                uv0.Add(new Vector2(0f, 0f)); uv1.Add(pl); uv2.Add(ax);
                for (int ri = 1; ri <= 4; ri++)
                {
                    float rf = ri / 4f;
                    for (int i = 0; i < 20; i++)
                    {
                        float ang = i / 20f * Mathf.PI * 2f;
                        // Example with ph1 = ph2 = 0 at θ = π/6: PoolR = 1 + 0.16·sin(π/2) +
                        // 0.09·sin(5π/6) = 1.205, so the outer ring sits 1.205·rx out along X and
                        // 1.205·rz along Z.
                        float mod = CaveKit.PoolR(ang, ph1, ph2) * rf;
                        Vector3 p = center + new Vector3(Mathf.Cos(ang) * rx * mod, 0f, Mathf.Sin(ang) * rz * mod);
                        v.Add(p); c.Add(fallbackCol);
                        // uv0 is (fraction round the ring, ring fraction 0.25..1), so the outer
                        // contour has v = 1.
                        uv0.Add(new Vector2(i / 20f, rf)); uv1.Add(pl); uv2.Add(ax);
                    }
                }
                // Fan from the centre to the first ring; triangles here and in the bands are wound
                // clockwise seen from +Y, so Unity treats the upper side as the front.
                for (int i = 0; i < 20; i++)
                {
                    // The modulo links vertex 19 back to vertex 0 and closes the ring.
                    int o0 = b + 1 + i, o1 = b + 1 + (i + 1) % 20;
                    tri.Add(b); tri.Add(o1); tri.Add(o0);
                }
                for (int ri = 1; ri < 4; ri++)
                    for (int i = 0; i < 20; i++)
                    {
                        // Ring ri-1 starts at b+1+(ri-1)·20; adding 20 gives the matching vertex
                        // on the next ring outward.
                        int a0 = b + 1 + (ri - 1) * 20 + i, a1 = b + 1 + (ri - 1) * 20 + (i + 1) % 20;
                        int b0 = a0 + 20, b1 = a1 + 20;
                        tri.Add(a0); tri.Add(a1); tri.Add(b1);
                        tri.Add(a0); tri.Add(b1); tri.Add(b0);
                    }
            }

            public GameObject Build(Transform parent, string name, Material mat)
            {
                // A mesh without pools or a null material returns null, with no GameObject made.
                if (v.Count == 0 || mat == null) return null;
                GameObject go = new GameObject(name);
                go.transform.SetParent(parent, false);
                Mesh m = new Mesh { indexFormat = UnityEngine.Rendering.IndexFormat.UInt32, name = name };
                m.SetVertices(v); m.SetColors(c);
                m.SetUVs(0, uv0); m.SetUVs(1, uv1); m.SetUVs(2, uv2);
                m.SetTriangles(tri, 0);
                m.RecalculateBounds();
                // Normals come from the flat, upward-facing triangles.
                m.RecalculateNormals();
                go.AddComponent<MeshFilter>().sharedMesh = m;
                MeshRenderer r = go.AddComponent<MeshRenderer>();
                r.sharedMaterial = mat;
                r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                r.receiveShadows = false;
                return go;
            }
        }

        // ------------------------------------------------------------------
        // Sink: baldes + ramal alto/baixo para qualquer cavidade aberta.
        // ------------------------------------------------------------------
        public sealed class Sink
        {
            /// <summary>
            /// The three box lists belong to the caller and are filled in place; geo is stored but
            /// only reached through Box or Col calls that pass it.
            /// </summary>
            public readonly List<WorldGen.Box> geo, deco, hang;
            /// <summary>
            /// The height that splits deco/geo boxes and sprites between the low and high groups.
            /// </summary>
            public readonly float cutY;
            public readonly SpriteMesh sprLow = new SpriteMesh();
            public readonly SpriteMesh sprHigh = new SpriteMesh();
            public readonly WaterMesh water = new WaterMesh();
            /// <summary>
            /// Multiplier on the mote count in Motes; 0 removes motes and 2 doubles them.
            /// </summary>
            public float particles = 1f;

            public Sink(List<WorldGen.Box> geo, List<WorldGen.Box> deco, List<WorldGen.Box> hang, float cutY)
            {
                this.geo = geo; this.deco = deco; this.hang = hang; this.cutY = cutY;
            }

            // Caixa genérica. Fora de hang, a parte acima do corte vai para hang, sem colisão.
            public void Box(List<WorldGen.Box> list, Vector3 min, Vector3 max, Color col, bool collide = false, bool glow = false)
            {
                // Boxes given the hang list are stored as they are. For any other list, only a box
                // reaching more than 0.01 above cutY is split; within that margin it stays whole.
                if (!ReferenceEquals(list, hang) && max.y > cutY + 0.01f)
                {
                    // Example with cutY 3: a deco box from y 1 to 5 becomes a deco box 1..3 that
                    // keeps its collide flag, plus a hang box 3..5.
                    if (min.y < cutY - 0.01f)
                    {
                        list.Add(new WorldGen.Box { min = min, max = new Vector3(max.x, cutY, max.z), col = col, collide = collide, glow = glow });
                        min.y = cutY;
                    }
                    // The part above the cut always loses collision, and a box starting within
                    // 0.01 of the cut or higher goes to hang whole.
                    hang.Add(new WorldGen.Box { min = min, max = max, col = col, collide = false, glow = glow });
                    return;
                }
                list.Add(new WorldGen.Box { min = min, max = max, col = col, collide = collide, glow = glow });
            }

            // Caixa com as bandeiras usadas pelos construtores: top = sólida (pisável), pile = brilho.
            public void Col(List<WorldGen.Box> list, Vector3 min, Vector3 max, Color col, bool top, bool pile) { Box(list, min, max, col, top, pile); }
            /// <summary>
            /// Decorations never collide; a deco that crosses cutY is still split by Box.
            /// </summary>
            public void Deco(Vector3 min, Vector3 max, Color col, bool glow = false) { Box(deco, min, max, col, false, glow); }
            public void Hang(Vector3 min, Vector3 max, Color col, bool glow = false) { Box(hang, min, max, col, false, glow); }
            /// <summary>
            /// Box from centre and half-extents hx, hz over the height range y0..y1, routed through
            /// Deco so the cut rule applies.
            /// </summary>
            public void Post(float x, float z, float hx, float hz, float y0, float y1, Color col, bool glow = false)
            {
                Deco(new Vector3(x - hx, y0, z - hz), new Vector3(x + hx, y1, z + hz), col, glow);
            }
            public void HangPost(float x, float z, float hx, float hz, float y0, float y1, Color col, bool glow = false)
            {
                Hang(new Vector3(x - hx, y0, z - hz), new Vector3(x + hx, y1, z + hz), col, glow);
            }

            // Sprite no ramal certo (alto se o pivô está acima do corte do chunk).
            public void Glow(Vector3 c, Color col, float size, int mode = 0, float param = 0f, float seed = 0f)
            {
                (c.y > cutY ? sprHigh : sprLow).Add(c, col, size, mode, param, seed);
            }
        }

        // ------------------------------------------------------------------
        // ESTALACTITE (teto -> câmara), toda em caixas de teto (Hang).
        // jx/jz: deslocamento da ponta.
        // ------------------------------------------------------------------
        public static Vector3 Stalactite(Sink s, Vector3 top, float len, float w, Color c0, Color c1,
            float jx, float jz, bool glowTip, Color tipCol, float seed, int segs = 5)
        {
            // Root cap 0.6 tall centred on the ceiling point and slightly wider than the first
            // segment, so the joint to the ceiling is covered.
            s.HangPost(top.x, top.z, w * 1.3f, w * 1.2f, top.y - 0.30f, top.y + 0.30f, c0, false);
            for (int i = 0; i < segs; i++)
            {
                // Each segment spans t0..t1 of the length and is coloured by t1, so the last one
                // reaches c1.
                float t0 = i / (float)segs, t1 = (i + 1) / (float)segs;
                // Taper from w at the root towards 0.14w; with segs 5 the third segment (t0 0.4)
                // has r = w·(1 - 0.86·0.4^0.8) ≈ 0.59w.
                float r = w * Mathf.Lerp(1f, 0.14f, Mathf.Pow(t0, 0.8f));
                // Offset grows with t0², so the stalactite bends gently and most of the drift
                // happens near the tip.
                float ox = jx * t0 * t0, oz = jz * t0 * t0;
                // Each segment reaches 0.04 above its nominal top to overlap the one above; with
                // top.y 10, len 2, segs 5, segment 0 covers 9.6..10.04 and segment 4 covers
                // 8..8.44.
                float yA = top.y - len * t0 + 0.04f, yB = top.y - len * t1;
                s.HangPost(top.x + ox, top.z + oz, r, r * 0.92f, yB, yA, Color.Lerp(c0, c1, t1), false);
            }
            // The returned tip carries the full jx/jz offset, while the last box centre only
            // carries ((segs-1)/segs)² of it.
            Vector3 tip = new Vector3(top.x + jx, top.y - len, top.z + jz);
            if (glowTip)
            {
                // The glowing tip box goes through HangPost like the rest, but the sprite below
                // uses Glow and so lands in the low or high group by its own height.
                s.HangPost(tip.x, tip.z, w * 0.13f, w * 0.13f, tip.y - 0.2f, tip.y + 0.06f, tipCol, true);
                s.Glow(tip + Vector3.down * 0.10f, A(tipCol, 0.40f), 0.8f + w, 0, 0f, seed);
            }
            return tip;
        }

        // ------------------------------------------------------------------
        // ESTALAGMITE (chão -> câmara). base = nó do chão (Deco).
        // ------------------------------------------------------------------
        public static void Stalagmite(Sink s, Vector3 b, float h, float w, Color c0, Color c1, float jx, float jz)
        {
            // All parts use Post, so any part above cutY moves to hang; the 0.22-tall plinth is
            // wider than the first segment.
            s.Post(b.x, b.z, w * 1.45f, w * 1.30f, b.y, b.y + 0.22f, c0, false);
            for (int i = 0; i < 4; i++)
            {
                float t0 = i / 4f, t1 = (i + 1) / 4f;
                // Taper from w to 0.18w with exponent 0.85; four segments, offset growing with t0²
                // as in Stalactite.
                float r = w * Mathf.Lerp(1f, 0.18f, Mathf.Pow(t0, 0.85f));
                float ox = jx * t0 * t0, oz = jz * t0 * t0;
                // Each segment extends 0.03 above its nominal top to overlap the next.
                s.Post(b.x + ox, b.z + oz, r, r * 0.9f, b.y + h * t0, b.y + h * t1 + 0.03f, Color.Lerp(c0, c1, t1));
            }
        }

        // ------------------------------------------------------------------
        // COGUMELO (cap + gills emitentes + glow).
        // giant=false é o cogumelo pequeno normal. p = centro na terra.
        // ------------------------------------------------------------------
        public static void GlowMushroom(Sink s, Vector3 p, float sz, Pal pal, bool giant, float seed, System.Random rd)
        {
            // Small at sz 1: stem 0.77 tall, stem radius 0.10, cap radius 0.44, cap height 0.22;
            // giant at sz 1: 2.2, 0.30, 1.4, 0.6.
            float ht = giant ? 2.2f * sz : 0.32f + 0.45f * sz;       // altura do caule
            float sw = giant ? 0.30f * sz : 0.05f + 0.05f * sz;
            float cr = giant ? 1.4f * sz : 0.20f + 0.24f * sz;       // raio da cap
            float ch = giant ? 0.6f * sz : 0.12f + 0.10f * sz;       // altura da cap
            // caule inclinado
            float lx = (F(rd) - 0.5f) * 0.35f * ht, lz = (F(rd) - 0.5f) * 0.35f * ht;
            // Three stem pieces narrowing to 1.15, 1.03 and 0.91 times sw, following the t0² lean
            // and darker at the foot.
            for (int i = 0; i < 3; i++)
            {
                float t0 = i / 3f, t1 = (i + 1) / 3f;
                float r = sw * (1.15f - i * 0.12f);
                s.Post(p.x + lx * t0 * t0, p.z + lz * t0 * t0, r, r, p.y + ht * t0, p.y + ht * t1 + 0.02f,
                    Prop(Color.Lerp(Mul(pal.stem, 0.82f), pal.stem, t1)), false);
            }
            // Cap centre sits at the full lean offset on top of the stem.
            float tx = p.x + lx, tz = p.z + lz, tyC = p.y + ht;
            if (giant)
            {
                // Giant mushrooms get a collar ring at 62% of stem height.
                s.Post(p.x + lx * 0.4f, p.z + lz * 0.4f, sw * 1.9f, sw * 1.9f, p.y + ht * 0.62f, p.y + ht * 0.62f + 0.10f * sz,
                    Prop(Mul(pal.stem, 1.05f)), false);
            }
            // selo de gills por baixo, raio ~86% da cap
            s.Post(tx, tz, cr * 0.86f, cr * 0.86f, tyC - 0.07f, tyC + 0.01f, Mul(pal.gill, 0.8f), true);
            // cap em 3 camadas
            s.Post(tx, tz, cr, cr, tyC, tyC + ch * 0.55f, Prop(pal.cap), false);
            s.Post(tx, tz, cr * 0.78f, cr * 0.78f, tyC + ch * 0.55f, tyC + ch * 0.85f, Prop(Color.Lerp(pal.cap, pal.capTop, 0.5f)), false);
            s.Post(tx, tz, cr * 0.46f, cr * 0.46f, tyC + ch * 0.85f, tyC + ch * 1.05f, Prop(pal.capTop), false);
            // borda de gills emitentes em volta da cap
            if (giant)
            {
                // Four thin glowing strips frame the cap's square outline, each overhanging the
                // cap edge by 0.02.
                float e = 0.07f * sz;
                s.Deco(new Vector3(tx - cr - 0.02f, tyC - 0.05f, tz - cr), new Vector3(tx - cr + e, tyC + 0.05f, tz + cr), pal.gill, true);
                s.Deco(new Vector3(tx + cr - e, tyC - 0.05f, tz - cr), new Vector3(tx + cr + 0.02f, tyC + 0.05f, tz + cr), pal.gill, true);
                s.Deco(new Vector3(tx - cr, tyC - 0.05f, tz - cr - 0.02f), new Vector3(tx + cr, tyC + 0.05f, tz - cr + e), pal.gill, true);
                s.Deco(new Vector3(tx - cr, tyC - 0.05f, tz + cr - e), new Vector3(tx + cr, tyC + 0.05f, tz + cr + 0.02f), pal.gill, true);
            }
            // manchinhas na cap, alternando glow e claras
            int pech = giant ? 6 : 2;
            // Spots alternate: even indices glow, odd ones are pale non-glowing props.
            for (int q = 0; q < pech; q++)
            {
                float px = (F(rd) - 0.5f) * cr * 1.4f, pz = (F(rd) - 0.5f) * cr * 1.4f;
                // The largest absolute offset is used because the cap layers are square boxes, so
                // this tells which layer's square the spot falls inside.
                float rad = Mathf.Max(Mathf.Abs(px), Mathf.Abs(pz));
                // Example with cr 0.44 and a spot at px 0.25: 0.25 is not under 0.20 (0.46cr) but
                // is under 0.34 (0.78cr), so the spot sits on the middle layer at tyC + 0.85ch.
                float py = rad < cr * 0.46f ? tyC + ch * 1.05f : rad < cr * 0.78f ? tyC + ch * 0.85f : tyC + ch * 0.55f;
                float mp = (giant ? 0.13f : 0.04f) * (0.7f + F(rd) * 0.6f);
                bool glw = (q % 2 == 0);
                s.Post(tx + px, tz + pz, mp, mp, py - 0.01f, py + mp * 0.5f,
                    glw ? Mul(pal.glowB, 0.85f) : Prop(Color.Lerp(pal.capTop, Color.white, 0.45f)), glw);
            }
            // The halo sits under the cap; giants use alpha 0.30 and size 2.4cr, small ones alpha
            // 0.16 and size 3cr + 0.5.
            s.Glow(new Vector3(tx, tyC - 0.25f * (giant ? sz : 0.3f), tz), A(pal.glowA, giant ? 0.30f : 0.16f),
                giant ? cr * 2.4f : cr * 3f + 0.5f, 0, 0f, seed);
        }

        // Cacho de cogumelos pequenos.
        public static void MushroomCluster(Sink s, Vector3 p, float r, int n, Pal pal, System.Random rd)
        {
            // n of 0 or less adds nothing.
            for (int i = 0; i < n; i++)
            {
                // The square root of the radius draw spreads the mushrooms evenly over the disc
                // area.
                float a = F(rd) * Mathf.PI * 2f, rr = Mathf.Sqrt(F(rd)) * r;
                // C# evaluates arguments left to right, so the size draw comes before the seed
                // draw and both come before the mushroom's own draws; reordering changes the
                // layout for the same seed.
                GlowMushroom(s, p + new Vector3(Mathf.Cos(a) * rr, 0f, Mathf.Sin(a) * rr), 0.40f + F(rd) * 0.9f, pal, false, F(rd), rd);
            }
        }

        // Cristal com núcleo emitente + glow.
        public static void Crystal(Sink s, Vector3 p, float h, float w, Color body, Color core,
            float lx, float lz, float seed)
        {
            // Three tapering segments down to 0.42w; the lean lx·t0·h is scaled by height, so
            // taller crystals lean further.
            for (int i = 0; i < 3; i++)
            {
                float t0 = i / 3f, t1 = (i + 1) / 3f;
                float r = w * Mathf.Lerp(1f, 0.42f, t0);
                s.Post(p.x + lx * t0 * h, p.z + lz * t0 * h, r, r * 0.85f, p.y + h * t0, p.y + h * t1 + 0.02f,
                    Prop(Color.Lerp(body, Color.white, t1 * 0.25f)), false);   // facetas com leve brilho superior
            }
            // The glowing core slab sits between 12% and 42% of the height and is slightly wider
            // than the body on X, so its edges show.
            s.Post(p.x, p.z, w * 1.04f, w * 0.18f, p.y + h * 0.12f, p.y + h * 0.42f, Mul(core, 0.75f), true);
            // 0.67 matches the top segment's t0 of 2/3, so the glowing tip sits on that segment's
            // axis.
            float ox = p.x + lx * h * 0.67f, oz = p.z + lz * h * 0.67f;
            s.Post(ox, oz, w * 0.4f, w * 0.36f, p.y + h * 0.95f, p.y + h * 1.12f, core, true);
            s.Glow(new Vector3(ox, p.y + h * 0.7f, oz), A(core, 0.22f), h * 0.9f + 0.6f, 0, 0f, seed);
        }

        // Aglomerado de cristais.
        public static void CrystalCluster(Sink s, Vector3 p, float scale, Pal pal, System.Random rd)
        {
            // Next(4) returns 0..3, so each cluster has 3 to 6 crystals.
            int n = 3 + rd.Next(4);
            for (int i = 0; i < n; i++)
            {
                // A linear radius draw, not a square root, so crystals gather towards the centre.
                float a = F(rd) * Mathf.PI * 2f, rr = F(rd) * 0.7f * scale;
                Vector3 b = p + new Vector3(Mathf.Cos(a) * rr, 0f, Mathf.Sin(a) * rr);
                // Heights range 0.8..2.6 times scale, with the first crystal ×1.4.
                float h = (0.8f + F(rd) * 1.8f) * scale * (i == 0 ? 1.4f : 1f);  // o primeiro é o maior
                Crystal(s, b, h, (0.16f + F(rd) * 0.14f) * scale, i % 2 == 0 ? pal.crystal : Color.Lerp(pal.crystal, pal.crystalCore, 0.3f),
                    pal.crystalCore, Mathf.Cos(a) * 0.18f, Mathf.Sin(a) * 0.18f, F(rd));
            }
        }

        // ------------------------------------------------------------------
        // SAMAMBAIA: 5-7 palmas em leque ao redor do centro, cada uma com 4
        // segmentos que sobem e descem em arco, mais um talo central.
        // ------------------------------------------------------------------
        public static void Fern(Sink s, Vector3 p, float sz, Pal pal, System.Random rd)
        {
            // 5 to 7 fronds; base0 rotates the whole fern at random.
            int n = 5 + rd.Next(3);
            float base0 = F(rd) * Mathf.PI * 2f;
            for (int i = 0; i < n; i++)
            {
                // Fronds are spread evenly round the circle, each with up to ±0.25 rad of jitter.
                float a = base0 + (i / (float)n) * Mathf.PI * 2f + (F(rd) - 0.5f) * 0.5f;
                float dx = Mathf.Cos(a), dz = Mathf.Sin(a);
                float reach = (0.6f + F(rd) * 0.5f) * sz;
                Color c = Color.Lerp(pal.leaf, pal.leafB, F(rd) * 0.6f);
                for (int j = 0; j < 4; j++)
                {
                    // j/3 gives t = 0, 1/3, 2/3, 1, so the last segment reaches the end of the
                    // frond.
                    float t = j / 3f;
                    float hw = 0.17f * sz, hd = 0.10f * sz * (1f - t * 0.5f);
                    // Boxes are axis-aligned, so the frond's length hw and width hd are blended by
                    // its direction: pointing along X gives bx = hw, bz = hd; on a diagonal both
                    // are about 0.707(hw+hd).
                    float bx = Mathf.Abs(dx) * hw + Mathf.Abs(dz) * hd;
                    float bz = Mathf.Abs(dz) * hw + Mathf.Abs(dx) * hd;
                    // Segments run from 0.12 to 0.97 of the reach.
                    float x0 = p.x + dx * reach * (t * 0.85f + 0.12f), z0 = p.z + dz * reach * (t * 0.85f + 0.12f);
                    // The arc rises and falls: at sz 1 the segment heights above the base are
                    // about 0.04, 0.44, 0.52 and 0.19.
                    float y = p.y + Mathf.Sin(t * Mathf.PI * 0.9f) * 0.5f * sz + 0.04f;
                    // Sway rises from 0.2 to 0.8 towards the tip, so alpha drops from 0.4 to 0.1
                    // along the frond.
                    s.Post(x0, z0, bx, bz, y, y + 0.05f, Sway(Color.Lerp(c, pal.leafB, t * 0.5f), 0.20f + t * 0.6f));
                }
            }
            // Central stalk with a low sway of 0.15 (alpha 0.425).
            s.Post(p.x, p.z, 0.08f * sz, 0.08f * sz, p.y, p.y + 0.22f * sz, Sway(Mul(pal.leaf, 0.85f), 0.15f));
        }

        // ------------------------------------------------------------------
        // CIPÓ PENDURADO DO TETO (alto -> baixo).
        // Cadeia de elos (hang) que desviam um pouco no plano XZ, com folhinhas;
        // `roots` troca o cipó por raízes grossas.
        // ------------------------------------------------------------------
        public static void Vine(Sink s, Vector3 top, float len, Pal pal, System.Random rd, bool roots)
        {
            // One link per 0.5 of length, never fewer than 2: len 3 gives 6 links, len 0.7 gives
            // 2.
            int n = Mathf.Max(2, (int)(len / 0.5f));
            float ox = top.x, oz = top.z;
            for (int d = 0; d < n; d++)
            {
                float dt = d / (float)n;
                // oscW goes from 0.05 at the top to 0.9·(n-1)/n at the last link and is fed to
                // Sway, so alpha falls down the vine.
                float oscW = Mathf.Lerp(0.05f, 0.9f, dt);
                // Links step 0.50 but are 0.52 tall, so neighbours overlap by 0.02; six links
                // reach 3.02 below the top.
                float y1 = top.y - d * 0.50f, y0 = y1 - 0.52f;
                // Random walk of up to ±0.05 per link on each axis, accumulated from the top
                // point.
                ox += (F(rd) - 0.5f) * 0.10f; oz += (F(rd) - 0.5f) * 0.10f;
                // Roots taper from 0.11 to 0.11·(1 - 0.6·(n-1)/n); vines keep 0.045.
                float r = roots ? 0.11f * (1f - dt * 0.6f) : 0.045f;
                s.HangPost(ox, oz, r, r, y0, y1, Sway(roots ? Var(pal.root, rd, 0.1f) : Color.Lerp(pal.root, pal.leaf, 0.55f), oscW));
                // The && short-circuits, so the leaf chance is drawn only for vines; roots and
                // vines consume different numbers of draws.
                if (!roots && F(rd) < 0.65f)
                {
                    // folhinhas: 0.13 u pra fora, alternando de lado
                    float e = (d % 2 == 0 ? 1f : -1f) * 0.13f;
                    // Leaf side alternates with the link index, and a coin flip picks whether the
                    // 0.13 offset goes on X or Z.
                    bool ax = F(rd) < 0.5f;
                    s.HangPost(ox + (ax ? e : 0f), oz + (ax ? 0f : e), 0.12f, 0.10f,
                        y0 + 0.15f, y0 + 0.22f, Sway(F(rd) < 0.5f ? pal.leaf : pal.leafB, oscW));
                }
                else if (roots && d == 1 && F(rd) < 0.5f)
                {
                    // raiz aérea saindo do segundo elo
                    float bx = (F(rd) - 0.5f) * 0.5f, bz = (F(rd) - 0.5f) * 0.5f;
                    // Aerial root hangs 0.6 below the second link's bottom and starts 0.2 above
                    // it.
                    s.HangPost(ox + bx, oz + bz, 0.05f, 0.05f, y0 - 0.6f, y0 + 0.2f,
                        Sway(Mul(pal.root, 0.9f), oscW + 0.1f));
                }
            }
        }

        // ------------------------------------------------------------------
        // TAPETE DE MUSGO: 3-5 patches espalhados no raio; `tufts=false` sem tufos.
        // ------------------------------------------------------------------
        public static void MossPatch(Sink s, Vector3 p, float r, Pal pal, System.Random rd, bool tufts = true)
        {
            // 3 to 5 slabs, offset within ±0.6r, each with half-extents of 0.25..0.7r.
            int n = 3 + rd.Next(3);
            for (int i = 0; i < n; i++)
            {
                float ox = (F(rd) - 0.5f) * r * 1.2f, oz = (F(rd) - 0.5f) * r * 1.2f;
                float w = (0.25f + F(rd) * 0.45f) * r, dd = (0.25f + F(rd) * 0.45f) * r;
                // Each later slab is 0.012 taller, so overlapping slabs never share the same top
                // height.
                s.Post(p.x + ox, p.z + oz, w, dd, p.y, p.y + 0.035f + i * 0.012f,
                    Prop(Var(Color.Lerp(pal.moss, pal.mossB, F(rd)), rd, 0.06f)));
            }
            if (!tufts) return;
            // 2-4 tufos flexíveis
            int nt = 2 + rd.Next(3);
            // 2 to 4 thin tufts within ±0.5r, 0.12..0.24 tall, sway 0.35 (alpha 0.325).
            for (int i = 0; i < nt; i++)
            {
                float ox = (F(rd) - 0.5f) * r, oz = (F(rd) - 0.5f) * r;
                s.Post(p.x + ox, p.z + oz, 0.05f, 0.05f, p.y, p.y + 0.12f + F(rd) * 0.12f,
                    Sway(pal.mossB, 0.35f));
            }
        }

        // ------------------------------------------------------------------
        // JUNCOS: 5-8 hastes fininhas de 0.7-1.6 u, ~35% com chumaço no topo.
        // ------------------------------------------------------------------
        public static void Reeds(Sink s, Vector3 p, Pal pal, System.Random rd)
        {
            // 5 to 8 stems offset within ±0.45 and 0.7..1.6 tall, with sway 0.45 (alpha 0.275).
            int n = 5 + rd.Next(4);
            for (int i = 0; i < n; i++)
            {
                float ox = (F(rd) - 0.5f) * 0.9f, oz = (F(rd) - 0.5f) * 0.9f;
                float h = 0.7f + F(rd) * 0.9f;
                s.Post(p.x + ox, p.z + oz, 0.03f, 0.03f, p.y, p.y + h, Sway(Color.Lerp(pal.leaf, pal.leafB, F(rd)), 0.45f));
                // About 35% get a head box that starts 0.05 below the stem top and ends 0.22 above
                // it.
                if (F(rd) < 0.35f)
                    s.Post(p.x + ox, p.z + oz, 0.055f, 0.055f, p.y + h - 0.05f, p.y + h + 0.22f, Sway(Mul(pal.root, 1.1f), 0.5f));
            }
        }

        // Raio relativo do contorno da poça: 1 + 0.16·sin(3θ+ph1) + 0.09·sin(5θ+ph2).
        public static float PoolR(float ang, float ph1, float ph2)
        {
            // Stays within 0.75..1.25 because the two sine terms add at most 0.25 in either
            // direction; the same ph1/ph2 must be passed wherever the same pool outline is needed.
            return 1f + 0.16f * Mathf.Sin(3f * ang + ph1) + 0.09f * Mathf.Sin(5f * ang + ph2);
        }

        // ------------------------------------------------------------------
        // POÇA: malha de água no balde `water`, fundo de lodo, prateleira de pedra
        // seguindo o contorno, vegetação na borda e um brilho se a água emite.
        // ------------------------------------------------------------------
        public static void Pool(Sink s, Vector3 c, float rx, float rz, Pal pal, Theme th, System.Random rd,
            bool drip = false, float dripSeed = 0f)
        {
            // Phases are drawn once and shared by the water mesh, the shelf and the shore plants,
            // so they all follow one outline. When waterEmit exceeds 0.2 (Swamp, Volcano,
            // Crystal), a glow sprite 0.35 above the water is added.
            float ph1 = F(rd) * 6.28f, ph2 = F(rd) * 6.28f;   // fases do contorno

            // ---- LÍQUIDO ----
            s.water.fallbackCol = new Color(pal.waterShallow.r, pal.waterShallow.g, pal.waterShallow.b, 0.78f);
            // The surface sits 0.06 above the pool floor, over the mud slabs below.
            s.water.AddPool(new Vector3(c.x, c.y + 0.06f, c.z), rx, rz, ph1, ph2, dripSeed, drip);
            // fundo de lodo
            Color mud = Prop(Color.Lerp(pal.waterDeep, Color.black, 0.35f));
            // Three overlapping thin slabs form a rough cross of darkened deep-water colour under
            // the surface.
            s.Post(c.x, c.z, rx * 0.50f, rz * 0.50f, c.y, c.y + 0.02f, mud);
            s.Post(c.x, c.z, rx * 0.62f, rz * 0.30f, c.y, c.y + 0.018f, mud);
            s.Post(c.x, c.z, rx * 0.30f, rz * 0.62f, c.y, c.y + 0.018f, mud);
            // ---- PRATELEIRA DE PEDRA ao redor ----
            int shelfN = 8 + (int)((rx + rz) * 2.5f);
            // The shelf colour is floor2 darkened 30%, or 55% for Volcano.
            Color sc = Color.Lerp(pal.floor2, Color.black, th == Theme.Volcano ? 0.55f : 0.30f);
            // shelfN = 8 + floor(2.5(rx+rz)); rx = rz = 2 gives 18 slots.
            for (int i = 0; i < shelfN; i++)
            {
                // The draw is taken even for skipped slots, so the random sequence is the same
                // whether a slot is kept or not.
                if (F(rd) > 0.7f) continue; // ~30% têm falhas
                float a = (i / (float)shelfN) * Mathf.PI * 2f + F(rd) * 0.3f;
                // segue o contorno da poça, um pouco por fora
                float edge = PoolR(a, ph1, ph2) * 1.02f;
                // Shelf stones sit at 1.02 × the contour, just outside the outer water ring, which
                // uses 1.0.
                float px0 = c.x + Mathf.Cos(a) * rx * edge, pz0 = c.z + Mathf.Sin(a) * rz * edge;
                float w = 0.14f + F(rd) * 0.26f;
                // Stone height 0.07..0.29 above the pool floor.
                s.Post(px0, pz0, w, w * (0.7f + F(rd) * 0.5f), c.y, c.y + 0.07f + F(rd) * 0.22f, Prop(Var(sc, rd, 0.1f)));
            }
            // ---- BORDA: vegetação conforme o tema ----
            int weedN = 2 + rd.Next(2);
            // 2 or 3 shore spots at 1.12 × the contour.
            for (int i = 0; i < weedN; i++)
            {
                float wa = F(rd) * Mathf.PI * 2f;
                float wr = PoolR(wa, ph1, ph2) * 1.12f;
                Vector3 wp = new Vector3(c.x + Mathf.Cos(wa) * rx * wr, c.y, c.z + Mathf.Sin(wa) * rz * wr);
                // First match wins: reeds (Swamp, Jungle), a flat slab for Ice, ferns (Forest),
                // then moss when mossAmt exceeds 0.2 (Grotto, Ruins); Desert, Volcano and Crystal
                // get nothing.
                if (pal.reeds) Reeds(s, wp, pal, rd);
                else if (th == Theme.Ice) s.Post(wp.x, wp.z, 0.4f, 0.3f, c.y, c.y + 0.06f, Prop(pal.mossB));
                else if (pal.ferns) Fern(s, wp, 0.8f, pal, rd);
                else if (pal.mossAmt > 0.2f) MossPatch(s, wp, 0.6f, pal, rd, false);
            }
            // ---- brilho ambiente sobre a superfície ----
            if (pal.waterEmit > 0.2f)
                s.Glow(new Vector3(c.x, c.y + 0.35f, c.z), A(pal.waterGlow, pal.lava ? 0.30f : 0.14f),
                    (rx + rz) * 1.5f, 0, 0f, dripSeed);
        }

        // ------------------------------------------------------------------
        // TOCHA: com poste (post=true) ou com suporte curto de metal (post=false).
        // Chama + núcleo claro + sprite de chama + halo.
        // ------------------------------------------------------------------
        public static void Torch(Sink s, Vector3 p, float height, Pal pal, float seed, bool post = true)
        {
            // The wood colour is fixed rather than taken from the palette, so it is the same in
            // every theme.
            Color wood = H("3a342c");
            // With a post the pole runs from p.y up to p.y+height; without one a short metal
            // bracket hangs from p.y-0.30 to p.y+0.06.
            if (post)
            {
                s.Post(p.x, p.z, 0.11f, 0.11f, p.y, p.y + height, Prop(wood));
                s.Post(p.x, p.z, 0.16f, 0.16f, p.y + height - 0.12f, p.y + height + 0.06f, Prop(pal.metal));
            }
            else
            {
                // In both branches the flame sits at p.y+height+0.06, so height 0 puts it directly
                // on the bracket.
                s.Post(p.x, p.z, 0.10f, 0.10f, p.y - 0.30f, p.y + 0.06f, Prop(pal.metal));
                s.Post(p.x, p.z, 0.15f, 0.15f, p.y - 0.04f, p.y + 0.06f, Prop(Mul(pal.metal, 1.2f)));
            }
            // The flame box is 0.30 tall and the lighter core runs from +0.04 to +0.42, so the
            // core pokes out above it.
            float ty = p.y + height + 0.06f;
            s.Post(p.x, p.z, 0.14f, 0.14f, ty, ty + 0.30f, pal.torch, true);
            s.Post(p.x, p.z, 0.07f, 0.07f, ty + 0.04f, ty + 0.42f, Color.Lerp(pal.torch, Color.white, 0.55f), true);
            // The flame uses sprite mode 3 at size 1.3; the halo uses mode 0 at size 4.2 with the
            // same seed.
            s.Glow(new Vector3(p.x, ty + 0.25f, p.z), A(pal.torch, 0.6f), 1.3f, 3, 0f, seed); // chama
            s.Glow(new Vector3(p.x, ty + 0.15f, p.z), A(pal.torch, 0.16f), 4.2f, 0, 0f, seed); // halo
        }

        // Braseiro: pedestal + pé + corpo com aro + chama dupla.
        // Devolve um ponto 0,6 acima do centro da chama.
        public static Vector3 Brazier(Sink s, Vector3 p, Pal pal, float seed)
        {
            // The stack runs pedestal 0..0.18, stand to 0.85, bowl to 1.05, rim to 1.15, with
            // flame boxes above reaching 1.85.
            Color st = Prop(Color.Lerp(pal.wall2, Color.black, 0.25f));
            s.Post(p.x, p.z, 0.42f, 0.42f, p.y, p.y + 0.18f, st, false);                   // pedestal
            s.Post(p.x, p.z, 0.20f, 0.20f, p.y + 0.18f, p.y + 0.85f, Prop(pal.metal), false); // pé
            s.Post(p.x, p.z, 0.60f, 0.60f, p.y + 0.85f, p.y + 1.05f, Prop(pal.metal), false); // corpo
            s.Post(p.x, p.z, 0.66f, 0.66f, p.y + 1.05f, p.y + 1.15f, Prop(Mul(pal.metal, 1.25f)), false); // aro
            s.Post(p.x, p.z, 0.48f, 0.48f, p.y + 1.05f, p.y + 1.20f, Mul(pal.torch, 0.7f), true);          // gargalo glow
            s.Post(p.x, p.z, 0.26f, 0.26f, p.y + 1.20f, p.y + 1.62f, pal.torch, true);
            s.Post(p.x, p.z, 0.12f, 0.12f, p.y + 1.25f, p.y + 1.85f, Color.Lerp(pal.torch, Color.white, 0.55f), true);
            // Both sprites share this point 1.5 above the base: the flame uses mode 3 at size 1.8,
            // the ambient light mode 0 at size 6.
            Vector3 c = new Vector3(p.x, p.y + 1.5f, p.z);
            s.Glow(c, A(pal.torch, 0.7f), 1.8f, 3, 0f, seed);          // chama viva
            s.Glow(c, A(pal.torch, 0.18f), 6f, 0, 0f, seed);           // luz ambiente
            // Returns a point 2.1 above p.
            return c + Vector3.up * 0.6f;
        }

        // Urna/vaso de cerâmica.
        public static void Urn(Sink s, Vector3 p, float sz, Pal pal, System.Random rd)
        {
            // One Var draw tints the whole urn; all sizes scale linearly with sz.
            Color c = Var(H("a0603a"), rd, 0.1f);
            s.Post(p.x, p.z, 0.22f * sz, 0.22f * sz, p.y, p.y + 0.12f * sz, Prop(Mul(c, 0.85f)));   // base
            s.Post(p.x, p.z, 0.32f * sz, 0.32f * sz, p.y + 0.12f * sz, p.y + 0.62f * sz, Prop(c));  // barriga
            // The band's 0.33 half-width is just over the body's 0.32, so it shows round the body.
            s.Post(p.x, p.z, 0.33f * sz, 0.33f * sz, p.y + 0.36f * sz, p.y + 0.42f * sz, Prop(H("e0c070"))); // faixa
            s.Post(p.x, p.z, 0.14f * sz, 0.14f * sz, p.y + 0.62f * sz, p.y + 0.82f * sz, Prop(Mul(c, 0.9f))); // gargalo
            s.Post(p.x, p.z, 0.20f * sz, 0.20f * sz, p.y + 0.82f * sz, p.y + 0.9f * sz, Prop(c));     // boca
        }

        // Ossada: costelas + espinha + crânio.
        public static void Bones(Sink s, Vector3 p, Pal pal, System.Random rd)
        {
            // One coin flip chooses whether the skeleton lies along X or Z.
            Color c = Prop(pal.bone);
            bool ax = F(rd) < 0.5f;                 // orientação da ossada
            for (int i = 0; i < 4; i++)
            {
                // Ribs sit at -0.8, -0.35, 0.10, 0.55 along the axis, lower towards the skull:
                // heights 0.1625 down to 0.131.
                float o = -0.8f + i * 0.45f, curv = 0.55f - i * 0.07f;
                if (ax) s.Post(p.x + o, p.z, 0.05f, 0.32f, p.y, p.y + 0.08f + curv * 0.15f, c);
                else s.Post(p.x, p.z + o, 0.32f, 0.05f, p.y, p.y + 0.08f + curv * 0.15f, c);
            }
            if (ax) s.Post(p.x - 0.05f, p.z, 0.95f, 0.06f, p.y, p.y + 0.12f, Mul(c, 0.95f));
            else s.Post(p.x, p.z - 0.05f, 0.06f, 0.95f, p.y, p.y + 0.12f, Mul(c, 0.95f));
            // The skull sits 1.3 out along the same axis, past the spine, which spans -1.0..0.9.
            float hx = ax ? p.x + 1.3f : p.x, hz = ax ? p.z : p.z + 1.3f;
            s.Post(hx, hz, 0.24f, 0.22f, p.y, p.y + 0.38f, c);              // crânio
            s.Post(hx, hz - 0.23f, 0.06f, 0.012f, p.y + 0.2f, p.y + 0.28f, Prop(H("201a18"))); // órbita
        }

        // Velas: 2-4 velas com chama + um brilho comum.
        public static void Candles(Sink s, Vector3 p, Pal pal, System.Random rd)
        {
            // 2 to 4 candles within ±0.25, each 0.15..0.45 tall.
            int n = 2 + rd.Next(3);
            for (int i = 0; i < n; i++)
            {
                float ox = (F(rd) - 0.5f) * 0.5f, oz = (F(rd) - 0.5f) * 0.5f;
                float h = 0.15f + F(rd) * 0.30f;
                s.Post(p.x + ox, p.z + oz, 0.05f, 0.05f, p.y, p.y + h, Prop(H("e8e0d0")));
                s.Post(p.x + ox, p.z + oz, 0.03f, 0.03f, p.y + h, p.y + h + 0.09f, pal.torch, true);
                // Each flame gets its own mode-3 sprite with a fresh seed drawn from the Random.
                s.Glow(new Vector3(p.x + ox, p.y + h + 0.08f, p.z + oz), A(pal.torch, 0.45f), 0.45f, 3, 0f, F(rd));
            }
            // One shared low glow 0.4 above the group, size 2.4.
            s.Glow(new Vector3(p.x, p.y + 0.4f, p.z), A(pal.torch, 0.12f), 2.4f, 0, 0f, F(rd));
        }

        // ------------------------------------------------------------------
        // PARTÍCULAS AMBIENTE flutuando pela câmara: cor, brilho e tamanho por
        // tema; quantidade proporcional ao raio. Alturas de 0.8 a 6.3 acima do chão.
        // ------------------------------------------------------------------
        public static void Motes(Sink s, Vector3 ctr, float rad, float floorY, Theme th, Pal pal, System.Random rd)
        {
            // Count is round(1.3·rad·particles): rad 10 with particles 1 gives 13; a particles
            // value of 0 gives none.
            int n = Mathf.RoundToInt(rad * 1.3f * s.particles);
            Color col; float basit, Size;
            // Ruins and Grotto fall to the default case; basit is the base alpha and Size the base
            // sprite size.
            switch (th)
            {
                case Theme.Forest: case Theme.Swamp: case Theme.Jungle:
                    col = Color.Lerp(pal.glowB, Color.white, 0.2f); basit = 0.5f; Size = 0.09f; break;
                case Theme.Ice: case Theme.Crystal:
                    col = pal.glowB; basit = 0.55f; Size = 0.07f; break;
                case Theme.Volcano:
                    col = pal.glowB; basit = 0.75f; Size = 0.08f; break;
                case Theme.Desert:
                    col = H("ffe0b0"); basit = 0.22f; Size = 0.08f; break;
                default:
                    col = H("ffa040"); basit = 0.25f; Size = 0.07f; break;
            }
            for (int i = 0; i < n; i++)
            {
                // Spread evenly over a disc of 0.85·rad by the square-root radius draw.
                float a = F(rd) * Mathf.PI * 2f, rr = Mathf.Sqrt(F(rd)) * rad * 0.85f;
                // Height is measured from floorY, not ctr.y, and Glow puts motes above cutY in the
                // high sprite group.
                Vector3 p = new Vector3(ctr.x + Mathf.Cos(a) * rr, floorY + 0.8f + F(rd) * 5.5f, ctr.z + Mathf.Sin(a) * rr);
                // In Forest and Swamp every third mote takes glowA; Jungle shares their base
                // colour but not this mix.
                Color c = (th == Theme.Forest || th == Theme.Swamp) && i % 3 == 0 ? pal.glowA : col;
                // Mode 1 is used only by motes; alpha is 0.6..1.0 × basit, size 0.7..1.4 × Size,
                // and param is drawn in 0.8..2.6.
                s.Glow(p, A(c, basit * (0.6f + F(rd) * 0.4f)), Size * (0.7f + F(rd) * 0.7f), 1, 0.8f + F(rd) * 1.8f, F(rd));
            }
        }
    }
}
