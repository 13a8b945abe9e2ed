/*
 * Defines a caster weapon that builds a floating orb model and runs each attack as a timed
 * coroutine. BuildModel assembles the orb from cached sphere meshes, camera-facing quads and
 * spinners, and keeps it in `orb` so the lightning kit can fire from its position. Each attack
 * sets a pose, marks the target and schedules hits. Longer effects are passed to RunSide, so they
 * keep running after the attack coroutine has returned, and each one checks `owner` for null after
 * its waits. The orbital-sphere kit shares the `spheres` list, root, running flag and current
 * KitSkill with a single follow-up loop that moves and consumes the spheres.
 */
using System.Collections;
using UnityEngine;

namespace SelvaNex
{
    // Colapso Galáctico: uma galáxia que puxa e fere; a área levita, para e, ao cair, o mundo pisca.
    public class DimensionalOrb : Weapon
    {
        /// <summary>
        /// Fixed palette. Portal is the purple secondary hue used beside FxColor. StarGold and
        /// StarCyan take turns with white on the supreme's falling stars, and Rock colours the
        /// boulder telegraphs and boulder hits.
        /// </summary>
        private static readonly Color Portal = new Color(0.62f, 0.40f, 1f);
        private static readonly Color StarGold = new Color(1f, 0.92f, 0.6f);
        private static readonly Color StarCyan = new Color(0.55f, 0.9f, 1f);
        private static readonly Color Rock = new Color(1f, 0.55f, 0.2f);

        /// <summary>
        /// CometR is the comet's blast and field radius and is also reported by OwnArea. CometFall
        /// is the number of seconds CometImpact waits before it deals damage, and Skill1's
        /// falling-spell effect lasts the same time.
        /// </summary>
        private const float CometR = 4.6f, CometFall = 0.85f, CometField = 5f;

        public override string Name => "Orbe Dimensional";
        public override string Description => "Zênite: portais e gravidade. Meteoro que cai do céu, ergue e esmaga os inimigos e um buraco negro.";
        public override Color FxColor => new Color(0.42f, 0.86f, 1f);
        public override string[] AbilityNames => new[] { "Esfera Dimensional", "Queda do Cometa", "Ascensão Gravitacional", "Singularidade" };
        public override float[] CooldownMax => new[] { 6f, 9f };
        public override float MoveSpeed => 6.8f;
        public override float MaxHp => 205f;
        public override float PreferredRange => 7.5f;
        public override bool StancePose(bool combat, float t, out Vector3 armR, out Vector3 armL, out Vector3 torso) => CasterStance(combat, t, out armR, out armL, out torso);
        /// <summary>
        /// Index 0 gets the comet text and every other index gets the gravity-lift text.
        /// </summary>
        protected override string OwnDesc(int i) => i == 0
            ? "Abre um portal no céu: um cometa de verdade cai na área mirada e explode, e a cratera vira um campo de energia que eletrocuta quem ficar dentro por 5 s."
            : "Um redemoinho de gravidade ergue no ar os inimigos da área, segura por 2 s (sem poder agir) e esmaga eles no chão.";
        public override string UltDesc => "Abre uma singularidade: um buraco negro que puxa todos os inimigos em volta, causa dano contínuo e explode no fim.";

        // ---- orbe ----
        private Transform orb;
        /// <summary>
        /// Static cache, so every instance shares one sphere mesh. The mesh is taken from a
        /// temporary primitive the first time it is needed.
        /// </summary>
        private static Mesh sphereMesh;
        private static Mesh Sphere()
        {
            // Later calls return the cached mesh without creating another primitive.
            if (sphereMesh != null) return sphereMesh;
            var go = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            // Only the GameObject is destroyed. The sharedMesh of a built-in primitive is an
            // engine asset, so the cached reference stays usable.
            sphereMesh = go.GetComponent<MeshFilter>().sharedMesh; Destroy(go); return sphereMesh;
        }
        /// <summary>
        /// Builds one unlit-looking ball with no shadows under `parent`.
        /// </summary>
        private static Transform Ball(Transform parent, string name, float size, Material m)
        {
            // SetParent with worldPositionStays false places the ball at the parent's origin,
            // scaled uniformly by `size` in local space.
            var go = new GameObject(name); go.transform.SetParent(parent, false); go.transform.localScale = Vector3.one * size;
            go.AddComponent<MeshFilter>().sharedMesh = Sphere();
            var r = go.AddComponent<MeshRenderer>(); r.sharedMaterial = m; r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off; r.receiveShadows = false;
            return go.transform;
        }

