/*
 * Builds a sky that follows the camera, all under one root object: an inward-facing
 * latitude-longitude sphere with one colour per vertex, two quads for sun and moon, and a fixed
 * field of star quads. Build must run once before Tick, because Tick does nothing until root
 * exists. Each Tick moves and scales the root to the camera, then recolours every dome vertex from
 * time of day, dusk, storm, cold and fog, and rewrites the mesh colours. Sun, moon and stars share
 * one lazily made glow texture and fade through their material alpha.
 */
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Cúpula de céu que segue a câmera: degradê do zênite ao horizonte (que se funde na névoa),
    /// sol, lua e estrelas. A cor vem do Background a cada quadro (Tick): hora do dia, crepúsculo,
    /// tempestade e frio.
    /// </summary>
    public class SkyDome : MonoBehaviour
    {
        /// <summary>
        /// dirs holds unit directions that serve as the dome's vertices and also drive the
        /// colouring in Tick; cols is a reused colour buffer of the same length.
        /// </summary>
        Transform root, sunT, moonT;
        Mesh dome;
        Vector3[] dirs;
        Color[] cols;
        Material domeMat, sunMat, moonMat, starMat;
        static Texture2D glowTex;

        public void Build(Transform parent)
        {
            root = new GameObject("CeuCupula").transform;
            root.SetParent(parent, false);
            // Queue 1001 draws the dome before the sun, moon and stars (1002), and both draw
            // before ordinary opaque geometry at 2000, so the sky stays behind the world.
            domeMat = new Material(Shader.Find("Sprites/Default")) { renderQueue = 1001 };
            var sh = Resources.Load<Shader>("RennemexAdditive");
            // If the additive shader is not found in Resources, the glow quads fall back to the
            // same sprite shader as the dome.
            Shader add = sh != null ? sh : Shader.Find("Sprites/Default");
            sunMat = new Material(add) { mainTexture = Glow(), renderQueue = 1002 };
            moonMat = new Material(add) { mainTexture = Glow(), renderQueue = 1002 };
            starMat = new Material(add) { mainTexture = Glow(), renderQueue = 1002 };

            // esfera de latitude × longitude, triângulos virados para dentro
            const int rings = 12, segs = 24;
            // The seam column and the pole rows are repeated: 13 rings × 25 columns = 325
            // vertices.
            dirs = new Vector3[(rings + 1) * (segs + 1)];
            cols = new Color[dirs.Length];
            // Each of the 12×24 cells is two triangles, so there are 1728 indices.
            var tri = new int[rings * segs * 6];
            for (int y = 0, k = 0; y <= rings; y++)
            {
                // Latitude runs from −π/2 at the bottom pole to +π/2 at the top.
                float lat = Mathf.Lerp(-0.5f, 0.5f, y / (float)rings) * Mathf.PI;
                for (int x = 0; x <= segs; x++)
                {
                    float lon = x / (float)segs * Mathf.PI * 2f;
                    dirs[y * (segs + 1) + x] = new Vector3(Mathf.Cos(lat) * Mathf.Cos(lon), Mathf.Sin(lat), Mathf.Cos(lat) * Mathf.Sin(lon));
                    if (y < rings && x < segs)
                    {
                        // b is the same column one ring higher, so each cell is a, a+1, b+1, b.
                        int a = y * (segs + 1) + x, b = a + segs + 1;
                        tri[k++] = a; tri[k++] = a + 1; tri[k++] = b;
                        tri[k++] = a + 1; tri[k++] = b + 1; tri[k++] = b;
                    }
                }
            }
            // This is a unit sphere; Tick sets its real size through the root's scale. MarkDynamic
            // suits the colours being rewritten on every Tick.
            dome = new Mesh { name = "CeuCupula", vertices = dirs, triangles = tri, colors = cols };
            dome.MarkDynamic();
            dome.RecalculateBounds();
            Part("Cupula", dome, domeMat);

            sunT = Part("Sol", Quad(), sunMat).transform;
            moonT = Part("Lua", Quad(), moonMat).transform;

            // estrelas: quadradinhos espalhados na metade de cima, sempre na mesma posição
            var rng = new System.Random(7);
            const int n = 260;
            var v = new Vector3[n * 4]; var uv = new Vector2[n * 4]; var t = new int[n * 6];
            for (int i = 0; i < n; i++)
            {
                // y starts at 0.05 before normalizing, so stars stay above the horizon. Radius
                // 0.97 keeps them just inside the dome.
                Vector3 d = new Vector3((float)rng.NextDouble() * 2f - 1f, (float)rng.NextDouble() * 0.95f + 0.05f, (float)rng.NextDouble() * 2f - 1f).normalized * 0.97f;
                // r and u are a tangent basis at d, so each star quad lies flat on the sphere.
                Vector3 r = Vector3.Cross(d, Vector3.up).normalized, u = Vector3.Cross(r, d).normalized;
                // Half-size is 0.003–0.007 of the dome radius.
                float s = 0.003f + 0.004f * (float)rng.NextDouble();
                v[i * 4] = d - (r + u) * s; v[i * 4 + 1] = d + (u - r) * s; v[i * 4 + 2] = d + (r + u) * s; v[i * 4 + 3] = d + (r - u) * s;
                uv[i * 4] = new Vector2(0, 0); uv[i * 4 + 1] = new Vector2(0, 1); uv[i * 4 + 2] = new Vector2(1, 1); uv[i * 4 + 3] = new Vector2(1, 0);
                t[i * 6] = i * 4; t[i * 6 + 1] = i * 4 + 1; t[i * 6 + 2] = i * 4 + 2; t[i * 6 + 3] = i * 4; t[i * 6 + 4] = i * 4 + 2; t[i * 6 + 5] = i * 4 + 3;
            }
            var stars = new Mesh { name = "Estrelas", vertices = v, uv = uv, triangles = t };
            stars.RecalculateBounds();
            Part("Estrelas", stars, starMat);
        }

        GameObject Part(string name, Mesh m, Material mat)
        {
            var go = new GameObject(name);
            go.transform.SetParent(root, false);
            go.AddComponent<MeshFilter>().sharedMesh = m;
            var mr = go.AddComponent<MeshRenderer>();
            mr.sharedMaterial = mat;
            mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            mr.receiveShadows = false;
            return go;
        }

        static Mesh Quad()
        {
            var m = new Mesh { name = "Disco" };
            m.vertices = new[] { new Vector3(-0.5f, -0.5f, 0), new Vector3(-0.5f, 0.5f, 0), new Vector3(0.5f, 0.5f, 0), new Vector3(0.5f, -0.5f, 0) };
            m.uv = new[] { new Vector2(0, 0), new Vector2(0, 1), new Vector2(1, 1), new Vector2(1, 0) };
            m.triangles = new[] { 0, 1, 2, 0, 2, 3 };
            m.RecalculateBounds();
            return m;
        }

        static Texture2D Glow()
        {
            if (glowTex != null) return glowTex;
            glowTex = new Texture2D(64, 64, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp, hideFlags = HideFlags.HideAndDontSave };
            for (int y = 0; y < 64; y++)
                for (int x = 0; x < 64; x++)
                {
                    // d is the distance from the texel to the centre, scaled so 1 is the middle of
                    // an edge. Corners exceed 1 and clamp to zero alpha.
                    float d = new Vector2(x - 31.5f, y - 31.5f).magnitude / 31.5f;
                    // disco firme até 0,35 e halo que cai até a borda
                    float a = d < 0.35f ? 1f : Mathf.Pow(Mathf.Clamp01(1f - (d - 0.35f) / 0.65f), 2.5f) * 0.6f;
                    glowTex.SetPixel(x, y, new Color(1f, 1f, 1f, a));
                }
            glowTex.Apply();
            return glowTex;
        }

        public void SetActive(bool on)
        {
            if (root != null && root.gameObject.activeSelf != on) root.gameObject.SetActive(on);
        }

        /// <summary>Acompanha a câmera e recolore o céu.</summary>
        public void Tick(Camera cam, Vector3 center, Vector3 sunDir, Color fog, Color tint, float night, float dusk, float storm, float cold)
        {
            if (root == null || !root.gameObject.activeSelf) return;
            // Example: a far clip of 1000 gives 900 (the cap), and 500 gives 450. With no camera
            // the dome is 800 wide around center.
            float radius = cam != null ? Mathf.Min(cam.farClipPlane * 0.9f, 900f) : 800f;
            root.position = cam != null ? cam.transform.position : center;
            root.localScale = Vector3.one * radius;
            // A zero sun direction falls back to straight up.
            Vector3 sun = sunDir.sqrMagnitude > 1e-6f ? sunDir.normalized : Vector3.up;

            Color zen = Color.Lerp(Color.Lerp(new Color(0.25f, 0.5f, 0.88f), tint, 0.3f), new Color(0.01f, 0.015f, 0.05f), night);
            Color hor = Color.Lerp(Color.Lerp(new Color(0.66f, 0.8f, 0.95f), tint, 0.2f), new Color(0.05f, 0.07f, 0.15f), night);
            // Storm grey darkens by up to 70% at full night.
            Color grey = new Color(0.32f, 0.34f, 0.4f) * (1f - night * 0.7f);
            zen = Color.Lerp(zen, grey, storm * 0.7f); hor = Color.Lerp(hor, grey, storm * 0.6f);
            zen = Color.Lerp(zen, new Color(0.72f, 0.82f, 0.94f), cold * 0.25f * (1f - night));
            hor = Color.Lerp(hor, new Color(0.85f, 0.9f, 0.97f), cold * 0.3f * (1f - night));
            Color duskCol = new Color(1f, 0.52f, 0.3f);
            for (int i = 0; i < dirs.Length; i++)
            {
                Vector3 d = dirs[i];
                // Vertices with d.y ≥ 0.625 take the full zenith colour.
                Color c = Color.Lerp(hor, zen, Mathf.Clamp01(d.y * 1.6f));
                // crepúsculo: o horizonte do lado do sol fica alaranjado
                float toSun = Mathf.Clamp01(Vector3.Dot(d, sun) * 0.5f + 0.5f);
                c = Color.Lerp(c, duskCol, dusk * toSun * toSun * (1f - Mathf.Clamp01(d.y * 2.5f)) * 0.8f);
                // perto do horizonte e abaixo dele, o céu se funde na névoa
                c = Color.Lerp(c, fog, (1f - Mathf.SmoothStep(0f, 0.35f, d.y)) * 0.85f);
                c.a = 1f;
                cols[i] = c;
            }
            // The edited buffer has to be assigned again for the mesh to pick up the new colours.
            dome.colors = cols;

            // Example: sun.y = −0.1 gives 0, and sun.y = 0.1 or higher gives full visibility
            // before the storm and night factors.
            float sunVis = Mathf.Clamp01((sun.y + 0.1f) * 5f) * (1f - storm) * (1f - night * 0.8f);
            sunT.localPosition = sun * 0.95f;
            // +Z points away from the centre, so the quad's front faces the camera inside.
            sunT.localRotation = Quaternion.LookRotation(sun);
            sunT.localScale = Vector3.one * (0.09f + 0.05f * dusk);
            sunMat.color = new Color(1f, Mathf.Lerp(0.95f, 0.7f, dusk), Mathf.Lerp(0.85f, 0.45f, dusk), sunVis);
            // The moon is always opposite the sun and shows only by night and above the horizon.
            Vector3 moon = -sun;
            moonT.localPosition = moon * 0.95f;
            moonT.localRotation = Quaternion.LookRotation(moon);
            moonT.localScale = Vector3.one * 0.06f;
            moonMat.color = new Color(0.85f, 0.9f, 1f, Mathf.Clamp01((moon.y + 0.1f) * 5f) * night * (1f - storm * 0.8f));
            starMat.color = new Color(1f, 1f, 1f, night * (1f - storm));
        }
    }
}
