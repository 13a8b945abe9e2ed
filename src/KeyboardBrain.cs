using System;
using UnityEngine;

namespace SelvaNex
{
    public class KeyboardBrain : IFighterBrain
    {
        /// <summary>
        /// These flags are static, shared by every KeyboardBrain instance.
        /// </summary>
        public static bool ThirdPerson; // action-cam battles / replays: aim follows the look direction
        public static bool AutoRun; // locked forward run (toggle with the run key)
        public static float MouseBlockUntil; // ignore the click that left a title driver (so the game doesn't swing the moment it starts)
        public static bool MoveOnly; // comercial / demo: no attacking/casting/dodging
        public static bool Unarmed; // menu tour: the hero just walks the terrace
        public static bool ActionCam; // look-controlled action cam: the screen-center crosshair aims
        public static bool FreeLook; // Shift: look free around without changing heading
        public static float FreeLookYaw;
        public static bool CursorFree; // ALT held: mouse back for navigating the menus
        static int aimFrame;
        static float aimPoseClear;
        static Vector3 aimOffset;
        static bool aimOffsetOn;
        /// <summary>
        /// Scaled by reach: a 24-unit skill clamps the factor to 1.8, giving 0.063 units per pixel.
        /// </summary>
        const float AimMouseSpeed = 0.035f; // mouse delta to aim-cursor meters at reach 12

        public FighterCommand Tick(Fighter self)
        {
            var c = new FighterCommand();
            var cam = CameraRig.I != null ? CameraRig.I.cam : Camera.main;
            Vector2 wasd = InputUtil.WASD();
            if (cam != null)
            {
                var fwd = Combat.Flat(cam.transform.forward).normalized;
                var right = Combat.Flat(cam.transform.right).normalized;
                if (FreeLook)
                {
                    fwd = Quaternion.Euler(0f, FreeLookYaw, 0f) * Vector3.forward;
                    right = Quaternion.Euler(0f, FreeLookYaw, 0f) * Vector3.right;
                }
                // AutoRun forces at least full forward; pulling back turns it off instead of
                // blending.
                if (AutoRun && wasd.y < -0.1f) AutoRun = false; // manual back input overrides
                c.move = fwd * (AutoRun ? Mathf.Max(1f, wasd.y) : wasd.y) + right * wasd.x;
                // Stops diagonals going past unit length.
                if (c.move.sqrMagnitude > 1f) c.move.Normalize();

                var ray = cam.ScreenPointToRay(ActionCam
                    ? new Vector2(Screen.width * 0.5f, Screen.height * 0.5f)
                    : InputUtil.MousePos());
                if (ActionCam && FreeLook)
                {
                    // LOOK FREE: the body keeps its heading
                    c.aim = fwd;
                }
                else if (ActionCam)
                {
                    // the crosshair defines the heading in the look direction — but with a
                    // guard rail: if the crosshair is aimed noticeably away from the body's
                    // heading (camera currently mid-turn between look modes), keep the body
                    // heading until it lines back up, so the character never darts.
                    var flatRay = Combat.Flat(ray.direction);
                    Vector3 look = flatRay.normalized;
                    Vector3 heading = look;
                    var groundPlane = new Plane(Vector3.up,
                        new Vector3(0, self.transform.position.y + 0.9f, 0));
                    if (groundPlane.Raycast(ray, out float gd) && gd < 60f)
                    {
                        var lean = Combat.Flat(ray.GetPoint(gd) - self.transform.position);
                        // The crosshair point is used only when over 1 unit away and within 60° of
                        // the look; otherwise the flat look direction stands.
                        if (lean.sqrMagnitude > 1f && Vector3.Dot(lean.normalized, look) > 0.5f)
                            heading = lean.normalized;
                    }
                    if (heading.sqrMagnitude > 0.0001f) c.aim = heading;
                }
                else
                {
                    var plane = new Plane(Vector3.up, new Vector3(0, self.transform.position.y + 0.9f, 0));
                    // In third person, hits beyond 80 are ignored so aim near the horizon drops to
                    // the look direction.
                    if (plane.Raycast(ray, out float dist) && (!ThirdPerson || dist < 80f))
                    {
                        var to = Combat.Flat(ray.GetPoint(dist) - self.transform.position);
                        // Points within 0.2 of the body leave aim unset, avoiding a jittery
                        // heading from a near-zero vector.
                        if (to.sqrMagnitude > 0.04f) c.aim = to.normalized;
                    }
                    else if (ThirdPerson)
                    {
                        var look = Combat.Flat(ray.direction);
                        if (look.sqrMagnitude > 0.0001f) c.aim = look.normalized;
                    }
                }
            }
            else
                c.move = new Vector3(wasd.x, 0f, wasd.y);

            c.basic = (InputUtil.MouseHeld(0) && Time.unscaledTime > MouseBlockUntil) || InputUtil.PadAttackHeld();
            // Cast-area skills are aimed, not instant: a press opens the ground aim and
            // the cast fires on release (the aim step below owns currently-aimed skills).
            c.skill1 = SkillKeys.Down(0)
                || (InputUtil.MouseDown(1) && !SurvivorsMode.Live && !ActionCam && !FreeLook);
            c.skill2 = SkillKeys.Down(1);
            c.ult = InputUtil.KeyDown(AVKey.R);
            c.dodge = InputUtil.KeyDown(AVKey.Shift);
            c.jump = InputUtil.KeyHeld(AVKey.Space);
            if (MoveOnly || WorldMode.Cinematic) // COMMERCIAL: just wander, no fighting
            {
                c.basic = c.skill1 = c.skill2 = c.ult = c.dodge = false;
                c.aim = Vector3.zero;
            }
            if (Unarmed) // menu tour: the hero just walks the terrace, no fight
            {
                c.basic = c.skill1 = c.skill2 = c.ult = false;
                c.cast = false;
            }
            if (CursorFree) // ALT: the mouse is back for the menus, the hero stops aiming
            {
                c.aim = Vector3.zero;
                c.basic = false;
                // Only a fresh key press passes; the held-mouse route stays off while the cursor
                // is free.
                c.skill1 = SkillKeys.Down(0); // keep a press of this very frame
            }
            // Runs last, so it can clear or raise skill flags after the mode filters above.
            CastAimStep(self, cam, ref c);
            return c;
        }

