/*
 * Routes social packets by their sub-code and handles the social actions: guild management,
 * whispers, karaoke scores, GM tools, shared guild and territory stocks, and the survival-world
 * files. Stocks live in the `stores` dictionary, keyed by bucket name and then by packed item
 * code. They are loaded lazily by EnsureStores, written to JSON by SaveStores, and saved after a
 * delay through the dirty flag and deadline read by PollStores. Survival worlds are cached in
 * `survLive` by LoadSurv and written as binary files by SaveSurv. PollSurv regrows blocks, saves
 * worlds that are due and unloads idle ones, while the Flush methods write every pending change at
 * once.
 */
using System.Collections.Generic;

namespace SelvaNex
{
    public partial class WorldServer : UnityEngine.MonoBehaviour
    {
        /// <summary>
        /// Reads the sub-code byte, then gives ranged codes to their handlers, and each handler
        /// reads the rest of the packet itself. The ranges do not overlap, so the order of the
        /// checks does not change the result. Codes that match nothing reach the final switch,
        /// whose default case ignores them.
        /// </summary>
        private void HandleSocial(Client c, System.IO.BinaryReader r)
        {
            byte sub = r.ReadByte();
            if (sub >= 30 && sub <= 35) { HandleShop(c, sub, r); return; }
            if (sub >= 40 && sub <= 43) { HandleWar(c, sub, r); return; }
            if (sub >= 100 && sub <= 113) { HandleCommunity(c, sub, r); return; }
            if (sub == 45) { HandleGmKeys(c, r); return; }
            if (sub == 63 || sub == 64) { HandleCorruptRank(c, sub, r); return; }
            if (sub >= 80 && sub <= 90) { HandleArena(c, sub, r); return; }
            if (sub >= 120 && sub <= 128) { HandleBuild(c, sub, r); return; }
            if (sub >= 130 && sub <= 137) { HandleTerritory(c, sub, r); return; }
            if (sub >= 143 && sub <= 150) { HandleSurv(c, sub, r); return; }
            if (sub >= 138 && sub <= 141) { HandleStores(c, sub, r); return; }

            if (sub == 62) // gm: sobe a propria guilda alguns niveis
            {
                // The level count is read before the GM check, so a non-GM sender simply gets no
                // effect.
                int levels = r.ReadInt32();
                if (!c.gm) return;
                GuildRec g = GuildOf(Key(c));
                if (g == null) { GuildError(c, "Você não está em uma guilda."); return; }
                // Clamps the request to between 1 and 50 levels.
                levels = System.Math.Max(1, System.Math.Min(50, levels));
                long need = 0;
                // Sums the XP needed for each requested level, starting at the guild's current
                // level and stopping at level 50. For example, at level 48 a request for 5 levels
                // only adds the costs for levels 48 and 49.
                for (int lv = g.ext.level, i = 0; i < levels && lv < 50; i++, lv++) need += GuildProgress.XpToNext(lv);
                // XP already earned toward the next level is subtracted, so a result of zero or
                // less means there is nothing to grant.
                need -= System.Math.Max(0, g.ext.xp);
                if (need <= 0) return;
                Log("[gm] " + c.user + " subiu a guilda [" + g.tag + "] " + levels + " nível(is)");
                // The total is a long but GuildGainXp takes an int, so it is capped at
                // int.MaxValue.
                GuildGainXp(g, (int)System.Math.Min(need, 2147483647L));
                // The level and XP are copied after the gain, so the reply carries the new values.
                int lvl = g.ext.level;
                int xp = g.ext.xp;
                SendSocial(c, 53, w => { w.Write((short)lvl); w.Write(xp); });
                return;
            }

            if (sub == 61) // gm: quem esta online
            {
                if (!c.gm) return;
                var on = new List<Client>();
                // Only logged-in clients are listed.
                foreach (Client o in clients.Values) if (o.loggedIn) on.Add(o);
                SendSocial(c, 61, w =>
                {
                    // The reply holds the full online count, a fixed 100, then at most 200 entries
                    // of name, user, realm and GM flag. The first count can therefore be larger
                    // than the number of entries that follow.
                    w.Write(on.Count);
                    w.Write(100);
                    int n = UnityEngine.Mathf.Min(on.Count, 200);
                    w.Write(n);
                    for (int i = 0; i < n; i++)
                    {
                        w.Write(on[i].name ?? "");
                        w.Write(on[i].user ?? "");
                        w.Write(on[i].realm);
                        w.Write(on[i].gm);
                    }
                });
                return;
            }

            if (sub >= 46 && sub <= 60) { HandleGuildExt(c, sub, r); return; }

            // Stores the player's status text after Clean, with a limit of 40.
            if (sub == 65) { c.status = Clean(r.ReadString(), 40); return; }

            if (sub == 44) // gm: aviso para todos
            {
                // The text is read before the GM and empty checks so the packet is fully read
                // either way.
                string text = Clean(r.ReadString(), 160);
                if (!c.gm || text.Length == 0) return;
                // Name and admin flag are copied into locals so every broadcast closure writes the
                // same values.
                string nm = c.name;
                bool adm = c.admin;
                Log("[gm] " + nm + ": " + text);
                foreach (Client o in clients.Values)
                    if (o.loggedIn)
                        SendSocial(o, 44, w => { w.Write(nm); w.Write(text); w.Write(adm); });
                return;
            }

            // The player key identifies the sender in all the switch cases below.
            string key = Key(c);
            switch (sub)
            {
                case 1:
                {
                    // Lists logged-in clients that have a non-empty character name.
                    var list = new List<Client>();
                    foreach (Client o in clients.Values)
                        if (o.loggedIn && !string.IsNullOrEmpty(o.name)) list.Add(o);
                    SendSocial(c, 1, w =>
                    {
                        w.Write(list.Count);
                        for (int i = 0; i < list.Count; i++) w.Write(list[i].name);
                    });
                    return;
                }

                case 2: // sussurro
                {
                    string name = Clean(r.ReadString(), 20);
                    // The declared length must be between 0 and 8000 before that many bytes are
                    // read.
                    int len = r.ReadInt32();
                    if (len < 0 || len > 8000) return;
                    byte[] payload = r.ReadBytes(len);
                    Client to = OnlineByName(name);
                    // An unknown recipient, or a whisper to oneself, gets reply 3 with the name
                    // instead of a delivery.
                    if (to == null || to == c)
                    {
                        SendSocial(c, 3, w => w.Write(name));
                        return;
                    }
                    // The raw payload goes to the recipient as world message 21, tagged with the
                    // sender's id, and is not inspected.
                    to.peer.Send(WorldProto.Build(21, w => { w.Write(c.id); w.Write(payload.Length); w.Write(payload); }));
                    return;
                }

                case 22:
                    // The karaoke table is loaded on first use.
                    if (karaoke == null) LoadKaraoke();
                    SendSocial(c, 22, WriteKaraTop);
                    return;

                case 21:
                {
                    if (karaoke == null) LoadKaraoke();
                    // The score is clamped to 0 to 5,000,000. Song and difficulty are read before
                    // the checks so the packet is consumed even when it is rejected.
                    int score = UnityEngine.Mathf.Clamp(r.ReadInt32(), 0, 5000000);
                    int song = r.ReadByte();
                    int diff = r.ReadByte();
                    if (string.IsNullOrEmpty(c.name) || score <= 0) return;
                    // Each player key has at most one record, which holds their best score.
                    KaraRec rec = karaoke.list.Find(k => k.key == key);
                    if (rec == null)
                    {
                        rec = new KaraRec { key = key };
                        karaoke.list.Add(rec);
                    }
                    else if (rec.score >= score)
                    {
                        SendSocial(c, 22, WriteKaraTop);
                        return;
                    }
                    rec.name = c.name;
                    rec.score = score;
                    rec.song = song;
                    // Difficulty is clamped to 0 to 2.
                    rec.diff = UnityEngine.Mathf.Clamp(diff, 0, 2);
                    rec.when = System.DateTime.UtcNow.Ticks;
                    // Past 500 records the list is sorted by descending score and trimmed to 500.
                    // With 501 records, the single lowest one is dropped.
                    if (karaoke.list.Count > 500)
                    {
                        karaoke.list.Sort((k1, k2) => k2.score.CompareTo(k1.score));
                        karaoke.list.RemoveRange(500, karaoke.list.Count - 500);
                    }
                    // The table is saved, then the new top list is sent to every logged-in client.
                    WriteAtomic(KaraPath, UnityEngine.JsonUtility.ToJson(karaoke, true), false);
                    foreach (Client o in clients.Values)
                        if (o.loggedIn) SendSocial(o, 22, WriteKaraTop);
                    return;
                }

                case 19:
                    OnCharacterKnown(c);
                    return;

                case 10: // criar guilda
                {
                    string name = Clean(r.ReadString(), 20);
                    string tag = Clean(r.ReadString(), 4).ToUpperInvariant();
                    int colA = r.ReadInt32();
                    int colB = r.ReadInt32();
                    int emblem = r.ReadByte();
                    // The emblem data is optional: it is read only if bytes remain, and an invalid
                    // emblem is cleared to empty rather than rejecting the guild.
                    string emblemData = r.BaseStream.Position >= r.BaseStream.Length ? "" : (r.ReadString() ?? "");
                    if (emblemData.Length > 0 && !GuildEmblem.Valid(emblemData)) emblemData = "";
                    // The checks run in order: the creator must not be in a guild, the name needs
                    // at least 3 characters, the tag needs at least 2, and the name and tag must
                    // both be free.
                    if (GuildOf(key) != null) { GuildError(c, "Você já está numa guilda."); return; }
                    if (name.Length < 3) { GuildError(c, "O nome da guilda precisa de pelo menos 3 letras."); return; }
                    if (tag.Length < 2) { GuildError(c, "A sigla precisa de 2 a 4 letras."); return; }
                    if (GuildNamed(name) != null) { GuildError(c, "Já existe uma guilda com esse nome."); return; }
                    // Tag clashes are checked case-insensitively against every existing guild.
                    foreach (GuildRec other in guilds.list)
                        if (string.Equals(other.tag, tag, System.StringComparison.OrdinalIgnoreCase))
                        { GuildError(c, "Essa sigla já está em uso."); return; }
                    var g = new GuildRec
                    {
                        name = name, tag = tag, colA = colA, colB = colB, emblem = emblem, leader = key,
                        created = System.DateTime.UtcNow.Ticks,
                        emblemData = emblemData,
                        emblemVer = GuildProgress.Hash(emblemData),
                        permsInit = true
                    };
                    // The creator's other pending requests are dropped before they are added as
                    // the first member and leader.
                    DropRequestsOf(key);
                    g.members.Add(key);
                    guilds.list.Add(g);
                    SaveGuilds();
                    Log("Guilda criada: [" + tag + "] " + name + " por " + c.name);
                    PushGuild(g);
                    return;
                }

                case 13: // convidar
                {
                    string name = Clean(r.ReadString(), 20);
                    GuildRec g = GuildOf(key);
                    if (g == null) return;
                    // Inviting needs permission 1 for the sender's rank, room in the guild, an
                    // online target, and a target not already in a guild.
                    if (!Can(g, key, 1)) { GuildError(c, "Seu cargo não pode convidar jogadores."); return; }
                    if (GuildFull(g)) { GuildError(c, "A guilda está lotada."); return; }
                    Client to = OnlineByName(name);
                    if (to == null) { GuildError(c, name + " não está online."); return; }
                    if (GuildOf(Key(to)) != null) { GuildError(c, to.name + " já está numa guilda."); return; }
                    // A player holds one pending invite, so a newer invite replaces an older one.
                    guildInvites[Key(to)] = g.name;
                    SendSocial(to, 13, w => { w.Write(g.name); w.Write(c.name ?? ""); });
                    return;
                }

                case 14: // aceitar convite
                {
                    string name = Clean(r.ReadString(), 20);
                    string invited;
                    // The accepted guild name must match the stored invite case-insensitively, or
                    // the invite counts as expired.
                    if (!guildInvites.TryGetValue(key, out invited) || !string.Equals(invited, name, System.StringComparison.OrdinalIgnoreCase))
                    { GuildError(c, "Esse convite expirou."); return; }
                    // The invite is used up before the guild lookup, so a join that fails
                    // afterwards still removes it.
                    guildInvites.Remove(key);
                    GuildRec g = GuildNamed(name);
                    if (g == null || GuildOf(key) != null) return;
                    if (GuildFull(g)) { GuildError(c, "A guilda está lotada."); return; }
                    g.members.Add(key);
                    DropRequestsOf(key);
                    SaveGuilds();
                    PushGuild(g);
                    return;
                }

                case 15: // sair
                {
                    GuildRec g = GuildOf(key);
                    if (g == null) return;
                    // The leaving member is removed from the member list and from any rank.
                    g.members.Remove(key);
                    RemoveFromRanks(g, key);
                    // When the last member leaves, the guild is deleted along with its pending
                    // progress entry.
                    if (g.members.Count == 0)
                    {
                        guilds.list.Remove(g);
                        guildProgDirty.Remove(g);
                        Log("Guilda desfeita: " + g.name);
                    }
                    else if (g.leader == key)
                    {
                        // A leaving leader is replaced by Successor, and the new leader is removed
                        // from the ranks list.
                        g.leader = Successor(g);
                        RemoveFromRanks(g, g.leader);
                    }
                    SaveGuilds();
                    // Message 12 is sent to the member who left. The remaining members are only
                    // updated if the guild still exists.
                    SendSocial(c, 12, null);
                    if (g.members.Count <= 0) return;
                    PushGuild(g);
                    return;
                }

                case 16: // expulsar
                case 17: // mudar cargo
                {
                    string name = Clean(r.ReadString(), 20);
                    GuildRec g = GuildOf(key);
                    if (g == null) return;
                    string target = null;
                    // Members are matched by name case-insensitively; if several match, the last
                    // one wins.
                    foreach (string m in g.members)
                        if (string.Equals(NameOfKey(m), name, System.StringComparison.OrdinalIgnoreCase)) target = m;
                    // No match, or targeting yourself, is silently ignored.
                    if (target == null || target == key) return;
                    if (sub == 16)
                    {
                        // Kicking needs permission 4 and a target whose rank is strictly below the
                        // sender's.
                        if (!Can(g, key, 4)) { GuildError(c, "Seu cargo não pode expulsar membros."); return; }
                        if (RankOf(g, target) >= RankOf(g, key)) { GuildError(c, "Só dá para expulsar cargos abaixo do seu."); return; }
                        g.members.Remove(target);
                        RemoveFromRanks(g, target);
                        Client kicked = OnlineByKey(target);
                        // A kicked player who is online is sent message 12.
                        if (kicked != null) SendSocial(kicked, 12, null);
                    }
                    else
                    {
                        // Only the leader can change ranks.
                        if (g.leader != key) { GuildError(c, "Só o Mestre da Guilda pode mudar cargos."); return; }
                        // Toggles the target between rank 0 and rank 1: a rank below 1 becomes 1,
                        // anything else becomes 0.
                        SetRank(g, target, RankOf(g, target) < 1 ? 1 : 0);
                    }
                    SaveGuilds();
                    PushGuild(g);
                    return;
                }

                case 18: // chat da guilda
                {
                    string text = Clean(r.ReadString(), CommChatMax);
                    GuildRec g = GuildOf(key);
                    if (g == null || text.Length == 0) return;
                    // Chat goes to every online member except the sender.
                    foreach (string m in g.members)
                    {
                        Client o = OnlineByKey(m);
                        if (o != null && o != c)
                            SendSocial(o, 18, w => { w.Write(c.name ?? ""); w.Write(text); });
                    }
                    return;
                }

                default:
                    return;
            }
        }

