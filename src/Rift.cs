using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// A spatial cut: a thin, searing rift crawling along the ground out of a blade sweeping low over
    /// the line. Everything is world-space mesh rebuilt every frame: the steel sweep, the crawling rift
    /// body with its branches, and the vertical wall of light rising off it. Embers drift up while it is
    /// open; dust, sparks, a crater and a shockwave mark where it went in.
    /// </summary>
    public class FxRift : MonoBehaviour
    {
        Vector3 from, dir, side;                 // straight heading along the ground; side = cut axis
        float len, width, dur, age;
        Color col, hot, deep;                    // the signature tone, its core, its dark edge
        readonly List<Vector3> v = new List<Vector3>();
        readonly List<Color> c = new List<Color>();
        readonly List<Vector2> uv = new List<Vector2>();
        readonly List<int> tri = new List<int>();
        Mesh bladeMesh, riftMesh, wallMesh;
        float[] ground;                          // terrain under each step of the line
        float[] jag;                             // per-step jag of the crack
        int steps;
        bool debrisDone;
        static Material alphaMat, addMat;
        static Texture2D wallTex;                // white, faded up-the-wall
        const float Sweep = 0.16f, Open = 0.3f;
        Branch[] branches;
        float[] zig;                             // shared crooked offset per step
        float emberAcc;
        struct Branch { public int i; public float t; public Vector3 d1, d2; }

        static void Ensure()
        {
            // Materials and the wall texture are static and built once for all rifts; alphaMat
            // stands as the "already built" flag for all three.
            if (alphaMat != null) return;
            alphaMat = new Material(Shader.Find("Sprites/Default")) { renderQueue = 3101, hideFlags = HideFlags.HideAndDontSave };
            wallTex = new Texture2D(4, 64, TextureFormat.RGBA32, false)
            { wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear, hideFlags = HideFlags.HideAndDontSave };
            for (int y = 0; y < 64; y++)
            {
                float t = (y + 0.5f) / 64f;                       // base at 0, open top at 1
                // Alpha falls from about 1 at the base to 0 at the top, with a 1.8 power so it
                // thins faster near the top. The Wall UVs map v = 0 to the ground and v = 1 to the
                // top edge.
                float a = Mathf.Pow(1f - t, 1.8f);
                for (int x = 0; x < 4; x++) wallTex.SetPixel(x, y, new Color(1, 1, 1, a));
            }
            wallTex.Apply();
            Shader rennemex = Resources.Load<Shader>("RennemexAdditive");
            // Falls back to Sprites/Default when the additive shader is not in Resources or the
            // platform cannot run it.
            addMat = new Material(rennemex != null && rennemex.isSupported ? rennemex : Shader.Find("Sprites/Default"))
            { mainTexture = wallTex, renderQueue = 3104, hideFlags = HideFlags.HideAndDontSave };
        }

        /// <summary>Open a rift from `from` along `dir` for `len`.</summary>
        public static void Spawn(Vector3 from, Vector3 dir, float len, Color c, float width, float dur)
        {
            if (Application.isBatchMode) return;
            Ensure();
            var o = new GameObject("RiftSlash");
            var s = o.AddComponent<FxRift>();
            dir.y = 0f;
            // The heading is flattened to the ground plane; a near-vertical or zero direction
            // falls back to world forward so normalising never divides by almost nothing.
            s.dir = dir.sqrMagnitude > 1e-4f ? dir.normalized : Vector3.forward;
            s.side = Vector3.Cross(Vector3.up, s.dir);
            s.from = from;
            s.len = Mathf.Max(4f, len);
            s.width = Mathf.Max(0.6f, width);
            s.dur = Mathf.Max(0.8f, dur);
            // The signature is hot and full: keep its hue, never let it pale to a washed blue.
            Color.RGBToHSV(c, out float sh, out float ss, out float sv);
            // Saturation is only raised for colours that already have a hue; near-greys (≤ 0.08)
            // stay grey so they don't pick up a random hue. For example, s 0.3 becomes 0.65 and s
            // 0.6 becomes 0.78.
            if (ss > 0.08f) ss = Mathf.Clamp01(Mathf.Max(ss * 1.3f, 0.65f));
            s.col = Color.HSVToRGB(sh, ss, Mathf.Clamp(sv, 0.6f, 0.95f));
            s.hot = Color.Lerp(s.col, Color.white, 0.6f);
            s.deep = Color.Lerp(s.col, Color.black, 0.55f);

            // About 2.5 steps per world unit, held between 16 and 90; for example len 10 gives 25
            // steps and 26 samples in ground, jag and zig.
            s.steps = Mathf.Clamp(Mathf.RoundToInt(s.len * 2.5f), 16, 90);
            s.ground = new float[s.steps + 1];
            s.jag = new float[s.steps + 1];
            for (int i = 0; i <= s.steps; i++)
            {
                var p = from + s.dir * (s.len * i / s.steps);
                float g = GameBounds.GroundAt != null ? GameBounds.GroundAt(p.x, p.z) : from.y;
                // Rejects ground samples that are NaN, far below the world or more than 6 units
                // off the start height, so one bad probe cannot stretch the mesh into a spike.
                if (float.IsNaN(g) || g < -1000f || Mathf.Abs(g - from.y) > 6f) g = from.y;
                // The 0.06 lift keeps the ground-laid meshes just above the terrain surface.
                s.ground[i] = g + 0.06f;
                s.jag[i] = Random.Range(-0.35f, 0.35f);
            }

            s.bladeMesh = s.NewPart("Lamina", alphaMat);
            s.riftMesh = s.NewPart("Fenda", alphaMat);
            s.wallMesh = s.NewPart("Parede", addMat);

            // A glow over the middle of the line so it reads at a glance.
            Fx.GlowAt(from + s.dir * s.len * 0.5f + Vector3.up * 2f, s.col, Mathf.Clamp(s.len, 10f, 22f), 3f, 0.6f);
        }

        Mesh NewPart(string name, Material m)
        {
            var go = new GameObject(name);
            // Children keep an identity local transform and LateUpdate pins the root at the
            // origin, so vertex positions written in world coordinates render where they are.
            go.transform.SetParent(transform, false);                 // identity → meshes are world space
            var mesh = new Mesh { name = name }; mesh.MarkDynamic();
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            var mr = go.AddComponent<MeshRenderer>();
            mr.sharedMaterial = m; mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off; mr.receiveShadows = false;
            return mesh;
        }

        float GroundAtT(float t)
        {
            // Clamps the cell index to steps - 1 so that t = 1 still reads ground[steps] through
            // the lerp instead of indexing past the array end.
            float f = Mathf.Clamp01(t) * steps; int i0 = Mathf.Min(steps - 1, (int)f);
            return Mathf.Lerp(ground[i0], ground[i0 + 1], f - i0);
        }

        void LateUpdate()
        {
            age += Time.deltaTime;
            if (age > dur + 0.35f) { Destroy(gameObject); return; }
            // Re-pinned every frame so that moving or reparenting the root cannot offset the
            // world-space vertices.
            transform.position = Vector3.zero; transform.rotation = Quaternion.identity;
            Blade();
            Rift();
            Wall();
            // Debris fires once, just before the blade finishes its sweep, not at spawn.
            if (!debrisDone && age > Sweep * 0.8f) { debrisDone = true; Debris(); }
        }

        /// <summary>The steel sweep: a thin angled lamina of light dragging over the crack.</summary>
        void Blade()
        {
            v.Clear(); c.Clear(); tri.Clear(); uv.Clear();
            float fade = 0.32f;
            // The blade is gone once its last segment, drawn at age = Sweep, has faded for 0.32 s.
            if (age > Sweep + fade) { bladeMesh.Clear(); return; }

            float reach = Mathf.Min(len * 0.55f, 14f);              // how far the blade itself runs
            Vector3 origin = from + dir * (reach * 0.25f) + Vector3.up * (ground[0] - from.y + 0.2f);
            const float startAng = 100f, endAng = -8f;              // it swings back over the line
            const int N = 40;
            float prog = Mathf.Clamp01(age / Sweep);
            int shown = 0;
            for (int i = 0; i <= N; i++)
            {
                float u = i / (float)N;
                if (u > prog + 1e-4f) break;
                // Each segment fades from when the sweep reached it (u * Sweep); squaring gives a
                // quick drop-off, so the trail dies from the start of the arc toward its tip.
                float a = 1f - Mathf.Clamp01((age - u * Sweep) / fade);
                a *= a;
                float o = Open + 0.7f * Mathf.Sin(u * Mathf.PI);      // width of the opening in the line
                float ang = Mathf.Lerp(startAng, endAng, u) * Mathf.Deg2Rad;
                Vector3 axis = dir * Mathf.Cos(ang) + Vector3.up * Mathf.Sin(ang);
                // The opening end sits back along the line, so the sweep reads as cutting THROUGH the gash.
                float blunt = reach * (1f - 0.42f * o);
                Vector3 root = origin;
                Add(root + axis * blunt, col, 0.05f * a);
                Add(root + axis * Mathf.Lerp(blunt, reach, 0.45f), col, 0.85f * a);
                Add(root + axis * reach * 0.95f, col, 1.0f * a);
                Add(root + axis * reach * 0.995f, hot, 1.0f * a);
                Add(root + axis * reach * 1.04f, deep, 0.55f * a);
                // Five vertices per segment (lanes = 5); Strip links each segment to the one
                // before it and needs at least two.
                if (shown > 0) Strip(shown, 5);
                shown++;
            }
            Push(bladeMesh, shown);
        }

        /// <summary>Life of the rupture at normalised position t (0 = closed/healed, 1 = fully open).</summary>
        float OpenAt(float t)
        {
            // grow runs a front from t = 0 to t = 1 over Open seconds once 60% of the sweep is
            // done; the *7 gives a soft leading edge about 1/7 of the line wide behind which the
            // crack is fully open.
            float grow = Mathf.Clamp01((Mathf.Clamp01((age - Sweep * 0.6f) / Open) - t) * 7f);
            // heal starts 0.55 s before dur and takes 0.75 s, ending 0.2 s after dur; LateUpdate
            // keeps the object until dur + 0.35, so the crack has fully closed before it is
            // destroyed.
            float heal = Mathf.Clamp01((age - (dur - 0.55f)) / 0.75f);
            // fade keeps a window centred on t = 0.5 that starts half a line wide on each side and
            // shrinks to nothing as heal goes 0 to 1, so the crack closes from both ends toward
            // the middle.
            float fade = Mathf.Clamp01((0.5f * (1f - heal * heal) - Mathf.Abs(t - 0.5f)) * 9f);
            return grow * fade;
        }

        /// <summary>CORE + PULSE: a bright crack along the line with dark and ember edges, plus thinner
        /// off-crack branches, all laid onto the ground.</summary>
        void Rift()
        {
            v.Clear(); c.Clear(); tri.Clear(); uv.Clear();
            // Before 60% of the sweep the crack hasn't started; OpenAt would return 0 everywhere
            // anyway.
            if (age < Sweep * 0.6f) { riftMesh.Clear(); return; }

            float pulse = 0.85f + 0.15f * Mathf.Sin(age * 18f);
            Color wash = Color.Lerp(col, new Color(1f, 0.55f, 0.12f), 0.5f);   // overheated to its edge
            Color coreW = new Color(1f, 0.93f, 0.6f);                          // its very centre
            Color char_ = new Color(0.08f, 0.05f, 0.04f);                      // the dark under the crack
            int shown = 0;

            for (int i = 0; i <= steps; i++)
            {
                float t = i / (float)steps;
                float vis = OpenAt(t);
                Vector3 pCrk = CrackPoint(i);                                   // crooked centreline
                // The half-width wobbles between 60% and 100% along the line and scales with vis,
                // so closed parts fall to zero width.
                float open = width * 0.42f * (0.6f + 0.4f * Mathf.Abs(Mathf.Sin(i * 1.7f))) * vis;
                Vector3 sX = side;

                // Mineral dark (horizontal) → hot ember edge → hot → WHITE-HOT core → hot → ember →
                // dark. The dark/ember edges are what make it read as a gash in the world, not a decal.
                Add(pCrk - sX * (open * 2.4f), char_, 0f);
                // The outermost pair has alpha 0, so the dark edge fades into the ground with no
                // hard rim.
                Add(pCrk - sX * (open * 1.3f), char_, 0.85f * vis);
                Add(pCrk - sX * (open * 0.6f), wash, 0.95f * vis);
                Add(pCrk, coreW, vis * pulse);
                Add(pCrk + sX * (open * 0.6f), wash, 0.95f * vis);
                Add(pCrk + sX * (open * 1.3f), char_, 0.85f * vis);
                Add(pCrk + sX * (open * 2.4f), char_, 0f);
                if (shown > 0) Strip(shown, 7);
                shown++;
            }

            // Layered OFF-CRACK BRANCHES: secondary thinner crooked streaks tearing across the ground,
            // sharpening the whole pattern so it reads as a break in the SURFACE.
            if (branches != null)
                foreach (var bra in branches)
                {
                    float vis = OpenAt(bra.t);
                    if (vis <= 0.01f) continue;
                    int b0 = v.Count;
                    Vector3 p0 = CrackPoint(bra.i);
                    Vector3 pa = p0 + bra.d1 * vis, pb = pa + bra.d2 * vis;
                    float w = width * 0.12f * vis;                              // hairline
                    Vector3 wa = Vector3.Cross(Vector3.up, bra.d1.normalized) * w;
                    Vector3 wb = Vector3.Cross(Vector3.up, bra.d2.normalized) * (w * 0.5f);
                    Add(p0 - wa, wash, 0.9f * vis); Add(p0 + wa, wash, 0.9f * vis);
                    Add(pa - wb, wash, 0.75f * vis); Add(pa + wb, wash, 0.75f * vis);
                    Add(pb, char_, 0f);
                    // The branch tip is duplicated so that both strip rows have a pair, letting
                    // the q loop close the final quad into a point.
                    Add(pb, char_, 0f);
                    for (int q = 0; q < 2; q++)
                    {
                        int ia = b0 + q * 2;
                        tri.Add(ia); tri.Add(ia + 2); tri.Add(ia + 3); tri.Add(ia); tri.Add(ia + 3); tri.Add(ia + 1);
                        // Both windings are added so the strip shows from either side whatever the
                        // culling of the material.
                        tri.Add(ia); tri.Add(ia + 3); tri.Add(ia + 2); tri.Add(ia); tri.Add(ia + 1); tri.Add(ia + 3);
                    }
                }
            riftMesh.Clear();
            // The branch triangles are also dropped here; branches only render while the main
            // crack has at least one quad.
            if (shown < 2) return;
            riftMesh.SetVertices(v); riftMesh.SetColors(c);
            riftMesh.SetTriangles(tri, 0); riftMesh.RecalculateBounds();
        }

        /// <summary>Shared crooked spine of the crack: random per-step wander with a jagged little zig every
        /// few steps, clamped to the open width. Rolled once on first use, together with the branches, so
        /// the crack, the wall and the embers all follow the same line every frame.</summary>
        Vector3 CrackPoint(int i)
        {
            // Rolled lazily rather than in Spawn, but Rift calls this before Wall or the embers
            // do, so branches exist before the branch loop first reads them.
            if (zig == null)
            {
                zig = new float[steps + 1];
                float acc = 0f;
                for (int k = 0; k <= steps; k++)
                {
                    acc += Random.Range(-0.45f, 0.45f) * width * 0.5f;
                    // The wander is a clamped random walk: each step moves at most 0.225 * width,
                    // and the total never passes ±0.7 * width from the straight line.
                    acc = Mathf.Clamp(acc, -width * 0.7f, width * 0.7f);
                    // Every third step adds an extra kink of up to ±0.2 * width on top of the
                    // walk; the kink is not carried into acc, so it does not compound.
                    zig[k] = k % 3 == 0 ? acc + Random.Range(-0.2f, 0.2f) * width : acc;
                }
                var bl = new List<Branch>();
                int n = Mathf.Clamp(steps / 7, 3, 10);
                for (int k = 0; k < n; k++)
                {
                    // Random.Range(int, int) excludes the maximum, so branch roots fall in [2,
                    // steps - 3], away from both ends of the line.
                    int i0 = Random.Range(2, steps - 2); float sgn = Random.value < 0.5f ? -1f : 1f;
                    Vector3 d1 = (side * sgn * Random.Range(0.6f, 1.1f) + dir * Random.Range(-0.3f, 0.6f)).normalized * width * Random.Range(0.8f, 1.5f);
                    Vector3 d2 = (side * sgn * Random.Range(Open, 0.9f) + dir * Random.Range(-0.5f, 0.8f)).normalized * width * Random.Range(0.5f, 1f);
                    bl.Add(new Branch { i = i0, t = i0 / (float)steps, d1 = d1, d2 = d2 });
                }
                branches = bl.ToArray();
            }
            float f = i / (float)steps;
            Vector3 p = from + dir * (len * f) + side * zig[i];
            p.y = ground[i] + 0.01f;
            return p;
        }

        void Wall()
        {
            // WALL OF LIGHT rising out of the ruptured ground, following how far the gash is open.
            // Tallest in the middle of the line; noisy top edge = it reads as light RISING off a wound.
            v.Clear(); c.Clear(); tri.Clear(); uv.Clear();
            if (age < Sweep * 0.6f) { wallMesh.Clear(); return; }

            Color light = Color.Lerp(col, new Color(1f, 0.5f, 0.1f), 0.5f);    // carmesim -> laranja
            Color cream = new Color(1f, 0.9f, 0.5f);
            int shown = 0;
            for (int i = 0; i <= steps; i++)
            {
                float t = i / (float)steps;
                float vis = OpenAt(t);
                Vector3 gPt = CrackPoint(i);                 // low edge on the crooked crack
                // Noise makes the top ripple; `vis` ties it to the open rupture.
                float n0 = Mathf.PerlinNoise(i * 0.9f, age * 4.5f);
                // The height runs 0.4–3.0 with squared noise, so a few tall flares sit among low
                // light, scaled by vis and by a sine that gives about 25% more at mid-line.
                float h = (0.4f + 2.6f * n0 * n0) * vis * (0.75f + 0.25f * Mathf.Sin(t * Mathf.PI));
                float lean = (Mathf.PerlinNoise(i * 0.4f + 7f, age * 2f) - 0.5f) * 0.6f;
                Vector3 lowC = gPt;
                // The lean moves the top sideways by up to ±0.3 of the height, so the wall sways
                // without the base leaving the crack.
                Vector3 topC = gPt + Vector3.up * h + side * (lean * h);
                v.Add(lowC); c.Add(new Color(cream.r, cream.g, cream.b, 0.95f * vis)); uv.Add(new Vector2(0.0f, 0.0f));
                v.Add(topC); c.Add(new Color(light.r, light.g, light.b, 0.9f * vis)); uv.Add(new Vector2(0.0f, 1.0f));
                if (shown > 0)
                {
                    int a = (shown - 1) * 2, b = shown * 2;
                    // Quad a-b-b+1-a+1, both faces.
                    tri.Add(a); tri.Add(b); tri.Add(b + 1);
                    tri.Add(a); tri.Add(b + 1); tri.Add(a + 1);
                    tri.Add(a); tri.Add(b + 1); tri.Add(b);
                    tri.Add(a); tri.Add(a + 1); tri.Add(b + 1);
                }
                shown++;
            }
            wallMesh.Clear();
            if (shown >= 2)
            {
                wallMesh.SetVertices(v); wallMesh.SetColors(c); wallMesh.SetUVs(0, uv);
                wallMesh.SetTriangles(tri, 0); wallMesh.RecalculateBounds();
            }

            // EMBERS that drift UP off the wound while it is open — some big, bright and slow-rising,
            // the rest small chaff. Local rng: this is cosmetic.
            emberAcc += Time.deltaTime * Mathf.Clamp(len * 2.2f, 20f, 60f);
            using (NetSync.Scope local = NetSync.Local())
                while (emberAcc >= 1f)
                {
                    emberAcc -= 1f;
                    float t = Random.Range(0.02f, 0.98f);
                    // Embers only come from stretches at least Open (0.3) open; the rejected tries
                    // still spend their budget.
                    if (OpenAt(t) < Open) continue;
                    Vector3 p = CrackPoint(Mathf.RoundToInt(t * steps)) + Vector3.up * 0.1f;
                    if (Random.value < 0.35f)
                    {   // a big, close, bright ember that rises
                        Fx.Mote(p, Vector3.up * Random.Range(3f, 6f) + Random.insideUnitSphere * 0.8f,
                            new Color(1f, 0.95f, 0.6f), new Color(1f, 0.35f, 0.05f),
                            Random.Range(0.06f, 0.12f), Random.Range(0.7f, 1.3f), -0.6f);
                    }
                    else
                    {   // the usual chaff: right at the crack, barely off the ground
                        Fx.Mote(p, Vector3.up * Random.Range(2f, 4f) + side * Random.Range(-0.4f, 0.4f),
                            cream, light, Random.Range(0.25f, 0.45f), Random.Range(0.35f, 0.6f), -1.5f);
                    }
                }
        }

        /// <summary>Dust and sparks along the opening fissure, then a crater, a shockwave and a last
        /// burst where the blade shut.</summary>
        void Debris()
        {
            using (NetSync.Scope local = NetSync.Local())
            {
                // Dust rises all along the opening fissure...
                int puffs = Mathf.Clamp(Mathf.RoundToInt(len / 3f), 4, 10);
                for (int k = 0; k < puffs; k++)
                {
                    float t = (k + 0.5f) / puffs;
                    Vector3 p = from + dir * (len * t); p.y = GroundAtT(t) + 0.15f;
                    Fx.Burst(p, new Color(0.45f, 0.38f, 0.32f), 6, 7f, 0.16f, 0.8f, 20f, 0.6f);
                    Fx.Sparks(p + Vector3.up * 0.2f, Vector3.up + side * (k % 2 == 0 ? 0.4f : -0.4f),
                        hot, 6, 10f, 0.6f, 0.3f);
                }
                // ...and the landmark hole + shock where the blade shut.
                Vector3 endP = from + dir * len * 0.92f + Vector3.up * (GroundAtT(0.92f) - from.y);
                Fx.Crater(endP, Mathf.Clamp(width * 2.4f, 2.4f, 4.5f), col, dur + 2.5f);
                Fx.Shockwave(endP, Mathf.Clamp(width * 3.2f, 3.5f, 7f), col, 1.5f);
                Fx.Burst(endP + Vector3.up * 0.2f, new Color(0.45f, 0.38f, 0.32f), 14, 9f, 0.2f, 0.9f, 22f, 1.2f);
                Fx.Sparks(endP + Vector3.up * Open, Vector3.up, hot, 12, 12f, 0.7f, 0.35f);
            }
        }

        void Add(Vector3 p, Color k, float a) { v.Add(p); c.Add(new Color(k.r, k.g, k.b, a)); uv.Add(Vector2.zero); }

        void Strip(int shown, int lanes)
        {
            // Rows a and b are consecutive segments of size lanes; each of the lanes-1 gaps
            // becomes a quad drawn with both windings.
            int a = (shown - 1) * lanes, b = shown * lanes;
            for (int l = 0; l < lanes - 1; l++)
            {
                tri.Add(a + l); tri.Add(b + l); tri.Add(b + l + 1);
                tri.Add(a + l); tri.Add(b + l + 1); tri.Add(a + l + 1);
                tri.Add(a + l); tri.Add(b + l + 1); tri.Add(b + l);
                tri.Add(a + l); tri.Add(a + l + 1); tri.Add(b + l + 1);
            }
        }

        /// <summary>Uploads a mesh only when it actually has geometry — Mesh.Clear() is free, while
        /// SetVertices(empty v)/SetColors(empty)/SetTriangles(empty) every frame of an early return is
        /// wasted churn. RecalculateBounds still runs exactly when there is something to center around.</summary>
        void Push(Mesh m, int shown)
        {
            // Cleared first so the index buffer never points past a shorter vertex list uploaded
            // later.
            m.Clear();
            if (shown < 2) return;
            m.SetVertices(v); m.SetColors(c); m.SetTriangles(tri, 0);
            m.RecalculateBounds();
        }

        void OnDestroy()
        {
            if (bladeMesh != null) Destroy(bladeMesh);
            if (riftMesh != null) Destroy(riftMesh);
            if (wallMesh != null) Destroy(wallMesh);
        }
    }

    /// <summary>
    /// A CURVED WEAPON SWEEP: a gradient ribbon — hot core, colour body, dark falloff — through an
    /// arc around the origin, growing in, then whipping through and leaving a dying trail. Built in
    /// world space.
    /// </summary>
    public class SlashRibbon : MonoBehaviour
    {
        Vector3 origin, dir;
        float radius, arc, height, tilt, inner, born, sweep, life;
        bool reverse;
        Color col;
        readonly List<Vector3> v = new List<Vector3>();
        readonly List<Color> c = new List<Color>();
        readonly List<int> tri = new List<int>();
        Mesh mesh;
        static Material mat;

        public static void Spawn(Vector3 origin, Vector3 dir, float radius, float arcDeg,
            Color col, float height, bool reverse, float thickness, float tilt)
        {
            // No visuals on a headless host.
            if (UnityEngine.Application.isBatchMode) return;
            var o = new GameObject("Corte");
            var s = o.AddComponent<SlashRibbon>();
            s.origin = origin; s.dir = dir;
            s.radius = Mathf.Max(0.2f, radius);
            s.arc = Mathf.Clamp(arcDeg, 10f, 360f);
            s.height = height; s.tilt = tilt; s.reverse = reverse;
            Color.RGBToHSV(col, out float sh, out float ss, out float sv);
            if (ss > 0.08f) ss = Mathf.Clamp01(Mathf.Max(ss * 1.35f, 0.6f));
            s.col = Color.HSVToRGB(sh, ss, Mathf.Clamp(sv, 0.55f, 0.92f));
            // inner is the fraction of the radius the ribbon can take up, from 0.32 to 0.78.
            s.inner = Mathf.Clamp(0.32f + thickness * 1.5f, 0.32f, 0.78f);
            s.born = Time.time;
            // A wider arc sweeps longer: 0.06 s plus 0.07 s for a full circle, e.g. 180° gives
            // 0.095 s.
            s.sweep = 0.06f + (s.arc / 360f) * 0.07f;
            s.life = 0.24f + Mathf.Clamp01(thickness * 2f) * 0.09f;

            s.mesh = new Mesh { name = "Corte" };
            s.mesh.MarkDynamic();
            o.AddComponent<MeshFilter>().sharedMesh = s.mesh;
            var mr = o.AddComponent<MeshRenderer>();
            if (mat == null) mat = new Material(Shader.Find("Sprites/Default")) { renderQueue = 3100 };
            mr.sharedMaterial = mat;
            mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off; mr.receiveShadows = false;
        }

        void LateUpdate()
        {
            float t = Time.time - born;
            if (t > sweep + life) { Destroy(gameObject); return; }
            transform.position = Vector3.zero; transform.rotation = Quaternion.identity;
            v.Clear(); c.Clear(); tri.Clear();

            int N = Mathf.Clamp(Mathf.RoundToInt(arc / 5f), 8, 72);
            // L is the number of vertices per segment and must match the five v.Add calls below.
            float azim = Quaternion.LookRotation(dir).eulerAngles.y, L = 5;
            float prog = Mathf.Clamp01(t / sweep); int shown = 0;
            float grow = 0f;
            Color WHITE = Color.white;
            Color edge = Color.Lerp(col, WHITE, 0.45f);
            Color band = Color.Lerp(col, Color.black, 0.35f);

            for (int i = 0; i <= N; i++)
            {
                float u = i / (float)N;
                if (u > prog + 0.0001f) break;
                grow = u * sweep;
                float a = 1f - Mathf.Clamp01((t - grow) / life);
                a *= a;
                // cut rises from 0.35 at both ends to 1 mid-arc, so the ribbon is widest in the
                // middle of the swing.
                float cut = Mathf.Sin(Mathf.Clamp01(u) * Mathf.PI);
                cut = 0.35f + 0.65f * cut;
                float ang = Mathf.Lerp(-arc / 2f, arc / 2f, reverse ? 1 - u : u);
                Vector3 a2 = Quaternion.Euler(0, azim + ang, 0) * Vector3.forward;
                // tilt lifts one side of the arc and drops the other, since sin(ang) changes sign
                // about the heading.
                float h = height + Mathf.Sin(ang * Mathf.Deg2Rad) * tilt;
                Vector3 lift = Vector3.up * h;
                float off = radius * (1f - inner * cut);
                v.Add(origin + lift + a2 * off); c.Add(new Color(col.r, col.g, col.b, 0.05f * a));
                v.Add(origin + lift + a2 * Mathf.Lerp(off, radius, 0.45f)); c.Add(new Color(col.r, col.g, col.b, 0.80f * a));
                v.Add(origin + lift + a2 * radius * 0.94f); c.Add(new Color(col.r, col.g, col.b, 0.95f * a));
                v.Add(origin + lift + a2 * radius * 0.99f); c.Add(new Color(edge.r, edge.g, edge.b, 1.00f * a));
                v.Add(origin + lift + a2 * radius * 1.05f); c.Add(new Color(band.r, band.g, band.b, 0.50f * a));
                if (shown > 0)
                {
                    int a0 = (shown - 1) * (int)L, a1 = shown * (int)L;
                    for (int q = 0; q < 4; q++)
                    {
                        tri.Add(a0 + q); tri.Add(a1 + q); tri.Add(a1 + q + 1);
                        tri.Add(a0 + q); tri.Add(a1 + q + 1); tri.Add(a0 + q + 1);
                    }
                }
                shown++;
            }
            mesh.Clear();
            if (shown < 2) return;
            mesh.SetVertices(v); mesh.SetColors(c); mesh.SetTriangles(tri, 0);
            mesh.RecalculateBounds();
        }

        void OnDestroy() { if (mesh != null) Destroy(mesh); }
    }
}
