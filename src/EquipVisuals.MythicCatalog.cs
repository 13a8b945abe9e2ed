/*
 * Builds voxel geometry for equipment visuals: mythic boots and capes from a palette, a set aura
 * when enough mythic pieces share a palette, and head-gear variants from 7 upward, with 15 and up
 * handed to HeadY. Parts are boxes placed by the Q and C helpers onto a group transform, coloured
 * from the item palette or shaded by Tone. Catalog and PickVisual choose a variant index per item
 * type with a level-weighted roll. The Detail tier, taken from item level, decides how many extra
 * parts a head piece gets. MythBack also writes its palette into the shared MythicKit.pal before
 * building.
 */
using System;
using UnityEngine;

namespace SelvaNex {
public static partial class EquipVisuals {
    /// <summary>
    /// Builds a boot from stacked boxes: a base plate sized from the width lw, a toe cap pushed
    /// forward by half of lw, a rear spike and a sole; with lw 0.3 the toe cap sits at z 0.28. The
    /// dark flag swaps the trim strips for a 45°-turned toe stud and a thin glow rim at the top.
    /// </summary>
    static void BootM(Transform g, MythicSets.Pal p, float lw, bool dark) {
        Q(g, new Vector3(0f, -0.67f, 0.04f), new Vector3(lw + 0.09f, 0.2f, lw + 0.14f), p.plate, MK.Plate);
        Q(g, new Vector3(0f, -0.74f, lw * 0.5f + 0.13f), new Vector3(lw + 0.06f, 0.10f, 0.09f), p.plateHi, MK.Plate);
        if (dark) {
            Q(g, new Vector3(0f, -0.755f, lw * 0.5f + 0.21f), new Vector3(0.1f, 0.06f, 0.1f), p.plate, MK.Plate, new Vector3(0, 45, 0));
            Q(g, new Vector3(0f, -0.57f, 0.04f), new Vector3(lw + 0.11f, 0.016f, lw + 0.16f), p.glow, MK.Glow);
        } else {
            Q(g, new Vector3(0f, -0.71f, lw * 0.5f + 0.15f), new Vector3(lw + 0.04f, 0.022f, 0.07f), p.trim, MK.Trim);
            Q(g, new Vector3(0f, -0.57f, 0.04f), new Vector3(lw + 0.11f, 0.03f, lw + 0.16f), p.trim, MK.Trim);
        }
        // The spike is tilted -110° about x; its colour and material follow the dark flag so it
        // matches the trim set chosen above.
        Spike(g, new Vector3(0f, -0.66f, -0.12f), new Vector3(-110, 0, 0), 0.1f, 0.045f, dark ? p.plateHi : p.trim, dark ? MK.Plate : MK.Trim);
        // The sole sits below every other part and is the deepest piece (lw + 0.22), framing the
        // boot from underneath.
        Q(g, new Vector3(0f, -0.79f, 0.06f), new Vector3(lw + 0.10f, 0.04f, lw + 0.22f), p.under, MK.Under);
    }

