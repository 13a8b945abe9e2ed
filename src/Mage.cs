/*
 * Defines the mage class weapons. The abstract base maps skill index 1 to Ice Lance, 2 to
 * Lightning and any other index to Fireball, and also supplies their names, cooldowns,
 * descriptions and targeting areas. Each skill is a coroutine with the same shape: lock the aim,
 * set owner.actionMove, pose, play a wind-up effect, wait, then apply damage through Combat or a
 * projectile's onExplode callback. Staff, Grimoire and Orb use type checks in the base to change
 * radii, range, pose and cast origin, and each overrides its own basic attack, final bolt and
 * ultimate. Level-5 evolutions are read through MageEvo, which needs a local owner.
 */
using System.Collections;
using UnityEngine;

namespace SelvaNex
{
    // 3 magias (↑1, ↑2, ↑3). Evoluções no Lv.5:
    // Bola de Fogo queima o chão, Lança de Gelo congela, Relâmpago conta por dois.
    public abstract class MageWeapon : JobWeapon
    {
        /// <summary>
        /// Clamping keeps the lookup inside the three-entry table, so i = 5 reads "Relâmpago" and i
        /// = -1 reads "Bola de Fogo".
        /// </summary>
        protected override string OwnName(int i) => MageNames[Mathf.Clamp(i, 0, 2)];
        /// <summary>
        /// Only the Lightning skill reports an area. These radii match R in Lightning (4.2 for the
        /// Orb, 3.4 otherwise), so a change to one needs the same change to the other.
        /// </summary>
        protected override float OwnArea(int i) => i == 2 ? (this is MageOrb ? 4.2f : 3.4f) : 0f;
        /// <summary>
        /// 11 is the same range that Lightning passes to CastPoint.
        /// </summary>
        protected override float OwnAreaRange(int i) => 11f;
        protected override float OwnCd(int i) => MageCd[Mathf.Clamp(i, 0, 2)];

        /// <summary>
        /// Any index other than 1 or 2 falls through to Fireball.
        /// </summary>
        protected override IEnumerator OwnSkill(int i) => i == 2 ? Lightning() : (i == 1 ? IceLance() : Fireball());

        protected override string OwnDesc(int i)
        {
            // Each description adds a suffix only for the subclass that changes that skill,
            // matching the type checks inside the coroutines.
            if (i == 2) return "Raios caem em volta do alvo e um raio grande desce no centro."
                + (this is MageOrb ? " Com o Orbe a área é maior." : "");
            if (i == 1) return "Uma lança de gelo atravessa a linha inteira e deixa todos lentos."
                + (this is MageGrimoire ? " Com o Grimório vai mais longe." : "");
            return "Uma bola de fogo gigante sai de um círculo mágico, explode em área e queima."
                + (this is MageStaff ? " Com o Cajado a explosão é maior." : "");
        }

        /// <summary>
        /// Subclasses may override these, as MageStaff does for MaxHp (215) and MageGrimoire for
        /// MoveSpeed (6.8).
        /// </summary>
        public override float MoveSpeed => 6.6f;
        public override float MaxHp => 205f;
        public override float PreferredRange => 7f;

        protected static readonly Color Fire = new Color(1f, 0.45f, 0.15f);
        protected static readonly Color FireHot = new Color(1f, 0.83f, 0.48f);
        protected static readonly Color Ice = new Color(0.72f, 0.92f, 1f);
        protected static readonly Color Thunder = new Color(0.55f, 0.9f, 1f);
        static readonly string[] MageNames = { "Bola de Fogo", "Lança de Gelo", "Relâmpago" };
        static readonly float[] MageCd = { 6f, 8f, 13f };

        // com o Cajado o feitiço usa a pose de conjuração do Cajado e sai na frente do corpo
        protected bool StaffStyle => this is MageStaff;

        protected void CastPose(Vector3 armR, Vector3 armL, Vector3 torso, float speed)
        {
            // In staff style the passed arm and torso angles are ignored for the shared staff
            // pose, and the speed is raised to at least 40. A speed of 35 becomes 40, while 60
            // stays 60.
            if (StaffStyle) owner.Pose(Weapon.StaffCastArmR, Weapon.StaffCastArmL, Weapon.StaffCastTorso, Mathf.Max(speed, 40f));
            else owner.Pose(armR, armL, torso, speed);
        }
        /// <summary>
        /// The check is false when there is no owner or the owner is not local, so on those
        /// instances burning ground, freezing and the doubled lightning never happen, whatever the
        /// level.
        /// </summary>
        protected bool MageEvo(int skill) => owner != null && owner.isLocal && Jobs.Lv(skill) >= 5;

