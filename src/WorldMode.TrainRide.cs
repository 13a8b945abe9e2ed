/*
 * Handles riding the sky trains: it seats and unseats the player, plays a full-screen warp
 * overlay, draws rails, stations and trains on the map, and builds each train's glowing wake and
 * night-glow meshes. TrainSit stores the ride indices (rideTrain, rideCar, rideSeat), and
 * TrainStand reads them back to put the player beside that seat. TrainWarp sets trainWarpT, and
 * DrawTrainWarp turns it into progress on each GUI pass. UpdateTrainRibbon keeps a 112-slot ring
 * buffer of waypoints per TrainSet and rebuilds the ribbon mesh from it on every call, using
 * shared scratch arrays and lists. The trail material, the night material and the night-glow
 * meshes are each built once on first request and then reused.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using Unity.Services.Authentication;
using Unity.Services.Core;
using Unity.Services.Multiplayer;
using Unity.Services.Leaderboards;
using Unity.Services.Leaderboards.Models;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UIElements;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        // seat the player in a carriage: frozen, collider off, facing the car's heading
        void TrainSit(int k, int car, int seat)
        {
            // A negative train index, or no trains or player yet, leaves the ride state untouched.
            if (k < 0 || trains == null || player == null) return;
            onTrain = true; rideTrain = k; rideCar = car; rideSeat = seat; trainSitFrame = Time.frameCount;
            player.frozen = true; player.sitting = true; player.sitHeight = TrSitHeight;
            // The character controller is switched off before the position is written directly.
            // TrainStand turns it back on only after placing the player.
            player.cc.enabled = false;
            Transform t = trains[k].cars[car];
            // The seat position is the TrSeats offset pushed along the car's local z by TrSitBack.
            // It is then converted through the car transform, so it follows the car's current
            // pose.
            player.transform.position = t.TransformPoint(TrSeats[seat] + new Vector3(0f, 0f, TrSitBack));
            // The car's forward is flattened to the horizontal plane before normalising, so a car
            // on a slope does not tilt the player's facing or the model.
            Vector3 cf = new Vector3(t.forward.x, 0f, t.forward.z).normalized;
            player.facing = cf;
            if (player.model != null) player.model.root.rotation = Quaternion.LookRotation(cf);
            Sfx.Play(Snd.Creak, 0.5f, 1.10f, 0.06f);
        }
        void TrainStand()
        {
            // Does nothing when not seated, so a repeated call cannot move the player a second
            // time.
            if (!onTrain) return;
            onTrain = false;
            if (player == null) return;
            player.frozen = false; player.sitting = false;
            // step off onto the carriage floor level, in line with the seat row
            Transform t = trains[rideTrain].cars[rideCar];
            // The exit point is in the car's local space: x 0, height 0.95, and the seat row's z.
            // Dropping the seat's x puts the player on the car's centre line.
            Vector3 c = new Vector3(0f, 0.95f, TrSeats[rideSeat].z);
            // The player is placed first and cc is enabled afterwards, the reverse of the order
            // used in TrainSit.
            player.Teleport(t.TransformPoint(c));
            player.cc.enabled = true;
            // These record which car the player stands in after leaving the seat.
            aboardTrain = rideTrain;
            aboardCar = rideCar;
        }
        /// <summary>
        /// Starts a 1.6 s warp. DrawTrainWarp divides by the same 1.6 to get its progress, so both
        /// constants must change together.
        /// </summary>
        void TrainWarp() { trainWarpT = 1.6f; Sfx.Play(Snd.Blink, 0.9f, 0.55f, 0.06f); Sfx.Play(Snd.Wind, 0.8f, 1.5f, 0.06f); }
        void DrawTrainWarp()
        {
            // Draws only on Repaint and only while the timer is positive.
            if (trainWarpT <= 0f || Event.current.type != EventType.Repaint) return;
            // u runs from 0 to 1 as trainWarpT falls from 1.6 to 0, and k = sin(uπ) rises to 1 and
            // falls back. For example, trainWarpT 0.8 gives u 0.5 and k 1, so the tint and the
            // streaks peak halfway.
            float u = 1f - trainWarpT / 1.6f, k = Mathf.Sin(u * Mathf.PI);
            float W = Gui.W, H = Gui.H;
            Vector2 ctr = new Vector2(W * 0.5f, H * 0.5f);
            Gui.Rect(new Rect(0, 0, W, H), new Color(0.05f, 0.08f, 0.22f, 0.55f * k));
            // The GUI matrix is saved because every streak rotates it. R is 0.55 of the screen
            // diagonal, so streaks run past the corners.
            var mtx = GUI.matrix; float R = Mathf.Sqrt(W * W + H * H) * 0.55f;
            for (int i = 0; i < 90; i++)
            {
                // a and j are fixed values in [0,1) that depend only on i, so each streak keeps
                // its angle and speed from frame to frame without any stored state.
                float a = Mathf.Abs(Mathf.Sin(i * 12.9898f) * 43758.547f) % 1f;       // angular lane
                float j = Mathf.Abs(Mathf.Sin(i * 78.233f) * 12345.678f) % 1f;          // speed and size
                float ang = a * 360f;
                // A streak wraps from 0 to 1 between 2.2 and 3.7 times over the warp, starting
                // offset by j. This spreads the streaks out instead of launching them all at once.
                float w = (u * (2.2f + j * 1.5f) + j) % 1f;                              // radial phase 0..1
                // For example, w 0.5 gives rr of about 0.33·R.
                float rr = Mathf.Pow(w, 1.6f) * R;                                       // leaves the centre later as it speeds up
                float len = 20f + w * 260f * k, th = 1.2f + w * 2.6f;
                Color col = Color.Lerp(new Color(0.75f, 0.95f, 1f), new Color(0.75f, 0.6f, 1f), j);
                // Each streak fades in over the first third of its radial trip and also follows
                // the overall envelope k.
                col.a = k * Mathf.Clamp01(w * 3f) * 0.9f;
                // The matrix is restored before each rotation; otherwise the rotations would add
                // up across streaks. The pivot is the screen centre multiplied by Gui.Scale.
                GUI.matrix = mtx; GUIUtility.RotateAroundPivot(ang, ctr * Gui.Scale);
                Gui.Rect(new Rect(ctr.x + rr, ctr.y - th * 0.5f, len, th), col);
            }
            GUI.matrix = mtx;
            // flash is 1 at u 0.5 and drops to 0 once u is 1/6 away from it. For example, u 0.45
            // gives 0.7.
            float flash = Mathf.Clamp01(1f - Mathf.Abs(u - 0.5f) * 6f);                 // white-out at arrival
            if (flash > 0f) Gui.Rect(new Rect(0, 0, W, H), new Color(0.9f, 0.97f, 1f, flash * 0.85f));
        }
        // rails, stations and trains on the map, with tooltips
        void DrawTrainOnMap(Rect r, System.Func<Vector3, Vector2> toScreen,
            float mpp, bool big, System.Action<Vector3, float, string, string, Color> tip)
        {
            // At least two rail points are needed before anything is drawn.
            if (trains == null || trP == null || trP.Length < 2) return;
            Event e = Event.current;
            if (e.type == EventType.Repaint)
            {
                // step is how many rail samples to skip between dots, and it is never below 1. For
                // example, if 16·mpp/TrStep is 3.2, every 4th point is drawn.
                int step = Mathf.Max(1, Mathf.CeilToInt(16f * mpp / TrStep));
                float dot = big ? 3.5f : 3f; Color rl = new Color(TrMapStation.r, TrMapStation.g, TrMapStation.b, 0.45f);
                for (int p = 0; p < trP.Length; p += step)
                {
                    Vector2 sp = toScreen(trP[p]);
                    // Points outside the map rect are skipped rather than clipped.
                    if (!r.Contains(sp)) continue;
                    Gui.RoundRect(new Rect(sp.x - dot * 0.5f, sp.y - dot * 0.5f, dot, dot), rl, dot * 0.5f);
                }
            }
            // Unlike the rail dots, the station and train badges and the tip calls run for every
            // event type, not only Repaint.
            for (int i = 0; i < trainStations.Count; i++)
            {
                var st = trainStations[i];
                Vector2 sp = toScreen(st.platform);
                if (!r.Contains(sp)) continue;
                // On the big map the badge is 26 when mpp is below 6 and 20 otherwise. The station
                // name label appears only on the big map when mpp is below 6.
                MapIcons.LandmarkBadge(sp, TrMapStation, big ? (mpp < 6f ? 26f : 20f) : AltarTopR, "train",
                    big && mpp < 6f ? st.name : null);
                if (tip != null)
                {
                    // A non-negative result from TrainStoppedAt picks the boarding text; otherwise
                    // the text shows the ETA from TrainEta.
                    int stoppedHere = TrainStoppedAt(st);
                    tip(st.platform, 13f, st.name, stoppedHere >= 0 ? "Locomotiva Celestial parada aqui agora: suba pela plataforma."
                        : "Locomotiva Celestial · próximo trem em " + ClockText(TrainEta(st)), TrMapStation);
                }
            }
            for (int k = 0; k < trains.Length; k++)
            {
                var tr = trains[k];
                // Only the position and rotation for the train's s are used; the piece index is
                // discarded.
                TrackPose(tr.s, out Vector3 tp, out Quaternion q, out int _);
                Vector2 sp = toScreen(tp);
                if (!r.Contains(sp)) continue;
                // Each train pulses on its own phase offset (k·2) driven by unscaled time, so the
                // pulse keeps going while game time is paused.
                float pulse = 0.5f + 0.5f * Mathf.Sin(Time.unscaledTime * 5f + k * 2f);
                float rad = (big ? 22f : AltarTopR) + pulse * 3f;
                if (e.type == EventType.Repaint)
                {
                    Gui.RadialGlow(new Rect(sp.x - rad, sp.y - rad, rad * 2f, rad * 2f),
                        new Color(TrMapTrain.r, TrMapTrain.g, TrMapTrain.b, 0.35f + 0.25f * pulse));
                    Vector3 fwd = q * Vector3.forward;
                    // A point 22·mpp ahead along the flattened heading is projected, and the
                    // train's screen point is subtracted. The nose dot then sits on the icon rim
                    // in the direction the train faces on the map, whatever the map's mapping.
                    Vector2 d = toScreen(tp + new Vector3(fwd.x, 0f, fwd.z).normalized * mpp * 22f) - sp;
                    // A near-zero vector is left unnormalised to avoid dividing by a tiny length.
                    // The nose then stays near the centre.
                    if (d.sqrMagnitude > 0.01f) d.Normalize();
                    Vector2 nose = sp + d * (rad * 0.75f);
                    Gui.RoundRect(new Rect(nose.x - 3f, nose.y - 3f, 6f, 6f), TrMapTrain, 3f);
                }
                MapIcons.LandmarkBadge(sp, TrMapTrain, rad, "train", null);
                // The ETA label is drawn only for a valid arrival station index; -1 or an
                // out-of-range index hides it.
                if (tr.arriveStation >= 0 && tr.arriveStation < trainStations.Count)
                {
                    string eta = big ? "→ " + trainStations[tr.arriveStation].name + "  " + ClockText(tr.arriveEta) : ClockText(tr.arriveEta);
                    Gui.Text(new Rect(sp.x - 130f, sp.y + rad * 0.62f, 260f, 20f), eta, big ? 13 : 11,
                        Color.Lerp(TrMapTrain, Color.white, 0.35f), TextAnchor.UpperCenter, 2);
                }
                if (tip != null)
                {
                    string next = TrainArrivalText(tr);
                    // A train stopped at a valid station shows that station, plus the next arrival
                    // if there is one. Otherwise it shows the arrival text, or a default when
                    // TrainArrivalText returns null.
                    string stateText = tr.stopped >= 0 && tr.stopped < trainStations.Count ? "Parado na " + trainStations[tr.stopped].name + (next != null ? "  •  " + next : "") : (next ?? "Viajando pelo céu");
                    tip(tp, 14f, "Locomotiva Celestial " + (k + 1), stateText, TrMapTrain);
                }
            }
        }

        // dev: board the nearest train, bringing it back out first if it is hidden
        void DebugBoardNearestTrain()
        {
            if (trains == null || player == null) return;
            // Picks the train whose current track position is nearest the player, compared by
            // squared distance.
            Vector3 at = player.transform.position; int best = 0; float bd = float.MaxValue;
            for (int i = 0; i < trains.Length; i++)
            {
                TrackPose(trains[i].s, out Vector3 tp, out Quaternion q, out int _);
                float dd = (tp - at).sqrMagnitude;
                if (dd < bd) { bd = dd; best = i; }
            }
            var set = trains[best];
            // A hidden train is reactivated, its stale trail is wiped, and it is placed at its
            // current s before boarding.
            if (!set.root.gameObject.activeSelf) { set.root.gameObject.SetActive(true); ClearTrainRibbon(set); PlaceTrain(set, set.s, true); }
            TrainEnter(best, 1);
        }

        /// <summary>
        /// Smoothstep clamps x into the range e0..e1 and eases with 3k²−2k³. For example, x halfway
        /// gives 0.5 and x a quarter of the way gives 0.15625.
        /// </summary>
        static float TrSm(float e0, float e1, float x)
        {
            float k = Mathf.Clamp01((x - e0) / (e1 - e0));
            return k * k * (3f - 2f * k);
        }

        static Material TrainTrailMat()
        {
            // The material and its texture are built once and kept in trRibMat for every later
            // call.
            if (trRibMat != null) return trRibMat;
            var tex = new Texture2D(8, 32, TextureFormat.RGBA32, false)
            { wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear, hideFlags = HideFlags.HideAndDontSave };
            for (int y = 0; y < 32; y++)
            {
                // a is 0 at the middle rows and 1 at the top and bottom, so alpha peaks along the
                // centre of the ribbon's width.
                float a = Mathf.Abs((y + 0.5f) / 32f * 2f - 1f);
                float k = Mathf.Clamp01(1f - a); k = k * k * (3f - 2f * k); k *= k;      // seamless feather, hot in the core
                for (int x = 0; x < 8; x++) tex.SetPixel(x, y, new Color(1f, 1f, 1f, k));
            }
            tex.Apply();
            // Resources.Load returns null when the shader resource is missing, which falls through
            // to the built-in shader.
            var sh = Resources.Load<Shader>("RennemexAdditive")
                     ?? Shader.Find("Sprites/Default");
            // Render queue 3100 draws after Unity's default transparent queue (3000) and after the
            // night glow at 3050.
            return trRibMat = new Material(sh)
            { mainTexture = tex, renderQueue = 3100, hideFlags = HideFlags.HideAndDontSave };
        }

        void BuildTrainRibbon(TrainSet set)
        {
            // The ribbon object is parented to the train root, but UpdateTrainRibbon pins it to
            // the world origin, so its vertices are world positions.
            var o = new GameObject("RastroCeu"); o.transform.SetParent(set.root, false);
            // The mesh is marked dynamic because it is rebuilt on every update.
            set.rib = new Mesh { name = "RastroCeu" }; set.rib.MarkDynamic();
            o.AddComponent<MeshFilter>().sharedMesh = set.rib;
            var mr = o.AddComponent<MeshRenderer>();
            mr.sharedMaterial = TrainTrailMat();
            mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off; mr.receiveShadows = false;
            mr.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
            mr.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
            set.ribT = o.transform;
        }
        void ClearTrainRibbon(TrainSet set)
        {
            // Setting lastS to NaN makes the next update skip direction detection once, instead of
            // measuring against a stale position.
            set.ribCount = 0; set.ribHasLast = false; set.lastS = float.NaN; set.ribWasSky = false;
            if (set.rib != null) set.rib.Clear();
        }
        // ring-buffer slot of the i-th oldest waypoint
        int TrRibIndex(TrainSet set, int i)
        { return ((set.ribHead - (set.ribCount - 1) + i) % 112 + 112) % 112; }
        void UpdateTrainRibbon(TrainSet set, float night, Vector3 pp)
        {
            if (set.rib == null || set.ribT == null) return;
            // With particles off, the trail is cleared once and then stays empty until they are
            // re-enabled.
            if (GfxPrefs.Particles <= 0) { if (set.ribCount > 0 || set.ribHasLast) ClearTrainRibbon(set); return; }

            float now = Time.time;
            // moveDir flips only when s changes by more than 0.0005, so a stopped or jittering
            // train keeps its last direction.
            if (!float.IsNaN(set.lastS)) { float ds = set.s - set.lastS; if (Mathf.Abs(ds) > 0.0005f) set.moveDir = Mathf.Sign(ds); }
            set.lastS = set.s;
            // trail point just off the end car, chosen by the direction of travel
            int ci = set.moveDir > 0f ? 0 : 4;
            // Car 0 trails when s increases, and car 4 trails otherwise. The point sits 7.8 units
            // behind car 0 or ahead of car 4 along local z, at height NarrIn.
            Vector3 passer = set.cars[ci].TransformPoint(new Vector3(0f, NarrIn, (ci == 0 ? -1f : 1f) * 7.8f));
            int pc = set.carPiece[ci];
            // Waypoints are laid only while the trailing car's piece is flagged in trSkyAt and the
            // train is not stopped.
            bool inSky = trSkyAt[trPieceA[pc]] && set.stopped < 0;
            // A change of trailing car or track piece, or leaving the sky, starts a new segment
            // id. Samples from different segments are never joined by triangles, so the ribbon
            // breaks instead of bridging the gap.
            if (ci != set.ribTrail || pc != set.ribPiece || (set.ribWasSky && !inSky)) { set.ribSegId++; set.ribTrail = ci; set.ribPiece = pc; set.ribHasLast = false; }
            set.ribWasSky = inSky;

            // expire waypoints older than 5 s (times are increasing too)
            while (set.ribCount > 0 && now - set.ribTime[TrRibIndex(set, 0)] > 5f) set.ribCount--;

            if (inSky)
            {
                // A waypoint is added at most every 2.5 units of travel. The head moves round the
                // 112-slot ring and the count caps at 112, so the oldest slot is overwritten. Each
                // waypoint gets a phase from a serial number wrapped at 4096.
                if (!set.ribHasLast || (passer - set.ribLast).sqrMagnitude >= 2.5f * 2.5f)
                { set.ribHead = (set.ribHead + 1) % 112; set.ribP[set.ribHead] = passer; set.ribTime[set.ribHead] = now; set.ribSeg[set.ribHead] = set.ribSegId; set.ribPh[set.ribHead] = (set.ribSerial++ % 4096) * 0.37f; set.ribCount = Mathf.Min(set.ribCount + 1, 112); set.ribLast = passer; set.ribHasLast = true; }
            }

            // ---- re-extrude: history waypoints + the live tip, 5 s fade ----
            int R = 0;
            // Scratch samples are built oldest first. Each one wobbles by an amount that grows
            // with age to 0.9 at 5 s, and it sinks by RollTime per second of age.
            for (int i = 0; i < set.ribCount; i++)
            {
                int ai = TrRibIndex(set, i); float age = now - set.ribTime[ai];
                float aw = Mathf.Clamp01(age / 5f); float ph = set.ribPh[ai];
                Vector3 nrm = new Vector3(Mathf.Sin(now * 0.9f + ph * 1.3f), Mathf.Sin(now * 1.3f + ph) * 0.8f, Mathf.Cos(now * 0.8f + ph)) * (0.9f * aw) + Vector3.down * (RollTime * age);
                trRibTmpP[R] = set.ribP[ai] + nrm; trRibTmpAge[R] = age; trRibTmpPh[R] = ph; trRibTmpSeg[R] = set.ribSeg[ai]; R++;
            }
            // The live tip at the current passer point is added with age 0, so the ribbon reaches
            // the car between waypoints.
            if (inSky && set.ribHasLast) { trRibTmpP[R] = passer; trRibTmpAge[R] = 0f; trRibTmpPh[R] = (set.ribSerial % 4096) * 0.37f; trRibTmpSeg[R] = set.ribSegId; R++; }
            // The mesh is cleared before the length check, so an early return leaves nothing
            // drawn.
            set.ribT.SetPositionAndRotation(Vector3.zero, Quaternion.identity); set.rib.Clear();
            if (R < 2) return;                                             // too short for a ribbon yet

            var cam = Camera.main;
            // The ribbon turns toward the main camera. If there is none, pp stands in as the eye.
            Vector3 eye = cam != null ? cam.transform.position : pp;
            float w = Mathf.Lerp(0.6f, 1f, night);                         // softer in daylight, full at night
            Color wA = new Color(0.32f, 0.86f, 1f), wB = new Color(1f, 0.76f, 0.32f);
            Color cA = new Color(0.9f, 1f, 1f), cB = new Color(1f, 0.93f, 0.7f);
            trRibV.Clear(); trRibUV.Clear(); trRibC.Clear(); trRibTri.Clear();
            for (int i = 0; i < R; i++)
            {
                // mitre across a neighbour only while both share the sample's segment
                int seg = trRibTmpSeg[i];
                // ia and ib fall back to i itself at a segment edge, so the tangent there is a
                // one-sided difference.
                int ia = i > 0 && trRibTmpSeg[i - 1] == seg ? i - 1 : i;
                int ib = i < R - 1 && trRibTmpSeg[i + 1] == seg ? i + 1 : i;
                // side is perpendicular to both the tangent and the view ray, so the strip faces
                // the eye. A degenerate cross product falls back to up.
                Vector3 p = trRibTmpP[i]; Vector3 side = Vector3.Cross(trRibTmpP[ib] - trRibTmpP[ia], eye - p);
                side = side.sqrMagnitude > 1e-6f ? side.normalized : Vector3.up;
                float ag = trRibTmpAge[i]; float a = Mathf.Clamp01(ag / 5f);                 // 0 fresh -> 1 faded
                float qu = 1f - Mathf.Clamp01(ag / 0.35f);                                   // 1 live tip -> 0 settled
                // A fresh sample has a half-width factor of 0.55, which grows to 1 by 0.35 s. It
                // also scales by 1+RollTime·a and by 1−0.55a², so at a 1 that last factor is 0.45.
                float recent = 1f - qu * qu; float half = (0.55f + 0.45f * recent) * (1f + RollTime * a) * (1f - 0.55f * a * a);
                float take = 1f - TrSm(0f, 1f, a);                                           // hold, then fade
                // For example, age 0.06 s gives half alpha.
                take *= Mathf.Clamp01(ag / 0.12f);       // snap on as the waypoint is laid
                // A sample with no later neighbour in its segment gets zero alpha unless it is the
                // live tip while in the sky. This makes open ends fade out instead of cutting off
                // hard.
                if (ib == i && (i < R - 1 || !inSky)) take = 0f;                              // zero the nose of an open / settling trail
                take *= 0.85f + 0.15f * Mathf.Sin(now * 6f + trRibTmpPh[i] * 3f);            // flicker
                float blend = TrSm(0.15f, 0.85f, a);
                Color wc = Color.Lerp(wA, wB, blend); wc.a = take * 0.55f * w;
                Color cc = Color.Lerp(cA, cB, blend); cc.a = take * 0.9f * w;
                // Each sample adds four vertices: the outer pair of the wide glow strip and the
                // inner pair of the core strip, both centred on p.
                float wHW = 3.25f * half, cHW = 0.75f * half;                                 // wide glow, narrow core
                float ai2 = i * 0.05f;
                trRibV.Add(p - side * wHW); trRibV.Add(p + side * wHW); trRibV.Add(p - side * cHW); trRibV.Add(p + side * cHW);
                trRibUV.Add(new Vector2(ai2, 0)); trRibUV.Add(new Vector2(ai2, 1)); trRibUV.Add(new Vector2(ai2, 0)); trRibUV.Add(new Vector2(ai2, 1));
                for (int k = 0; k < 4; k++) trRibC.Add(k < 2 ? wc : cc);
                // Two quads join each sample to the previous one in the same segment: vertices 0–1
                // form the glow strip and 2–3 the core strip.
                if (i > 0 && trRibTmpSeg[i - 1] == seg)
                {
                    int a0 = (i - 1) * 4, b0 = i * 4;
                    trRibTri.Add(a0); trRibTri.Add(b0); trRibTri.Add(b0 + 1); trRibTri.Add(a0); trRibTri.Add(b0 + 1); trRibTri.Add(a0 + 1);
                    trRibTri.Add(a0 + 2); trRibTri.Add(b0 + 2); trRibTri.Add(b0 + 3); trRibTri.Add(a0 + 2); trRibTri.Add(b0 + 3); trRibTri.Add(a0 + 3);
                }
            }
            if (trRibTri.Count == 0) return;                               // consecutive breaks: nothing to draw
            set.rib.SetVertices(trRibV); set.rib.SetUVs(0, trRibUV); set.rib.SetColors(trRibC);
            set.rib.SetTriangles(trRibTri, 0); set.rib.RecalculateBounds();
            // sparse motes over the wake, about 12 per second
            if (GfxPrefs.Particles >= 2 && set.ribCount > 4 && UnityEngine.Random.value < Time.deltaTime * 12f)
            {
                // A random stored waypoint is picked. The mote starts at its sunken position,
                // matching the sink applied to the ribbon.
                int pi = TrRibIndex(set, UnityEngine.Random.Range(0, set.ribCount));
                Vector3 pk = set.ribP[pi];
                if ((pk - eye).sqrMagnitude < 80f * 80f)   // only within 80 m of the camera
                {
                    bool gold = UnityEngine.Random.value < 0.5f;
                    using (NetSync.Scope c = NetSync.Local()) Fx.Mote(pk + UnityEngine.Random.insideUnitSphere * 2.5f + Vector3.down * (RollTime * (now - set.ribTime[pi])), Vector3.down * 1.6f + UnityEngine.Random.insideUnitSphere * 0.8f,
                        gold ? new Color(1f, 0.9f, 0.55f) : new Color(0.7f, 0.97f, 1f), gold ? new Color(1f, 0.6f, 0.2f, 0f) : new Color(0.5f, 0.6f, 1f, 0f), 0.5f, 1.6f, 0f);
                }
            }
        }

        static Material TrainNightMat()
        {
            // Built once and shared, using the halo sprite's texture. Queue 3050 draws it before
            // the trail at 3100.
            if (trNightMat != null) return trNightMat;
            var sh = Resources.Load<Shader>("RennemexAdditive")
                     ?? Shader.Find("Sprites/Default");
            trNightMat = new Material(sh) { mainTexture = HaloSprite().texture, renderQueue = 3050, hideFlags = HideFlags.HideAndDontSave };
            return trNightMat;
        }
        // one glow quad spanned by the half-axes a and b around ctr
        static void TrGlowQuad(List<Vector3> v, List<Vector2> uv, List<Color> c, List<int> t, Vector3 ctr, Vector3 a, Vector3 b, Color col)
        {
            // Indices are offset by the current vertex count, so quads append to the same lists.
            int n = v.Count;
            // The corners run −a−b, +a−b, +a+b, −a+b and match UVs (0,0), (1,0), (1,1), (0,1).
            v.Add(ctr - a - b); v.Add(ctr + a - b); v.Add(ctr + a + b); v.Add(ctr - a + b);
            uv.Add(new Vector2(0f, 0f)); uv.Add(new Vector2(1f, 0f)); uv.Add(new Vector2(1f, 1f)); uv.Add(new Vector2(0f, 1f));
            for (int k = 0; k < 4; k++) c.Add(col);
            t.Add(n); t.Add(n + 1); t.Add(n + 2); t.Add(n); t.Add(n + 2); t.Add(n + 3);
        }
        // three crossed glow quads: a lantern that reads from any side
        static void TrGlowBlob(List<Vector3> v, List<Vector2> uv, List<Color> c, List<int> t, Vector3 ctr, float r, Color col)
        {
            TrGlowQuad(v, uv, c, t, ctr, Vector3.right * r, Vector3.up * r, col);
            TrGlowQuad(v, uv, c, t, ctr, Vector3.forward * r, Vector3.up * r, col);
            TrGlowQuad(v, uv, c, t, ctr, Vector3.right * r, Vector3.forward * r, col);
        }
        // night glow per carriage type: 0 / 1 the two end cars (nose lamp facing out), 2 warm middle car, 3 the others
        Mesh TrainNightMesh(int type)
        {
            // The arrays for all 4 types are created on the first call, and each type's mesh is
            // then built at most once.
            if (trNightMesh == null) { trNightMesh = new Mesh[4]; trNightBase = new Color[4][]; }
            if (trNightMesh[type] != null) return trNightMesh[type];
            var v = new List<Vector3>(); var uv = new List<Vector2>();
            var c = new List<Color>(); var t = new List<int>();
            float wall = RWallH;
            Vector3 X = Vector3.right, Y = Vector3.up, Z = Vector3.forward;
            Color halo = new Color(0.40f, 0.90f, 1f, 0.4f);
            Color amber = new Color(1f, 0.85f, 0.55f, 0.6f);
            // floor halo under the carriage and a low strip along each side
            TrGlowQuad(v, uv, c, t, new Vector3(0, 0.05f, 0), X * 2.9f, Z * (wall + 1.6f), new Color(0.35f, 0.9f, 1f, 0.55f));
            foreach (float e in new[] { -1f, 1f })
                TrGlowQuad(v, uv, c, t, new Vector3(e * 1.86f, GlBallR, 0), Y * NarrIn, Z * (wall - 0.2f), halo);
            if (type <= 1)
            {
                // Type 0 uses e = 1, which puts the nose at z −wall; type 1 mirrors it. The lamp
                // and beam sit beyond the nose, so each end car lights outward.
                float e = type == 0 ? 1f : -1f, head = -e * wall;
                // nose lamp and the beam it throws ahead
                TrGlowBlob(v, uv, c, t, new Vector3(0, 2.1f, head - e * 0.5f), 1.9f,
                    new Color(1f, 0.95f, 0.78f, 0.95f));
                Vector3 beamAt = new Vector3(0f, 2f, head - e * 7.8f);
                Color beam = new Color(1f, 0.93f, RollTime, 0.28f);
                TrGlowQuad(v, uv, c, t, beamAt, X * 1.4f, Z * RWallH, beam);
                TrGlowQuad(v, uv, c, t, beamAt, Y * 1.4f, Z * RWallH, beam);
                foreach (float s in new[] { -1f, 1f })
                {
                    TrGlowQuad(v, uv, c, t, new Vector3(s * 1.74f, GainLife, e * (-wall + 2.45f)), Y * RiftClose, Z * RuneTrigger, new Color(0.75f, 0.93f, 1f, 0.6f));
                    TrGlowQuad(v, uv, c, t, new Vector3(s * 1.74f, 1.66f, e * ((-wall + GalHAx1 + 2.9f) * 0.5f)), Y * NarrOut, Z * 2.9f, new Color(NarrIn, 0.95f, 1f, 0.5f));
                }
                TrGlowBlob(v, uv, c, t, new Vector3(0, 5.2f, e * -0.6f), 2.4f, new Color(RiftClose, 1f, 0.55f, RollTime));
                TrGlowBlob(v, uv, c, t, new Vector3(0, 1.2f, e * RWallH), 0.9f, amber);
            }
            else
            {
                bool warm = type == 2;
                foreach (float e in new[] { -1f, 1f })
                    TrGlowQuad(v, uv, c, t, new Vector3(e * 1.82f, GainLife, 0), Y * 1.25f, Z * (wall - 0.5f),
                        warm ? new Color(1f, 0.8f, 0.5f, NarrIn) : new Color(1f, 0.9f, RollTime, 0.32f));
                if (warm)
                {
                    // The warm middle car gets a blob every 4 units, from −wall+2 up to below
                    // wall.
                    for (float z = -wall + 2f; z < wall; z += 4f)
                        TrGlowBlob(v, uv, c, t, new Vector3(0, 3.3f, z), NormDmg, new Color(1f, 0.86f, 0.55f, 0.75f));
                }
                else
                {
                    foreach (float z in new[] { -4.5f, 0f, 4.5f })
                        TrGlowBlob(v, uv, c, t, new Vector3(0, CarQd, z), 0.9f, new Color(1f, 0.92f, 0.75f, 0.6f));
                    TrGlowQuad(v, uv, c, t, new Vector3(0, 4.25f, 0), X * 1.6f, Z * (wall - NarrOut), new Color(1f, 0.9f, RollTime, NarrOut));
                }
            }
            // assemble
            var m = new Mesh { name = "BrilhoNoiteTrem" + type };
            m.SetVertices(v); m.SetUVs(0, uv);
            m.SetColors(c); m.SetTriangles(t, 0); m.RecalculateBounds();
            trNightMesh[type] = m;
            // A copy of this type's vertex colours is kept in trNightBase, and trNightK is set to
            // −1 after each new build.
            trNightBase[type] = c.ToArray();
            trNightK = -1f;
            return m;
        }
        static int TrNightType(int car)
        {
            // Car indices map to mesh types: car 0 is type 0, car 4 is type 1, car 2 is the warm
            // type 2, and every other index is type 3.
            switch (car)
            {
                case 0: return 0;
                case 4: return 1;
                case 2: return 2;
                default: return 3;
            }
        }
        // Train light kit: one per carriage, parented to it so the lanterns swing with the motion
        static Light TrMakeLight(Transform parent, Vector3 local, LightType type, Color col, float range)
        {
            var gl = new GameObject("LuzTrem"); gl.transform.SetParent(parent, false); gl.transform.localPosition = local;
            // The light starts disabled at zero intensity with no shadows. ForcePixel makes Unity
            // render it as a per-pixel light.
            var lv = gl.AddComponent<Light>(); lv.type = type; lv.color = col; lv.range = range; lv.intensity = 0f; lv.shadows = LightShadows.None; lv.renderMode = LightRenderMode.ForcePixel; lv.enabled = false; return lv;
        }
    }
}
