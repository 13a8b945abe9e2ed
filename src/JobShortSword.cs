/*
 * Defines five melee weapons and a shield as subclasses of JobWeapon. Each one supplies display
 * text, movement speed, maximum health, preferred range, a model builder and a basic attack. The
 * attacks and ultimates come from shared base routines such as OneHandBasic, HeavyBasic,
 * SpearBasic and the Ult coroutines, and each class tunes them with its own numbers and flags.
 * Every BuildModel first stores golden on the instance, then draws voxels into the socket
 * directly, through JobShield's static helpers, or through a temporary Greatsword or Hammer. The
 * two spear classes share SpearModel and differ only in their length, thickness and big arguments.
 */
using UnityEngine;
using Unity.Netcode;
using System.Collections;

namespace SelvaNex
{
    // Espada curta: o começo da jornada. Rápida.
    public class ShortSword : JobWeapon
    {
        public override string Name { get { return "Espada Curta"; } }
        public override string Description { get { return "A espada simples de quem está começando a viagem. Cortes rápidos e um passo para a frente."; } }
        protected override bool Novice { get { return true; } }
        protected override string BasicName { get { return "Golpes Simples"; } }
        protected override string UltName { get { return "Corte do Andarilho"; } }
        protected override string UltText { get { return "Três cortes rápidos avançando na direção do alvo."; } }
        protected override IEnumerator UltRun() { return UltWanderer(); }
        public override float MoveSpeed { get { return 6.6f; } }
        public override float MaxHp { get { return 210f; } }
        public override float PreferredRange { get { return 2.2f; } }

        public override void BuildModel(Transform s, bool golden)
        {
            // The flag is stored before drawing, so the instance field always matches the model
            // just built.
            this.golden = golden;
            Color steel = golden ? Gold : VoxelFactory.Hex("b8bec8");
            // Uses the same StraightSword shape as OneHandSword, but every numeric argument is
            // smaller in magnitude (0.66 against 1.0 in the seventh, for example). Only the steel
            // colour changes to Gold when golden; the grip colour stays fixed.
            StraightSword(s, -0.20f, 0.24f, 0.06f, 0.30f, 0.065f, 0.09f,
                          0.66f, 0.11f, 0.05f, 0.08f, steel, VoxelFactory.Hex("5a3a22"));
        }

        protected override IEnumerator Basic(int step)
        {
            // ShortSword, OneHandSword and JobShield all share OneHandBasic and differ only in
            // this number: 5.5 here, 6.5 for the sword and 5.0 for the shield.
            return OneHandBasic(step, 5.5f);
        }
    }

    // Espada de uma mão: cortes rápidos, mão esquerda livre (pode ter escudo).
    public class OneHandSword : JobWeapon
    {
        public override string Name { get { return "Espada"; } }
        public override string Description { get { return "Espada de uma mão: cortes rápidos e a mão esquerda livre para o escudo."; } }
        protected override string BasicName { get { return "Cortes Rápidos"; } }
        protected override string UltName { get { return "Lâmina Cruzada"; } }
        protected override string UltText { get { return "Gira cortando tudo em volta e termina num corte em cruz brilhante à frente."; } }
        protected override IEnumerator UltRun() { return UltCrossBlade(); }
        public override float MoveSpeed { get { return 6.6f; } }
        public override float MaxHp { get { return 240f; } }
        public override float PreferredRange { get { return 2.4f; } }

        public override void BuildModel(Transform s, bool golden)
        {
            this.golden = golden;
            Color steel = golden ? Gold : VoxelFactory.Hex("c8ced8");
            StraightSword(s, -0.24f, 0.28f, 0.07f, 0.42f, 0.08f, 0.10f,
                          1.0f, 0.14f, 0.06f, 0.10f, steel, VoxelFactory.Hex("3a2418"));
        }

        protected override IEnumerator Basic(int step)
        {
            return OneHandBasic(step, 6.5f);
        }
    }