        /// <summary>
        /// Stacks transparent layers by render queue: spiral 3000, shell 3001, glow 3002, rings
        /// 3003. That fixes their draw order no matter where the camera is.
        /// </summary>
        public override void BuildModel(Transform socket, bool golden)
        {
            this.golden = golden;
            // Golden models swap the base colour for Gold, and every derived colour below follows
            // it.
            Color c = golden ? Gold : FxColor;
            // With the default FxColor (0.42, 0.86, 1), this 55% blend toward white gives about
            // (0.74, 0.94, 1).
            Color white = Color.Lerp(c, Color.white, 0.55f);
            orb = VoxelFactory.Pivot(socket, new Vector3(0f, 0.12f, 0.32f), "Orbe");
            // The shell colour is lifted 25% toward white at alpha 0.6. With FxColor this gives
            // about (0.565, 0.895, 1, 0.6).
            var sphMat = new Material(Shader.Find("Sprites/Default")) { color = new Color(Mathf.Lerp(c.r, 1f, 0.25f), Mathf.Lerp(c.g, 1f, 0.25f), Mathf.Lerp(c.b, 1f, 0.25f), 0.6f), renderQueue = 3001 };
            Ball(orb, "Casca", 0.30f, sphMat);
            var core = Ball(orb, "Nucleo", 0.17f, VoxelFactory.Unlit(white));
            // Child of the core, so its size is 0.62 of the core's 0.17, about 0.105 relative to
            // the orb.
            Ball(core, "Centro", 0.62f, VoxelFactory.Unlit(Color.white));
            core.gameObject.AddComponent<OrbPulse>();
            // The glow alpha works out to 0.45, and FaceCamera keeps the quad turned toward the
            // view.
            RaidPortalFx.MakeQuad(orb, "Brilho", RaidPortalFx.SoftTexture, new Color(c.r, c.g, c.b, 0.6f * 0.75f), 0.6f, true, 3002).gameObject.AddComponent<FaceCamera>();
            RaidPortalFx.MakeQuad(orb, "Redemoinho", RaidPortalFx.SpiralTexture, new Color(Portal.r, Portal.g, Portal.b, 0.35f), 0.62f, false, 3000).gameObject.AddComponent<FaceCamera>().spin = 140f;
            int grade = ModelGrade;                               // 0 → 1 aro, 1 → 2 aros, 2+ → 3 aros
            int rings = grade <= 0 ? 1 : grade == 1 ? 2 : 3;
            // Per-ring tilt, spin and size tables. `rings` is at most 3, so index i never runs
            // past these three entries.
            Vector3[] tilt = { new Vector3(72f, 0f, 0f), new Vector3(-18f, 60f, 0f), new Vector3(30f, -55f, 40f) };
            Vector3[] spin = { new Vector3(0f, 0f, 160f), new Vector3(0f, 0f, -120f), new Vector3(0f, 0f, 95f) };
            float[] size = { 0.58f, 0.68f, 0.5f };
            // lascas girando ao redor do núcleo
            if (grade >= 3)
            {
                // The chip ring only exists at grade 3 and above, on its own tilted pivot.
                Transform chips = VoxelFactory.Pivot(orb, Vector3.zero, "Lascas");
                chips.localRotation = Quaternion.Euler(18f, 0f, 12f);
                int cn = grade >= 4 ? 5 : 3;                       // mais lascas, na cor do núcleo
                Color cc = grade >= 4 ? white : c;
                for (int i = 0; i < cn; i++)
                {
                    // Chips are spaced evenly on a circle of radius 0.4. With cn = 3 they sit at
                    // 0°, 120° and 240°, alternating 0.03 above and below the plane.
                    float a2 = (float)i / cn * Mathf.PI * 2f;
                    var chip = VoxelFactory.Cube(chips, new Vector3(Mathf.Cos(a2) * 0.4f, (i % 2 == 0) ? 0.03f : -0.03f, Mathf.Sin(a2) * 0.4f), new Vector3(0.035f, 0.06f, 0.035f), cc, true, false, true, "v");
                    chip.transform.localRotation = Quaternion.Euler(0f, 45f, 0f);
                }
                // The Spinner turns the whole chip pivot, so all chips orbit together.
                var grins = chips.gameObject.AddComponent<Spinner>(); grins.speed = new Vector3(0f, 35f, 0f);
            }
            for (int i = 0; i < rings; i++)
            {
                var ringRoot = VoxelFactory.Pivot(orb, Vector3.zero, "Anel" + i);
                ringRoot.localRotation = Quaternion.Euler(tilt[i]);
                // Ring 0 uses Portal, ring 1 the whitened core colour and ring 2 the base colour.
                Color rc = i == 1 ? white : (i == 0 ? Portal : c);
                // Each ring colour is lifted 20% toward white at full alpha. Queue 3003 draws the
                // rings over the shell and glow.
                var ring = RaidPortalFx.MakeQuad(ringRoot, "Aro", RaidPortalFx.RimTexture, new Color(Mathf.Lerp(rc.r, 1f, 0.2f), Mathf.Lerp(rc.g, 1f, 0.2f), Mathf.Lerp(rc.b, 1f, 0.2f), 1f), size[i], true, 3003);
                // Turns the quad flat inside its tilted root. The quad's Z spinner then turns it
                // within its own plane, while the root's Y spinner below precesses the whole ring
                // at a different rate and direction for each ring.
                ring.localRotation = Quaternion.Euler(90f, 0f, 0f);
                ring.gameObject.AddComponent<Spinner>().speed = spin[i];
                var ringSpin = ringRoot.gameObject.AddComponent<Spinner>();
                ringSpin.speed = new Vector3(0f, i == 0 ? 40f : (i == 1 ? -55f : 30f), 0f);
            }
            OrbSparkle.Attach(orb, c);
        }

        /// <summary>
        /// Steps 0 and 1 fire a single fast bolt, and step 2 fires a three-bolt fan with a longer
        /// recovery.
        /// </summary>
        protected override IEnumerator Basic(int step)
        {
            Vector3 dir = LockAim();
            owner.actionMove = 0.6f;
            owner.Pose(new Vector3(-90f, -25f, 0f), new Vector3(-40f, 25f, -20f), new Vector3(0f, -25f, 0f), 40f);
            // Wind-up: the bolt spawns only after this pause, using the aim locked before it.
            yield return W(0.07f);
            // The muzzle is 1.2 above the caster and 0.8 along the aim.
            Vector3 p = Pos + Vector3.up * 1.2f + dir * 0.8f;
            if (step == 2) // leque
            {
                for (int i = -1; i <= 1; i++)
                {
                    // i = -1, 0, 1 turns the aim by -16°, 0° and +16° around Y. The centre bolt is
                    // Portal-coloured and the side bolts use FxColor.
                    Vector3 d = Quaternion.Euler(0f, i * 16f, 0f) * dir;
                    // The style is set again before every Spawn call, including each shot of the
                    // fan.
                    Projectile.NextStyle = ProjStyle.Orb;
                    Projectile.Spawn(owner, p, d * 20f, 0.34f, H(5.5f, 0.15f, 0f), 6f, i == 0 ? Portal : FxColor, 0.36f, 1.2f);
                }
                Fx.Ring(p, 0.2f, Portal, 16, 4f, 0f, 0.1f, 0.25f);
                Sfx.Play(Snd.Bolt, 0.9f, 0.75f);
            }
            else
            {
                Projectile.NextStyle = ProjStyle.Orb;
                Projectile.Spawn(owner, p, dir * 23f, 0.32f, H(6.5f, 0.12f, 0f), 5f, FxColor, 0.32f, 1.2f);
                // Pitch rises with the combo step: 1.2 on step 0 and 1.3 on step 1.
                Sfx.Play(Snd.Bolt, 0.75f, 1.2f + step * 0.1f);
            }
            Fx.Burst(p, FxColor, 6, 4f, 0.08f, 0.25f);
            owner.Pose(new Vector3(-80f, -15f, 0f), new Vector3(-35f, 25f, -20f), new Vector3(-6f, -20f, 0f), 40f);
            // The fan holds the pose for 0.32 s and single shots for 0.2 s.
            yield return W(step == 2 ? 0.32f : 0.2f);
        }

        /// <summary>
        /// Ignores CastTarget's bool result and returns only its point. TargetPoint(11) calls
        /// CastTarget(11, 11, 7.5), because the third argument is capped at PreferredRange.
        /// </summary>
        private Vector3 TargetPoint(float range)
        {
            CastTarget(range, range, Mathf.Min(range, PreferredRange), out var p);
            return p;
        }