        // Estoques compartilhados
        // --------------------------------------------------------------------------------
        // Um estoque por guilda ou por territorio tomado. As chaves seguem "g:<guilda>"
        // e "t:<idx>" e bastam para o servidor localizar o balde - o cliente nunca
        // escolhe o caminho do arquivo.
        // Cada item e guardado como kind*100000+idx.
        // Formato: { key, [k, n=qtd] } - arrays paralelos por causa do JsonUtility,
        // que nao serializa Dictionary<int,int> (nem uma lista de pares).
        // --------------------------------------------------------------------------------
        private string StoresPath { get { return System.IO.Path.Combine(dataDir, "estoques.json"); } }

        /// <summary>
        /// Loads the stocks from disk once. The dictionary is created before the read, so an
        /// unreadable file leaves empty stocks and is not tried again.
        /// </summary>
        private void EnsureStores()
        {
            if (stores != null) return;
            stores = new Dictionary<string, Dictionary<int, int>>();
            try
            {
                if (System.IO.File.Exists(StoresPath))
                {
                    var f = UnityEngine.JsonUtility.FromJson<StoreFile>(System.IO.File.ReadAllText(StoresPath));
                    if (f != null && f.list != null)
                        for (int i = 0; i < f.list.Count; i++)
                        {
                            StoreRec r = f.list[i];
                            // Records with no key or with missing arrays are skipped.
                            if (r == null || string.IsNullOrEmpty(r.key) || r.k == null || r.n == null) continue;
                            var d = new Dictionary<int, int>();
                            // Only pairs present in both arrays are used, and zero or negative
                            // quantities are dropped. A later record with the same key replaces an
                            // earlier one.
                            for (int j = 0; j < r.k.Count && j < r.n.Count; j++)
                                if (r.n[j] > 0) d[r.k[j]] = r.n[j];
                            stores[r.key] = d;
                        }
                }
            }
            catch (System.Exception e) { Log("estoques.json ilegível: " + e.Message); }
        }

