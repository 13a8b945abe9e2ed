/*
 * Implements a frying-pan weapon kit on BagWeapon. It defines fixed stats and text, a voxel pan
 * model, and coroutines for a three-step basic combo, two skills and an ultimate. Each coroutine
 * aims, poses the owner, deals damage through Combat.Arc/Radial or BagProj projectiles, plays
 * effects and sound, and paces itself with W delays. Thrown projectiles have all their fields set
 * before Send(). Ultimate waits only 0.4 s itself and passes the Banquet sequence to RunSide.
 * Banquet grows a table, heals allies, waits 1.2 s, then fires ten plates and a radial blast from
 * one point.
 */
using UnityEngine;

namespace SelvaNex
{
    public class BagFryingPan : BagWeapon
    {
        /// <summary>
        /// Shared by Skill1's pepper sparks and its "ATCHIM!" popup.
        /// </summary>
        static readonly Color Pepper = new Color(0.85f, 0.25f, 0.15f);
        public override string Name { get { return "Frigideira"; } }

        public override string Description
        {
            get { return "Frigideiradas certeiras e uma frigideira que quica de cabeça em cabeça."; }
        }

        public override Color FxColor { get { return new Color(1f, 0.68f, 0.3f); } }

        public override string[] AbilityNames
        {
            get { return new[] { "Frigideirada", "Chuva de Temperos", "Sachê Explosivo", "Banquete Explosivo" }; }
        }

        protected override string[] SkillDescs
        {
            get
            {
                return new[]
                {
                    "Sacode o pimenteiro na frente: os monstros espirram, ficam lentos e ardem (dano por segundo).",
                    "Arremessa um sachê de ração que explode em área. Gatos aprovam.",
                    "SUPREMA: uma mesa de banquete surge: cura o grupo em volta e depois os pratos voam para todo lado e a mesa explode."
                };
            }
        }

        public override float[] CooldownMax { get { return new[] { 6.5f, 7f }; } }
        public override float MoveSpeed { get { return 6.6f; } }
        public override float MaxHp { get { return 240f; } }
        public override float PreferredRange { get { return 2.4f; } }

        protected override string[] Quotes
        {
            get { return new[] { "Miau! Ao ponto!", "Falta sal nesse monstro.", "Chef de cozinha, não de briga... mas pode ser.", "Sete vidas, uma frigideira." }; }
        }

        public override void BuildModel(Transform socket, bool golden)
        {
            // The golden flag is stored before Mark and the model build; the pan hangs on a pivot
            // 0.86 forward of the socket.
            this.golden = golden;
            Mark(socket);
            BagProps.Pan(VoxelFactory.Pivot(socket, new Vector3(0f, 0f, 0.86f), "Panela"));
        }

        protected override System.Collections.IEnumerator Basic(int step)
        {
            // The throw (step 2) aims with 14 where the two swings use 5; all three share the 35
            // argument.
            Vector3 dir = AimAt(step == 2 ? 14f : 5f, 35f);
            owner.actionMove = 0.3f;
            if (step < 2)
            {
                // s mirrors the swing: step 0 uses +1 and step 1 uses -1, flipping pose yaw and
                // slash direction so consecutive swings alternate sides.
                float s = step == 0 ? 1f : -1f;
                owner.Pose(new Vector3(-120f, 75f * s, 0f), new Vector3(-30f, 0f, -20f), new Vector3(0f, 30f * s, 0f), 36f);
                yield return W(0.1f);
                owner.Pose(new Vector3(-85f, -65f * s, 0f), new Vector3(15f, 0f, -20f), new Vector3(10f, -30f * s, 0f), 65f);
                owner.Dash(dir * 4f, 0.07f);
                Fx.SlashArc(Pos, dir, 2.1f, 130f, FxColor, 1.05f, s < 0f);
                // Arc returns a hit count. Any hit plays a hit sound with random pitch and, with
                // 20% chance, a "PIMBA!" label 1.8 ahead; a miss plays a swing sound instead.
                if (Combat.Arc(owner, Pos, dir, 2.7f, 70f, HB(9.5f, 0.25f, 0f), 7f, null) > 0)
                {
                    Sfx.Play(Snd.Hit, 0.7f, Random.Range(1f, 1.25f));
                    if (Random.value < 0.2f) Boom(Pos + dir * 1.8f + Vector3.up * 1.6f, "PIMBA!", 0.8f);
                }
                else Sfx.Play(Snd.HeavySwing, 0.5f, 1.4f);
                yield return W(0.2f);
                // Ends the swing steps here so they never fall through into the throw below.
                yield break;
            }
            PoseThrowWind(34f);
            yield return W(0.12f);
            PoseThrowGo(70f);
            // Launched from 0.5 ahead of the right hand, with 22 units/s along the aim plus 1.5
            // upward.
            var p = Throw(BagKind.Pan, HandR + dir * 0.5f, dir * 22f + Vector3.up * 1.5f, 11f, 0.3f, 2f, 1.1f);
            p.chain = 3; p.chainRange = 8f; p.radius = 0.65f; p.kb = 6f;
            p.onHit = delegate(Fighter f) { Sfx.Play(Snd.Hit, 0.6f, Random.Range(0.9f, 1.3f)); };
            p.Send();
            yield return W(0.24f);
        }

