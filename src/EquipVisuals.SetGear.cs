using UnityEngine;
using static SelvaNex.MythicKit;
using static SelvaNex.MythicSets;
using static SelvaNex.MK;
using static SelvaNex.EquipMap;

namespace SelvaNex
{
    // Visual layer for set equipment: builds torso, hips, arms, gloves, legs and back gear from the
    // item's palette, tier and family. Leather sets get a vest, rolled sleeves and leather legs at low tiers,
    // the smith set gets scale plate, the others get framed plate with trim, gems and glow lines as the tier rises.
    public static partial class EquipVisuals
    {
        static void GTorso(Transform g, Pal p, float tw, float td, int t, int s, int fam, bool angel)
        {
            // F is the front face offset: half the torso depth plus 0.005 so front pieces sit just
            // proud of the body instead of z-fighting with it; B mirrors it for the back. Example:
            // td 0.3 gives F 0.155, B -0.155.
            float hw = tw * 0.5f, F = td * 0.5f + 0.005f, B = -F;
            bool leather = fam == 0, smith = fam == 2;
            // The vest look applies only to leather sets at tiers 0 and 1; from tier 2 leather
            // sets get pecs, tassets and the back plate like the plate sets.
            bool vest = leather && t <= 1;

            // Gambeson or padded under body (leather sets show a rolled shirt instead).
            Q(g, V(0f, 0.31f, 0f), V(tw + 0.01f, 0.58f, td + 0.01f), leather ? p.leather : p.under, Under);

            // Neck: engraved collar from tier 1 (not on the leather vest), plain neckline otherwise.
            if (!vest && t >= 1)
            {
                Collar(g, p, F);
            }
            else
            {
                Q(g, V(0f, 0.6f, -0.02f), V(0.5f, 0.07f, td * 0.85f), leather ? p.accentDk : p.plateDk,
                    leather ? Under : Plate);
            }

            if (smith)
            {
                GScales(g, p, tw, F, t);
            }
            else if (vest)
            {
                GJerkin(g, p, tw, td, F, t);
            }
            else
            {
                GPecs(g, p, hw, F, t, angel);
            }

            // Sun and moon crest above the tassets.
            GEmblem(g, p, F, t, s, angel, vest ? F + 0.04f : (smith ? F + 0.06f : F + 0.07f), vest);

            // Tassets / fauld: run down overlapping skirt plates under the chest (none on the leather vests and scale set).
            if (!smith && !vest)
            {
                // Tier 0 gets two skirt rows, higher tiers three; each lower row is narrower and
                // set 0.006 further back so it tucks under the row above.
                int rows = t == 0 ? 2 : 3;
                for (int i = 0; i < rows; i++)
                {
                    float y = 0.33f - i * 0.095f;
                    float rw = hw * (0.82f - i * 0.1f);
                    float z = F + 0.03f - i * 0.006f;
                    foreach (float sg in Sd)
                    {
                        Vector3 ce = V(0f, sg * 6f, sg * 14f);
                        Q(g, V(sg * rw * 0.5f, y, z), V(rw, 0.075f, 0.03f), leather ? (i % 2 == 0 ? p.leather : p.accent) : (i % 2 == 0 ? p.plate : p.plateHi), leather ? Under : Plate, ce);
                        if (t >= 1)
                            Q(g, V(sg * rw * 0.5f, y - 0.042f, z + 0.004f), V(rw * 0.96f, 0.014f, 0.028f), p.trim, MK.Trim, ce);
                        // Glow lines only from tier 3, and only on the top row for angel sets or
                        // the top two rows otherwise.
                        if (t >= (3) && i < (angel ? 1 : 2))
                            Q(g, V(sg * rw * 0.5f, y - 0.056f, z - 0.004f), V(rw * 0.9f, 0.01f, 0.02f), p.glow, Glow, ce);
                    }
                }
            }

            // Layered shoulder plates reaching out to the pauldrons
            if (t >= 2)
                foreach (float sg in Sd)
                    for (int i = 0; i < 2; i++)
                    {
                        float y = 0.42f - i * 0.15f;
                        Q(g, V(sg * (hw + 0.012f), y, 0f), V(0.03f, 0.12f, td * 0.85f),
                            leather ? p.accent : (i % 2 == 0 ? p.plate : p.plateDk), leather ? Under : Plate, V(0f, 0f, sg * -8f));
                        Q(g, V(sg * (hw + 0.02f), y - 0.06f, 0f), V(0.02f, 0.016f, td * 0.8f), p.trim, MK.Trim);
                    }

            // Belt band around the waist line
            Q(g, V(0f, 0.075f, 0f), V(tw + 0.05f, 0.07f, td + 0.05f), p.accentDk, Under);

            // Sun / moon buckle on the belt
            if (t == 0) Q(g, V(0f, 0.075f, F + 0.03f), V(0.08f, 0.07f, 0.025f), p.plateDk, Plate);
            else
            {
                Q(g, V(0f, 0.075f, F + 0.035f), V(0.1f, 0.1f, 0.03f), p.trim, MK.Trim, V(0f, 0f, 45f));
                if (t >= 2) Q(g, V(0f, 0.075f, F + 0.052f), V(0.05f, 0.05f, 0.02f), p.hot, Hot, V(0f, 0f, 45f));
                foreach (float sg in Sd)
                    for (int i = 0; i < 2; i++)
                        Q(g, V(sg * (0.15f + i * 0.1f), 0.075f, F + 0.03f), V(0.03f, 0.03f, 0.02f), p.trim, MK.Trim);
            }

            // Engraved framing plate on the back
            if (t >= 1 && !vest)
            {
                Framed(g, V(0f, 0.38f, B + 0.004f), V(0f, 180f, 0f), V(tw * 0.7f, 0.3f, 0.026f),
                    p.plate, Plate, p.trim, 0.014f);
            }

            // Spine ridge on the back
            if (t >= 2)
            {
                Q(g, V(0f, 0.37f, B - 0.03f), V(0.045f, 0.28f, 0.02f), p.trim, MK.Trim);
            }
        }

