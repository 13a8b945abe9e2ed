/*
 * Builds the kraken's voxel model and runs the ghost ship sea boss: steering, hull animation,
 * attack choice, three delayed attacks and a single dive. TickGhostShip runs every frame; its
 * state lives on the SeaBoss (cooldowns, orbit angle, yaw, visY, clawUp, and dive, which is -1
 * while surfaced and otherwise counts seconds under water). StartShipDive sets dive to 0, and from
 * the next frame TickGhostShip passes control to TickShipDive until that sets dive back to -1.
 * Each attack draws its telegraph at once and sets its damage to land later through SeaAt.
 */
using UnityEngine;
using System.Collections; using System.Collections.Generic;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        // =================================================================
        // SEA BOSSES — delayed hits all route through SeaAt
        // =================================================================

        void BuildKrakenVis(SeaBoss sb)
        {
            // Every part hangs under this one pivot below sb.vis, so moving or rotating sb.vis
            // moves the whole kraken; the tentacle rigs are also stored in sb.tents.
            var t = VoxelFactory.Pivot(sb.vis, Vector3.zero, "KrakenBody");
            var teal = VoxelFactory.Hex("7a2a4a"); var dark = VoxelFactory.Hex("4e1a32");
            var glow = VoxelFactory.Hex("a8406a"); var pale = VoxelFactory.Hex("e08aa0");
            float h = GalHAz0;
            // W and TH pair up by index as each slab's width and thickness, and the loop runs on
            // W.Length, so TH must stay at least as long as W.
            float[] W = { 10f, 9.6f, 8.8f, 7.6f, 6.2f, 4.4f, GainLife };
            float[] TH = { 3f, 3f, 3f, GainLife, RuneTrigger, StageH, 1.2f };
            for (int i = 0; i < W.Length; i++)
            {
                // Each slab sits 0.75 further back along z than the one before. Because h grows by
                // each thickness at the end of the loop, slab i rests on top of slab i-1: slab 0
                // is centred at GalHAz0 + 1.5 and slab 1 starts at GalHAz0 + 3.
                float z = -i * .75f;
                SeaCube(t, new Vector3(0, h + TH[i] * .5f, z), new Vector3(W[i], TH[i], W[i] * 1.15f), i % 2 == 0 ? teal : Color.Lerp(teal, dark, .35f));
                // patchy glow spots along the body
                if (i > 0 && i < W.Length - 1)
                    for (int k = 0; k < 3; k++)
                    {
                        // Spots are skipped on the first and last slab. The angle shifts by 1.3
                        // rad per slab so the spots don't line up: slab 1 gets angles 1.3, 3.4 and
                        // 5.5 rad.
                        float a = k * 2.1f + i * 1.3f;
                        SeaCube(t, new Vector3(Mathf.Cos(a) * W[i] * .48f, h + TH[i] * .6f, z + Mathf.Sin(a) * W[i] * .55f),
                            new Vector3(NormDmg, RollTime, NormDmg), glow, false);
                    }
                // After the loop, h is the top of the stack, and the horns are placed just below
                // it.
                h += TH[i];
            }
            // horns over the head
            foreach (float s in new float[] { -1f, 1f })
                SeaCube(t, new Vector3(s * 2.4f, h - 1.4f, -5.2f), new Vector3(2.8f, .5f, RuneTrigger), dark)
                    .transform.localRotation = Quaternion.Euler(0, 0, s * 28f);
            // EYES at the bow - big pale sockets + gold pupils
            foreach (float side in new float[] { -1f, 1f })
            {
                // Socket, iris and pupil step forward in z (5.1, 5.35, 5.52), so each layer shows
                // in front of the one behind; if that order changes, parts of the eye are hidden.
                SeaCube(t, new Vector3(side * 3.1f, 3.3f, 5.1f), new Vector3(2.4f, 2f, .6f), dark);
                SeaCube(t, new Vector3(side * 3.1f, 3.3f, 5.35f), new Vector3(1.9f, 1.6f, NarrOut), VoxelFactory.Hex("ffd34d"), true);
                // slit pupil
                SeaCube(t, new Vector3(side * 3.1f, 3.25f, 5.52f), new Vector3(1.5f, .38f, .1f), VoxelFactory.Hex("120810"));
                // heavy brow
                SeaCube(t, new Vector3(side * 3.1f, 4.55f, 5.25f), new Vector3(GainLife, .5f, .9f), dark);
            }
            // the MOUTH
            SeaCube(t, new Vector3(0, .6f, KDrumZ), new Vector3(RuneTrigger, 1.4f, 1f), pale);
            SeaCube(t, new Vector3(0, .2f, 5.9f), new Vector3(1f, RollTime, .6f), VoxelFactory.Hex("2a1020"));
            // glow light in front of the head
            var L = new GameObject("KrakenGlow").AddComponent<Light>(); L.transform.SetParent(t, false);
            // The light is parented with worldPositionStays false, so this position is relative to
            // the body pivot and the glow moves with the kraken.
            L.transform.localPosition = new Vector3(0, 4f, 9f); L.type = LightType.Point; L.range = 22f;
            L.intensity = 1.6f; L.color = VoxelFactory.Hex("ffd37a");
            // TENTACLES: 8 rigs ring the body; each is a yaw-root + jointed segments
            for (int i = 0; i < 8; i++)
            {
                // The half-step offset keeps every tentacle off the forward axis: i = 0 lands at
                // 22.5° and i = 7 at 337.5°.
                float a = (i + .5f) / 8 * Mathf.PI * 2f;
                var dir = new Vector3(Mathf.Sin(a), 0, Mathf.Cos(a));
                // Each root sits KDrumZ out from the centre along its direction and 0.6 below the
                // pivot, yawed to face outward.
                var root = VoxelFactory.Pivot(t, dir * KDrumZ + Vector3.up * -.6f, "Tentacle");
                var yaw = a * Mathf.Rad2Deg;
                root.localRotation = Quaternion.Euler(0, yaw, 0);
                // restYaw keeps the root's starting yaw, and phase (1.37 per tentacle) sets the
                // rigs out of step with each other.
                var tr = new SeaTentacle { yaw = root, restYaw = yaw, phase = i * 1.37f, segs = new Transform[9] };
                var prev = root;
                for (int s = 0; s < tr.segs.Length; s++)
                {
                    // Each segment is a child of the one before it, 2.15 up, so rotating one
                    // segment bends every segment beyond it. The first segment sits on the root's
                    // origin.
                    var p = VoxelFactory.Pivot(prev, s == 0 ? Vector3.zero : new Vector3(0, 2.15f, 0), "Seg");
                    // The radius tapers linearly from 1.9 at s = 0 to NarrIn at s = 8; dividing by
                    // Length - 1 makes the last segment reach NarrIn exactly.
                    float r = Mathf.Lerp(1.9f, NarrIn, s / (float)(tr.segs.Length - 1));
                    // The cube is centred at half the 2.15 spacing but is 2.279 tall, so
                    // neighbouring cubes overlap and leave no gap when the chain bends.
                    SeaCube(p, new Vector3(0, 1.075f, 0), new Vector3(r, 2.279f, r), s % 2 == 0 ? teal : Color.Lerp(teal, dark, NarrOut));
                    SeaCube(p, new Vector3(0, 1.075f, r * .5f), new Vector3(r * .5f, r * .5f, .12f), pale); // sucker side
                    tr.segs[s] = p; prev = p;
                }
                // The tip is attached to the last segment, so it follows the whole bend.
                SeaCube(prev, new Vector3(0, 2.4f, 0), new Vector3(NarrOut, .6f, NarrOut), pale); // tip
                sb.tents.Add(tr);
            }
        }
        /// <summary>
        /// Runs every frame, asleep or awake. Steering happens only while surfaced, the hull
        /// animation always runs, and attacks run only when awake.
        /// </summary>
        void TickGhostShip(SeaBoss sb, float dt, Vector3 pp)
        {
            var tr = sb.f.transform; float now = Time.time;
            // flipCd counts down every frame and limits orbit reversals to one per 4 s, so the
            // ship can't flip back and forth against a wall.
            sb.flipCd -= dt;
            // navigation: orbit centre is home while asleep, the player while awake
            if (sb.dive < 0)
            {
                Vector3 center = sb.awake ? pp : sb.home;
                float R = sb.awake ? 30f : 50f;
                float spd = sb.awake ? sb.def.speed : 4f;
                // Angular speed is linear speed divided by radius, so the goal point moves along
                // the circle at spd units per second: asleep that is 4/50 = 0.08 rad/s.
                sb.orbitAng += sb.orbitDir * spd / R * dt;
                Vector3 goal = center + new Vector3(Mathf.Cos(sb.orbitAng), 0, Mathf.Sin(sb.orbitAng)) * R;
                // This clamps the goal point, not the ship: a goal 200 from home is pulled back to
                // 170 along the same direction.
                Vector3 dg = Combat.Flat(goal - sb.home); // leash around home
                if (dg.magnitude > 170f) goal = sb.home + dg.normalized * 170f;
                Vector3 d = Combat.Flat(goal - tr.position);
                // The 0.5 dead zone stops the ship twitching once it reaches the goal.
                if (d.magnitude > .5f)
                {
                    float want = Mathf.Atan2(d.x, d.z) * Mathf.Rad2Deg;
                    // Heading turns at most 32°/s and the ship always moves along that heading, so
                    // it sweeps wide arcs toward the goal instead of sliding straight to it.
                    sb.yaw = Mathf.MoveTowardsAngle(sb.yaw, want, 32f * dt);
                    var fwd = Quaternion.Euler(0, sb.yaw, 0) * Vector3.forward;
                    // Speed is capped at spd * KPersp and also at 1.2 × the remaining distance, so
                    // the ship slows as it nears the goal.
                    float v = Mathf.Min(spd * KPersp, d.magnitude * 1.2f);
                    var next = tr.position + fwd * v * dt;
                    var ahead = next + fwd * 22f; // look well past the bow, so it never frontal-sticks
                    // The ship moves only if both the next position and a point 22 ahead are deep
                    // water. Otherwise it stays where it is and reverses its orbit direction.
                    if (gen.IsDeep(ahead.x, ahead.z) && gen.IsDeep(next.x, next.z)) tr.position = next;
                    else if (sb.flipCd <= 0) { sb.orbitDir = -sb.orbitDir; sb.flipCd = 4f; } // wall/shallows: reverse
                }
            }
            // visual depth: sinks while diving, rises smoothly back up
            float wantY = sb.dive >= 0 ? -18f : 0f;
            // The model sinks at 9/s while diving and rises at 6/s. After a dive visY starts at
            // -9, so the rise back to 0 takes 1.5 s.
            sb.visY = Mathf.MoveTowards(sb.visY, wantY, (sb.dive >= 0 ? 9f : 6f) * dt);
            float x = tr.position.x, z = tr.position.z;
            var f = Quaternion.Euler(0, sb.yaw, 0) * Vector3.forward;
            float t = now;
            // pitch with the waves + bob/roll, shaking when hit
            float aheadY = SeaH(x + f.x * 15, z + f.z * 15, t);
            float behindY = SeaH(x - f.x * 15, z - f.z * 15, t);
            // Pitch comes from the sea slope over the 30 units between the two samples and is
            // exaggerated sixfold; a dive adds TunnelCeil degrees of nose tilt.
            float pitch = -Mathf.Atan2(aheadY - behindY, 30) * Mathf.Rad2Deg * 6f + (sb.dive >= 0 ? TunnelCeil : 0f);
            // While hitShake is positive, a fast 50 rad/s wobble is added to the slow roll;
            // hitShake keeps counting down below zero, and that does nothing.
            float roll = Mathf.Sin(now * RollTime) * 2.5f + (sb.hitShake > 0f ? Mathf.Sin(now * 50) * 1.2f : 0f);
            sb.hitShake -= dt;
            // Model height is 9 plus the dive offset, plus the average of the two sea samples,
            // plus a small slow bob.
            sb.vis.localPosition = new Vector3(0f, 9f + sb.visY + (aheadY + behindY) * .5f + Mathf.Sin(now * .9f) * .2f, 0f);
            sb.vis.localRotation = Quaternion.Euler(pitch, sb.yaw, roll);
            sb.f.facing = f;
            if (sb.captain != null)
            {
                var aim = Combat.Flat(pp - sb.captain.position);
                float want = aim.sqrMagnitude > .1f ? Mathf.Atan2(aim.x, aim.z) * Mathf.Rad2Deg : sb.yaw;
                // DeltaAngle turns the world bearing to the player into an angle relative to the
                // hull, since this rotation is local. When the player is almost on top of the
                // captain, want equals yaw and the captain faces forward. The clamped dt × 3 gives
                // a frame-rate-tolerant ease.
                sb.captain.localRotation = Quaternion.Slerp(sb.captain.localRotation, Quaternion.Euler(0, Mathf.DeltaAngle(sb.yaw, want), 0), Mathf.Clamp01(dt * 3f));
            }
            for (int i = 0; i < sb.beard.Count; i++) sb.beard[i].localRotation = Quaternion.Euler(Mathf.Sin(t * 2.4f + i) * AltarTopR, 0, Mathf.Sin(t * 1.9f + i * 1.7f) * TunnelCeil);
            // the claw gestures: brief raise at the start of a cast
            sb.clawUp = Mathf.MoveTowards(sb.clawUp, 0f, dt * .8f);
            // The claw stays fully raised while clawUp is at least 0.5. From DavyCurse's 1.2 it
            // holds at -150° for 0.875 s, then lowers over 0.625 s.
            if (sb.claw != null) sb.claw.localRotation = Quaternion.Euler(-150f * Mathf.Clamp01(sb.clawUp * 2f), 0, 0);
            // ambience: teal fog motes drifting up along the hull
            sb.fogT -= dt;
            if (sb.fogT <= 0f)
            {
                // Resetting to 0.1 gives about ten motes a second, and never more than one per
                // frame.
                sb.fogT = .1f;
                using (NetSync.Local()) // cosmetic only, local
                {
                    // Picks one hull side at random, 5 out from the centre line, for the mote to
                    // start from and drift toward.
                    var side = Vector3.Cross(Vector3.up, f) * (Random.value < .5f ? -5f : 5f);
                    Fx.Mote(SeaY(tr.position, .4f) + f * Random.Range(-16f, FarCell) + side,
                        Vector3.up * Random.Range(.4f, 1.2f) + side * .1f,
                        new Color(.43f, 1f, .75f, NarrIn), new Color(.43f, 1f, .75f, 0), Random.Range(.8f, 1.6f), GainLife, 0f);
                }
            }
            // A sleeping ship only steers and animates; cooldowns don't tick.
            if (!sb.awake) return;
            // while submerged the dive drives everything
            if (sb.dive >= 0) { TickShipDive(sb, dt, pp); return; }
            float hp = sb.f.HpFrac;
            // divesDone makes this fire only once. The early return means the cooldowns don't tick
            // on the frame the dive starts.
            if (sb.divesDone == 0 && hp < .5f) { StartShipDive(sb); return; }
            // Cooldowns tick only while awake and surfaced, so they are frozen for the whole dive.
            sb.atkCd -= dt; sb.specialCd -= dt; sb.callCd -= dt;
            if (sb.atkCd > 0) return;
            // CALCULATED, PER-ATTACK windows (not a fixed gap): a fight ISN'T a
            // constant threat - every beat is a fair exchange with a REASON to stop,
            // exactly the rhythm of the classic boss ladder. The gaps are the gameplay;
            // raw DPS has no say in them.
            bool frenzy = hp < .5f;
            Vector3 right = Vector3.Cross(Vector3.up, f);
            Vector3 toP = Combat.Flat(pp - tr.position).normalized;
            // The dot with right is the sine of the player's bearing off the bow, so above 0.55
            // means about 33° to 147° off the bow on either side.
            bool gun = Mathf.Abs(Vector3.Dot(right, toP)) > .55f;
            // Priority: in frenzy the kraken call comes first, then a 40% roll for the curse, then
            // a broadside if the player is abeam; otherwise the check runs again after 0.4 s.
            if (frenzy && sb.callCd <= 0f)
            {   // the frenzy signature: tentacles burst from telegraphed circles
                sb.callCd = 15f; sb.atkCd = 3f; DavyCallKraken(sb, pp); return;
            }
            if (sb.specialCd <= 0f && Random.value < .4f)
            {   // the OTHER signature: a curse circle centred on you
                sb.specialCd = 9f; sb.atkCd = GainLife; DavyCurse(sb, pp); return;
            }
            if (gun)
            {   // player is abeam: broadside lanes
                sb.atkCd = frenzy ? GalHoldY : 4.4f;
                GhostBroadside(sb, pp, frenzy ? 7 : 5);
                return;
            }
            sb.atkCd = .4f; // closing / between beats - seamless stream
        }
        // S1: telegraphed lanes across the water - each shell waits its turn (staggered)
        void GhostBroadside(SeaBoss sb, Vector3 pp, int lanes)
        {
            var tr = sb.f.transform;
            var f = Quaternion.Euler(0, sb.yaw, 0) * Vector3.forward;
            var side = Vector3.Cross(Vector3.up, f);
            // Chooses the hull side facing the player; if the player is exactly on the centre
            // line, it picks the +1 side.
            float s = Vector3.Dot(side, Combat.Flat(pp - tr.position)) >= 0 ? 1f : -1f;
            // A single set is handed to every lane's SeaLineHit, so all lanes of one broadside
            // share it.
            var once = new HashSet<Fighter>();
            var g = sb.def.fx;
            Fx.Text("Bordada!", tr.position + Vector3.up * 22, g, 1.4f, 1.3f);
            for (int k = 0; k < lanes; k++)
            {
                // Spreads lanes evenly along the hull from -11 to 11, and the lanes == 1 case
                // avoids dividing by zero: five lanes give -11, -5.5, 0, 5.5, 11.
                float w = Mathf.Lerp(-11f, 11f, lanes == 1 ? .5f : k / (float)(lanes - 1));
                var from = SeaY(tr.position + f * w + side * s * 5.2f, AltarStepRise); // off the side of the hull
                // Each lane aims at the player shifted by 0.4 of its own hull offset, so the lanes
                // fan across the player's spot instead of meeting there: w = 11 aims 4.4 ahead
                // along f.
                var d = Combat.Flat(pp + f * (w * .4f) - from);
                // The line overshoots the aim point by 9, so stepping just past it is not enough
                // to dodge.
                float len = d.magnitude + 9f;
                var dir = d.normalized;
                // Lane k fires 0.09 s after lane k-1, from 1.6 s on; the same t sets the
                // telegraph's length and the hit time, so they match.
                float t = 1.6f + k * .09f;
                Telegraph.Line(from, dir, len, GainLife, t, Telegraph.Danger, sb.f);
                // from, dir, len and t are declared inside the loop, so each lambda keeps its own
                // lane's values.
                SeaAt(sb, t, () =>
                {
                    var o = from + Vector3.up * 1.6f;
                    Fx.Burst(o, VoxelFactory.Hex("5a6a64"), 12, 5f, .35f, NormDmg, -1f, .6f);
                    Fx.Sparks(o, dir, g, 8, TunnelCeil, .4f, AltarStepRise);
                    Fx.Mote(o, dir * CpEventR, g, VoxelFactory.Hex("2a3a3a"), .55f, len / CpEventR, 0f);
                    SeaLineHit(sb, from, dir, len, GainLife, sb.def.dmg * .8f, g, once, NarrIn);
                    SeaSplash(from + dir * len, .8f, VoxelFactory.Hex("bfeaff"));
                    Sfx.Play(Snd.Explosion, .55f, Random.Range(.6f, .8f));
                });
            }
            // A single shake when the first lane fires.
            SeaAt(sb, 1.6f, () => Fx.Shake(.35f, NarrOut));
        }
        // the curse: a circle under the player, then a burst
        void DavyCurse(SeaBoss sb, Vector3 pp)
        {
            sb.clawUp = 1.2f; // the claw wind-up
            // The circle is fixed where the player stood when the curse was cast; the 1.9 s
            // telegraph equals the SeaAt delay, so leaving the circle before then dodges the
            // curse.
            var center = SeaY(pp, AltarStepRise);
            var g = sb.def.fx;
            Telegraph.Circle(center, 8f, 1.9f, g, sb.f);
            if (sb.captain != null) Fx.Text("Sua alma pertence ao mar!", sb.captain.position + Vector3.up * 8, g, 1.2f, StageH);
            Sfx.Play(Snd.Rune, .9f, .5f);
            SeaAt(sb, 1.9f, () =>
            {
                // Flashes the screen only if SeaRadial returns a nonzero value.
                int h = SeaRadial(sb, center, 8f, sb.def.dmg * 1.2f, g);
                Fx.Burst(center + Vector3.up * .5f, g, 34, 8f, AltarStepRise, 1f, -2f, 1.2f, Color.white);
                Fx.Ring(center, .5f, g, 36, 9f, .15f, .35f, .6f);
                // motes rising across the circle
                for (int i = 0; i < 16; i++)
                {
                    var p = center + new Vector3(Random.Range(-8f, 8f) * RollTime, 0, Random.Range(-8f, 8f) * RollTime);
                    Fx.Mote(p, Vector3.up * Random.Range(3f, 7f), g, new Color(.4f, 1f, RollTime, 0), .4f, 1.3f, -1f);
                }
                Sfx.Play(Snd.UltBoom, RollTime, .8f);
                if (h > 0) Fx.Flash(g, .22f);
            });
        }
        /// <summary>"Tentáculos do Abismo": three telegraphed circles around the player;
        /// each one bursts with damage, a splash and a rising tentacle.</summary>
        void DavyCallKraken(SeaBoss sb, Vector3 pp)
        {
            sb.clawUp = 1.4f;
            var g = sb.def.fx;
            Fx.Banner("TENTÁCULOS DO ABISMO!", "tentáculos vão sair do mar  •  saia dos círculos", g, RuneTrigger);
            Sfx.Play(Snd.Gong, 1f, .5f);
            for (int i = 0; i < 3; i++)
            {
                // The first circle is always under the player; the other two land at random within
                // ±9 on each axis around them.
                var c = SeaY(i == 0 ? pp : pp + new Vector3(Random.Range(-9f, 9f), 0, Random.Range(-9f, 9f)), AltarStepRise);
                // Each circle bursts NarrOut seconds after the one before, and each telegraph
                // lasts until its own burst.
                float t = KPersp + i * NarrOut;
                Telegraph.Circle(c, 5f, t, Telegraph.Heavy, sb.f);
                // p is a copy made inside the loop, so each delayed burst uses its own circle.
                var p = c;
                SeaAt(sb, t, () =>
                {
                    SeaRadial(sb, p, 5f, sb.def.dmg * NormDmg, VoxelFactory.Hex("ff6a9a"));
                    SeaSplash(p, 1.6f, VoxelFactory.Hex("8ad0f0"));
                    StartCoroutine(TentacleBurst(p));
                    Sfx.Play(Snd.WallSlam, .8f, RollTime);
                    Fx.Shake(NarrIn, NarrOut);
                });
            }
        }
        /// <summary>A tentacle erupting from beneath the water: a tapered voxel coil that
        /// rises, holds, and sinks back. Visual only (the telegraph circle is the threat).</summary>
        System.Collections.IEnumerator TentacleBurst(Vector3 p)
        {
            // Starts 14 below the sea surface, under the shared root rather than under the boss.
            var tent = VoxelFactory.Pivot(root, SeaY(p, -14f), "TentacleBurst");
            tent.rotation = Quaternion.Euler(0, Random.Range(0f, 360f), 0);
            var teal = VoxelFactory.Hex("5a2a4a");
            var pale = VoxelFactory.Hex("e08aa0");
            var segs = new Transform[8];
            var prev = tent;
            for (int i = 0; i < segs.Length; i++)
            {
                var s = VoxelFactory.Pivot(prev, i == 0 ? Vector3.zero : new Vector3(0, 1.9f, 0), "Seg");
                // i / 7 equals i / (Length - 1), so the radius tapers from 1.6 at the base to
                // exactly 0.4 at the top.
                float r = Mathf.Lerp(1.6f, .4f, i / 7f);
                // At 2.014, each cube is taller than the 1.9 spacing, so segments overlap and hide
                // seams.
                SeaCube(s, new Vector3(0, .95f, 0), new Vector3(r, 2.014f, r), teal);
                SeaCube(s, new Vector3(0, .95f, r * .5f), new Vector3(r * .5f, r * .5f, .1f), pale);
                segs[i] = s; prev = s;
            }
            float age = 0, ph = Random.value * 10f;
            // Lasts 2.4 s: rises over the first 0.3 s, holds until 1.6 s, then sinks over the last
            // 0.8 s as rise goes from 1 down to 0.
            while (age < 2.4f)
            {
                // Unity's null check catches a pivot destroyed from elsewhere and ends the
                // coroutine before any destroyed transform is touched.
                if (tent == null) yield break;
                age += Time.deltaTime;
                // rise to the surface, hold, sink
                float rise = age < .3f ? age / .3f : (age > 1.6f ? 1f - (age - 1.6f) / .8f : 1f);
                tent.position = SeaY(p, Mathf.Lerp(-14f, -1f, Mathf.Clamp01(rise)));
                for (int i = 0; i < segs.Length; i++)
                    segs[i].localRotation = Quaternion.Euler(
                        (i == 0 ? 6f : 10f) + Mathf.Sin(Time.time * 4f + i * .8f + ph) * 12f,
                        0, Mathf.Sin(Time.time * 3f + i) * 6f);
                yield return null;
            }
            // Checked again because the object may have been destroyed during the last frame.
            if (tent != null) Destroy(tent.gameObject);
        }
        // DIVE: the ship goes under once at 50% HP, invulnerable while submerged,
        // and resurfaces on the far side of the player.
        void StartShipDive(SeaBoss sb)
        {
            // Setting dive to 0 sends TickGhostShip into the dive branch from the next frame;
            // counting divesDone stops the 50% trigger from firing again.
            sb.dive = 0f; sb.divesDone++;
            Fx.Banner("O NAVIO FANTASMA MERGULHOU", "ele vai voltar do fundo do mar...", sb.def.fx, RuneTrigger);
            Sfx.Play(Snd.Creak, 1f, .5f);
            SeaSplash(sb.f.transform.position, 2.5f, VoxelFactory.Hex("8ad0f0"));
        }

        void TickShipDive(SeaBoss sb, float dt, Vector3 pp)
        {
            // Comparing the old and new time catches the frame that crosses 2.4 s, so the ship
            // relocates only once.
            float age0 = sb.dive;
            sb.dive += dt;
            // Invulnerability is set again every frame, so it lasts the whole dive and ends only
            // where resurfacing sets it to 0.
            sb.f.invuln = .5f; // no damage while submerged
            if (age0 < 2.4f && sb.dive >= 2.4f)
            {   // move to the far side of the player
                var tr = sb.f.transform;
                var away = Combat.Flat(tr.position - pp);
                // atan2(z, x) is the ship's angle as seen from the player; adding π points to the
                // opposite side.
                float ang = Mathf.Atan2(away.z, away.x) + Mathf.PI;
                for (int k = 0; k < 10; k++)
                {
                    // Candidates alternate around that angle, moving further out each time: ang,
                    // ang - NarrOut, ang + 2·NarrOut, ang - 3·NarrOut, and so on.
                    float a = ang + (k % 2 == 0 ? 1f : -1f) * k * NarrOut;
                    var p = pp + new Vector3(Mathf.Cos(a), 0, Mathf.Sin(a)) * 32f;
                    // only where the water is deep all around; if no candidate fits, it stays put
                    if (gen.IsDeep(p.x, p.z) && gen.IsDeep(p.x + TunnelCeil, p.z) && gen.IsDeep(p.x - TunnelCeil, p.z) && gen.IsDeep(p.x, p.z + TunnelCeil) && gen.IsDeep(p.x, p.z - TunnelCeil))
                    { tr.position = new Vector3(p.x, tr.position.y, p.z); sb.orbitAng = a;
                      // orbitAng is set so the orbit carries on from this spot. The yaw is the
                      // orbit's tangent, (-sin a, cos a) × orbitDir, written as a compass heading.
                      sb.yaw = Mathf.Atan2(-Mathf.Sin(a) * sb.orbitDir, Mathf.Cos(a) * sb.orbitDir) * Mathf.Rad2Deg; break; }
                }
            }
            if (sb.dive >= RippleSpeed)
            {
                // dive = -1 marks the ship as surfaced; visY starts at -9 so the model rises the
                // rest of the way over 1.5 s.
                sb.dive = -1f; sb.visY = -9f;
                sb.f.invuln = 0f;
                SeaSplash(sb.f.transform.position, 3.5f, sb.def.fx);
                Fx.Flash(sb.def.fx, NarrOut);
                Fx.Shake(.9f, .6f);
                Sfx.Play(Snd.UltBoom, 1f, .6f);
                Fx.Banner("MORVAAL VOLTOU", "agora com o dobro de canhões", sb.def.fx, 2f);
                // Nothing is thrown for 1.5 s after the ship resurfaces.
                sb.atkCd = 1.5f; // gap to look up and react
            }
        }
    }
}