        // Investida do cometa (cai na área mirada).
        protected override float OwnArea(int i) => CometR;
        /// <summary>
        /// Index 1 (the lift) reports 10 and everything else reports 12, matching the CastTarget
        /// ranges used by Skill2 and Skill1.
        /// </summary>
        protected override float OwnAreaRange(int i) => i == 1 ? 10f : 12f;
        public override float UltArea => 5.5f;
        /// <summary>
        /// Matches the 11 passed to TargetPoint in Ultimate.
        /// </summary>
        public override float UltAreaRange => 11f;

        /// <summary>Lança a conjuração: magia na mão, alvo no chão e pose de lançar.</summary>
        private void OrbCast(Vector3 dir, Vector3 point, float r, float dur, Color ground)
        {
            // Shared by Skill1 and Skill2. It sets the throwing pose, creates the hand rune at
            // CastFront(dir) and the ground marker of radius r lasting dur at the target, then
            // plays the cast sound.
            owner.Pose(new Vector3(-62f, 0f, 22f), new Vector3(-148f, -24f, -6f), new Vector3(-3f, 12f, 0f), 45f);
            Fx.Magic(0, CastFront(dir), dir, 0.9f, 0.8f, Portal);   // a magia nasce na mão do ninja (o orbe fica nas costas)
            Fx.Magic(1, point, dir, r, dur, ground);               // alvo no chão + a carga desce até o alvo
            Sfx.Play(Snd.Cast, 0.55f, 1f);
        }

        // 1 — cometa vindo do portal do céu; ao cair, crateras que eletrificam por 5 s.
        protected override IEnumerator Skill1()
        {
            // Aim is locked first so it can serve as a fallback direction.
            Vector3 dir = LockAim();
            owner.actionMove = 0.2f;
            Vector3 point;
            // When CastTarget returns true, dir is replaced by owner.facing as it stands after the
            // call, so the hand effect points the way the owner now faces.
            if (CastTarget(12f, 12f, PreferredRange, out point)) dir = owner.facing;
            // The marker radius scales with skillArea, but CometImpact's damage uses the constant
            // CometR.
            float r = CometR * owner.skillArea;
            OrbCast(dir, point, r, 1.45f, FxColor);
            Sfx.Play(Snd.UltCharge, 0.6f, 1.3f);
            // Short charge before the sky portal opens 18 units above the target.
            yield return W(0.22f);
            // o portal do céu abre e o cometa cai pelo buraco até o alvo
            Fx.Warp(point + Vector3.up * 18f, Portal);
            Fx.Spell(1, point, r, CometFall, FxColor);
            // The impact runs as a side coroutine, so this skill ends about 0.2 s later while the
            // comet is still falling and the field is still ticking.
            RunSide(CometImpact(point));
            owner.Pose(new Vector3(-110f, 0f, 0f), new Vector3(-50f, 20f, -20f), new Vector3(10f, 0f, 0f), 50f);
            yield return W(0.2f);
        }

        // Cometa cai onde olhou e queima um campo elétrico que dura 5 s.
        private IEnumerator CometImpact(Vector3 p)
        {
            // The wait matches the CometFall duration of the falling-spell effect started in
            // Skill1.
            yield return W(CometFall);
            if (owner == null) yield break;
            // Main blast of 34 damage over the unscaled CometR.
            Combat.Radial(owner, p, CometR, H(34f, 0.6f, 6f, true), 14f);
            Sfx.Play(Snd.Explosion, 1f, 0.75f);
            Sfx.Play(Snd.UltBoom, 0.6f, 0.9f);
            // campo de energia do impacto — 5 s
            Fx.Spell(4, p, CometR * owner.skillArea, 5f, FxColor);
            Sfx.Play(Snd.Zap, 0.7f, 0.8f);
            HitInfo tick = H(4.5f, 0.12f, 0f);
            // Ten ticks with a 0.5 s wait before each cover the 5 s field, for 4.5 damage per
            // tick. The loop stops early if the owner is gone.
            int ticks = Mathf.RoundToInt(10f);
            for (int i = 0; i < ticks && owner != null; i++)
            {
                yield return W(0.5f);
                Combat.Radial(owner, p, CometR, tick, 0f);
                // A zap sounds on ticks 0, 2, 4, 6 and 8, five in total.
                if (i % 2 == 0) Sfx.Play(Snd.Zap, 0.35f, Random.Range(0.9f, 1.2f));
            }
        }

        // 2 — vórtex de gravidade: ergue os inimigos, segura e esmaga.
        protected override IEnumerator Skill2()
        {
            Vector3 dir = LockAim();
            owner.actionMove = 0f;                                  // finca o pé e abre o portal de gravidade
            Vector3 point;
            // Same target and facing rule as Skill1, with a range of 10.
            if (CastTarget(10f, 10f, PreferredRange, out point)) dir = owner.facing;
            // The marker uses the comet radius and lasts only 0.5 s, since the lift starts 0.12 s
            // later.
            OrbCast(dir, point, CometR * owner.skillArea, 0.5f, Portal);
            yield return W(0.12f);
            owner.Pose(new Vector3(-175f, -10f, 0f), new Vector3(-175f, 10f, 0f), new Vector3(-14f, 0f, 0f), 40f);
            // Lifting, holding and slamming are handed to GravityLift.Spawn with a 20-damage hit.
            // Supreme calls a longer overload of the same method.
            GravityLift.Spawn(owner, point, Portal, H(20f, 0.4f, 0f, true));
            Sfx.Play(Snd.Vortex, 0.8f, 1.2f);
            yield return W(0.3f);
        }

        // 3 — singularidade: um buraco negro que puxa e fere na área mirada.
        protected override IEnumerator Ultimate()
        {
            // The caster stands still while the black hole is placed at most 11 away.
            owner.actionMove = 0f;
            Vector3 point = TargetPoint(11f);
            owner.Pose(new Vector3(-175f, 30f, 0f), new Vector3(-175f, -30f, 0f), new Vector3(-20f, 0f, 0f), 40f);
            // The bolt from 2.2 above the caster to 1.2 above the target links them visually.
            Fx.Lightning(Pos + Vector3.up * 2.2f, point + Vector3.up * 1.2f, Portal, 0.08f, 6, 0.3f);
            // Pulling, damage and the final explosion belong to BlackHole.Spawn. This coroutine
            // only holds the pose for 0.45 s.
            BlackHole.Spawn(owner, point, Portal);
            yield return W(0.45f);
        }

