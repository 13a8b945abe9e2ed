/*
 * Runs the duel camera and each seat's weapons for the duel mode. Each frame UpdateDuelCamera
 * picks a subject: the local duelist, or a duelist cycled by input when spectating. It then uses
 * one of three poses: an orbit for results or idle, a death cam, or an over-the-shoulder follow.
 * It adds shake and smoothed FOV, then refreshes crossTarget and crossEnemy through
 * UpdateCrosshairTarget. Per seat, UpdateArms handles slot switching and then runs either the
 * melee step chain with its lunge or the shotgun. Hits from both reach DamageAuth directly when
 * Authority is set and are sent as claims otherwise. Swing and reload timers use a negative value
 * to mean idle.
 */
using UnityEngine;
using Unity.Netcode;
using UnityEngine.InputSystem;
using Unity.Services.Leaderboards;
using Unity.Services.Leaderboards.Exceptions;

namespace SelvaNex
{

    public partial class DuelMode : MonoBehaviour, IHallMode
    {
    /// <summary>
    /// Writes the final pose to cam and camPosNow and smooths fovNow. It calls
    /// UpdateCrosshairTarget last, so the crosshair always tests against this frame's camera pose.
    /// </summary>
    void UpdateDuelCamera(float dt)
    {
        if (cam == null || !camOn) return;
        // The lock state is written only when it differs from what CursorLocked asks for.
        var want = CursorLocked ? CursorLockMode.Locked : CursorLockMode.None;
        if (Cursor.lockState != want) Cursor.lockState = want;
        Cursor.visible = !CursorLocked;
        // Orbit clearance must be small: the shoulder offset sits close to the
        // target, so the near plane has to stay well under that or walls between
        // player and camera clip away.
        if (cam.nearClipPlane != 0.08f) cam.nearClipPlane = 0.08f;

        // fov starts from the player's preference; each branch below overwrites tp, tr and usually
        // fov.
        Vector3 tp; Quaternion tr; float fov = fovPref;
        var spec = me;
        // Spectating: there is no local duelist, or in game mode 2 the local player is not among
        // the duelists.
        if (me == null || (game == 2 && me != null && !duelists.Contains(me)))
        {
            // Each click or R2 press advances specSeat. Mathf.Abs plus modulo keeps the index
            // valid, e.g. specSeat 5 with 3 duelists views duelists[2].
            if (InputUtil.MouseDown(0) || InputUtil.PadDown(InputUtil.PadBtn.R2)) specSeat++;
            // With no duelists spec stays null and the orbit branch below takes over.
            spec = null;
            if (duelists.Count > 0) spec = duelists[Mathf.Abs(specSeat) % duelists.Count];
        }

        if (st == St.Results || spec == null)
        {
            // The turn runs at 8 degrees per second of idleT; with a subject the camera sits 5 m
            // up and 9 m back along that rotation.
            idleT += dt;
            tr = Quaternion.Euler(Gravity, idleT * 8f, 0);
            if (spec != null)
                tp = spec.pos + Vector3.up * 5f - (tr * Vector3.forward) * 9f;
            else IdleOrbit(idleT, out tp, out tr);
            fov = 60f;
        }
        else if (spec == me && (!me.alive || deathCam))
        {
            // The killer is looked up by seat and may be null or the player themself; the lookAt
            // test handles both.
            var k = BySeat(me.killer);
            // t ramps from 0 to 1 over 1.25 s of death time, e.g. deadT 0.5 gives t 0.4 and a
            // pull-back of 4.8 m.
            float t = Mathf.Min(1f, me.deadT * 0.8f);
            var peak = me.pos + Vector3.up * 1.2f;
            tr = Quaternion.Euler(30f + LungeSpeed * t, lookYaw + me.deadT * ResultsWait, 0f);
            tp = peak - (tr * Vector3.forward) * (4f + 2f * t);
            // A sphere cast from the body pulls the camera in front of geometry, but never closer
            // than 0.6 m.
            if (MapSphere(peak, 0.25f, tp - peak, Vector3.Distance(peak, tp), out var dh))
                tp = peak + (tp - peak).normalized * Mathf.Max(0.6f, dh.distance - InterpDelay);
            // The view frames a point halfway between the body and a living killer, otherwise the
            // body alone.
            Vector3 lookAt = (k != null && k != me && k.go != null && k.alive)
                ? Vector3.Lerp(peak, k.pos + Vector3.up * 1.2f, 0.5f) : peak;
            var toLook = lookAt - tp;
            // LookRotation needs a non-zero vector, so a near-zero offset keeps the current
            // rotation.
            var lr = toLook.sqrMagnitude > .01f ? Quaternion.LookRotation(toLook) : cam.transform.rotation;
            // 1 - exp(-dt*k) gives the same smoothing at any frame rate.
            tr = Quaternion.Slerp(cam.transform.rotation, lr, 1f - Mathf.Exp(-dt * 4f));
            tp = Vector3.Lerp(cam.transform.position, tp, 1f - Mathf.Exp(-dt * 6f));
            fov = fovPref - 6f;
        }
        else
        {
            // Pivot at shoulders, smoothed toward the target; snaps on a large jump.
            var word = spec.pos + Vector3.up * 1.62f;
            // The pivot snaps on first use or when the target is more than 8 m away (64 is 8
            // squared), e.g. after a respawn.
            if (!pivotInit || (pivotNow - word).sqrMagnitude > 64f)
                { pivotNow = word; pivotInit = true; }
            // Horizontal follow is fast (rate 30); height uses the CounterDmg rate so steps and
            // jumps are damped separately.
            pivotNow.x = Mathf.Lerp(pivotNow.x, word.x, 1f - Mathf.Exp(-dt * 30f));
            pivotNow.z = Mathf.Lerp(pivotNow.z, word.z, 1f - Mathf.Exp(-dt * 30f));
            pivotNow.y = Mathf.Lerp(pivotNow.y, word.y, 1f - Mathf.Exp(-dt * CounterDmg));
            // The own view uses the seat's aim angles, while spectating uses the free
            // lookPitch/lookYaw.
            float pit = spec == me ? me.pitch : lookPitch;
            float yawC = spec == me ? me.yaw : lookYaw;
            // Landing dip spring
            Spring(ref camDip, ref camDipV, 0f, 140f, LungeSpeed, dt);
            // The dip is kept between -0.4 and 0.2 whatever impulse camDipV received.
            camDip = Mathf.Clamp(camDip, -0.4f, 0.2f);
            // camPunch is kicked through camPunchV (MeleeHit subtracts 6) and springs back to
            // zero; 0.6 of it adds to pitch.
            Spring(ref camPunch, ref camPunchV, 0f, 180f, 16f, dt);
            // Wall lean + dash roll
            float troll = 0f;
            // Wall hang leans 7 degrees away from the wall side; a sideways dash, checked second,
            // overrides it with a 5 degree roll.
            if (spec.wallT >= 0 && !spec.wallClimb) troll = -spec.wallSide * 7f;
            if (spec.dashT >= 0f && Mathf.Abs(spec.dashLocal.x) > .5f) troll = -Mathf.Sign(spec.dashLocal.x) * 5f;
            camRoll = Mathf.Lerp(camRoll, troll, 1f - Mathf.Exp(-dt * 8f));
            tr = Quaternion.Euler(pit + camPunch * .6f, yawC, camRoll);
            // Distance: shortens on downward pitch, pulls back a little on dash.
            float targetDist = Mathf.Lerp(3.9f, 2.8f, Mathf.InverseLerp(-40f, 70f, pit));
            if (spec.dashT >= 0f) targetDist += 0.5f;
            camDist = Mathf.Lerp(camDist, targetDist, 1f - Mathf.Exp(-dt * 6f));
            var shoulder = pivotNow + Vector3.up * (camDip * 0.25f);
            // Shoulder offset to the right so the character sits left of the crosshair.
            var offset = tr * new Vector3(0.78f, 0.22f, -camDist);
            var look = offset.normalized;
            float maxD = offset.magnitude;
            // A sphere cast from the shoulder stops NetRate short of geometry, never closer than
            // 0.35 m.
            if (MapSphere(shoulder, 0.24f, look, maxD, out var ch))
                maxD = Mathf.Max(0.35f, ch.distance - NetRate);
            tp = shoulder + look * maxD;
            // FOV: speed + wall, plus a decaying per-shot kick.
            var flat = Combat.Flat(spec.vel); float sp = flat.magnitude;
            // Up to 8 extra degrees as flat speed passes RunSpeed, reached at RunSpeed + 10; 5
            // above adds 4 degrees.
            fov = fovPref + Mathf.Clamp01((sp - RunSpeed) / 10f) * 8f;
            if (spec.wallT >= 0f) fov += 4f;
            // The decay grows with the kick, e.g. at 3 degrees it falls at 18 degrees per second.
            fovKick = Mathf.MoveTowards(fovKick, 0f, dt * (6f + fovKick * 4f));
            fovKick = Mathf.Min(fovKick, CounterDmg);          // clamp so stacked kicks don't spike
            fov += fovKick;
            // Hide own body when the camera is pulled in close
            bool fpV = spec == me && maxD < 0.75f;
            // The body is toggled only when its active state disagrees with the wanted one, and
            // only while alive.
            if (spec.vis != null && spec.vis.gameObject.activeSelf == fpV && spec.alive)
                spec.vis.gameObject.SetActive(!fpV);
        }
        float shake = Fx.I != null ? Fx.I.shake : 0f;
        if (shake > 0)
        {
            // Amplitude uses NetRate when CameraPrefs.Shake is on, otherwise 0.018; rotation
            // jitter is 30 times that in degrees.
            float amp = shake * (CameraPrefs.Shake ? NetRate : .018f);
            tp += new Vector3(UnityEngine.Random.Range(-amp, amp), UnityEngine.Random.Range(-amp, amp), UnityEngine.Random.Range(-amp, amp));
            tr *= Quaternion.Euler(UnityEngine.Random.Range(-amp, amp) * 30f, UnityEngine.Random.Range(-amp, amp) * 30f, 0f);
        }
        cam.transform.SetPositionAndRotation(tp, tr);
        camPosNow = tp;
        fovNow = Mathf.Lerp(fovNow, fov, 1f - Mathf.Exp(-dt * ResultsWait));
        cam.fieldOfView = fovNow;
        // CameraRig.I, when present, is given the final position each frame.
        if (CameraRig.I != null) CameraRig.I.SnapTo(tp, 1.5f);
        UpdateCrosshairTarget();
    }

