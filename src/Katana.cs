/*
 * Defines a melee weapon in four parts: a voxel blade model chosen by upgrade grade and variant
 * form, a three-step basic combo, four active abilities, and a timed supreme mode that adds long
 * light slashes to every basic step. The combo poses the owner from keyframe tables through Sweep,
 * which turns the wrist each frame through SetGrip and the lazily cached WeaponStow. Abilities
 * change shared owner fields such as actionMove, superArmor, invuln and facing, and set most of
 * them back at their end. Supreme calls BeginSupremeState, DevLife polls until the mode should end
 * and then calls EndSupremeState, and while the mode runs OnBasicStart starts a DevSlash beside
 * each basic step.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Overrides the Weapon members for stats, model building and attack coroutines; the coroutines
    /// rely on the owner field for posing, movement and state flags.
    /// </summary>
    public class Katana : Weapon
    {
        /// <summary>
        /// Filled on first use by the Stow property and then reused; it stays null while the owner
        /// has no model or weapon socket.
        /// </summary>
        private WeaponStow stowCache;

        public override string Name => "Katana";
        public override string Description => "Rápida e precisa. Dash cortante, contra-ataque e uma ultimate de mil cortes.";
        public override Color FxColor => new Color(0.37f, 0.9f, 1f);
        public override string[] AbilityNames => new[] { "Combo de Lâmina", "Corte Relâmpago", "Contra-ataque", "Iaidō: Mil Cortes" };
        public override float[] CooldownMax => new[] { 4f, 6.5f };
        public override float MoveSpeed => 7.1f;
        public override float MaxHp => 230f;
        public override float PreferredRange => 1.9f;

        /// <summary>
        /// Sets the golden flag, builds a palette from ModelGrade, and places cubes on the socket
        /// along local +z: handle and pommel behind zero, guard near 0.08, blade from about 0.14 to
        /// 1.06 and tip near 1.1. Higher grades add parts: grade 1 adds collars and fuller lines,
        /// grade 2 adds glow, grade 3 adds side inlays and grade 4 adds a hanging pommel gem. A
        /// non-zero variant form hands the work to BuildForm instead.
        /// </summary>
        public override void BuildModel(Transform socket, bool golden)
        {
            this.golden = golden;
            int grade = ModelGrade;
            Color g = golden ? Gold : VoxelFactory.Hex("dfe8f2");
            Color darkBlade = Color.Lerp(g, Color.black, 0.28f);
            // Accent takes the first of three ladder steps that applies: golden, then grade 3 or
            // more, then any other grade.
            Color accent = golden ? VoxelFactory.Hex("fff1a8") : grade >= 3 ? VoxelFactory.Hex("f2cf6a") : VoxelFactory.Hex("e8b84a");
            Color wrap = VoxelFactory.Hex("3e3a44");
            Color brass = VoxelFactory.Hex("b8924a");
            // Metal parts move up with grade: at grade 0 both fitting and gold are the wrap color,
            // at grade 1 gold becomes brass, and at grade 2 or more both become the accent.
            Color fitting = grade >= 2 ? accent : wrap;
            Color gold = grade >= 2 ? accent : grade >= 1 ? brass : wrap;
            Color tsuba = VoxelFactory.Hex("2a2030");
            Color bright = grade == 0 ? VoxelFactory.Hex("8a8296") : VoxelFactory.Hex("c8c0d8");

            int form = WeaponDetail.FormOf(variant, 0);
            // The arguments fill BuildForm's parameters by position, not by name: blade is g,
            // spine is darkBlade, gold is accent, tsuba is fitting, fitting is gold, wrap is tsuba
            // and wrap2 is bright. The early return keeps the default layout from also being
            // built.
            if (form != 0) { BuildForm(socket, form, grade, g, darkBlade, accent, brass, fitting, gold, tsuba, bright); return; }
            // Handle core spans z from -0.23 to 0.07; the four bands below sit at -0.20, -0.125,
            // -0.05 and 0.025.
            VoxelFactory.Cube(socket, new Vector3(0f, 0f, -0.08f), new Vector3(0.075f, 0.075f, 0.3f), tsuba, tag: "v");
            for (int i = 0; i < 4; i++)
                VoxelFactory.Cube(socket, new Vector3(0f, 0f, -0.20f + i * 0.075f), new Vector3(0.082f, 0.082f, 0.028f), bright, tag: "v");
            VoxelFactory.Cube(socket, new Vector3(0f, 0f, -0.245f), new Vector3(0.09f, 0.09f, 0.04f), gold, tag: "v");
            if (grade >= 1)
            {
                VoxelFactory.Cube(socket, new Vector3(0f, 0f, 0.045f), new Vector3(0.086f, 0.086f, 0.03f), gold, tag: "v");
                foreach (float s in new[] { -1f, 1f })
                    VoxelFactory.Cube(socket, new Vector3(s * 0.042f, 0f, -0.09f), new Vector3(0.012f, 0.028f, 0.05f), grade >= 2 ? accent : brass, tag: "v");
            }
            // The guard is two crossing cubes at the same z, one wide and one tall, with the tall
            // one darkened by 20%.
            VoxelFactory.Cube(socket, new Vector3(0f, 0f, 0.08f), new Vector3(0.2f, 0.07f, 0.045f), fitting, tag: "v");
            VoxelFactory.Cube(socket, new Vector3(0f, 0f, 0.08f), new Vector3(0.12f, 0.14f, 0.05f), Color.Lerp(fitting, Color.black, 0.2f), tag: "v");
            if (grade >= 2) VoxelFactory.Cube(socket, new Vector3(0f, 0f, 0.105f), new Vector3(0.04f, 0.04f, 0.02f), FxColor, glow: true, tag: "v");
            VoxelFactory.Cube(socket, new Vector3(0f, 0f, 0.13f), new Vector3(0.055f, 0.11f, 0.06f), grade >= 1 ? accent : brass, tag: "v");
            bool hot = grade >= 2;
            Color polish = Color.Lerp(g, Color.white, 0.55f);
            // The blade is three stacked layers centered at z 0.60: a darker spine below, the main
            // body, and a thin edge strip on top that glows from grade 2.
            VoxelFactory.Cube(socket, new Vector3(0f, -0.03f, 0.60f), new Vector3(0.045f, 0.035f, 0.92f), darkBlade, tag: "v");
            VoxelFactory.Cube(socket, new Vector3(0f, 0.005f, 0.60f), new Vector3(0.038f, 0.06f, 0.94f), g, tag: "v");
            VoxelFactory.Cube(socket, new Vector3(0f, 0.042f, 0.60f), new Vector3(0.03f, 0.018f, 0.90f), hot ? Color.white : polish, glow: hot, tag: "v");
            // Tip piece and point cap sit just past the blade's end at about 1.06; at grade 4 the
            // point takes a lightened FX color.
            VoxelFactory.Cube(socket, new Vector3(0f, 0f, 1.09f), new Vector3(0.035f, 0.05f, 0.06f), g, tag: "v");
            VoxelFactory.Cube(socket, new Vector3(0f, 0.02f, 1.13f), new Vector3(0.03f, 0.03f, 0.04f), grade >= 4 ? Color.Lerp(FxColor, Color.white, 0.5f) : hot ? Color.white : polish, glow: hot, tag: "v");
            // Thin dark grooves on both faces, one per sign of s; they are placed 0.0215 from
            // center so they sit just outside the 0.038-wide body.
            if (grade >= 1) foreach (float s in new[] { -1f, 1f })
                VoxelFactory.Cube(socket, new Vector3(s * 0.0215f, -0.016f, 0.50f), new Vector3(0.004f, 0.012f, 0.62f), Color.Lerp(g, Color.black, 0.38f), tag: "v");
            if (grade >= 1) foreach (float s in new[] { -1f, 1f })
                VoxelFactory.Cube(socket, new Vector3(s * 0.021f, 0.018f, 0.55f), new Vector3(0.006f, 0.012f, 0.7f), hot ? FxColor : Color.Lerp(g, Color.white, 0.40f), glow: hot, tag: "v");
            if (grade >= 3) foreach (float s in new[] { -1f, 1f })
            {
                VoxelFactory.Cube(socket, new Vector3(s * 0.0215f, -0.004f, 0.22f), new Vector3(0.004f, 0.026f, 0.06f), accent, tag: "v");
                VoxelFactory.Cube(socket, new Vector3(s * 0.0215f, -0.004f, 0.29f), new Vector3(0.004f, 0.016f, 0.03f), accent, tag: "v");
            }
            // Grade 4 hangs a stem and a glowing gem below the pommel at z -0.27.
            if (grade >= 4)
            {
                VoxelFactory.Cube(socket, new Vector3(0f, -0.05f, -0.27f), new Vector3(0.018f, 0.06f, 0.018f), Color.Lerp(FxColor, Color.black, 0.25f), tag: "v");
                VoxelFactory.Cube(socket, new Vector3(0f, -0.09f, -0.27f), new Vector3(0.03f, 0.03f, 0.03f), FxColor, glow: true, tag: "v");
            }
        }

        /// <summary>
        /// Builds the alternate models. Form 1 has a four-lobed guard and a blade made of three
        /// slightly dropping segments; every other non-zero form has a square guard crossed by a
        /// rotated square and a thinner single blade. Both share the handle, and both add the grade
        /// 3 inlays and grade 4 pommel gem at the end.
        /// </summary>
        private void BuildForm(Transform s, int form, int g, Color blade, Color spine, Color gold, Color brass, Color tsuba, Color fitting, Color wrap, Color wrap2)
        {
            bool hot = g >= 2;
            Color polish = Color.Lerp(blade, Color.white, 0.55f);
            Color dim = Color.Lerp(blade, Color.black, 0.38f);
            // Fuller color glows in the FX color from grade 2; below that it is a lightened blade
            // color.
            Color fx = hot ? FxColor : Color.Lerp(blade, Color.white, 0.40f);
            VoxelFactory.Cube(s, new Vector3(0f, 0f, -0.08f), new Vector3(0.075f, 0.075f, 0.30f), wrap, tag: "v");
            for (int i = 0; i < 4; i++)
            {
                float z = -0.20f + i * 0.075f;
                VoxelFactory.Cube(s, new Vector3(0f, 0f, z), new Vector3(0.082f, 0.082f, 0.028f), wrap2, tag: "v");
                // From grade 1 each of the first three bands gets two small cubes tilted 45°,
                // placed halfway to the next band, so no tilted cube sits above the top band.
                if (g >= 1 && i < 3) foreach (float side in new[] { -1f, 1f })
                    VoxelFactory.Cube(s, new Vector3(side * 0.039f, 0f, z + 0.0375f), new Vector3(0.006f, 0.03f, 0.03f), wrap2, tag: "v").transform.localRotation = Quaternion.Euler(45f, 0f, 0f);
            }
            VoxelFactory.Cube(s, new Vector3(0f, 0f, -0.245f), new Vector3(0.09f, 0.09f, 0.04f), fitting, tag: "v");
            if (g >= 1)
            {
                VoxelFactory.Cube(s, new Vector3(0f, 0f, 0.045f), new Vector3(0.086f, 0.086f, 0.03f), fitting, tag: "v");
                foreach (float side in new[] { -1f, 1f })
                    VoxelFactory.Cube(s, new Vector3(side * 0.044f, 0f, -0.09f), new Vector3(0.012f, 0.028f, 0.05f), g >= 2 ? gold : brass, tag: "v");
            }
            Color tstroke = Color.Lerp(tsuba, Color.black, 0.20f);
            if (form == 1)
            {
                VoxelFactory.Cube(s, new Vector3(0f, 0f, 0.080f), new Vector3(0.11f, 0.11f, 0.045f), tstroke, tag: "v");
                for (int i = 0; i < 4; i++)
                {
                    // Index 0 to 3 picks right, left, up and down; each lobe is rotated 45° about
                    // z so it shows as a diamond around the guard's center.
                    Vector3 off = (i == 0 ? Vector3.right : i == 1 ? Vector3.left : i == 2 ? Vector3.up : Vector3.down);
                    VoxelFactory.Cube(s, new Vector3(0f, 0f, 0.080f) + off * 0.062f, new Vector3(0.07f, 0.07f, 0.040f), tsuba, tag: "v").transform.localRotation = Quaternion.Euler(0f, 0f, 45f);
                }
                if (g >= 2) VoxelFactory.Cube(s, new Vector3(0f, 0f, 0.105f), new Vector3(0.04f, 0.04f, 0.02f), FxColor, glow: true, tag: "v");
                VoxelFactory.Cube(s, new Vector3(0f, 0f, 0.13f), new Vector3(0.055f, 0.11f, 0.06f), g >= 1 ? gold : brass, tag: "v");
                // Segment z ranges are 0.14–0.49, 0.48–0.81 and 0.80–1.07, overlapping by 0.01 so
                // there are no gaps; drop lowers each later segment to give a slight bend.
                float[] zz1 = { 0.14f, 0.48f, 0.80f }, zz2 = { 0.49f, 0.81f, 1.07f }, drop = { 0f, -0.004f, -0.010f };
                for (int i = 0; i < 3; i++)
                {
                    // Worked example for segment 0: the midpoint is (0.14 + 0.49) / 2 = 0.315 and
                    // the length is 0.35.
                    float z = (zz1[i] + zz2[i]) * 0.5f, len = zz2[i] - zz1[i];
                    VoxelFactory.Cube(s, new Vector3(0f, -0.030f + drop[i], z), new Vector3(0.045f, 0.035f, len), spine, tag: "v");
                    VoxelFactory.Cube(s, new Vector3(0f, 0.005f + drop[i], z), new Vector3(0.038f, 0.060f, len + 0.010f), blade, tag: "v");
                    VoxelFactory.Cube(s, new Vector3(0f, 0.042f + drop[i], z), new Vector3(0.030f, 0.018f, len), hot ? Color.white : polish, glow: hot, tag: "v");
                    if (g >= 1) foreach (float side in new[] { -1f, 1f })
                    {
                        // The lower groove appears only on the first two segments; the top fuller
                        // runs along all three.
                        if (i < 2) VoxelFactory.Cube(s, new Vector3(side * 0.0215f, -0.016f + drop[i], z), new Vector3(0.004f, 0.012f, len - 0.020f), dim, tag: "v");
                        VoxelFactory.Cube(s, new Vector3(side * 0.021f, 0.018f + drop[i], z), new Vector3(0.006f, 0.012f, len - 0.030f), fx, glow: hot, tag: "v");
                    }
                }
                // The tip is lowered by 0.012, close to the last segment's drop of 0.010, so it
                // lines up with the bent blade.
                VoxelFactory.Cube(s, new Vector3(0f, -0.012f, 1.090f), new Vector3(0.035f, 0.05f, 0.06f), blade, tag: "v");
                VoxelFactory.Cube(s, new Vector3(0f, 0.006f, 1.130f), new Vector3(0.030f, 0.03f, 0.04f), g >= 4 ? Color.Lerp(FxColor, Color.white, 0.5f) : hot ? Color.white : polish, glow: hot, tag: "v");
            }
            else
            {
                VoxelFactory.Cube(s, new Vector3(0f, 0f, 0.080f), new Vector3(0.170f, 0.170f, 0.040f), tsuba, tag: "v");
                // Same size as the square before it but rotated 45° and slightly thicker, so the
                // two overlap as an eight-pointed guard.
                VoxelFactory.Cube(s, new Vector3(0f, 0f, 0.080f), new Vector3(0.170f, 0.170f, 0.042f), tstroke, tag: "v").transform.localRotation = Quaternion.Euler(0f, 0f, 45f);
                foreach (float z in new[] { 0.055f, 0.105f })
                    VoxelFactory.Cube(s, new Vector3(0f, 0f, z), new Vector3(0.090f, 0.130f, 0.012f), g >= 1 ? gold : brass, tag: "v");
                if (g >= 2) foreach (float yy in new[] { -1f, 1f })
                        VoxelFactory.Cube(s, new Vector3(0f, yy * 0.095f, 0.103f), new Vector3(0.030f, 0.030f, 0.016f), FxColor, glow: true, tag: "v");
                VoxelFactory.Cube(s, new Vector3(0f, 0f, 0.135f), new Vector3(0.050f, 0.10f, 0.050f), g >= 1 ? gold : brass, tag: "v");
                VoxelFactory.Cube(s, new Vector3(0f, -0.036f, 0.60f), new Vector3(0.042f, 0.026f, 0.92f), spine, tag: "v");
                VoxelFactory.Cube(s, new Vector3(0f, 0f, 0.60f), new Vector3(0.034f, 0.072f, 0.94f), blade, tag: "v");
                VoxelFactory.Cube(s, new Vector3(0f, 0.004f, 0.58f), new Vector3(0.038f, 0.008f, 0.86f), Color.Lerp(blade, Color.white, 0.25f), tag: "v");
                VoxelFactory.Cube(s, new Vector3(0f, 0.044f, 0.60f), new Vector3(0.026f, 0.016f, 0.90f), hot ? Color.white : polish, glow: hot, tag: "v");
                if (g >= 1) foreach (float side in new[] { -1f, 1f })
                    {
                        VoxelFactory.Cube(s, new Vector3(side * 0.0175f, -0.016f, 0.50f), new Vector3(0.004f, 0.010f, 0.60f), dim, tag: "v");
                        VoxelFactory.Cube(s, new Vector3(side * 0.0175f, 0.026f, 0.55f), new Vector3(0.006f, 0.012f, 0.70f), fx, glow: hot, tag: "v");
                    }
                VoxelFactory.Cube(s, new Vector3(0f, 0f, 1.09f), new Vector3(0.030f, 0.07f, 0.05f), blade, tag: "v");
                VoxelFactory.Cube(s, new Vector3(0f, 0.015f, 1.125f), new Vector3(0.026f, 0.04f, 0.03f), blade, tag: "v");
                VoxelFactory.Cube(s, new Vector3(0f, 0.03f, 1.14f), new Vector3(0.020f, 0.02f, 0.02f), g >= 4 ? Color.Lerp(FxColor, Color.white, 0.5f) : hot ? Color.white : polish, glow: hot, tag: "v");
            }
            if (g >= 3) foreach (float side in new[] { -1f, 1f })
                {
                    // The inlay offset follows the blade width: 0.0215 for form 1's wider body and
                    // 0.0185 for the thinner body of the other form.
                    float sx = side * (form == 1 ? 0.0215f : 0.0185f);
                    VoxelFactory.Cube(s, new Vector3(sx, -0.004f, 0.22f), new Vector3(0.004f, 0.026f, 0.06f), gold, tag: "v");
                    VoxelFactory.Cube(s, new Vector3(sx, -0.004f, 0.29f), new Vector3(0.004f, 0.016f, 0.03f), gold, tag: "v");
                }
            if (g >= 4)
            {
                VoxelFactory.Cube(s, new Vector3(0f, -0.05f, -0.27f), new Vector3(0.018f, 0.06f, 0.018f), Color.Lerp(FxColor, Color.black, 0.25f), tag: "v");
                VoxelFactory.Cube(s, new Vector3(0f, -0.09f, -0.27f), new Vector3(0.03f, 0.03f, 0.03f), FxColor, glow: true, tag: "v");
            }
        }

        /// <summary>
        /// Step 0 keyframes: S0Arm holds right-arm Euler angles, S0Grip holds wrist pitch in
        /// degrees, and S0Tor holds torso angles. Sweep indexes all three with the same index, so
        /// each set must keep its arrays the same length with at least two entries.
        /// </summary>
        private static readonly Vector3[] S0Arm = { new Vector3(33, -121, 52), new Vector3(44, -111, 62), new Vector3(50, -95, 78), new Vector3(51, -76, 98),
  new Vector3(46, -59, 116), new Vector3(37, -47, 128), new Vector3(25, -40, 135), new Vector3(13, -35, 138) };
        private static readonly float[] S0Grip = { 55, 65, 75, 85, 95, 105, 115, 125 };
        private static readonly Vector3[] S0Tor = { new Vector3(6, -28, 0), new Vector3(4, -20, 0), new Vector3(3, -12, 0), new Vector3(1, -4, 0),
  new Vector3(-1, 4, 0), new Vector3(-3, 12, 0), new Vector3(-4, 20, 0), new Vector3(-6, 28, 0) };
        /// <summary>
        /// Left-arm pose held fixed through step 0; the other steps mirror the right arm instead.
        /// </summary>
        private static readonly Vector3 S0L = new Vector3(-25, 35, -15);
        /// <summary>
        /// Step 1 keyframes for a backhand sweep; the torso yaw goes from 25 to -30, opposite to
        /// step 0.
        /// </summary>
        private static readonly Vector3[] S1Arm = { new Vector3(-33, 131, -136), new Vector3(-43, 125, -129), new Vector3(-51, 116, -118), new Vector3(-56, 100, -100),
  new Vector3(-56, 82, -80), new Vector3(-50, 67, -63), new Vector3(-42, 57, -52), new Vector3(-31, 52, -46) };
        private static readonly float[] S1Grip = { 15, 27, 39, 51, 64, 76, 88, 100 };
        private static readonly Vector3[] S1Tor = { new Vector3(-6, 25, 0), new Vector3(-4, 17, 0), new Vector3(-1, 9, 0), new Vector3(1, 1, 0),
  new Vector3(3, -6, 0), new Vector3(5, -14, 0), new Vector3(8, -22, 0), new Vector3(10, -30, 0) };
        /// <summary>
        /// Step 2 keyframes: nine frames, with torso yaw spaced about 11° apart from -45 to 45 and
        /// symmetric around the middle frame.
        /// </summary>
        private static readonly Vector3[] S2Arm = { new Vector3(-19, -109, 82), new Vector3(-16, -103, 77), new Vector3(-11, -99, 73), new Vector3(-6, -94, 71),
  new Vector3(0, -90, 70), new Vector3(6, -86, 71), new Vector3(11, -81, 73), new Vector3(16, -77, 77), new Vector3(19, -71, 82) };
        private static readonly float[] S2Grip = { 46, 55, 65, 77, 90, 103, 114, 123, 133 };
        private static readonly Vector3[] S2Tor = { new Vector3(2, -45, 0), new Vector3(2, -34, 0), new Vector3(2, -22, 0), new Vector3(2, -11, 0),
  new Vector3(2, 0, 0), new Vector3(2, 11, 0), new Vector3(2, 22, 0), new Vector3(2, 34, 0), new Vector3(2, 45, 0) };

        /// <summary>
        /// Plays combo step 0, step 1, or the finisher for any other step value. Each step sets the
        /// first keyframe pose and grip, then after a W call it dashes along the locked aim, plays
        /// a slash sound and starts a blade trail. The hit is applied once through Combat.Arc
        /// before Sweep animates the swing, so damage lands at the start of the motion.
        /// </summary>
        protected override IEnumerator Basic(int step)
        {
            Vector3 dir = LockAim();
            owner.actionMove = 0.30f;
            Vector3[] arm, tor; float[] grip;

            if (step == 0)
            {
                arm = S0Arm; grip = S0Grip; tor = S0Tor;
                // Only step 0 passes S0L, both here and to Sweep; steps 1 and 2 pass arm[0] for
                // both arms and no fixed left arm, so Sweep copies the right-arm angles to the
                // left.
                owner.Pose(arm[0], S0L, tor[0], 45f); SetGrip(grip[0]);
                yield return W(0.07f);
                owner.Dash(dir * 7f, 0.08f);
                Sfx.Play(Snd.Slash, 0.9f, 1.15f, 0.06f);
                RunSide(BladeTrail(0.16f));
                Combat.Arc(owner, Pos, dir, 2.4f, 80f, H(7f, 0.25f, 1.2f), 5f);
                yield return Sweep(arm, grip, tor, 0.14f, S0L);
                yield return W(0.12f);
            }
            else if (step == 1)
            {
                arm = S1Arm; grip = S1Grip; tor = S1Tor;
                owner.Pose(arm[0], arm[0], tor[0], 40f); SetGrip(grip[0]);
                yield return W(0.09f);
                owner.Dash(dir * 6f, 0.08f);
                Sfx.Play(Snd.Slash, 0.85f, 1.0f, 0.06f);
                RunSide(BladeTrail(0.17f));
                Combat.Arc(owner, Pos, dir, 2.3f, 75f, H(6.5f, 0.18f, 0f), 4.5f);
                yield return Sweep(arm, grip, tor, 0.14f);
                yield return W(0.12f);
            }
            else
            {
                arm = S2Arm; grip = S2Grip; tor = S2Tor;
                owner.Pose(arm[0], arm[0], tor[0], 35f); SetGrip(grip[0]);
                yield return W(0.12f);
                owner.Dash(dir * 10f, 0.08f);
                Sfx.Play(Snd.Slash, 0.95f, 0.8f, 0.06f);
                // The finisher uses a wider trail, a longer dash and larger Arc numbers than the
                // first two steps.
                RunSide(BladeTrail(0.20f, 1.25f));
                Combat.Arc(owner, Pos, dir, 2.4f, 85f, H(11f, 0.38f, 3.5f, true), 12f);
                yield return Sweep(arm, grip, tor, 0.17f);
                yield return W(0.14f);
                // Sweep leaves the wrist at the last grip frame, so the grip is reset before the
                // recovery pose.
                if (Stow != null) Stow.wristGrip = Quaternion.identity;
                owner.Pose(new Vector3(-40, -60, 20), new Vector3(-20, 0, -20), new Vector3(8, -20, 0), 30f);
                yield return W(0.12f);
            }
        }

        /// <summary>
        /// Looks up the WeaponStow on the owner's weapon socket only while the cache is empty, so a
        /// socket created later is still found. Once found, the component is kept and is not looked
        /// up again.
        /// </summary>
        private WeaponStow Stow
        {
            get
            {
                if (stowCache == null && owner != null && owner.model != null && owner.model.weaponSocket != null)
                    stowCache = owner.model.weaponSocket.GetComponent<WeaponStow>();
                return stowCache;
            }
        }
        /// <summary>
        /// Rolls 180° about z first, then pitches by g degrees about x; g = 0 gives only the roll.
        /// </summary>
        private static Quaternion Grip(float g) => Quaternion.Euler(g, 0, 0) * Quaternion.Euler(0, 0, 180f);
        /// <summary>
        /// Does nothing when there is no WeaponStow, so the combo still runs on models without one.
        /// </summary>
        private void SetGrip(float g) { var s = Stow; if (s != null) s.wristGrip = Grip(g); }

        /// <summary>
        /// Sound-only sequence for the ultimate's ending: nine cuts with random gaps of 35–70 ms,
        /// where i = 0, 3 and 6 play a shatter and the rest a slash, followed by one closing
        /// shatter. Its waits are plain WaitForSeconds and are not divided by WaitScale.
        /// </summary>
        private IEnumerator KatanaFinalCuts()
        {
            yield return new WaitForSeconds(0.06f);
            for (int i = 0; i < 9; i++)
            {
                bool snap = i % 3 == 0;
                Sfx.Play(snap ? Snd.Shatter : Snd.Slash, snap ? 0.55f : 0.7f, Random.Range(1f, 1.45f));
                yield return new WaitForSeconds(Random.Range(0.035f, 0.070f));
            }
            Sfx.Play(Snd.Shatter, 0.6f, 1.1f);
        }

        /// <summary>
        /// Plays a keyframe table over dur seconds with an ease-out curve and poses the owner once
        /// per frame until it reaches the final frame. With leftFixed null the left arm copies the
        /// right arm's angles.
        /// </summary>
        private IEnumerator Sweep(Vector3[] arm, float[] grip, Vector3[] tor, float dur, Vector3? leftFixed = null)
        {
            // The duration is divided by WaitScale but never drops below min(dur, 0.05). For
            // example, dur 0.14 with WaitScale 4 gives 0.035, which is raised to 0.05; with
            // WaitScale 0.5 it gives 0.28.
            dur = Mathf.Max(dur / Mathf.Max(0.01f, WaitScale), Mathf.Min(dur, 0.05f));
            float t = 0f;
            int last = arm.Length - 1;
            while (true)
            {
                float u = Mathf.Clamp01(t / dur);
                // Ease-out in keyframe units: at u = 0.5 with 8 frames, p = 0.75 × 7 = 5.25, which
                // gives segment 5 with f = 0.25.
                float p = (1f - (1f - u) * (1f - u)) * last;
                // Capping i at last - 1 keeps i + 1 inside the arrays; at u = 1, p = last, so i =
                // last - 1 and f = 1 lands exactly on the final frame.
                int i = Mathf.Min(last - 1, (int)Mathf.Floor(p));
                float f = p - i;
                Quaternion qa = Quaternion.Slerp(Quaternion.Euler(arm[i]), Quaternion.Euler(arm[i + 1]), f);
                Quaternion qt = Quaternion.Slerp(Quaternion.Euler(tor[i]), Quaternion.Euler(tor[i + 1]), f);
                // Pose takes Euler angles, so the slerped rotation is converted back; the values
                // may come out as different but equal angles, for example in the 0–360 range.
                Vector3 l = qa.eulerAngles;
                owner.Pose(l, leftFixed ?? l, qt.eulerAngles, 80f);
                SetGrip(Mathf.Lerp(grip[i], grip[i + 1], f));
                // The loop exits before yielding, so the final frame is applied in the same frame
                // that u reaches 1.
                if (u >= 1f) break;
                yield return null; t += Time.deltaTime;
            }
        }

        /// <summary>
        /// Attaches a ribbon to the weapon socket for the duration scaled by WaitScale, sparks at
        /// local z 1.1 near the blade tip, and sparks again upward after 85% of that time. The
        /// socket is checked again after the wait because a destroyed Unity object compares equal
        /// to null.
        /// </summary>
        private IEnumerator BladeTrail(float dur, float width = 1f)
        {
            var hand = owner != null && owner.model != null ? owner.model.weaponSocket : null;
            if (hand == null) yield break;
            BladeRibbon.Spawn(hand, FxColor, dur / Mathf.Max(0.01f, WaitScale), width);
            Fx.Sparks(hand.TransformPoint(0f, 0f, 1.1f), hand.forward, Color.Lerp(FxColor, Color.white, 0.5f), 5, 9f, 0.5f, 0.2f);
            yield return new WaitForSeconds(dur * 0.85f / Mathf.Max(0.01f, WaitScale));
            if (hand == null) yield break;
            Fx.Sparks(hand.TransformPoint(0f, 0f, 1.1f), hand.up, Color.Lerp(FxColor, Color.white, 0.6f), 7, 11f, 0.7f, 0.22f);
        }

        /// <summary>
        /// Dash strike. After a wind-up the owner dashes along the aim with 0.35 s of
        /// invulnerability while afterimages are spawned, then a line hit covers the ground
        /// actually travelled. After a short pose, every fighter that line hit and that is still
        /// alive takes a second, stronger hit.
        /// </summary>
        protected override IEnumerator Skill1()
        {
            Vector3 dir = LockAimAssist(10f, 30f);
            owner.actionMove = 0f;

            owner.Pose(new Vector3(-20, 60, 0), new Vector3(-30, 20, -20), new Vector3(25, 40, 0), 70f);
            Fx.Ring(Pos, 0.2f, FxColor, 20, 6f, 0.1f, 0.14f, 0.25f);
            yield return W(0.07f);

            Vector3 start = Pos;
            owner.invuln = 0.35f;
            // The dash numbers multiply to 111.7647 × 0.085 = 9.5.
            owner.Dash(dir * 111.7647f, 0.085f);
            Sfx.Play(Snd.Dash, 1f, 1.25f, 0.06f);
            Sfx.Play(Snd.Slash, 1f, 0.6f, 0.06f);
            owner.Pose(new Vector3(-80, -100, 0), new Vector3(30, 0, -20), new Vector3(30, -45, 0), 160f);

            // ghost starts at 0, so the first afterimage appears on the first frame and later ones
            // about every 0.018 s for 0.105 s.
            float t = 0f, ghost = 0f;
            while (t < 0.105f)
            {
                t += Time.deltaTime;
                ghost -= Time.deltaTime;
                if (ghost <= 0f) { ghost = 0.018f; Fx.Afterimage(owner.model, FxColor, 0.28f, 0.8f, 0.7f); }
                yield return null;
            }

            // Uses the distance actually moved, flattened, so a dash cut short by an obstacle
            // gives a shorter hit line; under 0.01 of movement falls back to the aim direction.
            Vector3 path = Combat.Flat(Pos - start);
            float len = path.magnitude;
            Vector3 pdir = len > 0.01f ? path / len : dir;
            Vector3 side = Vector3.Cross(Vector3.up, pdir);
            var hitSet = new System.Collections.Generic.HashSet<Fighter>();
            // The line reaches 1 unit past the travelled path and collects its victims in hitSet,
            // which drives the follow-up hits below.
            Combat.Line(owner, start, pdir, len + 1f, 1.5f, H(8f, 0.5f, 0f, true), 2f, hitSet);

            Vector3 a = start + Vector3.up * 1f;
            Fx.Lightning(a, a + path, Color.white, 0.045f, 1, 0.4f);
            Fx.Lightning(a - Vector3.up * 0.04f, a + path - Vector3.up * 0.04f, FxColor, 0.18f, 1, 0.5f);
            Fx.Ring(start, 0.2f, new Color(0.85f, 0.82f, 0.75f), 10, 5f, 0.1f, 0.16f, 0.3f);
            Fx.SpeedLines(0.18f, FxColor);

            // Clearing knockback keeps the struck fighters near the path until the second hit.
            foreach (var f in hitSet) if (f != null) f.knockVel = Vector3.zero;
            owner.Pose(new Vector3(-60, -110, 0), new Vector3(20, 10, -20), new Vector3(10, -30, 0), 60f);
            yield return W(0.16f);
            owner.Pose(new Vector3(-15, 10, 15), new Vector3(-50, 30, 0), new Vector3(-5, 5, 0), 40f);
            Sfx.Play(Snd.Click, 0.6f, 0.8f);
            Sfx.Play(Snd.KatanaFinal, 0.8f, 1.15f);
            Fx.Lightning(a + Vector3.up * 0.25f + side * 0.15f, a + path * 0.95f - Vector3.up * 0.15f + side * 0.15f, Color.white, 0.06f, 1, 0.3f);

            // links counts the follow-up hits so the hit-stop and shake run only when at least one
            // fighter took one.
            int links = 0;
            foreach (var f in hitSet)
            {
                if (f == null || !f.IsAlive) continue;
                Vector3 fp = f.transform.position, fc = fp + Vector3.up * 1.1f;
                // Two offsets across the path's side axis, tilted up and down, draw an X of
                // lightning through each victim's chest height.
                Vector3 o1 = (side + Vector3.up * 0.8f).normalized * 1.3f, o2 = (side - Vector3.up * 0.8f).normalized * 1.3f;
                Fx.Lightning(fc - o1, fc + o1, Color.white, 0.06f, 1, 0.45f);
                Fx.Lightning(fc - o2, fc + o2, FxColor, 0.06f, 1, 0.45f);
                Fx.SlashArc(fp, pdir, 1.4f, 160f, FxColor, 1.1f, false, 0.12f, 0f);
                Fx.Sparks(fc, pdir, Color.white, 6, 8f, 0.3f, 0.15f);
                HitOne(f, H(11f, 0.5f, 2.5f, true), pdir * 7f);
                links++;
            }
            if (links > 0) { Fx.HitStop(0.06f, 0.04f); Fx.Shake(0.3f, 0.12f); }
            yield return W(0.12f);
        }

        /// <summary>
        /// Maps a kit skill to a custom coroutine by exact name and returns null for a null kit or
        /// any other name. The method contains no yield, so it returns the chosen enumerator
        /// directly.
        /// </summary>
        protected override IEnumerator KitOverride(KitSkill k)
        {
            if (k == null) return null;
            if (k.name == "Onda de Corte") return TripleWave(k);
            if (k.name == "Dança das Pétalas") return PetalDance(k);
            return null;
        }

        private static readonly Color PetalA = new Color(1f, 0.74f, 0.86f), PetalB = new Color(1f, 0.50f, 0.72f), PetalW = new Color(1f, 0.93f, 0.96f);

        /// <summary>
        /// Spawns n petal motes at random angles within 0.4r to r of c, moving along the circle's
        /// tangent and upward. About 45% are larger and pink; the rest are smaller and pale. The up
        /// argument scales the spawn height, which ranges from 0.2 to 2.4.
        /// </summary>
        private void Petals(Vector3 c, float r, int n, float up = 1f)
        {
            for (int i = 0; i < n; i++)
            {
                float ang = Random.Range(0f, Mathf.PI * 2f);
                Vector3 o = new Vector3(Mathf.Cos(ang), 0f, Mathf.Sin(ang)) * r * Random.Range(0.4f, 1f);
                // Turning the offset 90° in the ground plane gives a tangent, so the petals swirl
                // around the center rather than flying outward.
                Vector3 tg = new Vector3(-o.z, 0f, o.x).normalized;
                bool pink = Random.value < 0.45f;
                Fx.Mote(c + o + Vector3.up * Random.Range(0.2f, 2.4f) * up, tg * Random.Range(3f, 6f) + Vector3.up * Random.Range(0.5f, 2f),
                    pink ? PetalB : PetalA, pink ? PetalA : PetalW, pink ? Random.Range(0.26f, 0.32f) : Random.Range(0.12f, 0.2f), Random.Range(0.8f, 1.4f), -0.6f);
            }
        }

        /// <summary>
        /// Three slashes, each starting its own travelling wave. The third wave is longer (size ×
        /// 1.35 instead of 1.15), wider (4.6 instead of 3.6) and deals 1.5 times the kit damage.
        /// Super armor covers the whole sequence and is cleared at the end.
        /// </summary>
        private IEnumerator TripleWave(KitSkill k)
        {
            Vector3 dir = LockAimAssist(k.size, 35f);
            owner.actionMove = 0f;
            owner.superArmor = true;
            owner.Pose(new Vector3(-60, 100, 0), new Vector3(-40, 0, -30), new Vector3(20, 40, 0), 40f);
            Fx.Sparks(Pos + Vector3.up, -dir, FxColor, 10, 6f, 0.6f, 0.3f);
            Fx.Magic(1, Pos, dir, 1.6f, 1.1f, FxColor);
            Sfx.Play(Snd.UltCharge, 0.4f, 1.6f, 0.06f);
            yield return W(0.12f);
            Vector3[] arms = { new Vector3(-80, -90, 0), new Vector3(-150, -60, 0), new Vector3(-20, 0, 0) };
            Vector3[] tors = { new Vector3(25, -40, 0), new Vector3(10, -30, 0), new Vector3(40, 0, 0) };
            for (int i = 0; i < 3; i++)
            {
                bool last = i == 2;
                owner.Pose(arms[i], new Vector3(30, 0, -20), tors[i], 120f);
                Sfx.Play(Snd.HeavySwing, 1f, 0.75f + i * 0.12f, 0.06f);
                Sfx.Play(Snd.Slash, 0.9f, 0.7f + i * 0.1f, 0.06f);
                Fx.SlashArc(Pos, dir, 2.6f, 150f, Color.white, 1.1f, i == 1, 0.12f, last ? 2f : i == 1 ? 1f : 0f);
                // The wave runs on the owner as a separate coroutine, so the three waves overlap
                // and keep moving after this sequence finishes.
                owner.StartCoroutine(WaveRun(Pos, dir, k.size * (last ? 1.35f : 1.15f), last ? 4.6f : 3.6f, k.dmg * (last ? 1.5f : 1f), i));
                Fx.Shake(last ? 0.4f : 0.22f, 0.12f);
                yield return W(last ? 0.16f : 0.22f);
                if (!last) owner.Pose(new Vector3(-40, 60, 0), new Vector3(-30, 0, -20), new Vector3(10, 20, 0), 60f);
                yield return W(0.06f);
            }
            owner.superArmor = false;
            owner.Pose(new Vector3(-40, 60, 0), new Vector3(-30, 0, -20), new Vector3(10, 20, 0), 30f);
            yield return W(0.15f);
        }

        /// <summary>
        /// Moves a slash from 1.5 units ahead of origin to 1.5 + len over 0.42 s. Each frame it
        /// draws two arcs and hits an arc area just behind the leading point, passing the same hit
        /// set every frame. It also leaves ten evenly spaced ground marks and ends with an impact
        /// at the far end.
        /// </summary>
        private IEnumerator WaveRun(Vector3 origin, Vector3 dir, float len, float width, float dmg, int style)
        {
            var hit = new System.Collections.Generic.HashSet<Fighter>();
            float t = 0f, dur = 0.42f;
            var pale = Color.Lerp(FxColor, Color.white, 0.5f);
            int marks = 0;
            while (t < dur)
            {
                t += Time.deltaTime;
                float u = Mathf.Clamp01(t / dur);
                Vector3 bMid = origin + dir * (1.5f + u * len);
                Fx.SlashArc(bMid, dir, width * 0.75f, 120f, FxColor, style == 2 ? 2.2f : 1.1f, style == 1, 0.34f, style == 2 ? 2.4f : style == 1 ? 1.1f : 0f);
                Fx.SlashArc(bMid, dir, width * 0.65f, 110f, Color.white, style == 2 ? 2.2f : 1.1f, style == 1, 0.10f, style == 2 ? 2.4f : style == 1 ? 1.1f : 0f);
                // due is the number of 10% steps reached so far; the inner loop catches up on
                // steps a long frame skipped. For example, if u jumps from 0.18 to 0.43 with marks
                // at 1, marks 1, 2 and 3 are drawn.
                int due = Mathf.FloorToInt(u * 10f);
                while (marks < due)
                {
                    Vector3 pm = origin + dir * (1.5f + (marks / 10f) * len);
                    Fx.Burst(pm, pale, 5, 6f, 0.13f, 0.5f, 12f, 1.3f);
                    // Ground decals go on even marks only; the bursts and motes go on every mark.
                    if (marks % 2 == 0) Fx.Ground(pm, width * 0.5f, FxColor, 1.3f, 1);
                    using (NetSync.Scope _ = NetSync.Local())
                        for (int li = 0; li < 3; li++)
                            Fx.Mote(pm + Random.insideUnitSphere * width * 0.4f + Vector3.up, dir * 6f, Color.white, FxColor, 0.1f, 0.35f, 0f);
                    marks++;
                }
                // The hit area is centered 1.2 units behind the moving point, with width scaled by
                // 0.8; the last style gets stronger knockback.
                Combat.Arc(owner, bMid - dir * 1.2f, dir, width * 0.8f, 75f, H(dmg, 0.45f, style == 2 ? 6f : 3f, true), 12f, hit, 0.9f);
                yield return null;
            }
            Vector3 end = origin + dir * (1.5f + len);
            Fx.Impact(end + Vector3.up * 0.6f, dir, FxColor, 1.1f, 1);
            Fx.Shockwave(end, width, FxColor, 0.8f);
            // Hit-stop plays only if the set gained at least one fighter during the wave.
            if (hit.Count > 0) Fx.HitStop(0.04f, 0.04f);
        }

        /// <summary>
        /// Rising spin attack. The owner is launched up and spins at least three times, hitting all
        /// around with radius R each spin and lifting whoever is hit. Then the owner is driven down
        /// and a larger radial hit of 1.8 times the damage lands on touchdown. The kit color falls
        /// back to FxColor.
        /// </summary>
        private IEnumerator PetalDance(KitSkill k)
        {
            Color c = k.color ?? FxColor;
            Vector3 dir = LockAim();
            owner.actionMove = 0.35f;
            owner.superArmor = true;
            float R = k.size;
            Fx.Magic(1, Pos, dir, R * 0.7f, 0.9f, c);
            Petals(Pos, R, 18, 0.4f);
            Sfx.Play(Snd.Wind, 0.8f, 1.3f, 0.06f);
            owner.Pose(new Vector3(-60, 100, 0), new Vector3(-40, 0, -30), new Vector3(20, 60, 0), 50f);
            yield return W(0.10f);

            // At least three spins; a kit count of 1 still gives 3.
            int spins = Mathf.Max(3, k.count);
            owner.vy = 9f;
            var hit = new System.Collections.Generic.HashSet<Fighter>();
            for (int s0 = 0; s0 < spins; s0++)
            {
                // The vertical speed is topped up each spin so the owner stays airborne, with a
                // weaker boost on the last spin before the fall.
                owner.vy = Mathf.Max(owner.vy, s0 < spins - 1 ? 4.5f : 2f);
                // Facing turns 120° per spin, so spins cycle through 0°, 120° and 240° relative to
                // the aim.
                float ang = s0 * 120f;
                owner.facing = Quaternion.Euler(0, ang, 0) * dir;
                owner.Pose(new Vector3(-90, s0 % 2 == 0 ? -90 : 90, 0), new Vector3(-60, 0, -30), new Vector3(10, s0 % 2 == 0 ? -70 : 70, 0), 140f);
                Vector3 o = Pos;
                Fx.SlashArc(o + Vector3.up * 0.2f, owner.facing, R * 0.9f, 360f, c, 1f + s0 * 0.25f, s0 % 2 == 1, 0.26f, 0f);
                Fx.SlashArc(o + Vector3.up * 0.3f, owner.facing, R * 0.8f, 360f, Color.white, 1f + s0 * 0.25f, s0 % 2 == 1, 0.08f, 0f);
                Petals(o, R * 0.9f, 10, 0.6f);
                Fx.Ring(new Vector3(o.x, o.y, o.z), 0.4f, c, 30, R * 3f, 0.25f, 0.2f, 0.35f);
                // Clearing the set each spin lets the same fighter be hit on every spin.
                hit.Clear();
                int n = Combat.Radial(owner, o, R, H(k.dmg, 0.35f, 9f, true), 3f, hit);
                // Victims get an upward speed of at least 10 so they stay in the air with the
                // owner.
                foreach (var f in hit) if (f != null && f.IsAlive) f.vy = Mathf.Max(f.vy, 10f);
                Sfx.Play(Snd.Slash, 0.9f, 1f + s0 * 0.08f, 0.06f);
                if (n > 0) { Fx.HitStop(0.03f, 0.04f); Fx.Shake(0.15f, 0.08f); }
                yield return W(0.13f);
            }
            owner.Pose(new Vector3(-170, 0, 0), new Vector3(-60, 0, -30), new Vector3(-20, 0, 0), 80f);
            yield return W(0.06f);
            owner.Pose(new Vector3(-20, 0, 0), new Vector3(-30, 0, -20), new Vector3(40, 0, 0), 140f);
            float tt = 0f;
            // Pushes the owner down at -20 or faster until grounded; the 0.45 s limit ends the
            // fall even if the owner never lands.
            while (tt < 0.45f && !owner.Grounded) { tt += Time.deltaTime; owner.vy = Mathf.Min(owner.vy, -20f); yield return null; }
            Vector3 a = Pos;
            Fx.Shockwave(a, R * 1.2f, c, 1f);
            Fx.Ring(a, 0.4f, PetalA, 44, R * 4f, 0.2f, 0.26f, 0.45f);
            Fx.Burst(a + Vector3.up * 0.5f, PetalB, 22, 9f, 0.2f, 0.9f, 1f, 1f, PetalA);
            Petals(a, R * 1.3f, 26, 0.5f);
            // The landing hit passes no hit set and covers 1.15 R, a little more than the spin
            // radius.
            Combat.Radial(owner, a, R * 1.15f, H(k.dmg * 1.8f, 0.5f, 6f, true), 10f);
            Sfx.Play(Snd.HeavySwing, 1f, 0.8f, 0.06f);
            Sfx.Play(Snd.Wind, 0.6f, 1.6f, 0.06f);
            Fx.Shake(0.35f, 0.14f);
            owner.superArmor = false;
            yield return W(0.15f);
        }

        /// <summary>
        /// Counter stance. For 0.80 s the owner's counter window is open and onCounter records the
        /// attacker. If nobody triggers it, or the attacker is dead, the owner recovers and the
        /// skill ends. Otherwise the owner teleports to the attacker's side away from the nearest
        /// wall, faces the wall and strikes the attacker toward it with knockback 17.
        /// </summary>
        protected override IEnumerator Skill2()
        {
            owner.actionMove = 0f;
            owner.Pose(new Vector3(-100, -45, 0), new Vector3(-100, 35, 0), new Vector3(5, 0, 0), 40f);
            Fighter target = null;
            owner.counterWindow = 0.80f;
            owner.onCounter = f => target = f;
            Fx.Text("Postura...", Pos + Vector3.up * 2.3f, FxColor, 0.8f, 0.6f);
            Sfx.Play(Snd.Blink, 0.4f, 0.7f, 0.06f);

            // The local timer matches counterWindow; the loop stops early as soon as the callback
            // sets target.
            float window = 0.80f;
            float t = 0f;
            while (t < window && target == null)
            {
                t += Time.deltaTime;
                if (Random.value < 0.4f)
                    Fx.Mote(Pos + Vector3.up * 1.2f + Random.insideUnitSphere * 0.4f, Vector3.zero, Color.white, FxColor, 0.07f, 0.2f);
                yield return null;
            }
            // Both are cleared whichever way the wait ended, so later hits cannot trigger this
            // counter.
            owner.counterWindow = 0f; owner.onCounter = null;

            if (target == null || !target.IsAlive)
            {
                owner.Pose(new Vector3(-30, 0, 0), new Vector3(-20, 0, 0), Vector3.zero, 22f);
                yield return W(0.20f);
                yield break;
            }

            owner.invuln = 0.6f;
            Sfx.Play(Snd.Counter, 1f, 1f);
            Fx.Flash(Color.white, 0.5f);
            Fx.HitStop(0.16f, 0.04f);
            Fx.SpeedLines(0.4f, FxColor);
            Fx.Text("CONTRA-ATAQUE!", Pos + Vector3.up * 2.6f, FxColor, 1.4f, 1f);

            Vector3 tp = target.transform.position;
            Vector3 wallDir = ArenaBuilder.DirToNearestWall(tp);
            // tp minus wallDir × 1.3 is the point on the attacker's far side from the wall,
            // clamped to the arena by Combat.ClampToArena.
            Vector3 spot = Combat.ClampToArena(tp, tp - wallDir * 1.3f, 0.5f);
            Fx.Afterimage(owner.model, FxColor, 0.35f, 0.8f, 0.7f);
            owner.Teleport(spot);
            owner.facing = wallDir;
            owner.lockFacing = true;
            yield return W(0.05f);
            owner.Pose(new Vector3(-80, -80, 0), new Vector3(20, 0, -20), new Vector3(15, -40, 0), 70f);
            Sfx.Play(Snd.Slash, 1f, 0.75f, 0.06f);
            Fx.SlashArcClassic(Pos, wallDir, 1.6f, 200f, FxColor, 1.1f, false, 0.20f, 0.7f);
            HitOne(target, H(16f, 0.5f, 4f, true), wallDir * 17f);
            yield return W(0.3f);
        }

        /// <summary>
        /// Chain of teleport cuts. Targets are the four nearest enemies within 16 units, kept only
        /// if they are within 9 of the nearest one. The owner teleports around them cutting 20
        /// times for a single target or 12 times otherwise, returns home, plays a slow-motion
        /// wind-up and ends with a burst. The burst hits everyone cut, every enemy within 9.5 of
        /// home, and enemies near any cut target.
        /// </summary>
        protected override IEnumerator Ultimate()
        {
            Vector3 home = Pos;
            var targets = Combat.Enemies(owner)
                .Where(f => (f.transform.position - home).magnitude < 16f)
                .OrderBy(f => (f.transform.position - home).sqrMagnitude)
                .Take(4).ToList();
            if (targets.Count > 1)
                targets = targets.Where((f, idx) => idx == 0 || (f.transform.position - targets[0].transform.position).magnitude < 9f).ToList();
            bool single = targets.Count == 1;
            var hitTargets = new System.Collections.Generic.List<Fighter>();

            // With no targets the skill becomes a dash along Aim with one wide slash.
            if (targets.Count == 0)
            {
                owner.Dash(Aim * 20f, 0.2f);
                Fx.SlashArcClassic(Pos, Aim, 2.5f, 300f, FxColor, 1.1f, false, 0.25f, 1f);
                yield return W(0.3f);
                yield break;
            }

            Vector3 from = Pos;
            int n = single ? 20 : 12;
            for (int i = 0; i < n; i++)
            {
                // Targets take turns; with 3 targets, cut i = 4 goes to targets[1]. A dead or null
                // target is replaced by the first living one, and the loop stops when none is
                // left.
                Fighter tgt = targets[i % targets.Count];
                if (tgt == null || !tgt.IsAlive)
                {
                    tgt = targets.FirstOrDefault(t => t != null && t.IsAlive);
                    if (tgt == null) break;
                }
                Vector3 tp = tgt.transform.position;
                // For one target, steps of 137.5° spread the 20 teleport spots around it without
                // repeating; with several targets the angle is random.
                float ang = single ? i * 137.5f : Random.Range(0f, 360f);
                Vector3 off = Quaternion.Euler(0, ang, 0) * Vector3.forward * 1.4f;
                Vector3 spot = Combat.ClampToArena(tp, tp + off, 0.5f);
                Fx.Afterimage(owner.model, FxColor, 0.3f, 0.8f, 0.7f);
                owner.Teleport(spot);
                Fx.Lightning(from + Vector3.up, spot + Vector3.up, FxColor, 0.05f, 1, 0.4f);
                // from carries the previous spot, so the lightning chains from one cut position to
                // the next.
                from = spot;
                owner.facing = Combat.Flat(tp - spot).normalized;
                owner.Pose(new Vector3(-90, Random.Range(-90, 90), 0), new Vector3(-30, 0, -30), new Vector3(10, Random.Range(-40, 40), 0), 80f);
                Sfx.Play(Snd.Slash, 0.9f, Random.Range(0.9f, 1.3f), 0.06f);
                // Tilt cycles through -1.3, 0 and 1.3 as i % 3 goes 0, 1, 2.
                float tilt = ((i % 3) - 1) * 1.3f;
                Fx.SlashArc(tp, owner.facing, 1.5f, 150f, FxColor, 1.1f, i % 2 == 1, 0.10f, tilt);

                Vector3 dirLaser = Quaternion.Euler(0, ang + 90f, 0) * Vector3.forward + Vector3.up * ((i % 3 - 1) * 0.6f);
                Vector3 dirN = dirLaser.normalized;
                Vector3 tmid = tp + Vector3.up * 1.15f;
                Fx.Lightning(tmid - dirN * 1.5f, tmid + dirN * 1.5f, Color.white, 0.035f, 1, 0.45f);

                // Cuts deal light damage with no knockback and clear knockVel, so targets stay in
                // place for the later cuts; hitTargets records each distinct fighter once.
                HitOne(tgt, H(single ? 4f : 6.5f, 1.2f), Vector3.zero);
                tgt.knockVel = Vector3.zero;
                if (!hitTargets.Contains(tgt)) hitTargets.Add(tgt);

                yield return W(single ? 0.055f : 0.09f);
            }

            Fx.Afterimage(owner.model, FxColor, 0.4f, 0.8f, 0.7f);
            // Returns to the starting point, clamped to the arena from the last cut spot.
            owner.Teleport(Combat.ClampToArena(from, home, 0.5f));
            Vector3 a = Pos;

            var cam = CameraRig.I != null ? CameraRig.I.cam : Camera.main;
            bool localUlt = owner.isLocal && cam != null;
            // The screen-space focus point is computed only for the local owner with a camera; the
            // same flag gates both DimensionCut calls so Begin and Shatter always run as a pair.
            Vector2 focusUV = localUlt ? (Vector2)cam.WorldToScreenPoint(a + Vector3.up * 1.2f) : Vector2.zero;
            if (localUlt) DimensionCut.Begin(focusUV, 1.6f, FxColor);

            Fx.SlowMo(1.1f);
            owner.Pose(new Vector3(-90, -70, 0), new Vector3(-40, 40, -20), new Vector3(0, -15, 0), 18f);
            yield return W(0.18f);
            // Six steps move the pose from the wind-up (u = 1/6) to the end pose (u = 1). Marks
            // appear at i = 0, 2 and 4, at 15°, 135° and 255° on a 4.5 radius. Inside that branch
            // i is even, so each mark sits at height 1.4 with a vertical slope of +0.35.
            for (int i = 0; i < 6; i++)
            {
                float u = (i + 1) / 6f;
                owner.Pose(Vector3.Lerp(new Vector3(-90, -70, 0), new Vector3(-15, 10, 15), u), new Vector3(-50, 30, 0),
                    Vector3.Lerp(new Vector3(0, -15, 0), new Vector3(-5, 5, 0), u), 6f);
                if (i % 2 == 0)
                {
                    float ang = (i * 60f + 15f) * Mathf.Deg2Rad;
                    Vector3 mark = a + new Vector3(Mathf.Cos(ang) * 4.5f, 1.4f + (i % 2) * 0.8f, Mathf.Sin(ang) * 4.5f);
                    Vector3 d = new Vector3(-Mathf.Sin(ang), (i % 2 == 0 ? 1f : -1f) * 0.35f, Mathf.Cos(ang)).normalized;
                    Fx.Lightning(mark - d * 1.6f, mark + d * 1.6f, Color.white, 0.03f, 1, 1.0f);
                }
                if (i == 4) Fx.Text("...", a + Vector3.up * 2.4f, Color.white, 1f, 0.5f);
                yield return W(0.14f);
            }

            Sfx.Play(Snd.Click, 0.7f, 0.6f);
            Sfx.Play(Snd.Shatter, 1f, 0.55f);
            Sfx.Play(Snd.Shatter, 0.8f, 0.8f);
            Sfx.Play(Snd.KatanaFinal, 1f, 0.82f);
            Sfx.Play(Snd.HeavyHit, 0.9f, 0.6f);
            RunSide(KatanaFinalCuts());
            if (localUlt) DimensionCut.Shatter(cam, focusUV);
            Fx.Flash(Color.white, 0.45f);
            Fx.Shake(0.7f, 0.4f);

            // Sideways to the facing with a downward tilt, giving the diagonal line of the big
            // final lightning streak.
            Vector3 side = Vector3.Cross(Vector3.up, owner.facing).normalized * 0.85f + Vector3.up * -0.35f;
            Vector3 dir = side.normalized;
            Vector3 pf = a + Vector3.up * 1.6f + owner.facing * 3f;
            Fx.Lightning(pf - dir * 14f, pf + dir * 14f, Color.white, 0.28f, 1, 0.7f);
            // Three lightning strokes at 30°, 150° and 270° on a radius of 5, each drawn along the
            // circle's tangent.
            for (int k = 0; k < 3; k++)
            {
                float ang = (k * 120f + 30f) * Mathf.Deg2Rad;
                Vector3 mp = a + new Vector3(Mathf.Cos(ang) * 5f, 1.6f, Mathf.Sin(ang) * 5f);
                Vector3 d = new Vector3(-Mathf.Sin(ang), 0f, Mathf.Cos(ang)).normalized;
                Fx.Lightning(mp - d * 3.4f, mp + d * 3.4f, Color.Lerp(Color.white, FxColor, 0.35f), 0.09f, 1, 0.55f);
            }
            Fx.Ring(a, 0.4f, FxColor, 40, 16f, 0.25f, 0.22f, 0.5f);
            Fx.Shockwave(a, 9.5f, FxColor, 0.8f);
            Fx.Burst(a + Vector3.up * 1.2f, Color.white, 12, 10f, 0.1f, 0.45f, 1f, 0.6f);

            // The hash set keeps each fighter once however many rules include it; null or dead
            // entries are skipped when damage is applied.
            var struck = new System.Collections.Generic.HashSet<Fighter>(hitTargets);
            foreach (var f in Combat.Enemies(owner))
            {
                Vector3 d = Combat.Flat(f.transform.position - a);
                // The flat radius matches the 9.5 shockwave drawn above.
                if (d.magnitude < 9.5f) struck.Add(f);
            }
            // Enemies within 4 units plus body radius of any cut target are gathered here and
            // merged afterwards; duplicates collapse when they are added to the set.
            var extra = new System.Collections.Generic.List<Fighter>();
            foreach (var f in hitTargets)
            {
                if (f == null) continue;
                Vector3 fp = f.transform.position;
                Fx.Shockwave(fp, 4f, FxColor, 0.7f);
                Fx.Ring(fp, 0.3f, Color.white, 30, 11f, 0.3f, 0.16f, 0.35f);
                foreach (var t in Combat.Enemies(owner))
                {
                    if (t == null || struck.Contains(t)) continue;
                    Vector3 d = Combat.Flat(t.transform.position - fp);
                    if (d.magnitude < 4f + t.bodyRadius) extra.Add(t);
                }
            }
            foreach (var f in extra) struck.Add(f);

            foreach (var f in struck)
            {
                if (f == null || !f.IsAlive) continue;
                Vector3 p = f.transform.position;
                // A fighter standing at the center falls back to the owner's facing so the X
                // effect and knockback still have a direction.
                Vector3 ax = Combat.Flat(p - a); if (ax.sqrMagnitude < 0.01f) ax = owner.facing;
                Vector3 sd = Vector3.Cross(Vector3.up, ax.normalized).normalized;
                Vector3 tc = p + Vector3.up * 1.1f;
                Vector3 o1 = (sd + Vector3.up * 0.8f).normalized * 1.4f, o2 = (sd - Vector3.up * 0.8f).normalized * 1.4f;
                Fx.Lightning(tc - o1, tc + o1, Color.white, 0.06f, 1, 0.45f);
                Fx.Lightning(tc - o2, tc + o2, Color.white, 0.06f, 1, 0.45f);
                Vector3 away = Combat.Flat(p - a); if (away.sqrMagnitude < 0.01f) away = owner.facing;
                bool big = hitTargets.Contains(f);
                // Fighters that were cut take 26 (single target) or 21; those caught only by the
                // area take 14. All are knocked straight away from the center with strength 22.
                HitOne(f, H(big ? (single ? 26f : 21f) : 14f, 0.8f, 7f, true), away.normalized * 22f);
            }

            yield return W(0.35f);
        }

        public override string SupremeName => "Lâmina Devastadora";
        public override string SupremeDesc => "Uma projeção de luz envolve a lâmina por 10 s e ela fica enorme: cada golpe corta também num arco de luz de até 7 m à sua frente.";
        public override float SupremeCdMax => 90f;
        public override float SupremeDuration => 10f;

        private static readonly Color DevBlue = new Color(0.30f, 0.72f, 1f), DevCore = new Color(0.86f, 0.97f, 1f);
        /// <summary>
        /// Reports 4 while the supreme is active and 0 otherwise; the param exposes devPhase.
        /// </summary>
        public override byte SupremeVis => SupremeActive ? (byte)4 : (byte)0;

        private const float DevReach = 7f;
        private byte devPhase;
        public override byte SupremeVisParam => devPhase;

        /// <summary>
        /// Damage multiplier for supreme slashes: with supremeDmg 0.2 and ultPower 1.5 it is 1.2 ×
        /// 1.5 = 1.8, so a finisher slash deals 10 × 1.8 = 18. Without an owner, ultPower counts as
        /// 1.
        /// </summary>
        private float DevPower => (1f + supremeDmg) * (owner != null ? owner.ultPower : 1f);

        /// <summary>
        /// Charge pose, then BeginSupremeState, effects and a banner, and the DevLife watcher that
        /// ends the mode. During the charge the owner has super armor and at least 0.8 s of
        /// invulnerability; super armor is cleared after the closing pose.
        /// </summary>
        protected override IEnumerator Supreme()
        {
            devPhase = 0;
            owner.superArmor = true;
            owner.invuln = Mathf.Max(owner.invuln, 0.8f);
            owner.actionMove = 0f;
            owner.Pose(new Vector3(-172f, 8f, 0f), new Vector3(-30f, -10f, -20f), new Vector3(-10f, 0f, 0f), 24f);
            Sfx.Play(Snd.UltCharge, 0.9f, 1.15f);
            Fx.Pillar(Pos, DevBlue, 24f, 1.4f, 0.9f);
            Fx.Burst(Pos + Vector3.up * 3f, DevCore, 18, 4f, 0.12f, 0.6f, -2f, 1f, DevBlue);
            yield return W(0.4f);
            // The state begins only after the charge wait, so basic attacks made during the charge
            // get no extra light slash.
            BeginSupremeState(SupremeDuration);
            Sfx.Play(Snd.Rune, 0.9f, 1.3f);
            Sfx.Play(Snd.Slash, 1f, 0.55f);
            Fx.Flash(DevBlue, 0.3f);
            Fx.Shake(0.25f, 0.35f);
            Fx.GlowAt(Pos + Vector3.up * 2.5f, DevBlue, 16f, 3.2f, 0.9f);
            Fx.Ring(Pos, 0.4f, DevBlue, 56, 16f, 0.15f, 0.3f, 0.7f);
            Fx.Ring(Pos, 0.6f, DevCore, 36, 10f, 0.5f, 0.22f, 0.5f);
            // Four arcs facing 45°, 135°, 225° and 315°, alternating blue and core colors.
            for (int i = 0; i < 4; i++)
                Fx.SlashArcClassic(Pos + Vector3.up * 1.2f, Quaternion.Euler(0f, i * 90f + 45f, 0f) * Vector3.forward, 3.2f, 120f, i % 2 == 0 ? DevBlue : DevCore, 1.1f + i * 0.2f, i % 2 == 0, 0.2f, 0.8f);
            Fx.Banner("LÂMINA DEVASTADORA", "A LÂMINA DE LUZ ALCANÇA LONGE  •  10 s", DevBlue, 1.8f);
            owner.ShowEffect("Lâmina Devastadora", "golpes de luz até 7 m", DevBlue, SupremeDuration);
            RunSide(DevLife());
            owner.Pose(new Vector3(-60f, 30f, 20f), new Vector3(-40f, -20f, -20f), new Vector3(4f, 10f, 0f), 40f);
            yield return W(0.25f);
            owner.superArmor = false;
        }

        /// <summary>
        /// Checks every frame until the owner is gone or dead, Held turns false, SupremeDuration
        /// has passed on Time.time, or SupremeActive is cleared. Then it resets devPhase and calls
        /// EndSupremeState once.
        /// </summary>
        private IEnumerator DevLife()
        {
            float end = Time.time + SupremeDuration;
            while (owner != null && owner.IsAlive && Held && Time.time < end && SupremeActive)
                yield return null;
            devPhase = 0;
            EndSupremeState();
        }

        /// <summary>
        /// Adds a light slash beside each basic step while the supreme is active and devPhase is 0.
        /// The direction comes from the aim input when it is non-zero, otherwise from the facing,
        /// otherwise world forward. It runs as a side coroutine, so the normal combo step still
        /// plays.
        /// </summary>
        protected override void OnBasicStart(int step)
        {
            if (!SupremeActive || devPhase != 0 || owner == null) return;
            Vector3 dir = owner.facing.sqrMagnitude > 0.01f ? Combat.Flat(owner.facing).normalized : Vector3.forward;
            if (owner.cmd.aim.sqrMagnitude > 0.01f) dir = Combat.Flat(owner.cmd.aim).normalized;
            RunSide(DevSlash(dir, step));
        }

        /// <summary>
        /// Two colored ribbons on the socket, then a wait, then three layered arcs with sparks,
        /// glow and motes, one damage arc, and a faint outer arc after 0.05. Step 2 is the
        /// finisher: 8 reach instead of 7, a 150° arc instead of 120°, more motes, shake, and
        /// higher damage and knockback.
        /// </summary>
        private IEnumerator DevSlash(Vector3 dir, int step)
        {
            var hand = owner != null && owner.model != null ? owner.model.weaponSocket : null;
            if (hand != null)
            {
                // The ribbon time is divided by WaitScale like BladeTrail, slightly longer for the
                // finisher.
                float dur = (step == 2 ? 0.26f : 0.20f) / Mathf.Max(0.01f, WaitScale);
                BladeRibbon.Spawn(hand, new Color(0.62f, 0.45f, 1f), dur, 1.6f, 0.6f, 6.1f);
                BladeRibbon.Spawn(hand, new Color(0.40f, 0.92f, 1f), dur, 1.2f, 1.0f, 5.7f);
            }
            yield return W(step == 2 ? 0.13f : 0.09f);
            // The slash is dropped if the owner died or was removed during the wind-up.
            if (owner == null || !owner.IsAlive) yield break;
            Vector3 c = Pos + Vector3.up * 1.05f;
            bool fin = step == 2;
            float reach = fin ? 8f : 7f;
            float arc = fin ? 150f : 120f;
            // Step 0 tilts one way, step 1 the other and the finisher is level, matching the
            // alternating combo swings.
            float tilt = step == 0 ? -1.4f : step == 1 ? 1.4f : 0f;
            Fx.SlashArcClassic(c, dir, reach, arc, new Color(0.58f, 0.42f, 1f, 0.32f), 1f, step == 1, 0.60f, tilt);
            Fx.SlashArcClassic(c, dir, reach * 0.97f, arc - 6f, new Color(0.35f, 0.88f, 1f, 0.5f), 1.02f, step == 1, 0.32f, tilt);
            Fx.SlashArcClassic(c, dir, reach * 0.94f, arc - 12f, new Color(1f, 1f, 1f, 0.8f), 1.04f, step == 1, 0.08f, tilt);
            Vector3 axis = Vector3.Cross(Vector3.up, dir);
            // e1 and e2 are the two ends of the arc at full reach; the sparks go to the end where
            // that step's swing finishes.
            Vector3 e1 = c + Quaternion.AngleAxis(-arc * 0.5f, Vector3.up) * dir * reach;
            Vector3 e2 = c + Quaternion.AngleAxis(arc * 0.5f, Vector3.up) * dir * reach;
            Fx.Sparks(step == 1 ? e1 : e2, axis * (step == 1 ? -1f : 1f), DevCore, 10, 13f, 0.5f, 0.25f);
            Fx.GlowAt(c + dir * reach * 0.55f, DevBlue, 9f, fin ? 2.6f : 1.8f, 0.22f);
            for (int i = 0; i < (fin ? 8 : 5); i++)
            {
                float r = Random.value;
                Color col = r < 0.4f ? new Color(0.45f, 0.9f, 1f) : r < 0.75f ? new Color(0.7f, 0.55f, 1f) : Color.white;
                Fx.Mote(c + dir * Random.Range(2f, reach) + axis * Random.Range(-reach * 0.5f, reach * 0.5f),
                    dir * Random.Range(1f, 3f) + Vector3.up * 0.6f, Color.white, col, Random.Range(0.07f, 0.13f), 0.55f);
            }
            if (fin) { Fx.Shake(0.12f, 0.15f); Sfx.Play(Snd.Slash, 0.6f, 0.65f); }
            float dmg = (fin ? 10f : 6.5f) * DevPower;
            // Damage is centered on Pos rather than the raised c and is passed half of the drawn
            // arc width; only the finisher uses the fin flag and knockback.
            Combat.Arc(owner, Pos, dir, reach, arc * 0.5f, Combat.Hit(dmg, fin ? 0.30f : 0.12f, DevBlue, fin ? 2.5f : 0f, fin: fin), fin ? 10f : 4f);
            yield return W(0.05f);
            if (owner == null) yield break;
            Fx.SlashArcClassic(c, dir, reach * 1.04f, arc + 8f, new Color(0.85f, 0.55f, 1f, 0.22f), 0.98f, step == 1, 0.45f, tilt * 1.1f);
        }
    }
}