        // ---------- kit por combo: portal, raios, esferas ----------
        protected override IEnumerator KitOverride(KitSkill k)
        {
            // Not an iterator, since it contains no yield, so it returns the chosen coroutine
            // object directly. It returns null for a null kit and for any name not matched exactly
            // below.
            if (k == null) return null;
            if (k.name == "Passo Dimensional") return OrbBlink(k);
            if (k.name == "Rajada de Raios") return LightningBarrage(k);
            if (k.name == "Esferas Orbitais") return OrbitalSpheres(k);
            return null;
        }

        // ponta do orbe (lançamento dos raios): parte da bola nas costas
        private Vector3 OrbTip(Vector3 dir) => orb != null && orb.gameObject.activeInHierarchy
            ? orb.position + dir * 0.25f
            : Pos + Vector3.up * 1.2f + dir * 0.8f;

        // ---- Passo Dimensional: rasga o espaço, puxa e explode ao redor ----
        private IEnumerator OrbBlink(KitSkill k)
        {
            // A kit with no colour falls back to FxColor.
            Color c = k.color ?? FxColor;
            Vector3 dir = LockAim();
            Vector3 from = Pos;
            Fx.Burst(from + Vector3.up, c, 24, 6f, 0.16f, 0.6f, -1f);
            Sfx.Play(Snd.Blink, 1f, 0.9f);
            // The blink distance is k.size along the locked aim, clamped to the arena.
            Vector3 dest = Combat.ClampToArena(from, from + dir * k.size);
            // When a ground-height function is available, the destination is snapped to the floor
            // height there.
            if (GameBounds.GroundAt != null) dest.y = GameBounds.GroundAt(dest.x, dest.z);
            // Max keeps a longer invulnerability already running instead of shortening it to 0.4.
            owner.invuln = Mathf.Max(owner.invuln, 0.4f);
            Fx.Afterimage(owner.model, c);
            // fenda dimensional: o buraco fecha na origem, outro abre no destino, raios ligam os dois
            Fx.Warp(from, Portal, false);
            Fx.Lightning(from + Vector3.up, dest + Vector3.up, c, 0.12f, 6, 0.2f);
            // After the teleport Pos is the destination, so the effects and the pulse below happen
            // there.
            owner.Teleport(dest);
            yield return W(0.06f);
            Fx.Warp(Pos, Portal);
            Fx.Shockwave(Pos, 3f, c, 0.6f);
            Sfx.Play(Snd.Vortex, 0.8f, 1.35f);
            // The pulse runs as a side coroutine while the blink itself ends 0.15 s later.
            RunSide(GravityPulse(Pos, k));                      // gravidade ao redor do destino
            yield return W(0.15f);
        }
        private IEnumerator GravityPulse(Vector3 p, KitSkill k)
        {
            // The pull radius is 6 scaled by skillArea, and the final blast reaches 0.75 of it.
            float R = 6f * owner.skillArea;                     // alcance do redemoinho
            float dur = 0.9f;
            // `t` is the elapsed pull time and `fx` counts down to the next batch of particles.
            float t = 0, fx = 0;
            Fx.Magic(1, p, Vector3.forward, R * 0.9f, dur + 0.2f, Portal); // onda de magia roxa
            Fx.Ring(p, R, Portal, 36, -R * 1.6f, 0.2f, 0.16f, 0.6f);
            // puxa todos para o centro, girando
            while (t < dur && owner != null)
            {
                float dt = Time.deltaTime; t += dt; fx -= dt;
                // The enemy set is copied into a new list every frame before it is iterated.
                var enemies = new System.Collections.Generic.List<Fighter>(Combat.Enemies(owner));
                for (int i = 0; i < enemies.Count; i++)
                {
                    Fighter f = enemies[i];
                    // Remote players and bosses are never pulled.
                    if (f == null || !f.IsAlive || f.remotePlayer || f.isBoss) continue;
                    Vector3 to = Combat.Flat(p - f.transform.position);
                    float d = to.magnitude;
                    // Targets count up to R plus their body radius. Those within 0.6 of the centre
                    // are skipped, which also keeps the division by d below away from zero.
                    if (d > R + f.bodyRadius || d < 0.6f) continue;
                    Vector3 toward = to / d;
                    // The inward pull runs from 13 at the centre to 6 at R, plus a tangential 4
                    // that swirls targets around. With R = 6 and d = 3 the inward pull is 9.5.
                    // Lerp clamps, so targets past R get 6.
                    f.AddPull(toward * Mathf.Lerp(13f, 6f, d / R) + Vector3.Cross(Vector3.up, toward) * 4f);
                }
                if (fx <= 0f)
                {
                    // Three motes every 0.05 s, placed between 0.6R and R, each moving toward a
                    // point 0.8 above the centre with a tangential push.
                    fx = 0.05f;
                    using (NetSync.Local())
                        for (int i = 0; i < 3; i++)
                        {
                            float a2 = Random.value * Mathf.PI * 2f, r2 = R * Random.Range(0.6f, 1f);
                            Vector3 part = p + new Vector3(Mathf.Cos(a2) * r2, Random.Range(0.2f, 1.4f), Mathf.Sin(a2) * r2);
                            Vector3 tan = new Vector3(-Mathf.Sin(a2), 0f, Mathf.Cos(a2));
                            Fx.Mote(part, (p + Vector3.up * 0.8f - part) * 2.2f + tan * 3f, Color.white, Portal, 0.09f, 0.4f, 0f);
                        }
                }
                yield return null;
            }
            // Without an owner the final blast is skipped.
            if (owner == null) yield break;
            // explosão no fim do puxão
            Combat.Radial(owner, p, R * 0.75f, H(k.dmg * 1.6f, 0.45f, 3f, true), -3f);
            Fx.Burst(p + Vector3.up, Portal, 18, 7f, 0.12f, 0.45f, -2f, 0.8f, Color.white);
            Fx.Shockwave(p, R * 0.8f, Portal, 0.9f);
            Fx.Impact(p, Vector3.up, FxColor, 0.8f);
            Sfx.Play(Snd.Explosion, 0.6f, 1.25f);
            Fx.Shake(0.25f, 0.12f);
        }

