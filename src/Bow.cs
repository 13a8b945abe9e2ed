/*
 * Defines a bow weapon that builds a voxel bow model and scripts each attack as a timed coroutine.
 * BuildModel keeps the string and nocked-arrow transforms, which Draw later moves or shows, while
 * AimPose and Release pose the owner around each shot. Basic, Skill1, Skill2 and Ultimate lock
 * aim, pose, wait through W and then deal damage through Projectile.Spawn, Combat.Line or
 * Combat.Radial. Supreme starts a timed state and hands hovering over to SkyLife, which ends the
 * state. While the state is active, OnBasicStart also launches GiantArrow coroutines that strike
 * an area after a flight delay.
 */
using System.Collections;
using UnityEngine;

namespace SelvaNex
{
    public class Bow : Weapon
    {
        /// <summary>
        /// Only BuildModel assigns these. Draw checks both for null, so drawing before a model
        /// exists leaves them untouched.
        /// </summary>
        Transform stringT, nockArrow;
        /// <summary>
        /// Used as the yaw of the first pose vector and, negated, of the third, in both AimPose and
        /// Release.
        /// </summary>
        const float StanceYaw = 45f; // base aim offset
        /// <summary>
        /// Hover height passed to SupHover every frame during Supreme's opening and throughout
        /// SkyLife.
        /// </summary>
        const float SkyHeight = 3.2f; // altura de voo alvo do Arco

        public override string Name => "Arco";
        public override string Description => "Arqueiro de longa dist\u00e2ncia. Flechas certeiras, chuva de flechas, recuo com flecha perfurante e uma tempestade celestial.";
        public override Color FxColor => new Color(0.55f, 1f, 0.45f);
        public override string[] AbilityNames => new[] { "Flecha Certeira", "Chuva de Flechas", "Recuo Perfurante", "Tempestade Celestial" };
        /// <summary>
        /// Only index 0 reports an area, and 3.4 matches the radius of Skill1's damage; every other
        /// index reports 0.
        /// </summary>
        protected override float OwnArea(int i) => i == 0 ? 3.4f : 0f; // habilidade 1 em área
        /// <summary>
        /// The range is 14 for every index, the same range Skill1 passes to CastTarget.
        /// </summary>
        protected override float OwnAreaRange(int i) => 14f;
        /// <summary>
        /// Matches the 7.2 radius of the Ultimate's repeated Radial hits; the final blast reaches
        /// slightly wider, to 7.5.
        /// </summary>
        public override float UltArea => 7.2f;
        public override float UltAreaRange => 16f;
        /// <summary>
        /// Two entries, one for each of the two regular skills.
        /// </summary>
        public override float[] CooldownMax => new float[] { 6f, 5.5f };
        public override float MoveSpeed => 7f;
        public override float MaxHp => 200f;
        public override float PreferredRange => 8f;

