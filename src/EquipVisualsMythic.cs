using UnityEngine;

namespace SelvaNex
{
    /// <summary>Mythic set chest/arms/legs visuals. kind "mythic_blood" = the bloodthirsty leather set;
    /// kind "mythic_dark" = the heretic demonic set.
    /// Each piece reads its own set's kind and reskins EVERY detail - nothing leaks across sets,
    /// so each one carries its own feel instead of being a recolour of the other:
    /// blood = tattered snow-leather and turquoise, sculpted crimson armour, revealing the abs.
    /// demon = black steel, burgundy silk trim, GLOWING VIOLET SIGILS on every plate and tassel
    /// (a cloth set - switching to it sheds the plate look), plus a spiked horned crown.</summary>
    public static partial class EquipVisuals
    {
        // ---------- HERETIC: blackened-iron head - snarling maw, corpse-bone teeth, VIOLET EYES ----------
        private static void HeadDark(Transform g, MythicSets.Pal p)
        {
            // head seated on the model neck so it tracks the turn (only the body leans); hood swept back clear
            Q(g, V(0f, 0.38f, -0.01f), V(0.60f, 0.50f, 0.58f), p.plate, MK.Plate);            // cowl
            // The crown plate sits just above the 0.25 half height of the cowl, centred at 0.38,
            // so it caps the head.
            Q(g, V(0f, 0.665f, -0.04f), V(0.48f, 0.07f, 0.48f), p.plateHi, MK.Plate);        // crown
            Q(g, V(0f, 0.34f, 0.294f), V(0.50f, 0.40f, 0.04f), p.plateHi, MK.Plate);         // brow + nose
            Q(g, V(0f, 0.29f, 0.322f), V(0.06f, 0.26f, 0.03f), p.plate, MK.Plate);           // nose ridge
            Q(g, V(0f, 0.15f, 0.29f), V(0.13f, 0.13f, 0.06f), p.plate, MK.Plate, V(0f, 0f, 45f)); // jaw wedge
            // Sd holds the side signs; each loop body draws a mirrored pair.
            foreach (float s in Sd)
            {   // corpse-bone teeth under the brow
                Q(g, V(s * 0.115f, 0.385f, 0.318f), V(0.15f, 0.028f, 0.012f), p.hot, MK.Hot, V(0f, 0f, s * 10f));
            }
            Q(g, V(0f, 0.27f, 0.34f), V(0.014f, 0.13f, 0.01f), p.glow, MK.Glow);             // stitched seam, chin to throat
            Q(g, V(0f, 0.47f, 0.318f), V(0.014f, 0.12f, 0.008f), p.glow, MK.Glow);           // seam, brow to crest
            foreach (float s in Sd)
            {   // violet sigil forks climbing the face ((  ))
                Q(g, V(s * 0.065f, 0.48f, 0.318f), V(0.012f, 0.10f, 0.008f), p.glow, MK.Glow, V(0f, 0f, -s * 28f));
            }
            foreach (float s in Sd)
            {   // sweeping cheek plates with a lit edge
                Q(g, V(s * 0.31f, 0.30f, 0.05f), V(0.04f, 0.26f, 0.36f), p.plateHi, MK.Plate);
                Q(g, V(s * 0.334f, 0.33f, 0.06f), V(0.008f, 0.014f, 0.26f), p.glow, MK.Glow);
            }
            // spiked warlord crown along the ridge + horns sweeping back down the forehead and temples
            Spike(g, V(0f, 0.68f, 0.17f), V(-12f, 0f, 0f), 0.25f, 0.075f, p.plate, MK.Plate, 3, p.trim, MK.Trim);
            foreach (float s in Sd)
            {
                Spike(g, V(s * 0.17f, 0.66f, 0.12f), V(-18f, 0f, -s * 24f), 0.19f, 0.06f, p.plate, MK.Plate, 2, p.trim, MK.Trim);
                Spike(g, V(s * 0.22f, 0.62f, -0.12f), V(-48f, 0f, -s * 36f), 0.21f, 0.06f, p.plateHi, MK.Plate, 2);
            }

            // backswept plume tied at the back of the head - 8 alternating segments trailing back
            for (int i = 0; i < 8; i++)
            {
                // Dividing by 7 with eight segments makes t run exactly from 0 at the first
                // segment to 1 at the last.
                float t = i / 7f;                                                    // 0 = tie, 1 = streamer tip
                // The sine over 0.8 of pi lifts the plume about 0.1 early on, while the t squared
                // term pulls it down by up to 0.5, so the tip ends at roughly 0.74 + 0.06 - 0.5 =
                // 0.30, which is the height of the flame notches placed below.
                float y = 0.74f + Mathf.Sin(t * Mathf.PI * 0.8f) * 0.10f - t * t * 0.50f; // rises a beat, then sweeps DOWN
                float z = -0.04f - t * 0.60f;                                        // piled back off the head
                float w = 0.13f - t * 0.06f;                                         // ribbed, tapering
                // Even and odd segments swap accent and accentDk to make the plume read as ribbed;
                // the small sine x offset gives it a slight side-to-side wave.
                Q(g, V(Mathf.Sin(t * 5f) * 0.02f, y, z), V(w, 0.10f, 0.15f), i % 2 == 0 ? p.accent : p.accentDk,
                    MK.Cloth, V(-20f - t * 70f, 0f, 0f));
            }
            foreach (float s in Sd)
            {   // flame notches at the back of the plume
                // The notches sit at y 0.30 and z -0.62, near where the last plume segment ends at
                // z -0.64.
                Q(g, V(s * 0.07f, 0.30f, -0.62f), V(0.05f, 0.18f, 0.05f), p.accent, MK.Cloth, V(-30f, 0f, s * 20f));
            }
        }

