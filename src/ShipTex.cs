using System;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Tábuas de navio: o piso de um convés e o costado de um lado do casco, montados em uma
    /// malha só (três tons de madeira em submalhas), com tábuas de comprimentos desencontrados
    /// tirados da semente — o mesmo navio sai sempre com as mesmas tábuas.
    /// </summary>
    public static class ShipTex
    {
        class Builder
        {
            public readonly List<Vector3> v = new List<Vector3>();
            public readonly List<Vector3> n = new List<Vector3>();
            public readonly List<int>[] t = { new List<int>(), new List<int>(), new List<int>() };

            void Quad(int sub, Vector3 a, Vector3 b, Vector3 c, Vector3 d, Vector3 normal)
            {
                int s = v.Count;
                v.Add(a); v.Add(b); v.Add(c); v.Add(d);
                n.Add(normal); n.Add(normal); n.Add(normal); n.Add(normal);
                t[sub].Add(s); t[sub].Add(s + 1); t[sub].Add(s + 2);
                t[sub].Add(s); t[sub].Add(s + 2); t[sub].Add(s + 3);
            }

            public void Box(int sub, Vector3 min, Vector3 max)
            {
                Vector3 a = min, b = max;
                Quad(sub, new Vector3(a.x, b.y, a.z), new Vector3(a.x, b.y, b.z), new Vector3(b.x, b.y, b.z), new Vector3(b.x, b.y, a.z), Vector3.up);
                Quad(sub, new Vector3(a.x, a.y, b.z), new Vector3(a.x, a.y, a.z), new Vector3(b.x, a.y, a.z), new Vector3(b.x, a.y, b.z), Vector3.down);
                Quad(sub, new Vector3(a.x, a.y, a.z), new Vector3(a.x, b.y, a.z), new Vector3(b.x, b.y, a.z), new Vector3(b.x, a.y, a.z), Vector3.back);
                Quad(sub, new Vector3(b.x, a.y, b.z), new Vector3(b.x, b.y, b.z), new Vector3(a.x, b.y, b.z), new Vector3(a.x, a.y, b.z), Vector3.forward);
                Quad(sub, new Vector3(a.x, a.y, b.z), new Vector3(a.x, b.y, b.z), new Vector3(a.x, b.y, a.z), new Vector3(a.x, a.y, a.z), Vector3.left);
                Quad(sub, new Vector3(b.x, a.y, a.z), new Vector3(b.x, b.y, a.z), new Vector3(b.x, b.y, b.z), new Vector3(b.x, a.y, b.z), Vector3.right);
            }

            public GameObject Finish(Transform parent, string name, Color col)
            {
                var go = new GameObject(name);
                go.transform.SetParent(parent, false);
                var m = new Mesh { name = name };
                if (v.Count > 65000) m.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
                m.SetVertices(v);
                m.SetNormals(n);
                m.subMeshCount = 3;
                for (int i = 0; i < 3; i++) m.SetTriangles(t[i], i);
                m.RecalculateBounds();
                go.AddComponent<MeshFilter>().sharedMesh = m;
                var mr = go.AddComponent<MeshRenderer>();
                mr.sharedMaterials = new[] { VoxelFactory.Lit(Shade(col, 0.86f)), VoxelFactory.Lit(col), VoxelFactory.Lit(Shade(col, 1.1f)) };
                return go;
            }
        }

        static Color Shade(Color c, float k) => new Color(Mathf.Clamp01(c.r * k), Mathf.Clamp01(c.g * k), Mathf.Clamp01(c.b * k), c.a);

        static bool InHole(Vector4[] holes, float x, float z)
        {
            if (holes == null) return false;
            foreach (var h in holes)
                if (x > Mathf.Min(h.x, h.z) && x < Mathf.Max(h.x, h.z) && z > Mathf.Min(h.y, h.w) && z < Mathf.Max(h.y, h.w)) return true;
            return false;
        }

        /// <summary>
        /// Piso de convés na altura y, de z0 a z1 (proa a popa), com meia largura halfW(z).
        /// As tábuas correm ao longo do navio, plankW de largura; holes são retângulos
        /// (x0, z0, x1, z1) sem piso (escotilhas, escadas).
        /// </summary>
        public static GameObject Deck(Transform parent, float y, float z0, float z1, Func<float, float> halfW, float plankW,
            Color col, int seed, Vector4[] holes)
        {
            var r = new System.Random(seed);
            var b = new Builder();
            float lo = Mathf.Min(z0, z1), hi = Mathf.Max(z0, z1);
            float maxW = 0f;
            for (float z = lo; z <= hi; z += 0.5f) maxW = Mathf.Max(maxW, halfW(z));
            float pw = Mathf.Max(0.08f, plankW);
            const float gap = 0.02f, thick = 0.05f;
            for (float x = -maxW; x < maxW - 0.01f; x += pw)
            {
                float cx = x + pw * 0.5f;
                // começo desencontrado em cada fileira
                float z = lo - (float)r.NextDouble() * 2f;
                while (z < hi)
                {
                    float len = 1.4f + (float)r.NextDouble() * 2.6f;
                    float a = Mathf.Max(z, lo), e = Mathf.Min(z + len, hi);
                    z += len;
                    if (e - a < 0.1f) continue;
                    float mid = (a + e) * 0.5f;
                    if (Mathf.Abs(cx) + pw * 0.5f > halfW(mid) + 0.001f || InHole(holes, cx, mid)) continue;
                    int sub = r.Next(3);
                    b.Box(sub, new Vector3(x + gap * 0.5f, y - thick, a + gap * 0.5f), new Vector3(x + pw - gap * 0.5f, y, e - gap * 0.5f));
                }
            }
            return b.Finish(parent, "Conves", col);
        }

        /// <summary>
        /// Costado de um lado do casco (side -1 bombordo, 1 estibordo) na meia largura x, de y0
        /// a y1, de z0 a z1, em fiadas de strakeH de altura; o casco fecha taper metros para
        /// dentro na proa e na popa.
        /// </summary>
        public static GameObject Hull(Transform parent, float x, int side, float y0, float y1, float z0, float z1,
            float strakeH, Color col, int seed, float taper)
        {
            var r = new System.Random(seed);
            var b = new Builder();
            float lo = Mathf.Min(z0, z1), hi = Mathf.Max(z0, z1);
            float mid = (lo + hi) * 0.5f, half = Mathf.Max(0.01f, (hi - lo) * 0.5f);
            float sh = Mathf.Max(0.05f, strakeH);
            const float thick = 0.08f, gap = 0.015f;
            float s = side < 0 ? -1f : 1f;
            for (float y = y0; y < y1 - 0.01f; y += sh)
            {
                float top = Mathf.Min(y + sh, y1);
                float z = lo - (float)r.NextDouble() * 1.5f;
                while (z < hi)
                {
                    float len = 1.2f + (float)r.NextDouble() * 1.6f;
                    float a = Mathf.Max(z, lo), e = Mathf.Min(z + len, hi);
                    z += len;
                    if (e - a < 0.1f) continue;
                    float k = ((a + e) * 0.5f - mid) / half;
                    float px = (x - taper * k * k) * s;
                    int sub = r.Next(3);
                    b.Box(sub, new Vector3(px - thick * 0.5f, y + gap * 0.5f, a + gap * 0.5f), new Vector3(px + thick * 0.5f, top - gap * 0.5f, e - gap * 0.5f));
                }
            }
            return b.Finish(parent, side < 0 ? "CostadoBombordo" : "CostadoEstibordo", col);
        }
    }
}