    /// <summary>Finds the duelist under the crosshair, stopping at the first wall.</summary>
    void UpdateCrosshairTarget()
    {
        crossEnemy = false;
        crossTarget = null;
        // Both outputs stay cleared when there is no living local player or no camera.
        if (me == null || !me.alive || cam == null) return;
        var o = cam.transform.position;
        var d = cam.transform.forward;
        float reach = 90f;
        // The search is capped at the first wall the camera ray hits, so no one behind a wall is
        // picked.
        if (MapRay(o, d, reach, out var wh)) reach = wh.distance;
        float best = reach;
        foreach (var p in duelists)
        {
            if (p == me || !p.alive) continue;
            // Passing best as the limit makes each later duelist beat the current one only by
            // being nearer.
            float t = HitDuelist(p, o, d, best);
            // If the precise test misses, a 1 m sphere centred 1 m above the feet serves as a
            // fallback.
            if (t < 0f) t = RaySphere(o, d, p.pos + Vector3.up * 1f, 1f);
            if (t < 0f || t > best) continue;
            best = t;
            crossTarget = p;
        }
        // A friendly under the crosshair still sets crossTarget, but crossEnemy stays false.
        crossEnemy = crossTarget != null && Enemy(me, crossTarget);
    }

    // Slow free orbit around the built map's centre.
    void IdleOrbit(float t, out Vector3 pos, out Quaternion rot)
    {
        bool bm = builtMap >= 0;
        Vector3 mSpan = mapMax - mapMin; // reject a degenerate span before using it
        // Only the x extent is checked; a failed check falls back to a fixed ring of 38 m at 8 m
        // height.
        bool sane = bm && mSpan.x > 0f && mSpan.x < 5000f;
        float ring, elev;
        if (!sane) { ring = 38f; elev = 8f; }
        else if (builtMap == 1)
        {
            // Flat duel arena: keep the ring inside the arena.
            ring = Mathf.Min(mSpan.x, mSpan.z) * 0.32f; elev = 11f;
        }
        else
        {
            // Bigger maps: ring and height scale with the map's bounds.
            ring = Mathf.Max(mSpan.x, mSpan.z) * 0.42f;
            // Large maps orbit 15% above the bounds' top relative to the centre, plus 8 m.
            elev = (mapMax.y - mapCenter.y) * 1.15f + 8f;
        }
        // The flat arena aims 3 m above the centre, every other case 6 m.
        var aim = mapCenter + Vector3.up * (sane && builtMap == 1 ? 3f : 6f);
        // The orbit turns 5 degrees per second of t.
        Vector3 dir = Quaternion.Euler(0f, t * 5f, 0f) * Vector3.forward;
        pos = mapCenter + Vector3.up * elev - dir * ring;
        var fwd = aim - pos;
        // If the camera lands on the aim point, a fixed pitch and yaw replace the look rotation.
        rot = fwd.sqrMagnitude > .01f
            ? Quaternion.LookRotation(fwd) : Quaternion.Euler(Gravity, t * 5f, 0);
    }

