/*
 * Runs one kart session from entering the scene to leaving it, and builds the meshes and icons
 * used for items. Enter hides the arena and storm and shows the menu. StartFromMenu builds a seat
 * lineup, BeginSession resets the points, and StartRace/BeginRace spawn the drivers. Update then
 * chooses a menu-style frame or a race step each frame, and OnFinished and the race-end checks
 * feed EndRace. NextRace then moves to the next track, the podium or Exit, and ExitCore restores
 * the world state saved by Enter. Offline play is timed by simClock, networked play by NetNow, and
 * NetBegin and NetShutdown register and unregister the disconnect callback and message handlers.
 */
using System;
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

namespace SelvaNex
{
    public partial class KartMode : MonoBehaviour, IHallMode
    {
        /// <summary>
        /// Removes a projectile's visual, with effects only when the projectile is within 60 of the
        /// Near reference point. Kind 0, 1 or 2 picks the item colour. The fx flag adds a
        /// shockwave, extra bursts and, closer in, a sound and a camera shake.
        /// </summary>
        private void KillProj(Proj p, bool fx)
        {
            if (p.vis != null)
            {
                if (Near(p.pos, 60f))
                {
                    Color hot = p.kind == 0 ? ItemColors[4] : p.kind == 1 ? ItemColors[6] : ItemColors[5];
                    Fx.Burst(p.pos, hot, 14, 7f, 0.15f, 0.45f, 4f, 0.6f);
                    if (fx)
                    {
                        Fx.Shockwave(p.pos, p.kind == 2 ? 3.6f : 2.6f, hot, p.kind == 2 ? 1f : 0.7f);
                        Fx.Burst(p.pos, Color.Lerp(hot, Color.white, 0.6f), KartMode.ItemKinds, 11f, 0.10f, 0.3f, 6f, 0.6f);
                        if (p.kind == 2) Fx.Burst(p.pos, new Color(1f, 0.6f, 0.25f), 16, 9f, 0.18f, KartMode.ThrowTime, 8f, 0.6f);
                        if (Near(p.pos, 35f))
                        {
                            Sfx.Play(p.kind == 0 ? Snd.Bomb : p.kind == 1 ? Snd.UbLeak : Snd.Skitter,
                                p.kind == 2 ? 0.45f : 0.35f, p.kind == 0 ? KartMode.FallDelay : 1f, 0.06f);
                            if (Near(p.pos, GarageTime)) Fx.Shake(p.kind == 2 ? 0.3f : 0.15f, 0.2f);
                        }
                    }
                }
                // The visual is destroyed whether or not any effect ran, because the effects only
                // read p.pos and p.kind.
                Destroy(p.vis.gameObject);
            }
            // Clearing the reference means a second call for the same projectile skips everything
            // above.
            p.vis = null;
        }

        /// <summary>
        /// Only flags matching entries as gone, every entry that shares the id, and leaves the list
        /// itself unchanged.
        /// </summary>
        private void RemoveProj(int id) { foreach (var p in projs) if (p.id == id) p.gone = true; }
        /// <summary>
        /// Destroys each remaining visual and then empties both the projectile and breath lists, so
        /// no scene object is left behind.
        /// </summary>
        private void ClearProjectiles()
        {
            foreach (var p in projs) if (p.vis != null) Destroy(p.vis.gameObject);
            projs.Clear(); breaths.Clear();
        }

        /// <summary>
        /// Builds the lance from boxes along the local z axis: a thin shaft, a head and tip turned
        /// 45° about z so they show as diamonds, two crossed fins at the back, and a faint box
        /// around it all.
        /// </summary>
        private Transform LanceVis()
        {
            var mb = new WorldGen.MB(); var c = new Color(0.75f, 1f, 0.95f);
            OBox(mb, new Vector3(0, 0, -0.6f), new Vector3(0.12f, 0.12f, 2.6f), Quaternion.identity, c * 0.6f, true, true);
            OBox(mb, new Vector3(0, 0, 1f), new Vector3(0.36f, 0.36f, 0.7f), Quaternion.Euler(0, 0, 45), c * 0.9f, true, true);
            OBox(mb, new Vector3(0, 0, 1.45f), new Vector3(0.18f, 0.18f, 0.4f), Quaternion.Euler(0, 0, 45), Color.white * 0.9f, true, true);
            OBox(mb, new Vector3(0, 0, -1.8f), new Vector3(0.6f, 0.06f, 0.4f), Quaternion.identity, c * 0.5f, true, true);
            OBox(mb, new Vector3(0, 0, -1.8f), new Vector3(0.06f, 0.6f, 0.4f), Quaternion.identity, c * 0.5f, true, true);
            OBox(mb, new Vector3(0, 0, 0), new Vector3(0.5f, 0.5f, 3.4f), Quaternion.identity, c * 0.15f, true, true);
            return DynObj("Lanca", Origin, Quaternion.identity, mb, true);
        }

