/*
 * Defines a colour-set type and three shared instances of it, each filling all nineteen colour
 * slots with fixed values. The instances are static readonly, so the references cannot be
 * reassigned. Pal's fields are still public and mutable, so a change to any field is seen by every
 * code path holding that instance.
 */
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Mythic model family — left (Archer: arc Lethality), right (Warrior: battle-forge
    /// Gravity), bottom (Mage: Void). One hand-modded character per side, slim tuned limbs,
    /// parametric by tier (1–5) and by four seeded silhouette statements (mask / cloak / pauldron /
    /// emblem) via EquipVisuals — the same rule as every other VoxelHero model.
    /// </summary>
    public static class MythicSets
    {
        /// <summary>
        /// A plain holder of named colours with no behaviour; all three instances below assign
        /// every one of its fields, so none is left at Color's default value.
        /// </summary>
        public class Pal
        {
            /// <summary>
            /// Colours built from three components have alpha 1, and glassLine is the only field
            /// given an explicit alpha below 1 in each palette (0.80, 0.92, 0.78). The initializers
            /// assign by name, so a new field must be added to each instance or it keeps its
            /// default.
            /// </summary>
            public Color cloth, clothDk, leather, plate, plateDk, plateHi, trim, trimDk,
                         glow, hot, under, blade, bladeDk, bladeHi, accent,
                         accentDk, skull, skullHi, glassLine;
        }

        // ---------- ARC · Lethality ----------
        public static readonly Pal ArcLeather = new Pal
        {
            cloth    = new Color(0.018f, 0.026f, 0.024f),
            clothDk  = new Color(0.036f, 0.048f, 0.044f),
            leather  = new Color(0.070f, 0.086f, 0.080f),
            plate    = new Color(0.286f, 0.326f, 0.314f),
            plateDk  = new Color(0.146f, 0.166f, 0.160f),
            plateHi  = new Color(0.490f, 0.552f, 0.530f),
            trim     = new Color(0.886f, 0.952f, 0.924f),
            trimDk   = new Color(0.530f, 0.618f, 0.586f),
            glow     = new Color(1.00f, 0.902f, 0.780f),
            hot      = new Color(1.00f, 1.00f, 0.992f),
            under    = new Color(0.022f, 0.028f, 0.026f),
            blade    = new Color(0.278f, 0.318f, 0.302f),
            bladeDk  = new Color(0.130f, 0.150f, 0.142f),
            bladeHi  = new Color(0.660f, 0.730f, 0.706f),
            accent   = new Color(0.080f, 0.658f, 0.612f),
            accentDk = new Color(0.026f, 0.278f, 0.252f),
            skull    = new Color(0.800f, 0.866f, 0.844f),
            skullHi  = new Color(0.972f, 1.00f, 0.984f),
            glassLine= new Color(0.722f, 0.798f, 0.770f, 0.80f),
        };

        // ---------- BLAZE · Gravity ----------
        public static readonly Pal BlazeMail = new Pal
        {
            cloth    = new Color(0.132f, 0.082f, 0.028f),
            clothDk  = new Color(0.214f, 0.140f, 0.050f),
            leather  = new Color(0.292f, 0.122f, 0.038f),
            plate    = new Color(0.440f, 0.416f, 0.372f),
            plateDk  = new Color(0.206f, 0.188f, 0.156f),
            plateHi  = new Color(0.710f, 0.680f, 0.626f),
            trim     = new Color(0.660f, 0.928f, 0.964f),
            trimDk   = new Color(0.342f, 0.608f, 0.658f),
            glow     = new Color(1.00f, 0.608f, 0.200f),
            hot      = new Color(1.00f, 0.922f, 0.666f),
            under    = new Color(0.082f, 0.046f, 0.016f),
            blade    = new Color(0.460f, 0.430f, 0.382f),
            bladeDk  = new Color(0.216f, 0.194f, 0.158f),
            bladeHi  = new Color(0.766f, 0.792f, 0.762f),
            accent   = new Color(0.452f, 0.06f, 0.038f),
            accentDk = new Color(0.192f, 0.022f, 0.014f),
            skull    = new Color(0.800f, 0.760f, 0.696f),
            skullHi  = new Color(0.972f, 0.936f, 0.874f),
            glassLine= new Color(1.00f, 0.906f, 0.574f, 0.92f),  // flame visor: gold bars
        };

        // ---------- CRYPT · Void ----------
        public static readonly Pal CryptSteel = new Pal
        {
            cloth    = new Color(0.044f, 0.024f, 0.066f),
            clothDk  = new Color(0.084f, 0.042f, 0.124f),
            leather  = new Color(0.120f, 0.048f, 0.170f),
            plate    = new Color(0.264f, 0.270f, 0.286f),
            plateDk  = new Color(0.126f, 0.124f, 0.140f),
            plateHi  = new Color(0.474f, 0.488f, 0.516f),
            trim     = new Color(0.742f, 0.530f, 1.00f),
            trimDk   = new Color(0.380f, 0.248f, 0.522f),
            glow     = new Color(0.706f, 0.392f, 1.00f),
            hot      = new Color(0.966f, 0.890f, 1.00f),
            under    = new Color(0.034f, 0.018f, 0.050f),
            blade    = new Color(0.340f, 0.240f, 0.420f),
            bladeDk  = new Color(0.140f, 0.082f, 0.214f),
            bladeHi  = new Color(0.560f, 0.392f, 0.668f),
            accent   = new Color(0.284f, 0.066f, 0.428f),
            accentDk = new Color(0.110f, 0.030f, 0.210f),
            skull    = new Color(0.732f, 0.524f, 0.908f),
            skullHi  = new Color(0.936f, 0.828f, 1.00f),
            glassLine= new Color(1.00f, 0.764f, 0.952f, 0.78f),
        };
    }
}
