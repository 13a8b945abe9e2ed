using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
            // ---------------- Naves de tripulantes ----------------

            /// <summary>
            /// Cada tick: divulga a nossa nave, interpola os barcos dos outros em `remoteBoats` e planta um
            /// `Interactable` por barco para embarcar.
            /// </summary>
            void UpdateCrew(float dt)
            {
                // Without a local player there is no position to seat or board from, so the whole
                // crew tick is skipped, including network sends.
                if (player == null) return;
                // Liga o compartilhamento da canção do bardo.
                BardSong.Shared = ShareBardSong;
                float now = Time.time; bool online = WorldNet.Online;
                // A nossa nave visível no mar (a `boat` de dono) — divulga a posição aos outros.
                bool mine = boat != null && boat.gameObject.activeSelf && OwnsShip(CurShipType) && !inSky && !inDungeon;
                if (online)
                {
                    boatNetT -= dt;
                    // Broadcasts our ship at most every 0.15 s while it is visible; the flag
                    // remembers that others have seen it, so the hide message is sent exactly
                    // once.
                    if (mine && boatNetT <= 0f) { boatNetT = 0.15f; SendBoat(true); boatWasShared = true; }
                    else if (!mine && boatWasShared) { SendBoat(false); boatWasShared = false; }   // avisa que recolheu
                    // While riding, the seat claim is resent whenever its timer runs out; others
                    // drop claims that are not renewed.
                    if (Riding) { rideNetT -= dt; if (rideNetT <= 0f) SendRide(); }
                }
                // As naves alheias — interpola a posição e (re)planta o ponto de embarque.
                List<uint> gone = null;
                foreach (var kv in remoteBoats)
                {
                    var rb = kv.Value;
                    // A remote ship is dropped after 3 s without updates, or as soon as its owner
                    // leaves the network session. Removal is deferred because the dictionary
                    // cannot change while it is being enumerated.
                    if (now - rb.seen > 3f || WorldNet.I == null || !WorldNet.I.remotes.ContainsKey(rb.owner)) { (gone ??= new List<uint>()).Add(rb.owner); continue; }
                    if (rb.t == null || !rb.active) continue;
                    {
                    Transform t = rb.t;
                    // Frame-rate independent smoothing: at 60 fps, 1 - e^(-8/60) ≈ 0.125, so each
                    // frame covers about 12.5% of the remaining distance.
                    Vector3 h = Vector3.Lerp(t.position, rb.pos, 1f - Mathf.Exp(-dt * 8f));
                    t.position = h;
                    // Adds a small roll and pitch bob on top of the network yaw; the owner id
                    // offsets the phase so ships do not bob in step.
                    t.rotation = Quaternion.Slerp(t.rotation, Quaternion.Euler(Mathf.Sin(now * 0.9f + rb.owner) * 1.2f, rb.yaw, Mathf.Sin(now * NormDmg) * 1.6f), 1f - Mathf.Exp(-dt * 6f));
                    // Sail sway scales with wake speed and reaches full at 30; the owner-based
                    // offset keeps neighbouring ships out of phase.
                    SwaySails(t, wakes.TryGetValue(t, out var rw) ? Mathf.Clamp01(rw.speed / 30f) : 0f, rb.owner * 0.37f);
                    // Ponto de embarque na embarcação.
                    if (rb.it == null)
                    {
                        // The boarding point is created once per ship; availability is rechecked
                        // on every query, so a ship that hides or goes stale turns its prompt off
                        // without being removed.
                        uint own = rb.owner;   // a lambda captura a variável: precisa do `owner` como local
                        rb.it = new Interactable { radius = 6f, use = () => BoardRemote(own), boatUse = false,
                            available = () => !onBoat && !Riding && IsPartyMember(own) && remoteBoats.TryGetValue(own, out var x) && x.active && x.t != null };
                        interactables.Add(rb.it);
                    }
                    // Type 1 takes its boarding point from the hull spot closest to the player.
                    // Other ships use the centre with a radius of half the length plus 4, so a 10
                    // m half-length gives 14.
                    if (rb.type == 1) { rb.it.pos = HullNearPoint(t, rb.type, player.transform.position); rb.it.radius = 7f; }  // na jangada, o ponto é o casco mais próximo de você
                    else { rb.it.pos = h + Vector3.up * 0.6f; rb.it.radius = HalfLenOf(rb.type) + 4f; }
                    // The verb depends on whether the player already stands on some deck.
                    rb.it.prompt = (OnSomeDeck(player.transform.position) ? "Sentar " : "Embarcar ") + ShipIn(rb.type) + " de " + RemoteName(rb.owner);
                    }
                }
                if (gone != null) foreach (var o in gone)
                {
                    // Cleanup runs after the loop. A stale ship loses its model and its boarding
                    // point, and if we were riding it we are made to leave.
                    var rb = remoteBoats[o];
                    if (rb.t != null) Destroy(rb.t.gameObject);
                    if (rb.it != null) interactables.Remove(rb.it);
                    remoteBoats.Remove(o);
                    if (rideOwner == o) LeaveRide(true);   // a nave dela sumiu ⇒ a gente desce
                }
                // Assentos reivindicados por quem tá a bordo — expiram quando não são renovados.
                List<uint> torm = null;
                // Claims expire after 5 s for bookkeeping, while pinning ignores them after 2.5 s,
                // so a claim stops holding a fighter before it is removed.
                foreach (var kv in seatClaims)
                    if (now - kv.Value.time > 5f) (torm ??= new List<uint>()).Add(kv.Key);
                if (torm != null) foreach (var k in torm) seatClaims.Remove(k);
                // A gente a bordo da nave de outro: cola no assento e vira para a proa.
                if (Riding)
                {
                    if (!remoteBoats.TryGetValue(rideOwner, out var rb) || rb.t == null || !rb.active) { LeaveRide(true); return; }
                    // Another player's claim on our seat bumps us to the next free seat. If every
                    // seat is taken we leave the ship instead of sharing a seat.
                    if (SeatTaken(rideOwner, rb.type, mySeat, true))   // alguém sentou no meu assento — pula pro próximo livre
                    {
                        int ns = NextFreeSeat(rideOwner, rb.type, mySeat);
                        if (ns < 0) { SeatMsg("Todos os assentos estão ocupados"); LeaveRide(false); return; }
                        mySeat = ns; SendRide();
                    }
                    // The position is overwritten every tick, so the player follows the
                    // interpolated hull and not its own movement.
                    player.transform.position = SeatWorld(rb.t, rb.type, mySeat, rb.yaw);
                    player.facing = Quaternion.Euler(0f, rb.yaw, 0f) * Vector3.forward;
                }
                // Seat switching is available both as owner of our own ship and as a passenger on
                // someone else's.
                if (!InputLocked && (onBoat || Riding))   // as trocas de lugar existem nas duas naves
                {
                    if (InputUtil.KeyDown(AVKey.PageUp)) ChangeSeat(1);
                    if (InputUtil.KeyDown(AVKey.PageDown)) ChangeSeat(-1);
                }
            }

            /// <summary>
            /// Pós-animação: fixa a tripulação remota nos assentos e, no leme (assento 0) da nossa nave, põe a pose de guiar.
            /// </summary>
            void LateUpdate()
            {
                // Runs before the early returns, so remote crew stay pinned even when the local
                // player has no model.
                PinRemoteCrew();
                if (player == null || player.model == null) return;
                // The arm and leg rotations are written after animation has run, which is why this
                // pose sits in LateUpdate.
                if (!onBoat || mySeat != 0) return;   // só quem guia tem pose especial
                // Sideways input tilts the arms ±12° in opposite directions to suggest turning the
                // wheel; a locked input leaves the pose neutral.
                var m = player.model; float lx = InputLocked ? 0f : InputUtil.WASD().x, tm = Time.time;
                if (m.armL != null) m.armL.localRotation = Quaternion.Euler(-72f + lx * 12f + Mathf.Sin(tm * 1.3f) * 1.5f, 0f, 10f);
                if (m.armR != null) m.armR.localRotation = Quaternion.Euler(-72f - lx * 12f + Mathf.Sin(tm * 1.3f + 1f) * 1.5f, 0f, -10f);
                if (m.legL != null) m.legL.localRotation = Quaternion.Euler(4f, 0f, 3f);
                if (m.legR != null) m.legR.localRotation = Quaternion.Euler(-4f, 0f, -3f);
            }

            /// <summary>
            /// Mantém cada tripulante remoto exatamente no assento: o capitão de cada nave alheia e quem reivindicou
            /// um assento recentemente. Chamado no `LateUpdate`.
            /// </summary>
            void PinRemoteCrew()
            {
                if (!WorldNet.Online || WorldNet.I == null) return;
                foreach (var rbo in remoteBoats.Values)   // o dono como capitão, no assento dele
                    if (rbo.t != null && rbo.active && rbo.captain)
                    {
                        var fi = RemoteFighter(rbo.owner);
                        if (fi != null && fi.IsAlive) fi.transform.position = SeatWorld(rbo.t, rbo.type, rbo.captainSeat, rbo.yaw);
                    }
                if (seatClaims.Count == 0) return;
                float now = Time.time; uint me = MyNetId;
                foreach (var kv in seatClaims)
                {
                    // Our own claim is skipped; the local player is seated in UpdateCrew.
                    if (kv.Key == me) continue;   // nós mesmos ficamos de fora
                    // Pinning uses a shorter window than expiry, 2.5 s against 5 s, so a fighter
                    // is released soon after its owner stops renewing.
                    if (now - kv.Value.time > 2.5f) continue;
                    Transform hull; int ty; float yw;
                    // A claim on our own id means a seat on our boat, which is only valid while
                    // that boat is visible.
                    if (kv.Value.ship == me) { if (boat == null || !boat.gameObject.activeSelf) continue; hull = boat; ty = CurShipType; yw = boatYaw; }
                    else if (remoteBoats.TryGetValue(kv.Value.ship, out var rb) && rb.t != null && rb.active) { hull = rb.t; ty = rb.type; yw = rb.yaw; }
                    else continue;
                    var f = RemoteFighter(kv.Key); if (f == null || !f.IsAlive) continue;
                    f.transform.position = SeatWorld(hull, ty, kv.Value.seat, yw);
                }
            }

            /// <summary>Faixa de quando se está a bordo de uma nave de tripulante (o passageiro): nome da nave e assento.</summary>
            void DrawRideHud()
            {
                if (!Riding || !remoteBoats.TryGetValue(rideOwner, out var rb)) return;
                float bx = Gui.W / 2f - 300f, by = Gui.H - 120f;
                Rect bar = new Rect(bx, by, ReviveWait, 90);
                Gui.Box(bar, Gui.Panel, VoxelFactory.Hex("63b0ff"));
                DrawShipIcon(new Rect(bx + FarCell, by + FarCell, 66, 56), rb.type, 1f, true);
                Gui.Text(new Rect(bx + RnSpacing, by + 10, CorruptRunTime, 28), ShipTitle(rb.type) + " DE " + RemoteName(rb.owner).ToUpperInvariant(), 20, VoxelFactory.Hex("63b0ff"), TextAnchor.UpperLeft, 2);
                // The count adds the owner only when flagged as captain, since owners are tracked
                // apart from the seat claims.
                Gui.Text(new Rect(bx + RnSpacing, by + LairRSafe, CorruptRunTime, 22), "Passageiro  •  assento " + (mySeat + 1) + "/" + SeatCount(rb.type) + "  •  a bordo: " + (CrewAboard(rb.owner) + (rb.captain ? 1 : 0)), 16, Color.white, TextAnchor.UpperLeft, 2);
                Gui.Text(new Rect(bx + RnSpacing, by + 60, CorruptRunTime, 22), "PgUp / PgDn trocar de assento  •  F levantar / desembarcar", 14, new Color(1, 1, 1, .75f), TextAnchor.UpperLeft, 2);
            }

        }
}
