/*
 * Handles three groups of client requests on the world server: arena PvP queueing and ranking
 * reports, voxel build plots (player islands and guild territory plots), and community listings
 * backed by per-community forums. Each group keeps in-memory state in WorldServer fields such as
 * the arena maps, buildLive, comms and commForums, and persists it through files under dataDir.
 * Stores load lazily on first use. Changes set dirty flags that the Poll methods save after a
 * delay, while the Flush methods write whatever is pending at once. Replies go out through
 * SendSocial with a Social code and a writer lambda, so each lambda's write order is the wire
 * format the client must read back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.SceneManagement;
using Debug = UnityEngine.Debug;

namespace SelvaNex
{
    // =====================================================================
    //  Arena queue, build plots, communities
    // =====================================================================
    public partial class WorldServer
    {
        // ------------------------------------------------------------------
        //  Arena queue: a leader queues alone or with up to eight party
        //  members; every member is checked before a ticket is created.
        // ------------------------------------------------------------------
        void ArenaEnqueue(Client c, BinaryReader r)
        {
            // mode and count are single client bytes. mode must be 0–2, matching the three-mode
            // loop in SendArenaStatus, and count at most 8; anything else is dropped without a
            // reply.
            int mode = r.ReadByte();
            int count = r.ReadByte();
            if (mode >= 3 || count > 8) return;
            var mates = new List<uint>();
            for (int i = 0; i < count; i++)
            {
                uint id = r.ReadUInt32();
                // The leader's own id and repeated ids are skipped, so mates holds distinct other
                // players. For example, ids [5, 5, c.id] sent by leader c give mates [5].
                if (id != c.id && !mates.Contains(id)) mates.Add(id);
            }
            int size = ArenaPvp.TeamSize(mode);
            string err = null;
            double now = SecNow;
            // The leader counts as one member, so a mode whose team size is 3 accepts at most two
            // mates.
            if (1 + mates.Count > size)
                err = "Seu grupo é grande demais para o " + ArenaPvp.ModeNames[mode] + ".";
            var party = new List<Client> { c };
            // Once err is set, every later check is skipped, so only the first problem found is
            // reported.
            foreach (var id in mates)
            {
                if (err != null) break;
                if (!ArenaOnline(id, out var o) || string.IsNullOrEmpty(o.name))
                {
                    err = "Alguém do grupo não está online.";
                    break;
                }
                party.Add(o);
            }
            // Members are checked leader first, in this order: already holding a ticket, pending
            // or in a match, realm other than 0, an active refusal penalty, level under 20.
            foreach (var q in party)
            {
                if (err != null) break;
                string who = q == c ? "Você" : q.name;
                if (arenaTicketOf.ContainsKey(q.id))
                    err = q == c ? "Você já está na fila." : q.name + " já está numa fila.";
                else if (arenaPendingOf.ContainsKey(q.id) || arenaLiveOf.ContainsKey(q.id))
                    err = who + " já está numa partida.";
                else if (q.realm != 0)
                    err = "A Arena PvP fica em Draziland: " + who + " precisa estar lá.";
                else if (arenaPenalty.TryGetValue(Key(q), out var until) && until > now)
                    err = (q == c ? "Você recusou uma partida há pouco" : q.name + " recusou uma partida há pouco") +
                          "  •  " + Mathf.CeilToInt((float)(until - now)) + " s";
                else
                {
                    ArenaAppInfo(q, out var level, out _);
                    if (level < 20) err = who + ": nível 20 necessário.";
                }
            }
            // Errors go to the leader only. No ticket or map entry has been created yet, so a
            // refused request leaves all queue state untouched.
            if (err != null)
            {
                SendArenaStatus(c, err);
                return;
            }
            // ticket.avg becomes the mean of each member's rating in this mode. For example,
            // members rated 1100 and 900 give 1000.
            var ticket = new ArenaTicket { mode = (byte)mode, leader = c.id, since = now };
            float sum = 0f;
            foreach (var p in party)
            {
                ticket.ids.Add(p.id);
                sum += ArenaRatingOf(Key(p), mode);
            }
            ticket.avg = sum / party.Count;
            arenaQueue.Add(ticket);
            // Every member maps to the same ticket object, which is what the checks above and
            // SendArenaStatus look up by client id.
            foreach (var id in ticket.ids) arenaTicketOf[id] = ticket;
            // The leader gets an empty message and the others a notice naming the leader and mode;
            // each receives their own full status packet.
            foreach (var p in party)
                SendArenaStatus(p, p == c ? "" : c.name + " colocou o grupo na fila " + ArenaPvp.ModeNames[mode] + ".");
        }

        // State: 0 idle, 1 queued, 2 match pending, 3 in a match. A record
        // from another season counts as fresh (rating 1000, no games).
        void SendArenaStatus(Client c, string msg)
        {
            // arenaRank loads lazily here because its season is needed below to discard stale
            // records.
            if (arenaRank == null) LoadArenaRank();
            string key = Key(c);
            double now = SecNow;
            byte st = 0, mode = 0, partyN = 0;
            float waited = 0f, est = 0f;
            string leader = "";
            // The maps are checked in the order queued, pending, live, so a client present in
            // several of them reports the first state found.
            if (arenaTicketOf.TryGetValue(c.id, out var t))
            {
                st = 1;
                mode = t.mode;
                partyN = (byte)t.ids.Count;
                // waited is seconds since the ticket was created, and est is the stored average
                // wait for that mode.
                waited = (float)(now - t.since);
                est = arenaWaitAvg[t.mode];
                if (ArenaOnline(t.leader, out var lc)) leader = lc.name ?? "";
            }
            else if (arenaPendingOf.TryGetValue(c.id, out var pend))
            {
                st = 2;
                mode = pend.mode;
            }
            else if (arenaLiveOf.TryGetValue(c.id, out var live))
            {
                st = 3;
                mode = live.core.mode;
            }
            // pen is the remaining refusal penalty in seconds, or 0 when there is none or it has
            // expired.
            float pen = arenaPenalty.TryGetValue(key, out var until) && until > now ? (float)(until - now) : 0f;
            arenaByKey.TryGetValue(key, out var rec);
            if (rec != null && rec.season != arenaRank.season) rec = null;
            // The views are sorted before positions are read from arenaView, so ranks reflect
            // current ratings.
            SortArenaViews();
            int season = arenaRank.season;
            SendSocial(c, (byte)Social.ArenaStatus, w =>
            {
                w.Write(st);
                w.Write(mode);
                w.Write(waited);
                w.Write(est);
                w.Write(partyN);
                w.Write(leader);
                w.Write(pen);
                // Three blocks follow, one per mode 0–2, each holding rating, wins, losses, draws,
                // tier, position and best.
                for (int m = 0; m < 3; m++)
                {
                    int rating = rec != null ? rec.rating[m] : 1000;
                    // Position is the 1-based index in the mode's sorted view, so index 4 gives
                    // rank 5. It is 0 with no current-season record or no games in the mode, and
                    // also when the record is missing from the view, since IndexOf then returns
                    // -1.
                    int pos = rec != null && rec.games[m] > 0 ? arenaView[m].IndexOf(rec) + 1 : 0;
                    w.Write(rating);
                    w.Write(rec != null ? rec.wins[m] : 0);
                    w.Write(rec != null ? rec.losses[m] : 0);
                    w.Write(rec != null ? rec.draws[m] : 0);
                    w.Write((byte)ArenaPvp.TierOf(rating, pos));
                    w.Write(pos);
                    w.Write(rec != null ? rec.best[m] : 1000);
                }
                w.Write(season);
                w.Write(msg ?? "");
            });
        }

        // The wire carries the guild tag and a class index (255 = none).
        void WriteArenaRow(BinaryWriter w, ArenaRankRec x, int mode, int pos,
                           Dictionary<string, string> tags)
        {
            // Each row carries name, tag, rating, wins, losses, tier and class, for one mode only.
            // The tag is looked up by record key, and a missing or null tag is sent as "".
            w.Write(x.name ?? "");
            w.Write(tags.TryGetValue(x.key, out var t) ? (t ?? "") : "");
            w.Write(x.rating[mode]);
            w.Write(x.wins[mode]);
            w.Write(x.losses[mode]);
            w.Write((byte)ArenaPvp.TierOf(x.rating[mode], pos));
            // Class values 0–254 are sent as they are; anything outside that range becomes 255.
            w.Write((byte)(x.cls < 0 || x.cls > 254 ? 255 : x.cls));
        }

        void SendArenaTop(Client c, int mode)
        {
            SortArenaViews();
            var view = arenaView[mode];
            var tags = CorruptGuildTags();
            var key = Key(c);
            // At most 100 rows are sent, and the count is written as a single byte.
            int n = Mathf.Min(100, view.Count);
            // mine is -1 when the caller has no entry, which makes the rank written below 0.
            int mine = view.FindIndex(x => x.key == key);
            int season = arenaRank.season;
            SendSocial(c, (byte)Social.ArenaTop, w =>
            {
                w.Write((byte)mode);
                w.Write(season);
                w.Write(view.Count);
                w.Write((byte)n);
                for (int i = 0; i < n; i++) WriteArenaRow(w, view[i], mode, i + 1, tags);
                w.Write(mine + 1); // 0 = unranked this season
                // An extra row with the caller's own entry follows only when their rank is beyond
                // the listed rows, so the client reads it only if the written rank exceeds n.
                if (mine >= n) WriteArenaRow(w, view[mine], mode, mine + 1, tags);
            });
        }

        void SendArenaHist(Client c)
        {
            arenaByKey.TryGetValue(Key(c), out var r);
            // A player with no record gets an empty list, so the packet carries a count of 0.
            var hist = r != null ? r.hist : new List<ArenaGameRec>();
            SendSocial(c, (byte)Social.ArenaHist, w =>
            {
                int n = Mathf.Min(20, hist.Count);
                w.Write((byte)n);
                // This walks backwards from the end of hist, sending the newest n games first. For
                // example, 25 entries send indices 24 down to 5.
                for (int i = hist.Count - 1; i >= hist.Count - n; i--)
                {
                    var g = hist[i];
                    w.Write(g.when);
                    w.Write((byte)g.mode);
                    w.Write((byte)g.map);
                    w.Write((byte)g.outcome);
                    // Values are clamped before the narrowing casts: delta to the short range,
                    // rating to 0..short.MaxValue, and the two scores to a byte. Out-of-range
                    // values are capped instead of wrapping.
                    w.Write((short)Mathf.Clamp(g.delta, short.MinValue, short.MaxValue));
                    w.Write((short)Mathf.Clamp(g.rating, 0, short.MaxValue));
                    w.Write((byte)Mathf.Clamp(g.sa, 0, 255));
                    w.Write((byte)Mathf.Clamp(g.sb, 0, 255));
                    w.Write(g.mates ?? "");
                    w.Write(g.foes ?? "");
                }
            });
        }

        // ------------------------------------------------------------------
        //  Voxel plots.
        //
        //  key "isl:<char>" — each player's own island.
        //  key "t:<id>"     — a guild territory plot.
        //
        //  Plots are saved one file each under build/; ilhas.json maps
        //  player names to island keys.
        // ------------------------------------------------------------------
        string BuildDir => Path.Combine(dataDir, "build");
        string IslandIndexPath => Path.Combine(BuildDir, "ilhas.json");

        /// <summary>
        /// Creates the build directory, ignoring errors, and loads the island index once.
        /// Afterwards islandIndex and its list are non-null even if the file is missing or
        /// unreadable, which IndexIsland and IslandKeyByName depend on.
        /// </summary>
        void EnsureBuildDir()
        {
            try { Directory.CreateDirectory(BuildDir); } catch { }
            if (islandIndex != null) return;
            try
            {
                islandIndex = File.Exists(IslandIndexPath)
                    ? JsonUtility.FromJson<IslandIndex>(File.ReadAllText(IslandIndexPath)) : null;
            }
            catch (Exception e) { Log("ilhas.json ilegível: " + e.Message); }
            if (islandIndex == null) islandIndex = new IslandIndex();
            if (islandIndex.list == null) islandIndex.list = new List<IslandIndexRec>();
        }

        /// <summary>
        /// Returns the cached live plot, or reads it from disk. A missing or unreadable file yields
        /// an empty plot carrying the key. Either way the result is cached in buildLive, so later
        /// saves write to the same path.
        /// </summary>
        BuildLive LoadBuild(string key)
        {
            if (buildLive.TryGetValue(key, out var bl)) return bl;
            EnsureBuildDir();
            BuildPlot p = null;
            string path = Path.Combine(BuildDir, BuildCore.FileName(key));
            try
            {
                if (File.Exists(path)) p = BuildPlot.FromBytes(File.ReadAllBytes(path));
            }
            catch (Exception e) { Log("terreno ilegível " + path + ": " + e.Message); p = null; }
            if (p == null) p = new BuildPlot { key = key };
            // The key is reassigned after loading so the plot's key matches the cache key,
            // whatever the file stored.
            p.key = key;
            // idleSince starts now, so a plot that is loaded but never subscribed survives at
            // least StrikeKick seconds before PollBuild evicts it.
            bl = new BuildLive { plot = p, idleSince = SecNow };
            buildLive[key] = bl;
            return bl;
        }

        void SaveBuild(BuildLive bl)
        {
            EnsureBuildDir();
            string path = Path.Combine(BuildDir, BuildCore.FileName(bl.plot.key));
            // The bytes go to a .tmp file first and then take the real file's place. File.Replace
            // keeps the previous content as .bak. If Replace throws, the fallback copies over the
            // target and deletes the temp file. Failures are only logged.
            string tmp = path + ".tmp";
            try
            {
                File.WriteAllBytes(tmp, bl.plot.ToBytes());
                if (File.Exists(path))
                {
                    try { File.Replace(tmp, path, path + ".bak"); }
                    catch { File.Copy(tmp, path, true); File.Delete(tmp); }
                }
                else File.Move(tmp, path);
            }
            catch (Exception e) { Log("falha ao gravar " + path + ": " + e.Message); }
        }

        // A burst of edits serialises once, and a continuously-edited plot
        // cannot defer its save forever.
        void MarkBuildDirty(BuildLive bl)
        {
            // saveAt is set only when a clean plot is first marked, so later edits do not push it
            // back. For example, edits at t=0, 5 and 12 all save at the first poll at or after
            // t=15.
            if (!bl.dirty) bl.saveAt = SecNow + 15;
            bl.dirty = true;
        }

        void PollBuild()
        {
            double now = SecNow;
            // The whole pass runs at most once every 2 seconds.
            if (now < buildPollAt) return;
            buildPollAt = now + 2;
            List<string> strike = null;
            foreach (var kv in buildLive)
            {
                var bl = kv.Value;
                if (bl.dirty && now >= bl.saveAt)
                {
                    // dirty is cleared before saving, so a failed write is not retried until the
                    // plot is marked again.
                    bl.dirty = false;
                    SaveBuild(bl);
                }
                // A plot with subscribers keeps resetting its idle timer. It is evicted only when
                // it has no subscribers, has nothing unsaved, and has been idle longer than
                // StrikeKick.
                if (bl.subs.Count > 0) bl.idleSince = now;
                else if (!bl.dirty && now - bl.idleSince > StrikeKick)
                    (strike ?? (strike = new List<string>())).Add(kv.Key);
            }
            // Keys are collected first and removed after the loop, because removing from a
            // Dictionary while enumerating it throws.
            if (strike != null) foreach (var k in strike) buildLive.Remove(k);
            if (islandIndexDirty)
            {
                islandIndexDirty = false;
                WriteAtomic(IslandIndexPath, JsonUtility.ToJson(islandIndex, true), false);
            }
        }

        void FlushBuild()
        {
            // Unlike PollBuild, this ignores saveAt and the 2-second throttle and writes every
            // pending plot now.
            foreach (var bl in buildLive.Values)
                if (bl.dirty) { bl.dirty = false; SaveBuild(bl); }
            // islandIndex may still be null if no build code has run, so it is checked before
            // serialising.
            if (islandIndexDirty && islandIndex != null)
            {
                islandIndexDirty = false;
                WriteAtomic(IslandIndexPath, JsonUtility.ToJson(islandIndex, true), false);
            }
        }

        // ilhas.json: name -> key, so an island can be visited by its
        // owner's name while the owner is offline.
        void IndexIsland(string name, string key)
        {
            EnsureBuildDir();
            // EnsureBuildDir runs first so islandIndex exists. Names are matched
            // case-insensitively, and an existing entry is marked dirty only if its key actually
            // changes.
            if (string.IsNullOrEmpty(name)) return;
            foreach (var x in islandIndex.list)
                if (string.Equals(x.name, name, StringComparison.OrdinalIgnoreCase))
                {
                    if (x.key != key) { x.key = key; islandIndexDirty = true; }
                    return;
                }
            islandIndex.list.Add(new IslandIndexRec { name = name, key = key });
            islandIndexDirty = true;
        }

        void BuildDropClient(Client c)
        {
            // Only subscriptions are dropped; the plots stay cached, and PollBuild evicts them
            // once idle.
            foreach (var bl in buildLive.Values) bl.subs.Remove(c.id);
        }

        string IslandKeyOf(Client c) => "isl:" + Key(c);

        string IslandKeyByName(string name)
        {
            // An online player resolves straight from their current Key. Otherwise the saved index
            // is searched, and null means neither lookup found the name.
            var online = OnlineByName(name);
            if (online != null) return "isl:" + Key(online);
            EnsureBuildDir();
            foreach (var x in islandIndex.list)
                if (string.Equals(x.name, name, StringComparison.OrdinalIgnoreCase)) return x.key;
            return null;
        }

        string TerritoryOwnerGuild(int id) => TerrOwnerName(id);
        bool TerritoryLocked(int id) => TerrLocked(id);

        /// <summary>
        /// GMs may build anywhere, and islands only by their owner. A territory plot needs a valid,
        /// unlocked territory id and the caller's guild name matching the owning guild, ignoring
        /// case; a caller without a guild, or a territory without an owner, is refused.
        /// </summary>
        bool CanBuildHere(Client c, BuildPlot p)
        {
            if (c.gm) return true;
            if (p.Island) return p.ownerKey == Key(c);
            int tid = BuildCore.TerritoryId(p.key);
            if (tid < 0 || TerritoryLocked(tid)) return false;
            var owner = TerritoryOwnerGuild(tid);
            var g = GuildOf(Key(c));
            return owner != null && g != null &&
                   string.Equals(g.name, owner, StringComparison.OrdinalIgnoreCase);
        }

        bool CanVisit(Client c, BuildPlot p)
        {
            // Non-island plots are visitable by anyone. An island admits GMs, its owner, anyone
            // when open, and names on its allow list. Failing those, the guild flag admits members
            // of a guild that contains the owner key.
            if (!p.Island || c.gm || p.ownerKey == Key(c) || p.open || p.Allows(c.name)) return true;
            if (p.guild)
            {
                var g = GuildOf(Key(c));
                return g != null && g.members.Contains(p.ownerKey);
            }
            return false;
        }

        void SendBuildData(Client c, BuildLive bl, bool visiting)
        {
            var p = bl.plot;
            // Bit 1 marks the island owner, bit 2 build rights and bit 4 a visit. For example, an
            // owner opening their own island gets 3.
            byte flags = (byte)((p.Island && p.ownerKey == Key(c) ? 1 : 0) |
                                (CanBuildHere(c, p) ? 2 : 0) |
                                (visiting ? 4 : 0));
            var blob = p.ToBytes();
            // The BuildCore.Now() timestamp is sent with the serialised plot.
            long now = BuildCore.Now();
            SendSocial(c, (byte)Social.BuildInit, w =>
            {
                w.Write(p.key);
                w.Write(flags);
                w.Write(now);
                w.Write(blob.Length);
                w.Write(blob);
            });
        }

        void BuildReject(Client c, string key, string text)
        {
            SendSocial(c, (byte)Social.BuildReject, w =>
            {
                w.Write(key ?? "");
                w.Write(text ?? "");
            });
        }

        void HandleBuild(Client c, byte sub, BinaryReader r)
        {
            switch (sub)
            {
                case (byte)Social.BuildOpen:
                {
                    // "isl:me" = the caller's own island; opening an island
                    // unsubscribes the caller from any other island.
                    string key = Clean(r.ReadString(), 120);
                    if (key == "isl:me")
                    {
                        key = IslandKeyOf(c);
                        var mine = LoadBuild(key);
                        // The owner key is reassigned on every open, but the plot is marked dirty
                        // only when the display name changed.
                        mine.plot.ownerKey = Key(c);
                        if (!string.Equals(mine.plot.ownerName, c.name, StringComparison.Ordinal))
                        {
                            mine.plot.ownerName = c.name;
                            MarkBuildDirty(mine);
                        }
                        IndexIsland(c.name, key);
                        // The caller is removed from every island, including this one (re-added on
                        // the next line), so they watch at most one island at a time. Territory
                        // subscriptions are left as they are.
                        foreach (var kv in buildLive) if (BuildCore.IsIsland(kv.Key)) kv.Value.subs.Remove(c.id);
                        mine.subs.Add(c.id);
                        SendBuildData(c, mine, false);
                        break;
                    }
                    if (!BuildCore.IsTerritory(key)) { BuildReject(c, key, "Terreno desconhecido."); break; }
                    int tid = BuildCore.TerritoryId(key);
                    // Only territory ids 0–63 are loaded into buildLive from here; other ids are
                    // refused before LoadBuild runs.
                    if (tid < 0 || tid >= 64) { BuildReject(c, key, "Terreno desconhecido."); break; }
                    var bl = LoadBuild(key);
                    bl.subs.Add(c.id);
                    SendBuildData(c, bl, false);
                    break;
                }
                case (byte)Social.BuildClose:
                {
                    string key = Clean(r.ReadString(), 120);
                    if (key == "isl:me") key = IslandKeyOf(c);
                    if (buildLive.TryGetValue(key, out var bl)) bl.subs.Remove(c.id);
                    break;
                }
                case (byte)Social.BuildVisit:
                {
                    string name = Clean(r.ReadString(), 40);
                    if (name.Length == 0) break;
                    var key = IslandKeyByName(name);
                    if (key == null) { BuildReject(c, "isl:?", "Não achei a ilha de " + name + "."); break; }
                    var bl = LoadBuild(key);
                    // An empty ownerKey means the owner has never opened the island or saved its
                    // settings. The empty plot LoadBuild created stays cached until it goes idle.
                    if (string.IsNullOrEmpty(bl.plot.ownerKey))
                    {
                        BuildReject(c, "isl:?", name + " ainda não abriu a Ilha do Lar.");
                        break;
                    }
                    if (!CanVisit(c, bl.plot)) { BuildReject(c, "isl:?", "A ilha de " + bl.plot.ownerName + " não está aberta para você."); break; }
                    foreach (var kv in buildLive) if (BuildCore.IsIsland(kv.Key)) kv.Value.subs.Remove(c.id);
                    bl.subs.Add(c.id);
                    SendBuildData(c, bl, true);
                    break;
                }
                case (byte)Social.IslandPeek:
                {
                    // Read-only previews of up to four visitable islands,
                    // at most one request every 20 s per client.
                    if (SecNow < c.islandPeekAt) break;
                    // The cooldown is set before any names are read, so even a request that yields
                    // no previews uses up the 20 seconds.
                    c.islandPeekAt = SecNow + 20;
                    // At most 8 names are read; seen drops names that resolve to the same island
                    // key.
                    int n = Math.Min(r.ReadInt32(), 8);
                    string own = IslandKeyOf(c);
                    int sent = 0;
                    var seen = new HashSet<string>();
                    for (int i = 0; i < n && sent < 4; i++)
                    {
                        string name = Clean(r.ReadString(), 40);
                        if (name.Length == 0) continue;
                        string key = IslandKeyByName(name);
                        if (key == null || !seen.Add(key)) continue;
                        var bl = LoadBuild(key);
                        if (string.IsNullOrEmpty(bl.plot.ownerKey) || !CanVisit(c, bl.plot)) continue;
                        // Islands with no objects and no blocks are skipped, except the caller's
                        // own.
                        if (bl.plot.objs.Count == 0 && bl.plot.blocks.Count == 0 && key != own) continue;
                        var blob = bl.plot.ToBytes();
                        // Falls back to the requested name when the plot has no stored owner name.
                        string owner = string.IsNullOrEmpty(bl.plot.ownerName) ? name : bl.plot.ownerName;
                        long now = BuildCore.Now();
                        SendSocial(c, (byte)Social.IslandPeekData, w =>
                        {
                            w.Write(key);
                            w.Write(owner);
                            w.Write(now);
                            w.Write(blob.Length);
                            w.Write(blob);
                        });
                        sent++;
                    }
                    break;
                }
                case (byte)Social.BuildSettings:
                {
                    // Settings apply only to the caller's own island. Allowed names are cleaned to
                    // 40 characters, empty ones are dropped, and the count read is capped at
                    // CommDescMax.
                    bool open = r.ReadBoolean(), guild = r.ReadBoolean();
                    int n = Math.Min(r.ReadInt32(), CommDescMax);
                    var allow = new List<string>();
                    for (int i = 0; i < n; i++)
                    {
                        string a = Clean(r.ReadString(), 40);
                        if (a.Length > 0) allow.Add(a);
                    }
                    // The allow list is replaced wholesale, not merged.
                    var bl = LoadBuild(IslandKeyOf(c));
                    bl.plot.ownerKey = Key(c);
                    bl.plot.ownerName = c.name;
                    bl.plot.open = open;
                    bl.plot.guild = guild;
                    bl.plot.allow.Clear();
                    bl.plot.allow.AddRange(allow);
                    MarkBuildDirty(bl);
                    break;
                }
                case (byte)Social.BuildOps:
                {
                    // A batch of edits from a subscribed client. Accepted ops
                    // go to every other subscriber; if any op is refused the
                    // sender gets the full plot back to resync.
                    string key = Clean(r.ReadString(), 120);
                    int count = r.ReadInt32();
                    // Counts outside 1–400 are dropped, and all ops are read before the
                    // subscription check below.
                    if (count <= 0 || count > 400) break;
                    var ops = new List<BuildOp>(count);
                    for (int i = 0; i < count; i++) ops.Add(BuildOp.Read(r));
                    // The sender must be subscribed to this exact plot; otherwise they get a
                    // reject with empty text.
                    if (!buildLive.TryGetValue(key, out var bl) || !bl.subs.Contains(c.id))
                    {
                        BuildReject(c, key, "");
                        break;
                    }
                    var p = bl.plot;
                    bool canBuild = CanBuildHere(c, p);
                    // A guest cannot build but may visit the island; guests are limited to op
                    // kinds 7 and 10.
                    bool guest = !canBuild && p.Island && CanVisit(c, p);
                    long now = BuildCore.Now();
                    var ok = new List<BuildOp>(count);
                    bool refused = false;
                    string why = null;
                    foreach (var op in ops)
                    {
                        bool allowed = canBuild || guest && (op.k == 7 || op.k == 10);
                        // Kind 9 is accepted only on an island, from its owner or a GM. Kind 13 is
                        // accepted only from a GM.
                        if (op.k == 9 && (!p.Island || p.ownerKey != Key(c) && !c.gm)) allowed = false;
                        if (!p.Island && op.k == 9) allowed = false;
                        if (op.k == 13 && !c.gm) allowed = false;
                        int invA = -1, invB = -1;
                        // EmpireOpOk runs only for ops still allowed and may return inventory
                        // indices. EmpireInvApply uses them only after p.Apply succeeds. why keeps
                        // the last reason given.
                        if (allowed && !EmpireOpOk(c, p, op, out invA, out invB, out var reason))
                        {
                            allowed = false;
                            why = reason;
                        }
                        // Ops apply in order, and one refusal does not stop later ops from being
                        // tried.
                        if (!allowed || !p.Apply(op, now)) refused = true;
                        else
                        {
                            if (invA >= 0 || invB >= 0) EmpireInvApply(c, p, invA, invB);
                            ok.Add(op);
                        }
                    }
                    // Accepted ops are relayed to logged-in subscribers other than the sender,
                    // along with the sender id and the same timestamp used for Apply.
                    if (ok.Count > 0)
                    {
                        MarkBuildDirty(bl);
                        uint from = c.id;
                        foreach (var id in bl.subs)
                            if (id != from && byId.TryGetValue(id, out var sc) && sc.loggedIn)
                                SendSocial(sc, (byte)Social.BuildOps, w =>
                                {
                                    w.Write(key);
                                    w.Write(from);
                                    w.Write(now);
                                    w.Write(ok.Count);
                                    foreach (var done in ok) done.Write(w);
                                });
                    }
                    if (refused && !string.IsNullOrEmpty(why)) BuildReject(c, key, why);
                    // The resent plot is flagged as a visit when the caller is on someone else's
                    // island.
                    if (refused) SendBuildData(c, bl, p.Island && p.ownerKey != Key(c));
                    break;
                }
            }
        }

        // ------------------------------------------------------------------
        //  Communities
        //
        //  One index file (communities.json) holds every community's name,
        //  description, color, members and topic count; each community's
        //  topics and posts live in their own file under communities/,
        //  loaded on first use.
        // ------------------------------------------------------------------
        string CommPath => Path.Combine(dataDir, "communities.json");
        string CommDir => Path.Combine(dataDir, "communities");
        string ForumPath(int id) => Path.Combine(CommDir, id + ".json");

        /// <summary>
        /// Loads once. Each record's set is rebuilt from members for membership checks, and nextId
        /// is raised past the highest stored id so new ids cannot collide.
        /// </summary>
        void EnsureCommunities()
        {
            if (comms != null) return;
            try
            {
                comms = File.Exists(CommPath)
                    ? JsonUtility.FromJson<CommStore>(File.ReadAllText(CommPath)) : null;
            }
            catch (Exception e) { Log("communities.json ilegível: " + e.Message); comms = null; }
            if (comms == null) comms = new CommStore();
            if (comms.list == null) comms.list = new List<CommRec>();
            foreach (var x in comms.list)
            {
                if (x.members == null) x.members = new List<string>();
                x.set = new HashSet<string>(x.members);
                if (x.id >= comms.nextId) comms.nextId = x.id + 1;
            }
            try { Directory.CreateDirectory(CommDir); }
            catch (Exception e) { Log("não deu para criar " + CommDir + ": " + e.Message); }
            Log(comms.list.Count + " comunidade(s) carregada(s).");
        }

        void SaveCommunities()
        {
            if (comms == null) return;
            // commsDirty is cleared after WriteAtomic is called.
            WriteAtomic(CommPath, JsonUtility.ToJson(comms, false), false);
            commsDirty = false;
        }

        // Mutations coalesce: a burst of changes writes once.
        void PollCommunities()
        {
            // This uses Time.realtimeSinceStartup, not SecNow, and the 15-second gap starts after
            // a save. If commFlushAt has passed, the first change saves on the next poll, and
            // changes within the following 15 seconds wait for it.
            if (!commsDirty || Time.realtimeSinceStartup < commFlushAt) return;
            commFlushAt = Time.realtimeSinceStartup + 15f;
            SaveCommunities();
        }

        void FlushCommunities() { if (commsDirty) SaveCommunities(); }

        // One file per community, loaded on first touch.
        CommForum Forum(int id)
        {
            // Cached forums return directly. A missing or unreadable file gives an empty forum,
            // and nextTopic is raised above the highest topic id found.
            if (commForums.TryGetValue(id, out var f)) return f;
            var path = ForumPath(id);
            try
            {
                f = File.Exists(path) ? JsonUtility.FromJson<CommForum>(File.ReadAllText(path)) : null;
            }
            catch (Exception e) { Log(path + " ilegível: " + e.Message); f = null; }
            if (f == null) f = new CommForum();
            if (f.topics == null) f.topics = new List<CommTopic>();
            foreach (var t in f.topics)
            {
                if (t.posts == null) t.posts = new List<CommPost>();
                if (t.id >= f.nextTopic) f.nextTopic = t.id + 1;
            }
            commForums[id] = f;
            return f;
        }

        void SaveForum(int id)
        {
            // Only a forum already loaded by Forum can be saved; other ids do nothing.
            if (!commForums.TryGetValue(id, out var f)) return;
            WriteAtomic(ForumPath(id), JsonUtility.ToJson(f, false), false);
        }

        CommRec CommById(int id)
        {
            // This is a linear scan by id, and EnsureCommunities must have loaded comms first.
            foreach (var x in comms.list) if (x.id == id) return x;
            return null;
        }

        CommRate RateOf(string key)
        {
            // A rate record is created on the first request for a key and kept in commRates
            // afterwards.
            if (!commRates.TryGetValue(key, out var r)) commRates[key] = r = new CommRate();
            return r;
        }

        // Keeps paragraph breaks (at most one blank line in a row and
        // fifteen line breaks in all) but drops every other control
        // character.
        static string CleanPost(string s, int max)
        {
            if (s == null) return "";
            // CRLF and lone CR become LF first, so every line break is counted the same way.
            s = s.Replace("\r\n", "\n").Replace("\r", "\n");
            var sb = new StringBuilder(Math.Min(s.Length, max));
            int n = 0, run = 0;
            foreach (var ch in s)
            {
                if (sb.Length >= max) break;
                if (ch == '\n')
                {
                    // run counts breaks that follow a break. For example, "a\n\n\nb" keeps two
                    // breaks and drops the third, giving "a\n\nb". max limits the cleaned output,
                    // not the input.
                    if (n < 15 && run < 1) { if (sb.Length > 0 && sb[sb.Length - 1] == '\n') run++; n++; sb.Append('\n'); }
                }
                else if (!char.IsControl(ch)) { run = 0; sb.Append(ch); }
            }
            // Trim also drops leading or trailing breaks left by the loop.
            return sb.ToString().Trim();
        }

        void CommError(Client c, string text)
        {
            SendSocial(c, (byte)Social.CommError, w => w.Write(text));
        }

        HashSet<string> OnlineKeys()
        {
            var s = new HashSet<string>();
            // Only logged-in clients with a name are included, keyed by Key.
            foreach (var cc in clients.Values)
                if (cc.loggedIn && !string.IsNullOrEmpty(cc.name)) s.Add(Key(cc));
            return s;
        }

        void SendCommList(Client c, string query, int page, bool mine)
        {
            var key = Key(c);
            query = (query ?? "").Trim();
            var idx = new List<CommRec>();
            foreach (var x in comms.list)
            {
                // With mine set, only communities the caller belongs to are listed. A query
                // matches a case-insensitive substring of the name or description.
                if (mine && !x.set.Contains(key)) continue;
                if (query.Length > 0 && x.name.IndexOf(query, StringComparison.OrdinalIgnoreCase) < 0 &&
                    (x.desc ?? "").IndexOf(query, StringComparison.OrdinalIgnoreCase) < 0) continue;
                idx.Add(x);
            }
            // More members sort first, and ties put the higher last value first.
            idx.Sort((a, b) => a.members.Count == b.members.Count ? b.last.CompareTo(a.last)
                                                                   : b.members.Count.CompareTo(a.members.Count));
            // pages is the ceiling of count/20, at least 1, and page is clamped into range. For
            // example, 45 results give 3 pages; a request for page 7 becomes page 2, starting at
            // 40 and sending 5 rows. An empty list gives 1 page and 0 rows.
            int pages = Math.Max(1, (idx.Count + 20 - 1) / 20);
            page = Mathf.Clamp(page, 0, pages - 1);
            int from = page * 20;
            int n = Math.Min(20, idx.Count - from);
            if (n < 0) n = 0;
            SendSocial(c, (byte)Social.CommList, w =>
            {
                w.Write(mine);
                w.Write((ushort)page);
                w.Write((ushort)pages);
                w.Write(idx.Count);
                w.Write((byte)n);
                for (int k = 0; k < n; k++)
                {
                    var x = idx[from + k];
                    w.Write(x.id);
                    w.Write(x.name);
                    w.Write(x.desc ?? "");
                    w.Write(x.color);
                    w.Write((byte)x.emblem);
                    w.Write(x.ownerName ?? "");
                    w.Write(x.members.Count);
                    w.Write(x.topics);
                    // Each row ends with whether the caller is a member of that community.
                    w.Write(x.set.Contains(key));
                }
            });
        }
    }
}
