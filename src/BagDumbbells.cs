/*
 * A close-range heavy weapon whose damage bonus grows while its owner stands still. Each tick,
 * OnTick moves `focus` toward its 0.3 cap or back toward zero, and `BonusMult` reads it directly.
 * The basic attack is a three-step combo: two alternating dumbbell punches, then a two-handed
 * ground slam. Skill1 sends a rolling plate along the ground, and Skill2 applies three timed buffs
 * at once. The ultimate sets `superArmor` for its whole run, optionally shows a bar prop, and
 * slams three times, with radius and damage read from parallel arrays by slam index.
 */
using System.Collections;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// HALTERES — tank / brawler de perto. Quanto mais parado fica, mais forte fica.
    /// Levanta halteres, finaliza tudo no chão com um golpe que treme a tela
    /// e racha o chão. Fala: academia, força, foco no treino, UM, DOIS, TRÊS!
    /// </summary>
    public class BagDumbbells : BagWeapon
    {
        public override string Name => "Halteres";
        public override string Description => "Socos com halter e pancadas no chão que fazem a terra tremer. Parado, o treino rende mais.";
        public override Color FxColor => new Color(0.5f, 1f, 0.42f);

        public override string[] AbilityNames => new[] { "Série de Socos", "Arremesso de Anilha", "Pré-Treino", "Supino Sísmico" };
        protected override string[] SkillDescs => new[]
        {
            "Arremessa uma anilha de 20 kg que sai rolando no chão e atravessa tudo.",
            "Toma o pré-treino: +25% de velocidade, +30% de velocidade de ataque e +15% de dano por 6 s.",
            "SUPREMA: levanta uma barra gigante e bate no chão três vezes, cada tremor maior que o outro.",
        };
        public override float[] CooldownMax => new[] { 6f, 12f };

        public override float MoveSpeed => 6f;
        public override float MaxHp => 320f;                // tank de verdade
        public override float PreferredRange => 2.3f;
        protected override string[] Quotes => new[] { "Hoje é dia de perna!", "Bora, monstro!", "É só o aquecimento!", "Sem dor, sem ganho!" };

        /// <summary>
        /// Stays within 0 to 0.3. It gains 0.06 per second while standing still and loses 0.4 per
        /// second while moving, so a full charge from zero takes 5 s and drains in 0.75 s.
        /// </summary>
        float focus;                                        // 0..0.3 — acumula parado
        /// <summary>
        /// Gives a multiplier between 1.0 and 1.3. For example, after 2.5 s standing still, focus
        /// is 0.15 and the multiplier is 1.15.
        /// </summary>
        protected override float BonusMult => 1f + focus;

        protected override void OnTick(float dt)
        {
            // Runs the shared per-tick logic first; the focus update below adds to it.
            base.OnTick(dt);
            // `owner.cmd` is read next, so a weapon with no owner skips the focus update entirely.
            if (owner == null) return;
            // Counts as still when the squared length of the move input is below 0.01, meaning an
            // input magnitude under 0.1.
            bool still = owner.cmd.move.sqrMagnitude < 0.01f;
            float before = focus;
            focus = still ? Mathf.Min(0.3f, focus + 0.06f * dt) : Mathf.Max(0f, focus - 0.4f * dt);
            // Fires only on the tick where focus crosses into the cap. Because `before` must be
            // below 0.3, the effect plays once per charge-up, not on every tick spent at the cap.
            if (before < 0.3f && focus >= 0.3f && Mine)
            {
                BagFx.Boom(Pos + Vector3.up * 2.6f, "SHAPE!", FxColor, 0.9f);
                Squash(-0.15f, 0.3f);
            }
        }

        // ----- MODELO ---------------------------------------------------------

        public override void BuildModel(Transform socket, bool golden)
        {
            // Stores the golden flag here; BuildOffhand builds the same dumbbell but does not
            // touch it.
            this.golden = golden;
            Mark(socket);
            // Both hands use the same pivot offset, the same 90-degree yaw and the same 0.62
            // dumbbell size, so the two weights match.
            var pivot = VoxelFactory.Pivot(socket, new Vector3(0f, 0f, 0.05f), "Halter");
            pivot.localRotation = Quaternion.Euler(0f, 90f, 0f);
            BagProps.Dumbbell(pivot, 0.62f);
        }

        public override void BuildOffhand(Transform socketL, bool golden)
        {
            Mark(socketL);
            var pivot = VoxelFactory.Pivot(socketL, new Vector3(0f, 0f, 0.05f), "Halter");
            pivot.localRotation = Quaternion.Euler(0f, 90f, 0f);
            BagProps.Dumbbell(pivot, 0.62f);
        }

        // ----- BÁSICO: série de socos combo de 3 -------------------------------

        protected override IEnumerator Basic(int step)
        {
            // The aim direction is fixed once at the start and used for the dash, the hit arc and
            // the slam spot.
            Vector3 dir = AimAt(5f, 40f);
            owner.actionMove = 0.2f;

            // Steps 0 and 1 are punches; step 2, and any higher step value, takes the slam branch.
            if (step < 2)
            {
                // soco de direita, depois soco de esquerda com o outro halter
                bool right = step == 0;
                // Step 0 leads with the right arm. Step 1 mirrors every pose angle to punch with
                // the left.
                if (right)
                    owner.Pose(new Vector3(-70f, 40f, 30f), new Vector3(-90f, 0f, -10f),
                               new Vector3(0f, 30f, 0f), 45f);
                else
                    owner.Pose(new Vector3(-90f, 0f, 10f), new Vector3(-70f, -40f, -30f),
                               new Vector3(0f, -30f, 0f), 45f);
                // A short wind-up pose is held before the strike pose, so the hit lands 0.08 s
                // into the swing.
                yield return W(0.08f);
                if (right)
                    owner.Pose(new Vector3(-92f, -8f, 0f), new Vector3(-60f, 0f, -20f),
                               new Vector3(10f, -24f, 0f), 95f);
                else
                    owner.Pose(new Vector3(-60f, 0f, 20f), new Vector3(-92f, 8f, 0f),
                               new Vector3(10f, 24f, 0f), 95f);

                // Lunges along the aim direction at speed 6 for 0.08 s, which carries the owner
                // into the 2.6-unit, 55-degree arc checked right after.
                owner.Dash(dir * 6f, 0.08f);
                // The returned hit count only decides whether the impact sound plays below.
                int hits = Combat.Arc(owner, Pos, dir, 2.6f, 55f,
                    HB(10.5f, 0.22f, 0f, true), 9f, null, 0.5f);
                Fx.Sparks(Pos + dir * 1.4f + Vector3.up * 1.2f, dir, FxColor, 4, 8f, 0.5f, 0.15f);
                Sfx.Play(Snd.HeavySwing, 0.55f, 1.25f, 0.06f);
                if (hits > 0) Sfx.Play(Snd.HeavyHit, 0.45f, 1.2f, 0.06f);
                yield return W(0.17f);
            }
            else
            {
                // 3º golpe: os dois halteres no chão à frente — racha o chão
                owner.Pose(new Vector3(-176f, 10f, 0f), new Vector3(-176f, -10f, 0f),
                           new Vector3(-22f, 0f, 0f), 30f);
                // Crouches while the arms are raised overhead, before the slam lands after 0.18 s.
                Squash(-0.16f, 0.2f);
                yield return W(0.18f);
                owner.Pose(new Vector3(-30f, 10f, 0f), new Vector3(-30f, -10f, 0f),
                           new Vector3(38f, 0f, 0f), 85f);
                // The impact point sits 1.3 units ahead and is passed through Ground, so the
                // shockwave and the hit share one point on the floor.
                Vector3 spot = Ground(Pos + dir * 1.3f);
                Squash(0.22f, 0.26f);
                // The damage radius of 3.3 matches the shockwave visual radius on the next line.
                Combat.Radial(owner, spot, 3.3f, HB(15f, 0.45f, 5f, true), 11f, null);
                Fx.Shockwave(spot, 3.3f, FxColor, 1f);
                Fx.Ground(spot, 2.2f, FxColor, 1.4f, 1);
                Fx.Burst(spot, new Color(0.6f, 0.5f, 0.4f), 10, 7f, 0.16f, 0.6f, 20f, 1f);
                Fx.Shake(0.35f, 0.15f);
                Sfx.Play(Snd.Land, 1f, 0.8f, 0.06f);
                Boom(spot + Vector3.up * 1.8f, "TUM!", 1f);
                yield return W(0.32f);
            }
        }

        // ----- HABILIDADE 1: ARREMESSO DE ANILHAS -----------------------------
        // A anilha sai rolando no CHÃO e atravessa tudo que tiver pela frente.

        protected override IEnumerator Skill1()
        {
            // Aims with a longer reach than the basic attack (14 versus 5), because the plate
            // travels along the ground.
            Vector3 dir = AimAt(14f, 30f);
            owner.actionMove = 0f;
            owner.Pose(new Vector3(-30f, 60f, 40f), new Vector3(-30f, -60f, -40f),
                       new Vector3(20f, 40f, 0f), 35f);
            yield return W(0.14f);
            owner.Pose(new Vector3(-80f, -40f, 0f), new Vector3(-60f, 30f, 0f),
                       new Vector3(15f, -40f, 0f), 85f);
            // The plate spawns on the ground 1.2 units ahead and moves at speed 19 along the aim
            // direction.
            var p = Throw(BagKind.WeightPlate, Ground(Pos + dir * 1.2f),
                dir * 19f, 15f, 0.45f, 1.7f, 1.25f);
            p.groundRoll = true;
            // Pierce, radius, knockback and the hit callback are all set before Send, so the
            // projectile launches with them.
            p.pierce = -1;
            p.radius = 0.75f;
            p.kb = 11f;
            // Each contact has a 30% chance of playing a hit sound, so a plate passing through a
            // crowd plays it on roughly three in ten of them.
            p.onHit = f => { if (Random.value < 0.3f) Sfx.Play(Snd.Hit, 0.4f, 0.8f, 0.06f); };
            p.Send();
            Sfx.Play(Snd.HeavySwing, 0.9f, 0.8f, 0.06f);
            MaybeQuote(0.35f);
            yield return W(0.22f);
        }

        // ----- HABILIDADE 2: PRÉ-TREINO ---------------------------------------
        // Toma o pré-treino: mais velocidade, mais velocidade de ataque e mais dano.

        protected override IEnumerator Skill2()
        {
            owner.actionMove = 0f;
            owner.Pose(new Vector3(-160f, 0f, 0f), new Vector3(-30f, 0f, -20f),
                       new Vector3(-25f, 0f, 0f), 35f);
            yield return W(0.22f);
            // All three buffs share the 6 s duration and the same label; the values match the
            // percentages in the second skill description.
            owner.Buff(Fighter.BuffStat.Move, 0.25f, 6f, "Pré-Treino", FxColor);
            owner.Buff(Fighter.BuffStat.AtkSpd, 0.30f, 6f, "Pré-Treino", FxColor);
            owner.Buff(Fighter.BuffStat.Damage, 0.15f, 6f, "Pré-Treino", FxColor);
            Fx.Burst(Chest, FxColor, 20, 6f, 0.14f, 0.7f, -2f, 1.5f);
            Fx.Ring(Pos, 0.6f, FxColor, 26, 7f, 0.2f, 0.25f, 0.5f);
            Sfx.Play(Snd.Glug, 0.8f, 1f, 0.06f);
            owner.Pose(new Vector3(-150f, 60f, 60f), new Vector3(-150f, -60f, -60f),
                       new Vector3(-10f, 0f, 0f), 40f);
            Squash(-0.22f, 0.35f);
            Say("BORAAA!", 1.5f);
            yield return W(0.35f);
        }

        // ----- ULTIMATE: SUPINO SÍSMICO ---------------------------------------
        // Levanta uma barra gigante e bate no chão três vezes, cada tremor maior.

        protected override IEnumerator Ultimate()
        {
            owner.actionMove = 0f;
            // Super armor stays on from here until all three slams and the bar cleanup have run.
            owner.superArmor = true;
            Say("É SÓ O AQUECIMENTO!", 2.2f);
            Transform bar = null;
            // The bar prop is only created outside batch mode. Every later use of `bar` is
            // null-checked, so the slams still run without it.
            if (!Application.isBatchMode)
            {
                bar = new GameObject("Barra").transform;
                bar.position = Pos + Vector3.up * 2.6f;
                // Points the bar's forward axis at the cross product of up and facing, which lays
                // the bar across the owner's facing direction.
                bar.rotation = Quaternion.LookRotation(Vector3.Cross(Vector3.up, owner.facing));
                BagProps.Dumbbell(bar, 3.2f);
                bar.localScale = Vector3.one * 1.6f;                 // barra gigante de PT
            }
            // Indexed by slam number. The third slam reaches radius 11 with damage 20, against 5
            // and 12 for the first.
            float[] radius = { 5f, 7.5f, 11f };
            float[] dmg = { 12f, 14f, 20f };
            for (int i = 0; i < 3; i++)
            {
                // levanta
                owner.Pose(new Vector3(-178f, 0f, 0f), new Vector3(-178f, 0f, 0f),
                           new Vector3(-20f, 0f, 0f), 30f);
                // Gives an upward velocity of 7 at the start of each lift, so the owner hops with
                // the bar.
                owner.vy = 7f;
                Squash(-0.2f, 0.25f);
                float tUp = 0f;
                // Each lift lasts 0.3 s of frame time and raises the bar from 2.8 to about 3.4
                // units above the owner.
                while (tUp < 0.3f)
                {
                    tUp += Time.deltaTime;
                    if (bar != null) bar.position = Pos + Vector3.up * (2.8f + tUp * 2f);
                    yield return null;
                }
                // BATE NO CHÃO
                owner.Pose(new Vector3(-40f, 0f, 0f), new Vector3(-40f, 0f, 0f),
                           new Vector3(40f, 0f, 0f), 90f);
                // Snaps the bar down to the same forward spot where the impact is computed.
                if (bar != null) bar.position = Pos + owner.facing * 1.2f + Vector3.up * 0.4f;
                Vector3 spot = Ground(Pos + owner.facing * 1.2f);
                // Slam i scales several values together: the third HB argument goes 5, 7, 9 and
                // the last Radial argument goes 10, 16, 22.
                Combat.Radial(owner, spot, radius[i], HB(dmg[i], 0.6f, 5f + i * 2f, true), 10f + i * 6f, null);
                Fx.Shockwave(spot, radius[i], FxColor, 1f + i * 0.5f);
                Fx.Ground(spot, radius[i] * 0.6f, FxColor, 2f + i * 0.5f, 1);
                Fx.Burst(spot, new Color(0.6f, 0.5f, 0.4f), 14 + i * 6, 9f, 0.2f, 0.8f, 22f, 1.4f);
                Fx.Shake(0.5f + i * 0.3f, 0.3f);
                // The third slam plays the Cheer sound instead of UltBoom.
                Sfx.Play(i == 2 ? Snd.Cheer : Snd.UltBoom, 1f, 0.9f, 0.06f);
                Squash(0.3f, 0.3f);
                // Labels the first two slams "1!" and "2!" and the last "MONSTRO!!", with each
                // popup 0.25 larger than the one before.
                if (Mine) BagFx.Boom(spot + Vector3.up * 2.4f, i == 2 ? "MONSTRO!!" : (i + 1) + "!", FxColor, 1f + i * 0.25f);
                yield return W(0.32f);
            }
            if (bar != null) Destroy(bar.gameObject);
            owner.superArmor = false;
            yield return W(0.2f);
        }
    }
}
