/*
 * Renders a small 3D block model of the nearby terrain into a render texture and draws it in the
 * GUI, as either a corner minimap or a full map. Draw runs each GUI frame: it applies a finished
 * background terrain sample, starts a new sample on a worker task when the view leaves the cached
 * grid, rebuilds the mesh when data or exploration changes, then aims a private camera and shows
 * its texture. Each instance keeps its mesh and camera far below the world on its own layer.
 * Static helpers convert points to and from the rect a map was last drawn in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;

namespace SelvaNex
{
    public class CubeMap
    {
        public static bool Enabled = true;
        /// <summary>
        /// Every constructed map registers here so the static projection helpers can find the one
        /// drawn into a given rect.
        /// </summary>
        static readonly List<CubeMap> maps = new List<CubeMap>();
        /// <summary>
        /// Shared by all instances and created once in Ensure.
        /// </summary>
        static Material mat;
        readonly string name; readonly int layer; readonly bool corner;
        Vector3 origin; Transform root, camT; Camera cam; RenderTexture rt;
        Mesh mesh; MeshRenderer mr; MaterialPropertyBlock mpb;
        int n; float step, wx0, wz0;
        float[] sH; Color32[] sC; byte[] sK;
        /// <summary>
        /// Sampling handshake with the worker task: 0 idle, 1 sampling, 2 result ready for
        /// ApplySample on the main thread.
        /// </summary>
        volatile int state;
        /// <summary>
        /// Pending sample buffers written by the worker task. ApplySample swaps them with the
        /// s-prefixed arrays so no array is read and written at the same time.
        /// </summary>
        float pStep, pX0, pZ0; int pN; float[] pH; Color32[] pC; byte[] pK;
        WorldGen sGen; bool has, meshDirty;
        /// <summary>
        /// lvl holds each cell's integer height in units of yUnit, and baseL is the level of the
        /// floor plate under the lowest cell.
        /// </summary>
        float yUnit; int[] lvl; int baseL;
        int builtExplore = -1; float lastBuild = -99f;
        /// <summary>
        /// Start time of each cell's reveal animation, keyed by Key, so a cell keeps its time
        /// across rebuilds and resamples.
        /// </summary>
        readonly Dictionary<long, float> revealAt = new Dictionary<long, float>();
        int revealRealm = -1; bool firstBuild = true;
        public float Half => half;
        Rect lastRect; int lastFrame = -10;

        /// <summary>
        /// The two kinds sit at different depths (-52000 and -56000) so a corner map and a full map
        /// never overlap in world space.
        /// </summary>
        public CubeMap(string name, bool corner, int layer)
        {
            this.name = name; this.corner = corner; this.layer = layer;
            origin = new Vector3(0f, corner ? -52000f : -56000f, 0f);
            maps.Add(this);
        }

        /// <summary>
        /// True if Draw ran within the last two frames; CubeMapCamOff uses this to stop rendering
        /// once the map is no longer drawn.
        /// </summary>
        public bool Visible => Time.frameCount - lastFrame <= 2;

        /// <summary>
        /// Lazily builds the renderer, mesh, and camera on first Draw. The mesh uses 32-bit indices
        /// because a 160x160 grid needs 102400 vertices for cell tops alone.
        /// </summary>
        void Ensure()
        {
            if (cam != null) return;
            if (mat == null)
            {
                var sh = Resources.Load<Shader>("RennemexCubeMap");
                // Falls back to a built-in unlit shader when the custom one is missing or
                // unsupported.
                mat = new Material(sh != null && sh.isSupported ? sh : Shader.Find("Unlit/Color")) { hideFlags = HideFlags.HideAndDontSave };
            }
            var go = new GameObject("CubeMap_" + name) { layer = layer };
            UnityEngine.Object.DontDestroyOnLoad(go);
            root = go.transform; root.position = origin;
            mr = go.AddComponent<MeshRenderer>(); mr.sharedMaterial = mat;
            mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off; mr.receiveShadows = false;
            mesh = new Mesh { name = "CubeMap_" + name, indexFormat = UnityEngine.Rendering.IndexFormat.UInt32 };
            mesh.MarkDynamic();
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            mpb = new MaterialPropertyBlock();

            var camGo = new GameObject("CubeMapCam_" + name);
            UnityEngine.Object.DontDestroyOnLoad(camGo);
            camT = camGo.transform;
            cam = camGo.AddComponent<Camera>();
            // The camera starts disabled; Draw enables it each frame and CubeMapCamOff disables it
            // when drawing stops.
            cam.enabled = false;
            cam.cullingMask = 1 << layer;
            cam.clearFlags = CameraClearFlags.SolidColor;
            cam.backgroundColor = new Color(0f, 0f, 0f, 0f);
            cam.fieldOfView = corner ? 24f : 30f;
            cam.allowHDR = false;
            cam.allowMSAA = true;
            cam.depth = -58f;
            camGo.AddComponent<CubeMapCamOff>().map = this;
        }

        public void Off()
        {
            if (cam != null && cam.enabled) cam.enabled = false;
        }

        /// <summary>
        /// Returns false until a first sample has been applied. Otherwise it draws the texture into
        /// r and returns true; during non-repaint events it returns true without drawing.
        /// </summary>
        public bool Draw(WorldGen gen, Rect r, Vector2 c, float halfView, Func<float, float, bool> explored, int exploreVer, Vector3 focus)
        {
            if (gen == null) return false;
            Ensure();
            // Keeps the main camera from seeing the map mesh on the dedicated layer.
            if (Camera.main != null) Camera.main.cullingMask &= ~(1 << layer);
            lastRect = r; lastFrame = Time.frameCount; center = c;
            half = Mathf.Max(20f, halfView);

            // A realm change discards reveal times and the cached grid, so nothing is drawn until
            // a sample for the new realm arrives.
            if (revealRealm != gen.realm)
            {
                revealAt.Clear(); revealRealm = gen.realm; firstBuild = true; has = false;
            }

            float s = corner ? 4f : StepFor(half);
            // Width in cells is about 2.9 view halves, so the grid covers more than the view and
            // survives some panning. Example: full map, half 600, step 8 gives ceil(217.5) = 218,
            // clamped to 160.
            int nn = corner ? Mathf.Clamp(Mathf.CeilToInt(half * 2.9f / s), 64, 200)
                            : Mathf.Clamp(Mathf.CeilToInt(half * 2.9f / s), 40, 160);

            if (state == 2) ApplySample(gen);
            // The cache is usable only if the step matches and the view square lies inside the
            // grid inset by one cell on every side.
            bool hadCache = has && sGen == gen && Mathf.Abs(step - s) <= 0.01f
                && c.x - half >= wx0 + step && c.y - half >= wz0 + step
                && c.x + half <= wx0 + (n - 1) * step && c.y + half <= wz0 + (n - 1) * step;
            // A new sample starts only when the worker is idle, so at most one sample is in
            // flight.
            if (!hadCache && state == 0) StartSample(gen, c, s, nn);

            // Rebuilds immediately after new data, but exploration changes are throttled to one
            // rebuild per 0.9 seconds.
            if (has && (meshDirty || (builtExplore != exploreVer && Time.unscaledTime - lastBuild > 0.9f)))
            {
                BuildMesh(explored, focus);
                builtExplore = exploreVer; meshDirty = false; lastBuild = Time.unscaledTime;
            }
            if (!has) return false;

            // Texture size follows the rect in physical pixels, with a floor of 64.
            int w = Mathf.Max(64, Mathf.RoundToInt(r.width * Gui.Scale));
            int h = Mathf.Max(64, Mathf.RoundToInt(r.height * Gui.Scale));
            if (rt == null || rt.width != w || rt.height != h)
            {
                // Release the old texture before replacing it so its GPU memory is freed.
                if (rt != null) rt.Release();
                rt = new RenderTexture(w, h, 24, RenderTextureFormat.ARGB32)
                {
                    antiAliasing = 4,
                    name = "CubeMapRT",
                };
                rt.Create();
                cam.targetTexture = rt;
            }
            // Per-renderer values for the map material; the plate vertices carry only corner
            // signs, and _Center and _Half give the horizontal extent.
            mpb.SetVector("_Center", new Vector4(c.x, c.y, 0f, 0f));
            mpb.SetFloat("_Half", half);
            mpb.SetFloat("_Pad", corner ? 3f : step * 0.6f);
            mpb.SetFloat("_Drop", corner ? 26f : 14f + step * 1.5f);
            mpb.SetFloat("_MapTime", Time.unscaledTime);
            mr.SetPropertyBlock(mpb);

            PlaceCamera(r);
            cam.enabled = true;
            if (Event.current == null || Event.current.type == EventType.Repaint)
                GUI.DrawTexture(r, rt, ScaleMode.StretchToFill, true);
            return true;
        }

        /// <summary>
        /// Picks a power-of-two step from 4 to 512 so a full view spans about 150 cells or fewer.
        /// Example: halfView 1000 gives target 13.3, so 4 doubles to 16.
        /// </summary>
        static float StepFor(float halfView)
        {
            float target = (halfView * 2f) / 150f;
            float s = 4f;
            while (s < target && s < 512f) s *= 2f;
            return s;
        }

        /// <summary>
        /// Height of the grid cell containing (x, z), clamped to the grid edges. Returns 0 before
        /// the first mesh build.
        /// </summary>
        float GroundAt(float x, float z)
        {
            if (lvl == null) return 0f;
            int i = Mathf.Clamp(Mathf.FloorToInt((x - wx0) / step), 0, n - 1);
            int j = Mathf.Clamp(Mathf.FloorToInt((z - wz0) / step), 0, n - 1);
            return lvl[j * n + i] * yUnit;
        }

        /// <summary>
        /// Aims the camera at the ground under the view centre, backing off until the view square
        /// fits. Example: full map, aspect 1, half 600 gives needed 612 over tan 15°, so d is about
        /// 2284, which exceeds the vertical minimum of about 1458.
        /// </summary>
        void PlaceCamera(Rect r)
        {
            yaw = corner ? 45f : 0f;
            pitch = corner ? 47f : 58f;
            cam.aspect = r.width / Mathf.Max(1f, r.height);
            Vector3 pivot = new Vector3(center.x, GroundAt(center.x, center.y), center.y);
            float vFovR = cam.fieldOfView * Mathf.Deg2Rad;
            float hFovR = 2f * Mathf.Atan(Mathf.Tan(vFovR * 0.5f) * cam.aspect);
            // The corner view is yawed 45°, so its horizontal span is the square's diagonal, hence
            // the √2 factor.
            float needed = corner
                ? half * 1.4142f * 1.06f
                : (half * 1.02f);
            float d = needed / Mathf.Tan(hFovR * 0.5f);
            if (!corner) d = Mathf.Max(d, half * 1.05f / Mathf.Tan(vFovR * 0.5f) * 0.62f);
            Quaternion q = Quaternion.Euler(pitch, yaw, 0f);
            camT.position = origin + pivot - (q * Vector3.forward) * d;
            camT.rotation = q;
            cam.nearClipPlane = Mathf.Max(0.5f, d * 0.05f);
            cam.farClipPlane = d * 4f + 2000f;
            // Resets first so the lens shift below is applied to a fresh matrix and doesn't build
            // up across frames.
            cam.ResetProjectionMatrix();
            shiftY = corner ? -0.16f : 0f;
            if (shiftY != 0f)
            {
                Matrix4x4 pm = cam.projectionMatrix;
                // Setting element [1,2] shifts the image vertically; the corner view is moved by
                // -0.16.
                pm[1, 2] = shiftY;
                cam.projectionMatrix = pm;
            }
        }
        float shiftY;

        /// <summary>
        /// Uses the first visible map last drawn into exactly rect r. Points behind the camera map
        /// to a far off-screen position. inside also requires the point to lie within the view
        /// square.
        /// </summary>
        public static bool TryProject(Rect r, Vector3 w, out Vector2 p, out bool inside)
        {
            p = default; inside = false;
            foreach (var m in maps)
            {
                if (!m.Visible || m.lastRect != r || m.cam == null || !m.has) continue;
                // Lifts the point 1.2 level units above the ground under it, so it projects onto
                // the top of the block.
                Vector3 lp = m.origin + new Vector3(w.x, m.GroundAt(w.x, w.z) + m.yUnit * 1.2f, w.z);
                Vector3 vp = m.cam.WorldToViewportPoint(lp);
                // GUI y grows downward, so the viewport y is flipped.
                p = vp.z > 0 ? new Vector2(r.x + vp.x * r.width, r.y + (1f - vp.y) * r.height) : new Vector2(-99999, -99999);
                inside = vp.z > 0 && Mathf.Abs(w.x - m.center.x) <= m.half && Mathf.Abs(w.z - m.center.y) <= m.half
                         && vp.x >= 0 && vp.x <= 1 && vp.y >= 0 && vp.y <= 1;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Projects a second point a little way along dir and measures the screen angle from the
        /// first. Example: a screen offset straight up gives atan2(0, positive) = 0°; right gives
        /// 90°. A nearly vertical dir leaves deg at 0.
        /// </summary>
        public static bool ScreenYaw(Rect r, Vector3 w, Vector3 dir, out float deg)
        {
            deg = 0f;
            if (!TryProject(r, w, out Vector2 a, out _)) return false;
            dir.y = 0f;
            if (dir.sqrMagnitude < 1e-4f) return true;
            float f = 0f;
            // The probe distance is two cells of the matching map, with a minimum of 4, so the
            // offset stays visible on screen.
            foreach (var m in maps) if (m.Visible && m.lastRect == r) f = m.step * 2f;
            Vector3 w2 = w + dir.normalized * Mathf.Max(4f, f);
            TryProject(r, w2, out Vector2 b, out _);
            Vector2 d = b - a;
            deg = Mathf.Atan2(d.x, -d.y) * Mathf.Rad2Deg;
            return true;
        }

        /// <summary>
        /// Casts a ray through the screen point and intersects it with a flat plane at the ground
        /// height of the view centre. Returns false when the ray is parallel to the plane or hits
        /// behind the camera.
        /// </summary>
        public static bool TryUnproject(Rect r, Vector2 s, out Vector2 world)
        {
            world = default;
            foreach (var m in maps)
            {
                if (!m.Visible || m.lastRect != r || m.cam == null || !m.has) continue;
                Ray ray = m.cam.ViewportPointToRay(new Vector3((s.x - r.x) / r.width, 1f - (s.y - r.y) / r.height, 0f));
                float y = m.origin.y + m.GroundAt(m.center.x, m.center.y);
                if (Mathf.Abs(ray.direction.y) < 1e-4f) return false;
                float t = (y - ray.origin.y) / ray.direction.y;
                if (t <= 0f) return false;
                Vector3 hit = ray.origin + ray.direction * t - m.origin;
                world = new Vector2(hit.x, hit.z);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Snaps the grid origin to a multiple of the step so resampled cells line up with earlier
        /// ones. Example: c.x 101, nn 160, st 8 gives floor(-539 / 8) = -68, so x0 is -544.
        /// </summary>
        void StartSample(WorldGen gen, Vector2 c, float st, int nn)
        {
            pStep = st; pN = nn;
            pX0 = Mathf.Floor((c.x - nn * st * 0.5f) / st) * st;
            pZ0 = Mathf.Floor((c.y - nn * st * 0.5f) / st) * st;
            if (pH == null || pH.Length != nn * nn) { pH = new float[nn * nn]; pC = new Color32[nn * nn]; pK = new byte[nn * nn]; }
            state = 1;
            float x0 = pX0, z0 = pZ0;
            // The task captures local copies so later field changes on the main thread don't
            // redirect its writes.
            float[] h = pH; Color32[] col = pC; byte[] k = pK;
            Task.Run(() => {
                try { gen.SampleVoxelMap(x0, z0, st, nn, h, col, k); }
                catch (Exception e) { UnityEngine.Debug.LogWarning("[Quarovia] mapa em blocos: " + e.Message); }
                // Set even after an exception, so the main thread still applies the buffers and
                // sampling doesn't stall.
                state = 2;
            });
            sGen = gen;
        }

        /// <summary>
        /// Runs on the main thread once state is 2. A sample for a different generator is dropped.
        /// Old display arrays are reused as the next pending buffers only if their size matches;
        /// otherwise StartSample allocates new ones.
        /// </summary>
        void ApplySample(WorldGen gen)
        {
            state = 0;
            if (sGen != gen) return;
            gen.VoxelMapOverlay(pX0, pZ0, pStep, pN, pH, pC, pK);
            float[] th = sH; var tc = sC; byte[] tk = sK;
            sH = pH; sC = pC; sK = pK;
            pH = th != null && th.Length == pN * pN ? th : null;
            pC = tc != null && tc.Length == pN * pN ? tc : null;
            pK = tk != null && tk.Length == pN * pN ? tk : null;
            n = pN; step = pStep; wx0 = pX0; wz0 = pZ0; has = true; meshDirty = true;
        }

        /// <summary>
        /// Builds a cell id from global grid indices, so a world cell keeps its id when the grid
        /// origin moves. Step sits above bit 48, and x and z take 24 bits each, wrapping beyond
        /// 2^24 cells.
        /// </summary>
        long Key(int ix, int iz)
        {
            long gx = Mathf.RoundToInt(wx0 / step) + ix;
            long gz = Mathf.RoundToInt(wz0 / step) + iz;
            return ((long)(int)step << 48) ^ ((gx & 0xFFFFFF) << 24) ^ (gz & 0xFFFFFF);
        }

        void BuildMesh(Func<float, float, bool> explored, Vector3 focus)
        {
            // Height unit scales with step. Example: step 8 on the full map gives yUnit 4 and minU
            // round(0.25) = 0.
            yUnit = corner ? (step * 0.62f) : (step * 0.5f);
            int minU = Mathf.RoundToInt(1f / yUnit);
            if (lvl == null || lvl.Length != n * n) lvl = new int[n * n];
            bool[] vis = new bool[n * n];
            int mn = int.MaxValue;
            float now = Time.unscaledTime;
            for (int j = 0; j < n; j++)
                for (int i = 0; i < n; i++)
                {
                    int k = j * n + i;
                    // Kind 0 is treated as water: it sits flat at minU, while land is kept at
                    // least one level above it.
                    int l = sK[k] == 0 ? Mathf.Max(minU + 1, Mathf.RoundToInt(sH[k] / yUnit)) : minU;
                    lvl[k] = l; if (l < mn) mn = l;
                    float wx = wx0 + (i + 0.5f) * step, wz = wz0 + (j + 0.5f) * step;
                    vis[k] = explored == null || explored(wx, wz);
                }
            // The floor plate sits two levels below the lowest cell, or three on the corner map.
            baseL = mn - (corner ? 3 : 2);

            // The vertex lists are static and shared by all instances, so each build clears them
            // first.
            v.Clear(); vc.Clear(); u0.Clear(); u1.Clear(); u2.Clear(); tri.Clear();
            float floorY = baseL * yUnit - yUnit * 0.4f;
            float skirt = floorY - yUnit * 1.2f;
            Color32 fEdge = corner ? new Color32(70, 150, 235, 150) : new Color32(40, 70, 120, 200);
            Color32 sEdge = corner ? new Color32(40, 100, 190, 190) : new Color32(25, 45, 85, 220);
            // One top plate and four sloped skirt sides frame the terrain; their positions carry
            // only height and uv0 holds ±1 corner signs.
            PlateQuad(new Vector2(-1, -1), new Vector2(-1, 1), new Vector2(1, 1), new Vector2(1, -1), floorY, floorY, fEdge);
            PlateQuad(new Vector2(-1, -1), new Vector2(1, -1), new Vector2(1, -1), new Vector2(-1, -1), skirt, floorY, sEdge, true);
            PlateQuad(new Vector2(1, -1), new Vector2(1, 1), new Vector2(1, 1), new Vector2(1, -1), skirt, floorY, sEdge, true);
            PlateQuad(new Vector2(1, 1), new Vector2(-1, 1), new Vector2(-1, 1), new Vector2(1, 1), skirt, floorY, sEdge, true);
            PlateQuad(new Vector2(-1, 1), new Vector2(-1, -1), new Vector2(-1, -1), new Vector2(-1, 1), skirt, floorY, sEdge, true);

            for (int j = 0; j < n; j++)
                for (int i = 0; i < n; i++)
                {
                    int k = j * n + i;
                    float wx = wx0 + (i + 0.5f) * step, wz = wz0 + (j + 0.5f) * step;
                    var uv = new Vector2(wx, wz);
                    bool iswater = sK[k] == 0;
                    int L = lvl[k];
                    Color32 b;
                    if (!vis[k])
                    {
                        // The corner map leaves unexplored cells as holes; the full map draws them
                        // as a flat checkered layer one level above the floor.
                        if (corner) continue;
                        L = baseL + 1;
                        b = ((i + j) & 1) == 0 ? Unknown : new Color32(64, 77, 102, 255);
                    }
                    else b = sC[k];
                    long key = Key(i, j);
                    float tStart;
                    // Reveal times are stored in uv1.x. Unexplored cells get -100 and aren't
                    // recorded, so they animate when first seen.
                    if (!vis[k]) tStart = -100f;
                    else if (!revealAt.TryGetValue(key, out tStart))
                    {
                        // On the first build, and always on the full map, cells appear as already
                        // revealed.
                        if (firstBuild || !corner) tStart = now - 100f;
                        else
                        {
                            float d = Mathf.Sqrt((wx - focus.x) * (wx - focus.x) + (wz - focus.z) * (wz - focus.z));
                            float rnd = (((i * 73856093) ^ (j * 19349663)) & 1023) / 1023f;
                            // Corner cells reveal outward from the focus with a delay of up to 1.4
                            // s, plus up to 0.35 s of hash jitter. Example: 70 units away gives
                            // 0.5 s plus jitter.
                            tStart = now + Mathf.Min(1.4f, d / 140f) + rnd * 0.35f;
                        }
                        revealAt[key] = tStart;
                    }
                    var uv3 = new Vector2(tStart, 0f);
                    float x0 = wx0 + i * step, x1 = x0 + step, z0 = wz0 + j * step, z1 = z0 + step;
                    float y = L * yUnit;
                    Color col = b;
                    // Water and unexplored cells get a checker shade of ±4%; land gets a gentle
                    // sine ripple of ±2.5%.
                    float sh = iswater || !vis[k]
                        ? (((i + j) & 1) == 0 ? 1.04f : 0.96f)
                        : (1f + Mathf.Sin(i * 0.7f + j * 1.3f) * 0.025f);
                    col *= sh;
                    // Darkens a cell when its west or north neighbour stands higher.
                    if (vis[k] && Mathf.Max(LvVis(vis, i - 1, j), LvVis(vis, i, j + 1)) > L) col *= 0.84f;
                    col.a = 1f;

                    Quad(new Vector3(x0, y, z0), new Vector3(x0, y, z1), new Vector3(x1, y, z1), new Vector3(x1, y, z0), col, uv, uv3);

                    Color side = Color.Lerp(col, iswater ? new Color(0.36f, 0.27f, 0.2f) : col * 0.8f, iswater ? 0.4f : 0.3f);
                    // South, east, west, and north walls get decreasing brightness so each block
                    // face reads as lit from one side.
                    Wall(vis, i, j - 1, L, new Vector3(x1, 0, z0), new Vector3(x0, 0, z0), side * 0.88f, uv, uv3);
                    Wall(vis, i + 1, j, L, new Vector3(x1, 0, z1), new Vector3(x1, 0, z0), side * 0.76f, uv, uv3);
                    Wall(vis, i - 1, j, L, new Vector3(x0, 0, z0), new Vector3(x0, 0, z1), side * 0.68f, uv, uv3);
                    Wall(vis, i, j + 1, L, new Vector3(x0, 0, z1), new Vector3(x1, 0, z1), side * 0.6f, uv, uv3);
                }

            mesh.Clear();
            mesh.SetVertices(v);
            mesh.SetColors(vc);
            mesh.SetUVs(0, u0);
            mesh.SetUVs(1, u1);
            mesh.SetUVs(2, u2);
            mesh.SetTriangles(tri, 0);
            // Bounds are padded by 40000 on every axis, which takes in the plate and skirt
            // vertices, whose positions hold only height.
            mesh.bounds = new Bounds(new Vector3(wx0 + n * step * 0.5f, 0f, wz0 + n * step * 0.5f),
                                     new Vector3(n * step + 40000f, 40000f, n * step + 40000f));
            firstBuild = false;
        }

        /// <summary>
        /// Returns int.MinValue outside the grid, and also for unexplored cells on the corner map,
        /// marking "no neighbour". The full map treats unexplored cells as the checker level.
        /// </summary>
        int LvVis(bool[] vis, int x, int z)
        {
            if (x < 0 || z < 0 || x >= n || z >= n) return int.MinValue;
            int k = z * n + x;
            if (!vis[k]) return corner ? int.MinValue : baseL + 1;
            return lvl[k];
        }

        /// <summary>
        /// Draws the face between a cell and one neighbour. If the neighbour is lower, the face
        /// spans its top to ours. The corner map also adds a skirt down to baseL: full height at a
        /// hole or edge, and otherwise from the lower top, flagged with uv1.y 1 and the neighbour
        /// centre in uv2.
        /// </summary>
        void Wall(bool[] vis, int nx, int nz, int L, Vector3 a, Vector3 b, Color c, Vector2 uv, Vector2 uv3)
        {
            c.a = 1f;
            int nl = LvVis(vis, nx, nz);
            float y1 = L * yUnit;
            if (nl != int.MinValue && nl < L)
                AddWall(a, b, nl * yUnit, y1, c, uv, uv3, new Vector2(0f, 0f), Vector2.zero);
            int low = nl == int.MinValue ? L : Mathf.Min(nl, L);
            if (low > baseL)
            {
                Vector2 pc = new Vector2(wx0 + (nx + 0.5f) * step, wz0 + (nz + 0.5f) * step);
                // The full map adds a floor skirt only at the grid edge.
                if (!corner && nl != int.MinValue) return;
                if (nl == int.MinValue)
                    AddWall(a, b, baseL * yUnit, y1, c * 0.92f, uv, uv3, Vector2.zero, Vector2.zero);
                else
                    AddWall(a, b, baseL * yUnit, low * yUnit, c * 0.92f, uv, new Vector2(uv3.x, 1f), pc, Vector2.one);
            }
        }

        /// <summary>
        /// Bottom vertices are 20% darker than the top ones. uv1.y is forced to 1 or 0 from flag.x,
        /// overriding uv3.y.
        /// </summary>
        static void AddWall(Vector3 a, Vector3 b, float y0, float y1, Color c, Vector2 uv, Vector2 uv3, Vector2 nc, Vector2 flag)
        {
            c.a = 1f;
            Color d = c * 0.8f;
            d.a = 1f;
            int k = v.Count;
            v.Add(new Vector3(a.x, y0, a.z)); vc.Add(d);
            v.Add(new Vector3(a.x, y1, a.z)); vc.Add(c);
            v.Add(new Vector3(b.x, y1, b.z)); vc.Add(c);
            v.Add(new Vector3(b.x, y0, b.z)); vc.Add(d);
            Vector2 t3 = new Vector2(uv3.x, flag.x > 0.5f ? 1f : 0f);
            for (int q = 0; q < 4; q++) { u0.Add(uv); u1.Add(t3); u2.Add(nc); }
            tri.Add(k); tri.Add(k + 1); tri.Add(k + 2); tri.Add(k); tri.Add(k + 2); tri.Add(k + 3);
        }

        static void Quad(Vector3 a, Vector3 b, Vector3 c, Vector3 d, Color col, Vector2 uv, Vector2 uv3)
        {
            int k = v.Count;
            Color32 cc = col;
            v.Add(a); v.Add(b); v.Add(c); v.Add(d);
            for (int m = 0; m < 4; m++) { vc.Add(cc); u0.Add(uv); u1.Add(uv3); u2.Add(Vector2.zero); }
            tri.Add(k); tri.Add(k + 1); tri.Add(k + 2); tri.Add(k); tri.Add(k + 2); tri.Add(k + 3);
        }

        static readonly Color32 Unknown = new Color32(70, 84, 110, 255);

        static readonly List<Vector3> v = new List<Vector3>(200000);
        static readonly List<Color32> vc = new List<Color32>(200000);
        static readonly List<Vector2> u0 = new List<Vector2>(200000);
        static readonly List<Vector2> u1 = new List<Vector2>(200000);
        static readonly List<Vector2> u2 = new List<Vector2>(200000);
        static readonly List<int> tri = new List<int>(300000);
        /// <summary>
        /// Plate vertices are tagged with uv1 (0, 2) to set them apart from cell tops and walls,
        /// which use 0 or 1.
        /// </summary>
        static void PlateQuad(Vector2 a, Vector2 b, Vector2 c, Vector2 d, float yb, float yt, Color32 col, bool side = false)
        {
            int k = v.Count;
            if (!side)
            {
                v.Add(new Vector3(0f, yt, 0f)); v.Add(new Vector3(0f, yt, 0f));
                v.Add(new Vector3(0f, yt, 0f)); v.Add(new Vector3(0f, yt, 0f));
                u0.Add(a); u0.Add(b); u0.Add(c); u0.Add(d);
            }
            else
            {
                v.Add(new Vector3(0f, yb, 0f)); v.Add(new Vector3(0f, yb, 0f));
                v.Add(new Vector3(0f, yt, 0f)); v.Add(new Vector3(0f, yt, 0f));
                u0.Add(a); u0.Add(b); u0.Add(c); u0.Add(d);
            }
            for (int i = 0; i < 4; i++) { vc.Add(col); u1.Add(new Vector2(0f, 2f)); u2.Add(Vector2.zero); }
            tri.Add(k); tri.Add(k + 1); tri.Add(k + 2); tri.Add(k); tri.Add(k + 2); tri.Add(k + 3);
        }
        Vector2 center;
        float half;
        float yaw, pitch;
    }

    public class CubeMapCamOff : MonoBehaviour
    {
        public CubeMap map;

        /// <summary>
        /// Runs after scripts each frame, so the camera stops rendering once Draw hasn't run for
        /// more than two frames.
        /// </summary>
        void LateUpdate()
        {
            if (map != null && !map.Visible) map.Off();
        }
    }
}
