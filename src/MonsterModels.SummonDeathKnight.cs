/*
 * Builds two monster models in code: SumDeathKnight and FairyS each start from the CharacterModel
 * that Skeleton returns for the given root, add many small pieces to its torso, hips, limbs, head,
 * weapon socket and hands, then return it. Colours come from the MonsterDef (color, color2, fx)
 * and are mixed with fixed hex colours. Each mirrored piece is built once per side by multiplying
 * its x offset and some rotations by a sign of -1 or 1. Animated groups sit under their own
 * pivots: the death knight gives its plume pivots and soul wisps to a SummonFlameFx component, and
 * the fairy uses Twirl, which adds a Spinner.
 */
using UnityEngine;
namespace SelvaNex
{
    // ============================================================ DEATH KNIGHT
    //   Curved horns on a closed helm with glowing eyes, a bone skull on the chest,
    //   layered armour, long legs ending in hooves, a tattered cape, spiked arms,
    //   a long two-handed greatsword and circling flames and spirits.
    public static partial class MonsterModels
    {
        static CharacterModel SumDeathKnight(Transform root, MonsterDef d)
        {
            // smK is assigned here, not declared, so it is a class member rather than a local. The
            // 0.9 stays set after this method returns, and it makes the scale passed to Skeleton
            // 0.9.
            smK = 0.9f;
            var m = Skeleton(root, 1.0f * smK);

            // palette
            Color armColor = d.color;
            Color plate = C("ded6c4"), steel = C("3c3548"), steelLight = C("6a6478"), steelPale = C("8a8898");
            Color trimColor = d.color2;
            Color teeth = C("ece2cb");
            Color fire = d.fx;
            Color ember = C(""), wispGlow = C(""), bone = C("cfc6b2");
            Color boneSoft = C("9a9080");
            Color darkLeg = C("44424e"), darkBoot = C("26242c");
            Color capeIn = C("16101a"), capeEdge = C("0a070c");

            // flame effect driver
            var fx = root.gameObject.AddComponent<SummonFlameFx>();
            // fx.c0 equals fire and is read later as the glow colour of many pieces, so it must be
            // set before any of them are built. c1 is given an alpha of 0.
            fx.c0 = fire; fx.c1 = new Color(0.4f, 0.02f, 0.06f, 0f);
            // Mathf.Max keeps the size at 1 or above. A d.scale of 0.5 gives 1, while 2.5 stays
            // 2.5.
            fx.size = Mathf.Max(1f, d.scale);

            var torso = m.torso;

            // ---------------------------------------------------- LEGS --------
            // Long legs: thigh -> shin -> hoof, with joint guards.
            m.legL.localPosition = SV(-0.20f, 0f, 0f);
            m.legR.localPosition = SV(0.20f, 0f, 0f);
            // Both legs get the same pieces in their own local space. Only the tibial spur uses
            // the side sign.
            foreach (var leg in new[] { m.legL, m.legR })
            {
                // s is -1 for the left leg and 1 for the right. It moves the spur to x -0.12 or
                // 0.12 and flips its z tilt to 8 or -8 degrees.
                float s = (leg == m.legL) ? -1f : 1f;
                // thigh
                Sm(leg, 0f, -0.22f, 0f, 0.25f, 0.44f, 0.27f, armColor);
                Sm(leg, 0f, -0.03f, 0f, 0.27f, 0.05f, 0.29f, teeth);          // hip joint brace
                Sm(leg, 0f, -0.24f, 0.137f, 0.025f, 0.30f, 0.01f, steelLight); // side chain
                // knee guard (pointed, forward)
                Sm(leg, 0f, -0.47f, 0.05f, 0.23f, 0.16f, 0.22f, steel);
                Sm(leg, 0f, -0.47f, 0.162f, 0.12f, 0.035f, 0.01f, trimColor);
                SmR(leg, 0f, -0.45f, 0.20f, 0.06f, 0.06f, 0.16f, steelPale, -15f, 0, 0);
                SmR(leg, 0f, -0.43f, 0.29f, 0.035f, 0.035f, 0.08f, steelLight, -15f, 0, 0);
                // shin
                Sm(leg, 0f, -0.72f, 0.01f, 0.22f, 0.36f, 0.24f, armColor);
                Sm(leg, 0f, -0.71f, 0.127f, 0.06f, 0.32f, 0.02f, steel);       // shin plate
                Sm(leg, 0f, -0.88f, 0.01f, 0.24f, 0.04f, 0.26f, teeth);        // ankle band
                // hoof with toe cap
                Sm(leg, 0f, -0.95f, 0.07f, 0.24f, 0.10f, 0.36f, plate);
                Sm(leg, 0f, -0.96f, 0.27f, 0.14f, 0.07f, 0.08f, armColor);
                // little tibial spur
                SmR(leg, s * 0.12f, -0.68f, -0.04f, 0.03f, 0.22f, 0.12f, steel, 0, 0, s * -8f);
            }

            // Hips: wide dark belt + twin dyed panels.
            var hips = m.hips;
            // The front and back belt panels share one size at z 0.16 and -0.16. The side panels
            // at x ±0.34 close the gap between them.
            Sm(hips, 0f, -0.20f, 0.16f, 0.66f, 0.34f, 0.03f, darkLeg);
            Sm(hips, 0f, -0.20f, -0.16f, 0.66f, 0.34f, 0.03f, darkLeg);
            foreach (float fsx in new[] { -1f, 1f })
                Sm(hips, fsx * 0.34f, -0.20f, 0f, 0.03f, 0.34f, 0.30f, darkLeg);  // side panel
            // Three dark stripes per face sit at y -0.08, -0.18 and -0.28 and at z ±0.177, just in
            // front of the panels at ±0.16.
            for (int i = 0; i < 3; i++)
            {
                Sm(hips, 0f, -0.08f - i * 0.10f, 0.177f, 0.66f, 0.015f, 0.01f, darkBoot);
                Sm(hips, 0f, -0.08f - i * 0.10f, -0.177f, 0.66f, 0.015f, 0.01f, darkBoot);
            }
            foreach (float sgn in new[] { -1f, 1f })
            {
                // Each side gets a dyed panel at x ±0.17 with a trim strip 0.13 below it. Both
                // carry the same -6 degree x tilt, so the strip stays lined up with its panel.
                SmR(hips, sgn * 0.17f, -0.14f, 0.19f, 0.26f, 0.26f, 0.03f, armColor, -6f);
                SmR(hips, sgn * 0.17f, -0.27f, 0.205f, 0.26f, 0.03f, 0.02f, trimColor, -6f);
                // cuisses
                SmR(hips, sgn * 0.36f, -0.12f, 0.02f, 0.03f, 0.24f, 0.28f, plate, 0f, 0f, sgn * 6f);
            }

            // ---------------------------------------------------- TORSO -------
            // Navel piece -> banded belly -> chest, with a bone skull face on the
            // chest, curved side pieces, shoulder blades and a tattered cape behind.
            Sm(torso, 0f, 0.05f, 0f, 0.62f, 0.10f, 0.42f, plate);             // navel piece
            // The two trim lines sit 0.03 above and below the navel piece's centre at y 0.05.
            Sm(torso, 0f, 0.08f, 0.212f, 0.62f, 0.015f, 0.01f, trimColor);
            Sm(torso, 0f, 0.02f, 0.212f, 0.62f, 0.015f, 0.01f, trimColor);
            Sm(torso, 0f, 0.05f, 0.225f, 0.12f, 0.12f, 0.03f, bone);          // buckle frame
            foreach (float fsx in new[] { -1f, 1f })
                Sm(torso, fsx * 0.03f, 0.065f, 0.242f, 0.025f, 0.025f, 0.01f, fire, true);
            for (int i = 0; i < 3; i++)
            {
                // The bands sit at y 0.17, 0.27 and 0.37. Widths grow by 0.04 (0.54, 0.58, 0.62)
                // and depths by 0.01, and the colours alternate armColor, steel, armColor.
                Sm(torso, 0f, 0.17f + i * 0.10f, 0.01f, 0.54f + i * 0.04f, 0.09f,
                    0.40f + i * 0.01f, (i % 2 == 0) ? armColor : steel);
            }
            // Lower chest boss.
            Sm(torso, 0f, 0.64f, 0f, 0.76f, 0.5f, 0.46f, armColor);
            // Upper chest (slightly back).
            Sm(torso, 0f, 0.90f, -0.02f, 0.84f, 0.16f, 0.44f, plate);
            Sm(torso, 0f, 0.62f, 0.235f, 0.05f, 0.46f, 0.02f, steel);
            // Curved side chest-pieces (mirrored pair).
            foreach (float sgn in new[] { -1f, 1f })
            {
                // The side piece, its two edge strips and both grooves share a y rotation of sgn *
                // -12, so they stay flush with one another on each side.
                SmR(torso, sgn * 0.19f, 0.70f, 0.245f, 0.3f, 0.3f, 0.04f, armColor, 0f, sgn * -12f, 0f);
                SmR(torso, sgn * 0.19f, 0.55f, 0.258f, 0.3f, 0.02f, 0.02f, trimColor, 0f, sgn * -12f, 0f);
                SmR(torso, sgn * 0.19f, 0.85f, 0.258f, 0.3f, 0.02f, 0.02f, teeth, 0f, sgn * -12f, 0f);
                // Two claw-grooves raked across the piece.
                SmR(torso, sgn * 0.20f, 0.74f, 0.272f, 0.20f, 0.012f, 0.010f, steelLight, 0f, sgn * -12f, sgn * 30f);
                // The grooves use opposite z tilts of sgn * 30 and sgn * -30, crossing the piece
                // in a V that is mirrored on the other side.
                SmR(torso, sgn * 0.20f, 0.63f, 0.272f, 0.14f, 0.012f, 0.010f, steelLight, 0f, sgn * -12f, sgn * -30f);
                // Side armour relief.
                Sm(torso, sgn * 0.39f, 0.5f, 0f, 0.04f, 0.36f, 0.34f, plate);
                // Tiny rib light.
                SmR(torso, sgn * 0.10f, 0.60f, 0.272f, 0.015f, 0.20f, 0.010f, fx.c0, 0, 0, sgn * 35f, true);
            }
            // Bone skull face on the chest with glowing eyes.
            Sm(torso, 0f, 0.68f, 0.262f, 0.17f, 0.15f, 0.04f, bone);          // skull top
            // The skull pieces step forward in z from 0.258 to 0.284, so the eyes and the nose
            // bridge sit in front of the skull plate.
            Sm(torso, 0f, 0.59f, 0.258f, 0.11f, 0.05f, 0.03f, boneSoft);      // chin
            foreach (float sgn in new[] { -1f, 1f })
                Sm(torso, sgn * 0.04f, 0.690f, 0.284f, 0.045f, 0.040f, 0.010f, fx.c0, true);      // eyes
            Sm(torso, 0f, 0.64f, 0.283f, 0.02f, 0.03f, 0.01f, plate);         // bridge of nose
            // Back plate.
            Sm(torso, 0f, 0.62f, -0.24f, 0.66f, 0.44f, 0.02f, steel);
            // Gorget.
            Sm(torso, 0f, 1.00f, 0f, 0.5f, 0.14f, 0.40f, armColor);
            Sm(torso, 0f, 0.95f, 0.205f, 0.48f, 0.03f, 0.01f, trimColor);
            // Blade-like shoulder pieces with bone trim + glowing rivet.
            foreach (float sgn in new[] { -1f, 1f })
            {
                // The blades lean by sgn * -25, which is 25 degrees on the left and -25 on the
                // right.
                SmR(torso, sgn * 0.22f, 1.06f, -0.02f, 0.06f, 0.20f, 0.36f, steel, 0, 0, sgn * -25f);
                Sm(torso, sgn * 0.24f, 0.93f, 0.22f, 0.09f, 0.09f, 0.04f, bone);
                Sm(torso, sgn * 0.24f, 0.94f, 0.243f, 0.035f, 0.025f, 0.01f, fx.c0, true);   // rivet light
            }
            // Cape: a lining with alternating strips of uneven length and a ragged hem.
            var cape = SmP(torso, 0f, 0.98f, -0.25f, "Capa");
            // The cape pieces hang from the "Capa" pivot at y 0.98 behind the torso. Their
            // negative y offsets place them below it. CapeSway is added to that same pivot after
            // all of them.
            Sm(cape, 0f, -0.72f, 0.015f, 0.8f, 1.36f, 0.02f, teeth);           // lining
            {
                for (int i = 0; i < 7; i++)
                {
                    // The seven strips step 0.12 in x, from -0.36 to 0.36.
                    float bx = -0.36f + i * 0.12f;
                    // i * 37 % 5 gives 0, 2, 4, 1, 3, 0, 2 for i = 0..6. The lengths are therefore
                    // 1.34, 1.48, 1.62, 1.41, 1.55, 1.34 and 1.48.
                    float fullH = 1.34f + (i * 37 % 5) * 0.07f;             // uneven strip lengths
                    // Only strips 0 and 6 lose 0.18, so their heights become 1.16 and 1.30.
                    float tipEdge = (i == 0 || i == 6) ? 0.18f : 0f;   // shorter outer strips
                    // bodyH places both the strip, centred at -bodyH * 0.5, and its tail, centred
                    // 0.07 below -bodyH. The tail shifts x by -0.025 on even strips and +0.025 on
                    // odd ones, and its tilt (i % 3 - 1) * 14 cycles through -14, 0 and 14
                    // degrees.
                    float bodyH = fullH - tipEdge;
                    // Odd strips sit 0.012 further back than even ones. Each tail takes the colour
                    // its strip does not use.
                    Sm(cape, bx, -bodyH * 0.5f, -0.005f - (i % 2) * 0.012f, 0.13f, bodyH, 0.025f,
                        (i % 2 == 0) ? capeIn : capeEdge);
                    // Ragged tail below each strip.
                    SmR(cape, bx + (i % 2 * 2 - 1) * 0.025f, -bodyH - 0.07f, -0.01f, 0.07f, 0.14f, 0.022f,
                        (i % 2 == 0) ? capeEdge : capeIn, 0f, 0f, (i % 3 - 1) * 14f);
                }
                // Glowing embers along the hem.
                for (int i = 0; i < 3; i++)
                    Sm(cape, -0.24f + i * 0.24f, -1.42f - (i % 2) * 0.06f, -0.045f,
                        0.05f, 0.05f, 0.03f, fx.c0, true);
            }
            // The three hem embers just above sit at x -0.24, 0 and 0.24, with the middle one 0.06
            // lower at y -1.48.
            cape.gameObject.AddComponent<CapeSway>();

            // ------------------------------------------------------- ARMS -----
            // Raised shoulders with a layered pauldron, a row of spikes along the
            // outer side and a thin lower arm.
            m.armL.localPosition = SV(-0.50f, 0.88f, 0f);
            // The arm roots sit at x ±0.50, the same height (0.88) as the shoulders.
            m.armR.localPosition = SV(0.50f, 0.88f, 0f);
            foreach (var arm in new[] { m.armL, m.armR })
            {
                // s mirrors the pauldron offsets, the spike positions and lean, and the outer side
                // plate for the left arm.
                float s = (arm == m.armL) ? -1f : 1f;
                // Layered pauldron.
                Sm(arm, s * 0.06f, 0.08f, 0f, 0.44f, 0.18f, 0.48f, armColor);
                // The three pauldron layers step down through y 0.08, -0.04 and -0.14 and out
                // through s * 0.06, 0.10 and 0.13. Thin lines follow at y -0.005, -0.105 and
                // -0.195.
                Sm(arm, s * 0.10f, -0.04f, 0f, 0.46f, 0.12f, 0.50f, plate);
                Sm(arm, s * 0.13f, -0.14f, 0f, 0.42f, 0.10f, 0.48f, armColor);
                Sm(arm, s * 0.06f, -0.005f, 0f, 0.45f, 0.02f, 0.49f, trimColor);
                Sm(arm, s * 0.10f, -0.105f, 0f, 0.47f, 0.02f, 0.51f, teeth);
                Sm(arm, s * 0.13f, -0.195f, 0f, 0.43f, 0.02f, 0.49f, trimColor);
                Sm(arm, s * 0.06f, 0.175f, 0f, 0.30f, 0.015f, 0.04f, steelLight);
                // ---- spikes along the outer side ---------
                for (int i = 0; i < 3; i++)
                {
                    // by is -0.15, 0 and 0.15, spreading the three spikes front to back along z.
                    float by = (i - 1) * 0.15f;
                    // The middle spike is 0.34 long and the outer two are 0.24 long.
                    float bl = (i == 1) ? 0.34f : 0.24f;
                    // Only the middle spike (i % 2 == 1) is pushed further out, to 0.14 instead of
                    // 0.10.
                    float bx = s * (0.10f + (i % 2) * 0.04f);
                    // The spike body is centred at 0.20 + 0.4 * bl. For the middle spike that is y
                    // 0.336. Its x tilt fans the spikes -14, 0 and 14 degrees, and s * -22 leans
                    // them outward.
                    SmR(arm, bx, 0.20f + bl * 0.4f, by, 0.08f, bl, 0.08f, steel,
                        (i - 1) * 14f, 0f, s * -22f);
                    // The tip is placed at 0.20 + 0.92 * bl (0.5128 for the middle spike), 0.16 *
                    // bl further out, with a z nudge of (i - 1) * 0.04. It copies the body's
                    // rotation so it follows the spike.
                    SmR(arm, bx + s * bl * 0.16f, 0.20f + bl * 0.92f, by + (i - 1) * 0.04f,
                        0.04f, 0.10f, 0.04f, steelLight, (i - 1) * 14f, 0f, s * -22f);
                }
                // The bone side plate sits at x ±0.345, the outer face of the pauldron.
                float sx = s * 0.345f;                                              // outer side plate
                Sm(arm, sx, -0.04f, 0f, 0.04f, 0.15f, 0.16f, bone);
                Sm(arm, sx, -0.13f, 0f, 0.035f, 0.05f, 0.10f, boneSoft);
                // Two lights sit at z ±0.04, 0.022 further out than the plate.
                foreach (float wf in new[] { -0.04f, 0.04f })
                    Sm(arm, sx + s * 0.022f, -0.02f, wf, 0.01f, 0.04f, 0.04f, fx.c0, true);
                // Thin lower arm.
                Sm(arm, 0f, -0.32f, 0f, 0.20f, 0.32f, 0.22f, plate);
                // The lower arm steps down from the plate sleeve at -0.32 through the cuff at
                // -0.50 and the forearm at -0.68 to the fist block at -0.90.
                Sm(arm, 0f, -0.47f, -0.02f, 0.18f, 0.06f, 0.18f, darkLeg);
                Sm(arm, 0f, -0.50f, 0f, 0.24f, 0.14f, 0.24f, armColor);
                SmR(arm, 0f, -0.50f, -0.16f, 0.05f, 0.05f, 0.14f, steelPale, -20f);
                Sm(arm, 0f, -0.68f, 0.02f, 0.22f, 0.26f, 0.24f, armColor);
                Sm(arm, 0f, -0.62f, 0.02f, 0.235f, 0.025f, 0.255f, teeth);
                Sm(arm, s * 0.112f, -0.70f, 0.02f, 0.01f, 0.18f, 0.030f, steelLight);
                Sm(arm, 0f, -0.82f, 0.02f, 0.27f, 0.07f, 0.29f, steel);
                Sm(arm, 0f, -0.90f, 0.04f, 0.20f, 0.13f, 0.20f, plate);
                // Knuckle row.
                for (int i = -1; i <= 1; i++)
                    Sm(arm, i * 0.06f, -0.90f, 0.15f, 0.03f, 0.03f, 0.04f, steelPale);
            }
            // Both hands are placed at y -0.90, the same height as the fist block and knuckle row
            // built in each arm.
            m.handL.localPosition = SV(0f, -0.90f, 0.06f);
            m.handR.localPosition = SV(0f, -0.90f, 0.06f);

            // ---------------------------------------------------- WEAPON ------
            // A long two-handed greatsword.
            var weapon = m.weaponSocket;
            // The grip lies along negative z from the weapon socket. The crossguard is near z 0,
            // and the blade runs along positive z.
            Sm(weapon, 0f, 0f, -0.30f, 0.07f, 0.07f, 0.52f, C("241418"));       // grip
            // The wrap bands sit at z -0.12, -0.27 and -0.42 along the grip.
            for (int i = 0; i < 3; i++)
                Sm(weapon, 0f, 0f, -0.12f - i * 0.15f, 0.08f, 0.08f, 0.03f, teeth); // grip wrap bands
            Sm(weapon, 0f, 0f, -0.60f, 0.14f, 0.14f, 0.12f, steel);               // pommel
            SmR(weapon, 0f, 0f, -0.67f, 0.08f, 0.08f, 0.08f, fx.c0, 45f, 45f, 0f, true); // pommel gem
            Sm(weapon, 0f, 0f, 0.02f, 0.12f, 0.72f, 0.12f, armColor);           // crossguard
            Sm(weapon, 0f, 0f, -0.045f, 0.125f, 0.70f, 0.015f, trimColor);      // crossguard trim
            foreach (float sgn in new[] { -1f, 1f })
            {
                // The flares sit at y ±0.40 with an x tilt of sgn * -25. Their pale tips sit
                // further out at ±0.47 and tilt more, by sgn * -40.
                SmR(weapon, 0f, sgn * 0.40f, 0.06f, 0.10f, 0.12f, 0.14f, steel, sgn * -25f);   // wing flares
                SmR(weapon, 0f, sgn * 0.47f, 0.12f, 0.05f, 0.05f, 0.14f, steelPale, sgn * -40f);
            }
            // Guard boss with two lights.
            Sm(weapon, 0f, 0f, 0.06f, 0.14f, 0.16f, 0.10f, bone);
            foreach (float sgn in new[] { -1f, 1f })
                Sm(weapon, sgn * 0.072f, 0.02f, 0.07f, 0.01f, 0.04f, 0.04f, fx.c0, true);
            Sm(weapon, 0f, 0f, 0.20f, 0.07f, 0.22f, 0.20f, plate);               // ricasso plate
            // Blade, narrowing toward the tip.
            {
                Color ext = C("34323e"), edgeC = C(""), sharp = C("9a98aa");
                // The blade is eight segments, each drawn as a core, two edge strips and a pair of
                // glow lines.
                for (int i = 0; i < 8; i++)
                {
                    // v runs from 0 at the hilt to 1 at the last segment.
                    float v = i / 7f;
                    // Squaring v keeps the blade wide near the hilt and narrows it faster toward
                    // the tip. i = 0 gives 0.36, i = 3 gives about 0.323, and i = 7 gives 0.16.
                    float bladeH = Mathf.Lerp(0.36f, 0.16f, v * v);   // widest near the hilt
                    // Segments sit from z 0.42 to 2.10 in steps of 0.24. The tip pieces follow at
                    // 2.30 and 2.41.
                    float fz = 0.42f + i * 0.24f;                      // segment position
                    Sm(weapon, 0f, 0f, fz, 0.06f, bladeH, 0.24f, (i % 2 == 0) ? ext : edgeC);
                    // Each edge strip sits at ±(bladeH * 0.5 + 0.01), so it follows the segment's
                    // height as the blade narrows.
                    Sm(weapon, 0f, bladeH * 0.5f + 0.01f, fz, 0.035f, 0.03f, 0.24f, sharp);
                    Sm(weapon, 0f, -bladeH * 0.5f - 0.01f, fz, 0.035f, 0.03f, 0.24f, sharp);
                    // The glow lines sit at x ±0.032 and use 0.28 of the segment's height.
                    foreach (float ff in new[] { -1f, 1f })
                        Sm(weapon, ff * 0.032f, 0f, fz, 0.01f, bladeH * 0.28f, 0.24f, fx.c0, true);
                }
                // Three ember pairs sit at z 0.55, 1.05 and 1.55, at x ±0.038.
                for (int p = 0; p < 3; p++)
                    foreach (float ff in new[] { -1f, 1f })
                        SmR(weapon, ff * 0.038f, 0f, 0.55f + p * 0.5f, 0.01f, 0.05f, 0.05f, ember, 45f, 0f, 0f, true);
                // tip
                Sm(weapon, 0f, 0f, 2.30f, 0.05f, 0.1f, 0.16f, sharp);
                Sm(weapon, 0f, 0f, 2.41f, 0.03f, 0.05f, 0.08f, fx.c0, true);
            }

            // ---------------------------------------------------- HEAD --------
            m.head.localPosition = SV(0f, 1.06f, 0.02f);
            // The head is placed at y 1.06, level with the gorget at y 1.00 on the torso.
            var head = m.head;
            Sm(head, 0f, 0.17f, 0f, 0.40f, 0.42f, 0.42f, armColor);           // helm
            Sm(head, 0f, 0.13f, 0.215f, 0.36f, 0.32f, 0.03f, plate);
            // Eye slit with a glowing line and two irises.
            Sm(head, 0f, 0.20f, 0.232f, 0.30f, 0.05f, 0.01f, Hole);
            // The slit layers forward in z: the Hole piece at 0.232, the fire line at 0.236 and
            // the irises at 0.241.
            Sm(head, 0f, 0.20f, 0.236f, 0.26f, 0.025f, 0.01f, fire, true);    // fire line
            foreach (float sgn in new[] { -1f, 1f })
            {
                // The two irises sit at x ±0.07 on the fire line.
                Sm(head, sgn * 0.07f, 0.20f, 0.241f, 0.05f, 0.030f, 0.010f, ember, true); // iris
            }
            // Breathing holes.
            for (int i = 0; i < 4; i++)
                Sm(head, (i < 2 ? -1f : 1f) * (0.06f + (i % 2) * 0.06f), 0.06f, 0.234f, 0.025f, 0.025f, 0.01f, Hole);
            Sm(head, 0f, 0.08f, 0.238f, 0.035f, 0.18f, 0.015f, steel);        // nose guard
            Sm(head, 0f, 0.31f, 0f, 0.42f, 0.04f, 0.44f, teeth);              // crest band
            Sm(head, 0f, 0.40f, -0.02f, 0.34f, 0.08f, 0.38f, armColor);       // crest
            // Curved horns rising from a side plate and knob.
            foreach (float sgn in new[] { -1f, 1f })
            {
                // Each horn is a chain rising from a side plate and knob. Its pieces climb through
                // y 0.38, 0.50, 0.63 and 0.72 while x moves out from 0.34 to 0.435.
                SmR(head, sgn * 0.20f, 0.10f, 0.1f, 0.04f, 0.26f, 0.22f, plate, 0f, sgn * -10f);
                Sm(head, sgn * 0.203f, 0.22f, -0.04f, 0.01f, 0.015f, 0.26f, steelLight);
                Sm(head, sgn * 0.24f, 0.30f, 0, 0.12f, 0.12f, 0.12f, plate);
                // The z tilt eases from sgn * -35 through -18 and -6 to 0, so the horn bends
                // outward first and then straightens upward.
                SmR(head, sgn * 0.34f, 0.38f, -0.02f, 0.10f, 0.12f, 0.10f, plate, 0f, 0f, sgn * -35f);
                SmR(head, sgn * 0.41f, 0.50f, 0.00f, 0.08f, 0.15f, 0.08f, steel, 10f, 0f, sgn * -18f);
                SmR(head, sgn * 0.43f, 0.63f, 0.04f, 0.06f, 0.13f, 0.06f, teeth, 22f, 0f, sgn * -6f);
                // The glowing tip ends the chain at y 0.72.
                SmR(head, sgn * 0.435f, 0.72f, 0.08f, 0.035f, 0.08f, 0.035f, fx.c0, 30f, 0f, 0f, true);
            }

            // Flame plume sweeping up and back over the head, longest in the middle.
            for (int i = 0; i < 6; i++)
            {
                // Each plume pivot sits further back, at z 0.14 - i * 0.09, which runs from 0.14
                // to -0.31.
                var wisp = SmP(head, 0f, 0.44f, 0.14f - i * 0.09f, "Pluma");
                // The x tilt goes from -35 degrees for i = 0 to -80 for i = 5, bending the plume
                // back over the head.
                wisp.localRotation = Quaternion.Euler(-35f - i * 9f, 0f, 0f);           // curve: sweep up & back
                // The length term counts 0, 1, 2, 2, 1, 0, so the lengths are 0.36, 0.42, 0.48,
                // 0.48, 0.42 and 0.36.
                float len = 0.36f + ((i < 3) ? i : 5 - i) * 0.06f;
                Sm(wisp, 0f, len * 0.5f, 0f, 0.06f, len, 0.14f, (i % 2 == 0) ? fx.c0 : trimColor, true);
                Sm(wisp, 0f, len * 0.42f, 0f, 0.08f, len * 0.7f, 0.07f, wispGlow, true);
                // All six plume pivots go into fx.flames, so SummonFlameFx receives the pivots
                // rather than their child pieces.
                fx.flames.Add(wisp);
            }

            // Soul flame: a ring of six pulsing wisps spinning around the chest.
            var soul = SmP(torso, 0f, 0.30f, 0f, "FogoDeAlma");
            for (int i = 0; i < 6; i++)
            {
                // Six angles step 60 degrees apart around the ring.
                float a = i / 6f * Mathf.PI * 2f;
                // The x radius is 0.85 and the z radius 0.7, making an ellipse. The height (i % 3
                // - 1) * 0.22 cycles through -0.22, 0 and 0.22.
                var soulWisp = SmP(soul, Mathf.Cos(a) * 0.85f, (i % 3 - 1) * 0.22f, Mathf.Sin(a) * 0.7f, "Alma");
                SmR(soulWisp, 0f, 0f, 0f, 0.10f, 0.14f, 0.10f, fire, 0f, 45f, 0f, true);
                SmR(soulWisp, 0f, 0.06f, 0f, 0.05f, 0.12f, 0.05f, ember, 0f, 45f, 0f, true);
                // Each wisp pivot goes into fx.pulses.
                fx.pulses.Add(soulWisp);
            }
            // The "FogoDeAlma" pivot is given to SmSpin after all its wisps are built.
            SmSpin(soul, 60f, 0.1f, 1.2f);

            // ------------------------------------------ CIRCLING SPIRITS -------
            // Pale spirits with short tails circling above the chest.
            var spirits = SmP(torso, 0f, 0.75f, 0f, "Espiritos");
            // The spirit body and the tail tint share this colour. The tail blends it 35 percent
            // toward fire.
            Color spirit = new Color(0.78f, 0.74f, 0.86f);
            for (int i = 0; i < 5; i++)
            {
                // Five spirits step 72 degrees apart, offset by 0.3 radians.
                float a = i / 5f * Mathf.PI * 2f + 0.3f;
                // Odd spirits are raised by 0.25, so the heights alternate 0 and 0.25.
                float y = (i % 2) * 0.25f;
                // Each spirit lies on an ellipse of radius 1.05 in x and 0.9 in z. Its y rotation
                // is -a in degrees, so it turns with its place on the ring.
                SmR(spirits, Mathf.Cos(a) * 1.05f, y, Mathf.Sin(a) * 0.9f, 0.12f, 0.12f, 0.12f,
                    spirit, 0f, -a * Mathf.Rad2Deg, 0f, true);
                // The tail sits 0.22 radians behind its spirit on the same ellipse and 0.04 lower,
                // and it shares the spirit's rotation.
                SmR(spirits, Mathf.Cos(a - 0.22f) * 1.05f, y - 0.04f, Mathf.Sin(a - 0.22f) * 0.9f, 0.18f, 0.05f, 0.06f,
                    Color.Lerp(spirit, fire, 0.35f), 0f, -a * Mathf.Rad2Deg, 0f, true);
            }
            // The negative first argument, -45 versus 60 for the soul pivot, is the only sign
            // difference between the two SmSpin calls.
            SmSpin(spirits, -45f, 0.12f, 0.9f);

            // EmberFx goes on m.root and takes the same fire colour.
            var emb = m.root.gameObject.AddComponent<EmberFx>();
            emb.color = fire;

            return m;
        }

