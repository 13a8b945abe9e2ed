/*
 * Runs visual effects for the void corruption look. CorruptVfxRunner runs actions scheduled on
 * Time.time. It moves pooled debris shards with gravity and a floor bounce, rebuilds one dynamic
 * mesh for every live fire puddle, and bends tether lines into arcs. Its Update always runs due
 * actions first, then shards, then fire. CorruptDecal fades a flat crack or rune decal through a
 * shared MaterialPropertyBlock, can track a transform on xz, and destroys itself when its life
 * ends. CorruptVfxPieces builds the flat quads and glow sprites; meshes, materials and the detail
 * Level come from CorruptVfx.
 */
using UnityEngine;
using UnityEngine.Rendering;
using System;
using System.Collections.Generic;

namespace SelvaNex
{
    // =====================================================================

    // Runner invisível: executa ações agendadas e anima o que não pode ser
    // transform estático (lascas voando, poças de fogo, correntes).
    public class CorruptVfxRunner : MonoBehaviour
    {
        /// <summary>
        /// Each entry pairs an absolute Time.time deadline with its action; the list is unsorted
        /// and is scanned in full every frame.
        /// </summary>
        readonly List<KeyValuePair<float, Action>> jobs = new List<KeyValuePair<float, Action>>();
        /// <summary>
        /// Staging list: due actions are pulled out of jobs before any runs, so an action that
        /// calls Add or ClearAll never disturbs the scan. Actions already collected this frame
        /// still run after a ClearAll.
        /// </summary>
        readonly List<Action> due = new List<Action>();
        readonly List<Shard> shards = new List<Shard>();
        readonly List<Puddle> puddles = new List<Puddle>();
        /// <summary>
        /// Puddle ids start at 1 and wrap back to 1 past 2^30.
        /// </summary>
        int nextFire = 1;
        // Buffers reutilizados: a poça refaz as malhas todo frame, e
        // alocar listas novas (mais os arrays dentro delas quando
        // crescem) seria pressão exatamente no lugar que se queria
        // barato. Clear() não devolve memória.
        readonly List<Vector3> fv = new List<Vector3>();
        /// <summary>
        /// Per-vertex colours, kept parallel to fv.
        /// </summary>
        readonly List<Color> fc = new List<Color>();
        /// <summary>
        /// UV0 holds each quad's corners from 0 to 1.
        /// </summary>
        readonly List<Vector2> fu = new List<Vector2>();
        /// <summary>
        /// UV1 carries the quad's seed in x, the same on all four corners.
        /// </summary>
        readonly List<Vector2> fu2 = new List<Vector2>();
        /// <summary>
        /// Index lists for submeshes 0, 1 and 2, in the same order as the materials set on the fire
        /// renderer.
        /// </summary>
        readonly List<int> tScorch = new List<int>(), tGlow = new List<int>(), tFlame = new List<int>();
        /// <summary>
        /// Tether pool; it only grows, and unused lines are disabled.
        /// </summary>
        readonly List<LineRenderer> tethers = new List<LineRenderer>();
        /// <summary>
        /// Twelve sample points shared by every tether, refilled per line before SetPositions.
        /// </summary>
        readonly Vector3[] tpts = new Vector3[12];

        void Update()
        {
            float dt = Time.deltaTime;
            if (jobs.Count > 0)
            {
                // Deadlines passed to Add must be on this same Time.time clock.
                float t = Time.time;
                due.Clear();
                // Walking backwards lets RemoveAt run without skipping the next entry.
                for (int i = jobs.Count - 1; i >= 0; i--)
                    if (t >= jobs[i].Key) { due.Add(jobs[i].Value); jobs.RemoveAt(i); }
                // due was filled in reverse, so reading it backwards restores insertion order:
                // with jobs [A,B,C] all due, due is [C,B,A] and the actions run A, B, C.
                for (int i = due.Count - 1; i >= 0; i--)
                {
                    // A throwing action is logged and the rest still run.
                    try { due[i](); } catch (Exception e) { Debug.LogException(e); }
                }
                // Clearing drops the references to delegates that have already run.
                due.Clear();
            }
            UpdateShards(dt);
            UpdateFire(dt);
        }

