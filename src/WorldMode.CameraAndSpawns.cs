/*
 * Drives the world camera each frame and runs the zone, monster-spawn, boss, duel-music and
 * cape-refresh upkeep around it. UpdateCamera first resolves toggles: cinematic, free pointer and
 * V. It then decides cursor lock, applies zoom and orbit input, and finally poses the rig for
 * exactly one of boat, Action Cam, classic third person or the isometric view, returning early
 * from the first that applies. Fields such as actionDist, actionPitch, wasAction, freeLook and
 * trainCamPrev carry camera state across frames, so entry and exit code restores what an earlier
 * frame changed. UpdateSpawns keeps liveSpots and the fighters list in step with spawn spots,
 * creating monsters through SpawnMonster and removing them on despawn or loss of ownership.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        // ============================================================ CAMERA ==
        void UpdateCamera(float dt)
        {
            // Nothing below runs without a rig, so all camera fields keep their last values until
            // CameraRig.I exists.
            CameraRig rig = CameraRig.I;
            if (rig == null) { return; }
            // When StarterDemo reports true, the rest of the frame is skipped, including the
            // cursor and zoom logic.
            if (StarterDemo(rig, dt)) { return; }
            // Tavern view only counts when the tavern does not ask for the normal camera; it
            // blocks the Action Cam and later pins the pitch at 74.
            bool onTavernCam = curTavern != null && !curTavern.normalCam;
            // Cinematic toggle (Scroll Lock); Escape leaves it.
            if ((InputUtil.KeyDown(AVKey.ScrollLock) && !chatOpen) ||
                (Cinematic && InputUtil.KeyDown(AVKey.Escape)))
            {
                // Escape only toggles while cinematic is already on, so it can leave cinematic but
                // never enter it; Scroll Lock works both ways outside chat.
                Cinematic = !Cinematic;
                InputUtil.CinematicLock = Cinematic;
                // Leaving restores the body and the remembered Action Cam distance; entering
                // clamps pitch into -25..40 before the wider cinematic range applies.
                if (!Cinematic) { SetCinematicBody(false); rig.followDist = actionDist; rig.fovBoost = 0f; }
                if (Cinematic) { actionPitch = Mathf.Clamp(actionPitch, -25f, 40f); }
            }
            // Checked every frame, so cinematic is dropped as soon as any camera-owning state (no
            // player, death, boat, craft cam, karaSlot) begins.
            if (Cinematic && (player == null || dead || onBoat || craftCam || karaSlot >= 0))
            {
                Cinematic = false; SetCinematicBody(false);
            }
            // Re-synced after the forced exit above so the input lock never outlives cinematic
            // mode.
            InputUtil.CinematicLock = Cinematic;
            // The fast Action Cam over-the-shoulder view (third person).
            bool action = (CameraPrefs.ActionCam || Cinematic || AnyFP) && player != null && !dead
                && !craftCam && karaSlot < 0 && !onBoat && !onTavernCam;
            // Alt (or Ctrl on land) toggles a free pointer in Action Cam.
            if (action && !chatOpen && dialog == null && player != null && !BmOn)
            {
                // Alt works anywhere; Ctrl does not toggle while flying, and in survival it does
                // not toggle while swimming or diving.
                if (InputUtil.KeyDown(AVKey.Alt)
                    || (InputUtil.KeyDown(AVKey.Ctrl) && !player.flying
                        && (!inSurvival || (!player.swimming && !player.diving))))
                {
                    cursorFree = !cursorFree;
                    // Unscaled time, so the stamp is unaffected by time scale.
                    cursorHintT = Time.unscaledTime;
                }
            }
            // A free pointer cannot persist outside the Action Cam, with a gamepad active, or
            // while BmOn is set.
            if (!action) cursorFree = false;
            if (InputUtil.PadActive || BmOn) cursorFree = false;
            // With BmOn and a mouse, holding Ctrl or Alt shows a temporary pointer without
            // touching cursorFree.
            bool wantCursor = cursorFree || (BmOn && !InputUtil.PadActive
                && (InputUtil.KeyHeld(AVKey.Ctrl) || InputUtil.KeyHeld(AVKey.Alt)));
            KeyboardBrain.CursorFree = wantCursor & action;
            // Game owns the OS cursor while the 3rd-person cam is active (locked
            // + hidden, like every MMO/action game). Frees when a menu is open
            // or while the pointer is wanted.
            bool wantLock = action && (!InputLocked || BmLook) && Application.isFocused && !wantCursor;
            CursorLockMode wantMode = wantLock ? CursorLockMode.Locked : CursorLockMode.None;
            // Written only on change, so the OS cursor state is not reassigned every frame.
            if (Cursor.lockState != wantMode) Cursor.lockState = wantMode;
            // ONE ownership flag for _brains: true only while the camera is actively
            // orbiting/aiming this frame.
            KeyboardBrain.ActionCam = wantLock;
            KeyboardBrain.FreeLook = wantLock && freeLook;
            // The yaw saved when free-look began, kept current even when free-look is off.
            KeyboardBrain.FreeLookYaw = lookYaw0;
            if (!action)
            {
                // Outside the Action Cam, sharp follow and side offset are cleared every frame,
                // while distance, height and FOV are restored once on the transition through
                // wasAction.
                rig.followSharp = false;
                rig.followSide = 0f;
                if (wasAction)
                {
                    // Left the Action Cam: restore the follower state it changed.
                    wasAction = false;
                    rig.followDist = AltarTopR;
                    rig.followHeight = 1f;
                    rig.fovBoost = 0f;
                }
                // Unhides the body if a cinematic hide is still applied after cinematic ended.
                if (cineHidden && !Cinematic) { SetCinematicBody(false); }
            }
            // Craft and kara cameras fully own the rig and return before V, zoom and view posing.
            if (craftCam) { UpdateCraftCam(rig, dt); return; }
            if (karaSlot >= 0) { UpdateKaraCam(rig, dt); return; }
            // V: first person in survival, area toggle, or 3D view switch.
            if (!chatOpen && !InputLocked && InputUtil.KeyDown(AVKey.V) && dialog == null)
            {
                // V priority: survival first person, then FpAreaToggleKey (true means it handled
                // the key), then the 3D toggle when allowed, otherwise a floating hint above the
                // player.
                if (inSurvival && action && !svLoading) { ToggleSvFirstPerson(); }
                else if (!FpAreaToggleKey())
                {
                    if (CameraPrefs.ActionCam)
                    {
                        if (player != null)
                        { Fx.Text("Câmera de ação ativa  •  troque em Opções", player.transform.position + Vector3.up * 2.6f, Gui.Electric, 0.9f, 1.2f); }
                    }
                    else if (CameraPrefs.Allow3D || ThirdPerson) { ToggleCamMode(); }
                    else if (player != null)
                    { Fx.Text("Visão 3D desligada  •  ative em Opções", player.transform.position + Vector3.up * 2.6f, Gui.Electric, 0.9f, 1.2f); }
                }
            }
            // Forces the view back out of third person every frame while 3D is disallowed in the
            // prefs.
            if (ThirdPerson && !CameraPrefs.Allow3D) { ToggleCamMode(); }
            bool lockIso = CameraPrefs.LockIso;
            // Classic third person applies only when neither the Action Cam nor the tavern view is
            // in charge.
            bool tp = ThirdPerson && !onTavernCam && !action;
            // Trains: zoom out so the track is readable.
            if (onTrain && trainCamPrev < 0f)
            {
                // trainCamPrev below zero means nothing is saved; boarding saves the distance and
                // zooms out to at least 26, and leaving restores it and resets the marker to -1.
                trainCamPrev = rig.followDist; rig.followDist = Mathf.Max(rig.followDist, 26f);
            }
            else if (!onTrain && trainCamPrev >= 0f) { rig.followDist = trainCamPrev; trainCamPrev = -1f; }
            // Zoom. Third-person keeps the classic over-shoulder range.
            if (!InputLocked || mining || BmLook)
            {
                // Scroll zoom is ignored while BmOn or SvFP is set.
                float s = (BmOn || SvFP) ? 0f : InputUtil.Scroll();
                // Vehicle zoom is multiplicative: one notch (s = 1) at 50 gives 50 × 0.88 = 44,
                // clamped to 18..140 for a galleon, 12..100 for a caravel, else 8..60; riding uses
                // the larger range when rideOwner's remote boat has a nonzero type. Other modes
                // zoom linearly, and the Action Cam stores the result in actionDist.
                if (Mathf.Abs(s) > 0.01f)
                {
                    if (onBoat) rig.followDist = Mathf.Clamp(rig.followDist * (1f - s * 0.12f), IsGalleon ? 18f : IsCaravel ? 12f : 8f, IsGalleon ? 140f : IsCaravel ? 100f : 60f);
                    else if (onTrain) rig.followDist = Mathf.Clamp(rig.followDist * (1f - s * 0.12f), 5f, 80f);
                    else if (Riding)
                    { bool bg; { RemoteBoat _rb; bg = remoteBoats.TryGetValue(rideOwner, out _rb) && _rb.type != 0; } rig.followDist = Mathf.Clamp(rig.followDist * (1f - s * 0.12f), bg ? 18f : 8f, bg ? 140f : 60f); }
                    else if (action) { rig.followDist = Mathf.Clamp(rig.followDist - s * 1.4f, 2.5f, 20f); actionDist = rig.followDist; }
                    else if (tp && !onBoat) rig.followDist = Mathf.Clamp(rig.followDist - s * 1.1f, 3.5f, 18f);
                    else rig.followDist = Mathf.Clamp(rig.followDist - s * 1.6f, 9f, onBoat ? 40f : 30f);
                }
                // Mouse orbit in the Action Cam applies only while the cursor is locked; otherwise
                // the branches below take over.
                if (wantLock)
                {
                    // Holding the right button starts free-look and saves yaw and pitch; releasing
                    // snaps both back to the saved view.
                    bool fm = InputUtil.MouseHeld(1) && !BmOn && !SvRmbBlocks && !AnyFP;
                    if (fm && !freeLook) { freeLook = true; lookYaw0 = rig.followYaw; lookPitch0 = actionPitch; }
                    else if (!fm && freeLook) { freeLook = false; rig.followYaw = lookYaw0; actionPitch = lookPitch0; }
                    Vector2 md = InputUtil.MouseDelta();
                    // Zeroing the delta while aiming keeps the orbit still during ADS.
                    if (KeyboardBrain.Aiming) md = Vector2.zero; // ADS: no orbit dip
                    rig.followYaw += md.x * 0.11f;
                    // Pitch limits: -25..60 normally, -25..80 in free-look, and -80..80 in
                    // cinematic or first person.
                    float pLo = Cinematic || AnyFP ? -80f : -25f;
                    float pHi = freeLook || Cinematic || AnyFP ? 80f : 60f;
                    // Example: md.y = 100 lowers actionPitch by 8.5 degrees before the clamp.
                    actionPitch = Mathf.Clamp(actionPitch - md.y * 0.085f, pLo, pHi);
                    // PAD View: right stick steers the exact same free-look values.
                    Vector2 vw = KeyboardBrain.Aiming ? Vector2.zero : InputUtil.PadLook();
                    if (vw.sqrMagnitude > 0f)
                    {
                        // Stick speeds are degrees per second, with the step capped at 0.05 s so a
                        // frame hitch moves the view at most 9.5° in yaw and 5.5° in pitch.
                        float pdt = Mathf.Min(Time.unscaledDeltaTime, 0.05f);
                        rig.followYaw += vw.x * 190f * pdt;
                        actionPitch = Mathf.Clamp(actionPitch - vw.y * 110f * pdt, pLo, pHi);
                    }
                }
                else if (freeLook)
                {
                    // Lock lost while free-looking: restore the saved view.
                    freeLook = false; rig.followYaw = lookYaw0; actionPitch = lookPitch0;
                }
                else if (action && (InputUtil.MouseHeld(2) || InputUtil.MouseHeld(1)))
                {
                    // Free pointer in Action Cam: drag with a mouse button to orbit.
                    Vector2 wmd = InputUtil.MouseDelta();
                    // Free-pointer drag orbits with its own range of -25..75 and saves no
                    // free-look state.
                    rig.followYaw += wmd.x * 0.2f;
                    actionPitch = Mathf.Clamp(actionPitch - wmd.y * 0.15f, -25f, 75f);
                }
                else if (!action && (InputUtil.MouseHeld(2) || InputUtil.MouseHeld(1)))
                {
                    // Drag to orbit (yaw) and tilt (pitch).
                    if (tp || !lockIso)
                    {
                        Vector2 md = InputUtil.MouseDelta();
                        rig.followYaw += md.x * 0.25f;
                        // Third person tilts pitch3D within -12..62; otherwise isoPitchOfs within
                        // -62..22 is added to the iso pitch later. With lockIso set and not tp, no
                        // tilt is applied.
                        if (tp) pitch3D = Mathf.Clamp(pitch3D - md.y * 0.2f, -12f, 62f);
                        else isoPitchOfs = Mathf.Clamp(isoPitchOfs - md.y * 0.2f, -62f, 22f);
                    }
                }
            }
            // Z/C rotate the view outside the Action Cam.
            if (!chatOpen && !action && (tp || !lockIso))
            {
                // Z and C rotate at 90 degrees per second.
                if (InputUtil.KeyHeld(AVKey.Z)) rig.followYaw += 90f * dt;
                if (InputUtil.KeyHeld(AVKey.C))
                {
                    // C only rotates when the weapon has no PerformName; otherwise the key is left
                    // to the weapon.
                    if (player == null || player.weapon == null || player.weapon.PerformName == null)
                        rig.followYaw -= 90f * dt;
                }
            }

            // Cleared every frame; only the first-person branch sets it back to true.
            rig.firstPerson = false;

            // ------------ boat ------------
            if (onBoat && boat != null)
            {
                // The first boat frame resets the drag offset and starts at ShipCamDist.
                if (!boatCam) { boatCam = true; boatCamOffset = 0f; rig.followDist = ShipCamDist; }
                // Dragging offsets yaw from the hull heading; on release, the offset drifts back
                // to 0 at 25 degrees per second.
                if (!InputLocked && (InputUtil.MouseHeld(2) || InputUtil.MouseHeld(1))) boatCamOffset += InputUtil.MouseDelta().x * 0.25f;
                else boatCamOffset = Mathf.MoveTowards(boatCamOffset, 0f, dt * 25f);
                rig.followDist = Mathf.Clamp(rig.followDist, IsGalleon ? 18f : IsCaravel ? 12f : 8f, IsGalleon ? 140f : IsCaravel ? 100f : 60f);
                // Frame-rate-independent smoothing: at 60 fps the factor is 1 - e^(-2.5/60) ≈
                // 0.041 per frame.
                rig.followYaw = Mathf.LerpAngle(rig.followYaw, boatYaw + boatCamOffset,
                    1f - Mathf.Exp(-dt * 2.5f));
                // Pitch rises from 11 at the minimum zoom to 30, or 34 for a galleon, at the
                // maximum; a galleon's InverseLerp starts at 20, so distances of 18..20 keep pitch
                // 11.
                rig.followPitch = Mathf.Lerp(11f, IsGalleon ? 34f : 30f, Mathf.InverseLerp(IsGalleon ? 20f : IsCaravel ? 12f : 8f, IsGalleon ? 140f : IsCaravel ? 100f : 60f, rig.followDist));
                rig.followHeight = IsGalleon ? 11f : IsCaravel ? 6.5f : 3.6f;
                // FOV grows with speed: half of BoatMax gives a boost of 7, full speed gives 14.
                float t = Mathf.Clamp01(Mathf.Abs(boatSpeed) / BoatMax);
                rig.fovBoost = t * 14f;
                return;
            }
            // Runs once after leaving the boat, so ApplyCamMode restores the regular view before
            // the branches below pose it.
            if (boatCam) { boatCam = false; ApplyCamMode(false); }

            // ------------ Action Cam: over-the-shoulder ------------
            // Action distance is remembered in actionDist.
            if (action)
            {
                // Entry runs once per stay in the Action Cam; it restores actionDist and turns the
                // camera to the body's facing.
                if (!wasAction)
                {
                    wasAction = true;
                    rig.followDist = actionDist;
                    // Re-entry follows the current body facing.
                    if (player != null && player.facing.sqrMagnitude > 0.01f)
                        rig.followYaw = Mathf.Atan2(player.facing.x, player.facing.z) * Mathf.Rad2Deg;
                }
                rig.followSharp = true;
                rig.followHeight = 2.05f;
                rig.followSide = 0f;
                // The shoulder pose is rewritten every frame, so changes made to these rig fields
                // elsewhere do not persist while the Action Cam is active.
                rig.followPitch = actionPitch;
                rig.fovBoost = 5f;
                if (Cinematic || AnyFP)
                {
                    // bmFPWas remembers first person entered through AnyFP, so leaving it restores
                    // the third-person distance and pitch below.
                    if (AnyFP) bmFPWas = true;
                    // First person: camera glued to the eyes, body hidden.
                    rig.followDist = 0.05f;
                    float _eyeY = FpEyeHeight();
                    // Eye height is divided by the rig's follow scale, floored at 0.5 so a tiny
                    // scale cannot more than double the height.
                    rig.followHeight = _eyeY / Mathf.Max(0.5f, rig.FollowScaleNow);
                    // Brings BaseFov plus boost to 72 with a minimum boost of 8; for example,
                    // BaseFov 60 gives 12 and BaseFov 70 gives 8.
                    rig.fovBoost = Mathf.Max(8f, 72f - rig.BaseFov);
                    rig.firstPerson = true;
                    cineRefreshT -= dt; // body still swinging into the hide pose? re-apply
                    // The hide is reapplied when the body is shown or when cineRefreshT has run
                    // out.
                    if (!cineHidden || cineRefreshT <= 0f) { SetCinematicBody(true); }
                }
                else
                {
                    if (cineHidden) { SetCinematicBody(false); }
                    // left first person: back to the Action Cam's third person
                    if (bmFPWas)
                    {
                        bmFPWas = false;
                        rig.followDist = actionDist;
                        // First person allowed -80..80, so pitch is pulled back into the
                        // third-person range.
                        actionPitch = Mathf.Clamp(actionPitch, -25f, 60f);
                    }
                }
                camLow = 1f;
                // fogScale is touched only when it is at least 0.99, so a lower value set
                // elsewhere is left alone.
                if (Background.I != null && Background.I.fogScale >= 0.99f) Background.I.fogScale = 1f;
                float wantShadowDist = GfxPrefs.ShadowDist(true);
                // A 5-unit tolerance avoids writing the quality setting every frame.
                if (Mathf.Abs(QualitySettings.shadowDistance - wantShadowDist) > 5f)
                    QualitySettings.shadowDistance = wantShadowDist;
                return;
            }
            if (tp)
            {
                rig.followHeight = 1.8f;
                // Zoom adds up to 8 degrees: distance 18 adds 8, distance 3.5 adds 0, and 10.75
                // adds 4.
                rig.followPitch = pitch3D + Mathf.InverseLerp(3.5f, 18f, rig.followDist) * 8f;
                // Without a held mouse button the camera turns toward where the body runs.
                if (player != null && !InputUtil.MouseHeld(2) && !InputUtil.MouseHeld(1))
                {
                    Vector2 mw = InputUtil.WASD();
                    Vector3 pv = Combat.Flat(player.cc != null ? player.cc.velocity : Vector3.zero);
                    // Auto-turn needs the forward key and horizontal speed above 2 (squared
                    // magnitude above 4).
                    if (mw.y > 0.1f && pv.sqrMagnitude > 4f)
                    {
                        float want = Mathf.Atan2(pv.x, pv.z) * Mathf.Rad2Deg;
                        rig.followYaw = Mathf.LerpAngle(rig.followYaw, want, 1f - Mathf.Exp(-dt * 1.4f));
                    }
                }
                rig.fovBoost = 4f; // a bit more FOV for the action in 3rd person
                return;
            }

            // restore the game's own shadow distance
            if (!ThirdPerson && QualitySettings.shadowDistance > GfxPrefs.ShadowDist(false) + 5f)
                QualitySettings.shadowDistance = GfxPrefs.ShadowDist(false);

            // exited 1st person -> reset body height
            if (rig.followHeight > 2.3f) { rig.followHeight = 1f; rig.followDist = Mathf.Max(rig.followDist, 14f); rig.fovBoost = 0f; }

            // locked iso: glide the tilt and yaw back to the fixed view
            if (lockIso) { isoPitchOfs = Mathf.MoveTowards(isoPitchOfs, 0f, dt * 60f); rig.followYaw = Mathf.LerpAngle(rig.followYaw, 0f, 1f - Mathf.Exp(-dt * 6f)); }
            // Pitch follows zoom: distance 9 gives 46, 30 gives 60, and 19.5 gives 53, before
            // adding isoPitchOfs and clamping to 4..GhX.
            rig.followPitch = Mathf.Clamp(Mathf.Lerp(46f, 60f, Mathf.InverseLerp(9f, 30f, rig.followDist)) + isoPitchOfs, 4f, GhX);
            // The tavern fixes pitch at 74; dungeons use 64 plus the offset, clamped to 44..84.
            if (onTavernCam) rig.followPitch = 74f;
            else if (inDungeon) rig.followPitch = Mathf.Clamp(64f + isoPitchOfs, 44f, 84f);
            // camLow is 0 at pitch 30 or more and 1 at 4 or less; pitch 17 gives 0.5, so height
            // 1.45 and an FOV boost of 3.
            camLow = Mathf.InverseLerp(30f, 4f, rig.followPitch);
            rig.followHeight = 1f + camLow * 0.9f;
            rig.fovBoost = camLow * 6f;
            // dropping toward the horizon thickens the fog a little
            if (Background.I != null && Background.I.fogScale >= 0.99f)
                Background.I.fogScale = Mathf.Lerp(1f, 1.06f, camLow);

        }

        // ========================================================= ZONES =====

        void UpdateZone(Vector3 p)
        {
            Zone zone = ZoneHere(p);
            // Work runs only on zone changes, so mood and banner fire once per crossing.
            if (zone == curZone) { return; }
            // (Zone)255 marks that no zone is set yet; the first assignment sets the mood but
            // shows no banner.
            bool first = curZone == (Zone)255;
            curZone = zone;
            var bg = Background.I;
            if (bg != null) bg.SetMood(Zones.Fog[(int)zone], Zones.Sky[(int)zone], Zones.Storm[(int)zone]);
            // Sun scale is 0.85 in Sky, 0.74 for zone value 0 and 1 elsewhere; snow and dust are
            // on only in Ice and Desert.
            if (bg != null) { bg.petals = Zones.Petals[(int)zone]; bg.sunScale = zone == Zone.Sky ? 0.85f : (byte)zone == 0 ? 0.74f : 1f; bg.celestial = zone == Zone.Sky; bg.regionSnow = zone == Zone.Ice ? 1f : 0f; bg.regionDust = zone == Zone.Desert ? 1f : 0f; }
            if (first) return;
            // No zone banner on an island in the main realm.
            if (gen != null && gen.realm == 0 && !inSky && !inDungeon
                && WorldTerritories.IslandAt(p.x, p.z) >= 0) return;
            string lvlText = LevelTextHere(zone);
            if (zone == Zone.Sky) return; // no banner in the Sky realm
            // Warns when the level is more than 2 below the minimum; with a minimum of 20, level
            // 17 warns and level 18 does not.
            if (!Zones.Safe(zone) && Save.level < LevelMinHere(zone) - 2) lvlText += "  -  cuidado: monstros fortes!";
            Fx.Banner(Zones.Name(zone).ToUpperInvariant(), lvlText, Zones.Safe(zone) ? Gui.Accent : Color.white, 2.2f);
        }

        // Where the player is standing decides the level band the banner reads.
        string LevelTextHere(Zone z)
        {
            // The ElfBand range replaces the zone text only when its upper bound exceeds the
            // zone's maximum, and only outside sky, dungeon, safe zones and ocean.
            if (player != null && gen != null && !inSky && !inDungeon && !Zones.Safe(z) && z != Zone.Ocean
                && gen.ElfBand(player.transform.position.x, player.transform.position.z, out int lo, out int hi, out float _) && hi > Zones.Max(z))
                return "Nv " + lo + "-" + hi;
            return Zones.LevelText(z);
        }

        /// <summary>
        /// Uses the same condition as LevelTextHere, so the warning threshold matches the band the
        /// banner prints.
        /// </summary>
        int LevelMinHere(Zone z)
        {
            if (player != null && gen != null && !inSky && !inDungeon && !Zones.Safe(z) && z != Zone.Ocean
                && gen.ElfBand(player.transform.position.x, player.transform.position.z, out int lo, out int hi, out float _) && hi > Zones.Max(z))
                return lo;
            return Zones.Min(z);
        }

        /// <summary>
        /// Counts only locally simulated living monsters, so remote mobs do not use up the spawn
        /// cap.
        /// </summary>
        int ActiveMonsters()
        {
            int n = 0;
            foreach (Fighter f in fighters)
            {
                if (f == null || !f.isMonster || f.remoteMob || !f.IsAlive) { continue; }
                n++;
            }
            return n;
        }

        // ===================================================== MONSTER SPAWNS =

        void UpdateSpawns(Vector3 pp)
        {
            // Counted once and then increased as spots spawn, so the cap of 42 still holds within
            // this loop.
            int active = ActiveMonsters();
            gen.SpotsNear(pp, 130f, nearSpots);
            // spots still holding live monsters stay tracked even when out of range
            liveTmp.Clear();
            foreach (int keep in liveSpots)
                if (!nearSpots.Contains(keep)) liveTmp.Add(keep);
            nearSpots.AddRange(liveTmp);
            // Colossus spots are added from a much wider radius of 3600.
            AddColossusSpots(pp, 3600f, nearSpots);
            for (int i = 0; i < nearSpots.Count; i++)
            {
                int idx = nearSpots[i];
                SpawnSpot s = gen.spawns[idx];
                // liveSpots is updated before the dead are pruned, so a spot whose members all
                // died this frame stays tracked until the next update.
                if (s.active || s.alive.Count > 0) liveSpots.Add(idx); else liveSpots.Remove(idx);
                s.alive.RemoveAll(f => f == null || !f.IsAlive);
                // A spot this client does not own has its local copies destroyed and is marked
                // inactive; they are also removed from fighters and the owned-mob records.
                if (!SpotIsMine(idx))
                {
                    // Another client owns this spot: drop our local copies.
                    if (s.alive.Count > 0)
                    {
                        foreach (Fighter f in s.alive) { ForgetOwnedMob(f); fighters.Remove(f); Destroy(f.gameObject); }
                        s.alive.Clear();
                    }
                    s.active = false;
                    continue;
                }
                float dist = Combat.Flat(s.pos - pp).magnitude;
                // An active spot ends when all its members are dead, or despawns when the player
                // is beyond 115 (colossus: beyond 290 and outside its region) while no member has
                // a target.
                if (s.active)
                {
                    if (s.alive.Count == 0)
                    {
                        s.active = false;
                        // Respawn waits 45 s for normal spots, 90 s for bosses and ReviveWait for
                        // colossi; the timer is shared through ShareSpotTimer.
                        float respawn = !s.boss ? 45f : (MonsterDefs.Get(s.def).colossus >= 0 ? ReviveWait : 90f);
                        s.respawnAt = Time.time + respawn; ShareSpotTimer(idx, respawn);
                    }
                    else if ((s.boss && MonsterDefs.Get(s.def).colossus >= 0
                            ? dist > 290f && !InColossusRegion(s, pp)
                            : dist > 115f) && !Engaged(s))
                    {
                        // out of range and not fighting: despawn, back on the next update
                        foreach (Fighter f in s.alive) { fighters.Remove(f); Destroy(f.gameObject); }
                        s.alive.Clear();
                        s.active = false;
                        // Setting respawnAt to now lets the group return as soon as the player
                        // comes back into range.
                        s.respawnAt = Time.time;
                    }
                }
                else if (Time.time >= s.respawnAt)
                {
                    // Spawn ranges: dragon 70, colossus 230, other bosses 52, normal 62. Normal
                    // groups also need more than 16 of distance and fewer than 42 active, and the
                    // whole group spawns at once, so the total can pass 42.
                    float range = s.dragon ? 70f : (s.boss
                        ? (MonsterDefs.Get(s.def).colossus >= 0 ? 230f : 52f) : 62f);
                    if (dist < range && (dist > 16f || s.boss) && (active < 42 || s.boss))
                    {
                        if (s.boss) BossArrival(s);
                        MonsterDef def = MonsterDefs.Get(s.def);
                        for (int k = 0; k < s.count; k++)
                        {
                            // A single monster spawns on the spot; groups scatter within ±2.5 on x
                            // and z.
                            Vector3 off = s.count == 1 ? Vector3.zero
                                : new Vector3((float)rng.NextDouble() * 5f - 2.5f, 0f, (float)rng.NextDouble() * 5f - 2.5f);
                            Vector3 sp = s.pos + off;
                            // Outside open areas, a scattered point that is not walkable falls
                            // back to the spot centre.
                            if (!WorldGen.InOpenArea(sp.x) && !gen.Walkable(Mathf.FloorToInt(sp.x), Mathf.FloorToInt(sp.z))) sp = s.pos;
                            if (s.dragon) sp += Vector3.up * 30f;
                            Fighter m = SpawnMonster(def, s.level, sp, s.pos);
                            RegisterOwnedMob(m, idx);
                            if (def.colossus >= 0) DecoratePrimordial(m, true);
                            s.alive.Add(m);
                            // boss ends up holding the last monster spawned from a boss spot.
                            if (s.boss) boss = m;
                        }
                        s.active = true;
                        if (s.boss && def.colossus >= 0) RefreshMusic(); // colossus music
                        // Keeps the local count current for the cap checks on later spots.
                        active += s.count;
                    }
                }
            }
        }

        /// <summary>
        /// A spot counts as engaged when any member's MonsterBrain has a target; null entries are
        /// skipped.
        /// </summary>
        static bool Engaged(SpawnSpot s)
        {
            foreach (Fighter f in s.alive)
            {
                if (f == null) continue;
                var mb = f.brain as MonsterBrain;
                if (mb != null && mb.target != null) return true;
            }
            return false;
        }

        Fighter SpawnMonster(MonsterDef def, int level, Vector3 pos, Vector3 home)
        {
            // Open areas keep the given height; elsewhere the monster is placed on the ground.
            // Both get a 0.15 lift.
            pos.y = WorldGen.InOpenArea(pos.x) ? pos.y + 0.15f : gen.Ground(pos.x, pos.z) + 0.15f;
            var go = new GameObject(def.name);
            // Parented under root with its world position kept.
            go.transform.SetParent(root, true);
            go.transform.position = pos;
            Fighter f = go.AddComponent<Fighter>();
            // The brain's home is the spot centre, not the scattered spawn point.
            f.InitMonster(def, level, new MonsterBrain(def, home));
            // Random initial facing on the horizontal plane.
            float a = (float)rng.NextDouble() * Mathf.PI * 2f;
            f.facing = new Vector3(Mathf.Cos(a), 0, Mathf.Sin(a));
            fighters.Add(f);
            if (def.colossus >= 0)
            {
                // Large colossus models get a hit length that matches their scale.
                if (def.model == MModel.ColBeast || def.model == MModel.ColTitan || def.model == MModel.ColAqua)
                    f.hitHalfLen = def.scale * 0.9f;
            }
            if (def.boss)
            {
                Fx.Pillar(pos, def.fx, 20f, 3f, 1.2f);
                Sfx.Play(Snd.Thunder, 1f, 0.7f, 0f);
            }
            return f;
        }

        /// <summary>Target of the first engaged monster within <paramref name="radius"/> of
        /// <paramref name="self"/>; null if none.</summary>
        public Fighter AllyTarget(Fighter self, float radius)
        {
            // Returns the first match in fighters order, comparing squared distances and skipping
            // targets that are no longer alive.
            Vector3 p = self.transform.position;
            foreach (Fighter o in fighters)
            {
                if (o == null || o == self || !o.isMonster || !o.IsAlive) continue;
                if ((o.transform.position - p).sqrMagnitude > radius * radius) continue;
                var mb = o.brain as MonsterBrain;
                if (mb != null && mb.target != null && mb.target.IsAlive) return mb.target;
            }
            return null;
        }

        // ============================================================== BOSS ==
        void UpdateBoss(Vector3 pp)
        {
            // Engagement means the boss is alive and its MonsterBrain holds a target.
            bool engaged = boss != null && boss.IsAlive
                && boss.brain is MonsterBrain mb && mb.target != null;
            // Acts only on transitions, so music refresh and banner fire once per engage or
            // disengage.
            if (engaged == bossEngaged) { return; }
            bossEngaged = engaged;
            RefreshMusic();
            // Sea bosses get the music change but no banner.
            if (engaged && boss.monsterDef != null && !boss.monsterDef.sea)
            {
                MonsterDef def = boss.monsterDef;
                Fx.Banner(def.name.ToUpperInvariant(), def.colossus >= 0
                    ? "Corrupção Ancestral  •  " + ColossiDone + "/5 eliminadas  •  chame seus amigos!"
                    : (def.model == MModel.Dragon ? "o Dragão do Trovão  •  chame seus amigos!" : "chefe da região  •  chame seus amigos!"), def.fx, 3f);
                // The dragon fight switches to table entry 6 of the zone fog and sky with full
                // storm.
                if (def.model == MModel.Dragon && Background.I != null)
                    Background.I.SetMood(Zones.Fog[6], Zones.Sky[6], 1f);
            }
        }

        void BossArrival(SpawnSpot s)
        {
            MonsterDef def = MonsterDefs.Get(s.def);
            Vector3 p = s.pos;
            // Colossus arrivals take a separate path and skip the effects below.
            if (def.colossus >= 0) { ColossusArrival(s, def); return; }
            if (s.dragon)
            {
                Fx.Banner("RAIJORN DESCE DOS CÉUS", "o Dragão do Trovão despertou  •  junte um grupo!", def.fx, 3.6f);
                // a lightning barrage around the landing spot
                for (int i = 0; i < 8; i++)
                {
                    // Strike points are random within ±38 scaled by 0.6, so within ±22.8 of the
                    // landing spot.
                    Vector3 sp = p + new Vector3(UnityEngine.Random.Range(-38f, 38f), 0f, UnityEngine.Random.Range(-38f, 38f)) * 0.6f;
                    sp.y = gen.Ground(sp.x, sp.z);
                    Fx.Lightning(sp + Vector3.up * 40f, sp, def.fx, 0.5f, 12, 0.3f);
                }
                Fx.Pillar(p, def.fx, 40f, 5f, 1.6f);
                Fx.Flash(def.fx, 0.5f);
                Fx.Shake(1.4f, 0.8f);
                Sfx.Play(Snd.Thunder, 1f, 0.6f, 0f);
                Sfx.Play(Snd.UltBoom, 0.9f, 0.6f, 0f);
                // The landing shockwave follows 1.3 s later with a radius of 14, against 0.2 s and
                // 9 for other bosses.
                StartCoroutine(BossLanding(p, def.fx, 1.3f, 14f));
            }
            else
            {
                Fx.Banner(def.name.ToUpperInvariant(), "um chefe gigante surgiu!", def.fx, 3f);
                Fx.Pillar(p, def.fx, 22f, 3f, 1.2f);
                Fx.Shake(0.8f, 0.5f);
                Sfx.Play(Snd.WallSlam, 1f, 0.6f, 0f);
                StartCoroutine(BossLanding(p, def.fx, 0.2f, 9f));
            }
            AddChat("Sistema", def.name + " surgiu! Chefes têm muita vida: chame outros jogadores.", def.fx);
        }

        /// <summary>
        /// After the delay, four rings grow 4 units wider each and alternate between the boss
        /// colour and white.
        /// </summary>
        System.Collections.IEnumerator BossLanding(Vector3 p, Color c, float delay, float radius)
        {
            yield return new WaitForSeconds(delay);
            // shockwave rings where the boss lands
            for (int i = 0; i < 4; i++)
                Fx.Ring(p, 0.5f + i * 0.8f, i % 2 == 0 ? c : Color.white, 64,
                    radius + i * 4f, 0.25f + i * 0.2f, 0.4f, 0.8f);
            Fx.Burst(p, VoxelFactory.Hex("4a4660"), 50, 16f, 0.3f, 1.2f, 26f, 1.4f);
            Fx.Shake(1.6f, 0.6f);
            Sfx.Play(Snd.Explosion, 1f, 0.6f, 0f);
        }

        void UpdateDuelSong()
        {
            // duel or pending invite: play a duel track unless the arena music is on
            bool on = (duelWith != 0 || Time.time < duelInviteUntil)
                && !dead && Sfx.Current != Music.Arena;
            // A track is picked only on the rising edge, so it does not change while the duel
            // lasts.
            if (on && !duelSongOn) duelSong = UnityEngine.Random.value < 0.5f ? "OutOfBreath" : "RecklessTemptation";
            duelSongOn = on;
            // Called every frame with the current state, so the overlay follows on and off
            // changes.
            BardSong.Overlay(duelSong, on, 0.7f);
        }

        void UpdateGmOutfits()
        {
            // Throttled to one pass every 0.5 s of scaled time.
            gmCheck -= Time.deltaTime;
            if (gmCheck > 0f) return;
            gmCheck = 0.5f;
            Cosmetics.OnUnlocked = (k, i) => { if (I != null) I.ShowCollectionUnlock(k, i); };
            if (player != null) GmCape.Ensure(player, false);
            foreach (var o in fighters)
                if (o != null && o.remotePlayer) GmCape.Ensure(o, false);
        }

        /// <summary>Open sea: water here and on most of a 40 m ring around it.</summary>
        bool OpenSeaMusicAt(Vector3 pp)
        {
            // Besides water at the point itself, the check needs open sea at 8 or more of 12
            // points spaced 30 degrees apart on a 40 m circle.
            if (gen == null) return false;
            if (!gen.IsOpenSea(pp.x, pp.z)) return false;
            int ringOpen = 0;
            const int rings = 12;
            for (int i = 0; i < rings; i++)
            {
                float a = (i / (float)rings) * Mathf.PI * 2f;
                if (gen.IsOpenSea(pp.x + Mathf.Cos(a) * 40f, pp.z + Mathf.Sin(a) * 40f)) ringOpen++;
            }
            return ringOpen >= rings - 4;
        }
    }
}
