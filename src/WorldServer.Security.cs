/*
 * Hashes and checks passwords on background worker threads, tracks failed logins per IP and per
 * account with lockouts that grow longer, reads the list of exempt IPs, turns away sockets before
 * they become clients, and reduces user names to a comparable key. Hash jobs go through the
 * bounded hashJobs queue to the workers, and their callbacks come back through secMain, which
 * PollSecurity drains on the main thread. ipFails and accFails share one lock, so the site's HTTP
 * thread and the main thread can both record failures. InitSecurity must run before SubmitHash can
 * accept jobs, and StopSecurity lets the workers finish.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace SelvaNex
{
    // =====================================================================
    //  Segurança: hash de senha (PBKDF2) fora da thread principal, bloqueio
    //  escalonado de tentativas erradas, IPs isentos e nomes de usuário.
    // =====================================================================
    public partial class WorldServer
    {
        /// <summary>
        /// Bounds the pending hash jobs. When 64 are waiting, TryAdd fails at once and SubmitHash
        /// returns false instead of blocking the caller.
        /// </summary>
        const int HashQueueMax = 64;
        const int HashWorkers = 2;
        Thread[] hashThreads;

        /// <summary>
        /// Builds DummySalt once for the timing-equalising hashes, and merges the GM and admin user
        /// lists into the reserved names.
        /// </summary>
        static WorldServer()
        {
            secClock = Stopwatch.StartNew();
            DummySalt = new byte[PbkdfSaltLen];
            RandomNumberGenerator.Fill(DummySalt);
            var reserved = new List<string> { "admin", "adm", "administrador", "moderador", "moderadora", "gm",
                "staff", "suporte", "servidor", "sistema", "dono", "draziland" };
            reserved.AddRange(GmUsers);
            reserved.AddRange(AdminUsers);
            ReservedUsers = reserved.ToArray();
            // pagamentos.json guarda as credenciais dos bancos: não vai para as cópias.
            BackupSkip = new[] { "pagamentos.json" };
            ShopCatalog = new Dictionary<string, KeyValuePair<string, int>>
            {
                { "founder", new KeyValuePair<string, int>("Pacote de Fundador", 4990) },
                { "pass1", new KeyValuePair<string, int>("Passe Premium  ·  Temporada 1", 1990) },
            };
        }

        /// <summary>Relógio monotônico do servidor, em segundos (vale em qualquer thread).</summary>
        static double SecNow => secClock.Elapsed.TotalSeconds;

        void InitSecurity()
        {
            hashJobs = new BlockingCollection<HashJob>(HashQueueMax);
            hashThreads = new Thread[HashWorkers];
            for (int i = 0; i < HashWorkers; i++)
            {
                // Each thread captures the collection that exists now, so it keeps consuming that
                // queue even if the field is later replaced.
                var q = hashJobs;
                hashThreads[i] = new Thread(() => HashLoop(q)) { IsBackground = true, Name = "DrazilandHash" };
                hashThreads[i].Start();
            }
            ReadExemptIps();
            InitBackup();
        }

        void StopSecurity()
        {
            // CompleteAdding makes GetConsumingEnumerable end once the queue is drained, so the
            // workers leave their loops.
            try { hashJobs?.CompleteAdding(); } catch { }
        }

        void PollSecurity()
        {
            // Respostas do hash voltam para a thread principal por aqui.
            for (int n = 0; n < 200 && secMain.TryDequeue(out var a); n++)
            {
                // At most 200 callbacks run per poll, so a burst cannot stall the main loop. A
                // throwing callback is logged, and the ones after it still run.
                try { a(); }
                catch (Exception e) { Log("segurança: " + e.Message); }
            }
            double now = SecNow;
            // Pruning runs at most once every 60 s. Both dictionaries are pruned under the ipFails
            // lock, the same lock every other reader and writer takes.
            if (now >= secPruneAt)
            {
                secPruneAt = now + 60;
                lock (ipFails) { PruneFails(ipFails, now); PruneFails(accFails, now); }
            }
            if (now - exemptReadAt > 60) ReadExemptIps();
            PollBackup(now);
        }

        /// <summary>
        /// An entry is dropped only when its lock has expired, its last failure is older than
        /// FailForget and its last lockout is older than LockoutForget, so the lockout escalation
        /// is not forgotten early. Keys are gathered first because removing entries while
        /// enumerating a Dictionary throws.
        /// </summary>
        static void PruneFails(Dictionary<string, FailRec> d, double now)
        {
            List<string> old = null;
            foreach (var kv in d)
                if (kv.Value.lockUntil <= now && now - kv.Value.last > FailForget && now - kv.Value.lockAt > LockoutForget)
                    (old ?? (old = new List<string>())).Add(kv.Key);
            if (old != null) foreach (var k in old) d.Remove(k);
        }

        // ips_isentos.txt: um IP por linha (ex.: a máquina dos bots de teste); sem quota nem bloqueio.
        void ReadExemptIps()
        {
            // The timestamp is set before reading, so an unreadable file is also retried only
            // after 60 s.
            exemptReadAt = SecNow;
            var list = new List<string>();
            try
            {
                var f = Path.Combine(dataDir, "ips_isentos.txt");
                if (File.Exists(f))
                    foreach (var l in File.ReadAllLines(f))
                    {
                        string s = l.Trim();
                        if (s.Length > 0 && !s.StartsWith("#")) list.Add(s);
                    }
            }
            catch (Exception e) { Log("ips_isentos.txt ilegível: " + e.Message); }
            // The whole array is swapped at once, so IsExemptIp never sees a half-built list.
            exemptIps = list.ToArray();
        }

        bool IsExemptIp(string ip) => !string.IsNullOrEmpty(ip) && Array.IndexOf(exemptIps, ip) >= 0;

        static string IpOf(TcpClient tc)
        {
            try
            {
                var ep = tc.Client.RemoteEndPoint as IPEndPoint;
                if (ep == null) return "?";
                var ip = ep.Address;
                // IPv4-mapped IPv6 addresses are reduced to plain IPv4, so the same client gives
                // the same key in the exempt list and in ipFails.
                if (ip.IsIPv4MappedToIPv6) ip = ip.MapToIPv4();
                return ip.ToString();
            }
            catch { return "?"; }
        }

        /// <summary>Recusa uma conexão antes de virar cliente: manda o motivo como um login
        /// recusado e fecha (fora da thread principal).</summary>
        void RejectSocket(TcpClient tc, string reason)
        {
            // The fields are laid out like a refused login: false, the reason, a zero uint, two
            // empty strings and an int zero.
            byte[] msg = WorldProto.Build(P.LoginResult, w =>
            {
                w.Write(false); w.Write(reason ?? ""); w.Write(0U); w.Write(""); w.Write(""); w.Write(0);
            });
            // The blocking writes and the one-second sleep run on the thread pool, so they never
            // hold up the main thread.
            ThreadPool.QueueUserWorkItem(_ =>
            {
                try
                {
                    tc.SendTimeout = 2000;
                    var s = tc.GetStream();
                    // The length prefix is 4 bytes, in the machine's byte order as given by
                    // BitConverter.
                    s.Write(BitConverter.GetBytes(msg.Length), 0, 4);
                    s.Write(msg, 0, msg.Length);
                    s.Flush();
                    // Shutting down the send side and then waiting a second gives the client time
                    // to read the reason before Close.
                    tc.Client.Shutdown(SocketShutdown.Send);
                    Thread.Sleep(1000);
                }
                catch { }
                try { tc.Close(); } catch { }
            });
        }

        // ------------------------------------------------------------ hash de senha

        bool SubmitHash(HashJob job)
        {
            // Returns false if security is not initialised, if the queue is full, or after
            // CompleteAdding, when TryAdd throws InvalidOperationException.
            try { return hashJobs != null && hashJobs.TryAdd(job); }
            catch (InvalidOperationException) { return false; }   // já desligando
        }

        void HashLoop(BlockingCollection<HashJob> q)
        {
            try
            {
                foreach (var job in q.GetConsumingEnumerable())
                {
                    // A failing hash still reaches its callback, with ok false and the exception
                    // message in error.
                    try { RunHash(job); }
                    catch (Exception e) { job.ok = false; job.result = null; job.error = e.Message; }
                    var j = job;
                    // The callback runs on the main thread later, when PollSecurity dequeues it.
                    secMain.Enqueue(() => j.done?.Invoke(j));
                }
            }
            catch (ObjectDisposedException) { }
        }

        /// <summary>Formato novo: "pbkdf2$iterações$sal$hash" (base64) sobre Hash("", senha), com o salt da
        /// conta vazio. Formato antigo: SHA-256 com o salt da conta (Hash).</summary>
        static void RunHash(HashJob j)
        {
            string pass = j.pass ?? "";
            // There are four cases, in order: creating a new hash, an unknown account, an old
            // salted SHA-256 hash, and the new PBKDF2 format.
            if (j.create)
            {
                j.result = NewPbkdf(pass);
                j.ok = true;
                return;
            }
            // An unknown account still pays for a full PBKDF2, so its answer takes about as long
            // as a real check.
            if (string.IsNullOrEmpty(j.stored))
            {
                // Conta que não existe: faz a mesma conta para levar o mesmo tempo.
                Pbkdf(pass, DummySalt, PbkdfIter, PbkdfLen);
                j.ok = false;
                return;
            }
            // On a match with the old format, result carries a new PBKDF2 string for the caller to
            // store. A mismatch also runs the dummy PBKDF2, to keep the time the same.
            if (!string.IsNullOrEmpty(j.salt))
            {
                j.ok = SameText(Hash(j.salt, pass), j.stored);
                j.result = j.ok ? NewPbkdf(pass) : null;
                if (!j.ok) Pbkdf(pass, DummySalt, PbkdfIter, PbkdfLen);
                return;
            }
            // A null result means stored is in neither format. The exception is caught in HashLoop
            // and reported as error.
            bool? ok = PbkdfMatches(Hash("", pass), j.stored);
            if (ok == null) throw new FormatException("hash salvo em formato desconhecido");
            j.ok = ok.Value;
        }

        /// <summary>Confere o formato novo contra Hash(salt vazio, senha): é o que o site calcula para
        /// essas contas (Account.VerifyPassword). null = stored não está no formato novo.</summary>
        internal static bool? PbkdfMatches(string computed, string stored)
        {
            var parts = (stored ?? "").Split('$');
            // stored needs exactly four parts split on '$': the tag, a positive iteration count,
            // the salt and the hash. Otherwise the method returns null. Bad base64 in the last two
            // parts makes Convert throw FormatException.
            if (parts.Length != 4 || parts[0] != PbkdfTag || !int.TryParse(parts[1], out int iter) || iter <= 0) return null;
            byte[] want = Convert.FromBase64String(parts[3]);
            // The key is derived at the stored hash's length, so hashes of any length can be
            // checked. FixedTimeEquals avoids leaking, through timing, how many leading bytes
            // match.
            return CryptographicOperations.FixedTimeEquals(Pbkdf(computed ?? "", Convert.FromBase64String(parts[2]), iter, want.Length), want);
        }

        static string NewPbkdf(string pass)
        {
            byte[] salt = new byte[PbkdfSaltLen];
            RandomNumberGenerator.Fill(salt);
            // PBKDF2 runs over Hash("", pass) and not the raw password, which is the same input
            // PbkdfMatches feeds in.
            byte[] h = Pbkdf(Hash("", pass), salt, PbkdfIter, PbkdfLen);
            return PbkdfTag + "$" + PbkdfIter + "$" + Convert.ToBase64String(salt) + "$" + Convert.ToBase64String(h);
        }

        static bool SameText(string a, string b)
        {
            if (a == null || b == null) return false;
            // FixedTimeEquals also returns false when the UTF-8 lengths differ.
            return CryptographicOperations.FixedTimeEquals(Encoding.UTF8.GetBytes(a), Encoding.UTF8.GetBytes(b));
        }

        /// <summary>PBKDF2-HMAC-SHA256. Se a implementação nativa falhar na máquina, segue com a
        /// mesma conta feita à mão sobre HMACSHA256.</summary>
        static byte[] Pbkdf(string pass, byte[] salt, int iter, int len)
        {
            byte[] pw = Encoding.UTF8.GetBytes(pass);
            // nativeKdfBroken is static, so after one failure every later call in the process goes
            // straight to the managed loop.
            if (!nativeKdfBroken)
            {
                try { return Rfc2898DeriveBytes.Pbkdf2(pw, salt, iter, HashAlgorithmName.SHA256, len); }
                catch (Exception e) when (e is PlatformNotSupportedException || e is CryptographicException)
                {
                    nativeKdfBroken = true;
                    Log("PBKDF2 nativo indisponível (" + e.Message + "); usando a versão gerenciada");
                }
            }
            // Each output block b is made from HMAC(salt followed by b in 4 big-endian bytes),
            // chained iter times, with every round XORed into t. With SHA-256's 32-byte output,
            // len 32 needs one block; len 40 takes all 32 bytes of block 1 and then 8 bytes of
            // block 2.
            var outp = new byte[len];
            using (var mac = new HMACSHA256(pw))
            {
                var block = new byte[salt.Length + 4];
                Buffer.BlockCopy(salt, 0, block, 0, salt.Length);
                for (int b = 1, done = 0; done < len; b++)
                {
                    block[salt.Length] = (byte)(b >> 24); block[salt.Length + 1] = (byte)(b >> 16);
                    block[salt.Length + 2] = (byte)(b >> 8); block[salt.Length + 3] = (byte)b;
                    byte[] u = mac.ComputeHash(block), t = (byte[])u.Clone();
                    for (int i = 1; i < iter; i++)
                    {
                        u = mac.ComputeHash(u);
                        for (int k = 0; k < t.Length; k++) t[k] ^= u[k];
                    }
                    int take = Math.Min(t.Length, len - done);
                    Buffer.BlockCopy(t, 0, outp, done, take);
                    done += take;
                }
            }
            return outp;
        }

        // ------------------------------------------------------------ bloqueio de tentativas

        /// <summary>Segundos que faltam para o IP ou a conta poder tentar de novo (0 = livre).
        /// IP isento não é bloqueado; a conta continua sendo.</summary>
        double LoginLockLeft(string ip, string user)
        {
            double now = SecNow, left = 0;
            lock (ipFails)
            {
                // An exempt IP skips only the IP lock. The result is the longer of the two
                // remaining times, and negative values are clamped to 0 below.
                if (!IsExemptIp(ip) && ipFails.TryGetValue(ip ?? "", out var fi)) left = Math.Max(left, fi.lockUntil - now);
                // Accounts are keyed by the invariant lower case of the raw name, not by UserKey,
                // so "João" and "joao" are counted separately here.
                if (accFails.TryGetValue((user ?? "").ToLowerInvariant(), out var fa)) left = Math.Max(left, fa.lockUntil - now);
            }
            return Math.Max(0, left);
        }

        void NoteLoginFailure(string ip, string user)
        {
            double now = SecNow;
            lock (ipFails)
            {
                if (!IsExemptIp(ip) && NoteFail(ipFails, ip ?? "", IpFailLimit, now))
                    Log("[segurança] IP " + ip + " bloqueado por tentativas erradas");
                if (NoteFail(accFails, (user ?? "").ToLowerInvariant(), AccFailLimit, now))
                    Log("[segurança] conta " + user + " bloqueada por tentativas erradas");
            }
        }

        // Conta uma falha; devolve true se ela fechou um bloqueio (60 s, dobrando a cada um, até 15 min).
        static bool NoteFail(Dictionary<string, FailRec> d, string key, int limit, double now)
        {
            // Trace with limit L: failures 1 to L-1 return false, and failure L locks for
            // LockBase. The next full run of L failures locks for 2×LockBase, then 4×LockBase, and
            // so on, capped at LockMax. A quiet gap longer than FailForget resets the count, and
            // one longer than LockoutForget resets the escalation.
            if (!d.TryGetValue(key, out var f)) d[key] = f = new FailRec();
            if (now - f.last > FailForget) f.fails = 0;
            if (f.lockouts > 0 && now - f.lockAt > LockoutForget) f.lockouts = 0;
            f.last = now;
            if (++f.fails < limit) return false;
            // The count restarts after a lock, so the next lock again needs a full L failures.
            f.fails = 0;
            f.lockouts++;
            f.lockAt = now;
            f.lockUntil = now + Math.Min(LockMax, LockBase * Math.Pow(2, f.lockouts - 1));
            return true;
        }

        void NoteLoginSuccess(string user)
        {
            // Success clears only the account record. The IP's failure history stays.
            lock (ipFails) accFails.Remove((user ?? "").ToLowerInvariant());
        }

        // Versões do site (rodam na thread do HTTP).
        void LoginMiss(string ip, string user) => NoteLoginFailure(ip, user);

        /// <summary>Senha certa no site: true se o IP ou a conta ficou bloqueado nesse meio tempo.</summary>
        bool LoginDone(string ip, string user)
        {
            // A right password does not lift an active lock: it returns true without clearing
            // anything.
            if (LoginLockLeft(ip, user) > 0) return true;
            NoteLoginSuccess(user);
            return false;
        }

        /// <summary>
        /// null means the account may log in.
        /// </summary>
        string LoginBlock(Acc a) => a != null && a.banned ? "Esta conta está bloqueada." : null;

        // ------------------------------------------------------------ nomes de usuário

        /// <summary>Forma do nome sem caixa nem acento, segura para nome de arquivo: "João" e "joao"
        /// dão "joao".</summary>
        static string UserKey(string user)
        {
            var sb = new StringBuilder();
            // FormD splits accented letters into a base letter and a combining mark, and the marks
            // are skipped. Any other character that is not a letter or digit becomes '_'. So "João
            // Silva" becomes "joao_silva".
            foreach (char ch in (user ?? "").Trim().Normalize(NormalizationForm.FormD))
            {
                if (System.Globalization.CharUnicodeInfo.GetUnicodeCategory(ch) == System.Globalization.UnicodeCategory.NonSpacingMark) continue;
                sb.Append(char.IsLetterOrDigit(ch) ? char.ToLowerInvariant(ch) : '_');
            }
            return sb.ToString().Normalize(NormalizationForm.FormC);
        }

        static bool IsAscii(string s)
        {
            // null and "" count as ASCII.
            foreach (char ch in s ?? "") if (ch > 127) return false;
            return true;
        }

        /// <summary>Nome reservado ou já usado (também na forma sem acento, que dá o mesmo arquivo de save).</summary>
        string NewUserError(string user)
        {
            string key = UserKey(user);
            // Comparing by key also catches variants such as "Admin" or "ádmin".
            foreach (var r in ReservedUsers) if (UserKey(r) == key) return MsgReserved;
            foreach (var a in accounts.list)
                if (a.user != null && UserKey(a.user) == key) return "Esse nome de usuário já está em uso.";
            return null;
        }

        static string NewPassError(string pass)
        {
            pass = pass ?? "";
            // Length is counted in UTF-16 chars, not in bytes or code points.
            if (pass.Length < 8) return MsgPassShort;
            if (pass.Length > PassMax) return MsgPassLong;
            return null;
        }

        Acc FindByEmail(string email)
        {
            // The address is trimmed and compared ordinally, ignoring case, and the first matching
            // account in list order is returned.
            email = (email ?? "").Trim();
            if (email.Length == 0) return null;
            foreach (var a in accounts.list)
                if (!string.IsNullOrEmpty(a.email) && string.Equals(a.email, email, StringComparison.OrdinalIgnoreCase)) return a;
            return null;
        }
    }
}