    /// <summary>
    /// Used when no duel is running: it frees the cursor, orbits the map at a fixed 60 degree FOV
    /// and leaves the crosshair untouched.
    /// </summary>
    void UpdateIdleCamera(float dt)
    {
        if (cam == null || !camOn) return;
        if (Cursor.lockState != CursorLockMode.None) Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
        idleT += dt;
        IdleOrbit(idleT, out var p, out var r);
        cam.transform.SetPositionAndRotation(p, r);
        cam.fieldOfView = 60f;
        if (CameraRig.I != null) CameraRig.I.SnapTo(p, 1.5f);
    }

    // Melee strafe steps: the first steps are quick side-cuts, the last is the
    // heavy finisher.
    static float StepLen(int melee, int step) { return melee == 0 ? (step < 3 ? 0.4f : 0.58f) : (step < 4 ? SwapTime : 0.46f); }
    /// <summary>
    /// Steps are 1-based: melee 0 chains 3 steps and any other value chains 4, the last being the
    /// heavy one.
    /// </summary>
    static int MaxStep(int melee) { return melee == 0 ? 3 : 4; }
    static float StepDmg(int melee, int step)
    {
        // For melee 0, step 1 deals 20, step 2 LvR and step 3 34.
        if (melee == 0) return step == 2 ? LvR : step == 1 ? 20f : 34f;
        // For other melee, steps 1 and 2 deal 10, step 3 ResultsWait and step 4 LvR.
        return step >= 4 ? LvR : step >= 3 ? ResultsWait : 10f;
    }
    /// <summary>
    /// Only the final step gets heavy knockback and a launch; the earlier steps launch 0.
    /// </summary>
    static float StepKb(int melee, int step) { return melee == 0 ? (step < 3 ? 2.2f : 4f) : (step < 4 ? 1.2f : 7f); }
    static float StepLaunch(int melee, int step) { return melee == 0 ? (step < 3 ? 0f : 9f) : (step < 4 ? 0f : 4f); }
    static float StepStun(int melee, int step) { return melee == 0 ? (step < 3 ? 0.28f : 0.7f) : (step < 4 ? 0.18f : 0.5f); }
    static float MeleeRange(int melee) { return melee == 0 ? 2.75f : 2.25f; }
    /// <summary>
    /// Recovery starts once atkT passes the LungeLen fraction of the swing length; an idle swing
    /// (atkT -1) never counts.
    /// </summary>
    static bool InRecovery(DuelMode.Duelist s) { return s.atkT >= 0f && s.atkT >= s.atkLen * LungeLen; }   // past the active part of the swing
    static Color BladeGlow(DuelMode.Duelist s)
    { return Color.Lerp(s.color, s.melee == 0 ? new Color(.7f, .92f, 1f) : new Color(1f, .55f, .95f), .55f); }

