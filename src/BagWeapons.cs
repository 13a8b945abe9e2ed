/*
 * Defines a set of kitchen-themed weapons. A static registry turns numeric ids into weapon
 * instances and caches their icons. BagSquash briefly squashes and stretches a character model and
 * then restores it. The abstract BagWeapon base adds score-scaled damage, fallback hand positions,
 * speech and effects shown only to the owner, area queries around a point, and shared throw poses.
 * The rolling pin and the knitting needles each run a three-step basic combo, two skills and an
 * ultimate as coroutines that drive poses and call Combat, Fx, Sfx and BagProj. Each projectile
 * has its fields set before Send is called.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SelvaNex;

namespace SelvaNex
{
    public static class BagWeapons
    {
        /// <summary>
        /// Offset that Create and Icon both subtract, so id 100 becomes index 0 and id 107 becomes
        /// index 7.
        /// </summary>
        public const int First = 100;

        /// <summary>
        /// Index i names the weapon built by case i in Create, and the last entry matches the
        /// default branch.
        /// </summary>
        public static readonly string[] Names = { "Rolo de Massa", "Agulhas de Tricô", "Saco de Migalhas", "Tampa de Panela", "Varinha de Estagiário", "Halteres", "Pau de Selfie", "Frigideira" };
        /// <summary>
        /// Lazy cache keyed by the full id, not the zero-based index, and filled only through Icon.
        /// </summary>
        static readonly Dictionary<int, Texture2D> icons = new Dictionary<int, Texture2D>();

        /// <summary>
        /// Any id outside 100 to 106 falls to the default branch. For example, 99 gives -1 and 108
        /// gives 8, and both build BagFryingPan.
        /// </summary>
        public static Weapon Create(int id)
        {
            switch (id - First)
            {
                case 0: return new BagRollingPin();
                case 1: return new BagNeedles();
                case 2: return new BagCrumbs();
                case 3: return new BagPanLid();
                case 4: return new BagWand();
                case 5: return new BagDumbbells();
                case 6: return new BagSelfie();
                default: return new BagFryingPan();
            }
        }

        /// <summary>Armas que usam escudo de cozinha na mão esquerda também.</summary>
        public static bool Dual(int id) { return id == 101 || id == 105; }

        /// <summary>
        /// Builds each icon at most once while it stays alive, passing BagIcons the zero-based
        /// index.
        /// </summary>
        public static Texture2D Icon(int id)
        {
            // The t != null check uses Unity's overloaded null test, so a destroyed texture still
            // in the cache counts as missing and is rebuilt.
            if (icons.TryGetValue(id, out Texture2D t) && t != null) return t;
            icons[id] = t = BagIcons.Weapon(id - First);
            return t;
        }
    }

    /// <summary>Esmaga a escala do boneco e volta — chamado pelo próprio personagem.</summary>
    public class BagSquash : MonoBehaviour
    {
        /// <summary>
        /// Reuses one component per root, adding it on first use, and does nothing in batch mode. A
        /// new call during a running squash restarts the curve with the new amount.
        /// </summary>
        public static void Play(Transform root, float amount, float dur = 0.22f)
        {
            if (root == null || Application.isBatchMode) return;
            var s = root.GetComponent<BagSquash>();
            if (s == null) s = root.gameObject.AddComponent<BagSquash>();
            // The rest scale is captured only once, so a call made mid-squash does not save a
            // distorted scale as the rest pose.
            if (!s.init) { s.baseScale = root.localScale; s.init = true; }
            // The duration is floored at 0.05 s so the division in Update stays finite.
            s.t = 0f; s.dur = Mathf.Max(0.05f, dur); s.amount = amount;
            s.enabled = true;
        }

        Vector3 baseScale;
        float t, dur, amount;
        bool init;

        /// <summary>
        /// Runs only while enabled; Play switches it on and the last frame switches it off.
        /// </summary>
        void Update()
        {
            t += Time.deltaTime;
            float k = Mathf.Clamp01(t / dur);
            // The curve is zero at both ends and peaks near the middle. For example, k=0 gives 0,
            // k=0.25 gives about 0.60, k=0.5 gives 0.825 and k=1 gives 0, with a slight second
            // bulge from the 2π term.
            float wob = Mathf.Sin(k * Mathf.PI) * (1f - k * 0.35f) - Mathf.Sin(k * Mathf.PI * 2f) * 0.18f * k;
            float a = amount * wob;
            // A positive a shortens y and widens x and z by 0.6a, while a negative amount
            // stretches instead. For example, amount 0.18 at peak 0.825 gives a≈0.149, so y is
            // ×0.85 and x and z are ×1.09.
            transform.localScale = new Vector3(baseScale.x * (1f + a * 0.6f), baseScale.y * (1f - a), baseScale.z * (1f + a * 0.6f));
            // Snaps exactly back to the rest scale so rounding in the curve never leaves a
            // residue.
            if (k >= 1f) { transform.localScale = baseScale; enabled = false; }
        }
    }

    /// <summary>Base das armas de cozinha: ataques básicos, desenho da mão e balões de fala.</summary>
    public abstract class BagWeapon : Weapon
    {
        /// <summary>Descrição das duas skills e da suprema (mostrada no painel via UltDesc/Desc).</summary>
        protected abstract string[] SkillDescs { get; }
        /// <summary>
        /// Starts at 6 so no quote can play before six seconds of game time. After that, MaybeQuote
        /// pushes it 7 s ahead of each quote.
        /// </summary>
        float quoteT = 6f;

        protected override bool UseKit { get { return false; } }
        /// <summary>
        /// Any index above 1 maps to the second description; index 2 is reserved for UltDesc.
        /// </summary>
        protected override string OwnDesc(int i) { return SkillDescs[Mathf.Clamp(i, 0, 1)]; }
        public override string UltDesc { get { return SkillDescs[2]; } }

        /// <summary>
        /// Scales every hit built through HB, and therefore through Throw. Fornada also multiplies
        /// its explosion damage by it directly.
        /// </summary>
        protected virtual float BonusMult { get { return 1f; } }

        /// <summary>Falas soltas de vez em quando; null = nenhuma.</summary>
        protected virtual string[] Quotes { get { return null; } }

        /// <summary>HitInfo com dano ajustado pelo bônus de score.</summary>
        protected HitInfo HB(float dmg, float stun, float launch = 0f, bool heavy = false)
        { return H(dmg * BonusMult, stun, launch, heavy); }

        /// <summary>
        /// Falls back to a point 1.3 above Pos when there is no model or no hand bone. HandL does
        /// the same.
        /// </summary>
        protected Vector3 HandR { get { return owner.model != null && owner.model.handR != null ? owner.model.handR.position : Pos + Vector3.up * 1.3f; } }
        protected Vector3 HandL { get { return owner.model != null && owner.model.handL != null ? owner.model.handL.position : Pos + Vector3.up * 1.3f; } }
        protected Vector3 Chest { get { return Pos + Vector3.up * 1.25f; } }

        /// <summary>Só o jogador local (que não é monstro) dono da arma.</summary>
        protected bool Mine { get { return owner != null && owner.isLocal && !owner.isMonster; } }

        /// <summary>Cria o projétil com o dano ajustado pelo bônus.</summary>
        protected BagProj Throw(BagKind k, Vector3 from, Vector3 vel, float dmg, float stun, float life, float scale = 1f)
        { return BagProj.Fire(owner, k, from, vel, HB(dmg, stun), life, scale); }

        /// <summary>Balão de fala sobre o personagem — só no jogo do dono.</summary>
        protected void Say(string text, float dur = 1.8f)
        {
            // Balloons appear only on the owning local non-monster player's screen.
            if (!Mine) return;
            BagFx.Say(owner.transform, text, FxColor, dur, 2.7f, false);
        }

        /// <summary>Solta uma fala sua de vez em quando — só no seu jogo, para não poluir os outros.</summary>
        protected void MaybeQuote(float chance = 0.35f)
        {
            // Returns early when there are no quotes or when the player is not the owner.
            if (Quotes == null || Quotes.Length == 0 || !Mine) return;
            // The call is rejected when the roll is above chance, so 0.35 passes about 35% of the
            // time once the cooldown has passed.
            if (Time.time < quoteT || UnityEngine.Random.value > chance) return;
            // The cooldown is set only when a quote actually plays, so failed rolls do not delay
            // the next try.
            quoteT = Time.time + 7f;
            Say(Quotes[UnityEngine.Random.Range(0, Quotes.Length)], 2f);
        }
        /// <summary>Onomatopeia estourada no ponto — só no jogo do dono.</summary>
        protected void Boom(Vector3 at, string word, float size = 1f)
        {
            if (!Mine) return;
            BagFx.Boom(at, word, FxColor, size);
        }

        /// <summary>Esmaga o próprio personagem um instante e volta — golpe pesado, pisada, arremesso duplo.
        /// Cada cliente faz na própria cópia do boneco, então todo mundo vê.</summary>
        protected void Squash(float amount, float dur = 0.22f)
        {
            // Unlike Say and Boom there is no Mine check here, so every client squashes its own
            // copy of the model.
            if (owner != null && owner.model != null) BagSquash.Play(owner.model.root, amount, dur);
        }

        // ---------------------------------------------------------------- mira nos monstros

        /// <summary>Onde o golpe cai de verdade, com ajuda de mira dentro do alcance e do cone.</summary>
        protected Vector3 AimAt(float range = 14f, float cone = 28f) { return LockAimAssist(range, cone); }

        /// <summary>Monstros dentro de um raio a partir de qualquer ponto.
        /// <see cref="Combat.Enemies"/> cobre os remotos também.</summary>
        protected List<Fighter> EnemiesIn(Vector3 c, float r)
        {
            // Uses flat distance and adds each enemy's body radius, with r scaled by skillArea.
            // For example, r 2.6 with skillArea 1.5 becomes 3.9, so an enemy of radius 0.5 at flat
            // distance 4.3 is included.
            var list = new List<Fighter>();
            // skillArea aumenta o raio das habilidades de área: explosões, chovaredas e varreduras.
            if (owner != null && owner.skillArea != 1f) r *= owner.skillArea;
            foreach (var f in Combat.Enemies(owner))
                if (Combat.Flat(f.transform.position - c).magnitude <= r + f.bodyRadius) list.Add(f);
            return list;
        }

        /// <summary>Alvo mais perto de um ponto, ou null.</summary>
        protected Fighter NearestTo(Vector3 c, float r)
        {
            // Compares squared full 3D distance with no body radius and no skillArea. Seeding bd
            // with r*r excludes anything at or beyond r.
            Fighter best = null;
            float bd = r * r;
            foreach (var f in Combat.Enemies(owner))
            { float d = (f.transform.position - c).sqrMagnitude; if (d < bd) { bd = d; best = f; } }
            return best;
        }

        /// <summary>Apoia o ponto no chão do cenário — nada de fita/nuvem flutuando.</summary>
        protected static Vector3 Ground(Vector3 p)
        {
            // Without a GroundAt callback the point keeps its original height.
            if (GameBounds.GroundAt != null) p.y = GameBounds.GroundAt(p.x, p.z);
            return p;
        }

        /// <summary>Marca o item da mão com um pivô "BagLook" para que ele mantenha o visual próprio.</summary>
        protected void Mark(Transform socket)
        {
            // Adds a "BagLook" pivot with an OwnLook component at the socket origin.
            VoxelFactory.Pivot(socket, Vector3.zero, "BagLook").gameObject.AddComponent<ItemStyle.OwnLook>();
        }

        /// <summary>Pose de arremesso: mão de cima, braço para trás e antebraço a 90° por baixo.</summary>
        protected void PoseThrowWind(float speed = 34f)
        { owner.Pose(new Vector3(-165, +25, 0), new Vector3(-40, 0, -28), new Vector3(-8, 32, 0), speed); }
        /// <summary>
        /// The release half of the throw, played after PoseThrowWind and a short wait.
        /// </summary>
        protected void PoseThrowGo(float speed = 70f)
        { owner.Pose(new Vector3(-62, -12, 0), new Vector3(10, 0, -22), new Vector3(16, -28, 0), speed); }
        /// <summary>
        /// Both arms raised high, used at the start of the ultimates.
        /// </summary>
        protected void PoseCheer(float speed = 30f)
        { owner.Pose(new Vector3(-172, +18, 0), new Vector3(-172, -18, 0), new Vector3(-10, 0, 0), speed); }
    }

    // =====================================================================
    //  ROLO DE MASSA
    // =====================================================================
    public class BagRollingPin : BagWeapon
    {
        public override string Name { get { return "Rolo de Massa"; } }
        public override string Description
        { get { return "Bate como massa de pão: rolada para os lados e uma pancada que levanta farinha para todo lado."; } }
        public override Color FxColor { get { return new Color(1f, 0.93f, 0.72f); } }
        public override string[] AbilityNames { get { return new[] { "Rolada", "Baguete Bumerangue", "Nuvem de Farinha", "Fornada Infinita" }; } }
        protected override string[] SkillDescs
        {
            get
            {
                return new[]
                {
                    "Arremessa uma baguete girando que vai, atravessa todo mundo e volta para a mão.",
                    "Bate o rolo no chão e solta uma nuvem de farinha: dano em volta e os monstros ficam lentos (não enxergam nada).",
                    "SUPREMA: pães, croissants e baguetes chovem do céu por 4 s em volta de você. Cada um explode em migalhas e te cura um pouquinho.",
                };
            }
        }
        /// <summary>
        /// Two cooldowns, one per skill.
        /// </summary>
        public override float[] CooldownMax { get { return new[] { 5.5f, 8f }; } }
        public override float MoveSpeed { get { return 6.3f; } }
        public override float MaxHp { get { return 265f; } }
        public override float PreferredRange { get { return 2.3f; } }

        protected override string[] Quotes
        {
            get { return new[] { "Massa boa é massa batida!", "Olha o pão quentinho!", "Quem pediu bisnaguinha?", "Fermento na veia!" }; }
        }

        /// <summary>
        /// Shared tint for all the rolling pin's flour bursts and rings.
        /// </summary>
        static readonly Color Flour = new Color(1f, 0.98f, 0.94f);

        /// <summary>
        /// Stores golden, marks the socket, and places the pin 0.44 forward along the hand socket.
        /// </summary>
        public override void BuildModel(Transform socket, bool golden)
        {
            this.golden = golden;
            Mark(socket);
            BagProps.RollingPin(socket, new Vector3(0f, 0f, 0.44f), Quaternion.identity);
        }

        /// <summary>
        /// Steps 0 and 1 are mirrored side sweeps, with s flipping the yaw signs. Step 2, or any
        /// higher value, does the ground slam.
        /// </summary>
        protected override IEnumerator Basic(int step)
        {
            Vector3 dir = AimAt(5f, 40f);
            owner.actionMove = 0.25f;
            if (step < 2)
            {
                float s = step == 0 ? 1f : -1f;
                owner.Pose(new Vector3(-118, +72 * s, 0), new Vector3(-36, 0, -24), new Vector3(0, 34 * s, 0), 32);
                yield return W(0.12f);
                owner.Pose(new Vector3(-84, -64 * s, 0), new Vector3(14, 0, -22), new Vector3(10, -34 * s, 0), 60);
                owner.Dash(dir * 4f, 0.08f);
                Sfx.Play(Snd.HeavySwing, 0.65f, 1.3f, 0.06f);
                Fx.SlashArc(Pos, dir, 2.1f, 140f, FxColor, 1.05f, s < 0f, 0.2f, 0.25f);
                // The flour puff and hit sound play only when the arc reports at least one hit.
                if (Combat.Arc(owner, Pos, dir, 2.8f, 72f, HB(9f, 0.22f), 7f) > 0)
                {
                    Sfx.Play(Snd.Hit, 0.55f, 1.15f, 0.06f);
                    Fx.Burst(Pos + dir * 1.6f + Vector3.up, Flour, 6, 4.0f, 0.12f, 0.4f, 4.0f, 0.6f);
                }
                yield return W(0.22f);
                yield break;
            }
            // 3º toque: levanta o rolo e esmaga no chão
            owner.Pose(new Vector3(-176, 0, 0), new Vector3(-90, 0, -30), new Vector3(-20, 0, 0), 30);
            // A negative squash stretches the body upward during the wind-up. The positive one at
            // impact flattens it.
            Squash(-0.12f, 0.2f);
            yield return W(0.18f);
            owner.Pose(new Vector3(-38, 0, 0), new Vector3(20, 0, -24), new Vector3(32, 0, 0), 75);
            // The slam point is placed 1.7 ahead and dropped to the ground so effects sit on the
            // terrain.
            Vector3 ap = Ground(Pos + dir * 1.7f);
            Squash(0.18f, 0.24f);
            Combat.Radial(owner, ap, 2.6f, HB(13f, 0.4f, 3f, true), 9f);
            // Only non-remote mobs are slowed. The slow radius goes through EnemiesIn, so it grows
            // with skillArea.
            foreach (var f in EnemiesIn(ap, 2.6f)) if (!f.remoteMob) f.Slow(1.2f);
            Fx.Burst(ap + Vector3.up * 0.3f, Flour, 16, 6f, 0.2f, 0.7f, 3.0f, 1.2f);
            Fx.Ring(ap, 0.4f, Flour, 22, 7, 0.1f, 0.22f, 0.4f);
            Fx.Shake(0.25f, 0.12f);
            Sfx.Play(Snd.HeavyHit, 0.9f, 0.95f, 0.06f);
            Boom(ap + Vector3.up * 1.6f, "PIMBA!");
            yield return W(0.3f);
        }

        // ---------------------------------------------------------------- SKILL 1
        // Arremessa uma baguete que volta para a Vó, atravessando monstros no caminho.
        protected override IEnumerator Skill1()
        {
            // Aim assist reaches 16 units within a 30° cone.
            Vector3 dir = AimAt(16f, 30f);
            owner.actionMove = 0.4f;
            PoseThrowWind(); yield return W(0.13f);
            PoseThrowGo();
            // Launched from just ahead of the right hand at speed 24, with 11 base damage, 0.25
            // stun, 1.7 s life and scale 1.15.
            var p = Throw(BagKind.Baguette, HandR + dir * 0.4f, dir * 24f, 11f, 0.25f, 1.7f, 1.15f);
            // All behaviour fields are set before Send so they are in place when the projectile is
            // launched.
            p.boomerang = true; p.boomOut = 0.48f; p.pierce = -1; p.radius = 0.75f; p.kb = 6f;
            p.Send();
            Sfx.Play(Snd.Dash, 0.6f, 1.4f, 0.06f);
            MaybeQuote(0.35f);
            yield return W(0.22f);
        }

        // ---------------------------------------------------------------- SKILL 2
        // Bate no chão: sopro de farinha que lentifica quem está em volta.
        protected override IEnumerator Skill2()
        {
            // No movement during the slam. Both arms go overhead, then down at speed 80.
            owner.actionMove = 0f;
            owner.Pose(new Vector3(-175, 0, 0), new Vector3(-175, 0, 0), new Vector3(-18, 0, 0), 28);
            Squash(-0.15f, 0.22f);
            yield return W(0.2f);
            owner.Pose(new Vector3(-30, 0, 0), new Vector3(-30, 0, 0), new Vector3(35, 0, 0), 80);
            Squash(0.22f, 0.28f);
            Vector3 ap = Ground(Pos);
            // One radius is used for both the damage and the slow. The slow radius alone is scaled
            // by skillArea inside EnemiesIn.
            float R = 4.6f;
            Combat.Radial(owner, ap, R, HB(12f, 0.5f, 2f, true), 12f);
            foreach (var f in EnemiesIn(ap, R)) if (!f.remoteMob) f.Slow(2.6f);
            // Three rings start at radii 0.6, 1.0 and 1.4, with 8, 11 and 14 pieces.
            for (int i = 0; i < 3; i++)
                Fx.Ring(ap, 0.6f + i * 0.4f, Flour, 30, 8 + i * 3, 0.3f + i * 0.4f, 0.4f, 0.7f);
            Fx.Burst(ap + Vector3.up * 0.6f, Flour, 34, 9f, 0.32f, 1.1f, 1.0f, 1.5f);
            Fx.Burst(ap + Vector3.up * 1.4f, new Color(1f, .95f, .85f), 18, 5f, 0.4f, 1.4f, -1f, 0.5f);
            Fx.Shake(0.35f, 0.18f);
            Sfx.Play(Snd.Poof, 1f, 0.6f, 0.06f);
            Sfx.Play(Snd.Wind, 0.6f, 1.3f, 0.06f);
            Boom(ap + Vector3.up * 2.2f, "PUF!", 1.2f);
            MaybeQuote(0.5f);
            yield return W(0.32f);
        }

        // ---------------------------------------------------------------- ULTIMATE: FORNADA INFINITA
        // Pães caem em volta por 4 s; cada um vira migalha e te cura um pouco.
        protected override IEnumerator Ultimate()
        {
            // The ultimate coroutine ends after 0.45 s while RunSide keeps the bread rain going
            // independently.
            owner.actionMove = 0.3f;
            PoseCheer();
            Say("SAIU FORNADA!!", 2.2f);
            Sfx.Play(Snd.Cheer, 0.7f, 1.1f, 0.06f);
            RunSide(Fornada());
            yield return W(0.45f);
        }

        /// <summary>
        /// One drop every 0.11 s for up to 4 s, so about 37 drops. The loop stops early if the
        /// owner is gone or dead.
        /// </summary>
        IEnumerator Fornada()
        {
            float t = 0f, healed = 0f;
            BagKind[] kinds = { BagKind.Loaf, BagKind.Croissant, BagKind.Baguette, BagKind.Loaf };
            while (t < 4f && owner != null && owner.IsAlive)
            {
                Vector3 c = Pos;
                Vector3 aim;
                // Probes a random point within 6 of the player and finds the nearest enemy within
                // 9 of it. That enemy is targeted 70% of the time; otherwise a random spot within
                // 9 of the player is chosen.
                Fighter af = NearestTo(c + UnityEngine.Random.insideUnitSphere * 6f, 9f);
                if (af != null && UnityEngine.Random.value < 0.7f) aim = af.transform.position;
                else { var a = UnityEngine.Random.insideUnitCircle * 9f; aim = c + new Vector3(a.x, 0, a.y); }
                aim = Ground(aim);   // o pão explode no monstro, não na altura dele

                BagKind k = kinds[UnityEngine.Random.Range(0, kinds.Length)];
                // Spawns 13 above the target with ±2 jitter, starting at -6 downward and then
                // pulled by gravity 34.
                var fall = BagProj.Fire(owner, k, aim + new Vector3(UnityEngine.Random.Range(-2f, 2f), 13f, UnityEngine.Random.Range(-2f, 2f)), new Vector3(0f, -6f, 0f), HB(14, 0.3f), 3.0f, 1.3f);
                fall.gravity = 34f; fall.explodeR = 2.2f; fall.explodeDmg = 14f * BonusMult; fall.kb = 6f;
                fall.radius = 0.6f;
                // Captures the owner at spawn time so the closure still refers to it after this
                // loop moves on.
                Fighter me = owner;
                fall.onEnd = delegate (Vector3 pos)
                {
                    Fx.Burst(pos + Vector3.up * 0.2f, new Color(0.95f, .72f, .38f), 10, 6f, 0.14f, 0.6f, 14f, 1f);
                    // cura um pouco por pão, com teto
                    if (me != null && me.IsAlive && healed < 0.18f) { healed += 0.012f; me.Heal(me.maxHp * 0.012f, false); }
                };
                fall.Send();
                // Only about one drop in four makes a pop, so the sound does not repeat every 0.11
                // s.
                if (UnityEngine.Random.value < 0.25f) Sfx.Play(Snd.Pop, 0.4f, UnityEngine.Random.Range(0.9f, 1.3f), 0.06f);
                t += 0.11f;
                yield return new WaitForSeconds(0.11f);
            }
        }
    }

    // =====================================================================
    //  AGULHAS DE TRICÔ
    // =====================================================================
    public class BagNeedles : BagWeapon
    {
        public override string Name { get { return "Agulhas de Tricô"; } }
        public override string Description { get { return "Leque de agulhas atiradas com as duas mãos. Vó não erra."; } }
        public override Color FxColor { get { return new Color(1f, .55f, .8f); } }
        public override string[] AbilityNames { get { return new[] { "Ponto Corrido", "Novelo Saltitante", "Chinelada Ninja", "Novelo do Caos" }; } }
        protected override string[] SkillDescs
        {
            get
            {
                return new[]
                {
                    "Um novelo que quica de monstro em monstro (até 7) e deixa cada um enrolado e lento.",
                    "Some num piscar e reaparece atrás do monstro mais perto com uma chinelada giratória (atordoa).",
                    "SUPREMA: seis novelos gigantes rolam para todos os lados, enrolando tudo no caminho, e voltam para o colo da Vó.",
                };
            }
        }
        /// <summary>
        /// Two cooldowns, one per skill.
        /// </summary>
        public override float[] CooldownMax { get { return new[] { 6f, 7f }; } }
        public override float MoveSpeed { get { return 7f; } }
        public override float MaxHp { get { return 190f; } }
        public override float PreferredRange { get { return 8f; } }

        protected override string[] Quotes
        {
            get { return new[] { "Já comeu, meu filho?", "Na minha época era pior!", "Vem cá que a vó te ajeita!", "Põe um casaco!" }; }
        }

        /// <summary>
        /// Pink needle in the right hand. BuildOffhand puts a blue one in the left.
        /// </summary>
        public override void BuildModel(Transform socket, bool golden)
        {
            this.golden = golden;
            Mark(socket);
            Color c = VoxelFactory.Hex("ff8ac8");
            var t = VoxelFactory.Pivot(socket, new Vector3(0f, 0f, 0.30f), "Agulha");
            BagProps.Needle(t, c);
        }

        public override void BuildOffhand(Transform socketL, bool golden)
        {
            Mark(socketL);
            Color c = VoxelFactory.Hex("6ac8ff");
            BagProps.Needle(VoxelFactory.Pivot(socketL, new Vector3(0f, 0f, 0.30f), "Agulha"), c);
        }

        // ---------------------------------------------------------------- BÁSICO
        // 1º–2º: alterna as mãos. 3º: tempestade de agulhas para os dois lados.
        protected override IEnumerator Basic(int step)
        {
            // Step 0 throws from the right hand, step 1 from the left, and step 2 from the chest
            // with both arms.
            Vector3 dir = AimAt(18f, 22f);
            owner.actionMove = 0.65f;
            bool right = step != 1;
            if (step == 2)
                owner.Pose(new Vector3(-150, +40, 0), new Vector3(-150, -40, 0), new Vector3(-6, 0, 0), 40);
            else if (right)
                owner.Pose(new Vector3(-150, +30, 0), new Vector3(-30, 0, -20), new Vector3(0, +28, 0), 45);
            else
                owner.Pose(new Vector3(-30, 0, +20), new Vector3(-150, -30, 0), new Vector3(0, -28, 0), 45);
            yield return W(0.07f);
            if (step == 2)
                owner.Pose(new Vector3(-80, -30, 0), new Vector3(-80, +30, 0), new Vector3(12, 0, 0), 80);
            else if (right)
                owner.Pose(new Vector3(-82, -10, 0), new Vector3(-20, 0, -20), new Vector3(10, -20, 0), 80);
            else
                owner.Pose(new Vector3(-20, 0, +20), new Vector3(-82, +10, 0), new Vector3(10, +20, 0), 80);

            // Spreads the needles in a fan centred on the aim. Step 2 gives angles -22, -11, 0, 11
            // and 22; the other steps give -3 and +3.
            int n = step == 2 ? 5 : 2;
            float spread = step == 2 ? 11f : 6f;
            Vector3 from = (step == 2 ? Chest : right ? HandR : HandL) + dir * 0.3f;
            for (int i = 0; i < n; i++)
            {
                float a = (i - (n - 1) / 2f) * spread;
                Vector3 d = Quaternion.Euler(0, a, 0) * dir;
                // Each needle flies at speed 36 for 0.6 s. Needles in the step 2 volley do
                // slightly less damage each (5 against 5.5).
                var pr = Throw(BagKind.Needle, from, d * 36f, step == 2 ? 5f : 5.5f, 0.08f, 0.6f, 1f);
                pr.pierce = 1; pr.radius = 0.38f; pr.kb = 2f;
                pr.Send();
            }
            Sfx.Play(Snd.Slash, 0.45f, 1.7f, 0.06f);
            yield return W(step == 2 ? 0.24f : 0.13f);
        }

        // ---------------------------------------------------------------- SKILL 1  (arremesso, a vovó)
        protected override IEnumerator Skill1()
        {
            Vector3 dir = AimAt(16f, 35f);
            owner.actionMove = 0.4f;
            PoseThrowWind(40f); yield return W(0.12f);
            PoseThrowGo(70f);
            // The upward 2 gives the yarn an arc. It lives 3.2 s, long enough to bounce between
            // targets.
            var p = Throw(BagKind.Yarn, HandR + dir * 0.5f, dir * 20f + Vector3.up * 2f, 9f, 0.3f, 3.2f, 1.1f);
            p.chain = 7; p.chainRange = 9f; p.radius = 0.6f; p.kb = 3f;
            // Runs per enemy hit. It slows only non-remote mobs and bursts a random colour from
            // Yarns.
            p.onHit = delegate (Fighter f)
            {
                if (!f.remoteMob) f.Slow(1.8f);
                // Enrolado: novelinho em volta de quem acertou
                Fx.Burst(f.transform.position + Vector3.up, Yarns[UnityEngine.Random.Range(0, Yarns.Length)], 6, 4f, 0.08f, 0.5f, 6f, 0.6f);
            };
            p.Send();
            Sfx.Play(Snd.Boing, 0.6f, 1.2f, 0.06f);
            MaybeQuote(0.35f);
            yield return W(0.2f);
        }

        // ---------------------------------------------------------------- SKILL 2  (movimento, o ninja)
        protected override IEnumerator Skill2()
        {
            owner.actionMove = 0f;
            // E: some e reaparece nas costas do monstro mais perto (ou para onde está a mira)
            Fighter tgt = Combat.NearestEnemy(owner, 11f);
            // The aim is read before the teleport and reused as the fallback direction.
            Vector3 mirrorDir = Aim;
            Fx.Burst(Chest, FxColor, 14, 6f, 0.12f, 0.4f, 0f, 0.6f);
            Fx.Warp(Pos, FxColor, false);
            Sfx.Play(Snd.Blink, 0.8f, 1.3f, 0.06f);
            if (tgt != null)
            {
                Vector3 away = Combat.Flat(tgt.transform.position - Pos);
                // Lands 1.3 past the target on its far side. If the target is almost on top of the
                // player, the aim direction is used instead.
                Vector3 to = tgt.transform.position + (away.sqrMagnitude > 0.01f ? away.normalized : mirrorDir) * 1.3f;
                // ClampToArena keeps the destination inside the arena.
                owner.Teleport(Combat.ClampToArena(Pos, Ground(to), 0.5f));
                // Turns to face back toward the target. A degenerate direction falls back to the
                // aim.
                owner.facing = -Combat.Flat(away).normalized;
                if (owner.facing.sqrMagnitude < 0.01f) owner.facing = mirrorDir;
            }
            else owner.Teleport(Combat.ClampToArena(Pos, Ground(Pos + mirrorDir * 6f), 0.5f));
            owner.lockFacing = true;   // os dois golpes de baixo saem de frente para o alvo
            // Max keeps any longer invulnerability already running instead of shortening it.
            owner.invuln = Mathf.Max(owner.invuln, 0.35f);
            Fx.Warp(Pos, FxColor, true);
            // F: giro das duas chineladas (os dois golpes de baixo)
            owner.Pose(new Vector3(-160, +70, 0), new Vector3(-40, 0, -30), new Vector3(0, +60, 0), 50);
            yield return W(0.08f);
            // Two spins: the first hits for 9 and the second for 13, with a mirrored arc and a
            // higher slap pitch.
            for (int i = 0; i < 2; i++)
            {
                owner.Pose(new Vector3(-90, -80, 0), new Vector3(20, 0, -30), new Vector3(10, -70, 0), 90);
                Fx.SlashArc(Pos, owner.facing, 2.6f, 300f, FxColor, 1.0f, i == 1, 0.18f, 0.2f);
                Combat.Radial(owner, Pos, 2.9f, HB(i == 0 ? 9f : 13f, 0.55f, 3f, true), 10f);
                Sfx.Play(Snd.Slap, 0.8f, 1.0f + i * 0.15f, 0.06f);
                yield return W(0.12f);
                owner.Pose(new Vector3(-160, +70, 0), new Vector3(-40, 0, -30), new Vector3(0, +60, 0), 70);
                yield return W(0.05f);
            }
            Boom(Pos + Vector3.up * 2.2f, "CHINELADA!", 1.15f);
            MaybeQuote(0.5f);
            yield return W(0.18f);
        }

        // ---------------------------------------------------------------- ULTIMATE: NOVELO DO CAOS
        protected override IEnumerator Ultimate()
        {
            owner.actionMove = 0.2f;
            PoseCheer();
            Say("SEGURA ESSA, MOLECADA!", 2.2f);
            Squash(-0.15f, 0.25f);   // uma forcinha para arremessar tudo
            yield return W(0.25f);
            // Six yarns at 60° steps, each jittered by ±8°, covering every direction.
            for (int i = 0; i < 6; i++)
            {
                float a = i * 60f + UnityEngine.Random.Range(-8f, 8f);
                Vector3 d = Quaternion.Euler(0, a, 0) * Vector3.forward;
                // Starts 1.2 out from the grounded position and 1 up, at speed 19, with 15 damage,
                // 3.2 s life and scale 2.4.
                var y = Throw(BagKind.Yarn, Ground(Pos) + d * 1.2f + Vector3.up, d * 19f, 15f, 0.8f, 3.2f, 2.4f);
                y.groundRoll = true;      // rola NO chão de verdade
                y.boomerang = true; y.boomOut = 1.1f; y.pierce = -1; y.radius = 0.9f; y.kb = 4f;
                // Like Skill1, only non-remote mobs are slowed, here for 2.5 s.
                y.onHit = delegate (Fighter f) { if (!f.remoteMob) f.Slow(2.5f); };
                y.Send();
            }
            Fx.Ring(Pos, 0.6f, FxColor, 40, 12f, 0.3f, 0.35f, 0.6f);
            Sfx.Play(Snd.Boing, 0.9f, 0.7f, 0.06f);
            Sfx.Play(Snd.Wind, 0.6f, 0.9f, 0.06f);
            yield return W(0.4f);
        }

        /// <summary>
        /// Palette Skill1's hit bursts pick from at random.
        /// </summary>
        static readonly Color[] Yarns =
            { VoxelFactory.Hex("ff6aa8"), VoxelFactory.Hex("6ac8ff"), VoxelFactory.Hex("ffd04a"), VoxelFactory.Hex("8aff8a") };
    }
}
