using System.Collections;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Heavy two-handed swing poses. The arm winds up, swings up over the head and comes down
    /// inboard, while the wrist grip keeps the blade level for the current arm pitch.
    /// Used by both Slam (downward) and Spinning Slash.
    /// </summary>
    public static class HeavySweep
    {
        // Lift above the weapon's rest height used by the heavy attack effects.
        public const float FxHeight = 1.05f;
        private const float WindArmX = -35f;           // arm raised: wind-up hold
        private const float WindArmY = 50f;
        private const float WindTorY = 40f;
        // Endpoint of the downswing.
        private const float EndArmX = -40f;
        private const float EndArmY = -55f;
        private const float EndTorY = -40f;
        // Mid beat: extra lift the arm passes through on the way down (never a straight chop).
        private const float MidLift = 14f;
        // Spin-slash mid-rotation pose.
        private const float SpinArmX = -45f;
        private const float SpinTorX = 12f;
        // ------------------------------------------------------
        /// <summary>
        /// Wrist grip that keeps the blade level for the given arm pitch:
        /// Euler(-armX + tipDown, 0, 0) * Euler(0, 0, 90).
        /// </summary>
        public static Quaternion LevelGrip(float armX, float tipDown = 4f)
        {
            // For armX -40 with the default tipDown, this is Euler(44, 0, 0) * Euler(0, 0, 90).
            return Quaternion.Euler(-armX + tipDown, 0f, 0f) * Quaternion.Euler(0f, 0f, 90f);
        }

        private static WeaponStow StowOf(Fighter f)
        {
            // Returns null when any link is missing, and callers then pose without touching the
            // grip.
            if (f == null || f.model == null || f.model.weaponSocket == null) return null;
            return f.model.weaponSocket.GetComponent<WeaponStow>();
        }

        private static void Set(Fighter f, WeaponStow st, float armX, float armY, float torX,
            float torY, float speed, float gripK = 1f)
        {
            // The second arm trails 8° higher in pitch and 25° further in yaw than the first.
            f.Pose(new Vector3(armX, armY, 0f), new Vector3(armX - 8f, armY + 25f, 0f),
                new Vector3(torX, torY, 0f), speed);
            // gripK 0 gives identity and 1 gives the full level grip. A missing WeaponStow skips
            // the grip but the pose still applies.
            if (st != null) st.wristGrip = Quaternion.Slerp(Quaternion.identity, LevelGrip(armX), gripK);
        }

        /// <summary>Hold the wind-up pose (swing side: -1 raised-right arm, +1 raised-left arm).</summary>
        public static void WindUp(Fighter f, float side, float speed = 32f)
        {
            if (f == null) return;
            // side mirrors only the yaws. Pitches are the same on both sides.
            Set(f, StowOf(f), WindArmX, WindArmY * side, 4f, WindTorY * side, speed);
        }

        /// <summary>
        /// The full sweep (used by Slam): from the wind-up pose, swing up over the head and down
        /// inboard, then recover slowly while the wrist grip releases.
        /// </summary>
        public static IEnumerator Swing(Fighter f, float side, float sweepDur, float recoverDur)
        {
            if (f == null) yield break;
            WeaponStow st = StowOf(f);
            for (float t = 0f; ; t += Time.deltaTime)
            {
                if (f == null) yield break;
                // The 0.045 s floor keeps a zero or negative sweepDur from dividing by zero. Such
                // a duration clamps u to 1, so the sweep finishes in one frame.
                float u = Mathf.Clamp01(t / Mathf.Max(0.045f, sweepDur));
                // Ease-out 1-(1-u)² covers most of the arc early. At u = 0.5 it is already 0.75.
                float ease = 1f - (1f - u) * (1f - u);             // ease-out, punchy snap
                // arc: from wind-up height, up through the mid lift and down to the endpoint
                float armX = Mathf.Lerp(WindArmX, EndArmX, ease) - MidLift * Mathf.Sin(ease * Mathf.PI);
                // Arm pitch follows a hump rather than a straight line. At ease 0.5 it is
                // Lerp(-35, -40) = -37.5 minus 14·sin(π/2) = -51.5, lifted past both endpoints
                // before settling at -40.
                Set(f, st, armX,
                    Mathf.Lerp(WindArmY, EndArmY, ease) * side,
                    Mathf.Lerp(4f, MidLift, ease),
                    Mathf.Lerp(WindTorY, EndTorY, ease) * side,
                    80f);
                if (u >= 1f) break;
                yield return null;
            }
            // Slow recovery toward a relaxed pose while the wrist grip releases.
            for (float t = 0f; ; )
            {
                if (f == null) yield break;
                // t advances only after the yield, so the first recovery frame is exactly the
                // downswing endpoint with gripK 1. There is no jump.
                float ru = Mathf.Clamp01(t / Mathf.Max(0.01f, recoverDur));
                float rease = Mathf.SmoothStep(0f, 1f, ru);
                Set(f, st, Mathf.Lerp(EndArmX, -22f, rease),
                    Mathf.Lerp(EndArmY, -30f, rease) * side,
                    Mathf.Lerp(MidLift, 8f, rease),
                    Mathf.Lerp(EndTorY, -22f, rease) * side, 30f, 1f - rease);
                if (ru >= 1f) break;
                yield return null;
                t += Time.deltaTime;
            }
            // The grip is reset explicitly when the loop ends. If the fighter goes null
            // mid-coroutine, the yield break skips this and leaves the grip as last set.
            if (st != null) st.wristGrip = Quaternion.identity;
        }

        /// <summary>Spin wind-up pose.</summary>
        public static void SpinWindUp(Fighter f, float speed = 32f)
        {
            if (f == null) return;
            // Torso yaw reuses EndArmY (-55), so the spin wind-up twists further than the slam
            // wind-up.
            Set(f, StowOf(f), WindArmX, -50f, 4f, EndArmY, speed);
        }

        /// <summary>Pose held during the spin.</summary>
        public static void SpinHold(Fighter f, float speed = 60f)
        {
            if (f == null) return;
            Set(f, StowOf(f), SpinArmX, 0f, SpinTorX, 0f, speed);
        }

        /// <summary>Slow recovery after the final spin swing, releasing the wrist grip as it goes.</summary>
        public static IEnumerator SpinRecover(Fighter f, float dur)
        {
            if (f == null) yield break;
            WeaponStow st = StowOf(f);
            for (float t = 0f; ; )
            {
                if (f == null) yield break;
                float ru = Mathf.Clamp01(t / Mathf.Max(0.01f, dur));
                float rease = Mathf.SmoothStep(0f, 1f, ru);
                Set(f, st, Mathf.Lerp(SpinArmX, -22f, rease), 0f,
                    Mathf.Lerp(SpinTorX, 6f, rease), 0f, 30f, 1f - rease);
                if (ru >= 1f) break;
                yield return null;
                t += Time.deltaTime;
            }
            if (st != null) st.wristGrip = Quaternion.identity;
        }
    }
}