        // A lasca come do próprio pool se não couber mais — mesmo com a
        // tela cheia não gera pico de objeto.
        Shard GetShard()
        {
            // Reuses the first idle shard whose transform still exists.
            foreach (var sh in shards)
                if (!sh.on && sh.t != null) return sh;
            // Pool cap is 56 shards at Level 2 or higher, otherwise 18.
            int cap = CorruptVfx.Level >= 2 ? 56 : 18;
            if (shards.Count < cap)
            {
                var go = new GameObject("LascaDoVazio");
                go.transform.SetParent(transform, false);
                // Every shard shares one mesh and one material.
                go.AddComponent<MeshFilter>().sharedMesh = CorruptVfx.SpikeMesh;
                var mr = go.AddComponent<MeshRenderer>();
                mr.sharedMaterial = CorruptVfx.CrystalMat;
                mr.shadowCastingMode = ShadowCastingMode.Off;
                mr.receiveShadows = false;
                var sh = new Shard { t = go.transform };
                shards.Add(sh);
                return sh;
            }
            if (shards.Count == 0) return null;
            // Pool cheio e tudo ativo: rouba a próxima da fila (varrimento rodando).
            steal = (steal + 1) % shards.Count;
            return shards[steal].t != null ? shards[steal] : null;
        }
        /// <summary>
        /// Round-robin cursor for stealing busy shards.
        /// </summary>
        int steal;

        /// <summary>
        /// at is an absolute Time.time, not a delay.
        /// </summary>
        internal void Add(float at, Action a) { jobs.Add(new KeyValuePair<float, Action>(at, a)); }

        // Limpa TODO efeito pendente: ações agendadas, fogo, tethers,
        // e tira os fragmentos que já existem da tela.
        internal void ClearAll()
        {
            jobs.Clear();
            FireClear();
            // A null origin list disables every tether.
            Tethers(null, Vector3.zero, Color.white);
            // Only the objects are hidden. Each shard keeps on set, so UpdateShards keeps ageing
            // it until max, and GetShard does not treat it as free before then.
            foreach (var sh in shards)
                if (sh.t != null) sh.t.gameObject.SetActive(false);
        }

        // Espalha n lascas a partir de p. O pool reutiliza as instâncias e
        // tem teto pelo nível atual. A lasca é malha estática (1 mesh) cujo
        // transform escala + pulo + queda, sem sistema de partículas por
        // pedaço.
        internal void Debris(Vector3 p, int n, float speed, float size, float floorY, float spread)
        {
            for (int i = 0; i < n; i++)
            {
                Shard sh = GetShard();
                // Stops early when the pool has no usable shard.
                if (sh == null) return;
                Vector3 dir = UnityEngine.Random.onUnitSphere;
                // Before normalising, y lies between 0.35 and 1.15, so every shard launches
                // upward.
                dir.y = Mathf.Abs(dir.y) * 0.8f + 0.35f;
                // Start offset reaches up to the larger of size and spread.
                sh.pos  = p + UnityEngine.Random.insideUnitSphere * Mathf.Max(size, spread);
                sh.vel  = dir.normalized * speed * UnityEngine.Random.Range(0.45f, 1.1f);
                sh.axis = UnityEngine.Random.onUnitSphere;
                sh.rot  = UnityEngine.Random.rotation;
                // Spin is in degrees per second.
                sh.spin = UnityEngine.Random.Range(240f, 720f);
                sh.life = 0f;
                sh.max  = UnityEngine.Random.Range(1.1f, 1.9f);
                sh.size = size * UnityEngine.Random.Range(0.6f, 1.4f);
                sh.floor = floorY;
                sh.on   = true;
                // The pose is set now so the first visible frame is already correct, before
                // UpdateShards runs.
                sh.t.position = sh.pos;
                sh.t.rotation = sh.rot;
                sh.t.localScale = Vector3.one * sh.size;
                sh.t.gameObject.SetActive(true);
            }
        }

