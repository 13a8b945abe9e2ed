/*
 * Defines the hammer weapon: it builds a voxel hammer model and runs the coroutines for its combo,
 * skills, ultimate, two kit moves and a timed Supreme. BuildModel parents every cube to one pivot
 * that is scaled non-uniformly, and BigW also multiplies many attack ranges. The moves share two
 * pieces of state: the wrist grip on the socket's WeaponStow, which most moves reset to identity
 * before they start, and ttPhase, which both gates and reports the Supreme's stages. Slam is the
 * shared impact used by Skill1, Skill2 and the Supreme opener. The Supreme starts TitanLife on the
 * side, OnBasicStart adds a TitanQuake to each basic swing while it lasts, and TitanLife ends it
 * by running TitanFinale.
 */
using System.Collections;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Hammer: big and heavy-hitting. The head slams into the ground and the
    /// whole arena shakes.
    /// </summary>
    public class Hammer : Weapon
    {
        public override string Name => "Martelo";
        public override string Description => "Pesado e brutal. Empurra longe, salta sobre o inimigo e faz a arena tremer.";
        public override Color FxColor => new Color(1f, 0.6f, 0.22f);
        public override string[] AbilityNames => new[] { "Esmagar", "Impacto Sísmico", "Salto Esmagador", "Terremoto do Titã" };
        public override float[] CooldownMax => new[] { 6f, 8f };
        public override float MoveSpeed => 5.8f;
        public override float MaxHp => 290f;
        public override float PreferredRange => 3.6f;

        /// <summary>
        /// Expression-bodied, so each read converts the hex string again; it colours the rock
        /// chunks thrown by bursts across the moves.
        /// </summary>
        Color Rock => VoxelFactory.Hex("9a8b78");

        /// <summary>
        /// BigW sets the pivot's X and Y scale and multiplies most Basic and Skill1 ranges, for
        /// example 1.8 * 1.55 = 2.79 units for the finisher's slam point; BigL sets the Z (shaft)
        /// scale and the size of each rift ground decal.
        /// </summary>
        public const float BigW = 1.55f;
        public const float BigL = 1.7f;
        public const float Reach = 1.55f;

        // ---------- model ----------
        public override void BuildModel(Transform socket, bool golden)
        {
            // Stored before any colour is chosen, because the head and metal colours below both
            // branch on it.
            this.golden = golden;
            // Every later cube is parented to this pivot, so its scale (1.55, 1.55, 1.7)
            // multiplies all local offsets below; a head centred at z = 1.00 ends up 1.7 units
            // along the socket's Z.
            var p = VoxelFactory.Pivot(socket, Vector3.zero, "MarteloGrande");
            p.localScale = new Vector3(BigW, BigW, BigL);
            socket = p;

            // Each grade threshold below adds detail on top of the lower ones, so grade 4 shows
            // every gated piece.
            int grade = ModelGrade;                  // 0..4
            Color head = golden ? Gold : VoxelFactory.Hex("8c93a3");
            // Dark and light tints are 30% blends toward black and white. They are passed on to
            // HeadForm, so every head form shares the same shading.
            Color headD = Color.Lerp(head, Color.black, 0.3f);
            Color headL = Color.Lerp(head, Color.white, 0.3f);
            Color wood = VoxelFactory.Hex("6b4a2f");
            // Golden overrides grade entirely; otherwise the first test that passes wins, so grade
            // 2 fails the >= 3 test and takes the second shade.
            Color metal = golden ? VoxelFactory.Hex("fff1a8")
                : grade >= 3 ? VoxelFactory.Hex("f0cc6a")
                : grade >= 2 ? VoxelFactory.Hex("d9b75a")
                : grade >= 1 ? VoxelFactory.Hex("a8864a")
                : VoxelFactory.Hex("5e626c");

            // handle
            VoxelFactory.Cube(socket, new Vector3(0f, 0f, .35f), new Vector3(.09f, .09f, 1.15f), wood);
            // grip wraps
            for (int i = 0; i < 3; i++)
                VoxelFactory.Cube(socket, new Vector3(0f, 0f, -.10f + i * .09f), new Vector3(.10f, .10f, .04f), VoxelFactory.Hex("3a2418"));
            // butt end
            VoxelFactory.Cube(socket, new Vector3(0f, 0f, -.24f), new Vector3(.13f, .13f, .08f), metal);
            // collar + throat
            VoxelFactory.Cube(socket, new Vector3(0f, 0f, .72f), new Vector3(.12f, .12f, .06f), metal);
            // From grade 1 up, two thin strips sit on either side of the shaft near the collar.
            if (grade >= 1)
            {
                // engraved strips along the shaft
                foreach (float sx in new[] { -1f, 1f })
                    VoxelFactory.Cube(socket, new Vector3(sx * .051f, 0f, .66f), new Vector3(.014f, .05f, .26f), headD);
            }
            // The emissive cap only appears at the top grade and takes FxColor, so it matches the
            // attack effects.
            if (grade >= 4)
            {
                // glowing butt cap
                VoxelFactory.Cube(socket, new Vector3(0f, 0f, -.285f), new Vector3(.05f, .05f, .02f), FxColor, emit: true);
            }

            // Any nonzero form hands the head to HeadForm and returns, so the block head below is
            // skipped. The handle, wraps, butt and collar above are shared by every form.
            int form = WeaponDetail.FormOf(variant, 1);
            if (form != 0) { HeadForm(socket, form, grade, head, headD, headL, metal); return; }

            // main block head
            VoxelFactory.Cube(socket, new Vector3(0f, 0f, 1.00f), new Vector3(.62f, .40f, .40f), head);
            // Several cubes share one centre with different extents, so the overlapping boxes
            // stick out unevenly and give a stepped, layered head instead of one plain box.
            VoxelFactory.Cube(socket, new Vector3(0f, 0f, 1.00f), new Vector3(.56f, .46f, .34f), headD);
            VoxelFactory.Cube(socket, new Vector3(0f, 0f, 1.00f), new Vector3(.66f, .12f, .46f), VoxelFactory.Hex("3a3440"));
            // s takes only -1 and +1, mirroring each face detail onto the two striking faces on
            // the X axis.
            for (int s = -1; s <= 1; s += 2)
            {
                VoxelFactory.Cube(socket, new Vector3(s * .335f, 0f, 1.00f), new Vector3(.05f, .32f, .32f), headL);
                // Face inserts step up by grade: grade 0 has none, grade 1 a pale plate, grade 2
                // and above a smaller emissive plate in FxColor.
                if (grade >= 2) VoxelFactory.Cube(socket, new Vector3(s * .365f, 0f, 1.00f), new Vector3(.03f, .16f, .16f), FxColor, emit: true);
                else if (grade == 1) VoxelFactory.Cube(socket, new Vector3(s * .365f, 0f, 1.00f), new Vector3(.025f, .20f, .20f), Color.Lerp(headL, Color.white, .25f));
                // Bands run the full head depth (0.42) across the top; grade 3 adds a matching
                // band underneath.
                VoxelFactory.Cube(socket, new Vector3(s * .2f, 0.22f, 1.00f), new Vector3(.08f, .05f, .42f), metal);                 // top band
                if (grade >= 1) VoxelFactory.Cube(socket, new Vector3(s * .2f, 0.25f, 1.00f), new Vector3(.035f, .020f, .035f), headL);
                if (grade >= 3) VoxelFactory.Cube(socket, new Vector3(s * .2f, -0.22f, 1.00f), new Vector3(.08f, .05f, .42f), metal); // bottom band
                if (grade >= 4)
                {
                    // At grade 4 each face gets four corner studs at ±0.155 in Y and Z, so eight
                    // studs over both faces.
                    foreach (float ny in new[] { -1f, 1f })
                        foreach (float nz in new[] { -1f, 1f })
                            VoxelFactory.Cube(socket, new Vector3(s * .345f, ny * .155f, 1.00f + nz * .155f), new Vector3(.05f, .040f, .040f), metal);
                }
            }
            // Cap on the forward end of the head along +Z, drawn for every grade.
            VoxelFactory.Cube(socket, new Vector3(0f, 0f, 1.24f), new Vector3(.12f, .12f, .10f), headL);                             // cap
            // The top glow strip needs grade 2 and the bottom one grade 3, so grade 3 and up glow
            // on both sides.
            if (grade >= 2) VoxelFactory.Cube(socket, new Vector3(0f, 0.235f, 1.00f), new Vector3(.18f, .020f, .18f), FxColor, emit: true);
            if (grade >= 3) VoxelFactory.Cube(socket, new Vector3(0f, -0.235f, 1.00f), new Vector3(.18f, .020f, .18f), FxColor, emit: true);
        }

        /// <summary>Mace / warhammer head silhouettes. Shaft runs along +Z.</summary>
        private void HeadForm(Transform s, int form, int g, Color head, Color headD, Color headL, Color band)
        {
            // white is the light tint pushed a further 25% toward white; it marks low-grade
            // inserts where there is no emissive colour.
            Color fx = FxColor, white = Color.Lerp(headL, Color.white, .25f);
            // Form 1 builds the mace; every other nonzero form falls through to the warhammer
            // below.
            if (form == 1) // MACE — faceted ball head with spikes
            {
                VoxelFactory.Cube(s, new Vector3(0f, 0f, 1f), new Vector3(.50f, .34f, .34f), head);
                // A second box rotated 45° about X on top of the first gives the ball an
                // octagonal, faceted profile.
                VoxelFactory.Cube(s, new Vector3(0f, 0f, 1f), new Vector3(.48f, .30f, .30f), headD).transform.localRotation = Quaternion.Euler(45, 0, 0);
                foreach (float s2 in new[] { -1f, 1f })
                {
                    // Each side gets a square ring of band colour plus a copy turned 45°, making a
                    // star-shaped flange.
                    VoxelFactory.Cube(s, new Vector3(s2 * .13f, 0f, 1f), new Vector3(.05f, .44f, .44f), band);
                    VoxelFactory.Cube(s, new Vector3(s2 * .13f, 0f, 1f), new Vector3(.05f, .40f, .40f), band).transform.localRotation = Quaternion.Euler(45, 0, 0);
                    // spike base + tip
                    VoxelFactory.Cube(s, new Vector3(s2 * .27f, 0f, 1f), new Vector3(.06f, .30f, .30f), headL);
                    // Unlike the warhammer, the mace puts the pale tip on grade 0 as well, since
                    // this else has no grade test.
                    if (g >= 2) VoxelFactory.Cube(s, new Vector3(s2 * .305f, 0f, 1f), new Vector3(.025f, .15f, .15f), fx, emit: true);
                    else VoxelFactory.Cube(s, new Vector3(s2 * .305f, 0f, 1f), new Vector3(.020f, .20f, .20f), white);
                    if (g >= 3) VoxelFactory.Cube(s, new Vector3(s2 * .20f, 0f, 1f), new Vector3(.09f, .36f, .36f), headD);
                }
                // Three shrinking cubes at z 1.22, 1.30 and 1.36 stack into a stepped forward
                // point.
                VoxelFactory.Cube(s, new Vector3(0f, 0f, 1.22f), new Vector3(.12f, .12f, .10f), headL); // forward crown
                VoxelFactory.Cube(s, new Vector3(0f, 0f, 1.30f), new Vector3(.08f, .08f, .07f), headL); // cone
                VoxelFactory.Cube(s, new Vector3(0f, 0f, 1.36f), new Vector3(.04f, .04f, .05f), band);
                // Grade 4 adds a thin band plate across each spike base.
                if (g >= 4) foreach (float s3 in new[] { -1f, 1f }) VoxelFactory.Cube(s, new Vector3(s3 * .27f, 0f, 1f), new Vector3(.065f, .32f, .03f), band);
                return;
            }
            // WARHAMMER — rectangular tower face, framed blade, reinforced spike back
            VoxelFactory.Cube(s, new Vector3(0f, 0f, 1f), new Vector3(.34f, .36f, .36f), head);
            // The warhammer is asymmetric: the blade builds toward +X and the spike toward -X,
            // dropping slightly in Z as it goes out.
            VoxelFactory.Cube(s, new Vector3(0f, 0f, 1f), new Vector3(.06f, .38f, .38f), band);                   // inner frame
            VoxelFactory.Cube(s, new Vector3(.23f, 0f, 1f), new Vector3(.14f, .32f, .32f), headD);              // blade backing
            VoxelFactory.Cube(s, new Vector3(.32f, 0f, 1f), new Vector3(.04f, .26f, .26f), headL);              // blade plate
            // Same grade rule as the block head: emissive at grade 2 and above, a pale plate at
            // grade 1, nothing at grade 0.
            if (g >= 2) VoxelFactory.Cube(s, new Vector3(.345f, 0f, 1f), new Vector3(.015f, .12f, .12f), fx, emit: true);
            else if (g == 1) VoxelFactory.Cube(s, new Vector3(.345f, 0f, 1f), new Vector3(.012f, .18f, .18f), white);
            VoxelFactory.Cube(s, new Vector3(-.24f, 0f, 1f), new Vector3(.14f, .20f, .20f), headD);             // spike support
            // Spike pieces step outward in X (-0.37, -0.49, -0.59) while shrinking and dipping in
            // Z, so the spike narrows toward its tip.
            VoxelFactory.Cube(s, new Vector3(-.37f, 0f, .98f), new Vector3(.14f, .14f, .14f), head);            // spike shaft
            VoxelFactory.Cube(s, new Vector3(-.49f, 0f, .96f), new Vector3(.12f, .09f, .09f), headL);           // point root
            VoxelFactory.Cube(s, new Vector3(-.59f, 0f, .94f), new Vector3(.08f, .05f, .05f), band);            // spike tip
            VoxelFactory.Cube(s, new Vector3(0f, 0f, 1.22f), new Vector3(.12f, .12f, .10f), headL);             // forward crown
            VoxelFactory.Cube(s, new Vector3(0f, 0f, 1.31f), new Vector3(.07f, .07f, .08f), band);              // crown cap
            // The glowing strip sits just above the top of the spike shaft (half-height 0.07).
            if (g >= 3) VoxelFactory.Cube(s, new Vector3(-.37f, .072f, .98f), new Vector3(.12f, .006f, .02f), fx, emit: true); // spike strip
            // Grade 4 frames the blade backing with thin band plates above and below it.
            if (g >= 4) foreach (float sy in new[] { -1f, 1f }) VoxelFactory.Cube(s, new Vector3(.23f, sy * .163f, 1f), new Vector3(.10f, .008f, .20f), band);
        }

        // ---------- animation: low diagonal sweep that rises flat on its face ----------
        static readonly Quaternion SweepGrip = Quaternion.Euler(90f, 0f, 0f); // spin flat, face outward
        /// <summary>
        /// Cache for the WeaponStow found on the owner's weapon socket.
        /// </summary>
        WeaponStow stowCache;
        /// <summary>
        /// Lazily finds and caches the component. If the owner, model or socket is missing it
        /// returns null without caching, so a later call looks again.
        /// </summary>
        WeaponStow Stow => stowCache != null ? stowCache
            : (owner != null && owner.model != null && owner.model.weaponSocket != null
                ? (stowCache = owner.model.weaponSocket.GetComponent<WeaponStow>()) : null);
        /// <summary>
        /// Does nothing when no WeaponStow is found, so grip changes are purely visual and never
        /// block a move.
        /// </summary>
        void SetGrip(Quaternion q) { var s = Stow; if (s != null) s.wristGrip = q; }

        /// <summary>
        /// Three-step combo: step 2 is the overhead finisher, step 1 sweeps with side -1, and any
        /// other step sweeps with side +1, so the sweeps mirror each other.
        /// </summary>
        protected override IEnumerator Basic(int step)
        {
            // The aim is locked once here, and the dash, effects and hit all use this one
            // direction even if the input changes mid-swing.
            var dir = LockAim();
            // Leaves a little movement (0.15) during the swing, where the skills set it to 0.
            owner.actionMove = 0.15f;
            bool fin = step == 2;
            float side = step == 1 ? -1f : 1f;
            // anticipation: start the rise with the hammer clear of the face
            owner.Pose(fin ? new Vector3(-175, 0, 0) : new Vector3(-150, 80 * side, 0),
                       new Vector3(-55, 0, -30), new Vector3(fin ? -20 : 0, 35 * side, 0), 26);
            // sweeps hold the head flat; the finisher swings face-on overhead
            SetGrip(fin ? Quaternion.identity : SweepGrip);
            // Wind-up is 0.30 s for the finisher and 0.18 s for sweeps; TitanQuake waits roughly
            // these times to line up with the blow.
            yield return W(fin ? 0.30f : 0.18f);
            Sfx.Play(Snd.HeavySwing, 0.9f, fin ? 0.8f : 1f, 0.06f);
            owner.Pose(fin ? new Vector3(-40, 0, 0) : new Vector3(-80, -70 * side, 0),
                       new Vector3(15, 0, -25), new Vector3(fin ? 30 : 10, -35 * side, 0), 60);
            // A short lunge: speed 5 for 0.08 s, about 0.4 units forward.
            owner.Dash(dir * 5f, 0.08f);
            if (fin)
            {
                // finisher: big arc slam with a ground shockwave
                var at = Pos + dir * 1.8f * BigW;
                Fx.Shockwave(at, 2.6f * BigW, FxColor, 0.7f);
                Fx.Burst(at, Rock, 8, 7f, 0.18f, 0.7f, 22f, 1f); Fx.Ground(at, 1.8f * BigW, FxColor, 1.6f, 1); Fx.HitStop(0.05f, 0.04f); Fx.Shake(0.45f, 0.18f); Sfx.Play(Snd.Land); ArenaBuilder.I?.Ripple(at, 3f, 0.35f);
            }
            else
            {
                // a flat slash fan that alternates sides each hit
                Fx.SlashArc(Pos, dir, 1.9f * BigW, 130f, FxColor, 1f, side < 0, 0.22f, 0.3f);
            }
            // Both variants hit in a 2.7 * 1.55 ≈ 4.19 radius arc. The finisher narrows it to 60°,
            // raises damage to 14 (sweeps 9) and adds launch 6 where sweeps launch 0.
            Combat.Arc(owner, Pos, dir, 2.7f * BigW, fin ? 60f : 80f, H(fin ? 14f : 9f, fin ? 0.45f : 0.25f, fin ? 6f : 0f, true), fin ? 15f : 8f, null, 0.5f);
            yield return W(fin ? 0.42f : 0.26f);
            // The grip goes back to upright once the recovery wait ends, so the next move starts
            // from the overhead grip.
            SetGrip(Quaternion.identity);
        }
        /// <summary>
        /// Shared ground impact: one radial hit plus matching effects, all sized from radius. The
        /// impact scale is radius / 4 clamped to 0.7–1.4, e.g. 5.25 gives 1.31 and 3.6 gives 0.9,
        /// and the arena ripple reaches radius + 2.
        /// </summary>
        void Slam(Vector3 at, float radius, float dmg, float kb, float launch, float rippleStrength)
        {
            // radial hit plus shockwave, rock chunks, sparks and shake
            Combat.Radial(owner, at, radius, H(dmg, 0.45f, launch, true), kb);
            Fx.Shockwave(at, 1.1f * radius, FxColor, 1.2f);
            Fx.HitStop(0.07f, 0.04f);
            Fx.Ground(at, .95f * radius, FxColor, 2.4f, 1);
            Fx.Impact(at, Vector3.up, FxColor, Mathf.Clamp(radius / 4f, .7f, 1.4f), 2);
            Fx.Burst(at, Rock, 14, 10f, 0.22f, 0.9f, 24f, 1.2f);
            Fx.Sparks(at + Vector3.up * 0.3f, Vector3.up, FxColor, 10, 14f, 1f, 0.3f);
            Fx.Shake(0.75f, 0.3f);
            Sfx.Play(Snd.Land); Sfx.Play(Snd.HeavyHit, 0.9f, 0.7f);
            ArenaBuilder.I?.Ripple(at, radius + 2f, rippleStrength);
        }

        /// <summary>
        /// Overhead slam with no movement: 0.32 s wind-up, then a 0.05 s drop before the hit lands.
        /// </summary>
        protected override IEnumerator Skill1() // Smash: overhead earthquake slam ahead
        {
            // Set before the wind-up pose so the hammer is upright the whole time, even if a sweep
            // left it flat.
            SetGrip(Quaternion.identity); // a slam is a face-on overhead blow, not a spin
            var dir = LockAim();
            owner.actionMove = 0f;
            owner.Pose(new Vector3(-178, 0, 0), new Vector3(-100, 0, -40), new Vector3(-25, 0, 0), 24);
            Fx.Text("!", Pos + Vector3.up * 2.4f, FxColor, 1.2f, 0.4f);
            yield return W(0.32f);
            owner.Pose(new Vector3(-30, 0, 0), new Vector3(25, 0, -30), new Vector3(40, 0, 0), 70);
            Sfx.Play(Snd.HeavySwing, 1f, 0.7f, 0.06f);
            yield return W(0.05f);
            // Centre is 1.3 * 1.55 ≈ 2.02 units ahead; radius 5.25, damage 12, knockback 13,
            // launch 7.
            Slam(Pos + dir * 1.3f * BigW, 5.25f, 12f, 13f, 7f, 0.5f);
            yield return W(0.38f);
        }

        /// <summary>
        /// Matches the kit by name. A null kit or any other name gives null instead of a coroutine.
        /// </summary>
        protected override IEnumerator KitOverride(KitSkill k)
        {
            return k?.name switch
            {
                "Fenda Sísmica" => SeismicRift(k),
                "Martelo Giratório" => HammerCyclone(k),
                _ => null
            };
        }

        // ---------- Martelo Giratório (spin) ----------
        // A wide 360° whirl: the big head circles the wielder at radius `size`,
        // raking foes inside the arc as it sweeps past `count` full turns (at
        // least 3), then a heavy finishing slam ahead.
        IEnumerator HammerCyclone(KitSkill k)
        {
            // The kit's optional colour replaces FxColor for every effect in this move.
            Color fx = k.color ?? FxColor;
            Color dust = new Color(0.78f, 0.72f, 0.62f), rock = VoxelFactory.Hex("8a6a48");
            SetGrip(Quaternion.identity);
            owner.actionMove = 0.55f;
            // Super armor is on from the start and only cleared just before the final wait, after
            // the finishing slam.
            owner.superArmor = true;

            // Kit size sets the whirl radius, the hit range, the mote spread and the finisher's
            // size.
            float R = k.size;
            // brief overhead gather, set the flat whirl grip, then the spinning sweep
            owner.Pose(new Vector3(-100, 100, 0), new Vector3(-95, 70, 0), new Vector3(0, 50, 0), 40);
            Sfx.Play(Snd.HeavySwing, 0.9f, 0.55f);
            yield return W(0.12f);
            owner.Pose(new Vector3(-95, -85, 0), new Vector3(-90, -60, 0), new Vector3(0, -20, 0), 60);
            SetGrip(SweepGrip);

            // At least three turns even when the kit count is lower.
            int spins = Mathf.Max(3, k.count);
            // Start direction is the flattened facing, or world forward when that is almost zero,
            // so normalising never divides by near-zero.
            Vector3 d0 = Combat.Flat(owner.facing).sqrMagnitude > .01f ? Combat.Flat(owner.facing).normalized : Vector3.forward;
            // Carries over between turns, so each 0.3 s turn continues the same rotation instead
            // of snapping back to d0.
            float ang = 0f;                       // cumulative world-space whirl angle
            for (int s0 = 0; s0 < spins; s0++)
            {
                // A fresh set per turn: a foe can be hit once per turn, so three turns hit it at
                // most three times.
                var hit = new System.Collections.Generic.HashSet<Fighter>();
                // Swing pitch rises 0.05 per turn and wind pitch 0.06, so the whirl sounds faster
                // as it goes on.
                Sfx.Play(Snd.HeavySwing, 1f, 0.5f + s0 * 0.05f);
                Sfx.Play(Snd.Wind, 0.5f, 0.8f + s0 * 0.06f);
                Fx.Ring(Pos, 0.6f, dust, 30, R * 3f, 0.2f, 0.3f, 0.4f);
                Fx.Ring(Pos + Vector3.up * 1.2f, 0.4f, Color.Lerp(fx, Color.white, 0.6f), 24, R * 2.4f, 0f, 0.18f, 0.35f);
                // One full turn takes 0.3 s: each frame adds deltaTime / 0.3 * 360°. At 60 fps
                // that is about 20° per frame.
                const float per = 0.3f;
                float t = 0f;
                while (t < per)
                {
                    t += Time.deltaTime;
                    ang += Time.deltaTime / per * 360f;
                    var dir = Quaternion.Euler(0, ang, 0) * d0;
                    // The owner's facing turns with the whirl, and the finishing slam later uses
                    // whatever facing the last turn left.
                    owner.facing = dir;
                    // Perpendicular to dir in the ground plane, e.g. dir (0,0,1) gives (-1,0,0).
                    // The striker sits 0.85R out along it at chest height.
                    var right = new Vector3(-dir.z, 0, dir.x);
                    var striker = Pos + right * (R * 0.85f) + Vector3.up * 1f;
                    using (NetSync.Local())
                    {
                        Fx.Mote(striker, dir * 5f + Vector3.up * 0.6f, new Color(1f, 0.95f, .84f), new Color(dust.r, dust.g, dust.b, 0f), 0.24f, 0.35f, 0.5f);
                        if (Random.value < 0.6f) Fx.Mote(striker + Random.insideUnitSphere * .3f, dir * 9f, Color.white, fx, 0.10f, 0.25f, 0f);
                        // Random dust point at a distance of 0.6 to R in a random direction; tg is
                        // perpendicular to it, so the motes swirl around the wielder.
                        var c = Random.insideUnitCircle.normalized * Random.Range(0.6f, R);
                        Vector3 sp = Pos + new Vector3(c.x, 0.1f, c.y), tg = new Vector3(-c.y, 0f, c.x).normalized;
                        Fx.Mote(sp, tg * 7f + Vector3.up * Random.Range(2f, 4f), new Color(0.97f, 0.94f, .88f), new Color(0.6f, 0.55f, .48f, 0f), 0.18f, 0.6f, -0.5f);
                    }
                    // rake a hit horizontally along the swept right wing
                    foreach (var f in Combat.Enemies(owner))
                    {
                        // Skips dead or null foes and any already hit this turn.
                        if (f == null || !f.IsAlive || hit.Contains(f)) continue;
                        Vector3 tp = Combat.Flat(f.transform.position - Pos);
                        // Flat range allows for body size: with R = 4 and bodyRadius 0.5, a foe
                        // 4.3 units away is still in reach.
                        if (tp.magnitude > R + f.bodyRadius) continue;
                        // Only foes within 40° of the striker's side are hit, so the hit follows
                        // the head around the circle.
                        if (Vector3.Angle(tp, right) > 40f) continue;
                        hit.Add(f);
                        // Knockback mixes 0.7 outward from the wielder with 0.5 of the spin
                        // direction, then normalises to speed 16; a foe at the exact centre falls
                        // back to the striker side.
                        Vector3 dirOut = (tp.sqrMagnitude > .01f ? tp.normalized : right) * .7f + dir * .5f;
                        HitOne(f, H(k.dmg, 0.25f, 3f, true), dirOut.normalized * 16f);
                        Fx.Impact(f.transform.position + Vector3.up, dirOut, fx, 0.9f, 2);
                        Fx.Burst(f.transform.position + Vector3.up, rock, 8, 7f, 0.18f, 0.5f, 14f, 1.4f);
                        Sfx.Play(Snd.HeavyHit, .8f, .75f); Fx.HitStop(0.025f, .04f); Fx.Shake(0.15f, .07f);
                    }
                    // Hits are checked every frame, so the 40° window keeps up with the spin even
                    // at low frame rates.
                    yield return null;
                }
                Fx.Burst(Pos + Vector3.up * 0.2f, dust, 10, 6f, 0.25f, 0.6f, 6f, 1f);
            }

            // recover + heavy finishing slam ahead
            SetGrip(Quaternion.identity);
            owner.Pose(new Vector3(-178, 0, 0), new Vector3(-100, 0, -40), new Vector3(-25, 0, 0), 60);
            yield return W(0.10f);
            owner.Pose(new Vector3(-30, 0, 0), new Vector3(25, 0, -30), new Vector3(42, 0, 0), 110);
            // Slam centre is 1.3 units along the facing left by the final turn; unlike Skill1 this
            // offset is not scaled by BigW.
            Vector3 at = Pos + Combat.Flat(owner.facing).normalized * 1.3f;
            Fx.Ground(at, R * 0.8f, fx, 1.4f, 1);
            Fx.Shockwave(at, 1.5f * R, fx, 1f);
            Fx.Ring(at, 0.5f, dust, 44, 4f * R, 0.2f, 0.3f, 0.45f);
            Fx.Burst(at + Vector3.up * 0.3f, rock, 18, 10f, 0.22f, 0.7f, 18f, 2.2f);
            // Finisher radius is 1.2R and damage 1.6 times the kit damage, e.g. R = 4 and dmg 10
            // give radius 4.8 and damage 16.
            Combat.Radial(owner, at, 1.2f * R, H(k.dmg * 1.6f, 0.5f, 5f, true), 18f);
            Sfx.Play(Snd.WallSlam, 1f, 0.6f); Sfx.Play(Snd.Explosion, 0.6f, 0.7f); Fx.Shake(0.5f, .2f);
            owner.superArmor = false;
            yield return W(0.25f);
        }

        // Fenda Sísmica: the hammer strikes the ground and carves a seismic rift —
        // a long fissure ahead on the wielder's facing that erupts in a chain of
        // tremors hurting anything caught along it.
        IEnumerator SeismicRift(KitSkill k)
        {
            // The kit colour, when set, replaces FxColor throughout, as in the whirl.
            Color fx = k.color ?? FxColor;
            Color rock = VoxelFactory.Hex("8a6a48");

            SetGrip(Quaternion.identity);
            // Direction is locked once with aim assist from the kit size and 30; the rift, impact
            // and later tremors all follow it.
            Vector3 dir = LockAimAssist(k.size, 30f);
            owner.actionMove = 0f;
            owner.superArmor = true;

            // brief overhead gather + the seed of the crack gathering below the hammer
            owner.Pose(new Vector3(-178, 0, 0), new Vector3(-100, 0, -40), new Vector3(-28, 0, 0), 26);
            using (NetSync.Local())
                for (int i = 0; i < 10; i++)
                {
                    // Random offsets within 1.6 units, with Y made non-negative and squashed to
                    // 30%, so motes start at or just above the ground. Their -2r velocity pulls
                    // them in toward the gathering point.
                    Vector3 r = Random.insideUnitSphere * 1.6f; r.y = Mathf.Abs(r.y) * 0.3f;
                    Fx.Mote(Pos + dir + r,
                        -r * 2.0f + Vector3.up * 2f, Color.white, fx, 0.10f, 0.35f, 0f);
                }
            Sfx.Play(Snd.UltCharge, 0.5f, 0.8f);
            yield return W(0.3f);

            // strike the ground — plant the hammer ahead on the facing
            owner.Pose(new Vector3(-30, 0, 0), new Vector3(25, 0, -30), new Vector3(45, 0, 0), 90);
            Sfx.Play(Snd.HeavySwing, 1f, 0.6f);
            yield return W(0.05f);
            // The opening impact lands 1.3 units ahead and is also where the rift starts.
            Vector3 impact = Pos + dir * 1.3f;
            Fx.Ground(impact, 2.6f, fx, 1.4f, 1);
            Fx.Shockwave(impact, 4f, fx, 1f);
            Fx.Burst(impact + Vector3.up * 0.3f, rock, 16, 9f, 0.2f, 0.7f, 18f, 2.2f);
            Fx.Shake(0.7f, .25f);
            Sfx.Play(Snd.WallSlam, 1f, 0.6f); Sfx.Play(Snd.Explosion, 0.7f, 0.6f);

            // -------- the seismic rift: a chain of tremors marching down the facing --------
            float reachDist = k.size;
            const float junctionW = 1.9f;
            var ruptureHit = new System.Collections.Generic.HashSet<Fighter>();
            // Nine tremors evenly spaced: step s sits s/9 of the length past the impact, so s = 9
            // lands at full length; a size of 9 gives one unit per step.
            for (int s = 1; s <= 9; s++)
            {
                Vector3 cut = impact + dir * (reachDist * s / 9f);
                // snap to the ground under the rift
                if (GameBounds.GroundAt != null)
                {
                    float gy = GameBounds.GroundAt(cut.x, cut.z);
                    if (!float.IsNaN(gy) && Mathf.Abs(gy - cut.y) < 3f) cut.y = gy;
                }
                Fx.Ground(cut, BigL, fx, 4.6f, 1);
                Fx.Burst(cut + Vector3.up * 0.2f, rock, 8, 8f, 0.22f, 0.7f, 18f, 2.4f);
                Fx.Burst(cut + Vector3.up * 0.3f, Color.Lerp(fx, Color.white, .4f), 6, 5f, 0.12f, 0.5f, 6f, 1.6f);
                using (NetSync.Local())
                    for (int p = 0; p < 3; p++)
                        Fx.Mote(cut + Random.insideUnitSphere * 0.8f, Vector3.up * Random.Range(3f, 6f), new Color(1f, 0.9f, .72f), new Color(0.5f, .42f, .34f, 0f), 0.20f, 0.7f, 4f);
                // Every tremor fills the same set, so the hit stop below reacts to any connection
                // along the rift.
                Combat.Radial(owner, cut, junctionW, H(k.dmg, .5f, 9f, true), 3f, ruptureHit);
                // Every third step (3, 6, 9) adds a thud and shake, with pitch rising 0.59, 0.68,
                // 0.77.
                if (s % 3 == 0) { Sfx.Play(Snd.Land, .8f, .5f + s * .03f); Fx.Shake(.25f, .1f); }
                // 0.035 s per step, so the rift crosses its full length in about 0.32 s.
                yield return W(0.035f);
            }
            // hit stop only when the rift actually connected
            if (ruptureHit.Count > 0) Fx.HitStop(.05f, .04f);
            owner.superArmor = false;

            // the fissure stays behind and keeps trembling
            owner.StartCoroutine(RiftTremor(impact, dir, reachDist,
                Mathf.Max(3, k.count), Mathf.Max(1f, k.val), fx, rock));
            yield return W(0.25f);
        }

        // a seismic rift left behind: every half second a line of tremor damage
        // runs along the crack while broken-ground dust settles in
        IEnumerator RiftTremor(Vector3 start, Vector3 dir, float L, int ticks, float dmg, Color c, Color rock)
        {
            // Tints the dust motes halfway between the rift colour and an orange.
            Color quake = Color.Lerp(c, new Color(1f, .6f, .25f), .5f);
            for (int e = 0; e < ticks; e++)
            {
                // The first tremor comes 0.5 s after the rift, so 3 ticks run for 1.5 s in all.
                yield return new WaitForSeconds(0.5f);
                // Stops quietly if the owner object is gone, since every hit and effect below
                // reads it.
                if (owner == null) yield break;
                // The line starts half a unit behind the impact and runs L + 1, covering the crack
                // with half a unit spare at each end, 2.6 wide.
                Combat.Line(owner, start - dir * 0.5f, dir, L + 1f, 2.6f, H(dmg, .18f, 1.2f, false), 0.5f);
                // settling dust at the break
                for (int p = 0; p < 4; p++)
                {
                    // Four dust points fall at random along the crack between 0.5 and L from its
                    // start.
                    Vector3 cut = start + dir * Random.Range(0.5f, L);
                    Fx.Burst(cut + Vector3.up * 0.15f, rock, 4, 5f, 0.16f, 0.55f, 18f, 2f);
                    using (NetSync.Local())
                    {
                        Fx.Mote(cut + Random.insideUnitSphere * 0.5f, Vector3.up * Random.Range(1.5f, 3f), new Color(1f, .85f, .6f), quake, 0.10f, 0.6f, -0.5f);
                        Fx.Mote(cut + Random.insideUnitSphere * 0.6f, Vector3.up * Random.Range(1f, 2f), new Color(.98f, .9f, .76f), new Color(.5f, .42f, .34f, 0f), 0.18f, 0.9f, 1f);
                    }
                }
                // Thud on even ticks only (0, 2, 4...), halving how often it plays.
                if (e % 2 == 0) Sfx.Play(Snd.Land, 0.45f, 0.45f);
                // The camera shake only plays for the local owner, and only while they stand
                // within L of the rift's midpoint.
                if (owner.isLocal && Combat.Flat(owner.transform.position - (start + dir * L * .5f)).magnitude < L)
                    using (NetSync.Local()) Fx.Shake(0.12f, .2f);
            }
        }

        // Leap at the nearest foe (or ahead), dive down and slam where you land.
        protected override IEnumerator Skill2()
        {
            // Leap slam: targets the nearest foe within 10 units, or a point 7 units along the
            // aim, clamped to the arena.
            SetGrip(Quaternion.identity);
            var aim = LockAim();
            owner.actionMove = 0f;
            owner.superArmor = true;
            var foe = Combat.NearestEnemy(owner, 10f);
            Vector3 at = foe != null ? foe.transform.position : Pos + aim * 7f;
            // The target is clamped before the direction is taken, so the dash never heads out of
            // the arena.
            at = Combat.ClampToArena(Pos, at, 0.5f);
            var flat = Combat.Flat(at - Pos);
            // Turns toward the target only when it is more than about 0.32 units away, keeping the
            // old facing for very close targets.
            if (flat.sqrMagnitude > .1f) owner.facing = flat.normalized;
            owner.Pose(new Vector3(-120, 0, 0), new Vector3(-70, 0, -35), new Vector3(20, 0, 0), 40);
            yield return W(0.12f);
            Sfx.Play(Snd.Dash, 1f, 0.6f);
            Fx.Burst(Pos, Rock, 10, 6f, 0.16f, 0.5f, 14f, 0.6f);
            // Launch speed 15.5 up, with the horizontal dash sized as distance / 0.62 over 0.62 s
            // so the flat distance is covered exactly.
            owner.vy = 15.5f;
            owner.Dash(flat / 0.62f, 0.62f);

            // airborne: afterimages, then dive once past the apex
            owner.Pose(new Vector3(-178, 0, 0), new Vector3(-100, 0, -40), new Vector3(-25, 0, 0), 30);
            // t times the airborne phase; ghost counts down to the next afterimage, one every 0.06
            // s.
            float t = 0f, ghost = 0f;
            // The flight lasts at most 0.92 s. After 0.3 s touching ground ends it early, and
            // after 0.372 s vertical speed is capped at -24 for a hard dive.
            while (t < 0.92f)
            {
                t += Time.deltaTime;
                ghost -= Time.deltaTime;
                if (ghost <= 0f) { ghost = 0.06f; Fx.Afterimage(owner.model, FxColor, 0.2f, 0.3f, 0.9f); }
                if (t > 0.3f && owner.Grounded) break;
                if (t > 0.372f) owner.vy = Mathf.Min(owner.vy, -24f);
                yield return null;
            }
            // Stopped here because landing can end the loop before the 0.62 s dash has run out.
            owner.StopDash();

            // slam on landing
            owner.Pose(new Vector3(-30, 0, 0), new Vector3(25, 0, -30), new Vector3(40, 0, 0), 80);
            // Radius 3.6, damage 15, knockback 14 and launch 8 centred 0.8 ahead; crater and
            // pillar use the same point.
            Slam(Pos + owner.facing * 0.8f, 3.6f, 15f, 14f, 8f, 0.6f);
            using (NetSync.Local()) Fx.Crater(Pos + owner.facing * 0.8f, 2.2f, FxColor, 2.4f);
            Fx.Pillar(Pos + owner.facing * 0.8f, FxColor, 6f, 1.4f, 0.35f);
            yield return W(0.4f);
        }

        // ---------- ULTIMATE: three ever-larger quakes ----------
        protected override IEnumerator Ultimate()
        {
            // Three quakes of growing size, each in place at the current position with short hops
            // between them.
            SetGrip(Quaternion.identity);
            owner.superArmor = true;
            owner.actionMove = 0f;
            // A hop of speed 11 and a 0.5 s rise before the first quake.
            owner.vy = 11f;
            Sfx.Play(Snd.Dash, 1f, 0.5f);
            owner.Pose(new Vector3(-178, 0, 0), new Vector3(-100, 0, -40), new Vector3(-30, 0, 0), 30);
            yield return W(0.5f);

            // Parallel arrays indexed by quake: the third quake has radius 14, knockback 27,
            // launch 11 and damage 15.
            float[] radius = { 5f, 8.5f, 14f };
            float[] kb = { 8f, 12f, 27f };
            float[] launch = { 5f, 7f, 11f };
            float[] dmg = { 9f, 10f, 15f };
            for (int i = 0; i < 3; i++)
            {
                owner.Pose(new Vector3(-30, 0, 0), new Vector3(25, 0, -30), new Vector3(45, 0, 0), 90);
                var at = Pos;
                Combat.Radial(owner, at, radius[i], H(dmg[i], 0.6f, launch[i], true), kb[i]);
                Fx.Shockwave(at, radius[i], FxColor, 1f + i * 0.6f);
                Fx.Ground(at, radius[i] * 0.55f, FxColor, 2.4f + i * 0.6f, 1);
                Fx.HitStop(0.05f + i * 0.03f, 0.04f);
                // a ring of rock bursts around each quake
                int chunks = 10 + i * 6;
                for (int c = 0; c < chunks; c++)
                {
                    // Evenly spaced angles: chunk c of n sits at c/n of a full circle, so n = 10
                    // puts one every 36°.
                    float a = c / (float)chunks * Mathf.PI * 2f;
                    Fx.Burst(at + new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * radius[i] * 0.6f, Rock, 3, 9f, 0.3f, 0.9f, 22f, 2f);
                }
                // Shake, flash, hit stop and ripple all grow with i, so each quake feels heavier
                // than the one before.
                Fx.Shake(0.6f + i * 0.35f, 0.35f);
                Fx.Flash(FxColor, 0.2f + i * 0.15f);
                Sfx.Play(Snd.HeavyHit, 1f, 0.6f - i * 0.05f);
                // The last quake uses the big boom sound; the first two use the wall slam.
                Sfx.Play(i == 2 ? Snd.UltBoom : Snd.WallSlam);
                ArenaBuilder.I?.Ripple(at, radius[i] + 4f, 0.5f + i * 0.35f);
                // Only the first two quakes are followed by a 0.12 s pause, a hop of speed 7 and a
                // 0.35 s rise.
                if (i < 2)
                {
                    yield return W(0.12f);
                    owner.Pose(new Vector3(-178, 0, 0), new Vector3(-100, 0, -40), new Vector3(-25, 0, 0), 35);
                    owner.vy = 7f;
                    yield return W(0.35f);
                }
            }
            // Super armor covers all three quakes and is cleared before the final recovery wait.
            owner.superArmor = false;
            yield return W(0.45f);
        }

        // ---------- SUPREMO: "Ira do Titã" (Terremoto do Titã) ----------
        // For 12 s every basic attack shakes the ground and calls bolts around the
        // impact. When the time runs out: a high leap, a thunder hammer gathers in
        // the sky and crashes down ahead, leaving a huge crater.
        static readonly Color TitanBolt = new Color(.55f, .85f, 1f);

        public override string SupremeName => "Ira do Titã";
        public override string SupremeDesc => "Por 12 s, cada golpe faz o chão tremer e chama raios em volta do impacto. Quando o tempo acaba, você dá um salto altíssimo, um martelo gigante de trovão se forma no céu e cai à sua frente, abrindo uma cratera enorme.";
        public override float SupremeCdMax => 90f;
        public override float SupremeDuration => 12f;
        /// <summary>
        /// Reports visual 6 while the Supreme is active and 0 otherwise, with ttPhase sent as its
        /// parameter.
        /// </summary>
        public override byte SupremeVis => SupremeActive ? (byte)6 : (byte)0;
        public override byte SupremeVisParam => ttPhase;

        /// <summary>
        /// Written by the finale and reset to 0 on every exit; OnBasicStart only adds quakes while
        /// it is 0.
        /// </summary>
        byte ttPhase; // 0 waiting · 1 ascending · 2 descent imminent

        protected override IEnumerator Supreme()
        {
            // Reset at start so a phase left over from a previous run cannot block the basic
            // quakes.
            ttPhase = 0;
            SetGrip(Quaternion.identity);
            owner.superArmor = true;
            owner.invuln = Mathf.Max(owner.invuln, 0.8f);
            owner.actionMove = 0f;
            owner.Pose(new Vector3(-178, 0, 0), new Vector3(-100, 0, -40), new Vector3(-20, 0, 0), 26);
            Sfx.Play(Snd.UltCharge, 0.9f, 0.85f, 0f);
            yield return W(0.35f);

            // The state lasts 17 s while TitanLife counts only the 12 s, leaving 5 s for the
            // finale to play inside the state.
            BeginSupremeState(SupremeDuration + 5f); // 12 s active + 5 s finale window
            var core = Pos + Vector3.up * 2.6f;
            Fx.Lightning(core + Vector3.up * 32f, core, Color.white, .5f, 12, .4f);
            Fx.Lightning(core + Vector3.up * 30f, core, TitanBolt, 1f, 9, .35f);
            Fx.Shockwave(Pos, 5f, TitanBolt, 1.2f);
            Fx.Ring(Pos, 0.4f, TitanBolt, 50, 14f, 0.15f, 0.3f, 0.6f);
            Fx.Burst(core, Color.white, 20, 8f, .12f, .5f, 2f, 1f, TitanBolt);
            Fx.GlowAt(core, TitanBolt, 16f, 3.4f, 0.8f);
            Fx.Shake(0.6f, .35f);
            Sfx.Play(Snd.Thunder, 1f, 0.8f, 0f); Sfx.Play(Snd.SkyHammer, 0.8f, 0.9f, 0f);
            Fx.Banner("IRA DO TITÃ", "CADA GOLPE FAZ O CHÃO TREMER  •  12 s", TitanBolt, 1.8f);
            owner.ShowEffect("Ira do Titã", "cada golpe faz o chão tremer com raios  •  no fim: o martelo gigante de trovão", TitanBolt, SupremeDuration, false);
            // TitanLife runs as a side routine, so the timer keeps counting after this opening
            // move returns.
            RunSide(TitanLife());

            // a brief crouch-slam to open
            owner.Pose(new Vector3(-40, 0, 0), new Vector3(25, 0, -30), new Vector3(30, 0, 0), 60);
            // Opening slam radius 4 with 10 damage times SupPower, 1.2 units along the facing.
            Slam(Pos + owner.facing * 1.2f, 4f, 10f * SupPower, 10f, 5f, 0.5f);
            yield return W(0.30f);
            owner.superArmor = false;
        }

        /// <summary>
        /// Waits each frame for the 12 s to pass, the owner to die, the weapon to stop being held,
        /// or the Supreme to end.
        /// </summary>
        IEnumerator TitanLife()
        {
            float end = Time.time + SupremeDuration;
            while (owner != null && owner.IsAlive && Held && Time.time < end && SupremeActive) yield return null;
            // Death, a null owner or a dropped weapon ends the Supreme with no finale; in every
            // other case the code goes on to the finale.
            if (owner == null || !owner.IsAlive || !Held)
            {
                ttPhase = 0;
                SupLand();
                EndSupremeState();
                yield break;
            }
            // the finale overrides whatever move you're mid — cut it cleanly
            var held = owner.weapon;
            float wait = 0f;
            // Waits up to 0.5 s for the owner's current weapon to finish its move before
            // interrupting it.
            while (held != null && held.Busy && wait < 0.5f) { wait += Time.deltaTime; yield return null; }
            // Force-stops another weapon still busy after the wait, then this one, so the finale
            // starts from idle.
            if (held != null && held != this && held.Busy) held.ForceStop();
            if (Busy) ForceStop();
            // keep the Supreme state alive through the finale itself
            RunSupremeAction(TitanFinale());
            while (SupremeActive && Busy) yield return null;
            if (SupremeActive) { ttPhase = 0; SupLand(); EndSupremeState(); }
        }

        /// <summary>
        /// Each basic swing during the Supreme adds a TitanQuake, but only in phase 0, so no quakes
        /// start once the finale takes over.
        /// </summary>
        protected override void OnBasicStart(int step)
        {
            if (!SupremeActive || ttPhase != 0 || owner == null) return;
            RunSide(TitanQuake(SupDir(), step));
        }

        // Landing tremor for a Titã basic: shockwave, a few bolts and a radial hit
        // where the combo arc lands; the finisher is bigger. SupPower scales the damage.
        System.Collections.IEnumerator TitanQuake(Vector3 dir, int step)
        {
            bool fin = step == 2;
            // Waits 0.32 s for the finisher and 0.2 s for sweeps, just after the Basic wind-ups of
            // 0.30 and 0.18 s.
            yield return W(fin ? .32f : .2f); // roughly when the combo arc lands
            if (owner == null || !owner.IsAlive) yield break;
            float pw = SupPower;
            // Centred 1.9 units along the direction taken when the swing started and dropped to
            // ground height.
            var at = Pos + dir * 1.9f;
            at.y = SupGround(at);
            // Finisher quakes reach 4.4 units, sweeps 3.2; bolts land at random within 0.8 of that
            // radius.
            float rR = fin ? 4.4f : 3.2f;
            Fx.Shockwave(at, rR, TitanBolt, fin ? 1.3f : .9f);
            Fx.Ground(at, rR * .8f, TitanBolt, 1.8f, 1);
            Fx.Burst(at + Vector3.up * .2f, Rock, fin ? 12 : 6, 8f, 0.18f, 0.7f, 22f, 1f);
            // Finishers call four bolts and sweeps two, alternating white and blue.
            int bolts = fin ? 4 : 2;
            for (int e = 0; e < bolts; e++)
            {
                var c = Random.insideUnitCircle * rR * .8f;
                var p = at + new Vector3(c.x, 0f, c.y);
                p.y = SupGround(p);
                Fx.Lightning(p + Vector3.up * 22f + Random.insideUnitSphere * 1.5f, p,
                    e % 2 == 0 ? Color.white : TitanBolt, fin ? .32f : .22f, 10, .25f);
                Fx.Sparks(p + Vector3.up * .2f, Vector3.up, TitanBolt, 6, 10f, 0.8f, 0.25f);
            }
            Fx.GlowAt(at + Vector3.up, TitanBolt, 10f, fin ? 3f : 2f, .25f);
            Fx.Shake(fin ? .5f : .3f, .2f);
            Sfx.Play(Snd.Thunder, fin ? .7f : .45f, Random.Range(1f, 1.3f));
            ArenaBuilder.I?.Ripple(at, rR + 2f, fin ? .5f : .3f);
            // Damage is 15 or 8 times SupPower, e.g. 8 * 1.5 = 12 for a sweep, with knockback 10
            // or 5.
            Combat.Radial(owner, at, rR, Combat.Hit((fin ? 15f : 8f) * pw, fin ? .4f : .2f, TitanBolt, fin ? 4.5f : 1.5f, fin, true), fin ? 10f : 5f);
        }

        // Finale: leap high, hover while the thunder hammer gathers over the landing
        // point, then crash down there — crater, shockwaves, pillars and a ring of bolts.
        System.Collections.IEnumerator TitanFinale()
        {
            // Leaps high, hovers while the hammer gathers in the sky, then crashes down onto a
            // point 4.5 units along the locked aim.
            if (owner == null) yield break;
            SetGrip(Quaternion.identity);
            var dir = LockAim();
            owner.facing = dir;
            // Facing is locked for the whole finale and released only in the cleanup at the end.
            owner.lockFacing = true;
            owner.superArmor = true;
            // At least 3 s of invulnerability, enough to cover the full finale.
            owner.invuln = Mathf.Max(owner.invuln, 3.0f);
            owner.actionMove = 0f;
            float pw = SupPower;
            // The landing spot is fixed here on the ground and never follows the owner, so the
            // crash always hits this point.
            var landing = Pos + dir * 4.5f;
            landing.y = SupGround(landing);
            owner.vy = 24f;
            owner.Pose(new Vector3(-178, 0, 0), new Vector3(-178, 0, 0), new Vector3(-25, 0, 0), 30);
            Sfx.Play(Snd.Dash, 1f, 0.5f); Fx.Burst(Pos, Rock, 14, 8f, 0.2f, 0.6f, 20f, 1f);
            Fx.Shockwave(Pos, 3f, TitanBolt, 0.8f);
            { // rise, then start hovering near the apex
                float ft = 0f;
                // Rises for 0.45 s at speed 24, starting to hover after 0.25 s.
                while (ft < .45f) { ft += Time.deltaTime; if (ft > .25f) { SupHover(9f, .3f); } yield return null; }
            }
            // Each ttPhase change is sent out through SupremeVisParam.
            ttPhase = 1; // ascending
            Sfx.Play(Snd.UltCharge, 1f, 0.7f, 0f); Sfx.Play(Snd.Thunder, 1f, 0.7f, 0f);
            // The gathering point sits 16 units above the landing; the bolts come from about 26
            // units higher.
            var sky = landing + Vector3.up * 16f;
            for (int c = 0; c < 5; c++)
                Fx.Lightning(sky + Vector3.up * 26f + Random.insideUnitSphere * 6f, sky, c % 2 == 0 ? Color.white : TitanBolt, .4f, 10, .5f);
            Fx.GlowAt(sky, TitanBolt, 24f, 4f, .9f);
            Fx.SpeedLines(1.2f, TitanBolt);
            { // the apex hold the crash falls from
                float st = 0f;
                // Holds at the apex for 0.75 s. Extra bolts strike with a chance of deltaTime * 8
                // per frame, about 8 per second whatever the frame rate.
                while (st < .75f)
                {
                    st += Time.deltaTime; SupHover(9f, .3f);
                    if (Random.value < Time.deltaTime * 8f)
                        Fx.Lightning(sky + Vector3.up * 24f + Random.insideUnitSphere * 5f,
                            sky + Random.insideUnitSphere * 2f, TitanBolt, .25f, 8, .2f);
                    yield return null;
                }
            }
            // descent
            ttPhase = 2; // descent imminent
            owner.Pose(new Vector3(-30, 0, 0), new Vector3(-30, 0, 0), new Vector3(40, 0, 0), 90);
            Sfx.Play(Snd.HeavySwing, 1f, 0.5f); Sfx.Play(Snd.Wind, 1f, 0.6f);
            // Hover stops before the fall, then speed -30 and a 0.32 s wait time the crash.
            SupLand();
            owner.vy = -30f;
            yield return W(0.32f);
            // THE SLAM
            Fx.HitStop(0.08f, .04f); Fx.Shake(1.6f, .7f); Fx.Flash(TitanBolt, .5f);
            Sfx.Play(Snd.UltBoom, 1f, 0.7f, 0f); Sfx.Play(Snd.Explosion, 1f, 0.6f, 0f); Sfx.Play(Snd.Thunder, 1f, 0.6f, 0f);
            Sfx.Play(Snd.HeavyHit, 1f, 0.5f);
            // Every crash effect, bolt and the hit centre on the fixed landing point, not on
            // wherever the owner actually ends up.
            Fx.Crater(landing, 5.25f, TitanBolt, 4f);
            Fx.Ground(landing, 7.5f, TitanBolt, 3.5f, 1);
            Fx.Impact(landing, Vector3.up, TitanBolt, 1.6f, 2);
            Fx.Shockwave(landing, 12f, TitanBolt, 2.6f);
            Fx.Shockwave(landing, 7.5f, Color.white, 1.6f);
            Fx.Pillar(landing, TitanBolt, 28f, 4.5f, .80f); // tall finale column
            Fx.Pillar(landing, Color.white, 28f, 1.8f, .60f);
            Fx.Burst(landing + Vector3.up * .5f, Rock, 40, 14f, 0.3f, 1.2f, 22f, 1.6f);
            Fx.Burst(landing + Vector3.up * 1.5f, Color.white, 30, 14f, 0.16f, 0.8f, 2f, 1f, TitanBolt);
            Fx.GlowAt(landing + Vector3.up * 2f, TitanBolt, 26f, 5f, 1f);
            for (int e = 0; e < 10; e++) // bolts around the crater
            {
                float a = e / 10f * Mathf.PI * 2f;
                // Ten bolts at 36° steps, each at a random 0.6–1.0 of 7.5 units from the centre
                // and dropped to the ground.
                var p = landing + new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * 7.5f * Random.Range(.6f, 1f);
                p.y = SupGround(p);
                Fx.Lightning(p + Vector3.up * 22f, p, e % 2 == 0 ? Color.white : TitanBolt, .3f, 9, .35f);
                Fx.Burst(p, Rock, 4, 9f, 0.3f, 0.9f, 22f, 2f);
            }
            ArenaBuilder.I?.Ripple(landing, 12.5f, 1.4f);
            // Damage 60 times SupPower in radius 7.5, knockback 22.
            Combat.Radial(owner, landing, 7.5f, Combat.Hit(60f * pw, 0.8f, TitanBolt, 9f, true, true), 22f);
            yield return W(0.55f);
            // Cleanup: phase reset and state ended before armor and facing are released; TitanLife
            // sees the state gone and skips its own cleanup.
            ttPhase = 0;
            EndSupremeState();
            owner.superArmor = false;
            owner.lockFacing = false;
            owner.Pose(new Vector3(-60, 0, 0), new Vector3(-20, 0, -30), new Vector3(10, 0, 0), 30);
            yield return W(0.30f);
        }
    }
}
