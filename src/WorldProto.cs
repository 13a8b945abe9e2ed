using System.IO;
using System.Threading;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Net.Sockets;

namespace SelvaNex {

// ==========================================================
// wire protocol + transport
// ==========================================================
public static class WorldProto {
    public const string Version = "0.9.0-beta";
    public const int DefaultPort = 7777;
    public const int MaxMessage = 4*1024*1024;

    public const byte Login = 1, State = 3, App = 5, Chat = 7, SaveData = 8, Hit = 9, Killed = 10;
    public const byte LoginResult = 2, Snapshot = 4, AppOf = 6, ChatOf = 17, Leave = 11,
        Hurt = 12, KillCredit = 13, Notice = 14, Relay = 20, RelayFrom = 21,
        Broadcast = 22, BroadcastFrom = 23, WorldTime = 15, ClaimSpots = 16, SpotOwners = 18, DeleteChar = 19,
        Social = 24, SocialOf = 25, Voice = 26, VoiceOf = 27, Watch = 28;

    // sous-types du message Social
    public const byte SoWho=1, SoToName=2, SoNotFound=3;
    public const byte SoGuildCreate=10, SoGuildData=11, SoNoGuild=12, SoGuildInvite=13, SoGuildJoin=14,
        SoGuildLeave=15, SoGuildKick=16, SoGuildPromote=17, SoGuildChat=18, SoGuildRequest=19, SoGuildError=20;
    public const byte SoKaraokeScore=21, SoKaraokeTop=22;
    public const byte SoShopOrder=30, SoShopQr=31, SoShopOwned=32, SoShopPaid=33, SoShopGmPay=34, SoShopError=35;
    public const byte SoWarState=40, SoWarCapture=41, SoWarScore=42, SoWarReq=43;
    public const byte SoGmAnnounce=44;
    public const byte SoGmKeys=45;
    public const byte SoGuildXp=46, SoGuildActivity=47, SoGuildBuff=48;   // niveaux de guilde
    public const byte SoGuildEmblemSet=49, SoGuildEmblemReq=50, SoGuildEmblem=51, SoGuildBanner=52, SoGuildProgress=53;
    public const byte SoGuildSetRank=54, SoGuildSetPerms=55;              // rôles & permissions fines
    public const byte SoGuildList=56, SoGuildListData=57, SoGuildApply=58, SoGuildReqAnswer=59, // répertoire
        SoGuildNotice=60;
    public const byte SoGmOnline=61;                   // GM : pseudos en ligne
    public const byte SoGmGuildXp=62;                   // GM : donner de l'XP de guilde
    public const byte SoCorruptScore=63, SoCorruptTop=64, SoStatus=65;
    // communautés : sujets, messages, salon
    public const byte SoCommList=100, SoCommCreate=101, SoCommJoin=102, SoCommLeave=103,
        SoCommInfo=104, SoCommTopics=105, SoCommPosts=106, SoCommNewTopic=107, SoCommReply=108,
        SoCommDelTopic=109, SoCommDelPost=110, SoCommPin=111, SoCommChat=112, SoCommError=113;
    // bâtisseurs & îlots privés
    public const byte SoBuildSub=120, SoBuildData=121, SoBuildUnsub=122,
        SoBuildOps=123, SoBuildReject=124;
    public const byte SoIslandVisit=125, SoIslandPerm=126;
    public const byte SoIslandPeek=127, SoIslandPeekData=128;   // coup d'œil sur un îlot
    public const byte SoTerrState=130, SoTerrPlant=131, SoTerrHit=132, SoTerrReq=133,
        SoTerrGm=134, SoTerrEvent=135, SoTerrHire=136, SoTerrTake=137;   // territoires de guilde
    public const byte SoStoreReq=138, SoStoreData=139, SoStorePut=140,
        SoStoreTake=141, SoStoreGive=142;           // coffres de territoire
    // arène
    public const byte SoArenaQueue=80, SoArenaCancel=81, SoArenaStatus=82,
        SoArenaFound=83, SoArenaAccept=84, SoArenaMatch=85, SoArenaEvent=86,
        SoArenaResult=87, SoArenaTop=88, SoArenaHist=89, SoArenaGm=90;
    public const byte SoSurvOpen=143, SoSurvData=144, SoSurvLeave=145,
        SoSurvOps=146, SoSurvReject=147, SoSurvPerm=148,
        SoSurvRoster=149, SoSurvInvite=150;         // survie

