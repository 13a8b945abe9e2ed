using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        // dread set pieces
        void DreadBones(Vector3 F, Vector3 A, Vector3 I)
        {
            // an old heap of bones: scattered long bones, a few skulls and a dried blood stain
            int n = 5 + (int)(RdR() * 5);
            for (int i = 0; i < n; i++)
            {
                float along = (RdR() - 0.5f) * 2f;
                float up = 0.35f + RdR() * 0.9f;
                // There are three tilt levels, 0, 0.09 and 0.18, repeating with the index.
                float tilt = (i % 3) * 0.09f;
                Color bc = (i % 2 == 0) ? RdBone : RdBoneD;
                if (RdR() < 0.5f) RdWall(F, A, I, along, up, tilt, 0.85f, 0.1f, 0.11f, bc, false);
                else RdWall(F, A, I, along, up, tilt, 0.11f, 0.1f, 0.75f, bc, false);
            }
            int k = 1 + (int)(RdR() * 3);
            for (int s = 0; s < k; s++)
                DreadSkull(F, A, I, (RdR() - 0.5f) * 1.6f, 0.45f + RdR() * 0.5f,
                    0.12f + ((s == 0) ? 0.2f : 0f), RdHole, false);
            RdWall(F, A, I, 0f, 0.7f, 0.003f, 2.4f, 0.006f, 1.3f, RdMul(RdBloodD, 1.3f), false);
        }

        void DreadSpikes(Vector3 F, Vector3 A, Vector3 I)
        {
            // a spiked ledge: stakes along a low foot, some with skulls and blood runs
            float along = 4.3f + RdR() * 1.2f;
            int n = 3 + (int)(RdR() * 3);
            RdWall(F, A, I, 0f, 0.06f, along - 0.25f, n * 0.55f + 0.3f, 0.14f, 0.12f, RdIronD, false);
            for (int i = 0; i < n; i++)
            {
                // Stakes are centred on 0 and spaced 0.55 apart. With n = 3 the offsets are -0.55,
                // 0, 0.55. The foot at 37 is n * 0.55 + 0.3 wide, so it spans them with margin.
                float ox = (i - (n - 1) * 0.5f) * 0.55f;
                RdWall(F, A, I, ox, 0.25f, along - 0.06f, 0.14f, 0.14f, 0.38f, RdIron, false);
                RdWall(F, A, I, ox, 0.55f, along - 0.03f, 0.09f, 0.09f, 0.3f, RdIron, false);
                RdWall(F, A, I, ox, 0.78f, along, 0.05f, 0.05f, 0.2f, RdBlood, false);
                if (RdR() < 0.3f) DreadSkull(F, A, I, ox, 0.45f, along - 0.14f, RdHole, false);
                if (RdR() < 0.6f) RdWall(F, A, I, ox, 0.035f, along - 1f, 0.06f, 0.75f, 0.02f, RdBloodD, false);
            }
        }

        void DreadBanner(Vector3 F, Vector3 A, Vector3 I, Color cloth, Color eyes, bool niche)
        {
            // an old standard hung from a bar: tattered cloth strips and a skull face with glowing eyes
            float along = 7.1f;
            // In a niche the cloth may drop only 3.85, which ends its hem near 3.25. Otherwise it
            // may drop 4.2.
            float hang = niche ? along - 3.85f : 4.2f;
            RdWall(F, A, I, 0f, 0.18f, along, 2.6f, 0.1f, 0.1f, RdIron, false);
            foreach (float side in new[] { -1.35f, 1.35f })
                RdWall(F, A, I, side, 0.18f, along - 0.05f, 0.16f, 0.2f, 0.16f, VoxelFactory.Hex("8a7032"), false);
            foreach (float side in new[] { -0.9f, 0.9f })
                RdWall(F, A, I, side, 0.08f, along + 0.02f, 0.06f, 0.22f, 0.2f, RdIron, false);
            Color dark = RdMul(cloth, 0.55f);
            for (int i = 0; i < 6; i++)
            {
                float side = -1f + i * 0.4f;
                float dropN = 2.4f + RdR() * 1.6f;
                if (RdR() < 0.22f) dropN *= 0.35f;               // a tattered strip, hem well above the sill
                if (RdR() < 0.1f) continue;                      // a gap in the fall
                // The clamp comes after the tatter and gap rolls, so a shortened strip stays
                // short, and a skipped strip still uses its rolls.
                dropN = Mathf.Min(dropN, hang);
                RdWall(F, A, I, side, 0.14f, along - dropN, 0.4f, dropN, 0.05f, (i % 2 == 0) ? cloth : RdMul(cloth, 0.86f), false);
                RdWall(F, A, I, side, 0.14f, along - dropN - 0.12f, 0.28f, 0.12f, 0.05f, dark, false);
                // The extra hanging shred is drawn only when its top stays above the sill for a
                // niche (3.7) or above the floor (0.4).
                if (RdR() < 0.5f && along - dropN - 0.3f > (niche ? 3.7f : 0.4f))
                    RdWall(F, A, I, side + 0.1f, 0.14f, along - dropN - 0.3f, 0.14f, 0.18f, 0.05f, dark, false);
            }
            RdWall(F, A, I, 0f, 0.175f, along - 1.55f, 0.62f, 0.56f, 0.03f, RdMul(RdBone, 0.7f), false);
            RdWall(F, A, I, -0.13f, 0.195f, along - 1.3f, 0.12f, 0.12f, 0.02f, RdGlow(eyes, 210), true);
            RdWall(F, A, I, 0.13f, 0.195f, along - 1.3f, 0.12f, 0.12f, 0.02f, RdGlow(eyes, 210), true);
        }

        // A drawn warding rune: a black stone disc, a glowing stave with its cross-strokes,
        // an enclosing ring and a glow pool on the wall.
        void DreadRune(Vector3 F, Vector3 A, Vector3 I, Color col)
        {
            float along = 5.6f;
            Color32 gl = RdGlow(col, 210);
            // raised black disc
            RdWall(F, A, I, 0f, 0.04f, along - 1.15f, 2.1f, 2.3f, 0.08f, VoxelFactory.Hex("1a1620"), false);
            // the sigil: vertical stave
            RdWall(F, A, I, 0f, 0.1f, along - 0.7f, 0.12f, 1.4f, 0.04f, gl, true);
            // the cross-stroke and its stepped arms
            RdWall(F, A, I, 0f, 0.1f, along - 0.38f, 0.62f, 0.1f, 0.04f, gl, true);
            for (int k = 1; k <= 4; k++)
            {
                // Each arm step drops 0.15 for each k, starting level with the cross-stroke. At k
                // = 4 the step sits at along - 0.22.
                float downk = 0.38f - k * 0.15f;
                RdWall(F, A, I, k * 0.13f, 0.1f, along + downk, 0.12f, 0.12f, 0.04f, gl, true);
                RdWall(F, A, I, -k * 0.13f, 0.1f, along + downk, 0.12f, 0.12f, 0.04f, gl, true);
            }
            // the enclosing ring
            for (int k = 0; k < 12; k++)
            {
                // There are 12 boxes 30 degrees apart on a 0.82 radius, lowered by 0.06 to centre
                // the ring on the stave.
                float ang = k / 12f * Mathf.PI * 2f;
                RdWall(F, A, I, Mathf.Cos(ang) * 0.82f, 0.1f, along + Mathf.Sin(ang) * 0.82f - 0.06f, 0.13f, 0.13f, 0.04f, gl, true);
            }
            // a glow pool on the wall behind the sigil
            rdPools.Wall(F + I * 0.15f + Vector3.up * along, A, 3.4f, 3.4f, new Color(col.r, col.g, col.b, 0.26f));
        }

        // A crack wandering across a wall: dark strokes with a seam inside them.
        // emissive=true makes the seam glow and drops a glow pool on the floor.
        void DreadCrack(Vector3 F, Vector3 A, Vector3 I, bool emissive, Color col)
        {
            float along = -1.6f + RdR() * 0.6f;
            float up = 0.4f + RdR() * 0.8f;
            int n = 5 + (int)(RdR() * 5);
            // A non-emissive seam uses the char colour, so only its thinner box sets it apart from
            // the stroke.
            Color32 seam = emissive ? RdGlow(RdMul(col, 0.75f), 80) : (Color32)RdChar;
            for (int i = 0; i < n; i++)
            {
                float aa = along + i * 0.45f;
                // The crack height takes a random walk clamped to 0.25–1.7, so the strokes stay on
                // the lower wall.
                up = Mathf.Clamp(up + (RdR() - 0.5f) * 0.35f, 0.25f, 1.7f);
                RdWall(F, A, I, aa, up, 0.004f, 0.52f, 0.012f, 0.26f, RdChar, false);
                RdWall(F, A, I, aa, up, 0.006f, 0.5f, emissive ? 0.03f : 0.016f, 0.07f, seam, emissive);
                if (RdR() < 0.25f)
                    RdWall(F, A, I, aa, up + 0.2f, 0.006f, 0.06f, emissive ? 0.028f : 0.015f, 0.34f, seam, emissive);
            }
            // The pool sits under the crack's midpoint, about 0.22n along, at the last stroke's
            // height.
            if (emissive)
                rdPools.Flat(F + I * up + A * (along + n * 0.22f), 2.6f, new Color(col.r, col.g, col.b, 0.2f));
        }

        void DreadWeapons(Vector3 F, Vector3 A, Vector3 I)
        {
            // left-behind arms: a sword driven point-down into the floor, a spear leaning
            // beside it, sometimes a rag with a buckle and a strap, sometimes an axe-head
            float along = (RdR() - 0.5f) * 1.0f, up = 0.75f + RdR() * 0.4f;     // the standing sword
            float reach = 0.45f + RdR() * 0.4f;
            RdWall(F, A, I, along, up, 0f, 0.05f, reach, 0.2f, RdSteel, false);            // blade, point down
            RdWall(F, A, I, along, up, reach, 0.1f, 0.08f, 0.6f, RdMul(RdSteel, 0.7f), false);
            RdWall(F, A, I, along, up, reach + 0.08f, 0.07f, 0.3f, 0.07f, VoxelFactory.Hex("3a2418"), false); // grip
            RdWall(F, A, I, along, up, reach + 0.38f, 0.12f, 0.12f, 0.12f, VoxelFactory.Hex("7a6030"), false); // pommel
            // the spear: a wooden shaft leaning towards the wall
            for (int i = 0; i < 7; i++)
            {
                // tt runs 0 to 1 over 7 segments, so the shaft climbs 2.3 while moving in from 1.3
                // to 0.12 toward the wall.
                float tt = i / 6f;
                RdWall(F, A, I, along + 0.85f, Mathf.Lerp(1.3f, 0.12f, tt), tt * 2.3f, 0.08f, 0.38f, 0.08f, VoxelFactory.Hex("4a3424"), false);
            }
            RdWall(F, A, I, along + 0.85f, 0.1f, 2.55f, 0.06f, 0.35f, 0.14f, RdSteel, false);                     // point
            if (RdR() < 0.7f)
            {
                RdWall(F, A, I, along - 0.95f, 0.85f, 0f, 0.78f, 0.07f, 0.78f, VoxelFactory.Hex("4a2a2a"), false); // rag
                RdWall(F, A, I, along - 0.95f, 0.85f, 0.07f, 0.2f, 0.06f, 0.2f, RdSteel, false);
                RdWall(F, A, I, along - 0.95f, 0.85f, 0.07f, 0.05f, 0.008f, 0.62f, RdChar, false);
            }
            if (RdR() < 0.6f) // an axe-head
            {
                RdWall(F, A, I, along + 0.2f, 1.3f, 0f, 0.36f, 0.3f, 0.36f, RdMul(RdSteel, 0.6f), false);
                RdWall(F, A, I, along + 0.2f, 1.49f, 0.15f, 0.26f, 0.04f, 0.02f, RdHole, false);
            }
        }

        void DreadChain(Vector3 F, Vector3 A, Vector3 I, float along, float inw, float yTop, float yBot)
        {
            float y = yTop - 0.2f;
            // The chain starts 0.2 below yTop, so the anchor box is not overlapped. Links
            // alternate between flat and edge-on, and nothing is drawn when yBot >= yTop - 0.2.
            for (int k = 0; y > yBot; y -= 0.2f, k++)
                RdWall(F, A, I, along, inw, y - 0.18f, (k % 2 == 0) ? 0.1f : 0.03f, 0.18f,
                    (k % 2 == 0) ? 0.03f : 0.1f, RdIron, false);
        }

        void DreadChained(Vector3 F, Vector3 A, Vector3 I)
        {
            // a wall-chained captive: two anchors with chains down to iron cuffs and a
            // skeleton hanging between them
            float along = 4.5f;
            float[] ox = { -0.45f, 0.45f };
            foreach (float o in ox)
            {
                RdWall(F, A, I, o, 0.06f, along, 0.2f, 0.2f, 0.12f, RdIronD, false);
                // The chain runs from the anchor at 4.5 down to 3.5, where the cuff sits at 3.35.
                DreadChain(F, A, I, o, 0.12f, along, 3.5f);
                RdWall(F, A, I, o, 0.14f, 3.35f, 0.16f, 0.14f, 0.14f, RdIronD, false);
                RdWall(F, A, I, o * 0.85f, 0.18f, 2.75f, 0.07f, 0.6f, 0.07f, RdBone, false);
            }
            DreadSkull(F, A, I, 0.04f, 0.24f, 2.85f, RdHole, false);
            RdWall(F, A, I, 0f, 0.16f, 1.85f, 0.07f, 0.95f, 0.07f, RdBone, false);
            for (int i = 0; i < 4; i++)
                RdWall(F, A, I, 0f, 0.24f, 2.6f - i * 0.18f, 0.46f - i * 0.04f, 0.05f, 0.16f, RdBone, false);
            RdWall(F, A, I, 0f, 0.2f, 1.75f, 0.38f, 0.14f, 0.14f, RdBoneD, false);
            // legs and feet
            RdWall(F, A, I, -0.12f, 0.22f, 0.95f, 0.07f, 0.8f, 0.07f, RdBone, false);
            RdWall(F, A, I, 0.13f, 0.22f, 1.05f, 0.07f, 0.7f, 0.07f, RdBoneD, false);
            RdWall(F, A, I, 0.3f, 0.5f, 0f, 0.5f, 0.08f, 0.08f, RdBoneD, false);
            RdWall(F, A, I, -0.2f, 0.6f, 0f, 0.08f, 0.08f, 0.45f, RdBone, false);
            RdWall(F, A, I, 0f, 0.035f, 0.8f, 0.55f, 2.4f, 0.02f, RdBloodD, false);    // blood run below
        }

        void DreadBrokenPillar(Vector3 F, Vector3 A, Vector3 I, Color stoneC)
        {
            // a broken pillar: a base stub, the broken shaft with a jagged top, fallen blocks
            // and scattered rubble
            Color dust = RdMul(stoneC, 0.9f);
            RdWall(F, A, I, 0f, 0.7f, 0f, 1.6f, 0.35f, 1.3f, stoneC, false, true);
            float leadLen = 1.4f + RdR() * 1.6f;
            RdWall(F, A, I, 0f, 0.7f, 0.35f, 1.1f, leadLen, 0.9f, dust, false, true);
            RdWall(F, A, I, -0.25f, 0.65f, 0.35f + leadLen, 0.5f, 0.35f, 0.7f, dust, false, true);
            RdWall(F, A, I, 0.3f, 0.8f, 0.35f + leadLen, 0.35f, 0.18f, 0.5f, dust, false, true);
            RdWall(F, A, I, 1.35f, 1.25f, 0f, 0.95f, 0.75f, 0.85f, dust, false, true);       // the dropped block
            RdWall(F, A, I, -1.2f, 1.1f, 0f, 0.6f, 0.4f, 0.5f, stoneC, false, true);
            for (int i = 0; i < 5; i++)
            {
                float d = 0.18f + RdR() * 0.16f;
                // Rubble cubes are 0.18–0.34 on a side, scattered ±1.5 along the wall and 0.4–1.8
                // out from it.
                RdWall(F, A, I, (RdR() - 0.5f) * 3f, 0.4f + RdR() * 1.4f, 0f, d, d, d, (i % 2 == 0) ? stoneC : dust, false, true);
            }
        }

        void DreadBrazier(Vector3 F, Vector3 A, Vector3 I, Color flame, bool floorGlow)
        {
            // a standing iron brazier: four legs, a bowl, a grate of glowing coals and a flame
            // whitening toward its tip
            float rim = 0.95f;
            // Legs stand at the four corners of a square 0.6 across, centred on rim.
            foreach (float a in new[] { -0.3f, 0.3f })
                foreach (float b in new[] { -0.3f, 0.3f })
                    RdWall(F, A, I, a, rim + b, 0f, 0.08f, 1f, 0.08f, RdIron, false);
            RdWall(F, A, I, 0f, rim, 1f, 0.95f, 0.3f, 0.95f, RdIron, false);            // lip
            RdWall(F, A, I, 0f, rim, 1.3f, 1.1f, 0.08f, 1.1f, RdIronD, false);          // grate
            // coals, then the flame
            RdWall(F, A, I, 0f, rim, 1.3f, 0.8f, 0.1f, 0.8f,
                RdGlow(RdMul(UnityEngine.Color.Lerp(flame, VoxelFactory.Hex("ff3a1a"), 0.3f), 0.8f), 140), true);
            RdWall(F, A, I, 0f, rim, 1.38f, 0.6f, 0.4f, 0.6f, RdGlow(flame, 140), true);
            RdWall(F, A, I, 0.08f, rim - 0.05f, 1.75f, 0.4f, 0.35f, 0.4f,
                RdGlow(UnityEngine.Color.Lerp(flame, UnityEngine.Color.white, 0.3f), 140), true);
            RdWall(F, A, I, -0.05f, rim + 0.04f, 2.08f, 0.2f, 0.3f, 0.2f,
                RdGlow(UnityEngine.Color.Lerp(flame, UnityEngine.Color.white, 0.6f), 140), true);
            RdWall(F, A, I, 0f, 0.03f, 2.4f, 0.9f, 1.8f, 0.02f, RdChar, false);          // soot mark on the wall
            rdPools.Wall(F + I * 0.06f + Vector3.up * 2.2f, A, 3.6f, 3.8f,               // soft glow pool on the wall
                new Color(flame.r, flame.g, flame.b, 0.3f));
            if (floorGlow)
                rdPools.Flat(F + I * rim, 4.5f, new Color(flame.r, flame.g, flame.b, 0.22f));
        }

        void DreadCandles(Vector3 F, Vector3 A, Vector3 I, Color flame, bool floorGlow)
        {
            // a row of candles on a ledge: ivory bodies of varying height, each with a
            // glowing flame on top
            int n = 4 + (int)(RdR() * 5);
            Color ivory = VoxelFactory.Hex("e6dcc0");
            RdWall(F, A, I, 0f, 0.5f, 0f, 1.4f, 0.03f, 0.7f, RdMul(ivory, 0.75f), false);  // the shelf
            for (int i = 0; i < n; i++)
            {
                float off = (RdR() - 0.5f) * 1.3f;
                float body = 0.2f + RdR() * 0.6f;
                float tall = 0.12f + RdR() * 0.38f;
                RdWall(F, A, I, off, body, 0.03f, 0.1f, tall, 0.1f, (i % 3 == 0) ? RdMul(ivory, 0.85f) : ivory, false);
                // flame
                RdWall(F, A, I, off, body, 0.03f + tall, 0.06f, 0.1f, 0.06f, RdGlow(flame, 140), true);
            }
            if (floorGlow)
                rdPools.Flat(F + I * 0.5f, 2.4f, new Color(flame.r, flame.g, flame.b, 0.2f));
            else
                rdPools.Wall(F + I * 0.04f + Vector3.up * 0.8f, A, 2.2f, 1.8f,
                    new Color(flame.r, flame.g, flame.b, 0.2f));
        }

        void DreadSkullWall(Vector3 F, Vector3 A, Vector3 I, Color flame)
        {
            // three staggered rows of skulls topped by a single candle
            for (int row = 0; row < 3; row++)
                for (int k = 0; k < 4 - row; k++)
                {
                    // Each row has one skull fewer and is centred, so it sits half a spacing in.
                    // Row 0 spans ±0.63 and row 2 spans ±0.21.
                    float off = (k - (3 - row) * 0.5f) * 0.42f;
                    DreadSkull(F, A, I, off, 0.22f, 0.08f + row * 0.36f, RdHole, false);
                }
            RdWall(F, A, I, 0f, 0.3f, 1.16f, 0.1f, 0.3f, 0.1f, VoxelFactory.Hex("e6dcc0"), false); // candle
            RdWall(F, A, I, 0f, 0.3f, 1.46f, 0.06f, 0.12f, 0.06f, RdGlow(flame, 140), true);      // flame
        }

        void DreadSlime(Vector3 F, Vector3 A, Vector3 I)
        {
            // glowing green ooze weeping down the wall in trails, each ending in a drip,
            // over a dark stain, with a faint glow pool on the wall
            Color a = VoxelFactory.Hex("6aff3a");
            int n = 3 + (int)(RdR() * 3);
            for (int k = 0; k < n; k++)
            {
                float off = (RdR() - 0.5f) * 2.2f;
                float len = 1.2f + RdR() * 2.6f;
                // Trails hang from a fixed top at 6.2, and the drip sits just under each trail's
                // end.
                RdWall(F, A, I, off, 0.03f, 6.2f - len, 0.12f + RdR() * 0.1f, len, 0.03f, RdGlow(RdMul(a, 0.7f), 80), true);
                RdWall(F, A, I, off, 0.04f, 6.2f - len - 0.1f, 0.18f, 0.12f, 0.05f, RdGlow(a, 80), true); // the drip
            }
            RdWall(F, A, I, 0f, 0.6f, 0.004f, 2.2f, 0.02f, 1f, VoxelFactory.Hex("1f3a14"), false);
            RdWall(F, A, I, 0.3f, 0.5f, 0.006f, 1.2f, 0.022f, 0.6f, VoxelFactory.Hex("2c5218"), false);
            rdPools.Wall(F + I * 0.05f + Vector3.up * 4.4f, A, 3f, 3.6f, new Color(a.r, a.g, a.b, 0.18f));
        }

        // ceiling dressing for every raid room: chains swagged between two ceiling points, or a
        // chain hanging down to an iron hook, a skull lamp or an iron weight; the bigger rooms
        // also get a few hanging cages
        void DreadCeilings(System.Random rnd, float density)
        {
            float baseY = CurRaidY;
            foreach (var r in raidRooms)
            {
                // The count scales with density and is rounded. A density of 0.5 gives 11 in a
                // boss room and 2 in a branch room, because 1.5 rounds to the even 2. At low
                // density it can be 0.
                int n = Mathf.RoundToInt((r.boss ? 22 : r.miniboss ? 12 : r.branch ? 3 : r.entrance ? 4 : 7) * density);
                float w = r.hw * 2, dep = r.hh * 2;          // room extents
                for (int k = 0; k < n; k++)
                {
                    // Candidate points fall within 85% of the room extents. The 3.5 centre skip
                    // below keeps the middle clear.
                    Vector3 p = r.center + new Vector3(((float)rnd.NextDouble() * 2 - 1) * w * 0.85f, 0,
                        ((float)rnd.NextDouble() * 2 - 1) * dep * 0.85f);
                    // All three draws are taken before the skip tests, so every attempt uses the
                    // same amount of the random stream whether or not it places anything.
                    float r1 = (float)rnd.NextDouble(), r2 = (float)rnd.NextDouble(), r3 = (float)rnd.NextDouble();
                    if (!RdFl(p)) continue;
                    if (Combat.Flat(p - r.center).magnitude < 3.5f) continue; // keep the room centre clear
                    float pc = RdCeil(p);
                    // The 14 limit keeps the hang height formula meaningful. Anything lower would
                    // be held up only by the 10.6 floor.
                    if (pc < 14f) continue;                  // ceiling too low to hang anything from
                    // Hang height is pc - 3 when r2 is 0, moving down to 13.5 when r2 is 1, and
                    // never below 10.6 above the raid floor. With pc = 20 the height runs from 17
                    // down to 13.5.
                    float y = baseY + Mathf.Max(10.6f, pc - 3f - r2 * (pc - 10f - 3.5f));
                    if (r1 < 0.3f)        // a chain swagged between two ceiling points
                    {
                        float ang = r3 * Mathf.PI * 2f;
                        Vector3 q = p + new Vector3(Mathf.Cos(ang), 0, Mathf.Sin(ang)) * (4f + r2 * 3f);
                        if (RdFl(q))
                        {
                            float qc = RdCeil(q);
                            float y0 = baseY + pc - 0.1f;
                            float y1 = baseY + qc - 0.1f;
                            // The sag point sits 2 to 5 below the lower anchor and never under
                            // 10.6 above the raid floor. When both anchors are low, the clamp can
                            // put the sag above them, so the chain bows upward.
                            float sag = Mathf.Max(baseY + 10f + 0.6f, Mathf.Min(y0, y1) - 2f - r2 * 3f);
                            // The link count is the horizontal span in 0.3 steps plus four spare
                            // links for the droop. A 6-unit span gives 24 links and 25 boxes,
                            // since s runs from 0 to links inclusive.
                            int links = Mathf.CeilToInt(Vector3.Distance(p, q) / 0.3f) + 4;
                            for (int s = 0; s <= links; s++)
                            {
                                float t = (float)s / links;
                                Vector3 lp = Vector3.Lerp(p, q, t);
                                float ly = Mathf.Lerp(y0, y1, t);
                                // 4t(1-t) is 0 at both ends and 1 at the midpoint, so the anchors
                                // stay fixed and the middle link reaches the full sag.
                                ly = Mathf.Lerp(ly, sag, 4f * t * (1f - t));
                                RdAbs(lp, (s % 2 == 0) ? new Vector3(0.14f, 0.1f, 0.05f) : new Vector3(0.05f, 0.1f, 0.14f),
                                    ly, RdIron, false);
                            }
                        }
                    }
                    else                  // a chain hanging straight down to something
                    {
                        DreadHangChain(p, baseY + pc, y);
                        if (r3 < 0.4f)        // an iron hook
                        {
                            RdAbs(p, new Vector3(0.1f, 0.5f, 0.1f), y - 0.5f, RdIronD, false);
                            RdAbs(p + new Vector3(0.12f, 0, 0), new Vector3(0.3f, 0.08f, 0.1f), y - 0.5f, RdIronD, false);
                            RdAbs(p + new Vector3(0.24f, 0, 0), new Vector3(0.08f, 0.22f, 0.1f), y - 0.45f, RdIronD, false);
                        }
                        else if (r3 < 0.75f)  // a skull lamp with glowing eyes
                        {
                            RdAbs(p, new Vector3(0.36f, 0.32f, 0.36f), y - 0.34f, RdBone, false);
                            Color32 gl = RdGlow(RdRuneCol(r.wing), 210);
                            RdAbs(p + new Vector3(-0.08f, 0, -0.18f), new Vector3(0.08f, 0.08f, 0.02f), y - 0.2f, gl, true);
                            RdAbs(p + new Vector3(0.08f, 0, -0.18f), new Vector3(0.08f, 0.08f, 0.02f), y - 0.2f, gl, true);
                        }
                        else                  // an iron weight
                            RdAbs(p, new Vector3(0.4f, 0.4f, 0.4f), y - 0.4f, RdIronD, false);
                    }
                }
                // hanging cages: several in the boss room, a couple for minibosses, sometimes
                // one in an ordinary room
                int at = r.boss ? 5 : (r.miniboss ? 2 : (r.branch || r.entrance || !(rnd.NextDouble() < 0.6) ? 0 : 1));
                int nh = Mathf.RoundToInt(at * density);
                for (int k = 0; k < nh; k++)
                {
                    Vector3 p = r.center + new Vector3(((float)rnd.NextDouble() * 2 - 1) * w * 0.7f, 0,
                        ((float)rnd.NextDouble() * 2 - 1) * dep * 0.7f);
                    if (!RdFl(p)) continue;
                    if (Combat.Flat(p - r.center).magnitude < 5f) continue;   // clear of the room centre
                    float pc = RdCeil(p);
                    if (pc < 15f) continue;                  // ceiling too low for a cage
                    // The cage hangs about 9 below the ceiling and never lower than 10.8.
                    // DreadCage starts its chain at hy + 2.7, just above the roof cap.
                    float y = baseY + Mathf.Max(10.8f, pc - 9f);
                    DreadCage(p, y, baseY + pc);
                }
            }
        }

        // one chain of links hanging from yTop down to yBot
        void DreadHangChain(Vector3 p, float yTop, float yBot)
        {
            // Links step down 0.36 at a time and alternate their orientation. Any span that is not
            // a whole number of steps ends with a final link that reaches below yBot.
            float y = yTop;
            // When yTop <= yBot, no links are drawn.
            for (int k = 0; y > yBot; y -= 0.36f, k++)
                RdAbs(p, (k % 2 == 0) ? new Vector3(0.15f, 0.3f, 0.05f) : new Vector3(0.05f, 0.3f, 0.15f),
                    y - 0.32f, RdIron, false);
        }

        // a hanging cage: iron floor and roof, bars all round, a skull and bones lying inside
        // and a bone dangling below
        void DreadCage(Vector3 p, float hy, float ceilY)
        {
            // The chain stops at the chain mount's height, so it never passes through the cage.
            DreadHangChain(p, ceilY, hy + 2.7f);
            RdAbs(p, new Vector3(1.7f, 0.12f, 1.7f), hy, RdIronD, false);                 // floor
            RdAbs(p, new Vector3(1.5f, 0.14f, 1.5f), hy + 2.3f, RdIronD, false);           // roof
            RdAbs(p, new Vector3(0.9f, 0.25f, 0.9f), hy + 2.44f, RdIronD, false);          // roof cap
            RdAbs(p, new Vector3(0.2f, 0.2f, 0.2f), hy + 2.69f, RdIron, false);            // chain mount
            for (int a = -1; a <= 1; a++)                                     // bars
                for (int c = -1; c <= 1; c++)
                    if (a != 0 || c != 0)
                        RdAbs(p + new Vector3(a * 0.75f, 0, c * 0.75f), new Vector3(0.07f, 2.2f, 0.07f), hy + 0.1f, RdIron, false);
            RdAbs(p, new Vector3(1.55f, 0.08f, 1.55f), hy + 1.2f, RdIron, false);          // middle band
            RdAbs(p + new Vector3(0.2f, 0, 0.1f), new Vector3(0.32f, 0.3f, 0.32f), hy + 0.12f, RdBone, false); // skull up in a corner
            RdAbs(p + new Vector3(0.12f, 0, -0.07f), new Vector3(0.08f, 0.08f, 0.02f), hy + 0.25f, RdHole, false);
            RdAbs(p + new Vector3(0.28f, 0, -0.07f), new Vector3(0.08f, 0.08f, 0.02f), hy + 0.25f, RdHole, false);
            RdAbs(p + new Vector3(-0.15f, 0, -0.1f), new Vector3(0.4f, 0.35f, 0.25f), hy + 0.12f, RdBoneD, false); // ribs, corner pile
            RdAbs(p + new Vector3(0.3f, 0, -0.35f), new Vector3(0.6f, 0.08f, 0.08f), hy + 0.12f, RdBone, false);   // femur, sits flat
            RdAbs(p + new Vector3(0.82f, 0, 0.1f), new Vector3(0.07f, 0.6f, 0.07f), hy - 0.5f, RdBone, false);     // bone dangling below
        }
    }
}