        // ponto do corpo (na WORLD-SPACE) de onde os feitiços soltos nascem
        protected Vector3 Hand(Vector3 dir) { return Pos + Vector3.up * 1.3f + dir * 0.8f; }

        // Se um alvo foi apontado há pouco (Fighter.castPointTime), usa esse ponto.
        // Senão, o inimigo mais próximo à frente, ou um ponto a 70% do alcance.
        protected Vector3 CastPoint(Vector3 dir, float range)
        {
            // A target aimed within the last 1.5 s takes priority, but only when CastTarget
            // returns true. Its hit point is then used as it is, without the ground snap below.
            if (owner != null && Time.time - owner.castPointTime < 1.5f
                && CastTarget(range, 0f, range * 0.7f, out Vector3 hit))
                return hit;

            // The nearest enemy in range is chosen only when it lies within 60° of the aim
            // direction. Otherwise the point sits 70% of the range straight ahead, so a range of
            // 11 gives 7.7 units.
            Fighter best = Combat.NearestEnemy(owner, range);
            Vector3 p = best != null && Vector3.Angle(dir, Combat.Flat(best.transform.position - Pos)) < 60f
                ? best.transform.position : Pos + dir * range * 0.7f;
            // Encosta o ponto no chão quando ele está perto da superfície.
            if (GameBounds.GroundAt != null)
            {
                // Snapping needs a vertical gap under 3. With p.y = 1 and ground = -1.5 the point
                // drops to -1.5, while with ground = -4 it keeps y = 1.
                float ground = GameBounds.GroundAt(p.x, p.z);
                if (Mathf.Abs(ground - p.y) < 3f) p.y = ground;
            }
            return p;
        }

        // Bola de Fogo: projétil que explode em área e queima.
        // No Lv.5 o chão fica pegando fogo.
        IEnumerator Fireball()
        {
            Vector3 dir = LockAim();
            owner.actionMove = 0.3f;
            CastPose(new Vector3(-110, 0, 0), new Vector3(-100, 25, 0), new Vector3(4, 10, 0), 40f);
            // The staff casts from CastFront. Other weapons cast from a point 1.55 up and 1.4
            // ahead of the body.
            Vector3 h = StaffStyle ? CastFront(dir) : Pos + Vector3.up * 1.55f + dir * 1.4f;
            Fx.Magic(0, h, dir, 1.25f, 0.7f, MagicFx.FireRed);
            for (int i = 0; i < 8; i++)
            {
                Vector3 from = h + Random.insideUnitSphere * 1.1f;
                Fx.Mote(from, (h - from) * 3f, FireHot, Fire, 0.12f, 0.33f, 0f);
            }
            Sfx.Play(Snd.UltCharge, 0.4f, 1.4f, 0.06f);
            yield return W(0.28f);
            // One radius drives the burn check, the blast, the fire ring, the ground mark and the
            // burning ground. Staff 4 gives a ground size of 3.4, and 3.3 gives 2.805.
            float rad = this is MageStaff ? 4f : 3.3f;
            // The evolution and the blast values are read once at cast time and captured by the
            // closure, so a change while the ball flies has no effect on it.
            bool evo = MageEvo(0);
            HitInfo blast = H(11f, 0.30f, 3f, true);
            Projectile.NextStyle = ProjStyle.Fire;
            var ball = Projectile.Spawn(owner, h, dir * 16f, 0.9f, H(7f, 0.25f, 0f), 6f, Fire, 1.05f, 1.4f);
            // Capturing the owner in a local keeps the callback tied to this caster. The null
            // check covers an owner gone before impact, and a destroyed Unity object also compares
            // equal to null.
            Fighter me = owner;
            ball.onExplode = at =>
            {
                if (me == null) return;
                SupportFx.Recorded(() =>
                {
                    // Burn is applied before the radial hit to every enemy whose flat distance is
                    // under rad plus its body radius. With rad 3.3 and bodyRadius 0.5, that means
                    // anything closer than 3.8.
                    foreach (Fighter f in Combat.Enemies(me))
                        if (Combat.Flat(f.transform.position - at).magnitude
                            < rad + f.bodyRadius) f.Burn(3.5f, 3f, me);
                    Combat.Radial(me, at, rad, blast, 10f);
                    Fx.Burst(at, Fire, 36, 11f, 0.20f, 0.65f, -2f, 0.6f);
                    Fx.Burst(at, FireHot, 18, 7f, 0.13f, 0.45f, 14f, 0.6f);
                    Fx.Ring(at, 0.3f, Fire, 28, rad * 3f, 0.2f, 0.22f, 0.38f);
                    Fx.Ground(at, rad * 0.85f, Fire, 2.2f, 1);
                    Fx.Shake(0.45f, 0.18f);
                    Sfx.Play(Snd.Explosion, 0.95f, 0.9f, 0.06f);
                });
                // Burning ground starts outside the recorded block and runs as a coroutine on the
                // captured owner.
                if (evo) me.StartCoroutine(BurningGround(at, rad * 0.85f));
            };
            Sfx.Play(Snd.Bolt, 0.9f, 0.5f, 0.06f);
            CastPose(new Vector3(-75, 0, 0), new Vector3(-70, 25, 0), new Vector3(12, 10, 0), 60f);
            // Staff casts recover in 0.12 s, others in 0.25 s.
            yield return W(StaffStyle ? 0.12f : 0.25f);
        }

