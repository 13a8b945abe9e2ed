/*
 * Drives the board mode's visual effects, its persistent status and hazard visuals, a temporary
 * event camera, the snapshot extension for statuses and bombs, and the local player's item aiming
 * input. PlusTick runs the per-frame work in a fixed order: animations, status visuals, hazards,
 * aim, then camera. Status flags, their visuals and start times are kept per seat and per status
 * index. Bomb owners and their objects are kept per space. PlusRead applies a snapshot written by
 * PlusWrite and rebuilds only what changed. Input flows from PlusAskKeys to PlusChooseSlot, then
 * to PlusCycle or PlusConfirm, and ends in SendInput.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;

namespace SelvaNex
{
    public partial class PartyMode : MonoBehaviour, IHallMode
    {
        //  FX
        void BlinkFx(int s, int sp)
        {
            PartyPawn pw = seats[s].pawn;
            Color c = ItemColor(ItBlink);
            if (pw == null || pw.root == null) return;
            // a is where the pawn stands now and b is the destination spot, so the effects below
            // bracket both ends of the jump.
            Vector3 a = pw.root.position, b = SpotPos(sp, s);
            Fx.Warp(a, c, false);
            Fx.Pillar(a, c, 7f, 1f, 0.5f);
            // Two copies of the item model flash beside the space, the first at the origin and the
            // second at the destination.
            for (int g = 0; g < 2; g++)
            {   //  janela relampejando nas duas pontas
                Transform m = NewModel(ItBlink, 0.9f);
                if (m == null) continue;
                Vector3 at = (g == 0 ? a : b) + new Vector3(0.9f, 0f, 0.5f);
                AddAnim(5, m, at, at, 1.4f, 0.9f, c);
            }
            // A kind 1 animation carries the effect from a to b over 0.55 s. The seat is stored on
            // it, and the done callback plays the arrival burst and sound at b.
            PAnim an = AddAnim(1, null, a, b, 0.55f, 4f, c);
            an.seat = s;
            an.done = () => { Fx.Warp(b, c, true); Fx.Ring(b, 0.6f, c, 24, 5f, 0.15f, StepTime, 0.45f); Sfx.Play(Snd.Portal, 0.6f, 1.3f); };
            Sfx.Play(Snd.Portal, 0.7f, 1f);
            // The camera frames the midpoint, and its distance grows with the gap. With the ends
            // 10 apart the distance is 19. With a gap of 2 it would be 11, which is clamped up to
            // 12. A gap of 40 is capped at 36.
            CamShot((a + b) * 0.5f, Mathf.Clamp((b - a).magnitude + 9f, 12f, 36f), 52f, 1f);
        }

        void ThirdDieFx(int s, int v3, int total)
        {   //  o 3º dado aparece no peito
            Transform root = PlFxRoot();
            if (root == null) return;
            // The die hangs off the shared effects root, so the method does nothing if that root
            // is missing.
            Transform d = VoxelFactory.Pivot(root, Vector3.zero, "DadoDragao");
            PlDie(d, Vector3.zero, 0.9f, Hex("c8323a"), Hex("ffe07a"), true);
            PAnim an = AddAnim(4, d, PawnChest(s), PawnChest(s), 1.6f, 0f, Hex("ff4a4a"));
            an.seat = s;
            // The face shown is forced into 1 to 6: a 0 becomes 1 and a 9 becomes 6. The total is
            // kept on the animation alongside it.
            an.value = Mathf.Clamp(v3, 1, 6);
            an.total = total;
            Sfx.Play(Snd.Click, 0.6f, 0.7f);
        }

        void BreathFx(int s)
        {   //  chamas em volta da pose + casas no alcance
            PartyPawn pw = seats[s].pawn;
            if (pw == null || pw.root == null) return;
            Color c = ItemColor(24);
            Transform m = NewModel(24, 0.8f);
            if (m != null) AddAnim(2, m, pw.Head, pw.Head, 1f, 0.8f, c).seat = s;
            Fx.Ring(pw.root.position, 0.6f, c, 40, 11f, StepTime, 0.4f, 0.7f);
            Fx.Ring(pw.root.position, StepTime, Hex("ff4a2a"), 30, 7f, 0.6f, 0.35f, 0.8f);
            // Fills plD with distances from the pawn's space before the loop reads them.
            PlEnsureArrays();
            PlDist(seats[s].space, false, plD);
            for (int v = 0; v < spaces.Count; v++)
            {
                // Only spaces at distance 1 up to the item's range are hit, and the pawn's own
                // space at distance 0 is skipped. With a range of 3, spaces at distances 1, 2 and
                // 3 get sparks and a ground mark.
                if (plD[v] < 1 || plD[v] > PlRange(24)) continue;
                Vector3 tp = SpaceTop(v);
                Fx.Sparks(pw.root.position + Vector3.up, (tp - pw.root.position).normalized, c, 8, 12f, 0.25f, 0.45f);
                Fx.Ground(tp, 0.9f, Hex("ff6a2a"));
            }
            Fx.Shake(StepTime, 0.6f);
            Sfx.Play(Snd.Fireball, 0.8f, 0.8f);
            Sfx.Play(Snd.UltBoom, 0.4f, 1.3f);
            CamShot(pw.root.position, 17f, 55f, 1.6f);
        }

        //  bomba ticando em cima da casa
        void RefreshBomb(int i)
        {
            EnsurePlusBoard();
            if (!SpaceOk(i)) return;
            // plBomb holds the owner seat for each space, and a negative value means there is no
            // bomb.
            bool want = plBomb[i] >= 0;
            // The object's name encodes the owner, so a bomb whose owner changed is destroyed here
            // and rebuilt below with the new owner's color.
            if (plBombT[i] != null && (!want || plBombT[i].name != "Bomba" + plBomb[i])) { Destroy(plBombT[i].gameObject); plBombT[i] = null; }
            if (want && plBombT[i] == null)
            {
                Transform fx = PlFxRoot();
                if (fx == null) return;
                Transform b = VoxelFactory.Pivot(fx, SpaceTop(i) + new Vector3(0.62f, StepTime, 0.62f), "Bomba" + plBomb[i]);
                Transform m = VoxelFactory.Pivot(b, Vector3.zero, "m");
                BuildItemModel(13, m);
                m.localScale = Vector3.one * 0.55f;
                // An owner that is not a valid seat falls back to a white ring.
                Color bc = ValidSeat(plBomb[i]) ? seats[plBomb[i]].color : Color.white;
                PlRing(b, new Vector3(0f, -0.28f, 0f), TileTop, 12, 0.09f, bc, true);   //  marca no chão
                plBombT[i] = b;
            }
        }

        void UpdatePlusHazards()
        {   //  bombas girando e molas flutuando (cada frame)
            // Bails out with no spaces, before EnsurePlusBoard and the per-space arrays are
            // touched.
            if (spaces.Count == 0) return;
            EnsurePlusBoard();
            float t = Time.time;
            for (int i = 0; i < spaces.Count; i++)
            {
                if (plBombT[i] != null)
                {
                    plBombT[i].localRotation = Quaternion.Euler(Mathf.Sin(t * 3f + i) * 8f, t * 40f, Mathf.Cos(t * 2.6f + i) * 8f);
                    // Each bomb has about an 8% chance per frame to emit a spark mote.
                    if (UnityEngine.Random.value < 0.08f) Fx.Mote(plBombT[i].position + Vector3.up * TileTop, Vector3.up * 0.8f + UnityEngine.Random.insideUnitSphere * 0.6f, Hex("fff0a0"), Hex("ff7a2a"), 0.06f, 0.35f);
                }
                // A space outside trapOwner, or any space when trapOwner is null, counts as having
                // no owner (-1).
                int ow = trapOwner != null && i < trapOwner.Length ? trapOwner[i] : -1;
                // plHazOwner caches the last owner seen, so the marker is rebuilt only when
                // ownership changes rather than every frame.
                if (ow != plHazOwner[i])
                {   //  mola apareceu/sumiu
                    if (plHazT[i] != null) { Destroy(plHazT[i].gameObject); plHazT[i] = null; }
                    plHazOwner[i] = ow;
                    if (ow >= 0 && ValidSeat(ow))
                    {
                        Transform fx = PlFxRoot();
                        if (fx != null)
                        {
                            Transform s = VoxelFactory.Pivot(fx, SpaceTop(i) + new Vector3(0.62f, 1f, -0.62f), "AvisoMola");
                            Color c = seats[ow].color;
                            PlB(s, 0f, 0.12f, 0f, 0.10f, 0.26f, 0.10f, Hex("ff9a3c"));       //  vareta da mola
                            PlB(s, 0f, -0.12f, 0f, 0.10f, 0.08f, 0.10f, Hex("ff9a3c"));
                            PlRing(s, Vector3.zero, 0.24f, 8, 0.07f, c, true, 1);        //  anel do dono à mostra
                            plHazT[i] = s;
                        }
                    }
                }
                if (plHazT[i] != null)
                {   //  flutuando + giro lento
                    // Bobs 0.12 above and below height 1, with a phase set by the space index so
                    // neighbouring markers are out of step.
                    plHazT[i].position = SpaceTop(i) + new Vector3(0.62f, 1f + Mathf.Sin(t * 3f + i) * 0.12f, -0.62f);
                    plHazT[i].rotation = Quaternion.Euler(0f, t * 70f, 0f);
                }
            }
        }

        //  status persistentes: gelo, caveira, tridente, vínculo
        void RefreshStatusVis(int s)
        {
            for (int st = 0; st < 4; st++)
            {
                // A status is shown only while its flag is set and the seat has a live pawn root.
                // Otherwise any existing visual is destroyed and its slot cleared.
                bool want = plStatus[s, st] && ValidSeat(s) && seats[s].pawn != null && seats[s].pawn.root != null;
                Transform o = plStatusVis[s, st];
                if (!want)
                {
                    if (o != null) Destroy(o.gameObject);
                    plStatusVis[s, st] = null; continue;
                }
                // Visuals that already exist are kept, so repeated calls only build what is
                // missing.
                if (o != null) continue;
                // Parented to the pawn root so the visual follows the pawn.
                o = VoxelFactory.Pivot(seats[s].pawn.root, Vector3.zero, "Estado" + st);
                switch (st)
                {
                    case 0: BuildIceCage(o); break;   //  casca/prisão
                    case 1:
                        {   //  caveira flutuando no topo
                            Transform sk = VoxelFactory.Pivot(o, new Vector3(0.7f, 2.6f, 0f), "Caveira");
                            BuildSkull(sk);
                            sk.localScale = Vector3.one * 0.32f;
                        }
                        break;
                    case 2:
                        {   //  tridente: 3 espetos girando ao redor
                            // Three arms at 0, 120 and 240 degrees. Each arm has five blocks on a
                            // radius of 0.75, spaced 0.22 rad apart and rising 0.05 each, with a
                            // wider tip block at -0.2 rad.
                            for (int i = 0; i < 3; i++)
                            {
                                Transform g = VoxelFactory.Pivot(o, Vector3.zero, "Giro" + i);
                                g.localRotation = Quaternion.Euler(0f, i * 120f, 0f);
                                for (int k = 0; k < 5; k++)
                                {
                                    float a = k * 0.22f;
                                    PlB(g, Mathf.Cos(a) * 0.75f, 0.15f + k * 0.05f, Mathf.Sin(a) * 0.75f, 0.12f + 0f, 0.06f, 0.12f, Hex("9cffb0"));
                                }
                                PlB(g, Mathf.Cos(-0.2f) * 0.75f, 0.12f, Mathf.Sin(-0.2f) * 0.75f, 0.2f, 0.06f, 0.2f, Hex("e0ffe8"));
                            }
                        }
                        break;
                    case 3:
                        {   //  vínculo: flechinhas rosa orbitando
                            for (int k = 0; k < 6; k++)
                            {
                                // Six arrows at 60-degree steps. They alternate between heights
                                // 1.1 and 1.45 and between two colors, and each is turned to lie
                                // along the circle.
                                float a = k / 6f * Mathf.PI * 2f;
                                Transform ar = PlB(o, Mathf.Cos(a) * 0.85f, 1.1f + (k % 2) * 0.35f, Mathf.Sin(a) * 0.85f, 0.06f, 0.36f, 0.24f, k % 2 == 0 ? Hex("ffe8f8") : Hex("c8e8ff"));
                                ar.localRotation = Quaternion.Euler(0f, -a * Mathf.Rad2Deg, 15f);
                            }
                        }
                        break;
                }
                plStatusVis[s, st] = o;
            }
        }

        void UpdatePlusStatus()
        {   //  pulso/rotação dos status (só visual)
            float t = Time.time;
            // Only the first 8 seats are animated, the same cap PlusRead applies.
            int n = seatCount < 8 ? seatCount : 8;
            for (int s = 0; s < n; s++)
            {
                for (int st = 0; st < 4; st++)
                {
                    if (!plStatus[s, st]) continue;
                    Transform o = plStatusVis[s, st];
                    // A set flag with no visual is rebuilt once the pawn exists. This covers a
                    // status that arrived before the pawn spawned.
                    if (o == null) { if (ValidSeat(s) && seats[s].pawn != null && seats[s].pawn.root != null) RefreshStatusVis(s); continue; }
                    // Runs from 0 to 1 over StepTime after the status was set. If StepTime were
                    // 0.4, then 0.2 s after the status was set g would be 0.5.
                    float g = Mathf.Clamp01((t - plStatusT[s, st]) / StepTime);   //  progresso desde que surgiu
                    switch (st)
                    {
                        case 0:     //  casca de gelo cresce ao surgir
                            o.localScale = new Vector3(1f, Mathf.Lerp(0.05f, 1f, g), 1f);
                            if (UnityEngine.Random.value < 0.04f) Fx.Mote(o.position + Vector3.up * UnityEngine.Random.Range(StepTime, 2f) + UnityEngine.Random.insideUnitSphere * 0.6f, Vector3.down * StepTime, Color.white, Hex("8fd8ff"), 0.07f, 0.6f);
                            break;
                        case 1:     //  caveira gira
                            o.localRotation = Quaternion.Euler(0f, t * 120f, 0f);
                            o.localPosition = Vector3.up * Mathf.Sin(t * 2.5f) * 0.12f;
                            if (UnityEngine.Random.value < 0.06f && o.childCount > 0) Fx.Mote(o.GetChild(0).position, Vector3.up * 0.5f, Hex("d8a8ff"), Hex("5a2a8a"), 0.08f, 0.6f);
                            break;
                        case 2: o.localRotation = Quaternion.Euler(0f, -t * 260f, 0f); break;   //  tridente rápido
                        case 3:     //  vínculo: gira e cresce ao surgir
                            o.localRotation = Quaternion.Euler(0f, t * 90f, 0f);
                            o.localScale = Vector3.one * Mathf.Lerp(0.2f, 1f, g);
                            break;
                    }
                }
            }
        }

        //  câmera suave de evento: segue o alvo pedido e volta quando acaba o tempo.
        void CamShot(Vector3 at, float dist, float pitch, float seconds)
        {
            // If the event camera is nearly released, it jumps straight to the new target so the
            // blend starts there instead of sliding from an old shot.
            if (plCamW < 0.05f) { plCamPos = at; plCamDist = dist; plCamPitch = pitch; }   //  evento novo: pula no lugar em vez de arrastar do nada
            plCamWant = at; plCamDistWant = dist; plCamPitchWant = pitch;
            // Each call resets the end time, so back-to-back events extend the shot.
            plCamUntil = Time.time + seconds;
        }
        void UpdatePlusCam(float dt)
        {
            CameraRig rig = CameraRig.I;
            if (rig == null || camPivot == null) return;
            // The shot applies only inside its time window and on the board. It also yields
            // whenever the goal reports a camera override.
            bool want = Time.time < plCamUntil && st == PSt.Board
                && (goal == null || !goal.CameraOverride(out _, out _, out _));           //  gol ganha da câmera
            // The weight rises at 3.5 per second, reaching full in about 0.29 s, and falls at 2
            // per second, releasing in 0.5 s.
            plCamW = Mathf.MoveTowards(plCamW, want ? 1f : 0f, dt * (want ? 3.5f : 2f));  //  0,3s entrar / 0,5s sair
            // Smoothing that does not depend on frame rate. At dt = 1/60, k = 1 - e^(-1/12), which
            // is about 0.080 per frame.
            float k = 1f - Mathf.Exp(-dt * 5f);
            plCamPos = Vector3.Lerp(plCamPos, plCamWant, k);
            plCamDist = Mathf.Lerp(plCamDist, plCamDistWant, k);
            plCamPitch = Mathf.Lerp(plCamPitch, plCamPitchWant, k);
            // The targets keep being smoothed even when the weight is zero, but the rig is left
            // untouched.
            if (plCamW <= 0.001f) return;
            // Smoothstep of the weight: 0.25 becomes 0.156, 0.5 stays 0.5, and 1 gives a full
            // override.
            float w = plCamW * plCamW * (3f - 2f * plCamW);               //  smoothstep na entrada/saída
            camPivot.position = Vector3.Lerp(camPivot.position, plCamPos, w);
            rig.followDist = Mathf.Lerp(rig.followDist, plCamDist, w);
            rig.followPitch = Mathf.Lerp(rig.followPitch, plCamPitch, w);
            camFocus = camPivot.position;
        }

        void PlusTick(float dt)
        {
            if (!gameOn) return;
            // The order matters: the camera is updated last, after the animations and effects that
            // call CamShot in this frame.
            UpdatePlusAnims(dt);
            UpdatePlusStatus();
            UpdatePlusHazards();
            UpdatePlusAim();
            UpdatePlusCam(dt);
        }

        //  ADENDO: status + bombas no snapshot
        void PlusWrite(BinaryWriter w)
        {
            // Writes the seat count, then one byte per seat with status k in bit k. For example,
            // statuses 0 and 2 give 5.
            w.Write((byte)seatCount);
            for (int s = 0; s < seatCount; s++)
            {
                int m = 0;
                for (int k = 0; k < 4; k++) if (plStatus[s, k]) m |= 1 << k;
                w.Write((byte)m);
            }
            EnsurePlusBoard();
            int n = 0;
            // The bomb count is written first because PlusRead needs it before reading the pairs.
            // Each pair is a short space index followed by an owner byte.
            for (int i = 0; i < plBomb.Length; i++) if (plBomb[i] >= 0) n++;
            w.Write((short)n);
            for (int i = 0; i < plBomb.Length; i++)
            { if (plBomb[i] < 0) continue; w.Write((short)i); w.Write((byte)plBomb[i]); }
        }

        void PlusRead(BinaryReader r)
        {
            // The layout must match PlusWrite field for field, or every later read goes out of
            // step.
            int n = r.ReadByte();
            for (int s = 0; s < n; s++)
            {
                int m = r.ReadByte();
                // Bytes for seats from 8 upward are still read to keep the stream aligned, but
                // they are ignored.
                if (s >= 8) continue;
                bool changed = false;
                for (int k = 0; k < 4; k++)
                {
                    bool want = (m & (1 << k)) != 0;
                    if (plStatus[s, k] == want) continue;
                    plStatus[s, k] = want;
                    // A start time is stamped only when a status turns on, which drives the
                    // grow-in in UpdatePlusStatus.
                    if (want) plStatusT[s, k] = Time.time;
                    changed = true;
                }
                if (changed) RefreshStatusVis(s);
            }
            EnsurePlusBoard();
            int c = r.ReadInt16();
            // The old owners are copied first so that only spaces whose owner changed are
            // refreshed. A space missing from the snapshot is cleared to -1.
            int[] prev = (int[])plBomb.Clone();
            for (int i = 0; i < plBomb.Length; i++) plBomb[i] = -1;
            for (int i = 0; i < c; i++)
            {
                int j = r.ReadInt16(), o = r.ReadByte();
                // Indices outside the board are dropped.
                if (j >= 0 && j < plBomb.Length) plBomb[j] = o;
            }
            for (int i = 0; i < plBomb.Length; i++) if (prev[i] != plBomb[i]) RefreshBomb(i);
        }

        //  INPUT: teclas dos slots ou controle; R1/L1 troca, botão norte confirma

        bool PlAiming
        {
            // True only while the local player is being asked with askKind 1, on the board, in
            // seat or space pick mode, with an item in the chosen slot.
            get { return MyAsk && st == PSt.Board && askKind == 1 && (uiPickMode == 1 || uiPickMode == 3)
                    && uiPickSlot >= 0 && uiPickSlot < 3 && seats[mySeat].items[uiPickSlot] >= 0; }
        }

        void PlusChooseSlot(int k)
        {
            // Ignored while askA is 1, for slot numbers outside 0 to 2, and for empty slots.
            if (!MyAsk || askKind != 1 || askA == 1 || k < 0 || k >= 3) return;
            int it = seats[mySeat].items[k];
            if (it < 0) return;
            Sfx.Play(Snd.Click, 0.6f, BlockFall);
            // PlAimAny chooses the flow. Mode 1 picks a seat, item 1 switches to pick mode 2
            // without a default, and mode 2 or higher picks a space. Any other item is sent at
            // once with target 0.
            int mode = PlAimAny(it);
            if (mode == 1) { uiPickMode = 1; uiPickSlot = k; plPick = DefaultSeatPick(it); }
            else if (it == 1) { uiPickMode = 2; uiPickSlot = k; }
            else if (mode >= 2) { uiPickMode = 3; uiPickSlot = k; plPick = DefaultSpacePick(it); }
            else SendInput(1, k, 0);
        }

        //  cursor: primeiro o líder no alcance, senão o 1º lugar válido
        bool SeatPickValid(int it, int t)
        {
            return ValidSeat(t) && t != mySeat && PlSeatInRange(mySeat, t, it);
        }
        /// <summary>
        /// Falls back step by step: the leader in range, then the first valid target, then any
        /// other seat even if out of range. It returns -1 only when no other seat exists.
        /// </summary>
        int DefaultSeatPick(int it)
        {
            int lead = PlLeader(mySeat, it, true);
            if (lead >= 0) return lead;
            for (int t = 0; t < seatCount; t++) if (SeatPickValid(it, t)) return t;
            for (int t = 0; t < seatCount; t++) if (t != mySeat) return t;
            return -1;
        }
        List<int> SpaceCands(int it)
        {
            List<int> c = new List<int>();
            if (!ValidSeat(mySeat)) return c;
            PlEnsureArrays();
            // Fills plD and plD2 from the local seat's space, with the flag false for plD and true
            // for plD2, and then keeps the spaces that PlSpaceValid accepts.
            PlDist(seats[mySeat].space, false, plD);
            PlDist(seats[mySeat].space, true, plD2);
            for (int j = 0; j < spaces.Count; j++)
                if (PlSpaceValid(mySeat, it, j, plD, plD2)) c.Add(j);
            return c;
        }
        int DefaultSpacePick(int it)
        {
            List<int> c = SpaceCands(it);
            if (c.Count == 0) return -1;
            if (it == ItMeteor)
            {   //  casa de alguém no alcance, a mais perto primeiro
                // Scans distances from 1 upward, so the first occupied candidate found is the
                // nearest opponent's space.
                for (int d = 1; d <= PlRange(it); d++)
                    for (int t = 0; t < seatCount; t++)
                        if (t != mySeat && SpaceOk(seats[t].space) && plD[seats[t].space] == d && c.Contains(seats[t].space))
                            return seats[t].space;
            }
            int best = c[0], bv = int.MinValue;
            foreach (int j in c)
            {
                // Blink scores twice plD2 plus the space's value. Other items favour distance 3: a
                // space at 3 scores 0 and a space at 5 scores -2, plus 1 when plD2 is not
                // negative. A strict comparison keeps the earlier candidate on ties.
                int v = it == ItBlink ? plD2[j] * 2 + PlSpaceValue(j)
                                      : -Mathf.Abs(plD[j] - 3) + (plD2[j] >= 0 ? 1 : 0);   //  perto de 3 casas + alcançável
                if (v > bv) { bv = v; best = j; }
            }
            return best;
        }

        /// <summary>
        /// Returns true when this frame's input was consumed.
        /// </summary>
        bool PlusAskKeys()
        {
            if (!MyAsk) return false;
            bool pad = InputUtil.PadActive;
            if (askKind == 4)
            {   //  só joystick: R1/L1 move o cursor entre as 3 vendas; botão norte compra a focada
                if (!pad) return false;
                // R1 wins if both bumpers are pressed in the same frame.
                int dir = InputUtil.PadDown(InputUtil.PadBtn.R1) ? 1 : InputUtil.PadDown(InputUtil.PadBtn.L1) ? -1 : 0;
                if (plShopFocus < 0 || plShopFocus > 2) plShopFocus = 0;
                // Wraps around the three offers: focus 0 with dir -1 gives (0 - 1 + 3) % 3 = 2.
                if (dir != 0) { plShopFocus = (plShopFocus + dir + 3) % 3; Sfx.Play(Snd.Click, 0.45f, 1.3f); return true; }
                if (InputUtil.PadDown(InputUtil.PadBtn.North))
                {
                    // askC packs three 6-bit item ids, so focus 1 reads bits 6 to 11.
                    int it = (askC >> (plShopFocus * 6)) & 63;
                    if (it < ItemKinds && ValidSeat(mySeat) && seats[mySeat].coins >= ItemPrice(it)) { SendInput(4, plShopFocus, 0); return true; }
                    // An offer that cannot be bought plays a reject sound but still counts as
                    // handled.
                    Sfx.Play(Snd.Pluck, 0.6f, 0.7f);
                    return true;
                }
                return false;
            }
            if (askKind != 1) return false;
            if (uiPickMode == 0)
            {
                if (askA == 1) return false;
                for (int k = 0; k < 3; k++) if (InputUtil.KeyDown(SlotKeys[k])) { PlusChooseSlot(k); return true; }
                if (pad)
                {   //  cursor do painel: R1/L1 anda entre slots cheios, botão norte seleciona
                    PSeat me = seats[mySeat];
                    // An out-of-range focus, or one on an emptied slot, moves to the first filled
                    // slot, or to -1 if all slots are empty.
                    if (plFocus < 0 || plFocus >= 3 || me.items[plFocus] < 0)
                    {   //  foco inválido: vai pro 1º slot cheio
                        plFocus = -1;
                        for (int k = 0; k < 3; k++) if (me.items[k] >= 0) { plFocus = k; break; }
                    }
                    int dir = InputUtil.PadDown(InputUtil.PadBtn.R1) ? 1 : InputUtil.PadDown(InputUtil.PadBtn.L1) ? -1 : 0;
                    if (dir != 0 && plFocus >= 0)
                    {   //  próximo slot cheio na direção, em círculo
                        for (int st = 1; st <= 3; st++)
                        {
                            // Adding 6 keeps the index non-negative: focus 0, dir -1 and step 1
                            // give (0 - 1 + 6) % 3 = 2. If only one slot is filled, step 3 lands
                            // back on it.
                            int k = (plFocus + dir * st + 6) % 3;
                            if (me.items[k] >= 0) { plFocus = k; break; }
                        }
                        Sfx.Play(Snd.Click, 0.45f, 1.3f);
                        return true;
                    }
                    if (plFocus >= 0 && InputUtil.PadDown(InputUtil.PadBtn.North)) { PlusChooseSlot(plFocus); return true; }
                }
                return false;
            }
            if (uiPickMode != 1 && uiPickMode != 3) return false;
            //  teclado: A/D (ou setinhas) com borda; joystick: esquerda/direita com borda + bumpers
            float ax = InputUtil.WASD().x;
            // The stick moves the cursor only on the frame it crosses ±0.5, so holding it does not
            // repeat.
            int dir0 = ax < -0.5f && plPrevX >= -0.5f ? -1 : (ax > 0.5f && plPrevX <= 0.5f ? 1 : 0);
            int step = dir0;
            plPrevX = ax;
            if (pad)
            {
                // A bumper press overrides the stick's step.
                if (InputUtil.PadDown(InputUtil.PadBtn.R1)) step = 1;
                else if (InputUtil.PadDown(InputUtil.PadBtn.L1)) step = -1;
            }
            if (step != 0) { PlusCycle(step); return true; }
            if (InputUtil.KeyDown(AVKey.Space) || InputUtil.KeyDown(AVKey.Enter) || (pad && InputUtil.PadDown(InputUtil.PadBtn.North)))
            { PlusConfirm(); return true; }
            return false;
        }

        void PlusCycle(int dir)
        {
            // cam is needed here because candidates are ordered by their screen position.
            if (!PlAiming || cam == null) return;
            int it = seats[mySeat].items[uiPickSlot];
            List<int> c = new List<int>();
            if (uiPickMode == 1)
            { for (int t = 0; t < seatCount; t++) if (SeatPickValid(it, t)) c.Add(t); }
            else c = SpaceCands(it);
            if (c.Count == 0) return;
            List<KeyValuePair<float, int>> list = new List<KeyValuePair<float, int>>();
            foreach (int e in c)
            {
                Vector3 p = uiPickMode == 1 ? PawnChest(e) : SpaceTop(e);
                list.Add(new KeyValuePair<float, int>(cam.WorldToScreenPoint(p).x, e));
            }
            // Sorting by screen x makes left and right follow what the player sees.
            list.Sort((p1, p2) => p1.Key.CompareTo(p2.Key));
            int i = -1;
            for (int k = 0; k < list.Count; k++) if (list[k].Value == plPick) i = k;
            // If the current pick is not among the candidates, the leftmost one is chosen
            // regardless of dir. With 3 candidates and the pick at index 2, dir +1 wraps to 0.
            i = i < 0 ? 0 : (i + dir + list.Count) % list.Count;
            plPick = list[i].Value;
            Sfx.Play(Snd.Click, 0.45f, 1.35f);
        }

        bool PlPickValid()
        {   //  pick inválido não é enviado
            if (!PlAiming) return false;
            int it = seats[mySeat].items[uiPickSlot];
            return uiPickMode == 1 ? SeatPickValid(it, plPick) : PlSpaceOkFor(mySeat, it, plPick);
        }

        void PlusConfirm()
        {
            if (!PlAiming) return;
            // An invalid pick sends nothing; it plays a reject sound and stamps plBadT.
            if (!PlPickValid()) { Sfx.Play(Snd.Pluck, 0.6f, 0.7f); plBadT = Time.unscaledTime; return; }
            Sfx.Play(Snd.Enter, 0.6f, 1.2f);
            SendInput(1, uiPickSlot, plPick);
        }

        //  prévia da mira de um jogador: vale enquanto for renovada a cada 0,2s.
        void PlusPreview(int seat, int it, bool camOk)
        {
            if (it < 0 || it >= ItemKinds || !ValidSeat(seat) || st != PSt.Board) return;
            // Combines seat and item into one key, which stays unique while item ids are below 64.
            int k = seat * 64 + it;
            float now = Time.unscaledTime;
            // The start time restarts when the seat or item changes, or when more than 0.25 s
            // passed since the last refresh.
            if (k != plPrevKey || now - plPrevT > 0.25f) plPrevSince = now;   //  mudou de dono/item ou ficou parada: recomeça
            plPrevKey = k; plPrevIt = it; plPrevSeat = seat; plPrevT = now; plPrevCam = camOk;
        }
        /// <summary>
        /// The preview counts as live only if it was refreshed within the last 0.2 s.
        /// </summary>
        bool PreviewOn { get { return plPrevIt >= 0 && Time.unscaledTime - plPrevT < 0.2f && ValidSeat(plPrevSeat) && st == PSt.Board; } }

        static bool DamageArea(int it)
        { return it == ItMeteor || it == 13 || it == 24 || it == 3; }

        void BuildAim(int it)
        {
            Transform fx = PlFxRoot();
            if (fx == null) return;
            // Destroying the old root also removes the pooled dots under it, which is why dotPool
            // is emptied too.
            if (aimRoot != null) Destroy(aimRoot.gameObject);
            dotPool.Clear();
            aimRoot = VoxelFactory.Pivot(fx, Vector3.zero, "Mira");
            Color c = ItemColor(it), hot = Color.Lerp(c, Color.white, 0.4f);
            aimArrow = VoxelFactory.Pivot(aimRoot, Vector3.zero, "Seta");    //  cursor mirando o destino, flutua na casa
            PlB(aimArrow, 0f, 0.55f, 0f, 0.22f, 0.6f, 0.22f, hot);
            PlB(aimArrow, 0f, 0.12f, 0f, 0.62f, 0.16f, 0.62f, c);
            PlB(aimArrow, 0f, -0.06f, 0f, 0.4f, 0.16f, 0.4f, c);
            PlB(aimArrow, 0f, -0.22f, 0f, 0.18f, 0.16f, 0.18f, hot);
            aimRing = VoxelFactory.Pivot(aimRoot, Vector3.zero, "Anel");     //  círculo do ar: onde o impacto cai
            PlRing(aimRing, Vector3.zero, BlockFall, ItTriple, 0.16f, c);
            PlRing(aimRing, Vector3.zero, 0.75f, ItMeteor, 0.1f, hot);
            // Eight highlight rings are made up front and hidden. They are indexed by seat.
            aimSeat = new Transform[8];                                      //  destaque nos afetados (1 por lugar)
            // For area, target or item 7 aims, each highlight gets four extra markers at 90-degree
            // steps on a radius of 1.05.
            bool many = DamageArea(it) || it == 7 || ItemNeedsTarget(it);
            for (int q = 0; q < 8; q++)
            {
                Transform t = VoxelFactory.Pivot(aimRoot, Vector3.zero, "Afetado" + q);
                PlRing(t, Vector3.zero, 0.85f, ItHook, 0.13f, c);
                if (many)
                {
                    for (int d = 0; d < 4; d++)
                    {
                        float a = d * Mathf.PI * 0.5f;
                        PlB(t, Mathf.Cos(a) * 1.05f, 0.02f, Mathf.Sin(a) * 1.05f, 0.24f, 0.06f, 0.24f, hot);
                    }
                }
                t.gameObject.SetActive(false);
                aimSeat[q] = t;
            }
            aimDots = new Transform[0];
            aimBuiltFor = it;
            plMarkColor = DamageArea(it) ? Hex("ff4a2a") : c;
            plMarkX = DamageArea(it);
            if (areaMarks != null)
                for (int i = 0; i < areaMarks.Length; i++)
                    if (areaMarks[i] != null) { Destroy(areaMarks[i].gameObject); areaMarks[i] = null; }
            // The mark arrays are reallocated when the board's space count differs from their
            // length.
            if (rangeMarks == null || rangeMarks.Length != spaces.Count)
            {
                rangeMarks = new Transform[spaces.Count];
                areaMarks = new Transform[spaces.Count];
            }
        }

        Transform PoolDot(int i)
        {   //  cresce sob demanda
            // Grows the pool by appending until index i exists, so indices must be used from 0
            // upward. Every third dot uses the brighter color.
            while (dotPool.Count <= i)
            {
                Color c = ItemColor(aimBuiltFor), hot = Color.Lerp(c, Color.white, 0.4f);
                dotPool.Add(PlB(aimRoot, 0f, 0f, 0f, 0.13f, 0.13f, 0.13f, dotPool.Count % 3 == 0 ? hot : c));
            }
            return dotPool[i];
        }

        //  pontilhado do ar: 12 pontinhos no arco
        void DotLine(ref int idx, Vector3 a, Vector3 b, float tm, bool ok, float arcK = 0.22f)
        {
            // Arc height is the length times arcK, kept between 0.6 and 5. A length of 10 with the
            // default 0.22 gives 2.2.
            float arc = Mathf.Clamp((b - a).magnitude * arcK, 0.6f, 5f);
            for (int k = 0; k < 12; k++)
            {
                // idx advances by 12 per line, so several lines can share one pool in a single
                // frame.
                Transform d = PoolDot(idx++);
                if (!d.gameObject.activeSelf) d.gameObject.SetActive(true);
                // The offset moves with time so the dots travel from a to b and wrap around. For k
                // = 3 and tm = 1, f = 0.25 + 0.6 = 0.85.
                float f = Mathf.Repeat(k / 12f + tm * 0.6f, 1f);
                d.position = Vector3.Lerp(a, b, f) + Vector3.up * Mathf.Sin(f * Mathf.PI) * arc;
                // Dots are largest at mid-arc: 0.156 when ok at f = 0.5, and 0.078 at the ends. A
                // not-ok line uses the smaller 0.07 base.
                d.localScale = Vector3.one * (ok ? 0.13f : 0.07f) * (0.6f + 0.6f * Mathf.Sin(f * Mathf.PI));
            }
        }
    }
}
