/*
 * Spawns, moves and removes sea creatures and floating treasure around the player, and builds and
 * reads the network messages that let players in an online room see each other. ManageSeaLife and
 * ManageTreasures remove entries that are gone or too far from the player, and spawn new ones only
 * while NearSea holds. UpdateSeaLife and UpdateTreasures then move each entry every frame on top
 * of the wave height from SeaH. All of these share the sea and treasures lists and the seaRoot
 * parent, which ClearOcean resets. UpdateOnline sends appearance bytes from BuildApp and state
 * bytes from BuildState, then spawns, refreshes or removes one avatar per remote according to that
 * remote's latest state bytes.
 */
using UnityEngine;
using System.Collections.Generic;

namespace SelvaNex {
    public partial class WorldMode : MonoBehaviour {
        /// <summary>
        /// Culling runs before spawning, so creatures left behind are dropped even on calls that
        /// end early because the player is away from the sea.
        /// </summary>
        void ManageSeaLife(Vector3 pp) {
            // Per-kind tallies used as caps below: kind 0 is fish, kinds 1 and 2 have their own
            // caps, and any other kind counts toward civ.
            int fish = 0, whales = 0, gulls = 0, civ = 0;
            // Walks backward so RemoveAt never shifts an unvisited entry into the index just
            // checked.
            for (int i = sea.Count - 1; i >= 0; i--) {
                Swimmer s = sea[i];
                if (s.t == null || Combat.Flat(s.center - pp).magnitude > TravSpawnMin) {
                    if (s.t != null) Object.Destroy(s.t.gameObject);
                    sea.RemoveAt(i);
                }
            }
            // Away from the sea nothing new spawns, but the culling above has already run.
            if (!NearSea(pp)) return;
            foreach (var s in sea) {
                if (s.kind == 0) fish++;
                else if (s.kind == 1) whales++;
                else if (s.kind == 2) gulls++;
                else civ++;
            }
            // Six spawn attempts per call, each at a random angle and a distance from AltarTopR to
            // AltarTopR + 60. The first branch that fits wins, and only deep points can get kinds
            // 0 to 2. A school counts as one here but as 4 to 7 entries on later calls, so one
            // call from empty can add up to six schools before the cap of 7 stops new ones.
            for (int a = 0; a < 6; a++) {
                float ang = (float)rng.NextDouble() * Mathf.PI * 2f;
                float d = AltarTopR + (float)rng.NextDouble() * 60f;
                var p = new Vector3(pp.x + Mathf.Cos(ang) * d, 0, pp.z + Mathf.Sin(ang) * d);
                bool deep = gen.IsDeep(p.x, p.z);
                if (deep && fish < 7) { SpawnFishSchool(p); fish++; }
                else if (deep && whales < 2 && rng.NextDouble() < 0.25) { SpawnSwimmer(p, 1); whales++; }
                else if (deep && gulls < 1 && d > 45f && rng.NextDouble() < 0.12) { SpawnSwimmer(p, 2); gulls++; }
                else if (civ < 4 && rng.NextDouble() < 0.3) { SpawnSwimmer(p, 3); civ++; }
            }
        }
        void SpawnFishSchool(Vector3 p) {
            string[] cols = { "ffb23a", "5ad0ff", "ff6a8a", "c8f0ff", "7aff9a", "ffd84a" };
            Color body = VoxelFactory.Hex(cols[rng.Next(cols.Length)]);
            // n is 4 to 7 fish, radius 2 to 5, and speed has a magnitude of 0.6 to 1.2 with a
            // random sign that sets the direction around the circle.
            int n = 4 + rng.Next(4);
            float radius = 2f + (float)rng.NextDouble() * 3f;
            float speed = (0.6f + (float)rng.NextDouble() * 0.6f) * (rng.NextDouble() < 0.5 ? 1f : -1f);
            // Every fish gets its own pivot on the same center, with radius and phase stepped by
            // index so the school trails in a loose line. For example, radius 3 with four fish
            // gives radii 3, 3.35, 3.7 and 4.05. kind is not set, so each fish keeps the default 0
            // that ManageSeaLife counts as fish.
            for (int i = 0; i < n; i++) {
                var root = VoxelFactory.Pivot(seaRoot, p, "Fish");
                VoxelFactory.Cube(root, Vector3.zero, new Vector3(0.18f, 0.16f, 0.42f), body);
                VoxelFactory.Cube(root, new Vector3(0, 0, -0.28f), new Vector3(0.04f, 0.18f, 0.14f),
                    Color.Lerp(body, Color.white, 0.3f));
                sea.Add(new Swimmer { t = root, center = p, radius = radius + i * 0.35f,
                    speed = speed, phase = i * 0.6f, depth = 0.25f + (float)rng.NextDouble() * 0.35f });
            }
        }
        /// <summary>
        /// Builds a voxel body from cubes for kind 1, kind 2 or any other kind, then registers it
        /// as a Swimmer with per-kind orbit radius and speed.
        /// </summary>
        void SpawnSwimmer(Vector3 p, int kind) {
            var root = VoxelFactory.Pivot(seaRoot, p, kind == 2 ? "Whale" : kind == 1 ? "Dolphin" : "Gull");
            if (kind == 1) {
                var blu = VoxelFactory.Hex("8aa6c8");
                VoxelFactory.Cube(root, Vector3.zero, new Vector3(0.5f, 0.5f, 1.6f), blu, false, false, true, "v");
                VoxelFactory.Cube(root, new Vector3(0, -0.1f, 0.95f), new Vector3(0.22f, 0.2f, 0.4f), blu, false, false, true, "v");
                VoxelFactory.Cube(root, new Vector3(0, 0.38f, -0.1f), new Vector3(0.08f, 0.35f, 0.3f), blu, false, false, true, "v");
                VoxelFactory.Cube(root, new Vector3(0, 0f, -0.95f), new Vector3(RollTime, 0.08f, 0.3f), blu, false, false, true, "v");
                VoxelFactory.Cube(root, new Vector3(0, -0.16f, 0f), new Vector3(0.44f, 0.2f, 1.3f), VoxelFactory.Hex("e8eef8"), false, false, true, "v");
            } else if (kind == 2) {
                var body = VoxelFactory.Hex("3a4a6a");
                VoxelFactory.Cube(root, Vector3.zero, new Vector3(2.4f, 1.8f, 7f), body, false, false, true, "v");
                VoxelFactory.Cube(root, new Vector3(0, -0.6f, 0.5f), new Vector3(2.2f, 0.6f, 5.5f), VoxelFactory.Hex("c8d0dc"), false, false, true, "v");
                VoxelFactory.Cube(root, new Vector3(0, 0.2f, -4.2f), new Vector3(3.6f, 0.3f, 1.2f), body, false, false, true, "v");
                VoxelFactory.Cube(root, new Vector3(1.4f, -0.4f, 1.5f), new Vector3(1.2f, 0.2f, 0.6f), body, false, false, true, "v");
                VoxelFactory.Cube(root, new Vector3(-1.4f, -0.4f, 1.5f), new Vector3(1.2f, 0.2f, 0.6f), body, false, false, true, "v");
            } else {
                VoxelFactory.Cube(root, Vector3.zero, new Vector3(0.22f, 0.18f, 0.45f), Color.white, false, false, true, "v");
                VoxelFactory.Cube(root, new Vector3(0, 0.04f, 0.28f), new Vector3(0.1f, 0.08f, 0.14f), VoxelFactory.Hex("ffb23a"), false, false, true, "v");
                VoxelFactory.Cube(root, new Vector3(0.45f, 0.05f, 0), new Vector3(RollTime, 0.04f, 0.22f), VoxelFactory.Hex("d8dce4"), false, false, true, "v");
                VoxelFactory.Cube(root, new Vector3(-0.45f, 0.05f, 0), new Vector3(RollTime, 0.04f, 0.22f), VoxelFactory.Hex("d8dce4"), false, false, true, "v");
            }
            // Kind 2 orbits wide and slowly (radius 14, speed 0.08). Kind 1 uses radius 8 and
            // speed 0.45, and other kinds use 10 to 20 and 0.35. The random phase (0 to 10) and
            // timer (0 to 4) stagger where each creature starts and when its first timed event
            // fires.
            sea.Add(new Swimmer {
                t = root, center = p, kind = kind,
                radius = kind == 2 ? 14f : kind == 1 ? 8f : 10f + (float)rng.NextDouble() * 10f,
                speed = kind == 2 ? 0.08f : kind == 1 ? 0.45f : 0.35f,
                phase = (float)rng.NextDouble() * 10f,
                timer = (float)rng.NextDouble() * 4f
            });
        }
        /// <summary>
        /// Each entry advances its phase by speed × dt and sits at center + (cos, sin) × radius.
        /// fwd is the circle's tangent, flipped by the sign of speed so the body faces the way it
        /// travels. wl is the water surface at that point.
        /// </summary>
        void UpdateSeaLife(float t) {
            float dt = Time.deltaTime;
            for (int i = 0; i < sea.Count; i++) {
                Swimmer s = sea[i];
                // Entries whose transform was destroyed are skipped here; ManageSeaLife removes
                // them later.
                if (s.t == null) continue;
                s.phase += s.speed * dt;
                var dir = new Vector3(Mathf.Cos(s.phase), 0, Mathf.Sin(s.phase));
                var fwd = new Vector3(-Mathf.Sin(s.phase), 0, Mathf.Cos(s.phase)) * Mathf.Sign(s.speed);
                var p = s.center + dir * s.radius;
                float wl = 1f + SeaH(p.x, p.z, t);
                if (s.kind == 0) {
                    // Fish ride below the surface by depth (0.25 to 0.6) plus 0.4, and yaw-wiggle
                    // up to ±12 degrees.
                    p.y = wl - s.depth - 0.4f;
                    s.t.position = p;
                    s.t.rotation = Quaternion.LookRotation(fwd) * Quaternion.Euler(0, Mathf.Sin(t * 12f + s.radius) * 12f, 0);
                } else if (s.kind == 1) {
                    // Kind 1 jumps on a timer. Once the timer goes negative, u = -timer / NormDmg
                    // runs from 0 to 1 across the jump, and reaching 1 re-arms the timer to 3 to 7
                    // seconds.
                    s.timer -= dt;
                    float hop = 0f;
                    if (s.timer < 0f) {
                        float u = -s.timer / NormDmg;
                        if (u >= 1f) s.timer = 3f + (float)rng.NextDouble() * 4f;
                        else {
                            // hop peaks at 2.4 when u = 0.5. depth is reused here as an
                            // out-of-water flag (1 or 0), so a splash fires once on leaving the
                            // water (u passing 0.05) and once on re-entering (u passing 0.93).
                            hop = Mathf.Sin(u * Mathf.PI) * 2.4f;
                            bool wasOut = s.depth > 0.5f;
                            bool isOut = u > 0.05f && u < 0.93f;
                            if (wasOut != isOut) WaterSplash(p, 0.45f, false);
                            s.depth = isOut ? 1f : 0f;
                        }
                    }
                    p.y = wl - 0.6f + hop;
                    s.t.position = p;
                    // During a jump the heading gets a vertical part from cos(u·π) × 4, so the
                    // nose points up early in the jump and down late in it. The fallback to fwd
                    // avoids passing a near-zero vector to LookRotation.
                    var hd = fwd * (s.radius * Mathf.Abs(s.speed)) + (s.timer < 0 ? Vector3.up * Mathf.Cos(-s.timer / NormDmg * Mathf.PI) * 4f : Vector3.zero);
                    s.t.rotation = Quaternion.LookRotation(hd.sqrMagnitude > 0.01f ? hd : fwd);
                } else if (s.kind == 2) {
                    s.timer -= dt;
                    // Kind 2 bobs ±0.5 around 1.4 below the surface, with its phase offset by
                    // radius.
                    p.y = wl - 1.4f + Mathf.Sin(t * 0.4f + s.radius) * 0.5f;
                    s.t.position = p;
                    s.t.rotation = Quaternion.LookRotation(fwd);
                    // Every 6 to 12 seconds it emits 24 upward motes above and ahead of the body,
                    // created inside a NetSync.Local scope.
                    if (s.timer <= 0f) {
                        s.timer = 6f + (float)rng.NextDouble() * 6f;
                        using (NetSync.Scope nb = NetSync.Local())
                            for (int b = 0; b < 24; b++)
                                Fx.Mote(p + Vector3.up * 1.2f + s.t.forward * 2f,
                                    Vector3.up * Random.Range(5f, 9f) + Random.insideUnitSphere * 1.2f,
                                    Color.white, VoxelFactory.Hex("bfeaff"), 0.16f, 1.2f, 9f);
                    }
                } else {
                    // Other kinds fly at a fixed height of 10 ± 2. They bank 18 degrees toward the
                    // orbit's inside and pulse their Y scale between 0.76 and 1.24.
                    p.y = 10f + Mathf.Sin(t * RollTime + s.radius) * 2f;
                    s.t.position = p;
                    s.t.rotation = Quaternion.LookRotation(fwd) * Quaternion.Euler(0f, 0f, Mathf.Sign(s.speed) * -18f);
                    float fl = Mathf.Sin(t * 9f + s.radius) * 0.06f;
                    s.t.localScale = new Vector3(1f, 1f + fl * 4f, 1f);
                }
            }
        }
        /// <summary>
        /// Removes treasures that are destroyed, past their until time, or farther than
        /// HeroRaidDrop, then possibly spawns one more.
        /// </summary>
        void ManageTreasures(Vector3 pp) {
            for (int i = treasures.Count - 1; i >= 0; i--) {
                var tr = treasures[i];
                if (tr.t == null || Time.time > tr.until ||
                    Combat.Flat(tr.pos - pp).magnitude > HeroRaidDrop) {
                    // RemoveTreasure only unregisters the interactable and destroys the object, so
                    // the list entry is removed here separately.
                    RemoveTreasure(tr); treasures.RemoveAt(i);
                }
            }
            // The timer drops by one per call, not by elapsed time. A spawn needs it at zero or
            // below, fewer than 3 live treasures, and the player near the sea.
            treasureTimer--;
            if (treasureTimer > 0f || treasures.Count >= 3 || !NearSea(pp)) return;
            // The timer is re-armed before searching, so a search that finds no deep water still
            // waits a full cycle.
            treasureTimer = 50f + (float)rng.NextDouble() * 70f;
            // Up to 20 tries at 35 to 105 units away; the first deep point gets the treasure and
            // the announcement, and the search stops.
            for (int att = 0; att < 20; att++) {
                float ang = (float)rng.NextDouble() * Mathf.PI * 2f;
                float d = 35f + (float)rng.NextDouble() * 70f;
                var p = new Vector3(pp.x + Mathf.Cos(ang) * d, 1f, pp.z + Mathf.Sin(ang) * d);
                if (!gen.IsDeep(p.x, p.z)) continue;
                SpawnTreasure(p, rng.NextDouble() < 0.25);
                Fx.Text("Algo brilha no mar...", pp + Vector3.up * 2.6f, VoxelFactory.Hex("ffd37a"), 0.9f, 2f);
                return;
            }
        }
        /// <summary>
        /// Builds a chest (rich) or a barrel, which lives for 300 seconds. It also registers a
        /// boat-usable interactable of radius 5 whose lambda captures this tr, so using it collects
        /// exactly this treasure.
        /// </summary>
        void SpawnTreasure(Vector3 p, bool rich) {
            Transform root = VoxelFactory.Pivot(seaRoot, p, "FloatingTreasure");
            if (rich) {
                Transform lid;
                BuildFancyChest(root, new Vector3(0, -0.05f, 0), 1.3f, 1, false, out lid);
            } else {
                BuildFancyBarrel(root, new Vector3(0, -0.1f, 0), 1.3f);
            }
            var tr = new FloatTreasure { t = root, pos = p, until = Time.time + 300f, rich = rich };
            tr.it = new Interactable {
                pos = p, radius = 5f, boatUse = true,
                prompt = rich ? "Pescar o baú do tesouro" : "Pescar o barril boiando",
                use = () => CollectTreasure(tr)
            };
            interactables.Add(tr.it);
            treasures.Add(tr);
        }
        void UpdateTreasures(float t) {
            for (int i = 0; i < treasures.Count; i++) {
                var tr = treasures[i];
                if (tr.t == null) continue;
                // Sits on the wave surface lowered by AltarStepRise, tilts up to ±8 degrees on X
                // and Z, and spins 10 degrees per second.
                float wl = 1f + SeaH(tr.pos.x, tr.pos.z, t) - AltarStepRise;
                tr.t.position = new Vector3(tr.pos.x, wl, tr.pos.z);
                tr.t.rotation = Quaternion.Euler(Mathf.Sin(t * 1.3f + tr.pos.x) * 8f, t * 10f, Mathf.Cos(t * NormDmg + tr.pos.z) * 8f);
                // The interactable's height follows the player's height, or the water level when
                // there is no player, while X and Z stay on the treasure.
                if (tr.it != null)
                    tr.it.pos = new Vector3(tr.pos.x, player != null ? player.transform.position.y : wl, tr.pos.z);
            }
        }
        void CollectTreasure(FloatTreasure tr) {
            // A destroyed transform means this treasure was already collected or removed, so a
            // second use does nothing.
            if (tr.t == null) return;
            Vector3 at = tr.t.position;
            // sl is the save level but never below 5.
            int sl = Mathf.Max(Save.level, 5);
            // Rich gold is 120 + 12 × sl; at level 10 that is 120 + 120 = 240. A plain treasure
            // uses IceRaidLevel + 5 × sl.
            int gold = (tr.rich ? 120 : IceRaidLevel) + sl * (tr.rich ? 12 : 5);
            Save.gold += gold;
            Fx.Text("+" + gold + " Ygras", at + Vector3.up * 2.2f, Gui.Accent, 1f, 1.8f);
            int[] mats = { PTile, 9, 10, 14, 15, 5, 6 };
            int m = mats[rng.Next(mats.Length)];
            // Material amount is 2 to 6 for rich treasure and 2 to 4 otherwise, of one type picked
            // from mats.
            int am = 2 + rng.Next(tr.rich ? 5 : 3);
            Save.mats[m] += am; GainPop(m, am);
            // Rich treasure always drops an item and plain treasure 35% of the time. A rich Common
            // roll is raised to Rare, and the item is equipment 70% of the time, otherwise a rune.
            if (tr.rich || rng.NextDouble() < 0.35) {
                Rarity rr = ItemGen.RollRarity(rng, sl + 2, tr.rich, true);
                if (tr.rich && rr == Rarity.Common) rr = Rarity.Rare;
                if (rng.NextDouble() < 0.7)
                    DropItem(ItemGen.Equipment(rng, sl, rr, null, false, false), at);
                else
                    DropItem(ItemGen.Rune(rng, sl, rr), at);
            }
            Fx.Burst(at + Vector3.up * 0.5f, VoxelFactory.Hex("bfeaff"), 24, 6f, 0.14f, RollTime, 6f);
            Sfx.Play(Snd.Splash, 0.7f, 1.2f, 0.06f);
            Sfx.Play(Snd.Coin, 0.8f, 1f, 0.06f);
            // Cleanup runs after rewards are granted, and the world is saved last so gold and
            // materials persist.
            RemoveTreasure(tr);
            treasures.Remove(tr);
            WorldSave.Save();
        }
        /// <summary>
        /// Does not touch the treasures list; callers remove the entry themselves.
        /// </summary>
        void RemoveTreasure(FloatTreasure tr) {
            if (tr.it != null) interactables.Remove(tr.it);
            if (tr.t != null) Object.Destroy(tr.t.gameObject);
        }

