/*
 * Runs an elimination floor game on a 10 by 10 grid of tiles. Each wave the host picks a pattern
 * and a parameter, and every peer turns them into safe and warning tiles with the pure Safe
 * function. HostTick only emits wave, flip, drop and restore events. Phase, pattern and tile state
 * change only in Apply, ReadSnap and HostStart, so the host moves on only after its own events are
 * applied. Tick animates tiles from their state, Ground reports no floor under holes and fallen
 * tiles, and Bot steers AI players from the same state. Snapshots carry the warning phase so a
 * peer reading one can rebuild the current pattern.
 */
using System;
using System.IO;
using UnityEngine;

namespace SelvaNex
{
    // Kind 1 — Ladrilhos de Luz. Lava-party competitivo: aparece um desenho no piso com uma
    // grade 10x10 — os ladrilhos SEGUROS ficam brancos, os do aviso ficam ROXOS e racham no fim
    // da contagem. Quem está num ladrilho que caiu, despenca. Onda a onda o aviso encurta e o
    // desenho MUDA; só os times de pé vencem (eliminação).
    public class MgLightTiles : Minigame
    {
        /// <summary>
        /// N is the grid side and T the tile pitch in world units: 10 tiles of 2.2 span 22 units,
        /// which matches Half = 11 on each side of the centre.
        /// </summary>
        private const int N = 10;
        private const float T = 2.2f;
        /// <summary>
        /// Per-tile values kept in state[]. SNeutral means no pattern is shown, SSafe and SWarn
        /// apply during the warning, and SFall lasts from the drop until the restore.
        /// </summary>
        private const byte SNeutral = 0, SSafe = 1, SWarn = 2, SFall = 3;
        /// <summary>
        /// Event codes passed to R.Emit and dispatched in Apply.
        /// </summary>
        private const byte E_Wave = 64, E_Flip = 65, E_Drop = 66, E_Restore = 67;

        private int param;            // parametro da onda atual
        private int wave;             // contagem de ondas
        /// <summary>
        /// Set only by E_Flip and ReadSnap, and cleared by each E_Wave.
        /// </summary>
        private bool flipped;         // mapeamento invertido (planejado no host nas ondas avancadas)
        private float phaseT;         // tempo na fase atual
        private int phase;            // 0 = reset (sem desenho), 1 = aviso, 2 = queda
        /// <summary>
        /// Seconds left before the host emits its next event. HostTick counts it down in every
        /// phase.
        /// </summary>
        private float hostT;          // cronometro do anfitriao
        private bool flipPlanned;     // onda atual sera invertida

        // --- materiais.
        private Material mNeutral, mSafe, mWarnA, mWarnB;
        private Material mRimGold, mRimDark, mRimWarn;

        /// <summary>
        /// All tile arrays are indexed by i = ix + iz * N. Tiles, tops and rims stay null for
        /// holes, so code that touches them checks for null first.
        /// </summary>
        private readonly Transform[] tiles = new Transform[N * N];
        private readonly MeshRenderer[] tops = new MeshRenderer[N * N];
        private readonly MeshRenderer[] rims = new MeshRenderer[N * N];
        private readonly byte[] state = new byte[N * N];
        private readonly bool[] hole = new bool[N * N];
        /// <summary>
        /// fallT counts seconds since the tile dropped. fallSpin holds Euler degrees per second,
        /// which Tick multiplies by fallT to tumble the tile.
        /// </summary>
        private readonly float[] fallT = new float[N * N];
        private readonly Vector3[] fallSpin = new Vector3[N * N];
        /// <summary>
        /// -1 means no pattern is shown; SafeNow then reports every tile as unsafe.
        /// </summary>
        private int pattern = -1;
        /// <summary>
        /// Warning length in seconds from the last E_Wave, and 3 before the first one. HostTick on
        /// the host also reads it to time the flip.
        /// </summary>
        private float warn = 3f;

        /// <summary>
        /// Theme uses SeedPick(11, 5) as an index into these five values.
        /// </summary>
        private static readonly int[] Themes = { 0, 10, 6, 9, 8 };

