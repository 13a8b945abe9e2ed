/*
 * Translates Portuguese UI strings into the selected language using a TAB-separated resource. The
 * resource is loaded lazily and rebuilt when the language changes. T consults a result cache;
 * Translate then tries an exact match, splits multi-line text and separator lists into pieces sent
 * back through T, and strips a punctuation frame. As a last step it masks numbers and falls back
 * to fragment replacement. Lang is persisted in PlayerPrefs, and setting it clears the cache.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>Tradução da interface: o jogo nasceu em português; dicionários por frase
    /// em <c>Resources/Lang/*</c> (colunas separadas por TAB). O dicionário é indexado pelo
    /// texto EXATO; sem acerto, tenta linha a linha, peça a peça, sem a moldura de pontuação,
    /// com os números mascarados e, por fim, por fragmentos. Frase ausente fica em português.</summary>
    public static class Loc
    {
        public const int PT = 0, EN = 1, ES = 2, DE = 3, Count = 4;

        /// <summary>Enquanto ligado, <see cref="T"/> devolve o texto sem traduzir.</summary>
        public static bool Suspend;

        private static readonly string[] Files = { "", "Lang/en", "Lang/es", "Lang/de" };
        private static int loadedLang = -1;
        private static int lang = -1;
        private static readonly Dictionary<string, string> cache = new Dictionary<string, string>();
        private static readonly StringBuilder sb = new StringBuilder();
        private static readonly List<string> nums = new List<string>();
        /// <summary>
        /// Separators are ordered widest first, so a wide bullet separator is split as one unit
        /// rather than at the narrower bullet it contains.
        /// </summary>
        private static readonly string[] Seps = { "     •     ", "   •   ", "  •  ", "  -  ", "  |  ", " • " };
        /// <summary>
        /// Marks each masked run of digits; dictionary keys for number templates must contain it at
        /// the same spots.
        /// </summary>
        private const char NumMark = '\u0001';

        public static int Lang
        {
            get
            {
                if (lang < 0)
                    lang = Mathf.Clamp(PlayerPrefs.GetInt("lang", 0), 0, 3);
                return lang;
            }
            // The cache must be cleared because it holds results for the old language. dict itself
            // reloads on the next Load, since loadedLang no longer matches.
            set { lang = Mathf.Clamp(value, 0, 3); PlayerPrefs.SetInt("lang", lang); PlayerPrefs.Save(); cache.Clear(); }
        }
        public static bool English => Lang == 1;
        public static string LangName(int l) => l == 3 ? "Deutsch" : l == 2 ? "Español" : l == 1 ? "English" : "Português";

        private static Dictionary<string, string> dict;
        // fragmentos do dicionário (ordenados do maior para o menor) e suas versões em maiúsculas
        private static List<KeyValuePair<string, string>> frags, upFrags;

        /// <summary>Tradução de uma string do jogo (cacheada). Cai em pt-BR.</summary>
        public static string T(string s)
        {
            // Portuguese, suspended or empty input returns unchanged without touching the
            // dictionary.
            if (string.IsNullOrEmpty(s) || Suspend || Lang == 0) return s;
            if (cache.TryGetValue(s, out string v)) return v;
            Load();
            v = Translate(s);
            // The cache is dropped wholesale above 30000 entries to bound its size. Pieces
            // translated recursively are cached as well.
            if (cache.Count > 30000) cache.Clear();
            cache[s] = v;
            return v;
        }

        /// <summary>Só a entrada exata do dicionário, sem heurística.</summary>
        public static bool TryExact(string s, out string r)
        {
            r = s;
            if (string.IsNullOrEmpty(s) || Lang == 0) return false;
            Load();
            if (dict != null && dict.TryGetValue(s, out string hit)) { r = hit; return true; }
            return false;
        }

        private static void Load()
        {
            if (dict != null && loadedLang == Lang) return;
            loadedLang = Lang;
            dict = new Dictionary<string, string>();
            frags = new List<KeyValuePair<string, string>>();
            upFrags = new List<KeyValuePair<string, string>>();
            // A missing file for the chosen language falls back to English. If that is missing
            // too, dict stays empty and every lookup misses.
            var asset = Resources.Load<TextAsset>(Files[Mathf.Clamp(Lang, 1, 3)]);
            if (asset == null) asset = Resources.Load<TextAsset>("Lang/en");
            if (asset == null) return;
            foreach (string raw in asset.text.Split('\n'))
            {
                string line = raw.TrimEnd('\r');
                int tab = line.IndexOf('\t');
                // Lines with no TAB, or starting with one, are skipped. Only the first TAB splits
                // the line, so the translation may itself contain TABs.
                if (tab <= 0) continue;
                string src = Unescape(line.Substring(0, tab));
                string dst = Unescape(line.Substring(tab + 1));
                if (src.Length != 0 && src != dst) dict[src] = dst;
            }
            foreach (var kv in dict)
            {
                string key = kv.Key.Trim();
                // Only keys with at least 3 trimmed characters and a letter become fragments, so
                // short tokens and pure numbers are never replaced inside longer text.
                if (key.Length < 3 || !HasLetter(key)) continue;
                frags.Add(kv);
                string up = kv.Key.ToUpperInvariant();
                if (up != kv.Key) upFrags.Add(new KeyValuePair<string, string>(up, kv.Value.ToUpperInvariant()));
            }
            // Fragments are sorted longest first, so Replace lets longer phrases claim text before
            // shorter keys found inside them.
            frags.Sort((a, b) => b.Key.Length.CompareTo(a.Key.Length));
            upFrags.Sort((a, b) => b.Key.Length.CompareTo(a.Key.Length));
        }

        private static string Unescape(string s)
        {
            if (s.IndexOf('\\') < 0) return s;
            var res = new StringBuilder(s.Length);
            for (int i = 0; i < s.Length; i++) { char c = s[i];
                // In escapes, \n and \t become control characters and \r is dropped. Any other
                // escaped character is kept literally, so \\ yields one backslash, and a trailing
                // lone backslash stays.
                if (c == '\\' && i + 1 < s.Length) { char n = s[++i]; if (n == 'n') res.Append('\n'); else if (n == 't') res.Append('\t'); else if (n != 'r') res.Append(n); }
                else res.Append(c); }
            return res.ToString();
        }

        private static string Translate(string s)
        {
            if (dict.TryGetValue(s, out string t)) return t;

            // várias linhas: cada linha por si
            if (s.IndexOf('\n') >= 0)
            {
                string[] lines = s.Split('\n');
                for (int i = 0; i < lines.Length; i++) lines[i] = T(lines[i]);
                return string.Join("\n", lines);
            }

            // listas com separador: cada peça por si
            foreach (string sep in Seps)
            {
                if (s.IndexOf(sep, StringComparison.Ordinal) < 0) continue;
                string[] parts = s.Split(new[] { sep }, StringSplitOptions.None);
                for (int i = 0; i < parts.Length; i++) parts[i] = T(parts[i]);
                return string.Join(sep, parts);
            }

            // sem a moldura (espaços, parênteses, colchetes, aspas, pontuação final)
            int start = 0, end = s.Length;
            while (start < end && (char.IsWhiteSpace(s[start]) || s[start] == '(' || s[start] == '[' || s[start] == '"')) start++;
            while (end > start && (char.IsWhiteSpace(s[end - 1]) || s[end - 1] == ')' || s[end - 1] == ']' ||
                                   s[end - 1] == '.' || s[end - 1] == '!' || s[end - 1] == ':' || s[end - 1] == '"')) end--;
            // For example, "(X)." trims to "X" and, on a hit, is rebuilt as "(" + translation +
            // ").". The lookup only runs when something was actually stripped.
            if ((start > 0 || end < s.Length) && end > start && dict.TryGetValue(s.Substring(start, end - start), out t))
                return s.Substring(0, start) + t + s.Substring(end);

            // números viram marcador, traduz o molde e devolve os números na ordem
            nums.Clear();
            sb.Clear();
            int p = 0;
            while (p < s.Length)
            {
                if (char.IsDigit(s[p]))
                {
                    // A number continues through '.' or ',' only when a digit follows, so "1.500"
                    // stays one number while "3, " ends at the 3.
                    int q = p;
                    while (q < s.Length && (char.IsDigit(s[q]) ||
                           ((s[q] == '.' || s[q] == ',') && q + 1 < s.Length && char.IsDigit(s[q + 1])))) q++;
                    nums.Add(s.Substring(p, q - p));
                    sb.Append(NumMark);
                    p = q;
                }
                else sb.Append(s[p++]);
            }
            // For example, "Custa 25 moedas" becomes a template with one marker in place of 25,
            // and nums holds ["25"].
            string masked = sb.ToString();
            var found = nums.Count > 0 ? new List<string>(nums) : null;
            string tr = dict.TryGetValue(masked, out t) ? t : Replace(masked);
            if (found == null) return tr;
            sb.Clear();
            int n = 0;
            foreach (char ch in tr)
            {
                // Markers are filled with the saved numbers in their original order. Surplus
                // markers become empty and surplus numbers are dropped.
                if (ch == NumMark) sb.Append(n < found.Count ? found[n++] : "");
                else sb.Append(ch);
            }
            return sb.ToString();
        }

        /// <summary>Troca fragmentos conhecidos (maiores primeiro), só em limite de palavra e
        /// sem sobrepor trechos já trocados. Texto todo em maiúsculas usa os fragmentos em maiúsculas.</summary>
        private static string Replace(string s)
        {
            // Text with any lower-case letter uses the original fragments; all-caps or letterless
            // text uses the upper-cased ones.
            var list = HasLower(s) ? frags : upFrags;
            bool[] used = new bool[s.Length];
            var hits = new List<(int pos, int len, string value)>();
            foreach (var kv in list)
            {
                string key = kv.Key;
                if (key.Length > s.Length) continue;
                int from = 0;
                while (true)
                {
                    int at = s.IndexOf(key, from, StringComparison.Ordinal);
                    if (at < 0) break;
                    from = at + 1;
                    int stop = at + key.Length;
                    // Word-boundary checks apply only at key ends that are letters, so a
                    // letter-ended key never matches in the middle of a word.
                    if (char.IsLetter(key[0]) && at > 0 && char.IsLetter(s[at - 1])) continue;
                    if (char.IsLetter(key[key.Length - 1]) && stop < s.Length && char.IsLetter(s[stop])) continue;
                    bool free = true;
                    for (int i = at; i < stop; i++) if (used[i]) { free = false; break; }
                    if (!free) continue;
                    for (int i = at; i < stop; i++) used[i] = true;
                    hits.Add((at, key.Length, kv.Value));
                }
            }
            if (hits.Count == 0) return s;
            // Hits are collected in key-length order, so they are sorted by position before the
            // string is rebuilt around them.
            hits.Sort((x, y) => x.pos.CompareTo(y.pos));
            var res = new StringBuilder(s.Length + 16);
            int last = 0;
            foreach (var h in hits)
            {
                res.Append(s, last, h.pos - last);
                res.Append(h.value);
                last = h.pos + h.len;
            }
            res.Append(s, last, s.Length - last);
            return res.ToString();
        }

        private static bool HasLetter(string s){for(int i=0;i<s.Length;i++) if(char.IsLetter(s[i])) return true; return false;}

        private static bool HasLower(string s) { for (int i = 0; i < s.Length; i++) if (char.IsLower(s[i])) return true; return false; }
    }
}
