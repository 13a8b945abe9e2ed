/*
 * Runs one mini-game round as a phase machine: Guide, countdown, Play, Results, then Off. Begin
 * copies the MgSetup players, sizes the per-index arrays and builds the arena, avatars and camera.
 * Update advances the phase timer, runs PlayTick during Play and Visuals each frame. Finish tears
 * everything down before passing the MgResult to setup.onDone. Only the host changes shared state:
 * Emit applies an MgEv through ApplyEv and queues it for NetUpdate, and guests apply the same
 * events in OnEv. Guests also send their own pose and actions and take snapshots from the host.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Unity.Netcode;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Roda uma rodada de mini-jogo pedida por um modo (Festa, Guerra dos Estandartes, duelos):
    /// monta a arena longe do resto (MgSetup.origin), mostra o guia e espera todos prontos, conta
    /// 3-2-1, joga (movimento, bots, câmera, projéteis, prêmios, quedas), fecha o placar e devolve o
    /// MgResult em onDone. O anfitrião decide tudo e manda eventos (MgEv); online cada um move o
    /// próprio boneco e o anfitrião reparte as posições.
    /// </summary>
    public class MgRunner : MonoBehaviour
    {
        /// <summary>
        /// Single runner: Ensure creates it, Awake adopts the first instance, and OnDestroy clears
        /// it.
        /// </summary>
        public static MgRunner I;
        /// <summary>Pausa de quem chamou (o menu da Festa): a rodada para de contar e ninguém anda.</summary>
        public static bool ExternalPause;
        /// <summary>
        /// TeamColor falls back to this four-colour palette, indexed modulo 4, when the setup
        /// supplies no team colours.
        /// </summary>
        public static readonly Color[] TeamColors = { VoxelFactory.Hex("4aa8ff"), VoxelFactory.Hex("ff5a6a"), VoxelFactory.Hex("5ad86a"), VoxelFactory.Hex("ffd04a") };
        static readonly string[] TeamWords = { "Time Azul", "Time Vermelho", "Time Verde", "Time Amarelo" };

        /// <summary>Ações pedidas pelos jogadores (R.Act).</summary>
        public const int A_Attack = 1, A_Skill = 2, A_Use = 3;
        /// <summary>Projéteis com regra própria nos mini-jogos.</summary>
        public const int P_Bow = MgWeapons.PArrow, P_Pistol = MgWeapons.PBullet, P_Staff = MgWeapons.PFire, P_Slam = MgWeapons.PFire2;
        public const int E_Stun = MatchRoot.E.Stun;

        /// <summary>
        /// Custom named-message names. NetOn registers a handler for each one and NetOff
        /// unregisters every entry of NetMsgs, so a new message needs to be added to both places.
        /// </summary>
        const string MEv = "mg.ev", MSnap = "mg.snap", MAct = "mg.act", MPos = "mg.pos", MRdy = "mg.rdy", MRes = "mg.res";
        static readonly string[] NetMsgs = { MEv, MSnap, MAct, MPos, MRdy, MRes };
        /// <summary>
        /// GuideWait is the guide's auto-start timeout, CountTime the 3-2-1 countdown and
        /// ResultsTime how long results stay up before Finish, all in seconds. Gravity is the
        /// downward acceleration that Move applies.
        /// </summary>
        const float GuideWait = 30f, CountTime = 3f, ResultsTime = 5.5f, Gravity = 28f;

        /// <summary>Centímetros (posições dos eventos).</summary>
        public static int Cm(float v) => Mathf.RoundToInt(v * 100f);
        /// <summary>
        /// Event positions travel as shorts in hundredths, and Emit clamps them to ±32767, so only
        /// coordinates within ±327.67 of the arena origin survive the round trip.
        /// </summary>
        public static Vector3 FromCm(int a, int b, int d) => new Vector3(a / 100f, b / 100f, d / 100f);

        /// <summary>
        /// The runner object is kept across scene loads, so a round is not cut off by a scene
        /// change.
        /// </summary>
        public static MgRunner Ensure()
        {
            if (I != null) return I;
            var go = new GameObject("MgRunner");
            DontDestroyOnLoad(go);
            I = go.AddComponent<MgRunner>();
            return I;
        }

        // ---------------- estado da rodada ----------------
        public MgSetup setup;
        /// <summary>
        /// The game is created in Begin and given a back-reference through game.R, so it can call
        /// the Host* helpers and read the shared lists.
        /// </summary>
        public Minigame game;
        public readonly List<MgPlayer> players = new List<MgPlayer>();
        public readonly List<MgPickup> pickups = new List<MgPickup>();
        public readonly List<MgProj> projs = new List<MgProj>();
        public int teams = 2;
        public Vector3 origin;
        public Transform arenaRoot;
        /// <summary>
        /// Reseeded from the setup seed in Begin, so R01 and RRange repeat the same numbers for the
        /// same seed and the same call order.
        /// </summary>
        public System.Random rng = new System.Random();
        /// <summary>Segundos de jogo valendo; dur é o total.</summary>
        public float clock, dur;
        /// <summary>Cor do que o jogador carrega nas costas (null: sem carga).</summary>
        public Func<MgPlayer, Color> carryColor;

        /// <summary>
        /// Phase values are sent as bytes in Phase events and snapshots, so their order is part of
        /// the message format.
        /// </summary>
        enum Ph { Off, Guide, Count, Play, Results }
        /// <summary>
        /// ph is Off between rounds; Running and every per-frame path check it.
        /// </summary>
        Ph ph = Ph.Off;
        float phT;
        MgResult result;
        MgPlayer me;
        Transform camPivot;
        /// <summary>
        /// Per-player arrays are indexed by MgPlayer.idx and reallocated in Begin to players.Count.
        /// Every lookup relies on idx matching the list position.
        /// </summary>
        bool[] ready = new bool[0];
        /// <summary>
        /// vel is maintained only for players simulated on this machine; netPos and netYaw hold the
        /// latest pose received for the others.
        /// </summary>
        Vector3[] vel = new Vector3[0], netPos = new Vector3[0];
        float[] dashT = new float[0], respawnAt = new float[0], netYaw = new float[0];
        /// <summary>
        /// shoved is a bitmask per dashing player of the players already pushed during the current
        /// dash.
        /// </summary>
        int[] shoved = new int[0];
        /// <summary>
        /// outOrder holds player indices in the order they left through Out events, which the
        /// elimination ranking uses.
        /// </summary>
        readonly List<int> outOrder = new List<int>();
        /// <summary>
        /// Events emitted this frame, waiting for NetUpdate to send them as one batch.
        /// </summary>
        readonly List<MgEv> evOut = new List<MgEv>();
        readonly List<KeyValuePair<string, Color>> feed = new List<KeyValuePair<string, Color>>();
        readonly List<float> feedT = new List<float>();
        readonly Dictionary<int, Transform> projVis = new Dictionary<int, Transform>();
        /// <summary>
        /// pickSeq and projSeq are advanced only on the host, so pickup and projectile ids come
        /// from a single source. sides is the number of distinct sides at the start.
        /// </summary>
        int pickSeq, projSeq, sides;
        float snapT, posT, rdyT;
        /// <summary>
        /// sudden makes the Sudden event's banner and gong play only once per round.
        /// </summary>
        bool netOn, sudden;
        NetworkManager nm;

        public bool Running => ph != Ph.Off;
        public bool Playing => ph == Ph.Play;
        public bool Paused => ExternalPause;
        /// <summary>
        /// With no setup, or offline, this machine is the host and runs all host logic locally.
        /// </summary>
        public bool IsHost => setup == null || !setup.online || setup.host;
        public bool Online => setup != null && setup.online;
        public bool FFA => setup == null || setup.format == MgFormat.FreeForAll;
        public float Left => Mathf.Max(0f, dur - clock);
        /// <summary>O jogador local (null para quem só assiste).</summary>
        public MgPlayer Me => me;

        void Awake() { if (I == null) I = this; }
        /// <summary>
        /// Message handlers are unregistered when the runner dies, so they don't call into a
        /// destroyed object.
        /// </summary>
        void OnDestroy() { if (I == this) { NetOff(); I = null; } }

        // ---------------- começo e fim ----------------
        public void Begin(MgSetup s)
        {
            if (s == null) return;
            // A round still running is torn down without calling its onDone.
            if (Running) Teardown();
            setup = s;
            // A factory in the setup takes precedence; otherwise the registry builds the game by
            // number.
            game = s.make != null ? s.make() : MgRegistry.Make(s.game);
            game.R = this;
            origin = s.origin;
            teams = Mathf.Max(1, s.teams);
            // unchecked lets a large seed wrap instead of throwing. The arena builders below use
            // their own Random(seed) and Random(seed+1), so the layout doesn't depend on how much
            // of rng is used.
            rng = new System.Random(unchecked(s.seed * 31 + 7));
            players.Clear();
            // players holds the same MgPlayer objects as the setup, so the resets below also
            // change the caller's objects.
            players.AddRange(s.players);
            int n = players.Count;
            ready = new bool[n]; vel = new Vector3[n]; netPos = new Vector3[n];
            dashT = new float[n]; respawnAt = new float[n]; netYaw = new float[n]; shoved = new int[n];
            outOrder.Clear(); evOut.Clear(); feed.Clear(); feedT.Clear();
            pickups.Clear(); projs.Clear(); projVis.Clear();
            pickSeq = 0; projSeq = 0; clock = 0f; sudden = false; result = null; carryColor = null;
            me = null;
            for (int i = 0; i < n; i++)
            {
                var p = players[i];
                p.idx = i;
                // In free-for-all, a player keeps a colour of their own. The default white, or any
                // player in team mode, takes the team colour.
                if (p.color == Color.white || !FFA) p.color = TeamColor(p.team);
                p.hp = game.RespawnHp; p.alive = true; p.down = false; p.score = 0; p.kills = 0; p.deaths = 0;
                p.weapon = -1; p.ammo = 0; p.carry = 0; p.ladder = 0; p.anim = 0; p.kb = Vector3.zero; p.vy = 0f;
                p.invulnT = 0f; p.stunT = 0f; p.slowT = 0f; p.botState = 0; p.botTarget = -1;
                // me is the first human whose owner matches the local id; it stays null for a
                // spectator.
                if (!p.bot && me == null && p.owner == s.myId) me = p;
                // Bots count as ready from the start, so the guide waits only for humans.
                if (p.bot) ready[i] = true;
            }
            var sideSet = new HashSet<int>();
            // In free-for-all each player is a side; otherwise each distinct team is. Six players
            // on teams 0 and 1 give sides = 2.
            foreach (var p in players) sideSet.Add(FFA ? p.idx : p.team);
            sides = sideSet.Count;
            // The game's duration is scaled by durScale, floored at 0.1, with a minimum of 10 s.
            // Duration 90 with scale 0.5 gives 45; with scale 0.05 the factor becomes 0.1, giving
            // 9, then 10.
            dur = Mathf.Max(10f, game.Duration * Mathf.Max(0.1f, s.durScale));

            // arena
            arenaRoot = new GameObject("MgArena_" + game.Title).transform;
            arenaRoot.position = origin;
            var a = new MgArena(new System.Random(s.seed), game.Theme) { root = arenaRoot };
            game.Build(a, new System.Random(s.seed + 1));
            a.Bake(arenaRoot, "Arena");
            // SaveLook runs before Atmosphere, and Teardown pairs it with RestoreLook.
            MgArena.SaveLook();
            MgArena.Atmosphere(game.Theme, origin);
            foreach (var p in players)
            {
                p.av = new MgAvatar();
                p.av.Build(arenaRoot, p.look ?? CharacterLook.Random(), p.color, p.name);
                p.pos = game.SpawnPos(p);
                p.vis = p.pos; netPos[p.idx] = p.pos;
                // Each player starts facing the arena centre: a spawn at (5,0,0) gives atan2(-5,0)
                // = -90°, facing towards -x.
                p.yaw = Mathf.Atan2(-p.pos.x, -p.pos.z) * Mathf.Rad2Deg;
                p.av.yaw = p.yaw;
                p.av.Place(origin + p.pos);
            }
            camPivot = VoxelFactory.Pivot(arenaRoot, Vector3.zero, "CameraMinijogo");
            SetupCamera();
            Sfx.PlayMusic(game.Music);

            netOn = s.online;
            // NetOn can turn netOn off again when there is no NetworkManager, and the round then
            // runs offline.
            if (netOn) NetOn();
            ph = Ph.Guide; phT = 0f;
            OpenGuide();
        }

        /// <summary>Para a rodada sem resultado (quem chamou já está saindo).</summary>
        public void Abort()
        {
            if (!Running) return;
            Teardown();
        }

        /// <summary>Alguém saiu da sala: o boneco dele vira bot.</summary>
        public void PeerLeft(ulong clientId)
        {
            if (setup == null) return;
            // The player's character stays in the round: it becomes a bot owned by this machine,
            // which the host then drives. It is also marked ready so the guide stops waiting for
            // it.
            setup.peers.Remove(clientId);
            foreach (var p in players)
                if (!p.bot && p.owner == clientId) { p.bot = true; p.owner = setup.myId; if (p.idx < ready.Length) ready[p.idx] = true; }
        }

        void Teardown()
        {
            // Exceptions from the game's Cleanup are logged so the rest of the teardown still
            // runs.
            try { game?.Cleanup(); } catch (Exception e) { Debug.LogException(e); }
            MgGuidePanel.Close();
            NetOff();
            foreach (var p in players) { p.av?.Destroy(); p.av = null; }
            foreach (var pk in pickups) if (pk.tr != null) Destroy(pk.tr.gameObject);
            foreach (var t in projVis.Values) if (t != null) Destroy(t.gameObject);
            pickups.Clear(); projs.Clear(); projVis.Clear();
            if (arenaRoot != null) Destroy(arenaRoot.gameObject);
            arenaRoot = null; camPivot = null;
            MgArena.RestoreLook();
            // ph becomes Off only after everything is destroyed; onDone is not called from here.
            ph = Ph.Off;
            carryColor = null;
        }

        void Finish(MgResult res)
        {
            // onDone is read before Teardown and called after it. If the callback starts a new
            // round with Begin, Teardown has already run and cannot destroy that round.
            var done = setup != null ? setup.onDone : null;
            Teardown();
            try { done?.Invoke(res); } catch (Exception e) { Debug.LogException(e); }
        }

        // ---------------- guia e prontos ----------------
        void OpenGuide()
        {
            var info = new MgGuide.Info
            {
                title = game.Title, how = game.How, goal = game.Goal, accent = game.Accent,
                format = setup.formatText ?? (FFA ? "TODOS CONTRA TODOS" : "POR TIMES"),
                hints = game.Hints ?? new MgHint[0], tips = game.Tips ?? new MgTip[0],
            };
            // The panel polls these delegates: the time left until auto-start, whether me is
            // ready, whether the ready button is allowed (me present, not ready, not paused), the
            // click action, whether the guide phase lasts and the pause state.
            MgGuidePanel.Open(info, GuideChips, () => Mathf.Max(0f, GuideWait - phT),
                () => me != null && ready[me.idx], () => me != null && !ready[me.idx] && !Paused,
                ReadyMe, () => ph == Ph.Guide, () => Paused, !FFA);
        }

        void GuideChips(List<MgGuide.Chip> l)
        {
            // The chip list is rebuilt from players on each poll, so ready flags from snapshots
            // appear at once.
            foreach (var p in players)
                l.Add(new MgGuide.Chip { name = p.name, color = p.color, bot = p.bot, me = p == me, ready = ready[p.idx], team = p.team });
        }

        void ReadyMe()
        {
            // Marking ready happens once, only during the guide, and only for a local player.
            if (ph != Ph.Guide || me == null || ready[me.idx]) return;
            ready[me.idx] = true;
            Sfx.Play(Snd.Click, 0.6f, 1.2f);
            // A guest tells the host with MRdy. The host's own flag reaches guests in its
            // snapshots.
            if (netOn && !IsHost) NetToHost(MRdy, RoomService.Build(w => w.Write((byte)me.idx)));
        }

        // ---------------- quadro a quadro ----------------
        void Update()
        {
            if (!Running) return;
            float dt = Time.deltaTime;
            // Unscaled time keeps the network send timers running even if the time scale changes.
            if (netOn) NetUpdate(Time.unscaledDeltaTime);
            if (!Running) return;
            // phT stops while paused, so the guide timeout and the countdown wait too.
            if (!Paused) phT += dt;
            switch (ph)
            {
                case Ph.Guide:
                    if (IsHost && !Paused)
                    {
                        bool all = true;
                        // Offline only me has to be ready; online every human does.
                        foreach (var p in players) if (!p.bot && !ready[p.idx] && (netOn || p == me)) all = false;
                        // The guide ends once everyone is ready and at least 0.6 s have passed, or
                        // at GuideWait. The change is sent as a Phase event so guests switch
                        // through the same ApplyEv path.
                        if ((all && phT > 0.6f) || phT >= GuideWait) Emit(MatchRoot.E.Phase, (int)Ph.Count, 0, 0, 0, 0, 0);
                    }
                    break;
                case Ph.Count:
                    // dur travels in milliseconds in c, so guests adopt the host's duration in
                    // SetPhase.
                    if (IsHost && !Paused && phT >= CountTime) Emit(MatchRoot.E.Phase, (int)Ph.Play, 0, 0, 0, 0, Mathf.RoundToInt(dur * 1000f));
                    break;
                case Ph.Play:
                    if (!Paused) PlayTick(dt);
                    break;
                case Ph.Results:
                    // Each machine finishes on its own timer once the results phase has run
                    // ResultsTime.
                    if (phT >= ResultsTime) { Finish(result); return; }
                    break;
            }
            // Finish may have torn the round down above, so Visuals runs only while a round is
            // still running.
            if (Running) Visuals(dt);
        }

        void PlayTick(float dt)
        {
            // Guests also advance clock, and OnSnap then overwrites it with the host's value.
            clock += dt;
            // entrada de quem é controlado aqui
            foreach (var p in players)
            {
                // A machine simulates only its own player and, on the host, the bots. Everyone
                // else follows netPos below.
                if (!Controlled(p)) continue;
                var inp = new MgInput();
                // Bots get input only on the host and only while active. They still pass through
                // Move, which stops them when inactive.
                if (p.bot) { if (IsHost && p.Active) game.Bot(p, dt, ref inp); }
                else ReadInput(p, ref inp);
                // With no aim given, the aim point is 2 units ahead along the current facing.
                if (!inp.hasAim) { inp.aim = p.pos + Quaternion.Euler(0f, p.yaw, 0f) * Vector3.forward * 2f; }
                Move(p, inp, dt);
                // The act and skill cooldowns count down only for locally controlled players. The
                // dash and host cooldowns count down for everyone in the next loop.
                p.actCd -= dt; p.skillCd -= dt;
                if (p.Active && p.stunT <= 0f) game.LocalAct(p, ref inp, dt);
            }
            // todos: relógios do corpo
            foreach (var p in players)
            {
                p.dashCd -= dt; p.hostActCd -= dt; p.hostSkillCd -= dt;
                p.invulnT = Mathf.Max(0f, p.invulnT - dt); p.stunT = Mathf.Max(0f, p.stunT - dt); p.slowT = Mathf.Max(0f, p.slowT - dt);
                // Remote players ease towards their last network pose by 1 − e^(−14·dt), about 21%
                // of the gap per frame at 60 fps.
                if (!Controlled(p)) { p.pos = Vector3.Lerp(p.pos, netPos[p.idx], 1f - Mathf.Exp(-dt * 14f)); p.yaw = Mathf.LerpAngle(p.yaw, netYaw[p.idx], 1f - Mathf.Exp(-dt * 14f)); }
            }
            MoveProjectiles(dt);
            game.Tick(dt);
            // Guests stop here, as does the host if game.Tick ended the play phase.
            if (!IsHost || ph != Ph.Play) return;
            // só o anfitrião: quedas, prêmios, volta à vida, regras e fim
            foreach (var p in players)
            {
                if (p.Active && p.pos.y < game.FallY) game.HostFell(p);
                // A downed player comes back once clock reaches the respawnAt time set by the Down
                // event.
                if (p.alive && p.down && clock >= respawnAt[p.idx]) HostRespawn(p);
                if (!p.Active) continue;
                HostShove(p);
                foreach (var pk in pickups)
                {
                    if (!pk.live) continue;
                    Vector3 d = pk.pos - p.pos; d.y = 0f;
                    // A pickup is taken within 1.2 horizontally and 2 vertically, if the game's
                    // HostPickup accepts it. break limits each player to one pickup per tick.
                    if (d.sqrMagnitude < 1.2f * 1.2f && Mathf.Abs(pk.pos.y - p.pos.y) < 2f && game.HostPickup(p, pk.kind))
                    { Emit(MatchRoot.E.Take, p.idx, 0, 0, 0, 0, pk.id); break; }
                }
            }
            game.HostTick(dt);
            // HostTick may itself have ended the round.
            if (ph != Ph.Play) return;
            // The round ends on time, on the game's own end rule, or in an elimination game when
            // one side or none is left. sides > 1 stops a single-side round from ending on its
            // first tick.
            if (clock >= dur || game.HostOver() || (game.Elimination && sides > 1 && TeamsAlive() <= 1)) HostFinish();
        }

        bool Controlled(MgPlayer p) => p == me || (p.bot && IsHost);

        void ReadInput(MgPlayer p, ref MgInput i)
        {
            // Remote players and pause give an empty input.
            if (p != me || Paused) return;
            i.move = InputUtil.WASD();
            i.attack = InputUtil.MouseHeld(0) || InputUtil.KeyHeld(AVKey.J);
            i.attackDown = InputUtil.MouseDown(0) || InputUtil.KeyDown(AVKey.J);
            i.skill = InputUtil.MouseHeld(1) || InputUtil.KeyHeld(AVKey.Q);
            i.skillDown = InputUtil.MouseDown(1) || InputUtil.KeyDown(AVKey.Q);
            i.dash = InputUtil.KeyDown(AVKey.Shift);
            i.jump = InputUtil.KeyHeld(AVKey.Space);
            i.jumpDown = InputUtil.KeyDown(AVKey.Space);
            i.use = InputUtil.KeyHeld(AVKey.E);
            i.useDown = InputUtil.KeyDown(AVKey.E);
            if (game.MouseAim && Camera.main != null)
            {
                Ray ray = Camera.main.ScreenPointToRay(InputUtil.MousePos());
                // The mouse ray is intersected with a horizontal plane 1 unit above the player's
                // feet, in world coordinates.
                float h = origin.y + p.pos.y + 1f;
                // Near-horizontal rays are skipped, which avoids dividing by almost zero.
                if (Mathf.Abs(ray.direction.y) > 1e-4f)
                {
                    float t = (h - ray.origin.y) / ray.direction.y;
                    // Only hits in front of the camera count. The aim is stored relative to the
                    // arena, at the player's own height.
                    if (t > 0f) { Vector3 w = ray.origin + ray.direction * t - origin; i.aim = new Vector3(w.x, p.pos.y, w.z); i.hasAim = true; }
                }
            }
        }

        void Move(MgPlayer p, MgInput inp, float dt)
        {
            int k = p.idx;
            // An inactive player keeps their position but loses any velocity built up.
            if (!p.Active) { vel[k] = Vector3.zero; return; }
            float sp = game.MoveSpeed * game.SpeedMul(p) * (p.slowT > 0f ? 0.55f : 1f);
            Vector3 want = new Vector3(inp.move.x, 0f, inp.move.y);
            // The input is normalised only when longer than 1, so partial stick input keeps its
            // smaller speed.
            if (want.sqrMagnitude > 1f) want.Normalize();
            if (p.stunT > 0f) want = Vector3.zero;
            // MoveTowards by Accel*dt gives linear acceleration towards the wanted velocity.
            vel[k] = Vector3.MoveTowards(vel[k], want * sp, game.Accel * dt);
            if (inp.dash && game.AllowDash && p.dashCd <= 0f && p.stunT <= 0f)
            {
                Vector3 dir = want.sqrMagnitude > 0.01f ? want.normalized : Quaternion.Euler(0f, p.yaw, 0f) * Vector3.forward;
                p.dashCd = 1.1f; dashT[k] = 0.22f;
                // A dash goes along the input, or along the facing if there is none, at
                // max(sp,4)*2.6. With sp 6 that is 15.6 for 0.22 s, then the velocity ramps back.
                // The cooldown is 1.1 s.
                vel[k] = dir * Mathf.Max(sp, 4f) * 2.6f;
                Sfx.Play(Snd.Dash, 0.4f, 1.2f);
            }
            // The Dodge bit lasts while dashT is positive; HostShove reads it on the host.
            if (dashT[k] > 0f) { dashT[k] -= dt; p.anim |= AnimBits.Dodge; } else p.anim &= ~AnimBits.Dodge;
            // A jump of 9 up against Gravity 28 peaks at about 81/56 ≈ 1.45 units.
            if (game.AllowJump && inp.jumpDown && p.grounded && p.stunT <= 0f) { p.vy = 9f; p.grounded = false; }

            // Knockback is added to the movement step. Testing each axis separately lets a player
            // blocked on x still slide along z.
            Vector3 step = (game.Assist(p, vel[k]) + p.kb) * dt;
            float r = game.BodyRadius;
            float nx = p.pos.x + step.x;
            if (!Blocked(nx, p.pos.z, r, step.x, 0f, p)) p.pos.x = nx;
            float nz = p.pos.z + step.z;
            if (!Blocked(p.pos.x, nz, r, 0f, step.z, p)) p.pos.z = nz;
            // Knockback decays towards zero at 26 units per second.
            p.kb = Vector3.MoveTowards(p.kb, Vector3.zero, 26f * dt);

            float g = game.Ground(p.pos.x, p.pos.z);
            // Ground that is negative infinity or NaN marks a hole, where there is nothing to land
            // on.
            bool hole = float.IsNegativeInfinity(g) || float.IsNaN(g);
            if (hole || p.pos.y > g + 0.01f || p.vy > 0f)
            {
                p.vy -= Gravity * dt;
                p.pos.y += p.vy * dt;
                p.grounded = false;
                // Landing snaps to the ground only within 1 unit below it. A player who has
                // already dropped deeper keeps falling instead of popping back up.
                if (!hole && p.pos.y <= g && p.pos.y > g - 1f) { p.pos.y = g; p.vy = 0f; p.grounded = true; p.av?.Land(); }
            }
            else { p.pos.y = g; p.vy = 0f; p.grounded = true; }
            // Over a hole the bounds clamp is skipped, so a falling player can leave the arena
            // square.
            if (!hole)
            {
                float b = game.Bounds;
                p.pos.x = Mathf.Clamp(p.pos.x, -b, b); p.pos.z = Mathf.Clamp(p.pos.z, -b, b);
            }
            if (p.grounded) p.anim &= ~AnimBits.Air; else p.anim |= AnimBits.Air;

            // With mouse aim the player faces the aim point; otherwise they face the move
            // direction. Turning is limited to 900° per second.
            Vector3 face = game.MouseAim && inp.hasAim ? inp.aim - p.pos : want;
            face.y = 0f;
            if (face.sqrMagnitude > 0.01f) p.yaw = Mathf.MoveTowardsAngle(p.yaw, Mathf.Atan2(face.x, face.z) * Mathf.Rad2Deg, 900f * dt);
        }

        bool Blocked(float x, float z, float r, float sx, float sz, MgPlayer p)
        {
            if (game.Solid(x, z, p)) return true;
            if (r <= 0f) return false;
            // Besides the centre, one point r ahead on the moving axis is checked. Moving +x with
            // r 0.4 also tests x + 0.4.
            float ox = sx > 0f ? r : sx < 0f ? -r : 0f, oz = sz > 0f ? r : sz < 0f ? -r : 0f;
            return game.Solid(x + ox, z + oz, p);
        }

        void MoveProjectiles(float dt)
        {
            // The loop runs backwards so RemoveAt doesn't skip the next entry. A projectile ended
            // by a ProjEnd event is removed on the following tick.
            for (int i = projs.Count - 1; i >= 0; i--)
            {
                var pr = projs[i];
                if (!pr.live) { projs.RemoveAt(i); continue; }
                pr.t += dt;
                Vector3 from = pr.pos;
                pr.pos += pr.dir * pr.speed * dt;
                if (projVis.TryGetValue(pr.id, out var tv) && tv != null) tv.position = origin + pr.pos;
                // Every machine moves projectiles for display, but only the host resolves hits.
                if (!IsHost) continue;
                MgPlayer hit = null;
                foreach (var q in players)
                {
                    if (q == pr.owner || q.Mate(pr.owner) || !q.Active || q.invulnT > 0f) continue;
                    // The target point is 1 above the feet, and halving the vertical offset makes
                    // the hit zone twice as tall as it is wide.
                    Vector3 d = q.pos + Vector3.up - pr.pos; d.y *= 0.5f;
                    if (d.sqrMagnitude <= (pr.radius + 0.5f) * (pr.radius + 0.5f)) { hit = q; break; }
                }
                bool wall = game.Solid(pr.pos.x, pr.pos.z, null);
                if (hit != null) game.HostProjHit(pr, hit);
                if (hit != null || wall || pr.t >= pr.life)
                {
                    // A projectile that hit a wall ends at its previous position, outside the
                    // wall. The ProjEnd event then marks it dead and removes its visual on every
                    // machine.
                    game.HostProjEnd(pr, hit != null ? pr.pos : wall ? from : pr.pos, hit);
                    Emit(MatchRoot.E.ProjEnd, 0, 0, 0, 0, 0, pr.id);
                }
            }
        }

        // O impulso empurra quem estiver no caminho (cada um uma vez por impulso).
        void HostShove(MgPlayer p)
        {
            // The mask is reset once the dash ends, so the next dash can push the same players
            // again.
            if ((p.anim & AnimBits.Dodge) == 0) { shoved[p.idx] = 0; return; }
            foreach (var o in players)
            {
                // Victims are tracked as bits of an int, so players with index 32 or higher are
                // never shoved.
                if (o == p || o.Mate(p) || !o.Active || o.invulnT > 0f || o.idx >= 32 || (shoved[p.idx] & (1 << o.idx)) != 0) continue;
                Vector3 d = o.pos - p.pos;
                if (Mathf.Abs(d.y) > 1.2f) continue;
                d.y = 0f;
                if (d.sqrMagnitude > 1.1f * 1.1f) continue;
                shoved[p.idx] |= 1 << o.idx;
                Vector3 dir = d.sqrMagnitude > 0.01f ? d.normalized : Quaternion.Euler(0f, p.yaw, 0f) * Vector3.forward;
                // hpAfter is the victim's current hp, so a shove pushes with 9 of knockback and
                // stuns for 0.2 s without dealing damage.
                HostHit(p, o, o.hp, dir * 9f, 0f, 0.2f);
            }
        }

        void HostRespawn(MgPlayer p)
        {
            Vector3 at = game.SpawnPos(p);
            // The host picks the spawn point, and every machine applies it through the Respawn
            // event.
            Emit(MatchRoot.E.Respawn, p.idx, 0, Cm(at.x), Cm(at.y), Cm(at.z), 0);
        }

        // ---------------- o fim ----------------
        void HostFinish()
        {
            var res = BuildResult();
            // Guests receive the finished result and show it; the host shows the same object.
            if (netOn) NetSendAll(MRes, RoomService.Build(w => WriteResult(w, res)));
            ShowResults(res);
        }

        MgResult BuildResult()
        {
            int n = players.Count;
            var res = new MgResult { format = setup.format, playerRank = new int[n], playerScore = new int[n], teamRank = new int[teams] };
            var pk = new long[n];
            for (int i = 0; i < n; i++) { res.playerScore[i] = players[i].score; pk[i] = PlayerOrderKey(players[i]); }
            if (FFA)
            {
                // A player's rank is the number of players with a strictly higher key, so ties
                // share a place. Keys 50, 30, 30, 10 give ranks 0, 1, 1, 3.
                for (int i = 0; i < n; i++) { int r = 0; for (int j = 0; j < n; j++) if (pk[j] > pk[i]) r++; res.playerRank[i] = r; }
                for (int t = 0; t < teams; t++)
                {
                    int best = n;
                    // In free-for-all a team ranks as its best member. A team with no players
                    // keeps rank n.
                    foreach (var p in players) if (p.team == t) best = Mathf.Min(best, res.playerRank[p.idx]);
                    res.teamRank[t] = best;
                }
            }
            else
            {
                var tk = new long[teams];
                for (int t = 0; t < teams; t++) tk[t] = TeamOrderKey(t);
                // In team mode teams are ranked the same way, and each player takes their team's
                // rank. An out-of-range team gets the last place, teams − 1.
                for (int t = 0; t < teams; t++) { int r = 0; for (int u = 0; u < teams; u++) if (tk[u] > tk[t]) r++; res.teamRank[t] = r; }
                for (int i = 0; i < n; i++) { int t = players[i].team; res.playerRank[i] = t >= 0 && t < teams ? res.teamRank[t] : teams - 1; }
            }
            // destaque: o melhor do lado vencedor
            long bestKey = long.MinValue;
            for (int i = 0; i < n; i++)
                if (res.playerRank[i] == 0 && pk[i] > bestKey) { bestKey = pk[i]; res.mvp = i; }
            return res;
        }

        // Eliminação: quem ficou de pé vale mais, depois quem saiu por último; então a chave do jogo.
        long PlayerOrderKey(MgPlayer p)
        {
            long k = game.PlayerKey(p);
            if (!game.Elimination) return k;
            // A survivor scores 10000, and a player who went out scores 1 plus their position in
            // outOrder, so later exits rank higher. Multiplying by 10^6 puts survival ahead of the
            // game key: alive with key 5 gives 10000000005, first out with key 900 gives 1000900.
            long surv = p.alive ? 10000 : 1 + outOrder.IndexOf(p.idx);
            return surv * 1000000L + k;
        }

        long TeamOrderKey(int t)
        {
            long k = game.TeamKey(t);
            if (!game.Elimination) return k;
            int alive = 0, last = 0;
            foreach (var p in players)
                if (p.team == t) { if (p.alive) alive++; else last = Mathf.Max(last, 1 + outOrder.IndexOf(p.idx)); }
            // A team with survivors scores 10000 plus their count; otherwise it scores its latest
            // exit. The team key is added after multiplying by 10^9.
            long surv = alive > 0 ? 10000 + alive : last;
            return surv * 1000000000L + k;
        }

        void ShowResults(MgResult res)
        {
            result = res;
            // Results are entered directly rather than through an event: the host calls this from
            // HostFinish and guests from OnRes.
            ph = Ph.Results; phT = 0f;
            foreach (var p in players)
            {
                if (p.av == null) continue;
                bool win = p.idx < res.playerRank.Length && res.playerRank[p.idx] == 0;
                p.av.SetVisible(true); p.av.pose = win ? MgAvatar.Cheer : MgAvatar.Sad;
            }
            Sfx.Play(Snd.Victory, 0.6f, 1.1f);
        }

        static void WriteResult(BinaryWriter w, MgResult r)
        {
            // The field order here and in ReadResult must match. Ranks and counts are bytes, so
            // ranks above 255 and more than 255 players don't fit, and the MVP is a short.
            w.Write((byte)r.format); w.Write(r.aborted); w.Write((short)r.mvp);
            w.Write((byte)r.playerRank.Length);
            for (int i = 0; i < r.playerRank.Length; i++) { w.Write((byte)r.playerRank[i]); w.Write(r.playerScore[i]); }
            w.Write((byte)r.teamRank.Length);
            for (int i = 0; i < r.teamRank.Length; i++) w.Write((byte)r.teamRank[i]);
        }

        static MgResult ReadResult(BinaryReader r)
        {
            var res = new MgResult { format = (MgFormat)r.ReadByte(), aborted = r.ReadBoolean(), mvp = r.ReadInt16() };
            int n = r.ReadByte();
            res.playerRank = new int[n]; res.playerScore = new int[n];
            for (int i = 0; i < n; i++) { res.playerRank[i] = r.ReadByte(); res.playerScore[i] = r.ReadInt32(); }
            int t = r.ReadByte();
            res.teamRank = new int[t];
            for (int i = 0; i < t; i++) res.teamRank[i] = r.ReadByte();
            return res;
        }

        // ---------------- eventos ----------------
        /// <summary>Evento do anfitrião: aplica aqui e manda para os outros. Fora do anfitrião não faz nada.</summary>
        public void Emit(int t, int p = 0, int q = 0, int a = 0, int b = 0, int d = 0, int c = 0)
        {
            // Guests and a stopped runner ignore Emit, so game code can call it on any machine.
            if (!IsHost || !Running) return;
            // t, p and q are clamped to a byte and a, b, d to a short; only c keeps a full int.
            var e = new MgEv
            {
                t = (byte)Mathf.Clamp(t, 0, 255), p = (byte)Mathf.Clamp(p, 0, 255), q = (byte)Mathf.Clamp(q, 0, 255),
                a = (short)Mathf.Clamp(a, short.MinValue, short.MaxValue), b = (short)Mathf.Clamp(b, short.MinValue, short.MaxValue),
                d = (short)Mathf.Clamp(d, short.MinValue, short.MaxValue), c = c,
            };
            // The host applies the event before queueing it, so it sees the result in the same
            // frame.
            ApplyEv(e);
            if (netOn) evOut.Add(e);
        }

        /// <summary>Emit com uma posição (a, b, d em centímetros).</summary>
        public void EmitAt(int t, int p, int q, Vector3 pos, int c) { Emit(t, p, q, Cm(pos.x), Cm(pos.y), Cm(pos.z), c); }

        void ApplyEv(MgEv e)
        {
            // Event types from E.First upwards belong to the game. For the others, a player index
            // out of range (such as 255 for "nobody") gives a null p.
            if (e.t >= MatchRoot.E.First) { game.Apply(e); return; }
            MgPlayer p = e.p < players.Count ? players[e.p] : null;
            switch (e.t)
            {
                case MatchRoot.E.Phase:
                    SetPhase((Ph)e.p, e.c);
                    break;
                case MatchRoot.E.Respawn:
                    if (p == null) break;
                    // vis is set too, so the avatar appears at once instead of sliding over from
                    // where it fell.
                    p.pos = FromCm(e.a, e.b, e.d); p.vis = p.pos; netPos[p.idx] = p.pos;
                    p.vy = 0f; p.kb = Vector3.zero; vel[p.idx] = Vector3.zero;
                    // Only a downed player is revived, with full respawn hp and 1.5 s of
                    // invulnerability.
                    if (p.down) { p.down = false; p.hp = game.RespawnHp; p.invulnT = 1.5f; }
                    if (p.av != null) { p.av.SetVisible(true); p.av.pose = MgAvatar.Idle; p.av.Place(origin + p.pos); Fx.Burst(origin + p.pos + Vector3.up, p.color, 10, 4f, 0.14f, 0.6f, 14f); }
                    break;
                case MatchRoot.E.Down:
                    if (p == null) break;
                    p.down = true; p.deaths++; p.carry = 0;
                    // c carries the respawn delay in milliseconds. q names the attacker, and only
                    // a different valid player gets the kill and the feed line.
                    respawnAt[p.idx] = clock + e.c / 1000f;
                    if (e.q < players.Count && e.q != p.idx) { players[e.q].kills++; Feed(players[e.q].name + " derrubou " + p.name, players[e.q].color); }
                    if (p.av != null) { Fx.Burst(p.av.root.position + Vector3.up, Color.white, 16, 6f, 0.16f, 0.6f, 14f); p.av.SetVisible(false); }
                    Sfx.Play(Snd.Poof, 0.5f, 1.1f);
                    break;
                case MatchRoot.E.Out:
                    // A player who is already out is ignored, so a repeated Out changes nothing.
                    // Style 1 keeps the avatar visible and plays wind; style 2 bursts in the
                    // player's colour.
                    if (p == null || !p.alive) break;
                    p.alive = false; p.down = false; p.carry = 0;
                    if (!outOrder.Contains(p.idx)) outOrder.Add(p.idx);
                    Feed(p.name + " saiu da rodada", p.color);
                    if (p.av != null)
                    {
                        if (e.q == 2) Fx.Burst(p.av.root.position + Vector3.up, p.color, 20, 8f, 0.16f, 0.8f, 14f);
                        else Fx.Burst(p.av.root.position + Vector3.up, Color.white, 12, 5f, 0.14f, 0.6f, 14f);
                        if (e.q != 1) p.av.SetVisible(false);
                    }
                    Sfx.Play(e.q == 1 ? Snd.Wind : Snd.Poof, 0.5f, 1.2f);
                    if (p == me) Fx.Banner("VOCÊ SAIU!", "assista o resto da rodada", VoxelFactory.Hex("ff8a7a"), 2f);
                    break;
                case MatchRoot.E.Score:
                    if (p != null) p.score = e.c;
                    break;
                case MatchRoot.E.Hit:
                {
                    if (p == null) break;
                    // c packs hp×10 in its low 16 bits and the stun in milliseconds in bits 16–30.
                    // Hp 42.5 with a 0.2 s stun is 425 | (200 << 16).
                    int stunMs = (e.c >> 16) & 0x7fff;
                    p.hp = (e.c & 0xffff) / 10f;
                    Vector3 kb = new Vector3(e.a / 100f, 0f, e.b / 100f);
                    // Knockback and launch change the body only on the machine that simulates this
                    // player, which owns its position.
                    if (Controlled(p)) { p.kb += kb; if (e.d > 0) { p.vy = Mathf.Max(p.vy, e.d / 100f); p.grounded = false; } }
                    p.stunT = Mathf.Max(p.stunT, stunMs / 1000f);
                    if (p.av != null) { p.av.Hit(kb, Mathf.Clamp(kb.magnitude / 8f, 0.4f, 2f)); p.av.stunT = Mathf.Max(p.av.stunT, stunMs / 1000f); }
                    Sfx.Play(Snd.Hit, 0.45f, 1.2f, 0.08f);
                    break;
                }
                case MatchRoot.E.Weapon:
                    if (p == null) break;
                    p.weapon = e.c; p.ammo = e.q;
                    p.av?.SetWeapon(e.c);
                    break;
                case MatchRoot.E.Swing:
                    // Locally controlled players already animated through LocalSwing.
                    if (p != null && !Controlled(p)) p.av?.Swing(e.q, e.a / 1000f);
                    break;
                case MatchRoot.E.Shot:
                    // a and b are x and z in centimetres, d is the yaw in tenths of a degree, and
                    // the height is 1 above the shooter's feet.
                    SpawnProj(p, e.q, new Vector3(e.a / 100f, p != null ? p.pos.y + 1f : 1f, e.b / 100f), e.d / 10f, e.c);
                    break;
                case MatchRoot.E.ProjEnd:
                    for (int i = 0; i < projs.Count; i++) if (projs[i].id == e.c) { projs[i].live = false; break; }
                    if (projVis.TryGetValue(e.c, out var pv)) { if (pv != null) { Fx.Burst(pv.position, Color.white, 6, 4f, 0.1f, 0.3f); Destroy(pv.gameObject); } projVis.Remove(e.c); }
                    break;
                case MatchRoot.E.Pickup:
                    SpawnPickup(e.q, FromCm(e.a, e.b, e.d), e.c);
                    break;
                case MatchRoot.E.Take:
                    foreach (var pk in pickups)
                    {
                        if (pk.id != e.c || !pk.live) continue;
                        pk.live = false;
                        if (pk.tr != null) { Fx.Burst(pk.tr.position, game.PickupColor(pk.kind), 10, 5f, 0.12f, 0.5f, 14f); pk.tr.gameObject.SetActive(false); }
                        Sfx.Play(Snd.Loot, 0.5f, 1.2f);
                        break;
                    }
                    break;
                case MatchRoot.E.Lives:
                    if (p != null) p.lives = e.q;
                    break;
                case MatchRoot.E.Burst:
                {
                    Vector3 at = origin + FromCm(e.a, e.b, e.d);
                    Fx.Ring(at + Vector3.up * 0.1f, 0.5f, Color.white, 20, 6f, 0.1f, 0.2f, 0.4f);
                    Fx.Burst(at + Vector3.up, Gui.Accent, 10, 5f, 0.12f, 0.5f, 14f);
                    break;
                }
                case MatchRoot.E.Sudden:
                    if (sudden) break;
                    sudden = true;
                    Fx.Banner("A ARENA ESTÁ FECHANDO!", "fique longe das bordas", VoxelFactory.Hex("ff8a5a"), 2.2f);
                    Sfx.Play(Snd.Gong, 0.7f, 0.8f);
                    break;
                case MatchRoot.E.Stun:
                    if (p == null) break;
                    p.stunT = Mathf.Max(p.stunT, e.c / 1000f);
                    if (p.av != null) p.av.stunT = Mathf.Max(p.av.stunT, e.c / 1000f);
                    break;
            }
        }

        void SetPhase(Ph to, int c)
        {
            // Repeated Phase events are ignored, so the guide close and OnBegin run once per
            // phase.
            if (to == ph) return;
            ph = to; phT = 0f;
            if (to == Ph.Count)
            {
                MgGuidePanel.Close();
                game.OnBegin();
                Sfx.Play(Snd.Beep, 0.6f, 1f);
            }
            else if (to == Ph.Play)
            {
                clock = 0f;
                // The host's duration in milliseconds replaces the local one whenever it is
                // positive.
                if (c > 0) dur = c / 1000f;
                Sfx.Play(Snd.Gong, 0.7f, 1.1f);
                // HostStart runs only on the host, after clock has been reset.
                if (IsHost) game.HostStart();
            }
        }

        // ---------------- ajudas para os mini-jogos ----------------
        public bool IsMe(MgPlayer p) => p != null && p == me;
        public bool Valid(int i) => i >= 0 && i < players.Count;
        public float R01() => (float)rng.NextDouble();
        public float RRange(float a, float b) => a + (b - a) * R01();

        public Color TeamColor(int t)
        {
            if (setup != null && setup.teamColors != null && t >= 0 && t < setup.teamColors.Length) return setup.teamColors[t];
            // In free-for-all, teams 4 and above borrow a member's own non-white colour before
            // falling back to the palette.
            if (FFA && t >= 4) foreach (var p in players) if (p.team == t && p.color != Color.white) return p.color;
            // The double modulo also maps negative indices: −1 gives ((−1 % 4) + 4) % 4 = 3.
            return TeamColors[((t % 4) + 4) % 4];
        }

        public string TeamName(int t)
        {
            if (setup != null && setup.teamNames != null && t >= 0 && t < setup.teamNames.Length) return setup.teamNames[t];
            return TeamWords[((t % 4) + 4) % 4];
        }

        /// <summary>A base do time na borda da arena, a dist do centro.</summary>
        public Vector3 TeamBase(int team, float dist)
        {
            int n = Mathf.Max(2, teams);
            // Bases are spread evenly around the circle, starting at π. With two teams, team 0 is
            // at (−dist,0,0) and team 1 at (dist,0,0).
            float ang = team / (float)n * Mathf.PI * 2f + Mathf.PI;
            return new Vector3(Mathf.Cos(ang) * dist, 0f, Mathf.Sin(ang) * dist);
        }

        /// <summary>Lugar de largada num anel de raio rad, pelo índice.</summary>
        public Vector3 RingSpawn(MgPlayer p, float rad)
        {
            int n = Mathf.Max(1, players.Count);
            // Starting at π/2, player 0 stands at (0,0,rad) and the others follow around the ring.
            float ang = p.idx / (float)n * Mathf.PI * 2f + Mathf.PI / 2f;
            return new Vector3(Mathf.Cos(ang) * rad, 0f, Mathf.Sin(ang) * rad);
        }

        /// <summary>Adversário ativo mais perto, até maxDist (null se nenhum).</summary>
        public MgPlayer NearestEnemy(MgPlayer p, float maxDist)
        {
            MgPlayer best = null; float bd = maxDist * maxDist;
            foreach (var o in players)
            {
                if (o == p || o.Mate(p) || !o.Active) continue;
                Vector3 d = o.pos - p.pos; d.y = 0f;
                // Distance is horizontal only, and an enemy exactly at maxDist is excluded.
                if (d.sqrMagnitude < bd) { bd = d.sqrMagnitude; best = o; }
            }
            return best;
        }

        /// <summary>Direção (para MgInput.move) até o alvo, desviando de paredes; zero a menos de tol.</summary>
        public Vector2 Steer(MgPlayer p, Vector3 target, float tol)
        {
            Vector3 d = target - p.pos; d.y = 0f;
            if (d.magnitude <= tol) return Vector2.zero;
            d.Normalize();
            for (int k = 0; k < 5; k++)
            {
                // The probes try the straight direction, then +40°, −40°, +80° and −80° (k 1..4
                // give ±40·((k+1)/2)). The first direction whose point 0.9 ahead is neither solid
                // nor a hole is used.
                float ang = k == 0 ? 0f : (k % 2 == 1 ? 1f : -1f) * 40f * ((k + 1) / 2);
                Vector3 dir = Quaternion.Euler(0f, ang, 0f) * d;
                Vector3 probe = p.pos + dir * 0.9f;
                if (!game.Solid(probe.x, probe.z, p) && !float.IsNegativeInfinity(game.Ground(probe.x, probe.z))) return new Vector2(dir.x, dir.z);
            }
            // If every probe is blocked, the bot heads straight at the target anyway.
            return new Vector2(d.x, d.z);
        }

        /// <summary>Quantos lados (times, ou jogadores no todos contra todos) ainda têm alguém.</summary>
        public int TeamsAlive()
        {
            var set = new HashSet<int>();
            foreach (var p in players) if (p.alive) set.Add(FFA ? p.idx : p.team);
            return set.Count;
        }


        /// <summary>Linha no canto da tela (quem derrubou quem, conquistas).</summary>
        public void Feed(string text, Color c)
        {
            if (string.IsNullOrEmpty(text)) return;
            // Only the newest five lines are kept; the oldest is dropped first.
            if (feed.Count >= 5) { feed.RemoveAt(0); feedT.RemoveAt(0); }
            feed.Add(new KeyValuePair<string, Color>(text, c)); feedT.Add(Time.unscaledTime);
        }

        /// <summary>Pede uma ação: no anfitrião executa já; no convidado vai para o anfitrião.</summary>
        public void Act(MgPlayer p, int kind, Vector3 aim, int extra = 0)
        {
            if (p == null || ph != Ph.Play) return;
            // The host runs the action at once. A guest forwards only actions of its own player,
            // and only during play.
            if (IsHost) { game.HostAct(p, kind, aim, extra); return; }
            if (p != me) return;
            NetToHost(MAct, RoomService.Build(w =>
            {
                w.Write((byte)p.idx); w.Write((byte)kind);
                w.Write(aim.x); w.Write(aim.y); w.Write(aim.z); w.Write(extra);
            }));
        }

        /// <summary>O golpe de quem é controlado aqui: vira para dir e anima na hora.</summary>
        public void LocalSwing(MgPlayer p, MgWeaponDef def, Vector3 dir)
        {
            if (p == null || def == null) return;
            dir.y = 0f;
            if (dir.sqrMagnitude > 0.001f) p.yaw = Mathf.Atan2(dir.x, dir.z) * Mathf.Rad2Deg;
            p.av?.Swing(def.style, def.swingDur);
            Sfx.Play(def.sound, 0.45f, 1.1f);
        }

        /// <summary>Golpe corpo a corpo no anfitrião: acerta quem estiver no alcance e no arco. Devolve quantos.</summary>
        public int HostMelee(MgPlayer p, MgWeaponDef def, Vector3 dir, float mul = 1f)
        {
            if (p == null || def == null || !IsHost) return 0;
            dir.y = 0f;
            // A flat or zero direction falls back to the facing direction.
            if (dir.sqrMagnitude < 0.001f) dir = Quaternion.Euler(0f, p.yaw, 0f) * Vector3.forward;
            dir.Normalize();
            // Only online games send the Swing event, for the other machines' animation.
            if (netOn) Emit(MatchRoot.E.Swing, p.idx, def.style, Mathf.RoundToInt(def.swingDur * 1000f), 0, 0, 0);
            int hits = 0;
            float reach = def.range + game.BodyRadius;
            foreach (var o in players)
            {
                if (o == p || o.Mate(p) || !o.Active || o.invulnT > 0f) continue;
                Vector3 d = o.pos - p.pos;
                if (Mathf.Abs(d.y) > 1.6f) continue;
                d.y = 0f;
                if (d.magnitude > reach) continue;
                // Reach is the weapon range plus the body radius. Targets within 0.2 are hit
                // whatever their angle; others must be within half the arc either side of dir.
                if (d.sqrMagnitude > 0.04f && Vector3.Angle(dir, d) > def.arc * 0.5f) continue;
                game.HostDamage(p, o, def.dmg * mul, dir * def.kb, def.launch, def.id);
                hits++;
            }
            return hits;
        }

        /// <summary>Dispara um projétil do tipo kind na direção dir (anfitrião).</summary>
        public void HostShoot(MgPlayer p, int kind, Vector3 dir)
        {
            if (p == null || !IsHost) return;
            dir.y = 0f;
            if (dir.sqrMagnitude < 0.001f) dir = Quaternion.Euler(0f, p.yaw, 0f) * Vector3.forward;
            dir.Normalize();
            // The projectile starts 0.6 ahead of the player. Its id comes from ++projSeq, so ids
            // start at 1.
            Vector3 at = p.pos + dir * 0.6f;
            float yaw = Mathf.Atan2(dir.x, dir.z) * Mathf.Rad2Deg;
            Emit(MatchRoot.E.Shot, p.idx, kind, Cm(at.x), Cm(at.z), Mathf.RoundToInt(yaw * 10f), ++projSeq);
        }

        void SpawnProj(MgPlayer owner, int kind, Vector3 at, float yaw, int id)
        {
            // ProjSpec supplies the speed, radius, lifetime and colour for the kind.
            MgWeapons.ProjSpec(kind, out float speed, out float radius, out float life, out Color c);
            var pr = new MgProj
            {
                id = id, kind = kind, owner = owner, pos = at, dir = Quaternion.Euler(0f, yaw, 0f) * Vector3.forward,
                speed = speed, radius = radius, life = life, color = c, live = true,
            };
            projs.Add(pr);
            // The visual is created only while an arena exists, and ApplyEv finds it by id in
            // projVis.
            if (arenaRoot != null)
            {
                var t = VoxelFactory.Pivot(arenaRoot, Vector3.zero, "Projetil");
                VoxelFactory.Cube(t, Vector3.zero, Vector3.one * Mathf.Max(0.2f, radius), c, true, false, false, "v");
                t.position = origin + at;
                pr.tr = t;
                projVis[id] = t;
            }
        }

        /// <summary>Põe um prêmio no chão (anfitrião); devolve o id.</summary>
        public int HostSpawnPickup(int kind, Vector3 pos)
        {
            int id = ++pickSeq;
            Emit(MatchRoot.E.Pickup, 0, kind, Cm(pos.x), Cm(pos.y), Cm(pos.z), id);
            // The id lets the game check PickupLive later.
            return id;
        }

        public bool PickupLive(int id)
        {
            // Unknown ids report false.
            foreach (var pk in pickups) if (pk.id == id) return pk.live;
            return false;
        }

        void SpawnPickup(int kind, Vector3 pos, int id)
        {
            // t0 sets the starting angle of the pickup's spin in Visuals.
            var pk = new MgPickup { id = id, kind = kind, pos = pos, live = true, t0 = clock };
            if (arenaRoot != null)
            {
                var t = VoxelFactory.Pivot(arenaRoot, Vector3.zero, "Premio");
                Color c = game.PickupColor(kind);
                VoxelFactory.Cube(t, new Vector3(0f, 0.7f, 0f), new Vector3(0.55f, 0.55f, 0.55f), c, true, false, false, "v");
                VoxelFactory.Cube(t, new Vector3(0f, 0.05f, 0f), new Vector3(0.9f, 0.06f, 0.9f), Color.Lerp(c, Color.white, 0.4f), true, false, false, "v");
                t.position = origin + pos;
                pk.tr = t;
            }
            pickups.Add(pk);
        }

        /// <summary>Acerto no anfitrião: a vida que fica, o empurrão, o pulo e o atordoamento.</summary>
        public void HostHit(MgPlayer a, MgPlayer v, float hpAfter, Vector3 kb, float launch, float stun)
        {
            if (v == null) return;
            // Hp is sent in tenths and capped at 6553.5; the stun is capped at 32767 ms.
            int hp10 = Mathf.Clamp(Mathf.RoundToInt(hpAfter * 10f), 0, 0xffff);
            int st = Mathf.Clamp(Mathf.RoundToInt(stun * 1000f), 0, 0x7fff);
            // Attacker 255 means no attacker, and the launch speed travels in hundredths in d.
            Emit(MatchRoot.E.Hit, v.idx, a != null ? a.idx : 255, Cm(kb.x), Cm(kb.z), Cm(launch), hp10 | (st << 16));
        }

        /// <summary>Derruba: some e volta depois de respawn segundos.</summary>
        public void HostDown(MgPlayer p, MgPlayer by, float respawn)
        {
            if (p == null || !p.Active) return;
            // Only an active player can be downed, and respawn is at least 0.5 s away.
            Emit(MatchRoot.E.Down, p.idx, by != null ? by.idx : 255, 0, 0, 0, Mathf.RoundToInt(Mathf.Max(0.5f, respawn) * 1000f));
        }

        /// <summary>Tira da rodada de vez (style 0 some, 1 despenca, 2 estoura).</summary>
        public void HostOut(MgPlayer p, int style)
        {
            if (p == null || !p.alive) return;
            Emit(MatchRoot.E.Out, p.idx, style, 0, 0, 0, 0);
        }

        public void HostScore(MgPlayer p, int score)
        {
            if (p == null) return;
            Emit(MatchRoot.E.Score, p.idx, 0, 0, 0, 0, score);
        }

        /// <summary>Luta genérica dos bots: chega no alcance da arma, mira, ataca e às vezes usa a magia e o impulso.</summary>
        public void BotFight(MgPlayer p, float dt, ref MgInput inp, MgWeaponDef def, bool useSkill)
        {
            def = def ?? MgWeapons.Hands;
            var t = NearestEnemy(p, 60f);
            if (t == null)
            {
                p.botT -= dt;
                // With no enemy within 60, the bot wanders to a random goal inside half the
                // bounds, chosen again every 1.5–3 s.
                if (p.botT <= 0f) { p.botGoal = new Vector3(RRange(-game.Bounds, game.Bounds) * 0.5f, 0f, RRange(-game.Bounds, game.Bounds) * 0.5f); p.botT = RRange(1.5f, 3f); }
                inp.move = Steer(p, p.botGoal, 0.6f);
                return;
            }
            Vector3 d = t.pos - p.pos; d.y = 0f;
            float dist = d.magnitude;
            // Ranged bots keep about 7 away; melee bots keep 75% of their range, at least 0.8.
            float want = def.ranged ? 7f : Mathf.Max(0.8f, def.range * 0.75f);
            // Aim jitter shrinks with skill: skill 0.75 scatters by up to ±0.375 on each axis.
            inp.aim = t.pos + (1f - p.skill) * new Vector3(RRange(-1.5f, 1.5f), 0f, RRange(-1.5f, 1.5f));
            inp.hasAim = true;
            // A bot closes in beyond want + 0.4, and a ranged bot backs off inside want − 2.5
            // (4.5). Otherwise it circles sideways at 60% speed, switching direction as
            // sin(1.3·clock + idx) changes sign.
            if (dist > want + 0.4f) inp.move = Steer(p, t.pos, want);
            else if (def.ranged && dist < want - 2.5f) inp.move = -Steer(p, t.pos, 0f);
            else
            {
                float side = Mathf.Sin(clock * 1.3f + p.idx) > 0f ? 1f : -1f;
                Vector3 s = new Vector3(-d.z, 0f, d.x).normalized * side;
                inp.move = new Vector2(s.x, s.z) * 0.6f;
            }
            p.botT2 -= dt;
            bool inRange = def.ranged ? dist < 14f : dist < def.range + 0.6f;
            if (inRange && p.botT2 <= 0f)
            {
                inp.attack = true; inp.attackDown = true;
                // The gap between attacks shrinks with skill: skill 0.75 waits 0.24 s plus up to
                // 0.25.
                p.botT2 = Mathf.Lerp(0.6f, 0.12f, p.skill) + R01() * 0.25f;
            }
            // Multiplying the chance by dt gives about 0.3 + 0.6·skill skill uses per second while
            // within 12.
            if (useSkill && dist < 12f && R01() < dt * (0.3f + p.skill * 0.6f)) inp.skillDown = inp.skill = true;
            if (p.dashCd <= 0f && dist > 9f && R01() < dt * 0.8f) inp.dash = true;
        }

        // ---------------- visual e câmera ----------------
        void Visuals(float dt)
        {
            foreach (var p in players)
            {
                // Avatars follow the simulated position with factor 1 − e^(−18·dt), which smooths
                // network jumps.
                p.vis = Vector3.Lerp(p.vis, p.pos, 1f - Mathf.Exp(-dt * 18f));
                if (p.av == null) continue;
                // Avatars hidden by a fall are shown again, except during results, where
                // ShowResults controls visibility.
                if (p.alive && !p.down && !p.av.Visible && ph != Ph.Results) p.av.SetVisible(true);
                p.av.Place(origin + p.vis);
                p.av.yaw = p.yaw;
                p.av.air = !p.grounded;
                // Only locally simulated players have a velocity, so remote avatars animate with
                // zero move speed.
                p.av.moveSpeed = Controlled(p) ? new Vector2(vel[p.idx].x, vel[p.idx].z).magnitude : 0f;
                if (carryColor != null) p.av.SetCarry(p.carry, carryColor(p));
                p.av.Tick(dt);
            }
            for (int i = 0; i < pickups.Count; i++)
            {
                var pk = pickups[i];
                // Pickups spin at 90° per second, counted from when each appeared.
                if (pk.live && pk.tr != null) pk.tr.rotation = Quaternion.Euler(0f, (Time.time - pk.t0) * 90f, 0f);
            }
            UpdateCamera(dt);
        }

        void SetupCamera()
        {
            var rig = CameraRig.I;
            if (rig == null || camPivot == null) return;
            rig.showcase = false; rig.targets.Clear(); rig.follow = camPivot;
            rig.followSharp = false; rig.followSide = 0f; rig.followHeight = 0f; rig.fovBoost = 0f; rig.followYaw = 0f;
            camPivot.position = origin + game.CamCenter;
            rig.followDist = game.CamDist; rig.followPitch = game.CamPitch;
            rig.SnapTo(camPivot.position, rig.followDist);
        }

        void UpdateCamera(float dt)
        {
            var rig = CameraRig.I;
            if (rig == null || camPivot == null) return;
            // The rig's follow target is taken back if something else changed it during the round.
            if (rig.follow != camPivot) { rig.showcase = false; rig.follow = camPivot; }
            Vector3 want = origin + game.CamCenter;
            // An iso camera tracks the local player only while they are active in play; otherwise
            // it eases back to the arena centre.
            if (game.CameraMode == Minigame.CamIso && me != null && me.Active && ph == Ph.Play) want = origin + me.vis;
            camPivot.position = Vector3.Lerp(camPivot.position, want, 1f - Mathf.Exp(-dt * 5f));
            rig.followDist = game.CamDist; rig.followPitch = game.CamPitch; rig.followYaw = 0f;
        }

        // ---------------- tela ----------------
        void OnGUI()
        {
            if (!Running || game == null) return;
            // A negative depth draws this GUI over GUI drawn at higher depths.
            GUI.depth = -20;
            Gui.Begin();
            float w = Gui.W;
            if (ph == Ph.Count || ph == Ph.Play) DrawTags();
            if (ph == Ph.Play || ph == Ph.Count)
            {
                Rect bar = new Rect(w / 2f - 260f, 12f, 520f, 54f);
                Gui.RoundRect(bar, new Color(0.02f, 0.03f, 0.07f, 0.6f), 14f);
                Gui.TextFit(new Rect(bar.x + 16f, bar.y, 250f, bar.height), game.Title, 18, game.Accent, TextAnchor.MiddleLeft, 1);
                // During the countdown the clock shows the full duration; in play it shows the
                // time left. 75 s is shown as "1:15", in the warning colour once 10 s or less
                // remain.
                int secs = Mathf.CeilToInt(ph == Ph.Count ? dur : Left);
                Gui.Text(new Rect(bar.xMax - 120f, bar.y, 104f, bar.height), (secs / 60) + ":" + (secs % 60).ToString("00"), 24, secs <= 10 && ph == Ph.Play ? Gui.Warn : Color.white, TextAnchor.MiddleRight, 2);
                DrawScores(new Rect(bar.x, bar.yMax + 6f, bar.width, 30f));
                try { game.DrawHud(); } catch (Exception e) { Debug.LogException(e); }
                DrawFeed();
            }
            if (ph == Ph.Count)
            {
                // The countdown shows ceil(3 − phT), at least 1, so it reads 3, 2, 1 before "JÁ!"
                // appears during the first 0.8 s of play.
                int n = Mathf.Max(1, Mathf.CeilToInt(CountTime - phT));
                Gui.Text(new Rect(0f, Gui.H * 0.35f, w, 140f), n.ToString(), 120, Gui.Accent, TextAnchor.MiddleCenter, 3);
            }
            else if (ph == Ph.Play && clock < 0.8f)
                Gui.Text(new Rect(0f, Gui.H * 0.35f, w, 140f), "JÁ!", 110, Gui.Accent, TextAnchor.MiddleCenter, 3);
            if (ph == Ph.Results) DrawResults();
        }

        void DrawScores(Rect r)
        {
            if (!FFA && game.ShowTeamScores)
            {
                float cw = r.width / Mathf.Max(1, teams);
                for (int t = 0; t < teams; t++)
                    Gui.TextFit(new Rect(r.x + t * cw, r.y, cw, r.height), TeamName(t) + "  " + game.TeamScore(t), 15, TeamColor(t), TextAnchor.MiddleCenter, 1);
                return;
            }
            if (me == null) return;
            int place = 1;
            // The place counts only players with a strictly higher order key, so tied players
            // share a place.
            foreach (var o in players) if (o != me && PlayerOrderKey(o) > PlayerOrderKey(me)) place++;
            Gui.Text(r, me.score + " " + game.ScoreLabel + "  •  " + place + "º de " + players.Count, 15, Color.white, TextAnchor.MiddleCenter, 1);
        }

        void DrawTags()
        {
            var cam = Camera.main;
            if (cam == null) return;
            foreach (var p in players)
            {
                if (p.av == null || !p.av.Visible) continue;
                Vector3 sp = cam.WorldToScreenPoint(p.av.Head + Vector3.up * 0.4f);
                // Points behind the camera (z ≤ 0) get no tag.
                if (sp.z <= 0f) continue;
                // Screen coordinates are flipped vertically and divided by Gui.Scale into Gui's
                // virtual units.
                float x = sp.x / Gui.Scale, y = (Screen.height - sp.y) / Gui.Scale;
                Loc.Suspend = true;
                Gui.Text(new Rect(x - 110f, y - 22f, 220f, 22f), p.name, 14, p.color, TextAnchor.MiddleCenter, 1);
                Loc.Suspend = false;
                if (game.ShowHp && p.Active)
                {
                    Gui.Rect(new Rect(x - 30f, y + 1f, 60f, 6f), new Color(0f, 0f, 0f, 0.5f));
                    // The bar assumes 100 as full hp and turns to the warning colour at 35 or
                    // below.
                    Gui.Rect(new Rect(x - 30f, y + 1f, 60f * Mathf.Clamp01(p.hp / 100f), 6f), p.hp > 35f ? new Color(0.45f, 1f, 0.5f) : Gui.Warn);
                }
                try { game.DrawTag(p, x, y); } catch (Exception e) { Debug.LogException(e); }
            }
        }

        void DrawFeed()
        {
            float now = Time.unscaledTime, y = 110f;
            for (int i = 0; i < feed.Count; i++)
            {
                float age = now - feedT[i];
                // Lines older than 5 s are skipped but stay in the list until newer lines push
                // them out. Alpha fades over the last second: at age 4.5 it is 0.5.
                if (age > 5f) continue;
                var c = feed[i].Value;
                Loc.Suspend = true;
                Gui.TextFit(new Rect(Gui.W - 440f, y, 420f, 24f), feed[i].Key, 15, new Color(c.r, c.g, c.b, Mathf.Clamp01(5f - age)), TextAnchor.MiddleRight, 1);
                Loc.Suspend = false;
                y += 26f;
            }
        }

        void DrawResults()
        {
            if (result == null) return;
            float w = Gui.W, h = Gui.H;
            Rect p = new Rect(w / 2f - 360f, h / 2f - 250f, 720f, 500f);
            Gui.GlassPanel(p);
            Gui.Text(new Rect(p.x, p.y + 16f, p.width, 44f), "RESULTADO  •  " + game.Title.ToUpperInvariant(), 28, game.Accent, TextAnchor.MiddleCenter, 2);
            var order = new List<MgPlayer>(players);
            order.Sort((a, b) =>
            {
                int ra = a.idx < result.playerRank.Length ? result.playerRank[a.idx] : 99;
                int rb = b.idx < result.playerRank.Length ? result.playerRank[b.idx] : 99;
                // Rows are sorted by rank, then by score from high to low. A player missing from
                // the result sorts last as rank 99.
                return ra != rb ? ra.CompareTo(rb) : b.score.CompareTo(a.score);
            });
            float y = p.y + 76f;
            foreach (var q in order)
            {
                if (y > p.yMax - 40f) break;
                int rank = q.idx < result.playerRank.Length ? result.playerRank[q.idx] : 99;
                Rect row = new Rect(p.x + 30f, y, p.width - 60f, 40f);
                Gui.RoundRect(row, new Color(q.color.r * 0.2f, q.color.g * 0.2f, q.color.b * 0.2f, q == me ? 0.95f : 0.75f), 10f);
                Gui.Text(new Rect(row.x + 12f, row.y, 60f, row.height), (rank + 1) + "º", 20, rank == 0 ? Gui.Accent : Color.white, TextAnchor.MiddleLeft, 2);
                Loc.Suspend = true;
                Gui.TextFit(new Rect(row.x + 70f, row.y, 240f, row.height), q.name, 17, q.color, TextAnchor.MiddleLeft, 1);
                Loc.Suspend = false;
                string rw = null;
                // The reward text comes from the caller for each row; an exception there is logged
                // and the row is drawn without it.
                try { rw = setup.reward?.Invoke(result, q.idx); } catch (Exception e) { Debug.LogException(e); }
                Gui.TextFit(new Rect(row.x + 320f, row.y, row.width - 330f, row.height),
                    q.score + " " + game.ScoreLabel + (string.IsNullOrEmpty(rw) ? "" : "  •  " + rw), 15, Color.white, TextAnchor.MiddleRight, 1);
                y += 46f;
            }
        }

        // ---------------- rede ----------------
        void NetOn()
        {
            nm = NetworkManager.Singleton;
            // Without a NetworkManager or its messaging manager, netOn is cleared and the round
            // stays local.
            if (nm == null || nm.CustomMessagingManager == null) { netOn = false; return; }
            var cmm = nm.CustomMessagingManager;
            cmm.RegisterNamedMessageHandler(MEv, (s, r) => NetSafe(OnEv, s, r));
            cmm.RegisterNamedMessageHandler(MSnap, (s, r) => NetSafe(OnSnap, s, r));
            cmm.RegisterNamedMessageHandler(MAct, (s, r) => NetSafe(OnAct, s, r));
            cmm.RegisterNamedMessageHandler(MPos, (s, r) => NetSafe(OnPos, s, r));
            cmm.RegisterNamedMessageHandler(MRdy, (s, r) => NetSafe(OnRdy, s, r));
            cmm.RegisterNamedMessageHandler(MRes, (s, r) => NetSafe(OnRes, s, r));
        }

        void NetOff()
        {
            if (!netOn) return;
            netOn = false;
            if (nm != null && nm.CustomMessagingManager != null)
                foreach (var m in NetMsgs) nm.CustomMessagingManager.UnregisterNamedMessageHandler(m);
        }

        void NetSafe(Action<ulong, BinaryReader> handler, ulong sender, FastBufferReader reader)
        {
            if (!netOn || !Running) return;
            try
            {
                byte[] data = RoomService.Read(reader);
                if (data == null) return;
                // Guests accept messages only from the server.
                if (!IsHost && sender != NetworkManager.ServerClientId) return;
                // A malformed payload throws inside the handler and is only logged, so the round
                // keeps running.
                using (var br = new BinaryReader(new MemoryStream(data))) handler(sender, br);
            }
            catch (Exception e) { Debug.LogWarning("[Minijogo] mensagem inválida: " + e.Message); }
        }

        void NetSendAll(string msg, byte[] data, NetworkDelivery delivery = NetworkDelivery.ReliableFragmentedSequenced)
        {
            if (nm == null) return;
            // Messages go to every peer except this machine.
            foreach (var id in setup.peers) if (id != setup.myId) RoomService.Send(nm, msg, id, data, delivery);
        }

        void NetToHost(string msg, byte[] data, NetworkDelivery delivery = NetworkDelivery.ReliableFragmentedSequenced)
        {
            if (nm != null) RoomService.Send(nm, msg, NetworkManager.ServerClientId, data, delivery);
        }

        void NetUpdate(float dt)
        {
            if (IsHost)
            {
                if (evOut.Count > 0)
                {
                    // The queue is copied and cleared first, so events emitted while the message
                    // is built wait for the next frame.
                    var batch = evOut.ToArray();
                    evOut.Clear();
                    NetSendAll(MEv, RoomService.Build(w =>
                    {
                        w.Write((ushort)batch.Length);
                        foreach (var e in batch) { w.Write(e.t); w.Write(e.p); w.Write(e.q); w.Write(e.a); w.Write(e.b); w.Write(e.d); w.Write(e.c); }
                    }));
                }
                snapT -= dt;
                // Snapshots go out every 0.1 s during countdown and play, unreliably, since a
                // newer one replaces a lost one.
                if (snapT <= 0f && (ph == Ph.Play || ph == Ph.Count))
                {
                    snapT = 0.1f;
                    NetSendAll(MSnap, RoomService.Build(WriteSnap), NetworkDelivery.Unreliable);
                }
                if (ph == Ph.Guide)
                {
                    rdyT -= dt;
                    // During the guide a snapshot goes out every 0.5 s, so guests see who is
                    // ready.
                    if (rdyT <= 0f) { rdyT = 0.5f; NetSendAll(MSnap, RoomService.Build(WriteSnap), NetworkDelivery.Unreliable); }
                }
            }
            else if (me != null && ph == Ph.Play)
            {
                posT -= dt;
                if (posT <= 0f)
                {
                    // A guest sends its own pose to the host 15 times a second during play.
                    posT = 1f / 15f;
                    var p = me;
                    NetToHost(MPos, RoomService.Build(w =>
                    {
                        w.Write((byte)p.idx); w.Write(p.pos.x); w.Write(p.pos.y); w.Write(p.pos.z); w.Write(p.yaw); w.Write((byte)p.anim);
                    }), NetworkDelivery.Unreliable);
                }
            }
        }

        void WriteSnap(BinaryWriter w)
        {
            // The layout must match OnSnap field for field. The game's own part follows only in
            // play.
            w.Write((byte)ph); w.Write(clock);
            w.Write((byte)players.Count);
            foreach (var p in players)
            {
                w.Write(p.pos.x); w.Write(p.pos.y); w.Write(p.pos.z); w.Write(p.yaw);
                w.Write(p.hp); w.Write((byte)p.anim); w.Write(ready[p.idx]);
            }
            if (ph == Ph.Play) game.WriteSnap(w);
        }

        void OnSnap(ulong sender, BinaryReader r)
        {
            var sph = (Ph)r.ReadByte(); float sclock = r.ReadSingle();
            int n = r.ReadByte();
            for (int i = 0; i < n; i++)
            {
                float x = r.ReadSingle(), y = r.ReadSingle(), z = r.ReadSingle(), yaw = r.ReadSingle(), hp = r.ReadSingle();
                int anim = r.ReadByte(); bool rd = r.ReadBoolean();
                // Extra entries are still read, so the reader stays aligned with the game data
                // that follows.
                if (i >= players.Count) continue;
                var p = players[i];
                // The local player's own pose is never overwritten by the host's copy.
                if (p != me) { netPos[i] = new Vector3(x, y, z); netYaw[i] = yaw; p.anim = anim; }
                p.hp = hp;
                // A snapshot can set the local player's ready flag but never clear it, so one sent
                // before the host got MRdy does not undo the click.
                if (p != me || rd) ready[i] = rd;
            }
            // The host's clock and game state are taken only when both sides are in play, which
            // keeps the game's ReadSnap in step with WriteSnap.
            if (ph == Ph.Play && sph == Ph.Play) { clock = sclock; game.ReadSnap(r); }
        }

        void OnEv(ulong sender, BinaryReader r)
        {
            int n = r.ReadUInt16();
            for (int i = 0; i < n; i++)
            {
                var e = new MgEv { t = r.ReadByte(), p = r.ReadByte(), q = r.ReadByte(), a = r.ReadInt16(), b = r.ReadInt16(), d = r.ReadInt16(), c = r.ReadInt32() };
                ApplyEv(e);
                // An event may end the round; the remaining events are then ignored.
                if (!Running) return;
            }
        }

        /// <summary>
        /// A peer may drive only its own human player, never a bot or another peer's player.
        /// </summary>
        bool OwnedBy(int idx, ulong sender) => Valid(idx) && !players[idx].bot && players[idx].owner == sender;

        void OnAct(ulong sender, BinaryReader r)
        {
            int idx = r.ReadByte(), kind = r.ReadByte();
            var aim = new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
            int extra = r.ReadInt32();
            // The fields are read before the check, and the action is dropped unless the host is
            // in play and the sender owns the player.
            if (!IsHost || ph != Ph.Play || !OwnedBy(idx, sender)) return;
            game.HostAct(players[idx], kind, aim, extra);
        }

        void OnPos(ulong sender, BinaryReader r)
        {
            int idx = r.ReadByte();
            var pos = new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
            float yaw = r.ReadSingle(); int anim = r.ReadByte();
            if (!IsHost || !OwnedBy(idx, sender)) return;
            // The pose is stored as a network target, which PlayTick eases the player towards.
            netPos[idx] = pos; netYaw[idx] = yaw; players[idx].anim = anim;
        }

        void OnRdy(ulong sender, BinaryReader r)
        {
            int idx = r.ReadByte();
            if (IsHost && ph == Ph.Guide && OwnedBy(idx, sender)) ready[idx] = true;
        }

        void OnRes(ulong sender, BinaryReader r)
        {
            var res = ReadResult(r);
            // The host already showed its own result in HostFinish, so only guests apply this one.
            if (!IsHost) ShowResults(res);
        }
    }
}
