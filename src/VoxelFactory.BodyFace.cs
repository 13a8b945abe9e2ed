/*
 * Reshapes and dresses blocky character models after their cubes have been built. It sorts outfit
 * and hair cubes into named pivot groups, shows or hides those groups for armor and helmets,
 * rescales the legs, torso, head, arms, hands and root from look settings, and adds eye, brow,
 * lash, makeup and mouth cubes to a head. The grouping methods take a starting child index and
 * move qualifying later children under a new pivot. GroupOutfitTorso stores its pivots on the
 * CharacterModel, while the hair methods return theirs; SetArmorCover and SetHelmHair then toggle
 * these through ShowPart. Face building runs BuildFace, then BuildEyes, which calls Brow,
 * BuildMakeupEye and BuildMouth, each placing cubes by head-local coordinates.
 */
using UnityEngine;

namespace SelvaNex
{
    // Builds simple blocky characters out of primitive cubes.
    public static partial class VoxelFactory
    {
        /// <summary>
        /// Splits the torso children from index `from` onward into three pivots: back pieces,
        /// pieces that hang below the waist, and the rest. bkX is half the back depth: 0.175 for
        /// female and 0.195 for male.
        /// </summary>
        static void GroupOutfitTorso(CharacterModel m, int from, bool fem)
        {
            float bkX = (fem ? 0.35f : 0.39f) * 0.5f;
            System.Collections.Generic.List<Transform> kids = new System.Collections.Generic.List<Transform>();
            // The children are collected before the pivots are created. Pivot adds new torso
            // children, and reparenting shifts indices, so a live loop over childCount would skip
            // cubes or pick up the pivots themselves.
            for (int i = from; i < m.torso.childCount; i++) kids.Add(m.torso.GetChild(i));
            m.outfitTorso = Pivot(m.torso, Vector3.zero, "Outfit");
            m.outfitBack = Pivot(m.torso, Vector3.zero, "OutfitBack");
            m.outfitLow = Pivot(m.torso, Vector3.zero, "OutfitLow");
            // A piece may stick 0.08 past the flank or below the waist and still count as torso.
            const float reachGap = 0.08f;
            foreach (Transform t in kids)
            {
                Vector3 lp = t.localPosition; Vector3 sc = t.localScale;
                // A piece counts as past the flank when its centre is at or behind the back plane,
                // when its rear edge reaches more than 0.08 beyond it, or when its centre is 0.08
                // in front of the front plane. For example, a male piece at z = -0.2 with depth
                // 0.02 goes to OutfitBack, since -0.2 <= -0.194.
                bool pastFlank = lp.z <= -bkX + 0.001f || lp.z - sc.z * 0.5f < -(bkX + reachGap) || lp.z >= bkX + reachGap;
                // This test only applies to pieces that are not past the flank, so back pieces
                // never land in OutfitLow. For example, a piece at y = -0.05 with height 0.1 has
                // its bottom at -0.1, which is below -0.08, so it goes to OutfitLow.
                bool pastWaist = !pastFlank && lp.y - sc.y * 0.5f < -reachGap;
                // The local position and scale are kept unchanged under the new pivot, which sits
                // at the torso origin.
                t.SetParent(pastFlank ? m.outfitBack : pastWaist ? m.outfitLow : m.outfitTorso, false);
            }
        }

        /// <summary>
        /// Here `show` is used directly, whereas SetArmorCover takes the inverse flag `helm`.
        /// </summary>
        public static void SetHelmHair(CharacterModel m, bool show)
        {
            if (m == null) return;
            ShowPart(m.hairUnderHelm, show);
            ShowPart(m.hairSway, show);
        }

        /// <summary>
        /// Toggles a part only when its state differs from `on`; a null transform is ignored. This
        /// also means the property-block reset below runs only when a hidden part becomes visible,
        /// not when it is already shown.
        /// </summary>
        static void ShowPart(Transform t, bool on)
        {
            if (t == null || t.gameObject.activeSelf == on) return;
            t.gameObject.SetActive(on);
            // Clear any leftover property block when the part is shown again.
            if (on)
            {
                // The `true` argument includes renderers under inactive children, so nested pieces
                // that are still disabled are cleared as well.
                foreach (Renderer r in t.GetComponentsInChildren<Renderer>(true))
                    if (r != null) r.SetPropertyBlock(null);
            }
        }