        // --------------------------------------------------------------- ocean

        void ClearOcean() {
            // Clears the child systems first, then drops list entries and references. The runtime
            // wave material and mesh are destroyed explicitly, since Unity does not free such
            // assets with their GameObjects.
            ClearWater();
            ClearSurfaceLife();
            ClearDive();
            sea.Clear(); treasures.Clear();
            waveObj = null; seaRoot = null;
            if (waveMat != null) Destroy(waveMat);
            if (waveMesh != null) Destroy(waveMesh);
        }

        // ======================================================================
        //   ONLINE ROOMS — players explore the same WorldGen world together
        // ======================================================================
        public static int RemoteTeam(int realm, int faction) =>
            realm == 1 && faction > 0 ? 20 + faction : 0;

        /// <summary>
        /// Status, party-position and effect sync run even when offline. Timers use unscaled time
        /// so sends keep their pace when the game's time scale changes.
        /// </summary>
        void UpdateOnline() {
            UpdateStatusSync();
            UpdatePartyPosSync();
            UpdateFxSync();
            var a = WorldNet.I;
            if (!WorldNet.Online || gen == null) return;
            float rt = Time.unscaledDeltaTime;
            if (player != null) {
                netAppTimer -= rt;
                // Appearance is rebuilt once per second but sent only when its bytes differ from
                // the last sent copy.
                if (netAppTimer <= 0) {
                    netAppTimer = 1f;
                    byte[] app = BuildApp();
                    if (lastApp == null || !Same(app, lastApp)) { lastApp = app; a.SendApp(app); }
                }
                netStateTimer -= rt;
                // State goes out every 0.1 seconds. late is the real time since the last send: a
                // timer at -0.03 gives 0.13, which BuildState uses to turn displacement into
                // velocity, with a floor of 0.02.
                if (netStateTimer <= 0) { float late = 0.1f - netStateTimer; netStateTimer = 0.1f; a.SendState(BuildState(Mathf.Max(0.02f, late))); }
            }
            // Teleports (mapa, masmorras...) freezam o avatar: nada de recolocar remotos.
            if (loading) remoteWarpQuiet = Time.time + 3f;
            foreach (var rm in a.remotes.Values) {
                // A remote is live only when its state has at least 3 bytes and byte 0 matches our
                // realm. Its area byte must also pass the check for the local mode, tried in the
                // order survival, arena, home, open, dungeon, else area below 2. Nothing may be
                // loading, and the last state must have arrived within 2.5 real seconds.
                bool live = rm.state != null && rm.app != null && rm.state.Length > 2 && rm.state[0] == gen.realm &&
                            (inSurvival ? SameSurvival(rm) : inArenaPvp ? ArenaSees(rm) :
                             inHome ? SameHome(rm) : inOpen ? SameOpen(rm) : inDungeon ? SameInstance(rm) : rm.state[1] < 2) &&
                            !loading && Time.realtimeSinceStartup - rm.stateTime < 2.5f;
                if (!live) {
                    // The avatar and its companions are removed, but the remote stays in the map
                    // and respawns when it becomes live again.
                    if (rm.f != null) { RemoveRemote(rm.f); rm.f = null; ForgetRemoteCompanions(rm.id); }
                    continue;
                }
                // Recorded before spawning so the warp logic below can tell a new avatar from an
                // existing one.
                bool fresh = rm.f == null;
                if (rm.f == null) {
                    rm.f = SpawnRemote(rm); rm.appDirty = false;
                    ApplyRemoteAppear(rm);
                } else if (rm.appDirty) {
                    rm.appDirty = false;
                    rm.f.displayName = rm.name;
                    rm.f.level = rm.level;
                    rm.f.team = RemoteTeam(gen.realm, rm.faction);
                    rm.f.teamColor = RemoteColor(rm.faction);
                    if (rm.look != null) rm.f.RebuildModel(rm.look);
                    if (rm.f.weaponId != rm.weapon) rm.f.SwitchWeapon(rm.weapon);
                    ApplyRemoteAppear(rm);
                }
                if (rm.f != null) rm.f.idlePose = rm.idlePose; // after any RebuildModel
                // Position floats sit at byte offsets 2, 6 and 10, so at least 14 bytes are needed
                // to read them.
                if (rm.state.Length >= 14) {
                    var gp = new Vector3(System.BitConverter.ToSingle(rm.state, 2),
                        System.BitConverter.ToSingle(rm.state, 6), System.BitConverter.ToSingle(rm.state, 10));
                    // A jump over 45 units counts as a teleport. A fresh avatar within 70 units of
                    // the player also warps, unless the local side loaded within the last 3
                    // seconds. Both warps run after ApplyRemoteState.
                    bool teleported = !fresh && (gp - rm.f.transform.position).sqrMagnitude > 45f * 45f;
                    // Boneco de teleporte: o (re)aparecimento do remoto é instantâneo na nuvem.
                    bool respawned = fresh && Time.time > remoteWarpQuiet && player != null &&
                                     (gp - player.transform.position).sqrMagnitude < 70f * 70f;
                    ApplyRemoteState(rm.f, rm.state);
                    if (teleported || respawned) RemoteWarp(rm.f, gp);
                } else {
                    ApplyRemoteState(rm.f, rm.state);
                }
                SyncRemoteCompanions(rm);
                // Arena PvP: team by ARENA team (not faction). Otherwise a DUEL
                // PARTNER or a player-kill target is hostile; everyone else
                // takes their faction team.
                int t = inArenaPvp ? ArenaTeamFor(rm.id) :
                        rm.id == duelWith ? 99 : PkWith(player, rm.f) ? 98 :
                        RemoteTeam(gen.realm, rm.faction);
                if (rm.f.team != t) rm.f.team = t;
            }
            UpdatePlayerInteractables();
            UpdateDuel();
            UpdateMobsNet();
        }

