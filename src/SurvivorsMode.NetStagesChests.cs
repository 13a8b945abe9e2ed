/*
 * Keeps a host-authoritative co-op survivors run in sync. The host broadcasts run snapshots, stage
 * changes, the end result, banners and chest state, and clients apply these only while in a run.
 * Clients ask to open chests or call the boss. The host checks rate tokens, distance and crystals,
 * then broadcasts the result. Host and clients then apply it through the same local routines
 * (NetEnterStage, NetChestOpened, LocalEnd). Each payload is written by RoomService.Build in a
 * fixed field order that the matching On* reader must read back in exactly that order. The file
 * also covers spectating while downed, the return to the lobby and the online room menu.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public partial class SurvivorsMode : MonoBehaviour
    {
        // --- Host: fases e runs ---
        void HostSendRun()
        {
            // Values are captured into locals before the Build lambda. The write order (byte,
            // byte, float, float, int, bool, uint, short, int, int) must match the reads in OnRun.
            byte ph = (byte)phase;
            byte sl = (byte)stageLevel;
            float sc = stageClock;
            float rc = runClock;
            int k = kills;
            bool bc = bossCalled;
            // An id of 0 means there is no living boss, and OnRun then clears its boss reference.
            uint bid = (uint)(boss != null && boss.IsAlive ? boss.mobId : 0);
            // The count goes out as a short, so it is clamped first; a count of 40000 would be
            // sent as 30000.
            short co = (short)Mathf.Clamp(run.chestsOpened, 0, 30000);
            int cry = run.crystals;
            int mt = run.mats;
            NetSendAll(MRun, RoomService.Build(w =>
            {
                w.Write(ph); w.Write(sl); w.Write(sc); w.Write(rc); w.Write(k); w.Write(bc); w.Write(bid);
                w.Write(co); w.Write(cry); w.Write(mt);
            }));
        }
        void OnRun(ulong sender, System.IO.BinaryReader r)
        {
            // Snapshots are ignored on the host and outside a run.
            if (!NetClient || !InRunState) return;
            byte ph = r.ReadByte();
            int sl = r.ReadByte();
            float sc = r.ReadSingle();
            float rc = r.ReadSingle();
            int k = r.ReadInt32();
            bool bc = r.ReadBoolean();
            uint bid = r.ReadUInt32();
            int co = r.ReadInt16();
            int cy = r.ReadInt32();
            int mt = r.ReadInt32();
            // A snapshot from another phase or stage level is dropped whole, so values from a
            // finished stage never overwrite the current one.
            if (ph != phase || sl != stageLevel) return;
            // A clock is snapped only when it drifts by more than 0.4 s. A local 10.0 against a
            // host 10.3 stays 10.0, but a host 10.5 replaces it.
            if (Mathf.Abs(sc - stageClock) > 0.4f) stageClock = sc;
            if (Mathf.Abs(rc - runClock) > 0.4f) runClock = rc;
            // Kills only ever rise, so an older snapshot cannot lower the local count.
            kills = Mathf.Max(kills, k);
            // Boss music starts only when bossCalled goes from false to true, not on every
            // snapshot.
            if (bc && !bossCalled) Sfx.PlayMusic(Music.Boss);
            bossCalled = bc;
            bossNetId = bid;
            // The boss is looked up among the client's mob puppets by network id. If that puppet
            // isn't known yet, boss stays null until a later snapshot.
            if (bid != 0 && mobPuppets.TryGetValue(bid, out var b2)) boss = b2; else boss = null;
            run.chestsOpened = co;
            // Negative crystal and material counts are floored at 0.
            run.crystals = Mathf.Max(0, cy);
            run.mats = Mathf.Max(0, mt);
        }
        void HostNextStage()
        {
            if (!running || !NetHost || !InRunState) return;
            // Unpicked orbs carry their value into the next stage. Crystal orbs add to crySum and
            // plain XP orbs (no mats, gear, heal or magnet) add to xpSum. All other orbs are lost
            // when NetEnterStage destroys them.
            int xpSum = 0, crySum = 0;
            foreach (var o in orbs)
            {
                if (o.t == null) continue;
                if (o.crystal > 0) crySum += o.crystal;
                else if (o.mats <= 0 && o.gear < 0 && !o.heal && !o.magnet)
                    xpSum += o.value;
            }
            // The stage advances within the same phase, and freed is always 0 here. Reaching stage
            // level 3 ends the run as a win with runMap + 1 cleared.
            int np = phase, nl = stageLevel + 1, freed = 0;
            if (nl >= 3) { HostEnd(true, runMap + 1); return; }
            // The host broadcasts first, then applies the same transition to itself through
            // NetEnterStage.
            NetSendAll(MStage, RoomService.Build(w => { w.Write((byte)np); w.Write((byte)nl); w.Write((byte)freed); w.Write(xpSum); w.Write(crySum); }));
            NetEnterStage(np, nl, freed, xpSum, crySum);
        }
        void OnStage(ulong sender, System.IO.BinaryReader r)
        {
            if (!NetClient || !InRunState) return;
            int np = r.ReadByte();
            int nl = r.ReadByte();
            // The freed byte is read only to keep the stream aligned; clients always pass 0
            // cleared.
            r.ReadByte();
            int xp = r.ReadInt32();
            int cry = r.ReadInt32();
            // Received values are clamped before use: phase 0..3, stage 0..2, and sums 0..100000.
            NetEnterStage(Mathf.Clamp(np, 0, 3), Mathf.Clamp(nl, 0, 2), 0, Mathf.Clamp(xp, 0, 100000), Mathf.Clamp(cry, 0, 100000));
        }
        void NetEnterStage(int ph, int sl, int cleared, int xpSum, int crySum)
        {
            if (cleared > 0) RecordCleared(cleared);
            // Cancels any scheduled local NextStage call so it cannot fire on top of the networked
            // transition.
            CancelInvoke("NextStage");
            foreach (var o in orbs) if (o.t != null) Destroy(o.t.gameObject);
            // Orbs, monsters, mob puppets and pending hit and sync buffers are all cleared before
            // BuildMap, so nothing from the old map survives into the new one. Non-monster
            // fighters are kept.
            orbs.Clear(); orbsOut.Clear(); orbPicked.Clear(); orbPicksOut.Clear();
            foreach (var f in fighters) if (f != null && f.isMonster) Destroy(f.gameObject);
            fighters.RemoveAll(f => f == null || f.isMonster);
            mobPuppets.Clear(); mobSeen.Clear(); mobExpect.Clear(); hitsOut.Clear(); inflight.Clear(); inflightSum.Clear();
            boss = null;
            bossNetId = 0;
            magnetAll = false; // estado do mapa que acabou não pode vazar para o próximo
            phase = ph;
            stageLevel = sl;
            BuildMap();
            PlaceLocalForStage();   // sobreviventes voltam para o início, renovados
            BeginStage();
            BeginSurvCamera(true);
            // Carried-over crystals and XP are granted only after the map and player exist,
            // because AddCrystals takes the player's position.
            if (crySum > 0) AddCrystals(crySum, player != null ? player.transform.position : Vector3.zero);
            if (xpSum > 0) GainXp(xpSum);
            // A pending chest reward goes first; a level-up opens only if no chest reveal started
            // and the player is in Play.
            if (!TryPendingChestReward() && pendingLevels > 0 && st == St.Play) OpenLevelUp();
            ShowStageIntro(null);
        }
        void PlaceLocalForStage()
        {
            ReviveStageReset();
            // A missing or dead local player is respawned with the chosen weapon. A living one is
            // teleported to the start and healed to full.
            if (player == null || !player.IsAlive)
            {
                if (player != null) { fighters.Remove(player); Destroy(player.gameObject); player = null; }
                SpawnPlayer(chosenWeapon);
                wasBusy = false;
                // The return text is shown only to a player coming back from being a ghost.
                if (st == St.Ghost) Fx.Text("DE VOLTA!", player.transform.position + Vector3.up * 2.6f, new Color(0.6f, 1f, 0.7f), 1.2f, 1.6f);
            }
            else
            {
                player.Teleport(StartPos());
                player.Heal(player.maxHp, true);
            }
            spectate = null;
            if (st == St.Ghost) st = St.Play; // voltou: nasce renovado no começo do mapa
        }
        // se o team abriu um baú antes de o jogador estar vivo para escolher, as recompensas do
        // baú viram pedidos pendentes; os pedidos são atendidos primeiro ao viver
        bool TryPendingChestReward()
        {
            // Consumes at most one pending reward per call, and only online with the local player
            // alive in Play. Returning false lets the caller fall back to a level-up.
            if (!NetOn || pendingChestRewards <= 0 || player == null || !player.IsAlive || st != St.Play) return false;
            pendingChestRewards--;
            StartChestReveal(null);
            return true;
        }
        Vector3 StartPos()
        {
            if (!NetOn) return new Vector3(StartCenter.x, 0.5f, StartCenter.z);
            // Online players are spread along x by slot. Slot 0 gets -3.6 and slot 3 gets +3.6,
            // centered on StartCenter.
            return new Vector3(StartCenter.x + (mySlot - 1.5f) * 2.4f, 0.5f, StartCenter.z);
        }
        void HostCheckWipe()
        {
            if (!NetHost || !inRun || !InRunState) return;
            // The host itself must be out (dead, ghost or downed) before a wipe is possible.
            if (player != null && player.IsAlive && st != St.Ghost && !downed) return;
            // A joined, alive, not-downed mate blocks the wipe if it has state, or at any point in
            // the first 15 s of the run.
            foreach (var m in mates.Values)
                if (m.joined && m.alive && !MateDown(m)) { if (m.state != null || runClock < 15f) return; }
            HostEnd(false, 0);
        }
        void HostEnd(bool win, int cleared)
        {
            // Copies for the lambda. The byte cast carries cleared counts from 0 to 255.
            bool w0 = win; int c0 = cleared;
            NetSendAll(MEnd, RoomService.Build(w => { w.Write(w0); w.Write((byte)c0); }));
            LocalEnd(win, cleared);
        }
        void OnEnd(ulong sender, System.IO.BinaryReader r)
        {
            if (!NetClient || !InRunState) return;
            bool win = r.ReadBoolean();
            int cleared = r.ReadByte();
            // The clear count is clamped to 0..3.
            LocalEnd(win, Mathf.Clamp(cleared, 0, 3));
        }
        void LocalEnd(bool win, int cleared)
        {
            // Cleared stages are recorded here only for a loss. A win instead sets stageLevel to
            // the last stage (2) and goes through MapCleared.
            if (win) concluded = true;
            if (cleared > 0 && !win) RecordCleared(cleared);
            CancelInvoke("NextStage");
            if (win) { stageLevel = 2; MapCleared(); }
            chestPick = false;
            paused = false;
            st = win ? St.Victory : St.Dead;
            // Resets timeScale to 1 in case a chest or level-up screen had changed it.
            Time.timeScale = 1f;
            if (win) Fx.Banner("VITÓRIA!", "O grupo venceu as três etapas", new Color(1f, 0.9f, 0.4f), 5f);
            else Fx.Banner("O GRUPO CAIU", $"Sobreviveram {Clock(runClock)}  •  {kills} monstros", new Color(1f, 0.4f, 0.4f), 4f);
            RunEnded();
        }
        void HostBackToLobby()
        {
            if (!NetHost) return;
            // Closes out the running run before the lobby wipes it.
            if (InRunState && player != null) RunEnded();
            NetSendAll(MToLobby, RoomService.Build(w => w.Write((byte)0)));
            NetBackToLobby();
        }
        void OnToLobby(ulong sender, System.IO.BinaryReader r)
        {
            if (!NetClient) return;
            if (InRunState && player != null) RunEnded();
            NetBackToLobby();
            // Once back in the lobby, the client sends its pick to the host again.
            NetSendPick();
        }
        void NetBackToLobby()
        {
            // Read before ClearRun, so the select camera is reset only when coming from a state
            // other than the lobby.
            bool wasLobby = st == St.Lobby;
            ClearRun();
            paused = false;
            Time.timeScale = 1f;
            if (!wasLobby) ResetSelectCamera();
            st = St.Lobby;
            // The host counts itself ready. It also clears inRun and every mate's ready flag, then
            // broadcasts the lobby.
            lobbyReady = NetHost;
            if (NetHost)
            {
                inRun = false;
                foreach (var m in mates.Values) m.ready = false;
                NetSendLobby();
            }
        }
        void OnBye(ulong sender, System.IO.BinaryReader r)
        {
            if (!NetClient) return;
            string m = r.ReadString();
            // An empty reason falls back to a default message.
            netDropMsg = string.IsNullOrEmpty(m) ? "O host fechou a sala." : m;
        }
        /// <summary>
        /// Everyone plays the banner and sound locally, but only the host rebroadcasts them. A snd
        /// of -1 means no sound.
        /// </summary>
        void Announce(string title, string sub, Color c, float secs, int snd = -1, float vol = 1f, float pitch = 1f)
        {
            Fx.Banner(title, sub, c, secs);
            if (snd >= 0) Sfx.Play((Snd)snd, vol, pitch, 0f);
            if (!NetHost) return;
            NetSendAll(MBanner, RoomService.Build(w =>
            {
                // Null strings are written as "", since BinaryWriter.Write(string) throws on null.
                w.Write(title ?? ""); w.Write(sub ?? ""); w.Write(c.r); w.Write(c.g); w.Write(c.b); w.Write(secs);
                w.Write((short)snd); w.Write(vol); w.Write(pitch);
            }));
        }
        void OnBanner(ulong sender, System.IO.BinaryReader r)
        {
            if (!NetClient || !InRunState) return;
            string title = r.ReadString();
            string sub = r.ReadString();
            float cr = r.ReadSingle(), cg = r.ReadSingle(), cb = r.ReadSingle();
            // Received values are clamped (duration 0.5–8 s, volume 0–1, pitch 0.3–3), and the
            // sound id must be a defined Snd.
            float secs = Mathf.Clamp(r.ReadSingle(), 0.5f, 8f);
            int snd = r.ReadInt16();
            float vol = Mathf.Clamp01(r.ReadSingle());
            float pitch = Mathf.Clamp(r.ReadSingle(), 0.3f, 3f);
            Fx.Banner(title, sub, new Color(cr, cg, cb), secs);
            if (snd >= 0 && Enum.IsDefined(typeof(Snd), snd)) Sfx.Play((Snd)snd, vol, pitch, 0f);
        }

        // --- Baús ---
        void HostSendChests()
        {
            if (!NetHost) return;
            var list = new List<SurvivorsChest>(run.chests);
            NetSendAll(MChests, RoomService.Build(w =>
            {
                w.Write((byte)list.Count);
                // Each chest is sent as id, x, z and opened; y is not sent, and clients place
                // chests at y = 0.
                foreach (var ch in list) { w.Write(ch.id); w.Write(ch.pos.x); w.Write(ch.pos.z); w.Write(ch.opened); }
            }));
        }
        void OnChests(ulong sender, System.IO.BinaryReader r)
        {
            if (!NetClient || !InRunState || root == null) return;
            int n = r.ReadByte();
            // The client replaces all of its chests, building a fresh root under root.
            ClearChests();
            chestRoot = new GameObject("SurvivorsBaus").transform;
            chestRoot.SetParent(root, false);
            for (int i = 0; i < n; i++)
            {
                int id = r.ReadInt32();
                Vector3 pos = new Vector3(r.ReadSingle(), 0f, r.ReadSingle());
                bool opened = r.ReadBoolean();
                // Positions with NaN are skipped only after all their fields are read, so the
                // stream stays aligned.
                if (float.IsNaN(pos.x) || float.IsNaN(pos.z)) continue;
                var ch = BuildChest(pos);
                ch.id = id;
                // A chest that arrives already open gets an openT 5 s in the past, so its opening
                // counts as long finished.
                if (opened) { ch.opened = true; ch.openT = Time.unscaledTime - 5f; } // silencioso: chega aberto
                run.chests.Add(ch);
            }
        }
        void NetAskChest(SurvivorsChest ch, int cost)
        {
            // The host opens chests directly under its own id. Clients are throttled to one
            // request per UltPerHit seconds.
            if (NetHost) { HostOpenChest(ch, myNetId, cost); return; }
            if (Time.unscaledTime - chestReqT < UltPerHit) return;
            chestReqT = Time.unscaledTime;
            int id = ch.id;
            NetToHost(MChestReq, RoomService.Build(w => w.Write(id)));
            // The local text stays until the host answers with MChestOpen or MChestNo.
            Fx.Text("Abrindo...", ch.pos + Vector3.up * 2.4f, ChestGold, 0.8f, UltPerHit);
        }
        void OnChestReq(ulong sender, System.IO.BinaryReader r)
        {
            if (!NetHost || !inRun || !mates.TryGetValue(sender, out var sm) || !sm.joined || !sm.alive) return;
            int id = r.ReadInt32();
            // Each request spends one of the sender's reqTokens; with fewer than one, the request
            // is dropped without a reply.
            if (sm.reqTokens < 1f) return;
            sm.reqTokens -= 1f;
            var ch = run.chests.Find(c => c.id == id);
            string deny = null;
            // The cost is read at check time, and HostOpenChest checks the crystals again.
            int cost = run.NextChestCost;
            if (ch == null || ch.opened) deny = "Esse baú já foi aberto.";
            else if (Combat.Flat(ch.pos - sm.pos).magnitude > 2.6f + 3.2f) deny = "Chegue mais perto do baú.";
            else if (run.crystals < cost) deny = "Cristais insuficientes";
            if (deny != null)
            {
                string why = deny;
                NetSend(MChestNo, sender, RoomService.Build(w => w.Write(why)));
                return;
            }
            HostOpenChest(ch, sender, cost);
        }
        void HostOpenChest(SurvivorsChest ch, ulong opener, int cost)
        {
            if (ch == null || ch.opened || run.crystals < cost) return;
            // Crystals are shared. Every peer sets run.crystals to this pool rather than
            // subtracting; for example, 120 crystals and a cost of 50 sends 70.
            int pool = run.crystals - cost;
            int id = ch.id;
            int count = run.chestsOpened + 1;
            NetSendAll(MChestOpen, RoomService.Build(w => { w.Write(id); w.Write(opener); w.Write((short)count); w.Write(pool); }));
            NetChestOpened(ch, opener, count, pool);
            // Only the host rolls the 40% gear drop beside the chest.
            if (rng.NextDouble() < 0.4) DropGear(ch.pos + Vector3.right * 1.6f, 1);
        }
        void OnChestOpen(ulong sender, System.IO.BinaryReader r)
        {
            if (!NetClient || !InRunState) return;
            int id = r.ReadInt32();
            ulong opener = r.ReadUInt64();
            int count = r.ReadInt16();
            int pool = r.ReadInt32();
            // An unknown id leaves ch null, yet crystals, the count and the reward still apply.
            var ch = run.chests.Find(c => c.id == id);
            NetChestOpened(ch, opener, count, pool);
        }
        void NetChestOpened(SurvivorsChest ch, ulong opener, int count, int pool)
        {
            run.crystals = Mathf.Max(0, pool);
            run.chestsOpened = count;
            if (ch != null && !ch.opened)
            {
                ch.opened = true;
                ch.openT = Time.unscaledTime;
                Fx.Burst(ch.pos + Vector3.up * 1.1f, ChestGold, 16, 6f, 0.14f, 0.8f, 4f);
                Sfx.Play(Snd.Creak, 0.35f, 1.1f);
                // The opener's name is empty for oneself (so no caption), the host name when the
                // opener id is 0 on a client, and otherwise the mate's name.
                string who = opener == myNetId ? "" : (opener == 0 && NetClient) ? hostName : (mates.TryGetValue(opener, out var sm) ? sm.name : "");
                if (who != "") Fx.Text($"{who} abriu um baú para todos!", ch.pos + Vector3.up * 2.6f, ChestGold, 0.9f, 1.8f);
            }
            // Every player gets a reward for each chest opened, but only the opener's reveal is
            // given the chest. Players not alive in Play have the reward queued for
            // TryPendingChestReward.
            if (player != null && player.IsAlive && st == St.Play) StartChestReveal(opener == myNetId ? ch : null);
            else pendingChestRewards++;
        }
        void OnChestNo(ulong sender, System.IO.BinaryReader r)
        {
            if (!NetClient) return;
            string why = r.ReadString();
            Fx.Text(string.IsNullOrEmpty(why) ? "Não deu para abrir" : why, NoticePos(), new Color(1f, 0.5f, 0.45f), 0.9f, 1.2f);
            Sfx.Play(Snd.Click, 0.5f, 0.6f);
        }

        // --- Chefe: o cliente pede, o host chama ---
        void NetAskBoss()
        {
            // Boss requests are limited to one per second.
            if (Time.unscaledTime - altarReqT < 1f) return;
            altarReqT = Time.unscaledTime;
            NetToHost(MAltar, RoomService.Build(w => w.Write((byte)1)));
        }
        void OnAltar(ulong sender, System.IO.BinaryReader r)
        {
            // The host calls the boss only once per stage, and only for a joined, alive mate
            // within 6 units of the altar.
            if (!NetHost || !inRun || bossCalled || !mates.TryGetValue(sender, out var sm) || !sm.joined || !sm.alive) return;
            if (Combat.Flat(altarPos - sm.pos).magnitude > 6f) return;
            CallBoss();
        }

        void OnLocalDownOnline()
        {
            // Falling during a chest or level-up screen restores normal time.
            if (st == St.Chest || st == St.LevelUp) Time.timeScale = 1f;
            if (st == St.Chest) pendingChestRewards++; // o baú que o time abrir enquanto caiu é oferecido ao levantar
            chestPick = false;
            openingChest = null;
            magnetAll = false;
            st = St.Ghost;
            spectate = null;
            NextSpectate();
            Fx.Banner("VOCÊ CAIU", "Você volta no começo do próximo nível  •  Espaço troca a câmera", new Color(1f, 0.4f, 0.4f), 4f);
            // The host's own fall may end the run, so it checks for a wipe at once.
            if (NetHost) HostCheckWipe();
        }
        void NextSpectate()
        {
            var alive = new List<Fighter>();
            foreach (var m in mates.Values) if (m.f != null && m.f.IsAlive && m.alive) alive.Add(m.f);
            if (alive.Count == 0) { spectate = null; return; }
            // IndexOf returns -1 when the current target is gone, so the cycle restarts at 0. With
            // 3 alive and the target at index 2, it wraps to 0.
            int i = spectate != null ? alive.IndexOf(spectate) : -1;
            spectate = alive[(i + 1) % alive.Count];
        }
        void UpdateGhost()
        {
            if (spectate == null || !spectate.IsAlive) NextSpectate();
            if (!paused) { if (InputUtil.KeyDown(AVKey.Space) || InputUtil.MouseDown(0)) NextSpectate(); }
        }
        /// <summary>
        /// While a ghost, the camera follows the spectated mate; otherwise it follows the local
        /// player. CamPos returns zero when there is no target.
        /// </summary>
        Transform CamFocus => st == St.Ghost && spectate != null ? spectate.transform : (player != null ? player.transform : null);
        Vector3 CamPos() { var f = CamFocus; return f != null ? f.position : Vector3.zero; }
        string SpectateName()
        {
            if (spectate == null) return "";
            // A mate's lobby name is preferred over the fighter's displayName.
            foreach (var m in mates.Values) if (m.f == spectate) return m.name;
            return spectate.displayName;
        }
        void UpdateOnlineKeys()
        {
            if (st != St.Online) return;
            // While the password prompt is open it takes Enter and Escape, and no other key is
            // handled.
            if (passAsk != null)
            {
                if (InputUtil.KeyDown(AVKey.Enter)) { JoinAsked(); return; }
                if (InputUtil.KeyDown(AVKey.Escape)) { passAsk = null; return; }
                return;
            }
            // Escape leaves the online screen only while no network operation is busy.
            if (InputUtil.KeyDown(AVKey.Escape) && !netBusy) { st = St.Select; netStatus = ""; }
        }
        void OpenOnline()
        {
            if (unlocked == null) LoadProgress();
            st = St.Online;
            passAsk = null;
            netStatus = "";
            if (string.IsNullOrEmpty(roomNameField)) roomNameField = "Sala de " + BravanixMode.LoadName();
            // Setting roomsT far in the past marks the room list as stale.
            roomsT = -999f;
        }
        void JoinAsked()
        {
            // passAsk is cleared before the join, so the prompt closes whatever the outcome.
            var r = passAsk;
            passAsk = null;
            if (r != null) NetJoin(r.id, "", passField, r.Field(0));
        }
        async void NetRefreshRooms()
        {
            // roomsBusy stops overlapping queries. The finally block always clears it and stamps
            // roomsT, even after a failure.
            if (roomsBusy) return;
            roomsBusy = true;
            roomsErr = "";
            try
            {
                var list = await RoomService.Query(RoomTag, 2); // salas de outro jogo são filtradas pela tag
                rooms.Clear();
                rooms.AddRange(list);
            }
            catch (Exception e)
            {
                Debug.LogWarning("[Survivors] lista de salas: " + e.Message);
                roomsErr = "Não foi possível carregar as salas.";
            }
            finally { roomsBusy = false; roomsT = Time.unscaledTime; }
        }
        /// <summary>
        /// A status counts as an error by its prefix, so any new error message must start with one
        /// of these prefixes.
        /// </summary>
        bool StatusIsError => netStatus.StartsWith("Não") || netStatus.StartsWith("Saia") || netStatus.StartsWith("A sala") || netStatus.StartsWith("O host") || netStatus.StartsWith("Senha") || netStatus.StartsWith("Versão") || netStatus.StartsWith("A partida") || netStatus.StartsWith("Digite");
    }
}