        // mythic chest: torso by kind, tassets on the hips, then both arms
        private static void MythChest(CharacterModel m, Transform g, Item it, float tw, float td)
        {
            // The palette is stored on MythicKit.pal before any piece is built, so helpers that
            // read the shared palette see this item's set; the dark/blood switch below compares
            // the palette id, not the item, so a set id other than "mythic_dark" always falls
            // through to the blood look.
            MythicSets.Pal p = MythicKit.pal = MythicPal(it);
            bool dark = p.id == "mythic_dark";
            // the bloodthirsty set is sliced snow-leather with crimson plates + glowing seams;
            // the heretic set is near-full-coverage demon plate.
            if (dark) TorsoDark(g, p, tw, td); else TorsoBlood(g, p, tw, td);
            Tassets(Group(m.hips), p, tw, td, dark);
            // Forearm width differs by body type, 0.16 female and 0.21 male, and is passed on as
            // aw to the arm and gauntlet builders.
            float ew = m.female ? 0.16f : 0.21f;                                  // forearms, matching the base chest
            foreach (Transform arm in new Transform[] { m.armL, m.armR })
            {
                // A model missing an arm simply skips that side; nothing else depends on both arms
                // existing.
                if (arm == null) continue;
                // sx is +1 for the right arm and -1 for the left, mirroring every outboard offset
                // and z-rotation in the arm builders.
                float sx = (arm == m.armR) ? 1f : -1f;
                Transform ag = Group(arm);
                if (dark) ArmDark(ag, p, ew, sx); else ArmBlood(ag, p, ew, sx);
            }
        }

        // shoulder protector yoke + neck mantle
        private static void Collar(Transform g, MythicSets.Pal p, float F)
        {
            Q(g, V(0f, 0.68f, -0.275f), V(0.46f, 0.18f, 0.06f), p.plate, MK.Plate, V(-18f, 0f, 0f));     // shoulder yoke
            Q(g, V(0f, 0.775f, -0.305f), V(0.48f, 0.025f, 0.066f), p.trim, MK.Trim, V(-18f, 0f, 0f));    // yoke lip
            foreach (float s in Sd)
            {   // side mantle drapes + front collar plates
                Q(g, V(s * 0.275f, 0.655f, -0.03f), V(0.05f, 0.15f, 0.28f), p.plate, MK.Plate, V(0f, 0f, -s * 16f));
                Q(g, V(s * 0.09f, 0.585f, F + 0.016f), V(0.17f, 0.055f, 0.04f), p.plateHi, MK.Plate, V(0f, 0f, s * 22f));
                Q(g, V(s * 0.088f, 0.555f, F + 0.02f), V(0.16f, 0.014f, 0.035f), p.trim, MK.Trim, V(0f, 0f, s * 22f));
            }
        }

