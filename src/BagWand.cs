/*
 * A weapon with randomized attacks. Each basic attack casts one of four spells at random, or
 * rarely throws a homing duck bag. Skill1 draws one of four large effects at a chosen ground
 * point. Skill2 blinks forward, with a blast at each end and a chance to land off target. The
 * ultimate hands a separate coroutine to RunSide; that coroutine brings a figure built from cubes
 * down over the owner, drops twelve star meteors, then sets off a final blast. The static colors
 * are shared by Spell and Skill1, and the `Mine` checks keep banners and speech to the local
 * player.
 */
using System.Collections;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Varinha de Estagiário — C. Magos aleatórios. Cada disparo sorteia
    /// um feitiço (fogo, gelo, raio ou água) e às vezes nasce um pato.
    /// </summary>
    public class BagWand : BagWeapon
    {
        /// <summary>
        /// Fire, Bolt and Ice also fill Skill1's color array by pick index, so changing them
        /// recolors both the small spells and the big warnings.
        /// </summary>
        static readonly Color Fire    = new Color(1.0f, 0.50f, 0.15f);
        static readonly Color Ice     = new Color(0.55f, 0.85f, 1.0f);
        static readonly Color Bolt    = new Color(1.0f, 0.95f, 0.4f);
        static readonly Color Bubble  = new Color(0.5f, 0.9f, 1.0f);

        public override string Name => "Varinha de Estagiário";
        public override string Description => "Cada disparo é um feitiço sorteado (fogo, gelo, raio ou bolha). Às vezes sai um pato.";
        public override Color FxColor => new Color(0.66f, 0.56f, 1.0f);
        public override string[] AbilityNames => new[] { "Feitiço do Dia", "Sorteio Arcano", "Teleporte Errado", "Chamei o Professor" };
        protected override string[] SkillDescs => new[]
        {
            "Sorteia uma magia grande: Bola de Fogo Gigante, Chuva de Raios, Nevasca ou... um Pato Gigante caindo do céu.",
            "Teleporta para a frente deixando uma explosão nos dois lados. Às vezes erra o lugar (faz parte).",
            "SUPREMA: chama o professor. Um mago gigante aparece no céu e faz chover meteoros em volta, com uma explosão final enorme."
        };
        public override float[] CooldownMax => new[] { 6.5f, 6.0f };
        public override float MoveSpeed => 6.8f;
        public override float MaxHp => 190f;
        public override float PreferredRange => 8f;
        protected override string[] Quotes => new[] { "Isso tava no tutorial?", "Juro que estudei!", "Ops... era pra ser fogo.", "Vale hora complementar?" };

        /// <summary>
        /// The golden flag is stored before Mark runs. The model is a shaft cube, a darker grip
        /// cube behind it, an orb pivot holding a star prop, and a collar cube just below the orb.
        /// </summary>
        public override void BuildModel(Transform socket, bool golden)
        {
            this.golden = golden;
            Mark(socket);
            // haste de madeira escura
            VoxelFactory.Cube(socket, new Vector3(0f, 0f, 0.26f), new Vector3(0.05f, 0.05f, 0.58f), VoxelFactory.Hex("7a4a2a"), false, false, false, "v");
            VoxelFactory.Cube(socket, new Vector3(0f, 0f, -0.02f), new Vector3(0.07f, 0.07f, 0.12f), VoxelFactory.Hex("3a2418"), false, false, false, "v");
            // orbe
            var orb = VoxelFactory.Pivot(socket, new Vector3(0f, 0f, 0.60f), "Orb");
            BagProps.Star(orb, VoxelFactory.Hex("ffe04a"));
            // The star is built at the pivot's default scale and then halved through the parent,
            // so the prop itself needs no size argument.
            orb.localScale = Vector3.one * 0.5f;
            VoxelFactory.Cube(socket, new Vector3(0f, 0f, 0.50f), new Vector3(0.08f, 0.08f, 0.05f), VoxelFactory.Hex("d8d0b0"), false, false, false, "v");
        }

        /// <summary>
        /// Kind 0 is fire, 1 is ice and 2 is lightning, and every other value falls to water.
        /// Callers pass Random.Range(0, 4), whose integer form excludes 4, so kind 3 is the water
        /// case.
        /// </summary>
        void Spell(Vector3 from, Vector3 dir, int kind)
        {
            switch (kind)
            {
                case 0:
                {
                    Projectile.NextStyle = ProjStyle.Fire;
                    var p = Projectile.Spawn(owner, from, dir * 26f, 0.4f, HB(8.5f, 0.15f), 4f, Fire, 0.4f, 1f);
                    // The owner is copied into a local so the burn callback credits the fighter
                    // that cast the spell, rather than reading the field again when the projectile
                    // lands.
                    var me = owner;
                    // The burn skips null fighters and any fighter flagged remoteMob. The ice slow
                    // below uses the same guard.
                    p.onHitFighter = f => { if (f != null && !f.remoteMob) f.Burn(3f, 2f, me); };
                    break;
                }
                case 1:
                {
                    Projectile.NextStyle = ProjStyle.Ice;
                    var p = Projectile.Spawn(owner, from, dir * 28f, 0.4f, HB(7.5f, 0.2f), 3f, Ice, 0.36f, 1f);
                    p.onHitFighter = f => { if (f != null && !f.remoteMob) f.Slow(1.6f); };
                    break;
                }
                case 2:
                {
                    // relampago: desce num alvo proximo / a frente
                    var t = NearestTo(from + dir * 6f, 9f);
                    // If a target lies within 9 units of a point 6 units ahead, the bolt ends one
                    // unit above its transform and hits it. Otherwise the bolt is drawn to a spot
                    // 11 units ahead and hits nothing.
                    var endPos = t != null ? t.transform.position + Vector3.up : from + dir * 11f;
                    Fx.Lightning(from, endPos, Bolt, 0.12f, 7, 0.2f);
                    if (t != null) HitOne(t, HB(9f, 0.25f, 0f, false), dir * 3f);
                    Sfx.Play(Snd.Zap, 0.4f, 1.4f, 0.06f);
                    break;
                }
                default:
                {
                    Projectile.NextStyle = ProjStyle.Water;
                    // The bubble is the slowest shot (speed 16 against 26 to 28 for the others)
                    // and has no on-hit callback.
                    Projectile.Spawn(owner, from, dir * 16f, 0.6f, HB(7f, 0.35f), 8f, Bubble, 0.55f, 1.2f);
                    break;
                }
            }
        }

        protected override IEnumerator Basic(int step)
        {
            var dir = AimAt(18f, 24f);
            owner.actionMove = 0.6f;
            owner.Pose(new Vector3(-140, 10, 0), new Vector3(-30, 0, -20), new Vector3(-4, 20, 0), 45f);
            yield return W(0.08f);
            owner.Pose(new Vector3(-88, -6, 0), new Vector3(-20, 0, -20), new Vector3(10, -10, 0), 85f);
            // The spawn point is taken after the second pose, so it follows the hand in its
            // release position.
            var from = HandR + dir * 0.6f + Vector3.up * 0.15f;
            // Incidente rarissimo: nasce um pato ao inves do efeito
            if (UnityEngine.Random.value < 0.05f)
            {
                var bp = Throw(BagKind.Duck, from, dir * 14f, 6f, 0.4f, 2.2f, 1.2f);
                bp.homing = 260f;
                bp.explodeR = 3f;
                // Only the duck's explosion damage is multiplied by BonusMult here. The spell
                // damages are passed as fixed numbers.
                bp.explodeDmg = 18f * BonusMult;
                bp.radius = 0.6f;
                // The duck quacks once on throw and again when its flight ends, through this
                // callback.
                bp.onEnd = pos => { Sfx.Play(Snd.Quack, 0.9f, 0.9f, 0.06f); };
                bp.Send();
                Sfx.Play(Snd.Quack, 0.7f, 1.2f, 0.06f);
                Say("QUACK?!", 1.2f);
            }
            else
            {
                int kind = UnityEngine.Random.Range(0, 4);
                Spell(from, dir, kind);
                if (UnityEngine.Random.value < 0.15f)
                {
                    yield return W(0.06f);
                    // The follow-up re-reads HandR after the wait and drops the upward offset. It
                    // turns the aim by a random yaw in [-8, 8] degrees and draws its own kind, so
                    // it can differ from the first spell.
                    Spell(HandR + dir * 0.6f, Quaternion.Euler(0f, UnityEngine.Random.Range(-8f, 8f), 0f) * dir, UnityEngine.Random.Range(0, 4));
                    // The "x2!" banner appears only for the local player, on 30% of double casts.
                    if (Mine && UnityEngine.Random.value < 0.3f) BagFx.Boom(Chest + Vector3.up, "x2!", FxColor, 0.8f);
                }
            }
            // This burst and sound run in both branches, so a duck throw still shows the cast
            // flash.
            Fx.Burst(from, FxColor, 4, 3f, 0.08f, 0.25f);
            Sfx.Play(Snd.Cast, 0.3f, 1.4f, 0.06f);
            // Step 2 of the combo recovers for 0.24 seconds instead of 0.16.
            yield return W(step == 2 ? 0.24f : 0.16f);
        }

        protected override IEnumerator Skill1()
        {
            owner.actionMove = 0.2f;
            // One draw indexes the names array, the colors array and the switch. The order must
            // stay the same in all three: 0 fire, 1 lightning, 2 freeze, 3 duck.
            int pick = UnityEngine.Random.Range(0, 4);
            var t0 = Combat.NearestEnemy(owner, 14f);
            // The target is the nearest enemy within 14 units, or else the ground 7 units along
            // the aim.
            var at = Ground(t0 != null ? t0.transform.position : Pos + Aim * 7f);
            owner.Pose(new Vector3(-170, 0, 0), new Vector3(-40, 0, -30), new Vector3(-12, 0, 0), 30f);
            // aviso colorido sorteado
            string[] names = { "BOLA DE FOGO GIGANTE!", "CHUVA DE RAIOS!", "NEVASCA!", "PATO GIGANTE?!" };
            Color[] cols = { Fire, Bolt, Ice, new Color(1f, 0.85f, 0.2f) };
            // Only the local player sees the text banner. The colored ring at the caster is drawn
            // for everyone.
            if (Mine) BagFx.Boom(Chest + Vector3.up * 1.4f, names[pick], cols[pick], 0.9f);
            Fx.Ring(Pos, 0.5f, cols[pick], 24, 6f, 0.1f, 0.2f, 0.4f);
            yield return W(0.25f);
            owner.Pose(new Vector3(-95, 0, 0), new Vector3(-30, 0, -20), new Vector3(12, 0, 0), 70f);

            Fighter me = owner;
            switch (pick)
            {
                case 0: // Bola de Fogo Gigante
                {
                    Projectile.NextStyle = ProjStyle.Fire;
                    // The fireball is aimed from the hand at a point one unit above the target, at
                    // speed 20. Its onExplode callback adds a second radial hit of radius 4 where
                    // it bursts.
                    var p = Projectile.Spawn(owner, HandR + Vector3.up * 0.5f, (at + Vector3.up - HandR).normalized * 20f,
                                             1.2f, HB(16f, 0.4f, 3f, true), 10f, Fire, 1.3f, 1.4f);
                    p.onExplode = pos =>
                    {
                        Combat.Radial(me, pos, 4f, HB(14f, 0.3f, 2f, false), 9f);
                        Fx.Shockwave(pos, 4f, Fire, 1.1f);
                    };
                    Sfx.Play(Snd.Fireball, 0.9f, 0.8f, 0.06f);
                    break;
                }
                case 1: // Chuva de Raios
                    // The strikes are passed to RunSide instead of being yielded, so this skill
                    // goes on to its quote and short wait without walking through all six bolts.
                    RunSide(Bolts(at));
                    break;
                case 2: // Nevasca gigante (congela)
                    Combat.Radial(owner, at, 5f, HB(10f, 0.3f, 0f, false), 2f);
                    // Freeze uses the same 5-unit radius as the damage pulse and skips remoteMob
                    // fighters.
                    foreach (var f in EnemiesIn(at, 5f)) if (!f.remoteMob) f.Freeze(1.4f);
                    Fx.Ring(at, 0.6f, Ice, 40, 9f, 0.2f, 0.3f, 0.7f);
                    Fx.Burst(at + Vector3.up * 3f, Color.white, 30, 5f, 0.14f, 1.2f, 4f, 0.6f);
                    Sfx.Play(Snd.IceBig, 0.8f, 1.0f, 0.06f);
                    break;
                default: // Pato Gigante caindo
                {
                    // The giant duck starts 16 units above the target, moving down at 4 units per
                    // second. Gravity, splash radius and knockback are raised well above the
                    // basic-attack duck.
                    var bp = Throw(BagKind.Duck, at + Vector3.up * 16f, Vector3.down * 4f, 20f, 0.6f, 3f, 3.6f);
                    bp.gravity = 30f;
                    bp.explodeR = 4.6f;
                    bp.explodeDmg = 24f * BonusMult;
                    bp.kb = 14f;
                    bp.radius = 1.4f;
                    bp.onEnd = pos =>
                    {
                        Fx.Shockwave(pos, 4.6f, new Color(1f, 0.85f, 0.2f), 1.3f);
                        Fx.Shake(0.4f, 0.2f);
                        Sfx.Play(Snd.Quack, 1f, 0.55f, 0.06f);
                    };
                    bp.Send();
                    break;
                }
            }
            MaybeQuote(0.5f);
            yield return W(0.25f);
        }

        /// <summary>
        /// There are six strikes 0.12 seconds apart, about 0.72 seconds in all. Each strike samples
        /// a point within 5 units of the target, including height, and looks for a fighter within 7
        /// of it. With no fighter found, it strikes a random ground spot inside a ±4 square.
        /// </summary>
        IEnumerator Bolts(Vector3 at)
        {
            for (int i = 0; i < 6; i++)
            {
                var victim = NearestTo(at + UnityEngine.Random.insideUnitSphere * 5f, 7f);
                var spot = victim != null ? victim.transform.position : Ground(at + new Vector3(UnityEngine.Random.Range(-4f, 4f), 0f, UnityEngine.Random.Range(-4f, 4f)));
                Fx.Lightning(spot + Vector3.up * 14f, spot, Bolt, 0.22f, 9, 0.25f);
                // The 2-unit radial hit lands even when no victim was found, so empty strikes can
                // still catch anyone standing at the random spot.
                Combat.Radial(owner, spot, 2f, HB(11f, 0.35f, 0f, false), 4f);
                Fx.Ring(spot, 0.3f, Bolt, 16, 6f, 0.1f, 0.2f, 0.3f);
                Sfx.Play(Snd.Thunder, 0.4f, 1.5f, 0.06f);
                yield return new WaitForSeconds(0.12f);
            }
        }

        protected override IEnumerator Skill2()
        {
            owner.actionMove = 0f;
            var d = Aim; var from = Pos;
            // One cast in four misses. The miss adds a random offset of up to 5 units on the
            // ground plane to the 8-unit forward target.
            var fail = UnityEngine.Random.value < 0.25f; // teleporte errado (faz parte)
            var to = from + d * 8f;
            if (fail)
            {
                var off = UnityEngine.Random.insideUnitCircle * 5f;
                to += new Vector3(off.x, 0, off.y);
            }
            // The destination is grounded first and then clamped against the starting point, so
            // even a missed blink stays inside the arena.
            to = Combat.ClampToArena(from, Ground(to), 0.5f);
            // The first blast is placed before the teleport and the second after it, so there is a
            // blast at both the departure and the arrival point.
            Combat.Radial(owner, from, 2.6f, HB(9f, 0.3f), 8f);
            Fx.Burst(from + Vector3.up, FxColor, 16, 7f, 0.12f, 0.4f);
            Fx.Warp(from, FxColor, false);
            Sfx.Play(Snd.Blink, 0.8f, 1.1f, 0.06f);
            owner.Teleport(to);
            // Max keeps any longer invulnerability. An existing 0.1 becomes 0.3, while 0.5 stays
            // 0.5.
            owner.invuln = Mathf.Max(owner.invuln, 0.3f);
            Fx.Warp(to, FxColor, true);
            Combat.Radial(owner, to, 2.6f, HB(9f, 0.3f), 8f);
            Squash(-0.2f, 0.2f);
            if (fail) Say(UnityEngine.Random.value < 0.5f ? "Ops! Lugar errado." : "Era pra ser ali...", 1.6f);
            yield return W(0.2f);
        }

        protected override IEnumerator Ultimate()
        {
            owner.actionMove = 0.3f;
            PoseCheer(30f);
            Say("PROFESSOOOR! SOCORRO!", 2.2f);
            // Pos is read once for the center, but the coroutine follows the live Pos while it
            // runs. The center only sets the figure's first placement.
            RunSide(Professor(Pos));
            yield return W(0.4f);
        }

        IEnumerator Professor(Vector3 center)
        {
            Transform prof = null;
            // In batch mode no figure is built and prof stays null. Every visual step checks for
            // null, while the meteors and the final blast still run on the same timing.
            if (!Application.isBatchMode)
            {
                prof = new GameObject("Professor").transform;
                prof.position = center + Vector3.up * 2f;
                BuildProfessor(prof);
            }
            // desce do ceu
            float t = 0f;
            // The figure descends over 0.6 seconds. It holds 2 units behind the owner at a height
            // of 6 + 3t, and its scale eases from 0.2 to 1. Mathf.SmoothStep clamps, so an
            // overshoot of t on the last frame still gives scale 1.
            while (t < 0.6f)
            {
                t += Time.deltaTime;
                if (prof != null)
                {
                    prof.position = Pos + new Vector3(0f, 6f + t * 3f, -2f);
                    prof.localScale = Vector3.one * Mathf.SmoothStep(0.2f, 1f, t / 0.6f);
                }
                yield return null;
            }
            if (Mine && prof != null) BagFx.Say(prof, "Quem chamou o professor?!", new Color(0.7f, 0.6f, 1f), 2.4f, 4.2f, false);
            // chuva de meteoros em torno
            for (int i = 0; i < 12 && owner != null; i++)
            {
                var vc = NearestTo(Pos + UnityEngine.Random.insideUnitSphere * 7f, 12f);
                var spot = vc != null ? vc.transform.position : Ground(Pos + new Vector3(UnityEngine.Random.Range(-8f, 8f), 0f, UnityEngine.Random.Range(-8f, 8f)));
                // Each meteor spawns 14 units above its spot with up to ±3 units of horizontal
                // jitter, so it can land beside the chosen victim rather than on it.
                var m = BagProj.Fire(owner, BagKind.Star, spot + new Vector3(UnityEngine.Random.Range(-3f, 3f), 14f, UnityEngine.Random.Range(-3f, 3f)), Vector3.down * 8f, HB(14f, 0.3f), 3f, 1.6f);
                m.gravity = 36f;
                m.explodeR = 2.6f;
                m.explodeDmg = 14f * BonusMult;
                m.kb = 8f;
                m.onEnd = pos => { Fx.Burst(pos + Vector3.up * 0.3f, new Color(1f, 0.85f, 0.3f), 10, 7f, 0.16f, 0.5f, 10f, 0.6f); };
                m.Send();
                // The figure sways with the meteor index. At i = 2, x = sin(1.4) × 1.5 ≈ 1.48.
                if (prof != null) prof.position = Pos + new Vector3(Mathf.Sin(i * 0.7f) * 1.5f, 7.8f + Mathf.Sin(i) * 0.3f, -2f);
                yield return new WaitForSeconds(0.13f);
            }
            yield return new WaitForSeconds(0.25f);
            // explosao final grande (gabaritou!)
            if (owner != null)
            {
                // The final blast is centered on the owner's position at that moment, not on the
                // cast position.
                var bc = Pos;
                Combat.Radial(owner, bc, 7.5f, HB(22f, 0.6f, 5f, true), 16f);
                Fx.Shockwave(bc, 7.5f, FxColor, 1.6f);
                Fx.Pillar(bc, FxColor, 14f, 2f, 0.6f);
                Fx.Flash(FxColor, 0.25f);
                Fx.Shake(0.6f, 0.3f);
                Sfx.Play(Snd.UltBoom, 0.9f, 1.15f, 0.06f);
                if (Mine) BagFx.Boom(bc + Vector3.up * 3f, "APROVADO!", FxColor, 1.6f);
            }
            // The figure shrinks linearly to zero over 0.4 seconds while rising 6 units per
            // second, and is then destroyed.
            if (prof != null)
            {
                t = 0f;
                while (t < 0.4f)
                {
                    t += Time.deltaTime;
                    prof.localScale = Vector3.one * (1f - t / 0.4f);
                    prof.position += Vector3.up * Time.deltaTime * 6f;
                    yield return null;
                }
                Destroy(prof.gameObject);
            }
        }

        /// <summary>O professor gigante (desenhado com props de cubo).</summary>
        static void BuildProfessor(Transform t)
        {
            var robe = VoxelFactory.Hex("5a4ab8");
            var skin = VoxelFactory.Hex("f2d0b0");
            var shirt = Color.white;
            var hat = VoxelFactory.Hex("4a3aa0");
            System.Func<Vector3, Vector3, Color, GameObject> C = (pos, scale, col) =>
                VoxelFactory.Cube(t, pos, scale, col, true, false, false, "v");
            C(new Vector3(0, 0f, 0), new Vector3(2.2f, 2.2f, 2f), skin);           // cabeca
            C(new Vector3(0, -1.2f, 0.3f), new Vector3(2.3f, 2.2f, 1.6f), shirt);  // camisa
            C(new Vector3(0, -2.6f, 0.4f), new Vector3(1.4f, 1.4f, 1.0f), shirt);  // saia
            C(new Vector3(0, 1.3f, 0), new Vector3(2.6f, 0.4f, 2.4f), hat);        // aba
            C(new Vector3(0, 2.3f, 0), new Vector3(1.6f, 1.8f, 1.6f), hat);        // chapeu
            C(new Vector3(0, 3.5f, -0.2f), new Vector3(0.9f, 1.2f, 0.9f), hat);
            C(new Vector3(0.2f, 4.3f, -0.4f), new Vector3(0.5f, 0.7f, 0.5f), hat);
            C(new Vector3(0, 1.6f, 1.15f), new Vector3(0.4f, 0.4f, 0.1f), VoxelFactory.Hex("ffe04a")); // estrela
            // Each mirrored pair sits at x = ±0.5 on the front face. The three cubes are layered
            // at increasing depth, from z = 1.02 to 1.06.
            foreach (var sd in new[] { -1f, 1f })
            {
                C(new Vector3(sd * 0.5f, 0.25f, 1.02f), new Vector3(0.35f, 0.4f, 0.05f), VoxelFactory.Hex("2a1a3a"));
                C(new Vector3(sd * 0.5f, 0.6f, 1.04f), new Vector3(0.6f, 0.14f, 0.05f), Color.white);
                C(new Vector3(sd * 0.5f, 0.25f, 1.06f), new Vector3(0.62f, 0.62f, 0.02f), VoxelFactory.Hex("c8a040"));
            }
            C(new Vector3(0, -0.1f, 1.1f), new Vector3(0.4f, 0.4f, 0.3f), VoxelFactory.Hex("e8a890"));
            C(new Vector3(0, -3.6f, -0.4f), new Vector3(2.6f, 2.2f, 1.6f), robe);   // capa puxada
            // The sleeves are mirrored at x = ±1.7, beside the robe.
            foreach (var sd in new[] { -1f, 1f })
                C(new Vector3(sd * 1.7f, -3.2f, 0.2f), new Vector3(0.7f, 0.7f, 1.6f), robe); // mangas
        }
    }
}