        protected override System.Collections.IEnumerator Skill1()
        {
            Vector3 dir = AimAt(8f, 40f);
            owner.actionMove = 0.3f;
            // Four pulses 0.1 s apart, all using the one dir aimed at the start. An enemy that
            // stays in the cone gets Poison and Slow reapplied on each pulse.
            for (int i = 0; i < 4; i++)
            {
                owner.Pose(new Vector3(-110f, i % 2 == 0 ? 20 : -20, 0f), new Vector3(-30f, 0f, -20f), new Vector3(5f, 0f, 0f), 70f);
                foreach (Fighter f in Combat.Enemies(owner))
                {
                    Vector3 d = Combat.Flat(f.transform.position - Pos);
                    // Enemies count only within 6.5 flat units and 42° of dir.
                    if (d.magnitude > 6.5f || Vector3.Angle(dir, d) > 42f) continue;
                    // Fighters flagged remoteMob get no Poison or Slow here; the Arc below is
                    // still called for the cone.
                    if (!f.remoteMob) { f.Poison(4.5f * BonusMult, 3f, owner); f.Slow(1.8f); }
                    // Checked on the first pulse only, so each enemy can sneeze at most once per
                    // cast (15% chance).
                    if (i == 0 && Mine && Random.value < 0.15f)
                        BagFx.Say(f.transform, "ATCHIM!", Pepper, 1.2f, 2.4f);
                }
                Combat.Arc(owner, Pos, dir, 6.5f, 40f, HB(3.5f, 0.1f, 0f), 1.5f, null);
                Fx.Sparks(HandR + dir * 0.5f, dir, Pepper, 10, 12f, 0.7f, 0.5f);
                Fx.Burst(Pos + dir * 3f + Vector3.up, new Color(0.5f, 0.3f, 0.2f), 6, 4f, 0.1f, 0.6f, 2f, 0.6f);
                Sfx.Play(Snd.Wind, 0.4f, 1.8f);
                yield return W(0.1f);
            }
            MaybeQuote();
            yield return W(0.15f);
        }

        protected override System.Collections.IEnumerator Skill2()
        {
            // Targets the nearest enemy within 13; with none, the landing point is 7 ahead along
            // Aim, snapped to ground.
            Fighter t = Combat.NearestEnemy(owner, 13f);
            Vector3 at = Ground(t != null ? t.transform.position : Pos + Aim * 7f);
            owner.actionMove = 0.4f;
            PoseThrowWind(34f);
            yield return W(0.12f);
            PoseThrowGo(70f);
            Vector3 from = HandR + Vector3.up * 0.3f;
            Vector3 dd = Combat.Flat(at - from);
            float spd = 14f;
            float g = 26f;
            // Flight time is the flat distance at 14 units/s, clamped to 0.35–0.9 s. For example,
            // 7 units gives 0.5 s, 2 units rises to 0.35, and 13 units drops to 0.9.
            float t2 = Mathf.Clamp(dd.magnitude / spd, 0.35f, 0.9f);
            // Solves the ballistic arc so the sachet reaches at after t2. Horizontal speed is
            // dd/t2, and vertical speed is g·t2/2 + Δy/t2. For a flat 7-unit throw this is 14
            // forward and 6.5 up, and 6.5·0.5 − 13·0.25 = 0 puts the landing back at ground
            // height.
            Vector3 v0 = dd / t2 + Vector3.up * (g * t2 * 0.5f + (at.y - from.y) / t2);
            var p = Throw(BagKind.Sachet, from, v0, 17f, 0.5f, t2 + 0.6f, 1.4f);
            // Must match the g used for v0, or the sachet lands off target.
            p.gravity = g;
            p.explodeR = 3.6f;
            p.explodeDmg = 17f * BonusMult;
            p.kb = 12f;
            p.radius = 0.5f;
            // The owner is captured for the landing callback; the null test there covers an owner
            // destroyed mid-flight.
            var me = owner;
            p.onEnd = delegate(Vector3 pos)
            {
                Fx.Shockwave(pos, 3.6f, FxColor);
                Fx.Burst(pos + Vector3.up * 0.3f, new Color(0.65f, 0.45f, 0.3f), 14, 8f, 0.12f, 0.6f, 16f, 1.2f);
                Sfx.Play(Snd.Explosion, 0.6f, 1.3f);
                if (me != null && me.isLocal)
                    BagFx.Boom(pos + Vector3.up * 1.6f, "MIAAAU!", new Color(1f, 0.68f, 0.3f));
            };
            p.Send();
            yield return W(0.2f);
        }

