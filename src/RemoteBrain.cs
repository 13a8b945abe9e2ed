/*
 * Holds the latest input sent for a remote fighter and turns it into one FighterCommand per Tick,
 * converting press stamps into one-shot actions.
 */
using UnityEngine;

namespace SelvaNex
{
    // Cliente remoto: só repassa a intenção recebida; não simula.
    public class RemoteBrain : IFighterBrain
    {
        public Vector3 move, aim;
        public bool basicHeld;
        float s1, s2, ultT, dodgeT, jumpT;   // instante em que a tecla foi apertada (tempo sem escala)
        Vector3 castPt;
        float castT;

        public void Receive(Vector3 move, Vector3 aim, byte buttons)
        {
            this.move = Vector3.ClampMagnitude(move, 1f);
            this.aim = aim;
            // Bit 0 is the held basic attack; the bits with values 2, 4, 8, 16 and 32 stamp
            // presses of skill 1, skill 2, ultimate, dodge and jump.
            basicHeld = (buttons & 1) != 0;
            float now = Time.unscaledTime;
            if ((buttons & 2) != 0) s1 = now;
            if ((buttons & 4) != 0) s2 = now;
            if ((buttons & 8) != 0) ultT = now;
            if ((buttons & 16) != 0) dodgeT = now;
            if ((buttons & 32) != 0) jumpT = now;
        }

        /// <summary>
        /// Zero means no pending press. Example: a stamp of 10.0 with Tick at 10.2 gives true, and
        /// at 10.5 gives false; either way the stamp is cleared.
        /// </summary>
        static bool Take(ref float t)
        {
            if (t <= 0f) return false;
            bool r = Time.unscaledTime - t < 0.35f;
            t = 0f; return r;
        }

        public void ReceiveCast(Vector3 p)
        {
            castPt = p;
            castT = Time.unscaledTime;
        }

        public FighterCommand Tick(Fighter self)
        {
            var c = new FighterCommand { move = move, aim = aim, basic = basicHeld,
                skill1 = Take(ref s1), skill2 = Take(ref s2), ult = Take(ref ultT),
                dodge = Take(ref dodgeT), jump = Take(ref jumpT) };
            // The cast point counts only if it arrived less than 0.5 s ago; it is cleared whenever
            // a skill or ultimate fires, whether used or not.
            if (c.skill1 || c.skill2 || c.ult)
            {
                if (castT > 0f && Time.unscaledTime - castT < 0.5f)
                {
                    c.cast = true;
                    c.castPoint = castPt;
                }
                castT = 0f;
            }
            return c;
        }

    }
}
