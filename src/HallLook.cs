/*
 * Packs the gear, weapon and tree mark a WorldSave shows into a short Base64 string, and decodes
 * that string back into a Snap used to dress a CharacterModel or build a weapon on socket
 * transforms. Capture writes the bytes through Encode and WriteItem, and Decode reads them back in
 * the same order through ReadItem, so the writer and the reader must change together. Decoded
 * Snaps are kept in a static cache keyed by the string, which Of, Dress, HasWeapon and BuildWeapon
 * share. DressFighterWeapon clears a fighter's sockets, builds from the Snap, and falls back to
 * the fighter's own weapon model.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;

namespace SelvaNex
{
    public static class HallLook
    {
        public const byte Ver = 1;
        /// <summary>
        /// Upper bound on the Base64 text. Decode rejects anything longer, so Capture never returns
        /// a string above it.
        /// </summary>
        const int MaxChars = 760;

        /// <summary>
        /// Tries smaller encodings in turn: everything, then without adorn, then without adorn and
        /// design. For example, if the full string is 900 characters and the one without adorn is
        /// 700, the 700 one is returned. An empty string means nothing fit or encoding threw.
        /// </summary>
        public static string Capture(WorldSave ws)
        {
            if (ws == null) return "";
            try
            {
                string s = Encode(ws, true, true);

                if (s.Length > MaxChars) s = Encode(ws, false, true);

                if (s.Length > MaxChars) s = Encode(ws, false, false);
                return s.Length <= MaxChars ? s : "";
            }
            catch (Exception ex)
            {
                Debug.LogWarning("[Salão] visual do personagem: " + ex.Message);
                return "";
            }
        }
        /// <summary>
        /// Byte layout: version, four gear slots (each a presence byte and an item), a weapon
        /// presence byte followed by id, item, rarity of the equipped weapon, design, adorn and
        /// element bytes, and finally the mark byte. Strings use BinaryWriter's length prefix.
        /// </summary>
        static string Encode(WorldSave ws, bool withAdorn, bool withDesign)
        {
            using (var ms = new MemoryStream())
            using (var w = new BinaryWriter(ms))
            {
                w.Write(Ver);

                for (int i = 0; i < 4; i++)
                {
                    Item g = ws.ShownGear(i);
                    // Empty, None and Rune slots are written as a single 0 byte, which Decode
                    // skips without reading an item.
                    if (g == null || g.type == ItemType.None || g.type == ItemType.Rune)
                    { w.Write((byte)0); continue; }
                    w.Write((byte)1);
                    WriteItem(w, g);
                }

                // Clamped to 0..41 because it is written as one byte below and Decode clamps to
                // the same range.
                int wt = Mathf.Clamp(ws.weapon, 0, 41);
                Item cur = (ws.weaponEquip != null && wt < ws.weaponEquip.Length)
                    ? ws.FindItem(ws.weaponEquip[wt]) : null;
                Item skin  = WeaponSkin(ws, wt);
                // A matching wardrobe skin replaces the equipped weapon's appearance. The rarity
                // byte and the rune elements still come from cur, the equipped item.
                Item shown = skin ?? cur;

                if (shown == null) w.Write((byte)0);
                else
                {
                    w.Write((byte)1);
                    w.Write((byte)wt);
                    WriteItem(w, shown);
                    w.Write((byte)(cur != null ? (byte)cur.rarity : 0));
                    // Writing an empty string instead of skipping the field keeps the reader
                    // aligned. Decode turns empty into a null design.
                    if (!withDesign)
                    { w.Write(""); }
                    else
                    {
                    string des = shown.design ?? "";
                    // A design over 140 characters is dropped entirely rather than truncated.
                    w.Write(des.Length <= 140 ? des : "");
                    }

                    if (!withAdorn)
                    { w.Write(""); }
                    else
                    {
                        string ad = shown.adorn ?? "";
                        // An adorn over 300 characters is likewise sent as empty.
                        w.Write(ad.Length <= 300 ? ad : "");
                    }

                    var els = new List<Element>();
                    if (cur != null && cur.runes != null)
                        foreach (int rid in cur.runes)
                        {
                            Item rune = ws.FindItem(rid);
                            // Only runes with runeStat of zero or less and a real element add an
                            // element. The set checks that follow add Fire for four dragon pieces
                            // and Earth for five colossus pieces.
                            if (rune != null && rune.runeStat <= 0 && rune.element != Element.None)
                                els.Add(rune.element);
                        }
                    if (ws.SetPieces("dragon") >= 4) els.Add(Element.Fire);
                    if (ws.SetPieces("colossus") >= 5) els.Add(Element.Earth);
                    // Capped at 8 so the count byte matches the elements written; any extra
                    // elements are dropped.
                    int nel = Mathf.Min(els.Count, 8);
                    w.Write((byte)nel);
                    for (int i = 0; i < nel; i++) w.Write((byte)els[i]);
                }

                // Written last; Decode treats an absent trailing byte as no mark.
                w.Write((byte)((ws.treeMark && !ws.markHidden) ? 1 : 0));
                w.Flush();
                return Convert.ToBase64String(ms.ToArray());
            }
        }
        /// <summary>
        /// Each value is clamped to fit its byte or short. ReadItem reads the fields in this exact
        /// order, taking the seed as an Int32. Only a hood flag is sent for the name: 1 when it
        /// contains "capuz", case-insensitively.
        /// </summary>
        static void WriteItem(BinaryWriter w, Item it)
        {
            w.Write((byte)it.type);
            w.Write((short)Mathf.Clamp(it.visual, 0, 32767));
            w.Write((byte)Mathf.Clamp((int)it.rarity, 0, 5));
            w.Write((byte)Mathf.Clamp(it.level, 0, 255));
            w.Write(ItemStyle.Seed(it));
            w.Write(Cap(it.set, 48));
            w.Write((byte)(!string.IsNullOrEmpty(it.name) && it.name.IndexOf("capuz",
                StringComparison.OrdinalIgnoreCase) >= 0 ? 1 : 0));
            w.Write((byte)Mathf.Clamp(it.plus, 0, 255));
            w.Write((byte)Mathf.Clamp(it.weaponType, 0, 255));
        }
        /// <summary>
        /// Truncates to n characters; null or empty gives "".
        /// </summary>
        static string Cap(string s, int n) =>
            string.IsNullOrEmpty(s) ? "" : (s.Length <= n ? s : s.Substring(0, n));

        /// <summary>
        /// Entries in wskin have the form "weaponType|itemId", and the first one with the matching
        /// prefix wins. For example, with wt 3, the entry "3|abc" yields id "abc". The wardrobe
        /// item is used only if it is a weapon of that same weapon type.
        /// </summary>
        static Item WeaponSkin(WorldSave ws, int wt)
        {
            if (ws.wskin == null) return null;
            string pre = wt + "|";
            string id = "";
            foreach (string e in ws.wskin)
                if (e != null && e.StartsWith(pre)) { id = e.Substring(pre.Length); break; }
            if (string.IsNullOrEmpty(id)) return null;
            Item w = Wardrobe.GetItem(ws, id);
            return (w != null && w.type == ItemType.Weapon && w.weaponType == wt) ? w : null;
        }

        /// <summary>
        /// Decoded look. The gear array is indexed by slot 0..3, and weaponId stays -1 when no
        /// weapon was encoded.
        /// </summary>
        public sealed class Snap
        {
            public readonly Item[] gear = new Item[4];
            public Item weapon;
            public int weaponId = -1;
            public Rarity fxRarity;
            public Element[] runeEls = new Element[0];
            public bool mark;
            public bool AnyGear => gear[0] != null || gear[1] != null || gear[2] != null || gear[3] != null;
        }

        /// <summary>
        /// Null results are cached as well, so a bad string is decoded only once until the cache is
        /// cleared.
        /// </summary>
        static readonly Dictionary<string, Snap> cache = new Dictionary<string, Snap>();

        public static Snap Of(CharacterLook look) => look == null ? null : Decode(look.hallGear);

        /// <summary>
        /// A version byte below Ver returns null without caching; higher versions are accepted.
        /// </summary>
        public static Snap Decode(string s)
        {
            if (string.IsNullOrEmpty(s) || s.Length > MaxChars) return null;
            if (cache.TryGetValue(s, out Snap hit)) return hit;
            Snap snap = null;
            try
            {
                using (var ms = new MemoryStream(Convert.FromBase64String(s)))
                using (var r = new BinaryReader(ms))
                {
                    if (r.ReadByte() < Ver) return null;
                    snap = new Snap();
                    for (int i = 0; i < 4; i++)
                    {
                        if (r.ReadByte() != 1) continue;
                        Item g = ReadItem(r);
                        // The stored type byte is replaced with slot index + 1.
                        g.type = (ItemType)(i + 1);
                        var models = EquipVisuals.Catalog(g.type);
                        // Clamped to the catalog's range so the model lookup below stays in
                        // bounds.
                        g.visual = Mathf.Clamp(g.visual, 0, models.Length - 1);
                        // The name is empty unless the hood flag was set. In that case it takes
                        // the catalog model's name, but a model name containing "capuz" becomes
                        // "Peça".
                        if (string.IsNullOrEmpty(g.name))
                        {
                            string a = models[g.visual].name ?? "";
                            g.name = a.IndexOf("capuz", StringComparison.OrdinalIgnoreCase) >= 0
                                ? "Peça" : a;
                        }
                        snap.gear[i] = g;
                    }
                    if (r.ReadByte() == 1)
                    {
                        // The weapon id overrides the weaponType that ReadItem read.
                        snap.weaponId = Mathf.Clamp((int)r.ReadByte(), 0, 41);
                        Item w = ReadItem(r);
                        w.type = ItemType.Weapon;
                        w.weaponType = snap.weaponId;
                        snap.fxRarity = (Rarity)Mathf.Clamp((int)r.ReadByte(), 0, 5);
                        string des = r.ReadString();
                        w.design = string.IsNullOrEmpty(des) ? null : des;
                        string ad = r.ReadString();
                        w.adorn = string.IsNullOrEmpty(ad) ? null : ad;
                        int nel = r.ReadByte();
                        var els = new List<Element>();
                        for (int i = 0; i < nel; i++)
                        {
                            int e = r.ReadByte();
                            // Values outside 1..Element.Life are skipped, so runeEls can be
                            // shorter than nel.
                            if (e > 0 && e <= (int)Element.Life) els.Add((Element)e);
                        }
                        snap.runeEls = els.ToArray();
                        snap.weapon = w;
                    }
                    // The mark byte is optional at the end of the stream.
                    snap.mark = r.BaseStream.Position < r.BaseStream.Length && r.ReadByte() == 1;
                }
            }
            catch (Exception ex)
            {
                Debug.LogWarning("[Salão] visual recebido inválido: " + ex.Message);
                snap = null;
            }
            // Once the cache holds more than 96 entries it is emptied completely before the new
            // entry is added.
            if (cache.Count > 96) cache.Clear();
            cache[s] = snap;
            return snap;
        }

        /// <summary>
        /// Mirrors WriteItem. A look of 0 becomes 1, the hood flag becomes the name "Capuz", and
        /// the rune list starts empty.
        /// </summary>
        static Item ReadItem(BinaryReader r)
        {
            var it = new Item
            {
                type = (ItemType)r.ReadByte(),
                visual = r.ReadInt16(),
                rarity = (Rarity)Mathf.Clamp((int)r.ReadByte(), 0, 5),
                level = r.ReadByte(),
                look = r.ReadInt32()
            };
            string tier = r.ReadString();
            it.set = string.IsNullOrEmpty(tier) ? null : tier;
            bool hood = r.ReadByte() == 1;
            it.name = hood ? "Capuz" : "";
            it.plus = r.ReadByte();
            it.weaponType = r.ReadByte();
            if (it.look == 0) it.look = 1;
            if (it.runes == null) it.runes = new List<int>();
            return it;
        }

        /// <summary>
        /// Gear is applied only when at least one slot decoded. CollectRenderers runs afterwards so
        /// the model's renderer list includes the added parts. Failures are logged, not thrown.
        /// </summary>
        public static void Dress(CharacterModel m, CharacterLook look)
        {
            if (m == null || m.head == null || look == null ||
                string.IsNullOrEmpty(look.hallGear)) return;
            try
            {
                Snap snap = Decode(look.hallGear);
                if (snap == null) return;
                if (snap.AnyGear)
                    EquipVisuals.Apply(m, snap.gear[0], snap.gear[1], snap.gear[2],
                        snap.gear[3], true);
                if (snap.mark) TreeMark.Attach(m, true);
                m.CollectRenderers();
            }
            catch (Exception ex)
            {
                Debug.LogWarning("[Salão] vestir o personagem: " + ex.Message);
            }
        }

        /// <summary>
        /// True only when the Snap has a weapon whose id matches weaponId.
        /// </summary>
        public static bool HasWeapon(CharacterLook look, int weaponId)
        {
            Snap s = Of(look);
            return s != null && s.weapon != null && s.weaponId == weaponId;
        }

        /// <summary>
        /// A forged design replaces the standard model and style. Otherwise the Weapon builds its
        /// model, plus an offhand whenever sockL exists, and the style is applied to each socket
        /// that got children. The left socket gets the design, FX and (if it has children) adorn
        /// only for dual-wield ids. On an exception, any child already in the right socket still
        /// counts as success.
        /// </summary>
        public static bool BuildWeapon(CharacterLook look, Weapon w, int weaponId,
                                       Transform sockR, Transform sockL, bool golden)
        {
            if (w == null || sockR == null || !HasWeapon(look, weaponId)) return false;
            Snap snap = Of(look);
            Item it = snap.weapon;
            try
            {
                bool dual = WeaponRegistry.DualWield(weaponId);
                if (!string.IsNullOrEmpty(it.design))
                {
                    ForgedWeapon.Build(sockR, weaponId, it.design);
                    if (dual && sockL != null) ForgedWeapon.Build(sockL, weaponId, it.design);
                }
                else
                {
                    ItemStyle.Prepare(w, it);
                    w.BuildModel(sockR, golden);
                    if (sockL != null) w.BuildOffhand(sockL, golden);
                    ItemStyle.StyleWeapon(sockR, it, golden);
                    if (sockL != null && sockL.childCount > 0) ItemStyle.StyleWeapon(sockL, it, golden);
                }
                if (!string.IsNullOrEmpty(it.adorn))
                {
                    SmithBook.BuildAdorn(sockR, it.adorn);
                    if (dual && sockL != null && sockL.childCount > 0)
                        SmithBook.BuildAdorn(sockL, it.adorn);
                }
                WeaponFx.Attach(sockR, snap.fxRarity, snap.runeEls, weaponId, 1f);
                if (dual && sockL != null)
                    WeaponFx.Attach(sockL, snap.fxRarity, snap.runeEls, weaponId, 1f);
                return true;
            }
            catch (Exception ex)
            {
                Debug.LogWarning("[Salão] arma do personagem: " + ex.Message);
                return sockR.childCount > 0;
            }
        }

        /// <summary>
        /// Returns before clearing when no matching weapon was encoded, so the fighter's current
        /// model stays. If BuildWeapon fails, the fighter's own weapon model is built on the
        /// cleared sockets.
        /// </summary>
        public static void DressFighterWeapon(Fighter f, bool golden)
        {
            if (f == null || f.model == null || f.weapon == null ||
                f.model.weaponSocket == null) return;
            if (!HasWeapon(f.look, f.weaponId)) return;
            Clear(f.model.weaponSocket);
            Clear(f.model.weaponSocketL);
            if (!BuildWeapon(f.look, f.weapon, f.weaponId, f.model.weaponSocket,
                             f.model.weaponSocketL, golden))
            {
                f.weapon.BuildModel(f.model.weaponSocket, golden);
                if (f.model.weaponSocketL != null)
                    f.weapon.BuildOffhand(f.model.weaponSocketL, golden);
            }
            f.model.CollectRenderers();
        }

        /// <summary>
        /// Children are unparented before Destroy because Destroy is deferred to the end of the
        /// frame. Without this, the childCount checks in BuildWeapon would still see the old
        /// children.
        /// </summary>
        static void Clear(Transform t)
        {
            if (t == null) return;
            for (int i = t.childCount - 1; i >= 0; i--)
            { Transform c = t.GetChild(i); c.SetParent(null, false); UnityEngine.Object.Destroy(c.gameObject); }
        }
    }
}
