using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>A "Storm" that closes in on the arena: at the warning mark a ring of
    /// lightning bolts appears at the radius; once active the ring shrinks over time,
    /// strikes flash around its edge, and anyone left outside is pulled back in and
    /// zapped. Below a set radius the walls become electrified.</summary>
    public class Storm : MonoBehaviour
    {
        public static Storm I;

        public static readonly Color BoltColor = new Color(0.45f, 0.9f, 1f);

        public float warnAt = 50f;   // mark: warning phase
        public float startAt = 60f;  // mark: storm active
        public float endAt = 150f;   // mark: ring fully shrunk
        public float startRadius = 24f;
        public float endRadius = 4f;
        public float electrifyBelow = 11f; // radius at which walls electrify
        public float dps = 9f;             // damage to fighters outside the ring

        public bool running; // whether the storm clock runs
        public float Radius { get; private set; }
        public float Elapsed { get; private set; }

        public bool Active => Elapsed >= startAt;
        public bool Warning => Elapsed >= warnAt && Elapsed < startAt;
        public float TimeToStart => startAt - Elapsed;
        public bool WallsElectrified => Active && Radius < electrifyBelow;

        // Pre-instantiated ring of bolt meshes, placed on the ring's edge each frame.
        const int Segments = 96;
        readonly List<Transform> bolts = new();
        readonly List<float> phases = new();
        float strikeTimer;
        bool warned;
        bool electrified;
        readonly Dictionary<Fighter, float> zapTimers = new();

        void Awake()
        {
            I = this;
            for (int k = 0; k < Segments; k++)
            {
                var b = VoxelFactory.Cube(transform, Vector3.zero, new Vector3(0.18f, 1f, 0.18f),
                    k % 3 == 0 ? Color.white : BoltColor, true, false, true, "v").transform;
                bolts.Add(b);
                phases.Add(Random.value * 10f);
            }
            ResetStorm();
        }

        /// <summary>Resets to the pre-storm state (new match).</summary>
        public void ResetStorm()
        {
            Elapsed = 0f;
            Radius = startRadius;
            warned = false;
            electrified = false;
            zapTimers.Clear();
            ArenaBuilder.I?.SetElectrified(false);
        }

        /// <summary>Guest side: adopt the host's clock so everyone sees the same ring.</summary>
        public void SetFromNetwork(float elapsed, bool isRunning)
        {
            Elapsed = elapsed;
            running = isRunning;
            // Radius comes from the host's elapsed time, not from stepping locally, so guests snap
            // to the same ring after a late join or a gap.
            Radius = RadiusAt(elapsed);
        }

        public float RadiusAt(float elapsed)
        {
            // Before startAt, warning included, the ring stays at full size.
            if (elapsed < startAt) return startRadius;
            // Clamped, so past endAt the radius holds at endRadius; endAt must differ from startAt
            // or the division yields infinity or NaN.
            float t = Mathf.Clamp01((elapsed - startAt) / (endAt - startAt));
            // Eases out: at a quarter of the way in time, t becomes 1 - 0.75² = 0.4375, so
            // defaults give 24 + (4 - 24) * 0.4375 = 15.25 rather than the linear 19.
            t = 1f - (1f - t) * (1f - t); // shrinks fast at first, then eases to the core
            return Mathf.Lerp(startRadius, endRadius, t);
        }

        /// <summary>Signed distance past the ring edge: &lt;0 inside the platform,
        /// >0 in the lethal ring outside.</summary>
        public float DistanceOutside(Vector3 p) => Combat.Flat(p).magnitude - Radius;

        void Update()
        {
            float dt = Time.deltaTime;
            // Only the clock owner advances time and fires one-shot banners; guests get Elapsed
            // and Radius through SetFromNetwork.
            if (running && !NetSync.IsClient)
            {
                Elapsed += dt;
                Radius = RadiusAt(Elapsed);

                // The warned flag makes the banner fire once per match; ResetStorm clears it.
                if (Elapsed >= warnAt && !warned)
                {
                    warned = true;
                    Fx.Banner("A TEMPESTADE SE APROXIMA", "o cerco de trovões começa em 10s!", BoltColor, 2.2f);
                    Sfx.Play(Snd.Thunder, 0.8f, 0.9f, 0f);
                }
                // Fires once when the radius first drops below electrifyBelow; with defaults that
                // is partway through the shrink, and the flag keeps it from repeating.
                if (Active && !electrified && Radius < electrifyBelow)
                {
                    electrified = true;
                    Fx.Banner("PAREDES ELETRIFICADAS", "wall slam causa dano extra!", BoltColor, 2f);
                    Sfx.Play(Snd.Thunder, 1f, 1.1f, 0f);
                    Fx.Flash(BoltColor, 0.4f);
                }
            }

            // Visual sync runs on everyone (host and guests): wall electrification,
            // ring rebuild, strike FX are all local cosmetics.
            using (NetSync.Local())
            {
                // Applied every frame from WallsElectrified, so guests, who never run the block
                // above, still match the host.
                ArenaBuilder.I?.SetElectrified(WallsElectrified);

                float t = Time.time;
                // The small margin turns bolts on right at warnAt despite float rounding of the
                // synced clock.
                bool inStorm = Elapsed >= warnAt - 0.01f;
                for (int k = 0; k < bolts.Count; k++)
                {
                    var b = bolts[k];
                    if (b == null) continue;
                    if (!inStorm)
                    {
                        if (b.gameObject.activeSelf) b.gameObject.SetActive(false);
                        continue;
                    }
                    if (!b.gameObject.activeSelf) b.gameObject.SetActive(true);

                    // Bolts stand on the ring's edge and drift slowly around it; height
                    // and thickness flicker per bolt.
                    float basePhase = k / (float)Segments * Mathf.PI * 2f;
                    float angle = basePhase + t * 0.15f; // slow drift around the ring
                    float flicker = Mathf.PerlinNoise(phases[k], t * 6f); // 0-1 per bolt
                    // Before activation: 1 to 4 units tall; active: 2.5 to 9.5 units. Y is half
                    // the height so each bolt's base sits on the ground.
                    float height = (Active ? 2.5f : 1f) + flicker * (Active ? 7f : 3f); // tall crackling spikes in the storm, low flickers before
                    float width = 0.08f + flicker * 0.2f;                               // randomized thickness
                    b.localPosition = new Vector3(Mathf.Cos(angle) * Radius, height * 0.5f, Mathf.Sin(angle) * Radius);
                    b.localScale = new Vector3(width, height, width);
                    b.localRotation = Quaternion.Euler(Mathf.Sin(t * 13f + k) * 8f, angle * Mathf.Rad2Deg, 0f);
                }

                if (running && Active)
                {
                    // Volume climbs from 0.5 at full radius to 1.0 at zero; with defaults it
                    // reaches 0.5 + 0.5 * (1 - 4/24) ≈ 0.92.
                    Sfx.StormAmbience(0.5f + 0.5f * (1f - Radius / startRadius));
                    strikeTimer -= dt;
                    // A loop, not an if: a long frame spends all overdue strikes, so the rate
                    // stays about 10 strikes per second whatever the frame rate.
                    while (strikeTimer <= 0f)
                    {
                        strikeTimer += Random.Range(0.05f, 0.14f); // sometimes near-simultaneous double flashes
                        float ang = Random.value * Mathf.PI * 2f;
                        // mostly just outside the platform, sometimes slapping it
                        Vector3 pos = new Vector3(Mathf.Cos(ang), 0f, Mathf.Sin(ang))
                            * (Radius + Random.Range(-0.3f, 1.5f));
                        bool big = Random.value < 0.18f;
                        Fx.Lightning(pos + Vector3.up * 24f + Random.insideUnitSphere * 2f,
                            pos, BoltColor, big ? 0.22f : 0.1f, 10, big ? 0.25f : 0.15f);
                        Fx.Burst(pos + Vector3.up * 0.1f, BoltColor, big ? 8 : 3,
                            big ? 8f : 5f, 0.1f, 0.35f, 14f, 0.6f);
                        if (big)
                        {
                            Fx.Ring(pos, 0.2f, BoltColor, 14, 5f, 0.1f, 0.15f, 0.3f);
                            if (Random.value < 0.5f)
                                Sfx.Play(Snd.Zap, 0.3f, Random.Range(0.8f, 1.2f), 0.06f);
                        }
                    }
                    // static motes around the whole storm
                    for (int k = 0; k < 4; k++)
                    {
                        float ang = Random.value * Mathf.PI * 2f;
                        Fx.Mote(new Vector3(Mathf.Cos(ang), 0.1f, Mathf.Sin(ang)) * Radius,
                            Vector3.up * Random.Range(1f, 4f), Color.white, BoltColor,
                            0.08f, 0.3f, 0f);
                    }
                }
                else
                {
                    Sfx.StormAmbience(Warning ? 0.25f : 0f);
                }
            }
        }

        /// <summary>Applied per living fighter while the storm runs and is active:
        /// anyone outside the ring is pulled back toward the center and zapped every
        /// half second, harder as the ring shrinks.</summary>
        public void Affect(Fighter f, float dt)
        {
            if (!Active || !running || !f.IsAlive) return;
            float outside = DistanceOutside(f.transform.position);
            // Fighters on or inside the edge are untouched and keep their zap timer, so coming
            // back out strikes on the timer's remaining value.
            if (outside <= 0f) return;

            // the wind: blows fighters outside the ring straight back
            Vector3 outDir = -Combat.Flat(f.transform.position).normalized;
            // Pull grows with depth: 2 units outside gives 5 + 1.6 = 6.6.
            f.AddPull(outDir * (5f + outside * 0.8f));

            var timers = zapTimers;
            // A fighter with no entry reads 0, so the first frame outside strikes at once.
            timers.TryGetValue(f, out float zap);
            zap -= dt;
            if (zap <= 0f)
            {
                zap = 0.5f;
                // Half of dps per strike, two strikes a second, times 1 to 2 as the ring shrinks:
                // at endRadius 4 each strike is 9 * 0.5 * (1 + 20/24) = 8.25.
                float strikeDps = dps * 0.5f * (1f + (1f - Radius / startRadius));
                f.TakeTrueDamage(strikeDps, null, BoltColor, true);
                Vector3 hitPos = f.transform.position;
                Fx.Lightning(hitPos + Vector3.up * 16f + Random.insideUnitSphere,
                    hitPos + Vector3.up, BoltColor, 0.14f, 10, 0.2f);
                Fx.Sparks(hitPos + Vector3.up, Vector3.up, BoltColor, 10, 10f, 1f, 0.3f);
                Sfx.Play(Snd.Zap, 0.7f, 1f, 0.06f);
                Fx.Shake(0.15f, 0.1f);
                f.knockVel += outDir * 6f;
            }
            // Entries are never removed until ResetStorm, so a fighter keeps its last timer value.
            timers[f] = zap;
        }
    }
}
