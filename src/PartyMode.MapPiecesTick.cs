/*
 * Builds a segmented sea-serpent model and, every frame, animates the pieces placed on the party
 * board: monsters, branch obstacles, the sweeping hazard, chests, portals, the star and merchant
 * markers, the lighthouse beam, pawn leaps and the monsters' space marks. UpdateMapPieces is the
 * per-frame entry point; it hands each monster to TickMonster and each obstacle to TickOb, then
 * runs TickSweep and the other pieces inline, and finishes with RefreshMarksPulse. Animations run
 * off shared timers (atkT, animT, sweepAnim, merchantMoveT, chestAnim, leap progress) that this
 * code advances each frame, so an animation starts again when its timer is set back. The remaining
 * helpers answer board queries: whether a fork is blocked, the weather's roll modifier, the timed
 * camera focus, and how weather is pushed to a Background.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Unity.Netcode;
using UnityEngine;

namespace SelvaNex
{
    public partial class PartyMode : MonoBehaviour, IHallMode
    {
        /// <summary>
        /// Creates six body segments plus a head with a hinged jaw under m.root. Every segment is
        /// created at the root origin, and the per-frame code that reads m.segs, such as
        /// TickMonster's kind 5 branch, sets where each one sits.
        /// </summary>
        private void BuildSerpent(MapMon m)
        {
            Color n = Hex("2a8a8a"), c = Hex("d8e8b0"), f = Hex("e85a7a");
            m.segs = new Transform[6];
            for (int i = 0; i < 6; i++)
            {
                var s = VoxelFactory.Pivot(m.root, Vector3.zero, "Segmento");
                // Segments taper toward the tail: segment 0 is 1.1 wide and segment 5 is 1.1 - 5 *
                // 0.08 = 0.7 wide, and the belly and fin boxes scale with w.
                float w = 1.1f - i * 0.08f;
                Cb(s, Vector3.zero, new Vector3(w, w, w * 1.2f), n);
                Cb(s, new Vector3(0, -w * 0.3f, 0.05f), new Vector3(w * 0.8f, w * 0.4f, w), c);
                Cb(s, new Vector3(0, w * 0.6f, 0), new Vector3(0.1f, w * 0.5f, w * 0.7f), f);
                m.segs[i] = s;
            }
            m.head = VoxelFactory.Pivot(m.root, Vector3.zero, "Cabeca");
            Cb(m.head, new Vector3(0, 0, 0.3f), new Vector3(1.1f, 0.8f, 1.3f), n);
            Cb(m.head, new Vector3(-0.3f, 0.3f, 0.75f), new Vector3(0.18f, 0.12f, 0.06f), Hex("ffe06a"), true);
            Cb(m.head, new Vector3(0.3f, 0.3f, 0.75f), new Vector3(0.18f, 0.12f, 0.06f), Hex("ffe06a"), true);
            Cb(m.head, new Vector3(-0.6f, 0.2f, 0.1f), new Vector3(0.1f, 0.6f, 0.5f), f);
            Cb(m.head, new Vector3(0.6f, 0.2f, 0.1f), new Vector3(0.1f, 0.6f, 0.5f), f);
            // The jaw is parented to the head, so it follows head motion, and TickMonster only has
            // to set its local rotation to open it.
            m.jaw = VoxelFactory.Pivot(m.head, new Vector3(0, -0.3f, 0.2f), "Mandibula");
            Cb(m.jaw, new Vector3(0, -0.1f, 0.4f), new Vector3(0.9f, 0.2f, 1f), c);
            // Four teeth run from x = -0.3 to 0.3 in 0.2 steps along the front of the jaw.
            for (int i = 0; i < 4; i++) Cb(m.jaw, new Vector3(-0.3f + i * 0.2f, 0.06f, 0.85f), new Vector3(0.06f, 0.14f, 0.06f), Hex("ffffff"));
        }
        /// <summary>
        /// Per-frame driver for every animated board piece, using Time.time as a shared clock so
        /// that sine-based motions stay in sync across pieces.
        /// </summary>
        private void UpdateMapPieces(float dt)
        {
            // Nothing is animated while no board is built.
            if (boardRoot == null) return;
            float t = Time.time;

            foreach (var m in mapMons) TickMonster(m, dt, t);
            foreach (var o in mapObs) TickOb(o, dt, t);
            TickSweep(dt, t);
            // A chest's timer is read as zero when it has no chestAnim entry, then grows every
            // frame. While chestEmpty holds a positive count the lid opens to -100 degrees over
            // 0.35 s; otherwise it starts open and closes over 0.5 s.
            foreach (var kv in chestT)
            {
                if (kv.Value == null) continue;
                chestAnim.TryGetValue(kv.Key, out float a0);
                a0 += dt;
                chestAnim[kv.Key] = a0;
                bool empty = chestEmpty.TryGetValue(kv.Key, out int c0) && c0 > 0;
                var lid = kv.Value.Find("Tampa");
                float tnorm = empty ? Mathf.Clamp01(a0 / 0.35f) : 1f - Mathf.Clamp01(a0 / 0.5f);
                if (lid != null) lid.localRotation = Quaternion.Euler(-100f * tnorm, 0, 0);
                var glow = kv.Value.Find("Brilho");
                // The glow stays on for a chest that does not count as empty, and for an empty one
                // it goes off once its timer passes 0.8 s.
                if (glow != null) glow.gameObject.SetActive(!empty || a0 < 0.8f);
                // A one-off pop: scale follows a sine bump over the first 0.3 s, peaking at 1.2
                // when a0 = 0.15, then stays at 1.
                kv.Value.localScale = Vector3.one * (1f + (a0 < 0.3f ? Mathf.Sin(a0 / 0.3f * Mathf.PI) * 0.2f : 0));
            }
            for (int i = 0; i < portalT.Count; i++)
            {
                var p = portalT[i];
                if (p == null) continue;
                // Each portal spins about Y at 35 degrees per second, offset 40 degrees per index,
                // and rolls at 90 degrees per second, so neighbouring portals never line up.
                p.rotation = Quaternion.Euler(0, t * 35 + i * 40, 0) * Quaternion.Euler(0, 0, t * 90);
                p.localScale = Vector3.one * (1 + Mathf.Sin(t * 3f + i) * 0.05f);
            }
            if (starT != null)
            {
                // Index 0 and any out-of-range index hide the star, as does a game that is not
                // running.
                bool ss = starAt > 0 && starAt < spaces.Count && gameOn;
                if (starT.gameObject.activeSelf != ss) starT.gameObject.SetActive(ss);
                if (ss)
                {
                    var ph = spaces[starAt].pos + Vector3.up * (3.2f + Mathf.Sin(t * 2.2f) * 0.25f);
                    // The star jumps straight to its target when it is more than 20 units away
                    // (squared distance 400). Otherwise it eases with factor 1 - exp(-4 dt), about
                    // 0.064 at 60 fps, which gives the same approach speed at any frame rate.
                    starT.position = Vector3.Lerp(starT.position, ph, (starT.position - ph).sqrMagnitude > 400 ? 1f : 1f - Mathf.Exp(-dt * 4));
                    var gl = starT.Find("Giro");
                    if (gl != null) gl.localRotation = Quaternion.Euler(0, t * 120f, 0);
                    // A chance of dt * 6 per frame averages about six sparkle motes per second.
                    if (UnityEngine.Random.value < dt * 6f) Fx.Mote(starT.position + UnityEngine.Random.insideUnitSphere * 0.6f, Vector3.down * 0.6f, Hex("fff0a0"), new Color(1f, 0.8f, 0.3f, 0), 0.1f, 1.2f);
                }
            }
            if (merchantT != null)
            {
                bool ms = merchantAt > 0 && merchantAt < spaces.Count && gameOn;
                if (merchantT.gameObject.activeSelf != ms) merchantT.gameObject.SetActive(ms);
                if (ms)
                {
                    var hmp = spaces[merchantAt].pos + Vector3.up * TileTop + new Vector3(0.1f, 0, 0.95f);
                    merchantMoveT += dt;
                    // For the first second after merchantMoveT is reset, the merchant hops from
                    // merchantFrom along an arc that peaks 4 units up at u = 0.5. After that it
                    // sits on the tile with a 0.04-unit bob.
                    if (merchantMoveT < 1f) { float u = Mathf.SmoothStep(0, 1, merchantMoveT); merchantT.position = Vector3.Lerp(merchantFrom, hmp, u) + Vector3.up * Mathf.Sin(u * Mathf.PI) * 4f; }
                    else merchantT.position = hmp + Vector3.up * Mathf.Abs(Mathf.Sin(t * 2f)) * 0.04f;
                    merchantT.rotation = Quaternion.Euler(0, 180f + Mathf.Sin(t * 0.6f) * 15f, 0);
                }
            }
            if (lighthouseBeam != null) lighthouseBeam.rotation = Quaternion.Euler(0, t * 40f, 0);
            // Iterates backwards because finished or orphaned leaps are removed from the list
            // during the loop.
            for (int i = mapLeaps.Count - 1; i >= 0; i--)
            {
                var L = mapLeaps[i];
                if (L.pawn == null || L.pawn.root == null) { mapLeaps.RemoveAt(i); continue; }
                // L.t is normalised progress, so a leap takes L.dur seconds whatever the frame
                // rate.
                L.t += dt / L.dur;
                float u = Mathf.Clamp01(L.t);
                var p = Vector3.Lerp(L.from, L.to, u);
                // Adds a sine hump of height L.h, which is largest at the midpoint and zero at
                // both ends.
                p.y += Mathf.Sin(u * Mathf.PI) * L.h;
                L.pawn.root.position = p;
                L.pawn.FaceTowards(L.to - L.from);
                // On completion the pawn snaps exactly to L.to so overshoot from the last frame
                // never remains, and the landing ring, dust and sound play once before the leap is
                // dropped.
                if (L.t >= 1f)
                {
                    L.pawn.root.position = L.to;
                    Fx.Ring(L.to, 0.6f, Hex("ffffff"), 18, 4, 0.15f, 0.3f, 0.45f);
                    Fx.Burst(L.to + Vector3.up * 0.2f, TStone, 8, 3, 0.12f, 0.4f, 14f, 0.6f);
                    Sfx.Play(Snd.Land, 0.5f, 1f);
                    mapLeaps.RemoveAt(i);
                }
            }
            RefreshMarksPulse(t);
        }
        /// <summary>
        /// Turns a monster toward its current interest and animates it by kind. Interest is the
        /// attack target, then its first marked space, then the pawn of the seat whose turn it is,
        /// then a point just in front of home. An attack runs while atkT &gt;= 0: from 0 to 0.4 s
        /// the wind-up amount rises from 0 to 1, from 0.4 to 0.7 s it holds while the anchor lunges
        /// toward atkTo, and from 0.7 to 1.4 s both return, after which atkT goes back to -1.
        /// </summary>
        private void TickMonster(MapMon m, float dt, float t)
        {
            if (m.root == null)
                return;
            // The per-monster phase keeps monsters of the same kind from moving in lockstep.
            float ph = t + m.phase;
            var place = m.home + Vector3.forward;
            if (m.atkT >= 0f)
                place = m.atkTo;
            else if (m.marks.Count > 0)
                place = spaces[m.marks[0]].pos;
            else if (ValidSeat(turnSeat) && seats[turnSeat].pawn != null)
                place = seats[turnSeat].pawn.root.position;
            var dv = place - m.root.position;
            dv.y = 0;
            // Below 0.1 units of horizontal distance the direction is unreliable, so the previous
            // wanted yaw is kept.
            if (dv.sqrMagnitude > 0.01f)
                m.wantYaw = Mathf.Atan2(dv.x, dv.z) * Mathf.Rad2Deg;
            // Turns at no more than 160 degrees per second instead of snapping to face the target.
            m.yaw = Mathf.MoveTowardsAngle(m.yaw, m.wantYaw, dt * 160f);
            m.root.rotation = Quaternion.Euler(0, m.yaw, 0);
            var focus = m.marks.Count > 0;
            // amt stays -1 when no attack is running, and lean clamps it to 0.
            float amt = -1f;
            var anchor = m.home;
            if (m.atkT >= 0f)
            {
                m.atkT += dt;
                float at = m.atkT;
                if (at < 0.4f) amt = at / 0.4f;
                else if (at < 0.7f)
                {
                    amt = 1f;
                    // The anchor eases toward the point 80% of the way to atkTo. At at = 0.55,
                    // SmoothStep gives 0.5, putting the anchor 40% of the way from home to atkTo.
                    anchor = Vector3.Lerp(m.home, Vector3.Lerp(m.home, m.atkTo, 0.8f), Mathf.SmoothStep(0f, 1f, (at - 0.4f) / 0.3f));
                }
                else if (at < 1.4f)
                {
                    // Wind-down example: at at = 1.05, amt = 1 - 0.35 / 0.7 = 0.5.
                    amt = 1f - (at - 0.7f) / 0.7f;
                    anchor = Vector3.Lerp(Vector3.Lerp(m.home, m.atkTo, 0.8f), m.home, Mathf.SmoothStep(0f, 1f, (at - 0.7f) / 0.7f));
                }
                else
                    m.atkT = -1f;
                // These kinds keep their root at home and show the attack by moving body parts
                // instead.
                if (m.kind == 6 || m.kind == 5 || m.kind == 2 || m.kind == 1)
                    anchor = m.home;
            }
            var lean = Mathf.Max(0f, amt);
            switch (m.kind)
            {
                case 5:
                {
                    // The body rears higher while focused on a mark, and an attack can raise it
                    // further, up to 1.6 at full lean.
                    float rear = focus ? 1f : 0.55f;
                    rear = Mathf.Max(rear, lean * 1.6f);
                    m.root.position = anchor;
                    for (int i = 0; i < m.segs.Length; i++)
                    {
                        // f runs from 0 at the tail to 1 at the head. This needs at least two
                        // segments, since the divisor is segs.Length - 1.
                        float f = (float)i / (m.segs.Length - 1);
                        // Arches the body with the middle segments highest. With six segments,
                        // rear = 1 and i = 2, f = 0.4 and y = sin(0.4 pi) * 2.2 - 0.6, which is
                        // about 1.49.
                        float y = Mathf.Sin(f * Mathf.PI) * 2.2f * rear - 0.6f;
                        // Segments are spread along local z from -2.6 at the tail to 0.6 at the
                        // head, with a travelling side-to-side wave.
                        m.segs[i].localPosition = new Vector3(Mathf.Sin(ph * 1.6f + i * 0.7f) * 0.35f, y + Mathf.Sin(ph * 2f + i) * 0.1f, -2.6f + f * 3.2f);
                        m.segs[i].localRotation = Quaternion.Euler(-Mathf.Cos(f * Mathf.PI) * 40f * rear, 0, 0);
                    }
                    m.head.localPosition = new Vector3(Mathf.Sin(ph * 1.6f) * 0.3f, 1.2f * rear + 0.4f + lean * 1.2f, 1.4f + lean * 1.6f);
                    m.head.localRotation = Quaternion.Euler(10f + lean * 25f - (focus ? 0 : 10f), Mathf.Sin(ph) * 10f, 0);
                    if (m.jaw != null) m.jaw.localRotation = Quaternion.Euler(lean * 40f + (focus ? Mathf.Abs(Mathf.Sin(ph * 3f)) * 8f : 0), 0, 0);
                    if (UnityEngine.Random.value < dt * 3f) Fx.Ring(m.root.position + new Vector3(0, 0.6f, 0), 1.6f, Hex("e8f8ff"), 14, 1.5f, 0f, 0.2f, 0.8f);
                    break;
                }
                case 3:
                {
                    m.root.position = anchor + Vector3.up * (Mathf.Sin(ph * 1.5f) * 0.25f + lean * 0.6f);
                    m.wingL.localRotation = Quaternion.Euler(-30f - lean * 90f + Mathf.Sin(ph * 2f) * 10f, 0, -15f);
                    m.wingR.localRotation = Quaternion.Euler(-30f - lean * 90f + Mathf.Sin(ph * 2f + 1f) * 10f, 0, 15f);
                    for (int i = 0; i < m.segs.Length; i++)
                        m.segs[i].localRotation = Quaternion.Euler(0, ph * 80 + i * 90, 0);
                    if (UnityEngine.Random.value < dt * 5f) Fx.Mote(m.root.position + Vector3.up * UnityEngine.Random.Range(0.3f, 2.4f), new Vector3(0, -0.4f, 0), Hex("dff4ff"), new Color(0.6f, 0.85f, 1f, 0), 0.12f, 1.4f);
                    break;
                }
                case 2:
                case 6:
                {
                    bool stone = m.kind == 6;
                    m.root.position = anchor;
                    // Wings beat fast while focused or attacking, at 8 rad/s scale or 3 for the
                    // stone kind, and otherwise glide with a slow sway around -20 degrees.
                    float fl = focus || lean > 0 ? Mathf.Sin(ph * (stone ? 3f : 8f)) * 40f : Mathf.Sin(ph * 1.2f) * 6f - 20f;
                    m.wingL.localRotation = Quaternion.Euler(0, 0, fl + (focus ? 10f : 0));
                    m.wingR.localRotation = Quaternion.Euler(0, 0, -fl - (focus ? 10f : 0));
                    float lift = stone ? lean * 0.6f : lean * 3f;
                    var bl = m.body.localPosition;
                    // The non-stone kind perches 4.4 units up. The stone kind stays at ground
                    // level with only a small lift.
                    bl.y = (stone ? 0f : 4.4f) + lift + (focus ? Mathf.Abs(Mathf.Sin(ph * 4f)) * 0.15f : 0);
                    if (!stone && m.atkT >= 0.4f && m.atkT < 1.4f)
                    {
                        // During the lunge and return, the body's world position is blended from
                        // its perch toward 1.2 units above atkTo by lean. It is then converted
                        // into root space, so the body leaves the root while the root stays at
                        // home.
                        var world = Vector3.Lerp(m.home + Vector3.up * 4.4f, m.atkTo + Vector3.up * 1.2f, lean);
                        bl = m.root.InverseTransformPoint(world);
                    }
                    m.body.localPosition = bl;
                    m.head.localRotation = Quaternion.Euler(-10f + lean * 30f + Mathf.Sin(ph) * 5f, Mathf.Sin(ph * 0.7f) * 15f, 0);
                    if (m.jaw != null) m.jaw.localRotation = Quaternion.Euler(lean * 35f, 0, 0);
                    if (m.tail != null) m.tail.localRotation = Quaternion.Euler(Mathf.Sin(ph * 1.5f) * 10f, Mathf.Sin(ph) * 20f, 0);
                    if (stone && UnityEngine.Random.value < dt * 2f) Fx.Mote(m.head.position + m.head.forward * 0.8f, Vector3.up * 1.2f, Hex("8a8080"), new Color(0.3f, 0.3f, 0.3f, 0), 0.3f, 1.6f);
                    break;
                }
                case 1:
                {
                    m.root.position = anchor;
                    var bl = m.body.localPosition;
                    bl.y = Mathf.Sin(ph * 2f) * 0.04f + lean * 0.5f;
                    m.body.localPosition = bl;
                    // Same lunge idea: the body travels up to 85% of the way to atkTo along an arc
                    // 1.5 units high at lean 0.5, and snaps back to the root's centre outside the
                    // lunge window.
                    if (m.atkT >= 0.4f && m.atkT < 1.4f)
                        m.body.localPosition = m.root.InverseTransformPoint(Vector3.Lerp(m.home, m.atkTo, lean * 0.85f) + Vector3.up * (Mathf.Sin(lean * Mathf.PI) * 1.5f));
                    else
                        m.body.localPosition = new Vector3(0, bl.y, 0);
                    for (int i = 0; i < m.legs.Length; i++)
                        m.legs[i].localRotation = Quaternion.Euler(Mathf.Sin(ph * (focus ? 10f : 3f) + i * 1.3f) * (focus ? 18f : 6f), m.legs[i].localEulerAngles.y, 0);
                    if (m.jaw != null) m.jaw.localRotation = Quaternion.Euler(Mathf.Abs(Mathf.Sin(ph * 6f)) * 20f, 0, 0);
                    break;
                }
                default:
                {
                    m.root.position = anchor;
                    // dash is 1 only during the lunge and return window (0.4 to 1.4 s), which is
                    // when the legs run.
                    float dash = m.atkT >= 0.4f && m.atkT < 1.4f ? 1f : 0f;
                    for (int i = 0; i < m.legs.Length; i++)
                        m.legs[i].localRotation = Quaternion.Euler(Mathf.Sin(ph * 14f + (i % 2 == 0 ? 0 : 3.14f) + (i < 2 ? 0 : 1.6f)) * 40f * dash, 0, 0);
                    // The backward lean is scaled by (1 - dash), so it shows only during the
                    // wind-up and not during the run.
                    m.body.localRotation = Quaternion.Euler(-lean * 18f * (1f - dash) + Mathf.Sin(ph * 1.8f) * 1.5f, 0, 0);
                    if (m.head != null)
                    {
                        m.head.localRotation = Quaternion.Euler(focus ? -8f + Mathf.Sin(ph * 6f) * 4f : Mathf.Sin(ph * 0.8f) * 6f, Mathf.Sin(ph * 0.5f) * 12f, 0);
                    }
                    if (m.jaw != null) m.jaw.localRotation = Quaternion.Euler(lean * 35f + (focus ? Mathf.Abs(Mathf.Sin(ph * 5f)) * 12f : 0f), 0, 0);
                    if (m.tail != null) m.tail.localRotation = Quaternion.Euler(-20f + Mathf.Sin(ph * (focus ? 9f : 3f)) * 5f, Mathf.Sin(ph * (focus ? 9f : 3f)) * 25f, 0);
                    // Kinds 7 and 4 emit ambient motes at about four per second.
                    if (m.kind == 7 && UnityEngine.Random.value < dt * 4f)
                        Fx.Mote(m.root.position + Vector3.up * 1.4f, Vector3.up * 1.2f, Hex("ffb030"), new Color(1f, 0.3f, 0.1f, 0), 0.1f, 1f);
                    if (m.kind == 4 && UnityEngine.Random.value < dt * 4f)
                        Fx.Mote(m.root.position + Vector3.up * 1.6f, Vector3.up, Hex("e0a0ff"), new Color(0.5f, 0.2f, 0.8f, 0), 0.1f, 1.2f);
                    break;
                }
            }
        }
        /// <summary>
        /// Advances an obstacle's timer and poses it by kind: kind 1 is a barrier that moves over
        /// 0.9 s, kind 2 is a plank bridge that collapses or rebuilds, and kind 3 swings once and
        /// then idles. Other kinds only advance the timer.
        /// </summary>
        private void TickOb(MapOb o, float dt, float t)
        {
            if (o.t == null)
                return;
            o.animT += dt;
            switch (o.kind)
            {
                case 1:
                {
                    float a = Mathf.Clamp01(o.animT / 0.9f);
                    // In state 1 bx eases back to 0, leaving the moving part in its rest pose. In
                    // state 0 it goes to 1, raising it 3.3 units and squashing it to 15% height,
                    // or for theme 4 rotating it from -80 degrees to 0.
                    float bx = o.state == 0 ? a : 1f - a;
                    bx = Mathf.SmoothStep(0, 1, bx);
                    if (boardTheme == 4)
                    {
                        o.moving.localRotation = Quaternion.Euler(-80f * (1f - bx), 0, 0);
                    }
                    else
                    {
                        o.moving.localPosition = new Vector3(0, bx * 3.3f, 0);
                        o.moving.localScale = new Vector3(1f, Mathf.Lerp(1f, 0.15f, bx), 1f);
                    }
                    break;
                }
                case 2:
                {
                    if (o.planks == null)
                        break;
                    for (int i = 0; i < o.planks.Length; i++)
                    {
                        var plank = o.planks[i];
                        if (plank == null)
                            continue;
                        // Planks are staggered 0.06 s apart, so plank 10 starts 0.6 s after plank
                        // 0.
                        float delay = i * 0.06f;
                        float u = Mathf.Clamp01((o.animT - delay) / 0.9f);
                        if (o.state == 1)
                        {
                            // A collapsing plank drops u² * 9 units (9 units by u = 1), drifts
                            // sideways by a fixed per-index amount up to 0.6, and shrinks to
                            // nothing over the last 40% of u.
                            plank.position = o.plankHome[i] + Vector3.down * (u * u * 9f) + new Vector3(Mathf.Sin(i * 3.1f), 0, Mathf.Cos(i * 2.3f)) * u * 0.6f;
                            plank.localScale = Vector3.one * Mathf.Max(0.01f, 1f - Mathf.Clamp01((u - 0.6f) / 0.4f));
                        }
                        else
                        {
                            // A rebuilding plank rises from 3 units below its home and reaches
                            // full scale at u = 2/3, then bobs slightly.
                            plank.position = o.plankHome[i] + Vector3.down * ((1f - Mathf.SmoothStep(0, 1, u)) * 3f) + Vector3.up * Mathf.Sin(t * 1.2f + i * 0.5f) * 0.015f;
                            plank.localScale = Vector3.one * Mathf.Max(0.01f, Mathf.Clamp01(u * 1.5f));
                        }
                    }
                    break;
                }
                case 3:
                {
                    float u = o.animT;
                    // Over the first 1.2 s the part swings out to -110 degrees and back. After
                    // that it sways between -18 and -2 degrees.
                    float ang = u < 1.2f ? Mathf.Sin(Mathf.Clamp01(u / 1.2f) * Mathf.PI) * -110f : Mathf.Sin(t * 1.4f) * 8f - 10f;
                    if (o.moving != null) o.moving.localRotation = Quaternion.Euler(ang, 0, 0);
                    var cb = o.t.Find("Corpo");
                    if (cb != null) cb.localPosition = new Vector3(0, Mathf.Abs(Mathf.Sin(t * 1.4f)) * 0.04f, 0);
                    break;
                }
            }
        }
        /// <summary>
        /// Setting animT to 99 puts every obstacle animation past its end, so the next tick shows
        /// the final pose at once. Setting it to 0 replays the transition.
        /// </summary>
        private void SetObVisual(MapOb o, bool snap) { o.animT = snap ? 99f : 0f; }
        /// <summary>
        /// Drives the sweeping hazard through three states: 0 idle at sweepA, 1 shaking with
        /// warning markers shown, and 2 rolling from sweepA to 4 units past sweepB over 1.4 s.
        /// After 1.6 s in state 2 it returns to state 0.
        /// </summary>
        private void TickSweep(float dt, float t)
        {
            if (sweepT == null)
                return;
            // The spinning model is the first child of sweepT, so sweepT must have at least one
            // child.
            var model = sweepT.GetChild(0);
            sweepAnim += dt;
            var aim = sweepB - sweepA;
            aim.y = 0;
            if (sweepState == 2 && sweepAnim < 1.6f)
            {
                float u = Mathf.Clamp01(sweepAnim / 1.4f);
                var p = Vector3.Lerp(sweepA, sweepB + aim.normalized * 4f, u);
                p.y = Mathf.Lerp(sweepA.y, sweepB.y, u) + (boardTheme == 1 ? 1.2f : 0f);
                sweepT.position = p;
                model.localRotation = Quaternion.Euler(sweepAnim * 540f, 0, 0);
                // Shrinks over the last 15% of travel: at u = 0.925 the scale is 0.5, and it
                // bottoms out at 0.01 instead of zero.
                sweepT.localScale = Vector3.one * (u > 0.85f ? Mathf.Max(0.01f, (1f - u) / 0.15f) : 1f);
                // With a chance of dt * 30, a burst fires every frame once frame time reaches 1/30
                // s. The colour depends on boardTheme.
                if (UnityEngine.Random.value < dt * 30f)
                    Fx.Burst(p + Vector3.up * 0.3f, boardTheme == 2 ? Hex("ffffff") : boardTheme == 4 ? Hex("bfe8ff") : boardTheme == 5 ? Hex("ff8a2a") : boardTheme == 3 ? Hex("c06aff") : Hex("a08060"), 5, 4f, 0.14f, 0.5f, 14f, 0.6f);
            }
            else
            {
                if (sweepState == 2 && sweepAnim >= 1.6f)
                    sweepState = 0;
                // Theme 1 floats the hazard 1.2 units up and spins its model about Z. Other themes
                // rock the model only while in the warning state.
                sweepT.position = sweepA + (sweepState == 1 ? new Vector3(Mathf.Sin(t * 22f) * 0.08f, 0, 0) : Vector3.zero) + (boardTheme == 1 ? Vector3.up * 1.2f : Vector3.zero);
                sweepT.localScale = Vector3.one;
                model.localRotation = boardTheme == 1 ? Quaternion.Euler(0, 0, t * 120f) : Quaternion.Euler(sweepState == 1 ? Mathf.Sin(t * 9f) * 8f : 0, 0, 0);
            }
            for (int i = 0; i < sweepWarn.Count; i++)
            {
                var w = sweepWarn[i];
                if (w == null)
                    continue;
                // Warning markers are visible only in state 1, and SetActive is called only when
                // the visibility changes.
                bool a = sweepState == 1;
                if (w.gameObject.activeSelf != a)
                    w.gameObject.SetActive(a);
                if (a)
                    w.localScale = Vector3.one * (0.92f + Mathf.Abs(Mathf.Sin(t * 5f)) * 0.1f);
            }
        }
        /// <summary>
        /// Matches each monster's mark visuals to its marks list by index. A visual is shown only
        /// when a mark exists at its index and names a space between 1 and spaces.Count - 1; all
        /// others are hidden.
        /// </summary>
        private void RefreshMarks()
        {
            foreach (var m in mapMons)
            {
                for (int i = 0; i < m.markVis.Count; i++)
                {
                    var v = m.markVis[i];
                    if (v == null)
                        continue;
                    bool a = i < m.marks.Count && m.marks[i] > 0 && m.marks[i] < spaces.Count;
                    if (v.gameObject.activeSelf != a)
                        v.gameObject.SetActive(a);
                    if (a)
                        v.position = spaces[m.marks[i]].pos + Vector3.up * (TileTop + 0.04f);
                }
            }
        }
        /// <summary>
        /// Pulses only visible marks: X and Z scale between 0.9 and 1.05 with a sway of up to 10
        /// degrees, offset by index so that marks do not pulse together.
        /// </summary>
        private void RefreshMarksPulse(float t)
        {
            foreach (var m in mapMons)
            {
                for (int i = 0; i < m.markVis.Count && i < m.marks.Count; i++)
                {
                    var v = m.markVis[i];
                    if (v == null || !v.gameObject.activeSelf)
                        continue;
                    float p = 0.9f + Mathf.Abs(Mathf.Sin(t * 4f + i)) * 0.15f;
                    v.localScale = new Vector3(p, 1f, p);
                    v.rotation = Quaternion.Euler(0, Mathf.Sin(t * 1.3f + i) * 10f, 0);
                }
            }
        }
        /// <summary>
        /// Returns the first obstacle whose branch forks at the given space, or null when there is
        /// none.
        /// </summary>
        private MapOb ObAtFork(int space)
        {
            for (int i = 0; i < mapObs.Count; i++)
                if (mapBrs[mapObs[i].br].fork == space)
                    return mapObs[i];
            return null;
        }
        private bool MapBranchBlockedAt(int space)
        {
            var o = ObAtFork(space);
            // Only barriers (kind 1) and plank bridges (kind 2) in state 1 block a branch. Other
            // kinds never block.
            return o != null && (o.kind == 1 || o.kind == 2) && o.state == 1;
        }
        /// <summary>
        /// Weather 1 adds 2 to the roll, weather 5 takes 1 away, and every other weather leaves it
        /// unchanged.
        /// </summary>
        private int MapRollMod(int s)
        {
            if (mapWeather == 1) return 2;
            if (mapWeather == 5) return -1;
            return 0;
        }
        private bool MapCamFocus(out Vector3 at, out float dist)
        {
            at = mapCamPos;
            dist = mapCamDist;
            // The out values are always filled in, but a focus counts only until mapCamUntil and
            // while the phase is Board.
            return Time.time < mapCamUntil && st == PSt.Board;
        }
        /// <summary>
        /// Sets the point and distance that MapCamFocus reports for the next given number of
        /// seconds.
        /// </summary>
        private void MapLook(Vector3 at, float dist, float seconds)
        {
            mapCamPos = at;
            mapCamDist = dist;
            mapCamUntil = Time.time + seconds;
        }
        private void MapWeatherApply(Background bg)
        {
            bool ap = gameOn && (st == PSt.Board || st == PSt.Intro);
            // Weathers 2 and 3 turn on the forced weather effect unless the map definition has its
            // own sky. Weather 3 also sets the second flag.
            bool ar = ap && (mapWeather == 2 || mapWeather == 3) && !mapDef.sky;
            bg.ForceWeather(ar, ap && mapWeather == 3);
            // By operator precedence this is (ap && weather 5) || (theme 2 && ap), so snow appears
            // only while the board or intro is active.
            bg.regionSnow = ap && mapWeather == 5 || boardTheme == 2 && ap ? 1f : 0f;
        }
    }
}
