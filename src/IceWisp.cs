/*
 * Render-only creature visuals plus the monster data and training-target behaviour. IceWisp.Attach
 * adds a child object with three looping particle systems that share one static additive material,
 * and its Update then turns them on or off every half second or so by graphics setting and camera
 * distance. SummonFlameFx animates the scales of the flame and pulse transforms a caller has put
 * in its lists, and it spawns rising motes on a timer. MonsterDef is a plain per-type template
 * that can be copied, and DummyBrain refills a fighter's health after it has not been hurt for a
 * while.
 */
using UnityEngine;

namespace SelvaNex
{
    // Ice wisp look: a sparkling cloud around the creature — a core body, a drifting trail
    // and glints. Render only; skipped in batch mode.
    public class IceWisp : MonoBehaviour
    {
        ParticleSystem body, trail, glint;
        float check;

        /// <summary>
        /// Returns before building anything in batch mode, so a batch-mode IceWisp has no systems
        /// and its Set calls skip the null fields.
        /// </summary>
        public static void Attach(Transform t, Color ice, Color frost, Color fx)
        {
            if (Application.isBatchMode) return;
            var w = new GameObject("Whisp"); w.transform.SetParent(t, false);
            var iw = w.AddComponent<IceWisp>();
            // The material is static, so the first Attach builds it and every later wisp reuses it
            // with the same shader and texture.
            if (mat == null)
            {
                var sh = Resources.Load<Shader>("RennemexAdditive");
                if (sh == null || !sh.isSupported) sh = Shader.Find("Sprites/Default");
                var tx = MagicFx.Tex(64, (dx, dy, r) =>
                {
                    // Brightness falls from 1 at r = 0 to 0 at r = 1. Past r ≈ 0.625 it is fully
                    // modulated by five angular spokes that range between 0.24 and 1 and twist as
                    // r grows.
                    float core = Mathf.Pow(Mathf.Clamp01(1 - r), 1.7f);
                    float spokes = 0.62f + 0.38f * Mathf.Sin(Mathf.Atan2(dy, dx) * 5f + r * 9f);
                    return core * Mathf.Lerp(1f, spokes, Mathf.Clamp01(r * 1.6f));
                });
                mat = new Material(sh) { mainTexture = tx, renderQueue = 3050, hideFlags = HideFlags.HideAndDontSave };
            }
            var w0 = Color.Lerp(ice, Color.white, 0.55f);
            // The body simulates in local space, so it stays on the creature. The trail and glint
            // simulate in world space, so particles that are already emitted are left behind as
            // the creature moves.
            iw.body = iw.Ps("Corpo", ParticleSystemSimulationSpace.Local, 26, 12, 0.7f, 1.05f, 0.75f, 1.2f, Vector3.up * 0.45f, 0.18f, new Color(w0.r, w0.g, w0.b, 0.5f), new Color(ice.r, ice.g, ice.b, 0.35f));
            iw.trail = iw.Ps("Rastro", ParticleSystemSimulationSpace.World, 30, 16, 0.8f, 1.3f, 0.25f, 0.55f, Vector3.up * 0.55f, 0.3f, new Color(ice.r, ice.g, ice.b, 0.4f), new Color(frost.r, frost.g, frost.b, 0.25f));
            iw.trail.transform.localPosition = new Vector3(0, -0.35f, 0);
            iw.glint = iw.Ps("Geada", ParticleSystemSimulationSpace.World, 12, 6, 0.9f, 1.4f, 0.05f, 0.1f, Vector3.up * 0.25f, 0.85f, new Color(1, 1, 1, 0.9f), new Color(fx.r, fx.g, fx.b, 0.8f));
        }