    /// <summary>
    /// Produces a message body whose first byte is the type code; the length prefix is added by
    /// TcpPeer when sending.
    /// </summary>
    public static byte[] Build(byte type, System.Action<BinaryWriter> write) {
        using (var m = new MemoryStream())
        using (var w = new BinaryWriter(m)) {
            w.Write(type);
            write?.Invoke(w);
            w.Flush();
            return m.ToArray();
        }
    }
    /// <summary>
    /// Reads the type byte and leaves the reader positioned on the payload. Empty data throws
    /// EndOfStreamException.
    /// </summary>
    public static BinaryReader Reader(byte[] data, out byte type) {
        var br = new BinaryReader(new MemoryStream(data));
        type = br.ReadByte();
        return br;
    }
}

public class NetPacket { public TcpPeer peer; public byte[] data; }

public class TcpPeer {
    public readonly TcpClient client;
    object sendLock = new object();
    NetworkStream stream;
    readonly ConcurrentQueue<NetPacket> inbox;
    public uint id;
    volatile bool alive = true;
    public bool Alive { get { return alive; } }
    // ---- file d'envoi bornée, optionnelle (serveur) ----
    // Côté serveur on la veut bornée : un client qui fait la sourde
    // oreille ne peut pas accumuler un Send() bloquant à l'infini, ni
    // faire grossir la mémoire sans limite — s'il est en retard, on le
    // coupe net. Côté client (et par défaut) l'envoi est direct,
    // dans l'ordre.
    readonly Queue<byte[]> outQ;
    readonly int maxQueueBytes, maxQueueCount;
    int queuedBytes;
    volatile bool closing;          // arrêt propre demandé → écrire puis couper
    System.Threading.Timer closeTimer;
    public volatile bool Overflowed;
    readonly int maxInbox;          // borne de réception (0 = illimitée, client)
    int inboxCount;
    public string remote = "";
    public volatile int maxFrame = WorldProto.MaxMessage;  // trame max attendue

    public TcpPeer(TcpClient c, ConcurrentQueue<NetPacket> inbox)
        : this(c, inbox, 0, 0, 0, WorldProto.MaxMessage) { }

    // maxQueueBytes > 0 → mode borné (une seconde thread d'envoi, file
    // dimensionnée comme ça) ; inbox partagée (ConcurrentQueue) ;
    // remote rempli avec l'adresse du pair.
    public TcpPeer(TcpClient c, ConcurrentQueue<NetPacket> inbox,
                   int maxQueueBytes, int maxQueueCount, int maxInbox, int maxFrame) {
        client = c; this.inbox = inbox; this.maxInbox = maxInbox;
        // A maxFrame of 0 or less falls back to MaxMessage (4 MiB).
        this.maxFrame = maxFrame > 0 ? maxFrame : WorldProto.MaxMessage;
        if (maxQueueBytes > 0) {
            outQ = new Queue<byte[]>();
            this.maxQueueBytes = maxQueueBytes;
            // A count limit of 0 or less means only the byte limit applies.
            this.maxQueueCount = maxQueueCount > 0 ? maxQueueCount : int.MaxValue;
        }
        c.NoDelay = true;
        c.SendTimeout = 4000;
        try { remote = c.Client.RemoteEndPoint?.ToString() ?? ""; } catch { }
        stream = c.GetStream();
        new Thread(ReadLoop) { IsBackground = true, Name = "QuaroviaNetRead" }.Start();
        if (outQ != null)
            new Thread(WriteLoop) { IsBackground = true, Name = "QuaroviaNetWrite" }.Start();
    }

    // acquittement de réception — appelé quand le paquet est
    // effectivement traité (dépilé de l'inbox)
    public void Consumed() {
        // Must be called once per dequeued data packet, or a bounded peer eventually disconnects
        // after maxInbox packets.
        if (maxInbox > 0) Interlocked.Decrement(ref inboxCount);
    }

    /// <summary>
    /// Always 0 in direct mode, which has no queue.
    /// </summary>
    public int Pending { get {
        if (outQ == null) return 0;
        lock (sendLock) return outQ.Count;
    } }

    void ReadLoop() {
        try {
            var lenBuf = new byte[4];
            // After a clean Close, alive is false but closing stays true, so reading continues
            // until the socket closes.
            while (alive || closing) {   // closing : lire encore jusqu'à fermeture
                if (!ReadExact(lenBuf, 4)) break;
                int n = System.BitConverter.ToInt32(lenBuf, 0);
                // A zero, negative or oversized length ends the connection before any allocation,
                // so a bad header cannot request a huge buffer.
                if (n <= 0 || n > maxFrame) break;
                var data = new byte[n];
                if (!ReadExact(data, n)) break;
                // The counter is raised before enqueueing and lowered by Consumed, so inboxCount
                // tracks packets not yet processed; going over maxInbox drops the peer instead of
                // buffering without bound.
                if (maxInbox > 0 && Interlocked.Increment(ref inboxCount) > maxInbox) break;
                inbox.Enqueue(new NetPacket { peer = this, data = data });
            }
        } catch { }
        // In bounded mode Abort also wakes and stops WriteLoop; in direct mode there is no writer
        // thread to stop.
        if (outQ != null) Abort(); else { alive = false; try { client.Close(); } catch { } }
        // A null data packet is always enqueued last, once per peer, as the disconnect signal for
        // whoever drains the inbox.
        inbox.Enqueue(new NetPacket { peer = this, data = null });   // signal déconnexion
    }

