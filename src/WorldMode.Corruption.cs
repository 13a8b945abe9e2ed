/*
 * Builds the Corruption dungeon under a fresh dungeonRoot: a seeded System.Random picks 2 to 4
 * distinct biomes, then either the open-map generator or, if it fails or is off, the chamber
 * generator CGen lays out the level. After layout, the same tail always runs in the same order:
 * the arena, the void sky sphere and the minimap texture. The arena, sky and crack meshes are
 * parented through the shared dungeonRoot field, and the arena uses its own seed derived from
 * corruptSeed. The minimap reads per-cell arrays that the generators must already have filled, so
 * BuildCorruptMap only runs after layout. Rock and particle materials are built once and kept in
 * static caches.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>
        /// Returns a tinted copy of the theme's rock material, cached under key theme + 100 for
        /// void rock (e.g. theme value 3 gives key 3, or 103 with voidRock). When CaveKit.RockMat
        /// yields null or the fallback itself, the fallback is returned and nothing is cached, so
        /// the next call tries again.
        /// </summary>
        static Material CorruptRockMat(CaveKit.Theme th, float floorY, Material fallback, bool voidRock)
        {
            int k = (int)th + (voidRock ? 100 : 0);
            Material m;
            // A cached material is shared by every caller, so each hit rewrites _FloorY and all
            // users see the last floorY passed in.
            if (corruptRockMats.TryGetValue(k, out m) && m != null) { m.SetFloat("_FloorY", floorY); return m; }
            Material baseM = CaveKit.RockMat(th, floorY, fallback);
            if (baseM == null || baseM == fallback) return fallback;
            // The copy is hidden and not saved with the scene; the base material is left
            // untouched.
            var cm = new Material(baseM) { name = "CorruptRock_" + th + (voidRock ? "_Vazio" : ""), hideFlags = HideFlags.HideAndDontSave };
            var pal = CaveKit.Palette(th);
            Color voidCol = new Color(NarrOut, 0.16f, 0.42f);
            // Void rock uses a fixed low fill of 0.12; ordinary corrupted rock keeps half the
            // palette's fill amount.
            cm.SetFloat("_Fill", voidRock ? 0.12f : pal.fillAmt * 0.5f);
            // Void rock is pushed 75% toward the purple void colour, ordinary rock 35%.
            cm.SetVector("_FillCol", Color.Lerp(pal.fill, voidCol, voidRock ? 0.75f : 0.35f));
            cm.SetVector("_BounceCol", Color.Lerp(pal.bounce, voidCol, voidRock ? 0.8f : NarrIn));
            if (voidRock) { cm.SetFloat("_Moss", 0f); cm.SetFloat("_Wet", 0.35f); }
            corruptRockMats[k] = cm; cm.SetFloat("_FloorY", floorY); return cm;
        }

        static Color CHex(string h) { return VoxelFactory.Hex(h); }

        /// <summary>
        /// Rebuilds the whole Corruption instance from corruptSeed; the per-run lists and the
        /// active counter are reset first so nothing from an earlier run leaks in.
        /// </summary>
        void GenerateCorruption()
        {
            ClearDungeonInstance();
            dCeil = null;
            dungeonRoot = new GameObject("Corrupcao").transform;
            dungeonRoot.SetParent(root, false);
            dungeonUpper = new GameObject("CorrupcaoAlto"); dungeonUpper.transform.SetParent(dungeonRoot, false);
            corruptRooms.Clear(); corruptPacks.Clear(); corruptMobPack.Clear(); corruptElites.Clear(); corruptOrbs.Clear();
            corruptActive = 0;
            float y0 = CorruptY;
            // All later random draws in this method and in CGen come from this one generator, so
            // the same seed and the same draw order reproduce the same biomes and layout.
            var rd = new System.Random(corruptSeed);

            // BIOMAS AMIGOS — composição aleatória da corrupção (2–4 biomas distintos por sessão).
            corruptBiomes.Clear();
            var pool = new List<Zone> { Zone.Corrupt, Zone.MushroomNet, Zone.Glacier, Zone.Clouds, Zone.Deserto, Zone.Flor, Zone.Relampago, Zone.Lava, Zone.Jung };
            // rd.Next(3) returns 0 to 2, so nB is 2, 3 or 4.
            int nB = 2 + rd.Next(3);
            for (int i = 0; i < nB && pool.Count > 0; i++)
            {
                // Removing the picked entry from the pool keeps the chosen biomes distinct.
                int ix = rd.Next(pool.Count); corruptBiomes.Add(pool[ix]); pool.RemoveAt(ix);
            }

            if (corruptOpenMap)
            {
                // A copy of the chosen biomes, restored if the open generator returns false.
                List<Zone> fallbackBiomes = new List<Zone>(corruptBiomes);
                if (GenerateOpenCorruption())
                {
                    if (Background.I != null) Background.I.underFog = new Color(0.2f, 0.09f, NarrOut);
                    BuildCorruptArena(y0);
                    BuildVoidSky();
                    BuildCorruptMap();
                    return;
                }

                // The open map failed, so the flag is cleared and the chamber generator below runs
                // with the original biome list.
                corruptOpenMap = false;
                corruptBiomes.Clear();
                for (int i = 0; i < nB; i++) corruptBiomes.Add(fallbackBiomes[i]);
            }

            // CGen continues from the same rd after the biome draws, so its layout depends on them
            // too.
            var g = new CGen(this, y0, rd);
            g.Run();
            if (Background.I != null) Background.I.underFog = new Color(0.16f, 0.06f, 0.24f);
            // entrada do RUN → câmara 0 + portal de saída
            var r0 = corruptRooms[0].c;
            // The player spawns 0.2 above the floor and 3 units toward -z from the room centre;
            // the exit portal sits 5 units further back.
            corruptRunStart = new Vector3(r0.x, y0 + 0.2f, r0.z - 3f);
            dungeonStart = corruptRunStart;
            // The exit calls LeaveCorruption(true) and is usable only while corruptPhase is 1.
            MakeDungeonPortal(new Vector3(r0.x, y0, r0.z - 8f), CorruptPurple, "Sair da Corrupção (sem recompensa)", () => LeaveCorruption(true), () => corruptPhase == 1);

            BuildCorruptArena(y0);
            BuildVoidSky();
            BuildCorruptMap();
            // The arena, sky and map are built now; the remaining CGen work is spread over frames
            // by the coroutine.
            StartCoroutine(g.BuildRest());
        }

        /// <summary>Cor de rachadura saudável (roxa) — mesma família da treva/halo.</summary>
        static Color CrackCol(System.Random rd)
        {
            // Weighted pick: draws below 0.6 give the main purple (60%), draws up to RiftClose the
            // lighter one, anything above the deep violet.
            float v = (float)rd.NextDouble();
            if (v < 0.6f) return CHex("b46bff");
            if (v < RiftClose) return CHex("d58cff");
            return CHex("8a3aff");
        }

        /// <summary>
        /// Parents the crack mesh under whatever dungeonRoot is at call time; BuildCorruptArena
        /// swaps that field to put its cracks under the arena object.
        /// </summary>
        void BuildCrackMesh(List<WorldGen.Box> cracks, string name)
        {
            // An empty list builds no object at all.
            if (cracks.Count == 0) return;
            var mat = CorruptCrackMat(gen.GlowMat);
            var crackObj = WorldGen.BuildBoxMeshChunked(dungeonRoot, name, cracks, mat, mat, false, 32f, false);
            // Cracks are flat floor decals, so every chunk renderer has shadow casting and
            // receiving turned off.
            foreach (var mr in crackObj.GetComponentsInChildren<MeshRenderer>()) { mr.shadowCastingMode = ShadowCastingMode.Off; mr.receiveShadows = false; }
        }

        /// <summary>Rachadura orgânica: caminha "drunk" desde start na direção ang, larga na base e encolhe até a ponta,
        /// com ramificação limitada; para quando floorOk recusa o ponto.</summary>
        static void AddVoidCrack(List<WorldGen.Box> list, Vector3 start, float ang, float len, float width, System.Random rd, int depth, Func<Vector3, bool> floorOk)
        {
            // fy stays at the start height for the whole walk, so a crack never follows slopes.
            Vector3 p = start; float fy = start.y;
            // Each step advances RollTime units, so a step count of len / RollTime makes the
            // walked length about len; at least 2 steps are taken.
            int steps = Mathf.Max(2, Mathf.RoundToInt(len / RollTime));
            for (int s = 0; s < steps; s++)
            {
                // t falls from 1 at the root toward 1/steps at the tip.
                float t = 1f - (float)s / steps;
                // Width tapers from the full width to 35% of it, with a floor of 0.08. Example:
                // width 0.5 gives half 0.25 at the root and about 0.0875 near the tip.
                float half = Mathf.Max(0.08f, width * (0.35f + 0.65f * t)) * 0.5f;
                // The check runs before any box is added, so a start point that is refused yields
                // nothing, and one refused point ends this branch.
                if (floorOk != null && !floorOk(p)) break;
                // fenda escura "funda" (logo embaixo) + miolo roxo por cima → parece fissura no chão
                list.Add(new WorldGen.Box { min = new Vector3(p.x - half - 0.18f, fy + 0.005f, p.z - half - 0.18f), max = new Vector3(p.x + half + 0.18f, fy + 0.035f, p.z + half + 0.18f), col = Color.Lerp(CHex("3a0f5a"), CHex("6a2aa0"), (float)rd.NextDouble() * 0.5f) });
                list.Add(new WorldGen.Box { min = new Vector3(p.x - half, fy + 0.01f, p.z - half), max = new Vector3(p.x + half, fy + 0.05f, p.z + half), col = CrackCol(rd) });
                // The heading drifts by up to ±RollTime/2 radians per step.
                ang += ((float)rd.NextDouble() - 0.5f) * RollTime;                          // vagueia
                p += new Vector3(Mathf.Cos(ang), 0f, Mathf.Sin(ang)) * RollTime;
                // Branches start only after step 2, with 10% odds per step, and only at depth 0 or
                // 1, so nesting stops at depth 2. A branch turns ±0.9 rad and gets a shorter
                // length (scaled by NarrIn and the current t) and a narrower width.
                if (depth < 2 && s > 2 && rd.NextDouble() < 0.10)
                    AddVoidCrack(list, p, ang + (rd.NextDouble() < 0.5 ? 0.9f : -0.9f), len * NarrIn * t, width * RollTime, rd, depth + 1, floorOk);
            }
        }

        /// <summary>
        /// Places 3 to 5 crystals: the first at the centre with height GainLife × scale, the rest
        /// 0.5 to 1.4 × scale away and leaning outward along their own angle, plus one glow 1.4 ×
        /// scale above the centre.
        /// </summary>
        static void VoidCrystalCluster(CaveKit.Sink s, Vector3 p, float scale, System.Random rd)
        {
            int n = 3 + rd.Next(3);
            for (int i = 0; i < n; i++)
            {
                float a = (float)rd.NextDouble() * Mathf.PI * 2f;
                float r = i == 0 ? 0f : 0.5f + (float)rd.NextDouble() * 0.9f;
                Vector3 c = p + new Vector3(Mathf.Cos(a) * r, 0f, Mathf.Sin(a) * r) * scale;
                float h = (i == 0 ? GainLife : 1.0f + (float)rd.NextDouble() * 1.4f) * scale;
                CaveKit.Crystal(s, c, h, (i == 0 ? 0.42f : 0.26f) * scale, CHex("7a2ad8"), CHex("e0a8ff"), Mathf.Cos(a) * 0.2f, Mathf.Sin(a) * 0.2f, (float)rd.NextDouble());
            }
            s.Glow(p + Vector3.up * 1.4f * scale, CaveKit.A(CorruptPurple, 0.22f), 3.2f * scale, 0, 0f, (float)rd.NextDouble());
        }

        /// <summary>
        /// Skips the sky entirely when CorruptSkyMat gives null.
        /// </summary>
        void BuildVoidSky()
        {
            Material skyMat = CorruptSkyMat();
            if (skyMat == null) return;
            // Unity's primitive sphere has a diameter of 1, so the scale of 1100 makes a dome 1100
            // units across.
            GameObject sky = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            sky.name = "VoidSky";
            // The collider is removed so the huge sphere cannot block or catch anything.
            var col = sky.GetComponent<Collider>(); if (col != null) Destroy(col);
            sky.transform.SetParent(dungeonRoot, false);
            sky.transform.localScale = Vector3.one * 1100f;
            var smr = sky.GetComponent<MeshRenderer>(); smr.sharedMaterial = skyMat; smr.shadowCastingMode = ShadowCastingMode.Off; smr.receiveShadows = false;
            sky.AddComponent<VoidSkyFollow>();
        }

        // ===== Arena =====
        void BuildCorruptArena(float Y)
        {
            // The arena sits 420 units toward -z from corruptOrigin, at the dungeon floor height.
            Vector3 A = corruptOrigin + new Vector3(0f, Y, -420f);
            corruptArenaCenter = A;
            // The arena spawn is 37 units toward -z from the centre, that is 9 units inside the
            // 46-unit rim.
            corruptArenaStart = new Vector3(A.x, Y + 0.2f, A.z - 46f + 9f);
            // A separate seed derived from corruptSeed keeps the arena layout independent of how
            // many draws the dungeon generator made.
            var rd = new System.Random(corruptSeed ^ 0x2A7E);

            var geo = new List<WorldGen.Box>();
            var deco = new List<WorldGen.Box>();
            var cracks = new List<WorldGen.Box>(); // Cracks são separadas para colar no chão
            var walls = new List<WorldGen.Box>();
            Color lo = CHex("1e1428"), hi = CHex("261a34"), rim = CHex("2e2040"), trim = CHex("3a2652");
            Color baseA = CHex("221830"), baseB = CHex("170f22");

            // 1) PISO da arena: disco de raio 46 em faixas, cor por anel (raio em relação ao centro).
            for (float x = -46f; x < 46f; x += 2f)
            {
                // Strips are 2 units wide along z; yh is the half-chord of the radius-46 disc at
                // the strip's centre line, and strips shorter than 1 are skipped.
                float cx = x + 1f; float yh = Mathf.Sqrt(Mathf.Max(0f, 46f * 46f - cx * cx)); if (yh < 1f) continue;
                float[] rr = { TunnelCeil, 30f, CorruptDonutOuter }; // limites dos anéis
                // Each strip is cut where it crosses a ring boundary, so every box gets one ring
                // colour. Example: at cx = 1 the radius-30 boundary falls at ±29.98, so the first
                // segment runs from -yh to -29.98.
                for (float zz = -yh; zz < yh - 0.01f; )
                {
                    float r = Mathf.Sqrt(zz * zz + cx * cx);
                    // Anything past CorruptDonutOuter counts as ring 3 and takes the same colour
                    // as ring 1.
                    int ring = r < TunnelCeil ? 0 : r < 30f ? 1 : r < CorruptDonutOuter ? 2 : 3;
                    float segEnd = yh;
                    foreach (float rb in rr)
                    {
                        float dd = rb * rb - cx * cx; if (dd <= 0f) continue;
                        float d = Mathf.Sqrt(dd);
                        if (d > zz + 0.01f && d < segEnd) segEnd = d;
                        if (-d > zz + 0.01f && -d < segEnd) segEnd = -d;
                    }
                    Color col = ring == 2 ? hi : ring == 1 ? lo : ring == 0 ? rim : lo;
                    // The walk variable zz is applied on world x and the strip offset on z; each
                    // box is 1.2 deep below Y.
                    AddArenaBox(geo, new Vector3(A.x + zz, Y - 1.2f, A.z + x), new Vector3(A.x + segEnd, Y, A.z + x + 2f), col, true, false);
                    zz = segEnd;
                }
            }
            // Base: camadas escuras decrescentes por baixo do piso.
            for (int ly = 1; ly <= 8; ly++)
            {
                // Each layer shrinks by 11% of 46 and sits 4 units lower: layer 1 has radius about
                // 40.9, layer 8 about 5.5, with colours alternating.
                float r = 46f * (1f - ly * 0.11f);
                for (float z = -r; z < r; z += 4f)
                {
                    float cz = z + 2f; float yh = Mathf.Sqrt(Mathf.Max(0f, r * r - cz * cz)); if (yh < 1f) continue;
                    AddArenaBox(deco, new Vector3(A.x - yh, Y - 1.2f - ly * 4f, A.z + z), new Vector3(A.x + yh, Y - 1.2f - (ly - 1) * 4f, A.z + z + 4f), ly % 2 == 0 ? baseA : baseB, false, false);
                }
            }

            // 2) MURO: blocos de pedra em anel (r 45.2) + banda roxa no rodapé.
            for (int i = 0; i < 96; i++)
            {
                // Places 96 wall blocks evenly around the circle at radius 45.2.
                float ang = (i / RnSpacing) * Mathf.PI * 2f;
                float rr = 45.2f;
                float px = A.x + Mathf.Cos(ang) * rr, pz = A.z + Mathf.Sin(ang) * rr;
                // A tiny height offset of 0 to 0.03 by i % 4 keeps neighbouring tops from being
                // exactly level.
                float hh = (i % 4) * 0.01f;
                AddArenaBox(geo, new Vector3(px - 1.6f, Y, pz - 1.6f), new Vector3(px + 1.6f, Y + 1f + hh, pz + 1.6f), trim, true, false);
                // The purple band is 0.02 wider on each side than the block, so it shows around
                // its faces.
                AddArenaBox(cracks, new Vector3(px - 1.62f, Y + 0.72f, pz - 1.62f), new Vector3(px + 1.62f, Y + 0.84f, pz + 1.62f), CHex("b46bff"), false, false);
                // parede invisível logo atrás do muro
                float wx = A.x + Mathf.Cos(ang) * 46.4f, wz = A.z + Mathf.Sin(ang) * 46.4f;
                // The invisible wall pieces sit at radius 46.4 and reach from 1 below to 8 above
                // the floor.
                AddArenaBox(walls, new Vector3(wx - StageH, Y - 1f, wz - StageH), new Vector3(wx + StageH, Y + 8f, wz + StageH), Color.white, true, false);
            }

            // 3) TEIA ROXA SOBRE O CHÃO: anéis de pontos roxos em raios fixos.
            foreach (float ringR in new float[] { 6f, TunnelCeil, 30f })
            {
                // The dot count is four per unit of radius, e.g. 24 dots on the radius-6 ring.
                for (int i = Mathf.RoundToInt(ringR * 4f), s = 0; s < i; s++)
                {
                    // On rings larger than GalHoldZ1, every third dot is dropped to leave gaps.
                    if (ringR > GalHoldZ1 && s % 3 == 2) continue;
                    float a = (float)s / i * Mathf.PI * 2f;
                    float px = A.x + Mathf.Cos(a) * ringR, pz = A.z + Mathf.Sin(a) * ringR;
                    AddArenaBox(cracks, new Vector3(px - NarrOut, Y + 0.01f, pz - NarrOut), new Vector3(px + NarrOut, Y + 0.05f, pz + NarrOut), CHex(s % 2 == 0 ? "b46bff" : "d58cff"), false, false);
                }
            }
            // 4) RACHADURAS DRUNK saindo do centro.
            for (int k = 0; k < 8; k++)
                AddVoidCrack(cracks, new Vector3(A.x, Y, A.z), k / 8f * Mathf.PI * 2f + 0.2f, 12f + (float)rd.NextDouble() * 4f, 0.5f, rd, 0, null);

            // The scattered cracks are refused inside radius 11.5 of the centre, so they stop
            // short of the central pattern.
            var inVoid = new Func<Vector3, bool>(p => { float dx = p.x - A.x, dz = p.z - A.z; return dx * dx + dz * dz > 11.5f * 11.5f; });
            // 5) RACHADURAS DRUNK espalhadas a partir de pontos aleatórios em volta.
            for (int k = 0; k < 16; k++)
            {
                float ang = (float)rd.NextDouble() * Mathf.PI * 2f;
                // Starts lie between FarCell and FarCell + SvmFogCell from the centre.
                float st = FarCell + (float)rd.NextDouble() * SvmFogCell;
                // The heading points roughly outward, within ±0.8 rad of the start angle.
                AddVoidCrack(cracks, A + new Vector3(Mathf.Cos(ang) * st, 0f, Mathf.Sin(ang) * st), ang + ((float)rd.NextDouble() - 0.5f) * 1.6f, 8f + (float)rd.NextDouble() * 10f, NarrIn, rd, 0, inVoid);
            }
            // 5.5) PILARES no anel externo: corpo de pedra, base e capitel, faixa roxa e cristal no topo.
            for (int k = 0; k < 8; k++)
            {
                // The half-step offset places the eight pillars midway between the eight central
                // crack directions.
                float ang = (k + 0.5f) / 8f * Mathf.PI * 2f;
                float tx = A.x + Mathf.Cos(ang) * CorruptDonutOuter, tz = A.z + Mathf.Sin(ang) * CorruptDonutOuter;
                AddArenaBox(geo, new Vector3(tx - NormDmg, Y, tz - NormDmg), new Vector3(tx + NormDmg, Y + 7f, tz + NormDmg), rim, true, false);
                AddArenaBox(deco, new Vector3(tx - 1.4f, Y, tz - 1.4f), new Vector3(tx + 1.4f, Y + 0.6f, tz + 1.4f), trim, false, false);
                // The capital runs from 7 units up to RWallH, and the crystal column starts on top
                // of it.
                AddArenaBox(deco, new Vector3(tx - 1.35f, Y + 7f, tz - 1.35f), new Vector3(tx + 1.35f, Y + RWallH, tz + 1.35f), trim, false, false);
                AddArenaBox(cracks, new Vector3(tx - 1.13f, Y + 3.2f, tz - 1.13f), new Vector3(tx + 1.13f, Y + 3.45f, tz + 1.13f), CHex("d58cff"), false, false);
                VoidColumnCrystal(deco, new Vector3(tx, Y + RWallH, tz), 3.2f, RollTime, rd);
            }

            // 6) SACADAS no vão em volta da arena: base de pedra com degrau escuro e pilar de cristal (às vezes com satélite).
            for (int k = 0; k < PTile; k++)
            {
                // Each balcony gets a jittered slot around the circle.
                float gAng = (k + (float)rd.NextDouble() * 0.6f) / 11f * Mathf.PI * 2f;
                // The radius of 53 to 62 puts balconies outside the invisible wall at 46.4.
                float sr = 53f + (float)rd.NextDouble() * 9f;
                // Balcony tops sit between 6 and 2 units below the arena floor.
                Vector3 c = new Vector3(A.x + Mathf.Cos(gAng) * sr, Y - 6f + (float)rd.NextDouble() * 4f, A.z + Mathf.Sin(gAng) * sr);
                // The crystal height falls between TunnelCeil and twice TunnelCeil.
                float cH = TunnelCeil + (float)rd.NextDouble() * TunnelCeil;
                // sacada base + degrau inferior escuro
                AddArenaBox(deco, new Vector3(c.x - 3f, c.y - 4f, c.z - 3f), new Vector3(c.x + 3f, c.y, c.z + 3f), baseA, false, false);
                AddArenaBox(deco, new Vector3(c.x - 2f, c.y - 7f, c.z - 2f), new Vector3(c.x + 2f, c.y - 4f, c.z + 2f), baseB, false, false);
                VoidColumnCrystal(deco, c, cH, 1.6f + (float)rd.NextDouble() * 0.8f, rd);
                // There is a 60% chance of a half-height satellite crystal offset (2, 0, 1.2) from
                // the main one.
                if ((float)rd.NextDouble() < 0.6f)
                    VoidColumnCrystal(deco, c + new Vector3(2f, 0f, 1.2f), cH * 0.5f, 0.9f, rd); // satélite
            }
            // 6.5) BLOCOS DE PEDRA espalhados pelo vão, alguns com pilar de cristal por cima.
            for (int k = 0; k < 44; k++)
            {
                float a = (float)rd.NextDouble() * Mathf.PI * 2f;
                float rr = ExploreRadius + (float)rd.NextDouble() * TravSpawnMin;
                float h = 1.5f + (float)rd.NextDouble() * 6f;
                // The floating blocks sit about 30 units below the floor, up to ExploreRadius
                // higher, and are wider in x than in z.
                Vector3 cb = new Vector3(A.x + Mathf.Cos(a) * rr, Y - 30f + (float)rd.NextDouble() * ExploreRadius, A.z + Mathf.Sin(a) * rr);
                AddArenaBox(deco, cb - new Vector3(h, h * 0.6f, h * 0.8f), cb + new Vector3(h, h * 0.6f, h * 0.8f), (float)rd.NextDouble() < 0.5f ? baseA : baseB, false, false);
                // About 35% of the blocks get a crystal column on their top face, scaled from the
                // block size h.
                if ((float)rd.NextDouble() < 0.35f) VoidColumnCrystal(deco, cb + Vector3.up * h * 0.6f, h * 1.4f, h * NarrOut, rd);
            }

            // meshes: geometria estrutural + decoração + cracks
            var arenaFx = new GameObject("ArenaDoVazio").transform; arenaFx.SetParent(dungeonRoot, false);
            // Structural geometry and decoration are built as separate chunked meshes, with chunk
            // sizes 32 and 48.
            WorldGen.BuildBoxMeshChunked(arenaFx, "ArenaGeo", geo, gen.LitMat, gen.GlowMat, true, 32f, false);
            WorldGen.BuildBoxMeshChunked(arenaFx, "ArenaDeco", deco, gen.LitMat, gen.GlowMat, false, 48f, false);
            // cracks do CHÃO num mesh à parte, sem sombra
            Transform sv = dungeonRoot; dungeonRoot = arenaFx;
            BuildCrackMesh(cracks, "ArenaCracks");
            dungeonRoot = sv;
            // muro de colisão com o renderer desligado (invisível)
            var wallObj = WorldGen.BuildBoxMesh(arenaFx, "ArenaWall", walls, gen.LitMat, gen.GlowMat, true, false);
            // Only the renderer is disabled; the wall object itself stays active.
            var wallMr = wallObj.GetComponent<MeshRenderer>(); if (wallMr != null) wallMr.enabled = false;
            // luzes: uma central + quatro em volta
            AddArenaLight(arenaFx, new Vector3(A.x, Y + FarCell, A.z), CorruptPurple, EgAnimR, KPersp);
            for (int k = 0; k < 4; k++)
            {
                float ang = (k + 0.5f) / 4f * Mathf.PI * 2f;
                AddArenaLight(arenaFx, new Vector3(A.x + Mathf.Cos(ang) * LairRSafe, Y + 6f, A.z + Mathf.Sin(ang) * LairRSafe), CHex("d58cff"), TrSpeed, NormDmg);
            }
            // poeira roxa subindo sobre a arena; tudo fica desligado até a arena ser ativada
            var fx = new GameObject("ArenaFx"); fx.transform.SetParent(arenaFx, false); fx.transform.position = new Vector3(A.x, Y + 8f, A.z);
            // The emitter box is 132 units wide and 26 tall, centred 8 above the floor.
            VoidParticles(fx.transform, 66f, 26f, 60f, 0.12f, NarrIn);
            // corruptArenaFx is the handle used to switch the whole arena on later.
            corruptArenaFx = arenaFx.gameObject; corruptArenaFx.SetActive(false);
        }
        static void AddArenaLight(Transform parent, Vector3 pos, Color c, float range, float intensity)
        {
            var go = new GameObject("ArenaLight"); go.transform.SetParent(parent, false); go.transform.position = pos;
            var li = go.AddComponent<Light>();
            li.type = LightType.Point; li.color = c; li.range = range; li.intensity = intensity; li.shadows = LightShadows.None;
        }
        /// <summary>PILAR DE CRISTAL roxo: 6 blocos empilhados da base b até a altura h, afinando e inclinando
        /// até uma ponta clara; os blocos do terceiro em diante brilham.</summary>
        static void VoidColumnCrystal(List<WorldGen.Box> list, Vector3 b, float h, float w, System.Random rd)
        {
            // Six blocks per column; each block's base is set at t0 of the height and its top at
            // t1.
            int n = 6;
            // The tilt factors lie within ±AltarStepRise/2 and shift each block sideways in
            // proportion to its height.
            float tiltX = ((float)rd.NextDouble() - 0.5f) * AltarStepRise;
            float tiltZ = ((float)rd.NextDouble() - 0.5f) * AltarStepRise;
            for (int s = 0; s < n; s++)
            {
                float t0 = (float)s / n;
                float t1 = (float)(s + 1) / n;
                // Half-width tapers from w at the base to w × 0.33 on the top block.
                float half = w * (1f - t0 * 0.8f);
                Vector3 c = b + new Vector3(tiltX * h * t0, h * t0, tiltZ * h * t0);
                // Colours go from dark at the base (block 0), through mid purple (1–2) and light
                // purple (3–4), to the palest tip (5).
                Color col = s >= 3 ? CHex(s == n - 1 ? "f0c8ff" : "c27aff") : CHex(s == 0 ? "5a1aa0" : "7a2ad8");
                // Each block's top is raised 0.02 so stacked blocks overlap without seams.
                list.Add(new WorldGen.Box { min = new Vector3(c.x - half, c.y, c.z - half), max = new Vector3(c.x + half, b.y + h * t1 + 0.02f, c.z + half), col = col, glow = s >= 2 });
            }
        }

        /// <summary>Poeira roxa aditiva subindo numa caixa (radius × height) sobre a arena.</summary>
        static ParticleSystem VoidParticles(Transform parent, float radius, float height, float rate, float size0, float size1)
        {
            // Returns null and adds nothing when the material is missing or particles are scaled
            // to zero.
            Material mat = VoidParticleMat();
            if (mat == null || GfxPrefs.ParticleScale <= 0f) return null;
            ParticleSystem ps = parent.gameObject.AddComponent<ParticleSystem>();
            // The new system is stopped and cleared before setup, since Unity only accepts a
            // change to main.duration while the system is stopped.
            ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            var main = ps.main;
            main.loop = true; main.duration = 5f; main.playOnAwake = false;
            // World simulation space keeps emitted dust in place if the parent moves.
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            main.startLifetime = new ParticleSystem.MinMaxCurve(5f, 9f);
            main.startSpeed = new ParticleSystem.MinMaxCurve(0.2f, 0.9f);
            main.startSize = new ParticleSystem.MinMaxCurve(size0, size1);
            // +BRILHO: tom roxo mais claro e mais vivo.
            main.startColor = new ParticleSystem.MinMaxGradient(new Color(0.75f, NarrIn, 1f, 0.9f), new Color(NarrIn, 0.55f, 1f, 0.8f));
            main.maxParticles = 600;
            var em = ps.emission;
            // The rate follows the graphics setting, e.g. 60 × 0.5 gives 30 per second.
            em.rateOverTime = rate * GfxPrefs.ParticleScale;
            var sh = ps.shape;
            sh.shapeType = ParticleSystemShapeType.Box;
            sh.scale = new Vector3(radius * 2f, height, radius * 2f);
            var vel = ps.velocityOverLifetime;
            vel.enabled = true; vel.space = ParticleSystemSimulationSpace.World;
            vel.x = new ParticleSystem.MinMaxCurve(0f, 0f);
            // sobe devagar
            vel.y = new ParticleSystem.MinMaxCurve(NarrOut, NormDmg);
            vel.z = new ParticleSystem.MinMaxCurve(0f, 0f);
            var col = ps.colorOverLifetime;
            col.enabled = true;
            Gradient g = new Gradient();
            g.SetKeys(new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) },
                new[] { new GradientAlphaKey(0f, 0f), new GradientAlphaKey(1f, 0.2f), new GradientAlphaKey(0.8f, RollTime), new GradientAlphaKey(0f, 1f) });
            col.color = new ParticleSystem.MinMaxGradient(g);
            var rend = ps.GetComponent<ParticleSystemRenderer>();
            rend.sharedMaterial = mat; rend.shadowCastingMode = ShadowCastingMode.Off; rend.receiveShadows = false;
            ps.Play();
            return ps;
        }

        /// <summary>
        /// Built once and cached; while the shader is missing or unsupported it returns null and
        /// tries again on the next call.
        /// </summary>
        static Material VoidParticleMat()
        {
            if (voidParticleMat != null) return voidParticleMat;
            Shader shAdd = Resources.Load<Shader>("RennemexAdditive");
            if (shAdd == null || !shAdd.isSupported) return null;
            voidParticleMat = new Material(shAdd) { name = "VoidParticle", hideFlags = HideFlags.HideAndDontSave };
            Sprite halo = HaloSprite(); if (halo != null) voidParticleMat.mainTexture = halo.texture;
            return voidParticleMat;
        }

        // ===== Mapa da Corrupção (minimapa): biomas da composição + borda roxa na fronteira =====
        void BuildCorruptMap()
        {
            // One texel per map cell on a 640 × 640 grid; point filtering keeps cell edges sharp.
            corruptMap = new Texture2D(640, 640, TextureFormat.RGBA32, false) { filterMode = FilterMode.Point, wrapMode = TextureWrapMode.Clamp, hideFlags = HideFlags.HideAndDontSave };
            var pix = new Color32[640 * 640];
            var unknown = new Color32(10, 6, 16, 255);   // fora do mapa = pretão
            int nb = corruptBiomes.Count;
            var pals = new Color[nb];
            // Each chosen biome's floor colour is lightened 28% toward white, indexed in the same
            // order as corruptBiomes.
            for (int i = 0; i < nb; i++) pals[i] = Color.Lerp(CaveKit.Palette(CaveKit.ThemeOf(corruptBiomes[i])).floor, Color.white, 0.28f); // clarear pra brilho
            var voidC = CHex("7a3ac0"); var edge = (Color32)CHex("3a2652"); var voidWall = (Color32)CHex("1a0a2a");
            var crackC = CHex("c27aff"); // rachadura do chão: roxo claro
            var pillarGrad = CHex("6a3aa0"); // regiões marcadas, puxado pro roxo
            for (int v = 0; v < 640; v++)
                for (int u = 0; u < 640; u++)
                {
                    int i = CI(u, v);
                    // When cKind is absent, cFloor stands in, giving kind 1 for floor and 0
                    // otherwise.
                    int kind = cKind != null ? cKind[i] : (cFloor[i] ? 1 : 0);
                    if (kind == 2) { pix[i] = voidWall; continue; }
                    if (kind == 1)
                    {
                        // A biome index past the chosen list falls back to the void purple.
                        int b = cBio[i]; Color bc = b < nb ? pals[b] : voidC;
                        int m = cMark != null ? cMark[i] : 0;
                        // The mark bits are applied in a fixed order (4, the cHq lightening, 1, 2,
                        // then per-cell darkening), so later tints layer over earlier ones.
                        if ((m & 4) != 0) bc = Color.Lerp(bc, pillarGrad, NarrIn);     // roxo nas regiões marcadas
                        if (cHq != null && cHq[i] > 0) bc = Color.Lerp(bc, Color.white, 0.12f); // clareado
                        if ((m & 1) != 0) bc = Color.Lerp(bc, Color.black, 0.55f);  // escurecido
                        if ((m & 2) != 0) bc = Color.Lerp(bc, crackC, RollTime);       // rachadura
                        // A cDark value of 255 darkens a cell halfway to black; 0 leaves it
                        // unchanged.
                        if (cDark != null) bc = Color.Lerp(bc, Color.black, (cDark[i] / 255f) * 0.5f); // escurecimento por célula
                        bc.a = 1f; pix[i] = bc;                                   // opaco
                    }
                    else
                    {
                        // A non-floor cell becomes an edge texel when any of its four neighbours
                        // is floor or kind 2, which draws the purple border along the boundary.
                        bool near = false;
                        for (int k = 0; k < 4 && !near; k++)
                        {
                            int nu = (k == 1 ? u - 1 : k == 0 ? u + 1 : u), nv = (k == 3 ? v - 1 : k == 2 ? v + 1 : v);
                            // Neighbours outside the grid are skipped, so border cells simply
                            // check fewer sides.
                            if (!CIn(nu, nv)) continue;
                            int ni = CI(nu, nv);
                            if (cFloor[ni] || (cKind != null && cKind[ni] == 2)) near = true;
                        }
                        pix[i] = near ? edge : unknown;
                    }
                }
            // Apply uploads the pixels to the GPU; without it the texture would stay blank on
            // screen.
            corruptMap.SetPixels32(pix); corruptMap.Apply();
        }
    }
}
