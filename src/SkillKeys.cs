using System;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// RPG-style skill key bindings: 6 slots (Q, E, 1, 2, 3, 4), any combat key per slot, remappable in options
    /// with click-to-capture; the swap keeps every slot on a distinct key. Saved to PlayerPrefs.
    /// </summary>
    public static class SkillKeys
    {
        public const int Slots = 6;
        public static readonly AVKey[] Choices = { AVKey.Q, AVKey.E, AVKey.Alpha1, AVKey.Alpha2, AVKey.Alpha3, AVKey.Alpha4, AVKey.Alpha5, AVKey.Alpha6, AVKey.Alpha7, AVKey.Alpha8, AVKey.Alpha9 };
        static readonly AVKey[] Default = { AVKey.Q, AVKey.E, AVKey.Alpha1, AVKey.Alpha2, AVKey.Alpha3, AVKey.Alpha4 };
        public static readonly string[] SlotNames = { "Habilidade 1 (Q)", "Habilidade 2 (E)", "Atalho 1", "Atalho 2", "Atalho 3", "Atalho 4" };
        static AVKey[] bind;
        public static int Capturing = -1;

        /// <summary>
        /// Loads the saved bindings once; later calls return immediately. The defaults are put in
        /// place first, so any early return keeps them.
        /// </summary>
        static void Load()
        {
            if (bind != null) return;
            bind = (AVKey[])Default.Clone();
            string s = PlayerPrefs.GetString("skillKeys", "");
            if (string.IsNullOrEmpty(s)) return;
            var sp = s.Split(',');
            // A saved string with the wrong number of entries is ignored as a whole, not partly
            // applied.
            if (sp.Length != Slots) return;
            var tmp = new AVKey[Slots];
            for (int i = 0; i < Slots; i++)
            {
                // Any entry that is not a number or not one of Choices drops the whole saved set,
                // because tmp is only assigned to bind after the loop.
                if (!int.TryParse(sp[i], out int v) || Array.IndexOf(Choices, (AVKey)v) < 0) return;
                tmp[i] = (AVKey)v;
                // Comparing against every earlier slot keeps all six keys distinct; with six slots
                // that is at most fifteen comparisons.
                for (int j = 0; j < i; j++) if (tmp[j] == tmp[i]) return; // corrupt/duplicate -> keep defaults
            }
            bind = tmp;
        }

        static void SaveBind()
        {
            var sb = new System.Text.StringBuilder();
            // Stored as the keys' integer values joined by commas, for example "1,2,3,4,5,6"; Load
            // reads the same format back.
            for (int i = 0; i < Slots; i++) { if (i > 0) sb.Append(','); sb.Append((int)bind[i]); }
            PlayerPrefs.SetString("skillKeys", sb.ToString());
            PlayerPrefs.Save();
        }

        /// <summary>
        /// An out-of-range slot is clamped rather than rejected, so Get(-1) reads slot 0 and Get(9)
        /// reads slot 5.
        /// </summary>
        public static AVKey Get(int slot) { Load(); return bind[Mathf.Clamp(slot, 0, Slots - 1)]; }

        /// <summary>Binds a slot to a key; if another slot had that key they swap.</summary>
        public static void Set(int slot, AVKey k)
        {
            Load();
            // Unlike Get, Set ignores an out-of-range slot or a key outside Choices and saves
            // nothing.
            if (slot < 0 || slot >= Slots || Array.IndexOf(Choices, k) < 0) return;
            int other = Array.IndexOf(bind, k);
            // If another slot already holds k, that slot takes this slot's old key. For example,
            // binding slot 0 to E while slot 1 holds E gives slot 1 the key Q, so no key is ever
            // bound twice.
            if (other >= 0 && other != slot) bind[other] = bind[slot];
            bind[slot] = k;
            SaveBind();
        }

        /// <summary>Back to Q,E,1,2,3,4.</summary>
        public static void ResetDefault()
        {
            // No Load is needed here, because this replaces whatever was loaded and saves it at
            // once.
            bind = (AVKey[])Default.Clone();
            SaveBind();
        }

        public static bool IsDefault { get { Load(); for (int i = 0; i < Slots; i++) if (bind[i] != Default[i]) return false; return true; } }
        public static bool Down(int slot) => InputUtil.KeyDown(Get(slot));
        public static bool Held(int slot) => InputUtil.KeyHeld(Get(slot));
        public static string Label(AVKey k) => k switch
        {
            AVKey.Q => "Q",
            AVKey.E => "E",
            AVKey.Alpha1 => "1",
            AVKey.Alpha2 => "2",
            AVKey.Alpha3 => "3",
            AVKey.Alpha4 => "4",
            AVKey.Alpha5 => "5",
            AVKey.Alpha6 => "6",
            AVKey.Alpha7 => "7",
            AVKey.Alpha8 => "8",
            AVKey.Alpha9 => "9",
            _ => k.ToString()
        };
        public static string LabelOf(int slot) => Label(Get(slot));

        /// <summary>
        /// Reading side of rebind capture: while a slot is being captured, the next pressed bindable key gets bound to it (Esc cancels).
        /// Returns true if input was captured this frame. Keys outside <see cref="Choices"/> are ignored.
        /// </summary>
        public static bool PollCapture()
        {
            if (Capturing < 0) return false;
            // Escape ends the capture and still reports the frame as used, so the caller can drop
            // the press instead of passing it on.
            if (InputUtil.KeyDown(AVKey.Escape)) { Capturing = -1; return true; }
            // Keys are checked in Choices order, so if two keys go down in the same frame, the
            // earlier one in Choices wins.
            foreach (AVKey k in Choices)
            {
                if (!InputUtil.KeyDown(k)) continue;
                Set(Capturing, k);
                Capturing = -1;
                return true;
            }
            return false;
        }
    }
}