        /// <summary>
        /// Builds one looping sphere-emitter child. Its particles have zero start speed, so all
        /// drift comes from velocity over lifetime. Start lifetime, size and colour are random
        /// between the given pairs.
        /// </summary>
        ParticleSystem Ps(string name, ParticleSystemSimulationSpace space, int max, float rate, float life0, float life1, float size0, float size1, Vector3 vel, float radius, Color c0, Color c1)
        {
            var go = new GameObject(name); go.transform.SetParent(transform, false);
            // Stopped and cleared here so nothing emits until setup is finished, and the system is
            // started only by the Play at the end.
            var ps = go.AddComponent<ParticleSystem>(); ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            var m = ps.main;
            m.loop = true; m.playOnAwake = false; m.maxParticles = max; m.simulationSpace = space;
            m.startLifetime = new ParticleSystem.MinMaxCurve(life0, life1); m.startSize = new ParticleSystem.MinMaxCurve(size0, size1);
            m.startSpeed = 0f; m.startRotation = new ParticleSystem.MinMaxCurve(0, Mathf.PI * 2);
            m.startColor = new ParticleSystem.MinMaxGradient(c0, c1);
            var e = ps.emission; e.rateOverTime = rate;
            var sh = ps.shape; sh.enabled = true; sh.shapeType = ParticleSystemShapeType.Sphere; sh.radius = radius;
            var v = ps.velocityOverLifetime; v.enabled = true; v.space = ParticleSystemSimulationSpace.Local;
            // Only vel.y is used. For the body, 0.45 gives an upward speed of 0.315 to 0.54, with
            // a sideways wobble of ±0.08.
            v.x = new ParticleSystem.MinMaxCurve(-0.08f, 0.08f); v.y = new ParticleSystem.MinMaxCurve(vel.y * 0.7f, vel.y * 1.2f); v.z = new ParticleSystem.MinMaxCurve(-0.08f, 0.08f);
            var rot = ps.rotationOverLifetime; rot.enabled = true; rot.z = new ParticleSystem.MinMaxCurve(-1.2f, 1.2f);
            var sz = ps.sizeOverLifetime; sz.enabled = true;
            // The size multiplier is 0.55 at birth, peaks at 1 at 30% of the particle's life and
            // shrinks to 0.15 at death.
            sz.size = new ParticleSystem.MinMaxCurve(1f, new AnimationCurve(new Keyframe(0, 0.55f), new Keyframe(0.3f, 1f), new Keyframe(1, 0.15f)));
            var col = ps.colorOverLifetime; col.enabled = true;
            var g = new Gradient();
            // The colour keys are white, so the start colour's hue is kept. Alpha fades in to full
            // by 18% of life, is 0.7 at 60% and reaches 0 at the end.
            g.SetKeys(new GradientColorKey[] { new GradientColorKey(Color.white, 0), new GradientColorKey(Color.white, 1) },
                      new GradientAlphaKey[] { new GradientAlphaKey(0f, 0), new GradientAlphaKey(1f, 0.18f), new GradientAlphaKey(0.7f, 0.6f), new GradientAlphaKey(0f, 1f) });
            col.color = new ParticleSystem.MinMaxGradient(g);
            var r = ps.GetComponent<ParticleSystemRenderer>(); r.sharedMaterial = mat; r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off; r.receiveShadows = false;
            ps.Play();
            return ps;
        }

        void Update()
        {
            // The next check comes 0.5 to 0.7 s later. The random part spreads the checks of many
            // wisps over different frames.
            check -= Time.deltaTime; if (check > 0) return; check = 0.5f + Random.value * 0.2f;
            // With no camera at all, vis depends only on the particle setting.
            var c = CameraRig.I != null ? CameraRig.I.cam : Camera.main;
            // Particles off kills the sparkle like any other effect.
            bool vis = GfxPrefs.Particles > 0 && (c == null || (c.transform.position - transform.position).sqrMagnitude < 70f * 70f);
            // The trail needs a particle level above 1, while the body and glint need only a level
            // above 0.
            Set(body, vis); Set(trail, vis && GfxPrefs.Particles > 1); Set(glint, vis);
        }
        static void Set(ParticleSystem ps, bool on)
        {
            if (ps == null) return;
            // Only acts on a change of state. StopEmitting lets live particles finish their
            // lifetime instead of vanishing.
            if (on && !ps.isEmitting) ps.Play(); else if (!on && ps.isEmitting) ps.Stop(true, ParticleSystemStopBehavior.StopEmitting);
        }

