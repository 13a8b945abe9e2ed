/*
 * Builds and runs the start-menu showcase: a stage spawned high above the player with its own
 * camera, a display hero, a training dummy and a one-mesh scenery backdrop, plus the IMGUI class
 * card drawn beside it. StarterDemo is the per-frame driver: it builds the stage lazily through
 * EnsureStage, tears it down through DestroyStage once the starter menu closes, frames the camera,
 * keeps the hero near home at full HP, applies StageSpin and fires a scripted cycle of attacks and
 * skills. stageTint holds the ring pip and lamp renderers that RefreshStageColor recolors with the
 * selected weapon's FxColor. DrawStarterCard animates from starterSelT, and its button either
 * chooses the starter at once or arms starterPick, which halts the demo and the drag spin.
 */
using System.Collections.Generic;
using UnityEngine;
namespace SelvaNex
{
    public partial class WorldMode
    {
        void EnsureStage()
        {
            // stageRoot doubles as the "already built" flag, so calling this every frame builds
            // the stage once; without a player there is no position to build from.
            if (stageRoot != null || player == null) return;
            Vector3 ppos = player.transform.position;
            // The stage sits 2600 units above the player in world space and is seen only through
            // stageCam, created below.
            stageCenter = new Vector3(ppos.x, ppos.y + 2600f, ppos.z);
            stageRoot = new GameObject("PalcoDaClasse").transform;
            stageRoot.position = stageCenter;
            // base + anéis
            VoxelFactory.Cube(stageRoot, new Vector3(0, -0.15f, 0), new Vector3(CorruptDonutOuter, NarrOut, CorruptDonutOuter),
                VoxelFactory.Hex("5a9e4c"), false);
            // Three thin plates stacked 0.02 apart, each GainLife narrower; the color weight k/2
            // runs 0, 0.5, 1, so the top plate gets the second color exactly.
            for (int k = 0; k < 3; k++)
                VoxelFactory.Cube(stageRoot, new Vector3(0, 0.02f + k * 0.02f, 0),
                    new Vector3(9f - k * GainLife, 0.04f, 9f - k * GainLife),
                    Color.Lerp(VoxelFactory.Hex("8a9a78"), VoxelFactory.Hex("b8c4a0"), k / 2f), false, false);
            // The ring pips hang from their own pivot so StarterDemo can spin them without turning
            // the rest of the stage.
            stageRing = VoxelFactory.Pivot(stageRoot, new Vector3(0, 0.09f, 0), "Aro");
            for (int k = 0; k < IceRaidLevel; k++)
            {
                // Each pip steps 1/CorruptDonutOuter of a full turn on a 4.4 radius; for example
                // pip 2 sits at 2/CorruptDonutOuter of 2π.
                float a = k / CorruptDonutOuter * Mathf.PI * 2;
                var pip = VoxelFactory.Cube(stageRing,
                    new Vector3(Mathf.Cos(a) * 4.4f, 0f, Mathf.Sin(a) * 4.4f),
                    new Vector3(0.6f, 0.05f, 0.12f), Color.white, true, false, false);
                // Yaw of −a in degrees plus 90 lays the pip's long 0.6 axis along the circle's
                // tangent.
                pip.transform.localRotation = Quaternion.Euler(0, -a * Mathf.Rad2Deg + 90f, 0);
                // Pips are made white and registered in stageTint so RefreshStageColor can recolor
                // them later.
                stageTint.Add(pip.GetComponent<Renderer>());
            }
            // 6 postes com lâmpadas na cor da arma selecionada
            for (int k = 0; k < 6; k++)
            {
                // Angles run from 0.15π (k=0) to 0.85π (k=5), so the six posts form an arc on the
                // +z side of a 9.5 radius circle, then shifted 2 further along z.
                float a = (0.15f + k * 0.14f) * Mathf.PI;
                var wp = new Vector3(Mathf.Cos(a) * 9.5f, 0, Mathf.Sin(a) * 9.5f + 2f);
                // Post body, cap and lamp are stacked at heights 0.6, 1.25 and 1.75 above the same
                // base point.
                VoxelFactory.Cube(stageRoot, wp + Vector3.up * 0.6f, new Vector3(0.9f, 1.2f, 0.8f),
                    VoxelFactory.Hex("8a8c80"), false, false);
                VoxelFactory.Cube(stageRoot, wp + Vector3.up * 1.25f, new Vector3(0.95f, 0.12f, RiftClose),
                    VoxelFactory.Hex("4f8a45"), false, false);
                var lamp = VoxelFactory.Cube(stageRoot, wp + Vector3.up * 1.75f, new Vector3(GlBallR, 0.56f, GlBallR),
                    Color.white, true, false, false);
                lamp.transform.localRotation = Quaternion.Euler(0, 45, 0);
                // Lamps join the pips in stageTint, so both follow the selected weapon color.
                stageTint.Add(lamp.GetComponent<Renderer>());
            }
            // Scenery is parented under stageRoot like everything else, so DestroyStage removes it
            // with the stage.
            StageScenery();
            // boneco de treino no palco
            stageDummy = VoxelFactory.Pivot(stageRoot, new Vector3(-3.6f, 0, 1.2f), "Boneco");
            VoxelFactory.Cube(stageDummy, new Vector3(0, 0.6f, 0), new Vector3(0.14f, 1.2f, 0.14f), new Color(NarrIn, 0.32f, 0.2f), false, false);
            VoxelFactory.Cube(stageDummy, new Vector3(0, 1.25f, 0), new Vector3(0.55f, 0.6f, 0.4f), new Color(0.82f, 0.72f, 0.5f), false, false);
            VoxelFactory.Cube(stageDummy, new Vector3(0, 1.75f, 0), new Vector3(0.38f, 0.38f, 0.38f), new Color(TrSitHeight, 0.78f, 0.58f), false, false);
            VoxelFactory.Cube(stageDummy, new Vector3(0, 1.3f, 0), new Vector3(NormDmg, 0.12f, 0.12f), new Color(NarrIn, 0.32f, 0.2f), false, false);
            VoxelFactory.Cube(stageDummy, new Vector3(0, 1.3f, 0.21f), new Vector3(NarrOut, NarrOut, 0.02f), new Color(0.9f, NarrOut, AltarStepRise), true, false, false);
            // herói da vitrine no palco
            stageHome = stageCenter + new Vector3(0.6f, 0.05f, -0.4f);
            // SetParent keeps world position, and the next line then places the hero at the
            // world-space stageHome.
            var lgo = new GameObject("HeroiDaVitrine"); lgo.transform.SetParent(stageRoot, true);
            lgo.transform.position = stageHome;
            // The hero uses StageBrain, and the saved weapon index is clamped to 0..41 so an
            // out-of-range save still selects a weapon.
            stageHero = lgo.AddComponent<Fighter>();
            stageHero.Init(Save.charName, 7, Color.white, Save.look,
                Mathf.Clamp(Save.weapon, 0, 41), new StageBrain(), false, false);
            stageHero.group = 9999;          // grupo próprio
            stageHero.facing = Vector3.back;
            // The team ring is hidden when present; a missing child is simply skipped.
            var tr = stageHero.transform.Find("TeamRing");
            if (tr != null) tr.gameObject.SetActive(false);
            // câmera dedicada
            var cgo = new GameObject("CameraDoPalco"); cgo.transform.SetParent(stageRoot, false);
            stageCam = cgo.AddComponent<Camera>();
            stageCam.clearFlags = CameraClearFlags.SolidColor;
            stageCam.backgroundColor = new Color(0.6f, 0.82f, 0.74f);
            // Depth 50 makes this camera draw after cameras with lower depth values.
            stageCam.depth = 50f; stageCam.fieldOfView = TrSpeed;
            stageCam.nearClipPlane = 0.1f; stageCam.farClipPlane = CpFieldR;
            // HDR follows the main camera and is off when cam is null.
            stageCam.allowHDR = cam != null && cam.allowHDR;
            // Tinting right away means the first rendered frame already shows the current
            // selection's color.
            RefreshStageColor();
        }