        // ---------- DEEP RED: gluttony's tattered snow-leather over a sculpted crimson chest ----------
        private static void TorsoBlood(Transform g, MythicSets.Pal p, float tw, float td)
        {
            // F is the front face half a torso depth out plus 0.005, and B mirrors it; every front
            // detail is placed at F plus a small offset so it sits just proud of the under-layer
            // instead of z-fighting with it. With td 0.3, F is 0.155 and B is -0.155.
            float hx = tw * 0.5f, F = td * 0.5f + 0.005f, B = -F;
            // The under-layer is 0.01 wider and deeper than the base torso so it covers the
            // model's own chest blocks before any plate is laid on top.
            Q(g, V(0f, 0.31f, 0f), V(tw + 0.01f, 0.58f, td + 0.01f), p.under, MK.Under);   // snow-cloth torso under

            // Collar takes F so its front plates follow the torso's front face; it must be called
            // after F is known and draws the same yoke for both sets.
            Collar(g, p, F);
            foreach (float s in Sd)
            {   // spikes flaring off the shoulders
                Spike(g, V(s * 0.16f, 0.72f, -0.29f), V(-32f, 0f, -s * 30f), 0.28f, 0.07f, p.trim, MK.Trim, 3, p.plateHi, MK.Plate);
            }

            // sculpted crimson ribs with turquoise growth seams
            foreach (float s in Sd)
            {
                Transform r = Framed(g, V(s * hx * 0.46f, 0.47f, F + 0.02f), V(0f, s * 10f, s * -4f),
                    V(hx * 0.86f, 0.19f, 0.045f), p.plate, MK.Plate, p.trim, 0.014f);
                // Offsets on the rib plate are local to the framed child r, so depth is taken from
                // the plate's own front face rather than the torso's F.
                float fz = MythicKit.FrontZ(0.045f);
                Q(r, V(s * 0.02f, -0.07f, fz + 0.012f), V(hx * 0.7f, 0.05f, 0.03f), p.plateHi, MK.Plate, V(0f, 0f, s * -6f));
                Q(r, V(-s * 0.02f, 0.035f, fz + 0.004f), V(hx * 0.5f, 0.012f, 0.008f), p.trimDk, MK.Trim, V(0f, 0f, s * 20f));
            }
            // sternum strap
            Q(g, V(0f, 0.37f, F + 0.06f), V(0.05f, 0.34f, 0.05f), p.trim, MK.Trim);             // silver spine
            Q(g, V(0f, 0.53f, F + 0.07f), V(0.11f, 0.11f, 0.04f), p.trim, MK.Trim, V(0f, 0f, 45f));
            Q(g, V(0f, 0.53f, F + 0.09f), V(0.065f, 0.065f, 0.02f), p.glow, MK.Hot, V(0f, 0f, 45f));
            Q(g, V(0f, 0.53f, F + 0.074f), V(0.17f, 0.03f, 0.03f), p.trimDk, MK.Trim);          // yoke shadow

            // armour tiers over the abdomen, each lined with a glowing seam
            for (int t = 0; t < 3; t++)
            {
                // Each tier drops 0.095, narrows by a tenth of the half width and steps 0.006
                // back, so lower tiers tuck under the one above: tier 0 is 0.82 of hx at y 0.33,
                // tier 2 is 0.62 of hx at y 0.14.
                float y = 0.33f - t * 0.095f, wt = hx * (0.82f - t * 0.1f), fz = F + 0.03f - t * 0.006f;
                foreach (float s in Sd)
                {
                    // The same hinge rotation is used for the plate, its trim and its seam so the
                    // three stay aligned; s mirrors the tilt between the two sides.
                    Vector3 hing = V(0f, s * 6f, s * 14f);
                    Q(g, V(s * wt * 0.5f, y, fz), V(wt, 0.075f, 0.03f), t % 2 == 0 ? p.plate : p.plateHi, MK.Plate, hing);
                    Q(g, V(s * wt * 0.5f, y - 0.042f, fz + 0.004f), V(wt * 0.96f, 0.014f, 0.028f), p.trim, MK.Trim, hing);
                    Q(g, V(s * wt * 0.5f, y - 0.056f, fz - 0.004f), V(wt * 0.9f, 0.01f, 0.02f), p.glow, MK.Glow, hing);
                }
            }
            // side ribs
            foreach (float s in Sd)
            {
                for (int t = 0; t < 2; t++)
                {
                    float y = 0.42f - t * 0.15f;
                    Q(g, V(s * (hx + 0.012f), y, 0f), V(0.03f, 0.12f, td * 0.85f),
                        t % 2 == 0 ? p.plate : p.plateDk, MK.Plate, V(0f, 0f, s * -8f));
                    Q(g, V(s * (hx + 0.02f), y - 0.06f, 0f), V(0.02f, 0.016f, td * 0.8f), p.trim, MK.Trim);
                }
            }

            // belt + buckle + studs
            Q(g, V(0f, 0.075f, 0f), V(tw + 0.05f, 0.07f, td + 0.05f), p.leather, MK.Under);     // leather belt
            Q(g, V(0f, 0.075f, F + 0.035f), V(0.1f, 0.1f, 0.03f), p.trim, MK.Trim, V(0f, 0f, 45f));
            Q(g, V(0f, 0.075f, F + 0.052f), V(0.05f, 0.05f, 0.02f), p.accent, MK.Blade, V(0f, 0f, 45f));
            foreach (float s in Sd)
            {
                for (int k = 0; k < 2; k++)
                {
                    Q(g, V(s * (0.15f + k * 0.1f), 0.075f, F + 0.03f), V(0.03f, 0.03f, 0.02f), p.trim, MK.Trim);
                }
            }

            // back plate with a spine strip
            Framed(g, V(0f, 0.38f, B + 0.004f), V(0f, 180f, 0f), V(tw * 0.7f, 0.30f, 0.026f),
                p.plate, MK.Plate, p.trim, 0.014f);
            Q(g, V(0f, 0.37f, B - 0.03f), V(0.045f, 0.28f, 0.02f), p.trim, MK.Trim);
        }

