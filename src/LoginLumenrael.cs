/*
 * Builds a decorative scene on first request and animates it every frame: a voxel grove,
 * fountains, ponds, waterfalls, lamps and critters, all under one holder object placed at Origin.
 * Show is the only entry point. It creates the single instance and runs Build, which turns the
 * backdrop data from WorldGen into meshes, effects, lights and critter transforms, and it swaps
 * the fog distances while the scene is visible. After that, Update reads the night value each
 * frame to drive lamp intensity, waterfall tint and the critter schedules, and it emits mist, seed
 * and leaf motes on countdown timers. The static fields inst, failed and the saved fog values
 * persist across Show calls. The per-instance lists are filled once by Build and only read from
 * then on.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    /// @brief Fundo élfico montado atrás do menu de login: bosque de voxels, fontes,
    /// lagoinhas d'água, cachoeiras e bichos animados.
    ///
    /// Fica longe do mundo jogável (X=2400). Os efeitos de partícula são só locais,
    /// por isso nada de sincronia aqui.
    ///
    /// Show(bool) liga ou desliga o GameObject: o menu usa esta mesma instância nas duas telas.
    public class LoginLumenrael : MonoBehaviour
    {
        /// @brief Posição do fundo, longe do mundo jogável.
        public static readonly Vector3 Origin = new Vector3(2400f, 0f, 900f);
        /// @brief Ponto que a câmera da vitrine olha: 22 u à frente da origem.
        public static Vector3 Focus => Origin + new Vector3(0f, 0f, 22f);
        /// <summary>
        /// Checks activeSelf, not activeInHierarchy, so it reflects only the last Show call on the
        /// holder itself.
        /// </summary>
        public static bool Active => inst != null && inst.gameObject.activeSelf;

        /// @brief Monta sob demanda na primeira vez que é pedido.
        /// Se a montagem falhar, avisa e segue sem o fundo, para o menu continuar aparecendo.
        public static bool Show(bool on)
        {
            // Build is tried at most once. After an exception, failed stays true, and every later
            // call with on=true returns false without retrying. A call with on=false never builds.
            if (on && inst == null && !failed)
            {
                // Declared outside the try so the catch can destroy a half-built holder.
                GameObject holder = null;
                try
                {
                    holder = new GameObject("LoginLumenrael");
                    holder.transform.position = Origin;
                    LoginLumenrael l = holder.AddComponent<LoginLumenrael>();
                    l.Build();
                    // Assigned only after Build returns, so an exception thrown anywhere inside
                    // Build leaves inst null.
                    inst = l;
                }
                catch (System.Exception e)
                {
                    Debug.LogWarning("Fundo de Lumenrael do login falhou, usando a clareira: " + e.Message);
                    failed = true;
                    // Destroying the holder also removes any children Build had already attached
                    // to it.
                    if (holder != null) Destroy(holder);
                    inst = null;
                }
            }
            // Comparing with activeSelf makes a repeated call with the same value do nothing.
            // Without this, a second show would save the backdrop's own 95/330 fog as the
            // "previous" values.
            if (inst != null && inst.gameObject.activeSelf != on)
            {
                inst.gameObject.SetActive(on);
                // Neblina própria enquanto o fundo está visível; ao esconder, volta a anterior.
                if (on)
                {
                    // The fog distances in place before showing are kept so that hiding can put
                    // them back.
                    savedFogS = RenderSettings.fogStartDistance;
                    savedFogE = RenderSettings.fogEndDistance;
                    RenderSettings.fogStartDistance = 95f;
                    RenderSettings.fogEndDistance = 330f;
                }
                else if (savedFogS >= 0f)
                {
                    // Runs only when a value was saved. Resetting savedFogS to -1 marks nothing as
                    // saved, so a second hide, or a hide with no earlier show, leaves the fog
                    // alone.
                    RenderSettings.fogStartDistance = savedFogS;
                    RenderSettings.fogEndDistance = savedFogE;
                    savedFogS = -1f;
                }
            }
            // True only for a show request that ended with an instance. Hiding always returns
            // false, even when it succeeds.
            return on && inst != null;
        }

        /// <summary>
        /// -1 means no fog values are currently saved.
        /// </summary>
        private static float savedFogS = -1f, savedFogE = -1f;

        private static LoginLumenrael inst;
        private static bool failed;

        /// <summary>
        /// Filled in Build. Its boxes list is cleared once the mesh exists, but ponds is still read
        /// every frame by UpdateFish.
        /// </summary>
        private WorldGen.ElfBackdrop data;

        private readonly List<Light> lamps = new List<Light>();   // luzinhas que acendem à noite
        /// <summary>
        /// Holds two materials per waterfall, one for each band. Update rewrites their offset and
        /// color each frame.
        /// </summary>
        private readonly List<Material> fallMats = new List<Material>();
        private readonly List<Vector3> fallFeet = new List<Vector3>(); // bocas de baixo, para a névoa
        private readonly List<Walker> walkers = new List<Walker>();
        private readonly List<Bird> birds = new List<Bird>();
        /// <summary>
        /// flockT at -1 means no flock is flying. flockWait counts down to the next launch, and the
        /// first flock waits 4 s.
        /// </summary>
        private float flockT = -1f, flockWait = 4f;
        private Vector3 flockFrom, flockTo;
        private float flockDur;
        private readonly List<Fly> flies = new List<Fly>();
        private Transform fish;
        private Vector3 fishA, fishB;
        /// <summary>
        /// Works the same way as the flock fields: fishT at -1 means idle, and the first jump comes
        /// after 3 s.
        /// </summary>
        private float fishT = -1f, fishWait = 3f;
        /// <summary>
        /// Both timers start at 0, so the first Update emits motes at once.
        /// </summary>
        private float moteT, leafT;

        /// @brief Textura das cachoeiras: listras pálidas verticais que se repetem em V.
        private static Texture2D fallTex;
        /// <summary>
        /// The texture is made lazily and cached in a static field, so every waterfall material
        /// shares one texture. HideAndDontSave keeps it out of the hierarchy and out of saved
        /// scenes.
        /// </summary>
        private static Texture2D FallTex()
        {
            if (fallTex != null) return fallTex;
            fallTex = new Texture2D(32, 64, TextureFormat.RGBA32, true);
            fallTex.wrapMode = TextureWrapMode.Repeat;
            fallTex.filterMode = FilterMode.Bilinear;
            fallTex.hideFlags = HideFlags.HideAndDontSave;
            // semente fixa: a textura sai igual em toda sessão
            System.Random rng = new System.Random(77);
            float[] seeds = new float[32];
            // Each column gets a fixed base brightness between 0.55 and 1.0, which produces the
            // vertical stripes.
            for (int x = 0; x < 32; x++) seeds[x] = 0.55f + (float)rng.NextDouble() * 0.45f;
            Color[] px = new Color[32 * 64];
            // A textura repete em V; o material move o offset para a água descer.
            for (int ty = 0; ty < 64; ty++)
            {
                // v runs over [0,1), so sin(v·π·6) makes 3 full cycles and sin(v·π·14) makes 7
                // over the height. The tx term is constant per column, so the top row matches the
                // bottom and the V repeat has no seam.
                float v = ty / 64f;
                for (int tx = 0; tx < 32; tx++)
                {
                    float f = seeds[tx] * (0.75f + 0.25f * Mathf.Sin(v * Mathf.PI * 6f + tx * 0.9f));
                    f += 0.18f * Mathf.Sin(v * Mathf.PI * 14f + tx * 2.3f);
                    // Only f above 0.75 brightens. For example, f=1.0 gives 0.25·2.5=0.625, and
                    // f≥1.15 saturates at 1. Blue is always 1, and alpha follows f, so the dim
                    // streaks are also the most transparent.
                    float bright = Mathf.Clamp01((f - 0.75f) * 2.5f);
                    px[ty * 32 + tx] = new Color(Mathf.Lerp(0.62f, 1f, bright), Mathf.Lerp(0.85f, 1f, bright), 1f, Mathf.Clamp01(f));
                }
            }
            fallTex.SetPixels(px);
            // The texture was created with mipmaps, so Apply(true) regenerates them from the new
            // pixels.
            fallTex.Apply(true);
            return fallTex;
        }

        /// <summary>
        /// Each entry of data.falls holds x and z for the position, y for the drop height and w for
        /// the width. If the shader is missing, nothing is built: fallMats and fallFeet stay empty,
        /// so Update shows no waterfalls and emits no mist.
        /// </summary>
        private void BuildFalls()
        {
            Shader sh = Shader.Find("Sprites/Default");
            if (sh == null) return;
            foreach (Vector4 f in data.falls)
            {
                float w = f.w, drop = f.y; // x, altura da queda, z, largura
                for (int band = 0; band < 2; band++)
                {
                    GameObject go = GameObject.CreatePrimitive(PrimitiveType.Quad);
                    Collider col = go.GetComponent<Collider>();
                    // The primitive's collider is removed so the water quads have no collision.
                    if (col != null) Destroy(col);
                    go.name = "Cachoeira";
                    go.transform.SetParent(transform, false);
                    // A quad is centred on its pivot, so a height of drop·0.5 puts the bottom edge
                    // at local y 0 and the top at drop. The second band sits 0.35 units further
                    // back in z.
                    go.transform.localPosition = new Vector3(f.x, drop * 0.5f, f.z - band * 0.35f);
                    go.transform.localScale = new Vector3(w * (band == 0 ? 1f : 0.82f), drop, 1f);
                    // Queue 3000 is the transparent range. Band 1 gets 3001, so it draws after
                    // band 0.
                    Material m = new Material(sh) { mainTexture = FallTex(), renderQueue = 3000 + band };
                    // For example, a drop of 18 gives a V scale of 2, so the stripe pattern
                    // repeats twice down that fall.
                    m.mainTextureScale = new Vector2(band == 0 ? 1f : 0.7f, drop / 9f); // uma repetição a cada 9 u de queda
                    MeshRenderer r = go.GetComponent<MeshRenderer>();
                    r.sharedMaterial = m;
                    r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                    r.receiveShadows = false;
                    fallMats.Add(m);
                }
                // One mist point per fall, not per band: 0.8 up and 1.2 toward -z from the fall's
                // centre.
                fallFeet.Add(new Vector3(f.x, 0.8f, f.z - 1.2f));
            }
        }

        // ------------------------------------------------------------- construção

        private static Color C(string h) => VoxelFactory.Hex(h);

        /// <summary>
        /// The order matters. data must be loaded first, the lamps need the fountain points, and
        /// BuildCritters reads meadows. If either shader is missing from Resources, materials from
        /// VoxelFactory are used instead.
        /// </summary>
        private void Build()
        {
            data = WorldGen.BuildLumenraelBackdrop();

            Shader shader = Resources.Load<Shader>("RennemexVertexLit");
            Shader glowSh = Resources.Load<Shader>("RennemexVertexGlow");
            Material mat = shader != null ? new Material(shader) : new Material(VoxelFactory.Lit(Color.white));
            Material luz = glowSh != null ? new Material(glowSh) : new Material(VoxelFactory.Unlit(Color.white));

            WorldGen.BuildBoxMesh(transform, "Lumenrael", data.boxes, mat, luz, false, true);
            // Only boxes is cleared. Nothing after the mesh is built reads it.
            data.boxes.Clear();

            // fonte pequena em cada ponto de fonte
            foreach (Vector3 f in data.fountains) FountainFx.BuildSmall(transform, transform.TransformPoint(f));

            // lagoinhas d'água
            foreach (Vector4 lg in data.ponds)
            {
                // Each pond holds its centre in xyz and its size in w. Surface and Ambient both
                // scale from w, and UpdateFish uses w as well.
                WaterFx p = WaterFx.Create(transform, transform.TransformPoint(new Vector3(lg.x, lg.y, lg.z)), "LaguinhoElfico");
                p.Surface(lg.w, 0f, new Color(0.05f, 0.30f, 0.45f, 0.6f), new Color(0.45f, 0.85f, 1f, 0.35f), 0f);
                p.Ambient(lg.w * 0.7f, new Color(0.7f, 0.95f, 1f, 0.5f), 5);
            }

            BuildFalls();

            // luzinhas élficas: as do kit e uma acima de cada fonte
            foreach (Vector3 l in data.lamps) AddLamp(l, C("bfe9ff"), 13f);
            // Each fountain lamp sits 5 units above its fountain and reaches further (16) than the
            // lamps from data.lamps (13).
            foreach (Vector3 f in data.fountains) AddLamp(f + Vector3.up * 5f, C("bfe9ff"), 16f);

            BuildCritters();
        }

        /// <summary>
        /// Intensity starts at 0, and Update sets it from the night value every frame. range also
        /// serves as the Perlin row for the flicker, so lamps with equal ranges flicker in step.
        /// </summary>
        private void AddLamp(Vector3 local, Color c, float range)
        {
            GameObject lamp = new GameObject("LuzElfica");
            lamp.transform.SetParent(transform, false);
            lamp.transform.localPosition = local;
            Light l = lamp.AddComponent<Light>();
            l.type = LightType.Point;
            l.color = c; l.range = range; l.intensity = 0f;
            l.shadows = LightShadows.None;
            lamps.Add(l);
        }

        // ------------------------------------------------------------- animação

        /// @brief As tiras da cachoeira correm pelo offset da textura, as luzes seguem a noite,
        /// e a névoa sobe dos pés das cachoeiras.
        private void Update()
        {
            // Unscaled time keeps the scene moving whatever Time.timeScale is. The 0.05 cap means
            // a long frame advances critters and timers by at most 50 ms.
            float dt = Mathf.Min(Time.unscaledDeltaTime, 0.05f);
            float t = Time.unscaledTime;
            // night is used as a lerp factor between day (0) and night (1). Without a Background,
            // the scene is treated as day.
            float night = Background.I != null ? Background.I.Night : 0f;

            // a câmera da vitrine passeando devagar enquanto olha este fundo
            CameraRig cam = CameraRig.I;
            // The camera is only adjusted while its showcase point is within 1 unit of Focus, so
            // other showcase targets are left alone. Distance sways between 39 and 49, and pitch
            // between 5 and 9.
            if (cam != null && cam.showcase && (cam.showcasePoint - Focus).sqrMagnitude < 1f)
            {
                cam.showcaseDist = 44f + Mathf.Sin(t * 0.045f) * 5f;
                cam.showcasePitch = 7f + Mathf.Sin(t * 0.031f + 1f) * 2f;
            }

            // Intensity goes from 0.15 by day to 1.5 at night, multiplied by a 0.92–1.0 Perlin
            // flicker.
            for (int i = 0; i < lamps.Count; i++)
                if (lamps[i] != null)
                    lamps[i].intensity = Mathf.Lerp(0.15f, 1.5f, night) * (0.92f + 0.08f * Mathf.PerlinNoise(t * 3f, lamps[i].range));
            // Dims the water's RGB to half at full night while alpha stays at 0.88. The growing V
            // offset wraps because the texture repeats.
            float fade = Mathf.Lerp(1f, 0.5f, night);
            for (int i = 0; i < fallMats.Count; i++)
            {
                fallMats[i].mainTextureOffset = new Vector2(0f, t * 0.9f);
                fallMats[i].color = new Color(0.9f * fade, 0.97f * fade, 1f * fade, 0.88f);
            }

            UpdateWalkers(t, dt);
            UpdateBirds(t, dt, night);
            UpdateFlies(t, dt, night);
            UpdateFish(dt);

            // Without Fx, no motes are emitted, but everything above still runs.
            if (Fx.I == null) return;
            using (NetSync.Scope local = NetSync.Local())
            {
                moteT -= dt;
                // The mist tick fires every 0.08 s, about 12.5 motes per second at each fall foot.
                // Seeds come from the same tick with an 80% chance once night passes 0.4.
                if (moteT <= 0f)
                {
                    moteT = 0.08f;
                    // névoa subindo dos pés das cachoeiras
                    for (int i = 0; i < fallFeet.Count; i++)
                        Fx.Mote(transform.TransformPoint(fallFeet[i] + new Vector3(Random.Range(-2.5f, 2.5f), 0f, Random.Range(-1f, 1f))),
                            new Vector3(Random.Range(-0.6f, 0.6f), Random.Range(0.6f, 1.4f), -Random.Range(0.2f, 0.8f)),
                            new Color(0.9f, 0.97f, 1f, 0.5f), new Color(0.8f, 0.92f, 1f, 0f), 0.35f, 1.6f, -0.05f);
                    // dente-de-leão no vale, só de noite
                    if (night > 0.4f && Random.value < 0.8f)
                        Fx.Mote(transform.TransformPoint(new Vector3(Random.Range(-40f, 40f), Random.Range(0.5f, 4f), Random.Range(-30f, 60f))),
                            Random.insideUnitSphere * 0.3f + Vector3.up * 0.12f,
                            C("ffe9ff"), C("8fe0ff"), 0.07f, 3f, -0.04f);
                }
                leafT -= dt;
                // The leaf timer keeps running down even at night, so the first tick after dawn
                // (night < 0.6) emits at once.
                if (leafT <= 0f && night < 0.6f)
                {
                    leafT = 0.25f;
                    Fx.Mote(transform.TransformPoint(new Vector3(Random.Range(-40f, 40f), Random.Range(9f, 14f), Random.Range(-20f, 50f))),
                        new Vector3(Random.Range(0.4f, 1.2f), Random.Range(-1.2f, -0.6f), Random.Range(-0.4f, 0.4f)),
                        C("f0d878"), C("d9a830"), 0.12f, 6f, 0.05f);
                }
            }
        }


        // ------------------------------------------------------------- os bichos

        private class Walker { public WorldMode.Critter c; public Rect area; }
        /// <summary>
        /// phase offsets each bird's bobbing and wingbeat so the flock doesn't move in unison.
        /// </summary>
        private class Bird { public Transform t, wl, wr; public float phase; }
        private class Fly { public Transform t, wl, wr; public Vector3 home; public float phase; }

        /// <summary>
        /// The Rect's x range maps to local x and its y range to local z, always on the ground (y =
        /// 0).
        /// </summary>
        private Vector3 RandIn(Rect r) => new Vector3(Random.Range(r.xMin, r.xMax), 0f, Random.Range(r.yMin, r.yMax));

        /// @brief Sete bichos da WorldMode pelos prados (só andam dentro do recorte do seu prado),
        /// um bando de pássaros cruzando o vão, borboletas nos jardins e um peixe nas lagoinhas.
        private void BuildCritters()
        {
            // Every critter is parented under this pivot.
            Transform animals = VoxelFactory.Pivot(transform, Vector3.zero, "Bichos");

            // cervos e coelhos, espalhados pelos prados
            for (int i = 0; i < 7; i++)
            {
                // With no meadows, no walkers are made.
                if (data.meadows.Count == 0) break;
                // Meadows are assigned round-robin, so with fewer than seven some meadows get
                // several critters.
                Rect prado = data.meadows[i % data.meadows.Count];
                // Traced over i: 0 and 3 become Deer, 1, 2 and 4 become Stag, and 5 and 6 are
                // overridden to Rabbit just below.
                WorldMode.CritterKind kind = i % 3 == 0 ? WorldMode.CritterKind.Deer : WorldMode.CritterKind.Stag;
                if (i >= 5) kind = WorldMode.CritterKind.Rabbit;
                Transform t = VoxelFactory.Pivot(animals, RandIn(prado), kind.ToString());
                Transform body = VoxelFactory.Pivot(t, Vector3.zero, "Body");
                WorldMode.Critter c = new WorldMode.Critter
                {
                    kind = kind, t = t, body = body, target = t.localPosition,
                    timer = Random.Range(1f, 5f), phase = Random.value * 10f,
                    speed = kind == WorldMode.CritterKind.Rabbit ? 2.4f : 1.5f,
                };
                if (kind == WorldMode.CritterKind.Rabbit) WorldMode.WildlifeModels.Rabbit(c, false);
                else WorldMode.WildlifeModels.Deer(c, i == 4);
                // Each critter starts with a random heading. target equals the start position, so
                // it stays put until its first timer runs out.
                t.localRotation = Quaternion.Euler(0f, Random.value * 360f, 0f);
                walkers.Add(new Walker { c = c, area = prado });
            }

            // bando de pássaros: seis, em formação em V
            for (int b = 0; b < 6; b++)
            {
                // Birds start hidden and only appear while a flock is crossing.
                Transform bird = VoxelFactory.Pivot(animals, Vector3.zero, "Passaro");
                VoxelFactory.Cube(bird, Vector3.zero, new Vector3(0.22f, 0.18f, 0.5f), C("8a93a1"), false, false, false);
                VoxelFactory.Cube(bird, new Vector3(0f, 0.04f, 0.3f), new Vector3(0.14f, 0.14f, 0.16f), C("2e323c"), false, false, false);
                Transform wl = VoxelFactory.Pivot(bird, new Vector3(-0.1f, 0.05f, 0f), "AsaE");
                Transform wr = VoxelFactory.Pivot(bird, new Vector3(0.1f, 0.05f, 0f), "AsaD");
                VoxelFactory.Cube(wl, new Vector3(-0.32f, 0f, 0f), new Vector3(0.64f, 0.04f, 0.26f), C("4a505c"), false, false, false);
                VoxelFactory.Cube(wr, new Vector3(0.32f, 0f, 0f), new Vector3(0.64f, 0.04f, 0.26f), C("4a505c"), false, false, false);
                bird.gameObject.SetActive(false);
                birds.Add(new Bird { t = bird, wl = wl, wr = wr, phase = b * 0.7f });
            }

            // borboletas dos jardins, uma cor para cada
            Color[] flores = { C("c9a0e8"), C("e8a0c0"), C("a0c8e8"), C("e8d878"), C("d8e8a0"), C("b8a8e8") };
            Vector3[] jardins = {
                new Vector3(-6f, 0f, -6f), new Vector3(5f, 0f, 4f), new Vector3(-24f, 0f, 20f),
                new Vector3(16f, 0f, 30f), new Vector3(-8f, 0f, 42f), new Vector3(8f, 0f, 44f),
                new Vector3(-30f, 0f, 52f), new Vector3(30f, 0f, 56f) };
            // There are eight gardens and six colors, so gardens 6 and 7 reuse the first two
            // colors through the modulo.
            for (int i = 0; i < jardins.Length; i++)
            {
                Transform bf = VoxelFactory.Pivot(animals, jardins[i] + Vector3.up * 1.2f, "Borboleta");
                Transform wl = VoxelFactory.Pivot(bf, Vector3.zero, "AsaE");
                Transform wr = VoxelFactory.Pivot(bf, Vector3.zero, "AsaD");
                Color cor = flores[i % flores.Length];
                VoxelFactory.Cube(wl, new Vector3(-0.09f, 0f, 0f), new Vector3(0.18f, 0.02f, 0.2f), cor, true, false, false, "v");
                VoxelFactory.Cube(wr, new Vector3(0.09f, 0f, 0f), new Vector3(0.18f, 0.02f, 0.2f), cor, true, false, false, "v");
                flies.Add(new Fly { t = bf, wl = wl, wr = wr, home = jardins[i], phase = i * 1.37f });
            }

            // um peixe por vez, saltando de margem a margem numa lagoinha
            fish = VoxelFactory.Pivot(animals, Vector3.zero, "Peixe");
            // The fish is hidden between jumps.
            VoxelFactory.Cube(fish, Vector3.zero, new Vector3(0.14f, 0.2f, 0.5f), C("9aa6b4"), false, false, false);
            VoxelFactory.Cube(fish, new Vector3(0f, 0f, -0.3f), new Vector3(0.04f, 0.22f, 0.14f), C("9aa6b4"), false, false, false);
            fish.gameObject.SetActive(false);
        }

        /// <summary>
        /// Each walker alternates between pausing and walking inside its own meadow. Both endpoints
        /// lie in the Rect, and a rectangle is convex, so the straight path never leaves it.
        /// </summary>
        private void UpdateWalkers(float t, float dt)
        {
            for (int i = 0; i < walkers.Count; i++)
            {
                WorldMode.Critter c = walkers[i].c;
                // Skips critters whose transform has been destroyed.
                if (c.t == null) continue;
                Vector3 p = c.t.localPosition;
                c.timer -= dt;
                if (c.timer <= 0f)
                {
                    // There is a 45% chance to pause for 5–10 s at the current spot. Otherwise the
                    // walker heads to a new random point for 4–8 s. A pause sets target to p, so
                    // it doesn't move.
                    bool pausa = Random.value < 0.45f;
                    c.timer = pausa ? Random.Range(5f, 10f) : Random.Range(4f, 8f);
                    c.target = pausa ? p : RandIn(walkers[i].area);
                }
                Vector3 to = c.target - p; to.y = 0f;
                // Within 0.3 units the walker counts as arrived and its walk animation stops.
                bool mexe = to.magnitude > 0.3f;
                if (mexe)
                {
                    // The step is capped by the remaining distance, so it never overshoots the
                    // target.
                    p += to.normalized * Mathf.Min(c.speed * dt, to.magnitude);
                    p.y = 0f; c.t.localPosition = p;
                    // vira suavemente para onde anda
                    c.t.localRotation = Quaternion.Slerp(c.t.localRotation, Quaternion.LookRotation(to.normalized), dt * 4f);
                }
                WorldMode.WildlifeModels.Animate(c, mexe, false, t, dt);
            }
        }

        /// @brief O bando cruza o vão em V de um lado ao outro, só de dia; ao fim da passagem
        /// some, e outro passa depois de uma espera.
        private void UpdateBirds(float t, float dt, float night)
        {
            // When the wait runs out at night, launch is held back until night drops to 0.4 or
            // below.
            if (flockT < 0f)
            {
                flockWait -= dt;
                if (flockWait > 0f || night > 0.4f) return;
                bool destro = Random.value < 0.5f;
                float y = Random.Range(24f, 34f);
                // entra por um lado, sai pelo outro, com leve subida ou descida
                flockFrom = new Vector3(destro ? -130f : 130f, y, Random.Range(30f, 80f));
                flockTo = new Vector3(destro ? 130f : -130f, y + Random.Range(-4f, 6f), flockFrom.z + Random.Range(-20f, 20f));
                flockDur = Random.Range(16f, 22f);
                flockT = 0f;
                for (int i = 0; i < birds.Count; i++) birds[i].t.gameObject.SetActive(true);
            }
            flockT += dt;
            // a can go slightly past 1 on the last frame. Lerp clamps it, and the check below ends
            // the pass.
            float a = flockT / flockDur;
            Vector3 dir = (flockTo - flockFrom).normalized;
            Vector3 lat = Vector3.Cross(Vector3.up, dir);
            for (int i = 0; i < birds.Count; i++)
            {
                Bird b = birds[i];
                // Bird 0 leads at the tip. Birds 1 and 2 form row 1, 3 and 4 row 2, and 5 row 3.
                // Odd indices go left and even go right, each row 1.6 back and 1.4 out per row,
                // which makes the V.
                int camada = (i + 1) / 2;
                float side = i == 0 ? 0f : (i % 2 == 0 ? 1f : -1f);
                Vector3 desloc = -dir * camada * 1.6f + lat * side * camada * 1.4f + Vector3.up * Mathf.Sin(t * 1.3f + b.phase) * 0.4f;
                b.t.localPosition = Vector3.Lerp(flockFrom, flockTo, a) + desloc;
                b.t.localRotation = Quaternion.LookRotation(dir);
                // Wings swing ±35° in mirror image.
                float bate = Mathf.Sin(t * 9f + b.phase) * 35f;
                b.wl.localRotation = Quaternion.Euler(0f, 0f, bate);
                b.wr.localRotation = Quaternion.Euler(0f, 0f, -bate);
            }
            if (a >= 1f)
            {
                // fim da passagem: some e espera o próximo bando
                flockT = -1f;
                flockWait = Random.Range(8f, 16f);
                for (int i = 0; i < birds.Count; i++) birds[i].t.gameObject.SetActive(false);
            }
        }

        /// @brief Borboletas de dia: rondam devagar o próprio jardim; somem à noite.
        private void UpdateFlies(float t, float dt, float night)
        {
            // Butterflies use a 0.5 night threshold, unlike the 0.4 of the birds.
            bool acende = night < 0.5f;
            for (int i = 0; i < flies.Count; i++)
            {
                Fly f = flies[i];
                // Toggles only on a change, not every frame.
                if (f.t.gameObject.activeSelf != acende) f.t.gameObject.SetActive(acende);
                if (!acende) continue;
                float u = t * 0.5f + f.phase;
                // Traces a closed loop around home: x within about ±2.8, y between 0.6 and 1.6,
                // and z within ±2. The 1.2 offset given at creation is overwritten on the first
                // frame.
                Vector3 target = f.home + new Vector3(Mathf.Sin(u) * 2.2f + Mathf.Sin(u * 2.3f) * 0.6f,
                    1.1f + Mathf.Sin(u * 1.7f) * 0.5f, Mathf.Cos(u * 0.8f) * 2f);
                Vector3 was = f.t.localPosition;
                f.t.localPosition = target;
                Vector3 dir = target - was; dir.y = 0f;
                // Heading comes from the last frame's horizontal movement and is skipped when the
                // butterfly barely moved.
                if (dir.sqrMagnitude > 1e-6f) f.t.localRotation = Quaternion.LookRotation(dir.normalized);
                float bate = Mathf.Sin(t * 18f + f.phase) * 60f;
                f.wl.localRotation = Quaternion.Euler(0f, 0f, bate);
                f.wr.localRotation = Quaternion.Euler(0f, 0f, -bate);
            }
        }

        /// @brief Um peixe por vez salta sobre uma lagoinha sorteada, de um lado ao outro.
        private void UpdateFish(float dt)
        {
            // With no ponds, no fish ever jumps.
            if (fish == null || data.ponds.Count == 0) return;
            if (fishT < 0f)
            {
                fishWait -= dt;
                if (fishWait > 0f) return;
                Vector4 lago = data.ponds[Random.Range(0, data.ponds.Count)];
                Vector3 c = new Vector3(lago.x, lago.y, lago.z);
                // The endpoints sit ±0.5·raio from the centre, so the jump length is 0.45·w. For
                // example, w=6 gives 2.7 units.
                float ang = Random.value * Mathf.PI * 2f, raio = lago.w * 0.45f;
                Vector3 dir = new Vector3(Mathf.Cos(ang), 0f, Mathf.Sin(ang));
                fishA = c - dir * raio * 0.5f;
                fishB = c + dir * raio * 0.5f;
                fishT = 0f;
                fish.gameObject.SetActive(true);
                Splash(fishA);
            }
            // Each jump lasts 0.85 s.
            fishT += dt / 0.85f;
            float a = Mathf.Clamp01(fishT);
            // The arc peaks 1.3 above the straight line at mid-jump.
            Vector3 pos = Vector3.Lerp(fishA, fishB, a) + Vector3.up * Mathf.Sin(a * Mathf.PI) * 1.3f;
            // The vertical part runs from +4 at the start to -4 at the end, so the fish leaves
            // nose-up and enters nose-down.
            Vector3 dirF = (fishB - fishA) + Vector3.up * Mathf.Cos(a * Mathf.PI) * 4f;
            fish.localPosition = pos;
            if (dirF.sqrMagnitude > 1e-4f) fish.localRotation = Quaternion.LookRotation(dirF.normalized);
            // After the landing splash, the fish hides and the next jump waits 3–7 s.
            if (fishT >= 1f) { Splash(fishB); fish.gameObject.SetActive(false); fishT = -1f; fishWait = Random.Range(3f, 7f); }
        }

        private void Splash(Vector3 local)
        {
            if (Fx.I == null) return;
            // Effects need world space, so the local point is transformed first.
            Vector3 w = transform.TransformPoint(local);
            using (NetSync.Scope local2 = NetSync.Local())
            {
                Fx.Burst(w, new Color(0.75f, 0.92f, 1f), 10, 2.5f, 0.07f, 0.45f, 9f, 0.8f);
                Fx.Ring(w, 0.2f, new Color(0.8f, 0.95f, 1f, 0.8f), 12, 1.6f, 0.02f, 0.08f, 0.5f);
            }
        }
    }
}
