/*
 * Runs each driver's race physics and track events: ramp lift, landings, falls, shortcut branches,
 * lap counting, boosts and hazards, damage, destruction, respawn, and kart-to-kart pushes. All of
 * it reads and changes state held on each Driver, above all its projection `hit` onto the current
 * path and its countdown timers (invulnT, hurtT, boostT, deadT). Distances along a path are in `s`
 * units, and on closed paths a signed gap is wrapped by one length to stay within half a length
 * either way. Hurt hands off to Explode when hp reaches zero, and Explode or FallCheck sets dead
 * and deadT before RespawnDriver puts the driver back on its stored safe position.
 */
using UnityEngine;

namespace SelvaNex
{
    public partial class KartMode : MonoBehaviour, IHallMode
    {
        /// <summary>
        /// Gives the height of the first matching ramp under a point: zero until 6 units before
        /// ramp.s, then rising linearly to 0.92 at ramp.s, held up to 0.3 past it; a point more
        /// than ramp.half to the side gets no lift. Example: ds = -3 gives 0.92 * 3/6 = 0.46.
        /// </summary>
        private float RampLift(KPath path, float s, float lat)
        {
            for (int i = 0; i < ramps.Count; i++)
            {
                KRamp ramp = ramps[i];
                if (ramp.path != path || Mathf.Abs(lat) > ramp.half)
                    continue;
                float ds = s - ramp.s;
                // On a closed path of length 200 with a ramp at 198, s = 194 gives ds = -4 and
                // lift 0.31, while s = 2 gives -196, wrapped to +4, which is past the window and
                // so gets no lift.
                if (path.closed)
                {
                    if (ds < -path.len * 0.5f) ds += path.len;
                    else if (ds > path.len * 0.5f) ds -= path.len;
                }
                if (ds >= -6f && ds <= 0.3f)
                    return 0.92f * Mathf.Clamp01((ds + 6f) / 6f);
            }
            return 0f;
        }

        /// <summary>
        /// Handles touchdown with the landing impact speed: it pays out a trick done in the air,
        /// plays heavier effects above impact 9, and always clears gliding at the end.
        /// </summary>
        private void Landed(Driver d, float impact)
        {
            // A drifting kart keeps its hop state through the landing.
            if (!d.drifting)
                d.hopping = false;

            if (d.trickDone)
            {
                d.trickDone = false;
                // A trick completed during the jump turns into a short boost on landing, and
                // trickDone is cleared so it pays only once.
                StartBoost(d, 0.9f, 1.3f);
                if (Near(d.pos, 50f))
                {
                    Fx.Burst(d.pos + d.up * 0.6f, new Color(0.6f, 1f, 1f), 16, 7f, 0.14f, 0.45f, 3f, 0.6f, null);
                    Fx.Shockwave(d.pos + d.up * 0.1f, 2.6f, new Color(0.55f, 0.95f, 1f), 0.5f);
                }
                if (d == me)
                {
                    Toast("MANOBRA!", new Color(0.6f, 1f, 1f), 0.9f);
                    Sfx.Play(Snd.Dash, 0.5f, 1.3f, 0f);
                    Sfx.Play(Snd.Tada, 0.25f, 1.3f, 0.06f);
                }
            }

            if (impact > 9f)
            {
                // Impact 15 gives bounce 0.6, shake 0.125 and camDip 0.68; bounce is capped at 1
                // from impact 25 up.
                d.bounce = Mathf.Min(1f, impact / 25f);
                if (Near(d.pos, 40f))
                {
                    // The zone theme index is forced into 0..4, and theme 0 is used when the
                    // driver has no valid projection.
                    Color shoulder = zoneThemes[Mathf.Clamp(d.hitOk ? d.hit.th : 0, 0, 4)].shoulder;
                    Fx.Burst(d.pos + d.up * 0.2f, Color.Lerp(shoulder, new Color(0.9f, 0.88f, 0.8f), 0.5f), 8 + Mathf.RoundToInt(impact * 0.4f), 4f + impact * 0.1f, 0.15f, 0.4f, 8f, 0.6f, null);
                    Vector3 right = Vector3.Cross(d.up, d.fwd).normalized;
                    // For each Sides offset, four dust motes start that far along the kart's right
                    // axis and fly outward at 3 to 6 times that offset.
                    foreach (float side in Sides)
                    {
                        for (int i = 0; i < 4; i++)
                        {
                            Fx.Mote(d.pos + right * side + d.fwd * Random.Range(-1f, 1f), right * (side * Random.Range(3f, 6f)) + d.up * 1.2f, new Color(0.92f, 0.9f, 0.85f), new Color(0.8f, 0.78f, 0.72f, 0f), Random.Range(0.35f, 0.6f), 0.5f, -0.5f);
                        }
                    }
                }
                if (d == me)
                {
                    Sfx.Play(Snd.Land, 0.35f, 1.1f, 0.06f);
                    Fx.Shake(Mathf.Clamp01(impact / 30f) * 0.25f, 0.15f);
                    camDip = Mathf.Max(camDip, Mathf.Clamp01(impact / 22f));
                }
            }

            if (d.gliding)
            {
                if (d == me)
                {
                    Sfx.Play(Snd.WingOpen, 0.3f, 0.8f, 0.06f);
                    Sfx.Play(Snd.Land, 0.25f, 1.3f, 0.06f);
                }
                if (Near(d.pos, 40f))
                    Fx.Burst(d.pos + d.up * 0.2f, new Color(0.85f, 0.95f, 1f), 10, 4f, 0.14f, 0.4f, 6f, 0.6f, null);
            }
            d.gliding = false;
        }