        // Lança de Gelo: um raio de gelo atravessa a linha inteira, dando lentidão.
        // O Grimório estica o raio. No Lv.5 congela quem é atingido.
        IEnumerator IceLance()
        {
            // Unlike the other skills, the lance aims with LockAimAssist.
            Vector3 dir = LockAimAssist(12f, 30f);
            owner.actionMove = 0.15f;
            CastPose(new Vector3(-150, 10, 0), new Vector3(-60, 30, 0), new Vector3(-6, 20, 0), 35f);
            // This origin only places the cast visuals. The hit line is measured from the body
            // position.
            Vector3 o = StaffStyle ? CastFront(dir) - dir * 0.4f : Hand(dir);
            Fx.Magic(0, o + dir * 0.4f, dir, 0.9f, 0.55f, MagicFx.Arcane);
            for (int i = 0; i < 6; i++) Fx.Mote(o + Random.insideUnitSphere * 0.4f, Vector3.zero, Color.white, Ice, 0.1f, 0.3f, 0f);
            Sfx.Play(Snd.Wind, 0.5f, 1.6f, 0.06f);
            yield return W(0.16f);
            CastPose(new Vector3(-80, -10, 0), new Vector3(-50, 30, 0), new Vector3(14, -10, 0), 70f);
            // The Grimoire stretches the line from 11 to 14, and the same length drives both the
            // visuals and the hit test.
            float len = this is MageGrimoire ? 14f : 11f;
            Vector3 from = Pos + Vector3.up * 1.1f;
            Fx.Line(from, dir, len, Ice);
            Fx.Line(from + Vector3.up * 0.05f, dir, len, Color.white);
            // Eight bursts sit at equal fractions of the length, so a length of 11 puts one every
            // 1.375 units, with the last at the tip.
            for (int i = 1; i <= 8; i++) Fx.Burst(from + dir * (len * i / 8f), Ice, 4, 3f, 0.09f, 0.35f, 2f, 0.6f);
            Sfx.Play(Snd.Bolt, 0.85f, 1.4f, 0.06f);
            bool evo = MageEvo(1);
            // The loop walks a copied list, so any change to the enemy collection during HitOne,
            // Slow or Freeze does not disturb it.
            foreach (Fighter f in new System.Collections.Generic.List<Fighter>(Combat.Enemies(owner)))
            {
                Vector3 rel = Combat.Flat(f.transform.position - Pos);
                float along = Vector3.Dot(rel, dir);
                // Along the aim, an enemy counts from 0.3 behind the caster up to len plus its
                // body radius.
                if (along < -0.3f || along > len + f.bodyRadius) continue;
                // Sideways, the distance from the line must be at most 1.1 plus the body radius.
                // An enemy 5 ahead and 1.4 to the side with bodyRadius 0.4 is hit (1.4 ≤ 1.5), but
                // at 1.6 it is skipped.
                if ((rel - dir * along).magnitude > 1.1f + f.bodyRadius) continue;
                HitOne(f, H(11f, 0.20f, 0f, true), dir * 4f);
                f.Slow(2.5f);
                // Every enemy hit is slowed. Freezing is added only with the level-5 evolution.
                if (evo) f.Freeze(1.2f);
                Fx.Burst(f.transform.position + Vector3.up, Ice, 8, 4f, 0.10f, 0.40f, 3f, 0.6f);
            }
            yield return W(0.22f);
        }