    /// <summary>
    /// Builds a cape: a shoulder bar with a diamond stud for each entry of Sd, then a pivot named
    /// "cape" that parents every cloth part, so the pivot's rotation carries all of them; back
    /// offsets every part along z.
    /// </summary>
    static void MythBack(CharacterModel m, Transform g, Item it, float back) {
        // The palette goes into MythicKit.pal as well as the local, so code that reads that shared
        // field afterwards sees this item's palette.
        var ep = MythicKit.pal = MythicPal(it);
        bool dark = ep.id == "mythic_dark";
        Q(g, new Vector3(0f, 0.6f, back + 0.01f), new Vector3(0.74f, 0.10f, 0.14f), dark ? ep.plate : ep.plateDk, MK.Plate);
        Q(g, new Vector3(0f, 0.655f, back - 0.02f), new Vector3(0.6f, 0.025f, 0.08f), dark ? ep.trimDk : ep.trim, MK.Trim);
        foreach (float sd in Sd) {
            // Each stud is a trim diamond with a smaller glow diamond laid 0.018 further along -z.
            Q(g, new Vector3(sd * 0.27f, 0.6f, back - 0.06f - 0.012f), new Vector3(0.09f, 0.09f, 0.03f), ep.trim, MK.Trim, new Vector3(0, 0, 45));
            Q(g, new Vector3(sd * 0.27f, 0.6f, back - 0.06f - 0.03f), new Vector3(0.045f, 0.045f, 0.02f), ep.glow, MK.Hot, new Vector3(0, 0, 45));
        }
        var c = VoxelFactory.Pivot(g, new Vector3(0f, 0.56f, back - 0.06f), "cape");
        // Every cloth part below is a child of the pivot and inherits this 8° tilt.
        c.localRotation = Quaternion.Euler(8f, 0f, 0f);
        Q(c, new Vector3(0f, 0f, -0.005f), new Vector3(0.68f, 0.035f, 0.055f), dark ? ep.trimDk : ep.trim, MK.Trim);
        // Five panels, each 0.15 lower and 0.035 wider than the last (0.66 up to 0.80), shade
        // toward clothDk by k/7, at most 4/7. Odd rows get another 15% darkening and a 0.003 z
        // shift, so the 0.01 overlap between neighbouring rows has no coincident faces.
        for (int k = 0; k < 5; k++) {
            float w = 0.66f + k * 0.035f;
            var col = Color.Lerp(ep.cloth, ep.clothDk, k / 7f);
            if ((k & 1) == 1) col = Color.Lerp(col, ep.clothDk, 0.15f);
            Q(c, new Vector3(0f, -0.08f - k * 0.15f, (k & 1) * 0.003f), new Vector3(w, 0.16f, 0.045f), col, MK.Cloth);
        }
        // Three dark vertical stripes at x -0.19, 0 and 0.19 run down over the panels.
        for (int j = -1; j <= 1; j++) Q(c, new Vector3(j * 0.19f, -0.38f, -0.028f), new Vector3(0.045f, 0.62f, 0.012f), ep.clothDk, MK.Cloth);
        Q(c, new Vector3(0f, -0.30f, -0.032f), new Vector3(0.13f, 0.13f, 0.012f), dark ? ep.trimDk : ep.trim, MK.Trim, new Vector3(0, 0, 45));
        Q(c, new Vector3(0f, -0.30f, -0.04f), new Vector3(0.06f, 0.06f, 0.01f), ep.glow, MK.Hot, new Vector3(0, 0, 45));
        // The fringe spans loft, centred on x 0; each strip is centred drop/2 below baseY with
        // height drop, so every top edge lines up at baseY.
        float baseY = -0.755f, loft = 0.83500004f;
        for (int s = 0; s < 7; s++) {
            // Each slot is loft/7 ≈ 0.119 wide, so strip 0 is centred near x -0.358; strips fill
            // 90% of a slot, leaving gaps.
            float x = -loft * 0.5f + (s + 0.5f) * loft / 7f;
            // drop is a fixed pseudo-random length from the index: s 0, 1 and 2 give 0.175, 0.285
            // and 0.12, plus 0.04 each when dark, so every build gives the same ragged edge.
            float drop = 0.12f + ((s * 37 + 11) % 5) * 0.055f + (dark ? 0.04f : 0f);
            // Shades repeat 0.55, 0.67, 0.79 by s; the rotation below repeats -5°, 0°, 5°.
            var col = Color.Lerp(ep.cloth, ep.clothDk, 0.55f + ((s * 13) % 3) * 0.12f);
            Q(c, new Vector3(x, baseY - drop * 0.5f, 0f), new Vector3(loft / 7f * 0.9f, drop, 0.04f), col, MK.Cloth, new Vector3(0, 0, (s % 3 - 1) * 5f));
            // The dark palette hangs a small glow bead just below strips 1 and 4.
            if (dark && (s % 3) == 1) Q(c, new Vector3(x, baseY - drop - 0.01f, 0f), new Vector3(0.020f, 0.03f, 0.03f), ep.glow, MK.Glow);
        }
        // CapeCloth is added to the pivot only after all its children exist.
        c.gameObject.AddComponent<CapeCloth>();
    }
    static void MythicAuraFor(CharacterModel m, Item head, Item chest, Item legs, Item back) {
        // Aura once at least two pieces share a palette.
        int rc = 0, db = 0;
        foreach (Item p in new[] { head, chest, legs, back })
            if (p != null && MythicVisual(p)) { if (MythicPal(p).id == "mythic_dark") db++; else rc++; }
        if (rc < 2 && db < 2) return;
        // The aura goes on a group under the torso.
        var at = Group(m.torso);
        // rc >= db breaks ties toward BloodPal: two of each attaches BloodPal with count 2. The
        // winning count is passed on.
        if (rc >= db) MythicAura.Attach(at, MythicSets.BloodPal, rc); else MythicAura.Attach(at, MythicSets.DarkPal, db);
    }

