using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    // Raio/relâmpago: percurso em ZIGUEZAGUE (3–6 subdivisões) gerado no disparo e refeito uma
    // única vez a ~40% da vida, com dobras secundárias curtas brotando do tronco. Cada percurso
    // vira três faixas aditivas voltadas para a câmera (halo, cor, miolo branco) num único mesh.
    // `segments == 0` dá o raio reto. Renderiza em todo cliente (nada em batch mode).
    public class LightningBolt : MonoBehaviour
    {
        Vector3 from, to;
        Color col;
        float width, life, born, rejagAt;
        bool rejagged, straight;
        Mesh mesh;
        static Material glowMat;
        static Texture2D strip;

        static float lastCrater;
        /// <summary>Raios de cenário ativos (tempestade): enquanto for maior que zero, não se
        /// cavam crateras.</summary>
        public static int Scenery;

        public static void Spawn(Vector3 from, Vector3 to, Color c, float width, int segments, float life)
        {
            if (Application.isBatchMode) return;
            var go = new GameObject("Raio");
            var b = go.AddComponent<LightningBolt>();
            b.from = from; b.to = to; b.col = c; b.straight = segments == 0;
            // Marking it as already rejagged makes LateUpdate never rebuild a straight bolt.
            if (b.straight) b.rejagged = true;     // raio reto não é refeito
            b.width = Mathf.Clamp(width, 0.03f, 0.5f);
            b.life = Mathf.Max(0.2f, life);
            b.born = Time.time;
            // The single rebuild happens at 40% of life. Example: life 0.5 rebuilds 0.2s after
            // spawn.
            b.rejagAt = b.life * 0.4f;
            b.Jag();
            b.mesh = new Mesh { name = "Raio" };
            b.mesh.MarkDynamic();
            go.AddComponent<MeshFilter>().sharedMesh = b.mesh;
            var mr = go.AddComponent<MeshRenderer>();
            if (glowMat == null)
            {
                // Faixa de luz: alpha máximo no meio da largura, caindo a ZERO nas duas bordas.
                strip = new Texture2D(32, 4, TextureFormat.RGBA32, false);
                strip.wrapMode = TextureWrapMode.Clamp; strip.filterMode = FilterMode.Bilinear;
                strip.hideFlags = HideFlags.HideAndDontSave;
                for (int t = 0; t < 32; t++)
                {
                    // The centre of texel t maps to 0 at the middle of the width and nearly 1 at
                    // either edge. It drives the alpha falloff across the strip.
                    float across = Mathf.Abs(((t + 0.5f) / 32f) * 2f - 1f);     // 0 miolo .. 1 borda
                    float aLen = Mathf.Pow(1f - across, 1.6f);
                    for (int y = 0; y < 4; y++) strip.SetPixel(t, y, new Color(1f, 1f, 1f, aLen));
                }
                strip.Apply();
                var shader = Resources.Load<Shader>("RennemexAdditive");
                glowMat = new Material(shader != null ? shader : Shader.Find("Sprites/Default"))
                { mainTexture = strip, renderQueue = 3105 };   // acima das outras aditivas de efeito
            }
            mr.sharedMaterial = glowMat;
            mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            mr.receiveShadows = false;
            float dist = (to - from).magnitude;
            // The glow radius grows with bolt length but stays within 6..14.
            Fx.GlowAt(to, c, Mathf.Clamp(dist * 1.2f, 6f, 14f), 2.2f, 0.3f);

            // Raio quase vertical caindo de cima abre cratera no solo, no máximo uma a cada 0,4s
            // e nunca enquanto houver raios de cenário (`Scenery`).
            Vector3 d = to - from;
            // Only a steep downward bolt digs. The drop must exceed 2.5 and the horizontal spread
            // must stay under 0.7 times the drop, which is about 35 degrees from vertical.
            if (!b.straight && d.y < -2.5f
                && new Vector2(d.x, d.z).magnitude < -d.y * 0.7f && Scenery <= 0
                && Time.time - lastCrater > 0.4f)
            {
                // The timestamp is set before digging, so bolts spawned in the same frame are
                // limited to a single crater.
                lastCrater = Time.time;
                // The crater and debris are produced inside a NetSync.Local scope. They are
                // client-side effects of a visual bolt.
                using (NetSync.Scope _off = NetSync.Local())
                {
                    // The crater radius follows the bolt width: 0.1 gives 1.4 and 0.2 gives 2.8,
                    // within a limit of 1.4..3.2.
                    Fx.Crater(to, Mathf.Clamp(width * 14f, 1.4f, 3.2f), c, 3.2f);
                    Fx.Burst(to + Vector3.up * 0.1f, new Color(0.42f, 0.36f, 0.3f),
                        10, 6f, 0.1f, 0.6f, 18f, 0.6f);
                    Fx.Sparks(to + Vector3.up * 0.2f, Vector3.up,
                        Color.Lerp(c, Color.white, 0.6f), 10, 11f, 1.2f, 0.3f);
                }
            }
        }

        // --- percursos do raio, em espaço de mundo ---
        readonly List<Vector3[]> paths = new List<Vector3[]>();   // [0] = tronco; resto = dobras secundárias
        readonly List<float> widths = new List<float>();          // fator de largura por percurso
        readonly List<Vector3> v = new List<Vector3>();           // reuso em LateUpdate (sem GC por frame)
        readonly List<Color> cl = new List<Color>();
        readonly List<Vector2> uv = new List<Vector2>();
        readonly List<int> tri = new List<int>();

        // Direção perpendicular a `d`, girada num ângulo aleatório em torno dela.
        static Vector3 Perp(Vector3 d)
        {
            // The reference axis is picked at random; when d is almost parallel to it, the cross
            // product is near zero, so forward is tried next.
            Vector3 p = Vector3.Cross(d, Random.value < 0.5f ? Vector3.up : Vector3.right);
            // This fallback only runs when the first cross product degenerates; forward cannot be
            // parallel to d at the same time as up or right.
            if (p.sqrMagnitude < 0.0001f) p = Vector3.Cross(d, Vector3.forward);
            // Rotating around d by a random angle spreads the offsets evenly around the segment
            // instead of along a single plane.
            return Quaternion.AngleAxis(Random.Range(0f, 360f), d.normalized) * p.normalized;
        }

        // Ziguezague: a cada passo cada segmento ganha um ponto médio deslocado na perpendicular;
        // a amplitude cai 45% por passo.
        static Vector3[] Path(Vector3 a, Vector3 b, float rough)
        {
            float dist = (b - a).magnitude;
            // Subdivision passes grow with distance but stay within 3..6. Example: dist 10 gives
            // log2(22) ≈ 4.46, rounded to 4 passes, so 2 + 1 + 2 + 4 + 8 = 17 points; 3 passes
            // give 9 points and 6 give 65.
            int knees = Mathf.Clamp(Mathf.RoundToInt(Mathf.Log(Mathf.Max(2f, dist * 2.2f), 2f)), 3, 6);
            var pts = new List<Vector3> { a, b };
            float amp = dist * rough;
            for (int s = 0; s < knees; s++)
            {
                var next = new List<Vector3>(pts.Count * 2);
                for (int i = 0; i < pts.Count - 1; i++)
                {
                    Vector3 p = pts[i], q = pts[i + 1];
                    next.Add(p);
                    next.Add((p + q) * 0.5f + Perp(q - p) * Random.Range(-amp, amp));
                }
                next.Add(pts[pts.Count - 1]);
                pts = next;
                // Scaling by 0.55 cuts the amplitude 45% per pass, so later passes add only fine
                // detail and the early bends dominate the shape.
                amp *= 0.55f;
            }
            return pts.ToArray();
        }

        // Gera os percursos: o tronco e as dobras secundárias.
        void Jag()
        {
            paths.Clear();
            widths.Clear();
            if (straight)
            {   // raio reto: uma linha contínua, sem joelhos nem dobras
                var line = new Vector3[9];
                for (int i = 0; i < 9; i++) line[i] = Vector3.Lerp(from, to, i / 8f);
                paths.Add(line); widths.Add(1f); return;
            }
            var trunk = Path(from, to, 0.13f);
            paths.Add(trunk); widths.Add(1f);

            // dobras secundárias CURTAS brotando de pontos do tronco; raios mais longos têm mais.
            float dist = (to - from).magnitude;
            // Bolts shorter than 2.5 get no branches; up to 6 get 1..2 and longer ones 2..4, since
            // int Random.Range excludes its maximum.
            int segments = dist < 2.5f ? 0
                : dist < 6f ? Random.Range(1, 3)
                : Random.Range(2, 5);
            for (int s = 0; s < segments; s++)
            {
                // The index is clamped to 1..Length-2, so a branch never starts at either end of
                // the trunk and idx + 1 always exists.
                int idx = Mathf.Clamp(Mathf.RoundToInt(trunk.Length * Random.Range(0.15f, 0.7f)), 1, trunk.Length - 2);
                Vector3 root = trunk[idx];
                // The direction looks two points ahead, clamped to the last index, to get a
                // smoother heading than the next short segment would give.
                Vector3 dir = (trunk[Mathf.Min(trunk.Length - 1, idx + 2)] - root).normalized;
                // The branch is turned 25..55 degrees to either side around a random
                // perpendicular, so it leaves the trunk at an angle.
                dir = Quaternion.AngleAxis(Random.Range(25f, 55f) * (Random.value < 0.5f ? 1f : -1f), Perp(dir)) * dir;
                Vector3 end = root + dir * dist * Random.Range(0.18f, 0.38f);
                paths.Add(Path(root, end, 0.16f));
                widths.Add(Random.Range(0.4f, 0.6f));
            }
        }

        void LateUpdate()
        {
            float t = Time.time - born;
            // The object destroys itself once life has passed, and OnDestroy frees the per-bolt
            // mesh.
            if (t > life) { Destroy(gameObject); return; }
            if (!rejagged && t > rejagAt) { rejagged = true; Jag(); }

            Camera cam = CameraRig.I != null ? CameraRig.I.cam : Camera.main;
            // Without a camera, the strips face a point 10 units behind the start, so they still
            // have a valid side vector.
            Vector3 camPos = cam != null ? cam.transform.position : from + Vector3.back * 10f;

            float k = t / life;
            // reto: some suavemente; ziguezague: tremulação rápida enquanto se apaga.
            float fade = straight ? Mathf.Pow(1f - k, 1.2f)
                : Mathf.Pow(1f - k, 0.7f) * (0.7f + 0.3f * Mathf.Abs(Mathf.Sin(t * 70f)));
            // os vértices estão em espaço de mundo
            transform.position = Vector3.zero;
            // The vertices are built in world space, so the transform must stay at identity or the
            // bolt would be shifted twice.
            transform.rotation = Quaternion.identity;
            // v/cl/uv/tri são campos reusados; o mesh.Set* copia, então limpar na frame seguinte é seguro.
            v.Clear(); cl.Clear(); uv.Clear(); tri.Clear();
            var glow = new Color(col.r, col.g, col.b, (straight ? 0.3f : 0.55f) * fade);
            var core = new Color(1f, 1f, 1f, fade);
            var mixed = Color.Lerp(col, Color.white, 0.6f); mixed.a = (straight ? 0.55f : 0.9f) * fade;
            for (int i = 0; i < paths.Count; i++)
            {
                float w = width * widths[i];
                Strip(paths[i], camPos, w * (straight ? 4f : 7f), glow);   // halo largo
                Strip(paths[i], camPos, w * 2.4f, mixed);                  // halo de cor
                Strip(paths[i], camPos, w * 0.9f, core);                   // miolo branco
            }
            // Clear comes before setting new data, because the vertex count changes when the bolt
            // is rejagged.
            mesh.Clear();
            mesh.SetVertices(v); mesh.SetColors(cl); mesh.SetUVs(0, uv); mesh.SetTriangles(tri, 0);
            mesh.RecalculateBounds();
        }

        // Faixa de quads ao longo do percurso, voltada para `camPos` e afinando até a ponta.
        void Strip(Vector3[] pts, Vector3 camPos, float w, Color c)
        {
            int n = v.Count;
            for (int i = 0; i < pts.Length; i++)
            {
                // The last point has no next point, so it reuses the previous segment's direction.
                // Paths always have at least 2 points.
                Vector3 up = (i < pts.Length - 1 ? (pts[i + 1] - pts[i]) : (pts[i] - pts[i - 1]));   // ao longo do raio
                // Side is perpendicular to both the bolt and the view ray, so the strip faces the
                // camera. Looking straight along a segment gives a zero vector and a collapsed
                // quad.
                Vector3 side = Vector3.Cross(up, camPos - pts[i]).normalized;
                // Width tapers linearly down to 45% at the path's end. The Max(1, ...) guards
                // against division by zero on short paths.
                float taper = Mathf.Lerp(1f, 0.45f, i / (float)Mathf.Max(1, pts.Length - 1));        // afina até a ponta
                v.Add(pts[i] - side * (w * taper * 0.5f)); cl.Add(c); uv.Add(new Vector2(0f, 0f));
                v.Add(pts[i] + side * (w * taper * 0.5f)); cl.Add(c); uv.Add(new Vector2(1f, 0f));
                if (i > 0)
                {
                    // Each point adds two vertices, so the quad joins points i-1 and i at offset n
                    // within the shared vertex list.
                    int a = n + (i - 1) * 2, bp = n + i * 2;
                    tri.Add(a); tri.Add(bp); tri.Add(bp + 1);
                    tri.Add(a); tri.Add(bp + 1); tri.Add(a + 1);
                }
            }
        }

        void OnDestroy()
        {
            if (mesh != null) Destroy(mesh);
        }
    }

    // Onda de choque: anel aditivo no chão que se expande e some. O raio vem da escala da
    // transform; o mesh do anel é compartilhado e cada onda usa uma cópia própria para as cores
    // dos vértices. Renderiza em todo cliente.
    public class ShockRing : MonoBehaviour
    {
        float r0, r1, life, born;
        Color col;
        Mesh mesh;
        static Material mat;
        static Texture2D tex;
        MeshRenderer mr;
        MaterialPropertyBlock mpb;

        // Anel normalizado compartilhado por todas as ondas.
        static Mesh ringMesh;
        Mesh instMesh;

        public static void Spawn(Vector3 center, float r0, float r1, Color c, float life)
        {
            // Rings with a final radius under 0.5 are skipped, along with ones refused by
            // Fx.ExtraOk.
            if (Application.isBatchMode || r1 < 0.5f) return;
            if (!Fx.ExtraOk(center, 1, r1)) return;
            var go = new GameObject("Onda");
            // The ring is raised 0.12 above the centre so it does not z-fight with the ground.
            go.transform.position = center + Vector3.up * 0.12f;
            var b = go.AddComponent<ShockRing>();
            b.r0 = Mathf.Max(0.2f, r0); b.r1 = r1; b.col = c;
            b.life = Mathf.Max(0.2f, life); b.born = Time.time;
            if (mat == null)
            {
                tex = new Texture2D(64, 4, TextureFormat.RGBA32, false);
                tex.wrapMode = TextureWrapMode.Clamp; tex.filterMode = FilterMode.Bilinear;
                tex.hideFlags = HideFlags.HideAndDontSave;
                for (int t = 0; t < 64; t++)
                {
                    float across = (t + 0.5f) / 64f;                                  // 0 interno .. 1 externo
                    // Alpha rises toward the outer edge and then drops to zero in the outermost
                    // seventh, so the rim does not end in a hard edge.
                    float al = Mathf.Pow(across, 2.2f) * Mathf.Clamp01((1f - across) * 7f);   // mais forte perto da borda externa
                    for (int y = 0; y < 4; y++) tex.SetPixel(t, y, new Color(1f, 1f, 1f, al));
                }
                tex.Apply();
                var shader = Resources.Load<Shader>("RennemexAdditive");
                mat = new Material(shader != null ? shader : Shader.Find("Sprites/Default"))
                { mainTexture = tex, renderQueue = 3095 };
            }
            b.mesh = Ring();
            go.AddComponent<MeshFilter>().sharedMesh = b.mesh;
            b.mr = go.AddComponent<MeshRenderer>();
            b.mr.sharedMaterial = mat;
            b.mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            b.mr.receiveShadows = false;
            b.Apply(0f);
        }

        // Anel normalizado (r 0,55->1), criado uma vez.
        static Mesh Ring()
        {
            if (ringMesh != null) return ringMesh;
            const int S = 64;
            // There are S + 1 spokes because the last one repeats the first angle. That gives the
            // seam its own UVs and keeps indices within range.
            var ringV = new Vector3[(S + 1) * 2];
            var ringUV = new Vector2[ringV.Length];
            var tri = new int[S * 6];
            for (int i = 0; i <= S; i++)
            {
                float a = i / (float)S * Mathf.PI * 2f;
                var d = new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a));
                ringV[i * 2] = d * 0.55f; ringUV[i * 2] = new Vector2(0f, 0f);
                ringV[i * 2 + 1] = d; ringUV[i * 2 + 1] = new Vector2(1f, 0f);
                if (i < S)
                {
                    int v = i * 2;
                    tri[i * 6] = v; tri[i * 6 + 1] = v + 3; tri[i * 6 + 2] = v + 1;
                    tri[i * 6 + 3] = v; tri[i * 6 + 4] = v + 2; tri[i * 6 + 5] = v + 3;
                }
            }
            ringMesh = new Mesh { name = "Onda", vertices = ringV, uv = ringUV, triangles = tri };
            ringMesh.RecalculateBounds();
            return ringMesh;
        }

        // k (0..1): escala para o raio com crescimento que desacelera e queda quadrática do alpha.
        void Apply(float k)
        {
            // This is an ease-out. At k = 0.5 the ring has covered 75% of the way from r0 to r1.
            float eased = 1f - (1f - k) * (1f - k);
            float s = Mathf.Lerp(r0, r1, eased);
            transform.localScale = new Vector3(s, 1f, s);
            if (mpb == null) mpb = new MaterialPropertyBlock();
            // The fade is quadratic: at k = 0.5 alpha is 0.25.
            float fade = (1f - k) * (1f - k);
            // cor clareada em direção ao branco
            Color col2 = new Color(Mathf.Lerp(1f, col.r, 0.6f),
                Mathf.Lerp(1f, col.g, 0.6f), Mathf.Lerp(1f, col.b, 0.6f), fade);
            mpb.SetColor("_Color", col2);
            mr.SetPropertyBlock(mpb);
            // A queda vai também nas cores dos vértices, numa cópia do anel compartilhado para não
            // afetar as outras ondas.
            if (instMesh == null) { instMesh = Instantiate(mesh); GetComponent<MeshFilter>().sharedMesh = instMesh; }
            var cs = new Color[mesh.vertexCount];
            for (int i = 0; i < cs.Length; i++) cs[i] = col2;
            instMesh.colors = cs;
        }

        void Update()
        {
            float k = (Time.time - born) / life;
            if (k >= 1f) { Destroy(gameObject); return; }
            Apply(k);
        }

        void OnDestroy()
        {
            // Only the copy is destroyed; the shared ring stays for later waves.
            if (instMesh != null) Destroy(instMesh);   // mesh de instância; o ringMesh global fica
        }
    }

    // Coluna de luz: faixa VERTICAL sob o alvo que acende, cresce e some. Dois quads (halo e miolo)
    // voltados para a câmera no plano horizontal a cada frame. Renderiza em todo cliente.
    public class GlowColumn : MonoBehaviour
    {
        float height, width, life, born;
        Color col;
        Mesh mesh;
        static Material mat;
        static Texture2D tex;
        readonly Vector3[] v = new Vector3[8];
        readonly Color[] cl = new Color[8];

        public static void Spawn(Vector3 basePos, Color c, float height, float width, float life)
        {
            if (Application.isBatchMode) return;
            if (!Fx.ExtraOk(basePos, 1, width)) return;
            var go = new GameObject("Coluna");
            go.transform.position = basePos;
            var b = go.AddComponent<GlowColumn>();
            b.height = height; b.width = width; b.life = Mathf.Max(0.15f, life); b.born = Time.time; b.col = c;
            if (mat == null)
            {
                // u atravessa a largura (0..1), v do solo (0) ao topo (1): miolo claro, borda e topo escurecem.
                tex = new Texture2D(32, 32, TextureFormat.RGBA32, false);
                tex.wrapMode = TextureWrapMode.Clamp; tex.filterMode = FilterMode.Bilinear;
                tex.hideFlags = HideFlags.HideAndDontSave;
                for (int y = 0; y < 32; y++)
                    for (int x = 0; x < 32; x++)
                    {
                        // x spans 0..32, so dividing by 16 and subtracting 1 maps it to -1..1,
                        // giving 0 at the centre and 1 at the edges.
                        float across = Mathf.Abs((x + 0.5f) / 16f - 1f);
                        float up = (y + 0.5f) / 32f;
                        // The last factor fades in the lowest texels: at up = 0.016 it gives 0.43,
                        // and it reaches 1 at up ≥ 0.0875.
                        float aLen = Mathf.Pow(1f - across, 1.8f) * Mathf.Pow(1f - up, 0.9f) * Mathf.Clamp01(up * 8f + 0.3f);
                        tex.SetPixel(x, y, new Color(1f, 1f, 1f, aLen));
                    }
                tex.Apply();
                var shader = Resources.Load<Shader>("RennemexAdditive");
                // 3104: um degrau abaixo do raio (3105).
                mat = new Material(shader != null ? shader : Shader.Find("Sprites/Default"))
                { mainTexture = tex, renderQueue = 3104 };
            }
            b.mesh = new Mesh { name = "Coluna" };
            b.mesh.MarkDynamic();
            // Vértices 0-3: quad do halo; 4-7: quad do miolo.
            b.mesh.vertices = b.v;
            b.mesh.uv = new Vector2[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1), new Vector2(0, 1), new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1), new Vector2(0, 1) };
            b.mesh.triangles = new[] { 0, 2, 1, 0, 3, 2, 4, 6, 5, 4, 7, 6 };
            go.AddComponent<MeshFilter>().sharedMesh = b.mesh;
            var mr = go.AddComponent<MeshRenderer>();
            mr.sharedMaterial = mat;
            mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            mr.receiveShadows = false;
            // Calling LateUpdate right away fills the vertices, which are all zero until then, so
            // the first frame is not empty.
            b.LateUpdate();
        }

        void LateUpdate()
        {
            float k = (Time.time - born) / life;
            if (k >= 1f) { Destroy(gameObject); return; }
            Camera cam = CameraRig.I != null ? CameraRig.I.cam : Camera.main;
            Vector3 view = cam != null ? cam.transform.position - transform.position : Vector3.back;
            view.y = 0f;
            // Only the horizontal view direction is used, so the column stays vertical. A camera
            // directly above falls back to Vector3.back.
            Vector3 side = Vector3.Cross(Vector3.up, view.sqrMagnitude > 0.001f ? view.normalized : Vector3.back);
            float grow = Mathf.Clamp01(k / 0.15f);                            // acende rápido
            // Full strength lasts until k = 0.45, then drops linearly to zero at k = 1.
            float fade = 1f - Mathf.Clamp01((k - 0.45f) / 0.55f);             // some na segunda metade
            float w = width * Mathf.Lerp(0.3f, 1f, grow) * Mathf.Lerp(0.4f, 1f, fade);
            float h = height * Mathf.Lerp(0.6f, 1f, grow);
            transform.rotation = Quaternion.identity;
            v[0] = -side * w; v[1] = side * w; v[2] = side * w + Vector3.up * h; v[3] = -side * w + Vector3.up * h;
            float cw = w * 0.32f;
            // The core is 32% of the halo's width and 92% of its height, so the halo frames it on
            // the sides and the top.
            v[4] = -side * cw; v[5] = side * cw; v[6] = side * cw + Vector3.up * (h * 0.92f); v[7] = -side * cw + Vector3.up * (h * 0.92f);
            var halo = new Color(col.r, col.g, col.b, 0.45f * fade);
            var core = new Color(1f, 1f, 1f, 0.6f * fade);
            for (int i = 0; i < 4; i++) { cl[i] = halo; cl[i + 4] = core; }
            mesh.vertices = v; mesh.colors = cl; mesh.RecalculateBounds();
        }

        void OnDestroy()
        {
            if (mesh != null) Destroy(mesh);
        }
    }
}