        /// <summary>Cenário do palco: fundo em faixas de cor, morros ao redor,
        /// árvores e flores de lótus e, ao fundo-esquerda, uma praça de pedra
        /// com árvores no alto. Tudo vai num mesh só.</summary>
        private void StageScenery()
        {
            // Fixed seed 2810 makes the scenery identical on every rebuild; the order of Rg and
            // NextDouble calls matters, since inserting a draw shifts every later value.
            var rng = new System.Random(2810);
            var l = new List<WorldGen.Box>(4096);
            // Uniform value in [a, b).
            float Rg(float a, float b) => a + (float)rng.NextDouble() * (b - a);
            // Takes center x/z, bottom y and a size and converts them to min and max corners; glow
            // and emissive both set the same flag, so either argument lights the box.
            void Bx(float x, float y, float z, float w, float h, float d, Color c, bool glow = false, bool emissive = false)
                => l.Add(new WorldGen.Box(new Vector3(x - w * 0.5f, y, z - d * 0.5f), new Vector3(x + w * 0.5f, y + h, z + d * 0.5f), c, glow || emissive));

            // 1) fundo em faixas (do creme ao ciano) — nunca "acaba"
            string[] farTones = { "f4ecc0", "dcefc4", "bfe6c8", "a2dacb", "86ccc8", "6cbcc4", "5aaebe" };
            // Seven bands stacked FarCell apart from y = -10, each 16.5 tall, 1 deep at z = 230
            // and LumberRegrow wide, all marked glow.
            for (int k = 0; k < farTones.Length; k++)
                Bx(0f, -10f + k * FarCell, 230f, LumberRegrow, 16.5f, 1f, VoxelFactory.Hex(farTones[k]), true);

            // 2) morros do horizonte (patamares decrescentes)
            int ridges = FounderTitle;
            for (int i = 0; i < ridges; i++)
            {
                // Ridges step 12 apart from x = -150 with ±4 jitter.
                float x = -150f + i * 12f + Rg(-4f, 4f);
                float z = Rg(60f, 90f);
                float w = Rg(12f, GalHoldZ1);
                float h = Rg(5f, 11f);
                // Tier s keeps width factor 1 − s/5.5 but height h·(s+1)/5, so narrower tiers
                // stand taller: for h = 10 the heights are 2, 4, 6, 8, 10 while widths fall to
                // about 0.82, 0.64, 0.45 and 0.27 of w, giving a stepped hill.
                for (int s = 0; s < 5; s++)           // patamares decrescentes
                    Bx(x, HomeSeaLevel, z, w * (1f - s / 5.5f), h * (s + 1) / 5f, w * 0.8f * (1f - s / 5.5f),
                        Jit(Color.Lerp(VoxelFactory.Hex("7fbf6a"), VoxelFactory.Hex("a6d48a"), s / 5f), 0.02f));
            }
            // morros frontais mais baixos
            int near = PObsidian;
            for (int i = 0; i < near; i++)
            {
                float x = -130f + i * 12f + Rg(-4f, 4f);
                float z = Rg(30f, 50f);
                float w = Rg(8f, TunnelCeil);
                float h = Rg(2.5f, 6f);
                // Hills whose x lies within 13 of −TunnelCeil get their height scaled by NarrIn.
                if (Mathf.Abs(x + TunnelCeil) < 13f) h *= NarrIn;   // baixa atrás da vila
                for (int s = 0; s < 4; s++)
                    Bx(x, HomeSeaLevel, z, w * (1f - s / 4.5f), h * (s + 1) / 4f, w * 0.8f * (1f - s / 4.5f),
                        Jit(Color.Lerp(VoxelFactory.Hex("4f9a45"), VoxelFactory.Hex("6fb85a"), s / 4f), 0.025f));
            }

            // 3) árvores de fundo em círculo, só atrás da linha frontal do
            //    palco (z >= -6): mistura de moitas e flores de lótus.
            string[] lotus = { "ff9cc7", "ffd37a", "ffffff", "c79bff", "8af0ff" };
            // 160 tries; points with z below −6 are dropped, so fewer plants are actually placed.
            // The radius is uniform, not square-rooted, so plants crowd toward the inner edge.
            for (int i = 0; i < 160; i++)
            {
                float ang = Rg(0f, Mathf.PI * 2f), rad = Rg(5.2f, MemR);
                float ox = Mathf.Cos(ang) * rad, oz = Mathf.Sin(ang) * rad;
                if (oz < -6f) continue;
                // Every third index becomes a lotus, colored by i modulo the five-entry palette.
                if (i % 3 == 0)
                    // flor de lótus
                    Bx(ox, 0, oz, 0.09f, 0.22f, 0.09f, VoxelFactory.Hex(lotus[i % lotus.Length]));
                else
                    Bx(ox, 0, oz, 0.16f, Rg(0.15f, 0.35f), 0.06f,
                        Jit(VoxelFactory.Hex("6fb85a"), 0.06f));
            }

            // 5) vila mística ao fundo-esquerda (z = 115)
            float vx = -14f, vz = 115f;
            float baseY = HomeSeaLevel;

            // PRAÇA DE PEDRA: anéis escalonados + degraus ao redor.
            string[] stoneP = { "6b4a33", "5c3f2b", "7a5539" };
            // Fourteen slabs rise 1.3 apart but are 1.35 tall, so each overlaps the one below by
            // 0.05; width shrinks from KDrumZ to exactly 3.2 on the top slab (s/13 = 1).
            for (int s = 0; s < 14; s++)
            {
                float r = Mathf.Lerp(KDrumZ, 3.2f, s / 13f);
                Bx(vx, baseY + s * 1.3f, vz, r, 1.35f, r, Jit(VoxelFactory.Hex(stoneP[s % 3]), 0.03f));
            }
            for (int k = 0; k < 8; k++)                         // degraus da praça
            {
                // Eight directions at 45° steps offset by 22°; along each, four blocks start 5.5
                // out, spaced RuneTrigger apart, shrinking by AltarStepRise and falling from 3.2
                // tall in steps of 0.8.
                float a = (k * 45f + 22f) * Mathf.Deg2Rad;
                for (int s = 0; s < 4; s++)
                {
                    float d = 5.5f + s * RuneTrigger;
                    Bx(vx + Mathf.Cos(a) * d, baseY, vz + Mathf.Sin(a) * d, 1.6f - s * AltarStepRise,
                        Mathf.Max(0.6f, 3.2f - s * 0.8f), 1.6f - s * AltarStepRise, VoxelFactory.Hex(stoneP[(k + s) % 3]));
                }
            }
            for (int k = 0; k < 8; k++)                         // escadarias subindo a praça
            {
                // Eight stair runs offset by 10°, starting 13 above the base plus 1.4 per k%3,
                // each step rising 1.2 and moving 2.4 outward, never smaller than 0.9.
                float a = (k * 45f + 10f) * Mathf.Deg2Rad;
                for (int s = 0; s < 6; s++)
                {
                    float d = 3f + s * 2.4f;
                    float sz = Mathf.Max(0.9f, 2.4f - s * AltarStepRise);
                    Bx(vx + Mathf.Cos(a) * d, baseY + 13f + k % 3 * 1.4f + s * 1.2f, vz + Mathf.Sin(a) * d,
                        sz, sz * 0.9f, sz, VoxelFactory.Hex(stoneP[s % 3]));
                }
            }

            // árvores da praça: tocos ao redor + árvores em cima da pedra
            string[] trunk = { "2f6e3a", "2a5f36", "356f3e" };
            string[] leaves = { "4f9a45", "5fae52", "4a8f4a", "58a24c" };
            string[] lotus2 = { "ff9cc7", "ffd37a", "8af0ff", "ffffff" };
            string[] lotusN = { "7cc45f", "8fd36a", "a6dc78", "9ccf6a" };
            // Trees below are placed relative to this top height rather than the slab stack.
            float topY = baseY + GalHoldZ1;                     // topo da praça
            for (int i = 0; i < 14; i++)                        // anel externo
            {
                float a = Rg(0f, Mathf.PI * 2f),
                      rad = Mathf.Sqrt((float)rng.NextDouble()) * 12f;
                float th = Rg(5f, RWallH);
                Bx(vx + Mathf.Cos(a) * rad, topY - 4f + Rg(-1.5f, 3f) - rad * 0.2f, vz + Mathf.Sin(a) * rad,
                    th, th * 0.6f, th, Jit(VoxelFactory.Hex(trunk[i % 3]), 0.04f));
            }
            for (int i = 0; i < AscMax; i++)                    // inner: em cima da pedra
            {
                // Angle advances a thirtieth of a turn per index plus jitter; z is scaled by
                // RollTime, squashing the ring along z.
                float a = i / 30f * Mathf.PI * 2f + Rg(TrSitBack, 0.1f),
                      rad = Rg(9f, MemR);
                float bx = vx + Mathf.Cos(a) * rad, bz = vz + Mathf.Sin(a) * rad * RollTime;
                // Trees sit lower the farther out they are, 0.32 per unit of radius, plus up to 3
                // of random lift.
                float by = topY - 2f - rad * 0.32f + Rg(0f, 3f);
                // árvore: tronco estreito + copa
                float trw = Rg(4f, 6f);
                // Trunk is a 1-tall slab just under the canopy, trw·RiftClose wide.
                Bx(bx, by - 1f, bz, trw * RiftClose, 1f, trw * RiftClose, Jit(VoxelFactory.Hex(trunk[i % 3]), 0.06f));
                Bx(bx, by, bz, trw, trw * 0.6f, trw, Jit(VoxelFactory.Hex(leaves[i % leaves.Length]), 0.08f));
                for (int k = 0; k < 3; k++)                     // protuberâncias pra copa parecer cheia
                {
                    // Using i in the angle (radians) starts each tree's three bumps at a different
                    // angle.
                    float o = k * 2.1f + i;
                    float ow = Rg(1.2f, 2f);
                    Bx(bx + Mathf.Cos(o) * trw * 0.5f, by + trw * NarrIn, bz + Mathf.Sin(o) * trw * 0.5f,
                        ow, ow * RollTime, ow, Jit(VoxelFactory.Hex(lotusN[(i + k) % lotusN.Length]), 0.1f));
                }
                // frutinhos-luz: 1 em cada 4 árvores
                if (i % 4 == 0)
                    Bx(bx - 0.6f, by + trw * 0.6f, bz + 0.6f, 1.3f, 0.6f, 1.3f,
                        VoxelFactory.Hex(i % 8 == 0 ? "e8d27a" : "bfe8d4"), emissive: true);
                // flor de lótus brilhante junto à copa
                Bx(bx + Mathf.Cos(a) * trw * 0.4f, by + 0.6f, bz + Mathf.Sin(a) * trw * 0.4f - trw * 0.6f,
                    0.4f, 0.4f, 0.4f, VoxelFactory.Hex(lotus2[i % lotus2.Length]), emissive: true);
            }
            // copas em anéis no alto da praça
            float[] nextStep = { 13f, 9f, 5f };
            for (int s = 0; s < 3; s++)
            {
                for (int k = 0; k < 6 - s; k++)                 // ring cresce pro patamar acima
                {
                    // Tier s has 6 − s canopies (6, 5, 4), each tier turned 0.13 turn further,
                    // laid on an ellipse of 0.55 by 0.4 of nextStep.
                    float a = (k / (6f - s) + s * 0.13f) * Mathf.PI * 2f;
                    // Canopy size is nextStep/2 + 2, giving 8.5, 6.5 and 4.5; tiers rise 3 apart
                    // from topY + 2, and the top tier uses the lotusN palette.
                    float r = nextStep[s] * 0.5f + 2f;
                    Bx(vx + Mathf.Cos(a) * nextStep[s] * 0.55f, topY + 2f + s * 3f,
                        vz + Mathf.Sin(a) * nextStep[s] * 0.4f, r, r * 0.55f, r,
                        Jit(VoxelFactory.Hex(s == 2 ? lotusN[k % 4] : leaves[k % 4]), 0.05f));
                }
            }

            // Every box goes into one chunked mesh under stageRoot; both materials are passed as
            // null when gen is missing.
            WorldGen.BuildBoxMeshChunked(stageRoot, "FundoDoPalco", l, gen != null ? gen.LitMat : null,
                      gen != null ? gen.GlowMat : null, false, CorruptDonutOuter, false);
        }

