/*
 * Runs classic classes as jobs. Each job id maps through Jobs.StanceId to a classic class, and
 * that class's Weapon is created lazily and kept as an inner object. The abstract base passes
 * look, stats, basic attack and Ultimate to that inner Weapon. It copies the inner look before
 * letting it build the model and reassigns its owner before each use, because the inner Weapon is
 * not equipped itself. The subclasses supply parallel name and cooldown arrays, descriptions and
 * three skill coroutines chosen by slot index. Each skill locks aim, poses the owner, waits
 * through W and deals damage through Combat with H(...) hit data, with extras gated by ClassEvo.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    // Classes clássicas usadas como emprego: a aparência, os atributos, o golpe
    // básico e a Ultimate vêm da Weapon da classe clássica correspondente; as
    // habilidades 1-3 pertencem ao próprio emprego.
    public abstract class ClassicJobWeapon : JobWeapon
    {
        /// <summary>
        /// Backing field for Inner. It stays null until Inner is first read, and OnTick checks it
        /// so that ticking never forces creation.
        /// </summary>
        private Weapon inner;

        // A classe clássica CORRESPONDENTE ao emprego.
        protected int ClassicId { get { return Jobs.StanceId(id); } }
        /// <summary>
        /// Lazily resolves the classic Weapon from ClassicId on first read and reuses that instance
        /// afterwards. If WeaponRegistry.Create returns null, every later read tries to create it
        /// again.
        /// </summary>
        protected Weapon Inner
        {
            get
            {
                if (inner == null) inner = WeaponRegistry.Create(ClassicId);
                return inner;
            }
        }

        /// <summary>
        /// The name comes from the job's own id, not from the classic class. The id is clamped to
        /// 0..41, so an out-of-range id reads an end entry instead of throwing.
        /// </summary>
        public override string Name { get { return WeaponRegistry.Names[Mathf.Clamp(id, 0, 41)]; } }
        /// <summary>
        /// Description, colour, speed, range and basic name all come straight from the inner
        /// classic Weapon.
        /// </summary>
        public override string Description { get { return Inner.Description; } }
        public override Color FxColor { get { return Inner.FxColor; } }
        public override float MoveSpeed { get { return Inner.MoveSpeed; } }
        // Classes clássicas: piso de 215 de vida.
        public override float MaxHp { get { return Mathf.Max(Inner.MaxHp, 215f); } }
        public override float PreferredRange { get { return Inner.PreferredRange; } }
        protected override string BasicName { get { return Inner.AbilityNames[0]; } }
        // A Ultimate da classe CLÁSSICA tem área própria.
        public override float UltArea { get { return Inner.UltArea; } }
        public override float UltAreaRange { get { return Inner.UltAreaRange; } }

        // Área das habilidades 1-3 (separada da Ultimate). As que caem numa
        // área (Luz Sagrada, Chuva de Flechas) recebem área.
        protected override float OwnArea(int i)
        {
            // The area is chosen by matching the skill's name text, so renaming an entry in a
            // SkillNames array silently drops its area. For example, Disciple slot 0 gets 2.6,
            // Archer slot 1 gets 3.6, and every other skill gets 0.
            string n = OwnName(i);
            if (n == "Luz Sagrada") return 2.6f;
            if (n == "Chuva de Flechas") return 3.6f;
            return 0f;
        }
        /// <summary>
        /// Chuva de Flechas gets 12, and every other skill gets 10, including skills whose area is
        /// 0. These match the ranges ArrowRain and HolyLight pass to Target.
        /// </summary>
        protected override float OwnAreaRange(int i) { return OwnName(i) == "Chuva de Flechas" ? 12f : 10f; }

        // Ultimate = a da classe clássica (4º golpe), no emprego.
        protected override string UltName { get { return Inner.AbilityNames[3]; } }
        /// <summary>
        /// UltText and UltDesc both return the inner Weapon's UltDesc.
        /// </summary>
        protected override string UltText { get { return Inner.UltDesc; } }
        public override string UltDesc { get { return Inner.UltDesc; } }

        /// <summary>
        /// Order matters here. golden is stored first, then the look is copied from Inner. The
        /// owner must be assigned before Inner.BuildModel, because the inner Weapon draws onto the
        /// owner's model.
        /// </summary>
        public override void BuildModel(Transform s, bool golden)
        {
            this.golden = golden;
            CopyLook(Inner);
            // A Weapon clássica desenha a aparência do jogador.
            Inner.owner = owner;
            Inner.BuildModel(s, golden);
        }

        public override void BuildOffhand(Transform socketL, bool golden)
        {
            // Dual-wield classic classes let the inner Weapon build the left-hand item. Any other
            // class falls back to the job's base offhand.
            if (WeaponRegistry.DualWield(ClassicId))
            {
                Inner.owner = owner;
                Inner.BuildOffhand(socketL, golden);
                return;
            }
            base.BuildOffhand(socketL, golden);
        }

        protected override void OnTick(float dt)
        {
            base.OnTick(dt);
            // Ticks the inner Weapon only once it exists. The owner is reassigned every tick so
            // the inner Weapon acts for the current holder.
            if (inner != null) { inner.owner = owner; inner.Tick(dt); }
        }

        // O básico e a Ultimate são executados pela Weapon da classe clássica.
        protected override IEnumerator Basic(int step) { return Inner.BasicFor(owner, step); }
        /// <summary>
        /// The Ultimate damage multiplier is 1 plus ultDmg. For example, ultDmg 0.25 runs the
        /// classic Ultimate at 1.25.
        /// </summary>
        protected override IEnumerator UltRun() { return Inner.UltFor(owner, 1f + ultDmg); }

        // ===== EVOLUÇÃO DE CLASSE =====
        // Com a habilidade no nível MÁXIMO (5), além do efeito normal ela
        // evolui (cada uma a sua maneira). Só vale para o jogador local.
        protected bool ClassEvo(int skill) { return owner != null && owner.isLocal && Jobs.Lv(skill) >= 5; }

        /// <summary>
        /// Picks a ground point for area skills in priority order. First comes a cast point set
        /// within the last 1.5 s and resolved by CastTarget. Next comes the nearest enemy within
        /// range if it lies within 60° of dir. Otherwise the point is 70% of range straight ahead,
        /// for example 7 units when the range is 10.
        /// </summary>
        protected Vector3 Target(Vector3 dir, float range)
        {
            Vector3 c;
            if (owner != null && Time.time - owner.castPointTime < 1.5f && CastTarget(range, 0f, range * 0.7f, out c)) return c;
            Fighter e = Combat.NearestEnemy(owner, range);
            // The angle uses the flattened offset, so an enemy's height difference does not push
            // it outside the 60° cone.
            Vector3 p = e != null && Vector3.Angle(dir, Combat.Flat(e.transform.position - Pos)) < 60f
                ? e.transform.position : Pos + dir * range * 0.7f;
            // Alinha ao chão INCLINADO. Só encosta no chão dentro de 3u do alvo.
            if (GameBounds.GroundAt != null)
            {
                float gy = GameBounds.GroundAt(p.x, p.z);
                // The point snaps to the ground only when the ground is within 3 units vertically.
                // A target far above or below, such as one on a ledge, keeps its own height.
                if (Mathf.Abs(gy - p.y) < 3f) p.y = gy;
            }
            return p;
        }

        /// <summary>
        /// Collects enemies inside a flat strip starting at Pos along dir. They must lie from 0.3
        /// behind to len + body radius ahead, with a sideways distance of at most width + body
        /// radius. dir must be flat and unit length for the projection to be a distance. For
        /// example, with len 7, width 1.2 and radius 0.5, an enemy 1.5 to the side is hit and one
        /// 1.8 to the side is not.
        /// </summary>
        protected List<Fighter> InLine(Vector3 dir, float len, float width)
        {
            List<Fighter> hits = new List<Fighter>();
            foreach (Fighter e in Combat.Enemies(owner))
            {
                Vector3 d = Combat.Flat(e.transform.position - Pos);
                float along = Vector3.Dot(d, dir);
                // The -0.3 margin still counts enemies standing just behind the caster.
                if (along < -0.3f || along > len + e.bodyRadius) continue;
                if ((d - dir * along).magnitude > width + e.bodyRadius) continue;
                hits.Add(e);
            }
            return hits;
        }
    }

    // ===================== CLASSES CLÁSSICAS =====================

    public class DiscipleWeapon : ClassicJobWeapon
    {
        static readonly Color Holy = new Color(1f, 0.9f, 0.55f);
        /// <summary>
        /// SkillNames and Cd are parallel arrays indexed by skill slot. OwnName and OwnCd clamp the
        /// index to 0..2, so an index of 5 reads slot 2.
        /// </summary>
        static readonly string[] SkillNames = { "Luz Sagrada", "Palma Sagrada", "Círculo Sagrado" };
        static readonly float[] Cd = { 6f, 7f, 12f };
        // As habilidades pertencem ao EMPREGO (própria reserva/cooldown)
        protected override string OwnName(int i) { return SkillNames[Mathf.Clamp(i, 0, 2)]; }
        protected override float OwnCd(int i) { return Cd[Mathf.Clamp(i, 0, 2)]; }
        /// <summary>
        /// Any index other than 1 or 2 gets the first skill's text. OwnSkill likewise falls back to
        /// the first skill.
        /// </summary>
        protected override string OwnDesc(int i)
        {
            if (i == 2) return "Um círculo sagrado em volta fere os inimigos e cura você.";
            if (i == 1) return "Avança com a palma aberta e empurra todos à frente.";
            return "Uma coluna de luz cai no alvo e cura você um pouco.";
        }
        protected override IEnumerator OwnSkill(int i)
        {
            if (i == 2) return HolyCircle();
            if (i == 1) return HolyPalm();
            return HolyLight();
        }

        // 1 - Coluna de luz no alvo. EVOLUÇÃO (CP5): duas colunas.
        IEnumerator HolyLight()
        {
            // The radius 2.6 used by the ring and Combat.Radial matches OwnArea for Luz Sagrada,
            // and the range 10 matches OwnAreaRange. Keep them in step.
            Vector3 dir = LockAim();
            owner.actionMove = 0.2f;
            Vector3 p = Target(dir, 10f);
            owner.Pose(new Vector3(-170f, 0f, 0f), new Vector3(-40f, 0f, -20f),
                       new Vector3(-10f, 0f, 0f), 35f);
            Fx.Ring(p, 2.6f, Holy, 30, 0f, 0.1f, 0.2f, 0.5f);
            Sfx.Play(Snd.UltCharge, 0.35f, 1.7f, 0.06f);
            // The ring acts as a 0.25 s telegraph before any damage lands.
            yield return W(0.25f);
            // Evolução: 2 colunas quando a classe está no CP máximo (5).
            int n = ClassEvo(0) ? 2 : 1;
            // Both columns strike the same point p, 0.4 s apart, so an evolved cast hits a target
            // there twice.
            for (int k = 0; k < n; k++)
            {
                Fx.Pillar(p, Holy, 9f, 1.4f, 0.5f);
                Fx.Burst(p + Vector3.up * 0.5f, Holy, 18, 6f, 0.12f, 0.5f, -1f, 0.6f);
                Fx.Ring(p, 0.3f, Color.white, 22, 8f, 0.15f, 0.18f, 0.35f);
                Combat.Radial(owner, p, 2.6f, H(12f, 0.3f, 2f, true), 6f);
                Sfx.Play(Snd.Gong, 0.6f, 1.4f, 0.06f);
                yield return W(0.4f);
            }
            // The heal comes only after all columns. For example, 215 max HP with HealMul 1 heals
            // 8.6, and a coroutine stopped early heals nothing.
            owner.Heal(owner.maxHp * 0.04f * HealMul, true);
        }

        // 2 - Empurrão de palma (avança empurrando)
        IEnumerator HolyPalm()
        {
            // The hit lands after the dash, at the owner's new position. The dash moves 16 × dir
            // over 0.18 s, and the hit checks a 2.8-unit, 60° arc there.
            Vector3 dir = LockAimAssist(6f, 40f);
            owner.actionMove = 0f;
            owner.Pose(new Vector3(-30f, -10f, 0f), new Vector3(-40f, 20f, 0f),
                       new Vector3(-6f, 25f, 0f), 40f);
            yield return W(0.1f);
            owner.Pose(new Vector3(-92f, -5f, 0f), new Vector3(-30f, 20f, -10f),
                       new Vector3(16f, -20f, 0f), 80f);
            owner.Dash(dir * 16f, 0.18f);
            Sfx.Play(Snd.Dash, 0.8f, 1.1f, 0.06f);
            yield return W(0.15f);
            Fx.Burst(Pos + Vector3.up + dir * 1.2f, Holy, 16, 7f, 0.12f, 0.35f, 0f, 0.6f);
            Fx.SlashArc(Pos, dir, 2.6f, 80f, Holy, 1.1f, false, 0.14f, 0f);
            Combat.Arc(owner, Pos, dir, 2.8f, 60f, H(11f, 0.45f, 0f, true), 15f);
            Fx.Shake(0.25f, 0.1f);
            Sfx.Play(Snd.Hit, 0.9f, 0.9f, 0.06f);
            // Evolução: o empurrão vira uma onda de luz em linha reta (mais
            // longe) quando a classe está no CP máximo.
            if (ClassEvo(1))
            {
                Fx.Line(Pos + Vector3.up, dir, 7f, Holy);
                // The evolved wave is a 7-long, 1.2-wide strip from the post-dash position, in
                // addition to the arc hit.
                Combat.Line(owner, Pos, dir, 7f, 1.2f, H(7f, 0.2f, 0f, false), 8f);
            }
            yield return W(0.2f);
        }

        // 3 - Círculo sagrado (AoE em volta, cura você)
        IEnumerator HolyCircle()
        {
            // Three pulses, 0.35 s apart, each centred on the owner's current Pos, so the circle
            // follows the caster.
            LockAim();
            owner.actionMove = 0.3f;
            owner.Pose(new Vector3(-150f, 40f, 0f), new Vector3(-150f, -40f, 0f),
                       new Vector3(-8f, 0f, 0f), 30f);
            Sfx.Play(Snd.Gong, 0.7f, 1.1f, 0.06f);
            // Evolução: as auras CURAM TAMBÉM os aliados próximos.
            bool evo = ClassEvo(2);
            for (int k = 0; k < 3; k++)
            {
                Fx.Ring(Pos, 4.5f, Holy, 40, 0f, 0.1f, 0.2f, 0.45f);
                Fx.Ground(Pos, 4.5f, Holy, 0.6f);
                Combat.Radial(owner, Pos, 4.5f, H(6f, 0.15f, 0f, false), 3f);
                // Each pulse heals 3%, or 9% over the cast. The second argument is true only on
                // the first pulse.
                owner.Heal(owner.maxHp * 0.03f * HealMul, k == 0);
                if (evo)
                    foreach (Fighter a in Allies(5.5f))
                        if (a != owner) a.Heal(a.maxHp * 0.03f * HealMul, true);
                yield return W(0.35f);
            }
        }
    }

    public class RogueWeapon : ClassicJobWeapon
    {
        static readonly Color Venom = new Color(0.55f, 1f, 0.45f);
        static readonly Color Shadow = new Color(0.6f, 0.45f, 0.95f);
        static readonly string[] SkillNames = { "Lâmina Venenosa", "Passo Sombrio", "Tempestade de Lâminas" };
        static readonly float[] Cd = { 6f, 8f, 13f };
        // As habilidades pertencem ao EMPREGO (própria reserva/cooldown)
        protected override string OwnName(int i) { return SkillNames[Mathf.Clamp(i, 0, 2)]; }
        protected override float OwnCd(int i) { return Cd[Mathf.Clamp(i, 0, 2)]; }
        protected override string OwnDesc(int i)
        {
            if (i == 2) return "Gira com as lâminas cortando tudo em volta várias vezes.";
            if (i == 1) return "Some e reaparece à frente cortando quem estiver no caminho.";
            return "Dois cortes rápidos que envenenam.";
        }
        protected override IEnumerator OwnSkill(int i)
        {
            if (i == 2) return BladeStorm();
            if (i == 1) return ShadowStep();
            return VenomBlade();
        }

        // Alcance das habilidades corpo-a-corpo de cada emprego
        float Reach { get { return ClassicId == 11 ? 1.3f : (ClassicId == 7 ? 1.1f : 1f); } }

        // 1 - Corte venenoso duplo
        IEnumerator VenomBlade()
        {
            // Two slashes alternate sides, side +1 then -1, and mirror the pose and arc tilt. The
            // hit set receives each arc's targets, which are then poisoned with rate 3, or 5 when
            // evolved, and duration 4.
            Vector3 want = LockAim();
            owner.actionMove = 0.3f;
            HashSet<Fighter> hit = new HashSet<Fighter>();
            // Evolução: o veneno aperta mais dano (mais letal).
            float dps = ClassEvo(0) ? 5f : 3f;
            for (int k = 0; k < 2; k++)
            {
                float side = k == 0 ? 1f : -1f;
                owner.Pose(new Vector3(-120f, 50f * side, 0f), new Vector3(-60f, -30f * side, 0f),
                           new Vector3(-4f, 25f * side, 0f), 60f);
                yield return W(0.06f);
                owner.Pose(new Vector3(-50f, -50f * side, 0f), new Vector3(-50f, 30f * side, 0f),
                           new Vector3(10f, -25f * side, 0f), 80f);
                owner.Dash(want * 6f, 0.07f);
                Fx.SlashArc(Pos, want, 2.5f * Reach, 120f, Venom, 1.05f, k == 1, 0.14f, side * 0.8f);
                Sfx.Play(Snd.Slash, 0.9f, 1.25f + k * 0.1f, 0.06f);
                // Clearing the set per swing lets the same enemy be poisoned by both slashes.
                hit.Clear();
                Combat.Arc(owner, Pos, want, 2.6f * Reach, 70f, H(7f, 0.15f, 0f, false), 3f, hit);
                foreach (Fighter e in hit)
                {
                    e.Poison(dps, 4f, owner);
                    Fx.Burst(e.transform.position + Vector3.up, Venom, 6, 3f, 0.08f, 0.4f, 2f, 0.6f);
                }
                yield return W(0.1f);
            }
            yield return W(0.12f);
        }

        // 2 - Passo sombrio (teleporta à frente cortando)
        IEnumerator ShadowStep()
        {
            // invuln uses Max, so an existing longer invulnerability is never shortened. The dash
            // covers 30 × want over 0.2 s.
            Vector3 want = LockAimAssist(8f, 35f);
            owner.actionMove = 0f;
            Vector3 start = Pos;
            Fx.Afterimage(owner.model, Shadow, 0.4f);
            Fx.Burst(Pos + Vector3.up, Shadow, 14, 5f, 0.12f, 0.4f, 0f, 0.6f);
            owner.invuln = Mathf.Max(owner.invuln, 0.3f);
            owner.Pose(new Vector3(-60f, -20f, 0f), new Vector3(-60f, 20f, 0f), new Vector3(20f, 0f, 0f), 60f);
            Sfx.Play(Snd.Blink, 0.8f, 1.2f, 0.06f);
            owner.Dash(want * 30f, 0.2f);
            yield return W(0.2f);
            // The damage line uses the distance actually travelled, not the intended one, so a
            // dash stopped early cuts a shorter path. The line is extended by 0.5.
            float len = Combat.Flat(Pos - start).magnitude;
            Fx.Line(start + Vector3.up, want, len, Shadow);
            // The arc faces -want, back along the path just crossed.
            Fx.SlashArc(Pos, -want, 2.4f * Reach, 120f, Shadow);
            Combat.Line(owner, start, want, len + 0.5f, 1.2f, H(12f, 0.25f, 0f, true), 5f);
            Sfx.Play(Snd.Slash, 0.9f, 0.9f, 0.06f);
            // Evolução: um 2º corte pelo mesmo caminho.
            if (ClassEvo(1))
            {
                // The evolved second cut replays the stored start and length 0.3 s later, even
                // though the owner may have moved on.
                yield return W(0.3f);
                Fx.Line(start + Vector3.up * 0.8f, want, len, Color.white);
                Combat.Line(owner, start, want, len + 0.5f, 1.2f, H(8f, 0.2f, 0f, false), 3f);
                Sfx.Play(Snd.Slash, 0.8f, 1.3f, 0.06f);
            }
            yield return W(0.12f);
        }

        // 3 - Tempestade de lâminas (atordoa quem chegar perto)
        IEnumerator BladeStorm()
        {
            // R is 3.2 × Reach, or 4 × Reach when evolved.
            Vector3 want = LockAim();
            owner.actionMove = 0.45f;
            // Evolução: R maior, alcançando mais longe.
            float R = (ClassEvo(2) ? 4f : 3.2f) * Reach;
            float yaw = Quaternion.LookRotation(want).eulerAngles.y;
            Sfx.Play(Snd.HeavySwing, 0.8f, 1.3f, 0.06f);
            // Ten steps turn the facing 72° each, 720° in total, over about 0.7 s. No hit set is
            // passed, so an enemy in range may be struck on each step.
            for (int k = 0; k < 10; k++)
            {
                Vector3 ddir = Quaternion.Euler(0f, yaw + k * 72f, 0f) * Vector3.forward;
                owner.facing = ddir;
                owner.Pose(new Vector3(-85f, -70f, 0f), new Vector3(-85f, 70f, 0f),
                           new Vector3(0f, 0f, 0f), 90f);
                Fx.SlashArc(Pos, ddir, R, 70f, k % 2 == 0 ? FxColor : Color.white, 1f, false);
                Combat.Radial(owner, Pos, R, H(4.5f, 0.1f, 0f, false), 2f);
                if (k % 2 == 0)
                    Sfx.Play(Snd.Slash, 0.6f, Random.Range(1.2f, 1.5f), 0.06f);
                yield return W(0.07f);
            }
            // The facing is restored to the locked aim once the spin ends.
            owner.facing = want;
            yield return W(0.15f);
        }
    }

    public class ArcherWeapon : ClassicJobWeapon
    {
        static readonly Color Leaf = new Color(0.6f, 1f, 0.55f);
        static readonly string[] SkillNames = { "Tiro Perfurante", "Chuva de Flechas", "Salto Certeiro" };
        /// <summary>
        /// The cooldowns follow slot order, so Chuva de Flechas in slot 1 has 10 and Salto Certeiro
        /// in slot 2 has 8.
        /// </summary>
        static readonly float[] Cd = { 6f, 10f, 8f };
        // As habilidades pertencem ao EMPREGO (própria reserva/cooldown)
        protected override string OwnName(int i) { return SkillNames[Mathf.Clamp(i, 0, 2)]; }
        protected override float OwnCd(int i) { return Cd[Mathf.Clamp(i, 0, 2)]; }
        protected override string OwnDesc(int i)
        {
            if (i == 2) return "Salta para trás e atira uma rajada para a frente.";
            if (i == 1) return "Flechas caem do céu numa área por um tempo.";
            return "Um tiro que atravessa a linha inteira.";
        }
        protected override IEnumerator OwnSkill(int i)
        {
            if (i == 2) return LeapShot();
            if (i == 1) return ArrowRain();
            return PierceShot();
        }

        // 1 - Flecha perfurante (passa por todos)
        IEnumerator PierceShot()
        {
            Vector3 dir = LockAimAssist(14f, 25f);
            owner.actionMove = 0.1f;
            owner.Pose(new Vector3(-90f, -10f, 0f), new Vector3(-90f, 30f, 0f), new Vector3(0f, 30f, 0f), 40f);
            Sfx.Play(Snd.UltCharge, 0.3f, 1.8f, 0.06f);
            yield return W(0.22f);
            owner.Pose(new Vector3(-90f, -10f, 0f), new Vector3(-70f, 40f, 0f), new Vector3(4f, 20f, 0f), 80f);
            // A short recoil dash backward starts as the shot fires, so every line begins from the
            // recoil position.
            owner.Dash(-dir * 4f, 0.08f);
            // Evolução: 3 flechas em leque quando a classe está no CP máximo (5).
            int fl = ClassEvo(0) ? 3 : 1;
            for (int k = 0; k < fl; k++)
            {
                // With three arrows, the angles are (k-1) × 12, giving -12°, 0° and +12°. A single
                // arrow uses dir unchanged.
                Vector3 ddir = fl == 1 ? dir : Quaternion.Euler(0f, (k - 1) * 12f, 0f) * dir;
                Fx.Line(Pos + Vector3.up * 1.2f, ddir, 14f, FxColor);
                Fx.Line(Pos + Vector3.up * 1.25f, ddir, 14f, Color.white);
                Combat.Line(owner, Pos, ddir, 14f, 0.9f, H(14f, 0.25f, 0f, true), 6f);
            }
            Sfx.Play(Snd.Bolt, 1f, 0.8f, 0.06f);
            Fx.Shake(0.2f, 0.08f);
            yield return W(0.2f);
        }

        // 2 - Chuva de flechas no raio do alvo
        IEnumerator ArrowRain()
        {
            Vector3 dir = LockAim();
            owner.actionMove = 0.3f;
            // The range 12 and radius 3.6 match OwnAreaRange and OwnArea for Chuva de Flechas. The
            // rain stays at p even if the owner moves.
            Vector3 p = Target(dir, 12f);
            // Evolução: desacelera quem estiver na chuva.
            bool evo = ClassEvo(1);
            owner.Pose(new Vector3(-160f, 0f, 0f), new Vector3(-150f, 20f, 0f),
                       new Vector3(-14f, 0f, 0f), 40f);
            Fx.Line(Pos + Vector3.up * 1.6f, Vector3.up, 8f, FxColor);
            Sfx.Play(Snd.Bolt, 0.8f, 1.3f, 0.06f);
            yield return W(0.3f);
            Fx.Ring(p, 3.6f, FxColor, 36, 0f, 0.1f, 0.2f, 1.4f);
            // Eight ticks, 0.15 s apart, each deal one Radial at p. The four random streaks per
            // tick are visual only.
            for (int k = 0; k < 8; k++)
            {
                for (int s = 0; s < 4; s++)
                {
                    Vector2 off = Random.insideUnitCircle * 3.6f;
                    Vector3 sp = p + new Vector3(off.x, 0f, off.y);
                    // Each streak starts 7 up and 0.6 to the right and is slanted back by the same
                    // amounts over length 7, so it ends at sp.
                    Fx.Line(sp + Vector3.up * 7f + Vector3.right * 0.6f,
                            (Vector3.down * 7f - Vector3.right * 0.6f).normalized,
                            7f, s % 2 == 0 ? FxColor : Color.white);
                    Fx.Burst(sp, FxColor, 2, 2f, 0.06f, 0.2f, 2f, 0.6f);
                }
                Combat.Radial(owner, p, 3.6f, H(3.5f, 0.08f, 0f, false), 1f);
                if (evo)
                    foreach (Fighter e in Combat.Enemies(owner))
                        if (Combat.Flat(e.transform.position - p).magnitude < 3.6f + e.bodyRadius)
                            e.Slow(1.2f);
                if (k % 2 == 0)
                    Sfx.Play(Snd.Hit, 0.4f, Random.Range(1.3f, 1.6f), 0.06f);
                yield return W(0.15f);
            }
        }

        // 3 - Salto certeiro: pula pra trás e dispara rajada
        IEnumerator LeapShot()
        {
            Vector3 dir = LockAim();
            owner.actionMove = 0f;
            // The leap gives upward speed 5 and a backward dash of 14 over 0.22 s, with at least
            // 0.25 s of invulnerability.
            owner.invuln = Mathf.Max(owner.invuln, 0.25f);
            owner.Pose(new Vector3(-90f, 0f, 0f), new Vector3(-90f, 30f, 0f), new Vector3(-20f, 0f, 0f), 50f);
            owner.vy = 5f;
            owner.Dash(-dir * 14f, 0.22f);
            Sfx.Play(Snd.Dash, 0.8f, 1.2f, 0.06f);
            Fx.Burst(Pos + Vector3.up * 0.2f, new Color(0.8f, 0.75f, 0.65f), 8, 3f, 0.12f, 0.4f, 2f, 0.6f);
            yield return W(0.2f);
            // Evolução: rajada com mais flechas quando a classe está no CP máximo.
            int shots = ClassEvo(2) ? 7 : 5;
            // The origin is taken after the 0.2 s wait, from where the leap has carried the owner.
            // The fan still uses the aim locked before the leap.
            Vector3 origin = Pos + Vector3.up * 1.3f + dir * 0.6f;
            for (int k = 0; k < shots; k++)
            {
                // Shots are spread evenly around dir at 9° steps. Five shots give -18° to +18°,
                // and seven give -27° to +27°.
                Vector3 sd = Quaternion.Euler(0f, (k - (shots - 1) / 2f) * 9f, 0f) * dir;
                Projectile.Spawn(owner, origin, sd * 28f, 0.28f, H(6f, 0.15f, 0f, false), 4f,
                                 FxColor, 0.25f, 0.9f);
            }
            Sfx.Play(Snd.Bolt, 0.9f, 1.1f, 0.06f);
            yield return W(0.25f);
        }
    }

    public class ArtistWeapon : ClassicJobWeapon
    {
        static readonly Color Song = new Color(1f, 0.55f, 0.85f);
        static readonly string[] SkillNames = { "Nota Cortante", "Passo de Dança", "Crescendo" };
        static readonly float[] Cd = { 5f, 8f, 12f };
        // As habilidades pertencem ao EMPREGO (própria reserva/cooldown)
        protected override string OwnName(int i) { return SkillNames[Mathf.Clamp(i, 0, 2)]; }
        protected override float OwnCd(int i) { return Cd[Mathf.Clamp(i, 0, 2)]; }
        protected override string OwnDesc(int i)
        {
            if (i == 2) return "Ondas de som crescem em volta e empurram todos.";
            if (i == 1) return "Dança girando para a frente, acertando quem passar.";
            return "Notas de som cortantes em leque.";
        }
        protected override IEnumerator OwnSkill(int i)
        {
            if (i == 2) return Crescendo();
            if (i == 1) return DanceStep();
            return CuttingNote();
        }

        // 1 - Nota cortante (leque de notas)
        IEnumerator CuttingNote()
        {
            Vector3 dir = LockAim();
            owner.actionMove = 0.4f;
            owner.Pose(new Vector3(-100f, -20f, 0f), new Vector3(-60f, 30f, 0f), new Vector3(0f, 20f, 0f), 45f);
            yield return W(0.12f);
            owner.Pose(new Vector3(-80f, 30f, 0f), new Vector3(-60f, 30f, 0f),
                       new Vector3(8f, -15f, 0f), 70f);
            // Evolução: o leque de notas fica MAIOR (mais notas).
            int notes = ClassEvo(0) ? 5 : 3;
            Vector3 origin = Pos + Vector3.up * 1.2f + dir * 0.7f;
            for (int k = 0; k < notes; k++)
            {
                // Notes are spaced 14° apart around dir. Three give -14°, 0° and +14°, and five
                // give -28° to +28°. Colours alternate by index.
                Vector3 nd = Quaternion.Euler(0f, (k - (notes - 1) / 2f) * 14f, 0f) * dir;
                Projectile.Spawn(owner, origin, nd * 22f, 0.32f, H(7f, 0.15f, 0f, false), 4f,
                                 k % 2 == 0 ? Song : Color.white, 0.32f);
            }
            Fx.Burst(origin, Song, 10, 4f, 0.1f, 0.3f, 14f);
            Sfx.Play(Snd.Zap, 0.7f, 1.5f, 0.06f);
            yield return W(0.2f);
        }

        // 2 - Passo de dança em giro (avança acertando quem passar)
        IEnumerator DanceStep()
        {
            Vector3 want = LockAimAssist(7f, 40f);
            owner.actionMove = 0f;
            bool evo = ClassEvo(1);
            HashSet<Fighter> hit = new HashSet<Fighter>();
            float yaw = Quaternion.LookRotation(want).eulerAngles.y;
            // The 18 × want dash lasts 0.36 s, the same as nine steps of 0.04 s, so the spin
            // covers the whole dash.
            owner.Dash(want * 18f, 0.36f);
            Sfx.Play(Snd.Dash, 0.7f, 1.3f, 0.06f);
            for (int k = 0; k < 9; k++)
            {
                // Evolução: invencível durante a dança (corta tudo que estiver
                // à frente sem tomar dano).
                if (evo) owner.invuln = Mathf.Max(owner.invuln, 0.08f);
                // The facing advances 80° per step, 720° over nine steps.
                owner.facing = Quaternion.Euler(0f, yaw + k * 80f, 0f) * Vector3.forward;
                owner.Pose(new Vector3(-100f, 60f, 0f), new Vector3(-100f, -60f, 0f),
                           new Vector3(0f, 0f, 0f), 90f);
                Fx.Mote(Pos + Vector3.up * 1.2f + Random.insideUnitSphere * 0.6f,
                        Vector3.up, Color.white, Song, 0.12f, 0.4f);
                // Unlike VenomBlade, this one hit set is shared by all nine pulses and never
                // cleared.
                Combat.Radial(owner, Pos, 2.2f, H(8f, 0.2f, 0f, false), 4f, hit);
                yield return W(0.04f);
            }
            owner.facing = want;
            Fx.Ring(Pos, 0.3f, Song, 22, 6f, 0.15f, 0.15f, 0.3f);
            yield return W(0.15f);
        }

        // 3 - Crescendo (3 ondas em volta com mais força; EVOLUÇÃO: atordoam mais)
        IEnumerator Crescendo()
        {
            LockAim();
            owner.actionMove = 0.1f;
            owner.Pose(new Vector3(-170f, 30f, 0f), new Vector3(-170f, -30f, 0f),
                       new Vector3(-10f, 0f, 0f), 35f);
            Sfx.Play(Snd.UltCharge, 0.5f, 1.4f, 0.06f);
            yield return W(0.2f);
            // Evolução: as ondas ATORDOAM por mais tempo quem atingem.
            float stun = ClassEvo(2) ? 0.7f : 0.35f;
            HashSet<Fighter> hit = new HashSet<Fighter>();
            for (int k = 0; k < 3; k++)
            {
                // Waves grow outward to radii 3, 5 and 7. Damage rises 7, 9, 11 and the last
                // argument rises 8, 11, 14. All three share one hit set.
                float r = 3f + k * 2f;
                Fx.Ring(Pos, 0.4f, k == 1 ? Color.white : Song, 36, r * 2.2f, 0.18f, 0.22f, 0.4f);
                Fx.Shockwave(Pos, r, Song, 0.6f + k * 0.2f);
                Combat.Radial(owner, Pos, r, H(7f + k * 2f, stun, 0f, false), 8f + k * 3f, hit);
                Sfx.Play(Snd.Gong, 0.6f, 1.1f + k * 0.15f, 0.06f);
                Fx.Shake(0.15f + k * 0.08f, 0.1f);
                yield return W(0.22f);
            }
        }
    }
}
