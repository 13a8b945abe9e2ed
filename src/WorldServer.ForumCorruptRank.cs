/*
 * Serves three features of the world server's social side: player communities with a paged forum
 * and a live chat, a per-season leaderboard of timed Rupture runs, and a clean-up pass over loaded
 * guild data. HandleCommunity decodes each community packet, checks rate limits, membership and
 * ownership against the shared comms, commForums and commChat state, and answers through
 * SendCommInfo, SendCommTopics, SendCommPosts or a chat broadcast. HandleCorruptRank validates a
 * submitted time against the player's best record in the current season, updates corruptRank and
 * marks it dirty, and then replies with the status and the top list. PollCorruptRank saves that
 * dirty data on a timer and prunes the anti-spam stamps, while FlushCorruptRank saves it at once.
 * The sorted leaderboard view is cached and rebuilt only after corruptRankSorted is cleared.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;

namespace SelvaNex
{
    public partial class WorldServer : MonoBehaviour
    {
        // =====================================================================
        //  COMUNIDADES — criação pelos JOGADORES. Cada uma tem nome, descrição,
        //  emblema + cor e o FÓRUM DELA: tópicos com respostas. Lista de membros
        //  é livre (uma comunidade é um clubinho de gente que se importa).
        // =====================================================================
        void SendCommInfo(Client c, CommRec cm)
        {
            // The key decides two per-viewer flags below: whether this client owns the community
            // and whether it is a member.
            string key = Key(c);
            // The online count is the number of member keys that are also in the set of online
            // keys, so a member with no session adds nothing.
            var online = OnlineKeys();
            int on = 0; foreach (string k in cm.members) if (online.Contains(k)) on++;
            // The log may be absent, for example when nobody has chatted yet, and then zero lines
            // are sent.
            commChat.TryGetValue(cm.id, out var log);
            SendSocial(c, 104, w =>
            {
                w.Write(cm.id); w.Write(cm.name); w.Write(cm.desc ?? ""); w.Write(cm.color);
                w.Write((byte)cm.emblem); w.Write(cm.ownerName ?? "");
                w.Write(cm.owner == key);
                w.Write(cm.set.Contains(key)); w.Write(cm.members.Count); w.Write(on);
                w.Write(cm.topics); w.Write(cm.created);
                // Each log entry is a pair of sender name and text, as appended by the chat case
                // of HandleCommunity, and the entry count is sent as a single byte.
                int n = log != null ? log.Count : 0; w.Write((byte)n);
                for (int i = 0; i < n; i++) { w.Write(log[i][0]); w.Write(log[i][1]); }
            });
        }

        /// <summary>
        /// Works on a copy of the forum's list, so sorting never changes the stored order of
        /// topics.
        /// </summary>
        static List<CommTopic> SortedTopics(CommForum f)
        {
            // fixados primeiro, depois os mais recentes
            List<CommTopic> l = new List<CommTopic>(f.topics);
            // A pinned topic always sorts above an unpinned one. Within each group, a larger
            // last-activity tick comes first, so a topic that gets a new reply rises to the top.
            l.Sort((a, b) => a.pinned != b.pinned ? (a.pinned ? -1 : 1) : b.last.CompareTo(a.last));
            return l;
        }

        void SendCommTopics(Client c, CommRec cm, int page)
        {
            List<CommTopic> topics = SortedTopics(Forum(cm.id));
            // Pages hold 20 topics and there is always at least one page. With 45 topics there are
            // (45 + 19) / 20 = 3 pages, and a request for page 7 is clamped to page 2, which
            // starts at 40 and sends n = 5 topics.
            int pages = Math.Max(1, (topics.Count + 20 - 1) / 20);
            page = Mathf.Clamp(page, 0, pages - 1);
            int from = page * 20, n = Math.Max(0, Math.Min(20, topics.Count - from));
            SendSocial(c, 105, w =>
            {
                w.Write(cm.id); w.Write((ushort)page); w.Write((ushort)pages);
                w.Write(topics.Count); w.Write((byte)n);
                for (int i = 0; i < n; i++)
                {
                    var t = topics[from + i];
                    w.Write(t.id); w.Write(t.title); w.Write(t.author);
                    // The first post opens the topic, so the reply count is the post count minus
                    // one, and never below zero.
                    w.Write(t.created); w.Write(t.last); w.Write(Math.Max(0, t.posts.Count - 1));  // respostas
                    w.Write(t.pinned);
                    // última resposta (quem falou por último)
                    w.Write(t.posts.Count > 0 ? t.posts[t.posts.Count - 1].author : t.author);
                }
            });
        }

        /// <summary>
        /// Sends one page of up to 15 posts from a topic, with the flags that let the client offer
        /// to manage the topic or delete a post.
        /// </summary>
        void SendCommPosts(Client c, CommRec cm, CommTopic t, int page)
        {
            string key = Key(c);
            bool owner = cm.owner == key;
            int pages = Math.Max(1, (t.posts.Count + 15 - 1) / 15);
            // A page of 65535 or more means the last page, which is how the reply case jumps to
            // the newest post. With 31 posts there are 3 pages, so 65535 becomes page 2, with from
            // = 30 and one post.
            page = page >= 65535 ? pages - 1 : Mathf.Clamp(page, 0, pages - 1);
            int from = page * 15, n = Math.Max(0, Math.Min(15, t.posts.Count - from));
            SendSocial(c, 106, w =>
            {
                w.Write(cm.id); w.Write(t.id); w.Write(t.title); w.Write(t.author);
                w.Write(t.pinned);
                // The community owner and the topic's author can both manage the topic.
                w.Write(owner || t.authorKey == key);          // pode gerenciar o tópico
                w.Write((ushort)page); w.Write((ushort)pages); w.Write(t.posts.Count);
                w.Write((byte)n);
                for (int i = 0; i < n; i++)
                {
                    var p = t.posts[from + i];
                    w.Write(p.id); w.Write(p.author); w.Write(p.when); w.Write(p.text);
                    // The owner can delete any post, and any other member can delete only their
                    // own posts, matched by key rather than display name.
                    w.Write(owner || p.authorKey == key);      // pode apagar ESTE post
                }
            });
        }

        /// <summary>
        /// Searches the topics one by one and returns null when no topic has that id. Callers treat
        /// null as a topic that has been deleted.
        /// </summary>
        CommTopic TopicById(CommForum f, int id)
        {
            foreach (var t in f.topics) if (t.id == id) return t;
            return null;
        }

        /// <summary>
        /// Decodes and runs one community request by its sub-code. Clients that have not logged in
        /// with a name are ignored.
        /// </summary>
        void HandleCommunity(Client c, byte sub, BinaryReader r)
        {
            // Community data must be loaded before any lookup below, so this runs first.
            EnsureCommunities();
            if (string.IsNullOrEmpty(c.name)) return;     // precisa entrar pra usar
            string key = Key(c);
            var rate = RateOf(key);
            float now = Time.realtimeSinceStartup;

            // ANTIABUSO das consultas de LEITURA (lista, info, tópicos, posts):
            // janela de 4s, no máximo 12 pedidos.
            if (sub == 100 || sub == 104 || sub == 105 || sub == 106)
            {
                // This is a fixed window and not a sliding one. The counter resets only once 4
                // seconds have passed since the window opened, and read requests past the 12th in
                // a window are dropped with no reply.
                if (now - rate.readWin > 4f) { rate.readWin = now; rate.readN = 0; }
                if (++rate.readN > 12) return;
            }

            switch (sub)
            {
                case 100:   // lista
                {
                    // The search text is cleaned and limited to 24 characters before the list is
                    // built.
                    string q = Clean(r.ReadString(), 24);
                    int pg = r.ReadUInt16();
                    bool mine = r.ReadBoolean();
                    SendCommList(c, q, pg, mine);
                    break;
                }
                case 101:   // criar
                {
                    string name = Clean(r.ReadString(), 24);
                    string desc = Clean(r.ReadString(), CommDescMax);
                    // Only the low 24 bits are kept, so any value becomes a plain RGB colour.
                    int color = r.ReadInt32() & 0xFFFFFF;
                    int em = r.ReadByte();
                    if (name.Length < 3) { CommError(c, "O nome da comunidade precisa de pelo menos 3 letras."); break; }
                    // Names are unique regardless of letter case, so a name that differs from an
                    // existing one only in case is rejected.
                    foreach (var k in comms.list)
                        if (string.Equals(k.name, name, StringComparison.OrdinalIgnoreCase))
                        { CommError(c, "Já existe uma comunidade com esse nome."); return; }
                    // limite de comunidades POR DONO (nome único o servidor já garante)
                    int owned = 0;
                    foreach (var o in comms.list) if (o.owner == key) owned++;
                    if (owned >= 5) { CommError(c, "Você já é dono de 5 comunidades (o máximo)."); break; }
                    // The creation cooldown is checked last and the timestamp is set only after
                    // every check passes, so a rejected attempt does not start the wait.
                    if (now - rate.create < CommCreateGap)
                    { CommError(c, "Espere alguns minutos para criar outra comunidade."); break; }
                    rate.create = now;
                    long t = DateTime.UtcNow.Ticks;
                    // Ids come from a counter that only increases, so the id of a dissolved
                    // community is not given out again. An emblem index outside 0..11 is clamped
                    // into that range.
                    CommRec cm = new CommRec { id = comms.nextId++, name = name, desc = desc, owner = key,
                        ownerName = c.name, color = color, emblem = Mathf.Clamp(em, 0, 11), created = t, last = t };
                    // The members list keeps the join order and the set mirrors it for fast
                    // lookups, so every change below updates both.
                    cm.members.Add(key); cm.set = new HashSet<string>(cm.members);
                    comms.list.Add(cm);
                    SaveCommunities();
                    Log("Comunidade criada: " + name + " (#" + cm.id + ") por " + c.name);
                    SendCommInfo(c, cm);
                    SendCommTopics(c, cm, 0);
                    break;
                }
                case 102:   // entrar
                case 103:   // sair
                {
                    // Join and leave share this lookup. A missing community answers with an error
                    // and nothing else.
                    CommRec cm = CommById(r.ReadInt32());
                    if (cm == null) { CommError(c, "Essa comunidade não existe mais."); break; }
                    if (sub == 102)
                    {
                        // The set rejects a duplicate, so joining twice neither adds a second
                        // entry nor saves again.
                        if (cm.set.Add(key)) { cm.members.Add(key); SaveCommunities(); }
                    }
                    else
                    {
                        // o DONO sai = a comunidade passa pra outro membro (ou é desfeita
                        // se não sobra ninguém — aí o fórum vai junto, evita comunidade fantasma)
                        if (!cm.set.Remove(key)) break;
                        cm.members.Remove(key);
                        // When the last member leaves, the community is removed together with its
                        // in-memory forum and chat.
                        if (cm.members.Count == 0)
                        {
                            comms.list.Remove(cm);
                            commForums.Remove(cm.id); commChat.Remove(cm.id);
                            // The forum file is renamed with a deletion suffix and the current
                            // ticks rather than deleted. A failed rename is ignored, so the
                            // dissolution still goes ahead.
                            try { if (File.Exists(ForumPath(cm.id)))
                                  File.Move(ForumPath(cm.id), ForumPath(cm.id) + ".apagado-" + DateTime.UtcNow.Ticks); } catch { }
                            Log("Comunidade desfeita: " + cm.name + " (#" + cm.id + ")");
                            SaveCommunities();
                            // An id of 0 with an empty name tells the client that the community no
                            // longer exists. The break skips the info update, which would describe
                            // a community that has been removed.
                            SendSocial(c, 103, w => { w.Write((int)0); w.Write(""); });
                            break;
                        }
                        // Ownership passes to members[0], which is the remaining member who has
                        // been in the list the longest.
                        if (cm.owner == key) { cm.owner = cm.members[0]; cm.ownerName = NameOfKey(cm.owner); }
                        SaveCommunities();
                        SendSocial(c, 103, w => { w.Write(cm.id); w.Write(cm.name); });
                    }
                    SendCommInfo(c, cm);
                    break;
                }
                case 104:   // info
                {
                    CommRec cm = CommById(r.ReadInt32());
                    if (cm == null) { CommError(c, "Essa comunidade não existe mais."); break; }
                    SendCommInfo(c, cm);
                    break;
                }
                case 105:   // tópicos
                {
                    CommRec cm = CommById(r.ReadInt32());
                    // Every field is read before the null check, so the request is fully consumed
                    // either way.
                    int page = r.ReadUInt16();
                    if (cm == null) { CommError(c, "Essa comunidade não existe mais."); break; }
                    SendCommTopics(c, cm, page);
                    break;
                }
                case 106:   // posts
                {
                    CommRec cm = CommById(r.ReadInt32());
                    int topicId = r.ReadInt32();
                    int page = r.ReadUInt16();
                    if (cm == null) { CommError(c, "Essa comunidade não existe mais."); break; }
                    var t = TopicById(Forum(cm.id), topicId);
                    // If the topic is gone, the client also gets the first topic page so its view
                    // catches up.
                    if (t == null) { CommError(c, "Esse tópico foi apagado."); SendCommTopics(c, cm, 0); break; }
                    SendCommPosts(c, cm, t, page);
                    break;
                }
                case 107:   // novo tópico
                {
                    CommRec cm = CommById(r.ReadInt32());
                    string title = Clean(r.ReadString(), CommTitleMax);
                    string text = CleanPost(r.ReadString(), CommPostMax);
                    if (cm == null) { CommError(c, "Essa comunidade não existe mais."); break; }
                    if (!cm.set.Contains(key)) { CommError(c, "Entre na comunidade para criar tópicos."); break; }
                    if (title.Length < 3) { CommError(c, "O título precisa de pelo menos 3 letras."); break; }
                    if (text.Length < 1) { CommError(c, "Escreva alguma coisa no tópico."); break; }
                    // The topic cooldown is checked before the forum is fetched. Opening a topic
                    // also sets the reply timer, so the author cannot reply straight away either.
                    if (now - rate.topic < CommTopicGap)
                    { CommError(c, "Calma! Espere um minuto para abrir outro tópico."); break; }
                    var fr = Forum(cm.id);
                    // Once the forum reaches the cap, no new topics are allowed until some are
                    // deleted. Replies are still accepted.
                    if (fr.topics.Count >= CommTopicsMax)
                    { CommError(c, "Esta comunidade chegou ao limite de tópicos. O dono precisa apagar alguns."); break; }
                    rate.topic = now; rate.post = now;
                    long t = DateTime.UtcNow.Ticks;
                    var tp = new CommTopic { id = fr.nextTopic++, title = title, author = c.name, authorKey = key,
                        created = t, last = t };
                    // The topic's own text is stored as post one. This is why reply counts
                    // subtract one and why the delete-post case refuses to remove posts[0].
                    tp.posts.Add(new CommPost { id = tp.nextPost++, author = c.name, authorKey = key, text = text, when = t });
                    fr.topics.Add(tp);
                    // The forum is saved now. The community record only gets a new topic count and
                    // activity time and is marked dirty, so it is saved later.
                    SaveForum(cm.id); cm.topics = fr.topics.Count; cm.last = t; commsDirty = true;
                    SendCommPosts(c, cm, tp, 0);
                    break;
                }
                case 108:   // responder
                {
                    CommRec cm = CommById(r.ReadInt32());
                    int topicId = r.ReadInt32();
                    string text = CleanPost(r.ReadString(), CommPostMax);
                    if (cm == null) { CommError(c, "Essa comunidade não existe mais."); break; }
                    if (!cm.set.Contains(key)) { CommError(c, "Entre na comunidade para responder."); break; }
                    // An empty reply is ignored with no message to the client.
                    if (text.Length < 1) break;
                    var tp = TopicById(Forum(cm.id), topicId);
                    if (tp == null) { CommError(c, "Esse tópico foi apagado."); break; }
                    // Replies need at least 8 seconds between them for each player key.
                    if (now - rate.post < 8f)
                    { CommError(c, "Calma! Espere alguns segundos antes de postar de novo."); break; }
                    if (tp.posts.Count >= 5000)
                    { CommError(c, "Este tópico está cheio. Abra um tópico novo."); break; }
                    rate.post = now;
                    long t = DateTime.UtcNow.Ticks;
                    tp.posts.Add(new CommPost { id = tp.nextPost++, author = c.name, authorKey = key, text = text, when = t });
                    // Updating last moves this topic to the top of its group in SortedTopics.
                    tp.last = t;
                    SaveForum(cm.id); cm.last = t; commsDirty = true;
                    SendCommPosts(c, cm, tp, 65535);     // última página: a resposta nova aparece
                    break;
                }
                case 111:   // fixar tópico
                case 109:   // apagar tópico
                {
                    CommRec cm = CommById(r.ReadInt32());
                    int topicId = r.ReadInt32();
                    // Pin and delete ignore an unknown community without sending anything back.
                    if (cm == null) break;
                    var fr = Forum(cm.id);
                    var tp = TopicById(fr, topicId);
                    if (tp == null) { SendCommTopics(c, cm, 0); break; }
                    if (sub == 111)
                    {
                        if (cm.owner != key) { CommError(c, "Só o dono da comunidade pode fixar tópicos."); break; }
                        // Each request flips the pin, so sending it twice leaves the topic as it
                        // was.
                        tp.pinned = !tp.pinned;
                    }
                    else
                    {
                        if (cm.owner != key && tp.authorKey != key)
                        { CommError(c, "Só o dono da comunidade ou o autor pode apagar o tópico."); break; }
                        // Removing the topic removes all of its posts with it. The community's
                        // topic count is updated and the record is marked dirty.
                        fr.topics.Remove(tp);
                        cm.topics = fr.topics.Count; commsDirty = true;
                    }
                    // The forum is saved and the first topic page is resent after both pinning and
                    // deleting.
                    SaveForum(cm.id);
                    SendCommTopics(c, cm, 0);
                    break;
                }
                case 110:   // apagar post
                {
                    CommRec cm = CommById(r.ReadInt32());
                    int topicId = r.ReadInt32(), postId = r.ReadInt32();
                    int page = r.ReadUInt16();
                    if (cm == null) break;
                    var fr = Forum(cm.id);
                    var tp = TopicById(fr, topicId);
                    if (tp == null) { SendCommTopics(c, cm, 0); break; }
                    var p = tp.posts.Find(x => x.id == postId);
                    // If the post no longer exists, the same page is resent so the client's view
                    // is refreshed.
                    if (p == null) { SendCommPosts(c, cm, tp, page); break; }
                    if (cm.owner != key && p.authorKey != key)
                    { CommError(c, "Só o dono da comunidade ou o autor pode apagar o post."); break; }
                    // The opening post cannot be removed on its own, because posts[0] must stay
                    // the topic's first post.
                    if (tp.posts.Count > 0 && tp.posts[0] == p)
                    { CommError(c, "Esse é o post que abre o tópico: apague o tópico inteiro."); break; }
                    // Deleting a reply leaves the topic's last-activity time unchanged, so its
                    // place in the topic list does not move.
                    tp.posts.Remove(p);
                    SaveForum(cm.id);
                    SendCommPosts(c, cm, tp, page);
                    break;
                }
                case 112:   // chat
                {
                    CommRec cm = CommById(r.ReadInt32());
                    // Empty chat messages and unknown communities are dropped without a reply.
                    string text = Clean(r.ReadString(), CommChatMax);
                    if (cm == null || text.Length == 0) break;
                    if (!cm.set.Contains(key)) { CommError(c, "Entre na comunidade para usar o chat."); break; }
                    // anti-flood do chat: janela de 5s, máx 5 mensagens
                    if (now - rate.chatWin > 5f) { rate.chatWin = now; rate.chatN = 0; }
                    // The window restarts 5 seconds after it opened. The sixth and later messages
                    // in a window are refused with an error message.
                    if (++rate.chatN > 5) { CommError(c, "Calma! Você está mandando mensagens rápido demais."); break; }
                    if (!commChat.TryGetValue(cm.id, out var log))
                        commChat[cm.id] = log = new List<string[]>();
                    log.Add(new[] { c.name, text });
                    // Only the newest CommChatKeep lines are kept, and the oldest is dropped
                    // first. SendCommInfo sends this same log to a client who opens the community.
                    if (log.Count > CommChatKeep) log.RemoveAt(0);
                    // retransmite pra quem está ONLINE na comunidade
                    string who = c.name;
                    // Every logged-in client whose key is in the member set receives the message,
                    // including the sender.
                    foreach (var o in clients.Values)
                    {
                        if (!o.loggedIn || string.IsNullOrEmpty(o.name)) continue;
                        if (!cm.set.Contains(Key(o))) continue;
                        SendSocial(o, 112, w =>
                        { w.Write(who); w.Write(text); w.Write(cm.name); w.Write(cm.id); });
                    }
                    break;
                }
            }
        }

        // =====================================================================
        //  RANKING DAS CORRUPÇÕES (server-authoritative).
        //  O cliente mede o tempo de uma Ruptura e manda (tier, ms) com o grupo.
        //  O servidor SÓ aceita o tempo se a Ruptura é um passo POSSÍVEL a partir
        //  do NÍVEL MÁXIMO JÁ REGISTRADO do jogador:
        //      tier <= maxRegistrado + 1
        //  Cada jogador tem UM registro por temporada: vale a Ruptura mais alta e,
        //  na mesma Ruptura, o menor tempo.
        //
        //  CONFERÊNCIA DO GRUPO: um amigo citado no grupo pode CONFIRMAR um salto
        //  maior — precisa estar logado AGORA, no mesmo mundo e PERTO de você, e já
        //  ter registrado a Ruptura anterior (ou ser GM).
        //  O GM entra direto (ferramenta de teste).
        //
        //  TEMPORADAS: a exibição mostra só os registros da temporada atual; os
        //  antigos ficam armazenados, fora da exibição.
        // =====================================================================

        // ======================================================================
        //  ARQUIVO + APURAÇÃO
        // ======================================================================

        string CorruptRankPath { get { return Path.Combine(dataDir, "corruption_rank.json"); } }

        /// <summary>
        /// A missing file starts an empty store. A file that cannot be read or parsed is logged and
        /// also replaced by an empty store, so the server keeps running either way.
        /// </summary>
        void LoadCorruptRank()
        {
            try
            {
                corruptRank = File.Exists(CorruptRankPath)
                    ? JsonUtility.FromJson<CorruptRankStore>(File.ReadAllText(CorruptRankPath))
                    : new CorruptRankStore();
            }
            catch (Exception e)
            {
                Log("corruption_rank.json ilegível: " + e.Message);
                corruptRank = new CorruptRankStore();
            }
            // The steps below repair loaded data. They fill in null lists, set the season to at
            // least 1, drop records without a key, and clamp tier and time into the accepted
            // ranges.
            if (corruptRank == null) corruptRank = new CorruptRankStore();
            if (corruptRank.list == null) corruptRank.list = new List<CorruptRankRec>();
            if (corruptRank.season <= 0) corruptRank.season = 1;
            corruptRank.list.RemoveAll(x => x == null || string.IsNullOrEmpty(x.key));
            foreach (var rec in corruptRank.list)
            {
                if (rec.party == null) rec.party = new List<string>();
                // A record with no season is assigned to the current one.
                if (rec.season <= 0) rec.season = corruptRank.season;
                rec.tier = Mathf.Clamp(rec.tier, 1, CRankMaxTier);
                rec.ms = Mathf.Clamp(rec.ms, CRankMinMs, CRankMaxMs);
            }
            // Loaded data may differ from the cached view, so the view is marked for a rebuild.
            corruptRankSorted = false;
            Log(corruptRank.list.Count + " registro(s) no ranking das Corrupções (temporada " + corruptRank.season + ").");
        }

        void SaveCorruptRank()
        {
            if (corruptRank == null) return;
            // The JSON is written with pretty printing.
            WriteAtomic(CorruptRankPath, JsonUtility.ToJson(corruptRank, true), false);
        }

        /// <summary>
        /// Runs periodically. It saves dirty ranking data at most once per CRankSaveEvery seconds,
        /// so a burst of results leads to a single write.
        /// </summary>
        void PollCorruptRank()
        {
            if (corruptRank == null) return;
            double now = SecNow;
            if (corruptRankDirty && now >= corruptRankSaveAt)
            {
                corruptRankDirty = false;
                // The next save is timed from this save, not from when the data became dirty.
                corruptRankSaveAt = now + CRankSaveEvery;
                SaveCorruptRank();
            }
            // Every 600 seconds, submission stamps older than 120 seconds are removed, so the
            // dictionary does not keep growing with players who have left.
            if (now >= corruptRankPruneAt)
            {
                // limpa os carimbos anti-enxurrada antigos
                corruptRankPruneAt = now + 600d;
                // Keys are collected first, because a dictionary cannot be changed while it is
                // being enumerated.
                var old = new List<string>();
                foreach (var kv in corruptRankLast) if (now - kv.Value > 120d) old.Add(kv.Key);
                foreach (string k in old) corruptRankLast.Remove(k);
            }
        }

        /// <summary>
        /// Saves at once if anything is pending, without waiting for the save timer.
        /// </summary>
        void FlushCorruptRank()
        {
            if (corruptRank != null && corruptRankDirty)
            {
                corruptRankDirty = false;
                SaveCorruptRank();
            }
        }

        // Ruptura mais alta primeiro, depois o menor tempo, depois quem chegou antes
        static int CorruptRankCmp(CorruptRankRec a, CorruptRankRec b)
        {
            // Higher tier comes first. For example, tier 6 at any time ranks above tier 5, and at
            // tier 5 a run of 80000 ms ranks above one of 90000 ms.
            int c = b.tier.CompareTo(a.tier);
            if (c != 0) return c;
            c = a.ms.CompareTo(b.ms);
            if (c != 0) return c;
            // On a tie in tier and time, the earlier submission ranks higher.
            return a.when.CompareTo(b.when);
        }

        /// <summary>
        /// Rebuilds the cached current-season view only after something has cleared
        /// corruptRankSorted, so repeated top-list requests reuse the same sorted list.
        /// </summary>
        void SortCorruptRank()
        {
            if (corruptRankSorted) return;
            int s = corruptRank.season;
            corruptRankView = corruptRank.list.FindAll(x => x.season == s);
            corruptRankView.Sort(CorruptRankCmp);
            corruptRankSorted = true;
        }

        /// <summary>
        /// Only records from the current season are returned, so in a new season every player again
        /// starts with allowed tier 1.
        /// </summary>
        CorruptRankRec CorruptRecOf(string key)
        {
            int s = corruptRank.season;
            foreach (var rec in corruptRank.list)
                if (rec.season == s && rec.key == key) return rec;
            return null;
        }

        /// <summary>
        /// Maps member keys to guild tags and rebuilds the map at most every 15 seconds. If a key
        /// appears in more than one guild, the guild later in the list wins.
        /// </summary>
        Dictionary<string, string> CorruptGuildTags()
        {
            double now = SecNow;
            if (now - corruptTagsAt < 15d) return corruptTags;
            corruptTagsAt = now;
            corruptTags.Clear();
            if (guilds != null)
                foreach (var g in guilds.list)
                    foreach (string m in g.members)
                        corruptTags[m] = g.tag ?? "";
            return corruptTags;
        }

        static bool CorruptNear(Client a, Client b)
        {
            // Both players need a state array with at least 14 entries. Otherwise they never count
            // as near.
            if (a.state == null || b.state == null || a.state.Length < 14 || b.state.Length < 14) return false;
            // The first two state entries must match before the distance is compared.
            if (a.state[0] != b.state[0] || a.state[1] != b.state[1]) return false;
            // The squared distance must be under 250000, which means the players are less than 500
            // units apart.
            return (StatePos(a.state) - StatePos(b.state)).sqrMagnitude < 250000f;
        }

        /// <summary>
        /// Returns true when a named group member is online, is not the claimant, and is near the
        /// claimant, and is either a GM or has a current-season record at least one tier below the
        /// claim. For example, a claim of tier 7 is confirmed by a nearby friend with a tier 6
        /// record.
        /// </summary>
        bool CorruptPartyVouches(Client c, List<string> party, int tier)
        {
            foreach (string name in party)
            {
                Client o = OnlineByName(name);
                if (o == null || o == c || !CorruptNear(c, o)) continue;
                if (o.gm) return true;
                var rec = CorruptRecOf(Key(o));
                if (rec != null && rec.tier >= tier - 1) return true;
            }
            return false;
        }

        void HandleCorruptRank(Client c, byte sub, BinaryReader r)
        {
            // The ranking is loaded the first time a ranking request arrives.
            if (corruptRank == null) LoadCorruptRank();
            string key = Key(c);
            // Sub-code 64 requests the top list, 63 submits a result, and all other codes are
            // ignored.
            if (sub == 64) { SendCorruptTop(c, key); return; }
            if (sub != 63) return;

            int tier = r.ReadByte();
            int ms = r.ReadInt32();
            int cls = r.ReadByte();
            int count = r.ReadByte();
            // A packet listing more than 8 names is dropped entirely.
            if (count > 8) return;
            var party = new List<string>();
            for (int i = 0; i < count; i++)
            {
                string nm = Clean(r.ReadString(), 20);
                // Every listed name is still read so the stream stays aligned. Names that are
                // empty, equal to the sender's name, or past the fourth kept name are skipped.
                if (nm.Length == 0 || party.Count >= 4 || string.Equals(nm, c.name, StringComparison.OrdinalIgnoreCase)) continue;
                bool dup = false;
                foreach (string p in party)
                    if (string.Equals(p, nm, StringComparison.OrdinalIgnoreCase)) { dup = true; break; }
                if (!dup) party.Add(nm);
            }
            // The GM test flag is optional. A packet that ends after the names counts as false.
            bool gmTest = r.BaseStream.Position < r.BaseStream.Length && r.ReadBoolean();
            if (string.IsNullOrEmpty(c.name)) return;
            // A non-GM that sets the test flag gets no reply.
            if (gmTest && !c.gm) return;

            var rec = CorruptRecOf(key);
            // Without a record the player may submit tier 1. With a tier 4 record they may submit
            // up to tier 5, and never above CRankMaxTier.
            int allowed = Mathf.Min(CRankMaxTier, (rec != null ? rec.tier : 0) + 1);
            double now = SecNow;
            // Non-GMs submitting again within CRankGap seconds get status 4. The stamp is written
            // before validation, so rejected submissions also restart the wait.
            if (!c.gm && corruptRankLast.TryGetValue(key, out double last) && now - last < CRankGap)
            { CorruptRankReply(c, 4, allowed); return; }
            corruptRankLast[key] = now;

            // Tiers and times outside the accepted ranges get status 2 and are logged.
            if (tier < 1 || tier > CRankMaxTier || ms < CRankMinMs || ms > CRankMaxMs)
            {
                Log("[corrupção] resultado recusado de " + c.name + " (" + c.user + "): Ruptura " + tier + ", " + ms + " ms");
                CorruptRankReply(c, 2, allowed);
                return;
            }
            // A tier above the allowed step gets status 3 unless the sender is a GM or a nearby
            // group member confirms it.
            if (!c.gm && tier > allowed && !CorruptPartyVouches(c, party, tier))
            {
                Log("[corrupção] Ruptura " + tier + " recusada para " + c.name + " (" + c.user + "): o máximo registrado permite até " + allowed);
                CorruptRankReply(c, 3, allowed);
                return;
            }

            // A result counts as an improvement if there was no record, the tier is higher, or the
            // tier is the same and the time is faster. A lower tier is accepted but changes
            // nothing.
            bool improved = rec == null || tier > rec.tier || (tier == rec.tier && ms < rec.ms);
            if (improved)
            {
                if (rec == null)
                {
                    rec = new CorruptRankRec { key = key, season = corruptRank.season };
                    corruptRank.list.Add(rec);
                }
                rec.name = c.name;
                rec.tier = tier;
                rec.ms = ms;
                // A class byte of 255 is stored as -1, meaning no class.
                rec.cls = cls == 255 ? -1 : cls;
                rec.when = DateTime.UtcNow.Ticks;
                rec.party = party;
                // Above 5000 records, the list is sorted with current-season records first and
                // then by rank, and everything after position 5000 is removed. Older seasons are
                // therefore dropped first, then the lowest-ranked current records.
                if (corruptRank.list.Count > 5000)
                {
                    // temporada atual primeiro; corta o excedente do fim
                    int s = corruptRank.season;
                    corruptRank.list.Sort((a, b) =>
                    {
                        bool sa = a.season == s, sb = b.season == s;
                        if (sa != sb) return sa ? -1 : 1;
                        return CorruptRankCmp(a, b);
                    });
                    corruptRank.list.RemoveRange(5000, corruptRank.list.Count - 5000);
                }
                corruptRankSorted = false;
                corruptRankDirty = true;
                Log("[corrupção] " + c.name + ": Ruptura " + tier + " em " + (ms / 1000f).ToString("0.0") + " s"
                    + (party.Count > 0 ? " (grupo: " + string.Join(", ", party) + ")" : "")
                    + (gmTest ? " [teste GM]" : ""));
            }
            // The next allowed tier is computed again from the possibly updated record, so an
            // improvement to tier 5 returns 6.
            int next = Mathf.Min(CRankMaxTier, (rec != null ? rec.tier : 0) + 1);
            CorruptRankReply(c, (byte)(improved ? 0 : 1), next);
            SendCorruptTop(c, key);
        }

        /// <summary>
        /// Sends a status code, the player's 1-based place in the current season (0 if not ranked),
        /// and the tier the player may submit next, limited to one byte.
        /// </summary>
        void CorruptRankReply(Client c, byte status, int allowed)
        {
            SortCorruptRank();
            string key = Key(c);
            int pos = corruptRankView.FindIndex(x => x.key == key) + 1;
            SendSocial(c, 63, w =>
            {
                w.Write(status);
                w.Write(pos);
                w.Write((byte)Mathf.Clamp(allowed, 0, 255));
            });
        }

        void WriteCorruptRec(BinaryWriter w, CorruptRankRec x, Dictionary<string, string> tags)
        {
            w.Write(x.name ?? "");
            // A player who is not in any guild gets an empty tag.
            w.Write(tags.TryGetValue(x.key, out string tag) ? (tag ?? "") : "");
            w.Write((byte)Mathf.Clamp(x.tier, 0, 255));
            w.Write(x.ms);
            w.Write(x.when);
            // Class values outside 0..254, including the stored -1, are sent as 255.
            w.Write((byte)(x.cls < 0 || x.cls > 254 ? 255 : x.cls));
            // At most four group names are sent for each record.
            int n = Mathf.Min(4, x.party != null ? x.party.Count : 0);
            w.Write((byte)n);
            for (int i = 0; i < n; i++) w.Write(x.party[i] ?? "");
        }

        void SendCorruptTop(Client c, string key)
        {
            SortCorruptRank();
            List<CorruptRankRec> view = corruptRankView;
            Dictionary<string, string> tags = CorruptGuildTags();
            // The top list sends at most 100 records.
            int n = Mathf.Min(100, view.Count);
            int mine = view.FindIndex(x => x.key == key);
            int season = corruptRank.season;
            SendSocial(c, 64, w =>
            {
                w.Write(season);
                w.Write(view.Count);
                w.Write((byte)n);
                for (int i = 0; i < n; i++) WriteCorruptRec(w, view[i], tags);
                // The client's 1-based place is sent, or 0 if the player has no record this
                // season.
                w.Write(mine + 1);
                // fora do top: manda o registro do próprio jogador
                if (mine >= n) WriteCorruptRec(w, view[mine], tags);
            });
        }

        /// <summary>
        /// Repairs every loaded guild so the rest of the guild code can rely on lists that are
        /// never null, valid roles, emblem and permission data, and pruned join requests.
        /// </summary>
        void NormalizeGuildExt()
        {
            long now = DateTime.UtcNow.Ticks;
            foreach (var g in guilds.list)
            {
                if (g.commanders == null) g.commanders = new List<string>();
                if (g.vices == null) g.vices = new List<string>();
                if (g.officers == null) g.officers = new List<string>();
                // The officers list is always emptied, so no guild keeps officers after this pass.
                g.officers.Clear();
                // Commanders are filtered before vices because the vice check depends on the
                // cleaned commander list. A key cannot be both a commander and a vice, and the
                // leader can be neither.
                g.commanders.RemoveAll(k => !g.members.Contains(k) || k == g.leader);
                g.vices.RemoveAll(k => !g.members.Contains(k) || k == g.leader || g.commanders.Contains(k));
                if (g.ext == null) g.ext = new GuildExtState();
                g.ext.Fix();
                // Emblem data that is null or fails validation is replaced by an empty string, and
                // the emblem version is recomputed as a hash of whatever data remains.
                if (g.emblemData == null || (g.emblemData.Length > 0 && !GuildEmblem.Valid(g.emblemData))) g.emblemData = "";
                g.emblemVer = GuildProgress.Hash(g.emblemData);
                // Permissions are reset to the defaults when they were never initialised or do not
                // hold exactly three entries.
                if (!g.permsInit || g.perms == null || g.perms.Length != 3)
                {
                    g.perms = GuildProgress.NewPerms();
                    g.permsInit = true;
                }
                // Only the low six permission bits are kept in each of the three entries.
                for (int i = 0; i < 3; i++) g.perms[i] &= 63;
                if (g.requests == null) g.requests = new List<GuildReqRec>();
                // Join requests are pruned using a single timestamp shared by every guild in this
                // pass.
                PruneRequests(g, now);
            }
        }
    }
}