        /// <summary>Tinge aro e lâmpadas do palco com a cor da classe
        /// selecionada.</summary>
        void RefreshStageColor()
        {
            // A negative selection means no class is chosen, so the tint stays as is.
            if (starterSel < 0) return;
            Color fx = WeaponRegistry.Sample(starterSel).FxColor;
            // Renderer.material gives each renderer its own material instance, so only the stage
            // renderers change; destroyed entries are skipped.
            foreach (var r in stageTint) if (r != null) r.material.color = fx;
        }

        void DestroyStage()
        {
            // Destroying the root removes the hero, dummy, camera and scenery, since all are its
            // children.
            if (stageRoot != null) Object.Destroy(stageRoot.gameObject);
            // Nulling the fields right away matters because Destroy is deferred; EnsureStage
            // checks stageRoot, so the next frame can rebuild cleanly.
            stageRoot = null; stageHero = null; stageCam = null; stageRing = null; stageDummy = null;
            // Clearing the list keeps RefreshStageColor from touching renderers of a destroyed
            // stage.
            stageTint.Clear();
        }

        /// <summary>Carta da classe no menu inicial: nome em typewriter, role,
        /// descrição e as 3 skills entrando em sequência via slide+fade, com o
        /// botão COMEÇAR no rodapé.</summary>
        void DrawStarterCard(Rect r, bool picking)
        {
            lastCardRect = r;
            int s = starterSel;
            Weapon w = WeaponRegistry.Sample(s);
            Color fx = w.FxColor, fxL = Color.Lerp(fx, Color.white, NarrIn);
            float t = starterSelT;                              // 0 chegando → 1 assentado
            // conteúdo abre para a direita (slide-in) conforme o herói "chega"
            float push = 1f - Mathf.SmoothStep(0, 1, Mathf.Clamp01(t / 0.35f));
            Color prevC = GUI.color;
            // Alpha is multiplied, not replaced, so any fade already active on GUI.color still
            // applies.
            GUI.color = new Color(prevC.r, prevC.g, prevC.b, prevC.a * (1f - push));
            float x = r.x + push * 30f, y = r.y;
            string cls = w.Name.ToUpperInvariant();
            // Letters revealed = floor(t·LairRSafe), clamped to the name length so the full name
            // stays once t is large.
            int shown = Mathf.Clamp(Mathf.FloorToInt(t * LairRSafe), 0, cls.Length);  // typewriter do nome

            // nome da classe: typewriter + halo e linhas laterais
            ClassTitle(x, y, r.width, cls, shown, 44, fx, false);
            y += 62f;

            // BANDEIRA da classe (role)
            int role = s < StarterRole.Length ? StarterRole[s] : 0;
            Gui.Text(new Rect(x, y, r.width, 22f), WeaponRegistry.ClassName(s), 16,
                Color.white, TextAnchor.MiddleLeft, 1);
            // Role tag is a 140 px pill right-aligned on the class-name row.
            var tag = new Rect(x + r.width - 140f, y + 1f, 140f, GalHoldZ1);
            Gui.RoundRect(tag, new Color(fx.r, fx.g, fx.b, 0.18f), 10f);
            MapIcons.Glyph(new Rect(tag.x + 7f, tag.y + 4f, 12f, 12f), RoleIcons[role], fxL);  // ícone de role
            Gui.TextFit(new Rect(tag.x + 23f, tag.y, tag.width - 28f, tag.height), RoleNames[role], 12, fxL, TextAnchor.MiddleLeft, 0);
            y += TrSpeed;

            float dh = Gui.Para(new Rect(x, y, r.width, ExploreRadius), w.Description, 14,
                new Color(1f, 1f, 1f, 0.78f));
            // Para returns the drawn height; clamping it to GalHoldZ1..ExploreRadius bounds how
            // far the description moves the skill rows.
            y += Mathf.Clamp(dh, GalHoldZ1, ExploreRadius) + TunnelCeil;

            // as 3 skills de gameplay: nome + ícone + tecla
            string[] keys = { "Q", "E", "R" };
            // The R slot uses the ultimate's name and description instead of a pool entry.
            string[] skillName = { w.PoolName(0), w.PoolName(1), w.AbilityNames[3] };
            string[] skillDesc = { FirstSentence(w.PoolDesc(0)), FirstSentence(w.PoolDesc(1)), FirstSentence(w.UltDesc) };
            for (int i = 0; i < 3; i++)
            {
                // Each row eases in over NarrOut of t, starting at 0.2 with a 0.08 stagger: row 1
                // begins at 0.28 and row 2 at 0.36.
                float ease = Mathf.SmoothStep(0, 1, Mathf.Clamp01((t - 0.2f - i * 0.08f) / NarrOut));
                // Rows slide in from SvmFogCell px to the right as ease goes 0→1.
                var row = new Rect(x + (1f - ease) * SvmFogCell, y, r.width, 62f);
                Color prevRow = GUI.color;             // nunca vaza o alpha
                GUI.color = new Color(prevRow.r, prevRow.g, prevRow.b, prevRow.a * ease);
                // The highlight lasts 1.4 s after ShowDemoLabel, matching rows by the key letter
                // that starts each label StarterDemo builds.
                if (starterDemoLabelT > 0f && Time.unscaledTime - starterDemoLabelT < 1.4f
                    && starterDemoLabel.StartsWith(keys[i]))   // destaca a skill demonstrada agora
                    Gui.RoundRect(new Rect(row.x - 8f, row.y - 4f, row.width + 8f, row.height + 2f),
                        new Color(fx.r, fx.g, fx.b, 0.12f), 10f);
                var icon = new Rect(row.x, row.y + 4f, 46f, 46f);
                Gui.RoundRect(icon, new Color(1f, 1f, 1f, 0.07f), 10f);
                // The ultimate icon is tinted with Gui.Accent; the others use the weapon color.
                var tex = SkillIcons.Get(skillName[i], i == 2 ? Gui.Accent : fx);
                if (tex != null) GUI.DrawTexture(new Rect(icon.x + 5, icon.y + 5, GlHalf, GlHalf), tex,
                    ScaleMode.ScaleToFit, true);
                Gui.KeyCap(new Rect(icon.x - 5, icon.yMax - TunnelCeil, AltarTopR, AltarTopR), keys[i]);
                Gui.TextFit(new Rect(icon.xMax + 12f, row.y + 2f, row.width - 60f, 22f), skillName[i],
                    16, i == 2 ? Gui.Accent : Color.white, TextAnchor.UpperLeft, 1);
                Gui.Para(new Rect(icon.xMax + 12f, row.y + SvmFogCell, row.width - 60f, GlHalf), skillDesc[i], 12,
                    new Color(1f, 1f, 1f, 0.6f));
                GUI.color = prevRow;
                y += 68f;
            }
            // Card alpha is restored before the footer, so the button is drawn at full opacity.
            GUI.color = prevC;

            // rodapé: botão COMEÇAR na cor da classe (saturada, sem estourar)
            // + halo pulsante atrás dele.
            float ctaY = Mathf.Min(r.yMax - CathGarden, y + TunnelCeil);
            Color.RGBToHSV(fx, out float ctaH, out float ctaS, out float ctaV);
            // Saturation is raised to at least 0.55 and value capped at 0.95: a pale color with S
            // 0.2, V 1 becomes S 0.55, V 0.95.
            Color ctaC = Color.HSVToRGB(ctaH, Mathf.Max(ctaS, 0.55f), Mathf.Min(ctaV, 0.95f));
            // Pulse runs 0..1 with a period of 2π/3 ≈ 2.1 s of unscaled time.
            float ctaB = 0.5f + 0.5f * Mathf.Sin(Time.unscaledTime * 3f);
            Gui.RoundRect(new Rect(r.x - 4f, ctaY - 4f, r.width + 8f, 62f),
                new Color(fx.r, fx.g, fx.b, 0.1f + 0.08f * ctaB), FarCell);
            // With picking true the && short-circuits, so the button is neither drawn nor
            // clickable; only the halo shows.
            if (!picking && Gui.Button(new Rect(r.x, ctaY, r.width, 54f),
                "COMEÇAR COMO " + WeaponRegistry.ClassName(s).ToUpperInvariant(), ctaC, 20, false))
            {
                // In map mode the starter is chosen immediately; otherwise starterPick arms the
                // stage animation, and StarterDemo stops the demo cycle and drag while it is set.
                if (StarterInMap) { Sfx.Play(Snd.UltCharge, 0.55f, 1.25f, 0f); ChooseStarter(s); }
                else
                {
                    // dispara a animação de escolha no palco
                    starterPick = s; starterPickT = 0f;
                    Sfx.Play(Snd.UltCharge, 0.55f, 1.25f, 0f);
                }
            }
        }

