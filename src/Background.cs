/*
 * Drives the scene's sky, sun, ambient light, fog and weather, and builds decorative scenery
 * around the arena. Build must run first. It creates the directional light, a skybox material,
 * floating islands and clouds, the rain and snow particle systems and a SkyDome. Every frame,
 * Update calls UpdateVisuals. That call advances time of day and weather in world mode, derives
 * night and dusk factors, then writes fog, sky tint, exposure, sun and ambient colours as a chain
 * of lerps where each later layer (underground, celestial, elf night, underwater) blends over what
 * earlier steps wrote. Weather targets come from a local random timer, debug overrides,
 * ForceWeather, or ApplyServerWorld once server values arrive.
 */
using UnityEngine;
using UnityEngine.Rendering;
using System.Collections.Generic;

namespace SelvaNex
{
    /// <summary>
    /// Awake stores the instance in the static I, so a later instance replaces an earlier one
    /// there.
    /// </summary>
    public class Background : MonoBehaviour
    {
        /// <summary>
        /// Smoothed world-mode fog distances; a value of zero counts as unset, so the first
        /// world-mode frame snaps to the target instead of easing up from zero.
        /// </summary>
        private float fogS, fogE;
        public static Background I;
        private Light sun;
        /// <summary>
        /// Multiplies the world-mode fog distance targets before the 260 and 80 minimums are
        /// applied.
        /// </summary>
        public float fogScale = 1f;
        private Material sky;
        private float baseExposure = 1.15f;
        /// <summary>
        /// Set to 1 by each scenery bolt and decayed at 4 per second; it adds to sky exposure, sun
        /// intensity and ambient equator brightness.
        /// </summary>
        private float skyFlash;
        /// <summary>
        /// Countdown to the next scenery lightning check; the first check comes 3 seconds after
        /// start.
        /// </summary>
        private float boltTimer = 3f;
        private float petalTimer;
        /// <summary>
        /// Externally supplied storm amount, clamped to 0..1 by SetStormLevel and combined by max
        /// with the mood and weather storm values.
        /// </summary>
        private float stormLevel;
        private Transform islandRoot, cloudRoot;
        /// <summary>
        /// Parallel to cloudSpeed: index i in both lists refers to the same cloud.
        /// </summary>
        private readonly List<Transform> clouds = new List<Transform>();
        private readonly List<float> cloudSpeed = new List<float>();
        private Color ambientBase = VoxelFactory.Hex("5e6890");
        private Color sunBase = VoxelFactory.Hex("ffd9b0");
        public bool worldMode;
        public Vector3 center = Vector3.zero;
        public bool petals = true;
        /// <summary>
        /// Mood targets set by SetMood; the cur* copies ease toward them each frame.
        /// </summary>
        private Color moodFog = ArenaFog, moodTint = ArenaTint;
        private Color curFog = ArenaFog, curTint = ArenaTint;
        /// <summary>
        /// moodStorm is the SetMood target and curMoodStorm its eased value, which feeds both the
        /// lightning chance and the overall storm mix.
        /// </summary>
        private float moodStorm, curMoodStorm;
        /// <summary>
        /// Kept in [0,1) by the modulo in UpdateWeather; advanced only in world mode while not
        /// paused.
        /// </summary>
        public float timeOfDay = 0.32f; // 0=midnight 0.25=sunrise 0.5=noon 0.75=sunset
        /// <summary>
        /// Length of a full day in scaled seconds: 60 seconds advance timeOfDay by 0.05, which is 1
        /// hour 12 minutes on ClockText.
        /// </summary>
        public const float DayLength = 1200f;
        /// <summary>
        /// Seconds until the natural weather cycle flips between a dry spell and a rain spell;
        /// large values park the cycle.
        /// </summary>
        private float weatherTimer = 240f;
        public bool noRain;
        /// <summary>
        /// 0..1 dryness. It scales rain and storm targets by (1 - dryK), and above 0.5 it lets
        /// falling rain fade at 0.3 per second instead of 0.08.
        /// </summary>
        public float dryK;
        public bool underground;
        /// <summary>
        /// Used as the underground fog colour only when its alpha exceeds 0.01; otherwise a fixed
        /// dark colour is used.
        /// </summary>
        public Color underFog = Color.clear;
        /// <summary>
        /// Current eased rain and storm levels; rainTarget and stormTarget are what they move
        /// toward.
        /// </summary>
        private float weatherRain, weatherStorm;
        private float rainTarget, stormTarget;
        /// <summary>
        /// Eased 0..1 underground blend, moving at 2 per second, so a full switch takes half a
        /// second.
        /// </summary>
        private float curUnder;
        /// <summary>
        /// underwater is the target for curWater, which eases at 3 per second; underDepth picks the
        /// water fog colour and shortens the fog end distance.
        /// </summary>
        public float underwater; public float underDepth; private float curWater;
        public int debugWeather = -1; // -1 自然 / 0 晴 / 1 雨 / 2 雷雨 / 3 雪
        private ParticleSystem rainPs;
        /// <summary>
        /// Emission module handle kept so UpdateWeather can rewrite the rain rate each frame.
        /// </summary>
        private ParticleSystem.EmissionModule rainEm;

        // 区域天气
        public float regionSnow, regionDust, regionCold, regionSwamp;
        /// <summary>
        /// Eased snow and dust amounts; both move at 0.25 per second, so a full fade takes 4
        /// seconds.
        /// </summary>
        private float curSnow, curDust;
        /// <summary>
        /// Countdown between dust mote spawns while dust is active.
        /// </summary>
        private float dustTimer;
        private ParticleSystem snowPs;
        private ParticleSystem.EmissionModule snowEm;
        private SkyDome dome;

        // 沼泽「雾障」
        private Transform[] mist;
        /// <summary>
        /// Shared by all mist quads, so setting its colour once per frame recolours every quad.
        /// </summary>
        private Material mistMat;
        /// <summary>
        /// Per-quad drift speed, indexed like mist.
        /// </summary>
        private float[] mistSpd;

        /// <summary>
        /// Fixed blend targets; the arena fog and tint pair is also the mood restored when world
        /// mode turns off.
        /// </summary>
        private static readonly Color ArenaFog = VoxelFactory.Hex("c58fb3");
        private static readonly Color ArenaTint = VoxelFactory.Hex("8f7ad6");
        private static readonly Color NightFog = VoxelFactory.Hex("0b1026");
        private static readonly Color NightTint = VoxelFactory.Hex("0a0f2a");
        private static readonly Color MoonCol = VoxelFactory.Hex("8eaaff");
        private static readonly Color DuskCol = VoxelFactory.Hex("ff9a5a");
        /// <summary>
        /// Elf night palette, blended in by curElf times night, above ground only.
        /// </summary>
        private static readonly Color ElfNightEq = new Color(0.16f, 0.24f, 0.42f);
        private static readonly Color ElfNightSky = new Color(0.18f, 0.28f, 0.52f);
        private static readonly Color ElfNightGround = new Color(0.1f, 0.14f, 0.24f);
        private static readonly Color ElfNightFog = new Color(0.086f, 0.14f, 0.29f);
        /// <summary>
        /// Last night factor computed by UpdateVisuals, 0 by day to 1 at full night.
        /// </summary>
        public float Night { get; private set; }
        public float Rain => weatherRain;
        public float WeatherStorm => weatherStorm;