        /// <summary>
        /// Each flag means that armor covers that area, so the matching outfit piece is hidden.
        /// Chest armor hides every torso outfit group, including the back and the lower hem. For
        /// example, chest = false and legs = true hides OutfitLow, the hips and both legs, and
        /// keeps the torso and arms visible.
        /// </summary>
        public static void SetArmorCover(CharacterModel m, bool chest, bool legs, bool back, bool head, bool helm = false)
        {
            if (m == null) return;
            ShowPart(m.outfitTorso, !chest);
            ShowPart(m.outfitArmL, !chest);
            ShowPart(m.outfitArmR, !chest);
            ShowPart(m.outfitBack, !chest && !back); // back armor overrides a cape
            // The lower hem and the hips overlap both regions, so they stay visible only when
            // neither chest nor leg armor is worn.
            ShowPart(m.outfitLow, !chest && !legs);
            ShowPart(m.outfitHips, !chest && !legs);
            ShowPart(m.outfitLegL, !legs);
            ShowPart(m.outfitLegR, !legs);
            ShowPart(m.accessoryHead, !head);
            ShowPart(m.hairUnderHelm, !helm);
            ShowPart(m.hairSway, !helm);
        }

        /// <summary>
        /// Derives every limb scale from two steps clamped to -2..2, with a null look giving 0 for
        /// both. The defaults are legY 1.16, tallY 1.08 and armY 1.12, with widths of 1. At
        /// bodyHeight 2, legY becomes 1.27, tallY 1.13 and armY 1.2. At bodyBuild -2, width becomes
        /// 0.87, armMul 0.84 and headW 0.9.
        /// </summary>
        public static void ApplyBodyShape(CharacterModel m, CharacterLook look)
        {
            if (m == null || m.torso == null) return;
            int hStep = Mathf.Clamp(look != null ? look.bodyHeight : 0, -2, 2);
            int bStep = Mathf.Clamp(look != null ? look.bodyBuild : 0, -2, 2);
            float legY = 1.16f + hStep * 0.055f;
            float tallY = 1.08f + hStep * 0.025f;
            float armY = 1.12f + hStep * 0.04f;
            float width = 1f + bStep * 0.065f;
            float armMul = 1f + bStep * 0.08f;
            float headW = 1f + bStep * 0.05f;
            foreach (Transform leg in new Transform[] { m.legL, m.legR })
                if (leg != null) leg.localScale = new Vector3(headW, legY, headW);
            // The hips are lifted to track leg length: 0.928 by default, and 1.016 at bodyHeight
            // 2.
            m.hipsY = 0.8f * legY;
            if (m.hips != null)
                m.hips.localPosition = new Vector3(m.hips.localPosition.x, m.hipsY, m.hips.localPosition.z);
            // The previous torso scale is saved before it is overwritten, because the head and
            // shoulder corrections below divide it back out.
            Vector3 ts = m.torso.localScale;
            m.torso.localScale = new Vector3(width, tallY, width);
            if (m.head != null)
            {
                Vector3 hs = m.head.localScale;
                // The old torso scale is multiplied back in before dividing by the new one. The
                // head is a child of the torso, so its world scale stays the same across calls.
                m.head.localScale = new Vector3(hs.x * ts.x / width, hs.y * ts.y / tallY, hs.z * ts.z / width);
            }
            foreach (Transform arm in new Transform[] { m.armL, m.armR })
            {
                if (arm == null) continue;
                // Dividing by the torso width and height makes torso scale times arm scale equal
                // armMul on x and z and armY on y, no matter the torso size.
                arm.localScale = new Vector3(armMul / width, armY / tallY, armMul / width);
                Vector3 ap = arm.localPosition;
                // The shoulders spread only 2% per build step. The spread from the previous
                // torso width is divided out first, so repeated calls do not compound it.
                arm.localPosition = new Vector3(ap.x * (1f + bStep * 0.02f) / (1f + (ts.x - 1f) * (0.02f / 0.065f)), ap.y, ap.z);
            }
            foreach (Transform hand in new Transform[] { m.handL, m.handR })
                if (hand != null) hand.localScale = new Vector3(1f / armMul, 1f / armY, 1f / armMul);
            // Race scale applies to the whole root.
            if (m.root != null) m.root.localScale = Vector3.one * RaceScale(look);
        }
        /// <summary>
        /// These are race codes compared against CharacterLook.race, and RaceScale tests only the
        /// Dwarf value.
        /// </summary>
        static class R { public const int Human = 0, Elf = 1, Dwarf = 2; }   // valores de CharacterLook.race (2: primordial)
        // Dwarves scale from 1.3 to 2.0 of a human, by body height.
        public static float RaceScale(CharacterLook look)
        {
            // Every race other than Dwarf, and a null look, stays at a scale of 1.
            if (look == null || look.race != R.Dwarf) return 1f;
            int hStep = Mathf.Clamp(look.bodyHeight, -2, 2);
            // Heights below zero grow slowly and heights above zero grow fast. The steps -2..2
            // give 1.3, 1.4, 1.5, 1.75 and 2.0.
            return hStep < 0 ? 1.5f + hStep * 0.10f : 1.5f + hStep * 0.25f;
        }