        /// <summary>
        /// Builds the ice block from a cube, a second cube turned 45° on two axes, and six spikes.
        /// </summary>
        private Transform IceVis()
        {
            var mb = new WorldGen.MB();
            OBox(mb, Vector3.zero, Vector3.one * 0.9f, Quaternion.identity, new Color(0.6f, 0.9f, 1f) * 0.7f, true, true);
            OBox(mb, Vector3.zero, Vector3.one * 0.7f, Quaternion.Euler(45, 45, 0), new Color(Drift1, 0.97f, 1f) * 0.8f, true, true);
            for (int i = 0; i < 6; i++)
            {
                // Each spike direction comes from Euler(i*60, i*37, 0), so the six spikes point
                // different ways. LookRotation aligns each spike's long z side with its direction,
                // 0.6 out from the centre.
                var d = Quaternion.Euler(i * 60, i * 37, 0) * Vector3.forward;
                OBox(mb, d * 0.6f, new Vector3(0.15f, 0.15f, 0.6f), Quaternion.LookRotation(d),
                    new Color(0.7f, 0.95f, 1f) * 0.7f, true, true);
            }
            return DynObj("TumbaGelo", Origin, Quaternion.identity, mb, true);
        }

        /// <summary>
        /// Builds the mine as a flat puddle of seven thin slabs, five tilted ember stalks, and a
        /// bright cube in the middle.
        /// </summary>
        private Transform MineVis()
        {
            var mb = new WorldGen.MB(); var c = new Color(0.75f, 0.3f, 1f);
            // Poça achatada, alastrando no chão.
            for (int i = 0; i < 7; i++)
            {
                // Slab 0 has no offset and is the centre, drawn brighter. Slabs 1 to 6 sit 0.9 out
                // at 51° steps (51° to 306°), so the ring does not close evenly.
                var dpos = Quaternion.Euler(0, i * 51f, 0) * Vector3.forward * (i == 0 ? 0f : 0.9f);
                OBox(mb, dpos + Vector3.up * 0.03f, new Vector3(1.4f, NetRate, 1.4f), Quaternion.Euler(0, i * 23, 0),
                    i == 0 ? c * 0.9f : c * 0.5f, true, true);
            }
            // Brasas que sobem do fogo rosa.
            for (int i = 0; i < 5; i++)
            {
                var d = Quaternion.Euler(0, i * 72, 0) * Vector3.forward * 0.8f;
                // The tilt uses UnityEngine.Random, not rng, so each mine built looks a little
                // different and the seeded rng sequence is not touched.
                OBox(mb, d + Vector3.up * 0.35f, new Vector3(0.18f, 0.7f, 0.18f),
                    Quaternion.Euler(UnityEngine.Random.Range(-20f, 20f), i * 72, UnityEngine.Random.Range(-20f, 20f)),
                    new Color(0.3f, 0.15f, 0.4f) * 0.8f, true, true);
            }
            // ... e o brilho rosa de dentro.
            OBox(mb, Vector3.up * 0.4f, new Vector3(0.45f, 0.45f, 0.45f), Quaternion.Euler(45, 45, 0),
                new Color(1f, 0.5f, 1f), true, true);
            return DynObj("MinaCorrupcao", Origin, Quaternion.identity, mb, true);
        }
        /// <summary>
        /// Returns a cached icon per item kind, or null for a kind out of range. On the first
        /// request it turns the text art into a square point-filtered texture, with each 'X' as a
        /// white pixel and everything else transparent.
        /// </summary>
        private static Texture2D ItemIcon(int k)
        {
            if (k < 0 || k >= ItemKinds) return null;
            if (itemTex[k] != null) return itemTex[k];
            // Lado maior da arte (os ícones são quadrados; a largura serve nas linhas suspensas).
            string[] L = ItemArt[k];
            int rows = L.Length, g = 0;
            for (int r = 0; r < rows; r++) g = Mathf.Max(g, L[r].Length);
            // The side is the larger of the widest row and the row count, plus 2. For example, 5
            // rows with a widest row of 3 chars gives s=7, x0=2, y0=1.
            int s = Mathf.Max(g, rows) + 2;
            // HideAndDontSave keeps the texture out of saving and out of scene unloads, so the
            // static cache stays valid.
            Texture2D t = new Texture2D(s, s, TextureFormat.RGBA32, false) { filterMode = FilterMode.Point, wrapMode = TextureWrapMode.Clamp, hideFlags = HideFlags.HideAndDontSave };
            Color[] px = new Color[s * s];                                  // tudo transparente
            int x0 = (s - g) / 2, y0 = (s - rows) / 2;            // centrado
            for (int r = 0; r < rows; r++)
            {
                char[] L2 = L[r].ToCharArray();
                for (int c = 0; c < L2.Length; c++)
                    if (L2[c] == 'X') px[(s - 1 - (r + y0)) * s + (c + x0)] = Color.white;
            }
            t.SetPixels(px); t.Apply();
            itemTex[k] = t; return t;
        }

