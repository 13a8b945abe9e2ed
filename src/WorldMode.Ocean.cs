/*
 * Drives night lighting and the ocean surface for the world mode. UpdateNight sets atmosphere
 * flags on the background each frame. Every 1.5 s it forces or restores pixel lighting. On a
 * slower timer it picks a few nearby night lights to keep as real lights, and it fades every
 * light, halo and pool each frame. BuildOceanLife must run first: it creates the wave grid and the
 * far-sea ring, and UpdateOcean returns early until then. UpdateOcean recentres the grid on the
 * player and, only when the grid moves, refills the per-vertex wet, shore, depth and swell arrays.
 * WaveSurface then writes heights and colours from those arrays. All of these arrays share the
 * index row*(WaveN+1)+column.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        private void UpdateNight(Vector3 pp)
        {
            UpdateComets();
            var bgN = Background.I;
            if (bgN == null) return;
            UpdatePlayerFill(bgN);
            // Rain is suppressed in the sky, at home and during both intro phases.
            bgN.noRain = inSky || inHome || introNightOn || introDawn;
            bgN.underground = inDungeon && !inOpening && !inHome && !inSurvival;
            // homeSky is set by ApplyHomeAtmos at home, to 2 during the intro night, to 4 during
            // dawn, and to -1 otherwise.
            if (inHome) ApplyHomeAtmos(bgN);
            else if (introNightOn) bgN.homeSky = 2; else if (introDawn) bgN.homeSky = 4; else bgN.homeSky = -1;
            // o brilho da cidade élfica cai com a distância até ela
            float elfDist = gen != null && gen.realm == 0 && !inSky && !inDungeon
                ? (new Vector2(pp.x, pp.z) - WorldGen.CityElfica).magnitude : 1e9f;
            // Full glow within 900 units, fading linearly to none at 1400. At a distance of 1150
            // the value is 1 - 250/500 = 0.5. The 1e9 fallback (gen null, another realm, sky or
            // dungeon) always yields 0.
            bgN.elfNight = 1f - Mathf.Clamp01((elfDist - 900f) / 500f);
            UpdateRainSplash(pp, bgN);
            // Pauses only single-player sessions that have never gone online while a menu is open.
            bgN.paused = menuOpen && !WorldNet.Online && !WorldNet.PlayedOnline;
            float dim = bgN.Night;
            // Underground uses a fixed 0.55. In the sky the background's night value is scaled by
            // RollTime, and elsewhere it is used as is.
            Fx.NightDim = inDungeon && !inOpening && !inHome && !inSurvival ? 0.55f : inSky ? dim * RollTime : dim;
            lightSweep -= Time.deltaTime;
            if (lightSweep <= 0f)
            {
                // The light sweep runs every 1.5 s, because FindObjectsByType is too costly to
                // call every frame.
                lightSweep = 1.5f;
                // o dicionário guarda o renderMode ORIGINAL de cada luz forçada
                if (GfxPrefs.ForcePixelLights)
                {
                    // Destroyed lights compare equal to null under Unity's rules, so stale keys
                    // are pruned once the map passes 512. The keys are copied first, because
                    // removing from a dictionary while enumerating it throws.
                    if (forcedLights.Count > 512)
                        foreach (var k in new List<Light>(forcedLights.Keys))
                            if (k == null) forcedLights.Remove(k);
                    // Only lights not yet ForcePixel are recorded, so a light forced on an earlier
                    // sweep is skipped and its stored original mode is never overwritten with
                    // ForcePixel.
                    foreach (var l in FindObjectsByType<Light>(FindObjectsSortMode.None))
                        if (l.type != LightType.Directional && l.renderMode != LightRenderMode.ForcePixel)
                        {
                            forcedLights[l] = l.renderMode;
                            l.renderMode = LightRenderMode.ForcePixel;
                        }
                }
                else if (forcedLights.Count > 0)
                {
                    // When the preference is off, each surviving light gets its recorded mode
                    // back, and the map is emptied so the restore happens once.
                    foreach (var kv in forcedLights)
                        if (kv.Key != null) kv.Key.renderMode = kv.Value;
                    forcedLights.Clear();
                }
            }
            nightCheck -= Time.deltaTime;
            if (nightCheck <= 0f)
            {
                // The nearby-light selection runs on the AltarStepRise period, not every frame.
                nightCheck = AltarStepRise;
                nightNear.Clear();
                // Candidates must share the player's sky layer, the player must be outside a
                // dungeon, and the light must be within 130 units (16900 = 130²).
                foreach (var l in nightLights)
                    if (l.tr != null && l.sky == inSky && !inDungeon && (l.tr.position - pp).sqrMagnitude < 16900f)
                        nightNear.Add(l);
                // Nearest-first order makes both selection passes below prefer the closest lights.
                nightNear.Sort((a, b) =>
                {
                    float da = (a.tr.position - pp).sqrMagnitude, db = (b.tr.position - pp).sqrMagnitude;
                    return da.CompareTo(db);
                });
                // The set mirrors nightNear so the per-frame loop can test membership cheaply.
                nightNearSet.Clear();
                foreach (var l in nightNear) nightNearSet.Add(l);
                // menos luzes reais perto em aparelhos mais fracos
                int qlod = PerfTier.Level >= 2 ? 3 : PerfTier.Level == 1 ? 5 : 8;
                float cull = DistanceCull.RealLight;
                // Hysteresis: a light already lit stays selected out to cull+10, but a new light
                // must be inside cull. With cull 40, a lit light survives until 50 units.
                float keep = cull + 10f;
                nightKeep.Clear();
                int tcur = 0;
                // The first pass looks at no more than qlod+2 of the nearest entries that have a
                // Light. It keeps only those already lit and inside the keep radius, so lit lights
                // are not swapped for marginally closer ones.
                for (int i = 0; i < nightNear.Count && tcur < qlod + 2; i++)
                {
                    if (nightNear[i].light == null) continue;
                    tcur++;
                    if (nightLit.Contains(nightNear[i]))
                    {
                        var d = (nightNear[i].tr.position - pp).sqrMagnitude;
                        if (d < keep * keep) nightKeep.Add(nightNear[i]);
                    }
                }
                // The second pass fills the remaining budget with the nearest unlit-or-new lights
                // inside cull. It adds nothing if the first pass already reached qlod.
                for (int i = 0; i < nightNear.Count && nightKeep.Count < qlod; i++)
                    if (nightNear[i].light != null && !nightKeep.Contains(nightNear[i])
                        && (nightNear[i].tr.position - pp).sqrMagnitude < cull * cull)
                        nightKeep.Add(nightNear[i]);
                while (nightKeep.Count > qlod) nightKeep.RemoveAt(nightKeep.Count - 1);
                // nightLit becomes the selection, which the next check treats as "already lit" for
                // hysteresis.
                nightLit.Clear();
                foreach (var l in nightKeep) nightLit.Add(l);
            }
            var camTr = cam != null ? cam.transform : null;
            float dtF = Time.deltaTime;
            foreach (var l in nightLights)
            {
                if (l.tr == null) continue;
                // wants gates halos and pools directly. The real light additionally needs to be in
                // nightLit.
                bool wants = dim > 0.05f && l.sky == inSky && !inDungeon && nightNearSet.Contains(l);
                // Halos reach full strength at dim ≈ 0.71; at dim 0.5 the factor is 0.7.
                float months = Mathf.Clamp01(dim * 1.4f); // halos aparecem cedo no entardecer
                // The position-based seed keeps neighbouring lights out of phase.
                float seed = l.tr.position.x * 0.37f + l.tr.position.z * 0.21f;
                // With flicker the product of two sines lies in [-1, 1], so wob ranges over
                // [1-flicker, 1]; flicker 0.2 gives 0.8 to 1. Without flicker wob sways between
                // 0.88 and 1.
                float wob = l.flicker > 0f
                    ? 1f - l.flicker * (0.5f + 0.5f * Mathf.Sin(Time.time * 9.3f + seed) * Mathf.Sin(Time.time * 5.1f + seed * KPersp))
                    : 0.94f + 0.06f * Mathf.Sin(Time.time * 1.6f + seed); // postes ~acesos, ritmo suave
                if (l.light != null)
                {
                    float target = (wants && nightLit.Contains(l)) ? l.baseIntensity * months : 0f;
                    // Intensity ramps at 1.2 units per second toward the target, so a deselected
                    // light fades out instead of snapping off.
                    l.cur = Mathf.MoveTowards(l.cur, target, dtF * 1.2f);
                    // Below 0.01 the light is disabled, and enabled is only written on change.
                    bool on = l.cur > 0.01f;
                    if (l.light.enabled != on) l.light.enabled = on;
                    if (on) l.light.intensity = l.cur * wob;
                }
                if (l.halo != null)
                {
                    // Halos switch with wants at once; only the real light fades.
                    if (l.halo.gameObject.activeSelf != wants) l.halo.gameObject.SetActive(wants);
                    if (wants)
                    {
                        // a cor do halo É a cor da luz
                        Color lc = l.col;
                        l.halo.color = new Color(lc.r, lc.g, lc.b, l.haloAlpha * months * wob);
                        if (camTr != null) l.halo.transform.rotation = camTr.rotation; // todos olham pra câmera
                    }
                }
                if (l.pool != null)
                {
                    if (l.pool.gameObject.activeSelf != wants) l.pool.gameObject.SetActive(wants);
                    if (wants)
                    {
                        // curFrac is how close the real light is to full, and it is 0 for pools
                        // without a light. The pool alpha moves from poolAlpha down to a third of
                        // it as the real light comes on; at curFrac 0.5 it is 0.665·poolAlpha.
                        float curFrac = l.light != null && l.baseIntensity > 0f ? Mathf.Clamp01(l.cur / l.baseIntensity) : 0f;
                        Color pc = l.col;
                        // The alpha is also scaled by months and by a small wob-driven pulse on
                        // top of RiftClose.
                        l.pool.color = new Color(pc.r, pc.g, pc.b, months
                            * Mathf.Lerp(l.poolAlpha, l.poolAlpha * 0.33f, curFrac)
                            * (RiftClose + 0.15f * wob));
                    }
                }
            }
        }
        /// <summary>
        /// Adds n levels capped at 50 and zeroes xp, then reapplies stats, reports 2 skill points
        /// per level actually gained, saves and closes the dialog. From level 48 with n 5 the
        /// result is level 50 and "+4".
        /// </summary>
        private void DebugLevels(int n)
        {
            int before = Save.level;
            Save.level = Mathf.Min(50, Save.level + n);
            Save.xp = 0;
            ApplyStats(true);
            Toast("Nível " + Save.level, "+" + ((Save.level - before) * 2) + " pontos de habilidade  (K)", Color.magenta);
            WorldSave.Save();
            dialog = null;
        }

        private void BuildOceanLife()
        {
            // The sea-life pivot and the wave object are both parented under root.
            seaRoot = VoxelFactory.Pivot(root, Vector3.zero, "SeaLife");
            waveObj = new GameObject("Waves");
            waveObj.transform.SetParent(root, false);
            // UInt32 indices allow more than 65535 vertices in the (WaveN+1)² grid.
            waveMesh = new Mesh { name = "waves", indexFormat = UnityEngine.Rendering.IndexFormat.UInt32 };
            int vCount = (WaveN + 1) * (WaveN + 1);

            waveVerts = new Vector3[vCount];
            waveCols = new Color32[vCount];
            var idx = new int[WaveN * WaveN * 6];
            var t = 0;
            for (var rr = 0; rr < WaveN; rr++)
                for (var cc = 0; cc < WaveN; cc++)
                {
                    // Each grid cell becomes two triangles from its top-left vertex, the one below
                    // it (+WaveN+1), its right neighbour (+1) and the diagonal one (+WaveN+2).
                    var quad = rr * (WaveN + 1) + cc;
                    idx[t++] = quad; idx[t++] = quad + WaveN + 1; idx[t++] = quad + 1;
                    idx[t++] = quad + 1; idx[t++] = quad + WaveN + 1; idx[t++] = quad + WaveN + 2;
                }
            // Vertices sit 2 units apart in local space, with column or row 45 at 0. Column 0
            // lands at -90 and column 45 at 0.
            for (var rr = 0; rr <= WaveN; rr++)
                for (var cc = 0; cc <= WaveN; cc++)
                    waveVerts[rr * (WaveN + 1) + cc] = new Vector3((cc - 45f) * 2f, 0f, (rr - 45f) * 2f);
            // waveCols is still zero-filled here; WaveSurface supplies real colours and heights.
            waveMesh.vertices = waveVerts; waveMesh.triangles = idx; waveMesh.colors32 = waveCols;
            // Bounds are fixed because vertex heights change every frame and are never
            // recalculated.
            waveMesh.bounds = new Bounds(Vector3.zero, new Vector3(TreeGuideArtS, 4f, TreeGuideArtS));
            waveObj.AddComponent<MeshFilter>().sharedMesh = waveMesh;
            var wmr = waveObj.AddComponent<MeshRenderer>();
            var wsh = Shader.Find("Sprites/Default"); // unlit + cor de vértice
            // Falls back to the factory's unlit shader when Sprites/Default is not found.
            waveMat = new Material(wsh != null ? wsh : VoxelFactory.UnlitBase.shader)
            { renderQueue = CartPrice };
            wmr.sharedMaterial = waveMat;
            wmr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            wmr.receiveShadows = false;
            // The far ring reuses the same shader lookup, including a null result.
            BuildFarSea(wsh);
        }

        // MAR ABERTO AO FUNDO: anel horizontal em volta da malha de ondas
        private void BuildFarSea(Shader sh)
        {
            farSea = new GameObject("MarAberto");
            farSea.transform.SetParent(root, false);
            // Three concentric rings at radii 62, 88 and ColRegionMax. The alphas are 0 at 62 and
            // 1 from 88 outward, so the ring fades in exactly where WaveSurface fades the wave
            // grid out, from radius 62 to 88.
            var em = 88f;
            var ei = em - 26f;
            var eo = ColRegionMax;
            var radii = new[] { ei, em, eo };
            var alphas = new[] { 0f, 1f, 1f };
            var fv = new List<Vector3>(); var fc = new List<Color32>(); var fi = new List<int>();
            for (int r = 0; r < 3; r++)
                for (int c = 0; c < 64; c++)
                {
                    // Each ring has 64 evenly spaced vertices.
                    float a = c * Mathf.PI * 2f / 64f;
                    fv.Add(new Vector3(Mathf.Cos(a) * radii[r], 0f, Mathf.Sin(a) * radii[r]));
                    fc.Add(new Color32(255, 255, 255, (byte)(alphas[r] * 255)));
                }
            for (int row = 0; row < 2; row++)
                for (int c = 0; c < 64; c++)
                {
                    // The modulo closes each band back to its first vertex; a2 and b2 are the
                    // matching vertices on the next ring out.
                    int a = row * 64 + c, b = row * 64 + (c + 1) % 64, a2 = a + 64, b2 = b + 64;
                    fi.Add(a); fi.Add(a2); fi.Add(b);
                    fi.Add(b); fi.Add(a2); fi.Add(b2);
                }
            var fm = new Mesh { name = "marAberto" };
            fm.SetVertices(fv); fm.SetColors(fc); fm.SetTriangles(fi, 0);
            fm.bounds = new Bounds(Vector3.zero, new Vector3(eo * 2, 2f, eo * 2));
            farSea.AddComponent<MeshFilter>().sharedMesh = fm;
            var fmr = farSea.AddComponent<MeshRenderer>();
            // Render queue 2999 draws the ring after the opaque geometry.
            farMat = new Material(sh != null ? sh : VoxelFactory.UnlitBase.shader) { renderQueue = 2999 };
            fmr.sharedMaterial = farMat;
            fmr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off; fmr.receiveShadows = false;
            // The ring starts hidden; WaveSurface turns it on when the sea view applies.
            farSea.SetActive(false);
        }

        /// <summary>
        /// Builds two per-vertex maps from waveWet, so it must run after waveWet is filled.
        /// </summary>
        private void ComputeShore()
        {
            var n = (WaveN + 1) * (WaveN + 1);
            // Both arrays are reallocated only when the grid size changes.
            if (waveShore == null || waveShore.Length != n) { waveShore = new byte[n]; waveBeach = new bool[n]; }
            // Fully wet vertices (all 4 samples) start at the cap of 6, and every other vertex
            // starts at 0.
            for (var i = 0; i < n; i++) waveShore[i] = waveWet[i] < 4 ? (byte)0 : (byte)6;
            // Six in-place passes of min(neighbour+1) over the 4-neighbours give a grid distance
            // to the nearest not-fully-wet vertex, capped at 6. A wet vertex two steps from the
            // shore ends with 2.
            for (var it = 0; it < 6; it++)
                for (var y = 0; y < WaveN + 1; y++)
                    for (var x = 0; x < WaveN + 1; x++)
                    {
                        var i = y * (WaveN + 1) + x;
                        int v = waveShore[i];
                        if (v == 0) continue;
                        if (x > 0) v = Mathf.Min(v, waveShore[i - 1] + 1);
                        if (x < WaveN + 1 - 1) v = Mathf.Min(v, waveShore[i + 1] + 1);
                        if (y > 0) v = Mathf.Min(v, waveShore[i - (WaveN + 1)] + 1);
                        if (y < WaveN + 1 - 1) v = Mathf.Min(v, waveShore[i + (WaveN + 1)] + 1);
                        waveShore[i] = (byte)v;
                    }
            // The inner break only leaves the dx loop; the !a test stops the dz loop.
            for (int gz = 0; gz < WaveN + 1; gz++) // marca o vértice SEM água que toca água
                for (var gx = 0; gx < WaveN + 1; gx++)
                {
                    var i = gz * (WaveN + 1) + gx; var a = false;
                    if (waveWet[i] == 0) for (var dz = -1; dz <= 1 && !a; dz++) for (var dx = -1; dx <= 1; dx++)
                            {
                                var nx = gx + dx; var nz = gz + dz;
                                if (nx < 0 || nz < 0 || nx >= (WaveN + 1) || nz >= (WaveN + 1)) continue;
                                if (waveWet[nz * (WaveN + 1) + nx] > 0) { a = true; break; }
                            }
                    waveBeach[i] = a;
                }
        }

        /// <summary>
        /// A three-sine swell whose height stays within ±1.1.
        /// </summary>
        private static float Swell(float x, float z, float t) =>
            Mathf.Sin(x * 0.045f + z * 0.012f + t * 0.62f) * 0.5f
            + Mathf.Sin(z * 0.037f - x * 0.019f - t * 0.5f) * 0.38f
            + Mathf.Sin((x - z) * 0.021f + t * 0.33f) * 0.22f;
        /// <summary>
        /// Returns 0 away from the open sea and in the home, sky and dungeon modes. Otherwise it
        /// maps seabed depth below level 1, relative to GlHalf, through a smooth ramp from 0.2 to
        /// 0.6, so shallow water gets no swell.
        /// </summary>
        private float SwellAt(float x, float z)
        {
            if (gen == null || inHome || inSky || inDungeon || !gen.IsOpenSea(x, z)) return 0f;
            var sb = Mathf.Clamp01((1f - SeabedY(x, z)) / GlHalf);
            return Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(0.2f, 0.6f, sb));
        }
        /// <summary>
        /// Full height is the small chop plus the swell weighted by its local strength.
        /// </summary>
        private float SeaH(float x, float z, float t) => WaveH(x, z, t) + Swell(x, z, t) * SwellAt(x, z);

        /// <summary>
        /// Small chop from three sines, with a height within ±0.29.
        /// </summary>
        private static float WaveH(float x, float z, float t) =>
            Mathf.Sin(x * 0.11f + t * NormDmg) * 0.13f
            + Mathf.Sin(z * 0.09f - t * 0.8f + x * 0.03f) * 0.11f
            + Mathf.Sin((x + z) * 0.23f + t * 1.9f) * 0.05f;

        /// <summary>
        /// Survival and home each supply their own water level; everywhere else it is 1.
        /// </summary>
        private float WaveSeaLevel => inSurvival ? SvSeaY : (inHome && homeView != null ? homeView.origin.y + HomeSeaLevel : 1f);
        /// <summary>
        /// This does not check gen; UpdateOcean calls it only after checking gen for null.
        /// </summary>
        private bool WaveWater(float x, float z) => inSurvival ? SvWaterAt(x, z) : (inHome ? HomeSeaAt(x, z) : gen.IsWater(x, z));

        private void UpdateOcean(Vector3 pp)
        {
            if (waveObj == null) return;
            // Home and survival show the wave mesh, but sea life is turned off for them.
            bool inHomeWaves = (inHome && homeView != null) || inSurvival;
            bool seaOn = (!inSky && !inDungeon) || inHomeWaves;
            if (!seaOn && waveObj.activeSelf) waveObj.SetActive(false);
            bool lifeOn = seaOn && !inHomeWaves;
            if (seaRoot != null && seaRoot.gameObject.activeSelf != lifeOn) seaRoot.gameObject.SetActive(lifeOn);
            if (!seaOn)
            {
                Shader.SetGlobalFloat(WaveOnId, 0f);
                // The far ring is hidden here only when the last active mode was home or survival
                // waves.
                if (farSea != null && farSea.activeSelf && waveHomeWas) farSea.SetActive(false);
                waveHomeWas = false;
                return;
            }
            // A mode change sets waveWetX to NaN, which never compares equal, forcing a full
            // recompute below.
            if (inHomeWaves != waveHomeWas) { waveHomeWas = inHomeWaves; waveWetX = float.NaN; }
            var t = Time.time;
            // The grid sits 0.06 below the water level.
            var cb = new Vector3(pp.x, WaveSeaLevel - 0.06f, pp.z);
            // Snapping to the 2-unit vertex spacing keeps vertices over the same world points, and
            // the arrays are rebuilt only when the player crosses a step. A player at x 13.2 gives
            // 14.
            cb.x = Mathf.Round(cb.x / 2f) * 2f; cb.z = Mathf.Round(cb.z / 2f) * 2f;
            waveObj.transform.position = cb;
            if (waveWet == null || waveWet.Length != waveVerts.Length) waveWet = new byte[waveVerts.Length];
            if (cb.x != waveWetX || cb.z != waveWetZ)
            {
                waveWetX = cb.x; waveWetZ = cb.z;
                for (var z = 0; z < WaveN + 1; z++)
                    for (var x = 0; x < WaveN + 1; x++)
                    {
                        // This vertex's world position, using the same 2-unit spacing and 45
                        // offset as BuildOceanLife.
                        var vx = cb.x + (x - 45f) * 2f; var vz = cb.z + (z - 45f) * 2f;
                        // g counts how many of four corner samples 0.6 units away are water, from
                        // 0 to 4. With gen null every vertex counts as fully wet.
                        var g = 0;
                        if (gen == null) { g = 4; }
                        else
                        {
                            if (WaveWater(vx - 0.6f, vz - 0.6f)) g++;
                            if (WaveWater(vx + 0.6f, vz - 0.6f)) g++;
                            if (WaveWater(vx - 0.6f, vz + 0.6f)) g++;
                            if (WaveWater(vx + 0.6f, vz + 0.6f)) g++;
                        }
                        waveWet[z * (WaveN + 1) + x] = (byte)g;
                    }
                waveAnyWet = false;
                for (int i = 0; i < waveWet.Length; i++) if (waveWet[i] > 0) { waveAnyWet = true; break; }
                // Shore distance depends on the fresh waveWet.
                ComputeShore();
                if (waveDepth == null || waveDepth.Length != waveVerts.Length) waveDepth = new float[waveVerts.Length];
                for (var i = 0; i < waveDepth.Length; i++)
                {
                    // Dry vertices get 0. In home and survival the value grows with shore distance
                    // up to 0.75, so shore step 3 gives 0.375. Without seaView a constant NarrIn
                    // is used. Otherwise deep water follows the seabed and other water gets 0.1.
                    if (waveWet[i] == 0) { waveDepth[i] = 0f; continue; }
                    if (inHomeWaves) { waveDepth[i] = Mathf.Clamp01(waveShore[i] / 6f) * 0.75f; continue; }
                    if (!seaView) { waveDepth[i] = NarrIn; continue; }
                    var wx = cb.x + (i % (WaveN + 1) - 45f) * 2f;
                    var wz = cb.z + (i / (WaveN + 1) - 45f) * 2f;
                    waveDepth[i] = gen != null && gen.IsDeep(wx, wz)
                        ? Mathf.Clamp01((1f - SeabedY(wx, wz)) / GlHalf) : 0.1f;
                }
                if (waveSwell == null || waveSwell.Length != waveVerts.Length) waveSwell = new float[waveVerts.Length];
                for (var i = 0; i < waveSwell.Length; i++)
                {
                    // The swell weight is cached per vertex, since SwellAt queries terrain and
                    // seabed.
                    if (inHomeWaves || !seaView || waveWet[i] == 0) { waveSwell[i] = 0f; continue; }
                    var sx = cb.x + (i % (WaveN + 1) - 45f) * 2f;
                    var sz = cb.z + (i / (WaveN + 1) - 45f) * 2f;
                    waveSwell[i] = SwellAt(sx, sz);
                }
            }
            // The mesh is hidden when no vertex has any water.
            if (waveObj.activeSelf != waveAnyWet) waveObj.SetActive(waveAnyWet);
            // Shader globals expose the grid centre and whether water is present.
            Shader.SetGlobalVector(WaveCId, new Vector4(cb.x, cb.y, cb.z, 0f));
            Shader.SetGlobalFloat(WaveOnId, waveAnyWet ? 1f : 0f);
            if (waveAnyWet) WaveSurface(cb, t, pp);
            if (inHomeWaves) return;
            seaCheck -= Time.deltaTime;
            // Sea life and treasures are managed once per second, while their per-frame updates
            // below run every frame.
            if (seaCheck <= 0f)
            {
                seaCheck = 1f;
                ManageSeaLife(pp);
                ManageTreasures(pp);
            }
            UpdateSeaLife(t); UpdateTreasures(t); UpdateWaterContacts(pp); UpdateWakes(); UpdateWindStreaks(pp);
            UpdateSurfaceLife(t);
        }

        private void WaveSurface(Vector3 c, float t, Vector3 pp)
        {
            // Water tops near the grid centre are re-hidden every 0.4 s.
            waterTopT -= Time.deltaTime; if (waterTopT <= 0f) { waterTopT = 0.4f; WorldGen.HideWaterTopsNear(c, 0f, false); }
            if (farSea != null) // horizonte do mar aberto
            {
                // The far ring shows for seaView, home or survival, and never while diving.
                bool fOn = (seaView || (inHome && homeView != null) || inSurvival) && !diving; if (farSea.activeSelf != fOn) farSea.SetActive(fOn);
                if (fOn) farSea.transform.position = new Vector3(c.x, WaveSeaLevel - 0.1f, c.z);
            }
            // mono darkens all water colours toward 0.38 at full night.
            var nightK = Background.I != null ? Background.I.Night : 0f; var mono = Mathf.Lerp(1f, 0.38f, nightK);
            var deep = new Color(0.2f, RollTime, 0.82f); var shallow = new Color(0.07f, 0.32f, 0.55f); var foam = new Color(0.62f, 0.9f, 1f);
            if (farMat != null)
            {
                var fc = Color.Lerp(Color.Lerp(shallow, foam, 0.35f), Color.Lerp(new Color(0.78f, 0.9f, 1f), new Color(0.16f, 0.22f, 0.42f), nightK), 0.18f) * mono;
                fc.a = TrSitHeight; farMat.color = fc;
            }
            var horizon = Color.Lerp(new Color(0.78f, 0.9f, 1f), new Color(0.16f, 0.22f, 0.42f), nightK);
            var cam = Camera.main;
            // Without a main camera, a point 12 units above and behind the player stands in for
            // the view position.
            var cam2 = cam != null ? cam.transform.position : pp + new Vector3(0, 12f, -12f);
            // lp points toward the light, either the sun or a fixed direction.
            var sun = RenderSettings.sun; var lp = (sun != null ? -sun.transform.forward : new Vector3(NarrOut, 0.8f, NarrOut).normalized);
            // Sun glints vanish once the light is 0.02 or less above the horizon.
            var sunV = Mathf.Lerp(1f, NarrIn, nightK) * (lp.y > 0.02f ? 1f : 0f); var swim = diving;
            // ComputeRipples must fill rippleH before the loop reads it.
            ComputeRipples(c, t);
            for (var zz = 0; zz <= WaveN; zz++)
                for (var xx = 0; xx <= WaveN; xx++)
                {
                    var i = zz * (WaveN + 1) + xx;
                    var fwx = c.x + (xx - 45f) * 2f; var fwz = c.z + (zz - 45f) * 2f;
                    var wet = waveWet[i]; var rip = rippleH[i]; var shoreV = waveShore[i]; var beach = wet == 0 && waveBeach[i];
                    // Partially wet vertices get chop scaled by RollTime.
                    var h = WaveH(fwx, fwz, t) * (wet == 4 ? 1f : RollTime) + rip;
                    if (waveSwell != null && waveSwell.Length == waveVerts.Length && waveSwell[i] > 0.001f)
                    {
                        float lx = (xx - 45f) * 2f, lz = (zz - 45f) * 2f;
                        // Swell is full within radius 30.8 and fades to none at 88; at radius 59.4
                        // the factor is 0.5.
                        var flatk = Mathf.Clamp01((88f - Mathf.Sqrt(lx * lx + lz * lz)) / 57.2f);
                        h += Swell(fwx, fwz, t) * waveSwell[i] * flatk;
                    }
                    var baseCol = waveDepth != null && waveDepth.Length == waveVerts.Length ? waveDepth[i] : NarrIn;
                    var col = Color.Lerp(deep, shallow, baseCol);
                    var nz = Mathf.PerlinNoise(fwx * 0.05f, fwz * 0.05f) * 6f;
                    // The phase shifts 1.15 radians per shore step, so crests form bands along the
                    // shoreline, and the noise breaks them up.
                    var g = Mathf.Sin(t * 1.25f - shoreV * 1.15f + nz);
                    // The shore bump applies within 3 steps: up to 0.12 at the shoreline and 0.03
                    // at step 3.
                    if (shoreV <= 3) h += Mathf.Max(0f, g) * 0.12f * (1f - shoreV / 4f);
                    // Dry vertices that are not beach are sunk to -0.6 so they stay hidden under
                    // the terrain.
                    waveVerts[i].y = wet == 0 && !beach ? -0.6f : h;
                    var edge = Mathf.Clamp01(h * GainLife + NarrIn);
                    Color foamN;
                    foamN = Color.Lerp(col, foam, edge);
                    // The shoreline tint weighs 0.55 at step 0 and tapers to about 0.07 at step 7.
                    if (shoreV <= 7) foamN = Color.Lerp(foamN, new Color(NarrOut, TrSitHeight, 0.9f), (1f - shoreV / 8f) * 0.55f);
                    var waveFoam = 0f;
                    if (shoreV <= 5)
                    {
                        // Foam mixes a crest term from g with a flickering term only at step 0,
                        // roughened by fine noise.
                        var cresta = Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(NarrIn, 0.95f, g)) * (1f - shoreV / 6f);
                        var freq = shoreV == 0 ? 0.55f + 0.35f * Mathf.Sin(t * 2.1f + nz * 2f) : 0f;
                        var grumo = Mathf.PerlinNoise(fwx * 0.6f + t * NarrOut, fwz * 0.6f);
                        waveFoam = Mathf.Clamp01(Mathf.Max(cresta, freq) * (0.6f + grumo * 0.6f));
                        foamN = Color.Lerp(foamN, new Color(0.93f, 0.98f, 1f), waveFoam * RiftClose);
                    }
                    var chop = Mathf.PerlinNoise(fwx * 0.35f + t * 0.6f, fwz * 0.35f - t * 0.4f);
                    // Whitecaps need both a high chop noise value and a raised surface.
                    foamN = Color.Lerp(foamN, Color.white, Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(0.72f, 0.95f, chop)) * Mathf.Clamp01(h * 6f) * 0.35f);
                    // Ripple height doubles as a specular highlight.
                    var spec = Mathf.Clamp01(Mathf.Abs(rip) * 4.5f);
                    if (spec > 0.02f) foamN = Color.Lerp(foamN, Color.white, spec * 0.75f);
                    var skyK = 0.5f;
                    if (!swim)
                    {
                        var av = new Vector3(fwx - cam2.x, WaveSeaLevel + h - cam2.y, fwz - cam2.z);
                        var d0 = av.magnitude;
                        if (d0 > 0.01f)
                        {
                            // skyK is the steepness of the view ray. Grazing views blend toward
                            // the horizon colour with a cubic falloff; skyK 0.2 gives 0.512 ×
                            // 0.55.
                            av /= d0; skyK = Mathf.Abs(av.y);
                            var rf = 1f - skyK; rf = rf * rf * rf;
                            foamN = Color.Lerp(foamN, horizon, rf * 0.55f);
                            // Flipping the view ray's y reflects it off a flat surface, and
                            // ripples and chop tilt it. Glints appear when it lines up with the
                            // light past 0.93, remapped to 0..1 and cubed.
                            var nv2 = new Vector3(av.x + rip * 0.8f + (chop - 0.5f) * 0.12f, -av.y, av.z + (chop - 0.5f) * 0.12f);
                            var rs = Vector3.Dot(nv2.normalized, lp);
                            if (rs > 0.93f)
                            {
                                rs = (rs - 0.93f) / 0.07f;
                                foamN = Color.Lerp(foamN, Color.white, rs * rs * rs * 0.9f * sunV);
                            }
                        }
                    }
                    else foamN = Color.Lerp(foamN, new Color(0.62f, 0.92f, 1f), 0.55f);
                    foamN *= mono;
                    var ddx2 = (xx - 45f) * 2f; var ddz2 = (zz - 45f) * 2f;
                    // The edge fade is 1 within radius 62 and 0 at 88, crossfading with the far
                    // ring.
                    var shd = (88f - Mathf.Sqrt(ddx2 * ddx2 + ddz2 * ddz2)) / 26f;
                    var shore66 = shoreV <= 7 ? 1f - shoreV / 8f : 0f;
                    var dp = 1f - skyK; var depthT = Mathf.Lerp(0.42f, 0.8f, baseCol);
                    // Opacity rises at grazing angles and with foam and glints, and drops near
                    // shore.
                    var spk = swim ? NarrIn : Mathf.Lerp(depthT, 0.93f, dp * dp) - shore66 * 0.15f + spec * 0.35f + waveFoam * 0.4f;
                    // Fully wet vertices are opaque, partially wet ones get 0.95, beach vertices
                    // get RiftClose, and dry ones are invisible.
                    var rework = wet == 4 ? 1f : wet > 0 ? 0.95f : beach ? RiftClose : 0f;
                    foamN.a = Mathf.Clamp01(spk) * Mathf.Clamp01(shd) * rework;
                    waveCols[i] = foamN;
                }
            // Vertex and colour arrays are re-uploaded every frame; the bounds stay fixed.
            waveMesh.vertices = waveVerts; waveMesh.colors32 = waveCols;
        }

        /// <summary>
        /// On a boat this is always true. Otherwise it samples 8 points on a 30-unit circle and
        /// then the player's own spot for deep water. gen must be non-null here.
        /// </summary>
        private bool NearSea(Vector3 pp)
        {
            if (onBoat) return true;
            for (int i = 0; i < 8; i++)
            {
                var a = i / 8f * Mathf.PI * 2f;
                if (gen.IsDeep(pp.x + Mathf.Cos(a) * 30f, pp.z + Mathf.Sin(a) * 30f)) return true;
            }
            return gen.IsDeep(pp.x, pp.z);
        }
    }
}
