using UnityEngine;

namespace SelvaNex
{
    /// Brain for the local player in SURVIVORS. It reuses the keyboard cast engine (the move buttons
    /// still work exactly as before). The look direction comes from the camera, and a basic attack
    /// fires on its own whenever an enemy in reach stands within a wide cone of that direction.
    ///
    /// Basic is released while a cast is aimed or held so a cast never feeds rapid fire alongside it.
    public class SurvivorBrain : IFighterBrain
    {
        // The wide cone in which any enemy in reach triggers a basic attack, and the narrower cone
        // in which an enemy is locked onto for the aim direction.
        private const float AutoCone = 55f;
        private const float AssistCone = 22f;

        private readonly KeyboardBrain kb = new KeyboardBrain();

        public FighterCommand Tick(Fighter self)
        {
            // A menu or the end screen owns the cursor; the round must not keep firing behind it.
            SurvivorsMode sv = SurvivorsMode.I;
            if (sv != null && sv.LocalMenuOpen) return new FighterCommand();

            // Keyboard input supplies the move buttons and any held basic; only the aim and auto
            // basic are decided below.
            FighterCommand cmd = kb.Tick(self);
            cmd.slide = InputUtil.KeyHeld(AVKey.Ctrl);

            // Returns before the target search, so the keyboard brain's aim stays as it was for
            // the cast.
            if (KeyboardBrain.Aiming || cmd.cast)
            {
                cmd.basic = false;
                return cmd;
            }

            bool basic = cmd.basic;

            // Flattened from the camera, falling back to the fighter's facing.
            Camera cam = CameraRig.I != null ? CameraRig.I.cam : Camera.main;
            Vector3 look = cam != null ? Combat.Flat(cam.transform.forward) : self.facing;
            look = look.sqrMagnitude > 0.0001f ? look.normalized : Vector3.forward;

            Weapon w = self.weapon;
            float reach = w != null ? w.PreferredRange : 3f;
            // Melee reach gets a 2.5 margin with a floor of 3.4; a reach of 5 or more jumps to 16.
            // For example, reach 1 gives 3.5 and reach 6 gives 16.
            float wanted = reach >= 5f ? 16f : Mathf.Max(3.4f, reach + 2.5f);

            Vector3 myPos = self.transform.position;

            // One pass finds both candidates: the best option near the look line (to lock onto) and the
            // closest one anywhere inside the wide cone (to trigger a basic attack).
            Fighter lockTarget = null;
            Fighter assistTarget = null;
            float lockScore = float.MaxValue;
            foreach (Fighter f in Combat.Enemies(self))
            {
                if (f == null || !f.IsAlive) continue;

                Vector3 toF = Combat.Flat(f.transform.position - myPos);
                float dist = toF.magnitude;
                // The enemy's body radius widens the range. A near-zero offset gives no usable
                // angle, so it is skipped.
                if (dist > wanted + f.bodyRadius || dist < 0.05f) continue;

                float angle = Vector3.Angle(look, toF);
                if (angle <= AutoCone)
                {
                    if (assistTarget == null ||
                        dist < Combat.Flat(assistTarget.transform.position - myPos).magnitude)
                        assistTarget = f;
                }

                if (angle <= AssistCone)
                {
                    // Cone angle plus a distance penalty, with a bonus for the boss.
                    float score = angle + dist * 0.8f - (f.isBoss ? 10f : 0f);
                    if (score < lockScore) { lockScore = score; lockTarget = f; }
                }
            }

            Vector3 aimDir = look;
            if (lockTarget != null)
            {
                Vector3 d = Combat.Flat(lockTarget.transform.position - myPos);
                // Keeps the camera look when the target sits almost on the fighter.
                if (d.sqrMagnitude > 0.01f) aimDir = d.normalized;
            }

            cmd.basic = basic || assistTarget != null;

            bool doing = cmd.basic || cmd.skill1 || cmd.skill2 || cmd.ult;
            // A zero aim means nothing is being fired, so no aim direction is given.
            cmd.aim = doing ? aimDir : Vector3.zero;
            return cmd;
        }
    }

    /// Runs the survivors mode's net effects pass once per frame, in LateUpdate.
    [DefaultExecutionOrder(-1000)]
    public class SurvivorsNetPump : MonoBehaviour
    {
        private void LateUpdate()
        {
            SurvivorsMode sv = SurvivorsMode.I;
            if (sv != null) sv.NetGrabFx();
        }
    }
}