        public override void BuildModel(Transform socket, bool golden)
        {
            this.golden = golden;
            // Grade thresholds from 1 to 4 add detail cumulatively, so a grade 4 bow gets every
            // piece gated at 1, 2, 3 and 4.
            int g = ModelGrade;
            Color wood = golden ? Gold : VoxelFactory.Hex("8a5a32");
            // Golden takes priority, then grade 3 or more, then grade 2; anything lower falls back
            // to the last colour.
            Color trim = golden ? VoxelFactory.Hex("fff1a8") : g >= 3 ? VoxelFactory.Hex("f0cc6a") : g >= 2 ? VoxelFactory.Hex("d9b75a") : VoxelFactory.Hex("cbb894");
            var bow = VoxelFactory.Pivot(socket, Vector3.zero, "Bow");
            // Every cube below is parented under this pivot, so the 1.4 scale applies to the whole
            // model.
            bow.localScale = Vector3.one * 1.4f; // proporção de arma
            VoxelFactory.Cube(bow, new Vector3(0, 0, 0), new Vector3(0.08f, 0.1f, 0.22f), VoxelFactory.Hex("3a2418"), false, false, true);
            // Form 1 replaces the default limbs with LongLimbs. Form 2 keeps the default limbs and
            // adds Wings on top. Any other value draws the default limbs only.
            int form = WeaponDetail.FormOf(variant, 3);
            // The else branch is the whole for loop that follows, so the default limbs are skipped
            // only for form 1.
            if (form == 1) LongLimbs(bow, g, wood, trim);
            else for (int s = -1; s <= 1; s += 2)
            { // default limbs
                // s takes only -1 and +1, which mirrors each cube along z; for example s * 0.28
                // places the two limbs at -0.28 and 0.28.
                VoxelFactory.Cube(bow, new Vector3(0, -0.05f, s * 0.28f), new Vector3(0.07f, 0.07f, 0.36f), wood, false, false, true);
                VoxelFactory.Cube(bow, new Vector3(0, 0.02f, s * 0.54f), new Vector3(0.06f, 0.06f, 0.22f), wood, false, false, true);
                VoxelFactory.Cube(bow, new Vector3(0, 0.08f, s * 0.66f), new Vector3(0.07f, 0.07f, 0.06f), trim, false, false, true);
                VoxelFactory.Cube(bow, new Vector3(0, -0.085f, s * 0.28f), new Vector3(0.05f, 0.012f, 0.32f), Color.Lerp(wood, Color.white, 0.3f), false, false, true); // upper edge — catches the key light
                VoxelFactory.Cube(bow, new Vector3(0, -0.05f, s * 0.13f), new Vector3(0.085f, 0.085f, 0.03f), g >= 2 ? trim : VoxelFactory.Hex("4a3020"), false, false, true); // riser
                VoxelFactory.Cube(bow, new Vector3(0, 0.12f, s * 0.7f), new Vector3(0.05f, 0.05f, 0.05f), Color.Lerp(trim, Color.white, 0.3f), false, false, true); // nock ball
                if (g >= 1) VoxelFactory.Cube(bow, new Vector3(0, 0.035f, s * 0.6f), new Vector3(0.068f, 0.068f, 0.025f), VoxelFactory.Hex("3a2418"), false, false, true); // limb-tip wrap
                if (g >= 3)
                {
                    VoxelFactory.Cube(bow, new Vector3(0, -0.012f, s * 0.3f), new Vector3(0.04f, 0.006f, 0.28f), trim, false, false, true); // gilded highlight rail
                    VoxelFactory.Cube(bow, new Vector3(0, 0.148f, s * 0.72f), new Vector3(0.025f, 0.012f, 0.025f), FxColor, true, false, true); // arrowhead gem
                }
                if (g >= 4) VoxelFactory.Cube(bow, new Vector3(0, -0.092f, s * 0.28f), new Vector3(0.012f, 0.004f, 0.3f), FxColor, true, false, true); // rune inlay
            }
            if (form == 2) Wings(bow, g, wood, trim);
            if (g >= 1) VoxelFactory.Cube(bow, new Vector3(0, 0.06f, 0.1f), new Vector3(0.03f, 0.03f, 0.03f), VoxelFactory.Hex("5a3a24"), false, false, true);
            for (int i = -1; i <= 1; i++) VoxelFactory.Cube(bow, new Vector3(0, 0, i * 0.07f), new Vector3(0.09f, 0.11f, 0.025f), VoxelFactory.Hex("5a3a24"), false, false, true);
            // Kept so Draw can move its local y between 0.1 at rest and 0.32 when drawn.
            stringT = VoxelFactory.Cube(bow, new Vector3(0, 0.1f, 0f), new Vector3(0.015f, 0.015f, 1.3f), new Color(0.95f, 0.95f, 0.9f), true, false, true).transform;
            // The arrow pieces are offsets from this pivot at y 0.2, so the head ends up at 0.2 -
            // 0.6 = -0.4 inside the bow.
            nockArrow = VoxelFactory.Pivot(bow, new Vector3(0, 0.2f, 0), "Nock");
            VoxelFactory.Cube(nockArrow, new Vector3(0, -0.2f, 0), new Vector3(0.03f, 0.75f, 0.03f), VoxelFactory.Hex("c8a070"), false, false, true);
            VoxelFactory.Cube(nockArrow, new Vector3(0, -0.6f, 0), new Vector3(0.06f, 0.1f, 0.06f), FxColor, true, false, true);
            VoxelFactory.Cube(nockArrow, new Vector3(0, 0.15f, 0f), new Vector3(0.08f, 0.08f, 0.02f), Color.white, false, false, true);
            // Stays hidden until Draw(true) shows it during an attack.
            nockArrow.gameObject.SetActive(false);
            if (g >= 2) VoxelFactory.Cube(bow, new Vector3(0, -0.07f, 0f), new Vector3(0.05f, 0.04f, 0.06f), FxColor, true, false, true);
        }

