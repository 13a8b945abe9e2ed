/*
 * Builds the voxel look of equipment: a halo over the torso for high-rarity graded pieces, a
 * layered cape, a pair of feathered wings, a feather and mask helper, and the leather style's
 * palettes and visual-index rules. Each builder adds boxes through Q under a parent transform and
 * takes its colours from a palette supplied by GPal or LeaPal. GCape and GWings also store that
 * palette in MythicKit.pal, and they attach CapeCloth and AngelWingSway to the pivots they create.
 * The aura texture and material are built once and kept in static fields, and leather palettes are
 * cached in gpals under a key made from style and tier.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public static partial class EquipVisuals
    {
        /// <summary>Aura de las piezas de élite: halo sobre el torso según la mejor pieza equipada.</summary>
        private static void GradeAuraFor(CharacterModel m, Item head, Item chest, Item legs, Item back)
        {
            // n counts the pieces that qualify, and best keeps the highest tier seen, which is
            // capped at 4.
            int n = 0;
            int best = 0;
            Item bestIt = null;
            // Because the test below uses a strict greater-than, a tie keeps the earlier piece, so
            // on equal tier the chest beats head, legs and back.
            foreach (Item it in new Item[] { chest, head, legs, back })
            {
                // Null pieces, pieces that are not graded and pieces below rarity 3 add nothing.
                if (it == null || !Graded(it) || (int)it.rarity < 3) continue;
                n++;
                // Rarities above 4 fold into tier 4, so rarity 5 and rarity 4 look the same.
                int tier = Mathf.Min((int)it.rarity, 4);
                if (tier > best) { best = tier; bestIt = it; }
            }
            if (n == 0 || bestIt == null || m.torso == null) return;
            MythicSets.Pal pa = GPal(bestIt);
            Color core, mid;
            // Style-pass, arcane and leather pieces use their own palette's glow and hot colours.
            // Other tier-4 pieces use the palette glow with a pale mid tone. Tier 3 uses fixed
            // warm colours.
            if (StyleSets.IsPass(bestIt) || EquipVisuals.IsArcane(bestIt) || IsLeatherSet(bestIt)) { core = pa.glow; mid = pa.hot; }
            else if (best >= 4) { core = pa.glow; mid = Color.Lerp(VoxelFactory.Hex("fff1c0"), Color.white, 0.3f); }
            else { core = VoxelFactory.Hex("ffc44a"); mid = VoxelFactory.Hex("fff1b8"); }
            // The radius grows with each extra qualifying piece. Three tier-4 pieces give 2.2 +
            // 0.6*2 = 3.4, and one tier-3 piece gives 1.4.
            float outer = best >= 4 ? 2.2f + 0.6f * (n - 1) : 1.4f + 0.45f * (n - 1);
            // Sparks appear only at tier 4, and the count argument switches between MythicLegs and
            // 9 at the same threshold.
            GradeAura.Attach(Group(m.torso), core, mid, outer, best >= 4 ? MythicLegs : 9, spark: best >= 4, AuraMaterial());
        }

        // ===== Capa (~5 jirones) y alas =====
        private static void GCape(Transform g, Item it, float back)
        {
            // The palette is also written to the shared MythicKit.pal, so later helpers that read
            // it draw in this cape's colours.
            MythicSets.Pal pa = MythicKit.pal = GPal(it);
            // R is the piece tier, and each threshold below (1, 2, 3) adds more detail.
            int R = GT(it);
            int ov = GSeed(it);
            // Visuals 1, 9 and ArcLegs0 force the pointed hem (2), and visual 12 or the dragon set
            // force the diamonds (1). Anything else takes a value from the seed bits above bit 6,
            // and any result other than 1 or 2 falls to the plain band.
            int sty = it.visual == 1 || it.visual == 9 || it.visual == EquipVisuals.ArcLegs0
                ? 2 : (it.visual == 12 || it.set == "dragon" ? 1 : (ov >> 6) % 3);
            // At R≥2 the shoulder bar carries a trim strip, and at R≥3 it is plate instead of
            // cloth. Lower tiers get only a thin bar in the accent shade.
            if (R >= 2)
            {
                // Barra de hombros con ribete según tier
                Q(g, V(0f, 0.600f, back + 0.010f), V(0.74f, 0.10f, 0.14f), R >= 3 ? pa.plateDk : pa.clothDk, R >= 3 ? MK.Plate : MK.Cloth);
                Q(g, V(0f, 0.655f, back - 0.020f), V(0.60f, 0.025f, 0.08f), pa.trim, MK.Trim);
            }
            else Q(g, V(0f, 0.600f, back - 0.015f), V(0.68f, 0.070f, 0.100f), pa.accentDk, MK.Under);
            if (R >= 1)
            {
                // There is one clasp per side: a 45°-rotated trim square with a smaller gem in
                // front, which turns to lava at R≥2.
                foreach (float side in Sd)
                {
                    Q(g, V(side * 0.27f, 0.600f, back - 0.060f - 0.012f), V(0.08f, 0.08f, 0.030f), pa.trim, MK.Trim, V(0f, 0f, 45f));
                    Q(g, V(side * 0.27f, 0.600f, back - 0.060f - 0.030f), V(0.045f, 0.045f, 0.020f), R >= 2 ? pa.hot : pa.claw, R >= 2 ? MK.Lava : MK.Gold, V(0f, 0f, 45f));
                }
            }
            // Capa colgada de un pivote: jirones y remate según estilo
            Transform cp10 = VoxelFactory.Pivot(g, V(0f, 0.560f, back - 0.060f), "cape");
            cp10.localRotation = Quaternion.Euler(8f, 0f, 0f);
            Q(cp10, V(0f, 0f, -0.005f), V(0.68f, 0.035f, 0.055f), R >= 1 ? pa.trim : pa.accentDk, R >= 1 ? MK.Trim : MK.Under);
            // Tier 3 and above adds a sixth strip.
            int n = R >= 3 ? 6 : 5;
            Color now = ClothMid(pa);
            Color halo = Color.Lerp(pa.cloth, pa.clothDk, 0.55f); // último jirón: paño oscurecido
            for (int s = 0; s < n; s++)
            {
                // Even strips use cloth and odd strips use the mid tone, and the last strip is
                // always the darkened halo colour. For n=5 the order is cloth, mid, cloth, mid,
                // halo.
                Color c = s == n - 1 ? halo : ((s & 1) == 0 ? pa.cloth : now);
                // Each strip sits 0.15 lower and is 0.035 wider than the one above. Because each
                // strip is 0.16 tall, neighbours overlap, so odd strips are nudged 0.003 in z to
                // keep faces from coinciding.
                Q(cp10, V(0f, -0.08f - s * 0.15f, (s & 1) * 0.003f), V(0.66f + s * 0.035f, 0.16f, 0.045f), c, MK.Cloth);
            }
            // lry, lrw and lrz repeat the last strip's bottom edge, width and z offset. For n=5
            // they come to -0.76, 0.80 and 0, and for n=6 to -0.91, 0.835 and 0.003.
            float lry = -0.08f - (n - 1) * 0.15f - 0.08f;
            float lrw = 0.66f + (n - 1) * 0.035f;
            float lrz = ((n - 1) & 1) * 0.003f;
            if (R >= 2) Q(cp10, V(0f, lry - 0.010f, 0.014f), V(lrw + 0.024f, 0.10f, 0.020f), pa.bladeDk, MK.Cloth);
            switch (sty)
            {
                case 1: // GUERRERO: tres rombos colgantes
                    {
                        for (int k = -1; k <= 1; k++)
                        {
                            // The centre diamond is 0.13 and the side diamonds are 0.10, spaced a
                            // third of the hem width apart. With lrw=0.80 the offsets are ±0.264.
                            float h = k == 0 ? 0.13f : 0.10f, off = k * lrw * 0.33f;
                            Q(cp10, V(off, lry - h * 0.20f, lrz + 0.0015f), V(h, h, 0.04f), halo, MK.Cloth, V(0f, 0f, 45f));
                            // A square of side h rotated 45° reaches h*0.707 below its centre, so
                            // this places the trim bead at the diamond's lower tip.
                            if (R >= 1) Q(cp10, V(off, lry - h * 0.20f - h * 0.707f + 0.014f, lrz + 0.0015f), V(0.03f, 0.03f, 0.044f), pa.trim, MK.Trim, V(0f, 0f, 45f));
                        }
                        break;
                    }
                case 2: // ARCANA: remate a picos
                    {
                        for (int k = 0; k < 5; k++)
                        {
                            // Heights peak in the middle. For k=0..4 they are 0.10, 0.16, 0.22,
                            // 0.16 and 0.10, plus 0.04 each at R≥3.
                            float h = 0.10f + (2 - Mathf.Abs(k - 2)) * 0.06f + (R >= 3 ? 0.04f : 0f);
                            // The hem is split into five equal columns centred on zero, and each
                            // point fills 86% of its column.
                            float px = -lrw * 0.5f + (k + 0.5f) * lrw / 5f;
                            Q(cp10, V(px, lry - h * 0.5f + 0.020f, lrz + 0.0015f), V(lrw / 5f * 0.86f, h, 0.04f), (k & 1) == 0 ? halo : now, MK.Cloth);
                            if (R >= 1) Q(cp10, V(px, lry - h + 0.012f, lrz + 0.0015f), V(lrw / 5f * 0.88f, 0.020f, 0.044f), pa.trim, MK.Trim);
                        }
                        break;
                    }
                default: // banda de remate
                    {
                        Q(cp10, V(0f, lry + 0.012f, lrz - 0.004f), V(lrw + 0.012f, 0.03f, 0.05f), R >= 1 ? pa.trim : pa.clothDk, R >= 1 ? MK.Trim : MK.Cloth);
                        break;
                    }
            }
            if (R >= 1)
            {
                // Tres cordones a lo largo de la capa
                for (int j = -1; j <= 1; j++)
                    Q(cp10, V(j * 0.19f, -0.380f - (n - 5) * 0.075f, -0.028f), V(0.045f, 0.62f + (n - 5) * 0.15f, 0.012f), pa.clothDk, MK.Cloth);
            }
            // A trim diamond sits behind the central emblem, which is placed further out in z by
            // the next block.
            if (R >= 2) Q(cp10, V(0f, -0.300f, -0.032f), V(0.13f, 0.13f, 0.012f), pa.trim, MK.Trim, V(0f, 0f, 45f));
            if (R >= 2)
            {
                // Emblema central; radios en el tier más alto
                Q(cp10, V(0f, -0.300f, -0.040f), V(0.06f, 0.06f, 0.010f), R >= 3 ? pa.hot : pa.claw, R >= 3 ? MK.Lava : MK.Gold, V(0f, 0f, 45f));
                if (R >= 3)
                    for (int j = 0; j < 4; j++)
                    {
                        // The four spokes point at 45°, 135°, 225° and 315°, sit 0.12 from the
                        // emblem centre, and are each rotated to lie along their own radius.
                        float a = (45f + j * 90f) * Mathf.Deg2Rad;
                        Q(cp10, V(Mathf.Cos(a) * 0.12f, -0.3f + Mathf.Sin(a) * 0.12f, -0.034f), V(0.070f, 0.016f, 0.010f), pa.trim, MK.Trim, V(0f, 0f, a * Mathf.Rad2Deg));
                    }
            }
            if (R >= 3) Q(cp10, V(0f, lry + 0.070f, -0.026f), V(lrw * 0.9f, 0.014f, 0.010f), pa.trim, MK.Trim);
            // CapeCloth is added only after every strip and ornament is parented, so the component
            // finds the finished cape.
            cp10.gameObject.AddComponent<CapeCloth>();
        }

        // Alas: arco de bandas segmentadas con filas de plumas
        private static void GWings(Transform g, Item it, float back)
        {
            MythicSets.Pal pa = MythicKit.pal = GPal(it);
            // Arco: del broche (x≈0) a la punta exterior (x=0.72)
            Vector2[] arc = { new Vector2(0.02f, 0f), new Vector2(0.28f, 0.15f), new Vector2(0.52f, 0.27f), new Vector2(0.72f, 0.30f) };
            float[] segLen = new float[3];
            float total = 0f;
            // Segment lengths and their total let At place feathers by fraction of arc length
            // instead of by x.
            for (int i = 0; i < 3; i++) { segLen[i] = (arc[i + 1] - arc[i]).magnitude; total += segLen[i]; }
            // At clamps the fraction, walks the segments until the remaining length fits, and
            // mirrors x by side. With a total of about 0.771, a fraction of 0.5 passes the first
            // segment (about 0.300) and lands about 32% into the second, near (0.357, 0.188).
            System.Func<float, float, Vector3> At = (x, side) =>
            {
                float rem = Mathf.Clamp01(x) * total;
                for (int i = 0; i < 3; i++)
                {
                    // The last segment takes any remainder, and Max avoids dividing by a zero
                    // length.
                    if (rem <= segLen[i] || i == 2) { Vector2 q = Vector2.Lerp(arc[i], arc[i + 1], Mathf.Clamp01(rem / Mathf.Max(1e-4f, segLen[i]))); return new Vector3(q.x * side, q.y, 0f); }
                    rem -= segLen[i];
                }
                return Vector3.zero;
            };
            foreach (float side in Sd)
            {
                Transform wp = VoxelFactory.Pivot(g, V(side * 0.1f, 0.500f, back - 0.030f), "wing");
                // Each wing is yawed 22° and rolled 8° away from the body, with the sign taken
                // from side.
                wp.localRotation = Quaternion.Euler(0f, side * 22f, side * 8f);
                Q(wp, V(side * 0.03f, 0f, 0.03f), V(0.10f, 0.14f, 0.10f), pa.trim, MK.Trim); // broche de espalda
                // Only the great coverts and edge feathers are collected here. The lower coverts
                // are not handed to the sway component.
                List<Transform> plumas = new List<Transform>(); // plumas que baten con el aleteo
                for (int st = 0; st < 3; st++) // bandas segmentadas siguiendo el arco
                {
                    Vector3 A = new Vector3(arc[st].x * side, arc[st].y, 0f), B = new Vector3(arc[st + 1].x * side, arc[st + 1].y, 0f);
                    Vector3 d = B - A;
                    // Band thickness tapers outward: 0.070, 0.060 and 0.050.
                    float t = 0.070f - st * 0.010f;
                    float ang = Mathf.Atan2(d.y, d.x) * Mathf.Rad2Deg;
                    // Each band is centred on its segment and rotated to the segment angle. Its
                    // length is padded by 60% of the thickness so neighbouring bands overlap at
                    // the joints.
                    Q(wp, (A + B) * 0.5f + V(0f, 0f, -0.021f), V(d.magnitude + t * 0.60f, t, 0.062f), pa.cloth, MK.Cloth, V(0f, 0f, ang));
                    // Only the middle band's top ridge glows; the other two use trim.
                    Q(wp, (A + B) * 0.5f + V(0f, t * 0.5f + 0.004f, -0.021f), V(d.magnitude + t * 0.4f, 0.014f, 0.050f), st == 1 ? pa.glow : pa.trim, st == 1 ? MK.Rim : MK.Trim, V(0f, 0f, ang));
                }
                // Tres filas de plumas a lo largo del arco
                for (int ff = 0; ff < 6; ff++) // cobertoras inferiores
                {
                    // Six lower coverts spread over 5%–75% of the arc, and each steps 0.0035
                    // forward in z so it lies in front of the previous one.
                    float k = ff / 5f;
                    GFeather(wp, At(Mathf.Lerp(0.05f, 0.75f, k), side) + V(0f, -0.02f, -0.0505f + ff * 0.0035f),
                        V(0f, 0f, side * (4f + k * 22f)), 0.13f + k * 0.04f, 0.085f, 0.020f,
                        pa.cloth, MK.Cloth, pa.plateHi, MK.Cloth);
                }
                for (int ff = 0; ff < 5; ff++) // gran cobertora: la masa bate con el aleteo
                {
                    float k = ff / 4f;
                    // The five great coverts cover 6%–62% of the arc and lengthen from 0.30 to
                    // 0.37. Their handles go to the sway component.
                    plumas.Add(GFeather(wp, At(Mathf.Lerp(0.06f, 0.62f, k), side) + V(0f, -0.04f, -0.021f + ff * 0.0035f),
                        V(0f, 0f, side * (-4f + k * 16f)), 0.30f + k * 0.07f, 0.095f, 0.020f,
                        pa.plateHi, MK.Cloth, pa.cloth, MK.Cloth));
                }
                for (int ff = 0; ff < 5; ff++) // plumas del borde
                {
                    float k = ff / 4f;
                    // The edge feathers swell mid-row: k=0, 0.5 and 1 give lengths of 0.42, 0.50
                    // and 0.46.
                    float sl = 0.42f + Mathf.Sin(k * Mathf.PI) * 0.06f + k * 0.04f;
                    // These cover the outer third of the arc up to the tip, fanning from 20° to
                    // 58°.
                    plumas.Add(GFeather(wp, At(Mathf.Lerp(0.66f, 1f, k), side) + V(0f, -0.03f, 0.008f + ff * 0.0035f),
                        V(0f, 0f, side * (20f + k * 38f)), sl, 0.100f, 0.020f, pa.cloth, MK.Cloth, pa.accent, MK.Cloth));
                }
                AngelWingSway aw = wp.gameObject.AddComponent<AngelWingSway>();
                aw.side = side;
                aw.feathers = plumas.ToArray();
            }
        }

        // Halo de las piezas de élite: textura procedural compartida
        private static Material AuraMaterial()
        {
            // The texture and material are built on the first call and shared by every aura after
            // that.
            if (auraMat == null)
            {
                const int s = 32;
                // Clamp keeps the edge pixels from wrapping, and HideAndDontSave keeps these
                // runtime assets out of scene saving.
                Texture2D t = new Texture2D(s, s, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp, hideFlags = HideFlags.HideAndDontSave };
                auraTex = t;
                for (int y = 0; y < s; y++)
                    for (int x = 0; x < s; x++)
                    {
                        // Pixel centres map to -1..1, and alpha is (1 − distance)^1.8. It is near
                        // 1 at the centre, near 0 at the edge midpoints, and 0 in the corners.
                        float dx = (x + 0.5f) / (s * 0.5f) - 1f, dy = (y + 0.5f) / (s * 0.5f) - 1f;
                        float r = Mathf.Clamp01(1f - Mathf.Sqrt(dx * dx + dy * dy));
                        auraTex.SetPixel(x, y, new Color(1f, 1f, 1f, Mathf.Pow(r, 1.8f)));
                    }
                auraTex.Apply();
                // The additive shader is loaded from Resources, with Sprites/Default used when it
                // is missing or unsupported.
                Shader sh = Resources.Load<Shader>("RennemexAdditive");
                if (sh == null || !sh.isSupported) sh = Shader.Find("Sprites/Default");
                // Queue 3010 is just past Unity's Transparent queue (3000), so halos draw after
                // ordinary transparent objects.
                auraMat = new Material(sh) { mainTexture = t, renderQueue = 3010, hideFlags = HideFlags.HideAndDontSave };
            }
            return auraMat;
        }

        // ===== Cuero base: visuales intercambiables por estilo =====
        public static int LeaBase(ItemType t)
        {
            // Legs map to LeaLegs0, chests to 24, heads to LeaHead0, and every other type to 21.
            return t == ItemType.Legs ? LeaLegs0 : (t == ItemType.Chest ? 24 : (t == ItemType.Head ? LeaHead0 : 21));
        }
        public static bool IsLeatherVisual(ItemType t, int v)
        {
            if (t == ItemType.Weapon || t == ItemType.Rune) return false;
            int b = LeaBase(t);
            // Each type owns three consecutive leather visuals starting at its base; chests, for
            // example, use 24, 25 and 26.
            return v >= b && v < b + 3;
        }
        public static bool IsLeatherSet(Item it)
        {
            // Style-pass items are excluded even when their visual falls inside the leather range.
            return it != null && IsLeatherVisual(it.type, it.visual) && !StyleSets.IsPass(it);
        }
        private static int LeaStyle(Item it) { return Mathf.Clamp(it.visual - EquipVisuals.LeaBase(it.type), 0, 2); }
        /// <summary>
        /// This takes bits 11–25 of look modulo 100 and returns true for values from ArcaneChance
        /// up to 54.
        /// </summary>
        public static bool RollLeather(int look) { int p = ((look >> 11) & 0x7FFF) % 100; return p >= ArcaneChance && p < 55; }
        /// <summary>
        /// Bits 19–26 of look pick one of the three styles above the type's base.
        /// </summary>
        public static int LeatherVisual(ItemType t, int look) { int b = EquipVisuals.LeaBase(t); return b + ((look >> 19) & 0xFF) % 3; }
        public static string LeaName(Item it) { return VisualName(it.type, it.visual) + " " + LeaSetNames[LeaStyle(it)][GT(it)]; }
        // Paleta de cuero por estilo (3 estilos × 5 tiers)
        private static MythicSets.Pal LeaPal(Item it)
        {
            // The cache key joins style and tier, so style 1 at tier 3 is stored as "lea13".
            int sty = LeaStyle(it), R = GT(it);
            string set = "lea" + sty + R;
            MythicSets.Pal pa;
            if (gpals.TryGetValue(set, out pa) && pa != null) return pa;
            // A new palette takes an index and id derived from how many palettes are already
            // cached.
            pa = new MythicSets.Pal { index = EquipVisuals.ArcLegs0 + gpals.Count, id = "grau" + gpals.Count };
            //   0 piel      1 sombra    2 cincho    3 curtido    4 oscuro
            //   5 forro     6 cordón    7 hebilla   8 hebilla.s  9 broche
            //  10 broche.s 11 garras   12 runa     13 runa oc.  14 filo
            string[][][] L = {
                new[] {
                    new[] { "4e5a34", "343e22", "7a5236", "946848", "5a3a22", "3a2a1c", "6a4428", "b8aa8c", "8a7a5e", "8a6a44", "5e4830", "6a8a4a", "c8f0a0", "9adf7a", "a83a2a" },
                    new[] { "2e5a36", "1c3a22", "6a4026", "865a3a", "4a2a16", "2a1e14", "5a3620", "dcd0b4", "a89a7c", "c8d0dc", "8a94a4", "3a9a6a", "b8ffd8", "6ae0a0", "2a6aa8" },
                    new[] { "7a3e1c", "4e2610", "4a3020", "664430", "2e1c10", "221610", "3e2a1a", "9a9a9e", "6a6a70", "e0b84a", "a8842e", "d07a2a", "ffd090", "ffb04a", "d83a2a" },
                    new[] { "1e4a2e", "0e2a18", "3a2416", "5a3a24", "22140a", "160e08", "2a1a12", "f2ead8", "c8bca0", "f0c040", "b08a20", "2ad07a", "c8ffe0", "7affb0", "f0c040" },
                    new[] { "e6f0e4", "c4d4c4", "f4f0e4", "ffffff", "d4ccb8", "5a7a6a", "b8a080", "ffffff", "dcdcdc", "f2d68a", "c0a050", "9affd8", "f4fff8", "9affd8", "9affd8" }
                },
                new[] {
                    new[] { "5a4632", "3e301e", "c8b48c", "dccaa4", "a08c66", "3a2e20", "4a3624", "c8bca0", "9a8e74", "8a6a44", "5e4830", "a8742a", "ffd08a", "e8a040", "a8742a" },
                    new[] { "1e4a4e", "123236", "d6d2c4", "eae6da", "b0ac9e", "16363a", "3a2a20", "d0ccbc", "a09c8c", "c8d0dc", "8a94a4", "2a9a8a", "b0fff0", "4ae0d0", "b0502a" },
                    new[] { "2e3a24", "1c2616", "e8e2cc", "f8f4e4", "c4bea6", "1a2214", "2e2418", "dcd6c0", "aca690", "e0b84a", "a8842e", "4ab83a", "d0ffb8", "7aff6a", "c86a1e" },
                    new[] { "16223a", "0c1424", "f2ead6", "fffbf0", "ccc2a8", "0e1628", "1a1e2c", "e4e8f0", "b4b8c4", "f0c040", "b08a20", "3a8ad0", "d8f6ff", "6ae8ff", "1a6a6a" },
                    new[] { "1a1410", "0e0a08", "fff2d0", "ffffff", "dccca4", "120e0a", "2a2016", "fff4e0", "d8ccb0", "f2d68a", "c0a050", "ffb030", "fff6d8", "ffd060", "e8a030" }
                },
                new[] {
                    new[] { "5a4a3a", "3e3226", "6a5040", "846a56", "4a3628", "2e2620", "4a3424", "8a7a66", "5e5244", "6e747c", "4a4e54", "7a7a8a", "d0d8ff", "a0b0ff", "7a2a2a" },
                    new[] { "34404e", "222a34", "4a3a30", "64503f", "30241c", "1e2228", "3a2a20", "a8b0bc", "7a828e", "c8d0dc", "8a94a4", "4a7ac8", "c8e0ff", "7ab8ff", "6a2a3a" },
                    new[] { "2a3a3a", "182424", "3a2a24", "54403a", "22181a", "141a1a", "2a1e1a", "9ac8c0", "6a9890", "e0b84a", "a8842e", "1ab0a0", "b0fff0", "4affe0", "7a1a2a" },
                    new[] { "222230", "12121c", "2a1a1e", "44303a", "160c10", "0e0e14", "1a1216", "c8c8d8", "9898a8", "f0c040", "b08a20", "8a1aff", "ffd0ff", "d070ff", "6a0e2a" },
                    new[] { "2a2a48", "16162a", "e8ecf8", "ffffff", "c4cad8", "101024", "22223a", "f0f4ff", "c8d0e8", "f2d68a", "c0a050", "a8d8ff", "ffffff", "c8e8ff", "4a4a8a" }
                }
            };
            // L is indexed by style and then tier, so R must lie in 0..4.
            string[] c = L[sty][R];
            Color H(int k) { return VoxelFactory.Hex(c[k]); }
            // The fifteen columns are assigned in the order given by the header comment above the
            // table.
            pa.cloth = H(0); pa.clothDk = H(1); pa.plate = H(2); pa.plateHi = H(3); pa.plateDk = H(4); pa.under = H(5);
            pa.leather = H(6); pa.accent = H(7); pa.accentDk = H(8); pa.trim = H(9); pa.trimDk = H(10);
            pa.claw = H(11); pa.hot = H(12); pa.glow = H(13); pa.bladeDk = H(14);
            // Style 1 is less metallic and glossier than the other two styles.
            pa.metal = sty == 1 ? 0.05f : 0.10f;
            pa.gloss = sty == 1 ? 0.50f : 0.42f;
            // Engraving rises 0, 0, 2, 3, 4 by tier, and the rim is glow scaled from 0 up to 0.18.
            int[] e = { 0, 0, 2, 3, 4 };
            float[] rimAmt = { 0f, 0.03f, 0.06f, 0.12f, 0.18f };
            pa.engrave = e[R];
            pa.rim = pa.glow * rimAmt[R];
            pa.blade = pa.trimDk;
            // The palette is stored before returning, so later calls for the same style and tier
            // get this same object.
            gpals[set] = pa;
            return pa;
        }
        // Pluma: cañón central y barbas que se abren hacia la punta
        private static void LFeather(Transform parent, Vector3 pos, Quaternion rot, float len, Color a, Color b, bool lit, MythicSets.Pal p)
        {
            Transform f = VoxelFactory.Pivot(parent, pos, "Pena");
            f.localRotation = rot;
            // The quill runs the full length in the palette's dark trim colour.
            Q(f, V(0f, len * 0.5f, 0f), V(0.012f, len, 0.012f), p.trimDk, MK.Under);
            for (int j = 0; j < 6; j++)
            {
                // The six barbs sit at u = 1/12 … 11/12. Their width follows a sine: about 0.080
                // at the base, widest near a third of the way, and about 0.033 at the tip.
                float u = (j + 0.5f) / 6f;
                float ww = Mathf.Sin(Mathf.Lerp(0.25f, 1f, u) * Mathf.PI) * 0.075f + 0.018f;
                // Glow applies only where u > 0.75, which is the outermost barb alone (j=5).
                bool gl = lit && u > 0.75f;
                Q(f, V(0.008f, len * (0.12f + u * 0.84f), 0.004f + (j & 1) * 0.002f), V(ww, len / 6f * 1.14f, 0.014f),
                  gl ? p.glow : ((j & 1) == 0 ? a : b), gl ? MK.Rim : MK.Cloth, V(0f, 0f, (j - 3f) * 1.5f));
            }
        }

        // Máscara: placa frontal, dos laterales y cornete superior.
        private static void LMask(Transform g, Color c, MK k)
        {
            // The front, the two sides and the top plate all share one colour and material.
            Q(g, V(0f, 0.135f, 0.255f), V(0.53f, 0.25f, 0.032f), c, k); // placa frontal
            foreach (float side in Sd)
                Q(g, V(side * 0.264f, 0.150f, 0.070f), V(0.040f, 0.28f, 0.38f), c, k); // lateral
            // Cornete superior
            Q(g, V(0f, 0.018f, 0.070f), V(0.50f, 0.040f, 0.38f), c, k);
        }
    }
}