        /// <summary>
        /// Marks a live driver as fallen when it has no projection, sits too far below or away from
        /// the track, stays airborne too long, or drops more than 120 below Origin.
        /// </summary>
        private void FallCheck(Driver d)
        {
            if (d.dead)
                return;

            bool offTrack = !d.hitOk;
            // Gliding loosens the height limit from -14 to -22 and adds a 70-unit distance limit;
            // both checks need a valid projection.
            bool tooLow = d.hitOk && (d.hit.h < (d.gliding ? -22f : -14f) || d.gliding && d.hit.dist > 70f);
            // The 4.5 second airtime limit never applies while gliding.
            bool airTooLong = d.airT > 4.5f && !d.gliding;
            if (!offTrack && !tooLow && !airTooLong && d.pos.y > Origin.y - 120f)
                return;

            d.dead = true;
            d.fell = true;
            // fell = true tells RespawnDriver to keep the current hp instead of refilling it.
            d.deadT = FallDelay;
            d.drifting = false;
            d.boostT = 0f;
            d.vel = Vector3.zero;
            d.vm?.SetHidden(true);
            if (Near(d.pos, 80f))
                Fx.Burst(d.pos, theme.rune, 14, 6f, 0.15f, 0.6f, 2f, 0.6f, null);
            if (d == me)
            {
                Toast("CAIU!", new Color(0.6f, 0.85f, 1f), 1.2f);
                Sfx.Play(Snd.Wind, 0.5f, 0.6f, 0f);
            }
            // In battle a fall costs 20 hp but never takes hp below 1, so falling alone cannot
            // destroy a kart: hp 15 becomes 1.
            if (battle)
                d.hp = Mathf.Max(1f, d.hp - 20f);
        }

