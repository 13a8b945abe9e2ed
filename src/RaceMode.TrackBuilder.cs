/*
 * Handles how runners react to the world (stepping up low ledges, respawning at a checkpoint,
 * taking hits, losing a shield), poses each runner's voxel rig every frame, and builds a race
 * track from code. BuildTrack clears the old track, seeds a fixed random generator per track and
 * resets a build cursor (bp, byaw, bW) before one of three track builders runs. Segment builders
 * such as S_Straight, S_Turn and S_Ramp bake visual boxes into 40-unit chunk buffers, add
 * colliders under colRoot and then call Advance, which adds centerline points and moves the
 * cursor. Geometry is placed through L() relative to the current cursor, so it must be emitted
 * before Advance moves bp. FinalizeTrack then turns the build lists into the pts and checkpoint
 * arrays and the chunk buffers into mesh objects.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex {
public partial class RaceMode : MonoBehaviour, IHallMode {
        // ---------------- Boost leg-out ----------------
        void LedgeAssist(Runner r, Vector3 dir) {
            // Three probes must all pass before the runner is lifted: a low forward ray must hit
            // something, a high forward ray must miss, and a downward ray from 0.8 ahead must land
            // on a fairly flat top (normal.y at least 0.7).
            Vector3 p = r.Pos;
            RaycastHit h;
            if (!RayWorld(p + Vector3.up * 0.3f, dir, 0.75f, out h)) return;          // a wall is in front
            if (RayWorld(p + Vector3.up * 1.35f, dir, 0.85f, out h)) return;          // still tall: a real wall
            if (!RayWorld(p + dir * 0.8f + Vector3.up * 1.45f, Vector3.down, 1.4f, out h) || h.normal.y < 0.7f) return;   // foot at 45deg: ledge top = p.y(foot) + 0.8*tan45 = p.y + 0.8; +0.3 slack
            // Step height is the ledge top minus the foot height plus 0.06 clearance; a top 0.9
            // above the foot gives 0.96. Anything at or below the foot, or higher than 1.2, is
            // ignored.
            float step = h.point.y - p.y + 0.06f;
            if (step <= 0f || step > 1.2f) return;
            // The runner is lifted first and only then nudged forward, so the forward move starts
            // above the lip instead of pushing into the ledge face.
            r.cc.Move(Vector3.up * step);
            r.cc.Move(dir * 0.35f);
            // Downward vertical speed is cleared so the runner does not carry its fall onto the
            // new top; upward speed is kept.
            r.vy = Mathf.Max(r.vy, 0f);
        }
        /// <summary>
        /// Puts the runner back at its current checkpoint r.cp and clears its motion and every
        /// status timer, so it restarts standing still.
        /// </summary>
        void Respawn(Runner r, bool splash) {
            if (r.go == null) return;
            // Splash effects appear only within 60 units of the camera; the sound plays only for
            // the local runner.
            if (splash && Near(r.Pos, 60f)) {
                Fx.Burst(r.Pos + Vector3.up * 0.5f, theme.water, 22, 7f, 0.16f, 0.8f, 12f, 1.2f);
                if (r == me) Sfx.Play(Snd.Splash, 0.7f, 1.1f, 0.06f);
            }
            int ci = Mathf.Clamp(r.cp, 0, Mathf.Max(0, cpCount - 1));
            // Runners spread across the lane by seat: seat % 4 of 0..3 gives offsets of -1.95,
            // -0.65, 0.65 and 1.95 along the checkpoint's right vector, so four runners respawning
            // together do not overlap.
            Vector3 pos = cpPos[ci] + cpRight[ci] * ((r.seat % 4 - 1.5f) * 1.3f) + Vector3.up * 0.15f;
            Teleport(r, pos, cpYaw[ci]);
            r.respawnT = 1f;
            r.hv = Vector3.zero;
            r.vy = 0f;
            r.freezeT = r.stunT = r.slipT = r.slowT = 0f;
            r.wingsT = 0f;
            r.boostT = 0f;
            r.speedT = 0f;
            // Progress and centerline index restart from the checkpoint's point, and the stuck
            // baseline is reset to match so the stuck timer starts over.
            r.ptIdx = cpPt[ci];
            r.progress = pts[cpPt[ci]].d;
            r.centerY = pts[cpPt[ci]].p.y;
            r.stuckT = 0f;
            r.stuckProg = r.progress;
            if (r == me) {
                Toast("CAIU!  voltando ao checkpoint", new Color(0.6f, 0.85f, 1f), 1.2f);
                SnapCameraBehind();
            }
        }
        void HitRunner(Runner r, Vector3 push, float stun) {
            // An active shield takes the whole hit: it pops and grants 0.6 of invulnerability,
            // with no knockback or stun.
            if (r.shieldT > 0f) { PopShield(r); r.invulnT = 0.6f; return; }   // engolfado por uma bolha
            // The horizontal push replaces the current velocity, while vertical speed can only
            // rise; an existing stun is never shortened.
            r.hv = Flat(push);
            r.vy = Mathf.Max(r.vy, push.y);
            r.grounded = false;
            r.jumpedNow = true;
            r.stunT = Mathf.Max(r.stunT, stun);
            // Invulnerability outlasts the stun by 0.5, so a stun of 1 gives 1.5. Any active boost
            // is cancelled.
            r.invulnT = stun + 0.5f;
            r.boostT = 0f;
            if (Near(r.Pos, 50f))
                Fx.Burst(r.Pos + Vector3.up * 1.1f, new Color(1f, 0.95f, 0.7f), 14, 8f, 0.14f, 0.45f, 10f, 0.6f);
            if (r == me) {
                Sfx.Play(Snd.HeavyHit, 0.55f, 1.15f, 0.06f);
                Fx.Shake(0.25f, 0.2f);
            }
        }
        void PopShield(Runner r) {
            r.shieldT = 0f;
            if (Near(r.Pos, 50f))
                Fx.Burst(r.Pos + Vector3.up * 1f, new Color(0.5f, 0.85f, 1f), 18, 7f, 0.14f, 0.5f, 4f, 0.6f);
            if (r == me) {
                Sfx.Play(Snd.Shatter, 0.5f, 1.4f, 0.06f);
                Toast("A BOLHA TE PROTEGEU!", new Color(0.55f, 0.9f, 1f), 1f);
            }
        }
        /// <summary>
        /// Compares squared distances to avoid a square root. With no camera every point counts as
        /// near, so effects still play.
        /// </summary>
        bool Near(Vector3 p, float d) { return cam == null || (cam.transform.position - p).sqrMagnitude < d * d; }

        // ---------------- Animation ----------------
        // Pose the voxel rig from runner state: flags, run cycle by speed, slip, spin, flip.
        void Animate(Runner r, float dt, float t) {
            CharacterModel m = r.m;
            if (m == null || r.vis == null || m.hips == null) return;
            // Flag bit 64 blinks on unscaled time, with a period of 0.1 (half on, half off), so it
            // keeps blinking even when the time scale is zero.
            bool blink = (r.flags & 64) != 0 && Mathf.Repeat(Time.unscaledTime * 10f, 1f) < 0.5f;
            r.SetBlink(blink);
            // Flag bits 2, 1 and 4 show the wings, bubble and ice; SetActive is called only when
            // the shown state differs from the flag.
            if (r.wings != null && r.wings.gameObject.activeSelf != ((r.flags & 2) != 0))
                r.wings.gameObject.SetActive((r.flags & 2) != 0);
            if (r.bubble != null && r.bubble.gameObject.activeSelf != ((r.flags & 1) != 0))
                r.bubble.gameObject.SetActive((r.flags & 1) != 0);
            if (r.ice != null && r.ice.gameObject.activeSelf != ((r.flags & 4) != 0))
                r.ice.gameObject.SetActive((r.flags & 4) != 0);
            if (r.bubble != null && r.bubble.gameObject.activeSelf)
                r.bubble.localRotation = Quaternion.Euler(0f, Time.time * 90f, 0f);

            // Only anim 5 and 11 spin the body: puppets turn at 700°/s from the clock, and other
            // runners use their r.spin value.
            float spinDeg = (r.anim == 5 || r.anim == 11) ? (r.puppet ? Time.time * 700f : r.spin) : 0f;
            r.vis.localRotation = Quaternion.Euler(0f, r.yaw + spinDeg, 0f);

            if (m.root != null) {
                // For anim 10 the root pitches through a full turn driven by flipT: 0.42 gives 0°,
                // 0.21 gives 180° and 0 gives 360°. Puppets use the clock instead.
                Quaternion rp = Quaternion.Euler(-(r.anim == 10
                    ? (r.puppet ? Mathf.Repeat(Time.time * 860f, 360f) : (1f - r.flipT / 0.42f) * 360f) : 0f), 0f, 0f);
                Vector3 pivot = Vector3.up * 0.95f;
                m.root.localRotation = rp;
                // Setting the position to pivot - rp * pivot keeps the point 0.95 above the root
                // fixed, so the rig turns about its middle rather than its feet.
                m.root.localPosition = pivot - rp * pivot;
            }
            if (r.anim == 7) return;                              // slots owns its own legs

            float sp = r.animSpeed;
            // blend rises from 0 to 1 as animSpeed goes from 0 to 9. The phase rate is 4 + 1.05 *
            // speed rad/s, which is 13.45 at speed 9, so the cycle quickens with speed.
            float blend = Mathf.Clamp01(sp / 9f);
            r.runPhase += dt * (4f + sp * 1.05f);

            float s = Mathf.Sin(r.runPhase);
            float now = Time.time;
            // head starts as identity, so poses that do not set it ease the head back to neutral.
            Quaternion legL, legR, armL, armR, torso, head = Quaternion.identity;
            float dy = 0f;
            switch (r.anim) {
                case 1: case 8: {                                    // RUN / PUPSLIDE
                    bool pup = r.anim == 8;
                    // Swing amplitude runs from SlideCap at rest to 60° at full blend. Legs swing
                    // in opposite directions, and in the normal run each arm swings against its
                    // own-side leg.
                    float cyc = Mathf.Lerp(SlideCap, 60f, blend);
                    legL = Quaternion.Euler(s * cyc, 0f, -2f);
                    legR = Quaternion.Euler(-s * cyc, 0f, 2f);
                    if (pup) {
                        armL = Quaternion.Euler(FovBase, 0f, -14f);
                        armR = Quaternion.Euler(FovBase, 0f, 14f);
                        torso = Quaternion.Euler(OrbSpeed, 0f, 0f);
                        head = Quaternion.Euler(-18f, 0f, 0f);
                    } else {
                        armL = Quaternion.Euler(-s * cyc * 1.1f, 0f, -7f);
                        armR = Quaternion.Euler(s * cyc * 1.1f, 0f, 7f);
                        torso = Quaternion.Euler(6f + ResultsWait * blend, s * 6f * blend, 0f);
                        head = Quaternion.Euler(-6f * blend, 0f, 0f);
                    }
                    // The bob uses |cos|, so the hips rise twice per stride cycle, once per
                    // footfall.
                    dy = Mathf.Abs(Mathf.Cos(r.runPhase)) * 0.08f * blend; break;
                }
                case 2:                                              // hurdle: knee up, arm back
                    legL = Quaternion.Euler(-72f, 0f, -4f);
                    legR = Quaternion.Euler(-8f, 0f, 4f);
                    armL = Quaternion.Euler(25f, 0f, -35f);
                    armR = Quaternion.Euler(-168f, 0f, ResultsWait);
                    torso = Quaternion.Euler(-4f, 0f, 0f); break;
                case 3: {                                            // spin: flare arm rotors
                    float sw = Mathf.Sin(now * 15f) * SlideCap;
                    legL = Quaternion.Euler(-28f + sw * GoodLate, 0f, -8f);
                    legR = Quaternion.Euler(-6f - sw * GoodLate, 0f, 8f);
                    armL = Quaternion.Euler(-20f, 0f, -78f + sw);
                    armR = Quaternion.Euler(-20f, 0f, 78f - sw);
                    torso = Quaternion.Euler(4f, 0f, 0f); break;
                }
                case 10:                                             // HEADSPIN (head = center of gravity, shoulders on ground)
                    legL = Quaternion.Euler(-105f, 0f, -6f);         // legs stretched up over head
                    legR = Quaternion.Euler(-105f, 0f, 6f);
                    armL = Quaternion.Euler(-70f, 0f, -20f);          // shoulder flare
                    armR = Quaternion.Euler(-70f, 0f, 20f);
                    torso = Quaternion.Euler(25f, 0f, 0f); break;
                case 4:                                              // face plant: legs kick, arms spread
                    legL = Quaternion.Euler(-38f, 0f, -12f);
                    legR = Quaternion.Euler(SlideCap, 0f, 12f);
                    armL = Quaternion.Euler(-10f, 0f, -82f + Mathf.Sin(now * 4f) * 6f);
                    armR = Quaternion.Euler(-10f, 0f, 82f - Mathf.Sin(now * 4f) * 6f);
                    torso = Quaternion.Euler(-14f, 20f, 0f);
                    head = Quaternion.Euler(0f, -20f, 0f);
                    dy = -0.12f; break;
                case 5: {                                            // muck flail
                    float k = Mathf.Sin(now * SlideCap) * 40f;
                    legL = Quaternion.Euler(-30f + k * 0.5f, 0f, -10f);
                    legR = Quaternion.Euler(-10f - k * 0.5f, 0f, 10f);
                    armL = Quaternion.Euler(-120f + k, 0f, -40f);
                    armR = Quaternion.Euler(-120f - k, 0f, 40f);
                    torso = Quaternion.Euler(-12f, 0f, Mathf.Sin(now * 9f) * 10f); break;
                }
                case 11:                                             // PUPHURDLE (puppet pitfall flail)
                    legL = Quaternion.Euler(-80f, 0f, -12f);
                    legR = Quaternion.Euler(-58f, 0f, 12f);
                    armL = Quaternion.Euler(-150f, 0f, -30f + Mathf.Sin(now * FinalCountdown) * 25f);
                    armR = Quaternion.Euler(-150f, 0f, 30f - Mathf.Sin(now * FinalCountdown) * 25f);
                    torso = Quaternion.Euler(-24f, 0f, 0f);
                    dy = -0.3f; break;
                case 6: {                                            // flip + wings flap
                    float w = Mathf.Sin(now * 6f) * 8f;
                    legL = Quaternion.Euler(FinalCountdown, 0f, -4f);
                    legR = Quaternion.Euler(26f, 0f, 4f);
                    armL = Quaternion.Euler(0f, 0f, -86f + w);
                    armR = Quaternion.Euler(0f, 0f, 86f - w);
                    torso = Quaternion.Euler(28f, 0f, 0f);
                    head = Quaternion.Euler(-24f, 0f, 0f);
                    if (r.wings != null) r.wings.localRotation = Quaternion.Euler(0f, 0f, Mathf.Sin(now * 14f) * ResultsWait);
                    break;
                }
                case 9: {                                            // cop siren top: hands up
                    float bb = Mathf.Abs(Mathf.Sin(now * 6f));
                    legL = Quaternion.Euler(-10f * bb, 0f, -4f);
                    legR = Quaternion.Euler(-10f * bb, 0f, 4f);
                    armL = Quaternion.Euler(-165f, 0f, -18f - 10f * bb);
                    armR = Quaternion.Euler(-165f, 0f, FinalCountdown + 10f * bb);
                    torso = Quaternion.Euler(-6f, 0f, 0f);
                    dy = bb * 0.22f; break;
                }
                default: {
                    float idle = Mathf.Sin(now * 2.2f + r.seat);
                    legL = Quaternion.Euler(0f, 0f, -3f);
                    legR = Quaternion.Euler(0f, 0f, 3f);
                    armL = Quaternion.Euler(idle * 2f, 0f, -7f);
                    armR = Quaternion.Euler(idle * 2f, 0f, 7f);
                    torso = Quaternion.Euler(idle * 1.2f, 0f, 0f);
                    dy = idle * 0.012f; break;
                }
            }
            // A landing lowers the hips by 0.8 per unit of landT; landT 0.2 drops them by 0.16.
            if (r.landT > 0f) dy -= r.landT * 0.8f;

            // This is frame-rate independent smoothing: lk = 1 - e^(-18 dt), which is about 0.26
            // at 60 fps and 0.45 at 30 fps, so limbs reach their pose in about the same time at
            // either rate.
            float lk = 1f - Mathf.Exp(-dt * 18f);
            m.legL.localRotation = Quaternion.Slerp(m.legL.localRotation, legL, lk);
            m.legR.localRotation = Quaternion.Slerp(m.legR.localRotation, legR, lk);
            m.armL.localRotation = Quaternion.Slerp(m.armL.localRotation, armL, lk);
            m.armR.localRotation = Quaternion.Slerp(m.armR.localRotation, armR, lk);
            m.torso.localRotation = Quaternion.Slerp(m.torso.localRotation, torso, lk);
            if (m.head != null) m.head.localRotation = Quaternion.Slerp(m.head.localRotation, head, lk);
            // The hip height is set directly rather than smoothed, so the bob and landing dip
            // respond at once.
            m.hips.localPosition = new Vector3(0, m.hipsY + dy, 0);
        }

        // ---------------- Track builder ----------------
        static Surf SIce { get { return new Surf { kind = 1 }; } }
        static Surf SSlide { get { return new Surf { kind = 2 }; } }
        /// <summary>
        /// The static materials are created once and shared by every track build. When the shaders
        /// are not found in Resources, materials from VoxelFactory are used instead.
        /// </summary>
        static void EnsureTrackMats() {
            if (tLit != null) return;
            Shader ls = Resources.Load<Shader>("RennemexVertexLit");                     // view-space, matches rennemex's light
            Shader gs = Resources.Load<Shader>("RennemexVertexGlow");
            tLit = ls != null ? new Material(ls) : new Material(VoxelFactory.Lit(Color.white));
            tGlow = gs != null ? new Material(gs) : new Material(VoxelFactory.Unlit(Color.white));
        }
        /// <summary>
        /// Setting trackId to -1 makes the next BuildTrack rebuild even for the same id.
        /// </summary>
        void DestroyTrack() {
            if (trackRoot != null) Destroy(trackRoot.gameObject);
            trackRoot = null; colRoot = null;
            surfs.Clear(); platByCol.Clear();
            hazards.Clear(); plats.Clear(); tiles.Clear(); pads.Clear(); belts.Clear(); spinDeco.Clear(); boxSpots.Clear(); chunks.Clear();
            ptBuild.Clear(); cpBuild.Clear(); cpYawBuild.Clear();
            pts = new CP[0]; ptCount = 0; cpCount = 0;
            trackId = -1;
        }
        void BuildTrack(int id) {
            id = Mathf.Clamp(id, 0, 2);
            // Asking for the track that is already built does nothing.
            if (trackId == id && trackRoot != null) return;
            DestroyTrack();
            EnsureTrackMats();
            trackId = id;
            trackRoot = new GameObject("Pista " + TrackName(id)).transform;
            trackRoot.SetParent(root, false);
            colRoot = VoxelFactory.Pivot(trackRoot, Vector3.zero, "Colisao");
            // The seed is fixed per track (id 1 gives 7132), so every Jit and Rnd draw, and so the
            // track's colours and random offsets, comes out the same on each rebuild.
            tr = new System.Random(7001 + id * 131);
            // The build cursor starts at the origin, facing yaw 0, with a lane width of 9.
            bp = Vector3.zero; byaw = 0f; bW = 9f;
            switch (id) {
                case 0: BuildForestTrack(); break;
                case 1: BuildDesertTrack(); break;
                default: BuildIceTrack(); break;
            }
            FinalizeTrack();
            ApplyTrackAtmosphere();
        }

        void FinalizeTrack() {
            // trackLen is the cumulative distance of the last centerline point, which is the full
            // arc length.
            ptCount = ptBuild.Count; pts = ptBuild.ToArray();
            trackLen = ptCount > 0 ? pts[ptCount - 1].d : 0f;
            // minY is the lowest centerline height, or 0 when the track has no points.
            minY = float.MaxValue;
            for (int i = 0; i < ptCount; i++) minY = Mathf.Min(minY, pts[i].p.y);
            if (ptCount == 0) minY = 0f;
            cpCount = cpBuild.Count;
            cpDist = new float[cpCount]; cpPos = new Vector3[cpCount]; cpRight = new Vector3[cpCount]; cpYaw = new float[cpCount]; cpPt = new int[cpCount];
            for (int i = 0; i < cpCount; i++) {
                // Checkpoint indices are clamped into the point range; cpYawBuild is read in step
                // with cpBuild, and cpRight is the right vector of that yaw.
                int idx = Mathf.Clamp(cpBuild[i], 0, Mathf.Max(0, ptCount - 1));
                cpPt[i] = idx;
                cpDist[i] = pts[idx].d;
                cpPos[i] = pts[idx].p;
                cpYaw[i] = cpYawBuild[i];
                cpRight[i] = Quaternion.Euler(0f, cpYaw[i], 0f) * Vector3.right;
            }
            // Chunk buffers become one mesh object each only after all geometry, including the
            // ground below, has been added. They are cleared afterwards so the next build starts
            // empty.
            BuildGroundBelow();
            int ci = 0;
            foreach (KeyValuePair<long, WorldGen.MB> kv in chunks) {
                WorldGen.MakeObject(trackRoot, "Bloco_" + ci++, kv.Value, new WorldGen.MB(), tLit, tGlow, false);
            }
            chunks.Clear();
            BuildBoxes();
            BuildMinimap();
            // Calling this with zero time gives moving track parts their starting pose right after
            // the build.
            UpdateTrackAnim(0f, 0f);
        }
        WorldGen.MB ChunkAt(Vector3 p) {
            // Cells are 40 units. The x cell fills the high 32 bits and the z cell the low 32;
            // casting to uint stops a negative z from filling the x bits with ones. For example,
            // p.x 85 and p.z -10 give cells 2 and -1.
            long key = ((long)Mathf.FloorToInt(p.x / 40f) << 32) ^ (uint)Mathf.FloorToInt(p.z / 40f);
            WorldGen.MB mb;
            if (!chunks.TryGetValue(key, out mb)) chunks[key] = mb = new WorldGen.MB();
            return mb;
        }
        static Color A1(Color c) { c.a = 1f; return c; }                  // flat: no baked AO
        /// <summary>
        /// Scales r, g and b by one random factor in [1-a, 1+a], so hue is kept and alpha is forced
        /// to 1. Each call uses up one random draw, so call order changes later colours.
        /// </summary>
        Color Jit(Color c, float a = 0.06f) {
            float m = 1f + ((float)(tr.NextDouble() * 2 - 1)) * a;
            return new Color(c.r * m, c.g * m, c.b * m, 1f);
        }
        float Rnd(float a, float b) { return Mathf.Lerp(a, b, (float)tr.NextDouble()); }
        // Visual-only voxel: baked once into the chunk mesh. No collider, no object.
        void VBox(Vector3 center, Vector3 size, Quaternion rot, Color col, bool glow = false, bool bottom = false) {
            // VBox leaves out bottom faces by default, while AddBox includes them unless told
            // otherwise.
            AddBox(ChunkAt(center), center, size, rot, col, glow, bottom);
        }
        static void AddBox(WorldGen.MB mb, Vector3 center, Vector3 size, Quaternion rot, Color col, bool glow = false, bool bottom = true) {
            // Faces are built around the origin; only the vertices added from start onward are
            // rotated and moved to center. Normals are rotated only.
            int start = mb.v.Count;
            Vector3 h = size * 0.5f;
            WorldGen.BoxFaces(mb, -h, h, A1(col), glow, bottom);
            for (int i = start; i < mb.v.Count; i++) { mb.v[i] = center + rot * mb.v[i]; mb.n[i] = rot * mb.n[i]; }
        }
        // Collider only (no render): plates, fences, walls.
        BoxCollider CBox(Vector3 center, Vector3 size, Quaternion rot, Surf s = default(Surf)) {
            // Each collider is an empty child of colRoot. A surface entry is recorded only for a
            // nonzero kind, so plain ground needs no lookup entry.
            GameObject o = new GameObject("c");
            o.transform.SetParent(colRoot, false);
            o.transform.SetPositionAndRotation(center, rot);
            BoxCollider c = o.AddComponent<BoxCollider>();
            c.size = size;
            if (s.kind != 0) surfs[c] = s;
            return c;
        }
        void SBox(Vector3 center, Vector3 size, Quaternion rot, Color col, Surf s = default(Surf), bool glow = false) {
            VBox(center, size, rot, col, glow, true);                     // always baked: no dynamic lighting on track
            CBox(center, size, rot, s);
        }
        Transform DynObj(string name, Vector3 pos, Quaternion rot, WorldGen.MB mb) {
            Transform t = new GameObject(name).transform;
            t.SetParent(trackRoot, false);
            t.SetPositionAndRotation(pos, rot);
            // A mesh child is added only when the buffer has vertices; otherwise the object is an
            // empty transform.
            if (mb.v.Count > 0) WorldGen.MakeObject(t, name + "_m", mb, new WorldGen.MB(), tLit, tGlow, false);
            return t;
        }
        // local-space helpers: L(x, y, z), rot relative to track yaw byaw
        Quaternion BRot { get { return Quaternion.Euler(0f, byaw, 0f); } }
        Vector3 BF { get { return BRot * Vector3.forward; } }
        Vector3 BR { get { return BRot * Vector3.right; } }
        /// <summary>
        /// Maps cursor-local coordinates to world space: with bp at (10,0,0) and byaw 90, L(0,0,5)
        /// is (15,0,0).
        /// </summary>
        Vector3 L(float x, float y, float z) { return bp + BRot * new Vector3(x, y, z); }
        float CurD { get { return ptBuild.Count > 0 ? ptBuild[ptBuild.Count - 1].d : 0f; } }
        void AddPoint(Vector3 p, float half, byte fl = 0, float botOff = 0f, float altOff = 0f, short plat = -1) {
            float d = 0f;
            // d is cumulative distance along the centerline, so progress and checkpoint distances
            // compare directly.
            if (ptBuild.Count > 0) { CP prev = ptBuild[ptBuild.Count - 1]; d = prev.d + Vector3.Distance(prev.p, p); }
            ptBuild.Add(new CP { p = p, d = d, half = half, fl = fl, botOff = botOff, altOff = altOff, plat = plat });
        }
        void Advance(float len, float rise, float half, float botOff = 0f, float altOff = 0f, byte fl = 0) {
            // One node per 2 units or less: len 5 gives 3 nodes spaced 5/3 apart. The loop starts
            // at i = 1 because the start point is the previous segment's end, already in the list.
            int steps = Mathf.Max(1, Mathf.CeilToInt(len / 2f));         // centerline nodes every ~2m
            Vector3 a = bp, b = bp + BF * len + Vector3.up * rise;
            for (int i = 1; i <= steps; i++) AddPoint(Vector3.Lerp(a, b, i / (float)steps), half, fl, botOff, altOff, -1);
            bp = b;
        }
        void AdvancePlat(float len, short k) {                          // planted run tagged as a moving island
            // The new points get the platform tag k and a narrow half width of 1.2, unlike normal
            // lanes.
            int st = ptBuild.Count;
            Advance(len, 0f, 1.2f, 0f, 0f, 0);
            for (int i = st; i < ptBuild.Count; i++) { CP c = ptBuild[i]; c.plat = k; ptBuild[i] = c; }
        }
        /// <summary>
        /// The flags are ORed onto the latest point, so earlier flags on it are kept.
        /// </summary>
        void FlagLast(byte fl) { if (ptBuild.Count > 0) { CP c = ptBuild[ptBuild.Count - 1]; c.fl |= fl; ptBuild[ptBuild.Count - 1] = c; } }
        void PlatLast(short plat) { if (ptBuild.Count > 0) { CP c = ptBuild[ptBuild.Count - 1]; c.plat = plat; ptBuild[ptBuild.Count - 1] = c; } }
        /// <summary>
        /// Width 9 gives 3.8 units each side of the centerline; narrow strips never go below 0.5.
        /// </summary>
        float Half(float w) { return Mathf.Max(0.5f, w * 0.5f - 0.7f); }     // runnable half inside the rails
        // track geometry: a bottomless floor strip from local z0..z1
        void Floor(float z0, float z1, float w, Color c, float x = 0f, float yTop = 0f, Surf s = default(Surf), float th = 1.4f) {
            // The slab is centered th/2 below yTop so its top sits at yTop. Two 0.3-wide edge
            // strips lie just above it at both sides.
            Vector3 pos = L(x, yTop - th * 0.5f, (z0 + z1) * 0.5f);
            SBox(pos, new Vector3(w, th, z1 - z0), BRot, c, s);
            float e = 0.3f;
            VBox(L(x - w * 0.5f + e * 0.5f, yTop + 0.03f, (z0 + z1) * 0.5f), new Vector3(e, 0.08f, z1 - z0), BRot, theme.edge, false, false);
            VBox(L(x + w * 0.5f - e * 0.5f, yTop + 0.03f, (z0 + z1) * 0.5f), new Vector3(e, 0.08f, z1 - z0), BRot, theme.edge, false, false);
        }
        void S_Straight(float len, bool deco = true, bool checker = true) {
            float w = bW, seg = 4f;
            // The floor is laid in 4-unit tiles, with the last tile cut to fit. The checker uses
            // the absolute distance CurD + z, so the pattern carries on across segments.
            for (float z = 0f; z < len - 0.01f; z += seg) {
                float z1 = Mathf.Min(len, z + seg);
                bool alt = checker && ((Mathf.FloorToInt((CurD + z) / seg) & 1) == 0);
                Floor(z, z1, w, Jit(alt ? theme.floor : theme.floor2, 0.03f), 0f, 0f, default(Surf), 1.4f);
            }
            if (deco) SideDeco(len, w, 1f);
            // Advance comes last because the floor and decoration above are placed relative to the
            // cursor before it moves.
            Advance(len, 0f, Half(w), 0f, 0f, 0);
        }
        void S_Turn(float deg, float radius) {
            float w = bW;
            // Each piece turns 10° or less. For 90° at radius 12 there are 9 pieces of 10°: the
            // chord is 24 * sin 5° ≈ 2.09, and the outer-arc length is 0.1745 * 16.5 + 0.5 ≈ 3.38,
            // so each strip is 3.38 long.
            int pieces = Mathf.Max(2, Mathf.CeilToInt(Mathf.Abs(deg) / 10f));
            float step = deg / pieces;
            float seg = 2f * radius * Mathf.Sin(Mathf.Abs(step) * 0.5f * Mathf.Deg2Rad);   // chord length
            float outset = Mathf.Abs(step) * Mathf.Deg2Rad * (radius + w * 0.5f) + 0.5f;  // strip covers the outer chord
            for (int i = 0; i < pieces; i++) {
                // Half the turn is applied before the chord and half after, so each strip points
                // along its chord and the cursor ends at the full angle.
                byaw += step * 0.5f;                                     // chord direction = half the step
                Floor(-0.25f, Mathf.Max(seg, outset) - 0.25f, w, Jit(i % 2 == 0 ? theme.floor : theme.floor2, 0.03f), 0f, 0f, default(Surf), 1.4f);
                if (i % 2 == 0) SideDeco(seg, w, 0.5f);                 // prop every other chord
                Advance(seg, 0f, Half(w));
                byaw += step * 0.5f;
            }
        }
        void S_Ramp(float len, float rise, Surf s = default(Surf), bool walls = false, Color? col = null) {
            float w = bW;
            // Pitch is negated so a positive rise tilts the slab upward. For len 8 and rise 6,
            // pitch is about -36.9° and the slab length is slant 10 plus 0.2.
            float pitch = -Mathf.Atan2(rise, len) * Mathf.Rad2Deg;
            Quaternion rot = BRot * Quaternion.Euler(pitch, 0f, 0f);
            float slant = Mathf.Sqrt(len * len + rise * rise);
            Vector3 mid = L(0f, rise * 0.5f, len * 0.5f);
            Color c = col ?? (s.kind == 1 ? theme.accent : s.kind == 2 ? theme.floor2 : theme.floor);
            // The box center sits 0.7 below the slope line along the ramp's own down, so its top
            // runs from the cursor to the raised end.
            SBox(mid - rot * Vector3.up * 0.7f, new Vector3(w, 1.4f, slant + 0.2f), rot, c, s, false);   // bevel under the ramp
            if (s.kind != 0) {                                   // grip strips when the ramp itself is slippery
                // Grip strips begin 2 units in, repeat every 3 and stop 1 short of the far end.
                for (float dz = 2f; dz < slant - 1f; dz += 3f)
                    VBox(mid + rot * new Vector3(0f, 0.02f, dz - slant * 0.5f), new Vector3(w - 1.2f, 0.06f, 0.35f), rot, A1(c * 1.12f), false, false);
            }
            if (walls) {                                                 // side walls along the ramp
                // Walls sit 0.25 beyond each lane edge, tilted with the ramp; without walls the
                // ramp gets side decoration instead.
                foreach (float sgn in new float[] { -1f, 1f }) {
                    Vector3 wp = mid + rot * new Vector3(sgn * (w * 0.5f + 0.25f), 0.5f, 0f);
                    SBox(wp, new Vector3(0.5f, 1.4f, slant + 0.2f), rot, theme.wall, default(Surf), false);
                }
            } else SideDeco(len, w, 0.4f);
            Advance(len, rise, Half(w));
        }
        void S_Slide(float len, float drop, bool iceSlide) {
            // The drop is passed as a negative rise, so the ramp slopes down and always has walls.
            S_Ramp(len, -drop, iceSlide ? SIce : SSlide, true);
        }
        void S_Gap(float len) {
            // Gaps longer than 5.5 flag the last point with 3, shorter ones with 1. No floor is
            // built; the centerline still crosses the gap.
            FlagLast(len > 5.5f ? (byte)3 : (byte)1);                        // checkpoint right before the gap
            WaterBelow(len, bW + 6f);                                    // pool filling the gap (z 0..len)
            Advance(len, 0f, Half(bW));
        }
        void WaterBelow(float len, float w) {                            // pool filling a gap (runner centerline z 0..len)
            // The pool sits 9 below the cursor, is 4 longer than the gap and is drawn as glow.
            VBox(L(0f, -9.0f, len * 0.5f), new Vector3(w, 0.4f, len + 4f), BRot, theme.water, true);
        }
        void S_Spinners(float len, int n, float speed = 120f) {
            float w = bW;
            S_StraightNoAdvance(len, w);
            for (int i = 0; i < n; i++) {
                // Sweepers sit at the centers of n equal slices: len 12 with n 3 gives z 2, 6 and
                // 10. Each one turns the opposite way from the one before, with a staggered
                // starting angle.
                float z = len * (i + 0.5f) / n;
                AddSweeper(L(0f, 0f, z), w * 0.5f - 0.2f, 0.55f, i % 2 == 0 ? speed : -speed, i * 70f + Rnd(0f, 90f), 2);
            }
            SideDeco(len, w, 1f);
            Advance(len, 0f, Half(w));
        }
        void S_StraightNoAdvance(float len, float w) {     // floor only, runner advance handled by caller
            // Unlike S_Straight, the checker here counts tiles from this segment's start, not from
            // track distance.
            for (float z = 0f; z < len - 0.01f; z += 4f) {
                Floor(z, Mathf.Min(len, z + 4f), w, Jit(((int)(z / 4f) & 1) == 0 ? theme.floor : theme.floor2, 0.03f), 0f, 0f, default(Surf), 1.4f);
            }
        }
    }
}