        // ---- Rajada de Raios: vários raios, o último o maior ----
        private IEnumerator LightningBarrage(KitSkill k)
        {
            // A kit with no colour uses a fixed pale blue.
            Color c = k.color ?? new Color(0.55f, 0.85f, 1f);
            Vector3 dir = LockAim();
            owner.actionMove = 0.35f;
            owner.Pose(new Vector3(-95f, -10f, 0f), new Vector3(-60f, 30f, -20f), new Vector3(0f, -20f, 0f), 50f);
            // conjuração: runa de magia nas mãos + arcos e zumbido durante a carga
            Fx.Magic(0, CastFront(dir), dir, 0.9f, 0.9f, c);
            // Five short random arcs within 0.9 of the orb tip make up the charge flash.
            Vector3 hand0 = OrbTip(dir);
            for (int i = 0; i < 5; i++) Fx.Lightning(hand0, hand0 + Random.onUnitSphere * 0.9f, Color.white, 0.04f, 3, 0.1f);
            Sfx.Play(Snd.Zap, 0.8f, 1.4f);
            yield return W(0.12f);
            // Loops n + 1 times, the last being the large bolt. k.count 3 gives n = 4, so five
            // bolts fire.
            int n = Mathf.Max(4, k.count);                        // raios encadeados: vários, e o último o maior
            float len = k.size;                                   // base disparada do orbe até a frente
            for (int i = 0; i <= n; i++)
            {
                bool last = i == n;
                // Aim is read again for every bolt so the player can steer. When the flat aim is
                // shorter than 0.1, the locked direction is used.
                Vector3 dirNow = Combat.Flat(Aim).sqrMagnitude > 0.01f ? Combat.Flat(Aim).normalized : dir;
                Vector3 aim = dirNow;
                // Ordinary bolts waver by up to ±8°, and the last one fires straight.
                Vector3 aim2 = last ? aim : Quaternion.Euler(0f, Random.Range(-8f, 8f), 0f) * aim;
                owner.facing = aim2;
                Vector3 tip = OrbTip(aim2);
                // The bolt is drawn from the orb tip, k.size long.
                Vector3 far = tip + aim2 * len;
                // raio longo e largo, com núcleo branco
                Fx.Lightning(tip, far, c, last ? 0.32f : 0.16f, 14, last ? 0.28f : 0.16f);
                Fx.Lightning(tip, far, Color.white, last ? 0.12f : 0.06f, 14, last ? 0.2f : 0.11f);
                for (int j = 0; j < (last ? 4 : 2); j++)          // ramificações saindo do meio do raio
                {
                    Vector3 fk = Vector3.Lerp(tip, far, Random.Range(0.25f, 0.8f));
                    Vector3 off = Vector3.Cross(Vector3.up, aim2) * Random.Range(-2.2f, 2.2f);
                    Fx.Lightning(fk, fk + off + aim2 * Random.Range(1f, 3f) + Vector3.up * Random.Range(-0.6f, 0.6f), c, 0.05f, 5, 0.12f);
                }
                Fx.Sparks(far, -aim2, Color.white, last ? 14 : 6, 12f, 0.7f, 0.2f);
                Fx.Impact(far, aim2, c, last ? 1.1f : 0.5f);
                using (NetSync.Local()) { Fx.GlowAt(tip, c, 7f, 2f, 0.1f); Fx.GlowAt(far, c, 6f, 1.6f, 0.12f); }
                // The hit line starts at Pos rather than the tip. It is 2.6 wide with 2.6 times
                // kit damage on the last bolt, and 1.8 wide with plain kit damage otherwise.
                // Hit-stop plays only when the call returns more than zero.
                if (Combat.Line(owner, Pos, aim2, len, last ? 2.6f : 1.8f, last ? H(k.dmg * 2.6f, 0.5f, 2f, true) : H(k.dmg, 0.18f, 0f), last ? 9f : 2.5f) > 0) Fx.HitStop(last ? 0.06f : 0.02f, 0.04f);
                // Recoil pushes the caster back along the bolt: 5 on the last bolt, 1.6 on the
                // others.
                owner.Dash(-aim2 * (last ? 5f : 1.6f), 0.05f);
                // o último raio: onda e trovão; os outros: estalos e trovões baixos
                if (last) { Fx.Shockwave(far, 3f, c, 0.9f); Sfx.Play(Snd.Thunder, 0.9f, 1.15f); Fx.Shake(0.35f, 0.15f); }
                else { Sfx.Play(i % 2 == 0 ? Snd.LightningHit : Snd.Zap, 0.6f, 1.3f + Random.value * 0.25f); if (i % 3 == 0) Sfx.Play(Snd.Thunder, 0.3f, 1.6f + Random.value * 0.2f); }
                // Odd steps shift the arm and torso slightly so repeated bolts visibly flicker the
                // pose.
                owner.Pose(new Vector3(-95f + (i % 2) * 8f, -10f, 0f), new Vector3(-60f, 30f, -20f), new Vector3(0f, -20f + (i % 2) * 6f, 0f), 90f);
                // Ordinary bolts are 0.065 s apart. The second-to-last waits 0.14 s before the
                // finisher, which holds for 0.2 s.
                yield return W(last ? 0.2f : (i == n - 1 ? 0.14f : 0.065f));
            }
        }

        // ---- Esferas Orbitais: esferas que orbitam e explodem ao tocar os inimigos ----
        private sealed class OrbSphere { public Transform t; public bool alive; }
        /// <summary>
        /// Shared between OrbitalSpheres, which adds spheres, and SpheresLoop, which moves,
        /// consumes and finally clears them.
        /// </summary>
        private readonly System.Collections.Generic.List<OrbSphere> spheres = new System.Collections.Generic.List<OrbSphere>();
        /// <summary>
        /// sphereRoot holds the sphere objects. spheresRunning ensures only one loop runs.
        /// sphereKit is the latest cast's kit, read by the loop every frame for its radius and
        /// damage.
        /// </summary>
        private Transform sphereRoot; private bool spheresRunning; private KitSkill sphereKit;