    /// <summary>New-round loadout: blade out, six shells.</summary>
    void GiveLoadout(DuelMode.Duelist s)
    {
        // Slot 0 is the blade and slot 1 the gun; the -9 timestamps keep every cancel window
        // closed at round start.
        s.slot = 0; s.shells = 6; s.reloadT = -1f; s.fireCd = 0; s.swapT = 0f;
        s.atkT = -1f; s.atkStep = 0; s.guard = false; s.lastShotT = -9f; s.lastAtkEnd = -9f;
        ShowArms(s);
    }

    /// <summary>Per-seat weapon input: slot picks and swap toggle, then the melee
    /// or gun update. Every seat runs this path.</summary>
    void UpdateArms(DuelMode.Duelist s, DIn inp, float dt)
    {
        if (!s.alive) return;
        // Stun blocks all new actions, but swap and fire timers keep ticking.
        bool canP = CanPlay && s.stunT <= 0f;
        s.swapT -= dt; s.fireCd -= dt;
        // Stun breaks guard and ends any swing, stamping lastAtkEnd so chain timing stays
        // consistent.
        if (s.stunT > 0f) { s.guard = false; if (s.atkT >= 0f) { s.atkT = -1f; s.lastAtkEnd = Time.time; } }
        int want = -1;
        // Slot input 1 picks the blade and 2 the gun; a swap press alone flips between them.
        if (inp.slot == 1) want = 0;                       // explicit pick
        else if (inp.slot == 2) want = 1;
        else if (inp.swap) want = 1 - s.slot;              // bare toggle
        if (canP && want >= 0 && want != s.slot) SwitchTo(s, want);
        // Guard pressed while holding the gun switches to the blade, where guard is handled.
        if (canP && inp.guard && s.slot == 1) SwitchTo(s, 0);   // guard is melee-only
        // The melee path returns here; only the gun path clears guard.
        if (s.slot == 0) { UpdateMelee(s, inp, dt, canP); return; }
        s.guard = false;
        UpdateGun(s, inp, dt, canP);
    }

    void SwitchTo(DuelMode.Duelist s, int target)
    {
        // Swapping right after a shot or out of a swing is a live cancel with no swap delay.
        bool live = target == 0 ? Time.time - s.lastShotT < 0.5f
                                : (InRecovery(s) || Time.time - s.lastAtkEnd < 0.25f);
        // Any reload in progress is dropped on every switch.
        s.slot = target; s.reloadT = -1f;
        if (target == 0)
        { s.swapT = live ? 0f : SwapTime; s.atkT = -1f; }
        else
        {
            if (s.atkT >= 0f) { s.atkT = -1f; s.lastAtkEnd = Time.time; }
            s.guard = false;
            s.swapT = live ? 0f : SwapTime;
            // The existing fire cooldown is only shortened, to at most 0.12 s on a live cancel or
            // 0.2 s otherwise.
            s.fireCd = Mathf.Min(s.fireCd, live ? 0.12f : 0.2f);
        }
        ShowArms(s);
        if (live) CancelFx(s);
        if (s.isMe) Sfx.Play(Snd.WeaponSwap, live ? 0.45f : 0.35f, live ? 1.35f : 1.1f, 0.06f);
    }
    /// <summary>Cancel flash: afterimages on the seat, plus a cue for the local player.</summary>
    void CancelFx(DuelMode.Duelist s)
    {
        s.cancelT = Time.time;
        // Afterimages show only within 40 m of the local player, or always when there is none.
        if (s.m != null && (me == null || (me.pos - s.pos).sqrMagnitude < 40f * 40f))
        {
            Fx.Afterimage(s.m, new Color(.4f, 1f, 1f), .16f, .7f, 1.04f);
            Fx.Afterimage(s.m, new Color(1f, .35f, .9f), .12f, .5f, .98f);
        }
        // cancelShowT is set to 1 for the local player, together with a blink sound.
        if (s.isMe) { cancelShowT = 1f; Sfx.Play(Snd.Blink, DashLen, 1.6f, .06f); }
    }
    /// <summary>Drops a strafe swing that is already in recovery.</summary>
    void CancelRecovery(DuelMode.Duelist s)
    {
        // Only a strafe swing (kind 0) that is already in recovery is dropped; lunges and earlier
        // phases are left alone.
        if (s.atkT < 0f || s.atkKind != 0 || !InRecovery(s)) return;
        s.atkT = -1f;
        s.lastAtkEnd = Time.time;
    }