        public override int Id                 { get { return 1; } }
        public override string Title           { get { return "Ladrilhos de Luz"; } }
        public override string How             { get { return "Um desenho acende no piso: fique nos ladrilhos BRANCOS! Os roxos racham e despencam no fim do aviso. Cuidado: nas ondas avançadas o desenho pode inverter no último segundo."; } }
        public override string Goal            { get { return "o último time de pé vence"; } }
        public override string Controls        { get { return "WASD: andar  •  Shift: impulso (empurra quem estiver no caminho)"; } }
        public override MgHint[] Hints
        {
            get { return new[] { MgGuide.Move, MgGuide.Dash("impulso (empurra)") }; }
        }
        public override MgTip[] Tips
        {
            get
            {
                return new[]
                {
                    new MgTip(1,  "Fique nos ladrilhos BRANCOS: os roxos racham e despencam."),
                    new MgTip(20, "O impulso empurra quem estiver no caminho para fora."),
                    new MgTip(14, "Nas ondas avançadas o desenho pode inverter no último segundo!")
                };
            }
        }
        public override Color Accent           { get { return VoxelFactory.Hex("e8f4ff"); } }
        public override float Duration         { get { return 80f; } }
        public override bool Elimination       { get { return true; } }
        public override float MoveSpeed        { get { return 6.8f; } }
        public override float CamDist          { get { return 30f; } }
        public override float CamPitch         { get { return 60f; } }
        public override Vector3 CamCenter      { get { return new Vector3(0f, 0f, -1f); } }
        public override Music Music            { get { return Music.Sky; } }
        public override int Theme              { get { return Themes[SeedPick(11, Themes.Length)]; } }
        private int Shape                      { get { return SeedPick(12, 4); } } // 0 cheio, 1 losango, 2 cruz, 3 anel

        /// <summary>
        /// 11 + 0.6 = 11.6: the playable square reaches 0.6 past the tile edge.
        /// </summary>
        public override float Bounds           { get { return Half + 0.6f; } }
        public override float FallY            { get { return -4f; } }
        private float Half                     { get { return 11f; } }

