/*
 * Handles game-client login, account and save files on disk, access keys, a local HTTP API for the
 * player website, and the per-mode PvP arena ranking. Website requests arrive on a background
 * thread in ServeApi, which parses them into an ApiJob and queues it. PollApi, on the main thread,
 * hands each job to RunApi, which either fills in the reply or leaves a work delegate that
 * ServeApi runs after the job is signalled done. Accounts, keys, web sessions, rate-limit hits and
 * arena records are shared fields, and store files are written through WriteAtomic. Arena views
 * are re-sorted only after arenaSorted has been cleared.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldServer : MonoBehaviour
    {
        // ============================================================
        //  Contas e gravacao — na pasta de dados do servidor
        // ============================================================
        void CompleteLogin(Client c, Acc acc, string accessKey)
        {
            // Checks run in a fixed order: a ban is reported before a full server, and the access
            // check runs only when neither applies, so only the first error found reaches the
            // client.
            string err = null;
            if (acc.banned) err = "Esta conta está bloqueada.";
            else if (PlayerCount >= 100) err = "Servidor cheio. Tente de novo em alguns minutos.";
            // Acesso liberado: conta antiga, acesso livre do servidor (acesso_livre.txt),
            // GM, fundador ou chave valida. Sem acesso, o login pede a chave.
            if (err == null && !HasAccess(acc))
            {
                // A key that is empty after normalising means none was sent; the NeedKeyTag prefix
                // marks this failure as a key request rather than a plain rejection.
                if (NormKey(accessKey).Length == 0)
                    err = NeedKeyTag + "Esta conta ainda não tem acesso aos testes. Ative sua chave de acesso no seu perfil em portal-do-jogo.example.";
                else
                {
                    // ActivateKey validates the key and, on success, binds it to the account and
                    // saves both stores, so a correct key sent with the login grants access within
                    // this same login.
                    string kerr = ActivateKey(acc, accessKey);
                    if (kerr != null) err = NeedKeyTag + kerr;   // key needed retry
                }
            }
            // Every rejection returns here, before any session or account state has changed.
            if (err != null) { LoginFail(c, err); return; }
            // Iterates over a copy of the client list, so the loop is not disturbed if Drop
            // changes clients.
            foreach (var o in new List<Client>(clients.Values))
                if (o != c && o.loggedIn && string.Equals(o.user, acc.user, StringComparison.OrdinalIgnoreCase))
                {
                    // Another logged-in session under the same name, compared without case, is
                    // told why and then dropped, which leaves one live session per account.
                    o.peer.Send(WorldProto.Build(P.ForceLogout, w => w.Write("Sua conta entrou em outro computador.")));
                    Drop(o);
                }
            // The login time is stamped and the account store is saved before the session is
            // marked logged in.
            acc.lastLogin = DateTime.UtcNow.Ticks;
            SaveAccounts();
            c.user = acc.user; c.loggedIn = true;
            // After login the peer accepts frames of up to 4 * 1024 * 1024 = 4,194,304 bytes.
            c.peer.maxFrame = 4 * 1024 * 1024;
            // Admin implies GM; a non-admin is GM only when IsGmUser says so.
            c.admin = IsAdminUser(acc);
            // GM: nato (conta na lista) ou promovido pelo ADM. ADM nunca perde.
            c.gm = c.admin || IsGmUser(acc);
            if (c.admin) Log(acc.user + " é ADM e GM");
            else if (c.gm) Log(acc.user + " é GM");
            // Loads the existing world slots and the profile text that go into the login reply.
            ReadSaves(acc.user, out var worlds, out var prof);
            Log(acc.user + " entrou (" + c.peer.remote + ")  •  " + PlayerCount + " online");
            // LoginResult layout: success flag, empty error text, client id, user name, profile
            // text, world count, then a slot byte and text for each world, then the GM flag, the
            // access key or empty, the access label, and the admin flag.
            c.peer.Send(WorldProto.Build(P.LoginResult, w =>
            {
                w.Write(true); w.Write("");
                w.Write(c.id); w.Write(acc.user);
                w.Write(prof);
                w.Write(worlds.Count);
                // The slot number fits in a byte because ReadSaves only produces slots 0 to 3.
                foreach (var kv in worlds) { w.Write((byte)kv.Key); w.Write(kv.Value); }
                // The access label is "founder" when the shop lists that item for the user,
                // otherwise the stored accessKind, otherwise "antiga" when the access flag is set,
                // and otherwise empty.
                w.Write(c.gm); w.Write(acc.accessKey ?? ""); w.Write(OwnsFounder(acc.user) ? "founder" : (acc.accessKind ?? (acc.access ? "antiga" : ""))); w.Write(c.admin);
            }));
            // Logo após o login: hora do mundo pra alinhar o relógio do jogador
            c.peer.Send(TimeMsg());
            // These follow-up messages go out only after LoginResult, so the client already knows
            // its own id when they arrive.
            SendShopOwned(c);
            SendWar(c);
            // Manda pro recém-chegado os apps que cada um está usando
            foreach (var o in clients.Values)
                if (o != c && o.loggedIn && o.app != null)
                {
                    // For each other logged-in player with app data, a PlayerJoined message
                    // carries that player's id, the app length followed by the app data, and their
                    // GM and admin flags.
                    var oo = o;
                    c.peer.Send(WorldProto.Build(P.PlayerJoined, w =>
                    { w.Write(oo.id); w.Write(oo.app.Length); w.Write(oo.app); w.Write(oo.gm); w.Write(oo.admin); }));
                }
        }

        // ============================================================
        //  Rede
        // ============================================================
        void BroadcastSnapshots()
        {
            // Estado dos jogadores do mesmo reino por perto (ou do acompanhado).
            foreach (var c in clients.Values)
            {
                // Clients that are not logged in, or have a realm below 0, get no snapshot.
                if (!c.loggedIn || c.realm < 0) continue;
                // The first pass only counts, because the count is written ahead of the entries;
                // the second pass must use the same filter or the count and the entries would
                // disagree.
                int n = 0;
                foreach (var o in clients.Values)
                    if (o != c && o.loggedIn && o.state != null && (o.id == c.watchId || (o.realm == c.realm && Near(o, c)))) n++;
                // No message is sent when nothing is visible.
                if (n == 0) continue;
                Client cc = c;
                c.peer.Send(WorldProto.Build(P.Snapshot, w =>
                {
                    // Snapshot layout: entry count, then for each visible player their id, state
                    // length and state.
                    w.Write(n);
                    foreach (var o in clients.Values)
                        if (o != cc && o.loggedIn && o.state != null && (o.id == cc.watchId || (o.realm == cc.realm && Near(o, cc))))
                        { w.Write(o.id); w.Write(o.state.Length); w.Write(o.state); }
                }));
            }
        }

        /// <summary>
        /// Lookup order is an exact ordinal match first, then a match on UserKey. With an ASCII
        /// name, any account with the same key matches; with a non-ASCII name, only stored names
        /// that are also non-ASCII match.
        /// </summary>
        Acc Find(string user)
        {
            // A null or empty name finds nothing.
            if (string.IsNullOrEmpty(user)) return null;
            // Exato primeiro — contas antigas podem ter o mesmo nome com variações de caixa
            foreach (var a in accounts.list)
                if (string.Equals(a.user, user, StringComparison.Ordinal)) return a;
            // Sinônimo ortográfico: o mesmo nome com o acento em outra letra ou sem
            // acento e' o mesmo nome — não pode criar conta separada nem tirar acesso
            // de login. O primeiro registrado segura o nome; a variação abre a MESMA conta.
            // Só vale pra nomes com letra acentuada de fora do ASCII: typos ASCII
            // continuam sendo contas distintas.
            string key = UserKey(user);
            bool ascii = IsAscii(user);
            foreach (var a in accounts.list)
            {
                // Stored accounts with no name are skipped.
                if (a.user == null) continue;
                if (!string.Equals(UserKey(a.user), key, StringComparison.Ordinal)) continue;
                if (ascii || !IsAscii(a.user)) return a;
            }
            // Null means no account matches either way.
            return null;
        }

        /// <summary>
        /// Takes a SHA-256 over the UTF-8 bytes of salt, a fixed separator and the password, and
        /// returns the 32-byte digest as 64 lowercase hex characters.
        /// </summary>
        static string Hash(string salt, string pass)
        {
            using (var sha = SHA256.Create())
            {
                var b = sha.ComputeHash(Encoding.UTF8.GetBytes(salt + "|obsanix-srv|" + pass));
                var sb = new StringBuilder();
                foreach (var x in b) sb.Append(x.ToString("x2"));
                return sb.ToString();
            }
        }
        string AccPath => Path.Combine(dataDir, "accounts.json");
        /// <summary>
        /// Loads the account store, replacing a missing store or list with empty ones so later code
        /// can loop without null checks.
        /// </summary>
        void LoadAccounts()
        {
            accounts = LoadJsonSafe<AccStore>(AccPath, true);
            if (accounts == null) accounts = new AccStore();
            if (accounts.list == null) accounts.list = new List<Acc>();
            Log(accounts.list.Count + " conta(s) carregada(s).");
        }
        void SaveAccounts()
        {
            // Passes durable = true, so the written data is flushed through to disk before the
            // swap.
            WriteAtomic(AccPath, JsonUtility.ToJson(accounts, true), true);
        }
        // slot 0 = Saved World; slots 1..3
        string SavePath(string user, string kind)
            => Path.Combine(dataDir, "saves", UserKey(user) + "." + kind + ".json");

        /// <summary>
        /// Slot 0 is the file kind "world", and slots 1 to 3 are "world.1" to "world.3". Only files
        /// that exist are listed, so the list can skip slots (for example 0 and 2). A missing
        /// profile is returned as an empty string.
        /// </summary>
        void ReadSaves(string user, out List<KeyValuePair<int, string>> worlds, out string prof)
        {
            worlds = new List<KeyValuePair<int, string>>();
            for (int i = 0; i < 4; i++)
            {
                string p = SavePath(user, i == 0 ? "world" : "world." + i);
                if (File.Exists(p)) worlds.Add(new KeyValuePair<int, string>(i, File.ReadAllText(p)));
            }
            prof = File.Exists(SavePath(user, "profile")) ? File.ReadAllText(SavePath(user, "profile")) : "";
        }
        /// <summary>
        /// Empty world or profile text is skipped, so a save that carries only one of them leaves
        /// the other file on disk untouched; an empty user writes nothing.
        /// </summary>
        void WriteSave(string user, int slot, string world, string prof)
        {
            if (string.IsNullOrEmpty(user)) return;
            if (!string.IsNullOrEmpty(world))
                WriteAtomic(SavePath(user, slot == 0 ? "world" : "world." + slot), world);
            if (!string.IsNullOrEmpty(prof))
                WriteAtomic(SavePath(user, "profile"), prof);
        }
        /// <summary>
        /// Writes to path.tmp and then swaps it in, keeping the previous file as path.bak. All
        /// errors are logged and swallowed, so callers are not told when a write fails.
        /// </summary>
        static void WriteAtomic(string path, string text, bool durable = false)
        {
            // Escreve num arquivo irmão (.tmp) e troca deixando o antigo em .bak —
            // um desligamento no meio não deixa o JSON pela metade.
            string tmp = path + ".tmp";
            try
            {
                // Encodes as UTF-8 without a byte-order mark; null text produces an empty file.
                byte[] data = new UTF8Encoding(false).GetBytes(text ?? "");
                using (var fs = new FileStream(tmp, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    fs.Write(data, 0, data.Length);
                    // With durable set, Flush(true) also asks the OS to flush its buffers to the
                    // disk.
                    if (durable) fs.Flush(true); else fs.Flush();
                }
                // On the first write there is nothing to replace, so the temp file is just
                // renamed.
                if (!File.Exists(path)) { File.Move(tmp, path); return; }
                try { File.Replace(tmp, path, path + ".bak"); }
                catch (Exception ex)
                {
                    Log("File.Replace falhou em " + path + " (" + ex.Message + "), trocando na mão");
                    // In the fallback path the old file is copied to .bak and deleted first,
                    // because File.Move fails when the destination already exists.
                    if (File.Exists(path)) { File.Copy(path, path + ".bak", true); File.Delete(path); }
                    File.Move(tmp, path);
                }
            }
            catch (Exception ex) { Log("falha ao gravar " + path + ": " + ex.Message); }
        }
        // ============================================================
        //  Chaves de acesso + portal do jogador (perfil no site)
        //  No login: nome de usuario + chave, junto com a senha. Conta
        //  sem acesso e com chave errada ou vazia tem o login recusado
        //  com a marca de chave; a chave tambem pode ser ativada no site.
        // ============================================================
        string KeysPath => Path.Combine(dataDir, "keys.json");

        /// <summary>
        /// Both switches are checked by file existence on each read, so creating or deleting the
        /// file takes effect without a restart.
        /// </summary>
        bool OpenRegister => File.Exists(Path.Combine(dataDir, "registro_aberto.txt"));
        bool FreeAccess => File.Exists(Path.Combine(dataDir, "acesso_livre.txt"));
        /// <summary>
        /// Loads the key store on first use; after that the same in-memory store is reused.
        /// </summary>
        void EnsureKeys()
        {
            if (keys != null) return;
            keys = LoadJsonSafe<KeyStore>(KeysPath, false);
            if (keys == null) keys = new KeyStore();
            if (keys.list == null) keys.list = new List<KeyRec>();
        }
        /// <summary>
        /// Saved durably, like the account store.
        /// </summary>
        void SaveKeys() => WriteAtomic(KeysPath, JsonUtility.ToJson(keys, true), true);
        // Closed Alpha: as contas que ja' existiam seguem com acesso liberado,
        // sem precisar de chave. Contas novas (flag ja' gravada) seguem a regra normal.
        void MigrateAccess()
        {
            // Any account not yet marked accessInit is marked and given access. Because the flag
            // is stored, each account is migrated once, and accounts made through /api/register
            // already have it set.
            bool changed = false;
            foreach (var a in accounts.list)
                if (!a.accessInit) { a.accessInit = true; a.access = true; changed = true; }
            // The store is written only when at least one account changed.
            if (changed) { SaveAccounts(); Log("Closed Alpha: contas antigas mantêm o acesso."); }
        }
        /// <summary>
        /// Builds the prefix, then 12 characters taken from KeyChars by byte value modulo its
        /// length, with a dash before each group of four. With "DRZ" the result looks like
        /// DRZ-xxxx-xxxx-xxxx, 18 characters, and it is redrawn while it collides with an existing
        /// key.
        /// </summary>
        string NewKeyString(string prefix)
        {
            EnsureKeys();
            byte[] b = new byte[12];
            using (var rng = RandomNumberGenerator.Create())
            {
                string k;
                do
                {
                    rng.GetBytes(b);
                    var sb = new StringBuilder(prefix);
                    for (int i = 0; i < 12; i++)
                    {
                        if (i % 4 == 0) sb.Append('-');
                        sb.Append(KeyChars[b[i] % KeyChars.Length]);
                    }
                    k = sb.ToString();
                } while (keys.list.Find(x => x.key == k) != null);
                return k;
            }
        }
        /// <summary>
        /// Null becomes empty, then the text is trimmed, upper-cased and stripped of spaces, so "
        /// drz-ab cd " becomes "DRZ-ABCD".
        /// </summary>
        static string NormKey(string k) => (k ?? "").Trim().ToUpperInvariant().Replace(" ", "");
        // Acesso aos testes: Closed Alpha (contas antigas/migradas), chave valida,
        // acesso livre do servidor (acesso_livre.txt), GM ou Founder Access.
        bool HasAccess(Acc a) => a != null && (a.access || FreeAccess || IsGmUser(a) || OwnsFounder(a.user));
        // Founder Access: item "founder" comprado na loja do jogo
        bool OwnsFounder(string user) { EnsureShop(); return OwnedOf(user).Contains("founder"); }
        // ativa uma chave numa conta; devolve erro ou null
        string ActivateKey(Acc a, string key)
        {
            // Returns null on success or a message on failure: empty key, unknown key, or a key
            // already bound to a different account. Re-entering a key already bound to this same
            // account (name compared without case) succeeds again and refreshes usedAt.
            EnsureKeys();
            key = NormKey(key);
            if (key.Length == 0) return "Digite a chave de acesso.";
            var k = keys.list.Find(x => x.key == key);
            if (k == null) return "Chave inválida. Confira se digitou certinho.";
            if (!string.IsNullOrEmpty(k.usedBy) && !string.Equals(k.usedBy, a.user, StringComparison.OrdinalIgnoreCase))
                return "Esta chave já foi usada por outra conta.";
            // The key record and the account are both updated in memory, then both stores are
            // saved.
            k.usedBy = a.user; k.usedAt = DateTime.UtcNow.Ticks;
            a.access = true; a.accessKey = k.key; a.accessKind = k.kind;
            SaveKeys(); SaveAccounts();
            Log("[acesso] " + a.user + " ativou a chave " + k.key + " (" + k.kind + ")");
            return null;
        }
        /// <summary>
        /// Grants founder access through account flags only, with no key record. It does nothing
        /// for an unknown user or an account already holding founder access.
        /// </summary>
        void GrantFounderKey(string user)
        {
            var a = Find(user);
            if (a == null) return;
            if (a.access && a.accessKind == "founder") return;
            a.access = true; a.accessKind = "founder"; SaveAccounts();
            Log("[acesso] fundador: acesso liberado para " + a.user);
        }
        // GM: gera N chaves Alfa normais
        void HandleGmKeys(Client c, BinaryReader r)
        {
            // The count is read and clamped before the GM check, so 0 or a negative value makes
            // one key and 200 makes 50.
            int qty = Mathf.Clamp(r.ReadInt32(), 1, 50);
            // A non-GM sender gets no reply at all.
            if (!c.gm) return;   // silencioso pro jogador normal
            EnsureKeys();
            var made = new List<string>();
            for (int i = 0; i < qty; i++)
            {
                var k = new KeyRec { key = NewKeyString("DRZ"), kind = "alpha",
                    createdBy = c.user, created = DateTime.UtcNow.Ticks };
                keys.list.Add(k); made.Add(k.key);
            }
            SaveKeys();
            // The free count covers every unused key in the store, including the ones just made.
            int free = 0;
            foreach (var x in keys.list) if (string.IsNullOrEmpty(x.usedBy)) free++;
            Log("[acesso] GM " + c.user + " gerou " + qty + " chave(s)");
            // Reply layout: the number of new keys, each key, then the total of unused keys.
            SendSocial(c, P.GmKeysResult, w =>
            {
                w.Write(made.Count);
                foreach (var m in made) w.Write(m);
                w.Write(free);
            });
        }
        // API do site: so' escuta no proprio computador (o site repassa)
        void StartApi()
        {
            int port = ArgInt("-apiport", 7780);
            try
            {
                http = new HttpListener();
                http.Prefixes.Add("http://127.0.0.1:" + port + "/");
                http.Start();
                // A background thread, so it does not keep the process alive on shutdown.
                httpThread = new Thread(ApiLoop) { IsBackground = true, Name = "DrazilandApi" };
                httpThread.Start();
                Log("API do site ligada em 127.0.0.1:" + port);
            }
            catch (Exception ex) { Log("API do site não ligou: " + ex.Message); http = null; }
        }
        void StopApi()
        {
            // Stop errors are ignored; setting http to null also ends the ApiLoop condition.
            try { http?.Stop(); http?.Close(); } catch { }
            http = null;
        }
        void ApiLoop()
        {
            // Requests are served one at a time on this thread, so a request waiting on the main
            // thread holds up the next. GetContext throwing, for example after Stop, ends the
            // loop.
            while (!stopping && http != null && http.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = http.GetContext(); } catch { break; }
                try { ServeApi(ctx); }
                catch (Exception ex)
                {
                    // A failed request is logged and its connection aborted; the loop keeps
                    // serving.
                    try { Log("API: " + ex.Message); ctx.Response.Abort(); } catch { }
                }
            }
        }
        /// <summary>
        /// Prefers a parseable X-Real-IP header, turning an IPv4-mapped IPv6 address into plain
        /// IPv4 so the same client always gets the same key. Otherwise it uses the socket's remote
        /// address, or "?".
        /// </summary>
        static string ApiClientIp(HttpListenerRequest req)
        {
            string real = req.Headers["X-Real-IP"];
            if (!string.IsNullOrEmpty(real) && IPAddress.TryParse(real.Trim(), out var ip))
            {
                if (ip.IsIPv4MappedToIPv6) ip = ip.MapToIPv4();
                return ip.ToString();
            }
            return req.RemoteEndPoint?.Address?.ToString() ?? "?";
        }
        // Porta do site: so' POST, corpo limitado no HTTP
        void ServeApi(HttpListenerContext ctx)
        {
            var req = ctx.Request; var resp = ctx.Response;
            string origin = req.Headers["Origin"];
            byte[] body;
            // CORS headers are added only for an Origin listed in ApiOrigins; other origins get
            // none.
            if (origin != null && Array.IndexOf(ApiOrigins, origin) >= 0)
            {
                resp.AddHeader("Access-Control-Allow-Origin", origin);
                resp.AddHeader("Vary", "Origin");
                resp.AddHeader("Access-Control-Allow-Methods", "POST, OPTIONS");
                resp.AddHeader("Access-Control-Allow-Headers", "Content-Type");
            }
            // A preflight OPTIONS request gets an empty 204 and is never queued.
            if (req.HttpMethod == "OPTIONS")
            {
                resp.StatusCode = 204; resp.Close(); return;
            }
            // The trailing slash is trimmed, so "/api/me/" routes the same as "/api/me".
            var job = new ApiJob { path = req.Url.AbsolutePath.TrimEnd('/'),
                form = new Dictionary<string, string>() };
            job.ip = ApiClientIp(req);
            // A non-POST request gets a 405 here without going through the main thread.
            if (req.HttpMethod != "POST")
            { job.status = 405; job.body = Json(false, "Use POST."); }
            else
            {
                string raw;
                using (var sr = new StreamReader(req.InputStream, Encoding.UTF8))
                {
                    // At most 256 * 1024 characters of the body are read; anything beyond that is
                    // ignored.
                    var ch = new char[256 * 1024]; int got = 0, n;
                    while (got < ch.Length && (n = sr.Read(ch, got, ch.Length - got)) > 0) got += n;
                    raw = new string(ch, 0, got);
                }
                job.raw = raw;
                // Header names are stored lower-cased on the job next to the raw body.
                job.headers = new Dictionary<string, string>();
                foreach (string k in req.Headers.AllKeys)
                    if (k != null) job.headers[k.ToLowerInvariant()] = req.Headers[k];
                // Only the first 4000 characters are parsed as form fields. Each part splits at
                // its first '=', and '+' becomes a space before percent-decoding, so
                // "user=a+b&pass=x%21" gives user "a b" and pass "x!". Parts without '=', or
                // starting with it, are skipped, and a repeated name keeps its last value.
                if (raw.Length > 4000) raw = raw.Substring(0, 4000);
                foreach (var part in raw.Split('&'))
                {
                    int eq = part.IndexOf('=');
                    if (eq > 0) job.form[Uri.UnescapeDataString(part.Substring(0, eq).Replace('+', ' '))] =
                        Uri.UnescapeDataString(part.Substring(eq + 1).Replace('+', ' '));
                }
                // The job waits up to 8 seconds for PollApi to handle it; past that the reply is
                // 503. A work delegate left by RunApi runs here on the HTTP thread, and an
                // exception in it becomes a 500.
                apiJobs.Enqueue(job);
                if (!job.done.WaitOne(8000)) { job.status = 503; job.body = Json(false, MsgBusy); }
                else if (job.work != null)
                    try { job.body = job.work(); } catch (Exception ex) { job.status = 500; job.body = Json(false, "Erro no pagamento. Tente de novo."); Log("API pagamento: " + ex.Message); }
            }
            // A null body is sent as "{}".
            body = Encoding.UTF8.GetBytes(job.body ?? "{}");
            resp.StatusCode = job.status;
            resp.ContentType = "application/json; charset=utf-8";
            resp.ContentLength64 = body.Length;
            resp.OutputStream.Write(body, 0, body.Length);
            resp.Close();
        }
        /// <summary>
        /// Escapes backslashes and double quotes, and turns CR and LF into spaces, so the text fits
        /// inside a JSON string.
        /// </summary>
        static string Esc(string s) => (s ?? "").Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", " ").Replace("\r", " ");
        /// <summary>
        /// Extra text is inserted raw before the closing brace, so it has to start with a comma:
        /// Json(true, "", ",\"a\":1") gives {"ok":true,"msg":"","a":1}.
        /// </summary>
        static string Json(bool ok, string msg, string extra = null)
            => "{\"ok\":" + (ok ? "true" : "false") + ",\"msg\":\"" + Esc(msg) + "\"" + extra + "}";
        // Janela de tentativas por IP+tipo (cadastro/login do site) — barra robo.
        // Legitimos nunca batem nesses numeros.
        bool ApiLimited(string ip, string kind, int max, float window)
        {
            // Sliding window per kind and IP, in seconds since startup. With max 4 and window
            // 3600, the fifth attempt within an hour is refused. Refused attempts are not
            // recorded, so the window frees up as older hits age out.
            string key = kind + "|" + ip;
            float now = Time.realtimeSinceStartup;
            if (!apiHits.TryGetValue(key, out var list))
                apiHits[key] = list = new List<float>();
            list.RemoveAll(t => now - t > window);
            if (list.Count >= max) return true;
            list.Add(now);
            return false;
        }
        // Chamado na thread principal: login/cadastro e ativar chave no site.
        void PollApi()
        {
            // Handles at most 20 jobs per call and leaves the rest for the next call. done is set
            // even after an exception, so the waiting HTTP thread always wakes.
            for (int n = 0; n < 20 && apiJobs.TryDequeue(out var job); n++)
            {
                try { RunApi(job); }
                catch (Exception ex) { job.status = 500; job.body = Json(false, "Erro no servidor."); Log("API erro: " + ex.Message); }
                job.done.Set();
            }
            PollPay();
        }
        // Conta nova: bate o nome e o email
        string RegisterTaken(string user, string email)
        {
            // Returns the name-rule error from NewUserError first, then rejects an email already
            // on any account, compared without case.
            string nameErr = NewUserError(user);
            if (nameErr != null) return nameErr;
            foreach (var o in accounts.list)
                if (string.Equals(o.email, email, StringComparison.OrdinalIgnoreCase))
                    return "Já existe uma conta com esse email.";
            return null;
        }
        // Sessao do site
        string NewSession(string user)
        {
            // The token is 24 random bytes written as 48 hex characters and valid for 7 days.
            // Expired sessions are cleared only once the table passes 2000 entries.
            byte[] b = new byte[24];
            using (var rng = RandomNumberGenerator.Create()) rng.GetBytes(b);
            var sb = new StringBuilder();
            foreach (var x in b) sb.Append(x.ToString("x2"));
            string tok = sb.ToString();
            if (webSessions.Count > 2000)   // limpa as expiradas de vez em quando
            {
                var dead = new List<string>();
                foreach (var kv in webSessions) if (kv.Value.until < DateTime.UtcNow) dead.Add(kv.Key);
                foreach (var d in dead) webSessions.Remove(d);
            }
            webSessions[tok] = new WebSession { user = user, until = DateTime.UtcNow.AddDays(7) };
            return tok;
        }
        Acc SessionAcc(string tok)
        {
            // An expired token is removed when it is looked up. The name is resolved through Find,
            // so spelling variants reach the same account.
            if (string.IsNullOrEmpty(tok) || !webSessions.TryGetValue(tok, out var ws)) return null;
            if (ws.until < DateTime.UtcNow) { webSessions.Remove(tok); return null; }
            return Find(ws.user);
        }
        string ProfileJson(Acc a, string tok)
        {
            // Returns a fragment starting with a comma, meant as Json's extra argument. The kind
            // is founder first (shop item or stored kind), then gm, then the stored kind, then
            // "antiga", else empty. An unset creation time shows today's date.
            bool acc = HasAccess(a);
            string kind = OwnsFounder(a.user) || a.accessKind == "founder" ? "founder" : IsGmUser(a) ? "gm" : !string.IsNullOrEmpty(a.accessKind) ? a.accessKind : a.access ? "antiga" : "";
            string created = new DateTime(a.created > 0 ? a.created : DateTime.UtcNow.Ticks, DateTimeKind.Utc).ToString("dd/MM/yyyy");
            return ",\"token\":\"" + Esc(tok) + "\",\"user\":\"" + Esc(a.user) + "\",\"email\":\"" + Esc(a.email) +
                "\",\"access\":" + (acc ? "true" : "false") + ",\"kind\":\"" + Esc(kind) + "\",\"key\":\"" +
                Esc(a.accessKey) + "\",\"created\":\"" + created + "\"" + PayOptionsJson(a);
        }
        /// <summary>
        /// Runs on the main thread. Simple routes set status and body here; register and login set
        /// job.work, which ServeApi runs after done is signalled. Field gives "" for any missing or
        /// null form value.
        /// </summary>
        void RunApi(ApiJob job)
        {
            string Field(string name) => job.form != null && job.form.TryGetValue(name, out var v) && v != null ? v : "";
            string user = Field("user").Trim();
            string pass = Field("pass");
            string tok = Field("token");
            switch (job.path)
            {
                case "/api/register":
                    {
                        // Allows four registrations per hour per IP.
                        if (ApiLimited(job.ip, "reg", 4, 3600f)) { job.status = 429; job.body = Json(false, "Muitos cadastros deste endereço. Tente mais tarde."); return; }
                        string email = Field("email").Trim();
                        string err = Account.ValidateNewUser(user) ?? NewPassError(pass);
                        if (err == null && (email.Length < 5 || email.Length > 120 || email.IndexOf('@') <= 0 || email.LastIndexOf('.') < email.IndexOf('@')))
                            err = "Digite um email válido.";
                        // Checked here for a quick 400, and checked again inside the work delegate
                        // because another registration may claim the name or email in between.
                        if (err == null) err = RegisterTaken(user, email);
                        if (err != null) { job.status = 400; job.body = Json(false, err); return; }
                        string ip2 = job.ip;
                        job.work = () =>
                        {
                            string e2 = RegisterTaken(user, email);
                            if (e2 != null) return Json(false, e2);
                            // New accounts get an empty salt, a hash from NewPbkdf, access already
                            // granted with accessInit set, and a fresh session returned in the
                            // profile.
                            var a = new Acc { user = user, email = email, salt = "" };
                            a.hash = NewPbkdf(pass); a.lastLogin = DateTime.UtcNow.Ticks;
                            a.access = true; a.accessInit = true; a.created = DateTime.UtcNow.Ticks;
                            accounts.list.Add(a); SaveAccounts();
                            string t2 = NewSession(user);
                            Log("[cadastro-site] novo: " + user);
                            return Json(true, "", ProfileJson(a, t2));
                        };
                        return;
                    }
                case "/api/login":
                    {
                        // Allows 12 login attempts per 10 minutes per IP; names over 40
                        // characters, or a name and IP with time left on LoginLockLeft, are
                        // refused before any lookup.
                        if (ApiLimited(job.ip, "login", 12, 600f)) { job.status = 429; job.body = Json(false, MsgTooManyTries); return; }
                        if (user.Length > 40 || LoginLockLeft(job.ip, user) > 0)
                        { job.status = 429; job.body = Json(false, MsgTooManyTries); return; }
                        var acc = Find(user);
                        // Hash and salt are copied now, because the work delegate runs later on
                        // the HTTP thread.
                        string sHash = acc != null ? acc.hash : null, sSalt = acc != null ? acc.salt : null;
                        string ip = job.ip;
                        string em = Field("email").Trim();
                        job.work = () =>
                        {
                            // Nome OU email no login: quem digitou o email no campo de nome
                            // abre a conta desse email
                            Acc found = acc;
                            // If no account has this name or its password does not match, the name
                            // field is tried as an email address.
                            if (found == null || !Account.VerifyPassword(Hash(sSalt, pass), sHash))
                            {
                                var alt = FindByEmail(user);
                                if (alt != null) found = alt;
                            }
                            // A non-empty email field has to equal the found account's email, or
                            // FindByEmail has to resolve it to that same account.
                            if (found != null && em.Length > 0)
                            {
                                // confirma com o email cadastrado (aceita de novo o email desta conta)
                                if (!string.Equals(em, found.email, StringComparison.OrdinalIgnoreCase)
                                    && FindByEmail(em) != found)
                                    return Json(false, "Email incorreto para esta conta.");
                            }
                            // The password is checked against the finally chosen account, and each
                            // miss is recorded through LoginMiss.
                            string sh = found != null ? found.hash : null, ss = found != null ? found.salt : null;
                            if (found == null || !Account.VerifyPassword(Hash(ss, pass), sh))
                            {
                                LoginMiss(ip, user);
                                return Json(false, "Usuário ou senha inválidos.");
                            }
                            // LoginDone can still refuse a correct password, and any message from
                            // LoginBlock stops the login before the session is made.
                            if (LoginDone(ip, user)) return Json(false, MsgTooManyTries);
                            string e2 = LoginBlock(found);
                            if (e2 != null) return Json(false, e2);
                            found.lastLogin = DateTime.UtcNow.Ticks; SaveAccounts();
                            string t2 = NewSession(found.user);
                            return Json(true, "", ProfileJson(found, t2));
                        };
                        return;
                    }
                case "/api/me":
                    {
                        // Runs entirely on the main thread, with no work delegate.
                        var a = SessionAcc(tok);
                        if (a == null) { job.status = 401; job.body = Json(false, "Sua sessão expirou. Entre de novo."); return; }
                        // A banned account also loses this session token.
                        if (a.banned) { webSessions.Remove(tok); job.status = 403; job.body = Json(false, "Esta conta está bloqueada."); return; }
                        job.body = Json(true, "", ProfileJson(a, tok)); return;
                    }
                case "/api/activate":
                    {
                        // Allows ten activation attempts per 10 minutes per IP, and it needs a
                        // valid session.
                        if (ApiLimited(job.ip, "act", 10, 600f)) { job.status = 429; job.body = Json(false, MsgTooManyTries); return; }
                        var a = SessionAcc(tok);
                        if (a == null) { job.status = 401; job.body = Json(false, "Sua sessão expirou. Entre de novo."); return; }
                        if (a.banned) { job.status = 403; job.body = Json(false, "Esta conta está bloqueada."); return; }
                        string err = ActivateKey(a, Field("key"));
                        if (err != null) { job.status = 400; job.body = Json(false, err); return; }
                        job.body = Json(true, "Chave ativada com sucesso! Sua conta está liberada para todos os testes do Draziland (Alpha, Beta e testes).", ProfileJson(a, tok));
                        return;
                    }
                case "/api/logout":
                    // Logout always answers ok, whether or not the token existed.
                    webSessions.Remove(tok ?? "");
                    job.body = Json(true, ""); return;
                default:
                    // Paths not listed here are offered to PayRoute, and only unclaimed ones get
                    // the 404.
                    if (PayRoute(job, Field)) return;
                    job.status = 404; job.body = Json(false, "Não encontrado."); return;
            }
        }
        // ============================================================
        //  Ranking da Arena PvP — um ranking por modo (Casual / 1v1 / 2v2).
        //  Todo mundo começa em 1000; a temporada nova zera o placar.
        // ============================================================
        const int ArenaStart = 1000;
        /// <summary>
        /// Every per-mode array has three entries, indexed 0 to 2.
        /// </summary>
        const int ArenaModes = 3;
        string ArenaPath => Path.Combine(dataDir, "arena_rank.json");
        /// <summary>
        /// The season defaults to 1, and records that are null or have no key are dropped. If two
        /// records share a key, the index keeps the last one while the list keeps both. Clearing
        /// arenaSorted forces the views to be rebuilt.
        /// </summary>
        void LoadArenaRank()
        {
            arenaRank = LoadJsonSafe<ArenaRankStore>(ArenaPath, false) ?? new ArenaRankStore();
            if (arenaRank.list == null) arenaRank.list = new List<ArenaRankRec>();
            if (arenaRank.season <= 0) arenaRank.season = 1;
            arenaRank.list.RemoveAll(x => x == null || string.IsNullOrEmpty(x.key));
            arenaByKey.Clear();
            foreach (var x in arenaRank.list) { NormArenaRec(x); arenaByKey[x.key] = x; }
            arenaSorted = false;
            Log(arenaRank.list.Count + " personagem(ns) no ranking da Arena PvP (temporada " + arenaRank.season + ").");
        }
        /// <summary>
        /// A length-3 array is returned unchanged; anything else is rebuilt with def and a copied
        /// prefix, so [1200] with def 1000 becomes [1200, 1000, 1000], and a 5-long array keeps its
        /// first three values.
        /// </summary>
        static int[] Fix3(int[] a, int def)
        {
            if (a != null && a.Length == 3) return a;
            var n = new[] { def, def, def };
            if (a != null) for (int i = 0; i < a.Length && i < 3; i++) n[i] = a[i];
            return n;
        }
        /// <summary>
        /// Gives a record the expected shape and clamps ratings to 0..9999; best values are not
        /// clamped.
        /// </summary>
        void NormArenaRec(ArenaRankRec x)
        {
            x.rating = Fix3(x.rating, ArenaStart);
            x.best = Fix3(x.best, ArenaStart);
            x.wins = Fix3(x.wins, 0);
            x.losses = Fix3(x.losses, 0);
            x.draws = Fix3(x.draws, 0);
            x.games = Fix3(x.games, 0);
            if (x.hist == null) x.hist = new List<ArenaGameRec>();
            if (x.season <= 0) x.season = arenaRank != null ? arenaRank.season : 1;
            for (int m = 0; m < 3; m++) x.rating[m] = Mathf.Clamp(x.rating[m], 0, 9999);
        }
        void SaveArenaRank()
        {
            if (arenaRank == null) return;
            // Writes compact JSON without the durable flush.
            WriteAtomic(ArenaPath, JsonUtility.ToJson(arenaRank, false));
        }
        // Grava o ranking no disco se houve partida nova.
        void FlushArenaRank() { if (arenaRank != null && arenaDirty) { arenaDirty = false; SaveArenaRank(); } }
        /// <summary>
        /// Loads the ranking on demand and creates missing records at the start values. A record
        /// from an older season has its ratings, bests and counters reset but keeps hist. A
        /// non-empty name replaces the stored one.
        /// </summary>
        ArenaRankRec ArenaRec(string key, string name)
        {
            if (arenaRank == null) LoadArenaRank();
            if (!arenaByKey.TryGetValue(key, out var x))
            {
                x = new ArenaRankRec { key = key, name = name ?? "", season = arenaRank.season };
                NormArenaRec(x);
                arenaRank.list.Add(x); arenaByKey[key] = x;
            }
            if (x.season != arenaRank.season)
            {
                // temporada nova: rating e recordes zeram
                x.season = arenaRank.season;
                for (int m = 0; m < 3; m++) { x.rating[m] = ArenaStart; x.best[m] = ArenaStart; x.wins[m] = x.losses[m] = x.draws[m] = x.games[m] = 0; }
            }
            if (!string.IsNullOrEmpty(name)) x.name = name;   // nome mais recente
            return x;
        }
        /// <summary>
        /// Returns ArenaStart for an unknown key or a record from an older season; the mode is
        /// clamped to 0..2.
        /// </summary>
        int ArenaRatingOf(string key, int mode) => arenaByKey.TryGetValue(key, out var x) && x.season == arenaRank.season ? x.rating[Mathf.Clamp(mode, 0, ArenaModes - 1)] : ArenaStart;
        void SortArenaViews()
        {
            // Views are rebuilt only after arenaSorted has been cleared.
            if (arenaSorted) return;
            int season = arenaRank.season;
            for (int mode = 0; mode < ArenaModes; mode++)
            {
                int mm = mode;
                var v = arenaView[mode]; v.Clear();
                foreach (var x in arenaRank.list)
                    if (x.season == season && x.games[mm] > 0) v.Add(x);
                // Sorted by rating descending, then wins descending, then the smaller last value
                // first.
                v.Sort((a, b) =>
                {
                    int d = b.rating[mm].CompareTo(a.rating[mm]);
                    if (d != 0) return d;
                    d = b.wins[mm].CompareTo(a.wins[mm]);
                    return d != 0 ? d : a.last.CompareTo(b.last);
                });
            }
            arenaSorted = true;
        }
        /// <summary>
        /// Returns a 1-based position, or 0 when the key is not in that mode's view, since
        /// FindIndex gives -1.
        /// </summary>
        int ArenaPosOf(string key, int mode)
        {
            SortArenaViews();
            mode = Mathf.Clamp(mode, 0, ArenaModes - 1);
            return arenaView[mode].FindIndex(x => x.key == key) + 1;
        }
    }
}
