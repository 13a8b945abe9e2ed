/*
 * Collects vertex, normal, colour, UV and index lists from ellipsoid and tube primitives and
 * writes them into one Unity mesh. Each primitive offsets its triangle indices by the vertex count
 * at entry, so calls can come in any order. The alpha of every vertex colour carries the scales
 * value. The lists are never cleared, so Apply writes everything added since construction.
 */
using System.Collections.Generic;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using UnityEngine;
using UnityEngine.Rendering;

namespace SelvaNex
{
    public class SerpMeshBuilder
    {
        private readonly List<Vector3> v = new List<Vector3>();
        private readonly List<Vector3> n = new List<Vector3>();
        private readonly List<Color> c = new List<Color>();
        private readonly List<Vector2> uv = new List<Vector2>();
        private readonly List<int> t = new List<int>();

        /// <summary>
        /// Builds a UV sphere of 11 × 17 vertices, with the seam column and the pole rows
        /// duplicated, scaled to size and forming 320 triangles.
        /// </summary>
        public void Blob(Vector3 center, Vector3 size, Color col, float scales)
        {
            int b = v.Count;
            col.a = scales;
            const int La = 10, Lo = 16;
            for (int i = 0; i <= La; i++)
                for (int j = 0; j <= Lo; j++)
                {
                    float ta = i / (float)La * Mathf.PI;
                    float to = j / (float)Lo * Mathf.PI * 2f;
                    var u = new Vector3(Mathf.Sin(ta) * Mathf.Cos(to), Mathf.Cos(ta), Mathf.Sin(ta) * Mathf.Sin(to));
                    v.Add(center + Vector3.Scale(u, size * 0.5f));
                    // Dividing by size per axis gives the true normal of the stretched ellipsoid
                    // rather than the sphere's.
                    n.Add(new Vector3(u.x / size.x, u.y / size.y, u.z / size.z).normalized);
                    c.Add(col);
                    // U wraps six times around the circumference.
                    uv.Add(new Vector2(j / (float)Lo * 6f, i / (float)La));
                }

            for (int i = 0; i < La; i++)
                for (int j = 0; j < Lo; j++)
                {
                    int a = b + i * (Lo + 1) + j;
                    int x = a + 1, y = a + Lo + 1, z = y + 1;
                    t.Add(a); t.Add(x); t.Add(y);
                    t.Add(x); t.Add(z); t.Add(y);
                }
        }

        /// <summary>
        /// Adds one ring of sides + 1 vertices per point, the last duplicating the first for the UV
        /// seam; rad needs at least as many entries as pts.
        /// </summary>
        public void Tube(Vector3[] pts, float[] rad, int sides, Color col, float scales)
        {
            int b = v.Count;
            col.a = scales;
            for (int i = 0; i < pts.Length; i++)
            {
                Vector3 d = (i < pts.Length - 1 ? pts[i + 1] - pts[i] : pts[i] - pts[i - 1]).normalized;
                // Uses right instead of up as the reference when the direction is near vertical,
                // because a cross product with a near-parallel vector collapses.
                Vector3 ref0 = Mathf.Abs(d.y) > 0.9f ? Vector3.right : Vector3.up;
                Vector3 s0 = Vector3.Cross(ref0, d).normalized;
                Vector3 u0 = Vector3.Cross(d, s0);
                for (int j = 0; j <= sides; j++)
                {
                    float a = j / (float)sides * Mathf.PI * 2f;
                    Vector3 dir = s0 * Mathf.Cos(a) + u0 * Mathf.Sin(a);
                    v.Add(pts[i] + dir * rad[i]);
                    n.Add(dir);
                    c.Add(col);
                    uv.Add(new Vector2(i, j / (float)sides));
                }
            }

            for (int i = 0; i < pts.Length - 1; i++)
                for (int j = 0; j < sides; j++)
                {
                    int a = b + i * (sides + 1) + j;
                    int x = a + 1, y = a + sides + 1, z = y + 1;
                    // Winding matches Blob's for this ring basis; both face outward.
                    t.Add(a); t.Add(x); t.Add(y);
                    t.Add(x); t.Add(z); t.Add(y);
                }
        }

        /// <summary>
        /// Clearing first ensures no old index data refers past the new vertex count.
        /// </summary>
        public void Apply(Mesh m)
        {
            m.Clear();
            m.SetVertices(v);
            m.SetNormals(n);
            m.SetColors(c);
            m.SetUVs(0, uv);
            m.SetTriangles(t, 0);
            m.RecalculateBounds();
        }
    }
}