        public bool serverWeather; // 联机：天气/时间跟随服主
        /// <summary>
        /// Last raw server time of day; -1 means none has arrived yet, and then SetDebugTime stores
        /// no offset.
        /// </summary>
        private float serverTod = -1f;
        /// <summary>
        /// Wrapped offset added to every incoming server time, so a debug time shift survives
        /// server updates.
        /// </summary>
        public float debugTodOffset;
        /// <summary>
        /// Target for curCel; while it eases toward 1, ambient and sun colours are pulled toward a
        /// fixed daytime set, scaled down at night.
        /// </summary>
        public bool celestial;
        private float curCel;
        /// <summary>
        /// Target for curElf, clamped to 0..1 and eased at 0.35 per second.
        /// </summary>
        public float elfNight;
        private float curElf;
        /// <summary>
        /// While true, UpdateWeather is skipped, so time of day and weather freeze while visuals
        /// keep updating.
        /// </summary>
        public bool paused;
        /// <summary>
        /// Scales sun intensity and the ambient brightness factor.
        /// </summary>
        public float sunScale = 1f;

        /// <summary>
        /// Fixed time of day for each homeSky index; indexes 2 and 3 count as night for HomeNight,
        /// and index 3 also sends full cold to the dome.
        /// </summary>
        public static readonly float[] HomeSkyTod = {0.42f, 0.728f, 0f, 0.02f, 0.272f};
        /// <summary>
        /// -1 or any index outside HomeSkyTod leaves the real clock in control.
        /// </summary>
        public int homeSky = -1;

        /// <summary>
        /// Outside world mode, a value of 0 or more turns on the menu sky, and the value itself is
        /// the night target.
        /// </summary>
        public int menuSky = -1;
        /// <summary>
        /// Eased menu night value; -1 means unset, so the first menu frame snaps to menuSky.
        /// </summary>
        private float menuNight = -1f;
        /// <summary>
        /// Remembers whether the dome was last shown for the menu, so SetActive runs only when
        /// menuDay changes.
        /// </summary>
        private bool menuDome;
        public Vector3 menuCenter;

        public string ClockText
        {
            get
            {
                // timeOfDay 0.32 gives floor(460.8) = 460 minutes, shown as "07:40"; the modulo
                // turns a value of exactly 1 into 00:00.
                int minutes = Mathf.FloorToInt(timeOfDay * 24f * 60f) % 1440;
                return (minutes / 60).ToString("00") + ":" + (minutes % 60).ToString("00");
            }
        }

        /// <summary>
        /// True once eased rain passes 0.3; because rain ramps at 0.08 per second, this happens
        /// about 3.75 seconds after rain starts rising from zero.
        /// </summary>
        public bool IsRaining => weatherRain > 0.3f;

        void Awake() { I = this; }

        /// <summary>
        /// Creates every object the per-frame code works on; the camera only gets its clear flags
        /// and, without a skybox, a background colour.
        /// </summary>
        public void Build(Camera cam)
        {
            sun = new GameObject("Sun").AddComponent<Light>();
            sun.transform.SetParent(transform, false);
            sun.type = LightType.Directional;
            // The fixed arena sun angle, also restored by SetWorldMode(false) and held by
            // UpdateVisuals outside world mode.
            sun.transform.rotation = Quaternion.Euler(48f, -35f, 0f);
            sun.color = sunBase;
            sun.intensity = 1.25f;
            // 真阴影
            sun.shadows = LightShadows.Soft;
            sun.shadowStrength = 0.75f;
            sun.shadowBias = 0.04f;
            sun.shadowNormalBias = 0.35f;

            RenderSettings.ambientMode = AmbientMode.Trilight;
            RenderSettings.ambientSkyColor = VoxelFactory.Hex("8d7fc0");
            RenderSettings.ambientEquatorColor = ambientBase;
            RenderSettings.ambientGroundColor = VoxelFactory.Hex("2c2440");
            RenderSettings.fog = true;
            RenderSettings.fogMode = FogMode.Linear;
            RenderSettings.fogColor = VoxelFactory.Hex("c58fb3");
            RenderSettings.fogStartDistance = 45f;
            RenderSettings.fogEndDistance = 140f;

            // The loaded material is copied with new Material so that runtime SetFloat and
            // SetColor calls change the copy, not the asset. If no asset exists, the built-in
            // procedural skybox shader is used instead.
            sky = Resources.Load<Material>("AV_Sky");
            if (sky == null)
            {
                var shader = Shader.Find("Skybox/Procedural");
                if (shader != null) sky = new Material(shader);
            }
            else sky = new Material(sky);

            if (sky != null)
            {
                // SetF and SetC skip any property the shader lacks, so a sky shader missing some
                // of these names still works.
                SetF("_SunSize", 0.06f); SetF("_SunSizeConvergence", 4f); SetF("_AtmosphereThickness", 0.85f);
                SetC("_SkyTint", VoxelFactory.Hex("8f7ad6")); SetC("_GroundColor", VoxelFactory.Hex("3b2d55"));
                SetF("_Exposure", baseExposure);
                RenderSettings.skybox = sky;
                RenderSettings.sun = sun;
                cam.clearFlags = CameraClearFlags.Skybox;
            }
            else
            {
                // Without any sky material, the camera clears to a flat colour, and UpdateVisuals
                // skips every sky update.
                cam.clearFlags = CameraClearFlags.SolidColor;
                cam.backgroundColor = VoxelFactory.Hex("6b5aa6");
            }

            // The roots must exist before BuildIslands and BuildClouds parent to them;
            // SetWorldMode hides both in world mode.
            islandRoot = VoxelFactory.Pivot(transform, Vector3.zero, "Islands");
            cloudRoot = VoxelFactory.Pivot(transform, Vector3.zero, "Clouds");
            BuildIslands();
            BuildClouds();
            BuildRain();
            BuildSnow();
            // The dome starts in whatever active state SkyDome.Build leaves it in; SetWorldMode
            // and UpdateVisuals toggle it afterwards.
            dome = gameObject.AddComponent<SkyDome>();
            dome.Build(transform);
        }

        /// <summary>
        /// The emitter keeps playing at all times with an emission rate of 0; UpdateRegionWeather
        /// raises the rate from curSnow.
        /// </summary>
        void BuildSnow()
        {
            var go = new GameObject("Snow");
            go.transform.SetParent(transform, false);
            snowPs = go.AddComponent<ParticleSystem>();
            // The new system is stopped and cleared so it is configured while idle; Play at the
            // end starts it with the final settings.
            snowPs.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            var main = snowPs.main;
            main.loop = true; main.startLifetime = 7f; main.startSpeed = 0;
            main.startSize = new ParticleSystem.MinMaxCurve(0.07f, 0.16f);
            main.startColor = new Color(1f, 1f, 1f, 0.9f);
            // World simulation space keeps fallen flakes in place while the emitter follows center
            // each frame.
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            main.maxParticles = 2500;
            var vel = snowPs.velocityOverLifetime;
            vel.enabled = true; vel.space = ParticleSystemSimulationSpace.World;
            vel.x = new ParticleSystem.MinMaxCurve(0.4f, 1.6f);
            vel.y = new ParticleSystem.MinMaxCurve(-2.6f, -1.6f);
            vel.z = new ParticleSystem.MinMaxCurve(-0.6f, 0.6f);
            var noise = snowPs.noise;
            noise.enabled = true; noise.strength = 0.6f; noise.frequency = 0.4f;
            var shape = snowPs.shape; shape.enabled = true;
            shape.shapeType = ParticleSystemShapeType.Box; shape.scale = new Vector3(70f, 1f, 70f);
            // No flakes are emitted until the weather raises this rate.
            snowEm = snowPs.emission; snowEm.rateOverTime = 0;
            var rend = go.GetComponent<ParticleSystemRenderer>();
            rend.renderMode = ParticleSystemRenderMode.Billboard;
            var sh = Shader.Find("Sprites/Default");
            if (sh != null) rend.sharedMaterial = new Material(sh);
            rend.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            rend.receiveShadows = false;
            snowPs.Play();
        }