        private IEnumerator OrbitalSpheres(KitSkill k)
        {
            Color c = k.color ?? FxColor;
            // Recasting while spheres fly updates the running loop's size and damage.
            sphereKit = k;
            owner.actionMove = 0.5f;
            owner.Pose(new Vector3(-150f, -20f, 0f), new Vector3(-60f, 30f, -20f), new Vector3(-8f, 0f, 0f), 50f);
            Fx.Magic(1, Pos, owner.facing, 2.6f, 0.6f, c);           // onda de magia ao redor do ninja
            Fx.Ring(Pos + Vector3.up, 0.3f, c, 30, 7f, 0f, 0.14f, 0.35f);
            Sfx.Play(Snd.Rune, 0.7f, 1.3f);
            Sfx.Play(Snd.Vortex, 0.5f, 1.6f);
            // At least one sphere is targeted even if k.count is 0 or negative.
            int target = Mathf.Max(1, k.count);
            int alive = 0;
            foreach (OrbSphere s in spheres) if (s.alive) alive++;
            using (NetSync.Local())
            {
                // The root is created once and never parented. The loop sets each sphere's world
                // position every frame, so where the root stands does not matter afterwards.
                if (sphereRoot == null) { sphereRoot = new GameObject("EsferasOrbitais").transform; sphereRoot.position = Pos; }
                // Tops up from the live count. A target of 4 with 1 sphere alive adds 3.
                for (int i = alive; i < target; i++)
                {
                    var go = new GameObject("Esfera").transform; go.SetParent(sphereRoot, false);
                    Ball(go, "Nucleo", 0.26f, VoxelFactory.Unlit(Color.Lerp(c, Color.white, 0.45f)));
                    Ball(go, "Centro", 0.13f, VoxelFactory.Unlit(Color.white));
                    RaidPortalFx.MakeQuad(go, "Brilho", RaidPortalFx.SoftTexture, new Color(c.r, c.g, c.b, 0.55f), 0.75f, true, 3002).gameObject.AddComponent<FaceCamera>();
                    spheres.Add(new OrbSphere { t = go, alive = true });
                }
            }
            // Consumed entries are dropped here. Their objects were already destroyed by the loop.
            spheres.RemoveAll(s => !s.alive);
            // Only the first cast starts the loop. Later casts just add spheres to the shared
            // list.
            if (!spheresRunning) RunSide(SpheresLoop(c));
            yield return W(0.25f);
        }

        private IEnumerator SpheresLoop(Color c)
        {
            // Set before the first yield so a cast in the same frame does not start a second loop.
            spheresRunning = true;
            float t = 0f, net = 0f;
            var lastHit = new System.Collections.Generic.Dictionary<Fighter, float>();
            // Besides the key release, the loop ends on the owner's death or after 40 s.
            while (owner != null && owner.IsAlive && Held && t < 40f)   // só quando soltar a tecla somem
            {
                float dt = Time.deltaTime;
                t += dt; net -= dt;
                // `total` counts dead entries too, so survivors keep their angle slots until
                // RemoveAll runs on the next cast.
                int total = spheres.Count;
                int alive = 0;
                Vector3 center = Pos + Vector3.up * 1.1f;
                // The orbit radius is the kit size, or 2.3 without a kit, scaled by skillArea.
                float ringR = (sphereKit != null ? sphereKit.size : 2.3f) * owner.skillArea;  // corpo ao redor (orbita bem perto)
                for (int i = 0; i < total; i++)
                {
                    OrbSphere s = spheres[i];
                    if (!s.alive || s.t == null) continue;
                    alive++;
                    // The orbit turns 170° per second with equal spacing. With total = 3 the
                    // offsets are 0°, 120° and 240°.
                    float a = t * 170f + i * 360f / Mathf.Max(1, total);
                    // Each sphere bobs ±0.25 vertically, with a phase offset by its index.
                    Vector3 pos = center + new Vector3(Mathf.Cos(a * Mathf.Deg2Rad) * ringR, Mathf.Sin(t * 3f + i) * 0.25f, Mathf.Sin(a * Mathf.Deg2Rad) * ringR);
                    s.t.position = pos;
                    var enemies = new System.Collections.Generic.List<Fighter>(Combat.Enemies(owner));
                    for (int j = 0; j < enemies.Count; j++)
                    {
                        Fighter f = enemies[j];
                        if (f == null || !f.IsAlive) continue;
                        Vector3 fp = f.transform.position;
                        // Vertical test: the enemy's body is taken as 1 above its position, and it
                        // must be within 2.2 of the sphere's height.
                        if (Mathf.Abs(fp.y + 1f - pos.y) > 2.2f) continue;
                        // Horizontal contact needs the flat distance to be within bodyRadius plus
                        // 0.45.
                        if (Combat.Flat(fp - pos).magnitude > f.bodyRadius + 0.45f) continue;
                        // A 0.15 s cooldown per enemy, shared by all spheres, stops two spheres
                        // from striking the same target back to back.
                        if (lastHit.TryGetValue(f, out var lh) && (t - lh) < 0.15f) continue;
                        lastHit[f] = t;
                        // Knockback pushes the target away from the orbit centre with strength 3.
                        Vector3 knock = Combat.Flat(fp - center).normalized * 3f;
                        HitOne(f, H(sphereKit != null ? sphereKit.dmg : 9f, 0.2f, 0.5f), knock);
                        Fx.Burst(pos, c, 10, 5f, 0.08f, 0.3f, 0f, 0.5f, Color.white);
                        Fx.Impact(pos, knock, c, 0.5f);
                        Sfx.Play(Snd.Zap, 0.55f, 1.4f + Random.value * 0.2f);
                        // A sphere is consumed by its first hit, and the break stops it from
                        // checking further enemies.
                        s.alive = false; if (s.t != null) Destroy(s.t.gameObject);
                        break;
                    }
                }
                // `alive` was counted before this frame's hits, so after the last sphere pops the
                // loop ends on the next frame.
                if (alive == 0) break;        // nenhuma esfera ficou no ar — solta e remove tudo
                // Every 0.25 s a ring is drawn near floor level at the orbit radius, with the live
                // sphere count as its count argument.
                if (net <= 0f) { net = 0.25f; Fx.Ring(center - Vector3.up * 1.05f, ringR, c, alive, 0f, 1.05f, 0.12f, 0.27f); }
                yield return null;
            }
            // Cleanup destroys whatever remains, empties the list, removes the root and clears the
            // flag, so the next cast starts a new loop.
            foreach (OrbSphere s in spheres) if (s.t != null) Destroy(s.t.gameObject);
            spheres.Clear();
            if (sphereRoot != null) Destroy(sphereRoot.gameObject);
            sphereRoot = null; spheresRunning = false;
        }