        // Framed chest plates with trim stripes; angel sets swap the trim stripes for glow lines.
        static void GPecs(Transform g, Pal p, float hw, float F, int t, bool angel)
        {
            // faceZ is the front face of the 0.045-deep framed plate, so details placed on d sit
            // just above its surface.
            float faceZ = FrontZ(0.045f);
            foreach (float s in Sd)
            {
                Transform d = Framed(g, V(s * hw * 0.46f, 0.47f, F + 0.02f), V(0f, s * 10f, s * -4f),
                    V(hw * 0.86f, 0.19f, 0.045f), p.plate, Plate, t >= 1 ? p.trim : p.plateDk, 0.014f);
                if (t >= 1) Q(d, V(s * 0.02f, -0.07f, faceZ + 0.012f), V(hw * 0.7f, 0.05f, 0.03f), p.plateHi,
                    Plate, V(0f, 0f, s * -6f));

                if (angel)
                {
                    // glow lines instead of the trim stripes
                    Q(d, V(-s * 0.02f, 0.012f, faceZ + 0.004f), V(hw * 0.56f, 0.012f, 0.008f), p.glow,
                        Glow, V(0f, 0f, s * 22f));
                    Q(d, V(s * 0.06f, -0.03f, faceZ + 0.004f), V(hw * 0.3f, 0.012f, 0.008f), p.glow,
                        Glow, V(0f, 0f, -s * 26f));
                }
                else
                {
                    // trim stripe
                    if (t >= 2)
                        Q(d, V(-s * 0.02f, 0.035f, faceZ + 0.004f), V(hw * 0.5f, 0.012f, 0.008f), t >= 3 ? p.trim : p.trimDk,
                            MK.Trim, V(0f, 0f, s * 20f));
                    // secondary trim band lower on the plate
                    if (t >= 3)
                        Q(d, V(s * 0.05f, -0.005f, faceZ + 0.004f), V(hw * 0.3f, 0.012f, 0.008f), p.trim, MK.Trim,
                            V(0f, 0f, -s * 28f));
                }
                // edge stud
                if (t >= 2) Q(d, V(-s * hw * 0.34f, 0.06f, faceZ + 0.004f), V(0.024f, 0.024f, 0.012f), p.trimDk, MK.Trim);
                // Placed relative to the plate itself rather than faceZ, along its lower edge.
                if (t >= 3) Q(d, V(0f, -0.112f, 0.02f), V(hw * 0.78f, 0.01f, 0.02f), p.glow, Glow);
            }
        }