        /// <summary>
        /// Moves a driver between the main path and shortcut branches. On main it looks for a
        /// branch it can enter, and on a branch it rejoins main near the branch end.
        /// </summary>
        private void BranchSwitch(Driver d, float t)
        {
            ref KHit hit = ref d.hit;
            if (!d.path.branch)
            {
                for (int i = 0; i < branches.Count; i++)
                {
                    KPath branch = branches[i];
                    // ds is how far the driver is past the branch start on main, and only
                    // negatives are wrapped, so entry is allowed only 0..25 units past mainD0.
                    float ds = hit.s - branch.mainD0;
                    if (ds < -main.len * 0.5f)
                        ds += main.len;
                    // lat * splitLat must reach 0.3 of the half-width, so the driver has to lean
                    // toward the side splitLat points to, and the branch gate must be open at time
                    // t.
                    if (ds < 0f || ds > 25f || hit.lat * branch.splitLat < hit.half * 0.3f || !GateOpen(branch, t))
                        continue;
                    int hint = 0;
                    KHit branchHit;
                    // The switch happens only if the kart projects onto the branch within 4 units;
                    // otherwise later branches are tried.
                    if (Project(branch, d.pos, ref hint, out branchHit, true) && branchHit.dist <= 4f)
                    {
                        d.path = branch;
                        d.hint = hint;
                        d.hit = branchHit;
                        if (d == me)
                            Toast("ATALHO!", Gui.Accent, 0.9f);
                        return;
                    }
                }
                return;
            }

            // Within 1.5 units of the branch end, the driver is projected back onto main,
            // searching from the main index at mainD1.
            if (hit.s >= d.path.len - 1.5f)
            {
                int hint = IndexAt(main, d.path.mainD1);
                KHit mainHit;
                if (Project(main, d.pos, ref hint, out mainHit, true))
                {
                    d.path = main;
                    d.hint = hint;
                    d.hit = mainHit;
                }
            }
        }

        /// <summary>
        /// Adds the wrapped change in main-path distance to raceDist, tracks wrong-way time and
        /// counts laps; none of this runs in battle.
        /// </summary>
        private void UpdateRaceProgress(Driver d)
        {
            if (!d.hitOk || main == null || battle)
                return;

            float mainS = d.path.MainD(d.hit.s, main.len);
            float delta = mainS - d.mainS;
            if (delta < -main.len * 0.5f) delta += main.len;
            else if (delta > main.len * 0.5f) delta -= main.len;
            // A jump of more than 60 units in one update is zeroed, so it neither adds nor removes
            // progress.
            if (Mathf.Abs(delta) > 60f)
                delta = 0f;
            d.raceDist += delta;
            d.mainS = mainS;

            // Facing more than about 110 degrees away from the path tangent while grounded above
            // speed 5 builds wrongT, with each frame's step capped at 0.05 s; anything else resets
            // it.
            if (d.grounded && Vector3.Dot(d.fwd, d.hit.f) < -0.35f && d.fwdSpeed > 5f)
                d.wrongT += Mathf.Min(Time.unscaledDeltaTime, 0.05f);
            else
                d.wrongT = 0f;

            if (d.finished)
                return;

            // A lap counts when floor(raceDist / len) passes lapsDone, and only from 1 up, so
            // negative distance before the start line adds nothing. Example: len 1000 and raceDist
            // 2003 give lap 2.
            int lap = Mathf.FloorToInt(d.raceDist / main.len);
            if (lap > d.lapsDone && lap >= 1)
            {
                d.lapsDone = lap;
                float now = RaceT;
                d.lastLap = now - d.lapStart;
                if (d.bestLap < 0f || d.lastLap < d.bestLap)
                    d.bestLap = d.lastLap;
                d.lapStart = now;
                if (lap >= laps)
                {
                    LocalFinished(d, now);
                    return;
                }
                if (d == me)
                {
                    // With laps = 3, lap 2 is the last one; otherwise the toast shows the lap
                    // being started, lap + 1.
                    bool finalLap = lap == laps - 1;
                    Toast(finalLap ? "ÚLTIMA VOLTA!" : "VOLTA " + (lap + 1) + "/" + laps, finalLap ? new Color(1f, 0.5f, 0.4f) : Gui.Accent, 1.6f);
                    Sfx.Play(finalLap ? Snd.Alarm : Snd.Chime, 0.5f, finalLap ? 1.2f : 1.4f, 0f);
                }
            }
        }