        static MagicCircle frontCircle; // live circle that follows the aim ray through the catalyst

        static void CloseFront()
        {
            if (frontCircle != null) frontCircle.Close();
            frontCircle = null;
        }

        // ---- cast-area aiming (skills 1, 2 and the ultimate) ----
        // Pressing a skill with a cast-area radius does NOT cast: it shows a ground
        // marker of that range that follows the look (crosshair in the action cam),
        // clamped to the skill's reach, and the cast goes off the instant the input
        // lets go. A right click cancels without a charge.

        static int aimSlot = -1;

        static readonly Vector3 AimArmR = new Vector3(-150f, -14f, 6f); // raised arms while aiming
        static readonly Vector3 AimArmL = new Vector3(-150f, 14f, -6f);
        static readonly Vector3 AimTorso = new Vector3(-6f, 0f, 0f);
        static readonly Vector3 CastArmR = new Vector3(-178f, -4f, 0f); // released pose: arms reach
        static readonly Vector3 CastArmL = new Vector3(-178f, 4f, 0f);  // forward, held until
        static readonly Vector3 CastTorso = new Vector3(-14f, 0f, 0f);  // the aimPoseClear timer

        static void CancelAim(Fighter self)
        {
            aimSlot = -1;
            aimOffsetOn = false;
            CloseFront();
            CastAim.Hide();
            // Pose is kept if an action owns the body.
            if (self != null && !self.Busy) self.ClearPose();
        }

        public static bool Aiming => aimSlot >= 0;

        static bool SlotFlag(ref FighterCommand c, int s)
            => s == 0 ? c.skill1 : s == 1 ? c.skill2 : c.ult;

        static void SetSlot(ref FighterCommand c, int s, bool v)
        { if (s == 0) c.skill1 = v; else if (s == 1) c.skill2 = v; else c.ult = v; }

        static bool SlotHeld(int s)
        {
            if (s == 1) return SkillKeys.Held(1);
            if (s == 0) return SkillKeys.Held(0);
            return InputUtil.KeyHeld(AVKey.R);
        }