        /// Long-limb replacement for the default limbs.
        void LongLimbs(Transform bow, int g, Color wood, Color trim)
        {
            Color wrap = VoxelFactory.Hex("3a2418");
            // Mirrors the default loop, but the main limb is longer (0.42 against 0.36) and sits
            // higher, with the same grade gates.
            for (int s = -1; s <= 1; s += 2)
            {
                VoxelFactory.Cube(bow, new Vector3(0, -0.03f, s * 0.3f), new Vector3(0.065f, 0.075f, 0.42f), wood, false, false, true);
                VoxelFactory.Cube(bow, new Vector3(0, 0, s * 0.58f), new Vector3(0.055f, 0.06f, 0.17f), wood, false, false, true);
                VoxelFactory.Cube(bow, new Vector3(0, 0.05f, s * 0.655f), new Vector3(0.05f, 0.1f, 0.04f), trim, false, false, true);
                VoxelFactory.Cube(bow, new Vector3(0, -0.071f, s * 0.3f), new Vector3(0.045f, 0.012f, 0.38f), Color.Lerp(wood, Color.white, 0.3f), false, false, true); // upper edge (lit)
                VoxelFactory.Cube(bow, new Vector3(0, -0.03f, s * 0.13f), new Vector3(0.08f, 0.09f, 0.03f), g >= 2 ? trim : VoxelFactory.Hex("4a3020"), false, false, true);
                if (g >= 1) VoxelFactory.Cube(bow, new Vector3(0, 0, s * 0.6f), new Vector3(0.065f, 0.07f, 0.025f), wrap, false, false, true); // thick grip wrap
                if (g >= 3)
                {
                    VoxelFactory.Cube(bow, new Vector3(0, 0.0105f, s * 0.3f), new Vector3(0.035f, 0.006f, 0.36f), trim, false, false, true); // gold spine rail
                    VoxelFactory.Cube(bow, new Vector3(0, 0.106f, s * 0.655f), new Vector3(0.025f, 0.012f, 0.025f), FxColor, true, false, true); // tip gem
                }
                if (g >= 4) VoxelFactory.Cube(bow, new Vector3(0, -0.0695f, s * 0.3f), new Vector3(0.012f, 0.004f, 0.34f), FxColor, true, false, true); // rune inlay
            }
        }

        /// Wing-shaped limbs: sweeping echelons that taper outward.
        void Wings(Transform bow, int g, Color wood, Color trim)
        {
            // Grade 2 or more uses the trim colour; below that it lightens the wood by 35 percent.
            Color feather = g >= 2 ? trim : Color.Lerp(wood, Color.white, 0.35f);
            Color darker = Color.Lerp(feather, Color.black, 0.2f);
            float[] sz = { 0.09f, 0.07f, 0.05f }; // feather lengths, outward -> tip
            for (int s = -1; s <= 1; s += 2)
                for (int i = 0; i < 3; i++)
                {
                    // Feathers step outward from the centre: i = 0, 1, 2 gives |z| = 0.18, 0.29,
                    // 0.40.
                    float z = s * (0.18f + i * 0.11f);
                    // The top edge is y + sz/2 = -0.079 for every feather, so tops line up and
                    // longer feathers hang lower; for sz 0.09, y = -0.085 - 0.045 + 0.006 =
                    // -0.124.
                    float y = -0.085f - sz[i] * 0.5f + 0.006f; // tops molded to a steady bow line
                    // i = 0 and 2 use the feather colour and i = 1 uses the darker one.
                    VoxelFactory.Cube(bow, new Vector3(0, y, z), new Vector3(0.022f, sz[i], 0.1f), (i & 1) == 0 ? feather : darker,
                        false, false, true); // staggered plumes
                    // y - sz/2 + 0.003 puts the rune strip just inside each feather's bottom edge.
                    if (g >= 4) VoxelFactory.Cube(bow, new Vector3(0, y - sz[i] * 0.5f + 0.003f, z), new Vector3(0.024f, 0.008f, 0.08f), FxColor, true, false, true); // rune along each tip
                }
        }

