using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Dodge telegraphs: one warning mesh per attack, shown for its wind-up with a filling "charge" and a flash on impact.
    /// Shared spawns are passed to <see cref="OnSpawn"/>; copies spawned with share==false are not forwarded.
    /// </summary>
    public static class Telegraph
    {
        /// <summary>
        /// Byte-backed, so a shape fits in one byte wherever it is stored or sent.
        /// </summary>
        public enum Shape : byte { Circle, Cone, Line, Ring }
        /// <summary>Receives shared spawns: (shape, origin, dir, a, b, seconds, color, source).</summary>
        public static System.Action<Shape, Vector3, Vector3, float, float, float, Color, Fighter> OnSpawn;
        public static readonly Color Danger = new Color(1f, 0.16f, 0.1f);          // bright red
        public static readonly Color Heavy = new Color(1f, 0.05f, 0.35f);          // crimson (big finishers)
        public static readonly Color Soft = new Color(1f, 0.72f, 0.30f, 0.42f);    // ground AoE, dim amber

        static Material mat;
        internal static Material Mat
        {
            get
            {
                if (mat == null)
                {
                    // Custom telegraph shader, falling back to Sprites/Default; colors come from the mesh vertices.
                    // renderQueue 2990 draws just before the transparent queue (3000).
                    Shader sh = Resources.Load<Shader>("RennemexTelegraph");
                    if (sh == null) sh = Shader.Find("Sprites/Default");
                    mat = new Material(sh) { renderQueue = 2990 };
                }
                return mat;
            }
        }

        public static void Circle(Vector3 center, float radius, float seconds, Color? c = null, Fighter src = null)
            => Spawn(Shape.Circle, center, Vector3.forward, radius, 0f, seconds, c ?? Danger, src, true);
        public static void Cone(Vector3 origin, Vector3 dir, float range, float angleDeg, float seconds, Color? c = null, Fighter src = null)
            => Spawn(Shape.Cone, origin, dir, range, angleDeg, seconds, c ?? Danger, src, true);
        public static void Line(Vector3 origin, Vector3 dir, float length, float width, float seconds, Color? c = null, Fighter src = null)
            => Spawn(Shape.Line, origin, dir, length, width, seconds, c ?? Danger, src, true);
        public static void Ring(Vector3 center, float outer, float inner, float seconds, Color? c = null, Fighter src = null)
            => Spawn(Shape.Ring, center, Vector3.forward, outer, inner, seconds, c ?? Danger, src, true);

        public static void Spawn(Shape s, Vector3 p, Vector3 dir, float a, float b, float seconds, Color c, Fighter src = null, bool share = false)
        {
            // Very short or tiny telegraphs are dropped before they are forwarded, so listeners
            // never get one that is not drawn locally.
            if (seconds <= 0.02f || a <= 0.05f) return;
            // The listener is called before the local mesh is made. Copies created with share set
            // to false are not forwarded again, which avoids a loop.
            if (share) OnSpawn?.Invoke(s, p, dir, a, b, seconds, c, src);
            var go = new GameObject("Telegraph");
            go.AddComponent<TelegraphFx>().Init(s, p, dir, a, b, seconds, c);
        }

        /// <summary>Ground height at (x, z); the fallback is used when no ground query is set, it returns NaN, or it is more than 3.5 away.</summary>
        internal static float Ground(float x, float z, float fallback)
        {
            System.Func<float, float, float> f = GameBounds.GroundAt;
            if (f == null) return fallback;
            float h = f(x, z);
            // The height query is rejected if it jumps more than 3.5 from the fallback height, so
            // a bad reading cannot lift the shape far off.
            return float.IsNaN(h) || Mathf.Abs(h - fallback) > 3.5f ? fallback : h;
        }
    }

    /// <summary>Mesh telegraph + short feedback pop.</summary>
    public class TelegraphFx : MonoBehaviour
    {
        Telegraph.Shape shape; Vector3 origin, fwd, right; float a, b, dur, t; Color col;
        Mesh baseMesh, fillMesh; bool popped;
        static readonly float[] BaseU = { 0f, 0.30f, 0.55f, 0.75f, 0.90f, 0.955f, 1f }; // outline bands from inner to outer edge
        static readonly float[] FillU = { 0f, 0.35f, 0.65f, 0.85f, 1f };                // filling area: center -> outer edge
        readonly System.Collections.Generic.List<Vector3> verts = new System.Collections.Generic.List<Vector3>();
        readonly System.Collections.Generic.List<Color> cols = new System.Collections.Generic.List<Color>();
        readonly System.Collections.Generic.List<int> tris = new System.Collections.Generic.List<int>();
        float amul = 1f;
        float flatY = float.NaN;

        public void Init(Telegraph.Shape s, Vector3 p, Vector3 dir, float a, float b, float seconds, Color c)
        {
            shape = s; origin = p; this.a = a; this.b = b; dur = seconds; col = c;
            // The colour's alpha becomes an overall opacity multiplier, and the colour itself is
            // made opaque. For example, Soft at 0.42 draws everything at 42 percent. An alpha of
            // 0.01 or less counts as 1.
            amul = c.a > 0.01f ? c.a : 1f; col.a = 1f;
            dir.y = 0f; fwd = dir.sqrMagnitude > 1e-4f ? dir.normalized : Vector3.forward;
            // Because fwd is flat, this is a unit vector to the side of the direction on the
            // ground.
            right = Vector3.Cross(Vector3.up, fwd);
            transform.position = Vector3.zero; // the mesh is already created in world space
            baseMesh = MakeObj("Area"); fillMesh = MakeObj("Fill");
            Build(baseMesh, 1f, true, 0f);
            // The fill starts at 2 percent of the radius rather than 0, so its mesh never
            // collapses to a single point.
            Build(fillMesh, 0.02f, false, 0f);
        }

        Mesh MakeObj(string n)
        {
            var go = new GameObject(n);
            go.transform.SetParent(transform, false); // child of the effect, so it goes away with it
            var m = new Mesh { name = n }; m.MarkDynamic();
            go.AddComponent<MeshFilter>().sharedMesh = m;
            var mr = go.AddComponent<MeshRenderer>(); mr.sharedMaterial = Telegraph.Mat;
            mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off; mr.receiveShadows = false;
            return m;
        }

        /// <summary>
        /// Circles and rings get 9 segments per unit of radius, clamped to 24 to 72. Cones get one
        /// segment per 6 degrees, clamped to 8 to 30. Lines need only 4.
        /// </summary>
        int Segs => shape == Telegraph.Shape.Circle || shape == Telegraph.Shape.Ring ? Mathf.Clamp(Mathf.RoundToInt(a * 9f), 24, 72)
                  : shape == Telegraph.Shape.Cone ? Mathf.Clamp(Mathf.RoundToInt(b / 6f), 8, 30) : 4;

        /// <summary>Maps (u, v) in [0,1] x [0,1] to 3D: u radial/along, v angular (circles, rings, cones) or across (lines).</summary>
        Vector3 Point(float u, float v)
        {
            Vector3 lp;
            switch (shape)
            {
                case Telegraph.Shape.Circle: float ang = v * Mathf.PI * 2f; lp = origin + new Vector3(Mathf.Cos(ang), 0, Mathf.Sin(ang)) * (a * u); break;
                case Telegraph.Shape.Ring: float angr = v * Mathf.PI * 2f; lp = origin + new Vector3(Mathf.Cos(angr), 0, Mathf.Sin(angr)) * Mathf.Lerp(b, a, u); break;
                // v runs across the full angle of the cone, so b is the total spread in degrees
                // and half is the offset from the forward direction.
                case Telegraph.Shape.Cone: float half = (v - 0.5f) * b * Mathf.Deg2Rad; Vector3 d = fwd * Mathf.Cos(half) + right * Mathf.Sin(half); lp = origin + d * (a * u); break;
                default: lp = origin + fwd * (a * u) + right * ((v - 0.5f) * b); break; // Line
            }
            // Flat height, computed once: ground at the origin, raised to the highest of four probes around it
            // as long as that probe is less than 1.2 above.
            if (float.IsNaN(flatY))
            {
                float h = Telegraph.Ground(origin.x, origin.z, origin.y);
                float probe = shape == Telegraph.Shape.Circle || shape == Telegraph.Shape.Ring ? a * 0.5f : a * 0.4f;
                for (int k = 0; k < 4; k++)
                {
                    float ang = k * Mathf.PI * 0.5f;
                    float around = Telegraph.Ground(origin.x + Mathf.Cos(ang) * probe, origin.z + Mathf.Sin(ang) * probe, origin.y);
                    // A probe is only accepted if it is higher and within 1.2, so a nearby wall or
                    // cliff does not lift the shape.
                    if (around > h && around - h < 1.2f) h = around;
                }
                // The shape is drawn 0.09 above the ground to avoid z-fighting. The whole mesh
                // stays flat and does not follow the slope.
                flatY = h + 0.09f;
            }
            lp.y = flatY;
            return lp;
        }

        // Grid builder: one row of vertices per u band, K vertices per row; quads join neighbouring rows.
        void Build(Mesh m, float scale, bool isBase, float pulse)
        {
            verts.Clear(); cols.Clear(); tris.Clear();
            float[] us = isBase ? BaseU : FillU;
            int seg = Segs;
            // Circles and rings wrap around; cones and lines get a closing vertex at v = 1 instead.
            bool closed = shape == Telegraph.Shape.Circle || shape == Telegraph.Shape.Ring;
            int cuts = closed ? seg : seg + 1;
            var vs = new System.Collections.Generic.List<float>();
            for (int i = 0; i < cuts; i++) vs.Add((float)i / seg);
            // For cones and lines, the outline gets extra columns at 15 percent of one segment in
            // from each side edge. This keeps the bright side edges to a thin strip.
            if (!closed && isBase) { vs.Insert(1, (0.6f / seg) * 0.25f); vs.Insert(vs.Count - 1, 1f - (0.6f / seg) * 0.25f); } // narrow strips next to both side edges of the outline
            int K = vs.Count;
            for (int ki = 0; ki < us.Length; ki++)
            {
                float u = us[ki] * scale;
                for (int vi = 0; vi < K; vi++)
                {
                    float v = vs[vi];
                    verts.Add(Point(u, v));
                    float alpha; Color c2;
                    if (isBase)
                    {
                        float flash = us[ki] >= 0.95f ? 1f : 0f;                        // bright outer edge
                        if (!closed && (vi == 0 || vi == K - 1) && us[ki] > 0.02f) flash = 1f; // cone/line -> bright side edges
                        if (shape == Telegraph.Shape.Ring && us[ki] <= 0.001f) flash = 1f;       // ring -> bright inner edge
                        // Interior alpha rises from 0.10 to 0.32 toward the outer edge, and
                        // flashed edges reach 0.95. Pulse changes everything by up to 15 percent.
                        alpha = Mathf.Lerp(0.10f + 0.22f * us[ki] * us[ki], 0.95f, flash) * (0.85f + 0.15f * pulse);
                        c2 = Color.Lerp(col, Color.white, flash * 0.18f); c2.a = alpha * amul;
                    }
                    else
                    {
                        alpha = us[ki] >= 0.84f ? 0.55f : 0.32f;                        // filling area - calmer than the outline
                        c2 = Color.Lerp(col, new Color(1f, 0.55f, 0.3f), us[ki] >= 0.84f ? 0.35f : 0f);
                        c2.a = alpha * amul;
                    }
                    cols.Add(c2);
                }
            }
            int V = us.Length, W = K;
            // Closed shapes join the last column back to column 0 through the modulo; open ones
            // stop one column early.
            int wrap = closed ? K : K - 1; // closed shapes wrap around in the index; cones/lines don't
            for (int ki = 0; ki < V - 1; ki++)
                for (int vi = 0; vi < wrap; vi++)
                {
                    int vj = closed ? (vi + 1) % K : vi + 1;
                    int i00 = ki * W + vi, i01 = ki * W + vj, i10 = (ki + 1) * W + vi, i11 = (ki + 1) * W + vj;
                    tris.Add(i00); tris.Add(i10); tris.Add(i11);
                    tris.Add(i00); tris.Add(i11); tris.Add(i01);
                }
            m.Clear(); m.SetVertices(verts); m.SetColors(cols); m.SetTriangles(tris, 0); m.RecalculateBounds();
        }

        void Update()
        {
            t += Time.deltaTime;
            if (!popped)
            {
                float f = Mathf.Clamp01(t / dur);
                // The pulse speeds up from 12 to 26 once the wind-up is over 70 percent done, as a
                // warning that the hit is about to land.
                float buzz = Mathf.Sin(t * (f > 0.7f ? 26f : 12f)) * 0.5f + 0.5f;
                Build(fillMesh, Mathf.Max(0.02f, f), false, 0f);
                Build(baseMesh, 1f, true, buzz);
                // On impact the timer restarts for the pop, and the colour shifts halfway toward
                // white.
                if (t >= dur) { popped = true; t = 0f; col = Color.Lerp(col, Color.white, 0.5f); }
                return;
            }
            float k = 1f - t / 0.2f; // short pop on impact
            if (k <= 0f) { Destroy(gameObject); return; }
            // The pop rebuilds the base mesh as a non-base grid, so it takes the fill's bands and
            // colours. It grows by up to 6 percent over 0.2 seconds.
            Build(baseMesh, 1f + (1f - k) * 0.06f, false, 0f); // slight expansion during pop
            var cols = baseMesh.colors;
            // Multiplying by k times 1.4 keeps the fade near full strength early in the 0.2 second
            // pop; alpha above 1 is left as it is.
            for (int i = 0; i < cols.Length; i++) { var co = cols[i]; co.a *= k * 1.4f; cols[i] = co; } // quick fade
            baseMesh.colors = cols;
            if (fillMesh.vertexCount > 0) fillMesh.Clear();
        }

        void OnDestroy()
        {
            // The meshes were created with new Mesh, so they are destroyed here along with the
            // effect.
            if (baseMesh != null) Destroy(baseMesh);
            if (fillMesh != null) Destroy(fillMesh);
        }
    }
}
