/*
 * Each frame after animation, pulls knee and elbow bones toward a bend angle derived from their
 * parent's pitch, bobs the chest bone around a captured base position, and runs a damped Verlet
 * tip for each hair segment to turn it away from its rest pose. Callers fill knees, elbows and
 * chest directly and register segments through AddHair, which stores the current local rotation as
 * rest.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>Articulated-character dynamics, run after the Animator: knees and elbows
    /// bend with the swing of their parent limb, the chest breathes, and cape/hair
    /// segments trail with spring lag, gravity and wind.</summary>
    [DefaultExecutionOrder(60)]
    public class HiVoxelRig : MonoBehaviour
    {
        public readonly List<Transform> knees = new List<Transform>();
        public readonly List<Transform> elbows = new List<Transform>();
        private readonly List<Seg> hair = new List<Seg>();
        public Transform chest;
        private Vector3 chestBase;
        private bool chestBaseSet;

        private class Seg
        {
            public Transform t;
            public bool root;
            public float len;
            public Vector3 tip, tipPrev;
            public Quaternion rest;
        }

        public void AddHair(Transform t, bool root, float len)
        {
            hair.Add(new Seg { t = t, root = root, len = len, rest = t.localRotation });
        }

        /// <summary>
        /// Folds an Euler angle into -180..180 so a small backward tilt reads as negative: 350
        /// becomes -10, and because C# % keeps the sign, -370 also becomes -10.
        /// </summary>
        private static float Signed(float a)
        {
            a %= 360f;
            if (a > 180f) a -= 360f;
            if (a < -180f) a += 360f;
            return a;
        }

        private void LateUpdate()
        {
            float dt = Mathf.Clamp(Time.deltaTime, 1e-3f, 0.05f);
            float t = Time.time;
            for (var i = 0; i < knees.Count; i++)
            {
                var k = knees[i];
                if (k == null) continue;
                float th = Signed(k.parent.localEulerAngles.x);
                // The knee bend grows by 1.3° for each degree of forward parent pitch and by 0.35°
                // for each degree backward: th 20 gives 30°, th -20 gives 11°. The 1 - exp(-dt·18)
                // factor keeps the smoothing independent of frame rate.
                float f = 4f + Mathf.Max(0, th) * 1.3f + Mathf.Max(0, -th) * 0.35f;
                k.localRotation = Quaternion.Slerp(k.localRotation,
                    Quaternion.Euler(Mathf.Clamp(f, 0, 110), 0, 0), 1f - Mathf.Exp(-dt * 18f));
            }
            for (var i = 0; i < elbows.Count; i++)
            {
                var e = elbows[i];
                if (e == null) continue;
                float th = Signed(e.parent.localEulerAngles.x);
                // The elbow rests at -10° and bends further only when the parent pitch is
                // negative: th -50 gives -30°.
                float f = -(10f + Mathf.Max(0, -th) * 0.4f);
                e.localRotation = Quaternion.Slerp(e.localRotation,
                    Quaternion.Euler(Mathf.Clamp(f, -120, 0), 0, 0), 1f - Mathf.Exp(-dt * 16f));
            }
            // Chest breath
            if (chest != null)
            {
                // The base is captured on the first frame chest is non-null, so assigning a
                // different chest later keeps the old base.
                if (!chestBaseSet) { chestBase = chest.localPosition; chestBaseSet = true; chest.localScale = Vector3.one; }
                chest.localPosition = chestBase + Vector3.up * (Mathf.Sin(t * 2.2f) * 0.004f);
            }
            // Hair/cape lag
            var g = Vector3.down * 9.8f;
            var wind = new Vector3(Mathf.Sin(t * 0.9f), 0f, Mathf.Cos(t * 0.7f)) * 0.6f;
            for (var i = 0; i < hair.Count; i++)
            {
                var s = hair[i];
                if (s.t == null) continue;
                // Resetting to rest first makes the offset below apply to the rest pose each frame
                // instead of adding up across frames.
                s.t.localRotation = s.rest;
                Vector3 root = s.t.position;
                Vector3 rest = root + s.t.rotation * Vector3.down * s.len;
                // A zero tip marks an unseeded segment, which is snapped to rest for one frame.
                if (s.tip == Vector3.zero) { s.tip = s.tipPrev = rest; continue; }
                // The Verlet step keeps 78% of the last frame's motion and adds scaled gravity and
                // wind, then the tip is pulled back toward rest.
                Vector3 vel = (s.tip - s.tipPrev) * 0.78f;
                s.tipPrev = s.tip;
                s.tip += vel + (g * 0.15f + wind * 0.4f) * dt * dt;
                s.tip = Vector3.Lerp(s.tip, rest, 1f - Mathf.Exp(-dt * 14f));
                var dir = s.tip - root;
                if (dir.sqrMagnitude < 1e-6f) dir = rest - root;
                dir = dir.normalized;
                var restDir = (rest - root).normalized;
                float ang = Vector3.Angle(restDir, dir);
                // Swing is capped at 30° from rest: a 60° deviation slerps halfway.
                if (ang > 30f) dir = Vector3.Slerp(restDir, dir, 30f / ang);
                s.tip = root + dir * s.len;
                s.t.rotation = Quaternion.FromToRotation(restDir, dir) * s.t.rotation;
            }
        }
    }
}
