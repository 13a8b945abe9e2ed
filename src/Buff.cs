/*
 * Holds one timed effect on the player, which ends at a Time.time mark, and maps each BuffKind to
 * the tint it is shown in.
 */
using UnityEngine;

namespace SelvaNex
{
    // Efeito temporário ativo no jogador.
    public class Buff
    {
        public BuffKind kind;
        public string name;
        public float until;   // Time.time em que acaba
        public float value;

        public static Color ColorOf(BuffKind k)
        {
            switch (k)
            {
                case BuffKind.Damage: return new Color(1f, 0.45f, 0.3f);
                case BuffKind.Crit: return new Color(1f, 0.85f, 0.3f);
                case BuffKind.Cooldown: return new Color(0.4f, 0.85f, 1f);
                case BuffKind.Xp: return new Color(0.75f, 0.55f, 1f);
                case BuffKind.Speed: return new Color(0.5f, 1f, 0.6f);
                // Regen is the one BuffKind without its own case, so it lands on this pink.
                default: return new Color(1f, 0.55f, 0.75f);
            }
        }
    }
}