        // ---------- HERETIC: demonic plate over a demon cloth bodysuit ----------
        private static void TorsoDark(Transform g, MythicSets.Pal p, float tw, float td)
        {
            // Same front/back planes as the blood torso, so both sets line up with the shared
            // Collar and the tassets on the hips.
            float hx = tw * 0.5f, F = td * 0.5f + 0.005f, B = -F;
            Q(g, V(0f, 0.31f, 0f), V(tw + 0.01f, 0.58f, td + 0.01f), p.under, MK.Under);

            Collar(g, p, F);
            foreach (float s in Sd)
            {   // abyss pauldrons
                Spike(g, V(s * 0.12f, 0.73f, -0.29f), V(-22f, 0f, -s * 18f), 0.26f, 0.065f, p.plate, MK.Plate, 2, p.plateHi, MK.Plate);
                Spike(g, V(s * 0.21f, 0.7f, -0.27f), V(-40f, 0f, -s * 48f), 0.22f, 0.06f, p.plateHi, MK.Plate, 2);
            }

            // near-full-coverage chest plates - and the demon's violet SIGIL on each:
            // two forked rune-strokes + a short upright stroke
            foreach (float s in Sd)
            {
                Transform rib = Framed(g, V(s * hx * 0.46f, 0.47f, F + 0.02f), V(0f, s * 12f, s * -6f),
                    V(hx * 0.86f, 0.20f, 0.045f), p.plate, MK.Plate, p.trim, 0.012f);
                // The extra 0.004 lifts the sigil strokes clear of the plate face so the glow is
                // not hidden inside the plate.
                float fz = MythicKit.FrontZ(0.045f) + 0.004f;
                Q(rib, V(-s * 0.02f, 0.01f, fz), V(hx * 0.6f, 0.012f, 0.008f), p.glow, MK.Glow, V(0f, 0f, s * 22f));
                Q(rib, V(s * 0.07f, -0.04f, fz), V(hx * 0.32f, 0.012f, 0.008f), p.glow, MK.Glow, V(0f, 0f, -s * 30f));
                Q(rib, V(-s * 0.08f, 0.06f, fz), V(0.012f, 0.07f, 0.008f), p.glow, MK.Glow, V(0f, 0f, s * 15f));
            }
            // sternum blade
            Q(g, V(0f, 0.38f, F + 0.06f), V(0.05f, 0.32f, 0.05f), p.plateHi, MK.Plate);
            Q(g, V(0f, 0.53f, F + 0.07f), V(0.11f, 0.11f, 0.04f), p.trim, MK.Trim, V(0f, 0f, 45f));
            Q(g, V(0f, 0.53f, F + 0.09f), V(0.065f, 0.065f, 0.02f), p.hot, MK.Hot, V(0f, 0f, 45f));
            Q(g, V(0f, 0.23f, F + 0.05f), V(0.014f, 0.22f, 0.01f), p.glow, MK.Glow);

            // abdominal plate tiers, each seamed GLOWING underneath
            for (int t = 0; t < 3; t++)
            {
                // Tiers start at 0.84 of hx here against 0.82 on the blood torso, so the dark
                // plates cover slightly more of the abdomen.
                float y = 0.33f - t * 0.095f, wt = hx * (0.84f - t * 0.1f), fz = F + 0.03f - t * 0.006f;
                foreach (float s in Sd)
                {
                    Vector3 hing = V(0f, s * 6f, s * 16f);
                    Q(g, V(s * wt * 0.5f, y, fz), V(wt, 0.072f, 0.03f), t % 2 == 0 ? p.plate : p.plateHi, MK.Plate, hing);
                    Q(g, V(s * wt * 0.5f, y - 0.046f, fz + 0.006f), V(wt * 0.92f, 0.016f, 0.026f), p.glow, MK.Glow, hing);
                }
            }
            foreach (float s in Sd)
            {   // side ribs with the inner seam lit
                for (int t = 0; t < 2; t++)
                {
                    Q(g, V(s * (hx + 0.012f), 0.42f - t * 0.15f, 0f), V(0.03f, 0.12f, td * 0.85f),
                        t % 2 == 0 ? p.plate : p.plateHi, MK.Plate, V(0f, 0f, s * -10f));
                }
                Q(g, V(s * (hx + 0.03f), 0.34f, 0.02f), V(0.008f, 0.20f, 0.012f), p.glow, MK.Glow, V(0f, 0f, s * 8f));
            }

            // cloth hem with a glowing clasp - no belt
            Q(g, V(0f, 0.075f, 0f), V(tw + 0.05f, 0.07f, td + 0.05f), p.leather, MK.Under);     // cloth hem
            Q(g, V(0f, 0.075f, F + 0.035f), V(0.11f, 0.11f, 0.03f), p.trim, MK.Trim, V(0f, 0f, 45f));
            Q(g, V(0f, 0.075f, F + 0.052f), V(0.045f, 0.045f, 0.02f), p.glow, MK.Hot, V(0f, 0f, 45f));

            // back plate with lit rungs down the spine
            Framed(g, V(0f, 0.38f, B + 0.004f), V(0f, 180f, 0f), V(tw * 0.7f, 0.30f, 0.026f),
                p.plate, MK.Plate, p.trim, 0.012f);
            Q(g, V(0f, 0.37f, B - 0.03f), V(0.045f, 0.28f, 0.02f), p.plateHi, MK.Plate);
            for (int t = 0; t < 3; t++)
            {
                Q(g, V(0f, 0.27f + t * 0.1f, B - 0.042f), V(0.06f, 0.012f, 0.008f), p.glow, MK.Glow);
            }
        }