        // ---------- Colapso Galáctico: galáxia puxa → área levita → cai → mundo pisca ----------
        public override string SupremeName => "Colapso Galáctico";
        public override string SupremeDesc => "Uma galáxia de buraco negro se forma na área mirada, puxando todos para dentro e causando dano. Depois, na mesma área, chovem asteroides e estrelas cadentes que deixam o campo elétrico e, por fim, a área inteira levita e é jogada com tudo no chão.";
        /// <summary>
        /// The label below shows for SupremeDuration - 1, which is 10 s.
        /// </summary>
        public override float SupremeCdMax => 100f;
        public override float SupremeDuration => 11f;
        /// <summary>
        /// VoidR is the damage and field radius. The phases last VoidGalaxy 3.6 s, VoidRain 3.4 s,
        /// then 0.4 s and a VoidHold lift of 1.5 s. With the 0.4 s and 0.5 s tails the whole
        /// sequence runs about 9.8 s.
        /// </summary>
        private const float VoidR = 9f, VoidGalaxy = 3.6f, VoidRain = 3.4f, VoidHold = 1.5f;
        protected override IEnumerator Supreme()
        {
            // Super armor covers only the 0.45 s cast. Invulnerability is raised to at least 0.8.
            owner.superArmor = true; owner.invuln = Mathf.Max(owner.invuln, 0.8f); owner.actionMove = 0f;
            Vector3 dir = LockAim(), point;
            // Targets up to 18 away. When CastTarget returns true, aim follows owner.facing as in
            // the other skills.
            if (CastTarget(18f, 16f, 9f, out point)) dir = owner.facing;
            // Paired with EndSupremeState at the end of VoidCollapse. That call is reached only if
            // the owner stays non-null through every phase.
            BeginSupremeState(SupremeDuration);
            owner.Pose(new Vector3(-175f, 30f, 0f), new Vector3(-175f, -30f, 0f), new Vector3(-20f, 0f, 0f), 40f);
            Fx.Magic(0, CastFront(dir), dir, 1.4f, 1.2f, Portal);
            Fx.Magic(1, point, dir, 9f, 4.2f, Portal);
            Fx.Lightning(Pos + Vector3.up * 2.2f, point + Vector3.up * 2.4f, Portal, 0.1f, 8, 0.4f);
            Sfx.Play(Snd.UltCharge, 1f, 0.8f, 0f);
            Fx.Banner("COLAPSO GALÁCTICO", "A GALÁXIA  •  A CHUVA DE ESTRELAS  •  A QUEDA", Portal, 2f);
            owner.ShowEffect("Colapso Galáctico", "galáxia que puxa e fere  •  chuva de asteroides e estrelas  •  a área levita e cai", Portal, SupremeDuration - 1f, false);
            // The phases run as a side coroutine, so super armor is cleared after 0.45 s while the
            // collapse goes on.
            RunSide(VoidCollapse(point));
            yield return W(0.45f);
            owner.superArmor = false;
        }