        /// <summary>
        /// Creates the seven shared materials, then builds one pivot per non-hole tile with its
        /// stacked cubes, then adds decoration that depends on the shape. Shape is read once into a
        /// local so the hole mask and the decorations agree.
        /// </summary>
        public override void Build(MgArena a, System.Random r)
        {
            mNeutral = VoxelFactory.Lit(VoxelFactory.Hex("e8e2d6"));
            mSafe    = VoxelFactory.Unlit(VoxelFactory.Hex("ffffff"));
            mWarnA   = VoxelFactory.Lit(VoxelFactory.Hex("7a3ab8"));
            mWarnB   = VoxelFactory.Unlit(VoxelFactory.Hex("c06aff"));
            mRimGold = VoxelFactory.Unlit(VoxelFactory.Hex("ffd86a"));
            mRimDark = VoxelFactory.Lit(VoxelFactory.Hex("c8bca6"));
            mRimWarn = VoxelFactory.Unlit(VoxelFactory.Hex("ff6ad8"));

            float half = Half;
            int shape = Shape;
            // Two checker tints, each blended 55% toward a fixed stone colour, alternate by (ix +
            // iz) parity.
            Color tileA = Color.Lerp(a.Floor, VoxelFactory.Hex("d8d0c0"), 0.55f);
            Color tileB = Color.Lerp(a.Floor2, VoxelFactory.Hex("cfc6b4"), 0.55f);
            for (int i = 0; i < N * N; i++)
            {
                // Index to grid cell, e.g. i = 23 gives ix = 3 and iz = 2.
                int ix = i % N, iz = i / N;
                // State is set before the hole check, so hole cells also stay neutral and are
                // never touched again.
                hole[i] = IsHole(shape, ix, iz);
                state[i] = SNeutral;
                if (hole[i]) continue;
                Vector3 c = TileCenter(i);
                Transform t = VoxelFactory.Pivot(R.arenaRoot, c, "Ladrilho");
                // The body is 1.9 wide on a 2.2 pitch, which leaves 0.3-unit gaps between tiles.
                VoxelFactory.Cube(t, new Vector3(0f, -0.85f, 0f), new Vector3(T - 0.3f, 1.3f, T - 0.3f), (ix + iz) % 2 == 0 ? tileA : tileB, false, false, true, "v");
                VoxelFactory.Cube(t, new Vector3(0f, -1.65f, 0f), new Vector3(T - 0.9f, 0.4f, T - 0.9f), VoxelFactory.Hex("b8ae9a"), false, false, true, "v");
                // The rim and top renderers are stored so SetLook and Tick can swap their
                // sharedMaterial without building new materials.
                rims[i] = VoxelFactory.Cube(t, new Vector3(0f, -0.12f, 0f), new Vector3(T - 0.08f, 0.22f, T - 0.08f), Color.white, false, false, true, "v").GetComponent<MeshRenderer>();
                tops[i] = VoxelFactory.Cube(t, Vector3.zero, new Vector3(1.86f, 0.08f, 1.86f), Color.white, false, false, false, "v").GetComponent<MeshRenderer>();
                // pontinho no centro, o que o olho segue.
                VoxelFactory.Cube(t, new Vector3(0f, 0.05f, 0f), new Vector3(0.36f, 0.04f, 0.36f), VoxelFactory.Hex("f4e8c8"), false, false, false, "v").transform.localRotation = Quaternion.Euler(0f, 45f, 0f);
                tiles[i] = t;
                state[i] = SNeutral;
                // Paints the tile with the neutral materials.
                SetLook(i);
            }

            // pilares nos cantos: os da frente mais baixos.
            for (int k = 0; k < 4; k++)
            {
                // k = 0 and 1 give the front pair (sz = -1), and k = 2 and 3 the back pair.
                float sx = k % 2 == 0 ? -1f : 1f, sz = k < 2 ? -1f : 1f;
                Vector3 p = new Vector3(sx * (half + 2.6f), -2f, sz * (half + 2.6f));
                // Front pillars start 3 lower and are 3 tall instead of 7.
                if (sz < 0f) p.y -= 3f;
                a.Column(p, sz < 0f ? 3f : 7f, 1.3f, true);
            }
            // faixas de cor no fundo.
            for (int i = 0; i < 6; i++)
            {
                // Six banners spread from -11 to 11 in steps of 4.4 along the back edge.
                float x = Mathf.Lerp(-half, half, i / 5f);
                a.Banner(new Vector3(x, -1f, half + 2.4f), i % 2 == 0 ? VoxelFactory.Hex("4aa8ff") : VoxelFactory.Hex("ffd04a"), 5f, Mathf.PI / 2f);
            }
            if (shape == 3)                                                         // anel: cristal no vão do meio
            {
                a.Crystal(new Vector3(0f, -3.4f, 0f), 1.3f, a.Trim);
                a.Lantern(new Vector3(0f, -4.6f, 0f), 1.2f);
            }
            if (shape == 2)                                                         // cruz: colunas nos cantos vazios
                for (int i = 0; i < 4; i++)
                {
                    float sx = i % 2 == 0 ? -1f : 1f, sz = i < 2 ? -1f : 1f;
                    a.Column(new Vector3(sx * half * 0.75f, -3.4f, sz * half * 0.75f), 1.6f, 1.1f, true);
                }

            a.Backdrop(half + 6f, FallY);
        }

        /// <summary>
        /// Measures distances from the grid centre 4.5 in tile units. Diamond: ix = 0, iz = 0 gives
        /// 4.5 + 4.5 = 9 &gt; 7, a hole, while ix = 0, iz = 2 gives exactly 7 and keeps the tile.
        /// </summary>
        private static bool IsHole(int shape, int ix, int iz)
        {
            float dx = Mathf.Abs(ix - 4.5f);
            float dz = Mathf.Abs(iz - 4.5f);
            switch (shape)
            {
                case 1: return dx + dz > 7f;
                // Cross: dx > 2.5 holds only for columns 0, 1, 8 and 9, so each corner loses a 2x2
                // block, 16 holes in all.
                case 2: return dx > 2.5f && dz > 2.5f;
                // Ring: dx < 1 holds only for columns 4 and 5, which removes a 2x2 centre block on
                // top of the diamond corners.
                case 3: return (dx < 1f && dz < 1f) || dx + dz > 7f;
                default: return false;
            }
        }

