/*
 * Runs a match as a state machine. StartMatch resets score and stats, picks the arena and builds
 * the roster (specs) from the config and lobby. StartRound then spawns fighters, and Update drives
 * Countdown, Fight and RoundEnd until a team reaches roundsToWin, when EndMatch builds the results
 * and rewards the local player. On the host or offline, OnFighterDied decides each round. An
 * online client skips that logic and instead mirrors the host through ClientRoundStart,
 * ApplySnapshot and ClientMatchEnd, which read fields in exactly the order the matching Write
 * methods emit them. The position in specs is shared by fighters, matchDamage, matchKills and
 * results.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Máquina da partida: Countdown -> Fight -> RoundEnd -> ... -> MatchEnd.
    /// Agora alimentada pela MatchConfig E respeita o plantel escolhido no lobby
    /// (arma, cosméticos).
    /// </summary>
    public class MatchManager : MonoBehaviour
    {
        /// <summary>
        /// Cast to a byte in WriteSnapshot and back in ApplySnapshot, so the member order is part
        /// of the wire format.
        /// </summary>
        public enum State { Idle, Countdown, Fight, RoundEnd, MatchEnd }

        /// <summary>
        /// Single global instance; whichever MatchManager runs Awake last is the one everything
        /// else reaches.
        /// </summary>
        public static MatchManager I;
        void Awake() { I = this; }

        public State state = State.Idle;
        /// <summary>
        /// Counts down the countdown (scaled time) and the RoundEnd pause (unscaled time).
        /// </summary>
        float stateTimer;
        /// <summary>
        /// Last whole second shown during the countdown, so each number's banner and beep fire only
        /// once.
        /// </summary>
        int lastCount;

        /// <summary>Entrada travada fora do combate (contagem, fim de partida).</summary>
        public bool InputLocked => state != State.Fight && state != State.RoundEnd;

        /// <summary>
        /// Indexed by team id 0 or 1, as are TeamNames and score.
        /// </summary>
        public static readonly Color[] TeamColors = { new Color(0.29f, 0.66f, 1f), new Color(1f, 0.36f, 0.42f) };
        public static readonly string[] TeamNames = { "AZUL", "VERMELHO" };

        // --- configuração vinda do lobby ---
        public MatchConfig config;

        // --- estado do round ---
        public readonly List<Fighter> fighters = new List<Fighter>();
        /// <summary>
        /// Points per team; a drawn round adds nothing.
        /// </summary>
        public readonly int[] score = new int[2];
        public int round;
        /// <summary>
        /// Stays -1 until EndMatch or ClientMatchEnd sets it.
        /// </summary>
        public int winnerTeam = -1;
        public float roundTime;

        /// <summary>Mapa em uso neste round.</summary>
        public int ActiveMap { get; private set; }
        /// <summary>
        /// Null while the classic arena is in use.
        /// </summary>
        ArenaMapBuild customMap;
        /// <summary>
        /// True only when UseMap disabled the classic arena, so ClearMap knows to re-enable it.
        /// </summary>
        bool hidClassic;
        /// <summary>
        /// Camera maxDist from before a custom map enlarged it; -1 means nothing is saved.
        /// </summary>
        float savedMaxDist = -1f;

        // resultado agregado para a tela final
        public readonly List<FighterResult> results = new List<FighterResult>();
        /// <summary>
        /// Match totals by spec position, filled from per-round fighter counters; CollectRoundStats
        /// fills at most these 8 positions.
        /// </summary>
        readonly float[] matchDamage = new float[8];
        readonly int[] matchKills = new int[8];

        /// <summary>Jogadores humanos do lobby online.</summary>
        public readonly List<NetPlayerInfo> onlinePlayers = new List<NetPlayerInfo>();

        // ----------------- montagem do plantel -----------------

        /// <summary>Quem está em cada posição do plantel.</summary>
        public struct Spec
        {
            /// <summary>
            /// Online this is the lobby name; bots carry a " (bot)" suffix.
            /// </summary>
            public string name;
            /// <summary>
            /// 0 or 1; online entries are clamped into this range.
            /// </summary>
            public int team;
            /// <summary>
            /// Random bot weapons are drawn from 0 to 7.
            /// </summary>
            public int weapon;
            public int humanIndex;      // -1 = bot (local) ·  no cliente: 0 = eu
            public long owner;          // id do jogador no servidor (-1 = bot / local)
            public CharacterLook look;
            public bool aura;           // tem aura no perfil → ligada sem precisar de botão
            /// <summary>
            /// Set from the profile for the local player and from the lobby entry online; bots and
            /// the second local player leave it false.
            /// </summary>
            public bool golden;
        }
        /// <summary>
        /// Order matters: SpawnFighters spawns in this order and EndMatch/AwardLocal index results
        /// by it.
        /// </summary>
        public readonly List<Spec> specs = new List<Spec>();

        /// <summary>
        /// Pool of 12 bot names; BotName avoids repeats within one roster.
        /// </summary>
        static readonly string[] BotNames =
        {
            "Kaito", "Yuki", "Ren", "Akira", "Hana", "Sora", "Raiden", "Mika", "Jin", "Aoi", "Kenji", "Rin"
        };

        /// <summary>
        /// Fills specs for the whole match, once per StartMatch. Online it takes lobby players and
        /// pads each team with bots; offline it adds the local player and then whatever the mode
        /// needs.
        /// </summary>
        void BuildSpecs()
        {
            // Arma aleatória cobre as 8 do arsenal
            int RandWeapon() { return UnityEngine.Random.Range(0, 8); }
            // BuildSpecs rebuilds the roster from scratch each match.
            specs.Clear();
            // Used only by the offline branch.
            Profile me = Profile.Current;

            // Nomes ÚNICOS no round
            HashSet<string> usedNames = new HashSet<string>();
            // Draws random names until one is unused, up to 51 draws; if all draws collide, the
            // last one is accepted even though it repeats.
            string BotName()
            {
                string b;
                int tries = 0;
                do
                {
                    b = BotNames[UnityEngine.Random.Range(0, BotNames.Length)];
                    if (!usedNames.Contains(b)) break;
                } while (tries++ < 50);
                // The bare name is stored, so the " (bot)" suffix does not affect the uniqueness
                // check.
                usedNames.Add(b);
                return b + " (bot)";
            }
            Spec Bot(int team) { return new Spec { name = BotName(), team = team, weapon = RandWeapon(), humanIndex = -1, owner = -1, look = CharacterLook.Random() }; }

            // Online: cada jogador humano do lobby + bots para encher cada time
            if (config.IsOnline)
            {
                // Players per team; each team is filled up to exactly this many.
                int size = config.TeamSize;
                int[] filled = new int[2];
                foreach (NetPlayerInfo p in onlinePlayers)
                {
                    // An out-of-range lobby team is clamped into 0 or 1.
                    int t = Mathf.Clamp(p.team, 0, 1);
                    // Example with size 1 and three players all on team 0: the first stays on team
                    // 0, the second moves to team 1, and the third finds both full and is left
                    // out.
                    if (filled[t] >= size) t = 1 - t;          // time cheio -> joga no outro
                    if (filled[t] >= size) continue;
                    filled[t]++;
                    specs.Add(new Spec
                    {
                        name = p.name, team = t, weapon = p.weapon,
                        humanIndex = (p.id == NetSync.LocalId) ? 0 : -1,
                        owner = p.id, look = p.look ?? CharacterLook.Random(),
                        aura = p.aura, golden = p.golden
                    });
                }
                // The post-increment runs on the failing test too, but filled is not read again
                // afterwards.
                for (int t = 0; t < 2; t++)
                    while (filled[t]++ < size) specs.Add(Bot(t));
                // Groups each team into a block, as spawn slots expect. List.Sort is not stable,
                // so the lobby order inside a team may not be kept.
                specs.Sort((a, b) => a.team.CompareTo(b.team)); // cada time num bloco
                // Online rosters skip the offline modes below.
                return;
            }

            // Offline, the local player is always spec 0 on team 0, with aura and golden looked up
            // for the chosen weapon.
            specs.Add(new Spec
            {
                name = me.playerName, team = 0, weapon = config.p1Weapon, humanIndex = 0, owner = -1,
                look = me.look.Clone(),
                aura = me.HasAura(config.p1Weapon), golden = me.HasGoldenWeapon(config.p1Weapon)
            });

            // A mode not listed here leaves the roster with only the local player.
            switch (config.mode)
            {
                case MatchMode.Duel1v1Bot:
                    specs.Add(Bot(1));
                    break;
                case MatchMode.Duel1v1Local:
                    // The second local human plays through the gamepad (humanIndex 1, see
                    // BrainFor), with a random look and no aura or golden weapon.
                    specs.Add(new Spec { name = "Jogador 2", team = 1, weapon = config.p2Weapon, humanIndex = 1, owner = -1, look = CharacterLook.Random() });
                    break;
                // The player gets a bot teammate against two bots.
                case MatchMode.Team2v2Bot:
                    specs.Add(Bot(0));
                    specs.Add(Bot(1));
                    specs.Add(Bot(1));
                    break;
                // Two local humans on team 0 against two bots.
                case MatchMode.Team2v2Local:
                    // slot humano: o teammate; depois dois bots
                    specs.Add(new Spec { name = "Jogador 2", team = 0, weapon = config.p2Weapon, humanIndex = 1, owner = -1, look = CharacterLook.Random() });
                    specs.Add(Bot(1));
                    specs.Add(Bot(1));
                    break;
            }
        }

        // ----------------- partida -----------------

        // duração da partida, da escolha do perfil até o pódio (ranking de velocidade).
        float matchStartReal = -1f;

        /// <summary>
        /// Entry point for a new match. config must be assigned before UseMap, which reads
        /// TeamSize, and BuildSpecs must run before StartRound spawns from specs.
        /// </summary>
        public void StartMatch(MatchConfig cfg)
        {
            // Real time, so slow motion does not affect the duration sent to the ranking in
            // AwardLocal.
            matchStartReal = Time.realtimeSinceStartup;
            config = cfg;
            score[0] = score[1] = 0;
            round = 0;
            winnerTeam = -1;
            results.Clear();
            Array.Clear(matchDamage, 0, matchDamage.Length);
            Array.Clear(matchKills, 0, matchKills.Length);
            // Runs before BuildSpecs so the arena exists before the first round.
            UseMap(ArenaMaps.ResolveArcade(cfg.arenaMap));
            BuildSpecs();
            StartRound();
        }

        /// <summary>0 = arena clássica. Refaz o mapa custom na troca de fase, se preciso.</summary>
        void UseMap(int map)
        {
            // 0 selects the classic arena, and 1 to 3 select custom maps built from index map - 1.
            map = Mathf.Clamp(map, 0, 3);
            // Layout mode for the custom map: TeamSize 1 gives 0 and TeamSize 2 gives 1; it is 0
            // when there is no config.
            int teamSize = Mathf.Clamp(config != null ? config.TeamSize - 1 : 0, 0, 1);
            // Keeps the current arena if it already matches, which means the classic one, or a
            // custom one still alive and built for the same team size.
            if (map == ActiveMap && (map == 0 || (customMap != null && customMap.root != null && customMap.mode == teamSize))) return;
            // Always tears down first, which also restores the camera and bounds that the code
            // below changes.
            ClearMap();
            if (map == 0) return;

            // A arena clássica (a base redonda do ArenaBuilder) some — o mapa custom a substitui.
            if (ArenaBuilder.I != null && ArenaBuilder.I.gameObject.activeSelf)
            {
                // The classic arena is hidden only if it was visible, so ClearMap re-enables only
                // what this code disabled.
                ArenaBuilder.I.gameObject.SetActive(false);
                hidClassic = true;
            }

            // map - 1 because 0 means classic.
            customMap = ArenaMaps.Build(map - 1, teamSize, Vector3.zero, null, ArenaMaps.ArcadeLit, ArenaMaps.ArcadeGlow, "ArenaMapa");
            GameObject root = customMap.root.gameObject;
            root.AddComponent<ArenaMapRuntime>().map = customMap;
            ArenaBuilder.Custom = customMap;            // Fighter.Init passa a usar os pads desta fase
            ActiveMap = map;

            // Example: radius 10 gives Half 14, so play is bounded 4 units past the map edge, and
            // MinY is 4 below the map origin.
            GameBounds.Half = customMap.radius + 4f;
            GameBounds.MinY = customMap.origin.y - 4f;
            GameBounds.GroundAt = null;
            GameBounds.Recover = customMap.SafePoint;   // fora do limite / num nicho → volta ao piso

            // O zoom da câmera olha para esses números — fase maior, zoom maior, SEM forçar.
            CameraRig rig = CameraRig.I;
            if (rig != null)
            {
                // Saved so ClearMap can restore the zoom exactly.
                savedMaxDist = rig.maxDist;
                // Example: radius 10 gives spread (10 - 4.5) * 2 * 1.25 = 13.75, so the target is
                // min(60, 16 + 13.06) = 29.06; Max means the zoom only grows, never shrinks.
                float spread = (customMap.radius - 4.5f) * 2f * 1.25f;   // escala da arena: referência 2v2
                rig.maxDist = Mathf.Max(rig.maxDist, Mathf.Min(60f, 16f + spread * 0.95f));
            }
        }

        /// <summary>
        /// Undoes UseMap: destroys the custom map, re-enables the classic arena, restores the
        /// camera zoom and resets the bounds.
        /// </summary>
        void ClearMap()
        {
            // ActiveMap returns to 0 even when there was nothing to clear.
            ActiveMap = 0;
            if (customMap == null && !hidClassic) return;

            if (customMap != null && customMap.root != null)
                Destroy(customMap.root.gameObject);
            // Only detaches the shared reference if it still points at this map.
            if (ArenaBuilder.Custom == customMap) ArenaBuilder.Custom = null;
            customMap = null;

            if (hidClassic && ArenaBuilder.I != null) ArenaBuilder.I.gameObject.SetActive(true);
            hidClassic = false;

            // Linha do horizonte e zoom voltam ao que eram (aplicado imediatamente, sem deslizar)
            if (savedMaxDist > 0f && CameraRig.I != null) CameraRig.I.maxDist = savedMaxDist;
            savedMaxDist = -1f;
            // Reached only when a custom map or a hidden classic arena was in place.
            GameBounds.SetArena();
        }

        /// <summary>Ponto de partida no mapa em uso — o ArenaBuilder marca os pads da arena clássica.</summary>
        Vector3 SpawnAt(int team, int slot, int teamSize)
        {
            // The classic arena needs teamSize to place its pads; a custom map was already built
            // for the mode, so it takes only team and slot.
            if (customMap == null) return ArenaBuilder.SpawnPoint(team, slot, teamSize);
            return customMap.Spawn(team, slot);
        }

        /// <summary>Lutador do jogador humano LOCAL. No online muda quando o plantel é reordenado.</summary>
        public Fighter LocalFighter
        {
            get
            {
                // Linear search; returns null between rounds, when fighters is empty.
                foreach (Fighter f in fighters)
                {
                    if (f != null && f.isLocal) return f;
                }
                return null;
            }
        }

        /// <summary>
        /// Runs before every spawn and at match end. It also destroys networked projectiles and
        /// empties their registry, so no id outlives its round.
        /// </summary>
        void ClearFighters()
        {
            foreach (Fighter f in fighters)
                if (f != null) Destroy(f.gameObject);
            fighters.Clear();
            // Null-conditional: the camera rig may be absent.
            CameraRig.I?.targets.Clear();
            foreach (KeyValuePair<int, GameObject> kv in Projectile.NetObjects)
                if (kv.Value != null) Destroy(kv.Value);
            Projectile.NetObjects.Clear();
        }

        /// <summary>Quem controla cada lutador: teclado, controle, bot ou o jogador remoto.</summary>
        IFighterBrain BrainFor(Spec s)
        {
            // Online, owner decides: -1 means bot, the local id means keyboard, and any other id
            // means the remote player.
            if (config.IsOnline)
            {
                if (s.owner < 0) return new BotBrain(config.botDifficulty);
                if (s.owner == NetSync.LocalId) return new KeyboardBrain();
                // Without a remote-brain factory, the remote player's fighter falls back to a
                // difficulty-1 bot.
                if (NetSync.MakeRemoteBrain == null) return new BotBrain(1);
                return NetSync.MakeRemoteBrain(s.owner);
            }
            // Offline, humanIndex 0 is the keyboard and 1 is the first gamepad.
            if (s.humanIndex == 0) return new KeyboardBrain();
            if (s.humanIndex == 1) return new GamepadBrain(0);
            return new BotBrain(config.botDifficulty);
        }

        /// <summary>Constrói os lutadores (por rodada) a partir das Specs do plantel.</summary>
        /// <param name="puppets">true = cliente online: sem IA local, o servidor dirige.</param>
        void SpawnFighters(bool puppets)
        {
            // Next spawn slot per team, so each team's fighters take slots 0, 1 and so on.
            int[] counts = new int[2];
            int teamSize = config.TeamSize;
            // Adds fighters in spec order, so fighters[i] pairs with specs[i].
            for (int i = 0; i < specs.Count; i++)
            {
                Spec s = specs[i];
                GameObject go = new GameObject("Fighter_" + s.name);
                Fighter f = go.AddComponent<Fighter>();
                f.transform.position = SpawnAt(s.team, counts[s.team]++, teamSize);
                // Online players from other machines count as human through owner, even though
                // their humanIndex is -1.
                f.isHuman = s.humanIndex >= 0 || s.owner >= 0;
                f.humanIndex = s.humanIndex;
                f.owner = s.owner;
                // Exactly one fighter is local: by owner online, and by humanIndex 0 offline.
                f.isLocal = config.IsOnline ? s.owner == NetSync.LocalId : s.humanIndex == 0;
                f.Init(s.name, s.team, TeamColors[s.team], s.look, s.weapon,
                    puppets ? null : BrainFor(s), s.aura, s.golden);
                // Teams face each other: team 0 faces +Z and team 1 faces -Z.
                f.facing = s.team == 0 ? Vector3.forward : Vector3.back;
                if (puppets) f.SetupPuppet();
                fighters.Add(f);
                if (CameraRig.I != null) CameraRig.I.targets.Add(f.transform);
            }
        }

        /// <summary>
        /// Shared by the first round and each later one; the client counterpart is
        /// ClientRoundStart.
        /// </summary>
        void StartRound()
        {
            ClearFighters();
            round++;
            roundTime = 0f;
            // The storm is reset and left stopped; the countdown does not start it.
            Storm.I?.ResetStorm();
            if (Storm.I != null) Storm.I.running = false;
            ArenaBuilder.I?.ResetArena();
            Background.I?.SetStormLevel(0f);

            // Sent ahead of RoundStart so the receiver knows the map first; on the classic arena
            // nothing is sent, and ClientRoundStart treats the missing value as 0.
            if (NetSync.Recording && ActiveMap != 0) NetSync.Ev(EvOp.ArenaMap).Write((byte)ActiveMap);
            // round is already incremented, so the recorded number is the round about to start.
            if (NetSync.Recording) WriteRoundStart(NetSync.Ev(EvOp.RoundStart));

            SpawnFighters(false);

            state = State.Countdown;
            // Example: with 3.4 s and lastCount 4, the ceiling stays at 4 for the first 0.4 s with
            // no banner, then shows 3, 2 and 1, and 0 shows nothing before Fight begins.
            stateTimer = 3.4f;
            lastCount = 4;
            Fx.Banner("ROUND " + round, score[0] + "  x  " + score[1], Color.white, 1.2f);
            Sfx.Play(Snd.Gong, 0.6f, 1.2f);
            // Fired after fighters exist, so listeners can look them up.
            onRoundStart?.Invoke();
        }

        void Update()
        {
            // Clients take state, score and timers from ApplySnapshot and only refresh the storm
            // visual here.
            if (NetSync.IsClient)   // no cliente a simulação é do servidor
            {
                if (state == State.Fight && Storm.I != null)
                    Background.I?.SetStormLevel(StormLevel());
                return;
            }

            switch (state)
            {
                case State.Countdown:
                    stateTimer -= Time.deltaTime;
                    int c = Mathf.CeilToInt(stateTimer);
                    // The c <= 3 check hides the initial 4; a drop to 0 is recorded without a
                    // banner.
                    if (c != lastCount && c <= 3)
                    {
                        lastCount = c;
                        if (c > 0) { Fx.Banner(c.ToString(), "", Color.white, 0.8f); Sfx.Play(Snd.Beep, 0.7f); }
                    }
                    if (stateTimer <= 0f)
                    {
                        state = State.Fight;
                        Fx.Banner("LUTEM!", "", new Color(1f, 0.85f, 0.3f), 1.0f);
                        Fx.Flash(Color.white, 0.3f);
                        Sfx.Play(Snd.Gong, 1f);
                    }
                    break;

                case State.Fight:
                    // roundTime uses scaled time and is reset by StartRound.
                    roundTime += Time.deltaTime;
                    // a tempestade só age no round de fato
                    if (Storm.I != null)
                    {
                        // StormLevel relies on Storm.I, which is checked just above.
                        Background.I?.SetStormLevel(StormLevel());
                    }
                    break;

                case State.RoundEnd:
                    // Unscaled, so the 3.2 s pause runs in real time even during the slow motion
                    // started by OnFighterDied.
                    stateTimer -= Time.unscaledDeltaTime;
                    if (stateTimer <= 0f)
                    {
                        // The leading team's count is checked; otherwise the next round starts
                        // with the same roster.
                        if (score[0] >= config.roundsToWin || score[1] >= config.roundsToWin)
                            EndMatch();
                        else
                            StartRound();
                    }
                    break;
            }
        }

        // 0 calmo → 1 tempestade máxima, a partir do raio da arena que encolhe
        float StormLevel()
        {
            // Callers check Storm.I for null before calling.
            Storm s = Storm.I;
            if (!s.Active) return 0f;
            // Example: start radius 30, end radius 10 and current radius 20 give 1 - 10/20 = 0.5.
            return 1f - (s.Radius - s.endRadius) / (s.startRadius - s.endRadius);
        }

        /// <summary>
        /// Counts living fighters of one team; null entries are skipped.
        /// </summary>
        public int AliveCount(int team)
        {
            int n = 0;
            foreach (Fighter f in fighters)
                if (f != null && f.IsAlive && f.team == team) n++;
            return n;
        }

        /// <summary>
        /// Called when a fighter dies. It ends the round once a team has no one left alive.
        /// </summary>
        public void OnFighterDied(Fighter f, Fighter killer)
        {
            // Deaths outside Fight, or on a client, change nothing here.
            if (state != State.Fight || NetSync.IsClient) return;   // cliente: o servidor manda

            // Self-kills and deaths with no killer show no K.O. text.
            if (killer != null && killer != f)
                Fx.Text("K.O.!", f.transform.position + Vector3.up * 2.5f, new Color(1f, 0.3f, 0.3f), 1.6f, 1.2f);

            // The camera stops framing the dead fighter.
            if (CameraRig.I != null) CameraRig.I.targets.Remove(f.transform);

            int aliveA = AliveCount(0), aliveB = AliveCount(1);
            // Both teams still have someone alive, so the round goes on.
            if (aliveA > 0 && aliveB > 0) return;

            // fim do round
            CollectRoundStats();
            // The surviving team wins; if both teams are empty, as in a double knock-out, it is
            // -1, a draw that scores nothing.
            int winner = aliveA > 0 ? 0 : (aliveB > 0 ? 1 : -1);
            if (winner >= 0) score[winner]++;

            state = State.RoundEnd;
            // Length of the RoundEnd pause that Update counts down before the next round or
            // EndMatch.
            stateTimer = 3.2f;
            if (Storm.I != null) Storm.I.running = false;
            Fx.SlowMo(1.3f);
            if (killer != null && CameraRig.I != null)
                CameraRig.I.FocusOn(killer.transform, 1.4f, 7f);

            // True only when this round's point reached roundsToWin, which also selects the banner
            // and sound.
            bool matchOver = winner >= 0 && score[winner] >= config.roundsToWin;
            // + binds tighter than ?:, so TeamNames is indexed only in the winner >= 0 branch.
            Fx.Banner(winner < 0 ? "EMPATE" : (matchOver ? "VITÓRIA " : "ROUND ") + TeamNames[winner],
                      score[0] + "  x  " + score[1],
                      winner < 0 ? Color.white : TeamColors[winner], 2.8f);
            Sfx.Play(matchOver ? Snd.MatchWin : Snd.RoundWin, 0.9f);
        }

        /// <summary>
        /// Adds each fighter's round damage and kills into the match totals at the same position,
        /// then zeroes the counters so a repeat call cannot add them twice.
        /// </summary>
        void CollectRoundStats()
        {
            for (int i = 0; i < fighters.Count && i < matchDamage.Length; i++)
            {
                if (fighters[i] == null) continue;
                matchDamage[i] += fighters[i].damageDealt;
                matchKills[i] += fighters[i].kills;
                fighters[i].damageDealt = 0f;
                fighters[i].kills = 0;
            }
        }

        /// <summary>
        /// Host or offline end of match: builds results, records them, rewards the local player,
        /// then tears down fighters, map and storm.
        /// </summary>
        void EndMatch()
        {
            state = State.MatchEnd;
            // Update calls this only once a team reached roundsToWin; each round adds at most one
            // point, so that team leads.
            winnerTeam = score[0] > score[1] ? 0 : 1;
            results.Clear();
            // results follows the specs order, which is the same order as the matchDamage and
            // matchKills totals.
            for (int i = 0; i < specs.Count; i++)
            {
                results.Add(new FighterResult
                {
                    name = specs[i].name, team = specs[i].team, human = specs[i].humanIndex >= 0 || specs[i].owner >= 0,
                    humanIndex = specs[i].humanIndex, owner = specs[i].owner, weaponId = specs[i].weapon,
                    damage = matchDamage[i], kills = matchKills[i]
                });
            }
            // Written after results is filled, since WriteMatchEnd serializes it.
            if (NetSync.Recording) WriteMatchEnd(NetSync.Ev(EvOp.MatchEnd));
            // Runs before the teardown and before onMatchEnd, so listeners see rewardP1 filled.
            AwardLocal();

            ClearFighters();
            ClearMap();
            // Storm fica inativa até a próxima partida começar — caso contrário o
            // efeito vaza entre partidas (e entre arenas).
            if (Storm.I != null) { Storm.I.running = false; Storm.I.ResetStorm(); }
            Background.I?.SetStormLevel(0f);
            onMatchEnd?.Invoke();
        }

        /// <summary>
        /// Finds the local player's result, applies the profile reward and, online only, submits
        /// the ranking. Both the host and the client path use it.
        /// </summary>
        void AwardLocal()
        {
            // acha a própria posição: online por owner, local por humanIndex.
            int mine = -1;
            for (int i = 0; i < specs.Count; i++)
                if (config.IsOnline ? specs[i].owner == NetSync.LocalId : specs[i].humanIndex == 0) { mine = i; break; }
            // No local player in the roster gives an empty reward.
            if (mine < 0) { rewardP1 = default; return; }

            FighterResult r2 = results[mine];
            // Winning is judged by team, so teammates of the winner also count as winners.
            bool won = winnerTeam == r2.team;
            rewardP1 = Profile.Current.Award(won, r2.damage, r2.kills, r2.weaponId);

            // ranking agregado de velocidade — só Online, e falhar não afeta o jogo.
            if (config != null && config.IsOnline)
            {
                // Duration is 0 if no start time was recorded.
                float dur = matchStartReal >= 0f ? Time.realtimeSinceStartup - matchStartReal : 0f;
                try { GameRanking.SubmitArena(won, r2.kills, dur, -1); }
                catch (System.Exception ex) { Debug.LogWarning("[Ranking] " + ex.Message); }
            }
            // Cleared so the next match records a new start time.
            matchStartReal = -1f;
        }

        /// <summary>
        /// Reward from the last AwardLocal; default when there was no local player.
        /// </summary>
        public MatchReward rewardP1;

        /// <summary>Volta ao estado parado (usado se o jogador sair no meio da partida).</summary>
        public void Abort()
        {
            // Leaves the match without results, rewards or onMatchEnd.
            ClearFighters();
            ClearMap();
            state = State.Idle;
            if (Storm.I != null) { Storm.I.running = false; Storm.I.ResetStorm(); }
            Background.I?.SetStormLevel(0f);
        }

        /// <summary>
        /// Raised by EndMatch and ClientMatchEnd.
        /// </summary>
        public Action onMatchEnd;
        public Action onRoundStart;

        /// <summary>
        /// Looks a fighter up by humanIndex; on a client only the local fighter has 0, and every
        /// other fighter has -1.
        /// </summary>
        public Fighter Human(int index)
        {
            foreach (Fighter f in fighters)
                if (f != null && f.humanIndex == index) return f;
            return null;
        }

        /// <summary>Um jogador caiu no meio da partida: o lutador dele vira bot (a batalha segue).</summary>
        public void ReplaceWithBot(long owner)
        {
            // Changes the live fighters with that owner: a difficulty-1 bot takes over, and the
            // owner becomes -1 so that id no longer matches.
            foreach (Fighter f in fighters)
            {
                if (f == null || f.owner != owner) continue;
                f.brain = new BotBrain(1);
                f.owner = -1;
                // Only the display name gets the suffix; the spec name stays the same.
                f.displayName += " (saiu)";
            }
        }

        // ========================== online ==========================

        // ===== cliente: aplicar o que o servidor mandou =====

        void WriteRoundStart(System.IO.BinaryWriter w)
        {
            // Field order must match ClientRoundStart exactly.
            w.Write((byte)config.mode);
            w.Write(config.roundsToWin);
            w.Write(round);
            w.Write(score[0]); w.Write(score[1]);
            w.Write(specs.Count);
            foreach (Spec p in specs)
            {
                // BinaryWriter cannot write a null string, so null names are sent as "".
                w.Write(p.name ?? "");
                w.Write(p.team);
                w.Write(p.weapon);
                w.Write(p.owner);
                // The look travels as JSON; a missing look is sent as a default one.
                w.Write(UnityEngine.JsonUtility.ToJson(p.look ?? new CharacterLook()));
                w.Write(p.aura);
                w.Write(p.golden);
            }
        }

        /// <summary>
        /// Client side of a round start: rebuilds the roster from the host, applies the pending
        /// map, and spawns puppet fighters.
        /// </summary>
        public void ClientRoundStart(System.IO.BinaryReader r)
        {
            MatchMode mode = (MatchMode)r.ReadByte();
            // The current config is kept when it is already online with the same mode; otherwise a
            // new one is made.
            if (config == null || !config.IsOnline || config.mode != mode)
                config = new MatchConfig { mode = mode };
            config.roundsToWin = r.ReadInt32();
            round = r.ReadInt32();
            score[0] = r.ReadInt32(); score[1] = r.ReadInt32();
            // The timer restarts when none is set or when the score is 0-0, which marks a new
            // match.
            if (matchStartReal < 0f || (score[0] == 0 && score[1] == 0))
                matchStartReal = Time.realtimeSinceStartup;

            int n = r.ReadInt32();
            specs.Clear();
            for (int i = 0; i < n; i++)
            {
                Spec p = new Spec
                {
                    name = r.ReadString(), team = r.ReadInt32(), weapon = r.ReadInt32(), owner = r.ReadInt64(),
                    look = UnityEngine.JsonUtility.FromJson<CharacterLook>(r.ReadString()),
                    aura = r.ReadBoolean(), golden = r.ReadBoolean()
                };
                // humanIndex is rebuilt on this machine rather than sent: 0 for the local owner
                // and -1 for everyone else.
                p.humanIndex = p.owner == NetSync.LocalId ? 0 : -1;
                specs.Add(p);
            }

            ClearFighters();
            // The ArenaMap value is used once and cleared, so a round without that event falls
            // back to the classic arena.
            UseMap(pendingNetMap);
            pendingNetMap = 0;
            roundTime = 0f;
            winnerTeam = -1;
            Storm.I?.ResetStorm();
            if (Storm.I != null) Storm.I.running = false;
            ArenaBuilder.I?.ResetArena();
            Background.I?.SetStormLevel(0f);
            // Puppets have no brain; the host's snapshots move them.
            SpawnFighters(true);
            // stateTimer is not set, since Update returns early on clients; ApplySnapshot replaces
            // state afterwards.
            state = State.Countdown;
            onRoundStart?.Invoke();
        }

        /// <summary>
        /// Field order must match ClientMatchEnd; humanIndex is not sent.
        /// </summary>
        void WriteMatchEnd(System.IO.BinaryWriter w)
        {
            w.Write(winnerTeam);
            w.Write(score[0]); w.Write(score[1]);
            w.Write(results.Count);
            foreach (FighterResult r in results)
            {
                w.Write(r.name ?? ""); w.Write(r.team); w.Write(r.human); w.Write(r.owner);
                w.Write(r.weaponId); w.Write(r.damage); w.Write(r.kills);
            }
        }

        /// <summary>Pré-seleta do mapa vindo do evento — aplicada só no ClientRoundStart.</summary>
        [NonSerialized]
        public int pendingNetMap;

        /// <summary>
        /// Client side of match end. It mirrors EndMatch, except that results come from the host
        /// instead of local totals.
        /// </summary>
        public void ClientMatchEnd(System.IO.BinaryReader r)
        {
            winnerTeam = r.ReadInt32();
            score[0] = r.ReadInt32(); score[1] = r.ReadInt32();
            int n = r.ReadInt32();
            results.Clear();
            for (int i = 0; i < n; i++)
            {
                FighterResult fr = new FighterResult
                {
                    name = r.ReadString(), team = r.ReadInt32(), human = r.ReadBoolean(), owner = r.ReadInt64(),
                    weaponId = r.ReadInt32(), damage = r.ReadSingle(), kills = r.ReadInt32()
                };
                // Same local rebuild of humanIndex as in ClientRoundStart.
                fr.humanIndex = fr.owner == NetSync.LocalId ? 0 : -1;
                results.Add(fr);
            }
            state = State.MatchEnd;
            // AwardLocal finds the local player in specs and reads results at that index, so both
            // lists need the host's order.
            AwardLocal();
            ClearFighters();
            ClearMap();
            if (Storm.I != null) { Storm.I.running = false; Storm.I.ResetStorm(); }
            Background.I?.SetStormLevel(0f);
            onMatchEnd?.Invoke();
        }

        /// <summary>Snapshot compacto dos lutadores — o servidor manda, o cliente aplica.</summary>
        public void WriteSnapshot(System.IO.BinaryWriter w)
        {
            // Each snapshot repeats the match state and storm before the per-fighter block;
            // ApplySnapshot reads them in this order.
            w.Write((byte)state);
            w.Write(round);
            w.Write(score[0]); w.Write(score[1]);
            w.Write(roundTime);
            // tempestade: dono único no servidor — o cliente mostra o estado recebido
            w.Write(Storm.I != null ? Storm.I.Elapsed : 0f);
            w.Write(Storm.I != null && Storm.I.running);
            // The count travels as one byte.
            w.Write((byte)fighters.Count);
            foreach (Fighter f in fighters)
            {
                Vector3 p = f.transform.position;
                w.Write(p.x); w.Write(p.y); w.Write(p.z);
                // The facing becomes a yaw angle, and a near-zero facing falls back to forward.
                w.Write(Quaternion.LookRotation(f.facing.sqrMagnitude > 0.001f ? f.facing : Vector3.forward).eulerAngles.y);
                // Only the horizontal velocity is sent; vertical speed travels separately as vy.
                Vector3 v = (f.cc != null && f.cc.enabled) ? f.cc.velocity : Vector3.zero;
                w.Write(v.x); w.Write(v.z);
                w.Write(f.vy);
                // Bits: 1 alive, 2 grounded, 4 stunned, 8 pose data follows.
                byte flags = 0;
                if (f.IsAlive) flags |= 1;
                if (f.Grounded) flags |= 2;
                if (f.stunTimer > 0f) flags |= 4;
                if (f.hasPose) flags |= 8;
                w.Write(flags);
                // The three pose vectors are written only when bit 8 is set, and the reader checks
                // the same bit.
                if (f.hasPose) { BinExt.W(w, f.poseArmRE); BinExt.W(w, f.poseArmLE); BinExt.W(w, f.poseTorsoE); }
                w.Write(f.hp);
                w.Write(f.ult);
                // cooldowns da arma — viajam e o painel do cliente lê DELES (recarga ao vivo).
                w.Write(f.weapon != null ? f.weapon.cooldown[0] : 0f);
                w.Write(f.weapon != null ? f.weapon.cooldown[1] : 0f);
                // Sent after the two weapon cooldowns; the reader expects this position.
                w.Write(f.DodgeCooldown);   // esquiva: separada do combo do catálogo (0 = pronta)
            }
        }

        /// <summary>Aplica o snapshot no lado do cliente: move os brinquedos e espelha o HUD.</summary>
        public void ApplySnapshot(System.IO.BinaryReader r)
        {
            // Client side: copies the host's state, score, round time and storm, then each
            // fighter's motion, pose, health and cooldowns.
            state = (State)r.ReadByte();
            int srvRound = r.ReadInt32();
            score[0] = r.ReadInt32(); score[1] = r.ReadInt32();
            roundTime = r.ReadSingle();
            float stormElapsed = r.ReadSingle();
            bool stormRunning = r.ReadBoolean();
            Storm.I?.SetFromNetwork(stormElapsed, stormRunning);
            int n = r.ReadByte();
            // If the round number or fighter count differs, for example before the next round
            // start arrives, the snapshot is read but not applied.
            bool inSync = srvRound == round && n == fighters.Count;   // dessincronizado: espera o round-start

            // Every field is read even when it is not applied, so the reader stays aligned with
            // the stream.
            for (int i = 0; i < n; i++)
            {
                Vector3 p = new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
                float yaw = r.ReadSingle();
                Vector3 v = new Vector3(r.ReadSingle(), 0f, r.ReadSingle());
                float vy = r.ReadSingle();
                byte flags = r.ReadByte();
                Vector3 armRE, armLE, torso;
                armRE = armLE = torso = Vector3.zero;
                bool hasPose = (flags & 8) != 0;
                if (hasPose)
                {
                    armRE = BinExt.V3(r); armLE = BinExt.V3(r); torso = BinExt.V3(r);
                }
                float hpI = r.ReadSingle(), ultI = r.ReadSingle();
                float cd0 = r.ReadSingle(), cd1 = r.ReadSingle();
                float dodgeCd = r.ReadSingle();
                // The continue comes after all reads for this fighter, so skipping one never
                // shifts the fields of the next.
                if (!inSync || fighters[i] == null) continue;
                // Flags are unpacked here: bit 2 grounded, bit 4 stunned, bit 1 alive.
                fighters[i].ApplyNet(p, yaw, v, vy, (flags & 2) != 0, (flags & 4) != 0, hasPose, armRE, armLE, torso,
                                     hpI, ultI, cd0, cd1, dodgeCd, (flags & 1) != 0);
            }
        }
    }
}