        /// <summary>Nome da classe no estilo logo/gacha: linhas saindo dos
        /// lados, cor da arma + halo. shown = letras já reveladas (typewriter).</summary>
        static void ClassTitle(float x, float y, float width, string text, int shown, int size, Color fx, bool centered)
        {
            // título claro puxado pra cor da arma + halo dim
            Color title = Color.Lerp(fx, Color.white, 0.55f);
            // Width is measured on the full text, not the revealed part, so halo and side lines
            // stay still while letters type in.
            float full = Gui.TextWidth(text, size);
            float cx = centered ? x + width / 2f : x + full / 2f;
            Gui.RadialGlow(new Rect(cx - full / 2f - 140f, y - CorruptDonutOuter, full + 280f, 140f),
                new Color(fx.r * AltarStepRise, fx.g * AltarStepRise, fx.b * NarrOut, 0.55f));   // halo dim
            Gui.Text(new Rect(x, y, width, 60f), text.Substring(0, Mathf.Clamp(shown, 0, text.Length)), size,
                         title, centered ? TextAnchor.MiddleCenter : TextAnchor.MiddleLeft, 2);
            float lineY = y + 30f, gap = full / 2f + 30f;
            for (int side = -1; side <= 1; side += 2)
            {
                if (!centered && side < 0) continue;
                // Centered titles use a fixed SideBuildR; left-aligned ones use the width left
                // after the text minus CorruptDonutOuter, capped at HeroRaidDrop, and no line is
                // drawn when shorter than GalHoldZ1.
                float len = centered ? SideBuildR : Mathf.Min(HeroRaidDrop, width - full - CorruptDonutOuter);
                if (len < GalHoldZ1) continue;
                // Ten dashes of len/10 fade from alpha 0.8 to 0.08 outward; the left side uses k+1
                // so its dashes mirror the right side's.
                for (int k = 0; k < 10; k++)                    // dash dim saindo do texto
                    Gui.Rect(new Rect(side > 0 ? cx + side * (gap + len * k / 10f) : cx + side * (gap + len * (k + 1) / 10f),
                        lineY, len / 10f + 0.5f, 1.5f), new Color(fx.r, fx.g, fx.b, 0.8f * (1f - k / 10f)));
                // The diamond sits 12 px inside the gap, between the text and the first dash.
                var dd = new Vector2(cx + side * (gap - 12f), lineY + 0.75f);
                // Four rects of widths 8, 6, 4, 2 and heights 1, 3, 5, 7 overlap into a diamond,
                // alpha growing by AltarStepRise per layer.
                for (int k = 0; k < 4; k++)                     // losango sutil na ponta
                    Gui.Rect(new Rect(dd.x - (4 - k), dd.y - k - 0.5f, (4 - k) * 2f, 1f + k * 2f),
                        new Color(fx.r, fx.g, fx.b, AltarStepRise * (k + 1)));
            }
        }

