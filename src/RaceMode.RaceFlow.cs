using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Unity.Netcode;
using Unity.Services.Multiplayer;

namespace SelvaNex
{
    /// <summary>
    /// Corrida: quem chega primeiro vence. Caixinhas dão power-ups; os de impacto miram o
    /// corredor logo à frente. Roda offline contra bots (ou contra o fantasma no contra-relógio)
    /// ou em sala online, onde o anfitrião decide os itens e o fim da corrida.
    /// </summary>
    public partial class RaceMode : MonoBehaviour, IHallMode
    {
        // Entrega o efeito ao corredor atingido: fantoche (de outro dono) recebe pelo wire,
        // corredor local aplica direto (e o anfitrião avisa a sala).
        private void DeliverEffect(Runner v, int eff, float dur)
        {
            // A puppet belongs to another machine, so the hit is only sent (flag false) and shown
            // here; its owner applies it.
            if (v.puppet) { NetSendHit(v.seat, eff, dur, false); EffectVisual(v, eff); return; }
            ApplyEffect(v, eff, dur);
            // After applying the hit to a runner simulated here (its own or a bot), the host
            // broadcasts it with the flag true so other machines can show it.
            if (NetHost) NetSendHit(v.seat, eff, dur, true);
        }

        // Aplica o efeito; o escudo absorve o golpe.
        private void ApplyEffect(Runner r, int eff, float dur)
        {
            if (r == null || r.go == null) return;
            // An active shield eats the whole hit of any kind: the shield pops and there is no
            // visual and no timer change.
            if (r.shieldT > 0f) { PopShield(r); return; }
            EffectVisual(r, eff);
            switch (eff)
            {
                case 0: // raio - velocidade cai
                    // Mathf.Max keeps the longer of the current and new durations, so a later,
                    // shorter hit never cuts an effect short. The stun is at least 0.3 s, and any
                    // boost or speed timer is cancelled.
                    r.slowT = Mathf.Max(r.slowT, dur); r.stunT = Mathf.Max(r.stunT, 0.3f); r.boostT = 0f; r.speedT = 0f;
                    if (r == me) { Toast("ATINGIDO PELO RAIO!", ItemColors[2], 1.2f); Fx.Flash(new Color(1f, 1f, 0.7f), 0.35f); }
                    break;
                case 1: // orbe de gelo - congela
                    r.freezeT = Mathf.Max(r.freezeT, dur); r.boostT = 0f; r.speedT = 0f;
                    if (r == me) { Toast("CONGELADO!", ItemColors[4], 1.2f); Sfx.Play(Snd.Shatter, 0.5f, 0.8f); }
                    break;
                default: // geleia - derrapa um pouco
                    // The jelly keeps the longer slip time and cuts hv to 60% at once, for example
                    // 10 down to 6.
                    r.slipT = Mathf.Max(r.slipT, dur); r.hv *= 0.6f;
                    if (r == me) { Toast("ESCORREGOU NA GELEIA!", ItemColors[3], 1.1f); Sfx.Play(Snd.Glug, 0.6f, 1.2f); }
                    break;
            }
        }

        // Visual/som do efeito, local e só de perto.
        private void EffectVisual(Runner r, int eff)
        {
            // The Near check at 70 units skips particles and sound for distant hits; the gameplay
            // effect is applied elsewhere regardless.
            if (r == null || r.go == null || !Near(r.Pos, 70f)) return;
            Vector3 p = r.Pos;
            if (eff == 0)
            {
                Fx.Lightning(p + Vector3.up * 14f, p + Vector3.up, new Color(1f, 0.95f, 0.5f), BufferTime, 8, 0.25f);
                // The zap sound plays only for the local player or within 20 units, which is
                // tighter than the 70-unit visual range.
                if (r == me || Near(p, 20f)) Sfx.Play(Snd.Zap, 0.5f, 1.1f);
            }
            else if (eff == 1)
                Fx.Burst(p + Vector3.up, ItemColors[4], 18, 6f, 0.16f, 0.6f, 6f, 0.6f);
            else
                Fx.Burst(p + Vector3.up * 0.3f, ItemColors[3], 12, 4f, 0.15f, 0.5f, 10f, 0.6f);
        }

        // ----- itens mid-race ------------------------------------------------------
        // Geleia fica presa no chão; no máximo 12 na pista, a mais antiga some.
        private void HostDropTrap(int owner, Vector3 p)
        {
            // At 12 or more traps the entry at index 0 is removed. Traps are only ever appended,
            // so this is the oldest one, and the host tells the room it is gone.
            if (traps.Count >= 12) { int del = traps[0].id; RemoveTrap(del); if (NetHost) NetSendTrapGone(del); }
            Vector3 g = GroundUnder(p);
            // Pre-increment makes each new id one above the last, so ids from this machine never
            // repeat within a session of trapSeq.
            int id = ++trapSeq;
            AddTrap(id, owner, g, RaceT);
            if (NetHost) NetSendTrap(id, owner, g, RaceT);
        }