        // Leather vest jerkin: two front panels, laced closure, studs from tier 1.
        static void GJerkin(Transform g, Pal p, float tw, float td, float F, int t)
        {
            float hw = tw * 0.5f;
            // Band across the top of the jerkin.
            Q(g, V(0f, 0.545f, 0f), V(tw + 0.03f, 0.08f, td + 0.03f), p.accentDk, Under);

            foreach (float s in Sd) // front panels, one per side
                Q(g, V(s * hw * 0.47f, 0.4f, F + 0.012f + (s > 0f ? 0.006f : 0f)), V(hw * 0.98f, 0.36f, 0.025f),
                    s > 0f ? p.accent : p.leather, Under);
            for (int i = 0; i < 3; i++)
                foreach (float s in Sd)
                    Q(g, V(0f, 0.5f - i * 0.09f, F + 0.034f), V(0.07f, 0.012f, 0.008f), p.accentDk, // crossed lacing
                        Under, V(0f, 0f, s * 35f));
            if (t >= 1)
                foreach (float s in Sd)
                    for (int i = 0; i < 3; i++)
                        Q(g, V(s * hw * 0.75f, 0.52f - i * 0.12f, F + (s > 0f ? 0.036f : 0.03f)), V(0.026f, 0.026f, 0.012f),
                            p.trim, MK.Trim); // studs along the panels
        }

        // Scale plate for the smith set: staggered rows of diamond scales, gold studs from tier 3
        // and side trim bands from tier 1.
        static void GScales(Transform g, Pal p, float tw, float F, int t)
        {
            for (int i = 0; i < 6; i++)
            {
                // Rows alternate 5 and 4 scales; with the same pitch pw the 4-scale rows centre
                // between the 5-scale ones, giving the staggered pattern.
                int cols = (i & 1) == 0 ? 5 : 4;
                float pw = tw * 0.9f / 5f, y = 0.55f - i * 0.068f;
                for (int j = 0; j < cols; j++)
                {
                    // Centres the row on x = 0: for 5 columns j runs from -2 to +2 pitches, for 4
                    // columns from -1.5 to +1.5.
                    float x = (j - (cols - 1) * 0.5f) * pw;
                    Color c = (j + i) % 3 == 0 ? p.plateHi : (j + i) % 3 == 1 ? p.plate : p.plateDk;
                    // The stud test must match the material test on the next call so studs get
                    // Trim material along with the trim colour.
                    if (t >= 3 && (j + i * 2) % 5 == 0) c = p.trim; // gold studs set into the scales
                    // Each row steps back 0.004 and each column forward 0.0015 so overlapping
                    // rotated scales get distinct depths and do not flicker where they cross.
                    Q(g, V(x, y, F + 0.03f - i * 0.004f + j * 0.0015f), V(pw * 0.72f, pw * 0.72f, 0.03f),
                        c, t >= 3 && (j + i * 2) % 5 == 0 ? MK.Trim : Plate, V(0f, 0f, 45f));
                }
            }
            // side trim bands
            if (t >= 1)
                foreach (float s in Sd)
                    Q(g, V(s * tw * 0.47f, 0.37f, F + 0.012f), V(0.03f, 0.4f, 0.03f), p.trim, MK.Trim);
        }

