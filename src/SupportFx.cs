using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Visual feedback for heals and buffs: a tiny sign floats above the healed/buffed fighter's head,
    /// and ground ripples mark where a support area is cast.
    /// </summary>
    public static class SupportFx
    {
        // 7x7 glyph masks. Heal: plus sign. Each buff stat has its own, so they don't all look the same;
        // debuffs (negative values) use the X one.
        static readonly string[] HealPat = { "..###..", "..###..", "#######", "#######", "#######", "..###..", "..###.." };
        /// <summary>
        /// Only stats listed here get their own glyph; any other stat falls back to the heal plus.
        /// </summary>
        static readonly Dictionary<Fighter.BuffStat, string[]> Pats = new Dictionary<Fighter.BuffStat, string[]> {
            { Fighter.BuffStat.Damage,    new[] { "...#...", "..###..", "..###..", "..###..", "#######", "...#...", "..###.." } },
            { Fighter.BuffStat.Defense,   new[] { "#######", "#######", "##...##", "#######", ".#####.", "..###..", "...#..." } },
            { Fighter.BuffStat.Move,      new[] { "...#...", "..###..", ".##.##.", "##.#.##", "..###..", ".##.##.", "##...##" } },
            { Fighter.BuffStat.Lifesteal, new[] { "...#...", "..###..", ".#####.", "#######", "#######", ".#####.", "..###.." } },
            { Fighter.BuffStat.Haste,     new[] { "....##.", "...##..", "..##...", ".######", "...##..", "..##...", ".##...." } },
            { Fighter.BuffStat.Crit,      new[] { "#..#..#", ".#.#.#.", "..###..", "#######", "..###..", ".#.#.#.", "#..#..#" } },
            { Fighter.BuffStat.Skill,     new[] { "...#...", "..#.#..", ".#.#.#.", "#.###.#", ".#.#.#.", "..#.#..", "...#..." } },
            { Fighter.BuffStat.Cdr,       new[] { "#######", ".#####.", "..###..", "...#...", "..###..", ".#####.", "#######" } },
            { Fighter.BuffStat.Luck,      new[] { ".##.##.", "#######", ".#####.", "#######", ".##.##.", "...#...", "...#..." } },
            { Fighter.BuffStat.Exp,       new[] { "...#...", "...#...", "#######", ".#####.", "..###..", ".##.##.", "##...##" } },
            { Fighter.BuffStat.AtkSpd,    new[] { "#..#...", ".#..#..", "..#..#.", "...#..#", "..#..#.", ".#..#..", "#..#..." } },
        };
        static readonly string[] DebuffPat = { "#.....#", ".#...#.", "..#.#..", "...#...", "..#.#..", ".#...#.", "#.....#" };
        // (target, mark kind) or area key -> last time shown, so repeated ticks don't spam marks.
        static readonly Dictionary<long, float> lastShown = new Dictionary<long, float>();
        // signs shown on the same target in the same frame get placed next to each other instead of on top of each other.
        static readonly Dictionary<Fighter, int> perFrame = new Dictionary<Fighter, int>();
        static int frame = -1;
        static bool Throttle(Fighter f, int key, float gap)
        {
            // The identity hash, not the overridable GetHashCode, is shifted left 8 bits and XORed
            // with the mark key. Keys of 256 or more would spill into the hash bits. The keys used
            // are 200 for heals and a stat value, plus 50 for debuffs.
            long id = ((long)System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(f) << 8) ^ (uint)key;
            if (lastShown.TryGetValue(id, out float last) && Time.time - last < gap) return false;
            lastShown[id] = Time.time;
            // The whole table is cleared once it passes 400 entries, to bound memory. Right after
            // a clear, any mark can show again early.
            if (lastShown.Count > 400) lastShown.Clear();
            return true;
        }
        static int Slot(Fighter f) // 0 for the first sign on this target this frame, then 1, 2, 3...
        {
            // The per-target count resets on the first call of each new frame, so slots only count
            // signs within one frame.
            if (Time.frameCount != frame) { frame = Time.frameCount; perFrame.Clear(); }
            perFrame.TryGetValue(f, out int k);
            perFrame[f] = k + 1;
            return k;
        }
        /// <summary>
        /// Without a CharacterController, a fixed head height of 2.4 is used.
        /// </summary>
        static float HeadY(Fighter f) => f.cc != null ? f.cc.height + 0.55f : 2.4f;

        /// <summary>Draws a small glyph of motes from a '#' pattern, facing the camera.</summary>
        public static void Glyph(Vector3 center, string[] pat, Color c, float px = 0.1f, float life = 1.3f)
        {
            var cam = Camera.main;
            Vector3 rt = cam != null ? Vector3.ProjectOnPlane(cam.transform.right, Vector3.up).normalized : Vector3.right;
            // If the camera looks straight down, its flattened right vector is near zero, so world
            // right is used instead.
            if (rt.sqrMagnitude < 0.01f) rt = Vector3.right;
            int H = pat.Length, W = pat[0].Length;
            Color hi = Color.Lerp(c, Color.white, 0.35f);
            for (int row = 0; row < H; row++)
                for (int col = 0; col < W; col++)
                    if (pat[row][col] == '#')
                        Fx.Mote(center + rt * ((col - (W - 1) / 2f) * px) + Vector3.up * (((H - 1) / 2f - row) * px),
                            Vector3.up * 0.45f, hi, c, px * 1.05f, life);
        }

        public static void HealMark(Fighter f, Color c)
        {
            if (f == null || !Throttle(f, 200, 1.2f)) return;
            int k = Slot(f);
            Glyph(f.transform.position + Vector3.up * HeadY(f) + SideOffset(k), HealPat, c);
        }

        public static void BuffMark(Fighter f, Fighter.BuffStat stat, float value)
        {
            // Debuffs add 50 to the key, so a buff and a debuff on the same stat are throttled
            // separately.
            if (f == null || !Throttle(f, (int)stat + (value < 0f ? 50 : 0), 1.5f)) return;
            int k = Slot(f);
            string[] pat = value < 0f ? DebuffPat : (Pats.TryGetValue(stat, out var p) ? p : HealPat);
            Glyph(f.transform.position + Vector3.up * HeadY(f) + SideOffset(k), pat, Fighter.StatColor(stat, value < 0f));
        }

        /// <summary>k=0 stays centered over the head; k=1 out right of the camera, 2 out left, 3 further right... stepping up a little too.</summary>
        static Vector3 SideOffset(int slot)
        {
            if (slot == 0) return Vector3.zero;
            var cam = Camera.main;
            Vector3 rt = cam != null ? Vector3.ProjectOnPlane(cam.transform.right, Vector3.up).normalized : Vector3.right;
            // The level counts how many steps out a sign goes, and the side alternates: slot 1
            // gives level 1 on the right, 2 gives level 1 on the left, 3 gives level 2 on the
            // right, and so on. Each level moves 0.85 sideways and 0.12 up.
            int lvl = (slot + 1) / 2; float side = slot % 2 == 1 ? 1f : -1f;
            return rt * (side * lvl * 0.85f) + Vector3.up * (lvl * 0.12f);
        }

        /// <summary>Area glow on cast, throttled per position and radius.</summary>
        public static void AreaGlow(Vector3 center, float radius, Color c)
        {
            // Position is rounded to half-unit cells and radius to tenths. Casts within that
            // precision share one key and are throttled to one per second. These keys share the
            // lastShown table with the fighter marks.
            long key = ((long)Mathf.RoundToInt(center.x * 2f) << 32) ^ (uint)Mathf.RoundToInt(center.z * 2f)
                     ^ ((long)Mathf.RoundToInt(radius * 10f) << 20);
            if (lastShown.TryGetValue(key, out float last) && Time.time - last < 1f) return;
            lastShown[key] = Time.time;
            Ripples(center, radius, c);
        }

        /// <summary>Growing, fading rings from the ground.</summary>
        public static void Ripples(Vector3 center, float radius, Color c, int waves = 3, float life = 1.2f)
        {
            // Areas smaller than 0.5 in radius get no ripples.
            if (radius < 0.5f) return;
            Color rc = Color.Lerp(c, Color.white, 0.25f);
            int seg = Mathf.Clamp(Mathf.RoundToInt(radius * 6f), 20, 80);
            Fx.Ring(center, radius, c, seg, 0f, 0.04f, 0.06f, life * 0.9f);
            for (int i = 0; i < waves; i++)
            {
                // Later waves live longer and stop at a smaller radius. With life 1.2 and radius
                // 4, wave 0 lives 0.66 and reaches 3.8, and wave 1 lives 1.02 and reaches 3.32.
                float lifew = life * (0.55f + i * 0.3f);
                float outer = radius * (0.95f - i * 0.12f);
                // The speed is set so that motion damped at a rate of 2.5 covers about 2.5 outer
                // radii within the wave's lifetime. The stopping distance depends on how Fx.Ring
                // applies that speed.
                float speed = outer * 2.5f / (1f - Mathf.Exp(-2.5f * lifew));
                int s2 = Mathf.Clamp(Mathf.RoundToInt(outer * 6f), 16, 72);
                Fx.Ring(center, 0.3f, rc, s2, speed, 0.05f, 0.07f, lifew);
            }
        }

        /// <summary>Runs a callback with world-sync recording on, when world sync is enabled.</summary>
        public static void Recorded(System.Action a)
        {
            bool rec = NetSync.WorldOn; if (rec) NetSync.worldRec++;
            // The finally block puts the counter back even if the callback throws, so recording
            // never stays switched on.
            try { a(); } finally { if (rec) NetSync.worldRec--; }
        }

        /// <summary>Marca do pacote de buff sobre quem o recebeu.</summary>
        public static void Buff(Fighter f, ClassFx fx)
        {
            if (fx != null) BuffMark(f, fx.stat, fx.v);
        }
    }
}