    // Espada de duas mãos: lenta, forte, golpe de horizonte.
    public class TwoHandSword : JobWeapon
    {
        public override string Name { get { return "Espada Longa"; } }
        public override string Description { get { return "Espada de duas mãos: golpes lentos, fortes e em área. Ocupa a mão esquerda."; } }
        protected override bool Heavy { get { return true; } }
        protected override string BasicName { get { return "Golpes Pesados"; } }
        protected override string UltName { get { return "Corte do Horizonte"; } }
        protected override string UltText { get { return "Concentra e solta um corte enorme na horizontal que atravessa toda a frente."; } }
        protected override IEnumerator UltRun() { return UltHorizon(); }
        public override float MoveSpeed { get { return 6.3f; } }
        public override float MaxHp { get { return 265f; } }
        public override float PreferredRange { get { return 3.2f; } }

        public override void BuildModel(Transform s, bool golden)
        {
            this.golden = golden;
            // Creates a temporary Greatsword that takes this weapon's owner, so the long sword is
            // drawn with the Greatsword model. The helper isn't kept after BuildModel returns.
            var gs = new Greatsword { owner = owner };
            // CopyLook must run before BuildModel so the helper draws with this weapon's look
            // settings rather than its own.
            CopyLook(gs);
            gs.BuildModel(s, golden);
        }

        protected override IEnumerator Basic(int step)
        {
            // HeavyBasic is shared with WarHammer, which passes 10.5, false and 1.35 instead of
            // 9.5, true and 1.
            return HeavyBasic(step, 9.5f, true, 1f);
        }
    }

    // Lança de uma mão: estocadas de longe, mão esquerda livre (pode ter escudo).
    public class OneHandSpear : JobWeapon
    {
        public override string Name { get { return "Lança"; } }
        public override string Description { get { return "Lança de uma mão: estocadas de longe e a mão esquerda livre para o escudo."; } }
        protected override bool Long { get { return true; } }
        protected override string BasicName { get { return "Estocadas"; } }
        protected override string UltName { get { return "Chuva de Lanças"; } }
        protected override string UltText { get { return "Estocadas muito rápidas e lanças de luz caindo na frente."; } }
        protected override IEnumerator UltRun() { return UltSpearRain(); }
        public override float MoveSpeed { get { return 6.5f; } }
        public override float MaxHp { get { return 240f; } }
        public override float PreferredRange { get { return 3.0f; } }

        public override void BuildModel(Transform s, bool golden)
        {
            this.golden = golden;
            // One-hand proportions: the shaft is 1.55 in front and 0.36 behind, 0.07 thick, with
            // big off. The detail grade and glow colour come from the inherited ModelGrade and
            // FxColor.
            JobShield.SpearModel(s, golden ? Gold : VoxelFactory.Hex("c8ced8"), 1.55f, 0.36f, 0.07f, false, ModelGrade, FxColor);
        }

        protected override IEnumerator Basic(int step)
        {
            // The flag selects the light version of SpearBasic; TwoHandSpear passes 8.5 and true.
            return SpearBasic(step, 6f, false);
        }
    }

    // Lança de duas mãos: a mais longa, golpes fortes, salto celeste.
    public class TwoHandSpear : JobWeapon
    {
        public override string Name { get { return "Lança Longa"; } }
        public override string Description { get { return "Lança de duas mãos: o maior alcance e estocadas fortes. Ocupa a mão esquerda."; } }
        protected override bool Long { get { return true; } }
        protected override bool Heavy { get { return true; } }
        protected override string BasicName { get { return "Estocadas Longas"; } }
        protected override string UltName { get { return "Perfuração Celeste"; } }
        protected override string UltText { get { return "Salta alto e a lança desce como um raio no alvo."; } }
        protected override IEnumerator UltRun() { return UltSkyPierce(); }
        public override float MoveSpeed { get { return 6.3f; } }
        public override float MaxHp { get { return 255f; } }
        public override float PreferredRange { get { return 3.8f; } }