        /// <summary>
        /// Writes one record per bucket, even for empty ones, keeping only positive quantities.
        /// </summary>
        private void SaveStores()
        {
            if (stores == null) return;
            var f = new StoreFile();
            foreach (var kv in stores)
            {
                var r = new StoreRec { key = kv.Key };
                foreach (var it in kv.Value)
                    if (it.Value > 0) { r.k.Add(it.Key); r.n.Add(it.Value); }
                f.list.Add(r);
            }
            WriteAtomic(StoresPath, UnityEngine.JsonUtility.ToJson(f, false), false);
        }

        /// <summary>
        /// The save deadline is set only on the first change after a save, so a steady stream of
        /// deposits cannot keep delaying it. For example, changes at times 0 and 5 are both saved
        /// at 0 + CRankGap.
        /// </summary>
        private void MarkStoresDirty()
        {
            if (!storesDirty) storesSaveAt = SecNow + CRankGap;
            storesDirty = true;
        }

        /// <summary>
        /// Saves now if anything is pending, without waiting for the deadline.
        /// </summary>
        private void FlushStores()
        {
            if (storesDirty) { storesDirty = false; SaveStores(); }
        }

        /// <summary>
        /// Saves only once the deadline set by MarkStoresDirty has passed.
        /// </summary>
        private void PollStores()
        {
            if (storesDirty && SecNow >= storesSaveAt) { storesDirty = false; SaveStores(); }
        }