        private IEnumerator VoidCollapse(Vector3 point)
        {
            // Every hit in the sequence is multiplied by pw.
            float pw = SupPower;                                    // tuning global da arte da skill
            // 1 — a galáxia surge (portal), gira e puxa
            Fx.Spell(7, point, VoidR, VoidGalaxy, Portal);          // onda de magia da chegada da galáxia
            Sfx.Play(Snd.Vortex, 1f, 0.7f, 0f);
            Sfx.Play(Snd.DarkMagic, 0.8f, 0.8f, 0f);
            Fx.Shake(0.5f, 0.4f);
            // `tick` starts at 0, so the first damage pulse lands on the first frame.
            float gt = 0f, tick = 0f;
            var hitTick = new System.Collections.Generic.HashSet<Fighter>();
            while (gt < VoidGalaxy && owner != null)
            {
                gt += Time.deltaTime; tick -= Time.deltaTime;
                // puxa quem estiver a até 11 m: ~12 perto do centro, ~5 no limite, girando um pouco
                var enemies = new System.Collections.Generic.List<Fighter>(Combat.Enemies(owner));
                for (int i = 0; i < enemies.Count; i++)
                {
                    Fighter f = enemies[i];
                    if (f == null || !f.IsAlive || f.remotePlayer || f.isBoss) continue;
                    Vector3 to = Combat.Flat(point - f.transform.position);
                    float d = to.magnitude;
                    // The pull reaches 11, beyond the 9 damage radius, so enemies in the outer
                    // band are dragged in without being hurt. At d = 5.5 the inward pull is
                    // Lerp(12, 5, 0.5) = 8.5.
                    if (d > 11f || d < 0.5f) continue;
                    Vector3 dm = to / d;
                    f.AddPull(dm * Mathf.Lerp(12f, 5f, d / 11f) + Vector3.Cross(Vector3.up, dm) * 3f);
                }
                // 2 — enquanto puxa, também dá dano
                if (tick <= 0f)
                {
                    // A pulse every 0.25 s, about 15 over the 3.6 s phase, each dealing 3.5·pw.
                    // The set is cleared before each pulse.
                    tick = 0.25f; hitTick.Clear();
                    Combat.Radial(owner, point, VoidR, Combat.Hit(3.5f * pw, 0.12f, Portal), 0f, hitTick);
                    if (Random.value < 0.5f) Sfx.Play(Snd.Vortex, 0.35f, Random.Range(1.1f, 1.4f));
                }
                yield return null;
            }
            if (owner == null) yield break;
            // 3 — o buraco negro colapsa: pilar de matéria, anel e onda de choque
            Fx.Pillar(point, Portal, 18f, 2.6f, 0.6f);
            Fx.Ring(point, VoidR, Portal, 70, -16f, 0.3f, 0.35f, 0.6f);
            Fx.Shockwave(point, VoidR * 0.6f, Portal, 1.6f);
            Fx.Shake(0.9f, 0.4f);
            Sfx.Play(Snd.UltBoom, 0.9f, 0.8f, 0f);
            // The collapse blast reaches only 4.5, about half of VoidR, and deals 22·pw.
            Combat.Radial(owner, point, 4.5f, Combat.Hit(22f * pw, 0.5f, Portal, 3f, true, true), 4f);
            // implosão da matéria sugada e o campo elétrico na área
            Fx.Spell(8, point, VoidR, 3.8f, StarCyan);
            Fx.Spell(4, point, VoidR, 5f, FxColor);
            Sfx.Play(Snd.Zap, 0.8f, 0.8f, 0f);
            // 4 — chuva de asteroides e estrelas cadentes; o campo elétrico permanece
            gt = 0f; float star = 0f, rock = 0.3f, field = 0.5f; int shoot = 0;
            var hitField = new System.Collections.Generic.HashSet<Fighter>();
            while (gt < VoidRain && owner != null)
            {
                float dt = Time.deltaTime; gt += dt; star -= dt; rock -= dt; field -= dt;
                if (star <= 0f)
                {
                    // About one star every 0.11 s, roughly 31 over the phase, landing within
                    // 0.92·VoidR of the centre.
                    star = 0.11f;
                    shoot++;
                    Vector2 o = Random.insideUnitCircle * VoidR * 0.92f;
                    Vector3 top = point + new Vector3(o.x, 0f, o.y);
                    top.y = Weapon.SupGround(top);                  // a estrela cai na altura real do chão
                    // Stars start 22 above and up to 7 sideways in each axis, so their paths run
                    // about 22 to 24 long.
                    Vector3 from = top + new Vector3(Random.Range(-7f, 7f), 22f, Random.Range(-7f, 7f));
                    Vector3 delta = top - from;
                    float dist = delta.magnitude;
                    // Since shoot is already incremented, the colours cycle cyan, white, gold,
                    // starting with the first star.
                    Color col = shoot % 3 == 0 ? StarGold : (shoot % 3 == 1 ? StarCyan : Color.white);
                    Fx.Shot(0, from, delta / dist, dist, col, 0.9f, 0.4f);      // estrela cadente
                    // The impact delay is path length over 72, so a 24-long path hits after about
                    // 0.33 s, when the drawn shot arrives.
                    RunSide(StarHit(top, col, dist / 72f, pw));     // chega no ponto a 72 u/s
                }
                if (rock <= 0f)
                {
                    // Boulders fall at about 0.3, 1.1, 1.9 and 2.7 s, within 0.7·VoidR of the
                    // centre.
                    rock = 0.8f;
                    Vector2 o = Random.insideUnitCircle * VoidR * 0.7f;
                    Vector3 spot = point + new Vector3(o.x, 0f, o.y);
                    spot.y = Weapon.SupGround(spot);                  // pedregulho cai no chão da área (não numa borda passarela)
                    // The 0.7 s telegraph matches the delay given to RockHit.
                    Fx.Spell(1, spot, 2.8f, 0.7f, Rock);            // telegrafia o pedregulho
                    RunSide(RockHit(spot, 0.7f, pw));
                }
                if (field <= 0f)                                    // o campo elétrico: eletriza a área a cada 0,5 s
                {
                    field = 0.5f;
                    hitField.Clear();
                    Combat.Radial(owner, point, VoidR, Combat.Hit(2.5f * pw, 0.1f, FxColor), 0f, hitField);
                    // The slow lasts 0.7 s, longer than the 0.5 s pulse interval, so it stays in
                    // force for the whole phase.
                    DebuffEnemies(point, VoidR, Fighter.BuffStat.Move, -0.35f, 0.7f);   // fraqueza da área galáctica: lenta nos inimigos
                }
                yield return null;
            }
            if (owner == null) yield break;
            // 5 — pausa curta e a área inteira levita
            yield return W(0.4f);
            Sfx.Play(Snd.Vortex, 1f, 1.2f, 0f);
            Sfx.Play(Snd.UltCharge, 0.8f, 0.7f, 0f);
            // The lift covers the full VoidR, holds for VoidHold and deals 40·pw on the slam.
            GravityLift.Spawn(owner, point, Portal, Combat.Hit(40f * pw, 0.7f, Portal, 0f, true, true), VoidR, VoidHold, 4.2f);
            // Waits through the hold plus 0.4 s, so the shake and flash below line up with the
            // fall.
            yield return W(VoidHold + 0.4f);          // área parada no ar ~1.9 s
            if (owner == null) yield break;
            // 6 — ELA CAI NA HORA: o mundo pisca, balança e a terra explode
            Fx.HitStop(0.06f, 0.04f);                  // pisca o mundo
            Fx.Shake(1.4f, 0.6f);
            Fx.Flash(Portal, 0.5f);
            Sfx.Play(Snd.UltBoom, 1f, 0.7f, 0f);
            Sfx.Play(Snd.Explosion, 1f, 0.6f, 0f);
            Fx.Shockwave(point, VoidR * 1.4f, Portal, 2.4f);
            Fx.Shockwave(point, VoidR * 0.8f, FxColor, 1.6f);
            Fx.Ground(point, VoidR, Portal, 3.5f);
            Fx.Crater(point, 4.5f, Portal, 4f);                    // cratera no chão
            Fx.Burst(point + Vector3.up, new Color(0.55f, 0.5f, 0.6f), 40, 14f, 0.3f, 1.2f, 22f, 1.6f);
            // brilho central subindo depois da explosão
            Fx.Burst(point + Vector3.up * VoidHold, Color.white, 30, 14f, 0.16f, 0.8f, 2f, 1f, Portal);
            Fx.GlowAt(point + Vector3.up * 2f, Portal, 26f, 5f, 1f);
            // The ripple plays only when an ArenaBuilder instance exists.
            ArenaBuilder.I?.Ripple(point, 13f, 1.2f);
            yield return W(0.5f);
            // Ends the supreme state opened in Supreme, about 9.8 s after the collapse began.
            EndSupremeState();
        }
        private IEnumerator StarHit(Vector3 p, Color c, float delay, float pw)
        {
            // The delay passed in is travel time, so the burst appears as the star lands.
            yield return W(delay);
            if (owner == null) yield break;
            Fx.Burst(p + Vector3.up * 0.3f, c, 8, 7f, 0.12f, 0.45f, 6f, 1f, Color.white);
            Fx.Ring(p, 0.2f, c, 16, 6f, 0.1f, 0.14f, 0.3f);
            Fx.Lightning(p + Vector3.up * 0.2f, p + Random.insideUnitSphere * 2f + Vector3.up * 0.2f, FxColor, 0.06f, 5, 0.15f);
            if (Random.value < 0.4f) Sfx.Play(Snd.Zap, 0.35f, Random.Range(1.1f, 1.5f));
            // Small 2.2 splash of 6·pw. With about 31 stars, overlapping splashes add up near the
            // centre.
            Combat.Radial(owner, p, 2.2f, Combat.Hit(6f * pw, 0.15f, c), 3f);
        }
        private IEnumerator RockHit(Vector3 p, float delay, float pw)
        {
            // Waits out the 0.7 s telegraph started by the caller.
            yield return W(delay);
            if (owner == null) yield break;
            Fx.Shake(0.5f, 0.25f);
            Sfx.Play(Snd.Explosion, 0.8f, 0.85f);
            // Heavy 3.2 hit of 18·pw with the strongest knockback value in the sequence, 10.
            Combat.Radial(owner, p, 3.2f, Combat.Hit(18f * pw, 0.4f, Rock, 4f, true, true), 10f);
        }
    }
}