        /// <summary>
        /// With Half = 11 and T = 2.2, ix = 0 gives x = -9.9 and ix = 9 gives x = 9.9. y is 0 and
        /// the result is local to the arena root.
        /// </summary>
        private Vector3 TileCenter(int i)
        {
            int ix = i % N, iz = i / N;
            return new Vector3(-Half + T * 0.5f + ix * T, 0f, -Half + T * 0.5f + iz * T);
        }

        private int TileAt(float x, float z)
        {
            // Inverse of TileCenter: x = -9.9 gives 1.1 / 2.2 = 0.5, which floors to 0. x = 11
            // gives 10, which is out of range.
            int ix = Mathf.FloorToInt((x + Half) / T);
            int iz = Mathf.FloorToInt((z + Half) / T);
            if (ix < 0 || iz < 0 || ix >= N || iz >= N) return -1;
            return ix + iz * N;
        }

        public override float Ground(float x, float z)
        {
            int i = TileAt(x, z);
            // Warning tiles still count as floor; only a dropped tile removes the ground under it.
            if (i < 0 || hole[i] || state[i] == SFall) return float.NegativeInfinity; // buraco, já rachado ou fora: sem chão
            return 0f;
        }
        public override Vector3 SpawnPos(MgPlayer p)
        {
            return R.RingSpawn(p, 6f) + Vector3.zero;
        }

        // desenho puro de (padrão, parâmetro, posição, virada): host e cliente calculam o mesmo.
        private static bool Safe(int pat, int prm, int ix, int iz, bool flip)
        {
            bool safe;
            float dx = ix - 4.5f;
            float dz = iz - 4.5f;
            switch (pat)
            {
                case 0:
                    // Checkerboard; an odd prm swaps which colour is safe.
                    safe = (ix + iz + prm) % 2 == 0;
                    break;
                case 1:
                    // Stripes two columns wide. With prm = 1, columns 0 and 1 give 0 and are safe,
                    // while column 2 gives 3 / 2 = 1 and is not.
                    safe = (ix + prm) / 2 % 2 == 0;
                    break;
                case 2:
                    // The same two-wide stripes along rows.
                    safe = (iz + prm) / 2 % 2 == 0;
                    break;
                case 3:
                    // Concentric bands 1.5 tile units wide around the centre, alternating, with
                    // prm shifting the parity.
                    safe = (Mathf.FloorToInt(Mathf.Sqrt(dx * dx + dz * dz) / 1.5f) + prm) % 2 == 0;
                    break;
                case 4:
                    // Quadrant 0 is ix < 5 and iz < 5, 1 adds ix >= 5, and 2 and 3 are the upper
                    // row.
                    int quadrant = (ix >= 5 ? 1 : 0) + (iz < 5 ? 0 : 2);
                    // Two quadrants are safe. prm = 5 gives 1 and (1 + 5 + 1) % 4 = 3, the right
                    // half. When prm / 4 % 4 == 3 (e.g. prm = 12) both terms give the same
                    // quadrant, so only one is safe.
                    safe = quadrant == prm % 4 || quadrant == (prm / 4 + prm + 1) % 4;
                    break;
                case 5:
                    // Scattered tiles: a tile is safe when its 0 to 99 hash is below 40.
                    safe = Hash(ix, iz, prm) < 40;
                    break;
                case 6:
                    // A band four tiles wide through the middle (|d| of 0.5 or 1.5) is safe. An
                    // odd prm inverts it.
                    safe = Mathf.Abs(dx) < 1.6f || Mathf.Abs(dz) < 1.6f;
                    if (prm % 2 == 1) safe = !safe;
                    break;
                case 7:
                    safe = (ix + iz + prm) / 2 % 2 == 0;
                    break;
                case 8:
                    // A spiral: angle plus 22 degrees per unit of radius plus 15 per prm, cut into
                    // 45-degree sectors that alternate.
                    safe = Mathf.FloorToInt((Mathf.Atan2(dz, dx) * Mathf.Rad2Deg + 180f + Mathf.Sqrt(dx * dx + dz * dz) * 22f + prm * 15f) / 45f) % 2 == 0;
                    break;
                default:
                    // Default, reached by pattern 9: 2x2 blocks share one hash, and a block is
                    // safe below 26.
                    safe = Hash(ix / 2, iz / 2, prm) < 26;
                    break;
            }
            return flip ? !safe : safe;
        }

