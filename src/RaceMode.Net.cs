/*
 * Carries the online race traffic and draws the online room browser. Each remote pilot's state
 * snapshots go into a 16-entry ring per runner, and UpdatePuppet plays them back a fixed delay
 * behind NetNow. Item boxes, trap and orb uses, and trap hits travel from players to the host as
 * requests through NetToHost. The host checks the sender's seat and distance, acts, and reports
 * results through NetSendAll. Finishes are booked by the host, which sets the countdown in endAt,
 * resends every finisher, then broadcasts the ranking and sends everyone back to the lobby. Every
 * On handler reads its fields in the exact order the matching sender wrote them.
 */
using System;
using System.IO;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>Online mode: host-authoritative lobby, race and results.
    /// The host owns seats, items, effects and finish times; remote pilots are
    /// puppets that interpolate the received states.</summary>
    public partial class RaceMode
    {
        // ----- networking: valid on the host & players ----------------------
        private void OnStates(ulong sender, BinaryReader rd)
        {
            // Only clients apply state frames. A frame is a count byte followed by that many
            // states, each parsed by ReadState, which also returns the seat.
            if (!NetClient) return;
            int n = rd.ReadByte();
            for (int i = 0; i < n; i++)
            {
                Snap s = ReadState(rd, out int seat);
                Runner r = BySeat(seat);
                // ReadState has already used up the entry's bytes, so skipping here leaves the
                // reader correctly placed for the next entry. Only puppets take snapshots; the
                // local pilot and unknown seats are ignored.
                if (r == null || !r.puppet) continue;
                PushSnap(r, s);
            }
        }

        private static void PushSnap(Runner r, Snap s)
        {
            // A sample not newer than the last accepted one is dropped, so times in the ring only
            // grow. A late or repeated packet can never move a puppet backwards.
            if (s.t <= r.lastSnapT) return;
            r.lastSnapT = s.t;
            // snapHead is the next slot to write and snapN counts valid slots up to 16. Once the
            // ring is full the oldest sample is overwritten. With the head at 15, slot 15 is
            // written and the head wraps to 0.
            r.snaps[r.snapHead] = s;
            r.snapHead = (r.snapHead + 1) % 16;
            if (r.snapN < 16) r.snapN++;
        }

        /// <summary>Interpolate a remote pilot a short time behind real time.</summary>
        private void UpdatePuppet(Runner r)
        {
            if (r.go == null || r.snapN == 0) return;
            // The render time tn lags by InterpDelay, so normally two buffered samples surround
            // it.
            double tn = NetNow - InterpDelay;
            // Adding 16 keeps the index non-negative, and & 15 then acts as modulo 16. With
            // snapHead 0, the newest sample sits in slot 15.
            int last = (r.snapHead + 16 - 1) & 15;
            Snap a = r.snaps[last];
            Snap b = a;
            bool pair = false;
            // Pairs are checked from the newest backwards: i=0 compares slots head-2 and head-1,
            // i=1 compares head-3 and head-2, and so on. That gives snapN-1 pairs, and the loop
            // stops at the first pair whose times enclose tn.
            for (int i = 0; i < r.snapN - 1; i++)
            {
                int ia = (r.snapHead + 16 - 2 - i) & 15, ib = (r.snapHead + 16 - 1 - i) & 15;
                if (r.snaps[ia].t <= tn && r.snaps[ib].t >= tn)
                {
                    a = r.snaps[ia];
                    b = r.snaps[ib];
                    pair = true;
                    break;
                }
            }
            Vector3 targetPos;
            float targetYaw;
            Snap view;
            if (pair)
            {
                // u is tn's fraction of the way from a to b; equal times give 1. For example,
                // a.t=10.00, b.t=10.10 and tn=10.05 give u=0.5.
                float u = b.t > a.t ? Mathf.Clamp01((float)((tn - a.t) / (b.t - a.t))) : 1f;
                // A hard respawn/teleport inside the pair: snap instead of sliding across.
                if ((b.p - a.p).sqrMagnitude > 12f * 12f) u = u < 0.5f ? 0f : 1f;
                targetPos = Vector3.Lerp(a.p, b.p, u);
                targetYaw = Mathf.LerpAngle(a.yaw, b.yaw, u);
                // Discrete fields such as anim, flags and progress are not blended. They come from
                // whichever sample is nearer to tn.
                view = u < 0.5f ? a : b;
            }
            else
            {
                // Past the last sample: dead-reckon briefly with the reported velocity.
                view = r.snaps[last];
                // Extrapolation is limited to 0.25 s. At 0.4 s past the last sample with
                // v=(10,0,0), the target is only 2.5 units ahead.
                float ex = Mathf.Clamp((float)(tn - view.t), 0f, 0.25f);
                targetPos = view.p + view.v * ex;
                targetYaw = view.yaw;
                // The samples are kept in time order, so an unmatched tn earlier than the newest
                // means it lies before every sample. The puppet then holds at the oldest slot:
                // head 3 with snapN 5 gives slot 14.
                if (tn < view.t) targetPos = r.snaps[(r.snapHead + 16 - r.snapN) & 15].p;
            }
            // The position before the move is kept so the frame's displacement can drive
            // animSpeed.
            Vector3 lp = r.go.transform.position;
            r.go.transform.position = targetPos;
            r.yaw = targetYaw;
            r.anim = view.anim;
            r.flags = view.flags;
            r.progress = view.prog;
            // The frame time has a floor of 1e-4 s, so a zero-length frame cannot divide by zero.
            float dtg = Mathf.Max(1e-4f, Time.unscaledDeltaTime);
            // The target speed is the Flat displacement divided by frame time, capped at 30, and
            // animSpeed moves 25% toward it each frame. A 0.5 move in 0.02 s gives 25, which takes
            // animSpeed from 0 to 6.25.
            r.animSpeed = Mathf.Lerp(r.animSpeed, Mathf.Min(30f, Flat(targetPos - lp).magnitude / dtg), 0.25f);
            // Preserve the finish time across the interpolation even if the FIN
            // message for a remote pilot is delayed.
            if ((view.flags & 32) != 0 && !r.finished)
            {
                r.finished = true;
                // A finish time already set, such as one from the host, is kept. Only an unset
                // time falls back to the local RaceT.
                if (r.finishTime <= 0f) r.finishTime = RaceT;
            }
            TileTouch(targetPos, RaceT);
        }

        // ----- item boxes ----------------------------------------------------
        private void NetBoxReq(int i)
        {
            // The client asks for a box only by its index, sent as a short. The host decides
            // whether it is granted.
            NetToHost(MBoxReq, RoomService.Build(w => w.Write((short)i)), NetworkDelivery.ReliableFragmentedSequenced);
        }

        private void OnBoxReq(ulong sender, BinaryReader rd)
        {
            // Only the host acts. The sender must be a known mate with a seat of 0 or more, and
            // the index must fall inside boxSpots; anything else is dropped without a reply.
            if (!NetHost || !mates.TryGetValue(sender, out Mate m) || m.seat < 0) return;
            int i = rd.ReadInt16();
            if (i < 0 || i >= boxSpots.Count) return;
            Runner r = BySeat(m.seat);
            if (r == null) return;
            BoxSpot sp = boxSpots[i];
            // The distance test compares squared values, so this means more than 6 units away. A
            // refused request gets a reply to the sender alone, with seat 255 and item -1. OnBox
            // therefore gives no item and just records when the box returns.
            if (!sp.on || (sp.p - r.Pos).sqrMagnitude >= 6f * 6f)
            {
                float b = sp.back;   // gone or out of reach: tell the sender when it returns
                NetSend(MBox, sender, RoomService.Build(w => { w.Write((short)i); w.Write((byte)255); w.Write((sbyte)-1); w.Write(b); }),
                        NetworkDelivery.ReliableFragmentedSequenced);
                return;
            }
            // A valid request is passed to HostTakeBox, stamped with the host's race time.
            HostTakeBox(i, r, RaceT);
        }

        private void NetSendBox(int i, int seat, int item, float back)
        {
            // The wire layout is short index, byte seat, sbyte item and float back; OnBox reads it
            // back in that order. The signed item byte lets -1 mean no item.
            NetSendAll(MBox, RoomService.Build(w =>
            {
                w.Write((short)i);
                w.Write((byte)seat);
                w.Write((sbyte)item);
                w.Write(back);
            }), NetworkDelivery.ReliableFragmentedSequenced);
        }

        private void OnBox(ulong sender, BinaryReader rd)
        {
            if (!NetClient) return;
            int i = rd.ReadInt16(), seat = rd.ReadByte(), item = rd.ReadSByte();
            float back = rd.ReadSingle();
            if (i < 0 || i >= boxSpots.Count) return;
            BoxSpot sp = boxSpots[i];
            // Any reply, including a refusal, turns the spot off until back and clears pending. A
            // spot that was already pending does not replay the break effect.
            bool wasPending = sp.pending;
            sp.on = false;
            sp.back = back;
            sp.pending = false;
            if (!wasPending) BoxBreakFx(sp.p);
            // Only the local pilot whose seat matches gets an item, and only when the item is 0 or
            // more. A refusal therefore gives nothing.
            if (me != null && seat == me.seat && item >= 0) GiveItem(me, item);
        }

        // ----- traps & orbs (own items, intents to the host, host spawns) -----
        private void NetUse(int kind, Vector3 pos, float yaw)
        {
            // This is an intent, not an action: a kind byte, the claimed position and the yaw. The
            // host decides what spawns.
            NetToHost(MUse, RoomService.Build(w =>
            {
                w.Write((byte)kind);
                w.Write(pos.x); w.Write(pos.y); w.Write(pos.z);
                w.Write(yaw);
            }), NetworkDelivery.ReliableFragmentedSequenced);
        }

        private void OnUse(ulong sender, BinaryReader rd)
        {
            // The same gate as box requests: host only, known sender, seated.
            if (!NetHost || !mates.TryGetValue(sender, out Mate m) || m.seat < 0) return;
            int kind = rd.ReadByte();
            Vector3 pos = new Vector3(rd.ReadSingle(), rd.ReadSingle(), rd.ReadSingle());
            float yaw = rd.ReadSingle();
            Runner r = BySeat(m.seat);
            // The claimed position must be within 15 units of where the host sees that pilot.
            // Otherwise the whole request is dropped.
            if (r == null || (pos - r.Pos).sqrMagnitude > 15f * 15f) return;   // sanity: near the pilot
            Vector3 f = Fwd(yaw);
            // Kind 2 calls DoRaio, kind 3 drops a trap at the claimed spot, and kind 4 launches an
            // orb 1.2 up and 1.2 ahead along Fwd(yaw). Any other kind does nothing.
            if (kind == 2) DoRaio(r);
            else if (kind == 3) HostDropTrap(r.seat, pos);
            else if (kind == 4) HostLaunchOrb(r.seat, pos + Vector3.up * 1.2f + f * 1.2f, f);
        }

        private void NetSendTrap(int id, int owner, Vector3 p, float born)
        {
            NetSendAll(MTrap, RoomService.Build(w =>
            {
                // The layout is int id, byte owner, position and born time. The host's id is kept
                // so later removal messages can name the same trap.
                w.Write(id); w.Write((byte)owner);
                w.Write(p.x); w.Write(p.y); w.Write(p.z); w.Write(born);
            }), NetworkDelivery.ReliableFragmentedSequenced);
        }

        private void OnTrap(ulong sender, BinaryReader rd)
        {
            if (!NetClient) return;
            int id = rd.ReadInt32(), owner = rd.ReadByte();
            Vector3 p = new Vector3(rd.ReadSingle(), rd.ReadSingle(), rd.ReadSingle());
            float born = rd.ReadSingle();
            AddTrap(id, owner, p, born);
        }

        private void NetSendTrapGone(int id)
        {
            NetSendAll(MTrapGone, RoomService.Build(w => w.Write(id)), NetworkDelivery.ReliableFragmentedSequenced);
        }

        private void OnTrapGone(ulong sender, BinaryReader rd)
        {
            // The id is read only when this peer is a client.
            if (NetClient) RemoveTrap(rd.ReadInt32());
        }

        private void NetTrapHit(int id)
        {
            // A client reports the trap it touched by id. The host removes it and broadcasts the
            // removal.
            NetToHost(MTrapHit, RoomService.Build(w => w.Write(id)), NetworkDelivery.ReliableFragmentedSequenced);
        }

        private void OnTrapHit(ulong sender, BinaryReader rd)
        {
            if (!NetHost) return;
            int id = rd.ReadInt32();
            // The host drops the trap itself first and then tells everyone, so all peers lose the
            // same id.
            RemoveTrap(id);
            NetSendTrapGone(id);
        }

        private void NetSendOrb(int id, int owner, int target, Vector3 p, Vector3 v, float born)
        {
            NetSendAll(MOrb, RoomService.Build(w =>
            {
                // target is a signed byte, so a negative value fits alongside owner and the float
                // fields.
                w.Write(id); w.Write((byte)owner); w.Write((sbyte)target);
                w.Write(p.x); w.Write(p.y); w.Write(p.z);
                w.Write(v.x); w.Write(v.y); w.Write(v.z);
                w.Write(born);
            }), NetworkDelivery.ReliableFragmentedSequenced);
        }

        private void OnOrb(ulong sender, BinaryReader rd)
        {
            if (!NetClient) return;
            int id = rd.ReadInt32(), owner = rd.ReadByte(), target = rd.ReadSByte();
            Vector3 p = new Vector3(rd.ReadSingle(), rd.ReadSingle(), rd.ReadSingle());
            Vector3 v = new Vector3(rd.ReadSingle(), rd.ReadSingle(), rd.ReadSingle());
            // The born time is the last field and is read inside the AddOrb argument list, after
            // the two vectors.
            AddOrb(id, owner, target, p, v, rd.ReadSingle());
        }

        private void NetSendOrbGone(int id)
        {
            NetSendAll(MOrbGone, RoomService.Build(w => w.Write(id)), NetworkDelivery.ReliableFragmentedSequenced);
        }

        private void OnOrbGone(ulong sender, BinaryReader rd)
        {
            if (NetClient) RemoveOrb(rd.ReadInt32());
        }

        // ----- effects (decided by the host) ---------------------------------
        private void NetSendHit(int seat, int eff, float dur, bool visualOnly)
        {
            NetSendAll(MHit, RoomService.Build(w =>
            {
                w.Write((byte)seat); w.Write((byte)eff);
                // visualOnly tells receivers whether the addressed pilot should take the effect or
                // only show it.
                w.Write(dur); w.Write(visualOnly);
            }), NetworkDelivery.ReliableFragmentedSequenced);
        }

        private void OnHit(ulong sender, BinaryReader rd)
        {
            if (!NetClient) return;
            int seat = rd.ReadByte(), eff = rd.ReadByte(); float dur = rd.ReadSingle();
            bool visualOnly = rd.ReadBoolean();
            // Only the local pilot named by seat applies the effect, and only when visualOnly is
            // false. Every other case just shows the visual on that seat's runner.
            if (me != null && seat == me.seat && !visualOnly) ApplyEffect(me, eff, dur);
            else EffectVisual(BySeat(seat), eff);
        }

        // ----- finishing & end of race --------------------------------------
        private void LocalFinished(Runner r, float t)
        {
            // A runner that has already finished is never finished twice.
            if (r.finished) return;
            // Offline, the finish is applied directly.
            if (!NetOn)
            {
                OnFinished(r, t);
                return;
            }
            // The host books its own pilot's finish. A client applies its own finish at once and
            // then sends only its time.
            if (NetHost)
                HostRecordFinish(r.seat, t);
            else if (r == me)
            {
                OnFinished(r, t);
                NetToHost(MFin, RoomService.Build(w => w.Write(t)), NetworkDelivery.ReliableFragmentedSequenced);
            }
            // Other pilots' finishes reach this client through the host's FINS broadcast.
        }

        private void OnFin(ulong sender, BinaryReader rd)
        {
            if (!NetHost || !mates.TryGetValue(sender, out Mate m) || m.seat < 0) return;
            float t = rd.ReadSingle();
            float now = RaceT;
            // The reported time is accepted only within 3 s before and 0.5 s after the host's
            // clock; otherwise the host's time is used. With now=95, t=99 becomes 95, while t=93
            // is kept.
            if (t > now + 0.5f || t < now - 3f) t = now;   // trust nobody's clock skew
            HostRecordFinish(m.seat, t);
        }

        /// <summary>Host books a finisher (puppet or local pilot) and opens the
        /// final countdown; ranks are the finish order.</summary>
        private void HostRecordFinish(int seat, float t)
        {
            Runner r = BySeat(seat);
            // A local runner already booked with a positive time is skipped. A puppet can be
            // booked again, and its time is overwritten.
            if (r == null || (r.finished && r.finishTime > 0f && !r.puppet)) return;
            if (r.puppet)
            {
                // endAt equal to float.MaxValue means no countdown has started, so only the first
                // puppet finisher sets endAt.
                bool first = endAt == float.MaxValue;
                r.finished = true;
                r.finishTime = t;
                if (first) endAt = t + FinalCountdown;
            }
            else OnFinished(r, t);
            // The whole finisher list is resent after every booking, so each frame replaces what
            // clients hold.
            HostSendFins();
        }

        private void HostSendFins()
        {
            // The layout is endAt, a count byte, then seat and time for each finished runner. The
            // count is worked out first because it comes before the entries.
            float end = endAt;
            byte[] frame = RoomService.Build(w =>
            {
                int count = 0;
                foreach (Runner r in runners) if (r.finished) count++;
                w.Write(end);
                w.Write((byte)count);
                foreach (Runner r in runners)
                    if (r.finished)
                    {
                        w.Write((byte)r.seat);
                        w.Write(r.finishTime);
                    }
            });
            NetSendAll(MFins, frame, NetworkDelivery.ReliableFragmentedSequenced);
        }

        private void OnFins(ulong sender, BinaryReader rd)
        {
            if (!NetClient) return;
            // The client takes the host's deadline, so both countdowns end together.
            endAt = rd.ReadSingle();
            int n = rd.ReadByte();
            for (int i = 0; i < n; i++)
            {
                int seat = rd.ReadByte();
                float t = rd.ReadSingle();
                Runner r = BySeat(seat);
                if (r == null) continue;
                // OnFinished runs at most once for the local pilot. Afterwards every listed
                // runner, the local pilot included, takes the host's time.
                if (r == me && !me.finished) OnFinished(me, t);
                r.finished = true;
                r.finishTime = t;
            }
        }

        /// <summary>Host: when everybody's in or the countdown ran out, build the
        /// ranking, broadcast it and open the results for all.</summary>
        private void HostUpdateRaceEnd(float t)
        {
            // raceOver makes the ranking go out once.
            if (raceOver) return;
            bool allDone = true;
            foreach (Runner r in runners)
                if (!r.finished) { allDone = false; break; }
            // The race ends when every runner has finished or t reaches endAt. While endAt is
            // still float.MaxValue, only a full field ends it.
            if (!allDone && t < endAt) return;
            UpdatePlaces();
            // The ranking comes from order and orderN after UpdatePlaces. Each entry is seat,
            // finished, finish time (or -1 when not finished) and progress.
            byte[] frame = RoomService.Build(w =>
            {
                w.Write((byte)orderN);
                for (int i = 0; i < orderN; i++)
                {
                    Runner r = order[i];
                    w.Write((byte)r.seat);
                    w.Write(r.finished);
                    w.Write(r.finished ? r.finishTime : -1f);
                    w.Write(r.progress);
                }
            });
            NetSendAll(MRes, frame, NetworkDelivery.ReliableFragmentedSequenced);
            // The host closes its own race only after the ranking has gone out.
            EndRace();
        }

        private void OnRes(ulong sender, BinaryReader rd)
        {
            if (!NetClient) return;
            int n = rd.ReadByte();
            for (int i = 0; i < n; i++)
            {
                int seat = rd.ReadByte();
                bool fin = rd.ReadBoolean();
                float ft = rd.ReadSingle(), prog = rd.ReadSingle();
                Runner r = BySeat(seat);
                if (r == null) continue;
                // The host's finished flag and time replace the client's own.
                r.finished = fin;
                r.finishTime = ft;
                if (r != me) r.progress = prog;   // everyone measures theirs themselves
            }
            // Every client closes the race when the ranking arrives, whether or not it finished.
            EndRace();
        }

        private void HostBackToLobby()
        {
            if (!NetHost) return;
            // In hall mode the host sends the lobby message and calls HallFinish, leaving mates'
            // seats as they are.
            if (hallMode)
            {
                NetSendAll(MToLobby, RoomService.Build(w => w.Write(true)), NetworkDelivery.ReliableFragmentedSequenced);
                HallFinish(true);
                return;
            }
            // Back to the lobby: every mate unready and unseated.
            inRace = false;
            // A seat of -1 is what the box, use and finish handlers reject, so old requests are
            // ignored until players are seated again.
            foreach (Mate m in mates.Values) { m.ready = false; m.seat = -1; }
            NetSendAll(MToLobby, RoomService.Build(w => w.Write(true)), NetworkDelivery.ReliableFragmentedSequenced);
            ToLobbyLocal();
            // Quick rooms restart the 30-second auto-start timer.
            if (roomQuick) autoStartAt = Time.unscaledTime + 30f;
            // The reset lobby is broadcast after the host's own switch.
            NetSendLobby();
            UpdateRoomName();
        }

        private void OnToLobby(ulong sender, BinaryReader rd)
        {
            if (!NetClient) return;
            if (hallMode)
            {
                // A hall-mode client only raises a flag and leaves the race in place.
                hallEndPending = true;
                return;
            }
            ToLobbyLocal();
        }

        private void ToLobbyLocal()
        {
            // The host and clients share this return path: clear the race, unpause, drop local
            // readiness, show the lobby camera and restart the music.
            ClearRace();
            paused = false;
            lobbyReady = false;
            st = St.Lobby;
            MenuCamera(true);
            Sfx.PlayMusic(Music.Race);
        }

        private void OnBye(ulong sender, BinaryReader rd)
        {
            if (!NetClient) return;
            string text = rd.ReadString();
            bool migrate = false;
            // BinaryReader throws at end of stream. A frame without the flag therefore leaves
            // migrate false.
            try { migrate = rd.ReadBoolean(); }
            catch { }   // the migrate flag may be absent
            // An empty reason is replaced with a fixed message.
            netDropMsg = string.IsNullOrEmpty(text) ? "O host fechou a sala." : text;
            netDropMigrate = migrate;
        }

        private void OnGone(ulong sender, BinaryReader rd)
        {
            if (!NetClient) return;
            // The departing pilot's seat arrives as a single byte.
            RemoveRunnerSeat(rd.ReadByte());
        }

        // ----- browse + the slots carousel ----------------------------------
        private bool StatusIsError =>
            netStatus.StartsWith("Não") || netStatus.StartsWith("Saia") || netStatus.StartsWith("A sala") ||
            netStatus.StartsWith("O host") || netStatus.StartsWith("Senha") || netStatus.StartsWith("Versão") ||
            netStatus.StartsWith("A corrida") || netStatus.StartsWith("Digite") || netStatus.StartsWith("Todas");

        private void OpenOnline()
        {
            // Setting roomsT to -999 makes DrawOnlineMenu see more than 8 s elapsed and refresh
            // the room list on the next draw.
            st = St.Online;
            passAsk = null;
            newSlot = -1;
            netStatus = "";
            roomsT = -999f;
        }

        private void UpdateMenuKeys()
        {
            // Escape is checked in order: first the password modal, then the create modal, then
            // leaving the online screen, which is blocked while netBusy.
            if (st == St.Menu)
            {
                if (InputUtil.KeyDown(AVKey.Escape)) Exit();
                return;
            }
            if (st != St.Online) return;
            if (passAsk != null)
            {
                if (InputUtil.KeyDown(AVKey.Enter)) { JoinAsked(); return; }
                if (InputUtil.KeyDown(AVKey.Escape)) passAsk = null;
                return;
            }
            // Slots are numbered from 1, so newSlot above 0 means the create modal is open and -1
            // means it is closed.
            if (newSlot > 0)
            {
                if (InputUtil.KeyDown(AVKey.Escape)) newSlot = -1;
                return;
            }
            if (InputUtil.KeyDown(AVKey.Escape) && !netBusy)
            {
                st = St.Menu;
                netStatus = "";
            }
        }

        private void DrawOnlineMenu()
        {
            // The room list refreshes itself every 8 s while no request is running.
            if (!roomsBusy && Time.unscaledTime - roomsT > 8f) RefreshRooms();
            bool modal = passAsk != null || newSlot > 0;
            float gw = Gui.W;
            Gui.Rect(new Rect(0, 0, gw, Gui.H), new Color(.02f, .03f, .05f, .62f));
            Gui.Text(new Rect(0, 22f, gw, 60f), "CORRIDA RELÂMPAGO  •  ONLINE", 46, Gui.Accent, TextAnchor.MiddleCenter, 3);
            // Widgets behind a modal or during a network call are disabled. Status text is drawn
            // with the GUI enabled, and the modals come last so they sit on top.
            UnityEngine.GUI.enabled = !modal && !netBusy;
            float cw = 1226f;
            // The 1226-wide content column is centred on the screen.
            float leftX = (gw - cw) / 2f;
            if (Gui.Button(new Rect(leftX, 96f, 400f, 64f), "FILA RÁPIDA", Gui.Accent, 26, false))
            {
                Sfx.Play(Snd.Click, .7f, 1.2f, 0f);
                StartQuick();
                return;
            }
            Gui.Text(new Rect(leftX + 420f, 98f, 420f, 28f),
                     "entra numa sala esperando (ou abre uma)", 15, Gui.GlassSub, TextAnchor.MiddleLeft, 0);
            Gui.Text(new Rect(leftX + 420f, 124f, 420f, 28f),
                     "começa sozinha em ~30 s, robôs completam as vagas", 14, Gui.GlassHint, TextAnchor.MiddleLeft, 0);
            Gui.Text(new Rect(leftX + cw - 420f, 96f, 200f, 22f), "entrar por código", 13, Gui.GlassHint, TextAnchor.MiddleLeft, 0);
            // The code field is uppercased every frame, and the same text is sent to NetJoin as
            // both code and title.
            joinCodeField = Gui.Field(new Rect(leftX + cw - 420f, 118f, 200f, 42f), joinCodeField, 12, false, "raceCode").ToUpperInvariant();
            if (Gui.MenuButton(new Rect(leftX + cw - 210f, 118f, 100f, 42f),
                               "ENTRAR", null, 2, 15)) NetJoin("", joinCodeField, "", joinCodeField.Trim());
            if (Gui.Button(new Rect(leftX + cw - 100f, 118f, 100f, 42f), roomsBusy ? "..." : "Atualizar", Gui.PanelLight, 14, false) && !roomsBusy) RefreshRooms();
            const int cols = 6, rows = 5, gap = 10;
            float cardW = 196f, cardH = 118f;
            float gridY = 182f;
            Vector2 mp = Event.current.mousePosition;
            // Cards fill 6 columns, row by row. For example, i=7 lands in column 1, row 1, and is
            // labelled room 8.
            for (int i = 0; i < SlotCount; i++)
            {
                Rect r = new Rect(leftX + (i % cols) * (cardW + gap),
                                  gridY + (i / cols) * (cardH + gap), cardW, cardH);
                // Hover is suppressed while a modal is open, and a click only counts while the GUI
                // is enabled. Returning right after a click stops drawing for this frame.
                if (DrawSlot(r, i + 1, slots[i], !modal && r.Contains(mp)) && UnityEngine.GUI.enabled)
                { ClickSlot(i + 1, slots[i]); return; }
            }
            // Messages sit under five rows of cards: 182 + 5 × 128 + 6 = 828.
            float msgy = gridY + rows * (cardH + gap) + 6f;
            if (roomsErr.Length > 0) Gui.Text(new Rect(leftX, msgy, cw, 24f), roomsErr, 15, new Color(1f, .6f, .5f), TextAnchor.MiddleCenter, 1);
            UnityEngine.GUI.enabled = true;
            if (!string.IsNullOrEmpty(netStatus))
                Gui.TextFit(new Rect(leftX, msgy + 24f, cw, 28f), netStatus, 17, StatusIsError ? new Color(1f, .6f, .5f) : NetBlue, TextAnchor.MiddleCenter, 1);
            UnityEngine.GUI.enabled = !modal && !netBusy;
            if (Gui.Button(new Rect(gw / 2f - 140f, Gui.H - 84f, 280f, 54f), "VOLTAR", Gui.PanelLight, 20, false))
            {
                st = St.Menu;
                netStatus = "";
            }
            UnityEngine.GUI.enabled = true;
            if (passAsk != null) DrawPassModal();
            else if (newSlot > 0) DrawCreateModal();
        }

        private bool DrawSlot(Rect r, int n, SlotInfo si, bool hover)
        {
            // A null slot is free. A slot is full when players reach max, and it is open when
            // free, or when neither racing nor full.
            bool free = si == null;
            bool full = !free && si.players >= si.max;
            bool open = free || (!si.racing && !full);
            Color accent = free ? FreeC : (si.racing ? RaceC : WaitC);
            // Only open cards lift on hover.
            if (hover && open) r.y -= 3f;
            Gui.RoundRect(new Rect(r.x + 2f, r.y + 4f, r.width, r.height), new Color(0f, 0f, 0f, .3f), 12f);
            Gui.RoundRect(r, free ? new Color(1f, 1f, 1f, hover ? .1f : .05f)
                                  : new Color(accent.r * .16f, accent.g * .16f, accent.b * .2f, si.racing ? .75f : .92f), 12f);
            Gui.RoundFrame(r, new Color(accent.r, accent.g, accent.b, free ? (hover ? .6f : .25f) : (hover && open ? 1f : .55f)), hover && open ? 2f : 1.4f, 12f);
            Gui.Text(new Rect(r.x + 12f, r.y + 8f, 110f, 24f), "SALA " + n, 17, free ? new Color(1f, 1f, 1f, .75f) : Color.white, TextAnchor.MiddleLeft, 1);
            string tag = free ? "Livre" : (si.racing ? "Em partida" : (full ? "Cheia" : "Esperando"));
            Rect tagRect = new Rect(r.xMax - 92f, r.y + 9f, 82f, 20f);
            Gui.RoundRect(tagRect, new Color(accent.r, accent.g, accent.b, .22f), 10f);
            Gui.Text(tagRect, tag, 12, accent, TextAnchor.MiddleCenter, 0);
            if (free)
            {
                Gui.Text(new Rect(r.x, r.y + 52f, r.width, 22f), "clique para criar", 13, Gui.GlassHint, TextAnchor.MiddleCenter, 0);
                // A free card is covered by an invisible button, so a click anywhere on it counts.
                return UnityEngine.GUI.Button(r, GUIContent.none, GUIStyle.none);
            }
            // Loc.Suspend is set only around the room's title and owner text and is reset right
            // after.
            Loc.Suspend = true;
            Gui.TextFit(new Rect(r.x + 12f, r.y + 36f, r.width - 24f, 22f), si.title, 15, Color.white, TextAnchor.MiddleLeft, 1);
            Gui.TextFit(new Rect(r.x + 12f, r.y + 58f, r.width - 60f, 18f), si.owner, 12, Gui.GlassSub, TextAnchor.MiddleLeft, 0);
            Loc.Suspend = false;
            Gui.Text(new Rect(r.x + 12f, r.y + 84f, 80f, 22f), si.players + "/" + si.max, 15, full ? new Color(1f, .6f, .5f) : new Color(.7f, 1f, .8f), TextAnchor.MiddleLeft, 1);
            Gui.TextFit(new Rect(r.x + 64f, r.y + 86f, r.width - 100f, 18f), si.track >= 0 ? TrackName(si.track) : "pista aleatória", 12, si.track >= 0 ? TrackColor(si.track) : Gui.GlassHint, TextAnchor.MiddleLeft, 0);
            if (si.locked) Padlock(new Rect(r.xMax - 30f, r.y + 82f, 18f, 22f), new Color(1f, .85f, .55f));
            if (si.quick) Gui.Text(new Rect(r.xMax - 92f, r.y + 34f, 82f, 18f), "fila rápida", 11, Gui.Accent, TextAnchor.MiddleRight, 0);
            bool clicked = UnityEngine.GUI.Button(r, GUIContent.none, GUIStyle.none);
            // Clicking a racing or full card is swallowed and reports false.
            return open && clicked;
        }

        private static void Padlock(Rect r, Color c)
        {
            // The padlock is a rounded frame over the top 60% for the shackle and a filled block
            // over the bottom 55% for the body.
            float w = r.width, bh = r.height * .55f;
            Rect body = new Rect(r.x, r.yMax - bh, w, bh);
            Gui.RoundFrame(new Rect(r.x + w * .2f, r.y, w * .6f, r.height * .6f), c, 2f, w * .3f);
            Gui.RoundRect(body, c, 3f);
        }

        // ----- create/join modals --------------------------------------------
        private void ClickSlot(int n, SlotInfo si)
        {
            Sfx.Play(Snd.Click, .6f, 1.1f, 0f);
            // A free slot opens the create modal. The default title is filled in only if the field
            // is empty.
            if (si == null)
            {
                newSlot = n;
                if (string.IsNullOrEmpty(newTitleField)) newTitleField = "Sala de " + BravanixMode.LoadName();
                return;
            }
            if (si.racing || si.players >= si.max) return;
            // A locked room opens the password modal with a cleared field; an open room is joined
            // at once by id.
            if (si.locked) { passAsk = si; passField = ""; return; }
            NetJoin(si.id, "", "", si.title);
        }

        private void DrawPassModal()
        {
            Gui.Rect(new Rect(0, 0, Gui.W, Gui.H), new Color(0f, 0f, 0f, .55f));
            Rect r = new Rect(Gui.W / 2f - 300f, Gui.H / 2f - 130f, 600f, 260f);
            Gui.GlassPanel(r, 22f);
            Loc.Suspend = true;
            Gui.TextFit(new Rect(r.x + 30f, r.y + 22f, r.width - 60f, 32f),
                        "Sala " + passAsk.slot + "  •  " + passAsk.title, 22, Color.white, TextAnchor.MiddleCenter, 1);
            Loc.Suspend = false;
            Gui.Text(new Rect(r.x, r.y + 58f, r.width, 22f), "Senha da sala", 15, Gui.GlassSub, TextAnchor.MiddleCenter, 0);
            passField = Gui.Field(new Rect(r.x + 60f, r.y + 86f, r.width - 120f, 48f), passField, 20, true, "raceJoinPass");
            // Focus is put back on the password field on each repaint, so typing always goes
            // there.
            if (Event.current.type == EventType.Repaint && UnityEngine.GUI.GetNameOfFocusedControl() != "raceJoinPass")
                UnityEngine.GUI.FocusControl("raceJoinPass");
            if (Gui.MenuButton(new Rect(r.x + 40f, r.yMax - 86f, 240f, 56f), "ENTRAR", null, 4, 20)) { JoinAsked(); return; }
            if (Gui.Button(new Rect(r.xMax - 280f, r.yMax - 86f, 240f, 56f), "Cancelar", Gui.PanelLight, 20, false)) passAsk = null;
            Gui.Text(new Rect(r.x, r.yMax - 26f, r.width, 20f),
                     "Enter entra  •  Esc cancela", 12, Gui.GlassHint, TextAnchor.MiddleCenter, 0);
        }

        private void JoinAsked()
        {
            // passAsk is cleared before joining so the modal closes; the typed password goes with
            // the room id.
            SlotInfo si = passAsk;
            passAsk = null;
            if (si != null) NetJoin(si.id, "", passField, si.title);
        }
    }
}