        // ---------- tassets (kind decides the metal/cloth detailing) ----------
        private static void Tassets(Transform h, MythicSets.Pal p, float tw, float td, bool dark)
        {
            // Tassets push the front 0.02 out from the half depth, further than the torso's 0.005,
            // because they hang from the hips group over the belt line.
            float hx = tw * 0.5f, F = td * 0.5f + 0.02f;
            foreach (float s in Sd)
            {
                for (int k = 0; k < 2; k++)
                {
                    Vector3 hing = V(-8f - k * 5f, 0f, s * -6f);
                    float y = -0.07f - k * 0.12f, fz = F + k * 0.012f;
                    Q(h, V(s * 0.17f, y, fz), V(0.27f - k * 0.02f, 0.13f, 0.035f),
                        k % 2 == 0 ? p.plate : p.plateHi, MK.Plate, hing);
                    // The dark set gets an upright glow stroke per tassel in place of the trim
                    // band, so no metal trim shows on its skirt.
                    if (dark)
                    {   // a violet sigil stroke per tassel so the cloth scales read as the demon's skirt
                        Q(h, V(s * 0.17f, y + 0.01f, fz + 0.02f), V(0.012f, 0.08f, 0.008f), p.glow, MK.Glow, hing);
                    }
                    else
                    {
                        Q(h, V(s * 0.17f, y - 0.065f, fz + 0.004f), V(0.26f - k * 0.02f, 0.02f, 0.03f), p.trim, MK.Trim, hing);
                    }
                }
                if (dark)
                {   // row of tacks down the skirt edge
                    for (int k = 0; k < 3; k++)
                    {
                        Q(h, V(s * (0.09f + k * 0.08f), -0.25f - (k == 1 ? 0.02f : 0f), F + 0.03f),
                            V(0.05f, 0.05f, 0.03f), p.plate, MK.Plate, V(0f, 0f, 45f));
                    }
                }
                Q(h, V(s * (hx + 0.02f), -0.1f, 0f), V(0.035f, 0.24f, 0.26f), p.plate, MK.Plate, V(0f, 0f, s * 8f));
                Q(h, V(s * (hx + 0.04f), -0.215f, 0f), V(0.03f, 0.02f, 0.265f), dark ? p.glow : p.trim, dark ? MK.Glow : MK.Trim, V(0f, 0f, s * 8f));
                // Rear hip plates use the dark colour and tilt back 8 degrees, drawn behind the
                // body at -F.
                Q(h, V(s * 0.15f, -0.1f, -F), V(0.25f, 0.22f, 0.035f), p.plateDk, MK.Dark, V(8f, 0f, 0f));
            }
            Q(h, V(0f, -0.12f, F - 0.012f), V(0.12f, 0.26f, 0.02f), p.under, MK.Under);          // gap shadow
            Q(h, V(0f, -0.245f, F - 0.006f), V(0.13f, 0.03f, 0.025f), p.trim, MK.Trim);          // cod plate
        }