        private static int Hash(int x, int z, int s)
        {
            // Mixes the three integers into a bucket in 0 to 99. Masking with int.MaxValue clears
            // the sign bit, so the modulo is never negative.
            int h = x * 73856093 ^ z * 19349663 ^ s * 83492791;
            int m = (h ^ h >> 13) * 1540483477;
            return ((m ^ m >> 15) & int.MaxValue) % 100;
        }

        private bool SafeNow(int i)
        {
            return pattern >= 0 && Safe(pattern, param, i % N, i / N, flipped);
        }

        // --- anfitrião: padrão, parâmetro e queda ---
        public override void HostStart()
        {
            // The first wave starts after a 1.2 s lead-in.
            wave = 0; hostT = 1.2f; phase = 0;
        }
        public override void HostTick(float dt)
        {
            hostT -= dt;
            if (phase == 0)                                  // reset: pausa entre o fim de uma onda e o próximo aviso.
            {
                // The E_Wave handler in Apply is what sets phase to 1. Until then, hostT (reset
                // below to the warning time) makes later ticks in phase 0 return early.
                if (hostT > 0f) return;
                wave++;
                int pick;
                // Waves 1–2 draw patterns 0–2, waves 3–5 draw 0–7, and later waves draw 3–9.
                if (wave <= 2) pick = R.rng.Next(3);
                else if (wave <= 5) pick = R.rng.Next(8);
                else pick = 3 + R.rng.Next(7);               // ondas avançadas: só os desenhos mais difíceis.
                // A repeat of the previous pattern moves to the next index, so 9 wraps to 0.
                if (pick == pattern) pick = (pick + 1) % N;  // nunca o mesmo duas vezes seguidas
                // The parameter stays in 1 to 999, which fits the short that WriteSnap uses.
                int par = R.rng.Next(1, 1000);
                // Wave 1 warns for 3.0 s and wave 10 for 1.2 s. From wave 11 on, 3.2 - 2.2 = 1.0
                // is raised to the 1.05 s floor.
                float warnTime = Mathf.Max(1.05f, 3.2f - wave * 0.2f);
                // nunca um desenho com menos de 14 ladrilhos seguros.
                int seguros = 0;
                // Counts safe tiles without the flip, over the non-hole cells only. A pattern
                // under 14 falls back to the checkerboard.
                for (int i = 0; i < N * N; i++)
                    if (!hole[i] && Safe(pick, par, i % N, i / N, false)) seguros++;
                if (seguros < 14) pick = 0;
                // The chance is 30 + 3·wave percent: 48% at wave 6, 60% at wave 10, and certain
                // from wave 24.
                flipPlanned = wave >= 6 && R.rng.Next(100) < 30 + wave * 3; // só onda avançada pode inverter.
                // Apply reads the pattern, wave, parameter and warning time (in ms) from the
                // event's p, q, a and c fields.
                R.Emit(E_Wave, pick, Mathf.Min(255, wave), par, 0, 0, Mathf.RoundToInt(warnTime * 1000f));
                hostT = warnTime;
            }
            else if (phase == 1)                             // aviso: se a virada foi planejada, acontece perto do fim.
            {
                // Fires once, when the remaining time drops to 32% of warn. With a 3 s warning
                // that is 0.96 s before the drop.
                if (flipPlanned && !flipped && hostT <= warn * 0.32f) { R.Emit(E_Flip, 0, 0, 0, 0, 0, 0); flipPlanned = false; }
                if (hostT <= 0f)
                {
                    // The drop phase lasts 1.7 s before the restore.
                    R.Emit(E_Drop, 0, 0, 0, 0, 0, 0); hostT = 1.7f;
                }
            }
            else if (phase == 2)                             // queda: entrega o chão de volta.
            {
                if (hostT <= 0f)
                {
                    R.Emit(E_Restore, 0, 0, 0, 0, 0, 0);
                    // onda acelera; nunca abaixo de 0,5s.
                    hostT = Mathf.Max(0.5f, 1f - wave * 0.04f);
                }
            }
        }