        /// <summary>Barra de atributo em 5 segmentos: rótulo à esquerda e os
        /// n primeiros segmentos preenchidos conforme fill.</summary>
        void StarterBar(Rect r, string label, int n, Color fx, float fill)
        {
            Gui.Text(new Rect(r.x, r.y - 1f, TravSpawnMin, r.height), label, PHay,
                new Color(1f, 1f, 1f, 0.55f), TextAnchor.MiddleLeft, 0);
            // Label column is TravSpawnMin wide; the EgShowR bar is split into five cells with 5
            // px gaps.
            float x0 = r.x + TravSpawnMin, w = EgShowR;
            for (int k = 0; k < 5; k++)
            {
                Rect seg = new Rect(x0 + k * (w / 5f), r.y + 6f, w / 5f - 5f, 6f);
                // fill is spread over five cells: fill 0.5 gives 2.5, so cells 0 and 1 are full,
                // cell 2 half, the rest empty; n caps how many may fill.
                float segFill = Mathf.Clamp01(fill * 5f - k);
                Gui.RoundRect(seg, new Color(1f, 1f, 1f, 0.1f), 3f);
                if (k < n && segFill > 0f)
                    Gui.RoundRect(new Rect(seg.x, seg.y, seg.width * segFill, seg.height),
                        Color.Lerp(fx, Color.white, NarrOut), 3f);
            }
        }