    void UpdateMelee(DuelMode.Duelist s, DIn inp, float dt, bool can)
    {
        // ---- Guard held: brace blade, dropping any swing in flight.
        if (can && inp.guard && s.swapT <= 0f && (s.atkT < 0f || InRecovery(s)))
        {
            // The first guarded frame resets guardT and drops the swing; holding after that
            // accumulates guardT.
            if (!s.guard) { s.guard = true; s.guardT = 0f; if (s.atkT >= 0f) { s.atkT = -1f; s.lastAtkEnd = Time.time; }
                if (s.isMe) Sfx.Play(Snd.Click, .25f, .7f, .06f); }
            else s.guardT += dt;
        }
        else if (s.guard) s.guard = false;
        // ---- Swing clock ticks for everyone (pose + hits), incl. puppets.
        if (s.atkT >= 0f)
        {
            s.atkT += dt;
            // Pressing during a strafe swing queues the next step; presses during a lunge are
            // ignored.
            if (inp.attackDown && s.atkKind == 0) s.atkQueued = true;
            MeleeHitCheck(s);
            if (s.atkT >= s.atkLen)
            {
                bool lunged = s.atkKind == 1;
                s.atkT = -1f; s.lastAtkEnd = Time.time;
                // A queued press at the end of the final step wraps the chain back to step 1.
                if (!lunged && s.atkQueued && can && !s.guard)
                { StartAttack(s, s.atkStep >= MaxStep(s.melee) ? 1 : s.atkStep + 1); return; }
            }
            else if (s.atkKind == 0 && s.atkQueued && can && InRecovery(s) && s.atkStep < MaxStep(s.melee))
                StartAttack(s, s.atkStep + 1);
            // No new attack starts on a frame that had a swing running.
            return;
        }
        if (!can || !inp.attackDown || s.swapT > 0f || s.guard) return;
        // Aerial attack on a fresh mid-air press = lunge, not a step-chain continue.
        if (!s.grounded && s.airT > .12f && s.wallT < 0f)
        { StartLunge(s); return; }
        // A press within 0.32 s of a swing ending continues the chain, e.g. after melee 0 step 2
        // it gives step 3, after step 3 it restarts at 1.
        int step = Time.time - s.lastAtkEnd < 0.32f && s.atkStep < MaxStep(s.melee) ? s.atkStep + 1 : 1;
        StartAttack(s, step);
    }

    /// <summary>Strafe step: resets hits, with a forward jolt when grounded.</summary>
    void StartAttack(DuelMode.Duelist s, int step)
    {
        s.atkKind = 0;
        // The step is clamped to 1..MaxStep, so callers may pass an out-of-range step.
        s.atkStep = Mathf.Clamp(step, 1, MaxStep(s.melee));
        s.atkLen = StepLen(s.melee, s.atkStep);
        s.atkT = 0f; s.atkQueued = false; s.guard = false;
        // Clearing the per-seat flags lets this swing hit each victim once.
        for (int i = 0; i < s.atkHits.Length; i++) s.atkHits[i] = false;
        bool heavyStep = s.atkStep >= MaxStep(s.melee);
        // The forward jolt applies only on the ground and outside a dash: 5.5 on the heavy step,
        // 3.2 otherwise.
        if (s.grounded && s.dashT < 0f)
        {
            float jolt = heavyStep ? 5.5f : 3.2f;
            s.vel += s.FlatFwd * jolt;
        }
        SwingFx(s);
    }
    /// <summary>Lunge: aerial attack that resolves on landing.</summary>
    void StartLunge(DuelMode.Duelist s)
    {
        s.atkKind = 1;
        s.atkStep = 1;
        s.atkLen = LungeLen;
        s.atkT = 0f; s.atkQueued = false; s.guard = false;
        // A lunge cancels any dash in progress.
        s.dashT = -1f;
        // A lunge off a wall ends the wall hang.
        if (s.wallT >= 0f) EndWall(s, 0.2f);
        for (int i = 0; i < s.atkHits.Length; i++) s.atkHits[i] = false;
        SwingFx(s);
    }