        /// <summary>
        /// Each item kind has its own valid index range. Kind 2 excludes index 0, and any other
        /// kind is rejected.
        /// </summary>
        private static bool StoreItemOk(int kind, int idx)
        {
            if (kind == 1) return idx >= 0 && idx < Materials.Count;
            if (kind == 0) return idx >= 0 && idx < PbkdfSaltLen;
            if (kind == 2) return idx > 0 && idx < 128; // resto do que a loja aceita
            return false;
        }

        // chave do estoque de quem pediu; null se a pessoa nao pode mexer nele.
        // g: guilda (tem que ser ela) - t: um territorio (tem que ser dela de fato).
        private string StoreKey(Client c, int scope, int id, out GuildRec g, out string why)
        {
            why = null;
            g = GuildOf(Key(c));
            if (g == null) { why = "Você precisa estar numa guilda."; return null; }
            if (scope == 0) return "g:" + g.name.ToLowerInvariant();
            EnsureTerritories();
            if (id < 0 || id >= terrs.Length) { why = "Território desconhecido."; return null; }
            TerrRec t = terrs[id];
            if (!string.Equals(t.owner, g.name, System.StringComparison.OrdinalIgnoreCase) || t.contest)
            { why = "O estoque é da guilda dona deste território."; return null; }
            return "t:" + id;
        }