        public override void BuildModel(Transform s, bool golden)
        {
            this.golden = golden;
            // Longer, thicker and with big on: total length 2.4 + 0.62 = 3.02, against 1.91 for
            // the one-hand spear. This adds the side barbs and the deeper tip.
            JobShield.SpearModel(s, golden ? Gold : VoxelFactory.Hex("c8ced8"), 2.4f, 0.62f, 0.085f, true, ModelGrade, FxColor);
        }

        protected override IEnumerator Basic(int step)
        {
            return SpearBasic(step, 8.5f, true);
        }
    }

    // Escudo: fica na mão esquerda (ou no antebraço). Só com arma de 1 mão.
    public class JobShield : JobWeapon
    {
        public override string Name { get { return "Escudo"; } }
        public override string Description { get { return "Escudo para a mão esquerda: defesa e vida. Só com arma de uma mão."; } }
        protected override string BasicName { get { return "Golpe de Escudo"; } }
        protected override string UltName { get { return "Lâmina Cruzada"; } }
        protected override string UltText { get { return "Gira cortando tudo em volta e termina num corte em cruz brilhante à frente."; } }
        protected override IEnumerator UltRun() { return UltCrossBlade(); }
        /// <summary>
        /// MoveSpeed and PreferredRange aren't overridden, so the base class values apply to the
        /// shield.
        /// </summary>
        public override float MaxHp { get { return 240f; } }

        public override void BuildModel(Transform s, bool golden)
        {
            this.golden = golden;
            // As a held item the shield is built hanging from the hand (onArm false), even though
            // Build defaults to the forearm.
            Build(s, golden, false);
        }

        protected override IEnumerator Basic(int step)
        {
            return OneHandBasic(step, 5.0f);
        }

        // Forma o escudo no socket. onArm=true: vira o antebraço esquerdo (para lutar
        // só com o escudo); false: fica pendurado na mão esquerda.
        public static void Build(Transform socket, bool golden, bool onArm = true)
        {
            // The pivot offset depends on the mode: a side offset for the forearm, or 0.30 forward
            // for the hand.
            Transform pv = VoxelFactory.Pivot(socket,
                onArm ? new Vector3(-0.24f, 0.14f, 0.04f) : new Vector3(0f, 0f, 0.30f), "Shield");
            // Forearm mode turns the shield -90° around Y; hand mode tips it -90° around X, so the
            // plate faces a different way in each case.
            pv.localRotation = onArm
                ? Quaternion.Euler(0f, -90f, 0f)
                : Quaternion.Euler(-90f, 0f, 0f);

            // Golden and plain shields use different fixed face and rim colours; no other part of
            // the model depends on golden.
            Color face = golden ? VoxelFactory.Hex("fff1a8") : VoxelFactory.Hex("8a8f9a");
            Color rim = golden ? VoxelFactory.Hex("ffd34d") : VoxelFactory.Hex("7a5236");
            // Layers, front to back: a 0.56×0.70 face plate, a 0.46×0.60 rim inset 0.03 forward, a
            // bottom strip, and a small boss at z 0.06.
            VoxelFactory.Cube(pv, Vector3.zero, new Vector3(0.56f, 0.70f, 0.08f), face);
            VoxelFactory.Cube(pv, new Vector3(0f, 0f, 0.03f), new Vector3(0.46f, 0.60f, 0.05f), rim);
            VoxelFactory.Cube(pv, new Vector3(0f, -0.36f, 0f), new Vector3(0.36f, 0.06f, 0.08f), face);  // base
            VoxelFactory.Cube(pv, new Vector3(0f, 0.04f, 0.06f), new Vector3(0.12f, 0.12f, 0.03f), face); // umbo frontal
            // The two handle blocks sit behind the plate at z -0.08, one above centre (y 0.12) and
            // one below (y -0.14).
            VoxelFactory.Cube(pv, new Vector3(0f, 0.12f, -0.08f), new Vector3(0.12f, 0.07f, 0.10f), VoxelFactory.Hex("5a3a22")); // alça
            VoxelFactory.Cube(pv, new Vector3(0f, -0.14f, -0.08f), new Vector3(0.12f, 0.07f, 0.10f), VoxelFactory.Hex("5a3a22"));
        }

