using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Net.Http;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>Servidor do mundo multiplayer: listener TCP + jogadores com login em conta.</summary>
    public partial class WorldServer : MonoBehaviour
    {
        public int port = 7777;

        // ---------- Contas ----------
        [Serializable] partial class Acc
        {
            public string user; public string salt; public string hash;
            public long created; public long lastLogin;
            public bool banned; public bool gm; public bool admin;
            public string email; public string accessKey; public string accessKind;
            public bool access; public bool accessInit;
        }

        class Client
        {
            public TcpPeer peer;
            public uint id;
            public string user;
            public bool loggedIn;
            public bool gm;
            public bool admin;
            public double islandPeekAt;   // só GM (e comerciante vendo IAP): ver outra ilha
            public byte[] state; // última pose
            public byte[] app;   // aparência
            public uint watchId; // personagem que este cliente está vendo (0 = nenhum)
            // Anti-abuso
            public float joined;       // localTime do accept (pra IP novo / timeout de login)
            public float voiceWindow;  // localTime do início da janela de VOICE
            public int voiceCount;     // VOICE nessa janela
            public bool loginTried;    // já consumiu o 1 LOGIN/REG desta conexão
            public bool loginBusy;     // login/obtenção de ID em andamento (trava o cliente até liberar)
            public float closeAt;      // >0: fecha em Time.time = closeAt (kick suave c/ motivo no painel)
            public PacketLimits lim;   // limitador token-bucket por tipo de pacote + total
            public string name = "";   // nome cacheado (players.json) p/ mostrar quem está online
            public int realm = -1;     // reino do personagem (0..3 = Vulcan, Sirius, Noob, Krater). -1 = nenhum (não dono / contorno interno: sempre o mundo base)
            public HashSet<int> claims = new HashSet<int>(); // reinos vulcanizados (abrem o portão)
            public string ip = "";     // endereço IP (p/ filtro de nome falso da conta do jogo no chat)
            public string status = ""; // VIP (temporário) | ETERNO (do passe) | "" - 1 por conta na tela de players
        }

        // Conexões aceitas ainda não logadas
        readonly ConcurrentQueue<TcpClient> pending = new ConcurrentQueue<TcpClient>();
        readonly ConcurrentQueue<NetPacket> inbox = new ConcurrentQueue<NetPacket>(); // pacotes recebidos, consumidos na main thread

        // ---------- Estado do servidor ----------
        uint nextId = 1;
        readonly Dictionary<TcpPeer, Client> clients = new Dictionary<TcpPeer, Client>();
        readonly Dictionary<uint, Client> byId = new Dictionary<uint, Client>();
        readonly Dictionary<int, uint> spotOwner = new Dictionary<int, uint>(); // mesa do pub -> id do dono
        float tod = 0.32f; // hora do dia do servidor (0..1)
        float weatherTimer = 240f;
        double todAcc = 0.32; // relógio em DOUBLE no servidor: o float (0.32 + dt) crescente perde precisão em 2-3 h de uptime e o céu passava a girar aos pulos
        readonly System.Random wrng = new System.Random();

        // ---------- API HTTP do site: status ao vivo ----------
        readonly ConcurrentQueue<ApiJob> apiJobs = new ConcurrentQueue<ApiJob>();
        readonly Dictionary<string, List<float>> apiHits = new Dictionary<string, List<float>>(); // chamadas recentes por chave (limite de taxa)

        // ---------- Painel de administrador ----------
        // Moderação via HTTP (thread trabalhadora) enfileira na main (dono do login).
        readonly Dictionary<string, WebSession> webSessions = new Dictionary<string, WebSession>(); // sessões do painel
        readonly ConcurrentQueue<System.Action> secMain = new ConcurrentQueue<System.Action>();
        readonly ConcurrentQueue<System.Action> payMain = new ConcurrentQueue<System.Action>(); // IAP: callbacks de thread B/worker → main thread
        readonly object ppLock = new object(); // evita editar leaderboards/contas concorrentemente entre main thread (chat) e o worker de pagamento
        int maxPending = 30;              // conexões TCP aguardando login (teto global)
        int maxConnPerIp = 3;             // conexões TCP vivas por IP
        float loginTimeout = 8f;          // segundos p/ um peer mandar LOGIN antes de ser cortado
        int sendQueueBytes = 16 * 1024 * 1024; // fila de send por conexão antes de derrubar (anti-gargalo de banda)

        // Bloqueio escalonado de falhas de senha, por IP e por conta alvo.
        readonly Dictionary<string, FailRec> ipFails = new Dictionary<string, FailRec>(); // chave = IP de login
        readonly Dictionary<string, FailRec> accFails = new Dictionary<string, FailRec>(); // chave = user (lower)
        string[] exemptIps = new string[0];   // IPs isentos: sem quota e sem bloqueio
        double exemptReadAt = -1;             // última releitura da lista de isentos

        // Backup diário automático de data/ (main thread)
        string backupDir = "";                // data/backups (válido após EnsureDir)
        double backupNextAt = double.MaxValue; // SecNow do próximo corte; lazy no 1º poll

        readonly HashSet<GuildRec> guildProgDirty = new HashSet<GuildRec>(); // guildas c/ XP/itens (gravado c/ throttle no tick)
        readonly Dictionary<string, GuildXpLimit> guildXpLim = new Dictionary<string, GuildXpLimit>(); // abuso de XP (diagnóstico)
        readonly Dictionary<string, string> guildInvites = new Dictionary<string, string>(); // convites de guilda pendentes
        readonly Dictionary<string, SurvWorld> survLive = new Dictionary<string, SurvWorld>(); // mundos de sobrevivência ativos

        // ---------- Arena PvP Bounty ----------
        readonly Dictionary<string, ArenaRankRec> arenaByKey = new Dictionary<string, ArenaRankRec>(); // ranking, chave = conta lower
        readonly List<ArenaRankRec>[] arenaView = { new List<ArenaRankRec>(), new List<ArenaRankRec>(), new List<ArenaRankRec>() }; // snapshot por faixa (lendo no main thread)
        readonly List<ArenaTicket> arenaQueue = new List<ArenaTicket>();                 // fila geral (todas as faixas)
        readonly Dictionary<uint, ArenaTicket> arenaTicketOf = new Dictionary<uint, ArenaTicket>();
        readonly List<ArenaPending> arenaPendings = new List<ArenaPending>();            // partidas esperando os dois prontos
        readonly Dictionary<uint, ArenaPending> arenaPendingOf = new Dictionary<uint, ArenaPending>();
        readonly List<ArenaLive> arenaLives = new List<ArenaLive>();                     // partidas rodando
        readonly Dictionary<uint, ArenaLive> arenaLiveOf = new Dictionary<uint, ArenaLive>();
        readonly Dictionary<string, double> arenaPenalty = new Dictionary<string, double>(); // salvar renunciando: conta -> SecNow em que sai do castigo
        readonly float[] arenaWaitAvg = { 40f, 60f, 90f }; // espera média por faixa (s) p/ o painel
        int arenaNextId = 1;

        // ---------- Patio comunitario da Casa (mural de posts/respostas, abre no vizinho) ----------
        readonly Dictionary<string, BuildLive> buildLive = new Dictionary<string, BuildLive>(); // corpo de obra ao vivo, chave = plotKey
        readonly Dictionary<int, CommForum> commForums = new Dictionary<int, CommForum>();
        readonly Dictionary<int, List<string[]>> commChat = new Dictionary<int, List<string[]>>(); // chat em tempo real por sala: [pid, user, ts(s), msg]; persistido em data/community.json (reload)
        readonly Dictionary<string, CommRate> commRates = new Dictionary<string, CommRate>();   // rate limit em RAM, chave = conta
        List<CorruptRankRec> corruptRankView = new List<CorruptRankRec>(); // snapshot do ranking de corrupção
        double corruptTagsAt = -100;       // recálculo das tags Aventureiro/Guerreiro/Corrupto (throttle)
        readonly Dictionary<string, double> corruptRankLast = new Dictionary<string, double>(); // throttle por jogador
        readonly Dictionary<string, string> corruptTags = new Dictionary<string, string>();  // chave = conta lower -> Aventureiro|Guerreiro|Corrupto

        // ---------- Territórios ----------
        readonly Dictionary<uint, TerrHitLimit> terrHitLim = new Dictionary<uint, TerrHitLimit>(); // limitador de dano em estandarte, por cliente

        // ===========================================================================
        //  TERRITORIOS: a guilda finca o estandarte e abre uma disputa de 30 min; estandartes
        //  podem ser derrubados (voltam após 3 min). A guilda dona contrata NPCs, e os
        //  trabalhadores enchem o Armazém do Império.
        // ===========================================================================
        void HandleTerritory(Client c, byte sub, BinaryReader r)
        {
            EnsureTerritories();
            switch (sub)
            {
                case 133: PushTerritories(c); break; // cliente pede o estado (login/troca de ilha)
                case 131: // finca o estandarte
                {
                    int id = r.ReadInt32(); float x = r.ReadSingle(), y = r.ReadSingle(), z = r.ReadSingle();
                    // NaN or infinite coordinates are rejected first. Any comparison with NaN is
                    // false, so a NaN distance would slip past the "> 25f * 25f" check.
                    if (float.IsNaN(x) || float.IsNaN(y) || float.IsNaN(z) || float.IsInfinity(x) || float.IsInfinity(y) || float.IsInfinity(z)) return;
                    if (id < 0 || id >= terrs.Length) return;
                    Vector3 pos = new Vector3(x, y, z);
                    Territory tp = WorldTerritories.Get(id);
                    // The last pose must be at least 14 bytes, with byte 0 equal to 0 and byte 1
                    // below 2, and within 25 units of the requested spot. Comparing squared
                    // distance (625) avoids a square root.
                    if (c.state == null || c.state.Length < 14 || c.state[0] != 0 || c.state[1] >= 2 || (StatePos(c.state) - pos).sqrMagnitude > 25f * 25f) { TerrTell(c, 2, id, "Posição inválida para o estandarte."); return; }
                    if (WorldTerritories.TerritoryAt(x, z) != id) { TerrTell(c, 2, id, "Você não está dentro de " + tp.name + "."); return; }
                    if (!c.gm && !TerritoryRules.InWindow(DateTime.UtcNow)) { TerrTell(c, 2, id, "O estandarte só pode ser fincado " + TerritoryRules.WindowText + "."); return; }
                    string ck = Key(c); GuildRec cg = GuildOf(ck);
                    if (cg == null) { TerrTell(c, 2, id, "Você precisa estar numa guilda."); return; }
                    if (!Can(cg, ck, 32)) { TerrTell(c, 2, id, "Seu cargo não pode fincar o estandarte."); return; }
                    int needLv = GuildProgress.SkillLevel[0];
                    if (!c.gm && cg.ext.level < needLv) { TerrTell(c, 2, id, "A guilda precisa do nível " + needLv + " para fincar o estandarte."); return; }
                    TerrRec tr = terrs[id];
                    if (!string.IsNullOrEmpty(tr.owner) && !tr.contest) { TerrTell(c, 2, id, tp.name + " já é domínio de " + tr.owner + ". Território com dono só muda de mãos numa guerra."); return; }
                    // Cada guilda tem no máximo 1 território (GM livre)
                    if (!c.gm && TerrOwnedBy(cg.name) >= 1) { TerrTell(c, 2, id, "Sua guilda já tem um território (cada guilda tem 1; mais só vencendo guerras)."); return; }
                    // Uma guilda planta em UM território por vez.
                    foreach (TerrRec otr in terrs)
                        if (otr.contest && otr.id != id)
                        {
                            TerrGuildRec og = TerrEntry(otr, cg.name);
                            if (og != null && og.plantedAt > 0) { TerrTell(c, 2, id, "Sua guilda já disputa " + WorldTerritories.Get(otr.id).name + "."); return; }
                        }
                    long now = TerritoryRules.Now();
                    TerrGuildRec fe = tr.contest ? TerrEntry(tr, cg.name) : null;
                    if (fe != null && fe.up) { TerrTell(c, 2, id, "O estandarte da sua guilda já está fincado aqui."); return; }
                    // downUntil is set 180 s ahead when a banner falls, so this reports the
                    // seconds still remaining.
                    if (fe != null && fe.downUntil > now) { TerrTell(c, 2, id, "O estandarte caiu: dá para fincar de novo em " + (fe.downUntil - now) + " s."); return; }
                    bool fresh = !tr.contest;
                    // Only the transition from no contest to contest sets the 30-minute end (1800
                    // s) and drops entries left from an earlier contest.
                    if (fresh) { tr.contest = true; tr.end = now + 1800L; tr.g.Clear(); }
                    if (fe == null) { fe = new TerrGuildRec { name = cg.name }; tr.g.Add(fe); }
                    fe.up = true; fe.hp = 6000f; fe.x = x; fe.y = y; fe.z = z;
                    // plantedAt is set only on the first plant, so replanting after a fall keeps
                    // the original time. The one-contest-per-guild loop above relies on plantedAt
                    // > 0.
                    if (fe.plantedAt == 0) fe.plantedAt = now;
                    TerrTell(c, 1, id, "Estandarte fincado em " + tp.name + "!");
                    TerrAnnounce(id, fresh ? "A guilda " + cg.name + " fincou o estandarte em " + tp.name + ": a disputa de 30 min começou!"
                        : "A guilda " + cg.name + " fincou o estandarte em " + tp.name + "!");
                    MarkTerrDirty(); if (fresh) TerrRefreshBuild(id); // só na virada pra disputa
                    break;
                }
                case 132: // golpe num estandarte rival
                {
                    int id = r.ReadInt32(); string guild = Clean(r.ReadString(), 20); float dmg = r.ReadSingle();
                    if (id < 0 || id >= terrs.Length || float.IsNaN(dmg) || dmg <= 0) return;
                    TerrRec tr2 = terrs[id];
                    if (!tr2.contest) return;
                    TerrGuildRec tgd = TerrEntry(tr2, guild);
                    if (tgd == null || !tgd.up) return;
                    GuildRec atk = GuildOf(Key(c));
                    // The attacker's guild must differ from the target and must itself hold an
                    // entry in this contest.
                    if (atk == null || string.Equals(atk.name, tgd.name, StringComparison.OrdinalIgnoreCase) || TerrEntry(tr2, atk.name) == null) return; // tem que ser a outra guilda disputando ali
                    // Hits count only within 18 units of the target banner, measured from the
                    // attacker's last pose.
                    if (c.state == null || c.state.Length < 14 || (StatePos(c.state) - new Vector3(tgd.x, tgd.y, tgd.z)).sqrMagnitude > 18f * 18f) return;
                    // Limite de dano do mesmo atacante: 1500 por segundo
                    TerrHitLimit hl;
                    if (!terrHitLim.TryGetValue(c.id, out hl)) { hl = new TerrHitLimit(); terrHitLim[c.id] = hl; }
                    double secN = SecNow;
                    // This is a fixed window, not a sliding one. It restarts only when more than 1
                    // s has passed since the window began.
                    if (secN - hl.windowAt > 1.0) { hl.windowAt = secN; hl.dmg = 0f; }
                    // The per-client budget is 1500 damage per window. Example: 1200 already dealt
                    // and a 500 hit arrives, so only 300 applies and the window total reaches
                    // 1500. Later hits in the same window clamp to 0 and return below. A +Infinity
                    // hit is also clamped here to the remaining budget.
                    dmg = Mathf.Min(dmg, Mathf.Max(0f, 1500f - hl.dmg));
                    hl.dmg += dmg;
                    if (dmg <= 0f) return;
                    tgd.hp -= dmg;
                    if (tgd.hp <= 0)
                    {
                        tgd.hp = 0;
                        // Only the banner falls. The contest and its end time are unchanged.
                        tgd.up = false; // zerou: a guerra continua, a guilda derrubada pode fincar de novo depois
                        tgd.downUntil = TerritoryRules.Now() + 180L;
                        TerrAnnounce(id, "O estandarte de " + tgd.name + " foi derrubado por " + atk.name + " em " + WorldTerritories.Get(id).name + "!");
                    }
                    MarkTerrDirty();
                    break;
                }
                case 136: // contrata NPC do território
                {
                    int id = r.ReadInt32(); int nType = r.ReadByte(), days = r.ReadByte();
                    // Type values of 100 and above are Projeto do Império requests and are routed
                    // out before the NPC checks.
                    if (nType >= 100) { HandleEmpireBp(c, id, nType); return; } // Projeto do Império
                    if (id < 0 || id >= terrs.Length || !TerritoryNpcRules.Valid(nType, days)) return;
                    Territory tp2 = WorldTerritories.Get(id); TerrRec tr2 = terrs[id]; string ck = Key(c); GuildRec cg = GuildOf(ck);
                    // Hiring is refused during a contest, even for the last owner.
                    if (cg == null || tr2.contest || !string.Equals(tr2.owner, cg.name, StringComparison.OrdinalIgnoreCase)) { TerrTell(c, 2, id, "Só a guilda dona de " + tp2.name + " contrata NPCs lá."); return; }
                    if (!c.gm && !Can(cg, ck, 32)) { TerrTell(c, 2, id, "Seu cargo não pode contratar NPCs (permissão do estandarte)."); return; }
                    int count = 0; foreach (TerrNpcRec x in tr2.npcs) if (x.type == nType) count++;
                    if (count >= TerritoryNpcRules.Max[nType]) { TerrTell(c, 2, id, "Limite de " + TerritoryNpcRules.Max[nType] + " " + TerritoryNpcRules.Plural[nType].ToLowerInvariant() + " neste território."); return; }
                    long unix = TerritoryRules.Now();
                    // Example: 3 days gives a contract ending 259200 s after now.
                    tr2.npcs.Add(new TerrNpcRec { type = nType, until = unix + days * 86400L, by = c.name ?? "" });
                    // The first hired worker starts the crate clock only if it is not already
                    // running.
                    if (nType == 1 && tr2.crateAt == 0) tr2.crateAt = unix;
                    TerrTell(c, 3, id, TerritoryNpcRules.Names[nType] + " contratado por " + days + " dias em " + tp2.name + "!");
                    if (cg != null) GuildTell(cg, "Império", c.name + " contratou um " + TerritoryNpcRules.Names[nType].ToLowerInvariant() + " para " + tp2.name + " (" + days + " dias).");
                    Log(c.name + " contratou " + TerritoryNpcRules.Names[nType] + " em " + tp2.name + " por " + days + " dias");
                    MarkTerrDirty();
                    break;
                }
                case 137: // retira caixotes do Armazém do Império (trabalhadores produzem a cada 6 h)
                {
                    int id = r.ReadInt32();
                    if (id < 0 || id >= terrs.Length) return;
                    Territory tp2 = WorldTerritories.Get(id); TerrRec tr2 = terrs[id]; GuildRec cg = GuildOf(Key(c));
                    if (cg == null || !string.Equals(tr2.owner, cg.name, StringComparison.OrdinalIgnoreCase)) { TerrTell(c, 2, id, "O Armazém é da guilda dona de " + tp2.name + "."); return; }
                    if (TerrOf(c) != id) { TerrTell(c, 2, id, "Vá até o Armazém do Império para retirar."); return; }
                    // Production is settled first, so the withdrawal sees every crate earned up to
                    // now.
                    TerrNpcTick(tr2, TerritoryRules.Now());
                    // At most 10 crates leave per request. The rest stay in the Armazém.
                    int take = Math.Min(tr2.crates, 10);
                    if (take <= 0) { TerrTell(c, 2, id, "O Armazém está vazio: os trabalhadores enchem um caixote a cada 6 h."); return; }
                    tr2.crates -= take;
                    TerrTell(c, 4, id, take.ToString());
                    MarkTerrDirty();
                    break;
                }
                case 134: // GM: 0 liberar, 1 encerrar disputa agora
                {
                    int op = r.ReadByte(), id = r.ReadInt32();
                    if (!c.gm || id < 0 || id >= terrs.Length) return;
                    TerrRec tr2 = terrs[id]; Territory tp2 = WorldTerritories.Get(id);
                    if (op == 0)
                        {
                            tr2.owner = ""; tr2.contest = false; tr2.end = 0; tr2.g.Clear();
                            // Clearing also zeroes the crate stock and the crate clock.
                            TerrClearNpcs(tr2); // NPCs são do dono; sem dono, somem
                            TerrTell(c, 1, id, tp2.name + " voltou a ficar livre."); MarkTerrDirty(); TerrRefreshBuild(id);
                        }
                    else if (op == 1)
                    {
                        // end is set to now rather than clearing the contest here, so the usual
                        // end-of-contest processing decides the result.
                        if (tr2.contest) { tr2.end = TerritoryRules.Now(); TerrTell(c, 1, id, "A disputa de " + tp2.name + " termina agora."); }
                        else TerrTell(c, 2, id, tp2.name + " não está em disputa.");
                    }
                    Log(c.name + " (GM) mexeu no território " + tp2.name + " (op " + op + ")");
                    break;
                }
                case 135: break; // reservado
            }
        }

        // Ao desconectar: limpa o limitador de dano do cliente
        void TerrDropClient(Client c) { terrHitLim.Remove(c.id); }

        // NPCs do império: o dono do território contrata por dias; trabalhadores enchem o
        // Armazém (até 40 caixotes) e contratos vencidos são removidos com aviso à guilda.
        void TerrClearNpcs(TerrRec r) { if (r.npcs == null) r.npcs = new List<TerrNpcRec>(); r.npcs.Clear(); r.crates = 0; r.crateAt = 0; }
        void TerrNpcTick(TerrRec r, long unix)
        {
            if (r.npcs == null) r.npcs = new List<TerrNpcRec>();
            // A territory with no owner, or one back in contest, keeps no NPCs and no stock. Dirty
            // is marked only when something was actually cleared.
            if (string.IsNullOrEmpty(r.owner) || r.contest) { if (r.npcs.Count > 0 || r.crates > 0) { TerrClearNpcs(r); MarkTerrDirty(); } return; }
            int workers = 0;
            foreach (TerrNpcRec x in r.npcs) if (x.type == 1 && x.until > unix) workers++;
            if (workers > 0)
            {
                if (r.crateAt <= 0) r.crateAt = unix;
                // 21600 s (6 h) is split among the workers. The 60 s floor only applies above 360
                // workers, where integer division would otherwise make a crate every few seconds
                // or less.
                long step = Math.Max(60, 21600 / workers);
                long made = (unix - r.crateAt) / step;
                // Example with 2 workers: step is 10800 s. If 25000 s have passed since crateAt,
                // made is 2 and crateAt moves forward 21600 s, so the 3400 s remainder counts
                // toward the next crate. The total is capped at 40. Once full, crateAt is reset to
                // now, so time spent full never turns into a burst of crates after a withdrawal.
                if (made > 0) { int before = r.crates; r.crates = (int)Math.Min(40L, r.crates + made); r.crateAt += made * step; if (r.crates == 40) r.crateAt = unix; if (r.crates != before) MarkTerrDirty(); }
            }
            else r.crateAt = 0;
            // Expired contracts are removed after production is settled, so the guild is told
            // about them at most once per tick.
            int gone = r.npcs.RemoveAll(n => n.until <= unix);
            if (gone > 0)
            {
                MarkTerrDirty();
                GuildRec g = GuildNamed(r.owner); Territory tp2 = WorldTerritories.Get(r.id);
                if (g != null && tp2 != null) GuildTell(g, "Império", gone + " contrato(s) de NPC venceram em " + tp2.name + ". Renove no Quadro de Contratos, perto do Núcleo.");
            }
        }

        // Inventário de projetos do império: store `bp:<guilda lower>` (data/storage.json); compra exige território próprio e o nível de guilda pedido pelo projeto.
        static string BpStoreKey(GuildRec g) { return "bp:" + g.name.ToLowerInvariant(); }
        /// <summary>
        /// The store entry is created on first access. The key uses the lowercased guild name, so
        /// case differences share one inventory.
        /// </summary>
        Dictionary<int, int> BpInv(GuildRec g) { EnsureStores(); string ky = BpStoreKey(g); Dictionary<int, int> s; if (!stores.TryGetValue(ky, out s)) stores[ky] = s = new Dictionary<int, int>(); return s; }
        void BpSendInv(Client c, GuildRec g, int id) { TerrTell(c, 5, id, g != null ? EmpireBp.InvText(BpInv(g)) : ""); }
        /// <summary>
        /// Returns the first territory the guild owns outside a contest, or -1.
        /// </summary>
        int TerrOfGuild(string guild) { EnsureTerritories(); for (int i = 0; i < terrs.Length; i++) if (!terrs[i].contest && string.Equals(terrs[i].owner, guild, StringComparison.OrdinalIgnoreCase)) return i; return -1; } // território próprio (fora de disputa) da guilda
        void HandleEmpireBp(Client c, int id, int type)
        {
            string ck = Key(c); GuildRec g = GuildOf(ck);
            if (type == 250) { BpSendInv(c, g, id); return; }
            // Maps request types to blueprint kinds, e.g. type 103 becomes kind 203. Type 250 was
            // handled above as an inventory request.
            int kind = 200 + (type - 100);
            EmpireBp.Def d = EmpireBp.Get(kind);
            if (d == null) { TerrTell(c, 2, id, "Projeto desconhecido."); return; }
            if (g == null) { TerrTell(c, 2, id, "Você precisa estar numa guilda para comprar projetos do império."); return; }
            if (!c.gm && !Can(g, ck, 32)) { TerrTell(c, 2, id, "Seu cargo não compra projetos (permissão do estandarte: Mestre e Comandante)."); return; }
            int oficina = TerrOfGuild(g.name);
            if (!c.gm && oficina < 0) { TerrTell(c, 2, id, "Sua guilda precisa dominar um território para comprar projetos do império."); return; }
            // A guild with no ext record counts as level 1.
            if (!c.gm && (g.ext != null ? g.ext.level : 1) < d.guildLv) { TerrTell(c, 2, id, d.name + ": a guilda precisa do nível " + d.guildLv + "."); return; }
            // The prerequisite building has to already stand in the plot of the guild's own
            // territory ("ter:" + index).
            if (!c.gm && d.need >= 0 && oficina >= 0 && EmpireBp.CountKind(LoadBuild("ter:" + oficina).plot.objs, d.need, 0) == 0) { TerrTell(c, 2, id, d.name + ": erga antes " + EmpireBp.Name(d.need) + " no território."); return; }
            Dictionary<int, int> inv = BpInv(g);
            int have; inv.TryGetValue(kind, out have);
            // Holdings are capped at 99 per kind. Returns in EmpireInvApply clamp to the same 99.
            if (have >= 99) { TerrTell(c, 2, id, "O inventário já tem projetos demais desse tipo."); return; }
            inv[kind] = have + 1;
            MarkStoresDirty();
            TerrTell(c, 6, id, d.name + " foi para o inventário de projetos da guilda.");
            BpSendInv(c, g, id);
            GuildTell(g, "Império", c.name + " comprou o projeto " + d.name + " com o Arquiteto Imperial.");
            Log(c.name + " comprou o projeto " + d.name + " para a guilda " + g.name);
        }

        // Validação de obras do império: projetos só nos territórios e só com a permissão do estandarte (GM livre); erguer gasta um projeto do inventário, remover devolve.
        bool EmpireOpOk(Client c, BuildPlot p, BuildOp op, out int use, out int back, out string why)
        {
            use = -1; back = -1; why = null;
            BuildObj vic = null; int kind;
            switch (op.k)
            {
                // The low 16 bits of c carry the kind. Bits 16..18 carry a 3-bit value that is
                // passed to CheckLocal below.
                case 4: kind = op.c & 0xFFFF; break;             // erguer: tipo nos 16 bits baixos de c
                case 5: case 15: vic = p.FindObj(op.a); kind = vic != null ? vic.kind : -1; break; // objeto existente
                default: return true;
            }
            // Non-blueprint kinds, and ops other than 4, 5 and 15, skip every empire rule.
            if (!EmpireBp.IsKind(kind)) return true;
            if (p.Island) { why = "Projetos do Império só nos territórios."; return false; }
            string ck = Key(c); GuildRec g = GuildOf(ck);
            if (!c.gm) { if (g == null || !Can(g, ck, 32)) { why = "Só cargos com a permissão do estandarte mexem nos Projetos do Império."; return false; } } // Mestre e Comandante
            if (op.k == 4)
            {
                int have = 0;
                if (g != null) BpInv(g).TryGetValue(kind, out have);
                if (!c.gm && have <= 0) { why = "A guilda não tem o projeto " + EmpireBp.Name(kind) + " (compre com o Arquiteto Imperial)."; return false; }
                why = EmpireBp.CheckLocal(p.objs, kind, BuildCore.OX(op.b), BuildCore.OZ(op.b), (op.c >> 16) & 7, 0);
                if (why != null) { why = EmpireBp.Name(kind) + ": " + why + "."; return false; }
                use = kind; return true;
            }
            if (op.k == 15) // mover: a nova pose tem que ser válida
            {
                // A move passes the object's own id, where placement passes 0. On a move the 3-bit
                // value sits in the low bits of c.
                why = EmpireBp.CheckLocal(p.objs, kind, BuildCore.OX(op.b), BuildCore.OZ(op.b), op.c & 7, vic.id);
                if (why != null) { why = EmpireBp.Name(kind) + ": " + why + "."; return false; }
                return true;
            }
            // Removal (k 5) frees the blueprint back into inventory once the op is applied.
            back = kind; return true; // vai sumir: volta ao inventário da guilda
        }
        void EmpireInvApply(Client c, BuildPlot p, int use, int back)
        {
            GuildRec g = GuildOf(Key(c)); if (g == null) return;
            Dictionary<int, int> inv = BpInv(g);
            // A count that reaches zero removes the key. The key is also removed if it was never
            // present, so no zero entries remain.
            if (use >= 0) { int cur; inv.TryGetValue(use, out cur); if (cur <= 1) inv.Remove(use); else inv[use] = cur - 1; }
            // A return that would exceed 99 is clamped and the extra blueprint is lost.
            if (back >= 0) { int cur; inv.TryGetValue(back, out cur); inv[back] = Math.Min(99, cur + 1); }
            MarkStoresDirty();
            BpSendInv(c, g, BuildCore.TerritoryId(p.key));
            if (use >= 0) Log(c.name + " ergueu " + EmpireBp.Name(use) + " em " + p.key);
            if (back >= 0) Log(c.name + " recolheu " + EmpireBp.Name(back) + " de " + p.key);
        }

        // ---------- Guerra de facções: 3 facções disputam 7 territórios (o de índice 6 é neutro e vale mais),
        // temporadas de 7 dias, pontos por posse e por abates. Estado em data/war.json (sobrevive ao restart).
        // O timer roda na main thread.
        string WarPath { get { return Path.Combine(dataDir, "war.json"); } }
        void EnsureWar()
        {
            if (war != null) return;
            // An unreadable file is logged and replaced by a fresh season below. The next SaveWar
            // overwrites it.
            try { war = File.Exists(WarPath) ? JsonUtility.FromJson<WarStore>(File.ReadAllText(WarPath)) : null; }
            catch (Exception e) { Log("war.json ilegível: " + e.Message); war = null; }
            if (war == null) war = new WarStore { seasonStart = DateTime.UtcNow.Ticks };
            // Arrays that are missing or the wrong length are replaced with zeroed ones, so
            // indexing by territory (0..6) and faction (0..2) stays in range.
            if (war.owners == null || war.owners.Length != 7) war.owners = new int[7];
            if (war.points == null || war.points.Length != 3) war.points = new int[3];
            if (war.kills == null || war.kills.Length != 3) war.kills = new int[3];
            if (war.seasonStart == 0) war.seasonStart = DateTime.UtcNow.Ticks;
        }
        void SaveWar() { WriteAtomic(WarPath, JsonUtility.ToJson(war, true), false); }
        long WarSecondsLeft
        {
            // Seven days is 604800 s. The result is clamped at 0 once the season has passed.
            get { return Math.Max(0L, (war.seasonStart + TimeSpan.FromDays(7).Ticks - DateTime.UtcNow.Ticks) / TimeSpan.TicksPerSecond); }
        }
        void WriteWar(BinaryWriter w)
        {
            // The leading 7 is the territory count. Each owner byte follows, with 0 meaning
            // unowned and 1..3 a faction.
            w.Write((byte)7);
            for (int i = 0; i < 7; i++) w.Write((byte)war.owners[i]);
            for (int f = 0; f < 3; f++) { w.Write(war.points[f]); w.Write(war.kills[f]); }
            w.Write((int)WarSecondsLeft);
            w.Write(war.season);
        }
        void SendWar(Client c)
        {
            EnsureWar();
            SendSocial(c, 40, WriteWar);
        }
        void BroadcastWar()
        {
            foreach (Client x in clients.Values)
                if (x.loggedIn) SendSocial(x, 40, WriteWar);
        }
        void HandleWar(Client c, byte sub, BinaryReader r)
        {
            EnsureWar();
            switch (sub)
            {
                case 43: SendWar(c); break;
                case 41:
                {
                    int terr = r.ReadByte(), faction = r.ReadByte();
                    // Factions are 1..3, stored at index faction-1. Reclaiming a territory the
                    // faction already holds is ignored, so no points are awarded twice.
                    if (terr < 0 || terr >= 7 || faction < 1 || faction > 3 || war.owners[terr] == faction) return;
                    war.owners[terr] = faction;
                    // Capturing the neutral territory (index 6) gives 30 points. Any other capture
                    // gives 10.
                    war.points[faction - 1] += terr == 6 ? 30 : 10;
                    SaveWar();
                    Log("[guerra] " + c.name + " conquistou o território " + terr + " para a facção " + faction);
                    BroadcastWar();
                    break;
                }
                case 42:
                {
                    // Kill points are clamped to 0..5 per report.
                    int faction = r.ReadByte(), n = Mathf.Clamp((int)r.ReadByte(), 0, 5);
                    if (faction < 1 || faction > 3) return;
                    // This is neither saved nor broadcast here. It goes out with the next PollWar
                    // tick, which always saves and broadcasts.
                    war.points[faction - 1] += n;
                    war.kills[faction - 1]++;
                    break;
                }
            }
        }
        void PollWar()
        {
            if (Time.realtimeSinceStartup < warTickAt) return;
            warTickAt = Time.realtimeSinceStartup + CommTopicGap; // 60 s entre ticks
            EnsureWar();
            if (WarSecondsLeft <= 0)
            {
                int[] top = { 1, 2, 3 };
                // Orders faction numbers by points, highest first. lastWinner keeps that order,
                // not the points.
                Array.Sort(top, (a, b) => war.points[b - 1].CompareTo(war.points[a - 1]));
                war.lastWinner = top;
                // The new season starts with every territory unowned and all scores zero.
                war.owners = new int[7]; war.points = new int[3]; war.kills = new int[3];
                war.season++; war.seasonStart = DateTime.UtcNow.Ticks;
                Log("[guerra] nova temporada " + war.season);
            }
            else // pontos por posse
                for (int i = 0; i < 7; i++)
                    if (war.owners[i] >= 1 && war.owners[i] <= 3)
                        war.points[war.owners[i] - 1] += i == 6 ? 3 : 1;
            SaveWar();
            BroadcastWar();
        }
    }
}