        /// <summary>
        /// Drawn pulls the string to 0.32 and shows the nocked arrow; undrawn resets both.
        /// </summary>
        void Draw(bool on)
        {
            if (stringT != null) stringT.localPosition = new Vector3(0, on ? 0.32f : 0.1f, 0);
            if (nockArrow != null) nockArrow.gameObject.SetActive(on);
        }
        /// <summary>
        /// pull runs from 0 to 1 and raises the second pose vector's y from 50 to 68; speed is
        /// passed straight to owner.Pose.
        /// </summary>
        void AimPose(float pull, float speed = 40f)
        {
            float s = StanceYaw; // aim follows the stance offset
            owner.Pose(new Vector3(-90, s, 0), new Vector3(-96, 50 + 18 * pull, 0), new Vector3(0, -s, 0), speed);
        }
        /// <summary>
        /// Hides the string and arrow first, then snaps to a follow-through pose at speed 70.
        /// </summary>
        void Release()
        {
            Draw(false);
            float s = StanceYaw;
            owner.Pose(new Vector3(-90, s, 0), new Vector3(-100, 30, -30), new Vector3(-4, -s, 0), 70f);
        }
        /// <summary>
        /// side is the horizontal perpendicular to dir, and it becomes zero if dir points straight
        /// up or down. The origin sits 1.32 up, 0.75 forward and 0.2 to the side of Pos.
        /// </summary>
        Vector3 ArrowOrigin(Vector3 dir)
        {
            var side = Vector3.Cross(Vector3.up, dir).normalized;
            return Pos + Vector3.up * 1.32f + dir * 0.75f + side * 0.2f;
        }
        /// <summary>
        /// Velocity is dir * speed. dmg and stun go into H with 0 as the third value. NextStyle is
        /// set immediately before each Spawn call.
        /// </summary>
        void Arrow(Vector3 origin, Vector3 dir, float speed, float dmg, float stun, float kb, float size = 0.22f)
        {
            Projectile.NextStyle = ProjStyle.Arrow;
            Projectile.Spawn(owner, origin, dir * speed, 0.28f, H(dmg, stun, 0f), kb, FxColor, size, 1.1f);
        }

        protected override IEnumerator Basic(int step)
        {
            // Step 2 is the finisher; every other step fires a single arrow.
            Vector3 dir = LockAim();
            owner.actionMove = 0.5f;
            bool fin = step == 2;
            AimPose(0.3f, 50f);
            Draw(true);
            // The wind-up before release totals 0.05 + 0.06 = 0.11 s for normal shots and 0.05 +
            // 0.16 = 0.21 s for the finisher.
            yield return W(0.05f);
            AimPose(1f, fin ? 25f : 40f);
            yield return W(fin ? 0.16f : 0.06f);
            // Computed once, so all three finisher arrows leave from the same point.
            Vector3 o = ArrowOrigin(dir);
            if (fin)
            {
                // s = -1, 0, 1 yaws dir by -9, 0 and 9 degrees, giving an 18 degree fan of three
                // arrows at 6 damage and knockback 6 each.
                for (int s = -1; s <= 1; s++) Arrow(o, Quaternion.Euler(0, s * 9f, 0) * dir, 34f, 6f, 0.2f, 6f);
                Sfx.Play(Snd.BowShot, 0.9f, 0.85f, 0.06f);
            }
            else { Arrow(o, dir, 36f, 7f, 0.12f, 4f); Sfx.Play(Snd.BowShot, 0.8f, 1.05f, 0.06f); }
            Release();
            Fx.Sparks(o, dir, FxColor, 4, 6f, 0.4f, 0.15f);
            Fx.Mote(o, -dir * 2f, Color.white, FxColor, 0.1f, 0.2f, 0);
            // The recovery after release is 0.3 s for the finisher and 0.17 s otherwise.
            yield return W(fin ? 0.3f : 0.17f);
        }

