/*
 * Builds the twin-dagger weapon: a two- or three-hit basic combo, a poisoned knife fan, a blink
 * behind the nearest enemy, an assassination strike, two kit-skill overrides, a spinning
 * blade-ring ultimate and a shadow-clone supreme. Each action is a coroutine that locks aim, poses
 * the owner, spawns effects and deals damage through Combat calls, with waits between phases.
 * OwnSkill maps item-pool slots to Skill1, Skill2 and Assassinate, and KitOverride picks a routine
 * by kit skill name. The supreme keeps its clone in the shadow field. ShadowLife removes that
 * clone when the supreme ends, and CloneEcho fires repeated hits from it, with echoesLive limiting
 * how many run at once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Lâminas Duplas: combos muito rápidos, leque de facas envenenadas, passo
    /// sombrio pelas costas, assassinato e uma tempestade de lâminas.
    /// </summary>
    public class Daggers : Weapon
    {
        /// <summary>
        /// Base distance that many ranges here scale from, e.g. the basic combo's damage arc is
        /// Reach * 1.9 = 2.66 units. It is also reused as a height offset in PoisonOn and as a
        /// SlashArc argument in DeadlyRoll.
        /// </summary>
        private const float Reach = 1.4f;

        /// <summary>
        /// Clone created by Supreme. It is null when no supreme is running, because ShadowLife
        /// kills it and clears the field at the end. CloneEcho falls back to the owner's chest as
        /// the shot origin while it is null.
        /// </summary>
        private SupremeMirror shadow;

        public override string Name { get { return "Lâminas Duplas"; } }

        public override string Description
        {
            get
            {
                return "Duas lâminas orientais curvas, uma de cada cor. Combos " +
                       "muito rápidos e de longo alcance, leque de facas, passo " +
                       "sombrio pelas costas e uma tempestade de lâminas.";
            }
        }

        public override Color FxColor { get { return new Color(0.65f, 1f, 0.6f); } }

        /// <summary>
        /// pool and poolCd are parallel arrays indexed by item-pool slot. OwnName and OwnCd clamp
        /// the slot to 0–2, so an out-of-range slot reads an end entry, e.g. i = 5 gives
        /// "Assassinato Fatal" with a 10 s cooldown.
        /// </summary>
        private static readonly string[] pool = { "Leque de Facas", "Passo Sombrio", "Assassinato Fatal" };
        private static readonly float[] poolCd = { 4f, 6f, 10f };

        public override string[] AbilityNames
        {
            // A new array is built on every read, so a caller that edits the returned array does
            // not change later reads.
            get { return new string[] { "Golpes Gêmeos", "Leque de Facas", "Passo Sombrio", "Tempestade de Lâminas" }; }
        }

        public override float[] CooldownMax { get { return new float[] { 4f, 6f }; } }
        public override float MoveSpeed { get { return 7.5f; } }
        public override float MaxHp { get { return 195f; } }
        public override float PreferredRange { get { return 2.3f; } }

        // ---------------------------------------------------- pool do item Poder
        protected override int OwnCount { get { return 3; } }
        protected override string OwnName(int i) { return pool[Mathf.Clamp(i, 0, 2)]; }
        /// <summary>
        /// Only slots 1 and 2 get their own text. Any other value, negatives and values above 2
        /// included, returns the knife-fan description.
        /// </summary>
        protected override string OwnDesc(int i)
        {
            if (i == 2) return "Golpe único de execução: some, surge no alvo e crava as duas lâminas num " +
                               "corte em X. Dano altíssimo, e +200% em alvos com 20% de vida ou menos.";
            if (i == 1) return "Some e reaparece pelas costas do inimigo mais perto com um " +
                               "golpe crítico.";
            return "Arremessa 3 leques de 5 facas envenenadas.";
        }
        protected override float OwnCd(int i) { return poolCd[Mathf.Clamp(i, 0, 2)]; }
        /// <summary>
        /// Uses the same branching as OwnDesc: 2 runs Assassinate, 1 runs Skill2 and every other
        /// value runs Skill1. It returns the enumerator without stepping it, so the caller drives
        /// the coroutine.
        /// </summary>
        protected override IEnumerator OwnSkill(int i)
        {
            if (i == 2) return Assassinate();
            if (i == 1) return Skill2();
            return Skill1();
        }

        /// <summary>
        /// Stores the flag in the field before building, because the Ultimate's ring blades read
        /// golden later when they call Dagger.
        /// </summary>
        public override void BuildModel(Transform socket, bool golden)
        {
            this.golden = golden;
            Dagger(socket, golden, 0);
        }

        public override void BuildOffhand(Transform socketL, bool golden)
        {
            // The primary blade is built with side 0 and the offhand with side 1. A null left
            // socket simply leaves the weapon single-bladed.
            if (socketL != null) Dagger(socketL, golden, 1);
        }

        /// <summary>Lâmina curva, feita nas <b>duas mãos</b> (primária + offhand).</summary>
        private void Dagger(Transform s, bool golden, int side = 0, bool lite = false)
        {
            // Lite builds pass -1 in place of grade. Only the Ultimate's ring blades take this
            // path.
            TwinBladeLook.Build(s, side, ModelGrade, variant, golden, lite, lite ? -1 : grade);
        }

        // --------------------------------------------------------- ataque básico
        protected override IEnumerator Basic(int step)
        {
            // Step 2 is the finisher: three hits instead of two, with 7 rather than 3.5 as the
            // first H argument on its last hit only. Timing: a normal step waits 2 × 0.07 + 0.08 =
            // 0.22 s, and the finisher waits 3 × 0.07 + 0.22 = 0.43 s.
            Vector3 dir = LockAim();
            owner.actionMove = 0.5f;
            // 3º golpe = finalizador
            bool fin = step == 2;
            int hits = fin ? 3 : 2;
            for (int k = 0; k < hits; k++)
            {
                // a alternates +1/−1, so consecutive hits mirror the pose and the slash side (the
                // a < 0 flag). Even hits use FxColor and odd hits use white.
                float a = k % 2 == 0 ? 1f : -1f;
                owner.Pose(new Vector3(-90f, -60f * a, 0f), new Vector3(-90f, 60f * a, 0f),
                           new Vector3(8f, -25f * a, 0f), 70f);
                owner.Dash(dir * 4f, 0.05f);
                Fx.SlashArc(Pos, dir, Reach * 1.5f, 120f, k % 2 == 0 ? FxColor : Color.white,
                            1f, a < 0, 0.08f, 0.3f * a);
                // The damage arc reaches Reach * 1.9 = 2.66 over 80°, farther and narrower than
                // the drawn arc of Reach * 1.5 = 2.1 over 120°.
                Combat.Arc(owner, Pos, dir, Reach * 1.9f, 80f, H(fin && k == hits - 1 ? 7f : 3.5f, 0.12f), 3f);
                Sfx.Play(Snd.Slash, 0.6f, 1.3f + k * 0.08f);
                yield return W(0.07f);
            }
            yield return W(fin ? 0.22f : 0.08f);    // recuperação
        }

        // --------------------------------------------------------------- ability 1
        protected override IEnumerator Skill1()
        {
            // Three volleys alternate sides, with v = 1 as the left one. Each volley takes 0.05 +
            // 0.11 = 0.16 s, so with the final 0.12 s wait the skill lasts 0.6 s.
            Vector3 a = LockAim();
            owner.actionMove = 0.45f;
            for (int v = 0; v < 3; v++)
            {
                bool left = v % 2 == 1;
                owner.Pose(left ? new Vector3(-60f, 20f, 0f) : new Vector3(-85f, -95f, 0f),
                           left ? new Vector3(-85f, 95f, 0f) : new Vector3(-60f, -20f, 0f),
                           new Vector3(0f, left ? 18 : -18, 0f), 75f);
                yield return W(0.05f);
                // re-mira a CADA leque: o seguimento vai junto do cursor
                a = LockAim();
                // leque de 5 facas que se espalham juntas
                for (int b = -2; b <= 2; b++)
                {
                    // Five knives are spaced 11° apart and shifted ±4° by side. A right volley
                    // flies at −26, −15, −4, 7 and 18°, and a left volley at −18, −7, 4, 15 and
                    // 26°, so alternating volleys interleave rather than overlap.
                    Vector3 c = Quaternion.Euler(0f, b * 11f + (left ? 4f : -4f), 0f) * a;
                    // The style is set again before every Spawn so that each knife in the fan is
                    // an arrow-style projectile.
                    Projectile.NextStyle = ProjStyle.Arrow;
                    // Knives start half a unit out along their own direction at chest height (1.1
                    // up) and move at 32 units/s. Each one gets PoisonOn as its hit callback.
                    Projectile.Spawn(owner, Pos + Vector3.up * 1.1f + c * 0.5f, c * 32f, 0.25f,
                                     H(3.6f, 0.08f), 2f, FxColor, 0.14f, 0.6f)
                              .onHitFighter = PoisonOn;
                }
                Fx.Sparks(Pos + Vector3.up * 1.1f + a * 0.6f, a, Color.white, 4, 9f, 0.3f, 0.1f);
                Sfx.Play(Snd.Slash, 0.65f, 1.45f + v * 0.08f);
                owner.Pose(left ? new Vector3(-60f, 20f, 0f) : new Vector3(-70f, 40f, 0f),
                           left ? new Vector3(-70f, -40f, 0f) : new Vector3(-60f, -20f, 0f),
                           new Vector3(0f, left ? -10 : 10, 0f), 75f);
                yield return W(0.11f);
            }
            yield return W(0.12f);
        }

        /// <summary>
        /// Runs when a knife lands, which can be after the throwing coroutine has finished. It
        /// therefore re-checks the victim and the owner before poisoning, and a dead victim gets
        /// neither poison nor mote.
        /// </summary>
        private void PoisonOn(Fighter f)
        {
            if (f == null || owner == null || !f.IsAlive) return;
            f.Poison(2.5f, 3f, owner);
            // Reach (1.4) is used here purely as a height above the victim's feet for the poison
            // mote.
            Fx.Mote(f.transform.position + Vector3.up * Reach, Vector3.up * 1.2f,
                    Color.white, PoisonC, 0.08f, 0.6f, 0f);
        }
        /// <summary>
        /// A static readonly field, so it is initialised before any instance method can use it,
        /// even though it is declared below PoisonOn.
        /// </summary>
        private static readonly Color PoisonC = new Color(0.55f, 1f, 0.3f);

        // --------------------------------------------------------------- ability 2
        protected override IEnumerator Skill2()
        {
            // some e reaparece pelas costas do mais próximo, com crítico
            Fighter target = Combat.NearestEnemy(owner, 12f);
            // The afterimage, burst and blink sound play before the target check, so they also
            // show when the skill only dashes forward.
            Fx.Afterimage(owner.model, new Color(0.3f, 0.2f, 0.4f));
            Fx.Burst(Pos + Vector3.up, new Color(0.2f, 0.15f, 0.3f), 18, 5f, 0.16f, 0.5f);
            Sfx.Play(Snd.Blink, 0.8f, 0.8f);
            // With no enemy within 12 units, the owner dashes along Aim and the skill ends after
            // 0.2 s without dealing damage.
            if (target == null)
            {
                // sem alvo: dá um passo rápido pra frente
                owner.Dash(Aim * 26f, 0.15f);
                yield return W(0.2f);
                yield break;
            }
            Vector3 tp = target.transform.position;
            // The spot is 1.3 units behind the target along its facing. A zero facing normalises
            // to zero, which puts the spot at the target's own position.
            Vector3 behind = tp - target.facing.normalized * 1.3f;
            owner.Teleport(Combat.ClampToArena(tp, behind));
            // Facing is computed after Teleport, so Pos is already the new spot and the owner
            // turns toward the target.
            owner.facing = Combat.Flat(tp - Pos).normalized;
            owner.lockFacing = true;
            yield return W(0.06f);
            owner.Pose(new Vector3(-100f, -40f, 0f), new Vector3(-100f, 40f, 0f),
                       new Vector3(15f, 0f, 0f), 80f);
            Fx.SlashArc(tp, owner.facing, Reach * 1.2f, 200f, Color.white, 1.1f, false, 0.14f, 1f);
            // The hit is built once and applied to this single target only. The slash arc drawn at
            // tp is visual and is not a second damage check.
            HitInfo hi = H(14f, 0.45f, 2f, true);
            HitOne(target, hi, owner.facing * 8f);
            Fx.Text("PELAS COSTAS!", tp + Vector3.up * 2.4f, FxColor, 1f, 0.8f);
            Sfx.Play(Snd.HeavyHit, 0.9f, 1.2f);
            yield return W(0.22f);
        }

        // --------------------------------------------------------------- ability 3
        private IEnumerator Poison()
        {
            owner.Pose(new Vector3(-60f, -40f, 0f), new Vector3(-60f, 40f, 0f),
                       new Vector3(0f, 0f, 0f), 40f);
            owner.Buff(Fighter.BuffStat.Damage, 0.25f, 6f);
            owner.Buff(Fighter.BuffStat.Lifesteal, 0.08f, 6f);
            Fx.Burst(Pos + Vector3.up, new Color(0.5f, 1f, 0.3f), 20, 3f, 0.12f, 0.8f);
            Fx.Badge("skill:Lâminas envenenadas", Pos + Vector3.up * 2.4f,
                     new Color(0.5f, 1f, 0.3f), 1, false, 1.2f);
            Sfx.Play(Snd.Glug, 0.8f, 1.2f);
            yield return W(0.25f);
        }

        // --------------------------------------------------------------- ULTIMATE
        private IEnumerator Assassinate()
        {
            // Aim is locked first so that the in-front test below and the no-target dash use the
            // same direction.
            Vector3 dir = LockAim();

            // alvo: quem está na frente do cursor (ou o mais próximo)
            Fighter target = null;
            // Only enemies within 9 units qualify (compared squared, 81). bestS shrinks to each
            // accepted candidate, so the closest qualifying enemy wins.
            float bestS = 9f * 9f;
            foreach (Fighter f in Combat.Enemies(owner))
            {
                Vector3 to = Combat.Flat(f.transform.position - Pos);
                float d2 = to.sqrMagnitude;
                // An enemy qualifies if it is within 2.5 units, in any direction, or lies roughly
                // within 78° of the aim (dot ≥ 0.2). Example: A is 5 units ahead (25 ≤ 81) and is
                // taken first; B is 2 units behind (4 ≤ 25 and inside 2.5) and then replaces A.
                if (d2 <= bestS && (d2 <= 2.5f * 2.5f || Vector3.Dot(to.normalized, dir) >= 0.2f))
                {
                    bestS = d2;
                    target = f;
                }
            }
            // If nothing qualifies, the nearest enemy within 6 units is used instead.
            if (target == null) target = Combat.NearestEnemy(owner, 6f);

            // ---- MIRA: some e aparece NA FRENTE do alvo, olhando pra ele -------
            owner.actionMove = 0f;
            // Super armor is switched on here and cleared on both exits, after the no-target
            // strike and before recovery at the end.
            owner.superArmor = true;
            owner.Pose(new Vector3(20f, -40f, 0f), new Vector3(20f, 40f, 0f),
                       new Vector3(35f, 0f, 0f), 50f);
            Fx.Afterimage(owner.model, new Color(0.25f, 0.1f, 0.3f));
            Fx.Burst(Pos + Vector3.up, new Color(0.18f, 0.1f, 0.25f), 16, 5f, 0.14f, 0.45f);
            Sfx.Play(Snd.Blink, 0.9f, 0.7f);
            yield return W(0.1f);

            // With no target at all, the skill becomes a forward dash with a 50° damage arc of
            // Reach * 2.6 = 3.64 units, then ends.
            if (target == null)
            {
                // não há alvo: avança rápido como lâmina sombria
                owner.Dash(dir * 22f, 0.12f);
                owner.Pose(new Vector3(-95f, -10f, 0f), new Vector3(-95f, 10f, 0f),
                           new Vector3(20f, 0f, 0f), 80f);
                Combat.Arc(owner, Pos, dir, Reach * 2.6f, 50f, H(16f, 0.4f, 0f, true), 6f);
                Fx.SlashArc(Pos, dir, 2.8f, 60f, AssassinC, 1.1f, false, 0.14f, 0f);
                yield return W(0.3f);
                owner.superArmor = false;
                yield break;
            }

            Vector3 tp = target.transform.position;
            // side points from the target toward the owner. If the owner is within 0.1 units of
            // the target (squared 0.01), −dir is used instead, so normalising never works on a
            // near-zero vector.
            Vector3 side = Combat.Flat(Pos - tp);
            side = side.sqrMagnitude > 0.01f ? side.normalized : -dir;
            // The landing spot is bodyRadius + 1.2 from the target's centre. With a body radius of
            // 0.5, for example, that is 1.7 units toward the owner's side.
            Vector3 spot = Combat.ClampToArena(tp, tp + side * (target.bodyRadius + 1.2f));
            // The lightning trail is drawn before Teleport, so it spans the old position to the
            // new one.
            Fx.Lightning(Pos + Vector3.up, spot + Vector3.up, AssassinC, 0.06f, 5, 0.15f);   // rastro
            owner.Teleport(spot);
            Vector3 face = Combat.Flat(tp - Pos).normalized;
            owner.facing = face;
            owner.lockFacing = true;
            // Max keeps any longer invulnerability already running instead of cutting it to 0.5 s.
            owner.invuln = Mathf.Max(owner.invuln, 0.5f);

            Fx.Burst(Pos + Vector3.up, new Color(0.18f, 0.1f, 0.25f), 14, 4f, 0.14f, 0.4f);
            owner.Pose(new Vector3(-175f, -25f, 0f), new Vector3(-175f, 25f, 0f),
                       new Vector3(-22f, 0f, 0f), 70f);
            // Execution is decided before the hit, so the damage, text, colours and effect sizes
            // all agree. At or below 20% health the damage is 42 × 3 = 126, otherwise 42.
            bool execute = target.HpFrac <= 0.2f;
            // The speed lines and banner text are created inside a NetSync.Local scope, the same
            // kind used for the per-camera afterimages in DeadlyRoll.
            using (NetSync.Scope _ = NetSync.Local())
            {
                Fx.SpeedLines(0.35f, execute ? AssassinC : FxColor);
                Fx.Text(execute ? "EXECUÇÃO!" : "ASSASSINATO", tp + Vector3.up * (2.6f + target.bodyRadius),
                        execute ? AssassinC : Color.white, execute ? 1.7f : 1.2f, 0.9f);
            }
            Fx.Magic(0, tp + Vector3.up * 1.1f, -face, 0.9f, 0.35f, AssassinC);
            Sfx.Play(Snd.UltCharge, 0.6f, 1.5f);
            yield return W(0.16f);

            // ---- CORTE EM X crítico: espada + lâmina, dois cortes cruzados ------
            owner.Pose(new Vector3(-30f, 35f, 0f), new Vector3(-30f, -35f, 0f),
                       new Vector3(38f, 0f, 0f), 140f);
            // A short forward lunge into the target before the cuts.
            owner.Dash(face * 6f, 0.06f);
            Vector3 hitT = tp + Vector3.up * 1.1f;
            // Two mirrored pairs of arcs (the bool argument flips): the red pair wide, the white
            // pair slightly shorter, drawn crossing to form the X.
            Fx.SlashArc(Pos, face, Reach * 2.4f, 120f, AssassinC, 1.7f, false, 0.3f, 1.2f);
            Fx.SlashArc(Pos, face, Reach * 2.4f, 120f, AssassinC, 1.7f, true, 0.3f, 1.2f);
            Fx.SlashArc(Pos, face, Reach * 2.1f, 100f, Color.white, 1.7f, false, 0.1f, 1.2f);
            Fx.SlashArc(Pos, face, Reach * 2.1f, 100f, Color.white, 1.7f, true, 0.1f, 1.2f);   // crítico
            float dmg = 42f * (execute ? 3f : 1f);                                        // execução
            HitOne(target, H(dmg, 0.6f, 0f, true), face * 3f);
            Fx.Impact(hitT, face, AssassinC, execute ? 1.6f : 1.1f);
            Fx.Sparks(hitT, -face, Color.white, execute ? 24 : 14, 14f, 0.9f, 0.25f);
            Fx.Burst(hitT, AssassinC, execute ? 26 : 14, 7f, 0.1f, 0.5f, 6f, 0.4f, new Color(0.3f, 0.02f, 0.05f));
            Fx.Shockwave(tp, execute ? 4f : 2.6f, AssassinC, execute ? 1.2f : 0.7f);
            // Hit stop and shake are stronger on an execution, 0.14 and 0.7 against 0.08 and 0.4.
            Fx.HitStop(execute ? 0.14f : 0.08f);
            Fx.Shake(execute ? 0.7f : 0.4f);
            Sfx.Play(Snd.HeavyHit, 1f, 1.1f);
            Sfx.Play(Snd.Slash, 0.9f, 0.8f);
            if (execute) Sfx.Play(Snd.UltBoom, 0.6f, 1.4f);
            yield return W(0.12f);

            // ---- puxa pra trás e fica de tocaia ---------------------------------
            owner.Pose(new Vector3(-80f, -60f, 0f), new Vector3(-80f, 60f, 0f),
                       new Vector3(-10f, 0f, 0f), 50f);
            // A backward dash away from the target, after which super armor is cleared and
            // recovery opens.
            owner.Dash(-face * 9f, 0.12f);
            Fx.Afterimage(owner.model, AssassinC, 0.3f, 0.8f, 0.7f);
            owner.superArmor = false;
            OpenRecovery();
            yield return W(0.22f);
        }

        private static readonly Color AssassinC = new Color(0.85f, 0.15f, 0.25f);
        private static readonly Color Shade = new Color(0.62f, 0.35f, 1f);
        private static readonly Color ShadeBody = new Color(0.08f, 0.05f, 0.14f);

        // ------------------------------------------------------------------- KIT
        protected override IEnumerator KitOverride(KitSkill k)
        {
            // The skill name must match exactly. A null skill or any other name yields null.
            if (k == null) return null;
            if (k.name == "Rolamento Fatal") return DeadlyRoll(k);
            if (k.name == "Bomba de Fumaça") return SmokeVanish(k);
            return null;
        }

        /// <summary>Avança entregando cortes em todo mundo no caminho.</summary>
        private IEnumerator DeadlyRoll(KitSkill k)
        {
            // A kit skill with no colour set falls back to the weapon's FxColor.
            Color c = k.color ?? FxColor;
            Vector3 dir = LockAim();
            owner.facing = dir;
            owner.actionMove = 0f;
            owner.superArmor = true;
            owner.invuln = Mathf.Max(owner.invuln, 0.3f);
            owner.Pose(new Vector3(-60f, -50f, 0f), new Vector3(-60f, 50f, 0f),
                       new Vector3(30f, 0f, 0f), 60f);
            yield return W(0.06f);
            // Sets the upward velocity so that the roll is a hop, timed with the dash below.
            owner.vy = 9.5f;                       // crava uma parábola baixa na frente
            // The velocity is k.size divided by 0.55, the same duration as the dash and the loop
            // below, so k.size sets how far the roll carries.
            owner.Dash(dir * (k.size / 0.55f), 0.55f);
            Sfx.Play(Snd.Dash, 0.9f, 1.2f);
            // center0 is captured before the loop starts, while Pos still holds the take-off
            // point.
            Vector3 center0 = Pos;
            Fx.Burst(center0, VoxelFactory.Hex("8a8478"), 8, 4f, 0.1f, 0.35f, 6f, 1f);
            // cut starts at 0, so the first frame of the loop already makes a cut. Cuts then
            // repeat every 0.09 s, about seven over the 0.55 s roll.
            float t = 0f, cut = 0f;
            // The set is handed to Combat.Radial on every cut and is cleared on even passes, so it
            // only carries over from an odd pass into the next one.
            var hit = new HashSet<Fighter>();       // cada um leva até 2 cortes (passes alternados)
            int pass = 0;
            while (t < 0.55f)
            {
                t += Time.deltaTime;
                cut -= Time.deltaTime;
                // The third pose angle sweeps 720 × t / 0.55, which is two full turns over the
                // roll.
                owner.Pose(new Vector3(-90f, -80f, 0f), new Vector3(-90f, 80f, 0f),
                           new Vector3(720f * (t / 0.55f), 0f, 0f), 200f);
                if (cut <= 0f)
                {
                    cut = 0.09f;
                    // pass is incremented before the test, so the first cut (pass 1) keeps the set
                    // and pass 2 clears it. Clears then fall on passes 4, 6 and so on.
                    if (++pass % 2 == 0) hit.Clear();   // a cada 2 cortes, todo mundo volta a poder ser atingido
                    // cortes laterais cruzados enquanto rola
                    float side = 0.6f + Mathf.Sin(t / 0.55f * Mathf.PI) * Reach;
                    // Odd passes draw a mirrored white arc and even passes an unmirrored arc in
                    // the skill colour, alternating the slash sides.
                    Fx.SlashArc(Pos - dir * 0.2f, dir, Reach * 1.9f, 200f,
                                pass % 2 == 0 ? c : Color.white, side, pass % 2 == 1, 0.12f, Reach);
                    using (NetSync.Scope _ = NetSync.Local())
                        Fx.Afterimage(owner.model, c, 0.18f, 0.5f, 0.9f);   // rastro do movimento: cada um o vê da sua câmera
                    // Each cut damages within Reach * 2.3 = 3.22 units around the current
                    // position, with k.dmg taken from the kit skill.
                    Combat.Radial(owner, Pos, Reach * 2.3f, H(k.dmg, 0.2f, 2.5f), 3f, hit);   // alvos liberados a cada 2 cortes
                    Sfx.Play(Snd.Slash, 0.5f, 1.3f + (pass % 3) * 0.1f);
                }
                yield return null;
            }
            // The dash is stopped explicitly, because the loop ends on accumulated frame time,
            // which can differ slightly from the dash's own 0.55 s.
            owner.StopDash();
            owner.Pose(new Vector3(-30f, 50f, 0f), new Vector3(-30f, -50f, 0f),
                       new Vector3(30f, 0f, 0f), 120f);
            Fx.SlashArc(Pos, dir, Reach * 2.4f, 140f, c, 1f, false, 0.2f, 1f);
            Fx.SlashArc(Pos, dir, Reach * 2.4f, 140f, Color.white, 1f, true, 0.1f, 1f);
            // The closing slash deals 1.8 × k.dmg in an 80° arc of Reach * 2.8 = 3.92. The hit
            // count it returns decides whether a hit stop plays.
            int hits = Combat.Arc(owner, Pos, dir, Reach * 2.8f, 80f, H(k.dmg * 1.8f, 0.4f, 0f, true), 6f); // golpe final, dentro do alcance
            Fx.Ring(Pos, 0.3f, c, 20, 6f, 0.1f, 0.14f, 0.3f);
            if (hits > 0) Fx.HitStop(0.05f);
            Sfx.Play(Snd.HeavyHit, 0.7f, 1.3f);
            owner.superArmor = false;
            OpenRecovery();
            yield return W(0.18f);
        }

        /// <summary>Some por 3s com o modelo translúcido (inimigo perde o alvo);
        /// atacar revela.</summary>
        private IEnumerator SmokeVanish(KitSkill k)
        {
            // The kit's own run plays first, and this routine waits for it to finish.
            yield return RunKit(k);                     // bola de fumaça
            // The owner can be gone after that wait, so the stealth steps are skipped in that
            // case.
            if (owner == null) yield break;
            // Stealth lasts three seconds from the moment the kit run finishes.
            owner.stealthUntil = Time.time + 3f;
            Fx.Burst(Pos + Vector3.up, new Color(0.3f, 0.26f, 0.4f), 20, 4f, 0.2f, 0.7f);
            Sfx.Play(Snd.Blink, 0.7f, 0.6f);
            owner.ShowEffect("Invisível", "monstros perdem você de vista • atacar revela",
                             new Color(0.6f, 0.55f, 0.8f), 3f);
            // StealthLook is handed to RunSide without being yielded, so SmokeVanish does not wait
            // for the stealth visuals.
            RunSide(StealthLook());
        }

        /// <summary>Enquanto invisível: todo o modelo vira uma névoa translúcida
        /// (material compartilhado, sem tocar nos materiais do player) e solta
        /// fumaçinha roxa.</summary>
        private static Material ghostMat;
        private IEnumerator StealthLook()
        {
            // The ghost material is static and created on first use, so all instances share one.
            // If the shader is not found it stays null, the swap below is skipped, and only the
            // smoke motes run.
            if (ghostMat == null)
            {
                Shader sh = Shader.Find("Sprites/Default");
                if (sh != null)
                    ghostMat = new Material(sh)
                    {
                        color = new Color(0.55f, 0.5f, 0.75f, 0.22f),
                        renderQueue = 3001                  // por cima: a névoa cobre a silhueta inteira
                    };
            }
            // Each swapped renderer is stored with its original material array so the exact arrays
            // can be put back when stealth ends.
            var saved = new List<KeyValuePair<Renderer, Material[]>>();
            if (owner != null && owner.model != null && owner.model.root != null && ghostMat != null)
            {
                // Every renderer under the model root is a candidate, including those on nested
                // children.
                foreach (Renderer r in owner.model.root.GetComponentsInChildren<Renderer>())
                {
                    // Disabled renderers are left alone, so a renderer enabled later in the
                    // stealth keeps its normal look.
                    if (r == null || !r.enabled) continue;
                    // Particle, trail and line renderers keep their materials, so effects attached
                    // to the model are not turned into mist.
                    if (r is ParticleSystemRenderer || r is TrailRenderer || r is LineRenderer) continue;
                    Material[] s = r.sharedMaterials;
                    saved.Add(new KeyValuePair<Renderer, Material[]>(r, s));
                    // The replacement array has the same length as the original, with every slot
                    // set to the shared ghost material.
                    var m = new Material[s.Length];
                    for (int i = 0; i < m.Length; i++) m[i] = ghostMat;
                    r.sharedMaterials = m;
                }
            }
            float fx = 0f;
            // Stealth ends when the owner is destroyed or dies, or when Stealthed turns false. A
            // mote is spawned every 0.12 s while it lasts.
            while (owner != null && owner.IsAlive && owner.Stealthed)
            {
                fx -= Time.deltaTime;
                if (fx <= 0f)
                {
                    fx = 0.12f;
                    using (NetSync.Scope _s = NetSync.Local())
                        Fx.Mote(Pos + new Vector3(Random.Range(-0.4f, 0.4f), Random.Range(0.3f, 1.8f), Random.Range(-0.4f, 0.4f)),
                            Vector3.up * 0.8f, new Color(0.4f, 0.36f, 0.55f), new Color(0.15f, 0.12f, 0.2f), 0.18f, 0.6f, -0.3f);
                }
                yield return null;
            }
            // Renderers destroyed during stealth are skipped when the original materials are
            // restored.
            foreach (var kv in saved)
                if (kv.Key != null) kv.Key.sharedMaterials = kv.Value;
            // The closing puff only plays when the owner survived the stealth.
            if (owner != null && owner.IsAlive)
                Fx.Burst(Pos + Vector3.up, new Color(0.3f, 0.26f, 0.4f), 10, 3f, 0.14f, 0.4f);
        }

        // ------------------------------------------------------- ULTIMATE
        protected override IEnumerator Ultimate()
        {
            owner.actionMove = 0.8f;
            Color storm = new Color(0.7f, 0.92f, 1f);

            // um ANEL de lâminas flutuando ao redor do jogador (segue a posição dele)
            Transform ring = new GameObject("AnelDeLaminas").transform;
            ring.position = Pos + Vector3.up * 1f;
            const int NB = 10;
            var blades = new Transform[NB];
            for (int i = 0; i < NB; i++)
            {
                var bt = new GameObject("Lamina").transform;
                bt.SetParent(ring, false);
                // Blades alternate side 0 and 1 and use the lite build, so the ring mixes both
                // blade styles.
                Dagger(bt, golden, i % 2, true);   // versão leve das lâminas
                bt.localScale = Vector3.one * 0.95f;
                blades[i] = bt;
            }

            float t = 0f, tick = 0f, bolt = 0.15f, spin = 0f;
            Sfx.Play(Snd.Wind, 0.7f, 1.3f, 0f);
            // The finally block destroys the ring both when the loop ends normally and when the
            // iterator is disposed mid-loop.
            try
            {
                while (t < 2.4f)
                {
                    float dt = Time.deltaTime;
                    t += dt;
                    tick -= dt;
                    bolt -= dt;
                    // a is in radians, so the facing spins at 22 rad/s, about 3.5 turns per
                    // second.
                    float a = t * 22f;
                    owner.facing = new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a));
                    owner.Pose(new Vector3(-90f, 80f, 0f), new Vector3(-90f, -80f, 0f),
                               new Vector3(0f, 0f, 0f), 80f);
                    // Over the first 0.3 s the radius eases from 0.6 to 2.875, then it holds at
                    // 2.875.
                    float grow = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(t / 0.3f));
                    float radius = Mathf.Lerp(0.6f, 2.875f, grow);
                    // The ring turns at 620°/s. Blades sit 360 / 10 = 36° apart and bob ±0.25 with
                    // a per-blade phase so they don't rise together.
                    spin += dt * 620f;
                    if (ring != null)
                    {
                        ring.position = Pos + Vector3.up * 1f;
                        for (int b = 0; b < NB; b++)
                        {
                            float ang = (spin + b * 360f / NB) * Mathf.Deg2Rad;
                            Vector3 off = new Vector3(Mathf.Cos(ang), 0f, Mathf.Sin(ang));
                            Vector3 tangent = new Vector3(-Mathf.Sin(ang), 0f, Mathf.Cos(ang));
                            blades[b].position = ring.position + off * radius
                                               + Vector3.up * (Mathf.Sin(t * 8f + b) * 0.25f);
                            // Each blade looks along the circle's tangent and is rolled 90° about
                            // that axis.
                            blades[b].rotation = Quaternion.LookRotation(tangent, Vector3.up)
                                               * Quaternion.Euler(0f, 0f, 90f);
                        }
                    }
                    // faíscas brancas girando em sincronia com as lâminas
                    for (int s = 0; s < 2; s++)
                    {
                        // The two sparks sit opposite each other (s × π). kq cycles from 0 to 2.6
                        // at 2.2 Hz, so each spark spirals from radius 1.2 up to about 2.63 and
                        // from 0.2 up to 2.8 in height.
                        float ang = a * 0.9f + s * Mathf.PI;
                        float kq = Mathf.Repeat(t * 2.2f + s * 0.5f, 1f) * 2.6f;
                        float rr = 1.2f + kq * 0.55f;
                        Vector3 rd = new Vector3(Mathf.Cos(ang), 0f, Mathf.Sin(ang));
                        Fx.Mote(Pos + rd * rr + Vector3.up * (0.2f + kq),
                                new Vector3(-Mathf.Sin(ang), 0f, Mathf.Cos(ang)) * 7f + Vector3.up * 2.5f,
                                Color.white, s == 0 ? FxColor : storm, 0.07f, 0.35f, 0f);
                    }
                    // The first bolt falls at 0.15 s and the next ones every 0.28 s, each at a
                    // random point 1.8–3.4 units from the owner.
                    if (bolt <= 0f)
                    {
                        bolt = 0.28f;
                        float ang = Random.value * Mathf.PI * 2f;
                        Vector3 cp = Pos + new Vector3(Mathf.Cos(ang), 0f, Mathf.Sin(ang)) * Random.Range(1.8f, 3.4f);
                        // The strike point snaps to the ground only when a ground query exists and
                        // returns a number within 3 units of the current height. Otherwise the
                        // owner's height is kept.
                        if (GameBounds.GroundAt != null)
                        {
                            float gy = GameBounds.GroundAt(cp.x, cp.z);
                            if (!float.IsNaN(gy) && Mathf.Abs(gy - cp.y) < 3f) cp.y = gy;
                        }
                        Fx.Lightning(cp + Vector3.up * 14f, cp, Color.white, 0.07f, 8, 0.16f);
                        Fx.Lightning(cp + Vector3.up * 14f, cp, storm, 0.04f, 6, 0.2f);
                        Fx.Ring(cp, 0.2f, storm, 12, 5f, 0.08f, 0.1f, 0.25f);
                        Sfx.Play(Snd.Thunder, 0.3f, Random.Range(1.2f, 1.5f), 0f);
                    }
                    // tick starts at 0, so damage starts on the first frame. Pulses come every
                    // 0.12 s within 3.75 units, about 20 over the 2.4 s.
                    if (tick <= 0f)
                    {
                        tick = 0.12f;
                        Combat.Radial(owner, Pos, 3.75f, H(4.5f, 0.12f), 2f);
                        Sfx.Play(Snd.Slash, 0.4f, 1.2f + Random.value * 0.4f);
                    }
                    yield return null;
                }
            }
            finally
            {
                // The ring is checked for null because it can already have been destroyed before
                // the finally block runs.
                if (ring != null) Object.Destroy(ring.gameObject);
            }

            // o anel explode para fora, descarregando a tempestade
            for (int i = 0; i < NB; i++)
            {
                // Each blade is fired from its last angle on the ring, so the ten poisoned
                // projectiles leave along the directions the blades were in.
                float ang = (spin + i * 360f / NB) * Mathf.Deg2Rad;
                Vector3 d = new Vector3(Mathf.Cos(ang), 0f, Mathf.Sin(ang));
                Projectile.NextStyle = ProjStyle.Arrow;
                // Spawn distance is 3.5 × 0.8 = 2.8 from the centre at chest height, with a speed
                // of 30.
                Projectile.Spawn(owner, Pos + Vector3.up * 1f + d * (3.5f * 0.8f), d * 30f,
                                 0.3f, H(7f, 0.2f), 4f, FxColor, 0.16f, 0.5f)
                          .onHitFighter = PoisonOn;
            }
            Vector3 sp = Pos;
            Fx.Lightning(sp + Vector3.up * 20f, sp, Color.white, 0.18f, 10, 0.3f);
            Fx.Lightning(sp + Vector3.up * 20f, sp + Random.insideUnitSphere * 0.4f, storm, 0.09f, 8, 0.35f);
            Fx.Shockwave(sp, 3.8f, storm, 1.2f);
            Fx.Ring(sp, 0.4f, FxColor, 40, 12f, 0.2f, 0.28f, 0.5f);
            Fx.Shake(0.5f);
            // The final blast hits within 3.8 units, matching the shockwave radius drawn above.
            Combat.Radial(owner, sp, 3.8f, H(14f, 0.5f, 4f, true), 12f);
            Sfx.Play(Snd.Thunder, 0.8f, 1.1f, 0f);
            Sfx.Play(Snd.HeavyHit, 0.8f, 0.9f);
            yield return W(0.2f);
        }

        // ---------------------------------------------------------- SUPER ULTIMATE
        public override string SupremeName { get { return "Clone das Sombras"; } }

        public override string SupremeDesc
        {
            get
            {
                return "Sua sombra se solta do chão e vira um clone ao seu " +
                       "lado por 18 s. Ele repete tudo o que você faz (ataques, " +
                       "habilidades e ultimate): todo golpe que acerta é repetido " +
                       "pelo clone no mesmo alvo com 80% do dano, dobrando o seu " +
                       "ataque. Ao sumir, o clone explode em sombras em volta.";
            }
        }

        public override float SupremeCdMax { get { return 90f; } }
        public override float SupremeDuration { get { return 18f; } }
        public override bool WantsHitEvents { get { return SupremeActive; } }

        protected override IEnumerator Supreme()
        {
            owner.superArmor = true;
            owner.invuln = Mathf.Max(owner.invuln, 0.6f);
            owner.actionMove = 0f;
            owner.Pose(new Vector3(30f, 40f, 50f), new Vector3(30f, -40f, -50f),
                       new Vector3(25f, 0f, 0f), 26f);
            Sfx.Play(Snd.UltCharge, 0.9f, 0.85f, 0f);
            // side is perpendicular to the flattened facing. For a facing of +z it is +x, so the
            // shadow rises 1.3 units to the owner's right. A zero facing leaves the spot at Pos.
            Vector3 side = Vector3.Cross(Vector3.up, Combat.Flat(owner.facing).normalized);
            Vector3 spot = Pos + side * 1.3f;
            Fx.Magic(1, spot, owner.facing, 1.3f, 0.8f, Shade);
            for (int p = 0; p < 14; p++)
            {
                Vector2 pc = Random.insideUnitCircle * 1.2f;
                Fx.Mote(spot + new Vector3(pc.x, 0.05f, pc.y),
                        Vector3.up * Random.Range(1.5f, 3.5f), Shade, ShadeBody, 0.14f, 0.7f, -0.5f);
            }
            yield return W(0.35f);
            Sfx.Play(Snd.Blink, 0.9f, 0.7f, 0f);
            Fx.Burst(spot + Vector3.up, Shade, 30, 7f, 0.14f, 0.6f, 1f, 1f, ShadeBody);
            Fx.Ring(spot, 0.4f, Shade, 36, 8f, 0.12f, 0.26f, 0.5f);
            Fx.Banner("CLONE DAS SOMBRAS", "O CLONE REPETE TUDO  •  18 s", Shade, 1.8f);

            // Any clone left from an earlier cast is killed first, so a re-cast never leaves two
            // clones.
            if (shadow != null) shadow.Kill();
            shadow = SupremeMirror.Create(owner, ShadeBody, Shade, new Vector3(1.3f, 0f, -0.3f), 0.1f);
            // The supreme state is begun before ShadowLife is launched, because ShadowLife's wait
            // loop ends as soon as SupremeActive reads false.
            BeginSupremeState(SupremeDuration);
            owner.ShowEffect("Clone das Sombras", "o clone repete cada golpe (80% do dano)", Shade,
                             SupremeDuration);
            RunSide(ShadowLife());
            owner.Pose(new Vector3(-50f, 30f, 30f), new Vector3(-50f, -30f, -30f),
                       new Vector3(0f, 0f, 0f), 40f);
            yield return W(0.2f);
            owner.superArmor = false;
        }

        private IEnumerator ShadowLife()
        {
            // Waits frame by frame while the owner is alive, Held is true and the supreme is
            // active. Any one of these failing ends the clone.
            while (owner != null && owner.IsAlive && Held && SupremeActive)
                yield return null;

            if (shadow != null)
            {
                Vector3 c = shadow.Center;
                Sfx.Play(Snd.Explosion, 0.7f, 1.1f, 0f);       // some com uma explosão de sombras
                Fx.Burst(c, Shade, 40, 10f, 0.16f, 0.7f, 1f, 1f, ShadeBody);
                Fx.Ring(c - Vector3.up * 1f, 0.4f, Shade, 48, 12f, 0.15f, 0.3f, 0.6f);
                // The closing blast deals damage only if the owner is still alive. Its base is 22
                // scaled by 1 + supremeDmg, e.g. 33 with a supremeDmg of 0.5.
                if (owner != null && owner.IsAlive)
                    Combat.Radial(owner, c, 5f, H(22f * (1f + supremeDmg), 0.5f, 3f, true), 10f);
                shadow.Kill();
                shadow = null;
            }

            // EndSupremeState runs even when no clone exists, so the supreme state is always
            // closed after the wait.
            EndSupremeState();
        }

        /// <summary>Repete cada golpe do jogador feito enquanto a Supreme está
        /// ativa: um disparo sombrio do clone até o alvo, com 80% do dano.</summary>
        public override void OnDealtHit(Fighter victim, HitInfo h)
        {
            // Hits are echoed only during the supreme, and only while 80 or fewer echoes are
            // running. Once echoesLive is above 80, further hits get no echo until some finish.
            if (!SupremeActive || victim == null || echoesLive > 80) return;
            // The counter is raised before the echo starts and lowered by CloneEcho after EchoHit
            // completes.
            echoesLive++;
            RunSide(CloneEcho(victim, h));
        }

        private IEnumerator CloneEcho(Fighter victim, HitInfo h)
        {
            // The origin is taken once at the start, so the shot starts from where the clone stood
            // when the hit was dealt.
            Vector3 from = shadow != null ? shadow.Center : Pos + Vector3.up;
            // The damage factor is 0.8 × (1 + supremeDmg): 0.8 at zero bonus and 1.0 when
            // supremeDmg is 0.25.
            yield return EchoHit(victim, h, 0.1f, 0.8f * (1f + supremeDmg), p =>
            {
                Vector3 to = Combat.Flat(p - from);
                float dist = to.magnitude;
                // Below 0.3 units no shot is drawn, and the slash and sparks use the owner's
                // facing, which avoids dividing by a near-zero distance.
                if (dist > 0.3f) Fx.Shot(4, from, to / dist, dist, Shade, 0.35f, 0.18f);
                Fx.SlashArcClassic(p, dist > 0.3f ? to / dist : owner.facing, Reach * 1.2f,
                                   140f, Shade, 0.8f, Random.value < 0.5f, 0.1f, 0.6f);
                Fx.Sparks(p, dist > 0.3f ? to / dist : owner.facing, Shade, 6, 10f, 0.6f, 0.3f);
            });
            // Max keeps the counter from going negative.
            echoesLive = Mathf.Max(0, echoesLive - 1);
        }
    }
}