        // ========================================================= INSTÂNCIA ===============

        public static bool Available { get { return Released || Application.isEditor; } }
        /// <summary>
        /// True only while an instance exists and a session is running.
        /// </summary>
        public static bool Active { get { return I != null && I.running; } }
        public static KartMode Ensure()
        {
            if (I != null) return I;
            var go = new GameObject("TurboArcano"); // Awake liga isso a I
            return go.AddComponent<KartMode>();
        }

        private bool battle { get { return kind == Kind.Battle; } }
        private bool timeTrial { get { return kind == Kind.TimeTrial; } }
        /// <summary>
        /// Negative during the countdown: with goAt 5 and Now 3, RaceT is -2.
        /// </summary>
        private float RaceT { get { return (float)(Now - goAt); } }
        /// <summary>
        /// Networked sessions use the shared net clock; offline sessions use simClock, which Update
        /// advances.
        /// </summary>
        private double Now { get { return NetOn ? NetNow : simClock; } }

        private void Awake() { I = this; useGUILayout = false; }
        private void OnDestroy() { NetShutdown(); if (I == this) I = null; }

        // ==================================================================== PREFS =======

        private void LoadPrefs()
        {
            // Each stored value is clamped to the current table sizes, so stale prefs can never
            // index outside them. A paint of -1 is allowed, and it is also the default.
            selVeh = Mathf.Clamp(PlayerPrefs.GetInt(PrefVeh, 0), 0, Vehicles.Length - 1);
            selPaint = Mathf.Clamp(PlayerPrefs.GetInt(PrefPaint, -1), -1, Paints.Length - 1);
            // The mode is kept in 0..3, matching the cast to Kind in StartFromMenu, and the track
            // in 0..5.
            menuMode = Mathf.Clamp(PlayerPrefs.GetInt(PrefMode, 0), 0, 3);
            menuTrack = Mathf.Clamp(PlayerPrefs.GetInt(PrefTrack, 0), 0, 5);
            menuCup = Mathf.Clamp(PlayerPrefs.GetInt(PrefCup, 0), 0, Cups.Length - 1);
            menuBots = Mathf.Clamp(PlayerPrefs.GetInt(PrefBots, 7), 0, 7);
            botLevel = Mathf.Clamp(PlayerPrefs.GetInt(PrefLevel, 1), 0, 2);
            cc = Mathf.Clamp(PlayerPrefs.GetInt(PrefCc, 1), 0, 2);
        }

        private void SavePrefs()
        {
            PlayerPrefs.SetInt(PrefVeh, selVeh);
            PlayerPrefs.SetInt(PrefPaint, selPaint);
            PlayerPrefs.SetInt(PrefMode, menuMode);
            PlayerPrefs.SetInt(PrefTrack, menuTrack);
            PlayerPrefs.SetInt(PrefCup, menuCup);
            PlayerPrefs.SetInt(PrefBots, menuBots);
            PlayerPrefs.SetInt(PrefLevel, botLevel);
            PlayerPrefs.SetInt(PrefCc, cc);
            // Flushes the values written above to storage.
            PlayerPrefs.Save();
        }

        // ================================================================= ENTRADA/SAÍDA ====

