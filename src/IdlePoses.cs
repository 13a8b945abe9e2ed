/*
 * Defines seven optional idle poses: display names and descriptions, unlock rules, and a
 * time-driven function that returns six per-body-part vectors for the chosen pose. Every public
 * entry point passes the index through Clamp, so an out-of-range index behaves as pose 0. Unlocked
 * and Requirement both read the private Level table, and Get is a pure function of pose and time
 * that callers can evaluate each frame.
 */
using UnityEngine;

namespace SelvaNex
{
    /// <summary>Poses opcionais de idle, avaliadas por tempo.</summary>
    public static class IdlePoses
    {
        public const int Count = 7;
        public const string FounderReq = "Conteúdo (em breve)";
        /// <summary>
        /// Global switch: while false, Unlocked reports every pose except 0 as locked, whatever the
        /// save holds.
        /// </summary>
        public static bool Enabled = false;

        /// <summary>
        /// Indexed by pose number and kept the same length as Descs and Level (Count entries).
        /// </summary>
        public static readonly string[] Names =
        {
            "Nenhuma", "Braços Cruzados", "Pose de Herói", "Pensativo",
            "Relaxado", "Guarda Real", "Desafiador"
        };

        public static readonly string[] Descs =
        {
            "Fica parado do jeito normal, com a arma na mão.",
            "Braços cruzados, batendo o pezinho e olhando em volta.",
            "Mãos na cintura, peito estufado e pernas afastadas: pose de herói de verdade.",
            "Mão no queixo, a outra apoiando o braço, pensando na vida.",
            "Mãos atrás da cabeça, de boa, balançando de leve.",
            "Mãos para trás, postura reta e queixo erguido, como um cavaleiro de guarda.",
            "Uma mão na cintura e o punho erguido, chamando para o desafio."
        };

        /// <summary>
        /// Unlock level per pose: 0 means free, a positive value is the required player level, and
        /// -1 means the pose can only come from a cosmetic entry.
        /// </summary>
        static readonly int[] Level = { 0, 0, 50, 0, -1, 0, -1 };

        /// <summary>
        /// Any index outside 0..Count-1, including negatives, becomes 0 ("Nenhuma").
        /// </summary>
        public static int Clamp(int p) { return p >= 0 && p < Count ? p : 0; }

        /// <summary>
        /// Checks in order: pose 0 is always allowed, then the Enabled switch, then an owned
        /// "pose:N" cosmetic, then the level table. For example, pose 2 at level 49 stays locked
        /// unless the save lists "pose:2". A null save passes any pose whose level entry is not
        /// negative.
        /// </summary>
        public static bool Unlocked(WorldSave s, int p)
        {
            p = Clamp(p);
            if (p == 0) return true;
            if (!Enabled) return false;
            if (s != null && s.cosmetics != null && s.cosmetics.Contains("pose:" + p)) return true;
            int need = Level[p];
            return need >= 0 && (s == null || s.level >= need);
        }

        /// <summary>
        /// Returns the FounderReq text for cosmetic-only poses, "Nível N" for level-gated ones, and
        /// an empty string for free poses.
        /// </summary>
        public static string Requirement(int p)
        {
            int need = Level[Clamp(p)];
            if (need < 0) return FounderReq;
            return need > 0 ? "Nível " + need : "";
        }