        // Chest emblem: sun, crown or cross, with a gem at the centre (hot from tier 2).
        static void GEmblem(Transform g, Pal p, float F, int t, int s, bool angel, float ez, bool soft)
        {
            // Tier 0 chests carry no emblem at all, so the buckle is the only front ornament
            // there.
            if (t <= 0) return;
            float ey = angel ? 0.47f : 0.53f;
            // The border column is skipped on soft (vest) chests, where it would stand off the
            // thin leather.
            if (t >= 2 && !soft)
                Q(g, V(0f, 0.37f, F + 0.06f), V(0.05f, 0.34f, 0.05f), p.trim, MK.Trim); // engraved border column
            // Design picks 1 for angel sets and tier 3+, otherwise cycles through four looks by s
            // divided by LeaLegs0, so neighbouring s values within one block of LeaLegs0 share the
            // same emblem.
            int design = angel ? 1 : t >= 3 ? 1 : (s / LeaLegs0) % 4;
            if (design == 2) // crown
            {
                Q(g, V(0f, ey + 0.01f, ez), V(0.12f, 0.1f, 0.035f), p.trim, MK.Trim);
                Q(g, V(0f, ey - 0.05f, ez), V(0.085f, 0.085f, 0.035f), p.trim, MK.Trim, V(0f, 0f, 45f));
            }
            else if (design == 3) // warrior cross
            {
                Q(g, V(0f, ey, ez), V(0.035f, 0.16f, 0.035f), p.trim, MK.Trim);
                Q(g, V(0f, ey, ez), V(0.13f, 0.035f, 0.033f), p.trim, MK.Trim);
            }
            else
            {
                Q(g, V(0f, ey, ez), V(0.11f, 0.11f, 0.04f), p.trim, MK.Trim, V(0f, 0f, 45f));
                // The ray loop declares its count r and index i together; angel sets get 8 rays
                // alternating long and short, others 4 long rays turned 45 degrees.
                if (design == 1)
                    for (int r = angel ? 8 : 4, i = 0; i < r; i++)
                    {
                        float a = (i * 360f / r + (angel ? 0f : 45f)) * Mathf.Deg2Rad;
                        bool big = (i % 2 == 0) || !angel;
                        float rr = big ? 0.11f : 0.092f;
                        Q(g, V(Mathf.Cos(a) * rr, ey + Mathf.Sin(a) * rr, ez - 0.005f),
                            V(big ? 0.07f : 0.05f, 0.02f, 0.025f), p.trim, MK.Trim, V(0f, 0f, a * Mathf.Rad2Deg));
                    }
                else if (t >= 2)
                    Q(g, V(0f, ey, ez + 0.004f), V(0.17f, 0.03f, 0.03f), p.trimDk, MK.Trim);
            }
            // The centre gem is always drawn; below tier 2 it uses the claw colour with Team
            // material.
            Q(g, V(0f, ey, ez + 0.02f), V(0.06f, 0.06f, 0.02f), t >= 2 ? p.hot : p.claw,
                t >= 2 ? Hot : Team, V(0f, 0f, 45f));
        }

        // Hip gear: tassets for the plate sets from tier 1, leather aprons otherwise, plus a tabard for angel and royal sets.
        static void GHips(Transform h, Pal p, float tw, float td, int t, int fam, bool angel)
        {
            float F = td * 0.5f + 0.02f;
            bool leather = fam == 0;
            // Tassets replace the aprons only for non-leather sets from tier 1; leather sets
            // always keep aprons.
            if (t >= 1 && !leather)
            {
                Tassets(h, p, tw, td, false);
            }
            else
            {
                foreach (float s in Sd) // front aprons, side panels and back panels
                {
                    Transform ap = VoxelFactory.Pivot(h, V(s * 0.16f, -0.1f, F - 0.005f), "Aba");
                    ap.localRotation = Quaternion.Euler(-8f, 0f, s * -5f);
                    Q(ap, Vector3.zero, V(0.24f, 0.2f, 0.03f), s > 0f ? p.leather : p.accent, Under);
                    if (t >= 1) Q(ap, V(0f, -0.095f, 0.004f), V(0.23f, 0.018f, 0.03f), p.trim, MK.Trim);
                    Q(h, V(s * (tw * 0.5f + 0.015f), -0.09f, 0f), V(0.03f, 0.2f, 0.24f), p.accentDk, Under);
                    Q(h, V(s * 0.15f, -0.1f, -F + 0.005f), V(0.24f, 0.2f, 0.03f), p.accentDk, Under, V(8f, 0f, 0f));
                }
            }
            // fam 3 gets the sash alongside angel sets, independent of whether tassets or aprons
            // were built.
            if (angel || fam == 3) // royal sash over the cuirass
            {
                Transform sa = VoxelFactory.Pivot(h, V(0f, 0.03f, F + 0.03f), "Tabardo");
                sa.localRotation = Quaternion.Euler(-4f, 0f, 0f);
                Q(sa, V(0f, -0.16f, 0f), V(0.13f, 0.32f, 0.02f), p.cloth, MK.Cloth);
                Q(sa, V(0f, -0.31f, 0.004f), V(0.135f, 0.03f, 0.024f), t >= 1 ? p.trim : p.clothDk, t >= 1 ? MK.Trim : MK.Cloth);
                if (t >= 2)
                    Q(sa, V(0f, -0.13f, 0.012f), V(0.05f, 0.05f, 0.008f), angel ? p.glow : p.trim, angel ? Glow : MK.Trim, V(0f, 0f, 45f));
            }
        }

