using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    // Tanque/suporte: golpe com escudo, investida que entra no meio, um domo
    // protetor que reduz o dano dos aliados e a Espada do Arcanjo do anjo, que
    // acontece por cima do mapa e dá uma onda de cura.
    public class MaceShield : Weapon
    {
        static readonly string[] pool = { "Investida de Escudo", "Muralha", "Provocar" };
        static readonly float[] poolCd = { 7f, 18f, 8f };

        public override string Name => "Maça e Escudo";
        public override string Description => "O guardião do grupo. Investida com escudo, um domo que protege os aliados e a Espada do Arcanjo.";
        public override Color FxColor => new Color(0.75f, 0.85f, 1f);
        public override string[] AbilityNames => new[] { "Golpe e Escudo", "Investida de Escudo", "Muralha", "Espada do Arcanjo" };
        public override float[] CooldownMax => new[] { 7f, 18f };
        public override float MoveSpeed => 6.1f;
        public override float MaxHp => 300f;     // tanque: aguenta muito mais que os outros
        public override float PreferredRange => 1.9f; // guardião: fica perto para a muralha e a investida
        protected override int OwnCount => 3;
        public const float DomeRadius = 4.5f;
        public const float DomeTime = 10f;

        /// <summary>
        /// The index is clamped to 0..2 so any value maps to one of the three pool entries; OwnCd
        /// does the same.
        /// </summary>
        protected override string OwnName(int i) => pool[Mathf.Clamp(i, 0, 2)];
        protected override string OwnDesc(int i)
        {
            switch (i)
            {
                case 1: return "Ergue um domo protetor por 10 s: todos os aliados dentro dele recebem 50% menos dano.";
                case 2: return "Bate no escudo: os monstros em volta passam a atacar você e você ganha resistência.";
                // The default case also catches any index other than 1 and 2, matching OwnSkill,
                // which sends them to the charge.
                default: return "Avança até 12 m com o escudo e para no primeiro inimigo, atordoando e empurrando quem estiver perto.";
            }
        }
        protected override float OwnCd(int i) => poolCd[Mathf.Clamp(i, 0, 2)];
        protected override IEnumerator OwnSkill(int i)
        {
            switch (i)
            {
                case 1: return Skill2(); // Muralha
                case 2: return Taunt(); // Provocar
                default: return Skill1(); // Investida de Escudo
            }
        }

        public override void BuildModel(Transform socket, bool golden)
        {
            this.golden = golden;
            WeaponParts.Mace(socket, golden ? Gold : VoxelFactory.Hex("b8c0d0"),
                VoxelFactory.Hex("6a7080"), FxColor, ModelGrade, null, WeaponDetail.FormOf(variant));
        }

        // O ESCUDO na mão esquerda, com detalhes que crescem com o grau do modelo.
        public override void BuildOffhand(Transform socketL, bool golden)
        {
            if (socketL == null) return;
            int G = ModelGrade;

            // The SHIELD sits on the left arm with its face turned outward. The board is
            // built in the XY plane facing local +Z, so turning it -90 deg about Y stands it up facing -X.
            Transform sh = VoxelFactory.Pivot(socketL, new Vector3(-0.24f, 0.14f, 0.04f), "Shield");
            // A -90 degree turn about Y faces the board's local +Z toward -X.
            sh.localRotation = Quaternion.Euler(0f, -90f, 0f);

            Color rim = golden ? VoxelFactory.Hex("fff1a8") : VoxelFactory.Hex("c8ced8");
            Color face = golden ? Gold
                : G >= 1 ? VoxelFactory.Hex("3a5ab0") : VoxelFactory.Hex("6a4a2e");
            Color emblem = golden ? VoxelFactory.Hex("fff1a8") : G >= 3 ? VoxelFactory.Hex("f0cc6a") : G >= 2 ? VoxelFactory.Hex("d9b75a") : VoxelFactory.Hex("a8864a");

            // The board and its lower tip.
            VoxelFactory.Cube(sh, Vector3.zero, new Vector3(0.62f, 0.78f, 0.08f), rim);
            VoxelFactory.Cube(sh, new Vector3(0f, -0.41f, 0f), new Vector3(0.36f, 0.06f, 0.08f), rim);

            // The two grips on the back.
            VoxelFactory.Cube(sh, new Vector3(0f, 0.12f, -0.08f), new Vector3(0.12f, 0.07f, 0.1f), VoxelFactory.Hex("5a3a22"));
            VoxelFactory.Cube(sh, new Vector3(0f, -0.14f, -0.08f), new Vector3(0.12f, 0.07f, 0.1f), VoxelFactory.Hex("5a3a22"));

            // The face.
            VoxelFactory.Cube(sh, new Vector3(0f, 0f, 0.03f), new Vector3(0.52f, 0.68f, 0.05f), face);

            if (G >= 1)
            {
                // The cross, which is what makes it a SHIELD and not a plate.
                VoxelFactory.Cube(sh, new Vector3(0f, 0f, 0.06f), new Vector3(0.08f, 0.5f, 0.02f), emblem);
                VoxelFactory.Cube(sh, new Vector3(0f, 0.08f, 0.06f), new Vector3(0.34f, 0.08f, 0.02f), emblem);
                // Four rivets, one at each corner of the board.
                foreach (float sx in new[] { -1f, 1f })
                    foreach (float sy in new[] { -1f, 1f })
                        VoxelFactory.Cube(sh, new Vector3(sx * 0.285f, sy * 0.365f, 0.046f),
                            new Vector3(0.03f, 0.03f, 0.012f), Color.Lerp(rim, Color.black, 0.25f));
            }

            // The central BOSS, the raised dome in the middle of the cross.
            if (G >= 2)
                VoxelFactory.Cube(sh, new Vector3(0f, 0.08f, 0.075f), new Vector3(0.08f, 0.08f, 0.02f), FxColor, true);
            else
                VoxelFactory.Cube(sh, new Vector3(0f, 0.08f, G >= 1 ? 0.075f : 0.065f),
                    new Vector3(0.12f, 0.12f, 0.03f), Color.Lerp(rim, Color.black, 0.15f));

            // Grade 3: a band along the top and two bars above and below the boss.
            if (G >= 3)
            {
                VoxelFactory.Cube(sh, new Vector3(0f, 0.37f, 0.045f), new Vector3(0.5f, 0.035f, 0.012f), emblem);
                foreach (float sy in new[] { -1f, 1f })
                    VoxelFactory.Cube(sh, new Vector3(0f, sy * 0.25f, 0.072f),
                        new Vector3(0.11f, 0.04f, 0.02f), emblem);
            }

            // Grade 4: the full cross in the energy, a holy emblem.
            if (G >= 4)
            {
                VoxelFactory.Cube(sh, new Vector3(0f, 0f, 0.0715f), new Vector3(0.014f, 0.42f, 0.004f), FxColor, true);
                VoxelFactory.Cube(sh, new Vector3(0f, 0.08f, 0.0715f), new Vector3(0.3f, 0.014f, 0.004f), FxColor, true);
            }
        }

        protected override IEnumerator Basic(int step)
        {
            Vector3 dir = LockAim();
            owner.actionMove = 0.3f;
            if (step == 2)
            {
                // Heavy overhead slam with a short lunge.
                owner.Pose(new Vector3(-175f, DomeTime, 0f), new Vector3(-70f, -20f, 0f), new Vector3(-12f, DomeTime, 0f), 36f);
                yield return W(0.14f);
                owner.Pose(new Vector3(-35f, 0f, 0f), new Vector3(-70f, -20f, 0f), new Vector3(28f, 0f, 0f), 80f);
                owner.Dash(dir * 5f, 0.08f);
                yield return W(0.05f);
                Sfx.Play(Snd.WallSlam, 0.85f, 1f);
                Vector3 hc = Pos + dir * 1.6f;
                Combat.Arc(owner, Pos, dir, 2.3f, 70f,
                    H(9f, 0.55f, 2f, true), 12f, null, 0.5f);
                Fx.Ring(hc, 0.3f, FxColor, 24, 7f, 0.25f, 0.2f, 0.35f);
                Fx.Burst(hc + Vector3.up * 0.3f, FxColor, 12, 6f, 0.12f, 0.35f, 6f, 0.6f);
                Fx.Shake(0.25f, 0.1f);
                yield return W(0.3f);
                yield break;
            }
            // Mace swings, alternating sides.
            owner.Pose(new Vector3(-150f, 40f, 0f), new Vector3(-70f, -20f, 0f), new Vector3(-5f, 20f, 0f), 34f);
            yield return W(0.12f);
            owner.Pose(new Vector3(-50f, -30f, 0f), new Vector3(-70f, -20f, 0f), new Vector3(20f, -20f, 0f), 60f);
            Sfx.Play(Snd.WallSlam, 0.6f, step == 1 ? 1.12f : 1.05f);
            Fx.SlashArc(Pos, dir, 1.8f, 110f, FxColor, 1f, step == 1);
            Combat.Arc(owner, Pos, dir, 2.2f, 70f,
                H(7f, 0.2f, 0f, false), 5f, null, 0.5f);
            yield return W(0.18f);
        }

        // === ATIVA 1 — INVESTIDA DE ESCUDO: avança até o primeiro inimigo e para NELE ===
        protected override IEnumerator Skill1()
        {
            Vector3 dir = LockAim();
            owner.Pose(new Vector3(-40f, 0f, 0f), new Vector3(-90f, -30f, 0f), new Vector3(20f, -20f, 0f), 50f);
            owner.superArmor = true;
            owner.Dash(dir * 40f, 0.32f);
            Sfx.Play(Snd.Dash, 1f, 0.8f);
            // The telegraph colour repeats FxColor with alpha 0.35.
            Telegraph.Line(Pos, dir, 12.8f, 1.6f, 0.3f, new Color(0.75f, 0.85f, 1f, 0.35f), owner);
            var hit = new HashSet<Fighter>();
            float t = 0f, trail = 0f;
            while (t < 0.32f)
            {
                t += Time.deltaTime;
                trail -= Time.deltaTime;
                if (trail <= 0f) { trail = 0.05f; Fx.Afterimage(owner.model, FxColor, 0.22f, 0.8f, 0.7f); }
                // At 40 m/s for 0.32 s the dash covers 12.8 m, which is why the telegraph line is
                // 12.8 long.
                Combat.Arc(owner, Pos, dir, 2.1f, 75f, H(11f, 1.2f, 1f, true), 14f, hit, 0.9f);
                // The charge stops on the first frame any foe is hit, and the shared set keeps
                // that foe from being struck twice; without the break the dash runs its full 0.32
                // s.
                if (hit.Count > 0) break;
                yield return null;
            }
            // The dash is stopped explicitly because the loop may end early on a hit while the
            // dash would otherwise keep moving the owner.
            owner.StopDash();
            if (hit.Count > 0)
            {
                // Shield bash: whoever stands around the first foe hit is struck and pushed back.
                Vector3 bc = Pos + dir * 1.2f;
                Combat.Radial(owner, bc, 2.4f,
                    H(6f, 0.6f, 0f, true), DomeTime, hit);
                Sfx.Play(Snd.WallSlam, 0.9f, 1f);
                Fx.Shake(0.4f, 0.15f);
                Fx.Ring(bc, 0.3f, FxColor, 28, 8f, 0.4f, 0.22f, 0.35f);
                Fx.Burst(bc + Vector3.up, Color.white, 12, 7f, 0.12f, 0.35f, 2f, 0.6f);
            }
            owner.superArmor = false;
            yield return W(0.2f);
        }

        // === ATIVA 2 — MURALHA: domo protetor que reduz o dano dos aliados dentro ===
        // O domo aparece como uma redoma visível que nasce no chão e cresce.
        protected override IEnumerator Skill2()
        {
            owner.actionMove = 0.2f;
            owner.superArmor = true;
            owner.Pose(new Vector3(-50f, 0f, 0f), new Vector3(-90f, -40f, 0f), new Vector3(5f, -20f, 0f), 40f);
            Vector3 c = Pos;
            if (GameBounds.GroundAt != null)
            {
                float gy = GameBounds.GroundAt(c.x, c.z);
                // The ground height is used only when it is a number and within 3 m of the owner,
                // so a NaN or a far floor below or above does not move the dome.
                if (!float.IsNaN(gy) && Mathf.Abs(gy - c.y) < 3f) c.y = gy;
            }
            Sfx.Play(Snd.Gong, 0.7f, 1.1f);
            Fx.Ring(c, 0.4f, Color.white, 40, 11f, 0.15f, 0.2f, 0.4f);
            // The dome runs on the owner so it outlives this skill coroutine, which ends after 0.5
            // s while the dome lasts 10 s.
            owner.StartCoroutine(DomeRoutine(c));
            yield return W(0.5f);
            owner.superArmor = false;
        }

        // O domo fica no lugar e reforça a defesa de quem está dentro dele.
        IEnumerator DomeRoutine(Vector3 c)
        {
            Transform dome = HolyFx.BuildDome(c, DomeRadius, FxColor);
            // The timed destroy is a backstop 2 s past DomeTime in case the routine stops early
            // (for example, the owner is gone) before the explicit destroy at the end.
            Object.Destroy(dome.gameObject, DomeTime + 2f);
            const float growTime = 0.3f, holdEnd = 0.4f;
            float t = 0f, tick = 0f, fx = 0f;
            while (t < DomeTime && owner != null)
            {
                float rdt = Time.deltaTime;
                t += rdt;
                if (dome != null)
                {
                    // Grow reaches 1 after 0.3 s, and fade drops from 1 to 0 over the last 0.4 s;
                    // for example, at t = 0.15 the ease-out gives 1 - 0.5 * 0.5 = 0.75 scale.
                    float grow = Mathf.Clamp01(t / growTime), fade = Mathf.Clamp01((DomeTime - t) / holdEnd);
                    float eased = Mathf.Min(1f - (1f - grow) * (1f - grow), fade);
                    // The scale is kept at least 0.01 so the dome never collapses to zero scale.
                    dome.localScale = Vector3.one * Mathf.Max(0.01f, eased);
                }
                tick -= rdt;
                if (tick <= 0f)
                {
                    // Allies are refreshed every 0.5 s with a 0.8 s buff, so the defense overlaps
                    // between ticks and lapses at most 0.3 s after someone leaves.
                    tick = 0.5f;
                    foreach (Fighter a in AlliesAt(c, DomeRadius))
                    {
                        // The owner is skipped when outside the radius on the flat plane, which
                        // means the ally query may include the owner regardless of distance.
                        if (a == owner && Combat.Flat(a.transform.position - c).magnitude > DomeRadius) continue;
                        // Remote players get support only on ticks in the first half of each
                        // second, so about once per second, and each grant lasts 1.3 s so the
                        // coverage still overlaps.
                        if (a.remotePlayer) { if (Mathf.Repeat(t, 1f) < 0.5f) RemoteSupport?.Invoke(a, 1, 0.5f, 1.3f); }
                        else a.Buff(Fighter.BuffStat.Defense, 0.5f, 0.8f);
                    }
                }
                fx -= rdt;
                if (fx <= 0f)
                {
                    fx = 1f;
                    // The outline ring and the six rising motes on the edge are redrawn once per
                    // second.
                    Fx.Ring(c, DomeRadius, FxColor, 48, 0.2f, 0.08f, 0.12f, 1.05f);
                    for (int k = 0; k < 6; k++)
                    {
                        float ang = Random.value * Mathf.PI * 2f;
                        Fx.Mote(c + new Vector3(Mathf.Cos(ang) * DomeRadius, 0.2f, Mathf.Sin(ang) * DomeRadius),
                                Vector3.up * 1.6f, Color.white, FxColor, 0.09f, 1.2f);
                    }
                }
                yield return null;
            }
            if (dome != null) Object.Destroy(dome.gameObject);
        }

        // === ATIVA 3 — PROVOCAR: monstros próximos atacam o escudeiro por um tempo ===
        IEnumerator Taunt()
        {
            owner.Pose(new Vector3(-120f, 0f, 0f), new Vector3(-90f, -40f, 0f), new Vector3(-5f, 0f, 0f), 50f);
            yield return W(0.1f);
            Sfx.Play(Snd.Gong, 1f, 0.8f);
            Fx.Ring(Pos, 0.5f, new Color(1f, 0.4f, 0.3f), 40, 12f, 0.2f, 0.25f, 0.5f);
            foreach (Fighter f in Combat.Enemies(owner))
                if (Combat.Flat(f.transform.position - Pos).magnitude < DomeTime && f.brain is MonsterBrain mb)
                    mb.target = owner;
            owner.Buff(Fighter.BuffStat.Defense, 0.35f, 6f);
            Fx.Text("PROVOCAR!", Pos + Vector3.up * 2.4f, new Color(1f, 0.5f, 0.4f), 1f, 0.8f);
            yield return W(0.25f);
        }

        // === ULTIMATE — ESPADA DO ARCANJO: uma espada angelical bem GRANDE e bem visível
        // cai do alto à frente de onde o usuário mira, CRAVANDO no chão — com trilha de luz caindo,
        // impacto enorme e 3 ondas de energia rebentando do cravo. Quem é atingido toma dano da
        // ARMA; os aliados são PROTEGIDOS e curados. ===
        protected override IEnumerator Ultimate()
        {
            owner.actionMove = 0f;
            owner.superArmor = true;
            Vector3 dir = LockAim();                               // lock-on, se houver
            // The sword target is 2.5 m ahead of the aim, snapped to the ground under the same NaN
            // and 3 m rules as the dome.
            Vector3 p = Pos + dir * 2.5f;
            if (GameBounds.GroundAt != null)
            {
                float gy = GameBounds.GroundAt(p.x, p.z);          // sobe na rampa/plataforma do mapa
                if (!float.IsNaN(gy) && Mathf.Abs(gy - p.y) < 3f) p.y = gy;
            }

            owner.Pose(new Vector3(-178f, 0f, 0f), new Vector3(-90f, -40f, 0f),
                       new Vector3(-15f, 0f, 0f), 40f);            // ergue o braço: a espada cai à frente
            HolyFx.Angel(owner, 1.5f, 1.8f, 3);
            float R = 5.5f, fall = 0.6f;
            Telegraph.Circle(p, R, fall, new Color(0.75f, 0.85f, 1f, 0.5f), owner);
            Sfx.Play(Snd.UltCharge, 0.8f, 1.2f, 0f);
            // The sword runs on the owner so it continues after this ultimate returns; the heavy
            // hit is the impact and the light one is each wave.
            owner.StartCoroutine(ArchangelSword(p, dir, R, fall, H(24f, 1.0f, 6f, true),
                                                H(7f, 0.35f, 2f, false)));
            yield return W(0.6f);
            owner.Pose(new Vector3(-20f, 0f, 0f), new Vector3(-90f, -40f, 0f),
                       new Vector3(30f, 0f, 0f), 80f);             // recolhe o braço depois da queda
            yield return W(0.45f);
            owner.superArmor = false;
        }

        // A espada cai por cima do mapa e crava no chão com uma trilha de luz; no impacto dá dano,
        // protege e cura os aliados e solta três ondas de energia. Depois fica cravada um tempo
        // protegendo quem está perto e some subindo.
        IEnumerator ArchangelSword(Vector3 p, Vector3 dir, float R, float fall, HitInfo hit, HitInfo wave)
        {
            const float height = 22f, sink = 1.3f;
            // A near-zero aim falls back to world forward so LookRotation never gets a zero
            // vector.
            Quaternion rot = Quaternion.LookRotation(dir.sqrMagnitude > 0.001f ? dir : Vector3.forward);
            Transform sword = HolyFx.BuildAngelSword(p + Vector3.up * height, rot);
            // The lifetime of fall + 6 s covers the fall, the three waves (about 0.54 s), the 3.5
            // s hold and the 0.5 s exit, leaving slack.
            Object.Destroy(sword.gameObject, fall + 6f);
            Fx.Pillar(p, FxColor, height, 0.6f, fall + 0.15f);

            // Queda acelerando até cravar.
            float t = 0f, trail = 0f;
            while (t < fall)
            {
                t += Time.deltaTime;
                float k = Mathf.Clamp01(t / fall);
                // The drop eases in: at k = 0.5, y = 22 * 0.75 - 1.3 * 0.5 = 15.85; at k = 1 it
                // ends at -1.3 so the blade is buried by sink.
                float y = height * (1f - k * k) - sink * k;
                if (sword != null) sword.position = p + Vector3.up * y;
                trail -= Time.deltaTime;
                if (trail <= 0f)
                {
                    trail = 0.04f;
                    Fx.Mote(p + Vector3.up * (y + 3f) + Random.insideUnitSphere * 0.6f,
                            Vector3.up * 4f, Color.white, FxColor, 0.28f, 0.3f);
                }
                yield return null;
            }
            // The sword snaps to its final buried depth because the last frame can stop with k
            // just under 1.
            if (sword != null) sword.position = p - Vector3.up * sink;

            // Impacto.
            Fx.Lightning(p + Vector3.up * 18f, p, Color.white, 0.22f, 9, 0.3f);
            Fx.Flash(new Color(0.85f, 0.92f, 1f), 0.35f);
            Fx.Shake(1.1f, 0.45f);
            Fx.Burst(p + Vector3.up * 0.5f, Color.white, 26, 10f, 0.16f, 0.6f, 8f, 0.6f);
            Fx.Burst(p, VoxelFactory.Hex("8a8478"), 18, 8f, 0.16f, 0.7f, 14f, 0.6f);
            Sfx.Play(Snd.UltBoom, 1f, 1f, 0f);
            Sfx.Play(Snd.Gong, 0.9f, 0.8f);
            // Damage, protection and heal are skipped if the owner died or was destroyed during
            // the fall, though the visuals above still play.
            if (owner == null || !owner.IsAlive) yield break;
            Combat.Radial(owner, p, R, hit, 16f, null);
            ProtectAround(p, 9f, 6f, true);
            HealAlliesAt(p, 9f, 0.1f, FxColor);

            // Três ondas rebentando do cravo.
            for (int w = 0; w < 3; w++)
            {
                // The wave radii are 8, 10.5 and 13 m for R = 5.5, each spaced 0.18 s apart.
                float wr = R + 2.5f * (w + 1);
                Fx.Ring(p, 0.6f, w == 1 ? Color.white : FxColor, 64, wr * 2.2f, 0.25f, 0.34f, 0.45f);
                Fx.Ring(p, 0.3f, VoxelFactory.Hex("b0a890"), 40, wr * 1.8f, 0.1f, 0.22f, 0.4f);
                Sfx.Play(Snd.HeavyHit, 0.6f, 0.8f + w * 0.1f);
                if (owner != null && owner.IsAlive) Combat.Radial(owner, p, wr, wave, 12f, null);
                yield return new WaitForSeconds(0.18f);
            }

            // Cravada: protege quem está perto e pulsa de leve.
            t = 0f;
            float tick = 0f;
            while (t < 3.5f)
            {
                t += Time.deltaTime;
                tick -= Time.deltaTime;
                // The pulse reapplies a 1.4 s protection every 1 s, so allies within 7 m stay
                // covered across pulses for the 3.5 s hold.
                if (tick <= 0f && owner != null && owner.IsAlive)
                {
                    tick = 1f;
                    ProtectAround(p, 7f, 1.4f, false);
                    Fx.Ring(p, 7f, FxColor, 56, 0.2f, 0.08f, 0.12f, 1.05f);
                }
                if (sword != null)
                    sword.position = p - Vector3.up * sink + Vector3.up * (Mathf.Sin(t * 3f) * 0.03f);
                yield return null;
            }

            // Some subindo e encolhendo.
            t = 0f;
            while (t < 0.5f && sword != null)
            {
                t += Time.deltaTime;
                float k = Mathf.Clamp01(t / 0.5f);
                // The scale is kept at least 0.01 so the sword does not reach zero scale while it
                // rises 2 m.
                sword.localScale = Vector3.one * Mathf.Max(0.01f, 1f - k * k);
                sword.position = p - Vector3.up * sink + Vector3.up * (k * 2f);
                if (Random.value < 0.5f)
                    Fx.Mote(p + Vector3.up * Random.Range(1f, 6f) + Random.insideUnitSphere * 0.5f,
                            Vector3.up * 2f, Color.white, FxColor, 0.15f, 0.6f);
                yield return null;
            }
            if (sword != null) Object.Destroy(sword.gameObject);
        }

        // Protege os aliados na área: reduz o dano recebido por um tempo.
        void ProtectAround(Vector3 c, float radius, float seconds, bool show)
        {
            if (show) AreaRing(c, radius, FxColor);
            foreach (Fighter a in AlliesAt(c, radius))
            {
                // Remote players receive the effect through RemoteSupport instead of a local buff,
                // and nothing is applied if no handler is set.
                if (a.remotePlayer) RemoteSupport?.Invoke(a, 1, 0.5f, seconds);
                else a.Buff(Fighter.BuffStat.Defense, 0.5f, seconds);
                if (show) FeetFx(a, FxColor);
            }
        }
    }
}
