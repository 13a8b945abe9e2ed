using UnityEngine;
using System.Collections.Generic;
using System;

namespace SelvaNex
{
    // Sculpted look for creatures, carved from the existing parts' own colours.
    // Voxelises a part's cube blocks into a finer cloud coloured from the blocks and
    // replaces the blocks with it. Meshes are cached per key.
    public static class Sculpt
    {
        /// <summary>
        /// Shared by every sculpted part; built once on first use and never rebuilt.
        /// </summary>
        static Material mat;
        /// <summary>
        /// Keyed by part key plus tier suffix, so each tier keeps its own mesh; a destroyed mesh
        /// reads as null and is rebuilt.
        /// </summary>
        static readonly Dictionary<string, Mesh> cache = new Dictionary<string, Mesh>();

        /// <summary>
        /// CellScale widens the voxel cell for the default tier only; Boxy is that tier's
        /// squareness.
        /// </summary>
        public const float CellScale = 1.5f, Boxy = 3.2f;
        public static bool Detailed, Light;
        /// <summary>
        /// Falls back through two project shaders to Standard when one is missing or unsupported on
        /// this device.
        /// </summary>
        public static Material Mat()
        {
            if (mat != null) return mat;
            var sh = Resources.Load<Shader>("RennemexMonsterVoxelVC");
            if (sh == null || !sh.isSupported) sh = Resources.Load<Shader>("RennemexCharVoxelVC");
            if (sh == null || !sh.isSupported) sh = Shader.Find("Standard");
            mat = new Material(sh) { name = "MonstroEsculpido" };
            return mat;
        }

        public static GameObject Part(Transform parent, string key, float cell,
                                      Action<HiVoxel.VG> build, Color shard, float noise = 0.02f)
        {
            // Without the suffix a tier change would reuse the mesh built for another tier under
            // the same key.
            if (Detailed) key += "#d"; else if (Light) key += "#l"; // tier switch rebuilds
            if (!cache.TryGetValue(key, out var msh) || msh == null)
            {
                // Detailed and Light use the given cell; the default tier uses a 1.5x coarser cell
                // and caps noise at 0.02.
                var g = Detailed ? new HiVoxel.VG(cell, 0.10f) : Light ? new HiVoxel.VG(cell, 0.05f) : new HiVoxel.VG(cell * CellScale, Mathf.Min(noise, 0.02f));
                g.boxy = Detailed ? 2f : Light ? 2.4f : Boxy;
                build(g);
                msh = g.ToMesh(key);
                cache[key] = msh;
            }
            var go = new GameObject(key);
            go.transform.SetParent(parent, false);
            go.AddComponent<MeshFilter>().sharedMesh = msh;
            go.AddComponent<MeshRenderer>().sharedMaterial = Mat();
            // Stores the blended part colour so later code can read it off the sculpted object.
            go.AddComponent<SculptInfo>().color = shard;
            return go;
        }