        public void Enter(Camera gameCam)
        {
            // Falls back to Camera.main when no camera is passed in.
            cam = gameCam != null ? gameCam : Camera.main;
            running = true;
            paused = false;
            st = St.Menu;
            // A running match is aborted only when the mode is not entered as a minigame.
            if (!asMinigame) MatchManager.I?.Abort();
            LoadPrefs();
            // Stores whether the arena and storm were active, so ExitCore can put them back
            // exactly as they were.
            prevArena = ArenaBuilder.I != null && ArenaBuilder.I.gameObject.activeSelf;
            prevStorm = Storm.I != null && Storm.I.gameObject.activeSelf;
            restoreWorld = !asMinigame;
            if (ArenaBuilder.I != null) ArenaBuilder.I.gameObject.SetActive(false);
            if (Storm.I != null) Storm.I.gameObject.SetActive(false);
            Background.I?.SetWorldMode(true);
            root = new GameObject("TurboArcano_Cena").transform;
            BeginCamera();
            // The backdrop track for the menu is track 6 for mode 3 (the same track battle uses),
            // the cup's first track for mode 0, and the chosen track otherwise.
            BuildTrack(menuMode == 3 ? 6 : menuMode == 0 ? Cups[menuCup][0] : menuTrack);
            Sfx.PlayMusic(Music.Race);
        }

        /// <summary>
        /// Minigame and hall sessions hand over to their own finish routines and return early. Only
        /// a plain session calls ExitCore and then onExit.
        /// </summary>
        public void Exit()
        {
            if (!running) return;
            if (minigame) { MinigameFinish(true); return; }
            if (hallMode) { HallFinish(!NetOn); return; }
            ExitCore();
            onExit?.Invoke();
        }

        /// <summary>
        /// Guarded by running, so calling it twice is harmless. The net is shut down first, then
        /// race, track, garage and scene objects are removed and the saved world state is restored.
        /// </summary>
        private void ExitCore()
        {
            if (!running) return;
            NetShutdown();
            ClearRace();
            DestroyTrack();
            DestroyGarage();
            ClearDebris();
            if (root != null) Destroy(root.gameObject);
            root = null;
            running = false;
            paused = false;
            if (engine != null) engine.Stop();
            EndCamera();
            if (ArenaBuilder.I != null) ArenaBuilder.I.gameObject.SetActive(prevArena);
            if (Storm.I != null) Storm.I.gameObject.SetActive(prevStorm);
            // World mode is turned back off only when Enter set restoreWorld, which it does only
            // for non-minigame entries.
            if (restoreWorld) Background.I?.SetWorldMode(false);
            asMinigame = false;
        }

        // ==================================================================== SESSÃO ======

        private void StartFromMenu()
        {
            SavePrefs();
            // The menu mode maps straight onto Kind.
            kind = (Kind)menuMode;
            // Grand prix plays the whole cup's track list, battle always uses track 6, and other
            // modes use the single chosen track.
            raceTracks = kind == Kind.GrandPrix ? Cups[menuCup] : kind == Kind.Battle ? new int[] { 6 } : new int[] { menuTrack };
            // Battle has no laps, and only time trial turns items off.
            laps = kind == Kind.Battle ? 0 : 3;
            itemsOn = kind != Kind.TimeTrial;
            lineup.Clear();
            lineup.Add(new SeatInfo { seat = 0, name = MyName(), owner = 0UL, look = MyLook(), veh = selVeh, paint = selPaint, team = -1 });
            // Seat 0 is always the local player. Bots fill seats 1..menuBots, and time trial has
            // none.
            if (kind != Kind.TimeTrial)
                for (int i = 0; i < menuBots; i++) lineup.Add(BotSeat(i + 1, i));
            BeginSession();
        }

        /// <summary>
        /// When networked, the bot's owner is this peer's id. Its name, look, vehicle and paint
        /// come from rng, and its skill comes from the bot level and index.
        /// </summary>
        private SeatInfo BotSeat(int seat, int i)
        {
            return new SeatInfo
            {
                seat = seat, name = BotName(i), owner = NetOn ? myNetId : 0UL, bot = true,
                skill = BotSkill(botLevel, i), look = CharacterLook.RandomAny(rng),
                veh = rng.Next(Vehicles.Length), paint = rng.Next(Paints.Length), team = -1
            };
        }

        private void BeginSession()
        {
            raceIdx = 0;
            // Resets both the running grand-prix totals and the last-race gains for every seat.
            for (int i = 0; i < gpPoints.Length; i++) { gpPoints[i] = 0; lastGain[i] = 0; }
            StartRace(raceTracks[0]);
        }

        /// <summary>
        /// Online, only the host starts a race, and clients return at once. Offline, simClock is
        /// reset so the race starts at RaceT = -5, a five-second countdown.
        /// </summary>
        private void StartRace(int track)
        {
            if (NetOn)
            {
                if (NetHost) HostStart(track);
                return;
            }
            simClock = 0d;
            BeginRace(track, lineup, 5d, true);
        }