    /// <summary>
    /// Any type other than Legs, Chest or Head reads the Backs array.
    /// </summary>
    public static Model[] Catalog(ItemType t) {
        switch (t) {
            case ItemType.Legs: return LegsM;
            case ItemType.Chest: return Chests;
            case ItemType.Head: return Heads;
            default: return Backs;
        }
    }

    // Weighted pick of a visual variant available at the given level
    public static int PickVisual(System.Random rng, ItemType t, int level) {
        var cat = Catalog(t);
        // tw sums the weights of variants whose minLevel is at most level.
        int tw = 0;
        for (int v = 0; v < cat.Length; v++)
            if (cat[v].minLevel <= level) tw += Weight(cat[v], level);
        // No variant qualifies; since every weight is at least 1, tw is positive whenever one
        // does.
        if (tw <= 0) return 0;
        // The loop walks the same variants in the same order, so each owns a slice of [0, tw);
        // with weights 10 and 6, pr 0–9 picks the first and 10–15 the second.
        int pr = rng.Next(tw);
        for (int v = 0; v < cat.Length; v++)
            if (cat[v].minLevel <= level) { pr -= Weight(cat[v], level); if (pr < 0) return v; }
        return 0;
    }
    /// <summary>
    /// Weight stays 10 until level exceeds minLevel by 6, then drops 1 per 3 levels with integer
    /// division, never below 1: minLevel 1 at level 20 gives 13/3 = 4, so 6; at level 40 it is 1.
    /// </summary>
    static int Weight(Model m, int level) => Mathf.Max(1, 10 - Mathf.Max(0, level - m.minLevel - 6) / 3);
    /// <summary>
    /// An out-of-range v clamps to the first or last entry.
    /// </summary>
    public static string VisualName(ItemType t, int v) { var cat = Catalog(t); return cat[Mathf.Clamp(v, 0, cat.Length - 1)].name; }
    public static bool BackIsWings(int v) {
        // Wings are indices 2, 3, 4, 8, 9 and 10, plus every index from MythicLegs up except
        // MythicBack, LeaLegs0, arcane and leather back visuals, and 24 to 28.
        return v == 2 || v == 3 || v == 4 || v == 8 || v == 9 || v == 10 || (v >= MythicLegs && v != MythicBack && v != LeaLegs0 && !IsArcaneVisual(ItemType.Back, v) && !IsLeatherVisual(ItemType.Back, v) && !(v >= 24 && v < 29));
    }
    /// <summary>
    /// Each type has its own visual threshold; null items and other types give false.
    /// </summary>
    public static bool OwnDecor(Item it) {
        if (it == null) return false;
        switch (it.type) {
            case ItemType.Head: return it.visual >= 7;
            case ItemType.Chest: return it.visual >= 6;
            case ItemType.Legs: return it.visual >= 5;
            case ItemType.Back: return it.visual >= 5;
        }
        return false;
    }
    /// <summary>
    /// Tier 0 below level 10, 1 for 10–19, 2 for 20–31, 3 at 32 and above.
    /// </summary>
    static int Detail(Item it) { return it.level < 20 ? (it.level >= 10 ? 1 : 0) : (it.level < 32 ? 2 : 3); }
    /// <summary>
    /// A negative k darkens toward black by -k, zero or positive lightens by k; Tone(mt, -0.3) is
    /// 30% of the way to black.
    /// </summary>
    static Color Tone(Color c, float k) { return !(k >= 0) ? Color.Lerp(c, Color.black, -k) : Color.Lerp(c, Color.white, k); }
    /// <summary>
    /// Splits width into n equal segments centred on center, alternating a and b, each 98% of its
    /// slot; width 0.5 with n 7 gives seg ≈ 0.071 and the first centre at x -0.214. With n 0
    /// nothing is drawn.
    /// </summary>
    static void Band(Transform p, Vector3 center, float width, float h, float d, int n, Color a, Color b) {
        float seg = width / n;
        for (int j = 0; j < n; j++) C(p, center + new Vector3(-width / 2f + seg * (j + 0.5f), 0, 0), new Vector3(seg * 0.98f, h, d), (j & 1) == 0 ? a : b);
    }
    /// <summary>
    /// Places n cubes of size s at from, from + step, and so on; none glow.
    /// </summary>
    static void Rivets(Transform p, Vector3 from, Vector3 step, int n, Color c, float s = 0.035f) {
        for (int j = 0; j < n; j++) C(p, from + step * j, Vector3.one * s, c, false);
    }
    /// <summary>
    /// The cube is turned 45° about z, so it shows as a diamond from the front.
    /// </summary>
    static void Gem(Transform p, Vector3 pos, float s, Color c, bool glow = false) {
        var g = C(p, pos, Vector3.one * s, c, glow); g.transform.localRotation = Quaternion.Euler(0, 0, 45);
    }
    /// <summary>
    /// Each access parses the hex again.
    /// </summary>
    static Color Leather { get { return VoxelFactory.Hex("6e4a30"); } }
    static Color LeatherD { get { return VoxelFactory.Hex("4a3020"); } }
    /// <summary>
    /// Moves the metal colour 45% of the way toward a fixed muted tone.
    /// </summary>
    static Color Cloth(Color mt) { return Color.Lerp(mt, VoxelFactory.Hex("3a3448"), 0.45f); }

