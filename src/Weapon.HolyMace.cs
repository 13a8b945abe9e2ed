/*
 * Defines a holy mace weapon: a melee mace in one hand and a healing book in the other, with a
 * three-step basic combo, three own skills picked by index, a chain-lightning kit skill, an
 * ultimate and a timed archangel supreme. Falling hammers are started as separate coroutines on
 * the owner, so the skill that launches them can finish while the hammer is still dropping and
 * striking. The supreme works in stages: Supreme begins the state and starts ArchLife on the side;
 * OnBasicStart adds a light impact to every basic swing while the state is active; ArchLife then
 * runs Judgment, which ends the state.
 */
using System.Collections;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>Maça Sagrada: martelo numa mão, grimório de cura na outra. Corpo-a-corpo com cura em área.</summary>
    public class HolyMace : Weapon
    {
        private const float JudgeR = 10f;

        public override string Name { get { return "Maça Sagrada"; } }
        public override string Description { get { return "Maça numa mão e grimório de cura na outra. Bate firme, cura o grupo e chama a luz divina."; } }
        public override Color FxColor { get { return new Color(1f, 0.86f, 0.4f); } }
        public override string[] AbilityNames { get { return new[] { "Golpes Sagrados", "Martelo de Luz", "Prece", "Luz Divina" }; } }
        /// <summary>
        /// Two cooldowns, 6 s and 9 s, the same as the first two entries of poolCd.
        /// </summary>
        public override float[] CooldownMax { get { return new[] { 6f, 9f }; } }
        public override float MoveSpeed { get { return 6.5f; } }
        public override float MaxHp { get { return 245f; } }
        public override float PreferredRange { get { return 2.0f; } }
        /// <summary>
        /// Three own skills, one per entry of pool and poolCd.
        /// </summary>
        protected override int OwnCount { get { return 3; } }
        /// <summary>
        /// The index is clamped to 0..2, so -1 gives the first name and 5 gives the last.
        /// </summary>
        protected override string OwnName(int i) { return pool[Mathf.Clamp(i, 0, 2)]; }
        /// <summary>
        /// Index 2 gives the seal text and index 1 the prayer text; every other value, including 0
        /// and anything out of range, gives the hammer text.
        /// </summary>
        protected override string OwnDesc(int i) { return i == 2 ? "Aliados em volta recebem -30% de dano por 6 s." : i == 1 ? "Cura 22% da vida dos aliados perto." : "Esmaga o chão com luz: dano em volta e um pouco de cura nos aliados."; }
        protected override float OwnCd(int i) { return poolCd[Mathf.Clamp(i, 0, 2)]; }
        /// <summary>
        /// Same branching as OwnDesc: 2 runs Seal, 1 runs Skill2 and any other index runs Skill1.
        /// </summary>
        protected override IEnumerator OwnSkill(int i) { return i == 2 ? Seal() : i == 1 ? Skill2() : Skill1(); }
        private static readonly string[] pool = { "Martelo de Luz", "Prece", "Selo de Proteção" };
        private static readonly float[] poolCd = { 6f, 9f, 12f };

        /// <summary>
        /// Off-hand (book) arm angles reused by most poses, so the book arm stays still while the
        /// mace arm swings.
        /// </summary>
        private static readonly Vector3 BookArm = new Vector3(-70f, 25f, 0f);

        public override void BuildModel(Transform socket, bool golden)
        {
            this.golden = golden;
            // The metal tint is picked by grade: grade 0, grade 1 and grade 2 or higher each get
            // their own hex colour, and golden overrides all three.
            int g = ModelGrade;
            // metal do martelo por grau; ouro claro se dourado
            Color metal = golden ? VoxelFactory.Hex("fff1a8")
                : (g >= 2 ? VoxelFactory.Hex("d9b75a") : g >= 1 ? VoxelFactory.Hex("a8864a") : VoxelFactory.Hex("8a8e98"));
            WeaponParts.Mace(socket, golden ? Gold : VoxelFactory.Hex("dfe4ee"), metal,
                FxColor, g, VoxelFactory.Hex("fff1a8"), WeaponDetail.FormOf(variant, 12));
        }
        /// <summary>
        /// The book is built only when a left socket exists; otherwise nothing is attached.
        /// </summary>
        public override void BuildOffhand(Transform socketL, bool golden) { if (socketL != null) WeaponParts.HolyBook(socketL, FxColor); }

        /// <summary>
        /// Each combo step poses a windup, waits, poses the strike, dashes forward and applies an
        /// arc hit. Step 0 and step 1 swing from opposite sides. Any other step is the overhead
        /// finisher, which adds a radial hit ahead, so one target can be struck by both the arc and
        /// the circle.
        /// </summary>
        protected override IEnumerator Basic(int step)
        {
            // The aim is locked once at the start, so the dash, arc and effects all use the same
            // direction even if the player turns during the windup.
            Vector3 dir = LockAim();
            owner.actionMove = 0.3f;
            if (step == 0)
            {
                // marretada lateral
                owner.Pose(new Vector3(-165f, 45f, 0f), BookArm, new Vector3(-8f, 32f, 0f), 42f);
                yield return W(0.11f);
                owner.Pose(new Vector3(-35f, -40f, 0f), BookArm, new Vector3(18f, -26f, 0f), 95f);
                owner.Dash(dir * 5f, 0.08f);
                Sfx.Play(Snd.HeavySwing, 0.8f, 1.05f, 0.06f);
                Fx.SlashArc(Pos, dir, 1.9f, 140f, FxColor, 1.25f, true, 0.15f, 0.85f);
                Combat.Arc(owner, Pos, dir, 2.3f, 70f, H(7f, 0.2f), 5f);
                yield return W(0.18f);
            }
            else if (step == 1)
            {
                // outro lado (de trás pra frente)
                owner.Pose(new Vector3(-95f, -60f, 0f), BookArm, new Vector3(-4f, -34f, 0f), 42f);
                yield return W(0.11f);
                owner.Pose(new Vector3(-120f, 55f, 0f), BookArm, new Vector3(6f, 30f, 0f), 95f);
                owner.Dash(dir * 5f, 0.08f);
                Sfx.Play(Snd.HeavySwing, 0.8f, 1.15f, 0.06f);
                Fx.SlashArc(Pos, dir, 1.9f, 140f, FxColor, 1.15f, false, 0.15f, 0.6f);
                Combat.Arc(owner, Pos, dir, 2.3f, 70f, H(7f, 0.2f), 5f);
                yield return W(0.18f);
            }
            else
            {
                // esmagada de cima e bola de luz
                owner.Pose(new Vector3(-178f, 8f, 0f), new Vector3(-150f, -15f, 0f), new Vector3(-16f, 6f, 0f), 36f);
                yield return W(0.18f);
                owner.Pose(new Vector3(-40f, 0f, 0f), BookArm, new Vector3(30f, 0f, 0f), 110f);
                owner.Dash(dir * 5f, 0.08f);
                Sfx.Play(Snd.HeavyHit, 0.8f, 1.0f, 0.06f);
                // bola de luz que sai da maça
                for (int k = 0; k <= 6; k++)
                {
                    // Seven motes sweep a quarter circle. At k=0 the angle is 0, giving 0 forward
                    // and 2.55 up; at k=6 the angle is π/2, giving 1.7 forward and 0.25 up. The
                    // light traces the mace coming down over the head, and each later mote lives a
                    // little longer (0.18 up to 0.27).
                    float a = k / 6f * Mathf.PI * 0.5f;
                    Fx.Mote(Pos + dir * (Mathf.Sin(a) * 1.7f) + Vector3.up * (0.25f + Mathf.Cos(a) * 2.3f),
                        dir * 1.5f, Color.white, FxColor, 0.16f, 0.18f + k * 0.015f, 0f);
                }
                Combat.Arc(owner, Pos, dir, 2.3f, 70f, H(11f, 0.4f, 3f, true), 10f);
                // impacto + CORAÇÃO do ataque: coluna enorme de luz + raio (estrela)
                Vector3 c = Pos + dir * 1.6f;
                Fx.Ring(c, 0.3f, FxColor, 22, 6.0f, 0.10f, 0.18f, 0.32f);
                Fx.Burst(c, VoxelFactory.Hex("8a8478"), 10, 5f, 0.12f, 0.45f, 14f, 0.6f);
                Fx.Burst(c + Vector3.up * 0.3f, FxColor, 8, 4f, 0.10f, 0.4f, 4f, 0.6f);
                Fx.Shake(0.25f, 0.12f);
                Vector3 boltTop = c + Vector3.up * 16f + dir * 0.5f;
                // Three bolts share one path with shrinking widths (0.45, 0.22, 0.09): a wide
                // translucent glow, a gold body and a thin white core.
                Fx.Lightning(boltTop, c, new Color(FxColor.r, FxColor.g, FxColor.b, 0.55f), 0.45f, 12, 0.28f);
                Fx.Lightning(boltTop, c, FxColor, 0.22f, 12, 0.26f);
                Fx.Lightning(boltTop, c, Color.white, 0.09f, 12, 0.20f);
                Fx.Pillar(c, Color.Lerp(FxColor, Color.white, 0.4f), 10f, 1.1f, 0.35f);
                Fx.Shockwave(c, 2.6f, FxColor, 0.7f);
                Fx.Sparks(c + Vector3.up * 0.3f, Vector3.up, Color.white, 12, 12f, 0.9f, 0.3f);
                // Only the glow call runs inside the NetSync.Local scope; the scope closes as soon
                // as that call returns.
                using (NetSync.Scope net = NetSync.Local()) { Fx.GlowAt(c + Vector3.up, FxColor, 9f, 3.0f, 0.2f); }
                Combat.Radial(owner, c, 2.6f, H(5f, 0.2f), 4f);
                Sfx.Play(Snd.Thunder, 0.55f, 1.4f, 0.06f);
                yield return W(0.32f);
            }
        }

        protected override IEnumerator Skill1()
        {
            // Martelo de Luz: martelo grande cai
            Vector3 dir = LockAim();
            owner.actionMove = 0f;
            Vector3 p = Pos + dir * 1.5f;
            // Ground snapping is skipped when no GroundAt delegate is set, and its result is
            // ignored when NaN. A ground height more than 3 away also keeps the aim height.
            // Example: p.y 1.0 with ground at 0.2 snaps to 0.2, while ground at -4 keeps 1.0.
            if (GameBounds.GroundAt != null)
            {
                float f = GameBounds.GroundAt(p.x, p.z);
                if (!float.IsNaN(f) && Mathf.Abs(f - p.y) < 3f) p.y = f; // cai encima da rua, não preso na altura de quem usa
            }
            owner.Pose(new Vector3(-178f, 10f, 0f), new Vector3(-120f, -20f, 0f), new Vector3(-15f, 0f, 0f), 30f);
            HolyFx.Angel(owner, 1f, 1.2f, 2);
            // The telegraph uses radius 3.4 and duration 0.45, the same values passed to
            // HammerStrike as radius and fall, so the warning circle ends as the hammer lands.
            Telegraph.Circle(p, 3.4f, 0.45f, new Color(1f, 0.86f, 0.4f, 0.55f), owner);
            Sfx.Play(Snd.Rune, 0.6f, 1.4f, 0.06f);
            // Started on the owner rather than yielded, so the strike keeps running after this
            // skill returns. The skill lasts 0.315 + 0.435 = 0.75 s, while the strike takes 0.45 s
            // to fall plus its aftermath.
            owner.StartCoroutine(HammerStrike(p, dir, 3.4f, 0.45f, H(13f, 0.5f, 4f, true)));
            yield return W(0.315f);
            owner.Pose(new Vector3(-30f, 0f, 0f), BookArm, new Vector3(32f, 0f, 0f), 80f);
            yield return W(0.435f);
        }

        private IEnumerator HammerStrike(Vector3 p, Vector3 dir, float radius, float fall, HitInfo hit)
        {
            // A near-zero direction falls back to world forward, so LookRotation always gets a
            // usable vector.
            Quaternion face = Quaternion.LookRotation(dir.sqrMagnitude > 0.001f ? dir : Vector3.forward);
            Transform hammer = HolyFx.BuildHammer(p + Vector3.up * 12f, face * Quaternion.Euler(0f, 0f, 25f));
            hammer.localScale = Vector3.one * 0.6f;
            // Backup destruction after fall + 2 s (2.45 s by default). The normal path (0.45 fall,
            // 0.25 hold, 0.35 shrink) destroys the hammer itself at about 1.05 s, so this timer
            // only matters if the coroutine stops early.
            Object.Destroy(hammer.gameObject, fall + 2f);
            Fx.Pillar(p, FxColor, 12f, 0.35f, fall + 0.1f);
            float t = 0f, trail = 0f;
            // Time is added before k is computed, so the first frame already moves. Clamp01 keeps
            // the overshoot on the last frame at k=1.
            while (t < fall)
            {
                t += Time.deltaTime;
                float k = Mathf.Clamp01(t / fall);
                // The hammer can be destroyed by the backup timer or elsewhere, so every access
                // checks that it still exists.
                if (hammer != null)
                {
                    // The height follows 12·(1−k²), an ease-in: at k=0.5 it is still 9 up, then it
                    // drops faster toward the ground. Over the same time the tilt goes from 25° to
                    // 0 and the scale from 0.6 to 1.
                    hammer.position = p + Vector3.up * (12f * (1f - k * k));
                    hammer.rotation = face * Quaternion.Euler(0f, 0f, 25f * (1f - k));
                    hammer.localScale = Vector3.one * Mathf.Lerp(0.6f, 1f, k);
                }
                trail -= Time.deltaTime;
                // A trail mote is spawned at most once every 0.05 s, 1.2 above the hammer's
                // current height, no matter the frame rate.
                if (trail <= 0f)
                {
                    trail = 0.05f;
                    Fx.Mote(p + Vector3.up * (12f * (1f - k * k) + 1.2f) + UnityEngine.Random.insideUnitSphere * 0.3f,
                        Vector3.up * 3f, Color.white, FxColor, 0.22f, 0.25f, 0f);
                }
                yield return null;
            }
            // Pins the hammer to the exact ground point and upright facing before the impact
            // effects.
            if (hammer != null) { hammer.position = p; hammer.rotation = face; }
            Fx.Lightning(p + Vector3.up * 14f, p, Color.white, 0.16f, 9, 0.25f);
            Fx.Lightning(p + Vector3.up * 14f, p + UnityEngine.Random.insideUnitSphere * 0.3f, FxColor, 0.09f, 7, 0.3f);
            Fx.Ring(p, 0.4f, FxColor, 40, 10f, 0.2f, 0.28f, 0.45f);
            Fx.Burst(p + Vector3.up * 0.3f, FxColor, 16, 7f, 0.13f, 0.5f, 10f, 0.6f);
            Fx.Burst(p, VoxelFactory.Hex("8a8478"), 12, 6f, 0.14f, 0.55f, 14f, 0.6f);
            Fx.Shake(0.45f, 0.18f);
            Sfx.Play(Snd.SkyHammer, 1f, 1f, 0.06f);
            Sfx.Play(Snd.Gong, 0.35f, 1.3f, 0.06f);
            // The impact visuals always play, but damage and the small heal are applied only if
            // the owner is still alive when the hammer lands.
            if (owner != null && owner.IsAlive)
            {
                Combat.Radial(owner, p, radius, hit, 10f);
                HealAllies(7f, 0.06f, FxColor);
            }
            yield return new WaitForSeconds(0.25f);
            t = 0f;
            // After a 0.25 s hold the hammer shrinks by 1−k² over 0.35 s while rising 0.6. The
            // scale floor of 0.01 keeps it from collapsing to zero before it is destroyed.
            while (t < 0.35f && hammer != null)
            {
                t += Time.deltaTime;
                float k = Mathf.Clamp01(t / 0.35f);
                hammer.localScale = Vector3.one * Mathf.Max(0.01f, 1f - k * k);
                hammer.position = p + Vector3.up * (k * 0.6f);
                yield return null;
            }
            if (hammer != null) Object.Destroy(hammer.gameObject);
        }

        protected override IEnumerator Skill2()
        {
            owner.actionMove = 0f;
            owner.Pose(new Vector3(-150f, 20f, 0f), new Vector3(-150f, -20f, 0f), new Vector3(-10f, 0f, 0f), 30f);
            HolyFx.Angel(owner, 1.05f, 1.3f, 3);
            for (int k = 0; k < 6; k++)
                Fx.Mote(Pos + UnityEngine.Random.insideUnitSphere * 1.2f + Vector3.up * 1.2f, Vector3.up * 0.9f, Color.white, FxColor, 0.07f, 0.8f, 0f);
            Sfx.Play(Snd.Rune, 0.6f, 1.3f, 0.06f);
            yield return W(0.4f);
            // Radius 9 and 0.22, which matches the 22% heal in the description; the heal lands 0.4
            // s after the cast pose.
            HealAllies(9f, 0.22f, FxColor);
            yield return W(0.2f);
        }

        private IEnumerator Seal()
        {
            owner.Pose(new Vector3(-60f, 0f, 0f), new Vector3(-150f, 0f, 0f), new Vector3(-5f, 0f, 0f), 40f);
            HolyFx.Angel(owner, 0.95f, 1.2f, 2);
            yield return W(0.2f);
            // Radius 9, defence +0.30 for 6 s, matching the description of the seal (-30% damage
            // for 6 s).
            BuffAllies(9f, Fighter.BuffStat.Defense, 0.30f, 6f, FxColor);
            Sfx.Play(Snd.Gong, 0.5f, 1.6f, 0.06f);
            yield return W(0.2f);
        }

        protected override IEnumerator KitOverride(KitSkill k)
        {
            // Only the kit skill with this exact name is replaced; a null kit or any other name
            // returns null, leaving it to the caller.
            if (k == null || k.name != "Relâmpago Sagrado") return null;
            return HolyChain(k);
        }
        private IEnumerator HolyChain(KitSkill k)
        {
            // The kit's colour is used when it has one; otherwise the weapon colour is used.
            Color gold = k.color ?? FxColor;
            Vector3 dir = LockAim();
            owner.actionMove = 0.3f;
            owner.Pose(new Vector3(-165f, -10f, 0f), BookArm, new Vector3(-12f, 0f, 0f), 50f);
            Fx.Magic(6, CastFront(dir), dir, 0.95f, 0.6f, gold);
            Vector3 charge = Pos + Vector3.up * 2.6f + dir * 0.3f;
            for (int f = 0; f < 4; f++) Fx.Lightning(charge, charge + UnityEngine.Random.onUnitSphere * 0.8f, Color.white, 0.04f, 3, 0.1f);
            Sfx.Play(Snd.Zap, 0.7f, 1.3f, 0.06f);
            yield return W(0.16f);
            owner.Pose(new Vector3(-80f, -10f, 0f), BookArm, new Vector3(10f, 0f, 0f), 80f);
            Vector3 from = Pos + Vector3.up * 1.6f + dir * 0.8f;
            Fighter cur = null, prev = null;
            bool curEnemy = true;
            // A kit count of zero or less still gives one link. Size sets the search range for
            // every hop after the first.
            int bounces = Mathf.Max(1, k.count);
            float range = k.size;
            int done = 0;
            for (int i = 0; i < bounces; i++)
            {
                // Each hop searches from the current link, or from the owner for the first hop.
                Vector3 at = cur != null ? cur.transform.position : Pos;
                Fighter next = null;
                float best = float.MaxValue;
                bool sEnemy = true;
                // Pass 0 skips prev, the fighter two links back, to stop the chain from bouncing
                // between the same two fighters. Pass 1 allows it only when pass 0 found nothing.
                // The current link is skipped in both passes.
                for (int pass = 0; pass < 2 && next == null; pass++)
                {
                    foreach (Fighter e in Combat.Enemies(owner))
                    {
                        if (e == null || !e.IsAlive || e == cur) continue;
                        if (pass == 0 && e == prev) continue;
                        float fl = Combat.Flat(e.transform.position - at).magnitude;
                        // The first hop may reach 1.3 × range. It must also be roughly in front
                        // (dot ≥ 0.2 with the aim), unless the target is within 3 units.
                        if (fl > (i == 0 ? range * 1.3f : range)) continue;
                        if (i == 0 && Vector3.Dot(Combat.Flat(e.transform.position - Pos).normalized, dir) < 0.2f && fl > 3f) continue;
                        // The enemy score is plain flat distance, cut to 0.75× when the current
                        // link is an ally, so a chain passing through an ally prefers to jump back
                        // to an enemy.
                        float score = fl * (cur != null && !curEnemy ? 0.75f : 1f);
                        if (score < best) { best = score; next = e; sEnemy = true; }
                    }
                    foreach (Fighter a in AlliesAt(at, range))
                    {
                        if (a == null || !a.IsAlive || a == owner || a == cur) continue;
                        if (pass == 0 && a == prev) continue;
                        float fl = Combat.Flat(a.transform.position - at).magnitude;
                        // The ally score is distance × 0.65 after an enemy link (1.1 otherwise),
                        // then × 0.8 if the ally is below 95% health or × 1.2 if not. Example from
                        // an enemy link: an enemy 4 away scores 4, and a wounded ally 6 away
                        // scores 6 × 0.65 × 0.8 = 3.12, so the chain jumps to the ally.
                        float score = fl * (curEnemy && cur != null ? 0.65f : 1.1f) * (a.HpFrac < 0.95f ? 0.8f : 1.2f);
                        if (score < best) { best = score; next = a; sEnemy = false; }
                    }
                }
                // No candidate in either pass ends the chain early; done keeps the number of links
                // actually made.
                if (next == null) break;
                Vector3 to = next.transform.position + Vector3.up * 1.1f;
                Fx.Lightning(from, to, new Color(gold.r, gold.g, gold.b, 0.55f), 0.42f, 14, 0.30f);
                Fx.Lightning(from, to, gold, 0.22f, 14, 0.28f);
                Fx.Lightning(from, to, Color.white, 0.09f, 14, 0.20f);
                Fx.Lightning(from + UnityEngine.Random.insideUnitSphere * 0.25f, to + UnityEngine.Random.insideUnitSphere * 0.25f, Color.Lerp(gold, Color.white, 0.5f), 0.07f, 10, 0.16f);
                for (int s = 0; s < 3; s++)
                {
                    Vector3 sp = Vector3.Lerp(from, to, 0.25f + s * 0.25f);
                    Fx.Lightning(sp, sp + UnityEngine.Random.onUnitSphere * 1.6f + Vector3.down * 0.4f, gold, 0.06f, 5, 0.15f);
                }
                using (NetSync.Scope net = NetSync.Local()) { Fx.GlowAt(to, gold, 9f, 3.2f, 0.22f); }
                // The ground effects sit at the target's feet plus 0.05, using the bolt end's
                // horizontal position.
                Vector3 p = new Vector3(to.x, next.transform.position.y + 0.05f, to.z);
                Fx.Pillar(p, Color.Lerp(gold, Color.white, 0.35f), 7f, 0.9f, 0.35f);
                Fx.Ring(p, 0.3f, gold, 28, 9f, 0.12f, 0.22f, 0.4f);
                Fx.Sparks(to, (to - from).normalized + Vector3.up, Color.Lerp(gold, Color.white, 0.6f), 14, 13f, 0.9f, 0.3f);
                for (int s = 0; s < 6; s++)
                    Fx.Mote(to + UnityEngine.Random.insideUnitSphere * 0.6f, Vector3.up * 3f + UnityEngine.Random.insideUnitSphere * 2f, Color.white, gold, 0.14f, 0.5f, 0f);
                Fx.Shake(0.12f, 0.08f);
                if (sEnemy)
                {
                    // Damage falls by 4% per earlier link, allies included, down to 60%. Example:
                    // the 10th link (done=9) deals 0.64×; from done=10 onward it stays at 0.6×.
                    float mul = Mathf.Max(0.6f, 1f - done * 0.04f);
                    // The second value is k.val × 0.45 when val is positive, otherwise 0.35.
                    HitOne(next, H(k.dmg * mul, k.val > 0f ? k.val * 0.45f : 0.35f), Combat.Flat(to - from).normalized * 3f);
                    Fx.Impact(to, (to - from).normalized, gold, 1f, 0);
                    Fx.Shockwave(p, 2.2f, gold, 0.6f);
                    Fx.Sparks(to, Vector3.up, Color.white, 8, 10f, 0.8f, 0.2f);
                    Sfx.Play(Snd.Zap, 0.7f, 1.1f + (i % 4) * 0.08f, 0.06f);
                }
                else
                {
                    // elo da cadeia em aliado: pouca cura e ele atua como ponte para o próximo (remoto só recebe se for jogador)
                    float heal = next.maxHp * 0.05f * HealMul;
                    // Remote players are healed through RemoteSupport with a floating "+cura"
                    // text; other allies are healed directly. Either way the heal is 5% of max
                    // health scaled by HealMul.
                    if (next.remotePlayer) { RemoteSupport?.Invoke(next, -1, heal, 0f); Fx.Text("+cura", next.transform.position + Vector3.up * 2.2f, new Color(0.45f, 1f, 0.55f), 0.8f, 0.7f); }
                    else next.Heal(heal, true);
                    SupportFx.HealMark(next, HealGreen);
                    Fx.Burst(to, new Color(1f, 0.95f, 0.6f), 10, 3f, 0.08f, 0.5f, -2f, 0.6f, HealGreen);
                    Sfx.Play(Snd.Rune, 0.5f, 1.5f + (i % 3) * 0.08f, 0.06f);
                }
                if (i % 2 == 0) Sfx.Play(Snd.Thunder, 0.45f, 1.35f + (i % 4) * 0.05f, 0.06f);
                // The chain moves on: the next bolt starts from this target's chest point, and the
                // old current link becomes prev for the backtrack check.
                from = to;
                prev = cur;
                cur = next;
                curEnemy = sEnemy;
                done++;
                yield return W(0.085f);
            }
            if (done == 0) Fx.Text("Nenhum alvo perto", Pos + Vector3.up * 2.4f, Color.white, 0.8f, 0.8f);
            else
            {
                Fx.Burst(from, Color.white, 20, 6f, 0.1f, 0.45f, -1f, 0.6f, gold);
                // from is 1.1 above the last target, so moving down 1.1 puts the final pillar and
                // shockwave at that target's feet.
                Fx.Pillar(from + Vector3.down * 1.1f, Color.white, 12f, 1.6f, 0.5f);
                Fx.Shockwave(from + Vector3.down * 1.05f, 3.5f, gold, 1f);
                Fx.Shake(0.25f, 0.15f);
                Sfx.Play(Snd.Gong, 0.5f, 1.5f, 0.06f);
            }
            yield return W(0.18f);
        }

        protected override IEnumerator Ultimate()
        {
            // Juízo: aura de luz e martelo descendo enorme
            owner.ultLockUntil = Time.time + 5.2f;
            owner.ultLockWeapon = owner.weaponId;
            owner.actionMove = 0f;
            owner.Pose(new Vector3(-170f, 0f, 0f), new Vector3(-170f, 0f, 0f), new Vector3(-15f, 0f, 0f), 30f);
            HolyFx.Angel(owner, 1.6f, 1.8f, 3);
            // Five pulses, 0.3 s apart. Each pulse hits in radius 7 and heals allies, and the
            // pillar alternates colour while its width shrinks 5, 4.5, 4, 3.5, 3.
            for (int k = 0; k < 5; k++)
            {
                Fx.Pillar(Pos, k % 2 == 0 ? FxColor : Color.white, 20f, 5f - k * 0.5f, 0.5f);
                Fx.Ring(Pos, 0.5f, FxColor, 60, 16f, 0.20f, 0.32f, 0.55f);
                Combat.Radial(owner, Pos, 7f, H(10f, 0.3f, 2f, true), 8f);
                HealAllies(10f, 0.1f, FxColor);
                Sfx.Play(Snd.Gong, 0.9f, 1f + k * 0.08f, 0.06f);
                Fx.Shake(0.3f, 0.12f);
                yield return W(0.3f);
            }
            // queda do martelo divino
            Vector3 dir = owner.facing.sqrMagnitude > 0.01f ? owner.facing.normalized : Vector3.forward;
            Vector3 p = Pos + dir * 3.2f;
            if (GameBounds.GroundAt != null)
            {
                float f = GameBounds.GroundAt(p.x, p.z);
                // Same snapping as Skill1, but with a 4-unit tolerance.
                if (!float.IsNaN(f) && Mathf.Abs(f - p.y) < 4f) p.y = f; // cai na rua do jogador
            }
            Telegraph.Circle(p, 6.5f, 0.7f, new Color(1f, 0.86f, 0.4f, 0.5f), owner);
            Sfx.Play(Snd.UltCharge, 0.8f, 1.1f, 0f);
            // Telegraph and hammer share radius 6.5 and fall 0.7. The ultimate waits only 1.05 s,
            // while the hammer's full sequence runs about 2.95 s on the owner.
            owner.StartCoroutine(GiantHammer(p, dir, 6.5f, 0.7f, H(26f, 0.9f, 9f, true)));
            yield return W(1.05f);
        }

        private IEnumerator GiantHammer(Vector3 p, Vector3 dir, float radius, float fall, HitInfo hit)
        {
            Quaternion face = Quaternion.LookRotation(dir);
            Transform hammer = HolyFx.BuildHammer(p + Vector3.up * 26f, face * Quaternion.Euler(0f, 0f, 30f));
            hammer.localScale = Vector3.one * 3.4f * 0.5f;
            // Backup destruction at fall + 4 = 4.7 s, later than the normal 0.7 + 1.8 + 0.45 s
            // path that destroys the hammer itself.
            Object.Destroy(hammer.gameObject, fall + 4f);
            float t = 0f, trail = 0f;
            while (t < fall)
            {
                t += Time.deltaTime;
                float k = Mathf.Clamp01(t / fall);
                // The height follows 26·(1−k²) and the scale goes from 1.7 (3.4 × 0.5) up to 3.4,
                // the same ease-in as HammerStrike on a larger scale.
                float h = 26f * (1f - k * k);
                if (hammer != null)
                {
                    hammer.position = p + Vector3.up * h;
                    hammer.rotation = face * Quaternion.Euler(0f, 0f, 30f * (1f - k));
                    hammer.localScale = Vector3.one * 3.4f * Mathf.Lerp(0.5f, 1f, k);
                }
                trail -= Time.deltaTime;
                if (trail <= 0f) { trail = 0.04f; Vector3 c = p + Vector3.up * (h + 3.5f); for (int i = 0; i < 3; i++) Fx.Mote(c + UnityEngine.Random.insideUnitSphere * 1.1f, Vector3.up * 5f, Color.white, FxColor, 0.2f, 0.35f, 0f); }
                yield return null;
            }
            if (hammer != null) { hammer.position = p; hammer.rotation = face; }
            Fx.Ground(p, radius, FxColor, 4f, 1);
            Fx.Crater(p, radius * 0.8f, FxColor, 3.5f);
            Fx.Shockwave(p, radius, FxColor, 1.6f);
            Fx.Ring(p, 0.6f, FxColor, 70, 18f, 0.25f, 0.32f, 0.6f);
            Fx.Burst(p + Vector3.up * 0.4f, VoxelFactory.Hex("8a8478"), 26, 10f, 0.20f, 0.9f, 16f, 0.6f);
            Fx.Burst(p + Vector3.up * 0.6f, FxColor, 22, 9f, 0.14f, 0.6f, 6f, 0.6f);
            Fx.Flash(new Color(1f, 0.95f, 0.75f), 0.35f);
            Fx.Shake(1.1f, 0.45f);
            Fx.HitStop(0.08f, 0.04f);
            Sfx.Play(Snd.SkyHammer, 1f, 0.92f, 0f);
            Sfx.Play(Snd.Explosion, 0.45f, 0.8f, 0f);
            Sfx.Play(Snd.Gong, 0.4f, 0.75f, 0f);
            // The impact visuals always play; damage and the impact heal are applied only while
            // the owner is alive.
            if (owner != null && owner.IsAlive)
            {
                Combat.Radial(owner, p, radius, hit, 16f);
                // cura do impacto: aliados na área recuperam vida junto com o dano
                HealAllies(12f, 0.12f, FxColor);
            }
            // rajada final: colunas de luz brotam por todo o círculo
            Color gold = VoxelFactory.Hex("ffe28a");
            Fx.Lightning(p, p + Vector3.up * 28f, Color.white, 0.12f, 0, 0.9f);
            Fx.Lightning(p, p + Vector3.up * 24f, gold, 0.35f, 0, 0.7f);
            float bt = 0f, emit = 0f, ang = 0f;
            // For 1.8 s, three motes 120° apart are emitted every 0.035 s. Their angle advances 5
            // rad/s while the ring radius shrinks from 0.55 × radius (3.575 for 6.5) to 0.6. Each
            // mote also gets a tangential push, so the light spirals inward and up, and the motes
            // shrink from 0.16 to 0.10.
            while (bt < 1.8f)
            {
                bt += Time.deltaTime;
                emit -= Time.deltaTime;
                ang += Time.deltaTime * 5f;
                if (emit <= 0f)
                {
                    emit = 0.035f;
                    float f = 1f - bt / 1.8f;
                    float rr = Mathf.Lerp(radius * 0.55f, 0.6f, bt / 1.8f);
                    for (int i = 0; i < 3; i++)
                    {
                        float a = ang + i * Mathf.PI * 2f / 3f;
                        Vector3 off = new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * rr;
                        Vector3 tang = new Vector3(-Mathf.Sin(a), 0f, Mathf.Cos(a)); // sobe girando: espiral
                        Fx.Mote(p + off + Vector3.up * 0.3f, Vector3.up * Random.Range(9f, 14f) + tang * 2.5f,
                            Color.white, i == 0 ? gold : FxColor, 0.10f + 0.06f * f, 1.1f, 0f);
                    }
                    // About 60% of emissions also add one mote at a random point in a square of
                    // ±0.6 × radius around the centre.
                    if (Random.value < 0.6f)
                        Fx.Mote(p + new Vector3(Random.Range(-radius, radius), 0f, Random.Range(-radius, radius)) * 0.6f + Vector3.up * 0.2f,
                            Vector3.up * Random.Range(5f, 8f), Color.white, gold, 0.07f, 1.4f, 0f);
                }
                yield return null;
            }
            t = 0f;
            // The hammer shrinks by 1−k² over 0.45 s while rising 2 units, then is destroyed.
            while (t < 0.45f && hammer != null)
            {
                t += Time.deltaTime;
                float k = Mathf.Clamp01(t / 0.45f);
                hammer.localScale = Vector3.one * 3.4f * Mathf.Max(0.01f, 1f - k * k);
                hammer.position = p + Vector3.up * (k * 2f);
                if (Random.value < 0.5f) Fx.Mote(p + Vector3.up * (1f + k * 3f) + Random.insideUnitSphere * 1.2f, Vector3.up * 4f, Color.white, gold, 0.12f, 0.6f, 0f);
                yield return null;
            }
            if (hammer != null) Object.Destroy(hammer.gameObject);
        }

        // ===================== Suprema: Julgamento Divino (ARCANJO) ==========================
        private static readonly Color ArchGold = new Color(1f, 0.88f, 0.50f);
        private static readonly Color ArchWhite = new Color(1f, 0.98f, 0.90f);

        public override string SupremeName { get { return "Julgamento Divino"; } }
        public override string SupremeDesc { get { return "Você se torna um Arcanjo por 10 s, com seis asas de luz e uma auréola: cada golpe causa um impacto de luz devastador. Quando o tempo acaba, a luz desce do céu numa área grande, cura todos os aliados e causa dano nos inimigos."; } }
        public override float SupremeCdMax { get { return 100f; } }
        public override float SupremeDuration { get { return 10f; } }
        public override byte SupremeVis { get { return SupremeActive ? (byte)11 : (byte)0; } } // arcanjo: 6 asas + auréola

        protected override IEnumerator Supreme()
        {
            // Super armor and at least 1 s of invulnerability cover the 0.35 s windup; super armor
            // is cleared at the end of this method.
            owner.superArmor = true;
            owner.invuln = Mathf.Max(owner.invuln, 1f);
            owner.actionMove = 0f;
            owner.Pose(new Vector3(-150f, 70f, 0f), new Vector3(-150f, -70f, 0f), new Vector3(-18f, 0f, 0f), 28f);
            Sfx.Play(Snd.UltCharge, 0.9f, 1.1f, 0f);
            Fx.Pillar(Pos, ArchWhite, 34f, 3.0f, 1.1f);
            Fx.Pillar(Pos, ArchGold, 34f, 5.5f, 1.2f);
            yield return W(0.35f);
            // The state is opened for 14 s (duration + 4), longer than ArchLife's 10 s window, so
            // it is still active while Judgment plays; Judgment or ArchLife then ends it.
            BeginSupremeState(SupremeDuration + 4f);
            Sfx.Play(Snd.SkyHammer, 1f, 1f, 0f);
            Sfx.Play(Snd.WingOpen, 1f, 0.8f, 0f);
            Sfx.Play(Snd.Heal, 0.7f, 0.9f, 0f);
            Fx.Ring(Pos, 0.4f, ArchGold, 64, 16f, 0.15f, 0.30f, 0.7f);
            Fx.Ring(Pos, 0.6f, ArchWhite, 40, 10f, 0.60f, 0.25f, 0.55f);
            Fx.Burst(Pos + Vector3.up * 2f, ArchWhite, 34, 9f, 0.14f, 1.1f, -1.5f, 1f, ArchGold);
            Fx.GlowAt(Pos + Vector3.up * 2.5f, ArchGold, 18f, 3.6f, 1f);
            Fx.Shake(0.5f, 0.3f);
            Fx.Banner("JULGAMENTO DIVINO", "ARCANJO  •  IMPACTOS DE LUZ  •  10 s", ArchGold, 1.8f);
            owner.ShowEffect("Julgamento Divino", "Arcanjo: cada golpe causa um impacto de luz  •  no fim: cura os aliados e fere os inimigos", ArchGold, SupremeDuration, false);
            // Run on the side so this method can return after 0.25 s and normal attacks stay
            // available while the archangel window counts down.
            RunSide(ArchLife()); // a vida do arcanjo roda à parte para os ataques poderem acontecer durante ela
            owner.Pose(new Vector3(-60f, 20f, 0f), BookArm, new Vector3(0f, 0f, 0f), 30f);
            yield return W(0.25f);
            owner.superArmor = false;
        }

        /// <summary>Vida de ARCANJO: um impacto de luz a cada golpe; 10 s depois o juízo.
        /// Roda à parte (ação própria): os ataques continuam.</summary>
        private IEnumerator ArchLife()
        {
            // The 10 s window starts when ArchLife starts, after the 0.35 s windup. The wait ends
            // early if the owner dies or is gone, the weapon is no longer held, or the state ends
            // elsewhere.
            float end = Time.time + SupremeDuration;
            while (owner != null && owner.IsAlive && Held && Time.time < end && SupremeActive) yield return null;
            // If the owner is gone or dead, or the weapon is not held, the state ends with no
            // Judgment.
            if (owner == null || !owner.IsAlive || !Held) { EndSupremeState(); yield break; }
            Weapon held = owner.weapon;
            float wait = 0f;
            // The held weapon gets up to 0.5 s to finish its current action. If another weapon is
            // still busy after that it is force-stopped, and so is this one, before Judgment runs
            // as the supreme action.
            while (held != null && held.Busy && wait < 0.5f) { wait += Time.deltaTime; yield return null; }
            if (held != null && held != this && held.Busy) held.ForceStop();
            if (Busy) ForceStop();
            RunSupremeAction(Judgment());
            while (SupremeActive && Busy) yield return null;
            // Judgment normally ends the state itself; this only ends it if the state is still
            // open after Judgment finishes.
            if (SupremeActive) EndSupremeState();
        }

        protected override void OnBasicStart(int step)
        {
            if (!SupremeActive || owner == null) return;
            // Step 2 is the finisher, the same third step as in Basic, so it gets the larger
            // impact.
            RunSide(LightImpact(SupDir(), step == 2));
        }

        /// <summary>O impacto de luz de cada golpe na vida de arcanjo (o golpe final é maior).</summary>
        private IEnumerator LightImpact(Vector3 dir, bool fin)
        {
            // The delay (0.26 s for the finisher, 0.16 s otherwise) lets the impact land after the
            // swing's windup. The owner is checked again after the wait.
            yield return W(fin ? 0.26f : 0.16f);
            if (owner == null || !owner.IsAlive) yield break;
            float pw = SupPower;
            Vector3 p = Pos + dir * 2.3f;
            p.y = SupGround(p);
            // Finisher: radius 4.4 and 16 × power damage. Other swings: radius 3.2 and 9.5 ×
            // power. Both land 2.3 ahead, snapped to the ground by SupGround.
            float rr = fin ? 4.4f : 3.2f;
            Fx.Lightning(p + Vector3.up * 24f, p, ArchWhite, 0.45f, 0, 0.35f);
            Fx.Pillar(p, ArchGold, fin ? 16f : 11f, rr * 0.55f, 0.5f);
            Fx.Pillar(p, Color.white, fin ? 16f : 11f, rr * 0.2f, 0.4f);
            Fx.Shockwave(p, rr, ArchGold, fin ? 1.4f : 1.0f);
            Fx.Ground(p, rr * 0.8f, ArchGold, 1.8f, 0);
            Fx.Burst(p + Vector3.up * 0.5f, ArchWhite, fin ? 22 : 12, 10f, 0.13f, 0.6f, 4f, 1f, ArchGold);
            Fx.GlowAt(p + Vector3.up, ArchGold, 12f, fin ? 3.2f : 2.3f, 0.3f);
            Fx.Shake(fin ? 0.5f : 0.28f, 0.18f);
            Sfx.Play(fin ? Snd.Explosion : Snd.Zap, fin ? 0.9f : 0.6f, fin ? 1.1f : 1.3f, 0.06f);
            Combat.Radial(owner, p, rr, Combat.Hit((fin ? 16f : 9.5f) * pw, 0.3f, ArchGold, fin ? 4 : 1.5f, fin, true), fin ? 9f : 5f);
        }

        private IEnumerator Judgment()
        {
            if (owner == null) yield break;
            owner.superArmor = true;
            owner.invuln = Mathf.Max(owner.invuln, 2f);
            owner.actionMove = 0f;
            // Power is read once, so both the heal and the damage below use the value from the
            // start of the judgment.
            float pw = SupPower;
            Vector3 c = Pos;
            c.y = SupGround(c);
            owner.Pose(new Vector3(-178f, 0f, 0f), new Vector3(-150f, -60f, 0f), new Vector3(-20f, 0f, 0f), 30f);
            Sfx.Play(Snd.UltCharge, 1f, 1f, 0f);
            Fx.Magic(7, c, owner.facing, 10f, 1.6f, MagicFx.HolyGold);
            Fx.SpeedLines(1.2f, ArchGold);
            // Ten pillars every 36° on a circle of radius 9 around the owner's ground point mark
            // the area before the strike.
            for (int i = 0; i < 10; i++)
            {
                float a = i / 10f * Mathf.PI * 2f;
                Vector3 off = c + new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * 9f;
                off.y = SupGround(off);
                Fx.Pillar(off, ArchGold, 9f, 0.5f, 1.0f);
            }
            yield return W(0.7f);
            owner.Pose(new Vector3(-40f, 0f, 0f), BookArm, new Vector3(25f, 0f, 0f), 80f);
            Fx.Shake(1.2f, 0.6f);
            Fx.Flash(ArchWhite, 0.6f);
            Fx.HitStop(0.06f, 0.04f);
            Sfx.Play(Snd.SkyHammer, 1f, 0.8f, 0f);
            Sfx.Play(Snd.UltBoom, 1f, 1.1f, 0f);
            Sfx.Play(Snd.Heal, 1f, 1f, 0f);
            Fx.Pillar(c, ArchWhite, 40f, 4f, 1.1f);
            Fx.Pillar(c, ArchGold, 40f, 9f, 1.2f);
            Fx.Shockwave(c, 13f, ArchGold, 2.4f);
            Fx.Shockwave(c, 7f, ArchWhite, 1.6f);
            Fx.Ring(c, 0.5f, ArchGold, 90, 26f, 0.30f, 0.45f, 0.9f);
            Fx.Burst(c + Vector3.up * 2f, ArchWhite, 50, 14f, 0.16f, 1.2f, -1f, 1f, ArchGold);
            Fx.GlowAt(c + Vector3.up * 3f, ArchGold, 28f, 5f, 1.2f);
            // Twelve bolts fall at random points within radius 10; each one is snapped to the
            // ground.
            for (int i = 0; i < 12; i++)
            {
                Vector2 h = UnityEngine.Random.insideUnitCircle * 10f;
                Vector3 hp = c + new Vector3(h.x, 0f, h.y);
                hp.y = SupGround(hp);
                Fx.Lightning(hp + Vector3.up * 26f, hp, i % 2 == 0 ? ArchWhite : ArchGold, 0.4f, 0, 0.45f);
                Fx.Burst(hp + Vector3.up * 0.4f, ArchGold, 5, 6f, 0.12f, 0.6f, 3f, 0.6f);
            }
            // Allies within 10 are healed with 0.4 and enemies within 10 take 48 × power, both
            // centred on the point captured at the start.
            HealAlliesAt(c, 10f, 0.4f, ArchGold);
            Combat.Radial(owner, c, 10f, Combat.Hit(48f * pw, 0.6f, ArchGold, 5f, true, true), 14f);
            yield return W(0.6f);
            // The state is ended here, before the recovery pose, so ArchLife's final check finds
            // it closed and does not end it again.
            EndSupremeState();
            owner.superArmor = false;
            owner.Pose(new Vector3(-60f, 20f, 0f), BookArm, new Vector3(0f, 0f, 0f), 30f);
            yield return W(0.25f);
        }
    }
}