        // Modelo da lança (de uma ou duas mãos) no socket.
        // grade: 0 simples, 1 + anéis, 2 + cabo cravejado, 3 ponta brilhante, 4 + gema na haste
        public static void SpearModel(Transform s, Color steel, float len, float back, float thick, bool big, int grade = 2, Color? glow = null)
        {
            Color wood = VoxelFactory.Hex("6a4a2e");
            Color face = Color.Lerp(steel, Color.white, 0.35f);
            Color dark = Color.Lerp(steel, Color.black, 0.22f);
            // From grade 3 up, the ferrule, tip socket and gem all use this fixed colour instead
            // of the steel colour.
            Color tip = grade >= 3 ? VoxelFactory.Hex("f0cc6a") : steel;
            // When no glow colour is passed, a fixed pale colour is used for the glowing parts and
            // the studded-band mix.
            Color fx = glow ?? new Color(0.86f, 0.90f, 1f);   // brilho da ponta
            // The shaft cube is centred at (len - back)/2 - 0.10 and is total - 0.20 long, so it
            // runs from z = -back to len - 0.20. For the one-hand spear that is -0.36 to 1.35.
            float total = len + back;

            // cabo (haste de madeira)
            VoxelFactory.Cube(s, new Vector3(0, 0, (len - back) * 0.5f - 0.10f),
                new Vector3(thick, thick, total - 0.20f), wood);
            // virola metálica na base
            VoxelFactory.Cube(s, new Vector3(0, 0, -back), new Vector3(thick + 0.03f, thick + 0.03f, 0.08f), tip);
            // faixas escuras no cabo
            int wraps = grade >= 4 ? 3 : 2;
            // The wraps are spaced 0.14 apart from z -0.06, at -0.06 and 0.08, plus 0.22 when
            // grade is 4 or more.
            for (int i = 0; i < wraps; i++)
                VoxelFactory.Cube(s, new Vector3(0, 0, -0.06f + i * 0.14f), new Vector3(thick + 0.02f, thick + 0.02f, 0.05f), VoxelFactory.Hex("3a2418"));

            // ponta: encaixe + cravo + lâmina
            float tipStart = len - (big ? 0.42f : 0.30f);
            // tipStart is the socket position, 0.30 or 0.42 behind len: 1.25 for the one-hand
            // spear and 1.98 for the two-hand. The blade, spike and point stack forward at +0.14,
            // +0.30 and +0.42.
            VoxelFactory.Cube(s, new Vector3(0, 0, tipStart), new Vector3(thick + 0.04f, thick + 0.04f, 0.08f), tip);  // encaixe
            // A big spear gets a taller blade (0.20 against 0.16) and a wider spike (0.13 against
            // 0.10). The edge strips are placed from the blade height.
            float blade = big ? 0.20f : 0.16f;
            float bw = big ? 0.13f : 0.10f;
            VoxelFactory.Cube(s, new Vector3(0, 0, tipStart + 0.14f), new Vector3(0.05f, blade, 0.20f), steel);  // lâmina
            VoxelFactory.Cube(s, new Vector3(0, 0, tipStart + 0.30f), new Vector3(0.045f, bw, 0.14f), steel);    // cravo
            VoxelFactory.Cube(s, new Vector3(0, 0, tipStart + 0.42f), new Vector3(0.04f, 0.05f, 0.10f), face);   // ponta
            // bordas claras da lâmina
            foreach (float e in new[] { -1f, 1f })
                VoxelFactory.Cube(s, new Vector3(0, e * (blade * 0.5f - 0.01f), tipStart + 0.15f),
                    new Vector3(0.052f, 0.020f, 0.18f), face);
            // From grade 3 up, the centre strip is drawn in the glow colour with an extra true
            // argument; below that it is drawn in darkened steel and a little thicker.
            if (grade >= 3) VoxelFactory.Cube(s, new Vector3(0, 0, tipStart + 0.24f),
                new Vector3(0.058f, 0.014f, 0.34f), fx, true);   // fio brilhante de frente a trás
            else VoxelFactory.Cube(s, new Vector3(0, 0, tipStart + 0.24f),
                new Vector3(0.056f, 0.022f, 0.34f), dark);

            // lança grande: barbelas laterais
            if (big)
                foreach (float e in new[] { -1f, 1f })
                    VoxelFactory.Cube(s, new Vector3(0, e * 0.14f, tipStart + 0.04f),
                        new Vector3(0.04f, 0.08f, 0.06f), steel);

            // Each grade check uses >=, so features add up. The default grade 2 draws the rings
            // and the studded band; grade 4 draws everything.
            if (grade >= 1)  // anéis metálicos junto à ponta
            {
                // The rings sit at x = ±(thick/2 + 0.006), just outside the shaft faces, and end
                // 0.13 behind the socket.
                foreach (float e in new[] { -1f, 1f })
                    VoxelFactory.Cube(s, new Vector3(e * (thick * 0.5f + 0.006f), 0f, tipStart - 0.13f),
                        new Vector3(0.012f, thick * 0.6f, 0.20f), Color.Lerp(steel, Color.black, 0.3f));
            }
            // The band colour is 60% of the way from the glow colour to a fixed red, so changing
            // glow also tints the band.
            if (grade >= 2)  // cabo cravejado: mistura de vermelho com a cor do brilho
                VoxelFactory.Cube(s, new Vector3(0, 0, tipStart - 0.075f),
                    new Vector3(thick + 0.026f, thick + 0.026f, 0.05f),
                    Color.Lerp(fx, new Color(0.7f, 0.12f, 0.12f), 0.6f));
            if (grade >= 3)  // cruzeta brilhante logo após o cabo
                VoxelFactory.Cube(s, new Vector3(0, 0, tipStart), new Vector3(thick + 0.046f, 0.03f, 0.03f), fx, true);
            // The gem sits at 40% of len along the shaft; with the 1.55 spear that is z 0.62.
            if (grade >= 4)  // gema na haste
                VoxelFactory.Cube(s, new Vector3(0, 0, len * 0.4f),
                    new Vector3(thick + 0.025f, thick + 0.025f, 0.035f), tip);
        }
    }

