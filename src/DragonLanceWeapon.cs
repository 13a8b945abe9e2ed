using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>Lança do Dragão, a arma épica. Uma lança longa e rápida: estocadas de longe com a
    /// ponta, investidas que ligam o golpe básico e fogo azul de dragão por tudo. O supremo veste
    /// a armadura espectral de meio-dragão e estende o golpe; o ultimate varre a linha à frente.</summary>
    public class DragonLanceWeapon : Weapon
    {
        WeaponStow stowCache;

        public const float SwoopT = 1.5f;
        public const float SwoopLen = 22f;

        byte dfPhase;
        public static readonly Color DBlue = new Color(0.29f, 0.66f, 1f);   // #4aa8ff
        public static readonly Color DCore = new Color(0.85f, 0.95f, 1f);   // #d9f3ff
        public static readonly Color DDeep = new Color(0.12f, 0.30f, 0.85f); // #1e4dd8
        public static readonly Color DRed = new Color(1f, 0.23f, 0.29f);    // #ff3b4a

        public const float RiseT = 2.3f;
        public const float RiseR = 11f;

        public override string Name => "Lança do Dragão";
        public override string Description =>
            "Lança longa e rápida: estocadas de longe, investidas perfurantes e o fogo azul do dragão.";
        public override Color FxColor => DBlue;
        public override string[] AbilityNames => new[]
        {
            "Estocada Dracônica", "Perfuração do Dragão", "Salto do Dragão", "Espírito do Dragão",
        };
        /// <summary>
        /// Two own-skill cooldowns in seconds, in the order of Skill1 and Skill2.
        /// </summary>
        public override float[] CooldownMax { get { return new[] { 7f, 10f }; } }
        public override float MoveSpeed => 7f;
        public override float MaxHp => 235f;

        public override float PreferredRange => 4f;

        protected override string OwnDesc(int i)
        {
            // Index 1 describes the winged dive; any other index gets the dash-and-stab text.
            if (i != 1)
                return "Super investida para a frente com a lança até o inimigo, uma rajada de seis " +
                       "perfurações rápidas e, no fim, uma super perfuração que empurra longe.";
            return "Abre asas azuis de dragão, sobe voando e paira mirando; então dispara com tudo, lança à frente, " +
                   "perfurando o caminho até o ponto mirado e caindo com impacto em área. O chão fica queimando " +
                   "em fogo azul por 4 s.";
        }
        public override string UltDesc =>
            "Ultimate: salta e invoca um dragão espectral gigante que varre a linha à frente, ferindo tudo e " +
            "deixando fogo azul no caminho; depois você cai sobre a área à frente com um golpe em área.";
        /// <summary>
        /// Only the dive (index 1) reports an area radius, 3.6 × RM.
        /// </summary>
        protected override float OwnArea(int i) => i == 1 ? 3.6f * RM : 0f;
        protected override float OwnAreaRange(int i) => RiseR;

        // ===== modelo =====

        /// <summary>A lança do dragão em três formas (lança, alabarda ou dois gumes): cabo escuro com
        /// anéis dourados, ponta de aço e asinhas acima do colar; o azul e o vermelho crescem com a tier.</summary>
        public override void BuildModel(Transform socket, bool golden = false)
        {
            this.golden = golden;
            // Model tier; colours and extra parts unlock at tiers 1, 2, 3 and 4.
            int g = ModelGrade;
            int form = WeaponDetail.FormOf(variant, 41);   // 0 lança · 1 alabarda · 2 dois gumes

            Color wood = VoxelFactory.Hex("1c2030");
            Color leather = VoxelFactory.Hex("2a1a14");
            Color gild = golden ? VoxelFactory.Hex("fff1a8") : g >= 3 ? VoxelFactory.Hex("f0cc6a")
                : g >= 2 ? VoxelFactory.Hex("d9b75a") : g >= 1 ? VoxelFactory.Hex("a8864a") : VoxelFactory.Hex("d8ccb0");
            Color steel = golden ? Gold : VoxelFactory.Hex("c4d0e6");
            Color steelD = Color.Lerp(steel, VoxelFactory.Hex("1a2440"), 0.55f);
            Color edge = Color.Lerp(steel, Color.white, 0.45f);
            Color red = g >= 2 ? DRed : VoxelFactory.Hex("8a2a30");

            // cabo inteiro com duas empunhaduras de couro; na variante dois gumes o cabo
            // vai menos para trás, onde fica a outra ponta
            bool twin = form == 2;
            // The twin-headed form has a shorter butt (0.55 instead of 0.78) because the second
            // head sits there.
            float tail = twin ? 0.55f : 0.78f;
            // Centre and length are chosen so the shaft spans from −tail to 1.75. For example,
            // with the twin form, tail 0.55 gives centre 0.6 and length 2.3.
            VoxelFactory.Cube(socket, new Vector3(0f, 0f, (1.75f - tail) * 0.5f),
                new Vector3(0.085f, 0.085f, 1.75f + tail), wood, false, false);
            VoxelFactory.Cube(socket, new Vector3(0f, 0f, -0.04f), new Vector3(0.10f, 0.10f, 0.14f), leather, false, false);
            VoxelFactory.Cube(socket, new Vector3(0f, 0f, 0.50f), new Vector3(0.10f, 0.10f, 0.14f), leather, false, false);
            // anéis dourados ao longo do cabo (mais um a partir da tier 4)
            VoxelFactory.Cube(socket, new Vector3(0f, 0f, -tail + 0.12f), new Vector3(0.115f, 0.115f, 0.05f), gild, false, false);
            VoxelFactory.Cube(socket, new Vector3(0f, 0f, 0.80f), new Vector3(0.110f, 0.110f, 0.045f), gild, false, false);
            VoxelFactory.Cube(socket, new Vector3(0f, 0f, 1.62f), new Vector3(0.115f, 0.115f, 0.050f), gild, false, false);
            if (g >= 4)
                VoxelFactory.Cube(socket, new Vector3(0f, 0f, 1.20f), new Vector3(0.105f, 0.105f, 0.035f), gild, false, false);

            // colar dourado e, da tier 3, a gema azul
            VoxelFactory.Cube(socket, new Vector3(0f, 0f, 1.73f), new Vector3(0.13f, 0.17f, 0.12f), gild, false, false);
            if (g >= 3)
                VoxelFactory.Cube(socket, new Vector3(0f, 0f, 1.73f), new Vector3(0.14f, 0.06f, 0.06f), DBlue, true, false);

            // filetes escuros nas laterais, abaixo do colar (tier 1+)
            if (g >= 1)
                foreach (float x in new[] { -1f, 1f })
                    VoxelFactory.Cube(socket, new Vector3(x * 0.047f, 0f, 1.5f), new Vector3(0.012f, 0.05f, 0.24f), steelD, false, false);

            // o cabo sustenta a arma escolhida; as asinhas vão logo acima do colar
            if (form == 1)
                Halberd(socket, g, steel, steelD, edge, red);
            else
                Glaive(socket, 1.79f, 1f, g, steel, steelD, edge, red, twin ? 0.85f : 1f);
            // The wings shrink to 80% when the head is a halberd or the weapon is twin-headed.
            Wings(socket, 1.7f, 1f, g, steel, edge, twin || form == 1 ? 0.8f : 1f);

            // dois gumes: a segunda ponta, menor, atrás, com um par de asinhas próprio
            if (twin)
            {
                VoxelFactory.Cube(socket, new Vector3(0f, 0f, -tail - 0.02f),
                    new Vector3(0.120f, 0.150f, 0.100f), gild, false, false);
                // The rear head points backwards (dz −1) at 62% scale.
                Glaive(socket, -tail - 0.06f, -1f, g, steel, steelD, edge, red, 0.62f);
                Wings(socket, -tail + 0.02f, -1f, g, steel, edge, 0.55f);
            }
            else
            {
                // contrapeso: anel dourado e um ferrão de aço atrás
                VoxelFactory.Cube(socket, new Vector3(0f, 0f, -tail - 0.03f), new Vector3(0.075f, 0.075f, 0.10f), gild, false, false);
                VoxelFactory.Cube(socket, new Vector3(0f, 0f, -tail - 0.13f), new Vector3(0.050f, 0.050f, 0.12f), steel, false, false);
                VoxelFactory.Cube(socket, new Vector3(0f, 0f, -tail - 0.23f), new Vector3(0.024f, 0.024f, 0.09f), edge, false, false);
            }
        }

        /// <summary>Ponta de lança em camadas de aço com aresta clara; da tier 2 ganha o veio azul e
        /// o fio vermelho, da tier 4 as marcas vermelhas por baixo. <paramref name="dz"/> dá o sentido
        /// (+1 à frente, -1 atrás, na variante dois gumes) e <paramref name="k"/> a escala.</summary>
        void Glaive(Transform s, float z0, float dz, int g,
            Color steel, Color steelD, Color edge, Color red, float k)
        {
            // Maps a distance along the head to z. A negative dz mirrors it behind z0, and k
            // scales it.
            float Z(float d) { return z0 + dz * d * k; }

            VoxelFactory.Cube(s, new Vector3(0f, 0.03f * k, Z(0.20f)), new Vector3(0.050f, 0.27f * k, 0.40f * k), steel, false, false);
            VoxelFactory.Cube(s, new Vector3(0f, 0.06f * k, Z(0.52f)), new Vector3(0.045f, 0.22f * k, 0.30f * k), steel, false, false);
            VoxelFactory.Cube(s, new Vector3(0f, 0.10f * k, Z(0.76f)), new Vector3(0.040f, 0.15f * k, 0.20f * k), steel, false, false);
            VoxelFactory.Cube(s, new Vector3(0f, 0.14f * k, Z(0.92f)), new Vector3(0.035f, 0.07f * k, 0.14f * k), edge, false, false);
            VoxelFactory.Cube(s, new Vector3(0f, -0.10f * k, Z(0.35f)), new Vector3(0.056f, 0.04f * k, 0.66f * k), steelD, false, false);
            VoxelFactory.Cube(s, new Vector3(0f, 0.165f * k, Z(0.30f)), new Vector3(0.052f, 0.025f * k, 0.52f * k), edge, false, false);
            VoxelFactory.Cube(s, new Vector3(0f, 0.150f * k, Z(0.64f)), new Vector3(0.048f, 0.022f * k, 0.22f * k), edge, false, false);
            if (g >= 2)
            {
                VoxelFactory.Cube(s, new Vector3(0f, 0.02f * k, Z(0.40f)), new Vector3(0.058f, 0.018f * k, 0.56f * k), DBlue, true, false);
                VoxelFactory.Cube(s, new Vector3(0f, 0.135f * k, Z(0.24f)), new Vector3(0.056f, 0.012f * k, 0.36f * k), red, true, false);
            }
            else
                VoxelFactory.Cube(s, new Vector3(0f, 0.02f * k, Z(0.40f)), new Vector3(0.057f, 0.020f * k, 0.50f * k), steelD, false, false);
            if (g >= 4)
                for (int i = 0; i < 3; i++)
                    VoxelFactory.Cube(s, new Vector3(0f, (-0.14f - i * 0.015f) * k, Z(0.14f + i * 0.16f)),
                        new Vector3(0.040f, 0.05f * k, 0.07f * k), red, false, false);
        }

        /// <summary>Alabarda: ponta reta por cima do cabo, lâmina de machado de um lado e gancho
        /// inclinado do outro; da tier 2 ganha o veio azul e o fio vermelho.</summary>
        void Halberd(Transform s, int g, Color steel, Color steelD, Color edge, Color red)
        {
            VoxelFactory.Cube(s, new Vector3(0f, 0f, 2.02f), new Vector3(0.050f, 0.080f, 0.42f), steel, false, false);
            VoxelFactory.Cube(s, new Vector3(0f, 0f, 2.32f), new Vector3(0.040f, 0.050f, 0.24f), steel, false, false);
            VoxelFactory.Cube(s, new Vector3(0f, 0f, 2.50f), new Vector3(0.025f, 0.025f, 0.130f), edge, false, false);
            VoxelFactory.Cube(s, new Vector3(0f, 0.19f, 1.95f), new Vector3(0.045f, 0.30f, 0.36f), steel, false, false);
            VoxelFactory.Cube(s, new Vector3(0f, 0.36f, 1.95f), new Vector3(0.050f, 0.050f, 0.50f), edge, false, false);
            VoxelFactory.Cube(s, new Vector3(0f, 0.32f, 2.22f), new Vector3(0.045f, 0.10f, 0.10f), steel, false, false);
            VoxelFactory.Cube(s, new Vector3(0f, 0.32f, 1.68f), new Vector3(0.045f, 0.10f, 0.10f), steel, false, false);
            if (g >= 2)
            {
                VoxelFactory.Cube(s, new Vector3(0f, 0.18f, 1.95f), new Vector3(0.052f, 0.16f, 0.020f), DBlue, true, false);
                VoxelFactory.Cube(s, new Vector3(0f, 0.335f, 1.95f), new Vector3(0.054f, 0.012f, 0.42f), red, true, false);
            }
            else
            {
                VoxelFactory.Cube(s, new Vector3(0f, 0.18f, 1.95f), new Vector3(0.050f, 0.16f, 0.025f), steelD, false, false);
            }
            VoxelFactory.Cube(s, new Vector3(0f, -0.13f, 1.96f), new Vector3(0.045f, 0.16f, 0.070f), steelD, false, false);
            var fold = VoxelFactory.Cube(s, new Vector3(0f, -0.22f, 1.88f), new Vector3(0.040f, 0.06f, 0.17f), steel, false, false);
            fold.transform.localRotation = Quaternion.Euler(-30f, 0f, 0f);
        }

        /// <summary>Par de asinhas de aço: três varetas de cada lado, a maior com gema azul na ponta
        /// (tier 3+) e membranas entre elas (tier 1+).
        /// <paramref name="k"/> encolhe tudo (a variante dois gumes repete o par menor).</summary>
        void Wings(Transform s, float z, float dz, int g, Color steel, Color edge, float k)
        {
            Color glass = g >= 2 ? VoxelFactory.Hex("7a1a2a") : VoxelFactory.Hex("4a2a30");
            foreach (float sx in new[] { -1f, 1f })
                for (int i = 0; i < 3; i++)
                {
                    // The three rods fan at 34°, 50° and 66° and shorten from 0.36 to 0.22 (times
                    // k).
                    float a = (34f + i * 16f) * Mathf.Deg2Rad;
                    float len = (0.36f - i * 0.07f) * k;
                    // −dz × cos points the rods back away from the head, toward the grip, for
                    // either head.
                    Vector3 dir = new Vector3(0f, sx * Mathf.Sin(a), -dz * Mathf.Cos(a));
                    Vector3 root = new Vector3(0f, sx * 0.06f, z);
                    // The cube is centred halfway along its rod so it starts at the root.
                    var r = VoxelFactory.Cube(s, root + dir * len * 0.5f, new Vector3(0.040f, 0.045f, len),
                        i == 0 ? edge : steel, false, false);
                    r.transform.localRotation = Quaternion.LookRotation(dir, Vector3.right);
                    if (g >= 3 && i == 0)
                        VoxelFactory.Cube(s, root + dir * len, new Vector3(0.045f, 0.035f, 0.035f), DBlue, true, false);
                    if (g >= 1 && i < 2)
                    {
                        // membrana entre cada par de varetas
                        float a2 = (42f + i * 16f) * Mathf.Deg2Rad;
                        Vector3 dir2 = new Vector3(0f, sx * Mathf.Sin(a2), -dz * Mathf.Cos(a2));
                        var gm = VoxelFactory.Cube(s, root + dir2 * len * 0.42f,
                            new Vector3(0.018f, 0.070f * k, len * 0.7f), glass, false, false);
                        gm.transform.localRotation = Quaternion.LookRotation(dir2, Vector3.right);
                    }
                }
        }

        WeaponStow Stow
        {
            get
            {
                // The lookup is retried while the cache is still empty, so the first call before
                // the model exists does not store null for good.
                if (stowCache == null && owner != null && owner.model != null && owner.model.weaponSocket != null)
                    stowCache = owner.model.weaponSocket.GetComponent<WeaponStow>();
                return stowCache;
            }
        }

        /// <summary>Empurra a lança na mão para a frente (positivo) ou a recolhe (negativo)
        /// durante a estocada.</summary>
        void Thrust(float v)
        {
            var st = Stow;
            if (st != null) st.thrust = v;
        }

        /// <summary>Pose da estocada: aplica a pose dos braços e do tronco e aponta a lança na
        /// mira por um instante. <paramref name="tipDown"/> abaixa mais a ponta (graus).</summary>
        void PoseForward(Vector3 armR, Vector3 armL, Vector3 torso, float speed, float tipDown = 0f)
        {
            owner.Pose(armR, armL, torso, speed);
            var st = Stow;
            if (st != null)
            {
                // ponta à frente, seguindo a mira já no primeiro quadro do golpe
                st.wristGrip = Quaternion.Euler(-armR.x - 45f + tipDown, 0f, 0f);
                // The aim override lasts 0.7 s. Grip clears it sooner by setting lanceAimUntil to
                // 0.
                st.lanceAimUntil = Time.time + 0.7f;
                // The stow tip-down is the requested tip-down scaled by SwoopT (1.5) and capped at
                // 10°. For example, 4° gives 6° and 6° gives 9°.
                st.lanceTipDown = Mathf.Clamp(tipDown * SwoopT, 0f, 10f);
            }
        }

        /// <summary>Zera a pitada de mirada (o punho volta a levar a lança reta) — para os golpes
        /// que não estão mirando e para o fim de cada golpe.</summary>
        void Grip(Quaternion q)
        {
            var st = Stow;
            if (st != null)
            {
                st.wristGrip = q;
                st.lanceAimUntil = 0f;
            }
        }

        /// <summary>
        /// Dragon-form bonuses apply only while the supreme is active and dfPhase is 0. During the
        /// closing dive (phase 1), RM falls back to 1 and burns and fire trails stop, even though
        /// SupremeActive is still true.
        /// </summary>
        bool DragonForm { get { return SupremeActive && dfPhase == 0; } }
        /// <summary>
        /// Range multiplier for every reach, radius and length scaled by RM. For example, the basic
        /// finisher reaches 4.6 × 1.45 ≈ 6.67 in dragon form and 4.6 otherwise.
        /// </summary>
        float RM { get { return DragonForm ? 1.45f : 1f; } }

        // ---------- geometria do solo ----------

        static float Ground(Vector3 p)
        {
            // With no ground function set, the point's own height counts as the ground.
            return GameBounds.GroundAt != null ? GameBounds.GroundAt(p.x, p.z) : p.y;
        }

        static Vector3 OnGround(Vector3 p)
        {
            float g = Ground(p);
            // Snaps to the ground only when the sample is a number and lies within 4 units of p.y.
            // Points over pits or high in the air keep their own height.
            if (!float.IsNaN(g) && Mathf.Abs(g - p.y) < 4f) p.y = g;
            return p;
        }

        void BurnAll(IEnumerable<Fighter> hit, float dps, float sec)
        {
            if (hit == null) return;
            foreach (var f in hit)
                if (f != null && f.IsAlive && !f.remotePlayer && !f.remoteMob)
                    f.Burn(dps, sec, owner);
        }

        // chão em fogo azul: dano periódico em área ou em linha
        IEnumerator FireArea(Vector3 c, float r, float dur, HitInfo tick)
        {
            Fx.Magic(13, c, Vector3.forward, r, dur, DBlue);   // magia de fogo sobre o chão
            float t = 0f;
            while (t < dur)
            {
                // The first tick lands 0.5 s after the start, not at once. For example, dur 4
                // gives 8 ticks.
                yield return new WaitForSeconds(0.5f);
                t += 0.5f;
                // Stops ticking if the owner is gone or dead, even though the visual effect was
                // already spawned for the full duration.
                if (owner == null || !owner.IsAlive) yield break;
                Combat.Radial(owner, c, r, tick);
            }
        }

        IEnumerator FireLine(Vector3 from, Vector3 dir, float len, float width, float dur, HitInfo tick)
        {
            from = OnGround(from);
            Fx.Magic(12, from, dir, len, dur, DBlue);          // coluna de fogo do caminho
            float t = 0f;
            while (t < dur)
            {
                yield return new WaitForSeconds(0.5f);
                t += 0.5f;
                if (owner == null || !owner.IsAlive) yield break;
                Combat.Line(owner, from, dir, len, width, tick);
            }
        }

        /// <summary>
        /// FireArea and FireLine tick every 0.5 s, so half the dps per tick keeps the rate at dps
        /// per second. For example, 6 dps gives 3 per tick.
        /// </summary>
        HitInfo FireTick(float dps) { return H(dps * 0.5f); }

        void Embers(Vector3 at, int n, float spread, float up)
        {
            for (int i = 0; i < n; i++)
            {
                Vector3 off = Random.insideUnitSphere * spread;
                // Every fourth ember (i = 3, 7, …) is a red spark instead of blue.
                bool red = i % 4 == 3;
                Fx.Mote(at + off, Vector3.up * Random.Range(up * 0.5f, up) + off * 2f,
                    red ? new Color(1f, 0.75f, 0.70f) : DCore, red ? DRed : DBlue, Random.Range(0.06f, 0.13f), Random.Range(0.35f, 0.7f), -1f);
            }
        }

        // ===== ataque 1 · as 3 estocadas =====
        protected override IEnumerator Basic(int step)
        {
            Vector3 dir = LockAim();
            // Step 2 is the third thrust of the combo. It gets the longer reach, bigger dash,
            // impact and fire trail.
            bool fin = step == 2;
            owner.actionMove = 0.25f;

            // Base reach is 4.1, or 4.6 on the finisher, before RM.
            float len = (fin ? 4.6f : 4.1f) * RM;
            PoseForward(new Vector3(-8f, -26f, 0f), new Vector3(-55f, 25f, 0f), new Vector3(4f, 26f, 0f), 50f, 3f);
            // A negative thrust pulls the lance back for the wind-up before the forward stab.
            Thrust(-0.32f);
            yield return W(fin ? 0.11f : 0.07f);
            PoseForward(new Vector3(-48f, 12f, 0f), new Vector3(-62f, 8f, 0f),
                new Vector3(14f, -12f, 0f), 95f, 4f);
            Thrust(fin ? 0.85f : 0.55f);
            owner.Dash(dir * (fin ? 11f : 5.5f), fin ? 0.12f : 0.06f);
            Sfx.Play(Snd.Slash, 0.85f, fin ? 0.85f : step == 0 ? 1.3f : 1.18f);

            Vector3 c = Pos + Vector3.up * 0.95f;
            Vector3 tip = c + dir * len;
            Fx.Line(c, dir, len, Color.Lerp(DBlue, Color.white, 0.45f));   // rastro da ponta
            Fx.Burst(tip, DBlue, fin ? 10 : 5, 4f, 0.08f, 0.25f, 0f, 0.6f, DDeep);
            if (fin || step == 1)
                Fx.Sparks(tip, dir, DRed, fin ? 6 : 3, 12f, 0.4f, 0.2f);
            if (fin)
                Fx.GlowAt(tip, DBlue, 7f, 1.8f, 0.2f);

            HashSet<Fighter> hit = new HashSet<Fighter>();
            // The line starts at the feet-level position while the visual trail starts at chest
            // height (0.95 up). The two are aligned only in direction.
            Combat.Line(owner, Pos, dir, len, 0.95f, H(fin ? 13f : 8f, fin ? 0.3f : 0.15f, impact: fin),
                fin ? 9f : 4f, hit);
            if (DragonForm)
            {
                BurnAll(hit, 4f, 3f);
                // Only the finisher in dragon form leaves a fire line. It starts 0.6 ahead so it
                // does not cover the owner's own feet.
                if (fin) RunSide(FireLine(Pos + dir * 0.6f, dir, len, 0.9f, 2.5f, FireTick(5f)));
            }
            yield return Recover(fin ? 0.22f : 0.14f);
        }

        // ===== Estocada Dracônica · investida, rajada de perfurações e super perfuração =====
        protected override IEnumerator Skill1()
        {
            // The aim is pulled toward a target within RiseR × RM (11, or 15.95 in dragon form),
            // inside a 30° cone.
            Vector3 dir = LockAimAssist(RiseR * RM, 30f);               // puxa a mira para o alvo
            owner.actionMove = 0f;
            owner.superArmor = true;
            // Keeps any longer invulnerability already running; this only guarantees at least 0.3
            // s.
            owner.invuln = Mathf.Max(owner.invuln, 0.30f);

            // prepara a investida com a lança recolhida
            PoseForward(new Vector3(-10f, -30f, 0f), new Vector3(-55f, 28f, 0f), new Vector3(8f, 30f, 0f), 45f, 2f);
            Thrust(-0.45f);
            Sfx.Play(Snd.UltCharge, 0.45f, 1.5f);
            Fx.GlowAt(Pos + Vector3.up + dir * 1.6f, DBlue, 7f, 2f, 0.3f);
            for (int i = 0; i < 6; i++)
            {
                Vector3 off = Random.onUnitSphere * 1.3f;
                Fx.Mote(Pos + Vector3.up + dir * 1.8f + off, -off * 4f, DCore,
                    i % 3 == 0 ? DRed : DBlue, 0.08f, 0.22f, 0f);
            }
            yield return W(0.16f);

            // investida para a frente, lança à frente
            PoseForward(new Vector3(-50f, 12f, 0f), new Vector3(-64f, 8f, 0f),
                new Vector3(18f, -12f, 0f), 110f, 4f);
            Thrust(0.6f);
            Sfx.Play(Snd.Dash, 1f, 1.2f);
            Sfx.Play(Snd.Wind, 0.6f, 1.4f);
            Vector3 start = Pos;

            // para um pouco antes do inimigo mais próximo (sem inimigo, a distância base)
            Fighter target = Combat.NearestEnemy(owner, RiseR * RM);
            float forwardDist = 7.5f * RM;
            if (target != null)
            {
                // Stops 2.2 short of the target, clamped to 1.5–9.5 × RM. For example, an enemy 8
                // away gives a 5.8 dash. With no enemy, the dash is 7.5 × RM.
                float d = Combat.Flat(target.transform.position - Pos).magnitude - 2.2f;
                forwardDist = Mathf.Clamp(d, 1.5f, 9.5f * RM);
            }

            float dur = 0.24f;
            // Speed is distance over 0.24 s. For example, the base 7.5 gives 31.25 units/s.
            owner.Dash(dir * (forwardDist / dur), dur);
            float t = 0f;
            float ghost = 0f;
            int gi = 0;
            HashSet<Fighter> dashHit = new HashSet<Fighter>();
            while (t < dur)
            {
                t += Time.deltaTime;
                ghost -= Time.deltaTime;
                if (ghost <= 0f)
                {
                    ghost = 0.04f;
                    Fx.Afterimage(owner.model, gi++ % 2 == 0 ? DBlue : DDeep, 0.22f, 0.7f, 0.85f);
                }
                // The same dashHit set is passed on every frame of the dash, so fighters already
                // in it count as already hit.
                Combat.Line(owner, Pos - dir * 0.4f, dir, 2.6f * RM, 1.15f, H(4f, 0.12f), 3f, dashHit);
                yield return null;
            }
            owner.StopDash();

            // rajada de seis perfurações rápidas, alternando alto e baixo
            for (int i = 0; i < 6; i++)
            {
                bool high = i % 2 == 0;
                PoseForward(new Vector3(-14f, -24f, 0f), new Vector3(-55f, 26f, 0f),
                    new Vector3(6f, 24f, 0f), 120f, high ? 0f : 6f);
                Thrust(-0.35f);
                yield return W(0.045f);
                PoseForward(new Vector3(-52f, 10f, 0f), new Vector3(-66f, 6f, 0f),
                    new Vector3(16f, -12f, 0f), 160f, high ? 0f : 6f);
                Thrust(0.9f);
                // (i % 3 − 1) cycles −1, 0, 1, so each stab is shifted sideways by −0.25, 0 or
                // +0.25 from the aim line.
                Vector3 offset = Vector3.Cross(Vector3.up, dir) * (i % 3 - 1) * 0.25f;
                Vector3 from = Pos + Vector3.up * (high ? 1.15f : 0.8f) + offset;
                Fx.Line(from, dir, 3f * RM, high ? DCore : DBlue);
                Fx.Sparks(from + dir * 2.8f * RM, dir, i % 3 == 0 ? DRed : DBlue, 4, 14f, 0.5f, 0.18f);
                Fx.GlowAt(from + dir * 2.6f * RM, DBlue, 4f, 1.2f, 0.08f);
                Sfx.Play(Snd.Slash, 0.6f, 1.25f + i * 0.04f);
                // Each stab uses a fresh set, so one target can take all six stabs.
                HashSet<Fighter> stabHit = new HashSet<Fighter>();
                Combat.Line(owner, Pos - dir * 0.3f, dir, 3.2f * RM, 1.2f, H(4f, 0.12f), 2f, stabHit);
                if (stabHit.Count > 0)
                {
                    Sfx.Play(Snd.Hit, 0.5f, 1.3f);
                    if (DragonForm)
                        BurnAll(stabHit, 4f, 3f);
                }
                yield return W(0.05f);
            }

            // super perfuração final, que empurra longe
            PoseForward(new Vector3(-8f, -26f, 0f), new Vector3(-55f, 25f, 0f), new Vector3(6f, 28f, 0f), 90f, 3f);
            Thrust(-0.3f);
            yield return W(0.06f);
            PoseForward(new Vector3(-50f, 12f, 0f), new Vector3(-64f, 8f, 0f),
                new Vector3(20f, -14f, 0f), 140f, 4f);
            Thrust(1f);
            float len = 6.2f * RM;
            Vector3 c = Pos + Vector3.up * 0.95f;
            Vector3 tip = c + dir * len;
            Fx.Line(c, dir, len, DCore);
            Fx.Shot(1, c, dir, len, DBlue, 0.9f, 0.3f);
            Fx.Shockwave(OnGround(Pos + dir * len * 0.7f), 2.6f, DBlue, 1.1f);
            Fx.Impact(tip, dir, DBlue, 1.3f, 2);
            Fx.Sparks(tip, dir, DRed, 12, 18f, 0.5f, 0.3f);
            Fx.Burst(tip, DBlue, 14, 7f, 0.12f, 0.45f, 0f, 0.6f, DRed);
            Fx.GlowAt(tip, DBlue, 12f, 3f, 0.35f);
            Fx.HitStop(0.06f, 0.04f);
            Fx.Shake(0.5f, 0.2f);
            Sfx.Play(Snd.HeavyHit, 1f, 1.1f);
            Sfx.Play(Snd.Explosion, 0.5f, 1.3f);

            HashSet<Fighter> finHit = new HashSet<Fighter>();
            Combat.Line(owner, Pos, dir, len, 1.4f, H(22f, 0.45f, 3f, true), 18f, finHit);
            if (DragonForm)
            {
                BurnAll(finHit, 5f, 3f);
                // The fire line runs from where the dash began to the end of the final stab, so it
                // covers the whole path.
                RunSide(FireLine(start, dir, Combat.Flat(Pos - start).magnitude + len, 1.1f, 3.5f, FireTick(6f)));
            }
            // Super armor is dropped before the 0.28 s recovery, so the recovery can be
            // interrupted.
            owner.superArmor = false;
            yield return W(0.28f);
        }

        // ===== Perfuração do Dragão · sobe com asas e mergulha até o ponto mirado =====
        protected override IEnumerator Skill2()
        {
            Grip(Quaternion.identity);
            owner.actionMove = 0f;
            owner.superArmor = true;

            // escolhe o ponto-alvo e vira para ele
            Vector3 point;
            // The target point is chosen within RiseR. That range is not scaled by RM, unlike the
            // radius and pierce reach used below.
            CastTarget(RiseR, RiseR, 7f, out point);
            Vector3 toPt = Combat.Flat(point - Pos);
            // The owner turns only when the point is more than 0.2 away horizontally (squared
            // 0.04). Otherwise the current facing is kept.
            if (toPt.sqrMagnitude > 0.04f)
            {
                owner.facing = toPt.normalized;
                owner.lockFacing = true;
            }
            Vector3 dir = Combat.Flat(owner.facing).normalized;

            // sobe do chão abrindo as asas e a lança, até parar no alto, pairando
            SpectralWing[] wings = SpawnWings();
            owner.Pose(new Vector3(-150f, 10f, 0f), new Vector3(-140f, -10f, 0f), new Vector3(-10f, 0f, 0f), 40f);
            Sfx.Play(Snd.WingOpen, 0.9f, 0.85f);
            Sfx.Play(Snd.Wind, 0.7f, 1.1f);
            Fx.Ring(Pos, 0.4f, DBlue, 28, 8f, 0.1f, 0.22f, 0.4f);
            Embers(Pos + Vector3.up * 0.3f, 8, 0.6f, 6f);

            float t = 0f;
            float ghost = 0f;
            float flapT = 0f;
            while (t < 0.82f)
            {
                float dt = Time.deltaTime;
                t += dt;
                ghost -= dt;
                flapT += dt;
                // subida com batidas fortes; perto do teto plana e aponta a lança para o alvo
                FlapWings(wings, flapT, Mathf.Clamp01(t / 0.15f), t < 0.42f ? 9f : 6f);
                if (t < 0.42f)
                    owner.vy = 13f * (1f - (t / 0.42f)) + 2f;
                else
                {
                    owner.vy = Mathf.Sin(flapT * 12f) * 0.6f;       // plana antes do mergulho
                    // True only within about 1.5 frames after 0.42 s, so the wind-up pose and
                    // sound play once and not every frame of the hover.
                    if (t - 0.42f < Time.deltaTime * 1.5f)
                    {
                        // só no primeiro quadro da planagem
                        PoseForward(new Vector3(-12f, -28f, 0f), new Vector3(-55f, 26f, 0f),
                            new Vector3(10f, 26f, 0f), 60f);
                        Thrust(-0.5f);
                        Sfx.Play(Snd.UltCharge, 0.5f, 1.4f);
                    }
                    Fx.GlowAt(Pos + Vector3.up + owner.facing * 1.5f, DBlue, 5f, 1.4f, 0.06f);
                }
                if (ghost <= 0f)
                {
                    ghost = 0.07f;
                    Embers(Pos + Vector3.up * 1.2f, 2, 0.6f, 2f);   // brasas em volta
                }
                yield return null;
            }

            // ===== despenca na direção do alvo (desce, avança e aponta a lança para baixo) =====
            Vector3 start = Pos + Vector3.up * 0.9f;
            Vector3 to = (point + Vector3.up * 0.4f) - start;
            Vector3 dDir = to.normalized;
            float dive = 0.26f;
            var st = Stow;
            PoseForward(new Vector3(-52f, 10f, 0f), new Vector3(-66f, 6f, 0f), new Vector3(24f, -10f, 0f), 140f);
            // a ponta acompanha o ângulo da descida
            if (st != null)
            {
                st.lanceAimUntil = Time.time + 0.6f;
                // The tip dips by the angle between the dive and the horizontal, capped at 70°. A
                // steep drop points the lance almost straight down.
                st.lanceTipDown = Mathf.Clamp(Vector3.Angle(Combat.Flat(dDir), dDir), 0f, 70f);
            }
            Thrust(0.9f);
            Sfx.Play(Snd.Dash, 1f, 0.8f);
            Sfx.Play(Snd.Wind, 0.9f, 0.7f);
            // The horizontal part of the dash covers the flat distance to the point in exactly
            // 0.26 s. The vertical part comes from vy below.
            owner.Dash(Combat.Flat(to) / dive, dive);

            t = 0f;
            ghost = 0f;
            HashSet<Fighter> pierced = new HashSet<Fighter>();
            while (t < dive + 0.25f)
            {
                float dt = Time.deltaTime;
                t += dt;
                ghost -= dt;
                flapT += dt;
                FlapWings(wings, flapT, 1f, 2f);
                // Falls at least 8 units/s, faster when the drop is steeper than that over 0.26 s.
                owner.vy = Mathf.Min(-8f, to.y / dive);
                if (ghost <= 0f) { ghost = 0.035f; Fx.Afterimage(owner.model, DBlue, 0.22f, 0.6f, 0.9f); }
                // perfura o caminho do mergulho, do céu até o chão
                Combat.Line(owner, Pos - dDir * 0.5f, Combat.Flat(dDir).sqrMagnitude > 0.01f ? Combat.Flat(dDir).normalized : dir,
                    2.8f * RM, 1.3f, H(8f, 0.2f, 2f), 5f, pierced);
                // Landing is ignored for the first 0.08 s so the frame the dive starts on does not
                // count as touching down. The loop also ends after dive + 0.25 s regardless.
                if (t > 0.08f && owner.Grounded) break;
                yield return null;
            }
            owner.StopDash();
            Fx.Line(start, dDir, to.magnitude, DCore);      // rasgo do mergulho
            Fx.Shot(1, start, dDir, to.magnitude, DBlue, 0.9f, 0.3f);
            // The impact is placed 0.8 ahead of where the owner actually landed, which may not be
            // exactly the chosen point.
            Vector3 impactH = OnGround(Pos + dir * 0.8f);   // cai imediatamente à frente, no chão

            // explode sobre a área (onda, coluna, fogo azul e dano)
            float R = 3.8f * RM;
            Fx.Shockwave(impactH, R * 1.2f, DBlue, 1.3f);
            Fx.Ground(impactH, R * 0.8f, DBlue, 2f, 1);
            Fx.Pillar(impactH, DBlue, 7f, 1.4f, 0.4f);
            Fx.Impact(impactH, Vector3.up, DBlue, 1.3f, 2);
            Fx.Burst(impactH + Vector3.up * 0.3f, DBlue, 20, 9f, 0.14f, 0.6f, 6f, 1f, DRed);
            Fx.Sparks(impactH + Vector3.up * 0.2f, Vector3.up, DRed, 12, 13f, 0.8f, 0.3f);
            Fx.GlowAt(impactH + Vector3.up, DBlue, 14f, 3f, 0.6f);
            Fx.HitStop(0.07f, 0.04f);
            Fx.Shake(0.75f, 0.3f);
            Sfx.Play(Snd.Land, 1f, 0.8f);
            Sfx.Play(Snd.Explosion, 0.8f, 0.9f);
            ArenaBuilder.I?.Ripple(impactH, R + 2f, 0.5f);

            HashSet<Fighter> endHit = new HashSet<Fighter>();
            Combat.Radial(owner, impactH, R, H(20f, 0.5f, 6f, true), 10f, endHit);
            BurnAll(endHit, 4f, 3f);
            // Fighters pierced on the way down get a weaker burn than those in the blast. A
            // fighter in both sets gets both calls.
            BurnAll(pierced, 3f, 3f);
            RunSide(FireArea(impactH, R * 0.95f, 4f, FireTick(6f)));

            owner.superArmor = false;
            owner.lockFacing = false;
            RunSide(FoldWings(wings));
            yield return W(0.30f);
            // The grip is reset after the recovery so the lance stays straight for the next
            // action.
            Grip(Quaternion.identity);
        }

        // asas espectrais de salto: brotam do dorso em repouso,
        // abrem junto com a subida e, na descida, encolhem e desaparecem
        SpectralWing[] SpawnWings()
        {
            Transform torso = owner != null && owner.model != null ? owner.model.torso : null;
            // With no torso there is nothing to attach to. An empty array keeps FlapWings and
            // FoldWings working without null checks on the caller's side.
            if (torso == null) return new SpectralWing[0];
            var w = new SpectralWing[2];
            // The wings are built inside NetSync.Local.
            using (NetSync.Scope sc = NetSync.Local())
                for (int i = 0; i < 2; i++)
                {
                    float sx = i == 0 ? -1f : 1f;
                    // nas costas, deitadinhas para trás, já abaixando um pouco a ponta
                    Quaternion down = Quaternion.Euler(-66f, 0f, 0f) * Quaternion.Euler(0f, sx * -28f, 0f);
                    w[i] = SpectralWing.Build(torso, new Vector3(sx * 0.13f, 0.45f, -0.25f), down, sx, 2.1f, 1f, 4);
                    w[i].scaleMul = 1.1f;
                    // Backstop in case the dive is cut short; the fold normally destroys them sooner.
                    Destroy(w[i].gameObject, 3f);
                    // Starts folded at zero openness with a first drive step of zero time, so the
                    // wings appear closed before the rise opens them.
                    w[i].Drive(0f, 0f, 8f, 30f);
                }
            return w;
        }

        // bate as asas: rápido quando em marcha, batidas lentas e mais fechadas quando devagar
        static void FlapWings(SpectralWing[] w, float time, float open, float speed)
        {
            if (w == null) return;
            float dt = Time.deltaTime;
            // Below speed 3, the wings switch to slow, narrower beats: 72% of the openness at rate
            // 7. Faster speeds map 5–9 onto rates 24–40. For example, speed 6 gives rate 28.
            bool slow = speed < 3f;
            float rate = slow ? 7f : Mathf.Lerp(24f, 40f, Mathf.Clamp01((speed - 5f) / 4f));
            float o = slow ? open * 0.72f : open;
            for (int i = 0; i < w.Length; i++)
            {
                if (w[i] == null) continue;
                w[i].Drive(dt, o, slow ? 3f : speed, rate);
                w[i].Shed(dt, slow ? 30f : 16f);
            }
        }

        /// <summary>Fecha as asas encostando no corpo, desfaz em partículas e destrói.</summary>
        IEnumerator FoldWings(SpectralWing[] w)
        {
            float t = 0f;
            // The burst plays once at the start of the fold and again just before the wings are
            // destroyed.
            if (w != null)
                foreach (var x in w)
                    if (x != null) x.Burst(2);
            while (t < 0.35f)
            {
                float dt = Time.deltaTime;
                t += dt;
                if (w != null)
                    foreach (var x in w)
                    {
                        if (x == null) continue;
                        // Time runs 1.4× faster here so the fold completes within the 0.35 s loop.
                        x.Drive(dt * 1.4f, 0f, 5f, 8f);     // recolhe encostando no corpo
                        x.Shed(dt, 20f);
                    }
                yield return null;
            }
            if (w != null)
                foreach (var x in w)
                    if (x != null) { x.Burst(2); Destroy(x.gameObject); }
        }

        // ===== skill-árvore (sem gate de supremo) =====
        protected override IEnumerator KitOverride(KitSkill k)
        {
            // Kit skills are matched by their exact name. Any other name, or a null skill, returns
            // null.
            if (k == null) return null;
            switch (k.name)
            {
                case "Lança Espectral": return SpectralLance(k);
                case "Bafo do Dragão": return DragonBreath(k);
                case "Coração do Dragão": return DragonHeart(k);
            }
            return null;
        }

        /// <summary>
        /// None of the three kit overrides asks for the aiming step; each reads its own direction
        /// when it starts.
        /// </summary>
        protected override bool KitOverrideAims(KitSkill k) { return false; }

        /// <summary>Esconde a lança da mão enquanto ela voa e, no fim, a devolve com um brilho.</summary>
        IEnumerator HideLance(float sec)
        {
            Transform sock = owner != null && owner.model != null ? owner.model.weaponSocket : null;
            if (sock == null) yield break;
            var hidden = new List<Renderer>();
            foreach (var r in sock.GetComponentsInChildren<Renderer>())
                if (r != null && r.enabled) { r.enabled = false; hidden.Add(r); }
            float t = 0f;
            while (t < sec && owner != null && owner.IsAlive)
            {
                t += Time.deltaTime;
                yield return null;
            }
            foreach (var r in hidden)
                if (r != null) r.enabled = true;
            // The return glow and sound play only if the owner is still alive. The renderers are
            // re-enabled either way.
            if (owner != null && owner.IsAlive)
            {
                Vector3 p = sock.position;
                Fx.GlowAt(p, DBlue, 6f, 2f, 0.3f);
                for (int i = 0; i < 6; i++)
                    Fx.Mote(p + Random.insideUnitSphere * 0.5f, Random.insideUnitSphere * 1.5f,
                        DCore, DBlue, 0.07f, 0.35f, 0f);
                Sfx.Play(Snd.Rune, 0.4f, 1.5f);
            }
        }

        /// <summary>Lança Espectral (Q): arremessa a lança num projétil espectral que perfura
        /// todos no corredor ao longo do voo e, no fim, dá um golpe em cada atingido; na Forma
        /// Dracônica queima e deixa rastro de fogo azul.</summary>
        IEnumerator SpectralLance(KitSkill k)
        {
            Vector3 dir = LockAimAssist(k.size, 25f);
            owner.actionMove = 0f;
            owner.superArmor = true;

            // prepara o arremesso
            owner.Pose(new Vector3(-160f, -20f, 10f), new Vector3(-70f, 30f, -20f),
                new Vector3(-6f, 35f, 0f), 40f);
            Grip(Quaternion.Euler(-90f, 0f, 0f));
            Sfx.Play(Snd.UltCharge, 0.4f, 1.6f);
            Fx.GlowAt(Pos + Vector3.up * 2f, DBlue, 6f, 1.6f, 0.3f);
            yield return W(0.22f);

            // gira no sentido da mira e arremessa; o golpe dura o voo
            owner.Pose(new Vector3(-70f, 15f, 0f), new Vector3(-30f, -20f, -20f),
                new Vector3(18f, -25f, 0f), 120f);
            Sfx.Play(Snd.HeavySwing, 1f, 1.3f);
            Sfx.Play(Snd.Wind, 0.8f, 1.2f);
            // Flight reach is 1.2 × the kit size, times RM. For example, size 10 gives 12, or 17.4
            // in dragon form.
            float L = k.size * 1.2f * RM;                 // alcance do voo
            float fly = 0.6f;                             // tempo de voo até o fim
            Vector3 from = Pos + Vector3.up * 1.4f + dir * 0.6f;
            Fx.Magic(11, from, dir, L, fly, DBlue);       // projétil espectral
            Fx.Shockwave(OnGround(Pos + dir), 2f, DBlue, 0.7f);
            RunSide(HideLance(fly + 0.25f));

            HashSet<Fighter> hit = new HashSet<Fighter>();
            // perfuração ao longo do voo: cada corpo no corredor toma o golpe e solta faíscas
            Dictionary<Fighter, int> drills = new Dictionary<Fighter, int>();
            HitInfo hi = H(k.dmg * 0.6f, 0.2f, 0.5f, true);
            float t = 0f, tick = 0f;
            while (t < fly)
            {
                t += Time.deltaTime;
                tick -= Time.deltaTime;
                // The spear's front moves linearly from 0 to L over the 0.6 s flight.
                float frontier = L * Mathf.Clamp01(t / fly);
                if (tick <= 0f)
                {
                    tick = 0.04f;
                    HashSet<Fighter> skip = new HashSet<Fighter>();
                    foreach (var kv in drills)
                        if (kv.Value >= 9) skip.Add(kv.Key);          // no máximo 9 batidas por corpo
                    // Only the last 7.5 units behind the front are checked, plus 1.6 ahead of it.
                    // Early in the flight, the whole distance so far is checked.
                    float halo = Mathf.Min(frontier, 7.5f);           // trecho atrás da ponta
                    HashSet<Fighter> td = new HashSet<Fighter>(skip);
                    Combat.Line(owner, from + dir * (frontier - halo), dir, halo + 1.6f, 2.6f, hi, 3f, td);
                    int fresh = 0;
                    foreach (var f in td)
                        if (!skip.Contains(f))
                        {
                            // A missing key yields 0, so the first hit stores 1.
                            int pm; drills.TryGetValue(f, out pm);
                            drills[f] = pm + 1; hit.Add(f); fresh++;
                            // The spark colour alternates by the previous hit count: blue on even
                            // counts, red on odd.
                            Fx.Sparks(f.transform.position + Vector3.up, dir, pm % 2 == 0 ? DBlue : DRed, 4, 12f, 0.7f, 0.15f);
                        }
                    if (fresh > 0)
                    {
                        Fx.HitStop(0.015f, 0.04f);
                        Sfx.Play(Snd.Hit, 0.55f, 1.2f + Random.value * 0.2f);
                    }
                    // partículas girando atrás da ponta, conforme o voo
                    Vector3 axis = Vector3.Cross(dir, Vector3.up).normalized;
                    Vector3 tip = from + dir * frontier;
                    for (int i = 0; i < 3; i++)
                    {
                        // 2.09 rad is about 120°, so the three motes sit evenly around the flight
                        // axis and spin at 22 rad/s.
                        Vector3 off = Quaternion.AngleAxis((t * 22f + i * 2.09f) * Mathf.Rad2Deg, dir) * axis * 1.1f;
                        Fx.Mote(tip - dir * (1.5f + i) + off, -dir * 3f + off * 2f,
                            DCore, i == 0 ? DRed : DBlue, 0.14f, 0.30f, 0f);
                    }
                }
                yield return null;
            }
            foreach (Fighter f in hit)
                if (f != null && f.IsAlive) HitOne(f, H(k.dmg * 0.9f, 0.35f, 2f, true), dir * 6f);   // golpe final na direção do voo
            Vector3 end = from + dir * L;
            Fx.Burst(end, DBlue, 14, 7f, 0.12f, 0.5f, 0f, 0.6f, DRed);
            Fx.GlowAt(end, DBlue, 10f, 2.4f, 0.3f);
            if (DragonForm)
                BurnAll(hit, 5f, 3f);
            if (DragonForm) RunSide(FireLine(from, dir, L, 1.1f, 3.5f, FireTick(6f)));

            owner.superArmor = false;
            owner.Pose(new Vector3(-50f, 10f, 0f), new Vector3(-30f, -10f, -20f),
                new Vector3(6f, -5f, 0f), 40f);
            yield return W(0.22f);
            Grip(Quaternion.identity);
        }

        /// <summary>Bafo do Dragão (E): duas passadas largas de meio arco, de um lado e de volta,
        /// cada uma deixando trilhas de fogo azul em leque. Depois um salto curto com corte final,
        /// um dragãozinho espectral que sobe do ponto e fogo na área.</summary>
        IEnumerator DragonBreath(KitSkill k)
        {
            Vector3 dir = LockAim();
            owner.actionMove = 0.1f;
            owner.superArmor = true;
            float R = k.size * RM;                    // alcance do arco e do leque de fogo
            // At least one fire trail and at least 1 dps, even when the kit values are zero or
            // negative.
            int trails = Mathf.Max(1, k.count);
            float dps = Mathf.Max(1f, k.val);
            HashSet<Fighter> hit = new HashSet<Fighter>();

            // ===== duas passadas de meio arco: para um lado e de volta =====
            for (int pass = 0; pass < 2; pass++)
            {
                // The first pass sweeps from one side and the second comes back from the other
                // side.
                float side = pass == 0 ? 1f : -1f;            // alterna o lado da passada
                owner.Pose(new Vector3(-95f, 80f * side, 0f), new Vector3(-80f, 60f * side, 0f),
                    new Vector3(0f, 45f * side, 0f), 70f);        // corpo arqueado para o lado
                Grip(Quaternion.Euler(90f, 0f, 0f));          // lança deitada no lado
                if (pass == 0) Sfx.Play(Snd.Fireball, 0.6f, 1.2f);
                yield return W(pass == 0 ? 0.10f : 0.06f);
                // passada de meio arco para o outro lado
                owner.Pose(new Vector3(-95f, -85f * side, 0f), new Vector3(-80f, -60f * side, 0f),
                    new Vector3(10f, -45f * side, 0f), 140f);
                owner.Dash(dir * 4f, 0.06f);
                Sfx.Play(Snd.HeavySwing, 1f, 1.1f + pass * 0.08f);
                Sfx.Play(Snd.Fireball, 0.8f, 0.85f + pass * 0.1f);

                Vector3 apex = Pos + Vector3.up * 1.0f;
                // arco da lança e o fogo em leque que ele espalha
                Fx.SlashArc(apex, dir, R, 170f, new Color(DBlue.r, DBlue.g, DBlue.b, 0.85f), 1f, side < 0f, 0.5f);
                Fx.SlashArc(apex, dir, R * 0.94f, 160f, new Color(DRed.r, DRed.g, DRed.b, 0.6f), 1.05f, side < 0f, 0.12f);
                for (int i = 0; i < 10; i++)
                {
                    // Ten motes spread evenly across −80°..80° in front.
                    float a = Mathf.Lerp(-80f, 80f, i / 9f);
                    Vector3 v = Quaternion.Euler(0f, a, 0f) * dir;
                    Fx.Mote(apex + v * R * Random.Range(0.4f, 0.95f), v * Random.Range(5f, 9f) + Vector3.up * 1.5f,
                        DCore, i % 4 == 0 ? DRed : DBlue, Random.Range(0.12f, 0.24f), 0.45f, -1f);
                }
                // dano do arco amplo e queimadura
                HashSet<Fighter> sweep = new HashSet<Fighter>();
                // The arc is a fresh set for each pass, so the same target can be hit once on each
                // pass.
                Combat.Arc(owner, Pos, dir, R, 85f, H(k.dmg * 0.6f, 0.2f, 0.5f, true), 4f, sweep, 0.5f);
                BurnAll(sweep, 4f, 3f);
                foreach (Fighter f in sweep) hit.Add(f);
                if (sweep.Count > 0) Fx.HitStop(0.03f, 0.04f);
                // trilhas de fogo distribuídas em leque à frente
                for (int i = 0; i < trails; i++)
                {
                    // Trails fan evenly over −40°..40°, skewed 8° toward the side of the pass. For
                    // example, three trails on the first pass go to −32°, 8° and 48°. A single
                    // trail goes straight ahead.
                    float a = trails == 1 ? 0f : Mathf.Lerp(-40f, 40f, i / (float)(trails - 1)) + side * 8f;
                    Vector3 dd = Quaternion.Euler(0f, a, 0f) * dir;
                    RunSide(FireLine(Pos + dd * 0.8f, dd, R * 1.1f, 0.9f, 4f, FireTick(dps)));
                }
                yield return W(0.06f);
            }

            // ===== salto curto, aperta e desce cortando, fogo na área =====
            owner.Pose(new Vector3(-20f, 30f, 0f), new Vector3(-30f, 20f, 0f), new Vector3(25f, 20f, 0f), 70f);
            Grip(Quaternion.Euler(60f, 0f, 0f));          // lança apontada para cima-frente ao saltar
            Sfx.Play(Snd.UltCharge, 0.45f, 1.5f);
            // The landing point of the closing slash is 1.6 ahead on the ground. The mini dragon
            // and the ground fire start from here.
            Vector3 up0 = OnGround(Pos + dir * 1.6f);
            Fx.GlowAt(up0 + Vector3.up * 0.5f, DBlue, 6f, 1.6f, 0.16f);
            Embers(up0 + Vector3.up * 0.2f, 6, 0.8f, 3f);
            yield return W(0.16f);
            owner.Pose(new Vector3(-175f, -10f, 0f), new Vector3(-160f, -10f, 0f), new Vector3(-18f, -10f, 0f), 150f);
            Grip(Quaternion.Euler(-60f, 0f, 0f));
            owner.Dash(dir * 3f, 0.08f);
            Sfx.Play(Snd.HeavySwing, 1f, 1.0f);
            Sfx.Play(Snd.Fireball, 1f, 0.75f);
            Sfx.Play(Snd.Explosion, 0.55f, 1.3f);

            // corte final: arco largo na investida
            Fx.SlashArc(Pos + Vector3.up * 1.2f + dir * 0.6f, dir, R * 0.9f, 160f, new Color(DBlue.r, DBlue.g, DBlue.b, 0.95f), 1.3f, false, 0.6f, 1.57f);
            Fx.SlashArc(Pos + Vector3.up * 1.2f + dir * 0.6f, dir, R * 0.84f, 150f, new Color(DRed.r, DRed.g, DRed.b, 0.6f), 1.3f, false, 0.14f, 1.57f);

            Fx.Pillar(up0, DBlue, 9f, 1.6f, 0.5f);                 // coluna de fogo no ponto da queda
            Fx.Shockwave(up0, R * 0.7f, DBlue, 1f);
            Fx.Impact(up0, Vector3.up, DBlue, 1.1f, 2);
            Fx.Sparks(up0 + Vector3.up * 0.3f, Vector3.up, DRed, 12, 14f, 0.5f, 0.35f);
            Fx.GlowAt(up0 + Vector3.up * 1.5f, DBlue, 12f, 2.6f, 0.45f);
            Fx.Shake(0.45f, 0.22f);

            // ===== dragãozinho espectral que sobe do ponto da queda =====
            RunSide(MiniDragonRise(up0, dir));

            HashSet<Fighter> end = new HashSet<Fighter>();
            // The closing arc is narrower (75°) and shorter (0.85 R) than the sweeps but hits for
            // 1.7 × the kit damage.
            Combat.Arc(owner, Pos, dir, R * 0.85f, 75f, H(k.dmg * 1.7f, 0.5f, 15f, true), 2f, end, 0.5f);
            BurnAll(end, 5f, 3f);
            foreach (Fighter f in end) hit.Add(f);
            if (end.Count > 0) Fx.HitStop(0.07f, 0.04f);
            // The ground fire burns 30% harder than the trails and sits 0.6 past the landing
            // point.
            RunSide(FireArea(up0 + dir * 0.6f, R * 0.6f, 4.5f, FireTick(dps * 1.3f)));

            owner.superArmor = false;
            yield return W(0.3f);
            Grip(Quaternion.identity);
        }

        /// <summary>Dragãozinho espectral de fogo azul que sobe em espiral a partir do ponto,
        /// abrindo a boca, e solta um estouro de fogo no fim da subida.</summary>
        IEnumerator MiniDragonRise(Vector3 at, Vector3 dir)
        {
            RisePath path = new RisePath { at = at, dir = dir };
            Transform root = null;
            var parts = new List<Transform>();
            var wings = new List<SpectralWing>();
            var glows = new List<Transform>();
            LineRenderer spine = null, spineGlow = null;
            var trail = new Vector3[14];
            Color body = new Color(DragonLook.Blue.r, DragonLook.Blue.g, DragonLook.Blue.b, 0.6f);
            Color bodyD = new Color(DragonLook.Deep.r, DragonLook.Deep.g, DragonLook.Deep.b, 0.6f);
            Color bodyC = new Color(DragonLook.Core.r, DragonLook.Core.g, DragonLook.Core.b, 0.8f);
            Color red = new Color(DragonLook.Red.r, DragonLook.Red.g, DragonLook.Red.b, 0.85f);
            Transform jaw = null;
            using (NetSync.Scope sc = NetSync.Local())
            {
                root = new GameObject("DragaozinhoDoBafo").transform;
                // Destruction is scheduled after 3 s as a backstop. The animation itself lasts
                // 1.05 s and destroys the root at the end.
                Destroy(root.gameObject, 3f);
                for (int i = 0; i < 14; i++)
                {
                    Transform seg = new GameObject("s" + i).transform;
                    seg.SetParent(root, false);
                    float frac = i / 13f;
                    // The head is 0.55 × 1.3. Body segments taper from 0.46 toward 0.10 (times
                    // 1.3) toward the tail.
                    float d = (i == 0 ? 0.55f : Mathf.Lerp(0.46f, 0.10f, Mathf.Pow(frac, 0.85f))) * 1.3f;
                    DragonLook.GCube(seg, Vector3.zero, new Vector3(d, d * 0.82f, d * 1.3f + 0.08f), i % 2 == 0 ? body : bodyD);
                    if (i > 0)
                        DragonLook.GCube(seg, new Vector3(0, -d * 0.36f, 0), new Vector3(d * 0.7f, d * 0.2f, d * 1.1f), bodyC);
                    if (i == 0)
                    {
                        DragonLook.GCube(seg, new Vector3(0, 0.02f, 0.42f) * 1.3f, new Vector3(0.36f, 0.22f, 0.45f) * 1.3f, body);
                        DragonLook.GCube(seg, new Vector3(0, 0.12f, 0.40f) * 1.3f, new Vector3(0.16f, 0.05f, 0.45f) * 1.3f, bodyC); // crista do alto
                        jaw = VoxelFactory.Pivot(seg, new Vector3(0, -0.12f, 0.10f) * 1.3f, "Mandibula");                            // mandíbula que abre pro bafo
                        DragonLook.GCube(jaw, new Vector3(0, -0.030f, 0.30f) * 1.3f, new Vector3(0.30f, 0.08f, 0.50f) * 1.3f, bodyD);
                        foreach (float sx in new[] { -1f, 1f })
                        {
                            DragonLook.GCube(seg, new Vector3(sx * 0.16f, 0.24f, -0.28f) * 1.3f, new Vector3(0.06f, 0.06f, 0.5f) * 1.3f, red).localRotation = Quaternion.Euler(-30, sx * 16f, 0); // chifre
                            DragonLook.GCube(seg, new Vector3(sx * 0.17f, 0.10f, 0.20f) * 1.3f, new Vector3(0.07f, 0.06f, 0.1f) * 1.3f, new Color(1f, 0.55f, 0.6f, 1f));           // orelhinha
                        }
                        DragonLook.Glow(seg, new Vector3(0, -0.08f, 0.5f) * 1.3f, DragonLook.A(DragonLook.Core, 0.6f), 0.9f * 1.3f, glows);  // boquinha brilhosa
                        DragonLook.Glow(seg, Vector3.zero, DragonLook.A(DragonLook.Blue, 0.6f), 2.2f * 1.3f, glows);             // aura
                    }
                    if (i == 2)
                        foreach (float sx in new[] { -1f, 1f })                                                                   // duas asas pequenas nas costas
                            wings.Add(SpectralWing.Build(seg, new Vector3(sx * d * 0.4f, d * 0.3f, 0), Quaternion.identity, sx, 1.7f * 1.3f, 1f, 3));
                    if (i % 2 == 1 && i < 13)
                    {
                        var sc2 = DragonLook.GCube(seg, new Vector3(0, d * 0.55f, 0), new Vector3(0.04f, d * 0.5f, d * 0.4f), red);             // barbatana
                        sc2.localRotation = Quaternion.Euler(-28, 0, 0);
                    }
                    if (i % 4 == 2)
                        DragonLook.Glow(seg, Vector3.zero, DragonLook.A(DragonLook.Blue, 0.4f), d * 3.2f, glows);             // brilho
                    if (i == 13)
                    {
                        var tailFin = DragonLook.GCube(seg, new Vector3(0, 0, -0.25f) * 1.3f, new Vector3(0.03f, 0.35f, 0.35f) * 1.3f, red);
                        tailFin.localRotation = Quaternion.Euler(45, 0, 0);
                    }
                    parts.Add(seg);
                }
                spineGlow = DragonLook.Line(root, "BrilhoDaEspinha", 14, DragonLook.A(DragonLook.Blue, 0.35f), DragonLook.A(DragonLook.Red, 0.05f), DragonLook.Taper(0.6f, 0.1f, 0.05f));
                spine = DragonLook.Line(root, "Espinha", 14, DragonLook.A(DragonLook.Core, 0.8f), DragonLook.A(DragonLook.Blue, 0.1f), DragonLook.Taper(0.6f, 0.10f, 0.1f));
            }
            // espiral para a frente, subindo, oscilando para os dois lados da direção
            path.side = Vector3.Cross(Vector3.up, dir).normalized;
            // 0.8 s of rising, then 0.25 s of fading out.
            float dur = 0.8f, warn = 0.25f, t = 0f;
            bool ignited = false;
            while (t < dur + warn && root != null)
            {
                float dt = Time.deltaTime;
                t += dt;
                // The ease is pushed 5% past 1 so the rear segments, which trail by 0.05 each,
                // still get farther along the path.
                float u = MagicFx.EaseOut(t / dur) * 1.05f;
                // Fade stays at 1 during the rise, then drops toward 0 over the warn time, with a
                // floor of 0.001.
                float fade = t <= dur ? 1f : Mathf.Max(0.001f, 1f - (t - dur) / warn);
                for (int i = 0; i < parts.Count; i++)
                {
                    if (parts[i] == null) continue;
                    // Each segment trails the one in front by 0.05 of the path. The tail (i = 13)
                    // is 0.65 behind the head.
                    float u2 = u - i * 0.05f;
                    float up = Mathf.Max(0f, u2);
                    Vector3 p = RisePoint(up, ref path);
                    // body wave: a tail undulation breaks the rigid caravan (head leads, the
                    // rest sways behind), the signature of a living dragon in flight
                    Vector3 wave = path.side * Mathf.Sin(t * 14f - i * 0.6f) * 0.12f * 1.3f * (i / 14f);
                    parts[i].position = p + wave;
                    // The trail stores the position after the wave, so the spine lines follow the
                    // swaying body.
                    trail[i] = parts[i].position;          // depois da onda
                    // The head looks ahead along the path; every other segment faces the segment
                    // in front of it.
                    Vector3 to = i == 0 ? RisePoint(up + 0.05f, ref path) - p : parts[i - 1].position - parts[i].position;
                    // Rotation is skipped when two segments overlap, where the look direction
                    // would be undefined.
                    if (to.sqrMagnitude > 1e-5f) parts[i].rotation = Quaternion.LookRotation(to, Vector3.up);
                    // A segment grows from 0 to full size as its own progress goes from 0 to 1/14.
                    // Segments therefore pop in one after another.
                    float pop = Mathf.Clamp01(u2 * 14f);
                    // Scale never reaches zero, only 0.001.
                    parts[i].localScale = Vector3.one * Mathf.Max(0.001f, fade * pop);
                }
                // The jaw opens an extra 25° for the first 0.2 s and then chomps.
                if (jaw != null) jaw.localRotation = Quaternion.Euler(10f + Mathf.Sin(t * 9f) * 8f + (t < 0.2f ? 25f : 0f), 0, 0);
                foreach (var w in wings)
                {
                    if (w == null) continue;
                    w.Drive(dt, t < dur ? 1f : 0f, 16f, 34f);
                    w.Shed(dt, 12f);
                }
                // The tiny added width keeps the line width above zero after the fade.
                if (spine != null) { spine.SetPositions(trail); spine.widthMultiplier = 0.182f * fade + 0.0001f; }
                if (spineGlow != null) { spineGlow.SetPositions(trail); spineGlow.widthMultiplier = 1.105f * fade + 0.0001f; }
                DragonLook.FaceCam(glows);
                using (NetSync.Scope sc = NetSync.Local())
                {
                    if (parts.Count > 0 && parts[0] != null)
                    {
                        Vector3 mouth = parts[0].position;
                        // bafo azul saindo da boca
                        Fx.Mote(mouth + Random.insideUnitSphere * 0.2f, Random.insideUnitSphere * 2f - parts[0].forward * 2f,
                            DCore, Random.value < 0.3f ? DRed : DBlue, 0.18f, 0.45f, -1f);
                        // The int overload excludes the upper bound, so this picks a segment from
                        // the fourth to the last. This relies on more than 3 parts; there are
                        // always 14.
                        int m = Random.Range(3, parts.Count);
                        if (parts[m] != null && parts[m].localScale.x > 0.05f)
                            Fx.Mote(parts[m].position + Random.insideUnitSphere * 0.25f, Random.insideUnitSphere * 0.6f,
                                DCore, Random.value < 0.3f ? DRed : DBlue, 0.14f, 0.6f, -0.4f);   // um rastrinho em volta
                        // The end burst fires once, on the first frame at or after the rise ends.
                        if (!ignited && t >= dur)
                        {
                            ignited = true;
                            Fx.GlowAt(mouth, DBlue, 10f, 2.2f, 0.35f);
                            Fx.Burst(mouth, DBlue, 16, 7f, 0.16f, 0.6f, -1f, 1f, DRed);
                            foreach (var w in wings) if (w != null) w.Burst(3);
                        }
                    }
                }
                yield return null;
            }
            DragonLook.FreeGlows(glows);
            if (root != null) Destroy(root.gameObject);
        }

        /// <summary>Fogo em X no chão: duas linhas cruzadas queimando por um tempo e, no fim,
        /// deixando um rastro de fogo em cada uma.</summary>
        IEnumerator BurningX(Vector3 center, Vector3 dir, float R, HitInfo tick)
        {
            Vector3 side = Vector3.Cross(Vector3.up, dir).normalized;
            // The two arms of the X run 45° to either side of dir.
            Vector3 d1 = (dir + side).normalized;
            Vector3 d2 = (dir - side).normalized;
            float t = 0f;
            float nextTick = 0f;
            float nextFx = 0f;
            while (t < 2.4f && owner != null)
            {
                t += Time.deltaTime;
                nextTick -= Time.deltaTime;
                nextFx -= Time.deltaTime;
                if (nextFx <= 0f)
                {
                    nextFx = 0.12f;
                    foreach (Vector3 d in new[] { d1, d2 })
                    {
                        // Each arm is 1.6 R long and centred on the point, from −0.8 R to +0.8 R.
                        Fx.Line(center - d * R * 0.8f + Vector3.up * 0.08f, d, R * 1.6f, t % 0.24f < 0.12f ? DCore : DBlue);
                        Fx.Mote(center + d * Random.Range(-R * 0.8f, R * 0.8f) + Vector3.up * 0.2f, Vector3.up * Random.Range(1.5f, 3f),
                            DCore, Random.value < 0.25f ? DRed : DBlue, Random.Range(0.12f, 0.22f), 0.5f, -0.5f);
                    }
                    Fx.GlowAt(center + Vector3.up * 0.5f, DBlue, 8f, 1.6f, 0.15f);
                }
                if (nextTick <= 0f)
                {
                    // Damage ticks every 0.3 s, about 8 times over 2.4 s. The set is shared
                    // between the two arms within a tick, so a fighter standing at the crossing is
                    // hit once per tick.
                    nextTick = 0.3f;
                    HashSet<Fighter> hit = new HashSet<Fighter>();
                    Combat.Line(owner, center - d1 * R * 0.8f, d1, R * 1.6f, 1.2f, tick, 0f, hit);
                    Combat.Line(owner, center - d2 * R * 0.8f, d2, R * 1.6f, 1.2f, tick, 0f, hit);
                }
                yield return null;
            }
            // No lingering fire lines are spawned if the owner is gone.
            if (owner == null) yield break;
            RunSide(FireLine(center - d1 * R * 0.8f, d1, R * 1.6f, 0.9f, 3.5f, tick));
            RunSide(FireLine(center - d2 * R * 0.8f, d2, R * 1.6f, 0.9f, 3.5f, tick));
        }

        // trajetória da espiral do dragãozinho
        struct RisePath { public Vector3 at, side, dir; }

        static Vector3 RisePoint(float uu, ref RisePath a)
        {
            // A full path (uu 0..1) turns 3.2π rad, which is 1.6 turns, and climbs 9.5 units.
            float ang = uu * Mathf.PI * 3.2f;
            // The loop radius is 1.3 at the start, about 1.66 at the middle (uu 0.5) and 0.715 at
            // the top, so the spiral widens and then tightens.
            float loop = (1f + Mathf.Sin(uu * Mathf.PI) * 0.5f - uu * 0.45f) * 1.3f;
            return a.at + Vector3.up * (uu * 9.5f) + (a.side * Mathf.Cos(ang) + a.dir * Mathf.Sin(ang)) * loop;
        }

        IEnumerator HeartAura(float dur)   // partículas azuis subindo ao redor enquanto o buff dura
        {
            float t = 0f;
            while (t < dur && owner != null && owner.IsAlive)
            {
                // Time advances by the wait step, not by the real frame time. The aura therefore
                // lasts about dur seconds in 0.2 s steps.
                t += 0.2f;
                Fx.Mote(Pos + Vector3.up * Random.Range(0.4f, 1.6f) + Random.insideUnitSphere * 0.35f,
                    Vector3.up * Random.Range(1.2f, 2.2f),
                    DCore, Random.value < 0.3f ? DRed : DBlue, Random.Range(0.08f, 0.14f), 0.55f, -0.5f);
                yield return new WaitForSeconds(0.2f);
            }
        }

        /// <summary>Coração do Dragão (F): buff de +atq. vel., +vel. de movimento e +crítico por
        /// alguns segundos, com asas de energia azuis ao redor.</summary>
        IEnumerator DragonHeart(KitSkill k)
        {
            owner.actionMove = 0.3f;
            // The buff lasts k.count seconds, with a minimum of 4 s.
            float dur = Mathf.Max(4f, k.count);
            // a lança erguida acima da cabeça; depois abaixa e o fogo se abre em volta do corpo
            owner.Pose(new Vector3(-150f, 10f, 0f), new Vector3(-130f, -10f, 0f), new Vector3(-14f, 0f, 0f), 30f);
            Sfx.Play(Snd.UltCharge, 0.6f, 1.2f);
            yield return W(0.18f);
            owner.Pose(new Vector3(-60f, 10f, 0f), new Vector3(-50f, -10f, -10f),
                new Vector3(10f, 0f, 0f), 60f);
            Sfx.Play(Snd.Rune, 0.8f, 0.9f);
            Sfx.Play(Snd.Fireball, 0.7f, 0.7f);
            Vector3 mid = Pos;
            Fx.Pillar(mid, DBlue, 8f, 1.3f, 0.5f);
            Fx.Ring(mid, 0.4f, DBlue, 36, 9f, 0.15f, 0.25f, 0.5f);
            Fx.Ring(mid, 0.6f, DRed, 24, 6f, 0.4f, 0.2f, 0.4f);
            Fx.GlowAt(mid + Vector3.up * 1.4f, DBlue, 10f, 2.6f, 0.6f);
            WingFlash(mid);

            // The displayed text hard-codes these same 30%, 20% and 15% values; change both
            // together.
            owner.Buff(Fighter.BuffStat.AtkSpd, 0.30f, dur, color: DBlue);
            owner.Buff(Fighter.BuffStat.Move, 0.20f, dur, color: DBlue);
            owner.Buff(Fighter.BuffStat.Crit, 0.15f, dur, color: DRed);
            owner.ShowEffect("Coração do Dragão", "+30% vel. de ataque, +20% velocidade, +15% crítico", DBlue, dur);
            if (DragonForm)
                RunSide(FireArea(OnGround(mid), 3.2f, 3.5f, FireTick(6f)));
            RunSide(HeartAura(dur));
            yield return W(0.25f);
        }

        /// <summary>Asas de fogo azul (com brasa vermelha) abrindo de um flanco ao outro por
        /// cima da cabeça, feitas de partículas.</summary>
        void WingFlash(Vector3 c)
        {
            // Falls back to world forward when the facing has no horizontal part.
            Vector3 f = Combat.Flat(owner.facing).sqrMagnitude > 0.01f
                ? Combat.Flat(owner.facing).normalized : Vector3.forward;
            Vector3 side = Vector3.Cross(Vector3.up, f);
            // o centro fica acima da cabeça, um pouco atrás
            Vector3 hub = c + Vector3.up * 1.5f - f * 0.35f;
            foreach (float sx in new[] { -1f, 1f })
                for (int i = 0; i < 9; i++)
                {
                    float a = Mathf.Lerp(10f, 80f, i / 8f) * Mathf.Deg2Rad;
                    Vector3 dir = (side * sx * Mathf.Cos(a) + Vector3.up * Mathf.Sin(a) * 0.9f - f * 0.25f).normalized;
                    // Wing ray length peaks at 2.4 in the middle ray (i = 4) and drops to 1.68 at
                    // the ends.
                    float len = 2.4f - Mathf.Abs(i - 4) * 0.18f;
                    Fx.Mote(hub + dir * len * 0.35f, dir * len * 3f, DCore, i % 3 == 0 ? DRed : DBlue, 0.22f, 0.38f, 0f);
                    Fx.Mote(hub + dir * len * 0.15f, dir * len * 2f, DBlue, DDeep, 0.14f, 0.45f, 0f);
                }
        }

        // ===== ultimate · o salto do dragão: varre o corredor à frente e cai sobre a área =====
        /// <summary>Ultimate: salta, paira e varre um corredor longo à frente (SwoopLen), ferindo
        /// todos no caminho e deixando fogo azul; depois desce sobre o meio do corredor com um
        /// golpe em área.</summary>
        protected override IEnumerator Ultimate()
        {
            Grip(Quaternion.identity);
            // The corridor direction is fixed here. Turning during the sweep does not bend it.
            Vector3 dir = LockAim();                      // congela o sentido do corredor
            owner.superArmor = true;
            owner.actionMove = 0f;
            owner.vy = 15f;                               // salto inicial
            owner.Pose(new Vector3(-175f, 0f, 0f), new Vector3(-150f, 0f, -30f), new Vector3(-18f, 0f, 0f), 30f);
            Sfx.Play(Snd.Dash, 1f, 0.8f);
            Fx.Ring(Pos, 0.4f, DBlue, 36, 9f, 0.15f, 0.25f, 0.5f);
            Embers(Pos + Vector3.up * 0.4f, 10, 0.7f, 7f);
            // sobe e começa a pairar
            float t0 = 0f;
            // Rises freely for 0.18 s before the hover takes over, so the jump gets some height
            // first.
            while (t0 < 0.3f) { t0 += Time.deltaTime; if (t0 > 0.18f) SupHover(4.5f, 0.3f); yield return null; }
            float L = SwoopLen * RM;                      // comprimento do corredor
            Vector3 gp = OnGround(Pos);                   // pé no chão
            // The corridor starts 3 behind the owner's ground point, and its length is extended by
            // the same 3.
            Vector3 start = gp - dir * 3f;
            Fx.Magic(9, start, dir, L + 3f, 1.5f, DBlue);  // magia do corredor
            Sfx.Play(Snd.UltBoom, 0.8f, 1.2f, 0f);
            Sfx.Play(Snd.Wind, 1f, 0.6f);
            Sfx.Play(Snd.Fireball, 1f, 0.6f);
            Fx.SpeedLines(1f, DBlue);                       // linhas de velocidade ao investir
            Fx.Flash(DBlue, 0.25f);
            HashSet<Fighter> hit = new HashSet<Fighter>();
            // One shared set across the whole sweep means each fighter is pierced once.
            HitInfo lineHit = H(30f, 0.45f, 4f, true);     // uma perfuração por corpo
            // a frente do golpe avança pelo corredor ao longo da passada
            float head = 0f;
            float pass = 1.2f;
            t0 = 0f;
            owner.Pose(new Vector3(-150f, 30f, 0f), new Vector3(-150f, -30f, 0f), new Vector3(-10f, 0f, 0f), 40f);
            while (t0 < pass)
            {
                t0 += Time.deltaTime;
                SupHover(4.5f, 0.3f);
                // The front grows from 0 to L + 3 over 1.2 s. At RM 1 that is 25 units, about 20.8
                // per second.
                float f = (L + 3f) * Mathf.Clamp01(t0 / pass);
                int h0 = hit.Count;
                // Each frame checks from 1.5 behind the previous front to 1 beyond the new one, so
                // fast frames leave no gaps between checks.
                Combat.Line(owner, start + dir * Mathf.Max(0f, head - 1.5f), dir,
                    f - Mathf.Max(0f, head - 1.5f) + 1f, 2.6f, lineHit, 9f, hit);
                if (hit.Count > h0)
                {
                    Fx.HitStop(0.02f, 0.04f);
                    Sfx.Play(Snd.HeavyHit, 0.7f, 0.9f);
                }
                head = f;
                // Random small shakes, about six per second on average.
                if (Random.value < Time.deltaTime * 6f) Fx.Shake(0.25f, 0.12f);
                yield return null;
            }
            BurnAll(hit, 5f, 4f);
            RunSide(FireLine(start + dir * 2f, dir, L, 1.6f, 5f, FireTick(8f)));
            // desce sobre o meio do corredor (limitado à arena)
            Vector3 look = gp + dir * Mathf.Min(9f * RM, L * 0.5f);
            // Kept inside the arena before snapping to the ground, so the dive never targets a
            // point outside.
            Vector3 landAt = OnGround(Combat.ClampToArena(Pos, look, 0.5f));
            Vector3 toSide = Combat.Flat(landAt - Pos);
            SupLand();                                        // deixa de pairar
            owner.Pose(new Vector3(-40f, 0f, 0f), new Vector3(-50f, 0f, -20f),
                new Vector3(40f, 0f, 0f), 70f);
            Grip(Quaternion.Euler(60f, 0f, 0f));
            Sfx.Play(Snd.Wind, 1f, 0.8f);
            // The horizontal dash reaches the landing spot in 0.32 s while vy drives the drop.
            owner.Dash(toSide / 0.32f, 0.32f);              // avança até o ponto de queda
            owner.vy = -26f;                                  // queda a prumo
            float t = 0f, ghost = 0f;
            while (t < 0.62f)
            {
                t += Time.deltaTime;
                ghost -= Time.deltaTime;
                if (ghost <= 0f) { ghost = 0.05f; Fx.Afterimage(owner.model, DBlue, 0.2f, 0.6f, 0.9f); }
                // Vertical speed is held at −26 or faster every frame, so nothing slows the fall.
                owner.vy = Mathf.Min(owner.vy, -26f);
                // Ground contact is ignored for the first 0.12 s. The loop gives up after 0.62 s
                // even without landing.
                if (t > 0.12f && owner.Grounded) break;
                yield return null;
            }
            owner.StopDash();

            // impacto logo à frente de onde caiu
            Vector3 impactL = OnGround(Pos + dir * 0.6f);
            float R = 5.5f * RM;                                   // raio da caída
            // hit-stop, tremor, flash, ondas, colunas e brasas
            Fx.HitStop(0.08f, 0.04f);
            Fx.Shake(1.1f, 0.45f);
            Fx.Flash(DBlue, 0.35f);
            Fx.Shockwave(impactL, R * 1.4f, DBlue, 2f);
            Fx.Shockwave(impactL, R * 0.8f, DRed, 1.2f);
            Fx.Ground(impactL, R * 0.9f, DBlue, 3f, 1);
            Fx.Pillar(impactL, DBlue, 14f, 2.6f, 0.6f);
            Fx.Pillar(impactL, DCore, 14f, 1f, 0.45f);
            Fx.Impact(impactL, Vector3.up, DBlue, 1.5f, 2);
            Fx.Burst(impactL + Vector3.up * 0.5f, DBlue, 30, 12f, 0.16f, 0.8f, 4f, 1f, DRed);
            Fx.Sparks(impactL + Vector3.up * 0.3f, Vector3.up, DRed, 16, 16f, 0.9f, 0.35f);
            Fx.GlowAt(impactL + Vector3.up * 1.5f, DBlue, 20f, 4f, 0.8f);
            Sfx.Play(Snd.UltBoom, 1f, 0.9f, 0f);
            Sfx.Play(Snd.Explosion, 1f, 0.8f, 0f);
            ArenaBuilder.I?.Ripple(impactL, R + 4f, 1f);

            HashSet<Fighter> end = new HashSet<Fighter>();
            Combat.Radial(owner, impactL, R, H(40f, 0.6f, 7f, true), 14f, end);
            BurnAll(end, 5f, 4f);
            RunSide(FireArea(impactL, R * 0.85f, 5f, FireTick(8f)));

            yield return W(0.45f);
            // Super armor is kept through the 0.45 s recovery and only dropped afterwards.
            owner.superArmor = false;
            Grip(Quaternion.identity);
        }

        // ===== supremo do dragão · forma dracônica =====
        public override string SupremeName => "Forma Dracônica";
        public override string SupremeDesc =>
            "Uma armadura espectral de meio-dragão cobre o corpo por 12 s: o alcance da lança " +
            "e de todos os ataques aumenta, todos os golpes queimam e todas as habilidades " +
            "deixam rastros de fogo azul. Quando acaba, o dragão sai do chão, sobe alto e " +
            "despenca à sua frente, destruindo uma área gigantesca.";
        public override float SupremeCdMax => 90f;
        public override float SupremeDuration => 12f;
        /// <summary>
        /// The visual id is sent only while the supreme is active; 0 means none.
        /// </summary>
        public override byte SupremeVis => SupremeActive ? (byte)15 : (byte)0;
        public override byte SupremeVisParam => dfPhase;           // fase do supremo (0 forma · 1 queda)
        protected override Color SupremeAuraColor => DBlue;

        protected override IEnumerator Supreme()
        {
            // Starts in the form phase so DragonForm turns on as soon as the supreme state begins.
            dfPhase = 0;
            Grip(Quaternion.identity);
            owner.superArmor = true;
            // Keeps any longer invulnerability already running; this only guarantees at least 0.8
            // s for the wind-up.
            owner.invuln = Mathf.Max(owner.invuln, 0.8f);
            owner.actionMove = 0f;

            owner.Pose(new Vector3(-175f, 0f, 0f), new Vector3(-100f, 0f, -40f),
                new Vector3(-16f, 0f, 0f), 26f);
            Sfx.Play(Snd.UltCharge, 0.9f, 0.9f, 0f);
            for (int i = 0; i < 16; i++)
            {
                // 16 motes spiral through two full turns (4π), rising 0.15 each.
                float a = (i / 16f) * Mathf.PI * 4f;
                Vector3 o = new Vector3(Mathf.Cos(a), i * 0.15f, Mathf.Sin(a)) * 1.1f;
                Fx.Mote(Pos + o, Vector3.up * 3f + new Vector3(-o.z, 0f, o.x) * 2f,
                    DCore, i % 4 == 0 ? DRed : DBlue, 0.14f, 0.6f, -1f);
            }
            yield return W(0.35f);

            // The state is opened for 18 s (12 + 6), longer than the form itself. DragonLife keeps
            // its own 12 s timer, and the extra margin lets DragonFinale run with SupremeActive
            // still true before EndSupremeState closes it.
            BeginSupremeState(SupremeDuration + 6f);
            Fx.Pillar(Pos, DBlue, 20f, 2.2f, 0.8f);
            Fx.Shockwave(Pos, 6f, DBlue, 1.3f);
            Fx.Ring(Pos, 0.4f, DRed, 40, 12f, 0.15f, 0.28f, 0.6f);
            Fx.GlowAt(Pos + Vector3.up * 2f, DBlue, 18f, 3.6f, 0.9f);
            WingFlash(Pos);
            Fx.Shake(0.6f, 0.35f);
            Fx.Flash(DBlue, 0.3f);
            Sfx.Play(Snd.UltBoom, 0.8f, 1.1f, 0f);
            Sfx.Play(Snd.Fireball, 1f, 0.6f, 0f);
            Fx.Banner("FORMA DRACÔNICA", "ALCANCE MAIOR  •  TUDO QUEIMA  •  12 s", DBlue, 1.8f);
            owner.ShowEffect("Forma Dracônica", "alcance maior, golpes queimam e habilidades deixam fogo  •  no fim: o dragão desaba", DBlue, SupremeDuration);
            RunSide(DragonLife());
            yield return W(0.3f);
            owner.superArmor = false;
        }

        /// <summary>Espera a Forma Dracônica acabar (tempo, morte ou troca de arma). Se acabou
        /// pelo tempo, deixa o golpe em curso terminar, interrompe o que sobrar e solta o mergulho
        /// do dragão; senão apenas encerra o supremo.</summary>
        IEnumerator DragonLife()
        {
            // This timer, not the supreme state length, decides when the form ends by time. The
            // loop also exits early on death, on a weapon swap, or if the state is ended
            // elsewhere.
            float end = Time.time + SupremeDuration;
            while (owner != null && owner.IsAlive && Held && Time.time < end && SupremeActive)
                yield return null;
            // Death or a weapon swap ends the supreme right here, with no dive. dfPhase is reset
            // first so the visual layer does not stay in the fall phase.
            if (owner == null || !owner.IsAlive || !Held)
            {
                dfPhase = 0;                    // sem mergulho ao morrer ou trocar de arma
                EndSupremeState();
                yield break;
            }
            // deixa o golpe da arma em mãos terminar (até 0,5 s), depois corta o que sobrar
            var held = owner.weapon;
            float wait = 0f;
            // Gives whatever weapon is in hand up to 0.5 s to finish its current action before
            // anything is interrupted.
            while (held != null && held.Busy && wait < 0.5f) { wait += Time.deltaTime; yield return null; }
            // Another weapon is stopped here; this weapon's own action is stopped on the next
            // line. The finale can therefore always start from an idle state.
            if (held != null && !ReferenceEquals(held, this) && held.Busy) held.ForceStop();
            if (Busy) ForceStop();
            RunSupremeAction(DragonFinale());        // o mergulho do dragão
            while (SupremeActive && Busy) yield return null;
            if (SupremeActive)
            {
                dfPhase = 0;
                EndSupremeState();
            }
        }

        // durante a Forma Dracônica, com outra arma em mãos, cada golpe básico solta também
        // uma estocada espectral da lança na mesma direção
        protected override void OnBasicStart(int step)
        {
            // The spectral thrust mirrors basics only when another weapon is held. With the lance
            // in hand its own Basic already does this. During the dive phase nothing is added.
            if (!SupremeActive || dfPhase != 0 || owner == null || ReferenceEquals(owner.weapon, this))
                return;
            RunSide(SpectralThrust(SupDir(), step));
        }

        IEnumerator SpectralThrust(Vector3 dir, int step)
        {
            // The delay lines the spectral thrust up with the held weapon's impact: 0.14 s on the
            // third step, 0.09 s on the others.
            yield return W(step == 2 ? 0.14f : 0.09f);   // sincroniza com o impacto
            if (owner == null || !owner.IsAlive) yield break;
            bool fin = step == 2;
            float len = fin ? 6.5f : 5.5f;
            Vector3 c = Pos + Vector3.up * 0.95f;
            Fx.Line(c, dir, len, DCore);
            Fx.Burst(c + dir * len, DBlue, fin ? 8 : 4, 4f, 0.08f, 0.25f, 0f, 0.6f, DRed);
            HashSet<Fighter> hit = new HashSet<Fighter>();
            Combat.Line(owner, Pos, dir, len, 1f,
                Combat.Hit((fin ? 12f : 7f) * SupPower, 0.15f, DBlue, 0f, fin, true), fin ? 8f : 3f, hit);
            BurnAll(hit, 4f, 3f);
        }

        /// <summary>Mergulho do dragão (fim do supremo): salta ferindo o ponto à frente, sobe
        /// por alguns segundos e desaba sobre ele com dano em área, cratera e colunas de fogo azul.</summary>
        IEnumerator DragonFinale()
        {
            if (owner == null) yield break;
            Grip(Quaternion.identity);
            Vector3 dir = LockAim();
            owner.superArmor = true;
            // The 3.1 s covers the whole rise and fall. RiseT is 2.3 s, plus the 0.55 s wait after
            // the impact, gives 2.85 s.
            owner.invuln = Mathf.Max(owner.invuln, 3.1f);
            owner.actionMove = 0f;
            // SupPower is read once, so the jump hit, the crash and the lingering fire all use the
            // same multiplier even if it changes mid-dive.
            float pw = SupPower;
            // Switches the visual parameter to the fall phase. From here on, DragonForm is false,
            // so RM is 1.
            dfPhase = 1;                                  // a camada visual vê a descida
            // The landing point is 8 units ahead, kept inside the arena and snapped to the ground.
            Vector3 target = OnGround(Combat.ClampToArena(Pos, Pos + dir * 8f, 0.5f));

            // salta no ar na direção da mira
            owner.Pose(new Vector3(-30f, 0f, 0f), new Vector3(-40f, 0f, -20f), new Vector3(35f, 0f, 0f), 60f);
            Grip(Quaternion.Euler(60f, 0f, 0f));
            Sfx.Play(Snd.WallSlam, 1f, 0.7f, 0f);
            Fx.Magic(10, target, dir, RiseR, RiseT, DBlue);  // magia da subida
            Fx.Ground(target, 3.5f, DBlue, 2.5f, 1);
            Fx.Shockwave(target, 5f, DBlue, 1.3f);
            Fx.Pillar(target, DBlue, 22f, 2.4f, 0.6f);
            Fx.Shake(0.8f, 0.4f);
            Sfx.Play(Snd.UltBoom, 0.9f, 1.2f, 0f);
            Sfx.Play(Snd.Fireball, 1f, 0.5f, 0f);
            Combat.Radial(owner, target, 4f, Combat.Hit(15f * pw, 0.5f, DBlue, 10f, true, true), 4f);   // dano no ponto ao saltar

            // espera a subida no ar
            yield return W(0.3f);
            owner.Pose(new Vector3(-170f, 10f, 0f), new Vector3(-150f, -10f, -20f), new Vector3(-20f, 0f, 0f), 30f);
            Grip(Quaternion.identity);
            Sfx.Play(Snd.Wind, 1f, 0.6f, 0f);
            float t = 0.3f;
            // Time already starts at 0.3 from the wait above. Speed lines fire at 1.8 s, and the
            // crash lands at RiseT (2.3 s).
            while (t < 1.8f) { t += Time.deltaTime; yield return null; }
            Fx.SpeedLines(0.8f, DBlue);
            Sfx.Play(Snd.Wind, 1f, 0.5f, 0f);
            while (t < RiseT) { t += Time.deltaTime; yield return null; }

            // ===== desaba sobre o ponto: dano em área, cratera e colunas de fogo =====
            Fx.HitStop(0.1f, 0.04f);
            Fx.Shake(1.8f, 0.8f);
            Fx.Flash(DBlue, 0.55f);
            Sfx.Play(Snd.UltBoom, 1f, 0.7f, 0f);
            Sfx.Play(Snd.Explosion, 1f, 0.55f, 0f);
            Sfx.Play(Snd.HeavyHit, 1f, 0.5f);
            Fx.Crater(target, RiseR * 0.6f, DBlue, 4f);            // a boca da cratera
            Fx.Ground(target, RiseR, DBlue, 3.5f, 1);             // círculo chamuscado no ponto
            Fx.Impact(target, Vector3.up, DBlue, 1.8f, 2);
            Fx.Shockwave(target, RiseR * 1.7f, DBlue, 2.8f);
            Fx.Shockwave(target, RiseR * 1.1f, DRed, 1.8f);
            Fx.Shockwave(target, RiseR * 0.7f, Color.white, 1.4f);
            Fx.Pillar(target, DBlue, 30f, 5f, 0.9f);
            Fx.Pillar(target, DCore, 30f, 2f, 0.7f);
            Fx.Burst(target + Vector3.up * 1f, DBlue, 40, 16f, 0.2f, 1.1f, 4f, 1f, DRed);
            Fx.Burst(target + Vector3.up * 1.5f, DCore, 26, 13f, 0.14f, 0.8f, 2f, 1f, DBlue);
            Fx.Sparks(target + Vector3.up * 0.5f, Vector3.up, DRed, 24, 20f, 1f, 0.45f);
            Fx.GlowAt(target + Vector3.up * 2f, DBlue, 30f, 5f, 1.2f);
            for (int i = 0; i < 10; i++)                   // dez colunas de fogo em volta
            {
                float a = (i / 10f) * Mathf.PI * 2f;
                Fx.Pillar(OnGround(target + new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * RiseR * Random.Range(0.55f, 0.95f)),
                    i % 2 == 0 ? DBlue : DRed, 8f, 0.9f, 0.45f);
            }
            ArenaBuilder.I?.Ripple(target, RiseR + 6f, 1.6f);
            HashSet<Fighter> dmg = new HashSet<Fighter>();
            Combat.Radial(owner, target, RiseR, Combat.Hit(75f * pw, 0.9f, DBlue, 10f, true, true), 24f, dmg);
            BurnAll(dmg, 6f * pw, 4f);
            // The lingering fire ticks for 5 × pw every 0.5 s over 5 s, which is about 10 ticks,
            // with no knockback.
            RunSide(FireArea(target, RiseR * 0.75f, 5f, Combat.Hit(5f * pw, 0f, DBlue, 0f, false, true)));   // o chão segue queimando

            yield return W(0.55f);
            // Phase and state are cleared before the recovery pose so the visual layer leaves the
            // dragon look immediately.
            dfPhase = 0;
            EndSupremeState();                                    // encerra o supremo
            owner.superArmor = false;
            owner.lockFacing = false;
            owner.Pose(new Vector3(-60f, 0f, 0f), new Vector3(-20f, 0f, -30f), new Vector3(10f, 0f, 0f), 30f);
            yield return W(0.3f);
            Grip(Quaternion.identity);
        }
    }
}