        /// <summary>
        /// Gathers the lower-back hair cubes of the head into a HairSway pivot placed behind and
        /// above the head origin, then splits them into swinging segments.
        /// </summary>
        static Transform GroupHairSway(Transform head, int first, Color hair)
        {
            Transform sway = Pivot(head, new Vector3(0f, 0.44f, -0.08f), "HairSway");
            System.Collections.Generic.List<Transform> moved = new System.Collections.Generic.List<Transform>();
            for (int i = first; i < head.childCount; i++)
            {
                Transform t = head.GetChild(i);
                // Skips the new pivot, which is itself a head child in the scanned range, and
                // skips any compound piece with children.
                if (t == sway || t.childCount > 0) continue;
                MeshRenderer mr = t.GetComponent<MeshRenderer>();
                if (mr == null || mr.sharedMaterial == null) continue;
                Color c = mr.sharedMaterial.color;
                // The colour match uses the sum of absolute RGB differences. For example, hair
                // (0.5, 0.3, 0.2) against a cube of (0.6, 0.35, 0.2) gives 0.15, which is within
                // 0.25, so the cube qualifies.
                if (Mathf.Abs(c.r - hair.r) + Mathf.Abs(c.g - hair.g) + Mathf.Abs(c.b - hair.b) > 0.25f) continue;
                Vector3 lp = t.localPosition;
                // Only cubes that sit low and not forward of the head, with y and z both under
                // 0.2, are treated as hanging hair.
                if (lp.y < 0.2f && lp.z < 0.2f) moved.Add(t);
            }
            // The cubes keep their world placement, so their local coordinates become relative to
            // the raised pivot.
            foreach (Transform t in moved) t.SetParent(sway, true);
            SplitHairSway(sway);
            return sway;
        }

        // Long hair gets a swaying lower end on two chained pivots.
        public static void SplitHairSway(Transform hair)
        {
            // Works all or nothing: if any child is compound, has no mesh, or is a MergedPart,
            // nothing changes. Once HairSeg1 holds cubes, it has children, so a repeated call
            // returns here.
            if (hair == null) return;
            System.Collections.Generic.List<Transform> cubes = new System.Collections.Generic.List<Transform>();
            // Starting at 0 means only parts below the pivot origin add length. Hair that sits
            // entirely above the origin gives a length of 0 and is left unsplit.
            float bottom = 0f;
            for (int i = 0; i < hair.childCount; i++)
            {
                Transform h = hair.GetChild(i);
                if (h.childCount > 0 || h.GetComponent<MeshFilter>() == null || h.GetComponent<MergedPart>() != null) return;
                cubes.Add(h);
                bottom = Mathf.Min(bottom, h.localPosition.y - h.localScale.y * 0.5f);
            }
            float len = -bottom;
            // Requires at least three cubes hanging at least 0.55 below the pivot.
            if (cubes.Count < 3 || len < 0.55f) return;
            // The cut heights fall at 36% and 68% of the length. For a length of 1.0, cubes
            // centred below -0.68 go to HairSeg2, cubes between -0.68 and -0.36 go to HairSeg1,
            // and higher cubes stay on the pivot.
            float s0 = -len * 0.36f, s1 = -len * 0.68f;
            // Averages the z of cubes whose centres lie within 20% of the length of height y, and
            // returns 0 when there are none. This places each joint inside the hair rather than in
            // front of or behind it.
            float ZAt(float y)
            {
                float z = 0f; int n = 0;
                foreach (Transform c in cubes)
                    if (Mathf.Abs(c.localPosition.y - y) < len * 0.2f) { z += c.localPosition.z; n++; }
                return n > 0 ? z / n : 0f;
            }
            Transform seg1 = new GameObject("HairSeg1").transform;
            seg1.SetParent(hair, false);
            seg1.localPosition = new Vector3(0f, s0, ZAt(s0));
            Transform seg2 = new GameObject("HairSeg2").transform;
            seg2.SetParent(seg1, false);
            // HairSeg2 is set in world space from a hair-space point, so it lands at s1 even
            // though it is parented under the already offset HairSeg1. This chaining makes
            // swinging HairSeg1 carry HairSeg2 with it.
            seg2.position = hair.TransformPoint(new Vector3(0f, s1, ZAt(s1)));
            foreach (Transform c in cubes)
            {
                float y = c.localPosition.y;
                // Sorting uses cube centres, not bottom edges. Keeping world placement means the
                // cubes do not jump when they are reparented.
                if (y < s1) c.SetParent(seg2, true);
                else if (y < s0) c.SetParent(seg1, true);
            }
        }

        /// <summary>
        /// Moves every head child from index `first` onward into a HairUnderHelm pivot, skipping
        /// only that pivot and the sway pivot, so helmets can hide it all in one toggle. Cubes
        /// already moved into sway are no longer head children and are not taken.
        /// </summary>
        static Transform GroupHairUnderHelm(Transform head, int first, Transform sway)
        {
            Transform under = Pivot(head, Vector3.zero, "HairUnderHelm");
            System.Collections.Generic.List<Transform> moved = new System.Collections.Generic.List<Transform>();
            for (int i = first; i < head.childCount; i++)
            {
                Transform t = head.GetChild(i);
                if (t == under || t == sway) continue;
                moved.Add(t);
            }
            // Local values are kept, and the pivot sits at the head origin.
            foreach (Transform t in moved) t.SetParent(under, false);
            return under;
        }

