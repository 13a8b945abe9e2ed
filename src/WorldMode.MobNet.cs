/*
 * Keeps monsters in step between online players. Each client periodically claims the spawn spots
 * around it, broadcasts the state of the mobs it owns, and mirrors other owners' mobs as puppet
 * fighters. Hits on a puppet are relayed to its owner, and an owned mob's attacks are relayed to
 * the victim. When an owned mob dies, its owner tells every player who hit it so they can collect
 * the kill. The claim, owner-side and puppet tables are keyed by mob id and shared across these
 * methods. The file also holds the input-lock properties and the Awake, OnDestroy and Enter entry
 * points.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>
        /// A mobId of 0 marks a mob that is not networked, so there is nothing to forget. Only
        /// owner-side tables are touched, and puppets stay as they are.
        /// </summary>
        private void ForgetOwnedMob(Fighter m)
        {
            if (m == null || m.mobId == 0) return;
            ownedMobs.Remove(m.mobId);
            spotOfMob.Remove(m.mobId);
            mobContrib.Remove(m.mobId);
        }
        /// <summary>
        /// A puppet can be the current boss, so the boss reference is cleared together with its
        /// object. Otherwise the boss reference would point at a destroyed fighter.
        /// </summary>
        private void ClearMobPuppets()
        {
            foreach (var kv in mobPuppets)
            {
                Fighter f = kv.Value.f;
                if (f != null) { fighters.Remove(f); if (f == boss) boss = null; Destroy(f.gameObject); }
            }
            mobPuppets.Clear();
        }
        /// <summary>
        /// Empties the tables without destroying anything. Puppet objects stay in the scene and in
        /// fighters unless ClearMobPuppets ran first.
        /// </summary>
        private void ClearMobsNet()
        {
            ownedMobs.Clear(); spotOfMob.Clear(); mobContrib.Clear(); mobPuppets.Clear();
        }

        private void UpdateMobsNet()
        {
            WorldNet n = WorldNet.I;
            if (!WorldNet.Online || gen == null || player == null) return;
            float dt = Time.unscaledDeltaTime;
            Vector3 pp = player.transform.position;
            // Claims are recomputed and sent every 0.5 s of unscaled time.
            claimTimer -= dt;
            if (claimTimer <= 0f)
            {
                claimTimer = 0.5f;
                claimList.Clear();
                // In the sky, or on a closed dungeon visit, nothing is added, and the cleared list
                // is still sent, so the claim sent is empty.
                if (!inSky)
                {
                    bool dungVisit = inDungeon && !inOpen;
                    float cut = dungVisit ? 0f : EgAnimR;
                    if (!dungVisit)
                    {
                        // SpotsNear only supplies candidates. Each one is checked again by flat
                        // distance against cut, and at most 300 spots are claimed.
                        gen.SpotsNear(pp, cut, claimNear);
                        foreach (int si in claimNear)
                        {
                            if (claimList.Count >= 300) break;
                            if (Combat.Flat(gen.spawns[si].pos - pp).magnitude >= cut) continue;
                            claimList.Add(si);
                        }
                        if (gen.colossi.Count > 0)
                        {
                            // The last colossi.Count entries of spawns are treated as colossus
                            // spots, with the start clamped at 0. With 500 spawns and 3 colossi,
                            // indices 497 to 499 are checked.
                            int first = Mathf.Max(0, gen.spawns.Count - gen.colossi.Count);
                            for (int si = first; si < gen.spawns.Count; si++)
                            {
                                SpawnSpot s = gen.spawns[si];
                                float d = Combat.Flat(s.pos - pp).magnitude;
                                // A colossus spot up to 3600 units away is claimed if it lies
                                // within 310 units, if the player is inside its region, or if it
                                // still has living mobs. Spots already claimed are skipped.
                                if (claimList.Contains(si) || d > 3600f) continue;
                                if (d < 310f || InColossusRegion(s, pp) || s.alive.Count > 0) claimList.Add(si);
                            }
                        }
                    }
                }
                n.SendClaims(gen.realm, claimList);
            }
            mobSendTimer -= dt;
            // Owned mob state goes out ten times per second.
            if (mobSendTimer <= 0f) { mobSendTimer = 0.1f; SendOwnedMobs(); }
            // Stale keys are collected first and removed afterwards, because removing from the
            // dictionary while enumerating it would throw.
            List<uint> stale = null;
            foreach (KeyValuePair<uint, MobPuppet> e in mobPuppets)
            {
                MobPuppet m = e.Value;
                // A puppet is dropped if its fighter is gone, if no update has arrived for 2.5 s
                // of scaled Time.time, or whenever the local player is in the sky.
                if (m.f == null || Time.time - m.seen > 2.5f || inSky)
                { (stale ?? (stale = new List<uint>())).Add(e.Key); continue; }
            }
            if (stale != null) foreach (uint k in stale)
            {
                Fighter f = mobPuppets[k].f;
                if (f != null) { fighters.Remove(f); if (f == boss) boss = null; Destroy(f.gameObject); }
                mobPuppets.Remove(k);
            }
        }
        /// <summary>
        /// Outside a closed dungeon, and for dead mobs, a mob is always relevant, so a death is
        /// always sent. Inside a closed dungeon, a mob is relevant only within 130 units (compared
        /// squared) of a position in relevantNear, which SendOwnedMobs fills just before it calls
        /// this.
        /// </summary>
        private bool MobRelevant(Fighter f)
        {
            if (!inDungeon || inOpen || !f.IsAlive) return true;
            Vector3 mp = f.transform.position;
            foreach (Vector3 pp in relevantNear)
                if ((pp - mp).sqrMagnitude < 130f * 130f) return true;
            return false;
        }
        private void SendOwnedMobs()
        {
            if (ownedMobs.Count == 0) return;
            List<uint> gone = null;
            using (MemoryStream ms = new MemoryStream())
            using (BinaryWriter w = new BinaryWriter(ms))
            {
                // Kind 2 is the owned-mob state packet that OnMobBroadcast parses.
                w.Write((byte)2);
                // relevantNear is rebuilt on every send. It holds the local player and the remote
                // players, and only in a dungeon.
                relevantNear.Clear();
                if (inDungeon)
                {
                    if (player != null) relevantNear.Add(player.transform.position);
                    foreach (Fighter f in fighters)
                        if (f != null && f.remotePlayer) relevantNear.Add(f.transform.position);
                }
                // The record count comes before the records, so a first pass counts them. The
                // counting pass and the writing pass must apply the same null and relevance
                // filters, or receivers would misread the stream.
                int n = 0;
                foreach (KeyValuePair<uint, Fighter> e in ownedMobs)
                    if (e.Value != null && MobRelevant(e.Value)) n++;
                w.Write(n);
                foreach (KeyValuePair<uint, Fighter> e in ownedMobs)
                {
                    Fighter f = e.Value;
                    if (f == null) { (gone ?? (gone = new List<uint>())).Add(e.Key); continue; }
                    if (!MobRelevant(f)) continue;
                    int spot = -1; spotOfMob.TryGetValue(e.Key, out spot);
                    Vector3 p = f.transform.position;
                    // Each record holds the id, spot, def id as a short (0 when there is no def),
                    // level clamped to a byte, position, yaw, velocity, a flag byte, three Euler
                    // triples and the HP fraction. This order must match the reads in
                    // OnMobBroadcast.
                    w.Write(e.Key); w.Write(spot);
                    w.Write((short)(f.monsterDef != null ? f.monsterDef.id : 0));
                    w.Write((byte)Mathf.Clamp(f.level, 0, 255));
                    w.Write(p.x); w.Write(p.y); w.Write(p.z);
                    // Yaw is taken from facing. A near-zero facing falls back to forward, which
                    // gives a yaw of 0.
                    w.Write(Quaternion.LookRotation(f.facing.sqrMagnitude > 0.001f ? f.facing : Vector3.forward).eulerAngles.y);
                    Vector3 vel = (f.cc != null && f.cc.enabled) ? f.cc.velocity : Vector3.zero;
                    w.Write(vel.x); w.Write(vel.y); w.Write(vel.z);
                    // Flag bits are 1 alive, 2 grounded, 4 pose active and 8 stunned.
                    byte fl = 0;
                    if (f.IsAlive)      fl |= 1;
                    if (f.Grounded)     fl |= 2;
                    if (f.hasPose)      fl |= 4;
                    if (f.stunTimer > 0f) fl |= 8;
                    w.Write(fl);
                    var mm = f.model;
                    Vector3 rA = mm != null && mm.armR  != null ? mm.armR.localEulerAngles  : Vector3.zero;
                    Vector3 lA = mm != null && mm.armL  != null ? mm.armL.localEulerAngles  : Vector3.zero;
                    Vector3 tA = mm != null && mm.torso != null ? mm.torso.localEulerAngles : Vector3.zero;
                    w.Write(rA.x); w.Write(rA.y); w.Write(rA.z);
                    w.Write(lA.x); w.Write(lA.y); w.Write(lA.z);
                    w.Write(tA.x); w.Write(tA.y); w.Write(tA.z);
                    w.Write(f.HpFrac);
                    // A dead mob is sent once with the alive bit clear and then leaves ownership.
                    // mobContrib keeps its entry so the kill can still be credited.
                    if (!f.IsAlive) (gone ?? (gone = new List<uint>())).Add(e.Key);
                }
                w.Flush();
                WorldNet.I.SendBroadcast(ms.ToArray());
            }
            // Removal waits until enumeration is over.
            if (gone != null) foreach (uint k in gone) { ownedMobs.Remove(k); spotOfMob.Remove(k); }
        }

        /// <summary>
        /// Only mobs this client owns share telegraphs, so each telegraph goes out once. Kind 34
        /// sends only dir.x and dir.z, and receivers rebuild dir with y set to 0.
        /// </summary>
        private void ShareTelegraph(Telegraph.Shape shape, Vector3 p, Vector3 dir,
                                    float a, float b, float dur, Color c, Fighter src)
        {
            if (!WorldNet.Online || WorldNet.I == null || src == null || src.mobId == 0 ||
                !ownedMobs.ContainsKey(src.mobId)) return;
            using (MemoryStream ms = new MemoryStream())
            using (BinaryWriter w = new BinaryWriter(ms))
            {
                w.Write((byte)34);
                w.Write((byte)shape);
                w.Write(p.x); w.Write(p.y); w.Write(p.z);
                w.Write(dir.x); w.Write(dir.z);
                w.Write(a); w.Write(b); w.Write(dur);
                w.Write(c.r); w.Write(c.g); w.Write(c.b); w.Write(c.a);
                w.Flush();
                WorldNet.I.SendBroadcast(ms.ToArray());
            }
        }
        /// <summary>
        /// Kind 35 carries the mob id, the warning duration and the strong flag, and only the owner
        /// of the mob sends it.
        /// </summary>
        public void ShareMobWarn(Fighter mob, float seconds, bool strong)
        {
            if (!WorldNet.Online || WorldNet.I == null || mob == null || mob.mobId == 0 ||
                !ownedMobs.ContainsKey(mob.mobId)) return;
            using (MemoryStream ms = new MemoryStream())
            using (BinaryWriter w = new BinaryWriter(ms))
            {
                w.Write((byte)35);
                w.Write(mob.mobId);
                w.Write(seconds);
                w.Write(strong);
                w.Flush();
                WorldNet.I.SendBroadcast(ms.ToArray());
            }
        }
        private void OnTelegraphBroadcast(uint from, byte kind, BinaryReader r)
        {
            // Echoes of this client's own broadcasts are ignored.
            if (WorldNet.I == null || from == WorldNet.I.MyId || player == null) return;
            if (kind == 35)
            {
                uint mid = r.ReadUInt32();  float sec = r.ReadSingle();  bool strong = r.ReadBoolean();
                if (mobPuppets.TryGetValue(mid, out MobPuppet mp) && mp.f != null && mp.f.IsAlive)
                {
                    // The warning is capped at 3 s whatever was sent, and strong picks the deeper
                    // red.
                    mp.f.warnTimer = Mathf.Min(sec, 3f);
                    mp.f.warnColor = strong ? new Color(1f, 0.08f, 0.25f) : new Color(1f, 0.3f, 0.15f);
                }
                return;
            }
            // Every kind other than 35 is parsed with the kind 34 telegraph layout.
            var shape = (Telegraph.Shape)r.ReadByte();
            Vector3 p = new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
            Vector3 dir = new Vector3(r.ReadSingle(), 0f, r.ReadSingle());
            float a = r.ReadSingle(), b = r.ReadSingle(), dur = r.ReadSingle();
            Color c = new Color(r.ReadSingle(), r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
            // Telegraphs more than 90 units from the local player are ignored. Incoming sizes are
            // capped: a at CorruptDonutOuter, b at 360 and duration at 4 s.
            if ((p - player.transform.position).sqrMagnitude > 90f * 90f) return;
            Telegraph.Spawn(shape, p, dir, Mathf.Min(a, CorruptDonutOuter), Mathf.Min(b, 360f),
                            Mathf.Min(dur, 4f), c, null, false);
        }

        /// <summary>
        /// Kind 3 shares a spot's respawn delay as seconds remaining, not as an absolute time.
        /// </summary>
        private void ShareSpotTimer(int spot, float seconds)
        {
            if (!WorldNet.Online) return;
            using (MemoryStream ms = new MemoryStream())
            using (BinaryWriter w = new BinaryWriter(ms))
            {
                w.Write((byte)3);
                w.Write(spot);
                w.Write(seconds);
                w.Flush();
                WorldNet.I.SendBroadcast(ms.ToArray());
            }
        }

        private void OnMobBroadcast(uint from, byte kind, BinaryReader r)
        {
            if (gen == null) return;
            if (kind == 3)
            {
                int spot = r.ReadInt32();
                float left = r.ReadSingle();
                if (spot >= 0 && spot < gen.spawns.Count)
                    gen.spawns[spot].respawnAt = Time.time + left;
                return;
            }
            if (kind != 2 || inSky) return;
            // In a closed dungeon that is not survival, only the instance owner's mob state is
            // accepted.
            if (WorldNet.I == null || from == WorldNet.I.MyId) return;  if (inDungeon && !inOpen && !inSurvival && from != InstOwner) return;
            int n = r.ReadInt32();
            for (int i = 0; i < n; i++)
            {
                uint id = r.ReadUInt32();
                int spot = r.ReadInt32();
                int defId = r.ReadInt16();
                int level = r.ReadByte();
                Vector3 p = new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
                float fy = r.ReadSingle();
                Vector3 vel = new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
                byte fl = r.ReadByte();
                Vector3 rA = new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
                Vector3 lA = new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
                Vector3 tA = new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
                float hpFrac = r.ReadSingle();
                // The whole record is read before any skip, so the stream stays aligned for the
                // next record.
                if (ownedMobs.ContainsKey(id)) continue;
                // Position filters: survival uses SvMobInWorld, a dungeon needs to be within 30
                // units of dungeonFloorY, and otherwise y must not be below -100.
                if (inSurvival ? !SvMobInWorld(p) : (inDungeon ? Mathf.Abs(p.y - dungeonFloorY) > 30f : p.y < -100f)) continue;
                bool alive = (fl & 1) != 0;
                MobPuppet mp;
                bool have = mobPuppets.TryGetValue(id, out mp);
                // A new puppet is created only for a living mob within 140 flat units of the
                // player and no higher than 130.
                if (!have)
                {
                    if (!alive) continue;
                    if (player != null && Combat.Flat(p - player.transform.position).magnitude > 140f) continue;
                    if (p.y > 130f) continue;
                    Fighter f = SpawnMobPuppet(id, from, defId, level, p);
                    mp = new MobPuppet { f = f, owner = from };
                    mobPuppets[id] = mp;
                }
                // Refreshing seen keeps UpdateMobsNet from culling this puppet.
                mp.seen = Time.time;
                Fighter m = mp.f;
                if (m == null || !m.IsAlive) continue;
                // Death effects and the raid and dungeon completion checks run here, while the
                // puppet is still alive locally. After ApplyNet marks it dead, later packets stop
                // at the IsAlive check, so these run once. The puppet is removed 1.6 s later.
                if (!alive)
                {
                    MonsterDef dsm = m.monsterDef;
                    if (dsm != null && inRaid && IsRaidFinalBoss(dsm.id)) RaidComplete();
                    if (dsm != null && inDungeon && !inRaid && dsm.dungeonBoss) DungeonComplete();
                    Fx.Shatter(m.model, Vector3.up * 4f);
                    Sfx.Play(Snd.Shatter, 0.6f, 1.1f, 0.06f);
                    if (inCorruption) CorruptOnPuppetDied(m);
                }
                // Velocity is split into a horizontal part and a vertical part. HP is rebuilt from
                // the fraction and the local maxHp, so 0.25 of 800 gives 200.
                m.ApplyNet(p, fy, new Vector3(vel.x, 0f, vel.z), vel.y, (fl & 2) != 0, (fl & 8) != 0, (fl & 4) != 0,
                           rA, lA, tA, hpFrac * m.maxHp, 0f, 0f, 0f, 0f, alive);
                if (!alive) StartCoroutine(RemoveLater(m, 1.6f));
            }
        }
        private Fighter SpawnMobPuppet(uint id, uint owner, int defId, int level, Vector3 pos)
        {
            MonsterDef def = MonsterDefs.Get(defId);
            // The puppet hangs under root and is marked remote with its owner's id, so SendMobHit
            // knows where to relay hits. A dungeon boss also becomes boss and gets the "Guardião "
            // name prefix.
            GameObject go = new GameObject(def.name + " (online)");
            go.transform.SetParent(root, true);
            go.transform.position = pos;
            Fighter m = go.AddComponent<Fighter>();
            m.InitMonster(def, Mathf.Max(1, level));
            m.SetupPuppet();
            m.remoteMob = true;
            m.mobId = id;
            m.mobOwner = owner;
            fighters.Add(m);
            if (def.boss) boss = m;
            if (def.dungeonBoss) { boss = m; m.isBoss = true; m.displayName = "Guardião " + def.name; }            CorruptDecoratePuppet(m);
            if (def.colossus >= 0) DecoratePrimordial(m, false);
            return m;
        }
        private void OnMobRelay(uint from, byte kind, BinaryReader r)
        {
            switch (kind)
            {
                // Kind 30 is a hit on a mob this client owns. The sender is recorded as a
                // contributor for kill credit, and damage is clamped to between 0 and 5000.
                case 30:
                {
                    uint id = r.ReadUInt32();
                    float dmg = r.ReadSingle();
                    Vector3 kb = new Vector3(r.ReadSingle(), 0f, r.ReadSingle());
                    float launch = r.ReadSingle();
                    float stun = r.ReadSingle();
                    bool heavy = r.ReadBoolean(), ult = r.ReadBoolean();
                    Color fx = new Color(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
                    // Hits on mobs that are not owned, or already dead, are dropped before the
                    // sender is recorded.
                    if (!ownedMobs.TryGetValue(id, out Fighter pup) || pup == null || !pup.IsAlive) return;
                    if (!mobContrib.TryGetValue(id, out HashSet<uint> who)) mobContrib[id] = who = new HashSet<uint>();
                    who.Add(from);  pup.TakeHit(new HitInfo { attacker = RemoteFighter(from), damage = Mathf.Clamp(dmg, 0f, 5000f),
                        knockback = kb, launch = launch, stun = stun, heavy = heavy, ultimate = ult, fxColor = fx });  break; }
                // Kind 31 is an owned mob's attack on this player.
                case 31:
                {
                    uint id = r.ReadUInt32();  float dmg = r.ReadSingle();
                    Vector3 kb = new Vector3(r.ReadSingle(), 0f, r.ReadSingle());
                    float launch = r.ReadSingle(), stun = r.ReadSingle();
                    bool heavy = r.ReadBoolean(), ult = r.ReadBoolean();
                    Color fx = new Color(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
                    float fear = 0f, curse = 0f;
                    // Fear and curse are read only when 8 bytes remain and are otherwise 0. Damage
                    // is clamped to 0–2000, stun to at most 2.2, fear to 0–4 and curse to 0–12.
                    // The attacker is null when no matching puppet exists.
                    if (r.BaseStream.Length - r.BaseStream.Position >= 8)
                    { fear = r.ReadSingle(); curse = r.ReadSingle(); }
                    if (player == null || !player.IsAlive || dead) return;
                    mobPuppets.TryGetValue(id, out MobPuppet mp);
                    Fighter attacker = mp != null ? mp.f : null;  player.TakeHit(new HitInfo { attacker = attacker, damage = Mathf.Clamp(dmg, 0f, 2000f),
                        knockback = kb, launch = launch, stun = Mathf.Min(stun, 2.2f), heavy = heavy, ultimate = ult, fxColor = fx,
                        fear = Mathf.Clamp(fear, 0f, 4f), curse = Mathf.Clamp(curse, 0f, 12f) });  break; }
                // Kind 32 is kill credit from the mob's owner. Raid and dungeon completion run
                // even if this player is dead, but the reward needs a living player within EgAnimR
                // of the kill.
                case 32:
                {
                    int defId = r.ReadInt16();
                    int level = r.ReadByte();
                    bool wasBoss = r.ReadBoolean();
                    Vector3 p = new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
                    if (inRaid && wasBoss && IsRaidFinalBoss(defId)) RaidComplete();
                    if (inDungeon && !inRaid && MonsterDefs.Get(defId).dungeonBoss) DungeonComplete();
                    if (player == null || !player.IsAlive) return;
                    if (Combat.Flat(p - player.transform.position).magnitude > EgAnimR) return;  RewardKill(MonsterDefs.Get(defId), Mathf.Max(1, level), wasBoss, p); break; }
            }
        }

        public void SendMobHit(Fighter mobPuppet, float dmg, HitInfo h)
        {
            // When BravanixMode is active, it handles the hit instead. Otherwise the hit goes to
            // the puppet's owner as kind 30, with damage passed separately from h. The field order
            // must match case 30.
            if (BravanixMode.Active) { BravanixMode.I.NetMobHit(mobPuppet, dmg, h); return; }            if (!WorldNet.Online || mobPuppet == null) return;
            uint id = mobPuppet.mobId;
            WorldNet.I.SendRelay(mobPuppet.mobOwner, Pack(30, w =>
            {
                w.Write(id); w.Write(dmg);
                w.Write(h.knockback.x); w.Write(h.knockback.z);
                w.Write(h.launch); w.Write(h.stun);
                w.Write(h.heavy); w.Write(h.ultimate);
                w.Write(h.fxColor.r); w.Write(h.fxColor.g); w.Write(h.fxColor.b);
            }));
        }

        public void SendMobAttack(Fighter mob, Fighter victim, HitInfo h)
        {
            // The attack is relayed to the victim's netId as kind 31, and fear and curse go last
            // so they can be optional on read.
            if (BravanixMode.Active) { BravanixMode.I.NetMobAttack(mob, victim, h); return; }            if (!WorldNet.Online || victim == null) return;
            uint id = mob.mobId;
            WorldNet.I.SendRelay(victim.netId, Pack(31, w =>
            {
                w.Write(id); w.Write(h.damage);
                w.Write(h.knockback.x); w.Write(h.knockback.z);
                w.Write(h.launch); w.Write(h.stun);
                w.Write(h.heavy); w.Write(h.ultimate);
                w.Write(h.fxColor.r); w.Write(h.fxColor.g); w.Write(h.fxColor.b);
                w.Write(h.fear); w.Write(h.curse);
            }));
        }

        private void OnSharedMobDied(Fighter victim)
        {
            // Only mobs with recorded contributors are credited, and only the owner records
            // contributors in case 30.
            if (victim == null || victim.mobId == 0 || !WorldNet.Online) return;
            if (!mobContrib.TryGetValue(victim.mobId, out HashSet<uint> who)) return;

            MonsterDef def = victim.monsterDef;
            Vector3 p = victim.transform.position;
            // Values are copied into locals before the per-contributor lambdas capture them.
            int defId = def != null ? def.id : 0;
            int level = victim.level;
            bool isBoss = victim.isBoss;
            foreach (uint id in who)
            {
                // The local player is not sent credit, since it is the owner itself.
                if (id == WorldNet.I.MyId) continue;
                WorldNet.I.SendRelay(id, Pack(32, w =>
                {
                    w.Write((short)defId);
                    w.Write((byte)Mathf.Clamp(level, 0, 255));
                    w.Write(isBoss);
                    w.Write(p.x); w.Write(p.y); w.Write(p.z);
                }));
            }
            // Dropping the entry means a second call for the same mob sends nothing.
            mobContrib.Remove(victim.mobId);
        }

        /// <summary>
        /// True while the singleton exists and a session is running.
        /// </summary>
        public static bool Active => I != null && I.running;

        public static bool UiBusy =>
            Active && (I.BigPanel || I.showTree || I.showMap || I.menuOpen || I.dialog != null);

        /// <summary>
        /// TreeOverride, when set, replaces the current save.
        /// </summary>
        private static WorldSave Save => TreeOverride ?? WorldSave.Current;

        public bool InputLocked => LockedBase || BmOn;

        /// <summary>
        /// Any open panel, placement mode, dialog, cutscene not under player control, death or
        /// typing locks input.
        /// </summary>
        private bool LockedBase =>
            loading || showSkipAsk || (cutOn && !cutDrive) || mining || craftStation >= 0 || karaSlot >= 0 || showKaraRank || emoteWheel || dialog != null
            || inspect != null || showTree || showMap || menuOpen || dead || showControls || chatOpen || BigPanel || Options.Open
            || buildLot != null || TalkTyping || riftState != 0 || padHub || bannerPlacing || bpPlacing;

        /// <summary>
        /// Map, tree, build and placement panels allow walking while input is locked. Blocking
        /// overlays, and keyboard focus held by a GUI control, still stop it.
        /// </summary>
        public bool MoveWhileLocked =>
            (showMap || buildLot != null || BmOn || WalkPanels || showTree || bpPlacing)
            && !BlockPanels && !loading && dialog == null && !menuOpen && !dead && !showControls && !chatOpen && !Options.Open
            && UnityEngine.GUIUtility.keyboardControl == 0;

        private void Awake()
        {
            // The static instance is set here and the Died event is subscribed.
            I = this;
            useGUILayout = false;
            Fighter.Died += OnDied;
        }
        private void OnDestroy()
        {
            Fx.NightDim = 0f;
            Fighter.Died -= OnDied;
            if (I == this) I = null;
        }

        /// <summary>
        /// Calls are ignored while running or loading. A parked session resumes if TryUnpark
        /// succeeds; otherwise it is discarded before a fresh Load coroutine starts.
        /// </summary>
        public void Enter(Camera camera)
        {
            if (running || loading) return;
            if (parked) { if (TryUnpark(camera)) return; DiscardPark(); }
            cam = camera;
            StartCoroutine(Load());
        }
    }
}