        // ---------- arms: turquoise + crimson plate over a knight's cloth brassard under each ----------
        private static void ArmBlood(Transform ag, MythicSets.Pal p, float aw, float sx)
        {
            Q(ag, V(sx * 0.02f, 0.04f, 0f), V(aw + 0.17f, 0.1f, aw + 0.2f), p.plate, MK.Plate);   // pauldron
            Q(ag, V(sx * 0.02f, -0.015f, 0f), V(aw + 0.19f, 0.025f, aw + 0.22f), p.trim, MK.Trim);
            Q(ag, V(sx * 0.06f, -0.06f, 0f), V(aw + 0.15f, 0.08f, aw + 0.24f), p.plateHi, MK.Plate, V(0f, 0f, -sx * 18f));
            Q(ag, V(sx * 0.075f, -0.1f, 0f), V(aw + 0.13f, 0.02f, aw + 0.25f), p.trim, MK.Trim, V(0f, 0f, -sx * 18f));
            Q(ag, V(sx * 0.1f, -0.135f, 0f), V(aw + 0.08f, 0.07f, aw + 0.2f), p.plate, MK.Plate, V(0f, 0f, -sx * 28f));
            Q(ag, V(sx * 0.04f, 0.1f, 0f), V(0.05f, 0.04f, aw + 0.14f), p.trim, MK.Trim);
            Q(ag, V(sx * 0.235f, -0.03f, 0f), V(0.03f, 0.1f, 0.1f), p.trim, MK.Trim, V(45f, 0f, 0f));
            Q(ag, V(sx * 0.252f, -0.03f, 0f), V(0.02f, 0.05f, 0.05f), p.glow, MK.Hot, V(45f, 0f, 0f));
            Spike(ag, V(sx * 0.06f, 0.08f, -0.06f), V(-30f, 0f, -sx * 35f), 0.30f, 0.07f, p.trim, MK.Trim, 3, p.plateHi, MK.Plate);
            Spike(ag, V(sx * 0.12f, 0.06f, 0.06f), V(-8f, 0f, -sx * 58f), 0.22f, 0.06f, p.trim, MK.Trim, 3);
            Spike(ag, V(0f, 0.09f, -0.14f), V(-58f, 0f, -sx * 18f), 0.19f, 0.05f, p.plateHi, MK.Plate, 2, p.trim, MK.Trim);

            // knight's brassard UNDER the fold
            Q(ag, V(0f, -0.3f, 0f), V(aw + 0.02f, 0.36f, aw + 0.04f), p.under, MK.Under);
            Q(ag, V(sx * (aw * 0.5f + 0.014f), -0.27f, 0f), V(0.03f, 0.2f, aw + 0.02f), p.plate, MK.Plate);
            Q(ag, V(0f, -0.41f, 0f), V(aw + 0.06f, 0.07f, aw + 0.08f), p.plate, MK.Plate);
            Q(ag, V(0f, -0.46f, 0f), V(aw + 0.07f, 0.05f, aw + 0.09f), p.plateHi, MK.Plate);
            Q(ag, V(0f, -0.49f, 0f), V(aw + 0.08f, 0.025f, aw + 0.1f), p.trim, MK.Trim);
            Spike(ag, V(sx * (aw * 0.5f + 0.03f), -0.44f, -0.02f), V(-15f, 0f, -sx * 62f), 0.16f, 0.05f, p.plate, MK.Plate, 2, p.trim, MK.Trim);

            // Gauntlet is drawn last so the cuff lands over the brassard bands above it.
            Gauntlet(ag, p, aw, sx, false);
        }

        // the Heretic set fuses its plate directly to the cloth bodysuit - no knight's sleeve,
        // glowing sigil strokes run along the plates instead
        private static void ArmDark(Transform ag, MythicSets.Pal p, float aw, float sx)
        {
            Q(ag, V(sx * 0.02f, 0.035f, 0f), V(aw + 0.16f, 0.1f, aw + 0.2f), p.plate, MK.Plate);
            Q(ag, V(sx * 0.06f, -0.06f, 0f), V(aw + 0.15f, 0.08f, aw + 0.24f), p.plateHi, MK.Plate, V(0f, 0f, -sx * 20f));
            Q(ag, V(sx * 0.1f, -0.13f, 0f), V(aw + 0.08f, 0.07f, aw + 0.2f), p.plate, MK.Plate, V(0f, 0f, -sx * 30f));
            // This stroke shares the -20 degree tilt of the middle pauldron plate so it follows
            // that plate's edge.
            Q(ag, V(sx * 0.13f, -0.075f, 0f), V(0.012f, 0.014f, aw + 0.22f), p.glow, MK.Glow, V(0f, 0f, -sx * 20f)); // sigil stroke down the outboard edge
            Q(ag, V(sx * 0.1f, -0.03f, 0.13f), V(0.12f, 0.012f, 0.01f), p.glow, MK.Glow, V(0f, 0f, -sx * 35f));     // ...and its lit tip ON the pauldron top
            Spike(ag, V(sx * 0.05f, 0.08f, -0.08f), V(-24f, 0f, -sx * 28f), 0.32f, 0.07f, p.plate, MK.Plate, 3, p.plateHi, MK.Plate);
            Spike(ag, V(sx * 0.11f, 0.06f, 0.05f), V(-4f, 0f, -sx * 52f), 0.22f, 0.06f, p.plateHi, MK.Plate, 2);   // forward horn
            Spike(ag, V(sx * 0.15f, 0f, -0.02f), V(-20f, 0f, -sx * 80f), 0.16f, 0.05f, p.plate, MK.Plate, 2);       // outboard horn, dominant
            Spike(ag, V(sx * 0.02f, 0.08f, 0.13f), V(25f, 0f, -sx * 20f), 0.13f, 0.045f, p.plateHi, MK.Plate, 2);  // back spur

            // plate fused to the bodysuit upper arm, crossed by two sigil strokes
            Q(ag, V(0f, -0.3f, 0f), V(aw + 0.02f, 0.36f, aw + 0.04f), p.under, MK.Under);
            // ex is the outer face of the upper arm; the plate and both sigil strokes are placed
            // from it so they move together if the arm width changes.
            float ex = sx * (aw * 0.5f + 0.014f);
            Q(ag, V(ex, -0.27f, 0f), V(0.03f, 0.2f, aw + 0.02f), p.plate, MK.Plate);
            Q(ag, V(ex + sx * 0.017f, -0.23f, 0.02f), V(0.006f, 0.1f, 0.012f), p.glow, MK.Glow, V(30f, 0f, 0f));
            Q(ag, V(ex + sx * 0.017f, -0.32f, -0.005f), V(0.006f, 0.1f, 0.012f), p.glow, MK.Glow, V(-30f, 0f, 0f));

            Q(ag, V(0f, -0.41f, 0f), V(aw + 0.06f, 0.07f, aw + 0.08f), p.plate, MK.Plate);
            Q(ag, V(0f, -0.46f, 0f), V(aw + 0.07f, 0.05f, aw + 0.09f), p.plateHi, MK.Plate);
            Q(ag, V(0f, -0.49f, 0f), V(aw + 0.08f, 0.02f, aw + 0.1f), p.glow, MK.Glow);
            Spike(ag, V(sx * (aw * 0.5f + 0.03f), -0.43f, -0.03f), V(-20f, 0f, -sx * 60f), 0.17f, 0.05f, p.plate, MK.Plate, 2);
            Spike(ag, V(sx * (aw * 0.5f + 0.02f), -0.47f, 0.04f), V(10f, 0f, -sx * 75f), 0.11f, 0.04f, p.plateHi, MK.Plate, 2);

            Gauntlet(ag, p, aw, sx, true);
        }

