// Stand-in for UnityEngine.Mesh (Unity can't be had here): the mesh keeps its vertices, triangles, colours,
// uvs and normals; RecalculateBounds/RecalculateNormals/CombineMeshes compute for real; nothing is uploaded.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum PrimitiveType { Sphere, Cube, Plane, Quad }

    public struct CombineInstance
    {
        public Mesh mesh { get; set; }
        /// <summary>
        /// This is internal in this stub, unlike Unity's public subMeshIndex, so code outside this
        /// assembly cannot choose a submesh for CombineMeshes.
        /// </summary>
        internal int subMeshIndex { get; set; }
        public Matrix4x4 transform { get; set; }
    }

    public class Mesh : Object
    {
        readonly List<Vector3> verts = new List<Vector3>();
        readonly List<Vector3> norms = new List<Vector3>();
        readonly List<Vector4> tangs = new List<Vector4>();
        readonly List<Color> cols = new List<Color>();
        readonly List<Vector4>[] uvs = new List<Vector4>[8];
        readonly List<List<int>> subs = new List<List<int>> { new List<int>() };
        Bounds bnds;

        public Mesh() { }

        public IndexFormat indexFormat { get; set; } = IndexFormat.UInt16;
        public bool isReadable { get; private set; } = true;
        public int vertexCount => verts.Count;
        public Bounds bounds { get => bnds; set => bnds = value; }

        public int subMeshCount
        {
            get => subs.Count;
            set
            {
                int n = Math.Max(0, value);
                while (subs.Count > n) subs.RemoveAt(subs.Count - 1);
                while (subs.Count < n) subs.Add(new List<int>());
            }
        }

        public Vector3[] vertices { get => verts.ToArray(); set => Fill(verts, value); }
        public Vector3[] normals { get => norms.ToArray(); set => Fill(norms, value); }
                public Color[] colors { get => cols.ToArray(); set => Fill(cols, value); }
        public Color32[] colors32
        {
            get
            {
                var r = new Color32[cols.Count];
                for (int i = 0; i < r.Length; i++) r[i] = To32(cols[i]);
                return r;
            }
            set
            {
                cols.Clear();
                if (value != null) foreach (var c in value) cols.Add(new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f));
            }
        }
        public Vector2[] uv
        {
            get
            {
                var l = uvs[0];
                var r = new Vector2[l == null ? 0 : l.Count];
                for (int i = 0; i < r.Length; i++) r[i] = new Vector2(l[i].x, l[i].y);
                return r;
            }
            set
            {
                if (value == null) { uvs[0] = null; return; }
                var l = new List<Vector4>(value.Length);
                foreach (var v in value) l.Add(new Vector4(v.x, v.y, 0f, 0f));
                uvs[0] = l;
            }
        }
        public int[] triangles
        {
            get
            {
                var r = new List<int>();
                foreach (var s in subs) r.AddRange(s);
                return r.ToArray();
            }
            set
            {
                subMeshCount = 1;
                subs[0].Clear();
                if (value != null) subs[0].AddRange(value);
                RecalculateBounds();
            }
        }

        static void Fill<T>(List<T> dst, IEnumerable<T> src)
        {
            dst.Clear();
            if (src != null) dst.AddRange(src);
        }
        static Color32 To32(Color c) => new Color32(B(c.r), B(c.g), B(c.b), B(c.a));
        static byte B(float v) => (byte)Math.Round(Math.Clamp(v, 0f, 1f) * 255f);

        public void Clear() => Clear(true);
        public void Clear(bool keepVertexLayout)
        {
            // keepVertexLayout is ignored, so both values empty the mesh the same way; in Unity,
            // false also resets the vertex attribute layout.
            verts.Clear(); norms.Clear(); tangs.Clear(); cols.Clear();
            for (int i = 0; i < uvs.Length; i++) uvs[i] = null;
            subs.Clear(); subs.Add(new List<int>());
            bnds = new Bounds(Vector3.zero, Vector3.zero);
        }

        public void MarkDynamic() { }
        /// <summary>
        /// Only the flag changes in this stub, so vertices and the other arrays can still be read
        /// afterwards; Unity frees the CPU copy and reports an error when they are read.
        /// </summary>
        public void UploadMeshData(bool markNoLongerReadable) { if (markNoLongerReadable) isReadable = false; }

        public void SetVertices(List<Vector3> inVertices) => Fill(verts, inVertices);
        public void SetVertices(Vector3[] inVertices) => Fill(verts, inVertices);
        public void SetNormals(List<Vector3> inNormals) => Fill(norms, inNormals);
        public void SetNormals(Vector3[] inNormals) => Fill(norms, inNormals);
        public void SetColors(List<Color> inColors) => Fill(cols, inColors);
        public void SetColors(Color[] inColors) => Fill(cols, inColors);
        public void SetColors(List<Color32> inColors) => colors32 = inColors?.ToArray();
        public void SetColors(Color32[] inColors) => colors32 = inColors;

        public void SetUVs(int channel, List<Vector2> inUVs) => SetUV(channel, inUVs, v => new Vector4(v.x, v.y, 0f, 0f));
        public void SetUVs(int channel, Vector2[] inUVs) => SetUV(channel, inUVs, v => new Vector4(v.x, v.y, 0f, 0f));
        public void SetUVs(int channel, List<Vector3> inUVs) => SetUV(channel, inUVs, v => new Vector4(v.x, v.y, v.z, 0f));
        public void SetUVs(int channel, List<Vector4> inUVs) => SetUV(channel, inUVs, v => v);
        void SetUV<T>(int channel, IEnumerable<T> src, Func<T, Vector4> conv)
        {
            if (channel < 0 || channel >= uvs.Length) throw new ArgumentOutOfRangeException(nameof(channel));
            if (src == null) { uvs[channel] = null; return; }
            var l = new List<Vector4>();
            foreach (var v in src) l.Add(conv(v));
            uvs[channel] = l;
        }

        public void SetTriangles(int[] triangles, int submesh, bool calculateBounds = true, int baseVertex = 0) =>
            SetTris(triangles, 0, triangles == null ? 0 : triangles.Length, submesh, calculateBounds, baseVertex);
        public void SetTriangles(List<int> triangles, int submesh, bool calculateBounds = true, int baseVertex = 0) =>
            SetTris(triangles, 0, triangles == null ? 0 : triangles.Count, submesh, calculateBounds, baseVertex);
        public void SetTriangles(List<int> triangles, int trianglesStart, int trianglesLength, int submesh, bool calculateBounds = true, int baseVertex = 0) =>
            SetTris(triangles, trianglesStart, trianglesLength, submesh, calculateBounds, baseVertex);
        public void SetTriangles(int[] triangles, int trianglesStart, int trianglesLength, int submesh, bool calculateBounds = true, int baseVertex = 0) =>
            SetTris(triangles, trianglesStart, trianglesLength, submesh, calculateBounds, baseVertex);

        void SetTris(IList<int> src, int start, int count, int submesh, bool calculateBounds, int baseVertex)
        {
            if (submesh < 0 || submesh >= subs.Count)
            {
                Debug.LogWarning("Mesh.SetTriangles: submesh " + submesh + " fora do intervalo (subMeshCount = " + subs.Count + ")");
                return;
            }
            var dst = subs[submesh];
            dst.Clear();
            // In this stub no index is checked against vertexCount, unlike Unity, which rejects
            // triangles that point past the last vertex.
            for (int i = 0; i < count; i++) dst.Add(src[start + i] + baseVertex);
            if (calculateBounds) RecalculateBounds();
        }

        public void RecalculateBounds()
        {
            if (verts.Count == 0) { bnds = new Bounds(Vector3.zero, Vector3.zero); return; }
            Vector3 mn = verts[0], mx = verts[0];
            foreach (var v in verts)
            {
                mn = new Vector3(Math.Min(mn.x, v.x), Math.Min(mn.y, v.y), Math.Min(mn.z, v.z));
                mx = new Vector3(Math.Max(mx.x, v.x), Math.Max(mx.y, v.y), Math.Max(mx.z, v.z));
            }
            bnds = new Bounds((mn + mx) * 0.5f, mx - mn);
        }

        // Normal por vértice: soma das normais das faces (ponderada pela área) que usam o vértice.
        public void RecalculateNormals()
        {
            var acc = new Vector3[verts.Count];
            foreach (var s in subs)
                for (int i = 0; i + 2 < s.Count; i += 3)
                {
                    int a = s[i], b = s[i + 1], c = s[i + 2];
                    if (a >= acc.Length || b >= acc.Length || c >= acc.Length) continue;
                    Vector3 n = Vector3.Cross(verts[b] - verts[a], verts[c] - verts[a]);
                    acc[a] += n; acc[b] += n; acc[c] += n;
                }
            norms.Clear();
            foreach (var n in acc) norms.Add(n.sqrMagnitude > 0f ? n.normalized : Vector3.zero);
        }

        // Tangente por vértice a partir das uvs do canal 0 (sem uvs a tangente fica ortogonal à normal).
        public void RecalculateTangents()
        {
            int n = verts.Count;
            var t1 = new Vector3[n];
            var uv0 = uvs[0];
            foreach (var s in subs)
                for (int i = 0; i + 2 < s.Count; i += 3)
                {
                    int a = s[i], b = s[i + 1], c = s[i + 2];
                    if (a >= n || b >= n || c >= n) continue;
                    Vector3 e1 = verts[b] - verts[a], e2 = verts[c] - verts[a];
                    float du1 = 1f, dv1 = 0f, du2 = 0f, dv2 = 1f;
                    if (uv0 != null && uv0.Count == n)
                    {
                        du1 = uv0[b].x - uv0[a].x; dv1 = uv0[b].y - uv0[a].y;
                        du2 = uv0[c].x - uv0[a].x; dv2 = uv0[c].y - uv0[a].y;
                    }
                    float d = du1 * dv2 - du2 * dv1;
                    float r = Math.Abs(d) > 1e-12f ? 1f / d : 0f;
                    Vector3 t = (e1 * dv2 - e2 * dv1) * r;
                    t1[a] += t; t1[b] += t; t1[c] += t;
                }
            tangs.Clear();
            for (int i = 0; i < n; i++)
            {
                Vector3 nm = i < norms.Count ? norms[i] : Vector3.up;
                Vector3 t = t1[i] - nm * Vector3.Dot(nm, t1[i]);
                if (t.sqrMagnitude < 1e-12f) t = Vector3.Cross(nm, Math.Abs(nm.x) < 0.9f ? Vector3.right : Vector3.forward);
                t = t.normalized;
                // In this stub w is always 1; Unity sets it to -1 where the uv mapping is
                // mirrored.
                tangs.Add(new Vector4(t.x, t.y, t.z, 1f));
            }
        }

        static Vector3 NormalBy(Matrix4x4 inv, Vector3 n)
        {
            var r = new Vector3(inv[0, 0] * n.x + inv[1, 0] * n.y + inv[2, 0] * n.z,
                                inv[0, 1] * n.x + inv[1, 1] * n.y + inv[2, 1] * n.z,
                                inv[0, 2] * n.x + inv[1, 2] * n.y + inv[2, 2] * n.z);
            return r.normalized;
        }

        // Junta as malhas (já transformadas) numa só; mergeSubMeshes junta todos os triângulos no submesh 0.
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes = true, bool useMatrices = true)
        {
            Clear();
            var outSubs = new List<List<int>>();
            if (mergeSubMeshes) outSubs.Add(new List<int>());
            bool anyCol = false, anyNorm = false, anyUv = false;
            foreach (var ci in combine) if (ci.mesh != null) { anyCol |= ci.mesh.cols.Count > 0; anyNorm |= ci.mesh.norms.Count > 0; anyUv |= ci.mesh.uvs[0] != null; }
            // Only uv channel 0 is combined in this stub; the other channels and the tangents end
            // up empty after Clear, whereas Unity carries them over.
            var uv0 = anyUv ? new List<Vector4>() : null;
            foreach (var ci in combine)
            {
                var m = ci.mesh;
                if (m == null) continue;
                int bas = verts.Count;
                Matrix4x4 mt = useMatrices ? ci.transform : Matrix4x4.identity;
                Matrix4x4 inv = mt.inverse;
                for (int i = 0; i < m.verts.Count; i++)
                {
                    verts.Add(mt.MultiplyPoint3x4(m.verts[i]));
                    if (anyNorm) norms.Add(i < m.norms.Count ? NormalBy(inv, m.norms[i]) : Vector3.up);
                    if (anyCol) cols.Add(i < m.cols.Count ? m.cols[i] : new Color(1f, 1f, 1f, 1f));
                    if (anyUv) uv0.Add(m.uvs[0] != null && i < m.uvs[0].Count ? m.uvs[0][i] : Vector4.zero);
                }
                for (int s = 0; s < m.subs.Count; s++)
                {
                    if (!mergeSubMeshes && s != ci.subMeshIndex) continue;
                    List<int> dst;
                    if (mergeSubMeshes) dst = outSubs[0];
                    else { dst = new List<int>(); outSubs.Add(dst); }
                    foreach (int t in m.subs[s]) dst.Add(t + bas);
                }
            }
            uvs[0] = uv0;
            subs.Clear();
            subs.AddRange(outSubs.Count > 0 ? outSubs : new List<List<int>> { new List<int>() });
            if (verts.Count > 65535) indexFormat = IndexFormat.UInt32;
            RecalculateBounds();
        }
    }
}