        /// <summary>
        /// Snow and dust only count in world mode above ground; elsewhere both ease back to zero.
        /// Debug weather 3 forces full snow, any other debug value from 0 to 2 forces none, and -1
        /// uses regionSnow. For example, curSnow 0.5 emits 210 flakes per second.
        /// </summary>
        void UpdateRegionWeather(float dt, float night)
        {
            bool out_ = worldMode && !underground;
            float wantSnow = debugWeather == 3 ? 1f : debugWeather >= 0 ? 0f : regionSnow;
            curSnow = Mathf.MoveTowards(curSnow, out_ ? wantSnow : 0f, dt * 0.25f);
            curDust = Mathf.MoveTowards(curDust, out_ ? regionDust : 0f, dt * 0.25f);
            if (snowPs != null)
            {
                // The emitter sits 4 units toward -x from center, which offsets the flakes'
                // positive x drift.
                snowPs.transform.position = center + new Vector3(-4f, 16f, 0f);
                snowEm.rateOverTime = curSnow * 420f;
            }
            // Below 0.05, dust spawns nothing and dustTimer stops counting down.
            if (curDust > 0.05f)
            {
                dustTimer -= dt;
                if (dustTimer <= 0)
                {
                    // At most one spawn per frame, and at most about 25 per second; a frame longer
                    // than 0.04 seconds still spawns only once.
                    dustTimer = 0.04f;
                    var sand = Random.value < 0.5f ? VoxelFactory.Hex("e8c49a") : VoxelFactory.Hex("d9a873");
                    // Motes start between -34 and 4 on x and move at 5 to 9 units per second
                    // toward +x, so they sweep across the area around center.
                    Fx.Mote(center + new Vector3(Random.Range(-34f, 4f), Random.Range(0.3f, 4f), Random.Range(-26f, 26f)),
                        new Vector3(Random.Range(5f, 9f), Random.Range(-0.2f, 0.6f), Random.Range(-1f, 1f)),
                        new Color(sand.r, sand.g, sand.b, 0.55f * curDust), new Color(sand.r, sand.g, sand.b, 0),
                        Random.Range(0.05f, 0.12f), Random.Range(2.5f, 4f));
                    // 白天沙尘把太阳吹成一团昏黄
                    if (night < 0.3f && Random.value < 0.6f)
                        Fx.Mote(center + new Vector3(Random.Range(-18f, 18f), Random.Range(0.1f, 0.6f), Random.Range(-14f, 14f)),
                            new Vector3(Random.Range(-0.3f, 0.3f), Random.Range(1.2f, 2.2f), 0),
                            new Color(1f, 0.95f, 0.85f, 0.18f * curDust), new Color(1f, 0.85f, 0.6f, 0), Random.Range(0.25f, 0.5f), Random.Range(1.2f, 2f));
                    // At about 25 spawns per second, a chance of 0.006 gives roughly 0.15 dust
                    // devils per second, or one every 6 to 7 seconds on average.
                    if (Random.value < 0.006f)
                        StartCoroutine(DustDevil(center + new Vector3(Random.Range(-25f, 25f), 0, Random.Range(-20f, 20f))));
                }
            }
        }

        /// <summary>
        /// Builds a white texture whose alpha falls off radially: pixel centres map to -1..1, and
        /// alpha is (1 - distance) raised to power, clamped so corners are 0. Higher power gives a
        /// tighter core; for size 64, the centre pixels are near alpha 1.
        /// </summary>
        static Texture2D SoftTex(int size, float power)
        {
            var t = new Texture2D(size, size, TextureFormat.RGBA32, false)
            { wrapMode = TextureWrapMode.Clamp, hideFlags = HideFlags.HideAndDontSave };
            var c = new Color[size * size];
            for (int y = 0; y < size; y++) for (int x = 0; x < size; x++)
            {
                float nx = (x + 0.5f) / size * 2f - 1f, ny = (y + 0.5f) / size * 2f - 1f;
                float d = Mathf.Pow(Mathf.Clamp01(1f - Mathf.Sqrt(nx * nx + ny * ny)), power);
                c[y * size + x] = new Color(1, 1, 1, d);
            }
            t.SetPixels(c); t.Apply();
            return t;
        }

        /// <summary>
        /// Lazily builds 16 flat quads the first time swamp strength passes 0.01, and never builds
        /// them again. If the shader cannot be found, it returns without building and tries again
        /// next frame.
        /// </summary>
        void UpdateSwampMist(float dt, float night)
        {
            float strength = worldMode && !underground ? regionSwamp : 0f;
            // Nothing is allocated while mist has never been needed.
            if (mist == null && strength <= 0.01f) return;
            if (mist == null)
            {
                var sh = Shader.Find("Sprites/Default"); if (sh == null) return;
                mistMat = new Material(sh) { mainTexture = SoftTex(64, 1.6f) };
                mist = new Transform[16]; mistSpd = new float[16];
                var root = VoxelFactory.Pivot(transform, Vector3.zero, "SwampMist");
                for (int i = 0; i < mist.Length; i++)
                {
                    var q = GameObject.CreatePrimitive(PrimitiveType.Quad);
                    Destroy(q.GetComponent<Collider>()); q.name = "Mist";
                    q.transform.SetParent(root, false);
                    var mr = q.GetComponent<MeshRenderer>();
                    mr.sharedMaterial = mistMat;
                    mr.shadowCastingMode = ShadowCastingMode.Off; mr.receiveShadows = false;
                    mist[i] = q.transform; mistSpd[i] = Random.Range(0.4f, 1.1f);
                    PlaceMist(i, true);
                }
            }
            // The colour moves from pale to dark with night; alpha is 0.13 times strength, so even
            // full swamp mist stays faint.
            var col = Color.Lerp(new Color(0.78f, 0.86f, 0.74f), new Color(0.35f, 0.42f, 0.5f), night);
            col.a = 0.13f * strength;
            mistMat.color = col;
            bool want = strength > 0.01f;
            for (int i = 0; i < mist.Length; i++)
            {
                // SetActive is called only when the state changes, not every frame.
                if (mist[i].gameObject.activeSelf != want) mist[i].gameObject.SetActive(want);
                if (!want) continue;
                mist[i].position += new Vector3(mistSpd[i], 0, mistSpd[i] * 0.3f) * dt;
                // Compared as squared distance against 46 squared; a quad that drifts beyond 46
                // units of center is respawned at the edge ring.
                if ((mist[i].position - center).sqrMagnitude > 46f * 46f) PlaceMist(i, false);
            }
        }

