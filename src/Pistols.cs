/*
 * Defines a dual-pistol weapon kit. Basic, Skill1 and Ultimate fire bullets through the shared
 * Shoot helper, and Muzzle places those shots at a left or right offset from the aim. Skill2
 * spawns its exploding rounds directly. The supreme first slows and marks nearby enemies, then
 * shoots each one with a forced crit. For its remaining duration it adds crit chance and starts
 * ricochet chains, both from every basic attack and from a periodic pulse in DeadLife. A kit skill
 * named "Tiro Certeiro" is replaced by a channelled beam, and BuildModel and BuildOffhand both
 * call Gun, so each hand gets the same voxel pistol with trim chosen by ModelGrade.
 */
using System.Collections;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>Dual Pistols: fast skirmisher.</summary>
    public class Pistols : Weapon
    {
        public override string Name => "Pistolas Duplas";
        public override string Description => "Pistoleiro ágil com duas armas. Rajadas rápidas, disparo em círculo que empurra, tiro explosivo e a dança das balas.";

        /// <summary>
        /// Red and gold shared by the supreme's marks, tracers and ricochet bolts, kept static so
        /// every call reuses the same two colours.
        /// </summary>
        static readonly Color DeadRed = new Color(1f, 0.18f, 0.12f);
        static readonly Color DeadGold = new Color(1f, 0.85f, 0.4f);

        // =============== Olho da Morte ===============
        const float DeadRange = 20f;
        public override string SupremeName => "Olho da Morte";
        public override string SupremeDesc => "O tempo desacelera em volta: os inimigos ficam lentos, você marca até 8 deles e atira em sequência com crítico garantido. Depois, por 10 s, você tem 100% de crítico e cada tiro solta balas que ricocheteiam entre os inimigos próximos, pingando de um para o outro e destruindo todos.";
        public override float SupremeCdMax => 90f;
        public override float SupremeDuration => 10f;
        public override byte SupremeVis => SupremeActive ? (byte)8 : (byte)0;
        /// <summary>
        /// Adds a flat 1 to critChance, but only while SupremeActive is true, so the bonus is gone
        /// as soon as the supreme state ends; a null fighter is ignored.
        /// </summary>
        public override void ApplySupremeStats(Fighter f) { if (SupremeActive && f != null) f.critChance += 1; }

        protected override IEnumerator Supreme()
        {
            // Mathf.Max keeps any invulnerability already longer than 1.5 s instead of shortening
            // it; superArmor is cleared again only at the end of this routine.
            owner.superArmor = true; owner.invuln = Mathf.Max(owner.invuln, 1.5f);
            owner.actionMove = 0f;
            // The state is opened for 12 s, two more than SupremeDuration, to cover the marking
            // and shooting intro before DeadLife starts its own 10 s clock and ends the state
            // itself.
            BeginSupremeState(SupremeDuration + 2f);
            // Power is read once here, so every marked shot in this sequence uses the same
            // multiplier even if SupPower changes mid-sequence.
            float pw = SupPower;

            owner.Pose(new Vector3(-90f, -8f, 0f), new Vector3(-30f, 0f, 20f), new Vector3(0f, 0f, 0f), 40f);
            Sfx.Play(Snd.UltCharge, 0.9f, 0.6f, 0f);
            Sfx.Play(Snd.Whisper, 0.6f, 0.6f, 0f);
            Fx.SpeedLines(1.6f, DeadRed);
            Fx.Shockwave(Pos, 12f, DeadGold, 1f);
            Fx.Ring(Pos, 0.5f, DeadRed, 64, 28f, 0.4f, 0.3f, 0.7f);
            Fx.Ring(Pos, 0.5f, new Color(0.75f, 0.75f, 0.8f), 48, DeadRange, 0.9f, 0.25f, 0.9f);
            Fx.Banner("OLHO DA MORTE", "O TEMPO DESACELERA  •  MARCANDO ALVOS", DeadRed, 1.8f);

            // o tempo desacelera em volta
            DebuffEnemies(Pos, DeadRange, Fighter.BuffStat.Move, -0.75f, 2.6f);
            // Both slows last 2.6 s inside the same 20 m radius used for marking: movement drops
            // by 0.75 and attack speed by 0.6.
            DebuffEnemies(Pos, DeadRange, Fighter.BuffStat.AtkSpd, -0.6f, 2.6f);

            // marca até 8 alvos (os mais próximos)
            var marks = new System.Collections.Generic.List<Fighter>();
            // Only living enemies whose horizontal (Flat) distance is under DeadRange qualify, so
            // height differences do not exclude anyone.
            foreach (var e in Combat.Enemies(owner))
                if (e != null && e.IsAlive && Combat.Flat(e.transform.position - Pos).magnitude < DeadRange) marks.Add(e);
            // Pos is copied to a local so the sort comparator measures every enemy from one fixed
            // point.
            Vector3 me = Pos;
            // Ascending squared flat distance: enemies at 3, 15 and 9 m end up ordered 3, 9, 15,
            // so the closest are shot first.
            marks.Sort((a, b) => Combat.Flat(a.transform.position - me).sqrMagnitude.CompareTo(Combat.Flat(b.transform.position - me).sqrMagnitude));
            // Trims to the nearest eight; with 11 candidates, RemoveRange(8, 3) drops the three
            // farthest.
            if (marks.Count > 8) marks.RemoveRange(8, marks.Count - 8);
            foreach (var t in marks)
            {
                Vector3 tp = t.transform.position;
                Fx.Ring(tp, 0.8f, DeadRed, 18, 0f, 0.1f, 0.16f, 1.8f);
                Fx.Pillar(tp, DeadRed, 3.4f, 0.22f, 1.4f);
                Fx.Burst(tp + Vector3.up * (1.6f + t.bodyRadius * 0.5f), DeadRed, 6, 2f, 0.08f, 0.4f, 0f, 0.6f);
                Sfx.Play(Snd.Click, 0.8f, 0.7f);
                // Each mark adds a 0.07 s pause, so eight marks take about 0.56 s before the
                // shooting starts.
                yield return W(0.07f);
            }
            // The extra pause before the first shot is skipped when nothing was marked, so an
            // empty list goes straight to the active phase.
            if (marks.Count > 0) yield return W(0.15f);

            // tiros em sequência, cada um com crítico garantido
            for (int i = 0; i < marks.Count; i++)
            {
                var t = marks[i];
                // A target can die or be destroyed during the marking pauses; such entries are
                // skipped but still consume their index, which keeps the left/right alternation
                // fixed.
                if (t == null || !t.IsAlive) continue;
                Vector3 dir = Combat.Flat(t.transform.position - Pos);
                // The 0.01 threshold avoids normalising a near-zero vector when the target stands
                // on the owner; facing then stays unchanged.
                if (dir.sqrMagnitude > 0.01f) owner.facing = dir.normalized;
                // Even indices fire the right pistol and odd ones the left, so shots alternate
                // hands starting on the right.
                bool left = (i % 2) == 1;
                owner.Pose(left ? new Vector3(-45f, 0f, 20f) : new Vector3(-92f, -4f, 0f), left ? new Vector3(-92f, 4f, 0f) : new Vector3(-45f, 0f, -20f), new Vector3(0f, left ? -20 : 20, 0f), 90f);
                Vector3 from = Muzzle(left, owner.facing);
                Vector3 to = t.transform.position + Vector3.up * (0.9f + t.bodyRadius * 0.4f);
                Fx.Lightning(from, to, DeadGold, 0.1f, 1, 0.16f);
                Fx.Lightning(from, to, Color.white, 0.04f, 1, 0.14f);
                Fx.Sparks(from, owner.facing, DeadGold, 6, 12f, 0.4f, 0.12f);
                Fx.Burst(to, DeadRed, 10, 6f, 0.1f, 0.4f, 4f, 1f, DeadGold);
                Fx.GlowAt(to, DeadRed, 8f, 2f, 0.2f);
                Sfx.Play(Snd.Shot, 1f, 0.75f);
                Fx.Shake(0.18f, 0.08f);
                // Each marked shot deals 18 times the captured power. If dir is almost zero,
                // Unity's normalized returns the zero vector, so no knockback is applied.
                HitOne(t, Combat.Hit(18f * pw, 0.35f, DeadRed, 0f, true, true), dir.normalized * 5f);
                yield return W(0.11f);
            }

            owner.ShowEffect(SupremeName, "100% de crítico  •  balas ricocheteiam entre os inimigos", DeadRed, SupremeDuration);
            // DeadLife runs alongside and is not awaited; the lines after it only restore the pose
            // and drop superArmor.
            RunSide(DeadLife());
            owner.Pose(new Vector3(-90f, -8f, 0f), new Vector3(-90f, 8f, 0f), new Vector3(0f, 0f, 0f), 40f);
            yield return W(0.15f);
            owner.superArmor = false;
        }

        IEnumerator DeadLife()
        {
            // The 10 s window is measured from this moment, after the intro, not from when the
            // supreme began.
            float end = Time.time + SupremeDuration;
            float ping = 0.3f;
            // The loop stops early if the owner dies, the weapon is no longer Held or the supreme
            // is cancelled; every exit path reaches EndSupremeState.
            while (owner != null && owner.IsAlive && Held && SupremeActive && Time.time < end)
            {
                ping -= Time.deltaTime;
                if (ping <= 0f)
                {
                    // The first pulse comes 0.3 s in and later ones every 0.45 s, roughly 22
                    // pulses over 10 s (0.3 + 21 × 0.45 = 9.75).
                    ping = 0.45f;
                    Fighter nearest = Combat.NearestEnemy(owner, 12f);
                    // Pulse chains start on the nearest enemy within 12 m, with 3 bounces at 0.7
                    // damage multiplier; no enemy in range means no chain that tick.
                    if (nearest != null) RunSide(Ricochet(nearest, 3, 0.7f));
                }
                yield return null;
            }
            EndSupremeState();
        }

        protected override void OnBasicStart(int step)
        {
            // Outside the supreme, basic attacks spawn no ricochets; the check also guards a
            // missing owner.
            if (!SupremeActive || owner == null) return;
            Fighter first = SupTarget(SupDir(), 18f, 0.35f);
            // The step-2 finisher gets 6 bounces and other steps get 4; because Ricochet's loop is
            // inclusive, that is up to 7 or 5 hits.
            if (first != null) RunSide(Ricochet(first, step == 2 ? 6 : 4, 1f));
        }

        IEnumerator Ricochet(Fighter first, int bounces, float mult)
        {
            // A short delay lets the basic shot land first; the owner is rechecked afterwards
            // because it may have died during the wait.
            yield return W(0.05f);
            if (owner == null || !owner.IsAlive) yield break;
            // Power is read after the delay, so the chain uses the value current at launch.
            float pw = SupPower;
            // The first tracer starts 1.25 up and 0.7 ahead of the owner; each later tracer starts
            // from the previous hit point.
            Vector3 from = Pos + Vector3.up * 1.25f + owner.facing * 0.7f;
            Fighter cur = first;
            System.Collections.Generic.HashSet<Fighter> done = new System.Collections.Generic.HashSet<Fighter>();
            // b runs from 0 to bounces inclusive, so bounces = 3 allows up to 4 hits, and the
            // chain stops early when no next target is found.
            for (int b = 0; b <= bounces && cur != null; b++)
            {
                // Stops the whole chain, not just this hop, if the current target died while the
                // routine was waiting.
                if (!cur.IsAlive) break;
                // Visited enemies go into done, so the chain can never bounce back to a fighter it
                // already hit.
                done.Add(cur);
                Vector3 tp = cur.transform.position + Vector3.up * (0.9f + cur.bodyRadius * 0.4f);
                Fx.Lightning(from, tp, DeadGold, 0.07f, 1, 0.13f);
                Fx.Lightning(from, tp, Color.white, 0.03f, 1, 0.11f);
                Fx.Sparks(tp, (tp - from).normalized, DeadGold, 5, 10f, 0.7f, 0.15f);
                // b == 0 is already even, so shots sound on even hops and clicks on odd ones, with
                // shot pitch rising by 0.06 per hop.
                if (b == 0 || (b % 2) == 0) Sfx.Play(Snd.Shot, 0.45f, 1.5f + b * 0.06f);
                else Sfx.Play(Snd.Click, 0.5f, 1.6f);
                Vector3 kbDir = Combat.Flat(tp - from);
                // Damage is 5.5 × power × mult; with power 1 and mult 0.7 each pulse hop deals
                // 3.85. Knockback is 2 along the flat tracer direction, or none when that
                // direction is near zero.
                HitOne(cur, Combat.Hit(5.5f * pw * mult, 0.08f, DeadGold, 0f, false), kbDir.sqrMagnitude > 0.01f ? kbDir.normalized * 2f : Vector3.zero);
                // próximo alvo pro ricochete
                Fighter next = null; float best = 8f * 8f;
                foreach (var e in Combat.Enemies(owner))
                {
                    if (e == null || !e.IsAlive || done.Contains(e)) continue;
                    float sq = (e.transform.position - cur.transform.position).sqrMagnitude;
                    if (sq < best) { best = sq; next = e; }
                }
                // A null next ends the loop on the next condition check, so an isolated target
                // finishes the chain.
                from = tp; cur = next;
                yield return W(0.06f);
                // After each wait only a destroyed owner stops the chain; later hops are not
                // rechecked for the owner being alive.
                if (owner == null) yield break;
            }
        }

        public override float MaxHp => 205f;
        public override float MoveSpeed => 7.2f;
        public override UnityEngine.Color FxColor => new Color(1f, 0.62f, 0.2f);
        public override string[] AbilityNames => new[] { "Rajada Dupla", "Roda de Balas", "Tiro Explosivo", "Dança das Balas" };
        public override float[] CooldownMax => new float[] { 4.5f, 6f };
        public override float UltArea => 8f;
        public override float UltAreaRange => 16f;
        public override float PreferredRange => 6.5f;

        /// <summary>Dual pistols look: two compact sidearms with grips, barrels and glowing muzzles.</summary>
        public override void BuildModel(Transform socket, bool golden)
        {
            // Stores the golden flag on the weapon before building the main-hand gun; the offhand
            // call does not store it.
            this.golden = golden;
            Gun(socket, golden);
        }

        public override void BuildOffhand(Transform socketL, bool golden)
        {
            // The offhand is built only when a left socket exists; it gets an identical pistol
            // under its own Gun pivot.
            if (socketL != null) Gun(socketL, golden);
        }

        void Gun(Transform socket, bool golden)
        {
            // The grade thresholds below use >=, so the trims accumulate: grade 3 gets the grade
            // 1, 2 and 3 parts together.
            int g = ModelGrade;
            Color metal = golden ? Gold : VoxelFactory.Hex("3a3a44");
            Color metal2 = Color.Lerp(metal, Color.white, 0.25f);
            Color dark = VoxelFactory.Hex("1d1d24");
            Color glow = golden ? VoxelFactory.Hex("fff1a8") : FxColor;
            // Golden overrides every grade; otherwise the colour steps up at grades 1, 2 and 3,
            // and grade 0 uses a grey tone.
            Color wood = golden ? VoxelFactory.Hex("fff1a8") : (g >= 3 ? VoxelFactory.Hex("f0cc6a") : (g >= 2 ? VoxelFactory.Hex("d9b75a") : (g >= 1 ? VoxelFactory.Hex("a8864a") : VoxelFactory.Hex("5a5c66"))));
            // Every cube below is parented to this pivot, so the whole pistol moves and rotates
            // with the socket it was built on.
            Transform h = VoxelFactory.Pivot(socket, Vector3.zero, "Gun");
            VoxelFactory.Cube(h, new Vector3(0f, -0.1f, 0.08f), new Vector3(0.09f, 0.34f, 0.12f), metal);
            VoxelFactory.Cube(h, new Vector3(0f, -0.1f, 0.145f), new Vector3(0.07f, 0.30f, 0.02f), metal2);
            VoxelFactory.Cube(h, new Vector3(0f, -0.30f, 0.08f), new Vector3(0.065f, 0.10f, 0.075f), dark);
            VoxelFactory.Cube(h, new Vector3(0f, -0.24f, 0.08f), new Vector3(0.10f, 0.03f, 0.13f), wood);
            VoxelFactory.Cube(h, new Vector3(0f, 0.0f, 0.165f), new Vector3(0.03f, 0.03f, 0.03f), metal2);
            // This small block is tilted 30 degrees around X and uses the wood colour only at
            // grade 4 or above.
            VoxelFactory.Cube(h, new Vector3(0f, 0.07f, 0.155f), new Vector3(0.028f, 0.03f, 0.055f), g >= 4 ? wood : Color.Lerp(metal, Color.black, 0.2f)).transform.localRotation = Quaternion.Euler(-30, 0, 0);
            VoxelFactory.Cube(h, new Vector3(0.0f, 0.03f, -0.03f), new Vector3(0.085f, 0.11f, 0.19f), VoxelFactory.Hex("5a3a24"));
            VoxelFactory.Cube(h, new Vector3(0.0f, 0.03f, -0.03f), new Vector3(0.095f, 0.06f, 0.13f), VoxelFactory.Hex("7a5236"));
            VoxelFactory.Cube(h, new Vector3(0.0f, 0.03f, -0.13f), new Vector3(0.09f, 0.12f, 0.03f), wood);
            VoxelFactory.Cube(h, new Vector3(0.0f, -0.030f, 0.02f), new Vector3(0.02f, 0.05f, 0.04f), dark);
            VoxelFactory.Cube(h, new Vector3(0.0f, -0.035f, -0.013f), new Vector3(0.022f, 0.07f, 0.012f), dark);
            VoxelFactory.Cube(h, new Vector3(0.0f, -0.070f, 0.003f), new Vector3(0.022f, 0.012f, 0.035f), dark);

            // Folk
            if (g >= 1)
            {
                VoxelFactory.Cube(h, new Vector3(0f, -0.255f, 0.152f), new Vector3(0.015f, 0.02f, 0.025f), metal2); // guarda-mato
                // s = -1 and 1 mirror the pair across the gun's centre line at x = ±0.05.
                foreach (float s in new float[] { -1f, 1f }) VoxelFactory.Cube(h, new Vector3(s * 0.050f, 0.03f, -0.03f), new Vector3(0.008f, 0.024f, 0.024f), wood); // pinos da coronha
            }
            // Mestre
            if (g >= 2)
                VoxelFactory.Cube(h, new Vector3(0f, -0.12f, 0.155f), new Vector3(0.10f, 0.18f, 0.015f), glow, true); // painel de gravura
            // Lenda
            if (g >= 3)
            {
                // Thin strips mirrored at x = ±0.047 along the frame; the two emissive cubes after
                // them use FxColor even on golden models.
                foreach (float s in new float[] { -1f, 1f }) VoxelFactory.Cube(h, new Vector3(s * 0.047f, -0.10f, 0.080f), new Vector3(0.006f, 0.26f, 0.025f), wood); // filigrana
                VoxelFactory.Cube(h, new Vector3(0f, 0.03f, -0.148f), new Vector3(0.040f, 0.040f, 0.008f), FxColor, true); // seta
                VoxelFactory.Cube(h, new Vector3(0f, -0.352f, 0.080f), new Vector3(0.045f, 0.006f, 0.045f), FxColor, true); // brilho no brete
            }
            // Divina
            if (g >= 4)
                foreach (float s in new float[] { -1f, 1f }) VoxelFactory.Cube(h, new Vector3(s * 0.0485f, 0.03f, -0.070f), new Vector3(0.004f, 0.012f, 0.05f), FxColor, true); // glifos do cano
        }

        /// <summary>
        /// Velocity is dir × speed, so callers pass unit directions; the defaults give bullets of
        /// size 0.16 moving 40 units per second.
        /// </summary>
        void Shoot(Vector3 origin, Vector3 dir, float dmg, float kb, float speed = 40f, float size = 0.16f)
        {
            Projectile.NextStyle = ProjStyle.Bullet;
            // Damage goes through H with 0.08 as its second argument; every bullet from this
            // helper shares the same remaining spawn parameters and colour.
            Projectile.Spawn(owner, origin, dir * speed, 0.25f, H(dmg, 0.08f), kb, FxColor, size, 0.75f);
            Fx.Sparks(origin, dir, new Color(1f, 0.9f, 0.5f), 4, 9f, 0.5f, 0.1f);
        }

        Vector3 Muzzle(bool left, Vector3 dir)
        {
            // Cross(up, dir) is the horizontal right-hand side: for dir = (0,0,1) it gives
            // (1,0,0), so the left gun sits at -0.35 and the right at +0.35.
            Vector3 side = Vector3.Cross(Vector3.up, dir).normalized;
            // Muzzles sit 1.25 up and 0.75 along the aim; a vertical dir makes side zero, and both
            // muzzles then coincide.
            return Pos + Vector3.up * 1.25f + dir * 0.75f + side * (left ? -0.35f : 0.35f);
        }

        /// <summary>
        /// Only a non-null kit named exactly "Tiro Certeiro" is rerouted; anything else returns
        /// null.
        /// </summary>
        protected override IEnumerator KitOverride(KitSkill k) => k != null && k.name == "Tiro Certeiro" ? LaserCannon(k) : null;
        IEnumerator LaserCannon(KitSkill k)
        {
            // The aim is fixed once here, so the beam does not track targets while it fires.
            Vector3 aim = LockAimAssist(k.size, 25f);
            // A null kit colour falls back to FxColor; pg is that colour blended 55% toward white
            // for flashes and motes.
            Color pc = k.color ?? FxColor, pg = Color.Lerp(pc, Color.white, 0.55f);
            // Facing lock and superArmor hold for the whole channel and are released together
            // after the final blast.
            owner.actionMove = 0.0f; owner.superArmor = true; owner.lockFacing = true;
            owner.Pose(new Vector3(-90f, 8f, 0f), new Vector3(-90f, -8f, 0f), new Vector3(-8f, 0f, 0f), 50f);
            Vector3 muz = Pos + Vector3.up * 1.25f + aim * 0.95f;
            Fx.Shot(2, muz, aim, 0f, pc, 1.2f, 0.5f);
            Fx.Magic(0, CastFront(aim), aim, 1.1f, 1.9f, pc);
            Sfx.Play(Snd.UltCharge, 0.8f, 1.2f, 0.06f);
            float ch = 0f;
            // The charge lasts about 0.45 s of frame time; each frame spawns a mote 1.6 out on a
            // random sphere and moves it inward at 4 × that offset, so motes converge on the
            // muzzle.
            while (ch < 0.45f) { using (NetSync.Local()) { Vector3 o = Random.onUnitSphere * 1.6f; Fx.Mote(muz + o, -o * 4f, Color.white, pc, 0.08f, 0.3f); } yield return null; ch += Time.deltaTime; }
            // Per-owner seed: a local owner with netId 45123 gets 61000 + 15123 = 76123, and a
            // remote copy gets one more; it is passed to each beam Fx.Shot.
            int seed = 61000 + (int)(owner.netId % 30000u) + (owner.isLocal ? 0 : 1);
            Fx.Flash(pg, 0.35f); Fx.Shake(0.8f, 0.3f); Fx.Shockwave(Pos, 4f, pc, 1f); Fx.Ring(Pos, 0.4f, pg, 40, 12f, 0.15f, 0.22f, 0.4f); Fx.Impact(muz, aim, pc, 1.5f, 1);
            Sfx.Play(Snd.UltBoom, 0.9f, 1.25f, 0.06f); Sfx.Play(Snd.Bolt, 1f, 0.6f, 0.06f);
            // Firing kicks the owner backwards along the aim; smaller pushes continue during the
            // beam.
            owner.Dash(-aim * 11f, 0.22f);
            owner.Pose(new Vector3(-100f, 8f, 0f), new Vector3(-100f, -8f, 0f), new Vector3(-16f, 0f, 0f), 120f);
            // bt is total beam time, dt the damage tick timer and st the visual shot timer; both
            // timers start at zero, so the first frame draws and damages immediately.
            float bt = 0f, dt = 0f, st = 0f;
            Color spark = new Color(1f, .95f, .8f);
            while (bt < 1.25f && owner != null && owner.IsAlive)
            {
                bt += Time.deltaTime; dt -= Time.deltaTime; st -= Time.deltaTime;
                // The muzzle is recomputed every frame because the recoil dashes keep moving the
                // owner.
                muz = Pos + Vector3.up * 1.25f + aim * 0.95f;
                if (st <= 0f) { st = 0.07f; Fx.Shot(1, muz, aim, 26f, pc, 1.7f, seed); }
                using (NetSync.Local()) { Vector3 s = Vector3.Cross(Vector3.up, aim); Fx.Mote(muz + Random.insideUnitSphere * 0.3f, -aim * 3f + s * Random.Range(-3f, 3f) + Vector3.up * Random.Range(0f, 2f), Color.white, pc, 0.1f, 0.25f); Fx.Mote(muz + aim * Random.Range(2f, 26f) + Random.insideUnitSphere * 1.7f * 0.6f, aim * 12f, Color.white, pg, 0.12f, 0.2f); }
                if (dt <= 0f)
                {
                    // Damage ticks every 0.15 s, about 9 ticks across 1.25 s, each worth 0.26 ×
                    // k.dmg, so a target hit on every tick takes roughly 2.3 × k.dmg.
                    dt = 0.15f;
                    // A fresh set each tick allows the same enemy to be hit again on every tick;
                    // here the set is used only to place sparks.
                    var hit = new System.Collections.Generic.HashSet<Fighter>();
                    Combat.Line(owner, Pos, aim, 26f, 2.21f, H(k.dmg * 0.26f, 0.25f, 0f, true), 7f, hit);
                    foreach (var t in hit) if (t != null) Fx.Sparks(t.transform.position + Vector3.up * 1.1f, aim, spark, 6, 10f, 0.3f, 0.15f);
                    Fx.Impact(muz + aim * 26f, -aim, pc, 0.9f, 1);
                    Sfx.Play(Snd.Zap, 0.55f, 0.7f + Random.Range(0f, 0.15f), 0.06f);
                    Fx.Shake(0.22f, 0.12f);
                }
                // Between 0.22 and 1.15 s, small backward dashes make the beam push its user
                // slowly away from the target.
                if (bt > 0.22f && bt < 1.15f) owner.Dash(-aim * 2.2f, 0.05f);
                yield return null;
            }
            // The end point is 26.9 along the aim, just past the 26-unit beam, and is dropped to
            // ground height for the blast.
            Vector3 end = Pos + Vector3.up * 1.25f + aim * 26.9f;
            Fx.Impact(end, -aim, pc, 1.6f, 2);
            Fx.Shockwave(new Vector3(end.x, Pos.y, end.z), 4.5f, pc, 1f);
            // The closing blast deals half of k.dmg in a 3.5 radius, with null passed for the hit
            // set.
            Combat.Radial(owner, new Vector3(end.x, Pos.y, end.z), 3.5f, H(k.dmg * 0.5f, 0.5f, 4f, true), 14f, null);
            Sfx.Play(Snd.Explosion, 0.7f, 1.2f, 0.06f);
            owner.superArmor = false; owner.lockFacing = false;
            yield return W(0.2f);
        }

        // 1) Rajada Dupla
        protected override IEnumerator Basic(int step)
        {
            Vector3 dir = LockAim();
            owner.actionMove = 0.65f;
            // Step 2 is the finisher; every other step value uses the alternating single-shot
            // branch.
            bool fin = step == 2;
            owner.Pose(new Vector3(-90f, -8f, 0f), new Vector3(-90f, 8f, 0f), new Vector3(0f, 0f, 0f), 60f);
            yield return W(0.04f);
            if (fin) // duplo, dois tiros rápidos
            {
                // Two bursts, each firing both pistols, for four 5-damage bullets. Positive yaw
                // turns right in Unity, so the right gun's +4° and the left gun's -4° make the
                // pair diverge.
                for (int s = 0; s < 2; s++)
                {
                    Shoot(Muzzle(false, dir), Quaternion.Euler(0, 4, 0) * dir, 5f, 4f);
                    Shoot(Muzzle(true, dir), Quaternion.Euler(0, -4, 0) * dir, 5f, 4f);
                    Sfx.Play(Snd.Shot, 0.8f, 0.9f);
                    owner.Pose(new Vector3(-100f, -8f, 0f), new Vector3(-100f, 8f, 0f), new Vector3(-6f, 0f, 0f), 80f);
                    yield return W(0.09f);
                    owner.Pose(new Vector3(-90f, -8f, 0f), new Vector3(-90f, 8f, 0f), new Vector3(0f, 0f, 0f), 60f);
                }
                yield return W(0.15f);
                yield break;
            }
            // Step 1 starts with the left gun; any other non-finisher step starts with the right.
            bool left = step == 1;
            // Each gun fires one 4.5-damage bullet, 0.07 s apart, both along the same locked
            // direction.
            Shoot(Muzzle(left, dir), dir, 4.5f, 2f); Sfx.Play(Snd.Shot, 0.7f, 1.1f);
            yield return W(0.07f);
            // o outro braço dispara em seguida
            Shoot(Muzzle(!left, dir), dir, 4.5f, 2f); Sfx.Play(Snd.Shot, 0.7f, 1.05f);
            yield return W(0.10f);
        }

        // 2) Roda de Balas: disparo em todas as direções; no fim empurra
        //    quem estiver em volta.
        protected override IEnumerator Skill1()
        {
            owner.actionMove = 0.15f; owner.superArmor = true;
            owner.Pose(new Vector3(-90f, 0f, -80f), new Vector3(-90f, 0f, 80f), new Vector3(0f, 0f, 0f), 60f);
            ShotCast(owner.facing, Pos, 4.6f, 0.7f, 0.85f);
            Fx.Ring(Pos, 0.3f, FxColor, 20, 3f, 0.6f, 0.12f, 0.25f);
            yield return W(0.12f);
            // salva rotativa: 6 ondas de 16 balas, girando enquanto atira
            float yaw = Random.value * 360f;
            for (int wave = 0; wave < 6; wave++)
            {
                for (int i = 0; i < 16; i++)
                {
                    // Sixteen bullets spaced 22.5° apart cover the full circle; each wave shifts
                    // 11° more, so the six waves fill gaps between earlier rays, 96 bullets in
                    // total.
                    Vector3 d = Quaternion.Euler(0, yaw + i * 22.5f + wave * 11f, 0) * Vector3.forward;
                    // Spinning bullets are weaker and slower than Shoot's defaults (2.4 damage,
                    // speed 34) and start 0.6 out from the body at chest height.
                    Shoot(Pos + Vector3.up * 1.2f + d * 0.6f, d, 2.4f, 3f, 34f, 0.13f);
                }
                // Facing advances 120° per wave, so over six waves the model turns through two
                // full rotations.
                owner.facing = Quaternion.Euler(0f, yaw + wave * 120f, 0f) * Vector3.forward;   // gira olhando enquanto atira
                Sfx.Play(Snd.Shot, 0.9f, 0.9f + wave * 0.06f);
                // Ring radius grows 1.5 per wave, from 10 to 17.5, and the last wave's ring is
                // white.
                Fx.Ring(Pos, 0.5f, wave == 5 ? Color.white : FxColor, 32, 10f + wave * 1.5f, 0.9f, 0.16f, 0.3f);
                if (wave % 2 == 1) Fx.Afterimage(owner.model, FxColor, 0.2f, 0.8f, 0.7f);
                yield return W(0.06f);
            }
            // The closing knockback burst comes after roughly 0.36 s of waves and uses the same
            // 4.6 radius as the cast.
            Combat.Radial(owner, Pos, 4.6f, H(10f, 0.35f, 3.5f, true), 15f, null);
            Fx.Burst(Pos + Vector3.up, new Color(1f, 0.85f, 0.4f), 24, 9f, 0.12f, 0.45f, 3f, 0.6f);
            Fx.Shake(0.4f, 0.18f); Sfx.Play(Snd.Explosion, 0.6f, 1.4f);
            yield return W(0.18f);
        }

        // 3) Tiro explosivo: quatro projéteis grandes que explodem ao impactar
        protected override IEnumerator Skill2()
        {
            Vector3 dir = LockAim();
            owner.actionMove = 0f;
            owner.Pose(new Vector3(-90f, 10f, 0f), new Vector3(-90f, -10f, 0f), new Vector3(0, 0, 0), 40f);
            ShotCast(dir, null, 0f, 0f, 0.7f);
            Fx.Burst(Pos + Vector3.up * 1.2f + dir * 0.8f, FxColor, 8, 3f, 0.1f, 0.3f, 14f, 0.6f);
            yield return W(0.16f);
            for (int shot = 0; shot < 4; shot++)
            {
                // Direction is re-read from facing before each shot; a near-zero flat facing keeps
                // the previous direction.
                dir = Combat.Flat(owner.facing).sqrMagnitude > 0.01f ? Combat.Flat(owner.facing).normalized : dir;
                // Shots alternate hands, starting with the right gun on shot 0.
                bool left = (shot % 2) == 1;
                Vector3 muzzle = Muzzle(left, dir);
                // Each round carries a direct 7-damage hit, and its onExplode callback adds a
                // 3.2-radius blast at the impact point.
                Projectile.Spawn(owner, muzzle, dir * 32f, 0.4f, H(7f, 0.3f), 6f, FxColor, 0.4f, 1f).onExplode = at =>
                {
                    Combat.Radial(owner, at, 3.2f, H(10f, 0.45f, 4f, true), 15f, null);
                    Fx.Ring(at, 0.3f, FxColor, 30, 10f, 0.2f, 0.2f, 0.4f);
                    Fx.Burst(at, new Color(1f, 0.85f, 0.4f), 26, 12f, 0.16f, 0.6f, 4f, 0.6f);
                    Fx.Impact(at, Vector3.up, FxColor, 0.8f, 2);
                    Fx.Shake(0.35f, 0.15f);
                    Sfx.Play(Snd.Explosion, 0.8f, 1.0f + Random.Range(0f, 0.15f));
                };
                // Recuo ao disparar
                owner.Dash(-dir * 4f, 0.08f);
                Sfx.Play(Snd.Shot, 1f, 0.6f + shot * 0.05f);
                Fx.Sparks(muzzle, dir, new Color(1f, 0.9f, 0.5f), 6, 10f, 0.5f);
                Fx.Shake(0.15f, 0.08f);
                // The firing arm is raised to -125° for the recoil pose, chosen by which gun just
                // fired.
                if (left) owner.Pose(new Vector3(-90f, 10f, 0f), new Vector3(-125f, -10f, 0f), new Vector3(-10f, -10f, 0f), 90f);
                else owner.Pose(new Vector3(-125f, 10f, 0f), new Vector3(-90f, -10f, 0f), new Vector3(-10f, 10f, 0f), 90f);
                yield return W(0.11f);
            }
            owner.Pose(new Vector3(-100f, 10f, 0f), new Vector3(-100f, -10f, 0f), new Vector3(-6f, 0f, 0f), 50f);
            yield return W(0.15f);
        }

        // 4) ULT: Dança das Balas. Gira atirando pra todo lado com as duas
        //    armas e depois chama um bombardeio com várias explosões rápidas
        //    no chão em volta do ponto escolhido.
        protected override IEnumerator Ultimate()
        {
            owner.actionMove = 0.2f; owner.superArmor = true;
            CastTarget(16f, 16f, 5f, out Vector3 center);
            // The cast direction points toward the target point, falling back to facing when the
            // point lies within about 0.32 (√0.1) horizontally.
            ShotCast(Combat.Flat(center - Pos).sqrMagnitude > 0.1f ? Combat.Flat(center - Pos).normalized : owner.facing, center, 8f, 4.4f, 1f);
            // gira atirando com os dois braços para lados opostos
            float yaw = 0f;
            Color gold = new Color(1f, 0.85f, 0.4f);
            Sfx.Play(Snd.UltCharge, 0.7f, 1.3f, 0f);
            // 84 waves at 0.028 s take about 2.35 s; yaw grows 56° per wave, about 13 turns in
            // all, and four bullets per wave give 336 bullets.
            for (int wave = 0; wave < 84; wave++)
            {
                yaw += 56f;
                Vector3 dA = Quaternion.Euler(0, yaw, 0) * Vector3.forward;
                Vector3 dB = -dA;
                // Facing is set perpendicular to dA, so arms spread sideways line up with the
                // opposite firing directions dA and dB.
                owner.facing = Vector3.Cross(Vector3.up, dA);
                // The arms swing ±12° on a sine, out of phase with each other, while the torso
                // rolls ±10° on a slower sine.
                float sweep = Mathf.Sin(wave * 0.6f) * 12f;
                owner.Pose(new Vector3(-90f + sweep, 0f, -82f), new Vector3(-90f - sweep, 0f, 82f), new Vector3(0, 0, Mathf.Sin(wave * 0.4f) * 10f), 95f);
                Vector3 mA = Pos + Vector3.up * 1.2f + dA * 0.75f, mB = Pos + Vector3.up * 1.2f + dB * 0.75f;
                Shoot(mA, dA, 3f, 3f); Shoot(mB, dB, 3f, 3f);
                // A second bullet 9° off each main ray thickens both streams.
                Shoot(mA, Quaternion.Euler(0, 9, 0) * dA, 3f, 3f);
                Shoot(mB, Quaternion.Euler(0, 9, 0) * dB, 3f, 3f);
                Fx.Sparks(mA, dA, gold, 4, 12f, 0.4f);
                Fx.Sparks(mB, dB, gold, 4, 12f, 0.4f);
                Fx.Mote(Pos + Vector3.up * 1.3f, Vector3.Cross(Vector3.up, dA) * 3f + Vector3.up * 3f, gold, new Color(0.7f, 0.5f, 0.2f), 0.06f, 0.5f, 9f);
                if (wave % 2 == 0) Sfx.Play(Snd.Shot, 0.6f, 1.1f + (wave % 4) * 0.05f);
                if (wave % 6 == 0) { Fx.Ring(Pos, 0.4f, FxColor, 24, 9f, 0.5f, 0.15f, 0.3f); Fx.Afterimage(owner.model, FxColor, 0.25f, 0.8f, 0.7f); }
                if (wave % 14 == 13) Fx.Shake(0.2f, 0.1f);
                yield return W(0.028f);
            }
            // The target point is flattened to the owner's height after the spin, and facing then
            // turns toward it if it is farther than about 0.32.
            center.y = Pos.y;
            owner.facing = Combat.Flat(center - Pos).sqrMagnitude > 0.1f ? Combat.Flat(center - Pos).normalized : owner.facing;
            // braços pro alto: tiros pro céu chamando o bombardeio
            owner.Pose(new Vector3(-175f, -10f, 0f), new Vector3(-175f, 10f, 0f), new Vector3(-12f, 0f, 0f), 60f);
            for (int wave = 0; wave < 3; wave++)
            {
                Fx.Lightning(Pos + Vector3.up * 2.4f, Pos + Vector3.up * 14f, gold, 0.08f, 1, 0.2f);
                Sfx.Play(Snd.Shot, 0.9f, 0.7f);
                yield return W(0.08f);
            }
            Fx.Flash(FxColor, 0.25f);
            // 30 pontos de bombardeio em até 9,5 m do centro, o primeiro no próprio centro
            var spots = new System.Collections.Generic.List<Vector3>();
            for (int i = 0; i < 30; i++)
            {
                // Spot 0 is the exact centre and the other 29 fall randomly inside a 9.5 m disk,
                // so overlaps and gaps vary per cast.
                Vector2 r = i == 0 ? Vector2.zero : Random.insideUnitCircle * 9.5f;
                Vector3 s = center + new Vector3(r.x, 0f, r.y);
                spots.Add(s);
                // The telegraph's third argument grows by 0.03 per spot, from 0.7 for the first to
                // 1.57 for the last.
                Telegraph.Circle(s, 2.4f, 0.7f + i * 0.03f, new Color(1, .45f, .2f, .35f), owner);
            }
            owner.Pose(new Vector3(-90f, -6f, 0f), new Vector3(-90f, 6f, 0f), new Vector3(0f, 0f, 0f), 60f);
            owner.superArmor = false;
            // BombRain runs on the owner independently; Ultimate returns after 0.35 s while bombs
            // are still falling, and superArmor is already off.
            owner.StartCoroutine(BombRain(spots));
            yield return W(0.35f);
        }

        IEnumerator BombRain(System.Collections.Generic.List<Vector3> spots)
        {
            Color fire = new Color(1f, 0.55f, 0.15f);
            var hit = new System.Collections.Generic.HashSet<Fighter>();
            float fall = 0.65f; float t = 0f;
            // bombas caindo do céu até o chão
            var tops = new System.Collections.Generic.List<float>();
            // Each bomb starts from its own random height between 12 and 18.
            foreach (var s in spots) tops.Add(Random.Range(12f, 18f));
            while (t < fall)
            {
                t += Time.deltaTime; float k = t / fall;
                for (int i = 0; i < spots.Count; i++)
                {
                    // Later spots fall faster: spot 29 uses factor 1.725 and reaches the ground
                    // after about 0.38 s, while spot 0 takes the full 0.65 s. Squaring f makes
                    // each fall accelerate, and the bombs stop 0.5 above the ground.
                    float f = Mathf.Clamp01(k * (1f + i * 0.025f));
                    Vector3 p = spots[i] + Vector3.up * Mathf.Lerp(tops[i], 0.5f, f * f);
                    Fx.Mote(p, Vector3.zero, new Color(0.12f, 0.12f, 0.16f), new Color(0.05f, 0.05f, 0.08f), 0.42f, 0.06f, 0f);
                    Fx.Mote(p + Vector3.up * 0.3f, Random.insideUnitSphere * 0.6f, Color.white, fire, 0.10f, 0.15f);
                }
                yield return null;
            }
            // uma a uma: cada bomba explode no chão um pouco após a outra
            for (int i = 0; i < spots.Count; i++)
            {
                // Explosions then go in list order, one every 0.035 s, about 1.05 s for 30 spots,
                // starting with the centre spot.
                Vector3 p = spots[i] + Vector3.up * 0.4f;
                Fx.Burst(p, fire, 28, 9f, 0.22f, 0.6f, -2f, 0.8f, new Color(0.3f, 0.1f, 0.05f));     // fogo varrendo pro chão
                Fx.Burst(p, new Color(0.25f, 0.22f, 0.22f), 14, 4f, 0.3f, 1f, -1f, 0.6f);            // fumaça subindo
                Fx.Ring(p, 0.4f, new Color(1, .8f, .4f), 26, 9f, 0.12f, 0.20f, 0.35f);               // anel fino
                Fx.Impact(p + Vector3.up * 0.4f, Vector3.up, fire, 0.9f, 2);
                Fx.Ground(spots[i], 1.8f, fire, 1.6f, 1);
                Combat.Radial(owner, p, 2.6f, H(10f, 0.45f, 5f, true), 11f, hit);
                // Clearing the set after every blast lets an enemy standing where circles overlap
                // take damage from each bomb.
                hit.Clear();
                Sfx.Play(Snd.Explosion, 0.75f, 0.85f + Random.Range(0f, 0.3f));
                if (i % 2 == 0) Fx.Shake(0.35f, 0.12f);
                yield return new WaitForSeconds(0.035f);
            }
            Fx.Flash(fire, 0.3f);
            Sfx.Play(Snd.UltBoom, 0.9f, 0.9f, 0f);
            Fx.Shake(0.8f, 0.3f);
            // Averages all spots to place the finale; Max(1, ...) avoids dividing by zero for an
            // empty list. Because spots are random, this mean can sit off the chosen centre.
            Vector3 centro = Vector3.zero; foreach (var s in spots) centro += s; centro /= Mathf.Max(1, spots.Count);
            // BombRain waits for SkullRise to finish.
            yield return SkullRise(centro);
        }

        IEnumerator SkullRise(Vector3 center)
        {
            Color fire = new Color(1f, 0.5f, 0.15f);
            Fx.ArcanaCard(center + Vector3.up * 3.4f, 960, 2.2f);
            Fx.Shockwave(center, 9f, fire, 1.3f);
            Fx.Ring(center, 0.5f, new Color(1, .85f, .5f), 48, 18f, 0.15f, 0.26f, 0.5f);
            Fx.Ground(center, 4.5f, fire, 2f, 1);
            Fx.GlowAt(center + Vector3.up * 4f, fire, 22f, 3f, 1.6f);
            Sfx.Play(Snd.Gong, 0.9f, 0.5f, 0f); Sfx.Play(Snd.UltBoom, 0.7f, 0.7f, 0f);
            Fx.Shake(0.6f, 0.3f);
            // t goes 0, 0.1, ... 1.8, so 19 iterations of 0.1 s each, spawning three rising motes
            // per iteration.
            for (float t = 0f; t < 1.85f; t += 0.1f)
            {
                using (NetSync.Local())
                    for (int i = 0; i < 3; i++)
                        Fx.Mote(center + new Vector3(Random.Range(-3.5f, 3.5f), Random.Range(0.5f, 6f), Random.Range(-3.5f, 3.5f)), Vector3.up * Random.Range(1.5f, 3.5f), new Color(1, .85f, .5f), fire, 0.1f, .8f, -0.4f);
                // Steps are 0.1 apart and the window is ±0.05, so only the iteration near t = 0.7
                // plays the second gong.
                if (Mathf.Abs(t - 0.7f) < 0.05f) Sfx.Play(Snd.Gong, 0.5f, 0.75f, 0f);
                yield return new WaitForSeconds(0.1f);
            }
            // The closing bursts and impact are centred 8 m above the spot average.
            Vector3 top = center + Vector3.up * 8f;
            Fx.Burst(top, fire, 30, 10f, 0.14f, 0.8f, 2f, 1f, new Color(0.3f, 0.12f, 0.08f));
            Fx.Burst(top, new Color(0.96f, 0.92f, 0.84f), 18, 7f, 0.16f, 0.7f, 6f, 0.6f);
            Fx.Impact(top, Vector3.up, fire, 1.4f, 2);
            Sfx.Play(Snd.Explosion, 0.6f, 0.8f);
        }
    }
}
