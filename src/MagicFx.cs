/*
 * Gathers the shared helpers for the vector effects. Play maps a numeric kind to an effect
 * constructor, snapping ground kinds to the terrain and turning each effect toward a horizontal
 * direction. WarmUp spreads first-time asset creation over separate calls. Effects are quads whose
 * vertex colour carries tint and alpha, drawn with additive materials over alpha-mask textures.
 * Tex fills those masks from a distance function, and Ln and SegD are the pieces these functions
 * combine into soft lines.
 */
using System;
using Unity.Netcode;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Fábrica dos efeitos vetoriais. Tudo montado a partir de MESH + SHADER + shared material,
    /// sem nenhum GameObject extra de partícula.
    ///
    /// Escopo: toda Fx.* aparece UMA vez para cada jogador, por isso tudo aqui vive num
    /// GameObject não-Netcode feito com NetSync.Local().
    /// </summary>
    public static class MagicFx {
        /// <summary>
        /// Kind ids handled by Play; any other value draws nothing.
        /// </summary>
        public const int Circle = 0, GroundCircle = 1, Scythe = 2, IceBlock = 3, Reaper = 4;
        public const int HealWind = 5, HolyCircle = 6, HolyGround = 7, HealWindAim = 8;
        /// <summary>dragões de fogo espectral.</summary>
        public const int DragonSwoop = 9, DragonRise = 10, SpectralLance = 11;
        /// <summary>fogo de dragão em linha e em área.</summary>
        public const int DragonFireLine = 12, DragonFireArea = 13;
        /// <summary>círculo de invocação no chão, com acento escuro.</summary>
        public const int DemonCircle = 14;
        public const float TAU = Mathf.PI * 2f;

        public readonly static Color Purple   = new(.66f, .42f, 1f);
        public readonly static Color Arcane   = new(.45f, .74f, 1f);
        public readonly static Color FireRed  = new(1f, .38f, .14f);
        public readonly static Color HealSoft = new(.52f, 1f, .66f);
        public readonly static Color HolyGold = new(1f, .86f, .52f);

        // Shader aditivo carregado de Resources; sem suporte, cai para "Sprites/Default".
        private static Shader addSh;
        /// <summary>
        /// The shader is looked up once and cached, falling back to the built-in Sprites/Default
        /// when it is missing or unsupported. Each call returns a new material.
        /// </summary>
        internal static Material AddMat(Texture2D tex, int queue)
        {
            if (addSh == null)
            {
                addSh = Resources.Load<Shader>("DrazzygAdditive");
                if (addSh == null || !addSh.isSupported) addSh = Shader.Find("Sprites/Default");
            }
            return new Material(addSh) { mainTexture = tex, renderQueue = queue, hideFlags = HideFlags.HideAndDontSave };
        }

        /// <summary>
        /// Moves the colour 38% of the way to white.
        /// </summary>
        public static Color Accent(Color c)               => Color.Lerp(c, Color.white, .38f);
        /// <summary>
        /// Both flatten dir and fall back to world forward when it is near zero. Standing aims +Z
        /// along dir so the circle stands facing it; Lying aims +Z up so it lies flat, with dir as
        /// its in-plane up axis.
        /// </summary>
        public static Quaternion Standing(Vector3 dir) { dir.y=0; return Quaternion.LookRotation(dir.sqrMagnitude>1e-4f?dir.normalized:Vector3.forward); }
        public static Quaternion Lying(Vector3 dir)    { dir.y=0; return Quaternion.LookRotation(Vector3.up, dir.sqrMagnitude>1e-4f?dir.normalized:Vector3.forward); }
        /// <summary>
        /// Snaps only when the ground is within range: p.y 5 over ground at 1 with range 3 stays 5.
        /// With no ground query, p.y is returned.
        /// </summary>
        public static float Ground(Vector3 p, float range=3f) { if (GameBounds.GroundAt==null) return p.y; float g=GameBounds.GroundAt(p.x,p.z); return Mathf.Abs(g-p.y)<range?g:p.y; }

        public static void Play(int kind, Vector3 pos, Vector3 dir, float size, float dur, Color c)
        {
            // Batch mode runs without graphics, so nothing is built.
            if (Application.isBatchMode) return;
            dir.y = 0; dir = dir.sqrMagnitude>1e-4f ? dir.normalized : Vector3.forward;
            // Escopo LOCAL: o efeito é decorativo, por jogador basta; sem isto ele viraria
            // objeto de rede e apareceria em todos os clientes.
            using var lk = NetSync.Local();
            switch (kind)
            {
                // ancorado no OBJETO (pelo seu eixo +Z).
                case Circle: MagicCircle.Create(pos, Standing(dir), size, c, Accent(c), dur); break;
                // o círculo desce até o solo.
                case GroundCircle: { Vector3 gp = pos; gp.y = Ground(pos)+.06f; MagicCircle.Create(gp, Lying(dir), size, c, Accent(c), dur); } break;
                // Holy kinds use a pale gold accent instead of the lightened main colour.
                case HolyCircle: MagicCircle.Create(pos, Standing(dir), size, c, Color.Lerp(HolyGold, Color.white, .25f), dur); break;
                case HolyGround: { Vector3 gp = pos; gp.y = Ground(pos)+.06f; MagicCircle.Create(gp, Lying(dir), size, c, Color.Lerp(HolyGold, Color.white, .25f), dur); } break;

                case Scythe:   GiantScytheFx.Create(pos, dir, size, dur, c); break;
                case IceBlock: IceBlockFx.Create(pos, dir, size, dur, c); break;
                case Reaper:   ReaperFx.Create(pos, dir, size, dur, c); break;
                case HealWind:    HealWindFx.Create(pos, dir, size, dur, c); break;
                case HealWindAim: HealWindFx.Steer(pos, dir, size, dur); break;

                case DragonSwoop: SpectralDragonFx.Create(0, pos, dir, size, dur); break;
                case DragonRise:  SpectralDragonFx.Create(1, pos, dir, size, dur); break;
                case SpectralLance:    SpectralLanceFx.Create(pos, dir, size, dur); break;
                case DragonFireLine: DragonFire.Line(pos, dir, size, dur); break;
                case DragonFireArea: DragonFire.Area(pos, size, dur); break;
                // The accent is the main colour darkened 45%. Like the other ground kinds, it sits
                // .06 above the ground height.
                case DemonCircle: { Vector3 gp = pos; gp.y = Ground(pos)+.06f; MagicCircle.Create(gp, Lying(dir), size, c, Color.Lerp(c, Color.black, .45f), dur); } break;
            }
        }

        /// <summary>pré-aquece uma família de efeitos (um passo por frame — sem hitch)</summary>
        public static void WarmUp(int step)
        {
            if (Application.isBatchMode) return;
            // Steps above 3 do nothing.
            if (step == 0) MagicCircle.WarmUp();
            else if (step == 1) MagicMeshes.ScytheMesh();
            else if (step == 2) MagicMeshes.IceMesh();
            else if (step == 3) ReaperFx.WarmUp();
        }

        // ---------------- utilidades partilhadas pelos efeitos ----------------

        internal static float EaseOut(float k) { k=Mathf.Clamp01(k); return 1f-(1f-k)*(1f-k)*(1f-k); }
        /// <summary>
        /// Smoothstep: flat at 0 and 1, .5 at the midpoint.
        /// </summary>
        internal static float EaseInOut(float k) { k=Mathf.Clamp01(k); return k*k*(3f-2f*k); }

        /// <summary>
        /// Makes an n×n white texture whose alpha is f clamped to 0..1, so colour comes from the
        /// vertex tint. Pixel centres map to -1..1, so with n 512 pixel 0 sits at -0.998. r is the
        /// distance from the centre, reaching 1 at the edge midpoints.
        /// </summary>
        internal static Texture2D Tex(int n, Func<float/*nx*/, float/*ny*/, float/*r*/, float> f)
        {
            var t = new Texture2D(n, n, TextureFormat.RGBA32, true) { wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Trilinear, anisoLevel = 2, hideFlags = HideFlags.HideAndDontSave };
            var px = new Color32[n * n];
            float h = n * .5f;
            for (int y = 0; y < n; y++) for (int x = 0; x < n; x++)
            {
                float nx = (x + .5f) / h - 1f, ny = (y + .5f) / h - 1f, r = Mathf.Sqrt(nx * nx + ny * ny);
                float a = Mathf.Clamp01(f(nx, ny, r));
                px[y * n + x] = new Color32(255, 255, 255, (byte)(a * 255));
            }
            // Builds the mip chain used by trilinear filtering and keeps the pixels readable.
            t.SetPixels32(px); t.Apply(true, false);
            return t;
        }

        /// <summary>linha luminosa: perfil suave de meia-largura w em torno de d = 0</summary>
        internal static float Ln(float d, float w) { float u = Mathf.Abs(d) / w; return u >= 1f ? 0f : 1f - u * u * (3f - 2f * u); }
        /// <summary>
        /// The projection onto the segment is clamped to its ends. A near-zero-length segment is
        /// treated as the point a.
        /// </summary>
        internal static float SegD(float px, float py, float ax, float ay, float bx, float by)
        {
            float ex = bx - ax, ey = by - ay, wx = px - ax, wy = py - ay;
            float d = ex * ex + ey * ey, t = d > 1e-8f ? Mathf.Clamp01((wx * ex + wy * ey) / d) : 0f;
            float dx = wx - ex * t, dy = wy - ey * t;
            return Mathf.Sqrt(dx * dx + dy * dy);
        }

        /// <summary>
        /// The quad spans -1..1 and its UVs cover the whole texture.
        /// </summary>
        private readonly static Vector3[] QuadV = { new(-1,-1,0), new(1,-1,0), new(1,1,0), new(-1,1,0) };
        private readonly static Vector2[] QuadUv = { new(0,0), new(1,0), new(1,1), new(0,1) };
        /// <summary>
        /// Two triangles, 0-2-1 and 0-3-2.
        /// </summary>
        private readonly static int[] QuadT = { 0, 2, 1, 0, 3, 2 };

        /// <summary>
        /// Adds a child with its own mesh, handed back through mesh so the caller can recolour and
        /// later destroy it; shadows are off.
        /// </summary>
        internal static Transform Quad(Transform parent, string name, Material mat, out Mesh mesh)
        {
            var go = new GameObject(name); go.transform.SetParent(parent, false);
            mesh = new Mesh { name = name, vertices = QuadV, uv = QuadUv, triangles = QuadT };
            mesh.colors = cols4;
            mesh.bounds = new Bounds(Vector3.zero, new Vector3(2, 2, .2f)); // os efeitos se movem: bounds fixo fora da câmera seria culling errado
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            var mr = go.AddComponent<MeshRenderer>();
            mr.sharedMaterial = mat; mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off; mr.receiveShadows = false;
            return go.transform;
        }
        /// <summary>
        /// Scratch buffer reused by every SetCol call, giving all four vertices the same colour.
        /// </summary>
        private readonly static Color[] cols4 = new Color[4];
        /// <summary>
        /// A null mesh is ignored; the clamped alpha replaces c's own.
        /// </summary>
        internal static void SetCol(Mesh m, Color c, float a) { if (m == null) return; c.a = Mathf.Clamp01(a); cols4[0]=cols4[1]=cols4[2]=cols4[3]=c; m.colors = cols4; }

        private static Texture2D glowTex;
        /// <summary>
        /// Made on first use: a 64-pixel falloff (1-r)^2.2 that reaches zero at r 1.
        /// </summary>
        internal static Texture2D GlowTex => glowTex != null ? glowTex : glowTex = Tex(64, (dx, dy, r) => Mathf.Pow(Mathf.Clamp01(1f - r), 2.2f));
    }
}
