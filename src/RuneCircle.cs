/*
 * Draws rune circles as flat additive quads whose look comes from a 256-pixel texture drawn in
 * code and whose tint comes from the material. Create scales one shared unit quad to the requested
 * radius and, if spin is nonzero, adds a Spinner about Y. The quad and the texture are built on
 * first use and shared by every circle. Materials are cached per color, so circles with the same
 * color share one material.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Círculo rúnico no chão: disco plano (no plano XZ) com dois aros, marcas de runa e raios,
    /// aditivo na cor pedida, girando devagar (graus por segundo; negativo gira ao contrário).
    /// Devolve o Transform que tem a malha (MeshFilter) e o giro.
    /// </summary>
    public static class RuneCircle
    {
        static Texture2D tex;
        static Mesh disc;
        /// <summary>
        /// The key is the color packed as RGBA32, so colors that round to the same four bytes share
        /// one entry.
        /// </summary>
        static readonly Dictionary<int, Material> mats = new Dictionary<int, Material>();

        public static Transform Create(Transform parent, Vector3 worldPos, float radius, Color col, float spin)
        {
            var go = new GameObject("CirculoRunico");
            go.transform.SetParent(parent, false);
            go.transform.position = worldPos;
            // The quad is 1 x 1, so scaling X and Z by the diameter gives the radius; Y has no
            // effect on a flat mesh.
            go.transform.localScale = new Vector3(radius * 2f, 1f, radius * 2f);
            go.AddComponent<MeshFilter>().sharedMesh = Disc;
            var mr = go.AddComponent<MeshRenderer>();
            mr.sharedMaterial = Mat(col);
            mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            mr.receiveShadows = false;
            if (spin != 0f)
            {
                var s = go.AddComponent<Spinner>();
                s.speed = new Vector3(0f, spin, 0f);
            }
            return go.transform;
        }

        static Material Mat(Color c)
        {
            Color32 k32 = c;
            // The four bytes are packed into one int, e.g. opaque red (255,0,0,255) gives
            // 0xFF0000FF; the red byte can set the sign bit, which is harmless for a key.
            int k = (k32.r << 24) | (k32.g << 16) | (k32.b << 8) | k32.a;
            // The null test catches a cached material that Unity has destroyed, and rebuilds it.
            if (mats.TryGetValue(k, out var m) && m != null) return m;
            var sh = Resources.Load<Shader>("DrazzygAdditive");
            if (sh == null || !sh.isSupported) sh = Shader.Find("Sprites/Default");
            // Queue 3002 draws it just after the default transparent queue (3000).
            m = new Material(sh) { mainTexture = Tex, color = c, renderQueue = 3002 };
            mats[k] = m;
            return m;
        }

        /// <summary>Quad de 1 x 1 deitado (normal para cima).</summary>
        static Mesh Disc
        {
            get
            {
                if (disc != null) return disc;
                disc = new Mesh { name = "CirculoRunico" };
                // Walked with triangles 0,1,2 and 0,2,3, these corners run clockwise seen from
                // above, so the face shows from +Y.
                disc.vertices = new[] { new Vector3(-0.5f, 0f, -0.5f), new Vector3(-0.5f, 0f, 0.5f), new Vector3(0.5f, 0f, 0.5f), new Vector3(0.5f, 0f, -0.5f) };
                disc.uv = new[] { new Vector2(0, 0), new Vector2(0, 1), new Vector2(1, 1), new Vector2(1, 0) };
                disc.normals = new[] { Vector3.up, Vector3.up, Vector3.up, Vector3.up };
                disc.triangles = new[] { 0, 1, 2, 0, 2, 3 };
                disc.RecalculateBounds();
                return disc;
            }
        }

        /// <summary>Desenho do círculo em branco (a cor vem do material).</summary>
        static Texture2D Tex
        {
            get
            {
                if (tex != null) return tex;
                const int S = 256;
                // HideAndDontSave keeps the texture out of the hierarchy and out of saved scenes.
                tex = new Texture2D(S, S, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp, hideFlags = HideFlags.HideAndDontSave };
                var px = new Color[S * S];
                // Band is 1 at c and falls linearly to 0 at distance w; e.g. Band(0.9725, 0.96,
                // 0.025) = 0.5.
                float Band(float d, float c, float w) => Mathf.Clamp01(1f - Mathf.Abs(d - c) / w);
                for (int y = 0; y < S; y++)
                    for (int x = 0; x < S; x++)
                    {
                        // Pixel centers map to -1..1, so d = 1 is the edge of the circle inscribed
                        // in the texture.
                        float u = (x + 0.5f) / S * 2f - 1f, v = (y + 0.5f) / S * 2f - 1f;
                        float d = Mathf.Sqrt(u * u + v * v);
                        float ang = Mathf.Atan2(v, u);
                        float a = 0f;
                        a = Mathf.Max(a, Band(d, 0.96f, 0.025f));               // aro de fora
                        a = Mathf.Max(a, Band(d, 0.86f, 0.012f));               // aro fino
                        a = Mathf.Max(a, Band(d, 0.55f, 0.018f));               // aro de dentro
                        // marcas de runa entre os aros de fora: 24 traços com falhas
                        if (d > 0.88f && d < 0.94f)
                        {
                            float k = ang / (Mathf.PI * 2f) * 24f;
                            float f = k - Mathf.Floor(k);
                            // Atan2 returns -π..π, so k runs from -12 to 12; adding 24 wraps
                            // negative sectors, e.g. floor(-0.5) = -1 becomes 23.
                            int idx = ((int)Mathf.Floor(k) + 24) % 24;
                            if (f > 0.2f && f < (idx % 3 == 0 ? 0.45f : 0.75f)) a = Mathf.Max(a, 0.8f);
                        }
                        // seis raios e um hexagrama ligando o aro de dentro
                        float spoke = Mathf.Abs(Mathf.Sin(ang * 3f));
                        // |sin 3θ| is zero every 60°. Dividing the limit by d keeps the spoke
                        // width roughly constant along its length.
                        if (d > 0.55f && d < 0.86f && spoke < 0.04f / Mathf.Max(0.3f, d)) a = Mathf.Max(a, 0.7f);
                        for (int t = 0; t < 2; t++)
                        {
                            float rot = t * Mathf.PI / 3f;
                            // Polar form of a triangle: r is 1 at its vertices and 0.5 at
                            // mid-sides. The second pass is turned 60°, which makes the hexagram,
                            // and d < 0.56 keeps it inside the inner ring.
                            float tri = Mathf.Cos(Mathf.PI / 3f) / Mathf.Cos(Mathf.Repeat(ang - rot, Mathf.PI * 2f / 3f) - Mathf.PI / 3f);
                            a = Mathf.Max(a, Band(d, 0.55f * tri, 0.012f) * (d < 0.56f ? 0.85f : 0f));
                        }
                        a = Mathf.Max(a, Band(d, 0f, 0.1f) * 0.5f);             // brilho no centro
                        // Alpha is forced to zero beyond d = 1, so the quad's corners stay
                        // transparent.
                        px[y * S + x] = new Color(1f, 1f, 1f, a * (d <= 1f ? 1f : 0f));
                    }
                tex.SetPixels(px);
                tex.Apply();
                return tex;
            }
        }
    }
}