        // Builds the face with anime faces turned off.
        public static void BuildFace(Transform head, CharacterLook look, bool fem)
        {
            // The finally block restores the AnimeFaces setting even if BuildEyes throws, so the
            // global flag never stays off.
            bool anime = AnimeFaces; AnimeFaces = false;
            try { BuildEyes(head, look, fem); }
            finally { AnimeFaces = anime; }
        }

        static void BuildEyes(Transform head, CharacterLook look, bool fem)
        {
            // In anime mode the whole face is delegated to AnimeFace.Build, and this method builds
            // no cubes, lashes, brows or mouth.
            if (AnimeFaces) { AnimeFace.Build(head, look, fem, LipColor(look, fem ? look.ShownMakeup : 0)); return; }
            Color iris = look.Eye;
            Color pupil = Hex("1a1420");
            int eyeStyleNow = CharacterLook.ShownEye(look.eyeStyle);
            // Makeup is applied only to female faces, and a value of 0 means none.
            int makeupNow = fem ? look.ShownMakeup : 0;
            float eyeZ = 0.245f;
            for (int side = 0; side < 2; side++)
            {
                // Side 0 is the left eye at x = -0.11 with side2 = -1, and side 1 is the right eye
                // at +0.11 with side2 = +1. side2 mirrors outward offsets and tilt angles.
                float sx = side == 0 ? -0.11f : 0.11f; float side2 = side == 0 ? -1f : 1f;
                // Style 8 uses the accent colour for the right iris.
                Color I = eyeStyleNow == 8 && side == 1 ? look.Accent : iris;
                switch (eyeStyleNow)
                {
                    case 1: // Round anime, wide eye with a huge iris
                        // Each eye style stacks cubes from back to front. The outline sits at
                        // eyeZ, the iris at +0.005, and highlights at +0.011 or more, so the later
                        // layers show in front.
                        Cube(head, new Vector3(sx, 0.24f, eyeZ), new Vector3(0.11f, 0.12f, 0.02f), pupil);
                        Cube(head, new Vector3(sx, 0.22f, eyeZ + 0.005f), new Vector3(0.08f, 0.08f, 0.02f), I, true, false, true);
                        Cube(head, new Vector3(sx - 0.02f, 0.25f, eyeZ + 0.011f), new Vector3(0.025f, 0.025f, 0.01f), Color.white, true, false, true);
                        Brow(head, sx, 0.325f, eyeZ, side2 * 14f, fem, fem ? 0.022f : 0.034f);
                        break;
                    case 2: // Anime almond
                        Cube(head, new Vector3(sx, 0.24f, eyeZ), new Vector3(0.11f, 0.12f, 0.02f), pupil);
                        Cube(head, new Vector3(sx, 0.22f, eyeZ + 0.005f), new Vector3(0.08f, 0.08f, 0.02f), I, true, false, true);
                        Cube(head, new Vector3(sx - 0.02f, 0.25f, eyeZ + 0.011f), new Vector3(0.025f, 0.025f, 0.01f), Color.white, true, false, true);
                        Brow(head, sx, 0.33f, eyeZ, 0f, fem, fem ? 0.022f : 0.034f);
                        break;
                    case 3: // Anime twin sparkles, two catchlights
                        Cube(head, new Vector3(sx, 0.245f, eyeZ), new Vector3(0.12f, 0.17f, 0.02f), pupil);
                        Cube(head, new Vector3(sx, 0.225f, eyeZ + 0.005f), new Vector3(0.10f, 0.11f, 0.02f), I, true, false, true);
                        Cube(head, new Vector3(sx - 0.025f, 0.29f, eyeZ + 0.011f), new Vector3(0.04f, 0.04f, 0.01f), Color.white, true, false, true);
                        Cube(head, new Vector3(sx + 0.025f, 0.20f, eyeZ + 0.011f), new Vector3(0.02f, 0.02f, 0.01f), Color.white, true, false, true);
                        break;
                    case 4: // Anime long slit, half-lidded
                        Cube(head, new Vector3(sx, 0.245f, eyeZ), new Vector3(0.11f, 0.15f, 0.02f), pupil);
                        Cube(head, new Vector3(sx, 0.24f, eyeZ + 0.005f), new Vector3(0.09f, 0.12f, 0.02f), I, true, false, true);
                        // A narrow pupil-coloured bar laid over the iris reads as a slit.
                        Cube(head, new Vector3(sx, 0.24f, eyeZ + 0.011f), new Vector3(0.022f, 0.1f, 0.01f), pupil); // vertical pupil
                        Brow(head, sx, 0.335f, eyeZ, side2 * -6f, fem, 0f);
                        break;
                    case 5: // Closed, happy arc
                        Cube(head, new Vector3(sx, 0.215f, eyeZ), new Vector3(0.11f, 0.06f, 0.02f), pupil);
                        Cube(head, new Vector3(sx, 0.205f, eyeZ + 0.005f), new Vector3(0.08f, 0.035f, 0.02f), I, true, false, true);
                        // The lid line is the skin colour darkened by 25%.
                        Cube(head, new Vector3(sx, 0.25f, eyeZ + 0.008f), new Vector3(0.12f, 0.025f, 0.01f), Color.Lerp(look.Skin, Color.black, 0.25f));
                        break;
                    case 6: // Dot, simple small eye with a shine
                        Cube(head, new Vector3(sx, 0.23f, eyeZ), new Vector3(0.12f, 0.07f, 0.02f), pupil);
                        Cube(head, new Vector3(sx + side2 * 0.01f, 0.23f, eyeZ + 0.005f), new Vector3(0.06f, 0.05f, 0.02f), I, true, false, true);
                        Brow(head, sx, 0.30f, eyeZ, side2 * 24f, fem, 0.035f);
                        break;
                    case 7: // Star, pupil with a gold star catchlight
                        Cube(head, new Vector3(sx, 0.25f, eyeZ), new Vector3(0.11f, 0.15f, 0.02f), pupil);
                        Cube(head, new Vector3(sx, 0.235f, eyeZ + 0.005f), new Vector3(0.09f, 0.10f, 0.02f), I, true, false, true);
                        // Rotating a square by 45 degrees turns it into a diamond, and the two
                        // white bars on top form a cross.
                        Cube(head, new Vector3(sx, 0.235f, eyeZ + 0.012f), new Vector3(0.06f, 0.06f, 0.01f), Hex("fff6c0"), true, false, true).transform.localRotation = Quaternion.Euler(0f, 0f, 45f);
                        Cube(head, new Vector3(sx, 0.235f, eyeZ + 0.014f), new Vector3(0.025f, 0.085f, 0.01f), Color.white, true, false, true);
                        Cube(head, new Vector3(sx, 0.235f, eyeZ + 0.014f), new Vector3(0.085f, 0.025f, 0.01f), Color.white, true, false, true);
                        break;
                    case 9: // Thin squint, narrow anime line
                        {
                            float tilt = 35f;
                            // The two short bars, tilted to +35 and -35 degrees around the eye
                            // centre, meet in a chevron instead of an open eye.
                            Cube(head, new Vector3(sx - 0.025f, 0.245f, eyeZ), new Vector3(0.065f, 0.025f, 0.02f), pupil).transform.localRotation = Quaternion.Euler(0f, 0f, tilt);
                            Cube(head, new Vector3(sx + 0.025f, 0.245f, eyeZ), new Vector3(0.065f, 0.025f, 0.02f), pupil).transform.localRotation = Quaternion.Euler(0f, 0f, -tilt);
                        }
                        break;
                    case 10: // Cat, sharp angled slit with a line above
                        {
                            // The tilt mirrors per side: -10 degrees on the left and +10 on the
                            // right.
                            float cat = side2 * 10f;
                            Cube(head, new Vector3(sx, 0.235f, eyeZ), new Vector3(0.115f, 0.075f, 0.02f), pupil).transform.localRotation = Quaternion.Euler(0f, 0f, cat);
                            Cube(head, new Vector3(sx + side2 * 0.008f, 0.232f, eyeZ + 0.005f), new Vector3(0.065f, 0.048f, 0.02f), I, true, false, true).transform.localRotation = Quaternion.Euler(0f, 0f, cat);
                            Cube(head, new Vector3(sx + side2 * 0.006f, 0.275f, eyeZ + 0.008f), new Vector3(0.125f, 0.02f, 0.01f), pupil).transform.localRotation = Quaternion.Euler(0f, 0f, side2 * 14f);
                            Cube(head, new Vector3(sx - 0.016f, 0.243f, eyeZ + 0.011f), new Vector3(0.02f, 0.02f, 0.01f), Color.white, true, false, true);
                        }
                        break;
                    case 11: // Dragon, tall slit iris with a glow
                        Cube(head, new Vector3(sx, 0.245f, eyeZ), new Vector3(0.11f, 0.16f, 0.02f), pupil);
                        Cube(head, new Vector3(sx, 0.228f, eyeZ + 0.005f), new Vector3(0.09f, 0.115f, 0.02f), I, true, false, true);
                        Cube(head, new Vector3(sx, 0.188f, eyeZ + 0.008f), new Vector3(0.07f, 0.03f, 0.01f), Color.Lerp(I, Color.white, 0.45f), true, false, true);
                        Cube(head, new Vector3(sx, 0.232f, eyeZ + 0.008f), new Vector3(0.036f, 0.05f, 0.01f), Color.Lerp(I, pupil, 0.7f), true, false, true);
                        Cube(head, new Vector3(sx - 0.022f, 0.272f, eyeZ + 0.011f), new Vector3(0.032f, 0.032f, 0.01f), Color.white, true, false, true);
                        Cube(head, new Vector3(sx + 0.024f, 0.205f, eyeZ + 0.011f), new Vector3(0.016f, 0.016f, 0.01f), Color.white, true, false, true);
                        break;
                    case 12: // Sleepy lidded, upper lid covers the top of the eye
                        {
                            // Only the left eye is drawn open, in the same shape as the default.
                            // The right eye is drawn as two bars tilted to ±30 degrees.
                            if (side == 0)
                            {
                                Cube(head, new Vector3(sx, 0.25f, eyeZ), new Vector3(0.10f, fem ? 0.16f : 0.15f, 0.02f), pupil);
                                Cube(head, new Vector3(sx, 0.22f, eyeZ + 0.005f), new Vector3(0.08f, 0.08f, 0.02f), I, true, false, true);
                                Cube(head, new Vector3(sx - 0.02f, 0.29f, eyeZ + 0.011f), new Vector3(0.03f, 0.03f, 0.01f), Color.white, true, false, true);
                            }
                            else
                            {
                                Cube(head, new Vector3(sx - 0.022f, 0.24f, eyeZ), new Vector3(0.055f, 0.022f, 0.02f), pupil).transform.localRotation = Quaternion.Euler(0f, 0f, 30f);
                                Cube(head, new Vector3(sx + 0.022f, 0.24f, eyeZ), new Vector3(0.055f, 0.022f, 0.02f), pupil).transform.localRotation = Quaternion.Euler(0f, 0f, -30f);
                            }
                        }
                        break;
                    case 13: // Small beady, dot eye with a tiny shine
                        Cube(head, new Vector3(sx, 0.23f, eyeZ), new Vector3(0.06f, 0.075f, 0.02f), Color.Lerp(pupil, I, 0.25f));
                        Cube(head, new Vector3(sx - 0.012f, 0.248f, eyeZ + 0.011f), new Vector3(0.018f, 0.018f, 0.01f), Color.white, true, false, true);
                        break;
                    case 14: // Winking, lidded eyes with one raised brow
                        Cube(head, new Vector3(sx, 0.225f, eyeZ), new Vector3(0.11f, 0.09f, 0.02f), pupil);
                        Cube(head, new Vector3(sx, 0.214f, eyeZ + 0.005f), new Vector3(0.08f, 0.052f, 0.02f), I, true, false, true);
                        Cube(head, new Vector3(sx, 0.264f, eyeZ + 0.008f), new Vector3(0.12f, 0.024f, 0.01f), pupil);
                        Cube(head, new Vector3(sx - 0.02f, 0.232f, eyeZ + 0.011f), new Vector3(0.02f, 0.02f, 0.01f), Color.white, true, false, true);
                        // The left brow sits higher, at 0.35, than the right, at 0.312, and the
                        // two are tilted differently.
                        if (side == 0)
                        {
                            Brow(head, sx, 0.35f, eyeZ, side2 * -10f, fem, 0f);
                        }
                        else
                        {
                            Brow(head, sx, 0.312f, eyeZ, side2 * 5f, fem, 0f);
                        }
                        break;
                    default: // Round & soft
                        Cube(head, new Vector3(sx, 0.25f, eyeZ), new Vector3(0.1f, fem ? 0.16f : 0.15f, 0.02f), pupil);
                        Cube(head, new Vector3(sx, 0.22f, eyeZ + 0.005f), new Vector3(0.08f, 0.08f, 0.02f), I, true, false, true);
                        Cube(head, new Vector3(sx - 0.02f, 0.29f, eyeZ + 0.011f), new Vector3(0.03f, 0.03f, 0.01f), Color.white, true, false, true);
                        break;
                }
                // Female lashes are skipped on the flat styles 9, 5 and 10 and on the closed right
                // eye of style 12.
                if (fem && eyeStyleNow != 9 && eyeStyleNow != 5 && eyeStyleNow != 10
                    && !(eyeStyleNow == 12 && side == 1))
                {
                    // The lash height follows the top of each style's eye. Styles without their
                    // own value use 0.325.
                    float lashY = eyeStyleNow == 3 ? 0.335f : eyeStyleNow == 11 ? 0.335f : eyeStyleNow == 14 ? 0.278f : eyeStyleNow == 13 ? 0.272f : eyeStyleNow == 6 ? 0.27f : 0.325f;
                    // The lash is shifted 0.04 toward the outer corner on each side.
                    Cube(head, new Vector3(sx + side2 * 0.04f, lashY, eyeZ + 0.006f), new Vector3(0.05f, 0.022f, 0.012f), pupil);
                }
                // Makeup around the eyes.
                if (makeupNow != 0) BuildMakeupEye(head, makeupNow, eyeStyleNow, sx, side2, eyeZ);
            }
            if (ShowMouth)
            {
                BuildMouth(head, look, fem, eyeZ);
            }
            // Male faces get plain brows only for the styles that draw none of their own. Styles
            // 1, 2, 4, 6 and 14 already call Brow above, and female faces never get these fallback
            // brows.
            if (!fem && eyeStyleNow != 1 && eyeStyleNow != 6 && eyeStyleNow != 2 && eyeStyleNow != 4 && eyeStyleNow != 14)
            {
                foreach (float sxm in new float[] { -0.11f, 0.11f })
                    Brow(head, sxm, 0.34f, eyeZ, 0f, false);
            }
        }