        // ---------------------------------------------------------------- new look ---
        // Every part's plain cube blocks are voxelised into one sculpted mesh per part;
        // the blocks themselves are removed.
        public static void Sculptify(Transform root, string key, float cell,
                                     bool detailed = true, bool light = false,
                                     Func<string, Color, Vector3, Color?> paint = null)
        {
            if (root == null) return;
            var parts = new List<Transform>(); Collect(root, parts);
            var cube = VoxelFactory.CubeMesh;
            // Detailed and Light are global; they are set for this call only and restored in
            // finally even if a build throws.
            var wasDetailed = Detailed; var wasLight = Light;
            // Light wins over detailed when both are asked for.
            Detailed = detailed && !light; Light = light;
            try
            {
            foreach (var p in parts)
            {
                var blocks = new List<Transform>();
                for (int i = 0; i < p.childCount; i++)
                {
                    var ch = p.GetChild(i);
                    // Only leaf blocks are taken; a child with children of its own stays as it is.
                    if (ch.childCount > 0) continue;
                    var mf = ch.GetComponent<MeshFilter>(); var mr = ch.GetComponent<MeshRenderer>();
                    if (mf == null || mr == null || mf.sharedMesh != cube || mr.sharedMaterial == null
                        || !mr.sharedMaterial.HasProperty("_Color") || mr.sharedMaterial.shader == VoxelFactory.UnlitBase.shader) continue;
                    blocks.Add(ch);
                }
                if (blocks.Count == 0) continue;
                // Path from root keeps keys distinct for parts with the same name in different
                // branches.
                var k = key + "/" + Path(root, p);
                Color sum = Color.black;
                foreach (var b in blocks) sum += b.GetComponent<MeshRenderer>().sharedMaterial.color;
                // Mean of the block colours, e.g. red and blue blocks give (0.5, 0, 0.5).
                sum /= blocks.Count;
                Part(p, k, cell, g =>
                {
                    foreach (var b in blocks)
                    {
                        var c = b.GetComponent<MeshRenderer>().sharedMaterial.color;
                        var pos = b.localPosition; var rot = b.localRotation; var inv = Quaternion.Inverse(rot);
                        var half = b.localScale * 0.5f;
                        // AABB of the rotated box, plus a rounded-box distance test.
                        float rr = Mathf.Min(Mathf.Min(Mathf.Min(half.x, half.y), half.z) * (light ? 0.6f : 0.5f), cell * (light ? 3f : 2.2f));
                        // Half-size of the world-aligned box that holds the rotated block, so Fill
                        // only visits cells that can be inside.
                        Vector3 ext = new Vector3(
                            Mathf.Abs((rot * new Vector3(half.x, 0, 0)).x) + Mathf.Abs((rot * new Vector3(0, half.y, 0)).x) + Mathf.Abs((rot * new Vector3(0, 0, half.z)).x),
                            Mathf.Abs((rot * new Vector3(half.x, 0, 0)).y) + Mathf.Abs((rot * new Vector3(0, half.y, 0)).y) + Mathf.Abs((rot * new Vector3(0, 0, half.z)).y),
                            Mathf.Abs((rot * new Vector3(half.x, 0, 0)).z) + Mathf.Abs((rot * new Vector3(0, half.y, 0)).z) + Mathf.Abs((rot * new Vector3(0, 0, half.z)).z));
                        Color cc = c;
                        g.Fill(pos - ext, pos + ext, p2 =>
                        {
                            // Moves the sample into the block's own frame so the test works on an
                            // unrotated box.
                            Vector3 d = inv * (p2 - pos);
                            var over = new Vector3(Mathf.Max(0, Mathf.Abs(d.x) - (half.x - rr)),
                                                   Mathf.Max(0, Mathf.Abs(d.y) - (half.y - rr)),
                                                   Mathf.Max(0, Mathf.Abs(d.z) - (half.z - rr)));
                            // Outside the rounded box: null leaves this cell empty.
                            if (over.sqrMagnitude > rr * rr) return null;
                            // per-voxel colour from the caller when given, else the house grain
                            if (paint != null) { var pc = paint(k, cc, p2); if (pc.HasValue) return pc; }
                            return light ? Grain(cc, p2) : Paint(cc, p2);
                        });
                    }
                }, sum);
                // Hidden at once because Destroy only takes effect at frame end, so the old blocks
                // would show for a frame.
                foreach (var b in blocks) { b.gameObject.SetActive(false); UnityEngine.Object.Destroy(b.gameObject); }
            }
            }
            finally { Detailed = wasDetailed; Light = wasLight; }
        }
        public static Color Grain(Color c, Vector3 p)
        {
            float n1 = N(p, 7f), n2 = H(p, 0.035f);
            float m = 0.88f + n1 * 0.18f + (n2 - 0.5f) * 0.07f;
            Color o = new Color(c.r * m, c.g * m, c.b * m, 1f);
            return n1 < 0.22f ? Dk(o, 0.12f) : o;
        }
        static Color? Paint(Color c, Vector3 p)
        {
            Color.RGBToHSV(c, out float h, out float s, out float v);
            // Reds and magentas with enough saturation and value get fur; everything else gets
            // scales.
            bool shiny = (h < 0.14f || h > 0.9f) && s > 0.25f && v > 0.35f;
            return shiny ? Fur(c, p) : Scales(c, p, 0.22f);
        }

        static void Collect(Transform t, List<Transform> list)
        {
            // Sockets and elite rings are skipped with all of their children.
            if (t.name == "WeaponSocket" || t.name == "WeaponSocketL" || t.name == "Socket" || t.name == "EliteRing" || t.name == "EliteCrown") return;
            // Only transforms without their own mesh are parts; their mesh children are the
            // blocks.
            if (t.GetComponent<MeshFilter>() == null) list.Add(t);
            for (int i = 0; i < t.childCount; i++) Collect(t.GetChild(i), list);
        }
        static string Path(Transform root, Transform t)
        {
            string s = t.name;
            // Stops at root, or at the scene top if t is not under root.
            while (t != root && t.parent != null) { t = t.parent; s = t.name + "/" + s; }
            return s;
        }