        // Avança todos os fragmentos de uma vez, sem componente por pedaço.
        void UpdateShards(float dt)
        {
            for (int i = 0; i < shards.Count; i++)
            {
                Shard sh = shards[i];
                if (!sh.on) continue;
                // A transform destroyed from outside retires the shard.
                if (sh.t == null) { sh.on = false; continue; }
                sh.life += dt;
                if (sh.life >= sh.max)
                {
                    sh.on = false;
                    sh.t.gameObject.SetActive(false);
                    continue;
                }
                // Gravity is 24 units per second squared.
                sh.vel.y -= 24f * dt;
                sh.pos   += sh.vel * dt;
                // The rest height is raised by a quarter of the shard's size.
                float floorY = sh.floor + sh.size * 0.25f;
                if (sh.pos.y < floorY)
                {
                    sh.pos.y  = floorY;
                    // Bounce keeps 30% of the fall speed, so vel.y of -10 becomes 3; horizontal
                    // speed keeps 55% and spin keeps 60%.
                    sh.vel.y  = Mathf.Abs(sh.vel.y) * 0.3f;
                    sh.vel.x *= 0.55f;
                    sh.vel.z *= 0.55f;
                    sh.spin  *= 0.6f;
                }
                // Spin adds spin·dt degrees around the shard's own random axis each frame.
                sh.rot = Quaternion.AngleAxis(sh.spin * dt, sh.axis) * sh.rot;
                float k = sh.life / sh.max;
                // Scale holds at 1 until 70% of life, then eases to 0. With max 1.5 at age 1.2, k
                // is 0.8, the ramp is 0.33, smoothstep gives 0.26, and s is about 0.74.
                float s = 1f - Mathf.SmoothStep(0f, 1f, Mathf.Clamp01((k - 0.7f) / 0.3f));
                sh.t.position = sh.pos;
                sh.t.rotation = sh.rot;
                sh.t.localScale = Vector3.one * sh.size * s;
            }
        }

        // ----- ZONA DE FOGO ---------------------------------------------
        //
        // Poças de fogo no chão: cada uma dura "life" segundos, entra e
        // sai em fade e é desenhada numa única malha dinâmica com três
        // submalhas: marca escura, brilho pulsante e chamas (dois quads
        // cruzados por chama). Suporta várias poças ao mesmo tempo.

        internal int FireAdd(Vector3 p, float r, float life)
        {
            int lvl = CorruptVfx.Level;
            // Bocadas da chama: mais no nível 2 e em poças grandes.
            int flames = lvl >= 2 ? 3 + (r > 2.5f ? 1 : 0) : (lvl == 1 ? 1 : 0);
            // Radius and life are both clamped to at least 0.5.
            var pz = new Puddle {
                id   = nextFire++,
                p    = p,
                r    = Mathf.Max(0.5f, r),
                life = Mathf.Max(0.5f, life),
                seed = UnityEngine.Random.value * 10f,
                fl   = new Vector4[flames],
            };
            if (nextFire > 1 << 30) nextFire = 1;
            for (int i = 0; i < flames; i++) {
                // Each flame packs its x and z offset (within 0.6 r), a height of 0.85 to 1.35 r,
                // and a yaw of 0 to 180 degrees into one Vector4.
                Vector2 o = UnityEngine.Random.insideUnitCircle * pz.r * 0.6f;
                pz.fl[i] = new Vector4(o.x, o.y, pz.r * UnityEngine.Random.Range(0.85f, 1.35f),
                          UnityEngine.Random.value * 180f);
            }
            puddles.Add(pz);
            // The id is the handle for FireRemove.
            return pz.id;
        }

        internal void FireRemove(int id)
        {
            // Removes the first match only; an unknown id does nothing.
            for (int i = 0; i < puddles.Count; i++)
                if (puddles[i].id == id) { puddles.RemoveAt(i); return; }
        }

        internal void FireClear()
        {
            puddles.Clear();
            // Hides the mesh at once; its data stays until the next rebuild.
            if (fireGo != null) fireGo.SetActive(false);
        }

        // Um quad (dois triângulos) na submalha dada.
        void Quad(List<int> tris, Vector3 a, Vector3 b, Vector3 c, Vector3 d,
                  Color col, float seed)
        {
            // Base index taken before appending; all four parallel lists grow by four, so the
            // indices line up.
            int v = fv.Count;
            fv.Add(a); fv.Add(b); fv.Add(c); fv.Add(d);
            fc.Add(col); fc.Add(col); fc.Add(col); fc.Add(col);
            fu.Add(new Vector2(0,0)); fu.Add(new Vector2(1,0));
            fu.Add(new Vector2(1,1)); fu.Add(new Vector2(0,1));
            var s = new Vector2(seed, 0f);
            fu2.Add(s); fu2.Add(s); fu2.Add(s); fu2.Add(s);
            // The winding makes ground quads with corners ordered -x-z, +x-z, +x+z, -x+z face +y.
            tris.Add(v); tris.Add(v+2); tris.Add(v+1);
            tris.Add(v); tris.Add(v+3); tris.Add(v+2);
        }

