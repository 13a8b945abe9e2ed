/*
 * Each frame, checks whether a solo round is playing unpaused and has a local fighter. If so, it
 * drives the shared CameraRig to follow that fighter, with mouse orbit and wheel zoom, locks the
 * cursor, and publishes the lock state through the static KeyboardBrain flags. Otherwise it calls
 * Stop once to restore the rig and cursor. OnGUI draws the crosshair only while the cursor is
 * locked.
 */
using UnityEngine;

namespace SelvaNex
{
    /// <summary>Third-person action cam for a solo live round. Mouse orbits yaw and pitch; aiming
    /// freezes the orbit, Alt frees the cursor, the wheel zooms.</summary>
    [DefaultExecutionOrder(-50)]
    public class MatchActionCam : MonoBehaviour
    {
        public static bool PlayingUnpaused;     // true while a live round plays unpaused

        float pitch = 16f, dist = 7f;
        bool cursorFree;
        bool active, locked;
        Fighter me;

        private void Update()
        {
            var mgr = MatchManager.I;
            var rig = CameraRig.I;
            if (rig == null) return;

            // Solo means no second local player, and only the countdown, fight and round-end
            // states count as live.
            bool liveSolo = mgr != null && PlayingUnpaused && mgr.config != null && !mgr.config.HasP2 &&
                            (mgr.state == MatchManager.State.Countdown || mgr.state == MatchManager.State.Fight ||
                             mgr.state == MatchManager.State.RoundEnd);
            // The fighter is looked up again each frame, so a round without a local fighter falls
            // back to the inactive path.
            me = null;
            if (liveSolo)
                foreach (var f in mgr.fighters) if (f != null && f.isLocal) { me = f; break; }
            if (me == null) liveSolo = false;

            // The active flag makes Stop run once, on the frame the cam leaves live play, not
            // every frame.
            if (!liveSolo) { if (active) Stop(rig); return; }

            if (!active)
            {
                active = true;
                cursorFree = false;
                // Facing vectors with a squared length of 0.01 or less fall back to world forward,
                // so LookRotation is not given a near-zero direction.
                rig.followYaw = Quaternion.LookRotation(me.facing.sqrMagnitude > 0.01f ? me.facing
                                                        : Vector3.forward).eulerAngles.y;   // start behind
            }

            if (InputUtil.KeyDown(AVKey.Alt)) cursorFree = !cursorFree;
            bool alive = me.IsAlive;
            // A dead fighter, an open options menu or an unfocused window all release the cursor,
            // even without Alt.
            locked = alive && !cursorFree && !Options.Open && Application.isFocused;
            var want = locked ? CursorLockMode.Locked : CursorLockMode.None;
            if (Cursor.lockState != want) Cursor.lockState = want;

            KeyboardBrain.ActionCam = locked;
            KeyboardBrain.CursorFree = cursorFree;
            KeyboardBrain.FreeLook = false;

            if (locked)
            {
                Vector2 d = InputUtil.MouseDelta();
                if (KeyboardBrain.Aiming) d = Vector2.zero;        // aiming = no cam orbit
                // A mouse delta of (10, 10) adds 1.1 degrees of yaw and lowers pitch by 0.85
                // degrees; pitch stays within -25 to 70.
                rig.followYaw += d.x * 0.11f;
                pitch = Mathf.Clamp(pitch - d.y * 0.085f, -25f, 70f);
            }

            float scroll = InputUtil.Scroll();
            if (Mathf.Abs(scroll) > 0.01f)
                dist = Mathf.Clamp(dist - scroll * 1.4f, 3.5f, 14f);

            // Once the fighter dies, the rig is given no follow target while the other settings
            // still apply.
            rig.follow = alive ? me.transform : null;
            rig.followSharp = true;
            rig.followHeight = 2.05f;
            rig.followSide = 0f;          // no shoulder offset
            rig.followPitch = pitch;
            rig.followDist = dist;
            rig.fovBoost = 5f;
        }

        /// <summary>
        /// Clears the input flags and puts the rig back to a non-following setup with a height of 1
        /// and no FOV boost.
        /// </summary>
        private void Stop(CameraRig rig)
        {
            active = false;
            locked = false;
            cursorFree = false;
            KeyboardBrain.ActionCam = false;
            KeyboardBrain.CursorFree = false;
            KeyboardBrain.FreeLook = false;
            if (Cursor.lockState != CursorLockMode.None) Cursor.lockState = CursorLockMode.None;
            rig.follow = null;
            rig.followSharp = false;
            rig.followSide = 0f;
            rig.followHeight = 1f;
            rig.fovBoost = 0f;
        }

        private void OnDisable()
        {
            // Without this call, disabling mid-round could leave the cursor locked and the
            // KeyboardBrain flags set.
            if (active && CameraRig.I != null) Stop(CameraRig.I);
        }

        // Soft crosshair: four thin white tick marks + center dot, semi-transparent with a dark
        // shadow underlay.
        private void OnGUI()
        {
            // The crosshair is drawn only during repaint events, and only while the cursor is
            // locked.
            if (!locked || Event.current.type != EventType.Repaint) return;
            var prevM = GUI.matrix;
            // The scale matrix lets the layout use Gui.W and Gui.H units; the previous matrix is
            // restored at the end.
            GUI.matrix = Matrix4x4.Scale(new Vector3(Gui.Scale, Gui.Scale, 1f));
            float cx = Gui.W / 2f, cy = Gui.H / 2f;
            var mark = new Color(1f, 1f, 1f, 0.85f);
            var markSh = new Color(0f, 0f, 0f, 0.45f);
            void Bar(Rect r)
            {
                // The shadow rect extends 1 unit past each edge of the bar, so it shows as a dark
                // outline.
                Gui.Rect(new Rect(r.x - 1, r.y - 1, r.width + 2, r.height + 2), markSh);
                Gui.Rect(r, mark);
            }
            float gap = 5f, len = 9f, th = 2f;
            Bar(new Rect(cx - gap - len, cy - th / 2, len, th));   // left
            Bar(new Rect(cx + gap, cy - th / 2, len, th));          // right
            Bar(new Rect(cx - th / 2, cy - gap - len, th, len));    // up
            Bar(new Rect(cx - th / 2, cy + gap, th, len));          // down
            Gui.RoundRect(new Rect(cx - 1.5f, cy - 1.5f, 3f, 3f), mark, 1.5f); // center pip
            GUI.matrix = prevM;
        }
    }
}