        // --- todos: aplicam os eventos ---
        public override void Apply(MgEv e)
        {
            switch (e.t)
            {
                case E_Wave:
                    // The warning time is rebuilt from milliseconds and kept at 0.5 s or more.
                    pattern = e.p; wave = e.q; param = e.a; warn = Mathf.Max(0.5f, e.c / 1000f);
                    flipped = false; phase = 1; phaseT = 0f;
                    // Recolours every non-hole tile from the new pattern with the flip cleared.
                    RefreshStates(false);
                    Fx.Banner("FIQUE NO BRANCO!", "onda " + wave, VoxelFactory.Hex("ffffff"), Mathf.Min(1.3f, warn));
                    // The bell pitch rises 0.04 per wave, up to wave 10.
                    Sfx.Play(Snd.Bell, 0.45f, 1f + Mathf.Min(wave, N) * 0.04f);
                    break;
                case E_Flip:
                    flipped = true;
                    RefreshStates(false);
                    Fx.Banner("INVERTEU!", "", VoxelFactory.Hex("ff6ad8"), 0.9f);
                    Fx.Flash(VoxelFactory.Hex("e0a0ff"), 0.25f);
                    Sfx.Play(Snd.Counter, 0.6f, 1.3f);
                    break;
                case E_Drop:
                    phase = 2; phaseT = 0f;
                    // Only tiles still in the warning state fall. Each gets a random tumble rate,
                    // so peers spin tiles differently, but the fall state itself matches.
                    for (int k = 0; k < N * N; k++)
                        if (!hole[k] && state[k] == SWarn)
                        {
                            state[k] = SFall; fallT[k] = 0f;
                            fallSpin[k] = new Vector3(UnityEngine.Random.Range(-90f, 90f), UnityEngine.Random.Range(-60f, 60f), UnityEngine.Random.Range(-90f, 90f));
                            // Particle bursts only on indices divisible by 3.
                            if (tiles[k] != null && k % 3 == 0)
                                Fx.Burst(R.origin + TileCenter(k) + Vector3.up * 0.2f, VoxelFactory.Hex("c06aff"), 6, 4f, 0.14f, 0.5f, 14f, 0.6f);
                        }
                    Fx.Shake(0.18f, 0.25f);
                    Sfx.Play(Snd.Shatter, 0.6f, 0.9f);
                    Sfx.Play(Snd.HeavyHit, 0.4f, 0.7f);
                    break;
                case E_Restore:
                    // Clearing the pattern makes SafeNow false everywhere until the next wave.
                    phase = 0; pattern = -1;
                    for (int k = 0; k < N * N; k++)
                    {
                        if (hole[k]) continue;
                        bool fell = state[k] == SFall;
                        state[k] = SNeutral;
                        SetLook(k);
                        // ladrilho que caiu volta subindo de baixo.
                        if (fell && tiles[k] != null)
                        {
                            // A fallen tile is reactivated 6 units below its slot. Tick's neutral
                            // branch lifts it at 9 units/s, about 0.67 s.
                            tiles[k].localPosition = TileCenter(k) + Vector3.down * 6f;
                            tiles[k].localRotation = Quaternion.identity;
                            tiles[k].gameObject.SetActive(true);
                        }
                    }
                    Sfx.Play(Snd.Rune, 0.35f, 1.2f);
                    break;
            }
        }

        // recalcula seguro/aviso de cada ladrilho a partir do desenho atual.
        private void RefreshStates(bool keepFallen)
        {
            for (int i = 0; i < N * N; i++)
            {
                if (hole[i] || (keepFallen && state[i] == SFall)) continue;
                state[i] = SafeNow(i) ? SSafe : SWarn;
                SetLook(i);
            }
        }

        private void SetLook(int i)
        {
            MeshRenderer mr = tops[i];
            // Holes have no top renderer, so they are skipped here.
            if (mr == null) return;
            switch (state[i])
            {
                case SSafe: mr.sharedMaterial = mSafe; rims[i].sharedMaterial = mRimGold; break;
                case SWarn: mr.sharedMaterial = mWarnA; rims[i].sharedMaterial = mRimWarn; break;
                default:    mr.sharedMaterial = mNeutral; rims[i].sharedMaterial = mRimDark; break;
            }
        }

