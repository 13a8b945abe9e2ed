/*
 * Builds a voxel shield on each arm and plays every move of a twin-shield weapon as a coroutine
 * that poses the owner, moves it with Dash, vy or knockVel, and deals damage through Combat. The
 * shield's outline comes from ShapeForm (straight, hooked or heart), and its trim and ornaments
 * grow with ModelGrade. Skill2 and IncomingMult share blockUntil and blockStored: the skill opens
 * a timed frontal block, IncomingMult fills the store while it lasts, and the skill then spends
 * the store on stronger slams. Random-kit indices 0 to 2 go through pool, poolCd and OwnSkill to
 * Skill1, Skill2 and Tremor, and a kit skill named "Escudo Ricocheteante" is routed to
 * RicochetThrow. Supreme starts the supreme state and hands off to Colossus, which runs beside
 * other actions until the state drops and then ends it; SupremeActive also switches KnockMult,
 * ApplySupremeStats and the extra area blows in OnBasicStart.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>Escudos Gêmeos: um escudo em cada braço, com investida, bloqueio frontal e tremores no chão.</summary>
    public class TwinShields : Weapon
    {
        /// <summary>
        /// Parallel tables for the random kit: index i here, poolCd[i] and the i case in OwnSkill
        /// must describe the same skill (0 dash, 1 wall, 2 tremor).
        /// </summary>
        private static readonly string[] pool = { "Investida Blindada", "Muralha Gêmea", "Tremor de Escudo" };
        private static readonly float[] poolCd = { 7f, 14f, 10f };

        public override string Name => "Escudos Gêmeos";
        public override string Description => "A Vanguarda: um escudo gigante e afiado em cada braço. Combos de escudadas cortantes, investidas que arrastam os inimigos, bloqueio frontal e golpes pesados. Passiva Muralha: quanto menos vida, menos dano recebido (até -30%).";
        public override Color FxColor => new Color(0.62f, 0.8f, 1f);
        public override string[] AbilityNames => new[] { "Escudadas", "Investida Blindada", "Muralha Gêmea", "Grilhões do Bastião" };
        public override string UltDesc => "Grilhões do Bastião: correntes saem dos dois escudos e prendem todos os inimigos numa grande área em volta, puxando todos para perto; depois, cinco socos no chão com os escudos abrem terremotos na área (o último atordoa e lança).";
        /// <summary>
        /// These two values equal poolCd[0] and poolCd[1], the cooldowns of Skill1 and Skill2.
        /// </summary>
        public override float[] CooldownMax => new[] { 7f, 14f };

        public override float MoveSpeed => 6.2f;
        public override float MaxHp => 320f;
        public override float PreferredRange => 2.1f;

        /// <summary>
        /// Steel has the same value as FxColor. Primal, PrimalHot and Stone are used only by
        /// Supreme, Colossus, GiantBlow and Quake. Rock colours the debris of the normal moves.
        /// </summary>
        private static readonly Color Steel = new Color(0.62f, 0.8f, 1f);
        private static readonly Color Spark = new Color(1f, 0.85f, 0.55f);
        private static readonly Color Rock = new Color(0.55f, 0.5f, 0.45f);
        private static readonly Color Primal = new Color(1f, 0.62f, 0.22f);
        private static readonly Color PrimalHot = new Color(1f, 0.9f, 0.55f);
        private static readonly Color Stone = new Color(0.46f, 0.42f, 0.38f);

        // ===== Kit aleatório =====
        protected override int OwnCount => 3;
        /// <summary>
        /// The clamp keeps any index inside the three-entry table, so -1 reads entry 0 and 7 reads
        /// entry 2.
        /// </summary>
        protected override string OwnName(int i) => pool[Mathf.Clamp(i, 0, 2)];
        protected override string OwnDesc(int i) => i switch
        {
            1 => "Arma os dois escudos à frente por 2,2 s: bloqueia 70% do dano que vem da frente. Depois crava os escudos no chão três vezes, cada impacto mais longe e mais forte (o último atordoa); quanto mais dano bloqueou, mais fortes os impactos.",
            2 => "Salta até o inimigo e pula alto mais três vezes no mesmo lugar, caindo com os dois escudos no chão a cada vez: tremores em sequência, cada um maior, e o último lança todos para o alto e os deixa lentos.",
            _ => "Avança com os escudos à frente arrastando todos os inimigos no caminho (dá para virar e mudar a trajetória durante a investida) e atordoa no fim.",
        };
        protected override float OwnCd(int i) => poolCd[Mathf.Clamp(i, 0, 2)];
        /// <summary>
        /// Any index other than 1 or 2 falls into the default branch and runs Skill1.
        /// </summary>
        protected override IEnumerator OwnSkill(int i) => i switch
        {
            1 => Skill2(),
            2 => Tremor(),
            _ => Skill1(),
        };

        // ===== Build =====
        public override void BuildModel(Transform socket, bool golden)
        {
            // Shield reads the golden field instead of taking a parameter, so the offhand shield
            // built by BuildOffhand uses whatever value BuildModel stored here.
            this.golden = golden;
            Shield(socket, 1);
        }

        public override void BuildOffhand(Transform socketL, bool golden)
        {
            // side -1 mirrors the pivot offset, the 90° turn and the hook offset for the left arm.
            if (socketL != null) Shield(socketL, -1);
        }

        /// <summary>Formato derivado da variante: 0 = reto, 1 = gancho/dente, 2 = coração (invertido).</summary>
        private int ShapeForm => WeaponDetail.Form(variant, 3, 14);

        // Metade da largura do escudo em cada altura y (perfil simétrico dos dois lados)
        private static float HalfW(int form, float y)
        {
            // The lower tip band runs from y -0.62 to -0.28. Forms 0 and 1 taper with a square
            // root, so the width grows fast near the bottom: at y -0.45, t is 0.5 and sqrt gives
            // 0.707, so the half width is 0.035 + 0.245·0.707 ≈ 0.208.
            if (y < -0.28f)
            {
                float t = Mathf.InverseLerp(-0.62f, -0.28f, y);
                // Form 2 starts wide (0.2) at the bottom because Shield draws a fork there, and
                // HalfW is only used for the heart's serrations and ornaments in that band.
                return form switch
                {
                    2 => Mathf.Lerp(0.2f, 0.28f, t),               // coração: triângulo invertido
                    _ => Mathf.Lerp(0.035f, 0.28f, Mathf.Sqrt(t)), // reto: afunila; gancho: afunila para o espigão
                };
            }
            // The middle band bows inward slightly: at y -0.02 the sine peaks and the half width
            // is 0.28 - 0.025 = 0.255.
            if (y < 0.24f)
                return 0.28f - Mathf.Sin(Mathf.InverseLerp(-0.28f, 0.24f, y) * Mathf.PI) * 0.025f;
            // The top narrows linearly to 0.2 for the hook form and 0.15 for the others, so at y
            // 0.5 the shield is 0.4 or 0.3 wide.
            return Mathf.Lerp(0.28f, form == 1 ? 0.2f : 0.15f, Mathf.InverseLerp(0.24f, 0.5f, y));
        }

        // Gancho: o topo do escudo (espigão) desloca-se para fora numa curva
        private static float CenterX(int form, float y)
        {
            // Only the hook form bends, and only below y -0.2. b goes from 0 at -0.2 to 1 at
            // -0.62, and the quadratic gives an outward shift of 0.14 at the very bottom and 0.035
            // at y -0.41.
            if (form == 1 && y < -0.2f)
            {
                float b = Mathf.InverseLerp(-0.2f, -0.62f, y);
                return b * b * 0.14f;
            }
            return 0f;
        }

        /// <summary>
        /// Assembles one shield under socket from stacked horizontal slices that follow HalfW and
        /// CenterX, then adds the tip, form-specific extras, the back handles and grade-gated
        /// ornaments. side is 1 for the main-hand socket and -1 for the offhand.
        /// </summary>
        private void Shield(Transform socket, int side)
        {
            int grade = ModelGrade;
            int form = ShapeForm;

            // The pivot is offset to the socket's outer side and turned ±90° about y, so both
            // shields face out from their arms.
            var g = VoxelFactory.Pivot(socket, new Vector3(side * 0.25f, 0.12f, 0.03f), "TwinShield");
            g.localRotation = Quaternion.Euler(0f, side * 90f, 0f);
            g.gameObject.AddComponent<ItemStyle.OwnLook>();

            // d is opposite to side, so the hook and tip of each shield bend toward the same
            // mirrored side on both arms.
            float d = side > 0 ? -1f : 1f;
            // A golden item overrides the palette, and otherwise grade 2 or higher switches plate
            // and dark to the second set. edge has five steps: golden, then grade ≥3, ≥2, ≥1 and
            // the base colour.
            Color plate = golden ? VoxelFactory.Hex("e8b84a") : grade >= 2 ? VoxelFactory.Hex("3c4048") : VoxelFactory.Hex("4e535c");
            Color dark = golden ? VoxelFactory.Hex("ffd34d") : grade >= 2 ? VoxelFactory.Hex("2c3038") : VoxelFactory.Hex("3e424a");
            Color trim = golden ? VoxelFactory.Hex("fff6c8") : VoxelFactory.Hex("d8dee8");
            Color edge = golden ? VoxelFactory.Hex("fff1a8") : grade >= 3 ? VoxelFactory.Hex("f0cc6a") : grade >= 2 ? VoxelFactory.Hex("d9b75a") : grade >= 1 ? VoxelFactory.Hex("b08a4a") : VoxelFactory.Hex("7a7f88");
            Color handgrip = VoxelFactory.Hex("3a2418");
            Color ftex = FxColor;

            // corpo: fatias empilhando o perfil (reto / gancho / coração)
            for (float y = -0.62f; y <= 0.501f; y += 0.07f)
            {
                // The loop steps 0.07 from -0.62 and draws 17 slices, ending at y 0.5; the 0.501
                // bound keeps that last slice even if the float sum drifts slightly past 0.5.
                float hw = HalfW(form, y);
                float cx = CenterX(form, y) * d;
                // For the heart form the slices below -0.3 are two prongs instead of one plate,
                // and continue skips the normal slice for those heights.
                if (form == 2 && y < -0.3f)
                {
                    // forquilha: começa com dois dentes; as pontas fecham-se no triângulo do coração
                    float b = Mathf.InverseLerp(-0.62f, -0.3f, y);
                    // b goes from 0 at y -0.62 to 1 at -0.3. Each prong widens from 0.05 to 0.18
                    // while its centre moves in from ±0.17 to ±0.14, so the prongs merge into the
                    // triangle above.
                    float tine = Mathf.Lerp(0.025f, 0.09f, b);
                    foreach (float tn in new[] { -1f, 1f })
                    {
                        float tc = tn * Mathf.Lerp(0.17f, 0.14f, b);
                        VoxelFactory.Cube(g, new Vector3(tc, y, 0f), new Vector3(tine * 2f, 0.082f, 0.075f), plate, false, false, true, "v");
                        VoxelFactory.Cube(g, new Vector3(tc + tn * (tine + 0.012f), y, 0f), new Vector3(0.026f, 0.082f, 0.04125f), trim, false, false, true, "v");
                    }
                    // The bridge between the prongs appears once b passes 0.55, which is from
                    // about y -0.444 upward. With the slices used here (b ≈ 0, 0.22, 0.44, 0.66,
                    // 0.88) only the slices at -0.41 and -0.34 get it.
                    if (b > 0.55f)
                        VoxelFactory.Cube(g, new Vector3(0f, y, 0f), new Vector3(0.2f, 0.082f, 0.0675f), plate, false, false, true, "v");
                    continue;
                }
                // Each slice has a full-width plate, trim strips just outside both edges (0.012
                // gap), and a raised dark inset on its face when the slice is wider than 0.2.
                VoxelFactory.Cube(g, new Vector3(cx, y, 0f), new Vector3(hw * 2f, 0.082f, 0.075f), plate, false, false, true, "v");
                foreach (float sx in new[] { -1f, 1f })
                    VoxelFactory.Cube(g, new Vector3(cx + sx * (hw + 0.012f), y, 0f), new Vector3(0.026f, 0.082f, 0.04125f), trim, false, false, true, "v");
                // The inset is 0.12 narrower than the plate, so the half-width threshold of 0.1
                // keeps its width positive.
                if (hw > 0.1f)
                    VoxelFactory.Cube(g, new Vector3(cx, y, 0.045f), new Vector3((hw - 0.06f) * 2f, 0.082f, 0.02f), dark, false, false, true, "v");
            }
            // Contorno afiado da ponta
            if (form != 2)
                WeaponCraft.Seg(g, new Vector3(CenterX(form, -0.6f) * d, -0.6f, 0f),
                    new Vector3(CenterX(form, -0.6f) * d * 1.4f + (form == 1 ? 0.05f * d : 0f), -0.74f, 0f), 0.035f, trim);

            // Serrilha nas bordas do coração
            if (form == 2)
            {
                // Serration steps at y -0.2, -0.08, 0.04, 0.16 and 0.28, each set 0.03 outside the
                // edge and turned 45° so it shows as a diamond.
                for (float y = -0.2f; y < 0.3f; y += 0.12f)
                    foreach (float s in new[] { -1f, 1f })
                        VoxelFactory.Cube(g, new Vector3(s * (HalfW(form, y) + 0.03f), y, 0f), new Vector3(0.05f, 0.05f, 0.0375f), trim, false, false, true, "v").transform.localRotation = Quaternion.Euler(0f, 0f, 45f);
            }
            // Gancho no topo do escudo
            if (form == 1)
            {
                // Three points form a bent hook rising from the top of the shield on the -d side,
                // with a thin trim line offset along the outer face.
                var p1 = new Vector3(-0.12f * d, 0.46f, 0f);
                var p2 = new Vector3(-0.2f * d, 0.62f, 0f);
                var p3 = new Vector3(-0.08f * d, 0.74f, 0f);
                WeaponCraft.Seg(g, p1, p2, 0.06f, plate);
                WeaponCraft.Seg(g, p2, p3, 0.045f, plate);
                WeaponCraft.Seg(g, p2 + new Vector3(-0.02f * d, 0f, 0f), p3 + new Vector3(-0.02f * d, 0.01f, 0f), 0.02f, trim);
            }

            // Barra de reforço, miolo saliente e alças por trás
            VoxelFactory.Cube(g, new Vector3(0f, 0.02f, 0.068f), new Vector3(0.06f, 0.62f, 0.03f),
                Color.Lerp(plate, Color.white, 0.2f), false, false, true, "v");
            // The raised boss is centred at y -0.12; from grade 2 an FxColor cube sits in front of
            // it at z 0.115.
            VoxelFactory.Cube(g, new Vector3(0f, -0.12f, 0.085f), new Vector3(0.17f, 0.17f, 0.05f),
                Color.Lerp(plate, Color.white, 0.28f), false, false, true, "v");
            VoxelFactory.Cube(g, new Vector3(0f, 0.22f, -0.07f), new Vector3(0.14f, 0.08f, 0.085f), handgrip, false, false, true, "v");
            VoxelFactory.Cube(g, new Vector3(0f, -0.06f, -0.07f), new Vector3(0.14f, 0.08f, 0.085f), handgrip, false, false, true, "v");

            // Aro do topo; a partir do grau 1, aros internos e rebites
            VoxelFactory.Cube(g, new Vector3(0f, 0.5f, 0.02f), new Vector3(HalfW(form, 0.5f) * 2f + 0.04f, 0.05f, 0.09f), edge, false, false, true, "v");
            // Rivet heights are -0.2, -0.02, 0.16 and 0.34, the values the x loop takes before
            // passing 0.35; x is a height here, fed to HalfW to set each rivet 0.035 inside the
            // edge.
            if (grade >= 1)
            {
                foreach (float ry in new[] { 0.3f, -0.3f })
                    VoxelFactory.Cube(g, new Vector3(0f, ry, 0.06f), new Vector3((HalfW(form, ry) - 0.05f) * 2f, 0.035f, 0.016f), edge, false, false, true, "v");
                for (float x = -0.2f; x <= 0.35f; x += 0.18f)
                    foreach (float s in new[] { -1f, 1f })
                        VoxelFactory.Cube(g, new Vector3(s * (HalfW(form, x) - 0.035f), x, 0.05f), new Vector3(0.032f, 0.032f, 0.022f), edge, false, false, true, "v");
            }
            // From grade 2, two curved spikes rise from the top rim on both sides. Each is built
            // from two segments so the upper part can lean further out.
            if (grade >= 2)
            {
                VoxelFactory.Cube(g, new Vector3(0f, -0.12f, 0.115f), new Vector3(0.075f, 0.075f, 0.02f), ftex, true, false, true, "v");
                // Espigões em relevo, curvos (vergalhão separado do remate para a ponta virar)
                foreach (float s in new[] { -1f, 1f })
                {
                    var a = new Vector3(s * 0.12f, 0.5f, 0.05f);
                    var b1 = new Vector3(s * 0.17f, 0.6f, 0.13f);
                    var c1 = new Vector3(s * 0.15f, 0.68f, 0.22f);
                    WeaponCraft.Seg(g, a, b1, 0.05f, trim);
                    WeaponCraft.Seg(g, b1, c1, 0.032f, Color.Lerp(trim, Color.white, 0.4f));
                }
            }
            // Grade 3 adds four FxColor marks down the centre bar, spaced 0.12 apart from y 0.3,
            // plus two bent edge-coloured chevrons.
            if (grade >= 3)
            {
                for (int i = 0; i < 4; i++)
                    VoxelFactory.Cube(g, new Vector3(0f, 0.3f - i * 0.12f, 0.087f), new Vector3(0.024f, 0.06f, 0.012f), ftex, true, false, true, "v");
                foreach (float s in new[] { -1f, 1f })
                {
                    WeaponCraft.Seg(g, new Vector3(s * 0.07f, 0.34f, 0.062f), new Vector3(s * 0.15f, 0.18f, 0.062f), 0.018f, edge);
                    WeaponCraft.Seg(g, new Vector3(s * 0.15f, 0.18f, 0.062f), new Vector3(s * 0.1f, 0.06f, 0.062f), 0.018f, edge);
                }
            }
            // Grade 4 adds three crown points on the top rim, with the centre one taller and
            // higher, and two thin vertical FxColor strips near the edges.
            if (grade >= 4)
            {
                foreach (float ox in new[] { -1f, 0f, 1f })
                    VoxelFactory.Cube(g, new Vector3(ox * 0.1f, 0.55f + (ox == 0f ? 0.05f : 0f), 0.04f), new Vector3(0.05f, ox == 0f ? 0.13f : 0.09f, 0.05f), Color.Lerp(ftex, Color.white, 0.35f), true, false, true, "v").transform.localRotation = Quaternion.Euler(0f, 45f, ox * -15f);
                foreach (float s in new[] { -1f, 1f })
                    VoxelFactory.Cube(g, new Vector3(s * 0.215f, -0.02f, 0.06f), new Vector3(0.012f, 0.44f, 0.012f), ftex, true, false, true, "v");
            }
        }

        // ===== Passiva: quanto menos vida, mais resistente =====
        public override float IncomingMult(HitInfo h, Fighter self)
        {
            // The passive scales linearly with missing health: at 50% health the multiplier is 1 -
            // 0.3·0.5 = 0.85, and at 0% it is 0.7.
            float mult = 1f - 0.3f * (1f - self.HpFrac);
            // Muralha Gêmea armada: dano frontal reduzido e faíscas no escudo
            if (Time.time < blockUntil && h.attacker != null)
            {
                // The attacker direction is flattened so height differences don't change the block
                // angle.
                var dir = Combat.Flat(h.attacker.transform.position - self.transform.position);
                // A hit counts as frontal when the attacker is within 75° of facing (a 150° cone)
                // or stands almost on top of the owner, where the angle would be meaningless.
                if (dir.sqrMagnitude < 0.01f || Vector3.Angle(Combat.Flat(self.facing), dir) < 75f)
                {
                    // A frontal block multiplies the passive: at full health a blocked hit takes
                    // 0.3 of its damage, and at 0% health 0.7·0.3 = 0.21.
                    mult *= 0.3f;
                    // 70% of h.damage is stored whatever the passive multiplier is, so a 20-damage
                    // frontal hit adds 14, which Skill2 turns into slam damage.
                    blockStored += h.damage * 0.7f;
                    Fx.Sparks(self.transform.position + Vector3.up * 1.1f + (dir.sqrMagnitude > 0.01f ? dir.normalized : self.facing) * 0.7f, dir.sqrMagnitude > 0.01f ? dir.normalized : self.facing, Spark, 10, 10f, 0.6f, 0.3f);
                    Sfx.Play(Snd.Counter, 0.5f, Random.Range(0.95f, 1.1f), 0.06f);
                }
            }
            return mult;
        }
        /// <summary>
        /// Shared between IncomingMult and Skill2. blockUntil is an absolute Time.time stamp, so
        /// the block lapses on its own even if Skill2 stops before resetting it. blockStored only
        /// grows during a block and is reset when Skill2 starts.
        /// </summary>
        private float blockUntil, blockStored;

        // ===== Básico: escudadas =====
        protected override IEnumerator Basic(int step)
        {
            // dir is the aim locked at the start of the swing and is used for both the dash and
            // the hit shape.
            Vector3 dir = LockAim();
            owner.actionMove = 0.3f;
            // Steps 0 and 1 are alternating single-shield sweeps; step 2 is the heavy double
            // thrust and returns early.
            if (step == 2)
            {
                // 3ª: estocada dupla investida (escudo em ponta à frente)
                owner.Pose(new Vector3(-165f, 20f, 0f), new Vector3(-165f, -20f, 0f),
                    new Vector3(-14f, 0f, 0f), 30f);
                yield return W(0.17f);
                owner.Pose(new Vector3(-35f, 12f, 0f), new Vector3(-35f, -12f, 0f),
                    new Vector3(34f, 0f, 0f), 95f);
                owner.Dash(dir * 6f, 0.08f);
                yield return W(0.06f);
                Vector3 atk = Pos + dir * 1.6f;
                Sfx.Play(Snd.WallSlam, 1f, 0.8f); Sfx.Play(Snd.HeavyHit, 0.8f, 0.7f, 0f);
                // The thrust hits a 3.6 radius circle centred 1.6 ahead of the owner after a short
                // 6 m/s lunge. The ring and shockwave sizes are derived from that radius (3.2× and
                // 1.6×).
                Combat.Radial(owner, atk, 3.6f, H(11f, 0.6f, 0f, true), 9f);
                Fx.Shockwave(atk, 5.76f, FxColor, 0.55f); Fx.Ring(atk, 0.3f, FxColor, 32, 11.52f, 0.35f, 0.22f, 0.35f); Fx.Ground(atk, 3.6f, FxColor, 0.6f);
                Fx.Burst(atk + Vector3.up * 0.3f, Rock, 16, 8f, 0.16f, 0.5f, 7f, 0.6f); Fx.Burst(atk + Vector3.up * 0.5f, Spark, 10, 6f, 0.1f, 0.3f, 3f, 0.6f);
                Fx.Shake(0.45f, 0.16f);
                yield return W(0.32f);
                yield break;
            }
            // Step 0 swings the right arm, and any other non-final step swings the left arm and
            // draws the arc mirrored.
            bool right = step == 0;
            if (right)
                owner.Pose(new Vector3(-55f, 0f, 65f), new Vector3(-40f, 0f, -35f), new Vector3(8f, 25f, 0f), 34f);
            else
                owner.Pose(new Vector3(-40f, 0f, 35f), new Vector3(-55f, 0f, -65f), new Vector3(8f, -25f, 0f), 34f);
            yield return W(0.11f);
            if (right)
                owner.Pose(new Vector3(-88f, -45f, 0f), new Vector3(-40f, 0f, -35f),
                    new Vector3(14f, -28f, 0f), 70f);
            else
                owner.Pose(new Vector3(-40f, 0f, 35f), new Vector3(-88f, 45f, 0f),
                    new Vector3(14f, 28f, 0f), 70f);
            owner.Dash(dir * 4f, 0.08f);
            Sfx.Play(Snd.HeavySwing, 0.8f, right ? 1.05f : 1.12f); Sfx.Play(Snd.WallSlam, 0.45f, 1.2f);
            Fx.SlashArc(Pos, dir, 2.1f, 120f, Color.Lerp(FxColor, Color.white, 0.4f), 1.05f, !right, 0.15f, 1f);
            // The arc hit reaches 2.4 with a 75° spread, slightly past the 2.1 visual arc and
            // matching PreferredRange.
            Combat.Arc(owner, Pos, dir, 2.4f, 75f, H(6.5f), 6f, null, 0.5f);
            yield return W(0.18f);
        }

        // ===== Investida Blindada =====
        protected override IEnumerator Skill1()
        {
            // dir starts from the locked aim and is then steered each frame inside the loop.
            Vector3 dir = LockAim();
            owner.actionMove = 0f;
            // superArmor stays on for the whole charge and the final slam, and is cleared just
            // before the recovery wait.
            owner.superArmor = true;
            owner.Pose(new Vector3(-86f, 12f, 0f), new Vector3(-86f, -12f, 0f),
                new Vector3(24f, 0f, 0f), 50f);
            // The initial dash lasts the full 1.25 s. The loop re-issues it every frame with the
            // remaining time so direction changes take effect immediately.
            owner.Dash(dir * 26f, 1.25f);
            Sfx.Play(Snd.Dash, 1f, 0.75f);
            // A investida faz curvas: aponta para onde o jogador puxa o joystick.
            // O arco de acerto segue a direção da corrida.
            var hit = new HashSet<Fighter>();
            float t = 0, trail = 0f;
            // Time is summed from deltaTime, so the charge lasts about 1.25 s at any frame rate.
            // trail fires one afterimage and dust burst every 0.05 s.
            while (t < 1.25f)
            {
                float dt = Time.deltaTime;
                t += dt;
                trail -= dt;
                Vector3 steer = owner.cmd.move;
                steer.y = 0f;
                // The 0.04 squared threshold is a stick deadzone of 0.2 magnitude; below it the
                // charge keeps its current direction.
                if (steer.sqrMagnitude > 0.04f)
                {
                    // 1 - exp(-9·dt) makes the turn rate independent of frame rate: at 60 fps it
                    // moves about 14% of the way toward the stick each frame.
                    dir = Vector3.Slerp(dir, steer.normalized, 1f - Mathf.Exp(-9f * dt));
                    dir.y = 0f;
                    // If the slerp collapses to zero length after flattening, the previous facing
                    // is kept instead of normalising a zero vector.
                    dir = dir.sqrMagnitude > 0.0001f ? dir.normalized : owner.facing;
                    owner.facing = dir;
                }
                // The 0.02 floor keeps a positive dash time during the final frames.
                owner.Dash(dir * 26f, Mathf.Max(0.02f, 1.25f - t));
                if (trail <= 0f)
                {
                    trail = 0.05f;
                    Fx.Afterimage(owner.model, FxColor, 0.22f, 0.8f, 0.7f);
                    Fx.Burst(Pos, Rock, 2, 3f, 0.12f, 0.4f, 6f, 0.6f);
                }
                // The same hit set goes to every Arc call, and only this loop fills it, so Drag
                // pulls exactly the fighters the charge has struck so far.
                Combat.Arc(owner, Pos, dir, 2.3f, 80f, H(5f, 0.3f), 0f, hit, 1f);
                // The drag point is 1.5 ahead of the owner, so struck fighters are carried in
                // front of the shields.
                Drag(hit, Pos + dir * 1.5f, dir * 26f);
                yield return null;
            }
            // The dash is stopped before the final slam, so the slam lands where the charge ended,
            // 1.3 ahead along the last steered direction.
            owner.StopDash();
            Vector3 end = Pos + dir * 1.3f;
            // The end slam (radius 3) is the stun that closes the charge.
            Combat.Radial(owner, end, 3f, H(15f, 1.2f, 0f, true), 11f);
            Sfx.Play(Snd.WallSlam, 1f, 0.9f); Fx.Shake(0.4f, 0.15f);
            Fx.Ring(end, 0.3f, FxColor, 28, 8f, 0.4f, 0.22f, 0.35f);
            Fx.Burst(end + Vector3.up, Spark, 14, 7f, 0.12f, 0.35f, 2f, 0.6f);
            owner.superArmor = false;
            yield return W(0.22f);
        }

        // Arrasta junto os inimigos acertados na investida
        private void Drag(HashSet<Fighter> who, Vector3 front, Vector3 vel)
        {
            foreach (var f in who)
            {
                // Dead fighters, bosses, remote players and remote mobs are skipped, so only
                // locally simulated non-boss enemies are moved.
                if (f == null || !f.IsAlive || f.isBoss || f.remotePlayer || f.remoteMob) continue;
                var toFront = Combat.Flat(front - f.transform.position);
                // The pull toward the front point grows with distance because toFront is not
                // normalised: a fighter 1 m to the side of it gets 10 m/s sideways on top of the
                // 26 m/s charge velocity.
                f.knockVel = vel + toFront * 10f;
            }
        }

        // ===== Muralha Gêmea =====
        protected override IEnumerator Skill2()
        {
            // The aim is locked here, but the slams read owner.facing at each impact.
            LockAim();
            owner.actionMove = 0.2f;
            owner.Pose(new Vector3(-40f, 55f, 0f), new Vector3(-40f, -55f, 0f),
                new Vector3(-8f, 0f, 0f), 32f);
            yield return W(0.12f);
            owner.Pose(new Vector3(-86f, 16f, 0f), new Vector3(-86f, -16f, 0f),
                new Vector3(22f, 0f, 0f), 70f);
            Sfx.Play(Snd.Gong, 0.8f, 1.15f); Sfx.Play(Snd.WallSlam, 0.55f, 1.3f);
            Vector3 face = Combat.Flat(owner.facing).normalized;
            Fx.Sparks(Pos + face * 0.9f + Vector3.up * 1.1f, face, Spark, 12, 10f, 0.8f, 0.3f);
            Fx.Ring(Pos + face * 1f, 0.3f, Color.white, 30, 6f, 0.6f, 0.2f, 0.4f);
            // Opening the block window and clearing the store together ensures that only damage
            // blocked during this cast feeds the bonus.
            blockUntil = Time.time + 2.2f;
            blockStored = 0f;
            float t = 0f, fx = 0f, lastStored = 0f;
            // The hold stops early if the owner dies; blockUntil is still cleared afterward.
            while (t < 2.2f && owner != null && owner.IsAlive)
            {
                t += Time.deltaTime;
                fx -= Time.deltaTime;
                float tremb = Mathf.Sin(t * 5.5f);
                owner.Pose(new Vector3(-86f + tremb * 2f, 16f, 0f), new Vector3(-86f - tremb * 2f, -16f, 0f),
                    new Vector3(22f + tremb * 1.5f, 0f, 0f), 45f);
                // The wall effects follow the current facing each frame, so they stay in front if
                // the owner turns while holding.
                Vector3 face2 = Combat.Flat(owner.facing).normalized;
                Vector3 side = Vector3.Cross(Vector3.up, face2);
                if (fx <= 0f)
                {
                    fx = 0.09f;
                    // Partículas subindo junto à parede de escudos
                    Fx.Mote(Pos + face2 * 0.95f + side * Random.Range(-0.9f, 0.9f) + Vector3.up * Random.Range(0.3f, 1.9f), Vector3.up * 0.5f, Color.white, FxColor, 0.08f, 0.45f);
                    Fx.Mote(Pos + face2 * 1.0f + side * Random.Range(-0.9f, 0.9f) + Vector3.up * 0.1f, Vector3.up * 1.2f, Steel, Color.white, 0.06f, 0.35f);
                }
                // Faíscas quando um golpe é absorvido
                if (blockStored > lastStored + 0.5f)
                {
                    // lastStored follows blockStored, so a new spark burst needs more than 0.5
                    // further stored damage, and several tiny hits in one frame give one burst.
                    lastStored = blockStored;
                    Fx.Sparks(Pos + face2 * 1f + Vector3.up * 1.1f, face2, Spark, 10, 12f, 0.9f, 0.25f);
                    Sfx.Play(Snd.BladeHit, 0.5f, 1.3f, 0.06f);
                    owner.Pose(new Vector3(-80f, 18f, 0f), new Vector3(-80f, -18f, 0f), new Vector3(14f, 0f, 0f), 90f);
                }
                yield return null;
            }
            // The block is closed before the slams so they are not protected by the frontal
            // reduction.
            blockUntil = 0f;
            // 35% of the stored damage is kept, capped at 30; the cap is reached at about 85.7
            // stored.
            float bonus = Mathf.Min(30f, blockStored * 0.35f);
            for (int i = 0; i < 3; i++)
            {
                bool last = i == 2;
                owner.Pose(new Vector3(-168f, 12f, 0f), new Vector3(-168f, -12f, 0f),
                    new Vector3(-14f, 0f, 0f), 60f);
                yield return W(last ? 0.17f : 0.11f);
                owner.Pose(new Vector3(-28f, 6f, 0f), new Vector3(-28f, -6f, 0f),
                    new Vector3(40f, 0f, 0f), 95f);
                Vector3 fwd = Combat.Flat(owner.facing).normalized;
                // The slams walk forward: centres 1.3, 2.4 and 3.5 ahead, radii 2.6, 3.3 and 4.0.
                Vector3 at = Pos + fwd * (1.3f + i * 1.1f);
                float r = 2.6f + i * 0.7f;
                // The bonus is spread over the three slams. With 40 stored, bonus is 14, each
                // early slam deals 7 + 14/3 ≈ 11.7, and the last deals 11.7·1.7 ≈ 19.8.
                float dmg = (7f + bonus / 3f) * (last ? 1.7f : 1f);
                Combat.Radial(owner, at, r, H(dmg, last ? 0.9f : 0.25f, last ? 6f : 1.5f, true), last ? 12f : 3f);
                Sfx.Play(Snd.HeavyHit, 1f, 0.95f - i * 0.1f); Sfx.Play(Snd.Land, 0.9f, 0.8f - i * 0.05f);
                Fx.Shockwave(at, r, FxColor, 1f + i * 0.25f + bonus / 40f);
                Fx.Ground(at, r * 0.55f, FxColor, 1.6f);
                Fx.Burst(at, Rock, 10 + i * 4, 7f + i, 0.2f, 0.6f, 16f, 0.6f);
                Fx.Burst(at + Vector3.up * 0.3f, Spark, 6 + i * 2, 6f, 0.1f, 0.3f, 6f, 0.6f);
                Fx.Shake(0.25f + i * 0.13f + bonus / 80f, 0.16f);
                yield return W(last ? 0.3f : 0.13f);
            }
            // The text appears only when the bonus exceeds 5, which needs more than about 14.3
            // stored damage.
            if (bonus > 5f)
                Fx.Text("+" + Mathf.RoundToInt(bonus) + " bloqueado", Pos + Vector3.up * 2.4f, Spark, 0.8f, 1f);
        }

        // ===== Tremor de Escudo: salta até o inimigo e cai quatro vezes com os escudos no chão =====
        // Cada queda abre um tremor maior e faz ondular o chão da arena
        private IEnumerator Tremor()
        {
            // aim is used only when no enemy is close enough to jump to.
            Vector3 aim = LockAim();
            owner.actionMove = 0f;
            owner.superArmor = true;
            // The jump targets the nearest enemy within 9; without one it goes 5 ahead along the
            // aim. Either point is then clamped into the arena with a 0.5 margin.
            var foe = Combat.NearestEnemy(owner, 9f);
            Vector3 target = foe != null ? foe.transform.position : Pos + aim * 5f;
            // toFoe is fixed here from the starting position, and only the first jump uses it.
            target = Combat.ClampToArena(Pos, target, 0.5f);
            var toFoe = Combat.Flat(target - Pos);
            // Facing is turned only when the target is more than about 0.32 away, avoiding a
            // zero-length normalise.
            if (toFoe.sqrMagnitude > 0.1f) owner.facing = toFoe.normalized;
            owner.Pose(new Vector3(-30f, 0f, 40f), new Vector3(-30f, 0f, -40f),
                new Vector3(28f, 0f, 0f), 40f);
            yield return W(0.12f);
            for (int k = 0; k < 4; k++)
            {
                bool first = k == 0, last = k == 3;
                Sfx.Play(Snd.Dash, 1f, 0.6f + k * 0.05f);
                // Arco: o 1º salto vai até o inimigo; os outros caem no mesmo lugar
                float air = first ? 0.55f : last ? 0.62f : 0.42f;
                // Launch speeds are 12, 14, 14 and 17, so the final hop rises highest.
                owner.vy = first ? 12f : last ? 17f : 14f;
                // Dividing by air makes the first jump cover toFoe exactly in its airtime: a foe
                // 5.5 away gives 10 m/s for 0.55 s.
                if (first) owner.Dash(toFoe / air, air);
                owner.Pose(new Vector3(-172f, 12f, 0f), new Vector3(-172f, -12f, 0f),
                    new Vector3(-22f, k * 30f, 0f), 30f);
                float t = 0f, ghost = 0f;
                // Each hop waits for landing, with air + 0.35 as a time limit. Grounded is ignored
                // for the first 0.25 s so the hop is not ended before the owner leaves the floor.
                while (t < air + 0.35f)
                {
                    t += Time.deltaTime;
                    ghost -= Time.deltaTime;
                    if (ghost <= 0f) { ghost = 0.06f; Fx.Afterimage(owner.model, FxColor, 0.2f, 0.3f, 0.9f); }
                    // After 55% of the airtime the vertical speed is pushed down to at most -20,
                    // or -26 on the last hop, so each hop ends in a fast slam.
                    if (t > 0.25f && owner.Grounded) break;
                    // Desce rápido a partir do meio do arco
                    if (t > air * 0.55f) owner.vy = Mathf.Min(owner.vy, last ? -26f : -20f);
                    yield return null;
                }
                owner.StopDash();
                owner.Pose(new Vector3(-40f, 0f, 0f), new Vector3(-40f, 0f, 0f),
                    new Vector3(42f, 0f, 0f), 90f);
                Vector3 at = Pos + owner.facing * 0.8f;
                // Quake radii are 3.6, 4.2, 4.8 and 5.4. The first three hops deal 8 and the last
                // deals 16.
                float r = 3.6f + k * 0.6f;
                float dmg = last ? 16f : 8f;
                Combat.Radial(owner, at, r, H(dmg, last ? 0.5f : 0.25f, last ? 9f : 4f, true), last ? 9f : 3f);
                // The slow uses a separate distance test that adds each enemy's bodyRadius, so
                // larger bodies touching the edge are also slowed. The last hop slows for 3.5 s
                // and the others for 1.5 s.
                foreach (var f in Combat.Enemies(owner))
                    if (Combat.Flat(f.transform.position - at).magnitude < r + f.bodyRadius
                        && !f.remotePlayer)
                        f.Slow(last ? 3.5f : 1.5f);
                Sfx.Play(Snd.HeavyHit, 1f, 0.8f - k * 0.05f); Sfx.Play(Snd.Land, 1f, 1f - k * 0.06f);
                Fx.Shockwave(at, r * 1.1f, FxColor, 1f + k * 0.2f);
                Fx.Ground(at, r * 0.65f, FxColor, 2f + k * 0.3f);
                Fx.Burst(at, Rock, 12 + k * 4, 8f + k * 1.5f, 0.22f, 0.7f, 18f, 0.6f);
                Fx.Sparks(at + Vector3.up * 0.3f, Vector3.up, Spark, 8 + k * 3, 10f, 0.8f, 0.3f);
                if (last)
                {
                    Fx.Impact(at, Vector3.up, FxColor, 1.3f, 2);
                    Fx.HitStop(0.07f, 0.04f);
                }
                Fx.Shake(0.35f + k * 0.13f, 0.18f + k * 0.04f);
                // The arena ripple is skipped when ArenaBuilder.I is null, and it reaches 2 past
                // the hit radius.
                ArenaBuilder.I?.Ripple(at, r + 2f, 0.25f + k * 0.12f);
                yield return W(last ? 0.35f : 0.1f);
            }
            // superArmor ends only after all four hops, so every landing is covered.
            owner.superArmor = false;
            yield return W(0.2f);
        }

        // Escudo Ricocheteante: as cortantes são escudos giratórios que quicam entre alvos.
        // Cada quique do mesmo escudo causa um pouco menos de dano.
        protected override IEnumerator KitOverride(KitSkill k)
            => k is { name: "Escudo Ricocheteante" } ? RicochetThrow(k) : null;
        // Escudo giratório: disco central, raios e aro serrilhado, com um halo de pontos em volta
        private static void BuildRicochetShield(Transform root, Color c)
        {
            // Builds the thrown disc under root as two pivots: "Gira" with all disc parts, then
            // "Halo" with eight points. RicochetFlight turns the root's first and second children,
            // so this order of creation must stay.
            var hi = Color.Lerp(c, Color.white, 0.55f);
            var lo = Color.Lerp(c, Color.black, 0.15f);
            var spin = VoxelFactory.Pivot(root, Vector3.zero, "Gira");
            VoxelFactory.Cube(spin, Vector3.zero, new Vector3(0.42f, 0.42f, 0.12f), hi, true, false, false, "v");
            VoxelFactory.Cube(spin, Vector3.zero, new Vector3(0.36f, 0.36f, 0.14f), c, true, false, false, "v").transform.localRotation = Quaternion.Euler(0f, 0f, 45f);
            VoxelFactory.Cube(spin, new Vector3(0f, 0f, -0.08f), new Vector3(0.16f, 0.16f, 0.06f), Color.white, true, false, false, "v");
            // Twelve rim blocks every 30° at radius 0.42 form the inner ring.
            for (int i = 0; i < 12; i++)
            {
                var r = Quaternion.Euler(0f, 0f, i * 30f);
                VoxelFactory.Cube(spin, r * new Vector3(0f, 0.42f, 0f), new Vector3(0.24f, 0.07f, 0.05f), hi, true, false, false, "v").transform.localRotation = r;
            }
            // Six spokes every 60°, plus six darker panels offset by 30° so they sit between the
            // spokes.
            for (int i = 0; i < 6; i++)
            {
                var r = Quaternion.Euler(0f, 0f, i * 60f);
                VoxelFactory.Cube(spin, r * new Vector3(0f, 0.52f, 0f), new Vector3(0.07f, 0.6f, 0.05f), Color.Lerp(c, Color.white, 0.75f), true, false, false, "v").transform.localRotation = r;
                var r2 = Quaternion.Euler(0f, 0f, i * 60f + 30f);
                VoxelFactory.Cube(spin, r2 * new Vector3(0f, 0.56f, 0.01f), new Vector3(0.38f, 0.42f, 0.02f), new Color(c.r, c.g, c.b, 1f) * 0.75f, true, false, false, "v").transform.localRotation = r2;
            }
            // Sixteen teeth every 22.5° at radius 0.84 alternate c and lo, and each even tooth
            // gets a diamond tip at 0.96, so the edge reads as serrated.
            for (int i = 0; i < 16; i++)
            {
                var r = Quaternion.Euler(0f, 0f, i * 22.5f);
                VoxelFactory.Cube(spin, r * new Vector3(0f, 0.84f, 0f), new Vector3(0.36f, 0.16f, 0.09f), i % 2 == 0 ? c : lo, true, false, false, "v").transform.localRotation = r;
                if (i % 2 == 0) VoxelFactory.Cube(spin, r * new Vector3(0f, 0.96f, 0f), new Vector3(0.1f, 0.12f, 0.06f), hi, true, false, false, "v").transform.localRotation = r * Quaternion.Euler(0f, 0f, 45f);
            }
            // The halo points lie on a circle of radius 1.08, outside the teeth at 0.96, so they
            // stay clear of the disc while it turns.
            var halo = VoxelFactory.Pivot(root, Vector3.zero, "Halo");
            for (int i = 0; i < 8; i++)
            {
                float a = i * Mathf.PI / 4f;
                VoxelFactory.Cube(halo, new Vector3(Mathf.Cos(a) * 1.08f, Mathf.Sin(a) * 1.08f, 0f), new Vector3(0.07f, 0.07f, 0.07f), Color.white, true, false, false, "v");
            }
        }
        private IEnumerator RicochetThrow(KitSkill k)
        {
            // The aim is fixed before the windup; RicochetFlight uses it only when no enemy is
            // near.
            Vector3 aim = LockAim();
            owner.actionMove = 0.4f;
            // A kit colour, when set, overrides FxColor for the disc and its effects.
            Color mc = k.color ?? FxColor;
            owner.Pose(new Vector3(-60f, -60f, 0f), new Vector3(-30f, 20f, 0f),
                new Vector3(0f, -40f, 0f), 60f);
            Transform ghost = null;
            // The preview disc is built inside a NetSync.Local() scope, as are the flying disc and
            // some trail effects in RicochetFlight.
            using (NetSync.Local())
            {
                ghost = new GameObject("EscudoFormando").transform;
                BuildRicochetShield(ghost, mc);
            }
            float g = 0f;
            Sfx.Play(Snd.Blink, 0.5f, 1.4f, 0f);
            // For 0.16 s the preview follows the right hand, 0.25 ahead along facing, and grows
            // from 0.1 to 0.9 scale with a smooth curve.
            while (g < 0.16f)
            {
                g += Time.deltaTime;
                if (ghost != null && owner.model != null && owner.model.handR != null)
                {
                    ghost.position = owner.model.handR.position + owner.facing * 0.25f;
                    // Escudo de lado na palma: centro apontado para trás, aro voltado à frente
                    ghost.rotation = Quaternion.LookRotation(owner.facing) * Quaternion.Euler(0f, -70f, 0f);
                    // g / 0.16 runs from 0 to 1 over the windup, so SmoothStep reaches 0.9 exactly
                    // when the loop ends.
                    ghost.localScale = Vector3.one * Mathf.SmoothStep(0.1f, 0.9f, g / 0.16f);
                }
                yield return null;
            }
            // The preview is removed before the throw; the flying disc is a separate object
            // created by RicochetFlight.
            if (ghost != null) Destroy(ghost.gameObject);
            owner.Pose(new Vector3(-90f, 50f, 0f), new Vector3(-30f, 10f, 0f),
                new Vector3(5f, 35f, 0f), 100f);
            Sfx.Play(Snd.HeavySwing, 0.9f, 1.25f);
            Vector3 at = Pos + Vector3.up * 1.2f + aim * 1f;
            Fx.Burst(at, Color.white, 14, 6f, 0.1f, 0.3f, 0f, 0.5f, mc);
            using (NetSync.Local()) Fx.Ring(at, 0.3f, mc, 24, 7f, 0f, 0.14f, 0.25f);
            // The flight runs as a side coroutine, so this skill ends 0.14 s after the throw while
            // the disc keeps bouncing.
            RunSide(RicochetFlight(k, at, aim));
            yield return W(0.14f);
        }

        /// <summary>
        /// Moves a disc from p toward a goal each frame, with three modes: chasing target,
        /// wandering to a point, or returning (back). Reaching the goal either hits the target and
        /// picks the next one, re-checks for targets after a wander, or ends the flight on
        /// returning. The flight also ends after 6 s or when the owner dies.
        /// </summary>
        private IEnumerator RicochetFlight(KitSkill k, Vector3 p, Vector3 dir)
        {
            Color c = k.color ?? FxColor;
            Transform g = null;
            using (NetSync.Local())
            {
                g = new GameObject("EscudoRicocheteante").transform;
                g.position = p;
                BuildRicochetShield(g, c);
                g.localScale = Vector3.one * 0.35f;
            }
            // Records the hit index at which each fighter was last struck, so the next-target
            // search can tell which one was hit just before.
            var hitMap = new Dictionary<Fighter, int>();
            // k.count is the number of hits before the disc returns, with at least one.
            int bounces = Mathf.Max(1, k.count);
            // Speed starts at 24 and rises 1.5 per hit up to 34, which is reached on the seventh
            // hit (24 + 1.5·7 = 34.5, capped).
            float speed = 24f;
            float spin = 0f;
            float ftrail = 0f;
            float al = 0f;
            // The first search reaches 1.2× k.size. If nothing is found the disc wanders straight
            // out k.size along the throw direction.
            var target = Combat.NearestEnemy(owner, k.size * 1.2f);
            Vector3 goal = target != null
                ? target.transform.position + Vector3.up * 1.1f
                : p + dir * k.size;
            bool back = false;
            bool wander = target == null;
            int hits = 0;
            while (owner != null && owner.IsAlive && al < 6f)
            {
                float dt = Time.deltaTime;
                al += dt;
                ftrail -= dt;
                // While returning, the goal is refreshed every frame to the owner's chest height,
                // so the disc follows a moving owner.
                if (back) goal = owner.transform.position + Vector3.up * 1.2f;
                else if (target != null && !wander)
                {
                    // If the target dies mid-flight the disc switches to wandering toward a point
                    // 1.5 ahead along its current heading, which leads to a new search on arrival.
                    if (!target.IsAlive) { target = null; wander = true; goal = p + Combat.Flat(goal - p).normalized * 1.5f; }
                    else goal = target.transform.position + Vector3.up * 1.1f;
                }
                Vector3 to = goal - p;
                float step = speed * dt;
                // Arrival is declared within one step plus 0.5, so a fast disc can't step past the
                // goal without registering it.
                if (to.magnitude <= step + 0.5f)
                {
                    p = goal;
                    if (back) break;
                    if (!wander && target != null)
                    {
                        int hitIx = ++hits;
                        // Quique após quique, o escudo perde 4% de força (no máximo 40%)
                        float fall = Mathf.Max(0.6f, 1f - (hitIx - 1) * 0.04f);
                        // The damage falls 4% per hit with a floor of 60%: hit 1 deals k.dmg, hit
                        // 3 deals 0.92·k.dmg, and hit 11 and later deal 0.6·k.dmg. The push
                        // follows the disc's flat travel direction.
                        HitOne(target, H(k.dmg * fall, 0.25f), Combat.Flat(to).normalized * 4f);
                        Fx.Impact(p, -to.normalized, c, 0.6f, 0);
                        Fx.Sparks(p, -to.normalized, Color.white, 8, 12f, 0.7f, 0.2f);
                        Fx.Ring(target.transform.position, 0.3f, c, 16, 5f, 1f, 0.14f, 0.25f);
                        // O som sobe de tom a cada impacto (com limite)
                        Sfx.Play(Snd.Anvil, 0.55f, 1.5f + Mathf.Min(hitIx, 8) * 0.06f);
                        // Hit-stop fires on the first two hits and then on every third hit (3, 6,
                        // 9…).
                        if (hitIx <= 2 || hitIx % 3 == 0) Fx.HitStop(0.02f, 0.04f);
                        hitMap[target] = hitIx;
                        // On the last allowed hit the disc starts returning, and continue skips
                        // the target search.
                        if (hitIx >= bounces) { back = true; continue; }
                        // Próximo alvo: prefere o mais próximo que não foi acertado agora
                        Fighter next = null;
                        // Only enemies within k.size of the impact point are considered, because
                        // best starts at k.size squared.
                        float best = k.size * k.size;
                        foreach (var f in Combat.Enemies(owner))
                        {
                            if (f == null || !f.IsAlive || f == target) continue;
                            float d2 = Combat.Flat(f.transform.position - p).sqrMagnitude;
                            // The current target is excluded above, so this penalty only affects
                            // the fighter hit just before it. Bouncing from B back to A, which was
                            // hit on the previous hit, costs A's squared distance ×2.5; A is still
                            // chosen if it is the only candidate.
                            if (hitMap.TryGetValue(f, out int lastHit) && hitIx - lastHit < 2) d2 *= 2.5f;
                            if (d2 < best) { best = d2; next = f; }
                        }
                        // The hitMap penalty makes the disc prefer fresh targets but does not
                        // forbid returning to earlier ones.
                        if (next != null) target = next;
                        else
                        {
                            wander = true;
                            // With no next target the disc swings out to a point 3.2 past the
                            // target, turned ±70° at random from its travel direction, then
                            // searches again from there.
                            var sideDir = Quaternion.Euler(0f, Random.value < 0.5f ? 70f : -70f, 0f) * Combat.Flat(to).normalized;
                            goal = target.transform.position + sideDir * 3.2f + Vector3.up * 1.4f;
                        }
                        speed = Mathf.Min(34f, speed + 1.5f);
                    }
                    else
                    {
                        // The same branch also handles arrival at the initial wander point and at
                        // the point set when a target died.
                        Fx.Ring(p, 0.2f, Color.white, 10, 4f, 0f, 0.1f, 0.2f);
                        // A still-living target within k.size of the wander point resumes the
                        // chase first; otherwise the nearest enemy within k.size is tried; with
                        // neither, the disc returns.
                        if (target != null && target.IsAlive)
                        {
                            var toT = Combat.Flat(target.transform.position - p);
                            if (toT.magnitude < k.size) { wander = false; continue; }
                        }
                        target = Combat.NearestEnemy(owner, k.size);
                        if (target != null)
                        {
                            var toT = Combat.Flat(target.transform.position - p);
                            if (toT.magnitude < k.size) { wander = false; continue; }
                        }
                        // back makes the next frame aim at the owner, and reaching the owner
                        // breaks the loop.
                        back = true;
                    }
                    continue;
                }
                // The disc moves a fixed distance per frame toward the goal, so its path bends as
                // the goal moves.
                p += to.normalized * step;
                spin += dt * 1100f;
                if (g != null)
                {
                    g.position = p;
                    // The disc grows from 0.35 to full size over the first 0.18 s of flight.
                    g.localScale = Vector3.one * Mathf.Lerp(0.35f, 1f, Mathf.SmoothStep(0f, 1f, al / 0.18f));
                    var cur = Combat.Flat(to);
                    // The disc is tipped -62° from its flat heading with a ±6° wobble, so it flies
                    // almost flat and shows its face.
                    if (cur.sqrMagnitude > 0.01f) g.rotation = Quaternion.LookRotation(cur.normalized) * Quaternion.Euler(-62f + Mathf.Sin(al * 9f) * 6f, 0f, 0f);
                    // O disco gira num sentido e o halo no outro, mais devagar
                    var core = g.childCount > 0 ? g.GetChild(0) : null;
                    // spin grows by 1100°/s. The disc pivot turns at -spin and the second child at
                    // half speed the other way.
                    if (core != null) core.localRotation = Quaternion.Euler(0f, 0f, -spin);
                    var hook = g.childCount > 1 ? g.GetChild(1) : null;
                    if (hook != null) hook.localRotation = Quaternion.Euler(0f, 0f, spin * 0.5f);
                }
                if (ftrail <= 0f)
                {
                    ftrail = 0.05f;
                    // The trail arc's direction follows the spin angle around y, so each arc,
                    // drawn every 0.05 s, points a different way.
                    var fw = Quaternion.Euler(0f, spin, 0f) * Vector3.forward;
                    Fx.SlashArc(p - Vector3.up * 0.35f, fw, 1.3f, 220f, c, 0.35f, false, 0.08f, 0f);
                    using (NetSync.Local())
                    {
                        for (int i = 0; i < 3; i++) Fx.Mote(p + Random.insideUnitSphere * 0.7f, -to.normalized * 3f, Color.white, c, 0.1f, 0.3f, 0f);
                        Fx.GlowAt(p, c, 5f, 1.6f, 0.12f);
                    }
                }
                yield return null;
            }
            if (g != null) Destroy(g.gameObject);
            if (owner != null)
            {
                Fx.Burst(owner.transform.position + Vector3.up * 1.2f, Color.white, 8, 3f, 0.08f, 0.25f, 0f, 0.5f, c);
                Sfx.Play(Snd.Pluck, 0.6f, 1.5f, 0f);
            }
        }

        // Grilhões do Bastião: correntes puxam os inimigos em volta; depois, cinco socos no chão abrem tremores
        protected override IEnumerator Ultimate()
        {
            // The ultimate ignores aim: chains, pull and slams are all centred on the owner.
            LockAim();
            owner.actionMove = 0f;
            owner.superArmor = true;
            Sfx.Play(Snd.UltCharge, 0.9f, 0.9f, 0f);
            owner.Pose(new Vector3(-60f, 70f, 0f), new Vector3(-60f, -70f, 0f),
                new Vector3(-10f, 0f, 0f), 30f);
            Fx.Ring(Pos, 0.6f, FxColor, 44, 24.2f, 0.15f, 0.3f, 0.45f);
            Fx.Ground(Pos, 5.5f, FxColor, 1.4f);
            yield return W(0.3f);

            // Alvos na área, do mais próximo ao mais distante
            var targets = new List<Fighter>();
            // Targets are gathered once, after the 0.3 s windup, within 11 plus body radius.
            // Enemies arriving later are not chained or pulled but can still be hit by the slams.
            foreach (var f in Combat.Enemies(owner))
            {
                var flat = Combat.Flat(f.transform.position - Pos);
                if (flat.magnitude < 11f + f.bodyRadius) targets.Add(f);
            }
            // Sorting by squared flat distance puts the nearest first, so the 14-chain limit below
            // picks the 14 nearest.
            targets.Sort((a, b) => Combat.Flat(a.transform.position - Pos).sqrMagnitude
                .CompareTo(Combat.Flat(b.transform.position - Pos).sqrMagnitude));
            owner.Pose(new Vector3(-92f, 45f, 0f), new Vector3(-92f, -45f, 0f),
                new Vector3(12f, 0f, 0f), 80f);
            Sfx.Play(Snd.Dash, 1f, 0.6f); Sfx.Play(Snd.WallSlam, 0.7f, 1.4f);
            var hand1 = owner.model != null && owner.model.handR != null ? owner.model.handR : owner.transform;
            var hand2 = owner.model != null && owner.model.handL != null ? owner.model.handL : owner.transform;
            // Chains alternate hands by index parity, falling back to the owner's transform when a
            // hand is missing. Every target, chained or not, takes the 5-damage hit.
            for (int i = 0; i < targets.Count; i++)
            {
                var f = targets[i];
                if (i < 14)
                    ShieldChain.Spawn((i & 1) == 0 ? hand1 : hand2, f, f.transform.position, Steel, 0.18f, 1.35f);
                HitOne(f, H(5f, 0.9f));
            }
            // With no targets, six decorative chains still shoot out every 60° (offset 15°) to
            // 8.25 away, which is 0.75 of the 11 range.
            if (targets.Count == 0)
            {
                for (int i = 0; i < 6; i++)
                {
                    var ang = Quaternion.Euler(0f, i * 60f + 15f, 0f) * Vector3.forward;
                    ShieldChain.Spawn((i & 1) == 0 ? hand1 : hand2, null, Pos + ang * 11f * 0.75f + Vector3.up * 0.6f, Steel, 0.2f, 0.6f);
                }
            }
            yield return W(0.2f);
            owner.Pose(new Vector3(-48f, 22f, 0f), new Vector3(-48f, -22f, 0f),
                new Vector3(-20f, 0f, 0f), 55f);
            Sfx.Play(Snd.HeavySwing, 1f, 0.7f); Sfx.Play(Snd.Creak, 0.6f, 0.7f);
            float t2 = 0;
            // For 0.7 s each pullable target gets a velocity toward the owner of 4.5 × distance,
            // held between 8 and 28: at 4 away it is 18 m/s, at 10 away it is 28. Inside 2.2 it is
            // zeroed so targets stop next to the owner.
            while (t2 < 0.7f)
            {
                t2 += Time.deltaTime;
                foreach (var f in targets)
                {
                    // The same exclusions as Drag apply: dead, boss, remote player and remote mob
                    // targets are not moved.
                    if (f == null || !f.IsAlive || f.isBoss || f.remotePlayer || f.remoteMob) continue;
                    Vector3 toP = Combat.Flat(Pos - f.transform.position);
                    float dist = toP.magnitude;
                    if (dist < 2.2f) { f.knockVel = Vector3.zero; continue; }
                    f.knockVel = toP / dist * Mathf.Clamp(dist * 4.5f, 8f, 28f);
                }
                yield return null;
            }
            foreach (var f in targets)
                if (f != null && f.IsAlive && !f.remotePlayer) f.Slow(2.5f);
            // Cinco socos no chão, alternando os braços; o último com os dois escudos
            for (int i = 0; i < 5; i++)
            {
                bool last = i == 4;
                // Even slams (0, 2) lower the right arm while the left stays mid, odd ones the
                // reverse, and the last slam raises and lowers both.
                bool right = (i & 1) == 0;
                var raised = new Vector3(-170f, 10f, 0f);
                var mid = new Vector3(-70f, 15f, 0f);
                owner.Pose(last || right ? raised : mid,
                    last || !right ? new Vector3(raised.x, -raised.y, 0f) : new Vector3(mid.x, -mid.y, 0f),
                    new Vector3(-14f, 0f, 0f), 60f);
                yield return W(last ? 0.24f : 0.11f);
                var lowered = new Vector3(-26f, 6f, 0f);
                owner.Pose(last || right ? lowered : mid,
                    last || !right ? new Vector3(lowered.x, -lowered.y, 0f) : new Vector3(mid.x, -mid.y, 0f),
                    new Vector3(last ? 44f : 32f, right ? -10f : 10f, 0f), 95f);
                Vector3 at = Pos;
                // Radii are 4.5, 4.95, 5.4 and 5.85 for the first four slams and 7.5 for the last.
                // Damage is 9 each, then 22.
                float r = last ? 7.5f : 4.5f + i * 0.45f;
                Combat.Radial(owner, at, r, H(last ? 22f : 9f, last ? 1.4f : 0.35f, last ? 9f : 1f, true), last ? 14f : 2f);
                // The slow reaches 3 past the damage radius, so enemies just outside the hit are
                // still slowed by every slam.
                foreach (var f in Combat.Enemies(owner))
                    if (!f.remotePlayer && Combat.Flat(f.transform.position - at).magnitude < r + 3f)
                        f.Slow(1.5f);
                Sfx.Play(Snd.HeavyHit, 1f, 0.85f - i * 0.05f); Sfx.Play(Snd.Land, 1f, 0.7f);
                if (last)
                {
                    Sfx.Play(Snd.UltBoom, 1f, 0.85f, 0f);
                    Fx.Crater(at, r * 0.6f, Rock, 3f);
                }
                Fx.Shockwave(at, r, FxColor, 1.1f + i * 0.2f);
                Fx.Ground(at, r * 0.55f, FxColor, 2f);
                Fx.Burst(at, Rock, 12 + i * 3, 8f + i, 0.22f, 0.7f, 18f, 0.6f);
                for (int j = 0; j < 6; j++)
                {
                    var ang = Quaternion.Euler(0f, j * 60f + i * 25f, 0f) * Vector3.forward;
                    Fx.Burst(at + ang * Random.Range(1.5f, r), Rock, 3, 5f, 0.18f, 0.5f, 16f, 0.6f);
                }
                Fx.Shake(0.35f + i * 0.12f, 0.22f);
                yield return W(last ? 0.45f : 0.15f);
            }
            owner.superArmor = false;
        }

        // ================= Supremo =================
        public override string SupremeName => "Colosso Primordial";
        public override string SupremeDesc => "Por 20 s você cresce 3x e o corpo vira rocha, com pedras primordiais se formando em volta: vida em dobro, +50% de resistência (dano recebido -33%), +60% de dano e quase não é empurrado, mas os ataques ficam 2x mais lentos. Cada golpe acerta em área na frente (do tamanho do Colosso) e cada pulo faz o chão tremer ao cair, com dano em área. No fim as pedras caem e você volta ao tamanho normal.";
        public override float SupremeCdMax => 100f;
        public override float SupremeDuration => 20f;
        /// <summary>
        /// While the supreme is active, knockback taken is scaled to 15%.
        /// </summary>
        public override float KnockMult => SupremeActive ? 0.15f : 1f;
        /// <summary>
        /// One byte tells whether the supreme visuals are on.
        /// </summary>
        public override byte SupremeVis => (byte)(SupremeActive ? 1 : 0);

        /// <summary>
        /// Applies the supreme modifiers to f only while SupremeActive; otherwise it leaves f
        /// unchanged. The multiplications stack on whatever values f already holds.
        /// </summary>
        public override void ApplySupremeStats(Fighter f)
        {
            if (!SupremeActive || f == null) return;
            // Multiplying by 0.6667 removes a third of incoming damage, which is the text's +50%
            // resistance: 1 / 0.6667 ≈ 1.5.
            f.maxHp *= 2f;
            f.damageTakenMult *= 0.6667f;      // +50% de resistência
            // supremeDmg scales the 1.6 factor further: with supremeDmg 0.25 the damage multiplier
            // grows by 1.6·1.25 = 2.
            f.damageMult *= 1.6f * (1f + supremeDmg);
            // Knock resistance gains 0.5 but is capped at 0.95.
            f.knockResist = Mathf.Min(0.95f, f.knockResist + 0.5f);
            // This halves the speed factor (1 + atkSpeed): atkSpeed 0 becomes -0.5 and 0.2 becomes
            // -0.4, so the factor goes from 1.2 to 0.6.
            f.atkSpeed = (1f + f.atkSpeed) * 0.5f - 1f;     // 2x mais lento
        }

        /// <summary>
        /// Makes enemies within r that use a MonsterBrain target the owner; enemies with other
        /// brains are ignored.
        /// </summary>
        private void Taunt(float r)
        {
            foreach (var f in Combat.Enemies(owner))
                if (Combat.Flat(f.transform.position - Pos).magnitude < r
                    && f.brain is MonsterBrain mb)
                    mb.target = owner;
        }

        /// <summary>
        /// Runs the transformation: three rumble pulses with growing rings (6, 9, 12), then a blast
        /// of radius 6 and a taunt, then the supreme state starts and Colossus takes over as a side
        /// coroutine.
        /// </summary>
        protected override IEnumerator Supreme()
        {
            owner.superArmor = true;
            // Invulnerability is raised to at least 1.2 s and never shortened, covering the
            // roughly 1 s of windup and blast.
            owner.invuln = Mathf.Max(owner.invuln, 1.2f);
            owner.actionMove = 0f;
            owner.Pose(new Vector3(-70f, 35f, 20f), new Vector3(-70f, -35f, -20f),
                new Vector3(28f, 0f, 0f), 26f);
            Sfx.Play(Snd.UltCharge, 1f, 0.6f, 0f); Sfx.Play(Snd.WallSlam, 0.8f, 0.5f, 0f);
            for (int k = 0; k < 3; k++)
            {
                Fx.Burst(Pos, Stone, 14, 6f, 0.24f, 0.7f, 16f, 0.6f);
                Fx.Ring(Pos, 0.4f, Primal, 28, 6f + k * 3f, 0.15f, 0.2f, 0.5f);
                Fx.Shake(0.4f + k * 0.15f, 0.2f);
                yield return W(0.22f);
            }
            owner.Pose(new Vector3(-175f, 40f, 0f), new Vector3(-175f, -40f, 0f),
                new Vector3(-24f, 0f, 0f), 40f);
            Sfx.Play(Snd.Thunder, 1f, 0.5f, 0f); Sfx.Play(Snd.Explosion, 1f, 0.55f, 0f);
            Fx.Pillar(Pos, Primal, 26f, 4f, 1.2f);
            Fx.Shockwave(Pos, 9f, Primal, 1.6f);
            Fx.Ring(Pos, 0.5f, PrimalHot, 64, 22f, 0.2f, 0.4f, 0.8f);
            Fx.Burst(Pos + Vector3.up, Stone, 50, 14f, 0.3f, 1f, 18f, 1.2f, Primal);
            Fx.Shake(1.3f, 0.6f); Fx.Flash(new Color(1f, 0.8f, 0.5f), 0.35f);
            Combat.Radial(owner, Pos, 6f, H(22f * (1f + supremeDmg), 0.6f, 6f, true), 16f);
            Taunt(14f);
            // The supreme state starts only after the blast, so the blast's damage uses its own (1
            // + supremeDmg) factor instead of the state's stats.
            BeginSupremeState(SupremeDuration);
            // Health doubles but is capped at owner.maxHp as it is at this point: 200 health with
            // 320 max gives 320, not 400.
            owner.hp = Mathf.Min(owner.maxHp, owner.hp * 2f);
            owner.ShowEffect("Colosso Primordial", "3x maior, corpo de rocha: vida x2, resistência +50%, dano +60%, golpes em área, pulos fazem o chão tremer", Primal, SupremeDuration);
            // Colossus runs alongside, so this coroutine finishes after the pose while the
            // transformation goes on for SupremeDuration.
            RunSide(Colossus());
            yield return W(0.4f);
            owner.Pose(new Vector3(-40f, 20f, 20f), new Vector3(-40f, -20f, -20f),
                new Vector3(8f, 0f, 0f), 30f);
            owner.superArmor = false;
        }

        /// <summary>
        /// Keeps the supreme going frame by frame: a re-taunt every 1.5 s, falling stone motes
        /// every 0.25 s, and landing quakes detected from Grounded changes. When the loop exits it
        /// always calls EndSupremeState.
        /// </summary>
        private IEnumerator Colossus()
        {
            float fx = 0f, taunt = 1.5f;
            bool air = false;
            float airT = 0f;
            // The loop also stops when Held turns false or the owner dies, not only when
            // SupremeActive expires.
            while (owner != null && owner.IsAlive && Held && SupremeActive)
            {
                float dt = Time.deltaTime;
                fx -= dt; taunt -= dt;
                // taunt starts at 1.5, so the first re-taunt comes 1.5 s after the one in Supreme.
                if (taunt <= 0f) { taunt = 1.5f; Taunt(14f); }
                if (fx <= 0f)
                {
                    fx = 0.25f;
                    Vector2 rp = Random.insideUnitCircle * 2.4f;
                    Fx.Mote(Pos + new Vector3(rp.x, Random.Range(2f, 6f), rp.y), Vector3.down * 2f, Stone, Primal, 0.2f, 0.8f, 6f);
                }
                // Pulo faz o chão tremer; pancada na queda causa dano em área
                if (!owner.Grounded) { air = true; airT += dt; }
                else if (air)
                {
                    air = false;
                    // Airtime of 0.12 s or less triggers nothing. Longer airtime is clamped to
                    // 0.35–1.2 s as quake power: a 0.6 s jump gives radius 7.4 and base damage
                    // 25.6, and a 0.2 s hop gives radius 6.4 and base damage 21.6.
                    if (airT > 0.12f) Quake(Pos, Mathf.Clamp(airT, 0.35f, 1.2f));
                    airT = 0f;
                }
                yield return null;
            }
            // The closing effects play only when the loop ended with the owner still alive and
            // Held, that is, when the supreme ran out.
            bool burst = owner != null && owner.IsAlive && Held;
            // EndSupremeState runs whatever the exit reason, so the supreme stats are dropped even
            // on death or when the weapon is no longer held.
            EndSupremeState();
            if (burst)
            {
                owner.Pose(new Vector3(-30f, 60f, 40f), new Vector3(-30f, -60f, -40f),
                    new Vector3(-12f, 0f, 0f), 30f);
                Sfx.Play(Snd.WallSlam, 1f, 0.6f, 0f);
                Fx.Burst(Pos + Vector3.up * 2f, Stone, 60, 10f, 0.3f, 1.2f, 20f, 1.2f, Primal);
                Fx.Ring(Pos, 0.4f, Primal, 40, 10f, 0.15f, 0.25f, 0.6f);
                Fx.Shake(0.6f, 0.4f);
                // Health is clamped to the current maxHp so it never stays above the maximum.
                owner.hp = Mathf.Min(owner.hp, owner.maxHp);
            }
        }

        /// <summary>
        /// Adds a delayed area blow to each basic swing while the supreme is active; step 2, the
        /// heavy thrust, gets the bigger blow.
        /// </summary>
        protected override void OnBasicStart(int step)
        {
            // Durante o Colosso, cada golpe básico também acerta em área à frente
            if (!SupremeActive || owner == null) return;
            // RunSide keeps the blow separate from the basic coroutine, so it does not delay the
            // combo.
            RunSide(GiantBlow(step == 2));
        }

        private IEnumerator GiantBlow(bool big)
        {
            // The 0.18 s delay lines the blow up with the swings' impact frames. State is checked
            // again after it, since the supreme may end or the owner die in between.
            yield return W(0.18f);
            if (owner == null || !owner.IsAlive || !SupremeActive) yield break;
            Vector3 face = Combat.Flat(owner.facing).sqrMagnitude > 0.01f
                ? Combat.Flat(owner.facing).normalized : Vector3.forward;
            Vector3 at = Pos + face * (big ? 3.2f : 2.6f);
            // The blow's height comes from SupGround at that point rather than the owner's height.
            at.y = SupGround(at);
            float r = big ? 4.2f : 3.3f;
            Fx.Shockwave(at, r, Primal, big ? 1.4f : 0.9f);
            Fx.Burst(at + Vector3.up * 0.3f, Stone, big ? 18 : 10, 8f, 0.22f, 0.6f, 16f, 0.6f);
            Fx.Ring(at, 0.3f, PrimalHot, 30, r * 2f, 0.15f, 0.22f, 0.4f);
            if (big) Fx.Ground(at, r * 0.6f, Primal, 1.4f);
            Fx.Shake(big ? 0.45f : 0.25f, 0.15f);
            Sfx.Play(Snd.HeavyHit, big ? 0.9f : 0.6f, big ? 0.5f : 0.62f);
            Combat.Radial(owner, at, r, H((big ? 14f : 9f) * (1f + supremeDmg), big ? 0.5f : 0.25f,
                big ? 3f : 0f, big), big ? 9f : 5f);
        }

        /// <summary>
        /// Landing quake used by Colossus. power (0.35 to 1.2) grows the radius from 6.4 to 9.8 and
        /// the base damage from 21.6 to 35.2.
        /// </summary>
        private void Quake(Vector3 p, float power)
        {
            float r = 5f + power * 4f;
            Sfx.Play(Snd.WallSlam, 1f, 0.55f, 0f); Sfx.Play(Snd.HeavyHit, 0.9f, 0.5f);
            Fx.Shockwave(p, r, Primal, 1.2f + power);
            Fx.Ring(p, 0.3f, PrimalHot, 48, r * 2.2f, 0.15f, 0.3f, 0.6f);
            Fx.Ground(p, r * 0.6f, Primal, 2f);
            Fx.Burst(p, Stone, 30, 10f, 0.26f, 0.8f, 18f, 0.6f);
            for (int i = 0; i < 8; i++)
            {
                var ang = Quaternion.Euler(0f, i * 45f, 0f) * Vector3.forward;
                Fx.Burst(p + ang * Random.Range(1.5f, r), Stone, 4, 6f, 0.22f, 0.5f, 16f, 0.6f);
            }
            Fx.Shake(0.9f + power * 0.4f, 0.4f);
            // Damage also scales with (1 + supremeDmg), like the supreme's other hits.
            Combat.Radial(owner, p, r, H((16f + power * 16f) * (1f + supremeDmg), 0.8f,
                5f, true), 14f);
        }
    }
}