        /// <summary>Palco do menu inicial: monta/desmonta o palco, posiciona a
        /// câmera de retrato e faz o herói demonstrar golpe básico e skills
        /// Q/E/R em ciclo. Sempre retorna false.</summary>
        bool StarterDemo(CameraRig rig, float dt)
        {
            // A prologue alone keeps the stage; it is destroyed, and the starter's blockers and
            // camera override released, only once the menu closes, with the camera left alone
            // while a cutscene (cutOn) runs.
            if (!showStarter || showPrologue || player == null)
            {
                if (stageRoot != null && !showStarter) DestroyStage();
                if (starterOv && !showStarter)
                {
                    starterOv = false;
                    RestoreStarterBlockers();   // destrava o que o starter bloqueou
                    if (!cutOn) { CameraRig.Override = false; CameraRig.OvFov = -1f; }
                }
                return false;
            }
            // menu aberto: cursor livre e visível
            if (UnityEngine.Cursor.lockState != CursorLockMode.None) UnityEngine.Cursor.lockState = CursorLockMode.None;
            UnityEngine.Cursor.visible = true;
            // Map mode never builds the stage; StarterMapCam handles the camera instead.
            if (StarterInMap) { StarterMapCam(); return false; }  // herói andando no mapa, câmera dele
            EnsureStage();
            if (stageHero == null) return false;
            // câmera de retrato balançando devagar
            float t = Time.unscaledTime;
            // enquadra o herói na escala real dele
            float hsc = Save.look != null ? VoxelFactory.RaceScale(Save.look) : 1f;
            // Focus and distance scale with the hero's race scale, so larger or smaller heroes
            // fill the frame alike.
            Vector3 focus = stageHome + new Vector3(KPersp * hsc, 1.05f * hsc, 0f);
            // Fixed 4° pitch with yaw swaying ±3° at rate AltarStepRise.
            Quaternion pose = Quaternion.Euler(4f, Mathf.Sin(t * AltarStepRise) * 3f, 0f);
            // The camera sits 7.4·hsc behind the focus along pose's forward, looking at it.
            stageCam.transform.SetPositionAndRotation(focus - pose * Vector3.forward * 7.4f * hsc, pose);
            // Unscaled time keeps the ring turning at 12°/s even when the time scale is 0.
            if (stageRing != null) stageRing.localRotation = Quaternion.Euler(0, t * 12f, 0);
            // herói da vitrine: volta à posição se sair dela e mantém HP cheio
            Vector3 live = stageHero.transform.position;
            // Drifting over 6 units away horizontally or 2 below the stage snaps the hero home;
            // smaller drift is eased back only while idle.
            if (Combat.Flat(live - stageHome).magnitude > 6f || live.y < stageCenter.y - 2f) stageHero.Teleport(stageHome);
            else if (!stageHero.Busy)
            {
                // puxa de volta num ease rápido
                if (Combat.Flat(live - stageHome).magnitude > 0.6f)
                {
                    stageHero.cc.enabled = false;              // desliga o controller pra mover o transform
                    // Factor 1 − exp(−3·dt) is frame-rate independent (about 0.049 at 60 fps), and
                    // live.y is kept so only x/z are pulled.
                    stageHero.transform.position = Vector3.Lerp(live, new Vector3(stageHome.x, live.y, stageHome.z),
                                                                1f - Mathf.Exp(-dt * 3f));
                    // The controller is re-enabled in the same frame, right after the move.
                    stageHero.cc.enabled = true;
                }
            }
            // HP refills every frame, so demo skills or the dummy never wear the hero down.
            stageHero.hp = stageHero.maxHp;
            StageSpin(dt);   // giro do herói por drag/stick
            // Facing follows the yaw StageSpin just updated.
            stageHero.facing = Quaternion.Euler(0, stageYaw, 0) * Vector3.forward;
            // The demo pauses while nothing is selected, a pick animation is armed or the hero has
            // no weapon yet.
            if (starterSel < 0 || starterPick >= 0 || stageHero.weapon == null) return false;
            // demo: ciclo de golpes básicos intercalados com Q, E e R
            if (!StarterDemoSkills) return false;
            starterDemoT -= dt;
            // The next action waits for the timer and for the hero to finish the previous one.
            if (starterDemoT > 0f || stageHero.Busy) return false;
            Weapon hw = stageHero.weapon;
            // Nine-step cycle; the step counter only grows and is wrapped by modulo.
            string[] cycle = { "basic", "basic", "basic", "Q", "basic", "E", "basic", "basic", "R" };
            string what = cycle[starterDemoStep % cycle.Length];
            starterDemoStep++;
            using (NetSync.Scope ls = NetSync.Local())      // demo local
                switch (what)
                {
                    case "basic": hw.TryBasic(); starterDemoT = 0.55f; break;
                    // Cooldown is zeroed so the skill can fire on schedule; the label appears only
                    // if TrySkill succeeds, but the 1.5 s wait applies either way.
                    case "Q": hw.cooldown[0] = 0f; if (hw.TrySkill(0)) ShowDemoLabel("Q  ·  " + hw.PoolName(0)); starterDemoT = 1.5f; break;
                    case "E": hw.cooldown[1] = 0f; if (hw.TrySkill(1)) ShowDemoLabel("E  ·  " + hw.PoolName(1)); starterDemoT = 1.5f; break;
                    // Ult meter is filled to 100 before TryUlt, and the wait after it is GainLife.
                    default: stageHero.ult = 100f; if (hw.TryUlt()) ShowDemoLabel("R  ·  " + hw.AbilityNames[3]); starterDemoT = GainLife; break;
                }
            return false;
        }