        static void CastAimStep(Fighter self, Camera cam, ref FighterCommand c)
        {
            var w = self.weapon;
            bool canAim = CastAim.Mode != 2
                && w != null && cam != null && self.isLocal
                && !MoveOnly && !Unarmed && !CursorFree && !FreeLook
                && !WorldMode.Cinematic && (!self.flying || self.WingFly);
            // If no aim step has run for over 3 frames (brain not ticked), a stale aim is dropped
            // rather than resumed.
            if (aimSlot >= 0 && (!canAim || Time.frameCount - aimFrame > 3)) CancelAim(self);
            if (aimPoseClear > 0f && Time.time > aimPoseClear)
            {
                aimPoseClear = 0f;
                if (!self.Busy && aimSlot < 0) self.ClearPose();
            }
            // Timers above still run when aiming is not allowed, so a cast pose still clears.
            if (!canAim) return;
            aimFrame = Time.frameCount;

            if (aimSlot >= 0 && InputUtil.MouseDown(1))
            {
                // aim cancel: a skill 0 key press of this frame still goes through; the
                // block window keeps the same click from swinging the weapon
                CancelAim(self);
                c.skill1 = SkillKeys.Down(0);
                c.basic = false;
                // Keeps the cancelling right click from being read as an attack right after.
                KeyboardBrain.MouseBlockUntil = Time.unscaledTime + 0.25f;
                return;
            }

            // begin: pressing an un-aimed cast-area skill opens its aim (the cast
            // itself stays armed — the release fires it), or fires at once at the
            // ground crosshair.
            for (int s = 0; s < 3; s++)
            {
                if (!SlotFlag(ref c, s)) continue;
                float radius = w.SlotAreaRadius(s);
                // Skills with no area or still cooling pass through as ordinary presses; pressing
                // one cancels a different open aim.
                if (radius <= 0f || !w.SlotReady(s))
                {
                    if (aimSlot >= 0 && aimSlot != s) CancelAim(self);
                    continue;
                }
                // skill 0 raised by the right mouse button (not its key) casts at once
                bool byMouse = s == 0 && !SkillKeys.Down(0);
                // Mode 1 and right-click skill 0 cast at the crosshair at once, with no aim phase.
                if (CastAim.Mode == 1 || byMouse)
                {
                    c.castPoint = CastAim.PointFor(self, cam, ActionCam, w.SlotAreaRange(s), out _);
                    c.cast = true;
                    CastAim.Flash(c.castPoint, self, radius, w.FxColor);
                    Sfx.Play(Snd.Cast, 0.6f, 1.05f);
                    if (aimSlot >= 0) { aimSlot = -1; aimOffsetOn = false; CastAim.Hide(); CloseFront(); }
                }
                else
                {
                    if (aimSlot != s) Sfx.Play(Snd.Cast, 0.65f, 1.0f);
                    aimSlot = s;
                    // The press is held back; the cast flag is raised on release.
                    SetSlot(ref c, s, false);
                }
            }
            if (aimSlot < 0) return;

            // aim: follow the look, clamped to the skill's reach
            float range = w.SlotAreaRange(aimSlot);
            Vector3 aimPoint;
            bool onGround;
            if (ActionCam)
            {
                // OFFSET aim: the marker starts at the look spot the instant the skill is
                // armed, then SLIDES with the mouse/stick afterwards (delta accumulates) so
                // you can lob it side to side and further, clamped to the skill's reach.
                // Clicking elsewhere never teleports the marker — your look moves it.
                Vector3 pp = self.transform.position;
                if (!aimOffsetOn)
                {
                    // The offset is taken only on the first aim frame; later frames move it by
                    // input, never jumping to the crosshair.
                    aimOffset = Combat.Flat(CastAim.PointFor(self, cam, true, range, out _) - pp);
                    aimOffsetOn = true;
                }
                var md = InputUtil.MouseDelta();
                Vector3 camR = Combat.Flat(cam.transform.right), camU = Combat.Flat(cam.transform.forward);
                if (camR.sqrMagnitude > 0.0001f) camR.Normalize();
                if (camU.sqrMagnitude > 0.0001f) camU.Normalize();
                float sens = AimMouseSpeed * Mathf.Clamp(range / 12f, 0.7f, 1.8f);
                aimOffset += (camR * md.x + camU * md.y) * sens;
                var lk = InputUtil.PadLook();
                if (lk.sqrMagnitude > 0f)
                    aimOffset += (camR * lk.x + camU * lk.y) * (range * 1.25f * Mathf.Min(Time.unscaledDeltaTime, 0.05f));
                // Keeps the marker within the skill's reach from the fighter.
                if (aimOffset.magnitude > range) aimOffset = aimOffset.normalized * range;
                onGround = true;
                aimPoint = pp + aimOffset;
                aimPoint.y = CastAim.GroundY(aimPoint, pp.y);
            }
            else
            {
                aimPoint = CastAim.PointFor(self, cam, false, range, out onGround);
            }
            CastAim.Show(self, aimPoint, w.SlotAreaRadius(aimSlot), range, onGround, w.FxColor);

            // a left click or the pad attack confirms the cast; it never swings as a
            // basic attack while aiming
            bool fire = (InputUtil.MouseDown(0) && Time.unscaledTime > KeyboardBrain.MouseBlockUntil)
                || InputUtil.PadAttackDown();
            // While aiming the attack input only confirms.
            c.basic = false;

            // pose: the body faces the casting point
            var toAim = Combat.Flat(aimPoint - self.transform.position);
            if (toAim.sqrMagnitude > 0.04f) { toAim.Normalize(); c.aim = toAim; }
            else toAim = self.facing;
            bool staffCast = w.CastStyle == 1;
            if (!self.Busy)
            {
                if (staffCast) self.Pose(Weapon.StaffCastArmR, Weapon.StaffCastArmL, Weapon.StaffCastTorso, 14f);
                else self.Pose(AimArmR, AimArmL, AimTorso, 9f);
            }
            if (staffCast && !Application.isBatchMode)
            {
                // The circle lives in front of the mage's staff-hand (world position
                // tracked every frame, aimed along the casting ray).
                Vector3 front = w.CastFront(toAim);
                Quaternion rot = MagicFx.Standing(toAim);
                if (frontCircle == null)
                    using (NetSync.Local())
                        frontCircle = MagicCircle.Create(front, rot, 0.75f,
                            w.FxColor, MagicFx.Accent(w.FxColor));
                frontCircle.transform.position = Vector3.Lerp(frontCircle.transform.position, front,
                    1f - Mathf.Exp(-Time.unscaledDeltaTime * 20f));
                frontCircle.transform.rotation = rot;
                frontCircle.Touch();
            }

            // Holding keeps aiming; releasing or a confirm click falls through and casts.
            if (SlotHeld(aimSlot) && !fire) return; // keep aiming while the skill button is held
            CloseFront();

            if (!self.Busy)
            {
                if (staffCast) self.Pose(Weapon.StaffCastArmR, Weapon.StaffCastArmL, Weapon.StaffCastTorso, 40f);
                else self.Pose(CastArmR, CastArmL, CastTorso, 40f);
                aimPoseClear = Time.time + 0.55f;
            }
            SetSlot(ref c, aimSlot, true);
            c.castPoint = aimPoint;
            c.cast = true;
            // Stops the confirming click from also counting as an attack once aiming ends.
            if (fire) KeyboardBrain.MouseBlockUntil = Time.unscaledTime + 0.3f;
            aimSlot = -1;
            aimOffsetOn = false;
            CastAim.Hide();
        }
    }