        private void BeginRace(int track, List<SeatInfo> seats, double go, bool iSimBots)
        {
            DestroyGarage();
            ClearRace();
            BuildTrack(track);
            goAt = go;
            raceOver = false;
            endAt = float.MaxValue;
            newRecord = false;
            prevBest = BestTime(track);
            paused = false;
            lastStage = 0;
            me = null;
            spectate = null;
            ResetBoxes();
            foreach (var s in seats)
            {
                // Online, a seat is local only if this peer owns it and it is not a bot. Offline,
                // every human seat is local.
                bool mine = NetOn ? s.owner == myNetId && !s.bot : !s.bot;
                // Bots are simulated here only when iSimBots is true; otherwise they are driven by
                // network data.
                bool sim = mine || (s.bot && iSimBots);
                var d = SpawnDriver(s, mine, sim);
                if (s.bot)
                {
                    // The Bot is built even when it is dropped just below, so rng always advances
                    // two draws per bot seat. The shortcut chance is 0.3 + skill*0.5, so skill 0.8
                    // gives 0.7.
                    d.ai = new Bot { skill = s.skill, takeShortcut = rng.NextDouble() < 0.3 + s.skill * 0.5, thinkT = (float)rng.NextDouble() * 0.3f };
                    if (!sim) d.ai = null;
                }
                // The first local driver becomes me.
                if (mine && me == null) me = d;
                if (battle) { d.lives = 3; d.kos = 0; }
            }
            if (timeTrial) StartGhost(track);
            st = St.Race;
            SnapCamera();
            Sfx.PlayMusic(TrackMusic(track));
        }

        /// <summary>
        /// Tracks 0 to 5 each have their own theme. Track 6 and any other value play Colossus.
        /// </summary>
        private static Music TrackMusic(int track)
        {
            switch (track)
            {
                case 0: return Music.Sky;
                case 1: return Music.Boss;
                case 2: return Music.Ice;
                case 3: return Music.Dungeon;
                case 4: return Music.Sea;
                case 5: return Music.Arena;
                default: return Music.Colossus;
            }
        }

        private void ClearRace()
        {
            foreach (var d in drivers) d.Destroy();
            drivers.Clear();
            ClearProjectiles();
            ClearGhost();
            me = null;
            orderN = 0;
            // Every slot is nulled, so no old driver can stay reachable through order or Leader.
            for (int i = 0; i < order.Length; i++) order[i] = null;
            raceOver = false;
        }

        // ==================================================================== UPDATE ======

        private void Update()
        {
            // running is checked again after NetUpdate and MinigameUpdate, because either one can
            // end the session during this frame.
            if (!running) return;
            NetUpdate();
            if (!running) return;
            MinigameUpdate();
            if (!running) return;

            // The step is capped at NetRate, so a long frame does not produce one large simulation
            // step.
            float dt = Mathf.Min(Time.unscaledDeltaTime, NetRate);
            // The wall clock wraps every hour, so the float stays small enough for smooth
            // animation.
            float wall = Mathf.Repeat((float)Time.realtimeSinceStartupAsDouble, 3600f);
            // Menu, garage and joining states animate with the wall clock and return before any
            // race logic.
            if (st == St.Menu || st == St.Garage || st == St.Joining)
            {
                curT = wall;
                UpdateMenuKeys();
                UpdateGarage(dt);
                PoseDyns(wall, wall);
                UpdateCamera(dt);
                HoldAtmosphere(cam != null ? cam.transform.position : Origin);
                UpdateEngine();
                return;
            }

            if (st == St.Race && InputUtil.KeyDown(AVKey.Escape)) paused = !paused;
            // Offline, simClock stops only while a race is paused. In results and podium it keeps
            // running.
            if (!NetOn && !paused && st == St.Race) simClock += dt;
            if (!NetOn && st != St.Race) simClock += dt;

            float t = RaceT;
            curT = t;
            // A pause freezes the simulation only offline; online the step continues.
            float simDt = paused && !NetOn ? 0f : dt;
            PoseDyns(Mathf.Max(0f, t), wall);
            UpdateStartLamps(st == St.Race ? t : 99f);

            if (simDt > 0f && st != St.Podium)
            {
                // Player input is read only for me, during a race, when not paused.
                KIn mine = me == null || st != St.Race || paused ? default(KIn) : ReadInput();
                for (int i = 0; i < drivers.Count; i++)
                {
                    var d = drivers[i];
                    if (d.puppet) { UpdatePuppet(d, simDt); continue; }
                    KIn input = default(KIn);
                    // After the start, bots think normally. In the last second of the countdown,
                    // bots with skill above 0.6 hold full throttle.
                    if (d == me) input = mine;
                    else if (d.ai != null && t >= 0f) input = BotThink(d, simDt, t);
                    else if (d.ai != null) input = new KIn { throttle = d.ai.skill > 0.6f && t > -1f ? 1f : 0f };
                    Drive(d, input, simDt, t);
                }
                // Collisions are checked only after the start.
                if (t > 0f) Collisions(simDt);
                UpdateRolls(simDt);
                UpdateProjectiles(simDt, t);
                UpdatePlaces();
                if (timeTrial) { RecordGhost(t); PlayGhost(t); }
                StageCheck(t);
                // Offline the local check ends the race, online only the host decides, and clients
                // wait.
                if (st == St.Race)
                {
                    if (!NetOn) UpdateRaceEndOffline(t);
                    else if (NetHost) HostUpdateRaceEnd(t);
                }
            }

            // Debris, camera, engine sound and atmosphere keep updating while paused and on the
            // podium.
            UpdateDebris(dt);
            UpdateCamera(dt);
            UpdateEngine();
            HoldAtmosphere(me != null ? me.pos : cam != null ? cam.transform.position : Origin);
        }

