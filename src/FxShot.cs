/*
 * Client-side shot visuals built from textures, quads and particles that the code generates
 * itself. Spawn is the entry point: it returns at once in batch mode, hands kinds 3 and 4 to other
 * effect types, builds the shared assets once through Ensure, then creates a GameObject carrying
 * this component and builds an arrow, beam or charge. Update animates each instance by kind every
 * frame. Beams are held in a static dictionary keyed by rounded dur, so repeat spawns with that
 * key retarget a live beam instead of making a new one. Every quad owns its own mesh copy, which
 * OnDestroy frees.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>เอฟเฟกต์การยิง: kind 0 ลูกศรสายลม (วิ่งไปแล้วแตกที่ปลาย) /
    /// kind 1 คลื่นพลัง (ค้างขณะ server ยังรีเฟรช แล้วจางใน 0.3 วิ) / kind 2 สะสมพลัง.
    /// kind 3 และ 4 ส่งต่อให้เอฟเฟกต์อื่น.</summary>
    public class FxShot : MonoBehaviour
    {
        /// <summary>
        /// Shared by every instance and filled once by Ensure; a non-null arrowTex is what marks
        /// the assets as built.
        /// </summary>
        static Texture2D arrowTex, energyTex, softTex, ringTex;
        static Material addMatArrow, addMatEnergy, addMatSoft, addMatRing;
        /// <summary>
        /// Unit quad spanning x 0..1, so a scale of L in X stretches it L metres forward from its
        /// pivot.
        /// </summary>
        static Mesh quadTemplate;

        /// <summary>
        /// 0 is the travelling arrow, 1 the beam and 2 the charge; Update picks its branch from
        /// this value.
        /// </summary>
        int kind;
        Vector3 from, dir;
        /// <summary>
        /// len is the distance along dir in metres and width scales all geometry. dur becomes the
        /// beam key for kind 1 and the lifetime for kind 2.
        /// </summary>
        float len, width, dur;
        /// <summary>
        /// Seconds since spawn, summed in Update; it drives travel, pulses and UV scroll.
        /// </summary>
        float age;
        /// <summary>
        /// Set only for arrows, in metres per second.
        /// </summary>
        float speed;
        /// <summary>
        /// light is col moved 60% toward white and is used for highlights.
        /// </summary>
        Color col, light;
        /// <summary>
        /// Parallel to trailT: trails[i] sits on trailT[i], and index 3 is the central trail.
        /// </summary>
        readonly List<TrailRenderer> trails = new List<TrailRenderer>();
        readonly List<Transform> trailT = new List<Transform>();
        Transform arrow;
        ParticleSystem streaks;
        readonly List<Transform> rings = new List<Transform>();
        /// <summary>
        /// Arrow billboards turned toward the camera each frame in Update.
        /// </summary>
        readonly List<Transform> billboards = new List<Transform>();
        readonly List<Mesh> quadMeshes = new List<Mesh>();   // สำเนา mesh ของทุกแผ่น เพื่อคืนตอนทำลาย

        // คลื่นพลังที่ยังทำงานอยู่ ตามคีย์ — ยิงซ้ำด้วยคีย์เดิมจะเลื่อนเป้าของตัวเดิมแทนการสร้างใหม่.
        static readonly Dictionary<int, FxShot> beams = new Dictionary<int, FxShot>();
        /// <summary>
        /// For example, dur 6.6 and 7.4 both round to key 7 and so address the same beam.
        /// </summary>
        int key;                    // คีย์ใน beams (จาก dur)
        float lastRefresh;          // เวลา server ยังรีเฟรชอยู่ (Time.time ของ client)
        /// <summary>
        /// Stays 0 while the beam is live. Spawn reuses a beam only while this is still 0, so once
        /// fading begins a new spawn builds a fresh beam.
        /// </summary>
        float endT;                 // เวลาที่จางไปแล้วหลัง server หยุดรีเฟรช
        Vector3 wantFrom, wantDir;  // ตำแหน่ง/ทิศ ล่าสุดที่ server ส่งมา — เลื่อน smooth เข้าหาค่านี้
        float wantLen;
        /// <summary>
        /// Used only by the charge effect (kind 2).
        /// </summary>
        Transform chargeBall, chargeHalo;

        /// <summary>
        /// Builds every shared texture, material and the template mesh on the first call; later
        /// calls return at once.
        /// </summary>
        static void Ensure()
        {
            if (arrowTex != null) return;
            // The arrow texture is 128 wide along its length and 32 high across it. v measures
            // distance from the middle row (H/2 = 16): y=0 gives 0.97 and y=15 gives 0.03.
            const int W = 128, H = 32;
            var t = new Texture2D(W, H, TextureFormat.RGBA32, true)
            { wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear, hideFlags = HideFlags.HideAndDontSave };
            arrowTex = t;
            for (int y = 0; y < H; y++)
                for (int x = 0; x < W; x++)
                {
                    float u = (x + 0.5f) / W;                         // 0 โคน .. 1 หาง
                    float v = Mathf.Abs((y + 0.5f) / 16f - 1f);       // ความหนา 0 กลาง .. 1 ขอบ
                    float a = 0f;
                    // แกนคอร์เรียว
                    a = Mathf.Max(a, Mathf.Clamp01(1f - v / 0.12f) * (u > 0.12f && u < 0.80f ? 1f : 0f));
                    // ครีบ: เริ่มที่ 72% ของความยาว
                    if (u >= 0.72f)
                    {
                        // The fin half-width narrows from 0.70 at u=0.72 to 0 at u=1, for example
                        // 0.35 at u=0.86. The 0.06 divisor softens the fin edge over a narrow
                        // band.
                        float finHalf = Mathf.Lerp(0.70f, 0f, (u - 0.72f) / 0.28f);
                        a = Mathf.Max(a, Mathf.Clamp01((finHalf - v) / 0.06f));
                    }
                    // ลายคลื่นช่วงหัว เว้นระยะเป็นช่อง
                    if (u < 0.30f)
                    {
                        // The envelope shrinks from 0.85 to 0.15 over the first 30% of the length.
                        // gap keeps alpha between 55% and 100% of it, which gives the banding.
                        float env = Mathf.Lerp(0.85f, 0.15f, u / 0.30f);
                        float gap = Mathf.Abs(Mathf.Sin((u + v * 0.25f) * 48f));   // 0 คลื่น(ปิด) .. 1 ช่อง(เปิด)
                        a = Mathf.Max(a, Mathf.Clamp01((env - v) / 0.10f) * (0.55f + 0.45f * gap));
                    }
                    // แสงเรือง ๆ ตรงกลาง (เติมเพิ่มความสว่างตอนใช้ additive)
                    float glow = Mathf.Clamp01(1f - v) * Mathf.Clamp01(u * 3f) * 0.25f;
                    // glow adds up to 0.25 near the centre line, ramping in over the first third
                    // of u; the clamp keeps alpha within 0..1.
                    a = Mathf.Clamp01(a + glow);
                    // Texels are white with only alpha varying; colour comes from the vertex
                    // colours of each quad.
                    arrowTex.SetPixel(x, y, new Color(1f, 1f, 1f, a));
                }
            // The texture was created with mipmaps, so Apply(true) regenerates them from the new
            // pixels.
            arrowTex.Apply(true);

            // Repeat wrap is needed because the beam UVs scroll and tile past 0..1.
            var et = new Texture2D(128, 64, TextureFormat.RGBA32, true)
            { wrapMode = TextureWrapMode.Repeat, filterMode = FilterMode.Bilinear, hideFlags = HideFlags.HideAndDontSave };
            energyTex = et;
            for (int y = 0; y < 64; y++)
                for (int x = 0; x < 128; x++)
                {
                    // Because the frequencies are integers (2, 4, 6), each sine completes whole
                    // cycles over tx 0..1, so the tiled edges join without a seam.
                    float tx = x / 128f;                              // u ตามความยาว (tile ซ้ำ)
                    float v = Mathf.Abs((y + 0.5f) / 32f - 1f);       // ความหนา 0 กลาง .. 1 ขอบ
                    // เอนเวโลป: หนาแน่นตรงกลาง จางไปทางขอบ
                    float env = Mathf.Exp(-v * v * 4.5f);
                    // 3 ชั้น ความถี่ต่างกัน + เลื่อน phase
                    float pattern = 0f;
                    for (int k = 1; k <= 3; k++)
                    {
                        float f = k * 2f;
                        // Each layer maps a sine into 0..1 and is weighted by 1/k, so higher
                        // frequencies count less.
                        pattern += (Mathf.Sin((tx * f + v * 0.7f * k) * Mathf.PI * 2f + k * 1.7f) * 0.5f + 0.5f) / k;
                    }
                    // The weights sum to about 1.83, so dividing brings the pattern back to
                    // roughly 0..1.
                    pattern /= 1.83f;   // 1+.5+.33
                    // The 2.2 power pushes mid values down and deepens the contrast of the bands.
                    float shade = Mathf.Pow(Mathf.Clamp01(pattern), 2.2f);
                    // exp(-4.5 v²) gives 1 at the centre, about 0.32 at v=0.5 and about 0.011 at
                    // the edge. The last factor forces alpha to 0 exactly at v=1 and leaves the
                    // inner 75% untouched.
                    float a = env * (0.55f + 0.45f * shade) * Mathf.Clamp01((1f - v) * 4f);
                    energyTex.SetPixel(x, y, new Color(1f, 1f, 1f, a));
                }
            energyTex.Apply(true);

            // จุดนุ่ม (soft) และวงแหวน (ring)
            var st = new Texture2D(32, 32, TextureFormat.RGBA32, false)
            { wrapMode = TextureWrapMode.Clamp, hideFlags = HideFlags.HideAndDontSave };
            softTex = st;
            var rt = new Texture2D(64, 64, TextureFormat.RGBA32, false)
            { wrapMode = TextureWrapMode.Clamp, hideFlags = HideFlags.HideAndDontSave };
            ringTex = rt;
            // One loop fills both textures: the ring covers all 64×64 texels, and the soft dot
            // uses the 32×32 corner with its own coordinates.
            for (int y = 0; y < 64; y++)
                for (int x = 0; x < 64; x++)
                {
                    float dxR = (x + 0.5f) / 32f - 1f, dyR = (y + 0.5f) / 32f - 1f;
                    float r = Mathf.Sqrt(dxR * dxR + dyR * dyR);
                    // วงแหวน: เข้มสุดที่รัศมี 0.82
                    ringTex.SetPixel(x, y, new Color(1, 1, 1, Mathf.Clamp01(1f - Mathf.Abs(r - 0.82f) / 0.14f)));
                    if (x < 32 && y < 32)
                    {
                        float dx = (x + 0.5f) / 16f - 1f, dy = (y + 0.5f) / 16f - 1f;
                        float d = Mathf.Sqrt(dx * dx + dy * dy);
                        // (1-d)^1.8 gives a soft falloff that reaches 0 at d≥1, so the corners are
                        // transparent.
                        softTex.SetPixel(x, y, new Color(1, 1, 1, Mathf.Pow(Mathf.Clamp01(1f - d), 1.8f)));
                    }
                }
            ringTex.Apply();
            softTex.Apply();

            // Loads an additive shader from Resources and falls back to Sprites/Default when it is
            // missing or unsupported.
            var sh = Resources.Load<Shader>("RennemexAdditive");
            if (sh == null || !sh.isSupported) sh = Shader.Find("Sprites/Default");
            // The queues 3100–3103 fix the draw order of the four materials among transparent
            // geometry: arrow, then energy, soft and ring.
            addMatArrow = new Material(sh) { mainTexture = arrowTex, renderQueue = 3100, hideFlags = HideFlags.HideAndDontSave };
            addMatEnergy = new Material(sh) { mainTexture = energyTex, renderQueue = 3101, hideFlags = HideFlags.HideAndDontSave };
            addMatSoft = new Material(sh) { mainTexture = softTex, renderQueue = 3102, hideFlags = HideFlags.HideAndDontSave };
            addMatRing = new Material(sh) { mainTexture = ringTex, renderQueue = 3103, hideFlags = HideFlags.HideAndDontSave };

            // The pivot is at the left edge, and the triangles are listed twice with opposite
            // winding so the quad shows from both sides.
            quadTemplate = new Mesh
            {
                name = "ShotQuad",
                vertices = new[] { new Vector3(0, -.5f, 0), new Vector3(1, -.5f, 0), new Vector3(1, .5f, 0), new Vector3(0, .5f, 0) },
                uv = new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1), new Vector2(0, 1) },
                triangles = new[] { 0, 2, 1, 0, 3, 2, 0, 1, 2, 0, 2, 3 },
                colors = new[] { Color.white, Color.white, Color.white, Color.white }
            };
            quadTemplate.RecalculateBounds();
        }

        /// <summary>
        /// Entry point for every shot kind. For kind 1 with a key already live and not fading, it
        /// only updates that beam's targets and refresh time.
        /// </summary>
        public static void Spawn(int kind, Vector3 from, Vector3 dir, float len, Color c, float width, float dur)
        {
            // In batch mode nothing is drawn, so no objects or assets are created.
            if (Application.isBatchMode) return;                    // server headless ไม่ต้องเห็น
            if (kind == 4) { FxRift.Spawn(from, dir, len, c, width, dur); return; }
            if (kind == 3) {                                        // กลุ่มน้ำแข็ง
                // Arguments are floored before being passed on. The count is round(4 + 2·len)
                // clamped to 4..10: len 2 gives 8, len 5 gives 14 and so 10.
                IceCluster.Create(null, from, Mathf.Max(0.4f, len), Mathf.Max(0.5f, width),
                    Mathf.Clamp(Mathf.RoundToInt(4f + len * 2f), 4, 10), Mathf.Max(0.3f, dur), false);
                return;
            }
            // Ensure runs only after kinds 3 and 4 have returned, because they do not use these
            // assets.
            Ensure();
            if (kind == 1)
            {
                int k = Mathf.RoundToInt(dur);
                // A beam that has begun fading (endT > 0) is not reused. The new beam built below
                // overwrites its dictionary entry.
                if (beams.TryGetValue(k, out var ex) && ex != null && ex.endT <= 0)
                { ex.wantFrom = from; ex.wantDir = dir.normalized; ex.wantLen = len; ex.lastRefresh = Time.time; return; }  // ค้าง → เลื่อน smooth ไปค่าใหม่
            }
            var go = new GameObject(kind == 0 ? "WindArrowShot" : "EnergyWave");
            var s = go.AddComponent<FxShot>();
            s.kind = kind; s.from = from;
            // A near-zero dir falls back to forward so that LookRotation and the cross products
            // stay defined.
            s.dir = dir.sqrMagnitude > 1e-3f ? dir.normalized : Vector3.forward;
            s.len = len; s.col = c; s.light = Color.Lerp(c, Color.white, 0.6f);
            // The 0.2 s floor keeps the charge lifetime positive, so age/dur in UpdateCharge never
            // divides by zero.
            s.width = width; s.dur = Mathf.Max(0.2f, dur);
            go.transform.position = from;
            s.wantFrom = from; s.wantDir = s.dir; s.wantLen = len; s.lastRefresh = Time.time;  // ลำแรก = ค่าปัจจุบัน
            // Kind 0 builds the arrow and kind 1 builds and registers the beam; any other kind
            // reaching this point builds the charge.
            if (kind == 0) s.BuildArrow(); else if (kind == 1) { s.key = Mathf.RoundToInt(dur); beams[s.key] = s; s.BuildWave(); } else s.BuildCharge();
        }

        // สะสมพลัง: ลูกขาว + วงออร่าสีธาตุ ขยายตามเวลา มีประกายลอยเข้าหาลูก.
        void BuildCharge()
        {
            // These sizes are only initial; UpdateCharge resets position and scale every frame.
            chargeBall = Ball(transform, new Color(1, 1, 1, .95f), .1f);
            chargeHalo = Ball(transform, new Color(col.r, col.g, col.b, .6f), .2f);
            chargeBall.position = from; chargeHalo.position = from;
            streaks = MakeStreaks(new Color(light.r, light.g, light.b, .9f), .06f, 120);
        }

        /// <summary>
        /// The radius grows with the square root of progress, so it swells fast at first. At k=0.25
        /// it is halfway from 0.2 to width, with a ±10% flicker on top.
        /// </summary>
        void UpdateCharge(Camera cam)
        {
            float k = Mathf.Clamp01(age / dur);
            float r = Mathf.Lerp(0.2f, width, Mathf.Sqrt(k)) * (1f + 0.1f * Mathf.Sin(age * 40f));
            Face(chargeBall, from, cam, r * 0.8f);
            // The halo is 2.2× the radius, plus a slower ±15% pulse.
            Face(chargeHalo, from, cam, r * 2.2f * (1f + 0.15f * Mathf.Sin(age * 13f)));
            for (int i = 0; i < 3; i++)   // ประกายลอยเข้าหาลูก
            {
                var off = Random.onUnitSphere * Random.Range(1.2f, 2.2f);
                // Velocity is -off × 4..7 with a 0.25 s lifetime, so a particle covers 1 to 1.75
                // times its offset and reaches or overshoots the centre.
                streaks.Emit(new ParticleSystem.EmitParams { position = from + off, velocity = -off * Random.Range(4f, 7f), startLifetime = .25f, applyShapeToPosition = false }, 1);
            }
        }

        // ---------- สร้างแผ่น ----------
        Transform Quad(Transform parent, Material m, Color c, out Mesh mesh)
        {
            // SetParent with false keeps the new quad at identity local transform under the
            // parent.
            var go = new GameObject("Q"); go.transform.SetParent(parent, false);
            // Each quad gets its own mesh copy so its colours and UVs can differ; the copy is
            // recorded for OnDestroy.
            mesh = Instantiate(quadTemplate);
            quadMeshes.Add(mesh);
            // Colour goes into vertex colours, which lets every quad of one texture share a single
            // material.
            mesh.colors = new[] { c, c, c, c };
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            var mr = go.AddComponent<MeshRenderer>(); mr.sharedMaterial = m;
            mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off; mr.receiveShadows = false;
            return go.transform;
        }

        // ลูกบอล/หัวลูกศร หันหน้ากล้องเสมอ (ใช้ softTex แผ่นเดียวเปลี่ยน scale = ขนาด)
        Transform Ball(Transform parent, Color c, float size)
        {
            var t = Quad(parent, addMatSoft, c, out var m);
            // Re-centres the vertices so the billboard scales and turns about its middle rather
            // than its left edge.
            m.vertices = new[] { new Vector3(-.5f, -.5f, 0), new Vector3(.5f, -.5f, 0), new Vector3(.5f, .5f, 0), new Vector3(-.5f, .5f, 0) };
            m.RecalculateBounds();
            t.localScale = Vector3.one * size;
            billboards.Add(t);
            return t;
        }

        // ---------- ลูกศรสายลม ----------
        void BuildArrow()
        {
            speed = 72f;                      // เมตร/วิ
            arrow = new GameObject("Arrow").transform; arrow.SetParent(transform, false);
            // Length and thickness of the arrow body: width 1 gives 2.6 m by 0.75 m.
            float L = 2.6f * width, T = 0.75f * width;
            // 2 แผ่นไขว้กัน 90° + แกนสีขาว
            for (int i = 0; i < 2; i++)
            {
                var core = Quad(arrow, addMatArrow, new Color(col.r, col.g, col.b, .9f), out _);
                // The -90° yaw turns the quad's X axis to the arrow's forward, so the body runs
                // from -0.7L to +0.3L. The X-axis turn by i·90° makes the second plane cross the
                // first.
                core.localPosition = new Vector3(0, 0, -L * 0.7f);
                core.localRotation = Quaternion.Euler(0, -90f, 0) * Quaternion.Euler(i * 90f, 0f, 0f);
                core.localScale = new Vector3(L, T, 1);
                var cap = Quad(arrow, addMatArrow, new Color(1f, 1f, 1f, .75f), out _);
                cap.localPosition = new Vector3(0, 0, -L * 0.62f);
                cap.localRotation = Quaternion.Euler(0, -90f, 0) * Quaternion.Euler(i * 90f, 0f, 0f);
                // The white core is shorter and thinner, spanning -0.62L to about +0.24L inside
                // the coloured body.
                cap.localScale = new Vector3(L * 0.86f, T * 0.45f, 1);
            }
            // หัว: จุดขาวสว่างเล็ก ๆ
            var head = Ball(arrow, new Color(1, 1, 1, .9f), .9f * width);
            head.localPosition = new Vector3(0, 0, 0.1f);
            var aura = Ball(arrow, new Color(col.r, col.g, col.b, .45f), 2.2f * width);
            aura.localPosition = new Vector3(0, 0, -L * 0.3f);

            // 4 สายลม: 3 สายวนเกลียวรอบแกน + 1 สายกลาง
            for (int i = 0; i < 4; i++)
            {
                // Trails are parented to the root rather than the arrow, so they keep updating and
                // fading after the arrow is hidden on impact.
                var go = new GameObject("Wind" + i).transform; go.SetParent(transform, false);
                var tr = go.gameObject.AddComponent<TrailRenderer>();
                bool calm = i == 3;           // สายที่ 4 = ลมกลาง กว้างกว่า จางกว่า
                // A shorter time gives a shorter tail; minVertexDistance limits how many points
                // the trail adds per metre.
                tr.time = calm ? 0.22f : 0.30f; tr.minVertexDistance = 0.12f;
                tr.widthCurve = calm
                    ? new AnimationCurve(new Keyframe(0, 1.4f * width), new Keyframe(1, 0))
                    : new AnimationCurve(new Keyframe(0, 0.16f * width), new Keyframe(0.6f, 0.1f * width), new Keyframe(1, 0));
                tr.sharedMaterial = addMatSoft;
                var grad = new Gradient();
                Color startCol = calm ? new Color(col.r, col.g, col.b, .35f) : Color.white;
                grad.SetKeys(
                    new[] { new GradientColorKey(startCol, 0), new GradientColorKey(col, 0.5f), new GradientColorKey(light, 1) },
                    new[] { new GradientAlphaKey(calm ? 0.4f : 0.9f, 0), new GradientAlphaKey(calm ? 0.2f : 0.5f, 0.5f), new GradientAlphaKey(0, 1) });
                tr.colorGradient = grad;
                tr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off; tr.receiveShadows = false;
                // View alignment keeps the trail ribbons facing the camera.
                tr.alignment = LineAlignment.View;
                trails.Add(tr); trailT.Add(go);
            }

            // streak สี ๆ ตาม
            streaks = MakeStreaks(new Color(col.r, col.g, col.b, .6f), 0.07f * width, 140);
            // Sets the arrow and trail pose for distance 0 before the first Update.
            Place(0f);
        }

        /// <summary>
        /// Makes a particle system driven only by manual Emit calls: its emission rate is 0 and its
        /// shape is off. It simulates in world space, so particles already emitted do not follow
        /// the effect.
        /// </summary>
        ParticleSystem MakeStreaks(Color c, float size, int max)
        {
            var sg = new GameObject("Streaks"); sg.transform.SetParent(transform, false);
            // Stops and clears first, because Unity allows main.duration to change only while the
            // system is stopped.
            var ps = sg.AddComponent<ParticleSystem>(); ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            var m = ps.main; m.loop = true; m.duration = 2f; m.maxParticles = max;
            m.simulationSpace = ParticleSystemSimulationSpace.World;
            m.startLifetime = new ParticleSystem.MinMaxCurve(0.18f, 0.35f);
            m.startSpeed = 0f; m.startSize = new ParticleSystem.MinMaxCurve(size * 0.7f, size * 1.3f);
            m.startColor = new ParticleSystem.MinMaxGradient(Color.white, c);  // สุ่มระหว่างขาว ↔ สีธาตุ
            var em = ps.emission; em.rateOverTime = 0f;
            var sh = ps.shape; sh.enabled = false;
            var cl = ps.colorOverLifetime; cl.enabled = true;
            var g = new Gradient();
            g.SetKeys(new[] { new GradientColorKey(Color.white, 0), new GradientColorKey(Color.white, 1) },
                      new[] { new GradientAlphaKey(0.9f, 0), new GradientAlphaKey(0f, 1) });
            cl.color = new ParticleSystem.MinMaxGradient(g);
            var pr = sg.GetComponent<ParticleSystemRenderer>();
            // Stretch mode draws each particle as a streak along its velocity.
            pr.renderMode = ParticleSystemRenderMode.Stretch; pr.velocityScale = 0.06f; pr.lengthScale = 3f;
            pr.sharedMaterial = addMatSoft;
            pr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            ps.Play();
            return ps;
        }

        // หัวลูกศร + ตำแหน่งสาย = พิกัดที่ d เมตรตาม dir
        void Place(float d)
        {
            var pos = from + dir * d;
            arrow.position = pos;
            arrow.rotation = Quaternion.LookRotation(dir);
            // right comes from world up × dir. When dir is nearly vertical the cross product
            // nearly vanishes, so world right is used instead.
            var right = Vector3.Cross(Vector3.up, dir).normalized;
            if (right.sqrMagnitude < 1e-2f) right = Vector3.right;
            var up = Vector3.Cross(dir, right);
            for (int i = 0; i < trailT.Count; i++)
            {
                // สายกลางอยู่บนแกน ส่วนอีก 3 สายวนรอบแกน
                if (i == 3) { trailT[i].position = pos - dir * 0.5f; continue; }
                // The helix angle advances 0.9 rad per metre and the three trails sit 120° apart;
                // at d=10, trail 0 is at 9 rad.
                float ang = d * 0.9f + i * Mathf.PI * 2f / 3f;
                // The helix radius wobbles between 0.30 and 0.60 × width as the arrow travels.
                float amp = (0.45f + 0.15f * Mathf.Sin(d * 0.4f + i)) * width;
                trailT[i].position = pos - dir * (0.6f * width)
                                    + (right * Mathf.Cos(ang) + up * Mathf.Sin(ang)) * amp;
            }
        }

        // ---------- คลื่นพลัง ----------
        Transform outer, core, headBall, rootBall;
        /// <summary>
        /// Kept so that SetUv can rewrite their UVs every frame.
        /// </summary>
        Mesh outerMesh, coreMesh;

        /// <summary>
        /// Builds the beam: two stretched energy sheets, glowing balls at both ends, six rings and
        /// a denser streak system.
        /// </summary>
        void BuildWave()
        {
            // ลำ: แผ่นบาง 2 แผ่น = แสงรอบนอก + แกนคอร์
            outer = Quad(transform, addMatEnergy, new Color(col.r, col.g, col.b, .85f), out outerMesh);
            core = Quad(transform, addMatEnergy, new Color(1f, 1f, 1f, .95f), out coreMesh);
            // หัว/โคน = ลูกแก้วเรืองแสง
            headBall = Ball(transform, new Color(light.r, light.g, light.b, .95f), width * 2.6f);
            rootBall = Ball(transform, new Color(1, 1, 1, .9f), width * 2f);
            // วงแหวนวิ่งไปตามลำ
            for (int i = 0; i < 6; i++)
            {
                var r = Quad(transform, addMatRing, new Color(light.r, light.g, light.b, .7f), out var rm);
                // แผ่นกึ่งกลางที่จุดหมุน
                rm.vertices = new[] { new Vector3(-.5f, -.5f, 0), new Vector3(.5f, -.5f, 0), new Vector3(.5f, .5f, 0), new Vector3(-.5f, .5f, 0) };
                rm.RecalculateBounds();
                rings.Add(r);
            }
            streaks = MakeStreaks(new Color(light.r, light.g, light.b, .8f), 0.09f * width, 260);
            // Beam streaks live longer (0.25–0.5 s) than the default set in MakeStreaks.
            var m = streaks.main; m.startLifetime = new ParticleSystem.MinMaxCurve(0.25f, 0.5f);
        }

        /// <summary>
        /// k is fade progress from 0 to 1, passed in by Update; 0 means fully visible.
        /// </summary>
        void UpdateWave(float k, Camera cam)
        {
            // The length extends from 0 to full over the first 0.14 s after spawn.
            float out0 = Mathf.Clamp01(age / 0.14f);                 // พุ่งออกไป ~0.14 วิ
            float fade = 1f - Mathf.SmoothStep(0f, 1f, k);
            // ค่าเป้าหมายจาก server เปลี่ยนเป็นขั้น ๆ — เลื่อนเข้าหาแบบ exponential 18/วิ ให้เนียน
            float blend = 1f - Mathf.Exp(-Time.deltaTime * 18f);
            from = Vector3.Lerp(from, wantFrom, blend);
            dir = Vector3.Slerp(dir, wantDir, blend).normalized;
            len = Mathf.Lerp(len, wantLen, blend);
            float wob = 1f + 0.08f * Mathf.Sin(age * 38f) + 0.05f * Mathf.Sin(age * 17f);
            float L = len * out0;
            float R = width * fade * wob;
            // Measures toward the camera from the beam's midpoint, so the sheets turn about the
            // beam axis to face the viewer.
            var toCam = cam != null ? (cam.transform.position - (from + dir * L * 0.5f)).normalized : Vector3.up;
            var side = Vector3.Cross(dir, toCam).normalized;
            // Falls back to world up when the camera looks straight down the beam and the cross
            // product vanishes.
            if (side.sqrMagnitude < 1e-2f) side = Vector3.up;
            var rot = Quaternion.LookRotation(dir, side) * Quaternion.Euler(0f, -90f, 0f);  // แผ่น X→dir, ความหนา Z→จอ
            // The outer glow is 2.1R thick and the core 0.75R, both starting at from and scaled L
            // along the beam.
            outer.position = from; outer.rotation = rot; outer.localScale = new Vector3(L, R * 2.1f, 1);
            core.position = from; core.rotation = rot; core.localScale = new Vector3(L, R * 0.75f, 1);
            // เลื่อน UV ให้ลายไหลไปตามลำ; จำนวน tile ตามความยาว
            float scr = -age * 3.2f;
            // One texture tile per four widths, at least 1: L=20 with width 1 gives 5 tiles.
            float tiles = Mathf.Max(1f, L / (width * 4f));
            SetUv(outerMesh, scr, tiles);
            SetUv(coreMesh, scr * 1.5f, tiles);   // parallax: core เร็วกว่า 1.5×
            var head = from + dir * L;
            Face(headBall, head, cam, width * (2.2f + 0.3f * Mathf.Sin(age * 24f)) * fade);
            Face(rootBall, from, cam, width * (1.8f + 0.25f * Mathf.Sin(age * 30f)) * fade);
            // วงแหวนวิ่งจากโคนไปหัว หันหน้าตามทิศลำ
            for (int i = 0; i < rings.Count; i++)
            {
                // Ring phases are staggered by 1/6. Each ring runs from root to head every 1/1.6 =
                // 0.625 s, then wraps.
                float p = Mathf.Repeat(age * 1.6f + (float)i / rings.Count, 1f);
                var r = rings[i];
                r.position = from + dir * L * p;
                r.rotation = Quaternion.LookRotation(dir);
                // Rings widen from 1.6 to 2.8 × width as they near the head and shrink with the
                // fade.
                float rr = width * (1.6f + p * 1.2f) * fade;
                r.localScale = new Vector3(rr, rr, 1);
            }
            // ประกายตามลำ
            if (streaks != null && fade > 0.2f)
            {
                var right = Vector3.Cross(Vector3.up, dir).normalized;
                var up = Vector3.Cross(dir, right);
                for (int i = 0; i < 6; i++)
                {
                    // Six particles per frame start at random points along the beam and ring
                    // positions around it, and fly forward.
                    float u = Random.value * L; float ang = Random.value * Mathf.PI * 2f;
                    var ofs = (right * Mathf.Cos(ang) + up * Mathf.Sin(ang)) * width * Random.Range(0.3f, 1.1f);
                    streaks.Emit(new ParticleSystem.EmitParams
                    {
                        position = from + dir * u + ofs,
                        velocity = dir * Random.Range(18f, 34f) + ofs * 2f,
                        applyShapeToPosition = false
                    }, 1);
                }
            }
        }

        // กรอบ UV ของเควด: scroll + tiles ของ texture
        static void SetUv(Mesh m, float scroll, float tiles)
        {
            // U runs from scroll to scroll+tiles; Repeat wrap on the energy texture turns this
            // into tiling and flow.
            m.uv = new[] { new Vector2(scroll, 0), new Vector2(scroll + tiles, 0), new Vector2(scroll + tiles, 1), new Vector2(scroll, 1) };
        }

        // ลูกบอล หันหน้ากล้อง
        static void Face(Transform t, Vector3 pos, Camera cam, float size)
        {
            t.position = pos;
            // Orients the quad along the camera-to-point direction; since the quads are
            // double-sided, the facing is visible either way.
            if (cam != null) t.rotation = Quaternion.LookRotation(t.position - cam.transform.position);
            t.localScale = new Vector3(size, size, 1);
        }

        /// <summary>
        /// Advances age and runs the arrow, charge or beam logic by kind; every branch ends by
        /// destroying the object.
        /// </summary>
        void Update()
        {
            age += Time.deltaTime;
            var cam = Camera.main;
            if (kind == 0)
            {
                // At 72 m/s an arrow with len 36 reaches the end after 0.5 s.
                float travel = age * speed;
                if (travel >= len)
                {
                    Place(len);
                    // The activeSelf check makes the impact ring and burst run only once, on the
                    // first frame past len.
                    if (arrow != null && arrow.gameObject.activeSelf)     // ชน → หัวหาย เหลือแต่สายที่จางลง
                    {
                        arrow.gameObject.SetActive(false);
                        var hit = from + dir * len;
                        // Hands the impact point, colour and a width-scaled size to ShockRing.
                        ShockRing.Spawn(hit, 0.3f, 2.2f * width, col, 0.45f);
                        for (int i = 0; i < 24; i++)
                        {
                            var v = Random.onUnitSphere * Random.Range(6f, 14f) + dir * 6f;
                            streaks.Emit(new ParticleSystem.EmitParams { position = hit, velocity = v, applyShapeToPosition = false }, 1);
                        }
                    }
                    // len+22 m at 72 m/s is about 0.31 s after impact, enough for the 0.30 s
                    // trails and most streaks to fade.
                    if (age * speed > len + 22f) Destroy(gameObject);     // รอ streak จาง
                    return;
                }
                Place(travel);
                // ลูกบอล/หัวลูกศร หันหน้าเสมอ
                if (cam != null)
                    foreach (var b in billboards)
                        if (b != null) b.rotation = Quaternion.LookRotation(b.position - cam.transform.position);
                var right = Vector3.Cross(Vector3.up, dir).normalized;
                var up = Vector3.Cross(dir, right);
                for (int i = 0; i < 4; i++)
                {
                    float ang = Random.value * Mathf.PI * 2f;
                    var ofs = (right * Mathf.Cos(ang) + up * Mathf.Sin(ang)) * width * Random.Range(0.6f, 1.6f);
                    streaks.Emit(new ParticleSystem.EmitParams
                    {
                        position = arrow.position - dir * Random.Range(0.5f, 3f) + ofs,
                        velocity = -dir * Random.Range(6f, 14f) + Vector3.Cross(dir, ofs) * 3f,
                        applyShapeToPosition = false
                    }, 1);
                }
            }
            else if (kind == 2)
            {
                // The charge ends once age reaches its floored dur.
                if (age >= dur) { Destroy(gameObject); return; }
                UpdateCharge(cam);
            }
            else
            {
                // server หยุดรีเฟรชเกิน 0.16 วิ → เริ่มนับเวลาจาง
                if (Time.time - lastRefresh > 0.16f) endT += Time.deltaTime;
                // lastRefresh is set at spawn and on each reuse by Spawn. Once endT starts growing
                // it never resets, so the fade always completes.
                float u = endT / 0.3f;                 // จางใน 0.3 วิ
                if (u >= 1f)
                {
                    // Removes the entry only if it still points here; a newer beam may already own
                    // this key.
                    if (beams.TryGetValue(key, out var ex) && ex == this) beams.Remove(key);
                    // ซ่อน geometry ทั้งหมด ให้เหลือแค่ streak ที่กำลังจาง
                    outer.gameObject.SetActive(false); core.gameObject.SetActive(false);
                    headBall.gameObject.SetActive(false); rootBall.gameObject.SetActive(false);
                    foreach (var r in rings) r.gameObject.SetActive(false);
                    // Destroyed 0.6 s after the geometry is hidden, longer than the 0.5 s maximum
                    // beam streak lifetime.
                    if (endT > 0.9f) Destroy(gameObject);
                    return;
                }
                // The time since the last refresh is passed as fade progress in 0..1.
                UpdateWave(u, cam);
            }
        }

        /// <summary>
        /// Frees every per-quad mesh copy. outerMesh and coreMesh are also in quadMeshes, so the
        /// loop skips them to avoid destroying them twice.
        /// </summary>
        void OnDestroy()
        {
            // Clears the dictionary entry only when it still refers to this beam, as in Update.
            if (kind == 1 && beams.TryGetValue(key, out var ex) && ex == this) beams.Remove(key);
            if (outerMesh != null) Destroy(outerMesh);
            if (coreMesh != null) Destroy(coreMesh);
            foreach (var qm in quadMeshes)
                if (qm != null && qm != outerMesh && qm != coreMesh) Destroy(qm);
        }
    }
}
