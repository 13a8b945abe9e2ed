/*
 * Poses a fighter's bones and its weapon socket (the transform this component sits on) in
 * LateUpdate, at execution order 50, after animation has set the frame's pose. Find locates the
 * Fighter and the Torso and Hips bones once. LateUpdate then decides whether the fighter is acting
 * or engaged and eases a stance weight that bends torso, arms, legs and head per stance id, then
 * places the socket. Stance branches write stanceDir, stanceUp and stanceW, which the socket steps
 * read and zero in the same frame. The off-hand Reach runs last because it reads the socket's
 * final placement.
 */
using System.Collections.Generic;
using static SelvaNex.Guitar;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Poses the weapon socket and the body for the held weapon. Shortly after fighting the
    /// character takes a ready stance. A weapon with a rest slot goes there when not in use:
    /// across the back, on the back, or in a scabbard at the hip. Staves show a floating hand
    /// effect. The off hand joins two-handed weapons and the lance.
    /// </summary>
    [DefaultExecutionOrder(50)]
    public class WeaponStow : MonoBehaviour
    {
        // Where the sheathed sword's guard sits (hips space).
        static readonly Vector3 SheathGuard = new Vector3(-0.2f, 0.1f, 0.2f);
        // Direction from the guard toward the handle (hips space).
        static readonly Vector3 SheathHandleDir = new Vector3(0.4f, 0.25f, 0.88f).normalized;
        // Fx palettes for the handheld magic.
        static readonly Color FireCore = new Color(1.0f, 0.98f, 0.82f), FireY = new Color(1.0f, 0.86f, 0.30f),
            FireO = new Color(1.0f, 0.55f, 0.12f), FireR = new Color(0.95f, 0.25f, 0.06f);
        /// <summary>
        /// Kind 1 of the hand magic takes its core, shell, ring, satellite and halo colours from
        /// this set; the Fire set above colours the kind 0 flame and its motes.
        /// </summary>
        static readonly Color HealCore = new Color(0.92f, 1.0f, 0.94f), HealA = new Color(0.32f, 0.95f, 0.52f),
            HealB = new Color(0.55f, 1.0f, 0.70f), HealGold = new Color(1.0f, 0.93f, 0.60f);

        /// <summary>
        /// Found once by Find in the parent chain; while it is null, a monster or without a model,
        /// LateUpdate only puts the socket back and returns.
        /// </summary>
        Fighter f;
        /// <summary>
        /// Looked up by name anywhere under the root. A missing torso stops all posing; a missing
        /// hips bone makes the scabbard, the sword's rest point and the knives' aim fall back to
        /// the torso or the fighter transform.
        /// </summary>
        Transform torso, hips;
        /// <summary>
        /// Blend between the rest slot (0) and the pose already on the socket this frame (1);
        /// weapons without a rest slot are held at 1.
        /// </summary>
        float hand = 1f;            // 1 in the hand, 0 at the rest slot
        /// <summary>
        /// Time.time until which a stowable weapon stays drawn; refreshed while acting or engaged
        /// and zeroed on a weapon change, so a weapon that starts at rest stays there until
        /// something refreshes it.
        /// </summary>
        float activeUntil;
        float stance;               // 0..1 ready stance weight
        /// <summary>
        /// moveK is the smoothed horizontal speed divided by 4 m/s, clamped to 0..1. Starting
        /// lastAction at -99 keeps the 5 s engagement window closed until a real action, hurt or
        /// hit.
        /// </summary>
        float moveK, lastAction = -99f, swapAt = -99f;
        /// <summary>
        /// Fighter position from the previous frame; moveK is derived from the difference.
        /// </summary>
        Vector3 lastPos;
        /// <summary>
        /// Filled the first time the wid 15 stance runs; a null result is searched again on later
        /// stance frames.
        /// </summary>
        GuitarHold guitar;
        /// <summary>
        /// Set before the lookups, so Find runs once even when nothing is found.
        /// </summary>
        bool searched;
        /// <summary>
        /// Starts at -1 so the first frame counts as a weapon change and sets hand, swapAt and
        /// activeUntil.
        /// </summary>
        int lastWid = -1;
        // Extra wrist rotation set by other scripts; eases back to identity while not acting.
        public Quaternion wristGrip = Quaternion.identity;
        /// <summary>
        /// While f.holdingTool is true the socket sits at its origin with only this rotation and
        /// every weapon pose is skipped.
        /// </summary>
        public Quaternion toolGrip = Quaternion.identity; // socket rotation while a tool is held
        /// <summary>
        /// Built on first use by UpdateSaya, then hidden and shown rather than rebuilt while it
        /// exists.
        /// </summary>
        Transform saya;               // the sword's scabbard, on the hips, while it is stowed
        /// <summary>
        /// Rises at 14 per second while acting and falls at 5 per second otherwise; only the wid 11
        /// branch moves it.
        /// </summary>
        float daggerAtk;              // 0..1 the knives' strike blend
        /// <summary>
        /// Eased back to 0 at 2.2 m/s after each frame's use, so a 0.44 m jab settles in 0.2 s.
        /// Under the lance aim it moves the socket 0.8 of its length along the aim.
        /// </summary>
        public float thrust;          // lance jab along the aim (local +Z), metres, eases to 0
        /// <summary>
        /// Lets the left socket be reset to identity once, on the first frame after leaving wid 11,
        /// instead of every frame.
        /// </summary>
        bool reversed;                // left socket turned for the knives; reset when leaving them
        /// <summary>
        /// Written only by stance branches that point the weapon; read by the two-handed and spear
        /// steps.
        /// </summary>
        Vector3 stanceDir = Vector3.forward; // weapon direction the stance wants (world)
        Vector3 stanceUp = Vector3.up;
        /// <summary>
        /// Cleared after the socket steps, so a direction applies only in frames whose stance
        /// branch set it again.
        /// </summary>
        float stanceW;                // 0..1: how far the stance direction applies this frame
        /// <summary>
        /// Eased toward 1 at 8 per second for casting and 3 per second for guarding, and back at 5
        /// and 4 per second.
        /// </summary>
        float staffGuard, staffCast;  // 0..1 staff guard and cast blends
        Transform handFx;             // the magic floating over the off hand: flame or heal orb
        /// <summary>
        /// -1 means nothing built yet; a different kind on the next call destroys and rebuilds the
        /// effect.
        /// </summary>
        int handFxKind = -1;
        /// <summary>
        /// Order is fixed by BuildHandFx and UpdateHandFx indexes into it: for the flame nine
        /// tongues then the core; for the orb the core, two shells, two rings, three satellites and
        /// the halo.
        /// </summary>
        Transform[] hfParts;          // flickering tongues / orb layers
        /// <summary>
        /// Per-part offsets that keep the flame tongues' noise and sway out of step.
        /// </summary>
        float[] hfPhase;
        /// <summary>
        /// Countdowns in seconds for the two mote streams; they tick only while the effect is
        /// strong enough to emit.
        /// </summary>
        float handFxMote, handFxMote2;
        /// <summary>
        /// Compared with Time.time; the aim applies only while the lance is acting before this
        /// moment.
        /// </summary>
        public float lanceAimUntil;    // the lance aims along the facing until this time
        /// <summary>
        /// Positive values tip the point below the horizontal, since the aim is turned about the
        /// heading's right-hand axis.
        /// </summary>
        public float lanceTipDown;     // downward pitch of that aim, degrees
        /// <summary>
        /// Moves at 16 per second, so a full blend in or out takes about 0.06 s.
        /// </summary>
        float lanceAim;                // eased aim share, so the pose never snaps
        /// <summary>
        /// restFlip rolls the socket 180 degrees for wid 8 at rest; restRoll rolls it 90 degrees
        /// for wid 1 and 25.
        /// </summary>
        float restFlip, restRoll;      // 0..1 rest twists of the socket

        /// <summary>
        /// Runs on the first LateUpdate.
        /// </summary>
        void Find()
        {
            searched = true;
            f = GetComponentInParent<Fighter>();
            // Searching from the root finds the bones even when this socket sits deep inside an
            // arm.
            var root = transform.root;
            torso = Deep(root, "Torso");
            hips = Deep(root, "Hips");
            // Seeds lastPos so the first frame's speed is not measured from the origin.
            if (f != null) lastPos = f.transform.position;
        }

        /// <summary>
        /// Depth-first, parent before children; returns the first transform named n, t itself
        /// included, or null.
        /// </summary>
        static Transform Deep(Transform t, string n)
        {
            if (t.name == n) return t;
            // The truth test on r is Unity's object test, so a destroyed transform counts as not
            // found.
            for (int i = 0; i < t.childCount; i++) { var r = Deep(t.GetChild(i), n); if (r) return r; }
            return null;
        }

        // The scabbard: built once on the hips (or torso), shown only while the sword is carried.
        void UpdateSaya(bool on)
        {
            // Hips are preferred; the torso is the belt only when no hips bone was found.
            var belt = hips ? hips : torso;
            // Turning off, or having no bone to hang on, hides an existing scabbard and keeps it
            // for reuse.
            if (!on || belt == null) { if (saya && saya.gameObject.activeSelf) saya.gameObject.SetActive(false); return; }
            if (saya == null)
            {
                // The local pose matches the sword's rest pose: mouth at SheathGuard, local +Z
                // running away from the handle direction, so the cubes below extend along the
                // scabbard's length.
                saya = new GameObject("Saya").transform;
                saya.SetParent(belt, false);
                saya.localPosition = SheathGuard;
                saya.localRotation = Quaternion.LookRotation(-SheathHandleDir, Vector3.up);
                var c = VoxelFactory.Hex("1d1826");
                var leather = VoxelFactory.Hex("3a2a4a");
                var gold = VoxelFactory.Hex("c9a24a");
                // Along local +Z the body spans about 0.08 to 1.12, with bands near the mouth, at
                // 0.3 and at the tip.
                VoxelFactory.Cube(saya, new Vector3(0f, 0.005f, 0.6f), new Vector3(0.07f, 0.1f, 1.04f), c, false, false, true, "v");
                VoxelFactory.Cube(saya, new Vector3(0f, 0.058f, 0.6f), new Vector3(0.05f, 0.012f, 0.98f), leather, false, false, true, "v");
                VoxelFactory.Cube(saya, new Vector3(0f, 0.005f, 0.1f), new Vector3(0.085f, 0.115f, 0.05f), gold, false, false, true, "v");
                VoxelFactory.Cube(saya, new Vector3(0f, 0.005f, 0.3f), new Vector3(0.08f, 0.11f, 0.03f), leather, false, false, true, "v");
                VoxelFactory.Cube(saya, new Vector3(0f, 0.005f, 1.12f), new Vector3(0.08f, 0.11f, 0.05f), gold, false, false, true, "v");
                // Any collider under the scabbard is destroyed, leaving it visual only.
                foreach (var col in saya.GetComponentsInChildren<Collider>()) Destroy(col);
            }
            else if (saya.parent != belt)
            {
                // Reparented with its local pose kept when the belt bone changed.
                saya.SetParent(belt, false);
            }
            if (!saya.gameObject.activeSelf) saya.gameObject.SetActive(true);
        }

        // One cube of a hand effect, turned by rot.
        Transform HfCube(Transform parent, Vector3 at, Vector3 size, Color c, Quaternion rot)
        {
            // Builds one cube through VoxelFactory and overrides its local rotation; the returned
            // transform lets callers store it in hfParts.
            var t = VoxelFactory.Cube(parent, at, size, c, true, false, false, "v").transform;
            t.localRotation = rot;
            return t;
        }

        // Builds the floating hand magic: a flickering flame (kind 0) or a breathing healing
        // orb (kind 1).
        void BuildHandFx(int kind)
        {
            // Parented to the fighter, not the hand; UpdateHandFx sets its world position and yaw
            // every frame, so the parent only carries it and scales it.
            handFx = new GameObject(kind == 0 ? "ChamaNaMao" : "EsferaDeCura").transform;
            handFx.SetParent(f.transform, false);
            var parts = new List<Transform>();
            var phase = new List<float>();
            if (kind == 0)
            {
                // six outer tongues around the palm, three inner ones, plus a white core
                for (int i = 0; i < 9; i++)
                {
                    // Tongues sit every 40 degrees: 0 to 200 for the six outer ones at 6 cm, 240
                    // to 320 for the three inner ones at 2.5 cm.
                    float a = i * 40f * Mathf.Deg2Rad;
                    bool low = i >= 6;
                    float rr = low ? 0.025f : 0.06f;
                    var tongue = VoxelFactory.Pivot(handFx, new Vector3(Mathf.Cos(a) * rr, -0.05f, Mathf.Sin(a) * rr), "Lingua");
                    // Outer tongues alternate FireR on even and FireO on odd indices; inner ones
                    // are FireY except the last, which is FireCore.
                    var col = low ? (i == 8 ? FireCore : FireY) : (i % 2 == 0 ? FireR : FireO);
                    float w = low ? 0.075f : 0.1f, h = low ? 0.26f : 0.2f;
                    // The body cube is centred at half its height so its base sits on the pivot
                    // and scaling the pivot's Y stretches it upward. Example: outer h 0.2 puts the
                    // body centre at 0.1 and the tip centre at 0.19.
                    HfCube(tongue, new Vector3(0f, h * 0.5f, 0f), new Vector3(w, h, w), col, Quaternion.Euler(0, 45, 0));
                    HfCube(tongue, new Vector3(0f, h * 0.95f, 0f), new Vector3(w * 0.55f, h * 0.35f, w * 0.55f), Color.Lerp(col, FireY, 0.5f), Quaternion.Euler(0, 45, 0));
                    parts.Add(tongue);
                    // Random 0..10 so the tongues flicker out of step.
                    phase.Add(Random.value * 10f);
                }
                // The core is added last; UpdateHandFx treats the final entry as the core.
                parts.Add(HfCube(handFx, new Vector3(0, 0.01f, 0), Vector3.one * 0.09f, FireCore, Quaternion.Euler(45, 45, 0)));
                phase.Add(0f);
            }
            else
            {
                // breathing orb: bright core, two shells, two rings, three satellites and a halo below
                parts.Add(HfCube(handFx, Vector3.zero, Vector3.one * 0.08f, HealCore, Quaternion.Euler(45, 45, 0)));
                // Index 1: two crossed cubes that spin and breathe together.
                var shellA = VoxelFactory.Pivot(handFx, Vector3.zero, "CamadaA");
                HfCube(shellA, Vector3.zero, Vector3.one * 0.16f, HealA, Quaternion.Euler(45, 45, 0));
                HfCube(shellA, Vector3.zero, Vector3.one * 0.16f, HealA, Quaternion.Euler(0, 45, 45));
                parts.Add(shellA);
                // Index 2, breathing in counter-phase to index 1.
                var shellB = VoxelFactory.Pivot(handFx, Vector3.zero, "CamadaB");
                HfCube(shellB, Vector3.zero, Vector3.one * 0.135f, HealB, Quaternion.Euler(45, 0, 45));
                parts.Add(shellB);
                // Indices 3 and 4.
                for (int k = 0; k < 2; k++)
                {
                    var ring = VoxelFactory.Pivot(handFx, Vector3.zero, "Anel");
                    // First ring: 10 cubes every 36 degrees at 21 cm; second ring: 8 cubes every
                    // 45 degrees at 17 cm.
                    int n = k == 0 ? 10 : 8;
                    float rr = k == 0 ? 0.21f : 0.17f;
                    for (int i = 0; i < n; i++)
                    {
                        float a = i * Mathf.PI * 2f / n;
                        // Each cube is turned by its own angle so it keeps the same face toward
                        // the ring centre; colours alternate HealB and HealCore.
                        HfCube(ring, new Vector3(Mathf.Cos(a) * rr, 0, Mathf.Sin(a) * rr), new Vector3(0.028f, 0.012f, 0.028f), i % 2 == 0 ? HealB : HealCore, Quaternion.Euler(0, -a * Mathf.Rad2Deg, 0));
                    }
                    parts.Add(ring);
                }
                // Indices 5 to 7: each cube sits 27 cm out on its pivot's X, so turning the pivot
                // swings it in an orbit.
                for (int i = 0; i < 3; i++)
                {
                    var sat = VoxelFactory.Pivot(handFx, Vector3.zero, "Satelite");
                    // The middle satellite is gold.
                    HfCube(sat, new Vector3(0.27f, 0f, 0f), Vector3.one * 0.045f, i == 1 ? HealGold : HealB, Quaternion.Euler(45, 45, 0));
                    parts.Add(sat);
                }
                // Index 8, 15 cm below the orb centre.
                var halo = VoxelFactory.Pivot(handFx, new Vector3(0, -0.15f, 0), "Aureola");
                for (int i = 0; i < 12; i++)
                {
                    // Twelve dashes every 30 degrees on a 13 cm circle; the extra 90 degree turn
                    // lays each dash's long X side along the circle. Example: a = 0 puts a dash at
                    // (0.13, 0, 0) with its long side turned onto Z.
                    float a = i * Mathf.PI / 6f;
                    HfCube(halo, new Vector3(Mathf.Cos(a) * 0.13f, 0f, Mathf.Sin(a) * 0.13f), new Vector3(0.05f, 0.008f, 0.018f), HealGold, Quaternion.Euler(0f, -a * Mathf.Rad2Deg + 90f, 0f));
                }
                parts.Add(halo);
                for (int i = 0; i < parts.Count; i++) phase.Add(i * 2.1f);
            }
            // Strips colliders from the whole effect so it only shows.
            foreach (var c in handFx.GetComponentsInChildren<Collider>()) Destroy(c);
            hfParts = parts.ToArray(); hfPhase = phase.ToArray();
        }

        /// <summary>
        /// kind -1 hides, 0 is the flame, 1 the orb; w is the fade-in weight (the staff guard
        /// blend) and handL the left hand it floats over.
        /// </summary>
        void UpdateHandFx(int kind, float w, Transform handL)
        {
            // Below 0.02 the effect is hidden but kept, so flicking the guard on and off does not
            // rebuild it.
            if (kind < 0 || w <= 0.02f || handL == null)
            {
                if (handFx != null) handFx.gameObject.SetActive(false);
                return;
            }
            // First use or a kind change destroys the old effect and builds the new one.
            if (handFx == null || handFxKind != kind)
            {
                if (handFx != null) Destroy(handFx.gameObject);
                handFxKind = kind;
                BuildHandFx(kind);
            }
            if (!handFx.gameObject.activeSelf) handFx.gameObject.SetActive(true);
            float t = Time.time, dt = Time.deltaTime;
            // Example: w 0.5 gives 0.5 and w 0.25 gives about 0.16, so the effect swells gently
            // from nothing.
            float grow = Mathf.SmoothStep(0f, 1f, w);

            // 42 cm above the hand, bobbing 4.5 cm up and down and drifting 2.5 cm along the
            // fighter's right, on separate periods.
            handFx.position = handL.position + Vector3.up * (0.42f + Mathf.Sin(t * 2.4f) * 0.045f) + f.transform.right * Mathf.Sin(t * 1.3f) * 0.025f;
            // Only the fighter's yaw is copied, so the effect stays upright whatever the hand
            // does.
            handFx.rotation = Quaternion.Euler(0f, f.transform.eulerAngles.y, 0f);

            if (kind == 0)
            {
                // At full weight the flame ends up 15 percent larger than built.
                handFx.localScale = Vector3.one * grow * 1.15f;
                // n counts the tongues only; the core at index n is animated separately.
                int n = hfParts.Length - 1;
                for (int i = 0; i < n; i++)
                {
                    var tn = hfParts[i]; float ph = hfPhase[i];
                    // Height scale: 0.75, plus noise up to 0.35, plus a flicker of ±0.15, so
                    // roughly 0.6 to 1.25.
                    float len = 0.75f + 0.35f * Mathf.PerlinNoise(t * 6.5f + ph, ph) + 0.15f * Mathf.Sin(t * 19f + ph);
                    // A random lean of about ±17 degrees, driven by noise along the time axis.
                    float lean = (Mathf.PerlinNoise(ph, t * 4f) - 0.5f) * 34f;
                    // The pivot's horizontal offset tells which way the tongue tilts outward.
                    var b = tn.localPosition; var dir = new Vector3(b.x, 0f, b.z);
                    float spin = i >= 6 ? 0f : 14f; // inner tongues only wobble
                    // Outer tongues tilt out by offset × 14 × 12 degrees, about 10 degrees at 6
                    // cm, plus the lean; every tongue yaws at 40 degrees per second from its own
                    // start angle.
                    tn.localRotation = Quaternion.Euler(dir.z * spin * 12f + lean, t * 40f + ph * 30f, -dir.x * spin * 12f + lean * 0.6f);
                    // Width and depth breathe ±15 percent while the height takes len.
                    tn.localScale = new Vector3(0.9f + 0.15f * Mathf.Sin(t * 13f + ph), len, 0.9f + 0.15f * Mathf.Cos(t * 11f + ph));
                }
                var core = hfParts[n];
                // The core pulses between 0.078 and 0.102.
                core.localScale = Vector3.one * (0.09f + Mathf.Sin(t * 21f) * 0.012f);
                core.localRotation = Quaternion.Euler(t * 200f, t * 260f, 0f);
            }
            else
            {
                // Ranges 0.92 to 1.08 at 3.2 radians per second.
                float breath = 1f + Mathf.Sin(t * 3.2f) * 0.08f;
                handFx.localScale = Vector3.one * grow;
                // The core pulses ±15 percent on its own faster rhythm.
                hfParts[0].localScale = Vector3.one * 0.08f * (1f + Mathf.Sin(t * 6f) * 0.15f);
                hfParts[1].localRotation = Quaternion.Euler(t * 45f, t * 70f, 0f);
                hfParts[1].localScale = Vector3.one * breath;
                hfParts[2].localRotation = Quaternion.Euler(-t * 60f, -t * 35f, t * 25f);
                hfParts[2].localScale = Vector3.one * (2f - breath); // breathes in counter-phase
                // The two rings are tilted in different fixed directions and spin opposite ways.
                hfParts[3].localRotation = Quaternion.Euler(28f, t * 110f, 12f);
                hfParts[4].localRotation = Quaternion.Euler(-34f, -t * 150f, -18f);
                for (int i = 0; i < 3; i++)
                {
                    float s = t * 140f + i * 120f; // 3 staggered orbits around the sphere
                    // Each satellite pivot yaws 140 degrees per second, a third of a turn apart
                    // from the next, and nods up to ±35 degrees.
                    hfParts[5 + i].localRotation = Quaternion.Euler(Mathf.Sin(t * 1.5f + i * 2f) * 35f, s, 0f);
                }
                var halo = hfParts[8];
                halo.localRotation = Quaternion.Euler(0f, t * 60f, 0f);
                // The halo spins slowly and pulses ±12 percent.
                halo.localScale = Vector3.one * (1f + Mathf.Sin(t * 2.2f) * 0.12f);
            }

            // Motes are emitted only once the guard is past 0.6 and GfxPrefs.Particles is above
            // zero.
            if (w > 0.6f && GfxPrefs.Particles > 0)
            {
                // Each stream emits when its timer reaches zero and rearms it, so at most one mote
                // per stream per frame.
                handFxMote -= dt; handFxMote2 -= dt;
                using (NetSync.Scope _ = NetSync.Local())
                {
                    Vector3 at = handFx.position;
                    if (kind == 0)
                    {
                        if (handFxMote <= 0f)
                        {
                            // Rearmed at 0.045 s, so at 60 fps a spark leaves every third frame,
                            // about 20 per second.
                            handFxMote = 0.045f;
                            Fx.Mote(at + new Vector3(Random.Range(-0.06f, 0.06f), 0.12f, Random.Range(-0.06f, 0.06f)),
                                new Vector3(Random.Range(-0.35f, 0.35f), Random.Range(1.6f, 2.8f), Random.Range(-0.35f, 0.35f)),
                                FireY, FireR, Random.Range(0.03f, 0.065f), Random.Range(0.35f, 0.55f));
                        }
                        if (handFxMote2 <= 0f)
                        {
                            handFxMote2 = 0.22f; // smoke rising and fading, sparse
                            Fx.Mote(at + Vector3.up * 0.3f, new Vector3(Random.Range(-0.15f, 0.15f), 0.9f, Random.Range(-0.15f, 0.15f)),
                                new Color(0.35f, 0.30f, 0.30f), new Color(0.20f, 0.20f, 0.22f), 0.07f, 0.6f);
                        }
                    }
                    else
                    {
                        if (handFxMote <= 0f)
                        {
                            handFxMote = 0.09f; // mote spun off the ring, drifting up
                            // The spawn point circles the orb at 22 cm, 7 radians per second, and
                            // the velocity pushes outward along the same offset plus upward.
                            float a = t * 7f; var off = new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * 0.22f;
                            Fx.Mote(at + off, off * 1.2f + Vector3.up * Random.Range(0.6f, 1f), HealCore, HealA, Random.Range(0.03f, 0.05f), 0.7f);
                        }
                        if (handFxMote2 <= 0f)
                        {
                            // A sparse second stream every 0.3 s from random points within 20 cm.
                            handFxMote2 = 0.3f;
                            Fx.Mote(at + Random.insideUnitSphere * 0.2f, new Vector3(Random.Range(-0.2f, 0.2f), Random.Range(0.3f, 0.6f), Random.Range(-0.2f, 0.2f)), HealGold, HealB, 0.04f, 0.9f);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The hand effect hangs under the fighter, not under this object, so it is destroyed here
        /// explicitly.
        /// </summary>
        void OnDestroy()
        {
            if (handFx != null) Destroy(handFx.gameObject);
        }

        // Centre of the hand's own meshes in world space (weapon meshes excluded), rescanned
        // every 0.75 s; falls back to the bone position when nothing sensible is found.
        bool fistOk;
        /// <summary>
        /// Stored in the hand's local space, so between scans the centre follows the hand.
        /// </summary>
        Vector3 fistLocal;
        /// <summary>
        /// -1 makes the first call scan at once.
        /// </summary>
        float fistScan = -1f;

        Vector3 FistCenter(Transform hand)
        {
            if (Time.time >= fistScan)
            {
                // Advanced before the scan, so a failed scan also waits 0.75 s before the next
                // try.
                fistScan = Time.time + 0.75f;
                fistOk = false;
                Bounds b = new Bounds();
                foreach (var r in hand.GetComponentsInChildren<MeshRenderer>())
                {
                    // Skips disabled renderers and anything under this socket (IsChildOf counts
                    // the socket itself), so the held weapon is not measured.
                    if (r == null || !r.enabled || r.transform.IsChildOf(transform)) continue;
                    if (f.model.weaponSocketL != null && r.transform.IsChildOf(f.model.weaponSocketL)) continue;
                    // The first renderer seeds the bounds; growing a default Bounds would drag the
                    // box toward the world origin.
                    if (!fistOk) { b = r.bounds; fistOk = true; }
                    else b.Encapsulate(r.bounds);
                }
                if (fistOk) fistLocal = hand.InverseTransformPoint(b.center);
                // A centre more than 35 cm from the bone counts as a bad scan, and the bone
                // position is used until the next scan.
                if (fistOk && fistLocal.magnitude > 0.35f) fistOk = false; // overshoot, retry later
            }
            return fistOk ? hand.TransformPoint(fistLocal) : hand.position;
        }

        // Swings one arm so its hand lands on a world point (arms are leaf bones).
        static void Reach(Transform arm, Transform handT, Vector3 target, float w)
        {
            // w blends from the arm's current rotation to the full swing; tiny weights and
            // near-zero vectors leave the arm alone.
            if (arm == null || handT == null || w <= 0.001f) return;
            // h runs from the pivot to the hand now, want from the pivot to the target.
            Vector3 pivot = arm.position, h = handT.position - pivot, want = target - pivot;
            if (h.sqrMagnitude < 1e-5f || want.sqrMagnitude < 1e-5f) return;
            // The world rotation turning h onto want is applied on top of the arm's rotation, so
            // the arm swings about its pivot without changing length; a target out of reach leaves
            // the hand on the line toward it. Example: w 0.5 swings halfway.
            arm.rotation = Quaternion.Slerp(arm.rotation, Quaternion.FromToRotation(h, want) * arm.rotation, w);
        }

        /// <summary>
        /// Each step starts from the transforms the previous one left: stance bones first, then
        /// socket pose, rest slot, scabbard, knives and finally the off hand.
        /// </summary>
        void LateUpdate()
        {
            if (!searched) Find();
            // The torso is required and hips are optional. Without a rig the socket is reset only
            // if a rest blend had moved it.
            if (f == null || f.isMonster || f.model == null || torso == null)
            {
                // no rig to pose: put the socket back if it was moved
                if (hand < 1f) { hand = 1f; transform.localPosition = Vector3.zero; transform.localRotation = Quaternion.identity; }
                return;
            }

            // A held tool takes its own grip; the weapon poses pause meanwhile.
            if (f.holdingTool)
            {
                // The tool grip replaces the pose, and the weapon state is reset so that leaving
                // the tool starts from held, with no stance and no wrist twist.
                transform.localPosition = Vector3.zero; transform.localRotation = toolGrip;
                hand = 1f; stance = 0f; wristGrip = Quaternion.identity;
                return;
            }

            var model = f.model;
            // wid is the stance id Jobs derives from the weapon id; every pose choice below
            // branches on it.
            int wid = Jobs.StanceId(f.weaponId);
            // The floor keeps dt above zero for the speed division and the easing rates.
            float now = Time.time, dt = Mathf.Max(Time.deltaTime, 0.0001f);
            if (wid != lastWid)
            {
                // A change restarts the swap clock and sends weapons with a rest slot (wid 0, 3, 5
                // and 14) straight to it without a stow motion.
                lastWid = wid;
                swapAt = now;
                // weapons with a rest slot start there
                hand = (wid == 0 || wid == 3 || wid == 5 || wid == 14) ? 0f : 1f;
                // Zeroed so the new weapon is not drawn until acting or engagement refreshes it.
                activeUntil = 0f;
            }
            // Flying or riding: only the weapon's own attack counts as acting.
            bool inAir = f.flying || f.mounted;
            // Grouping makes this (ground or air test && more than 0.6 s since the swap) || weapon
            // busy. A busy weapon counts at once; in the air nothing else counts; on the ground a
            // scripted pose counts only 0.6 s after a weapon change.
            bool acting = (inAir ? f.weapon != null && f.weapon.Busy : f.hasPose || (f.weapon != null && f.weapon.Busy))
                          && now - swapAt > 0.6f || (f.weapon != null && f.weapon.Busy);
            if (acting) lastAction = now;
            var pos = f.transform.position;
            // Only horizontal movement counts, so falling or jumping does not read as walking.
            Vector3 lateral = new Vector3(pos.x - lastPos.x, 0f, pos.z - lastPos.z);
            // Example: 2 m/s gives a target of 0.5; the smoothing factor 1 − e^(−8·dt) is about
            // 0.125 per frame at 60 fps.
            moveK = Mathf.Lerp(moveK, Mathf.Clamp01(lateral.magnitude / dt / 4f), 1f - Mathf.Exp(-dt * 8f));
            lastPos = pos;

            // The lance has its own stance, aim, rest slot and off-hand rule below.
            bool lance = wid == 41;
            // Weapons that take a ready stance shortly after fighting.
            bool stanceWid = wid == 0 || wid == 8 || wid == 1 || wid == 4 || wid == 9 || wid == 3 || wid == 16 || wid == 6 || wid == 15 ||
                             wid == 11 || wid == 7 || wid == 13 || lance ||
                             (Jobs.IsJobWeapon(wid) && !Jobs.IsOffhand(wid));
            // Engaged means within 5 s of the latest action, hurt or hit, with no emote, alive,
            // neither flying nor mounted, and not sitting, swimming or diving. Example: hit 3 s
            // ago while standing gives true.
            bool engaged = now - Mathf.Max(lastAction, Mathf.Max(f.lastHurtTime, f.lastHitTime)) < 5f && f.emoteId < 0 && f.IsAlive && !inAir && !f.sitting && !f.swimming && !f.diving;
            // Only stance weapons want the stance, and not while acting. An action or emote zeroes
            // stance; otherwise it rises at 2.6 per second (about 0.4 s) and falls at 0.9 (about
            // 1.1 s).
            float want = stanceWid && engaged && !acting ? 1f : 0f;
            // An action or an emote drops the stance at once; it eases back in afterwards.
            if (acting || f.emoteId >= 0) stance = 0f;
            else stance = Mathf.MoveTowards(stance, want, dt * (want > stance ? 2.6f : 0.9f));
            // s is the eased shape of stance and weights the upper body; marchness also shrinks
            // with moveK, so legs and hips settle only while standing still.
            float s = Mathf.SmoothStep(0f, 1f, stance);
            // Legs and hips follow only while standing still on the ground.
            float marchness = f.Grounded ? s * (1f - moveK) : 0f;
            // Each branch Slerps bones from the rotation they already have this frame toward a
            // target, so s 1 replaces the pose and s 0.5 lands halfway; hips offsets are added to
            // the current position.
            if (s > 0.001f)
            {
                if (wid == 0) // torso turned, head toward the shoulder, wide stance
                {
                    torso.localRotation = Quaternion.Slerp(torso.localRotation, Quaternion.Euler(12f, -22f, 0f), s);
                    // Leg targets use marchness, not s, so they fade while the fighter walks.
                    if (model.legL != null) model.legL.localRotation = Quaternion.Slerp(model.legL.localRotation, Quaternion.Euler(-28f, 0f, -14f), marchness);
                    if (model.legR != null) model.legR.localRotation = Quaternion.Slerp(model.legR.localRotation, Quaternion.Euler(24f, 0f, 12f), marchness);
                    if (hips != null) hips.localPosition += Vector3.down * 0.1f * marchness;
                    if (model.head != null) model.head.localRotation = Quaternion.Slerp(model.head.localRotation, Quaternion.Euler(-6f, 18f, 0f), s);
                }
                else if (wid == 4 || wid == 9) // right arm raised, swaying with the breath
                {
                    // ft drives a breath sine; head is a half-speed sine offset by 0.7 rad; both
                    // wobble arms, torso and head.
                    float ft = now * 2.4f, breath = Mathf.Sin(ft), head = Mathf.Sin(ft * 0.5f + 0.7f);
                    // wid 4 and wid 9 share the torso and legs but use different arm and head
                    // targets.
                    if (wid == 4)
                    {
                        if (model.armR != null) model.armR.localRotation = Quaternion.Slerp(model.armR.localRotation, Quaternion.Euler(-160f + breath * 6f, -18f + head * 6f, 0f), s);
                        if (model.armL != null) model.armL.localRotation = Quaternion.Slerp(model.armL.localRotation, Quaternion.Euler(-92f + head * 5f, 58f + breath * 6f, 0f), s);
                        if (model.head != null) model.head.localRotation = Quaternion.Slerp(model.head.localRotation, Quaternion.Euler(4f, -20f + head * 6f, -6f), s);
                    }
                    else
                    {
                        if (model.armR != null) model.armR.localRotation = Quaternion.Slerp(model.armR.localRotation, Quaternion.Euler(-158f + breath * 6f, -12f + head * 5f, 14f), s);
                        if (model.armL != null) model.armL.localRotation = Quaternion.Slerp(model.armL.localRotation, Quaternion.Euler(-8f - breath * 5f, 10f, -16f - head * 4f), s);
                        if (model.head != null) model.head.localRotation = Quaternion.Slerp(model.head.localRotation, Quaternion.Euler(-4f, -12f + head * 6f, 0f), s);
                    }
                    torso.localRotation = Quaternion.Slerp(torso.localRotation, Quaternion.Euler(-2f + head * 3f, 22f + breath * 12f, head * 7f), s);
                    if (model.legL != null) model.legL.localRotation = Quaternion.Slerp(model.legL.localRotation, Quaternion.Euler(-6f, 0f, -17f), marchness);
                    if (model.legR != null) model.legR.localRotation = Quaternion.Slerp(model.legR.localRotation, Quaternion.Euler(6f, 0f, 17f), marchness);
                    if (hips != null) hips.localPosition += Vector3.down * 0.06f * marchness;
                }
                else if (wid == 3) // both arms forward, level in front of the chest
                {
                    if (model.armR != null) model.armR.localRotation = Quaternion.Slerp(model.armR.localRotation, Quaternion.Euler(-78f, -28f, 0f), s);
                    if (model.armL != null) model.armL.localRotation = Quaternion.Slerp(model.armL.localRotation, Quaternion.Euler(-80f, 40f, 0f), s);
                    torso.localRotation = Quaternion.Slerp(torso.localRotation, Quaternion.Euler(6f, -20f, 0f), s);
                    if (model.legL != null) model.legL.localRotation = Quaternion.Slerp(model.legL.localRotation, Quaternion.Euler(-16f, 0f, -10f), marchness);
                    if (model.legR != null) model.legR.localRotation = Quaternion.Slerp(model.legR.localRotation, Quaternion.Euler(16f, 0f, 8f), marchness);
                    if (hips != null) hips.localPosition += Vector3.down * 0.05f * marchness;
                }
                else if (wid == 6) // arms forward, bobbing and twisting in rhythm
                {
                    // rh is a rectified sine that bounces twice per cycle; tl keeps only the
                    // positive half of its sine, so the twist pulses one way.
                    float rh = Mathf.Abs(Mathf.Sin(now * 5f));
                    float sy = Mathf.Sin(now * 1.7f), tl = Mathf.Max(0f, Mathf.Sin(now * 3.1f));
                    if (model.armR != null) model.armR.localRotation = Quaternion.Slerp(model.armR.localRotation, Quaternion.Euler(-88f - tl * 6f + rh * 3f, -8f, 0f), s);
                    if (model.armL != null) model.armL.localRotation = Quaternion.Slerp(model.armL.localRotation, Quaternion.Euler(-58f + rh * 4f, 38f - tl * 6f, 0f), s);
                    torso.localRotation = Quaternion.Slerp(torso.localRotation, Quaternion.Euler(10f, -14f + sy * 10f + tl * 8f, sy * 5f), s);
                    if (hips != null) hips.localPosition += new Vector3(sy * 0.04f, -0.06f + rh * 0.04f, 0f) * marchness;
                    if (model.legL != null) model.legL.localRotation = Quaternion.Slerp(model.legL.localRotation, Quaternion.Euler(-20f, 0f, -10f), marchness);
                    if (model.legR != null) model.legR.localRotation = Quaternion.Slerp(model.legR.localRotation, Quaternion.Euler(18f, 0f, 10f), marchness);
                    if (model.head != null) model.head.localRotation = Quaternion.Slerp(model.head.localRotation, Quaternion.Euler(6f, 10f, 0f), s);
                }
                else if (wid == 13) // both arms out to the sides, body bent forward, crouched
                {
                    // Shared sines keep the arms mirrored: both take w on X, with opposite signs
                    // on Y and Z.
                    float w = Mathf.Sin(now * 2.1f), sw = Mathf.Sin(now * 1.3f);
                    if (model.armR != null) model.armR.localRotation = Quaternion.Slerp(model.armR.localRotation, Quaternion.Euler(-42f + w * 4f, -6f + sw * 3f, 42f + w * 3f), s);
                    if (model.armL != null) model.armL.localRotation = Quaternion.Slerp(model.armL.localRotation, Quaternion.Euler(-42f + w * 4f, 6f - sw * 3f, -42f - w * 3f), s);
                    torso.localRotation = Quaternion.Slerp(torso.localRotation, Quaternion.Euler(26f + w * 2.5f, sw * 5f, 0f), s);
                    if (model.legL != null) model.legL.localRotation = Quaternion.Slerp(model.legL.localRotation, Quaternion.Euler(-26f, 0f, -17f), marchness);
                    if (model.legR != null) model.legR.localRotation = Quaternion.Slerp(model.legR.localRotation, Quaternion.Euler(18f, 0f, 17f), marchness);
                    if (hips != null) hips.localPosition += new Vector3(0f, -0.15f + w * 0.02f, 0f) * marchness;
                    if (model.head != null) model.head.localRotation = Quaternion.Slerp(model.head.localRotation, Quaternion.Euler(-22f - w * 2f, -sw * 4f, 0f), s);
                }
                else if (wid == 15) // guitar: both hands at the instrument, a little lean, bobbing to the music
                {
                    // Found lazily; the search repeats on each stance frame until a GuitarHold
                    // child exists.
                    if (guitar == null) guitar = GetComponentInChildren<GuitarHold>();
                    // Pushes playUntil 0.25 s ahead every frame the stance applies, so playing
                    // stops within 0.25 s after the stance fades unless something else extends it.
                    if (guitar != null) guitar.playUntil = Mathf.Max(guitar.playUntil, now + 0.25f); // keeps playing while the stance holds
                    if (model.armR != null) model.armR.localRotation = Quaternion.Slerp(model.armR.localRotation, Quaternion.Euler(-40.5f, -15f, 0.5f), s);
                    if (model.armL != null) model.armL.localRotation = Quaternion.Slerp(model.armL.localRotation, Quaternion.Euler(-78f, 8f, 0f), s);
                    float bob = Mathf.Sin(now * 2.2f);
                    torso.localRotation = Quaternion.Slerp(torso.localRotation, Quaternion.Euler(7f + bob * 1.5f, 14f, 5f), s);
                    if (model.legL != null) model.legL.localRotation = Quaternion.Slerp(model.legL.localRotation, Quaternion.Euler(-25f, 0f, -6f), marchness);
                    if (model.legR != null) model.legR.localRotation = Quaternion.Slerp(model.legR.localRotation, Quaternion.Euler(18f, 0f, 6f), marchness);
                    if (hips != null) hips.localPosition += new Vector3(0f, -0.02f + bob * 0.015f, 0f) * marchness;
                    if (model.head != null) model.head.localRotation = Quaternion.Slerp(model.head.localRotation, Quaternion.Euler(-3f + bob * 1.5f, 6f, 0f), s);
                }
                else if (wid == 11 || wid == 7) // knives: body low and forward, one arm forward, the other back
                {
                    // Four sines at different rates and offsets keep the crouch from looping
                    // visibly.
                    float b = Mathf.Sin(now * 2.6f), c = Mathf.Sin(now * 1.7f), w = Mathf.Sin(now * 3.4f + 1f), so = Mathf.Sin(now * 0.9f + 0.5f);
                    if (model.armR != null) model.armR.localRotation = Quaternion.Slerp(model.armR.localRotation, Quaternion.Euler(-72f + b * 4f + w * 2f, -30f + c * 5f, so * 4f), s);
                    if (model.armL != null) model.armL.localRotation = Quaternion.Slerp(model.armL.localRotation, Quaternion.Euler(38f - b * 4f + c * 3f, so * 4f, -28f - w * 4f), s);
                    torso.localRotation = Quaternion.Slerp(torso.localRotation, Quaternion.Euler(26f + b * 2.5f, -18f + c * 6f, so * 3f), s);
                    if (model.legL != null) model.legL.localRotation = Quaternion.Slerp(model.legL.localRotation, Quaternion.Euler(-38f + c * 4f, 0f, -12f - so * 2f), marchness);
                    if (model.legR != null) model.legR.localRotation = Quaternion.Slerp(model.legR.localRotation, Quaternion.Euler(34f - c * 4f, 0f, 12f - so * 2f), marchness);
                    if (hips != null) hips.localPosition += new Vector3(so * 0.025f, -0.14f + b * 0.018f, c * 0.015f) * marchness;
                    if (model.head != null) model.head.localRotation = Quaternion.Slerp(model.head.localRotation, Quaternion.Euler(-18f - b * 2f, 14f - c * 8f, 0f), s);
                }
                else if (wid == 16) // right arm high, left arm low, chest bobbing and twisting
                {
                    // tw runs at half bob's rate, so the twist swings once per two bobs.
                    float t = now * 3.4f;
                    float bob = Mathf.Sin(t), tw = Mathf.Sin(t * 0.5f);
                    if (model.armR != null) model.armR.localRotation = Quaternion.Slerp(model.armR.localRotation, Quaternion.Euler(-125f + bob * 12f, 35f, 30f + tw * 10f), s);
                    if (model.armL != null) model.armL.localRotation = Quaternion.Slerp(model.armL.localRotation, Quaternion.Euler(-35f - bob * 10f, -25f, -40f - tw * 8f), s);
                    torso.localRotation = Quaternion.Slerp(torso.localRotation, Quaternion.Euler(2f, tw * 18f, bob * 7f), s);
                    if (hips != null) hips.localPosition += new Vector3(tw * 0.06f, -Mathf.Abs(bob) * 0.05f, 0f) * marchness;
                    // Each leg lifts only on its own half of the bob, alternating like steps.
                    if (model.legL != null) model.legL.localRotation = Quaternion.Slerp(model.legL.localRotation, Quaternion.Euler(-12f * Mathf.Max(0f, bob), 0f, -8f), marchness);
                    if (model.legR != null) model.legR.localRotation = Quaternion.Slerp(model.legR.localRotation, Quaternion.Euler(-12f * Mathf.Max(0f, -bob), 0f, 8f), marchness);
                    if (model.head != null) model.head.localRotation = Quaternion.Slerp(model.head.localRotation, Quaternion.Euler(-3f, tw * 10f, bob * 6f), s);
                }
                else if (lance) // lance: right hand up at the shoulder, shaft pointing forward
                {
                    float sw = Mathf.Sin(now * 2.2f), tw = Mathf.Sin(now * 1.4f);
                    torso.localRotation = Quaternion.Slerp(torso.localRotation, Quaternion.Euler(8f + sw * 1.2f, 30f + tw * 2f, 0f), s);
                    // The right hand is swung toward a torso-space point beside the shoulder
                    // rather than to a fixed arm angle.
                    Reach(model.armR, model.handR, torso.TransformPoint(new Vector3(0.24f, 0.38f + sw * 0.012f, 0.12f)), s);
                    // The shaft direction is handed to the socket steps; stanceW = s makes it
                    // apply in proportion to the stance.
                    stanceDir = torso.TransformDirection(new Vector3(-0.24f, 0.1f, 1f).normalized);
                    stanceUp = Vector3.up;
                    stanceW = s;
                    if (model.legL != null) model.legL.localRotation = Quaternion.Slerp(model.legL.localRotation, Quaternion.Euler(-34f, 0f, -12f), marchness);
                    if (model.legR != null) model.legR.localRotation = Quaternion.Slerp(model.legR.localRotation, Quaternion.Euler(26f, 0f, 11f), marchness);
                    if (hips != null) hips.localPosition += Vector3.down * (0.13f + sw * 0.01f) * marchness;
                    if (model.head != null) model.head.localRotation = Quaternion.Slerp(model.head.localRotation, Quaternion.Euler(-12f - sw, -22f, 0f), s);
                }
                else if (wid == 23) // right hand low and forward, blade pointing ahead
                {
                    float sway = Mathf.Sin(now * 2.2f);
                    torso.localRotation = Quaternion.Slerp(torso.localRotation, Quaternion.Euler(10f + sway * 1f, 20f, 0f), s);
                    // Same pattern: hand low and forward, blade direction handed on through
                    // stanceDir.
                    Reach(model.armR, model.handR, torso.TransformPoint(new Vector3(0.4f, 0.1f + sway * 0.01f, 0.32f)), s);
                    stanceDir = torso.TransformDirection(new Vector3(-0.1f, -0.08f, 1f).normalized);
                    stanceUp = Vector3.up;
                    stanceW = s;
                    if (model.legL != null) model.legL.localRotation = Quaternion.Slerp(model.legL.localRotation, Quaternion.Euler(-26f, 0f, -10f), marchness);
                    if (model.legR != null) model.legR.localRotation = Quaternion.Slerp(model.legR.localRotation, Quaternion.Euler(22f, 0f, 9f), marchness);
                    if (hips != null) hips.localPosition += Vector3.down * 0.08f * marchness;
                }
                else if (wid == 22) // right hand forward, blade ahead; the left arm raises the shield if there is one
                {
                    // Whether Jobs reports a shield decides the left arm's target.
                    bool shield = Jobs.HasShield(f);
                    float sway = Mathf.Sin(now * 2.2f);
                    torso.localRotation = Quaternion.Slerp(torso.localRotation, Quaternion.Euler(6f + sway, 18f, 0f), s);
                    Reach(model.armR, model.handR, torso.TransformPoint(new Vector3(0.28f, 0.14f + sway * 0.01f, 0.12f)), s);
                    stanceDir = torso.TransformDirection(new Vector3(-0.06f, -0.03f, 1f).normalized);
                    stanceUp = Vector3.up;
                    stanceW = s;
                    if (model.armL != null) model.armL.localRotation = Quaternion.Slerp(model.armL.localRotation, shield ? Quaternion.Euler(-78f + sway * 2f, 32f, 0f) : Quaternion.Euler(-35f, 15f, -12f), s);
                    if (model.legL != null) model.legL.localRotation = Quaternion.Slerp(model.legL.localRotation, Quaternion.Euler(-24f, 0f, -9f), marchness);
                    if (model.legR != null) model.legR.localRotation = Quaternion.Slerp(model.legR.localRotation, Quaternion.Euler(20f, 0f, 8f), marchness);
                    if (hips != null) hips.localPosition += Vector3.down * 0.07f * marchness;
                }
                else if (Jobs.OneHanded(wid)) // one-handed weapon forward, the other arm tucked in or raising the shield
                {
                    // With a shield the left arm comes up and the torso turns 18 degrees instead
                    // of 12.
                    bool shield = Jobs.HasShield(f);
                    float sway = Mathf.Sin(now * 2.2f);
                    if (model.armR != null) model.armR.localRotation = Quaternion.Slerp(model.armR.localRotation, Quaternion.Euler(-55f + sway * 3f, -15f, 0f), s);
                    if (model.armL != null) model.armL.localRotation = Quaternion.Slerp(model.armL.localRotation, shield ? Quaternion.Euler(-75f + sway * 2f, 35f, 0f) : Quaternion.Euler(-25f, 10f, -12f), s);
                    torso.localRotation = Quaternion.Slerp(torso.localRotation, Quaternion.Euler(6f + sway, shield ? 18f : 12f, 0f), s);
                    if (model.legL != null) model.legL.localRotation = Quaternion.Slerp(model.legL.localRotation, Quaternion.Euler(-20f, 0f, -9f), marchness);
                    if (model.legR != null) model.legR.localRotation = Quaternion.Slerp(model.legR.localRotation, Quaternion.Euler(18f, 0f, 8f), marchness);
                    if (hips != null) hips.localPosition += Vector3.down * 0.06f * marchness;
                }
                else // the rest: ready grip in front of the chest, weapon pointing up and forward
                {
                    // wid 1 and 25 get a lower, wider grip with the weapon leaning across the
                    // body.
                    bool longHaul = wid == 1 || wid == 25;
                    torso.localRotation = Quaternion.Slerp(torso.localRotation, Quaternion.Euler(6f, longHaul ? 20f : 14f, 0f), s);
                    // Torso-space grip: 0.2 right, 0.18 up, 0.3 forward for the long-haul pair;
                    // otherwise near the centre line at chest height.
                    Vector3 grip = torso.TransformPoint(longHaul ? new Vector3(0.2f, 0.18f, 0.3f) : new Vector3(0.05f, 0.4f, 0.36f));
                    Reach(model.armR, model.handR, grip, s);
                    stanceDir = torso.TransformDirection((longHaul ? new Vector3(-0.55f, 0.78f, 0.3f) : new Vector3(-0.12f, 0.8f, 0.58f)).normalized);
                    // LookRotation later uses the torso's forward as the weapon's up for these
                    // weapons.
                    stanceUp = torso.forward;
                    stanceW = s;
                    if (model.legL != null) model.legL.localRotation = Quaternion.Slerp(model.legL.localRotation, Quaternion.Euler(-22f, 0f, -10f), marchness);
                    if (model.legR != null) model.legR.localRotation = Quaternion.Slerp(model.legR.localRotation, Quaternion.Euler(20f, 0f, 9f), marchness);
                    if (hips != null) hips.localPosition += Vector3.down * 0.07f * marchness;
                }
            }
            // Rest slot for a weapon not in use: -1 none, 0 across the back, 1 in the scabbard,
            // 2 staff on the back (with the hand magic), 3 lance on the back.
            int fx = wid == 3 ? 0 : (wid == 5 || wid == 14) ? 2 : wid == 0 ? 1 : lance ? 3 : -1;

            // fx picks the rest slot: wid 3 across the back, wid 5 and 14 the staff on the back,
            // wid 0 the scabbard, the lance on the back, the rest none. The socket position is
            // reset here and rebuilt by the steps below.
            transform.localPosition = Vector3.zero;
            // While acting, the grip set by other scripts stays put; otherwise it eases home at
            // rate 14, about a fifth of the way per frame at 60 fps.
            if (!acting) wristGrip = Quaternion.Slerp(wristGrip, Quaternion.identity, 1f - Mathf.Exp(-dt * 14f));
            transform.localRotation = wristGrip;
            // wid 8 flips in over 0.25 s at rest and snaps back in under 0.1 s when acting starts.
            restFlip = Mathf.MoveTowards(restFlip, wid == 8 && !acting ? 1f : 0f, dt * (acting ? 12f : 4f));
            if (restFlip > 0.001f) transform.localRotation = wristGrip * Quaternion.Euler(0f, 0f, 180f * Mathf.SmoothStep(0f, 1f, restFlip));
            // a scripted pose or a busy weapon owns the roll
            restRoll = f.hasPose ||
                       (f.weapon != null && f.weapon.Busy) ? 0f : Mathf.MoveTowards(restRoll, (wid == 1 || wid == 25) && !acting ? 1f : 0f, dt * 4f);
            // restRoll is forced to 0 whenever a scripted pose or a busy weapon is on, and
            // otherwise eases toward 1 for wid 1 and 25 at rest over 0.25 s; the 90 degree roll
            // stacks after the wrist grip and flip.
            if (restRoll > 0.001f) transform.localRotation = transform.localRotation * Quaternion.Euler(0f, 0f, 90f * Mathf.SmoothStep(0f, 1f, restRoll));
            // The jab moves the socket thrust metres along the wrist grip's forward axis.
            if (Mathf.Abs(thrust) > 0.001f) transform.localPosition = wristGrip * Vector3.forward * thrust;
            // While the lance attack runs, the lance points along the facing, pitched down by
            // lanceTipDown, and sits in the fist.
            lanceAim = Mathf.MoveTowards(lanceAim, lance && acting && Time.time < lanceAimUntil ? 1f : 0f, dt * 16f);
            // lanceAim rises only while the lance is acting before lanceAimUntil.
            if (lanceAim > 0.001f)
            {
                // The flattened facing is used when it has length; otherwise the fighter's
                // flattened forward.
                Vector3 heading = Combat.Flat(f.facing).sqrMagnitude > 0.01f ? Combat.Flat(f.facing).normalized : Combat.Flat(f.transform.forward).normalized;
                // Turning about Cross(up, heading), the heading's right-hand axis, pitches it by
                // lanceTipDown. Example: 10 degrees drops the point about 17 cm per metre of
                // shaft.
                Vector3 aim = Quaternion.AngleAxis(lanceTipDown, Vector3.Cross(Vector3.up, heading)) * heading;
                // Grip at the fist centre when a right hand exists, else wherever the socket
                // already is.
                Vector3 grip = model.handR != null ? FistCenter(model.handR) : transform.position;
                float e = Mathf.SmoothStep(0f, 1f, lanceAim);
                transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(aim, Vector3.up), e);
                // The socket moves to the fist, pushed 0.8 of thrust along the aim.
                transform.position = Vector3.Lerp(transform.position, grip + aim * (thrust * 0.8f), e);
            }
            // Decays after both uses above, so a jab set before this pass is applied before it
            // eases back.
            thrust = Mathf.MoveTowards(thrust, 0f, dt * 2.2f);
            // Two-handed stances point the socket along stanceDir, weighted by stanceW, only at
            // rest.
            if (stanceW > 0.001f && !acting &&
                (wid == 1 || wid == 8 || Jobs.TwoHanded(wid)))
            {
                // Spears are left to the next step.
                if (!Jobs.IsSpear(wid))
                    transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(stanceDir, stanceUp), stanceW);
            }
            // Spears and the lance rest upright in front of the chest, or along the stance line.
            if (!acting && (Jobs.IsSpear(wid) || lance))
            {
                // Spears and the lance at rest point up the torso, tilted slightly forward, with
                // the socket's up facing behind the torso.
                var across = torso.up + torso.forward * 0.12f;
                var compose = Quaternion.LookRotation(across.normalized,
                    -torso.forward);
                // With a stance this frame the socket aims along stanceDir and stanceW blends rest
                // into it; with no stance stanceW is 0 and the upright rest wins.
                var take = Quaternion.LookRotation(stanceW > 0.001f ? stanceDir : torso.forward, Vector3.up);
                transform.rotation = Quaternion.Slerp(compose, take, stanceW);
            }
            // Consumed here; the next frame's stance branch must set it again.
            stanceW = 0f;
            // fx 2 covers the staffs, wid 5 and 14.
            if (fx == 2)
            {
                // Casting is detected by the scripted pose's left-arm value matching
                // Weapon.StaffCastArmL.
                if (f.hasPose && f.poseArmLE == Weapon.StaffCastArmL)
                    staffCast = Mathf.MoveTowards(staffCast, 1f, dt * 8f);
                else
                    staffCast = Mathf.MoveTowards(staffCast, 0f, dt * 5f);
                if (staffCast > 0.001f) // casting: the staff stands up beside the body
                {
                    // The staff stands along the torso's up, leaning 0.28 to the right and a
                    // little forward.
                    var stave = torso.TransformDirection(new Vector3(0.28f, 1f, 0.06f).normalized);
                    transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(stave, torso.up),
                        Mathf.SmoothStep(0f, 1f, staffCast));
                }
                // Full guard only when standing still; at 2 m/s moveK near 0.5 halves it, and
                // acting, leaving the ground or dropping CombatStance zeroes it.
                float guardWant = !acting && f.CombatStance && f.Grounded && !inAir ? 1f - moveK : 0f;
                // Rises at 3 per second, falls at 4.
                staffGuard = Mathf.MoveTowards(staffGuard, guardWant, dt * (guardWant > staffGuard ? 3f : 4f));
                if (staffGuard > 0.001f && model.handR != null) // guarding: staff in the fist, tip up
                {
                    // Points 45 percent of the way from the hand's forward toward the torso's up.
                    var stave = Vector3.Slerp(model.handR.forward, torso.TransformDirection(new Vector3(0.12f, 1f, 0.12f).normalized), 0.45f);
                    transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(stave, -model.handR.up),
                        Mathf.SmoothStep(0f, 1f, staffGuard));
                }
                // The stronger of guard and cast pulls the socket into the fist.
                float wristW = Mathf.Max(Mathf.SmoothStep(0f, 1f, staffGuard), Mathf.SmoothStep(0f, 1f, staffCast));
                if (wristW > 0.001f && model.handR != null)
                    transform.position = Vector3.Lerp(transform.position, FistCenter(model.handR), wristW); // the grip
            }
            else staffGuard = 0f;
            // wid 14 shows kind 1, wid 5 kind 0, any other weapon hides it; the fade follows
            // staffGuard, so the magic shows only while guarding.
            UpdateHandFx(fx == 2 ? (wid == 14 ? 1 : 0) : -1, staffGuard, model.handL);

            // Rest-slot blending for weapons with a slot; all others are forced to the hand.
            if (fx >= 0)
            {
                // Acting keeps every slotted weapon drawn; the across-back slot also stays out
                // while the stance is wanted, the staff and lance while engaged. The scabbard
                // holds 1.1 s after the last refresh, the others 1.4 s.
                if (acting || (fx == 0 && want > 0f) || ((fx == 2 || fx == 3) && engaged)) activeUntil = now + (fx == 1 ? 1.1f : 1.4f);
                float target = now < activeUntil ? 1f : 0f;
                // Drawing runs at 12 per second for the scabbard (about 0.08 s) and 9 for the
                // rest; stowing at 1.8 (about 0.56 s) and 2.2 (about 0.45 s).
                this.hand = Mathf.MoveTowards(this.hand, target, dt * (target > this.hand ? (fx == 1 ? 12f : 9f) : (fx == 1 ? 1.8f : 2.2f)));
                // At 1 the socket keeps the held pose and the rest placement is skipped.
                if (this.hand < 0.999f)
                {
                    Vector3 restAt; Quaternion restRot;
                    if (fx == 0) // across the back
                    {
                        // Across the back, 38 cm up and 30 cm behind the torso origin, leaning to
                        // one side.
                        restAt = torso.TransformPoint(new Vector3(0.02f, 0.38f, -0.3f));
                        restRot = torso.rotation * Quaternion.LookRotation(new Vector3(-0.55f, 0.83f, 0f), Vector3.back);
                    }
                    else if (fx == 2) // staff slung on the back, leaning to one side
                    {
                        Vector3 lean = torso.TransformDirection(new Vector3(-0.42f, 0.9f, 0f).normalized);
                        // The socket sits 42 cm down the lean from the sling point on the back.
                        restAt = torso.TransformPoint(new Vector3(0f, 0.34f, -0.29f)) - lean * 0.42f;
                        restRot = Quaternion.LookRotation(lean, -torso.forward);
                    }
                    else if (fx == 3) // lance on the back, leaning to the other side
                    {
                        Vector3 lean = torso.TransformDirection(new Vector3(0.38f, 0.92f, 0f).normalized);
                        // Same construction, leaning the other way and backed off 25 cm.
                        restAt = torso.TransformPoint(new Vector3(0f, 0.4f, -0.3f)) - lean * 0.25f;
                        restRot = Quaternion.LookRotation(lean, -torso.forward);
                    }
                    else // sword in the scabbard at the hip
                    {
                        var waist = hips != null ? hips : torso;
                        // 8 cm from the scabbard's mouth toward the handle; the rotation matches
                        // the scabbard built in UpdateSaya.
                        restAt = waist.TransformPoint(SheathGuard + SheathHandleDir * 0.08f);
                        restRot = waist.rotation * Quaternion.LookRotation(-SheathHandleDir, Vector3.up);
                        // while the stance holds, the right hand rests on the handle and the left on the scabbard
                        float rest = s * (1f - this.hand);
                        // rest = s × (1 − hand) is full only when the stance holds and the sword
                        // is sheathed; s 1 and hand 0.2 give 0.8. The right hand goes 12 cm
                        // further toward the handle, the left 10 cm past the mouth onto the
                        // scabbard.
                        Reach(model.armR, model.handR, restAt + restRot * new Vector3(0f, 0f, -0.12f), rest);
                        Reach(model.armL, model.handL, waist.TransformPoint(SheathGuard - SheathHandleDir * 0.1f), rest);
                    }
                    // the weapon travels between rest and hand along an upward arc
                    float k = Mathf.SmoothStep(0f, 1f, this.hand), arch = Mathf.Sin(k * Mathf.PI);
                    Vector3 up = Vector3.up;
                    Vector3 d = up * (arch * (fx == 2 ? 0.3f : fx == 1 ? 0.12f : 0.25f));
                    // Blends from the rest slot toward the pose the socket had after the steps
                    // above; k 0 sits fully at rest.
                    base.transform.position = Vector3.Lerp(restAt, base.transform.position, k) + d;
                    base.transform.rotation = Quaternion.Slerp(restRot, base.transform.rotation, k);
                }
            }
            else this.hand = 1f;
            // The scabbard shows for wid 0 while alive, whether the sword is drawn or not.
            UpdateSaya(wid == 0 && f.IsAlive);
            // Knives: from the stowed guard along the hips into a strike out to the side, for
            // the right socket and the left one mirrored.
            if (wid == 11)
            {
                // Only wid 11 poses both sockets here; wid 7 shares the stance but not this.
                daggerAtk = Mathf.MoveTowards(daggerAtk, acting ? 1f : 0f, dt * (acting ? 14f : 5f));
                // aim is the hips' flattened forward and side is its right.
                var aim = Vector3.ProjectOnPlane((hips != null ? hips : f.transform).forward, Vector3.up);
                // A forward pointing straight up falls back to the facing, normalised on the next
                // line.
                if (aim.sqrMagnitude < 1e-4f) aim = f.facing;
                aim.Normalize();
                var side = Vector3.Cross(Vector3.up, aim).normalized;
                float e = Mathf.SmoothStep(0f, 1f, daggerAtk);
                for (int side0 = 0; side0 < 2; side0++) // right socket first, then the left
                {
                    var holder = side0 == 0 ? transform : model.weaponSocketL;
                    if (holder == null) continue;
                    float sgn = side0 == 0 ? 1f : -1f;
                    // Stowed directions: the right knife points to the left side, a little back
                    // and down; the left knife further back and lower.
                    var stowed = side0 == 0
                        ? (-side * 0.92f - aim * 0.12f - Vector3.up * 0.12f).normalized
                        : (-side * 0.85f - aim * 0.35f - Vector3.up * 0.25f).normalized;
                    // Out of stance (s 0) the guard points back and down, angled toward its own
                    // side; the stance Slerps it to the stowed direction.
                    var guard = Vector3.Slerp((-aim * 0.9f - Vector3.up * 0.3f + side * sgn * 0.22f).normalized, stowed, s);
                    // The strike points out to each socket's own side, slightly forward; e blends
                    // guard to strike and swings the up vector from world up to aim.
                    var strike = (side * sgn + aim * 0.15f).normalized;
                    holder.rotation = Quaternion.LookRotation(Vector3.Slerp(guard, strike, e),
                        Vector3.Slerp(Vector3.up, aim, e));
                }
                reversed = true;
            }
            else if (reversed)
            {
                reversed = false;
                // Puts the left socket back to identity on the first frame after leaving wid 11.
                if (model.weaponSocketL != null) model.weaponSocketL.localRotation = Quaternion.identity;
            }

            // hamout weights how far the left hand is pulled to the weapon.
            float hamout = 0f;
            // The off hand joins two-handed weapons and the lance; on wid 3 it follows the stance.
            if (wid == 8 || wid == 1 || Jobs.TwoHanded(wid) || lance) hamout = Mathf.Max(acting ? 1f : 0f, s);
            else if (wid == 3) hamout = s;
            // For wid 8, 1, two-handed weapons and the lance it is 1 while acting and s otherwise;
            // for wid 3 it is s. Skipped without the bones, while sitting or while mounted.
            if (hamout > 0.001f && model.armL != null && model.handL != null && !f.sitting && !f.mounted)
            {
                // Points on the socket's axes: 22 cm along local Y for wid 3; along local Z
                // otherwise, 62 cm for wid 1 and 25, 35 for wid 23, 30 for the lance (replaced
                // below) and 22 cm behind the grip for the rest.
                Vector3 holdAt = wid == 3 ? transform.TransformPoint(new Vector3(0f, 0.22f, 0f))
                             : transform.TransformPoint(new Vector3(0f, 0f, wid == 1 || wid == 25 ? 0.62f : wid == 23 ? 0.35f : lance ? 0.3f : -0.22f));
                if (lance)
                {
                    // the left hand goes where the shaft line meets the arm's reach, at least 12 cm
                    // along the shaft
                    Vector3 axis = transform.position, heading = transform.forward;
                    Vector3 pivot = model.armL.position, toAxis = axis - pivot;
                    // Solves |axis + heading·t − pivot| = reach, that is t² + 2·w0·t + |toAxis|² −
                    // reach² = 0 with roots −w0 ± √disc. Example: w0 −0.3, |toAxis|² 0.13 and
                    // reach 0.5 give disc 0.21 and roots about −0.16 and 0.76.
                    float reach = (model.handL.position - pivot).magnitude, w0 = Vector3.Dot(heading, toAxis), disc = w0 * w0 - (toAxis.sqrMagnitude - reach * reach);
                    // Far root by default; with no crossing (disc < 0) the point of the shaft line
                    // nearest the shoulder, −w0.
                    float tF = disc >= 0f ? -w0 + Mathf.Sqrt(disc) : -w0;
                    // The near root wins only when it lies more than 12 cm up the shaft; in the
                    // example it is −0.16, so 0.76 is kept.
                    if (disc >= 0f && -w0 - Mathf.Sqrt(disc) > 0.12f) tF = -w0 - Mathf.Sqrt(disc);
                    // Clamped to 0.12..1.1 m along the shaft.
                    holdAt = axis + heading * Mathf.Clamp(tF, 0.12f, 1.1f);
                }
                Reach(model.armL, model.handL, holdAt, hamout);
            }
        }
    }
}