        // Q: CHUVA DE FLECHAS — ocupa a área com uma chuva densa de flechas.
        protected override IEnumerator Skill1()
        {
            Vector3 dir = LockAim();
            owner.actionMove = 0.2f;
            // fp is used either way. When CastTarget returns true, dir is replaced by the owner's
            // facing.
            Vector3 fp; if (CastTarget(14f, 11f, 7.5f, out fp)) dir = owner.facing; // zona de fogo exata ou à frente
            ShotCast(dir, fp, 3.4f, 1.4f, 0.85f);
            owner.Pose(new Vector3(-150, -6, 0), new Vector3(-150, 50, -30), new Vector3(-22, 25, 0), 30f);
            Draw(true);
            yield return W(0.22f);
            // Five motes shoot upward from above the owner to show the volley leaving.
            for (int i = 0; i < 5; i++) Fx.Mote(Pos + Vector3.up * 2f, Vector3.up * 30 + Random.insideUnitSphere * 3f, Color.white, FxColor, 0.12f, 0.3f, 0);
            Sfx.Play(Snd.BowShot, 1f, 0.7f, 0.06f);
            Draw(false);
            owner.Pose(new Vector3(-140, -6, 0), new Vector3(-100, 90, -10), new Vector3(-28, 30, 0), 70f);
            Fx.Ring(fp, 3.2f, FxColor, 30, 0, 0.1f, 0.18f, 0.6f);
            yield return W(0.35f);
            // Four waves 0.16 s apart. A target inside the 3.4 radius for all of them takes 4 + 4
            // + 4 + 7 = 19 damage, and only the last wave passes 3 as H's third value.
            for (int wave = 0; wave < 4; wave++)
            {
                for (int i = 0; i < 9; i++)
                {
                    // Impact effects scatter over a ±3.2 square and are visual only; damage comes
                    // from the circular Radial below.
                    Vector3 at = fp + new Vector3(Random.Range(-3.2f, 3.2f), 0, Random.Range(-3.2f, 3.2f));
                    Fx.Lightning(at + Vector3.up * 9f + Random.insideUnitSphere, at, Color.Lerp(FxColor, Color.white, 0.4f), 0.05f, 2, 0.12f);
                    Fx.Burst(at, FxColor, 3, 4f, 0.08f, 0.25f, 6f, 0.6f);
                }
                Combat.Radial(owner, fp, 3.4f, H(wave == 3 ? 7f : 4f, 0.2f, wave == 3 ? 3f : 0f), 3f);
                Sfx.Play(Snd.Hit, 0.5f, 1.4f, 0.06f);
                yield return W(0.16f);
            }
        }

        // R: FLECHA PERFURANTE (+ recuo). Um tiro pesado que atravessa os inimigos em linha e ainda
        // empurra você para trás — mobilidade + pressão a distância.
        protected override IEnumerator Skill2()
        {
            Vector3 dir = LockAim();
            // Movement is zeroed while the dash sends the owner backward at 11 for 0.2 s, with
            // 0.25 s of invulnerability and an upward vy of 7.
            owner.actionMove = 0;
            owner.invuln = 0.25f;
            owner.vy = 7f;
            owner.Dash(-dir * 11f, 0.2f);
            Fx.Afterimage(owner.model, FxColor, 0.3f);
            Sfx.Play(Snd.Dash, 0.8f, 1.2f, 0.06f);
            owner.Pose(new Vector3(-120, -6, 0), new Vector3(-120, 40, -20), new Vector3(-40, 0, 0), 60f);
            Draw(true);
            yield return W(0.12f);
            AimPose(1f, 60f);
            // No target point is given, and the area and range values are zero, since the shot is
            // a straight line along dir.
            ShotCast(dir, null, 0f, 0f, 0.8f);
            Fx.Burst(Pos + Vector3.up * 1.2f + dir * 0.6f, FxColor, 6, 2f, 0.08f, 0.3f, 14f, 0.6f);
            yield return W(0.12f);
            // Taken after the dash and both waits, so the line starts from where the owner has
            // moved to.
            Vector3 o = Pos + Vector3.up * 1.2f;
            Release();
            // The line is 16 long and 0.9 wide. The returned hit count only decides whether the
            // camera shakes.
            int hits = Combat.Line(owner, o, dir, 16f, 0.9f, H(13f, 0.35f, 2f, true), 14f);
            Color bright = Color.Lerp(FxColor, Color.white, 0.5f);
            // Two overlaid streaks, a bright thin one and a wider coloured one, span the same 0.5
            // to 16 as the damage line.
            Fx.Lightning(o + dir * 0.5f, o + dir * 16f, bright, 0.12f, 3, 0.25f);
            Fx.Lightning(o + dir * 0.5f, o + dir * 16f, FxColor, 0.25f, 3, 0.18f);
            for (int i = 0; i < 12; i++) Fx.Mote(o + dir * Random.Range(1f, 15f), Random.insideUnitSphere * 2f, Color.white, FxColor, 0.1f, 0.4f, 0);
            Sfx.Play(Snd.BowShot, 1f, 0.6f, 0.06f);
            Sfx.Play(Snd.Bolt, 0.6f, 1.3f, 0.06f);
            if (hits > 0) Fx.Shake(0.25f, 0.12f);
            yield return W(0.2f);
        }