    void SwingFx(DuelMode.Duelist s)
    {
        var g = BladeGlow(s);
        var d = s.FlatFwd;
        // Effects show within 50 m of the local player; with no local player the distance counts
        // as 0, so they always show.
        if ((me == null ? 0f : (me.pos - s.pos).sqrMagnitude) < 50f * 50f)
        {
            if (s.atkKind == 1) Fx.SlashArc(s.pos + Vector3.up * 1.2f, d, 2.6f, 120f, g, 1.2f, false, .16f, 70f);
            else if (s.melee == 0)
            {
                if (s.atkStep == 3) Fx.SlashArc(s.pos + Vector3.up * 1f, d, 2.9f, 110f, g, 1.4f, false, .18f, 82f);
                else Fx.SlashArc(s.pos + Vector3.up * WallRunMax, d, 2.7f, 150f, g, 1.1f, s.atkStep == 2, .13f, s.atkStep == 2 ? -12f : ResultsWait);
            }
            else if (s.atkStep >= 4) Fx.SlashArc(s.pos + Vector3.up * 1f, d, 2.4f, 340f, g, 1f, false, .12f, 0f);
            else Fx.SlashArc(s.pos + Vector3.up * 1.1f, d, 2f, 70f, g, .9f, s.atkStep % 2 == 0, .09f, s.atkStep % 2 == 0 ? -25 : 25);
        }
        if (s.isMe)
        {
            // The crack sound plays for melee 0 from step 3 on and for every lunge.
            bool crit = (s.melee == 0 && s.atkStep >= 3) || s.atkKind == 1;
            Sfx.Play(crit ? Snd.BladeCrack : Snd.Slash, .45f, s.melee == 1 ? 1.25f : 1f, .06f);
        }
        else NearSound(s, Snd.Slash, .35f, s.melee == 1 ? 1.25f : 1f, 26f);
    }
    void MeleeHitCheck(DuelMode.Duelist s)
    {
        // f is the fraction of the swing done; the Max keeps a zero length from dividing by zero.
        float f = s.atkT / Mathf.Max(NetRate, s.atkLen);
        bool lunge = s.atkKind == 1;
        // Strafe steps hit only between 20% of the swing and the LungeLen fraction; lunges hit
        // from the NetRate fraction onward.
        if (lunge ? f < NetRate : (f < 0.2f || f > LungeLen)) return;
        float rng = MeleeRange(s.melee) + (lunge ? 0.4f : 0f);
        // Cone half-angle: 70 for lunges, 80 for melee 0, 62 for other melee, and 180 (all around)
        // on its final step.
        float ang = lunge ? 70f : (s.melee == 0 ? 80f : (s.atkStep >= 4 ? 180f : 62f));
        Vector3 fwd = s.FlatFwd;
        for (int i = 0; i < duelists.Count; i++)
        {
            var v = duelists[i];
            // atkHits limits each victim to one hit per swing.
            if (v == s || !v.alive || !Enemy(s, v) || s.atkHits[v.seat]) continue;
            Vector3 to = v.pos - s.pos;
            // Lunges allow a wider vertical window.
            if (Mathf.Abs(to.y) > (lunge ? 2.4f : 1.9f)) continue;
            Vector3 flat = Combat.Flat(to); float h = flat.magnitude;
            // The reach check allows MeleeRange plus 0.4 m of flat distance.
            if (h > rng + 0.4f) continue;
            // Within 0.9 m a hit connects regardless of facing.
            if (h > 0.9f && Vector3.Angle(fwd, flat) > ang) continue;
            // Chest-to-chest line of sight is required, so walls block swings.
            if (!LineClear(s.Chest, v.Chest)) continue;
            s.atkHits[v.seat] = true;
            // Knockback pushes horizontally away from the attacker, using facing when the victim
            // is nearly on top.
            Vector3 kbd = h > NetRate ? flat / h : fwd;
            // A lunge deals 28 with melee 0 and Gravity otherwise; strafe steps use the step
            // tables.
            float dmg = lunge ? (s.melee == 0 ? 28f : Gravity) : StepDmg(s.melee, s.atkStep);
            float kb = lunge ? 5f : StepKb(s.melee, s.atkStep);
            float lau = lunge ? 6.5f : StepLaunch(s.melee, s.atkStep);
            float stn = lunge ? 0.6f : StepStun(s.melee, s.atkStep);
            if (!v.grounded && lau <= 0f) lau = 3.2f;    // airborne victims always get a small launch
            MeleeHit(s, v, dmg, kbd * kb, lau, stn);
        }
    }
    void MeleeHit(DuelMode.Duelist a, DuelMode.Duelist v, float dmg, Vector3 kb, float launch, float stun)
    {
        // Under authority damage is applied directly; otherwise a claim is sent and only local
        // feedback plays.
        if (Authority) DamageAuth(v, a, dmg, a.melee, kb, launch, stun, true);
        else { NetSendClaim(a, v, dmg, a.melee, kb, launch, stun, true); if (a.isMe) { Sfx.Play(Snd.BladeHit, .4f, 1.1f, .06f); camPunchV -= 6; } }
    }
    // Lunge landing: shockwave, then a short-range hit on nearby enemies.
    void LungeLanded(DuelMode.Duelist s)
    {
        Color g = BladeGlow(s);
        Fx.Shockwave(s.pos + Vector3.up * InterpDelay, 2.8f, g, 0.8f);
        Fx.Burst(s.pos + Vector3.up * 0.2f, g, 14, 6f, .12f, .45f, 6f, .4f);
        if (s.isMe) { Fx.Shake(.12f, .15f); Sfx.Play(Snd.WallSlam, .4f, 1.2f, .06f); }
        else NearSound(s, Snd.WallSlam, .35f, 1.2f, 26f);
        // Puppet seats play the landing effects but deal no landing hits.
        if (!s.puppet)
        {
            for (int i = 0; i < duelists.Count; i++)
            {
                var v = duelists[i];
                if (v == s || !v.alive || !Enemy(s, v) || s.atkHits[v.seat]) continue;
                Vector3 to = v.pos - s.pos;
                // The landing hit reaches 1.4 m vertically and 2.8 m flat, with no facing or
                // line-of-sight test.
                if (Mathf.Abs(to.y) > 1.4f || Combat.Flat(to).magnitude > 2.8f) continue;
                // atkHits is shared with the swing, so a victim already hit during the lunge is
                // not hit again on landing.
                s.atkHits[v.seat] = true;
                var kbd = Combat.Flat(to); kbd = kbd.sqrMagnitude > .01f ? kbd.normalized : s.FlatFwd;
                MeleeHit(s, v, CounterDmg, kbd * 5f, 6.5f, .5f);
            }
        }
        // Landing ends the lunge and opens the chain window from this moment.
        s.atkT = -1f; s.lastAtkEnd = Time.time;
    }