        // Relâmpago: raios caem em volta do alvo e no centro desce um raio grande
        IEnumerator Lightning()
        {
            Vector3 dir = LockAim();
            owner.actionMove = 0.15f;
            // The target point is fixed before the 0.28 s wind-up, so enemies that move during the
            // wind-up are not followed.
            Vector3 point = CastPoint(dir, 11f);
            float R = this is MageOrb ? 4.2f : 3.4f;
            CastPose(new Vector3(-175, 0, 0), new Vector3(-30, 0, -30), new Vector3(-15, 0, 0), 35f);
            Vector3 o = StaffStyle ? CastFront(dir) : Pos + Vector3.up * 2.3f + dir * 0.6f;
            Fx.Magic(0, o, dir, 0.75f, 0.8f, MagicFx.Arcane);
            Fx.Magic(1, point, dir, R, 1.3f, MagicFx.Arcane);
            Fx.Lightning(o, o + Vector3.up * 8f, Thunder, 0.08f, 6, 0.3f);
            Sfx.Play(Snd.UltCharge, 0.4f, 1.6f, 0.06f);
            yield return W(0.28f);
            // The evolution doubles the small strikes from 6 to 12. The big central strike stays
            // single.
            int n = MageEvo(2) ? 12 : 6;
            if (StaffStyle)
            {
                // With the staff, the rain runs on the side and the skill returns after 0.08 s
                // while the strikes keep falling. Other weapons wait through every strike and the
                // final bolt.
                RunSide(LightningRain(point, R, n));
                yield return W(0.08f);
            }
            else yield return LightningRain(point, R, n);
        }
        /// <summary>
        /// Each small strike hits a random point inside radius R with a 1.8 radial hit, 0.09 s
        /// apart. A big radius-R hit at the centre follows.
        /// </summary>
        IEnumerator LightningRain(Vector3 point, float R, int n)
        {
            for (int i = 0; i < n; i++)
            {
                Vector2 c = Random.insideUnitCircle * R;
                Vector3 p = point + new Vector3(c.x, 0, c.y);
                // Bolt colours alternate, and the screen shakes on every other strike.
                Fx.Lightning(p + Vector3.up * 16f, p, i % 2 == 0 ? Thunder : Color.white, 0.18f, 10, 0.25f);
                Fx.Ring(p, 0.2f, Thunder, 14, 6f, 0.1f, 0.12f, 0.25f);
                Fx.Burst(p, Thunder, 6, 6f, 0.1f, 0.3f, 6f, 0.6f);
                Combat.Radial(owner, p, 1.8f, H(6f, 0.30f, 2f), 4f);
                Sfx.Play(Snd.Thunder, 0.45f, Random.Range(1.1f, 1.4f), 0.06f);
                if (i % 2 == 0) Fx.Shake(0.15f, 0.08f);
                yield return W(0.09f);
            }
            Fx.Lightning(point + Vector3.up * 20f, point, Color.white, 0.4f, 12, 0.35f);
            // The central hit covers the whole radius R, so enemies near the centre can take
            // several small strikes plus this one.
            Combat.Radial(owner, point, R, H(12f, 0.40f, 4f, true), 9f);
            Fx.Flash(Thunder, 0.2f);
            Sfx.Play(Snd.Thunder, 0.8f, 0.9f, 0.06f);
            yield return W(0.15f);
        }

        // Básico: dispara na direção travada. No 3º golpe solta o FinalBolt.
        protected IEnumerator MageBasic(int step, Color c, float dmg, float speed)
        {
            Vector3 dir = LockAim();
            owner.actionMove = 0.55f;
            // Steps count from 0, so step 2 is the third hit and the only one that calls
            // FinalBolt.
            bool fin = step == 2;
            owner.Pose(new Vector3(-120, 0, 0), new Vector3(-40, 20, -20), new Vector3(-5, 15, 0), 40f);
            yield return W(0.08f);
            owner.Pose(new Vector3(-80, 0, 0), new Vector3(-30, 20, -20), new Vector3(8, 15, 0), 60f);
            Vector3 o = Hand(dir);
            if (fin) FinalBolt(o, dir, c, dmg, speed);
            else
            {
                Projectile.Spawn(owner, o, dir * speed, 0.3f, H(dmg, 0.15f, 0f), 4f, c, 0.3f, 1f);
                // Only the first shot uses pitch 0.9. The second uses 1.2.
                Sfx.Play(Snd.Bolt, 0.7f, step == 0 ? 0.9f : 1.2f, 0.06f);
            }
            Fx.Burst(o, c, 6, 4f, 0.08f, 0.25f, 14f, 0.6f);
            // The third hit has a longer recovery, 0.3 s against 0.18 s.
            yield return W(fin ? 0.3f : 0.18f);
        }