        // F: TEMPESTADE CELESTIAL — vôlei massivo de iluminação no alvo.
        protected override IEnumerator Ultimate()
        {
            owner.actionMove = 0;
            Vector3 f = LockAim();
            // Same targeting as Skill1: p is used either way, and f becomes the owner's facing
            // when CastTarget succeeds.
            Vector3 p; if (CastTarget(16f, 14f, 8f, out p)) f = owner.facing;
            ShotCast(f, p, 7.2f, 2.6f, 1.1f); // disparo direto no alvo
            // Launches the owner upward during the 0.4 s draw.
            owner.vy = 12f;
            owner.Pose(new Vector3(-170, -6, 0), new Vector3(-165, 60, -30), new Vector3(-32, 30, 0), 35f);
            Draw(true);
            yield return W(0.4f);
            Draw(false);
            owner.Pose(new Vector3(-170, -6, 0), new Vector3(-120, 100, 0), new Vector3(-36, 35, 0), 70f);
            Sfx.Play(Snd.BowShot, 1f, 0.5f, 0.06f);
            Fx.Pillar(p, FxColor, 18f, 1.4f, 2.2f);
            // Rings at radii 1, 3.5 and 6, with the middle one white.
            for (int g = 0; g < 3; g++) Fx.Ring(p, 1f + g * 2.5f, g == 1 ? Color.white : FxColor, 40, 0, 0.12f, 0.2f, 2f);
            Color gold = new Color(1f, 0.95f, 0.6f);
            // 14 waves 0.11 s apart, about 1.54 s in all. A target inside 7.2 for every wave takes
            // 14 × 3.2 = 44.8 damage before the final blast.
            for (int wave = 0; wave < 14; wave++)
            {
                for (int i = 0; i < 10; i++)
                {
                    Vector3 at = p + new Vector3(Random.Range(-7f, 7f), 0, Random.Range(-7f, 7f));
                    Fx.Lightning(at + Vector3.up * 14f + Random.insideUnitSphere * 2f, at, (i % 2 == 0) ? gold : FxColor, 0.07f, 2, 0.12f);
                    if (i % 3 == 0) Fx.Burst(at, FxColor, 4, 6f, 0.1f, 0.3f, 6f, 0.6f);
                }
                Combat.Radial(owner, p, 7.2f, H(3.2f, 0.15f, 0), 1.5f);
                // Fires on waves 0, 3, 6, 9 and 12, five times in all.
                if (wave % 3 == 0) { Sfx.Play(Snd.Hit, 0.6f, 1.3f, 0.06f); Fx.Shake(0.15f, 0.1f); }
                yield return W(0.11f);
            }
            // The closing blast adds 16 damage, so a target caught by everything takes 44.8 + 16 =
            // 60.8.
            Combat.Radial(owner, p, 7.5f, H(16f, 0.6f, 6f, true), 14f);
            Fx.Burst(p + Vector3.up, gold, 50, 16f, 0.16f, 0.9f, 6f, 0.6f);
            // Three rings grow outward from small radii at increasing speeds.
            for (int g = 0; g < 3; g++) Fx.Ring(p, 0.5f + g * 0.5f, g % 2 == 0 ? FxColor : Color.white, 48, 14f + g * 4f, 0.2f + g * 0.3f, 0.3f, 0.6f);
            Fx.Flash(gold, 0.5f);
            Fx.Shake(0.9f, 0.4f);
            Sfx.Play(Snd.UltBoom, 1f, 1.1f, 0f);
            yield return W(0.3f);
        }