        // Arm gear: rolled leather sleeve or layered pauldron, forearm bracer or vambrace, then the glove.
        static void GArm(Transform ag, Pal p, float aw, float sx, int t, int fam, bool angel)
        {
            // This leather flag also selects the soft glove below; leather families switch to
            // pauldron and vambrace from tier 2.
            bool leather = fam == 0 && t <= 1; // leather sleeves up to tier 1
            if (leather)
            {
                // Rolled sleeve at the shoulder.
                Q(ag, V(sx * 0.02f, 0.03f, 0f), V(aw + 0.13f, 0.09f, aw + 0.16f), p.leather, Under);
                Q(ag, V(sx * 0.05f, -0.045f, 0f), V(aw + 0.11f, 0.07f, aw + 0.18f), p.accent, Under, V(0f, 0f, -sx * 16f));
                if (t >= 1) Q(ag, V(sx * 0.02f, -0.012f, 0f), V(aw + 0.145f, 0.02f, aw + 0.175f), p.trim, MK.Trim);
            }
            else
            {
                // pauldron with overlapping plates and a filigree lower lip
                Q(ag, V(sx * 0.02f, 0.04f, 0f), V(aw + 0.17f, 0.1f, aw + 0.2f), p.plate, Plate);
                if (t >= 1) Q(ag, V(sx * 0.02f, -0.015f, 0f), V(aw + 0.19f, 0.025f, aw + 0.22f), p.trim, MK.Trim);
                if (angel)
                {
                    // angel pauldron: feathers swept up off the shoulder
                    for (int f = 0; f < 3; f++)
                        GFeather(ag, V(sx * (aw * 0.5f + 0.05f), -0.01f - f * 0.012f, -0.075f + f * 0.075f),
                            V(0f, 0f, sx * (50f + f * 12f)), f == 1 ? 0.2f : 0.16f, 0.085f, 0.03f, p.plateHi, Plate, p.trim, MK.Trim);
                }
                else
                {
                    Q(ag, V(sx * 0.06f, -0.06f, 0f), V(aw + 0.15f, 0.08f, aw + 0.24f), p.plateHi, Plate, V(0f, 0f, -sx * 18f));
                    if (t >= 2)
                    {
                        Q(ag, V(sx * 0.075f, -0.1f, 0f), V(aw + 0.13f, 0.02f, aw + 0.25f), p.trim, MK.Trim, V(0f, 0f, -sx * 18f));
                        Q(ag, V(sx * 0.1f, -0.135f, 0f), V(aw + 0.08f, 0.07f, aw + 0.2f), p.plate, Plate, V(0f, 0f, -sx * 28f));
                    }
                }
                if (t >= 1 && !angel) Q(ag, V(sx * 0.04f, 0.1f, 0f), V(0.05f, 0.04f, aw + 0.14f), p.trim, MK.Trim);
                if (t >= 2) // side gem mount on the pauldron
                {
                    // Offset puts the gem mount just past the outer edge of the lower pauldron
                    // plate: half its width (aw + 0.15) scaled by 0.95, plus its 0.06 shift and
                    // 0.005 clearance. Example: aw 0.2 gives 0.06 + 0.16625 + 0.005 = 0.23125
                    // times sx.
                    float ox = sx * (0.06f + ((aw + 0.15f) * 0.5f) * 0.95f + 0.005f);
                    Q(ag, V(ox, -0.03f, 0f), V(0.03f, 0.1f, 0.1f), p.trim, MK.Trim, V(45f, 0f, 0f));
                    // The hot gem sits 0.017 further out than the 0.03-wide mount so it shows on
                    // the outer face rather than inside it.
                    Q(ag, V(ox + sx * 0.017f, -0.03f, 0f), V(0.02f, 0.05f, 0.05f), p.hot, Hot, V(45f, 0f, 0f));
                }
                if (t >= 3)
                {
                    // glow line across the pauldron front
                    Q(ag, V(sx * 0.02f, 0.04f, (aw + 0.2f) * 0.5f + 0.003f), V(aw + 0.1f, 0.012f, 0.008f), p.glow, Glow);
                    if (!angel)
                        Spike(ag, V(sx * (0.06f), 0.08f, -0.06f), V(-30f, 0f, -sx * 35f), 0.22f + (t - 3) * 0.04f,
                            0.065f, p.trim, MK.Trim, 3, p.plateHi, Plate); // flared spike with a filigree guard; never on the angel
                }
            }

            // Sleeve down the forearm.
            Q(ag, V(0f, -0.3f, 0f), V(aw + 0.02f, 0.36f, aw + 0.04f), fam == 0 ? p.leather : p.under, Under);
            if (!leather)
                Q(ag, V(sx * (aw * 0.5f + 0.014f), -0.27f, 0f), V(0.03f, 0.2f, aw + 0.02f), p.plate, Plate); // outer plate
            if (t >= 2 && !angel)
                Q(ag, V(0f, -0.2f, 0f), V(aw + 0.04f, 0.025f, aw + 0.06f), p.trimDk, MK.Trim); // elbow band

            if (leather)
            {
                // Cuff band with wraps.
                Q(ag, V(0f, -0.44f, 0f), V(aw + 0.05f, 0.13f, aw + 0.07f), p.accent, Under);
                Q(ag, V(0f, -0.41f, 0f), V(aw + 0.06f, 0.018f, aw + 0.08f), p.accentDk, Under);
                Q(ag, V(0f, -0.47f, 0f), V(aw + 0.06f, 0.018f, aw + 0.08f), p.accentDk, Under);
                if (t >= 1) Q(ag, V(sx * (aw * 0.5f + 0.03f), -0.44f, 0f), V(0.012f, 0.1f, 0.07f), p.trim, MK.Trim);
            }
            else
            {
                // vambrace
                Q(ag, V(0f, -0.41f, 0f), V(aw + 0.06f, 0.07f, aw + 0.08f), p.plate, Plate);
                Q(ag, V(0f, -0.46f, 0f), V(aw + 0.07f, 0.05f, aw + 0.09f), p.plateHi, Plate);
                Q(ag, V(0f, -0.49f, 0f), V(aw + 0.08f, 0.025f, aw + 0.1f), t >= 1 ? p.trim : p.plateDk, t >= 1 ? MK.Trim : Plate);
                if (t >= 3)
                {
                    Q(ag, V(0f, -0.405f, (aw + 0.08f) * 0.5f + 0.003f), V(aw * 0.6f, 0.01f, 0.008f), p.glow, Glow);
                    if (!angel)
                        Spike(ag, V(sx * (aw * 0.5f + 0.03f), -0.44f, -0.02f), V(-15f, 0f, -sx * 62f), 0.14f, 0.045f,
                            p.plate, Plate, 2, p.trim, MK.Trim); // wrist spike
                }
            }

            // Tier 0 plate sets also get the soft glove, so gauntlets with an outer plate start at
            // tier 1.
            GGlove(ag, p, aw, sx, t, leather || t == 0);
        }