    public  class GamepadBrain : IFighterBrain
    {
        readonly int index;
        public GamepadBrain(int index) { this.index = index; }

        public FighterCommand Tick(Fighter self)
        {
            var c = new FighterCommand();
            // Stamped before the connection check, so a brain with an unplugged pad still counts
            // as pad-driven.
            InputUtil.PadBrainAt = Time.unscaledTime; // a gamepad drives this hero
            var pad = InputUtil.Pad(index);
            if (!pad.connected) return c;

            var cam = CameraRig.I != null ? CameraRig.I.cam : Camera.main;
            var fwd = cam != null ? Combat.Flat(cam.transform.forward).normalized : Vector3.forward;
            var right = cam != null ? Combat.Flat(cam.transform.right).normalized : Vector3.right;
            // Stick dead zone of 0.18; smaller drift reads as no movement.
            Vector2 m = pad.move.magnitude > 0.18f ? pad.move : Vector2.zero;
            c.move = Vector3.ClampMagnitude(fwd * m.y + right * m.x, 1f);
            if (pad.aim.magnitude > 0.3f)
                c.aim = (fwd * pad.aim.y + right * pad.aim.x).normalized;
            else
            {
                var target = Combat.NearestEnemy(self, 9f);
                // With no aim stick, auto-aim at an enemy within 9 only while standing nearly
                // still, so running keeps its own heading.
                if (target != null && c.move.sqrMagnitude < 0.05f)
                    c.aim = Combat.Flat(target.transform.position - self.transform.position).normalized;
            }
            c.basic = pad.basic;
            c.skill1 = pad.skill1;
            c.skill2 = pad.skill2;
            c.ult = pad.ult;
            c.dodge = pad.dodge;
            c.jump = pad.jump;
            return c;
        }
    }
}