        /// <summary>
        /// Returns false with all outputs zero for pose 0; otherwise fills the six vectors and
        /// returns true. Time t drives every animation, so the same t always gives the same pose.
        /// </summary>
        public static bool Get(int p, float t, out Vector3 armR, out Vector3 armL, out Vector3 torso,
            out Vector3 legL, out Vector3 legR, out Vector3 head)
        {
            // Shared breathing term in [-1, 1] with a period of about 3.1 seconds.
            float breathe = Mathf.Sin(t * 2f);
            // Slow glance term in [-1, 1]; the second, slower factor scales the side-to-side look
            // up and down so it drifts instead of repeating exactly.
            float look = Mathf.Sin(t * 0.45f) * Mathf.Abs(Mathf.Sin(t * 0.21f));
            armR = armL = torso = legL = legR = head = Vector3.zero;
            switch (Clamp(p))
            {
                case 1: {
                        // Four-second loop: the foot taps only during the first 1.4 seconds, then
                        // rests.
                        float cyc = Mathf.Repeat(t, 4f);
                        // Keeping only the positive half of sin(14·cyc) gives separate taps about
                        // 0.45 s apart, roughly three per loop.
                        float tap = cyc < 1.4f ? Mathf.Max(0f, Mathf.Sin(cyc * 14f)) : 0f;
                        armR = new Vector3(-64f + breathe, -48f, 2f);
                        armL = new Vector3(-58f - breathe, 46f, -2f);
                        torso = new Vector3(-3f + breathe * 0.8f, 0f, 1.5f);
                        legL = new Vector3(0f, 0f, -4f);
                        // Lifts the right leg up to 9 units on the x axis at the peak of each tap.
                        legR = new Vector3(-tap * 9f, 0f, 6f);
                        head = new Vector3(-2f, look * 32f, look * 4f);
                        return true;
                    }
                case 2:
                    armR = new Vector3(12f, 4f, 38f + breathe);
                    armL = new Vector3(12f, -4f, -38f - breathe);
                    torso = new Vector3(-9f + breathe * 1.2f, 0f, 0f);
                    legL = new Vector3(0f, 0f, -15f);
                    legR = new Vector3(0f, 0f, 15f);
                    head = new Vector3(-10f, look * 12f, 0f);
                    return true;
                case 3:
                    armR = new Vector3(-132f + breathe, -40f, 6f);
                    armL = new Vector3(-56f, 44f, 0f);
                    torso = new Vector3(4f + breathe * 0.8f, -6f, 0f);
                    legL = new Vector3(-4f, 0f, -3f);
                    legR = new Vector3(6f, 0f, 5f);
                    head = new Vector3(10f, -10f + look * 8f, -8f);
                    return true;
                case 4: {
                        // Extra slow sway, about 7 seconds per cycle, shared by torso and head
                        // tilt.
                        float sway = Mathf.Sin(t * 0.9f);
                        armR = new Vector3(-160f, 0f, 42f + breathe);
                        armL = new Vector3(-160f, 0f, -42f - breathe);
                        torso = new Vector3(-7f + breathe, 0f, sway * 3f);
                        legL = new Vector3(0f, 0f, -6f);
                        legR = new Vector3(0f, 0f, 6f);
                        head = new Vector3(-6f, look * 18f, sway * 4f);
                        return true;
                    }
                case 5:
                    armR = new Vector3(26f, 18f, -10f);
                    armL = new Vector3(26f, -18f, 10f);
                    torso = new Vector3(-3f + breathe * 0.6f, 0f, 0f);
                    legL = new Vector3(0f, 0f, -5f);
                    legR = new Vector3(0f, 0f, 5f);
                    head = new Vector3(-8f, look * 20f, 0f);
                    return true;
                case 6: {
                        // Raised-fist pulse in [0, 6]; it stays 0 during the negative half of the
                        // sine, so the arm holds still between pulses.
                        float point = Mathf.Max(0f, Mathf.Sin(t * 1.3f)) * 6f;
                        armR = new Vector3(-150f - point, -8f, 14f);
                        armL = new Vector3(12f, -4f, -38f - breathe);
                        torso = new Vector3(-5f + breathe, 8f, 0f);
                        legL = new Vector3(-8f, 0f, -12f);
                        legR = new Vector3(8f, 0f, 12f);
                        head = new Vector3(-8f, -6f + look * 8f, 0f);
                        return true;
                    }
            }
            return false;
        }
    }
}