        // Glove or gauntlet: body, cuff rim, knuckle band, thumb and, on the gauntlet, an outer plate.
        static void GGlove(Transform ag, Pal p, float aw, float sx, int t, bool leather)
        {
            float gw = aw + 0.06f;
            // The glove sits forward by 0.02 so the knuckle band and thumb offsets are measured
            // from that shifted centre.
            Q(ag, V(0f, -0.6f, 0.02f), V(gw + 0.02f, 0.2f, gw + 0.06f), leather ? p.leather : p.plate, leather ? Under : Plate);
            Q(ag, V(0f, -0.5f, 0.02f), V(gw + 0.05f, 0.04f, gw + 0.09f), t >= 1 ? p.trim : p.accentDk, t >= 1 ? MK.Trim : Under); // cuff rim
            Q(ag, V(0f, -0.56f, gw * 0.5f + 0.06f), V(gw + 0.02f, 0.06f, 0.03f),
                t >= 2 ? p.trim : leather ? p.accentDk : p.plateHi, t >= 2 ? MK.Trim : leather ? Under : Plate); // knuckle band
            Q(ag, V(-sx * (gw * 0.5f + 0.02f), -0.6f, 0.06f), V(0.06f, 0.11f, 0.085f),
                leather ? p.accent : p.plateHi, leather ? Under : Plate); // thumb
            if (!leather)
                Q(ag, V(sx * (gw * 0.5f + 0.022f), -0.6f, 0.02f), V(0.025f, 0.16f, 0.2f), p.plateHi, Plate); // outer plate
        }

