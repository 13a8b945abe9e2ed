/*
 * Animates small sea-surface animals around the player and builds the geometry of a serpent that
 * circles the sky. UpdateSurfaceLife runs each frame. Every 1.5 s it culls and spawns
 * SurfaceCritter entries in the shared surf list under surfRoot, then poses each entry by kind: 0
 * circles, 1 is a leaping school of six fish, 2 is a leaping and rolling ray, and anything else
 * floats. SpawnSurface builds each animal from cubes, and LeapDir keeps leaps over deep water. The
 * serpent half caches its materials and lays out a 96-ring tube mesh with fixed colors, UVs and
 * triangles. It then attaches separately built head and arm meshes, while SerpPath and SerpRadius
 * supply an orbit point and a body thickness along the length.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        void UpdateSurfaceLife(float t)
        {
            // Nothing runs until the player, gen and seaRoot all exist, so surfRoot is never
            // created under a missing parent.
            if (player == null || gen == null || seaRoot == null) return;
            // The root is created lazily, so after ClearSurfaceLife drops the reference the next
            // call makes a fresh one.
            if (surfRoot == null) surfRoot = VoxelFactory.Pivot(seaRoot, Vector3.zero, "VidaSuperficie");
            Vector3 pc = player.transform.position; float dtS = Time.deltaTime;
            // Night factor used for jellyfish rules; it counts as full day (0) when Background.I
            // is absent.
            float nightS = Background.I != null ? Background.I.Night : 0f;
            // limpeza: o que sumiu, o que ficou longe demais e a água viva fora da noite
            surfScan -= dtS;
            if (surfScan <= 0f)
            {
                // Culling and spawning run once per 1.5 s instead of every frame; the animation
                // loop below still runs every frame.
                surfScan = 1.5f;
                // Walks backwards so RemoveAt(i) does not shift entries that are still unvisited.
                for (int i = surf.Count - 1; i >= 0; i--)
                {
                    SurfaceCritter c = surf[i];
                    // An entry goes when its transform was destroyed, when Combat.Flat of its
                    // offset from the player exceeds 100, or when it is a jellyfish and night
                    // drops below 0.3. Jellyfish spawn only above 0.45, so between those values
                    // existing ones stay and no new ones appear.
                    bool gone = c.t == null || Combat.Flat(c.center - pc).magnitude > 100f || (c.kind == 3 && nightS < 0.3f);
                    if (gone) { if (c.t != null) Object.Destroy(c.t.gameObject); surf.RemoveAt(i); }
                }
                if (NearSea(pc) && !diving)
                {
                    // Counts per kind, so the caps below hold across scans; any kind other than 0,
                    // 1 or 2 counts as a jellyfish.
                    int nT = 0, nFc = 0, nAr = 0, nGl = 0;
                    foreach (SurfaceCritter c in surf)
                        if (c.kind == 0) nT++; else if (c.kind == 1) nFc++; else if (c.kind == 2) nAr++; else nGl++;
                    // Up to four spawn attempts per scan, each at a random point 16–60 units from
                    // the player at height 1. The checks run in order: turtle 25% (cap 2), fish
                    // school 35% (cap 2), ray 18% (cap 1). A jellyfish comes only when all earlier
                    // branches fail, at night, while fewer than 10 exist.
                    for (int tries = 0; tries < 4; tries++)
                    {
                        float ang = Random.value * Mathf.PI * 2f;
                        float dist = Random.Range(16f, 60f);
                        Vector3 wp = new Vector3(pc.x + Mathf.Cos(ang) * dist, 1f, pc.z + Mathf.Sin(ang) * dist);
                        // Points that gen.IsDeep rejects are simply wasted tries; nothing is
                        // retried.
                        if (gen.IsDeep(wp.x, wp.z))
                        {
                            if (nT < 2 && Random.value < 0.25f) { SpawnSurface(wp, 0); nT++; }
                            else if (nFc < 2 && Random.value < 0.35f) { SpawnSurface(wp, 1); nFc++; }
                            else if (nAr < 1 && Random.value < 0.18f) { SpawnSurface(wp, 2); nAr++; }
                            // água viva: só de noite
                            else if (nightS > 0.45f && nGl < 10) { SpawnSurface(wp, 3); nGl++; }
                        }
                    }
                }
            }
            // Per-frame posing; entries whose transform was destroyed are skipped until the next
            // scan removes them.
            foreach (SurfaceCritter c in surf)
            {
                if (c.t == null) continue;
                switch (c.kind)
                {
                    case 0: // tartaruga: passeio lento em círculo
                        // speed is signed, so the sign chosen in SpawnSurface sets which way the
                        // turtle circles; phase is an angle in radians around center.
                        c.phase += c.speed * dtS;
                        Vector3 off = new Vector3(Mathf.Cos(c.phase), 0f, Mathf.Sin(c.phase));
                        // tv is the derivative of off with respect to phase, the tangent of the
                        // circle.
                        Vector3 tv = new Vector3(-Mathf.Sin(c.phase), 0f, Mathf.Cos(c.phase));
                        Vector3 tp = c.center + off * c.radius;
                        // afunda e volta à tona — respira
                        tp.y = 1f + SeaH(tp.x, tp.z, t) - 0.25f + Mathf.Max(0f, Mathf.Sin(t * 0.3f + c.seed)) * 0.15f;
                        c.t.position = tp;
                        // Adds a small pitch wobble of up to 3° and roll of up to 5° on top of
                        // facing along the tangent.
                        c.t.rotation = Quaternion.LookRotation(tv) * Quaternion.Euler(Mathf.Sin(t * 1.1f + c.seed) * 3f, 0f, Mathf.Sin(t * 0.9f + c.seed) * 5f);
                        c.timer -= dtS;
                        // A ripple every 2.5–5 s.
                        if (c.timer <= 0f) { c.timer = Random.Range(2.5f, 5f); WaterRipple(tp, 0.18f); }
                        break;
                    case 1: // peixes voadores: o cardume salta junto sobre a água
                        c.timer -= dtS;
                        // A leap starts only from the water: the heading is turned by up to 40°
                        // either way, with forward as the fallback when dir is nearly zero.
                        if (c.timer <= 0f && !c.airborne)
                        {
                            c.dir = Quaternion.Euler(0f, Random.Range(-40f, 40f), 0f) * (c.dir.sqrMagnitude > 0.1f ? c.dir : Vector3.forward);
                            // The path is checked over 15 units for a 14-unit leap; when no deep
                            // heading exists, the school waits 1.5 s and this frame ends.
                            if (!LeapDir(c.center, ref c.dir, 15f)) { c.timer = 1.5f; break; }
                            c.airborne = true; c.phase = 0f; WaterSplash(c.center, 0.3f, false);
                        }
                        if (!c.airborne) break;
                        // phase grows by 1 every 1.3 s. Each fish i lags by i*0.05, so the last of
                        // six (i = 5) finishes when phase reaches 1.25, before the 1.3 end check.
                        c.phase += dtS / 1.3f;
                        for (int i = 0; i < c.t.childCount; i++)
                        {
                            Transform f = c.t.GetChild(i);
                            float fp = Mathf.Clamp01(c.phase - i * 0.05f);
                            // Lays the children out in a 3-wide grid: i%3-1 gives the columns -1,
                            // 0 and 1 at 0.8 apart, and i/3 gives rows 0.7 apart behind the
                            // leader. With six fish that is two rows.
                            Vector3 lateral = Vector3.Cross(Vector3.up, c.dir) * (i % 3 - 1) * 0.8f + c.dir * (-(i / 3) * 0.7f);
                            Vector3 pos = c.center + lateral + c.dir * (fp * 14f);
                            // The arc starts and ends at height 1 and peaks at 3.2 when fp = 0.5.
                            pos.y = 1f + Mathf.Sin(fp * Mathf.PI) * 2.2f;
                            f.position = pos;
                            // Derivative of the arc with respect to fp: 14 forward, plus 2.2π ≈ 7
                            // times cos upward, so each fish points along its path, nose up going
                            // out and nose down coming in.
                            Vector3 tangent = c.dir * 14f + Vector3.up * Mathf.Cos(fp * Mathf.PI) * 7f;
                            f.rotation = Quaternion.LookRotation(tangent);
                            f.localScale = new Vector3(1f + Mathf.Abs(Mathf.Sin(t * 30f + i)) * 0.6f, 1f, 1f); // bate as nadadeiras
                            // Fish are visible only strictly inside their own arc, so laggards
                            // stay hidden until their turn.
                            f.gameObject.SetActive(fp > 0f && fp < 1f);
                        }
                        if (c.phase >= 1.3f)
                        {
                            // The school lands 14 units ahead, which becomes the next take-off
                            // point, and waits 2–5 s.
                            c.airborne = false; c.center = c.center + c.dir * 14f; c.timer = Random.Range(2f, 5f);
                            WaterSplash(c.center, 0.3f, false);
                            for (int i = 0; i < c.t.childCount; i++) c.t.GetChild(i).gameObject.SetActive(false);
                        }
                        break;
                    case 2: // arraia: salta, gira no ar e mergulha
                        c.timer -= dtS;
                        if (c.timer <= 0f && !c.airborne)
                        {
                            // The path is checked over 7 units for a 6-unit leap; when it fails,
                            // the ray retries in 2 s.
                            if (!LeapDir(c.center, ref c.dir, 7f)) { c.timer = 2f; break; }
                            // The ray is shown only while airborne; SpawnSurface created it
                            // hidden.
                            c.airborne = true; c.phase = 0f; c.t.gameObject.SetActive(true); WaterSplash(c.center, 0.6f, false);
                        }
                        if (!c.airborne) break;
                        // The leap lasts 1.6 s, with jp running from 0 to 1.
                        c.phase += dtS / 1.6f;
                        float jp = Mathf.Clamp01(c.phase);
                        Vector3 jpos = c.center + c.dir * (jp * 6f);
                        // Peak height 4.8 at mid-leap.
                        jpos.y = 1f + Mathf.Sin(jp * Mathf.PI) * 3.8f;
                        c.t.position = jpos;
                        // Pitch runs from -35° at take-off to +35° at landing while the roll
                        // sweeps 300° over the leap.
                        c.t.rotation = Quaternion.LookRotation(c.dir) * Quaternion.Euler(-Mathf.Cos(jp * Mathf.PI) * 35f, 0f, jp * 300f); // rolo no ar
                        if (c.phase >= 1f)
                        {
                            // Next leap in 6–11 s, from the landing point, with the heading turned
                            // up to 90° either way.
                            c.airborne = false; c.center = c.center + c.dir * 6f; c.timer = Random.Range(6f, 11f);
                            c.dir = Quaternion.Euler(0f, Random.Range(-90f, 90f), 0f) * c.dir;
                            WaterSplash(c.center, 1f, true); c.t.gameObject.SetActive(false);
                        }
                        break;
                    default: // água viva brilhante: bóia lenta, pulsando
                        // Drifts within 2 units of its spawn point on two slow sines of different
                        // speed, so the path does not repeat as a plain circle.
                        Vector3 gp = c.center + new Vector3(Mathf.Sin(t * 0.15f + c.seed) * 2f, 0f, Mathf.Cos(t * 0.12f + c.seed) * 2f);
                        // Hangs 0.45 below the swell and bobs by 0.1.
                        gp.y = 1f + SeaH(gp.x, gp.z, t) - 0.45f + Mathf.Sin(t * 0.8f + c.seed) * 0.1f;
                        c.t.position = gp;
                        float pu = 1f + Mathf.Sin(t * 2f + c.seed) * 0.15f;
                        // Width and depth swing between 0.85 and 1.15 while height takes 2 - pu.
                        // For example, pu = 1.15 gives a height of 0.85, so the bell flattens as
                        // it widens.
                        c.t.localScale = new Vector3(pu, 2f - pu, pu);
                        break;
                }
            }
        }

        /// <summary>Direção (a partir de c) que segue por água funda nos arredores — tentando
        /// girar 45° de cada vez; true se achou, senão a direção não é mexida: a bicharada
        /// da superfície nunca salta pra terra seca.</summary>
        bool LeapDir(Vector3 c, ref Vector3 dir, float dist)
        {
            // Without gen, any direction is accepted and dir is left as it was.
            if (gen == null) return true;
            // Only a heading with some length is rotated; a near-zero dir falls back to forward,
            // and any accepted result has unit length.
            Vector3 baseDir = dir.sqrMagnitude > 0.01f ? dir.normalized : Vector3.forward;
            // Tries the current heading first, then turns 45° further each time, one way around,
            // until all 8 are tested.
            for (int a = 0; a < 8; a++)
            {
                Vector3 d = Quaternion.Euler(0f, a * 45f, 0f) * baseDir;
                bool ok = true;
                // Samples 5 points from c out to dist, at 0, ¼, ½, ¾ and 1 of it. Each sample also
                // needs deep water 2.5 units to each side, so one heading costs up to 25 IsDeep
                // checks.
                for (int s = 0; s <= 4 && ok; s++)
                {
                    Vector3 wp = c + d * (dist * s / 4f);
                    if (!gen.IsDeep(wp.x, wp.z) || !gen.IsDeep(wp.x + 2.5f, wp.z)
                        || !gen.IsDeep(wp.x - 2.5f, wp.z) || !gen.IsDeep(wp.x, wp.z + 2.5f) || !gen.IsDeep(wp.x, wp.z - 2.5f))
                        ok = false;
                }
                if (ok) { dir = d; return true; }
            }
            return false;
        }

        void SpawnSurface(Vector3 p, int kind)
        {
            // The critter's pivot sits at the spawn point under surfRoot and is named after its
            // kind.
            Transform critter = VoxelFactory.Pivot(surfRoot, p, kind == 0 ? "Tartaruga" : (kind == 1 ? "PeixesVoadores" : (kind == 2 ? "ArraiaSaltadora" : "AguaVivaBrilho")));
            // seed (0–20) shifts every sine phase so animals of one kind do not move in step;
            // timer 1–4 s staggers first actions.
            SurfaceCritter c = new SurfaceCritter { t = critter, center = p, kind = kind,
                seed = Random.value * 20f, timer = Random.Range(1f, 4f) };
            float ia = Random.value * Mathf.PI * 2f;
            // A random horizontal unit heading; only fish and rays use dir.
            c.dir = new Vector3(Mathf.Cos(ia), 0f, Mathf.Sin(ia));
            if (kind == 0)
            {
                Color shell = VoxelFactory.Hex("5a7a3a"), legs = VoxelFactory.Hex("8ab07a");
                // carapaça, cabeça e nadadeiras
                VoxelFactory.Cube(critter, Vector3.zero, new Vector3(0.9f, 0.32f, 1.1f), shell, false, false, false, "v");
                VoxelFactory.Cube(critter, new Vector3(0f, 0.16f, 0f), new Vector3(0.65f, 0.14f, 0.75f), VoxelFactory.Hex("7a9a4a"), false, false, false, "v");
                VoxelFactory.Cube(critter, new Vector3(0f, 0.05f, 0.68f), new Vector3(0.3f, 0.26f, 0.34f), legs, false, false, false, "v");
                foreach (float side in new float[] { -1f, 1f })
                {
                    VoxelFactory.Cube(critter, new Vector3(side * 0.6f, -0.05f, 0.3f), new Vector3(0.5f, 0.06f, 0.22f), legs, false, false, false, "v");
                    VoxelFactory.Cube(critter, new Vector3(side * 0.4f, -0.05f, -0.45f), new Vector3(0.3f, 0.06f, 0.2f), legs, false, false, false, "v");
                }
                // The turtle circles around its spawn point rather than sitting on it. For
                // example, at 0.08 rad/s one lap takes about 78 s.
                c.radius = Random.Range(5f, 10f);
                c.speed = Random.Range(0.06f, 0.11f) * (Random.value < 0.5f ? 1f : -1f);
            }
            else if (kind == 1)
            {
                // The count matters: the leap code spaces fish by childCount into a 3-wide grid,
                // and six children give two full rows.
                for (int i = 0; i < 6; i++) // cardume voador: escondido até saltar
                {
                    Transform f = VoxelFactory.Pivot(critter, p, "Peixe");
                    VoxelFactory.Cube(f, Vector3.zero, new Vector3(0.14f, 0.14f, 0.45f), VoxelFactory.Hex("5a8ad0"), false, false, false, "v");
                    VoxelFactory.Cube(f, new Vector3(0f, -0.03f, 0f), new Vector3(0.13f, 0.06f, 0.42f), VoxelFactory.Hex("e8f0f8"), false, false, false, "v");
                    VoxelFactory.Cube(f, new Vector3(0f, 0.02f, 0.05f), new Vector3(0.8f, 0.02f, 0.2f), VoxelFactory.Hex("a8d0ff"), false, false, false, "v");
                    // Fish start hidden; UpdateSurfaceLife shows them only during a leap.
                    f.gameObject.SetActive(false);
                }
            }
            else if (kind == 2)
            {
                Color ray = VoxelFactory.Hex("2a3448"), underC = VoxelFactory.Hex("f0f4f8");
                VoxelFactory.Cube(critter, Vector3.zero, new Vector3(1f, 0.18f, 1.2f), ray, false, false, false, "v");
                foreach (float side in new float[] { -1f, 1f })
                {
                    VoxelFactory.Cube(critter, new Vector3(side * 1f, 0f, -0.1f), new Vector3(1.1f, 0.1f, 0.9f), ray, false, false, false, "v");
                    VoxelFactory.Cube(critter, new Vector3(side * 1.75f, 0f, -0.25f), new Vector3(0.5f, 0.07f, 0.45f), ray, false, false, false, "v");
                    VoxelFactory.Cube(critter, new Vector3(side * 0.3f, 0f, 0.75f), new Vector3(0.12f, 0.08f, 0.35f), ray, false, false, false, "v");
                }
                VoxelFactory.Cube(critter, new Vector3(0f, -0.09f, 0f), new Vector3(0.9f, 0.03f, 1.1f), underC, false, false, false, "v");
                VoxelFactory.Cube(critter, new Vector3(0f, 0f, -1.4f), new Vector3(0.06f, 0.06f, 1.6f), ray, false, false, false, "v"); // cauda
                critter.gameObject.SetActive(false);                              // só aparece quando salta
                // Overrides the shared 1–4 s first delay for rays.
                c.timer = Random.Range(2f, 6f);
            }
            else
            { // água viva: cor sorteada entre azul/roxo/rosa/verde
                // One of four colors, picked per jellyfish.
                string[] gm = { "63e6ff", "b46bff", "ff9cd8", "8affc0" };
                Color g = VoxelFactory.Hex(gm[Random.Range(0, gm.Length)]);
                // Only the jellyfish cubes pass true as the fifth argument to VoxelFactory.Cube.
                VoxelFactory.Cube(critter, Vector3.zero, new Vector3(0.6f, 0.3f, 0.6f), g, true, false, false, "v");
                VoxelFactory.Cube(critter, new Vector3(0f, 0.14f, 0f), new Vector3(0.36f, 0.12f, 0.36f), Color.Lerp(g, Color.white, 0.5f), true, false, false, "v");
                // Four tentacles spaced 90° apart, 0.18 from the axis, hanging below the bell.
                for (int i = 0; i < 4; i++)
                {
                    float a = i / 4f * Mathf.PI * 2f;
                    VoxelFactory.Cube(critter, new Vector3(Mathf.Cos(a) * 0.18f, -0.4f, Mathf.Sin(a) * 0.18f), new Vector3(0.04f, 0.6f, 0.04f), g, true, false, false, "v");
                }
            }
            surf.Add(c);
        }
        /// <summary>
        /// Empties the list and forgets the root; the next UpdateSurfaceLife creates a new root
        /// under seaRoot.
        /// </summary>
        void ClearSurfaceLife() { surf.Clear(); surfRoot = null; }

        // ---- A SERPENTE DO CÉU --------------------------------------------
        // Geometria = espinha + seções cilíndricas encaixadas: cada seção é um anel
        // de vértices ao longo da espinha. O brilho fica com a crina e as luzes.

        /// <summary>Ponto da órbita da serpente no céu: raio em torno de 330 e altura
        /// ondulando em torno de 70.</summary>
        Vector3 SerpPath(float a)
        {
            // a is an angle in radians; the radius stays between 312 and 348.
            float R = 330f + Mathf.Sin(a * 4f + 1.3f) * 18f;
            // Height stays between 44 and 96, as 70 ± 16 ± 10.
            float y = 70f + Mathf.Sin(a * 6f) * 16f + Mathf.Sin(a * 2.3f) * 10f;
            return new Vector3(Mathf.Cos(a) * R, y, Mathf.Sin(a) * R);
        }
        /// <summary>Grossura do corpo ao longo do comprimento: o pescoço cresce de 2.5
        /// a 3.5, depois o corpo afina até a cauda.</summary>
        static float SerpRadius(float k)
        {
            // k is the position along the body from 0 (head) to 1 (tail); the neck eases from 2.5
            // up to 3.5 over the first 7%.
            float neck = Mathf.SmoothStep(2.5f, 3.5f, Mathf.Clamp01(k / 0.07f));
            // The radius tapers with k^1.35 to 0.42 at the tail, with a 6% swell centred on k =
            // 0.18. Just past the neck, at k = 0.07, this gives about 3.45.
            float rad = 3.5f * (1f - Mathf.Pow(k, 1.35f) * 0.88f) * (1f + 0.06f * Mathf.Exp(-Mathf.Pow((k - 0.18f) / 0.08f, 2f)));
            return k < 0.07f ? neck : rad;
        }

        Material SerpMat(int key, float shade, float scales)
        {
            Material m;
            // Cached per key, so the first call for a key fixes shade and scales, and later calls
            // with that key return the same material whatever they pass.
            if (skyMats.TryGetValue(key, out m)) return m;
            Shader sh = Resources.Load<Shader>("RennemexSkySerpent");
            // Falls back to Unlit/Color when the custom shader is missing or unsupported; that
            // shader does not use the properties set below. HideAndDontSave keeps the material out
            // of the hierarchy and out of saved scenes.
            m = new Material(sh != null && sh.isSupported ? sh : Shader.Find("Unlit/Color")) { hideFlags = HideFlags.HideAndDontSave };
            m.SetColor("_Rim", new Color(1f, 0.9f, 0.62f));
            m.SetVector("_LightDir", new Vector4(0.5f, 0.6f, -0.4f, 0f));
            m.SetFloat("_Shade", shade);
            m.SetFloat("_Scales", scales);
            skyMats[key] = m;
            return m;
        }

        /// <summary>
        /// Two static additive materials are cached: one plain for lines, and one for dots that
        /// carries a generated sprite texture.
        /// </summary>
        static Material SerpAdd(bool dots)
        {
            if (dots && serpAddDots != null) return serpAddDots;
            if (!dots && serpAddLines != null) return serpAddLines;
            Shader sh = Resources.Load<Shader>("RennemexAdditive");
            // Queue 3050 draws after the default transparent queue of 3000.
            Material m = new Material(sh != null && sh.isSupported ? sh : Shader.Find("Sprites/Default")) { hideFlags = HideFlags.HideAndDontSave, renderQueue = 3050 };
            if (dots)
            {
                Texture2D tex = new Texture2D(64, 64, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp, hideFlags = HideFlags.HideAndDontSave };
                for (int y = 0; y < 64; y++)
                    for (int x = 0; x < 64; x++)
                    {
                        // dx and dy map pixel centres to -1..1, so d is 0 at the middle and 1 at
                        // the edge midpoints.
                        float dx = (x + 0.5f) / 32f - 1f, dy = (y + 0.5f) / 32f - 1f;
                        float d = Mathf.Sqrt(dx * dx + dy * dy);
                        float a = Mathf.Clamp01(1f - d);                 // halo
                        // A soft quadratic halo (at most 0.7) plus a solid core wherever d < 1/3.2
                        // ≈ 0.31.
                        a = a * a * 0.7f + Mathf.Clamp01(1f - d * 3.2f); // núcleo branco no centro
                        // a cruz de brilho pelas pontas
                        a += Mathf.Clamp01(1f - Mathf.Abs(dx) * 22f) * Mathf.Clamp01(1f - Mathf.Abs(dy)) * 0.35f;
                        // Two thin bars about 1/22 of the half-size wide, fading toward the ends.
                        // At the centre, halo, core and bars add past 1, and the sum is clamped.
                        a += Mathf.Clamp01(1f - Mathf.Abs(dy) * 22f) * Mathf.Clamp01(1f - Mathf.Abs(dx)) * 0.35f;
                        // Colour is white, so only alpha carries the shape.
                        tex.SetPixel(x, y, new Color(1f, 1f, 1f, Mathf.Clamp01(a)));
                    }
                // Apply uploads the SetPixel writes; without it the texture would not show them.
                tex.Apply();
                m.mainTexture = tex;
                serpAddDots = m;
            }
            else serpAddLines = m;
            return m;
        }

        Mesh SerpPart(string name, Transform parent, Material mat, bool dynamic)
        {
            var go = new GameObject(name); go.transform.SetParent(parent, false);
            Mesh mesh = new Mesh { name = name };
            // Parts flagged dynamic are marked for frequent vertex updates.
            if (dynamic) mesh.MarkDynamic();
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            var mr = go.AddComponent<MeshRenderer>();
            mr.sharedMaterial = mat;
            // No shadows are cast or received.
            mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            mr.receiveShadows = false;
            return mesh;
        }

        void BuildSerpent()
        {
            // Clears serpentSegs and gives the serpent a new root under skyDecor each time this
            // runs.
            serpentSegs.Clear();
            serpentRoot = new GameObject("SerpenteCelestial").transform;
            serpentRoot.SetParent(skyDecor, false);
            // 96 anéis de 15 vértices ao longo da espinha
            int rings = 96, segs = 14;
            // 15 vertices per ring because the first and last share an angle but carry different v
            // (0 and 1), giving the texture a seam; 96 × 15 = 1440 vertices.
            int n = rings * (segs + 1);
            serpV = new Vector3[n]; serpN = new Vector3[n];
            serpP = new Vector3[rings]; serpT = new Vector3[rings];
            serpSide = new Vector3[rings]; serpUp = new Vector3[rings]; serpRad = new float[rings];
            serpBody = SerpPart("Corpo", serpentRoot, SerpMat(-9001, 0.5f, 1f), true);
            // a cor é fixa — a iluminação do vértice vem inteira do shader
            Color[] cols = new Color[n];
            Vector2[] uvs = new Vector2[n];
            for (int s = 0; s < rings; s++)
            {
                // k runs from 0 at the first ring to 1 at the last.
                float k = s / (rings - 1f);
                for (int r = 0; r <= segs; r++)
                {
                    // a is the sine of the angle around the ring.
                    float a = Mathf.Sin(r / (float)segs * Mathf.PI * 2f);
                    // ventre creme, lateral de pérola, dorso dourado — e um anel
                    // dourado mais escuro a cada 7
                    Color c = a < -0.35f ? Color.Lerp(SPearl, SCream, Mathf.InverseLerp(-0.35f, -0.8f, a)) : SPearl;
                    // Blends toward SGold as a rises from 0.55, reaching full at 0.92.
                    if (a > 0.55f) c = Color.Lerp(c, SGold, Mathf.InverseLerp(0.55f, 0.92f, a));
                    // Rings 7, 14 … 91 darken toward SGoldDeep; ring 0 is excluded by s > 4.
                    if (s % 7 == 0 && s > 4) c = Color.Lerp(c, SGoldDeep, 0.28f);
                    // Gold creeps in over the last 14% of the length. For example, ring 90 has k ≈
                    // 0.947, a blend of about 0.62 × 0.6 ≈ 0.37.
                    c = Color.Lerp(c, SGold, Mathf.Clamp01((k - 0.86f) / 0.14f) * 0.6f); // a ponta dourada do rabo
                    c.a = 1f;
                    cols[s * (segs + 1) + r] = c;
                    // u grows 1.15 per ring along the body and v goes once around the ring.
                    uvs[s * (segs + 1) + r] = new Vector2(s * 1.15f, r / (float)segs);
                }
            }
            var tris = new List<int>();
            for (int s = 0; s < rings - 1; s++)
                for (int r = 0; r < segs; r++)
                {
                    // a and b are neighbours on ring s, and g and d2 are the matching vertices on
                    // ring s+1. Each quad becomes two triangles: 95 × 14 × 2 = 2660 in all.
                    int a = s * (segs + 1) + r, b = a + 1, g = a + segs + 1, d2 = g + 1;
                    tris.Add(a); tris.Add(g); tris.Add(b);
                    tris.Add(b); tris.Add(g); tris.Add(d2);
                }
            // Vertices must be assigned before SetTriangles, which rejects indices past the vertex
            // count.
            serpBody.vertices = serpV; serpBody.colors = cols; serpBody.uv = uvs;
            serpBody.SetTriangles(tris, 0);
            // A fixed 2000-unit box covers the whole orbit (radius at most 348, height at most
            // 96), so culling does not depend on recalculating bounds.
            serpBody.bounds = new Bounds(Vector3.zero, Vector3.one * 2000f);
            // a crina e as luzes: malhas aditivas próprias, por fora da pele
            serpLines = SerpPart("Crina", serpentRoot, SerpAdd(false), true);
            serpDots = SerpPart("Luzes", serpentRoot, SerpAdd(true), true);
            serpLines.bounds = serpDots.bounds = new Bounds(Vector3.zero, Vector3.one * 2000f);
            BuildSerpentHead();
            // 2 pares de braços, presos ao longo do corpo
            serpArms.Clear(); serpArmAt.Clear();
            // The values 12 and 40 are stored in serpArmAt in step with serpArms, so the two lists
            // pair by index; each value gets a left and a right arm.
            foreach (int sd in new[] { 12, 40 })
            {
                foreach (float sgn in new[] { -1f, 1f })
                {
                    Transform arm = new GameObject("Braco").transform;
                    arm.SetParent(serpentRoot, false);
                    SerpMeshBuilder bld = new SerpMeshBuilder();
                    // braço de pérola, da lateral do corpo até o pulso
                    Vector3[] aS = { new Vector3(sgn * 2.6f, -0.6f, 0f), new Vector3(sgn * 4.2f, -2.2f, 1f), new Vector3(sgn * 3.6f, -3.8f, 2.6f) };
                    bld.Tube(aS, new[] { 1.1f, 0.8f, 0.55f }, 8, SPearl, 1f);
                    // as 4 garras douradas em volta do pulso
                    for (int m = 0; m < 4; m++)
                    {
                        // Four claws at 90° steps around the wrist point, all tapering to 0.05.
                        float a2 = m / 4f * Mathf.PI * 2f;
                        Vector3 o = new Vector3(sgn * 3.6f, -3.8f, 2.6f);
                        Vector3 tip = o + new Vector3(Mathf.Cos(a2) * 1.3f, -0.9f + Mathf.Sin(a2) * 0.4f, 1.2f + Mathf.Sin(a2) * 0.6f);
                        bld.Tube(new[] { o, Vector3.Lerp(o, tip, 0.55f) + Vector3.up * 0.3f, tip }, new[] { 0.32f, 0.22f, 0.05f }, 5, SGold, 0f);
                    }
                    // Arms, head and body all use key -9001 and so share one cached material.
                    Mesh am = SerpPartMesh(arm, "BracoMalha", SerpMat(-9001, 0.5f, 1f));
                    bld.Apply(am);
                    serpArms.Add(arm);
                    serpArmAt.Add(sd);
                }
            }
        }

        /// <summary>
        /// Builds a non-dynamic part; the arguments are in a different order from SerpPart.
        /// </summary>
        Mesh SerpPartMesh(Transform parent, string name, Material mat)
        {
            return SerpPart(name, parent, mat, false);
        }

        void BuildSerpentHead()
        {
            serpHead = new GameObject("Cabeca").transform;
            serpHead.SetParent(serpentRoot, false);
            SerpMeshBuilder b = new SerpMeshBuilder();
            // crânio e focinho de pérola, mandíbula creme
            b.Blob(new Vector3(0f, 0.6f, 1.2f), new Vector3(6.6f, 5.2f, 7.6f), SPearl, 1f);
            b.Blob(new Vector3(0f, -0.2f, 6.2f), new Vector3(4.6f, 3.2f, 6.4f), SPearl, 1f);
            b.Blob(new Vector3(0f, -1.9f, 5f), new Vector3(4f, 1.5f, 5.8f), SCream, 1f);
            b.Blob(new Vector3(0f, -0.9f, 1f), new Vector3(5.4f, 3.6f, 5f), SCream, 1f);
            // sobrancelha dourada, narina e olho amarelo-mel
            foreach (float sg in new[] { -1f, 1f })
            {
                b.Blob(new Vector3(sg * 1.9f, 2f, 3.4f), new Vector3(2f, 1f, 3.4f), SGold, 0f);
                b.Blob(new Vector3(sg * 1f, 0.9f, 8.9f), new Vector3(0.9f, 0.6f, 1f), SGoldDeep, 0f);
                b.Blob(new Vector3(sg * 2.55f, 1.15f, 3.9f), new Vector3(1f, 0.85f, 1.3f), new Color(1f, 0.97f, 0.75f), 0f);
            }
            // chifres dourados ramificados e a barbela dourada sob o queixo
            foreach (float sg in new[] { -1f, 1f })
            {
                Vector3 r0 = new Vector3(sg * 1.6f, 2.7f, 0.4f);
                // Each horn sweeps backward (negative z) and upward over four points, thinning to
                // 0.08.
                Vector3[] pa = { r0, r0 + new Vector3(sg * 0.9f, 2.2f, -2.4f), r0 + new Vector3(sg * 1.6f, 3.6f, -5.6f), r0 + new Vector3(sg * 1.8f, 4f, -9.4f) };
                b.Tube(pa, new[] { 0.75f, 0.6f, 0.4f, 0.08f }, 7, SGold, 0f);
                // Branch tines grow from the horn's second and third points.
                b.Tube(new[] { pa[1], pa[1] + new Vector3(sg * 1.8f, 1.8f, 0.2f), pa[1] + new Vector3(sg * 2.4f, 3.2f, 0.9f) }, new[] { 0.4f, 0.25f, 0.05f }, 6, SGold, 0f);
                b.Tube(new[] { pa[2], pa[2] + new Vector3(sg * 0.4f, 2f, 0.6f), pa[2] + new Vector3(sg * 0.6f, 3.1f, 1.4f) }, new[] { 0.32f, 0.2f, 0.04f }, 6, SGold, 0f);
                // The chin barbels hang down and back from under the jaw.
                b.Tube(new[] { new Vector3(sg * 1.4f, -2.4f, 5.4f), new Vector3(sg * 1.8f, -3.8f, 4.6f), new Vector3(sg * 2f, -5f, 3.4f) }, new[] { 0.35f, 0.22f, 0.04f }, 5, SGold, 0f);
            }
            // crista dourada na nuca
            for (int h = 0; h < 4; h++)
            {
                // Four crest spikes step back 1.6 and down 0.2 each, and each is 0.2 shorter than
                // the one before.
                Vector3 cr = new Vector3(0f, 3.1f - h * 0.2f, -0.6f - h * 1.6f);
                b.Tube(new[] { cr, cr + new Vector3(0f, 1.6f - h * 0.2f, -1.4f) }, new[] { 0.55f, 0.05f }, 6, SGold, 0f);
            }
            Mesh hm = SerpPartMesh(serpHead, "CabecaMalha", SerpMat(-9001, 0.5f, 1f));
            // The head is static geometry, built once into a non-dynamic mesh.
            b.Apply(hm);
        }
    }
}