        static void BuildMouth(Transform head, CharacterLook look, bool fem, float z)
        {
            // Lip width is 0.05 for female and 0.08 for male. Makeup also tints the lips and is
            // used only on female faces.
            int mouth = CharacterLook.ShownMouth(look.mouthStyle);
            int makeup = fem ? look.ShownMakeup : 0;
            Color lip = LipColor(look, makeup);
            float w = fem ? 0.05f : 0.08f;
            switch (mouth)
            {
                case 1: // Smile
                    Cube(head, new Vector3(0f, 0.098f, z), new Vector3(w * 0.6f, 0.016f, 0.012f), lip);
                    // The corners sit just past the ends of the centre bar: at ±0.031 for male,
                    // where the bar width is 0.048, and at ±0.022 for female. They tilt upward by
                    // ±28 degrees.
                    for (int side = -1; side <= 1; side += 2)
                        Cube(head, new Vector3(side * (w * 0.3f + 0.007f), 0.104f, z), new Vector3(0.022f, 0.015f, 0.012f), lip).transform.localRotation = Quaternion.Euler(0f, 0f, side * 28f);
                    break;
                case 2: // Smirk
                {
                    // The smirk is shifted right, and only the right corner is raised.
                    float smirkX = 0.012f;
                    Cube(head, new Vector3(smirkX - 0.006f, 0.098f, z), new Vector3(w * 0.8f, 0.016f, 0.012f), lip).transform.localRotation = Quaternion.Euler(0f, 0f, 6f);
                    Cube(head, new Vector3(smirkX + w * 0.4f + 0.004f, 0.108f, z), new Vector3(0.022f, 0.015f, 0.012f), lip).transform.localRotation = Quaternion.Euler(0f, 0f, 32f);
                    break;
                }
                case 3: // Fangs
                {
                    float sp = fem ? 0.018f : 0.022f;
                    float step = sp * 0.8f;
                    for (int i = 0; i < 4; i++)
                        Cube(head, new Vector3((i - 1.5f) * step, 0.1f, z), new Vector3(sp, 0.014f, 0.012f), lip).transform.localRotation = Quaternion.Euler(0f, 0f, (i % 2 == 0) ? -30f : 30f);
                    break;
                }
                case 4: // Open
                    // The open mouth is the lip colour darkened by 35%.
                    Cube(head, new Vector3(0f, 0.095f, z), new Vector3(0.03f, 0.028f, 0.012f), Color.Lerp(lip, Color.black, 0.35f));
                    break;
                case 5: // Sweet tongue
                    Cube(head, new Vector3(0f, 0.1f, z), new Vector3(w, 0.018f, 0.012f), lip);
                    // The tongue sits 0.002 forward so it draws over the lip bar.
                    Cube(head, new Vector3(w * 0.25f, 0.087f, z + 0.002f), new Vector3(0.014f, 0.016f, 0.012f), Color.white);
                    break;
                default:
                    Cube(head, new Vector3(0f, 0.1f, z), new Vector3(w, 0.018f, 0.012f), lip);
                    break;
            }
            // Glitter kiss adds a sparkle on the lip.
            if (makeup == 5)
            {
                Cube(head, new Vector3(-w * 0.22f, 0.102f, z + 0.004f), new Vector3(0.012f, 0.007f, 0.01f), Color.white, true);
            }
        }