        public override void Tick(float dt)
        {
            // phaseT is reset to 0 by E_Wave and E_Drop, so it measures time since the warning or
            // the drop began.
            phaseT += dt;
            float now = Time.time;
            // pulso no fim do aviso: os roxos piscam.
            bool pulse = phase == 1 && phaseT > warn * 0.6f && Mathf.Repeat(now * 9f, 1f) < 0.5f;
            for (int i = 0; i < N * N; i++)
            {
                Transform t = tiles[i];
                if (t == null) continue;
                Vector3 center = TileCenter(i);
                if (state[i] == SFall)
                {
                    fallT[i] += dt;
                    float ft = fallT[i];
                    // The fall depth grows as 12·t²: 12 units after 1 s and about 30.7 after 1.6
                    // s, when the tile is hidden.
                    t.localPosition = center + Vector3.down * (ft * ft * 12f);
                    t.localRotation = Quaternion.Euler(fallSpin[i] * ft);
                    if (ft > 1.6f && t.gameObject.activeSelf) t.gameObject.SetActive(false);
                }
                else
                {
                    Vector3 target = t.localPosition;
                    if (state[i] == SWarn)
                    {
                        // aviso treme cada vez mais.
                        float shake = Mathf.Clamp01(phaseT / Mathf.Max(0.3f, warn)) * 0.06f;
                        target = center + new Vector3(Mathf.Sin(now * 47f + i) * shake, Mathf.Sin(now * 31f + i * 1.3f) * shake * 0.5f, 0f);
                        if (tops[i] != null) tops[i].sharedMaterial = pulse ? mWarnB : mWarnA;
                    }
                    else if (state[i] == SSafe)
                    {
                        // Safe tiles ease up 0.06 at 2 units/s to stand out.
                        target = Vector3.MoveTowards(target, center + Vector3.up * 0.06f, dt * 2f);
                    }
                    else
                    {
                        // Neutral tiles return to rest at 9 units/s, which also carries restored
                        // tiles back up from below.
                        target = Vector3.MoveTowards(target, center, dt * 9f);
                    }
                    t.localPosition = target;
                    // Rotation is cleared here so a tile that tumbled comes back level.
                    t.localRotation = Quaternion.identity;
                }
            }
        }

        public override void HostFell(MgPlayer p) { R.HostOut(p, 1); }

