/*
 * Loads the procedurally generated world into the scene and tears it down again. Load runs as a
 * coroutine: it switches off arena systems, generates terrain under a fresh World root, hooks
 * GameBounds and Telegraph callbacks, builds realm-specific content, picks a spawn point from
 * saved state, then sets up the camera and welcome messages. Exit saves and calls Teardown, which
 * unhooks the static callbacks, clears the shared collections and destroys the root so the next
 * Load starts empty. RecordLastSpot writes the resume point that LastSpotValid and Load read back,
 * while ApplyStats, GainXp, Respawn and the elixir methods maintain the Fighter that SpawnPlayer
 * creates.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// The game world. The whole landscape is procedurally generated
    /// (WorldGen). Gold and every quest's progress persist between
    /// sessions (WorldSave).
    /// </summary>
    public partial class WorldMode : MonoBehaviour
    {
        IEnumerator Load()
        {
            // loading stays true until the player, streamed area and camera exist further down;
            // RecordLastSpot refuses to write while it is set, so a half-built world cannot
            // overwrite the saved resume point.
            loading = true; loadProgress = 0f;
            // Leaves any online match and aborts a local one before the world takes over the
            // scene.
            if (NetSync.Online && NetGame.I != null) NetGame.I.Leave();
            MatchManager.I?.Abort();
            // The arena and storm objects are only deactivated, not destroyed; Exit switches them
            // back on.
            if (ArenaBuilder.I != null) ArenaBuilder.I.gameObject.SetActive(false);
            if (Storm.I != null) Storm.I.gameObject.SetActive(false);
            Background.I?.SetWorldMode(true);   // hide the arena's fighting platform
            // Yields one frame after switching the arena off, before the generation work begins.
            yield return null;

            CapturePreWorldRoots();
            root = new GameObject("World").transform;
            // Only realm 0 (Draziland) and realm 1 (Valhar) exist here; a saved value of 5 becomes
            // 1 and -2 becomes 0.
            int realm = Mathf.Clamp(Save.realm, 0, 1);
            gen = new WorldGen(realm);
            // Also called in Teardown, so city shrine state from an earlier session is cleared
            // before the new generator builds anything.
            ClearCityShrines();
            Sfx.PlayMusic(LoadingMusic(realm));
            // running is set before the long generation yield, so an Exit called mid-load passes
            // its running check and still tears down.
            running = true;

            // Generation is itself a coroutine; yielding it suspends Load until the terrain is
            // built, with progress fed into loadProgress through the callback.
            yield return gen.Generate(root, p => loadProgress = p);

            // Playable bounds sit 6 units inside the generator's half-size; GroundAt gives the
            // bounds a terrain height query and Recover points at SafeSpot.
            GameBounds.Half   = WorldGen.Half - 6f;
            GameBounds.MinY   = -6f;
            GameBounds.GroundAt = GroundHere;
            Telegraph.OnSpawn = ShareTelegraph;
            GameBounds.Recover = SafeSpot;
            // The sky, elf town, Aurivantus, train and weapon vendors exist only in realm 0;
            // builders below without a realm test run in both realms.
            if (realm == 0) BuildSky();
            if (realm == 0) BuildElfTown();
            if (realm == 0) BuildAurivantus();
            if (realm == 0) BuildTrain();
            if (realm == 0) BuildWeaponVendors();
            BuildLowerNightLights();
            BuildVeins();
            BuildOceanLife(); BuildHeroSwordFx(); BuildDungeonEntrances(); BuildLowerRealmLife();
            BuildShrines();
            BuildTerritoryShrines();
            BuildChests();
            BuildLots();
            BuildHomePortals();
            BuildSurvivalEntrance();
            if (realm == 1) BuildFactionLife();   // soldiers, caravans & war banners
            if (realm == 1) BuildWarFlags();
            BuildForgottenLife();

            //sendo trazido pelo mar... de volta a Draziland
            bool seaReturn = arriveBySea && OwnsShip(CurShipType) && boat != null;
            arriveBySea = false;
            // Spawn priority: on the boat for a sea return, then Valhar's port unless a game hall
            // keeps the spot, then the saved resume point if it belongs to this realm and is still
            // valid, else the sky spawn.
            if (seaReturn) { inSky = false; PlaceBoatAtEntry(); SpawnPlayer(boat.position + Vector3.up * 2f); }
            else if (realm == 1 && !GameHallKeepsSpot(realm))
            // Valhar opens at its port - but resuming a hall you walked
            // into keeps the game right where you left it.
            { inSky = false; SpawnPlayer(RealmSpawn()); }
            else if (Save.hasLast && Save.lastRealm == realm && LastSpotValid())
            { inSky = Save.lastSky; SpawnPlayer(new Vector3(Save.lastX, Save.lastY + NarrOut, Save.lastZ)); }
            else { inSky = true; SpawnPlayer(SkySpawn + Vector3.up * 0.2f); }

            // On the ground EnsureArea fills the view radius around the player before streaming;
            // in the sky only a 120-unit area around the world origin is streamed, with a smaller
            // final argument.
            Vector3 apPos = player.transform.position;
            if (!inSky) { gen.EnsureArea(apPos, CameraPrefs.ViewRadius); gen.Stream(apPos, CameraPrefs.ViewRadius, 4000); }
            else gen.Stream(new Vector3(0, 0, 0), 120f, 400);
            streamR = CameraPrefs.ViewRadius;

            // Showcase mode is turned off and the follow target replaced, then SnapTo places the
            // rig on the new player at distance AltarTopR.
            var rig = CameraRig.I;
            if (rig != null)
            { rig.showcase = false; rig.targets.Clear(); rig.follow = player.transform;
              rig.followYaw = 0f; rig.followDist = AltarTopR; rig.SnapTo(player.transform.position + Vector3.up, AltarTopR); }
            LoadCamMode();
            RestoreGameHallView();

            // Cleared only once the player, streamed area and camera exist; from here
            // RecordLastSpot may write again.
            loading = false;
            if (seaReturn) { Board(); }
            // The world intro runs in realm 0 until openDone is set in the save; otherwise the
            // starter check runs and the prologue opens if lore has not been seen.
            if (!Save.openDone && realm == 0) BeginWorldIntro();
            else { CheckStarter(); if (!Save.loreSeen) OpenPrologue(); }
            LoadOfflineGuild();

            // secundárias prontas: completa as missões ativas que já atingiram o alvo
            try { SqAutoCompleteReady(); }
            catch (System.Exception e) { Debug.LogWarning("Secundárias prontas: " + e.Message); }

            // Resets curZone to the sentinel (Zone)255 so no zone from the previous session
            // remains; Respawn does the same.
            curZone = (Zone)255;
            if (realm == 1)
            {
                // Valhar always announces its open PvP rules on arrival, both as a banner and in
                // chat.
                Fx.Banner("TERRAS DE VALHAR", "PvP aberto fora das capitais  •  três facções disputam a ilha",
                          new Color(1f, NarrIn, 0.4f), RippleSpeed);
                AddChat("Sistema", "Você chegou às Terras de Valhar. Fora das capitais, " +
                        "soldados e jogadores de outras facções podem te atacar!", new Color(1f, 0.5f, NarrIn));
                // retorno do mar já cai em Board: não abre a escolha de facção
                if (Save.faction == 0 && !seaReturn) OpenFactionChoice(false);
            }
            else
            {
                // In realm 0 the banner names the sea for a boat arrival, Himmelstor for a sky
                // spawn, or the current zone with its level text; during the opening sequence no
                // zone banner is shown.
                if (seaReturn)
                    Fx.Banner("MARES DE DRAZILAND", "de volta às terras de Draziland", Gui.Accent, 3.2f);
                else if (!inOpening)
                {
                    if (inSky)
                        Fx.Banner("HIMMELSTOR", "Fale com a Mensageira Lyra perto da fonte (F)  •  Enter: chat",
                                  Gui.Accent, 3.2f);
                    else
                    {
                        Zone resuZone = ZoneHere(player.transform.position);
                        // Safe zones get the accent colour, others white.
                        Fx.Banner(Zones.Name(resuZone).ToUpperInvariant(), Zones.LevelText(resuZone),
                                  Zones.Safe(resuZone) ? Gui.Accent : Color.white, 3.2f);
                    }
                }
                // The controls reminder is skipped on a sea return, where Board has just run.
                if (!seaReturn) AddChat("Sistema", "Bem-vindo a Draziland! Enter abre o chat, F5 a F8 " +
                        "fazem emotes, 1 a 4 são mais habilidades da arma, I abre o inventário.", Gui.Electric);
            }
        }

        /// <summary>Guarda onde você estava como ponto de retorno para reentrar.</summary>
        void RecordLastSpot()
        {
            // Skips every state where the position is not a place to resume from: no live player,
            // dead, in a dungeon, aboard a boat, riding, or mid-load.
            if (player == null || !player.IsAlive || dead || inDungeon || onBoat || Riding || loading) return;
            Vector3 p = player.transform.position;
            // não "ancora" enquanto está caído fora da ilha/céu
            if (inSky ? p.y < 169f : p.y < -2f) return;
            // Position, sky flag and realm are saved as one resume point; Load accepts it only
            // when lastRealm matches and LastSpotValid passes.
            Save.lastX = p.x; Save.lastY = p.y; Save.lastZ = p.z;
            Save.lastSky = inSky;
            Save.lastRealm = gen != null ? gen.realm : 0;
            // hasLast is set only after the coordinates are written, so a save with hasLast true
            // always carries a position from this method.
            Save.hasLast = true;
            // rótulo do lugar: Himmelstor, a capital pela proximidade, ou a zona
            if (inSky) Save.lastPlace = "Himmelstor";
            else if (curZone < (Zone)Zones.Names.Length)
            {
                // In Valhar's open world the label is the nearest capital within 76 units,
                // otherwise the port; a distance of 50 gives that capital's faction name, 90 gives
                // Porto de Valhar.
                if (gen != null && gen.realm == 1 && curZone == Zone.World)
                {
                    int cn = gen.NearestCapital(p.x, p.z, out float cd);
                    Save.lastPlace = cd < 76f ? WorldGen.FactionNames[cn] : "Porto de Valhar";
                }
                else Save.lastPlace = TerritoryPlaceName() ?? Zones.Name(curZone);
            }
        }

        /// <summary>Resumir exige que o spot ainda exista: a ilha terrestre no
        /// mar, ou dentro do círculo no céu.</summary>
        bool LastSpotValid()
        {
            // Rejects NaN coordinates before any range test.
            if (float.IsNaN(Save.lastX) || float.IsNaN(Save.lastZ)) return false;
            // A sky spot must lie within 370 units of the origin on the XZ plane; (300, 250) has
            // magnitude about 390 and is refused. Y is not checked.
            if (Save.lastSky)
                return new Vector2(Save.lastX, Save.lastZ).magnitude < 370f;
            // A ground spot must be at least 10 units inside the square island edge on both axes.
            return Mathf.Abs(Save.lastX) < WorldGen.Half - 10f && Mathf.Abs(Save.lastZ) < WorldGen.Half - 10f;
        }

        /// <summary>
        /// Sai do mundo aberto. toArena false volta pro personagem.
        /// </summary>
        public void Exit(bool toArena)
        {
            // Returns at once if no world is running, so a repeated call does nothing; running is
            // reset only in Teardown.
            if (!running) return;
            Summons.Clear();
            NetSync.WorldOn = false;
            NetSync.ClearEvents();
            // World progress is saved before Teardown, which nulls the player and destroys the
            // world.
            WorldSave.Save();   // progresso do mundo salvo antes de sair
            if (WorldNet.Online) WorldNet.I.FlushSave();
            // Stops coroutines running on this component before the world is torn down.
            StopAllCoroutines();
            Teardown();
            // Restores arena bounds and re-enables the arena and storm objects that Load disabled.
            GameBounds.SetArena();
            if (ArenaBuilder.I != null) ArenaBuilder.I.gameObject.SetActive(true);
            if (Storm.I != null) Storm.I.gameObject.SetActive(true);
            Background.I?.SetWorldMode(false);
            if (Background.I != null) Background.I.sunScale = 1f;
            if (CameraRig.I != null) CameraRig.I.follow = null;
            // The listener receives toArena to choose between the arena and the character screen.
            onExit?.Invoke(toArena);
        }

        /// <summary>Drive the occlusion shader's camera and player markers.</summary>
        void UpdateOcclusion()
        {
            // Occlusion is off without a player or camera, on a boat, or with the wardrobe open; a
            // zero OccCamId vector turns it off, while an active one carries 1 in w.
            bool occluding = player != null && cam != null && !onBoat
                          && !showWardrobe;
            if (!occluding)
            { Shader.SetGlobalVector(OccCamId, Vector4.zero); return; }

            Vector3 cp = cam.transform.position;
            // The player marker sits 1 unit above the feet, with GainLife in the w component.
            Vector3 pp = player.transform.position + Vector3.up * 1f;
            Shader.SetGlobalVector(OccCamId, new Vector4(cp.x, cp.y, cp.z, 1f));
            Shader.SetGlobalVector(OccPlayerId, new Vector4(pp.x, pp.y, pp.z, GainLife));
        }

        /// <summary>
        /// Undoes what Load and play set up: static hooks, camera rig settings, shared lists and
        /// the World root. Order matters in places: survival progress and WorldSave are flushed
        /// while state is intact, LeaveDungeon runs before player is nulled, and the root is
        /// destroyed before gen is disposed.
        /// </summary>
        void Teardown()
        {
            Cinematic = false;
            cineHidden = false;
            InputUtil.CinematicLock = false;
            // Survival progress is flushed, stored and saved locally before anything below clears
            // it.
            if (inSurvival)
            {   // garante o progresso do Modo Sobrevivência a cada saída do mundo
                SvFlushOps(true); SvStoreInv(); SvSaveLocal();
            }
            WorldSave.Flush();
            // solta o cursor travado pela câmera
            Cursor.lockState = CursorLockMode.None;
            KeyboardBrain.ActionCam = KeyboardBrain.FreeLook = KeyboardBrain.CursorFree = false;
            KeyboardBrain.Unarmed = false;
            if (CameraRig.I != null) { CameraRig.I.followSharp = false; CameraRig.I.followSide = 0f; }
            Shader.SetGlobalVector(OccCamId, Vector4.zero);   // desliga o push-in no shader
            KeyboardBrain.ThirdPerson = false;
            CameraRig.GroundAt = null;
            CameraRig.CeilY = null;
            // only drop the collider if it is still ours
            if (CameraRig.Collide == (System.Func<Vector3, Vector3, Vector3>)TerrainCamCollide)
                CameraRig.Collide = null;
            ItemGen.AllowedWeapons = null;   // floor drops flow back open for the arena
            Telegraph.OnSpawn = null;
            ClearCompanions();
            ClearAmbient();
            TeardownTravelers();
            ClearGroundLoot();
            Weapon.RemoteSupport = null;
            Weapon.RecalcStats = null;
            ClearParty();
            myGuild = null;
            showSocial = false;
            QualitySettings.shadowDistance = GfxPrefs.ShadowDist(false);
            mapRegions = null; mapCompact = false;
            if (Background.I != null) { Background.I.fogScale = 1f; Background.I.elfNight = 0f; }
            if (CameraRig.I != null) { CameraRig.I.followHeight = 1f; CameraRig.I.fovBoost = 0f; }
            // Destroys every fighter object, the player included since SpawnPlayer adds it to
            // fighters, before the list is cleared.
            foreach (var f in fighters) if (f != null) Destroy(f.gameObject);
            fighters.Clear(); interactables.Clear();
            shrineCrystals.Clear(); shrineBeams.Clear(); shrineBells.Clear();
            ClearCityShrines();
            // Only chest slots listed in builtChests and within chestObjs' length are destroyed;
            // the chest arrays are then replaced by empty ones.
            foreach (int s in builtChests) if (s < chestObjs.Length && chestObjs[s] != null) Destroy(chestObjs[s]);
            builtChests.Clear(); liveSpots.Clear();
            ClearSeaBosses();
            ClearCrew();
            chestLids = new Transform[0]; chestObjs = new GameObject[0]; chestInter = new Interactable[0];
            npcs.Clear(); citizens.Clear();
            elfRoot = null; elfTavern = null; ClearElfGlow();
            auriRoot = null; auriNear = null; auriFar = null; auriRing = null;
            auriAurora = null; auriAuroraMat = null; auriFallsCache = null;
            onTrain = false; aboardTrain = -1; trains = null; trP = null; trainPortals.Clear(); trainStations.Clear();
            seats.Clear(); taverns.Clear(); tavernSpots.Clear(); tavernYaw.Clear(); gladiators.Clear(); reserved.Clear();
            skyBoxes.Clear(); skyDeco.Clear();
            buffs.Clear();
            nightLights.Clear();
            builtVeins.Clear();
            veinObjs = new GameObject[0]; veinInter = new Interactable[0];
            ClearOcean();
            ClearHousing();
            if (inDungeon) LeaveDungeon(false);
            CloseAllViews();   // forge/enchant preview cameras live in the world root
            farmIt = null; mining = false;
            // A RenderTexture holds GPU memory until released, so it is released and destroyed
            // rather than just dropped.
            if (forgeRT != null) { forgeRT.Release(); Destroy(forgeRT); forgeRT = null; }
            forgePreviewRoot = null;   // it lived under root
            forgeCam = null;
            if (showWardrobe) CloseWardrobe();
            showForge = showRuneTable = false;
            canopies.Clear();
            navNodes.Clear();
            player = null; boss = null; boat = null; onBoat = false; inSky = false; coloMode = 0;
            curTavern = null; sittingSeat = null; emote = -1; emoteWheel = showEmoteShop = false;
            chatOpen = showInv = consuming = false;
            if (skyMinimap != null) Destroy(skyMinimap);
            skyMinimap = null;
            // Destroying the root removes every generated object parented under it in one step.
            if (root != null) Destroy(root.gameObject);
            gen?.Dispose(); gen = null; running = false; loading = false; Sfx.SetBeds(0f, 0f);
            dialog = null; showTree = showMap = menuOpen = showControls = dead = false;
            if (Fx.I != null) Fx.I.paused = false;
            ClearFactions();   // livre para a próxima entrada em Draziland
            ClearWar();
            if (duelWith != 0) LoseDuel();   // forfeita o duelo no exato momento de sair do mundo
            duelWith = 0;
            if (showTrade) CloseTrade(true);
            remoteInter.Clear();
            duelFlags.Clear();
            ClearMobsNet();
            boatCam = false;
            if (CameraRig.I != null) { CameraRig.I.followHeight = 1f; CameraRig.I.fovBoost = 0f; }
            duelMark = null;
            lastApp = null;
        }

        /// <summary>Nearest walkable ground around p (searched in growing
        /// square rings), or the sky spawn when above the lower realm.</summary>
        Vector3 SafeSpot(Vector3 p)
        {
            // Inside a dungeon, recovery always returns the dungeon's start.
            if (inDungeon) return dungeonStart;
            // In realm 0 a body in the sky or above DomeUp goes back to the sky spawn, and inSky
            // is set as a side effect.
            if (gen != null && gen.realm == 0 && (inSky || p.y > DomeUp))
            { inSky = true; return SkySpawn + Vector3.up * NarrOut; }

            // The search centre is clamped 8 units inside the edge and floored to a grid cell.
            float lim = WorldGen.Half - 8f;
            int cx = Mathf.FloorToInt(Mathf.Clamp(p.x, -lim, lim));
            int cz = Mathf.FloorToInt(Mathf.Clamp(p.z, -lim, lim));
            // Rings 0 to 13 grow outward as squares, so the first walkable cell found is nearest
            // by the larger of the two axis offsets; ring 2 tests only the 16 cells where
            // max(|dx|,|dz|) is 2, and a hit at (cx+2, cz-1) returns the centre of that cell.
            for (int ring = 0; ring < 14; ring++)
                for (int dz = -ring; dz <= ring; dz++)
                    for (int dx = -ring; dx <= ring; dx++)
                    {
                        if (Mathf.Max(Mathf.Abs(dx), Mathf.Abs(dz)) != ring) continue;   // ring edge only
                        int x = cx + dx, z = cz + dz;
                        // Returns the cell centre (+0.5 on x and z) raised NarrOut above its
                        // terrain height.
                        if (gen.Walkable(x, z))
                            return new Vector3(x + 0.5f, gen.Height(x, z) + NarrOut, z + 0.5f);
                    }

            // After 13 empty rings it falls back to the last land position, where a zero vector
            // counts as unset, then to the ground at the tree door.
            if (lastLandPos != Vector3.zero) return lastLandPos;
            Vector3 door = WorldGen.TreeDoor;
            return new Vector3(door.x, gen.Ground(door.x, door.z) + NarrOut, door.z);
        }

        void SpawnPlayer(Vector3 pos)
        {
            EnsureJob();    // quem chega na ilha precisa de classe escolhida
            SetSkyVisible(inSky);
            var pr   = Profile.Current;
            // An out-of-range saved weapon index is clamped to 0..41.
            int idx  = Mathf.Clamp(Save.weapon, 0, 41);
            // When FixRetired returns true the save is written immediately.
            if (Save.look != null && CharacterLook.FixRetired(Save.look)) WorldSave.Save();
            var go = new GameObject("Player");
            go.transform.position = pos;
            var me = go.AddComponent<Fighter>();
            // Marks this fighter as the local human player driven by the keyboard brain.
            me.isHuman   = true;
            me.humanIndex = 0;
            me.isLocal   = true;
            me.Init(Save.charName, 0, MatchManager.TeamColors[0],
                    Save.look, idx, new KeyboardBrain(), pr.HasAura(idx), pr.HasGoldenWeapon(idx));
            me.facing = Vector3.forward;
            // the world has no arena ring - hide it on our own body
            var ring = me.transform.Find("TeamRing");
            if (ring != null) ring.gameObject.SetActive(false);
            // player is set before ApplyStats, which returns early while player is null.
            player = me;
            fighters.Add(me);
            ApplyStats(true);
            RefreshEquipment();
            myMount = null;   // montaria/pet respawn with the player
            RefreshPet();
        }

        // ------------------------- progression ------------------------
        /// <summary>
        /// Re-derive the player's stats from the level curve, skill tree,
        /// gear and buffs. Called on level-up, on spawn and whenever gear
        /// changes. fullHeal tops HP off.
        /// </summary>
        public void ApplyStats(bool fullHeal)
        {
            // A tree override replaces the whole calculation, and survival mode has its own.
            if (TreeOverride != null) { TreeOverrideApply?.Invoke(); return; }
            if (player == null) return;
            if (inSurvival) { SvApplyStats(fullHeal); return; }
            // world mode grants a double jump outright
            player.extraJumps = Mathf.Max(player.extraJumps, 1);
            // in Job mode the personal tree contributes nothing
            var ps = JobMode ? new StatBlock() : PassiveTree.Compute(Save, Save.weapon);
            int Lv = Save.level;
            // hpFrac keeps the current HP ratio across the recompute, so a player at half health
            // stays at half of the new maximum.
            float hpFrac = fullHeal ? 1f : player.HpFrac;

            // Each level adds 7% of the base: level 1 gives 1.0, level 10 gives 1.63, level 50
            // gives 4.43.
            float lvScale = 1f + 0.07f * (Lv - 1);
            player.level       = Lv;
            // Max HP is 60% of the weapon's base, scaled by level and the tree's hp bonus; base
            // 1000 at level 10 with +0.2 hp gives 1000 × 0.6 × 1.63 × 1.2 = 1173.6.
            player.maxHp       = player.weapon.MaxHp * 0.60f * lvScale * (1f + ps.hp);
            player.hp          = player.maxHp * hpFrac;
            player.damageMult  = lvScale * (1f + ps.dmg);
            // Damage taken and dodge cooldown never drop below 0.4, cooldown below NarrIn, basic
            // power below NarrOut.
            player.damageTakenMult = Mathf.Max(0.4f, 1f - ps.taken);
            player.cooldownMult    = Mathf.Max(NarrIn, 1f - ps.cdr);
            player.moveMult        = 1f + ps.move;
            player.critChance  = 0.05f + ps.crit;
            // A zero critMult from the tree means the default of 1.75.
            player.critMult    = ps.critMult > 0f ? ps.critMult : 1.75f;
            player.atkSpeed    = ps.atkSpd;
            player.executeBonus = ps.execute;
            player.ultGainMult  = 1f + ps.ultGain;
            player.lifesteal   = ps.lifesteal;
            player.regenPerSec = 0.015f + ps.regen;
            player.chainChance = ps.chain;
            player.dodgeCdMult = Mathf.Max(0.4f, 1f - ps.dodgeCdr);
            player.knockResist = ps.knockResist;
            player.basicPower  = Mathf.Max(NarrOut, 1f + ps.basic);
            player.healPower   = 1f + ps.healPow;
            // Equipment applies after the base block, and intel is added afterwards with +=, so it
            // stacks on what equipment set.
            ApplyEquipmentStats();
            player.skillPower  += ps.intel;
            player.ultPower    += ps.intel * 0.5f;
            int wIdx = Mathf.Clamp(Save.weapon, 0, Save.weaponTier.Length - 1);
            // Tier 3 gives 1.3.
            player.weaponTierMult = 1f + 0.1f * Save.weaponTier[wIdx];  // +10% per weapon band
            // timed buffs (XP boost is read at award time instead)
            player.damageMult    *= 1f + BuffVal(BuffKind.Damage);
            player.critChance    += BuffVal(BuffKind.Crit);
            // The cooldown buff multiplies in and is clamped again: 0.6 × (1 - 0.5) would be 0.3
            // and becomes 0.4.
            player.cooldownMult   = Mathf.Max(0.4f, player.cooldownMult * (1f - BuffVal(BuffKind.Cooldown)));
            player.moveMult      += BuffVal(BuffKind.Speed);
            player.regenPerSec   += BuffVal(BuffKind.Regen);
            ApplyMountStats();
            ApplyAscension();

            if (player.weapon != null)
            {
                int w = Mathf.Clamp(Save.weapon, 0, 41);
                player.weapon.unlockMask = ps.unlockMask;
                // in Job mode the class loadout is used, else the weapon's saved loadout
                if (JobMode) player.weapon.SetSlots(Save.jobQ, Save.jobE);
                else player.weapon.SetSlots(Save.LoadoutA(w), Save.LoadoutB(w));
                // tree boosts layer onto the weapon's own growth
                for (int i = 0; i < player.weapon.poolDmg.Length && i < ps.skillDmg.Length; i++)
                { player.weapon.poolDmg[i] = ps.skillDmg[i]; player.weapon.poolCdr[i] = ps.skillCdr[i]; }
                player.weapon.ultDmg = ps.ultDmg;
            }

            if (!JobMode) AscensionTree.Apply(Save, player);
            else ApplyJobStats();

            // Job mode limits weapon drops to the job's list; null lifts the restriction, which
            // Teardown also restores.
            ItemGen.AllowedWeapons = JobMode ? Jobs.Drops(Save.job) : null;

            ApplySupreme();

            // Reapplies the saved ratio against the final maxHp, which equipment, mount and
            // ascension may have changed, and caps it there.
            player.hp = Mathf.Min(player.maxHp, player.maxHp * hpFrac);
        }

        const int MaxLevel = 50;

        /// <summary>Award XP; levels up to 50, ascension XP after.</summary>
        void GainXp(int amount)
        {
            // Zero or negative awards do nothing.
            if (amount <= 0) return;
            // The award is scaled by the XP buff, the player's ExpOut and the guild multiplier,
            // then rounded: 100 with a 0.5 buff, ExpOut 1 and guild 1.1 gives 165.
            amount = Mathf.RoundToInt(amount * (1f + BuffVal(BuffKind.Xp))
                * (player != null ? player.ExpOut : 1f)
                * GuildXpMult());   // guild boost: whole-guild XP (solo = 1)
            // Guild, pass and job tracks receive the scaled amount even at the level cap.
            GuildAddXp(GuildXpSource.Member, amount);
            AddPassXp(amount);   // season pass runs on its own track
            JobGainXp(amount);
            if (Save.level >= MaxLevel)
            { GainAscXp(amount); return; }
            Save.xp += amount;
            bool leveled = false;
            int fromLevel = Save.level;
            // One award can cross several levels: at level 5 with 0 XP, an award equal to the
            // costs of levels 5 and 6 together lands at level 7 with 0 left.
            while (Save.level < MaxLevel && Save.xp >= WorldSave.XpToNext(Save.level))
            { Save.xp -= WorldSave.XpToNext(Save.level); Save.level++; leveled = true; }
            // At the cap any leftover XP is dropped.
            if (Save.level >= MaxLevel) Save.xp = 0;   // ascension XP takes over beyond 50
            if (leveled && player != null) FaceAnimator.Show(player, FaceExpr.Happy, 2.5f);
            if (!leveled || player == null) return;

            // Level-up fully heals and passes the range from the old to the new level to the
            // unlocks, then saves.
            ApplyStats(true);
            Vector3 pp = player.transform.position;
            JobLevelHint();
            UnlockOnLevel(fromLevel, Save.level);
            LevelUpFx.Play(player, Save.level, "+1 ponto de habilidade  •  aperte K", Gui.Accent);
            Fx.Ring(pp, 0.4f, Gui.Accent, AscMax, 6f, 0.2f, 0.2f, 0.6f);
            Sfx.Play(Snd.LevelUp, RiftClose, 1f, 0f);
            WorldSave.Save();
        }

        // ------------------------- death & respawn --------------------
        void Respawn()
        {
            // Each special mode handles its own respawn and returns before the common path.
            if (inSurvival) { SvRespawn(); return; }
            if (inCorruption) { CorruptRespawn(); return; }
            if (inOpening) { OpRespawn(); return; }
            if (InDungeonRun) { DungeonRespawn(); return; }
            dead = false;
            if (inDungeon) LeaveDungeon(false);
            // The old body is removed from fighters and destroyed; SpawnPlayer builds a fresh one.
            if (player != null) { fighters.Remove(player); Destroy(player.gameObject); }
            onBoat = false;
            // a rider doesn't carry the mount into the afterlife
            if (Riding) { rideOwner = 0; mySeat = 0; SendRide(); }
            sittingSeat = null; emote = -1; consuming = false;

            int lost = 0;
            Vector3 dest;
            if (duelLost)
            {
                // a forfeit costs the walk back, not gold or the shrine setback
                duelLost = false;
                inSky = gen.realm == 0;   // back to the Himmelstor base, or the port
                dest = inSky ? ColoGate + new Vector3(0, 0.2f, -3f) : RealmSpawn();
            }
            else
            {
                // A normal death costs a tenth of the gold, rounded down by integer division: 257
                // gold loses 25.
                lost = Save.gold / 10;
                Save.gold -= lost;
                // The last shrine decides the respawn in realm 0; an index outside the shrine
                // array falls back to the sky spawn.
                int si = gen.ShrineIndex(Save.lastShrine);
                if (gen.realm == 1)
                { inSky = false; dest = RealmSpawn(); }   // Valhar respawns at its port
                else if (si >= 0 && si < gen.shrines.Length)
                { inSky = false;
                  // A city shrine with an arrival point uses it directly; otherwise SafeSpot
                  // searches for ground near a point just in front of the shrine.
                  if (CityShrineArrival(si, out var safe, out _))
                  { dest = safe; WakeArrival(safe); }
                  else dest = SafeSpot(gen.shrines[si] + new Vector3(0, 0.6f, -3.5f)); }
                else
                { inSky = true; dest = SkySpawn + Vector3.up * 0.2f; }
            }
            SpawnPlayer(dest);
            curZone = (Zone)255;
            if (CameraRig.I != null)
            {
                CameraRig.I.follow = player.transform;
                // Follow distance is capped at 30 before the snap.
                CameraRig.I.followDist = Mathf.Min(CameraRig.I.followDist, 30f);
                CameraRig.I.SnapTo(player.transform.position + Vector3.up, CameraRig.I.followDist);
            }
            // Respawn refills the elixir to 4 charges and restarts its timer.
            elixir = 4; elixirT = 0f;
            Fx.Banner("DE VOLTA À LUTA", lost > 0 ? "você perdeu " + lost + " Ygras" : "", Color.white, 2f);
            WorldSave.Save();
        }

        // ------------------------- the elixir -------------------------
        /// <summary>Elixir meter 0..1 for the HUD (1 = already at 4 charges).</summary>
        float ElixirFrac => elixir < 4 ? Mathf.Clamp01(elixirT / 15f) : 1f;

        void UpdateElixir(float dt)
        {
            // One charge is added every 15 seconds up to 4, and the remainder carries over: a
            // frame pushing elixirT to 16 leaves 1 second toward the next charge.
            if (elixir >= 4) { elixir = 4; elixirT = 0f; return; }
            elixirT += dt;
            if (elixirT >= 15f)
            {
                elixirT -= 15f;
                elixir++;
            }
        }

        void UsePotion()
        {
            // Checks run in order: alive and off cooldown, outside the PvP arena, a charge left,
            // not cursed, not within 0.5 of max HP; each failure after the first shows a floating
            // message and spends nothing.
            if (player == null || !player.IsAlive || potionCd > 0f) return;
            // no healing from the elixir inside the PvP arena
            if (inArenaPvp) { Fx.Text("Elixir desligado na arena", player.transform.position + Vector3.up * 2.4f, Color.white, 0.9f, 0.8f); return; }
            if (elixir <= 0)
            { Fx.Text("Elixir recarregando...", player.transform.position + Vector3.up * 2.4f, Color.white, 0.9f, 0.8f); return; }
            if (player.Cursed)
            { Fx.Text("Amaldiçoado: nenhuma cura funciona", player.transform.position + Vector3.up * 2.4f,
                      new Color(0.75f, 0.35f, 1f), 0.9f, 1f); return; }
            if (player.hp >= player.maxHp - 0.5f)
            { Fx.Text("Vida cheia", player.transform.position + Vector3.up * 2.4f, Color.white, 0.9f, 0.8f); return; }

            // Spends a charge, sets a 1.5 second cooldown and heals maxHp times NarrIn, capped at
            // the maximum.
            elixir--;
            potionCd = 1.5f;
            float heal = player.maxHp * NarrIn;
            player.hp = Mathf.Min(player.maxHp, player.hp + heal);
            Vector3 pp = player.transform.position;
            Fx.Text("+" + Mathf.RoundToInt(heal), pp + Vector3.up * 2.4f, new Color(0.4f, 1f, 0.5f), 1.2f, 1f);
            Fx.Burst(pp + Vector3.up, new Color(0.4f, 1f, 0.5f), 16, 4f, 0.1f, 0.6f, -2f);
            Sfx.Play(Snd.Potion, 0.8f, 1f, 0.03f);   // draught glug
        }
    }
}
