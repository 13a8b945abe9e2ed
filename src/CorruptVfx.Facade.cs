/*
 * Static hub for the Void corruption effects. It builds shaders, materials, procedural textures
 * and meshes lazily on first access, caches them in static fields, and spawns loose effect objects
 * as components under Root or a given parent. Work that needs a per-frame tick, such as delayed
 * actions, debris, fire and tethers, is forwarded to a single CorruptVfxRunner that the Runner
 * property creates on demand and keeps across scene loads. Cracks are tracked in the shared
 * CorruptDecal.cracks list, which lets Crack cap them and ClearAll destroy them. Warm pays the
 * creation cost up front, and some effects scale their density with Level.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace SelvaNex
{
    // =====================================================================
    //  CORRUPTVFX — a fachada dos efeitos do Vazio: paleta, materiais,
    //  malhas e texturas procedurais compartilhadas, e as chamadas que
    //  criam fendas, rachaduras, runas, cargas, lascas, fogo e correntes.
    //  O que precisa de Update vive no CorruptVfxRunner (um só, criado sob
    //  demanda); o resto são componentes soltos sob Root.
    // =====================================================================
    public static class CorruptVfx
    {
        // ---------- paleta ----------
        public static readonly Color Purple = new Color(0.62f, 0.3f, 1f);
        /// <summary>
        /// Bright core tint: Implode uses it as the start colour of its sparks and as the burst's
        /// second colour.
        /// </summary>
        public static readonly Color Hot = new Color(1f, 0.78f, 1f);
        public static readonly Color Ice = new Color(0.6f, 0.9f, 1f);
        public static readonly Color EyeCol = new Color(1f, 0.35f, 0.9f);

        /// <summary>Pai dos efeitos soltos (some junto com a cena dona); null = raiz da cena.</summary>
        public static Transform Root;
        /// <summary>Time.time do começo da intro do chefe (CorruptBossLook segura o chefe ajoelhado até 1,3 s depois).</summary>
        public static float IntroAt = -99f;
        /// <summary>Nível de detalhe dos efeitos: 0 desligado, 1 baixo, 2 alto (preferência de partículas).</summary>
        public static int Level => GfxPrefs.Particles;

        // ---------- runner ----------
        static CorruptVfxRunner runner;
        /// <summary>
        /// Creates the runner on first use. If its object has been destroyed, Unity's null
        /// comparison is true and a fresh runner is built.
        /// </summary>
        static CorruptVfxRunner Runner
        {
            get
            {
                if (runner == null)
                {
                    var go = new GameObject("CorruptVfx");
                    // Without this, a scene change would destroy the runner and its pending
                    // actions, leaving the static field pointing at a dead object.
                    UnityEngine.Object.DontDestroyOnLoad(go);
                    runner = go.AddComponent<CorruptVfxRunner>();
                }
                return runner;
            }
        }

        /// <summary>Roda a ação depois de seconds (no Update do runner).</summary>
        public static void After(float seconds, Action a) { if (a != null) Runner.Add(Time.time + seconds, a); }

        /// <summary>
        /// At Level 0 (effects off) nothing is spawned and the runner is not even created.
        /// </summary>
        public static void Debris(Vector3 p, int n, float speed, float size, float floorY, float spread = 0f)
        { if (Level > 0) Runner.Debris(p, n, speed, size, floorY, spread); }

        /// <summary>
        /// Goes through the Runner getter, so adding fire creates the runner if needed; the
        /// returned id is what FireRemove expects.
        /// </summary>
        public static int FireAdd(Vector3 p, float r, float life) => Runner.FireAdd(p, r, life);
        /// <summary>
        /// Removal and clearing read the field directly, so they never create a runner just to find
        /// it empty.
        /// </summary>
        public static void FireRemove(int id) { if (runner != null) runner.FireRemove(id); }
        public static void FireClear() { if (runner != null) runner.FireClear(); }
        public static void Tethers(List<Vector3> from, Vector3 to, Color c)
        {
            // Returns early only when there is nothing to draw and no runner exists; a null list
            // is still passed on to an existing runner.
            if (from == null && runner == null) return;
            Runner.Tethers(from, to, c);
        }

        /// <summary>Some com tudo: ações pendentes, fogo, correntes, lascas e rachaduras.</summary>
        public static void ClearAll()
        {
            // Cracks live as loose components rather than inside the runner, so they are destroyed
            // here. The loop walks backwards and skips entries already destroyed.
            if (runner != null) runner.ClearAll();
            for (int i = CorruptDecal.cracks.Count - 1; i >= 0; i--)
                if (CorruptDecal.cracks[i] != null) UnityEngine.Object.Destroy(CorruptDecal.cracks[i].gameObject);
            CorruptDecal.cracks.Clear();
        }

        /// <summary>Cria de antemão materiais, malhas e o runner (evita travadas na primeira luta).</summary>
        public static void Warm()
        {
            // Discarding each getter's result forces its lazy build: the runner, the materials
            // along with their textures, the meshes and the sprite. BodyShader is not touched.
            _ = Runner;
            _ = RiftMat; _ = LineMat; _ = LineDarkMat; _ = EnergyMat; _ = CrystalMat; _ = GhostMat; _ = FlameMat;
            _ = SoftDarkMat; _ = SoftAddMat; _ = CrackDarkMat; _ = CrackGlowMat; _ = RuneMat;
            _ = QuadMesh; _ = SpikeMesh; _ = SoftSprite;
            // Builds every rift shape variant, so the random pick in Rift never triggers a mesh
            // build in the middle of combat.
            for (int i = 0; i < RiftVariants; i++) RiftMesh(i, out _);
        }

        // ---------- efeitos soltos ----------
        static GameObject Spawn(string name, Vector3 p, Transform parent = null)
        {
            var go = new GameObject(name);
            // An explicit parent wins over Root; with neither, the object stays at the scene root.
            Transform par = parent != null ? parent : Root;
            if (par != null) go.transform.SetParent(par, false);
            // Set after SetParent, in world space, so p is the world position whatever the parent
            // is.
            go.transform.position = p;
            return go;
        }

        /// <summary>Rachadura no chão que brilha e depois vira só a marca escura.</summary>
        public static CorruptDecal Crack(Vector3 p, float r, Color c, float life)
        {
            // teto de rachaduras vivas: a mais velha sai primeiro
            while (CorruptDecal.cracks.Count >= (Level >= 2 ? 24 : 10))
            {
                // The cap is 24 at high detail and 10 otherwise. For example, at Level 1 with 10
                // live cracks, index 0 (the oldest) is removed and destroyed before the new one is
                // added.
                var old = CorruptDecal.cracks[0];
                CorruptDecal.cracks.RemoveAt(0);
                // An entry may already have been destroyed by its own lifetime; the null check
                // avoids touching it.
                if (old != null) UnityEngine.Object.Destroy(old.gameObject);
            }
            // Raised 0.03 above the point so it sits just over the ground, and given a random yaw
            // so repeated cracks don't look alike.
            var go = Spawn("Rachadura", p + Vector3.up * 0.03f);
            go.transform.rotation = Quaternion.Euler(0f, UnityEngine.Random.value * 360f, 0f);
            var d = go.AddComponent<CorruptDecal>();
            // Life is floored at 0.1 s. Compared with Rune, this passes true as the first flag,
            // zero spin and no follow target.
            d.Init(true, r, c, Mathf.Max(0.1f, life), 0f, null);
            // Appended at the end so index 0 stays the oldest, which the cap loop relies on.
            CorruptDecal.cracks.Add(d);
            return d;
        }

        /// <summary>Roda rúnica no chão girando spin graus/s; life ≥ 1e6 não acaba. Pode seguir um alvo no plano.</summary>
        public static CorruptDecal Rune(Vector3 p, float r, Color c, float life, float spin, Transform parent = null, Transform follow = null)
        {
            // Raised to 0.05, above the 0.03 of cracks, so a rune over a crack sits higher.
            var go = Spawn("Runa", p + Vector3.up * 0.05f, parent);
            var d = go.AddComponent<CorruptDecal>();
            // CrystalDecor passes float.MaxValue as life, so that rune never expires on its own.
            d.Init(false, r, c, Mathf.Max(0.1f, life), spin, follow);
            return d;
        }

        /// <summary>Fenda de pé, virada para a câmera: abre de baixo pra cima, segura e fecha.</summary>
        public static VoidRiftFx Rift(Vector3 p, float height, float width, float open, float hold, float close, Color c, bool burst = false)
        {
            var go = Spawn("Fenda", p);
            var fx = go.AddComponent<VoidRiftFx>();
            // Random.Range with int bounds excludes the upper one, so the variant index is 0 to 3.
            fx.Init(height, width, open, hold, close, c, burst, UnityEngine.Random.Range(0, RiftVariants));
            return fx;
        }

        /// <summary>Brilho de carga seguindo um osso (mão, cabeça) por seconds.</summary>
        public static ChargeGlowFx Charge(Transform follow, Color c, float seconds, float size)
        {
            // Returns null for a missing bone, so callers must check the result.
            if (follow == null) return null;
            var go = Spawn("Carga", follow.position);
            var fx = go.AddComponent<ChargeGlowFx>();
            // Duration is floored at 0.05 s, so a zero or negative time still gives a brief glow.
            fx.Init(follow, c, Mathf.Max(0.05f, seconds), size);
            return fx;
        }

        /// <summary>Cópia fantasma do corpo na pose atual, que sobe e some.</summary>
        public static GhostFx Ghost(CharacterModel m, Color c)
        {
            // Needs a model with a root transform; the ghost starts at that root's position.
            if (m == null || m.root == null) return null;
            var go = Spawn("Fantasma", m.root.position);
            var fx = go.AddComponent<GhostFx>();
            fx.Init(m, c, 1.2f);
            return fx;
        }

        /// <summary>Implosão: centelhas correm para o centro e estouram, deixando uma rachadura no chão.</summary>
        public static void Implode(Vector3 p, float r, Color c, float floorY)
        {
            // 28 sparks at high detail, 12 otherwise.
            int n = Level >= 2 ? 28 : 12;
            for (int i = 0; i < n; i++)
            {
                Vector3 o = p + UnityEngine.Random.onUnitSphere * r;
                // Velocity (p - o)/0.4 makes each spark cover the distance to the centre in
                // exactly 0.4 s, the same delay the burst waits. The fourth argument is r*0.03
                // clamped to 0.06–0.18; for example, r = 4 gives 0.12.
                Fx.Mote(o, (p - o) / 0.4f, Hot, c, Mathf.Clamp(r * 0.03f, 0.06f, 0.18f), 0.4f, 0f);
            }
            // Fires when the sparks converge. The crack is dropped to floorY, sized at 80% of r,
            // and lasts 3 s.
            After(0.4f, () =>
            {
                Fx.Burst(p, c, 20, 8f, 0.12f, 0.6f, 6f, 0.8f, Hot);
                Crack(new Vector3(p.x, floorY, p.z), r * 0.8f, c, 3f);
            });
        }

        /// <summary>Decoração do cristal de escudo: raio de luz, roda rúnica sob o dono e o vigia que estoura quando ele morre.</summary>
        public static void CrystalDecor(Fighter f, Color c)
        {
            if (f == null) return;
            // Everything hangs under one child of the fighter. CorruptCrystalWatch receives the
            // fighter, the beam renderer and the rune.
            var decor = new GameObject("DecorDoCristal");
            decor.transform.SetParent(f.transform, false);
            var beam = new GameObject("Raio");
            beam.transform.SetParent(decor.transform, false);
            beam.transform.localPosition = new Vector3(0f, 4f, 0f);
            beam.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);   // o quad deitado fica de pé
            // The 90° turn about x stands the -1..1 quad upright. Scale (0.6, 1, 4) makes it 1.2
            // wide and 8 tall, and local y 4 puts its bottom at the fighter's origin.
            beam.transform.localScale = new Vector3(0.6f, 1f, 4f);
            beam.AddComponent<MeshFilter>().sharedMesh = QuadMesh;
            var br = beam.AddComponent<MeshRenderer>();
            br.sharedMaterial = SoftAddMat;
            br.shadowCastingMode = ShadowCastingMode.Off;
            br.receiveShadows = false;
            // No parent, so the rune is not a child of the fighter, but it follows the fighter in
            // the plane: radius 2.2, spinning 20°/s.
            var rune = Rune(f.transform.position, 2.2f, c, float.MaxValue, 20f, null, f.transform);
            decor.AddComponent<CorruptCrystalWatch>().Init(f, br, rune, c);
        }

        /// <summary>Põe o visual de Chefe Corrupto no lutador (uma vez).</summary>
        public static CorruptBossLook AttachBossLook(Fighter f, bool owner)
        {
            if (f == null || f.model == null) return null;
            // An existing look is returned as-is, so repeated calls never stack a second component
            // or re-run Init.
            var look = f.GetComponent<CorruptBossLook>();
            if (look != null) return look;
            look = f.gameObject.AddComponent<CorruptBossLook>();
            look.Init(f, owner);
            return look;
        }

        /// <summary>Morte do chefe: o corpo treme, racha, implode e explode (CorruptBossDeathFx no modelo).</summary>
        public static void BossDeath(Fighter f, CharacterModel m, float localH, float crack)
        {
            if (f == null || m == null || m.root == null) return;
            // A root that already carries the death effect makes later calls do nothing.
            if (m.root.GetComponent<CorruptBossDeathFx>() != null) return;
            m.root.gameObject.AddComponent<CorruptBossDeathFx>().Init(localH, f.transform.position, crack);
        }

        /// <summary>Tremor de câmera que cai com a distância da câmera até p (zero a partir de radius).</summary>
        public static void ShakeAt(Vector3 p, float amount, float time, float radius)
        {
            var cam = Camera.main;
            float k = 1f;
            // k falls linearly from 1 at p to 0 at radius. For example, radius 20 with the camera
            // 15 away gives k = 0.25, so amount 0.8 shakes at 0.2. With no camera, or radius ≤ 0,
            // full strength is used.
            if (cam != null && radius > 0f) k = 1f - Mathf.Clamp01((cam.transform.position - p).magnitude / radius);
            // Below k = 0.01 no shake is issued at all.
            if (k > 0.01f) Fx.Shake(amount * k, time);
        }

        /// <summary>
        /// Null outside world mode; the area tests below then report the player as outside.
        /// </summary>
        static Fighter LocalPlayer => WorldMode.I != null ? WorldMode.I.player : null;

        /// <summary>O jogador local está vivo a até r de p (no plano)?</summary>
        public static bool LocalInCircle(Vector3 p, float r)
        {
            var pl = LocalPlayer;
            if (pl == null || !pl.IsAlive) return false;
            // Height is dropped, so a player above or below the point still counts when inside the
            // circle on the ground plane.
            Vector3 d = pl.transform.position - p; d.y = 0f;
            return d.sqrMagnitude <= r * r;
        }

        /// <summary>O jogador local está no leque de arcDeg graus à frente de o, até reach?</summary>
        public static bool LocalInArc(Vector3 o, Vector3 dir, float reach, float arcDeg)
        {
            var pl = LocalPlayer;
            if (pl == null || !pl.IsAlive) return false;
            Vector3 d = pl.transform.position - o; d.y = 0f;
            if (d.sqrMagnitude > reach * reach) return false;
            Vector3 f = new Vector3(dir.x, 0f, dir.z);
            // A player within 0.1 of the origin, or a flat direction with no length, counts as
            // inside, since no angle can be measured.
            if (d.sqrMagnitude < 0.01f || f.sqrMagnitude < 1e-4f) return true;
            // Half the arc on each side: arcDeg 90 accepts up to 45° off dir.
            return Vector3.Angle(f, d) <= arcDeg * 0.5f;
        }

        /// <summary>Linha pronta para efeitos (sem sombra, pontas arredondadas).</summary>
        public static LineRenderer NewLine(Transform parent, string name, Material m, float width, bool worldSpace, bool loop, int count)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            var lr = go.AddComponent<LineRenderer>();
            lr.sharedMaterial = m;
            lr.useWorldSpace = worldSpace;
            lr.loop = loop;
            // Floored at 2 so the line always has a segment to draw.
            lr.positionCount = Mathf.Max(2, count);
            lr.widthMultiplier = width;
            lr.numCapVertices = 2;
            lr.numCornerVertices = 2;
            lr.shadowCastingMode = ShadowCastingMode.Off;
            lr.receiveShadows = false;
            return lr;
        }

        // ---------- shaders e materiais ----------
        static Shader addSh, alphaSh;
        /// <summary>
        /// Falls back to the built-in Sprites/Default when the custom shader is missing or
        /// unsupported on the platform.
        /// </summary>
        static Shader AddShader
        {
            get
            {
                if (addSh == null)
                {
                    Shader s = Resources.Load<Shader>("RennemexAdditive");
                    addSh = s != null && s.isSupported ? s : Shader.Find("Sprites/Default");
                }
                return addSh;
            }
        }
        static Shader AlphaShader
        {
            get
            {
                if (alphaSh == null)
                {
                    Shader s = Resources.Load<Shader>("RennemexAlphaParticle");
                    alphaSh = s != null && s.isSupported ? s : Shader.Find("Sprites/Default");
                }
                return alphaSh;
            }
        }

        /// <summary>
        /// Builds the material only when the field is null and stores it through ref. Later calls
        /// return the cached one, so the colour, queue and texture arguments only matter on first
        /// use. HideAndDontSave keeps it out of saved scenes.
        /// </summary>
        static Material Mat(ref Material m, Shader sh, Texture tex, int queue, string name, Color? c = null)
        {
            if (m == null)
            {
                m = new Material(sh) { name = name, mainTexture = tex, renderQueue = queue, hideFlags = HideFlags.HideAndDontSave };
                if (c.HasValue) m.color = c.Value;
            }
            return m;
        }

        /// <summary>
        /// Backing fields for the lazy material properties; each stays null until first access.
        /// Render queues rise from 3002 (dark crack) through 3008 (dark line) to the additive glows
        /// at 3011–3016, so dark layers are painted before the glows brighten them.
        /// </summary>
        static Material riftMat, lineMat, lineDarkMat, energyMat, crystalMat, ghostMat, flameMat,
            softDarkMat, softAddMat, crackDarkMat, crackGlowMat, runeMat;
        static Shader bodyShader;
        /// <summary>
        /// Needed because null is a valid cached answer for BodyShader; without the flag, the load
        /// would be retried on every access.
        /// </summary>
        static bool bodyTried;

        /// <summary>Interior escuro da fenda.</summary>
        public static Material RiftMat => Mat(ref riftMat, AlphaShader, SoftTex(), 3005, "InteriorDaFenda", new Color(0.05f, 0.01f, 0.09f, 0.96f));
        /// <summary>Linha aditiva (bordas, ondas, rastros).</summary>
        public static Material LineMat => Mat(ref lineMat, AddShader, LineTex(), 3015, "LinhaDoVazio");
        /// <summary>Linha escura translúcida (distorção sob a onda).</summary>
        public static Material LineDarkMat => Mat(ref lineDarkMat, AlphaShader, LineTex(), 3008, "LinhaEscura", new Color(0.04f, 0f, 0.07f, 0.6f));
        /// <summary>Energia em faixas que corre pela corrente (textura repetida).</summary>
        public static Material EnergyMat => Mat(ref energyMat, AddShader, EnergyTex(), 3016, "Energia");
        public static Material GhostMat => Mat(ref ghostMat, AddShader, SoftTex(), 3012, "Fantasma");
        public static Material FlameMat => Mat(ref flameMat, AddShader, FlameTex(), 3014, "ChamaDoVazio");
        public static Material SoftDarkMat => Mat(ref softDarkMat, AlphaShader, SoftTex(), 3006, "FumacaEscura", new Color(0.05f, 0.02f, 0.08f, 1f));
        public static Material SoftAddMat => Mat(ref softAddMat, AddShader, SoftTex(), 3011, "BrilhoSuave");
        public static Material CrackDarkMat => Mat(ref crackDarkMat, AlphaShader, CrackTex(), 3002, "RachaduraEscura");
        public static Material CrackGlowMat => Mat(ref crackGlowMat, AddShader, CrackTex(), 3003, "RachaduraBrilho");
        public static Material RuneMat => Mat(ref runeMat, AddShader, RuneTex(), 3004, "RodaRunica");

        /// <summary>Cristal do Vazio (shader próprio com _Glow; sem ele, cor chapada).</summary>
        public static Material CrystalMat
        {
            get
            {
                // The fallback gets a flat violet colour, since the plain shader has no glow
                // input.
                if (crystalMat != null) return crystalMat;
                Shader s = Resources.Load<Shader>("RennemexVoidCrystal");
                if (s != null && s.isSupported) crystalMat = new Material(s) { name = "CristalDoVazio", hideFlags = HideFlags.HideAndDontSave };
                else crystalMat = new Material(Shader.Find("Sprites/Default")) { name = "CristalDoVazioSimples", color = new Color(0.62f, 0.35f, 1f, 1f), hideFlags = HideFlags.HideAndDontSave };
                return crystalMat;
            }
        }

        /// <summary>Shader do corpo corrompido (_Tint, _Crack, _Lite...); null se a plataforma não tiver.</summary>
        public static Shader BodyShader
        {
            get
            {
                if (!bodyTried)
                {
                    bodyTried = true;
                    Shader s = Resources.Load<Shader>("RennemexVoidBody");
                    bodyShader = s != null && s.isSupported ? s : null;
                }
                return bodyShader;
            }
        }

        // ---------- texturas ----------
        static Texture2D softTex, lineTex, energyTex, flameTex, crackTex, runeTex;
        static Sprite softSprite;

        /// <summary>
        /// RGBA32 without mipmaps, with bilinear filtering. Clamp is the default, so edge alpha
        /// never wraps to the opposite side.
        /// </summary>
        static Texture2D NewTex(int w, int h, TextureWrapMode wrap = TextureWrapMode.Clamp)
        {
            return new Texture2D(w, h, TextureFormat.RGBA32, false) { wrapMode = wrap, filterMode = FilterMode.Bilinear, hideFlags = HideFlags.HideAndDontSave };
        }

        /// <summary>Brilho redondo macio (branco, alfa cai para a borda).</summary>
        public static Texture2D SoftTex()
        {
            if (softTex != null) return softTex;
            const int n = 64;
            softTex = NewTex(n, n);
            for (int y = 0; y < n; y++)
                for (int x = 0; x < n; x++)
                {
                    // u and v map pixel centres to -1..1. Alpha is (1 - r)^1.7: near 1 at the
                    // centre, about 0.31 at r = 0.5, and 0 from r = 1 outward, so the corners are
                    // clear.
                    float u = (x + 0.5f) / n * 2f - 1f, v = (y + 0.5f) / n * 2f - 1f;
                    float r = Mathf.Sqrt(u * u + v * v);
                    softTex.SetPixel(x, y, new Color(1f, 1f, 1f, Mathf.Pow(Mathf.Clamp01(1f - r), 1.7f)));
                }
            softTex.Apply();
            return softTex;
        }

        public static Sprite SoftSprite
        {
            get
            {
                // 64 pixels per unit makes the sprite one unit across, with its pivot at the
                // centre.
                if (softSprite == null) softSprite = Sprite.Create(SoftTex(), new Rect(0, 0, 64, 64), new Vector2(0.5f, 0.5f), 64f);
                return softSprite;
            }
        }

        // u corre ao longo da linha, v atravessa
        static Texture2D LineTex()
        {
            if (lineTex != null) return lineTex;
            lineTex = NewTex(4, 32);
            for (int y = 0; y < 32; y++)
            {
                // Alpha depends only on the row: near 1 in the middle rows, falling to 0 at both
                // edges with exponent 1.5. All 4 columns are identical because u runs along the
                // line.
                float a = Mathf.Pow(1f - Mathf.Abs((y + 0.5f) / 32f * 2f - 1f), 1.5f);
                for (int x = 0; x < 4; x++) lineTex.SetPixel(x, y, new Color(1f, 1f, 1f, a));
            }
            lineTex.Apply();
            return lineTex;
        }

        static Texture2D EnergyTex()
        {
            if (energyTex != null) return energyTex;
            energyTex = NewTex(32, 16, TextureWrapMode.Repeat);
            for (int y = 0; y < 16; y++)
                for (int x = 0; x < 32; x++)
                {
                    // across is 1 mid-height and 0 at the top and bottom edges.
                    float across = 1f - Mathf.Abs((y + 0.5f) / 16f * 2f - 1f);
                    // Two sine periods over 32 columns give two bright stripes per tile, ranging
                    // from 0.45 to 1. Repeat wrap lets them tile along the tether.
                    float band = 0.45f + 0.55f * Mathf.Pow(0.5f + 0.5f * Mathf.Sin(x / 32f * Mathf.PI * 4f), 3f);
                    energyTex.SetPixel(x, y, new Color(1f, 1f, 1f, Mathf.Clamp01(across * band)));
                }
            energyTex.Apply();
            return energyTex;
        }

        static Texture2D FlameTex()
        {
            if (flameTex != null) return flameTex;
            flameTex = NewTex(32, 64);
            for (int y = 0; y < 64; y++)
                for (int x = 0; x < 32; x++)
                {
                    float up = (y + 0.5f) / 64f;
                    // Half-width of the flame: 0.48 at the base, narrowing to 0.04 at the top.
                    float half = Mathf.Lerp(0.48f, 0.04f, Mathf.Pow(up, 0.8f));
                    float dx = Mathf.Abs((x + 0.5f) / 32f - 0.5f);
                    // Fades sideways from the centre column out to that half-width. The vertical
                    // factor (1 - up)*1.6 stays at 1 for the lower 37.5% and then fades to 0 at
                    // the tip.
                    float a = Mathf.Clamp01(1f - dx / Mathf.Max(0.01f, half)) * Mathf.Clamp01((1f - up) * 1.6f);
                    flameTex.SetPixel(x, y, new Color(1f, 1f, 1f, a));
                }
            flameTex.Apply();
            return flameTex;
        }

        /// <summary>
        /// Draws a soft disc of radius w into the n×n buffer, clipped at its edges. Each pixel
        /// keeps the larger alpha, so overlapping strokes never cancel each other.
        /// </summary>
        static void Stamp(float[] buf, int n, float x, float y, float w)
        {
            int r = Mathf.CeilToInt(w);
            for (int yy = -r; yy <= r; yy++)
                for (int xx = -r; xx <= r; xx++)
                {
                    int px = Mathf.RoundToInt(x) + xx, py = Mathf.RoundToInt(y) + yy;
                    if (px < 0 || py < 0 || px >= n || py >= n) continue;
                    float d = Mathf.Sqrt(xx * xx + yy * yy);
                    float a = Mathf.Clamp01(1f - d / Mathf.Max(0.5f, w));
                    if (a > buf[py * n + px]) buf[py * n + px] = a;
                }
        }

        // rachaduras irradiando do centro, com galhos
        static Texture2D CrackTex()
        {
            if (crackTex != null) return crackTex;
            const int n = 128;
            var buf = new float[n * n];
            // The fixed seed gives the same crack pattern on every run.
            var rng = new System.Random(4711);
            // Walks in 2 px steps, turning up to ±0.25 rad per step, with a width that tapers with
            // distance but never drops below 0.6. Each step has a 4% chance to fork at ±0.8 rad
            // with 45% of the length and 60% of the width; only depths 0 and 1 can fork.
            void Branch(float x, float y, float ang, float len, float w, int depth)
            {
                float step = 2f;
                for (float s = 0f; s < len; s += step)
                {
                    ang += ((float)rng.NextDouble() - 0.5f) * 0.5f;
                    x += Mathf.Cos(ang) * step; y += Mathf.Sin(ang) * step;
                    float k = 1f - s / len;
                    Stamp(buf, n, x, y, Mathf.Max(0.6f, w * k));
                    if (depth < 2 && rng.NextDouble() < 0.04) Branch(x, y, ang + (rng.NextDouble() < 0.5 ? -0.8f : 0.8f), len * 0.45f, w * 0.6f, depth + 1);
                }
            }
            // Nine rays, 40° apart, each jittered by up to 0.4 rad. Each is 36–48% of the texture
            // long, about 46–61 px on 128.
            int rays = 9;
            for (int i = 0; i < rays; i++)
                Branch(n / 2f, n / 2f, i * Mathf.PI * 2f / rays + (float)rng.NextDouble() * 0.4f, n * (0.36f + 0.12f * (float)rng.NextDouble()), 2.6f, 0);
            // A width-6 blot fills the point where all the rays meet.
            Stamp(buf, n, n / 2f, n / 2f, 6f);
            crackTex = NewTex(n, n);
            // Only alpha carries the shape; colour stays white so materials can tint it.
            for (int y = 0; y < n; y++) for (int x = 0; x < n; x++) crackTex.SetPixel(x, y, new Color(1f, 1f, 1f, buf[y * n + x]));
            crackTex.Apply();
            return crackTex;
        }

        // roda rúnica: dois aros, marcas entre eles e um hexagrama interno
        static Texture2D RuneTex()
        {
            if (runeTex != null) return runeTex;
            const int n = 128;
            runeTex = NewTex(n, n);
            float h = n / 2f;
            for (int y = 0; y < n; y++)
                for (int x = 0; x < n; x++)
                {
                    float u = (x + 0.5f - h) / h, v = (y + 0.5f - h) / h;
                    float r = Mathf.Sqrt(u * u + v * v), a = Mathf.Atan2(v, u);
                    // Soft rings at radius 0.94 (width 0.025) and 0.72 (width 0.02). The ticks
                    // fill the band between them, 0.74 to 0.92, at 0.85 alpha and within 0.08 of
                    // each sector centre.
                    float ring = Mathf.Max(Ring(r, 0.94f, 0.025f), Ring(r, 0.72f, 0.02f));
                    // marcas entre os aros: 24 traços
                    float tick = r > 0.74f && r < 0.92f && Mathf.Abs(Mathf.Repeat(a / (Mathf.PI * 2f) * 24f, 1f) - 0.5f) < 0.08f ? 0.85f : 0f;
                    // hexagrama: dois triângulos inscritos no aro interno
                    float tri = Mathf.Max(TriEdge(u, v, 0.7f, 0f), TriEdge(u, v, 0.7f, Mathf.PI));
                    // Layers combine with max, so overlaps stay at the stronger value; pixels past
                    // r = 1 are cleared to keep the wheel round.
                    float al = Mathf.Clamp01(Mathf.Max(ring, Mathf.Max(tick, tri)));
                    runeTex.SetPixel(x, y, new Color(1f, 1f, 1f, r <= 1f ? al : 0f));
                }
            runeTex.Apply();
            return runeTex;
        }

        /// <summary>
        /// Triangle profile: 1 on the ring radius, falling linearly to 0 at w away. For example, at
        /// = 0.72, w = 0.02 and r = 0.73 gives 0.5.
        /// </summary>
        static float Ring(float r, float at, float w) => Mathf.Clamp01(1f - Mathf.Abs(r - at) / w);

        /// <summary>
        /// Takes the distance from (u, v) to the nearest edge of an equilateral triangle with
        /// vertices at radius R, the first vertex at rot + 90°, using a clamped projection onto
        /// each edge segment. Alpha fades from 1 on the edge to 0 at 0.02 away. rot 0 and π give
        /// the two opposed triangles.
        /// </summary>
        static float TriEdge(float u, float v, float R, float rot)
        {
            float best = 0f;
            for (int i = 0; i < 3; i++)
            {
                float a0 = rot + Mathf.PI / 2f + i * Mathf.PI * 2f / 3f, a1 = a0 + Mathf.PI * 2f / 3f;
                Vector2 p0 = new Vector2(Mathf.Cos(a0), Mathf.Sin(a0)) * R, p1 = new Vector2(Mathf.Cos(a1), Mathf.Sin(a1)) * R;
                Vector2 d = p1 - p0, p = new Vector2(u, v) - p0;
                float t = Mathf.Clamp01(Vector2.Dot(p, d) / d.sqrMagnitude);
                float dist = (p - d * t).magnitude;
                best = Mathf.Max(best, Mathf.Clamp01(1f - dist / 0.02f));
            }
            return best;
        }

        // ---------- malhas ----------
        static Mesh quadMesh, spikeMesh;
        /// <summary>
        /// Meshes and outlines are filled together in RiftMesh, so a non-null mesh means its
        /// outline is ready too.
        /// </summary>
        const int RiftVariants = 4;
        static readonly Mesh[] riftMeshes = new Mesh[RiftVariants];
        static readonly Vector3[][] riftOutlines = new Vector3[RiftVariants][];

        /// <summary>Quad deitado no plano xz, de -1 a 1 (a escala xz é o raio).</summary>
        public static Mesh QuadMesh
        {
            get
            {
                if (quadMesh != null) return quadMesh;
                quadMesh = new Mesh { name = "QuadDeitado" };
                // Corners at ±1 in x and z, so scaling x and z by a radius gives a square of that
                // half-size; the UVs run corner to corner.
                quadMesh.vertices = new[] { new Vector3(-1f, 0f, -1f), new Vector3(-1f, 0f, 1f), new Vector3(1f, 0f, 1f), new Vector3(1f, 0f, -1f) };
                quadMesh.uv = new[] { new Vector2(0f, 0f), new Vector2(0f, 1f), new Vector2(1f, 1f), new Vector2(1f, 0f) };
                quadMesh.normals = new[] { Vector3.up, Vector3.up, Vector3.up, Vector3.up };
                quadMesh.triangles = new[] { 0, 1, 2, 0, 2, 3 };
                quadMesh.RecalculateBounds();
                return quadMesh;
            }
        }

        /// <summary>Espigão de cristal: base hexagonal em y = 0 (largura 1), ponta em y = 1, faces chapadas.</summary>
        public static Mesh SpikeMesh
        {
            get
            {
                if (spikeMesh != null) return spikeMesh;
                const int sides = 6;
                var v = new List<Vector3>();
                var t = new List<int>();
                Vector3 R(int i, float rad, float y) { float a = i * Mathf.PI * 2f / sides; return new Vector3(Mathf.Cos(a) * rad, y, Mathf.Sin(a) * rad); }
                // Each of the six sides adds a quad from the base ring (radius 0.5, y 0) to a
                // middle ring (radius 0.42, y 0.72), then a triangle up to the tip. No vertex is
                // shared between faces, so RecalculateNormals gives flat faces.
                for (int i = 0; i < sides; i++)
                {
                    Vector3 b0 = R(i, 0.5f, 0f), b1 = R(i + 1, 0.5f, 0f), m0 = R(i, 0.42f, 0.72f), m1 = R(i + 1, 0.42f, 0.72f), tip = new Vector3(0f, 1f, 0f);
                    int s = v.Count;
                    v.Add(b0); v.Add(m0); v.Add(m1); v.Add(b1);
                    t.AddRange(new[] { s, s + 1, s + 2, s, s + 2, s + 3 });
                    s = v.Count;
                    v.Add(m0); v.Add(tip); v.Add(m1);
                    t.AddRange(new[] { s, s + 1, s + 2 });
                }
                spikeMesh = new Mesh { name = "EspigaoDoVazio" };
                spikeMesh.vertices = v.ToArray();
                spikeMesh.triangles = t.ToArray();
                spikeMesh.RecalculateNormals();
                spikeMesh.RecalculateBounds();
                return spikeMesh;
            }
        }

        /// <summary>
        /// Interior da fenda no plano xy: lente recortada de y 0 a 1 e largura 1. outline é a borda
        /// fechada (lado direito subindo, esquerdo descendo), no mesmo espaço.
        /// </summary>
        public static Mesh RiftMesh(int variant, out Vector3[] outline)
        {
            // Any int folds into 0..3, negatives included; for example, -5 gives 1 and 6 gives 2.
            int k = Mathf.Abs(variant) % RiftVariants;
            if (riftMeshes[k] != null) { outline = riftOutlines[k]; return riftMeshes[k]; }
            const int rows = 14;
            // The seed comes from the variant, so each shape repeats on every run and differs from
            // the other variants.
            var rng = new System.Random(k * 7919 + 13);
            var right = new Vector3[rows + 1];
            var left = new Vector3[rows + 1];
            for (int i = 0; i <= rows; i++)
            {
                float y = i / (float)rows;
                // Half-width follows sin(πy)^0.8: zero at both tips and 0.5 at mid-height; y =
                // 0.25 gives about 0.38.
                float w = 0.5f * Mathf.Pow(Mathf.Sin(y * Mathf.PI), 0.8f);
                // Each side gets its own jitter of up to ±11% of the width. The tips get none, so
                // both sides still meet there.
                float jr = i == 0 || i == rows ? 0f : ((float)rng.NextDouble() - 0.5f) * 0.22f;
                float jl = i == 0 || i == rows ? 0f : ((float)rng.NextDouble() - 0.5f) * 0.22f;
                // Shifts both sides together by up to 0.05 over one sine period, bending the slit;
                // the phase k makes each variant bend differently.
                float sway = Mathf.Sin(y * Mathf.PI * 2f + k) * 0.05f;
                right[i] = new Vector3(sway + w * (1f + jr), y, 0f);
                left[i] = new Vector3(sway - w * (1f + jl), y, 0f);
            }
            var v = new List<Vector3>();
            var uv = new List<Vector2>();
            var tri = new List<int>();
            for (int i = 0; i <= rows; i++)
            {
                // Vertices are interleaved per row, left then right, so row i uses indices 2i and
                // 2i+1. u goes 0 to 1 from left to right, and v runs up the height.
                v.Add(left[i]); uv.Add(new Vector2(0f, i / (float)rows));
                v.Add(right[i]); uv.Add(new Vector2(1f, i / (float)rows));
            }
            for (int i = 0; i < rows; i++)
            {
                // Each strip between rows i and i+1 is two triangles, listed once in each winding;
                // for i = 0 the indices are 0, 1, 2, 3.
                int a = i * 2, b = a + 1, c = a + 2, d = a + 3;
                // as duas faces: a fenda é vista de frente e de trás
                tri.AddRange(new[] { a, c, b, b, c, d, a, b, c, b, d, c });
            }
            var mesh = new Mesh { name = "FendaInterior" + k };
            mesh.vertices = v.ToArray();
            mesh.uv = uv.ToArray();
            mesh.triangles = tri.ToArray();
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            var ol = new List<Vector3>();
            // Goes up the right side from tip to tip, then down the left, skipping both tips
            // (already shared), for a closed loop of 2*rows = 28 points.
            for (int i = 0; i <= rows; i++) ol.Add(right[i]);
            for (int i = rows - 1; i >= 1; i--) ol.Add(left[i]);
            // Cached under the folded index, so variant and variant + 4 share one mesh.
            riftMeshes[k] = mesh;
            riftOutlines[k] = ol.ToArray();
            outline = riftOutlines[k];
            return mesh;
        }
    }
}
