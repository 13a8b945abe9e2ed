/*
 * Defines a fixed table of four-piece cosmetic sets and answers ownership and item queries about
 * them. Ownership is read from the save's cosmetics collection using a key built from the set id
 * and slot, but when WorldNet.IsGM is true every valid piece counts as owned. Piece builds each
 * set piece as an Item once and caches it, tagging its set field with Prefix so IsPass and SetOf
 * can later recover the set id.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
/// <summary>Conjuntos de estilo. Cada conjunto tem quatro peças, cada uma desbloqueada e equipável individualmente.</summary>
public static class StyleSets
{
    public const string Prefix = "pass_";
    public static readonly string[] SlotNames = { "Cabeça", "Peitoral", "Pernas", "Costas" };

    public class Def
    {
        public string id, name;
        public bool premium;
        public Rarity rarity;
        public int[] visual;        // visual por slot (0 capacete, 1 peitoral, 2 pernas, 3 capa), ver Item.visual
        public string[] pieces;     // nome da peça por slot
        public int look;
        public Color color;
    }

    /// <summary>
    /// IndexOf returns positions in this array, so reordering entries changes those indexes.
    /// </summary>
    public static readonly Def[] All = new[]
    {
        new Def { id = "nuvens", name = "Vigia das Nuvens", premium = false, rarity = Rarity.Legendary,
            visual = new[] { 0, 1, 1, 0 }, look = 10001 + 768, color = new Color(0.62f, 0.86f, 1f),
            pieces = new[] { "Elmo Alado das Nuvens", "Couraça das Nuvens", "Grevas das Nuvens", "Capa de Nuvem" } },
        new Def { id = "serpente", name = "Serpente Dourada", premium = true, rarity = Rarity.Legendary,
            visual = new[] { 13, 3, 4, 0 }, look = 24101 + 2, color = new Color(1f, 0.8f, 0.3f),
            pieces = new[] { "Elmo da Serpente Dourada", "Escamas da Serpente", "Grevas de Escamas", "Capa de Seda da Serpente" } },
        new Def { id = "himmel", name = "Asas de Himmelstor", premium = true, rarity = Rarity.Celestial,
            visual = new[] { 6, 1, 1, 0 }, look = 4864 + 0, color = new Color(1f, 0.92f, 0.66f),
            pieces = new[] { "Auréola de Himmelstor", "Armadura de Himmelstor", "Grevas de Himmelstor", "Asas de Himmelstor" } },
    };

    public static Def Find(string id)
    {
        if (string.IsNullOrEmpty(id)) return null;
        foreach (var d in All) if (d.id == id) return d;
        return null;
    }

    public static int IndexOf(string id)
    {
        // A null or unknown id returns -1, since every id here is non-null.
        for (int i = 0; i < All.Length; i++) if (All[i].id == id) return i;
        return -1;
    }

    /// <summary>
    /// For example, Key("himmel", 2) gives "ap:himmel:2".
    /// </summary>
    public static string Key(string id, int slot) { return "ap:" + id + ":" + slot; }

    /// <summary>A peça `slot` (0..3) do conjunto `id` foi desbloqueada.</summary>
    public static bool Owned(WorldSave s, string id, int slot)
    {
        // Unknown ids and slots outside 0..3 are rejected before the GM check, so even a GM owns
        // nothing invalid.
        if (Find(id) == null || slot < 0 || slot > 3) return false;
        if (WorldNet.IsGM) return true; // os deuses veem o fim da jornada
        return s != null && s.cosmetics != null && s.cosmetics.Contains(Key(id, slot));
    }

    public static int OwnedCount(WorldSave s, string id)
    {
        int n = 0;
        // Yields 0 to 4.
        for (int i = 0; i < 4; i++) if (Owned(s, id, i)) n++;
        return n;
    }

    private static readonly Dictionary<string, Item> cache = new Dictionary<string, Item>();

    /// <summary>Item da peça `slot` (0..3) do conjunto (cacheado, uid 0).</summary>
    public static Item Piece(string id, int slot)
    {
        var d = Find(id);
        if (d == null || slot < 0 || slot > 3) return null;
        // This cache key has no "ap:" prefix, so it is separate from the ownership key.
        string k = id + ":" + slot;
        // Every call for the same id and slot returns the same Item instance.
        if (cache.TryGetValue(k, out Item cached) && cached != null) return cached;
        // Slot 0 maps to ItemType value 1. For "serpente" slot 1, look is 24103 + 977 = 25080.
        var it = new Item
        {
            uid = 0, type = (ItemType)(1 + slot), visual = d.visual[slot], rarity = d.rarity, level = 50,
            name = d.pieces[slot], set = Prefix + id, look = d.look + slot * 977,
        };
        cache[k] = it;
        return it;
    }

    public static bool IsPass(Item it) { return it != null && it.set != null && it.set.StartsWith(Prefix); }
    /// <summary>
    /// For example, "pass_serpente" yields "serpente".
    /// </summary>
    public static string SetOf(Item it) { return IsPass(it) ? it.set.Substring(Prefix.Length) : null; }
}
}