        /// <summary>
        /// Sends up to 600 entries of a bucket. A missing bucket is sent as zero entries.
        /// </summary>
        private void SendStore(Client c, int scope, int id, string key)
        {
            Dictionary<int, int> d;
            stores.TryGetValue(key, out d);
            SendSocial(c, 139, w =>
            {
                w.Write((byte)scope);
                w.Write(id);
                int n = d != null ? System.Math.Min(d.Count, 600) : 0;
                // The count is written before the entries. The loop stops after exactly that many,
                // so the count always matches what follows.
                w.Write((short)n);
                if (d == null) return;
                int sent = 0;
                foreach (var it in d)
                {
                    if (sent++ >= n) break;
                    // Splits the packed code back apart: code 100042 becomes kind 1 and index 42.
                    w.Write((byte)(it.Key / 100000));
                    w.Write((short)(it.Key % 100000));
                    w.Write(it.Value);
                }
            });
        }

        private void StoreTell(Client c, string text)
        {
            // Reuses the layout of message 142 with kind 255, index 0 and amount 0, followed by
            // the text.
            SendSocial(c, 142, w => { w.Write((byte)255); w.Write((short)0); w.Write(0); w.Write(text ?? ""); });
        }

        private void HandleStores(Client c, byte sub, System.IO.BinaryReader r)
        {
            // Scope and id are read for every store sub-code before dispatch. An empty bucket is
            // created on first access but is not marked for saving.
            EnsureStores();
            int scope = r.ReadByte();
            int id = r.ReadInt32();
            GuildRec g; string why;
            var key = StoreKey(c, scope, id, out g, out why);
            if (key == null) { StoreTell(c, why); return; }
            Dictionary<int, int> d; if (!stores.TryGetValue(key, out d)) stores[key] = d = new Dictionary<int, int>();

            switch (sub)
            {
                case 138:
                    SendStore(c, scope, id, key);
                    break;

                case 140: // depositar
                {
                    // The deposit amount must be between 1 and 100000.
                    int kind = r.ReadByte(), idx = r.ReadInt16(), amt = r.ReadInt32();
                    if (!StoreItemOk(kind, idx) || amt <= 0 || amt > 100000) return;
                    // A bucket holds at most 600 distinct item codes, but adding to a code it
                    // already holds is always allowed.
                    if (d.Count >= 600 && !d.ContainsKey(kind * 100000 + idx)) { StoreTell(c, "O estoque está cheio de tipos diferentes."); return; }
                    int k = kind * 100000 + idx, cur; d.TryGetValue(k, out cur);
                    // The sum is computed as a long and capped at 1073741823. For example,
                    // 1073741000 plus 100000 is stored as 1073741823.
                    d[k] = (int)System.Math.Min(1073741823L, (long)cur + amt);
                    MarkStoresDirty();
                    SendStore(c, scope, id, key);
                    break;
                }

                case 141: // retirar
                {
                    int kind = r.ReadByte(), idx = r.ReadInt16(), amt = r.ReadInt32();
                    if (!StoreItemOk(kind, idx) || amt <= 0) return;
                    // GMs skip the permission check; everyone else needs the rank permission
                    // PbkdfLen.
                    if (!c.gm && !Can(g, Key(c), PbkdfLen)) { StoreTell(c, "Seu cargo não pode retirar (permissão do estandarte: Mestre e Comandante, por padrão)."); return; }
                    // To withdraw from a territory, a non-GM must currently be in that territory.
                    if (scope != 0 && !c.gm && TerrOf(c) != id) { StoreTell(c, "Vá até o território para retirar do estoque dele."); return; }
                    int k = kind * 100000 + idx, cur; d.TryGetValue(k, out cur);
                    // The withdrawal is reduced to what is in stock. A code that has run out is
                    // removed from the bucket.
                    amt = System.Math.Min(amt, cur);
                    if (amt <= 0) { StoreTell(c, "Não tem mais disso no estoque."); SendStore(c, scope, id, key); return; }
                    if (cur - amt <= 0) d.Remove(k); else d[k] = cur - amt;
                    MarkStoresDirty();
                    // Message 142 reports the amount actually withdrawn, which may be less than
                    // requested.
                    SendSocial(c, 142, w => { w.Write((byte)kind); w.Write((short)idx); w.Write(amt); });
                    SendStore(c, scope, id, key);
                    Log(c.name + " retirou " + amt + "x (" + kind + ":" + idx + ") de " + key);
                    break;
                }
            }
        }

