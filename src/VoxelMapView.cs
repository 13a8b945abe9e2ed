using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>Mapa voxel (diorama): o relevo do mundo em blocos, desenhado num RenderTexture dentro de um retângulo da GUI.
    /// Camada BASE = o mundo inteiro de uma vez, num grid 320², amostrado em segundo plano, mais a camada de Valhar a partir do mapa do reino.
    /// Em cima, uma camada DETALHE por vista, refeita em memória conforme o zoom aperta. Ao trocar de zoom nada pisca: a camada base sempre cobre,
    /// e o detalhe aparece em cima quando chega.
    /// Câmera em perspectiva com o pitch da vista, longe do mundo (Origin), renderizando só as camadas do mapa.</summary>
    public class VoxelMapView
    {
        /// <summary>
        /// Always reads false, and assignments are ignored.
        /// </summary>
        public static bool Enabled { get => false; set { } }
        private const int BaseLayer = 30; // a camada base do mapa; a detalhe uma por vista (29-n)

        private static readonly List<VoxelMapView> views = new();

        /// <summary>
        /// The map geometry sits 60000 units below the world origin, so the map cameras and the
        /// game world do not overlap in space. Every map position is this origin plus a world x/z.
        /// </summary>
        private static readonly Vector3 Origin = new(0f, -60000f, 0f);
        private static readonly Color Bg = new(42f / 255f, 110f / 255f, 176f / 255f, 1f);
        private static Material mat;
        private static Lod baseMain, baseValhar;
        private static WorldGen baseGen;
        private static volatile int baseState;
        private static float[] bH;
        private static Color32[] bC;
        private static byte[] bK;
        private static int bN;
        private static float bX0, bZ0, bStep;
        private static float exagNow = 10f;

        private static readonly List<Vector3> v = new();
        private static readonly List<Color32> vc = new();
        private static readonly List<int> tri = new();

        private readonly string name;
        private readonly int res; // grade da detalhe
        private readonly int layer;
        private readonly float coverK; // quanto da faixa visível (viewW) a detalhe cobre
        private readonly float pitch; // inclinação de câmera
        private Transform camT;
        private Camera camB, camD;
        private RenderTexture rt;

        // detalhe em memória: volta à refeita, de onde a vista olha (centro) até onde o zoom pede (span·K)
        private WorldGen dGen;
        private float dSpan;
        private volatile int state;
        private float pX0, pZ0, pStep, pSpan;
        private int pN;
        private float[] pH;
        private Color32[] pC;
        private byte[] pK;
        private WorldGen pGen;

        // estado da última desenhada
        private readonly Lod detail = new Lod();
        private Rect lastRect;
        private Vector2 center; // centro visível, referência da detalhe
        private int lastFrame = -10;
        private float viewW = 1f;
        private static bool noEdge; // bake de uma região interior: aresta fora da região não é parede (ver Lv)

        public VoxelMapView(string name, int res, float coverK, float pitch)
        {
            this.name = name; this.res = res; this.coverK = coverK; this.pitch = pitch;
            // The base layer is 30, and each view gets its own detail layer counting down: the
            // first view uses 29, the next 28. That lets each detail camera render only its own
            // view's mesh.
            layer = 29 - views.Count;
            views.Add(this);
        }

        private static Lod NewLod(string name, int layer)
        {
            if (mat == null)
            {
                var sh = Resources.Load<Shader>("DrazzygMapVoxel");
                mat = new Material(sh != null && sh.isSupported ? sh : Shader.Find("Unlit/Color")) { hideFlags = HideFlags.HideAndDontSave };
            }
            var go = new GameObject("MapaVoxel_" + name) { layer = layer };
            Object.DontDestroyOnLoad(go);
            go.transform.position = Origin;
            var rend = go.AddComponent<MeshRenderer>();
            rend.sharedMaterial = mat;
            rend.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            rend.receiveShadows = false;
            var mesh = new Mesh { name = "MapaVoxel_" + name, indexFormat = UnityEngine.Rendering.IndexFormat.UInt32 };
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            return new Lod { t = go.transform, mesh = mesh };
        }

        private void Ensure()
        {
            if (camT != null) return;
            if (baseMain == null) { baseMain = NewLod("base", BaseLayer); baseValhar = NewLod("valhar", BaseLayer); }
            var dl = NewLod("detalhe_" + name, layer);
            detail.t = dl.t; detail.mesh = dl.mesh;
            var box = new GameObject("CameraMapa_" + name);
            Object.DontDestroyOnLoad(box);
            camT = box.transform;
            camB = box.AddComponent<Camera>();
            camB.enabled = false;
            camB.cullingMask = 1 << BaseLayer;
            camB.clearFlags = CameraClearFlags.SolidColor;
            camB.backgroundColor = Bg;
            camB.fieldOfView = 30f;
            camB.allowHDR = false;
            camB.depth = -60f;
            var rc = new GameObject("CameraDetalhe");
            rc.transform.SetParent(camT, false);
            camD = rc.AddComponent<Camera>();
            camD.enabled = false;
            camD.cullingMask = 1 << layer;
            // The detail camera clears only depth and renders after the base camera (depth -59 >
            // -60), so it draws over the base image.
            camD.clearFlags = CameraClearFlags.Depth;
            camD.fieldOfView = 30f;
            camD.allowHDR = false;
            camD.depth = -59f;
            box.AddComponent<VoxelMapCamOff>().view = this;
        }

        /// <summary>
        /// A view counts as visible if it was drawn within the last two frames. That covers GUI
        /// frames where Draw runs late.
        /// </summary>
        public bool Visible => Time.frameCount - lastFrame <= 2;

        /// <summary>A vista parou de desenhar mapa: desliga as câmeras.</summary>
        public void Off()
        {
            if (camB != null && camB.enabled) camB.enabled = false;
            if (camD != null && camD.enabled) camD.enabled = false;
        }

        /// <summary>Exagero do relevo segue o vão visível: span·0,045/90, entre 1,3 e 22.</summary>
        private static float ExagFor(float span) => Mathf.Clamp(span * 0.045f / 90f, 1.3f, 22f);

        /// <summary>Desenha o mapa (base + detalhe por cima) dentro de r; o chamador pinta as marcas por cima.
        /// Devolve false enquanto a base ainda não está pronta.</summary>
        public bool Draw(WorldGen gen, Rect r, Vector2 c, float vw)
        {
            if (gen == null) return false;
            Ensure();
            // Map layers are 27 to 30, which is 0xF shifted left by 27. The main camera's mask is
            // cleared on every Draw, so the map never shows in the world view, even if something
            // else resets that mask.
            if (Camera.main != null) Camera.main.cullingMask &= ~(0xF << 27); // o mapa (camadas 27–30) nunca aparece na câmera do mundo principal
            center = c; viewW = Mathf.Max(20f, vw); lastRect = r; lastFrame = Time.frameCount;
            EnsureBase(gen);
            if (state == 2) ApplyDetail();
            // A detail mesh baked from a different generator is dropped at once, without waiting
            // for a rebuild.
            if (detail.has && !ReferenceEquals(dGen, gen)) detail.has = false;
            WantDetail(gen);
            if (!baseMain.has) return false;
            // exagero atual segue o zoom suave (lerp curto)
            float want = ExagFor(viewW * coverK);
            // Exponential smoothing that does not depend on frame rate. At 60 fps, each frame
            // moves about 9.5% of the way toward the target.
            exagNow = Mathf.Lerp(exagNow, want, 1f - Mathf.Exp(-Time.unscaledDeltaTime * 6f));
            Vector3 ls = new Vector3(1f, exagNow, 1f);
            baseMain.t.localScale = ls; baseValhar.t.localScale = ls; detail.t.localScale = ls;
            // The render texture is sized in GUI-scaled pixels, with at least 64 on each side.
            int w = Mathf.Max(64, Mathf.RoundToInt(r.width * Gui.Scale)), h = Mathf.Max(64, Mathf.RoundToInt(r.height * Gui.Scale));
            if (rt == null || rt.width != w || rt.height != h)
            {
                if (rt != null) rt.Release();
                rt = new RenderTexture(w, h, 24, RenderTextureFormat.ARGB32) { antiAliasing = 4, name = "MapaVoxelRT" };
                rt.Create();
                camB.targetTexture = rt;
                camD.targetTexture = rt;
            }
            camB.aspect = camD.aspect = r.width / Mathf.Max(1f, r.height);
            PlaceCamera();
            camB.enabled = true;
            bool usable = DetailUsable();
            camD.enabled = usable;
            // The texture is drawn only during Repaint, or when there is no GUI event. Layout
            // passes would otherwise draw it twice.
            if (Event.current == null || Event.current.type == EventType.Repaint)
                GUI.DrawTexture(r, rt, ScaleMode.StretchToFill, false);
            return true;
        }

        /// <summary>A detalhe em memória deve aparecer: pronta, zoom dentro da janela útil dela (acima de dSpan*0,4 e abaixo de dSpan*1,12)
        /// e cobrindo o centro visível.</summary>
        private bool DetailUsable() => detail.has && dSpan > 0f && viewW * coverK > dSpan * 0.4f && viewW * coverK < dSpan * 1.12f && detail.Contains(center.x, center.y);

        /// <summary>Y do solo no mundo: detalhe se usável, senão base, senão Valhar.</summary>
        private float GroundY(float x, float z)
        {
            if (DetailUsable() && detail.Contains(x, z)) return detail.Y(x, z) * exagNow;
            if (baseMain.Contains(x, z)) return baseMain.Y(x, z) * exagNow;
            if (baseValhar.Contains(x, z)) return baseValhar.Y(x, z) * exagNow;
            return 0f;
        }

        /// <summary>Câmera no mapa: alvo no terreno do centro visível, distância pela faixa horizontal viewW.</summary>
        private void PlaceCamera()
        {
            Vector3 tgt = new Vector3(center.x, GroundY(center.x, center.y), center.y); // exatamente o centro visível: projeção e origem da detalhe na mesma referência
            // Turns the vertical FOV into a horizontal one. The distance then makes viewW fill the
            // width exactly. Example: FOV 30 and aspect 1 give dist ≈ 1.87·viewW.
            float vf = 2f * Mathf.Atan(Mathf.Tan(camB.fieldOfView * Mathf.Deg2Rad * 0.5f) * camB.aspect);
            float dist = viewW * 0.5f / Mathf.Tan(vf * 0.5f);
            Quaternion rot = Quaternion.Euler(pitch, 0f, 0f);
            camT.position = Origin + tgt - rot * Vector3.forward * dist;
            camT.rotation = rot;
            float near = Mathf.Max(0.3f, dist * 0.04f);
            float far = dist * 8f + 6000f;
            camB.nearClipPlane = camD.nearClipPlane = near;
            // The far plane stays at least 50000 beyond 3·dist, so the whole base slab stays in
            // range even when zoomed out.
            camB.farClipPlane = camD.farClipPlane = Mathf.Max(far, dist * 3f + 50000f);
        }

        /// <summary>Projeta pro canvas da vista=r (quem chama passa o mesmo retângulo do Draw) com a mesma câmera.</summary>
        public static bool TryProject(Rect r, Vector3 w, out Vector2 p, out bool inside)
        {
            p = default; inside = false;
            foreach (var v in views)
            {
                if (!v.Visible || v.lastRect != r || v.camB == null || baseMain == null || !baseMain.has) continue;
                // The point is lifted two exaggerated units above the ground so markers sit on top
                // of the blocks.
                Vector3 q = Origin + new Vector3(w.x, v.GroundY(w.x, w.z) + 2f * exagNow, w.z);
                var vp = v.camB.WorldToViewportPoint(q);
                // Points behind the camera are sent far off-screen rather than mirrored.
                p = vp.z > 0f ? new Vector2(r.x + vp.x * r.width, r.y + (1f - vp.y) * r.height) : new Vector2(-99999f, -99999f);
                inside = vp.z > 0f && vp.x >= 0f && vp.x <= 1f && vp.y >= 0f && vp.y <= 1f;
                return true;
            }
            return false;
        }

        /// <summary>Inverso da mesma câmera (ray no plano do chão do centro). world.x|z.</summary>
        public static bool TryUnproject(Rect r, Vector2 s, out Vector2 world)
        {
            world = default;
            foreach (var v in views)
            {
                if (!v.Visible || v.lastRect != r || v.camB == null || baseMain == null || !baseMain.has) continue;
                var ray = v.camB.ViewportPointToRay(new Vector3((s.x - r.x) / r.width, 1f - (s.y - r.y) / r.height, 0f));
                // The ray is intersected with the flat ground height at the view centre. On
                // slopes, clicks away from the centre are off by the relief.
                float groundY = Origin.y + v.GroundY(v.center.x, v.center.y);
                if (Mathf.Abs(ray.direction.y) < 0.0001f) return false;
                float t = (groundY - ray.origin.y) / ray.direction.y;
                // A hit behind the ray's origin has no valid world point.
                if (t <= 0f) return false;
                Vector3 p = ray.origin + ray.direction * t - Origin;
                world = new Vector2(p.x, p.z);
                return true;
            }
            return false;
        }

        // ---- base: WorldGen.SampleVoxelMap no mundo inteiro + Valhar a partir do mapa do reino

        private static void EnsureBase(WorldGen gen)
        {
            // Results are turned into meshes here on the main thread, because Mesh calls cannot
            // run inside the task.
            if (baseState == 2) ApplyBase();
            if (baseState != 0 || (ReferenceEquals(baseGen, gen) && baseMain.has)) return;
            baseGen = gen;
            baseMain.has = false; baseValhar.has = false;
            bN = 320; bStep = (float)WorldGen.Size / bN; bX0 = -WorldGen.Half; bZ0 = -WorldGen.Half;
            // New arrays are made for every base bake. ApplyBase drops them after building.
            int n = bN; bH = new float[n * n]; bC = new Color32[n * n]; bK = new byte[n * n];
            baseState = 1;
            float x0 = bX0, z0 = bZ0, st = bStep; float[] h = bH; Color32[] c = bC; byte[] k = bK;
            System.Threading.Tasks.Task.Run(() =>
            {
                try { gen.SampleVoxelMap(x0, z0, st, n, h, c, k); }
                catch (System.Exception ex) { Debug.LogWarning("[Draziland] mapa voxel (base): " + ex.Message); }
                // The flag is set to 2 even after an exception, so ApplyBase still runs and builds
                // from whatever the arrays hold.
                baseState = 2;
            });
        }

        private static void ApplyBase()
        {
            baseState = 0;
            if (baseGen == null || bH == null) return;
            BuildLod(baseMain, bH, bC, bK, bN, bX0, bZ0, bStep, ExagFor(bN * bStep));
            bH = null; bC = null; bK = null;
            // Valhar is only added on top of the base when the generator's realm is 0.
            if (baseGen.realm == 0) BuildValhar();
        }

        /// <summary>Valhar: mapa do reino esticado sobre o retângulo de Valhar no Drazyg; azul = água, o resto vira elevação pela luminância.</summary>
        private static void BuildValhar()
        {
            var tex = RealmMapCache.Get(1);
            if (tex == null) return;
            Rect vr = WorldMode.ValharRectOnDrazyg;
            int s = 160;
            float vstep = vr.width / s;
            float[] h = new float[s * s]; Color32[] c = new Color32[s * s]; byte[] kind = new byte[s * s];
            for (int z = 0; z < s; z++)
                for (int x = 0; x < s; x++)
                {
                    var p = tex.GetPixelBilinear((x + 0.5f) / s, (z + 0.5f) / s);
                    int i = z * s + x;
                    // A pixel counts as water when blue clearly beats red and roughly matches
                    // green. Bright blue-green pixels become shallow water (1), the rest deep
                    // water (2).
                    if (p.b > p.r + 0.12f && p.b > p.g - 0.02f)
                    {
                        kind[i] = p.b > 0.6f && p.g > 0.55f ? (byte)1 : (byte)2; // raso claro / funda escuro
                        h[i] = 0f;
                        c[i] = kind[i] == 2 ? new Color32(42, 110, 176, 255) : new Color32(86, 170, 220, 255);
                    }
                    else
                    {
                        float lum = p.r * 0.3f + p.g * 0.55f + p.b * 0.15f;
                        kind[i] = 0;
                        // Height comes from luminance. Example: lum 0.8 gives (0.8-0.3)·60 = 30.
                        // The result is clamped to 1.5..40, so land never drops to water level.
                        h[i] = Mathf.Clamp((lum - 0.3f) * 60f, 1.5f, 40f);
                        p.a = 1f;
                        c[i] = p;
                    }
                }
            // This uses the base's exaggeration, not its own, so Valhar's levels line up with the
            // main base mesh.
            BuildLod(baseValhar, h, c, kind, s, vr.x, vr.y, vstep, ExagFor(bN * bStep));
        }

        // ---- bake (thread) e malha: blocos sobre grade regular, paredes só pra baixo

        /// <summary>Pede uma nova detalhe em segundo plano quando o zoom sai da faixa dela ou o centro sai da área coberta.</summary>
        private void WantDetail(WorldGen gen)
        {
            // Only one detail bake runs at a time. While state is 1 or 2, the buffers belong to
            // the task or are waiting for ApplyDetail.
            if (state != 0) return;
            float span = viewW * coverK;
            if (span > WorldGen.Size * 0.7f) return; // vão grande: a base já cobre, detalhe só comeria polígono
            if (detail.has && ReferenceEquals(dGen, gen))
            {
                // Rebuilding starts once the span leaves 0.6 to 1.05 of the baked span. The old
                // detail still shows across the wider 0.4 to 1.12 window in DetailUsable, so the
                // view has something to draw while the new bake runs.
                bool band = span > dSpan * 0.6f && span < dSpan * 1.05f;
                // The coverage check leans forward in +z: 0.3·viewW behind the centre and
                // 0.9·viewW ahead. This matches the bake origin at centre minus 0.3·span, because
                // the tilted camera sees farther ahead than behind.
                bool centered = center.x - viewW * 0.6f >= detail.x0 && center.x + viewW * 0.6f <= detail.x0 + detail.n * detail.step
                             && center.y - viewW * 0.3f >= detail.z0 && center.y + viewW * 0.9f <= detail.z0 + detail.n * detail.step;
                if (band && centered) return;
            }
            // The step never goes below 1 unit. At close zoom the grid keeps covering res units
            // instead of shrinking further. Example: res 200 and span 100 give step 1 and pSpan
            // 200.
            pN = res; pStep = Mathf.Max(1f, span / res); pSpan = pStep * res;
            pX0 = center.x - pSpan * 0.5f; pZ0 = center.y - pSpan * 0.3f; pGen = gen;
            int n = pN;
            // Buffers are reused when the size matches. This is only reached with state 0, when no
            // task is writing them.
            if (pH == null || pH.Length != n * n) { pH = new float[n * n]; pC = new Color32[n * n]; pK = new byte[n * n]; }
            state = 1;
            float x0 = pX0, z0 = pZ0, st = pStep; float[] h = pH; Color32[] c = pC; byte[] k = pK;
            System.Threading.Tasks.Task.Run(() =>
            {
                try { gen.SampleVoxelMap(x0, z0, st, n, h, c, k); }
                catch (System.Exception ex) { Debug.LogWarning("[Draziland] mapa voxel: " + ex.Message); }
                state = 2;
            });
        }

        private void ApplyDetail()
        {
            // state is reset first, so WantDetail can queue the next bake in the same Draw.
            state = 0;
            if (pGen == null) return;
            pGen.VoxelMapOverlay(pX0, pZ0, pStep, pN, pH, pC, pK);
            // Detail meshes have no border walls. This lets them sit on top of the base without a
            // cliff around their edge.
            BuildLod(detail, pH, pC, pK, pN, pX0, pZ0, pStep, ExagFor(pSpan), false);
            dGen = pGen;
            dSpan = pSpan;
        }

        private static void BuildLod(Lod lod, float[] h, Color32[] col, byte[] kind, int n, float x0, float z0, float step, float exag, bool edgeWalls = true)
        {
            // One height level equals step/exag world units, so blocks stay roughly cubic after
            // the vertical scale is applied. Example: step 10 and exag 10 give yUnit 1 and lmax 1.
            // Water then sits at level 1, and land is at least level 2.
            float yUnit = step / exag;
            int lmax = Mathf.RoundToInt(1f / yUnit);
            var lvl = new int[n * n];
            int minL = int.MaxValue;
            for (int i = 0; i < lvl.Length; i++)
            {
                // Water (kind != 0) is flattened to lmax. Land is forced at least one level above
                // it, so a coast always shows a step.
                int l = kind[i] == 0 ? Mathf.Max(lmax + 1, Mathf.RoundToInt(h[i] / yUnit)) : lmax;
                lvl[i] = l;
                if (l < minL) minL = l;
            }
            // Border walls drop to two levels below the lowest cell. This gives the diorama a
            // visible base under the whole slab.
            int baseL = minL - 2;
            // noEdge is static and set per build, so BuildLod and Lv must run on a single thread.
            // It is only called from ApplyBase and ApplyDetail on the main thread.
            noEdge = !edgeWalls;
            v.Clear(); vc.Clear(); tri.Clear();
            for (int z = 0; z < n; z++)
                for (int x = 0; x < n; x++)
                {
                    int i = z * n + x;
                    int L = lvl[i];
                    float x0q = x0 + x * step, x1q = x0 + (x + 1) * step, z0q = z0 + z * step, z1q = z0 + (z + 1) * step;
                    float y1 = L * yUnit;
                    Color col0 = col[i];
                    // Land gets a ±3% checkerboard so flat runs of blocks stay readable. Water
                    // gets a soft ±2% sine ripple instead.
                    float parity = ((x + z) & 1) == 0 ? 1.03f : 0.97f;
                    if (kind[i] != 0) parity = 1f + Mathf.Sin(x * 0.7f + z * 1.3f) * 0.02f;
                    col0 *= parity;
                    // The neighbours at x-1 and z+1 are the ones toward the viewer. If either is
                    // taller, this top is shaded by 0.85.
                    int front = Mathf.Max(Lv(lvl, n, x - 1, z, baseL), Lv(lvl, n, x, z + 1, baseL));
                    if (front > L && front != int.MaxValue) col0 *= 0.85f;
                    col0.a = 1f;
                    Quad(new Vector3(x0q, y1, z0q), new Vector3(x0q, y1, z1q), new Vector3(x1q, y1, z1q), new Vector3(x1q, y1, z0q), col0);
                    Color side = Color.Lerp(col0, new Color(0.36f, 0.27f, 0.20f), kind[i] == 0 ? 0.35f : 0f);
                    // Each wall direction gets a fixed light factor, from 0.86 down to 0.6, which
                    // fakes a light direction. Walls only go down to a lower neighbour, so no wall
                    // is built twice.
                    Side(lvl, n, x, z - 1, baseL, L, yUnit, new Vector3(x1q, 0f, z0q), new Vector3(x0q, 0f, z0q), side * 0.86f);
                    Side(lvl, n, x + 1, z, baseL, L, yUnit, new Vector3(x1q, 0f, z1q), new Vector3(x1q, 0f, z0q), side * 0.74f);
                    Side(lvl, n, x - 1, z, baseL, L, yUnit, new Vector3(x0q, 0f, z0q), new Vector3(x0q, 0f, z1q), side * 0.66f);
                    Side(lvl, n, x, z + 1, baseL, L, yUnit, new Vector3(x0q, 0f, z1q), new Vector3(x1q, 0f, z1q), side * 0.6f);
                }
            lod.mesh.Clear();
            lod.mesh.SetVertices(v);
            lod.mesh.SetColors(vc);
            lod.mesh.SetTriangles(tri, 0);
            lod.mesh.RecalculateBounds();
            lod.x0 = x0; lod.z0 = z0; lod.step = step; lod.n = n; lod.yUnit = yUnit; lod.level = lvl; lod.has = true;
        }

        /// <summary>
        /// Cells outside the grid count as baseL, which makes walls at the border. In noEdge mode
        /// they return int.MaxValue instead, so Side skips them (nL &gt;= L) and the front shading
        /// ignores them.
        /// </summary>
        private static int Lv(int[] lvl, int n, int x, int z, int baseL) => x < 0 || z < 0 || x >= n || z >= n ? (noEdge ? int.MaxValue : baseL) : lvl[z * n + x];

        private static void Side(int[] lvl, int n, int nx, int nz, int baseL, int L, float yUnit, Vector3 a, Vector3 b, Color c)
        {
            int nL = Lv(lvl, n, nx, nz, baseL);
            if (nL >= L) return;
            float y1 = L * yUnit, y0 = nL * yUnit;
            c.a = 1f;
            Color cb = c * 0.82f; cb.a = 1f; // pé da parede mais escuro
            int s = v.Count;
            v.Add(new Vector3(a.x, y0, a.z)); vc.Add(cb);
            v.Add(new Vector3(a.x, y1, a.z)); vc.Add(c);
            v.Add(new Vector3(b.x, y1, b.z)); vc.Add(c);
            v.Add(new Vector3(b.x, y0, b.z)); vc.Add(cb);
            tri.Add(s); tri.Add(s + 1); tri.Add(s + 2); tri.Add(s); tri.Add(s + 2); tri.Add(s + 3);
        }

        private static void Quad(Vector3 a, Vector3 b, Vector3 c, Vector3 d, Color col)
        {
            int s = v.Count;
            Color32 c32 = col;
            v.Add(a); v.Add(b); v.Add(c); v.Add(d);
            vc.Add(c32); vc.Add(c32); vc.Add(c32); vc.Add(c32);
            tri.Add(s); tri.Add(s + 1); tri.Add(s + 2); tri.Add(s); tri.Add(s + 2); tri.Add(s + 3);
        }

        private class Lod
        {
            public Transform t;
            public Mesh mesh;
            public float x0, z0, step, yUnit;
            public int n;
            public int[] level;
            public bool has;
            /// <summary>
            /// The range is half-open on the far edges, so a point on a shared border belongs to
            /// exactly one cell.
            /// </summary>
            public bool Contains(float x, float z) => has && x >= x0 && z >= z0 && x < x0 + n * step && z < z0 + n * step;
            public float Y(float x, float z)
            {
                // Clamped so points just outside the grid still read the nearest border cell.
                int col = Mathf.Clamp(Mathf.FloorToInt((x - x0) / step), 0, n - 1), row = Mathf.Clamp(Mathf.FloorToInt((z - z0) / step), 0, n - 1);
                return level[row * n + col] * yUnit;
            }
        }
    }

    /// <summary>Desliga as câmeras do mapa no LateUpdate quando a vista deixou de desenhar; o Draw as religa.</summary>
    public class VoxelMapCamOff : MonoBehaviour
    {
        public VoxelMapView view;
        private void LateUpdate()
        {
            // Runs after the frame's GUI may have drawn. Cameras for views that stopped drawing
            // are turned off, so they do not keep rendering.
            if (view != null && !view.Visible) view.Off();
        }
    }
}