        static Material mat;
    }
    // Summon flame look: flame children flicker upward, pulse children throb, and
    // wisps drift up off the pile. Render only; skipped beyond 70 m from the camera.
    public class SummonFlameFx : MonoBehaviour
    {
        /// <summary>
        /// The caller fills these lists. Null entries are skipped each frame.
        /// </summary>
        public readonly System.Collections.Generic.List<Transform> flames = new System.Collections.Generic.List<Transform>(), pulses = new System.Collections.Generic.List<Transform>();
        /// <summary>
        /// c0 and c1 are the mote start and end colours. c1 has zero alpha.
        /// </summary>
        public Color c0 = new Color(1f, 0.30f, 0.40f), c1 = new Color(0.40f, 0f, 0.05f, 0f);
        public float size = 1f;
        /// <summary>
        /// ph holds one random phase per flame, then per pulse, so that the children flicker out of
        /// step.
        /// </summary>
        float[] ph; float moteT;
        void Update()
        {
            var cam = Camera.main;
            if (cam != null && (cam.transform.position - transform.position).sqrMagnitude > 70f * 70f) return;
            float t = Time.time;
            int n = flames.Count + pulses.Count;
            // Reallocated whenever the combined count changes, which gives every child a fresh
            // phase from 0 to 20.
            if (ph == null || ph.Length != n) { ph = new float[n]; for (int i = 0; i < n; i++) ph[i] = Random.value * 20; }
            for (int i = 0; i < flames.Count; i++)
            {
                var f = flames[i]; if (f == null) continue;
                float p = ph[i];
                // The y scale ranges from about 0.7 to 1.25: 0.8, plus 0 to 0.35 of Perlin noise,
                // plus a fast ±0.1 sine.
                float curl = 0.8f + 0.35f * Mathf.PerlinNoise(t * 4.5f + p, p) + 0.10f * Mathf.Sin(t * 15f + p);
                f.localScale = new Vector3(1 + 0.10f * Mathf.Sin(t * 9f + p), curl, 1f);
            }
            for (int i = 0; i < pulses.Count; i++)
            {
                var c = pulses[i]; if (c == null) continue;
                float p = ph[flames.Count + i];
                // Pulses scale uniformly between about 0.85 and 1.15.
                c.localScale = Vector3.one * (0.85f + 0.3f * Mathf.PerlinNoise(t * 3f + p, p));
            }
            // flame wisps rising off the pile; none when particles are off
            moteT -= Time.deltaTime; if (moteT > 0 || GfxPrefs.Particles <= 0) return;
            // A mote is spawned every 0.08 s at particle level 2 or above (about 12 per second),
            // otherwise every 0.16 s.
            moteT = GfxPrefs.Particles >= 2 ? 0.08f : 0.16f;
            float sz = size;
            // The spawn height of 0.3 to 2.2 and the 0.45 jitter sphere both scale with size. The
            // velocity and lifetime do not.
            using (NetSync.Local())
                Fx.Mote(transform.position + Vector3.up * (Random.Range(0.3f, 2.2f) * sz) + Random.insideUnitSphere * 0.45f * sz,
                    new Vector3(Random.Range(-0.3f, 0.3f), Random.Range(0.8f, 1.8f), Random.Range(-0.3f, 0.3f)), c0, c1, Random.Range(0.05f, 0.11f) * sz, Random.Range(0.5f, 0.9f), 0f);
        }
    }

    // ----------------------------------------------------------------- DEFINITIONS
    // One template = the look and stats of a monster type.
    public class MonsterDef
    {
        public int id;
        public string name;
        public Zone zone;
        public int lvMin, lvMax;
        public MModel model;
        public Color color, color2, fx;
        // combat
        public float hp, dmg, speed;
        public float aggro = 11, leash = 32, range = 1.8f;
        public MAttack basic;
        public MSpecial special, special2;
        public float specialCd = 7, special2Cd = 99;
        public float knockResist;
        public bool boss, giant;
        public float scale = 1f;
        public float radius = 0.45f;        // hitbox
        public float attackRate = 1.6f, projSpeed = 15f;
        public string set;
        // encounter
        public bool dummy;
        public bool elite;
        public bool sea, abyss, raid;
        public bool dungeonElite, dungeonBoss, corruptBoss;
        public bool fun;
        public bool corruptLook;
        public int look;
        public float xpMult = 1f;
        public int packMin = 1, packMax = 2;
        public int drop = -1;
        public int colossus = -1;
        /// <summary>
        /// MemberwiseClone is shallow, so any reference-type field is shared between the copy and
        /// the source.
        /// </summary>
        public MonsterDef CloneDef() { return (MonsterDef)MemberwiseClone(); }
    }

    // The training monster: soaks hits without moving and without attacking.
    public class DummyBrain : IFighterBrain
    {
        public FighterCommand Tick(Fighter self)
        {
            // Full reset only after 3 s without being hit.
            if (self.hp < self.maxHp && Time.time - self.lastHurtTime > 3f) self.hp = self.maxHp;
            return default;
        }
    }
}