        // plated mitt with a thumb block, cuff, scoop rim and three claws - kind picks the cuff;
        // the dark set adds a glowing line along it
        private static void Gauntlet(Transform ag, MythicSets.Pal p, float aw, float sx, bool dark)
        {
            // The mitt is 0.06 wider than the forearm so it reads as a gauntlet over the sleeve;
            // cuff, rim and claw spacing all derive from hl.
            float hl = aw + 0.06f;
            Q(ag, V(0f, -0.6f, 0.02f), V(hl + 0.02f, 0.20f, hl + 0.06f), p.plate, MK.Plate);     // plated mitt
            // The thumb block goes on the inboard side, opposite sx, while the scoop rim goes
            // outboard.
            Q(ag, V(-sx * (hl * 0.5f + 0.02f), -0.6f, 0.06f), V(0.06f, 0.11f, 0.085f), p.plateHi, MK.Plate);
            Q(ag, V(0f, -0.56f, hl * 0.5f + 0.06f), V(hl + 0.02f, 0.06f, 0.03f), dark ? p.plateHi : p.trim, dark ? MK.Plate : MK.Trim); // cuff
            if (dark)
            {
                Q(ag, V(0f, -0.56f, hl * 0.5f + 0.077f), V(hl * 0.8f, 0.012f, 0.008f), p.glow, MK.Glow);
            }
            Q(ag, V(sx * (hl * 0.5f + 0.022f), -0.6f, 0.02f), V(0.025f, 0.16f, 0.2f), p.plateHi, MK.Plate); // scoop rim
            for (int i = 0; i < 3; i++)
            {
                // Claws sit at -1, 0 and +1 times 0.32 of hl; with aw 0.21, hl is 0.27 and claws
                // are about 0.086 apart.
                float kx = (i - 1) * hl * 0.32f;
                Q(ag, V(kx, -0.72f, hl * 0.5f + 0.02f), V(0.045f, 0.08f, 0.045f), p.plate, MK.Plate, V(25f, 0f, 0f));
                Q(ag, V(kx, -0.775f, hl * 0.5f - 0.005f), V(0.028f, 0.07f, 0.028f), p.claw, MK.Blade, V(45f, 0f, 0f));
            }
        }

        // ---------- legs: blood = hidden cloth hose + greaves; dark = cloth bodysuit + steel greaves ----------
        private static void MythLegs(CharacterModel m, Item it)
        {
            // Same order as the chest: publish the palette to MythicKit.pal first, then branch on
            // its id, so chest and legs of one item always resolve to the same set.
            MythicSets.Pal p = MythicKit.pal = MythicPal(it);
            bool dark = p.id == "mythic_dark";
            // Leg width 0.22 female or 0.26 male, passed as lw to the leg and boot builders.
            float ew = m.female ? 0.22f : 0.26f;                                  // leg width, matching the base legs
            foreach (Transform leg in new Transform[] { m.legL, m.legR })
            {
                if (leg == null) continue;
                // sx is +1 on the right leg and -1 on the left so the outer side plate and spikes
                // land on the outside of each leg.
                float sx = (leg == m.legR) ? 1f : -1f;
                Transform g = Group(leg);
                if (dark) LegDark(g, p, ew, sx); else LegBlood(g, p, ew, sx);
            }
        }

