/*
 * Runs the per-player survival worlds and the guild territory contests on the server. Survival
 * requests arrive through HandleSurv, which loads a world record with LoadSurv and updates its
 * block diff, regrowth timers and allow list. SurvJoin, SurvSendData and SurvRelayOps keep the
 * subscribed clients in sync. Territory state lives in the terrs array, which EnsureTerritories
 * loads lazily from territorios.json. Each PollTerritories call scores running contests, enrolls
 * guilds whose members stand inside them, resolves contests that have expired, pushes the packed
 * state to clients and saves after a delay.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldServer : MonoBehaviour
    {
        // ==================== MUNDO SURVIVAL ====================

        void SurvSendData(Client c, SurvWorld sw)
        {
            // Ownership is decided by comparing the stored owner key with the caller's Key, so a
            // player who changed names still owns the world.
            bool mine = sw.ownerKey == Key(c);
            // Bit 1 marks the caller as owner, bit 2 is always set, bit 4 mirrors open and bit 8
            // mirrors guild; a non-owner viewing an open, non-guild world gets 2|4 = 6.
            byte flags = (byte)((mine ? 1 : 0) | 2 | (sw.open ? 4 : 0) | (sw.guild ? 8 : 0));
            // The lambda writes these locals and list copies rather than reading sw's fields and
            // collections.
            string key = sw.key;
            string owner = sw.ownerName ?? "";
            int seed = sw.seed;
            int gen = sw.gen;
            var entries = new List<KeyValuePair<int, byte>>(sw.diff);
            var allow = new List<string>(sw.allow);
            SendSocial(c, 144, w =>
            {
                w.Write(key);
                w.Write(owner);
                w.Write(seed);
                w.Write(gen);
                w.Write(flags);
                // Diff entries go out as a count followed by position/value pairs, then the allow
                // list as a count followed by names.
                w.Write(entries.Count);
                foreach (var d in entries) { w.Write(d.Key); w.Write(d.Value); }
                w.Write(allow.Count);
                foreach (var f in allow) w.Write(f);
            });
        }

        // Repassa as mudanças de blocos para os outros jogadores do mesmo mundo.
        void SurvRelayOps(SurvWorld sw, uint from, List<int> pos, List<byte> vals)
        {
            // An empty batch sends nothing.
            if (pos.Count == 0) return;
            string key = sw.key;
            Action<BinaryWriter> ops = w =>
            {
                w.Write(key);
                w.Write(from);
                w.Write(pos.Count);
                for (int i = 0; i < pos.Count; i++) { w.Write(pos[i]); w.Write(vals[i]); }
            };
            // One writer delegate is reused for every subscriber; the sender and any client not
            // found or not logged in are skipped.
            foreach (var id in sw.subs)
            {
                Client d;
                if (id != from && byId.TryGetValue(id, out d) && d.loggedIn) SendSocial(d, 146, ops);
            }
        }

        void SurvJoin(Client c, SurvWorld sw)
        {
            // Leaving every other live world first means a join through here moves the client
            // rather than adding a second subscription, and each world left gets a fresh roster.
            foreach (var other in survLive.Values)
                if (!ReferenceEquals(other, sw) && other.subs.Remove(c.id)) SurvSendRoster(other);
            // The Contains check keeps a rejoining client from being listed twice.
            if (!sw.subs.Contains(c.id)) sw.subs.Add(c.id);
            // The joiner receives the world data before the roster is broadcast to all
            // subscribers.
            SurvSendData(c, sw);
            SurvSendRoster(sw);
        }

        /// <summary>
        /// Each case reads its fields in wire order; unknown sub codes are ignored.
        /// </summary>
        void HandleSurv(Client c, byte sub, BinaryReader r)
        {
            switch (sub)
            {
                case 143: // visitar (1), abrir o próprio mundo ou recomeçar (2)
                {
                    byte mode = r.ReadByte();
                    string name = Clean(r.ReadString(), 40);
                    // The seed is read in every mode so the reader stays aligned even when
                    // visiting.
                    int seed = r.ReadInt32();
                    if (mode == 1)
                    {
                        // An online player's world key is tried first; otherwise live worlds are
                        // searched by owner name, case-insensitively.
                        var target = OnlineByName(name);
                        if (target == null && name.Length == 0) { SurvReject(c, "Diga o nome de quem você quer visitar."); return; }
                        string key = target != null ? SurvKeyOf(target) : null;
                        if (key == null)
                            foreach (var kv in survLive)
                                if (string.Equals(kv.Value.ownerName, name, StringComparison.OrdinalIgnoreCase)) { key = kv.Key; break; }
                        if (key == null) { SurvReject(c, name + " não está online agora (o mundo dele abre quando ele estiver no jogo)."); return; }
                        var host = LoadSurv(key);
                        // A zero seed or an empty owner key means the host never opened a world.
                        if (host.seed == 0 || string.IsNullOrEmpty(host.ownerKey)) { SurvReject(c, name + " ainda não abriu um Mundo Survival."); return; }
                        if (!SurvCanEnter(c, host)) { SurvReject(c, "O mundo de " + host.ownerName + " não está liberado para você (peça um convite)."); return; }
                        // A world holds at most 24 subscribers, but a client already subscribed
                        // may rejoin when it is full.
                        if (host.subs.Count >= 24 && !host.subs.Contains(c.id)) { SurvReject(c, "O mundo de " + host.ownerName + " está cheio (" + 24 + " jogadores)."); return; }
                        SurvJoin(c, host);
                        return;
                    }
                    // Any mode other than 1 opens the caller's own world, and owner key and name
                    // are refreshed each time.
                    var own = LoadSurv(SurvKeyOf(c));
                    own.ownerKey = Key(c);
                    own.ownerName = c.name;
                    // A new seed is chosen when the world has none yet, or always on mode 2.
                    if (own.seed == 0 || mode == 2)
                    {
                        // Restarting an existing world removes every other visitor with a message,
                        // wipes subscribers, diff and regrowth, and bumps gen.
                        if (mode == 2 && own.seed != 0)
                        {
                            foreach (var id in new List<uint>(own.subs))
                            {
                                Client o;
                                if (id != c.id && byId.TryGetValue(id, out o)) SurvReject(o, c.name + " começou um mundo novo.");
                            }
                            own.subs.Clear();
                            own.diff.Clear();
                            own.regrow.Clear();
                            own.gen++;
                        }
                        // A non-zero client seed is used as given; otherwise Random.Next(1,
                        // int.MaxValue) is used, so the seed can never be 0, the value that marks
                        // an unopened world.
                        own.seed = seed != 0 ? seed : new System.Random().Next(1, int.MaxValue);
                        Log("[survival] " + c.user + " abriu um mundo novo (semente " + own.seed + ")");
                    }
                    // The world is marked dirty even when only owner fields changed.
                    MarkSurvDirty(own);
                    SurvJoin(c, own);
                    return;
                }
                case 145: // sair do mundo
                {
                    string key = Clean(r.ReadString(), 120);
                    SurvWorld sw;
                    // The roster is resent only when the client was actually subscribed.
                    if (survLive.TryGetValue(key, out sw) && sw.subs.Remove(c.id)) SurvSendRoster(sw);
                    return;
                }
                case 146: // mudanças de blocos
                {
                    string key = Clean(r.ReadString(), 120);
                    int n = r.ReadInt32();
                    // Batches outside 1 to 600 entries are dropped whole.
                    if (n <= 0 || n > 600) return;
                    SurvWorld sw;
                    // A client that is not subscribed to the named live world gets a reject with
                    // empty text.
                    if (!survLive.TryGetValue(key, out sw) || !sw.subs.Contains(c.id)) { SurvReject(c, ""); return; }
                    var pos = new List<int>(n);
                    var vals = new List<byte>(n);
                    long now = UnixNow();
                    bool full = false;
                    for (int i = 0; i < n; i++)
                    {
                        int p = r.ReadInt32();
                        byte v = r.ReadByte();
                        byte fl = r.ReadByte();
                        // Entries with a negative position or with the low seven bits all zero are
                        // skipped, and skipped entries are not relayed.
                        if (p < 0 || (p & 127) < 1) continue;
                        // A value of 255 removes the stored override and any pending regrowth for
                        // that position.
                        if (v == 255)
                        {
                            sw.diff.Remove(p);
                            sw.regrow.Remove(p);
                        }
                        else
                        {
                            // Once diff holds SurvMaxDiff entries, new positions are refused while
                            // already stored ones can still change; the full flag reports this
                            // once after the loop.
                            if (!sw.diff.ContainsKey(p) && sw.diff.Count >= SurvMaxDiff) { full = true; continue; }
                            sw.diff[p] = v;
                            // Flag bit 1 schedules regrowth 1200 UnixNow units ahead; without it
                            // any pending regrowth is cancelled.
                            if ((fl & 1) != 0) sw.regrow[p] = now + 1200;
                            else sw.regrow.Remove(p);
                        }
                        pos.Add(p);
                        vals.Add(v);
                    }
                    // Only accepted entries are saved and relayed to the others.
                    if (pos.Count > 0)
                    {
                        MarkSurvDirty(sw);
                        SurvRelayOps(sw, c.id, pos, vals);
                    }
                    if (full) SurvReject(c, "Este mundo chegou ao limite de mudanças guardadas.");
                    return;
                }
                case 148: // permissões do próprio mundo
                {
                    bool open = r.ReadBoolean();
                    bool guild = r.ReadBoolean();
                    // The name count is capped at 100, and a zero or negative count reads no
                    // names.
                    int n = Math.Min(r.ReadInt32(), 100);
                    var names = new List<string>();
                    for (int i = 0; i < n; i++)
                    {
                        string s = Clean(r.ReadString(), 40);
                        // Duplicates are removed with case-sensitive matching, while the invite
                        // case below matches case-insensitively.
                        if (s.Length > 0 && !names.Contains(s)) names.Add(s);
                    }
                    var sw = LoadSurv(SurvKeyOf(c));
                    sw.ownerKey = Key(c);
                    sw.ownerName = c.name;
                    sw.open = open;
                    sw.guild = guild;
                    // The allow list is replaced as a whole, not merged.
                    sw.allow.Clear();
                    sw.allow.AddRange(names);
                    MarkSurvDirty(sw);
                    return;
                }
                case 150: // convite
                {
                    string name = Clean(r.ReadString(), 40);
                    if (name.Length == 0) return;
                    var sw = LoadSurv(SurvKeyOf(c));
                    sw.ownerKey = Key(c);
                    sw.ownerName = c.name;
                    bool listed = false;
                    foreach (var s in sw.allow)
                        if (string.Equals(s, name, StringComparison.OrdinalIgnoreCase)) listed = true;
                    // An invite to a name already listed, or made when the list holds 100 names,
                    // changes nothing stored, but the invite is still delivered.
                    if (!listed && sw.allow.Count < 100)
                    {
                        sw.allow.Add(name);
                        MarkSurvDirty(sw);
                    }
                    var target = OnlineByName(name);
                    string from = c.name;
                    if (target != null)
                    {
                        // An online target receives the inviter's name; otherwise the inviter is
                        // told the name is allowed.
                        SendSocial(target, 150, w => w.Write(from));
                        return;
                    }
                    SurvReject(c, name + " está liberado no seu mundo (não está online agora para ver o convite).");
                    return;
                }
                default:
                    return;
            }
        }

        // --- Território: estado em camada SEPARADA (territorios.json) ---
        string TerrPath { get { return Path.Combine(dataDir, "territorios.json"); } }

        /// <summary>
        /// Only the first call does any work; later calls return at once because terrs is set.
        /// </summary>
        void EnsureTerritories()
        {
            if (terrs != null) return;
            // The array size comes from WorldTerritories.Count, not from the file.
            int n = WorldTerritories.Count;
            terrs = new TerrRec[n];
            try
            {
                if (File.Exists(TerrPath))
                {
                    var f = JsonUtility.FromJson<TerrFile>(File.ReadAllText(TerrPath));
                    if (f != null && f.list != null)
                        foreach (var r in f.list)
                            if (r != null && r.id >= 0 && r.id < n) { if (r.g == null) r.g = new List<TerrGuildRec>(); if (r.owner == null) r.owner = ""; if (r.npcs == null) r.npcs = new List<TerrNpcRec>(); terrs[r.id] = r; }
                }
            }
            catch (Exception e) { Log("territorios.json ilegível: " + e.Message); }
            // After loading, or after a read error is logged, every missing slot gets a default
            // record, so no entry of terrs is null.
            for (int i = 0; i < n; i++) if (terrs[i] == null) terrs[i] = new TerrRec { id = i };
        }

        void SaveTerritories()
        {
            // Nothing is written before territories have been loaded.
            if (terrs == null) return;
            var f = new TerrFile();
            f.list.AddRange(terrs);
            WriteAtomic(TerrPath, JsonUtility.ToJson(f, true), false);
        }

        // Grava agendada: o disputante "ao vivo" (pontos) muda a todo tick; gravar a cada 1s seria
        // escrita em disco em loop.
        void MarkTerrDirty() { if (!terrDirty) terrSaveAt = SecNow + 5; terrDirty = true; terrPushNow = true; }

        /// <summary>
        /// Saves at once without waiting for terrSaveAt, and only when something is dirty.
        /// </summary>
        void FlushTerritories()
        {
            if (!terrDirty) return;
            terrDirty = false;
            SaveTerritories();
        }

        // --- Território: posse efetiva por território (nome da guilda dona ou null) ---
        string TerrOwnerName(int id)
        {
            EnsureTerritories();
            if (id < 0 || id >= terrs.Length) return null;
            var r = terrs[id];
            // A territory under contest reports no owner even when owner is still set.
            return !string.IsNullOrEmpty(r.owner) && !r.contest ? r.owner : null;
        }

        bool TerrLocked(int id)
        {
            EnsureTerritories();
            return id >= 0 && id < terrs.Length && terrs[id].contest;
        }

        /// <summary>
        /// Counts case-insensitively over the owner field alone, so contested territories count
        /// too; it expects terrs to be loaded already.
        /// </summary>
        int TerrOwnedBy(string guild)
        {
            int n = 0;
            foreach (var r in terrs)
                if (!string.IsNullOrEmpty(r.owner) && string.Equals(r.owner, guild, StringComparison.OrdinalIgnoreCase)) n++;
            return n;
        }

        void TerrRefreshBuild(int id)
        {
            BuildLive b;
            // Only a build session keyed "ter:" plus the id is refreshed, and only for its
            // logged-in subscribers.
            if (!buildLive.TryGetValue("ter:" + id, out b)) return;
            foreach (var sid in b.subs)
            {
                Client d;
                if (byId.TryGetValue(sid, out d) && d.loggedIn) SendBuildData(d, b, false);
            }
        }

        static TerrGuildRec TerrEntry(TerrRec r, string guild)
        {
            // Returns the first entry whose name matches case-insensitively, or null.
            foreach (var g in r.g)
                if (string.Equals(g.name, guild, StringComparison.OrdinalIgnoreCase)) return g;
            return null;
        }

        static int TerrOf(Client c)
        {
            // Returns -1 unless the state array is long enough, its first byte is 0 and its second
            // is below 2; otherwise the x and z of StatePos pick the territory.
            if (c == null || c.state == null || c.state.Length < KeepBackups || c.state[0] != 0 || c.state[1] >= 2) return -1;
            Vector3 p = StatePos(c.state);
            return WorldTerritories.TerritoryAt(p.x, p.z);
        }

        // --- Território: pontuação ao vivo por TICK (1s) ---
        void PollTerritories()
        {
            EnsureTerritories();
            PollStores();
            double now = SecNow;
            long unix = TerritoryRules.Now();
            if (now >= terrTickAt)
            {
                // The first tick counts as 1 second; later ones take the time since the scheduled
                // tick plus 1, capped at 5. Due at 100 and polled at 100.4 gives 1.4; polled at
                // 110 gives 5.
                double dt = terrTickAt > 0 ? Math.Min(5.0, now - terrTickAt + 1.0) : 1.0;
                terrTickAt = now + 1;
                foreach (var r in terrs)
                {
                    if (!r.contest) continue;
                    bool any = false;
                    foreach (var g in r.g)
                        if (g.up) { g.pts += (float)(dt / 6.0); any = true; }
                    // Setting terrDirty directly neither reschedules terrSaveAt nor forces an
                    // immediate push.
                    if (any) terrDirty = true;
                    // A contest resolves on the first tick at or after its end time.
                    if (unix >= r.end) ResolveContest(r);
                }
            }
            if (now >= terrNpcAt)
            {
                // NPC upkeep runs every ArenaSaveEvery seconds for every territory.
                terrNpcAt = now + ArenaSaveEvery;
                foreach (var r in terrs) TerrNpcTick(r, unix);
            }
            if (now >= terrPresenceAt)
            {
                // Every 2 seconds a logged-in guild member standing in a contested territory
                // enrolls their guild with a fresh entry, announced to all players.
                terrPresenceAt = now + 2;
                foreach (var c in clients.Values)
                {
                    if (!c.loggedIn) continue;
                    int t = TerrOf(c);
                    if (t < 0 || !terrs[t].contest) continue;
                    var g = GuildOf(Key(c));
                    if (g != null && TerrEntry(terrs[t], g.name) == null)
                    {
                        terrs[t].g.Add(new TerrGuildRec { name = g.name });
                        TerrAnnounce(t, "A guilda " + g.name + " entrou na disputa de " + WorldTerritories.Get(t).name + "!");
                        MarkTerrDirty();
                    }
                }
            }
            bool contested = false;
            foreach (var r in terrs) if (r.contest) { contested = true; break; }
            // State is pushed at once after MarkTerrDirty, and every 2 seconds while any contest
            // is running.
            if (terrPushNow || (contested && now >= terrPushAt))
            {
                terrPushNow = false;
                terrPushAt = now + 2;
                PushTerritories(null);
            }
            // The scheduled save happens once the delay set by MarkTerrDirty has passed.
            if (terrDirty && now >= terrSaveAt)
            {
                terrDirty = false;
                SaveTerritories();
            }
        }

        // --- Território: resolução do conflito (empate → quem chegou primeiro) ---
        void ResolveContest(TerrRec r)
        {
            // Entries without positive points can't win. A lead of more than 0.001 wins; within
            // 0.001 the earlier non-zero plantedAt wins. With A at 30.0005 planted at 200 and B at
            // 30.0 planted at 150, B wins.
            TerrGuildRec best = null;
            foreach (var e in r.g)
            {
                if (e.pts <= 0f) continue;
                if (best == null || e.pts > best.pts + 0.001f
                    || (Mathf.Abs(e.pts - best.pts) <= 0.001f && e.plantedAt > 0 && (best.plantedAt == 0 || e.plantedAt < best.plantedAt)))
                    best = e;
            }
            var t = WorldTerritories.Get(r.id);
            // Unknown territories are named by their id plus one.
            string tname = t != null ? t.name : "Território " + (r.id + 1);
            r.contest = false;
            r.end = 0;
            // The count still sees this territory's old owner field, so a guild that already owned
            // it also ends up with no winner here.
            if (best != null && TerrOwnedBy(best.name) >= 1) best = null; // guilda que já tem território não leva outro
            TerrClearNpcs(r);
            if (best != null)
            {
                r.owner = best.name;
                r.since = TerritoryRules.Now();
                TerrAnnounce(r.id, "A guilda " + best.name + " conquistou " + tname + " com " + Mathf.RoundToInt(best.pts) + " pontos! O Núcleo do Império surgiu.");
                var g = GuildNamed(best.name);
                if (g != null) GuildTell(g, "Império", "a guilda conquistou o território " + tname + "! Agora a guilda pode construir lá.");
                Log("território " + tname + " conquistado por " + best.name);
            }
            else
            {
                r.owner = "";
                TerrAnnounce(r.id, "A disputa de " + tname + " terminou sem vencedor. O território continua livre.");
            }
            // Entries are cleared whatever the outcome, then the result is saved, pushed and sent
            // to the territory's build session.
            r.g.Clear();
            MarkTerrDirty();
            TerrRefreshBuild(r.id);
        }

        // --- território: avisos / envio ---

        void WriteGuildLook(BinaryWriter w, string name)
        {
            // An unknown or empty guild name still writes the name, with an empty tag, default
            // colors and emblem 0.
            var g = string.IsNullOrEmpty(name) ? null : GuildNamed(name);
            w.Write(g != null ? g.name : (name ?? ""));
            w.Write(g != null ? (g.tag ?? "") : "");
            w.Write(g != null ? g.colA : 0xFFD34D);
            w.Write(g != null ? g.colB : 0x2D3561);
            w.Write((byte)(g != null ? g.emblem : 0));
            w.Write(g != null ? g.emblemVer : 0);
        }

        void WriteTerritories(BinaryWriter w)
        {
            long now = TerritoryRules.Now();
            // The writer assumes terrs is loaded. Readers must follow this exact field order.
            w.Write((byte)2); // versão do formato

            w.Write((short)terrs.Length);
            foreach (var r in terrs)
            {
                // Contest wins over ownership: 1 is contested, 2 owned, 0 free.
                byte contest = r.contest ? (byte)1 : (!string.IsNullOrEmpty(r.owner) ? (byte)2 : (byte)0);
                w.Write(contest);
                if (contest == 2)
                {
                    WriteGuildLook(w, r.owner);
                    w.Write(r.since);
                    // The NPC list is capped at PassMax and its count written as one byte.
                    int nk = Mathf.Min(r.npcs.Count, PassMax);
                    w.Write((byte)nk);
                    for (int i = 0; i < nk; i++) { w.Write((byte)r.npcs[i].type); w.Write(r.npcs[i].until); }
                    w.Write((short)r.crates);
                }
                if (contest == 1)
                {
                    w.Write(r.end);
                    // The guild list is capped at PbkdfSaltLen entries.
                    int nb = Mathf.Min(r.g.Count, PbkdfSaltLen);
                    w.Write((byte)nb);
                    for (int i = 0; i < nb; i++)
                    {
                        var g = r.g[i];
                        WriteGuildLook(w, g.name);
                        w.Write(Mathf.RoundToInt(g.pts));
                        w.Write((short)g.kills);
                        w.Write(g.up);
                        w.Write(Mathf.RoundToInt(Mathf.Max(0f, g.hp)));   // vida atual do batedor
                        w.Write(Mathf.RoundToInt(6000f));                 // vida máxima
                        w.Write(g.x); w.Write(g.y); w.Write(g.z);
                        // The KO time left is clamped to zero once downUntil has passed.
                        w.Write((int)Math.Max(0L, g.downUntil - now));    // segundos de KO (0 = vivo)
                    }
                }
            }
        }

        void PushTerritories(Client only)
        {
            byte[] blob;
            using (var ms = new MemoryStream())
            using (var w = new BinaryWriter(ms))
            {
                // The state is serialized once and the same blob goes to every recipient.
                WriteTerritories(w);
                w.Flush();
                blob = ms.ToArray();
            }
            void send(Client c)
            {
                SendSocial(c, 130, w => w.Write(blob));
            }
            // A given client receives only its own copy; with null, every logged-in client
            // receives it.
            if (only != null) { send(only); return; }
            foreach (var c in clients.Values) if (c.loggedIn) send(c);
        }

        void TerrAnnounce(int id, string text)
        {
            foreach (var c in clients.Values)
                if (c.loggedIn) SendSocial(c, 135, w => { w.Write((byte)0); w.Write(id); w.Write(text); });
        }

        // Mensagem individual sobre um território (reservado, ataque, conquista...).
        void TerrTell(Client c, byte kind, int id, string text)
        {
            // A null text is sent as an empty string.
            SendSocial(c, 135, w => { w.Write(kind); w.Write(id); w.Write(text ?? ""); });
        }

        void TerrOnKill(Client killer, Client victim)
        {
            EnsureTerritories();
            int t = TerrOf(killer);
            // Both players must stand in the same contested territory.
            if (t < 0 || t != TerrOf(victim) || !terrs[t].contest) return; // mesma disputa
            var gk = GuildOf(Key(killer)); var gv = GuildOf(Key(victim));
            // Both need guilds, different from each other, and both guilds must be enrolled in
            // that contest.
            if (gk == null || gv == null || ReferenceEquals(gk, gv)) return;
            var e = TerrEntry(terrs[t], gk.name);
            if (e == null || TerrEntry(terrs[t], gv.name) == null) return;
            // A kill adds 5 points, worth 30 seconds of scoring at dt/6 per second.
            e.pts += 5f;
            e.kills++;
            MarkTerrDirty();
        }
    }
}
