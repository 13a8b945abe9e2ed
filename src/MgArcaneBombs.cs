/*
 * Runs a grid bomb-arena round on a 13 by 11 board of pillars, breakable crates, bombs and
 * power-ups. Build draws the arena, marks pillar and crate cells, and allocates per-player stat
 * arrays. LocalAct turns input into action requests. HostAct and HostTick check those actions and
 * the round's rules and emit numbered events. Apply decodes each event into changes to the board,
 * the pooled bombs, player stats and effects. Tick and its helpers animate everything each frame,
 * and the host also emits power-up pickups from there. Bots plan from a fire-arrival danger map
 * and a breadth-first search, and WriteSnap/ReadSnap carry the board, stats and bomb positions so
 * drift gets corrected.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace SelvaNex
{
    // Bombas Arcanas: solte orbes que explodem em cruz e acendem as outras bombas no caminho.
    public class MgArcaneBombs : Minigame
    {
        public override int Id => 2;
        public override string Title => "Bombas Arcanas";
        public override string How =>
            "Solte orbes-bomba e pegue os outros na explosão em cruz (uma bomba acende a outra). Os quebráveis soltam 14 prêmios — linha de bombas, detonador, orbe colossal, arremesso, gelo, passo fantasma e mais — e às vezes uma caveira amaldiçoada (passe a maldição encostando em alguém!). As bombas do seu time não ferem os colegas, mas a sua pega você!";
        public override string Goal => "o último time de pé vence";
        public override string Controls => "WASD: andar  •  Espaço ou clique: bomba (em cima de uma bomba: linha/arremesso)  •  Q ou botão direito: detonar  •  E: arremessar";
        // detonar / arremessar só aparecem se o prêmio foi pego
        public override MgHint[] Hints => new[] { MgGuide.Move, new MgHint("soltar bomba", 0, "Espaço", "LMB").Or(3), new MgHint("chutar (com o prêmio)", 100, "WASD"), new MgHint("detonar (com o prêmio)", 1, "Q", "RMB"), new MgHint("arremessar (com o prêmio)", 2, "E") };
        public override MgTip[] Tips => new[] { new MgTip(0, "A explosão vai em cruz — e pega você também!"), new MgTip(18, "Uma bomba acende a outra: monte reações em cadeia."), new MgTip(19, "Quebre caixotes e relicários para pegar prêmios.") };
        public override Color Accent => Hex("b07aff");
        public override float Duration => 100f;
        public override bool AllowDash => false;
        public override float MoveSpeed => 5.6f;
        public override float Accel => 90f;
        public override float CamDist => 31f;
        public override float CamPitch => 64f;
        public override Vector3 CamCenter => new Vector3(0f, 0f, -1.5f);
        public override Music Music => Music.Dungeon;
        /// <summary>
        /// Takes one of the four theme ids in Themes through a seeded pick, so the theme depends on
        /// the seed. Build gives theme 4 its own palette and derives the other themes' colours from
        /// the arena.
        /// </summary>
        public override int Theme => Themes[SeedPick(31, Themes.Length)];
        public override float BodyRadius => 0f;
        public override bool Elimination => true;
        public override float Bounds => 13f;
        public override float FallY => -20f;
        public override float Ground(float x, float z) => 0f; // tabuleiro plano

        private static Color Hex(string h) => VoxelFactory.Hex(h);

        // grade 13x11 -> arena 26x22, células de 2m
        private const int GW = 13, GH = 11;
        /// <summary>
        /// World size of one grid cell in metres. CellAt divides by it and CellPos multiplies by
        /// it, and Bot divides speed by it to get cells per second, so the 13x11 grid covers a 26
        /// by 22 m floor.
        /// </summary>
        private const float S = 2f;

        // ---- células ----
        private const byte CEmpty = 0, CPillar = 1, CCrate = 2;

        // ---- prêmios ----
        private const int PowBomb = 1, PowRange = 2, PowSpeed = 3, PowShield = 4, PowKick = 5, PowPierce = 6, PowLine = 7, PowRemote = 8,
            PowMega = 9, PowThrow = 10, PowRegen = 11, PowGhost = 12, PowFrost = 13, PowFast = 14, PowCurse = 15;

        // ---- maldições ----
        private const int CuSlow = 1, CuNoBomb = 2, CuAuto = 3, CuTiny = 4, CuReverse = 5;

        // ---- eventos ----
        private const byte E_Bomb = 64, E_Boom = 65, E_Crate = 66, E_PowTake = 67, E_Shield = 68, E_Crush = 69, E_Kick = 70,
            E_BombStop = 71, E_PowDrop = 72, E_Throw = 73, E_Curse = 74;

        // ---- flags da bomba ----
        private const int BfPierce = 1, BfRemote = 2, BfMega = 4, BfFrost = 8, BfFast = 16;

        // ---- ações ----
        private const int ActBomb = 1, ActKick = 2, ActDetonate = 3, ActThrow = 4;

        /// <summary>
        /// ThrowTime also acts as the "still in the air" line. A bomb with flyT below it cannot
        /// explode, be kicked, be thrown again or be detonated. CrushFallTime is the host's delay
        /// between announcing a siege cell and eliminating whoever stands on it.
        /// </summary>
        private const float ThrowTime = 0.42f, CurseTime = 12f, GhostTime = 6f, RegenTime = 7f, SlideSpeed = 11f, CrushFallTime = 0.6f;

        /// <summary>
        /// Theme ids the Theme property picks from. Only id 4 uses the hand-picked colours in
        /// Build; the others take their colours from the arena.
        /// </summary>
        private static readonly int[] Themes = { 4, 8, 9, 7 };

        // direções: +z, -z, +x, -x
        private static readonly int[] DX = { 0, 0, 1, -1 }, DZ = { 1, -1, 0, 0 };
        // os 4 cantos + meios das bordas
        private static readonly int[,] Spawns = { { 0, 0 }, { GW - 1, GH - 1 }, { GW - 1, 0 }, { 0, GH - 1 }, { GW / 2, 0 }, { GW / 2, GH - 1 }, { 0, GH / 2 }, { GW - 1, GH / 2 } };

        // cor do pavio conforme o tempo passa
        private static readonly Color[] FuseCols = { VoxelFactory.Hex("b07aff"), VoxelFactory.Hex("d07aff"), VoxelFactory.Hex("ff6ad0"), VoxelFactory.Hex("ff7a5a"), VoxelFactory.Hex("ffa03c"), VoxelFactory.Hex("fff0c0") };

        // ícones dos prêmios ('.' vazio, 'o' claro, '*' faísca)
        private static readonly string[][] Icons =
        {
            null,
            new[] { "....#*.", "...#...", "..###..", ".#####.", ".#o###.", ".#####.", "..###.." },
            new[] { "...*...", "..*#*..", "..###..", ".##o##.", ".#ooo#.", ".#ooo#.", "..###.." },
            new[] { "....##.", "...##..", "..##...", ".#####.", "...##..", "..##...", ".##...." },
            new[] { "..###..", ".#ooo#.", "#oo...#", "#o....#", "#.....#", ".#...#.", "..###.." },
            new[] { ".###...", ".###...", ".###...", ".###...", ".#####.", ".######", ".######" },
            new[] { "....ooo", ".....oo", "....#.o", "...#...", "..#....", ".#.....", "#......" },
            new[] { ".......", "....#..", ".....#.", "o.o.o##", ".....#.", "....#..", "......." },
            new[] { "...*...", "...#...", "..###..", "..#o#..", "..###..", "..#o#..", "..###.." },
            new[] { ".#.#.#.", ".#####.", "#######", "##o####", "#######", ".#####.", "..###.." },
            new[] { "...oo..", "..o..o.", ".o....*", ".o...##", "#....##", "#......", "##....." },
            new[] { "..###..", ".#...#.", "#..o..#", "#.ooo.#", "#..o..#", ".#...#.", "..###.." },
            new[] { "..###..", ".#####.", ".#o#o#.", ".#####.", ".#####.", ".#####.", ".#.#.#." },
            new[] { "...o...", ".o.o.o.", "..ooo..", "ooo#ooo", "..ooo..", ".o.o.o.", "...o..." },
            new[] { "..###..", ".#..o#.", "#...o.#", "#..o..#", "#.....#", ".#...#.", "..###.." },
            new[] { ".#####.", "#######", "#..#..#", "#######", ".##.##.", "..###..", "..#.#.." },
        };

        // ---- estado por jogador ----
        private int bombSeq;
        /// <summary>
        /// Per-player stats indexed by MgPlayer.idx and sized to the player count in Build. Apply
        /// raises them on pickups with caps of 8 bombs, range 10 and speed level 4. WriteSnap and
        /// ReadSnap carry each one as a single byte.
        /// </summary>
        private int[] maxBombs, range, speedLv;
        /// <summary>
        /// Per-player switches. In the snapshot, kick, pierce, line, remote, throwB, fast and regen
        /// travel as bits 1, 2, 4, 8, 16, 32 and 64 of one flag byte, and shield as its own bool.
        /// prevAlive only drives the local death effect in Tick.
        /// </summary>
        private bool[] shield, kick, pierce, prevAlive, line, remote, throwB, fast, regen;
        /// <summary>
        /// megaN and frostN are charges, and Apply spends one each time a mega or frost bomb is
        /// placed. curse holds a curse id from 1 to 5, which only counts while the matching curseT
        /// is positive (see CurseOf).
        /// </summary>
        private int[] megaN, frostN, curse;
        /// <summary>
        /// Per-player timers in seconds. ghostT and curseT count down in Tick. regenT counts up in
        /// HostTick towards RegenTime. autoT paces the auto-bomb curse in LocalAct. curseCd stops a
        /// freshly passed curse from being handed straight back.
        /// </summary>
        private float[] ghostT, curseT, regenT, autoT, curseCd;
        /// <summary>
        /// Bubble visuals built lazily by ShieldVis under each avatar, then shown, hidden and spun
        /// rather than rebuilt.
        /// </summary>
        private Transform[] shieldT;

        // ---- cerco ----
        private bool sudden;
        /// <summary>
        /// Both are set in HostStart. crushT0 is the clock time the siege starts. nextDrop is the
        /// next sky drop of a power-up, moved 6.5 to 10 s ahead after each drop.
        /// </summary>
        private float crushT0, nextDrop;
        /// <summary>
        /// Index of the next cell in spiral that the siege will drop a block on.
        /// </summary>
        private int crushStep;

        /// <summary>
        /// Every event that changes where fire can reach increments dangerVer, and Bot compares it
        /// to replan quickly. The three Next counters are round-robin cursors into the capped
        /// scorch, debris and lamp pools.
        /// </summary>
        private int dangerVer, scorchNext, debNext, lampNext;
        /// <summary>
        /// Bot memory per player, allocated in Bot whenever the player count changes: the last cell
        /// seen and the last dangerVer seen.
        /// </summary>
        private int[] botLast, botVer;
        /// <summary>
        /// Seconds a bot has stayed on one cell while its planned step points elsewhere. After 1.6
        /// s Bot forces a fresh plan.
        /// </summary>
        private float[] botStuck;

        // ---- tabuleiro ----
        private readonly byte[] cell = new byte[GW * GH];
        /// <summary>
        /// Power-up id lying on each cell, 0 when none. Ignite clears it when fire reaches a loose
        /// power-up.
        /// </summary>
        private readonly byte[] pow = new byte[GW * GH];
        /// <summary>
        /// Which of the three crate looks was built on each cell, so the debris colours match when
        /// it breaks.
        /// </summary>
        private readonly byte[] crateKind = new byte[GW * GH];
        /// <summary>
        /// Seconds of fire left per cell. Ignite sets it to FireTime and Tick counts it down. The
        /// host treats a cell as burning above 0.05, and DangerMap above 0.02.
        /// </summary>
        private readonly float[] fire = new float[GW * GH];
        /// <summary>
        /// Owner index of the last blast on each cell. Build starts it at -1, meaning no owner.
        /// </summary>
        private readonly int[] fireOwner = new int[GW * GH];
        /// <summary>
        /// Seconds left of a sky-drop fall animation per cell. Pickup is refused while it is above
        /// zero.
        /// </summary>
        private readonly float[] powDrop = new float[GW * GH];
        private readonly Transform[] crateT = new Transform[GW * GH];
        private readonly Transform[] powT = new Transform[GW * GH];
        /// <summary>
        /// Siege block transforms, with their blinking floor warnings and fall clocks alongside.
        /// crushFall becomes -1 once the block lands so Tick stops moving it.
        /// </summary>
        private readonly Transform[] crushT = new Transform[GW * GH];
        private readonly Transform[] crushMark = new Transform[GW * GH];
        private readonly float[] crushFall = new float[GW * GH];
        /// <summary>
        /// Pool of bombs. Dead entries stay in the list and E_Bomb reuses them, so anything
        /// scanning it must check live.
        /// </summary>
        private readonly List<Bomb> bombs = new List<Bomb>();
        /// <summary>
        /// Who each burning cell can hurt: a bitmask of teams (fireTeams) and a bitmask of owners
        /// hit by their own bomb (fireSelf). fireStamp holds the clock time of the last blast
        /// there, so blasts within FireTime of each other merge their masks and older ones are
        /// reset.
        /// </summary>
        private readonly int[] fireTeams = new int[GW * GH];
        private readonly int[] fireSelf = new int[GW * GH];
        private readonly float[] fireStamp = new float[GW * GH];
        /// <summary>
        /// Parallel lists used only by the host: a siege cell and the clock time at which players
        /// standing on it are eliminated. Entries with the same index belong together.
        /// </summary>
        private readonly List<int> crushPend = new List<int>();
        private readonly List<float> crushPendT = new List<float>();
        private readonly List<Transform> torches = new List<Transform>();
        private readonly List<Flame> flames = new List<Flame>();
        private readonly List<Scorch> scorches = new List<Scorch>();
        private readonly List<Deb> debris = new List<Deb>();
        private readonly List<Lamp> lamps = new List<Lamp>();
        private readonly List<Ghost> ghosts = new List<Ghost>();
        /// <summary>
        /// Scratch list DangerMap rebuilds on each call: one entry per live bomb plus an optional
        /// imagined one.
        /// </summary>
        private readonly List<BInfo> binfo = new List<BInfo>();
        /// <summary>
        /// Parallel lists that DrawHud fills each frame with one chip per entry: power-up id, label
        /// and value (null for a label-only chip).
        /// </summary>
        private readonly List<int> hudK = new List<int>();
        private readonly List<string> hudL = new List<string>();
        private readonly List<string> hudV = new List<string>();
        /// <summary>
        /// Bomb ids found in the latest snapshot, used by ReadSnap to drop local bombs the host no
        /// longer lists.
        /// </summary>
        private readonly HashSet<int> snapSeen = new HashSet<int>();

        /// <summary>
        /// Shifts the arena so its left and back edges sit at zero, then divides by S. For example,
        /// x = 0 gives (0 + 13) / 2 = 6.5, which floors to column 6, the middle one. Points outside
        /// the 26 by 22 m floor return -1.
        /// </summary>
        private int CellAt(float x, float z)
        {
            int cx = Mathf.FloorToInt((x + GW * S * 0.5f) / S), cz = Mathf.FloorToInt((z + GH * S * 0.5f) / S);
            return cx < 0 || cz < 0 || cx >= GW || cz >= GH ? -1 : cx + cz * GW;
        }
        // devolve -1 fora do tabuleiro
        private static int Idx(int x, int z) => x < 0 || z < 0 || x >= GW || z >= GH ? -1 : x + z * GW;
        /// <summary>
        /// Moves one cell in direction d (0 is +z, 1 is -z, 2 is +x, 3 is -x). Leaving any edge, or
        /// starting from -1, gives -1, so chained calls stop at the border. For example, cell 12 is
        /// x 12, z 0, and Step(12, 2) asks for x 13 and returns -1.
        /// </summary>
        private static int Step(int c, int d) => c < 0 ? -1 : Idx(c % GW + DX[d], c / GW + DZ[d]);
        /// <summary>
        /// Centre of a cell in arena-local space. Column 0 is at x = -12, column 12 at +12, row 0
        /// at z = -10 and row 10 at +10. y is always 0 because the board is flat.
        /// </summary>
        private Vector3 CellPos(int c) => new Vector3(-(GW - 1) * S * 0.5f + (c % GW) * S, 0f, -(GH - 1) * S * 0.5f + (c / GW) * S);

        // pilares fixos nas células ímpares; o padrão varia com a semente
        private bool Fixed(int cx, int cz)
        {
            // Only cells with both coordinates odd can hold a pillar, so every even row and column
            // stays a corridor. On 13x11 that gives 6 * 5 = 30 possible pillars.
            if ((cx & 1) != 1 || (cz & 1) != 1) return false;
            // The seeded pick chooses one of three pillar layouts, so the same seed always
            // produces the same walls.
            switch (SeedPick(32, 3))
            {
                case 1: return cz != GH / 2 || (cx != 5 && cx != 7); // fileira do meio aberta em x 5 e 7
                // A pillar is left out only where both coordinates are 3 mod 4. That opens (3,3),
                // (3,7), (7,3), (7,7), (11,3) and (11,7), six gaps in the grid.
                case 2: return cx % 4 != 3 || cz % 4 != 3;           // xadrez
                default: return true;                                // padrão completo
            }
        }

        /// <summary>
        /// Tests the centre and four points 0.3 m out along each axis. Solid and Open both use this
        /// so a bomb blocks its owner only once the owner has fully stepped off the cell.
        /// </summary>
        private bool Touches(MgPlayer p, int c)
        {
            // o corpo ainda encosta na célula: quem acabou de soltar a bomba consegue sair dela
            float x = p.pos.x, z = p.pos.z;
            return CellAt(x, z) == c || CellAt(x + 0.3f, z) == c || CellAt(x - 0.3f, z) == c || CellAt(x, z + 0.3f) == c || CellAt(x, z - 0.3f) == c;
        }

        /// <summary>
        /// Linear scan for a live bomb on cell c. Returns null for -1 or an empty cell; the live
        /// check skips pooled bombs that keep their old cell.
        /// </summary>
        private Bomb BombAt(int c)
        {
            if (c < 0) return null;
            for (int i = 0; i < bombs.Count; i++) if (bombs[i].live && bombs[i].cell == c) return bombs[i];
            return null;
        }

        /// <summary>
        /// Looks up a live bomb by the network id the host gave it in HostPlace. Events that move
        /// or stop a bomb use this and are ignored when the bomb is gone.
        /// </summary>
        private Bomb FindBomb(int id)
        {
            for (int i = 0; i < bombs.Count; i++) if (bombs[i].live && bombs[i].id == id) return bombs[i];
            return null;
        }

        /// <summary>
        /// Counts p's live bombs. HostAct and HostLine compare it to maxBombs to limit placement,
        /// and DrawHud shows the free count.
        /// </summary>
        private int MyBombs(int idx)
        {
            int k = 0;
            for (int i = 0; i < bombs.Count; i++) if (bombs[i].live && bombs[i].owner == idx) k++;
            return k;
        }

        private bool NearSpawn(int cx, int cz, int n)
        {
            // With more than four players all eight spawns are kept clear; otherwise the four
            // corners plus every slot a player actually gets. The Manhattan distance of 1 leaves
            // each spawn plus its neighbours free of crates.
            for (int i = 0; i < (n > 4 ? 8 : 4); i++)
                if (Mathf.Abs(cx - Spawns[i, 0]) + Mathf.Abs(cz - Spawns[i, 1]) <= 1) return true;
            // Also keeps each present player's actual slot clear. With two teams that can be an
            // edge midpoint even when there are four or fewer players, for example a third member
            // of one team.
            foreach (var o in R.players)
            {
                int s = SpawnSlot(o);
                if (Mathf.Abs(cx - Spawns[s, 0]) + Mathf.Abs(cz - Spawns[s, 1]) <= 1) return true;
            }
            return false;
        }

        /// <summary>
        /// Puts the player at the centre of its spawn cell. Spawns rows are (x, z) pairs and are
        /// turned into a cell index with x + z * GW.
        /// </summary>
        public override UnityEngine.Vector3 SpawnPos(MgPlayer p)
        {
            int s = SpawnSlot(p);
            return CellPos(Spawns[s, 0] + Spawns[s, 1] * GW);
        }

        // em dois times, cada time alterna entre os seus cantos
        private int SpawnSlot(MgPlayer p)
        {
            // rank orders all players by team, then by idx. In the free-for-all case that order
            // fills Spawns, wrapping after eight players.
            int n = R.players.Count, rank = 0;
            foreach (var o in R.players) if (o.team < p.team || (o.team == p.team && o.idx < p.idx)) rank++;
            // With two teams and at most eight players, team 0 walks bAlt and any other team walks
            // gAlt, using k, the player's position within its own team. For example, the second
            // player of team 1 gets gAlt[1] = 2, the corner (12, 0).
            if (R.teams == 2 && n <= 8)
            {
                int[] bAlt = { 0, 3, 6, 4 }, gAlt = { 1, 2, 7, 5 };
                int k = 0;
                foreach (var o in R.players) if (o.team == p.team && o.idx < p.idx) k++;
                return Mathf.Clamp(p.team == 0 ? bAlt[k % bAlt.Length] : gAlt[k % gAlt.Length], 0, 7);
            }
            return rank % 8;
        }

        // ---------------- construção ----------------

        private int[] spiral; // ordem de queda do cerco

        /// <summary>
        /// Runs once before play. It draws the floor, pillars, walls and props through the arena
        /// builder, writes pillar and crate cells, builds the siege spiral and allocates every
        /// per-player array. Pillars are written before crates because the crate pass only fills
        /// cells that are still empty. Bot, Tick and the HUD check maxBombs for null to tell
        /// whether Build has run.
        /// </summary>
        public override void Build(MgArena a, System.Random r)
        {
            int n = R.players.Count;
            // Half the floor's width and depth (13 and 11 m). The walls are placed at these edges.
            float W = GW * S * 0.5f, D = GH * S * 0.5f;

            // ---------- cores: o tema 4 tem paleta própria, os outros usam a do tema ----------
            Color fa = Hex("56647a"), fb = Hex("4a566c"), veio = Hex("1e2530"), mote = Hex("6affd0"), lum = Hex("c06aff"), grama = Hex("3a5a44");
            // Theme 4 keeps the colours set just above. Any other theme replaces them with
            // darkened versions of the arena's own floor, trim, light and grass colours.
            bool reino = a.theme == 4;
            if (!reino)
            {
                fa = Color.Lerp(a.Floor, Color.black, 0.08f); fb = Color.Lerp(a.Floor2, Color.black, 0.12f); veio = Color.Lerp(a.Floor2, Color.black, 0.5f);
                mote = a.Trim; lum = a.Light; grama = a.Grass;
            }

            // ---------- chão em xadrez ----------
            for (int i = 0; i < GW * GH; i++)
            {
                Vector3 p = CellPos(i); int gx = i % GW, gz = i / GW;
                Color fundo = a.Jit(((gx + gz) % 2 == 0) ? fa : fb, 0.035f);
                a.Add(new Vector3(p.x - S * 0.5f + 0.05f, -1f, p.z - S * 0.5f + 0.05f), new Vector3(p.x + S * 0.5f - 0.05f, -0.02f, p.z + S * 0.5f - 0.05f), Color.Lerp(fundo, Color.black, 0.12f));
                a.AddC(p + new Vector3(0f, -0.01f, 0f), new Vector3(S - 0.26f, 0.02f, S - 0.26f), fundo);
                // Each cell rolls 0 to 99 for one floor detail: 0 to 10 a glowing rune (11%), 11
                // to 25 a crack (15%), 26 to 31 a grass tuft (6%), and nothing otherwise. Floor
                // details draw from r like the crates, while the small offsets come from the
                // arena's own random helpers.
                int q = r.Next(100);
                if (q < 11)
                {
                    // runa plana e luminosa
                    Color col = (q % 3 == 0) ? lum : mote;
                    a.AddC(p + new Vector3(0f, 0.004f, 0f), new Vector3(0.56f, 0.012f, 0.08f), col, true);
                    a.AddC(p + new Vector3(q % 2 == 0 ? 0.2f : -0.2f, 0.004f, 0.12f), new Vector3(0.08f, 0.012f, 0.34f), col, true);
                    a.AddC(p + new Vector3(0f, 0.004f, -0.2f), new Vector3(0.22f, 0.012f, 0.08f), col, true);
                }
                else if (q < 26)
                {
                    // fenda escura
                    float ox = a.Rf(-0.45f, 0.45f), oz = a.Rf(-0.45f, 0.45f);
                    a.AddC(p + new Vector3(ox, 0.003f, oz), new Vector3(a.Rf(0.35f, 0.8f), 0.01f, 0.05f), veio);
                    a.AddC(p + new Vector3(ox + 0.2f, 0.003f, oz + 0.12f), new Vector3(0.05f, 0.01f, a.Rf(0.2f, 0.45f)), veio);
                }
                else if (q < 32)
                {
                    // tufo de mato rente ao chão
                    a.AddC(p + new Vector3(a.Rf(-0.6f, 0.6f), 0.004f, 0.8f), new Vector3(a.Rf(0.4f, 0.9f), 0.014f, 0.22f), a.Jit(grama, 0.1f));
                }
            }
            // laje escura sob o chão + selo arcano no centro
            a.Add(new Vector3(-W, -1.6f, -D), new Vector3(W, -0.05f, D), reino ? Hex("12171c") : veio);
            // GW * GH / 2 is 71, which is x 6, z 5: the centre cell the seal rings are drawn
            // around.
            Vector3 pitC = CellPos(GW * GH / 2);
            // Thirty dots on a 4.3 m circle and, on every second angle, fifteen more on a 2.5 m
            // circle.
            for (int i = 0; i < 30; i++)
            {
                float ang = i / 30f * Mathf.PI * 2f;
                a.AddC(pitC + new Vector3(Mathf.Cos(ang) * 4.3f, 0.006f, Mathf.Sin(ang) * 4.3f), new Vector3(0.2f, 0.012f, 0.2f), mote, true);
                if (i % 2 == 0) a.AddC(pitC + new Vector3(Mathf.Cos(ang) * 2.5f, 0.006f, Mathf.Sin(ang) * 2.5f), new Vector3(0.16f, 0.012f, 0.16f), lum, true);
            }

            // ---------- pilares: base, fuste com quinas, brasão nas faces, capitel e chama ----------
            Color pedra = reino ? Hex("6a7684") : a.Stone, pedraS = reino ? Hex("4a5462") : a.Stone2, borda = reino ? Hex("8a96a4") : Color.Lerp(a.Stone, Color.white, 0.2f);
            // Marks each pillar in cell[] while drawing it, so this visual pass also builds the
            // layout that collision, blasts and bots use.
            for (int cz = 0; cz < GH; cz++)
                for (int cx = 0; cx < GW; cx++)
                {
                    int c = cx + cz * GW;
                    if (!Fixed(cx, cz)) continue;
                    cell[c] = CPillar;
                    Vector3 p = CellPos(c);
                    Color tom = (cx + cz) % 4 == 0 ? lum : mote;
                    // Shaft height varies from 1.45 to 1.75 m through (cx * 7 + cz * 3) % 3, a
                    // fixed choice per cell. alt is the top of the shaft, where the capital and
                    // flame stack.
                    float at1 = 1.45f + ((cx * 7 + cz * 3) % 3) * 0.15f, av1 = 1.45f, aw = 0.44f; float alt = aw + at1;
                    a.AddC(p + new Vector3(0f, 0.12f, 0f), new Vector3(1.94f, 0.24f, 1.94f), pedraS);                             // base
                    a.AddC(p + new Vector3(0f, 0.34f, 0f), new Vector3(1.7f, 0.2f, 1.7f), a.Jit(pedra, 0.03f));                   // ressalto
                    a.AddC(p + new Vector3(0f, aw + at1 * 0.5f, 0f), new Vector3(av1, at1, av1), a.Jit(pedra, 0.04f));            // fuste
                    for (int e = 0; e < 4; e++)
                    {
                        // yy and zz walk the four corners of the shaft, (-,-), (+,-), (-,+) and
                        // (+,+), to place the corner trims.
                        float yy = e % 2 == 0 ? -1f : 1f, zz = e < 2 ? -1f : 1f;
                        a.AddC(p + new Vector3(yy * av1 * 0.5f, aw + at1 * 0.5f, zz * av1 * 0.5f), new Vector3(0.18f, at1, 0.18f), borda); // quina
                    }
                    // brasão nas quatro faces
                    float alv = aw + at1 * 0.55f;
                    a.AddC(p + new Vector3(0f, alv, av1 * 0.5f + 0.01f), new Vector3(0.12f, at1 * 0.55f, 0.03f), tom, true);
                    a.AddC(p + new Vector3(0f, alv + 0.14f, av1 * 0.5f + 0.01f), new Vector3(0.36f, 0.08f, 0.03f), tom, true);
                    a.AddC(p + new Vector3(0f, alv, -av1 * 0.5f - 0.01f), new Vector3(0.12f, at1 * 0.55f, 0.03f), tom, true);
                    a.AddC(p + new Vector3(0f, alv - 0.14f, -av1 * 0.5f - 0.01f), new Vector3(0.36f, 0.08f, 0.03f), tom, true);
                    a.AddC(p + new Vector3(av1 * 0.5f + 0.01f, alv, 0f), new Vector3(0.03f, at1 * 0.55f, 0.12f), tom, true);
                    a.AddC(p + new Vector3(-av1 * 0.5f - 0.01f, alv, 0f), new Vector3(0.03f, at1 * 0.55f, 0.12f), tom, true);
                    // capitel
                    a.AddC(p + new Vector3(0f, alt + 0.10f, 0f), new Vector3(1.7f, 0.2f, 1.7f), borda);
                    a.AddC(p + new Vector3(0f, alt + 0.26f, 0f), new Vector3(1.2f, 0.12f, 1.2f), pedraS);
                    // chama no topo
                    a.AddC(p + new Vector3(0f, alt + 0.62f, 0f), new Vector3(0.34f, 0.56f, 0.34f), tom, true);
                    a.AddC(p + new Vector3(0f, alt + 0.98f, 0f), new Vector3(0.18f, 0.18f, 0.18f), Color.Lerp(tom, Color.white, 0.5f), true);
                    a.AddC(p + new Vector3(0.22f, alt + 0.44f, 0.1f), new Vector3(0.14f, 0.24f, 0.14f), tom, true);
                }

            // ---------- muralha do fundo com nichos, crânios, urnas e tochas ----------
            float PH = 1.4f;
            Color osCol = reino ? Hex("4a5462") : Color.Lerp(a.Stone2, Color.black, 0.1f), osHi = reino ? Hex("5a6676") : a.Stone, osN = reino ? Hex("1a2026") : Color.Lerp(a.Stone2, Color.black, 0.65f);
            // Back wall 4 m high, from y -1 to 3, spanning the floor plus the side walls'
            // thickness.
            a.Add(new Vector3(-W - PH, -1f, D), new Vector3(W + PH, 3f, D + PH), osCol); // muralha de 4m
            a.Add(new Vector3(-W - PH, 2.84f, D - 0.05f), new Vector3(W + PH, 2.94f, D - 0.01f), mote, true); // faixa luminosa na junta
            for (float x = -W - PH + 0.35f; x < W + PH; x += 1.2f) a.AddC(new Vector3(x, 3.25f, D + PH * 0.5f), new Vector3(0.7f, 0.5f, PH), a.Jit(osHi, 0.04f)); // ameias
            int hk = 0;
            // Niches every 4 m along the back wall, alternating skull and urn through hk, with a
            // torch halfway to the next niche when that still fits before the wall end.
            for (float x = -W + 2f; x < W - 0.5f; x += 4f)
            {
                a.AddC(new Vector3(x, 1.25f, D - 0.02f), new Vector3(1.2f, 1.7f, 0.04f), osN);          // fundo escuro do nicho
                a.AddC(new Vector3(x, 2.2f, D - 0.06f), new Vector3(1.6f, 0.24f, 0.12f), osHi);         // moldura
                a.AddC(new Vector3(x - 0.72f, 1.2f, D - 0.06f), new Vector3(0.18f, 2.1f, 0.12f), osHi);
                a.AddC(new Vector3(x + 0.72f, 1.2f, D - 0.06f), new Vector3(0.18f, 2.1f, 0.12f), osHi);
                a.AddC(new Vector3(x, 0.45f, D - 0.2f), new Vector3(1.1f, 0.12f, 0.36f), osHi);         // prateleira
                if (hk % 2 == 0) Skull(a, new Vector3(x, 0.52f, D - 0.25f)); else Urn(a, new Vector3(x, 0.52f, D - 0.25f)); // alterna
                // tocha entre os nichos
                if (x + 2f < W - 0.5f) Torch(a, new Vector3(x + 2f, 1.7f, D), new Vector3(0f, 0f, -1f));
                hk++;
            }
            // muralhas laterais
            a.Add(new Vector3(-W - PH, -1f, -D), new Vector3(-W, 2f, D), osCol);
            a.Add(new Vector3(W, -1f, -D), new Vector3(W + PH, 2f, D), osCol);
            for (float z = -D + 0.4f; z < D; z += 1.2f)
            {
                a.AddC(new Vector3(-W - PH * 0.5f, 2.2f, z), new Vector3(PH, 0.4f, 0.7f), a.Jit(osHi, 0.04f));
                a.AddC(new Vector3(W + PH * 0.5f, 2.2f, z), new Vector3(PH, 0.4f, 0.7f), a.Jit(osHi, 0.04f));
            }
            // faixa luminosa nas laterais
            a.Add(new Vector3(-W - 0.04f, 1.74f, -D), new Vector3(-W - 0.01f, 1.82f, D), mote, true);
            a.Add(new Vector3(W + 0.01f, 1.74f, -D), new Vector3(W + 0.04f, 1.82f, D), mote, true);
            // tochas nas laterais
            for (float z = -D + S * 1.5f; z < D - S * 0.5f; z += S * 2f)
            {
                // outward points into the arena, so each torch's bracket and flame stick out from
                // its side wall.
                Torch(a, new Vector3(-W, 1.2f, z), Vector3.right);
                Torch(a, new Vector3(W, 1.2f, z), -Vector3.right);
            }
            // mureta da frente com velas
            a.Add(new Vector3(-W - PH, -1f, -D - PH), new Vector3(W + PH, 0.7f, -D), osCol);
            for (float x = -W - PH + 0.35f; x < W + PH; x += 1.2f) a.AddC(new Vector3(x, 0.85f, -D - PH * 0.5f), new Vector3(0.7f, 0.3f, PH), a.Jit(osHi, 0.04f));
            for (float x = -W + 1.5f; x < W; x += 3.1f)
            {
                a.AddC(new Vector3(x, 1.15f, -D - PH * 0.5f), new Vector3(0.14f, 0.3f, 0.14f), Hex("e8e0c8"));
                a.AddC(new Vector3(x, 1.36f, -D - PH * 0.5f), new Vector3(0.07f, 0.12f, 0.07f), Hex("ffd27a"), true);
                a.AddC(new Vector3(x + 0.22f, 1.08f, -D - PH * 0.5f + 0.1f), new Vector3(0.12f, 0.16f, 0.12f), Hex("e8e0c8"));
                a.AddC(new Vector3(x + 0.22f, 1.21f, -D - PH * 0.5f + 0.1f), new Vector3(0.06f, 0.1f, 0.06f), Hex("ffd27a"), true);
            }
            // colunas nos cantos
            a.Column(new Vector3(-W - PH * 0.5f, 0f, D + PH * 0.5f), 3.8f, 1.3f, true);
            a.Column(new Vector3(W + PH * 0.5f, 0f, D + PH * 0.5f), 3.8f, 1.3f, true);
            a.Column(new Vector3(-W - PH * 0.5f, 0f, -D - PH * 0.5f), 0.9f, 1.3f, true);
            a.Column(new Vector3(W + PH * 0.5f, 0f, -D - PH * 0.5f), 0.9f, 1.3f, true);
            // estandartes na muralha do fundo
            a.Banner(new Vector3(-W + 4f, 3f, D + PH * 0.5f), lum, 3.2f, -Mathf.PI * 0.5f);
            a.Banner(new Vector3(W - 5.4f, 3f, D + PH * 0.5f), lum, 3.2f, -Mathf.PI * 0.5f);
            a.Backdrop(W + 8f, -12f);

            // ---------- quebráveis ----------
            for (int cz = 0; cz < GH; cz++)
                for (int cx = 0; cx < GW; cx++)
                {
                    int c = cx + cz * GW;
                    // Crates only go on cells still empty after the pillar pass and away from
                    // spawns, so every player starts with room to move.
                    if (cell[c] != CEmpty || NearSpawn(cx, cz, n)) continue;
                    // Each eligible cell gets a crate with a 68% chance from r. BuildCrate returns
                    // the transform kept in crateT so breaking or crushing can remove it.
                    if (r.Next(100) < 68) { cell[c] = CCrate; crateT[c] = BuildCrate(c, r); }
                }

            // Built here so the siege order is ready before HostStart schedules it.
            spiral = BuildSpiral();

            // Each array has one slot per player, indexed by MgPlayer.idx. Code that runs before
            // Build checks for null, and other code guards by length.
            maxBombs = new int[n]; range = new int[n]; speedLv = new int[n]; shield = new bool[n]; kick = new bool[n]; pierce = new bool[n]; prevAlive = new bool[n];
            line = new bool[n]; remote = new bool[n]; throwB = new bool[n]; fast = new bool[n]; regen = new bool[n];
            megaN = new int[n]; frostN = new int[n]; curse = new int[n]; ghostT = new float[n]; curseT = new float[n]; regenT = new float[n]; autoT = new float[n]; curseCd = new float[n];
            shieldT = new Transform[n];
            // Starting stats are one bomb and range 2. Everything else starts at zero or false.
            for (int i = 0; i < n; i++) { maxBombs[i] = 1; range[i] = 2; prevAlive[i] = true; }
            // -1 marks a cell never lit by any owner.
            for (int i = 0; i < fireOwner.Length; i++) fireOwner[i] = -1;
            R.carryColor = null;
        }

        // ---- decoração ----

        // caveira
        private void Skull(MgArena a, Vector3 p)
        {
            Color osso = Hex("e8e0c8"), sombra = Hex("1a1418");
            a.AddC(p + new Vector3(0f, 0.27f, 0f), new Vector3(0.48f, 0.4f, 0.44f), osso);
            a.AddC(p + new Vector3(0f, 0.04f, -0.03f), new Vector3(0.34f, 0.12f, 0.34f), osso);
            a.AddC(p + new Vector3(-0.11f, 0.28f, -0.225f), new Vector3(0.12f, 0.12f, 0.02f), sombra);
            a.AddC(p + new Vector3(0.11f, 0.28f, -0.225f), new Vector3(0.12f, 0.12f, 0.02f), sombra);
            a.AddC(p + new Vector3(0f, 0.16f, -0.225f), new Vector3(0.06f, 0.07f, 0.02f), sombra);
            a.AddC(p + new Vector3(-0.11f, 0.28f, -0.235f), new Vector3(0.04f, 0.04f, 0.01f), Hex("6affd0"), true);
            a.AddC(p + new Vector3(0.11f, 0.28f, -0.235f), new Vector3(0.04f, 0.04f, 0.01f), Hex("6affd0"), true);
            a.AddC(p + new Vector3(0.36f, 0.04f, 0.05f), new Vector3(0.36f, 0.07f, 0.07f), osso);
            a.AddC(p + new Vector3(-0.32f, 0.04f, -0.02f), new Vector3(0.07f, 0.07f, 0.3f), osso);
        }

        // urna
        private void Urn(MgArena a, Vector3 p)
        {
            Color barro = Hex("8a5a3a");
            a.AddC(p + new Vector3(0f, 0.28f, 0f), new Vector3(0.5f, 0.5f, 0.5f), barro);
            a.AddC(p + new Vector3(0f, 0.28f, 0f), new Vector3(0.56f, 0.08f, 0.56f), Hex("c9a24a"));
            a.AddC(p + new Vector3(0f, 0.6f, 0f), new Vector3(0.3f, 0.14f, 0.3f), Color.Lerp(barro, Color.black, 0.2f));
            a.AddC(p + new Vector3(0f, 0.7f, 0f), new Vector3(0.4f, 0.08f, 0.4f), barro);
            a.AddC(p + new Vector3(0f, 0.36f, -0.26f), new Vector3(0.12f, 0.12f, 0.02f), Hex("c06aff"), true);
        }

        // tocha
        private void Torch(MgArena a, Vector3 p, Vector3 outward)
        {
            Color metal = Hex("6a707a");
            a.AddC(p + outward * 0.06f, new Vector3(0.22f, 0.22f, 0.22f), metal);
            a.AddC(p + outward * 0.24f + Vector3.up * 0.12f, new Vector3(0.12f, 0.5f, 0.12f), Hex("5a3a1e"));
            a.AddC(p + outward * 0.24f + Vector3.up * 0.42f, new Vector3(0.3f, 0.12f, 0.3f), metal);
            // chama separada: tremula em Tick
            Transform f = VoxelFactory.Pivot(R.arenaRoot, p + outward * 0.24f + Vector3.up * 0.62f, "Tocha");
            VoxelFactory.Cube(f, new Vector3(0f, 0.08f, 0f), new Vector3(0.26f, 0.32f, 0.26f), Hex("3ad8b0"), true, false, false, "v");
            VoxelFactory.Cube(f, new Vector3(0f, 0.16f, 0f), new Vector3(0.14f, 0.36f, 0.14f), Hex("c8fff0"), true, false, false, "v");
            VoxelFactory.Cube(f, new Vector3(0.04f, 0.36f, 0f), new Vector3(0.08f, 0.12f, 0.08f), Hex("6affd0"), true, false, false, "v");
            // Only the separate flame pivot is kept, so Tick can scale it each frame for the
            // flicker.
            torches.Add(f);
        }

        /// <summary>
        /// Chooses one of three crate looks from r, records the choice in crateKind for the debris
        /// colours in BreakCrateVisual, and returns the root transform.
        /// </summary>
        private Transform BuildCrate(int c, System.Random r)
        {
            // Rolled from the same generator as the crate layout, so the look depends on the board
            // roll.
            int kind = r.Next(3);
            crateKind[c] = (byte)kind;
            Transform root = VoxelFactory.Pivot(R.arenaRoot, CellPos(c), "Quebravel");
            Color rune = Hex(r.Next(3) == 0 ? "c06aff" : "6affd0"); // runa violeta ou verde-água
            // silhuetas distintas, tamanho parecido
            if (kind == 0)
            {
                // baú: cintas, tampa, ripas, fivelas e cantoneiras
                Color tab = Hex(r.Next(2) == 0 ? "8a5a32" : "7a4e2c"), fer = Hex("5a3a1e"), met = Hex("a8b0bc");
                VoxelFactory.Cube(root, new Vector3(0f, 0.8f, 0f), new Vector3(1.6f, 1.6f, 1.6f), tab, false, false, true, "v");
                VoxelFactory.Cube(root, new Vector3(0f, 0.8f, 0f), new Vector3(1.66f, 0.18f, 1.66f), met, false, false, true, "v");          // cintas
                VoxelFactory.Cube(root, new Vector3(0f, 0.8f, 0f), new Vector3(0.18f, 1.66f, 1.66f), fer, false, false, true, "v");
                VoxelFactory.Cube(root, new Vector3(0f, 1.62f, 0f), new Vector3(1.4f, 0.06f, 1.4f), fer, false, false, true, "v");           // tampa
                for (int i = 0; i < 3; i++) VoxelFactory.Cube(root, new Vector3(-0.5f + i * 0.5f, 1.2f, -0.81f), new Vector3(0.36f, 0.06f, 0.02f), fer, false, false, true, "v"); // ripas
                VoxelFactory.Cube(root, new Vector3(0f, 0.8f, 0.84f), new Vector3(0.36f, 0.36f, 0.04f), rune, true, false, false, "v"); // fivela
                VoxelFactory.Cube(root, new Vector3(0.84f, 0.8f, 0f), new Vector3(0.04f, 0.36f, 0.36f), rune, true, false, false, "v");
                VoxelFactory.Cube(root, new Vector3(0f, 0.8f, -0.84f), new Vector3(0.36f, 0.36f, 0.04f), rune, true, false, false, "v");
                for (int i = 0; i < 4; i++) { float cx = i % 2 == 0 ? -0.78f : 0.78f, cz = i < 2 ? -0.78f : 0.78f; VoxelFactory.Cube(root, new Vector3(cx, 0.8f, cz), new Vector3(0.14f, 1.68f, 0.14f), met, false, false, true, "v"); } // cantoneiras
            }
            else if (kind == 1)
            {
                // barril: blocos cruzados com aros
                Color mad = Hex(r.Next(2) == 0 ? "7a4e2c" : "6a4224"), aro = Hex("8a8f98");
                VoxelFactory.Cube(root, new Vector3(0f, 0.78f, 0f), new Vector3(1.3f, 1.52f, 1.3f), mad, false, false, true, "v");
                VoxelFactory.Cube(root, new Vector3(0f, 0.78f, 0f), new Vector3(1.5f, 1.4f, 1f), mad, false, false, true, "v");
                VoxelFactory.Cube(root, new Vector3(0f, 0.78f, 0f), new Vector3(1f, 1.4f, 1.5f), mad, false, false, true, "v");
                for (int i = 0; i < 2; i++)
                {
                    float y = i == 0 ? 0.36f : 1.22f;
                    VoxelFactory.Cube(root, new Vector3(0f, y, 0f), new Vector3(1.56f, 0.12f, 1.06f), aro, false, false, true, "v"); // aros cruzados leem como cilindro
                    VoxelFactory.Cube(root, new Vector3(0f, y, 0f), new Vector3(1.06f, 0.12f, 1.56f), aro, false, false, true, "v");
                    VoxelFactory.Cube(root, new Vector3(0f, y, 0f), new Vector3(1.36f, 0.12f, 1.36f), aro, false, false, true, "v");
                }
                VoxelFactory.Cube(root, new Vector3(0f, 1.56f, 0f), new Vector3(1f, 0.06f, 1f), Hex("4a2e18"), false, false, true, "v");
                VoxelFactory.Cube(root, new Vector3(0f, 1.6f, 0f), new Vector3(0.2f, 0.06f, 0.2f), rune, true, false, false, "v");
                VoxelFactory.Cube(root, new Vector3(0f, 0.8f, -0.76f), new Vector3(0.3f, 0.3f, 0.03f), rune, true, false, false, "v");
                VoxelFactory.Cube(root, new Vector3(0f, 0.8f, 0.76f), new Vector3(0.3f, 0.3f, 0.03f), rune, true, false, false, "v");
            }
            else
            {
                // relicário de pedra com aros dourados, gema e glifo
                Color pedra = Hex(r.Next(2) == 0 ? "6a6478" : "5e586c"), dourado = Hex("c9a24a");
                VoxelFactory.Cube(root, new Vector3(0f, 0.55f, 0f), new Vector3(1.56f, 1.1f, 1.56f), pedra, false, false, true, "v");
                VoxelFactory.Cube(root, new Vector3(0f, 0.1f, 0f), new Vector3(1.66f, 0.2f, 1.66f), Color.Lerp(pedra, Color.black, 0.25f), false, false, true, "v");   // pé
                VoxelFactory.Cube(root, new Vector3(0f, 1.18f, 0f), new Vector3(1.68f, 0.2f, 1.68f), Color.Lerp(pedra, Color.white, 0.12f), false, false, true, "v");  // tampa
                VoxelFactory.Cube(root, new Vector3(0f, 1.36f, 0f), new Vector3(1.1f, 0.16f, 1.1f), pedra, false, false, true, "v");                                      // topo
                VoxelFactory.Cube(root, new Vector3(0f, 1.18f, 0f), new Vector3(1.72f, 0.06f, 0.16f), dourado, false, false, true, "v");                                  // aro dourado
                VoxelFactory.Cube(root, new Vector3(0f, 1.18f, 0f), new Vector3(0.16f, 0.06f, 1.72f), dourado, false, false, true, "v");
                VoxelFactory.Cube(root, new Vector3(0f, 1.55f, 0f), new Vector3(0.26f, 0.26f, 0.26f), rune, true, false, false, "v");                                    // gema no centro
                VoxelFactory.Cube(root, new Vector3(0f, 0.6f, -0.79f), new Vector3(0.5f, 0.12f, 0.03f), rune, true, false, false, "v");                                  // glifo cruz
                VoxelFactory.Cube(root, new Vector3(0f, 0.6f, -0.79f), new Vector3(0.12f, 0.5f, 0.03f), rune, true, false, false, "v");
                VoxelFactory.Cube(root, new Vector3(0.79f, 0.6f, 0f), new Vector3(0.03f, 0.4f, 0.4f), dourado, false, false, true, "v");                                 // placas laterais
                VoxelFactory.Cube(root, new Vector3(-0.79f, 0.6f, 0f), new Vector3(0.03f, 0.4f, 0.4f), dourado, false, false, true, "v");
            }
            return root;
        }

        // caracol da borda pro centro (cerco)
        private int[] BuildSpiral()
        {
            // Walks the board ring by ring, taking the outer rectangle's four sides in turn and
            // then shrinking it by one cell on each side.
            var l = new List<int>();
            int xa = 0, za = 0, xb = GW - 1, zb = GH - 1;
            // The checks zb > za and xb > xa stop a final single row or column from being added
            // twice. On 13x11 the innermost pass leaves just the row x 5 to 7 at z 5.
            while (xa <= xb && za <= zb)
            {
                for (int x = xa; x <= xb; x++) l.Add(x + za * GW);
                for (int z = za + 1; z <= zb; z++) l.Add(xb + z * GW);
                if (zb > za) for (int x = xb - 1; x >= xa; x--) l.Add(x + zb * GW);
                if (xb > xa) for (int z = zb - 1; z > za; z--) l.Add(xa + z * GW);
                xa++; za++; xb--; zb--;
            }
            // Drops the last three cells visited: the middle row cells (5,5), (6,5) and (7,5). All
            // 143 cells are visited, so 140 remain to fall.
            if (l.Count > 4) l.RemoveRange(l.Count - 3, 3);
            return l.ToArray(); // as últimas 3 células do miolo não caem
        }

        // ---------------- regras e execução ----------------

        public override void OnBegin() { if (prevAlive != null) for (int i = 0; i < prevAlive.Length; i++) prevAlive[i] = true; }

        /// <summary>
        /// Collision query for world points. Off-board points are solid, and pillars and crates
        /// block everything except crates for a player under the ghost effect. Bombs block only
        /// when a player is given; with p null an empty cell is open. Any blocker is ignored while
        /// that player still touches the cell, which lets the owner walk off a fresh bomb.
        /// </summary>
        public override bool Solid(float x, float z, MgPlayer p)
        {
            int c = CellAt(x, z);
            if (c < 0) return true;
            // occ starts as "pillar or crate". It is re-read below as "bomb present" when the cell
            // is otherwise empty.
            bool occ = cell[c] != CEmpty;
            if (occ && cell[c] == CCrate && Ghosting(p)) return false; // passo fantasma
            if (!occ)
            {
                if (p == null) return false; // bombas só bloqueiam jogadores
                occ = BombAt(c) != null;
                if (!occ) return false;
            }
            return p == null || !Touches(p, c); // quem ainda encosta na célula pode sair
        }

        // livre para andar: vazia e sem bomba (ou a bomba de onde ainda se está saindo)
        private bool Open(int c, MgPlayer p)
        {
            if (c < 0) return false;
            if (cell[c] == CCrate && Ghosting(p)) return true; // passo fantasma atravessa caixote
            // Unlike Solid, touching never excuses a pillar or crate here, only a bomb. That keeps
            // Assist from steering into walls the player happens to brush.
            return cell[c] == CEmpty && (BombAt(c) == null || Touches(p, c));
        }

        /// <summary>
        /// Checks for null and range first, so it can be called before Build has allocated the
        /// arrays or with a null player.
        /// </summary>
        private bool Ghosting(MgPlayer p) => p != null && ghostT != null && p.idx < ghostT.Length && ghostT[p.idx] > 0f;

        /// <summary>
        /// Returns 0 when there is no player, no arrays or no time left. Tick resets curse[] only
        /// after the timer reaches zero, so this check is what makes an expired curse read as none
        /// straight away.
        /// </summary>
        private int CurseOf(MgPlayer p)
        {
            if (p == null || curse == null || p.idx >= curse.Length || curseT[p.idx] <= 0f) return 0;
            return curse[p.idx];
        }

        /// <summary>
        /// One bit per team or player, with the index taken &amp; 31; for example team 33 maps to
        /// the same bit as team 1. HostExplode ORs these into the fire masks and Hurts tests them.
        /// </summary>
        private static int TeamBit(int t) => 1 << (t & 31);
        private static int OwnerBit(int i) => 1 << (i & 31);

        // direção cardinal do movimento, ou de para onde o jogador olha
        private static int FaceDir(MgPlayer p, Vector2 move)
        {
            float x, z;
            // Uses the move input when its squared length is over 0.2, otherwise the facing from
            // yaw in degrees (0 faces +z). The bigger axis wins and a tie goes to x. For example,
            // move (0.3, -0.5) gives direction 1, -z.
            if (move.sqrMagnitude > 0.2f) { x = move.x; z = move.y; }
            else { float yaw = p.yaw * Mathf.Deg2Rad; x = Mathf.Sin(yaw); z = Mathf.Cos(yaw); }
            if (Mathf.Abs(x) >= Mathf.Abs(z)) return x > 0f ? 2 : 3;
            return z > 0f ? 0 : 1;
        }

        /// <summary>
        /// Turns an axis and a sign into the matching direction index and steps one cell that way.
        /// For example, alongX with dir -1 uses direction 3, -x.
        /// </summary>
        private static int Ahead(int c, bool alongX, int dir) => Step(c, alongX ? (dir > 0 ? 2 : 3) : (dir > 0 ? 0 : 1));

        // o movimento é alinhado aos corredores da grade: não enrosca nas quinas dos pilares
        public override Vector3 Assist(MgPlayer p, Vector3 v)
        {
            // Reshapes the wanted velocity v so movement follows the grid corridors. It picks a
            // main axis, keeps full speed spd on it, and uses the side component only to pull the
            // player back to the corridor centre or slip round a blocking pillar. Cells off the
            // board return v unchanged.
            int c = CellAt(p.pos.x, p.pos.z);
            if (c < 0) return v;
            if (CurseOf(p) == CuReverse) { v.x = -v.x; v.z = -v.z; } // maldição: controles trocados
            float ax = Mathf.Abs(v.x), az = Mathf.Abs(v.z), spd = Mathf.Max(ax, az);
            // Near-zero input is left alone, so standing still is not turned into a drift.
            if (spd < 0.2f) return v;
            bool horizontal = ax >= az;
            // na diagonal, segue o eixo do maior empurrão ou o outro quando o da frente estiver bloqueado
            if ((horizontal ? az : ax) > spd * 0.3f)
            {
                // A diagonal push counts when the minor axis is over 30% of the major one. If the
                // main direction's next cell is closed but the other axis's next cell is open, the
                // axes swap, so pressing diagonally into a wall still moves the player along it.
                int s = (horizontal ? v.x : v.z) > 0 ? 1 : -1, t = (horizontal ? v.z : v.x) > 0 ? 1 : -1;
                if (!Open(Ahead(c, horizontal, s), p) && Open(Ahead(c, !horizontal, t), p)) horizontal = !horizontal;
            }
            Vector3 mid = CellPos(c);
            int sg = (horizontal ? v.x : v.z) > 0 ? 1 : -1;
            // cross is the player's offset from the cell centre across the chosen axis. along will
            // become the sideways speed.
            float cross = horizontal ? p.pos.z - mid.z : p.pos.x - mid.x, along = horizontal ? v.z : v.x;
            int f = Ahead(c, horizontal, sg);
            // frente livre: puxa para o meio do corredor; bloqueada: contorna pelo lado em que já está
            if (Open(f, p)) along = Mathf.Clamp(-cross * 12f, -spd, spd);
            else if (Mathf.Abs(cross) > 0.4f)
            {
                // The front is blocked and the player is more than 0.4 m off centre. Look at the
                // side cell on that side and the cell ahead of it; if both are open, move sideways
                // at full speed to round the corner. Otherwise pull back to centre with gain 12,
                // so 0.1 m off asks for 1.2 m/s, capped at spd.
                int sc = cross > 0 ? 1 : -1, g = Ahead(c, !horizontal, sc);
                if (Open(g, p) && Open(Ahead(g, horizontal, sg), p)) along = sc * spd; // corta à frente do pilar
                else along = Mathf.Clamp(-cross * 12f, -spd, spd);
            }
            else if (Mathf.Abs(along) < spd * 0.3f) along = Mathf.Clamp(-cross * 8f, -spd, spd);
            // Full speed along the main axis in the input's sign, and the computed correction
            // across it.
            if (horizontal) { v.x = sg * spd; v.z = along; }
            else { v.z = sg * spd; v.x = along; }
            return v;
        }

        public override float SpeedMul(MgPlayer p)
        {
            if (speedLv == null || p.idx >= speedLv.Length) return 1f;
            // Each speed level adds 13%, so level 4, the cap in Apply, gives 1.52. The slow curse
            // multiplies by 0.55, for example 1.52 * 0.55 ≈ 0.84.
            float m = 1f + speedLv[p.idx] * 0.13f;
            return CurseOf(p) == CuSlow ? m * 0.55f : m;
        }

        public override void LocalAct(MgPlayer p, ref MgInput i, float dt)
        {
            // Stops until Build has allocated per-player arrays big enough for this player.
            if (maxBombs == null || p.idx >= maxBombs.Length) return;
            int face = FaceDir(p, i.move);
            if (R.IsMe(p) && !R.Paused)
            {
                // Gamepad east and north buttons add to the detonate and throw inputs, only for
                // the local player and only while not paused.
                if (InputUtil.PadDown(InputUtil.PadBtn.East)) i.skillDown = true;
                if (InputUtil.PadDown(InputUtil.PadBtn.North)) i.useDown = true;
            }
            // Checked in priority order: bomb, then detonate, then throw, each returning after one
            // request. Each sets its own local cooldown in actCd. The facing direction goes with
            // the bomb request because HostAct uses it for lines and throws.
            if ((i.attackDown || i.jumpDown) && p.actCd <= 0f) { p.actCd = 0.2f; R.Act(p, ActBomb, p.pos, face); return; }
            if (i.skillDown && remote[p.idx] && p.actCd <= 0f) { p.actCd = 0.15f; R.Act(p, ActDetonate, p.pos, 0); return; }
            if (i.useDown && throwB[p.idx] && p.actCd <= 0f) { p.actCd = 0.25f; R.Act(p, ActThrow, p.pos, face); return; }
            // The auto-bomb curse asks for a bomb every 0.7 s whatever the buttons and actCd say.
            // HostAct still applies the stock limit.
            if (CurseOf(p) == CuAuto)
            {
                autoT[p.idx] -= dt;
                if (autoT[p.idx] <= 0f) { autoT[p.idx] = 0.7f; R.Act(p, ActBomb, p.pos, face); }
            }
            // chute: empurrar contra uma bomba vizinha
            if (kick == null || p.idx >= kick.Length || !kick[p.idx] || p.actCd > 0f || i.move.sqrMagnitude < 0.4f) return;
            // A kick needs a firm push (squared length at least 0.4) and no cooldown. Its
            // direction is the dominant axis of the move input, not of the facing.
            bool alongX = Mathf.Abs(i.move.x) >= Mathf.Abs(i.move.y);
            int dir = alongX ? (i.move.x > 0f ? 2 : 3) : (i.move.y > 0f ? 0 : 1);
            int c = CellAt(p.pos.x, p.pos.z), t = Step(c, dir);
            Bomb b = BombAt(t);
            // Only a resting bomb in the next cell, one the player is no longer touching, can be
            // kicked.
            if (b == null || b.slide >= 0 || Touches(p, t)) return;
            Vector3 mid = CellPos(c);
            // off is how far the player has moved past their cell's centre towards the bomb. A
            // kick fires only beyond 0.55 m. For example, facing +x at 0.6 m right of centre gives
            // 0.6 * 1 ≥ 0.55.
            float off = alongX ? p.pos.x - mid.x : p.pos.z - mid.z;
            float sgn = dir == 0 || dir == 2 ? 1f : -1f;
            if (off * sgn < 0.55f) return;
            p.actCd = 0.3f;
            R.Act(p, ActKick, p.pos, dir);
        }

        /// <summary>
        /// Host side of actions: checks each request against the current board and p's stats,
        /// throttles through p.hostActCd, and emits events only for accepted actions. Inactive
        /// players and requests during cooldown are dropped.
        /// </summary>
        public override void HostAct(MgPlayer p, int kind, Vector3 aim, int extra)
        {
            if (!p.Active || p.hostActCd > 0f) return;
            // The aim point is used only within 2.5 m (6.25 squared) of the player's position;
            // otherwise the player's own position is used. The cell under that point is where the
            // action happens.
            Vector3 at = new Vector3(aim.x - p.pos.x, 0f, aim.z - p.pos.z).sqrMagnitude < 6.25f ? aim : p.pos;
            int c = CellAt(at.x, at.z);
            if (c < 0) return;
            // extra carries the facing direction from LocalAct and is clamped to 0..3 so it can
            // index DX and DZ.
            int me = p.idx, dir = Mathf.Clamp(extra, 0, 3);
            if (kind == ActBomb)
            {
                if (cell[c] != CEmpty) return;
                Bomb on = BombAt(c);
                if (on != null)
                {
                    // Placing onto a cell that already holds a bomb makes a line when the player
                    // has that power-up, otherwise a throw if they have throw, otherwise nothing.
                    // Line wins when both are owned.
                    if (line[me]) { HostLine(p, c, dir); return; }
                    if (throwB[me]) HostThrow(p, on, c, dir);
                    return;
                }
                // A player with the no-bomb curse gets event b = 1, which Apply only shows as a
                // text, and a 0.8 s cooldown against spamming.
                if (CurseOf(p) == CuNoBomb)
                {
                    p.hostActCd = 0.8f;
                    R.Emit(E_Curse, me, curse[me], 0, 1, 0, Mathf.RoundToInt(curseT[me] * 1000f));
                    return;
                }
                // Stock check counts live bombs, so a bomb frees its slot as soon as it dies.
                if (MyBombs(me) >= maxBombs[me]) return;
                p.hostActCd = 0.15f;
                HostPlace(p, c, true);
                return;
            }
            if (kind == ActDetonate)
            {
                // detona a mais antiga das suas
                Bomb first = null;
                // Picks the smallest id among the player's landed remote bombs. Ids come from an
                // increasing counter, so that is the oldest one.
                foreach (var o in bombs)
                    if (o.live && o.owner == me && o.Remote && o.flyT >= ThrowTime && (first == null || o.id < first.id)) first = o;
                if (first == null) return;
                p.hostActCd = 0.1f;
                HostExplode(first, null);
                return;
            }
            if (kind == ActThrow)
            {
                if (!throwB[me]) return;
                Bomb on = BombAt(c);
                if (on == null) return;
                HostThrow(p, on, c, dir);
                return;
            }
            if (kind == ActKick)
            {
                if (!kick[p.idx]) return;
                int bc = Step(c, dir);
                Bomb b = BombAt(bc);
                // The kicked bomb must be resting and landed in the next cell, and SlideOpen must
                // allow the cell after it. Otherwise the kick is ignored without a cooldown.
                if (b == null || b.slide >= 0 || b.flyT < ThrowTime || !SlideOpen(Step(bc, dir), b)) return;
                p.hostActCd = 0.12f;
                // a is the bomb's current cell and q the direction. Apply starts the slide from
                // there and TickBombs moves it.
                R.Emit(E_Kick, p.idx, dir, bc, 0, 0, b.id);
            }
        }

        /// <summary>
        /// Builds the flag set for one new bomb and emits E_Bomb with a fresh id. Apply reads owner
        /// from p, range from q, cell from a, flags from b and id from c. Line bombs pass special
        /// false, so mega and frost charges are only spent on single placements. The charge itself
        /// is taken off in Apply.
        /// </summary>
        private void HostPlace(MgPlayer p, int c, bool special)
        {
            int me = p.idx, flags = 0, rng = range[me];
            if (pierce[me]) flags |= BfPierce;
            if (remote[me]) flags |= BfRemote;
            if (fast[me]) flags |= BfFast;
            // Mega adds pierce and +3 range, capped at 13, and takes precedence over frost. For
            // example, range 4 becomes 7.
            if (special && megaN[me] > 0) { flags |= BfMega | BfPierce; rng = Mathf.Min(13, rng + 3); }
            else if (special && frostN[me] > 0) flags |= BfFrost;
            // The tiny curse is applied last, so it forces range 1 even on a mega bomb.
            if (CurseOf(p) == CuTiny) rng = 1;
            R.Emit(E_Bomb, me, rng, c, flags, 0, ++bombSeq);
        }

        // linha de bombas à frente, até acabar o estoque ou bater em algo
        private void HostLine(MgPlayer p, int from, int d)
        {
            // left is how much bomb stock is still free. Nothing happens when it is used up or the
            // player has the no-bomb curse.
            int left = maxBombs[p.idx] - MyBombs(p.idx);
            if (left <= 0 || CurseOf(p) == CuNoBomb) return;
            p.hostActCd = 0.2f;
            // Starts one cell past the bomb the player stands on and walks in direction d. It
            // stops at the edge, any crate or pillar, another bomb, a cell with an active player,
            // or when stock runs out. For example, max 3 with one bomb out leaves 2, so at most
            // two bombs go down.
            for (int c = Step(from, d); left > 0 && c >= 0 && cell[c] == CEmpty && BombAt(c) == null; left--, c = Step(c, d))
            {
                bool blocked = false;
                foreach (var o in R.players) if (o.Active && CellAt(o.pos.x, o.pos.z) == c) { blocked = true; break; }
                if (blocked) break;
                HostPlace(p, c, false);
            }
        }

        /// <summary>
        /// A landing cell must be on the board, empty and free of live bombs. Players there do not
        /// block a throw.
        /// </summary>
        private bool ThrowLand(int c) => c >= 0 && cell[c] == CEmpty && BombAt(c) == null;

        // arremesso: pousa na primeira célula livre a 3+ casas; na borda, volta até achar uma
        private void HostThrow(MgPlayer p, Bomb b, int from, int d)
        {
            // Only a landed, resting bomb can be thrown.
            if (b.flyT < ThrowTime || b.slide >= 0) return;
            int land = -1, c = from, steps = 0, last = -1;
            // Walks from the bomb's cell in direction d counting steps. The first free cell at
            // least 3 steps away is the landing spot. last remembers the final on-board cell
            // reached.
            while (true)
            {
                int next = Step(c, d);
                if (next < 0) break;
                c = next; steps++; last = c;
                if (steps >= 3 && ThrowLand(c)) { land = c; break; }
            }
            // With nothing found before the edge, walks back from the edge towards the start, at
            // most 12 cells and never onto from. It takes the first free cell, which can be closer
            // than 3. d ^ 1 gives the opposite direction: 0↔1 and 2↔3.
            if (land < 0 && last >= 0)
            {
                c = last;
                for (int k = 0; k < 12 && c >= 0 && c != from; c = Step(c, d ^ 1), k++)
                    if (ThrowLand(c)) { land = c; break; }
            }
            if (land < 0) return;
            p.hostActCd = 0.25f;
            R.Emit(E_Throw, p.idx, d, land, 0, 0, b.id);
        }

        /// <summary>
        /// Schedules both host timers from the round length. For example, with R.dur 100 the siege
        /// starts at 60 s and the first sky drop comes at 15 s.
        /// </summary>
        public override void HostStart()
        {
            crushT0 = R.dur * 0.6f;
            nextDrop = Mathf.Min(15f, R.dur * 0.2f);
        }

        private int RollPow(bool allowCurse)
        {
            if (allowCurse && R.rng.Next(100) < 8) return PowCurse;
            int q = R.rng.Next(100);
            if (q < 18) return PowBomb;
            if (q < 36) return PowRange;
            if (q < 46) return PowSpeed;
            if (q < 52) return PowShield;
            if (q < 58) return PowKick;
            if (q < 63) return PowPierce;
            if (q < 68) return PowLine;
            if (q < 73) return PowRemote;
            if (q < 79) return PowMega;
            if (q < 84) return PowThrow;
            if (q < 87) return PowRegen;
            if (q < 91) return PowGhost;
            if (q < 96) return PowFrost;
            return PowFast;
        }

        /// <summary>
        /// Host-only rules each frame, in this order: set off bombs, burn players in live fire,
        /// refill regen bubbles and pass curses, eliminate players under landed siege blocks,
        /// schedule sky drops, then advance the siege.
        /// </summary>
        public override void HostTick(float dt)
        {
            for (int i = 0; i < bombs.Count; i++)
            {
                Bomb b = bombs[i];
                // A landed bomb goes off when its fuse runs out or its cell still burns above 0.05
                // s. This catches bombs that reach fire after the blast that lit it. Remote bombs
                // have a 10 s fuse, so they also go off by themselves.
                if (b.live && b.flyT >= ThrowTime && (b.t >= b.fuse || fire[b.cell] > 0.05f)) HostExplode(b, null);
            }
            foreach (var o in R.players)
            {
                if (!o.Active) continue;
                int c = CellAt(o.pos.x, o.pos.z);
                // Lingering fire hurts through the cell's merged masks, so standing in a
                // team-mate's leftover fire is harmless unless the player's own bit is set.
                if (c >= 0 && fire[c] > 0.05f && Hurts(o, fireTeams[c], fireSelf[c])) HostBurn(o);
            }
            // Bounded by both the player count and the curse array length.
            for (int i = 0; i < R.players.Count && i < curse.Length; i++)
            {
                MgPlayer pl = R.players[i];
                // bolha eterna: volta sozinha
                if (regen[i] && pl.Active && !shield[i])
                {
                    regenT[i] += dt;
                    // A regen player without a bubble gets one back after RegenTime (7 s) through
                    // E_Shield with q 1. The timer resets while the bubble is up or the player is
                    // inactive.
                    if (regenT[i] >= RegenTime) { regenT[i] = 0f; R.Emit(E_Shield, i, 1, 0, 0, 0, 0); }
                }
                else regenT[i] = 0f;
                // maldição passa para quem encostar
                curseCd[i] -= dt;
                // A cursed player passes the curse to the first active, uncursed player within 0.8
                // m, once their own cooldown has ended. The giver is cleared with an E_Curse whose
                // q is 0.
                if (CurseOf(pl) != 0 && pl.Active && curseCd[i] <= 0f)
                {
                    foreach (var o in R.players)
                    {
                        if (o == pl || !o.Active || CurseOf(o) != 0) continue;
                        if ((o.pos - pl.pos).sqrMagnitude > 0.8f * 0.8f) continue;
                        // The receiver gets at least 3 s, so 1.4 s left becomes 3000 ms. The host
                        // also sets a 1.2 s cooldown so the curse cannot bounce straight back.
                        int ms = Mathf.RoundToInt(Mathf.Max(3f, curseT[i]) * 1000f);
                        curseCd[o.idx] = 1.2f;
                        R.Emit(E_Curse, o.idx, curse[i], 0, 0, 0, ms);
                        R.Emit(E_Curse, i, 0, 0, 0, 0, 0);
                        break;
                    }
                }
            }
            // blocos do cerco que já caíram
            for (int k = crushPend.Count - 1; k >= 0; k--)
            {
                // Each pending siege cell waits CrushFallTime after its announcement, then
                // eliminates every active player standing on it. Looping backwards keeps RemoveAt
                // from skipping entries.
                if (R.clock < crushPendT[k]) continue;
                int c = crushPend[k];
                foreach (var o in R.players) if (o.Active && CellAt(o.pos.x, o.pos.z) == c) R.HostOut(o, 0);
                crushPend.RemoveAt(k);
                crushPendT.RemoveAt(k);
            }
            // prêmio caindo do céu
            if (R.clock >= nextDrop)
            {
                // The next sky drop comes 6.5 to 10 s from now, whether or not this one finds a
                // cell.
                nextDrop = R.clock + R.RRange(6.5f, 10f);
                // Tries up to 40 random cells. The drop is skipped for this interval if none is
                // empty, without a power-up or bomb, unlit and free of players.
                for (int tries = 0; tries < 40; tries++)
                {
                    int c = R.rng.Next(cell.Length);
                    if (cell[c] != CEmpty || pow[c] > 0 || BombAt(c) != null || fire[c] > 0f) continue;
                    bool taken = false;
                    foreach (var o in R.players) if (o.Active && CellAt(o.pos.x, o.pos.z) == c) { taken = true; break; }
                    if (taken) continue;
                    // Passing false means sky drops never bring a curse. Apply starts the 0.7 s
                    // fall, during which the power-up cannot be picked up.
                    R.Emit(E_PowDrop, 0, RollPow(false), c, 0, 0, 0);
                    break;
                }
            }
            // cerco
            if (!sudden && R.clock >= crushT0)
            {
                // Turns the siege on once; crushStep starts at the outer corner of the spiral.
                sudden = true;
                R.Emit(18, 1, 0, 0, 0, 0, 0);
                crushStep = 0;
            }
            if (sudden && spiral != null && crushStep < spiral.Length)
            {
                // Spreads the spiral over the time left after a 2 s lead-in and a 4 s margin, with
                // at least 0.16 s per cell. For example, R.dur 100 and crushT0 60 give (100 − 60 −
                // 4) / 140 ≈ 0.257 s per cell.
                float step = Mathf.Max(0.16f, (R.dur - crushT0 - 4f) / spiral.Length);
                // The while loop catches up on several cells in one frame when a frame runs long.
                while (crushStep < spiral.Length && R.clock >= crushT0 + 2f + crushStep * step)
                {
                    int c = spiral[crushStep++];
                    // Pillar cells still use up their time slot, so the siege pauses briefly where
                    // the spiral passes a pillar.
                    if (cell[c] == CPillar) continue;
                    R.Emit(E_Crush, 0, 0, c, 0, 0, 0);
                    crushPend.Add(c);
                    crushPendT.Add(R.clock + CrushFallTime);
                }
            }
        }

        /// <summary>
        /// A bubble absorbs one hit. It is popped through E_Shield with q 0, and the host also sets
        /// 1 s of invulnerability at once, because HostTick re-checks the same fire every frame for
        /// up to 0.45 s. Without a bubble, a player who is not invulnerable is eliminated.
        /// </summary>
        private void HostBurn(MgPlayer p)
        {
            if (shield[p.idx]) { R.Emit(E_Shield, p.idx, 0, 0, 0, 0, 0); p.invulnT = 1f; return; }
            if (p.invulnT > 0f) return;
            R.HostOut(p, 2);
        }

        // fogo de outro time fere; o próprio só fere quem está marcado
        private bool Hurts(MgPlayer p, int teams, int self) => (teams & ~TeamBit(p.team)) != 0 || (self & OwnerBit(p.idx)) != 0;

        /// <summary>
        /// -1 for an index outside the player list.
        /// </summary>
        private int TeamOf(int idx) => Valid(idx) ? R.players[idx].team : -1;

        /// <summary>
        /// Host side of one explosion: works out the arm lengths, stamps the fire masks, breaks
        /// crates, burns players, applies frost, then explodes every bomb caught in the arms with
        /// this one as the igniter.
        /// </summary>
        private void HostExplode(Bomb b, Bomb by)
        {
            // KillBomb comes first so a chained bomb that reaches back into this one returns here
            // at once instead of going off twice.
            if (!b.live) return;
            KillBomb(b);
            // aceso por um colega ou movido por um colega: não fere o dono
            if (by != null && by.team == b.team && by.mover != b.owner) b.noSelf = true;
            // A bomb last kicked or thrown by a team-mate also spares its owner. The check uses
            // mover, not the current team.
            if (b.mover != b.owner && TeamOf(b.mover) == TeamOf(b.owner)) b.noSelf = true;
            // teams holds the bomb's team bit, which hurts every other team. self holds the
            // owner's bit, which lets the owner be hit by their own bomb, unless noSelf cleared
            // it.
            int teams = b.team >= 0 ? TeamBit(b.team) : 0, self = b.noSelf ? 0 : OwnerBit(b.owner);
            int cx = b.cell % GW, cz = b.cell / GW, packed = 0;
            var crates = new List<int>();
            var chain = new List<Bomb>();
            // For each direction, walks up to range cells. The edge or a pillar ends the arm
            // before that cell. A crate is included and ends the arm unless the bomb pierces. Any
            // live bomb on a reached cell is queued once for chaining.
            for (int d = 0; d < 4; d++)
            {
                int reach = 0;
                for (int k = 1; k <= b.range; k++)
                {
                    int c = Idx(cx + DX[d] * k, cz + DZ[d] * k);
                    if (c < 0 || cell[c] == CPillar) break;
                    reach = k;
                    foreach (var o in bombs) if (o.live && o.cell == c && !chain.Contains(o)) chain.Add(o);
                    if (cell[c] == CCrate) { crates.Add(c); if (!b.pierce) break; }
                }
                // Packs each arm's reach into 4 bits: bits 0–3 for +z, 4–7 for −z, 8–11 for +x,
                // 12–15 for −x. For example, reaches 2, 0, 3, 1 give 0x1302. The longest possible
                // arm on this board is 12 cells, so 4 bits are enough.
                packed |= (reach & 15) << d * 4;
            }
            // c carries packed in its low 16 bits and the id's low 15 bits above them. Apply
            // splits them again with >> 16 and & 0xffff, and keeping 15 bits leaves the sign bit
            // clear.
            R.Emit(E_Boom, b.owner, b.range, b.cell, b.flags, 0, packed | (b.id & 0x7fff) << 16);
            for (int c = 0; c < cell.Length; c++)
            {
                if (!InCross(b.cell, packed, c)) continue;
                // Masks older than FireTime are reset before this blast's bits are ORed in. Blasts
                // that overlap within FireTime combine, so a cell lit by two teams hurts both.
                if (R.clock - fireStamp[c] > FireTime) { fireTeams[c] = 0; fireSelf[c] = 0; }
                fireTeams[c] |= teams;
                fireSelf[c] |= self;
                fireStamp[c] = R.clock;
            }
            foreach (int c in crates)
            {
                // Each crate hit drops loot with a 48% chance, and that loot can be a curse. The
                // cell is cleared in Apply, not here.
                int loot = R.rng.Next(100) < 48 ? RollPow(true) : 0;
                R.Emit(E_Crate, 0, loot, c, 0, 0, 0);
            }
            foreach (var o in R.players)
            {
                if (!o.Active) continue;
                int c = CellAt(o.pos.x, o.pos.z);
                if (c >= 0 && InCross(b.cell, packed, c) && Hurts(o, teams, self)) HostBurn(o);
            }
            // Frost only affects players this blast could hurt, ignoring the self bit, and only in
            // the free cells just past each arm's end (FrostZone).
            if (b.Frost)
            {
                foreach (var o in R.players)
                {
                    if (!o.Active || !Hurts(o, teams, 0)) continue;
                    int c = CellAt(o.pos.x, o.pos.z);
                    if (c >= 0 && FrostZone(b.cell, packed, c)) R.Emit(22, o.idx, 0, 0, 0, 0, 1500);
                }
            }
            // Chained bombs explode after this bomb's effects, each with this bomb passed as the
            // igniter so team-mate chains can spare their owners.
            foreach (var o in chain) HostExplode(o, b);
        }

        // gelo: até 2 células além da ponta de cada braço
        private bool FrostZone(int center, int packed, int c)
        {
            // Reads each arm's reach back out of packed and tests the cells at reach + 1 and reach
            // + 2 in that direction, stopping at the edge or at any cell that is not empty. For
            // example, an arm of reach 2 towards +x from (4,5) adds (7,5) and (8,5) when both are
            // empty.
            int cx = center % GW, cz = center / GW;
            for (int d = 0; d < 4; d++)
            {
                int reach = packed >> d * 4 & 15;
                for (int k = reach + 1; k <= reach + 2; k++)
                {
                    int t = Idx(cx + DX[d] * k, cz + DZ[d] * k);
                    if (t < 0 || cell[t] != CEmpty) break;
                    if (t == c) return true;
                }
            }
            return false;
        }

        private bool Valid(int i) => i >= 0 && i < R.players.Count;

        /// <summary>
        /// Tests cell c against the packed arm lengths. The centre always counts. A cell in the
        /// same column uses the +z or −z length, a cell in the same row the +x or −x length. For
        /// example, with 0x1302 centred on (6,5): (6,7) is in, (6,4) is out and (5,5) is in.
        /// </summary>
        private static bool InCross(int center, int packed, int c)
        {
            if (c == center) return true;
            int cx = center % GW, cz = center / GW, tx = c % GW, tz = c / GW;
            if (tx == cx)
            {
                int dz = tz - cz;
                return dz > 0 ? dz <= (packed & 15) : -dz <= (packed >> 4 & 15);
            }
            if (tz == cz)
            {
                int dx = tx - cx;
                return dx > 0 ? dx <= (packed >> 8 & 15) : -dx <= (packed >> 12 & 15);
            }
            return false;
        }

        public override bool HostOver() => R.TeamsAlive() <= 1;

        /// <summary>
        /// A kicked bomb can enter a cell only when it is empty, holds no other live bomb and has
        /// no active player on it. self is excluded so a bomb never blocks itself.
        /// </summary>
        private bool SlideOpen(int c, Bomb self)
        {
            if (c < 0 || cell[c] != CEmpty) return false;
            for (int i = 0; i < bombs.Count; i++) if (bombs[i] != self && bombs[i].live && bombs[i].cell == c) return false;
            foreach (var o in R.players) if (o.Active && CellAt(o.pos.x, o.pos.z) == c) return false;
            return true;
        }

        /// <summary>
        /// Applies one emitted event. Each case reads the fields in the order the matching Emit
        /// wrote them (p, q, a, b, then c) and changes the board, bombs, per-player stats and
        /// effects to match. Events that change where fire can reach increase dangerVer so bots
        /// replan.
        /// </summary>
        public override void Apply(MgEv e)
        {
            switch (e.t)
            {
                case E_Bomb:
                {
                    Bomb b = null;
                    // Reuses the first dead bomb in the pool and builds new geometry only when
                    // none is free.
                    foreach (var o in bombs) if (!o.live) { b = o; break; }
                    if (b == null) { b = NewBomb(); bombs.Add(b); }
                    b.id = e.c; b.cell = e.a; b.owner = e.p; b.range = e.q; b.flags = e.b;
                    b.pierce = (e.b & BfPierce) != 0;
                    b.team = TeamOf(e.p); b.mover = e.p; b.noSelf = false;
                    // Remote bombs get 10 s, short-fuse bombs 1.35 s and others 2 s. Remote takes
                    // precedence when both flags are set.
                    b.fuse = b.Remote ? RemoteFuse : (e.b & BfFast) != 0 ? FastFuse : Fuse;
                    // flyT 99 counts as already landed. glowStep -1 forces TickBombs to repaint
                    // the fuse windows on its next pass.
                    b.t = 0f; b.pop = 0f; b.live = true; b.slide = -1; b.glowStep = -1; b.flyT = 99f;
                    b.lp = CellPos(b.cell);
                    b.tr.gameObject.SetActive(true);
                    b.tr.localPosition = b.lp;
                    b.tr.localScale = Vector3.one * (b.Mega ? 1.4f : 1f);
                    // Spends a mega charge first, otherwise a frost charge, the same order
                    // HostPlace chose the flags in.
                    if (Valid(e.p) && e.p < megaN.Length)
                    {
                        if (b.Mega) megaN[e.p] = Mathf.Max(0, megaN[e.p] - 1);
                        else if (b.Frost) frostN[e.p] = Mathf.Max(0, frostN[e.p] - 1);
                    }
                    Color col = Valid(e.p) ? R.players[e.p].color : Color.white;
                    // The seal colour shows the strongest flag: mega, then frost, remote, pierce,
                    // else the owner's colour.
                    Material mat = VoxelFactory.Unlit(b.Mega ? PowColor(PowMega) : b.Frost ? PowColor(PowFrost) : b.Remote ? PowColor(PowRemote) : b.pierce ? PowColor(PowPierce) : col);
                    foreach (var mr in b.ringR) if (mr != null) mr.sharedMaterial = mat;
                    if (b.Mega) { Sfx.Play(Snd.HeavyHit, 0.3f, 0.7f, 0.06f); Fx.Shake(0.05f, 0.1f); }
                    Sfx.Play(Snd.Pop, 0.45f, 1.15f, 0.05f);
                    Sfx.Play(Snd.Rune, 0.18f, 1.5f, 0.1f);
                    Fx.Ring(R.origin + b.lp, 0.4f, col, 14, 3f, 0.15f, 0.3f, 0.45f);
                    if (Valid(e.p) && R.players[e.p].av != null) R.players[e.p].av.Swing(5, 0.26f);
                    dangerVer++;
                    break;
                }
                case E_Boom:
                {
                    // Splits c back into the 15-bit id and the packed arms. Any bomb with that id,
                    // or still live on the centre cell, is removed.
                    int id = e.c >> 16, packed = e.c & 0xffff;
                    foreach (var o in bombs) if ((o.id & 0x7fff) == id || (o.live && o.cell == e.a)) KillBomb(o);
                    int cx = e.a % GW, cz = e.a / GW;
                    // The centre is lit as step 0, which draws two crossed flames there.
                    Ignite(e.a, e.p, 0, 0, false);
                    int total = 0;
                    for (int d = 0; d < 4; d++)
                    {
                        int reach = packed >> d * 4 & 15;
                        total += reach;
                        // Each arm cell is lit with its distance k, so flames appear in delayed
                        // sequence, and the last cell gets the shorter tip flame.
                        for (int k = 1; k <= reach; k++) Ignite(Idx(cx + DX[d] * k, cz + DZ[d] * k), e.p, k, d, k == reach);
                    }
                    Vector3 lp = CellPos(e.a), wp = R.origin + lp;
                    Color col = Valid(e.p) ? R.players[e.p].color : Hex("c06aff");
                    Fx.Burst(wp + Vector3.up * 0.9f, Hex("ffe07a"), 24, 10f, 0.2f, 0.6f);
                    Fx.Burst(wp + Vector3.up * 0.6f, (e.b & BfPierce) != 0 ? Hex("ff5a6a") : Hex("c06aff"), 14, 7f, 0.16f, 0.5f);
                    Fx.Burst(wp + Vector3.up * 0.3f, Hex("3a3440"), 10, 4f, 0.22f, 0.9f, 2f, 1.2f);
                    // Larger blasts get larger shockwaves: total is the sum of the four arm
                    // lengths.
                    Fx.Shockwave(wp, 1.4f + total * 0.12f, col, 1f);
                    for (int d = 0; d < 4; d++)
                    {
                        int reach = packed >> d * 4 & 15;
                        if (reach > 0) Fx.Sparks(wp + Vector3.up * 0.6f, new Vector3(DX[d], 0.15f, DZ[d]), Hex("ffd27a"), 5, 10f + reach * 2.5f, 0.25f, 0.35f);
                    }
                    FlashLight(lp + Vector3.up * 1.4f, 2.5f + total * 0.12f);
                    if ((e.b & BfMega) != 0)
                    {
                        Fx.Shockwave(wp, 3.5f + total * 0.15f, PowColor(PowMega), 1.6f);
                        Fx.Burst(wp + Vector3.up * 1.2f, PowColor(PowMega), 22, 12f, 0.24f, 0.6f);
                        Sfx.Play(Snd.UltBoom, 0.4f, 1.2f, 0.06f);
                        // Mega blasts add 10 to total, which raises the shake and can reach the
                        // thunder threshold below.
                        total += 10;
                    }
                    if ((e.b & BfFrost) != 0)
                    {
                        Color ice = PowColor(PowFrost);
                        for (int c = 0; c < cell.Length; c++)
                        {
                            if (!FrostZone(e.a, packed, c)) continue;
                            Vector3 fp = R.origin + CellPos(c);
                            Fx.Burst(fp + Vector3.up * 0.5f, ice, 8, 4f, 0.16f, 0.6f);
                            Fx.Ring(fp, 0.3f, Color.white, 12, 3f, 0.15f, 0.3f, 0.45f);
                            Fx.Mote(fp + Vector3.up * 0.3f, Vector3.up * 1.2f, Color.white, ice, 0.2f, 0.7f, 0f);
                        }
                        Fx.Burst(wp + Vector3.up, ice, 18, 8f, 0.18f, 0.6f);
                        Sfx.Play(Snd.Freeze, 0.4f, 1.1f, 0.06f);
                    }
                    float near = 0.4f;
                    MgPlayer me = R.Me;
                    // near is 1 at the local player's position and 0 at 14 m or more. A dead or
                    // missing local player uses 0.4.
                    if (me != null && me.alive) near = 1f - Mathf.Clamp01((me.pos - lp).magnitude / 14f);
                    Fx.Shake(Mathf.Lerp(0.07f, 0.24f, near) + total * 0.004f, 0.22f);
                    Sfx.Play(Snd.Explosion, Mathf.Lerp(0.35f, 0.6f, near), 1.15f, 0.06f);
                    // Thunder needs at least 14: for example a mega blast with four or more arm
                    // cells, or arms of 4, 4, 3 and 3.
                    if (total >= 14) Sfx.Play(Snd.Thunder, 0.22f, 1.5f, 0.06f);
                    dangerVer++;
                    break;
                }
                case E_Crate:
                {
                    int c = e.a;
                    // Ignores cell indexes outside the board.
                    if (c < 0 || c >= cell.Length) break;
                    cell[c] = CEmpty;
                    BreakCrateVisual(c, true);
                    // q is the loot rolled by the host, 0 for none.
                    if (e.q > 0)
                    {
                        SetPow(c, e.q);
                        Fx.Ring(R.origin + CellPos(c), 0.5f, PowColor(e.q), 16, 4f, 0.15f, 0.3f, 0.45f);
                        Sfx.Play(Snd.Rune, 0.25f, 1.7f, 0.1f);
                    }
                    dangerVer++;
                    break;
                }
                case E_PowTake:
                {
                    int c = e.a;
                    // Takes the position before SetPow clears the cell. An off-board index uses
                    // the origin only for the effects.
                    Vector3 at = c >= 0 && c < pow.Length ? CellPos(c) : Vector3.zero;
                    if (c >= 0 && c < pow.Length) SetPow(c, 0);
                    if (!Valid(e.p)) break;
                    int i = e.p;
                    MgPlayer pl = R.players[i];
                    string label;
                    switch (e.q)
                    {
                        // Each case applies one power-up with its cap. Flags stay on for the rest
                        // of the round, and ghost is timed.
                        case PowBomb: maxBombs[i] = Mathf.Min(8, maxBombs[i] + 1); label = "+1 bomba"; break;
                        case PowRange: range[i] = Mathf.Min(10, range[i] + 1); label = "+1 alcance"; break;
                        case PowSpeed: speedLv[i] = Mathf.Min(4, speedLv[i] + 1); label = "+velocidade"; break;
                        case PowKick: kick[i] = true; label = "+chute"; break;
                        case PowPierce: pierce[i] = true; label = "orbe perfurante"; break;
                        case PowLine: line[i] = true; label = "linha de bombas"; break;
                        case PowRemote: remote[i] = true; label = "detonador"; break;
                        case PowMega: megaN[i] = Mathf.Min(3, megaN[i] + 1); label = "orbe colossal"; break;
                        case PowThrow: throwB[i] = true; label = "arremesso"; break;
                        case PowRegen: regen[i] = true; shield[i] = true; ShieldVis(i, true); label = "bolha eterna"; break;
                        case PowGhost: ghostT[i] = GhostTime; label = "passo fantasma"; break;
                        case PowFrost: frostN[i] = Mathf.Min(4, frostN[i] + 2); label = "orbes de gelo"; break;
                        case PowFast: fast[i] = true; label = "pavio curto"; break;
                        case PowCurse:
                            // The host rolls the curse id as 1 to 5 into b when the pickup happens
                            // in Tick. The clamp keeps any other value inside that range.
                            curse[i] = Mathf.Clamp((int)e.b, 1, 5);
                            curseT[i] = CurseTime;
                            curseCd[i] = 1.2f;
                            label = CurseName(curse[i]);
                            Sfx.Play(Snd.DarkMagic, 0.4f, 0.9f, 0f);
                            break;
                        // Shield (id 4) and any unknown id land here and give a bubble.
                        default: shield[i] = true; ShieldVis(i, true); label = "bolha protetora"; break;
                    }
                    Color col = PowColor(e.q);
                    if (pl.av != null) { Fx.Text(label, pl.av.Head, col, 1f, 1f); pl.av.Land(); }
                    Fx.Ring(R.origin + at, 0.3f, col, 18, 5f, 0.15f, 0.3f, 0.45f);
                    Fx.Burst(R.origin + at + Vector3.up * 1f, col, 12, 5f, 0.12f, 0.5f);
                    Fx.Pillar(R.origin + at, col, 3f, 0.7f, 0.35f);
                    if (e.q != PowCurse) Sfx.Play(Snd.Loot, 0.45f, 1.3f, 0f);
                    // Ids from PowShield up, except the curse, also play the level-up sound, which
                    // covers everything but bomb, range and speed.
                    if (e.q >= PowShield && e.q != PowCurse) Sfx.Play(Snd.LevelUp, 0.25f, 1.4f, 0f);
                    break;
                }
                case E_Curse:
                {
                    if (!Valid(e.p) || e.p >= curse.Length) break;
                    MgPlayer pl = R.players[e.p];
                    // b = 1 only reports a failed bomb drop while cursed and changes no state.
                    if (e.b == 1)
                    {
                        // tentou soltar bomba amaldiçoado
                        if (pl.av != null) Fx.Text("amaldiçoado!", pl.av.Head, PowColor(PowCurse), 0.8f, 0.6f);
                        break;
                    }
                    // q is the new curse id, where 0 clears it. c is the duration in milliseconds,
                    // ignored when clearing.
                    curse[e.p] = e.q;
                    curseT[e.p] = e.q > 0 ? e.c / 1000f : 0f;
                    curseCd[e.p] = 1.2f;
                    if (e.q > 0 && pl.av != null)
                    {
                        Fx.Text(CurseName(e.q), pl.av.Head, PowColor(PowCurse), 1f, 1f);
                        Fx.Burst(pl.av.Head, Hex("6a3a8a"), 14, 5f, 0.14f, 0.6f);
                        Sfx.Play(Snd.DarkMagic, 0.35f, 1f, 0f);
                    }
                    break;
                }
                case E_Throw:
                {
                    Bomb b = FindBomb(e.c);
                    if (b == null || e.a < 0 || e.a >= cell.Length) break;
                    // flyFrom is the current drawn spot and flyT 0 starts the arc in TickBombs.
                    // The logical cell jumps to the landing cell at once, so BombAt and blocking
                    // see the bomb there while it is still in the air.
                    b.flyFrom = b.lp; b.flyT = 0f; b.slide = -1;
                    b.cell = e.a; b.lp = CellPos(e.a);
                    if (Valid(e.p))
                    {
                        // The thrower becomes mover, and the bomb takes the thrower's team for
                        // friendly-fire checks.
                        b.mover = e.p;
                        b.team = TeamOf(e.p);
                        if (R.players[e.p].av != null) R.players[e.p].av.Swing(5, 0.3f);
                    }
                    Sfx.Play(Snd.Boing, 0.35f, 1.2f, 0.06f);
                    dangerVer++;
                    break;
                }
                case E_Shield:
                {
                    if (!Valid(e.p)) break;
                    // q 1 gives a bubble and q 0 pops it. Any other value clears the shield
                    // without either effect.
                    shield[e.p] = e.q == 1;
                    ShieldVis(e.p, shield[e.p]);
                    MgPlayer pl = R.players[e.p];
                    if (e.q == 1)
                    {
                        if (pl.av != null) Fx.Ring(pl.av.root.position, 0.4f, Hex("bdf0ff"), 18, 4f, 0.15f, 0.3f, 0.45f);
                        Sfx.Play(Snd.Heal, 0.3f, 1.4f, 0f);
                    }
                    if (e.q == 0)
                    {
                        // bolha estourou
                        if (pl.av != null) Fx.Burst(pl.av.Head, Hex("7ad8ff"), 18, 6f, 0.14f, 0.6f);
                        Sfx.Play(Snd.Splash, 0.5f, 1.4f, 0f);
                        // A pop also sets 1 s of invulnerability on this side, matching what
                        // HostBurn did on the host.
                        pl.invulnT = 1f;
                    }
                    break;
                }
                case E_Crush:
                    Crush(e.a);
                    break;
                case E_Kick:
                {
                    Bomb b = FindBomb(e.c);
                    if (b == null || e.a < 0 || e.a >= cell.Length) break;
                    // a is the kicked bomb's current cell. The slide starts there in direction q
                    // and TickBombs moves the logical cell forward as it goes.
                    b.cell = e.a;
                    b.lp = CellPos(b.cell);
                    b.slide = Mathf.Clamp((int)e.q, 0, 3);
                    if (Valid(e.p)) { b.mover = e.p; b.team = TeamOf(e.p); }
                    Sfx.Play(Snd.Bonk, 0.5f, 1.1f, 0.06f);
                    Fx.Burst(R.origin + b.lp + Vector3.up * 0.6f, Color.white, 8, 5f, 0.12f, 0.35f);
                    // Sparks fly opposite to the slide, from the side the kick hit.
                    Fx.Sparks(R.origin + b.lp + Vector3.up * 0.4f, -new Vector3(DX[b.slide], 0f, DZ[b.slide]), Hex("ffd23f"), 6, 8f, 0.4f, 0.3f);
                    if (Valid(e.p) && R.players[e.p].av != null) R.players[e.p].av.Swing(0, 0.22f);
                    dangerVer++;
                    break;
                }
                case E_BombStop:
                {
                    Bomb b = FindBomb(e.c);
                    if (b == null || e.a < 0 || e.a >= cell.Length) break;
                    // The bonk plays only if this side still thought the bomb was sliding. Then
                    // the bomb snaps to the host's cell.
                    if (b.slide >= 0) Sfx.Play(Snd.Bonk, 0.25f, 0.8f, 0.06f);
                    b.slide = -1;
                    b.cell = e.a;
                    b.lp = CellPos(e.a);
                    dangerVer++;
                    break;
                }
                case E_PowDrop:
                {
                    int c = e.a;
                    if (c < 0 || c >= cell.Length) break;
                    SetPow(c, e.q);
                    // Starts the 0.7 s fall. SetPow resets powDrop, so it has to be set after that
                    // call.
                    powDrop[c] = 0.7f;
                    Fx.Ring(R.origin + CellPos(c), 0.6f, PowColor(e.q), 20, 3f, 0.15f, 0.3f, 0.45f);
                    Sfx.Play(Snd.Portal, 0.25f, 1.6f, 0.05f);
                    break;
                }
            }
        }

        private void KillBomb(Bomb o)
        {
            // Pooled rather than removed: the bomb stays in the list, hidden, for E_Bomb to reuse.
            o.live = false;
            o.slide = -1;
            if (o.tr != null) o.tr.gameObject.SetActive(false);
        }

        private void BreakCrateVisual(int c, bool loud)
        {
            // Returns early when no crate object is left, so Crush and ReadSnap can call it on any
            // cell.
            if (crateT[c] == null) return;
            Vector3 at = CellPos(c) + Vector3.up * 0.8f;
            int kind = crateKind[c];
            Color wood = kind == 0 ? Hex("8a5a32") : kind == 1 ? Hex("7a4e2c") : Hex("6a6478");
            Color trim = kind == 0 ? Hex("a8b0bc") : kind == 1 ? Hex("8a8f98") : Hex("c9a24a");
            Debris(at, wood, 6);
            Debris(at, trim, 3);
            Fx.Burst(R.origin + at, wood, 14, 7f, 0.2f, 0.7f);
            Fx.Burst(R.origin + at, Hex("6affd0"), 6, 5f, 0.12f, 0.5f);
            Fx.Burst(R.origin + at - Vector3.up * 0.5f, Hex("4a4450"), 8, 3f, 0.25f, 0.9f, 1f, 1f);
            UnityEngine.Object.Destroy(crateT[c].gameObject);
            crateT[c] = null;
            // loud is false for siege crushes and snapshot corrections, which skip the break
            // sounds but keep the debris.
            if (loud)
            {
                Sfx.Play(Snd.Creak, 0.35f, 1.5f, 0.06f);
                if (kind == 2) Sfx.Play(Snd.Shatter, 0.25f, 1.3f, 0.06f);
            }
        }

        // bloco corrompido do cerco: cai do alto com aviso no chão
        private void Crush(int c)
        {
            // A pillar cell cannot be crushed again, so a repeated event or snapshot leaves it
            // alone.
            if (c < 0 || c >= cell.Length || cell[c] == CPillar) return;
            BreakCrateVisual(c, false);
            SetPow(c, 0);
            foreach (var o in bombs) if (o.live && o.cell == c) KillBomb(o);
            // The cell becomes solid right away, so movement, blast arms and bots treat it as a
            // wall while the block is still falling. The host eliminates players there separately,
            // after CrushFallTime.
            cell[c] = CPillar;
            // The block starts 14 m up. Tick lowers it as 14 − t² · 40, which reaches the floor
            // after about 0.59 s, close to CrushFallTime.
            Transform blk = VoxelFactory.Pivot(R.arenaRoot, CellPos(c) + Vector3.up * 14f, "BlocoCorrompido");
            Color corpo = Hex("3a2454"), brilho = Hex("c06aff"), veio = Hex("e0a0ff");
            VoxelFactory.Cube(blk, new Vector3(0f, 0.9f, 0f), new Vector3(1.9f, 1.8f, 1.9f), corpo, false, false, true, "v");
            VoxelFactory.Cube(blk, new Vector3(0f, 0.9f, 0f), new Vector3(1.96f, 0.14f, 1.96f), Hex("2a1840"), false, false, true, "v");
            VoxelFactory.Cube(blk, new Vector3(0f, 1.82f, 0f), new Vector3(1.5f, 0.06f, 1.5f), brilho, true, false, false, "v");
            VoxelFactory.Cube(blk, new Vector3(0.96f, 0.9f, 0.2f), new Vector3(0.04f, 1.2f, 0.18f), veio, true, false, false, "v");
            VoxelFactory.Cube(blk, new Vector3(-0.96f, 1.1f, -0.3f), new Vector3(0.04f, 0.9f, 0.16f), veio, true, false, false, "v");
            VoxelFactory.Cube(blk, new Vector3(-0.2f, 0.8f, -0.96f), new Vector3(0.18f, 1.1f, 0.04f), veio, true, false, false, "v");
            VoxelFactory.Cube(blk, new Vector3(0.3f, 1f, 0.96f), new Vector3(0.16f, 0.8f, 0.04f), veio, true, false, false, "v");
            VoxelFactory.Cube(blk, new Vector3(0.5f, 2f, 0.4f), new Vector3(0.3f, 0.4f, 0.3f), Hex("5a3a7a"), false, false, true, "v");
            VoxelFactory.Cube(blk, new Vector3(-0.45f, 1.98f, -0.3f), new Vector3(0.24f, 0.32f, 0.24f), Hex("5a3a7a"), false, false, true, "v");
            VoxelFactory.Cube(blk, new Vector3(0f, 2.12f, 0f), new Vector3(0.3f, 0.5f, 0.3f), brilho, true, false, false, "v");
            crushT[c] = blk;
            crushFall[c] = 0f;
            // Replaces any earlier warning mark on the cell rather than stacking them.
            if (crushMark[c] != null) UnityEngine.Object.Destroy(crushMark[c].gameObject);
            Transform mark = VoxelFactory.Pivot(R.arenaRoot, CellPos(c) + Vector3.up * 0.03f, "AvisoQueda");
            Color red = Hex("ff4a5a");
            VoxelFactory.Cube(mark, new Vector3(0f, 0f, 0.85f), new Vector3(1.8f, 0.04f, 0.14f), red, true, false, false, "v");
            VoxelFactory.Cube(mark, new Vector3(0f, 0f, -0.85f), new Vector3(1.8f, 0.04f, 0.14f), red, true, false, false, "v");
            VoxelFactory.Cube(mark, new Vector3(0.85f, 0f, 0f), new Vector3(0.14f, 0.04f, 1.8f), red, true, false, false, "v");
            VoxelFactory.Cube(mark, new Vector3(-0.85f, 0f, 0f), new Vector3(0.14f, 0.04f, 1.8f), red, true, false, false, "v");
            VoxelFactory.Cube(mark, Vector3.zero, new Vector3(1.4f, 0.02f, 1.4f), Hex("401018"), true, false, false, "v");
            crushMark[c] = mark;
            dangerVer++;
        }

        private void Ignite(int c, int owner, int k, int d, bool tip)
        {
            if (c < 0 || c >= fire.Length) return;
            // Every lit cell burns for FireTime (0.45 s) from this moment. The host reads that as
            // a hazard above 0.05.
            fire[c] = FireTime;
            fireOwner[c] = owner;
            Vector3 lp = CellPos(c);
            // The centre gets two crossed flames. Arm cells get one flame turned along their axis,
            // delayed 0.028 s per step so the fire sweeps outward. The tip flame is shorter and
            // pulled back 0.2 m.
            if (k == 0)
            {
                SpawnFlame(lp, true, 1.05f, 1.25f, 0f);
                SpawnFlame(lp, false, 1.05f, 1.25f, 0f);
            }
            else
            {
                Vector3 dir = new Vector3(DX[d], 0f, DZ[d]);
                SpawnFlame(tip ? lp - dir * 0.2f : lp, d >= 2, tip ? 0.8f : 1.02f, tip ? 0.85f : 1f, k * 0.028f);
            }
            SpawnScorch(lp);
            // fogo queima prêmio solto no chão
            if (pow[c] > 0 && cell[c] == CEmpty)
            {
                Fx.Burst(R.origin + lp + Vector3.up * 0.8f, PowColor(pow[c]), 8, 4f, 0.12f, 0.4f);
                SetPow(c, 0);
            }
            // Extra sparks appear on odd steps and at the tip, so long arms are not overloaded
            // with bursts.
            if (k > 0 && (k % 2 == 1 || tip)) Fx.Burst(R.origin + lp + Vector3.up * 0.6f, Hex("ff9a3c"), 5, 5f, 0.14f, 0.4f);
            Fx.Mote(R.origin + lp + Vector3.up * 0.8f, Vector3.up * 3f + Random.insideUnitSphere, Hex("fff0a0"), Hex("ff5a2a"), 0.16f, 0.5f, 0f);
        }

        private void SpawnFlame(Vector3 lp, bool alongX, float len, float wid, float delay)
        {
            Flame f = null;
            // Reuses the first hidden flame. A new one is built only when all are in use.
            for (int i = 0; i < flames.Count; i++) if (!flames[i].t.gameObject.activeSelf) { f = flames[i]; break; }
            if (f == null)
            {
                Transform t = VoxelFactory.Pivot(R.arenaRoot, Vector3.zero, "Chama");
                VoxelFactory.Cube(t, Vector3.zero, new Vector3(1.25f, 0.75f, 1f), Hex("ff5a2a"), true, false, false, "v");
                VoxelFactory.Cube(t, new Vector3(0f, 0.12f, 0f), new Vector3(0.9f, 0.95f, 1.02f), Hex("ffa53c"), true, false, false, "v");
                VoxelFactory.Cube(t, new Vector3(0f, 0.22f, 0f), new Vector3(0.46f, 1.1f, 1.04f), Hex("fff2c0"), true, false, false, "v");
                VoxelFactory.Cube(t, new Vector3(0.2f, 0.55f, 0.2f), new Vector3(0.3f, 0.36f, 0.3f), Hex("ffd27a"), true, false, false, "v");
                VoxelFactory.Cube(t, new Vector3(-0.18f, 0.5f, -0.25f), new Vector3(0.24f, 0.3f, 0.24f), Hex("ff7a3a"), true, false, false, "v");
                f = new Flame { t = t };
                flames.Add(f);
            }
            f.t.localPosition = lp + Vector3.up * 0.5f;
            f.t.localRotation = alongX ? Quaternion.Euler(0f, 90f, 0f) : Quaternion.identity;
            f.t.localScale = Vector3.zero;
            // A negative life is the start delay. TickFx keeps the flame at zero scale until life
            // passes 0.
            f.life = -delay;
            f.max = FireTime;
            f.len = len;
            f.wid = wid;
            f.seed = Random.value * 10f;
            f.t.gameObject.SetActive(true);
        }

        private void SpawnScorch(Vector3 lp)
        {
            Scorch s;
            // Builds up to 48 scorch marks. After that it reuses them in turn through scorchNext.
            if (scorches.Count < 48)
            {
                Transform t = VoxelFactory.Pivot(R.arenaRoot, Vector3.zero, "Queimado");
                VoxelFactory.Cube(t, Vector3.zero, new Vector3(1.5f, 0.012f, 1.5f), Hex("181218"), true, false, false, "v");
                VoxelFactory.Cube(t, new Vector3(0.3f, 0.004f, -0.2f), new Vector3(0.5f, 0.012f, 0.3f), Hex("2a1a2a"), true, false, false, "v");
                s = new Scorch { t = t };
                scorches.Add(s);
            }
            else
            {
                s = scorches[scorchNext % scorches.Count];
                scorchNext++;
            }
            s.t.localPosition = lp + new Vector3(Random.Range(-0.1f, 0.1f), 0.012f, Random.Range(-0.1f, 0.1f));
            s.t.localRotation = Quaternion.Euler(0f, Random.Range(0, 4) * 90f, 0f);
            s.t.localScale = Vector3.one * Random.Range(0.8f, 1.05f);
            s.life = 2.2f;
            s.t.gameObject.SetActive(true);
        }

        private void Debris(Vector3 lp, Color col, int n)
        {
            for (int i = 0; i < n; i++)
            {
                Deb d;
                // Up to 72 debris pieces. Later calls reuse pieces in turn and repaint them with
                // this call's colour.
                if (debris.Count < 72)
                {
                    GameObject go = VoxelFactory.Cube(R.arenaRoot, Vector3.zero, Vector3.one, col, false, false, false, "Estilhaco");
                    d = new Deb { t = go.transform, mr = go.GetComponent<MeshRenderer>() };
                    debris.Add(d);
                }
                else
                {
                    d = debris[debNext % debris.Count];
                    debNext++;
                }
                if (d.mr != null) d.mr.sharedMaterial = VoxelFactory.Lit(col);
                Vector3 dir = Random.onUnitSphere;
                // The vertical part is forced upward, between 0.4 and 1.2 of the raw direction
                // before normalising, so pieces burst up and not into the floor.
                dir.y = Mathf.Abs(dir.y) * 0.8f + 0.4f;
                d.v = dir.normalized * Random.Range(4f, 9f);
                d.spin = new Vector3(Random.Range(-600f, 600f), Random.Range(-600f, 600f), Random.Range(-600f, 600f));
                d.life = Random.Range(0.7f, 1.1f);
                d.t.localPosition = lp + Random.insideUnitSphere * 0.4f;
                d.t.localRotation = Random.rotation;
                d.t.localScale = new Vector3(Random.Range(0.14f, 0.3f), Random.Range(0.08f, 0.2f), Random.Range(0.2f, 0.5f));
                d.t.gameObject.SetActive(true);
            }
        }

        private void FlashLight(Vector3 lp, float peak)
        {
            Lamp lamp;
            // Keeps at most three point lights and reuses them in turn. Each flash fades linearly
            // over 0.3 s from a peak clamped to 1.5–5.
            if (lamps.Count < 3)
            {
                GameObject go = new GameObject("LuzExplosao");
                go.transform.SetParent(R.arenaRoot, false);
                Light l = go.AddComponent<Light>();
                l.type = LightType.Point;
                l.range = 8f;
                l.shadows = LightShadows.None;
                l.color = Hex("ffb060");
                l.intensity = 0f;
                lamp = new Lamp { l = l };
                lamps.Add(lamp);
            }
            else
            {
                lamp = lamps[lampNext % lamps.Count];
                lampNext++;
            }
            lamp.l.transform.localPosition = lp;
            lamp.peak = Mathf.Clamp(peak, 1.5f, 5f);
            lamp.life = 0.3f;
            lamp.l.enabled = true;
            lamp.l.intensity = lamp.peak;
        }

        // alma que sobe de quem morreu
        private void SpawnGhost(Vector3 lp, Color col)
        {
            // Not pooled: TickFx destroys each ghost after its 1.8 s life.
            Transform t = VoxelFactory.Pivot(R.arenaRoot, lp, "Alma");
            Color c = Color.Lerp(col, Color.white, 0.7f);
            VoxelFactory.Cube(t, new Vector3(0f, 0.55f, 0f), new Vector3(0.6f, 0.55f, 0.55f), c, true, false, false, "v");
            VoxelFactory.Cube(t, new Vector3(0f, 0.1f, 0f), new Vector3(0.5f, 0.45f, 0.45f), c, true, false, false, "v");
            VoxelFactory.Cube(t, new Vector3(-0.12f, -0.2f, 0f), new Vector3(0.18f, 0.25f, 0.3f), c, true, false, false, "v");
            VoxelFactory.Cube(t, new Vector3(0.14f, -0.25f, 0.05f), new Vector3(0.16f, 0.2f, 0.26f), c, true, false, false, "v");
            VoxelFactory.Cube(t, new Vector3(-0.13f, 0.6f, -0.28f), new Vector3(0.12f, 0.14f, 0.02f), Hex("2a1e40"), true, false, false, "v");
            VoxelFactory.Cube(t, new Vector3(0.13f, 0.6f, -0.28f), new Vector3(0.12f, 0.14f, 0.02f), Hex("2a1e40"), true, false, false, "v");
            VoxelFactory.Cube(t, new Vector3(0f, 0.42f, -0.28f), new Vector3(0.14f, 0.1f, 0.02f), Hex("2a1e40"), true, false, false, "v");
            // Kept in a list so TickFx can float it upward, sway it and shrink it in its last 0.5
            // s.
            ghosts.Add(new Ghost { t = t, life = 1.8f });
        }

        private Bomb NewBomb()
        {
            // Builds a bomb's full visual tree once. Everything after this reuses it through the
            // pool.
            Bomb b = new Bomb();
            Transform root = VoxelFactory.Pivot(R.arenaRoot, Vector3.zero, "OrbeBomba");
            b.tr = root;
            VoxelFactory.Cube(root, new Vector3(0f, 0.02f, 0f), new Vector3(1.2f, 0.02f, 1.2f), Hex("100a18"), true, false, false, "v");
            // selo no chão, pintado com a cor do dono
            b.ring = VoxelFactory.Pivot(root, new Vector3(0f, 0.05f, 0f), "Selo");
            var ringR = new List<MeshRenderer>();
            for (int i = 0; i < 10; i++)
            {
                float a = i / 10f * Mathf.PI * 2f;
                GameObject go = VoxelFactory.Cube(b.ring, new Vector3(Mathf.Cos(a) * 0.78f, 0f, Mathf.Sin(a) * 0.78f), new Vector3(0.26f, 0.04f, 0.1f), Color.white, true, false, false, "v");
                go.transform.localRotation = Quaternion.Euler(0f, -a * Mathf.Rad2Deg + 90f, 0f);
                ringR.Add(go.GetComponent<MeshRenderer>());
            }
            b.ringR = ringR.ToArray();
            // corpo do orbe
            b.body = VoxelFactory.Pivot(root, new Vector3(0f, 0.72f, 0f), "Corpo");
            Color dark = Hex("2a1e40"), mid = Hex("3a2a58"), gold = Hex("c9a24a"), brass = Hex("e8c060");
            VoxelFactory.Cube(b.body, Vector3.zero, new Vector3(0.95f, 0.95f, 0.95f), dark, false, false, true, "v");
            VoxelFactory.Cube(b.body, Vector3.zero, new Vector3(1.15f, 0.62f, 0.62f), mid, false, false, true, "v");
            VoxelFactory.Cube(b.body, Vector3.zero, new Vector3(0.62f, 1.15f, 0.62f), mid, false, false, true, "v");
            VoxelFactory.Cube(b.body, Vector3.zero, new Vector3(0.62f, 0.62f, 1.15f), mid, false, false, true, "v");
            for (int i = 0; i < 12; i++)
            {
                float a = i / 12f * Mathf.PI * 2f;
                VoxelFactory.Cube(b.body, new Vector3(Mathf.Cos(a) * 0.6f, 0f, Mathf.Sin(a) * 0.6f), new Vector3(0.24f, 0.13f, 0.08f), gold, false, false, true, "v").transform.localRotation = Quaternion.Euler(0f, -a * Mathf.Rad2Deg + 90f, 0f);
            }
            // janelas que mudam de cor conforme o pavio
            var glow = new List<MeshRenderer>();
            // All eight windows start with the first fuse colour. TickBombs swaps their material
            // as prog advances.
            Color g0 = FuseCols[0];
            glow.Add(VoxelFactory.Cube(b.body, new Vector3(0.585f, 0.19f, 0f), new Vector3(0.03f, 0.2f, 0.32f), g0, true, false, false, "v").GetComponent<MeshRenderer>());
            glow.Add(VoxelFactory.Cube(b.body, new Vector3(-0.585f, 0.19f, 0f), new Vector3(0.03f, 0.2f, 0.32f), g0, true, false, false, "v").GetComponent<MeshRenderer>());
            glow.Add(VoxelFactory.Cube(b.body, new Vector3(0f, 0.19f, 0.585f), new Vector3(0.32f, 0.2f, 0.03f), g0, true, false, false, "v").GetComponent<MeshRenderer>());
            glow.Add(VoxelFactory.Cube(b.body, new Vector3(0f, 0.19f, -0.585f), new Vector3(0.32f, 0.2f, 0.03f), g0, true, false, false, "v").GetComponent<MeshRenderer>());
            glow.Add(VoxelFactory.Cube(b.body, new Vector3(0.585f, -0.19f, 0f), new Vector3(0.03f, 0.1f, 0.1f), g0, true, false, false, "v").GetComponent<MeshRenderer>());
            glow.Add(VoxelFactory.Cube(b.body, new Vector3(-0.585f, -0.19f, 0f), new Vector3(0.03f, 0.1f, 0.1f), g0, true, false, false, "v").GetComponent<MeshRenderer>());
            glow.Add(VoxelFactory.Cube(b.body, new Vector3(0f, -0.19f, 0.585f), new Vector3(0.1f, 0.1f, 0.03f), g0, true, false, false, "v").GetComponent<MeshRenderer>());
            glow.Add(VoxelFactory.Cube(b.body, new Vector3(0f, -0.19f, -0.585f), new Vector3(0.1f, 0.1f, 0.03f), g0, true, false, false, "v").GetComponent<MeshRenderer>());
            b.glow = glow.ToArray();
            // bocal e pavio
            VoxelFactory.Cube(b.body, new Vector3(0f, 0.6f, 0f), new Vector3(0.34f, 0.14f, 0.34f), brass, false, false, true, "v");
            VoxelFactory.Cube(b.body, new Vector3(0f, 0.72f, 0f), new Vector3(0.12f, 0.14f, 0.12f), Hex("5a4a3a"), false, false, true, "v");
            VoxelFactory.Cube(b.body, new Vector3(0.06f, 0.83f, 0f), new Vector3(0.12f, 0.1f, 0.1f), Hex("5a4a3a"), false, false, true, "v");
            VoxelFactory.Cube(b.body, new Vector3(0.14f, 0.9f, 0f), new Vector3(0.1f, 0.1f, 0.1f), Hex("6a5a4a"), false, false, true, "v");
            // The spark pivot is kept so TickBombs can jitter its scale and lower it along the
            // fuse.
            b.spark = VoxelFactory.Pivot(b.body, new Vector3(0.16f, 1f, 0f), "Faisca");
            VoxelFactory.Cube(b.spark, Vector3.zero, new Vector3(0.24f, 0.24f, 0.24f), Hex("ff9a3c"), true, false, false, "v").transform.localRotation = Quaternion.Euler(45f, 45f, 0f);
            VoxelFactory.Cube(b.spark, Vector3.zero, new Vector3(0.15f, 0.15f, 0.15f), Hex("fff0a0"), true, false, false, "v");
            VoxelFactory.Cube(b.body, new Vector3(-0.22f, 0.3f, -0.5f), new Vector3(0.16f, 0.12f, 0.06f), Hex("8a7ab0"), true, false, false, "v");
            return b;
        }

        // ícone em pixels: '.' vazio, 'o' claro, '*' faísca, resto na cor principal
        private void Pix(Transform parent, string[] rows, Color main, Color hi, Color spark)
        {
            // Each character other than '.' becomes a 0.085 m cube. The grid is centred on the
            // parent and row 0 is at the top. For example, in a 7-wide row, column 0 sits at −3 ·
            // 0.085 = −0.255.
            int rowsN = rows.Length;
            for (int r = 0; r < rowsN; r++)
            {
                string row = rows[r];
                for (int c = 0; c < row.Length; c++)
                {
                    char ch = row[c];
                    if (ch == '.') continue;
                    Color col = ch == 'o' ? hi : ch == '*' ? spark : main;
                    // Cubes are 0.24 deep, so the icon shows from both faces of the gem.
                    VoxelFactory.Cube(parent, new Vector3((c - (row.Length - 1) * 0.5f) * 0.085f, ((rowsN - 1) * 0.5f - r) * 0.085f, 0f), new Vector3(0.085f, 0.085f, 0.24f), col, true, false, false, "v");
                }
            }
        }

        private void SetPow(int c, int kind)
        {
            // Always resets powDrop and destroys the old visual, so a caller that wants the fall
            // animation sets powDrop afterwards.
            pow[c] = (byte)kind; powDrop[c] = 0f;
            if (powT[c] != null) { UnityEngine.Object.Destroy(powT[c].gameObject); powT[c] = null; }
            // Kind 0 or less only clears the cell.
            if (kind <= 0) return;
            Transform root = VoxelFactory.Pivot(R.arenaRoot, CellPos(c), "Premio");
            Color col = PowColor(kind);
            Transform halo = VoxelFactory.Pivot(root, new Vector3(0f, 0.04f, 0f), "Selo");
            for (int i = 0; i < 8; i++)
            {
                float a = i / 8f * Mathf.PI * 2f;
                VoxelFactory.Cube(halo, new Vector3(Mathf.Cos(a) * 0.62f, 0f, Mathf.Sin(a) * 0.62f), new Vector3(0.22f, 0.04f, 0.09f), col, true, false, false, "v").transform.localRotation = Quaternion.Euler(0f, -a * Mathf.Rad2Deg + 90f, 0f);
            }
            VoxelFactory.Cube(halo, Vector3.zero, new Vector3(0.9f, 0.02f, 0.9f), Color.Lerp(col, Color.black, 0.6f), true, false, false, "v");
            // Tick relies on the halo being child 0 and the gem child 1, so the creation order
            // here matters.
            Transform gem = VoxelFactory.Pivot(root, new Vector3(0f, 0.85f, 0f), "Gira");
            Color brass = Hex("e8c060");
            VoxelFactory.Cube(gem, Vector3.zero, new Vector3(0.74f, 0.74f, 0.16f), Color.Lerp(col, Color.black, 0.35f), true, false, false, "v");
            VoxelFactory.Cube(gem, new Vector3(0f, 0.42f, 0f), new Vector3(0.9f, 0.1f, 0.22f), brass, false, false, true, "v"); VoxelFactory.Cube(gem, new Vector3(0f, -0.42f, 0f), new Vector3(0.9f, 0.1f, 0.22f), brass, false, false, true, "v");
            VoxelFactory.Cube(gem, new Vector3(0.42f, 0f, 0f), new Vector3(0.1f, 0.74f, 0.22f), brass, false, false, true, "v"); VoxelFactory.Cube(gem, new Vector3(-0.42f, 0f, 0f), new Vector3(0.1f, 0.74f, 0.22f), brass, false, false, true, "v");
            VoxelFactory.Cube(gem, new Vector3(0f, 0.52f, 0f), new Vector3(0.14f, 0.14f, 0.14f), col, true, false, false, "v");
            // The icon index is clamped to 1..15 so an unexpected kind still picks a valid row.
            Pix(gem, Icons[Mathf.Clamp(kind, 1, Icons.Length - 1)], Color.Lerp(col, Color.white, 0.75f), Color.white, Hex("fff0a0"));
            powT[c] = root;
            Fx.Burst(R.origin + CellPos(c) + Vector3.up * 0.8f, col, 8, 4f, 0.12f, 0.5f);
        }

        private static Color PowColor(int kind)
        {
            // Shield, and any id not listed, falls through to the default bubble colour.
            switch (kind)
            {
                case PowBomb: return Hex("b07aff");   // +1 bomba
                case PowRange: return Hex("ff9a3c");   // +alcance
                case PowSpeed: return Hex("8affc8");   // +velocidade
                case PowKick: return Hex("ffd23f");   // chutar
                case PowPierce: return Hex("ff5a6a");   // fogo perfurante
                case PowLine: return Hex("ff8ae0");   // linha de bombas
                case PowRemote: return Hex("5aff6a");   // detonador
                case PowMega: return Hex("ff3ab0");   // orbe colossal
                case PowThrow: return Hex("4a9aff");   // arremesso
                case PowRegen: return Hex("c8f8ff");   // bolha eterna
                case PowGhost: return Hex("d8d0ff");   // passo fantasma
                case PowFrost: return Hex("8ae8ff");   // gelo
                case PowFast: return Hex("ff6a2a");   // pavio curto
                case PowCurse: return Hex("9a5ac8");   // maldição
                default: return Hex("7ad8ff");   // bolha
            }
        }

        private static string CurseName(int k)
        {
            // CuReverse and any other id get the reversed-controls name.
            switch (k)
            {
                case CuSlow: return "maldição: lerdeza";
                case CuNoBomb: return "maldição: sem bombas";
                case CuAuto: return "maldição: bombas soltas";
                case CuTiny: return "maldição: alcance mínimo";
                default: return "maldição: controles trocados";
            }
        }

        private void ShieldVis(int i, bool on)
        {
            // Ignores indexes beyond the arrays Build allocated.
            if (shieldT == null || i >= shieldT.Length) return;
            MgPlayer pl = R.players[i];
            // The bubble is built once per player, the first time one is shown while the avatar
            // exists. After that it is only shown and hidden.
            if (on && shieldT[i] == null && pl.av != null && pl.av.root != null)
            {
                Transform t = VoxelFactory.Pivot(pl.av.root, new Vector3(0f, 1f, 0f), "Bolha");
                for (int k = 0; k < 12; k++)
                {
                    float a = k / 12f * Mathf.PI * 2f;
                    VoxelFactory.Cube(t, new Vector3(Mathf.Cos(a) * 0.85f, Mathf.Sin(a * 2f) * 0.25f, Mathf.Sin(a) * 0.85f), new Vector3(0.18f, 0.18f, 0.18f), Hex("bdf0ff"), true, false, false, "v");
                    if (k % 2 == 0) VoxelFactory.Cube(t, new Vector3(Mathf.Cos(a) * 0.55f, 0.75f, Mathf.Sin(a) * 0.55f), new Vector3(0.12f, 0.12f, 0.12f), Hex("7ad8ff"), true, false, false, "v");
                }
                shieldT[i] = t;
            }
            if (shieldT[i] != null) shieldT[i].gameObject.SetActive(on);
        }

        public override void Tick(float dt)
        {
            // Nothing runs until Build has allocated the per-player arrays.
            if (maxBombs == null) return;
            // Time.time only sets animation phases. Game timing uses dt and R.clock.
            float now = Time.time;
            TickBombs(dt, now);
            // Fire only counts down here. A cell goes back to safe once the value drops to 0.05 or
            // below for the host and 0.02 or below for bots.
            for (int c = 0; c < fire.Length; c++) if (fire[c] > 0f) fire[c] -= dt;
            for (int c = 0; c < powDrop.Length; c++) if (powDrop[c] > 0f) powDrop[c] = Mathf.Max(0f, powDrop[c] - dt);
            TickFx(dt, now);

            // prêmios: caem, giram e soltam brilho
            for (int c = 0; c < powT.Length; c++)
            {
                Transform t = powT[c];
                if (t == null) continue;
                // drop goes from 1 to 0 during the fall, and height is drop² · 12. For example,
                // half way (powDrop 0.35) the power-up is 3 m up.
                float drop = powDrop[c] > 0f ? powDrop[c] / 0.7f : 0f;
                t.localPosition = CellPos(c) + Vector3.up * (drop * drop * 12f);
                // The check skips transforms without both children before GetChild(1).
                if (t.childCount > 1)
                {
                    t.GetChild(0).localRotation = Quaternion.Euler(0f, now * 70f, 0f);
                    Transform gem = t.GetChild(1);
                    gem.localPosition = new Vector3(0f, 0.85f + Mathf.Sin(now * 3f + c) * 0.12f, 0f);
                    gem.localRotation = Quaternion.Euler(0f, now * 110f + c * 20f, Mathf.Sin(now * 2f + c) * 8f);
                }
                // Sparkles start only after the power-up has landed.
                if (drop <= 0f && Random.value < dt * 2.5f)
                    Fx.Mote(R.origin + CellPos(c) + new Vector3(Random.Range(-0.4f, 0.4f), 0.3f, Random.Range(-0.4f, 0.4f)), Vector3.up * 1.6f, PowColor(pow[c]), Color.white, 0.08f, 0.6f, 0f);
            }

            // blocos do cerco caindo
            for (int c = 0; c < crushT.Length; c++)
            {
                Transform t = crushT[c];
                // Skips empty cells and blocks that have landed (crushFall −1).
                if (t == null || crushFall[c] < 0f) continue;
                crushFall[c] += dt;
                // h = 14 − t² · 40. For example, at t 0.3 s the block is at 14 − 3.6 = 10.4 m. It
                // reaches 0 at about 0.59 s.
                float h = Mathf.Max(0f, 14f - crushFall[c] * crushFall[c] * 40f);
                t.localPosition = CellPos(c) + Vector3.up * h;
                if (crushMark[c] != null)
                {
                    float s = 0.8f + Mathf.Abs(Mathf.Sin(now * 18f)) * 0.25f;
                    crushMark[c].localScale = new Vector3(s, 1f, s);
                }
                // Landing effects run once, because crushFall becomes −1 below.
                if (h > 0f) continue;
                crushFall[c] = -1f;
                if (crushMark[c] != null) { UnityEngine.Object.Destroy(crushMark[c].gameObject); crushMark[c] = null; }
                Fx.Burst(t.position + Vector3.up * 0.3f, Hex("c06aff"), 12, 6f, 0.16f, 0.5f);
                Fx.Burst(t.position + Vector3.up * 0.1f, Hex("4a4450"), 8, 4f, 0.24f, 0.8f, 2f, 1f);
                MgPlayer me = R.Me;
                float near = me != null ? 1f - Mathf.Clamp01((me.pos - CellPos(c)).magnitude / 12f) : 0.3f;
                if (near > 0.2f) Fx.Shake(0.06f * near, 0.12f);
                Sfx.Play(Snd.HeavyHit, 0.3f, 0.9f, 0.06f);
            }

            if (shieldT != null)
                for (int i = 0; i < shieldT.Length; i++) if (shieldT[i] != null) shieldT[i].localRotation = Quaternion.Euler(0f, now * 90f, 0f);

            // tochas tremulando
            for (int i = 0; i < torches.Count; i++)
            {
                Transform t = torches[i];
                if (t == null) continue;
                // Two sine waves vary the height by up to 18%. Width uses 2 − s so the flame thins
                // as it stretches.
                float s = 1f + Mathf.Sin(now * 13f + i * 1.7f) * 0.12f + Mathf.Sin(now * 29f + i) * 0.06f;
                t.localScale = new Vector3(2f - s, s, 2f - s);
                if (Random.value < dt * 1.2f)
                    Fx.Mote(t.position + Vector3.up * 0.3f, Vector3.up * 1.2f + Random.insideUnitSphere * 0.3f, Hex("c8fff0"), Hex("3ad8b0"), 0.07f, 0.7f, 0f);
            }

            // efeitos por jogador
            for (int i = 0; i < R.players.Count && i < prevAlive.Length; i++)
            {
                MgPlayer pl = R.players[i];
                // Shows the death effect only on an alive-to-dead change during play, so respawns
                // or round changes don't play it.
                if (prevAlive[i] && !pl.alive && R.Playing) DeathFx(pl);
                prevAlive[i] = pl.alive;
                // Speed trail motes appear for players with speed levels who are moving faster
                // than 3 m/s.
                if (pl.Active && speedLv[i] > 0 && pl.av != null && pl.av.moveSpeed > 3f && Random.value < dt * (5f + speedLv[i] * 3f))
                    Fx.Mote(R.origin + pl.vis + new Vector3(Random.Range(-0.2f, 0.2f), 0.15f, Random.Range(-0.2f, 0.2f)), Vector3.up * 0.8f, PowColor(PowSpeed), Color.white, 0.09f, 0.4f, 0f);
                // The ghost timer counts down on this side. ReadSnap corrects it only when it
                // differs by more than half a second.
                if (ghostT[i] > 0f)
                {
                    ghostT[i] -= dt;
                    if (pl.Active && Random.value < dt * 14f)
                        Fx.Mote(R.origin + pl.vis + new Vector3(Random.Range(-0.4f, 0.4f), Random.Range(0.3f, 1.8f), Random.Range(-0.4f, 0.4f)), Vector3.up * 0.6f, PowColor(PowGhost), Hex("6a5aa0"), 0.12f, 0.5f, 0f);
                    // pisca quando está acabando
                    if (pl.av != null && pl.av.root != null && ghostT[i] < 1.5f && Mathf.Repeat(now * 8f, 1f) < 0.4f) pl.av.Flash(0.05f);
                    if (ghostT[i] <= 0f && pl.av != null) Fx.Burst(pl.av.Head, PowColor(PowGhost), 10, 4f, 0.14f, 0.6f);
                }
                if (curseT[i] > 0f)
                {
                    curseT[i] -= dt;
                    // An expired curse is cleared here. CurseOf already treats it as none once
                    // curseT is zero.
                    if (curseT[i] <= 0f) curse[i] = 0;
                    else if (pl.Active && Random.value < dt * 10f)
                        Fx.Mote(R.origin + pl.vis + new Vector3(Random.Range(-0.3f, 0.3f), 2.4f, Random.Range(-0.3f, 0.3f)), Vector3.up * 0.4f, Hex("2a1a3a"), PowColor(PowCurse), 0.16f, 0.6f, 0f);
                }
                if (pl.Active && pl.stunT > 0f && Random.value < dt * 20f)
                    Fx.Mote(R.origin + pl.vis + new Vector3(Random.Range(-0.45f, 0.45f), Random.Range(0.2f, 1.9f), Random.Range(-0.45f, 0.45f)), Vector3.zero, Color.white, PowColor(PowFrost), 0.22f, 0.5f, 0f);
            }

            // Pickups are decided only by the host, and only while the round is playing.
            if (!R.IsHost || !R.Playing) return;
            // coleta de prêmios
            foreach (var o in R.players)
            {
                if (!o.Active) continue;
                int c = CellAt(o.pos.x, o.pos.z);
                // A curse pickup carries the rolled curse id 1 to 5 in b. Any other kind sends 0.
                if (c >= 0 && pow[c] > 0 && powDrop[c] <= 0f)
                    R.Emit(E_PowTake, o.idx, pow[c], c, pow[c] == PowCurse ? 1 + R.rng.Next(5) : 0, 0, 0);
            }
        }

        private void TickBombs(float dt, float now)
        {
            for (int i = 0; i < bombs.Count; i++)
            {
                Bomb b = bombs[i];
                if (!b.live || b.tr == null) continue;
                // t drives the fuse and pop the placement and landing squash. Both run while the
                // bomb slides or flies.
                b.t += dt;
                b.pop += dt;
                // deslizando após chute
                if (b.slide >= 0)
                {
                    Vector3 dir = new Vector3(DX[b.slide], 0f, DZ[b.slide]);
                    b.lp += dir * SlideSpeed * dt;
                    // past is how far the drawn position has gone beyond the current cell's centre
                    // along the slide. Beyond the centre, the next cell is checked. If it is
                    // blocked, the bomb snaps back and the host announces the stop. If it is open,
                    // the logical cell moves on at 1 m past, the boundary of the 2 m cell.
                    float past = Vector3.Dot(b.lp - CellPos(b.cell), dir);
                    if (past > 0f)
                    {
                        int next = Step(b.cell, b.slide);
                        // Every side runs this check. Only the host emits E_BombStop, which then
                        // snaps every copy to the same cell.
                        if (!SlideOpen(next, b))
                        {
                            b.lp = CellPos(b.cell);
                            b.slide = -1;
                            if (R.IsHost) R.Emit(E_BombStop, 0, 0, b.cell, 0, 0, b.id);
                        }
                        else if (past >= 1f) b.cell = next;
                    }
                    if (b.slide >= 0 && Random.value < dt * 30f)
                        Fx.Mote(R.origin + b.lp + Vector3.up * 0.2f, -dir * 2f + Vector3.up, Hex("c8b8e8"), Hex("6a5a8a"), 0.12f, 0.35f, 0f);
                }
                // em voo após arremesso
                if (b.flyT < ThrowTime)
                {
                    b.flyT += dt;
                    float k = Mathf.Clamp01(b.flyT / ThrowTime);
                    // The arc is a straight line plus sin(k · π) · 4.5, so the bomb peaks 4.5 m up
                    // half way through ThrowTime.
                    b.tr.localPosition = Vector3.Lerp(b.flyFrom, b.lp, k) + Vector3.up * (Mathf.Sin(k * Mathf.PI) * 4.5f);
                    if (k >= 1f)
                    {
                        Fx.Burst(R.origin + b.lp + Vector3.up * 0.3f, Hex("c8b8e8"), 10, 5f, 0.14f, 0.4f);
                        Sfx.Play(Snd.Land, 0.35f, 0.9f, 0.06f);
                        b.pop = 0f;
                    }
                }
                else b.tr.localPosition = b.lp;

                // Remote bombs don't count down, so their prog swings between 0.25 and 0.55. Other
                // bombs use t / fuse, with the fuse floored at 0.1 s.
                float prog = b.Remote ? 0.25f + Mathf.PingPong(now * 0.6f, 0.3f) : Mathf.Clamp01(b.t / Mathf.Max(0.1f, b.fuse));
                float popK = Mathf.Clamp01(b.pop / 0.22f);
                // For 0.22 s after placement or landing the scale grows from 0.3 to 1, plus up to
                // 0.3 from a sine overshoot in the middle.
                float popS = b.pop < 0.22f ? Mathf.Lerp(0.3f, 1f, popK) + Mathf.Sin(popK * Mathf.PI) * 0.3f : 1f;
                float pulse = 1f + Mathf.Abs(Mathf.Sin(now * Mathf.Lerp(5f, 26f, prog * prog))) * Mathf.Lerp(0.05f, 0.2f, prog);
                // Squash and stretch: y uses 2 − pulse, so the body flattens as it widens. The
                // pulse gets faster and stronger as prog rises.
                b.body.localScale = new Vector3(pulse * popS, (2f - pulse) * popS, pulse * popS);
                b.body.localRotation = Quaternion.Euler(0f, now * 60f + b.id * 37f, 0f);
                if (b.slide >= 0) b.body.localRotation = Quaternion.Euler(b.t * 720f * (b.slide < 2 ? 1f : 0f), 0f, -b.t * 720f * (b.slide >= 2 ? 1f : 0f));
                b.ring.localRotation = Quaternion.Euler(0f, -now * 120f, 0f);
                b.ring.localScale = Vector3.one * (1f + Mathf.Sin(now * 10f) * 0.05f * prog);
                // Splits prog into the six fuse colours. For example, prog 0.5 gives step 3. The
                // material changes only when the step changes.
                int step = Mathf.Clamp(Mathf.FloorToInt(prog * FuseCols.Length), 0, FuseCols.Length - 1);
                if (step != b.glowStep)
                {
                    b.glowStep = step;
                    Material m = VoxelFactory.Unlit(FuseCols[step]);
                    foreach (var mr in b.glow) if (mr != null) mr.sharedMaterial = m;
                }
                // Random jitter every frame makes the fuse spark flicker. It sinks 0.12 m as the
                // fuse burns.
                b.spark.localScale = Vector3.one * (0.8f + Random.value * 0.6f);
                b.spark.localPosition = new Vector3(0.16f, 1f - prog * 0.12f, 0f);
                if (Random.value < dt * Mathf.Lerp(8f, 22f, prog))
                    Fx.Mote(b.spark.position, Vector3.up * 1.5f + Random.insideUnitSphere * 0.8f, Hex("fff0a0"), Hex("ff9a3c"), 0.1f, 0.35f, 0f);
                // segurança: some se o evento de explosão não chegou
                if (b.t > b.fuse + 1.5f) KillBomb(b);
            }
        }

        private void TickFx(float dt, float now)
        {
            // Flames grow from 0.35 to 1.15 in the first 15% of their life, shrink to 0.05 over
            // the rest, and are hidden when life reaches max.
            for (int i = 0; i < flames.Count; i++)
            {
                Flame f = flames[i];
                if (!f.t.gameObject.activeSelf) continue;
                f.life += dt;
                if (f.life < 0f) { f.t.localScale = Vector3.zero; continue; }
                float k = f.life / f.max;
                if (k >= 1f) { f.t.gameObject.SetActive(false); continue; }
                float s = k < 0.15f ? Mathf.Lerp(0.35f, 1.15f, k / 0.15f) : Mathf.Lerp(1.15f, 0.05f, (k - 0.15f) / 0.85f);
                float flick = 1f + Mathf.Sin(now * 40f + f.seed) * 0.08f;
                f.t.localScale = new Vector3(f.wid * s * flick, Mathf.Max(0.05f, s) * (1.15f - 0.35f * k), 2f * f.len);
            }
            for (int i = 0; i < scorches.Count; i++)
            {
                Scorch s = scorches[i];
                if (!s.t.gameObject.activeSelf) continue;
                // Scorch marks last 2.2 s. They shrink during the last second and are hidden at
                // zero.
                s.life -= dt;
                if (s.life <= 0f) s.t.gameObject.SetActive(false);
                else if (s.life < 1f)
                {
                    float k = Mathf.Max(0.05f, s.life);
                    s.t.localScale = new Vector3(k, 1f, k);
                }
            }
            for (int i = 0; i < debris.Count; i++)
            {
                Deb d = debris[i];
                if (!d.t.gameObject.activeSelf) continue;
                d.life -= dt;
                if (d.life <= 0f) { d.t.gameObject.SetActive(false); continue; }
                // Debris falls at 22 m/s². At 0.08 m it bounces at 35% speed, loses 40% of its
                // sideways speed and half its spin.
                d.v.y -= 22f * dt;
                Vector3 pos = d.t.localPosition + d.v * dt;
                if (pos.y < 0.08f)
                {
                    pos.y = 0.08f;
                    d.v.y *= -0.35f;
                    d.v.x *= 0.6f;
                    d.v.z *= 0.6f;
                    d.spin *= 0.5f;
                }
                d.t.localPosition = pos;
                d.t.localRotation *= Quaternion.Euler(d.spin * dt);
                if (d.life < 0.35f) d.t.localScale *= 1f - dt * 6f;
            }
            for (int i = 0; i < lamps.Count; i++)
            {
                Lamp l = lamps[i];
                // Disabled lamps are skipped. Enabled ones fade linearly to zero over their 0.3 s
                // life.
                if (!l.l.enabled) continue;
                l.life -= dt;
                if (l.life <= 0f) l.l.enabled = false;
                else l.l.intensity = l.peak * (l.life / 0.3f);
            }
            // Goes backwards so RemoveAt doesn't skip the next ghost. Ghosts whose object is
            // already gone are dropped as well.
            for (int i = ghosts.Count - 1; i >= 0; i--)
            {
                Ghost g = ghosts[i];
                g.life -= dt;
                if (g.t == null || g.life <= 0f)
                {
                    if (g.t != null) UnityEngine.Object.Destroy(g.t.gameObject);
                    ghosts.RemoveAt(i);
                    continue;
                }
                g.t.localPosition += Vector3.up * dt * 1.8f;
                g.t.localRotation = Quaternion.Euler(0f, Mathf.Sin(now * 4f + i) * 20f, Mathf.Sin(now * 6f) * 8f);
                g.t.localScale = Vector3.one * (g.life < 0.5f ? g.life / 0.5f : 1f);
            }
        }

        private void DeathFx(MgPlayer p)
        {
            // Uses the drawn position p.vis, so the ghost rises where the avatar was seen.
            Vector3 at = p.vis;
            if (p.av != null && p.av.model != null) Fx.Shatter(p.av.model, Vector3.up * 3f);
            SpawnGhost(at + Vector3.up * 0.8f, p.color);
            Fx.Burst(R.origin + at + Vector3.up, Hex("c06aff"), 10, 5f, 0.14f, 0.6f);
            Sfx.Play(Snd.DarkMagic, 0.22f, 1.3f, 0.05f);
        }

        // ---------------- bots ----------------

        // a célula `target` está no braço da explosão de uma bomba em `center`?
        private bool InBlast(int center, int rng, bool prc, int target)
        {
            // The same arm rule as HostExplode, but for an imagined bomb. Cells strictly between
            // centre and target must be passable (a crate only with prc). The target itself may be
            // a crate but not a pillar. For example, range 2 at (2,2) reaches (2,4) only if (2,3)
            // is empty.
            if (target == center) return true;
            int cx = center % GW, cz = center / GW, tx = target % GW, tz = target / GW;
            // Cells off the bomb's row and column can never be hit.
            if (tx != cx && tz != cz) return false;
            int d = tx == cx ? (tz > cz ? 0 : 1) : (tx > cx ? 2 : 3);
            int dist = Mathf.Abs(tx - cx) + Mathf.Abs(tz - cz);
            // On a shared row or column, the Manhattan distance is the number of steps along the
            // arm.
            if (dist > rng) return false;
            for (int k = 1; k < dist; k++)
            {
                int c = Idx(cx + DX[d] * k, cz + DZ[d] * k);
                if (c < 0 || cell[c] == CPillar) return false;
                if (cell[c] == CCrate && !prc) return false;
            }
            return cell[target] != CPillar;
        }

        private void MarkCross(int center, int rng, bool prc, float t)
        {
            // Min keeps the earliest fire arrival when several sources reach the same cell.
            dT[center] = Mathf.Min(dT[center], t);
            int cx = center % GW, cz = center / GW;
            for (int i = 0; i < 4; i++)
                for (int k = 1; k <= rng; k++)
                {
                    int c = Idx(cx + DX[i] * k, cz + DZ[i] * k);
                    if (c < 0 || cell[c] == CPillar) break;
                    dT[c] = Mathf.Min(dT[c], t);
                    if (cell[c] == CCrate && !prc) break;
                }
        }

        // mapa de perigo: para cada célula, em quanto tempo o fogo chega
        private float[] dT;
        /// <summary>
        /// Scratch arrays for Bfs, allocated on first use and reused on every call.
        /// </summary>
        private int[] dist, prev, queue;
        /// <summary>
        /// Inf (999) means the fire never reaches the cell. RemoteFuse and FireTime are also used
        /// by the game rules, not only the bots.
        /// </summary>
        private const float RemoteFuse = 10f, FireTime = 0.45f, Inf = 999f;
        private const float Fuse = 2f, FastFuse = 1.35f;
        /// <summary>
        /// Fills dT with the seconds until fire reaches each cell: 0 where fire burns now, the
        /// remaining fall time for pending siege cells, and each bomb's remaining time along its
        /// cross. extra ≥ 0 adds an imagined bomb, which is how CanEscape tests a drop.
        /// </summary>
        private void DangerMap(int extra, int extraRange, bool extraPierce, int who = -1, float extraFuse = 2f)
        {
            int n = cell.Length;
            if (dT == null) dT = new float[n];
            // Current fire counts as arriving now. Every other cell starts at Inf until a source
            // marks it.
            for (int i = 0; i < n; i++) dT[i] = fire[i] > 0.02f ? 0f : Inf;
            // Siege cells count as dangerous from the announcement, with the time left until the
            // block lands.
            for (int i = 0; i < crushPend.Count; i++) { int c = crushPend[i]; dT[c] = Mathf.Min(dT[c], Mathf.Max(0f, crushPendT[i] - R.clock)); }
            binfo.Clear();
            foreach (var o in bombs) if (o.live)
            {
                // Remote bombs have no real countdown, so the bot assumes its own will go off in
                // 2.5 s (a quarter of RemoteFuse) and anyone else's in 0.7 s.
                float f = o.Remote ? (o.owner == who ? RemoteFuse * 0.25f : 0.7f) : Mathf.Max(0f, o.fuse - o.t);
                // A bomb still in the air can't go off before it lands, so its time is at least
                // the flight left.
                if (o.flyT < ThrowTime) f = Mathf.Max(f, ThrowTime - o.flyT);
                binfo.Add(new BInfo { c = o.cell, r = o.range, p = o.pierce, t = f });
            }
            if (extra >= 0) binfo.Add(new BInfo { c = extra, r = extraRange, p = extraPierce, t = extraFuse });
            // reação em cadeia: uma bomba atingida por outra explode junto com ela
            for (int g = 0; g < binfo.Count; g++)
            {
                // Spreads chain reactions: a bomb inside an earlier bomb's blast takes that
                // earlier time. Passes repeat until nothing changes, at most once per bomb. That
                // is enough because each pass extends every chain by at least one link.
                bool chg = false;
                for (int k = 0; k < binfo.Count; k++)
                    for (int j = 0; j < binfo.Count; j++)
                        if (k != j && binfo[j].t > binfo[k].t && InBlast(binfo[k].c, binfo[k].r, binfo[k].p, binfo[j].c)) { var b = binfo[j]; b.t = binfo[k].t; binfo[j] = b; chg = true; }
                if (!chg) break;
            }
            // Marks all crosses only after the times are settled, so each cell gets its earliest
            // chained arrival.
            foreach (var b in binfo) MarkCross(b.c, b.r, b.p, b.t);
        }

        // busca em largura; com `timed`, aceita célula perigosa se der para passar antes do fogo
        private void Bfs(int from, bool timed, float cps)
        {
            // Breadth-first search over empty, bomb-free cells from the bot's cell. It records
            // step counts in dist (−1 unreachable) and parents in prev for FirstStep.
            int n = cell.Length;
            if (dist == null) { dist = new int[n]; prev = new int[n]; queue = new int[n]; }
            for (int i = 0; i < n; i++) { dist[i] = -1; prev[i] = -1; }
            int h = 0, tl = 0;
            dist[from] = 0; queue[tl++] = from;
            while (h < tl)
            {
                int c = queue[h++];
                for (int d = 0; d < 4; d++)
                {
                    int t = Step(c, d);
                    // Any bomb blocks, including the bot's own. Only the start cell itself may
                    // hold one.
                    if (t < 0 || dist[t] >= 0 || cell[t] != CEmpty || BombAt(t) != null) continue;
                    // A dangerous cell is skipped unless timed, and then only if the bot can reach
                    // it with one extra cell and 0.15 s to spare. For example, at 2.8 cells/s from
                    // distance 1 into a cell that burns in 1.4 s: 3 / 2.8 + 0.15 ≈ 1.22, so the
                    // cell is allowed.
                    if (dT[t] < Inf && (!timed || (dist[c] + 2) / cps + 0.15f > dT[t])) continue;
                    dist[t] = dist[c] + 1; prev[t] = c; queue[tl++] = t;
                }
            }
        }
        // primeiro passo do caminho até `to` (o próprio `to` se for vizinho)
        private int FirstStep(int from, int to)
        {
            // Follows prev back from the target to the cell whose parent is from. The guard caps
            // the walk at 200 links. With from itself as target, it returns from.
            int c = to, guard = 0;
            while (prev[c] >= 0 && prev[c] != from && guard++ < 200) c = prev[c];
            return c;
        }
        // caixotes atingidos por uma bomba colocada agora
        private int CratesHit(int center, int rng, bool prc)
        {
            // Counts crates an imagined bomb at center would hit, using the same arm rule as
            // HostExplode, so pierce can count several per arm.
            int k = 0, cx = center % GW, cz = center / GW;
            for (int i = 0; i < 4; i++)
                for (int s = 1; s <= rng; s++)
                {
                    int c = Idx(cx + DX[i] * s, cz + DZ[i] * s);
                    if (c < 0 || cell[c] == CPillar) break;
                    if (cell[c] == CCrate) { k++; if (!prc) break; }
                }
            return k;
        }

        public override void Bot(MgPlayer p, float dt, ref MgInput inp)
        {
            // Bots off the board, or before Build, get no input from here.
            int me = CellAt(p.pos.x, p.pos.z);
            if (me < 0 || maxBombs == null) return;
            int n = R.players.Count;
            // Allocated again whenever the player count changes, with −1 meaning no previous cell.
            if (botLast == null || botLast.Length != n)
            {
                botLast = new int[n]; botVer = new int[n]; botStuck = new float[n];
                for (int i = 0; i < n; i++) botLast[i] = -1;
            }
            int idx = p.idx;
            // Cells per second. For example, 5.6 m/s at level 0 over 2 m cells gives 2.8, and the
            // slow curse brings that to 1.54.
            float cps = MoveSpeed * SpeedMul(p) / S; // células por segundo
            // o tabuleiro mudou: pensa de novo logo
            if (botVer[idx] != dangerVer) { botVer[idx] = dangerVer; p.botT = Mathf.Min(p.botT, Mathf.Lerp(0.32f, 0.04f, p.skill)); }
            // Counts time spent on one cell while botState points elsewhere. After 1.6 s the
            // target is dropped and a new plan is made at once.
            if (botLast[idx] == me && p.botState != me) botStuck[idx] += dt; else botStuck[idx] = 0f;
            botLast[idx] = me;
            if (botStuck[idx] > 1.6f) { botStuck[idx] = 0f; p.botT = 0f; p.botTarget = -1; }
            p.botT -= dt;
            // Arrived means standing within about 0.32 m of the centre of the planned step, when
            // that step is not the final target.
            bool arrived = p.botState == me && p.botTarget != me && (CellPos(me) - p.pos).sqrMagnitude < 0.1f;
            if (p.botT <= 0f || arrived)
            {
                // The default think interval is 0.42 s for the least skilled bots down to 0.14 s
                // for the most skilled. The danger branch shortens it.
                p.botT = Mathf.Lerp(0.42f, 0.14f, p.skill);
                DangerMap(-1, 0, false, idx);
                // detonador: aciona quando um inimigo está no braço e o bot não
                if (remote[idx] && R.R01() < 0.4f + p.skill * 0.6f)
                {
                    // Triggers only for the bot's own landed remote bombs whose blast would miss
                    // the bot itself and catch an active player who is not a team-mate. The
                    // attempt happens 40% to 100% of the time, depending on skill.
                    foreach (var o in bombs)
                    {
                        if (!o.live || o.owner != idx || !o.Remote || o.flyT < ThrowTime || InBlast(o.cell, o.range, o.pierce, me)) continue;
                        bool hits = false;
                        foreach (var q in R.players)
                        {
                            if (q == p || q.Mate(p) || !q.Active) continue;
                            int qc = CellAt(q.pos.x, q.pos.z);
                            if (qc >= 0 && InBlast(o.cell, o.range, o.pierce, qc)) { hits = true; break; }
                        }
                        if (hits) { inp.skillDown = true; break; }
                    }
                }
                // −1 means no target was found. The bot then just re-centres on its current cell.
                int target = -1;
                if (dT[me] < Inf)
                {
                    // em perigo: célula segura mais próxima, senão a que queima por último
                    p.botT = Mathf.Lerp(0.2f, 0.06f, p.skill);
                    // In danger, the timed search also crosses cells that burn later, so routes
                    // through a closing blast are allowed if the bot can make it.
                    Bfs(me, true, cps);
                    int best = int.MaxValue, fallback = -1;
                    float late = -1f;
                    for (int c = 0; c < dist.Length; c++)
                    {
                        if (dist[c] < 0) continue;
                        // Prefers the nearest reachable cell that never burns. If there is none,
                        // it takes the reachable cell that burns last.
                        if (dT[c] >= Inf) { if (dist[c] < best) { best = dist[c]; target = c; } }
                        else if (dT[c] > late) { late = dT[c]; fallback = c; }
                    }
                    if (target < 0) target = fallback;
                }
                else
                {
                    Bfs(me, false, cps);
                    // prêmio perto (nunca a caveira)
                    int near = 9;
                    for (int c = 0; c < dist.Length; c++)
                        if (dist[c] >= 0 && pow[c] > 0 && pow[c] != PowCurse && dist[c] < near) { near = dist[c]; target = c; }
                    // bomba, se valer a pena e houver fuga
                    if (target < 0 && BombAt(me) == null && CurseOf(p) != CuNoBomb && CurseOf(p) != CuReverse && MyBombs(idx) < maxBombs[idx] && WantBomb(p, me) && R.R01() < 0.3f + p.skill * 0.6f)
                    {
                        // CanEscape refills dT and dist with an imagined bomb. On success the bot
                        // drops and stays, with a 0.05 s recheck. On failure both maps are rebuilt
                        // without it so the scoring below uses the real board.
                        if (CanEscape(p, me, cps)) { inp.attackDown = true; p.botT = 0.05f; target = me; }
                        else { DangerMap(-1, 0, false, idx); Bfs(me, false, cps); }
                    }
                    // célula boa: perto, com caixotes no alcance e perto do inimigo
                    if (target < 0)
                    {
                        // Lower is better: 2 per step, +30 on a curse cell, and −4 per crate in
                        // reach up to three. For example, 3 steps away with 2 crates in reach, no
                        // enemy and no siege scores 6 − 8 = −2 plus the random tie-break.
                        int bestScore = int.MaxValue;
                        MgPlayer foe = R.NearestEnemy(p, Inf);
                        int foeCell = foe != null ? CellAt(foe.pos.x, foe.pos.z) : -1;
                        int crates = 0;
                        for (int c = 0; c < cell.Length; c++) if (cell[c] == CCrate) crates++;
                        for (int c = 0; c < dist.Length; c++)
                        {
                            if (dist[c] < 0) continue;
                            int score = dist[c] * 2;
                            if (pow[c] == PowCurse) score += 30;
                            score -= Mathf.Min(3, CratesHit(c, range[idx], pierce[idx])) * 4;
                            if (foeCell >= 0)
                            {
                                int md = Mathf.Abs(c % GW - foeCell % GW) + Mathf.Abs(c / GW - foeCell / GW);
                                // Pull towards the nearest enemy: 2 per cell once fewer than 8
                                // crates remain or during the siege, otherwise a third of a point
                                // per cell. An enemy in blast line takes off 8 or 3 more.
                                score += crates < 8 || sudden ? md * 2 : md / 3;
                                if (InBlast(c, range[idx], pierce[idx], foeCell)) score -= crates < 8 ? 8 : 3;
                            }
                            // During the siege, cells cost 2 per step from the middle cell (6,5),
                            // so bots move towards the centre as the outer ring fills.
                            if (sudden) score += (Mathf.Abs(c % GW - 6) + Mathf.Abs(c / GW - 5)) * 2;
                            score += R.rng.Next(3);
                            if (score < bestScore) { bestScore = score; target = c; }
                        }
                    }
                }
                p.botTarget = target;
                // Stores only the first step of the route. With no target, or the current cell as
                // target, the bot stays put.
                p.botState = target >= 0 && target != me && dist[target] > 0 ? FirstStep(me, target) : me;
            }
            int next = p.botState;
            if (next < 0) next = me;
            int dx = next % GW - me % GW, dz = next / GW - me / GW;
            // A step that is not an adjacent cell (no plan, or a step that went stale after
            // moving) re-centres on the current cell. A stale step also forces a replan next
            // frame.
            if (next == me || Mathf.Abs(dx) + Mathf.Abs(dz) != 1)
            {
                // centraliza na célula atual
                if (next != me) p.botT = 0f;
                Vector3 toMid = CellPos(me) - p.pos;
                toMid.y = 0f;
                if (toMid.sqrMagnitude > 0.02f) { Vector3 dn = toMid.normalized; inp.move = new Vector2(dn.x, dn.z); }
            }
            else inp.move = new Vector2(dx, dz);
            // The move is negated under the reverse curse, the same curse that makes Assist negate
            // the velocity.
            if (CurseOf(p) == CuReverse) inp.move = -inp.move;
        }

        private bool WantBomb(MgPlayer p, int me)
        {
            // A bot wants a bomb when crates are in reach, an enemy is in blast line, or an enemy
            // stands on an adjacent cell.
            if (CratesHit(me, range[p.idx], pierce[p.idx]) > 0) return true;
            int mx = me % GW, mz = me / GW;
            foreach (var o in R.players)
            {
                if (o == p || o.Mate(p) || !o.Active) continue;
                int c = CellAt(o.pos.x, o.pos.z);
                if (c < 0) continue;
                if (InBlast(me, range[p.idx], pierce[p.idx], c)) return true;
                if (Mathf.Abs(c % GW - mx) + Mathf.Abs(c / GW - mz) <= 1) return true;
            }
            return false;
        }

        // simula a bomba no lugar e vê se dá para chegar a uma célula segura a tempo
        private bool CanEscape(MgPlayer p, int me, float cps)
        {
            int idx = p.idx;
            // Rebuilds the bomb the bot would drop from its stats: range from mega or the tiny
            // curse, pierce from pierce or mega, and the fuse from remote or fast.
            int rng = megaN[idx] > 0 ? Mathf.Min(13, range[idx] + 3) : CurseOf(p) == CuTiny ? 1 : range[idx];
            bool prc = pierce[idx] || megaN[idx] > 0;
            float fuse = remote[idx] ? RemoteFuse * 0.25f : fast[idx] ? FastFuse : Fuse;
            DangerMap(me, rng, prc, idx, fuse);
            Bfs(me, true, cps);
            // The bot must be able to reach safety 0.7 s (least skilled) to 0.35 s (most skilled)
            // before the fuse ends. For example, with fuse 2, margin 0.5 and 2.8 cells/s, 3 steps
            // take 1.07 s and pass, while 5 take 1.79 s and fail.
            float margin = Mathf.Lerp(0.7f, 0.35f, p.skill);
            for (int c = 0; c < dist.Length; c++)
                if (dist[c] > 0 && dT[c] >= Inf && dist[c] / cps < fuse - margin) return true;
            // No reachable cell outside every blast (including the imagined one) in time, so the
            // bot does not drop.
            return false;
        }

        // ---------------- HUD ----------------

        public override void DrawHud()
        {
            MgPlayer me = R.Me;
            // Draws only for a local player, after Build.
            if (me == null || maxBombs == null || me.idx >= maxBombs.Length) return;
            int i = me.idx;
            hudK.Clear(); hudL.Clear(); hudV.Clear();
            // Free stock is the limit minus live bombs, never below zero.
            int free = Mathf.Max(0, maxBombs[i] - MyBombs(i));
            HudAdd(PowBomb, "Bombas", free + "/" + maxBombs[i]);
            HudAdd(PowRange, "Alcance", range[i].ToString());
            HudAdd(PowSpeed, "Vel.", (speedLv[i] + 1).ToString());
            if (megaN[i] > 0) HudAdd(PowMega, "Colossal", "x" + megaN[i]);
            if (frostN[i] > 0) HudAdd(PowFrost, "Gelo", "x" + frostN[i]);
            if (ghostT[i] > 0f) HudAdd(PowGhost, "Fantasma", Mathf.CeilToInt(ghostT[i]) + "s");
            if (curseT[i] > 0f && curse[i] > 0) HudAdd(PowCurse, "Maldição", Mathf.CeilToInt(curseT[i]) + "s");
            if (kick[i]) HudAdd(PowKick, "Chute", null);
            if (pierce[i]) HudAdd(PowPierce, "Perfurante", null);
            if (line[i]) HudAdd(PowLine, "Linha", null);
            if (remote[i]) HudAdd(PowRemote, "Detonador [Q]", null);
            if (throwB[i]) HudAdd(PowThrow, "Arremesso [E]", null);
            if (fast[i]) HudAdd(PowFast, "Pavio curto", null);
            if (shield[i]) HudAdd(PowShield, regen[i] ? "Bolha eterna" : "Bolha!", null);
            else if (regen[i]) HudAdd(PowRegen, "Bolha volta", Mathf.CeilToInt(Mathf.Max(0f, RegenTime - regenT[i])) + "s");
            // Chips wrap at six per row. For example, 8 chips make 2 rows, and the box is 16 + 6 ·
            // 118 = 724 px wide and 144 px tall, anchored above the bottom edge.
            int rows = (hudK.Count + 6 - 1) / 6, cols = Mathf.Min(6, hudK.Count);
            Rect box = new Rect(20f, Gui.H - 26f - rows * 70f, 16f + cols * 118f, rows * 70f + 4f);
            Gui.RoundRect(box, new Color(0.03f, 0.04f, 0.08f, 0.7f), 14f);
            for (int k = 0; k < hudK.Count; k++)
                Chip(box.x + 12f + k % 6 * 118f, box.y + 2f + k / 6 * 70f, 118f, hudK[k], hudL[k], hudV[k]);
            // An active curse also gets a banner just above the chip box.
            if (curseT[i] > 0f && curse[i] > 0)
                Gui.Text(new Rect(box.x, box.y - 34f, 520f, 30f), CurseName(curse[i]) + "  •  encoste em alguém para passar", 17, PowColor(PowCurse), TextAnchor.MiddleLeft, 2);
        }

        /// <summary>
        /// Adds one chip to the three parallel lists, keeping their indexes together.
        /// </summary>
        private void HudAdd(int k, string l, string v) { hudK.Add(k); hudL.Add(l); hudV.Add(v); }

        /// <summary>
        /// A chip with a value shows a small label and a large value. With val null it shows only a
        /// larger label.
        /// </summary>
        private void Chip(float x, float y, float cw, int kind, string label, string val)
        {
            Color col = PowColor(kind);
            Gui.RoundRect(new Rect(x, y + 12f, 8f, 44f), col, 4f);
            if (val == null)
            {
                Gui.TextFit(new Rect(x + 16f, y, cw - 22f, 70f), label, 16, Color.Lerp(col, Color.white, 0.35f), TextAnchor.MiddleLeft, 1);
                return;
            }
            Gui.TextFit(new Rect(x + 16f, y + 6f, cw - 22f, 24f), label, 14, Color.Lerp(col, Color.white, 0.4f), TextAnchor.MiddleLeft, 1);
            Gui.Text(new Rect(x + 16f, y + 28f, cw - 22f, 36f), val, 24, Color.white, TextAnchor.MiddleLeft, 1);
        }

        // ---------------- rede ----------------

        public override void WriteSnap(BinaryWriter w)
        {
            // Layout, which ReadSnap reads in the same order: 143 cell bytes and 143 power-up
            // bytes written raw, 10 bytes per player, one bomb-count byte, then 9 bytes per bomb
            // (id 4, cell 2, slide, team, mover).
            w.Write(cell);
            w.Write(pow);
            // Per-player data relies on both sides having the same player count, because ReadSnap
            // loops over its own R.players.Count.
            int n = R.players.Count;
            for (int i = 0; i < n; i++)
            {
                w.Write((byte)maxBombs[i]);
                w.Write((byte)range[i]);
                w.Write((byte)speedLv[i]);
                w.Write(shield[i]);
                w.Write((byte)((kick[i] ? 1 : 0) | (pierce[i] ? 2 : 0) | (line[i] ? 4 : 0) | (remote[i] ? 8 : 0) | (throwB[i] ? 16 : 0) | (fast[i] ? 32 : 0) | (regen[i] ? 64 : 0)));
                w.Write((byte)megaN[i]);
                w.Write((byte)frostN[i]);
                // Timers are sent in tenths of a second, clamped to 0..255 (up to 25.5 s). For
                // example, a full 6 s ghost sends 60.
                w.Write((byte)Mathf.Clamp(Mathf.CeilToInt(ghostT[i] * 10f), 0, 255));
                // An expired curse is sent as id 0 even when curse[] still holds an id.
                w.Write((byte)(curseT[i] > 0f ? curse[i] : 0));
                w.Write((byte)Mathf.Clamp(Mathf.CeilToInt(curseT[i] * 10f), 0, 255));
            }
            int live = 0;
            foreach (var b in bombs) if (b.live) live++;
            // The count is capped at 255, and the loop below stops at the same number, so count
            // and entries always match.
            w.Write((byte)Mathf.Min(live, 255));
            int sent = 0;
            foreach (var b in bombs)
            {
                if (!b.live || sent >= 255) continue;
                sent++;
                w.Write(b.id);
                w.Write((short)b.cell);
                w.Write((sbyte)b.slide);
                w.Write((sbyte)Mathf.Clamp(b.team, -1, 127));
                w.Write((byte)Mathf.Clamp(b.mover, 0, 255));
            }
        }

        public override void ReadSnap(BinaryReader r)
        {
            // Reads the raw board arrays with the local lengths, matching the raw write in
            // WriteSnap.
            byte[] cells = r.ReadBytes(cell.Length);
            byte[] pows = r.ReadBytes(pow.Length);
            // Applies host board changes here: crates gone on the host break here, new pillars are
            // crushed, and differing power-ups are replaced.
            for (int c = 0; c < cell.Length && c < cells.Length && c < pows.Length; c++)
            {
                if (cells[c] == CEmpty && cell[c] == CCrate) { cell[c] = CEmpty; BreakCrateVisual(c, false); }
                if (cells[c] == CPillar && cell[c] != CPillar) Crush(c);
                if (pows[c] != pow[c]) SetPow(c, pows[c]);
            }
            int n = R.players.Count;
            for (int i = 0; i < n; i++)
            {
                maxBombs[i] = r.ReadByte();
                range[i] = r.ReadByte();
                speedLv[i] = r.ReadByte();
                bool sh = r.ReadBoolean();
                // Shield visuals change only when the value flips, so a steady bubble is not
                // toggled each snapshot.
                if (sh != shield[i]) { shield[i] = sh; ShieldVis(i, sh); }
                int fl = r.ReadByte();
                kick[i] = (fl & 1) != 0;
                pierce[i] = (fl & 2) != 0;
                line[i] = (fl & 4) != 0;
                remote[i] = (fl & 8) != 0;
                throwB[i] = (fl & 16) != 0;
                fast[i] = (fl & 32) != 0;
                regen[i] = (fl & 64) != 0;
                megaN[i] = r.ReadByte();
                frostN[i] = r.ReadByte();
                float gh = r.ReadByte() / 10f;
                // The local ghost countdown is kept unless it is more than 0.5 s off, so the timer
                // doesn't jitter between snapshots.
                if (Mathf.Abs(gh - ghostT[i]) > 0.5f) ghostT[i] = gh;
                int cu = r.ReadByte();
                float cuT = r.ReadByte() / 10f;
                // The curse is replaced if the id differs or the timer is more than 0.6 s off. A
                // snapshot id of 0 clears the timer too.
                if (cu != curse[i] || Mathf.Abs(cuT - curseT[i]) > 0.6f) { curse[i] = cu; curseT[i] = cu > 0 ? cuT : 0f; }
            }
            int count = r.ReadByte();
            // Collects the ids this snapshot mentions. After the loop, live local bombs older than
            // 0.6 s that are missing are removed; the age check leaves a just-placed bomb until
            // later snapshots can include it.
            snapSeen.Clear();
            for (int k = 0; k < count; k++)
            {
                int id = r.ReadInt32();
                int c = r.ReadInt16();
                int slide = r.ReadSByte();
                int team = r.ReadSByte();
                int mover = r.ReadByte();
                snapSeen.Add(id);
                Bomb b = FindBomb(id);
                // Bombs this side doesn't have are not created here; only E_Bomb creates them. The
                // entry is still marked as seen.
                if (b == null || c < 0 || c >= cell.Length) continue;
                b.team = team;
                b.mover = mover;
                // Position is corrected only for bombs the host reports as resting and that have
                // landed here, when the local cell differs or the bomb is still sliding. A local
                // throw arc is never cut short.
                if (slide < 0 && b.flyT >= ThrowTime && (b.cell != c || b.slide >= 0))
                {
                    b.slide = -1;
                    b.cell = c;
                    b.lp = CellPos(c);
                }
            }
            // bombas que o host não tem mais
            foreach (var b in bombs) if (b.live && b.t > 0.6f && !snapSeen.Contains(b.id)) KillBomb(b);
        }

        public override void Cleanup()
        {
            // Empties the pools and lists so the next round starts fresh. Ghost objects are
            // destroyed explicitly first.
            bombs.Clear();
            flames.Clear();
            scorches.Clear();
            debris.Clear();
            lamps.Clear();
            torches.Clear();
            foreach (var g in ghosts) if (g.t != null) UnityEngine.Object.Destroy(g.t.gameObject);
            ghosts.Clear();
            crushPend.Clear();
            crushPendT.Clear();
        }

        // ---------------- tipos ----------------

        private class Bomb
        {
            /// <summary>
            /// id is the network id. cell is the logical cell, already the landing cell while the
            /// bomb is in the air. owner placed it, mover last kicked or threw it, and team follows
            /// the mover.
            /// </summary>
            public int id, cell, owner, range, team, mover, flags;
            public bool live, pierce, noSelf;
            /// <summary>
            /// t counts up from placement towards fuse. pop restarts on landing to replay the
            /// squash.
            /// </summary>
            public float t, pop, fuse;
            /// <summary>
            /// lp is where the bomb should be drawn and moves smoothly while sliding. flyFrom is
            /// the start of a throw arc.
            /// </summary>
            public Vector3 lp, flyFrom;
            public Transform tr, body, spark, ring;
            public MeshRenderer[] glow, ringR;
            public bool Remote => (flags & BfRemote) != 0;
            public bool Mega => (flags & BfMega) != 0;
            public bool Frost => (flags & BfFrost) != 0;
            /// <summary>
            /// −1 when resting, otherwise the slide direction 0..3 indexing DX and DZ.
            /// </summary>
            public int slide = -1;
            public int glowStep = -1;
            /// <summary>
            /// Values at or above ThrowTime mean landed. 99 is the value for a fresh bomb.
            /// </summary>
            public float flyT = 99f;
        }

        /// <summary>
        /// life counts up from a negative delay to max, the flame's duration. len and wid scale its
        /// shape and seed offsets its flicker.
        /// </summary>
        private class Flame
        {
            public Transform t;
            public float life, max, len, wid, seed;
        }

        private class Scorch
        {
            public Transform t;
            public float life;
        }

        private class Deb
        {
            public Transform t;
            /// <summary>
            /// Kept so a reused piece can be repainted with the new debris colour.
            /// </summary>
            public MeshRenderer mr;
            public Vector3 v, spin;
            public float life;
        }

        private class Lamp
        {
            public Light l;
            /// <summary>
            /// life counts down from 0.3 s, and intensity is peak times the fraction left.
            /// </summary>
            public float life, peak;
        }

        private class Ghost
        {
            public Transform t;
            public float life;
        }

        private struct BInfo
        {
            /// <summary>
            /// One bomb in DangerMap: cell c, range r, pierce p, and t, the seconds until it goes
            /// off after chain propagation.
            /// </summary>
            public int c, r;
            public bool p;
            public float t;
        }
    }
}