        // O 3º ataque: três projéteis em leque. O Orbe solta um só, que explode.
        protected virtual void FinalBolt(Vector3 origin, Vector3 dir, Color c, float dmg, float speed)
        {
            // The base fires three bolts at -12°, 0° and 12°, each dealing 80% of dmg. Subclasses
            // replace the whole pattern.
            for (int i = -1; i <= 1; i++)
                Projectile.Spawn(owner, origin, Quaternion.Euler(0, i * 12f, 0) * dir * speed, 0.3f,
                    H(dmg * 0.8f, 0.15f, 0f), 5f, c, 0.3f, 1f);
            Sfx.Play(Snd.Zap, 0.8f, 1.2f, 0.06f);
        }
    }

    // Cajado: duas mãos. Feitiços de área maiores.
    public class MageStaff : MageWeapon
    {
        /// <summary>
        /// Heavy is true only for the staff.
        /// </summary>
        protected override bool Heavy => true;
        public override string Name => "Cajado";
        public override string Description => "Cajado de duas mãos: feitiços de área maiores. A Bola de Fogo explode mais longe.";
        public override Color FxColor => new Color(1f, 0.6f, 0.3f);
        protected override string BasicName => "Faíscas";
        protected override string UltName => "Chuva de Meteoros";
        public override float UltArea => 6.5f;
        public override float UltAreaRange => 13f;
        protected override string UltText => "Meteoros caem em volta do alvo e um grande no centro.";
        public override float MaxHp => 215f;
        public override void BuildModel(Transform s, bool golden)
        {
            this.golden = golden;
            Staff style = new Staff { owner = owner };
            CopyLook(style); style.BuildModel(s, golden);
        }

        /// <summary>
        /// The second hit (step 1) uses the ice colour and the others use fire, with damage 7 and
        /// speed 24 on every step.
        /// </summary>
        protected override IEnumerator Basic(int step) => MageBasic(step, step == 1 ? Ice : Fire, 7f, 24f);
        protected override IEnumerator UltRun() => UltMeteors();

        // Chuva de Meteoros: meteoros caem em volta do alvo e um grande no centro
        IEnumerator UltMeteors()
        {
            Vector3 dir = LockAim();
            owner.actionMove = 0.2f;
            // Range 13 and radius 6.5 match UltAreaRange and UltArea above.
            Vector3 point = CastPoint(dir, 13f);
            owner.Pose(Weapon.StaffCastArmR, Weapon.StaffCastArmL, Weapon.StaffCastTorso, 40f);
            Fx.Magic(0, CastFront(dir), dir, 1.2f, 1.4f, MagicFx.FireRed);
            Fx.Magic(1, point, dir, 6.5f, 2.3f, MagicFx.FireRed);
            Sfx.Play(Snd.UltCharge, 0.9f, 0.7f, 0.06f);
            yield return W(0.35f);
            // The meteors run on the side, so the ultimate itself ends 0.1 s later while roughly
            // 1.54 s of meteor waits continue.
            RunSide(MeteorRain(point, 6.5f));
            yield return W(0.1f);
        }
        IEnumerator MeteorRain(Vector3 point, float R)
        {
            for (int i = 0; i < 7; i++)
            {
                // Meteors land within 85% of R, which is 5.525 for R = 6.5.
                Vector2 c = Random.insideUnitCircle * R * 0.85f;
                Vector3 p = point + new Vector3(c.x, 0, c.y);
                Fx.Spell(1, p, 1.8f, 0.35f, Fire); // marca o alvo...
                // Each marker shows for 0.12 s before its blast, so a meteor's damage always comes
                // after its warning.
                yield return W(0.12f);             // ...e a explosão vem na hora ativa da marca
                Fx.Burst(p, Fire, 18, 8f, 0.16f, 0.5f, -2f, 0.6f);
                Fx.Ring(p, 0.3f, Fire, 18, 7f, 0.15f, 0.18f, 0.3f);
                Combat.Radial(owner, p, 2.2f, H(9f, 0.3f, 3f, true), 6f);
                Fx.Shake(0.25f, 0.10f);
                Sfx.Play(Snd.Explosion, 0.6f, Random.Range(1f, 1.3f), 0f);
            }
            Fx.Spell(1, point, R, 0.7f, Fire); // a janela grande do super
            yield return W(0.7f);
            // After a 0.7 s warning across the full radius comes the largest hit in the file:
            // damage 28 over radius 6.5.
            Combat.Radial(owner, point, R, H(28f, 0.8f, 8f, true), 18f);
            Fx.Flash(new Color(1f, 0.8f, 0.55f), 0.4f);
            Fx.Shake(1.0f, 0.45f);
            Sfx.Play(Snd.UltBoom, 1f, 0.8f, 0f);
        }
    }

