/*
 * Runs the networked side of a duel match, where the host holds authority. The host serializes the
 * match setup in BuildStart and clients rebuild it in OnStart. Each client sends its own pose to
 * the host, and the host batches every duelist's pose back out. Shots travel as visuals only,
 * while damage goes as owner claims that the host checks in OnClaim before DamageAuth applies
 * them. Hits, kills, spawns, clock, rounds and the end then flow from host to clients, carrying
 * the scoreboard through WriteBoard/ReadBoard. Every reader must consume fields in exactly the
 * order its sender writes them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Unity.Netcode;
using UnityEngine;
using Random = System.Random;

namespace SelvaNex
{
    public partial class DuelMode : MonoBehaviour, IHallMode
    {
        float savedFov = -1f, savedNear = -1f;
        float fovNow = 74f;
        float camDist = 3.6f;
        int tapDir = -1;
        float tapT = -9f;
        string hallSettings = "";
        readonly List<HallPlayer> hallRoster = new List<HallPlayer>();
        float miniEndAt = -1f;
        readonly List<SeatDef> miniDefs = new List<SeatDef>();
        int pendingMelee = -1;
        /// <summary>
        /// Weapon index 2 is the ranged weapon that OnClaim treats as a shot. Melee indices are
        /// clamped to 0..1 in OnStart, so they only ever reach the first two names.
        /// </summary>
        static readonly string[] WeaponNames = { "Katana", "Adagas Duplas", "Escopeta Rúnica" };
        static readonly Color GunGlow = new Color(1f, 0.62f, 0.25f);
        static readonly Color DustColor = new Color(0.78f, 0.74f, 0.82f);
        /// <summary>
        /// Serializes the match setup for OnStart, which reads the same fields in the same order. A
        /// bot's look goes along as JSON, but a human's look is sent empty and rebuilt on each
        /// client from the hall roster.
        /// </summary>
        byte[] BuildStart()
        {
            var defs = startDefs; int g = game, map = mapId;
            int tl = timeLimit, rw = roundsToWin, tc = teamCount, bl = botLevel;
            float rd = respawnDelay, t = matchT;
            return RoomService.Build(w =>
            {
                // Protocol version tag. OnStart refuses any value other than 1 and stops reading
                // there.
                w.Write(1);
                // Narrowing casts with no range check: a timeLimit above 32767 wraps when cast to
                // short. The respawn delay and the clock follow as full floats.
                w.Write((byte)g); w.Write((byte)map); w.Write((short)tl); w.Write((byte)rw); w.Write((byte)tc);
                w.Write((byte)bl); w.Write(rd); w.Write(t);
                // The seat count fits in a byte. The reader keeps at most 8 of them, which matches
                // the size of the seats array.
                w.Write((byte)defs.Count);
                foreach (var d in defs)
                { var dd = d; var def = BySeat(dd.seat);
                  w.Write((byte)dd.seat); w.Write((sbyte)dd.team); w.Write(dd.owner); w.Write(dd.bot);
                  // Prefers the melee choice of the live duelist in that seat, if there is one,
                  // over the value stored in the SeatDef.
                  w.Write(dd.name ?? ""); w.Write((byte)(def != null ? def.melee : dd.melee));
                  // Each colour channel is quantized to a byte, so 0.62 becomes RoundToInt(158.1)
                  // = 158 and reads back as about 0.6196.
                  w.Write(dd.hasColor); w.Write((byte)Mathf.RoundToInt(dd.color.r * 255)); w.Write((byte)Mathf.RoundToInt(dd.color.g * 255)); w.Write((byte)Mathf.RoundToInt(dd.color.b * 255));
                  w.Write(dd.bot && dd.look != null ? JsonUtility.ToJson(dd.look) : "");
                }
                // All four team colours and names are always written, whatever teamCount is,
                // because OnStart always reads four.
                for (int c = 0; c < 4; c++)
                { var tcl = teamColors[c]; w.Write((byte)Mathf.RoundToInt(tcl.r * 255)); w.Write((byte)Mathf.RoundToInt(tcl.g * 255)); w.Write((byte)Mathf.RoundToInt(tcl.b * 255)); w.Write(teamNames[c] ?? ""); }
            });
        }
        /// <summary>
        /// Applies to clients only. A start that arrives during Play or Results is ignored, so a
        /// repeated message cannot restart a running match.
        /// </summary>
        void OnStart(ulong sender, BinaryReader r)
        {
            if (!NetClient) return;
            if (st == St.Play || st == St.Results) return;
            if (r.ReadInt32() != 1) { netDropMsg = "Versão diferente do jogo: atualize para jogar."; return; }
            // Clamped to valid indices: game 0..2 matches the three GameNames and map 0..1 matches
            // the two MapNames. timeLimit and botLevel are taken as sent.
            game = Mathf.Clamp(r.ReadByte(), 0, 2); mapId = Mathf.Clamp(r.ReadByte(), 0, 1);
            timeLimit = r.ReadInt16(); roundsToWin = Mathf.Clamp(r.ReadByte(), 1, 5); teamCount = Mathf.Clamp(r.ReadByte(), 2, 4);
            botLevel = r.ReadByte(); respawnDelay = Mathf.Clamp(r.ReadSingle(), 0.5f, 10f);
            float mt = r.ReadSingle(); int n = Mathf.Min(r.ReadByte(), 8);
            List<SeatDef> defs = new List<SeatDef>();
            for (int i = 0; i < n; i++)
            {
                var d = new SeatDef { seat = r.ReadByte(), team = r.ReadSByte(), owner = r.ReadUInt64(), bot = r.ReadBoolean(), name = RoomService.Clean(r.ReadString(), 20) };
                d.melee = Mathf.Clamp(r.ReadByte(), 0, 1); d.hasColor = r.ReadBoolean(); d.color = new Color(r.ReadByte() / 255f, r.ReadByte() / 255f, r.ReadByte() / 255f);
                string js = r.ReadString();
                // If a bot's look JSON is empty or cannot be parsed, the fallback look is seeded
                // from the seat number. Seat 2 gives seed 2*7919+13 = 15851 on every client, so
                // all clients draw the same look.
                if (d.bot) { try { d.look = !string.IsNullOrEmpty(js) ? JsonUtility.FromJson<CharacterLook>(js) : null; } catch { d.look = null; } if (d.look == null) d.look = CharacterLook.RandomAny(new Random(d.seat * 7919 + 13)); }
                else
                {
                    // Finds the seat owner's hall entry by client id, ignoring bot entries. A
                    // clone of that look is used when the entry has one.
                    HallPlayer hp = null; foreach (var p in hallRoster) if (!p.bot && p.clientId == d.owner) { hp = p; break; }
                    // Falls back to the local look when the seat is ours, and otherwise to a
                    // seat-seeded random look. Seat 3 gives seed 3*31+7 = 100.
                    d.look = hp != null && hp.look != null ? hp.look.Clone() : (d.owner == myNetId ? MyLook() : CharacterLook.RandomAny(new Random(d.seat * 31 + 7)));
                }
                defs.Add(d);
            }
            // Team names are cleaned to 24 characters and player names to 20.
            for (int c = 0; c < 4; c++) { teamColors[c] = new Color(r.ReadByte() / 255f, r.ReadByte() / 255f, r.ReadByte() / 255f); teamNames[c] = RoomService.Clean(r.ReadString(), 24); }
            // BeginMatch runs first, and then both clocks are overwritten with the host's match
            // time so the client starts in step.
            BeginMatch(defs, myNetId); matchT = mt; roundT = mt;
        }
        // 1) estado: cada cliente envia a sua pose/ataque/flags ao host; o host repassa tudo aos demais em lote único.
        static void WPos(BinaryWriter w, Vector3 p) { w.Write(p.x); w.Write(p.y); w.Write(p.z); }
        /// <summary>
        /// Reads x, y, z in the same order WPos writes them.
        /// </summary>
        static Vector3 RPos(BinaryReader r) { return new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle()); }
        /// <summary>
        /// Packs a yaw into a short at 1/90 degree steps. Repeat maps a+180 into 0..360, and
        /// *90-16200 gives -16200..16200. For example, 90° becomes 270*90-16200 = 8100, and -190°
        /// becomes Repeat(-10) = 350, which gives 15300 and decodes as 170°.
        /// </summary>
        static short Ang(float a) { return (short)Mathf.RoundToInt(Mathf.Repeat(a + 180f, 360f) * 90f - 16200f); }
        /// <summary>
        /// Inverse of Ang. 8100 decodes as 24300/90-180 = 90.
        /// </summary>
        static float AngF(short v) { return (v + 16200f) / 90f - 180f; }
        /// <summary>
        /// 0 means the duelist is not attacking (atkT is negative). Otherwise the attack step is
        /// clamped into 1..7.
        /// </summary>
        static byte ActOf(Duelist s) { return (byte)(s.atkT >= 0f ? Mathf.Clamp(s.atkStep, 1, 7) : 0); }
        /// <summary>
        /// Sends only the local duelist's pose. Pitch is scaled by 90 into a short. Unreliable
        /// sequenced delivery drops lost or stale packets without resending them.
        /// </summary>
        void ClientSendState()
        {
            var s = me; if (s == null) return;
            byte seat = (byte)s.seat; Vector3 p = s.pos; short yaw = Ang(s.yaw);
            short pi = (short)Mathf.RoundToInt(s.pitch * 90f); ushort fl = FlagsOf(s); byte act = ActOf(s);
            NetToHost(MState, RoomService.Build(w => { w.Write(seat); WPos(w, p); w.Write(yaw); w.Write(pi); w.Write(fl); w.Write(act); }), NetworkDelivery.UnreliableSequenced);
        }
        /// <summary>
        /// The host accepts a pose only for a seat that is not a bot and whose owner is the sender,
        /// so a client can move only its own duelist. The whole payload is read before any checks,
        /// and poses for dead duelists are dropped.
        /// </summary>
        void OnState(ulong sender, BinaryReader r)
        {
            if (!NetHost) return;
            var s = BySeat(r.ReadByte());
            if (s == null || s.bot || s.owner != sender) return;
            Vector3 p = RPos(r); float yaw = AngF(r.ReadInt16()); float pitch = r.ReadInt16() / 90f;
            ushort fl = r.ReadUInt16(); byte act = r.ReadByte();
            if (!s.alive) return;
            PushSnap(s, p, yaw, pitch, fl, act);
        }
        /// <summary>
        /// Batches every duelist into one packet. For a puppet, the pose comes from the newest
        /// received snapshot instead of the host's own simulation.
        /// </summary>
        void HostSendStates()
        {
            int n = duelists.Count;
            var dl = duelists;
            byte[] pkt = RoomService.Build(w =>
            {
                w.Write((byte)n);
                for (int i = 0; i < n; i++)
                {
                    var d = dl[i]; Vector3 p = d.pos; float yaw = d.yaw, pitch = d.pitch;
                    ushort fl = FlagsOf(d); byte act = ActOf(d);
                    if (d.puppet && d.snapN > 0)   // o que o host vê = a última pose recebida do dono
                    { var sn = d.snaps[d.snapN - 1]; p = sn.p; yaw = sn.yaw; pitch = sn.pitch; fl = sn.fl; act = sn.act; }
                    w.Write((byte)d.seat); WPos(w, p);
                    w.Write(Ang(yaw)); w.Write((short)Mathf.RoundToInt(pitch * 90f));
                    // HP is rounded up into a byte, so 0.3 HP is sent as 1 and a barely alive
                    // duelist never shows 0.
                    w.Write(fl); w.Write(act); w.Write((byte)Mathf.CeilToInt(Mathf.Clamp(d.hp, 0f, 255f)));
                }
            });
            NetSendAll(MStates, pkt, NetworkDelivery.UnreliableSequenced, ulong.MaxValue);
        }
        /// <summary>
        /// The seat and every field are read even when the seat is unknown, so the reader stays
        /// aligned for the next entry.
        /// </summary>
        void OnStates(ulong sender, BinaryReader r)
        {
            if (!NetClient) return;
            int count = r.ReadByte();
            for (int i = 0; i < count; i++)
            {
                var d = BySeat(r.ReadByte()); Vector3 p = RPos(r);
                float yaw = AngF(r.ReadInt16()); float pitch = r.ReadInt16() / 90f;
                ushort fl = r.ReadUInt16(); byte act = r.ReadByte(); float hp = r.ReadByte();
                if (d == null) continue;
                // HP is taken only while the local copy is alive, so a stale state packet cannot
                // undo a kill that was already applied.
                if (d.alive) d.hp = hp;
                // Snapshots feed only other duelists' puppets. For a dead one, a snapshot is
                // queued only when flag bit 16 is clear.
                if (d != me && d.puppet && (d.alive || (fl & 16) == 0)) PushSnap(d, p, yaw, pitch, fl, act);
            }
        }
        // 2) tiros: só o efeito visual, sem dano; o host repassa aos demais.
        void NetSendShot(Duelist s, Vector3 muzzle, List<Vector3> ends)
        {
            if (!NetOn) return;
            // Sends at most 12 end points, and OnShot caps the count to the same value.
            byte seat = (byte)s.seat; int n = Mathf.Min(ends.Count, 12); Vector3[] arr = ends.ToArray();
            NetOut(MShot, RoomService.Build(w => { w.Write(seat); WPos(w, muzzle); w.Write((byte)n); for (int i = 0; i < n; i++) WPos(w, arr[i]); }), NetworkDelivery.UnreliableSequenced);
        }
        /// <summary>
        /// Runs on both host and clients. The full payload goes into netEnds first, and then the
        /// shooter is checked.
        /// </summary>
        void OnShot(ulong sender, BinaryReader r)
        {
            var a = BySeat(r.ReadByte()); Vector3 mz = RPos(r);
            int n = Mathf.Min(r.ReadByte(), 12); netEnds.Clear();
            for (int i = 0; i < n; i++) netEnds.Add(RPos(r));
            // Our own shots are skipped here because they are not redrawn from the network.
            if (a == null || a == me) return;
            // The host relays only shots whose shooter is a non-bot owned by the sender, passes
            // the sender to NetSendAll, and stamps lastShotT.
            if (NetHost) { if (a.bot || a.owner != sender) return; var arr = netEnds.ToArray(); byte seat = (byte)a.seat; NetSendAll(MShot, RoomService.Build(w => { w.Write(seat); WPos(w, mz); w.Write((byte)arr.Length); foreach (Vector3 e in arr) WPos(w, e); }), NetworkDelivery.UnreliableSequenced, sender); a.lastShotT = Time.time; }
            ShotFx(a, mz, netEnds);
        }
        // 3) dano: o atacante (dono) reivindica cada acerto; o host revalida (vivos, alcance, linha de tiro) e aplica.
        void NetSendClaim(Duelist a, Duelist v, float dmg, int weapon, Vector3 kb, float launch, float stun, bool melee)
        {
            // Only clients send claims. A host applies its own damage directly.
            if (!NetClient || v == null || a == null) return;
            byte sa = (byte)a.seat, sv = (byte)v.seat; sbyte wp = (sbyte)weapon;
            NetToHost(MClaim, RoomService.Build(w => { w.Write(sa); w.Write(sv); w.Write(dmg); w.Write(wp); WPos(w, kb); w.Write(launch); w.Write(stun); w.Write(melee); }), NetworkDelivery.ReliableFragmentedSequenced);
        }
        /// <summary>
        /// The host validates each claim before DamageAuth runs. The attacker must be a non-bot
        /// owned by the sender, both duelists must be alive, play must be allowed, and a duelist
        /// cannot hit itself.
        /// </summary>
        void OnClaim(ulong sender, BinaryReader r)
        {
            if (!NetHost) return;
            var a = BySeat(r.ReadByte()); var v = BySeat(r.ReadByte());
            float dmg = r.ReadSingle(); int weapon = r.ReadSByte(); Vector3 kb = RPos(r); float launch = r.ReadSingle(), stun = r.ReadSingle(); bool melee = r.ReadBoolean();
            if (a == null || v == null || a.bot || a.owner != sender || !a.alive || !v.alive || !CanPlay || a == v) return;
            float d = Vector3.Distance(a.pos, v.pos);
            // Weapon 2 must arrive as a non-melee claim within 49 units. It also needs a clear
            // line between chest/chest, head/head or head/chest, and its damage is capped at
            // 72.72.
            if (weapon == 2)   // tiro: alcance, linha de tiro entre as caixas e no máximo 5 por segundo
            {
                if (melee) return;
                if (d > 49f) return;
                if (!LineClear(a.Chest, v.Chest) && !LineClear(a.HeadC, v.HeadC) && !LineClear(a.HeadC, v.Chest)) return;
                dmg = Mathf.Clamp(dmg, 0f, 72.72f);
                // Fixed one-second window: if more than 1 s has passed since the window began, the
                // count restarts. Six claims inside the same second pass, pass, pass, pass, pass,
                // then the sixth is rejected.
                if (Time.unscaledTime - a.shotWindowT > 1f) { a.shotWindowT = Time.unscaledTime; a.shotWindowN = 0; }
                if (++a.shotWindowN > 5) return;
            }
            else
            {
                // A melee claim must name the attacker's own melee weapon. Its range gets 3.2
                // units of slack beyond MeleeRange, damage is capped at 36, and up to 9 claims are
                // allowed per second.
                if (!melee || weapon != a.melee) return;
                if (d > MeleeRange(a.melee) + 3.2f) return;
                dmg = Mathf.Clamp(dmg, 0f, 36f);
                if (Time.unscaledTime - a.meleeWindowT > 1f) { a.meleeWindowT = Time.unscaledTime; a.meleeWindowN = 0; }
                if (++a.meleeWindowN > 9) return;  // corpo a corpo: folga para cortes rápidos
            }
            // Knockback is limited to length 8, launch to 0..10 and stun to 0..1, whatever the
            // client sent.
            kb = Vector3.ClampMagnitude(kb, 8f);
            DamageAuth(v, a, dmg, weapon, kb, Mathf.Clamp(launch, 0f, 10f), Mathf.Clamp(stun, 0f, 1f), melee);
        }
        // 4) resultado: host → todos.
        void NetSendHit(Duelist v, Duelist a, float dmg, float hp, Vector3 kb, float launch, float stun, byte fl, int weapon)
        {
            if (!NetHost) return;
            // A missing attacker is sent as seat -1. The weapon index is clamped to -10..100 so it
            // fits in an sbyte.
            byte vs = (byte)v.seat; sbyte asx = (sbyte)(a != null ? a.seat : -1); sbyte wp = (sbyte)Mathf.Clamp(weapon, -10, 100);
            NetSendAll(MHit, RoomService.Build(w => { w.Write(vs); w.Write(asx); w.Write(dmg); w.Write(hp); WPos(w, kb); w.Write(launch); w.Write(stun); w.Write(fl); w.Write(wp); }), NetworkDelivery.ReliableFragmentedSequenced, ulong.MaxValue);
        }
        /// <summary>
        /// The host's HP value replaces the local one before ApplyHit runs. lastHurtT moves only
        /// when damage is above zero.
        /// </summary>
        void OnHit(ulong sender, BinaryReader r)
        {
            if (!NetClient) return;
            var v = BySeat(r.ReadByte()); var a = BySeat(r.ReadSByte());
            float dmg = r.ReadSingle(), hp = r.ReadSingle(); Vector3 kb = RPos(r); float launch = r.ReadSingle(), stun = r.ReadSingle(); byte fl = r.ReadByte(); int weapon = r.ReadSByte();
            if (v == null) return;
            v.hp = hp;
            if (dmg > 0f) v.lastHurtT = matchT;
            ApplyHit(v, a, dmg, kb, launch, stun, fl, weapon);
        }
        /// <summary>
        /// Writes the four team scores as shorts, then seven fields per duelist. The streak is
        /// capped at 255 so it fits in a byte. ReadBoard reads in this exact order.
        /// </summary>
        void WriteBoard(BinaryWriter w)
        {
            for (int t = 0; t < 4; t++) w.Write((short)teamScore[t]);
            w.Write((byte)duelists.Count);
            foreach (var s in duelists) { w.Write((byte)s.seat); w.Write((short)s.kills); w.Write((short)s.deaths); w.Write((short)s.score); w.Write((short)s.assists); w.Write((byte)Mathf.Min(255, s.streak)); w.Write((byte)s.roundWins); }
        }
        void ReadBoard(BinaryReader r)
        {
            for (int t = 0; t < 4; t++) teamScore[t] = r.ReadInt16();
            int n = r.ReadByte();
            // Fields are read even for an unknown seat so the stream stays aligned. They are
            // simply not stored.
            for (int i = 0; i < n; i++) { var s = BySeat(r.ReadByte()); int k = r.ReadInt16(), d = r.ReadInt16(), sc = r.ReadInt16(), a = r.ReadInt16(), st = r.ReadByte(), rw = r.ReadByte(); if (s != null) { s.kills = k; s.deaths = d; s.score = sc; s.assists = a; s.streak = st; s.roundWins = rw; } }
        }
        // 5) kill (placar + hora do respawn) e 6) spawn (posição e direção do retorno)
        void NetSendKill(Duelist v, Duelist a, int weapon)
        {
            if (!NetHost) return;
            byte vs = (byte)v.seat; sbyte asx = (sbyte)(a != null ? a.seat : -1);
            // Carries the host's respawnAt so clients show the same respawn time.
            sbyte wp = (sbyte)Mathf.Clamp(weapon, -10, 100); float ra = v.respawnAt;
            NetSendAll(MKill, RoomService.Build(w => { w.Write(vs); w.Write(asx); w.Write(wp); w.Write(ra); WriteBoard(w); }), NetworkDelivery.ReliableFragmentedSequenced, ulong.MaxValue);
        }
        void OnKill(ulong sender, BinaryReader r)
        {
            if (!NetClient) return;
            var v = BySeat(r.ReadByte()); var a = BySeat(r.ReadSByte());
            int weapon = r.ReadSByte(); float ra = r.ReadSingle(); ReadBoard(r);
            if (v == null) return;
            // HP is forced to 0 and the host's respawn time is adopted before the kill is
            // displayed.
            v.hp = 0f; v.respawnAt = ra;
            ShowKill(v, a, weapon);
        }
        /// <summary>
        /// The host chooses the respawn position and yaw, and clients apply them through DoRespawn.
        /// </summary>
        void NetSendSpawn(Duelist s, Vector3 p, float yaw)
        {
            if (!NetHost) return;
            byte seat = (byte)s.seat;
            NetSendAll(MSpawn, RoomService.Build(w => { w.Write(seat); WPos(w, p); w.Write(yaw); }), NetworkDelivery.ReliableFragmentedSequenced, ulong.MaxValue);
        }
        void OnSpawn(ulong sender, BinaryReader r)
        {
            if (!NetClient) return;
            var s = BySeat(r.ReadByte()); Vector3 p = RPos(r); float yaw = r.ReadSingle();
            if (s == null) return;
            DoRespawn(s, p, yaw);
        }
        // 7) queda: o próprio dono reivindica ao host (vivo) → dano letal instantâneo.
        void NetSendFell()
        {
            // The local owner reports its own fall. The host decides whether it counts.
            if (!NetClient || me == null) return;
            byte seat = (byte)me.seat;
            NetToHost(MFell, RoomService.Build(w => w.Write(seat)), NetworkDelivery.ReliableFragmentedSequenced);
        }
        void OnFell(ulong sender, BinaryReader r)
        {
            if (!NetHost) return;
            var s = BySeat(r.ReadByte());
            // The same ownership and alive checks as OnState. It then applies 999 damage with no
            // attacker and weapon -1.
            if (s == null || s.bot || s.owner != sender || !s.alive) return;
            DamageAuth(s, null, 999f, -1, Vector3.zero, 0f, 0f, false);
        }
        // 8) relógio + placar, com correção no cliente quando diverge mais de meio segundo.
        void NetSendInfo()
        {
            if (!NetHost) return;
            float t = matchT, rt = roundT; int ph = roundPhase, rn = roundNo;
            NetSendAll(MInfo, RoomService.Build(w => { w.Write(t); w.Write(rt); w.Write((byte)ph); w.Write((byte)rn); WriteBoard(w); }), NetworkDelivery.ReliableFragmentedSequenced, ulong.MaxValue);
        }
        /// <summary>
        /// Corrects a clock only when it drifts by more than 0.5 s. A local 10.2 against the host's
        /// 10.9 snaps to 10.9, while 10.6 is left alone.
        /// </summary>
        void OnInfo(ulong sender, BinaryReader r)
        {
            if (!NetClient) return;
            float m = r.ReadSingle(), t = r.ReadSingle(); int ph = r.ReadByte(), rn = r.ReadByte(); ReadBoard(r);
            if (Mathf.Abs(m - matchT) > 0.5f) matchT = m;
            // The round clock is corrected only when phase and round number match, so a time from
            // another round never overwrites it.
            if (ph == roundPhase && rn == roundNo && Mathf.Abs(t - roundT) > 0.5f) roundT = t;
        }
        // 9) transição de rodada/fim e volta ao salão.
        void NetSendRound()
        {
            if (!NetHost) return;
            int ph = roundPhase, wn = roundWinner, rn = roundNo;
            NetSendAll(MRound, RoomService.Build(w => { w.Write((byte)ph); w.Write((sbyte)wn); w.Write((byte)rn); WriteBoard(w); }), NetworkDelivery.ReliableFragmentedSequenced, ulong.MaxValue);
        }
        void OnRound(ulong sender, BinaryReader r)
        {
            if (!NetClient) return;
            int ph = r.ReadByte(), wn = r.ReadSByte(), rn = r.ReadByte(); ReadBoard(r);
            // The round number is set before RoundSet runs, so RoundSet sees the new round.
            roundNo = rn; RoundSet(ph, wn);
        }
        void NetSendEnd()
        {
            if (!NetHost) return;
            int wt = winnerTeam, ws = winnerSeat;
            NetSendAll(MEnd, RoomService.Build(w => { w.Write((sbyte)wt); w.Write((sbyte)ws); WriteBoard(w); }), NetworkDelivery.ReliableFragmentedSequenced, ulong.MaxValue);
        }
        void OnEnd(ulong sender, BinaryReader r)
        {
            if (!NetClient) return;
            // Winner team and seat come as sbytes, where -1 is possible, followed by the final
            // board.
            winnerTeam = r.ReadSByte(); winnerSeat = r.ReadSByte(); ReadBoard(r);
            ShowEnd();
        }
        /// <summary>
        /// Sends clients back to the hall, or finishes the minigame if one is running.
        /// </summary>
        void OnToLobby(ulong sender, BinaryReader r) { if (!NetClient) return; if (minigame) MinigameFinish(true); else HallEnd(true); }
        /// <summary>
        /// Ignores our own seat. Any other departing duelist is announced in the feed and then
        /// removed.
        /// </summary>
        void OnGone(ulong sender, BinaryReader r) { if (!NetClient) return; var s = BySeat(r.ReadByte()); if (s == null || s == me) return; AddFeedText(s.name + " saiu da partida"); RemoveDuelist(s); }

        // Visual de partida
        readonly List<Tracer> tracers = new List<Tracer>();
        readonly List<Vector3> shotEnds = new List<Vector3>(9);
        readonly float[] shotDmg = new float[8];
        readonly float[] shotDist = new float[8];
        class Tracer { public LineRenderer lr; public float t, life; public Color c; public float w; }

        // Nomes das mensagens de rede
        static readonly string[] NetMsgs = {
            "dua.hello", "dua.start", "dua.st", "dua.sts", "dua.shot", "dua.claim",
            "dua.hit", "dua.kill", "dua.spawn", "dua.fell", "dua.info",
            "dua.round", "dua.end", "dua.lobby", "dua.gone",
        };

        public static HallModeId HallId = HallModeId.Duelo;
        public static readonly string[] MapNames = { "Mansão Arcana", "Salão dos Espelhos" };
        public static readonly bool Released = true;
        static readonly string[] GameNames = { "Todos contra todos", "Times", "Duelo 1x1" };
        static readonly string[] TeamNames = { "Ordem do Luar", "Pacto da Brasa", "Guarda Esmeralda", "Coroa Dourada" };
        static readonly Color[] TeamColorsDef = {
            new Color(0.42f, 0.72f, 1f), new Color(1f, 0.42f, 0.34f), new Color(0.45f, 0.95f, 0.55f), new Color(1f, 0.82f, 0.32f) };
        static readonly Color[] SeatColors = {
            new Color(1f, 0.82f, 0.3f), new Color(0.45f, 0.85f, 1f), new Color(1f, 0.45f, 0.5f), new Color(0.55f, 1f, 0.55f),
            new Color(0.85f, 0.55f, 1f), new Color(1f, 0.6f, 0.25f), new Color(0.4f, 1f, 0.9f), new Color(1f, 0.6f, 0.85f) };
        static readonly string[] BotNames = {
            "Lâmina Sombria", "Raposa Rúnica", "Vesper Ágil", "Corvo da Mansão", "Dama do Luar", "Eco Carmesim",
            "Faísca Veloz", "Sentinela Vazia", "Valsa de Aço", "Brasa Errante", "Neblina Fria", "Vulto Dourado" };
        static readonly Color HudWhite = new Color(0.95f, 0.97f, 1f, 0.95f);
        static readonly Color HudDim = new Color(1f, 1f, 1f, 0.55f);
        static readonly Color HudRed = new Color(1f, 0.32f, 0.3f);
        static readonly Color HudPanel = new Color(0.04f, 0.04f, 0.09f, 0.62f);
        static readonly Color Cyan = new Color(0.45f, 1f, 1f);
        static readonly Vector3 Origin = new Vector3(-2400f, 0f, 2400f);
        static readonly RaycastHit[] rayHits = new RaycastHit[64];
        static readonly Collider[] overlapCols = new Collider[16];
        readonly int[] teamScore = new int[4];
        /// <summary>
        /// Eight seats, which matches the cap of 8 that OnStart puts on seat definitions.
        /// </summary>
        readonly Duelist[] seats = new Duelist[8];
        readonly List<Duelist> duelists = new List<Duelist>();
        readonly Random rng = new Random();

        /// <summary>
        /// Per-bot AI state. Reset clears the target, path and most timers, but leaves strafeT,
        /// strafeDir, aimErr, lastPos and goal untouched.
        /// </summary>
        class DBot
        {
            public int target = -1, pathI, combo;
            public float thinkT, repathT, strafeT, strafeDir = 1f, guardT, aimT, stuckT, comboT, wanderT, jumpHold, actT;
            public Vector3 aimErr, lastPos, goal;
            public bool hasGoal, sawAttack;
            public readonly List<int> path = new List<int>();
            public void Reset()
            {
                target = -1; pathI = 0; combo = 0; path.Clear();
                thinkT = repathT = guardT = aimT = stuckT = comboT = wanderT = jumpHold = actT = 0f;
                hasGoal = false; sawAttack = false;
            }
        }

        int botLevel = 1;
        /// <summary>
        /// Filled from the wire in OnStart, which reads four colours and names whatever the team
        /// count.
        /// </summary>
        readonly Color[] teamColors = new Color[4];
        readonly string[] teamNames = new string[4];
        int timeLimit = 300;
        int roundsToWin = 2;
        int teamCount = 2;
        int fillTo = 6;
        int winnerTeam = -1, winnerSeat = -1;
        float sens = 1f, fovPref = 74f;
        float respawnDelay = 3f;
        int roundNo = 1, roundWinner = -1;
        bool prevArena = true, prevStorm = true, restoreWorld = true;
        string netStatus = "";
        readonly HashSet<ulong> hallReady = new HashSet<ulong>();
        readonly Dictionary<ulong, Mate> mates = new Dictionary<ulong, Mate>();
        readonly List<Vector3> netEnds = new List<Vector3>();

        readonly List<FeedLine> killFeed = new List<FeedLine>();
        readonly List<DmgDir> dmgDirs = new List<DmgDir>();
        float lastSpawnT = -99f;
        readonly List<DSpawn> spawns = new List<DSpawn>();
        readonly Dictionary<long, WorldGen.MB> chunks = new Dictionary<long, WorldGen.MB>();
        readonly Dictionary<long, WorldGen.MB> chunksNoShadow = new Dictionary<long, WorldGen.MB>();
        int builtMap = -1;
        float killY = -30f;
        readonly List<Transform> spinners = new List<Transform>();
        readonly List<Light> mapLights = new List<Light>();
        readonly List<Vector3> embers = new List<Vector3>();
        readonly List<Color> emberCols = new List<Color>();
        readonly List<NavNode> navNodes = new List<NavNode>();
        readonly List<int> heap = new List<int>();
        readonly List<float> heapF = new List<float>();
        int dragSlider = -1;
        int specSeat = -1;
    }
}