        /// <summary>
        /// The timestamp lets DrawStarterCard highlight the matching skill row for 1.4 s.
        /// </summary>
        void ShowDemoLabel(string s) { starterDemoLabel = s; starterDemoLabelT = Time.unscaledTime; }

        /// <summary>Largura do painel do starter em pixels físicos.</summary>
        float StarterColPx => 720f * Gui.Scale;

        /// <summary>Giro do herói na vitrine: drag do mouse sobre o palco (à
        /// esquerda do painel) ou stick do gamepad, com inércia ao soltar.</summary>
        void StageSpin(float dt)
        {
            // Capping dt at 0.05 s stops one long frame from flinging the inertia spin.
            dt = Mathf.Min(dt, 0.05f);   // clamp: evita saltos em frames longos
            Vector2 mp = InputUtil.MousePos();
            // Drag starts only on the screen area left of the panel, measured as StarterColPx from
            // the right edge, and never during a pick.
            bool overStage = starterPick < 0 && mp.x < Screen.width - StarterColPx;  // palco à esquerda do painel
            if (InputUtil.MouseDown(0) && overStage)
            {
                // A new press cancels leftover inertia.
                stageDrag = true; stageDragLast = mp; stageYawVel = 0f;
            }
            if (stageDrag)
            {
                // Releasing ends the drag; the inertia branch below then carries on with the last
                // velocity.
                if (!InputUtil.MouseHeld(0)) { stageDrag = false; }
                else
                {
                    // Dividing by the UI scale (at least 0.5) keeps the turn per drag consistent
                    // across UI scales.
                    float dx = (mp.x - stageDragLast.x) / Mathf.Max(0.5f, Gui.Scale);   // normaliza pela escala da UI
                    stageDragLast = mp;
                    float delta = -dx * 0.55f;
                    stageYaw += delta;
                    // Velocity moves halfway toward delta/dt each frame: 2° in 0.02 s targets
                    // 100°/s.
                    if (dt > 0.0001f) stageYawVel = Mathf.Lerp(stageYawVel, delta / dt, 0.5f);
                    stageDragAt = Time.unscaledTime;
                }
            }
            Vector2 sp = InputUtil.PadStick(true);
            if (Mathf.Abs(sp.x) > 0f)
            {
                // Stick turns at 170°/s and zeroes inertia, so the spin stops when the stick is
                // released.
                stageYaw -= sp.x * 170f * dt;
                stageYawVel = 0f; stageDragAt = Time.unscaledTime;
            }
            if (!stageDrag)
            {
                stageYaw += stageYawVel * dt;
                // Inertia decays by exp(−4·dt): after 0.25 s about 37% remains.
                stageYawVel *= Mathf.Exp(-dt * 4f);
            }
            // Keeps yaw within [0, 360) so it never grows without bound.
            stageYaw = Mathf.Repeat(stageYaw, 360f);
        }
    }
}