    void UpdateGun(DuelMode.Duelist s, DIn inp, float dt, bool can)
    {
        if (s.reloadT >= 0f)
        {
            s.reloadT += dt;
            // One shell is loaded every 0.42 s, so filling from empty takes 2.52 s; reaching 6
            // stops the reload.
            if (s.reloadT >= 0.42f)      // one shell loaded per cycle
            {
                s.reloadT = 0f; s.shells++;
                if (s.isMe) Sfx.Play(Snd.Click, .35f, 1.4f, .06f);
                if (s.shells >= 6) { s.shells = 6; s.reloadT = -1f; if (s.isMe) Sfx.Play(Snd.Mine, DashLen, 1.3f, .06f); }
            }
        }
        if (can && inp.reload && s.reloadT < 0f && s.shells < 6) s.reloadT = 0f;   // manual top-up
        if (can && inp.attackDown && s.swapT <= 0f && s.fireCd <= 0f)
        {
            // Firing with shells aborts a reload; pressing on empty starts one with a dry click.
            if (s.shells > 0) { s.reloadT = -1f; Fire(s); }     // firing cancels a top-up
            else if (s.reloadT < 0f) { s.reloadT = 0f; if (s.isMe) Sfx.Play(Snd.Click, .4f, .6f, .06f); }
        }
        // An empty gun starts reloading on its own once the fire cooldown has run out.
        if (s.shells == 0 && s.reloadT < 0f && s.fireCd <= 0f) s.reloadT = 0f;     // auto-reload when empty
    }