        /// <summary>
        /// With anywhere true, the quad lands inside a 40-unit disc, used for the first placement.
        /// Otherwise it lands about 38 units out in a random direction with up to 6 units of
        /// jitter, so respawns happen near the edge, not in view at center.
        /// </summary>
        void PlaceMist(int i, bool anywhere)
        {
            var rnd = anywhere ? Random.insideUnitCircle * 40f
                : -Random.insideUnitCircle.normalized * 38f + Random.insideUnitCircle * 6f;
            Vector3 p = center + new Vector3(rnd.x, 0, rnd.y);
            // Uses the GroundAt delegate when one is assigned; otherwise it falls back to center
            // height.
            float ground = GameBounds.GroundAt != null ? GameBounds.GroundAt(p.x, p.z) : center.y;
            p.y = ground + Random.Range(0.4f, 1.4f);
            mist[i].position = p;
            // A 90 degree pitch lays the quad flat, and a random yaw stops copies from lining up.
            mist[i].rotation = Quaternion.Euler(90f, Random.Range(0f, 360f), 0);
            mist[i].localScale = Vector3.one * Random.Range(10f, 18f);
        }

        /// <summary>
        /// 90 steps 0.03 seconds apart, about 2.7 seconds or longer depending on frame timing.
        /// Height cycles through 0 to 7.25 every 30 steps, and the radius widens with height (0.4
        /// up to about 2.2). Each mote moves along the circle's tangent and upward, while the base
        /// drifts 4.5 units on x over the run.
        /// </summary>
        System.Collections.IEnumerator DustDevil(Vector3 at)
        {
            var sand = VoxelFactory.Hex("e2b98a");
            for (int s = 0; s < 90; s++)
            {
                float ang = s * 0.7f, h = (s % 30) * 0.25f;
                var p = at + new Vector3(Mathf.Cos(ang) * (0.4f + h * 0.25f), h, Mathf.Sin(ang) * (0.4f + h * 0.25f));
                // Coroutine steps resume after Update has returned, outside Update's NetSync.Local
                // scope, so each spawn opens that scope again.
                using (NetSync.Local())
                    Fx.Mote(p, new Vector3(-Mathf.Sin(ang), 0.8f, Mathf.Cos(ang)) * 2f,
                        new Color(sand.r, sand.g, sand.b, 0.6f), new Color(sand.r, sand.g, sand.b, 0), 0.12f, 1.2f);
                at += new Vector3(0.05f, 0, 0.02f);
                yield return new WaitForSeconds(0.03f);
            }
        }

        /// <summary>
        /// Raindrops are stretched 0.05 by 0.9 billboards; the emission rate stays 0 until
        /// UpdateWeather sets it from weatherRain.
        /// </summary>
        void BuildRain()
        {
            var go = new GameObject("Rain");
            go.transform.SetParent(transform, false);
            rainPs = go.AddComponent<ParticleSystem>();
            rainPs.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            var main = rainPs.main;
            main.loop = true; main.startLifetime = 1.1f; main.startSpeed = 0;
            main.startSize3D = true; main.startSizeX = 0.05f; main.startSizeY = 0.9f; main.startSizeZ = 0.05f;
            main.startColor = new Color(0.75f, 0.85f, 1f, 0.5f);
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            main.maxParticles = 3000;
            main.useUnscaledTime = false;

            var vel = rainPs.velocityOverLifetime;
            vel.enabled = true;
            vel.space = ParticleSystemSimulationSpace.World;
            // Drops fall at a constant 26 units per second for 1.1 seconds, about 28.6 units, so
            // from 18 above center they reach about 10 units below it.
            vel.x = new ParticleSystem.MinMaxCurve(1.5f); vel.y = new ParticleSystem.MinMaxCurve(-26f); vel.z = new ParticleSystem.MinMaxCurve(0.5f);

            var shape = rainPs.shape;
            shape.enabled = true;
            shape.shapeType = ParticleSystemShapeType.Box;
            shape.scale = new Vector3(60f, 1f, 60f);

            rainEm = rainPs.emission;
            rainEm.rateOverTime = 0;

            var rend = go.GetComponent<ParticleSystemRenderer>();
            rend.renderMode = ParticleSystemRenderMode.Billboard;
            var sh = Shader.Find("Sprites/Default");
            if (sh != null) { var m = new Material(sh); rend.sharedMaterial = m; }
            rend.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            rend.receiveShadows = false;
            rainPs.Play();
        }

        /// <summary>
        /// Receives scaled deltaTime, unlike the unscaled visuals, so time scale affects the clock
        /// and weather but not cloud or petal motion.
        /// </summary>
        void UpdateWeather(float dt)
        {
            // Advances by dt / 1200 and wraps at 1.
            timeOfDay = (timeOfDay + dt / DayLength) % 1f;

            weatherTimer -= dt;
            // Alternates between a dry spell of 240 to 480 seconds and a rain spell of 90 to 180
            // seconds, with a 30% chance the rain spell is also a storm at 0.7. Once server
            // weather is set, the timer still counts down but never flips anything.
            if (weatherTimer <= 0 && !serverWeather)
            {
                if (rainTarget > 0) { rainTarget = 0; stormTarget = 0; weatherTimer = Random.Range(240f, 480f); }
                else { rainTarget = Random.Range(0.55f, 1f); stormTarget = Random.value < 0.3f ? 0.7f : 0f; weatherTimer = Random.Range(90f, 180f); }
            }
            // Example: rainTarget 0.8 with dryK 0.4 gives 0.48; noRain or underground force 0.
            float wantRain = noRain || underground ? 0f : rainTarget * (1f - Mathf.Clamp01(dryK));
            // At 0.08 per second, rain takes 12.5 seconds to go from 0 to 1.
            weatherRain = Mathf.MoveTowards(weatherRain, wantRain, dt * (dryK > 0.5f && wantRain < weatherRain ? 0.3f : 0.08f));
            weatherStorm = Mathf.MoveTowards(weatherStorm, noRain || underground ? 0f : stormTarget * (1f - Mathf.Clamp01(dryK)), dt * 0.08f);
            if (rainPs != null)
            {
                rainPs.transform.position = center + new Vector3(-6f, 18f, 0f);
                // Full rain emits 2200 drops per second, times the graphics preference scale.
                rainEm.rateOverTime = weatherRain * 2200f * GfxPrefs.RainScale;
            }
            Sfx.SetRain(weatherRain);
        }

        /// 调试：-1 自然 / 0 晴 / 1 雨 / 2 雷雨 / 3 雪，强行覆盖
        public void SetDebugWeather(int w)
        {
            // Negative values return to the natural cycle: targets clear and a fresh dry spell of
            // 120 to 240 seconds starts, except under server weather, where only the flag changes.
            // Values 0 to 3 set fixed targets. Value 3 leaves rain and storm at 0, and
            // UpdateRegionWeather turns it into full snow.
            debugWeather = w;
            if (w < 0)
            {
                if (!serverWeather) { rainTarget = stormTarget = 0; weatherTimer = Random.Range(120f, 240f); }
                return;
            }
            rainTarget = w == 1 || w == 2 ? 0.9f : 0f;
            stormTarget = w == 2 ? 0.75f : 0f;
            // A timer this long parks the natural cycle, so the override holds.
            weatherTimer = 999999f;
        }

        /// 调试：把时间拨到 0..1（0 子夜 / 0.25 清晨 / 0.5 正午 / 0.75 黄昏）。
        /// 联机时保留相对服务器时间的「偏移」；传负数清掉偏移。
        public void SetDebugTime(float tod)
        {
            // A negative value clears the offset and, once a server time is known, snaps straight
            // back to it.
            if (tod < 0) { debugTodOffset = 0f; if (serverWeather && serverTod >= 0) timeOfDay = serverTod; return; }
            timeOfDay = Mathf.Repeat(tod, 1f);
            // The offset is stored wrapped: with the server at 0.9 and a requested 0.1,
            // Repeat(-0.8, 1) stores 0.2, which ApplyServerWorld adds to later server times.
            debugTodOffset = serverWeather && serverTod >= 0 ? Mathf.Repeat(timeOfDay - serverTod, 1f) : 0f;
        }