        /// <summary>
        /// Matches area code 4 within 600 units on X and within CorruptDonutOuter on Y. Reading
        /// state[1] is in range because the caller already requires more than 2 bytes.
        /// </summary>
        bool SameOpen(WorldNet.Remote rm) =>
            rm.state[1] == 4 && rm.state.Length >= 14 && player != null &&
            Mathf.Abs(System.BitConverter.ToSingle(rm.state, 2) - player.transform.position.x) < 600f &&
            Mathf.Abs(System.BitConverter.ToSingle(rm.state, 6) - player.transform.position.y) < CorruptDonutOuter;

        /// <summary>
        /// Matches area code 6 inside a box 280 units wide on X and Z and 60 units on Y around the
        /// player.
        /// </summary>
        bool SameHome(WorldNet.Remote rm) =>
            rm.state[1] == 6 && rm.state.Length >= 14 && player != null &&
            Mathf.Abs(System.BitConverter.ToSingle(rm.state, 2) - player.transform.position.x) < 280f &&
            Mathf.Abs(System.BitConverter.ToSingle(rm.state, 10) - player.transform.position.z) < 280f &&
            Mathf.Abs(System.BitConverter.ToSingle(rm.state, 6) - player.transform.position.y) < 60f;
        bool SameInstance(WorldNet.Remote rm) {
            // Required area codes match those written by BuildState: 7 or 3 in raids and 2 in
            // dungeons.
            int need = inRaid ? (raidKind == 1 ? 7 : 3) : 2;
            if (rm.state[1] != need || rm.state.Length < 14 || player == null) return false;
            // The remote must be in the party or, during corruption, among corruptMembers, and
            // also within CorruptDonutOuter on Y.
            if (!partyIds.Contains(rm.id))
                if (!(inCorruption && corruptMembers.Contains(rm.id))) return false;
            return Mathf.Abs(System.BitConverter.ToSingle(rm.state, 6) - player.transform.position.y) < CorruptDonutOuter;
        }
        /// <summary>
        /// Compares the two arrays byte by byte, with a length check first, to decide whether
        /// appearance changed.
        /// </summary>
        static bool Same(byte[] a, byte[] b) {
            if (a.Length != b.Length) return false;
            for (int i = 0; i < a.Length; i++) if (a[i] != b[i]) return false;
            return true;
        }