        // bot: durante o aviso busca o ladrilho seguro mais perto (quem tem menos habilidade às vezes erra);
        // fora do aviso passeia pelo meio e na queda empurra o adversário mais próximo.
        public override void Bot(MgPlayer p, float dt, ref MgInput inp)
        {
            // During the warning a bot waits a reaction delay, then picks a target tile and walks
            // to it. It only retargets on a new wave, after a flip, or when its target stops being
            // safe.
            p.botT -= dt;
            if (phase == 1)
            {
                // Reaction is 0.25 s at skill 1 and 1.15 s at skill 0.
                float reaction = 0.25f + (1f - p.skill) * 0.9f;
                if (phaseT < reaction) return;
                // A key unique per wave and flip state: wave 3 gives 6, or 7 after a flip.
                int estado = wave * 2 + (flipped ? 1 : 0);
                if (p.botState != estado || p.botTarget < 0 || !SafeNow(p.botTarget))
                {
                    p.botState = estado;
                    int best = -1;
                    float bestScore = float.MaxValue;
                    // At skill 0 there is a 12% chance per retarget of aiming for a warning tile
                    // on purpose.
                    bool mistake = R.R01() < (1f - p.skill) * 0.12f;
                    for (int i = 0; i < N * N; i++)
                    {
                        // With mistake false, unsafe tiles are skipped; with mistake true, safe
                        // tiles are skipped instead.
                        if (hole[i] || SafeNow(i) == mistake) continue;
                        Vector3 c = TileCenter(i);
                        // The score is squared distance plus up to 2 of noise, plus 4 for each
                        // other active player within about 1.22 units of the tile.
                        float score = (c - p.pos).sqrMagnitude + R.R01() * 2f;
                        foreach (MgPlayer o in R.players)
                            if (o != p && o.Active && (o.pos - c).sqrMagnitude < 1.5f) score += 4f;
                        if (score < bestScore) { bestScore = score; best = i; }
                    }
                    p.botTarget = best;
                }
                if (p.botTarget >= 0)
                {
                    Vector3 d = TileCenter(p.botTarget) - p.pos; d.y = 0f;
                    // Stops within about 0.35 units and walks at half speed inside about 0.89.
                    if (d.sqrMagnitude > 0.12f)
                    {
                        Vector3 dir = d.normalized;
                        inp.move = new Vector2(dir.x, dir.z) * (d.sqrMagnitude < 0.8f ? 0.5f : 1f);
                    }
                    // Dashes only when more than 4 units away and past 55% of the warning.
                    if (d.sqrMagnitude > 16f && p.dashCd <= 0f && phaseT > warn * 0.55f) inp.dash = true;
                }
                return;
            }
            // Outside the warning the bot forgets its target, wanders to random points in the
            // central 8x8 square, and picks a new one every 1 to 2.5 s.
            p.botTarget = -1;
            if (p.botT <= 0f)
            {
                p.botGoal = new Vector3(R.RRange(-4f, 4f), 0f, R.RRange(-4f, 4f));
                p.botT = R.RRange(1f, 2.5f);
            }
            Vector3 d2 = p.botGoal - p.pos; d2.y = 0f;
            if (d2.sqrMagnitude > 0.5f)
            {
                Vector3 dir = d2.normalized;
                inp.move = new Vector2(dir.x, dir.z) * 0.6f;
            }
            // During the drop, the chance to shove per frame is dt·skill: a dash straight at the
            // result of R.NearestEnemy(p, T).
            if (phase == 2 && p.dashCd <= 0f && R.R01() < dt * p.skill)
            {
                MgPlayer q = R.NearestEnemy(p, T);
                if (q != null)
                {
                    Vector3 to = (q.pos - p.pos).normalized;
                    inp.move = new Vector2(to.x, to.z);
                    inp.dash = true;
                }
            }
        }

        public override void DrawHud()
        {
            if (phase != 1) return;
            // Seconds until the drop, shown to one decimal and never below zero.
            float left = Mathf.Max(0f, warn - phaseT);
            Rect box = new Rect(Gui.W / 2f - 160f, 126f, 320f, 44f);
            Gui.RoundRect(box, new Color(1f, 1f, 1f, 0.85f), 12f);
            Gui.Text(box, "BRANCO  •  " + left.ToString("0.0") + " s", 22, VoxelFactory.Hex("3a2f5a"), TextAnchor.MiddleCenter, 0);
        }

        public override void WriteSnap(BinaryWriter w)
        {
            // Six bytes in a fixed order that ReadSnap mirrors. Pattern -1 fits the sbyte, and
            // param, 1 to 999, fits the short.
            w.Write((byte)phase);
            w.Write((sbyte)pattern);
            w.Write((short)param);
            w.Write(flipped);
            w.Write((byte)Mathf.Min(255, wave));
        }

        public override void ReadSnap(BinaryReader r)
        {
            // Every field is read before any early return, so the reader always moves past the
            // whole record.
            byte snapPhase = r.ReadByte();
            int snapPattern = r.ReadSByte();
            int snapParam = r.ReadInt16();
            bool snapFlipped = r.ReadBoolean();
            int snapWave = r.ReadByte();
            // Only warning-phase snapshots are applied. Drop and restore reach peers through
            // events alone.
            if (snapPhase != 1) return;
            // A peer already showing the same pattern, parameter and flip keeps its state and
            // animations untouched.
            if (phase == 1 && snapPattern == pattern && snapParam == param && snapFlipped == flipped) return;
            pattern = snapPattern;
            param = snapParam;
            flipped = snapFlipped;
            wave = snapWave;
            phase = 1;
            // phaseT and warn keep their local values; only the pattern fields and the tile
            // colours are replaced.
            RefreshStates(true);
        }
    }
}