        /// <summary>
        /// Shows a stage message when the stage changes. During the first second nothing is
        /// announced, and lastStage is not updated then either.
        /// </summary>
        private void StageCheck(float t)
        {
            int stage = Stage(t);
            if (stage == lastStage || t < 1f) return;
            lastStage = stage;
            // Battle and time trial still record the stage but show no message, and track 2 has no
            // message.
            if (battle || timeTrial) return;
            string msg = trackId == 0 ? "A PONTE DA FENDA ESTÁ DESABANDO!"
                : trackId == 1 ? "A FENDA SE ABRE MAIS!"
                : trackId == 3 ? "AS CRIPTAS MUDARAM!"
                : trackId == 4 ? "A PONTE LEVADIÇA CEDEU!"
                : trackId == 5 ? "A PISTA ESTÁ MUDANDO!"
                : null;
            if (msg != null)
            {
                Toast(msg, new Color(Drift1, ThrowTime, 1f), 2.2f);
                Sfx.Play(Snd.Rune, 0.5f, 0.8f, 0f);
            }
        }

        // ================================================================== COLOCAÇÃO =====

        private void UpdatePlaces()
        {
            // Copies up to order.Length drivers into order and sorts them with an insertion sort
            // that uses Ahead. Drivers that tie keep their list order, and places 1..n are
            // assigned from the result.
            orderN = 0;
            for (int i = 0; i < drivers.Count && orderN < order.Length; i++) order[orderN++] = drivers[i];
            for (int i = 1; i < orderN; i++)
            {
                var d = order[i];
                int j = i - 1;
                // Each driver moves forward past every earlier one it is ahead of.
                for (; j >= 0 && Ahead(d, order[j]); j--) order[j + 1] = order[j];
                order[j + 1] = d;
            }
            for (int i = 0; i < orderN; i++) order[i].place = i + 1;
        }

        /// <summary>
        /// In battle the ranking goes by being still in, then more lives, then more KOs, then
        /// damage dealt. In a race, finished drivers rank first by the earlier time, and unfinished
        /// drivers by distance covered.
        /// </summary>
        private bool Ahead(Driver a, Driver b)
        {
            if (battle)
            {
                if (a.outOfBattle != b.outOfBattle) return !a.outOfBattle;
                if (a.lives != b.lives) return a.lives > b.lives;
                if (a.kos != b.kos) return a.kos > b.kos;
                return a.dmgDealt > b.dmgDealt;
            }
            if (a.finished != b.finished) return a.finished;
            if (a.finished) return a.finishTime < b.finishTime;
            return a.raceDist > b.raceDist;
        }

        private Driver Leader { get { return orderN > 0 ? order[0] : null; } }

        /// <summary>
        /// A linear scan that returns null when no driver has that seat.
        /// </summary>
        private Driver BySeat(int seat)
        {
            for (int i = 0; i < drivers.Count; i++) if (drivers[i].seat == seat) return drivers[i];
            return null;
        }

        // ==================================================================== CHEGADA =====

        private void LocalFinished(Driver d, float time)
        {
            // Finishing twice is ignored.
            if (d.finished) return;
            // A client reports only its own finish to the host, then applies every finish locally.
            // The host or an offline game applies the finish, and the host also broadcasts it.
            if (NetOn && !NetHost)
            {
                if (d == me) NetFinish(time);
                OnFinished(d, time);
                return;
            }
            OnFinished(d, time);
            if (NetHost) HostSendFinish(d.seat, time);
        }