        /// 联机：天气/时间以服主为准
        public void ApplyServerWorld(float tod, float rain, float storm)
        {
            // Setting this stops the local timer from changing weather.
            serverWeather = true;
            serverTod = tod;
            tod = Mathf.Repeat(tod + debugTodOffset, 1f);
            // While a debug weather is set, local targets win over the server's values.
            if (debugWeather >= 0) { rain = rainTarget; storm = stormTarget; }
            // Circular difference in fractions of a day: server 0.999 against local 0.001 is only
            // 0.002 apart, so there is no snap. Beyond 0.004 (about 4.8 scaled seconds), the local
            // clock jumps to the server time; otherwise it keeps running smoothly.
            float d = Mathf.Abs(Mathf.DeltaAngle(tod * 360f, timeOfDay * 360f)) / 360f;
            if (d > 0.004f) timeOfDay = tod;
            rainTarget = rain; stormTarget = storm; weatherTimer = 999f;
        }

        public void ForceWeather(bool rain, bool storm)
        {
            // Sets targets that the eased levels then move toward; the timer then gives 150
            // seconds for forced rain or 300 for dry before the natural cycle flips again, unless
            // server weather is active.
            rainTarget = rain ? 0.9f : 0f;
            stormTarget = storm ? 0.75f : 0f;
            weatherTimer = rain ? 150f : 300f;
        }

        /// <summary>
        /// Besides toggling scenery and dome, leaving world mode clears weather, debug overrides,
        /// center and mood and resets the sun angle, so the arena starts each time from the same
        /// state.
        /// </summary>
        public void SetWorldMode(bool on)
        {
            worldMode = on;
            if (dome != null) dome.SetActive(on);
            menuDome = false;
            if (islandRoot) islandRoot.gameObject.SetActive(!on);
            if (cloudRoot) cloudRoot.gameObject.SetActive(!on);
            // These fog distances only hold outside world mode; in world mode, UpdateVisuals
            // rewrites them every frame from fogS and fogE.
            RenderSettings.fogStartDistance = on ? 68f : 45f;
            RenderSettings.fogEndDistance = on ? 185f : 140f;
            if (!on)
            {
                underground = false; noRain = false; debugWeather = -1; debugTodOffset = 0f;
                weatherRain = weatherStorm = rainTarget = stormTarget = 0f;
                if (rainPs != null) rainEm.rateOverTime = 0;
                Sfx.SetRain(0f);
                Night = 0f;
                if (sun != null) sun.transform.rotation = Quaternion.Euler(48f, -35f, 0f);
                center = Vector3.zero; petals = true;
                SetMood(ArenaFog, ArenaTint, 0f);
            }
        }

        /// <summary>
        /// Sets targets only; UpdateVisuals eases the current values toward them frame by frame.
        /// </summary>
        public void SetMood(Color fog, Color skyTint, float storm) { moodFog = fog; moodTint = skyTint; moodStorm = storm; }

        /// <summary>
        /// Both helpers assume sky is not null; every caller checks that first.
        /// </summary>
        void SetF(string p, float v) { if (sky.HasProperty(p)) sky.SetFloat(p, v); }
        void SetC(string p, Color v) { if (sky.HasProperty(p)) sky.SetColor(p, v); }

        /// <summary>
        /// Places 11 islands at roughly even angles (with up to 0.2 radians of jitter) between 38
        /// and 75 units out and between 14 below and 10 above. The integer Random.Range excludes 4,
        /// so kind is a tree for 0 or 1 (half the islands), a gate for 2 and crystals for 3.
        /// </summary>
        void BuildIslands()
        {
            Color grass1 = VoxelFactory.Hex("6fae5c"), grass2 = VoxelFactory.Hex("5b9a52");
            Color rock = VoxelFactory.Hex("6b4f3f"), deep = VoxelFactory.Hex("4a3f52");
            Color bloom1 = VoxelFactory.Hex("ffb7d5"), bloom2 = VoxelFactory.Hex("ff8fc0");
            Color wood = VoxelFactory.Hex("5a3d2e");
            Color torii = VoxelFactory.Hex("d93a3a");
            int count = 11;
            for (int i = 0; i < count; i++)
            {
                float ang = (float)i / count * Mathf.PI * 2f + Random.Range(-0.2f, 0.2f);
                float dist = Random.Range(38f, 75f);
                Vector3 pos = new Vector3(Mathf.Cos(ang) * dist, Random.Range(-14f, 10f), Mathf.Sin(ang) * dist);
                var il = VoxelFactory.Pivot(islandRoot, pos, "Island");
                float w = Random.Range(4f, 9f);
                VoxelFactory.Cube(il, Vector3.zero, new Vector3(w, 0.6f, w), Random.value < 0.5f ? grass1 : grass2);
                for (int l = 1; l < 5; l++)
                {
                    // Each lower layer shrinks by 20% of the top width: a top of width 5 gives
                    // layers 4, 3, 2 and 1, stacked 0.9 units apart.
                    float lw = w * (1f - l * 0.2f);
                    VoxelFactory.Cube(il, new Vector3(Random.Range(-0.4f, 0.4f), -0.3f - l * 0.9f, Random.Range(-0.4f, 0.4f)), new Vector3(lw, 0.9f, lw), l == 1 ? rock : deep);
                }
                int kind = Random.Range(0, 4);
                if (kind <= 1) // 樱花
                {
                    VoxelFactory.Cube(il, new Vector3(0, 1.5f, 0), new Vector3(0.5f, 2.6f, 0.5f), wood);
                    for (int j = 0; j < 6; j++)
                        VoxelFactory.Cube(il, new Vector3(Random.Range(-1.2f, 1.2f), Random.Range(2.6f, 3.8f), Random.Range(-1.2f, 1.2f)), Vector3.one * Random.Range(1.2f, 1.9f), j % 2 == 0 ? bloom1 : bloom2);
                }
                else if (kind == 2) // 鸟居
                {
                    VoxelFactory.Cube(il, new Vector3(-1.2f, 1.6f, 0), new Vector3(0.35f, 3f, 0.35f), torii);
                    VoxelFactory.Cube(il, new Vector3(1.2f, 1.6f, 0), new Vector3(0.35f, 3f, 0.35f), torii);
                    VoxelFactory.Cube(il, new Vector3(0, 3.2f, 0), new Vector3(3.6f, 0.35f, 0.5f), torii);
                    VoxelFactory.Cube(il, new Vector3(0, 2.6f, 0), new Vector3(2.8f, 0.2f, 0.3f), torii);
                    VoxelFactory.Cube(il, new Vector3(0, 3.45f, 0), new Vector3(4f, 0.15f, 0.6f), VoxelFactory.Hex("2a2030"));
                }
                else // 紫水晶簇
                {
                    for (int c = 0; c < 3; c++)
                        VoxelFactory.Cube(il, new Vector3(Random.Range(-1.5f, 1.5f), 1.2f + c * 0.3f, Random.Range(-1.5f, 1.5f)),
                            new Vector3(0.6f, 1.8f + c * 0.5f, 0.6f), c == 1 ? VoxelFactory.Hex("b46bff") : VoxelFactory.Hex("63e6ff"), emitIt: true)
                            .transform.localRotation = Quaternion.Euler(Random.Range(-15, 15), 45, Random.Range(-15, 15));
                }
                var s = il.gameObject.AddComponent<Spinner>();
                s.speed = new Vector3(0f, Random.Range(-3f, 3f), 0f);
                s.bobAmount = Random.Range(0.4f, 1.2f);
                s.bobSpeed = Random.Range(0.2f, 0.5f);
                // Each island gets a Spinner with a random yaw speed between -3 and 3 and random
                // bob values, flagged unscaled.
                s.unscaled = true;
            }
        }