        // ======================================================================
        // FAIRY
        // ======================================================================
        // A small nested root that spins and gently bobs in place under its parent.
        static Transform Twirl(Transform t, Vector3 pos, float speed, float bob = 0, float bobSpeed = 1f)
        {
            // The returned pivot is the parent for whatever the caller attaches to spin with it.
            var root = P(t, pos, "Twirl");
            var sp = root.gameObject.AddComponent<Spinner>();
            // Only the Y component of the speed vector is set. With the defaults, bobAmount is 0
            // and bobSpeed is 1.
            sp.speed = new Vector3(0, speed, 0); sp.bobAmount = bob; sp.bobSpeed = bobSpeed;
            return root;
        }

        // Fairy: a round head with a dark cap and hair strands, a stacked body with
        // glowing dots, butterfly wings, thin arms, a wand with a spinning star and
        // a ring of fairy dust.
        static CharacterModel FairyS(Transform root, MonsterDef d)
        {
            // The fairy's Skeleton scale is a fixed 1.35 and, unlike the death knight, does not
            // use smK.
            var m = Skeleton(root, 1.35f);
            m.floatBob = 0.30f;
            var torso = m.torso;

            // Palette (d.color = body, d.color2 = accent/trim, d.fx = effect).
            Color skin = C("");                                  // head
            Color body = d.color;                                // body
            // bodyD is the body colour moved halfway to black and is used for darker slabs, marks
            // and wing parts.
            Color bodyD = Color.Lerp(d.color, Color.black, 0.5f);
            Color trim = d.color2;                               // accent
            Color heart = d.fx;                                  // glow
            // wingL is trim moved halfway to white. It is used for the crown orbs and the star
            // bar, not only for wings.
            Color wingL = Color.Lerp(trim, Color.white, 0.5f);   // pale accent

            // --- body ---
            B(torso, new Vector3(0f, 0.12f, 0f), new Vector3(0.30f, 0.36f, 0.20f), body);
            B(torso, new Vector3(0f, 0.20f, 0.105f), new Vector3(0.06f, 0.26f, 0.02f), trim, true);   // center chest stripe
            // ---- belly: stacked, slightly twisted slabs
            float[] wid = { 0.42f, 0.54f, 0.62f, 0.50f, 0.32f };
            // The five belly slabs use the widths in wid, from 0.42 out to 0.62 and back to 0.32.
            for (int i = 0; i < 5; i++)
            {
                Color bc = (i % 2 == 0) ? body : bodyD;
                // The slabs sit at y -0.12, -0.27, -0.42, -0.57 and -0.72, each 0.02 further back.
                // Their depth is 0.7 of their width, and their colours alternate body and bodyD.
                Transform slab = B(torso, new Vector3(0, -0.12f - i * 0.15f, -0.02f * i),
                    new Vector3(wid[i], 0.16f, wid[i] * 0.7f), bc).transform;
                // The tilt grows per slab, 4 degrees in x and 9 in y, so the last slab is turned
                // 16 and 36 degrees.
                slab.localRotation = Quaternion.Euler(i * 4f, i * 9f, 0);
                // Only slabs 2, 3 and 4 get a dot. Their x values are -0.15, 0 and 0.15, and their
                // z is 0.36 of the slab's width.
                if (i >= 2)
                    B(torso, new Vector3((i - 3) * 0.15f, -0.14f - i * 0.15f, wid[i] * 0.36f),
                        new Vector3(0.05f, 0.05f, 0.02f), heart, true); // glowing dots
            }
            // dangling stubs below the body
            for (int i = 0; i < 5; i++)
            {
                // The five stubs sit at x -0.2 to 0.2 and alternate y -0.95 and -1.07. Their
                // heights cycle 0.2, 0.28, 0.36, and only even stubs pass true.
                B(torso, new Vector3(-0.2f + i * 0.10f, -0.95f - (i % 2) * 0.12f, 0f),
                    new Vector3(0.05f, 0.2f + (i % 3) * 0.08f, 0.05f),
                    Color.Lerp(bodyD, heart, 0.3f), (i % 2 == 0));
            }

            // ---- HEAD ----
            m.head.localPosition = new Vector3(0f, 0.48f, 0.02f);
            var head = m.head;
            B(head, Vector3.zero, new Vector3(0.30f, 0.34f, 0.28f), skin);
            B(head, new Vector3(0f, -0.12f, 0.03f), new Vector3(0.20f, 0.12f, 0.22f), skin);
            // s mirrors each eye, eye mark and ear across x ±0.075 and ±0.18. The ear's y and z
            // tilts flip with it.
            foreach (float s in new float[] { -1f, 1f })
            {
                B(head, new Vector3(s * 0.075f, 0.02f, 0.142f), new Vector3(0.09f, 0.05f, 0.02f), trim, true); // eye
                B(head, new Vector3(s * 0.075f, -0.04f, 0.141f), new Vector3(0.02f, 0.10f, 0.015f), bodyD, false); // eye mark
                // small side ear
                B(head, new Vector3(s * 0.18f, 0.06f, -0.02f), new Vector3(0.16f, 0.05f, 0.04f), skin).transform.localRotation = Quaternion.Euler(0, s * -10f, s * 30f);
            }
            B(head, new Vector3(0f, -0.11f, 0.145f), new Vector3(0.08f, 0.02f, 0.01f), bodyD, false);
            var topHat = C("1c1430");
            // The cap sits above and behind the head centre, in the same topHat colour as the hair
            // strands below.
            B(head, new Vector3(0f, 0.15f, -0.03f), new Vector3(0.36f, 0.14f, 0.34f), topHat);
            for (int i = 0; i < 6; i++)
                B(head, new Vector3(-0.14f + i * 0.056f, -0.15f - (i % 3) * 0.08f, -0.17f - (i % 2) * 0.03f),
                    new Vector3(0.07f, 0.55f + (i % 3) * 0.12f, 0.05f),
                    (i == 2) ? Color.Lerp(topHat, heart, 0.5f) : topHat, (i == 2))
                    .transform.localRotation = Quaternion.Euler(-12f - i * 2f, 0f, (i - 2.5f) * 3f);
            for (int i = 0; i < 7; i++)
            {
                // a runs from -1.3 to 1.3 radians over seven spikes. It places them on an arc
                // around the cap with x = sin(a) * 0.17 and z = cos(a) * 0.12 - 0.02.
                float a = (i / 6f - 0.5f) * 2.6f;
                // Each spike leans outward by -sin(a) * 25 degrees. Odd spikes are 0.05 higher and
                // 0.08 taller.
                B(head, new Vector3(Mathf.Sin(a) * 0.17f, 0.24f + (i % 2) * 0.05f, Mathf.Cos(a) * 0.12f - 0.02f),
                    new Vector3(0.035f, 0.14f + (i % 2) * 0.08f, 0.035f), C("")).transform.localRotation =
                    Quaternion.Euler(-10f, 0f, -Mathf.Sin(a) * 25f);
                // Orbs top only spikes 0, 3 and 6, the two ends and the middle.
                if (i % 3 == 0)
                    B(head, new Vector3(Mathf.Sin(a) * 0.17f, 0.36f + (i % 2) * 0.06f, Mathf.Cos(a) * 0.12f - 0.02f),
                        Vector3.one * 0.06f, wingL, true);
            }

            // --- butterfly wings ---
            m.wingL = P(torso, new Vector3(-0.08f, 0.22f, -0.12f), "WingL");
            // The wing pivots are stored on the model as m.wingL and m.wingR, at x ±0.08 behind
            // the torso.
            m.wingR = P(torso, new Vector3(0.08f, 0.22f, -0.12f), "WingR");
            foreach (var wing in new[] { m.wingL, m.wingR })
            {
                // s mirrors every wing piece's x offset and z rotation.
                float s = (wing == m.wingL) ? -1f : 1f;
                // The upper panel tilts s * 18 degrees and the lower one s * -24, splitting each
                // wing into two lobes.
                B(wing, new Vector3(s * 0.42f, 0.26f, 0), new Vector3(0.78f, 0.60f, 0.025f),
                    Color.Lerp(bodyD, body, 0.40f)).transform.localRotation = Quaternion.Euler(0, 0, s * 18);
                B(wing, new Vector3(s * 0.32f, -0.22f, 0.01f), new Vector3(0.48f, 0.50f, 0.025f), bodyD)
                    .transform.localRotation = Quaternion.Euler(0, 0, s * -24);
                // Three glowing veins step out by 0.20 and up by 0.08, and their tilt grows from
                // 25 to 49 degrees.
                for (int p = 0; p < 3; p++)
                    B(wing, new Vector3(s * (0.20f + p * 0.20f), 0.20f + p * 0.08f, -0.018f),
                        new Vector3(0.36f, 0.025f, 0.01f), heart, true).transform.localRotation =
                        Quaternion.Euler(0, 0, s * (25f + p * 12f));
                B(wing, new Vector3(s * 0.55f, 0.32f, -0.02f), new Vector3(0.16f, 0.16f, 0.01f), trim, true);
                // The dark centre sits at z -0.026, just past the trim disc at -0.02, at the same
                // spot.
                B(wing, new Vector3(s * 0.55f, 0.32f, -0.026f), new Vector3(0.07f, 0.07f, 0.01f), C("0d0814"));
                B(wing, new Vector3(s * 0.36f, -0.30f, -0.012f), new Vector3(0.10f, 0.10f, 0.01f), heart, true);
                // The three tatters sit at x 0.62, 0.72 and 0.82 from centre, dropping 0 to -0.16
                // in y.
                for (int i = 0; i < 3; i++)   // tatters
                    B(wing, new Vector3(s * (0.62f + i * 0.10f), -0f - i * 0.08f, 0),
                        new Vector3(0.06f, 0.14f, 0.02f), bodyD);
            }

            foreach (var arm in new[] { m.armL, m.armR })
            {
                B(arm, new Vector3(0, -0.14f, 0.03f), new Vector3(0.07f, 0.3f, 0.07f), skin);
                B(arm, new Vector3(0f, -0.06f, 0.03f), new Vector3(0.10f, 0.12f, 0.10f), bodyD);
            }
            // wand with a spinning star at the tip
            B(m.handR, new Vector3(0, -0.15f, 0.12f), new Vector3(0.04f, 0.9f, 0.04f), C(""), false);   // stick
            // The star pivot spins at 120 with a bob of 0.03 at speed 3. It sits 0.51 above the
            // stick's centre at y -0.15.
            var star = Twirl(m.handR, new Vector3(0, 0.36f, 0.12f), 120f, 0.03f, 3f);
            // The star is two crossing pieces: a tall one turned 45 degrees about y and a
            // horizontal bar.
            B(star, Vector3.zero, new Vector3(0.12f, 0.20f, 0.12f), trim, true).transform.localRotation
                = Quaternion.Euler(0, 45, 0);
            B(star, Vector3.zero, new Vector3(0.22f, 0.04f, 0.04f), wingL, true);
            // fairy dust ring
            var dust = Twirl(torso, new Vector3(0, 0.10f, 0), 70f, 0.08f, 1.4f);
            // The dust ring's Twirl pivot on the torso spins at 70 with a bob of 0.08 at speed
            // 1.4. Its six motes are placed at radius 0.7.
            for (int i = 0; i < 6; i++)
            {
                float a = i / 6f * Mathf.PI * 2f;
                // Even motes are larger, 0.07 against 0.05, and use trim. Odd motes use heart.
                B(dust, new Vector3(Mathf.Cos(a) * 0.7f, Mathf.Sin(a * 3f) * 0.18f, Mathf.Sin(a) * 0.7f),
                    Vector3.one * (i % 2 == 0 ? 0.07f : 0.05f),
                    i % 2 == 0 ? trim : heart, true);
            }
            return m;
        }
    }
}