        /// <summary>
        /// Makeup values 1, 2, 4 and 5 set the lip colour. Any other value, including 3 and 0,
        /// gives the skin darkened by 40%.
        /// </summary>
        static Color LipColor(CharacterLook look, int makeup)
        {
            switch (makeup)
            {
                case 1: return Hex("c0505a"); // Rose lip
                case 2: return Hex("121014"); // Smoky
                case 4: return Hex("e0808e"); // Nude
                case 5: return Hex("ff5f8f"); // Glitter kiss
                default: return Color.Lerp(look.Skin, Color.black, 0.4f); // default
            }
        }

        // Eye centre height and eye height per style, so liner follows the eye edges.
        static Vector2 EyeBox(int style)
        {
            // These values match the outline cube heights that BuildEyes uses for most styles.
            // Styles 8 and 12, and unknown styles, fall back to the default box.
            switch (style)
            {
                case 1: return new Vector2(0.24f, 0.12f);
                case 2: return new Vector2(0.23f, 0.10f);
                case 3: return new Vector2(0.245f, 0.17f);
                case 4: return new Vector2(0.245f, 0.15f);
                case 5: return new Vector2(0.215f, 0.06f);
                case 6: return new Vector2(0.23f, 0.07f);
                case 7: return new Vector2(0.25f, 0.15f);
                case 9: return new Vector2(0.245f, 0.05f);
                case 10: return new Vector2(0.235f, 0.075f);
                case 11: return new Vector2(0.245f, 0.16f);
                case 13: return new Vector2(0.23f, 0.075f);
                case 14: return new Vector2(0.225f, 0.09f);
                default: return new Vector2(0.25f, 0.16f);
            }
        }

