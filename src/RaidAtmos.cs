/*
 * Drives the wing's ambience each frame from public inputs that outside code writes: focus point,
 * ceiling height, wing index, dread, enrage, and the boss-hall and ice flags. Init copies each
 * given light's position, intensity, colour and range, and sorts the lights into kinds by
 * GameObject name. Outside batch mode it also builds three world-space particle systems.
 * LateUpdate eases internal copies of dread and enrage, keeps only the nearest few lights on and
 * flickers them by kind, and drives the fog, ambient and glow-material values. It also keeps the
 * emitters above the focus and, on a random timer, plays a thunder or wind sound with a light dip
 * and a ceiling dust burst.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace SelvaNex
{
    // RaidAtmos - Illaara's wing living around you: flickering chandeliers, throne light,
    // warriors' green glow, embers/ash drifting, thunder rolls. Prefs aware (Particles/
    // LightPreset/ParticleScale); only the nearest few lights stay on.
    // The boss raises DREAD (0..1: fog closes in, the glow goes hungry and the wing's fires
    // dim while the boss lives) and ENRAGE (true: colours shift towards crimson).
    public class RaidAtmos : MonoBehaviour
    {
        /// <summary>
        /// Indexed by the wing value clamped to 0..3 in LateUpdate; the ice table takes its place
        /// when ice is set.
        /// </summary>
        static readonly Color[] FogTint = new Color[4]
        {
            new Color(0.11f, 0.075f, 0.06f),     // Approach: banner-red
            new Color(0.055f, 0.1f, 0.045f),     // Flame: warriors' green
            new Color(0.045f, 0.065f, 0.13f),    // Order: control blue
            new Color(0.09f, 0.035f, 0.12f)      // Hall: Illaara violet
        };
        static readonly Color[] FogTintIce = new Color[4]     // blizzard: cold blue-white
        {
            new Color(0.32f, 0.46f, 0.6f), new Color(0.24f, 0.46f, 0.56f),
            new Color(0.26f, 0.34f, 0.6f), new Color(0.30f, 0.38f, 0.62f)
        };
        static readonly Color Crimson = new Color(1f, 0.18f, 0.25f);

        /// <summary>
        /// World point that light selection, emitter placement and dust bursts centre on; it is
        /// read every frame.
        /// </summary>
        public Vector3 focus;
        /// <summary>
        /// Dust bursts spawn 0.5 to 1.0 m below this height.
        /// </summary>
        public float ceilY;
        public int wing;          // AfHall.Step
        public float dread;       // 0..1, boss-driven
        public bool enraged;      // boss enraged
        public bool bossHall;     // boss present/defeated: hall lights hunt, wing lights dim
        public bool ice;          // frost boss: cold light, snow, wind, frozen tint

        /// <summary>
        /// Parallel arrays with one slot per light given to Init: position, base intensity, flicker
        /// phase, range, this frame's squared distance (float.MaxValue means not a candidate) and
        /// fade weight 0..1.
        /// </summary>
        Light[] lights;
        Vector3[] lpos;
        float[] baseI, phase, lrange, ld2, lw;
        /// <summary>
        /// Most lights left on at once; the light preset lowers this to 4 in LateUpdate.
        /// </summary>
        const int LightCap = 6;
        /// <summary>
        /// Ascending squared distances of the current nearest candidates, held as a field so every
        /// frame reuses it.
        /// </summary>
        readonly float[] top = new float[LightCap];
        Color[] baseC;
        byte[] kind;              // 0 chandelier, 1 warrior, 2 throne, 3 dread
        Material glowMat;
        int boostId;
        ParticleSystem embers, ash, dust;
        int shownWing = -1;
        /// <summary>
        /// Eased dread and enrage (0..1), the thunder dip that jumps to 1 and decays, seconds to
        /// the next rumble, and seconds to the next prefs poll.
        /// </summary>
        float curDread, enrageK, dip, rumbleT, prefT;
        Color curFog;
        bool fogInit;
        /// <summary>
        /// State of the private random sequence; every Rand call advances it and changes all later
        /// draws.
        /// </summary>
        uint lcg;
        /// <summary>
        /// Whether emission was on at the last prefs check, so particles are cleared only on the
        /// change from on to off.
        /// </summary>
        bool partsOn;

        /// <summary>
        /// Colour that throne and dread lights drift towards when enraged: pale ice blue in ice
        /// mode, crimson otherwise.
        /// </summary>
        Color EnrageCol { get { return ice ? new Color(0.75f, 0.95f, 1f) : Crimson; } }
        float Rand()
        {
            // Linear congruential step that wraps on uint overflow; the top 24 bits divided by
            // 2^24 give a value in [0, 1), never 1.
            lcg = lcg * 1664525u + 1013904223u;
            return (float)(lcg >> 8) / 16777216f;
        }
        /// <summary>
        /// Shared by every instance and created once, on the first BuildParticles.
        /// </summary>
        static Material emberMat, ashMat;

        /// <summary>
        /// Every entry of ls must be non-null here, because each one is read at once. A null array
        /// gives empty arrays, and LateUpdate then drives only fog, ambient and timers.
        /// </summary>
        public void Init(Light[] ls, Material glow, uint seed)
        {
            // Seeds the random state, so the same seed gives the same flicker phases and the same
            // first rumble delay.
            lcg = seed * 2654435761u + 17u;
            glowMat = glow;
            boostId = Shader.PropertyToID("_Boost");
            int n = ls != null ? ls.Length : 0;
            lights = new Light[n]; lpos = new Vector3[n]; lrange = new float[n];
            ld2 = new float[n]; lw = new float[n];
            baseI = new float[n]; phase = new float[n]; baseC = new Color[n]; kind = new byte[n];
            for (int i = 0; i < n; i++)
            {
                Light l = ls[i];
                lights[i] = l; lpos[i] = l.transform.position;
                baseI[i] = l.intensity; lrange[i] = l.range; baseC[i] = l.color;
                // Phase offset of 0..40 so lights of one kind don't flicker in step.
                phase[i] = Rand() * 40f;
                string nm = l.gameObject.name;
                // The kind comes from the exact GameObject name; any other name counts as a
                // warrior fire (1).
                kind[i] = nm == "RaidChandelier" ? (byte)0 : nm == "ThroneLight" ? (byte)2 : nm == "RaidDreadLight" ? (byte)3 : (byte)1;
            }
            // The first rumble comes after 12 to 26 seconds.
            rumbleT = 12f + Rand() * 14f;
            // In batch mode no particle systems are built; embers stays null, so the colour and
            // prefs methods return early and LateUpdate skips emitter work.
            if (Application.isBatchMode) return;
            BuildParticles();
        }

        void BuildParticles()
        {
            // Both materials are created together, so checking one covers both; each falls back to
            // Sprites/Default when its shader resource is absent.
            if (emberMat == null)
            {
                Shader add = Resources.Load<Shader>("RennemexAdditive");
                emberMat = new Material(add != null ? add : Shader.Find("Sprites/Default"))
                { mainTexture = RaidPortalFx.SoftTexture, renderQueue = 3005 };
                Shader al = Resources.Load<Shader>("RennemexAlphaParticle");
                ashMat = new Material(al != null ? al : Shader.Find("Sprites/Default"))
                { mainTexture = RaidPortalFx.SoftTexture, renderQueue = 3004 };
            }
            // The 34 by 6 by 34 m box is centred on the emitter, which LateUpdate keeps 2.5 m
            // above the focus; embers rise at 0.25..0.9 m/s.
            embers = MakePs("RaidEmbers", emberMat, 120, new Vector3(34f, 6f, 34f));
            var m = embers.main; m.startLifetime = new ParticleSystem.MinMaxCurve(4f, 7f);
            m.startSize = new ParticleSystem.MinMaxCurve(0.05f, 0.13f);
            var vel = embers.velocityOverLifetime; vel.enabled = true; vel.space = ParticleSystemSimulationSpace.World;
            vel.x = new ParticleSystem.MinMaxCurve(-0.35f, 0.35f);
            vel.y = new ParticleSystem.MinMaxCurve(0.25f, 0.9f);
            vel.z = new ParticleSystem.MinMaxCurve(-0.35f, 0.35f);

            // Ash spawns in a flatter box kept 6 m above the focus and sinks at 0.12..0.4 m/s.
            ash = MakePs("RaidAsh", ashMat, 140, new Vector3(34f, 4f, 34f));
            var m2 = ash.main; m2.startLifetime = new ParticleSystem.MinMaxCurve(5f, 9f);
            m2.startSize = new ParticleSystem.MinMaxCurve(0.06f, 0.15f);
            var vel2 = ash.velocityOverLifetime; vel2.enabled = true; vel2.space = ParticleSystemSimulationSpace.World;
            vel2.x = new ParticleSystem.MinMaxCurve(-0.25f, 0.25f);
            vel2.y = new ParticleSystem.MinMaxCurve(-0.4f, -0.12f);   // falls
            vel2.z = new ParticleSystem.MinMaxCurve(-0.25f, 0.25f);

            // Thunder dust: a dark puff dropped from the ceiling around the focus; emitted in LateUpdate.
            dust = MakePs("RaidDust", ashMat, 160, new Vector3(1f, 1f, 1f));
            var m3 = dust.main; m3.startLifetime = new ParticleSystem.MinMaxCurve(2.5f, 4f);
            m3.startSize = new ParticleSystem.MinMaxCurve(0.08f, 0.2f);
            m3.gravityModifier = 0.25f;
            m3.startColor = new ParticleSystem.MinMaxGradient(new Color(0.42f, 0.38f, 0.34f, 0.7f), new Color(0.3f, 0.27f, 0.25f, 0.5f));
            // A rate of 0 means dust appears only through the Emit calls during a rumble.
            var em = dust.emission; em.rateOverTime = 0f;

            // Starts with wing 0 colours; LateUpdate recolours whenever wing differs from
            // shownWing.
            ApplyWingColors(0);
            // Set true first, so a first prefs check that turns emission off still clears the
            // systems.
            partsOn = true;
            UpdateParticlePrefs();
        }

        /// <summary>
        /// Creates a child object holding a looping world-space particle system that fills a box of
        /// the given size, with no start speed, a white fade curve and no shadows, and starts it
        /// playing.
        /// </summary>
        ParticleSystem MakePs(string name, Material mat, int max, Vector3 box)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(transform, false);
            ParticleSystem ps = go.AddComponent<ParticleSystem>();
            // A newly added system is already playing, and Unity won't take a duration change
            // while it plays, so it is stopped and cleared before main is set.
            ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            var m = ps.main;
            m.loop = true; m.duration = 5f; m.simulationSpace = ParticleSystemSimulationSpace.World;
            m.startSpeed = new ParticleSystem.MinMaxCurve(0f);
            m.maxParticles = max;
            m.scalingMode = ParticleSystemScalingMode.Hierarchy;
            var shape = ps.shape; shape.shapeType = ParticleSystemShapeType.Box; shape.scale = box;
            var col = ps.colorOverLifetime; col.enabled = true;
            Gradient g = new Gradient();
            g.SetKeys(new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) },
                      new[] { new GradientAlphaKey(0f, 0f), new GradientAlphaKey(1f, 0.2f), new GradientAlphaKey(1f, 0.7f), new GradientAlphaKey(0f, 1f) });
            col.color = new ParticleSystem.MinMaxGradient(g);
            var r = go.GetComponent<ParticleSystemRenderer>();
            r.sharedMaterial = mat; r.shadowCastingMode = ShadowCastingMode.Off; r.receiveShadows = false;
            ps.Play();
            return ps;
        }

        /// <summary>
        /// Records w as shown even when no particles exist, so LateUpdate's mismatch check stops
        /// calling again.
        /// </summary>
        void ApplyWingColors(int w)
        {
            shownWing = w;
            if (embers == null) return;
            Color c0, c1, c2, c3;
            // Ice mode ignores the wing except that wing 2 gets bluer embers with a violet second
            // colour; the ash colours stay fixed.
            if (ice)
            {
                c0 = w == 2 ? new Color(0.45f, 0.85f, 1f, 0.85f) : new Color(0.6f, 0.92f, 1f, 0.8f);
                c1 = w == 2 ? new Color(0.75f, 0.6f, 1f, 0.55f) : new Color(0.9f, 0.98f, 1f, 0.5f);
                c2 = new Color(0.92f, 0.97f, 1f, 0.75f); c3 = new Color(0.7f, 0.82f, 0.95f, 0.5f);
                var m = embers.main; m.startColor = new ParticleSystem.MinMaxGradient(c0, c1);
                var m2 = ash.main; m2.startColor = new ParticleSystem.MinMaxGradient(c2, c3);
                return;
            }
            // Wings 1 to 3 each get their own ember and ash pair; 0 and any other value get orange
            // embers and grey ash.
            switch (w)
            {
                case 1: c0 = new Color(0.55f, 1f, 0.3f, 0.8f); c1 = new Color(0.8f, 1f, 0.5f, 0.5f);
                       c2 = new Color(0.16f, 0.22f, 0.1f, 0.6f); c3 = new Color(0.1f, 0.14f, 0.08f, 0.45f); break;
                case 2: c0 = new Color(0.6f, 0.85f, 1f, 0.7f); c1 = new Color(0.85f, 0.95f, 1f, 0.45f);
                       c2 = new Color(0.62f, 0.68f, 0.78f, 0.45f); c3 = new Color(0.4f, 0.45f, 0.55f, 0.35f); break;
                case 3: c0 = new Color(0.75f, 0.45f, 1f, 0.85f); c1 = new Color(1f, 0.35f, 0.4f, 0.6f);
                       c2 = new Color(0.1f, 0.06f, 0.12f, 0.7f); c3 = new Color(0.16f, 0.1f, 0.18f, 0.5f); break;
                default: c0 = new Color(1f, 0.6f, 0.25f, 0.9f); c1 = new Color(1f, 0.35f, 0.12f, 0.6f);
                       c2 = new Color(0.2f, 0.18f, 0.17f, 0.65f); c3 = new Color(0.32f, 0.29f, 0.27f, 0.5f); break;
            }
            var m0 = embers.main; m0.startColor = new ParticleSystem.MinMaxGradient(c0, c1);
            var m1 = ash.main; m1.startColor = new ParticleSystem.MinMaxGradient(c2, c3);
        }

        /// <summary>
        /// Emission is on only when particles are enabled and the light preset is off. Rates scale
        /// with ParticleScale, so at 1 embers emit 14 and ash 12 per second. Dust has no rate here,
        /// because a burst checks partsOn instead.
        /// </summary>
        void UpdateParticlePrefs()
        {
            if (embers == null) return;
            bool on = GfxPrefs.Particles > 0 && !GfxPrefs.LightPreset;
            float s = GfxPrefs.ParticleScale;
            var e1 = embers.emission; e1.enabled = on; e1.rateOverTime = new ParticleSystem.MinMaxCurve(14f * s);
            var e2 = ash.emission; e2.enabled = on; e2.rateOverTime = new ParticleSystem.MinMaxCurve(12f * s);
            // Clears only on the change from on to off, so live particles vanish at once, and
            // later checks that stay off do nothing.
            if (!on && partsOn) { embers.Clear(); ash.Clear(); dust.Clear(); }
            partsOn = on;
        }

        /// <summary>
        /// Returns at once until Init has run.
        /// </summary>
        void LateUpdate()
        {
            if (lights == null) return;
            float dt = Time.deltaTime;
            float t = Time.time;
            // ease towards the boss-driven targets; keep only the nearest few lights on.
            curDread = Mathf.MoveTowards(curDread, dread, dt * 0.4f);
            enrageK = Mathf.MoveTowards(enrageK, enraged ? 1f : 0f, dt * 0.5f);
            dip = Mathf.MoveTowards(dip, 0f, dt * 1.2f);
            int cap = GfxPrefs.LightPreset ? 4 : LightCap;

            // top collects the smallest squared distances seen so far, in ascending order, at most
            // cap of them.
            var top = this.top;
            int cnt = 0;
            for (int i = 0; i < lights.Length; i++)
            {
                ld2[i] = float.MaxValue;
                Light l = lights[i];
                if (l == null) continue;
                // Dread lights compete only once eased dread passes 0.02; until then their ld2
                // stays at MaxValue and they fade out.
                if (kind[i] == 3 && curDread < 0.02f) continue;
                // A light counts when the focus is within its range plus 25 m; e.g. range 8 at 20
                // m away gives 400 < 33² = 1089, so it is a candidate.
                float reach = lrange[i] + 25f;
                float d2 = (lpos[i] - focus).sqrMagnitude;
                if (d2 >= reach * reach) continue;
                // Halving the squared distance ranks a light 20 m away as if it were about 14.1 m
                // away.
                if (kind[i] >= 2) d2 *= 0.5f;   // throne/dread bias: these lights stay lit longer
                ld2[i] = d2;
                int k;
                // While top isn't full the value is appended; once it is full, the value takes the
                // last slot only if nearer, and the shift loop slides it into sorted place.
                if (cnt < cap) k = cnt++;
                else if (d2 < top[cap - 1]) k = cap - 1;
                else continue;
                while (k > 0 && top[k - 1] > d2) { top[k] = top[k - 1]; k--; }
                top[k] = d2;
            }
            // cut is the cap-th smallest distance, or no limit while there are fewer than cap
            // candidates; lights tied at cut all stay on.
            float cut = cnt < cap ? float.MaxValue : top[cap - 1];

            for (int i = 0; i < lights.Length; i++)
            {
                Light l = lights[i];
                if (l == null) continue;
                bool want = ld2[i] < float.MaxValue && ld2[i] <= cut;
                // Weights fade towards 1 or 0 at 1.5 per second (about 0.67 s), and a light is
                // disabled only once its weight nears zero.
                lw[i] = Mathf.MoveTowards(lw[i], want ? 1f : 0f, dt * 1.5f);
                bool on = lw[i] > 0.001f;
                if (l.enabled != on) l.enabled = on;
                if (!on) continue;
                float ph = phase[i];
                float flick;
                switch (kind[i])
                {
                    case 0:  // chandelier: 3-harmonic phase-shifted flame flutter
                        // The amplitudes sum to 0.15, so the factor stays within 0.85..1.15.
                        flick = 1f + 0.07f * Mathf.Sin(t * 7.3f + ph) + 0.05f * Mathf.Sin(t * 12.9f + ph * 1.7f)
                              + 0.03f * Mathf.Sin(t * 23.1f + ph * 0.6f);
                        break;
                    case 2:  // throne: brighter while the hall hunts
                        // At full dread this swings between 1.0 and 1.5; at zero dread it stays at
                        // 1.
                        flick = 1f + curDread * (0.25f + 0.25f * Mathf.Sin(t * 1.6f + ph));
                        break;
                    case 3:  // dread lantern: fades in with the curse, unsteady
                        // Runs from 0.6 to 1.0 times dread, so the lantern is dark at zero dread.
                        flick = curDread * (0.8f + 0.2f * Mathf.Sin(t * 2.3f));
                        break;
                    default: // warriors' fires: subtle pulse, dimmed while the boss lives
                        // In the boss hall, full dread cuts warrior fires to 70%, with a ±3%
                        // pulse.
                        flick = (1f + 0.03f * Mathf.Sin(t * 2.1f + ph)) * (bossHall ? (1f - curDread * 0.3f) : 1f);
                        break;
                }
                // A fresh dip takes 35% off the intensity, easing back as dip decays.
                l.intensity = baseI[i] * flick * lw[i] * (1f - dip * 0.35f);
                // Only throne and dread lights shift colour, reaching 80% of the enrage colour at
                // full enrage; other lights keep their current colour.
                if (kind[i] >= 2) l.color = Color.Lerp(baseC[i], EnrageCol, enrageK * 0.8f);
            }

            // Feeds eased dread into the shared glow material's _Boost every frame; OnDestroy puts
            // it back to 0.
            if (glowMat != null) glowMat.SetFloat(boostId, curDread);

            // wing atmosphere: fog colour + hemisphere fill, eased between sections
            Color target = (ice ? FogTintIce : FogTint)[Mathf.Clamp(wing, 0, 3)];
            if (bossHall)
            {
                // In the boss hall the wing tint moves towards a dark hall colour by dread, and
                // enrage blends that hall colour towards its second value.
                target = ice
                    ? Color.Lerp(target, Color.Lerp(new Color(0.06f, 0.1f, 0.22f), new Color(0.16f, 0.2f, 0.28f), enrageK), curDread)
                    : Color.Lerp(target, Color.Lerp(new Color(0.12f, 0.04f, 0.16f), new Color(0.16f, 0.03f, 0.06f), enrageK), curDread);
            }
            // The first frame snaps to the target, so the fog doesn't ease in from the default
            // black.
            if (!fogInit) { curFog = target; fogInit = true; }
            // Frame-rate independent easing: at 60 fps it moves about 2% of the gap per frame,
            // about 70% per second.
            curFog = Color.Lerp(curFog, target, 1f - Mathf.Exp(-dt * 1.2f));
            // Moves 85% of the way to curFog each frame, so whatever set fogColor earlier keeps
            // only a small share.
            RenderSettings.fogColor = Color.Lerp(RenderSettings.fogColor, curFog, 0.85f);
            // Ambient scale: full dread takes off 20% and a fresh dip another 10%, giving 0.7 with
            // both.
            float ambK = 1f - curDread * 0.2f - dip * 0.1f;
            if (ice)
            {
                // Ice mode moves the three ambient colours 85% of the way towards fixed cold
                // values each frame.
                RenderSettings.ambientSkyColor = Color.Lerp(RenderSettings.ambientSkyColor, new Color(0.62f, 0.76f, 0.95f) * ambK, 0.85f);
                RenderSettings.ambientEquatorColor = Color.Lerp(RenderSettings.ambientEquatorColor, new Color(0.46f, 0.6f, 0.8f) * ambK, 0.85f);
                RenderSettings.ambientGroundColor = Color.Lerp(RenderSettings.ambientGroundColor, new Color(0.36f, 0.5f, 0.7f) * ambK, 0.85f);
            }
            else
            {
                // e.g. wing 0 fog (0.11, 0.075, 0.06) times 6, a quarter of the way from white,
                // gives about (0.915, 0.86, 0.84), a slight warm dim.
                Color tint = Color.Lerp(Color.white, curFog * 6f, 0.25f);
                // Multiplies the ambient that Background.UpdateVisuals sets anew every frame, so the
                // tint does not compound over frames.
                RenderSettings.ambientEquatorColor = RenderSettings.ambientEquatorColor * tint * ambK;
                RenderSettings.ambientSkyColor = RenderSettings.ambientSkyColor * tint * ambK;
            }

            // particles: prefs poll, source follows the camera
            prefT -= dt;
            // Prefs are polled once per second; prefT starts at 0, so the first LateUpdate polls
            // at once.
            if (prefT <= 0f) { prefT = 1f; UpdateParticlePrefs(); }
            if (embers != null)
            {
                if (wing != shownWing) ApplyWingColors(wing);
                // Emitters follow the focus, while particles already emitted stay where they are
                // in world space.
                embers.transform.position = focus + new Vector3(0f, 2.5f, 0f);
                ash.transform.position = focus + new Vector3(0f, 6f, 0f);
            }

            rumbleT -= dt;
            if (rumbleT <= 0f)
            {
                // Next rumble: 18..40 s at zero dread, 9..17 s at full dread, blended by eased
                // dread.
                rumbleT = Mathf.Lerp(18f + Rand() * 22f, 9f + Rand() * 8f, curDread);
                if (ice) Sfx.PlayAmb(Snd.Wind, 0.08f + Rand() * 0.05f + curDread * 0.05f, 0.45f + Rand() * 0.1f, 0f);
                else Sfx.PlayAmb(Snd.Thunder, 0.09f + Rand() * 0.06f + curDread * 0.05f, 0.3f + Rand() * 0.08f, 0f);
                // Starts the light and ambient dip that the easing above decays.
                dip = 1f;
                if (partsOn && dust != null)
                {
                    var ep = new ParticleSystem.EmitParams();
                    // Five clusters of seven particles, 35 per rumble, each cluster 3..15 m out
                    // from the focus in a random direction.
                    for (int i = 0; i < 5; i++)
                    {
                        float a = Rand() * Mathf.PI * 2f;
                        float r = 3f + Rand() * 12f;
                        Vector3 cen = focus + new Vector3(Mathf.Cos(a) * r, 0f, Mathf.Sin(a) * r);
                        if (ice)
                        {
                            var main = dust.main;
                            main.startColor = new ParticleSystem.MinMaxGradient(new Color(0.9f, 0.96f, 1f, 0.8f), new Color(0.7f, 0.85f, 1f, 0.55f));
                        }
                        for (int e = 0; e < 7; e++)
                        {
                            // Spawned 0.5..1.0 m below the ceiling with ±0.4 m jitter, falling at
                            // 0.5..1.5 m/s plus a quarter of gravity.
                            ep.position = new Vector3(cen.x + (Rand() - 0.5f) * 0.8f, ceilY - 0.5f - Rand() * 0.5f, cen.z + (Rand() - 0.5f) * 0.8f);
                            ep.velocity = new Vector3(0f, -0.5f - Rand(), 0f);
                            dust.Emit(ep, 1);
                        }
                    }
                }
            }
        }

        // Don't leave dread boost on the shared glow material.
        void OnDestroy()
        {
            // glowMat stays null if Init never ran, so boostId is always set before this is used.
            if (glowMat != null) glowMat.SetFloat(boostId, 0f);
        }
    }
}