    // Martelo de guerra: lento, pesado, acerta uma área inteira.
    public class WarHammer : JobWeapon
    {
        public override string Name { get { return "Martelo de Guerra"; } }
        public override string Description { get { return "Martelo de duas mãos: pancadas lentas e pesadas que acertam em área. Ocupa a mão esquerda."; } }
        protected override bool Heavy { get { return true; } }
        protected override string BasicName { get { return "Pancadas Pesadas"; } }
        protected override string UltName { get { return "Impacto Sísmico"; } }
        protected override string UltText { get { return "Três pancadas no chão que abrem rachaduras em linha à frente."; } }
        protected override IEnumerator UltRun() { return UltSeismic(); }
        public override float MoveSpeed { get { return 6.2f; } }
        public override float MaxHp { get { return 275f; } }
        public override float PreferredRange { get { return 4.4f; } }

        public override void BuildModel(Transform s, bool golden)
        {
            this.golden = golden;
            // Same pattern as TwoHandSword: a temporary Hammer takes the owner and look settings,
            // then draws into this socket.
            var h = new Hammer { owner = owner };
            CopyLook(h);
            h.BuildModel(s, golden);
        }

        protected override IEnumerator Basic(int step)
        {
            // It shares HeavyBasic with TwoHandSword but passes false and a larger last factor,
            // 1.35 against 1.
            return HeavyBasic(step, 10.5f, false, 1.35f);
        }
    }
}