        /// <summary>
        /// Called once per eye, where `side` is -1 or +1, so offsets of side × 0.035 and the
        /// rotations mirror toward each outer corner. Unknown makeup values add nothing.
        /// </summary>
        static void BuildMakeupEye(Transform head, int makeup, int eyeStyle, float sx, float side, float z)
        {
            switch (makeup)
            {
                case 1: // Cheek blush on lower cheek
                    Cube(head, new Vector3(sx + side * 0.035f, 0.13f, z), new Vector3(0.07f, 0.03f, 0.01f), Hex("ff9aa8"));
                    break;
                case 2: // Bold winged liner, tracks full corners so it works on any eye style
                {
                    Vector2 box = EyeBox(eyeStyle);
                    // The liner sits just outside the eye box. For style 6, top = 0.23 + 0.035 +
                    // 0.006 = 0.271 and bottom = 0.23 - 0.035 - 0.005 = 0.19.
                    float top = box.x + box.y * 0.5f + 0.006f;
                    float bottom = box.x - box.y * 0.5f - 0.005f;
                    Cube(head, new Vector3(sx, top, z + 0.002f), new Vector3(0.105f, 0.011f, 0.01f), Hex("16121a"));
                    Cube(head, new Vector3(sx + side * 0.06f, top + 0.004f, z + 0.002f), new Vector3(0.028f, 0.009f, 0.01f), Hex("16121a")).transform.localRotation = Quaternion.Euler(0f, 0f, side * 22f);
                    Cube(head, new Vector3(sx + side * 0.01f, bottom, z + 0.001f), new Vector3(0.07f, 0.007f, 0.01f), Hex("4a3c50"));
                    break;
                }
                case 3: // Pink lid shadow, sweeps toward the outer corner
                    Cube(head, new Vector3(sx + side * 0.035f, 0.135f, z), new Vector3(0.075f, 0.035f, 0.01f), Hex("ffb3c1"));
                    break;
                case 4: // Wide pink lid with a highlight
                    Cube(head, new Vector3(sx + side * 0.035f, 0.135f, z), new Vector3(0.09f, 0.045f, 0.01f), Hex("ff7f9a"));
                    // The highlight sits 0.004 in front of the lid colour.
                    Cube(head, new Vector3(sx + side * 0.015f, 0.145f, z + 0.004f), new Vector3(0.02f, 0.015f, 0.01f), Hex("ffe0e6"), true);
                    break;
                case 5: // Glitter kiss, pink shadow with a sparkle at the outer corner
                    Cube(head, new Vector3(sx + side * 0.035f, 0.13f, z), new Vector3(0.065f, 0.03f, 0.01f), Hex("ffc2cf"));
                    // The sparkle is a square rotated 45 degrees into a diamond, placed above and
                    // beyond the outer corner.
                    Cube(head, new Vector3(sx + side * 0.065f, 0.163f, z + 0.004f), new Vector3(0.018f, 0.018f, 0.01f), Color.white, true).transform.localRotation = Quaternion.Euler(0f, 0f, 45f);
                    break;
                default:
                    break;
            }
        }

        static void Brow(Transform head, float sx, float y, float z, float rot, bool fem, float thick = 0f)
        {
            // A positive `thick` overrides the default thickness of 0.018 for female or 0.03 for
            // male, so passing 0 keeps the default. The width is 0.09 for female and 0.11 for
            // male. The brow is placed 0.006 in front of the eye and tilted by `rot` degrees
            // around z.
            Cube(head, new Vector3(sx, y, z + 0.006f), new Vector3(fem ? 0.09f : 0.11f, thick > 0f ? thick : (fem ? 0.018f : 0.03f), 0.012f), Hex("2a2030")).transform.localRotation = Quaternion.Euler(0f, 0f, rot);
        }
    }
}