        private string SurvDir { get { return System.IO.Path.Combine(dataDir, "survival"); } }

        /// <summary>
        /// Builds a file name by lowercasing letters and digits, replacing other characters with
        /// underscores and truncating to 60. An FNV-1a hash of the original key is appended as 8
        /// hex digits, so keys that clean to the same text, such as "a:b" and "a_b", still get
        /// different files.
        /// </summary>
        static string SurvFile(string key)
        {
            var s = new System.Text.StringBuilder();
            for (int i = 0; i < key.Length; i++) { char ch = key[i]; s.Append(char.IsLetterOrDigit(ch) ? char.ToLowerInvariant(ch) : '_'); }
            uint h = 2166136261; for (int i = 0; i < key.Length; i++) { h ^= key[i]; h *= 16777619; }
            string safe = s.ToString(); if (safe.Length > 60) safe = safe.Substring(0, 60);
            return safe + "_" + h.ToString("x8") + ".svw";
        }
        static long UnixNow() { return System.DateTimeOffset.UtcNow.ToUnixTimeSeconds(); }

        // carrega (ou cria o relogio de) um mundo; tudo que o vivo passa a saber
        // vem do disco - o que o jogador fez antes de qualquer um entrar
        WorldServer.SurvWorld LoadSurv(string key)
        {
            // Returns the cached world if there is one. Otherwise it creates a world, fills it
            // from its file if the file exists, and caches it even when the file is missing or
            // unreadable.
            SurvWorld sw;
            if (survLive.TryGetValue(key, out sw)) return sw;
            sw = new SurvWorld();
            sw.key = key; sw.idleSince = SecNow;
            try
            {
                System.IO.Directory.CreateDirectory(SurvDir);
                string path = System.IO.Path.Combine(SurvDir, SurvFile(key));
                if (System.IO.File.Exists(path))
                {
                    using (var r = new System.IO.BinaryReader(new System.IO.MemoryStream(System.IO.File.ReadAllBytes(path))))
                    {
                        // A file that does not start with the expected header is treated as
                        // unreadable. Fields read before an error stay on the world, and the rest
                        // keep their defaults.
                        if (r.ReadInt32() != 827807315) throw new System.IO.IOException("arquivo inválido");
                        int ver = r.ReadInt32();
                        sw.seed = r.ReadInt32(); sw.gen = r.ReadInt32();
                        sw.ownerKey = r.ReadString(); sw.ownerName = r.ReadString();
                        byte fl = r.ReadByte();
                        sw.open = (fl & 1) != 0; sw.guild = (fl & 2) != 0;
                        // Each list count is capped, by CommDescMax or SurvMaxDiff, before its
                        // entries are read.
                        int na = System.Math.Min(r.ReadInt32(), CommDescMax);
                        for (int i = 0; i < na; i++) sw.allow.Add(r.ReadString());
                        int nd = System.Math.Min(r.ReadInt32(), SurvMaxDiff);
                        for (int i = 0; i < nd; i++) { int k = r.ReadInt32(); sw.diff[k] = r.ReadByte(); }
                        int nr = System.Math.Min(r.ReadInt32(), SurvMaxDiff);
                        for (int i = 0; i < nr; i++) { int k = r.ReadInt32(); sw.regrow[k] = r.ReadInt64(); }
                        // Regrow entries from a file older than version 1 are discarded.
                        if (ver < 1) sw.regrow.Clear(); // campo novo da v1: arquivo antigo deixa tudo em paz
                    }
                }
            }
            catch (System.Exception e)
            {
                Log("mundo survival ilegível " + key + ": " + e.Message);
            }
            survLive[key] = sw;
            return sw;
        }