        void UpdateFire(float dt)
        {
            // Ages puddles back to front so expired ones can be removed while iterating.
            for (int i = puddles.Count - 1; i >= 0; i--)
            {
                puddles[i].t += dt;
                if (puddles[i].t >= puddles[i].life) puddles.RemoveAt(i);
            }
            // With no puddles the object is hidden and the mesh is not rebuilt.
            if (puddles.Count == 0)
            {
                if (fireGo != null && fireGo.activeSelf) fireGo.SetActive(false);
                return;
            }
            // Created on the first puddle, then reused and toggled after that.
            if (fireGo == null) {
                fireGo = new GameObject("FogoDoVazio");
                fireGo.transform.SetParent(transform, false);
                fireMesh = new Mesh { name = "FogoDoVazio" };
                // The mesh is rebuilt every frame while fire is shown.
                fireMesh.MarkDynamic();
                fireGo.AddComponent<MeshFilter>().sharedMesh = fireMesh;
                var mrf = fireGo.AddComponent<MeshRenderer>();
                // Material order matches submesh indices 0 scorch, 1 glow, 2 flames.
                mrf.sharedMaterials = new[] { CorruptVfx.SoftDarkMat, CorruptVfx.SoftAddMat, CorruptVfx.FlameMat };
                mrf.shadowCastingMode = ShadowCastingMode.Off;
                mrf.receiveShadows = false;
                mrf.lightProbeUsage = LightProbeUsage.Off;
                mrf.reflectionProbeUsage = ReflectionProbeUsage.Off;
            }
            if (!fireGo.activeSelf) fireGo.SetActive(true);

            // Clear keeps the capacity, so steady frames allocate nothing.
            fv.Clear(); fc.Clear(); fu.Clear(); fu2.Clear();
            tScorch.Clear(); tGlow.Clear(); tFlame.Clear();

            for (int pi = 0; pi < puddles.Count; pi++) {
            var pz = puddles[pi];
            float t = pz.t;
            // Fades in over 0.3 s and out over the last second. Short lives overlap: with life 0.5
            // at t 0.25, the fade in is 0.93 and the fade out is 0.16, so alpha is only about
            // 0.14.
            float alpha = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(t / 0.30f))
                        * (1f - Mathf.SmoothStep(0f, 1f, Mathf.Clamp01((t - (pz.life - 1.0f)) / 1.0f)));
            // The product of two sines stays in [-1,1], so pulse ranges from 0.64 to 1.
            float pulse = 0.82f + 0.18f * Mathf.Sin(t * 11f + pz.seed * 7f)
                                * Mathf.Sin(t * 5.3f + pz.seed);

            // -- marca da poça, brilho e chamas --
            {
                Vector3 c = pz.p;
                // Scorch has a half-width of 1.35 r at 0.04 up; glow below uses 1.2 r at 0.06 up,
                // so it stacks above the scorch.
                float rr = pz.r * 1.35f;
                float y = c.y + 0.04f;
                Quad(tScorch, new Vector3(c.x - rr, y, c.z - rr),
                              new Vector3(c.x + rr, y, c.z - rr),
                              new Vector3(c.x + rr, y, c.z + rr),
                              new Vector3(c.x - rr, y, c.z + rr),
                     new Color(0.05f, 0.0f, 0.08f, 0.62f * alpha), 0f);
                rr = pz.r * 1.20f; y = c.y + 0.06f;
                Quad(tGlow, new Vector3(c.x - rr, y, c.z - rr),
                            new Vector3(c.x + rr, y, c.z - rr),
                            new Vector3(c.x + rr, y, c.z + rr),
                            new Vector3(c.x - rr, y, c.z + rr),
                     new Color(FireGlow.r, FireGlow.g, FireGlow.b, 0.8f * alpha * pulse), 0f);
                for (int i = 0; i < pz.fl.Length; i++)
                {
                    var f = pz.fl[i];
                    var fp = new Vector3(c.x + f.x, c.y + 0.05f, c.z + f.y);
                    // Height sways between 70% and 100% of the stored height, out of phase per
                    // flame.
                    float rH = f.z * (0.85f + 0.15f * Mathf.Sin(t * 7f + pz.seed * (i + 1)));
                    float wid = rH * 0.28f;
                    float an = f.w * Mathf.Deg2Rad;
                    // dir and perp are perpendicular in xz, so the two vertical quads cross at a
                    // right angle.
                    Vector3 dir = new Vector3(Mathf.Cos(an), 0f, Mathf.Sin(an)) * wid;
                    Vector3 perp = new Vector3(-dir.z, 0f, dir.x);
                    Vector3 up = Vector3.up * rH;
                    Color wc = new Color(1f, 1f, 1f, alpha);
                    // The seed goes into UV1.x; the second quad is offset by 0.5.
                    float u = pz.seed + i * 1.37f;
                    Quad(tFlame, fp - dir, fp + dir, fp + dir + up, fp - dir + up, wc, u);
                    Quad(tFlame, fp - perp, fp + perp, fp + perp + up, fp - perp + up, wc, u + 0.5f);
                }
            }
            } // fim do loop por poça

