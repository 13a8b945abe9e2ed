/*
 * Declares the nested data types of the racing mode: vehicle stats and rigs, track node, zone and
 * segment records, rider pose, network snapshot and input structs, and the roaming hazards. Each
 * hazard's Hit tests a rider's position, path distance s and lateral offset at race time t, and
 * reports damage, spin and push. The hazards that also override Pose place their visuals from the
 * same t, so what is drawn matches what hits. NetRegistrar and NetHandler route named network
 * messages into the mode's NetSafe.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.InputSystem;
using Unity.Collections;
using Unity.Netcode;

namespace SelvaNex
{
    /// <summary>
    /// Kart / bike racing mode: riders, tracks with roaming hazards, and online play
    /// over NetGame.
    /// </summary>
    public partial class KartMode : MonoBehaviour, IHallMode
    {
        // =====================================================================
        // Types
        // =====================================================================
        public enum Kind { GrandPrix, Race, TimeTrial, Battle }
        enum St { Menu, Garage, Joining, Race, Results, Podium }

        public class VDef
        {
            public string name, desc;
            public bool moto;
            public int speed, accel, handling, weight;
            public float hp, drift;
            public Color body, glow;
        }

        /// <summary>A vehicle rig: the rider on the seat and the machine around it.</summary>
        class VModel
        {
            public Transform root, body, tilt, rider, wings, bubble, ice, dragon;
            public Transform shadowT;
            /// <summary>
            /// These arrays start empty instead of null, so loops over them need no null check;
            /// wheelBase and renderers have no initializer.
            /// </summary>
            public Transform[] wheels = new Transform[0];
            public Vector3[] wheelBase;
            public Transform[] rings = new Transform[0];
            public Transform wingL, wingR, wingTipL, wingTipR;
            public Vector3[] exhaust = new Vector3[0];
            public Transform[] flames = new Transform[0];
            public CharacterModel m;
            public Transform[] wingCloth = new Transform[0];
            public Renderer[] renderers;
            public bool hidden, moto;
            /// <summary>
            /// Returns early when the state is unchanged. When renderers is null it also leaves
            /// hidden untouched, so the same call made after renderers is set still applies. Null
            /// renderers in the array are skipped.
            /// </summary>
            public void SetHidden(bool h)
            {
                if (h == hidden || renderers == null) return;
                hidden = h;
                foreach (var r in renderers)
                    if (r != null) r.enabled = !h;
            }
        }

        // ---------------- track representation ----------------

        struct KTheme
        {
            public Color road, road2, curb, curb2, under, shoulder, rail, glow, accent, water, ground, fog, tint, rune;
            public float tod, snow, dust;
            public int kind;
        }

        struct TNode
        {
            public Vector3 p;
            public float td, half, bank, sh;
            public byte rails;
            public bool loop;
        }

        struct Zone
        {
            public float a, b;
            public ushort fl;
            public int theme;
        }

        struct RSeg
        {
            public Vector3 c0, c1, r0, r1, u0, u1;
            public float h0, h1, s0, s1;
        }

        struct BranchDef
        {
            public float a, b, side, half;
            public int gate;
            public bool jump;
        }

        struct Bob
        {
            public Transform t;
            public Vector3 p;
            public float amp, speed, phase;
        }

        struct Spot
        {
            public KPath path;
            public float d, lat, power, w;
            public byte kind;
        }

        class KPools : KHazard
        {
            public float[] sAt, lat, rad;
            /// <summary>
            /// Treats each pool as a circle in (path distance, lateral) space. The first pool that
            /// contains the rider hits, with spin 0.7 and no push. Example: a pool at sAt 10, lat
            /// 0, rad 2 and a rider at s 11, l 1 give 1+1=2 ≤ 4, so it hits. The three arrays are
            /// parallel and indexed by k.
            /// </summary>
            public override bool Hit(Vector3 pos, float s, float l, float t,
                                     out float dmg, out float spin, out Vector3 push)
            {
                dmg = 0f; spin = 0f; push = Vector3.zero;
                for (int k = 0; k < sAt.Length; k++)
                {
                    float dsw = s - sAt[k];
                    float dl = l - lat[k];
                    if (dsw * dsw + dl * dl <= rad[k] * rad[k])
                    {
                        dmg = ResultsWait;
                        spin = 0.7f;
                        return true;
                    }
                }
                return false;
            }
        }
        partial class KCrushers : KHazard
        {
            /// <summary>
            /// Tests a box around each crusher: within 2.2 along the path and within half its width
            /// plus 0.6 sideways. For example, wide 4 allows 2.6. It hits only while Lift at time t
            /// is not above RoadThick, then pushes along that crusher's up by 2.
            /// </summary>
            public override bool Hit(Vector3 pos, float s, float lat, float t,
                                     out float dmg, out float spin, out Vector3 push)
            {
                dmg = 0f; spin = 0f; push = Vector3.zero;
                for (int k = 0; k < at.Length; k++)
                {
                    if (Mathf.Abs(s - sAt[k]) > 2.2f) continue;
                    if (Mathf.Abs(lat - this.lat[k]) > wide[k] * 0.5f + 0.6f) continue;
                    if (Lift(k, t) > RoadThick) continue;
                    dmg = 34f;
                    spin = 1.2f;
                    push = up[k] * 2f;
                    return true;
                }
                return false;
            }
        }

        class KGhosts : KHazard
        {
            public float[] sAt, amp, speed, phase;
            public Transform[] vis;
            /// <summary>
            /// Sways each ghost across the road by amp·sin(t·speed+phase), so amp 3 swings between
            /// -3 and +3.
            /// </summary>
            float Lat(int k, float t) { return amp[k] * Mathf.Sin(t * speed[k] + phase[k]); }
            public override void Pose(float t, float rt)
            {
                for (int k = 0; k < vis.Length; k++)
                {
                    if (vis[k] == null) continue;
                    Vector3 fwd, up, right;
                    Vector3 p = km.PathPoint(path, sAt[k], out fwd, out up, out right);
                    // Adds a hover height of 1.4 ± 0.35 driven by rt; adding k offsets the bob so
                    // ghosts do not move in unison.
                    p += right * Lat(k, t) + up * (1.4f + Mathf.Sin(rt * 2.4f + k) * 0.35f);
                    // Cosine has the sign of the sine's slope, so the ghost faces the way it is
                    // currently drifting.
                    float dir = Mathf.Sign(Mathf.Cos(t * speed[k] + phase[k]) + 0.0001f);
                    vis[k].SetPositionAndRotation(p, Quaternion.LookRotation(right * dir, up));
                }
            }
            public override bool Hit(Vector3 pos, float s, float lat, float t,
                                     out float dmg, out float spin, out Vector3 push)
            {
                dmg = 0f; spin = 0f; push = Vector3.zero;
                for (int k = 0; k < sAt.Length; k++)
                {
                    if (Mathf.Abs(s - sAt[k]) > 1.8f) continue;
                    // Compares against Lat at the same t that Pose uses, so the hit follows the
                    // ghost's drawn lateral position; its height is ignored.
                    if (Mathf.Abs(lat - Lat(k, t)) > 1.7f) continue;
                    dmg = GarageTime;
                    spin = 0.9f;
                    return true;
                }
                return false;
            }
        }
        class KCannons : KHazard
        {
            public Vector3[] target, muzzle, up;
            public float[] phase;
            public Transform[] ball, mark;
            public int[] lastCycle;
            const float Period = 4.6f;
            const float Flight = 1.5f;
            /// <summary>
            /// Gives the time within the cannon's 4.6 s cycle, shifted by its phase. The ball flies
            /// for the first 1.5 s, then lands.
            /// </summary>
            float Age(int k, float t) { return Mathf.Repeat(t + phase[k], Period); }
            public override void Pose(float t, float rt)
            {
                for (int k = 0; k < target.Length; k++)
                {
                    float age = Age(k, t);
                    bool flying = age < Flight;
                    if (ball[k] != null)
                    {
                        if (ball[k].gameObject.activeSelf != flying)
                            ball[k].gameObject.SetActive(flying);
                        if (flying)
                        {
                            float u = age / Flight;
                            // Moves in a straight line from muzzle to target plus a sine arc that
                            // peaks 16 units up at mid-flight.
                            Vector3 p = Vector3.Lerp(muzzle[k], target[k], u)
                                      + Vector3.up * (Mathf.Sin(u * Mathf.PI) * 16f);
                            ball[k].position = p;
                            if (Near(p, 70f) && UnityEngine.Random.value < 0.5f)
                                Fx.Mote(p, Vector3.zero, new Color(1f, Drift1, 0.5f),
                                        new Color(0.3f, 0.3f, 0.3f, 0f), 0.35f, 0.5f, -1f);
                        }
                    }
                    if (mark[k] != null)
                    {
                        bool show = flying;
                        if (mark[k].gameObject.activeSelf != show) mark[k].gameObject.SetActive(show);
                        if (show)
                        {
                            // The target marker grows from half to full size during the flight,
                            // with an 8% pulse.
                            float grow = 0.5f + 0.5f * age / Flight;
                            mark[k].localScale = Vector3.one * grow * (1f + 0.08f * Mathf.Sin(rt * 20f));
                        }
                    }
                    // lastCycle remembers which cycle already played its impact, so the burst
                    // fires once in the 1.5–1.7 s window even though Pose runs every frame. With
                    // phase 0 and t 10.75: age 1.55, cycle 2.
                    int cycle = Mathf.FloorToInt((t + phase[k]) / Period);
                    if (age >= Flight && age < 1.7f && cycle != lastCycle[k] && t > 0f)
                    {
                        lastCycle[k] = cycle;
                        if (Near(target[k], 80f))
                        {
                            Fx.Burst(target[k] + up[k] * 0.5f, new Color(1f, 0.6f, 0.25f), 24, ResultsWait,
                                     0.2f, 0.7f, ResultsWait, 0.6f);
                            Fx.Shockwave(target[k], 4f, new Color(1f, ThrowTime, 0.2f), 1f);
                            if (Near(target[k], 35f))
                            {
                                Sfx.Play(Snd.Explosion, 0.5f, 1.1f, 0.06f);
                                Fx.Shake(0.25f, 0.2f);
                            }
                        }
                    }
                    // A muzzle puff may appear in the first 0.08 s of each cycle.
                    if (age < 0.08f && t > 0f && UnityEngine.Random.value < 0.3f && Near(muzzle[k], 70f))
                        Fx.Burst(muzzle[k], new Color(0.9f, 0.9f, 0.9f), 6, 4f, 0.25f, 0.6f, -1f);
                }
            }
            public override bool Hit(Vector3 pos, float s, float lat, float t,
                                     out float dmg, out float spin, out Vector3 push)
            {
                dmg = 0f; spin = 0f; push = Vector3.zero;
                for (int k = 0; k < target.Length; k++)
                {
                    float age = Age(k, t);
                    // Hits only in the 0.22 s after landing, within 4.2 of the target in world
                    // space, not path coordinates. Push is 9 along up plus 6 away from the target.
                    if (age < Flight || age > Flight + 0.22f) continue;
                    Vector3 off = pos - target[k];
                    if (off.sqrMagnitude > 4.2f * 4.2f) continue;
                    dmg = 30f;
                    spin = 1.2f;
                    push = up[k] * 9f + off.normalized * 6f;
                    return true;
                }
                return false;
            }
        }

        /// <summary>A voxel beast that swoops across the road on a fixed cadence,
        /// alternating sides. The rider's hit is computed from the clock.</summary>
        class KDragon : KHazard
        {
            public Transform body, wingL, wingR;
            public float span;
            /// <summary>
            /// Every 7 s the dragon makes a 3.2 s pass along span from s0.
            /// </summary>
            const float Period = 7f, Pass = 3.2f;
            float Age(float t) { return Mathf.Repeat(t, Period); }
            /// <summary>
            /// Alternates the side each period: t 8 gives floor 1, side +1; t 15 gives 2, side -1.
            /// </summary>
            int Side(float t) { return (Mathf.FloorToInt(t / Period) & 1) != 0 ? 1 : -1; }
            public override void Pose(float t, float rt)
            {
                if (body == null) return;
                float age = Age(t);
                // The clamp stops path progress at s0+span once the pass ends; the lines that
                // follow then add climb and cross-road drift.
                float u = Mathf.Clamp01(age / Pass);
                float s = s0 + span * u;
                Vector3 fwd, up, right;
                Vector3 p = km.PathPoint(path, s, out fwd, out up, out right);
                int side = Side(t);
                // The dragon flies over the middle of its half of the road, using the half-width
                // at its current path index.
                float half = path.half[km.IndexAt(path, s)];
                Vector3 lat = right * (side * half * 0.5f) + up * (7f + Mathf.Sin(rt * 2f) * 0.5f);
                // After the pass the body climbs and slides 12 per second back toward the other
                // side.
                if (age > Pass) lat += up * ((age - Pass) * ResultsWait) - right * side * ((age - Pass) * 12f);
                body.SetPositionAndRotation(p + lat, Quaternion.LookRotation(fwd, up));
                float flap = Mathf.Sin(rt * 7f) * 30f;
                if (wingL != null) wingL.localRotation = Quaternion.Euler(0f, 0f, ResultsWait + flap);
                if (wingR != null) wingR.localRotation = Quaternion.Euler(0f, 0f, -10f - flap);
                // Fire falls only during the pass.
                if (age < Pass && Near(p + lat, 90f))
                {
                    for (int k = 0; k < 3; k++)
                        Fx.Mote(p + lat + fwd * 2.4f - up * 0.6f,
                                fwd * 6f - up * 9f + UnityEngine.Random.insideUnitSphere * 3f,
                                new Color(1f, Drift1, 0.4f), new Color(0.75f, 0.2f, 1f, 0f),
                                UnityEngine.Random.Range(0.3f, 0.6f), 0.7f, -2f);
                    // the fire on the road below while it passes overhead
                    Fx.Mote(p + right * (side * half * 0.5f) + up * 0.3f
                                + fwd * UnityEngine.Random.Range(-3f, 1f)
                                + right * UnityEngine.Random.Range(-half * 0.4f, half * 0.4f),
                            up * 3f, new Color(Drift1, 0.4f, 1f), new Color(1f, 0.3f, 0.2f, 0f),
                            0.45f, 0.8f, -1f);
                }
            }
            public override bool Hit(Vector3 pos, float s, float lat, float t,
                                     out float dmg, out float spin, out Vector3 push)
            {
                dmg = 0f; spin = 0f; push = Vector3.zero;
                float age = Age(t);
                // No hits after 3.8 s of each 7 s period.
                if (age > Pass + 0.6f) return false;
                // Only the head passing near the rider hits, and only on that side of the road.
                float fwdOff = s - s0;
                // Adds main.len when s is below s0, so the offset stays forward of s0 after
                // wrapping.
                if (fwdOff < 0f) fwdOff += km.main.len;
                float head = span * Mathf.Clamp01(age / Pass);
                // Hits from 30 behind the head to 1 ahead of it. Example: span 60 and age 1.6 put
                // the head at 30, so offsets 0–31 hit.
                if (fwdOff > head + 1f || fwdOff < head - 30f) return false;
                int side = Side(t);
                // The rider must be at least 0.5 toward the dragon's side: side -1 with lat -2
                // gives 2 and hits; lat 0.2 does not.
                if (lat * side < 0.5f) return false;   // not under this shot
                dmg = 20f;
                spin = 0.9f;
                return true;
            }
        }

        struct SeatInfo
        {
            public int seat, veh, paint, team;
            public string name;
            public ulong owner;
            public bool bot;
            public float skill;
            /// <summary>The rider's character look.</summary>
            public CharacterLook look;
        }

        struct GFrame
        {
            public Vector3 p, f, u;
        }

        // ---------------- per-racer ----------------

        struct RiderPose
        {
            public float steer, lean, t, headYaw, headPitch, throwK;
            public int throwKind;
            public float cheer, flail, boostK, brace, glide;
        }

        // -------- online snapshot layer (over NetGame) --------

        struct Snap
        {
            public double t;
            public Vector3 p, v, f, u;
            public float dist;
            public byte hp, lvl;
            public ushort flags;
        }

        enum NetRole { Off, Host, Client }

        private struct KIn
        {
            public float steer, throttle, pitch;
            public bool drift, driftDown, use, back;
        }

        private struct KHit
        {
            public KPath path;
            public int i;
            public float s, lat, h, half, sh, dist;
            public ushort fl;
            public byte rails, th;
            public Vector3 c, f, up, rt;
        }

        private sealed class NetRegistrar
        {
            public Unity.Netcode.CustomMessagingManager messaging;
            public SelvaNex.KartMode mode;

            /// <summary>
            /// Wraps the handler in a NetHandler that points back at this registrar, and registers
            /// its Handle under the message name. Every message with that name then reaches
            /// mode.NetSafe with the sender id and reader.
            /// </summary>
            internal void Register(
                string
                name,
                System.Action<
                    ulong,
                    System.IO.BinaryReader> handler)
            {
                var entry = new NetHandler();
                { entry.registrar = this; entry.handler = handler; messaging.RegisterNamedMessageHandler(name, entry.Handle); }
            }
        }

        private sealed class NetHandler
        {
            public System.Action<ulong, System.IO.BinaryReader> handler;
            public SelvaNex.KartMode.NetRegistrar registrar;

            internal void Handle(
                ulong s,
                Unity.Netcode.FastBufferReader r)
            {
                // Reads registrar.mode when each message arrives, so mode must be set before then;
                // changing it later redirects handlers that are already registered.
                registrar.mode.NetSafe(handler, s, r);
            }
        }
    }
}
