/*
 * Carries the mode's network traffic and the soldier object lifecycle. Clients send projectile,
 * melee, hit-claim and fall messages. The host checks each one against the sender's own living
 * soldier, then relays it or resolves it. The host broadcasts the results (hits, kills, spawns,
 * pickups, capture state, match info, end), and clients apply them in the matching On* handlers.
 * Host-only senders return when NetHost is false and client handlers return when NetClient is
 * false, so each role runs only its half. SpawnSoldier, RebuildBody, UpdateTpGun and PlaceAt
 * create, dress and position the soldiers that the seats array and the soldiers list index.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Unity.Netcode;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>Modo FRONTE — guerra por equipes em primeira pessoa.</summary>
    public partial class FpsMode : MonoBehaviour, IHallMode
    {
        void OnProj(ulong sender, System.IO.BinaryReader r)
        { int kind = r.ReadByte(), gtype = Mathf.Clamp(r.ReadByte(), 0, 2), seat = r.ReadByte(), id = r.ReadInt32();
            Vector3 p = RPos(r), v = RPos(r);
            Soldier s = BySeat(seat);
            // Messages about the local player's own soldier are dropped, since that soldier is
            // simulated here already.
            if (s == null || s == me) return;
            if (NetHost)
            {
                // The host accepts only a living, non-bot soldier whose owner is the sending
                // connection.
                if (s.bot || s.owner != sender || !s.alive) return;
                // 25 is 5 squared, so the launch point must lie within 5 units of the soldier's
                // host-side position, and speed is capped at 120.
                if ((p - s.pos).sqrMagnitude > 25f || v.magnitude > 120f) return;
                if (kind == 2 && !Has(s, 8)) return;   // só dono da mina planta ela
                // The relay carries the same fields and skips the sender, who already spawned it.
                NetSendAll(MProj, RoomService.Build(w => { w.Write((byte)kind); w.Write((byte)gtype); w.Write((byte)seat); w.Write(id); WPos(w, p); WPos(w, v); }),
                    NetworkDelivery.ReliableFragmentedSequenced, sender);
                // The count drops only while it is above zero, so it never goes negative even if
                // more grenades are claimed than held.
                if (kind == 1 && s.gren[gtype] > 0) s.gren[gtype]--; // servidor autoritativo: conta a granada disparada
            }
            // The final flag is true only on the host and only for kinds other than 0.
            SpawnProj(Mathf.Clamp(kind, 0, 2), gtype, seat, id, p, v, NetHost && kind != 0);
            // Kind 1 gets no flash or shot sound. Kind 0 uses weapon 3's sound and the other kinds
            // use weapon 8's.
            if (kind != 1) { s.fireFlash = 0.08f; s.lastShotT = Time.unscaledTime; ShotSound(s.pos, W(kind == 0 ? 3 : 8)); }
        }

        // ═══ DANO AUTORITATIVO ═══
        // O cliente vê o próprio tiro e, se acertou alguém, declara CLAIM;
        // o servidor valida e aplica o dano.
        void NetSendHitClaim(Soldier s, int weapon, Vector3 origin, Soldier victim, float dmg, bool head, Vector3 point)
        {
            // Only clients claim, and a claim without a victim is never sent.
            if (!NetClient || victim == null) return;
            // The weapon goes out as an sbyte, so negative ids survive the trip; the fields below
            // must be read in this order by OnClaim.
            byte a = (byte)s.seat, v = (byte)victim.seat; sbyte wp = (sbyte)weapon;
            NetToHost(MClaim, RoomService.Build(w => { w.Write(a); w.Write(wp); WPos(w, origin); w.Write(v); w.Write(dmg); w.Write(head); WPos(w, point); }),
                NetworkDelivery.ReliableFragmentedSequenced);
        }

        void OnClaim(ulong sender, System.IO.BinaryReader r)
        { if (!NetHost) return;
            Soldier a = BySeat(r.ReadByte()); int w = r.ReadSByte(); Vector3 origin = RPos(r);
            Soldier v = BySeat(r.ReadByte()); float dmg = r.ReadSingle(); bool head = r.ReadBoolean(); Vector3 pt = RPos(r);
            // The attacker must be a living human soldier owned by the sender, the victim must be
            // alive, and play must be allowed.
            if (a == null || v == null || a.bot || a.owner != sender || !a.alive || !v.alive || !CanPlay) return;
            // a arma declarada precisa existir e estar com o atirador (Has)
            if (w < 0 || w >= WeaponCount || !Has(a, w)) return;
            WDef d = W(w);
            // The origin must lie within 5 units (25 squared) of the attacker's eye, except for
            // weapon 3, which has its own rule on the next line.
            if ((origin - a.Eye).sqrMagnitude > 25f && w != 3) return; // spoof de origem/rajada
            // For weapon 3 the origin must instead lie within 12 units (144 squared) of the impact
            // point.
            if (w == 3 && (origin - pt).sqrMagnitude > 144f) return;   // só a da lente afastada
            // 20.25 is 4.5 squared: the impact must lie within 4.5 units of a point 1 unit above
            // the victim's feet.
            if ((v.pos + Vector3.up - pt).sqrMagnitude > 20.25f) return;           // ponto do impacto forjado
            // The claim is rejected only when both the body-center line and the head line are
            // blocked.
            if (!LineClear(origin, v.pos + Vector3.up * 1f) && !LineClear(origin, v.HeadC)) return;
            // Weapons 6 and 7 have fixed caps. For others, e.g. dmg 20, headMul 2, pellets 0 →
            // Max(1,0)=1 → 20×2×1×1.01 = 40.4, the most a claim can carry.
            float max = w == 6 ? 200f : w == 7 ? 96f : d.dmg * d.headMul * Mathf.Max(1, d.pellets) * 1.01f;
            // The clamp also lifts negative claims to 0.
            dmg = Mathf.Clamp(dmg, 0f, max);                                       // só abaixa, nunca infla
            // cadência: descarta o que passa do aceitável antes de mutar qualquer estado
            if (Time.unscaledTime - a.shotWindowT > 1f) { a.shotWindowT = Time.unscaledTime; a.shotWindowN = 0; }
            // The count includes claims later dropped by the melee and chain range checks.
            a.shotWindowN++;
            // Example: interval 0.1 with NetRate below it → 1/0.1×1.6 = 16 → +3 = 19 claims per
            // second. Chain weapons and weapon 7 get ×3 = 57.
            int max1s = (Mathf.CeilToInt(1f / Mathf.Max(NetRate, d.interval) * 1.6f) + 3)
                      * ((d.kind == WKind.Chain || w == 7) ? 3 : 1);
            if (a.shotWindowN > max1s) return;
            // Melee hits need the victim within 5.5 units (30.25 squared) of the attacker.
            if (d.kind == WKind.Melee && (v.pos - a.pos).sqrMagnitude > 30.25f) return;
            // Chain hits must land within 40 units (1600 squared) of the origin.
            if (d.kind == WKind.Chain && (pt - origin).sqrMagnitude > 1600f) return;
            DamageAuth(v, a, dmg, head, w, origin);
        }

        /// <summary>
        /// Both roles send this; since the handler only plays effects and sound and resets a timer,
        /// unreliable delivery is used.
        /// </summary>
        void NetSendMeleeFx(Soldier s, Vector3 at)
        { if (!NetOn) return;
            byte seat = (byte)s.seat;
            NetOut(MMelee, RoomService.Build(w => { w.Write(seat); WPos(w, at); }), NetworkDelivery.UnreliableSequenced); }

        void OnMelee(ulong sender, System.IO.BinaryReader r)
        { byte seat = r.ReadByte(); Vector3 at = RPos(r);
            Soldier s = BySeat(seat);
            if (s == null || s == me) return;
            // The host relays only for human soldiers owned by the sender and skips the sender,
            // then plays the effect itself as well.
            if (NetHost) { if (s.bot || s.owner != sender) return;
                NetSendAll(MMelee, RoomService.Build(w => { w.Write(seat); WPos(w, at); }), NetworkDelivery.UnreliableSequenced, sender); }
            s.meleeT = 0f;
            // Weapon 7 draws a wide arc around the body; every other weapon draws a small arc at
            // the hit point, tinted with weapon 6's glow.
            bool katana = s.weapon == 7;
            Fx.SlashArc((katana ? s.pos + Vector3.up * 0.6f : at) + Vector3.up * 0.4f, Combat.Flat(at - s.pos),
                katana ? 2.9f : 1.1f, katana ? 150f : 120f, W(katana ? 7 : 6).glow, 1f, false, katana ? 0.1f : 0.08f, 20f);
            // The sound plays only when the local soldier is within 20 units.
            if (me != null && Vector3.Distance(me.pos, s.pos) < 20f) Sfx.Play(katana ? Snd.Katana : Snd.Knife, 0.3f, 1.2f);
        }

        // ═══ KILL-CONFIRM: servidor é a única autoridade que tira vida ═══
        void NetSendHit(Soldier v, Soldier a, int weapon, bool head, Vector3 from)
        { if (!NetHost) return;
            // A missing attacker is sent as seat -1. The weapon is clamped to -10..100 so it fits
            // an sbyte. Health and armor are taken at this call, after the host applied the
            // damage.
            byte vs = (byte)v.seat; sbyte asx = (sbyte)(a != null ? a.seat : -1); sbyte wp = (sbyte)Mathf.Clamp(weapon, -10, 100); float hp = v.hp, ar = v.armor;
            NetSendAll(MHit, RoomService.Build(w => { w.Write(vs); w.Write(asx); w.Write(wp); w.Write(head); w.Write(hp); w.Write(ar); WPos(w, from); }), NetworkDelivery.ReliableFragmentedSequenced); }

        void OnHit(ulong sender, System.IO.BinaryReader r)
        { if (!NetClient) return;
            // All fields are read before the null check so the stream is fully consumed.
            Soldier v = BySeat(r.ReadByte()); Soldier a = BySeat(r.ReadSByte()); int wp = r.ReadSByte(); bool head = r.ReadBoolean();
            float hp = r.ReadSingle(), ar = r.ReadSingle(); Vector3 from = RPos(r);
            if (v == null) return;
            // The client overwrites its values with the host's, since the host is the sole source
            // of health.
            v.hp = hp; v.armor = ar; v.lastHurtT = matchT;
            ShowHit(v, a, head, from, wp); }

        /// <summary>
        /// The layout is two team shorts, a count byte, then 12 bytes per soldier. Stats are cut to
        /// short or byte, and the streak is capped at 255 before the cast.
        /// </summary>
        void WriteBoard(BinaryWriter w)
        { w.Write((short)teamScore[0]); w.Write((short)teamScore[1]); w.Write((byte)soldiers.Count);
            foreach (Soldier s in soldiers) { w.Write((byte)s.seat); w.Write((short)s.kills); w.Write((short)s.deaths); w.Write((short)s.score); w.Write((short)s.assists); w.Write((byte)s.level); w.Write((byte)s.levelKills); w.Write((byte)Mathf.Min(255, s.streak)); } }
        /// <summary>
        /// Every entry is read even when its seat is unknown, which keeps the stream aligned for
        /// whatever follows.
        /// </summary>
        void ReadBoard(BinaryReader r)
        { teamScore[0] = r.ReadInt16(); teamScore[1] = r.ReadInt16();
            int n = r.ReadByte();
            for (int i = 0; i < n; i++)
            { Soldier s = BySeat(r.ReadByte()); int k = r.ReadInt16(), d = r.ReadInt16(), sc = r.ReadInt16(); int a = r.ReadInt16(); int lv = r.ReadByte(), lk = r.ReadByte(), st = r.ReadByte();
                if (s != null) { s.kills = k; s.deaths = d; s.score = sc; s.assists = a; s.level = lv; s.levelKills = lk; s.streak = st;
                    // progressão visível: ao subir de arma na Profissão, o soldado pega a nova SOZINHO
                    if (game == 2 && s == me && s.alive) { int L = Ladder[Mathf.Clamp(s.level, 0, Ladder.Length - 1)];
                        // The new weapon is refilled to its full magazine and reserve before
                        // switching. Holding weapon 6 blocks the switch.
                        if (s.weapon != L && s.weapon != 6) { s.mag[L] = W(L).mag; s.reserve[L] = W(L).reserve; SwitchTo(s, L); } }
                } } }

        void NetSendKill(Soldier v, Soldier a, int weapon, bool head)
        { if (!NetHost) return;
            byte vs = (byte)v.seat; sbyte asx = (sbyte)(a != null ? a.seat : -1); sbyte wp = (sbyte)Mathf.Clamp(weapon, -10, 100);
            // The winner seat rides along with the kill so clients learn a match-deciding kill
            // together with the final board.
            int ws = winnerSeat;
            NetSendAll(MKill, RoomService.Build(w => { w.Write(vs); w.Write(asx); w.Write(wp); w.Write(head); w.Write((sbyte)ws); WriteBoard(w); }),
                NetworkDelivery.ReliableFragmentedSequenced); }

        void OnKill(ulong sender, System.IO.BinaryReader r)
        { if (!NetClient) return;
            Soldier v = BySeat(r.ReadByte()); Soldier a = BySeat(r.ReadSByte()); int wp = r.ReadSByte(); bool head = r.ReadBoolean();
            // The winner and the board are applied before the victim check, so scores update even
            // if the victim seat is empty here.
            winnerSeat = r.ReadSByte(); ReadBoard(r);
            if (v == null) return;
            // Health is forced to zero instead of trusting any local value.
            v.hp = 0f; ShowKill(v, a, wp, head); }

        void NetSendSpawn(Soldier s, Vector3 p, float yaw)
        { if (!NetHost) return;
            byte seat = (byte)s.seat;
            NetSendAll(MSpawn, RoomService.Build(w => { w.Write(seat); WPos(w, p); w.Write(yaw); }), NetworkDelivery.ReliableFragmentedSequenced); }

        void OnSpawn(ulong sender, System.IO.BinaryReader r)
        { if (!NetClient) return;
            Soldier s = BySeat(r.ReadByte()); Vector3 p = RPos(r); float yaw = r.ReadSingle();
            if (s == null) return;
            // The respawn uses the host's chosen position and yaw.
            DoRespawn(s, p, yaw); }

        /// <summary>
        /// A client reports only its own soldier falling; the host then kills it with 999 damage,
        /// no attacker and weapon -1.
        /// </summary>
        void NetSendFell()
        { if (!NetClient || me == null) return;
            byte seat = (byte)me.seat;
            NetToHost(MFell, RoomService.Build(w => { w.Write(seat); }), NetworkDelivery.ReliableFragmentedSequenced); }

        void OnFell(ulong sender, System.IO.BinaryReader r)
        { if (!NetHost) return;
            Soldier s = BySeat(r.ReadByte());
            // Same ownership rule as the other client-originated messages.
            if (s == null || s.bot || s.owner != sender || !s.alive) return;
            DamageAuth(s, null, 999f, false, -1, Vector3.zero); }

        void NetSendPickup(int idx, int seat)
        { if (!NetHost) return;
            // A negative seat means the pickup became available again; otherwise it is the seat
            // that took it.
            NetSendAll(MPick, RoomService.Build(w => { w.Write((byte)idx); w.Write((sbyte)seat); }), NetworkDelivery.ReliableFragmentedSequenced); }

        void OnPick(ulong sender, System.IO.BinaryReader r)
        { if (!NetClient) return;
            int idx = r.ReadByte(); int seat = r.ReadSByte();
            // The index arrives as a byte, so only the upper bound can actually fail.
            if (idx < 0 || idx >= pickups.Count) return;
            Pickup p = pickups[idx];
            if (seat < 0)
            { p.up = true; PickupFx(p, true); }
            else
            {
                // The return time comes from RespawnOf, and the effect plays for every client.
                p.up = false; p.back = RespawnOf(p); PickupFx(p, false);
                Soldier s = BySeat(seat);
                // Only the collector's own client applies the pickup. Others just record weapon
                // ownership for kind 4 when the weapon id is in range.
                if (s != null && s == me) { ApplyPickup(s, p); PickedToast(p); }
                else if (s != null && p.kind == 4 && p.weapon >= 0 && p.weapon < WeaponCount) s.owned[p.weapon] = true;
            }
        }

        void NetSendDom(bool captured)
        { if (!NetHost) return;
            // The capture progress and owner are taken at this call for the message.
            float cp = domCap; int ow = domOwner;
            NetSendAll(MDom, RoomService.Build(w => { w.Write(cp); w.Write((sbyte)ow); w.Write(captured); }), NetworkDelivery.ReliableFragmentedSequenced); }

        void OnDom(ulong sender, System.IO.BinaryReader r)
        { if (!NetClient) return;
            domCap = r.ReadSingle(); int ow = r.ReadSByte(); bool captured = r.ReadBoolean();
            // The capture effect plays only when the flag is set, the owner actually changed, and
            // the new owner is a team (≥ 0).
            bool changed = ow != domOwner; domOwner = ow;
            if (captured && changed && ow >= 0) DomCapturedFx(ow); }

        void NetSendInfo()
        { if (!NetHost) return;
            // One message carries the match clock, capture state and full scoreboard.
            float t = matchT; float cp = domCap; int ow = domOwner;
            NetSendAll(MInfo, RoomService.Build(w => { w.Write(t); w.Write(cp); w.Write((sbyte)ow); WriteBoard(w); }),
                NetworkDelivery.ReliableFragmentedSequenced); }

        void OnInfo(ulong sender, System.IO.BinaryReader r)
        { if (!NetClient) return;
            // Capture state is overwritten directly, while the clock is corrected only past a
            // half-second gap.
            float t = r.ReadSingle(); domCap = r.ReadSingle(); domOwner = r.ReadSByte();
            ReadBoard(r);
            // relógio: só corrige quando a diferença passa de meio segundo
            if (Mathf.Abs(t - matchT) > 0.5f) matchT = t; }

        void NetSendEnd()
        { if (!NetHost) return;
            // Winner team and seat go out as sbytes, followed by the final board.
            int wt = winnerTeam, ws = winnerSeat;
            NetSendAll(MEnd, RoomService.Build(w => { w.Write((sbyte)wt); w.Write((sbyte)ws); WriteBoard(w); }),
                NetworkDelivery.ReliableFragmentedSequenced); }

        void OnEnd(ulong sender, System.IO.BinaryReader r)
        { if (!NetClient) return;
            // The winner fields and board are applied before ShowEnd so the end screen reads final
            // values.
            winnerTeam = r.ReadSByte(); winnerSeat = r.ReadSByte();
            ReadBoard(r);
            ShowEnd(); }

        /// <summary>
        /// The client leaves for the lobby through HallEnd(true) on the host's word.
        /// </summary>
        void OnToLobby(ulong sender, System.IO.BinaryReader r) { if (!NetClient) return; HallEnd(true); }

        void OnGone(ulong sender, System.IO.BinaryReader r)
        { if (!NetClient) return;
            Soldier s = BySeat(r.ReadByte());
            // The local player's own soldier is never removed by this message.
            if (s == null || s == me) return;
            AddFeedText(s.name + " saiu da partida");
            RemoveSoldier(s); }

        // ═══ SOLDADOS / HOMENS VOXEL ═══
        Soldier SpawnSoldier(SeatDef d, bool mine, bool puppet)
        {
            // The seat is clamped to 0..11 before it indexes seats, and an empty name becomes "?".
            Soldier s = new Soldier
            {
                seat = Mathf.Clamp(d.seat, 0, 11), team = d.team,
                name = string.IsNullOrEmpty(d.name) ? "?" : d.name,
                bot = d.bot, isMe = mine, puppet = puppet, owner = d.owner,
                look = d.look, skill = d.skill
            };
            // A soldier without a look gets a random one from the shared rng.
            if (s.look == null) s.look = CharacterLook.RandomAny(rng);
            s.color = SoldierColor(s);

            s.go = new GameObject("Soldado " + s.seat);
            s.go.transform.SetParent(root, false);
            // Non-puppets get a CharacterController for movement, while puppets get only a plain
            // CapsuleCollider.
            if (!puppet)
            {
                CharacterController ctl = s.go.AddComponent<CharacterController>();
                ctl.radius = 0.38f; ctl.height = 1.8f;
                ctl.skinWidth = 0.04f;
                // With height 1.8 and center 0.94, the capsule bottom sits at 0.94−0.9 = 0.04,
                // equal to skinWidth.
                ctl.center = new Vector3(0f, 0.94f, 0f);
                ctl.slopeLimit = 50f; ctl.stepOffset = 0.42f; ctl.minMoveDistance = 0f;
                s.cc = ctl;
            }
            else
            {
                CapsuleCollider cc = s.go.AddComponent<CapsuleCollider>();
                cc.radius = 0.36f; cc.height = 1.8f;
                // Here the bottom is 0.9−0.9 = 0, right at the object's origin.
                cc.center = new Vector3(0f, 0.9f, 0f);
                s.cap = cc;
            }
            // Only locally simulated bots get an AI, a random primary and a grenade preference of
            // 0..2.
            if (s.bot && !puppet)
            {
                s.ai = new Bot();
                s.primary = Primaries[rng.Next(Primaries.Length)];
                s.grenPref = rng.Next(3);
            }
            RebuildBody(s);
            // The soldier is entered in both the seat index and the list; RemoveSoldier undoes
            // both.
            seats[s.seat] = s;
            soldiers.Add(s);
            return s;
        }

        /// <summary>
        /// The seat slot is cleared only if it still points at this soldier, so a newer soldier in
        /// that seat is kept. The list is untouched here.
        /// </summary>
        void DestroySoldier(Soldier s)
        { if (s == null) return;
            if (s.go != null) UnityEngine.Object.Destroy(s.go);
            s.go = null; s.cc = null; s.vis = null; s.m = null; s.gunTp = null;
            if (s.seat >= 0 && s.seat < seats.Length && seats[s.seat] == s) seats[s.seat] = null; }

        void RemoveSoldier(Soldier s)
        { if (s == null) return;
            DestroySoldier(s);
            soldiers.Remove(s); }

        /// <summary>Constrói o homem voxel em pivô que gira com o yaw.</summary>
        void RebuildBody(Soldier s)
        {
            if (s.go == null) return;
            // The old body pivot is destroyed first, so repeated calls do not stack bodies.
            if (s.vis != null) UnityEngine.Object.Destroy(s.vis.gameObject);
            s.vis = VoxelFactory.Pivot(s.go.transform, Vector3.zero, "Corpo");
            s.vis.rotation = Quaternion.Euler(0f, s.yaw, 0f);
            s.m = VoxelFactory.BuildCharacter(s.vis, s.look, s.color);
            if (s.m.root != null) s.m.root.localScale = Vector3.one;   // mesma escala em todo cliente
            Color sm = s.color;
            HallLook.Snap hl = HallLook.Of(s.look);
            // When gear slot 1 is worn, chest pieces move 0.07 forward and shoulder pads widen
            // ×1.22 to sit over it.
            float vVest = hl != null && hl.gear[1] != null ? 0.07f : 0f, vW = hl != null && hl.gear[1] != null ? 1.22f : 1f;
            // peito: placa + etiqueta de time; mochila adiciona volume.
            if (s.m.torso != null)
            { VoxelFactory.Cube(s.m.torso, new Vector3(0f, 0.28f, 0.20f + vVest), new Vector3(0.30f, 0.42f, 0.04f), sm, cast: false);
              VoxelFactory.Cube(s.m.torso, new Vector3(0f, 0.42f, 0.225f + vVest), new Vector3(0.10f, 0.10f, 0.03f), Color.Lerp(sm, Color.white, 0.6f), cast: true);
              VoxelFactory.Cube(s.m.torso, new Vector3(0f, 0.12f, 0f), new Vector3(0.58f, 0.07f, 0.40f), H("#33302d"), cast: false);   // mochila
              VoxelFactory.Cube(s.m.torso, new Vector3(0.18f, 0.12f, 0.21f), new Vector3(0.10f, 0.12f, 0.06f), H("#33302d"), cast: false); }   // tira
            foreach (Transform tr in new[] { s.m.armL, s.m.armR })
                if (tr != null)
                {   // ombreiras
                    VoxelFactory.Cube(tr, new Vector3(0f, 0.04f, 0f), new Vector3(0.30f * vW, 0.14f, 0.30f * vW), sm, cast: false);
                    VoxelFactory.Cube(tr, new Vector3(0f, 0.12f, 0f), new Vector3(0.24f * vW, 0.05f, 0.24f * vW), Color.Lerp(sm, Color.white, 0.35f), cast: false);
                }
            // remove os colliders dos blocos — só o collider do soldado conta
            foreach (Collider c in s.vis.GetComponentsInChildren<Collider>(true)) UnityEngine.Object.Destroy(c);
            // nunca deixa uma exceção interromper o ciclo de vida do soldado.
            try { s.m.CollectRenderers(); }
            catch (Exception e) { Debug.LogWarning("[Fronte] corpo: " + e.Message); }
            // The gun lived under the destroyed body, so its reference and id are reset to force
            // UpdateTpGun to rebuild it.
            s.gunTp = null; s.gunTpId = -1;
            UpdateTpGun(s);
            // The local player's body only casts shadows and never shows its own geometry.
            if (s.isMe) SetShadowOnly(s.vis, true);                 // sombra sim, geometria não
        }

        /// <summary>Liga ou desliga o modo só-sombra em todos os renderers abaixo de <paramref name="t"/>.</summary>
        static void SetShadowOnly(Transform t, bool on)
        {
            // A null root is ignored.
            if (t == null) return;
            foreach (Renderer rd in t.GetComponentsInChildren<Renderer>(true))
                rd.shadowCastingMode = on ? UnityEngine.Rendering.ShadowCastingMode.ShadowsOnly : UnityEngine.Rendering.ShadowCastingMode.On;
        }

        /// <summary>Solda a arma ativa no pivô da mão; rotação X=90 deita o cano para frente.</summary>
        void UpdateTpGun(Soldier s)
        {
            if (s.m == null) return;
            // The rebuild is skipped when the mounted gun already matches the current weapon.
            if (s.gunTpId == s.weapon && s.gunTp != null) return;
            if (s.gunTp != null) UnityEngine.Object.Destroy(s.gunTp.gameObject);
            // The gun falls back to the arm when there is no hand, and is skipped when neither
            // exists.
            Transform hand = s.m.handR != null ? s.m.handR : s.m.armR;
            if (hand == null) return;
            s.gunTp = VoxelFactory.Pivot(hand, new Vector3(0f, -0.02f, 0.04f), "ArmaTP");
            s.gunTp.localRotation = Quaternion.Euler(90f, 0f, 0f);
            s.gunTp.localScale = Vector3.one * 0.9f;
            BuildWeaponMesh(s.gunTp, s.weapon, false, null);
            s.gunTpId = s.weapon;
            if (s.isMe) SetShadowOnly(s.gunTp, true);
        }

        /// <summary>
        /// Teleports a soldier and clears all motion, roll, slide, lean and lunge state, so nothing
        /// carries over from before the move.
        /// </summary>
        void PlaceAt(Soldier s, Vector3 p, float yaw)
        {
            s.pos = p; s.yaw = yaw; s.pitch = 0f; s.vel = Vector3.zero;
            s.snapN = 0;
            s.rollT = -1f; s.rollFlagPrev = false; s.sliding = false; s.slideQueue = false; s.slideLean = 0f; // cambalhota/deslize não vazam
            s.lean = 0f; s.lungeT = -1f;
            if (s.go == null) return;
            // An enabled CharacterController would override a direct transform move, so it is
            // turned off around the assignment.
            if (s.cc != null) s.cc.enabled = false;
            s.go.transform.position = p;
            if (s.cc != null) s.cc.enabled = true;
            if (s.vis != null) s.vis.rotation = Quaternion.Euler(0f, yaw, 0f);
            // Cleared so a later fall can be reported again; this runs only when the game object
            // exists.
            s.fellSent = false;
        }
    }
}
