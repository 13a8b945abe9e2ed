using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>Drop the gear shader on any gear model.</summary>
    /// <remarks>
    /// Each plain mesh material gets a finish from its own color (steel, gold, gem, enamel or matte),
    /// richer with the rarity tier, plus a rim "grade" glow in the rarity color on the higher tiers.
    /// Gems carry a self-lit core.
    /// </remarks>
    public static class GearShine
    {
        static Shader shader;
        static bool tried;
        static readonly Dictionary<long, Material> cache = new Dictionary<long, Material>();

        /// <summary>The gear shader (Resources/RennemexGear), or null if unavailable: callers keep their own materials.</summary>
        public static Shader GearShader { get { return Sh(); } }

        /// <summary>
        /// Loads once; after a failed or unsupported load it stays null and is never retried.
        /// </summary>
        static Shader Sh()
        {
            if (!tried)
            {
                tried = true;
                shader = Resources.Load<Shader>("RennemexGear");
                if (shader != null && !shader.isSupported) shader = null;
            }
            return shader;
        }

        // finish kinds, picked from the material's color (unlit materials count as gems)
        const int Steel = 0, Gold = 1, Gem = 2, Matte = 3, Colored = 4;

        /// <summary>
        /// Hue 0.07 to 0.17 is the orange-yellow band, so a saturated, bright colour there reads as
        /// gold; greys stay steel unless dark.
        /// </summary>
        static int Classify(Color c, bool unlit)
        {
            if (unlit) return Gem;
            Color.RGBToHSV(c, out float h, out float s, out float v);
            if (h > 0.07f && h < 0.17f && s > 0.35f && v > 0.5f) return Gold;
            if (s < 0.22f && v > 0.42f) return Steel;
            return (s > 0.45f && v > 0.45f) ? Colored : Matte;
        }

        static Material Get(Color c, int kind, int tier, Color rarity)
        {
            Shader sh = Sh();
            if (sh == null) return null;
            // Cache key: 8-bit RGB packed into bits 8 to 31, with kind*8+tier in the low byte, so
            // tier must stay below 8. For example pure red, Gold, tier 2 gives 0xFF00 | 10.
            long k = (((((long)Mathf.RoundToInt(c.r * 255f)) | (((long)Mathf.RoundToInt(c.g * 255f)) << 8) | (((long)Mathf.RoundToInt(c.b * 255f)) << 16)) << 8) | (kind * 8 + tier));
            // A cached material that Unity has destroyed compares equal to null, so it is rebuilt
            // here.
            if (cache.TryGetValue(k, out var m) && m != null) return m;
            // Shared across renderers and kept out of the scene, so it outlives scene loads and is
            // never saved.
            m = new Material(sh) { hideFlags = HideFlags.HideAndDontSave };
            float metal, gloss;
            Color em = Color.black;
            float pul = 0f;
            Color col = c;
            switch (kind)
            {
                case Steel: // forged blade steel: higher grades get richer polish
                    metal = 0.55f + tier * 0.10f;
                    gloss = 0.55f + tier * 0.07f;
                    col = Color.Lerp(c, Color.white, 0.08f);
                    break;
                case Gold: // rose gold: full metal, warmer tint
                    metal = 1f;
                    gloss = 0.72f + tier * 0.04f;
                    // The blue channel is pulled down for warmth; red and green are capped at 1
                    // after the boost.
                    col = new Color(Mathf.Min(1f, c.r * 1.08f), Mathf.Min(1f, c.g * 1.02f), c.b * 0.80f);
                    em = col * (tier >= 3 ? 0.05f : 0.02f);
                    break;
                case Gem: // jewel with a self-lit core (emission-only glow)
                    metal = 0.1f; // near-dielectric stone
                    gloss = 0.9f;
                    em = c * (0.45f + tier * 0.06f);
                    pul = 0.3f;
                    break;
                case Colored: // custom enamel: glossy
                    metal = 0.45f + tier * 0.10f;
                    gloss = 0.6f + tier * 0.06f;
                    break;
                default: // matte ware (rubber, fabric): barely metallic
                    metal = 0.05f;
                    gloss = 0.22f + tier * 0.03f;
                    break;
            }
            m.SetColor("_Color", col);
            // Tier steps can push metal or gloss past 1 (steel at tier 5 gives 1.05), so both are
            // clamped.
            m.SetFloat("_Metallic", Mathf.Clamp01(metal));
            m.SetFloat("_Glossiness", Mathf.Clamp01(gloss));
            m.SetColor("_EmitColor", em);
            m.SetFloat("_EmitPulse", pul);
            // rim "grade": an edge glow in the rarity color so every model reads as a tier
            // at a glance; peaks on the top tiers
            float rim = tier >= 4 ? 0.30f : tier == 3 ? 0.20f : tier == 2 ? 0.10f : 0f;
            // For example tier 4 matte gives 0.30 * 0.4 = 0.12.
            if (kind == Matte) rim *= 0.4f; // restrained matte finishes still earn a faint edge light
            m.SetColor("_RimColor", rarity * rim);
            m.SetFloat("_RimPow", 3.5f);
            m.SetFloat("_Sparkle", 0f);
            m.SetFloat("_Kind", kind);
            m.SetFloat("_Tier", tier);
            m.SetColor("_GradeColor", rarity);
            cache[k] = m;
            return m;
        }

        /// <summary>Swaps each plain mesh material under root for the gear material of its finish and rarity.</summary>
        public static void Apply(Transform root, Rarity rarity)
        {
            if (root == null || Sh() == null) return;
            // The rarity's byte value is the tier and is clamped into the colour table's range for
            // the lookup.
            int tier = (byte)rarity;
            Color rc = RarityInfo.Colors[Mathf.Clamp(tier, 0, RarityInfo.Colors.Length - 1)];
            foreach (MeshRenderer r in root.GetComponentsInChildren<MeshRenderer>(true))
            {
                if (r == null) continue;
                Material[] mats = r.sharedMaterials;
                bool changed = false;
                for (int i = 0; i < mats.Length; i++)
                {
                    Material orig = mats[i];
                    if (orig == null) continue;
                    // Skipping our own materials makes repeat calls on one model harmless.
                    if (orig.shader == shader) continue; // already ours
                    string n = orig.shader != null ? orig.shader.name : "";
                    if (n.Contains("Additive") || n.Contains("Particle") || n.Contains("Sprites") || n.Contains("Glow")) continue;
                    // Queues at 2450 and above cover alpha-tested and transparent materials, which
                    // keep their own shaders.
                    if (orig.renderQueue >= 2450) continue;
                    bool unlit = n.Contains("Unlit");
                    // With no _Color property the colour counts as white, which classifies as steel
                    // unless the shader is unlit.
                    Color oc = orig.HasProperty("_Color") ? orig.color : Color.white;
                    Material m = Get(oc, Classify(oc, unlit), tier, rc);
                    if (m != null) { mats[i] = m; changed = true; }
                }
                if (changed) r.sharedMaterials = mats;
            }
        }
    }
}
