/*
 * Runs the local racer's looping engine sound, synthesized once at runtime and pitched each frame
 * from speed, boost, drift and air time. It records a ghost of the local run at 0.1 s steps,
 * stores it per track in PlayerPrefs as base64 bytes, and replays it by interpolating between
 * frames. Hall and minigame entry points fill kind, raceTracks, laps, itemsOn, botLevel, cc and
 * botTotal from a settings string or a KartRaceOptions object, and LineupFrom uses those values to
 * build the seat list before the garage or session opens. OnGUI draws according to st, and
 * DrawMenu writes the player's menu choices into the same fields. The hallMode and minigame flags
 * decide whether HallFinish, MinigameFinish or Exit closes the mode and which callback is told.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    // Modo do Saguão — Turbo Arcano: corrida de karts e motos com itens arcanos.
    public partial class KartMode : MonoBehaviour, IHallMode
    {
        /// <summary>
        /// The AudioSource is created on first need and reused afterwards; outside Race and Results
        /// it is stopped but kept.
        /// </summary>
        void UpdateEngine()
        {
            // The engine is wanted only with a local racer, a running mode and a Race or Results
            // state, so in the garage or menu it falls silent.
            bool want = me != null && running &&
                        (st == St.Race || st == St.Results);
            if (!want)
            {
                if (engine != null && engine.isPlaying) engine.Stop();
                return;
            }
            // The source is added to this GameObject with the shared synthesized clip;
            // spatialBlend 0 keeps it non-positional, so it sounds the same wherever the camera
            // is.
            if (engine == null)
            {
                if (engineClip == null) engineClip = MakeEngineClip();
                engine = gameObject.AddComponent<AudioSource>();
                engine.clip = engineClip;
                engine.loop = true;
                engine.playOnAwake = false;
                engine.spatialBlend = 0f;
            }
            // The check keeps the per-frame call from restarting the loop from its start.
            if (!engine.isPlaying) engine.Play();

            float top = TopSpeed(me);
            // ratio is the absolute forward speed over top speed, clamped to 0..1, and Max(1, top)
            // avoids dividing by zero; fwdSpeed 15 with top 30 gives 0.5, and reversing counts the
            // same as going forward.
            float ratio = Mathf.Clamp01(Mathf.Abs(me.fwdSpeed) /
                                         Mathf.Max(1f, top));
            // Each effect adds to the base pitch: speed up to 0.95, boost 0.25, drift 0.08 and
            // being airborne 0.15; ratio 0.5 while boosting gives ThrowTime + 0.475 + 0.25.
            float target = ThrowTime + ratio * 0.95f +
                           (me.boostT > 0f ? 0.25f : 0f) +
                           (me.drifting ? 0.08f : 0f) +
                           (me.grounded ? 0f : 0.15f);
            // Moving 15% of the gap each call smooths the pitch, so a boost ending ramps down over
            // several frames instead of stepping.
            engine.pitch = Mathf.Lerp(engine.pitch, target, 0.15f);
            // Without an Sfx instance the volume falls back to 0.8.
            float sfxVol = Sfx.I != null ? Sfx.I.sfxVolume : 0.8f;
            // Dead or paused mutes it; otherwise the volume runs from 0.07 to 0.15 with speed,
            // times the sfx setting, so ratio 0.5 at 0.8 gives (0.07 + 0.04) * 0.8 = 0.088.
            engine.volume = (me.dead || paused ? 0f :
                             0.07f + 0.08f * ratio) * sfxVol;
        }

        /// <summary>
        /// Builds one second of mono samples at 22050 Hz from a 70 Hz tone, harmonics at 140 and
        /// 210 Hz, and 560 and 1120 Hz partials swelling at 6 and 3 Hz. Every frequency here is a
        /// whole number of cycles per second, so the last sample runs straight into the first and
        /// the loop has no seam.
        /// </summary>
        static AudioClip MakeEngineClip()
        {
            int sr = 22050;
            float[] d = new float[sr]; // 1 s de loop (70 Hz)
            for (int i = 0; i < sr; i++)
            {
                float t = i / (float)sr;
                float wave =
                    0.45f * Mathf.Sin(2f * Mathf.PI * 70f * t) +
                    0.25f * Mathf.Sin(2f * Mathf.PI * 140f * t + 0.3f) +
                    0.12f * Mathf.Sin(2f * Mathf.PI * 210f * t + 1.1f) +
                    0.06f * Mathf.Sin(2f * Mathf.PI * 560f * t) *
                            (0.5f + 0.5f * Mathf.Sin(2f * Mathf.PI * 6f * t)) +
                    0.04f * Mathf.Sin(2f * Mathf.PI * 1120f * t) *
                            (0.5f + 0.5f * Mathf.Sin(2f * Mathf.PI * 3f * t));
                // The 35 Hz tremolo swings the amplitude between 0.6 and 1.0.
                float trem = 0.8f + 0.2f * Mathf.Sin(2f * Mathf.PI * 35f * t);
                // The wave's amplitudes sum to at most 0.92, so with trem up to 1 and the 0.5
                // factor the samples stay within about ±0.46.
                d[i] = wave * trem * 0.5f;
            }
            // The clip is sr samples long, one channel, at frequency sr, and not streamed, so it
            // holds exactly the one-second buffer.
            var clip = AudioClip.Create("KartEngine", sr, 1, sr, false);
            clip.SetData(d, 0);
            return clip;
        }

        // ================= FANTASMA DO RECORDE =================
        bool Near(Vector3 p, float d)
        {
            // With no camera every point counts as near; squared distances are compared, so no
            // square root is needed.
            return cam == null || (cam.transform.position - p).sqrMagnitude < d * d;
        }

        /// <summary>
        /// Resets recording for the new run and loads this track's saved ghost; a missing or
        /// under-two-frame recording leaves ghostPlay null, so HasGhost is false and PlayGhost does
        /// nothing.
        /// </summary>
        void StartGhost(int track)
        {
            ghostRec.Clear();
            ghostRecT = 0f;
            ghostPlay = LoadGhost(track, out ghostVeh);
            if (ghostPlay == null || ghostPlay.Length < 2)
            {
                ghostPlay = null;
                return;
            }
            // The ghost object is parented under root with worldPositionStays false, so its
            // transform is taken relative to root.
            var go = new GameObject("Fantasma");
            go.transform.SetParent(root, false);
            ghostT = go.transform;
            // The ghost is built with the vehicle index stored in the save, not the player's
            // current selection.
            ghostVm = BuildVehicle(ghostT, ghostVeh,
                new Color(0.6f, Drift1, 1f), null, Color.white);
            // EnsureTrackMats runs before tAdd is read in the loop below.
            EnsureTrackMats();
            foreach (Renderer r in ghostVm.renderers)
            {
                if (r == null) continue;
                // sharedMaterials hands back an array that must be assigned back for the swap to
                // take effect; every slot becomes tAdd and shadows are turned off.
                var ms = r.sharedMaterials;
                for (int i = 0; i < ms.Length; i++) ms[i] = tAdd;
                r.sharedMaterials = ms;
                r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            }
        }

        void ClearGhost()
        {
            // Drops both the live recording and the playback data along with the object, so a
            // later StartGhost begins from empty.
            if (ghostT != null) Destroy(ghostT.gameObject);
            ghostT = null;
            ghostVm = null;
            ghostPlay = null;
            ghostRec.Clear();
        }

        /// <summary>
        /// Adds one frame per 0.1 s of race time and catches up when t jumps ahead; with ghostRecT
        /// 0.3 and t 0.52 it adds frames for 0.3, 0.4 and 0.5 and leaves ghostRecT at 0.6. Negative
        /// t (before the start) and a finished racer record nothing.
        /// </summary>
        void RecordGhost(float t)
        {
            if (me == null || t < 0f || me.finished) return;
            while (ghostRecT <= t)
            {
                ghostRec.Add(new GFrame { p = me.pos, f = me.fwd, u = me.visUp });
                ghostRecT += 0.1f;
                if (ghostRec.Count > 6000) break;
            }
        }

        /// <summary>
        /// Reads the playback array at index t / 0.1 and blends two neighbours; t 1.23 gives fl
        /// 12.3, frames 12 and 13, and k about 0.3. Before zero it shows frame 0, and past the end
        /// both indices clamp to the last frame, so the ghost stays parked there.
        /// </summary>
        void PlayGhost(float t)
        {
            if (ghostPlay == null || ghostT == null) return;
            float fl = Mathf.Max(0f, t) / 0.1f;
            int a = Mathf.Clamp(Mathf.FloorToInt(fl), 0, ghostPlay.Length - 1);
            int b = Mathf.Min(a + 1, ghostPlay.Length - 1);
            float k = Mathf.Clamp01(fl - a);
            GFrame fa = ghostPlay[a], fb = ghostPlay[b];
            // Directions are slerped, and near-zero results fall back to world forward and world
            // up, so LookRotation always gets nonzero vectors even from all-zero decoded frames.
            Vector3 f = Vector3.Slerp(fa.f, fb.f, k);
            Vector3 u = Vector3.Slerp(fa.u, fb.u, k);
            if (f.sqrMagnitude < 1e-4f) f = Vector3.forward;
            ghostT.SetPositionAndRotation(Vector3.Lerp(fa.p, fb.p, k),
                Quaternion.LookRotation(f, u.sqrMagnitude > 1e-4f ?
                                           u : Vector3.up));
            if (ghostVm != null)
            {
                // Wheels and rings spin from wall-clock time at 600 degrees per second, rings at
                // 60%, regardless of the ghost's real speed.
                float ang = Time.time * 600f;
                foreach (Transform w in ghostVm.wheels)
                    if (w != null)
                        w.localRotation = Quaternion.Euler(ang, 0f, 0f);
                foreach (Transform rg in ghostVm.rings)
                    if (rg != null)
                        rg.localRotation = Quaternion.Euler(ang * 0.6f, 0f, 0f);
            }
        }

        /// <summary>
        /// Layout: version byte 1, vehicle byte, int32 frame count, then per frame three position
        /// floats and six sbytes for forward and up. That is 18 bytes per frame, so a one-minute
        /// run of 600 frames takes 6 + 10800 bytes before base64. LoadGhost reads the same layout
        /// back.
        /// </summary>
        void SaveGhost(int track)
        {
            if (ghostRec.Count < 2 || me == null) return;
            try
            {
                using (var ms = new System.IO.MemoryStream())
                using (var bw = new System.IO.BinaryWriter(ms))
                {
                    bw.Write((byte)1);
                    bw.Write((byte)me.veh);
                    bw.Write(ghostRec.Count);
                    for (int i = 0; i < ghostRec.Count; i++)
                    {
                        GFrame g = ghostRec[i];
                        bw.Write(g.p.x);
                        bw.Write(g.p.y);
                        bw.Write(g.p.z);
                        // Components in -1..1 are scaled to -127..127; 0.5 rounds to 64, which
                        // decodes to about 0.504.
                        bw.Write((sbyte)Mathf.RoundToInt(g.f.x * 127f));
                        bw.Write((sbyte)Mathf.RoundToInt(g.f.y * 127f));
                        bw.Write((sbyte)Mathf.RoundToInt(g.f.z * 127f));
                        bw.Write((sbyte)Mathf.RoundToInt(g.u.x * 127f));
                        bw.Write((sbyte)Mathf.RoundToInt(g.u.y * 127f));
                        bw.Write((sbyte)Mathf.RoundToInt(g.u.z * 127f));
                    }
                    // Flushing before ToArray makes sure every written byte is in the stream.
                    bw.Flush();
                    PlayerPrefs.SetString(PrefGhost + track,
                        System.Convert.ToBase64String(ms.ToArray()));
                    PlayerPrefs.Save();
                }
            }
            catch (System.Exception e)
            {
                // Any failure is only logged, and PlayerPrefs is left unchanged when it happens
                // before SetString.
                Debug.LogWarning("[Turbo Arcano] fantasma não salvo: " +
                                 e.Message);
            }
        }

        /// <summary>
        /// Returns null for a missing key, bad base64, any version but 1, a count outside 2..20000,
        /// or data that ends early, since reading past the end throws and the catch turns that into
        /// null.
        /// </summary>
        static GFrame[] LoadGhost(int track, out int veh)
        {
            veh = 0;
            string s = PlayerPrefs.GetString(PrefGhost + track, "");
            if (string.IsNullOrEmpty(s)) return null;
            try
            {
                byte[] bytes = System.Convert.FromBase64String(s);
                using (var br = new System.IO.BinaryReader(
                    new System.IO.MemoryStream(bytes)))
                {
                    if (br.ReadByte() != 1) return null;
                    // The stored vehicle index is clamped into the Vehicles table range.
                    veh = Mathf.Clamp(br.ReadByte(), 0, Vehicles.Length - 1);
                    int n = br.ReadInt32();
                    // The upper bound keeps a corrupt count from allocating a huge array.
                    if (n < 2 || n > 20000) return null;
                    var arr = new GFrame[n];
                    for (int i = 0; i < n; i++)
                    {
                        var p = new Vector3(br.ReadSingle(), br.ReadSingle(),
                                            br.ReadSingle());
                        // Dividing by 127 undoes the save scaling; the vectors come back close to
                        // unit length but are not renormalized.
                        var f = new Vector3(br.ReadSByte(), br.ReadSByte(),
                                            br.ReadSByte()) / 127f;
                        var u = new Vector3(br.ReadSByte(), br.ReadSByte(),
                                            br.ReadSByte()) / 127f;
                        arr[i] = new GFrame { p = p, f = f, u = u };
                    }
                    return arr;
                }
            }
            catch { return null; }
        }

        // ================= MODO HALL (opções / linha de largada) =================
        bool HasGhost { get { return ghostPlay != null; } }

        // IHallMode
        public static IHallMode Hall { get { return Ensure(); } }
        public HallModeId Id { get { return HallId; } }
        /// <summary>
        /// HallFinish calls this with backToRoom when a hall match ends.
        /// </summary>
        public System.Action<bool> MatchOver { get; set; }

        /// <summary>
        /// Settings are ';'-separated key=value pairs; keys match without regard to case or
        /// surrounding spaces, and the first match wins. Entries with no '=' or an empty key are
        /// skipped, so "mode=Race; laps = 4" gives "4" for "laps".
        /// </summary>
        static string Opt(string settings, string key, string def)
        {
            if (string.IsNullOrEmpty(settings)) return def;
            string[] kv = settings.Split(';');
            for (int i = 0; i < kv.Length; i++)
            {
                int eq = kv[i].IndexOf('=');
                if (eq <= 0) continue;
                if (string.Equals(kv[i].Substring(0, eq).Trim(), key,
                    System.StringComparison.OrdinalIgnoreCase))
                    return kv[i].Substring(eq + 1).Trim();
            }
            return def;
        }

        static int OptInt(string settings, string key, int def)
        {
            // A missing key yields "", which fails TryParse, so absent and unparsable values both
            // return def.
            return int.TryParse(Opt(settings, key, ""), out int v) ? v : def;
        }

        // adota as opções da sala.
        void ApplySettings(string settings, bool online)
        {
            // "race", "trial" (offline only) and "battle" pick their modes; anything else,
            // including "trial" online, becomes GrandPrix.
            string mode = Opt(settings, "mode", "gp").ToLowerInvariant();
            kind = mode == "race" ? Kind.Race
                 : mode == "trial" && !online ? Kind.TimeTrial
                 : mode == "battle" ? Kind.Battle : Kind.GrandPrix;
            int cup = Mathf.Clamp(OptInt(settings, "cup", 0), 0, Cups.Length - 1);
            int tt = OptInt(settings, "track", -1);
            // A track outside 0..5 is replaced by a random one, so track 6 is reached only through
            // battle.
            if (tt < 0 || tt >= 6) tt = rng.Next(6);
            raceTracks = kind == Kind.GrandPrix ? Cups[cup]
                : kind == Kind.Battle ? new int[] { 6 } : new int[] { tt };
            // Battle uses 0 laps; other modes take 1..5 with 3 by default.
            laps = kind == Kind.Battle ? 0 : Mathf.Clamp(OptInt(settings, "laps", 3), 1, 5);
            // Items are on unless set to "off" in any case, and time trial always disables them.
            itemsOn = kind != Kind.TimeTrial &&
                      !string.Equals(Opt(settings, "items", "on"), "off",
                          System.StringComparison.OrdinalIgnoreCase);
            botLevel = Mathf.Clamp(OptInt(settings, "level", 1), 0, 2);
            cc = Mathf.Clamp(OptInt(settings, "cc", 1), 0, 2);
            // botTotal is the target lineup size, 1..8, and LineupFrom fills bots up to it.
            botTotal = Mathf.Clamp(OptInt(settings, "bots", 8), 1, 8);
        }

        // Escalação: humanos reais em seus assentos, robôs nos livres.
        void LineupFrom(IReadOnlyList<HallPlayer> roster, bool online, int[] teams)
        {
            // Each roster entry takes its seat clamped to 0..7 and, if that seat is taken, the
            // next free one wrapping at 8, so three requests for seat 3 land on 3, 4 and 5.
            lineup.Clear();
            var taken = new HashSet<int>();
            int bn = 0;
            if (roster != null)
                foreach (HallPlayer p in roster)
                {
                    if (p == null) continue;
                    // Time trial skips roster bots, so only humans from the roster get seats.
                    if (kind == Kind.TimeTrial && p.bot) continue; // time-trial: solo
                    int seat = Mathf.Clamp(p.seat, 0, 7);
                    while (taken.Contains(seat)) seat = (seat + 1) % 8;
                    taken.Add(seat);
                    // Offline every human counts as this device's player; online only the one
                    // whose clientId is myNetId does, and only that seat takes selVeh and
                    // selPaint.
                    bool me = !p.bot && (!online || p.clientId == myNetId);
                    var look = p.look != null ? p.look
                             : p.bot ? CharacterLook.RandomAny(rng) : MyLook();
                    // Online, bots are owned by this device's id and humans by their client id;
                    // offline all owners are 0.
                    lineup.Add(new SeatInfo {
                        seat = seat,
                        name = string.IsNullOrEmpty(p.name)
                            ? (p.bot ? BotName(bn) : "Piloto")
                            : RoomService.Clean(p.name, 20),
                        owner = p.bot ? (online ? myNetId : 0UL)
                              : (!online ? 0UL : p.clientId),
                        bot = p.bot,
                        skill = p.bot ? BotSkill(botLevel, bn) : 0f,
                        look = look,
                        // o jogador deste aparelho usa o que está selecionado;
                        // robôs ganham garagem aleatória.
                        veh = me ? selVeh
                            : p.bot ? rng.Next(Vehicles.Length) : 0,
                        paint = me ? selPaint
                            : p.bot ? rng.Next(Paints.Length) : -1,
                        team = teams != null && seat < teams.Length
                            ? teams[seat] : -1
                    });
                    // bn counts bots in order, so each gets its own name and skill, and the fill
                    // loop continues from the same count.
                    if (p.bot) bn++;
                    if (lineup.Count >= 8) break;
                }
            // O time-trial é solo: a pista sozinha é o oponente.
            if (kind != Kind.TimeTrial)
                for (int s = 0; lineup.Count < botTotal && s < 8; s++)
                {
                    // Free seats fill in ascending order until the lineup reaches botTotal, and
                    // roster humans count toward that total, so botTotal 8 with two humans adds
                    // six bots.
                    if (taken.Contains(s)) continue;
                    taken.Add(s);
                    SeatInfo b = BotSeat(s, bn++);
                    b.team = teams != null && s < teams.Length ? teams[s] : -1;
                    lineup.Add(b);
                }
        }

        // Solo pela arena: adota as opções da sala e abre a garagem.
        public void BeginOffline(string settings, IReadOnlyList<HallPlayer> roster)
        {
            // ApplySettings must come before LineupFrom, because the lineup reads kind, botLevel
            // and botTotal.
            if (!running) Enter(Camera.main);
            NetShutdown();
            hallMode = true;
            minigame = false;
            ApplySettings(settings, false);
            LineupFrom(roster, false, null);
            // Only time trial with no human in the roster reaches this fallback, since any other
            // mode fills at least one bot seat.
            if (lineup.Count == 0) // escalação vazia: entra só o jogador
                lineup.Add(new SeatInfo { seat = 0, name = MyName(), owner = 0UL,
                    look = MyLook(), veh = selVeh, paint = selPaint, team = -1 });
            OpenGarage(false);
        }

        // Partida online: todos correm juntos.
        public void BeginOnline(bool isHost, string settings,
                                IReadOnlyList<HallPlayer> roster)
        {
            if (!running) Enter(Camera.main);
            NetShutdown();
            hallMode = true;
            minigame = false;
            NetBegin(isHost, roster);
            // online true turns a "trial" setting into GrandPrix and makes LineupFrom assign
            // owners by client id.
            ApplySettings(settings, true);
            LineupFrom(roster, true, null);
            OpenGarage(true);
        }

        public void PlayerLeft(ulong clientId)
        {
            // Offline this does nothing; the host runs PlayerGone, and a client removes the
            // leaver's seats through RemoveOwner.
            if (!NetOn) return;
            if (NetHost) PlayerGone(clientId);
            else RemoveOwner(clientId);
        }

        // ---- encerrar a partida do saguão -----------
        void HallFinish(bool backToRoom)
        {
            // Outside hall mode this only closes a running mode and raises onExit. In hall mode it
            // shuts down networking, clears hallMode, runs ExitCore and then reports through
            // MatchOver.
            if (!hallMode)
            {
                if (running) { ExitCore(); onExit?.Invoke(); }
                return;
            }
            NetShutdown();
            hallMode = false;
            ExitCore();
            MatchOver?.Invoke(backToRoom);
        }

        // ---------------- garagem ----------------
        void GarageDone()
        {
            // Copies the garage choice to each human seat this device owns, which offline is every
            // human seat.
            SavePrefs();
            // o jogador deste aparelho assume o que escolheu na garagem;
            // os robôs ganharam um estilo aleatório na montagem
            for (int i = 0; i < lineup.Count; i++)
            {
                SeatInfo si = lineup[i];
                if (si.bot) continue;
                if (NetOn && si.owner != myNetId) continue;
                si.veh = selVeh;
                si.paint = selPaint;
                lineup[i] = si;
            }
            garageReady = true;
            DestroyGarage();
            // Online the player waits in Joining for the start; offline the session begins at
            // once.
            if (NetOn)
            {
                // partida online: fica esperando a largada
                st = St.Joining;
                return;
            }
            BeginSession();
        }

        // ---------------- minigame (entrada da transição) ----------------
        internal bool StartMinigame(KartRaceOptions o, IReadOnlyList<HallPlayer> roster,
                                    System.Action<KartRaceResult> done)
        {
            // Returns false while a hall match or another minigame is running. Otherwise it enters
            // if needed, using the options' camera or the main camera, and applies the same ranges
            // as ApplySettings.
            if (o == null) o = new KartRaceOptions();
            if (running && (hallMode || minigame)) return false; // um de cada vez
            if (!running) { asMinigame = true; Enter(o.cam != null ? o.cam : Camera.main); }
            NetShutdown();
            hallMode = false;
            minigame = true;
            miniDone = done;
            miniEndAt = -1f;
            miniTeams = o.teams;
            if (o.online) NetBegin(o.isHost, roster);
            kind = o.battle ? Kind.Battle : Kind.Race;
            // A track outside 0..5 is replaced by a random one, as in ApplySettings.
            int trk = o.track >= 0 && o.track < 6 ? o.track : rng.Next(6);
            raceTracks = o.battle ? new int[] { 6 } : new int[] { trk };
            laps = o.battle ? 0 : Mathf.Clamp(o.laps, 1, 5);
            itemsOn = o.items;
            botLevel = Mathf.Clamp(o.botLevel, 0, 2);
            cc = Mathf.Clamp(o.cc, 0, 2);
            // An empty roster becomes a single local human, ready in seat 0.
            if (roster == null || roster.Count == 0)
                roster = new List<HallPlayer> { new HallPlayer { clientId = o.online ? myNetId : 0UL,
                    name = MyName(), look = MyLook(), seat = 0, ready = true } };
            // totalRacers 0 or less means roster size, so three roster players with totalRacers 0
            // give botTotal 3 and no extra bots.
            botTotal = Mathf.Clamp(o.totalRacers <= 0 ? roster.Count : o.totalRacers, 1, 8);
            LineupFrom(roster, o.online, o.teams);
            if (lineup.Count == 0)
                lineup.Add(new SeatInfo { seat = 0, name = MyName(), owner = o.online ? myNetId : 0UL,
                    look = MyLook(), veh = selVeh, paint = selPaint, team = -1 });
            // With the garage shown, the flow continues later in GarageDone.
            if (o.garage)
            {
                OpenGarage(o.online);
                return true;
            }
            garageReady = true; // personagem/visual padrão
            if (o.online)
            {
                st = St.Joining;
                // Online the host builds the lineup while clients wait in Joining.
                if (NetHost) HostBuildLineup();
            }
            else BeginSession();
            return true;
        }

        // Corrida acabou (ou foi abortada): entrega a classificação e volta.
        void MinigameFinish(bool completed)
        {
            // UpdatePlaces runs first so order matches the final standings; completed needs both
            // the argument and raceOver, and unfinished racers get -1 as their time.
            if (!minigame) return;
            UpdatePlaces();
            var res = new KartRaceResult { completed = completed && raceOver };
            res.seatOrder = new int[orderN];
            res.finishTimes = new float[orderN];
            for (int i = 0; i < orderN; i++)
            {
                res.seatOrder[i] = order[i].seat;
                res.finishTimes[i] = order[i].finished ? order[i].finishTime : -1f;
            }
            // placar dos times
            var score = new Dictionary<int, int>();
            for (int i = 0; i < orderN; i++)
            {
                // A team scores GpPoints by the place index of its members, and seats with team
                // below zero are ignored; a team in 1st and 3rd earns GpPoints[0] + GpPoints[2].
                int tm = order[i].team;
                if (tm < 0) continue;
                score.TryGetValue(tm, out int s0);
                score[tm] = s0 + (i < GpPoints.Length ? GpPoints[i] : 0);
            }
            var keys = new List<int>(score.Keys);
            // Teams are sorted by score, highest first, and teamScore follows the same order.
            keys.Sort((a, b) => score[b].CompareTo(score[a]));
            res.teamOrder = keys.ToArray();
            res.teamScore = new int[keys.Count];
            for (int i = 0; i < keys.Count; i++) res.teamScore[i] = score[keys[i]];
            // The callback is taken and the state is cleared before ExitCore, so the callback sees
            // the mode closed; its exceptions are logged, not rethrown.
            var done = miniDone;
            miniDone = null;
            minigame = false;
            NetShutdown(); // deixa a sala online (se era uma) antes de sair
            ExitCore();
            try { done?.Invoke(res); } catch (System.Exception e) { Debug.LogException(e); }
        }

        void MinigameUpdate()
        {
            // Only offline minigames end here, once results are shown and unscaled time passes
            // miniEndAt; the -1 set by StartMinigame means no end is scheduled.
            if (!minigame || NetOn) return;
            if (st == St.Results && miniEndAt > 0f && Time.unscaledTime >= miniEndAt)
                MinigameFinish(true);
        }

        // ícone do modo
        public static Color IconSample(float u, float v)
        {
            // Returns the icon colour at normalized (u, v). Shapes are tested in order and the
            // first hit wins, so earlier shapes sit over later ones, and points outside every
            // shape are transparent.
            Color none = new Color(0f, 0f, 0f, 0f);
            Color red = new Color(0.95f, 0.32f, 0.26f), dark = new Color(0.16f, 0.14f, 0.2f);
            Color visor = new Color(0.45f, 0.95f, 1f), gold = new Color(1f, 0.82f, 0.32f);
            // rodas
            foreach (float cx in new float[] { 0.34f, 0.74f })
            {
                // Each wheel is rings by distance from its centre: a hub, a visor-coloured ring
                // out to 0.10 and a dark tyre out to 0.14.
                float d = Vector2.Distance(new Vector2(u, v), new Vector2(cx, 0.72f));
                if (d < NetRate) return gold;
                if (d < 0.10f) return visor;
                if (d < 0.14f) return dark;
            }
            // carroceria
            if (v > 0.50f && v < 0.68f && u > 0.20f && u < 0.90f)
                return v < 0.56f ? Color.Lerp(red, Color.white, 0.25f) : red;
            if (v > 0.42f && v <= 0.50f && u > 0.48f && u < 0.86f) return red;
            // aileron
            if (v > 0.56f && v < 0.64f && u >= 0.90f && u < 0.95f) return dark;
            // cabine (capacete) com visor
            if (Vector2.Distance(new Vector2(u, v), new Vector2(0.44f, 0.36f)) < 0.09f)
                return (u > 0.47f && v > 0.33f && v < 0.39f) ? visor : Color.Lerp(gold, Color.white, 0.20f);
            // chamas arcanas atrás
            if (v > 0.30f && v < 0.36f && u > 0.12f && u < 0.28f) return red;
            if (v >= 0.36f && v < 0.52f && u > 0.18f && u < 0.22f) return dark;
            // The three streaks sit at v 0.48, 0.56 and 0.64 and shorten each step: u 0.04..0.17,
            // 0.05..0.15 and 0.06..0.13.
            for (int i = 0; i < 3; i++)
            {
                float y = 0.48f + i * 0.08f;
                float hi = 0.17f - i * 0.02f;
                float lo = hi - (0.13f - i * 0.03f);
                if (u > lo && u < hi && Mathf.Abs(v - y) < 0.018f)
                    return Color.Lerp(visor, Color.white, 0.40f);
            }
            return none;
        }

        // ================================ HUD ================================
        void OnGUI()
        {
            // Gui.Begin runs before any drawing in each call; states without a case draw nothing.
            if (!running) return;
            Gui.Begin();
            if (cam == null) cam = Camera.main;
            switch (st)
            {
                case St.Menu: DrawMenu(); break;
                case St.Garage: DrawGarage(); break;
                case St.Joining: DrawJoining(); break;
                case St.Race:
                    if (cam != null) Hud.DrawPopups(cam);
                    DrawRaceHud();
                    // The pause overlay is drawn after the HUD, so it sits on top.
                    if (paused) DrawPause();
                    break;
                case St.Results:
                    DrawNameTags();
                    DrawResults();
                    break;
                case St.Podium: DrawPodium(); break;
            }
        }

        /// <summary>
        /// Escape in a garage opened from the menu goes back to the menu; in the menu or an offline
        /// garage it exits; an online garage not opened from the menu ignores it.
        /// </summary>
        void UpdateMenuKeys()
        {
            if (!InputUtil.KeyDown(AVKey.Escape)) return;
            if (st == St.Garage && fromMenu)
            {
                DestroyGarage();
                st = St.Menu;
            }
            else if (st == St.Menu || (st == St.Garage && !NetOn))
                Exit();
        }

        // Corrida sozinho pela arena: carrega no ambiente (sem IHallMode), o
        // painel de opções abre no menu e o jogador pode voltar no Esc.
        public void OpenStandalone(Camera c)
        {
            // Neither hallMode nor minigame is set, so HallFinish takes its non-hall branch for
            // this mode.
            if (!running) Enter(c);
            hallMode = false;
            minigame = false;
            st = St.Menu;
        }

        /// <summary>
        /// Immediate-mode menu drawn on every OnGUI; buttons return true on the frame they are
        /// clicked. menuMode 0..3 is later cast to Kind, so the branches assume 0 cup, 1 race, 2
        /// time trial and 3 battle.
        /// </summary>
        void DrawMenu()
        {
            float sw = Gui.W;
            Gui.Rect(new Rect(0, 0, sw, Gui.H), new Color(0.02f, 0.02f, 0.06f, 0.4f));
            Gui.Text(new Rect(0, 24, sw, 80), "TURBO ARCANO", 66, Neon, TextAnchor.MiddleCenter, 3);
            Gui.Text(new Rect(0, 100, sw, 26),
                "karts e motos mágicas  •  itens arcanos  •  pistas que mudam a cada volta",
                18, new Color(1, 1, 1, 0.8f), TextAnchor.MiddleCenter, 1);

            // The 1280 by 640 panel is centred horizontally on Gui.W.
            Rect panel = new Rect(sw / 2f - 640f, 150f, 1280f, 640f);
            Gui.GlassPanel(panel, 22);
            float px = panel.x + 30f, pw = panel.width - 60f;

            // ---- MODALIDADES ----
            float mw = pw / 4f;
            // Changing mode also rebuilds the preview track.
            for (int i = 0; i < 4; i++)
            {
                if (Gui.Button(new Rect(px + i * mw, panel.y + 24f, mw - ResultsWait, 56f),
                               ModeNames[i], menuMode == i ? Gui.Accent : Gui.PanelLight, 20, menuMode == i))
                {
                    menuMode = i;
                    RebuildMenuTrack();
                }
            }
            Gui.Text(new Rect(px, panel.y + 92f, pw, 26f), ModeDescs[menuMode], 17, Gui.GlassSub,
                     TextAnchor.MiddleCenter);

            float y = panel.y + 134f;
            // ---- pista / copa ----
            if (menuMode == 0)
            {
                for (int c = 0; c < Cups.Length; c++)
                {
                    // One tile per cup, each a third of the panel width, listing the cup's tracks
                    // in order.
                    Rect tile = new Rect(px + c * (pw / 3f), y, pw / 3f - GarageTime, 210f);
                    bool sel = menuCup == c;
                    Gui.GlassRow(tile, tile.Contains(Event.current.mousePosition), sel, 12f);
                    if (sel) Gui.RoundFrame(tile, Gui.Accent, 2f, 12f);
                    Gui.Text(new Rect(tile.x, tile.y + GarageTime, tile.width, 34f), CupNames[c], 26,
                             sel ? Gui.Accent : Color.white, TextAnchor.MiddleCenter, 2);
                    int[] cup = Cups[c];
                    for (int i = 0; i < cup.Length; i++)
                        Gui.Text(new Rect(tile.x + 20f, tile.y + 58f + i * 22f, tile.width - 40f, 22f),
                                 (i + 1) + ". " + TrackName(cup[i]), 16, TrackColor(cup[i]), TextAnchor.MiddleLeft);
                    // An invisible button over the whole tile, drawn after its contents, takes the
                    // click.
                    if (GUI.Button(tile, GUIContent.none, GUIStyle.none))
                    {
                        menuCup = c;
                        RebuildMenuTrack();
                        Sfx.Play(Snd.Click, 0.5f, 1.0f);
                    }
                }
                y += 230f;
            }
            else if (menuMode == 1 || menuMode == 2) // corrida / contra o tempo
            {
                float tw = pw / 3f;
                for (int i = 0; i < 6; i++)
                {
                    // Six tracks in two rows of three; i 4 lands in column 1 of row 1.
                    float bx = px + (i % 3) * tw, by = y + (i / 3) * 110f;
                    Rect tile = new Rect(bx, by, tw - GarageTime, 100f);
                    bool sel = menuTrack == i;
                    Gui.GlassRow(tile, tile.Contains(Event.current.mousePosition), sel, 12f);
                    if (sel) Gui.RoundFrame(tile, TrackColor(i), 2f, 12f);
                    Gui.Text(new Rect(tile.x + 16f, tile.y + 8f, tile.width - Grav, 30f), TrackName(i), 21,
                             sel ? TrackColor(i) : Color.white, TextAnchor.MiddleLeft, 1);
                    Gui.ParaFit(new Rect(tile.x + 16f, tile.y + 40f, tile.width - Grav, 52f),
                                TrackDesc(i), 13, Gui.GlassSub, TextAnchor.UpperLeft);
                    if (menuMode == 2)
                    {
                        // Best times show only in time trial and only when one is stored above
                        // zero.
                        float best = BestTime(i);
                        if (best > 0f)
                            Gui.Text(new Rect(tile.xMax - 150f, tile.y + 8f, 136f, 30f),
                                     Clock(best), 15, Gui.Accent, TextAnchor.MiddleRight);
                    }
                    if (GUI.Button(tile, GUIContent.none, GUIStyle.none))
                    {
                        menuTrack = i;
                        RebuildMenuTrack();
                        Sfx.Play(Snd.Click, 0.5f, 1.0f);
                    }
                }
                y += 230f;
            }
            else // confronto: uma pista única
            {
                Gui.Text(new Rect(panel.x, y + 60, panel.width, 40f), TrackName(6), 34,
                         TrackColor(6), TextAnchor.MiddleCenter, 2);
                Gui.Text(new Rect(panel.x, y + 104, panel.width, 26f), TrackDesc(6), 17,
                         Gui.GlassSub, TextAnchor.MiddleCenter);
                y += 230f;
            }

            // ---- adversários / dificuldade ----
            if (menuMode != 2)
            {
                Gui.Text(new Rect(px + 40f, y, 200f, 40f), "Robôs", 19, Color.white, TextAnchor.MiddleLeft, 1);
                // The bot count ranges from 0 to 7.
                if (Gui.ArrowButton(new Rect(px + 200f, y + 4f, Grav, Grav), -1, Gui.Accent))
                    menuBots = Mathf.Max(0, menuBots - 1);
                Gui.Text(new Rect(px + 236f, y, 60f, 40f), menuBots.ToString(), 22, Gui.Accent, TextAnchor.MiddleCenter, 1);
                if (Gui.ArrowButton(new Rect(px + 300f, y + 4f, Grav, Grav), +1, Gui.Accent))
                    menuBots = Mathf.Min(7, menuBots + 1);

                for (int d = 0; d < 3; d++)
                {
                    Rect r = new Rect(px + 360f + d * 130f, y, 122f, 40f);
                    if (Gui.Button(r, LevelNames[d], botLevel == d ? Gui.Accent : Gui.PanelLight,
                                   16, botLevel == d))
                        botLevel = d;
                }
            }
            // velocidade
            Gui.Text(new Rect(px + 760f, y, 140f, 40f), "Velocidade", 19, Color.white, TextAnchor.MiddleLeft, 1);
            for (int c = 0; c < 3; c++)
            {
                Rect r = new Rect(px + 900f + c * 120f, y, 112f, 40f);
                if (Gui.Button(r, CcNames[c], cc == c ? Arcane : Gui.PanelLight,
                               16, cc == c))
                    cc = c;
            }

            // ---- ação ----
            float by2 = panel.yMax - 86f;
            // fromMenu lets Escape in the garage return here; botLevel and cc were already written
            // directly by their buttons.
            if (Gui.Button(new Rect(panel.x + panel.width / 2f - 200f, by2, 400f, 62f),
                           "ESCOLHER VEÍCULO", Gui.Accent, 24))
            {
                fromMenu = true;
                SavePrefs();
                kind = (Kind)menuMode;
                raceTracks = menuMode == 0 ? Cups[menuCup]
                           : menuMode == 3 ? new int[] { 6 } : new int[] { menuTrack };
                OpenGarage(false);
            }
            if (Gui.Button(new Rect(panel.x + 30f, by2 + 6f, BattleTime, 50f), "SAIR", Gui.PanelLight, 18))
                Exit();

            Gui.Text(new Rect(0, Gui.H - 40f, sw, 24), "Shift acelera  •  A/D vira  •  S freia  •  " +
                     "Espaço: derrapagem (segure virando)  •  E usa item  •  Q olha para trás",
                     15, new Color(1, 1, 1, 0.65f), TextAnchor.MiddleCenter, 1);
        }

        void RebuildMenuTrack()
        {
            // The preview is the battle arena, the first track of the chosen cup, or the chosen
            // track, and it is rebuilt only when it changes.
            int t = menuMode == 3 ? 6 : menuMode == 0 ? Cups[menuCup][0] : menuTrack;
            if (trackId != t) BuildTrack(t);
        }
    }
}
