/*
 * Admits queued TCP connections under capacity and per-IP limits, and rate-limits each client's
 * packets with token buckets and a decaying strike count. It also loads JSON stores with a .bak
 * fallback and runs a daily backup of the data directory on a background thread, which copies into
 * a dated folder and trims old ones. Shop orders are loaded lazily, and pending orders are polled
 * for payment. Guild and karaoke data are loaded and pushed to online members. Shared state
 * includes the clients and byId maps, the orders, guilds and karaoke stores, and backupRunning,
 * which PollBackup sets and RunBackup clears.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;



namespace SelvaNex
{
    public partial class WorldServer
    {
        /// <summary>
        /// Drains at most 200 queued sockets per call, so a burst of connects cannot stall one
        /// tick; the rest stay queued for the next call. Each socket is checked in order against
        /// the total cap, then the count of clients not yet logged in, then connections from its
        /// own IP.
        /// </summary>
        private void AcceptPending()
        {
            // n is tested before TryDequeue, so once the budget is spent no socket is taken off
            // the queue.
            int n = 200;
            while (n-- > 0 && pending.TryDequeue(out TcpClient tc))
            {
                string ip = IpOf(tc);
                // Counts are rebuilt for every socket, and sockets accepted earlier in this same
                // loop are already in clients, so they count too.
                int loggingIn = 0, sameIp = 0;
                foreach (var o in clients.Values)
                {
                    if (!o.loggedIn) loggingIn++;                 // ainda na tela de login/app
                    if (o.ip == ip) sameIp++;
                }

                string reject = null;
                // The hard cap sits 100 above maxPending; with maxPending 20, a socket arriving
                // when 120 clients exist is refused even if all of them are logged in.
                if (clients.Count >= 100 + maxPending) reject = "Servidor cheio. Tente de novo em alguns minutos.";
                else if (loggingIn >= maxPending) reject = MsgBusy;   // fila de gente que ainda não logou
                else if (sameIp >= maxConnPerIp && !IsExemptIp(ip))  // um IP segurando várias janelas
                    reject = MsgPerIp;
                if (reject != null)
                {
                    rejectedConns++;
                    RejectSocket(tc, reject);
                    continue;
                }
                TcpPeer peer;
                // Building the peer can throw; the raw socket is then closed and skipped before
                // any id is used up.
                try { peer = new TcpPeer(tc, inbox, sendQueueBytes, SendQueueCount, 5000, PreLoginFrame); }
                catch (Exception e) { Log("conexão descartada: " + e.Message); try { tc.Close(); } catch { } continue; }
                var c = new Client { peer = peer, id = nextId++, joined = Time.realtimeSinceStartup, ip = ip };
                // Peer, clients and byId are filled together, so a lookup by peer or by id reaches
                // the same Client.
                peer.id = c.id; clients[peer] = c; byId[c.id] = c;    // elas andam juntas daqui em diante
            }
        }
        /// <summary>
        /// Maps the second byte of a type-24 packet to one of the client's own buckets; many
        /// subtypes share socialWrite, and any subtype not listed falls to social.
        /// </summary>
        static TokenBucket SocialBucket(PacketLimits L, byte sub)
        {
            switch (sub)
            {
                case 2: case 56: return L.toName;
                case 18: return L.chat;
                case 21: return L.karaoke;
                case 63: return L.corrupt;
                case 41: case 42: return L.war;
                case 10: case 13: case 14: case 15: case 16: case 17: case 48: case 49: case 52: case 54: case 55: case 58: case 59:
                case 101: case 102: case 103: case 107: case 108: case 109: case 110: case 111:
                    return L.socialWrite;
                case 131: case 134: case 136: case 137: case 140: case 141:
                    return L.socialWrite;
                case 120: case 122: case 123: return L.build;
                case 126: return L.socialWrite;
                default: return L.social;
            }
        }
        /// <summary>
        /// Every packet pays one token from all and data.Length tokens from bytes; only if both
        /// pass does it pay one more from a bucket picked by the first byte. Types with no case pay
        /// only the two shared buckets.
        /// </summary>
        bool AllowPacket(Client c, byte[] data)
        {
            // Limits are created on the first packet a client sends.
            var L = c.lim ?? (c.lim = new PacketLimits());
            double now = SecNow;
            // The && short-circuits, so a packet refused by all is not charged against bytes.
            bool ok = L.all.Take(now, 1) && L.bytes.Take(now, data.Length);
            if (ok && data.Length > 0)
            {
                TokenBucket b = null;
                switch (data[0])
                {
                    case 22: b = L.broadcast; break;
                    case 20: b = L.relay; break;
                    case 7: b = L.chat; break;
                    case 5: b = L.app; break;
                    case 16: b = L.claims; break;
                    case 8: b = L.save; break;
                    case 19: b = L.del; break;
                    // A type-24 packet with no second byte gets no extra bucket.
                    case 24: b = data.Length > 1 ? SocialBucket(L, data[1]) : null; break;
                }
                if (b != null) ok = b.Take(now, 1);
            }
            if (ok) return true;
            // Strikes decay by 2 per second since the last refusal, floored at zero, then one is
            // added. With 10 strikes and the last refusal 3 s ago: max(0, 10 - 6) + 1 = 5.
            // Reaching 300 needs refusals faster than two per second, kept up.
            L.strikes = Math.Max(0, L.strikes - (now - L.strikeAt) * 2) + 1;
            L.strikeAt = now;
            if (L.strikes >= 300)
            {
                Log("[segurança] " + c.user + " (" + c.peer.remote + ") desconectado por excesso de mensagens (tipo " + (data.Length > 0 ? data[0].ToString() : "?") + ")");
                // The message is queued before Drop so the client can learn why it was cut.
                c.peer.Send(WorldProto.Build(14, w => w.Write(MsgFlood)));
                Drop(c);
            }
            return false;
        }

        /// <summary>
        /// Keeps the five newest deleted-save files of a user and deletes the rest, newest first by
        /// the tick suffix. A failed delete is logged and the loop goes on; errors such as a
        /// missing saves folder are logged by the outer catch.
        /// </summary>
        private void PruneDeleted(string user)
        {
            if (string.IsNullOrEmpty(user)) return;
            try
            {
                string[] old = Directory.GetFiles(Path.Combine(dataDir, "saves"), UserKey(user) + ".world*.apagado-*");
                if (old.Length <= 5) return;
                // A file whose suffix does not parse gets 0, sorts last and is among the first
                // deleted.
                Array.Sort(old, (a, b) => DeletedTicks(b).CompareTo(DeletedTicks(a)));
                for (int i = 5; i < old.Length; i++)
                {
                    try { File.Delete(old[i]); }
                    catch (Exception e) { Log("não deu para apagar " + old[i] + ": " + e.Message); }
                }
            }
            catch (Exception e) { Log("limpeza de personagens apagados de " + user + ": " + e.Message); }
        }

        private static long DeletedTicks(string f)
        {
            // 9 is the length of ".apagado-", so the substring starts right after it.
            int i = f.LastIndexOf(".apagado-", StringComparison.Ordinal);
            // NumberStyles.None accepts digits only; a suffix such as "123.x" fails and yields 0.
            return i >= 0 && long.TryParse(f.Substring(i + 9), NumberStyles.None, CultureInfo.InvariantCulture, out long n) ? n : 0;
        }

        /// <summary>
        /// Reports failure through err and a null result instead of throwing, keeping empty text,
        /// JSON that parses to null, and read or parse exceptions apart.
        /// </summary>
        private static T TryParseJson<T>(string path, out string err) where T : class
        {
            err = null;
            try
            {
                string text = File.ReadAllText(path);
                if (string.IsNullOrWhiteSpace(text)) { err = "arquivo vazio"; return null; }
                T v = JsonUtility.FromJson<T>(text);
                if (v == null) { err = "JSON vazio"; return null; }
                return v;
            }
            catch (Exception e) { err = e.Message; return null; }
        }

        /// <summary>
        /// Tries the main file, then path + ".bak". It returns null silently when neither exists.
        /// When both fail it throws if fatal, otherwise logs and returns null. The main file is
        /// never overwritten here; when it is bad it is only copied aside.
        /// </summary>
        private static T LoadJsonSafe<T>(string path, bool fatal) where T : class
        {
            string bak = path + ".bak", name = Path.GetFileName(path);
            bool hasMain = File.Exists(path), hasBak = File.Exists(bak);
            if (!hasMain && !hasBak) return null;
            // The default stays when the main file is absent, so the final message still reads
            // correctly.
            string eMain = "não existe";
            if (hasMain)
            {
                T v = TryParseJson<T>(path, out eMain);
                if (v != null) return v;
                Log("ATENÇÃO: " + name + " ilegível (" + eMain + "). Tentando a cópia " + name + ".bak...");
            }
            else
            {
                Log("ATENÇÃO: " + name + " não existe, mas " + name + ".bak sim. Usando a cópia.");
            }
            string eBak = "não existe";
            if (hasBak)
            {
                T v = TryParseJson<T>(bak, out eBak);
                if (v != null)
                {
                    if (hasMain) KeepCorrupt(path);
                    Log(name + " recuperado da cópia " + name + ".bak.");
                    return v;
                }
            }
            string msg = name + " e " + name + ".bak estão ilegíveis (" + eMain + " / " + eBak + ")";
            // A fatal failure throws before the bad main file is copied aside.
            if (fatal) throw new Exception(msg);
            Log("ATENÇÃO: " + msg + ". Começando vazio; o arquivo estragado foi guardado como .corrompido.");
            if (hasMain) KeepCorrupt(path);
            return null;
        }

        private static void KeepCorrupt(string path)
        {
            // Overwrite is false; if a copy with the same tick suffix already exists, the copy
            // throws and this is only logged.
            try { File.Copy(path, path + ".corrompido-" + DateTime.UtcNow.Ticks, false); }
            catch (Exception e) { Log("não deu para guardar a cópia estragada de " + path + ": " + e.Message); }
        }

        /// <summary>
        /// The folder comes from -backups or dataDir/backups, made absolute. The next run is timed
        /// from the newest dated folder: last run 6 h ago gives 18 h from now; 24 h or more, or
        /// none (MinValue), gives 20 s.
        /// </summary>
        private void InitBackup()
        {
            backupDir = Path.GetFullPath(ArgStr("-backups", Path.Combine(dataDir, "backups")));
            DateTime last = LastBackupUtc();
            double done = (DateTime.UtcNow - last).TotalHours;
            backupNextAt = done >= 24
                ? SecNow + 20.0                       // faz tempo que não roda (ou é a 1ª vez): logo depois de abrir
                : SecNow + (24 - done) * 3600.0;      // acabou de rodar: espera daqui a 24h
        }
        private DateTime LastBackupUtc()
        {
            // MinValue is returned when the folder is missing, holds no dated folder, or any IO
            // error occurs, and the caller treats that as overdue.
            DateTime best = DateTime.MinValue;
            try
            {
                if (!Directory.Exists(backupDir)) return best;
                foreach (string d in Directory.GetDirectories(backupDir))
                    if (IsBackupName(Path.GetFileName(d)))
                    {
                        DateTime t = Directory.GetLastWriteTimeUtc(d);
                        if (t > best) best = t;
                    }
            }
            catch { }
            return best;
        }
        private static bool IsBackupName(string n)
        {
            // Only names of exactly ten characters that parse as yyyy-MM-dd count, so "<date>.tmp"
            // and other folders are ignored.
            return n != null && n.Length == 10
                && DateTime.TryParseExact(n, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime _);
        }
        private void PollBackup(double now)
        {
            // backupRunning keeps runs from overlapping.
            if (backupRunning || now < backupNextAt || string.IsNullOrEmpty(backupDir)) return;
            // The next time is set a day ahead before the thread starts, so a failed run is not
            // retried until then.
            backupNextAt = now + 86400;
            backupRunning = true;
            // Paths are copied into locals so the thread works on the values taken now.
            string src = dataDir, dst = backupDir;
            var t = new Thread(() => RunBackup(src, dst));
            // A background thread does not keep the process alive at exit.
            t.IsBackground = true;
            t.Name = "DrazilandBackup";
            t.Start();
        }
        /// <summary>
        /// Copies into "&lt;date&gt;.tmp", then moves it to the dated name, so a half-done copy
        /// never carries a name IsBackupName accepts. A second run on the same UTC day replaces
        /// that day's folder.
        /// </summary>
        private void RunBackup(string src, string dstRoot)
        {
            try
            {
                var t0 = DateTime.UtcNow;
                Directory.CreateDirectory(dstRoot);
                string name = t0.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                string final = Path.Combine(dstRoot, name);
                string tmp = final + ".tmp";
                if (Directory.Exists(tmp)) Directory.Delete(tmp, true);

                // The trailing separator makes the prefix test match whole folder names, so
                // "/data/" does not match "/data2/x".
                string srcF = Path.GetFullPath(src).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                string dstF = Path.GetFullPath(dstRoot).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                int copied = 0, failed = 0; long bytes = 0;
                foreach (string f in Directory.GetFiles(src, "*", SearchOption.AllDirectories))
                {
                    string fp = Path.GetFullPath(f);
                    // Skips the backup folder when it lies inside the data folder, so backups are
                    // not copied into themselves.
                    if (fp.StartsWith(dstF, StringComparison.Ordinal)) continue;   // não entra no backup de novo
                    string fn = Path.GetFileName(fp);
                    if (!fp.StartsWith(srcF, StringComparison.Ordinal)) continue;
                    if (fn.EndsWith(".tmp", StringComparison.Ordinal) || fn.EndsWith(".bak", StringComparison.Ordinal)) continue;
                    bool skip = false; foreach (string s in BackupSkip) if (string.Equals(fn, s, StringComparison.OrdinalIgnoreCase)) { skip = true; break; }
                    if (skip) continue;

                    string rel = fp.Substring(srcF.Length), to = Path.Combine(tmp, rel);
                    Directory.CreateDirectory(Path.GetDirectoryName(to));
                    bool ok = false;
                    // Up to three tries, 50 ms apart, for files that are busy while the game
                    // writes them.
                    for (int attempt = 0; attempt < 3 && !ok; attempt++)
                    {
                        try { File.Copy(fp, to, true); ok = true; bytes += new FileInfo(to).Length; }
                        catch { Thread.Sleep(50); }
                    }
                    // A file that vanished during the run is not counted as failed.
                    if (ok) copied++; else if (File.Exists(fp)) failed++;
                }
                if (Directory.Exists(final)) Directory.Delete(final, true);
                Directory.Move(tmp, final);
                var dirs = new List<string>();
                foreach (string d in Directory.GetDirectories(dstRoot))
                    if (IsBackupName(Path.GetFileName(d))) dirs.Add(d);
                dirs.Sort(StringComparer.Ordinal);                  // AAAA-MM-DD ordena por data
                // Deletes from the oldest until KeepBackups folders remain; with fewer folders the
                // loop does not run.
                for (int k = 0; k < dirs.Count - KeepBackups; k++)
                    try { Directory.Delete(dirs[k], true); }
                    catch (Exception e) { Log("[backup] não deu para apagar " + dirs[k] + ": " + e.Message); }
                Log("[backup] " + copied + " arquivo(s), " + (bytes / 1024) + " KB em " + final
                    + " (" + (DateTime.UtcNow - t0).TotalSeconds.ToString("0.0", CultureInfo.InvariantCulture) + " s)"
                    + (failed > 0 ? "  •  " + failed + " arquivo(s) não copiados" : ""));
            }
            catch (Exception e)
            {
                Log("[backup] FALHOU: " + e.Message);                // a cópia é melhor-esforço, nunca derruba o jogo
            }
            finally { backupRunning = false; }
        }

        string OrdersPath { get { return Path.Combine(dataDir, "purchases.json"); } }
        /// <summary>
        /// orders being null means the shop is not loaded yet. A missing or unreadable
        /// purchases.json gives an empty store. pix is set only here, so PollShop does nothing
        /// until the shop is first used.
        /// </summary>
        void EnsureShop()
        {
            if (orders != null) return;
            orders = LoadJsonSafe<OrderStore>(OrdersPath, false) ?? new OrderStore();
            if (orders.list == null) orders.list = new List<OrderRec>();
            pix = new TestPix();
            Log("Loja: provedor PIX = " + pix.Name + (pix.Test ? " (sem dinheiro de verdade)" : ""));
        }
        void SaveOrders() { WriteAtomic(OrdersPath, JsonUtility.ToJson(orders, true), true); }
        /// <summary>
        /// Returns each item once, from orders marked "pago" for the account (case-insensitive);
        /// when Pay.Real is set, orders with mode "teste" are ignored.
        /// </summary>
        List<string> OwnedOf(string user)
        {
            var r = new List<string>();
            bool realMode = Pay.Real;
            foreach (var o in orders.list)
            {
                if (realMode && o.mode == "teste") continue;
                if (o.status == "pago" && string.Equals(o.user, user, StringComparison.OrdinalIgnoreCase) && !r.Contains(o.item)) r.Add(o.item);
            }
            return r;
        }
        void SendShopOwned(Client c)
        {
            EnsureShop();
            var owned = OwnedOf(c.user);
            // The owned count goes out as one byte, then the item names, then the test flag.
            SendSocial(c, 32, w => { w.Write((byte)owned.Count); foreach (string s in owned) w.Write(s); w.Write(pix.Test); });
        }
        void HandleShop(Client c, byte sub, BinaryReader r)
        {
            EnsureShop();
            switch (sub)
            {
                case 32: SendShopOwned(c); break;
                case 30:
                    {
                        string item = Clean(r.ReadString(), 24);
                        if (pix.Test) { ShopError(c, "A loja abre em breve."); break; }
                        KeyValuePair<string, int> cat;
                        if (!ShopCatalog.TryGetValue(item, out cat)) { ShopError(c, "Item não encontrado."); break; }
                        if (OwnedOf(c.user).Contains(item)) { ShopError(c, "Você já tem este item."); break; }
                        long now = DateTime.UtcNow.Ticks;
                        // Reuses a pending order for the same account, item and provider if
                        // younger than 30 minutes, so a repeated request does not create a new
                        // charge.
                        OrderRec o = orders.list.Find(x => x.status == "pendente" && x.item == item && string.Equals(x.user, c.user, StringComparison.OrdinalIgnoreCase)
                            && now - x.created < TimeSpan.FromMinutes(30).Ticks && x.provider == pix.Name);
                        if (o == null)
                        {
                            // The id is the first 12 hex digits of a new Guid, in upper case.
                            o = new OrderRec { id = Guid.NewGuid().ToString("N").Substring(0, 12).ToUpperInvariant(), user = c.user, item = item, cents = cat.Value, created = now, provider = pix.Name };
                            string txt, provId, err;
                            // If the provider refuses, nothing is stored or saved.
                            if (!pix.Create(o, out txt, out provId, out err)) { ShopError(c, err ?? "Não foi possível criar a cobrança."); break; }
                            o.pix = txt; o.providerId = provId;
                            orders.list.Add(o);
                            SaveOrders();
                            Log("[loja] pedido " + o.id + "  " + c.user + "  " + item + "  R$ " + (o.cents / 100f).ToString("0.00"));
                        }
                        var oo = o;
                        SendSocial(c, 31, w => { w.Write(oo.id); w.Write(oo.item); w.Write(cat.Key); w.Write(oo.cents); w.Write(oo.pix ?? ""); w.Write(pix.Test); });
                        break;
                    }
                case 34:
                    {
                        string id = Clean(r.ReadString(), 24);
                    }
                    break;
            }
        }
        void ShopError(Client c, string msg) { SendSocial(c, 35, w => w.Write(msg)); }
        /// <summary>
        /// Saves the paid state, grants the founder key when that is the item, then notifies every
        /// logged-in session of the account and resends its owned list.
        /// </summary>
        void MarkPaid(OrderRec o)
        {
            o.status = "pago"; o.paidAt = DateTime.UtcNow.Ticks;
            SaveOrders();
            Log("[loja] PAGO " + o.id + "  " + o.user + "  " + o.item);
            if (o.item == "founder") GrantFounderKey(o.user);
            foreach (Client c in clients.Values)
                if (c.loggedIn && string.Equals(c.user, o.user, StringComparison.OrdinalIgnoreCase))
                {
                    string item = o.item;
                    SendSocial(c, 33, w => w.Write(item));
                    // Key is granted to the account's characters; hand it to THIS one now (no re-login needed)
                    if (item == "founder")
                        SendSocial(c, 45, w => { w.Write(-1); w.Write(""); });
                    SendShopOwned(c);
                }
        }
        void PollShop()
        {
            // Runs only with a loaded, non-test provider, and at most once every 10 s.
            if (orders == null || pix == null || pix.Test) return;
            if (Time.realtimeSinceStartup < shopPollAt) return;
            shopPollAt = Time.realtimeSinceStartup + 10;
            long now = DateTime.UtcNow.Ticks;
            // ToArray iterates a snapshot of the list.
            foreach (var o in orders.list.ToArray())
            {
                if (o.status != "pendente") continue;
                // Orders pending over 24 h are cancelled without asking the provider.
                if (now - o.created > TimeSpan.FromHours(24).Ticks) { o.status = "cancelado"; SaveOrders(); continue; }
                // Check result 1 marks paid, 2 cancels, and any other value leaves the order
                // pending.
                int n = pix.Check(o);
                if (n == 1) MarkPaid(o);
                else if (n == 2) { o.status = "cancelado"; SaveOrders(); }
            }
        }
        string KaraPath { get { return Path.Combine(dataDir, "karaoke.json"); } }
        /// <summary>
        /// A missing file or read error gives an empty store; list is non-null afterwards.
        /// </summary>
        void LoadKaraoke()
        {
            try { karaoke = File.Exists(KaraPath) ? JsonUtility.FromJson<KaraStore>(File.ReadAllText(KaraPath)) : new KaraStore(); }
            catch (Exception e) { Log("karaoke.json ilegível: " + e.Message); karaoke = new KaraStore(); }
            if (karaoke == null) karaoke = new KaraStore();
            if (karaoke.list == null) karaoke.list = new List<KaraRec>();
        }
        void WriteKaraTop(BinaryWriter w)
        {
            // Sorts a copy by score, highest first, then writes at most ten entries, with song and
            // diff as single bytes.
            var l = new List<KaraRec>(karaoke.list); l.Sort((a, b) => b.score.CompareTo(a.score));
            int n = Mathf.Min(10, l.Count);
            w.Write((byte)n);
            for (int i = 0; i < n; i++) { w.Write(l[i].name ?? ""); w.Write(l[i].score); w.Write((byte)l[i].song); w.Write((byte)l[i].diff); }
        }
        string GuildPath { get { return Path.Combine(dataDir, "guilds.json"); } }
        void LoadGuilds()
        {
            try { guilds = File.Exists(GuildPath) ? JsonUtility.FromJson<GuildStore>(File.ReadAllText(GuildPath)) : new GuildStore(); }
            catch (Exception e) { Log("guilds.json ilegível: " + e.Message); guilds = new GuildStore(); }
            if (guilds == null) guilds = new GuildStore();
            if (guilds.list == null) guilds.list = new List<GuildRec>();
            // Fills null member and officer lists so NormalizeGuildExt and the Contains scans can
            // rely on them.
            foreach (var g in guilds.list) { if (g.members == null) g.members = new List<string>(); if (g.officers == null) g.officers = new List<string>(); }
            NormalizeGuildExt();
            Log(guilds.list.Count + " guilda(s) carregada(s).");
            LoadKaraoke();
        }
        void SaveGuilds() { WriteAtomic(GuildPath, JsonUtility.ToJson(guilds, true), false); }
        /// <summary>
        /// The account is lower-cased and the character name kept as is: account "Xy" with
        /// character "Zed" gives "xy|Zed".
        /// </summary>
        static string Key(Client c) { return (c.user ?? "").ToLowerInvariant() + "|" + c.name; }
        /// <summary>
        /// Splits at the first '|'; a key with no '|' is returned whole.
        /// </summary>
        static string NameOfKey(string key) { int i = key.IndexOf('|'); return i < 0 ? key : key.Substring(i + 1); }
        GuildRec GuildOf(string key)
        {
            // Returns the first guild whose members hold the exact, case-sensitive key.
            foreach (var g in guilds.list) if (g.members.Contains(key)) return g;
            return null;
        }
        GuildRec GuildNamed(string name)
        {
            foreach (var g in guilds.list) if (string.Equals(g.name, name, StringComparison.OrdinalIgnoreCase)) return g;
            return null;
        }
        Client OnlineByKey(string key)
        {
            // Sessions without a character name are skipped, so they never match a key.
            foreach (var c in clients.Values) if (c.loggedIn && !string.IsNullOrEmpty(c.name) && Key(c) == key) return c;
            return null;
        }
        Client OnlineByName(string name)
        {
            foreach (var c in clients.Values) if (c.loggedIn && string.Equals(c.name, name, StringComparison.OrdinalIgnoreCase)) return c;
            return null;
        }
        void SendSocial(Client c, byte sub, Action<BinaryWriter> write)
        {
            if (c == null) return;
            // Wraps the payload in packet type 25 with sub as its first byte; a null write sends
            // sub alone.
            c.peer.Send(WorldProto.Build(25, w => { w.Write(sub); if (write != null) write(w); }));
        }
        void GuildError(Client c, string text) { SendSocial(c, 20, w => w.Write(text)); }
        void WriteGuild(BinaryWriter w, GuildRec g, string viewer = null)
        {
            w.Write(g.name); w.Write(g.tag); w.Write(g.colA); w.Write(g.colB); w.Write((byte)g.emblem);
            w.Write(NameOfKey(g.leader));
            w.Write(g.members.Count);
            foreach (string m in g.members)
            {
                w.Write(NameOfKey(m));
                // Rank byte: 2 for the leader, 1 when RankOf is at least 1, otherwise 0.
                w.Write((byte)(m == g.leader ? 2 : (RankOf(g, m) >= 1 ? 1 : 0)));
                w.Write(OnlineByKey(m) != null);
            }
            WriteGuildExt(w, g, viewer);
        }

        void PushGuild(GuildRec g)
        {
            // Each online member gets its own copy with its key as viewer, so WriteGuildExt can
            // shape the data per member.
            foreach (string m in g.members)
            {
                var oc = OnlineByKey(m);
                if (oc != null) SendSocial(oc, 11, w => WriteGuild(w, g, m));
            }
        }
        void OnCharacterKnown(Client c)
        {
            var g = GuildOf(Key(c));
            // A character with no guild gets sub 12 with no payload.
            if (g == null) { SendSocial(c, 12, null); return; }
            PushGuild(g);
        }
        void OnCharacterGone(Client c)
        {
            // Returns early when guilds are not loaded or the client has no character.
            if (guilds == null || string.IsNullOrEmpty(c.name)) return;
            string key = Key(c);
            var g = GuildOf(key); if (g == null) return;
            foreach (string m in g.members)
            {
                if (m == key) continue;
                var oc = OnlineByKey(m);
                if (oc != null) SendSocial(oc, 11, w => WriteGuild(w, g, m));
            }
        }
    }
}
