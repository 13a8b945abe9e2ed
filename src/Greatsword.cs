/*
 * Builds and drives a two-handed greatsword: it assembles the voxel model, whose details depend on
 * grade, golden state and skin form, and it runs every attack as a coroutine. The attacks are a
 * three-step basic combo, three pool skills, two kit skills picked by name, an ultimate and a
 * timed frenzy. Each attack sets the owner's pose, movement and armor flags, waits, spawns
 * effects, and deals damage through Combat calls that report hit counts. Lingering effects such as
 * lava pulses, fire trails, frenzy waves and burning ground run in parallel through RunSide and
 * stop once owner is null. The frenzy state links Supreme, Frenzy, OnBasicStart and TickBurns.
 * Waves fire only while SupremeActive and drop points into burns, and Frenzy ticks that list until
 * the state ends and for up to 4 s after.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public class Greatsword : Weapon
    {
        /// <summary>
        /// Parallel to poolDesc and poolCd: the same index in all three arrays describes the same
        /// pool skill. The three Own* accessors clamp into 0..2 before reading them.
        /// </summary>
        static readonly string[] pool = new string[] { "Estocada Avançada", "Redemoinho", "Corte Ascendente" };
        static readonly string[] poolDesc = new string[]
        {
            "Avança com uma estocada que atravessa os inimigos.",
            "Gira com a lâmina estendida, acertando tudo em volta várias vezes.",
            "Corte de baixo para cima que joga todos em volta para o alto; o espadão sobe junto e corta 4 vezes no ar, o último descendo pesado.",
        };
        /// <summary>
        /// Cooldown in seconds per pool index, so index 2 (the rising cut) reads 9 s.
        /// </summary>
        static readonly float[] poolCd = new float[] { 5.0f, 7.0f, 9.0f };
        /// <summary>
        /// Fire palette shared by the kit skills, RisingCut and the frenzy. Motes take FireCore or
        /// FireA as their first color and FireB as their second.
        /// </summary>
        static readonly Color FireA = new Color(1.0f, 0.55f, 0.15f), FireB = new Color(1.0f, 0.20f, 0.08f), FireCore = new Color(1.0f, 0.92f, 0.55f);

        /// <summary>
        /// Found on the owner's weapon socket the first time ThrustGrip runs and reused from then
        /// on; it stays null while the owner, model or socket is missing.
        /// </summary>
        private WeaponStow gsStow;

        public override string Name { get { return "Espadão"; } }
        public override string Description { get { return "Lâmina enorme de duas mãos. Estocada avançada, redemoinho giratório, fincar a espada e explodir, e um corte gigantesco que atravessa tudo."; } }
        public override Color FxColor { get { return new Color(1.0f, 0.42f, 0.26f); } }
        public override string[] AbilityNames { get { return new string[] { "Golpes Pesados", "Estocada Avançada", "Redemoinho", "Corte do Crescente" }; } }
        public override float[] CooldownMax { get { return new float[] { 5.0f, 7.0f }; } }

        public override float MoveSpeed { get { return 6.3f; } }
        public override float MaxHp { get { return 265f; } }
        public override float PreferredRange { get { return 3.2f; } }
        protected override int OwnCount { get { return 3; } }
        /// <summary>
        /// Clamping means an out-of-range index reads the nearest end, so -1 gives entry 0 and 7
        /// gives entry 2.
        /// </summary>
        protected override string OwnName(int i) { return pool[Mathf.Clamp(i, 0, 2)]; }
        protected override string OwnDesc(int i) { return poolDesc[Mathf.Clamp(i, 0, 2)]; }
        protected override float OwnCd(int i) { return poolCd[Mathf.Clamp(i, 0, 2)]; }
        protected override IEnumerator OwnSkill(int i)
        {
            // Only 2 and 1 are matched here; any other index, including a negative one, runs
            // Skill1.
            if (i == 2) return RisingCut();
            if (i == 1) return Skill2();
            return Skill1();
        }

        /// <summary>
        /// Coordinates are in the socket's local space. Z runs along the sword, from the pommel
        /// near -0.69 to the tip near 2.5, Y is the blade's width and X its thickness.
        /// </summary>
        public override void BuildModel(Transform socket, bool golden)
        {
            // Espadão de duas mãos de aço: lâmina larga, guarda com pontas douradas
            // e punho longo enrolado em couro.
            this.golden = golden;
            // Detail tiers all read this grade. From 1 up the collar gets studs, from 2 the
            // leather turns red and the guard gets a gem, from 3 the edges, guard tips and pommel
            // glow in FxColor, and from 4 a plate and pommel fins are added.
            int grade = ModelGrade;
            Color blade = golden ? Gold : VoxelFactory.Hex("c8ced8");
            Color bladeHi = Color.Lerp(blade, Color.white, 0.35f);
            Color bladeLo = Color.Lerp(blade, Color.black, 0.32f);
            // The first matching tier wins: golden overrides grade entirely, then grade 3 or more,
            // 2, 1, and finally 0 or below each get their own tone.
            Color accent = golden ? VoxelFactory.Hex("fff1a8") : (grade >= 3 ? VoxelFactory.Hex("e2b04a") : (grade >= 2 ? VoxelFactory.Hex("b8862e") : (grade >= 1 ? VoxelFactory.Hex("9a7a4a") : VoxelFactory.Hex("6a6e78"))));
            Color accentLo = Color.Lerp(accent, Color.black, 0.30f);
            Color wood = VoxelFactory.Hex("3a2418");
            Color leather = grade >= 2 ? VoxelFactory.Hex("8a2a2a") : VoxelFactory.Hex("5a3a24");

            // Formas de detalhe (pela skin do jogador): trocam o punho, a guarda e a lâmina.
            int form = WeaponDetail.FormOf(variant, 8);
            // Arguments map by position, so BuildForm's steel, edge, dark, gold and goldDark
            // receive blade, bladeHi, bladeLo, accent and accentLo, its leather parameter receives
            // the wood color, and its wrap parameter receives the leather color.
            if (form != 0) { BuildForm(socket, form, grade, blade, bladeHi, bladeLo, accent, accentLo, wood, leather); return; }

            // Punho (longo, enrolado em couro)
            VoxelFactory.Cube(socket, new Vector3(0f, 0f, -0.20f), new Vector3(0.09f, 0.09f, 0.62f), wood, false, false, true, "v");
            // Three wraps at z -0.42, -0.24 and -0.06, each slightly wider than the 0.09 grip core
            // so they stand out from it.
            for (int i = 0; i < 3; i++)
            {
                VoxelFactory.Cube(socket, new Vector3(0f, 0f, -0.42f + i * 0.18f), new Vector3(0.1f, 0.1f, 0.06f), leather, false, false, true, "v");
            }
            // Pomo
            VoxelFactory.Cube(socket, new Vector3(0f, 0f, -0.55f), new Vector3(0.15f, 0.15f, 0.09f), accent, false, false, true, "v");
            // Smaller cap behind the pommel, in the darker accent tone.
            VoxelFactory.Cube(socket, new Vector3(0f, 0f, -0.62f), new Vector3(0.09f, 0.09f, 0.06f), accentLo, false, false, true, "v");

            // Guard (cruzeta larga com as pontas douradas e o miolo esculpido ao meio)
            VoxelFactory.Cube(socket, new Vector3(0f, 0f, 0.13f), new Vector3(0.64f, 0.11f, 0.12f), accent, false, false, true, "v");
            // The loop mirrors each guard tip to x = ±0.34, just inside the 0.64-wide crossbar
            // centered at 0.
            foreach (float s in new float[] { -1f, 1f })
            {
                VoxelFactory.Cube(socket, new Vector3(s * 0.34f, 0f, 0.19f), new Vector3(0.1f, 0.11f, 0.16f), accent, false, false, true, "v");
                VoxelFactory.Cube(socket, new Vector3(s * 0.34f, 0f, 0.29f), new Vector3(0.07f, 0.08f, 0.07f), accentLo, false, false, true, "v");
                if (grade >= 3) VoxelFactory.Cube(socket, new Vector3(s * 0.34f, 0f, 0.335f), new Vector3(0.04f, 0.05f, 0.03f), FxColor, true, false, true, "v");
            }
            // Dark block at the guard's center, larger than the crossbar in Y and Z so it reads as
            // a separate piece.
            VoxelFactory.Cube(socket, new Vector3(0f, 0f, 0.13f), new Vector3(0.16f, 0.15f, 0.17f), bladeLo, false, false, true, "v");
            if (grade >= 2) VoxelFactory.Cube(socket, new Vector3(0f, 0.08f, 0.13f), new Vector3(0.07f, 0.03f, 0.07f), FxColor, false, false, true, "v");

            // Colar de encaixe entre guarda e lâmina
            VoxelFactory.Cube(socket, new Vector3(0f, 0f, 0.33f), new Vector3(0.13f, 0.32f, 0.28f), bladeLo, false, false, true, "v");
            // Four studs, one per sign combination of x ±0.068 and y ±0.08, on the faces of the
            // collar block.
            if (grade >= 1)
            {
                foreach (float sx in new float[] { -1f, 1f })
                    foreach (float sy in new float[] { -1f, 1f })
                        VoxelFactory.Cube(socket, new Vector3(sx * 0.068f, sy * 0.08f, 0.33f), new Vector3(0.012f, 0.035f, 0.035f), Color.Lerp(blade, accent, 0.6f), false, false, true, "v");
            }

            // Lâmina comprida de aço
            VoxelFactory.Cube(socket, new Vector3(0f, 0f, 1.27f), new Vector3(0.125f, 0.48f, 1.86f), blade, false, false, true, "v");
            VoxelFactory.Cube(socket, new Vector3(0f, 0f, 1.06f), new Vector3(0.135f, 0.12f, 1.36f), bladeLo, false, false, true, "v");
            // The two highlight strips sit at y ±0.225, against the 0.24 half-width of the main
            // blade, which makes them read as its edges.
            VoxelFactory.Cube(socket, new Vector3(0f, 0.225f, 1.27f), new Vector3(0.085f, 0.05f, 1.82f), bladeHi, false, false, true, "v");
            VoxelFactory.Cube(socket, new Vector3(0f, -0.225f, 1.27f), new Vector3(0.085f, 0.05f, 1.82f), bladeHi, false, false, true, "v");

            // Fio brilhando ao longo da lâmina
            if (grade >= 3)
            {
                foreach (float sx in new float[] { -1f, 1f })
                    VoxelFactory.Cube(socket, new Vector3(sx * 0.0695f, 0f, 1.10f), new Vector3(0.004f, 0.035f, 1.16f), FxColor, true, false, true, "v");
            }

            // Reforços laterais na base da lâmina
            foreach (float s in new float[] { -1f, 1f })
            {
                // Mirrored to y ±0.20 at z 0.52, near the blade's base at 0.34, in a color a
                // quarter of the way from blade toward accent.
                VoxelFactory.Cube(socket, new Vector3(0f, s * 0.20f, 0.52f), new Vector3(0.15f, 0.1f, 0.16f), Color.Lerp(blade, accent, 0.25f), false, false, true, "v");
            }

            // Ponta — lâmina larga de aço
            VoxelFactory.Cube(socket, new Vector3(0f, 0f, 2.26f), new Vector3(0.115f, 0.38f, 0.14f), blade, false, false, true, "v");
            // Each tip step is shorter and narrower than the one before (0.38, 0.24, 0.11 wide),
            // which tapers the point.
            VoxelFactory.Cube(socket, new Vector3(0f, 0f, 2.38f), new Vector3(0.10f, 0.24f, 0.11f), blade, false, false, true, "v");
            VoxelFactory.Cube(socket, new Vector3(0f, 0f, 2.48f), new Vector3(0.09f, 0.11f, 0.09f), bladeHi, false, false, true, "v");

            // Gema brilhando na ponta do pomo
            if (grade >= 3)
            {
                VoxelFactory.Cube(socket, new Vector3(0f, 0f, -0.655f), new Vector3(0.05f, 0.05f, 0.025f), FxColor, true, false, true, "v");
            }

            // Placa sobre a base da lâmina
            if (grade >= 4)
            {
                // Thin plate at z 0.635 across the blade base, wider than the 0.48 blade.
                VoxelFactory.Cube(socket, new Vector3(0f, 0f, 0.635f), new Vector3(0.14f, 0.42f, 0.035f), accent, false, false, true, "v");
                // Aletas no pomo
                for (int i = -1; i <= 1; i++)
                    VoxelFactory.Cube(socket, new Vector3(0f, i * 0.04f, -0.69f), new Vector3(0.035f, 0.025f, i == 0 ? 0.06f : 0.04f), accent, false, false, true, "v");
            }
        }

        /// <summary>
        /// Builds a skin-specific variant. Every form shares the grip core and wraps; the switch
        /// then adds its own pommel, guard and blade. Forms 1, 2 and 3 have their own cases and any
        /// other value falls to the default case. Within each form, g gates extra pieces in the
        /// same tiers as BuildModel.
        /// </summary>
        private void BuildForm(Transform s, int form, int g, Color steel, Color edge, Color dark, Color gold, Color goldDark, Color leather, Color wrap)
        {
            // Punho comum a todas as formas; guarda e lâmina mudam por forma.
            Color steelHi = Color.Lerp(steel, Color.white, 0.16f);
            // Darker copy of the wrap color, alternated with it so the four wraps read as separate
            // bands.
            Color wrapLo = Color.Lerp(wrap, Color.black, 0.30f);

            VoxelFactory.Cube(s, new Vector3(0, 0, -0.20f), new Vector3(0.09f, 0.09f, 0.62f), leather, false, false, true, "v");
            // Four wraps at z -0.45, -0.31, -0.17 and -0.03; even indices use wrap, odd ones
            // wrapLo.
            for (int i = 0; i < 4; i++) VoxelFactory.Cube(s, new Vector3(0, 0, -0.45f + i * 0.14f), new Vector3(0.10f, 0.10f, 0.045f), (i & 1) == 0 ? wrap : wrapLo, false, false, true, "v");
            switch (form)
            {
            case 1: // ARKOS — guard grande, lâmina de aço larga
                VoxelFactory.Cube(s, new Vector3(0, 0, -0.56f), new Vector3(0.14f, 0.16f, 0.10f), gold, false, false, true, "v");
                VoxelFactory.Cube(s, new Vector3(0, 0, -0.625f), new Vector3(0.10f, 0.12f, 0.04f), goldDark, false, false, true, "v");
                VoxelFactory.Cube(s, new Vector3(0, 0, 0.14f), new Vector3(0.15f, 0.5f, 0.10f), gold, false, false, true, "v");
                VoxelFactory.Cube(s, new Vector3(0, 0, 0.14f), new Vector3(0.17f, 0.18f, 0.14f), dark, false, false, true, "v");
                VoxelFactory.Cube(s, new Vector3(0, 0, 0.24f), new Vector3(0.12f, 0.36f, 0.12f), dark, false, false, true, "v");
                // This blade is centered at z 1.2 with length 1.9, spanning z 0.25 to 2.15. The
                // two tip pieces shifted toward negative Y make the point sit off-center.
                VoxelFactory.Cube(s, new Vector3(0, 0, 1.2f), new Vector3(0.11f, 0.6f, 1.9f), steel, false, false, true, "v");
                VoxelFactory.Cube(s, new Vector3(0, -0.27f, 1.2f), new Vector3(0.13f, 0.07f, 1.86f), dark, false, false, true, "v");
                VoxelFactory.Cube(s, new Vector3(0, 0.285f, 1.2f), new Vector3(0.08f, 0.06f, 1.84f), edge, false, false, true, "v");
                VoxelFactory.Cube(s, new Vector3(0, -0.12f, 1.0f), new Vector3(0.12f, 0.08f, 1.2f), dark, false, false, true, "v");
                VoxelFactory.Cube(s, new Vector3(0, -0.08f, 2.2f), new Vector3(0.105f, 0.44f, 0.12f), steel, false, false, true, "v");
                VoxelFactory.Cube(s, new Vector3(0, -0.16f, 2.31f), new Vector3(0.10f, 0.28f, 0.10f), steel, false, false, true, "v");
                VoxelFactory.Cube(s, new Vector3(0, -0.23f, 2.40f), new Vector3(0.09f, 0.14f, 0.08f), edge, false, false, true, "v");
                VoxelFactory.Cube(s, new Vector3(0, -0.27f, 2.24f), new Vector3(0.12f, 0.06f, 0.26f), dark, false, false, true, "v");
                // Two dark notches at z 0.55 and 0.78 when g is at least 1; like every detail in
                // this switch, it is gated on g rather than on a value stored in the class.
                if (g >= 1) foreach (float yv in new float[] { 0.55f, 0.78f }) VoxelFactory.Cube(s, new Vector3(0, 0.12f, yv), new Vector3(0.115f, 0.05f, 0.05f), Color.Lerp(dark, Color.black, 0.3f), false, false, true, "v");
                if (g >= 2) foreach (float sx in new float[] { -1f, 1f }) VoxelFactory.Cube(s, new Vector3(sx * 0.087f, 0, 0.14f), new Vector3(0.012f, 0.06f, 0.06f), FxColor, true, false, true, "v");
                if (g >= 3) { foreach (float sx in new float[] { -1f, 1f }) VoxelFactory.Cube(s, new Vector3(sx * 0.062f, -0.12f, 1.0f), new Vector3(0.004f, 0.025f, 1.0f), FxColor, true, false, true, "v"); VoxelFactory.Cube(s, new Vector3(0, 0, -0.655f), new Vector3(0.05f, 0.05f, 0.025f), FxColor, true, false, true, "v"); }
                if (g >= 4) VoxelFactory.Cube(s, new Vector3(0, 0, 0.31f), new Vector3(0.13f, 0.62f, 0.035f), gold, false, false, true, "v");
                break;
            case 2: // IRONTUSK — guard de presas laterais, lâmina de aço com presas serradas na aresta
                VoxelFactory.Cube(s, new Vector3(0, 0, -0.56f), new Vector3(0.13f, 0.13f, 0.08f), gold, false, false, true, "v");
                VoxelFactory.Cube(s, new Vector3(0, 0, -0.63f), new Vector3(0.09f, 0.09f, 0.06f), goldDark, false, false, true, "v");
                VoxelFactory.Cube(s, new Vector3(0, 0, -0.675f), new Vector3(0.05f, 0.05f, 0.04f), gold, false, false, true, "v");
                // The crossbar is 0.62 wide in Y, and the loop below puts its tusk ends at y
                // ±0.31, its outer limits.
                VoxelFactory.Cube(s, new Vector3(0, 0, 0.14f), new Vector3(0.10f, 0.62f, 0.09f), gold, false, false, true, "v");
                foreach (float sx in new float[] { -1f, 1f })
                {
                    VoxelFactory.Cube(s, new Vector3(0, sx * 0.31f, 0.20f), new Vector3(0.10f, 0.07f, 0.16f), gold, false, false, true, "v");
                    VoxelFactory.Cube(s, new Vector3(0, sx * 0.31f, 0.30f), new Vector3(0.07f, 0.05f, 0.06f), goldDark, false, false, true, "v");
                    VoxelFactory.Cube(s, new Vector3(0, sx * 0.14f, 0.57f), new Vector3(0.10f, 0.10f, 0.05f), gold, false, false, true, "v");
                }
                VoxelFactory.Cube(s, new Vector3(0, 0, 0.14f), new Vector3(0.15f, 0.16f, 0.15f), dark, false, false, true, "v");
                VoxelFactory.Cube(s, new Vector3(0, 0, 0.37f), new Vector3(0.12f, 0.20f, 0.36f), dark, false, false, true, "v");
                // Separador enrolado logo após o colar.
                VoxelFactory.Cube(s, new Vector3(0, 0, 0.33f), new Vector3(0.13f, 0.21f, 0.04f), wrap, false, false, true, "v");
                VoxelFactory.Cube(s, new Vector3(0, 0, 1.40f), new Vector3(0.11f, 0.34f, 1.70f), steel, false, false, true, "v");
                VoxelFactory.Cube(s, new Vector3(0, 0, 1.30f), new Vector3(0.125f, 0.05f, 1.50f), steelHi, false, false, true, "v");
                // Teeth alternate sides: the expression is even on the +Y side for even i and on
                // the -Y side for odd i, so i = 0 puts a tooth at +Y, i = 1 at -Y, and so on. That
                // gives seven teeth from z 0.65 to 2.15 in 0.25 steps.
                for (int i = 0; i < 7; i++) foreach (float sx in new float[] { -1f, 1f }) if (((i + (sx > 0 ? 0 : 1)) & 1) == 0) VoxelFactory.Cube(s, new Vector3(0, sx * 0.185f, 0.65f + i * 0.25f), new Vector3(0.09f, 0.07f, 0.17f), edge, false, false, true, "v");
                VoxelFactory.Cube(s, new Vector3(0, 0, 2.30f), new Vector3(0.10f, 0.26f, 0.12f), steel, false, false, true, "v");
                VoxelFactory.Cube(s, new Vector3(0, 0, 2.40f), new Vector3(0.09f, 0.16f, 0.10f), steel, false, false, true, "v");
                VoxelFactory.Cube(s, new Vector3(0, 0, 2.49f), new Vector3(0.08f, 0.07f, 0.08f), edge, false, false, true, "v");
                if (g >= 2) foreach (float sx in new float[] { -1f, 1f }) VoxelFactory.Cube(s, new Vector3(sx * 0.081f, 0, 0.14f), new Vector3(0.012f, 0.05f, 0.05f), FxColor, true, false, true, "v");
                if (g >= 3) { foreach (float sx in new float[] { -1f, 1f }) VoxelFactory.Cube(s, new Vector3(sx * 0.0645f, 0, 1.30f), new Vector3(0.004f, 0.020f, 1.20f), FxColor, true, false, true, "v"); VoxelFactory.Cube(s, new Vector3(0, 0, -0.70f), new Vector3(0.030f, 0.03f, 0.02f), FxColor, true, false, true, "v"); }
                if (g >= 4) VoxelFactory.Cube(s, new Vector3(0, 0, 0.50f), new Vector3(0.13f, 0.21f, 0.03f), gold, false, false, true, "v");
                break;
            case 3: // ORUSU — pomo na diagonal, lâmina em três segmentos com fio de cada lado
                VoxelFactory.Cube(s, new Vector3(0, 0, -0.565f), new Vector3(0.17f, 0.17f, 0.07f), gold, false, false, true, "v");
                // Cube returns an object whose transform can be changed afterward. Rotating this
                // slightly smaller dark block 45° around Z turns it into a diamond inside the
                // square pommel.
                VoxelFactory.Cube(s, new Vector3(0, 0, -0.565f), new Vector3(0.15f, 0.15f, 0.075f), goldDark, false, false, true, "v").transform.localRotation = Quaternion.Euler(0, 0, 45);
                VoxelFactory.Cube(s, new Vector3(0, 0, 0.14f), new Vector3(0.10f, 0.78f, 0.085f), gold, false, false, true, "v");
                foreach (float sx in new float[] { -1f, 1f })
                {
                    VoxelFactory.Cube(s, new Vector3(0, sx * 0.39f, 0.14f), new Vector3(0.12f, 0.08f, 0.12f), goldDark, false, false, true, "v");
                }
                VoxelFactory.Cube(s, new Vector3(0, 0, 0.14f), new Vector3(0.16f, 0.14f, 0.16f), dark, false, false, true, "v");
                VoxelFactory.Cube(s, new Vector3(0, 0, 0.24f), new Vector3(0.13f, 0.10f, 0.12f), gold, false, false, true, "v");
                { // três segmentos de lâmina afinando até a ponta
                    // posY values are used as Z centers, bodyX as widths on Y and bodyZ as lengths
                    // on Z. Centers 0.68, 1.43 and 2.03 with lengths 0.8, 0.7 and 0.5 give
                    // segments spanning z 0.28–1.08, 1.08–1.78 and 1.78–2.28, which meet end to
                    // end while narrowing from 0.42 to 0.27.
                    float[] posY = { 0.68f, 1.43f, 2.03f };
                    float[] bodyZ = { 0.8f, 0.7f, 0.5f };
                    float[] bodyX = { 0.42f, 0.36f, 0.27f };
                    float[] thick = { 0.11f, 0.105f, 0.10f };
                    for (int i = 0; i < 3; i++)
                    {
                        VoxelFactory.Cube(s, new Vector3(0, 0, posY[i]), new Vector3(thick[i], bodyX[i], bodyZ[i]), steel, false, false, true, "v");
                        foreach (float sx in new float[] { -1f, 1f })
                            VoxelFactory.Cube(s, new Vector3(0, sx * (bodyX[i] * 0.5f - 0.005f), posY[i]), new Vector3(thick[i] - 0.03f, 0.04f, bodyZ[i] - 0.01f), edge, false, false, true, "v");
                    }
                    VoxelFactory.Cube(s, new Vector3(0, 0, 2.34f), new Vector3(0.09f, 0.16f, 0.12f), steel, false, false, true, "v");
                    VoxelFactory.Cube(s, new Vector3(0, 0, 2.44f), new Vector3(0.08f, 0.07f, 0.10f), edge, false, false, true, "v");
                    // One long highlight strip from z 0.325 to 2.275 runs over all three segments.
                    VoxelFactory.Cube(s, new Vector3(0, 0, 1.30f), new Vector3(0.125f, 0.04f, 1.95f), steelHi, false, false, true, "v");
                    if (g >= 2) foreach (float sx in new float[] { -1f, 1f }) VoxelFactory.Cube(s, new Vector3(sx * 0.086f, 0, 0.14f), new Vector3(0.012f, 0.06f, 0.06f), FxColor, true, false, true, "v");
                    if (g >= 3)
                    {
                        foreach (float sx in new float[] { -1f, 1f })
                        {
                            VoxelFactory.Cube(s, new Vector3(sx * 0.0645f, 0, 1.10f), new Vector3(0.004f, 0.018f, 1.40f), FxColor, true, false, true, "v");
                            VoxelFactory.Cube(s, new Vector3(sx * 0.108f, 0, -0.565f), new Vector3(0.012f, 0.05f, 0.05f), FxColor, true, false, true, "v");
                        }
                    }
                    if (g >= 4) foreach (float sx in new float[] { -1f, 1f }) VoxelFactory.Cube(s, new Vector3(0, sx * 0.435f, 0.14f), new Vector3(0.13f, 0.03f, 0.13f), gold, false, false, true, "v");
                }
                break;
            // Reached by every form value other than 1, 2 and 3. Form 0 never arrives here because
            // BuildModel handles it before calling BuildForm.
            default: // AJAVI — cruzeta parruda, lâmina com ponta descendente em degraus
                VoxelFactory.Cube(s, new Vector3(0, 0, -0.56f), new Vector3(0.13f, 0.20f, 0.07f), gold, false, false, true, "v");
                foreach (float sx in new float[] { -1f, 1f })
                {
                    // Each mirrored pair gets a tilt of opposite sign (-sx·25° for the pommel
                    // wings, sx·25° for the guard arms), so the two sides splay symmetrically.
                    VoxelFactory.Cube(s, new Vector3(0, sx * 0.11f, -0.60f), new Vector3(0.10f, 0.05f, 0.10f), goldDark, false, false, true, "v").transform.localRotation = Quaternion.Euler(-sx * 25f, 0, 0);
                    VoxelFactory.Cube(s, new Vector3(0, sx * 0.16f, 0.18f), new Vector3(0.11f, 0.30f, 0.09f), gold, false, false, true, "v").transform.localRotation = Quaternion.Euler(sx * 25f, 0, 0);
                    VoxelFactory.Cube(s, new Vector3(0, sx * 0.30f, 0.25f), new Vector3(0.08f, 0.06f, 0.08f), goldDark, false, false, true, "v");
                }
                VoxelFactory.Cube(s, new Vector3(0, 0, 0.14f), new Vector3(0.15f, 0.16f, 0.15f), dark, false, false, true, "v");
                VoxelFactory.Cube(s, new Vector3(0, 0, 0.30f), new Vector3(0.12f, 0.30f, 0.2f), dark, false, false, true, "v");
                VoxelFactory.Cube(s, new Vector3(0, 0, 1.15f), new Vector3(0.11f, 0.44f, 1.50f), steel, false, false, true, "v");
                VoxelFactory.Cube(s, new Vector3(0, -0.23f, 1.15f), new Vector3(0.13f, 0.06f, 1.50f), dark, false, false, true, "v");
                VoxelFactory.Cube(s, new Vector3(0, 0.235f, 1.15f), new Vector3(0.08f, 0.05f, 1.48f), edge, false, false, true, "v");
                VoxelFactory.Cube(s, new Vector3(0, -0.05f, 1.05f), new Vector3(0.12f, 0.07f, 1.1f), dark, false, false, true, "v");
                {
                    // Four steps form the drooping tip. Each one sits lower (dropY), is shorter
                    // (dH), lies further along Z (dZ) and is a bit thinner than the last, so the
                    // point bends toward -Y.
                    float[] dropY = { -0.04f, -0.10f, -0.17f, -0.24f };
                    float[] dH = { 0.42f, 0.36f, 0.28f, 0.18f };
                    float[] dZ = { 1.97f, 2.10f, 2.21f, 2.30f };
                    float[] dL = { 0.14f, 0.12f, 0.10f, 0.09f };
                    for (int i = 0; i < 4; i++)
                    {
                        VoxelFactory.Cube(s, new Vector3(0, dropY[i], dZ[i]), new Vector3(0.105f - i * 0.005f, dH[i], dL[i]), steel, false, false, true, "v");
                        // The edge strip rides along each step's top face, at dropY + dH/2 -
                        // 0.012. For the first step that is -0.04 + 0.21 - 0.012 = 0.158.
                        VoxelFactory.Cube(s, new Vector3(0, dropY[i] + dH[i] * 0.5f - 0.012f, dZ[i]), new Vector3(0.08f, 0.035f, dL[i]), edge, false, false, true, "v");
                    }
                    VoxelFactory.Cube(s, new Vector3(0, -0.30f, 2.38f), new Vector3(0.08f, 0.09f, 0.08f), edge, false, false, true, "v");
                    if (g >= 2)
                        foreach (float sx in new float[] { -1f, 1f })
                            VoxelFactory.Cube(s, new Vector3(sx * 0.081f, 0, 0.14f), new Vector3(0.012f, 0.06f, 0.06f), FxColor, true, false, true, "v");
                    if (g >= 3)
                    {
                        foreach (float sx in new float[] { -1f, 1f })
                            VoxelFactory.Cube(s, new Vector3(sx * 0.062f, -0.05f, 1.05f), new Vector3(0.004f, 0.025f, 0.9f), FxColor, true, false, true, "v");
                        VoxelFactory.Cube(s, new Vector3(0, 0, -0.6f), new Vector3(0.05f, 0.05f, 0.025f), FxColor, true, false, true, "v");
                    }
                    if (g >= 4)
                        foreach (float sx in new float[] { -1f, 1f })
                            VoxelFactory.Cube(s, new Vector3(sx * 0.0665f, -0.23f, 1.15f), new Vector3(0.004f, 0.02f, 1.3f), gold, false, false, true, "v");
                }
                break;
            }
        }

        /// <summary>
        /// Three-step basic combo. Step 0 is a horizontal sweep, step 1 an overhead smash, and any
        /// higher step the eight-slice spin. The aim is locked once at the start, and every later
        /// hit and dash uses that dir.
        /// </summary>
        protected override IEnumerator Basic(int step)
        {
            Vector3 dir = LockAim();
            if (step == 0)
            {
                // Varrida horizontal pesada com um passo curto à frente.
                owner.actionMove = 0.2f;
                // Small forward drift is still allowed during the wind-up through actionMove.
                HeavySweep.WindUp(owner, +1f, 38f);
                using (NetSync.Local())
                    Fx.Mote(Pos + Vector3.up * 1.05f + Combat.Flat(Quaternion.Euler(0f, 70f, 0f) * dir) * 1.4f, Vector3.up * 0.6f, Color.white, FxColor, 0.08f, 0.2f);
                yield return W(0.11f);
                owner.Dash(dir * 6.5f, 0.11f);
                Sfx.Play(Snd.HeavySwing, 0.9f, 0.9f);
                Fx.SlashArc(Pos, dir, 3.3f, 170f, FxColor, 1.05f, false, 0.24f);
                Fx.SlashArc(Pos, dir, 2.9f, 150f, Color.white, 1.05f, false, 0.08f);
                SweepSparks(dir, +1f);
                // Arc returns how many fighters were hit. Hit-stop and shake are added only when
                // that count is above zero, so a whiff has no freeze.
                if (Combat.Arc(owner, Pos, dir, 3.9f, 105f, H(9.5f, 0.25f, 0f, true), 7f) > 0) { Fx.HitStop(0.035f, 0.04f); Fx.Shake(0.18f, 0.08f); }
                OpenRecovery();
                // The swing durations are divided by WaitScale here, because they go straight to
                // HeavySweep rather than through the class's own wait helper.
                yield return HeavySweep.Swing(owner, +1f, 0.11f / WaitScale, 0.12f / WaitScale);
            }
            else if (step == 1)
            {
                // Golpe de cima para baixo: a lâmina bate no chão à frente e racha o solo.
                owner.actionMove = 0.15f;
                owner.Pose(new Vector3(-168f, 12f, 0f), new Vector3(-160f, -14f, 0f), new Vector3(-16f, 0f, 0f), 34f);
                using (NetSync.Local())
                    for (int i = 0; i < 4; i++) Fx.Mote(Pos + Vector3.up * 2.7f + UnityEngine.Random.insideUnitSphere * 0.35f, Vector3.up * 0.8f, Color.white, FxColor, 0.09f, 0.25f);
                yield return W(0.14f);
                owner.Dash(dir * 7.5f, 0.1f);
                owner.Pose(new Vector3(-24f, 0f, 0f), new Vector3(-28f, 8f, 0f), new Vector3(36f, 0f, 0f), 120f);
                Sfx.Play(Snd.HeavySwing, 1f, 0.75f);
                Fx.SlashArc(Pos, dir, 2.6f, 80f, FxColor, 1.55f, true, 0.3f, 1.3f);
                Fx.SlashArc(Pos, dir, 2.3f, 70f, Color.white, 1.55f, true, 0.1f, 1.3f);
                yield return W(0.05f);
                // Impact point 2.3 m ahead of the owner after the dash, where the ground effects
                // and the small radial hit are centered.
                Vector3 at = Pos + dir * 2.3f;
                Fx.Shot(4, Pos + dir * 1.2f, dir, 5.5f, FxColor, 0.55f, 0.55f);
                Fx.Impact(at, Vector3.up, FxColor, 0.8f, 1);
                Fx.Burst(at, VoxelFactory.Hex("8a6040"), 10, 7f, 0.15f, 0.55f, 16f, 1.6f);
                Fx.Ring(at, 0.3f, FxColor, 22, 6f, 0.1f, 0.18f, 0.3f);
                using (NetSync.Local()) Fx.Shockwave(at, 2.4f, FxColor, 0.6f);
                Sfx.Play(Snd.WallSlam, 0.7f, 1.1f, 0.06f);
                // Counts from the 4.8 m line and the 1.6 m radial at the impact point are summed.
                // A fighter caught by both is counted twice, and any nonzero total picks the
                // stronger shake and the hit-stop.
                int hitS = Combat.Line(owner, Pos, dir, 4.8f, 1.8f, H(11.5f, 0.35f, 1.5f, true), 6f, null) + Combat.Radial(owner, at, 1.6f, H(3f, 0.1f, 1f, false), 3f);
                Fx.Shake(hitS > 0 ? 0.32f : 0.18f, 0.12f);
                if (hitS > 0) Fx.HitStop(0.05f, 0.04f);
                OpenRecovery();
                yield return W(0.08f);
                owner.Pose(new Vector3(-34f, 0f, 0f), new Vector3(-36f, 12f, 0f), new Vector3(12f, 0f, 0f), 24f);
                yield return W(0.16f);
            }
            else
            {
                // Redemoinho: 8 cortes girando uma volta inteira em torno do corpo, com super armadura.
                owner.actionMove = 0.12f;
                HeavySweep.SpinWindUp(owner, 36f);
                using (NetSync.Local()) Fx.Ring(Pos, 1.2f, FxColor, 16, -3f, 0.15f, 0.12f, 0.25f);
                yield return W(0.16f);
                // Super armor stays on through all eight slices and is cleared just before the
                // recovery.
                owner.superArmor = true;
                HeavySweep.SpinHold(owner, 60f);
                owner.Dash(dir * 5f, 0.22f);
                Sfx.Play(Snd.HeavySwing, 1f, 0.7f);
                // The same set is passed to all eight Radial calls, so hits are tracked across the
                // whole spin rather than per slice.
                var hitSpin = new HashSet<Fighter>();
                // Yaw of the locked aim, used as the starting angle of the spin.
                float ang0 = Quaternion.LookRotation(dir).eulerAngles.y;
                int spinHits = 0; // golpes que o redemoinho acertou — confirma o hit-stop no fim
                for (int rd = 1; rd <= 8; rd++)
                {
                    // rd runs 1..8 in 45° steps, so the last slice lands on ang0 + 360°, facing
                    // the aim direction again.
                    Vector3 look = Quaternion.Euler(0f, ang0 + rd * 360f / 8f, 0f) * Vector3.forward;
                    owner.facing = look;
                    HeavySweep.SpinHold(owner, 60f);
                    Fx.SlashArc(Pos, look, 3.6f, 60f, rd % 2 == 0 ? FxColor : Color.white, 1.05f, false, 0.26f);
                    using (NetSync.Local())
                    {
                        // The direction rotated 90° in the ground plane, so the sparks fly tangent
                        // to the spin.
                        Vector3 ptn = new Vector3(-look.z, 0f, look.x);
                        Fx.Mote(Pos + look * 3.4f + Vector3.up * 1.05f, ptn * 7f + Vector3.up * 0.5f, Color.white, FxColor, 0.09f, 0.28f);
                    }
                    // spinHits adds up the counts from every slice and is read once after the loop
                    // to decide the final hit-stop.
                    spinHits += Combat.Radial(owner, Pos, 4.2f, H(14f, 0.45f, 4f, true), 12f, hitSpin);
                    yield return W(0.03f);
                }
                // Facing is restored to the aim after the spin has rotated it.
                owner.facing = dir;
                Fx.SlashArc(Pos, dir, 3.9f, 360f, FxColor, 1.05f, false, 0.20f);
                Fx.Ring(Pos, 0.4f, FxColor, 36, 9f, 0.15f, 0.2f, 0.4f);
                using (NetSync.Local()) Fx.Shockwave(Pos, 4.4f, FxColor, 0.8f);
                Fx.Burst(Pos, VoxelFactory.Hex("8a6040"), 8, 6f, 0.13f, 0.5f, 16f, 1.2f);
                Fx.Shake(0.4f, 0.18f);
                if (spinHits > 0) Fx.HitStop(0.06f, 0.04f);
                owner.superArmor = false;
                OpenRecovery();
                yield return HeavySweep.SpinRecover(owner, 0.28f / WaitScale);
            }
        }
        /// <summary>
        /// Five sparks at yaws of 80°, 40°, 0°, -40° and -80° from dir, multiplied by side, so side
        /// = -1 mirrors the sweep. Each spark starts 3.1 m out on that ray.
        /// </summary>
        void SweepSparks(Vector3 dir, float side)
        {
            // um arco de faíscas varrendo de um lado a outro, no mesmo plano da varrida
            using (NetSync.Local())
                for (int i = 0; i < 5; i++)
                {
                    float ang = Mathf.Lerp(80f, -80f, i / 4f) * side;
                    Vector3 off = Quaternion.Euler(0f, ang, 0f) * dir;
                    // Tangent to the arc, rotated -90°·side from the spark's own ray, so the
                    // sparks seem carried along the swing.
                    Vector3 tn = Quaternion.Euler(0f, -90f * side, 0f) * off;
                    Fx.Mote(Pos + off * 3.1f + Vector3.up * 1.05f, tn * 6f + Vector3.up * 0.4f, Color.white, FxColor, 0.08f, 0.22f);
                }
        }

        // ---- Golpes-chave do Espadão ----
        // "Salto Vulcânico": salto em direção ao inimigo mais próximo (ou à mira), mergulho
        // com a lâmina e uma cratera de lava com 3 pulsos crescentes. "Investida Infernal":
        // um avanço de fogo guiável que deixa um rastro em chamas e explode ao fim.
        protected override IEnumerator KitOverride(KitSkill k)
        {
            // A null kit, or any name other than the two exact strings below, returns null.
            if (k == null) return null;
            if (k.name == "Salto Vulcânico") return VolcanicLeap(k);
            if (k.name == "Investida Infernal") return InfernalCharge(k);
            return null;
        }

        // Salto Vulcânico: concentra fogo, salta até o alvo (no máximo 11 m), mergulha com a
        // espada e crava no chão, abrindo o mar de lava.
        IEnumerator VolcanicLeap(KitSkill k)
        {
            // skillArea scales every radius of the landing and of the lava pulses.
            float A = owner.skillArea;
            // Goes for the nearest enemy within 12 m. With none in range it jumps 7 m along the
            // aim instead.
            Fighter target = Combat.NearestEnemy(owner, 12f);
            Vector3 aim = LockAim();
            Vector3 at = target != null ? target.transform.position : Pos + aim * 7f;
            // Kept 0.5 inside the arena before the flat offset is measured.
            at = Combat.ClampToArena(Pos, at, 0.5f);
            Vector3 jump = Combat.Flat(at - Pos);
            // The horizontal jump is capped at 11 m, so a target 15 m away gives a jump of 11 m
            // toward it.
            if (jump.magnitude > 11f) jump = jump.normalized * 11f;
            // Only turns to face the jump when it is longer than about 0.32 m (sqrt of 0.1).
            // Otherwise the locked aim is kept, so a near-zero jump doesn't produce a NaN
            // direction.
            if (jump.sqrMagnitude > 0.1f)
            {
                aim = jump.normalized;
                owner.facing = aim;
            }
            owner.actionMove = 0f;
            owner.superArmor = true;
            owner.Pose(new Vector3(-60f, 20f, 0f), new Vector3(-60f, -20f, 0f), new Vector3(32f, 0f, 0f), 40f);
            Fx.Magic(1, Pos, aim, 1.7f, 0.5f, FireA);
            using (NetSync.Local())
                for (int i = 0; i < 8; i++)
                {
                    Vector3 o = Quaternion.Euler(0f, i * 45f, 0f) * Vector3.forward * 1.6f;
                    Fx.Mote(Pos + o + Vector3.up * 0.1f, -o * 2.5f + Vector3.up * 1.5f, FireCore, FireB, 0.14f, 0.35f, 0f);
                }
            Sfx.Play(Snd.UltCharge, 0.45f, 1.3f);
            yield return W(0.16f);
            // Max keeps any longer invulnerability the owner already has.
            owner.invuln = Mathf.Max(owner.invuln, 0.5f);
            Sfx.Play(Snd.Dash, 1f, 0.6f);
            Fx.Burst(Pos, VoxelFactory.Hex("8a6040"), 10, 6f, 0.14f, 0.5f, 14f, 1f);
            Fx.Ring(Pos, 0.3f, FireA, 20, 7f, 0.1f, 0.2f, 0.3f);
            owner.vy = 17f;
            // The horizontal velocity is the jump divided by 0.58, so an 11 m jump becomes about
            // 19 per second and covers the distance in about 0.58 s, inside the 0.95 s dash.
            owner.Dash(jump / 0.58f, 0.95f);
            owner.Pose(new Vector3(-172f, 8f, 0f), new Vector3(-172f, -8f, 0f), new Vector3(-22f, 0f, 0f), 30f);
            float t = 0f;
            float trail = 0f;
            bool diving = false;
            // Caps the airborne phase at 1.1 s even if the owner never reports being grounded.
            while (t < 1.1f)
            {
                t += Time.deltaTime;
                trail -= Time.deltaTime;
                // Trail effects every 0.05 s, independent of frame rate.
                if (trail <= 0f)
                {
                    trail = 0.05f;
                    Fx.Afterimage(owner.model, FireA, 0.22f, 0.6f, 0.9f);
                    using (NetSync.Local())
                        Fx.Mote(Pos + Vector3.up * UnityEngine.Random.Range(0.5f, 2.2f), UnityEngine.Random.insideUnitSphere * 1.2f + Vector3.up * 1.5f, FireCore, FireB, UnityEngine.Random.Range(0.12f, 0.2f), 0.5f, -1f);
                }
                // ---- mergulho: depois de 0.4 s a espada aponta para baixo e a queda acelera ----
                if (!diving && t > 0.4f)
                {
                    diving = true;
                    owner.Pose(new Vector3(-118f, 0f, 0f), new Vector3(-118f, 0f, 0f), new Vector3(30f, 0f, 0f), 70f);
                    Sfx.Play(Snd.HeavySwing, 0.9f, 0.55f);
                    Fx.SpeedLines(0.25f, FireA);
                }
                // Applied every frame once diving starts, so nothing else can slow the fall below
                // 28 downward.
                if (diving) owner.vy = Mathf.Min(owner.vy, -28f);
                // The 0.2 s guard keeps the loop from ending on the takeoff frames, when the owner
                // can still read as grounded.
                if (t > 0.2f && owner.Grounded) break;
                yield return null;
            }
            owner.StopDash();
            owner.Pose(new Vector3(-30f, 0f, 0f), new Vector3(-30f, 0f, 0f), new Vector3(42f, 0f, 0f), 90f);
            // Crava na frente e abre a cratera de lava.
            Vector3 center = Pos + owner.facing * 0.9f;
            // studyR, from the kit's size, sets the landing hit and burn. R is only used for the
            // spell effect, matching the outermost lava pulse.
            float studyR = k.size * A;
            float R = 8.2f * A;
            Fx.HitStop(0.07f, 0.04f);
            Fx.Shake(0.9f, 0.4f);
            Sfx.Play(Snd.WallSlam, 1f, 0.7f);
            Sfx.Play(Snd.Explosion, 1f, 0.6f);
            Sfx.Play(Snd.Fireball, 0.9f, 0.6f);
            Fx.Spell(9, center, R + 1f, 2.5f, FireA);
            // Direct landing hit of 70% of the kit damage; burn reaches 0.5 m further than the
            // hit.
            Combat.Radial(owner, center, studyR, H(k.dmg * 0.7f, 0.6f, 6f, true), 10f);
            BurnAround(center, studyR + 0.5f, k.dmg * 0.08f);
            // Armor is dropped here, and LavaSea then runs on its own while this coroutine
            // finishes the recovery poses.
            owner.superArmor = false;
            RunSide(LavaSea(center, k, A));
            yield return W(0.3f);
            owner.Pose(new Vector3(-40f, 0f, 0f), new Vector3(-40f, 10f, 0f), new Vector3(14f, 0f, 0f), 20f);
            yield return W(0.15f);
        }

        // Mar de lava: 3 pulsos crescentes de dano e queimadura, e depois o chão do anel do
        // meio arde por 2.5 s.
        IEnumerator LavaSea(Vector3 at, KitSkill k, float A)
        {
            // With A = 1 the pulses are centered on 3.4, 5.8 and 8.2 m, and each Radial reaches
            // 1.4 m further, covering 4.8, 7.2 and 9.6 m.
            float[] radii = { 3.4f * A, 5.8f * A, 8.2f * A };
            // Stops early if the owner is gone. The null check after each wait covers the owner
            // disappearing mid-delay.
            for (int w = 0; w < 3 && owner != null; w++)
            {
                yield return W(0.16f);
                if (owner == null) yield break;
                float r = radii[w];
                Sfx.Play(Snd.Fireball, 0.6f - w * 0.1f, 0.7f + w * 0.12f);
                // A new set each pulse means a fighter inside several pulses is hit by each of
                // them.
                Combat.Radial(owner, at, r + 1.4f, H(k.dmg * 0.25f, 0.3f, 7f, true), 6f, new HashSet<Fighter>());
                BurnAround(at, r + 1.4f, k.dmg * 0.06f); // pulso cobre toda a área
            }
            float t = 0f;
            float tick = 0f;
            // The lingering floor uses the middle radius (5.8 m when A = 1), without the 1.4 m
            // margin.
            float rr = radii[1]; // chão de lava no anel do meio — quente, mas sem cobrir tudo
            while (t < 2.5f && owner != null)
            {
                t += Time.deltaTime;
                tick -= Time.deltaTime;
                // tick starts at 0, so the floor damages on its first frame and then every 0.5 s,
                // about five ticks over 2.5 s.
                if (tick <= 0f) { tick = 0.5f; Combat.Radial(owner, at, rr, H(k.dmg * 0.05f, 0.02f, 0f, false), 0f); }
                yield return null;
            }
        }

        // Empunhadura de estocada: gira o pulso 90° para a ponta apontar à frente (ou desfaz).
        void ThrustGrip(bool on)
        {
            // Looks the component up only while it is still null and the owner, model and socket
            // all exist.
            if (gsStow == null && owner != null && owner.model != null && owner.model.weaponSocket != null)
                gsStow = owner.model.weaponSocket.GetComponent<WeaponStow>();
            if (gsStow != null)
                gsStow.wristGrip = on ? Quaternion.Euler(90f, 0f, 0f) : Quaternion.identity;
        }

        // "Investida Infernal": o Espadão vira um pistão de fogo — avança com a ponta à frente,
        // curvando na direção do movimento, e deixa um rastro de chamas que fica aceso 2 s.
        // Ao fim (ou ao esquivar), crava o pé e explode em fogo ao redor.
        IEnumerator InfernalCharge(KitSkill k)
        {
            Vector3 dir = LockAim();
            owner.facing = dir;
            owner.actionMove = 0f;
            owner.superArmor = true;
            owner.Pose(new Vector3(-40f, 25f, 0f), new Vector3(-35f, 45f, 0f), new Vector3(10f, 30f, 0f), 40f);
            Fx.Magic(1, Pos, dir, 1.4f, 0.4f, FireA);
            Sfx.Play(Snd.Fireball, 0.8f, 0.7f);
            yield return W(0.08f);
            // Empunhadura de estocada antes do avanço: a lâmina joga a ponta pra frente.
            owner.Pose(new Vector3(-88f, 0f, 0f), new Vector3(-82f, 22f, 0f), new Vector3(16f, -8f, 0f), 70f);
            ThrustGrip(true);
            Sfx.Play(Snd.Dash, 1f, 0.65f);
            Fx.SpeedLines(0.4f, FireA);
            // travelled adds up frame times, so dist is the charge's length in seconds, at least 1
            // s. reach, from k.size, scales the dash velocity.
            float dist = Mathf.Max(1f, k.count);
            // duração da investida (count) e velocidade do avanço (size)
            float reach = k.size;
            float travelled = 0f;
            float cdTrail = 0f;
            float cdEm = 0f;
            float cdVfx = 0f;
            float cdSteer = 0f;
            // A fighter stays in this set while being dragged. Leaving it makes them eligible for
            // the initial tip strike again.
            var hit = new HashSet<Fighter>();       // quem a ponta já atingiu
            // Holds the travelled time of each fighter's latest hit, used to space repeat hits 0.3
            // s apart.
            var marcas = new Dictionary<Fighter, float>(); // momento do último acerto de cada um
            while (travelled < dist && owner != null && owner.IsAlive)
            {
                float step = Time.deltaTime;
                travelled += step;
                cdTrail -= step;
                cdEm -= step;
                cdSteer -= step;
                // Guiagem: o avanço curva na direção do movimento (ou da mira).
                Vector3 mv = owner.cmd.move.sqrMagnitude > 0.04f ? owner.cmd.move : owner.cmd.aim;
                mv.y = 0f;
                // Turns at most 3.6 rad per second, so a 90° turn takes about 0.44 s.
                if (mv.sqrMagnitude > 0.04f) dir = Vector3.RotateTowards(dir, mv.normalized, 3.6f * step, 0f);
                dir = Combat.Flat(dir).normalized;
                owner.facing = dir;
                // Reapplied every frame so the thrust grip holds for the whole charge.
                ThrustGrip(true);
                // Acelera até a velocidade cheia nos primeiros 0.25 s.
                owner.Dash(dir * reach * Mathf.Lerp(0.6f, 1f, Mathf.Clamp01(travelled / 0.25f)), 0.12f);
                cdVfx -= step;
                if (cdVfx <= 0f)
                {
                    cdVfx = 0.05f;
                    Fx.Afterimage(owner.model, FireA, 0.22f, 0.8f, 0.7f);
                }
                // Esquivar depois de 0.4 s encerra a investida.
                if (travelled > 0.4f && owner.cmd.dodge) break;
                // Point 2.1 m ahead at blade height, used for impact and glow effects only. The
                // hit test below measures from Pos.
                Vector3 tip = Pos + dir * 2.1f + Vector3.up * 1.05f;
                // Quem a ponta alcança leva o golpe e queima uma vez.
                foreach (Fighter f in Combat.Enemies(owner))
                {
                    if (f == null || !f.IsAlive || hit.Contains(f)) continue;
                    Vector3 dd = Combat.Flat(f.transform.position - Pos);
                    // Hit when within 2.4 m plus the target's body radius and inside a cone where
                    // the cosine to dir exceeds 0.55, about 57° to either side.
                    if (dd.magnitude >= 2.4f + f.bodyRadius || Vector3.Dot(dd.normalized, dir) <= 0.55f) continue;
                    hit.Add(f);
                    HitOne(f, H(k.dmg * 1.6f, 0.4f, 0f, true), Vector3.zero);
                    f.Burn(k.dmg * 0.3f, 3f, owner);
                    Fx.Impact(tip, -dir, FireA, 0.7f, 0);
                    Sfx.Play(Snd.BladeHeavyHit, 0.8f, 0.9f);
                    Fx.HitStop(0.03f, 0.04f);
                    // Marked with the current time, so the re-hit check below skips this fighter
                    // until 0.3 s have passed.
                    marcas[f] = travelled;
                }
                // Quem já foi atingido é arrastado junto da ponta e reacerta a cada 0.3 s
                // enquanto estiver perto.
                foreach (Fighter f in hit)
                {
                    if (f == null || !f.IsAlive) continue;
                    // Only fighters that are not bosses, resist knockback below 0.9, are not
                    // remote or puppets and have an enabled controller get dragged. The rest can
                    // still be re-hit.
                    if (!f.isBoss && f.knockResist < 0.9f && !f.remotePlayer && !f.puppet && f.cc != null && f.cc.enabled)
                    {
                        Vector3 push = Pos + dir * (1.8f + f.bodyRadius) - f.transform.position;
                        push.y = 0f;
                        // Moves a fraction min(1, 30·dt) of the gap toward a point just ahead of
                        // the blade. At 60 fps that is half the gap per frame, and at 30 fps or
                        // slower it closes it fully.
                        f.cc.Move(push * Mathf.Min(1f, step * 30f));
                        // Stun is topped up to at least 0.25 s every frame, so it outlasts the
                        // drag by that much.
                        f.stunTimer = Mathf.Max(f.stunTimer, 0.25f);
                    }
                    float last;
                    // Skips fighters with no mark or whose last hit was under 0.3 s ago.
                    if (!marcas.TryGetValue(f, out last) || travelled - last < 0.3f) continue;
                    Vector3 dd = Combat.Flat(f.transform.position - Pos);
                    // The re-hit reach (3.6 m plus body radius) is wider than the first strike's
                    // 2.4 m.
                    if (dd.magnitude >= 3.6f + f.bodyRadius) continue;
                    marcas[f] = travelled;
                    HitOne(f, H(k.dmg, 0.3f, 0f, true), Vector3.zero);
                }
                // Removal happens after the loop, since a HashSet can't be changed while it is
                // enumerated. Fighters past 4.5 m plus their radius, or dead, drop out of the set.
                hit.RemoveWhere(f => f == null || !f.IsAlive || Combat.Flat(f.transform.position - Pos).magnitude > 4.5f + f.bodyRadius);
                // Tip embers, body flames and glow every 0.04 s.
                if (cdEm <= 0f)
                {
                    cdEm = 0.04f;
                    using (NetSync.Local())
                    {
                        for (int i = 0; i < 2; i++)
                            Fx.Mote(tip - dir * UnityEngine.Random.Range(0f, 1.6f) + UnityEngine.Random.insideUnitSphere * 0.18f,
                                -dir * 3f + Vector3.up * UnityEngine.Random.Range(1.5f, 3.5f), FireCore, FireB, UnityEngine.Random.Range(0.08f, 0.16f), 0.4f, -1.5f);
                        Fx.Mote(Pos + new Vector3(UnityEngine.Random.Range(-0.4f, 0.4f), UnityEngine.Random.Range(0.5f, 1.9f), UnityEngine.Random.Range(-0.4f, 0.4f)),
                            Vector3.up * UnityEngine.Random.Range(2f, 3.5f) - dir * 2f, FireCore, FireB, 0.1f, 0.35f, -1.2f);
                        Fx.GlowAt(tip, FireA, 6f, 1.6f, 0.12f); // o espadão ilumina em volta
                    }
                }
                // Every 0.12 s a new FireTrail starts at the current position, so a 1 s charge
                // leaves around eight burning spots.
                if (cdTrail <= 0f) // o risco de fogo no chão
                {
                    cdTrail = 0.12f;
                    Fx.SlashArc(Pos + dir * 0.6f, dir, 1.9f, 40f, FireA, 1.05f, false, 0.14f);
                    using (NetSync.Local())
                    {
                        Fx.Shockwave(Pos, 1.1f, FireB, 0.35f); // pulso de calor no rastro
                        Fx.Afterimage(owner.model, FireA, 0.18f, 0.45f, 0.95f);
                    }
                    // Each spot is given a quarter of the kit damage, and FireTrail halves that
                    // per tick, so each tick deals 12.5% of k.dmg.
                    RunSide(FireTrail(Pos, k.dmg * 0.25f)); // a trilha que ficou pra trás também queima
                }
                // Roar sound every 0.55 s with a randomized pitch.
                if (cdSteer <= 0f) { cdSteer = 0.55f; Sfx.Play(Snd.Fireball, 0.45f, 0.6f + UnityEngine.Random.value * 0.15f); }
                yield return null;
            }
            // Crava o pé: explosão à frente que empurra os de perto e queima.
            owner.StopDash();
            owner.Pose(new Vector3(-95f, 0f, 0f), new Vector3(-88f, 15f, 0f), new Vector3(28f, -10f, 0f), 110f);
            Vector3 end = Pos + dir * 2.2f;
            Sfx.Play(Snd.Explosion, 1f, 0.75f);
            Sfx.Play(Snd.HeavySwing, 1f, 0.6f);
            // The effect and hit radii scale with skillArea, but the burn radius below stays 3.6
            // m.
            Fx.Spell(9, end, 4.2f * owner.skillArea, 0.6f, FireA);
            Combat.Radial(owner, end, 3.4f * owner.skillArea, H(k.dmg * 2.6f, 0.5f, 6f, true), 14f);
            BurnAround(end, 3.6f, k.dmg * 0.3f);
            Fx.HitStop(0.07f, 0.04f);
            Fx.Shake(0.6f, 0.25f);
            owner.superArmor = false;
            OpenRecovery();
            yield return W(0.3f);
        }

        // Rastro de fogo: arde por 2 s e queima quem estiver em cima a cada 0.5 s.
        IEnumerator FireTrail(Vector3 at, float dmg)
        {
            // tick starts at 0.25, so the first damage comes after 0.25 s and then every 0.5 s, at
            // about 0.25, 0.75, 1.25 and 1.75 s within the 2 s life.
            float t = 0f, tick = 0.25f, em = 0f;
            while (t < 2f && owner != null)
            {
                t += Time.deltaTime;
                tick -= Time.deltaTime;
                em -= Time.deltaTime;
                if (em <= 0f)
                {
                    em = 0.12f;
                    // Flame motes rise from random points within 0.8 m of the spot.
                    Vector2 o2 = UnityEngine.Random.insideUnitCircle * 0.8f;
                    using (NetSync.Local())
                        Fx.Mote(at + new Vector3(o2.x, 0.08f, o2.y), Vector3.up * UnityEngine.Random.Range(1.2f, 2.6f), FireCore, FireB, UnityEngine.Random.Range(0.08f, 0.14f), 0.5f, -1f);
                }
                if (tick <= 0f)
                {
                    tick = 0.5f;
                    // A 1.3 m radius around the spot; dmg is halved per tick.
                    Combat.Radial(owner, at, 1.3f, H(dmg * 0.5f, 0.02f, 0f, false), 0f);
                }
                yield return null;
            }
        }

        // Incinera quem está perto de um ponto.
        void BurnAround(Vector3 at, float r, float dps)
        {
            // The enemies are copied into a new list before the loop, so changes to the enemy
            // collection during the burns don't affect the iteration.
            if (owner == null) return;
            foreach (Fighter f in new List<Fighter>(Combat.Enemies(owner)))
            {
                if (f == null || !f.IsAlive) continue;
                // Flat distance, so height differences don't matter. The target's body radius is
                // added to r.
                if (Combat.Flat(f.transform.position - at).magnitude < r + f.bodyRadius)
                    f.Burn(dps, 3f, owner);
            }
        }

        /// <summary>
        /// Straight thrust along the locked aim, with super armor held for the dash.
        /// </summary>
        protected override IEnumerator Skill1()
        {
            // Estocada Avançada: avança em linha atravessando todos, travada na mira.
            Vector3 dir = LockAim();
            owner.actionMove = 0f;
            owner.Pose(new Vector3(-10f, 0f, 0f), new Vector3(-20f, 30f, 0f), new Vector3(-15f, 30f, 0f), 30f);
            Fx.Sparks(Pos + Vector3.up, -dir, FxColor, 10, 6f, 0.6f, 0.3f);
            yield return W(0.10f);
            owner.Pose(new Vector3(-90f, 0f, 0f), new Vector3(-80f, 20f, 0f), new Vector3(20f, -10f, 0f), 110f);
            // Turns the wrist so the blade's point leads the dash.
            ThrustGrip(true); // empunhadura de estocada: a ponta vai à frente
            owner.superArmor = true;
            // The dash lasts 0.15 s, the same span as the hit loop below.
            owner.Dash(dir * 46f, 0.15f);
            Sfx.Play(Snd.Dash, 1f, 0.8f);
            Fx.SpeedLines(0.22f, FxColor);
            Fx.Ring(Pos, 0.3f, FxColor, 24, 9f, 0.15f, 0.18f, 0.3f);
            var hit = new HashSet<Fighter>();
            float t = 0f;
            // Runs about as long as the dash. The hit set is shared across frames, so each frame
            // tests only a narrow 40° arc ahead of the moving owner.
            while (t < 0.15f)
            {
                t += Time.deltaTime;
                Fx.Afterimage(owner.model, FxColor, 0.2f, 0.8f, 0.7f);
                Combat.Arc(owner, Pos, dir, 3.4f, 40f, H(16f, 0.4f, 1.5f, true), 15f, hit, 0.95f);
                yield return null;
            }
            // Beam effect drawn from the final position, once the dash loop has finished.
            Weapon.Beam(Pos + Vector3.up * 1.1f, dir, 3.5f, FxColor);
            owner.superArmor = false;
            yield return W(0.22f);
        }

        /// <summary>
        /// Four revolutions of six 60° slices. actionMove 0.55 lets the owner keep moving slowly
        /// during the spin.
        /// </summary>
        protected override IEnumerator Skill2()
        {
            // Redemoinho: gira com a lâmina estendida, quatro voltas completas, podendo
            // se mover devagar durante o giro.
            owner.actionMove = 0.55f;
            owner.superArmor = true;
            owner.Pose(new Vector3(-20f, -6f, 12f), new Vector3(-28f, 28f, -10f), new Vector3(10f, 0f, 0f), 40f);
            for (int spin = 0; spin < 4; spin++)
            {
                // A new set each revolution, so the same fighter can be hit once per turn, up to
                // four times in total.
                var hit = new HashSet<Fighter>();
                Sfx.Play(Snd.HeavySwing, 0.8f, 0.8f + spin * 0.08f);
                for (int k = 0; k < 6; k++)
                {
                    // Absolute world yaw: slice k of revolution spin is at (spin·6 + k)·60°. The
                    // spin starts at world forward, not at the aim, and each revolution covers 0°
                    // to 300°.
                    float ang = (spin * 6 + k) * 60f;
                    Vector3 look = Quaternion.Euler(0f, ang, 0f) * Vector3.forward;
                    owner.facing = look;
                    Fx.SlashArc(Pos, look, 3.5f, 90f, k % 2 == 0 ? FxColor : Color.white, 0.9f, false, 0.18f);
                    Combat.Radial(owner, Pos, 3.8f, H(5f, 0.15f, 0f, false), 6f, hit);
                    // Twenty-four slices of 0.035 s each make a spin of about 0.84 s before frame
                    // rounding.
                    yield return W(0.035f);
                }
            }
            Fx.Ring(Pos, 0.5f, FxColor, 40, 10f, 0.2f, 0.25f, 0.5f);
            owner.superArmor = false;
            yield return W(0.15f);
        }

        /// <summary>
        /// Uppercut that launches nearby fighters, then four air cuts and a landing slam. Super
        /// armor lasts from the wind-up to just before the recovery.
        /// </summary>
        IEnumerator RisingCut()
        {
            // Corte Ascendente: corte de baixo para cima que joga todos para o alto; o espadão
            // sobe junto e corta 4 vezes no ar, o último descendo pesado e cravando no chão.
            Vector3 dir = LockAim();
            owner.actionMove = 0f;
            owner.superArmor = true;
            owner.Pose(new Vector3(20f, 30f, 0f), new Vector3(15f, 50f, 0f), new Vector3(30f, 25f, 0f), 36f);
            using (NetSync.Local())
                for (int i = 0; i < 6; i++) Fx.Mote(Pos - dir * 1.2f + UnityEngine.Random.insideUnitSphere * 0.4f + Vector3.up * 0.1f, Vector3.up * UnityEngine.Random.Range(1f, 3f), FireCore, FireB, 0.12f, 0.35f, -1f);
            Fx.Sparks(Pos - dir * 1.3f, dir, FxColor, 8, 8f, 0.5f, 0.2f);
            yield return W(0.16f);
            // O corte ascendente que lança todos em volta e o salto junto.
            owner.Pose(new Vector3(-178f, -10f, 0f), new Vector3(-170f, 10f, 0f), new Vector3(-24f, -10f, 0f), 110f);
            Sfx.Play(Snd.HeavySwing, 1f, 0.7f);
            Sfx.Play(Snd.WallSlam, 0.7f, 1.1f, 0.06f);
            // The launch hit, pillar and ring are centered 1.4 m ahead of the owner.
            Vector3 beam = Pos + dir * 1.4f;
            Fx.SlashArc(Pos, dir, 3.4f, 110f, FxColor, 0.8f, false, 0.32f, 2.2f);
            Fx.SlashArc(Pos, dir, 3.0f, 100f, Color.white, 0.8f, false, 0.10f, 2.2f);
            Fx.Pillar(beam, FireA, 7f, 1.8f, 0.40f);
            Fx.Ring(beam, 0.3f, FxColor, 36, 10f, 0.15f, 0.25f);
            Fx.Burst(beam, VoxelFactory.Hex("8a6040"), 14, 8f, 0.16f, 0.6f, 16f, 2f);
            using (NetSync.Local()) Fx.Shockwave(beam, 3.8f, FxColor, 0.9f);
            int hitS = Combat.Radial(owner, beam, 3.8f, H(10f, 0.7f, 15f, true), 2f);
            Fx.Shake(0.45f, 0.18f);
            if (hitS > 0) Fx.HitStop(0.06f, 0.04f);
            // The owner is launched along with the uppercut.
            owner.vy = 14f;
            owner.Dash(dir * 2.5f, 0.2f);
            yield return W(0.2f);
            // 4 cortes no ar alternando os lados; o último é o overhead que desce.
            float[] backS = { 60f, -60f, 0f, 0f };
            for (int i = 0; i < 4; i++)
            {
                bool overhead = i == 3;
                // The first three cuts keep upward velocity at no less than 2.5 so the owner hangs
                // in the air. The overhead forces -18 to start the descent.
                owner.vy = overhead ? -18f : Mathf.Max(owner.vy, 2.5f);
                // Uses the current facing flattened, falling back to the locked aim when facing is
                // near zero.
                Vector3 look = owner.facing.sqrMagnitude > 0.01f ? Combat.Flat(owner.facing).normalized : dir;
                if (overhead)
                    owner.Pose(new Vector3(-170f, 0f, 0f), new Vector3(-170f, 0f, 0f), new Vector3(-20f, 0f, 0f), 60f);
                else
                    owner.Pose(new Vector3(-60f, backS[i], 0f), new Vector3(-55f, backS[i] + 25f, 0f), new Vector3(i == 2 ? -15f : 5f, backS[i] * 0.6f, 0f), 50f);
                yield return W(overhead ? 0.08f : 0.05f);
                if (overhead)
                    owner.Pose(new Vector3(-20f, 0f, 0f), new Vector3(-20f, 0f, 0f), new Vector3(42f, 0f, 0f), 120f);
                else
                    owner.Pose(new Vector3(-60f, -backS[i], 0f), new Vector3(-55f, -backS[i] + 25f, 0f), new Vector3(i == 2 ? 20f : 5f, -backS[i] * 0.6f, 0f), 110f);
                Sfx.Play(Snd.HeavySwing, 0.9f, 0.85f + i * 0.08f);
                // big is 2.2 for air cuts and 1 for the overhead. It is passed to SlashArc and
                // also lifts the motes, so the air cuts are drawn higher.
                float big = 1f + (overhead ? 0f : 1.2f);
                Fx.SlashArc(Pos, look, 3.3f, overhead ? 90 : 150, (i % 2 == 0) ? FxColor : FireA, big, i == 1, 0.28f, overhead ? 2.2f : (i == 2 ? 1.4f : 0f));
                Fx.SlashArc(Pos, look, 2.9f, overhead ? 80 : 130, Color.white, big, i == 1, 0.09f, overhead ? 2.2f : (i == 2 ? 1.4f : 0f));
                using (NetSync.Local())
                    for (int k = 0; k < 4; k++) Fx.Mote(Pos + look * 2.4f + Vector3.up * big + UnityEngine.Random.insideUnitSphere * 0.6f, UnityEngine.Random.insideUnitSphere * 3f, FireCore, FireB, 0.1f, 0.3f, 0f);
                // Air cuts deal 7 and the overhead 14. Hit-stop and shake are added only when
                // something was hit, and they are stronger for the overhead.
                if (Combat.Radial(owner, Pos + look * 1.3f, 3.6f, H(overhead ? 14f : 7f, 0.35f, overhead ? 0f : 5f, true), overhead ? 10f : 2f) > 0)
                { Fx.HitStop(overhead ? 0.08f : 0.035f, 0.04f); Fx.Shake(overhead ? 0.6f : 0.2f, 0.12f); }
                yield return W(overhead ? 0.1f : 0.09f);
            }
            // o overhead desce até o chão e crava o espadão
            float slamT = 0f;
            // Keeps falling at 22 or faster until grounded, for at most 0.5 s, so a ledge can't
            // leave the owner hanging.
            while (slamT < 0.5f && !owner.Grounded)
            {
                slamT += Time.deltaTime;
                owner.vy = Mathf.Min(owner.vy, -22f);
                yield return null;
            }
            Fx.Burst(Pos, VoxelFactory.Hex("8a6040"), 12, 7f, 0.15f, 0.55f, 16f, 1.4f);
            Fx.Ring(Pos, 0.4f, FireA, 36, 9f, 0.15f, 0.22f);
            using (NetSync.Local()) { Fx.Shockwave(Pos, 3.5f, FxColor, 1.0f); Fx.Crater(Pos + dir * 1.2f, 1.8f, FxColor, 2f); }
            Sfx.Play(Snd.WallSlam, 0.9f, 0.8f);
            // Small landing hit around the owner after the slam.
            Combat.Radial(owner, Pos, 3f, H(4f, 0.4f, 0f, true), 8f);
            owner.superArmor = false;
            OpenRecovery();
            yield return W(0.22f);
        }

        /// <summary>
        /// Two-phase ultimate: a growing slash wave travels forward, then a straight line strike
        /// along the same direction.
        /// </summary>
        protected override IEnumerator Ultimate()
        {
            // Corte do Crescente: uma onda de corte gigante que avança 24 m crescendo, e
            // depois um golpe descendente que rasga uma linha reta à frente.
            Vector3 dir = LockAimAssist(26f, 45f);
            owner.Pose(new Vector3(-160f, 90f, 0f), new Vector3(-160f, 70f, 0f), new Vector3(-10f, 70f, 0f), 40f);
            Fx.SpeedLines(0.6f, FxColor);
            yield return W(0.3f);
            owner.Pose(new Vector3(-80f, -100f, 0f), new Vector3(-80f, -80f, 0f), new Vector3(20f, -60f, 0f), 90f);
            Sfx.Play(Snd.UltBoom, 1f, 1.2f, 0f);
            Sfx.Play(Snd.HeavySwing, 1f, 0.5f, 0f);
            Fx.Flash(FxColor, 0.4f);
            // Shared across the whole 0.7 s wave.
            var hit = new HashSet<Fighter>();
            Vector3 origin = Pos;
            float t = 0f, dur = 0.7f;
            while (t < dur)
            {
                t += Time.deltaTime;
                float p = t / dur;
                // The front moves from 2 m to 26 m and the half-width grows from 5 to 11. At p =
                // 0.5 the front is 14 m out and hw is 8.
                Vector3 fp = origin + dir * (2f + p * 24f);
                float hw = 5f + p * 6f;
                Fx.SlashArc(fp, dir, hw, 120f, FxColor, 1f, false, 0.4f);
                if (UnityEngine.Random.value < 0.6f) Fx.SlashArc(fp, dir, hw * 0.9f, 110f, Color.white, 1.15f, false, 0.12f);
                // Hit arc starts 3 m behind the front with a reach of hw + 2, so consecutive
                // frames overlap.
                Combat.Arc(owner, fp - dir * 3f, dir, hw + 2f, 75f, H(26f, 0.6f, 3f, true), 16f, hit, 0.9f);
                yield return null;
            }
            Fx.Shake(0.9f, 0.4f);
            yield return W(0.15f);
            owner.Pose(new Vector3(-180f, 0f, 0f), new Vector3(-180f, 0f, 0f), new Vector3(-20f, 0f, 0f), 40f);
            yield return W(0.22f);
            owner.Pose(new Vector3(-20f, 0f, 0f), new Vector3(-20f, 0f, 0f), new Vector3(45f, 0f, 0f), 90f);
            Sfx.Play(Snd.Thunder, 1f, 1.1f, 0f);
            Fx.Shot(4, Pos, dir, 26f, FxColor, 1.4f, 1.8f);
            Fx.SpeedLines(0.35f, FxColor);
            // Final 26 m line, 3 wide, from the owner's current position.
            Combat.Line(owner, Pos, dir, 26f, 3f, H(30f, 0.8f, 8f, true), 14f, null);
            Fx.Flash(Color.white, 0.45f);
            Fx.Shake(1.2f, 0.5f);
            Sfx.Play(Snd.Explosion, 1f, 0.7f, 0f);
            yield return W(0.4f);
        }

        public override string SupremeName { get { return "Fúria do Berserker"; } }
        public override string SupremeDesc { get { return "Entra em Frenesi por 20 s, com fogo saindo do corpo: +40% de velocidade de ataque, +20% de crítico e +30% de dano, mas -20% de vida máxima e +20% de dano recebido. Cada golpe solta uma onda de fogo (no estilo da ultimate) que deixa o chão pegando fogo. Quando o Frenesi acaba, a fúria explode em área destruindo tudo em volta."; } }
        public override float SupremeCdMax { get { return 90f; } }
        public override float SupremeDuration { get { return 20f; } }

        /// <summary>
        /// Applies only while the supreme is active. Speed and crit are added; damage, max HP and
        /// damage taken are multiplied. With supremeDmg = 0.5 the damage multiplier grows by 1.3 ×
        /// 1.5 = 1.95.
        /// </summary>
        public override void ApplySupremeStats(Fighter f)
        {
            if (!SupremeActive || f == null) return;
            f.atkSpeed += 0.4f;
            f.critChance += 0.2f;
            f.damageMult *= 1.3f * (1f + supremeDmg);
            f.maxHp *= 0.8f;
            f.damageTakenMult *= 1.2f;
        }

        /// <summary>
        /// Wind-up, opening blast, then entry into the frenzy state. The frenzy itself runs in
        /// Frenzy via RunSide.
        /// </summary>
        protected override IEnumerator Supreme()
        {
            // "Fúria do Berserker": explosão de fogo ao redor e entrada no Frenesi; durante ele
            // cada golpe solta uma onda de fogo, e ao acabar a fúria explode em área.
            owner.superArmor = true;
            // Max keeps any longer invulnerability already in place.
            owner.invuln = Mathf.Max(owner.invuln, 0.8f);
            owner.actionMove = 0f;
            owner.Pose(new Vector3(-165f, 40f, 30f), new Vector3(-150f, -50f, -30f), new Vector3(-22f, 0f, 0f), 30f);
            Sfx.Play(Snd.UltCharge, 1f, 0.75f, 0f);
            for (int i = 0; i < 10; i++)
            {
                Vector2 o = UnityEngine.Random.insideUnitCircle * 1.6f;
                Fx.Mote(Pos + new Vector3(o.x, 0.1f, o.y), Vector3.up * UnityEngine.Random.Range(3f, 6f), FireCore, FireB, 0.16f, 0.6f, -1f);
            }
            yield return W(0.45f);
            Sfx.Play(Snd.Thunder, 1f, 0.6f, 0f);
            Sfx.Play(Snd.Explosion, 0.9f, 0.7f, 0f);
            Fx.Pillar(Pos, FireA, 16f, 2.6f, 1.1f);
            Fx.Ring(Pos, 0.5f, FireB, 48, 14f, 0.2f, 0.32f, 0.7f);
            Fx.Burst(Pos + Vector3.up * 1f, FireA, 40, 11f, 0.2f, 0.8f, -2f, 1f, FireB);
            Fx.Shake(0.9f, 0.45f);
            Fx.Banner("FÚRIA DO BERSERKER", "FRENESI  •  20 s", FireA, 1.8f);
            // Opening blast of 5 m, with damage scaled by supremeDmg like every frenzy hit.
            Combat.Radial(owner, Pos, 5f, H(14f * (1f + supremeDmg), 0.4f, 4f, true), 14f);
            owner.Pose(new Vector3(-60f, 30f, 20f), new Vector3(-60f, -30f, -20f), new Vector3(12f, 0f, 0f), 60f);
            // The state begins before the effect banner and the HP clamp that follow.
            BeginSupremeState(SupremeDuration);
            owner.ShowEffect("Frenesi do Berserker", "+40% vel. ataque, +20% crítico, +30% dano  •  -20% vida, +20% dano recebido", FireA, SupremeDuration, false);
            // Clamps current HP to maxHp as it stands at this point.
            owner.hp = Mathf.Min(owner.hp, owner.maxHp); // a vida não pode passar do novo máximo
            // Frenzy runs on its own after Supreme returns and keeps going until the state ends.
            RunSide(Frenzy()); // o frenesi é contínuo — corpo soltando fogo e chão queimando
            yield return W(0.3f);
            owner.superArmor = false;
        }

        // O Frenesi: fogo saindo do corpo e o chão queimado atualizado enquanto durar; ao
        // acabar, a fúria explode em área e deixa mais chão em chamas.
        IEnumerator Frenzy()
        {
            float fxT = 0f;
            // Ends when the owner dies or is gone, when Held turns false, or when SupremeActive
            // turns false.
            while (owner != null && owner.IsAlive && Held && SupremeActive)
            {
                float ddt = Time.deltaTime;
                fxT -= ddt;
                // Corpo soltando fogo: chamas subindo e brasas caindo aos pés.
                if (fxT <= 0f)
                {
                    // Body flames every 0.05 s; a quarter of these ticks also drop a dark ember at
                    // the feet.
                    fxT = 0.05f;
                    Fx.Mote(Pos + new Vector3(UnityEngine.Random.Range(-0.45f, 0.45f), UnityEngine.Random.Range(0.4f, 2.0f), UnityEngine.Random.Range(-0.45f, 0.45f)),
                        new Vector3(UnityEngine.Random.Range(-0.4f, 0.4f), UnityEngine.Random.Range(2.2f, 4.2f), UnityEngine.Random.Range(-0.4f, 0.4f)),
                        UnityEngine.Random.value < 0.3f ? FireCore : FireA, FireB, UnityEngine.Random.Range(0.10f, 0.20f), 0.45f, -1.5f);
                    if (UnityEngine.Random.value < 0.25f)
                        Fx.Mote(Pos + Vector3.up * 0.1f, UnityEngine.Random.insideUnitSphere * 1.2f + Vector3.up * 1.0f, FireA, new Color(0.30f, 0.05f, 0.02f), 0.22f, 0.5f, -0.5f);
                }
                // Burn points added by FrenzyWave are ticked here for as long as the frenzy lasts.
                TickBurns(ddt);
                yield return null;
            }
            // Ao acabar o frenesi, a fúria explode em área.
            if (owner != null && owner.IsAlive && Held)
            {
                Vector3 rez = Pos;
                Sfx.Play(Snd.UltBoom, 1f, 0.8f, 0f); Sfx.Play(Snd.Explosion, 1f, 0.55f, 0f);
                Fx.Pillar(rez, FireA, 22f, 4f, 1.2f);
                Fx.Ring(rez, 0.5f, FireB, 64, 20f, 0.2f, 0.4f, 0.8f);
                Fx.Ring(rez, 0.3f, FireCore, 40, 12f, 0.6f, 0.3f, 0.6f);
                Fx.Burst(rez + Vector3.up * 1f, FireA, 60, 16f, 0.24f, 0.9f, 6f, 1.2f, FireB);
                for (int i = 0; i < 10; i++)
                {
                    // Ten slashes at 36° steps (π/5 rad) radiating out from 2 m around the center.
                    float ang = i * Mathf.PI / 5f;
                    Vector3 d = new Vector3(Mathf.Cos(ang), 0f, Mathf.Sin(ang));
                    Fx.SlashArc(rez + d * 2f, d, 6f, 70f, i % 2 == 0 ? FireA : FireB, 0.6f, false, 0.4f);
                }
                Fx.Shake(1.4f, 0.6f);
                // 9 m blast, the largest radius in this weapon, with base damage 48 scaled by
                // supremeDmg.
                Combat.Radial(owner, rez, 9f, H(48f * (1f + supremeDmg), 1f, 8f, true), 24f);
                // Eight burn points at roughly 45° steps (0.785 rad), each at a random 2.5 to 6 m
                // from the center.
                for (int i = 0; i < 8; i++) AddBurn(rez + new Vector3(Mathf.Cos(i * 0.785f), 0f, Mathf.Sin(i * 0.785f)) * UnityEngine.Random.Range(2.5f, 6f));
            }
            // Runs however the loop ended, including when the owner is null.
            EndSupremeState();
            float left = 4f; // o chão continua ardendo um tempo depois
            // The ground keeps burning for at most 4 s more, stopping early once every point has
            // expired or the owner is gone. The list is then cleared.
            while (left > 0f && burns.Count > 0 && owner != null) { left -= Time.deltaTime; TickBurns(Time.deltaTime); yield return null; }
            burns.Clear();
        }

        // Durante a Fúria, cada golpe básico solta uma onda de fogo na direção da mira.
        protected override void OnBasicStart(int step)
        {
            // Waves fire only during the frenzy.
            if (!SupremeActive || owner == null) return;
            // Direction: the flat aim when it is set, otherwise the flat facing, otherwise world
            // forward.
            Vector3 d = owner.facing.sqrMagnitude > 0.01f ? Combat.Flat(owner.facing).normalized : Vector3.forward;
            if (owner.cmd.aim.sqrMagnitude > 0.01f) d = Combat.Flat(owner.cmd.aim).normalized;
            RunSide(FrenzyWave(d, step));
        }

        // Onda de fogo: avança 12 m (15 m no redemoinho) alargando, acerta uma vez cada
        // inimigo e deixa o chão queimando a cada 3 m da trilha.
        IEnumerator FrenzyWave(Vector3 dir, int step)
        {
            // Short delay so the wave leaves with the swing. The owner is checked again afterward.
            yield return W(0.12f);
            if (owner == null || !owner.IsAlive) yield break;
            var hit = new HashSet<Fighter>();
            Vector3 origin = Pos;
            float t = 0f, dur = 0.38f;
            // step 2 is the spin basic, which sends its wave 15 m instead of 12.
            float len = step == 2 ? 15f : 12f; // o redemoinho vai mais longe
            // Threshold for the next burn point, advanced by 3 m each time one is dropped.
            float nextBurn = 3.0f; // um ponto de chão queimando a cada 3 m
            Sfx.Play(Snd.HeavySwing, 0.7f, 0.6f);
            while (t < dur && owner != null)
            {
                t += Time.deltaTime;
                float p = Mathf.Clamp01(t / dur);
                // The front runs from 1.5 m to 1.5 + len. For len 12 it ends at 13.5 m, passing
                // thresholds 3, 6, 9 and 12, so up to four burn points.
                float front = 1.5f + p * len; // chega até 'len'
                Vector3 fp = origin + dir * front;
                float hw = 3.2f + p * 2.6f;
                // The true flag for step 1 matches the flag the overhead basic passes to its own
                // slashes.
                Fx.SlashArc(fp, dir, hw, 110f, FireA, 0.8f, step == 1, 0.30f);
                if (UnityEngine.Random.value < 0.5f) Fx.SlashArc(fp, dir, hw * 0.85f, 100f, FireCore, 0.95f, step == 1, 0.10f);
                // The shared set tracks hits across the whole wave. Damage is 8 scaled by
                // supremeDmg.
                Combat.Arc(owner, fp - dir * 2.2f, dir, hw + 1.2f, 70f, H(8f * (1f + supremeDmg), 0.2f, 1.5f, true), 9f, hit, 0.9f);
                // At most one burn point per frame, placed at the actual front rather than the
                // threshold. A long frame that skips two thresholds adds the second on the next
                // frame.
                if (front >= nextBurn) { AddBurn(origin + dir * front); nextBurn += 3.0f; }
                yield return null;
            }
        }

        // ---- chão queimado ----
        private struct Burn { public Vector3 p; public float until, tick; }
        /// <summary>
        /// Shared by FrenzyWave and Frenzy (through AddBurn) and by TickBurns. Only Frenzy ticks
        /// and clears it.
        /// </summary>
        readonly List<Greatsword.Burn> burns = new List<Greatsword.Burn>();

        void AddBurn(Vector3 p)
        {
            // Holds at most 24 spots; the oldest one is dropped to make room.
            if (burns.Count >= 24) burns.RemoveAt(0);
            // Raised slightly above the given point for the flame motes.
            p.y += 0.05f;
            // tick 0 means the spot deals damage on the first TickBurns after it is added. It
            // expires 4 s later.
            burns.Add(new Burn { p = p, until = Time.time + 4f, tick = 0f }); // a área dura 4 s
        }
        void TickBurns(float dt)
        {
            // Walks backward so RemoveAt doesn't shift the elements still to be visited.
            for (int i = burns.Count - 1; i >= 0; i--)
            {
                var b = burns[i];
                if (Time.time > b.until) { burns.RemoveAt(i); continue; }
                b.tick -= dt;
                // The chance scales with dt, giving about ten flame motes per second per spot; at
                // 60 fps that is roughly a 17% chance each frame.
                if (UnityEngine.Random.value < dt * 10f)
                {
                    Vector2 c = UnityEngine.Random.insideUnitCircle * 1.3f;
                    Fx.Mote(b.p + new Vector3(c.x, 0.05f, c.y),
                        Vector3.up * UnityEngine.Random.Range(1.4f, 2.6f), UnityEngine.Random.value < 0.3f ? FireCore : FireA, FireB, UnityEngine.Random.Range(0.10f, 0.18f), 0.5f, -1f);
                }
                if (b.tick <= 0f)
                {
                    b.tick = 0.5f;
                    // Radius 1.7 around the spot, base damage 3 scaled by supremeDmg, every 0.5 s.
                    Combat.Radial(owner, b.p, 1.7f, H(3f * (1f + supremeDmg), 0.02f, 0f, false), 0f);
                }
                // Burn is a struct, so b is a copy; writing it back is what keeps the updated
                // tick.
                burns[i] = b;
            }
        }
    }
}