        private void OnFinished(Driver d, float time)
        {
            if (d.finished) return;
            d.finished = true;
            d.finishTime = time;
            d.drifting = false;
            // The first finisher sets the race deadline at time + AfterFirst, except in time
            // trial.
            if (endAt == float.MaxValue && !timeTrial) endAt = time + AfterFirst;
            if (d == me)
            {
                UpdatePlaces();
                Sfx.Play(d.place == 1 ? Snd.RaceWin : Snd.RaceDone, 0.8f, 1f, 0f);
                Fx.Burst(d.pos + d.up * 1.2f, Gui.Accent, 40, 9f, 0.16f, 1.1f, ResultsWait, 0.6f);
                // prevBest is read again here; a stored -1 means the track has no record yet.
                prevBest = BestTime(trackId);
                // A new record is saved under PrefBest followed by the track id, and in time trial
                // the ghost is saved too.
                if (prevBest < 0f || time < prevBest)
                {
                    newRecord = true;
                    PlayerPrefs.SetFloat(PrefBest + trackId.ToString(), time);
                    PlayerPrefs.Save();
                    if (timeTrial) SaveGhost(trackId);
                }
                Toast(d.place == 1 ? "VITÓRIA!" : d.place.ToString() + "º LUGAR!", Gui.Accent, 2.6f);
                // Offline, the race also ends at most 5 s after the player finishes.
                if (!NetOn) endAt = Mathf.Min(endAt, time + 5f);
            }
            else if (Near(d.pos, 60f))
            {
                Sfx.Play(Snd.Cheer, 0.3f, 1.1f, 0.06f);
            }
        }

        public static float BestTime(int track) { return PlayerPrefs.GetFloat(PrefBest + track.ToString(), -1f); }

        /// <summary>
        /// Battle ends when at most one driver is still in or when BattleTime runs out.
        /// </summary>
        private void UpdateRaceEndOffline(float t)
        {
            if (raceOver) return;
            if (battle)
            {
                int alive = 0;
                foreach (var d in drivers) if (!d.outOfBattle) alive++;
                bool meOut = me != null && me.outOfBattle;
                if (alive <= 1 || t >= BattleTime || meOut && alive <= 1) EndRace();
                return;
            }
            bool allDone = true;
            foreach (var d in drivers) if (!d.finished) { allDone = false; break; }
            // A race ends when every driver has finished, when the player finishes in time trial,
            // or when endAt passes.
            if (allDone || (timeTrial && me != null && me.finished) || t >= endAt) EndRace();
        }

        /// <summary>
        /// Runs once per race. It fixes the final order, moves to results, and in race or grand
        /// prix modes awards points by position.
        /// </summary>
        private void EndRace()
        {
            if (raceOver) return;
            raceOver = true;
            UpdatePlaces();
            resultsAt = Time.unscaledTime;
            st = St.Results;
            paused = false;
            for (int i = 0; i < lastGain.Length; i++) lastGain[i] = 0;
            if (kind == Kind.GrandPrix || kind == Kind.Race)
            {
                for (int i = 0; i < orderN; i++)
                {
                    // The seat is clamped to 0..7 before it indexes the point arrays. Position i
                    // earns GpPoints[i], so first place gets GpPoints[0], and positions past the
                    // end of the table earn 0.
                    int seat = Mathf.Clamp(order[i].seat, 0, 7);
                    int pts = i < GpPoints.Length ? GpPoints[i] : 0;
                    gpPoints[seat] += pts;
                    lastGain[seat] = pts;
                }
            }
            Sfx.Play(Snd.Gong, 0.6f, 1.1f, 0f);
            // A minigame leaves the results 5 s later.
            if (minigame) miniEndAt = Time.unscaledTime + 5f;
        }

        private bool LastRaceOfSession { get { return raceIdx >= raceTracks.Length - 1; } }

        /// <summary>
        /// The next track is started only by the host online, or locally offline. After the last
        /// track, a grand prix shows the podium once, and the next call from the podium exits.
        /// </summary>
        private void NextRace()
        {
            if (!LastRaceOfSession)
            {
                raceIdx++;
                if (NetOn && NetHost) { HostStart(raceTracks[raceIdx]); return; }
                if (!NetOn) StartRace(raceTracks[raceIdx]);
                return;
            }
            if (kind == Kind.GrandPrix && st != St.Podium)
            {
                st = St.Podium;
                resultsAt = Time.unscaledTime;
                Sfx.Play(Snd.Victory, 0.8f, 1f, 0f);
                return;
            }
            Exit();
        }

