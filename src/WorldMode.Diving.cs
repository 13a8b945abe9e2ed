/*
 * Runs the diving mode of WorldMode. Each frame UpdateDive decides whether the player may dive,
 * enters or leaves the dive, and while diving clamps the player between a seabed and the surface,
 * drains air, and drives light, rays, bubbles and sea life. The seabed is a noise height field
 * shaped by a cached distance-to-coast, built in 48 m chunks that StreamSeabed loads around the
 * player one per frame. StartDive and ExitDive switch shared state together: the diving flags,
 * GameBounds.MinY, the ocean plane, the seabed colliders and the diveRoot objects. ClearDive tears
 * all of it down and resets the cached ocean search.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>
        /// Finds the child named "Ocean" that has a MeshRenderer the first time, or again if the
        /// reference was lost. When deep it lowers the plane 95 units and paints every vertex of
        /// its shared mesh one dark colour. The original colours are cached on the first call and
        /// are written back only if their count still matches the mesh's vertex count.
        /// </summary>
        void SetOceanPlaneDeep(bool deep)
        {
            if (!oceanSearched || oceanPlane == null)
            {
                oceanSearched = true;
                var ts = root.GetComponentsInChildren<Transform>(true);
                for (int i = 0; i < ts.Length; i++)
                    if (ts[i].name == "Ocean" && ts[i].GetComponent<MeshRenderer>() != null)
                    { oceanPlane = ts[i].gameObject; oceanPlaneBase = ts[i].localPosition; break; }
            }
            if (oceanPlane == null) return;
            oceanPlane.transform.localPosition = oceanPlaneBase + (deep ? Vector3.down * 95f : Vector3.zero);
            var mf = oceanPlane.GetComponent<MeshFilter>();
            if (mf != null && mf.sharedMesh != null)
            {
                var m = mf.sharedMesh;
                // Cached only once, so the saved colours are the ones the mesh had before any dark
                // repaint.
                if (oceanPlaneCols == null) oceanPlaneCols = m.colors32;
                if (deep)
                {
                    var c = new Color32[oceanPlaneCols.Length];
                    for (int i = 0; i < c.Length; i++) c[i] = new Color32(10, 34, 56, 255);
                    m.colors32 = c;
                }
                else if (oceanPlaneCols != null && oceanPlaneCols.Length == m.vertexCount) m.colors32 = oceanPlaneCols;
            }
        }

        /// <summary>
        /// Turns the MeshCollider of every loaded seabed chunk on or off, so the seabed only blocks
        /// movement while diving.
        /// </summary>
        void SetSeabedColliders(bool on)
        {
            foreach (var kv in beds)
                if (kv.Value.ground != null) {
                    var c = kv.Value.ground.GetComponent<MeshCollider>();
                    if (c != null) c.enabled = on;
                }
        }

        /// <summary>
        /// The per-frame dive driver, given the player position. Any of sky, dungeon, death, boat,
        /// riding or a missing generator ends the dive and refills air. Out of a dive it refills
        /// air and starts one only while swimming over deep water with X held and input unlocked.
        /// </summary>
        void UpdateDive(Vector3 pp)
        {
            if (player == null) return;
            UpdateSeaFloorView(pp);
            bool down = !inSky && !inDungeon && player.IsAlive && !onBoat && !Riding && gen != null;
            if (!down) { if (diving) ExitDive(false); RefillAir(); return; }

            if (!diving)
            {
                RefillAir();
                if (player.swimming && gen.IsDeep(pp.x, pp.z) && !InputLocked && InputUtil.KeyHeld(AVKey.X))
                    StartDive();
                return;
            }

            float dt = Time.deltaTime;
            float t = Time.time;

            // input: Space rises, X sinks
            float inp = 0f;
            if (!InputLocked)
            {
                if (InputUtil.KeyHeld(AVKey.Space)) inp += 1f;
                if (InputUtil.KeyHeld(AVKey.X)) inp -= 1f;
            }
            player.diveInput = inp;
            // A surface of negative infinity keeps the swim logic from holding the player at the
            // water line while diving.
            player.swimSurface = float.NegativeInfinity;

            StreamSeabed(pp);
            float bed = SeabedY(pp.x, pp.z);
            // never sink below the seabed
            if (pp.y < bed - 0.6f)
            {
                // The CharacterController is disabled around the teleport so the new position is
                // applied directly. The same pattern is used for every forced move here.
                player.cc.enabled = false;
                player.transform.position = new Vector3(pp.x, bed + 0.1f, pp.z);
                player.cc.enabled = true;
            }

            // surface when rising near the top, or when the bed gets shallow
            bool surfIn = inp > 0f;
            // A 0.6 s grace after entering keeps the dive from ending at once, since the player
            // starts near the top and often over a shallow bed.
            if (t - diveEnterT > 0.6f)
            {
                // Rising above -0.25 or a bed shallower than -0.2 both surface the dive, and the
                // return skips the rest of the frame.
                if ((pp.y > -0.25f && surfIn) || bed > -0.20000005f) { ExitDive(true); return; }
            }
            // stay under the surface unless rising
            const float WaterY = -0.29999995f;
            if (pp.y > WaterY && !surfIn)
            {
                player.cc.enabled = false;
                player.transform.position = new Vector3(pp.x, WaterY, pp.z);
                player.cc.enabled = true;
                // Upward velocity is zeroed so the controller does not keep pushing into the
                // ceiling.
                if (player.vy > 0f) player.vy = 0f;
                pp.y = WaterY;
            }

            // deep dark look
            float depth01 = Mathf.Clamp01(Mathf.Max(0f, 1f - pp.y) / 45f);
            // Depth maps linearly to 0..1 over 45 units below y = 1, so y = -8 gives 9/45 = 0.2
            // and y = -44 or lower gives 1.
            if (Background.I != null) { Background.I.underwater = 1f; Background.I.underDepth = depth01; }

            // air
            air -= dt / 90f;
            // Air falls from 1 to 0 in 90 s. Once empty, a hit of 7% of max HP lands every second,
            // timed by airHurtT.
            if (air <= 0f)
            {
                air = 0f;
                airHurtT -= dt;
                if (airHurtT <= 0f) { airHurtT = 1f; player.TakeHit(Combat.Hit(player.maxHp * 0.07f, 0f, VoxelFactory.Hex("63b0ff"), 0f, false, false)); Fx.Text("sem ar!", pp + Vector3.up * 2.4f, new Color(1f, .45f, .4f), 0.8f, 0.9f); Sfx.Play(Snd.Glug, 0.7f, 0.8f, 0f); }
            }

            // bubbles
            diveBubbleT -= dt;
            if (diveBubbleT <= 0f)
            {
                // Bubbles come every 0.5 to 1.3 s, and 2.5 times as often when air is below a
                // quarter.
                diveBubbleT = Random.Range(0.5f, 1.3f) * (air < 0.25f ? 0.4f : 1f);
                var atb = pp + Vector3.up * 1.6f + player.facing * 0.3f;
                // The motes are spawned inside a NetSync.Local scope.
                using (NetSync.Scope ns = NetSync.Local())
                    for (int i = 0; i < Random.Range(2, 5); i++)
                        Fx.Mote(atb + Random.insideUnitSphere * 0.15f, Vector3.up * Random.Range(1.5f, 2.6f) + Random.insideUnitSphere * 0.3f, new Color(0.9f, 1f, 1f, 0.9f), new Color(0.7f, 0.95f, 1f, 0f), Random.Range(0.05f, 0.11f), Random.Range(1.4f, 2.2f), -1.2f);
                if (Random.value < 0.3f) Sfx.Play(Snd.Glug, 0.18f, Random.Range(1.2f, 1.6f), 0f);
            }

            UpdateDiveLight(pp, depth01, t);
            UpdateCaustics(pp, t);
            UpdateUnderLife(pp, t);
            ManageAbyss(pp);
            SteerAbyss();
        }

        /// <summary>
        /// Refills air from empty to full in 4 s and clears the background's underwater flag, so
        /// every non-diving frame undoes the dive look.
        /// </summary>
        void RefillAir()
        {
            if (air < 1f) air = Mathf.Min(1f, air + Time.deltaTime / 4f);
            if (Background.I != null && Background.I.underwater > 0f) Background.I.underwater = 0f;
        }

        /// <summary>
        /// Sets the diving flags and lowers GameBounds.MinY to -95. It builds the chunk under the
        /// player at once so a collider exists before the first dive frame, then places the player
        /// 0.5 above the bed but never higher than -1.4.
        /// </summary>
        void StartDive()
        {
            diving = true; diveEnterT = Time.time; GameBounds.MinY = -95f;
            player.diving = true;
            player.swimSurface = float.NegativeInfinity;
            EnsureDiveRoot();
            diveRoot.gameObject.SetActive(true);
            // build the bed under the player at once and stand them above it
            Vector3 sp0 = player.transform.position;
            BuildSeabedChunk(BedKey(sp0.x, sp0.z));
            SetSeabedColliders(true);
            player.cc.enabled = false;
            player.transform.position = new Vector3(sp0.x,
                Mathf.Max(SeabedY(sp0.x, sp0.z) + 0.5f, -1.4000001f), sp0.z);
            player.cc.enabled = true;
            WaterSplash(new Vector3(player.transform.position.x, 1f, player.transform.position.z), 0.6f, true);
            ShowOceanPlane(false);
            BuildGodRays();
            if (!Save.seenDiveTip) { Save.seenDiveTip = true; Toast("Mergulho!", "Espaço sobe  •  X desce  •  fique de olho no ar", VoxelFactory.Hex("63e6ff")); }
            RefreshMusic();
        }

        /// <summary>
        /// Reverses StartDive. MinY returns to -6 unless in a dungeon, and diveRoot stays active
        /// while seaView is set. The splash and the relief text appear only when surfacing, the
        /// text only if air was below 0.35.
        /// </summary>
        void ExitDive(bool surfaced)
        {
            diving = false;
            if (!inDungeon) GameBounds.MinY = -6f;
            if (player != null) { player.diving = false; player.diveInput = 0f; }
            if (Background.I != null) Background.I.underwater = 0f;
            ShowOceanPlane(true);
            SetSeabedColliders(false);
            if (diveRoot != null && !seaView) diveRoot.gameObject.SetActive(false);
            if (diveLight != null) diveLight.enabled = false;
            for (int i = 0; i < godRays.Count; i++) if (godRays[i] != null) godRays[i].gameObject.SetActive(false);
            ClearUnderLife();
            ClearAbyss();
            if (surfaced && player != null)
            {
                var p = player.transform.position;
                WaterSplash(new Vector3(p.x, 1f, p.z), 0.45f, true);
                if (air < 0.35f) Fx.Text("ufa!", p + Vector3.up * 2.4f, VoxelFactory.Hex("bfeaff"), 0.8f, 1f);
            }
            RefreshMusic();
        }

        /// <summary>
        /// Uses the same lazy "Ocean" search as SetOceanPlaneDeep, then toggles that plane and the
        /// world's water tops together.
        /// </summary>
        void ShowOceanPlane(bool on)
        {
            if (!oceanSearched || oceanPlane == null)
            {
                oceanSearched = true;
                foreach (var t in root.GetComponentsInChildren<Transform>(true))
                    if (t.name == "Ocean" && t.GetComponent<MeshRenderer>() != null) { oceanPlane = t.gameObject; oceanPlaneBase = t.localPosition; break; }
            }
            if (oceanPlane != null && oceanPlane.activeSelf != on) oceanPlane.SetActive(on);
            WorldGen.SetWaterTops(on);
        }

        /// <summary>
        /// Full teardown: it exits any dive and destroys every chunk. The ray materials are
        /// destroyed by hand because they were created with new Material. The ocean search is reset
        /// so the next world looks up its own plane.
        /// </summary>
        void ClearDive()
        {
            if (diving) ExitDive(false);
            foreach (var kv in beds) DestroyChunk(kv.Value);
            beds.Clear(); bedQueue.Clear();
            godRays.Clear();
            foreach (var m in godMats) if (m != null) Destroy(m);
            godMats.Clear(); diveRoot = null; diveLight = null; seaView = false;
            oceanPlaneCols = null; oceanPlane = null; oceanSearched = false;
            WorldGen.SetWaterTops(true);
        }

        /// <summary>
        /// Builds 12 ray cubes only once per diveRoot. They use a faint transparent material in
        /// render queue 3002. godCenter is set far away so the next UpdateDiveLight places the
        /// rays.
        /// </summary>
        void BuildGodRays()
        {
            if (godRays.Count > 0 || diveRoot == null) return;
            var sh = Shader.Find("Sprites/Default");
            for (int i = 0; i < 12; i++)
            {
                var m = new Material(sh != null ? sh : VoxelFactory.UnlitBase.shader) { renderQueue = 3002 };
                m.color = new Color(0.85f, 1f, 1f, 0.06f);
                var go = new GameObject("Raio");
                go.transform.SetParent(diveRoot, false);
                go.AddComponent<MeshFilter>().sharedMesh = VoxelFactory.CubeMesh;
                var mr = go.AddComponent<MeshRenderer>();
                mr.sharedMaterial = m; mr.shadowCastingMode = ShadowCastingMode.Off; mr.receiveShadows = false;
                godRays.Add(go.transform); godMats.Add(m);
            }
            godCenter = new Vector3(float.MaxValue, 0f, 0f);
        }

        /// <summary>
        /// Creates the point light lazily under diveRoot. Its intensity goes from 0.6 to 1.6 by the
        /// larger of depth and night.
        /// </summary>
        void UpdateDiveLight(Vector3 pp, float depth01, float t)
        {
            float night = Background.I != null ? Background.I.Night : 0f;
            // local glow
            if (diveLight == null && diveRoot != null)
            {
                var lgo = new GameObject("LuzMergulho"); lgo.transform.SetParent(diveRoot, false);
                diveLight = lgo.AddComponent<Light>(); diveLight.type = LightType.Point;
                diveLight.shadows = LightShadows.None; diveLight.color = VoxelFactory.Hex("a8f0ff");
            }
            if (diveLight != null)
            {
                diveLight.enabled = true;
                diveLight.transform.position = pp + Vector3.up * 2.2f;
                diveLight.range = 16f; diveLight.intensity = Mathf.Lerp(0.6f, 1.6f, Mathf.Max(depth01, night));
            }
            // rays
            if (godRays.Count == 0) return;
            for (int i = 0; i < godRays.Count; i++) if (godRays[i] != null && !godRays[i].gameObject.activeSelf) godRays[i].gameObject.SetActive(true);
            // The rays are scattered again, up to 26 m around the player, only after the player
            // moves more than 22 from godCenter by the Flat() distance, so they stay put for short
            // swims.
            if ((pp - godCenter).Flat().magnitude > 22f)
            {
                godCenter = pp;
                for (int i = 0; i < godRays.Count; i++)
                {
                    Vector2 o = Random.insideUnitCircle * 26f;
                    Vector3 base_ = new Vector3(pp.x + o.x, 0.8f, pp.z + o.y);
                    float L = TrSpeed;
                    var ray = godRays[i];
                    // Each ray is a cube stretched to length TrSpeed, tilted, and shifted half its
                    // length along its slant so one end sits near the base point at y = 0.8.
                    ray.position = base_ + new Vector3(0.18f, -1f, 0.1f).normalized * L * 0.5f;
                    ray.rotation = Quaternion.LookRotation(Vector3.forward, new Vector3(-0.18f, 1f, TrSitBack).normalized);
                    ray.localScale = new Vector3(Random.Range(0.6f, 2.2f), L, Random.Range(0.6f, 2.2f));
                }
            }
            // Full night cuts ray alpha to 0.15 of its value and full depth to 0.35. Each ray then
            // pulses on its own sine phase (i * 1.7).
            float a = (1f - night * 0.85f) * Mathf.Lerp(1f, 0.35f, depth01);
            for (int i = 0; i < godMats.Count; i++)
                godMats[i].color = new Color(0.85f, 1f, 1f, (0.035f + 0.04f * (0.5f + 0.5f * Mathf.Sin(t * 0.5f + i * 1.7f))) * a);
        }

        // ----------------------- streamed dive ground ---------------------------
        // A 5x5 grid of 48 m seabed chunks streams around the player; the height
        // comes from deterministic noise.

        static long BedKey(int cx, int cz) { return ((long)cx << 32) ^ (uint)cz; }
        /// <summary>
        /// Maps world x/z to 48 m chunk coordinates with floor, so x = -10 falls in chunk -1, which
        /// covers [-48, 0). The int overload packs cx into the high 32 bits and cz into the low 32,
        /// and (int)(key &gt;&gt; 32) and (int)key recover both, even when negative.
        /// </summary>
        static long BedKey(float x, float z) { return BedKey(Mathf.FloorToInt(x / 48f), Mathf.FloorToInt(z / 48f)); }

        // Distance to the coast by ring probes, cached per 4 m node and bilinearly blended.
        float CoastDist(float x, float z)
        {
            // Land or shallow points are at distance 0. Otherwise rings grow by 3 up to 42, then
            // by 7 up to 126. They use 10, 16 or 24 probes, and each ring is rotated by r * 0.37
            // so probes do not line up. The first ring that reaches non-deep water returns r -
            // 1.5, and open water with no hit returns DomeUp.
            if (!gen.IsDeep(x, z)) return 0f;
            for (float r = 3f; r <= 126f; r += r < 42f ? 3f : 7f)
            {
                int steps = r < 12f ? 10 : r < 60f ? 16 : 24;
                for (int i = 0; i < steps; i++)
                {
                    float a = i / (float)steps * Mathf.PI * 2f + r * 0.37f;
                    if (!gen.IsDeep(x + Mathf.Cos(a) * r, z + Mathf.Sin(a) * r)) return r - 1.5f;
                }
            }
            return DomeUp;
        }
        /// <summary>
        /// Keyed per 4 m node with the same packing as BedKey. The whole cache is cleared once it
        /// passes 60000 entries, which bounds memory.
        /// </summary>
        float CoastAt(int gx, int gz)
        {
            long k = ((long)gx << 32) ^ (uint)gz;
            if (coastCache.TryGetValue(k, out var v)) return v;
            if (coastCache.Count > 60000) coastCache.Clear();
            v = CoastDist(gx * 4f, gz * 4f); coastCache[k] = v; return v;
        }
        /// <summary>
        /// For x = 10, gx = 2.5, so it blends nodes 2 and 3 (8 m and 12 m) at fx = 0.5.
        /// </summary>
        float CoastSmooth(float x, float z)
        {
            float gx = x / 4f, gz = z / 4f;
            int ix = Mathf.FloorToInt(gx), iz = Mathf.FloorToInt(gz);
            float fx = gx - ix, fz = gz - iz;
            float a = CoastAt(ix, iz), b = CoastAt(ix + 1, iz), c = CoastAt(ix, iz + 1), d = CoastAt(ix + 1, iz + 1);
            return Mathf.Lerp(Mathf.Lerp(a, b, fx), Mathf.Lerp(c, d, fx), fz);
        }

        /// <summary>
        /// The depth terms stack. A bay term ramps from 0 to 1 over the first 40 m from the coast
        /// and scales an 18 to 30 deep table. A 22 to 32 deep term fades in from 40 to 125 m. Pits
        /// up to 16 deep appear where a noise lies between 0.6 and 0.78. At the coast (cd = 0)
        /// every term vanishes and the bed sits at -0.35.
        /// </summary>
        float SeabedY(float x, float z)
        {
            float cd = CoastSmooth(x, z);
            float bay = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(cd / 40f));
            float table = 18f + 12f * Mathf.PerlinNoise(x * 0.006f + 31.7f, z * 0.006f - 12.3f);
            float cd3 = Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(40f, 125f, cd));
            float donut = cd3 * (22f + 10f * Mathf.PerlinNoise(x * 0.004f - 8.1f, z * 0.004f + 2.7f));
            float n = Mathf.PerlinNoise(x * 0.0045f + 101.3f, z * 0.0045f - 57.9f);
            float pit = Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(0.6f, 0.78f, n)) * 16f * Mathf.Max(bay, cd3);
            float micro = (Mathf.PerlinNoise(x * 0.07f, z * 0.07f) - 0.5f) * 2.2f
                        + (Mathf.PerlinNoise(x * 0.18f + 5f, z * 0.18f) - 0.5f) * 0.6f;
            return -0.35f - table * bay - donut - pit + micro * bay;
        }

        /// <summary>
        /// Every 0.5 s it rebuilds a queue of the missing chunks in the 5x5 grid and sorts it
        /// nearest first by squared chunk distance. It drops chunks more than 3 away on either
        /// axis, so a band between 2 and 3 is kept to avoid churn. One queued chunk is built per
        /// frame.
        /// </summary>
        void StreamSeabed(Vector3 pp)
        {
            int pcx = Mathf.FloorToInt(pp.x / 48f), pcz = Mathf.FloorToInt(pp.z / 48f);
            bedStreamT -= Time.deltaTime;
            if (bedStreamT <= 0f)
            {
                bedStreamT = 0.5f;
                bedQueue.Clear();
                for (int dz = -2; dz <= 2; dz++) for (int dx = -2; dx <= 2; dx++)
                {
                    long k = BedKey(pcx + dx, pcz + dz);
                    if (!beds.ContainsKey(k)) bedQueue.Add(k);
                }
                bedQueue.Sort((a, b) =>
                {
                    int ax = (int)(a >> 32), az = (int)a, bx = (int)(b >> 32), bz = (int)b;
                    int da = (ax - pcx) * (ax - pcx) + (az - pcz) * (az - pcz), db = (bx - pcx) * (bx - pcx) + (bz - pcz) * (bz - pcz);
                    return da.CompareTo(db);
                });
                List<long> drop = null;
                foreach (var kv in beds)
                    if (Mathf.Abs(kv.Value.cx - pcx) > 3 || Mathf.Abs(kv.Value.cz - pcz) > 3)
                        (drop = drop ?? new List<long>()).Add(kv.Key);
                if (drop != null) foreach (long k in drop) { DestroyChunk(beds[k]); beds.Remove(k); }
            }
            if (bedQueue.Count > 0) { long k = bedQueue[0]; bedQueue.RemoveAt(0); if (!beds.ContainsKey(k)) BuildSeabedChunk(k); }
        }

        /// <summary>
        /// Besides destroying the objects and the mesh, it removes the chunk's interactables from
        /// the shared interactables list.
        /// </summary>
        void DestroyChunk(BedChunk c)
        {
            if (c.ground != null) Destroy(c.ground);
            if (c.deco != null) Destroy(c.deco);
            if (c.mesh != null) Destroy(c.mesh);
            foreach (var e in c.extras) if (e != null) Destroy(e);
            foreach (var it in c.its) interactables.Remove(it);
        }

        /// <summary>
        /// Deterministic hash of a cell and seed. The three products are XORed, then shifted and
        /// multiplied, so the same inputs always give the same value.
        /// </summary>
        static uint BedHash(int x, int z, int s)
        {
            int h = x * 73856093 ^ z * 19349663 ^ s * 83492791 ^ unchecked((int)0x9E3779B9);
            h = (h ^ (int)((uint)h >> 13)) * 0x5bd1e995;
            return (uint)(h ^ (int)((uint)h >> 15));
        }
        /// <summary>
        /// Uses the low 24 bits over 2^24, giving [0, 1). For example 0x800000 gives 0.5.
        /// </summary>
        static float Rand01(uint h) { return (h & 0xffffff) / 16777216f; }

        void BuildSeabedChunk(long key)
        {
            // The chunk is registered in beds before building, and a chunk with no diveRoot is
            // never made.
            if (beds.ContainsKey(key) || diveRoot == null) return;
            int cx = (int)(key >> 32), cz = (int)key;
            var c = new BedChunk { key = key, cx = cx, cz = cz };
            beds[key] = c;
            float ox = cx * 48f, oz = cz * 48f;

            // 25x25 vertices at 2 m spacing span exactly 48 m, so each edge row lands on the next
            // chunk's origin and neighbours meet without gaps. The x/z values are world
            // coordinates under a zero local offset.
            int n = 25;
            c.v = new Vector3[n * n]; c.baseCol = new Color32[c.v.Length]; c.col = new Color32[c.v.Length];
            var sand = VoxelFactory.Hex("efe0b0"); var gravel = VoxelFactory.Hex("8fb4b8"); var rock = VoxelFactory.Hex("6a7a86"); var moss = VoxelFactory.Hex("4f8a6a");
            bool needDeco = false;
            for (int z = 0; z < n; z++) for (int x = 0; x < n; x++)
            {
                float wx = ox + x * 2f, wz = oz + z * 2f;
                float y = SeabedY(wx, wz);
                // Decoration is only added when some vertex lies below -1.65.
                if (y < -1.65f) needDeco = true;
                c.v[z * n + x] = new Vector3(wx, y, wz);
                // Colour shifts from sand toward gravel over 28 units of depth: y = -14.35 gives
                // 0.525.
                float depth01 = Mathf.Clamp01((0.35f - y) / 28f);
                var col = Color.Lerp(sand, gravel, depth01);
                float pat = Mathf.PerlinNoise(wx * 0.11f + 7f, wz * 0.11f - 3f);
                // A noise above 0.68 blends toward rock (0.78 gives 0.3) and one below 0.25 blends
                // toward moss, up to 0.6.
                if (pat > 0.68f) col = Color.Lerp(col, rock, (pat - 0.68f) * 3f);
                else if (pat < 0.25f) col = Color.Lerp(col, moss, (0.25f - pat) * 2.4f);
                col *= 0.94f + 0.06f * Mathf.PerlinNoise(wx * 0.9f, wz * 0.9f);
                col.a = 1f; c.baseCol[z * n + x] = col; c.col[z * n + x] = col;
            }
            // 24x24 quads with two triangles each give 3456 indices.
            int[] tris = new int[24 * 24 * 6];
            int ti = 0;
            for (int z = 0; z < 24; z++) for (int x = 0; x < 24; x++)
            {
                int a = z * n + x, bb = a + n;
                tris[ti++] = a; tris[ti++] = bb; tris[ti++] = a + 1;
                tris[ti++] = a + 1; tris[ti++] = bb; tris[ti++] = bb + 1;
            }
            c.mesh = new Mesh { name = "seabed" };
            c.mesh.MarkDynamic(); c.mesh.vertices = c.v; c.mesh.triangles = tris; c.mesh.colors32 = c.col;
            c.mesh.RecalculateNormals(); c.mesh.RecalculateBounds();

            c.ground = new GameObject("Fundo"); c.ground.transform.SetParent(diveRoot, false);
            c.ground.AddComponent<MeshFilter>().sharedMesh = c.mesh;
            var mr = c.ground.AddComponent<MeshRenderer>();
            mr.sharedMaterial = gen.LitMat; mr.shadowCastingMode = ShadowCastingMode.Off;
            c.ground.AddComponent<MeshCollider>().sharedMesh = c.mesh;
            // New chunks get their collider enabled only while diving, matching
            // SetSeabedColliders.
            c.ground.GetComponent<MeshCollider>().enabled = diving;

            if (needDeco) DecorateSeabed(c, ox, oz);
        }

        /// <summary>
        /// Emits the six faces of a rotated box. P maps corner signs to rotated half extents. The
        /// top face keeps full colour, the bottom is shaded to 0.8, the right and left sides to
        /// 0.92, and the front and back to 0.96.
        /// </summary>
        static void RBox(WorldGen.MB m, Vector3 c, Vector3 size, Quaternion r, Color col, bool glow)
        {
            Vector3 h = size * 0.5f;
            Vector3 P(float x, float y, float z) { return c + r * new Vector3(x * h.x, y * h.y, z * h.z); }
            Color S(float k) { return new Color(col.r * k, col.g * k, col.b * k, col.a); }
            Vector3 up = r * Vector3.up, fw = r * Vector3.forward, rt = r * Vector3.right;
            m.Quad(P(-1, 1, -1), P(-1, 1, 1), P(1, 1, 1), P(1, 1, -1), up, col, glow);
            m.Quad(P(-1, -1, 1), P(-1, -1, -1), P(1, -1, -1), P(1, -1, 1), -up, S(0.8f), glow);
            m.Quad(P(1, -1, -1), P(1, 1, -1), P(1, 1, 1), P(1, -1, 1), rt, S(0.92f), glow);
            m.Quad(P(-1, -1, 1), P(-1, 1, 1), P(-1, 1, -1), P(-1, -1, -1), -rt, S(0.92f), glow);
            m.Quad(P(1, -1, 1), P(1, 1, 1), P(-1, 1, 1), P(-1, -1, 1), fw, S(0.96f), glow);
            m.Quad(P(-1, -1, -1), P(-1, 1, -1), P(1, 1, -1), P(1, -1, -1), -fw, S(0.96f), glow);
        }
        static void Box(WorldGen.MB m, Vector3 c, Vector3 size, Color col, bool glow = false) { RBox(m, c, size, Quaternion.identity, col, glow); }

        /// <summary>
        /// Maps amount 0..1 to alpha 0.5..0, so 0.4 gives 0.3. Values outside the range are
        /// clamped.
        /// </summary>
        static Color Sway(Color c, float amount) { c.a = 0.5f - Mathf.Clamp01(amount) * 0.5f; return c; }
    }
}