        /// Faction color of a REMOTE player — in Guerra da Facção (main realm)
        /// the faction IS the team; otherwise safe blue.
        Color RemoteColor(int faction) =>
            (gen == null || gen.realm != 1 || faction < 1 || faction > 3)
                ? new Color(0.55f, 0.82f, 1f)
                : WorldGen.FactionColors[faction - 1];

        byte[] BuildApp() {
            // The write order is the wire format, so a receiver must read the fields in exactly
            // this order. Strings go out length-prefixed through BinaryWriter, and the clamps keep
            // each value inside its byte or short range.
            using (var ms = new System.IO.MemoryStream()) using (var w = new System.IO.BinaryWriter(ms)) {
                w.Write(string.IsNullOrEmpty(Save.charName) ? Profile.Current.playerName : Save.charName);
                w.Write(JsonUtility.ToJson(Save.look ?? Profile.Current.look));
                w.Write((byte)Mathf.Clamp(Save.weapon, 0, 255));
                w.Write((byte)Mathf.Clamp(Save.faction, 0, 3));
                w.Write((short)Save.level);
                w.Write((short)Profile.Current.level);
                WriteCompanionApp(w);
                w.Write(Save.guildTag ?? ""); w.Write(Save.guildName ?? "");
                w.Write(Save.guildColA); w.Write(Save.guildColB);
                w.Write((byte)Mathf.Clamp(Save.guildEmblem, 0, 255));
                w.Write((byte)(mySword != null ? 1 : 0));
                w.Write((byte)Mathf.Clamp(Save.swordModel, 0, 255));
                w.Write((byte)Mathf.Clamp(Save.swordColor, 0, 255));
                w.Write((byte)Mathf.Clamp(Save.swordGlowLv, 0, 3));
                w.Write((byte)Mathf.Clamp(Save.swordAuraLv, 0, 3));
                // A title the save has not unlocked is sent as -1.
                w.Write((short)(Titles.Unlocked(Save, Save.title) ? Save.title : -1));
                // Name style — only one the player owns; else fall back to 0 (remote-safe).
                w.Write((byte)(Save.nameStyle > 0 && Save.cosmetics.Contains("n:" + Save.nameStyle) ? Save.nameStyle : 0));
                for (int s = 0; s < 3; s++) {                // visible armor loadout
                    int id = Save.equipped != null && s < Save.equipped.Length ? Save.equipped[s] : -1;
                    // 255 marks an empty armor slot; other ids are clamped to 0 through CVoid.
                    w.Write((byte)(id < 0 ? 255 : Mathf.Clamp(id, 0, CVoid)));
                }
                WriteMountLookApp(w);                        // player mount
                w.Write(MyGuildEmblemVer());                 // guild emblem "version"
                w.Write((byte)(IdlePoses.Unlocked(Save, Save.idlePose) ? IdlePoses.Clamp(Save.idlePose) : 0));
                w.Write(Save.status ?? "");                  // status text
                // Shown-appearance sets (4 slots).
                for (int s = 0; s < 4; s++) {
                    int i = StyleSets.IndexOf(Save.ShownAppear(s));
                    // 255 marks a shown appearance that StyleSets does not list.
                    w.Write((byte)(i < 0 ? 255 : i));
                }
                w.Write((byte)(Save.treeMark && !Save.markHidden ? 1 : 0));
                for (int s = 0; s < 4; s++) {
                    Item it = Save.ShownGear(s);             // worn piece
                    // Each gear slot starts with a presence byte; only a present piece is followed
                    // by visual, rarity, level, seed and set.
                    if (it == null || it.type == ItemType.None || it.type == ItemType.Rune) {
                        w.Write((byte)0);                    // empty slot or rune: nothing to show
                        continue;
                    }
                    w.Write((byte)1);
                    w.Write((short)Mathf.Clamp(it.visual, 0, 32767));
                    w.Write((byte)Mathf.Clamp((int)it.rarity, 0, 5));
                    w.Write((byte)Mathf.Clamp(it.level, 0, 255));
                    w.Write(ItemStyle.Seed(it));
                    w.Write(it.set ?? "");
                }
                w.Flush();
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Requires a non-null player, which UpdateOnline checks. Velocity is displacement since
        /// the last send divided by step; above 30 units per second it is treated as a teleport and
        /// sent as zero.
        /// </summary>
        byte[] BuildState(float step) {
            var p = player.transform.position;
            Vector3 vel = (p - netLastPos) / step;           // per-second, between sends
            if (vel.sqrMagnitude > 30f * 30f) vel = Vector3.zero; // teleports don't count
            netLastPos = p;
            var cm = player.model;
            using (var ms = new System.IO.MemoryStream()) using (var w = new System.IO.BinaryWriter(ms)) {
                // Byte 0 is the realm and byte 1 the area code, followed by position floats at
                // offsets 2, 6 and 10 and the yaw at 14. UpdateOnline and the Same* checks read
                // these offsets.
                w.Write((byte)gen.realm);
                // Area codes: SvNetArea for survival, 5 arena, 6 home, 7 or 3 raid, 4 open, 2
                // dungeon, 1 sky and 0 otherwise, chosen in that order.
                w.Write((byte)(inSurvival ? SvNetArea :
                    inArenaPvp ? 5 : inHome ? 6 : inRaid ? (raidKind == 1 ? 7 : 3) :
                    inOpen ? 4 : inDungeon ? 2 :
                    inSky ? 1 : 0));
                w.Write(p.x); w.Write(p.y); w.Write(p.z);
                w.Write(Quaternion.LookRotation(player.facing.sqrMagnitude > 0.001f ? player.facing : Vector3.forward).eulerAngles.y);
                w.Write(vel.x); w.Write(vel.y); w.Write(vel.z);   // → remote dead reckoning
                // Bit flags: 1 grounded or on a boat, 2 pose, 4 sitting, 8 swimming, 16 dead, 32
                // stunned, 64 on a boat.
                byte flags = 0;
                if (player.Grounded || onBoat) flags |= 1;
                if (player.hasPose) flags |= 2;
                if (player.sitting) flags |= 4;
                if (player.swimming) flags |= 8;
                if (!player.IsAlive || dead) flags |= 16;
                if (player.stunTimer > 0f) flags |= 32;             // hit-stunned
                if (onBoat) flags |= 64;                            // riding the boat
                w.Write(flags);
                // Joint angles fall back to zero when the player has no model.
                Vector3 rArm = cm != null ? cm.armR.localEulerAngles : Vector3.zero;
                Vector3 lArm = cm != null ? cm.armL.localEulerAngles : Vector3.zero;
                Vector3 torso = cm != null ? cm.torso.localEulerAngles : Vector3.zero;
                w.Write(rArm.x); w.Write(rArm.y); w.Write(rArm.z);
                w.Write(lArm.x); w.Write(lArm.y); w.Write(lArm.z);
                w.Write(torso.x); w.Write(torso.y); w.Write(torso.z);
                w.Write(player.HpFrac);
                w.Write(player.sitHeight);
                byte flags2 = 0;                                    // posture overlay
                if (player.diving) flags2 |= 1;
                if (player.flying) flags2 |= 2;
                if (mySword != null && mySword.boost) flags2 |= 4;
                if (player.gliding) flags2 |= 8;
                w.Write(flags2);
                Vector3 flyTilt = player.flyTilt.eulerAngles;       // remote flight pose
                // DeltaAngle maps Euler angles from 0 to 360 into -180 to 180, so a pitch of 350
                // is sent as -10.
                w.Write(Mathf.DeltaAngle(0f, flyTilt.x));           // pitch nose-up/down
                w.Write(Mathf.DeltaAngle(0f, flyTilt.z));           // gliding bank
                w.Write(player.diveInput);
                w.Write(supVisK);
                w.Write(supVisP);
                w.Flush();
                return ms.ToArray();
            }
        }
    }
}
