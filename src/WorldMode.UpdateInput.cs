using System;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>Top-down open world with infinite chunk streaming.</summary>
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>
        /// Runs the whole world once per frame. The call order is part of the behaviour: realm
        /// travel pre-empts everything for that frame, and input is read before camera, boats and
        /// streaming use it.
        /// </summary>
        void Update()
        {
            if (!running || loading) return;
            // A pending realm change takes the whole frame. Nothing else ticks until DoRealmTravel
            // has run.
            if (pendingRealm >= 0) { DoRealmTravel(); return; }
            TickWardrobe(Time.unscaledDeltaTime);
            // Timers for the camera, death, saving and streaming run on unscaled time, so they
            // keep going even when the time scale is slowed or zero. Play time, cooldowns and the
            // world timers use scaled time.
            float rt = Time.unscaledDeltaTime;
            Save.playTime += Time.deltaTime;
            potionCd -= Time.deltaTime;
            UpdateElixir(Time.deltaTime);
            // Idle poses that are no longer owned fall back to the default one.
            if (player != null)
                player.idlePose = IdlePoses.Unlocked(Save, Save.idlePose) ? IdlePoses.Clamp(Save.idlePose) : 0;
            UpdatePadMenus();
            HandleInput();
            UpdateRift();
            UpdateCompanions();
            UpdateBuffSkills(Time.deltaTime);
            UpdateCamera(rt);
            if (Fx.I != null)
                Fx.I.paused = menuOpen && !WorldNet.Online && !WorldNet.PlayedOnline; // pauses under the menu, only in a game that never went online
            UpdateBuffs();
            UpdateBoat(Time.deltaTime);
            UpdateWindTrails(Time.deltaTime);
            CarryOnDeck();
            if (player != null)                                      // roofs of the other clients' boats
                foreach (var rb in remoteBoats.Values)
                    if (rb.t != null && rb.active) UpdateShipRoofs(rb.t, rb.type, player.transform.position);
            UpdateEmote(Time.deltaTime);
            UpdateMerchant(Time.deltaTime);
            UpdateTalk();
            UpdateGameHallInvite();
            if (!running) return;   // a viagem ao Salão de Jogos desmontou o mundo neste quadro
            WorldSave.Tick();
            if (player != null) UpdateExplore(player.transform.position, Time.deltaTime);
            UpdateMainQuest();
            UpdateColosseum();
            if (player != null)
            {
                Vector3 p = player.transform.position;
                if (Background.I != null) Background.I.center = p;
                UpdateZone(p);
                UpdateTerritory(p);
                UpdateTerritoryConquest(Time.deltaTime);
                UpdateBannerPlacement();
                UpdateImpPlacement();
                UpdateClimate(p);
                // Spawning and resource streaming run twice a second, not every frame.
                spawnTimer -= Time.deltaTime;
                if (spawnTimer <= 0f)
                {
                    spawnTimer = 0.5f;
                    // The open world gets creatures, chests and veins. The sky and dungeons get
                    // nothing, unless inOpen is set.
                    if (!inSky && !inDungeon) { UpdateSpawns(p); StreamChests(p); StreamVeins(p); }
                    else if (inOpen) { UpdateSpawns(p); StreamVeins(p); }  // creatures and veins, no chests
                }
                UpdateInteract(p);
                UpdateBoss(p);
                UpdateSky(p);
                UpdateElfTown(p);
                UpdateTrain(p);
                UpdateAurivantus(p);
                UpdateAmbientLife(p);
                UpdateTravelers(p, Time.deltaTime);
                UpdateAmbienceBeds(p);
                UpdateAirParticles(p);
                UpdateFootsteps(p);
                UpdateHousing(p);
                UpdateBuildMode(p);
                UpdateBuildWorld(p);
                UpdateHomeBounds();
                UpdateSocialLife();
                UpdateGroundLoot();
                UpdateWaterGuard(p);
                UpdateDive(p);
                UpdateNight(p);
                UpdateGmOutfits();
                Sfx.Underwater = diving ? 1f : 0f;
                UpdateDungeon();
                UpdateSurvival(p);
                SvMapTick(p);
                UpdateCorruption(p);
                UpdateOpening(p);
                UpdateCorruptAltars(p);
                UpdateArenaPvp(p);
                UpdateOcean(p);
                UpdateWaterfalls(p);
                UpdateSeaBosses(Time.deltaTime);
                UpdateShips(Time.deltaTime);
                UpdateMemento(Time.deltaTime);
                UpdateRacial(Time.deltaTime);
                UpdateShrineCast(Time.deltaTime);
                UpdateSupreme();
                UpdateWardrobeSpin();
                UpdateStation();
                UpdateKaraoke();
                UpdateRuneTableFx(p);
                UpdateCrew(Time.deltaTime);
                UpdateMountCast(Time.deltaTime);
                PrewarmMapDetail();
                UpdateFlight(Time.deltaTime);
                UpdateGlider(Time.deltaTime);
                UpdateWindRunes(Time.deltaTime);
                UpdateSkyDome();
                UpdatePortMist(p, Time.deltaTime);
                UpdateFactions(p);
                UpdateWar(p, Time.deltaTime);
                UpdateForgotten(p, Time.deltaTime);
                UpdateOnline();
                // Music is re-chosen every 0.5 s, so zone changes reach it with up to half a
                // second of delay.
                musicTimer -= Time.deltaTime;
                if (musicTimer <= 0f) { musicTimer = 0.5f; RefreshMusic(); }
                UpdateDuelSong();
            }

            if (dead)
            {
                // The death countdown uses unscaled time, so respawn still arrives when the game
                // is slowed.
                deadTimer -= rt;
                if (deadTimer <= 0f)
                {
                    // A player who could still be revived gives up at the timeout. Otherwise they
                    // respawn normally.
                    if (canBeRevived) GiveUpAndRespawn();
                    else Respawn();
                }
            }

            UpdateTombs();
            if (player != null) UpdatePkFx(player.transform.position);
            RecordLastSpot();
            // Autosave every 30 s of real time, on top of the saves made when panels close.
            saveTimer -= rt;
            if (saveTimer <= 0f) { saveTimer = 30f; WorldSave.Save(); }
            UpdateOcclusion();
            // Only on the frame the player enters the sky, monsters and their puppets are cleared.
            // wasInSky is updated right after this, so the clear does not repeat every frame.
            if (inSky && !wasInSky) { DespawnAllMonsters(); ClearMobPuppets(); }
            wasInSky = inSky;
            // Far terrain is hidden inside dungeons. It is only switched off while it is still
            // active.
            if (inDungeon && farGo != null && farGo.activeSelf) farGo.SetActive(false);
            if (inDungeon) UpdateSkyView(Vector3.zero);
            if (cam != null && !inDungeon)
            {
                Vector3 focus = player != null ? player.transform.position : cam.transform.position;
                // During a narrated cutscene that overrides the camera, streaming follows the
                // cutscene camera instead of the player.
                if (cutNarr && cutOn && CameraRig.Override) focus = CameraRig.OvPos;
                // How far the world streams around the focus.
                float camR = (ThirdPerson && !CameraPrefs.ActionCam) ? Mathf.Max(300f, CameraPrefs.ViewRadius) : CameraPrefs.ViewRadius;
                // At 45 u/s, going from a radius of 120 to 300 takes 4 s. This spreads the chunk
                // load out over time.
                streamR = Mathf.MoveTowards(streamR, camR, rt * 45f);   // grows/shrinks at 45 u/s
                float render = streamR;
                // The far clip always covers the streamed radius plus a 140 u margin, and is never
                // under 400. For example, a radius of 300 gives 440.
                float far = Mathf.Max(400f, render + 140f);
                if (FarTerrainOn) far = FarReachOuter;       // to the horizon, not only to the chunk edge
                // The clip plane is only written when it changes by more than 1 u. This avoids a
                // write on every frame while streamR eases.
                if (Mathf.Abs(cam.farClipPlane - far) > 1f) cam.farClipPlane = far;
                UpdateFarTerrain(focus, render);
                streamTimer -= rt;
                if (!inSky)
                {
                    // Streaming runs while the generator reports it still has work, every 0.25 s,
                    // or as soon as the focus moves more than 3 u (9 is 3 squared).
                    bool shouldStream = streamBusy || streamTimer <= 0f || (focus - lastStreamAt).sqrMagnitude > 9f;
                    if (shouldStream)
                    {
                        streamTimer = 0.25f;
                        lastStreamAt = focus;
                        // gen.Stream returns true while chunks are still pending. That keeps
                        // streaming running on the next frame.
                        streamBusy = gen.Stream(focus, render, 2);
                    }
                }
                gen.UpdateChunkFades(rt);
                visTimer -= rt;
                if (visTimer <= 0f)
                {
                    visTimer = 0.4f;
                    // In the sky the visibility radius shrinks to 1, so ground chunks below
                    // effectively drop out of view.
                    gen.UpdateVisibility(focus, inSky ? 1f : render);
                    if (!inSky) gen.UpdateLocalMap(focus);
                    UpdateSkyView(cam.transform.position);
                }
            }
        }

        // ---------------- input ----------------
        void HandleInput()
        {
            // With chat open, only Esc is read. Every other key belongs to the text box.
            if (chatOpen)
            {
                if (InputUtil.KeyDown(AVKey.Escape)) CloseChat();
                return;
            }
            // A playing cutscene owns the screen, so nothing else does — not the panels, not the dialogs,
            // not even Esc to the menu. Only the player may end it early.
            if (cutOn)
            {
                if (InputUtil.KeyDown(AVKey.Space) || InputUtil.KeyDown(AVKey.Escape) || InputUtil.KeyDown(AVKey.Enter)) cutSkip = true;
                return;
            }
            if (showSkipAsk) // the yes / no window about skipping the starting story
            {
                if (InputUtil.KeyDown(AVKey.Escape)) showSkipAsk = false;
                return;
            }

            // Esc closes exactly one layer per press, from the topmost down. The order of these
            // checks is that stack, and the game menu only toggles when nothing else was open.
            if (InputUtil.KeyDown(AVKey.Escape)) {
                // Settings is the top of the stack — Esc closes it first, so it is never trapped behind the menu.
                if (Options.Open) { Options.Open = false; Sfx.SaveVolumes(); return; }
                // While the starter screen is up, Esc does not pop up the game menu — that screen has no cancel.
                if (showStarter) { return; }
                if (showPrologue && loreBook != null) { ClosePrologue(); return; }
                if (emoteWheel) { emoteWheel = false; wheelDragId = -1; return; } // emote wheel first
                if (glyphOn) { glyphOn = false; glyphDrag = false; return; }
                if (showKaraRank) { showKaraRank = false; return; }  // rank list over the deck
                if (karaSlot >= 0) { LeaveKaraoke(); return; }       // game is up — off it first
                if (craftStation >= 0 && !BigPanel) { CloseStation(); return; }
                if (showSocial && GuildOverlayOpen) { CloseGuildOverlay(); return; } // wizard/editor first
                // Closing the big panels saves the game and clears keyboard focus. Stations,
                // wardrobe and trade are closed through their own functions so their state is torn
                // down, not just hidden.
                if (BigPanel)
                {
                    svPanel = 0;
                    if (showSmith || showRunecraft) CloseStation();
                    if (showWardrobe) CloseWardrobe();               // leave the mirror, not just hide it
                    if (showTrade) CloseTrade(true);
                    showChar = showInv = showForge = showRuneTable = showCompanions = showSocial = showStorage = showShipyard =
                        showGalCustom = showEmoteShop = showGuide = showCart = showShopView = showPass = showQuests = showWeaponShop = showDebug = showCorrupt = showArenaPvp = showLegendPick = bmInvOpen = false;
                    homeUi = 0;
                    WorldSave.Save();
                    socketTarget = -1;
                    UnityEngine.GUIUtility.keyboardControl = 0;          // no text field holds the keyboard now
                    return;
                }
                if (showControls) { showControls = false; return; }
                if (inspect != null) { inspect = null; return; }   // inspect first, then the card behind it
                if (cardId != 0) { cardId = 0; return; }
                if (dialog != null) { dialog = null; return; }  // leave the conversation first, then the menu
                if (showTree)
                {
                    if (treeGuideOn) { TreeGuideClose(false); return; } // leave the goal chart before the panel
                    showTree = false;
                    return;
                }
                if (showMap)
                {
                    if (shrineAsk >= 0) { shrineAsk = -1; return; }  // spring question first, then the map
                    showMap = false;
                    return;
                }
                if (buildLot != null) { ExitBuild(); return; }  // leave blueprint first
                // The frame of the Esc is stored. This way the same press is not read as a
                // build-mode click as well.
                if (BmOn) { ExitBuildMode(); bmGFrame = Time.frameCount; return; }  // Esc quitting = canceling the click
                menuOpen = !menuOpen;
                return;
            }
            // Dead or in the menu, no shortcuts work. Esc has already been handled above.
            if (dead || menuOpen) return;
            // A text field has focus — it owns the whole keyboard. Otherwise the shortcuts below would
            // grab the letters typed into it. Esc above stays active: leaving on purpose is still allowed.
            bool typing = showForge || showWardrobe || showRuneTable || showTrade || showCompanions || (BigPanel && UnityEngine.GUIUtility.keyboardControl != 0) || TalkTyping || showDebug;
            // Inside the debug branch, every path that does something returns. A plain F8 that
            // opens nothing falls through to the fourth emote slot below.
            if (DebugAllowed && InputUtil.KeyDown(AVKey.F8))
            {
                if (InputUtil.KeyHeld(AVKey.Shift) && !showDebug) { DebugResetCooldowns(); return; }  // Shift+F8 resets the cooldowns
                if (showDebug) { CloseDebugPanel(); return; }
                if (!loading && !chatOpen && !TalkTyping)
                {
                    CloseOverlaysForDebug();
                    OpenDebugDialog();
                    return;
                }
            }
            // K opens the skill tree; in survival it toggles the survival skills instead.
            if (inSurvival && InputUtil.KeyDown(AVKey.K) && dialog == null && !typing) SvToggleSkills();
            else if (InputUtil.KeyDown(AVKey.K) && dialog == null && !typing) { showTree = !showTree; showMap = false; showInv = false; showChar = false; showCart = showShopView = false; }
            if (InputUtil.KeyDown(AVKey.M) && dialog == null && !typing)
            {
                mapCompact = false;                     // the key asks for the big one — the whole window
                    if (showMap) showMap = false; else OpenBigMap();
                    showTree = false; showInv = false; showChar = false; showCart = showShopView = false;
            }
            if (InputUtil.KeyDown(AVKey.F1) && dialog == null && !typing) TogglePass();
            if (InputUtil.KeyDown(AVKey.F2) && dialog == null && !typing) ShipKey();
            if (InputUtil.KeyDown(AVKey.J) && dialog == null && !typing)
            {
                showQuests = !showQuests;
                showInv = false; showTree = false; showMap = false; showChar = false; showCart = showShopView = false;
            }
            if (inSurvival && InputUtil.KeyDown(AVKey.I) && dialog == null && !typing) SvToggleInv();
            else if (InputUtil.KeyDown(AVKey.I) && dialog == null && !typing)
            {
                showInv = !showInv;
                showTree = false; showMap = false; showChar = false; showCart = showShopView = false;
            }
            // The character page only opens here with the action camera.
            if (InputUtil.KeyDown(AVKey.C) && CameraPrefs.ActionCam && dialog == null && !typing && !chatOpen)
            {
                // The character page does not open while a weapon with a performance is held; closing it always works.
                if (showChar || player == null || player.weapon == null || player.weapon.PerformName == null)
                    ToggleCharPanel();
            }
            // Auto-run: while it is on, the character keeps walking.
            if (InputUtil.KeyDown(AVKey.Equals) && !chatOpen && dialog == null && !typing)
            {
                KeyboardBrain.AutoRun = !KeyboardBrain.AutoRun;
                Sfx.Play(Snd.Click, 0.5f, KeyboardBrain.AutoRun ? 1.3f : 0.9f);
            }
            // Auto-run is cancelled whenever walking is not possible: when dead, on a boat, riding
            // or sitting.
            if (dead || onBoat || Riding || (player != null && player.sitting)) KeyboardBrain.AutoRun = false;

            // Locked input still allows the panel keys above, but stops chat, combat, emotes and
            // interaction below.
            if (InputLocked) return;

                // Within 0.3 s of closing chat, Enter does not reopen it. The Enter that sent the
                // message would otherwise open chat again.
                if (InputUtil.KeyDown(AVKey.Enter) && Time.unscaledTime - chatClosedAt > 0.3f) { OpenChat(); return; }
                if (InputUtil.KeyDown(AVKey.Tab) && !BigPanel && dialog == null && !BmOn && !inSurvival) CycleWeapon();
            if (Application.isEditor || WorldNet.IsGM)   // test keys — F9 advances time, F10 toggles the weather
            {
                if (InputUtil.KeyDown(AVKey.F9) && !InputUtil.KeyHeld(AVKey.Shift) && Background.I != null) Background.I.SetDebugTime(Background.I.timeOfDay + 5f / 60f);
                if (InputUtil.KeyDown(AVKey.F10) && Background.I != null) Background.I.SetDebugWeather(Background.I.IsRaining ? 0 : 1);
            }
            if (InputUtil.KeyDown(AVKey.H) && !inSurvival) UsePotion();
            if (InputUtil.KeyDown(AVKey.Z) && dialog == null) {
                if (CameraPrefs.ActionCam || CameraPrefs.LockIso) ToggleCart();
            }

            // Quick emotes — four bar slots.
            if (InputUtil.KeyDown(AVKey.F5)) StartEmote(EmoteBar(0));
            if (InputUtil.KeyDown(AVKey.F6)) StartEmote(EmoteBar(1));
            if (InputUtil.KeyDown(AVKey.F7)) StartEmote(EmoteBar(2));
            if (InputUtil.KeyDown(AVKey.F8)) StartEmote(EmoteBar(3));
            if (InputUtil.KeyDown(AVKey.L) && !BigPanel && dialog == null) ToggleEmoteWheel();

            // While riding, only F (get off) and the keys above are read. Interaction is skipped.
            if (Riding) // riding: F gets off
            {
                if (InputUtil.KeyDown(AVKey.F)) LeaveRide(false);
                return;
            }
            if (onTrain) return;
            if (onBoat)
            {
                if (InputUtil.KeyDown(AVKey.F))
                {
                    // F uses a boat station if one is near, else steps off.
                    if (nearest != null && nearest.boatUse) nearest.use?.Invoke();
                    else TryDisembark();
                }
                return;
            }
            if (player != null && player.sitting)
            {
                // Any move key or Space stands you up; so does F again, but not on the same press that sat you.
                // Keyboard and pad both. 0.05 so a stick left resting does not stand them up on its own.
                bool move = InputUtil.WASD().sqrMagnitude > 0.05f
                            || InputUtil.KeyDown(AVKey.Space);
                // The sitFrame check stops the same F press that sat the player down from standing
                // them up again.
                if (move || (InputUtil.KeyDown(AVKey.F) && Time.frameCount != sitFrame)) StandUp(true);
                return;
            }
            if (InputUtil.KeyDown(AVKey.F) && nearest != null) nearest.use?.Invoke();
        }
        // The camera mode the player picked
        static bool ThirdPerson => KeyboardBrain.ThirdPerson;

        void LoadCamMode()
        {
            // 3D is only used when the prefs allow it and the stored choice is 1. The default, 0,
            // is isometric.
            KeyboardBrain.ThirdPerson = CameraPrefs.Allow3D && PlayerPrefs.GetInt("Obsanix.Cam3D", 0) == 1;
            // Returns the floor height that the camera arm may not go below. -9999 means no floor.
            CameraRig.GroundAt = (x, z) =>
            {
                if (inSurvival) return SvCamGround(x, z);
                if (inDungeon) return (inCorruption && corruptOpenMap ? CorruptGroundAt(x, z) : dungeonFloorY) + 0.4f;
                if (inSky)
                {
                    // 139129 is 373 squared, the island radius, compared without a square root.
                    bool dry = x * x + z * z < 139129f;
                    return dry ? 170.3f : -9999f;   // sky floor, or past the island's edge (373 u), so the arm never stops on a cloud
                }
                if (gen == null || inDungeon || onBoat) return -9999f;
                // Where the floor stops the camera arm: the ground above water, the seabed in deep water.
                if (!diving) return Mathf.Max(gen.Height(Mathf.FloorToInt(x), Mathf.FloorToInt(z)), 1.25f);   // the ground, never below sea level
                // In shallow water while diving, the terrain height is the floor. In deep water
                // the seabed is used.
                if (!gen.IsDeep(x, z)) return gen.Height(Mathf.FloorToInt(x), Mathf.FloorToInt(z));
                return SeabedY(x, z) + 0.3f;
            };
            // Terrain between the eye and the character pulls the camera in front of it.
            CameraRig.Collide = TerrainCamCollide;
            // Ceiling for the camera. It is limited only while diving, in survival, or in raids
            // and dungeons with a close camera. Otherwise there is no limit.
            CameraRig.CeilY = () => inSurvival ? SvCamCeil()
                : diving ? 0.39999998f
                : inRaid && (CameraPrefs.ActionCam || ThirdPerson) ? RaidCamCeil()
                : inDungeon && !inRaid && (CameraPrefs.ActionCam || ThirdPerson) ? DungeonCamCeil()
                : float.PositiveInfinity;
            ApplyCamMode(true);
        }

        /// <summary>
        /// Walks the ray from the focus toward the camera in 0.5 u steps. On the first step closer
        /// than 0.45 u to the ground, it pulls the camera in 1.5 steps before that point, keeping
        /// at least 0.8 u.
        /// </summary>
        Vector3 TerrainCamCollide(Vector3 focus, Vector3 pos)
        {
            if (inSurvival) return SvCamCollide(focus, pos);
            if (gen == null || inDungeon || inSky || onBoat || diving) return pos;
            Vector3 dir = pos - focus;
            float len = dir.magnitude;
            // A camera within 0.5 u of the focus is left where it is. This also avoids dividing by
            // a length near zero.
            if (len < 0.5f) return pos;
            dir /= len;
            const float step = 0.5f;
            for (float d = step; d <= len; d += step)
            {
                Vector3 p = focus + dir * d;
                int cx = Mathf.FloorToInt(p.x), cz = Mathf.FloorToInt(p.z);
                float ground = gen.Height(cx, cz);
                if (p.y < ground + 0.45f)    // would dip under the ground — stop in front of it
                    return focus + dir * Mathf.Max(0.8f, d - step * 1.5f);
            }
            return pos;
        }

        public void ToggleCamMode()
        {
            KeyboardBrain.ThirdPerson = !KeyboardBrain.ThirdPerson;
            PlayerPrefs.SetInt("Obsanix.Cam3D", ThirdPerson ? 1 : 0);
            ApplyCamMode(false);
            if (player != null) Fx.Text(ThirdPerson ? "Visão 3D" : "Visão isométrica", player.transform.position + Vector3.up * 2.6f, Gui.Electric, 1f, 1f);
        }

        void ApplyCamMode(bool snap)
        {
            CameraRig cRig = CameraRig.I;
            // The fog scale and shadow distance are set even when there is no rig yet, so they
            // match the mode from the start.
            if (Background.I != null) Background.I.fogScale = ThirdPerson ? 1.85f : 1f;   // a taller eye sees farther over the ground → a longer distance fog to match
            QualitySettings.shadowDistance = GfxPrefs.ShadowDist(ThirdPerson);
            if (cRig == null) return;
            if (ThirdPerson)
            {
                cRig.followDist   = 8.5f;
                cRig.followHeight = 1.8f;
                cRig.followPitch  = pitch3D;
                // When the player has no clear facing, the current yaw is kept.
                if (player != null && player.facing.sqrMagnitude > 0.01f)
                    cRig.followYaw = Mathf.Atan2(player.facing.x, player.facing.z) * Mathf.Rad2Deg;    // start behind the facing
            }
            else
            {
                cRig.followDist   = 18f;
                cRig.followHeight = 1f;
            }
            cRig.fovBoost = 0f;
            // Snapping is only done on load. A toggle lets the rig ease over to the new distance.
            if (snap && player != null)
                cRig.SnapTo(player.transform.position + Vector3.up * cRig.followHeight, cRig.followDist);
        }

        // ---------------- cinematic camera ----------------
        void SetCinematicBody(bool hide)
        {
            // Only the renderers this method turned off are turned back on. Ones that were already
            // hidden stay hidden.
            if (!hide)
            {
                foreach (var r in cineOff)
                {
                    if (r != null) r.enabled = true; // turned back on
                }
                cineOff.Clear();
                cineHidden = false;
                return;
            }
            if (player == null) return;
            // The true argument also includes inactive children, so parts that get shown later are
            // hidden too.
            var all = player.GetComponentsInChildren<Renderer>(true);   // hide the whole body, weapon included
            foreach (var r in all)
            {
                if (!r.enabled) continue;      // already hidden — nothing to restore, do not touch it
                r.enabled = false;
                cineOff.Add(r);
            }
            cineHidden = true;
            cineRefreshT = 0.4f;
        }
    }
}
