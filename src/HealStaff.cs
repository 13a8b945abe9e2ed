/*
 * Defines a healing staff weapon: its names, descriptions, cooldowns and stats, a voxel model that
 * gains detail with grade, and the coroutines for the basic attack, a pool of four skills, the
 * ultimate and the supreme. Most actions pose the owner, play effects, then heal or buff allies
 * through base-class helpers. Effects that outlast the cast are handed to RunSide as separate
 * coroutines (LateHeal, RegenLoop, Judgement, SanctLife), so the action coroutine can finish after
 * a short recovery while healing or damage continues. The supreme must run in order:
 * BeginSupremeState, then the SanctLife loop while SupremeActive holds, then an optional
 * SanctBurst, and always EndSupremeState.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Unity.Netcode;

namespace SelvaNex
{
    public class HealStaff : Weapon
    {
        const float SanctR = 9f;

        public override string Name => "Cajado de Cura";
        public override string Description =>
            "Foco total em cura. Esferas de luz que curam aliados, cura " +
            "em área com selo sagrado, raio sagrado, regeneração, o Renascer " +
            "(revive quem caiu) e O Julgamento.";
        public override Color FxColor => new Color(0.55f, 1f, 0.7f);
        public override string[] AbilityNames => new[] { "Esferas de Luz", "Cura em Área", "Raio Sagrado", "O Julgamento" };
        public override string UltDesc => "O Julgamento: um anjo desce e cura muito todos na área por 10 s, enquanto pilares de luz caem sobre os inimigos; no fim, um trovão de luz gigantesco explode e deixa o símbolo da cruz.";

        /// <summary>
        /// Parallel to poolCd: index i gives a skill's name here and its cooldown there, e.g. index
        /// 3 is "Renascer" with 25 s.
        /// </summary>
        static readonly string[] pool = { "Cura em Área", "Raio Sagrado", "Regeneração", "Renascer" };
        static readonly float[] poolCd = { 6f, 5f, 10f, 25f };
        static readonly Color Holy = new Color(1f, 0.95f, 0.65f);
        static readonly string[] SmallCross = { ".###.", "#####", ".###.", ".###.", ".###." };
        static readonly string[] BigCross =
        {
            "...###...", "...###...", "#########", "#########", "...###...",
            "...###...", "...###...", "...###...", "...###..."
        };
        static readonly Color SanctGold = new Color(1f, 0.93f, 0.6f);

        /// <summary>
        /// Two entries, equal to the first two cooldowns in poolCd (6 s and 5 s).
        /// </summary>
        public override float[] CooldownMax => new[] { 6f, 5f };
        // Movimento mais agil: bom para manter-se perto dos aliados.
        public override float MoveSpeed => 6.9f;
        public override float MaxHp => 235f;
        // Cura: fica perto dos aliados, atras da linha de frente.
        public override float PreferredRange => 7f;

        public override bool StancePose(bool combat, float t, out Vector3 armR, out Vector3 armL, out Vector3 torso)
            => Weapon.ClassStance(14, combat, t, out armR, out armL, out torso);

        protected override int OwnCount => 4;
        /// <summary>
        /// The clamp keeps any index inside the pool, e.g. i = 7 reads index 3 and i = -1 reads
        /// index 0; OwnCd clamps the same way.
        /// </summary>
        protected override string OwnName(int i) => pool[Mathf.Clamp(i, 0, 3)];
        protected override string OwnDesc(int i) => i switch
        {
            1 => "Um raio de luz fere os inimigos na linha e cura você e os aliados que ele atravessa.",
            2 => "Aliados regeneram 5% da vida por segundo durante 8 s e ganham defesa.",
            3 => "Revive os aliados caídos em volta (túmulos) e cura 30% da vida de todos.",
            _ => "Um selo sagrado cura 35% da vida dos aliados em volta e cura mais 10% depois de 2 s."
        };
        protected override float OwnCd(int i) => poolCd[Mathf.Clamp(i, 0, 3)];
        /// <summary>
        /// Index 0 and any value not listed fall to the default arm and run Skill1.
        /// </summary>
        protected override IEnumerator OwnSkill(int i) => i switch
        {
            1 => Skill2(),
            2 => Regen(),
            3 => Rebirth(),
            _ => Skill1()
        };

        // Divinas: cajado dourado com cristal que se transforma por grau.
        public override void BuildModel(Transform socket, bool golden)
        {
            // Kept on the instance as well as used for the colours below.
            this.golden = golden;
            // Read once; each threshold below (1, 2, 3, 4) adds or enlarges parts, so higher
            // grades draw a superset of lower ones.
            int grade = ModelGrade;
            Color wood = golden ? Gold : VoxelFactory.Hex("b08458");
            Color woodD = golden ? VoxelFactory.Hex("e8b84a") : VoxelFactory.Hex("6e4a2c");
            // woodL is woodD mixed 18% toward white, used for the lighter collar and alternate
            // claws.
            Color woodL = Color.Lerp(woodD, Color.white, 0.18f);
            Color brass = VoxelFactory.Hex("d9b75a");
            // At grade 4 and above the leaves turn gold instead of green.
            Color leafC = grade >= 4 ? VoxelFactory.Hex("e8d27a") : VoxelFactory.Hex("6fcf6a");
            Color leafD = Color.Lerp(leafC, Color.black, 0.25f);
            Color crys = FxColor;
            Color crysL = Color.Lerp(FxColor, Color.white, 0.55f);
            // Haste de madeira tratada, com um cordão espiralado claro.
            VoxelFactory.Cube(socket, new Vector3(0, 0, 0.3f), new Vector3(0.072f, 0.072f, 1.5f),
                wood, false, false, true, "v");
            // The cord is drawn as two segments 180° apart at grade 0, otherwise three segments
            // 120° apart.
            for (int i = 0; i < (grade == 0 ? 2 : 3); i++)
            {
                // Worked angle: at grade 2, i = 1 gives 1 × 120 + 30 = 150°, converted to radians
                // for Cos and Sin.
                float a = (i * (grade == 0 ? 180f : 120f) + 30f) * Mathf.Deg2Rad;
                WeaponCraft.Seg(socket, new Vector3(0, 0, -0.36f),
                    new Vector3(Mathf.Cos(a) * 0.06f, Mathf.Sin(a) * 0.06f, -0.5f),
                    0.032f, woodD, false);
            }
            // Colar onde a mão agarra a haste.
            VoxelFactory.Cube(socket, new Vector3(0, 0, -0.12f), new Vector3(0.084f, 0.084f, 0.05f),
                woodD, false, false, true, "v");
            // 0f * Vector3.one is the zero vector, so this band sits at the socket origin.
            if (grade >= 1)
                VoxelFactory.Cube(socket, 0f * Vector3.one, new Vector3(0.084f, 0.084f, 0.035f),
                    woodL, false, false, true, "v");
            // Espiral que sobe pela haste.
            if (grade >= 1)
                WeaponCraft.Helix(socket, new Vector3(0, 0, 0.3f), 0.72f, 0.046f, 0.05f,
                    grade >= 3 ? 2.5f : 1.75f, grade >= 3 ? 10 : 7, 0.022f, woodD);
            // Folhas talhadas presas na haste.
            if (grade >= 1)
            {
                int ln = grade >= 3 ? 3 : 2;
                for (int i = 0; i < ln; i++)
                {
                    // Stepping by 137° scatters leaves around the shaft instead of lining them up;
                    // with three leaves the angles are 20°, 157° and 294° at heights 0.45, 0.65
                    // and 0.85.
                    float a = (i * 137f + 20f) * Mathf.Deg2Rad;
                    var f = new Vector3(Mathf.Cos(a) * 0.065f, Mathf.Sin(a) * 0.065f, 0.45f + i * 0.2f);
                    // The rotation first rolls the leaf to its angle around the shaft, then tilts
                    // it 35° so it sticks out at a slant.
                    VoxelFactory.Cube(socket, f, new Vector3(0.05f, 0.012f, 0.085f),
                            (i % 2 == 0) ? leafC : leafD, false, false, true, "v")
                        .transform.localRotation = Quaternion.Euler(0, 0, a * Mathf.Rad2Deg)
                                                 * Quaternion.Euler(0, -35, 0);
                }
            }
            if (grade >= 2)
                VoxelFactory.Cube(socket, new Vector3(0, 0, 1.0f), new Vector3(0.096f, 0.096f, 0.04f),
                    brass, false, false, true, "v");
            // Cristal sustentado por garras de galho.
            var head = VoxelFactory.Pivot(socket, new Vector3(0, 0, 1.05f), "Head");
            // Head scale: 0.9 at grade 0, 1 at grades 1 and 2, 1.2 at grade 3 and above; all head
            // and orb sizes are multiplied by it.
            float cs = grade == 0 ? 0.9f : (grade >= 3 ? 1.2f : 1f);
            int claws = grade == 0 ? 2 : 3;
            float clawH = (grade >= 3 ? 0.85f : 0.6f);
            for (int i = 0; i < claws; i++)
            {
                // Even spacing around the head: two claws sit at 0 and π, three at 0°, 120° and
                // 240°.
                float a = i * Mathf.PI * 2f / claws;
                var col2 = (i % 2 == 0) ? woodD : woodL;
                WeaponCraft.Helix(head, new Vector3(0, 0, 0f), 0.5f * cs + 0.02f, 0.035f, 0.03f,
                    clawH, grade >= 3 ? 6 : 5, 0.034f, col2, a, false, 0.055f * cs);
                // From grade 3, each claw gets a thinner inner spiral in the light crystal colour,
                // offset 0.35 rad from it.
                if (grade >= 3)
                    WeaponCraft.Helix(head, new Vector3(0, 0, 0.08f), 0.3f * cs, 0.03f, 0.03f,
                        clawH * 0.55f, 3, 0.009f, crysL, a + 0.35f, true, 0.068f * cs);
            }
            // Cap placed just above the claw tops, which reach 0.5 × cs + 0.02.
            VoxelFactory.Cube(head, new Vector3(0, 0, 0.5f * cs + 0.03f), new Vector3(0.05f, 0.05f, 0.05f),
                woodD, false, false, true, "v");
            if (grade >= 2)
                foreach (float s in new[] { -1f, 1f })
                    VoxelFactory.Cube(head, new Vector3(s * 0.035f, 0, 0.5f * cs + 0.06f),
                            new Vector3(0.04f, 0.01f, 0.07f), leafC, false, false, true, "v")
                        .transform.localRotation = Quaternion.Euler(0, s * 35, 0);
            // The crystal parts are children of this pivot, so the Spinner and StaffCrystal added
            // to it act on them as one piece, apart from the claws on head.
            var orb = VoxelFactory.Pivot(head, new Vector3(0, 0, 0.26f * cs), "Orb");
            // Cristal: duas pirâmides espelhadas e torcidas para não dar reto.
            VoxelFactory.Cube(orb, Vector3.zero, new Vector3(0.1f, 0.1f, 0.22f) * cs,
                crys, true, false, true, "v").transform.localRotation = Quaternion.Euler(0, 0, 45);
            // Upper and lower tips sit on either side of the central block, both turned 45° like
            // it.
            VoxelFactory.Cube(orb, new Vector3(0, 0, 0.14f * cs), new Vector3(0.06f, 0.06f, 0.08f) * cs,
                    crysL, true, false, true, "v")
                .transform.localRotation = Quaternion.Euler(0, 0, 45);
            VoxelFactory.Cube(orb, new Vector3(0, 0, -0.13f * cs), new Vector3(0.055f, 0.055f, 0.06f) * cs,
                    crys, true, false, true, "v")
                .transform.localRotation = Quaternion.Euler(0, 0, 45);
            // Facetas dentro da gema, na diagonal.
            VoxelFactory.Cube(orb, Vector3.zero, new Vector3(0.03f, 0.03f, 0.2f) * cs,
                Color.white, true, false, true, "v");
            if (grade >= 1)
                foreach (float s in new[] { -1f, 1f })
                    VoxelFactory.Cube(orb, new Vector3(s * 0.042f * cs, 0, -0.05f * cs),
                            new Vector3(0.028f, 0.028f, 0.09f) * cs, crysL, true, false, true, "v")
                        .transform.localRotation = Quaternion.Euler(0, s * 25, 45);
            // A white tip crowns the head only at grade 4 and above.
            if (grade >= 4)
                VoxelFactory.Cube(head, new Vector3(0, 0, 0.5f * cs + 0.075f),
                    Vector3.one * 0.03f, Color.white, true, false, true, "v");
            orb.gameObject.AddComponent<Spinner>().speed = new Vector3(0, 0, 30f);
            // StaffCrystal is given the orb, head and colour here; HealCast later calls
            // StaffCrystal.PulseOn on the owner to light it.
            var sc = orb.gameObject.AddComponent<StaffCrystal>();
            sc.crystal = orb; sc.head = head; sc.color = crys;
            sc.power = 0.6f;
            // Breathing amount is non-zero only from grade 3.
            sc.breathe = grade >= 3 ? 0.045f : 0f;
        }

        // Ondas de cura em volta do ponto.
        void HealWaves(Vector3 c, float radius)
            => SupportFx.Ripples(c, radius, HealGreen, 3, 1.3f);

        /// <summary>
        /// Spawns n rising motes evenly around a 0.55 m ring at the caster's feet; with n = 8 they
        /// are 45° apart.
        /// </summary>
        void CastAura(Color col, int n = 8)
        {
            for (int i = 0; i < n; i++)
            {
                float a = (float)i / n * Mathf.PI * 2f;
                var p = new Vector3(Mathf.Cos(a), 0, Mathf.Sin(a)) * 0.55f;
                // Velocity is upward plus 0.4 of the outward offset, so the ring spreads as it
                // rises.
                Fx.Mote(Pos + p + Vector3.up * 0.2f, Vector3.up * 1.3f + p * 0.4f,
                    Color.white, col, 0.06f, 0.7f, 0f);
            }
        }

        /// <summary>
        /// Step 2 is the stronger hit: damage value 10 instead of 6.5, an extra heal of allies
        /// within 6 m, and 0.28 s recovery instead of 0.18 s.
        /// </summary>
        protected override IEnumerator Basic(int step)
        {
            // Aim is locked before the 0.08 s wind-up, so the sphere flies along this direction
            // even if the aim moves meanwhile.
            Vector3 dir = LockAim();
            owner.actionMove = 0.6f;
            owner.Pose(new Vector3(-100, 0, 0), new Vector3(-40, 20, 0), new Vector3(0, 10, 0), 40f);
            yield return W(0.08f);
            // Esferas de luz que curam aliados e ferem inimigos

            Vector3 muzzle = Pos + Vector3.up * 1.4f + dir * 0.8f;
            // NextStyle is static, so it is set right before the Spawn call it is meant for.
            Projectile.NextStyle = ProjStyle.Holy;
            Projectile.Spawn(owner, muzzle, dir * 22f, 0.3f,
                H(step == 2 ? 10f : 6.5f, 0.15f), 4f,
                FxColor, 0.3f, 0.9f);
            Sfx.Play(Snd.Bolt, 0.7f, 1.4f, 0.06f);
            if (step == 2) HealAllies(6f, 0.05f, FxColor);
            yield return W(step == 2 ? 0.28f : 0.18f);
        }

        /// <summary>
        /// Shared cast presentation for Skill1, Regen and Rebirth; it plays effects and sound but
        /// heals nothing itself.
        /// </summary>
        void HealCast(float radius, float dur, Color c)
        {
            // Falls back to world forward when facing is near zero (squared length 0.01 or less),
            // so the effects get a usable direction.
            Vector3 f = owner.facing.sqrMagnitude > 0.01f ? owner.facing : Vector3.forward;
            owner.Pose(StaffCastArmR, StaffCastArmL, StaffCastTorso, 45f);
            StaffCrystal.PulseOn(owner, 1f);   // o cristal acende ao conjurar
            // The front effect lasts 0.8 × dur and the ground effect dur + 0.6; with dur 0.9 that
            // is 0.72 s and 1.5 s.
            Fx.Magic(6, CastFront(f), f, 0.85f, dur * 0.8f, c);
            Fx.Magic(7, Pos, f, radius, dur + 0.6f, c);
            Sfx.Play(Snd.Cast, 0.5f, 1.15f, 0.06f);
        }

        /// <summary>
        /// Heals 35% in 11 m after 0.25 s, then LateHeal adds 10% at the same spot 2 s later while
        /// this coroutine has already ended.
        /// </summary>
        protected override IEnumerator Skill1()
        {
            owner.actionMove = 0f;
            HealCast(11f, 0.9f, HealGreen);
            CastAura(HealGreen);
            // Selo sagrado.
            yield return W(0.25f);
            // The centre is captured once, so the follow-up heal lands where the seal was cast
            // even if the caster walks away.
            Vector3 c = Pos;
            HealWaves(c, 11f);
            HealAllies(11f, 0.35f, FxColor);
            Sfx.Play(Snd.Heal, 0.85f, 1f, 0f);
            // Cura reforcada logo depois do efeito.
            RunSide(LateHeal(c));
            yield return W(0.2f);
        }

        IEnumerator LateHeal(Vector3 c)
        {
            yield return W(1.2f);
            SupportFx.Ripples(c, 11f, HealGreen, 2, 1.2f);
            yield return W(0.8f);
            // Only the delayed heal needs the caster alive; the ripple at 1.2 s plays regardless.
            if (owner == null || !owner.IsAlive) yield break;
            HealAlliesAt(c, 11f, 0.10f, FxColor);
        }

        /// <summary>
        /// Channels a 2.8 s beam that turns toward the aim, hitting enemies and healing the caster
        /// and allies in a 16 m strip every 0.25 s.
        /// </summary>
        protected override IEnumerator Skill2()
        {
            Vector3 dir = LockAim();
            owner.actionMove = 0f;
            owner.Pose(new Vector3(-95, 0, 0), new Vector3(-60, 20, 0), new Vector3(0, 10, 0), 40f);

            // Per-tick heals repeat, but this set ensures each ally gets the heal mark only once
            // per channel.
            var healed = new HashSet<Fighter>();
            Vector3 fromP = Pos + Vector3.up * 1.3f + dir * 1.1f;
            // Horizontal perpendicular to the aim, used as the sideways axis of the plus glyph.
            Vector3 beamRight = Vector3.Cross(Vector3.up, dir).normalized;
            Color lightG = Color.Lerp(HealGreen, Holy, 0.3f);
            // Charge: halo de luz aparece na ponta do cajado.
            Sfx.Play(Snd.Heal, 0.5f, 1.1f, 0f);
            Fx.Magic(6, fromP, dir, 0.8f, 0.95f, lightG);
            yield return W(0.2f);
            PlusGlyph(fromP, beamRight, dir * 0.4f, Color.white, 0.07f, 0.45f);
            Sfx.Play(Snd.Wind, 0.8f, 1.1f, 0f);
            Sfx.Play(Snd.Heal, 0.45f, 1.3f, 0f);
            // Vortice de cura em torno do cajado.
            Fx.Magic(5, fromP, dir, 15f, 0.5f, HealGreen);
            owner.Pose(new Vector3(-90, 0, 0), new Vector3(-90, 15, 0), new Vector3(5, 10, 0), 40f);

            owner.actionMove = 0.3f;
            // el totals the channel time, tick paces the 0.25 s heal pulses and steer the 0.08 s
            // visual pulses; both timers start at 0 so they fire on the first frame, giving about
            // twelve heal pulses.
            float el = 0f, tick = 0f, steer = 0f;
            int pulseN = 0;
            while (el < 2.8f && owner != null && owner.IsAlive)
            {
                float dt = Time.deltaTime; el += dt;
                // Slerping at dt × 3 makes the beam trail the aim instead of snapping to it.
                dir = Vector3.Slerp(dir, Aim, dt * 3f).normalized;
                // lockFacing stays on for the whole channel and is cleared after the loop when the
                // owner still exists.
                owner.facing = dir; owner.lockFacing = true;
                Vector3 startP = Pos + Vector3.up * 1.3f + dir * 1.1f;

                steer -= dt;
                if (steer <= 0f)
                {
                    steer = 0.08f;
                    Fx.Magic(8, startP, dir, 15f, 0.35f, HealGreen);
                }
                tick -= dt;
                if (tick <= 0f)
                {
                    tick = 0.25f;
                    // Feixe de cura (2,8 s): raio longo mais largo. Atinge
                    // aliados e inimigos: aliados no feixe so se curam,
                    // inimigos tambem recebem um pouco de dano de luz.
                    Vector3 origin = Pos; // segue o jogador
                    // The hit count feeds the self-heal below: 1.2% of max HP times max(1, hits),
                    // e.g. three hits give 3.6% and zero hits still give 1.2%, all scaled by
                    // HealMul.
                    int hits = Combat.Line(owner, origin, dir, 16f, 1.1f,
                        H(3.2f, 0.12f), 2f, null);
                    // O proprio lancador tambem se cura pelo feixe.
                    owner.Heal(owner.maxHp * 0.012f * Mathf.Max(1, hits) * HealMul, false);
                    // Largura generosa (capsula de 1,6 m) e alcance extra
                    // para o feixe encostar em quem esta do lado.
                    foreach (Fighter a in AlliesAt(origin + dir * 8f, 9f))
                    {
                        Vector3 d = Combat.Flat(a.transform.position - origin);
                        float along = Vector3.Dot(d, dir);
                        // along is the projection on the beam; anything behind the caster or past
                        // 16 m is skipped.
                        if (along < 0f || along > 16f) continue;
                        // Perpendicular distance from the beam line must be within 1.6 m.
                        if ((d - dir * along).magnitude > 1.6f) continue;
                        // The caster is excluded because it was already healed from the hit count.
                        if (a == owner) continue;
                        // Remote players are healed through the RemoteSupport delegate, which is
                        // skipped when unset; local fighters are healed directly, 2% of max HP per
                        // pulse.
                        if (a.remotePlayer) Weapon.RemoteSupport?.Invoke(a, -1, a.maxHp * 0.020f * HealMul, 0f);
                        else a.Heal(a.maxHp * 0.020f * HealMul, true);
                        if (healed.Add(a)) SupportFx.HealMark(a, HealGreen);
                    }
                    // The wind sound plays on every fourth pulse only.
                    if (++pulseN % 4 == 0)
                        Sfx.Play(Snd.Wind, 0.35f, Random.Range(1.2f, 1.5f), 0f);
                }
                yield return null;
            }
            if (owner != null) owner.lockFacing = false;
            yield return W(0.15f);
        }

        /// <summary>
        /// Five motes in a plus shape: a centre 1.1 × larger and four arms offset by px along right
        /// and up.
        /// </summary>
        static void PlusGlyph(Vector3 c, Vector3 right, Vector3 vel, Color col, float px, float life)
        {
            Fx.Mote(c, vel, Color.white, col, px * 1.1f, life, 0f);
            Fx.Mote(c + right * px, vel, Color.white, col, px, life, 0f);
            Fx.Mote(c - right * px, vel, Color.white, col, px, life, 0f);
            Fx.Mote(c + Vector3.up * px, vel, Color.white, col, px, life, 0f);
            Fx.Mote(c - Vector3.up * px, vel, Color.white, col, px, life, 0f);
        }

        // ------------------------------------------------ skill 3: Regeneração
        // Regeneração sagrada em área, 8 s.

        IEnumerator Regen()
        {
            // Casts a 15% defense buff for 8 s and starts RegenLoop on the allies found at cast
            // time.
            HealCast(11f, 0.9f, HealGreen);
            CastAura(HealGreen, 6);
            yield return W(0.2f);
            // The list is taken once, so allies who arrive later are not regenerated.
            var list = Allies(11f);
            HealWaves(Pos, 11f);
            BuffAllies(11f, Fighter.BuffStat.Defense, 0.15f, 8f, FxColor);
            Sfx.Play(Snd.Rune, 0.8f, 1.6f, 0.06f);
            RunSide(RegenLoop(list));
        }

        IEnumerator RegenLoop(List<Fighter> targets)
        {
            // Eight ticks one second apart, the first immediately: 8 × 5% gives 40% of max HP,
            // scaled by HealMul.
            for (int i = 0; i < 8; i++)
            {
                foreach (Fighter t in targets)
                {
                    // Targets that died or were destroyed after the cast are skipped each tick.
                    if (t == null || !t.IsAlive) continue;
                    if (t.remotePlayer) Weapon.RemoteSupport?.Invoke(t, -1, t.maxHp * 0.05f * HealMul, 0f);
                    else t.Heal(t.maxHp * 0.05f * HealMul, true);
                    SupportFx.Ripples(t.transform.position, 1.2f, HealGreen, 1, 0.8f);
                    Vector3 tp = t.transform.position;
                    for (int k = 0; k < 2; k++)
                    {
                        // The angle advances 2.4 rad per mote, so successive ticks place motes at
                        // different points around the ally.
                        float a = (i * 2 + k) * 2.4f;
                        Fx.Mote(tp + new Vector3(Mathf.Cos(a) * 0.5f, 0.3f + k * 0.5f, Mathf.Sin(a) * 0.5f),
                            Vector3.up * 1.0f, Color.white, HealGreen, 0.06f, 0.7f, 0f);
                    }
                    // The heal mark shows on ticks 0 and 4 only.
                    if (i % 4 == 0) SupportFx.HealMark(t, HealGreen);
                }
                yield return new WaitForSeconds(1f);
            }
        }

        // ------------------------------------------------- skill 4: Renascer
        // Revive quem caiu e cura todos.

        IEnumerator Rebirth()
        {
            // Heals 30% in 12 m and, for the local owner, revives tombs in the same radius.
            owner.actionMove = 0f;
            HealCast(12f, 1.1f, Holy);
            CastAura(Holy, 10);
            yield return W(0.35f);
            SupportFx.Ripples(Pos, 12f, Holy, 2, 1.4f);
            HealWaves(Pos, 12f);
            HealAllies(12f, 0.3f, FxColor);
            // Reviving is requested only when a WorldMode instance exists and this owner is local;
            // the heal above runs in every case.
            if (WorldMode.I != null && owner.isLocal)
                WorldMode.I.ReviveTombsAround(Pos, 12f);
            Sfx.Play(Snd.Victory, 0.6f, 1.5f, 0f);
            yield return W(0.3f);
        }

        // ------------------------------------------------ ultimate: Julgamento

        protected override IEnumerator Ultimate()
        {
            // Plays the lead-in, buffs defense 25% for 10 s in 18 m, then hands the area to
            // Judgement at the cast position.
            owner.actionMove = 0f;
            owner.Pose(new Vector3(-175f, 0f, 0f), new Vector3(-175f, 0f, 0f), new Vector3(-15f, 0f, 0f), 30f);
            Vector3 c = Pos;
            Sfx.Play(Snd.UltCharge, 0.9f, 1.2f, 0f);
            CastAura(Holy, 12);
            // Um anjo desce do ceu e abençoa a area.
            Fx.Angel(c + Vector3.up * 5.5f, 10.5f, 2.6f);
            yield return W(0.4f);
            SupportFx.Ripples(c, 18f, Holy, 3, 1.6f);
            BuffAllies(18f, Fighter.BuffStat.Defense, 0.25f, 10f, FxColor);
            // The lock is set 10.5 s ahead, covering roughly the 0.4 s lead-in plus the 10 s
            // Judgement loop.
            owner.ultLockUntil = Time.time + 10.5f; owner.ultLockWeapon = owner.weaponId;
            // Cura forte continua + pilares de luz nos inimigos.
            RunSide(Judgement(c));
            yield return W(0.3f);
        }

        /// <summary>
        /// Uses a fixed 0.1 s step waited on each iteration, so the loop runs about 100 times
        /// regardless of frame rate.
        /// </summary>
        IEnumerator Judgement(Vector3 c)
        {
            // Timers start at 0 and go negative on the first step, so heal, motes and damage all
            // fire immediately.
            float t = 0f, heal = 0f, burn = 0f, motes = 0f;
            // The loop stops only if the owner is destroyed, not if it dies; ripples and enemy
            // damage continue after death.
            while (t < 10f && owner != null)
            {
                float dt = 0.1f;
                t += dt; heal -= dt; burn -= dt; motes -= dt;
                // Once per second: ten heals of 12% in 18 m, skipped while the owner is dead.
                if (heal <= 0f)
                {
                    heal = 1f;
                    if (owner.IsAlive) HealAlliesAt(c, 18f, 0.12f, FxColor);
                    SupportFx.Ripples(c, 18f, HealGreen, 2, 1.2f);
                }
                if (motes <= 0f)
                {
                    motes = 0.1f;
                    // Chuva de poeira de luz.
                    for (int i = 0; i < 4; i++)
                    {
                        Vector2 d = Random.insideUnitCircle * 18f;
                        Vector3 mp = c + new Vector3(d.x, 0.1f, d.y);
                        // When no ground lookup is set, the motes stay at the cast height plus
                        // 0.1.
                        if (GameBounds.GroundAt != null)
                            mp.y = GameBounds.GroundAt(mp.x, mp.z) + 0.1f;
                        Fx.Mote(mp, Vector3.up * Random.Range(0.6f, 1.4f),
                            Color.white, Holy, Random.Range(0.05f, 0.10f), 1.4f, 0f);
                    }
                }
                // Every 0.5 s, so about twenty hits per enemy that stays inside.
                if (burn <= 0f)
                {
                    burn = 0.5f;
                    foreach (Fighter e in Combat.Enemies(owner))
                    {
                        if (e == null || !e.IsAlive) continue;
                        // Body radius widens the range, e.g. an enemy with radius 0.5 counts up to
                        // 18.5 m away horizontally.
                        if (Combat.Flat(e.transform.position - c).magnitude > 18f + e.bodyRadius) continue;
                        HitOne(e, H(4.5f, 0.05f), Vector3.zero);
                        // Anel e poeira de luz em quem foi atingido.
                        Vector3 ep = e.transform.position;
                        Fx.Ring(ep, 0.6f, Holy, 12, 1.5f, 0.05f, 0.06f, 0.45f);
                        Fx.Mote(ep + Vector3.up * 1.2f, Vector3.up * 1.5f, Color.white, Holy, 0.12f, 0.4f, 0f);
                    }
                }
                yield return W(dt);
            }
            // The finale runs whenever the owner object still exists, even if it died during the
            // loop.
            if (owner == null) yield break;
            // O anjo ergue os bracos: raio gigante.
            Fx.Flash(Color.white, 0.6f);
            Fx.Shake(1.2f, 0.5f);
            Sfx.Play(Snd.Thunder, 1f, 0.7f, 0f); Sfx.Play(Snd.UltBoom, 1f, 0.9f, 0f);
            // Ate o fim, o som do trovao + efeito da onda de luz/pilares.
            Fx.Lightning(c + Vector3.up * 40f, c, Color.white, 1.6f, bolts: 10, linger: 0.45f);
            Fx.Lightning(c + Vector3.up * 40f, c, Holy, 0.8f, bolts: 10, linger: 0.55f);
            Fx.Pillar(c, Holy, 22f, 3.4f, 0.8f);
            Fx.Ring(c, 0.5f, Holy, 90, 26f, 0.2f, 0.4f, 0.8f);
            Fx.Ground(c, 9f, Holy, 4f, 1);
            // Dano forte no fim.
            Combat.Radial(owner, c, 13f, H(40f, 1.5f, 6f, true), 20f);
            // No fim, marca a cruz no campo.
            SupportFx.Glyph(c + Vector3.up * 6f, BigCross, Holy, 0.4f, 3f);
        }

        // ----------------- suprema: Santuário Celestial (12 s: asas + cura + escudos)

        public override string SupremeName => "Santuário Celestial";
        public override string SupremeDesc =>
            "Asas de luz se abrem nas suas costas por 12 s e um santuário " +
            "vai junto com você: a cada segundo ele cura forte todos os " +
            "aliados em volta e mantém um escudo de luz neles (35% menos " +
            "dano recebido). Quando o tempo acaba, o santuário explode em " +
            "luz, curando os aliados e ferindo os inimigos.";
        /// <summary>
        /// 100 s cooldown for a 12 s effect.
        /// </summary>
        public override float SupremeCdMax => 100f;
        public override float SupremeDuration => 12f;
        public override byte SupremeVis => (byte)(SupremeActive ? 12 : 0);

        /// <summary>
        /// Grants super armor and at least 0.8 s of invulnerability during the wind-up, then starts
        /// the supreme state and the SanctLife loop.
        /// </summary>
        protected override IEnumerator Supreme()
        {
            owner.superArmor = true;
            // Max keeps any longer invulnerability the owner already has.
            owner.invuln = Mathf.Max(owner.invuln, 0.8f);
            owner.actionMove = 0f;
            owner.Pose(new Vector3(-170f, 10f, 0f), new Vector3(-150f, -60f, 0f),
                new Vector3(-16f, 0f, 0f), 28f);
            Sfx.Play(Snd.UltCharge, 0.8f, 1.2f, 0f);
            Fx.Pillar(Pos, Color.white, 30f, 2.4f, 1f);
            Fx.Pillar(Pos, FxColor, 30f, 4.5f, 1.1f);
            yield return W(0.35f);

            // Must come before RunSide(SanctLife()) below, whose loop checks SupremeActive on its
            // first frame.
            BeginSupremeState(SupremeDuration);
            Sfx.Play(Snd.WingOpen, 1f, 0.9f, 0f); Sfx.Play(Snd.Heal, 1f, 0.8f, 0f);
            Fx.Magic(7, Pos, owner.facing, 9f, 1.4f, MagicFx.HealSoft);
            Fx.Ring(Pos, 0.4f, FxColor, 60, 15f, 0.15f, 0.3f, 0.7f);
            Fx.Burst(Pos + Vector3.up * 2f, Color.white, 30, 8f, 0.13f, 1.1f, -1.5f, color2: FxColor);
            Fx.GlowAt(Pos + Vector3.up * 2.5f, FxColor, 18f, 3.4f, 1f);
            Fx.Banner("SANTUÁRIO CELESTIAL", "CURA FORTE  •  ESCUDO NOS ALIADOS  •  12 s",
                FxColor, 1.8f);
            owner.ShowEffect("Santuário Celestial",
                "cura forte em área a cada segundo e escudo de luz nos aliados  •  no fim: a explosão de luz",
                FxColor, SupremeDuration);
            RunSide(SanctLife());
            owner.Pose(new Vector3(-60f, 20f, 0f), new Vector3(-40f, -20f, 0f),
                new Vector3(0f, 0f, 0f), 30f);
            yield return W(0.25f);
            // Super armor covers only the wind-up and the opening pose, not the 12 s state.
            owner.superArmor = false;
        }

        /// <summary>
        /// Runs the sanctuary frame by frame; it ends when the owner dies or is destroyed, the
        /// staff is no longer held, or SupremeActive turns false.
        /// </summary>
        IEnumerator SanctLife()
        {
            float pulse = 0f, shield = 0f;
            while (owner != null && owner.IsAlive && Held && SupremeActive)
            {
                // Both timers start at 0, so the first heal and shield are applied on the first
                // frame.
                pulse -= Time.deltaTime; shield -= Time.deltaTime;
                if (pulse <= 0f)
                {
                    pulse = 1f;
                    // The centre follows the caster at each pulse, with height snapped to the
                    // ground via SupGround.
                    Vector3 c = Pos; c.y = SupGround(c);
                    // 6% per second scaled by 1 + supremeDmg; e.g. supremeDmg 0.5 gives 9%.
                    HealAlliesAt(c, 9f, 0.06f * (1f + supremeDmg), FxColor);
                    Fx.Magic(7, c, owner.facing, 9f, 1.1f, MagicFx.HealSoft);
                    Fx.Ring(c, 0.4f, Color.white, 40, 14.4f, 0.2f, 0.18f, 0.5f);
                    Sfx.Play(Snd.Heal, 0.45f, 1.1f, 0.06f);
                }
                if (shield <= 0f)
                {
                    // A 3.4 s buff renewed every 3 s overlaps by 0.4 s, so the 35% defense never
                    // lapses while the loop runs.
                    shield = 3f;
                    BuffAllies(9f, Fighter.BuffStat.Defense, 0.35f, 3.4f, SanctGold);
                }
                yield return null;
            }
            // The burst fires only when the state ended with the caster alive and still holding
            // the staff; EndSupremeState runs after every way out of the loop.
            if (owner != null && owner.IsAlive && Held) SanctBurst();
            EndSupremeState();
        }

        /// <summary>
        /// Final burst: ten random lightning strikes within 11 m, a 35% heal scaled by 1 +
        /// supremeDmg, and 42 × SupPower damage in the same 11 m radius.
        /// </summary>
        void SanctBurst()
        {
            // SupPower is read once, at the moment of the burst.
            float dmg = SupPower;
            Vector3 c = Pos; c.y = SupGround(c);
            owner.Pose(new Vector3(-178f, 0f, 0f), new Vector3(-150f, -60f, 0f),
                new Vector3(-18f, 0f, 0f), 60f);
            Fx.Shake(1f, 0.5f);
            Fx.Flash(Color.white, 0.5f);
            Sfx.Play(Snd.SkyHammer, 1f, 1.1f, 0f); Sfx.Play(Snd.UltBoom, 0.9f, 1.2f, 0f);
            Sfx.Play(Snd.Heal, 1f, 1f, 0f);
            Fx.Pillar(c, Color.white, 36f, 3.4f, 1f);
            Fx.Pillar(c, FxColor, 36f, 8.8f, 1.1f);
            Fx.Shockwave(c, 14.3f, FxColor, 2.2f);
            Fx.Shockwave(c, 7.7f, SanctGold, 1.5f);
            Fx.Ring(c, 0.5f, FxColor, 90, 26f, 0.3f, 0.45f, 0.9f);
            Fx.Burst(c + Vector3.up * 2f, Color.white, 46, 13f, 0.15f, 1.2f, -1f, color2: FxColor);
            Fx.GlowAt(c + Vector3.up * 3f, FxColor, 26f, 5f, 1.1f);
            for (int i = 0; i < 10; i++)
            {
                // Each strike lands at a random point within 11 m, matching the heal and damage
                // radius, with height snapped to the ground.
                Vector2 r = Random.insideUnitCircle * 11f;
                Vector3 sp = c + new Vector3(r.x, 0, r.y);
                sp.y = SupGround(sp);
                Fx.Lightning(sp + Vector3.up * 24f, sp,
                    i % 2 == 0 ? Color.white : FxColor, 0.4f, 0, 0.45f);
            }
            HealAlliesAt(c, 11f, 0.35f * (1f + supremeDmg), FxColor);
            Combat.Radial(owner, c, 11f,
                Combat.Hit(42f * dmg, 0.6f, FxColor, 5f, true, true), 14f);
        }
    }
}