        // Ponto de mundo colado no chão (raio de sonda); se não acha o chão, mantém o original.
        private Vector3 GroundUnder(Vector3 p)
        {
            // The ray starts 1.5 units above p and goes 6 down, so ground up to 4.5 units below p
            // is found. Otherwise p is returned unchanged.
            if (RayWorld(p + Vector3.up * 1.5f, Vector3.down, 6f, out RaycastHit h))
                return h.point + Vector3.up * NetRate;
            return p;
        }

        // Cria a geleia (id repetido é ignorado), tanto no anfitrião quanto ao chegar pelo wire.
        private void AddTrap(int id, int owner, Vector3 p, float born)
        {
            // A duplicate id returns before any mesh is built, so a trap arriving twice over the
            // wire shows only once.
            foreach (var x in traps) if (x.id == id) return;
            var m = new WorldGen.MB();
            Color c = ItemColors[3];
            AddBox(m, new Vector3(0, 0.08f, 0), new Vector3(1.5f, 0.16f, 1.3f), Quaternion.identity, c); // poça
            AddBox(m, new Vector3(0.2f, 0.2f, InterpDelay), new Vector3(0.8f, 0.2f, 0.7f), Quaternion.Euler(0, OrbSpeed, 0), A1(c * 1.15f)); // bolha
            AddBox(m, new Vector3(-0.35f, 0.3f, -0.2f), new Vector3(0.22f, 0.22f, 0.22f), Quaternion.identity, Color.white); // brilho
            // The yaw is random on each machine and is not sent, so the same trap may face a
            // different way for each player.
            var t = DynObj("Geleia", p, Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 360f), 0f), m);
            traps.Add(new Trap { id = id, owner = owner, p = p, born = born, t = t });
            if (Near(p, 40f)) Sfx.Play(Snd.Glug, 0.35f, 0.9f);
        }

        /// <summary>
        /// Destroys the visual and drops every list entry with this id. It iterates backwards so
        /// RemoveAt never skips an element, and an unknown id does nothing.
        /// </summary>
        private void RemoveTrap(int id)
        {
            for (int i = traps.Count - 1; i >= 0; i--) if (traps[i].id == id) { if (traps[i].t != null) Destroy(traps[i].t.gameObject); traps.RemoveAt(i); }
        }

        // Orbe de gelo: mira o corredor que está na frente de quem soltou.
        private void HostLaunchOrb(int owner, Vector3 p, Vector3 dir)
        {
            Runner o = BySeat(owner);
            // The target is whoever sits just ahead of the owner in the last computed order. It is
            // -1 when the owner seat is unknown, is leading, or the runner ahead has already
            // finished.
            Runner tgt = o != null ? RunnerAhead(o) : null;
            int id = ++orbSeq;
            // The launch velocity is the Flat(dir) direction scaled to OrbSpeed; a zero direction
            // gives a zero velocity.
            Vector3 v = Flat(dir).normalized * OrbSpeed;
            AddOrb(id, owner, tgt != null ? tgt.seat : -1, p, v, RaceT);
            if (NetHost) NetSendOrb(id, owner, tgt != null ? tgt.seat : -1, p, v, RaceT);
        }

        /// <summary>
        /// Mirrors AddTrap: a repeated id is ignored, otherwise the two-cube mesh is built and the
        /// orb record is stored with its target seat and birth time.
        /// </summary>
        private void AddOrb(int id, int owner, int target, Vector3 p, Vector3 v, float born)
        {
            foreach (var x in orbs) if (x.id == id) return;
            var m = new WorldGen.MB();
            Color c = ItemColors[4];
            AddBox(m, Vector3.zero, Vector3.one * 0.55f, Quaternion.identity, c); // cubo de gelo
            AddBox(m, Vector3.zero, Vector3.one * 0.55f, Quaternion.Euler(45f, 45f, 0f), Color.white); // brilho
            var t = DynObj("Orbe", p, Quaternion.identity, m);
            orbs.Add(new IceOrb { id = id, owner = owner, target = target, p = p, v = v, born = born, t = t });
            if (Near(p, 40f)) Sfx.Play(Snd.Bolt, 0.45f, 1.5f);
        }

        /// <summary>
        /// Same backward removal by id as RemoveTrap.
        /// </summary>
        private void RemoveOrb(int id)
        {
            for (int i = orbs.Count - 1; i >= 0; i--) if (orbs[i].id == id) { if (orbs[i].t != null) Destroy(orbs[i].t.gameObject); orbs.RemoveAt(i); }
        }

        // Orbe: acerta quem cruzar seu raio; se ninguém for pego por vários segundos, evapora.
        private void UpdateOrbs(float dt, float t)
        {
            // The loop runs backwards because an orb may be removed from orbs inside it.
            for (int i = orbs.Count - 1; i >= 0; i--)
            {
                var o = orbs[i];
                // homing leve: vira de leve pro alvo vivo (suaviza a trajetória)
                Runner tr = o.target >= 0 ? BySeat(o.target) : null;
                // Homing runs only while the target still has an object and has not finished;
                // otherwise the orb keeps flying straight.
                if (tr != null && tr.go != null && !tr.finished)
                {
                    Vector3 to = tr.Pos + Vector3.up - o.p;
                    if (to.sqrMagnitude > 0.01f)
                        o.v = Vector3.RotateTowards(o.v, to.normalized * OrbSpeed, 4.5f * dt, 40f * dt);
                }
                o.p += o.v * dt;
                if (o.t != null) { o.t.position = o.p; o.t.rotation = Quaternion.Euler(t * 300f, t * 200f, 0f); }
                o.trailT -= dt;
                if (o.trailT <= 0f && Near(o.p, 60f)) { o.trailT = NetRate; Fx.Burst(o.p, ItemColors[4], 2, 1.5f, InterpDelay, 0.3f, 0f, 0.6f); }
                // Lifetime is measured in race time from born: after 4.5 s the orb expires.
                bool gone = t - o.born > 4.5f;
                // Offline and on the host, this machine decides hits and expiry; a client only
                // moves the orb and waits for the host's removal message.
                if (!NetClient)
                {
                    Runner hit = null;
                    for (int j = 0; j < runners.Count; j++)
                    {
                        var r = runners[j];
                        // 1.3225 is 1.15 squared, so comparing squared distances avoids a square
                        // root. The owner is never hit by its own orb, and the first match in
                        // runners order wins.
                        if (r.seat != o.owner && !r.finished && r.go != null && (r.Pos + Vector3.up - o.p).sqrMagnitude < 1.3225f) { hit = r; break; } // raio ~1.15
                    }
                    if (hit != null || gone)
                    {
                        // The orb is removed and the removal broadcast before the freeze is
                        // delivered, so one orb can never hit twice.
                        int id = o.id; RemoveOrb(id); if (NetHost) NetSendOrbGone(id);
                        if (hit != null) DeliverEffect(hit, 1, 1.6f);
                    }
                }
                else if (t - o.born > 6f) RemoveOrb(o.id); // margem pro aviso do anfitrião chegar
            }
        }

        // ----- ícones dos itens -----------------------------------------------------
        // Desenho 2D do ícone (X = pixel aceso, de cima pra baixo), feito uma vez por tipo.
        private static UnityEngine.Texture2D ItemIcon(int k)
        {
            // Only kinds 0 to 6 have art; anything else yields null.
            if (k < 0 || k >= 7) return null;
            // Textures are cached in the static itemTex, so each kind is rasterised once per run.
            if (itemTex[k] != null) return itemTex[k];
            var rows = ItemArt[k];
            int h = rows.Length, w = 0;
            foreach (var r in rows) w = Mathf.Max(w, r.Length);
            // The side is the larger of width and height plus 2. For example, 7-wide, 5-tall art
            // gives a 9×9 texture with ox = 1, oy = 2.
            int size = Mathf.Max(w, h) + 2; // borda de 1 pixel em volta
            var t = new Texture2D(size, size, TextureFormat.RGBA32, false);
            t.filterMode = FilterMode.Point;
            t.wrapMode = TextureWrapMode.Clamp;
            // HideAndDontSave keeps the texture out of scene saves and scene unloads, so the
            // static cache stays valid.
            t.hideFlags = HideFlags.HideAndDontSave;
            var px = new Color[size * size];
            int ox = (size - w) / 2, oy = (size - h) / 2;
            // Unity's SetPixels row 0 is the bottom, so art row y lands in texture row
            // size-1-(y+oy). With size 9 and oy 2, art row 0 goes to texture row 6.
            for (int y = 0; y < h; y++)
                for (int x = 0; x < rows[y].Length; x++)
                    if (rows[y][x] == 'X') px[(size - 1 - (y + oy)) * size + x + ox] = Color.white; // linha 0 de cima
            t.SetPixels(px);
            t.Apply();
            itemTex[k] = t;
            return t;
        }

        // ----- estado geral ---------------------------------------------------------
        public static bool Available { get { return Released || Application.isEditor; } }
        /// <summary>
        /// True only while the static instance exists and has entered the mode.
        /// </summary>
        public static bool Active { get { return I != null && I.running; } }

        // tempo de corrida: negativo durante a contagem, zero na largada.
        private float RaceT { get { return (float)(Now - goAt); } }
        /// <summary>
        /// Offline, this is simClock, which only advances when unpaused. Online, it is the shared
        /// clock, so every machine computes the same RaceT.
        /// </summary>
        private double Now { get { return NetOn ? NetNow : simClock; } }
        private bool Counting { get { return st == St.Race && RaceT < 0f; } }
        /// <summary>
        /// Pausing blocks control only offline; online the race keeps running under the pause menu.
        /// </summary>
        private bool CanControl { get { return st == St.Race && !raceOver && RaceT >= 0f && (!paused || NetOn); } }

        private void Awake()
        {
            // Registers the static instance used by Active and by callers that reach the mode
            // through I.
            I = this;
            useGUILayout = false;
        }

        private void OnDestroy()
        {
            NetShutdown(true);
            if (I == this) I = null;
        }

        public void Enter(Camera c)
        {
            // Falls back to the main camera when none is passed in.
            cam = c != null ? c : Camera.main;
            running = true;
            st = St.Menu;
            paused = false;
            MatchManager.I?.Abort();
            LoadPrefs();
            // The arena and storm are hidden during the race; ExitCore turns them back on.
            if (ArenaBuilder.I != null) ArenaBuilder.I.gameObject.SetActive(false);
            if (Storm.I != null) Storm.I.gameObject.SetActive(false);
            Background.I?.SetWorldMode(true);
            // A new root object is made on each Enter; ExitCore destroys it.
            root = new GameObject("RaceMode").transform;
            BeginRaceCamera();
            BuildTrack(MenuTrackId);
            MenuCamera(true);
            Sfx.PlayMusic(Music.Race);
        }

        public void Exit()
        {
            if (!running) return;
            // In the hall, leaving goes through HallFinish (passing !NetOn) instead of ExitCore
            // and onExit.
            if (hallMode) { HallFinish(!NetOn); return; }
            ExitCore();
            onExit?.Invoke();
        }

        private void ExitCore()
        {
            // The running guard makes a second teardown do nothing.
            if (!running) return;
            // The network goes down first, then the runners and items, then the track, and finally
            // the world objects hidden by Enter are restored.
            NetShutdown(true);
            ClearRace();
            DestroyTrack();
            if (root != null) Destroy(root.gameObject);
            root = null;
            running = false;
            paused = false;
            EndRaceCamera();
            if (ArenaBuilder.I != null) ArenaBuilder.I.gameObject.SetActive(true);
            if (Storm.I != null) Storm.I.gameObject.SetActive(true);
            Background.I?.SetWorldMode(false);
        }

        private void LoadPrefs()
        {
            // Saved values are clamped to valid ranges: character 0..CharCount-1, track -1..2
            // (where -1 means random), bots 0..7, level 0..2.
            selChar = Mathf.Clamp(PlayerPrefs.GetInt(PrefChar, 0), 0, CharCount - 1);
            selTrack = Mathf.Clamp(PlayerPrefs.GetInt(PrefTrack, -1), -1, 2);
            botCount = Mathf.Clamp(PlayerPrefs.GetInt(PrefBots, 5), 0, 7);
            botLevel = Mathf.Clamp(PlayerPrefs.GetInt(PrefLevel, 1), 0, 2);
        }

        private void SavePrefs()
        {
            PlayerPrefs.SetInt(PrefChar, selChar);
            PlayerPrefs.SetInt(PrefTrack, selTrack);
            PlayerPrefs.SetInt(PrefBots, botCount);
            PlayerPrefs.SetInt(PrefLevel, botLevel);
            PlayerPrefs.Save();
        }

        // pista do fundo do menu (aleatória mostra a primeira)
        private int MenuTrackId { get { return selTrack < 0 ? 0 : selTrack; } }

        public static float BestTime(int track)
        {
            // The key is PrefBest followed by the track number; -1 means no time has been stored
            // yet.
            return PlayerPrefs.GetFloat(PrefBest + track, -1f);
        }

        // ----- corrida offline --------------------------------------------------------
        private void StartOffline(bool trial, int forceTrack = -1)
        {
            // Outside the hall, the menu choices are saved and items are forced on; in the hall,
            // itemsOn is left as already set.
            if (!hallMode) { SavePrefs(); itemsOn = true; }
            timeTrial = trial;
            // The track comes from forceTrack first, then the saved choice, then a random 0, 1 or
            // 2.
            int track = forceTrack >= 0 ? forceTrack : selTrack >= 0 ? selTrack : rng.Next(3);
            ClearRace();
            BuildTrack(track);
            int bots = trial ? 0 : botCount;
            var lineup = new List<SeatInfo>();
            // The player always takes seat 0, and bots fill seats 1 to bots, each with a random
            // character and a skill jittered by level.
            lineup.Add(new SeatInfo { seat = 0, name = BravanixMode.LoadName(), ch = selChar, owner = 0ul, bot = false });
            for (int i = 0; i < bots; i++)
                lineup.Add(new SeatInfo { seat = i + 1, name = BotName(i), ch = rng.Next(CharCount), bot = true, skill = BotSkill(botLevel, i) });
            // Because simClock restarts at 0 and go is set to 4, RaceT starts at -4 and the
            // countdown lasts four seconds.
            simClock = 0d;
            BeginRace(lineup, simClock + 4d, true);
            // The ghost loads after BeginRace because BeginRace resets ghostPlay to null.
            if (trial) LoadGhost(track);
        }

        private void BeginRace(List<SeatInfo> lineup, double go, bool iSimBots)
        {
            ClearRunners();
            goAt = go;
            raceOver = false;
            endAt = float.MaxValue;
            newRecord = false;
            // trackId has already been set by BuildTrack, so this reads the record for the track
            // actually raced.
            prevBest = BestTime(trackId);
            paused = false;
            ResetItems();
            ResetHazards();
            ghostRec.Clear();
            ghostRecT = 0f;
            ghostPlay = null;
            me = null;
            foreach (var s in lineup)
            {
                // Online, the player's runner is the non-bot whose owner matches this client.
                // Offline, every non-bot counts.
                bool mine = NetOn ? s.owner == myNetId && !s.bot : !s.bot;
                // Runners that are neither ours nor bots simulated here spawn as puppets, driven
                // by network state.
                bool local = mine || (s.bot && iSimBots);
                Runner r = SpawnRunner(s.seat, s.name, s.ch, mine, s.bot, !local, s.look, true);
                r.owner = s.owner;
                // Each bot gets a lane offset drawn uniformly from [-1, 1).
                if (s.bot) r.ai = new Bot { skill = s.skill, lane = (float)(rng.NextDouble() * 2d - 1d) };
                if (mine) me = r;
            }
            st = St.Race;
            startDecided = false;
            BeginFollowCamera(true);
            Sfx.PlayMusic(Music.Race);
        }

        private void ClearRace()
        {
            ClearRunners();
            ResetItems();
            ClearGhost();
            me = null;
            raceOver = false;
            // Stops every pending Invoke and coroutine on this component, so timers from the last
            // race cannot fire into the next.
            CancelInvoke();
            StopAllCoroutines();
        }

        private void ClearRunners()
        {
            foreach (var r in runners) r.Destroy();
            runners.Clear();
            orderN = 0;
            // Stale entries are nulled so the fixed order array holds no destroyed runners.
            for (int i = 0; i < order.Length; i++) order[i] = null;
        }

        private void BackToMenu()
        {
            ClearRace();
            paused = false;
            st = St.Menu;
            // The track is rebuilt only when the raced track differs from the menu backdrop.
            if (trackId != MenuTrackId) BuildTrack(MenuTrackId);
            MenuCamera(true);
            Sfx.PlayMusic(Music.Race);
        }

        private void Update()
        {
            if (!running) return;
            NetUpdate();
            // Unscaled time ignores Time.timeScale, and the cap at NetRate stops a long hitch from
            // producing one huge simulation step.
            float dt = Mathf.Min(Time.unscaledDeltaTime, NetRate);
            if (st != St.Race && st != St.Results)
            {
                UpdateMenuKeys();
                // Wrapping real time to an hour keeps float precision for track animation in the
                // menu.
                UpdateTrackAnim(Mathf.Repeat((float)Time.realtimeSinceStartupAsDouble, 3600f), dt);
                UpdateFollowCamera(dt);
                HoldAtmosphere(MenuFocus);
                return;
            }
            if (st == St.Race && InputUtil.KeyDown(AVKey.Escape)) paused = !paused;
            if (!NetOn && !paused) simClock += dt;
            float t = RaceT;
            // sdt is zero only when paused offline, which freezes every step below while the
            // camera still moves.
            float sdt = paused && !NetOn ? 0f : dt; // online a simulação não pausa
            UpdateTrackAnim(t, sdt);
            if (sdt > 0f)
            {
                // Flushes pending transform changes so physics queries during this frame see
                // current positions.
                Physics.SyncTransforms();
                UpdateCountdownInput(t);
                for (int i = 0; i < runners.Count; i++)
                {
                    var r = runners[i];
                    if (r.puppet) UpdatePuppet(r);
                    else
                    {
                        // A local runner that is neither the player nor a bot is simulated with
                        // empty input.
                        RIn inp = default(RIn);
                        if (r == me) inp = ReadInput(r);
                        else if (r.ai != null) inp = BotThink(r, t, sdt);
                        Sim(r, inp, sdt, t);
                    }
                }
                // All runners move before any is animated, so animation sees this frame's final
                // positions.
                for (int i = 0; i < runners.Count; i++) Animate(runners[i], sdt, t);
                // Items run before UpdatePlaces, so RunnerAhead in item launches uses the previous
                // frame's order.
                UpdateItems(sdt, t);
                UpdateTiles(t, sdt);
                UpdatePlaces();
                if (timeTrial) { RecordGhost(t); PlayGhost(t); }
                // Offline, this machine ends the race; online, only the host does, and clients
                // wait to hear from it.
                if (!NetOn) UpdateRaceEndOffline(t);
                else if (NetHost) HostUpdateRaceEnd(t);
            }
            // The camera and atmosphere use the real dt, so they keep updating while paused.
            UpdateFollowCamera(dt);
            HoldAtmosphere(me != null ? me.Pos : startPos);
        }

        // ----- colocações -------------------------------------------------------------
        // Ordena os corredores (inserção, poucos corredores) e grava a posição de cada um.
        private void UpdatePlaces()
        {
            orderN = 0;
            // At most order.Length runners are ranked; any extra are left out of placings.
            for (int i = 0; i < runners.Count && orderN < order.Length; i++) order[orderN++] = runners[i];
            for (int i = 1; i < orderN; i++)
            {
                Runner r = order[i];
                int j = i - 1;
                // Insertion sort with the strict Ahead test is stable, so tied runners keep their
                // runners-list order.
                for (; j >= 0 && Ahead(r, order[j]); j--) order[j + 1] = order[j];
                order[j + 1] = r;
            }
            // Places are 1-based: order[0] is 1st.
            for (int i = 0; i < orderN; i++) order[i].place = i + 1;
        }

        // quem chegou fica à frente (pelo tempo); senão vale o progresso na pista.
        private static bool Ahead(Runner a, Runner b)
        {
            // Any finisher ranks ahead of any non-finisher. For example, a finished runner with
            // progress 2.0 beats an unfinished one at 3.5.
            if (a.finished != b.finished) return a.finished;
            // Between finishers the lower time wins; between runners still racing, greater
            // progress wins.
            if (a.finished) return a.finishTime < b.finishTime;
            return a.progress > b.progress;
        }

        private Runner Leader { get { return orderN > 0 ? order[0] : null; } }

        // corredor imediatamente à frente (null se for o líder ou se o da frente já chegou).
        private Runner RunnerAhead(Runner r)
        {
            // The loop starts at index 1 because the leader has nobody ahead of it.
            for (int i = 1; i < orderN; i++)
                if (order[i] == r) return order[i - 1].finished ? null : order[i - 1];
            return null;
        }

        // ----- chegada ----------------------------------------------------------------
        private void OnFinished(Runner r, float time)
        {
            // Repeated finish calls are ignored, so the time and effects apply once.
            if (r.finished) return;
            r.finished = true;
            r.finishTime = time;
            r.boostT = 0f;
            // The first finisher starts the final countdown: the race ends FinalCountdown seconds
            // later. Time trials have no such limit.
            if (endAt == float.MaxValue && !timeTrial) endAt = time + FinalCountdown;
            if (r == me)
            {
                Sfx.Play(Snd.Victory, 0.8f, 1f, 0f);
                Fx.Burst(r.Pos + Vector3.up * 1.2f, Gui.Accent, 40, 9f, 0.16f, 1.1f, 10f, 0.6f);
                prevBest = BestTime(trackId);
                // A record is set when none exists (-1) or the time is faster, and a time-trial
                // ghost is saved only together with a new record.
                if (prevBest < 0f || time < prevBest)
                {
                    newRecord = true;
                    PlayerPrefs.SetFloat(PrefBest + trackId, time);
                    PlayerPrefs.Save();
                    if (timeTrial) SaveGhost(trackId);
                }
                // The place shown comes from the last UpdatePlaces, before this finish is
                // re-sorted.
                Toast(r.place == 1 ? "VOCÊ VENCEU!" : "CHEGOU EM " + r.place + "º!", Gui.Accent, BoxRespawn);
                return;
            }
            Sfx.Play(Snd.Cheer, 0.35f, 1.1f);
        }

        private void UpdateRaceEndOffline(float t)
        {
            if (raceOver) return;
            bool all = true;
            foreach (var r in runners) if (!r.finished) { all = false; break; }
            // The race ends when everyone has finished, when the player finishes a time trial, or
            // when the endAt deadline passes.
            if (all || (me != null && me.finished && timeTrial) || t >= endAt) EndRace();
        }

        private void EndRace()
        {
            if (raceOver) return;
            raceOver = true;
            // A final re-sort fixes the places shown on the results screen.
            UpdatePlaces();
            resultsAt = Time.unscaledTime;
            st = St.Results;
            paused = false;
            Sfx.Play(Snd.Gong, 0.6f, 1.1f, 0f);
        }

        // ----- largada ------------------------------------------------------------------
        // Espaço ou "pra frente" na hora do GO dá o impulso de largada; cedo demais queima.
        private void UpdateCountdownInput(float t)
        {
            bool fwd = InputUtil.WASD().y > 0.5f || InputUtil.Pad(0).move.y > 0.6f;
            // The edge is tracked before the early returns, so fwdHeldPrev stays current every
            // frame and a held key never counts as a new press.
            bool fwdDown = fwd && !fwdHeldPrev;
            fwdHeldPrev = fwd;
            if (me == null || startDecided || (NetOn && paused)) return;
            // Past GoodLate the chance is gone and no boost is given.
            if (t > GoodLate) { startDecided = true; return; }
            // Presses before t = -1 are ignored rather than counted as a false start.
            if (t < -1f) return;
            if (!(InputUtil.KeyDown(AVKey.Space) || fwdDown)) return;
            startDecided = true;
            ApplyStart(me, t);
        }

        private void ApplyStart(Runner r, float t)
        {
            bool mine = r == me;
            // Pressing before GoodEarly is a false start: a 0.9 s stun and no dash.
            if (t < GoodEarly)
            {
                r.stunT = 0.9f;
                r.anim = 5;
                if (mine) { Toast("QUEIMOU A LARGADA!", new Color(1f, 0.5f, 0.45f), 1.6f); Sfx.Play(Snd.Counter, 0.6f, 0.8f, 0f); }
                return;
            }
            // A press between PerfectEarly and 0.12 s is perfect, giving a 1.3 dash instead of 0.6
            // and one extra boost charge capped at 3.
            bool perfect = t >= PerfectEarly && t <= 0.12f;
            r.pendingDash = perfect ? 1.3f : 0.6f;
            if (perfect) r.boost = Mathf.Min(3f, r.boost + 1f);
            if (mine)
            {
                Toast(perfect ? "LARGADA PERFEITA!" : "BOA LARGADA!", perfect ? Gui.Accent : new Color(0.6f, 1f, 0.7f), 1.6f);
                Sfx.Play(Snd.Dash, 0.8f, perfect ? 1.25f : 1.05f, 0f);
            }
        }

        private void Toast(string text, Color c, float secs)
        {
            toast = text;
            toastC = c;
            // Toasts use unscaled time, so they time out normally while paused.
            toastStart = Time.unscaledTime;
            toastUntil = toastStart + secs;
        }

        // ----- bots ---------------------------------------------------------------------
        private string BotName(int i)
        {
            // Picks from a window of three names starting at i*5. For example, with 12 names and i
            // = 3 the index is 15..17, which wraps to 3..5.
            return BotNames[(i * 5 + rng.Next(3)) % BotNames.Length];
        }

        // habilidade base por nível (fácil/médio/difícil) com uma variação aleatória.
        private float BotSkill(int level, int i)
        {
            float b;
            switch (level)
            {
                case 0: b = 0.25f; break;
                case 1: b = 0.55f; break;
                default: b = 0.85f; break;
            }
            // Adds up to ±0.125 of jitter and clamps to 0..1. For example, level 1 gives 0.425 to
            // 0.675.
            return Mathf.Clamp01(b + ((float)rng.NextDouble() - 0.5f) * 0.25f);
        }

        // m:ss.cc
        private static string Clock(float s)
        {
            // A negative time, such as a missing record of -1, shows as dashes.
            if (s < 0f) return "--:--.--";
            int m = Mathf.FloorToInt(s / 60f);
            float rest = s - m * 60f;
            int sec = Mathf.FloorToInt(rest);
            // Truncates to centiseconds. For example, 75.678 becomes m = 1, sec = 15, cs = 67,
            // giving "1:15.67".
            int cs = Mathf.Clamp(Mathf.FloorToInt((rest - sec) * 100f), 0, 99);
            return m + ":" + sec.ToString("00") + "." + cs.ToString("00");
        }

        // ----- rede ---------------------------------------------------------------------
        private bool NetOn { get { return netRole != NetRole.Off; } }
        private bool NetHost { get { return netRole == NetRole.Host; } }
        private bool NetClient { get { return netRole == NetRole.Client; } }

        // relógio compartilhado da simulação: no anfitrião é o relógio real do jogo;
        // no cliente é o dele ajustado pro do anfitrião (clockOffset).
        private double NetNow { get { return Time.realtimeSinceStartupAsDouble + (NetHost ? 0.0 : clockOffset); } }

        // Falha de rede: registra, desliga a rede e deixa a mensagem de erro visível no menu.
        private void NetFail(string what, Exception e)
        {
            Debug.LogWarning("[Corrida] " + what + ": " + e);
            // The shown message is cut to 140 characters plus an ellipsis; the full exception
            // still goes to the log.
            string msg = e.Message ?? "";
            if (msg.Length > 140) msg = msg.Substring(0, 140) + "...";
            // No goodbye is sent, because the network may be what failed.
            NetShutdown(false); // solta o que deu pra criar antes de falhar
            netStatus = what + ": " + msg;
        }

        /// <summary>
        /// Empty when there is no session or it has no code.
        /// </summary>
        private string NetCode { get { return session == null ? "" : (session.Code ?? ""); } }

        // Desliga a rede e sai da sessão. Com sayBye o anfitrião avisa a sala antes;
        // migrate: o anfitrião sai do lobby com jogadores, então a sala não é fechada.
        // No hall só solta os ganchos e limpa o estado.
        private void NetShutdown(bool sayBye, bool migrate = false)
        {
            // Nothing to tear down when the network is off and no session is held.
            if (netRole == NetRole.Off && session == null) return;
            // In the hall, only this mode's hooks and state are dropped. The network manager is
            // not shut down and the session is not left.
            if (hallMode) { NetUnhook(); netRole = NetRole.Off; session = null; netDropMsg = null; mates.Clear(); inRace = false; clockSynced = false; bestRtt = 9f; return; }
            bool wasHost = NetHost;
            // A host leaving a lobby, not mid-race, with players joined always leaves in migrate
            // mode, so the room survives without it.
            if (wasHost && st == RaceMode.St.Lobby && !inRace && JoinedCount() > 0) migrate = true;
            // The goodbye carries a text and the migrate flag. It is sent only when handlers are
            // registered and the manager is listening, and a send error is swallowed so teardown
            // continues.
            if (wasHost && sayBye && netHandlers && nm != null && nm.IsListening)
            {
                try { NetSendAll(MBye, RoomService.Build(delegate (BinaryWriter w) { w.Write(migrate ? "O anfitrião saiu." : "O host fechou a sala."); w.Write(migrate); }), NetworkDelivery.ReliableFragmentedSequenced, ulong.MaxValue); }
                catch { }
            }
            // The session is held in a local before the field is cleared, so RoomService.Leave can
            // run last with it.
            var s = session;
            session = null; NetUnhook(); netRole = NetRole.Off; netDropMsg = null; mates.Clear(); netKicks.Clear(); inRace = false;
            autoStartAt = -1f;
            lobbyReady = false;
            clockSynced = false; bestRtt = 9f;
            try { if (nm != null && nm.IsListening) nm.Shutdown(false); }
            catch (Exception e) { Debug.LogWarning("[Corrida] rede: " + e.Message); }
            // Leaving the room comes after the network manager shuts down and is told whether this
            // machine was host.
            if (s != null) RoomService.Leave(s, wasHost, "[Corrida]");
        }

        // A sala acabou (anfitrião saiu ou rede caiu): devolve o jogador à lista de
        // salas abertas com a mensagem de ter saído da sala.
        private void NetLeaveToRooms(string msg)
        {
            // netLeaving blocks a nested call while a leave is in progress; the finally block
            // always clears it.
            if (netLeaving) return; // já voltando
            if (hallMode)
            {
                if (!string.IsNullOrEmpty(msg)) Debug.Log("[Corrida] " + msg);
                HallFinish(false); // volta pro hall
                return;
            }
            netLeaving = true;
            try
            {
                // Captured before NetShutdown, which does not change st, to decide whether race
                // objects need clearing.
                bool wasRacing = st == RaceMode.St.Race || st == RaceMode.St.Results;
                NetShutdown(true); // fecha tudo - lobby/corrida cai junto
                if (wasRacing) { ClearRace(); MenuCamera(true); Sfx.PlayMusic(Music.Race); }
                paused = false;
                st = RaceMode.St.Online; // volta pra lista de salas
                netStatus = msg ?? "";
                roomsT = -999f; // busca as salas de novo agora
            }
            finally { netLeaving = false; }
        }

        private void NetHook()
        {
            // The singleton is fetched lazily and cached in nm; without a manager nothing is
            // hooked.
            if (nm == null) nm = NetworkManager.Singleton;
            if (nm == null) return;
            // In the hall, only disconnects are listened for; NetUnhook removes both delegates,
            // and removing one never added is harmless.
            if (!hallMode) nm.OnClientConnectedCallback += NetOnConnected;
            nm.OnClientDisconnectCallback += NetOnDisconnected;
        }

        private void NetUnhook()
        {
            if (nm == null) return;
            nm.OnClientConnectedCallback -= NetOnConnected;
            nm.OnClientDisconnectCallback -= NetOnDisconnected;
            // Named message handlers are unregistered only when netHandlers marks them as
            // registered, and the flag is reset either way.
            if (netHandlers && nm.CustomMessagingManager != null)
                foreach (var m in NetMsgs) nm.CustomMessagingManager.UnregisterNamedMessageHandler(m);
            netHandlers = false;
        }
    }
}