    /// <summary>
    /// Visuals from 15 up go to HeadY; the rest switch on visual, with the Detail tier adding
    /// parts, and any visual outside 7–13 gets the default oni mask. dk is mt darkened 30%.
    /// </summary>
    static void HeadX(CharacterModel m, Transform g, Item it, Color mt, Color tr) {
        if (it.visual >= 15) { HeadY(m, g, it, mt, tr); return; }
        int lv = Detail(it);
        Color dk = Tone(mt, -0.3f);
        switch (it.visual) {
            case 7: { // crown at the cap's edge
                Color band = Color.Lerp(VoxelFactory.Hex("7a5a3a"), mt, 0.25f);
                C(g, new Vector3(0, 0.55f, 0), new Vector3(0.86f, 0.05f, 0.82f), band);
                C(g, new Vector3(0, 0.66f, -0.02f), new Vector3(0.5f, 0.18f, 0.48f), Tone(band, -0.08f));
                C(g, new Vector3(0, 0.6f, -0.02f), new Vector3(0.52f, 0.05f, 0.5f), tr);
                if (lv >= 1) C(g, new Vector3(0.24f, 0.72f, -0.14f), new Vector3(0.04f, 0.26f, 0.08f), Tone(tr, 0.3f)).transform.localRotation = Quaternion.Euler(-25, 0, -20);
                // Five rivets run from x -0.2 to 0.2 in steps of 0.1.
                if (lv >= 2) Rivets(g, new Vector3(-0.20f, 0.6f, 0.26f), new Vector3(0.1f, 0, 0), 5, Tone(tr, -0.2f), 0.03f);
                if (lv >= 3) Gem(g, new Vector3(0, 0.62f, 0.265f), 0.06f, Metal(it.rarity), false);
                break;
            }
            case 8: { // fur hat
                C(g, new Vector3(0, 0.36f, 0), new Vector3(0.6f, 0.46f, 0.58f), mt);
                C(g, new Vector3(0, 0.6f, -0.02f), new Vector3(0.56f, 0.08f, 0.54f), Tone(mt, 0.12f));
                C(g, new Vector3(0, 0.33f, 0.29f), new Vector3(0.5f, 0.24f, 0.03f), dk);
                // Three thin black lines, 0.06 apart.
                for (int j = 0; j < 3; j++) C(g, new Vector3(0, 0.27f + j * 0.06f, 0.305f), new Vector3(0.38f, 0.018f, 0.01f), Color.black);
                C(g, new Vector3(0, 0.36f, 0.31f), new Vector3(0.04f, 0.26f, 0.02f), tr);          // stripe
                if (lv >= 1) C(g, new Vector3(0, 0.70f, -0.04f), new Vector3(0.06f, 0.14f, 0.48f), Color.Lerp(tr, VoxelFactory.Hex("b83a3a"), 0.6f));
                // Three rivets per side, spaced 0.16 along z.
                if (lv >= 2) { Rivets(g, new Vector3(-0.31f, 0.20f, -0.16f), new Vector3(0, 0, 0.16f), 3, tr); Rivets(g, new Vector3(0.31f, 0.20f, -0.16f), new Vector3(0, 0, 0.16f), 3, tr); }
                if (lv >= 3) foreach (float sd in new[] { -1f, 1f }) C(g, new Vector3(sd * 0.32f, 0.5f, -0.05f), new Vector3(0.04f, 0.2f, 0.14f), tr).transform.localRotation = Quaternion.Euler(0, 0, sd * -20);
                break;
            }
            case 9: { // mask
                Color face = VoxelFactory.Hex("f4f0ea"), strap = Color.Lerp(VoxelFactory.Hex("d83a3a"), mt, 0.2f);
                C(g, new Vector3(0, 0.30f, 0.27f), new Vector3(0.44f, 0.34f, 0.04f), face);       // mask face
                C(g, new Vector3(0, 0.22f, 0.31f), new Vector3(0.14f, 0.12f, 0.06f), face);       // beak
                C(g, new Vector3(0, 0.24f, 0.345f), new Vector3(0.05f, 0.04f, 0.02f), Color.black);
                foreach (float sd in new[] { -1f, 1f }) {
                    C(g, new Vector3(sd * 0.11f, 0.36f, 0.295f), new Vector3(0.12f, 0.03f, 0.01f), strap);
                    var earGo = C(g, new Vector3(sd * 0.17f, 0.6f, 0.02f), new Vector3(0.12f, 0.18f, 0.06f), face);
                    earGo.transform.localRotation = Quaternion.Euler(0, 0, sd * -12);
                    // The strap is placed in the ear's local frame, so it follows the ear's tilt.
                    C(earGo.transform, new Vector3(0, 0, 0.55f), new Vector3(0.5f, 0.6f, 0.2f), strap);
                    if (lv >= 2) C(g, new Vector3(sd * 0.15f, 0.2f, 0.295f), new Vector3(0.03f, 0.1f, 0.01f), strap);
                }
                if (lv >= 1) C(g, new Vector3(0, 0.45f, 0.295f), new Vector3(0.05f, 0.08f, 0.01f), strap);
                if (lv >= 3) foreach (float sd in new[] { -1f, 1f }) C(g, new Vector3(sd * 0.23f, 0.12f, 0.24f), new Vector3(0.03f, 0.16f, 0.03f), VoxelFactory.Hex("f0c040"));
                break;
            }
            case 10: { // gladiator helmet with comb
                C(g, new Vector3(0, 0.5f, -0.02f), new Vector3(0.6f, 0.2f, 0.58f), mt);
                C(g, new Vector3(0, 0.36f, -0.27f), new Vector3(0.6f, 0.30f, 0.08f), mt);        // nape
                C(g, new Vector3(0, 0.42f, 0.28f), new Vector3(0.6f, 0.05f, 0.04f), tr);          // cheek guard
                C(g, new Vector3(0, 0.32f, 0.285f), new Vector3(0.07f, 0.18f, 0.03f), tr);       // nose guard
                // Three plume blades per side, a fourth from tier 2; each steps outward, up and
                // back, loses 0.03 of depth and tilts 6° more, from -25° at j 0 to -43° at j 3,
                // alternating white and lightened trim.
                foreach (float sd in new[] { -1f, 1f }) for (int j = 0; j < 3 + (lv >= 2 ? 1 : 0); j++) {
                    var pl = C(g, new Vector3(sd * (0.33f + j * 0.02f), 0.52f + j * 0.07f, -0.06f - j * 0.05f), new Vector3(0.04f, 0.08f, 0.22f - j * 0.03f),
                        j % 2 == 0 ? Color.white : Tone(tr, 0.3f));
                    pl.transform.localRotation = Quaternion.Euler(-25 - j * 6, 0, sd * -10);
                }
                if (lv >= 3) Gem(g, new Vector3(0, 0.52f, 0.295f), 0.07f, VoxelFactory.Hex("63d6ff"), true);
                break;
            }
            case 11: { // kara mask with spikes
                C(g, new Vector3(0, 0.40f, -0.02f), new Vector3(0.6f, 0.4f, 0.56f), mt);
                for (int j = 0; j < 5; j++) C(g, new Vector3(-0.16f + j * 0.08f, 0.32f, 0.28f), new Vector3(0.025f, 0.26f, 0.03f), dk);
                C(g, new Vector3(0, 0.46f, 0.285f), new Vector3(0.42f, 0.04f, 0.03f), tr);        // grin
                Color sp = Color.Lerp(VoxelFactory.Hex("c83a2a"), tr, 0.25f);
                // Six spikes from x -0.3 to 0.3 arched by a sine: the lift is 0 at j 0 and 5 and
                // about 0.057 at j 2 and 3.
                for (int j = 0; j < 6; j++) C(g, new Vector3(-0.3f + j * 0.12f, 0.68f + Mathf.Sin(j / 5f * Mathf.PI) * 0.06f, -0.02f),
                    new Vector3(0.1f, 0.14f, 0.1f), (j & 1) == 0 ? sp : Tone(sp, -0.15f));
                if (lv >= 2) Rivets(g, new Vector3(-0.25f, 0.56f, 0.27f), new Vector3(0.1f, 0, 0), 6, tr, 0.03f);
                if (lv >= 3) foreach (float sd in new[] { -1f, 1f }) C(g, new Vector3(sd * 0.31f, 0.36f, 0.05f), new Vector3(0.04f, 0.12f, 0.12f), tr);
                break;
            }
            case 12: { // assassin hood
                Color hood = Color.Lerp(VoxelFactory.Hex("c83a3a"), mt, 0.35f);
                C(g, new Vector3(0, 0.42f, 0), new Vector3(0.54f, 0.08f, 0.54f), hood);
                C(g, new Vector3(0.05f, 0.42f, -0.29f), new Vector3(0.08f, 0.10f, 0.05f), Tone(hood, -0.15f));
                // Two tail strips hang behind, each one lower and rotated 12° further.
                for (int j = 0; j < 2; j++) C(g, new Vector3(0.05f + j * 0.08f, 0.32f - j * 0.04f, -0.31f), new Vector3(0.06f, 0.2f, 0.02f), hood)
                        .transform.localRotation = Quaternion.Euler(10, 0, 15 + j * 12);
                if (lv >= 1) C(g, new Vector3(0, 0.42f, 0.275f), new Vector3(0.16f, 0.07f, 0.02f), tr); // brow
                if (lv >= 3) Gem(g, new Vector3(0, 0.42f, 0.29f), 0.05f, Metal(it.rarity), false);
                break;
            }
            case 13: { // dark crown
                Color cl = Color.Lerp(mt, VoxelFactory.Hex("1a1a24"), 0.45f);
                C(g, new Vector3(0, 0.56f, -0.02f), new Vector3(0.58f, 0.16f, 0.56f), cl);
                // Three bands stack downward, each 0.06 wider and 0.04 deeper, with the middle one
                // tinted.
                for (int j = 0; j < 3; j++) C(g, new Vector3(0, 0.44f - j * 0.08f, -0.1f), new Vector3(0.7f + j * 0.06f, 0.07f, 0.48f + j * 0.04f), (j & 1) == 0 ? cl : Color.Lerp(cl, VoxelFactory.Hex("8a1a2a"), 0.5f));
                Color gold = VoxelFactory.Hex("e8b84a");
                foreach (float sd in new[] { -1f, 1f })
                    C(g, new Vector3(sd * 0.12f, 0.76f, 0.24f), new Vector3(0.05f, 0.34f, 0.04f), gold).transform.localRotation = Quaternion.Euler(-10, 0, sd * -28);
                C(g, new Vector3(0, 0.60f, 0.28f), new Vector3(0.1f, 0.1f, 0.03f), gold);
                if (lv >= 3) C(g, new Vector3(0, 0.6f, 0.30f), new Vector3(0.05f, 0.05f, 0.02f), VoxelFactory.Hex("ff5a3a"), true);
                break;
            }
            default: { // oni mask
                Color red = VoxelFactory.Hex("2a2030"), glow = Color.Lerp(VoxelFactory.Hex("b84aff"), tr, 0.3f);
                C(g, new Vector3(0, 0.5f, 0), new Vector3(0.58f, 0.08f, 0.56f), mt);
                // Seven alternating light and dark segments run across the front brow.
                Band(g, new Vector3(0, 0.5f, 0.285f), 0.5f, 0.05f, 0.02f, 7, Tone(mt, 0.15f), Tone(mt, -0.2f));
                // Four-segment horns per side rise outward and back, shrinking 0.015 per step and
                // tilting from -20° to -44°; only the tip segment uses the glow colour and glow
                // flag.
                foreach (float sd in new[] { -1f, 1f }) for (int j = 0; j < 4; j++) {
                        var hn = C(g, new Vector3(sd * (0.24f + j * 0.06f), 0.58f + j * 0.1f, -0.02f - j * 0.04f), new Vector3(0.09f - j * 0.015f, 0.13f, 0.09f - j * 0.015f),
                            j == 3 ? glow : red, j == 3);
                        hn.transform.localRotation = Quaternion.Euler(0, 0, sd * (-20 - j * 8));
                    }
                Gem(g, new Vector3(0, 0.52f, 0.3f), 0.08f, glow, true);
                break;
            }
        }
    }
}
}
