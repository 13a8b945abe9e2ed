/*
 * Flat and Wall append quads to shared vertex, UV, colour and index lists, and Build then turns
 * everything gathered so far into one mesh under the given parent, drawn with a single static
 * material. Quads must be added before Build is called. The lists are never cleared, so calling
 * Build again would create another object repeating the earlier quads.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace SelvaNex
{
    /// <summary>
    /// Collects flat, vertex-coloured quads (floor pools and upright panels) and builds them into ONE mesh
    /// drawn with the additive shader: RGB colour, A strength.
    /// </summary>
    public class RdPools
    {
        readonly List<Vector3> v = new List<Vector3>();
        readonly List<Vector2> uv = new List<Vector2>();
        readonly List<Color32> c = new List<Color32>();
        readonly List<int> t = new List<int>();

        void Quad(Vector3 a, Vector3 b, Vector3 cc, Vector3 d, Color col)
        {
            // s is the index the first new vertex will get, so the two triangles (s, s+1, s+2) and
            // (s, s+2, s+3) share the a–cc diagonal; on the third quad, s is 8.
            int s = v.Count;
            v.Add(a); v.Add(b); v.Add(cc); v.Add(d);
            uv.Add(new Vector2(0, 0)); uv.Add(new Vector2(1, 0)); uv.Add(new Vector2(1, 1)); uv.Add(new Vector2(0, 1));
            var on = (Color32)col; c.Add(on); c.Add(on); c.Add(on); c.Add(on);
            t.Add(s); t.Add(s + 1); t.Add(s + 2); t.Add(s); t.Add(s + 2); t.Add(s + 3);
        }
        public void Flat(Vector3 p, float size, Color col)
        {
            // The pool is centred on p and lifted 0.05 above p.y; with size 2 the corners sit at
            // ±1 on x and z.
            float h = size * 0.5f, y = p.y + 0.05f;
            Quad(new Vector3(p.x - h, y, p.z - h), new Vector3(p.x + h, y, p.z - h), new Vector3(p.x + h, y, p.z + h), new Vector3(p.x - h, y, p.z + h), col);
        }
        public void Wall(Vector3 p, Vector3 along, float w, float h, Color col)
        {
            // along is not normalised, so its length multiplies the width w.
            Vector3 a = along * (w * 0.5f), up = Vector3.up * (h * 0.5f);
            Quad(p - a - up, p + a - up, p + a + up, p - a + up, col);
        }
        public void Build(Transform parent, string name)
        {
            if (v.Count == 0 || parent == null) return;
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            // The vertices hold the positions passed to Flat and Wall, so the object is put at the
            // world origin with no rotation.
            go.transform.position = Vector3.zero;
            go.transform.rotation = Quaternion.identity;
            // UInt32 indices let one mesh hold more than 65535 vertices.
            var m = new Mesh { indexFormat = IndexFormat.UInt32, name = name };
            m.SetVertices(v); m.SetUVs(0, uv); m.SetColors(c); m.SetTriangles(t, 0);
            m.RecalculateBounds();
            go.AddComponent<MeshFilter>().sharedMesh = m;
            var mr = go.AddComponent<MeshRenderer>();
            var sh = Resources.Load<Shader>("DrazzygAdditive");
            if (sh == null) sh = Shader.Find("Sprites/Default");
            mr.sharedMaterial = PoolMaterial(sh);
            mr.shadowCastingMode = ShadowCastingMode.Off; mr.receiveShadows = false;
        }
        static Material poolMat;
        /// <summary>ONE shared instance across every pool mesh on the map, so the renderer batches them
        /// together instead of switching materials between each.</summary>
        static Material PoolMaterial(Shader sh)
        {
            // Only the shader passed on the first call is used; later calls get the same material
            // whatever shader they pass.
            if (poolMat == null)
                poolMat = new Material(sh) { name = "RaidPools", mainTexture = RaidPortalFx.SoftTexture, renderQueue = 2995 };
            return poolMat;
        }
    }
}
