/*
 * Defines two weapons built on BagWeapon. Each fills in display text, stats and a voxel model,
 * plus coroutines for a basic attack (given a combo step), two skills and an ultimate. The
 * coroutines pose the owner and spawn projectiles through Throw, setting their fields before Send.
 * They hit areas through Combat.Arc or Combat.Radial. Each ultimate hands a follow-up coroutine to
 * RunSide and returns after a short wait, so the follow-up keeps running after the ultimate's own
 * coroutine ends. The pan lid also keeps per-instance dent state: OnHurt raises it, OnTick clears
 * it and BonusMult reads it.
 */
using System.Collections;
using Unity.Netcode;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Light, fast weapon (180 HP, move speed 7.5) whose projectiles all get a homing value.
    /// </summary>
    public class BagCrumbs : BagWeapon
    {
        public override string Name => "Saco de Migalhas";
        public override string Description => "Migalhas de pão que perseguem os monstros sozinhas. Pombo raiz.";
        public override Color FxColor => new Color(1f, 0.82f, 0.5f);
        public override string[] AbilityNames => new[] { "Migalha Teleguiada", "Bicada Turbo", "Ru-Ru Sônico", "Revoada" };
        /// <summary>
        /// These three texts follow, in order, the last three entries of AbilityNames.
        /// </summary>
        protected override string[] SkillDescs => new[] {
            "Dispara para a frente bicando tudo pelo caminho (atravessa a horda).",
            "Um RU-RU tão alto que empurra os monstros para longe e deixa todos tontos.",
            "SUPREMA: chama a galera da praça. Quatro revoadas de pombos mergulham nos monstros mais perto."};
        public override float[] CooldownMax => new[] { 5f, 8f };
        public override float MoveSpeed => 7.5f;
        public override float MaxHp => 180;
        public override float PreferredRange => 8f;
        protected override string[] Quotes => new[] { "Ru-ru!", "Cadê o milho?", "Essa praça é minha!", "Ru... RU-RU!" };

        /// <summary>
        /// Stores the golden flag and marks the socket, then builds five coloured cubes under a
        /// pivot offset from the socket, so moving the pivot moves the whole bag.
        /// </summary>
        public override void BuildModel(Transform socket, bool golden)
        {
            this.golden = golden;
            Mark(socket);
            var w = VoxelFactory.Pivot(socket, new Vector3(0, -0.08f, 0.14f), "Saco");
            VoxelFactory.Cube(w, Vector3.zero, new Vector3(0.26f, 0.3f, 0.22f), VoxelFactory.Hex("c8a06a"));
            VoxelFactory.Cube(w, new Vector3(0, 0.17f, 0), new Vector3(0.22f, 0.06f, 0.18f), VoxelFactory.Hex("a8804a"));
            VoxelFactory.Cube(w, new Vector3(0.04f, 0.21f, 0.02f), new Vector3(0.08f, 0.06f, 0.07f), VoxelFactory.Hex("f0c070"));
            VoxelFactory.Cube(w, new Vector3(-0.05f, 0.22f, -0.03f), new Vector3(0.06f, 0.05f, 0.06f), VoxelFactory.Hex("e8b060"));
            VoxelFactory.Cube(w, new Vector3(0, 0.02f, 0.115f), new Vector3(0.14f, 0.1f, 0.01f), VoxelFactory.Hex("e86a4a"));
        }

        /// <summary>
        /// Step 2 throws four crumbs instead of two, with a 5.5 instead of 6 value in the same
        /// Throw argument, and waits 0.22 s instead of 0.14 s afterwards.
        /// </summary>
        protected override IEnumerator Basic(int step)
        {
            var dir = AimAt(18f, 30f);
            owner.actionMove = 0.7f;
            owner.Pose(new Vector3(-40, 20, 20), new Vector3(-30, 0, -20), new Vector3(0, 15, 0), 50f);
            yield return W(0.06f);
            owner.Pose(new Vector3(-120, -10, 0), new Vector3(-20, 0, -20), new Vector3(8, -12, 0), 80f);
            int n = step == 2 ? 4 : 2;
            for (int i = 0; i < n; i++)
            {
                // Yaw fans the shots evenly around the aim: with n = 4, i = 0..3 gives -21, -7, 7
                // and 21 degrees; with n = 2, -7 and 7. Pitch is random between -10 and -2
                // degrees.
                var d = Quaternion.Euler(Random.Range(-10f, -2f), (i - (n - 1) / 2f) * 14f, 0) * dir;
                var p = Throw(BagKind.Crumb, HandR + Vector3.up * 0.2f, d * 22f, step == 2 ? 5.5f : 6f, 0.08f, 1.3f);
                // These fields are set before Send, so the projectile is sent with them.
                p.homing = 280f; p.radius = 0.4f; p.kb = 2f;
                p.Send();
            }
            Sfx.Play(Snd.Pop, 0.35f, 1.6f);
            yield return W(step == 2 ? 0.22f : 0.14f);
        }

        /// <summary>
        /// Dash attack: a short wind-up, a 0.28 s dash, then a 70-degree arc of radius 2 in front
        /// of the owner, checked every frame for 0.3 s.
        /// </summary>
        protected override IEnumerator Skill1()
        {
            var dir = AimAt(12f);
            owner.actionMove = 0f;
            owner.superArmor = true;
            owner.Pose(new Vector3(20, 0, 60), new Vector3(20, 0, -60), new Vector3(55, 0, 0), 40f);
            Squash(-0.2f, 0.18f);
            yield return W(0.08f);
            owner.Dash(dir * 32f, 0.28f);
            Sfx.Play(Snd.Dash, 0.9f, 1.4f);
            // The same set goes to every Arc call during the dash, so hits are tracked across
            // frames rather than reset each frame.
            var already = new System.Collections.Generic.HashSet<Fighter>();
            // ghost starts at 0, so the first frame already spawns an afterimage; after that one
            // spawns about every 0.04 s.
            float t = 0, ghost = 0;
            while (t < 0.3f)
            {
                t += Time.deltaTime; ghost -= Time.deltaTime;
                if (ghost <= 0) { ghost = 0.04f; Fx.Afterimage(owner.model, FxColor, 0.22f); Fx.Burst(Chest, new Color(0.75f, 0.78f, 0.85f), 2, 3f, 0.08f, 0.5f, 2f); }
                Combat.Arc(owner, Pos, dir, 2f, 70f, HB(14f, 0.35f), 9f, already);
                yield return null;
            }
            // The loop outlasts the 0.28 s dash by a little, so StopDash runs after the dash time
            // has passed.
            owner.StopDash();
            Boom(Pos + Vector3.up * 2, "BICADA!", 1f);
            yield return W(0.15f);
        }

        /// <summary>
        /// Squashes down for 0.2 s, then springs up and hits everyone within 5.2 of the position
        /// taken at that moment.
        /// </summary>
        protected override IEnumerator Skill2()
        {
            owner.actionMove = 0f;
            owner.Pose(new Vector3(-30, 0, 70), new Vector3(-30, 0, -70), new Vector3(-25, 0, 0), 30f);
            Squash(-0.25f, 0.3f);
            yield return W(0.2f);
            Squash(0.25f, 0.3f);
            var p = Pos;
            Combat.Radial(owner, p, 5.2f, HB(8f, 0.9f), 15f);
            // Three rings at heights 0.8, 1.0 and 1.2, with the growing parameter at 10, 14 and
            // 18.
            for (int i = 0; i < 3; i++) Fx.Ring(p + Vector3.up * (0.8f + i * 0.2f), 0.5f, new Color(0.7f, 0.9f, 1f), 28, 10f + i * 4f, 0f, 0.25f, 0.45f);
            Fx.Shake(0.2f, 0.15f);
            Sfx.Play(Snd.Honk, 0.8f, 0.75f);
            Say("RU-RU!!!", 1.4f);
            yield return W(0.3f);
        }

        /// <summary>
        /// Returns after 0.35 s while Flock keeps running on its own through RunSide.
        /// </summary>
        protected override IEnumerator Ultimate()
        {
            owner.actionMove = 0.4f;
            PoseCheer(30f);
            Say("CHAMEI A GALERA DA PRAÇA!", 2.2f);
            RunSide(Flock());
            yield return W(0.35f);
        }

        /// <summary>
        /// Up to four waves of six pigeons, 0.55 s apart. The owner check runs before each wave, so
        /// the waves stop once the owner is null or dead.
        /// </summary>
        private IEnumerator Flock()
        {
            for (int wave = 0; wave < 4 && owner != null && owner.IsAlive; wave++)
            {
                Sfx.Play(Snd.Wind, 0.6f, 1.5f);
                for (int i = 0; i < 6; i++)
                {
                    // Random horizontal direction scaled to a distance between 6 and 10; the
                    // pigeon starts that far out and 9 to 12 units up.
                    var off = Random.insideUnitCircle.normalized * Random.Range(6f, 10f);
                    var topPos = Pos + new Vector3(off.x, 9f + Random.Range(0f, 3f), off.y);
                    // Searches within 16 of a point 30% of the offset on the opposite side: off =
                    // (8, 0) spawns at Pos + 8 on x and searches around Pos - 2.4 on x. With no
                    // target found, the dive aims at a random point within 6 of Pos.
                    var nearA = NearestTo(Pos + new Vector3(-off.x, 0f, -off.y) * 0.3f, 16f);
                    var dive = (nearA != null ? nearA.transform.position + Vector3.up : Pos + Random.insideUnitSphere * 6f) - topPos;
                    var p = Throw(BagKind.Pigeon, topPos, dive.normalized * 24f, 12f, 0.3f, 2.4f, 1.1f);
                    p.homing = 420f; p.pierce = 2; p.radius = 0.7f; p.kb = 5f;
                    p.Send();
                }
                yield return new WaitForSeconds(0.55f);
            }
        }
    }

    /// <summary>
    /// Heavier weapon (305 HP, move speed 6) whose damage grows with the dents it takes.
    /// </summary>
    public class BagPanLid : BagWeapon
    {
        /// <summary>
        /// Dent count, capped at 10, and the seconds left before it clears.
        /// </summary>
        private int dents;
        private float dentT;

        public override string Name => "Tampa de Panela";
        public override string Description => "Arremessa a tampa como bumerangue. Fica mais forte a cada amassado que leva.";
        public override Color FxColor => new Color(0.78f, 0.86f, 1f);
        public override string[] AbilityNames => new[] { "Tampa Voadora", "Escudo de Lata", "BLONG!", "Desmontar" };
        protected override string[] SkillDescs => new[] {
            "Ergue a tampa e avança como um tanque de lata, atropelando quem estiver na frente.",
            "Bate a colher na tampa: um BLONG tão alto que atordoa todo mundo em volta.",
            "SUPREMA: a armadura se desmonta e as peças voam em todas as direções, cortam tudo e voltam encaixando. No fim, um CLANG gigante."};
        public override float[] CooldownMax => new[] { 6f, 7f };
        public override float MoveSpeed => 6f;
        public override float MaxHp => 305;
        public override float PreferredRange => 6f;
        protected override string[] Quotes => new[] { "Ninguém amassa minha honra!", "Feito de 100% alumínio reciclado!", "Pela Ordem da Lata!", "Isso foi só um amassadinho." };
        /// <summary>
        /// Each dent adds 3%: 5 dents give 1.15 and the 10-dent cap gives 1.3.
        /// </summary>
        protected override float BonusMult => 1f + 0.03f * dents;

        /// <summary>
        /// Base handling runs first. Only positive damage adds a dent, and each such hit resets the
        /// 6 s timer. The line plays only when Mine is true and dents is a multiple of 5. Once
        /// dents is at 10 it stays 10, so the max line plays on every later hit.
        /// </summary>
        public override void OnHurt(float dmg, HitInfo h)
        {
            base.OnHurt(dmg, h);
            if (dmg <= 0) return;
            if (dents < 10) dents++;
            dentT = 6f;
            if (Mine && dents % 5 == 0) Say(dents >= 10 ? "AMASSADO NO MÁXIMO!" : "Tô ficando bravo...", 1.4f);
        }

        /// <summary>
        /// The timer only counts down while dents &gt; 0. After 6 s without positive damage, all
        /// dents drop to zero at once, not one by one.
        /// </summary>
        protected override void OnTick(float dt)
        {
            base.OnTick(dt);
            if (dents > 0 && (dentT -= dt) <= 0) dents = 0;
        }

        public override void BuildModel(Transform socket, bool golden)
        {
            this.golden = golden;
            Mark(socket);
            // The pivot is turned 90 degrees about X before BagProps.PanLid builds the lid on it.
            var w = VoxelFactory.Pivot(socket, new Vector3(0, 0, 0.22f), "Tampa");
            w.localRotation = Quaternion.Euler(90, 0, 0);
            BagProps.PanLid(w);
        }

        /// <summary>
        /// Step 2 throws two lids at -12 and +12 degrees around the aim; otherwise one goes
        /// straight along it. Each starts half a unit ahead of the right hand.
        /// </summary>
        protected override IEnumerator Basic(int step)
        {
            var dir = AimAt(14f, 26f);
            owner.actionMove = 0.5f;
            owner.Pose(new Vector3(-90, 70, 0), new Vector3(-30, 0, -20), new Vector3(0, 40, 0), 40f);
            yield return W(0.09f);
            owner.Pose(new Vector3(-90, -50, 0), new Vector3(-10, 0, -20), new Vector3(10, -30, 0), 85f);
            int n = step == 2 ? 2 : 1;
            for (int i = 0; i < n; i++)
            {
                Vector3 d = n == 1 ? dir : Quaternion.Euler(0f, i == 0 ? -12f : 12f, 0f) * dir;
                var p = Throw(BagKind.PanLid, HandR + d * 0.5f, d * 25f, 8f, 0.2f, 1.4f);
                // boomerang with boomOut sets the return; pierce -1 is passed as is for these
                // lids.
                p.boomerang = true; p.boomOut = 0.34f; p.pierce = -1; p.radius = 0.6f; p.kb = 5f;
                // Plays a hit sound on roughly a quarter of the hits, drawn per hit.
                p.onHit = f => { if (Random.value < 0.25f) Sfx.Play(Snd.Hit, 0.35f, 1.4f); };
                p.Send();
            }
            Sfx.Play(Snd.Dash, 0.5f, 1.6f);
            yield return W(step == 2 ? 0.26f : 0.18f);
        }

        /// <summary>
        /// Shield charge: a 0.12 s brace, then a 0.3 s dash while a 65-degree arc of radius 2.2 is
        /// checked each frame for 0.32 s.
        /// </summary>
        protected override IEnumerator Skill1()
        {
            var dir = AimAt(10f);
            owner.actionMove = 0f;
            owner.superArmor = true;
            owner.Pose(new Vector3(-95, 0, 0), new Vector3(-95, 0, 0), new Vector3(20, 0, 0), 40f);
            yield return W(0.12f);
            owner.Dash(dir * 24f, 0.3f);
            Sfx.Play(Snd.Dash, 1f, 0.8f);
            var hit = new System.Collections.Generic.HashSet<Fighter>();
            float left = 0.32f;
            while (left > 0)
            {
                left -= Time.deltaTime;
                // Arc's return value is compared with 0 to play the hit sound only on frames where
                // it is above zero; the shared set carries earlier hits across frames.
                if (Combat.Arc(owner, Pos, dir, 2.2f, 65f, HB(12f, 0.55f, 3f, true), 14f, hit) > 0) Sfx.Play(Snd.Hit, 0.6f, 0.9f);
                if (Random.value < 0.4f) Fx.Sparks(Pos + dir * 1.1f + Vector3.up, -dir, FxColor, 2, 6f, 0.6f);
                yield return null;
            }
            owner.StopDash();
            Squash(0.15f, 0.2f);
            MaybeQuote(0.35f);
            yield return W(0.2f);
        }

        protected override IEnumerator Skill2()
        {
            owner.actionMove = 0f;
            owner.Pose(new Vector3(-100, -20, 0), new Vector3(-150, 40, 0), new Vector3(0, 0, 0), 40f);
            yield return W(0.15f);
            owner.Pose(new Vector3(-100, -20, 0), new Vector3(-80, -10, 0), new Vector3(8, 0, 0), 90f);
            var p = Pos;
            // Hits everyone within 6 of the position taken after the 0.15 s wind-up.
            Combat.Radial(owner, p, 6f, HB(9f, 1.1f, 1f), 6f);
            for (int i = 0; i < 4; i++) Fx.Ring(p + Vector3.up * 1.2f, 0.4f, FxColor, 30, 9f + i * 3.5f, 0f, 0.2f, 0.4f + i * 0.08f);
            Fx.Shake(0.3f, 0.2f);
            Sfx.Play(Snd.HeavyHit, 1f, 0.6f);
            Sfx.Play(Snd.Gong, 0.5f, 1.6f);
            Boom(p + Vector3.up * 2.4f, "BLONG!", 1.3f);
            yield return W(0.3f);
        }

        protected override IEnumerator Ultimate()
        {
            owner.actionMove = 0f;
            Say("DESMONTAAAR!", 2f);
            Squash(-0.3f, 0.3f);
            owner.Pose(new Vector3(-170, 60, 0), new Vector3(-170, -60, 0), new Vector3(-10, 0, 0), 30f);
            yield return W(0.2f);
            // Ten pieces 36 degrees apart cover the full circle. Each leaves 0.6 from the chest
            // with a small upward push of 1.5 and its boomOut of 0.55.
            for (int i = 0; i < 10; i++)
            {
                var d = Quaternion.Euler(0, i * 36f, 0) * Vector3.forward;
                var p = Throw(BagKind.CanPiece, Chest + d * 0.6f, d * 21f + Vector3.up * 1.5f, 14f, 0.4f, 1.9f, 1.4f);
                p.boomerang = true; p.boomOut = 0.55f; p.pierce = -1; p.radius = 0.7f; p.kb = 7f;
                p.Send();
            }
            Fx.Burst(Chest, FxColor, 20, 9f, 0.14f, 0.6f, 6f);
            Sfx.Play(Snd.Shatter, 0.7f, 1.4f);
            RunSide(Clang());
            yield return W(0.3f);
        }

        private IEnumerator Clang()
        {
            // Waits 1.15 s, then stops if the owner is null or dead. Pos is read after the wait,
            // so the blast lands where the owner stands then, not where the pieces were thrown.
            yield return new WaitForSeconds(1f + 0.15f);
            if (owner == null || !owner.IsAlive) yield break;
            var p = Pos;
            Combat.Radial(owner, p, 5f, HB(18f, 0.8f, 4f, true), 14f);
            Fx.Shockwave(p, 5f, FxColor, 1.3f);
            Fx.Shake(0.45f, 0.22f);
            Sfx.Play(Snd.HeavyHit, 1f, 0.5f);
            Sfx.Play(Snd.HeavyHit, 0.8f, 1.1f);
            Squash(0.25f, 0.3f);
            Boom(p + Vector3.up * 2.4f, "CLANG!", 1.5f);
        }
    }
}