        // ---------------------------------------------------------------- methods ---
        // Capsule chain along a backbone: t runs 0→1 over all segments.
        public static void Chain(this HiVoxel.VG g, Vector3[] pts, float[] rad, Func<Vector3, float, Color?> f)
        {
            // Needs at least as many radii as points; a single point gives no segment.
            int n = pts.Length - 1;
            for (int i = 0; i < n; i++)
            {
                int ii = i;
                // Copy of i so each lambda keeps its own segment; t becomes global, e.g. segment 1
                // of 4 at 0.5 gives 0.375.
                g.Capsule(pts[i], pts[i + 1], rad[i], rad[i + 1], (p, t) => f(p, (ii + t) / n));
            }
        }
        // A capsule tapering to a point: fins, crests, barbs.
        public static void Cone(this HiVoxel.VG g, Vector3 a, Vector3 b, float r, Func<Vector3, float, Color?> f)
        {
            // Tip radius is 0.45 of a cell, so the point stays one voxel thick.
            g.Capsule(a, b, r, g.c * 0.45f, f);
        }
        // Filled flat triangle: leaf/spear/arrow heads.
        public static void Tri(this HiVoxel.VG g, Vector3 a, Vector3 b, Vector3 c, Func<Vector3, Color?> f)
        {
            float spacing = g.c * 0.45f;
            float lim = Mathf.Max((b - a).magnitude, (c - a).magnitude);
            // At least 2 steps; spacing under half a cell so no cell inside the triangle is
            // missed.
            int steps = Mathf.Max(2, Mathf.CeilToInt(lim / spacing));
            for (int i = 0; i <= steps; i++)
            {
                // j stops at steps - i so u + v never exceeds 1 and points stay inside the
                // triangle.
                for (int j = 0; j <= steps - i; j++)
                {
                    float u = (float)i / steps, v = (float)j / steps;
                    var p = a + (b - a) * u + (c - a) * v;
                    var k = g.Key(p);
                    var col = f(p);
                    if (col.HasValue) g.v[k] = col.Value;
                }
            }
        }

        public static float N(Vector3 p, float s) { return Mathf.PerlinNoise(p.x * s + p.y * s * 0.37f + 11.3f, p.z * s - p.y * s * 0.61f + 4.7f); }
        public static float H(Vector3 p, float cell)
        {
            int x = Mathf.RoundToInt(p.x / cell), y = Mathf.RoundToInt(p.y / cell), z = Mathf.RoundToInt(p.z / cell);
            // Spatial hash of the rounded grid cell, so all points in one cell get the same value.
            int h = x * 73856093 ^ y * 19349663 ^ z * 83492791;
            h ^= (int)((uint)h >> 13); h *= 1540483477;
            h ^= (int)((uint)h >> 15);
            // Low 16 bits scaled into the range 0 to 1.
            return (h & 0xffff) / 65535f;
        }
        public static Color Dk(Color c, float k = 0.2f) { return Color.Lerp(c, Color.black, k); }
        public static Color Lt(Color c, float k) { return Color.Lerp(c, Color.white, k); }

        // Scales: rows with alternate rows offset half a cell, a dark line at the cell edges.
        public static Color Scales(Color c, Vector3 p, float size)
        {
            if (Detailed)
            {
                // Every other row is shifted by half a scale.
                float u = p.z / size + Mathf.Floor(p.y / size) % 2f * 0.5f;
                float v = p.y / size;
                float dx = Mathf.Repeat(u, 1f);
                float dy = Mathf.Repeat(v + p.x / size * 0.5f, 1f);   // gentle slant across facets
                float edge = Mathf.Min(Mathf.Min(dx, 1f - dx), Mathf.Min(dy, 1f - dy));
                Color h = c * (0.9f + 0.2f * N(p, 3f));
                return edge < 0.12f ? Dk(h, 0.22f) : h;          // shadow line under the lower scale edge
            }
            // Lighter tiers: flat shingles + a thin dark row line.
            bool row = Mathf.Repeat(p.z / (size * 2.2f) + Mathf.Floor(p.y / (size * 2.2f)) * 0.5f, 1f) < 0.08f;
            // Row lines take roughly 8% of each 2.2-size band.
            return row ? Dk(c, 0.08f) : Speckle(c, p);
        }
        // Sparse dark specks on an otherwise flat colour.
        /// <summary>Pintas escuras numa grade de 1/scale, escurecendo `amount`.</summary>
        public static Color Speckle(Color c, Vector3 p, float scale, float amount) => H(p, 1f / Mathf.Max(1f, scale)) < 0.03f ? Dk(c, amount) : c;
        public static Color Speckle(Color c, Vector3 p)
        {
            // About 3% of cells get a dark speck.
            bool t = H(p, 0.11f) < 0.03f;
            return t ? Dk(c, 0.10f) : c;
        }
        public static Color Fur(Color c, Vector3 p)
        {
            if (Detailed)
            {
                // per-strand brightness
                return c * (0.82f + Mathf.PerlinNoise(p.x * 9f + 3f, p.z * 2.5f + p.y * 6f) * 0.32f);
            }
            // faint shading plus sparse dark specks
            float e = Mathf.PerlinNoise(p.x * 3f + 3f, p.z * 1.2f + p.y * 2f);
            return Speckle(c * (0.95f + e * 0.08f), p);
        }

