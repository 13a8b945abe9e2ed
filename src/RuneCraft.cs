/*
 * Holds the static tables and formulas for crafting runes across 18 trees and 5 tiers. Trees 0 to
 * 6 map to elements and produce element runes through ItemGen, and trees 7 to 17 map to stat kinds
 * 1 to 11 and produce stat runes built here. Shape turns a tree and tier into an ordered point
 * path whose length comes from NoteCount. Breath, NoteRadius and MaxMisses scale with tier
 * alongside it. Make produces the finished item, and the cost helpers give material, dust, shard,
 * gold and experience amounts per tier.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using Random = UnityEngine.Random;

namespace SelvaNex
{
    public static class RuneCraft
    {
        /// <summary>
        /// Stat kinds run from 1 to 11, and index 0 in the stat tables is blank, so those arrays
        /// have StatKinds + 1 entries.
        /// </summary>
        public const int Tiers = 5, MaxLevel = 50, StatKinds = 11, TreeCount = 18;
        public static readonly string[] StatNames = { "", "Vida", "Resistência", "Recarga", "Precisão", "Fúria", "Agilidade", "Força", "Inteligência", "Vampirismo", "Impacto", "Graça" };
        public static readonly string[] StatDesc = { "", "vida máxima", "menos dano recebido", "recarga das habilidades", "chance de crítico", "velocidade de ataque", "velocidade de movimento", "dano", "dano das habilidades (e metade na ultimate)", "roubo de vida", "dano crítico", "poder de cura" };
        private static readonly Color[] StatColors = { Color.white, VoxelFactory.Hex("ff5a6a"), VoxelFactory.Hex("a8b4c8"), VoxelFactory.Hex("63e6ff"), VoxelFactory.Hex("ffd34d"), VoxelFactory.Hex("ff8a3a"), VoxelFactory.Hex("7affd8"), VoxelFactory.Hex("e05050"), VoxelFactory.Hex("9a7aff"), VoxelFactory.Hex("c8143c"), VoxelFactory.Hex("ff5ad0"), VoxelFactory.Hex("9dffb0") };
        /// <summary>
        /// Per-stat multiplier that StatRune applies on top of the rarity base value.
        /// </summary>
        private static readonly float[] StatScale = { 0, 1.3f, 0.8f, 0.7f, 0.5f, 0.7f, 0.6f, 0.7f, 0.8f, 0.35f, 2.0f, 1.6f };
        private static readonly string[] StatAdj = { "Simples", "Lapidada", "Rúnica", "Ancestral", "Celestial", "Abissal" };
        /// <summary>
        /// Base stat value for rarity indices 0 to 4.
        /// </summary>
        private static readonly float[] StatBase = { 0.030f, 0.050f, 0.075f, 0.100f, 0.140f };
        /// <summary>
        /// Both tables are indexed by tier; RuneLv sets a crafted rune's item level, e.g. tier 2
        /// gives level 25.
        /// </summary>
        public static readonly int[] Req = { 1, 6, 14, 24, 36 };
        public static readonly int[] RuneLv = { 5, 15, 25, 35, 45 };
        /// <summary>
        /// Out-of-range kinds are clamped, so 0 or negatives give white and large values give the
        /// last colour.
        /// </summary>
        public static Color StatColor(int k) { return StatColors[Mathf.Clamp(k, 0, StatColors.Length - 1)]; }

        public static readonly string[] ShapeNames = { "Fehu", "Uruz", "Thurisaz", "Ansuz", "Raidho", "Kenaz", "Gebo", "Wunjo", "Hagalaz", "Algiz", "Sowilo", "Tiwaz", "Berkana", "Ehwaz", "Othala", "Dagaz", "Ingwaz", "Mannaz" };
        /// <summary>
        /// Each rune is a list of strokes, and each stroke is a polyline in roughly -1..1 space;
        /// Shape treats a stroke whose last point equals its first as closed.
        /// </summary>
        public static readonly Vector2[][][] Runes = new Vector2[][][]
        {
            /*Fehu*/ new[] { V(-.35f, -.9f, -.35f, .9f), V(-.35f, .3f, .4f, .85f), V(-.35f, -.2f, .4f, .35f) },
            /*Uruz*/ new[] { V(-.4f, -.9f, -.4f, .9f, .4f, .45f, .4f, -.9f) },
            /*Thurisaz*/ new[] { V(-.3f, -.9f, -.3f, .9f), V(-.3f, .45f, .35f, 0, -.3f, -.45f) },
            /*Ansuz*/ new[] { V(-.35f, -.9f, -.35f, .9f, .35f, .4f), V(-.35f, .35f, .35f, -.15f) },
            /*Raidho*/ new[] { V(-.35f, -.9f, -.35f, .9f, .35f, .5f, -.35f, .05f, .35f, -.9f) },
            /*Kenaz*/ new[] { V(.35f, .75f, -.35f, 0f, .35f, -.75f) },
            /*Gebo*/ new[] { V(-.65f, .8f, .65f, -.8f), V(.65f, .8f, -.65f, -.8f) },
            /*Wunjo*/ new[] { V(-.3f, -.9f, -.3f, .9f, .35f, .45f, -.3f, 0) },
            /*Hagalaz*/ new[] { V(-.45f, -.9f, -.45f, .9f), V(-.45f, .3f, .45f, -.3f), V(.45f, .9f, .45f, -.9f) },
            /*Algiz*/ new[] { V(0f, -.9f, 0f, .9f), V(-.6f, .8f, 0f, .2f, .6f, .8f) },
            /*Sowilo*/ new[] { V(.35f, .9f, -.35f, .3f, .35f, -.3f, -.35f, -.9f) },
            /*Tiwaz*/ new[] { V(0f, -.9f, 0f, .9f), V(-.55f, .4f, 0f, .9f, .55f, .4f) },
            /*Berkana*/ new[] { V(-.35f, -.9f, -.35f, .9f, .35f, .45f, -.35f, 0f, .35f, -.45f, -.35f, -.9f) },
            /*Ehwaz*/ new[] { V(-.45f, -.9f, -.45f, .9f, 0f, .35f, .45f, .9f, .45f, -.9f) },
            /*Othala*/ new[] { V(-.55f, -.9f, .45f, .15f, 0f, .65f, -.45f, .15f, .55f, -.9f) },
            /*Dagaz*/ new[] { V(-.6f, -.8f, -.6f, .8f, .6f, -.8f, .6f, .8f, -.6f, -.8f) },
            /*Ingwaz*/ new[] { V(0f, .8f, .5f, 0f, 0f, -.8f, -.5f, 0f, 0f, .8f) },
            /*Mannaz*/ new[] { V(-.45f, -.9f, -.45f, .9f, .45f, .1f), V(.45f, .9f, .45f, -.9f), V(.45f, .9f, -.45f, .1f) }
        };
        /// <summary>
        /// Packs a flat x,y list into points; an odd trailing value is dropped.
        /// </summary>
        private static Vector2[] V(params float[] f) { var a = new Vector2[f.Length / 2]; for (int i = 0; i < a.Length; i++) a[i] = new Vector2(f[i * 2], f[i * 2 + 1]); return a; }
        /// <summary>
        /// Example: tree 2, tier 3 gives (10 + 21 + 6) % 18 = 1, which is Uruz.
        /// </summary>
        public static int ShapeOf(int tree, int tier) { return (tree * 5 + tier * 7 + tree * tier) % ShapeNames.Length; }
        /// <summary>
        /// Returns the rune's points, adding in-between points when the shape has fewer than
        /// NoteCount(tier). If jumps is given, it is filled in step with the points and is true at
        /// each stroke start after the first.
        /// </summary>
        public static List<Vector2> Shape(int tree, int tier, List<bool> jumps = null)
        {
            var sh = Runes[ShapeOf(tree, tier)];
            var segs = new List<(int stroke, int idx, float len)>();
            int pts = 0;
            for (int t = 0; t < sh.Length; t++)
            {
                pts += sh[t].Length;
                for (int i = 1; i < sh[t].Length; i++) segs.Add((t, i, (sh[t][i] - sh[t][i - 1]).magnitude));
            }

            var dens = new int[segs.Count];
            for (int i = 0; i < dens.Length; i++) dens[i] = 1;
            // Extra points go one at a time to the segment with the longest piece (length /
            // pieces), which spreads them by length. Example: Uruz at tier 3 has 4 points and
            // NoteCount 15, so 11 extra subdivisions are shared among its 3 segments.
            int extra = Mathf.Max(0, NoteCount(tier) - pts);
            for (int e = 0; e < extra; e++)
            {
                int bi = 0; float best = -1f;
                // Ties keep the earlier segment, because only a strictly larger value wins.
                for (int i = 0; i < segs.Count; i++) { float d = segs[i].len / dens[i]; if (d > best) { best = d; bi = i; } }
                dens[bi]++;
            }

            var outp = new List<Vector2>();
            jumps?.Clear();
            int si = 0;
            for (int t = 0; t < sh.Length; t++)
            {
                var seg = sh[t];
                // In a closed stroke the final point is written as seg[0] itself rather than
                // interpolated toward the stored end point.
                bool closed = seg.Length > 2 && (seg[0] - seg[seg.Length - 1]).sqrMagnitude < 1e-4f;
                outp.Add(seg[0]); jumps?.Add(t > 0);
                for (int i = 1; i < seg.Length; i++)
                {
                    int d = dens[si];
                    // A segment split into d pieces adds d points; its start was already added by
                    // the previous segment or the stroke start.
                    for (int k = 1; k <= d; k++)
                    {
                        if (closed && i == seg.Length - 1 && k == d) { outp.Add(seg[0]); jumps?.Add(false); continue; }
                        outp.Add(Vector2.Lerp(seg[i - 1], seg[i], k / (float)d));
                        jumps?.Add(false);
                    }
                    si++;
                }
            }

            return outp;
        }

        /// <summary>
        /// By tier, breath falls from 1.15 at tier 0 to 0.67 at tier 4, radius from 22 to 14, and
        /// notes rise from 6 to 18.
        /// </summary>
        public static float Breath(int tier) { return 1.15f - tier * 0.12f; }
        public static float NoteRadius(int tier) { return 22f - tier * 2f; }
        /// <summary>
        /// At least 3, otherwise 35% of the notes rounded, e.g. tier 4: 18 × 0.35 = 6.3, so 6.
        /// </summary>
        public static int MaxMisses(int tier) { return Mathf.Max(3, Mathf.RoundToInt(NoteCount(tier) * 0.35f)); }
        public static int NoteCount(int tier) { return 6 + tier * 3; }
        /// <summary>
        /// Fixed material ids by tier for stat trees, used by MatOf.
        /// </summary>
        private static readonly int[] StatOre = { 12, 14, 15, 16, 18 };
        /// <summary>
        /// Quality gains 0.4% per rune level clamped to 1..50, so level 50 multiplies it by 1.2.
        /// Element runes scale ItemGen's power and clamp it to 0..1; with no rng a seed from tree
        /// and tier is used, so the result repeats. The tier is cast directly to Rarity.
        /// </summary>
        public static Item Make(int tree, int tier, float quality, int runeLv, string maker, System.Random rng)
        {
            var rar = (Rarity)(byte)tier;
            int lv = RuneLv[tier];
            float s = quality * (1f + 0.004f * Mathf.Clamp(runeLv, 1, MaxLevel));
            Item it;
            if (!IsStat(tree))
            {
                it = ItemGen.Rune(rng ?? new System.Random(tree * 31 + tier), lv, rar, ElementOf(tree));
                it.power = Mathf.Clamp01(it.power * s * 1.1f);
            }
            else
                it = StatRune(StatOf(tree), rar, lv, s);
            // smith is at least 1 even when runeLv is 0 or negative.
            it.crafted = true; it.smith = Mathf.Max(1, runeLv); it.maker = maker;
            return it;
        }

        /// <summary>
        /// Stat trees use the fixed table. Element trees pick the non-wood material of that element
        /// whose Tier is closest to tier + 1, and the first match wins ties. With no match the
        /// result is 21.
        /// </summary>
        public static int MatOf(int tree, int tier)
        {
            if (IsStat(tree)) return StatOre[tier];
            Element el = ElementOf(tree);
            int best = -1, bd = 99;
            for (int m = 0; m < Materials.Count; m++)
            {
                if (Materials.Elem[m] != el || Materials.IsWood(m)) continue;
                int d = Mathf.Abs(Materials.Tier[m] - (tier + 1));
                if (d < bd) { bd = d; best = m; }
            }

            return best < 0 ? 21 : best;
        }

        public static int MatQty(int tier) { return 3 + tier; }
        public static int DustCost(int tier) { return 3 + 3 * tier; }
        public static int ShardCost(int tier) { return tier; }
        /// <summary>
        /// Gold grows with the square of tier + 1: tier 0 costs 30 and tier 4 costs 750.
        /// </summary>
        public static int GoldCost(int tier) { return 30 * (tier + 1) * (tier + 1); }
        public static int XpFor(int tier) { return 30 + 30 * tier; }
        public static int XpNeed(int lvl) { return 60 + 40 * lvl; }                // xp para o nível lvl+1

        /// <summary>
        /// Clamps the kind to 1..11 and the rarity to index 0..4 for the base table; value = base ×
        /// scale × quality, times 1.3 for Mythic. For example, rarity index 2, kind 1 and quality 1
        /// give 0.075 × 1.3 = 0.0975 max health. Kinds 9 to 11 become perk ids with values, and
        /// kind 7 falls to the default, atk.
        /// </summary>
        public static Item StatRune(int k, Rarity rar, int level, float q)
        {
            k = Mathf.Clamp(k, 1, StatKinds);
            var it = new Item { type = ItemType.Rune, rarity = rar, level = Mathf.Max(1,level), element = Element.None, runeStat = k };
            int rk = Mathf.Clamp((int)rar, 0, 4);
            float v = StatBase[rk] * StatScale[k] * q * (rar == Rarity.Mythic ? 1.3f : 1f);
            switch (k)
            {
                case 1: it.hp = v; break;
                case 2: it.def = v; break;
                case 3: it.cdr = v; break;
                case 4: it.crit = v; break;
                case 5: it.aspd = v; break;
                case 6: it.speed = v; break;
                case 8: it.skill = v; break;
                case 9: it.perks.Add(0); it.perkVal.Add(v); break;
                case 10: it.perks.Add(7); it.perkVal.Add(v); break;
                case 11: it.perks.Add(10); it.perkVal.Add(v); break;
                default: it.atk = v; break;
            }

            // The adjective index is clamped to StatAdj's six entries, not to the 0..4 used for
            // the base value.
            it.name = "Runa de " + StatNames[k] + " " + StatAdj[Mathf.Clamp((int)rar, 0, StatAdj.Length - 1)];
            return it;
        }

        public static Item DropStatRune(System.Random rng, int level, Rarity rar)
        {
            // The upper bound of Next is exclusive, so k is 1..11 and quality ranges from 0.85 to
            // 1.05.
            int k = rng.Next(1, StatKinds + 1);
            float q = 0.85f + (float)rng.NextDouble() * 0.2f;
            return StatRune(k, rar, level, q);
        }

        /// <summary>
        /// Trees 7 and up are stat trees; StatOf maps 7..17 to kinds 1..11, and ElementOf maps
        /// trees 0..6 to element values 1..7.
        /// </summary>
        public static bool IsStat(int tree) { return tree >= 7; }
        public static int StatOf(int tree) { return tree - 6; }
        public static Element ElementOf(int tree) { return (Element)(byte)(tree + 1); }
        public static Color TreeColor(int tree) { return IsStat(tree) ? StatColor(StatOf(tree)) : Elements.Color(ElementOf(tree)); }
        public static string TreeName(int tree) { return "Runa de " + (IsStat(tree) ? StatNames[StatOf(tree)] : Elements.Names[(int)ElementOf(tree)]); }
    }
}