    /// <summary>Trigger pull: nine pellets fan out from the aim direction, damage is
    /// summed per seat, then applied with knockback, launch and stun (directly on the
    /// authority, otherwise sent as a claim).</summary>
    void Fire(DuelMode.Duelist s)
    {
        s.shells--;
        s.fireCd = PumpTime;
        s.lastShotT = Time.time;
        Vector3 muz = Muzzle(s);
        // Pellets fan around the line from the muzzle to the aim point, falling back to facing if
        // the two nearly coincide.
        Vector3 aim = AimPoint(s, muz) - muz;
        if (aim.sqrMagnitude < 0.01f) aim = s.Fwd;
        aim.Normalize();
        // The damage and distance tables hold 8 seats, indexed by seat number.
        for (int i = 0; i < 8; i++) { shotDmg[i] = 0f; shotDist[i] = 999f; }
        shotEnds.Clear();
        int maxP = 0;
        // u and v span the plane across the aim; the right axis replaces up when aiming nearly
        // straight up or down.
        var u = Vector3.Cross(aim, Mathf.Abs(aim.y) > .9f ? Vector3.right : Vector3.up).normalized;
        var v = Vector3.Cross(aim, u);
        for (int p = 0; p < 9; p++)
        {
            // Pellet 0 flies dead centre; the first few stay in a tighter inner cone.
            float ang = p == 0 ? 0f : UnityEngine.Random.Range(0f, ShotSpread) * (p < 4 ? .5f : 1f);
            float az = UnityEngine.Random.Range(0f, 6.2831855f);
            // Each pellet tilts by tan(angle) toward azimuth az, which places it in a cone of that
            // half-angle.
            var dir = (aim + (u * Mathf.Cos(az) + v * Mathf.Sin(az)) * Mathf.Tan(ang * Mathf.Deg2Rad)).normalized;
            var h = TraceShot(s, muz, dir, ShotRange);
            shotEnds.Add(h.point);
            if (h.victim != null)
            {
                // Full damage up to 8 m, then a linear fall to 25% over the next LvR metres; each
                // pellet deals at most 8, so 9 pellets reach 72.
                float fall = h.dist < 8f ? 1f : Mathf.Lerp(1f, 0.25f, (h.dist - 8f) / LvR);
                shotDmg[h.victim.seat] += 8f * fall;
                shotDist[h.victim.seat] = Mathf.Min(shotDist[h.victim.seat], h.dist);
            }
            else if (h.world && maxP++ < 3) Fx.Sparks(h.point, h.normal, GunGlow, 4, 6f, .7f, .2f);
        }
        ShotFx(s, muz, shotEnds);
        NetSendShot(s, muz, shotEnds);
        for (int i = 0; i < 8; i++)
        {
            if (shotDmg[i] <= 0f) continue;
            var vic = BySeat(i); if (vic == null) continue;
            var kbd = Combat.Flat(vic.pos - s.pos); kbd = kbd.sqrMagnitude > .01f ? kbd.normalized : s.FlatFwd;
            // The point-blank test uses the nearest pellet to land on that seat.
            bool point = shotDist[i] < 6f;      // close point-blank connection
            float kb = point ? 6.5f : 2.5f;
            float lau = point && shotDmg[i] > ShotRange ? 3.5f : 0f;
            // Stun rises to 0.32 s above 50 summed damage, e.g. 7 full pellets (56).
            float stn = shotDmg[i] > 50f ? .32f : .12f;
            // Weapon id 2 marks the gun, set apart from the blade ids 0 and 1.
            if (Authority) DamageAuth(vic, s, shotDmg[i], 2, kbd * kb, lau, stn, false);
            else NetSendClaim(s, vic, shotDmg[i], 2, kbd * kb, lau, stn, false);
        }
        s.push += -s.FlatFwd * 1.6f;        // gentle recoil
        if (s.isMe)
        {
            // The local player also gets a pitch kick, a screen shake and a FOV kick that
            // UpdateDuelCamera decays.
            kickPitch += 5.5f;
            Fx.Shake(.09f, .12f);           // small view shake per shot
            fovKick += 3f;                  // per-shot widen, decays in UpdateDuelCamera
        }
    }
    Vector3 Muzzle(DuelMode.Duelist s)
    {
        // When the gun hand is shown, the muzzle sits 0.95 m along its forward.
        if (s.gunHand != null && s.gunHand.gameObject.activeInHierarchy)
            return s.gunHand.position + s.gunHand.forward * .95f;
        // Otherwise it is placed from yaw: 1.35 m up, 0.28 m right and 0.8 m ahead.
        var r = Quaternion.Euler(0f, s.yaw, 0f);
        return s.pos + Vector3.up * 1.35f + r * new Vector3(.28f, 0f, .8f);
    }
    /// <summary>Point the pellets converge on. Local player = the camera ray, started
    /// past the own body. Everyone else = a ray along facing, capped at 80 m.</summary>
    Vector3 AimPoint(DuelMode.Duelist s, Vector3 muzzle)
    {
        if (s == me && cam != null && CamRay(out var o, out var d))
        {
            // The trace starts 0.4 m past the shooter's chest, so anything between the camera and
            // the body is skipped.
            float tm = Vector3.Distance(o, s.Chest) + .4f;
            return TraceShot(s, o + d * tm, d, 120f).point;
        }
        var f = s.Fwd;
        if (MapRay(s.HeadC, f, 80f, out var h)) return h.point;
        return s.HeadC + f * 80f;
    }
    /// <summary>One pellet: world ray first, then hit tests vs living enemies.</summary>
    ShotHit TraceShot(DuelMode.Duelist shooter, Vector3 o, Vector3 d, float range)
    {
        // A miss ends at full range with a normal facing back along the ray.
        var r = new ShotHit { point = o + d * range, dist = range, normal = -d };
        if (MapRay(o, d, range, out var hh)) { r.point = hh.point; r.normal = hh.normal; r.dist = hh.distance; r.world = true; }
        for (int i = 0; i < duelists.Count; i++)
        {
            var v = duelists[i];
            if (v == shooter || !v.alive || !Enemy(shooter, v)) continue;
            // Only enemies nearer than the current hit replace it, so the nearest wins and a
            // duelist hit clears the world flag.
            float t = HitDuelist(v, o, d, r.dist);
            if (t < 0f || t > r.dist) continue;
            r.dist = t; r.point = o + d * t; r.normal = -d; r.victim = v; r.world = false;
        }
        return r;
    }
    }
}