        // ---------------------------------------------------------- formas de voxel ---
        // Os inteiros dão a caixa em células (largura, altura, fundo); os fatores moldam a forma.

        /// <summary>Nuvem esculpida sem objeto: devolve só a malha.</summary>
        public static Mesh Volume(Action<HiVoxel.VG> build, float cell = 0.05f)
        {
            var g = Detailed ? new HiVoxel.VG(cell, 0.10f) : Light ? new HiVoxel.VG(cell, 0.05f) : new HiVoxel.VG(cell * CellScale, 0.02f);
            g.boxy = Detailed ? 2f : Light ? 2.4f : Boxy;
            build(g);
            return g.ToMesh("Volume");
        }

        /// <summary>Elipsoide de raios (nx·fx, ny·fy, nz·fz) células; a barriga (abaixo de um terço) em `under`
        /// quando ela tem alfa; sulcos de segmento de profundidade `groove`.</summary>
        public static void Orb(HiVoxel.VG g, Color c, Color under, int nx, int ny, int nz, float noise, float fx, float fy, float fz, float groove)
        {
            Vector3 r = new Vector3(nx * fx, ny * fy, nz * fz) * g.c;
            g.Ellipsoid(Vector3.zero, r, p => OrbCol(p, r, c, under, noise, groove, nz));
        }
        /// <summary>Meia elipsoide (cúpula) com a borda `lip` de altura abaixo do centro.</summary>
        public static void Dome(HiVoxel.VG g, Color c, int nx, int ny, int nz, float noise, float fx, float fy, float fz, float lip)
        {
            Vector3 r = new Vector3(nx * fx, ny * fy, nz * fz) * g.c;
            g.Ellipsoid(Vector3.zero, r, p => p.y < -r.y * lip * 0.25f ? (Color?)null : OrbCol(p, r, c, Color.clear, noise, 0f, nz));
        }
        static Color? OrbCol(Vector3 p, Vector3 r, Color c, Color under, float noise, float groove, int nz)
        {
            Color o = under.a > 0f && p.y < -r.y * 0.33f ? under : c;
            o = Color.Lerp(o, Grain(o, p), Mathf.Clamp01(noise * 40f));
            if (groove > 0f && Mathf.Repeat((p.z + r.z) / (2f * r.z) * Mathf.Max(2, nz / 3), 1f) < groove * 4f) o = Dk(o, 0.3f);
            return o;
        }
        /// <summary>Peça de garra ao longo de z: comprimento len·nz·2 células, raio r nas pontas que incha até ny/2
        /// células no meio (menos `taper` na ponta), arqueada por `bend` e `curl`.</summary>
        public static void Mold(HiVoxel.VG g, Color c, int nx, int ny, int nz, float bend, float len, float r, float curl, float taper)
        {
            float L = len * nz * g.c * 2f, bulge = Mathf.Max(r, ny * g.c * 0.5f), wide = nx / (float)Mathf.Max(1, ny);
            g.Limb(Vector3.zero, new Vector3(0f, 0f, L),
                t => Mathf.Lerp(r, bulge, Mathf.Sin(t * Mathf.PI)) * (1f - taper * t),
                t => new Vector3(0f, (bend * Mathf.Sin(t * Mathf.PI) + curl * t) * L, 0f),
                (p, t) => Grain(c, p), Mathf.Max(0.5f, wide));
        }
        /// <summary>Gomo torneado ao longo de y: comprimento L e raio r, afinando até endK na ponta,
        /// com um anel mais fino (ridge) a cada gomo.</summary>
        public static void Lathe(HiVoxel.VG g, Color c, float L, float r, int rings, int sides, int knots, float start, float endK, float ridge)
        {
            int n = Mathf.Max(1, knots / 3);
            g.Limb(new Vector3(0f, start * L, 0f), new Vector3(0f, L, 0f),
                t => r * Mathf.Lerp(1f, endK, t) * Mathf.Lerp(ridge, 1f, Mathf.Abs(Mathf.Sin(t * n * Mathf.PI))),
                t => Vector3.zero, (p, t) => Mathf.Repeat(t * rings, 1f) < 0.12f ? Dk(c, 0.2f) : Grain(c, p));
        }
    }
}