    // Grimório: ataques rápidos e Lança de Gelo mais longa.
    public class MageGrimoire : MageWeapon
    {
        public override string Name => "Grimório";
        public override string Description => "Grimório: ataques rápidos e a Lança de Gelo vai mais longe.";
        public override Color FxColor => new Color(0.72f, 0.45f, 1f);
        protected override string BasicName => "Páginas Arcanas";
        protected override string UltName => "Tempestade Arcana";
        protected override string UltText => "As páginas se soltam e disparam uma rajada de projéteis arcanos na frente.";
        public override float MoveSpeed => 6.8f;
        public override void BuildModel(Transform s, bool golden)
        {
            this.golden = golden;
            Grimoire style = new Grimoire { owner = owner };
            CopyLook(style); style.BuildModel(s, golden);
        }

        protected override IEnumerator Basic(int step)
        {
            return MageBasic(step, FxColor, 6f, 27f);
        }

        protected override void FinalBolt(Vector3 origin, Vector3 dir, Color c, float dmg, float speed)
        {
            // s only takes -1 and 1, so two parallel bolts fire 0.25 units to each side, 10%
            // faster and at full dmg rather than the base's 80%.
            for (int s = -1; s <= 1; s += 2)
                Projectile.Spawn(owner, origin + Quaternion.Euler(0, 90, 0) * dir * (0.25f * s), dir * speed * 1.1f,
                    0.3f, H(dmg, 0.15f, 0f), 4f, c, 0.3f, 1f);
            Sfx.Play(Snd.Zap, 0.8f, 1.35f, 0.06f);
        }

        protected override IEnumerator UltRun() => UltStorm();

        // As páginas se soltam: uma rajada larga de projéteis pequenos na frente
        IEnumerator UltStorm()
        {
            Vector3 dir = LockAim();
            owner.actionMove = 0.2f;
            owner.Pose(new Vector3(-100, 0, 0), new Vector3(-100, 20, 0), new Vector3(0, 10, 0), 40f);
            Sfx.Play(Snd.UltCharge, 0.8f, 1.2f, 0.06f);
            Vector3 o = Hand(dir) + dir * 0.6f;
            Fx.Magic(0, o, dir, 1.1f, 1.35f, FxColor);
            yield return W(0.2f);
            // Sixteen shots, 0.05 s apart, each spread by a random angle within ±16°.
            for (int i = 0; i < 16; i++)
            {
                // Aim is read again on every shot, so the stream follows the aim while o stays at
                // the starting point.
                dir = Aim;
                Vector3 d = Quaternion.Euler(0, Random.Range(-16f, 16f), 0) * dir;
                Vector3 p = o + Random.insideUnitSphere * 0.4f;
                Projectile.Spawn(owner, p, d * 28f, 0.3f, H(5.5f, 0.12f, 0f), 3f,
                    i % 3 == 0 ? Color.white : FxColor, 0.28f, 1f);
                if (i % 2 == 0) Sfx.Play(Snd.Zap, 0.5f, Random.Range(1.2f, 1.5f), 0.06f);
                yield return W(0.05f);
            }
            yield return W(0.2f);
        }
    }

