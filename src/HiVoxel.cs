/*
 * Builds a voxel humanoid at runtime and returns it as a tree of jointed Transforms. Build picks a
 * set of body measurements, then creates pivot Transforms through VoxelFactory.Pivot for hips,
 * legs, torso, chest, arms, head and hair. For each pivot it fills a sparse VG grid with shape
 * calls, each of which takes a callback that colours or rejects every cell centre. Part then turns
 * each grid into a culled, vertex-coloured Mesh that uses one lazily cached static material.
 * Shapes are written in call order, so a later shape overwrites an earlier one where they overlap,
 * and PaintFront only sees cells that already exist. Hair is built after the head pivot exists,
 * and the weapon sockets are created after both hands are assigned.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// High-resolution (4 cm) voxel humanoid character builder.
    /// Exposes a small geometry API (rounded ellipsoids, capsule limbs) that voxelises into
    /// sparse grids with per-voxel noise shading and face culling, meshed with vertex colours.
    /// </summary>
    public static class HiVoxel
    {
        // ------------------------------------------------------------------ grid
        public class VG
        {
            /// <summary>
            /// Edge length of one cubic cell in local units. Every integer key k stands for the
            /// cell centred at k * c.
            /// </summary>
            public readonly float c; // cell size
            /// <summary>
            /// Amplitude handed to Shade on every Fill write. At 0, the default and the value every
            /// grid in Build uses, the colour factor is exactly 1.
            /// </summary>
            public readonly float noise;
            /// <summary>
            /// Read only by ToMesh. When set, vertex normals bend toward the ellipsoid described by
            /// smoothCenter and smoothHalf, and the fixed per-direction face shading is dropped.
            /// </summary>
            public bool smooth;         // spherize vertex normals for a soft beveled look
            public Vector3 smoothCenter;
            /// <summary>
            /// Read only by ToMesh. Normals of all face corners that share a position are summed
            /// and blended in, and the per-direction shading is disabled, as it is for smooth.
            /// </summary>
            public bool avg;            // smooth-style: average normals shared by coincident corners
            /// <summary>
            /// Sparse occupancy map from cell key to colour. An absent key is empty space, and a
            /// repeated write to the same key keeps only the last colour.
            /// </summary>
            public readonly Dictionary<Vector3Int, Color32> v = new Dictionary<Vector3Int, Color32>();
            public Vector3 smoothHalf = Vector3.one;
            /// <summary>
            /// Exponent read by Ellipsoid. At or below 2.01 the cheap squared test is used, and
            /// above that each axis term is raised to this power, which flattens the sides toward
            /// the bounding box.
            /// </summary>
            public float boxy = 2f;     // exponent: 2 = ellipsoid, larger = boxier

            /// <summary>
            /// The order is relied on by ToMesh: indices 0–1 are the X faces, 2–3 the Y faces (2 is
            /// up, 3 is down) and 4–5 the Z faces.
            /// </summary>
            static readonly Vector3Int[] Dirs =
            {
                Vector3Int.right, Vector3Int.left, Vector3Int.up, Vector3Int.down,
                new Vector3Int(0,0,1), new Vector3Int(0,0,-1)
            };

            public VG(float cell = 0.04f, float noise = 0f) { c = cell; this.noise = noise; }
            /// <summary>
            /// Quantises by the class constant C (0.04), not by a grid's own cell size. The hair
            /// code uses it only to seed the colour grain in HairCol.
            /// </summary>
            public static Vector3Int K(Vector3 p) => new Vector3Int(Mathf.RoundToInt(p.x / C), Mathf.RoundToInt(p.y / C), Mathf.RoundToInt(p.z / C));
            /// <summary>
            /// Rounds to the nearest cell. For example p.x = 0.05 with c = 0.04 gives 1.25, which
            /// becomes key 1. Mathf.RoundToInt sends exact .5 ties to the even integer.
            /// </summary>
            public Vector3Int Key(Vector3 p) => new Vector3Int(Mathf.RoundToInt(p.x / c), Mathf.RoundToInt(p.y / c), Mathf.RoundToInt(p.z / c));
            /// <summary>
            /// Inverse of Key. It gives the world-space centre of a cell, and this is the point
            /// every colour callback is evaluated at.
            /// </summary>
            public Vector3 P(Vector3Int k) => new Vector3(k.x * c, k.y * c, k.z * c);

            /// <summary>
            /// Visits every key in the inclusive box between Key(min) and Key(max) and calls f at
            /// each cell centre. A null result leaves that cell as it was, so shapes only add or
            /// recolour and never clear. A colour result is passed through Shade and overwrites any
            /// earlier value.
            /// </summary>
            public void Fill(Vector3 min, Vector3 max, Func<Vector3, Color?> f)
            {
                Vector3Int lo = Key(min), hi = Key(max);
                // Runs in three nested inclusive loops, so the cost grows with the box volume. A
                // box padded by one radius on each side is scanned in full even when the shape is
                // thin.
                for (int x = lo.x; x <= hi.x; x++)
                    for (int y = lo.y; y <= hi.y; y++)
                        for (int z = lo.z; z <= hi.z; z++)
                        {
                            var k = new Vector3Int(x, y, z);
                            Color? col = f(P(k));
                            if (col.HasValue) v[k] = Shade(col.Value, k, noise);
                        }
            }

            public void Ellipsoid(Vector3 ctr, Vector3 r, Func<Vector3, Color?> f)
            {
                // Scans the axis-aligned box ctr ± r. Every cell accepted by either test below
                // lies inside it, because each term must be at most 1.
                Fill(ctr - r, ctr + r, (p) =>
                {
                    Vector3 d = p - ctr;
                    // Normalised distance from the centre. For example d = (0.1, 0, 0) with r.x =
                    // 0.2 gives 0.25, which is inside. Cells with a value up to 1 are kept and
                    // handed to f.
                    float nm = boxy <= 2.01f
                        ? (d.x * d.x) / (r.x * r.x) + (d.y * d.y) / (r.y * r.y) + (d.z * d.z) / (r.z * r.z)
                        : Mathf.Pow(Mathf.Abs(d.x / r.x), boxy) + Mathf.Pow(Mathf.Abs(d.y / r.y), boxy) + Mathf.Pow(Mathf.Abs(d.z / r.z), boxy);
                    if (nm <= 1f) return f(p);
                    return default;
                });
            }

            /// <summary>
            /// Tapered capsule. Each cell is projected onto segment ab to get a parameter t, the
            /// radius is interpolated from ra to rb, and the z offset is divided by zScale so the
            /// cross-section is stretched along z. The callback also receives t so that colour can
            /// vary along the length.
            /// </summary>
            public void Capsule(Vector3 a, Vector3 b, float ra, float rb, Func<Vector3, float, Color?> f, float zScale = 1f)
            {
                float rMax = Mathf.Max(ra, rb);
                // The box is padded by the larger radius on every axis. The z padding does not
                // include zScale.
                Vector3 min = Vector3.Min(a, b) - Vector3.one * rMax, max = Vector3.Max(a, b) + Vector3.one * rMax;
                // The length squared is floored so that a degenerate segment with a == b gives t =
                // 0 and a plain sphere of radius ra instead of a division by zero.
                Vector3 ab = b - a; float L2 = Mathf.Max(1e-6f, ab.sqrMagnitude);
                Fill(min, max, (p) =>
                {
                    // Example: a = (0,0,0), b = (0,-0.4,0) and p = (0.05,-0.1,0) give a dot
                    // product of 0.04 and L2 = 0.16, so t = 0.25 and the radius is a quarter of
                    // the way from ra to rb.
                    float t = Mathf.Clamp01(Vector3.Dot(p - a, ab) / L2);
                    Vector3 closest = a + ab * t;
                    Vector3 d = p - closest; d.z /= zScale;
                    float r = Mathf.Lerp(ra, rb, t);
                    if (d.sqrMagnitude > r * r) return default;
                    return f(p, t);
                });
            }

            /// <summary>Limb tube: centre follows from a to b plus an offset, radius varies
            /// along its length, with rounded caps past the ends.</summary>
            public void Limb(Vector3 a, Vector3 b, Func<float, float> rad, Func<float, Vector3> off, Func<Vector3, float, Color?> f, float zScale = 1f)
            {
                // Samples radius plus offset length at t = 0, 0.1, …, 1.0 to size the scan box. A
                // profile that peaks between samples could reach past this padding.
                float rMax = 0f;
                for (int s = 0; s <= 10; s++) { float tt = s / 10f; rMax = Mathf.Max(rMax, rad(tt) + off(tt).magnitude); }
                Vector3 min = Vector3.Min(a, b) - Vector3.one * rMax, max = Vector3.Max(a, b) + Vector3.one * rMax;
                Vector3 ab = b - a; float L2 = Mathf.Max(1e-6f, ab.sqrMagnitude);
                Fill(min, max, (p) =>
                {
                    // Unclamped projection. Values below 0 or above 1 mean the cell lies beyond an
                    // end of the axis.
                    float tRaw = Vector3.Dot(p - a, ab) / L2;
                    // Cells more than 8% of the segment length past either end are dropped
                    // outright. The caps below are therefore cut flat wherever the end radius
                    // exceeds 0.08 of the length.
                    if (tRaw < -0.08f || tRaw > 1.08f) return default;
                    float t = Mathf.Clamp01(tRaw);
                    Vector3 axis = a + ab * t + off(t);
                    Vector3 d = p - axis; d.z /= zScale;
                    float r = rad(t);
                    // Spherical caps past the ends so the cylinder has rounded caps, not a flat disc.
                    if (tRaw < 0f || tRaw > 1f) { float over = (tRaw < 0f ? -tRaw : tRaw - 1f) * Mathf.Sqrt(L2); r = Mathf.Sqrt(Mathf.Max(0f, r * r - over * over)); }
                    if (d.sqrMagnitude > r * r) return default;
                    return f(p, t);
                });
            }

            /// <summary>
            /// Box with rounded edges. For each axis it measures how far the cell lies outside the
            /// inner box shrunk by rad, and keeps the cell while that excess vector is no longer
            /// than rad.
            /// </summary>
            public void RoundBox(Vector3 ctr, Vector3 half, float rad, Func<Vector3, Color?> f)
            {
                Fill(ctr - half, ctr + half, (p) =>
                {
                    Vector3 e = new Vector3(
                        Mathf.Max(0f, Mathf.Abs(p.x - ctr.x) - (half.x - rad)),
                        Mathf.Max(0f, Mathf.Abs(p.y - ctr.y) - (half.y - rad)),
                        Mathf.Max(0f, Mathf.Abs(p.z - ctr.z) - (half.z - rad)));
                    if (e.sqrMagnitude > rad * rad) return default;
                    return f(p);
                });
            }

            /// <summary>
            /// Removes every occupied cell whose centre satisfies f. Keys are collected first
            /// because removing entries while enumerating the dictionary would throw.
            /// </summary>
            public void Erase(Func<Vector3, bool> f)
            {
                var del = new List<Vector3Int>();
                foreach (var kv in v) if (f(P(kv.Key))) del.Add(kv.Key);
                foreach (var k in del) v.Remove(k);
            }

            /// <summary>Relief: paint the visible surface as seen from +Z (face) with layers behind.</summary>
            public void PaintFront(Func<Vector3, Color?> f)
            {
                // Finds the highest z key in each (x, y) column, which is the surface facing +Z.
                var front = new Dictionary<Vector2Int, int>();
                foreach (var k in v.Keys)
                {
                    var q = new Vector2Int(k.x, k.y);
                    // Keeps the larger z. The first cell seen in a column is stored
                    // unconditionally.
                    if (!front.TryGetValue(q, out int z) || k.z > z) front[q] = k.z;
                }
                foreach (var kv in front)
                {
                    var k = new Vector3Int(kv.Key.x, kv.Key.y, kv.Value);
                    Color? col = f(P(k));
                    if (col.HasValue)
                    {
                        // Paints the front cell with the raw colour. This skips Shade, unlike
                        // Fill.
                        v[k] = col.Value;
                        var behind = new Vector3Int(k.x, k.y, k.z - 1);
                        // The cell one step behind is recoloured too, but only if it is already
                        // occupied, so painting never adds geometry.
                        if (v.ContainsKey(behind)) v[behind] = col.Value;
                    }
                }
            }

            // ---- formas com cor por ponto ----
            /// <summary>Cápsula ao longo de z, centrada em c: comprimento len, raio r0 numa ponta e r1 na outra, z esticado por 1 + k.</summary>
            public void Capsule(Vector3 c, float len, float r0, float r1, float k, Func<Vector3, Color?> f)
            {
                // Half-length along z. The capsule runs from c − h to c + h, and its z stretch is
                // 1 + k.
                Vector3 h = new Vector3(0f, 0f, len * 0.5f);
                Capsule(c - h, c + h, r0, r1, (p, t) => f(p), 1f + k);
            }
            /// <summary>
            /// Adapter that drops the t argument so a point-only colour callback can be used.
            /// </summary>
            public void Capsule(Vector3 a, Vector3 b, float ra, float rb, float zScale, Func<Vector3, Color?> f) => Capsule(a, b, ra, rb, (p, t) => f(p), zScale);
            /// <summary>Membro com desvio vertical (off) ao longo do comprimento.</summary>
            public void Limb(Vector3 a, Vector3 b, Func<float, float> rad, Func<float, float> off, Func<Vector3, float, Color?> f, float zScale = 1f)
                => Limb(a, b, rad, t => Vector3.up * off(t), f, zScale);
            /// <summary>Cone da base (raio r0) na direção dir, comprimento len, até o raio r1.</summary>
            public void Cone(Vector3 bas, Vector3 dir, float r0, float len, float r1, Func<Vector3, Color?> f)
                => Capsule(bas, bas + dir.normalized * len, r0, r1, (p, t) => f(p));
            /// <summary>Arco (costela, crista, cicatriz) de raio r em volta do eixo por c, dos ângulos a0 a a1 (rad).</summary>
            public void Rib(Vector3 c, Vector3 axis, float r, float a0, float a1, Func<Vector3, Color?> f)
            {
                Vector3 n = axis.normalized;
                // Builds an orthonormal basis (u, v) around the arc axis. The helper vector
                // switches from up to right when the axis is within about 25° of vertical, so the
                // cross product does not collapse.
                Vector3 u = Vector3.Cross(n, Mathf.Abs(n.y) < 0.9f ? Vector3.up : Vector3.right).normalized, v = Vector3.Cross(n, u);
                // Tube thickness is at least 1.2 cells, so thin arcs still produce solid voxels.
                float th = Mathf.Max(this.c * 1.2f, r * 0.06f);
                // About one segment per two cells of arc length. Example: r = 0.2 over π/2 gives a
                // length of 0.314 and 0.314 / 0.08 ≈ 3.9, so 4 segments are used. There are never
                // fewer than 2.
                int segs = Mathf.Max(2, Mathf.CeilToInt(Mathf.Abs(a1 - a0) * r / (this.c * 2f)));
                Vector3 prev = c + (u * Mathf.Cos(a0) + v * Mathf.Sin(a0)) * r;
                for (int i = 1; i <= segs; i++)
                {
                    float a = Mathf.Lerp(a0, a1, i / (float)segs);
                    Vector3 p1 = c + (u * Mathf.Cos(a) + v * Mathf.Sin(a)) * r;
                    // Each chord is a straight capsule between consecutive points on the arc, and
                    // neighbouring chords share their end points so the arc has no gaps.
                    Capsule(prev, p1, th, th, (p, t) => f(p));
                    prev = p1;
                }
            }
            /// <summary>Crânio: caixa craniana r em c, arcada (brow), maxilar (jaw) e nuca (back) proporcionais.</summary>
            public void Skull(Vector3 c, Vector3 r, float brow, float jaw, float back, Func<Vector3, Color?> f)
            {
                // Cranium, brow ridge, jaw and back-of-head ellipsoids are layered in this order
                // with the same callback. Any overlap keeps the later colour.
                Ellipsoid(c, r, f);
                Ellipsoid(c + new Vector3(0f, r.y * 0.4f, r.z * 0.45f), new Vector3(r.x * brow * 1.6f, r.y * 0.25f, r.z * 0.3f), f);
                Ellipsoid(c + new Vector3(0f, -r.y * 0.45f, r.z * 0.3f), new Vector3(r.x * jaw, r.y * 0.35f, r.z * 0.6f), f);
                Ellipsoid(c + new Vector3(0f, r.y * 0.1f, -r.z * 0.4f), r * back, f);
            }

            /// <summary>
            /// Emits a separate quad for each exposed face of each cell, so vertices are never
            /// shared between faces. Faces against cells of other grids are not culled, because
            /// each grid becomes its own mesh.
            /// </summary>
            public Mesh ToMesh(string name)
            {
                var verts = new List<Vector3>(); var normals = new List<Vector3>(); var cols = new List<Color32>(); var tris = new List<int>();
                // Half the cell size. Face centres sit this far from the cell centre, and quad
                // corners sit this far from the face centre along both tangents.
                float h = c * 0.5f;
                foreach (var kv in v)
                {
                    Vector3Int k = kv.Key; Vector3 ctr = P(k);
                    for (int d = 0; d < 6; d++)
                    {
                        // Culling: the face is skipped when the neighbouring cell in that
                        // direction is occupied, so only faces on the surface are emitted.
                        if (v.ContainsKey(k + Dirs[d])) continue;
                        Vector3 nrm = (Vector3)Dirs[d];
                        // Tangent pair per axis. X faces use (forward, up), Y faces use (right,
                        // forward) and Z faces use (right, up), and the line below forces that
                        // last pair.
                        Vector3 right = d < 2 ? Vector3.forward : (d < 4 ? Vector3.right : Vector3.right);
                        Vector3 up = d < 2 ? Vector3.up : (d < 4 ? Vector3.forward : Vector3.up);
                        if (d >= 4) { right = Vector3.right; up = Vector3.up; }
                        Vector3 fc = ctr + nrm * h;
                        // Fixed directional shading for the faceted look: up faces ×1.05, down
                        // faces ×0.84, all side faces ×0.96.
                        float shade = (avg || smooth) ? 1f : (d == 2 ? 1.05f : (d == 3 ? 0.84f : 0.96f));
                        // Multiplies the colour by the shade and resets alpha to 1. Converting
                        // back to Color32 clamps any channel pushed above 1.
                        Color32 col = kv.Value; { Color cc = col; cc *= shade; cc.a = 1f; col = cc; }
                        int s = verts.Count;
                        // Corners are added in the order (−right,−up), (+right,−up), (+right,+up),
                        // (−right,+up), which the index pattern below depends on.
                        verts.Add(fc - right * h - up * h); verts.Add(fc + right * h - up * h); verts.Add(fc + right * h + up * h); verts.Add(fc - right * h + up * h);
                        for (int i = 0; i < 4; i++)
                        {
                            Vector3 nn = nrm;
                            if (smooth)
                            {
                                // Spherize: normal points from the region centre out through this vertex
                                // (ellipsoid normal), blended toward the face normal so edges stay crisp.
                                Vector3 d2 = verts[s + i] - smoothCenter;
                                // Divides the offset from smoothCenter by the squared
                                // half-extents, which gives the gradient direction of an ellipsoid
                                // with those half-axes rather than a plain radial direction.
                                Vector3 sn = new Vector3(d2.x / (smoothHalf.x * smoothHalf.x), d2.y / (smoothHalf.y * smoothHalf.y), d2.z / (smoothHalf.z * smoothHalf.z)).normalized;
                                // Moves 85% of the way from the flat face normal toward the
                                // ellipsoid normal.
                                nn = Vector3.Slerp(nrm, sn, 0.85f);
                            }
                            normals.Add(nn); cols.Add(col);
                        }
                        // Picks the winding that matches the face normal. For the +X face, right =
                        // (0,0,1) and up = (0,1,0) give a cross product of (−1,0,0), so the
                        // second, reversed order is used.
                        if (Vector3.Dot(Vector3.Cross(right, up), nrm) >= 0f) { tris.Add(s); tris.Add(s + 1); tris.Add(s + 2); tris.Add(s); tris.Add(s + 2); tris.Add(s + 3); }
                        else { tris.Add(s); tris.Add(s + 2); tris.Add(s + 1); tris.Add(s); tris.Add(s + 3); tris.Add(s + 2); }
                    }
                }
                // Corners lie at odd multiples of half a cell. Scaling by inv = 2 / c turns a
                // corner at (k + 0.5)·c into the integer 2k + 1, so corners at the same position
                // from different faces share a key.
                if (avg)
                {
                    // Smooth/flat style ("avg"): every corner is shared, so averaging the normals
                    // of the coincident face corners makes the faces appear beveled/round.
                    var acc = new Dictionary<Vector3Int, Vector3>();
                    float inv = 1f / (c * 0.5f);
                    for (int i = 0; i < verts.Count; i++)
                    {
                        var k = new Vector3Int(Mathf.RoundToInt(verts[i].x * inv), Mathf.RoundToInt(verts[i].y * inv), Mathf.RoundToInt(verts[i].z * inv));
                        // Accumulates the raw sum of normals per corner position. A missing key
                        // starts from the zero vector.
                        acc.TryGetValue(k, out Vector3 n); acc[k] = n + normals[i];
                    }
                    for (int i = 0; i < verts.Count; i++)
                    {
                        var k = new Vector3Int(Mathf.RoundToInt(verts[i].x * inv), Mathf.RoundToInt(verts[i].y * inv), Mathf.RoundToInt(verts[i].z * inv));
                        Vector3 n = acc[k];
                        // Moves 80% of the way toward the averaged direction. The length check
                        // skips corners whose normals cancel out, where normalising would be
                        // undefined.
                        if (n.sqrMagnitude > 1e-6f) normals[i] = Vector3.Slerp(normals[i], n.normalized, 0.8f);
                    }
                }
                var m = new Mesh { name = name };
                // Switches to 32-bit indices above 65000 vertices, since 16-bit indices cannot
                // address more than 65535 vertices.
                m.indexFormat = verts.Count > 65000 ? UnityEngine.Rendering.IndexFormat.UInt32 : UnityEngine.Rendering.IndexFormat.UInt16;
                m.SetVertices(verts); m.SetNormals(normals); m.SetColors(cols); m.SetTriangles(tris, 0);
                // Bounds are recalculated after all vertex data is set so culling uses the final
                // extents.
                m.RecalculateBounds();
                return m;
            }
        }

        /// <summary>
        /// Default cell size: 4 cm per voxel in model units, before the 1.2 root scale applied in
        /// Build.
        /// </summary>
        const float C = 0.04f;
        /// <summary>
        /// One material shared by every part built here. It is created on first use and reused
        /// afterwards.
        /// </summary>
        static Material mat;
        static Material Mat()
        {
            // Cached after the first call. A destroyed material compares equal to null in Unity,
            // so it would be rebuilt.
            if (mat != null) return mat;
            // Shared vertex-colour character shader; falls back to Standard.
            Shader sh = Resources.Load<Shader>("DrazzygCharVoxelVC");
            // Falls back to the built-in Standard shader when the resource is missing or
            // unsupported on the current device.
            if (sh == null || !sh.isSupported) sh = Shader.Find("Standard");
            mat = new Material(sh) { name = "HiVoxelChar" };
            return mat;
        }

        /// <summary>
        /// Deterministic per-cell value between 0 and 1, so a cell gets the same shade every time a
        /// model is built.
        /// </summary>
        static float Hash(Vector3Int k)
        {
            int h = k.x * 73856093 ^ k.y * 19349663 ^ k.z * 83492791; h = (h ^ (int)((uint)h >> 13)) * 1540483477;
            // Keeps the low 16 bits and divides by 65535, which maps them onto the range 0 to 1.
            return ((h ^ (int)((uint)h >> 15)) & 0xFFFF) / 65535f;
        }
        static Color32 Shade(Color c, Vector3Int k, float amt)
        {
            // Brightness factor centred on 1. For example amt = 0.2 gives a factor between 0.9 and
            // 1.1, and amt = 0 leaves the colour unchanged.
            float n = 1f + (Hash(k) - 0.5f) * amt;
            c *= n; c.a = 1f; return c;
        }

        // ------------------------------------------------------------------ build
        public static CharacterModel Build(Transform root, CharacterLook look, Color team)
        {
            // Assembles the full hierarchy: root, hips, legs, torso, chest, arms and head, then
            // hair. Each body part is a separate mesh under its own joint Transform, and the rig
            // gets those joints. It returns the model once all renderers are collected.
            var model = new CharacterModel();
            bool fem = look.Female; model.female = fem;
            Body B = Measures(fem);
            // Suit and boots are darker blends of the outfit colour, while the coat uses the
            // accent colour as given.
            Color skin = look.Skin, suit = Dk(look.Outfit, 0.35f), coat = look.Accent, boot = Dk(look.Outfit, 0.6f), hair = look.Hair, eye = look.Eye;
            model.hipsY = B.hipsY;

            model.root = VoxelFactory.Pivot(root, Vector3.zero, "Model");
            // The 1.2 scale enlarges every measurement and voxel below the root, including the
            // cell size.
            model.root.localScale = Vector3.one * 1.2f;
            model.hips = VoxelFactory.Pivot(model.root, new Vector3(0f, B.hipsY, 0f), "Hips");
            // The rig component lives on the model root. The loops below fill its knee and elbow
            // lists, and its chest and hair segments are set later.
            var rig = model.root.gameObject.AddComponent<HiVoxelRig>();

            // ---------------- Legs ----------------
            model.legL = VoxelFactory.Pivot(model.hips, new Vector3(-B.legX, 0f, 0f), "LegL");
            model.legR = VoxelFactory.Pivot(model.hips, new Vector3(B.legX, 0f, 0f), "LegR");
            foreach (var legT in new[] { model.legL, model.legR })
            {
                // −1 for the left leg and +1 for the right, used to mirror the offsets.
                float side = legT == model.legL ? -1f : 1f;
                var tg = new VG(C);
                float tR = B.thighR, kR = B.thighR2;
                // Thigh from just below the hip to the knee at −thighL. The radius eases from
                // thighR to thighR2 with a 4% bulge at mid-length, and the offset starts 0.012
                // outward and fades to 0 at the knee while arcing slightly forward. Male thighs
                // are all suit. Female thighs are banded by height: suit above −0.10, then skin,
                // coat, gold, and boot below −0.29.
                tg.Limb(new Vector3(side * 0.012f, -0.02f, 0f), new Vector3(0f, -B.thighL, 0.005f),
                    t => Mathf.Lerp(tR, kR, Mathf.SmoothStep(0, 1, t)) * (1f + 0.04f * Mathf.Sin(t * Mathf.PI)),
                    t => new Vector3(side * 0.012f * (1 - t), 0f, 0.008f * Mathf.Sin(t * Mathf.PI)),
                    (p, t) => !fem || p.y > -0.10f ? (Color?)suit : (p.y > -0.24f ? (Color?)skin : (p.y > -0.265f ? (Color?)coat : (p.y > -0.29f ? (Color?)Gold : boot))));
                var sg = new VG(C);
                // The ankle radius is 0.78 of shinR2. The shin axis stops 0.07 above the sole so
                // the boot block below covers the ankle.
                float shR = B.shinR, ajR = B.shinR2 * 0.78f, footY = -B.shinL + 0.07f;
                // Shin radius rises from just under the knee radius to a calf peak of shR × 1.12
                // at t = 0.3, then eases down to the ankle. The −z offset pushes the middle
                // backwards to form the calf. Female shins are all boot, while male shins turn to
                // boot below y = −0.16.
                sg.Limb(new Vector3(0, 0.03f, 0), new Vector3(0, footY, 0), t => t < 0.3f ? Mathf.Lerp(kR * 0.92f, shR * 1.12f, t / 0.3f) : Mathf.Lerp(shR * 1.12f, ajR, Mathf.SmoothStep(0, 1, (t - 0.3f) / 0.7f)),
                    t => new Vector3(0, 0, -0.022f * Mathf.Sin(Mathf.Clamp01(t / 0.7f) * Mathf.PI)), (p, t) => fem || p.y <= -0.16f ? (Color?)boot : (Color?)suit);
                // Kneecap ellipsoid in the coat colour sitting forward of the shin axis, at about
                // 0.85 of the knee radius.
                sg.Ellipsoid(new Vector3(0f, -0.01f, kR * 0.85f), new Vector3(0.075f, 0.07f, 0.045f), p => coat);
                float fy = -B.shinL;
                float boot_hw = ajR * 1.35f;
                // Boot block 0.1 tall and 1.35 ankle radii wide. The upper toe area is cut away,
                // the bottom 0.02 is a dark sole (gold at the heel for female), and the last part
                // of the toe is lighter.
                sg.Fill(new Vector3(-boot_hw, fy, -0.07f), new Vector3(boot_hw, fy + 0.1f, 0.16f), (p) =>
                {
                    if (p.z > 0.05f && p.y > fy + 0.06f) return default;
                    if (p.y < fy + 0.02f) return (Color?)(fem && p.z < -0.02f ? Gold : Dk(coat, 0.3f));
                    if (p.z > 0.12f) return Lt(boot, 0.1f);
                    return boot;
                });
                if (!fem)
                {
                    // Male only: a lighter ring around the shin between y = −0.15 and −0.19, 0.02
                    // wider than the shin.
                    sg.Limb(new Vector3(0, -0.15f, 0), new Vector3(0, -0.19f, 0), t => shR + 0.02f, t => Vector3.zero,
                        (p, t) => Lt(boot, 0.08f));
                }
                // The shin mesh hangs from a Knee pivot at −thighL, and its geometry is built
                // relative to that pivot, so rotating the knee bends the shin.
                Part(legT, tg, "Thigh"); var shinT = VoxelFactory.Pivot(legT, new Vector3(0f, -B.thighL, 0f), "Knee"); Part(shinT, sg, "Shin");
                rig.knees.Add(shinT);
            }

            // ---------------- Torso / chest / arms / head ----------------
            model.torso = VoxelFactory.Pivot(model.hips, new Vector3(0f, 0.02f, 0f), "Torso");
            {
                // Waist mesh relative to the torso pivot: pelvis, waist, belt and a back coat
                // panel, in that order.
                var g = new VG(C);
                // pelvis + skirt panels
                g.Ellipsoid(new Vector3(0, C, -0.005f), B.pelvis, p => suit);
                // Female only: an extra rounded mass behind the pelvis.
                if (fem) g.Ellipsoid(new Vector3(0f, 0.02f, -0.06f), new Vector3(0.16f, 0.10f, 0.1f), p => suit);
                g.Ellipsoid(new Vector3(0, B.waistY, 0), B.waist, p => suit);
                // Thin belt ellipsoid. A front-centre strip 0.035 wide is light gold, and the rest
                // of the belt is darker gold.
                g.Ellipsoid(new Vector3(0, 0.11f, -0.005f), new Vector3(B.pelvis.x * 0.88f, 0.022f, B.pelvis.z + 0.008f), p => Mathf.Abs(p.x) < 0.035f && p.z > 0f ? Lt(Gold, 0.25f) : Dk(Gold, 0.1f));
                // Flat coat panel behind the pelvis. Its lower edge rises with distance from the
                // centre; for example at x = 0.1 it starts at y = −0.215. Cells within 0.025 of
                // the side or bottom edge are gold trim.
                g.Fill(new Vector3(-0.20f, -0.26f, -0.17f), new Vector3(0.20f, 0.14f, -0.11f), p =>
                {
                    float topY = -0.26f + Mathf.Abs(p.x) * 0.45f;
                    if (p.y < topY) return default;
                    if (Mathf.Abs(p.x) > B.pelvis.x) return default;
                    return (Mathf.Abs(p.x) > B.pelvis.x - 0.025f || p.y < topY + 0.025f) ? (Color?)Gold : coat;
                });
                Part(model.torso, g, "Waist");

                // chest
                var chest = VoxelFactory.Pivot(model.torso, new Vector3(0f, B.chestY, 0f), "Chest");
                // The chest pivot is given to the rig, which moves it as one joint with the arms
                // and head below it.
                rig.chest = chest;
                {
                    var cg = new VG(C);
                    // Rib-cage volume first. The shoulder, bust or pectoral and jacket shapes
                    // below overwrite its colours where they overlap.
                    cg.Ellipsoid(new Vector3(0f, 0.10f, 0f), B.ribs, p => suit);
                    // shoulder caps
                    cg.Ellipsoid(new Vector3(0f, 0.23f, -0.005f), B.shoulders, p => suit);
                    // Female builds get two bust ellipsoids. Male builds get two wider, higher
                    // pectoral ellipsoids instead.
                    if (fem)
                    {
                        // gentle bust cups
                        foreach (float sx in new float[] { -1f, 1f })
                            cg.Ellipsoid(new Vector3(sx * 0.068f, 0.105f, 0.07f), new Vector3(0.072f, 0.066f, 0.058f), p => suit);
                    }
                    else
                    {
                        foreach (float sx in new float[] { -1f, 1f })
                            cg.Ellipsoid(new Vector3(sx * 0.09f, 0.15f, 0.07f), new Vector3(0.10f, 0.060f, 0.070f), p => suit);
                    }
                    // open-front jacket over the ribs, trimmed along the opening
                    cg.Ellipsoid(new Vector3(0f, 0.10f, -0.005f), B.ribs + new Vector3(0.025f, 0.06f, 0.025f), p =>
                    {
                        // The jacket stops just below the ribs. Front cells within open of the
                        // centre are rejected, so the suit underneath shows, and a 0.025 band
                        // beside the opening is gold trim.
                        if (p.y < -0.03f) return default;
                        float ax = Mathf.Abs(p.x), open = fem ? 0.075f : 0.06f;
                        if (p.z > 0f && ax < open) return default;
                        if (p.z > 0f && ax < open + 0.025f) return Gold;
                        return coat;
                    });
                    // jacket shoulders, open at the front
                    cg.Ellipsoid(new Vector3(0f, 0.235f, -0.01f), B.shoulders + new Vector3(0.02f, 0.025f, 0.025f), p => p.z > 0f && Mathf.Abs(p.x) < (fem ? 0.1f : 0.09f) ? (Color?)null : coat);
                    // collar
                    cg.Capsule(new Vector3(0, 0.26f, -0.01f), new Vector3(0, 0.33f, -0.01f), B.neckR + 0.035f, B.neckR + 0.030f, (p, t) => p.z > 0.02f && Mathf.Abs(p.x) < C ? (Color?)null : (t > 0.75f ? Gold : coat));
                    // The chest mesh is emitted before the arms and head, which use their own
                    // grids under child pivots.
                    Part(chest, cg, "ChestMesh");

                    // ---------------- Arms ----------------
                    model.armL = VoxelFactory.Pivot(chest, new Vector3(-B.armX, 0.22f, 0f), "ArmL");
                    // Both shoulders are mirrored at ±armX, 0.22 above the chest pivot.
                    model.armR = VoxelFactory.Pivot(chest, new Vector3(B.armX, 0.22f, 0f), "ArmR");
                    foreach (var shTr in new[] { model.armL, model.armR })
                    {
                        // −1 for the left arm and +1 for the right, used for the deltoid offset
                        // and the thumb side.
                        float rad = B.armR; float side = shTr == model.armL ? -1f : 1f;
                        var ug = new VG(C);
                        // deltoid cap
                        ug.Ellipsoid(new Vector3(side * 0.008f, -0.01f, 0f), new Vector3(rad + 0.038f, 0.07f, rad + C), p => p.y < -0.055f ? Gold : coat);
                        // Sets the bicep bulge: 5% for female builds and 14% for male builds.
                        float slack = fem ? 0.05f : 0.14f;
                        // The radius bulges by slack over t 0.15–0.75 and tapers overall from 1.04
                        // to 0.84 times the arm radius. Example at t = 0.45: the sine term is 1,
                        // the taper is 0.95, so the radius is rad × (1 + slack) × 0.95.
                        ug.Limb(new Vector3(0, -0.02f, 0), new Vector3(0, -B.upperL, 0), t => rad * (1f + slack * Mathf.Sin(Mathf.Clamp01((t - 0.15f) / 0.6f) * Mathf.PI)) * Mathf.Lerp(1.04f, 0.84f, t),
                            t => new Vector3(0, 0, 0.008f * Mathf.Sin(t * Mathf.PI)), (p, t) => coat);
                        Part(shTr, ug, "UpperArm");
                        // The elbow pivot sits at the end of the upper arm, and the forearm
                        // geometry is built relative to it.
                        var elb = VoxelFactory.Pivot(shTr, new Vector3(0f, -B.upperL, 0f), "Elbow");
                        var fg = new VG(C);
                        // The forearm swells to a peak at t = 0.25, then narrows to 0.6 of the arm
                        // radius at the wrist. The first 12% is a gold cuff and the rest is a
                        // darkened suit colour.
                        fg.Limb(new Vector3(0, 0.015f, 0), new Vector3(0, -B.foreL + 0.02f, 0),
                            t => rad * (t < 0.25f ? Mathf.Lerp(0.86f, 0.95f + slack * 0.5f, t / 0.25f) : Mathf.Lerp(0.95f + slack * 0.5f, 0.6f, Mathf.SmoothStep(0, 1, (t - 0.25f) / 0.75f))),
                            t => Vector3.zero, (p, t) => t < 0.12f ? (Color?)Gold : Dk(suit, 0.10f));
                        Part(elb, fg, "Forearm");
                        // The hand pivot sits just past the forearm end, nudged slightly forward
                        // in z.
                        var hand = VoxelFactory.Pivot(elb, new Vector3(0f, -B.foreL - 0.02f, 0.015f), "Hand");
                        // Finer 2.2 cm cells for the hand, so its small blocks keep their shape.
                        var hg = new VG(0.022f);
                        float hw = rad * 0.85f;
                        Color glove = Dk(suit, 0.15f);
                        hg.Fill(new Vector3(-hw, -0.03f, -hw * 0.55f), new Vector3(hw, C, hw * 0.55f), p => glove);
                        // Finger block hanging below the palm. Its lower back corner (below −0.06
                        // and behind z = 0) is removed to suggest curled fingers.
                        hg.Fill(new Vector3(-hw * 0.95f, -0.085f, -hw * 0.35f), new Vector3(hw * 0.95f, -0.03f, hw * 0.75f), p =>
                        {
                            if (p.y < -0.06f && p.z < 0) return default;
                            return glove;
                        });
                        // Thumb block on the −side edge, which points toward the body midline for
                        // both hands.
                        hg.Fill(new Vector3(-side * hw * 1.25f - 0.012f, -0.035f, 0f), new Vector3(-side * hw * 0.80f + 0.012f, 0.020f, hw * 0.7f), p => glove);
                        Part(hand, hg, "HandMesh");
                        // Sockets further down attach to these handles, so both must be set before
                        // then.
                        if (shTr == model.armR) model.handR = hand; else model.handL = hand;
                        rig.elbows.Add(elb);
                    }

                    // ---------------- Head ----------------
                    model.head = VoxelFactory.Pivot(chest, new Vector3(0f, 0.31f, 0f), "Head");
                    {
                        // neck (visible part inside collar notch)
                        var cgk = new VG(C);
                        // Short neck tube running up from below the head pivot, in a slightly
                        // darker skin tone.
                        cgk.Limb(new Vector3(0f, -0.05f, -0.01f), new Vector3(0f, 0.12f, -0.018f), t => B.neckR * Mathf.Lerp(1.05f, 0.95f, t), t => Vector3.zero, (p, t) => Dk(skin, 0.08f));
                        Part(model.head, cgk, "Neck");

                        var H = B.headHalf;
                        // Head centre placed so the bottom of the head sits 0.07 above the head
                        // pivot.
                        Vector3 hc = new Vector3(0f, 0.07f + H.y, 0f);
                        // The front of the head is cut at 92% of its depth, which gives PaintFront
                        // a flat layer to draw the face on.
                        float zFront = hc.z + H.z * 0.92f;
                        // head mass (skin rounded-box)
                        var hg = new VG(0.02f);
                        // Head shape: in x and z it is a fourth-power superellipse, so it is
                        // squarish in plan. Its width shrinks with height following a power-2.6
                        // profile and narrows further below the centre to form the jaw. Example at
                        // y = 0, x = 0.5, z = 0.5: the sum is 0.125, which is inside.
                        hg.Fill(hc - H, hc + H, (p) =>
                        {
                            Vector3 d = p - hc;
                            float x = d.x / H.x, y = d.y / H.y, z = d.z / H.z;
                            // Rows within 4% of the top and bottom extents are removed, so the
                            // head has flat ends.
                            if (Mathf.Abs(y) > 0.96f) return default;
                            float wide = Mathf.Pow(Mathf.Max(0f, 1f - Mathf.Pow(Mathf.Abs(y), 2.6f)), 1f / 2.6f);
                            if (y < 0f) wide *= 1f - (y * y) * (fem ? 0.22f : 0.15f); // tapered jaw
                            float q = x / Mathf.Max(0.05f, wide);
                            float s2 = q * q * q * q + z * z * z * z;
                            if (s2 > 0.94f) return default;
                            // Cells forward of the cut plane are rejected, which leaves a flat
                            // face front.
                            if (d.z > zFront - hc.z) return default; // flat front for painting
                            if (s2 <= 1f) return skin;
                            return default;
                        });

                        // Face decals painted onto the flat front of the head.
                        Color ink = new Color(0.10f, 0.07f, 0.12f), irisD = Dk(eye, 0.4f), irisL = Lt(eye, 0.35f);
                        Color browC = Dk(hair, 0.5f);
                        Color blushC = Color.Lerp(skin, new Color(1f, 0.47f, 0.55f), 0.4f);
                        // Maps each face-pattern character to a colour. '.' and any other unlisted
                        // character return null, so the skin stays as it is there.
                        Func<char, Color?> plateLk = ch => ch switch
                        {
                            'K' => ink, 'd' => irisD, 'i' => eye, 'l' => irisL, 'p' => Dk(eye, 0.78f),
                            'w' => Color.white, 's' => new Color(0.96f, 0.95f, 0.97f), '-' => Dk(skin, 0.22f), 'm' => Dk(skin, 0.12f), 'B' => browC,
                            _ => null,
                        };

                        // Top row of the eye patterns, counted in 2 cm cell rows: the row just
                        // above the head centre.
                        int eyeTop = Mathf.RoundToInt(hc.y / 0.02f) + 1;
                        Func<Vector3, Color?> eyePaint = p =>
                        {
                            // Only cells in the front half of the head are painted.
                            if (p.z < hc.z + H.z * 0.5f) return default;
                            int xi = Mathf.RoundToInt(p.x / 0.02f), yi = Mathf.RoundToInt(p.y / 0.02f);
                            int X = Mathf.Abs(xi);
                            // The pattern is indexed by |x|, so each row is mirrored onto both
                            // eyes starting two cells from the centre line. relY counts rows
                            // downward from eyeTop.
                            int relX = X - 2, relY = eyeTop - yi;
                            string[] G = fem
                                ? new[]
                                {
                                    "...KKK",
                                    ".KKKKKK",
                                    ".sdwds",
                                    ".sdpds",
                                    "..ll..",
                                }
                                : new[]
                                {
                                    ".KKKKKK",
                                    ".sdwds",
                                    ".sdpds",
                                };
                            // The pattern is drawn only inside its own rows and columns. A null
                            // colour falls through to the checks below instead of ending the
                            // lookup.
                            if (relX >= 0 && relY >= 0 && relY < G.Length && relX < G[relY].Length)
                            { var cc = plateLk(G[relY][relX]); if (cc.HasValue) return cc; }
                            string[] EB = fem ? new[] { "......" } : new[] { ".BBBBB" };
                            // The brow row is two cells above the eye top. Only the male row
                            // contains brow characters.
                            int ebRow = eyeTop + 2;
                            int ebRelY = ebRow - yi;
                            if (relX >= 0 && ebRelY >= 0 && ebRelY < EB.Length && relX < EB[ebRelY].Length)
                            { var cc = plateLk(EB[ebRelY][relX]); if (cc.HasValue) return cc; }
                            if (fem)
                            {
                                // Female blush: an ellipse centred 6.5 columns from the centre
                                // line and five rows below the eye top, 1.2 wide by 0.6 tall in
                                // cell units.
                                float blX = (X - 6.5f) / 1.2f, blY = (yi - (eyeTop - 5f)) / 0.6f;
                                if (blX * blX + blY * blY < 1f) return blushC;
                            }
                            // Mouth: two cells at columns 0 and 1, seven rows below the eye top.
                            // Unlike the eyes it is not mirrored.
                            if (yi == eyeTop - 7 && (xi == 0 || xi == 1)) return new Color(0.8f, 0.42f, 0.45f);
                            return default;
                        };
                        // Must run after the head fill, since it paints only the existing
                        // front-most cell of each column.
                        hg.PaintFront(eyePaint);
                        var headR = Part(model.head, hg, "HeadMesh").GetComponent<MeshRenderer>();
                        // The head mesh neither casts nor receives shadows.
                        headR.receiveShadows = false; headR.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;

                        // ---------------- Hair (cap + back mass) ----------------
                        BuildHair(model, rig, hair, fem, hc, H);

                        // weapon socket parent objects (child of hand)
                        model.weaponSocket = VoxelFactory.Pivot(model.handR, Vector3.zero, "WeaponSocket");
                        // Left-hand socket. Both sockets have zero offset, so held items sit at
                        // the hand pivot.
                        model.weaponSocketL = VoxelFactory.Pivot(model.handL, Vector3.zero, "WeaponSocketL");
                        // Equipment root hangs directly off the model root and is not attached to
                        // any limb.
                        model.equipRoot = VoxelFactory.Pivot(model.root, Vector3.zero, "Equip");

                        // Called last so it sees every renderer created above, including the hair.
                        model.CollectRenderers();
                        return model;
                    }
                }
            }
        }

        /// <summary>
        /// Hair colour: t = 0 is the base colour and, from t = 0.35, it blends toward a lighter
        /// warm tip colour. Grain gives ((7x + 3z) mod 5) / 4, kept non-negative by the double
        /// modulo, and scales the result by 0.90 to 1.04.
        /// </summary>
        static Color HairCol(Color hair, float t, Vector3Int k)
        {
            Color tip = Color.Lerp(Lt(hair, 0.35f), new Color(1f, 0.82f, 0.42f), 0.6f);
            Color c = Color.Lerp(hair, tip, Mathf.SmoothStep(0, 1, Mathf.Clamp01((t - 0.35f) / 0.65f)));
            float grain = (((k.x * 7 + k.z * 3) % 5) + 5) % 5 / 4f;
            return c * (0.90f + grain * 0.14f);
        }

        /// <summary>
        /// Builds one cap grid on the head pivot (cap, highlight band, fringe and male tufts).
        /// Female builds also get jointed mesh chains: a five-segment back mane and three-segment
        /// side locks, each segment registered with the rig.
        /// </summary>
        static void BuildHair(CharacterModel m, HiVoxelRig rig, Color hair, bool fem, Vector3 hc, Vector3 H)
        {
            // Cap: a rounded box over the head, kept clear of the face.
            var g = new VG(C);
            // Cap centre sits slightly above and behind the head centre. The cap's half-extents
            // are the head's plus a margin of about 2.5 cm.
            Vector3 cap = hc + new Vector3(0f, 0.02f, -0.012f);
            Vector3 half = H + new Vector3(0.025f, 0.022f, 0.026f);
            float faceTop = hc.y + 0.085f;

            // Rounded box with 0.10 edge radius. Front cells below faceTop and low cells toward
            // the front are rejected, which leaves the face and jaw uncovered.
            g.RoundBox(cap, half, 0.10f, (p) =>
            {
                if (p.z > 0.02f && p.y < faceTop) return default;                                  // open face below the brow
                if (p.y < hc.y - 0.11f && p.z > -0.08f) return default;
                return (Color?)HairCol(hair, 0.05f, VG.K(p));
            });

            // Lighter highlight band around the cap.
            var hk = new List<Vector3Int>(g.v.Keys);
            // Height of the highlight band, 55% of the way up the cap from its centre.
            float stepEdge = cap.y + half.y * 0.55f;
            // The loop runs over a copy of the keys because it writes into the same dictionary.
            foreach (var k in hk)
            {
                Vector3 p = g.P(k);
                // Cells within 0.024 of the band height and in front of z = −0.12 are lightened by
                // 35%.
                if (Mathf.Abs(p.y - stepEdge) < 0.024f && p.z > -0.120f) g.v[k] = Lt((Color)g.v[k], 0.35f);
            }

            // Fringe: a layer in front of the cap reaching down over the brow.
            float zSkirt = H.z * 0.92f - 0.010f;          // back boundary of the fringe layer
            // The fringe layer spans z from just behind the flat face plane to 4.5 cm in front of
            // it.
            float fz1 = H.z * 0.92f + 0.045f;             // front boundary of the fringe layer
            // The fringe box spans the cap width and extends 0.20 below the head centre, so the
            // side strands have room to hang.
            g.Fill(new Vector3(-half.x, hc.y - 0.20f, zSkirt), new Vector3(half.x, cap.y + half.y, fz1), (p) =>
            {
                float ax = Mathf.Abs(p.x);
                int band = Mathf.RoundToInt(p.x / C);
                // The lower edge of the bangs is 6 cm above the head centre. Every third 4 cm
                // column hangs 2 cm lower, and the double modulo keeps negative columns in the
                // same pattern.
                float upAt = hc.y + 0.060f - ((band % 3 + 3) % 3 == 0 ? 0.020f : 0f);
                // Columns near the sides of the head become long strands, reaching much lower for
                // female builds.
                if (ax > H.x - 0.03f) upAt = fem ? hc.y - 0.17f : hc.y - 0.06f;
                if (p.y < upAt) return default;
                // The front surface recedes by a quarter of the height above faceTop and by
                // 1.2·ax² toward the sides. For example ax = 0.1 pulls it back by 0.012.
                float forwardMass = fz1 - Mathf.Max(0f, p.y - faceTop) * 0.25f - ax * ax * 1.2f;
                if (p.z > forwardMass) return default;      // bangs shorten toward the edges
                // Drops the outermost sliver so the fringe does not stick out past the cap.
                if (ax > half.x - 0.005f) return default;
                return (Color?)HairCol(hair, 0.1f, VG.K(p));
            });

            // Male hair is added to the cap grid. Female hair gets separate jointed meshes after
            // the cap part is emitted.
            if (!fem)
            {
                // Messy male tufts standing up off the scalp.
                for (int i = 0; i < 9; i++)
                {
                    // Nine tufts fanned across u from −1.2 to +1.2. Outer tufts start further back
                    // and point less upward.
                    float u = (i / 8f - 0.5f) * 2.4f;
                    Vector3 a = cap + new Vector3(Mathf.Sin(u) * 0.12f, half.y * 0.75f, -0.03f - Mathf.Abs(u) * C);
                    Vector3 b = a + new Vector3(Mathf.Sin(u) * 0.13f, 0.12f - Mathf.Abs(u) * 0.05f, -0.10f);
                    // Tufts taper from 0.055 to 0.012 and lighten from base to tip.
                    g.Capsule(a, b, 0.055f, 0.012f, (p, t) => HairCol(hair, 0.1f + t * 0.25f, VG.K(p)));
                }
                // A few short locks at the back.
                for (int i = 0; i < 4; i++)
                {
                    // Four short locks spread over ±0.12 across the back of the cap, angled down
                    // and backwards.
                    float u = (i / 3f - 0.5f) * 0.24f;
                    Vector3 a = cap + new Vector3(u, -half.y * 0.20f, -half.z * 0.9f);
                    g.Capsule(a, a + new Vector3(u * 0.4f, -0.12f, -0.07f), 0.05f, 0.012f, (p, t) => HairCol(hair, 0.15f + t * 0.2f, VG.K(p)));
                }
            }

            // The cap and everything added to g above become one static mesh on the head.
            Part(m.head, g, "HairCap");

            if (fem)
            {
                // Back mass: segments that taper to pointed ends, chained so the
                // whole mane swings with the head.
                Transform prev = m.head;
                // Start of the mane: behind and above the head centre, just inside the back of the
                // cap.
                Vector3 b = new Vector3(0f, cap.y + 0.06f, -half.z + 0.02f);
                for (int i = 0; i < 5; i++)
                {
                    // Each segment's pivot is a child of the previous one and sits 0.25 below it,
                    // so rotations accumulate down the chain.
                    Transform tgt = VoxelFactory.Pivot(prev, i == 0 ? b : new Vector3(0f, -0.25f, 0f), "HairBack" + i);
                    var bg = new VG(C);
                    float t0 = i / 5f, t1 = (i + 1) / 5f;
                    // Half-width narrows linearly from the cap width toward 0.16 over the five
                    // segments, and each segment interpolates between its own start and end
                    // widths.
                    float w0 = Mathf.Lerp(half.x + 0.005f, 0.16f, t0), w1 = Mathf.Lerp(half.x + 0.005f, 0.16f, t1);
                    float d0 = Mathf.Lerp(0.085f, 0.050f, t0);
                    int seg = i;
                    // Local box for one segment: from 2 cm above its pivot to 27 cm below it. The
                    // shape inside uses u = 0 at the pivot and u = 1 at 0.25 below.
                    bg.Fill(new Vector3(-0.24f, -0.27f, -d0), new Vector3(0.24f, 0.02f, d0), (p) =>
                    {
                        float u = Mathf.Clamp01(-p.y / 0.25f);
                        float wn = Mathf.Lerp(w0, w1, u);
                        if (Mathf.Abs(p.x) > wn) return default;
                        if (seg == 4)
                        {
                            // Last segment only: each column's end is raised by 0 to 4 cells,
                            // driven by a column-based modulo, which gives a ragged tip.
                            float jag = (((Mathf.RoundToInt(p.x / C) * 37) % 5 + 5) % 5) * C;
                            if (-p.y > 0.25f - jag) return default;
                        }
                        // Depth is thinner at the bottom of each segment and shrinks toward the
                        // sides by up to 40%, following a fourth-power falloff.
                        float depth = Mathf.Lerp(d0, d0 * 0.8f, u) * (1f - Mathf.Pow(Mathf.Abs(p.x) / Mathf.Max(0.01f, wn), 4f) * 0.6f);
                        if (Mathf.Abs(p.z) > depth) return default;
                        return (Color?)HairCol(hair, Mathf.Lerp(t0, t1, u) * 0.9f + 0.1f, VG.K(p));
                    });
                    Part(tgt, bg, "HairBackMesh" + i);
                    // Registers the segment with the rig, flagging the first one and passing 0.25,
                    // the same spacing used between these pivots.
                    rig.AddHair(tgt, i == 0, 0.25f);
                    prev = tgt;
                }

                // The two side locks are mirrored by sx, and each chain restarts from the head
                // pivot.
                foreach (float sx in new float[] { -1f, 1f })
                {
                    prev = m.head;
                    for (int i = 0; i < 3; i++)
                    {
                        // The first lock pivot sits just outside the side of the head, 0.10 below
                        // its centre. Later pivots follow 0.18 below the previous one.
                        Transform tgt = VoxelFactory.Pivot(prev, i == 0 ? new Vector3(sx * (H.x + 0.005f), hc.y - 0.10f, C) : new Vector3(0f, -0.18f, 0f), "HairLock" + i);
                        var bg = new VG(C);
                        float t0 = 0.15f + i * 0.20f;
                        int seg = i;
                        bg.Fill(new Vector3(-0.06f, -0.20f, -0.05f), new Vector3(0.06f, 0.02f, 0.05f), (p) =>
                        {
                            float u = Mathf.Clamp01(-p.y / 0.18f);
                            // The square cross-section narrows from 0.045 to 0.030 across the
                            // three segments combined, and it is 80% as deep as it is wide.
                            float rr = Mathf.Lerp(0.045f, 0.030f, (seg + u) / 3f);
                            if (Mathf.Abs(p.x) > rr || Mathf.Abs(p.z) > rr * 0.8f) return default;
                            // Last segment only: the end is raised by 0 to 2 cells per column,
                            // which gives a ragged tip.
                            if (seg == 2 && -p.y > 0.18f - (((Mathf.RoundToInt(p.x / C) * 3) % 3 + 3) % 3) * C) return default;
                            return (Color?)HairCol(hair, t0 + u * 0.2f, VG.K(p));
                        });
                        Part(tgt, bg, "HairLockMesh" + i);
                        // Same registration as the mane, using the 0.18 lock spacing.
                        rig.AddHair(tgt, i == 0, 0.18f);
                        prev = tgt;
                    }
                }
            }
        }

        // ------------------------------------------------------------------ helpers
        static GameObject Part(Transform parent, VG g, string name)
        {
            // Parents with worldPositionStays false, so the mesh sits at the pivot's local origin
            // and the grid coordinates are local to that pivot.
            var go = new GameObject(name); go.transform.SetParent(parent, false);
            // Each call builds a new mesh from the grid's current contents, so cells added to the
            // grid later do not appear in this part.
            go.AddComponent<MeshFilter>().sharedMesh = g.ToMesh(name);
            go.AddComponent<MeshRenderer>().sharedMaterial = Mat();
            return go;
        }
        /// <summary>
        /// Darken and lighten by blending toward black or white by k. k = 0 leaves the colour
        /// unchanged and k = 1 gives pure black or white.
        /// </summary>
        internal static Color Dk(Color c, float k) => Color.Lerp(c, Color.black, k);
        static Color Lt(Color c, float k) => Color.Lerp(c, Color.white, k);
        static readonly Color Gold = new Color(0.9f, 0.72f, 0.28f);

        /// <summary>
        /// Body measurements in model units before the root scale. Radii and half-extents are in
        /// metres, heights are offsets from their parent pivot, and the capital-R fields ending in
        /// 2 are end radii.
        /// </summary>
        class Body
        {
            public float hipsY, legX, thighR, thighR2, thighL, shinR, shinR2, shinL;
            public Vector3 pelvis, waist, ribs, shoulders;
            public float waistY, chestY, armX, armR, upperL, foreL, neckR;
            public Vector3 headHalf;
            public float jaw;
        }

        public static bool InMenus = false;

        /// <summary>
        /// Returns one of two fixed measurement sets. The male set has wider shoulders and longer,
        /// thicker limbs, while the female set has the wider pelvis.
        /// </summary>
        static Body Measures(bool fem)
        {
            if (!fem)
                return new Body
                {
                    hipsY = 1.04f, legX = 0.13f,
                    thighR = 0.132f, thighR2 = 0.102f, thighL = 0.52f,
                    shinR = 0.097f, shinR2 = 0.078f, shinL = 0.42f,
                    pelvis = new Vector3(0.205f, 0.12f, 0.145f),
                    waist = new Vector3(0.18f, 0.14f, 0.135f),
                    waistY = 0.21f,
                    ribs = new Vector3(0.24f, 0.17f, 0.155f),
                    shoulders = new Vector3(0.285f, 0.075f, 0.130f),
                    chestY = 0.25f, armX = 0.30f, armR = 0.075f,
                    upperL = 0.31f, foreL = 0.27f, neckR = 0.08f, headHalf = new Vector3(0.205f, 0.21f, 0.195f), jaw = 1.35f
                };
            // Female measurements: a slightly wider, deeper pelvis with a much narrower waist,
            // ribs, shoulders and arms than the male set.
            return new Body
            {
                hipsY = 1.00f, legX = 0.105f,
                thighR = 0.130f, thighR2 = 0.085f, thighL = 0.50f,
                shinR = 0.078f, shinR2 = 0.058f, shinL = 0.40f,
                pelvis = new Vector3(0.22f, 0.125f, 0.15f),
                waist = new Vector3(0.14f, 0.125f, 0.11f), waistY = 0.20f,
                ribs = new Vector3(0.17f, 0.15f, 0.122f),
                shoulders = new Vector3(0.195f, 0.06f, 0.105f),
                chestY = 0.24f, armX = 0.205f, armR = 0.054f,
                upperL = 0.29f, foreL = 0.25f, neckR = 0.065f, headHalf = new Vector3(0.20f, 0.20f, 0.19f), jaw = 1.0f
            };
        }
    }
}