        // ---- SUPREMO: CHUVA CELESTIAL — asas de luz + voo + chuva de flechas gigantes ----
        static readonly Color SkyWing = new Color(0.55f, 1f, 0.6f);
        static readonly Color SkyGold = new Color(1f, 0.95f, 0.6f);
        public override string SupremeName => "Chuva Celestial";
        public override string SupremeDesc => "Asas m\u00e1gicas de luz se abrem nas suas costas e voc\u00ea voa por 10 s, andando livre. Todos os seus ataques disparam flechas m\u00e1gicas gigantes que caem do alto e explodem em \u00e1rea, destruindo tudo.";
        public override float SupremeCdMax => 90f;
        public override float SupremeDuration => 10f;
        /// <summary>
        /// Reports 7 only while the supreme state is active.
        /// </summary>
        public override byte SupremeVis => SupremeActive ? (byte)7 : (byte)0;

        protected override IEnumerator Supreme()
        {
            // Super armour covers only this opening and is cleared at the end. invuln keeps any
            // longer value the owner already has.
            owner.superArmor = true;
            owner.invuln = Mathf.Max(owner.invuln, 0.8f);
            owner.actionMove = 0f;
            owner.vy = 10f;
            owner.Pose(new Vector3(-160, 60, 0), new Vector3(-160, -60, 0), new Vector3(-20, 0, 0), 30f);
            Sfx.Play(Snd.WingOpen, 1f, 1f, 0f); Sfx.Play(Snd.UltCharge, 0.8f, 1.25f, 0f);
            // Starts the timed state that SkyLife's loop and OnBasicStart both check through
            // SupremeActive.
            BeginSupremeState(SupremeDuration);
            Fx.Pillar(Pos, SkyWing, 22f, 1.8f, 0.9f);
            Fx.Pillar(Pos, SkyGold, 22f, 0.7f, 0.7f);
            Fx.Ring(Pos, 0.4f, SkyWing, 56, 14f, 0.15f, 0.3f, 0.6f);
            Fx.Burst(Pos + Vector3.up * 1.4f, Color.white, 30, 9f, 0.12f, 1f, -2f, 1f, SkyWing);
            Fx.GlowAt(Pos + Vector3.up * 2f, SkyWing, 14f, 3f, 0.8f);
            Fx.Banner("CHUVA CELESTIAL", "VOANDO  •  FLECHAS GIGANTES EM \u00c1REA  •  10 s", SkyWing, 1.8f);
            owner.ShowEffect("Chuva Celestial", "voando  •  cada ataque dispara uma flecha m\u00e1gica gigante que explode em \u00e1rea", SkyWing, SupremeDuration);
            // SkyLife starts before the hover loop below, so both call SupHover during the first
            // 0.35 s.
            RunSide(SkyLife());
            // Counts 0.35 s of frame time, hovering once per frame.
            float t = 0f; while (t < 0.35f) { t += Time.deltaTime; SupHover(SkyHeight, 0.3f); yield return null; }
            owner.Pose(new Vector3(-90, -6, 0), new Vector3(-90, 40, -20), new Vector3(-6, 0, 0), 40f);
            owner.superArmor = false;
        }

        /// <summary>
        /// Hovers each frame until the owner dies or is gone, the weapon stops being held, or the
        /// state ends. It then lands and always calls EndSupremeState, even when the owner is null.
        /// </summary>
        IEnumerator SkyLife()
        {
            while (owner != null && owner.IsAlive && Held && SupremeActive)
            {
                SupHover(SkyHeight, 0.3f);
                yield return null;
            }
            SupLand();
            if (owner != null && owner.IsAlive)
            {
                Fx.Burst(Pos + Vector3.up * 1.4f, SkyWing, 24, 5f, 0.12f, 1.2f, -1f, 1f, Color.white);
                Sfx.Play(Snd.WingOpen, 0.7f, 0.8f, 0.06f);
            }
            EndSupremeState();
        }

