/*
 * Spawns a short-lived floating word of random blocky glyphs made of voxel cubes. The word drifts
 * upward, grows, shrinks and turns with the camera, then destroys itself after 2.4 seconds. Spawn
 * builds the cubes and attaches the component, and Update drives the whole lifetime.
 */
using System;
using System.Runtime.CompilerServices;
using Unity.Collections.LowLevel.Unsafe;
using UnityEngine;

namespace SelvaNex
{
    public class RuneWord : MonoBehaviour
    {
        /// <summary>
        /// Each glyph is five rows of three characters, top row first, and each 'X' places a cube.
        /// </summary>
        private static readonly string[][] Glyphs = new string[][]
        {
            new[] { "X.X", "XX.", "X.X", "XX.", "X.." }, new[] { "XX.", "X.X", "XX.", "X.X", "X.X" }, new[] { "X.X", "X.X", ".X.", ".X.", ".X." }, new[] { ".X.", "X.X", ".X.", "X.X", "X.X" },
            new[] { "X..", "XX.", "X.X", "XX.", "X.." }, new[] { ".X.", "XXX", "X.X", ".X.", ".X." }, new[] { "..X", ".X.", "X..", ".X.", "..X" }, new[] { "X.X", "XXX", "X.X", "X.X", "X.X" },
            new[] { "XXX", "X..", "XX.", "X..", "X.." }, new[] { "X..", "X..", "XXX", "..X", "..X" },
        };

        private float life;
        private float max = 2.4f;
        private Vector3 vel;
        private Vector3 baseScale;

        public static void Spawn(Transform parent, Vector3 pos, Color c, int letters)
        {
            var root = new GameObject("RuneWord");
            root.transform.SetParent(parent, true);
            root.transform.position = pos;
            float step = 0.2f;
            // Letters sit 0.2 apart and are laid out from -w/2, so 4 letters start at -0.4.
            float w = letters * step;
            for (int li = 0; li < letters; li++)
            {
                var g = Glyphs[UnityEngine.Random.Range(0, Glyphs.Length)];
                float ox = -w / 2 + li * step;
                for (int r = 0; r < 5; r++)
                    for (int cc = 0; cc < 3; cc++)
                        if (g[r][cc] == 'X')
                            VoxelFactory.Cube(root.transform, new Vector3(ox + cc * 0.045f, (4 - r) * 0.045f, 0), Vector3.one * 0.045f * 0.9f, c, true, false, false, "v");
            }

            var rw = root.AddComponent<RuneWord>();
            rw.vel = new Vector3(UnityEngine.Random.Range(-0.12f, 0.12f), UnityEngine.Random.Range(0.45f, 0.7f), UnityEngine.Random.Range(-0.12f, 0.12f));
            rw.baseScale = Vector3.one;
            // Starting at zero scale lets Update grow the word in from nothing.
            root.transform.localScale = Vector3.zero;
        }

        private void Update()
        {
            life += Time.deltaTime;
            if (life >= max)
            {
                Destroy(gameObject);
                return;
            }

            transform.position += vel * Time.deltaTime;
            float f = life / max;
            // Scale ramps 0→1 over the first 15% of life (0.36 s), holds, then falls to 0 over the
            // last 30% (0.72 s).
            float scale = f < 0.15f ? f / 0.15f : f > 0.7f ? 1 - (f - 0.7f) / 0.3f : 1;
            transform.localScale = baseScale * scale;
            var cam = Camera.main;
            // Forward points away from the camera, along the line from camera to word.
            if (cam != null) transform.rotation = Quaternion.LookRotation(transform.position - cam.transform.position);
        }
    }
}