    // Orbe Dimensional: o Relâmpago espalha em área maior; Singularidade puxa os inimigos e explode.
    public class MageOrb : MageWeapon
    {
        public override string Name => "Orbe";
        public override string Description => "Orbe arcano: o Relâmpago cobre uma área maior e o básico explode no terceiro golpe.";
        public override Color FxColor => new Color(0.55f, 0.75f, 1f);
        public override float UltArea => 6f;
        public override float UltAreaRange => 12f;
        protected override string BasicName => "Pulsos";
        protected override string UltName => "Singularidade";
        protected override string UltText => "Abre um vórtice que puxa os inimigos para o centro e explode.";
        public override void BuildModel(Transform s, bool golden)
        {
            this.golden = golden;
            DimensionalOrb style = new DimensionalOrb { owner = owner };
            CopyLook(style); style.BuildModel(s, golden);
        }

        protected override IEnumerator Basic(int step)
        {
            return MageBasic(step, FxColor, 6.5f, 23f);
        }

        protected override void FinalBolt(Vector3 origin, Vector3 dir, Color c, float dmg, float speed)
        {
            // The Orb fires one slower-looking single bolt whose explosion hits radius 2 for 80%
            // of dmg.
            var p = Projectile.Spawn(owner, origin, dir * speed, 0.35f, H(dmg, 0.15f, 0f), 4f, c, 0.4f, 1f);
            Fighter me = owner;
            p.onExplode = at =>
            {
                // The captured owner is checked for null, as in Fireball's callback.
                if (me == null) return;
                Combat.Radial(me, at, 2f, H(dmg * 0.8f, 0.2f, 0f), 4f);
                Fx.Ring(at, 0.3f, c, 18, 6f, 0.15f, 0.15f, 0.3f);
                Fx.Burst(at, c, 12, 5f, 0.1f, 0.35f, 14f, 0.6f);
            };
            Sfx.Play(Snd.Zap, 0.8f, 1f, 0.06f);
        }

        protected override IEnumerator UltRun() => UltSingularity();

        IEnumerator UltSingularity()
        {
            Vector3 dir = LockAim();
            // The caster cannot move and has super armor for the whole channel. The armor is
            // cleared only after the explosion.
            owner.actionMove = 0f;
            owner.superArmor = true;
            Vector3 point = CastPoint(dir, 12f);
            owner.Pose(new Vector3(-120, 0, 0), new Vector3(-120, 0, 0), new Vector3(-6, 0, 0), 30f);
            Sfx.Play(Snd.UltCharge, 0.9f, 1f, 0.06f);
            Fx.Magic(1, point, dir, 6f, 1.75f, FxColor);
            Vector3 center = point + Vector3.up;
            // O vórtice dura 1,4s puxando os inimigos com dano leve; depois explode.
            for (float t = 0; t < 1.4f; t += 0.1f)
            {
                // The ring shrinks as t grows: 6 at t = 0 and 6 × (1 - 1.3 / 1.6) = 1.125 at t =
                // 1.3.
                Fx.Ring(point, 6f * (1f - t / 1.6f), FxColor, 30, 0f, 0.1f, 0.15f, 0.15f);
                for (int i = 0; i < 4; i++)
                {
                    // Normalizing places every mote on the edge circle of radius 6. Its velocity
                    // points at the centre one unit up.
                    Vector2 c = Random.insideUnitCircle.normalized * 6f;
                    Vector3 p = point + new Vector3(c.x, 0.5f, c.y);
                    Fx.Mote(p, (center - p) * 2.2f, Color.white, FxColor, 0.1f, 0.4f, 0f);
                }
                // This is the only Radial call with a negative last argument. Per the comment
                // above, each 0.1 s tick deals light damage while drawing enemies inward.
                Combat.Radial(owner, point, 6f, H(1.5f, 0.05f, 0f), -7f);
                yield return W(0.1f);
            }
            // The final blast covers radius 4.8, smaller than the pull radius of 6, so enemies not
            // drawn inward far enough escape it.
            Combat.Radial(owner, point, 4.8f, H(26f, 0.7f, 6f, true), 16f);
            Fx.Shockwave(point, 6f, FxColor, 1f);
            Fx.Burst(center, Color.white, 24, 9f, 0.16f, 0.5f, 0f, 0.6f);
            Fx.Flash(FxColor, 0.3f);
            Fx.Shake(0.8f, 0.35f);
            Sfx.Play(Snd.UltBoom, 1f, 1.1f, 0f);
            owner.superArmor = false;
            yield return W(0.35f);
        }
    }
}