            // Clearing first drops last frame's triangles, which may reference vertices this frame
            // no longer has.
            fireMesh.Clear();
            fireMesh.SetVertices(fv);
            fireMesh.SetColors(fc);
            fireMesh.SetUVs(0, fu);
            fireMesh.SetUVs(1, fu2);
            // The submesh count must be set before the triangles for each index are assigned.
            fireMesh.subMeshCount = 3;
            // Bounds are skipped per submesh and computed once below.
            fireMesh.SetTriangles(tScorch, 0, false);
            fireMesh.SetTriangles(tGlow,   1, false);
            fireMesh.SetTriangles(tFlame,  2, false);
            fireMesh.RecalculateBounds();
        }

        // ----- correntes ------------------------------------------------
        //
        // Uma corrente por âncora (até 8), de cada ponto de origem até o
        // alvo. As linhas são criadas sob demanda e as que sobram ficam
        // desligadas para reaproveitar; from == null desliga todas.
        internal void Tethers(List<Vector3> from, Vector3 to, Color c)
        {
            // At most 8 tethers, one per origin point.
            int want = from != null ? Mathf.Min(from.Count, 8) : 0;
            while (tethers.Count < want)
            {
                var lr = CorruptVfx.NewLine(transform, "CorrenteDoEscudo",
                    CorruptVfx.EnergyMat, 0.4f, true, false, tpts.Length);
                lr.textureMode = LineTextureMode.Tile;
                tethers.Add(lr);
            }
            float t = Time.time;
            for (int i = 0; i < tethers.Count; i++)
            {
                var lr = tethers[i];
                if (lr == null) continue;
                // Surplus lines are disabled rather than destroyed, for reuse.
                if (i >= want) { if (lr.enabled) lr.enabled = false; continue; }
                if (!lr.enabled) lr.enabled = true;

                // Arco de Bézier com ápice oscilando acima do meio, mais
                // uma ondulação lateral ao longo da corrente.
                Vector3 p0 = from[i];
                // The control point rises 2 ± 0.4 above the midpoint, so the curve's peak at u =
                // 0.5 sits about 1 unit above the straight line.
                Vector3 mid = (p0 + to) * 0.5f
                    + Vector3.up * (2f + 0.4f * Mathf.Sin(t * 2f + i));
                // This is a horizontal side axis for the wobble. When the ends coincide or lie on
                // one vertical line it becomes zero, and the wobble vanishes.
                Vector3 axis = Vector3.Cross(Vector3.up, (to - p0).normalized);
                for (int k = 0; k < tpts.Length; k++)
                {
                    // u runs from 0 to 1 in steps of 1/11.
                    float u = k / (float)(tpts.Length - 1);
                    var bez = (1f - u) * (1f - u) * p0 + 2f * (1f - u) * u * mid + u * u * to;
                    // The sin(uπ) envelope is zero at both ends, so the endpoints stay fixed; the
                    // sway peaks at 0.25 mid-chain.
                    float wob = Mathf.Sin(u * Mathf.PI) * 0.25f * Mathf.Sin(t * 9f + u * 12f + i * 2f);
                    tpts[k] = bez + axis * wob;
                }
                lr.SetPositions(tpts);
                // Width breathes between 0.3 and 0.5.
                lr.widthMultiplier = 0.4f + 0.1f * Mathf.Sin(t * 6f + i);
                lr.startColor = new Color(0.85f, 0.95f, 1f, 0.9f);
                // Only the rgb of c is used; the end alpha is fixed at 0.85.
                lr.endColor   = new Color(c.r, c.g, c.b, 0.85f);
            }
        }