        private static void LegBlood(Transform g, MythicSets.Pal p, float lw, float sx)
        {
            float hx = lw * 0.5f;
            // neutral hose under everything
            Q(g, V(0f, -0.3f, 0f), V(lw + 0.02f, 0.58f, lw + 0.04f), p.under, MK.Under);

            foreach (int i in new int[] { 0, 1 })
            {
                Vector3 hing = V(-6f - i * 2f, 0f, 0f);
                float y = -0.08f - i * 0.12f;
                Q(g, V(0f, y, hx + 0.04f + i * 0.005f), V(lw * (0.92f - i * 0.04f), 0.12f, 0.04f),
                    i % 2 == 0 ? p.plate : p.plateHi, MK.Plate, hing);
                Q(g, V(0f, y - 0.06f, hx + 0.05f + i * 0.005f), V(lw * (0.9f - i * 0.04f), 0.018f, 0.03f), p.trim, MK.Trim, hing);
            }
            Q(g, V(sx * (lw * 0.5f + 0.012f), -0.14f, 0f), V(0.03f, 0.22f, lw * 0.85f), p.plate, MK.Plate);

            Framed(g, V(0f, -0.34f, hx + 0.05f), Vector3.zero, V(lw * 0.7f, 0.11f, 0.05f), p.plate, MK.Plate, p.trim, 0.014f);
            Spike(g, V(0f, -0.31f, hx + 0.08f), V(70f, 0f, 0f), 0.12f, 0.06f, p.trim, MK.Trim, 2);
            Q(g, V(0f, -0.48f, hx + 0.035f), V(lw + 0.03f, 0.16f, 0.05f), p.plate, MK.Plate);
            Q(g, V(0f, -0.48f, hx + 0.065f), V(0.035f, 0.15f, 0.03f), p.trim, MK.Trim);
            Q(g, V(sx * 0.06f, -0.47f, hx + 0.062f), V(0.01f, 0.11f, 0.01f), p.glow, MK.Glow);

            // The last argument picks the boot variant: false for the blood set, true for the dark
            // set, matching the leg builder.
            BootM(g, p, lw, false);
        }

        private static void LegDark(Transform g, MythicSets.Pal p, float lw, float sx)
        {
            float hx = lw * 0.5f;
            Q(g, V(0f, -0.3f, 0f), V(lw + 0.02f, 0.58f, lw + 0.04f), p.under, MK.Under);
            foreach (int i in new int[] { 0, 1 })
            {   // long banded cuisses with violet sigil lines
                float y = -0.08f - i * 0.12f;
                Q(g, V(0f, y, hx + 0.04f + i * 0.005f), V(lw * (0.92f - i * 0.04f), 0.11f, 0.04f),
                    i % 2 == 0 ? p.plate : p.plateHi, MK.Plate, V(-6f - i * 2f, 0f, 0f));
                foreach (float s in Sd)
                {
                    Q(g, V(s * lw * 0.22f, y - 0.065f, hx + 0.055f + i * 0.005f), V(lw * 0.44f, 0.014f, 0.012f),
                        p.glow, MK.Glow, V(0f, 0f, s * 16f));
                }
            }
            Q(g, V(sx * (lw * 0.5f + 0.012f), -0.14f, 0f), V(0.03f, 0.22f, lw * 0.85f), p.plate, MK.Plate);
            Q(g, V(sx * (lw * 0.5f + 0.03f), -0.14f, 0.02f), V(0.008f, 0.16f, 0.012f), p.glow, MK.Glow, V(0f, 0f, sx * 6f));

            Framed(g, V(0f, -0.34f, hx + 0.05f), Vector3.zero, V(lw * 0.7f, 0.11f, 0.05f), p.plateHi, MK.Plate, p.trim, 0.012f);
            Spike(g, V(0f, -0.3f, hx + 0.08f), V(55f, 0f, 0f), 0.15f, 0.06f, p.plate, MK.Plate, 2, p.plateHi, MK.Plate);
            Q(g, V(0f, -0.48f, hx + 0.035f), V(lw + 0.03f, 0.16f, 0.05f), p.plate, MK.Plate);
            Q(g, V(0f, -0.47f, hx + 0.062f), V(0.012f, 0.13f, 0.008f), p.glow, MK.Glow);
            Spike(g, V(sx * (lw * 0.5f + 0.02f), -0.55f, -0.02f), V(-20f, 0f, -sx * 35f), 0.16f, 0.05f, p.plateHi, MK.Plate, 2);

            BootM(g, p, lw, true);
        }
    }
}