        /// <summary>
        /// Applies ramp launches, boost pads, box and ring pickups, and moving-hazard hits to a
        /// driver that has a valid projection.
        /// </summary>
        private void TrackEvents(Driver d, float t)
        {
            if (!d.hitOk)
                return;

            ref KHit hit = ref d.hit;
            for (int i = 0; i < ramps.Count; i++)
            {
                KRamp ramp = ramps[i];
                if (ramp.path != d.path || !d.grounded)
                    continue;
                float ds = hit.s - ramp.s;
                if (d.path.closed)
                {
                    // This wrap uses main.len even when the ramp's path is a closed branch.
                    if (ds < -main.len * 0.5f) ds += main.len;
                    if (ds > main.len * 0.5f) ds -= main.len;
                }
                // A ramp fires only for a grounded kart 0..2.5 units past ramp.s, within its
                // half-width and at speed 8 or more.
                if (ds < 0f || ds > 2.5f || Mathf.Abs(hit.lat) > ramp.half || d.fwdSpeed < 8f)
                    continue;

                // Speed 20 and power 1 give an upward kick of 5.5 + 6.4 = 11.9 along the track
                // normal.
                float lift = (5.5f + d.fwdSpeed * 0.32f) * ramp.power;
                d.vel += hit.up * lift;
                d.grounded = false;
                // noGround and trickWin open a short window with no ground snap and a 0.6 s trick
                // window; drifting ends here.
                d.noGround = 0.25f;
                d.trickWin = 0.6f;
                d.trickDone = false;
                d.hopping = false;
                if (d.drifting)
                    EndDrift(d, true);
                if (ramp.glide)
                {
                    d.gliding = true;
                    if (d == me)
                    {
                        Toast("ASAS ARCANAS!", new Color(0.7f, 1f, 1f), 1.1f);
                        Sfx.Play(Snd.WingOpen, 0.6f, 1.1f, 0f);
                    }
                }
                else if (d == me)
                {
                    Sfx.Play(Snd.Whistle, 0.25f, 1.6f, 0.06f);
                }
                // Only the first qualifying ramp fires per update.
                break;
            }

            if (d.grounded)
            {
                for (int i = 0; i < boosts.Count; i++)
                {
                    KBoost boost = boosts[i];
                    if (boost.path != d.path)
                        continue;
                    float ds = hit.s - boost.s;
                    // A pad fires within 2.4 units along the path and its half-width plus 0.3
                    // across, but not while boostT is already at 0.9 or more.
                    if (ds < -2.4f || ds > 2.4f || Mathf.Abs(hit.lat - boost.lat) > boost.w * 0.5f + 0.3f || d.boostT >= 0.9f)
                        continue;
                    StartBoost(d, 1.25f, 1.42f);
                    if (d == me)
                    {
                        Sfx.Play(Snd.Dash, 0.6f, 1.4f, 0f);
                        Sfx.Play(Snd.Zap, 0.25f, 1.6f, 0.06f);
                        Fx.Shake(0.1f, 0.12f);
                        camKick = Mathf.Max(camKick, 1.3f);
                    }
                    if (Near(d.pos, 40f))
                    {
                        Fx.Burst(d.pos + d.up * 0.4f, new Color(0.4f, 0.9f, 1f), 14, 8f, 0.13f, 0.35f, 2f, 0.6f, null);
                        Fx.Shockwave(d.pos + d.up * 0.1f, 2.2f, new Color(0.45f, 0.85f, 1f), 0.45f);
                    }
                }
            }

            BoxPickups(d, t);
            RingCheck(d, t);

            // Hazards are skipped during hurt, invulnerability or dragon time; the first hazard
            // that hits applies Hurt with no attacker (-1).
            if (d.hurtT <= 0f && d.invulnT <= 0f && d.dragonT <= 0f)
            {
                for (int i = 0; i < dyns.Count; i++)
                {
                    KDyn dyn = dyns[i];
                    float dmg, spin;
                    Vector3 push;
                    if (dyn.path == d.path && dyn.In(hit.s) && dyn.Hit(d.pos, hit.s, hit.lat, t, out dmg, out spin, out push))
                    {
                        Hurt(d, dmg, spin, -1, push);
                        // hurtT is set to 1.2 after Hurt, replacing Hurt's 0.35 minimum, and the
                        // method returns at once.
                        d.hurtT = 1.2f;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Applies a hit: it returns early for dead, eliminated or invulnerable drivers and for
        /// finished racers outside battle; a shield takes the whole hit; otherwise hp, spin and
        /// push are applied and network event 1 is sent.
        /// </summary>
        private void Hurt(Driver d, float dmg, float spin, int attacker, Vector3 push)
        {
            if (d == null || d.dead || d.outOfBattle || d.finished && !battle)
                return;
            if (d.invulnT > 0f || d.dragonT > 0f)
                return;
            if (d.shieldT > 0f)
            {
                // A shield absorbs the entire hit and gives 0.6 s of invulnerability.
                PopShield(d);
                d.invulnT = 0.6f;
                NetEvent(3, d.seat, 0, 0f);
                return;
            }

            // Damage is rounded with a floor of 1: 0.3 becomes 1 and 7.6 becomes 8.
            int damage = Mathf.Max(1, Mathf.RoundToInt(dmg));
            d.hp -= damage;
            if (spin > 0f)
            {
                // Spin keeps the longer of the current and new spin time, ends any drift and
                // cancels boost.
                d.spinT = Mathf.Max(d.spinT, spin);
                if (d.drifting)
                    EndDrift(d, false);
                d.boostT = 0f;
            }
            d.vel += push;
            // A push longer than 1 unit lifts the kart off the ground for 0.12 s so the push
            // carries.
            if (push.sqrMagnitude > 1f)
            {
                d.grounded = false;
                d.noGround = 0.12f;
            }
            d.hurtT = Mathf.Max(d.hurtT, 0.35f);
            if (Near(d.pos, 50f))
                Fx.Text("-" + damage, d.pos + d.up * 2.2f, new Color(1f, 0.45f, 0.4f), 1.1f, 0.8f);
            if (d == me)
            {
                Sfx.Play(Snd.HeavyHit, 0.55f, 1.1f, 0.06f);
                Fx.Shake(0.35f, 0.25f);
                hurtFlash = 1f;
            }
            // Damage is credited to the attacker only when its seat matches a driver.
            Driver source = attacker >= 0 ? BySeat(attacker) : null;
            if (source != null)
                source.dmgDealt += damage;
            NetEvent(1, d.seat, attacker, damage);
            // Reaching zero hp destroys the kart and sends the explosion event.
            if (d.hp <= 0f)
                Explode(d, attacker, true);
        }

        /// <summary>
        /// Removes the shield and plays its break effects.
        /// </summary>
        private void PopShield(Driver d)
        {
            d.shieldT = 0f;
            if (Near(d.pos, 50f))
                Fx.Burst(d.pos + d.up * 1f, new Color(0.5f, 0.85f, 1f), 18, 7f, 0.14f, 0.5f, 4f, 0.6f, null);
            if (d == me)
            {
                Sfx.Play(Snd.Shatter, 0.5f, 1.4f, 0.06f);
                Toast("O ESCUDO TE PROTEGEU!", new Color(0.55f, 0.9f, 1f), 1f);
            }
        }

        /// <summary>
        /// Destroys a driver once; send = false skips network event 2 and only changes local state.
        /// </summary>
        private void Explode(Driver d, int attacker, bool send)
        {
            if (d.dead)
                return;

            d.dead = true;
            // fell = false makes RespawnDriver restore full hp.
            d.fell = false;
            d.deadT = RespawnDelay;
            d.hp = 0f;
            d.drifting = false;
            d.boostT = 0f;
            ExplodeFx(d);
            if (send)
                NetEvent(2, d.seat, attacker, 0f);

            // In battle each destruction costs a life, and the killer gets a KO unless the driver
            // destroyed itself; at zero lives the driver is out for good.
            if (battle)
            {
                d.lives--;
                Driver killer = attacker >= 0 ? BySeat(attacker) : null;
                if (killer != null && killer != d)
                    killer.kos++;
                if (d.lives <= 0)
                {
                    d.outOfBattle = true;
                    if (d == me)
                        Toast("VOCÊ FOI ELIMINADO!", new Color(1f, 0.45f, 0.4f), 2.5f);
                }
            }
            // The local player sees the destroyed toast only if still in the game.
            if (d == me && !d.outOfBattle)
                Toast("DESTRUÍDO!", new Color(1f, 0.5f, 0.35f), 1.5f);
        }

        /// <summary>
        /// Hides the kart's view and, within 120 units, plays explosion, debris and sound.
        /// </summary>
        private void ExplodeFx(Driver d)
        {
            d.vm?.SetHidden(true);
            if (!Near(d.pos, 120f))
                return;

            // The team index is wrapped with modulo over TeamColors; a driver with a negative team
            // uses its own paint.
            Color paint = d.team >= 0 ? TeamColors[d.team % TeamColors.Length] : PaintColor(d.paint, d.veh);
            Fx.Burst(d.pos + d.up * 0.8f, new Color(1f, 0.6f, 0.25f), 26, 11f, 0.2f, 0.7f, 8f, 0.6f, null);
            Fx.Burst(d.pos + d.up * 0.8f, d.def.glow, 16, 8f, 0.16f, 0.6f, 2f, 0.6f, null);
            Fx.Shockwave(d.pos, 4f, new Color(1f, 0.55f, 0.25f), 1.2f);
            SpawnDebris(d.pos + d.up * 0.7f, d.vel * 0.4f, paint, d.def.glow, 22);
            Sfx.Play(Snd.Explosion, d == me ? 0.8f : 0.45f, 1f, 0.06f);
            if (d == me)
            {
                Fx.Shake(0.7f, 0.45f);
                return;
            }
            if (Near(d.pos, 18f))
                Fx.Shake(0.3f, 0.25f);
        }

        /// <summary>
        /// Brings a dead driver back unless it is out of battle, which leaves it dead.
        /// </summary>
        private void RespawnDriver(Driver d)
        {
            if (d.outOfBattle)
            {
                d.dead = true;
                return;
            }

            d.dead = false;
            KPath path = d.safePath ?? main;
            // In battle the driver reappears half a main lap from its safe point; in a race it
            // goes 4 units behind it, clamped on open paths.
            float s = battle ? Mathf.Repeat(d.safeS + main.len * 0.5f, main.len) : d.safeS - 4f;
            if (!path.closed)
                s = Mathf.Clamp(s, 0f, path.len);
            Vector3 fwd, up, right;
            Vector3 point = PathPoint(path, s, out fwd, out up, out right);
            d.path = path;
            d.hint = IndexAt(path, s);
            d.pos = point + up * 0.4f;
            d.fwd = fwd;
            d.up = d.visUp = up;
            d.visInit = false;
            // It restarts at a quarter of top speed, airborne, with spin, freeze and slow cleared
            // and 2 s of invulnerability.
            d.vel = fwd * TopSpeed(d) * 0.25f;
            d.grounded = false;
            d.noGround = 0f;
            d.gliding = false;
            d.spinT = d.frozenT = d.slowT = 0f;
            // A driver that fell with hp left keeps that hp; any other case refills to maxHp.
            if (!d.fell || d.hp <= 0f)
                d.hp = d.maxHp;
            d.fell = false;
            d.invulnT = 2f;
            d.airT = 0f;
            d.vm?.SetHidden(false);

            d.hitOk = Project(path, d.pos, ref d.hint, out d.hit, true);
            if (d.hitOk)
            {
                float mainS = path.MainD(d.hit.s, main.len);
                float delta = mainS - d.mainS;
                if (delta < -main.len * 0.5f) delta += main.len;
                else if (delta > main.len * 0.5f) delta -= main.len;
                // The wrapped change in main distance goes into raceDist only in races, so
                // stepping back 4 units takes 4 off progress; battle updates only mainS.
                if (!battle)
                    d.raceDist += delta;
                d.mainS = mainS;
            }

            if (Near(d.pos, 90f))
            {
                Fx.Lightning(d.pos + Vector3.up * 26f, d.pos, new Color(0.7f, 0.9f, 1f), 0.2f, 9, 0.3f);
                Fx.Burst(d.pos + up * 0.6f, new Color(0.6f, 0.9f, 1f), 18, 6f, 0.15f, 0.5f, 2f, 0.6f, null);
            }
            if (d == me)
            {
                Sfx.Play(Snd.Portal, 0.5f, 1.2f, 0f);
                SnapCamera();
            }
        }

        /// <summary>
        /// Resolves overlaps between each pair of live karts once (j &gt; i) and skips pairs where
        /// both are puppets.
        /// </summary>
        private void Collisions(float dt)
        {
            for (int i = 0; i < drivers.Count; i++)
            {
                Driver a = drivers[i];
                if (a.go == null || !a.Alive)
                    continue;
                for (int j = i + 1; j < drivers.Count; j++)
                {
                    Driver b = drivers[j];
                    if (b.go == null || !b.Alive)
                        continue;
                    if (a.puppet && b.puppet)
                        continue;

                    Vector3 delta = b.pos - a.pos;
                    float reach = 2.1f;
                    float distSq = delta.sqrMagnitude;
                    if (distSq > reach * reach || distSq < 1e-06f)
                        continue;

                    float dist = Mathf.Sqrt(distSq);
                    Vector3 normal = delta / dist;
                    // The push normal is flattened onto a's ground plane; pairs stacked straight
                    // along a's up axis are skipped.
                    normal -= a.up * Vector3.Dot(normal, a.up);
                    if (normal.sqrMagnitude < 0.0001f)
                        continue;
                    normal.Normalize();

                    // Mass is weight + 1, or 50 in dragon mode. Weights 1 and 3 give masses 2 and
                    // 4, so a takes 4/6 of the separation and b takes 2/6.
                    float massA = a.def.weight + 1f;
                    float massB = b.def.weight + 1f;
                    if (a.dragonT > 0f) massA = 50f;
                    if (b.dragonT > 0f) massB = 50f;
                    float overlap = reach - dist;
                    float shareA = massB / (massA + massB);
                    float shareB = massA / (massA + massB);
                    // A puppet is never moved: the other kart takes the whole separation and
                    // velocity change.
                    if (b.puppet)
                    {
                        shareA = 1f;
                        shareB = 0f;
                    }
                    if (a.puppet)
                    {
                        shareA = 0f;
                        shareB = 1f;
                    }
                    a.pos -= normal * overlap * shareA;
                    b.pos += normal * overlap * shareB;

                    // Velocity is changed only when the karts are closing; the closing speed is
                    // removed with a 1.25 factor, split by the same shares.
                    float closing = Vector3.Dot(a.vel - b.vel, normal);
                    if (closing <= 0f)
                        continue;

                    a.vel -= normal * closing * shareA * 1.25f;
                    b.vel += normal * closing * shareB * 1.25f;
                    if (closing > 6f && Near((a.pos + b.pos) * 0.5f, 40f))
                    {
                        Fx.Sparks((a.pos + b.pos) * 0.5f + a.up * 0.6f, a.up + normal, new Color(1f, 0.9f, 0.6f), 8, 8f, 0.6f, 0.25f);
                        if (a == me || b == me)
                            Sfx.Play(Snd.Bonk, Mathf.Clamp01(closing / 18f) * 0.5f, 1f, 0.06f);
                    }

                    // A dragon kart deals 30 damage with 1.2 s spin and a push; otherwise closing
                    // above 10 hurts both. Closing 14 with share 0.667 gives 4 * 0.9 * 0.667 * 2 =
                    // 4.8, which rounds to 5.
                    if (a.dragonT > 0f && !b.puppet)
                    {
                        Hurt(b, 30f, 1.2f, a.seat, normal * 10f + b.up * 6f);
                    }
                    else if (b.dragonT > 0f && !a.puppet)
                    {
                        Hurt(a, 30f, 1.2f, b.seat, -normal * 10f + a.up * 6f);
                    }
                    else if (closing > 10f)
                    {
                        if (!a.puppet)
                            Hurt(a, (closing - 10f) * 0.9f * shareA * 2f, 0f, b.seat, Vector3.zero);
                        if (!b.puppet)
                            Hurt(b, (closing - 10f) * 0.9f * shareB * 2f, 0f, a.seat, Vector3.zero);
                    }
                }
            }
        }
    }
}
