/*
 * Builds the staff's voxel model and runs its attacks as coroutines: a three-step basic combo, a
 * thunder rain, a fireball followed by an ice drop, a three-stage ultimate, three kit overrides
 * picked by name, and a flying supreme. Most ability coroutines pose the owner, fire the opening
 * effects, and hand their longer tail to RunSide. The main coroutine can then end while hits keep
 * landing. The orb pivot created by BuildModel is reused through Tip as the spark origin. The
 * supreme keeps its phase and area centre in fields, so the steering code, the per-frame phase
 * callbacks and SupremeVisParam all read the same state.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Cajado do mago. Faiscas Elementais no basico, Chuva de Trovoes, Furia
    /// Elemental (uma bola de fogo gigante seguida de um bloco de gelo gigante)
    /// e Cataclismo Elemental como ultimate.
    /// </summary>
    public class Staff : Weapon
    {
        /// <summary>
        /// Colours shared by every ability. They are static so that the static GiantBlast can use
        /// Fire and FireHot without an instance.
        /// </summary>
        static readonly Color Fire = new Color(1f, 0.45f, 0.15f);
        static readonly Color Thunder = new Color(0.55f, 0.9f, 1f);
        static readonly Color Ice = new Color(0.8f, 0.95f, 1f);
        static readonly Color FireHot = new Color(1f, 0.83f, 0.48f);
        static readonly Color Earth = new Color(0.78f, 0.58f, 0.35f);
        static readonly Color Wind = new Color(0.72f, 1f, 0.88f);
        /// <summary>
        /// Crystal pivot assigned in BuildModel. While it is null, Tip falls back to a point 1.6
        /// above the owner.
        /// </summary>
        Transform orb;

        public override string Name { get { return "Cajado"; } }

        public override string Description { get { return "Mago elemental. Chuva de trovões em círculo, a Fúria Elemental (bola de fogo gigante seguida de um bloco de gelo gigante) e uma ultimate de nevasca, trovões e chuva de meteoros."; } }

        public override Color FxColor { get { return new Color(0.55f, 0.85f, 1f); } }

        public override string[] AbilityNames { get { return new[] { "Faíscas Elementais", "Chuva de Trovões", "Fúria Elemental", "Cataclismo Elemental" }; } }

        public override float[] CooldownMax { get { return new float[] { 6.5f, 6f }; } }
        public override float MoveSpeed { get { return 6.7f; } }
        public override float MaxHp { get { return 205f; } }
        public override float PreferredRange { get { return 7f; } }

        /// <summary>
        /// Index 1 gives 3.6 and 20, the radius IceDrop hits and the range Skill2 passes to
        /// CastTarget. Any other index gives 4 and 18, ThunderRain's closing radius and Skill1's
        /// range.
        /// </summary>
        protected override float OwnArea(int i) { return i == 1 ? 3.6f : 4f; }
        protected override float OwnAreaRange(int i) { return i == 1 ? 20f : 18f; }
        /// <summary>
        /// 9 and 22 match the frost radius used by Cataclysm and the range the ultimate passes to
        /// CastTarget.
        /// </summary>
        public override float UltArea { get { return 9f; } }
        public override float UltAreaRange { get { return 22f; } }

        /// <summary>
        /// Converts an angle in degrees and a radius s into a point in the socket's XY plane, with
        /// an as the Z height along the staff. For example, P(90, 0.1, 0.2) gives about (0, 0.1,
        /// 0.2).
        /// </summary>
        static Vector3 P(float ang, float s, float an)
        {
            float a = ang * Mathf.Deg2Rad;
            return new Vector3(Mathf.Cos(a) * s, Mathf.Sin(a) * s, an);
        }

        /// <summary>
        /// Constroi o modelo do cajado a partir do transform do osso externo.
        /// </summary>
        public override void BuildModel(Transform socket, bool golden)
        {
            // golden is stored first; then ModelGrade is read once into g. Every optional part
            // below is gated on g, with extras added at grades 1, 2, 3 and 4.
            this.golden = golden;
            int g = ModelGrade;
            Color wood = golden ? Gold : VoxelFactory.Hex("6b4a2f");
            Color woodD = Color.Lerp(wood, Color.black, 0.3f);
            Color woodL = Color.Lerp(wood, Color.white, 0.15f);
            // No lendario o metal vira um ouro mais claro.
            Color metal = g >= 3 ? VoxelFactory.Hex("f0d27a") : VoxelFactory.Hex("d9b75a");
            Color metalD = Color.Lerp(metal, Color.black, 0.25f);
            Color iron = VoxelFactory.Hex("3a2a2a");
            Color ironL = VoxelFactory.Hex("5a4038");
            Color crys = FxColor;
            Color crysL = Color.Lerp(FxColor, Color.white, 0.5f);
            // Shaft thickness rises from 0.075 to 0.082 at grade 3. Grip bands and rings add a
            // small margin to h, so they sit just outside the shaft at either thickness.
            float h = g >= 3 ? 0.082f : 0.075f;
            // The shaft is 1.64 long and centred at z 0.32, so it spans -0.5 to 1.14. The pommel
            // sits at the lower end and the Head pivot at the upper end.
            VoxelFactory.Cube(socket, new Vector3(0, 0, 0.32f), new Vector3(h, h, 1.64f), wood); // vara
            VoxelFactory.Cube(socket, new Vector3(0, 0, -0.5f), new Vector3(0.1f, 0.1f, 0.08f), metal); // botao
            // From grade 2, a small cube turned 45 degrees about Z is added just under the pommel.
            if (g >= 2) { VoxelFactory.Cube(socket, new Vector3(0, 0, -0.565f), new Vector3(0.06f, 0.06f, 0.06f), metalD, false, false, true).transform.localRotation = Quaternion.Euler(0, 0, 45); }
            // Empunhadura de ferro; nos modelos de cima, espirais, aneis de ouro e runas na vara.
            if (g == 0) { VoxelFactory.Cube(socket, new Vector3(0, 0, -0.1f), new Vector3(h + 0.012f, h + 0.012f, 0.16f), iron); }
            else
            {
                // Above grade 0, the single grip block is replaced by three bands at z -0.2, -0.11
                // and -0.02, alternating dark and light iron by the low bit of r.
                for (int r = 0; r < 3; r++)
                {
                    VoxelFactory.Cube(socket, new Vector3(0, 0, -0.2f + r * 0.09f), new Vector3(h + 0.014f, h + 0.014f, 0.05f), (r & 1) == 0 ? iron : ironL);
                }
            }
            if (g == 0) { VoxelFactory.Cube(socket, new Vector3(0, 0, 0.55f), new Vector3(h + 0.012f, h + 0.012f, 0.03f), woodD); }
            // Grade 1 adds one helix around the upper shaft, in metal from grade 2 and in dark
            // wood below that. Grade 3 adds a second, thinner dark-wood helix with the same
            // settings plus a Mathf.PI argument.
            if (g >= 1) { WeaponCraft.Helix(socket, new Vector3(0, 0, 0.42f), 0.7f, 0.052f, 0.052f, 2f, 8, 0.026f, g >= 2 ? metal : woodD); }
            if (g >= 3) { WeaponCraft.Helix(socket, new Vector3(0, 0, 0.42f), 0.7f, 0.052f, 0.052f, 2f, 8, 0.022f, woodD, Mathf.PI); }
            if (g >= 2)
            {
                VoxelFactory.Cube(socket, new Vector3(0, 0, 0.4f), new Vector3(h + 0.03f, h + 0.03f, 0.035f), metal);
                VoxelFactory.Cube(socket, new Vector3(0, 0, 1.1f), new Vector3(h + 0.03f, h + 0.03f, 0.035f), metalD);
            }
            // Grade 3 strips: three per side at z 0.02, 0.14 and 0.26, with the middle one longer.
            // s mirrors them across X to just outside the shaft surface.
            if (g >= 3)
            {
                foreach (float s in new[] { -1f, 1f })
                {
                    for (int w = 0; w < 3; w++)
                    {
                        VoxelFactory.Cube(socket, new Vector3(s * (h * 0.5f + 0.002f), 0, 0.02f + w * 0.12f), new Vector3(0.006f, 0.014f, w == 1 ? 0.07f : 0.04f), crysL, true);
                    }
                }
            }
            // Everything from here on hangs under the Head pivot at the top of the shaft.
            // Head-relative offsets therefore stay valid if the shaft length changes.
            Transform head = VoxelFactory.Pivot(socket, new Vector3(0, 0, 1.14f), "Head");
            VoxelFactory.Cube(head, new Vector3(0, 0, 0.02f), new Vector3(0.13f, 0.13f, 0.07f), metal);
            if (g >= 2) { VoxelFactory.Cube(head, new Vector3(0, 0, 0.075f), new Vector3(0.1f, 0.1f, 0.04f), metalD); }
            // n stays a float so the angle division below is done in floating point: 3 braids at
            // grade 0, 4 above. spin is the twist in degrees between successive braid points, 22
            // at grade 0 and 40 above.
            float n = g == 0 ? 3f : 4f;
            float spin = g >= 1 ? 40f : 22f;
            // FormOf(variant, 5) picks the head shape. 0 keeps the twisted braids built here; any
            // other value builds its head in StaffHead instead.
            int frm = WeaponDetail.FormOf(variant, 5);
            if (frm != 0) { StaffHead(head, frm, g, woodD, metal, metalD, crysL); }
            else
            {
                for (int k = 0; k < n; k++)
                {
                    // For 4 braids with spin 40, braid 0 runs through angles 45, 85, 125 and 149
                    // degrees. Its radius goes 0.05, 0.135, 0.12, 0.055 while it climbs from z
                    // 0.05 to 0.48, so each braid bulges out and closes back over the orb.
                    float a = k * 360f / n + 45f;
                    Vector3 pa = P(a, 0.05f, 0.05f);
                    Vector3 pb = P(a + spin, 0.135f, 0.2f);
                    Vector3 pc = P(a + spin * 2f, 0.12f, 0.36f);
                    Vector3 pd = P(a + spin * 2.6f, 0.055f, 0.48f);
                    // Braids alternate light and dark wood by k's low bit, with the middle segment
                    // always in the lighter tone.
                    Color band = (k & 1) == 0 ? wood : woodD;
                    WeaponCraft.Seg(head, pa, pb, 0.04f, band);
                    WeaponCraft.Seg(head, pb, pc, 0.036f, woodL);
                    WeaponCraft.Seg(head, pc, pd, 0.03f, g >= 3 ? metal : band);
                    // At grade 3 the last segment turns metal, and one more segment continues the
                    // twist to 3.2 times spin at z 0.55.
                    if (g >= 3) { WeaponCraft.Seg(head, pd, P(a + spin * 3.2f, 0.09f, 0.55f), 0.022f, metal); }
                }
            }
            // One scale for every orb part: 0.9 at grade 0, 1 at grades 1 and 2, and 1.25 from
            // grade 3. Offsets are multiplied by po as well, so the parts keep their spacing when
            // scaled.
            float po = g == 0 ? 0.9f : g >= 3 ? 1.25f : 1f;
            // The orb sits at z 0.27 in the head, the same point as the cast ring. Its world
            // position is what Tip returns.
            orb = VoxelFactory.Pivot(head, new Vector3(0, 0, 0.27f), "Orb");
            VoxelFactory.Cube(orb, Vector3.zero, new Vector3(0.11f, 0.11f, 0.2f) * po, crys, true).transform.localRotation = Quaternion.Euler(0, 0, 45);
            VoxelFactory.Cube(orb, new Vector3(0, 0, 0.13f * po), new Vector3(0.065f, 0.065f, 0.08f) * po, crysL, true).transform.localRotation = Quaternion.Euler(0, 0, 45);
            VoxelFactory.Cube(orb, new Vector3(0, 0, -0.12f * po), new Vector3(0.06f, 0.06f, 0.06f) * po, crys, true).transform.localRotation = Quaternion.Euler(0, 0, 45);
            VoxelFactory.Cube(orb, Vector3.zero, new Vector3(0.035f, 0.035f, 0.2f) * po, Color.white, true);
            // From grade 2, two extra shards flank the orb at x ±0.06, each tilted 28 degrees
            // outward about Y by the sign s.
            if (g >= 2)
            {
                foreach (float s in new[] { -1f, 1f })
                {
                    VoxelFactory.Cube(orb, new Vector3(s * 0.06f * po, 0, -0.04f * po), new Vector3(0.035f, 0.035f, 0.1f) * po, crysL, true).transform.localRotation = Quaternion.Euler(0, s * 28f, 45);
                }
            }
            // Grade 4 adds three white shards 120 degrees apart on a 0.05 circle, raised 0.12.
            // Each shard is tilted by the sine and cosine of its angle, so it leans away from the
            // centre.
            if (g >= 4)
            {
                for (int j = 0; j < 3; j++)
                {
                    float a = j * 120f * Mathf.Deg2Rad;
                    VoxelFactory.Cube(orb, new Vector3(Mathf.Cos(a), Mathf.Sin(a), 0) * 0.05f * po + new Vector3(0, 0, 0.12f * po), new Vector3(0.025f, 0.025f, 0.07f) * po, Color.white, true).transform.localRotation = Quaternion.Euler(-Mathf.Sin(a) * 25, Mathf.Cos(a) * 25, 45);
                }
            }
            // The spinner goes on the orb pivot, so every crystal part turns together: 40 per
            // second about Z, and 55 from grade 3.
            orb.gameObject.AddComponent<Spinner>().speed = new Vector3(0, 0, g >= 3 ? 55f : 40f);
            // Anel em volta do cristal.
            Transform castRing = VoxelFactory.Pivot(head, new Vector3(0, 0, 0.27f), "CastRing");
            // A 6-segment ring at grade 0 and 8 segments above. Grade 3 adds an inner 4-segment
            // white ring of radius 0.14 with a 45-degree argument.
            WeaponCraft.RingXY(castRing, Vector3.zero, 0.2f, g == 0 ? 6 : 8, 0.012f, crysL, true);
            if (g >= 3) { WeaponCraft.RingXY(castRing, Vector3.zero, 0.14f, 4, 0.01f, Color.white, true, 45f * Mathf.Deg2Rad); }
            // The StaffCrystal is handed the orb, head and ring transforms plus the crystal
            // colour. breathe is 0.05 from grade 3 and 0 below.
            var cr = orb.gameObject.AddComponent<StaffCrystal>(); cr.crystal = orb; cr.head = head; cr.ring = castRing; cr.color = crys; cr.power = 1f; cr.breathe = g >= 3 ? 0.05f : 0f;
        }

        /// <summary>
        /// Form 1 builds four metal claws at 45, 135, 225 and 315 degrees. Each claw is a
        /// three-segment curve that bulges out to radius 0.125 and closes to 0.062 at z 0.46. From
        /// grade 2 a crystal cube sits at each claw's outer bend. Any other form builds a frame
        /// pivot at the orb height, turned 90 degrees about X out of the head's XY plane, plus two
        /// short wooden braces.
        /// </summary>
        void StaffHead(Transform head, int form, int g, Color woodD, Color metal, Color metalD, Color crysL)
        {
            if (form == 1)
            {
                WeaponCraft.RingXY(head, new Vector3(0, 0, 0.062f), 0.075f, 8, 0.024f, metalD);
                for (int i = 0; i < 4; i++)
                {
                    float ang = (i * 90f + 45f) * Mathf.Deg2Rad;
                    Vector3 radial = new Vector3(Mathf.Cos(ang), Mathf.Sin(ang), 0);
                    Vector3 a = radial * 0.06f + new Vector3(0, 0, 0.06f), b = radial * 0.125f + new Vector3(0, 0, 0.20f);
                    Vector3 c = radial * 0.118f + new Vector3(0, 0, 0.35f), d = radial * 0.062f + new Vector3(0, 0, 0.46f);
                    WeaponCraft.Seg(head, a, b, 0.036f, metal);
                    WeaponCraft.Seg(head, b, c, 0.030f, metalD);
                    WeaponCraft.Seg(head, c, d, 0.024f, metal);
                    if (g >= 2) { VoxelFactory.Cube(head, b, Vector3.one * 0.034f, crysL, true); }
                }
                // The early return keeps form 1 from also getting the frame parts below.
                return;
            }
            VoxelFactory.Cube(head, new Vector3(0, 0, 0.085f), new Vector3(0.07f, 0.07f, 0.07f), metalD);
            Transform ring = VoxelFactory.Pivot(head, new Vector3(0, 0, 0.27f), "Aro");
            ring.localRotation = Quaternion.Euler(90, 0, 0);
            WeaponCraft.RingXY(ring, Vector3.zero, 0.19f, 12, 0.032f, metal);
            if (g >= 3) { WeaponCraft.RingXY(ring, Vector3.zero, 0.165f, 12, 0.012f, crysL, true, 15f * Mathf.Deg2Rad); }
            if (g >= 2)
            {
                // Four spikes point outward from radius 0.2 to 0.26 at 45, 135, 0 and 180 degrees.
                // The two on the 0/180 axis use the darker metal.
                foreach (float ang in new[] { 45f, 135f, 0f, 180f })
                {
                    float a = ang * Mathf.Deg2Rad;
                    Vector3 d = new Vector3(Mathf.Cos(a), Mathf.Sin(a), 0);
                    WeaponCraft.Seg(ring, d * 0.2f, d * 0.26f, 0.022f, ang == 0 || ang == 180 ? metalD : metal);
                }
            }
            foreach (float s in new[] { -1f, 1f }) { WeaponCraft.Seg(head, new Vector3(0, 0, 0.1f), new Vector3(s * 0.11f, 0, 0.13f), 0.026f, woodD); }
        }

        /// <summary>
        /// Used as the origin of the basic attack's sparks. It follows the spinning orb once the
        /// model exists.
        /// </summary>
        Vector3 Tip { get { return orb != null ? orb.position : Pos + Vector3.up * 1.6f; } }

        public override int CastStyle { get { return 1; } }

        public override bool StancePose(bool combat, float t, out Vector3 armR, out Vector3 armL, out Vector3 torso)
        {
            if (!combat) { armR = armL = torso = Vector3.zero; return false; }
            // Out of combat, all three offsets are zero and false is returned. In combat, the call
            // defers to ClassStance with 5 and true.
            return ClassStance(5, true, t, out armR, out armL, out torso);
        }

        public override float StanceLegSpread(bool combat) { return combat ? 10f : 0f; }

        // Gesto de conjurar do cajado, com o circulo magico na frente.
        void CastFrontPose(Vector3 dir, float size, float dur)
        {
            // Poses with the shared staff cast angles, then places a type-0 magic circle at
            // CastFront(dir). Size and duration pass straight through: Skill1 uses 0.9 and 0.9,
            // the ultimate uses 1.2 and 1.4.
            owner.Pose(StaffCastArmR, StaffCastArmL, StaffCastTorso, 45f);
            Fx.Magic(0, CastFront(dir), dir, size, dur);
        }

        protected override IEnumerator Basic(int step)
        {
            // dir is read once, before the first yield, and every shot in this step uses it.
            Vector3 dir = LockAim();
            owner.actionMove = 0.55f;
            // step selects the element: 0 is fire, 1 is ice, and 2 is thunder and also the
            // finisher. The finisher pulses at full power, throws 6 sparks instead of 4, and waits
            // 0.3 instead of 0.18 at the end.
            bool fin = step == 2;
            Color c = step == 0 ? Fire : step == 1 ? Ice : Thunder;
            owner.Pose(new Vector3(-135f, 0, 0), new Vector3(-40f, 20, -20f), new Vector3(-9f, 15f, 0), 40f);
            yield return W(0.08f);
            owner.Pose(new Vector3(-74f, 0, 0), new Vector3(-30f, 20, -20f), new Vector3(12f, 15f, 0), 70f);
            StaffCrystal.PulseOn(owner, fin ? 1f : 0.75f);
            Fx.Sparks(Tip, dir, Color.Lerp(c, Color.white, 0.4f), fin ? 6 : 4, 6f, 0.5f, 0.16f);
            // Shots start 1.3 above and 0.8 ahead of the owner, not at Tip. Tip is only used for
            // the sparks.
            Vector3 o = Pos + Vector3.up * 1.3f + dir * 0.8f;
            if (fin)
            {
                // Three bolts at speed 22, each rotated about world up by -12, 0 and +12 degrees
                // from dir. They deal less damage each than the single speed-25 shot of steps 0
                // and 1.
                for (int i = -1; i <= 1; i++) { Projectile.Spawn(owner, o, Quaternion.Euler(0, i * 12f, 0) * dir * 22f, 0.3f, H(5f, 0.15f), 5f, c, 0.3f); }
                Sfx.Play(Snd.Bolt, 0.7f, 1f, 0.06f);
            }
            else
            {
                Projectile.Spawn(owner, o, dir * 25f, 0.3f, H(6.5f, 0.15f), 4f, c, 0.3f);
                // Step 0 plays the fireball sound; step 1 and the finisher play the bolt sound.
                if (step == 0) { Sfx.Play(Snd.Fireball, 0.8f, 1f, 0.06f); }
                else { Sfx.Play(Snd.Bolt, 0.7f, 1f, 0.06f); }
            }
            Fx.Burst(o, c, 6, 4f, 0.08f, 0.25f, 14f, 0.6f);
            yield return W(fin ? 0.3f : 0.18f);
        }

        protected override IEnumerator Skill1()
        {
            Vector3 dir = LockAim();
            owner.actionMove = 0.2f;
            Vector3 point;
            // When CastTarget succeeds, dir switches to owner.facing. Otherwise dir stays the
            // locked aim, and point keeps whatever CastTarget wrote to its out parameter.
            if (CastTarget(18f, 14f, 7f, out point))
            {
                dir = owner.facing;
            }
            CastFrontPose(dir, 0.9f, 0.9f);
            Vector3 o = CastFront(dir);
            StaffCrystal.PulseOn(owner, 1f);
            Fx.Magic(1, point, dir, 4f, 1.45f);
            // Relampago de abertura subindo do circulo, a frente.
            Fx.Lightning(o, o + Vector3.up * 8f, Thunder, 0.08f, 6, 0.3f);
            Sfx.Play(Snd.UltCharge, 0.4f, 1.6f, 0.06f);
            yield return W(0.3f);
            // The rain runs beside the skill, so this coroutine ends 0.08 later while the seven
            // strikes are still landing.
            RunSide(ThunderRain(point));
            yield return W(0.08f);
        }

        protected override IEnumerator KitOverride(KitSkill k)
        {
            // Kits are matched by exact name. A null kit or any other name returns null.
            if (k == null) { return null; }
            if (k.name == "Tremor") { return Tremor(k); }
            if (k.name == "Erupção") { return Eruption(k); }
            if (k.name == "Campo Congelante") { return FrostField(k); }
            return null;
        }

        // Tremor, o chao treme, fere e desacelera quem esta na area, com um golpe forte no fim.
        IEnumerator Tremor(KitSkill k)
        {
            // A kit colour overrides the default earth colour when set.
            Color c = k.color ?? Earth;
            owner.actionMove = 0.2f;
            Vector3 point = KitCast(k, c, 7f, 0.5f);
            yield return W(0.3f);
            // dur is k.count clamped to at least 1. For count 3 the field lasts 3 seconds, and
            // TremorLoop makes 6 ticks.
            float dur = Mathf.Max(1, k.count);
            Fx.Spell(3, point, k.size * owner.skillArea, dur, c);
            Sfx.Play(Snd.WallSlam, 0.9f, 0.55f);
            Sfx.Play(Snd.Explosion, 0.4f, 0.5f);
            RunSide(TremorLoop(point, k, dur));
            yield return W(0.1f);
        }

        IEnumerator TremorLoop(Vector3 p, KitSkill k, float dur)
        {
            var hit = H(k.dmg, 0.08f);
            // One tick per half second of dur, at least one. The loop also stops as soon as owner
            // is null.
            int ticks = Mathf.Max(1, Mathf.RoundToInt(dur / 0.5f));
            for (int i = 0; i < ticks && owner != null; i++)
            {
                Combat.Radial(owner, p, k.size, hit, 0f);
                // The slow only runs when val is positive. Its reach is k.size plus each enemy's
                // bodyRadius.
                if (k.val > 0f)
                {
                    foreach (Fighter e in Combat.Enemies(owner))
                    {
                        // Remote players and remote mobs are skipped, so only local fighters get
                        // the Move buff here.
                        if (e.remotePlayer || e.remoteMob) { continue; }
                        if ((Combat.Flat(e.transform.position - p)).magnitude > k.size + e.bodyRadius) { continue; }
                        e.Buff(Fighter.BuffStat.Move, -k.val, 1f);
                    }
                }
                // Only odd ticks play the rumble, so it sounds every second tick with a random
                // pitch.
                if (i % 2 == 1) { Sfx.Play(Snd.WallSlam, 0.45f, Random.Range(0.5f, 0.7f), 0.06f); }
                yield return W(0.5f);
            }
            // If the owner disappears mid-field, the final blow is skipped.
            if (owner == null) { yield break; }
            // The final blow reaches 0.4 beyond the field and deals 2.2 times the tick damage; dmg
            // 10 becomes 22.
            Combat.Radial(owner, p, k.size + 0.4f, H(k.dmg * 2.2f, 0.5f, 5f, true), 9f);
            Sfx.Play(Snd.Explosion, 0.8f, 0.55f, 0.06f);
        }

        // Campo Congelante, um circulo de gelo que fere e desacelera quem fica la dentro.
        IEnumerator FrostField(KitSkill k)
        {
            Color c = k.color ?? Ice;
            owner.actionMove = 0.2f;
            // The last KitCast argument here is the field duration, count clamped to at least 1,
            // where Tremor passes 0.5.
            Vector3 point = KitCast(k, c, 5.5f, Mathf.Max(1, k.count));
            yield return W(0.25f);
            float dur = Mathf.Max(1, k.count);
            Fx.Spell(6, point, k.size * owner.skillArea, dur, c);
            Sfx.Play(Snd.Freeze, 0.8f, 1f, 0.06f);
            Sfx.Play(Snd.Wind, 0.5f, 0.7f, 0.06f);
            RunSide(FrostLoop(point, k, dur));
            yield return W(0.1f);
        }

        IEnumerator FrostLoop(Vector3 p, KitSkill k, float dur)
        {
            var hit = H(k.dmg, 0.05f);
            // Same tick count rule as TremorLoop: count 2 gives dur 2 and 4 ticks.
            int ticks = Mathf.Max(1, Mathf.RoundToInt(dur / 0.5f));
            for (int i = 0; i < ticks && owner != null; i++)
            {
                Combat.Radial(owner, p, k.size, hit, 0f);
                foreach (Fighter e in Combat.Enemies(owner))
                {
                    if (e.remotePlayer || e.remoteMob) { continue; }
                    // The slow always applies -k.val here. Its reach scales k.size by
                    // owner.skillArea, the same size given to Fx.Spell in FrostField.
                    if ((Combat.Flat(e.transform.position - p)).magnitude > k.size * owner.skillArea + e.bodyRadius) { continue; }
                    e.Buff(Fighter.BuffStat.Move, -k.val, 1f);
                }
                yield return W(0.5f);
            }
            if (owner == null) { yield break; }
            // The shatter sound marks the field's end, and only plays when the owner still exists.
            Sfx.Play(Snd.Shatter, 0.7f, 1.15f, 0.06f);
        }

        // Erupcao, um circulo marca o ponto e, depois de uma pausa, o chao explode em fogo
        // e o fogo segura mais um pouco.
        IEnumerator Eruption(KitSkill k)
        {
            Color c = k.color ?? Fire;
            owner.actionMove = 0.2f;
            // actionMove is 0.2 during the 0.3 wind-up and returns to 1 afterwards. The damage
            // lands in EruptionHit, not here.
            Vector3 point = KitCast(k, c, 7f, 1f);
            Sfx.Play(Snd.UltCharge, 0.45f, 1.1f, 0.06f);
            yield return W(0.3f);
            owner.actionMove = 1f;
            Fx.Spell(2, point, k.size * owner.skillArea, 0.6f, c);
            Sfx.Play(Snd.WallSlam, 0.5f, 0.6f, 0.06f);
            RunSide(EruptionHit(point, k, 0.6f));
            yield return W(0.1f);
        }

        IEnumerator EruptionHit(Vector3 p, KitSkill k, float rumble)
        {
            // Timeline: 0.6 of rumble, then burns on enemies within k.size plus body radius, then
            // the main blast. Four lingering ticks follow, 0.5 apart, at 70% of the radius and 8%
            // of the damage, the last one 2 seconds after the blast.
            yield return W(rumble);
            if (owner == null) { yield break; }
            // Iterates a copy of Combat.Enemies rather than the live sequence while Burn is
            // called.
            foreach (Fighter e in new List<Fighter>(Combat.Enemies(owner)))
            {
                if ((Combat.Flat(e.transform.position - p)).magnitude < k.size + e.bodyRadius) { e.Burn(3f, 4f, owner); }
            }
            Combat.Radial(owner, p, k.size, H(k.dmg, 0.6f, 7f, true), 14f);
            Sfx.Play(Snd.Explosion, 1f, 0.7f, 0.06f);
            Sfx.Play(Snd.Fireball, 0.9f, 0.6f, 0.06f);
            int ticks = 4;
            for (int i = 0; i < ticks && owner != null; i++)
            {
                yield return W(0.5f);
                Combat.Radial(owner, p, k.size * 0.7f, H(k.dmg * 0.08f, 0.05f), 0f);
            }
        }

        /// <summary>
        /// Seven strikes 0.11 apart. Each lands at a random offset of up to 3.4 on X and on Z, a
        /// square rather than a circle, with a 1.8 hit radius. A radius-4 closing strike then hits
        /// point itself.
        /// </summary>
        IEnumerator ThunderRain(Vector3 point)
        {
            for (int i = 0; i < 7; i++)
            {
                Vector3 p = point + new Vector3(Random.Range(-3.4f, 3.4f), 0, Random.Range(-3.4f, 3.4f));
                Fx.Lightning(p + Vector3.up * 16f, p, i % 2 == 0 ? Thunder : Color.white, 0.18f, 10, 0.25f);
                Fx.Ring(p, 0.2f, Thunder, 14, 6f, 0.1f, 0.12f, 0.25f);
                Fx.Burst(p, Thunder, 6, 6f, 0.1f, 0.3f, 6f, 0.6f);
                Combat.Radial(owner, p, 1.8f, H(6f, 0.3f, 2f), 4f);
                Sfx.Play(Snd.Thunder, 0.45f, Random.Range(1.1f, 1.4f), 0.06f);
                // Even strikes also shake, so 4 of the 7 shake.
                if (i % 2 == 0) { Fx.Shake(0.15f, 0.08f); }
                yield return W(0.11f);
            }
            // O raio de fechamento rasga a area.
            Fx.Lightning(point + Vector3.up * 20f, point, Color.white, 0.4f, 12, 0.35f);
            Combat.Radial(owner, point, 4f, H(9f, 0.4f, 4f, true), 9f);
            Fx.Flash(Thunder, 0.2f);
            Sfx.Play(Snd.Thunder, 0.8f, 0.9f, 0.06f);
        }

        protected override IEnumerator Skill2()
        {
            Vector3 dir = LockAim();
            Vector3 aimPt;
            // aimed decides both how the fireball travels and where IceDrop lands. Its second
            // argument is 0 here, unlike Skill1's 14.
            bool aimed = CastTarget(20f, 0f, 8f, out aimPt);
            if (aimed) { dir = owner.facing; }
            owner.actionMove = 0.25f;
            owner.Pose(new Vector3(-100f, 0, 0), new Vector3(-100f, 25f, 0), new Vector3(5f, 10f, 0), 40f);
            // The fireball starts 1.6 up and 1.5 ahead along dir.
            Vector3 origin = Pos + Vector3.up * 1.6f + dir * 1.5f;
            StaffCrystal.PulseOn(owner, 1f);
            Fx.Magic(0, origin, dir, 1.35f, 0.75f, MagicFx.FireRed);
            for (int i = 0; i < 8; i++)
            {
                // Eight motes start at random points within 1.2 of origin. Each moves back toward
                // origin at three times its offset.
                Vector3 p = origin + Random.insideUnitSphere * 1.2f;
                Fx.Mote(p, (origin - p) * 3f, FireHot, Fire, 0.12f, 0.33f);
            }
            Sfx.Play(Snd.UltCharge, 0.45f, 1.3f, 0.06f);
            yield return W(0.32f);
            // hit is the blast's HitInfo, built now and captured by the onExplode lambda below.
            // The H(7f, 0.3f) given to the projectile is a separate, smaller hit.
            var hit = H(13f, 0.4f, 4f, true);
            Projectile.NextStyle = ProjStyle.Fire;
            float arcTime = 0f;
            Projectile ball;
            if (aimed)
            {
                Vector3 at = aimPt + Vector3.up * 0.4f;
                // Flight time is distance over 20, clamped to 0.5–0.95. A target 8 away gives 0.4,
                // raised to 0.5; one 16 away gives 0.8.
                float t = Mathf.Clamp(Vector3.Distance(origin, at) / 20f, 0.50f, 0.95f);
                arcTime = t;
                ball = Projectile.SpawnArc(owner, origin, at, t, H(7f, 0.3f), 7f, Fire, 1.25f);
            }
            else
            {
                const float armT = 1f;
                // Unaimed, the ball flies straight at speed 15 with armT 1.
                ball = Projectile.Spawn(owner, origin, dir * 15f, armT,
                    H(7f, 0.3f), 7f, Fire, 1.15f, 1.35f);
            }
            // owner is copied into me for the lambda. If me is null when the ball explodes, the
            // giant blast is skipped.
            Fighter me = owner;
            ball.onExplode = at =>
            {
                if (me == null) { return; }
                SupportFx.Recorded(() => GiantBlast(me, at, 4.2f, hit));
            };
            Fx.Burst(origin, FireHot, 14, 6f, 0.14f, 0.35f, 0f, 0.6f);
            Fx.Shake(0.2f, 0.1f);
            Sfx.Play(Snd.Bolt, 1f, 0.45f, 0.06f);
            owner.Pose(new Vector3(-75f, 0, 0), new Vector3(-70f, 25f, 0), new Vector3(10f, 10f, 0), 60f);
            // The ice waits longer for slow arcs: arcTime 0.8 adds 0.35. Unaimed arcTime stays 0,
            // so nothing is added.
            RunSide(IceDrop(aimed, aimPt, dir, Mathf.Max(0f, arcTime - 0.45f)));
            yield return W(0.15f);
        }

        IEnumerator IceDrop(bool aimed, Vector3 aimPt, Vector3 dir, float extraWait = 0f)
        {
            // The ice area appears 0.3 plus extraWait after the cast and hits 0.7 after that. With
            // an arc time of 0.8 the ice lands about 1.35 after the cast.
            yield return W(0.3f + extraWait);
            Vector3 icePt;
            if (aimed) { icePt = aimPt; }
            else
            {
                // Unaimed, the ice targets the nearest enemy within 13 or, failing that, a point 8
                // ahead along dir, clamped by ClampToArena with 0.5.
                Fighter near = Combat.NearestEnemy(owner, 13f);
                icePt = Combat.ClampToArena(Pos, near != null ? near.transform.position : Pos + dir * 8f, 0.5f);
                if (GameBounds.GroundAt != null)
                {
                    float gy = GameBounds.GroundAt(icePt.x, icePt.z);
                    // The height snaps to the ground only within 2.5, so a very different ground
                    // height (another level) is ignored.
                    if (Mathf.Abs(gy - icePt.y) < 2.5f) { icePt.y = gy; }
                }
            }
            Fx.Magic(3, icePt, dir, 3.6f, 0.7f, MagicFx.Arcane);
            Sfx.Play(Snd.Wind, 0.7f, 0.6f, 0.06f);
            yield return W(0.7f);
            foreach (Fighter e in new List<Fighter>(Combat.Enemies(owner)))
            {
                // Enemies within 3.6 plus body radius are frozen for 1.4 before the radial hit of
                // the same radius lands.
                if ((Combat.Flat(e.transform.position - icePt)).magnitude < 3.6f + e.bodyRadius) { e.Freeze(1.4f); }
            }
            Combat.Radial(owner, icePt, 3.6f, H(12f, 0.5f, 5f, true), 9f);
            Fx.Ground(icePt, 3.6f * 0.8f, Ice, 2.4f, 2);
            Fx.Shake(0.6f, 0.25f);
            Sfx.Play(Snd.IceBig, 1f, 1f, 0.06f);
            Sfx.Play(Snd.Explosion, 0.35f, 0.75f, 0.06f);
            // The shatter sound plays 1.3 after the ice hits.
            RunSide(IceShatterSound());
        }

        // Chamas sobem do chao na area por uns instantes depois da esfera.
        IEnumerator AwakeRisingFlames(Vector3 c, float R)
        {
            // Runs for 2.6 seconds, one frame per yield. burst falls linearly from 1 to 0 and
            // scales mote count, size and glow. emitT gates the spray to every 0.06 seconds, and
            // colT gates the larger bursts to every 0.22.
            float t = 0f;
            float colT = 0f;
            float emitT = 0f;
            Color ember = new Color(1f, 0.85f, 0.4f);
            while (t < 2.6f)
            {
                float dt = Time.deltaTime;
                t += dt;
                colT -= dt;
                emitT -= dt;
                float burst = 1f - t / 2.6f;
                // Between emissions, the timers still advance, so the gaps stay 0.06 however short
                // the frames are.
                if (emitT > 0f) { yield return null; continue; }
                emitT = 0.06f;
                // At the start burst is 1 and 6 motes are emitted; at the end burst is near 0 and
                // round(2.4) gives 2.
                int n = Mathf.Max(1, Mathf.RoundToInt(6f * (0.4f + 0.6f * burst)));
                for (int i = 0; i < n; i++)
                {
                    // Sobe de um ponto aleatorio da area, na altura do terreno.
                    float ang = Random.value * Mathf.PI * 2f;
                    // Taking the square root of the random value spreads points evenly over the
                    // disc's area instead of bunching them at the centre, within 0.9 of R.
                    float rad = Mathf.Sqrt(Random.value) * R * 0.9f;
                    Vector3 p = c + new Vector3(Mathf.Cos(ang) * rad, 0, Mathf.Sin(ang) * rad);
                    p.y = SupGround(p) + 0.2f;
                    // The horizontal tangent to the circle at that angle, so the motes drift
                    // around the centre as they rise.
                    Vector3 swirl = new Vector3(-Mathf.Sin(ang), 0, Mathf.Cos(ang));
                    Fx.Mote(p, Vector3.up * Random.Range(6f, 12f) + swirl * 2.2f,
                        i % 3 == 0 ? FireHot : ember, Fire, Random.Range(0.28f, 0.52f) * (0.6f + 0.4f * burst), Random.Range(0.55f, 1f), -2f);
                }
                // Duas serpentes de fogo espiralando para cima.
                for (int s = 0; s < 2; s++)
                {
                    // Two streams half a turn apart, about 3.14 radians. l loops from 0 to 1 at
                    // 1.3 per second, carrying each stream from radius 0.8 to 3.4 and from 0.3 to
                    // 9.3 above the ground.
                    float p = t * 7f + s * 3.14f;
                    float l = Mathf.Repeat(t * 1.3f + s * 0.33f, 1f);
                    Fx.Mote(c + new Vector3(Mathf.Cos(p) * (0.8f + l * 2.6f), SupGround(c) - c.y + 0.3f + l * 9f, Mathf.Sin(p) * (0.8f + l * 2.6f)),
                        new Vector3(-Mathf.Sin(p), 0, Mathf.Cos(p)) * 5f + Vector3.up * 6f,
                        FireHot, Fire, 0.45f * (0.5f + 0.5f * burst), 0.5f, -1f);
                }
                if (colT <= 0f)
                {
                    colT = 0.22f;
                    float ang = Random.value * Mathf.PI * 2f;
                    // Larger bursts keep to a ring between 0.2R and 0.8R around the centre.
                    float rad = Random.Range(R * 0.2f, R * 0.8f);
                    Vector3 p = c + new Vector3(Mathf.Cos(ang) * rad, 0, Mathf.Sin(ang) * rad);
                    p.y = SupGround(p);
                    Fx.Burst(p + Vector3.up * 0.4f, FireHot, 10, 5f, 0.3f, 0.7f, -6f, 1.6f, Fire);
                    Fx.Sparks(p + Vector3.up * 0.5f, Vector3.up, ember, 8, 14f, 0.35f, 0.5f);
                    // Glow strength goes from 2.8 at the start to 0.6 at the end.
                    Fx.GlowAt(p + Vector3.up * 1.5f, Fire, 9f, 2.2f * burst + 0.6f, 0.3f);
                }
                yield return null;
            }
        }

        // O que a bola de fogo gigante faz quando toca em alguem ou no chao.
        static void GiantBlast(Fighter me, Vector3 at, float rad, HitInfo hit)
        {
            foreach (Fighter e in Combat.Enemies(me))
            {
                if ((Combat.Flat(e.transform.position - at)).magnitude < rad + e.bodyRadius) { e.Burn(3.5f, 4f, me); }
            }
            Combat.Radial(me, at, rad, hit, 11f);
            Fx.Burst(at, Fire, 40, 12f, 0.22f, 0.7f, -2f, 0.6f);
            Fx.Burst(at, FireHot, 22, 8f, 0.14f, 0.5f, 14f, 0.6f);
            Fx.Ring(at, 0.4f, Fire, 32, rad * 3f, 0.2f, 0.25f, 0.4f);
            Fx.Ground(at, rad * 0.9f, Fire, 2.6f, 1);
            Fx.Shake(0.5f, 0.2f);
            Sfx.Play(Snd.Explosion, 1f, 0.85f, 0.06f);
        }

        protected override IEnumerator Ultimate()
        {
            owner.actionMove = 1f;
            Vector3 point;
            // The range and area here match UltAreaRange and UltArea, and point feeds the whole
            // Cataclysm.
            CastTarget(22f, 16f, 7f, out point);
            CastFrontPose(Aim, 1.2f, 1.4f);
            Fx.Magic(1, point, Aim, 9f, 6.5f, MagicFx.Arcane);
            Fx.Burst(Pos + Vector3.up * 2.4f, Ice, 10, 4f, 0.1f, 0.5f, -1f, 0.6f);
            Sfx.Play(Snd.Wind, 1f, 0.6f, 0.06f);
            yield return W(0.35f);
            // All three stages run in Cataclysm beside the ultimate coroutine, which ends right
            // after this call.
            RunSide(Cataclysm(point));
        }

        /// <summary>
        /// Three stages on one point: 1.8 seconds of frost, then ten lightning strikes, then seven
        /// meteors and a final blast about 0.95 after the last one lands.
        /// </summary>
        IEnumerator Cataclysm(Vector3 point)
        {
            // Geada na area, que fere e congela.
            Fx.Spell(0, point, 9f, 3.2f, Ice);
            // Holds fighters already frozen, so each enemy is frozen once even though the damage
            // repeats every tick.
            var frozen = new HashSet<Fighter>();
            float t = 0f;
            float tick = 0f;
            while (t < 1.8f)
            {
                t += Time.deltaTime;
                tick -= Time.deltaTime;
                // tick starts at 0, so the first pass runs on the first frame, then every 0.3:
                // about six passes in 1.8 seconds. Freezing needs t above 0.4, so it starts at the
                // pass near 0.6.
                if (tick <= 0f)
                {
                    tick = 0.3f;
                    foreach (Fighter e in new List<Fighter>(Combat.Enemies(owner)))
                    {
                        if ((Combat.Flat(e.transform.position - point)).magnitude > 9f + e.bodyRadius) { continue; }
                        // Every pass hits each enemy within 9 plus body radius with a small hit,
                        // frozen or not.
                        HitOne(e, H(2f, 0.1f), Vector3.zero);
                        if (!frozen.Contains(e) && t > 0.4f) { frozen.Add(e); e.Freeze(3.2f); Fx.Burst(e.transform.position + Vector3.up, Ice, 10, 4f, 0.12f, 0.5f, 6f, 0.6f); }
                    }
                    Sfx.Play(Snd.Wind, 0.4f, 1.3f, 0.06f);
                }
                yield return null;
            }
            // Raios na area inteira.
            for (int i = 0; i < 10; i++)
            {
                // Strikes land within 8.1 of the centre, 90% of the 9 radius.
                Vector2 o = Random.insideUnitCircle * 9f * 0.9f;
                Vector3 p = point + new Vector3(o.x, 0, o.y);
                // Ground is snapped only within 3 of the centre's height, not of the strike's own
                // height.
                if (GameBounds.GroundAt != null) { float gy = GameBounds.GroundAt(p.x, p.z); if (Mathf.Abs(gy - point.y) < 3f) { p.y = gy; } }
                Fx.Lightning(p + Vector3.up * 26f + Random.insideUnitSphere * 2f, p, Color.white, 0.32f, 12, 0.3f);
                Fx.Lightning(p + Vector3.up * 26f + Random.insideUnitSphere * 2f, p, Thunder, 0.18f, 10, 0.25f);
                Fx.Ground(p, 1.9f, Thunder, 2.8f);
                Fx.Sparks(p + Vector3.up * 0.2f, Vector3.up, Color.white, 6, 12f, 1f, 0.25f);
                Combat.Radial(owner, p, 2.4f, H(6f, 0.3f, 2f, true), 5f);
                Fx.Shake(0.25f, 0.1f);
                Sfx.Play(Snd.Thunder, 0.6f, Random.Range(0.9f, 1.3f), 0f);
                yield return W(0.13f);
            }
            // Cometas caem, um por um.
            Sfx.Play(Snd.UltCharge, 0.7f, 0.8f, 0.06f);
            // Meteors land two marks behind: mark i is drawn and mark i-2 is hit in the same step.
            // Marks 0 to 4 therefore land inside this loop, each about 0.44 after being drawn.
            var rockPts = new List<Vector3>();
            for (int i = 0; i < 7; i++)
            {
                Vector2 o = Random.insideUnitCircle * 9f * 0.85f;
                Vector3 r = point + new Vector3(o.x, 0, o.y);
                if (GameBounds.GroundAt != null) { float gy = GameBounds.GroundAt(r.x, r.z); if (Mathf.Abs(gy - point.y) < 3f) { r.y = gy; } }
                Fx.Spell(1, r, 2.2f, 0.55f, Fire);
                rockPts.Add(r);
                if (i >= 2)
                {
                    Vector3 land = rockPts[i - 2];
                    Combat.Radial(owner, land, 2.6f, H(7f, 0.35f, 3f, true), 7f);
                    Fx.Shake(0.3f, 0.12f);
                    Sfx.Play(Snd.Explosion, 0.55f, Random.Range(1.1f, 1.35f), 0f);
                }
                yield return W(0.22f);
            }
            // Hits marks 5 and 6, the two still pending, 0.15 apart.
            for (int i = Mathf.Max(0, 5); i < 7; i++)
            {
                Combat.Radial(owner, rockPts[i], 2.6f, H(7f, 0.35f, 3f, true), 7f);
                Sfx.Play(Snd.Explosion, 0.55f, 1.2f, 0f);
                yield return W(0.15f);
            }
            // Explosao final.
            Fx.Spell(1, point, 9f, 0.95f, Fire);
            Sfx.Play(Snd.UltCharge, 0.9f, 0.6f, 0.06f);
            Sfx.Play(Snd.Wind, 0.8f, 0.5f, 0.06f);
            // The 0.95 wait matches the final circle's duration, so the radius-10 hit of 30 lands
            // as it ends.
            yield return W(0.95f);
            Combat.Radial(owner, point, 10f, H(30f, 0.9f, 10f, true), 22f);
            Fx.Ground(point, 10f * 0.72f, Fire, 3f, 2);
            Fx.SlowMo(0.3f);
            Fx.Flash(new Color(1f, 0.85f, 0.6f), 0.7f);
            Fx.Shake(1.4f, 0.6f);
            Sfx.Play(Snd.Explosion, 1f, 1.1f, 0.06f);
        }

        IEnumerator IceShatterSound()
        {
            // Uses WaitForSeconds directly rather than the helper used elsewhere.
            yield return new WaitForSeconds(1.3f);
            Sfx.Play(Snd.Shatter, 0.9f, 0.9f, 0.06f);
        }

        public override string SupremeName { get { return "O Despertar Elemental"; } }
        public override string SupremeDesc
        {
            get { return "Você levanta voo e voa durante toda a Suprema, andando livre. Uma área gigantesca se abre à sua frente e acompanha a sua mira: primeiro chove uma tempestade de trovões que deixa o chão elétrico, depois um grande furacão puxa e tritura tudo e, no fim, você forma uma esfera de fogo, gelo e vento e a arremessa na área, destruindo tudo."; }
        }
        public override float SupremeCdMax { get { return 100f; } }
        public override float SupremeDuration { get { return 14f; } }

        // Visual da Suprema e a fase atual.
        public override byte SupremeVis { get { return SupremeActive ? (byte)5 : (byte)0; } }
        /// <summary>
        /// 0 covers take-off and the time after the end; 1 is the storm, 2 the hurricane, 3 the
        /// charge and 4 the release.
        /// </summary>
        public override byte SupremeVisParam { get { return awPhase; } }
        byte awPhase;
        /// <summary>
        /// Ground point the supreme area is centred on. Supreme sets it, AwakeSteer eases it each
        /// frame, and the phase callbacks hit around it.
        /// </summary>
        Vector3 awCenter;

        // Mantem o voo e leva a area suavemente para onde o jogador mira.
        void AwakeSteer()
        {
            // Facing is forced to SupDir every frame and locked, so the area target follows the
            // player's aim, not the movement.
            Vector3 fwd = SupDir();
            owner.facing = fwd;
            owner.lockFacing = true;
            SupHover(4.2f, 0.3f);
            Vector3 want = SupremeLook.AwakeWant(Pos, fwd);
            // Frame-rate independent easing: at 60 fps k is about 0.095, closing roughly 63% of
            // the gap in one sixth of a second.
            float k = 1f - Mathf.Exp(-Time.deltaTime * 6f);
            awCenter = Vector3.Lerp(awCenter, want, k);
            // The height is re-snapped every frame, so the area stays on the ground while the
            // centre glides.
            awCenter.y = SupGround(awCenter);
        }

        /// <summary>
        /// Steers, then calls tick with the time elapsed before the current frame, until secs pass,
        /// the owner dies or the supreme state ends. Held is not checked here, so callers test
        /// AwakeOn after it returns.
        /// </summary>
        IEnumerator AwakeFor(float secs, System.Action<float> tick)
        {
            float t = 0f;
            while (t < secs && owner != null && owner.IsAlive && SupremeActive)
            {
                AwakeSteer();
                if (tick != null) { tick(t); }
                t += Time.deltaTime;
                yield return null;
            }
        }

        // Se a Suprema ainda segue: dono vivo, arma na mao e estado ativo.
        bool AwakeOn { get { return owner != null && owner.IsAlive && Held && SupremeActive; } }

        void AwakeAbort()
        {
            // Resets the phase and lands before ending the state. The owner flags are only cleared
            // when the owner still exists.
            awPhase = 0;
            SupLand();
            EndSupremeState();
            if (owner != null) { owner.superArmor = false; owner.lockFacing = false; }
        }

        // Vigia a Suprema e a encerra se a acao for interrompida.
        IEnumerator AwakeWatch()
        {
            // Started right after the state begins and polled every frame. It aborts as soon as
            // Busy is false during the supreme, and it exits by itself once SupremeActive goes
            // false, including after the normal ending.
            while (SupremeActive)
            {
                if (!Busy) { AwakeAbort(); yield break; }
                yield return null;
            }
        }

        protected override IEnumerator Supreme()
        {
            // invuln is raised to at least 1.2 and never lowered. superArmor stays on until 0.35
            // after landing or until an abort. awCenter starts at the full target, so steering
            // does not ease in from an old position.
            awPhase = 0;
            owner.superArmor = true;
            owner.invuln = Mathf.Max(owner.invuln, 1.2f);
            owner.actionMove = 0f;
            awCenter = SupremeLook.AwakeWant(Pos, SupDir());
            awCenter.y = SupGround(awCenter);
            // If SupremeActive is still false when AwakeWatch first runs, its loop exits at once,
            // so the state begins before the watcher starts.
            BeginSupremeState(SupremeDuration);
            RunSide(AwakeWatch());

            // ---------- Levanta voo ----------
            float pw = SupPower;
            owner.vy = 9f;
            owner.Pose(new Vector3(-172f, 10f, 0), new Vector3(-120f, -60f, 0), new Vector3(-18f, 0, 0), 26f);
            Sfx.Play(Snd.UltCharge, 1f, 1f, 0.0f);
            Sfx.Play(Snd.Wind, 1f, 0.7f, 0.0f);
            // Pilar e aneis dos tres elementos na decolagem.
            Fx.Pillar(Pos, Thunder, 26f, 2.2f, 1f);
            Fx.Ring(Pos, 0.4f, Thunder, 60, 15f, 0.15f, 0.3f, 0.7f);
            Fx.Ring(Pos, 0.6f, Fire, 40, 10f, 0.5f, 0.25f, 0.55f);
            Fx.Ring(Pos, 0.8f, Ice, 40, 7f, 0.9f, 0.22f, 0.5f);
            Fx.Burst(Pos + Vector3.up * 1.4f, Wind, 26, 9f, 0.16f, 0.8f, -3f, 1f, Thunder);
            // Runas em torno do mago.
            Fx.Magic(0, Pos + Vector3.up * 0.2f, Vector3.up, 2.4f, 1.2f);
            Fx.Banner("O DESPERTAR ELEMENTAL", "TROVÕES  •  FURACÃO  •  A ESFERA DOS ELEMENTOS", Thunder, 2f);
            owner.ShowEffect("O Despertar Elemental", "voando  •  a área segue a sua mira", Thunder, SupremeDuration - 1f, false);
            // The phases fly for 0.75 + 4.6 + 3.6 + 1.7 + 1 + 1 = 12.65 seconds before landing,
            // inside the 14-second SupremeDuration. After each phase, AwakeOn decides whether to
            // abort.
            yield return AwakeFor(0.75f, null);
            if (!AwakeOn) { AwakeAbort(); yield break; }

            // ---------- 1. Tempestade de trovoes ----------
            owner.actionMove = 1f;
            awPhase = 1;
            owner.Pose(new Vector3(-165f, 6f, 0), new Vector3(-150f, -40f, -20f), new Vector3(-10f, 0, 0), 30f);
            Sfx.Play(Snd.Thunder, 1f, 0.8f, 0.0f);
            Fx.Shake(0.5f, 0.3f);
            // The timers and the counter live outside the lambda, so their values carry from frame
            // to frame.
            float strike = 0f;
            float field = 0f;
            int n = 0;
            var hitField = new System.Collections.Generic.HashSet<Fighter>();
            yield return AwakeFor(4.6f, t =>
            {
                strike -= Time.deltaTime;
                field -= Time.deltaTime;
                if (strike <= 0f)
                {
                    // A strike every 0.085 gives about 54 strikes over 4.6 seconds, at random
                    // points within 10.12 of the moving centre.
                    strike = 0.085f;
                    Vector2 o = Random.insideUnitCircle * 11f * 0.92f;
                    Vector3 p = awCenter + new Vector3(o.x, 0f, o.y);
                    p.y = SupGround(p);
                    // Every sixth strike is major: wider radius 3.2, 9 times pw damage, and extra
                    // bolt, crater and shake. Even strikes are white and play thunder; odd ones
                    // play a zap.
                    bool major = (++n % 6) == 0;
                    Fx.Lightning(p + Vector3.up * 26f + Random.insideUnitSphere * 2f, p,
                        n % 2 == 0 ? Color.white : Thunder, major ? 0.42f : 0.24f, 11, major ? 0.38f : 0.26f);
                    if (major) { Fx.Lightning(p + Vector3.up * 22f, p, Thunder, 0.7f, 8, 0.22f); }
                    Fx.Burst(p + Vector3.up * 0.2f, Thunder, major ? 12 : 6, major ? 9f : 6f, 0.12f, 0.35f, 6f, 1f, Color.white);
                    if (n % 3 == 0) { Fx.Ring(p, 0.2f, Thunder, 18, 7f, 0.1f, 0.14f, 0.28f); }
                    if (major) { Fx.Crater(p, 1.6f, Thunder, 2.2f); Fx.Shake(0.22f, 0.1f); Fx.GlowAt(p + Vector3.up, Thunder, 12f, 3f, 0.25f); }
                    Combat.Radial(owner, p, major ? 3.2f : 2.2f,
                        Combat.Hit(major ? 9f * pw : 5f * pw, major ? 0.35f : 0.15f, Thunder, major ? 3f : 0f, major, major), major ? 5f : 2f);
                    if (n % 2 == 0) { Sfx.Play(Snd.Thunder, major ? 0.75f : 0.45f, Random.Range(0.95f, 1.35f), 0.06f); }
                    else { Sfx.Play(Snd.Zap, 0.4f, Random.Range(0.9f, 1.2f), 0.06f); }
                }
                if (field <= 0f)
                {
                    field = 0.5f;
                    // Every 0.5 the set is cleared and a whole-area pass of 2.5 times pw runs over
                    // radius 11.
                    hitField.Clear();
                    Combat.Radial(owner, awCenter, 11f, Combat.Hit(2.5f * pw, 0.1f, Thunder, 0f, false, false), 0f, hitField);
                    // The 0.7 slow is renewed every 0.5, so the area keeps enemies slowed for the
                    // whole storm.
                    DebuffEnemies(awCenter, 11f, Fighter.BuffStat.Move, -0.35f, 0.7f);
                }
            });
            if (!AwakeOn) { AwakeAbort(); yield break; }
            // Raio final que fecha a chuva, mais forte e com um clarao no meio da area.
            Fx.Lightning(awCenter + Vector3.up * 34f, awCenter, Color.white, 0.9f, 12, 0.5f);
            Fx.Lightning(awCenter + Vector3.up * 30f, awCenter, Thunder, 1.6f, 9, 0.4f);
            Fx.Shockwave(awCenter, 11f * 0.8f, Thunder, 1.6f);
            Fx.Crater(awCenter, 3.2f, Thunder, 3f);
            Fx.Shake(0.8f, 0.4f);
            Sfx.Play(Snd.Thunder, 1f, 0.7f, 0.0f);
            Sfx.Play(Snd.Explosion, 0.6f, 1.2f, 0.06f);
            // The closing strike covers 65% of the area, a radius of 7.15, at 16 times pw.
            Combat.Radial(owner, awCenter, 11f * 0.65f, Combat.Hit(16f * pw, 0.5f, Thunder, 4f, true, true), 6f);

            // ---------- 2. Furacao ----------
            awPhase = 2;
            owner.Pose(new Vector3(-120f, 60, 0), new Vector3(-120f, -60f, 0), new Vector3(-8f, 0, 0), 30f);
            Sfx.Play(Snd.Vortex, 1f, 0.7f, 0.0f);
            Sfx.Play(Snd.Wind, 1f, 0.55f, 0.0f);
            Fx.Ring(awCenter, 11f, Wind, 64, -14f, 0.3f, 0.3f, 0.7f);
            float grind = 0f;
            float gust = 0f;
            var hitWind = new System.Collections.Generic.HashSet<Fighter>();
            yield return AwakeFor(3.6f, t =>
            {
                grind -= Time.deltaTime;
                gust -= Time.deltaTime;
                // Puxa todo mundo pro centro, mais forte quanto mais longe, com torque pra girar tambem.
                foreach (Fighter e in Combat.Enemies(owner))
                {
                    // Remote players, bosses, dead and null entries are not pulled.
                    if (e == null || !e.IsAlive || e.remotePlayer || e.isBoss) { continue; }
                    Vector3 fl = Combat.Flat(awCenter - e.transform.position);
                    float d = fl.magnitude;
                    // Enemies beyond 12.5 are outside the pull. Those within 0.6 are skipped,
                    // which also keeps d away from zero in the division below.
                    if (d > 12.5f || d < 0.6f) { continue; }
                    Vector3 dirP = fl / d;
                    Vector3 tan = Vector3.Cross(Vector3.up, dirP);
                    // The pull grows from 4 at the centre to 11 at distance 11; Lerp clamps, so it
                    // stays 11 out to 12.5. At d 5.5 the force is 7.5, plus a constant sideways 4
                    // along the tangent.
                    float f = Mathf.Lerp(4f, 11f, d / 11f);
                    e.AddPull(dirP * f + tan * 4f);
                }
                if (grind <= 0f)
                {
                    grind = 0.25f;
                    hitWind.Clear();
                    // Grinding hits every 0.25 over 9.9, 90% of the area, with a fresh hitWind set
                    // each time.
                    Combat.Radial(owner, awCenter, 9.9f, Combat.Hit(4.2f * pw, 0.15f, Wind, 1.5f), 0f, hitWind);
                }
                if (gust <= 0f)
                {
                    gust = 0.6f;
                    Sfx.Play(Snd.Wind, 0.55f, Random.Range(0.6f, 0.85f), 0.06f);
                    Vector3 p = awCenter + Vector3.up * Random.Range(2f, 10f);
                    Fx.Lightning(p, p + Random.insideUnitSphere * 6f, Thunder, 0.14f, 6, 0.2f);
                }
            });
            if (!AwakeOn) { AwakeAbort(); yield break; }

            // ---------- 3. Concentra a esfera ----------
            awPhase = 3;
            owner.actionMove = 0.5f;
            owner.Pose(new Vector3(-178f, 0, 0), new Vector3(-178f, 0, 0), new Vector3(-16f, 0, 0), 24f);
            Sfx.Play(Snd.UltCharge, 1f, 0.75f, 0.0f);
            Sfx.Play(Snd.Fireball, 0.8f, 0.7f, 0.06f);
            Fx.SpeedLines(1.6f, Thunder);
            yield return AwakeFor(1.7f, t =>
            {
                // True on the first frame of each 0.45 window, so a rune sound plays about every
                // 0.45, rising in pitch with t.
                if (Mathf.Repeat(t, 0.45f) < Time.deltaTime) { Sfx.Play(Snd.Rune, 0.5f, 0.8f + t * 0.3f, 0.06f); }
            });
            if (!AwakeOn) { AwakeAbort(); yield break; }

            // ---------- 4. Libera a esfera ----------
            awPhase = 4;
            owner.Pose(new Vector3(-50f, 0, 0), new Vector3(-60f, 0, 0), new Vector3(24f, 0, 0), 80f);
            Sfx.Play(Snd.Bolt, 1f, 0.5f, 0.0f);
            Sfx.Play(Snd.Wind, 1f, 1.3f, 0.06f);
            // awCenter is read again after the 1-second wait, so the blast lands where the area
            // drifted during the wind-up.
            Vector3 point = awCenter;
            yield return AwakeFor(1f, null);
            if (!AwakeOn) { AwakeAbort(); yield break; }
            point = awCenter;
            owner.superArmor = true;
            Fx.HitStop(0.08f, 0.04f);
            Fx.Shake(2f, 0.9f);
            Fx.Impact(point, Vector3.up, FireHot, 2.2f, 2);
            Fx.Spell(2, point, 7.7f, 1.6f, Fire);
            Fx.Shockwave(point, 19.8f, Color.white, 3f);
            Fx.Flash(Color.white, 0.6f);
            Sfx.Play(Snd.UltBoom, 1f, 0.85f, 0.0f);
            Sfx.Play(Snd.Explosion, 1f, 0.7f, 0.0f);
            Sfx.Play(Snd.IceBig, 0.9f, 0.9f, 0.06f);
            Sfx.Play(Snd.Thunder, 0.9f, 0.8f, 0.06f);

            // Same radius as the storm area, so the blast covers the whole marked zone.
            float R = 11f;
            // Colunas, ondas, cratera e chao dos tres elementos, com relampagos em volta.
            Fx.Pillar(point, Fire, 30f, 6f, 1f);
            Fx.Pillar(point, Ice, 30f, 3.6f, 1.1f);
            Fx.Pillar(point, Color.white, 30f, 1.6f, 0.8f);
            Fx.Shockwave(point, R * 1.15f, Fire, 2.4f);
            Fx.Shockwave(point, R * 0.8f, Ice, 1.8f);
            Fx.Shockwave(point, R * 0.5f, Wind, 1.2f);
            Fx.Crater(point, R * 0.55f, FireHot, 3.5f);
            Fx.Ground(point, R * 0.85f, Fire, 3f, 1);
            Fx.Ground(point, R * 0.6f, Ice, 3f, 2);
            Fx.Ring(point, 0.5f, Fire, 90, 30f, 0.3f, 0.5f, 0.9f);
            Fx.Ring(point, 0.8f, Ice, 70, 22f, 0.8f, 0.4f, 0.8f);
            Fx.Ring(point, 1f, Wind, 60, 16f, 1.4f, 0.35f, 0.7f);
            Fx.Burst(point + Vector3.up * 1.5f, FireHot, 60, 20f, 0.24f, 1.1f, 6f, 1.2f, Fire);
            Fx.Burst(point + Vector3.up * 2f, Ice, 40, 14f, 0.2f, 1f, 4f, 1f, Color.white);
            Fx.Burst(point + Vector3.up * 2.5f, Wind, 30, 12f, 0.18f, 0.9f, -2f, 1f, Thunder);
            Fx.GlowAt(point + Vector3.up * 2f, FireHot, 26f, 5f, 1f);
            for (int i = 0; i < 8; i++)
            {
                float ang = i / 8f * Mathf.PI * 2f;
                Vector3 p = point + new Vector3(Mathf.Cos(ang), 0, Mathf.Sin(ang)) * R * 0.7f;
                p.y = SupGround(p);
                Fx.Lightning(p + Vector3.up * 20f, p, i % 2 == 0 ? Color.white : Thunder, 0.32f, 9, 0.35f);
                Fx.Pillar(p, i % 3 == 0 ? Fire : (i % 3 == 1 ? Ice : Wind), 10f, 1.4f, 0.6f);
            }
            foreach (Fighter e in new List<Fighter>(Combat.Enemies(owner)))
            {
                if (e == null || !e.IsAlive) { continue; }
                // Enemies within R plus body radius are burned, scaled by pw, and frozen for 1.2
                // before the 58-times-pw radial hit.
                if (Combat.Flat(e.transform.position - point).magnitude >= R + e.bodyRadius) { continue; }
                e.Burn(4f * pw, 4f, owner);
                e.Freeze(1.2f);
            }
            Combat.Radial(owner, point, R, Combat.Hit(58f * pw, 0.8f, FireHot, 7f, true, true), 20f);
            // As chamas sobem no ponto da explosao.
            RunSide(AwakeRisingFlames(point, R));
            yield return AwakeFor(1f, null);
            // Normal ending: phase reset, state ended, landing, facing unlocked. superArmor is
            // only dropped 0.35 later, after the landing pose.
            awPhase = 0;
            EndSupremeState();
            SupLand();
            owner.lockFacing = false;
            owner.Pose(new Vector3(-60f, 30, 0), new Vector3(-50f, -30f, 0), new Vector3(6f, 0, 0), 30f);
            yield return W(0.35f);
            owner.superArmor = false;
        }
    }
}
