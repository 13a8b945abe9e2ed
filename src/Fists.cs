/*
 * Defines a fist weapon: it builds voxel gauntlets in one of three styles and runs every attack as
 * a coroutine that drives the owner's pose, movement and armor flags. Each attack calls Combat for
 * hits and Fx/Sfx for effects, and paces itself with W waits. Attacks set owner state such as
 * actionMove, superArmor, invuln and lockFacing at their start and clear some of it before ending.
 * The supreme is a chain: Supreme opens the supreme state and starts DragonLife beside it. While
 * the state is active, OnBasicStart adds a DragonBreath to each basic swing. When the timer runs
 * out, DragonLife runs DragonCharge. drPhase is the shared flag between these coroutines, and it
 * is also published through SupremeVisParam.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public class Fists : Weapon
    {
        /// <summary>
        /// Fire palette for Skill1's dash and uppercut; FireCore is the bright inner colour used
        /// alongside FireA in motes, arcs and bursts.
        /// </summary>
        static readonly Color FireA = new Color(1f, 0.55f, 0.15f);
        static readonly Color FireCore = new Color(1f, 0.92f, 0.6f);
        /// <summary>
        /// KiBlue tints EnergyFury, FuryAura and ChiPalms; KiGold tints ClosedBody.
        /// </summary>
        static readonly Color KiBlue = new Color(0.48f, 0.85f, 1f);
        static readonly Color KiGold = new Color(1f, 0.85f, 0.35f);
        /// <summary>
        /// Grid drawn by DeathKanji, where each '#' becomes a pair of motes spaced 0.26 apart. The
        /// width is read from row 0 alone, so every row must be at least as long as the first, or
        /// indexing throws. Here all 10 rows have 12 cells.
        /// </summary>
        static readonly string[] Kanji =
        {
            "############",
            "...#....#...",
            "..#####.#..#",
            "..#...#.#.#.",
            ".#..#.#.##..",
            "#....#..#...",
            "....#...#...",
            "...#....#...",
            "..#.....#..#",
            "##......####"
        };

        /// <summary>
        /// Palette for the dragon supreme: DragonC is the main colour, DragonCore the bright centre
        /// and DragonFire the trailing ember colour.
        /// </summary>
        static readonly Color DragonC = new Color(1f, 0.68f, 0.22f);
        static readonly Color DragonCore = new Color(1f, 0.95f, 0.7f);
        static readonly Color DragonFire = new Color(1f, 0.42f, 0.12f);
        /// <summary>
        /// Stays 0 while the supreme is idle or breathing, and is set to 1 only while
        /// DragonCharge's line charge runs. OnBasicStart skips breaths while it is nonzero. Every
        /// path that ends the supreme resets it to 0.
        /// </summary>
        byte drPhase;

        public override string Name { get { return "Punhos"; } }
        public override string Description { get { return "Lutador corpo a corpo. Investida com soco que arremessa, salto em cima do inimigo e uma ultimate de combo devastador."; } }
        public override Color FxColor { get { return new Color(1f, 0.72f, 0.25f); } }
        public override string[] AbilityNames { get { return new[] { "Sequência de Socos", "Investida do Punho", "Salto do Dragão", "Punho do Juízo Final" }; } }
        public override float[] CooldownMax { get { return new[] { 5f, 6f }; } }
        public override float MoveSpeed { get { return 7.3f; } }
        public override float MaxHp { get { return 240f; } }
        public override float PreferredRange { get { return 2.3f; } }

        /// <summary>
        /// The golden flag must be stored before Gauntlet runs, because the style methods and
        /// TrimColor read the field rather than the argument.
        /// </summary>
        public override void BuildModel(Transform socket, bool golden) { this.golden = golden; Gauntlet(socket); }
        /// <summary>
        /// Ignores its own golden argument and builds from the golden field, so BuildModel must run
        /// first for the off-hand to match the main hand. A null socket builds nothing.
        /// </summary>
        public override void BuildOffhand(Transform socketL, bool golden)
        {
            if (socketL != null) Gauntlet(socketL);
        }

        void Gauntlet(Transform s)
        {
            // The style comes from the last decimal digit of variant: 8–9 give Claws, 5–7 give
            // Knuckles, anything else gives Classic. For example, 17 gives Knuckles and 28 gives
            // Claws. Variant 0 is always Classic. A negative variant gives a negative remainder
            // (-2 % 10 is -2), so it also falls to Classic.
            int v = variant % 10;
            if (variant != 0 && v >= 8) Claws(s);
            else if (variant != 0 && v >= 5) Knuckles(s);
            else Classic(s);
        }

        /// <summary>
        /// Golden overrides grade. Otherwise grades 3+, 2 and 1 each pick a warmer metal, and grade
        /// 0 or below gets a grey.
        /// </summary>
        Color TrimColor
        {
            get
            {
                int g = ModelGrade;
                if (golden) return VoxelFactory.Hex("fff1a8");
                if (g >= 3) return VoxelFactory.Hex("f0cc6a");
                if (g >= 2) return VoxelFactory.Hex("d9b75a");
                if (g >= 1) return VoxelFactory.Hex("a8864a");
                return VoxelFactory.Hex("6a6670");
            }
        }

        /// <summary>
        /// Adds detail cumulatively by ModelGrade. Grade 1+ adds two wrist studs at x ±0.08. Grade
        /// 3+ adds an FxColor gem at (0, gemY, gemZ) and a front band. Grade 4+ adds glowing side
        /// strips at x ±(sideX+0.002). Grade 2 adds nothing here, because each style adds its own
        /// grade-2 piece. The small offsets (+0.004, +0.003, +0.002) set trims just outside the
        /// style's surfaces, which is why each style passes its own measurements.
        /// </summary>
        void GradeTrim(Transform s, float wristZ, float frontZ, float sideX, float gemY, float gemZ, Color gold)
        {
            int g = ModelGrade;
            if (g >= 1)
            {
                // Mirrors the stud across the glove by multiplying x by -1 and then +1.
                foreach (float side in new[] { -1f, 1f })
                    VoxelFactory.Cube(s, new Vector3(side * 0.08f, 0.22f, wristZ + 0.004f), new Vector3(0.025f, 0.025f, 0.012f), gold, false, false, true, "v");
            }
            if (g >= 3)
            {
                VoxelFactory.Cube(s, new Vector3(0f, gemY, gemZ), new Vector3(0.045f, 0.03f, 0.012f), FxColor, true, false, true, "v");
                VoxelFactory.Cube(s, new Vector3(0f, 0.1f, frontZ + 0.003f), new Vector3(0.2f, 0.012f, 0.006f), gold, false, false, true, "v");
            }
            if (g >= 4)
            {
                foreach (float side in new[] { -1f, 1f })
                    VoxelFactory.Cube(s, new Vector3(side * (sideX + 0.002f), 0.02f, 0f), new Vector3(0.004f, 0.012f, 0.22f), FxColor, true, false, true, "v");
            }
        }

        /// <summary>
        /// Classic builds stacked boxes: body, lighter band, leather cuff and trim rim at y 0.29. A
        /// row of four knuckles sits in front, each with a lighter cap pushed 0.03 further forward.
        /// </summary>
        void Classic(Transform s)
        {
            Color gauntlet = golden ? Gold : VoxelFactory.Hex("8a3a2a");
            Color gLight = Color.Lerp(gauntlet, Color.white, 0.25f), gold = TrimColor, leather = VoxelFactory.Hex("3a2418");
            VoxelFactory.Cube(s, new Vector3(0, 0.02f, 0), new Vector3(0.27f, 0.24f, 0.29f), gauntlet, false, false, true, "v");
            VoxelFactory.Cube(s, new Vector3(0, 0.12f, 0), new Vector3(0.25f, 0.06f, 0.27f), gLight, false, false, true, "v");
            VoxelFactory.Cube(s, new Vector3(0, 0.22f, 0), new Vector3(0.25f, 0.13f, 0.27f), leather, false, false, true, "v");
            VoxelFactory.Cube(s, new Vector3(0, 0.29f, 0), new Vector3(0.28f, 0.04f, 0.30f), gold, false, false, true, "v");
            for (int i = 0; i < 4; i++)
            {
                // Knuckle centres step 0.06 from -0.09, giving -0.09, -0.03, 0.03 and 0.09, which
                // is symmetric about the glove centre.
                float fx = -0.09f + i * 0.06f;
                VoxelFactory.Cube(s, new Vector3(fx, -0.08f, 0.15f), new Vector3(0.05f, 0.06f, 0.04f), gold, false, false, true, "v");
                VoxelFactory.Cube(s, new Vector3(fx, -0.08f, 0.18f), new Vector3(0.025f, 0.03f, 0.03f), gLight, false, false, true, "v");
            }
            // Grade-2 piece for this style: an FxColor plate on the glove front. GradeTrim then
            // adds the grade 1, 3 and 4 pieces.
            if (ModelGrade >= 2) VoxelFactory.Cube(s, new Vector3(0, 0.04f, 0.15f), new Vector3(0.07f, 0.07f, 0.02f), FxColor, true, false, true, "v");
            GradeTrim(s, 0.135f, 0.145f, 0.135f, 0.29f, 0.155f, gold);
        }

        /// <summary>
        /// Builds a leather glove with a steel bar across the front. It has four dark knuckle
        /// blocks and four light studs turned 45° about z so they read as diamonds.
        /// </summary>
        void Knuckles(Transform s)
        {
            Color leather = VoxelFactory.Hex("3a2418"), strap = VoxelFactory.Hex("5a3a24");
            Color steel = golden ? Gold : VoxelFactory.Hex("b8bcc6");
            Color dark = Color.Lerp(steel, Color.black, 0.3f);
            VoxelFactory.Cube(s, new Vector3(0, 0.03f, 0), new Vector3(0.26f, 0.22f, 0.27f), leather, false, false, true, "v");
            VoxelFactory.Cube(s, new Vector3(0, 0.15f, 0), new Vector3(0.24f, 0.05f, 0.25f), strap, false, false, true, "v");
            VoxelFactory.Cube(s, new Vector3(0, 0.23f, 0), new Vector3(0.25f, 0.10f, 0.26f), leather, false, false, true, "v");
            VoxelFactory.Cube(s, new Vector3(0, 0.23f, 0.135f), new Vector3(0.18f, 0.03f, 0.010f), strap, false, false, true, "v");
            VoxelFactory.Cube(s, new Vector3(0, -0.07f, 0.17f), new Vector3(0.30f, 0.09f, 0.07f), steel, false, false, true, "v");
            VoxelFactory.Cube(s, new Vector3(0, -0.12f, 0.15f), new Vector3(0.28f, 0.03f, 0.08f), dark, false, false, true, "v");
            for (int i = 0; i < 4; i++)
            {
                // Stud centres run -0.105, -0.035, 0.035 and 0.105 (step 0.07), centred on the
                // glove.
                float fx = -0.105f + i * 0.07f;
                VoxelFactory.Cube(s, new Vector3(fx, -0.07f, 0.13f), new Vector3(0.06f, 0.075f, 0.03f), dark, false, false, true, "v");
                VoxelFactory.Cube(s, new Vector3(fx, -0.07f, 0.23f), new Vector3(0.035f, 0.035f, 0.06f), Color.Lerp(steel, Color.white, 0.4f), false, false, true, "v")
                    .transform.localRotation = Quaternion.Euler(0, 0, 45);
            }
            if (ModelGrade >= 2) VoxelFactory.Cube(s, new Vector3(0, -0.02f, 0.21f), new Vector3(0.05f, 0.03f, 0.01f), FxColor, true, false, true, "v");
            GradeTrim(s, 0.140f, 0.135f, 0.130f, 0.23f, 0.144f, TrimColor);
        }

        /// <summary>
        /// Builds a glove with three claws per hand. Each claw has three segments that step lower
        /// and further forward while tilting more (-6°, -18°, -32° about x), ending in a tip
        /// lightened halfway to white.
        /// </summary>
        void Claws(Transform s)
        {
            Color leather = golden ? Gold : VoxelFactory.Hex("2e2a36");
            Color pad = Color.Lerp(leather, Color.white, 0.3f), gold = TrimColor, strap = VoxelFactory.Hex("3a2418");
            Color bone = golden ? VoxelFactory.Hex("fff1a8") : VoxelFactory.Hex("d8dde8");
            VoxelFactory.Cube(s, new Vector3(0, 0.02f, 0), new Vector3(0.27f, 0.24f, 0.29f), leather, false, false, true, "v");
            VoxelFactory.Cube(s, new Vector3(0, 0.13f, -0.01f), new Vector3(0.29f, 0.05f, 0.30f), pad, false, false, true, "v");
            VoxelFactory.Cube(s, new Vector3(0, 0.22f, 0), new Vector3(0.25f, 0.13f, 0.27f), strap, false, false, true, "v");
            VoxelFactory.Cube(s, new Vector3(0, 0.29f, 0), new Vector3(0.29f, 0.05f, 0.31f), gold, false, false, true, "v");
            for (int i = 0; i < 3; i++)
            {
                // Claw columns sit at x -0.08, 0 and 0.08.
                float fx = -0.08f + i * 0.08f;
                VoxelFactory.Cube(s, new Vector3(fx, -0.10f, 0.13f), new Vector3(0.05f, 0.06f, 0.05f), gold, false, false, true, "v");
                VoxelFactory.Cube(s, new Vector3(fx, -0.23f, 0.14f), new Vector3(0.035f, 0.20f, 0.045f), bone, false, false, true, "v")
                    .transform.localRotation = Quaternion.Euler(-6, 0, 0);
                VoxelFactory.Cube(s, new Vector3(fx, -0.39f, 0.17f), new Vector3(0.028f, 0.15f, 0.038f), bone, false, false, true, "v")
                    .transform.localRotation = Quaternion.Euler(-18, 0, 0);
                VoxelFactory.Cube(s, new Vector3(fx, -0.50f, 0.21f), new Vector3(0.020f, 0.09f, 0.03f), Color.Lerp(bone, Color.white, 0.5f), false, false, true, "v")
                    .transform.localRotation = Quaternion.Euler(-32, 0, 0);
            }
            if (ModelGrade >= 2) VoxelFactory.Cube(s, new Vector3(0, -0.26f, 0.15f), new Vector3(0.2f, 0.012f, 0.012f), FxColor, true, false, true, "v");
            GradeTrim(s, 0.135f, 0.145f, 0.135f, 0.29f, 0.16f, gold);
        }

        /// <summary>
        /// Scales the impact to 1.2 for a big hit and 0.7 otherwise; only the big variant adds an
        /// eight-particle burst.
        /// </summary>
        void Impact(Vector3 at, Vector3 dir, bool big)
        {
            Fx.Impact(at, dir, FxColor, big ? 1.2f : 0.7f, 0);
            if (big) Fx.Burst(at, FxColor, 8, 7f, 0.1f, 0.3f, 14f, 0.6f);
        }

        /// <summary>
        /// Returns a fist point 1.25 above Pos and 0.75 along dir, shifted 0.22 sideways. For dir
        /// (0,0,1), Cross(up, dir) is (1,0,0), so the right fist lands at x +0.22 and the left at
        /// -0.22. A vertical dir makes the cross product zero, so the sideways shift drops out.
        /// </summary>
        Vector3 FistPos(bool left, Vector3 dir)
        {
            Vector3 side = Vector3.Cross(Vector3.up, dir).normalized;
            return Pos + Vector3.up * 1.25f + dir * 0.75f + side * (left ? -0.22f : 0.22f);
        }

        /// <summary>Rastro de um soco: pó e estilhaços voando na direção do golpe.</summary>
        void PunchTrail(Vector3 from, Vector3 to, Color c)
        {
            Vector3 d = to - from;
            float len = d.magnitude;
            // Returns early for near-zero spans, which also keeps the division below from dividing
            // by about zero.
            if (len < 0.05f) return;
            d /= len;
            Fx.Mote(from, d * 3f, Color.white, c, 0.32f, 0.12f, 0f);
            // The mote count grows with span length, 4 per unit, clamped to 4–8. For len 1.5, n is
            // 6, and motes sit at t = 1/7 … 6/7. Both endpoints are excluded, and sizes shrink
            // from 0.24 toward 0.12 along the trail.
            int n = Mathf.Clamp(Mathf.RoundToInt(len * 4f), 4, 8);
            for (int i = 1; i <= n; i++)
            {
                float t = i / (float)(n + 1);
                Fx.Mote(Vector3.Lerp(from, to, t) + Random.insideUnitSphere * 0.04f, d * 6f, Color.white, c, Mathf.Lerp(0.24f, 0.12f, t), 0.1f + 0.06f * t, 0f);
            }
            Fx.Sparks(from + d * 0.2f, d, Color.Lerp(c, Color.white, 0.5f), 4, 26f, 0.10f, 0.13f);
        }

        /// <summary>
        /// Step 1 throws the left jab, step 2 the finisher, and any other step the right jab. The
        /// finisher winds up longer (0.12 vs 0.05 s), lunges farther (9 vs 5), passes larger hit
        /// values and recovers longer. actionMove 0.35 keeps some steering during the swing.
        /// </summary>
        protected override IEnumerator Basic(int step)
        {
            Vector3 dir = LockAim();
            owner.actionMove = 0.35f;
            bool fin = step == 2;
            bool left = step == 1;
            if (left) owner.Pose(new Vector3(-40, 0, 0), new Vector3(-60, 40, -30), new Vector3(0, -25, 0), 50f);
            else owner.Pose(new Vector3(-60, -40, 30), new Vector3(-40, 0, 0), new Vector3(0, 25, 0), 50f);
            yield return W(fin ? 0.12f : 0.05f);
            if (left) owner.Pose(new Vector3(-30, 0, 0), new Vector3(-95, 0, 0), new Vector3(8, 30, 0), 80f);
            else owner.Pose(new Vector3(-95, 0, 0), new Vector3(-30, 0, 0), new Vector3(8, -30, 0), 80f);
            // The lunge goes along the aim locked at the start, so turning mid-swing does not bend
            // it.
            owner.Dash(dir * (fin ? 9f : 5f), 0.07f);
            Sfx.Play(Snd.Hit, 0.7f, fin ? 0.8f : 1.2f, 0.06f);
            // Hits everything in a 70° arc of radius 2.6 in front of Pos. The returned count only
            // gates the finisher's screen shake.
            int hit = Combat.Arc(owner, Pos, dir, 2.6f, 70f, H(fin ? 10f : 5f, fin ? 0.4f : 0.2f, fin ? 3f : 0f, fin), fin ? 13f : 3f);
            Fx.Burst(Pos + Vector3.up * 1.2f + dir * 1.2f, FxColor, fin ? 10 : 6, fin ? 8f : 5f, 0.12f, 0.35f, 14f, 0.6f);
            if (fin && hit > 0) Fx.Shake(0.15f, 0.08f);
            yield return W(fin ? 0.28f : 0.12f);
        }

        protected override IEnumerator Skill1()
        {
            // Aim-assisted lock using the arguments 8 and 35. Movement is zeroed and super armor
            // holds until the uppercut's recovery.
            Vector3 dir = LockAimAssist(8f, 35f);
            owner.actionMove = 0f;
            owner.superArmor = true;
            owner.Pose(new Vector3(-40, -40, 40), new Vector3(-30, 0, -20), new Vector3(30, 35, 0), 70f);
            using (NetSync.Local())
            {
                for (int i = 0; i < 6; i++)
                    Fx.Mote(FistPos(false, dir) - dir * 0.4f + Random.insideUnitSphere * 0.2f, Vector3.up * 2f, FireCore, FireA, 0.1f, 0.25f, -1f);
            }
            yield return W(0.05f);
            owner.Dash(dir * 58f, 0.13f);
            Sfx.Play(Snd.Dash, 1f, 1.2f, 0.06f);
            Sfx.Play(Snd.Wind, 0.5f, 1.5f, 0.06f);
            Fx.SpeedLines(0.2f, FireA);
            owner.Pose(new Vector3(-50, -20, 30), new Vector3(-30, 0, -20), new Vector3(35, 10, 0), 120f);
            Fighter target = null;
            float t = 0f, trail = 0f;
            // Dash window of up to 0.13 s. Each frame leaves an afterimage every 0.02 s and scans
            // enemies for one close enough to stop on.
            while (t < 0.13f)
            {
                t += Time.deltaTime;
                trail -= Time.deltaTime;
                if (trail <= 0f)
                {
                    trail = 0.02f;
                    Fx.Afterimage(owner.model, FireA, 0.18f, 0.8f, 0.7f);
                }
                using (NetSync.Local()) Fx.Mote(Pos + Vector3.up * 0.2f + Random.insideUnitSphere * 0.3f, -dir * 5f + Vector3.up, FireCore, FireA, 0.12f, 0.3f, -1f);
                foreach (Fighter f in Combat.Enemies(owner))
                {
                    if (f == null || !f.IsAlive) continue;
                    Vector3 to = Combat.Flat(f.transform.position - Pos);
                    // Contact means within 1.6 plus the enemy's body radius and not behind.
                    // Because to is not normalized, the -0.3 dot threshold allows less angle
                    // behind the dash as distance grows.
                    if (to.magnitude < 1.6f + f.bodyRadius && Vector3.Dot(to, dir) > -0.3f) { target = f; break; }
                }
                // Cuts the dash short on contact so the uppercut lands beside the target. With no
                // contact, the uppercut still fires where the dash ended.
                if (target != null) { owner.StopDash(); break; }
                yield return null;
            }
            owner.Pose(new Vector3(-175, -10, 0), new Vector3(-40, 0, -20), new Vector3(-20, -15, 0), 160f);
            // Mathf.Max keeps any faster upward speed already present, so the owner gets at least
            // a 7 hop. Struck enemies get at least 15, so they are launched higher than the owner.
            owner.vy = Mathf.Max(owner.vy, 7f);
            Vector3 center = Pos + dir * 1.1f;
            HashSet<Fighter> hit = new HashSet<Fighter>();
            // Radial fills hit with the fighters it struck, and those are launched below. The
            // returned count gates the hit-stop and shake.
            int isHit = Combat.Radial(owner, center, 2.3f, H(16f, 0.6f, 15f, true), 3f, hit);
            foreach (Fighter f in hit) if (f != null && f.IsAlive) f.vy = Mathf.Max(f.vy, 15f);
            Fx.Spell(9, center, 1.6f, 0.7f, FireA);
            Fx.Impact(center + Vector3.up * 1.6f, Vector3.up, FireA, 1.4f, 2);
            Fx.SlashArc(center, dir, 1.6f, 120f, FireA, 1.2f, false, 0.22f, 2.4f);
            Fx.SlashArc(center, dir, 1.3f, 110f, FireCore, 1.2f, false, 0.08f, 2.4f);
            Fx.Shockwave(center, 3.2f, FireA, 0.9f);
            Fx.Ring(center, 0.3f, FireCore, 30, 9f, 0.15f, 0.20f, 0.35f);
            Fx.Burst(center + Vector3.up * 1.5f, FireA, 16, 9f, 0.12f, 0.5f, -2f, 2f, FireCore);
            using (NetSync.Local())
            {
                for (int i = 0; i < 14; i++)
                    Fx.Mote(center + Random.insideUnitSphere * 0.6f, Vector3.up * Random.Range(5f, 10f) + Random.insideUnitSphere * 1.5f, FireCore, FireA, 0.1f, 0.5f, -2f);
            }
            Sfx.Play(Snd.HeavyHit, 1f, 0.8f, 0.06f);
            Sfx.Play(Snd.Fireball, 0.8f, 0.9f, 0.06f);
            if (isHit > 0) { Fx.HitStop(0.07f, 0.04f); Fx.Shake(0.4f, 0.14f); }
            yield return W(0.12f);
            // Armor drops before OpenRecovery, so the last 0.12 s of the skill is a recovery
            // window without super armor.
            owner.superArmor = false;
            OpenRecovery();
            yield return W(0.12f);
        }

        protected override IEnumerator Skill2()
        {
            Vector3 dir = LockAim();
            owner.actionMove = 0f;
            owner.superArmor = true;
            // Targets the nearest enemy within 10, or a point 6 ahead when none is found. The
            // landing point is clamped into the arena with a 0.5 margin.
            Fighter target = Combat.NearestEnemy(owner, 10f);
            Vector3 land = target != null ? target.transform.position : Pos + dir * 6f;
            land = Combat.ClampToArena(Pos, land, 0.5f);
            Vector3 toL = Combat.Flat(land - Pos);
            // Turns only when the landing is more than about 0.32 away (sqrMagnitude 0.1); a
            // closer landing keeps the current facing.
            if (toL.sqrMagnitude > 0.1f) owner.facing = toL.normalized;
            owner.Pose(new Vector3(-130, 0, 0), new Vector3(-130, 0, 0), new Vector3(25, 0, 0), 40f);
            yield return W(0.10f);
            owner.vy = 14.5f;
            // Dividing by the 0.5 s dash time makes the horizontal travel equal toL. For example,
            // a 5-unit gap gives speed 10.
            owner.Dash(toL / 0.5f, 0.5f);
            Sfx.Play(Snd.Dash, 1f, 0.7f, 0.06f);
            owner.Pose(new Vector3(-178, 0, 0), new Vector3(-20, 0, -40), new Vector3(-20, 0, 0), 30f);
            Fx.Burst(Pos + Vector3.up * 0.2f, new Color(0.66f, 0.62f, 0.55f), 10, 5f, 0.16f, 0.45f, 14f, 0.4f);
            float t = 0f, trail = 0f;
            bool diving = false;
            // Flight lasts at most 0.8 s. Landing only ends it after 0.25 s, so the takeoff
            // frame's grounded state cannot end the jump. From 0.275 s on, vertical speed is
            // forced to at most -25 for the dive.
            while (t < 0.8f)
            {
                t += Time.deltaTime;
                if (t > 0.25f && owner.Grounded) break;
                if (t > 0.275f)
                {
                    owner.vy = Mathf.Min(owner.vy, -25f);
                    // The dive pose and flash trigger once, on the first diving frame.
                    if (!diving)
                    {
                        diving = true;
                        owner.Pose(new Vector3(-170, 0, 0), new Vector3(-170, 0, 0), new Vector3(40, 0, 0), 60f);
                        Fx.Impact(Pos + Vector3.up * 1.6f, Vector3.down, FxColor, 0.8f, 0);
                    }
                }
                trail -= Time.deltaTime;
                if (trail <= 0f)
                {
                    trail = 0.035f;
                    Fx.Mote(Pos + Vector3.up * (diving ? 0.3f : 2.1f) + Random.insideUnitSphere * 0.15f,
                            Vector3.up * (diving ? 6f : 1f), Color.white, FxColor, diving ? 0.16f : 0.10f, 0.22f, 0f);
                    if (diving) Fx.Afterimage(owner.model, FxColor, 0.14f, 0.45f, 0.85f);
                }
                yield return null;
            }
            // Clears any dash still running when the loop ended early on landing.
            owner.StopDash();
            owner.Pose(new Vector3(-20, 0, 0), new Vector3(-20, 0, 0), new Vector3(45, 0, 0), 90f);
            // The slam is centred 0.6 ahead of where the owner landed, not on the original target
            // point.
            Vector3 c = Pos + owner.facing * 0.6f;
            Combat.Radial(owner, c, 4.2f, H(17f, 0.7f, 9f, true), 14f, null);
            Fx.HitStop(0.09f, 0.03f);
            Fx.Ground(c, 4.5f, FxColor, 2.8f, 1);
            Fx.Impact(c, Vector3.up, FxColor, 1.1f, 2);
            Fx.Ring(c, 0.3f, FxColor, 40, 13f, 0.12f, 0.22f, 0.45f);
            Fx.Ring(c, 0.3f, Color.white, 28, 9f, 0.35f, 0.12f, 0.3f);
            // Sends sparks in 8 directions at 45° steps, tilted upward by the 0.45 y component.
            for (int i = 0; i < 8; i++)
            {
                float ang = i / 8f * Mathf.PI * 2f;
                Vector3 d = new Vector3(Mathf.Cos(ang), 0f, Mathf.Sin(ang));
                Fx.Sparks(c + Vector3.up * 0.2f, d + Vector3.up * 0.45f, Color.Lerp(FxColor, Color.white, 0.4f), 2, 15f, 0.15f, 0.28f);
            }
            Fx.Shake(0.8f, 0.3f);
            Sfx.Play(Snd.HeavyHit, 1f, 0.7f, 0.06f);
            Sfx.Play(Snd.Land, 1f, 1f, 0.06f);
            Sfx.Play(Snd.Explosion, 0.6f, 1.3f, 0.06f);
            yield return W(0.35f);
        }

        /// <summary>
        /// Charges for 0.5 s, teleports in front of the nearest enemy within 12 and chains up to 34
        /// punches. It then winds up a last line blast. With no enemy in range, it shows a pillar,
        /// drops armor and ends.
        /// </summary>
        protected override IEnumerator Ultimate()
        {
            owner.actionMove = 0f;
            owner.superArmor = true;
            owner.Pose(new Vector3(-60, 40, 60), new Vector3(-60, -40, -60), new Vector3(10, 0, 0), 30f);
            Sfx.Play(Snd.UltCharge, 0.7f, 0.8f, 0.06f);
            for (int i = 0; i < 20; i++)
            {
                Vector3 spread = Random.onUnitSphere;
                // Folding y upward keeps the gathering motes in the upper hemisphere. Each mote
                // flies back toward Pos.
                spread.y = Mathf.Abs(spread.y);
                Fx.Mote(Pos + spread * 2.5f, -spread * 5f, Color.white, FxColor, 0.12f, 0.45f, 0f);
            }
            Fx.Ring(Pos, 2.5f, FxColor, 36, -5f, 0.2f, 0.15f, 0.5f);
            yield return W(0.5f);
            Fighter target = Combat.NearestEnemy(owner, 12f);
            if (target == null)
            {
                Fx.Pillar(Pos, FxColor, 12f, 1.5f, 0.6f);
                owner.superArmor = false;
                yield return W(0.3f);
                yield break;
            }
            Vector3 tp = target.transform.position;
            Vector3 to = Combat.Flat(tp - Pos);
            // Falls back to the owner's facing when the target stands on the owner's position.
            Vector3 dir = to.sqrMagnitude > 0.01f ? to.normalized : owner.facing;
            Fx.Afterimage(owner.model, FxColor, 0.30f, 0.8f, 0.7f);
            // Lands 1.3 short of the target along dir, clamped into the arena.
            owner.Teleport(Combat.ClampToArena(Pos, tp - dir * 1.3f, 0.5f));
            owner.facing = dir;
            owner.lockFacing = true;
            Fx.SpeedLines(1.2f, FxColor);
            Fx.Impact(Pos + Vector3.up * 1.2f + dir * 0.6f, dir, FxColor, 0.9f, 0);
            // Stops early if the target dies. Hands alternate, starting with the left on even i.
            // Every fifth punch (i = 4, 9, …) is big. The delay between punches drops linearly
            // from 0.05 toward 0.026; at i = 17 it is about 0.038.
            for (int i = 0; i < 34; i++)
            {
                if (target == null || !target.IsAlive) break;
                bool left = i % 2 == 0;
                // These use the integer overload of Random.Range, whose upper bound is exclusive,
                // so pitch is a whole number from -18 to 17.
                float pitch = Random.Range(-18, 18);
                float reach = Random.Range(-10, 12);
                if (left) owner.Pose(new Vector3(-30, 0, 0), new Vector3(-95 + reach, pitch, 0), new Vector3(10, 25, 0), 140f);
                else owner.Pose(new Vector3(-95 + reach, pitch, 0), new Vector3(-30, 0, 0), new Vector3(10, -25, 0), 140f);
                // hp only places the effects. HitOne strikes the target directly, with no
                // direction.
                Vector3 hp = target.transform.position + Vector3.up * Random.Range(0.85f, 1.6f)
                           + Vector3.Cross(Vector3.up, dir) * Random.Range(-0.35f, 0.35f) - dir * 0.25f;
                HitOne(target, H(2.4f, 0.3f, 0f, false), Vector3.zero);
                bool big = i % 5 == 4;
                PunchTrail(FistPos(left, dir), hp, FxColor);
                Fx.Impact(hp, dir, FxColor, big ? 1.15f : 0.6f + 0.02f * i, 0);
                // On every third punch (i % 3 == 1), a white trail from the other fist adds a
                // second blow.
                if (i % 3 == 1) PunchTrail(FistPos(!left, dir) + Vector3.up * Random.Range(-0.3f, 0.3f), hp + Random.insideUnitSphere * 0.3f, Color.white);
                if (big) { Fx.Shake(0.18f, 0.06f); Fx.HitStop(0.03f, 0.04f); Sfx.Play(Snd.HeavyHit, 0.5f, 1.3f, 0.06f); }
                if (i % 2 == 0) Sfx.Play(Snd.Hit, 0.6f, Random.Range(1.1f, 1.5f) + i * 0.012f, 0.06f);
                // Zeroing knockVel after each hit holds the target in place for the whole chain.
                target.knockVel = Vector3.zero;
                yield return W(Mathf.Lerp(0.05f, 0.026f, i / 34f));
            }
            owner.Pose(new Vector3(-60, -60, 50), new Vector3(-40, 0, -20), new Vector3(25, 50, 0), 40f);
            Fx.SlowMo(0.35f);
            // Charge swirl: a spans 0 to 4π, so the motes make two turns. The radius shrinks 0.04
            // per mote, from 1.6 to 0.76, and each mote flies toward chargePos.
            Vector3 chargePos = Pos + Vector3.up * 1.3f - dir * 0.3f + Vector3.Cross(Vector3.up, dir) * 0.35f;
            for (int i = 0; i < 22; i++)
            {
                float a = i / 22f * Mathf.PI * 4f;
                Vector3 off = (Vector3.up * Mathf.Sin(a) + Vector3.Cross(Vector3.up, dir) * Mathf.Cos(a)) * (1.6f - i * 0.04f) + dir * Random.Range(-0.5f, 0.5f);
                Fx.Mote(chargePos + off, -off * 4.5f, Color.white, FxColor, 0.09f, 0.26f, 0f);
            }
            Fx.Ring(Pos, 1.8f, FxColor, 30, -6f, 0.08f, 0.12f, 0.35f);
            Sfx.Play(Snd.UltCharge, 0.8f, 1.3f, 0.06f);
            yield return W(0.35f);
            owner.Pose(new Vector3(-95, 0, 0), new Vector3(-20, 0, -20), new Vector3(30, -40, 0), 120f);
            owner.Dash(dir * 10f, 0.08f);
            Vector3 punchPos = Pos + Vector3.up * 1.2f;
            // The final blow hits twice: a 12-long, 2.2-wide line from chest height, then a
            // radius-4.6 blast 1.8 ahead.
            Combat.Line(owner, punchPos, dir, 12f, 2.2f, H(48f, 1.1f, 10f, true), 40f);
            Combat.Radial(owner, Pos + dir * 1.8f, 4.6f, H(18f, 0.7f, 7f, true), 24f, null);
            Fx.Impact(punchPos + dir * 1.1f, dir, FxColor, 1.6f, 1);
            Fx.Impact(punchPos + dir * 1.1f, dir, FxColor, 1.6f, 0);
            for (int i = 0; i < 3; i++)
                Fx.Lightning(punchPos + dir * 0.8f, punchPos + dir * (7f + i * 1.5f) + Random.insideUnitSphere * 1.1f,
                             i % 2 == 0 ? FxColor : Color.white, 0.32f - i * 0.06f, 5, 0.32f);
            Vector3 cg = Pos + dir * 3f;
            // The crater snaps to the ground only when GroundAt exists and the ground is within
            // 2.5 of the current height. Otherwise it keeps Pos's height rather than jumping to a
            // far floor.
            if (GameBounds.GroundAt != null)
            {
                float gy = GameBounds.GroundAt(cg.x, cg.z);
                if (Mathf.Abs(gy - cg.y) < 2.5f) cg.y = gy;
            }
            Fx.Ground(cg, 3.6f, FxColor, 2.6f, 1);
            Fx.Ring(Pos + dir * 2f, 0.3f, FxColor, 44, 15f, 0.15f, 0.22f, 0.5f);
            Fx.Ring(Pos + dir * 2f, 0.3f, Color.white, 30, 10f, 0.6f, 0.14f, 0.35f);
            Fx.Impact(punchPos + dir * 2.4f, dir, Color.white, 2.2f, 2);
            Fx.Shockwave(Pos + dir * 2.5f, 7.5f, FxColor, 1.4f);
            Fx.Crater(cg, 3.2f, FxColor, 2.8f);
            Fx.Burst(cg + Vector3.up * 0.4f, VoxelFactory.Hex("8a6a48"), 22, 11f, 0.2f, 0.7f, 18f, 2.4f);
            for (int i = 1; i <= 3; i++)
                Fx.Impact(punchPos + dir * (1.1f + i * 2.3f), dir, (i % 2 == 0) ? Color.white : FxColor, 1.2f + i * 0.25f, 1);
            Fx.GlowAt(Pos + dir * 3f + Vector3.up, FxColor, 18f, 3.5f, 0.6f);
            Fx.Flash(Color.Lerp(FxColor, Color.white, 0.7f), 0.65f);
            Fx.Shake(1.8f, 0.6f);
            Fx.HitStop(0.26f, 0.03f);
            Sfx.Play(Snd.UltBoom, 1f, 0.8f, 0f);
            Sfx.Play(Snd.Explosion, 1f, 0.7f, 0f);
            // The kanji runs as a side coroutine, so the ultimate can finish its last wait while
            // the glyph is drawn.
            RunSide(DeathKanji());
            owner.superArmor = false;
            yield return W(0.45f);
        }

        protected override IEnumerator KitOverride(KitSkill k)
        {
            // Returns null for a null skill or any unmatched name, so only these two kit skill
            // names are overridden.
            if (k == null) return null;
            if (k.name == "Fúria Energética") return EnergyFury(k);
            if (k.name == "Corpo Fechado") return ClosedBody(k);
            return null;
        }

        /// <summary>
        /// Gathers ki for six 0.07 s steps and aborts, dropping armor, if the owner dies. It then
        /// blasts a radius of at least 2 (k.size), applies two buffs lasting at least 1 (k.count),
        /// and starts the aura.
        /// </summary>
        IEnumerator EnergyFury(KitSkill k)
        {
            owner.actionMove = 0f;
            owner.superArmor = true;
            owner.Pose(new Vector3(-40, 30, 70), new Vector3(-40, -30, -70), new Vector3(15, 0, 0), 50f);
            Sfx.Play(Snd.UltCharge, 0.8f, 1.2f, 0.06f);
            Fx.Ring(Pos, 3.2f, KiBlue, 32, -6f, 0.08f, 0.12f, 0.45f);
            Fx.Ground(Pos, 2.2f, KiBlue, 0.6f, 0);
            for (int i = 0; i < 6; i++)
            {
                if (owner == null || !owner.IsAlive) { if (owner != null) owner.superArmor = false; yield break; }
                // a steps by π/3 (60°), so the six motes ring the owner once, each starting 0.25
                // higher than the last.
                float a = i * Mathf.PI / 3f;
                Fx.Mote(Pos + new Vector3(Mathf.Cos(a) * 2.2f, 0.4f + i * 0.25f, Mathf.Sin(a) * 2.2f), -new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * 3f, Color.white, KiBlue, 0.12f, 0.3f);
                yield return W(0.07f);
            }
            if (owner == null || !owner.IsAlive) { if (owner != null) owner.superArmor = false; yield break; }
            owner.Pose(new Vector3(-20, 0, 110), new Vector3(-20, 0, -110), new Vector3(-15, 0, 0), 140f);
            float rad = Mathf.Max(2f, k.size);
            Combat.Radial(owner, Pos, rad, H(k.dmg, 0.6f, 7f, true), 18f, null);
            Fx.Flash(Color.Lerp(KiBlue, Color.white, 0.5f), 0.4f);
            Fx.Shake(0.9f, 0.4f);
            Fx.HitStop(0.12f, 0.03f);
            Fx.Ring(Pos + Vector3.up * 0.2f, 0.4f, KiBlue, 44, rad * 3.2f, 0.1f, 0.24f, 0.45f);
            Fx.Ring(Pos + Vector3.up, 0.3f, Color.white, 30, rad * 2.4f, 0.4f, 0.14f, 0.35f);
            Fx.Burst(Pos + Vector3.up * 1.1f, KiBlue, 26, 9f, 0.14f, 0.5f, 14f, 0.6f);
            Vector3 g = Pos;
            if (GameBounds.GroundAt != null)
            {
                float gy = GameBounds.GroundAt(g.x, g.z);
                if (Mathf.Abs(gy - g.y) < 2.5f) g.y = gy;
            }
            Fx.Ground(g, rad, KiBlue, 1.6f, 1);
            Fx.Pillar(Pos, KiBlue, 6f, 1.2f, 0.4f);
            Sfx.Play(Snd.UltBoom, 0.9f, 1.15f, 0f);
            Sfx.Play(Snd.Explosion, 0.7f, 1.10f, 0f);
            owner.superArmor = false;
            float dur = Mathf.Max(1f, k.count);
            owner.Buff(Fighter.BuffStat.AtkSpd, 0.30f, dur, null, KiBlue);
            owner.Buff(Fighter.BuffStat.Crit, 0.20f, dur, null, KiBlue);
            yield return W(0.25f);
            RunSide(FuryAura(dur));
        }

        /// <summary>
        /// t advances a fixed 0.15 per W wait instead of real time, so the duration is counted in
        /// waits. Two motes π apart circle at radius 0.6, and their height cycles between 0.3 and
        /// 2.0 through Mathf.Repeat.
        /// </summary>
        IEnumerator FuryAura(float dur)
        {
            float t = 0f;
            while (t < dur && owner != null && owner.IsAlive)
            {
                Vector3 at = Pos;
                for (int i = 0; i < 2; i++)
                {
                    float a = t * 7f + i * Mathf.PI;
                    Fx.Mote(at + new Vector3(Mathf.Cos(a) * 0.6f, 0.3f + Mathf.Repeat(t * 1.3f + i * 0.7f, 1.7f), Mathf.Sin(a) * 0.6f),
                            Vector3.up * 1.2f, Color.white, KiBlue, 0.08f, 0.3f);
                }
                t += 0.15f;
                yield return W(0.15f);
            }
        }

        /// <summary>
        /// dur is k.count with a floor of 1. invuln starts 0.1 past dur and is renewed each 0.1
        /// tick to the remaining time plus 0.1, so it never lapses between ticks. heal builds by
        /// 0.1 per tick and heals 6% of maxHp times HealMul when it reaches 1, about once per
        /// counted second.
        /// </summary>
        IEnumerator ClosedBody(KitSkill k)
        {
            float dur = Mathf.Max(1f, k.count);
            owner.actionMove = 0f;
            owner.superArmor = true;
            owner.invuln = dur + 0.1f;
            owner.Pose(new Vector3(-60f, 40f, 60f), new Vector3(-60f, -40f, -60f), new Vector3(10f, 0f, 0f), 30f);
            Sfx.Play(Snd.Bell, 0.9f, 1f, 0f);
            Fx.ArcanaCard(Pos, ArcanaCardFx.OrbitId(900, 0f, 0f, 1.05f, false), dur + 0.25f);
            Fx.Magic(7, Pos, owner.facing, 1.8f, dur, KiGold);
            Fx.Ring(Pos, 0.4f, KiGold, 36, 7f, 0.1f, 0.20f, 0.5f);
            Fx.GlowAt(Pos + Vector3.up, KiGold, 9f, 2f, 0.6f);
            SupportFx.BuffMark(owner, Fighter.BuffStat.Defense, 1f);
            owner.ShowEffect("Corpo Fechado", "Invencível enquanto medita", KiGold, dur, false);
            float t = 0f, heal = 0f;
            while (t < dur && owner != null && owner.IsAlive)
            {
                t += 0.1f;
                owner.invuln = Mathf.Max(owner.invuln, dur - t + 0.1f);
                Vector3 at = Pos;
                using (NetSync.Local())
                {
                    for (int i = 0; i < 2; i++)
                    {
                        float a = t * 3f + i * Mathf.PI;
                        Fx.Mote(at + new Vector3(Mathf.Cos(a) * 0.9f, 0.3f, Mathf.Sin(a) * 0.9f), Vector3.up * 1.1f, Color.white, KiGold, 0.08f, 0.9f);
                    }
                }
                heal += 0.1f;
                if (heal >= 1f)
                {
                    heal = 0f;
                    owner.Heal(owner.maxHp * 0.06f * HealMul, true);
                    Fx.Ring(at, 0.3f, KiGold, 18, 3f, 0.6f, 0.1f, 0.3f);
                }
                yield return W(0.1f);
            }
            owner.superArmor = false;
            Sfx.Play(Snd.Bell, 0.8f, 1.12f, 0f);
            Fx.Ring(Pos, 0.4f, KiGold, 36, 9f, 0.6f, 0.20f, 0.45f);
            Fx.Burst(Pos + Vector3.up, Color.white, 16, 5f, 0.1f, 0.5f, 0f, 1f, KiGold);
            Fx.GlowAt(Pos + Vector3.up, KiGold, 10f, 2.4f, 0.5f);
        }

        protected override IEnumerator ClassStrike(string name)
        {
            // Only this class strike name yields a coroutine; any other returns null.
            if (name != "Chi Inabalável") return null;
            return ChiPalms();
        }

        /// <summary>
        /// After 0.25 s it gathers every living enemy within 6 plus body radius of the starting
        /// point. With none found, it throws six empty jabs and a radius-6 blast. Otherwise it
        /// rains up to 32 palms round-robin over the group, then hits each survivor once more with
        /// a push of 24 away from the centre.
        /// </summary>
        IEnumerator ChiPalms()
        {
            owner.actionMove = 0f;
            owner.superArmor = true;
            owner.invuln = Mathf.Max(owner.invuln, 0.4f);
            Color c = KiBlue;
            Vector3 center = Pos;
            owner.Pose(new Vector3(-90f, -20f, 0f), new Vector3(-40f, 60f, 0f), new Vector3(10f, 30f, 0f), 50f);
            Fx.Magic(1, center, owner.facing, 6f, 3.2f, c);
            Fx.GlowAt(center + Vector3.up * 0.5f, c, 6f * 2.2f, 1.6f, 0.5f);
            Sfx.Play(Snd.Bell, 0.6f, 1.3f, 0f);
            Sfx.Play(Snd.Rune, 0.7f, 1.1f, 0.06f);
            yield return W(0.25f);
            List<Fighter> targets = new List<Fighter>();
            foreach (Fighter f in Combat.Enemies(owner))
                if (f != null && f.IsAlive && Combat.Flat(f.transform.position - center).magnitude < 6f + f.bodyRadius) targets.Add(f);
            if (targets.Count == 0)
            {
                for (int i = 0; i < 6; i++)
                {
                    bool left = i % 2 == 0;
                    owner.Pose(left ? new Vector3(-30f, 0f, 0f) : new Vector3(-90f, 0f, 0f),
                               left ? new Vector3(-90f, 0f, 0f) : new Vector3(-30f, 0f, 0f), new Vector3(8f, left ? 25f : -25f, 0f), 160f);
                    yield return W(0.05f);
                }
                Fx.Shockwave(center, 6f, c, 1f);
                Combat.Radial(owner, center, 6f, H(8f, 0.3f, 2f, true), 10f, null);
                owner.superArmor = false;
                yield return W(0.2f);
                yield break;
            }
            for (int i = 0; i < 32; i++)
            {
                // Pruning the dead each pass keeps i % targets.Count on living fighters. When the
                // list empties, the chain stops.
                targets.RemoveAll(f => f == null || !f.IsAlive);
                if (targets.Count == 0) break;
                Fighter f0 = targets[i % targets.Count];
                Vector3 tp = f0.transform.position;
                Vector3 d0 = Combat.Flat(tp - Pos);
                d0 = d0.sqrMagnitude > 0.01f ? d0.normalized : owner.facing;
                owner.facing = d0;
                if (i % 2 == 0) owner.Pose(new Vector3(-30f, 0f, 0f), new Vector3(-90f, Random.Range(-15, 15), 0f), new Vector3(8f, 28f, 0f), 180f);
                else owner.Pose(new Vector3(-90f, Random.Range(-15, 15), 0f), new Vector3(-30f, 0f, 0f), new Vector3(8f, -28f, 0f), 180f);
                // The hit point cycles through heights 1.0, 1.25 and 1.5, and is pulled back
                // toward the owner by 0.2 plus half the body radius so effects sit on the target's
                // surface.
                Vector3 hp = tp + Vector3.up * (1.0f + (i % 3) * 0.25f) - d0 * (0.2f + f0.bodyRadius * 0.5f);
                using (NetSync.Local())
                {
                    Fx.Mote(hp, -d0 * 0.5f, Color.white, c, 0.22f, 0.12f, 0f);
                    Fx.Mote(hp + Random.insideUnitSphere * 0.15f, -d0 * 2f + Random.insideUnitSphere, Color.white, c, 0.09f, 0.20f, 0f);
                }
                if (i % 2 == 0) Fx.GlowAt(hp, c, 3.5f, 1.2f, 0.12f);
                if (i % 8 == 7) Fx.Impact(hp, d0, c, 0.8f, 1);
                HitOne(f0, H(3.4f, 0.35f, 0f, false), Vector3.zero);
                // Zeroing knockVel keeps each target in place through the chain until the
                // finisher's knockback.
                f0.knockVel = Vector3.zero;
                if (i % 4 == 0) Sfx.Play(Snd.Hit, 0.65f, 1.2f + (i % 8) * 0.05f, 0.06f);
                if (i % 8 == 7) { Fx.HitStop(0.025f, 0.04f); Sfx.Play(Snd.HeavyHit, 0.45f, 1.4f, 0.06f); }
                yield return W(Mathf.Lerp(0.06f, 0.035f, i / 32f));
            }
            owner.Pose(new Vector3(-60f, -40f, 0f), new Vector3(-60f, 40f, 0f), new Vector3(-10f, 0f, 0f), 60f);
            yield return W(0.12f);
            owner.Pose(new Vector3(-95f, 10f, 0f), new Vector3(-95f, -10f, 0f), new Vector3(20f, 0f, 0f), 160f);
            Fx.Shockwave(center, 6f * 1.2f, c, 1.3f);
            Fx.Impact(Pos + Vector3.up * 1.2f + owner.facing, owner.facing, c, 1.6f, 1);
            Fx.GlowAt(center + Vector3.up, c, 14f, 3f, 0.5f);
            foreach (Fighter f in targets)
            {
                if (f == null || !f.IsAlive) continue;
                Vector3 away = Combat.Flat(f.transform.position - center);
                // An enemy standing exactly on the centre is pushed along the owner's facing
                // instead.
                if (away.sqrMagnitude < 0.01f) away = owner.facing;
                HitOne(f, H(16f, 0.6f, 4f, true), away.normalized * 24f);
                Fx.GlowAt(f.transform.position + Vector3.up * 1.1f, c, 5f, 2f, 0.2f);
            }
            Sfx.Play(Snd.UltBoom, 0.7f, 1.3f, 0.06f);
            Sfx.Play(Snd.Bell, 0.5f, 0.9f, 0f);
            Fx.Shake(0.6f, 0.22f);
            Fx.HitStop(0.08f, 0.04f);
            owner.superArmor = false;
            yield return W(0.25f);
        }
        /// <summary>
        /// Draws the grid upright, facing the camera. right is the camera's right flattened onto
        /// the ground plane, falling back to world right when no camera exists or the flattened
        /// vector vanishes. back is right × up, which points away from the viewer, so the dark
        /// backing motes sit just behind the red ones.
        /// </summary>
        IEnumerator DeathKanji()
        {
            yield return W(0.12f);
            Camera cam = Camera.main;
            Vector3 right = cam != null ? Vector3.ProjectOnPlane(cam.transform.right, Vector3.up).normalized : Vector3.right;
            if (right.sqrMagnitude < 0.01f) right = Vector3.right;
            Vector3 back = Vector3.Cross(right, Vector3.up).normalized;
            int rows = Kanji.Length, cols = Kanji[0].Length;
            // The top row is raised 3.4 plus one cell per row, so with 10 rows the bottom row sits
            // about 3.66 above Pos.
            Vector3 top = Pos + Vector3.up * (3.4f + rows * 0.26f);
            Color red = new Color(1f, 0.12f, 0.18f), deep = new Color(0.55f, 0f, 0.05f);
            List<Vector3> pts = new List<Vector3>();
            for (int y = 0; y < rows; y++)
            {
                for (int c = 0; c < cols; c++)
                {
                    if (Kanji[y][c] != '#') continue;
                    // Columns are centred on Pos: with 12 columns, offsets run from -5.5 to 5.5
                    // cells of 0.26.
                    Vector3 p = top + right * ((c - (cols - 1) / 2f) * 0.26f) + Vector3.down * (y * 0.26f);
                    pts.Add(p);
                    // Rows appear 0.02 s apart, and each lower row's lifetime is 0.03 shorter than
                    // the one above it.
                    Fx.Mote(p + back * 0.06f, Vector3.zero, new Color(0.08f, 0f, 0.02f), Color.black, 0.377f, 1.35f + 0.2f - y * 0.03f, 0f);
                    Fx.Mote(p, Vector3.zero, red, deep, 0.273f, 1.35f + 0.2f - y * 0.03f, 0f);
                }
                yield return W(0.02f);
            }
            Fx.Burst(top + Vector3.down * (rows * 0.26f * 0.5f), red, 26, 4f, 0.12f, 0.6f, -1f, 0.6f);
            Sfx.Play(Snd.Gong, 0.75f, 0.65f, 0f);
            // After the glyph has held for 1.25 s, each cell scatters as a drifting red mote.
            yield return W(1.25f);
            foreach (Vector3 p in pts)
                Fx.Mote(p, Random.insideUnitSphere * 1.4f + Vector3.up * 0.6f, red, new Color(0.2f, 0.02f, 0.04f), 0.182f, 0.80f, -0.6f);
        }
        public override string SupremeName { get { return "Avatar do Dragão"; } }
        public override string SupremeDesc { get { return "Um dragão espiritual se enrola no seu corpo por 15 s e cada golpe solta uma baforada de fogo à sua frente. Quando o tempo acaba, o dragão avança em linha reta, atravessando e queimando tudo no caminho."; } }
        public override float SupremeCdMax { get { return 90f; } }
        public override float SupremeDuration { get { return 15f; } }
        /// <summary>
        /// Reports visual id 10 only while the supreme is active; SupremeVisParam carries drPhase
        /// beside it.
        /// </summary>
        public override byte SupremeVis { get { return SupremeActive ? (byte)10 : (byte)0; } }
        public override byte SupremeVisParam { get { return drPhase; } }

        /// <summary>
        /// Resets drPhase, gives brief armor and invulnerability, and draws a rising two-turn
        /// swirl. It then opens the supreme state for SupremeDuration + 4 (19 s), so the state is
        /// still open when DragonLife starts the charge at 15 s.
        /// </summary>
        protected override IEnumerator Supreme()
        {
            drPhase = 0;
            owner.superArmor = true;
            owner.invuln = Mathf.Max(owner.invuln, 0.9f);
            owner.actionMove = 0f;
            owner.Pose(new Vector3(-80, 30, 40), new Vector3(-80, -30, -40), new Vector3(-6f, 0f, 0f), 30f);
            Sfx.Play(Snd.UltCharge, 0.9f, 0.9f, 0f);
            for (int i = 0; i < 16; i++)
            {
                float ang = i / 16f * Mathf.PI * 4f;
                Fx.Mote(Pos + new Vector3(Mathf.Cos(ang), i * 0.16f, Mathf.Sin(ang)) * 1f, new Vector3(-Mathf.Sin(ang), 1.2f, Mathf.Cos(ang)) * 3f, DragonCore, DragonC, 0.16f, 0.6f);
            }
            yield return W(0.35f);
            // DragonLife is started after the state opens and runs on its own side coroutine,
            // independent of this action's end.
            BeginSupremeState(SupremeDuration + 4f);
            owner.Pose(new Vector3(-150, 20, 30), new Vector3(-40, -20, -30), new Vector3(-12f, 0f, 0f), 40f);
            Sfx.Play(Snd.Fireball, 1f, 0.6f, 0f);
            Sfx.Play(Snd.Wind, 0.8f, 0.7f, 0f);
            Fx.Pillar(Pos, DragonC, 20f, 2f, 0.9f);
            Fx.Ring(Pos, 0.4f, DragonC, 56, 14f, 0.15f, 0.30f, 0.6f);
            Fx.Ring(Pos, 0.6f, DragonFire, 40, 9f, 0.6f, 0.25f, 0.5f);
            Fx.Burst(Pos + Vector3.up * 1.6f, DragonCore, 24, 9f, 0.14f, 0.7f, -2f, 1f, DragonFire);
            Fx.GlowAt(Pos + Vector3.up * 1.8f, DragonC, 16f, 3.4f, 0.8f);
            Fx.Shake(0.45f, 0.3f);
            Fx.Banner("AVATAR DO DRAGÃO", "CADA GOLPE SOLTA UMA BAFORADA  •  15 s", DragonC, 1.8f);
            owner.ShowEffect("Avatar do Dragão", "cada golpe solta uma baforada de fogo  •  no fim: o dragão avança em linha", DragonC, SupremeDuration, false);
            RunSide(DragonLife());
            yield return W(0.25f);
            owner.superArmor = false;
        }

        /// <summary>
        /// Waits until 15 s pass, the owner dies, the weapon stops being held, or the state ends.
        /// Only a dead owner or an unheld weapon skips the charge.
        /// </summary>
        IEnumerator DragonLife()
        {
            float end = Time.time + SupremeDuration;
            while (owner != null && owner.IsAlive && Held && Time.time < end && SupremeActive) yield return null;
            if (owner == null || !owner.IsAlive || !Held) { drPhase = 0; EndSupremeState(); yield break; }
            Weapon held = owner.weapon;
            float wait = 0f;
            // Gives the held weapon up to 0.5 s to finish its action, then force-stops whatever is
            // still busy so DragonCharge can start.
            while (held != null && held.Busy && wait < 0.5f) { wait += Time.deltaTime; yield return null; }
            if (held != null && held != this && held.Busy) held.ForceStop();
            if (Busy) ForceStop();
            RunSupremeAction(DragonCharge());
            while (SupremeActive && Busy) yield return null;
            // Ends the state only if it is still active, which covers a charge that stopped before
            // its own EndSupremeState.
            if (SupremeActive) { drPhase = 0; EndSupremeState(); }
        }

        protected override void OnBasicStart(int step)
        {
            // Breaths fire only while the supreme is active and no charge is running (drPhase 0).
            // Step 2 counts as a finisher, matching Basic.
            if (!SupremeActive || drPhase != 0 || owner == null) return;
            RunSide(DragonBreath(SupDir(), step == 2));
        }

        /// <summary>
        /// After a short delay, it lays 7 bursts from 1 out to the range (7, or 8.5 on a finisher),
        /// each yawed randomly within ±25.2° and sagging 0.12 per step. It then hits a 42° arc with
        /// damage scaled by SupPower, and burns everyone struck.
        /// </summary>
        IEnumerator DragonBreath(Vector3 dir, bool fin)
        {
            yield return W(fin ? 0.14f : 0.08f);
            if (owner == null || !owner.IsAlive) yield break;
            float pw = SupPower;
            float range = fin ? 8.5f : 7f;
            Vector3 mouth = Pos + Vector3.up * 1.6f + dir * 0.6f;
            const int STEPS = 7;
            for (int i = 0; i < STEPS; i++)
            {
                float t = i / (float)(STEPS - 1);
                // With range 7, t = i/6 places the bursts 1 unit apart, at distances 1 through 7.
                float d = 1f + t * (range - 1f);
                Vector3 c = mouth + Quaternion.AngleAxis(Random.Range(-42f, 42f) * 0.6f, Vector3.up) * dir * d + Vector3.down * (i * 0.12f);
                float s = 0.16f + i * 0.03f;
                Fx.Burst(c, i < 2 ? DragonCore : DragonC, 3 + i / 2, 2.5f + i * 0.4f, s, 0.35f + i * 0.03f, -2f, 1f, DragonFire);
            }
            Fx.Sparks(mouth, dir, DragonCore, 8, 12f, 0.6f, 0.25f);
            CharacterModel mcs = owner.model;
            Transform[] hands = new[] { mcs != null ? mcs.handR : null, mcs != null ? mcs.handL : null };
            foreach (Transform ht in hands)
                if (ht != null)
                {
                    Vector3 hp = ht.position;
                    for (int i = 0; i < 6; i++) Fx.Mote(hp, dir * Random.Range(6f, 11f) + Random.insideUnitSphere * 2.5f, DragonCore, DragonFire, Random.Range(0.16f, 0.26f), 0.45f, -1.5f);
                }
            Vector3 far = Pos + dir * range * 0.55f;
            far.y = Weapon.SupGround(far);
            Fx.Ring(far, 0.3f, DragonFire, 30, range * 1.4f, 0.2f, 0.28f, 0.4f);
            if (fin) Fx.Shockwave(far, range * 0.6f, DragonC, 1.0f);
            Fx.GlowAt(mouth + dir * range * 0.5f, DragonC, 10f, fin ? 2.8f : 2f, 0.25f);
            Sfx.Play(Snd.Fireball, fin ? 0.8f : 0.55f, fin ? 0.8f : 1.05f, 0.06f);
            HashSet<Fighter> hit = new HashSet<Fighter>();
            Combat.Arc(owner, Pos, dir, range, 42f, Combat.Hit((fin ? 11f : 6.5f) * pw, 0.15f, DragonC, fin ? 2f : 0f, fin, true), fin ? 7f : 3f, hit);
            // The hit set is filled by the arc. Each struck, living fighter burns for 2 ×
            // SupPower.
            foreach (Fighter f in hit) if (f != null && f.IsAlive) f.Burn(2f * pw, 2.5f, owner);
        }

        IEnumerator DragonCharge()
        {
            if (owner == null) yield break;
            Vector3 dir = LockAim();
            owner.facing = dir;
            owner.lockFacing = true;
            owner.superArmor = true;
            owner.invuln = Mathf.Max(owner.invuln, 1.6f);
            owner.actionMove = 0f;
            float pw = SupPower;
            owner.Pose(new Vector3(-60, -40, 30), new Vector3(-40, 0, 0), new Vector3(0, 25, 0), 50f);
            Sfx.Play(Snd.UltCharge, 1f, 0.8f, 0f);
            yield return W(0.22f);
            drPhase = 1;
            owner.Pose(new Vector3(-95, 0, 0), new Vector3(-30, 0, 0), new Vector3(12, -30, 0), 90f);
            Sfx.Play(Snd.Fireball, 1f, 0.5f, 0f);
            Sfx.Play(Snd.Wind, 1f, 0.6f, 0f);
            Sfx.Play(Snd.Thunder, 0.5f, 1.4f, 0f);
            Fx.SpeedLines(1.0f, DragonC);
            Fx.Shake(0.8f, 0.5f);
            Vector3 from = Pos;
            float L = 34f, T = 0.85f;
            HashSet<Fighter> hit = new HashSet<Fighter>();
            float t = 0f, last = 0f;
            while (t < T)
            {
                t += Time.deltaTime;
                float dist = L * Mathf.Clamp01(t / T);
                // Segments are emitted only when the front has advanced more than 2.2 since the
                // last one, plus on the final frame. At 40 units/s and 60 fps the front moves
                // about 0.67 per frame, so a segment fires every 4 frames. Each segment overlaps
                // the previous one by 0.5.
                if (dist - last > 2.2f || t >= T)
                {
                    Vector3 spine = from + dir * dist;
                    spine.y = Weapon.SupGround(spine);
                    Vector3 side = Vector3.Cross(Vector3.up, dir);
                    Fx.Burst(spine + Vector3.up * 1.6f, DragonC, 10, 7f, 0.24f, 0.7f, -2f, 1f, DragonFire);
                    Fx.Burst(spine + side * 2.4f + Vector3.up * 0.6f, DragonFire, 6, 5f, 0.2f, 0.6f, -2f, 1f, DragonC);
                    Fx.Burst(spine - side * 2.4f + Vector3.up * 0.6f, DragonFire, 6, 5f, 0.2f, 0.6f, -2f, 1f, DragonC);
                    Fx.Crater(spine, 1.8f, DragonFire, 2f);
                    Combat.Line(owner, from + dir * last, dir, dist - last + 0.5f, 5f, Combat.Hit(46f * pw, 0.6f, DragonC, 4f, true, true), 16f, hit);
                    last = dist;
                }
                yield return null;
            }
            // hit is a set, so each fighter struck anywhere along the line burns once, for 3 ×
            // SupPower.
            foreach (Fighter f in hit) if (f != null && f.IsAlive) f.Burn(3f * pw, 3.5f, owner);
            Vector3 ps = from + dir * L;
            ps.y = Weapon.SupGround(ps);
            Fx.Shockwave(ps, 7.5f, DragonC, 2f);
            Fx.Pillar(ps, DragonFire, 16f, 3.4f, 0.9f);
            Fx.Burst(ps + Vector3.up * 1.5f, DragonCore, 44, 14f, 0.22f, 0.9f, -1f, 1f, DragonFire);
            Fx.GlowAt(ps + Vector3.up * 1.5f, DragonC, 22f, 4.5f, 0.8f);
            Fx.Shake(0.9f, 0.4f);
            Combat.Radial(owner, ps, 6f, Combat.Hit(30f * pw, 0.6f, DragonC, 5f, true, true), 14f, null);
            Sfx.Play(Snd.Explosion, 1f, 0.8f, 0.06f);
            yield return W(0.6f);
            // drPhase returns to 0 before the state ends, so breaths are not blocked if a new
            // supreme starts.
            drPhase = 0;
            EndSupremeState();
            owner.superArmor = false;
            owner.lockFacing = false;
            owner.Pose(new Vector3(-50, -30, 20), new Vector3(-50, 30, -20), new Vector3(0, 0, 0), 30f);
            yield return W(0.25f);
        }
    }
}