        // grava o binario; nunca sai daqui uma copia meia escrita
        void SaveSurv(WorldServer.SurvWorld sw)
        {
            try
            {
                System.IO.Directory.CreateDirectory(SurvDir);
                string path = System.IO.Path.Combine(SurvDir, SurvFile(sw.key));
                byte[] bytes;
                using (var ms = new System.IO.MemoryStream())
                using (var w = new System.IO.BinaryWriter(ms))
                {
                    // The field order mirrors LoadSurv. The version is written as 1, so regrow
                    // entries survive the next load.
                    w.Write(827807315);
                    w.Write(1);
                    w.Write(sw.seed); w.Write(sw.gen);
                    w.Write(sw.ownerKey ?? ""); w.Write(sw.ownerName ?? "");
                    w.Write((byte)((sw.open ? 1 : 0) | (sw.guild ? 2 : 0)));
                    w.Write(sw.allow.Count); foreach (var nm in sw.allow) w.Write(nm);
                    w.Write(sw.diff.Count);
                    foreach (var kv in sw.diff) { w.Write(kv.Key); w.Write(kv.Value); }
                    w.Write(sw.regrow.Count);
                    foreach (var kv in sw.regrow) { w.Write(kv.Key); w.Write(kv.Value); }
                    w.Flush(); bytes = ms.ToArray();
                }
                // The data is first written to a .tmp file. If a file already exists it is
                // replaced through File.Replace, keeping a .bak copy, or overwritten by copying if
                // that fails. Otherwise the .tmp file is moved into place.
                string tmp = path + ".tmp";
                System.IO.File.WriteAllBytes(tmp, bytes);
                if (System.IO.File.Exists(path))
                {
                    try { System.IO.File.Replace(tmp, path, path + ".bak"); }
                    catch { System.IO.File.Copy(tmp, path, true); System.IO.File.Delete(tmp); }
                }
                else System.IO.File.Move(tmp, path);
            }
            catch (System.Exception e)
            {
                Log("falha ao gravar o mundo survival " + sw.key + ": " + e.Message);
            }
        }

        void MarkSurvDirty(WorldServer.SurvWorld sw)
        {
            // As with the stocks, only the first change sets the deadline, here CRankSaveEvery
            // seconds ahead.
            if (!sw.dirty) sw.saveAt = SecNow + CRankSaveEvery;
            sw.dirty = true;
        }