        void BuildClouds()
        {
            Color cl = VoxelFactory.Hex("f6eefa"), shade = VoxelFactory.Hex("d9c9e8");
            // Makes 16 clouds below the arena. Any cloud within 25 units of the origin, with
            // height counted, is pushed out to 30 units and dropped 8 more, which keeps the middle
            // clear.
            for (int i = 0; i < 16; i++)
            {
                Vector3 pos = new Vector3(Random.Range(-90f, 90f), Random.Range(-20f, -4f), Random.Range(-90f, 90f));
                if (pos.magnitude < 25f) pos = pos.normalized * 30f + Vector3.down * 8f;
                var cloud = VoxelFactory.Pivot(cloudRoot, pos, "Cloud");
                int puffs = Random.Range(3, 7);
                for (int p = 0; p < puffs; p++)
                    VoxelFactory.Cube(cloud, new Vector3(p * 2.2f - puffs, Random.Range(0f, 1.2f), Random.Range(-1.5f, 1.5f)),
                        new Vector3(Random.Range(2.5f, 4.5f), Random.Range(1.2f, 2.4f), Random.Range(2.5f, 4f)), p % 2 == 0 ? cl : shade, true);
                clouds.Add(cloud);
                cloudSpeed.Add(Random.Range(1.5f, 4f));
            }
        }

        /// <summary>
        /// Clamped to 0..1 before it joins the storm max used for lightning, fog and the sky.
        /// </summary>
        public void SetStormLevel(float v) { stormLevel = Mathf.Clamp01(v); }

        /// <summary>
        /// True for the home sky presets that force night.
        /// </summary>
        bool HomeNight => homeSky == 2 || homeSky == 3;

        void Update()
        {
            // All visual updates run inside one NetSync.Local scope.
            using (NetSync.Local())
            {
                if (worldMode && homeSky >= 0 && homeSky < HomeSkyTod.Length)
                {
                    // The forced preset time is swapped in for one visual update, then the true
                    // time comes back, plus however far UpdateWeather advanced in between. For
                    // example, true time 0.6 with forced 0.42 advanced to 0.4205 restores 0.6005.
                    // The finally block restores the time even if the update throws.
                    float true_ = timeOfDay, forced = HomeSkyTod[homeSky];
                    timeOfDay = forced;
                    try { UpdateVisuals(); }
                    finally { timeOfDay = Mathf.Repeat(true_ + Mathf.Repeat(timeOfDay - forced, 1f), 1f); }
                }
                else UpdateVisuals();
            }
        }