        private void Restart()
        {
            // Offline only, this restarts from the first track with all points reset.
            if (NetOn) return;
            BeginSession();
        }

        /// <summary>
        /// Drops the race but keeps the built track as the menu backdrop.
        /// </summary>
        private void BackToMenu()
        {
            ClearRace();
            paused = false;
            st = St.Menu;
            Sfx.PlayMusic(Music.Race);
        }

        // ==================================================================== UTIL ========

        private void Toast(string text, Color c, float secs)
        {
            // Only one toast exists, so a new one replaces the current one and restarts its
            // timing.
            toast = text;
            toastC = c;
            toastStart = Time.unscaledTime;
            toastUntil = toastStart + secs;
        }

        /// <summary>
        /// Picks from a band of four names starting at i*5, wrapping around. With 16 names, i=2
        /// gives one of names 10 to 13.
        /// </summary>
        private string BotName(int i) { return BotNames[(i * 5 + rng.Next(4)) % BotNames.Length]; }

        private static string MyName()
        {
            string n = BravanixMode.LoadName();
            return !string.IsNullOrEmpty(n) ? n : "Piloto";
        }

        private static CharacterLook MyLook() { return Profile.Current != null ? Profile.Current.look : null; }

        /// <summary>
        /// A negative time shows a dash placeholder. For 75.456 s, m=1, rest 15.456, sec 15 and cs
        /// 45, which gives "1:15.45".
        /// </summary>
        private static string Clock(float s)
        {
            if (s < 0f) return "--:--.--";
            int m = Mathf.FloorToInt(s / 60f);
            float rest = s - m * 60f;
            int sec = Mathf.FloorToInt(rest);
            int cs = Mathf.Clamp(Mathf.FloorToInt((rest - sec) * 100f), 0, 99);
            return m.ToString() + ":" + sec.ToString("00") + "." + cs.ToString("00");
        }

        // ============================================================= NETCODE =================

        private bool NetOn { get { return netRole != NetRole.Off; } }
        private bool NetHost { get { return netRole == NetRole.Host; } }
        private bool NetClient { get { return netRole == NetRole.Client; } }
        /// <summary>Relógio da sessão: o do host; clientes somam o offset medido.</summary>
        private double NetNow { get { return NetHost ? Time.realtimeSinceStartupAsDouble : Time.realtimeSinceStartupAsDouble + clockOffset; } }

        /// <summary>
        /// Sets the role and the local id, then fills mates from the roster, skipping nulls, bots
        /// and this peer. It resets the sync and handshake flags and subscribes to disconnects;
        /// NetShutdown undoes the subscription.
        /// </summary>
        private void NetBegin(bool isHost, IReadOnlyList<HallPlayer> roster)
        {
            nm = RoomService.EnsureManager();
            netRole = isHost ? NetRole.Host : NetRole.Client;

            myNetId = isHost ? NetworkManager.ServerClientId : nm.LocalClientId;
            mates.Clear();
            if (roster != null)
                foreach (var hp in roster)
                    if (hp != null && !hp.bot && hp.clientId != myNetId)
                        mates[hp.clientId] = new Mate { id = hp.clientId, name = hp.name ?? "?", seat = hp.seat };

            clockSynced = false; bestRtt = 9f; helloSent = false; hostStarted = false;
            netHandlers = false;
            netEndAt = -1f;
            netBeganAt = Time.unscaledTime;
            if (nm != null) nm.OnClientDisconnectCallback += NetOnDisconnected;
        }

        /// <summary>
        /// Returns at once when already off, so repeated calls are harmless. Message handlers are
        /// unregistered by name only if netHandlers says they were registered.
        /// </summary>
        private void NetShutdown()
        {
            if (netRole == NetRole.Off) return;
            if (nm != null)
            {
                nm.OnClientDisconnectCallback -= NetOnDisconnected;
                // Desregistra pelos mesmos nomes — só se registrou.
                if (netHandlers && nm.CustomMessagingManager != null)
                {
                    foreach (string msg in NetMsgs)
                        nm.CustomMessagingManager.UnregisterNamedMessageHandler(msg);
                }
            }
            netHandlers = false;
            netRole = NetRole.Off;
            mates.Clear();
            netDropMsg = null;
            clockSynced = false;
        }
    }
}