        // Legs for the plate sets; arcane and leather sets have their own builders.
        static void GLegs(CharacterModel m, Item it)
        {
            if (IsArcane(it)) { GArcLegs(m, it); return; }
            if (IsLeatherSet(it)) { GLeaLegs(m, it); return; }
            // Also stores the palette in the shared pal field, which other builders may read.
            Pal p = pal = GPal(it);
            int t = GT(it);
            int legf = LegFam(it);
            bool angel = GAngel(it);
            float lw = m.female ? 0.22f : 0.26f;
            foreach (Transform leg in new[] { m.legL, m.legR })
            {
                // A missing leg is skipped so models without one still build the other.
                if (leg == null) continue;
                // Only the right leg counts as positive; the left leg and any other transform
                // mirror to -1.
                float sx = leg == m.legR ? 1f : -1f;
                GLeg(Group(leg), p, lw, sx, t, legf, angel);
            }
        }

        static void GLeg(Transform g, Pal p, float lw, float sx, int t, int fam, bool angel)
        {
            float F = lw * 0.5f;
            bool leather = fam == 0;
            // Despite the name, plated marks the soft leather leg used by leather sets up to tier
            // 1; the plate pieces below run when it is false.
            bool plated = leather && t <= 1; // leather legs up to tier 1

            Q(g, V(0f, -0.3f, 0f), V(lw + 0.02f, 0.58f, lw + 0.04f), leather ? p.leather : p.under, Under);

            // The smith family always gets scale rows regardless of tier, checked before the
            // leather case.
            if (fam == 2)
            {
                // scale shin rows
                for (int i = 0; i < 3; i++)
                {
                    int cols = (i % 2 == 0) ? 3 : 2;
                    for (int j = 0; j < cols; j++)
                    {
                        float sx2 = (j - (cols - 1) * 0.5f) * lw * 0.32f;
                        Q(g, V(sx2, -0.06f - i * 0.07f, F + 0.035f - i * 0.004f + j * 0.002f),
                            V(0.075f, 0.075f, 0.028f), ((j + i) % 2 == 0) ? p.plate : p.plateHi, Plate, V(0f, 0f, 45f));
                    }
                }
            }
            else if (plated)
            {
                // Leather thigh panel with tie bands.
                Q(g, V(0f, -0.14f, F + 0.03f), V(lw * 0.86f, 0.22f, 0.03f), p.accent, Under); // front thigh band
                Q(g, V(0f, -0.06f, 0f), V(lw + 0.035f, 0.022f, lw + 0.065f), p.accentDk, Under); // upper tie band
                Q(g, V(0f, -0.22f, 0f), V(lw + 0.035f, 0.022f, lw + 0.065f), p.accentDk, Under); // knee break
            }
            else
            {
                // overlapping thigh plates
                for (int i = 0; i < (t == 0 ? 1 : 2); i++)
                {
                    Vector3 th = V(-6f - i * 2f, 0f, 0f);
                    float iy = -0.08f - i * 0.12f;
                    Q(g, V(0f, iy, F + 0.04f + i * 0.005f), V(lw * (0.92f - i * 0.04f), 0.12f, 0.04f),
                        (i % 2 == 0) ? p.plate : p.plateHi, Plate, th);
                    if (t >= 1) Q(g, V(0f, iy - 0.06f, F + 0.05f + i * 0.005f), V(lw * (0.9f - i * 0.04f), 0.018f, 0.03f),
                        p.trim, MK.Trim, th);
                }
            }

            // lateral thigh guard so the plate leg reads as 3d plate instead of one flat front slab
            if (t >= 1 && !plated)
                Q(g, V(sx * (lw * 0.5f + 0.012f), -0.14f, 0f), V(0.03f, 0.22f, lw * 0.85f), p.plate, Plate);

            // kneecap: leather pad for the leather legs, framed on the bigger sets
            if (plated)
            {
                Q(g, V(0f, -0.34f, F + 0.035f), V(lw * 0.7f, 0.1f, 0.04f), p.accentDk, Under); // laced knee band
                if (t >= 1) Q(g, V(0f, -0.34f, F + 0.058f), V(0.03f, 0.03f, 0.012f), p.trim, MK.Trim); // rivet on the band
            }
            else if (t == 0)
            {
                Q(g, V(0f, -0.34f, F + 0.04f), V(lw * 0.7f, 0.11f, 0.05f), p.plate, Plate);
            }
            else
            {
                Transform kj = Framed(g, V(0f, -0.34f, F + 0.05f), Vector3.zero, V(lw * 0.7f, 0.11f, 0.05f),
                    p.plate, Plate, p.trim, 0.014f);
                // The kneecap gem sits on the framed plate's face; it turns hot from tier 3.
                if (t >= 2) Q(kj, V(0f, 0f, FrontZ(0.05f) + 0.006f), V(0.04f, 0.04f, 0.014f),
                    t >= 3 ? p.hot : p.trim, t >= 3 ? Hot : MK.Trim, V(0f, 0f, 45f));
            }

            // shin plate
            if (plated)
            {
                Q(g, V(0f, -0.48f, F + 0.025f), V(lw + 0.01f, 0.14f, 0.03f), p.accent, Under); // shin band
                Q(g, V(0f, -0.45f, F + 0.042f), V(lw * 0.9f, 0.014f, 0.008f), p.accentDk, Under);
                Q(g, V(0f, -0.51f, F + 0.042f), V(lw * 0.9f, 0.014f, 0.008f), p.accentDk, Under);
            }
            else
            {
                Q(g, V(0f, -0.48f, F + 0.035f), V(lw + 0.03f, 0.16f, 0.05f), p.plate, Plate);
                if (t >= 1) Q(g, V(0f, -0.48f, F + 0.065f), V(0.035f, 0.15f, 0.03f), p.trim, MK.Trim); // centre ridge
                if (t >= 3) Q(g, V(sx * 0.06f, -0.47f, F + 0.062f), V(0.01f, 0.11f, 0.01f), p.glow, Glow); // side glow mark
            }

            // boots
            if (t >= 2)
            {
                BootM(g, p, lw, false);
            }
            else
            {
                Q(g, V(0f, -0.67f, 0.04f), V(lw + 0.09f, 0.2f, lw + 0.14f), plated ? p.leather : p.plateDk, plated ? Under : Plate); // shoe
                Q(g, V(0f, -0.74f, lw * 0.5f + 0.13f), V(lw + 0.06f, 0.1f, 0.09f), plated ? p.accent : p.plate, plated ? Under : Plate); // toe plate / toe rise
                Q(g, V(0f, -0.575f, 0.04f), V(lw + 0.11f, 0.035f, lw + 0.16f), t >= 1 ? p.trim : p.accentDk,
                    t >= 1 ? MK.Trim : Under); // rim
                Q(g, V(0f, -0.79f, 0.06f), V(lw + 0.1f, 0.04f, lw + 0.22f), p.under, Under); // sole plate
            }
            if (angel) // angel feathers on the boots too
                for (int f2 = 0; f2 < 2; f2++)
                    GFeather(g, V(sx * (lw * 0.5f + 0.05f), -0.6f - f2 * 0.03f, -0.02f - f2 * 0.03f), V(118f + f2 * 12f, 0f, sx * (18f + f2 * 6f)), 0.13f - f2 * 0.03f,
                        0.05f, 0.022f, p.plateHi, Plate, p.trim, MK.Trim);
        }
        static void GBack(CharacterModel m, Transform g, Item it, float back)
        {
            // Arcane and leather sets take their own back builders before the wings or cape
            // choice.
            if (IsArcane(it)) { GArcBack(m, g, it, back); return; }
            if (IsLeatherSet(it)) { GLeaBack(m, g, it, back); return; }
            if (ShowsWings(it)) GWings(g, it, back);
            else GCape(g, it, back);
        }
    }
}