        // grava sujos e solta do servidor quem ninguem visita
        void PollSurv()
        {
            // Runs its work at most once every 2 seconds.
            double now = SecNow;
            if (now < survPollAt) return;
            survPollAt = now + 2.0;
            long unow = UnixNow();
            List<string> coolk = null;
            foreach (var kv in survLive)
            {
                SurvWorld sw = kv.Value;
                // reprodução: tendo hora marcada e vencida, o bloco volta -
                // manda o comando pra todo mundo e tira da memória.
                if (sw.regrow.Count > 0)
                {
                    List<int> grown = null;
                    // Regrow times are Unix seconds. Due entries are collected first because the
                    // dictionary cannot be changed while it is being enumerated.
                    foreach (var rg in sw.regrow) if (rg.Value <= unow)
                    { if (grown == null) grown = new List<int>(); grown.Add(rg.Key); }
                    if (grown != null)
                    {
                        // A regrown block is removed from both regrow and diff, the world is
                        // marked for saving, and the change is relayed as op 0.
                        foreach (int idx in grown) { sw.regrow.Remove(idx); sw.diff.Remove(idx); }
                        MarkSurvDirty(sw);
                        SurvRelayOps(sw, 0, grown, null);
                    }
                }
                if (sw.dirty && now >= sw.saveAt) { sw.dirty = false; SaveSurv(sw); }
                // A world with subscribers keeps its idle clock at now. A world with none, no
                // unsaved changes and more than 300 idle seconds is unloaded after the loop.
                if (sw.subs.Count > 0) sw.idleSince = now;
                else if (!sw.dirty && now - sw.idleSince > 300.0)
                { if (coolk == null) coolk = new List<string>(); coolk.Add(kv.Key); }
            }
            if (coolk != null) for (int i = 0; i < coolk.Count; i++) survLive.Remove(coolk[i]);
        }

        void FlushSurv()
        {
            // Saves every dirty world immediately, without waiting for deadlines.
            foreach (var sw in survLive.Values) if (sw.dirty) { sw.dirty = false; SaveSurv(sw); }
        }

        void SurvDropClient(Client c)
        {
            // Removes the client from every world it subscribed to, and resends the roster only
            // where it was actually removed.
            foreach (var sw in survLive.Values)
                if (sw.subs.Remove(c.id)) SurvSendRoster(sw);
        }

        string SurvKeyOf(Client c) { return "sv:" + Key(c); }

        bool SurvCanEnter(Client c, SurvWorld sw)
        {
            // Entry is granted to a GM, the owner, anyone if the world is open, a name on the
            // allow list (case-insensitive), or, when the guild flag is set, any member of the
            // owner's guild.
            if (c.gm || sw.ownerKey == Key(c) || sw.open) return true;
            for (int i = 0; i < sw.allow.Count; i++)
                if (string.Equals(sw.allow[i], c.name, System.StringComparison.OrdinalIgnoreCase)) return true;
            if (sw.guild)
            {
                GuildRec g = GuildOf(Key(c));
                if (g != null && g.members.Contains(sw.ownerKey)) return true;
            }
            return false;
        }

        /// <summary>
        /// Picks the owner's id if the owner is subscribed and known. Otherwise it takes the first
        /// subscriber, or 0 when there are none.
        /// </summary>
        uint SurvConductor(SurvWorld sw)
        {
            for (int i = 0; i < sw.subs.Count; i++)
            {
                Client c;
                if (byId.TryGetValue(sw.subs[i], out c) && Key(c) == sw.ownerKey) return sw.subs[i];
            }
            return sw.subs.Count > 0 ? sw.subs[0] : 0u;
        }

        void SurvSendRoster(SurvWorld sw)
        {
            uint cond = SurvConductor(sw);
            // The subscriber ids are copied once, so every logged-in subscriber receives the same
            // key, conductor and id list.
            List<uint> ids = new List<uint>(sw.subs);
            string key = sw.key;
            for (int i = 0; i < sw.subs.Count; i++)
            {
                uint sid = sw.subs[i];
                Client c;
                if (byId.TryGetValue(sid, out c) && c.loggedIn)
                    SendSocial(c, 149, w =>
                    {
                        w.Write(key); w.Write(cond);
                        w.Write(ids.Count);
                        for (int k = 0; k < ids.Count; k++) w.Write(ids[k]);
                    });
            }
        }

        void SurvReject(Client c, string text)
        {
            // Sends the rejection text as message 147.
            SendSocial(c, 147, w => w.Write(text ?? ""));
        }
    }
}
