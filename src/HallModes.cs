/*
 * Describes a hall game mode and its options, each choice stored as an index into that option's
 * values. HallModeInfo turns an index array into a "key=value;…" settings string, a token with one
 * base-36 digit per option, and a label summary joined by bullets, and parses tokens back into
 * indices. QuickFits compares a wanted choice set against a room's. Missing entries fall back to
 * each option's default, and indices are clamped through HallOption.Clamp.
 */
using System;
using System.Text;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;

namespace SelvaNex
{
    public class HallOption
    {
        public string key;
        public string label;
        public string[] values;
        public string[] labels;
        public int def;
        public bool quickMatch;

        /// <summary>
        /// In QuickFits, a wanted index equal to this matches any room value; -1 turns that off.
        /// </summary>
        public int quickAny = -1;
        public bool summary = true;

        /// <summary>
        /// Returns 0 when there are no values. With 3 values, 7 becomes 2 and -1 becomes 0.
        /// </summary>
        public int Clamp(int i) =>
            values == null || values.Length == 0 ? 0 : Mathf.Clamp(i, 0, values.Length - 1);
    }

    public class HallModeInfo
    {
        public HallModeId id;
        public char code;
        public string name;
        public string tab;
        public string tagline;
        public Color color, color2, glow;

        public int minPlayers = 2;
        public int maxPlayers = 8;
        public int defMax = 4;
        public int quickMax = 4;
        public int sessionMax = 8;
        public int maxFromOption = -1;
        public bool autoBots;
        public HallOption[] options = new HallOption[0];

        public string upperName, nameAndTab;

        public int[] Defaults()
        {
            var a = new int[options.Length];
            for (int i = 0; i < a.Length; i++) a[i] = options[i].def;
            return a;
        }

        /// <summary>
        /// The chosen value is parsed as an integer and doubled, then kept within 2..sessionMax.
        /// For example, "3" gives 6, and a non-numeric value parses as 0 and gives 2. Returns -1
        /// when no option sets the maximum or opt is too short.
        /// </summary>
        public int MaxFor(int[] opt)
        {
            if (maxFromOption < 0 || opt == null || maxFromOption >= opt.Length) return -1;
            int.TryParse(options[maxFromOption].values[options[maxFromOption].Clamp(opt[maxFromOption])], out int n);
            return Mathf.Clamp(n * 2, 2, sessionMax);
        }

        public string Settings(int[] opt)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < options.Length; i++)
            {
                if (sb.Length > 0) sb.Append(';');
                var o = options[i];
                sb.Append(o.key).Append('=').Append(o.values[o.Clamp(opt != null && i < opt.Length ? opt[i] : o.def)]);
            }
            return sb.ToString();
        }

        /// <summary>
        /// One character per index 0..35. Token clamps to 35, so indices above that cannot be
        /// encoded.
        /// </summary>
        const string Digits = "0123456789abcdefghijklmnopqrstuvwxyz";

        public string Token(int[] opt)
        {
            var sb = new StringBuilder(options.Length);
            for (int i = 0; i < options.Length; i++)
                sb.Append(Digits[Mathf.Clamp(options[i].Clamp(opt != null && i < opt.Length
                    ? opt[i] : options[i].def), 0, 35)]);
            // "-" stands for a mode with no options; Parse finds no digit in it and returns the
            // defaults.
            return sb.Length == 0 ? "-" : sb.ToString();
        }

        public int[] Parse(string token)
        {
            var opt = Defaults();
            if (string.IsNullOrEmpty(token)) return opt;
            // A shorter token leaves the remaining options at their defaults. Uppercase digits are
            // accepted through lowercasing, and unknown characters keep the default.
            for (int i = 0; i < opt.Length && i < token.Length; i++)
            {
                int d = Digits.IndexOf(char.ToLowerInvariant(token[i]));
                if (d >= 0) opt[i] = options[i].Clamp(d);
            }
            return opt;
        }

        public string Summary(int[] opt)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < options.Length; i++)
            {
                var o = options[i];
                if (!o.summary) continue;
                if (sb.Length > 0) sb.Append("  •  ");
                sb.Append(o.labels[o.Clamp(opt != null && i < opt.Length ? opt[i] : o.def)]);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Only options marked quickMatch are compared, and missing entries on either side use the
        /// option default.
        /// </summary>
        public bool QuickFits(int[] want, int[] room)
        {
            for (int i = 0; i < options.Length; i++)
            {
                var o = options[i];
                if (!o.quickMatch) continue;
                int a = o.Clamp(want != null && i < want.Length ? want[i] : o.def);
                if (o.quickAny >= 0 && a == o.quickAny) continue;
                int b = o.Clamp(room != null && i < room.Length ? room[i] : o.def);
                if (a != b) return false;
            }
            return true;
        }
    }
}
