/*
 * Character talent trees: each character id maps to branches of nodes, and each character's ranks
 * are stored as one flat comma-separated list in PlayerPrefs. The flat index walks branches, then
 * nodes, in tree order everywhere in this file. TalRanks loads and caches the ranks, DrawTalents
 * spends points and saves them, and ApplyTalents multiplies rank by value per stat into talSum and
 * applies those sums to the hero. Points equal the character level up to TalentLevelCap; levels
 * beyond the cap only feed mastery damage.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    // Árvores de talento por personagem: pontos vêm do nível do personagem (até TalentLevelCap),
    // e os níveis acima dão maestria (+1% de dano por nível).
    public partial class SurvivorsMode : MonoBehaviour
    {
        /// <summary>
        /// Per-character trees keyed by character id, filled by AddBagTrees on the first lookup
        /// that finds the dictionary empty; ids missing here fall back to the default tree.
        /// </summary>
        static readonly Dictionary<string, TBranch[]> trees = new Dictionary<string, TBranch[]>();
        static TBranch[] defaultTree;

        /// <summary>
        /// The branch color is parsed from hex once, when the branch is built.
        /// </summary>
        static TBranch B(string name, string hex, params TNode[] n) => new TBranch { name = name, col = VoxelFactory.Hex(hex), n = n };
        static TNode N(string name, TStat s, float v) => new TNode { name = name, s = s, v = v };
        /// <summary>
        /// A capstone has two stats and a single rank (max 1), and its flag makes ApplyTalents also
        /// add s2/v2 and the screen draw it with a thicker frame.
        /// </summary>
        static TNode Cap(string name, TStat s, float v, TStat s2, float v2) => new TNode { name = name, s = s, v = v, s2 = s2, v2 = v2, cap = true, max = 1 };

        // Árvore de quem não tem uma própria: ataque, poder e resistência.
        static TBranch[] DefaultTree()
        {
            // The default tree is built once and reused, so every character without its own tree
            // shares this same array.
            if (defaultTree != null) return defaultTree;
            defaultTree = new[] {
                B("Lâmina", "ffb85a",
                    N("Golpe Firme", TStat.Basic, 0.08f),
                    N("Fio Afiado", TStat.Dmg, 0.04f),
                    N("Golpe Certeiro", TStat.CritDmg, 0.12f),
                    N("Ritmo de Batalha", TStat.AtkSpd, 0.05f),
                    N("Olho Treinado", TStat.Crit, 0.03f),
                    Cap("Mestre de Armas", TStat.Basic, 0.15f, TStat.Dmg, 0.08f)),
                B("Poder", "9a8aff",
                    N("Foco", TStat.Skill, 0.06f),
                    N("Fluxo", TStat.Cdr, 0.05f),
                    N("Alcance Amplo", TStat.Area, 0.06f),
                    N("Explosão", TStat.Ult, 0.1f),
                    N("Carga Rápida", TStat.UltCharge, 0.1f),
                    Cap("Arquimago", TStat.Ult, 0.2f, TStat.UltCharge, 0.12f)),
                B("Resistência", "8ae0a0",
                    N("Fôlego", TStat.Hp, 0.06f),
                    N("Couraça", TStat.Armor, 0.03f),
                    N("Recuperação", TStat.Regen, 0.002f),
                    N("Passo Leve", TStat.Move, 0.03f),
                    N("Mãos Rápidas", TStat.Pickup, 0.1f),
                    Cap("Inabalável", TStat.Hp, 0.12f, TStat.Armor, 0.06f)),
            };
            return defaultTree;
        }

        static TBranch[] TreeFor(string id)
        {
            if (trees.Count == 0) AddBagTrees();
            // A null id skips the dictionary lookup and gets the default tree.
            return id != null && trees.TryGetValue(id, out TBranch[] t) ? t : DefaultTree();
        }

        // Degrau necessário (pontos gastos no ramo) para cada nó: 0,0 · 3,3 · 6 · capstone 9.
        static int NodeGate(TBranch b, int k) => TierGate[b.n[k].cap || k == b.n.Length - 1 ? 3 : Mathf.Min(k / 2, 2)];

        int[] TalRanks(int ci)
        {
            // The index is clamped, so an out-of-range character index reads the first or last
            // character.
            string id = Chars[Mathf.Clamp(ci, 0, Chars.Length - 1)].id;
            TBranch[] tree = TreeFor(id);
            int total = 0;
            foreach (TBranch b in tree) total += b.n.Length;
            // Cached ranks are reused only while their length still matches the tree's node count;
            // a tree with a different node count forces a reload from PlayerPrefs.
            if (talRanks.TryGetValue(id, out int[] r) && r.Length == total) return r;
            r = new int[total];
            // An absent key yields one empty entry, which fails to parse, so every rank starts at
            // 0.
            string[] saved = PlayerPrefs.GetString(PrefTal + id, "").Split(',');
            int k = 0;
            foreach (TBranch b in tree)
                foreach (TNode n in b.n)
                {
                    // Entries are matched by position. Missing or unparsable ones stay 0, and
                    // stored values are clamped to 0..n.max, so a saved 3 on a capstone loads as
                    // 1.
                    if (k < saved.Length && int.TryParse(saved[k], out int v)) r[k] = Mathf.Clamp(v, 0, n.max);
                    k++;
                }
            // This same array is handed to DrawTalents, which edits it in place before saving.
            talRanks[id] = r;
            return r;
        }

        void SaveTal(int ci, int[] r)
        {
            string id = Chars[Mathf.Clamp(ci, 0, Chars.Length - 1)].id;
            PlayerPrefs.SetString(PrefTal + id, string.Join(",", r));
            PlayerPrefs.Save();
        }

        int TalPoints(int ci) => Mathf.Min(CharLevelCached(ci), TalentLevelCap);

        int TalFree(int ci)
        {
            int spent = 0;
            foreach (int v in TalRanks(ci)) spent += v;
            // Floored at 0, so ranks above the current point budget never produce a negative
            // count.
            return Mathf.Max(0, TalPoints(ci) - spent);
        }

        // Soma os talentos do personagem da run e aplica no herói (depois dos atributos base).
        void ApplyTalents()
        {
            // Sums and ult charge are reset before the null check, so with no player the run has
            // no talent bonuses.
            for (int i = 0; i < talSum.Length; i++) talSum[i] = 0f;
            talUltCharge = 1f;
            if (player == null) return;
            TBranch[] tree = TreeFor(Char.id);
            int[] r = TalRanks(charIndex);
            int k = 0;
            foreach (TBranch b in tree)
                foreach (TNode n in b.n)
                {
                    // Treats nodes past the end of a shorter ranks array as rank 0.
                    int rk = k < r.Length ? r[k] : 0;
                    k++;
                    if (rk <= 0) continue;
                    talSum[(int)n.s] += n.v * rk;
                    // Example: Mestre de Armas at rank 1 adds 0.15 to Basic and 0.08 to Dmg.
                    if (n.cap) talSum[(int)n.s2] += n.v2 * rk;
                }
            // Mastery is 1% per character level above the cap. With 5 levels above the cap and Fio
            // Afiado at rank 3 (0.12), damageMult is multiplied by 1.17.
            float mastery = 0.01f * Mathf.Max(0, CharLevelCached(charIndex) - TalentLevelCap);
            // These lines multiply and add onto the hero's current values, so this must run after
            // the base attributes are set, and each extra call stacks the bonuses again.
            player.damageMult *= 1f + T(TStat.Dmg) + mastery;
            player.basicPower *= 1f + T(TStat.Basic);
            player.skillPower *= 1f + T(TStat.Skill);
            player.ultPower *= 1f + T(TStat.Ult);
            // Cooldowns never drop below 30% of their value; armor and dodge below use floors of
            // 25% and 20% the same way.
            player.cooldownMult *= Mathf.Max(0.3f, 1f - T(TStat.Cdr));
            player.atkSpeed += T(TStat.AtkSpd);
            player.critChance += T(TStat.Crit);
            player.critMult += T(TStat.CritDmg);
            player.moveMult *= 1f + T(TStat.Move);
            if (T(TStat.Hp) > 0f)
            {
                // Keeps the same fraction of health: 50/100 with +12% becomes 56/112. A zero max
                // counts as full health, and the result is at least 1.
                float ratio = player.maxHp > 0f ? player.hp / player.maxHp : 1f;
                player.maxHp *= 1f + T(TStat.Hp);
                player.hp = Mathf.Clamp(player.maxHp * ratio, 1f, player.maxHp);
            }
            player.damageTakenMult *= Mathf.Max(0.25f, 1f - T(TStat.Armor));
            regen += T(TStat.Regen);
            player.lifesteal += T(TStat.Steal);
            areaMult *= 1f + T(TStat.Area);
            player.skillArea *= 1f + T(TStat.Area);
            pickupR *= 1f + T(TStat.Pickup);
            // Assigned rather than multiplied, so the reset at the top is its only base.
            talUltCharge = 1f + T(TStat.UltCharge);
            player.dodgeCdMult *= Mathf.Max(0.2f, 1f - T(TStat.Dodge));
        }

        float T(TStat s) => talSum[(int)s];

        static string TalText(TStat s, float v)
        {
            // Values are fractions shown as percents. 0.08 gives "8"; 0.002 gives 0.2, which is
            // not within 0.05 of a whole number, so it prints as "0,2" with a decimal comma.
            float p = v * 100f;
            string num = Mathf.Abs(p - Mathf.Round(p)) < 0.05f ? Mathf.RoundToInt(p).ToString()
                : p.ToString("0.0", System.Globalization.CultureInfo.InvariantCulture).Replace('.', ',');
            // The stat index is clamped into the template table.
            return string.Format(StatTpl[Mathf.Clamp((int)s, 0, StatTpl.Length - 1)], num);
        }

        // Aba TALENTOS do painel do personagem.
        void DrawTalents(Rect r, int ci, Color col)
        {
            float x = r.x + 18f, w = r.width - 36f, y = r.y + 16f;
            DrawCharTabs(x, y, w, col, ci);
            y += 42f;
            TBranch[] tree = TreeFor(Chars[Mathf.Clamp(ci, 0, Chars.Length - 1)].id);
            int[] ranks = TalRanks(ci);
            int free = TalFree(ci), lv = CharLevelCached(ci);
            Gui.Text(new Rect(x, y, w * 0.6f, 28f), "Pontos livres: " + free + "  /  " + TalPoints(ci), 19, free > 0 ? Gui.Accent : Color.white, TextAnchor.MiddleLeft, 2);
            string mtxt = lv > TalentLevelCap ? "Maestria +" + (lv - TalentLevelCap) + "% de dano" : "1 ponto por nível até o " + TalentLevelCap;
            Gui.Text(new Rect(x + w * 0.4f, y, w * 0.6f, 28f), mtxt, 14, Gui.GlassSub, TextAnchor.MiddleRight, 1);
            y += 36f;
            // Branches share the width equally with 16 px gaps: three branches in 636 px give 196
            // px columns.
            float colW = (w - 16f * (tree.Length - 1)) / Mathf.Max(1, tree.Length);
            // Row height fits six rows with 6 px spacing above a 70 px footer, capped at 46 px.
            float nodeH = Mathf.Min(46f, (r.yMax - y - 70f) / 6f - 6f);
            Vector2 mp = Event.current.mousePosition;
            string hoverTip = null;
            // Offset of the current branch's first node in the flat ranks array.
            int k0 = 0;
            for (int bi = 0; bi < tree.Length; bi++)
            {
                TBranch b = tree[bi];
                float bx = x + bi * (colW + 16f);
                int spent = 0;
                for (int k = 0; k < b.n.Length; k++) spent += ranks[k0 + k];
                Gui.RoundRect(new Rect(bx, y, colW, 30f), new Color(b.col.r, b.col.g, b.col.b, 0.25f), 10f);
                Gui.TextFit(new Rect(bx + 8f, y, colW - 50f, 30f), b.name, 17, b.col, TextAnchor.MiddleLeft, 2);
                Gui.Text(new Rect(bx, y, colW - 8f, 30f), spent.ToString(), 15, Color.white, TextAnchor.MiddleRight, 1);
                for (int k = 0; k < b.n.Length; k++)
                {
                    TNode n = b.n[k];
                    int rk = ranks[k0 + k];
                    int gate = NodeGate(b, k);
                    // A node unlocks once the points spent in its own branch reach its NodeGate.
                    bool open = spent >= gate;
                    bool can = open && rk < n.max && free > 0;
                    Rect nr = new Rect(bx, y + 38f + k * (nodeH + 6f), colW, nodeH);
                    bool hov = nr.Contains(mp);
                    // Ranked nodes take the branch color, unlocked ones a pale blue, and locked
                    // ones grey.
                    Color nc = rk > 0 ? b.col : open ? new Color(0.75f, 0.8f, 0.9f) : new Color(0.4f, 0.4f, 0.45f);
                    Gui.RoundRect(nr, new Color(nc.r * 0.18f, nc.g * 0.18f, nc.b * 0.18f, hov && can ? 1f : 0.85f), 10f);
                    Gui.RoundFrame(nr, new Color(nc.r, nc.g, nc.b, n.cap ? 0.95f : 0.55f), n.cap ? 2f : 1.2f, 10f);
                    string glyph = StatIcon.TryGetValue(n.s, out string gl) ? gl : "star";
                    Icon(new Rect(nr.x + 8f, nr.center.y - 11f, 22f, 22f), glyph, nc);
                    Gui.TextFit(new Rect(nr.x + 36f, nr.y + 2f, colW - 44f, nodeH * 0.55f), open ? n.name : "bloqueado  •  " + gate + " pontos no ramo", 14, open ? Color.white : Gui.GlassHint, TextAnchor.MiddleLeft, 1);
                    Pips(new Rect(nr.x + 36f, nr.y + nodeH * 0.58f, Mathf.Min(60f, colW - 44f), nodeH * 0.36f), rk, n.max, b.col, 6f);
                    if (hov)
                        hoverTip = TalText(n.s, n.v) + (n.cap ? "\n" + TalText(n.s2, n.v2) : "  (por ponto)");
                    if (can && GUI.Button(nr, GUIContent.none, GUIStyle.none))
                    {
                        // Edits the cached array directly, so TalRanks and ApplyTalents see the
                        // new rank without reloading.
                        ranks[k0 + k] = rk + 1;
                        SaveTal(ci, ranks);
                        Sfx.Play(n.cap ? Snd.TreeConfirm : Snd.TreeNode, 0.6f, 1f + 0.05f * rk);
                        // Drawing stops for this frame because free and spent were computed before
                        // the purchase and would now be stale.
                        return;
                    }
                }
                k0 += b.n.Length;
            }
            if (hoverTip != null)
                Gui.Para(new Rect(x, r.yMax - 64f, w - 170f, 50f), hoverTip, 14, new Color(1f, 0.92f, 0.7f));
            // Points already spent; the reset button appears only when something has been spent.
            int spentAll = TalPoints(ci) - free;
            if (spentAll > 0 && Gui.Button(new Rect(r.xMax - 170f, r.yMax - 54f, 150f, 38f), "REFAZER", Gui.PanelLight, 15))
            {
                // Zeroing the ranks refunds every point, since free is recomputed from the rank
                // sum.
                for (int i = 0; i < ranks.Length; i++) ranks[i] = 0;
                SaveTal(ci, ranks);
                Sfx.Play(Snd.Reroll, 0.6f, 1f);
            }
        }
    }
}