        protected override System.Collections.IEnumerator Ultimate()
        {
            owner.actionMove = 0.2f;
            PoseCheer(30f);
            Say("O JANTAR ESTÁ SERVIDO!");
            // The banquet spot is 2 units ahead of where the owner faces, snapped to ground.
            RunSide(Banquet(Ground(Pos + owner.facing * 2f)));
            yield return W(0.4f);
        }

        System.Collections.IEnumerator Banquet(Vector3 at)
        {
            Transform table = null;
            // In batch mode no table is built and table stays null. Every later use is
            // null-guarded, so the heal and blast still happen headless.
            if (!Application.isBatchMode)
            {
                table = new GameObject("Banquete").transform;
                table.position = at;
                Color wood = VoxelFactory.Hex("8a5a32");
                Color cloth = VoxelFactory.Hex("f4f0e8");
                Color red = VoxelFactory.Hex("e84848");
                VoxelFactory.Cube(table, new Vector3(0f, 0.9f, 0f), new Vector3(3.2f, 0.16f, 1.6f), cloth);
                for (int i = -2; i <= 2; i++) VoxelFactory.Cube(table, new Vector3(i * 0.62f, 0.95f, 0f), new Vector3(0.3f, 0.02f, 1.62f), red);
                foreach (float lx in new[] { -1.4f, 1.4f }) foreach (float lz in new[] { -0.65f, 0.65f })
                        VoxelFactory.Cube(table, new Vector3(lx, 0.42f, lz), new Vector3(0.14f, 0.84f, 0.14f), wood);
                for (int k = 0; k < 4; k++)
                    BagProps.DishPlate(VoxelFactory.Pivot(table, new Vector3(-1.1f + k * 0.74f, 1.02f, k % 2 == 0 ? 0.3f : -0.3f), "Prato"), 0.5f);
                var chick = VoxelFactory.Pivot(table, new Vector3(0f, 1.2f, 0f), "Frango");
                VoxelFactory.Cube(chick, Vector3.zero, new Vector3(0.5f, 0.3f, 0.4f), VoxelFactory.Hex("d88a3a"));
                VoxelFactory.Cube(chick, new Vector3(0.28f, 0.05f, 0.12f), new Vector3(0.12f, 0.08f, 0.08f), Color.white);
                // Starts at 0.1 scale for the pop-in below.
                table.localScale = Vector3.one * 0.1f;
            }

            // pop-in
            float t = 0f;
            // Grows from 0.1 to 1.1 over 0.3 s, for example 0.6 at t = 0.15, then snaps back to 1
            // for a small overshoot.
            while (t < 0.3f)
            {
                t += Time.deltaTime;
                if (table != null) table.localScale = Vector3.one * Mathf.Lerp(0.1f, 1.1f, t / 0.3f);
                yield return null;
            }
            if (table != null) table.localScale = Vector3.one;
            // The heal happens once, right after the table finishes appearing.
            HealAlliesAt(at, 7f, 0.25f, Weapon.HealGreen);
            Sfx.Play(Snd.Heal, 0.8f, 1.1f);
            Sfx.Play(Snd.Munch, 0.8f);

            yield return new WaitForSeconds(1.2f);

            // EXPLOSÃO CULINÁRIA
            if (owner == null)
            {
                // If the owner is gone after the wait, the table is removed without the blast,
                // since both Fire and Radial take the owner.
                if (table != null) Destroy(table.gameObject);
                yield break;
            }
            // Ten plates at 36° steps (0 to 324) cover the full circle. Each starts 1.1 up and 0.6
            // out from the center and flies at 20 units/s.
            for (int i = 0; i < 10; i++)
            {
                Vector3 dir = Quaternion.Euler(0f, i * 36f, 0f) * Vector3.forward;
                var p = BagProj.Fire(owner, BagKind.Plate, at + Vector3.up * 1.1f + dir * 0.6f, dir * 20f,
                    HB(14f, 0.35f, 0f), 1.3f, 1.2f);
                p.pierce = -1; p.radius = 0.7f;
                p.kb = 7f;
                p.Send();
            }
            // The radial hit is centered on the table itself, with radius 6.
            Combat.Radial(owner, at, 6f, HB(20f, 0.5f, 4f, true), 14f, null);
            Fx.Shockwave(at, 6f, FxColor, 1.4f);
            Fx.Burst(at + Vector3.up, VoxelFactory.Hex("8a5a32"), 18, 9f, 0.2f, 0.8f, 18f, 1.3f);
            Fx.Shake(0.45f, 0.25f);
            Sfx.Play(Snd.Explosion, 0.9f);
            Sfx.Play(Snd.Shatter, 0.7f, 1.2f);
            if (Mine) BagFx.Boom(at + Vector3.up * 2.6f, "BON APPÉTIT!", FxColor, 1.4f);
            // The table is removed only after all projectiles and effects have been launched.
            if (table != null) Destroy(table.gameObject);
        }
    }
}
