/*
 * Builds voxel weapon geometry and animates a mage staff's crystal. WeaponCraft lays thin cubes
 * from VoxelFactory between points and strings them into helices and flat rings. StaffCrystal is
 * pulsed either through PulseOn or when its parent Fighter's weapon turns busy. Each Update then
 * decays the pulse, swells the crystal, pulls the head back and grows, spins and hides the ring.
 * Start stores the head's base position and ring's base scale and hides the ring until the first
 * pulse.
 */
using UnityEngine;

namespace SelvaNex
{
    // ───────── Shared voxel geometry helpers for figure-builders ─────────
    public static class WeaponCraft
    {
        // A thin bar spanning a → b.
        public static GameObject Seg(Transform p, Vector3 a, Vector3 b, float thick, Color c, bool unlit = false, float roll = 0f)
        {
            Vector3 d = b - a;
            float len = d.magnitude;
            // The bar is centred on the midpoint and made half a thickness longer than the span,
            // so bars that share an endpoint overlap at the joint.
            var bar = VoxelFactory.Cube(p, (a + b) * 0.5f, new Vector3(thick, thick, len + thick * 0.5f), c,
                                        unlit: unlit, shadows: false);
            // A zero-length bar keeps its default rotation, which also avoids dividing by zero.
            if (len > 1e-4f)
            {
                Vector3 dir = d / len;
                // LookRotation breaks down when the up hint is almost parallel to the direction,
                // so near-vertical bars use forward as the hint.
                Vector3 ax = Mathf.Abs(Vector3.Dot(dir, Vector3.up)) > 0.98f ? Vector3.forward : Vector3.up;
                bar.transform.localRotation = Quaternion.LookRotation(dir, ax) * Quaternion.Euler(0f, 0f, roll);
            }
            return bar;
        }

        // A segmented helix around the local +z axis (axis = parent-local vector from baseAt).
        // r0/r1 radius at either end, turns of revolution, segs bars; alt = optional alternating ribbon colour.
        public static void Helix(Transform p, Vector3 baseAt, float len, float r0, float r1, float turns, int segs,
                                 float thick, Color c, float phase = 0f, bool unlit = false, float bulge = 0f, Color? alt = null)
        {
            Vector3 Pt(int i)
            {
                // Points 0..segs give segs bars; with turns 2 and segs 8, each bar spans a quarter
                // turn.
                float t = (float)i / segs;
                float a = phase + t * turns * Mathf.PI * 2f;
                // The bulge swells the radius along a half sine: it adds nothing at the ends and
                // the full bulge at t = 0.5.
                float rr = Mathf.Lerp(r0, r1, t) + bulge * Mathf.Sin(t * Mathf.PI);
                return baseAt + new Vector3(Mathf.Cos(a) * rr, Mathf.Sin(a) * rr, t * len);
            }
            Vector3 prev = Pt(0);
            for (int i = 1; i <= segs; i++)
            {
                Vector3 cur = Pt(i);
                // With alt set, even-numbered bars take the alternate colour, which gives the
                // ribbon stripes.
                Seg(p, prev, cur, thick, alt.HasValue && (i % 2 == 0) ? alt.Value : c, unlit: unlit);
                prev = cur;
            }
        }

        // A ring of little bars laying flat on the local XY plane (for floating sigils).
        public static void RingXY(Transform p, Vector3 center, float r, int n, float thick, Color c, bool unlit = true, float phase = 0f)
        {
            for (int i = 0; i < n; i++)
            {
                // The last chord ends one full turn past the first one's start, so the n chords
                // close the ring.
                float a0 = phase + i * Mathf.PI * 2f / n, a1 = phase + (i + 1) * Mathf.PI * 2f / n;
                Seg(p, center + new Vector3(Mathf.Cos(a0), Mathf.Sin(a0), 0f) * r,
                       center + new Vector3(Mathf.Cos(a1), Mathf.Sin(a1), 0f) * r, thick, c, unlit: unlit);
            }
        }
    }

    // ───────── Mage focus crystal — a charge indicator: breathes when idle, flares on a cast ─────────
    public class StaffCrystal : MonoBehaviour
    {
        public Transform crystal, head, ring;
        public Color color = Color.white;
        public float power = 1f;
        public float breathe;

        Fighter owner;
        bool wasBusy, searched;
        float pulse, ringT, phase;
        Vector3 headBase, ringBase;

        void Start()
        {
            phase = Random.value * 10f;
            if (head) headBase = head.localPosition;
            if (ring) { ringBase = ring.localScale; ring.gameObject.SetActive(false); }
        }

        /// <summary>
        /// Keeps the stronger of the current and new pulse, restarts the ring and bursts 4 × power
        /// particles, rounded, inside a NetSync.Local scope.
        /// </summary>
        public void Pulse(float k = 1f) { pulse = Mathf.Max(pulse, Mathf.Clamp01(k)); ringT = 1f; if (ring) ring.gameObject.SetActive(true); if (crystal) using (NetSync.Local()) Fx.Burst(crystal.position, Color.Lerp(color, Color.white, 0.35f), Mathf.RoundToInt(4f * power), 2.2f * power, 0.05f, 0.25f, 0f, 0.4f); }

        // Never adds a component; pulses the crystal under the fighter's weapon socket, if there is one.
        public static void PulseOn(Fighter f, float k = 1f)
        {
            if (f == null || f.model == null || f.model.weaponSocket == null) return;
            var c = f.model.weaponSocket.GetComponentInChildren<StaffCrystal>();
            if (c != null) c.Pulse(k);
        }

        void Update()
        {
            float dt = Time.deltaTime;
            if (dt <= 0f) return;
            // The owner is looked up only once, on the first frame with a positive delta time.
            if (!searched) { searched = true; owner = GetComponentInParent<Fighter>(); }
            if (owner != null)
            {
                bool busy = owner.weapon != null && owner.weapon.Busy;
                // Pulses only on the frame the weapon turns busy, not while it stays busy.
                if (busy && !wasBusy) Pulse(0.8f);
                wasBusy = busy;
            }

            pulse = Mathf.MoveTowards(pulse, 0f, dt * 2.6f);
            // Smoothstep easing; a full pulse fades in about 0.38 s.
            float p = pulse * pulse * (3f - 2f * pulse);
            float idle = breathe > 0f ? breathe * Mathf.Sin((Time.time + phase) * 2.1f) : 0f;
            // At power 1 and a full pulse, the crystal reaches 1.32 plus the idle breathing.
            if (crystal) crystal.localScale = Vector3.one * (1f + idle + 0.32f * power * p);
            if (head)    head.localPosition = headBase - Vector3.forward * (0.05f * power * p);
            if (ring && ringT > 0f)
            {
                ringT = Mathf.MoveTowards(ringT, 0f, dt * 2.2f);
                // The scale grows from 0.7 toward 1.35, but the clamp shrinks it to zero over the
                // final third; at ringT 1/3 it peaks near 1.13, and the whole flare lasts about
                // 0.45 s.
                float e = Mathf.Lerp(1.35f, 0.7f, ringT);
                ring.localScale = ringBase * (e * Mathf.Clamp01(ringT * 3f));
                ring.Rotate(0f, 0f, 220f * dt, Space.Self);
                if (ringT <= 0f) ring.gameObject.SetActive(false);
            }
        }
    }
}
