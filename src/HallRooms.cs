using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using UnityEngine;
using Unity.Services.Multiplayer;
using Unity.Services.Authentication;

namespace SelvaNex
{
    /// <summary>O Salão: salas fixas, identificadas pelo índice (slot), cujo estado vai no nome da sessão.</summary>
    ///
    /// Formato do Nome (até 64 caracteres):
    ///   SL1 | trava | slot | código do modo | W|P (espera/em partida) | max | opções | carimbo | fila | dono | título...
    ///     carimbo = segundos desde 2026 do último jogo, em base 36
    ///     fila = 'q' se está visível para sala rápida, '-' caso contrário
    ///     dono = ID curto do anfitrião
    public static class HallRooms
    {
        public const string Tag = "SL1";
        public const int SlotCount = 60;
        /// <summary>
        /// The session name must fit in 64 characters, and the title is cut to fit within that.
        /// </summary>
        private const int MaxNameLen = 64;

        private const string B36 = "0123456789abcdefghijklmnopqrstuvwxyz";

        /// <summary>Carimbo do último jogo, em segundos desde 2026.</summary>
        public static long StampNow() => (long)(DateTime.UtcNow - new DateTime(2026, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;

        private static string ToB36(long v)
        {
            // Zero and negative stamps both encode as "0", so a stamp set before 2026 reads back
            // as 0.
            if (v <= 0) return "0";
            // 14 base-36 digits hold any positive long; for example 36 encodes as "10".
            var chars = new char[14]; int i = chars.Length;
            while (v > 0 && i > 0) { chars[--i] = B36[(int)(v % 36)]; v /= 36; }
            return new string(chars, i, chars.Length - i);
        }

        private static long FromB36(string s)
        {
            // Empty or invalid stamps decode to long.MaxValue, so a damaged room counts as the
            // newest and loses in Older.
            if (string.IsNullOrEmpty(s)) return long.MaxValue;
            long v = 0;
            foreach (char ch in s)
            {
                int d = B36.IndexOf(char.ToLowerInvariant(ch));
                if (d < 0) return long.MaxValue;
                v = v * 36 + d;
            }
            return v;
        }

        /// <summary>`owner` identifica o anfitrião. Ele também vira parte do anúncio, então o título
        /// é cortado para o nome caber nos 64 caracteres que o Multiplayer aceita.</summary>
        public static string BuildName(int slot, HallModeId mode, bool playing, int max, string optToken, long stamp, bool quick, bool locked, string owner, string title)
        {
            var info = HallModes.Get(mode);
            // The owner is limited to 14 characters before the header is built, because the title
            // gets whatever space is left.
            owner = RoomService.Clean(owner, 14);
            string head = RoomService.BuildName(Tag, locked, new[] {
                Mathf.Clamp(slot, 1, SlotCount).ToString(), info.code.ToString(), playing ? "P" : "W", max.ToString(),
                string.IsNullOrEmpty(optToken) ? "-" : optToken, ToB36(stamp), quick ? "q" : "-", owner
            });
            // Example: a 40-character head leaves 23 characters for the title; the title is never
            // over 24 and never under 1.
            int room = MaxNameLen - head.Length - 1;         // 1 = separador do título
            title = RoomService.Clean(title, Mathf.Max(1, Mathf.Min(24, room)));
            return head + "|" + title;
        }

        /// <summary>Lê uma sala do Salão a partir de uma RoomService.Room.</summary>
        public static Info Parse(RoomService.Room ro)
        {
            // Fewer than 8 fields means no owner field, so the name is not treated as a hall room.
            if (ro == null || ro.fields == null || ro.fields.Length < 8) return null;
            if (!int.TryParse(ro.Field(0), out int slot) || slot < 1 || slot > SlotCount) return null;
            char code = ro.Field(1).Length > 0 ? ro.Field(1)[0] : '?';
            bool found = HallModes.FromCode(code, out var m);
            // A room counts as known only with a one-letter code that maps to a mode that is
            // available here; otherwise it is shown using the Arena info.
            bool known = ro.Field(1).Length == 1 && found && HallModes.Available(m);
            var info = HallModes.Get(m);
            // A max that is missing or zero uses the real session max, and the stated max is
            // always clamped to 1..session max.
            int.TryParse(ro.Field(3), out int max); max = Mathf.Clamp(max <= 0 ? ro.max : max, 1, Mathf.Max(1, ro.max));
            string tok = ro.Field(4);
            var result = new Info {
                id = ro.id, slot = slot, mode = m, known = known,
                playing = ro.Field(2) == "P",
                max = max, sessionMax = ro.max, optToken = tok,
                stamp = FromB36(ro.Field(5)),
                quick = ro.Field(6) == "q", owner = ro.Field(7),
                title = ro.fields.Length > 8 ? string.Join("/", ro.fields, 8, ro.fields.Length - 8) : "",
                players = Mathf.Clamp(ro.players, 0, max), locked = ro.locked,
                opt = info.Parse(tok),
            };
            result.summary = info.Summary(result.opt);
            result.playersText = result.players + "/" + result.max;
            return result;
        }

        /// <summary>“Mais nova” = carimbo maior; empate (migração do formato antigo) vence o menor id,
        /// para todo mundo concordar, sem depender da ordem em que as salas apareceram.</summary>
        public static bool Older(Info a, Info b) => a.stamp < b.stamp || (a.stamp == b.stamp && string.CompareOrdinal(a.id, b.id) < 0);

        /// <summary>Consulta o Multiplayer e devolve todas as salas do Salão (mesmo as cheias). Exige serviços já entrados.</summary>
        public static async Task<List<Info>> Query()
        {
            await RoomService.EnsureServices();
            var list = new List<Info>();
            // The result count is set by reflection and silently skipped if this SDK has no
            // writable int Count.
            var q = new QuerySessionsOptions(); TrySet(q, "Count", 100);
            var res = await MultiplayerService.Instance.QuerySessionsAsync(q);
            if (res == null || res.Sessions == null) return list;
            foreach (var s in res.Sessions)
            {
                string nm = s.Name;
                if (string.IsNullOrEmpty(nm) || !nm.StartsWith(Tag + "|")) continue;
                var parts = nm.Split('|');
                // Ten parts is the header plus title; parts 0 and 1 (tag and lock flag) are
                // dropped, so field 0 is the slot.
                if (parts.Length < 10) continue;       // SL1|trava|slot|code|P|max|tok|stamp|q|dono|título
                var fields = new string[parts.Length - 2];
                System.Array.Copy(parts, 2, fields, 0, fields.Length);
                var ro = new RoomService.Room {
                    id = s.Id, fields = fields, locked = parts[1] == "1",
                    max = s.MaxPlayers, // máximo REAL da sala
                    players = Mathf.Clamp(s.MaxPlayers - s.AvailableSlots, 0, s.MaxPlayers)
                };
                var info = Parse(ro);
                if (info != null) list.Add(info);
            }
            return list;
        }

        /// <summary>Preenche vetor[slot-1] com a sala mais antiga de cada slot (null se não houver).</summary>
        public static void Fill(Info[] into, List<Info> list)
        {
            // Clears every entry first, so slots with no session end up null even when list is
            // null.
            for (int i = 0; i < into.Length; i++) into[i] = null;
            if (list == null) return;
            foreach (var info in list)
            {
                if (info.slot < 1 || info.slot > into.Length) continue;
                var cur = into[info.slot - 1];
                // When several sessions claim the same slot, the kept one is decided by Older
                // against the one already stored.
                if (cur == null || Older(info, cur)) into[info.slot - 1] = info;
            }
        }

        /// <summary>Troca o nome inteiro da sessão; só funciona para o anfitrião.</summary>
        public static async Task<bool> SetName(ISession session, string name)
        {
            if (!(session is IHostSession host)) return false;
            try
            {
                // The Name setter and SavePropertiesAsync are found by reflection so this works
                // whether or not the interface exposes them; if either is missing it returns
                // false.
                var p = typeof(IHostSession).GetProperty("Name");
                if (p == null || !p.CanWrite) p = host.GetType().GetProperty("Name", BindingFlags.Public | BindingFlags.Instance);
                if (p == null || !p.CanWrite) return false;
                p.SetValue(host, name);
                var m = typeof(IHostSession).GetMethod("SavePropertiesAsync", Type.EmptyTypes);
                if (m == null) m = host.GetType().GetMethod("SavePropertiesAsync", Type.EmptyTypes);
                if (m == null) return false;
                // The save is awaited so that a true result means the new name was sent.
                var t = m.Invoke(host, null) as Task; if (t != null) await t;
                return true;
            }
            catch (Exception ex) { Debug.LogWarning("[Salão] trocar o nome da sala: " + ex.Message); return false; }
        }

        private static void TrySet(object o, string prop, object value)
        {
            try { var pi = o.GetType().GetProperty(prop, BindingFlags.Public | BindingFlags.Instance); if (pi != null && pi.CanWrite && pi.PropertyType == value.GetType()) pi.SetValue(o, value); } catch { }
        }

        public class Info
        {
            public string id, title, owner, optToken;
            public int slot, max, players, sessionMax;
            public HallModeId mode;
            public bool known, playing, locked, quick;
            public long stamp;
            public int[] opt;
            public string playersText, summary;
        }
    }
}
