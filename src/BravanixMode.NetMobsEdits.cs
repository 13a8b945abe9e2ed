/*
 * Carries the multiplayer traffic for block edits, monsters and guest saves, and drives the menu
 * keys and delete dialog. The host checks each client block edit and applies or refuses it;
 * refusals go back to the sender with the real block. The host owns every monster and streams
 * nearby ones to each ready mate. Clients mirror them as puppets that expire when updates stop,
 * and send their hits on puppets back to the host. The host sends monster deaths and attacks back
 * out. Guests keep progress in a per-host file, and the room list comes from the multiplayer
 * session service.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Unity.Netcode;
using Unity.Services.Core;
using Unity.Services.Authentication;
using Unity.Services.Multiplayer;
using Unity.Collections;
using Newtonsoft.Json;

namespace SelvaNex
{
public partial class BravanixMode : MonoBehaviour
{
    void OnEdit(ulong sender, BinaryReader r)
    {
        // Count comes first. The host drops a batch of more than 600 before reading any record.
        int n = r.ReadUInt16();
        if (NetHost)
        {
            // Only a known, ready mate may edit; its position and edit tokens are used for the
            // checks below.
            if (!mates.TryGetValue(sender, out NetMate m) || !m.ready || n > 600) return;
            List<NetEdit> warn = null;
            for (int i = 0; i < n; i++)
            {
                // The sender id in each record is ignored on the host; the connection's sender id
                // is used instead.
                r.ReadUInt64();
                // All fields are read before any skip so the reader stays aligned with the next
                // record.
                int x = r.ReadInt32(), yi = r.ReadByte(), z = r.ReadInt32();
                byte v = r.ReadByte();
                if (world == null) continue;
                // The block value must be below 46 and not 16, the height must be 1 to 127, and at
                // least one token must remain.
                bool ok = m.editTokens >= 1f && v < 46
                          && v != 16 && yi >= 1 && yi < 128;
                if (ok)
                {
                    float dx = x + 0.5f - m.pos.x, dz = z + 0.5f - m.pos.z, dy = yi + 0.5f - m.pos.y;
                    // Horizontal reach is a 12-unit radius from the block centre to the mate; for
                    // example dx=8, dz=9 gives 145 > 144 and is refused. Vertically the block must
                    // lie between 14 below and 28 above.
                    ok = dx * dx + dz * dz <= 12f * 12f && dy > -14f && dy < 28f;
                }
                bool gen = world.Generated(x, z);
                byte cur = gen ? world.Get(x, yi, z) : (byte)0;
                // Removing a block (v == 0) whose hardness is 100 or more is refused.
                if (ok && gen && v == 0 && VoxelBlocks.Hardness[cur] >= 100f) ok = false;
                // A refused edit in a generated column is answered with the host's current value,
                // tagged ulong.MaxValue, so the client puts its block back; columns not yet
                // generated get no answer.
                if (!ok) { if (gen) (warn ??= new List<NetEdit>()).Add(new NetEdit { who = ulong.MaxValue, x = x, y = (byte)yi, z = z, v = cur }); continue; }
                // A token is spent even when the block already has the value and nothing changes.
                m.editTokens--;
                if (gen && cur == v) continue;
                NetApplyEdit(x, yi, z, v, sender);
                // Accepted edits are queued in outEdits with the real sender id; NetClearWorld
                // empties this queue.
                outEdits.Add(new NetEdit { who = sender, x = x, y = (byte)yi, z = z, v = v });
            }
            // All corrections for the batch go back to the sender in one reliable, fragmented,
            // sequenced message.
            if (warn != null) NetSend(MEdit, sender, PackEdits(warn, 0, warn.Count), NetworkDelivery.ReliableFragmentedSequenced); // devolve o real
        }
        else
        {
            for (int i = 0; i < n; i++)
            {
                ulong who = r.ReadUInt64();
                int x = r.ReadInt32(), yi = r.ReadByte(), z = r.ReadInt32();
                byte v = r.ReadByte();
                // Edits tagged with this client's own id are skipped, as are block values of 46 or
                // more.
                if (who == myNetId || v >= 46) continue;
                // Before the world exists, edits are held in pendingEdits instead of applied.
                if (world == null) pendingEdits.Add(new NetEdit { who = who, x = x, y = (byte)yi, z = z, v = v });
                else NetApplyEdit(x, yi, z, v, who);
            }
        }
    }

    void NetApplyEdit(int x, int y, int z, byte v, ulong who)
    {
        // The old value is read before the change so the effect below can tell a break from a
        // placement.
        byte before = world.Generated(x, z) ? world.Get(x, y, z) : (byte)0;
        netApplying = true;
        // netApplying marks the change as coming from the network, and finally clears it even if
        // SetFromNet throws.
        try { world.SetFromNet(x, y, z, v); } finally { netApplying = false; }
        // Host corrections (ulong.MaxValue) and edits with no local player change the block with
        // no effect or sound.
        if (who == ulong.MaxValue || player == null) return;
        Vector3 at = new Vector3(x + .5f, y + .5f, z + .5f);
        // Effects play only within 40 units of the player and only when the value actually
        // changed.
        if ((at - player.transform.position).sqrMagnitude > 40f * 40f || before == v) return;
        using (NetSync.Local())
        {
            if (v == 0 && before != 0)
            {
                // A break bursts 10 particles in the old block's colour with a slightly varied
                // shatter pitch; a placement uses a smaller 4-particle burst in the new colour.
                Fx.Burst(at, VoxelBlocks.ItemColor(before), 10, 4f, 0.1f, 0.5f, 10f);
                Sfx.Play(Snd.Shatter, 0.25f, 1.1f + UnityEngine.Random.value * 0.2f, 0.06f);
            }
            else if (v != 0)
            {
                Fx.Burst(at, VoxelBlocks.ItemColor(v), 4, 2f, 0.08f, 0.3f, 6f);
                Sfx.Play(Snd.Click, 0.3f, 0.85f, 0f);
            }
        }
    }

    // ------------------------------------------------------------------ MONSTROS (autoridade do host)
    void NetHostSendMobs()
    {
        // Each ready mate with state gets its own list of monsters within 110 flat units of that
        // mate.
        foreach (NetMate m in mates.Values)
        {
            if (!m.ready || m.state == null) continue;
            netMobTmp.Clear();
            foreach (Fighter f in mobs)
            {
                if (f == null || f.mobId == 0) continue;
                if ((Combat.Flat(f.transform.position - m.pos)).magnitude < 110f) netMobTmp.Add(f);
            }
            // Monsters go in groups of at most 12 per unreliable message, so 30 nearby monsters
            // make 12, 12 and 6.
            for (int s = 0; s < netMobTmp.Count; s += 12)
            {
                int cnt = Mathf.Min(12, netMobTmp.Count - s);
                // cnt and from are fresh locals each pass, so each lambda keeps its own slice
                // bounds.
                int from = s;
                NetSend(MMobs, m.id, NetBuild(w =>
                {
                    w.Write((byte)cnt);
                    for (int i = from; i < from + cnt; i++) WriteMob(w, netMobTmp[i]);
                }), NetworkDelivery.Unreliable);
            }
        }
    }

    /// <summary>
    /// Writes one monster record, whose field order must match what OnMobs reads: id, type id as
    /// short, level clamped to 0..255, position, yaw, velocity, flags byte, right arm, left arm and
    /// torso euler angles, then health fraction.
    /// </summary>
    static void WriteMob(BinaryWriter w, Fighter f)
    {
        Vector3 p = f.transform.position;
        w.Write(f.mobId);
        w.Write((short)(f.monsterDef != null ? f.monsterDef.id : 0));
        w.Write((byte)Mathf.Clamp(f.level, 0, 255));
        w.Write(p.x); w.Write(p.y); w.Write(p.z);
        // A near-zero facing falls back to forward so LookRotation gets a valid direction; only
        // the yaw is sent.
        w.Write(Quaternion.LookRotation(f.facing.sqrMagnitude > 0.001f ? f.facing : Vector3.forward).eulerAngles.y);
        // Velocity is zero when the monster has no enabled character controller.
        Vector3 vel = (f.cc != null && f.cc.enabled) ? f.cc.velocity : Vector3.zero;
        w.Write(vel.x); w.Write(vel.y); w.Write(vel.z);
        byte fl = 0;
        // Flag bits: 1 alive, 2 grounded, 4 pose present, 8 stunned, 16 warning.
        if (f.IsAlive) fl |= 1;
        if (f.Grounded) fl |= 2;
        if (f.hasPose) fl |= 4;
        if (f.stunTimer > 0f) fl |= 8;
        if (f.warnTimer > 0f) fl |= 16;
        w.Write(fl);
        CharacterModel cm = f.model;
        Vector3 ar = cm != null && cm.armR != null ? cm.armR.localEulerAngles : Vector3.zero;
        Vector3 al = cm != null && cm.armL != null ? cm.armL.localEulerAngles : Vector3.zero;
        Vector3 to = cm != null && cm.torso != null ? cm.torso.localEulerAngles : Vector3.zero;
        w.Write(ar.x); w.Write(ar.y); w.Write(ar.z);
        w.Write(al.x); w.Write(al.y); w.Write(al.z);
        w.Write(to.x); w.Write(to.y); w.Write(to.z);
        w.Write(f.HpFrac);
    }

    void OnMobs(ulong sender, BinaryReader r)
    {
        // Updates are ignored on the host and before the world and root exist.
        if (!NetClient || world == null || root == null) return;
        int n = r.ReadByte();
        float now = Time.unscaledTime;
        for (int i = 0; i < n; i++)
        {
            uint id = r.ReadUInt32();
            int defId = r.ReadInt16();
            int lvl = r.ReadByte();
            Vector3 p = new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
            float face = r.ReadSingle();
            Vector3 vel = new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
            byte fl = r.ReadByte();
            Vector3 ar = new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
            Vector3 al = new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
            Vector3 to = new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
            // Health fraction is clamped to 0..1 and later scaled by the puppet's own max health.
            float hpF = Mathf.Clamp01(r.ReadSingle());
            bool alive = (fl & 1) != 0;
            // A record with a NaN position is skipped, but only after it has been fully read.
            if (float.IsNaN(p.x) || float.IsNaN(p.y) || float.IsNaN(p.z)) continue;
            // An unknown id spawns a puppet only if the monster is alive and, when a player
            // exists, within 140 flat units of it.
            if (!mobPuppets.TryGetValue(id, out Fighter a) || a == null)
            {
                if (!alive) continue;
                if (player != null && (Combat.Flat(p - player.transform.position)).magnitude > 140f) continue;
                a = SpawnMobPuppet(id, defId, lvl, p);
            }
            // The receive time is stored for NetClientMobTimeouts to judge staleness.
            mobSeen[id] = now;
            // A puppet already dead locally takes no more updates, even if the host still reports
            // it alive.
            if (!a.IsAlive) continue;
            if ((fl & 16) != 0) a.warnTimer = Mathf.Max(a.warnTimer, 0.2f);
            // Velocity is split into horizontal and vertical parts; the flags supply grounded,
            // stunned and pose.
            a.ApplyNet(p, face, new Vector3(vel.x, 0f, vel.z), vel.y, (fl & 2) != 0, (fl & 8) != 0, (fl & 4) != 0,
                       ar, al, to, hpF * a.maxHp, 0f, 0f, 0f, 0f, alive);
        }
    }

    /// <summary>
    /// Builds a puppet under root and puts it in fighters, mobs and mobPuppets; RemoveMobPuppet
    /// undoes all three.
    /// </summary>
    Fighter SpawnMobPuppet(uint id, int defId, int level, Vector3 pos)
    {
        MonsterDef def = MonsterDefs.Get(defId);
        var go = new GameObject(def.name + " (online)");
        go.transform.SetParent(root, true);
        go.transform.position = pos;
        Fighter a = go.AddComponent<Fighter>();
        // Level is raised to at least 1.
        a.InitMonster(def, Mathf.Max(1, level), null);
        a.SetupPuppet();
        a.remoteMob = true;
        a.mobId = id;
        a.mobOwner = 0;
        fighters.Add(a);
        mobs.Add(a);
        mobPuppets[id] = a;
        return a;
    }

    void RemoveMobPuppet(uint id, float delay)
    {
        if (!mobPuppets.TryGetValue(id, out Fighter a)) return;
        // Map entries are dropped first so a puppet object that is already destroyed is still
        // cleared from tracking.
        mobPuppets.Remove(id);
        mobSeen.Remove(id);
        if (a == null) return;
        fighters.Remove(a);
        mobs.Remove(a);
        // A delay keeps the object alive for a moment, such as the 1.6 s after a death.
        Destroy(a.gameObject, delay);
    }

    void NetClientMobTimeouts()
    {
        if (mobSeen.Count == 0) return;
        float now = Time.unscaledTime;
        List<uint> gone = null;
        // Ids are collected first because removing from mobSeen during its own enumeration would
        // throw; a puppet last seen at 10.0 s is removed at 13.1 s.
        foreach (var kv in mobSeen) if (now - kv.Value > 3f) (gone ??= new List<uint>()).Add(kv.Key);
        if (gone != null) foreach (var id in gone) RemoveMobPuppet(id, 0f);
    }

    void NetMobGone(Fighter mob, bool died, Fighter killer)
    {
        // Only the host reports, and only for monsters with a nonzero id.
        if (!NetHost || mob == null || mob.mobId == 0) return;
        // Killer id: the local player maps to myNetId, a remote player puppet to its netId,
        // anything else to ulong.MaxValue.
        ulong kid = killer == null ? ulong.MaxValue : killer == player ? myNetId : killer.remotePlayer ? killer.netId : ulong.MaxValue;
        uint id = mob.mobId;
        int defId = mob.monsterDef != null ? mob.monsterDef.id : 0;
        int lvl = mob.level;
        bool boss = mob.monsterDef != null && mob.monsterDef.boss;
        Vector3 p = mob.transform.position;
        // Field order must match OnMobGone; the message goes reliably to all clients.
        NetSendAll(MMobGone, NetBuild(w =>
        {
            w.Write(id);
            w.Write(died);
            w.Write((short)defId);
            w.Write((byte)Mathf.Clamp(lvl, 0, 255));
            w.Write(boss);
            w.Write(p.x); w.Write(p.y); w.Write(p.z);
            w.Write(kid);
        }), NetworkDelivery.ReliableSequenced);
    }

    void OnMobGone(ulong sender, BinaryReader r)
    {
        if (!NetClient) return;
        uint id = r.ReadUInt32();
        bool died = r.ReadBoolean();
        // The type id is read to keep the stream aligned but not used.
        r.ReadInt16();
        int lvl = r.ReadByte();
        bool boss = r.ReadBoolean();
        Vector3 p = new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
        ulong killer = r.ReadUInt64();
        mobPuppets.TryGetValue(id, out Fighter puppet);
        // A monster that left without dying is removed at once with no effect.
        if (!died)
        {
            RemoveMobPuppet(id, 0f);
            return;
        }
        // A death shatters and kills a puppet still alive, then removes it after 1.6 s.
        if (puppet != null && puppet.IsAlive) { Fx.Shatter(puppet.model, Vector3.up * 4f); Sfx.Play(Snd.Poof, 0.5f, 1f, 0.12f); puppet.PuppetKill(); }
        RemoveMobPuppet(id, 1.6f);
        if (player == null || !player.IsAlive || world == null) return;
        float d = (p - player.transform.position).sqrMagnitude;
        // XP goes to any living player within 60 units: level 5 gives 10 + 5*6 = 40, and a level 5
        // boss gives 160.
        if (d < 60f * 60f) GainXp(10 + Mathf.Max(1, lvl) * 6 + (boss ? 120 : 0));
        // Loot drops only for the client the host named as killer.
        if (killer == myNetId) RollMobLoot(p + Vector3.up * 0.6f);
    }

    public void NetMobHit(Fighter mobPuppet, float dmg, HitInfo h)
    {
        // Only clients send hits, and only for puppets with a monster id; knockback goes without
        // its y component.
        if (!NetClient || mobPuppet == null || mobPuppet.mobId == 0) return;
        uint id = mobPuppet.mobId;
        NetToHost(MMobHit, NetBuild(w =>
        {
            w.Write(id);
            w.Write(dmg);
            w.Write(h.knockback.x); w.Write(h.knockback.z);
            w.Write(h.launch);
            w.Write(h.stun);
            w.Write(h.heavy);
            w.Write(h.ultimate);
            w.Write(h.fxColor.r); w.Write(h.fxColor.g); w.Write(h.fxColor.b);
        }), NetworkDelivery.ReliableSequenced);
    }

    void OnMobHit(ulong sender, BinaryReader r)
    {
        if (!NetHost) return;
        // Hits count only from a known, ready mate.
        if (!mates.TryGetValue(sender, out NetMate m) || !m.ready) return;
        uint id = r.ReadUInt32();
        float dmg = r.ReadSingle();
        Vector3 kb = new Vector3(r.ReadSingle(), 0f, r.ReadSingle());
        float launch = r.ReadSingle();
        float stun = r.ReadSingle();
        bool heavy = r.ReadBoolean();
        bool ult = r.ReadBoolean();
        Color fx = new Color(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
        // Every fully read message spends a hit token, and with none left the hit is dropped.
        if (m.hitTokens < 1f) return;
        m.hitTokens--;
        // A NaN damage or knockback is dropped after the token is spent.
        if (float.IsNaN(dmg) || float.IsNaN(kb.x) || float.IsNaN(kb.z)) return;
        Fighter target = null;
        foreach (Fighter f in mobs)
            if (f != null && f.mobId == id) { target = f; break; }
        if (target == null || !target.IsAlive) return;
        // The mate must stand within 40 flat units of the monster.
        if (Combat.Flat(target.transform.position - m.pos).magnitude > 40f) return;
        // Values are clamped before use: damage 0..5000, knockback length 40, launch 0..30, stun
        // 0..3, with the mate's fighter as attacker.
        var info = new HitInfo { attacker = m.f, damage = Mathf.Clamp(dmg, 0f, 5000f),
                                 knockback = Vector3.ClampMagnitude(kb, 40f), launch = Mathf.Clamp(launch, 0f, 30f),
                                 stun = Mathf.Clamp(stun, 0f, 3f), heavy = heavy, ultimate = ult, fxColor = fx };
        target.TakeHit(info);
    }

    public void NetMobAttack(Fighter mob, Fighter victim, HitInfo h)
    {
        if (!NetHost || mob == null || victim == null) return;
        ulong id = victim.netId;
        // The attack is sent only to a victim whose netId belongs to a ready mate, and only to
        // that connection.
        if (!mates.TryGetValue(id, out NetMate m) || !m.ready) return;
        uint mid = mob.mobId;
        NetSend(MMobAtk, id, NetBuild(w =>
        {
            w.Write(mid);
            w.Write(h.damage);
            w.Write(h.knockback.x); w.Write(h.knockback.z);
            w.Write(h.launch);
            w.Write(h.stun);
            w.Write(h.heavy);
            w.Write(h.ultimate);
            w.Write(h.fxColor.r); w.Write(h.fxColor.g); w.Write(h.fxColor.b);
        }), NetworkDelivery.ReliableSequenced);
    }

    void OnMobAtk(ulong sender, BinaryReader r)
    {
        if (!NetClient) return;
        uint mid = r.ReadUInt32();
        float dmg = r.ReadSingle();
        Vector3 kb = new Vector3(r.ReadSingle(), 0f, r.ReadSingle());
        float launch = r.ReadSingle();
        float stun = r.ReadSingle();
        bool heavy = r.ReadBoolean();
        bool ult = r.ReadBoolean();
        Color fx = new Color(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
        // Reading finishes first; the hit then lands only on a living player in the play state.
        if (player == null || !player.IsAlive || st != St.Play) return;
        if (float.IsNaN(dmg)) return;
        mobPuppets.TryGetValue(mid, out Fighter attacker);
        // The attacker may be null when no puppet exists for the id; damage is clamped to 0..2000
        // and stun is capped at WC.
        var h = new HitInfo { attacker = attacker, damage = Mathf.Clamp(dmg, 0f, 2000f),
                              knockback = Vector3.ClampMagnitude(kb, 40f), launch = Mathf.Clamp(launch, 0f, 30f),
                              stun = Mathf.Min(stun, WC), heavy = heavy, ultimate = ult, fxColor = fx };
        player.TakeHit(h);
    }

    // --------------------------------------------------------------------- salvar convidado
    // Cada host tem seu próprio mundo local, com progressão separada. O convidado salva
    // o que dá dentro de Dir/convidado/<host> - <mundo> - <seed>.arivg.
    void NetClearWorld()
    {
        // Mate puppets are dropped and all mob, edit and effect buffers are emptied.
        foreach (NetMate m in mates.Values) DropMatePuppet(m);
        mobPuppets.Clear();
        mobSeen.Clear();
        outEdits.Clear();
        fxOut.SetLength(0);
    }

    string GuestPath()
    {
        // Host name, world name and seed form one name passed through Safe before becoming the
        // file name.
        string d = Safe(hostName + " - " + worldName + " - " + seed);
        return Path.Combine(Path.Combine(Dir, "convidado"), d + ".arivg");
    }

    void SaveGuestProgress()
    {
        if (world == null) return;
        try
        {
            Directory.CreateDirectory(Path.Combine(Dir, "convidado"));
            using (var fs = File.Create(GuestPath()))
            using (var bw = new BinaryWriter(fs))
            {
                // Layout, which LoadGuestProgress reads back in the same order: header string,
                // weapon id, position, inventory count and pairs, hotbar length and bytes,
                // progress JSON, tool-use count and pairs.
                bw.Write("ARIVG1");
                bw.Write(weaponId);
                // Outside play the saved position is pendingStart rather than the player's.
                Vector3 pos = player != null && st == St.Play ? player.transform.position : pendingStart;
                bw.Write(pos.x); bw.Write(pos.y); bw.Write(pos.z);
                bw.Write(inv.Count);
                foreach (var kv in inv) { bw.Write(kv.Key); bw.Write(kv.Value); }
                bw.Write(hotbar.Length);
                foreach (byte b in hotbar) bw.Write(b);
                bw.Write(ProgressJson());
                bw.Write(toolUses.Count);
                foreach (var kv in toolUses) { bw.Write(kv.Key); bw.Write(kv.Value); }
            }
        }
        catch (Exception e) { Debug.LogWarning("[Bravanix] salvar progresso (convidado): " + e.Message); }
    }

    Vector3 LoadGuestProgress(Vector3 fallback)
    {
        try
        {
            string path = GuestPath();
            // A missing file or a wrong header returns the fallback and changes nothing.
            if (!File.Exists(path)) return fallback;
            using (var fs = File.OpenRead(path))
            using (var br = new BinaryReader(fs))
            {
                if (br.ReadString() != "ARIVG1") return fallback;
                weaponId = br.ReadInt32();
                Vector3 pos = new Vector3(br.ReadSingle(), br.ReadSingle(), br.ReadSingle());
                int n = br.ReadInt32();
                for (int i = 0; i < n; i++) { byte id = br.ReadByte(); inv[id] = br.ReadInt32(); }
                int hb = br.ReadInt32();
                // Hotbar bytes beyond the current hotbar length are read and discarded.
                for (int i = 0; i < hb; i++) { byte id = br.ReadByte(); if (i < hotbar.Length) hotbar[i] = id; }
                ProgressFromJson(br.ReadString());
                int tu = br.ReadInt32();
                for (int i = 0; i < tu; i++) { byte k = br.ReadByte(); toolUses[k] = br.ReadInt32(); }
                // A NaN position returns the fallback while the loaded items and progress stay
                // applied.
                return float.IsNaN(pos.x) || float.IsNaN(pos.y) || float.IsNaN(pos.z) ? fallback : pos;
            }
        }
        catch (Exception e) { Debug.LogWarning("[Bravanix] carregar progresso (convidado): " + e.Message); return fallback; }
    }

    async void NetRefreshRooms()
    {
        // roomsBusy blocks overlapping refreshes and is reset in finally.
        if (roomsBusy) return;
        roomsBusy = true;
        roomsErr = "";
        try
        {
            await NetEnsureServices();
            QuerySessionsResults res = await MultiplayerService.Instance.QuerySessionsAsync(new QuerySessionsOptions());
            // The list is cleared only after the query succeeds, so a failed refresh keeps the
            // previous rooms.
            rooms.Clear();
            if (res?.Sessions != null)
            {
                foreach (ISessionInfo s in res.Sessions)
                {
                    RoomInfo info = ParseRoom(s.Name);
                    // Sessions whose names ParseRoom rejects are left out.
                    if (info == null) continue;
                    info.id = s.Id;
                    info.max = s.MaxPlayers;
                    // Player count is max minus free slots, clamped: 8 max with 3 free gives 5.
                    info.players = Mathf.Clamp(s.MaxPlayers - s.AvailableSlots, 0, s.MaxPlayers);
                    rooms.Add(info);
                }
            }
            // The connecting status is cleared only if no other message replaced it.
            if (netStatus == "Conectando aos serviços...") netStatus = "";
        }
        catch (Exception e)
        {
            Debug.LogWarning("[Bravanix] lista de salas: " + e.Message);
            roomsErr = "Não foi possível carregar as salas.";
            if (netStatus == "Conectando aos serviços...") netStatus = "";
        }
        finally { roomsBusy = false; roomsT = Time.unscaledTime; }
    }

    private void UpdateMenuKeys()
    {
        // The delete dialog takes the keys first, then the password prompt on the online screen.
        if (delOpen)
        {
            if (InputUtil.KeyDown(AVKey.Enter)) ConfirmDelete();
            else if (InputUtil.KeyDown(AVKey.Escape)) delOpen = false;
            return;
        }
        if (st != St.Online) return;
        if (passAsk != null)
        {
            if (InputUtil.KeyDown(AVKey.Enter)) JoinAsked();
            else if (InputUtil.KeyDown(AVKey.Escape)) passAsk = null;
            return;
        }
        // Escape leaves the online screen unless a network action is running, and drops worldList
        // so it is listed again.
        if (InputUtil.KeyDown(AVKey.Escape) && !netBusy) { st = St.Menu; worldList = null; }
    }

    private void AskDelete(WorldInfo w)
    {
        delInfo = w;
        delOpen = true;
        Sfx.Play(Snd.Click, 0.5f, 0.9f, 0f);
    }

    private void ConfirmDelete()
    {
        if (!delOpen) return;
        // The dialog closes before deleting, so a second confirm does nothing.
        delOpen = false;
        DeleteWorld(delInfo);
    }

    private void DrawDeleteModal()
    {
        if (!delOpen) return;
        // A dim full-screen overlay sits behind a 600 by 260 panel centred on screen.
        Gui.Rect(new Rect(0, 0, Gui.W, Gui.H), new Color(0f, 0f, 0f, 0.55f));
        Rect c = new Rect(Gui.W / 2f - 300, Gui.H / 2f - 130, 600, 260);
        Gui.GlassPanel(c, 22f);
        Rect px = new Rect(c.x + c.width / 2f - 18, c.y + 22, 36, 36);
        TrashIcon(px, new Color(1f, 0.55f, 0.5f));
        Rect line = new Rect(c.x + 30, c.y + 70, c.width - 60, 34);
        Gui.TextFit(line, $"Apagar o mundo \"{delInfo.name}\"?", TrailerSize, Color.white, TextAnchor.MiddleCenter, 1);
        Gui.Text(new Rect(c.x, c.y + 110, c.width, 26), "Isso não pode ser desfeito.", 17, new Color(1f, 0.7f, 0.65f), TextAnchor.MiddleCenter, 1);

        Rect yes = new Rect(c.x + 40, c.yMax - 86, 240, 56);
        // Returning after confirm skips the rest of the dialog this frame.
        if (Gui.Button(yes, "Apagar", new Color(MapYU, 0.16f, 0.14f, 1f), 20, false)) { ConfirmDelete(); return; }
        Rect no = new Rect(c.xMax - 280, c.yMax - 86, 240, 56);
        if (Gui.Button(no, "Cancelar", Gui.PanelLight, 20, false)) delOpen = false;
        Gui.Text(new Rect(c.x, c.yMax - 26, c.width, 20), "Enter apaga  •  Esc cancela", 12, Gui.GlassHint, TextAnchor.MiddleCenter, 0);
    }

    /// <summary>
    /// Draws a bin from fractions of r: lid handle, lid and body, with three dark slits at 20%, 47%
    /// and 74% of the body width.
    /// </summary>
    static void TrashIcon(Rect r, Color c)
    {
        float wdt = r.width, h = r.height;
        Gui.RoundRect(new Rect(r.x + wdt * 0.36f, r.y + h * 0.02f, wdt * 0.28f, h * 0.1f), c, 2f);
        Gui.RoundRect(new Rect(r.x + wdt * 0.1f, r.y + h * 0.11f, wdt * 0.80f, h * 0.11f), c, 2f);
        Rect body = new Rect(r.x + wdt * 0.18f, r.y + h * 0.27f, wdt * 0.64f, h * 0.70f);
        Gui.RoundRect(body, c, 4f);
        // Slit opacity follows the icon colour's alpha.
        Color details = new Color(0f, 0f, 0f, 0.38f * c.a);
        for (int i = 0; i < 3; i++)
            Gui.Rect(new Rect(body.x + body.width * (0.20f + i * 0.27f), body.y + body.height * 0.16f,
                              Mathf.Max(1.5f, wdt * 0.06f), body.height * 0.68f), details);
    }

    private void OpenOnline()
    {
        st = St.Online;
        passAsk = null;
        // The local world list is read only if it is not already held.
        if (worldList == null) worldList = ListWorlds();
        if (string.IsNullOrEmpty(roomNameField)) roomNameField = "Mundo de " + LoadName();
        // The room-list timestamp is set far in the past.
        roomsT = -999f;
    }

    private void JoinAsked()
    {
        RoomInfo r = passAsk;
        // The prompt clears before joining; the typed password goes with the chosen room's id and
        // name.
        passAsk = null;
        if (r != null) NetJoin(r.id, "", passField, r.name);
    }
}
}