        GameObject fireGo;
        Mesh fireMesh;
        /// <summary>
        /// Glow rgb; alpha is computed per puddle.
        /// </summary>
        static readonly Color FireGlow = new Color(1f, 0.38f, 0.66f);
        /// <summary>
        /// on marks a shard in flight; floor is the ground y it bounces on.
        /// </summary>
        class Shard { public Transform t; public Vector3 pos, vel, axis; public Quaternion rot;
                      public float spin, life, max, size, floor; public bool on; }
        /// <summary>
        /// t is the puddle's age; fl holds one packed Vector4 per flame.
        /// </summary>
        class Puddle { public int id; public Vector3 p; public float r, life, t, seed;
                       public Vector4[] fl; }
    }

    // =====================================================================
    //  Decal do Vazio no chão.
    //  Rachadura: camada escura por baixo + brilho por cima que pisca e
    //  apaga antes da marca escura. Runas: halo suave + runas girando que
    //  pulsam e respiram. Pode seguir um alvo no plano xz e some sozinho
    //  ao fim da vida (ou se o alvo sumir).
    // =====================================================================
    public class CorruptDecal : MonoBehaviour
    {
        /// <summary>
        /// Crack decals take themselves out of this list in OnDestroy.
        /// </summary>
        internal static readonly List<CorruptDecal> cracks = new List<CorruptDecal>();
        static readonly int ColorId = Shader.PropertyToID("_Color");
        /// <summary>
        /// One block is shared by every decal and created on the first Init; Set clears it before
        /// each use, so colours don't carry over between renderers.
        /// </summary>
        static MaterialPropertyBlock mpb;

        bool crack;
        float life, age, spin, radius;
        Color col;
        Transform follow;
        bool following;
        MeshRenderer main, under;

        /// <summary>
        /// If Update runs before Init, or lifeS is 0 or less, age reaches life on the first frame
        /// and the decal destroys itself.
        /// </summary>
        internal void Init(bool isCrack, float r, Color c, float lifeS, float spinDeg, Transform fol)
        {
            crack     = isCrack;
            radius    = r;
            col       = c;
            life      = lifeS;
            spin      = spinDeg;
            follow    = fol;
            // The flag separates having had a target that was later destroyed from never having
            // one.
            following = fol != null;
            if (mpb == null) mpb = new MaterialPropertyBlock();
            if (crack)
            {
                // Crack: a dark layer 1.08 r wide at ground level, with the glow 0.012 above it.
                var dark = CorruptVfxPieces.Flat(transform, "Escuro", CorruptVfx.CrackDarkMat, r * 1.08f, 0f);
                var glow = CorruptVfxPieces.Flat(transform, "Brilho", CorruptVfx.CrackGlowMat, r, 0.012f);
                under = dark;
                main  = glow;
            }
            else
            {
                // Runes: a soft halo 1.15 r wide, with the rune quad 0.01 above it.
                under = CorruptVfxPieces.Flat(transform, "Halo", CorruptVfx.SoftAddMat, r * 1.15f, 0f);
                main  = CorruptVfxPieces.Flat(transform, "Runas", CorruptVfx.RuneMat, r, 0.01f);
            }
            // Applying at age 0 gives zero alpha, so the first frame starts fully faded.
            Apply();
        }

        void Set(MeshRenderer r, Color c)
        {
            if (r == null) return;
            mpb.Clear();
            mpb.SetColor(ColorId, c);
            r.SetPropertyBlock(mpb);
        }

        void Apply()
        {
            if (crack)
            {
                float k       = Mathf.Clamp01(age / life);
                float fadeIn  = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(age / 0.12f));
                // The glow starts fading at 12% of life and is gone by 72%. The dark mark fades
                // from 70% to 100%. With life 2, the glow ends at 1.44 s and the mark fades from
                // 1.4 s to 2 s.
                float glowOut = 1f - Mathf.SmoothStep(0f, 1f, Mathf.Clamp01((k - 0.12f) / 0.6f));
                // Flicker depth shrinks along with the glow.
                float flicker = 1f + 0.25f * Mathf.Sin(age * 16f) * glowOut;
                Color hot = Color.Lerp(col, Color.white, 0.25f);
                Set(main, new Color(hot.r, hot.g, hot.b, Mathf.Clamp01(fadeIn * glowOut * 1.2f * flicker)));
                float darkOut = 1f - Mathf.SmoothStep(0f, 1f, Mathf.Clamp01((k - 0.7f) / 0.3f));
                Set(under, new Color(0.05f, 0f, 0.07f, 0.78f * fadeIn * darkOut));
                return;
            }
            // Vida >= 1e6 = runa sem fim: nunca apaga nem acelera o pulso.
            bool endless  = life >= 1e6f;
            float fadeInR = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(age / 0.18f));
            float fadeOut = endless ? 1f
                : 1f - Mathf.SmoothStep(0f, 1f, Mathf.Clamp01((age - (life - 0.25f)) / 0.25f));
            float prog    = endless ? 0f : Mathf.Clamp01(age / life);
            // Pulse speed climbs from 7 to 15 radians per second as prog goes from 0 to 1.
            float pulse   = 0.78f + 0.22f * Mathf.Sin(age * (7f + prog * 8f));
            // Brightness grows from 0.75 to 1.2 times over life before clamping.
            float a       = fadeInR * fadeOut * pulse * (0.75f + 0.45f * prog);
            Set(main,  new Color(col.r, col.g, col.b, Mathf.Clamp01(a)));
            Set(under, new Color(col.r, col.g, col.b, 0.22f * fadeInR * fadeOut));
            float breathe = 1f + 0.025f * Mathf.Sin(age * 5f);
            // This overwrites the scale set by Flat each frame, breathing the radius by ±2.5%;
            // cracks return earlier and never breathe.
            main.transform.localScale = new Vector3(radius * breathe, 1f, radius * breathe);
        }

        void Update()
        {
            float dt = Time.deltaTime;
            age += dt;
            // Life is checked before following, so an expired decal never moves.
            if (age >= life) { Destroy(gameObject); return; }
            if (following)
            {
                if (follow == null) { Destroy(gameObject); return; }
                Vector3 fp = follow.position;
                // Tracks the target on x and z only and keeps its own height.
                transform.position = new Vector3(fp.x, transform.position.y, fp.z);
            }
            if (spin != 0f && main != null)
                main.transform.Rotate(0f, spin * dt, 0f, Space.Self);
            Apply();
        }

        void OnDestroy()
        {
            if (crack) cracks.Remove(this);
        }
    }

    internal static class CorruptVfxPieces
    {
        /// <summary>
        /// Stretches the shared QuadMesh by radius in x and z; y lifts the layer so stacked layers
        /// sit in order.
        /// </summary>
        public static MeshRenderer Flat(Transform parent, string name,
                                        Material mat, float radius, float y)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.transform.localPosition = new Vector3(0f, y, 0f);
            go.transform.localScale    = new Vector3(radius, 1f, radius);
            go.AddComponent<MeshFilter>().sharedMesh = CorruptVfx.QuadMesh;
            var mr = go.AddComponent<MeshRenderer>();
            mr.sharedMaterial = mat;
            mr.shadowCastingMode = ShadowCastingMode.Off;
            mr.receiveShadows    = false;
            mr.lightProbeUsage   = LightProbeUsage.Off;
            mr.reflectionProbeUsage = ReflectionProbeUsage.Off;
            return mr;
        }

        /// <summary>
        /// A uniformly scaled soft sprite using the shared EpicGear.AddMat material.
        /// </summary>
        public static SpriteRenderer Glow(Transform parent, string name, Color c, float size)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            var sr = go.AddComponent<SpriteRenderer>();
            sr.sprite = CorruptVfx.SoftSprite;
            sr.sharedMaterial = EpicGear.AddMat;
            sr.color = c;
            sr.shadowCastingMode = ShadowCastingMode.Off;
            sr.receiveShadows = false;
            go.transform.localScale = Vector3.one * size;
            return sr;
        }
    }
}
