/*
 * Builds the voxel model of the ghost ship sea boss and its skeletal captain, runs the boss's
 * death and sinking sequence, pays out its loot, and offers a test helper that sails the hero to a
 * chosen sea boss. BuildGhostShipVis assembles the ship under a pivot on sb.vis and then calls
 * BuildDavyJones, which stores the captain, the lantern arm and the cape strips on the SeaBoss.
 * OnSeaBossDied matches the dying fighter to its SeaBoss, puts it to sleep with a 90-second
 * respawn time and starts SinkSeaBoss. SinkSeaBoss moves sb.vis down for up to five seconds, then
 * destroys the fighter and clears the SeaBoss's part lists. RewardSeaBoss only runs when the hero
 * is alive and close enough to the kill.
 */
using System;
using System.Collections;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        // ---- Ghost ship sea boss ------------------------------------------
        private void BuildGhostShipVis(SeaBoss sb)
        {
            // All ship parts hang under one pivot inside sb.vis, so moving or rotating vis later
            // moves the whole ship, captain included.
            Transform root = VoxelFactory.Pivot(sb.vis, Vector3.zero, "GhostShip");
            Color hull = VoxelFactory.Hex("26383a");
            Color hullDark = VoxelFactory.Hex("1a2628");
            Color deck = VoxelFactory.Hex("324644");
            Color moss = VoxelFactory.Hex("4a6a5a");
            // The glow tint comes from the boss definition's fx colour, so the rails, gun ports,
            // windows, eyes, lantern and point light all share it; SeaCube gets true as its last
            // argument only for these glow pieces.
            Color glow = sb.def.fx;
            Color sail = VoxelFactory.Hex("4a5a52");
            Color sailDark = VoxelFactory.Hex("38463f");
            Color bone = VoxelFactory.Hex("d8d0b8");
            Color cannon = VoxelFactory.Hex("2a2a2e");

            // hull, bow and deck
            SeaCube(root, new Vector3(0f, -1.6f, 0f), new Vector3(6f, 2.4f, 30f), hullDark, false);
            // The hull top sits at 2.5 (0.9 + 3.2/2), so the 0.2-thick deck centred at 2.62 rests
            // just on top of it.
            SeaCube(root, new Vector3(0f, 0.9f, 0f), new Vector3(9f, 3.2f, 33f), hull, false);
            SeaCube(root, new Vector3(0f, 0.4f, 17.2f), new Vector3(6.4f, 2.6f, 3f), hull, false);
            SeaCube(root, new Vector3(0f, 0.9f, 19.2f), new Vector3(3.6f, 2.2f, 2f), hull, false);
            SeaCube(root, new Vector3(0f, 2.62f, 0f), new Vector3(8.4f, 0.2f, 32f), deck, false);

            // Side details are placed once per sign and mirrored across x by multiplying the
            // offsets by side.
            foreach (float side in new float[] { -1f, 1f })
            {
                SeaCube(root, new Vector3(side * 4.55f, 3f, 0f), new Vector3(0.35f, 0.9f, 33f), hullDark, false);
                SeaCube(root, new Vector3(side * 4.62f, 3.5f, 0f), new Vector3(0.12f, 0.1f, 33f), glow, true);
                SeaCube(root, new Vector3(side * 4.52f, -0.4f, 0f), new Vector3(0.1f, 0.12f, 30f), glow, true);
                // moss patches
                for (int i = 0; i < 9; i++)
                {
                    // The i % 3 term breaks the even spacing. For example, i=0 gives z=-14, i=1
                    // gives -10.0 and i=3 gives -3.8. Height alternates between -0.2 and 0.4 with
                    // i % 2.
                    float z = -14f + i * 3.4f + i % 3 * 0.6f;
                    SeaCube(root, new Vector3(side * 4.55f, -0.2f + i % 2 * 0.6f, z), new Vector3(0.25f, 0.6f, 1.2f), moss, false);
                }
                // gun ports with cannons
                for (int i = 0; i < 8; i++)
                {
                    // Eight ports per side sit from z=-12 to 11.8 in steps of 3.4. The dark frame
                    // is at 4.52, the glow slightly inside at 4.48, and the 1.1-long cannon
                    // centred at 5 spans about 4.45 to 5.55, so it sticks out of the hull.
                    float z = -12f + i * 3.4f;
                    SeaCube(root, new Vector3(side * 4.52f, 1.5f, z), new Vector3(0.12f, 0.9f, 1f), VoxelFactory.Hex("0e1414"), false);
                    SeaCube(root, new Vector3(side * 4.48f, 1.5f, z), new Vector3(0.1f, 0.6f, 0.7f), glow, true);
                    SeaCube(root, new Vector3(side * 5f, 1.5f, z), new Vector3(1.1f, 0.42f, 0.42f), cannon, false);
                }
            }

            // sterncastle
            SeaCube(root, new Vector3(0f, 4.4f, -13.5f), new Vector3(9f, 3.4f, 7f), hull, false);
            // The sterncastle block spans y 2.7 to 6.1, and its deck's top face at 6.25 is where
            // the captain pivot is later placed.
            SeaCube(root, new Vector3(0f, 6.15f, -13.5f), new Vector3(8.6f, 0.2f, 6.8f), deck, false);
            SeaCube(root, new Vector3(0f, 6.6f, -16.8f), new Vector3(9.2f, 0.9f, 0.4f), hullDark, false);
            foreach (float side in new float[] { -1f, 1f })
            {
                SeaCube(root, new Vector3(side * 4.6f, 6.6f, -13.5f), new Vector3(0.3f, 0.9f, 7f), hullDark, false);
            }
            for (int i = 0; i < 4; i++)
            {
                // The four stern windows fall at x = -2.7, -0.9, 0.9 and 2.7, just behind the
                // sterncastle's rear face at z = -17.
                SeaCube(root, new Vector3(-2.7f + i * 1.8f, 4.3f, -17.05f), new Vector3(1f, 1.3f, 0.12f), glow, true);
            }

            // forecastle and skull figurehead
            SeaCube(root, new Vector3(0f, 3.6f, 14.5f), new Vector3(8f, 2f, 5f), hull, false);
            SeaCube(root, new Vector3(0f, 4.65f, 14.5f), new Vector3(7.6f, 0.2f, 4.8f), deck, false);
            SeaCube(root, new Vector3(0f, 2.8f, 20.6f), new Vector3(1.6f, 1.6f, 1.4f), bone, false);
            SeaCube(root, new Vector3(0f, 2.1f, 20.9f), new Vector3(1.1f, 0.6f, 1f), bone, false);
            foreach (float x in new float[] { -0.4f, 0.4f })
            {
                // The eye glows sit at z 21.32, just past the skull's front face at 21.3, so they
                // show on its surface.
                SeaCube(root, new Vector3(x, 2.95f, 21.32f), new Vector3(0.38f, 0.38f, 0.08f), glow, true);
            }
            // The bowsprit is pitched -18° about x so it angles out ahead of the bow.
            SeaCube(root, new Vector3(0f, 4.2f, 23f), new Vector3(0.4f, 0.4f, 7f), deck, false).transform.localRotation = Quaternion.Euler(-18f, 0f, 0f);

            // masts with yards and torn sails
            float[] mastZ = new float[] { -7f, 3f, 11.5f };
            float[] mastH = new float[] { 22f, 27f, 19f };
            for (int m = 0; m < 3; m++)
            {
                // Each mast is centred at 2.6 + H/2 so its foot rests on the deck. The crow's nest
                // goes at 78% of the height; for the 27-high middle mast that puts it at about
                // 23.66.
                SeaCube(root, new Vector3(0f, 2.6f + mastH[m] * 0.5f, mastZ[m]), new Vector3(0.7f, mastH[m], 0.7f), deck, false);
                SeaCube(root, new Vector3(0f, 2.6f + mastH[m] * 0.78f, mastZ[m]), new Vector3(2.2f, 0.6f, 2.2f), hullDark, false);
                for (int yard = 0; yard < 2; yard++)
                {
                    // The lower yard sits at 38% of mast height and the upper at 68%. Width
                    // shrinks by 0.6 per mast. For m=1 and yard=0: y = 2.6 + 27 × 0.38 = 12.86 and
                    // width = 10.4, so the spar at y + 3.4 = 16.26 is 11.6 long.
                    float y = 2.6f + mastH[m] * (0.38f + yard * 0.3f);
                    float width = (yard == 0 ? 11f : 8.5f) - m * 0.6f;
                    SeaCube(root, new Vector3(0f, y + 3.4f, mastZ[m]), new Vector3(width + 1.2f, 0.35f, 0.35f), deck, false);
                    int cols = 5;
                    int rows = 3;
                    for (int col = 0; col < cols; col++)
                    {
                        for (int row = 0; row < rows; row++)
                        {
                            // The hash is deterministic, so the same sail cells are cut out on
                            // every build. For m=0, yard=0, col=0, row=0 it is 0, which makes a
                            // hole; col=1 gives 7, so that cell is kept.
                            int hash = (m * 31 + yard * 17 + col * 7 + row * 13) % 9;
                            if (hash == 0 || hash == 4)
                                continue; // holes in the sail
                            // Columns are centred across the width. Rows step down by 2.1 from y +
                            // 3, so the top row spans y + 0.9 to y + 3, just under the spar.
                            float px = -width * 0.5f + (col + 0.5f) * width / cols;
                            float py = y + 3f - (row + 0.5f) * 2.1f;
                            // Only bottom-row cells with an odd hash are shortened to 1.3. The
                            // (2.1 - h) * 0.5 shift then raises their centre by 0.4, so the top
                            // edge stays level with the full cells and the bottom looks ragged.
                            float h = row == rows - 1 && hash % 2 == 1 ? 1.3f : 2.1f;
                            // Each lower row is pushed 0.25 further forward to suggest billowing.
                            // The extra 0.02 in width overlaps neighbouring panels to avoid gaps,
                            // and (col + row) % 2 alternates the two sail shades in a checker.
                            SeaCube(root, new Vector3(px, py + (2.1f - h) * 0.5f, mastZ[m] + 0.5f + row * 0.25f), new Vector3(width / cols + 0.02f, h, 0.12f), (col + row) % 2 == 0 ? sail : sailDark, false);
                        }
                    }
                }
                // A small glowing block hangs on each mast at 30% of its height, offset to +x.
                SeaCube(root, new Vector3(1f, 2.6f + mastH[m] * 0.3f, mastZ[m]), new Vector3(0.5f, 0.7f, 0.5f), glow, true);
            }

            // black flag with skull
            SeaCube(root, new Vector3(1.4f, 2.6f + mastH[1] + 0.6f, mastZ[1]), new Vector3(2.4f, 1.4f, 0.08f), VoxelFactory.Hex("101012"), false);
            // The black flag and its skull patch sit just above the tallest mast (mastH[1] = 27,
            // top at 29.6); the skull is 0.06 in front of the flag.
            SeaCube(root, new Vector3(1.4f, 2.6f + mastH[1] + 0.6f, mastZ[1] + 0.06f), new Vector3(0.6f, 0.6f, 0.04f), bone, false);

            // The point light sits 8 units up in the middle of the ship with a 45-unit range.
            // Because it is parented to root, it sinks with the ship.
            Light light = new GameObject("GhostGlow").AddComponent<Light>();
            light.transform.SetParent(root, false);
            light.transform.localPosition = new Vector3(0f, 8f, 0f);
            light.type = LightType.Point;
            light.range = 45f;
            light.intensity = 2.4f;
            light.color = glow;

            // The captain is built last, as a child of the ship pivot, so it moves with the hull.
            BuildDavyJones(sb, root, glow);
        }

        // Ghost captain standing on the sterncastle.
        private void BuildDavyJones(SeaBoss sb, Transform ship, Color glow)
        {
            // With y = 6.25, the captain's feet rest exactly on the sterncastle deck top (6.15 +
            // 0.2/2).
            Transform captain = VoxelFactory.Pivot(ship, new Vector3(0f, 6.25f, -13f), "GhostCaptain");
            sb.captain = captain;
            Color coat = VoxelFactory.Hex("2a2440");
            Color coatDark = VoxelFactory.Hex("1a1628");
            Color bone = VoxelFactory.Hex("dcd6c2");
            Color boneDark = VoxelFactory.Hex("a8a28c");
            Color black = VoxelFactory.Hex("16141c");
            Color steel = VoxelFactory.Hex("b8c0c8");
            Color iron = VoxelFactory.Hex("3a3c44");

            // boots and legs
            foreach (float side in new float[] { -1f, 1f })
            {
                // Offsets follow a 1.6 scale; for example, side * 0.35 * 1.6 puts the legs at x =
                // ±0.56.
                SeaCube(captain, new Vector3(side * 0.35f * 1.6f, 0.4f, 0.080000006f), new Vector3(0.8f, 0.8f, 1.12f), black, false);
                SeaCube(captain, new Vector3(side * 0.35f * 1.6f, 1.52f, 0f), new Vector3(0.71999997f, 1.6f, 0.8f), coatDark, false);
            }
            // torso and coat
            SeaCube(captain, new Vector3(0f, 3.36f, 0f), new Vector3(2.4f, 2.5600002f, 1.4399999f), coat, false);
            SeaCube(captain, new Vector3(0f, 1.9200001f, -0.080000006f), new Vector3(2.5600002f, 1.4399999f, 1.6f), coat, false);
            for (int i = 0; i < 4; i++)
            {
                // The four coat tails spread from x = -0.96 to 0.96 in 0.64 steps.
                SeaCube(captain, new Vector3((-0.6f + i * 0.4f) * 1.6f, 1.088f, 0.48000002f), new Vector3(0.352f, 0.28800002f, 0.192f), coatDark, false);
            }
            // ribs
            for (int i = 0; i < 3; i++)
            {
                // The ribs sit at y 3.2, 3.552 and 3.904, just in front of the torso's front face
                // at z 0.72.
                SeaCube(captain, new Vector3(0f, (2f + i * 0.22f) * 1.6f, 0.736f), new Vector3(0.8f, 0.112f, 0.064f), bone, false);
            }
            // belt and buckle
            SeaCube(captain, new Vector3(0f, 2.592f, 0.768f), new Vector3(1.9200001f, 0.192f, 0.080000006f), iron, false);
            SeaCube(captain, new Vector3(0f, 2.592f, 0.816f), new Vector3(0.32000002f, 0.32000002f, 0.064f), steel, false);
            // shoulders
            foreach (float side in new float[] { -1f, 1f })
            {
                SeaCube(captain, new Vector3(side * 0.85f * 1.6f, 4.56f, 0f), new Vector3(0.8f, 0.4f, 1.2800001f), iron, false);
            }
            // sword arm
            SeaCube(captain, new Vector3(1.52f, 3.5200002f, 0.16000001f), new Vector3(0.64000005f, 1.9200001f, 0.71999997f), coat, false);
            // The blade is long along z and tilted -30° about x, so it points forward and down
            // from the sword arm.
            SeaCube(captain, new Vector3(1.6f, 2.24f, 0.96000004f), new Vector3(0.192f, 0.16000001f, 2.5600002f), VoxelFactory.Hex("c8d0d0"), false).transform.localRotation = Quaternion.Euler(-30f, 0f, 0f);

            // lantern arm
            Transform lantern = VoxelFactory.Pivot(captain, new Vector3(-1.52f, 4.4f, 0.080000006f), "SoulLantern");
            // The lantern arm is its own pivot at the shoulder, stored in sb.claw. All its pieces
            // hang at negative y below that pivot, so rotating the pivot swings arm and lantern
            // together.
            sb.claw = lantern;
            SeaCube(lantern, new Vector3(0f, -0.8f, 0f), new Vector3(0.672f, 1.6f, 0.71999997f), coat, false);
            SeaCube(lantern, new Vector3(0f, -1.7600001f, 0.080000006f), new Vector3(0.48000002f, 0.4f, 0.48000002f), bone, false);
            SeaCube(lantern, new Vector3(0f, -2.16f, 0.192f), new Vector3(0.080000006f, 0.4f, 0.080000006f), iron, false);
            SeaCube(lantern, new Vector3(0f, -2.592f, 0.192f), new Vector3(0.57600003f, 0.096f, 0.57600003f), iron, false);
            // The glowing cage is sandwiched between two iron plates at -2.592 and -3.328.
            SeaCube(lantern, new Vector3(0f, -2.96f, 0.192f), new Vector3(0.48000002f, 0.64000005f, 0.48000002f), glow, true);
            SeaCube(lantern, new Vector3(0f, -3.3279998f, 0.192f), new Vector3(0.57600003f, 0.096f, 0.57600003f), iron, false);

            // skull and jaw
            SeaCube(captain, new Vector3(0f, 5.472f, 0f), new Vector3(1.52f, 1.2800001f, 1.4399999f), bone, false);
            SeaCube(captain, new Vector3(0f, 4.768f, 0.128f), new Vector3(1.12f, 0.352f, 1.12f), boneDark, false);
            for (int i = 0; i < 4; i++)
            {
                // The four teeth sit at x = -0.336, -0.112, 0.112 and 0.336 on the jaw's front.
                SeaCube(captain, new Vector3((-0.21f + i * 0.14f) * 1.6f, 4.96f, 0.72800004f), new Vector3(0.14400001f, 0.16000001f, 0.048f), bone, false);
            }
            SeaCube(captain, new Vector3(0f, 5.248f, 0.736f), new Vector3(0.192f, 0.192f, 0.048f), black, false);
            // glowing eye sockets
            foreach (float side in new float[] { -1f, 1f })
            {
                SeaCube(captain, new Vector3(side * 0.22f * 1.6f, 5.6f, 0.72800004f), new Vector3(0.384f, 0.32000002f, 0.048f), black, false);
                // Each glow sits 0.024 in front of its black socket, so it shows inside the dark
                // recess.
                SeaCube(captain, new Vector3(side * 0.22f * 1.6f, 5.6f, 0.75200003f), new Vector3(0.16000001f, 0.128f, 0.048f), glow, true);
            }
            // cape strips
            for (int i = 0; i < 5; i++)
            {
                float x = (-0.6f + i * 0.3f) * 1.6f;
                // Each cape strip gets its own pivot behind the shoulders at z -0.8, with its
                // geometry hanging below. Rotating a pivot swings its strip from the top.
                Transform strip = VoxelFactory.Pivot(captain, new Vector3(x, 4.7200003f, -0.8f), "CapeStrip");
                // Odd strips are longer and the length drops away from the centre. i=0 and i=4
                // give 1.856, i=1 and i=3 give 2.608, and i=2 gives 2.24.
                float len = (1.4f + i % 2 * 0.35f - Mathf.Abs(i - 2) * 0.12f) * 1.6f;
                SeaCube(strip, new Vector3(0f, -len * 0.5f, 0f), new Vector3(0.41599998f, len, 0.096f), i % 2 == 0 ? coatDark : coat, false);
                SeaCube(strip, new Vector3(0f, -len - 0.096f, 0f), new Vector3(0.224f, 0.224f, 0.080000006f), coatDark, false);
                // The strips go into sb.beard, the same list SinkSeaBoss clears once the boss is
                // gone.
                sb.beard.Add(strip);
            }
            // hat with band and feather
            SeaCube(captain, new Vector3(0f, 6.2400002f, 0f), new Vector3(2.4f, 0.192f, 2.08f), black, false);
            SeaCube(captain, new Vector3(0f, 6.6400003f, -0.080000006f), new Vector3(1.52f, 0.64000005f, 1.36f), black, false);
            SeaCube(captain, new Vector3(0f, 6.4f, -0.080000006f), new Vector3(1.552f, 0.128f, 1.3920001f), steel, false);
            // The feather is tilted back and sideways from the top of the hat.
            SeaCube(captain, new Vector3(0.56f, 7.12f, -0.4f), new Vector3(0.192f, 0.96000004f, 0.28800002f), VoxelFactory.Hex("8a8a96"), false).transform.localRotation = Quaternion.Euler(-35f, 0f, -20f);
        }

        private void OnSeaBossDied(Fighter victim)
        {
            // This is a linear search for the SeaBoss whose fighter died; any other fighter just
            // gets removed after 1.6 seconds.
            SeaBoss sb = null;
            foreach (SeaBoss candidate in seaBosses)
            {
                if (candidate.f == victim)
                {
                    sb = candidate;
                    break;
                }
            }
            if (sb == null)
            {
                StartCoroutine(RemoveLater(victim, 1.6f));
                return;
            }
            // Pending sea events for this boss are dropped, it is marked not awake, and its
            // respawn time is set 90 seconds ahead.
            seaEvts.RemoveAll(e => e.sb == sb);
            sb.awake = false;
            sb.respawnAt = Time.time + 90f;
            if (boss == victim)
                boss = null;
            // Sinking starts before the reward checks, so the ship goes down even when the hero is
            // dead or too far away to be rewarded.
            StartCoroutine(SinkSeaBoss(sb, victim));
            if (player == null || !player.IsAlive)
                return;
            // Distance is measured on the flat xz plane; a hero beyond HeroRaidDrop gets no
            // reward.
            if (Combat.Flat(victim.transform.position - player.transform.position).magnitude > HeroRaidDrop)
                return;
            // Loot uses the victim's level and spawns at the hero's position, not at the wreck.
            RewardSeaBoss(sb.def, victim.level, player.transform.position);
        }

        private IEnumerator SinkSeaBoss(SeaBoss sb, Fighter f)
        {
            Transform vis = sb.vis;
            // The start position is captured now because f is destroyed at the end; a null fighter
            // falls back to the origin.
            Vector3 p0 = f != null ? f.transform.position : Vector3.zero;
            Fx.Flash(Color.white, 0.5f);
            Fx.Shake(1.2f, 1f);
            Sfx.Play(Snd.UltBoom, 1f, 0.5f, 0f);
            float t = 0f;
            // The loop runs for up to 5 seconds and stops early if vis is destroyed. A kraken
            // sinks 3.5 units/s (17.5 in total) and only pitches at 4°/s; the ship sinks 2.6
            // units/s (13 in total), pitching 7°/s and rolling 9°/s.
            while (t < 5f && vis != null)
            {
                t += Time.deltaTime;
                vis.localPosition += Vector3.down * (sb.kraken ? 3.5f : 2.6f) * Time.deltaTime;
                vis.localRotation = vis.localRotation * Quaternion.Euler((sb.kraken ? 4f : 7f) * Time.deltaTime, 0f, (sb.kraken ? 0f : 9f) * Time.deltaTime);
                // The per-frame chance scales with deltaTime, which gives about eight splash
                // bursts per second whatever the frame rate, within 10 units of the start point.
                if (UnityEngine.Random.value < Time.deltaTime * 8f)
                {
                    using (NetSync.Local())
                    {
                        Fx.Burst(SeaY(p0, 0.25f) + new Vector3(UnityEngine.Random.Range(-10f, 10f), 0f, UnityEngine.Random.Range(-10f, 10f)), sb.kraken ? VoxelFactory.Hex("e8f8ff") : sb.def.fx, 10, 5f, 0.2f, 0.8f, 8f, 0.6f, null);
                    }
                }
                yield return null;
            }
            if (f != null)
            {
                // Once sunk, the fighter is taken out of the fighter list, boss is cleared again
                // in case it was set meanwhile, and the GameObject is destroyed.
                fighters.Remove(f);
                if (boss == f)
                    boss = null;
                Destroy(f.gameObject);
            }
            // References are cleared only while sb.f still holds this fighter; if sb.f now points
            // at a different fighter, its lists are left untouched.
            if (sb.f == f)
            {
                sb.f = null;
                sb.tents.Clear();
                sb.beard.Clear();
            }
        }

        private void RewardSeaBoss(MonsterDef d, int level, Vector3 pos)
        {
            int xp = MonsterDefs.Xp(d, level);
            // Gold is 900 plus 25 per level; a level-20 boss pays 1400.
            int gold = 900 + level * 25;
            Save.gold += gold;
            Save.kills++;
            Save.giantKills++;
            Fx.Text("+" + xp + " XP", pos + Vector3.up * 3.2f, new Color(0.78f, 0.62f, 1f), 0.7f, 1.6f);
            Fx.Text("+" + gold + " Ygras", pos + Vector3.up * 2.7f, Gui.Accent, 0.65f, 1.6f);

            // One piece is guaranteed at Epic, upgraded to Legendary 30% of the time. A second
            // piece uses a normal boss rarity roll and is forced to Weapon 40% of the time,
            // otherwise its type is left null. Then comes an Epic or Legendary rune (25%
            // Legendary), plus a 25% chance of a boss set piece.
            GiveItem(ItemGen.Equipment(rng, level, rng.NextDouble() < 0.3 ? Rarity.Legendary : Rarity.Epic, null, false, false), pos, false);
            Rarity rarity = ItemGen.RollRarity(rng, level, true, false, true);
            ItemType? type = rng.NextDouble() < 0.4 ? ItemType.Weapon : (ItemType?)null;
            GiveItem(ItemGen.Equipment(rng, level, rarity, type, false, false), pos, false);
            GiveItem(ItemGen.Rune(rng, level, rng.NextDouble() < 0.25 ? Rarity.Legendary : Rarity.Epic, Element.None), pos, false);
            if (rng.NextDouble() < 0.25)
                GiveItem(ItemGen.BossSetPiece(rng, level, -1, null), pos, false);

            // rng.Next(4) returns 0 to 3, so the hero gets 4 to 7 embers.
            int embers = 4 + rng.Next(4);
            Save.mats[PEmber] += embers;
            GainPop(PEmber, embers);

            // The banner shows only the part of the name before its first comma, upper-cased.
            Fx.Banner(d.name.Split(',')[0].ToUpperInvariant() + " FOI DERROTADO!", "tesouro dos mares  •  equipamento épico garantido", d.fx, 4f);
            Fx.SlowMo(1.5f);
            Sfx.Play(Snd.Victory, 1f, 0.9f, 0f);
            AddChat("Sistema", d.name + " foi derrotado! Ele volta a assombrar o mar em 10 minutos.", d.fx);
            GainXp(xp);
            SharePartyXp(xp, pos);
            // Weapon XP is 60% of the boss XP, rounded; for example, 1000 XP gives 600.
            GainWeaponXp(Mathf.RoundToInt(xp * 0.6f));
            TryDropBossHat(d, level, pos);
            // The world is saved only after every reward above has been applied.
            WorldSave.Save();
        }

        // Test helper: put the hero on a galleon in deep water near a sea boss.
        private void DebugSailTo(int which)
        {
            // Sea bosses are ensured before the index check, so a valid index can be used even on
            // first call; an out-of-range index or a missing hero does nothing.
            EnsureSeaBosses();
            if (which < 0 || which >= seaBosses.Count || player == null)
                return;
            SeaBoss target = seaBosses[which];
            if (inDungeon)
                LeaveDungeon(false);
            if (inSky)
                GoSky(false);
            // The hero is given a boat and a galleon and switched to ship type 1 before the boat
            // is rebuilt.
            Save.hasBoat = true;
            Save.hasGalleon = true;
            Save.shipType = 1;

            // The fallback spot is 75 units toward -z from the boss home. The loop tests 16 points
            // on a 75-unit circle at 22.5° steps, starting at +x, and takes the first whose centre
            // and four neighbours 6 units away are all deep. If none qualifies, the fallback is
            // used without checking.
            Vector3 spot = target.home + new Vector3(0f, 0f, -75f);
            for (int i = 0; i < 16; i++)
            {
                float ang = i / 16f * Mathf.PI * 2f;
                Vector3 p = target.home + new Vector3(Mathf.Cos(ang), 0f, Mathf.Sin(ang)) * 75f;
                if (gen.IsDeep(p.x, p.z) && gen.IsDeep(p.x + 6f, p.z) && gen.IsDeep(p.x - 6f, p.z) && gen.IsDeep(p.x, p.z + 6f) && gen.IsDeep(p.x, p.z - 6f))
                {
                    spot = p;
                    break;
                }
            }
            Vector3 dir = Combat.Flat(target.home - spot);
            Save.boatX = spot.x;
            Save.boatZ = spot.z;
            // atan2(x, z) turns the boat to face the boss home; a spot due -z of home gives dir
            // (0, 0, 75) and a yaw of 0.
            Save.boatYaw = Mathf.Atan2(dir.x, dir.z) * Mathf.Rad2Deg;
            // If the hero is already aboard, the boarding state is dropped and the hero unfrozen
            // before the boat is rebuilt and boarded again.
            if (onBoat)
            {
                onBoat = false;
                player.frozen = false;
            }
            BuildBoat();
            player.Teleport(new Vector3(spot.x, 2f, spot.z));
            lastLandPos = Vector3.zero;
            Board();
            if (CameraRig.I != null && boat != null)
                CameraRig.I.SnapTo(boat.position + Vector3.up, CameraRig.I.followDist);
            if (target.f == null)
                target.respawnAt = 0f;
            AddChat("Sistema", "Navegando até " + target.def.name + ". Siga em frente (W).", Color.magenta);
        }
    }
}