    void WriteLoop() {
        try {
            var hdr = new byte[4];
            while (true) {
                byte[] msg;
                lock (sendLock) {
                    while (outQ.Count == 0 && alive && !closing) System.Threading.Monitor.Wait(sendLock);
                    // During a clean close the remaining queue is still drained; the loop ends
                    // only once it is empty.
                    if (outQ.Count == 0) break;            // file vide ET (fermé ou coupé) → fin
                    // Abort clears closing, so a hard cut stops here even if messages remain.
                    if (!alive && !closing) break;         // coupé net → fin
                    msg = outQ.Dequeue();
                    queuedBytes -= msg.Length;
                }
                // Example: a 100-byte message goes out as one 104-byte Write; one of 20 KB goes as
                // a 4-byte header Write followed by the body.
                if (msg.Length <= 16 * 1024) {
                    // petit paquet : 4-o d'en-tête + données en un seul Write.
                    // Les gros passent en deux Write, avec hdr réutilisé.
                    var frame = new byte[msg.Length + 4];
                    // The length prefix uses BitConverter, so it is in host byte order; ReadLoop
                    // decodes it the same way.
                    System.Buffer.BlockCopy(System.BitConverter.GetBytes(msg.Length), 0, frame, 0, 4);
                    System.Buffer.BlockCopy(msg, 0, frame, 4, msg.Length);
                    stream.Write(frame, 0, frame.Length);
                } else {
                    System.Buffer.BlockCopy(System.BitConverter.GetBytes(msg.Length), 0, hdr, 0, 4);
                    stream.Write(hdr, 0, 4);
                    stream.Write(msg, 0, msg.Length);
                }
            }
        } catch { }
        alive = false;
        try { client.Close(); } catch { }
        // Resets the byte count with the queue and wakes any other waiter so nothing stays blocked
        // on sendLock.
        lock (sendLock) { outQ.Clear(); queuedBytes = 0; System.Threading.Monitor.PulseAll(sendLock); }
        var t = closeTimer;
        if (t != null) { try { t.Dispose(); } catch { } }
    }

    bool ReadExact(byte[] b, int n) {
        int got = 0;
        while (got < n) {
            int r = stream.Read(b, got, n - got);
            if (r <= 0) return false;
            got += r;
        }
        return true;
    }

    public void Send(byte[] msg) {
        // Messages sent after Close or Abort are dropped silently.
        if (!alive || msg == null) return;
        if (outQ != null) {
            // mode borné (serveur) : mise en file, envoi par WriteLoop ;
            // si le client est en retard sur sa file, on le coupe net.
            // Jamais de Write bloquant ni d'allocation illimitée côté serveur.
            bool overflow = false;
            lock (sendLock) {
                if (closing || !alive) return;
                // The first message is always accepted even if it alone exceeds maxQueueBytes, so
                // a single large message cannot trip the cut-off. The long cast keeps queuedBytes
                // plus the length from overflowing int.
                if (outQ.Count > 0 && ((long)queuedBytes + msg.Length > maxQueueBytes
                        || outQ.Count >= maxQueueCount)) overflow = true;
                else { outQ.Enqueue(msg); queuedBytes += msg.Length; System.Threading.Monitor.Pulse(sendLock); }
            }
            // Abort runs outside the lock because it takes sendLock itself.
            if (overflow) { Overflowed = true; Abort(); }
            return;
        }
        // mode direct (client) : écriture immédiate
        try {
            // The lock keeps the header and body of one message together when several threads call
            // Send.
            lock (sendLock) {
                var lenBuf = System.BitConverter.GetBytes(msg.Length);
                stream.Write(lenBuf, 0, 4);
                stream.Write(msg, 0, msg.Length);
            }
        } catch { Close(); }
    }

    // arrêt propre : plus de nouveaux Send, la file déjà prise est vidée,
    // puis fermeture — repli court au bout d'un délai si rien ne lâche (I/O coincé).
    public void Close() {
        // Direct mode has no queue to drain, so a close is immediate.
        if (outQ == null) { alive = false; try { client.Close(); } catch { } return; }
        lock (sendLock) {
            if (!alive) return;
            closing = true; alive = false;
            System.Threading.Monitor.PulseAll(sendLock);
            // Fallback: if the drain has not finished within 10 s, Abort forces the cut. The timer
            // is created once and disposed by WriteLoop.
            if (closeTimer == null) closeTimer = new System.Threading.Timer(_ => Abort(), null, 10000, -1);
        }
    }

    public void Abort() {
        alive = false;
        // Clearing closing together with the queue makes WriteLoop exit on its next check instead
        // of sending what was pending.
        if (outQ != null) lock (sendLock) { closing = false; outQ.Clear(); queuedBytes = 0; System.Threading.Monitor.PulseAll(sendLock); }
        try { client.Close(); } catch { }
    }
}
}
