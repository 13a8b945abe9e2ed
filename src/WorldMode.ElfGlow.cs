/*
 * Builds and animates the night-time blue glow of the elf area, and places the elf service NPCs
 * and interactables. BuildElfGlow reads the spot lists on gen and fills the shared eg* state:
 * hanging fruit objects with halos, one batched glow mesh per grid cell (pool glows and sentry
 * blobs) with a copy of its base colours, a light-source table in egSrc/egSrcInt, and four pooled
 * point lights. UpdateElfGlow only works after that build has run. Each frame it derives a
 * quantized night factor that scales the alpha of the cached meshes, and on a timer it toggles
 * objects by distance and calls PickElfLights to reassign the light slots. Every frame it also
 * sways the nearby fruit, fades the light slots and emits motes. The halo mesh and the four
 * fruit-variant meshes are built once and shared by every instance.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using Unity.Collections;
using Unity.Netcode;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
        {
            /// <summary>
            /// Passes EgQuad three mutually perpendicular axis pairs (right/up, forward/up,
            /// right/forward), each scaled by r and centred on ctr. The glow reads from any viewing
            /// angle without needing billboarding.
            /// </summary>
            static void EgBlob(List<Vector3> v, List<Vector2> uv, List<Color> c, List<int> t, Vector3 ctr, float r, Color col)
            {
                EgQuad(v, uv, c, t, ctr, Vector3.right * r, Vector3.up * r, col);
                EgQuad(v, uv, c, t, ctr, Vector3.forward * r, Vector3.up * r, col);
                EgQuad(v, uv, c, t, ctr, Vector3.right * r, Vector3.forward * r, col);
            }
            /// <summary>
            /// Lazily builds one blob of radius 1 at the origin and caches it in a static. Every
            /// fruit halo shares this one mesh, so a colour change on it affects all halos at once.
            /// </summary>
            static Mesh EgHaloMesh()
            {
                if (egHaloMesh != null) return egHaloMesh;
                var v = new List<Vector3>(); var u = new List<Vector2>(); var c = new List<Color>(); var t = new List<int>();
                EgBlob(v, u, c, t, Vector3.zero, 1f, new Color(NarrIn, TrSitHeight, 1f, 0.6f));
                egHaloMesh = new Mesh { name = "HaloFrutoDeLuz", hideFlags = HideFlags.HideAndDontSave };
                egHaloMesh.SetVertices(v); egHaloMesh.SetUVs(0, u); egHaloMesh.SetColors(c); egHaloMesh.SetTriangles(t, 0);
                egHaloMesh.RecalculateBounds();
                // Keeps the unscaled vertex colours so UpdateElfGlow can rebuild alpha from them,
                // rather than multiplying an already faded value again.
                egHaloBase = c.ToArray();
                return egHaloMesh;
            }
            /// <summary>
            /// Builds and caches one hanging fruit mesh per variant. variant indexes a four-slot
            /// array, so only 0 to 3 are valid. The stem runs down from the pivot, and the fruit
            /// clusters hang around the stem's lower end.
            /// </summary>
            static Mesh EgFruitMesh(int variant)
            {
                // Local helper that makes every fruit colour 60% opaque.
                Color F(string hex) { var col = VoxelFactory.Hex(hex); col.a = 0.6f; return col; }
                if (egFruitMesh == null) egFruitMesh = new Mesh[4];
                if (egFruitMesh[variant] != null) return egFruitMesh[variant];
                var m = new WorldGen.MB();
                void B(Vector3 o, Vector3 s, Color col) { WorldGen.BoxFaces(m, o - s * 0.5f, o + s * 0.5f, col, true, true); }
                // gh is the hanging length per variant: 0 gives 0.35, 1 gives 0.9, 2 gives 1.5,
                // and 3 uses RuneTrigger. BuildElfGlow repeats this same ternary to place the
                // halo, so both must change together.
                float gh = variant == 2 ? 1.5f : variant == 1 ? 0.9f : variant == 0 ? 0.35f : RuneTrigger;
                var stemC = new Color(0.16f, 0.32f, 0.26f);
                var gemC = new Color(AltarStepRise, 0.48f, GlBallR, 1f);
                // Centre -gh/2+0.04 with height gh+0.08 makes the stem span from y=0.08 at the
                // pivot down to exactly y=-gh.
                B(new Vector3(0f, -gh * 0.5f + 0.04f, 0f), new Vector3(0.07f, gh + 0.08f, 0.07f), stemC);
                B(new Vector3(0.12f, -0.12f, 0f), new Vector3(0.26f, 0.06f, 0.14f), gemC);
                B(new Vector3(TrSitBack, -0.22f - gh * NarrOut, 0.04f), new Vector3(0.2f, 0.05f, 0.12f), gemC);
                // Each entry is an offset (x, y, z) from the stem's lower end at (0,-gh,0), with w
                // as the cluster size.
                Vector4[] branch = {
                    new Vector4(0f, -0.22f, 0f, 0.5f), new Vector4(NarrOut, -0.05f, 0.1f, NarrOut),
                    new Vector4(-0.26f, -0.34f, -0.12f, HouseFloorY), new Vector4(0.1f, -0.56f, -0.26f, 0.24f),
                    new Vector4(-0.12f, 0.08f, 0.28f, 0.22f), new Vector4(0.24f, -0.48f, 0.24f, 0.18f)
                };
                string[] hx = { "a8f2ff", "6fdcff", "4fc0ff", "bff4ff", "8ae6ff", "5ad0ff" };
                // The variant sets the cluster count: variant 0 draws 3, variant 3 draws 6. The
                // Length check keeps it inside the six-entry table.
                int segs = 3 + variant;
                for (int i = 0; i < segs && i < branch.Length; i++)
                {
                    Vector4 s = branch[i];
                    var pos = new Vector3(s.x, -gh + s.y, s.z);
                    if (i > 0)
                    {
                        var a = new Vector3(0f, -gh, 0f); var d = pos - a;
                        // The connector box sits midway between the stem end and the cluster,
                        // sized about half the span plus padding. For entry 3 the span is
                        // (0.1,-0.56,-0.26), so the size is (0.14,0.6,0.30)*0.5+0.03 =
                        // (0.1,0.33,0.18).
                        B((pos + a) * 0.5f, new Vector3(Mathf.Abs(d.x) + 0.04f, Mathf.Abs(d.y) + 0.04f, Mathf.Abs(d.z) + 0.04f) * 0.5f + new Vector3(0.03f, 0.03f, 0.03f), stemC);
                    }
                    // Two boxes per cluster: a base and a smaller one raised by 0.2w. The second
                    // takes the palette colour three entries on, wrapping modulo 6, so stacked
                    // boxes contrast. Only the first cluster gets the extra bright highlight cube.
                    B(pos, new Vector3(s.w, s.w * NormDmg, s.w), F(hx[i]));
                    B(pos + new Vector3(0f, s.w * 0.2f, 0f), new Vector3(s.w * 0.75f, s.w * 0.9f, s.w * 1.08f), F(hx[(i + 3) % hx.Length]));
                    if (i == 0) B(pos + new Vector3(0.08f, s.w * NarrOut, -0.08f), new Vector3(0.14f, 0.14f, 0.14f), F("eaffff"));
                }
                egFruitMesh[variant] = new Mesh { name = "FrutoDeLuz" + variant, hideFlags = HideFlags.HideAndDontSave };
                // Only the triangles collected in m.glow go into the mesh, with normals from m.n.
                egFruitMesh[variant].SetVertices(m.v); egFruitMesh[variant].SetNormals(m.n); egFruitMesh[variant].SetColors(m.c); egFruitMesh[variant].SetTriangles(m.glow, 0);
                egFruitMesh[variant].RecalculateBounds();
                return egFruitMesh[variant];
            }
            /// <summary>
            /// Rebuilds all glow objects from gen's spot lists, clearing the previous build first.
            /// Every created object starts inactive, and UpdateElfGlow's distance scan is what
            /// turns them on.
            /// </summary>
            void BuildElfGlow()
            {
                ClearElfGlow();
                // The clear happens before this guard, so a missing gen or elfRoot still leaves no
                // stale glow behind.
                if (gen == null || elfRoot == null) return;
                var glowMat = gen.GlowMat;
                var mat = EgAddMat();
                var halo = EgHaloMesh();
                var seeds = gen.elfFruitSpots;
                // The stride thins the fruit to about FallFxR instances: with three times that
                // many seeds, every third seed is used. An empty list still gives stride 1, and
                // the loop simply does not run.
                int stride = Mathf.Max(1, Mathf.CeilToInt(seeds.Count / FallFxR));
                for (int i = 0; i < seeds.Count; i += stride)
                {
                    var s = seeds[i];
                    // Masking off the sign bit keeps h non-negative, so the later modulo results
                    // stay in range. Hashing the position means a seed gets the same variant, size
                    // and phase on every rebuild.
                    int h = (int)WorldGen.Hash(Mathf.FloorToInt(s.x * 3f), Mathf.FloorToInt(s.z * 3f), 151) & 0x7fffffff;
                    // Variant from size plus one hash bit. For example, s.w=0.5 gives
                    // round(1.0)=1, plus 0 or 1, so variant 1 or 2. The clamp keeps it a valid
                    // index into the mesh cache.
                    int v = Mathf.Clamp(Mathf.RoundToInt(s.w * 2f) + h % 2, 0, 3);
                    // The hash term adds size jitter between ×0.9 and ×1.1, in 0.05 steps.
                    float scale = Mathf.Lerp(RiftClose, 1.5f, s.w) * (0.9f + (h % 5) * 0.05f);
                    var go = new GameObject("FrutoDeLuz");
                    go.transform.SetParent(elfRoot, false);
                    go.transform.position = new Vector3(s.x, s.y + 0.02f, s.z);
                    go.transform.localScale = Vector3.one * scale;
                    go.AddComponent<MeshFilter>().sharedMesh = EgFruitMesh(v);
                    var mr = go.AddComponent<MeshRenderer>();
                    mr.sharedMaterial = glowMat; mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                    mr.receiveShadows = false; mr.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
                    mr.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
                    float gh = v == 2 ? 1.5f : v == 1 ? 0.9f : v == 0 ? 0.35f : RuneTrigger;
                    var hg = new GameObject("Halo");
                    hg.transform.SetParent(go.transform, false);
                    // Puts the halo 0.2 below the stem's lower end, where the clusters hang.
                    hg.transform.localPosition = new Vector3(0f, -gh - 0.2f, 0f);
                    hg.AddComponent<MeshFilter>().sharedMesh = halo;
                    var hr = hg.AddComponent<MeshRenderer>();
                    hr.sharedMaterial = mat; hr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                    hr.receiveShadows = false; hr.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
                    hr.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
                    hg.SetActive(false);
                    go.SetActive(false);
                    // pos repeats the halo's world position (local offset times scale, taken while
                    // the pivot is unrotated), and distance tests use it. phase = (h%628)*0.01
                    // spans about 0 to 2π. amp grows with hang length, so longer stems swing
                    // further.
                    egFruits.Add(new ElfFruit { pivot = go.transform, halo = hg.transform, pos = go.transform.position + Vector3.down * (gh + 0.2f) * scale, phase = (h % 628) * 0.01f, amp = 3f + gh * RuneTrigger, haloS = NormDmg + s.w * 0.9f });
                }
                var cells = new Dictionary<long, int>();
                var cv = new List<List<Vector3>>(); var cuv = new List<List<Vector2>>(); var cc = new List<List<Color>>(); var ct = new List<List<int>>();
                // Maps a world XZ point to a grid cell of size EgCell, creating on first use that
                // cell's four vertex, UV, colour and triangle lists plus its centre at y=0. Every
                // pool or sentry in the same cell goes into one mesh.
                int CellOf(float x, float z)
                {
                    // The x cell index is shifted by ExploreCell and XORed with the z cell index
                    // reinterpreted as uint, giving one long dictionary key.
                    long key = ((long)Mathf.FloorToInt(x / EgCell) << ExploreCell) ^ (uint)Mathf.FloorToInt(z / EgCell);
                    if (cells.TryGetValue(key, out int ci)) return ci;
                    ci = cv.Count; cells[key] = ci;
                    cv.Add(new List<Vector3>()); cuv.Add(new List<Vector2>()); cc.Add(new List<Color>()); ct.Add(new List<int>());
                    egCellCenter.Add(new Vector3((Mathf.FloorToInt(x / EgCell) + 0.5f) * EgCell, 0f, (Mathf.FloorToInt(z / EgCell) + 0.5f) * EgCell));
                    return ci;
                }
                var poolLite = new Color(0.32f, 0.72f, 1f, HouseFloorY);
                foreach (var g in gen.elfGlowPools)
                {
                    // Each pool becomes a flat horizontal quad lifted 0.23 above its point. Pools
                    // larger than GalHoldZ1 use a fixed alpha of 0.22 instead of poolLite.
                    int ci = CellOf(g.x, g.z); float sz = g.w;
                    EgQuad(cv[ci], cuv[ci], cc[ci], ct[ci], new Vector3(g.x, g.y + 0.23f, g.z), Vector3.right * sz, Vector3.forward * sz,
                        sz > GalHoldZ1 ? new Color(0.32f, 0.72f, 1f, 0.22f) : poolLite);
                }
                foreach (var n in gen.elfSentries)
                {
                    // A sentry gets a dense inner blob of radius 1.5 and a faint outer blob of 3.2
                    // raised by 0.2.
                    int ci = CellOf(n.x, n.z); var p = new Vector3(n.x, n.y, n.z);
                    EgBlob(cv[ci], cuv[ci], cc[ci], ct[ci], p, 1.5f, new Color(NarrIn, 0.88f, 1f, 0.75f));
                    EgBlob(cv[ci], cuv[ci], cc[ci], ct[ci], p + Vector3.up * 0.2f, 3.2f, new Color(0.35f, RollTime, 1f, 0.22f));
                }
                for (int i = 0; i < cv.Count; i++)
                {
                    var go = new GameObject("LuzElficaFalsa");
                    go.transform.SetParent(elfRoot, false);
                    var m = new Mesh { name = "LuzElficaFalsa" };
                    m.SetVertices(cv[i]); m.SetUVs(0, cuv[i]); m.SetColors(cc[i]); m.SetTriangles(ct[i], 0);
                    m.RecalculateBounds();
                    go.AddComponent<MeshFilter>().sharedMesh = m;
                    var mr = go.AddComponent<MeshRenderer>();
                    mr.sharedMaterial = mat; mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                    mr.receiveShadows = false; mr.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
                    mr.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
                    go.SetActive(false);
                    // The three lists stay index-aligned per cell (object, mesh, base colours).
                    // UpdateElfGlow and the scan rely on matching indices.
                    egCellGo.Add(go); egCellMesh.Add(m); egCellBase.Add(cc[i].ToArray());
                }
                // egSrc holds all sentries first, then all fruit trees. Slot indices below ns are
                // sentries. xyz is the light position and w is its range, and egSrcInt holds the
                // matching peak intensity.
                int ns = gen.elfSentries.Count, nt = gen.elfFruitTrees.Count;
                egSrc = new Vector4[ns + nt]; egSrcInt = new float[ns + nt];
                for (int i = 0; i < ns; i++)
                {
                    var n = gen.elfSentries[i];
                    egSrc[i] = new Vector4(n.x, n.y + 0.6f, n.z, 11f); egSrcInt[i] = 1.5f;
                }
                for (int i = 0; i < nt; i++)
                {
                    var t = gen.elfFruitTrees[i];
                    // Tree lights sit 1.2 below the tree point. Their range scales with t.w but is
                    // clamped between 9 and AltarTopR.
                    egSrc[ns + i] = new Vector4(t.x, t.y - 1.2f, t.z, Mathf.Clamp(t.w * RuneTrigger, 9f, AltarTopR)); egSrcInt[ns + i] = 1.3f;
                }
                // Four pooled point lights start disabled at zero intensity. A source of -1 marks
                // a free slot, which PickElfLights fills later.
                for (int l = 0; l < 4; l++)
                {
                    var lo = new GameObject("LuzElficaAzul"); lo.transform.SetParent(elfRoot, false);
                    var li = lo.AddComponent<Light>();
                    li.type = LightType.Point; li.color = new Color(NarrIn, 0.8f, 1f);
                    li.range = 10f; li.intensity = 0f; li.shadows = LightShadows.None;
                    li.renderMode = GfxPrefs.ForcePixelLights ? LightRenderMode.ForcePixel : LightRenderMode.Auto;
                    li.enabled = false;
                    egLights[l] = li; egLightSrc[l] = -1; egLightCur[l] = 0f;
                }
            }
            /// <summary>
            /// Standard smoothstep: 0 at or below e0, 1 at or above e1, with a cubic ease between.
            /// The midpoint x returns 0.5.
            /// </summary>
            static float EgSmooth(float e0, float e1, float x)
            {
                float t = Mathf.Clamp01((x - e0) / (e1 - e0));
                return t * t * (3f - 2f * t);
            }
            /// <summary>
            /// Per-frame update around the player position pp. The heavy distance work runs only on
            /// the egScan timer, while sway, light fades and motes run every frame from the lists
            /// that scan left behind.
            /// </summary>
            void UpdateElfGlow(Vector3 pp)
            {
                // egSrc stays null until BuildElfGlow has finished, so nothing here runs before a
                // build.
                if ((egSrc == null)) { return; }
                float dt = Time.deltaTime, t = Time.time;
                float e = Background.I != null ? Background.I.Night : 0f;
                // Quantizing to 1/64 steps means colours are re-uploaded only when the step
                // changes, not every frame. For example, night 0.365 gives (0.365-0.08)/0.57 =
                // 0.5, smoothstep 0.5, which is 32/64.
                float kTar = Mathf.Round(EgSmooth(0.08f, 0.65f, e) * 64f) / 64f;
                if (kTar != egK)
                {
                    egK = kTar;
                    for (int i = 0; i < egCellMesh.Count; i++)
                    {
                        var bsrc = egCellBase[i];
                        egColBuf.Clear();
                        // Alpha is rebuilt from the saved base colours, so repeated changes never
                        // compound. egColBuf is a shared scratch list, cleared before each mesh.
                        for (int j = 0; j < bsrc.Length; j++)
                        {
                            Color bc = bsrc[j];
                            bc.a *= kTar;
                            egColBuf.Add(bc);
                        }
                        egCellMesh[i].SetColors(egColBuf);
                    }
                    if (egHaloMesh != null && egHaloBase != null)
                    {
                        egColBuf.Clear();
                        for (int j = 0; j < egHaloBase.Length; j++)
                        {
                            Color bc = egHaloBase[j];
                            bc.a *= kTar;
                            egColBuf.Add(bc);
                        }
                        egHaloMesh.SetColors(egColBuf);
                    }
                }
                // --- triagem ocasional: o que pode aparecer e onde ficam as luzes
                egScan -= dt;
                // Resets the timer to AltarStepRise seconds. Visibility, near lists and light
                // slots therefore refresh at that interval, not every frame.
                if (egScan <= 0f)
                {
                    egScan = AltarStepRise;
                    egNearFruit.Clear(); egNearSentry.Clear();
                    for (int i = 0; i < egFruits.Count; i++)
                    {
                        var f = egFruits[i];
                        float dd = (f.pos - pp).sqrMagnitude;
                        // Fruit appear within 150 units, measured in 3D from the halo point. Their
                        // halos appear only while kTar is above zero. Only fruit within 80 units
                        // join egNearFruit for sway and motes.
                        bool show = dd < 150f * 150f;
                        if (show != f.shown) { f.shown = show; f.pivot.gameObject.SetActive(show); }
                        bool ho = show && kTar > 0f;
                        if (ho != f.haloOn) { f.haloOn = ho; f.halo.gameObject.SetActive(ho); }
                        if (dd < 80f * 80f) egNearFruit.Add(i);
                    }
                    var ns = gen.elfSentries;
                    for (int i = 0; i < ns.Count; i++)
                    {
                        float ex = ns[i].x - pp.x, ez = ns[i].z - pp.z;
                        // Sentry nearness uses horizontal distance only, with the same 80-unit
                        // radius.
                        if (ex * ex + ez * ez < 80f * 80f) egNearSentry.Add(i);
                    }
                    bool any = kTar > 0f;
                    for (int i = 0; i < egCellGo.Count; i++)
                    {
                        Vector3 c = egCellCenter[i];
                        float ex = c.x - pp.x, ez = c.z - pp.z;
                        // A cell mesh shows only at night and when its cell centre is within 280
                        // units horizontally. The activeSelf check avoids redundant SetActive
                        // calls.
                        bool sh = any && ex * ex + ez * ez < 280f * 280f;
                        if (egCellGo[i].activeSelf != sh) egCellGo[i].SetActive(sh);
                    }
                    PickElfLights(pp, kTar);
                }
                // --- Os frutos próximos balançam em duas frequências
                for (int i = 0; i < egNearFruit.Count; i++)
                {
                    var f = egFruits[egNearFruit[i]];
                    float ph = f.phase;
                    // Pitch mixes a slow swing with a faster sway at 15% strength. Roll uses a
                    // third frequency at 80% amplitude. Per-fruit phase keeps neighbours out of
                    // step.
                    float rx = Mathf.Sin(t * 0.9f + ph) * f.amp + Mathf.Sin(t * 2.3f + ph * 2.1f) * f.amp * 0.15f;
                    float rz = Mathf.Sin(t * 0.71f + ph * 1.3f) * f.amp * 0.8f;
                    // Yaw is fixed per fruit: phase times 57 turns the roughly 0 to 2π phase into
                    // 0 to about 358 degrees.
                    f.pivot.localRotation = Quaternion.Euler(rx, ph * 57f, rz);
                    if (f.haloOn)
                    {
                        // Halo pulse factor stays within 1±0.19, so 0.81 to 1.19 times haloS.
                        float s = 1f + 0.14f * Mathf.Sin(t * 1.6f + ph * 3f) + 0.05f * Mathf.Sin(t * 4.1f + ph);
                        f.halo.localScale = Vector3.one * (f.haloS * s);
                    }
                }
                // --- Luzes pontuais: fade por slot (troca de fonte num slot livre)
                for (int l = 0; l < 4; l++)
                {
                    var li = egLights[l]; if (li == null) { continue; }
                    int si = egLightSrc[l];
                    // A slot aims for its source's intensity scaled by the night factor. It aims
                    // for zero when unassigned or when GfxPrefs.Shadows is 0, so released lights
                    // fade out and do not snap off.
                    float tar = si >= 0 && GfxPrefs.Shadows > 0 ? egSrcInt[si] * kTar : 0f;
                    // Fades at 1.4 intensity per second. A sentry light going from 0 to 1.5 at
                    // full night takes about 1.07 seconds.
                    egLightCur[l] = Mathf.MoveTowards(egLightCur[l], tar, dt * 1.4f);
                    bool en = egLightCur[l] > 0.01f;
                    if (li.enabled != en) li.enabled = en;
                    // Flicker multiplies intensity by 0.94 to 1.0, offset per slot by l*1.9 so the
                    // four lights don't pulse together.
                    if (en) li.intensity = egLightCur[l] * (0.94f + 0.06f * Mathf.Sin(t * KPersp + l * 1.9f));
                }
                // --- Fadinhas: orçamento suave, só quando o jogador está perto de algo azul
                if (GfxPrefs.Particles <= 0 || (egNearFruit.Count == 0 && egNearSentry.Count == 0)) { egMoteAcc = 0f; return; }
                // Reaching here means particles are on and something is near. Fruit and sentry
                // counts weight the rate, and a dim night still gives the NarrOut fraction of it.
                float rate = (egNearFruit.Count * NormDmg + egNearSentry.Count * RollTime) * Mathf.Lerp(NarrOut, 1f, kTar);
                // The rate is capped at GlHalf per second and the accumulator at 4. A long frame
                // therefore spawns at most four motes, and the fractional remainder carries into
                // later frames.
                egMoteAcc = Mathf.Min(egMoteAcc + Mathf.Min(rate, GlHalf) * dt, 4f);
                if (egMoteAcc < 1f) { return; }
                // All motes for this frame are emitted inside one NetSync.Local() scope.
                using (var nw = NetSync.Local())
                    while (egMoteAcc >= 1f)
                    {
                        egMoteAcc -= 1f;
                        int total = egNearFruit.Count + egNearSentry.Count;
                        // One random draw over the combined lists. Values below the fruit count
                        // pick a fruit, and the rest index the sentries after subtracting that
                        // count.
                        int r = Random.Range(0, total);
                        if (r < egNearFruit.Count)
                        {
                            var f = egFruits[egNearFruit[r]];
                            Vector3 onp = Random.insideUnitSphere * 0.35f;
                            // A NarrOut share of fruit motes use the smaller, slower variant. Both
                            // fruit cases pass a second vector with negative y, while the sentry
                            // case passes positive y.
                            bool maga = Random.value < NarrOut;
                            Fx.Mote(
                                f.pos + onp,
                                new Vector3(Random.Range(-0.15f, 0.15f), maga ? -Random.Range(0.1f, AltarStepRise) : -Random.Range(NarrOut, 0.65f), Random.Range(-0.15f, 0.15f)),
                                maga ? new Color(0.92f, 1f, 1f) : new Color(0.72f, 0.95f, 1f),
                                new Color(0.35f, 0.75f, 1f, 0f),
                                maga ? Random.Range(0.06f, 0.1f) : Random.Range(0.09f, 0.15f),
                                Random.Range(3f, 5.5f),
                                maga ? -0.01f : 0.02f);
                        }
                        else
                        {
                            var n = gen.elfSentries[egNearSentry[r - egNearFruit.Count]];
                            Vector2 o = Random.insideUnitCircle * NarrIn;
                            Fx.Mote(
                                new Vector3(n.x + o.x, n.y + Random.Range(-0.2f, 0.5f), n.z + o.y),
                                new Vector3(Random.Range(-0.12f, 0.12f), Random.Range(NarrOut, 0.6f), Random.Range(-0.12f, 0.12f)),
                                new Color(0.78f, 0.97f, 1f), new Color(NarrOut, RollTime, 1f, 0f),
                                Random.Range(0.07f, 0.12f), Random.Range(2.5f, 4f), -0.03f);
                        }
                    }
            }
            /// <summary>
            /// Finds the light sources nearest pp and reassigns the four slots. Slots whose source
            /// dropped out are released, and new sources go only to slots that are free and already
            /// faded.
            /// </summary>
            void PickElfLights(Vector3 pp, float k)
            {
                // Resets the ranked list. When it is dark-free day or shadows are off, the list
                // stays all -1, so every slot is released and fades out.
                for (int i = 0; i < egBest.Length; i++) { egBest[i] = -1; egBestD[i] = float.MaxValue; }
                if (k > 0f && GfxPrefs.Shadows > 0)
                    for (int i = 0; i < egSrc.Length; i++)
                    {
                        float ex = egSrc[i].x - pp.x, ey = egSrc[i].y - pp.y, ez = egSrc[i].z - pp.z;
                        float d = ex * ex + ey * ey + ez * ez;
                        // Skips sources beyond 70 units in 3D, and any no closer than the current
                        // worst entry in the ranked list.
                        if (d > 70f * 70f || d >= egBestD[egBest.Length - 1]) continue;
                        int j = egBest.Length - 1;
                        // Insertion step: worse entries shift down one place so the list stays
                        // sorted nearest first. The last entry falls off.
                        while (j > 0 && egBestD[j - 1] > d) { egBest[j] = egBest[j - 1]; egBestD[j] = egBestD[j - 1]; j--; }
                        egBest[j] = i; egBestD[j] = d;
                    }
                // Releases a slot whose source is no longer ranked. Its light then fades toward
                // zero in UpdateElfGlow.
                for (int s = 0; s < 4; s++)
                {
                    int cur = egLightSrc[s];
                    if (cur < 0) { continue; }
                    bool keep = false;
                    for (int j = 0; j < egBest.Length; j++) if (egBest[j] == cur) { keep = true; break; }
                    if (!keep) { egLightSrc[s] = -1; }
                }
                // Walks the four nearest ranked sources. The break on -1 works because filled
                // entries always precede empty ones.
                for (int j = 0; j < 4; j++)
                {
                    int src = egBest[j];
                    // A source already in a slot keeps it. If no slot is free and faded, the
                    // source waits for the next scan.
                    if (src < 0) break;
                    bool already = false;
                    for (int s = 0; s < 4; s++) if (egLightSrc[s] == src) { already = true; break; }
                    if (already) continue;
                    for (int s = 0; s < 4; s++)
                    {
                        var li = egLights[s]; if (li == null) { continue; }
                        if (egLightSrc[s] >= 0 || egLightCur[s] > 0.02f) { continue; } // ainda apagando — não rouba o slot
                        egLightSrc[s] = src;
                        li.transform.position = new Vector3(egSrc[src].x, egSrc[src].y, egSrc[src].z);
                        li.range = egSrc[src].w;
                        var rm = GfxPrefs.ForcePixelLights ? LightRenderMode.ForcePixel : LightRenderMode.Auto;
                        if (li.renderMode != rm) li.renderMode = rm;
                        break;
                    }
                }
            }
            void ElfServiceSpot(ElfSpot s)
            {
                // Seeds the NPC look from the spot's kind and rounded position, so a given spot
                // produces the same look on every rebuild.
                var r = new System.Random(s.kind * 977 + Mathf.RoundToInt(s.pos.x * 3f) + Mathf.RoundToInt(s.pos.z * 7f));
                switch (s.kind)
                {
                    case ElfSvc.Stylist:
                    {
                        var lk = ElfNpcLook(r, 1);
                        lk.hairStyle = 61; lk.hairO = C("f2d16b"); lk.outfitStyle = 29; lk.outfitO = C("f8f4ec");
                        lk.accentO = C("ff9ac0"); lk.accessory = 35; lk.eyeO = C(""); lk.makeup = 3;
                        ElfNpc("Estilista Elandriel", "Boutique e guarda-roupa", s, lk,
                            () => OpenSvcBoutique("Estilista Elandriel", C("ff9ac0"), ElfStylistText)).fixedFacing = true;
                        // Widens the last entry in interactables. This must run straight after
                        // ElfNpc, with nothing appended in between.
                        interactables[interactables.Count - 1].radius = 4f;
                        break;
                    }
                    case ElfSvc.Smith:
                    {
                        var lk = ElfNpcLook(r, 0);
                        lk.hairStyle = 62; lk.hairO = C(""); lk.outfitStyle = 14; lk.outfitO = C("");
                        lk.accentO = C("e2b65a"); lk.accessory = 0; lk.eyeO = C(""); lk.bodyBuild = 1;
                        ElfNpc("Ferreiro Thalindor", "Mestre Ferreiro", s, lk,
                            () => OpenSvcSmith("Ferreiro Thalindor", C(""), ElfSmithText));
                        break;
                    }
                    case ElfSvc.Runes:
                    {
                        var lk = ElfNpcLook(r, 1);
                        lk.hairStyle = 63; lk.hairO = C("e8edf5"); lk.outfitStyle = 3; lk.outfitO = C("");
                        lk.accentO = C("7fe0ff"); lk.accessory = 33; lk.eyeO = C("63e6ff");
                        ElfNpc("Mestra Aelyndra", "Mestra das Runas", s, lk,
                            () => OpenSvcRunes("Mestra Aelyndra", C("7fe0ff"), ElfRuneText));
                        break;
                    }
                    case ElfSvc.Archivist:
                    {
                        var lk = ElfNpcLook(r, 0);
                        lk.hairStyle = 64; lk.hairO = C(""); lk.outfitStyle = 7; lk.outfitO = C("");
                        lk.accentO = C("e2b65a"); lk.accessory = 34; lk.eyeO = C("");
                        ElfNpc("Guardião Caerandil", "Armazém", s, lk,
                            () => OpenSvcStorage("Guardião Caerandil", C("d9b75a"), ElfStorageText));
                        break;
                    }
                    case ElfSvc.Anvil:
                    {
                        // face is a point 1.35 ahead along the spot's yaw. The lambda captures at
                        // and face, and the submode is built only when the player uses the anvil.
                        Vector3 at = s.pos, face = s.pos + Quaternion.Euler(0f, s.yaw, 0f) * Vector3.forward * 1.35f;
                        interactables.Add(new Interactable { pos = at, radius = 1.9f, prompt = "Bigorna: forjar armas e armaduras", use = () => EnterSvcSubmode(owner => owner.svcSub = new AnvilSub(owner, at, face)) });
                        break;
                    }
                    case ElfSvc.RuneTable:
                    {
                        // Same pattern as the anvil with a 1.45 offset, plus a crystal 2 units
                        // above the table.
                        Vector3 at = s.pos, face = s.pos + Quaternion.Euler(0f, s.yaw, 0f) * Vector3.forward * 1.45f;
                        interactables.Add(new Interactable { pos = at, radius = 2.3f, prompt = "Mesa rúnica: gravar runas", use = () => EnterSvcSubmode(owner => owner.svcSub = new RuneSub(owner, at, face)) });
                        SvcCrystal(elfRoot, at + Vector3.up * 2f, NarrIn, C("7fe0ff"), C("eaffff"));
                        break;
                    }
                    case ElfSvc.Mirror:
                    {
                        var at = s.pos;
                        interactables.Add(new Interactable { pos = at, radius = RuneTrigger, prompt = "Olhar no espelho (mudar o visual)", use = OpenWardrobe });
                        break;
                    }
                    case ElfSvc.Chest:
                        interactables.Add(new Interactable { pos = s.pos, radius = 2f, prompt = "Abrir o armazém", use = OpenStorage });
                        break;
                    case ElfSvc.Crystal:
                        SvcCrystal(elfRoot, s.pos, 1.3f, C("7fe0ff"), C("ffe08a"));
                        break;
                    case ElfSvc.Light:
                    {
                        var go = new GameObject("LuzOficio"); go.transform.SetParent(elfRoot, false);
                        go.transform.position = s.pos;
                        // A standalone light not in the pool: always on, with its range taken from
                        // the spot's height.
                        var li = go.AddComponent<Light>(); li.type = LightType.Point; li.intensity = 1.6f; li.range = s.height;
                        // An empty label falls back to a default warm colour. Otherwise the label
                        // is read as the colour hex.
                        li.color = C(string.IsNullOrEmpty(s.label) ? "ffe2b0" : s.label); li.shadows = LightShadows.None;
                        break;
                    }
                }
            }
    }
}
