/*
 * Packs a room invite or a decline into a small binary packet and parses either one back. The
 * first byte gives the kind, and only invites add a version byte. Strings use BinaryWriter's
 * length-prefixed format after Cut cleans and caps them. Read fills only one output: the invite
 * object, or the name of the player who declined.
 */
using System.IO;
using UnityEngine;

namespace SelvaNex {
    // Приглашение в комнату и отказ от него: упаковка и разбор пакета.
    public class HallInvite {
        public const byte KindInvite = 95;
        public const byte KindDecline = 96;
        const byte Ver = 1;

        public string from = "", session = "", pass = "", title = "";
        public int slot = 1;
        public HallModeId mode;
        public uint fromId;
        public float at;

        public static bool IsHallKind(byte k) { return k == KindInvite || k == KindDecline; }

        public byte[] Pack() {
            using var m = new MemoryStream(); using var w = new BinaryWriter(m);
            w.Write(KindInvite); w.Write(Ver);
            // Slot is clamped to 1..60 before the byte cast, so 0 becomes 1 and 200 becomes 60.
            w.Write(Cut(from, 20)); w.Write(Cut(session, 80)); w.Write((byte)Mathf.Clamp(slot, 1, 60));
            w.Write((byte)mode); w.Write(Cut(pass, 24)); w.Write(Cut(title, 24));
            w.Flush(); return m.ToArray();
        }

        public static byte[] PackDecline(string me) {
            using var m = new MemoryStream(); using var w = new BinaryWriter(m);
            w.Write(KindDecline); w.Write(Cut(me, 20));
            w.Flush(); return m.ToArray();
        }

        public static bool Read(byte[] payload, out HallInvite inv, out string declineFrom) {
            inv = null; declineFrom = null;
            // Payloads under two bytes or over 600 are rejected at once, and a read past the end
            // throws and is caught below as false.
            if (payload == null || payload.Length < 2 || payload.Length > 600) return false;
            try {
                using var r = new BinaryReader(new MemoryStream(payload));
                byte k = r.ReadByte();
                if (k == KindDecline) { declineFrom = Cut(r.ReadString(), 20); return true; }
                // The version byte is read only for invites, because a decline packet has none.
                if (k != KindInvite || r.ReadByte() != Ver) return false;
                var inv2 = new HallInvite {
                    from = Cut(r.ReadString(), 20), session = Cut(r.ReadString(), 80),
                    slot = Mathf.Clamp(r.ReadByte(), 1, 60)
                };
                // The mode byte has to index into HallModes.All, so an unknown mode rejects the
                // whole packet.
                int m = r.ReadByte(); if (m < 0 || m >= HallModes.All.Length) return false;
                inv2.mode = (HallModeId)(byte)m;
                inv2.pass = Cut(r.ReadString(), 24);
                inv2.title = Cut(r.ReadString(), 24);
                // An invite needs a sender and a session that are still non-empty after trimming.
                if (string.IsNullOrEmpty(inv2.session) || string.IsNullOrEmpty(inv2.from)) return false;
                // The arrival stamp uses unscaled time, so pausing or slowing the game does not
                // change it.
                inv2.at = Time.unscaledTime;
                inv = inv2; return true;
            } catch { return false; }
        }

        static string Cut(string s, int max) {
            // Null becomes empty, newlines become spaces, and the result is trimmed; a
            // 30-character name with max 20 keeps its first 20.
            s = (s ?? "").Replace('\n', ' ').Trim();
            return s.Length <= max ? s : s.Substring(0, max);
        }
    }
}