        void UpdateVisuals()
        {
            // Visuals use unscaled time, so clouds, petals, lightning and fades keep moving when
            // time scale is 0.
            float dt = Time.unscaledDeltaTime;
            for (int i = 0; i < clouds.Count; i++)
            {
                var c = clouds[i];
                c.position += new Vector3(cloudSpeed[i], 0, cloudSpeed[i] * 0.3f) * dt;
                // Clouds past x = 100 wrap to -100 with a new random z, so the set loops forever.
                if (c.position.x > 100f) c.position = new Vector3(-100f, c.position.y, Random.Range(-90f, 90f));
            }
            petalTimer -= dt;
            // Spawns a petal every 0.05 seconds (20 per second) while petals is on; the timer
            // keeps falling while off, so petals resume at once.
            if (petalTimer <= 0 && petals)
            {
                petalTimer = 0.05f;
                Vector3 ppos = center + new Vector3(Random.Range(-30f, 10f), Random.Range(8f, 16f), Random.Range(-25f, 25f));
                Color pc = Random.value < 0.5f ? VoxelFactory.Hex("ffc4dc") : VoxelFactory.Hex("ff9cc7");
                Fx.Mote(ppos, new Vector3(Random.Range(2.5f, 5f), Random.Range(-1.6f, -0.8f), Random.Range(-1f, 1f)), pc, pc, Random.Range(0.08f, 0.14f), Random.Range(5f, 8f));
            }
            boltTimer -= dt;
            float onStorm = Mathf.Max(Mathf.Max(stormLevel, curMoodStorm), weatherStorm);
            // Below a storm of 0.3, the timer just rechecks every 2 seconds. Otherwise the wait
            // runs from 14 to 24 seconds at low storm down to 4 to 9 seconds at full storm. At
            // 0.5, draws of 20 and 6 give 13 seconds.
            if (boltTimer <= 0 && onStorm < 0.3f) boltTimer = 2f;
            else if (boltTimer <= 0)
            {
                boltTimer = Mathf.Lerp(Random.Range(14f, 24f), Random.Range(4f, 9f), onStorm);
                float ang = Random.value * Mathf.PI * 2f;
                Vector3 target = center + new Vector3(Mathf.Cos(ang), 0, Mathf.Sin(ang)) * Random.Range(45f, 80f);
                // The counter is raised only around this call, and the finally block guarantees
                // the decrement even if the call throws.
                LightningBolt.Scenery++;
                try { Fx.Lightning(target + Vector3.up * 45f, target + Vector3.down * 10f, Storm.BoltColor, 0.5f, 12, 0.25f); }
                finally { LightningBolt.Scenery--; }
                skyFlash = 1f;
                Sfx.PlayAmb(Snd.Thunder, Mathf.Lerp(0.15f, 0.45f, onStorm), Random.Range(0.7f, 1f), 0.06f);
            }
            skyFlash = Mathf.MoveTowards(skyFlash, 0f, dt * 4f);
            // Frame-rate-independent easing: after one second, 1 - e^-1.5, about 78% of the gap to
            // the mood targets, has closed.
            float lerp = 1f - Mathf.Exp(-dt * 1.5f);
            curFog = Color.Lerp(curFog, moodFog, lerp);
            curTint = Color.Lerp(curTint, moodTint, lerp);
            curMoodStorm = Mathf.Lerp(curMoodStorm, moodStorm, lerp);
            // 地表才有天气；地下没有雨 / 云 / 风暴
            curUnder = Mathf.MoveTowards(curUnder, underground ? 1f : 0f, dt * 2f);
            float night = 0f, dusk = 0f;
            if (worldMode)
            {
                if (!paused) UpdateWeather(Time.deltaTime);
                // s is -1 at midnight, 0 at sunrise and sunset, and 1 at noon. night is 1 below s
                // = -0.16 and 0 above 0.16, and 0.5 exactly at the horizon. dusk peaks at s = 0.04
                // and is zero beyond 0.34 from it: there night is about 0.32, so dusk is about
                // 0.83.
                float s = Mathf.Sin((timeOfDay - 0.25f) * Mathf.PI * 2f);
                night = 1f - Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(-0.16f, 0.16f, s));
                dusk = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(1f - Mathf.Abs(s - 0.04f) / 0.34f)) * (1f - night * 0.55f);
            }
            // Despite its name, this is true for any menu sky, night included; menuNight then
            // eases at 1.4 per second toward menuSky.
            bool menuDay = !worldMode && !(menuSky < 0);
            if (menuDay)
            {
                menuNight = menuNight < 0f ? (float)menuSky
                    : Mathf.MoveTowards(menuNight, menuSky, dt * 1.4f);
                night = Mathf.SmoothStep(0f, 1f, menuNight);
                dusk = 0f;
            }
            else menuNight = -1f;
            Night = night;
            // Remapped so the global value is 0 until night passes about 0.09 and reaches 1 at
            // about 0.72.
            Shader.SetGlobalFloat("_RennemexNight", Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(night * 1.6f - 0.15f)));
            float rain = weatherRain;
            // Rain alone can push storm up to 0.55.
            float storm = Mathf.Max(Mathf.Max(stormLevel, curMoodStorm), Mathf.Max(weatherStorm, rain * 0.55f));
            // The fog colour is built in order: storm and rain, then dusk, then night, then
            // underground; each step lerps over the previous one.
            Color fogT = Color.Lerp(curFog, VoxelFactory.Hex("3d4a7a"), Mathf.Max(stormLevel, rain * 0.5f) * 0.6f);
            fogT = Color.Lerp(fogT, DuskCol, dusk * 0.25f);
            fogT = Color.Lerp(fogT, NightFog, night * 0.85f);
            fogT = Color.Lerp(fogT, underFog.a > 0.01f ? underFog : VoxelFactory.Hex("0d0a16"), curUnder);
            RenderSettings.fogColor = fogT;
            if (worldMode)
            {
                // 雾距跟着视距走，下雨还要往近拉一点
                float vd = CameraPrefs.ViewRadius;
                // Example: view radius 150, no rain, fogScale 1 gives end 330 and start 112.5;
                // full rain gives end 260 and start 80. Because the end is at least 260, start is
                // capped at end minus 80 and can never fall below 80.
                float eT = Mathf.Max(260f, (vd * 2.2f - rain * 120f) * fogScale);
                float sT = Mathf.Min(Mathf.Max(80f, (vd * 0.75f - rain * 40f) * fogScale), eT - 80f);
                // Distances ease at 40 units per second, so view or rain changes don't pop; a
                // value of zero snaps instead.
                fogS = fogS <= 0 ? sT : Mathf.MoveTowards(fogS, sT, dt * 40f);
                fogE = fogE <= 0 ? eT : Mathf.MoveTowards(fogE, eT, dt * 40f);
                RenderSettings.fogStartDistance = Mathf.Lerp(fogS, 24f, curUnder);
                RenderSettings.fogEndDistance = Mathf.Lerp(fogE, 70f, curUnder);
            }
            float stormMix = storm * 0.45f;
            if (sky != null)
            {
                Color tgt = Color.Lerp(curTint, VoxelFactory.Hex("3d4a7a"), storm);
                tgt = Color.Lerp(tgt, DuskCol, dusk * 0.35f);
                tgt = Color.Lerp(tgt, NightTint, night);
                // With no storm, day exposure is 1.15 and full night drops it to about 0.33; a
                // lightning flash adds up to 1.2 on top.
                float exposure = Mathf.Lerp(baseExposure * (1f - stormMix), 0.18f, night * 0.85f);
                if (menuDay) { exposure = Mathf.Lerp(baseExposure * 0.82f, 0.1f, night); }
                SetF("_Exposure", exposure + skyFlash * 1.2f);
                SetC("_SkyTint", tgt);
            }
            if (sun != null)
            {
                // A full storm gives stormMix 0.45 and cuts day intensity by 27%, from 1.42 to
                // about 1.04 at sunScale 1.
                float dayI = 1.42f * sunScale * (1f - stormMix * 0.6f);
                float nightI = (HomeNight ? 0.46f : 0.24f) * sunScale;
                if (menuDay) { dayI = 1.02f; nightI = 0.36f; }
                sun.intensity = Mathf.Lerp(Mathf.Lerp(dayI, nightI, night), 0.3f, curUnder) + skyFlash * 0.6f;
                Color sunT = Color.Lerp(sunBase, VoxelFactory.Hex("b8d4ff"), storm);
                sunT = Color.Lerp(sunT, DuskCol, dusk * 0.6f);
                if (worldMode)
                {
                    // dayAmt is 0 at times 0.22 and 0.78 and 1 at noon, clamped to 0 outside that
                    // window. Near the horizon, the sun is warmed toward orange in the afternoon
                    // or peach in the morning; near noon it is whitened unless stormy.
                    float dayAmt = Mathf.Clamp01(Mathf.Sin(((timeOfDay - 0.22f) / 0.56f) * Mathf.PI));
                    sunT = Color.Lerp(sunT, timeOfDay > 0.5f ? VoxelFactory.Hex("ff9f5a") : VoxelFactory.Hex("ffc49a"), (1f - dayAmt) * 0.5f * (1f - night));
                    sunT = Color.Lerp(sunT, VoxelFactory.Hex("fff1dc"), dayAmt * dayAmt * 0.35f * (1f - storm));
                }
                sun.color = Color.Lerp(sunT, MoonCol, night);
                RenderSettings.ambientGroundColor = Color.Lerp(VoxelFactory.Hex("2c2440"), VoxelFactory.Hex("0e0c1c"), night);
                // Shadows are full until night 0.25 and gone at 0.6. Below 0.02 the light switches
                // to no shadows, and the type is assigned only when it changes.
                float shadowOn = 1f - Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(0.25f, 0.6f, night));
                if (sun.shadows != (shadowOn > 0.02f ? LightShadows.Soft : LightShadows.None))
                    sun.shadows = shadowOn > 0.02f ? LightShadows.Soft : LightShadows.None;
                sun.shadowStrength = 0.84f * shadowOn;
                // Sun angles are driven only above ground; underground keeps the last rotation.
                if (worldMode && curUnder < 0.5f)
                {
                    float dayAmt2 = Mathf.Clamp01(Mathf.Sin(((timeOfDay - 0.22f) / 0.56f) * Mathf.PI));
                    // Pitch rises from 18 degrees near the horizon to 66 at noon and settles at 52
                    // at night. Yaw moves from -72.5 at time 0.25 to 2.5 at 0.75, and sits at -20
                    // at night.
                    float pitch = Mathf.Lerp(Mathf.Lerp(18f, 66f, dayAmt2), 52f, night);
                    float yaw = Mathf.Lerp(-35f + (timeOfDay - 0.5f) * 150f, -20f, night);
                    // 量化到半度
                    pitch = Mathf.Round(pitch * 2f) / 2f;
                    yaw = Mathf.Round(yaw * 2f) / 2f;
                    var idleNow = Quaternion.Euler(pitch, yaw, 0f);
                    if (Quaternion.Angle(sun.transform.rotation, idleNow) > 0.01f)
                        sun.transform.rotation = Quaternion.Angle(sun.transform.rotation, idleNow) > 3f
                            ? Quaternion.RotateTowards(sun.transform.rotation, idleNow, 90f * Time.deltaTime)
                            : idleNow;
                }
                else if (!worldMode)
                    sun.transform.rotation = Quaternion.Euler(48f, -35f, 0f);
            }
            // Brightness factor for the ambient equator colour: dimmer at night (less so for home
            // night presets), underground, and at low sunScale.
            float lum = Mathf.Lerp(0.75f, 1f, sunScale) * Mathf.Lerp(1f, HomeNight ? 0.5f : 0.3f, night) * Mathf.Lerp(1f, 0.55f, curUnder);
            ColorGrade.Strength = Mathf.Lerp(1f, 0.55f, night) * Mathf.Lerp(1f, 0.5f, curUnder);
            if (menuDay)
            {
                lum = Mathf.Lerp(0.8f, 0.5f, night);
                ColorGrade.Strength = Mathf.Lerp(0.6f, 0.62f, night);
            }
            curCel = Mathf.MoveTowards(curCel, celestial ? 1f : 0f, dt * 1.5f);
            RenderSettings.ambientEquatorColor = (Color.Lerp(Color.Lerp(ambientBase, VoxelFactory.Hex("3a4870"), storm), VoxelFactory.Hex("2c3c8c"), night * 0.85f) + Color.white * skyFlash * 0.3f) * lum;
            RenderSettings.ambientSkyColor = Color.Lerp(Color.Lerp(VoxelFactory.Hex(worldMode ? "7f9ad2" : "8d7fc0"), VoxelFactory.Hex("3550c0"), night), VoxelFactory.Hex("3a2a5a"), curUnder) * Mathf.Lerp(1f, 0.45f, night);
            if (curCel > 0.001f)
            {
                // The celestial overlay fades out with night, so it only shows by day.
                float c = curCel * (1f - night);
                RenderSettings.ambientEquatorColor = Color.Lerp(RenderSettings.ambientEquatorColor, VoxelFactory.Hex("5c6a8e"), c);
                RenderSettings.ambientSkyColor = Color.Lerp(RenderSettings.ambientSkyColor, VoxelFactory.Hex("6f8cc8"), c);
                RenderSettings.ambientGroundColor = Color.Lerp(RenderSettings.ambientGroundColor, VoxelFactory.Hex("5a4a3a"), c);
                if (sun != null) sun.color = Color.Lerp(sun.color, VoxelFactory.Hex("ffe6c0"), c * 0.7f);
            }
            curElf = Mathf.MoveTowards(curElf, Mathf.Clamp01(elfNight), dt * 0.35f);
            // Zero underground or by day, so the elf palette only shows on surface nights.
            float eN = curElf * night * (1f - curUnder);
            if (eN > 0.001f)
            {
                RenderSettings.ambientEquatorColor = Color.Lerp(RenderSettings.ambientEquatorColor, ElfNightEq, eN);
                RenderSettings.ambientSkyColor = Color.Lerp(RenderSettings.ambientSkyColor, ElfNightSky, eN);
                RenderSettings.ambientGroundColor = Color.Lerp(RenderSettings.ambientGroundColor, ElfNightGround, eN);
                RenderSettings.fogColor = Color.Lerp(RenderSettings.fogColor, ElfNightFog, eN * 0.5f);
                if (sun != null) sun.intensity += 0.1f * eN * sunScale;
            }
            // 水下：整池青蓝雾
            curWater = Mathf.MoveTowards(curWater, underwater, dt * 3f);
            // Water colour deepens from shallow to mid over underDepth 0 to 0.625, then to deep
            // from 0.6 to 1, and darkens at night. Fog closes in to start at 3 units and end at 62
            // (shallow) down to 34 (deep).
            if (curWater > 0.001f)
            {
                Color w = Color.Lerp(Color.Lerp(VoxelFactory.Hex("43b6cf"), VoxelFactory.Hex("185a86"),
                            Mathf.Clamp01(underDepth * 1.6f)), VoxelFactory.Hex("0b2c4c"), Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(0.6f, 1f, underDepth)));
                w = Color.Lerp(w, VoxelFactory.Hex("0a1a34"), night * 0.75f); // 夜里的池子是墨蓝的
                RenderSettings.fogColor = Color.Lerp(RenderSettings.fogColor, w, curWater);
                if (worldMode)
                {
                    RenderSettings.fogStartDistance = Mathf.Lerp(RenderSettings.fogStartDistance, 3f, curWater);
                    RenderSettings.fogEndDistance = Mathf.Lerp(RenderSettings.fogEndDistance, Mathf.Lerp(62f, 34f, underDepth), curWater);
                }
                Color amb = Color.Lerp(VoxelFactory.Hex("7ad8e0"), VoxelFactory.Hex("3a7aa8"), underDepth) * Mathf.Lerp(1f, 0.45f, night);
                RenderSettings.ambientEquatorColor = Color.Lerp(RenderSettings.ambientEquatorColor, amb, curWater * 0.7f);
                RenderSettings.ambientSkyColor = Color.Lerp(RenderSettings.ambientSkyColor, amb * 1.15f, curWater * 0.7f);
                RenderSettings.ambientGroundColor = Color.Lerp(RenderSettings.ambientGroundColor, amb * 0.6f, curWater * 0.7f);
            }
            // Both receive the final night value, so their colours follow menu or home overrides
            // too.
            UpdateRegionWeather(dt, night);
            UpdateSwampMist(dt, night);
            // The dome is hidden once mostly underground. sunDir comes from the clock: at noon the
            // angle is pi/2 and the direction points mostly up, and at time 0.25 it lies on the
            // horizon. The last argument is 1 for snowy regions or home preset 3, and otherwise
            // regionCold.
            if (dome != null && worldMode)
            {
                dome.SetActive(curUnder < 0.5f);
                float ag = (timeOfDay - 0.25f) * Mathf.PI * 2f;
                Vector3 sunDir = new Vector3(Mathf.Cos(ag) * 0.82f, Mathf.Sin(ag), 0.38f).normalized;
                Color domeTint = Color.Lerp(curTint, VoxelFactory.Hex("3d4a7a"), storm);
                dome.Tick(Camera.main, center, sunDir, fogT, domeTint, night, dusk,
                    Mathf.Clamp01(storm), Mathf.Max(Mathf.Max(regionCold, regionSnow > 0.5f ? 1f : 0f), homeSky == 3 ? 1f : 0f));
            }
            else if (dome != null)
            {
                // Outside world mode, the dome is shown only for the menu sky, and SetActive runs
                // only when that changes.
                if (menuDay != menuDome)
                {
                    menuDome = menuDay;
                    dome.SetActive(menuDay);
                }
                if (menuDay)
                {
                    var cam = Camera.main;
                    Vector3 fwd = cam != null ? cam.transform.forward : Vector3.forward;
                    fwd.y = 0f;
                    if (fwd.sqrMagnitude < 1e-4f) fwd = Vector3.forward;
                    fwd.Normalize();
                    // Noon sits 30 degrees above the camera's flattened forward; the fallback
                    // handles a camera looking straight up or down. By night, the dome light
                    // direction slerps from a fixed point behind and to the side of the camera
                    // toward the opposite of noon.
                    Vector3 noon = fwd * Mathf.Cos(30f * Mathf.Deg2Rad) + Vector3.up * Mathf.Sin(30f * Mathf.Deg2Rad);
                    noon = noon.normalized;
                    Vector3 mid = Vector3.Slerp((-fwd * 0.55f + Vector3.Cross(Vector3.up, fwd) * 0.45f
                        + Vector3.up * 0.7f).normalized, -noon, night);
                    dome.Tick(cam, menuCenter, mid, fogT, curTint, night, 0f,
                        Mathf.Clamp01(storm), 0f);
                }
            }
        }
    }
}
