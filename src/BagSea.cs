/*
 * Builds an animated sea along a curved shoreline supplied by sm.CopaShoreAt: a vertex-coloured
 * water sheet and a thin foam band, each a child renderer of this object. Build must run before
 * Update does anything, since Update returns until the water mesh exists. Update moves vertices
 * about 30 times a second, starting each time from the stored rest positions.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public class BagSea : MonoBehaviour
    {
        Mesh water, foam;
        /// <summary>
        /// wv and fv are working copies rewritten each tick; wBase and fBase hold the rest
        /// positions so the wave offsets never build up.
        /// </summary>
        Vector3[] wv, fv;
        Vector3[] wBase, fBase;
        /// <summary>
        /// Number of column strips across x; each mesh has Seg + 1 vertex columns.
        /// </summary>
        const int Seg = 140;
        float half;
        /// <summary>
        /// Countdown in seconds until the next vertex update.
        /// </summary>
        float tick;

        public void Build(SurvivorsMode sm, float mapHalf, int stage)
        {
            half = mapHalf;
            // Stages 2 and 1 have their own colours; any other stage uses the last colour.
            var deep = stage == 2 ? new Color(0.1f, 0.22f, 0.45f, 0.82f) : stage == 1
                ? new Color(0.2f, 0.45f, 0.7f, 0.78f) : new Color(0.08f, 0.55f, 0.75f, 0.78f);
            var shore = stage == 2 ? new Color(0.3f, 0.4f, 0.65f, 0.4f) : new Color(0.45f, 0.9f, 0.92f, 0.4f);
            // Each column has rows + 1 = 7 vertices, from the map's back edge (z = -mapHalf) to
            // 1.5 units past the shore.
            int rows = 6;
            var wVert = new List<Vector3>();
            var wCol = new List<Color>();
            var wIdx = new List<int>();
            for (int i = 0; i <= Seg; i++)
            {
                float x = -mapHalf + i / (float)Seg * mapHalf * 2f;
                float shoreZ = sm.CopaShoreAt(x);
                for (int j = 0; j <= rows; j++)
                {
                    float t = j / (float)rows;
                    // The 0.6 power packs rows toward the shore: j = 1 gives t ≈ 0.167, which
                    // lands about 34% of the way.
                    float z = Mathf.Lerp(-mapHalf, shoreZ + 1.5f, Mathf.Pow(t, 0.6f));
                    wVert.Add(new Vector3(x, -0.35f, z));
                    // t squared keeps the deep colour for most of the span and blends to the shore
                    // colour near the edge.
                    wCol.Add(Color.Lerp(deep, shore, t * t));
                }
            }
            for (int i = 0; i < Seg; i++)
                for (int j = 0; j < rows; j++)
                {
                    // Vertices are stored column by column, so b is the same row in the next
                    // column; i = 1, j = 0 gives a = 7, b = 14. Each cell becomes two triangles.
                    int a = i * (rows + 1) + j, b = a + rows + 1;
                    wIdx.Add(a); wIdx.Add(a + 1); wIdx.Add(b);
                    wIdx.Add(b); wIdx.Add(a + 1); wIdx.Add(b + 1);
                }
            water = new Mesh { name = "Mar" };
            water.SetVertices(wVert);
            water.SetColors(wCol);
            water.SetTriangles(wIdx, 0);
            water.RecalculateNormals();
            water.bounds = new Bounds(new Vector3(0, 0, -mapHalf * 0.5f),
                new Vector3(mapHalf * 2f, 4f, mapHalf * 1.5f));
            wBase = wVert.ToArray();
            wv = wVert.ToArray();
            // Queue 3001 for water and 3002 for foam, so the foam draws after the water.
            MakeRenderer("Agua", water, 3001);

            var fVert = new List<Vector3>();
            var fCol = new List<Color>();
            var fIdx = new List<int>();
            for (int i = 0; i <= Seg; i++)
            {
                float x = -mapHalf + i / (float)Seg * mapHalf * 2f;
                float shoreZ = sm.CopaShoreAt(x);
                // Three foam vertices per column: clear 1.2 units seaward, 0.85 alpha just
                // landward, clear again at 1.6. Their y sits slightly above the water's -0.35 so
                // the band lies on top.
                fVert.Add(new Vector3(x, -0.30f, shoreZ - 1.2f)); fCol.Add(new Color(1, 1, 1, 0f));
                fVert.Add(new Vector3(x, -0.28f, shoreZ + 0.6f)); fCol.Add(new Color(1, 1, 1, 0.85f));
                fVert.Add(new Vector3(x, -0.28f, shoreZ + 1.6f)); fCol.Add(new Color(1, 1, 1, 0f));
            }
            for (int i = 0; i < Seg; i++)
                for (int j = 0; j < 2; j++)
                {
                    // Stride 3 per column, with two cells between the three foam vertices.
                    int a = i * 3 + j, b = a + 3;
                    fIdx.Add(a); fIdx.Add(a + 1); fIdx.Add(b);
                    fIdx.Add(b); fIdx.Add(a + 1); fIdx.Add(b + 1);
                }
            foam = new Mesh { name = "Espuma" };
            foam.SetVertices(fVert);
            foam.SetColors(fCol);
            foam.SetTriangles(fIdx, 0);
            foam.RecalculateNormals();
            foam.bounds = new Bounds(new Vector3(0, 0, -mapHalf * 0.6f), new Vector3(mapHalf * 2f, 4f, mapHalf));
            fBase = fVert.ToArray();
            fv = fVert.ToArray();
            MakeRenderer("Espuma", foam, 3002);
        }

        void MakeRenderer(string n, Mesh m, int queue)
        {
            var go = new GameObject(n);
            go.transform.SetParent(transform, false);
            var mf = go.AddComponent<MeshFilter>();
            mf.sharedMesh = m;
            var mr = go.AddComponent<MeshRenderer>();
            // Sprites/Default is used because it shows vertex colour and alpha; each renderer gets
            // its own material.
            mr.sharedMaterial = new Material(Shader.Find("Sprites/Default")) { renderQueue = queue };
            mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            mr.receiveShadows = false;
        }

        void Update()
        {
            if (water == null) return;
            tick -= Time.deltaTime;
            if (tick > 0f) return;
            // Reset rather than carried over, so updates run at most about 30 times a second
            // whatever the frame rate.
            tick = 1f / 30f;
            float t = Time.time;
            for (int i = 0; i < wv.Length; i++)
            {
                var b = wBase[i];
                // Only height changes: two sine waves along x and z, together up to ±0.15.
                wv[i].y = b.y + Mathf.Sin(b.x * 0.06f + t * 1.4f) * 0.08f
                               + Mathf.Sin(b.z * 0.18f - t * 2.1f) * 0.07f;
            }
            water.vertices = wv;
            // The whole foam line slides in z by up to ±2.2 about every 7.85 s (2π / 0.8), plus a
            // ±0.6 ripple along x.
            float slosh = Mathf.Sin(t * 0.8f) * 2.2f;
            for (int i = 0; i < fv.Length; i++)
            {
                var b = fBase[i];
                fv[i].z = b.z + slosh + Mathf.Sin(b.x * 0.09f + t * 1.1f) * 0.6f;
            }
            // Reassigning the array is what sends the moved vertices to the mesh.
            foam.vertices = fv;
        }
    }
}