        // Arco: cada ataque dispara uma flecha mágica gigante que cai do alto e explode em área.
        protected override void OnBasicStart(int step)
        {
            // Adds nothing outside the supreme state or without an owner.
            if (!SupremeActive || owner == null) return;
            Vector3 dir = SupDir();
            // The finisher launches a centre arrow and two side arrows 3.2 either way, staggered
            // at 0.1, 0.18 and 0.26 s.
            if (step == 2) // finalizador: três flechas na linha de mira (meio + varrendo os lados)
            {
                // Unlike ArrowOrigin, side is not normalized here, so the offsets scale with dir's
                // horizontal length.
                Vector3 side = Vector3.Cross(Vector3.up, dir);
                RunSide(GiantArrow(dir, 0f, true, 0.1f));
                RunSide(GiantArrow(dir, -3.2f, false, 0.18f, side));
                RunSide(GiantArrow(dir, 3.2f, false, 0.26f, side));
            }
            else RunSide(GiantArrow(dir, 0f, false, 0.08f));
        }

        IEnumerator GiantArrow(Vector3 dir, float sideOff, bool big, float delay, Vector3 side = default)
        {
            yield return W(delay);
            // Abandons the shot if the owner died or vanished during the delay.
            if (owner == null || !owner.IsAlive) yield break;
            // Sampled before the flight, so damage uses this value even if SupPower changes
            // mid-flight.
            float pw = SupPower;
            Fighter tgt = SupTarget(dir, 24f, 0.45f);
            // Aims at the found target, or at a point 12 ahead if none is found. The side offset
            // and ground height are applied afterward.
            Vector3 at = tgt != null ? tgt.transform.position : Pos + dir * 12f;
            at += side * sideOff;
            at.y = SupGround(at);
            // The origin sits 2.2 up and 0.4 behind the owner, shifted by a fifth of the side
            // offset, so side arrows fan out from near the owner.
            Vector3 o = Pos + Vector3.up * 2.2f - dir * 0.4f + side * sideOff * 0.2f;
            Vector3 dv = at - o; float dist = dv.magnitude;
            // The guard also keeps dv / dist below from dividing by a near-zero length.
            if (dist < 0.5f) yield break;
            float wo = big ? 2.1f : 1.6f;
            Fx.Shot(0, o, dv / dist, dist, SkyWing, wo, 0.5f);
            Fx.Shot(0, o, dv / dist, dist, SkyGold, wo * 0.45f, 0.45f);
            Fx.Burst(o, Color.white, 8, 5f, 0.1f, 0.35f, 0f, 1f, SkyWing);
            Sfx.Play(Snd.BowShot, 0.9f, big ? 0.55f : 0.7f, 0.06f);
            Sfx.Play(Snd.Bolt, 0.5f, 1.2f, 0.06f);
            // Flight time is distance over 72; a 12 m shot takes about 0.17 s.
            yield return W(dist / 72f);
            // Only null is checked here, so an arrow already in flight still lands if the owner
            // object remains.
            if (owner == null) yield break;
            // The big finisher arrow explodes at 4.8 and the others at 3.8, and the effects below
            // scale from r.
            float r = big ? 4.8f : 3.8f;
            Fx.Shockwave(at, r, SkyWing, big ? 1.4f : 1.0f);
            Fx.Pillar(at, SkyWing, big ? 14 : 10, r * 0.45f, 0.5f);
            Fx.Pillar(at, Color.white, big ? 14 : 10, r * 0.15f, 0.4f);
            Fx.Ring(at, 0.3f, SkyGold, 36, r * 3f, 0.2f, 0.25f, 0.45f);
            Fx.Ground(at, r * 0.75f, SkyWing, 1.8f);
            Fx.Burst(at + Vector3.up * 0.6f, SkyGold, big ? 26 : 16, 11f, 0.14f, 0.7f, 6f, 1f, SkyWing);
            Fx.GlowAt(at + Vector3.up, SkyWing, 12f, big ? 3.2f : 2.4f, 0.3f);
            Fx.Shake(big ? 0.5f : 0.3f, 0.2f);
            Sfx.Play(Snd.Explosion, big ? 0.8f : 0.55f, 1.25f, 0.06f);
            // Base damage is 16 for big arrows and 10 for the rest, times pw; with pw 1.5 that
            // gives 24 and 15.
            Combat.Radial(owner, at, r, Combat.Hit((big ? 16f : 10f) * pw, 0.3f, SkyWing, big ? 4f : 2f, big, true), big ? 10f : 6f);
        }
    }
}
