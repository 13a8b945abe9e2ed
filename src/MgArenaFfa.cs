/*
 * Runs a free-for-all arena round: builds a circular colosseum, answers ground, wall and spawn
 * queries, and splits the rules between host-only methods and event handlers that run on every
 * client. The host turns player actions, hits, projectile ends, pickups and its own timers
 * (lightning bolts, orbs, bot class swaps) into events with R.Emit, and Apply turns those events
 * into shared state and effects on every machine. Each player's class index lives in
 * MgPlayer.spell, and every lookup of weapon or spell goes through KitOf. Streak and fury counts
 * also reach clients through WriteSnap/ReadSnap, which must stay in matching order. Per-player
 * arrays are sized in OnBegin and indexed by player idx.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Today = SelvaNex.Modes;

namespace SelvaNex
{
    /// Arena Livre: coliseu circular de Himmelstor com 4 plataformas-santuário, 8 classes
    /// (`spell` guarda a classe), dash esquivável, avisos de raio no chão, orbes e tempestade final.
    public class MgArenaFfa : Minigame
    {
        public override int Id => (int)Today.ArenaFfa;
        public override string Title => "Arena Livre";
        public override string How => "Todos contra todos no coliseu flutuante de Himmelstor! Cada um tem uma classe com arma e magia próprias. Use o impulso para esquivar: durante ele nada te acerta. Fuja dos raios marcados no chão, pegue orbes de vida e fúria nas sacadas e jogue os outros pelas brechas da muralha.";
        public override string Goal => "mais nocautes vence (ou o primeiro a 15)";
        public override string Controls => "WASD: andar  •  mouse: mirar  •  clique: atacar  •  botão direito ou Q: magia  •  Shift: esquiva  •  Espaço: pular  •  E: trocar de classe ao voltar";
        public override MgHint[] Hints => new[] { MgGuide.Move, MgGuide.Aim, MgGuide.Attack("atacar"), MgGuide.Skill("magia"), MgGuide.Dash("esquiva"), MgGuide.Jump("pular") };
        public override MgTip[] Tips => new[]
        {
            new MgTip(7, "Durante a esquiva nada te acerta."),
            new MgTip(14, "Fuja dos raios marcados no chão."),
            new MgTip(13, "Orbes de vida e fúria aparecem nas sacadas. E: troca de classe ao voltar."),
        };
        public override Color Accent => VoxelFactory.Hex("6ad0ff");
        public override float Duration => 150;
        public override bool AllowJump => true;
        public override bool MouseAim => true;
        public override int CameraMode => CamIso;
        public override float CamDist => 25;
        public override float CamPitch => 57;
        public override Music Music => Music.Arena;
        /// <summary>
        /// The theme index comes from SeedPick over the Themes table, so the choice follows the
        /// seed passed to it rather than being fixed.
        /// </summary>
        public override int Theme => Themes[SeedPick(71, Themes.Length)];
        public override float Bounds => 19;
        public override float FallY => -6;
        public override bool ShowHp => true;
        public override string ScoreLabel => "nocautes";
        public override float RespawnTime => 2.5f;

        /// <summary>
        /// Rad is the floor radius; Tier1 and Tier2 are the radii of the outer step (0.7 high) and
        /// the raised inner ring; Ground and BuildTier both rely on these values.
        /// </summary>
        const float Rad = 16f, Tier1 = 3.6f, Tier2 = 1.9f;
        /// <summary>
        /// Platforms are squares of half-width PlatHalf whose tops sit at height PlatH, centred
        /// PlatD from the middle on the four axes.
        /// </summary>
        const float PlatHalf = 2.2f, PlatH = 2.2f, PlatD = 11.5f;
        const float PadD = 7f, PadR = 0.95f;
        /// <summary>
        /// Half-width in degrees of each wall gap around a diagonal; InGap compares against it.
        /// </summary>
        const float GapDeg = 11f;
        /// <summary>
        /// BoltR is the strike radius in metres and BoltWarn the warning time in seconds before a
        /// marked bolt lands.
        /// </summary>
        const float BoltR = 2.3f, BoltWarn = 1.4f;
        const float FuryMul = 1.35f;
        const int KillGoal = 15;

        /// <summary>
        /// Pickup kind ids handed to HostSpawnPickup and checked again in HostPickup and
        /// PickupColor.
        /// </summary>
        const int PkHeal = 200, PkFury = 201;
        /// <summary>
        /// Event type codes read by Apply; each is sent through R.Emit or R.EmitAt by the host code
        /// below.
        /// </summary>
        const byte E_Kit = 64, E_Heal = 65, E_Fury = 66, E_Dodge = 67, E_Streak = 68, E_Shut = 69,
                   E_Warn = 70, E_Strike = 71, E_Final = 72, E_Slow = 73;

        static readonly int[] Themes = { 0, 8, 6, 7, 10 };

        class Kit
        {
            /// <summary>
            /// Display name and the short description shown under the name in the class banner.
            /// </summary>
            public string name, role;
            public MgWeaponDef w;
            /// <summary>
            /// Index into MgWeapons.Spells; SpellOf clamps it to that table.
            /// </summary>
            public int spell;
            public Color color;
        }
        /// <summary>
        /// Built lazily by the Kits getter and shared by all instances, since the table never
        /// changes after the first read.
        /// </summary>
        static Kit[] kits;
        static Kit[] Kits
        {
            get
            {
                // Array order defines the class index stored in MgPlayer.spell, so reordering
                // entries changes which class every stored index means.
                if (kits == null) kits = new[]
                {
                    new Kit { name = "Guerreiro", role = "espadão pesado e bola de fogo", w = Tune(MgWeapons.Greatsword, 24, .85f), spell = 0, color = VoxelFactory.Hex("ff8a5a") },
                    new Kit { name = "Samurai",   role = "katana rápida e raio celeste",  w = Tune(MgWeapons.Katana, 15, .40f), spell = 2, color = VoxelFactory.Hex("8fe0ff") },
                    new Kit { name = "Caçador",   role = "arco de longe e lança de gelo", w = Tune(MgWeapons.Bow, 19, .70f), spell = 1, color = VoxelFactory.Hex("c8ff8a") },
                    new Kit { name = "Mago",      role = "cajado de fogo e vendaval",     w = Tune(MgWeapons.Staff, 17, .80f), spell = 3, color = VoxelFactory.Hex("ff9a3c") },
                    new Kit { name = "Lanceiro",  role = "lança do dragão de longo alcance e lança de gelo", w = Tune(MgWeapons.Lance, 19, .60f), spell = 1, color = VoxelFactory.Hex("ff6a3a") },
                    new Kit { name = "Pistoleiro",role = "pistolas e vendaval",           w = Tune(MgWeapons.Pistols, 8, .24f), spell = 3, color = VoxelFactory.Hex("ffe07a") },
                    new Kit { name = "Bruto",     role = "martelo que lança e raio celeste", w = Tune(MgWeapons.Hammer, 26, .95f), spell = 2, color = VoxelFactory.Hex("ffd23f") },
                    new Kit { name = "Sombra",    role = "lâminas gêmeas e orbe sombria", w = Tune(MgWeapons.Daggers, 12, .30f, 6f), spell = 4, color = VoxelFactory.Hex("c8a8ff") },
                };
                return kits;
            }
        }
        /// <summary>
        /// Copies every field of the base weapon and replaces damage and cooldown; a negative kb
        /// (the default -1) keeps the base knockback. Example: Tune(Daggers, 12, .30f, 6f) keeps
        /// the dagger's range and arc but sets knockback to 6.
        /// </summary>
        static MgWeaponDef Tune(MgWeaponDef b, float dmg, float cd, float kb = -1f) => new MgWeaponDef
        {
            id = b.id, name = b.name, style = b.style, ranged = b.ranged, dmg = dmg, range = b.range, arc = b.arc,
            cd = cd, kb = kb >= 0 ? kb : b.kb, launch = b.launch, swingDur = b.swingDur, proj = b.proj, pellets = b.pellets,
            spread = b.spread, color = b.color, sound = b.sound
        };

        /// <summary>
        /// The clamp keeps an out-of-range spell value from throwing; any index above 7 is read as
        /// the last class.
        /// </summary>
        static Kit KitOf(MgPlayer p) => Kits[Mathf.Clamp(p.spell, 0, Kits.Length - 1)];
        MgWeaponDef Def(MgPlayer p) => KitOf(p).w;
        /// <summary>
        /// Clamped a second time because a kit's spell index points into a different table than the
        /// kit index.
        /// </summary>
        static MgSpellDef SpellOf(MgPlayer p) => MgWeapons.Spells[Mathf.Clamp(KitOf(p).spell, 0, MgWeapons.Spells.Length - 1)];

        /// <summary>
        /// Platform centres on +z, +x, -z and -x; PadPos, Ground, BuildBalcony, pickups and the
        /// bot's pad search all index this same array.
        /// </summary>
        static readonly Vector3[] Plats = { new Vector3(0, 0, PlatD), new Vector3(PlatD, 0, 0), new Vector3(0, 0, -PlatD), new Vector3(-PlatD, 0, 0) };
        /// <summary>
        /// Corner pillars; Solid blocks a 0.85 m half-width square around each.
        /// </summary>
        static readonly Vector3[] PillarsAt = { new Vector3(5.8f, 0, 5.8f), new Vector3(-5.8f, 0, 5.8f), new Vector3(5.8f, 0, -5.8f), new Vector3(-5.8f, 0, -5.8f) };

        // brechas da muralha: nas quatro diagonais
        static bool InGap(float x, float z) =>
            Mathf.Abs(Mathf.Repeat(Mathf.Repeat(Mathf.Atan2(z, x) * Mathf.Rad2Deg, 360f) - 45f + 45f, 90f) - 45f) <= GapDeg;

        /// <summary>
        /// Host spawn candidates: indices 0–7 are a 13 m ring, 8–11 are platform tops and 12 is the
        /// raised centre; Build fills them.
        /// </summary>
        readonly Vector3[] spots = new Vector3[13];
        readonly Transform[] padT = new Transform[4];
        /// <summary>
        /// Pickup id currently placed on each platform, or -1 when none has been spawned there.
        /// </summary>
        readonly int[] platPick = { -1, -1, -1, -1 };
        /// <summary>
        /// Client-side visuals for warned bolts, created on E_Warn and removed on E_Strike or after
        /// timing out in Tick.
        /// </summary>
        readonly List<Warn> marks = new List<Warn>();       // marcas de raio vivas (cliente)
        readonly List<Warn> pending = new List<Warn>();     // raios marcados ainda por cair (host)
        /// <summary>
        /// Platform top checker colours; Build overwrites them before BuildBalcony reads them.
        /// </summary>
        Color balTop1 = VoxelFactory.Hex("f2ece0"), balTop2 = VoxelFactory.Hex("e6dccb");

        /* ---- estado do host ---- */
        int[] lastHit, streak;
        /// <summary>
        /// Indexed by player idx: time of the last hit taken and seconds of fury left.
        /// </summary>
        float[] lastHitT, fury;
        /// <summary>
        /// padCd holds each player's launch-pad cooldown and dodgeFxT the last time a dodge effect
        /// was emitted for that player.
        /// </summary>
        float[] padCd, dodgeFxT;
        /// <summary>
        /// Makes a downed bot roll at most one class swap per death; reset once it is up again.
        /// </summary>
        bool[] botSwapped;
        /// <summary>
        /// Counter that gives each bolt a unique id so the client mark and its strike can be
        /// matched.
        /// </summary>
        int warnSeq;
        /// <summary>
        /// Seconds until the next bolt volley and until the next orb spawn; both are counted down
        /// in HostTick.
        /// </summary>
        float strikeT, pickT;
        bool finalOn;

        /// <summary>
        /// One record serves both lists: the host uses id, pos and t in pending, while clients also
        /// fill tr and fill for the drawn mark in marks.
        /// </summary>
        class Warn
        {
            public int id;
            public Vector3 pos;
            public float t;
            public Transform tr, fill;
        }

        /* =====================  construção do mundo  ===================== */

        public override void Build(MgArena a, System.Random r)
        {
            // The Brasil theme swaps in its own fixed palette; other themes take floor, stone and
            // light colours from the arena.
            bool br = a.theme == (int)ArenaTheme.Brasil;
            Color light = br ? VoxelFactory.Hex("f2ece0") : a.Floor;
            Color light2 = br ? VoxelFactory.Hex("e2d8c6") : a.Floor2;
            Color trim = a.Trim;
            Color glow = br ? VoxelFactory.Hex("8fd8ff") : a.Light;
            Color stone = br ? VoxelFactory.Hex("d8cfc0") : a.Stone;
            Color stone2 = br ? VoxelFactory.Hex("c4b8a6") : a.Stone2;
            // Stored for BuildBalcony, which runs later in this method and paints the platform
            // tops with them.
            balTop1 = light; balTop2 = light2;

            a.Disk(Rad, 0f, light, light2, 0.8f);                // piso contínuo

            // rosácea + anel de luz no chão
            for (int k = 0; k < 16; k++)
            {
                // The angle divides by Rad, so the 16 floor tiles are evenly spaced only while Rad
                // equals the loop count of 16.
                float ang = k / Rad * Mathf.PI * 2f;
                Vector3 d = new Vector3(Mathf.Cos(ang), 0, Mathf.Sin(ang));
                a.AddC(d * 5.2f + new Vector3(0, 0.03f, 0), new Vector3(0.6f, 0.05f, 0.6f),
                    k % 2 == 0 ? trim : glow, k % 2 == 1);
                a.AddC(d * (Rad - 1.4f) + new Vector3(0, 0.03f, 0), new Vector3(0.45f, 0.05f, 0.45f), glow, true);
            }

            // The outer step is built first and the inner ring second over it; the heights 0.7 and
            // 1.4 match what Ground reports for those radii.
            BuildTier(a, Tier1, 0f, 0.7f, stone, stone2, trim);             // degrau externo
            BuildTier(a, Tier2, 0.7f, 1.4f, light, light2, trim);           // anel interno alto
            // raios de luz no topo do anel interno
            for (int k = 0; k < 8; k++)
            {
                float ang = k / 8f * Mathf.PI * 2f;
                // Even spokes reach 1.5 m and odd ones 0.9 m, giving a star of alternating ray
                // lengths.
                float lim = k % 2 == 0 ? 1.5f : 0.9f;
                for (float rr = 0.3f; rr < lim; rr += 0.35f)
                    a.AddC(new Vector3(Mathf.Cos(ang) * rr, 1.42f, Mathf.Sin(ang) * rr),
                        new Vector3(0.24f, 0.04f, 0.24f), glow, true);
            }
            for (int k = 0; k < 4; k++)                                     // lanternas entre as plataformas
            {
                // Offset by half a quarter turn so the lanterns sit on the diagonals between
                // platforms, just inside the outer step's edge.
                float ang = (k + 0.5f) * Mathf.PI * 0.5f;
                var lp = new Vector3(Mathf.Cos(ang) * (Tier1 - 0.45f), 0.7f, Mathf.Sin(ang) * (Tier1 - 0.45f));
                a.Lantern(lp, 1.3f);
            }
            // as 4 plataformas-santuário
            for (int k = 0; k < 4; k++) BuildBalcony(a, k, stone, stone2, trim, glow);

            for (int k = 0; k < 4; k++)                                     // plataformas de impulso
            {
                // Each launch pad sits 7 m from the centre on the line to its platform; Assist
                // checks the same positions.
                Vector3 p = PadPos(k);
                a.AddC(p + new Vector3(0, 0.04f, 0), new Vector3(PadR * 2 + 0.19f, 0.08f, PadR * 2 + 0.19f), Color.Lerp(glow, Color.black, 0.45f), false);
                a.AddC(p + new Vector3(0, 0.09f, 0), new Vector3(PadR * 1.6f, 0.04f, PadR * 1.6f), glow, true);
                // Direction from pad to platform; the three white strips are laid along it as
                // arrows.
                var toP = (Plats[k] - p).normalized;                        // 3 tiras apontando para a plataforma
                for (int i = 0; i < 3; i++)
                    a.AddC(p + toP * (-0.4f + i * 0.4f) + new Vector3(0, 0.12f, 0),
                        new Vector3(Mathf.Abs(toP.x) > 0.5f ? 0.14f : 0.9f, 0.04f, Mathf.Abs(toP.z) > 0.5f ? 0.14f : 0.9f),
                        Color.white, true);
                // runa do vento: 8 cristais em anel, girando
                var wt = VoxelFactory.Pivot(R.arenaRoot, p + new Vector3(0, 0.25f, 0), "RunaDeVento");
                for (int i = 0; i < 8; i++)
                {
                    float ang = i / 8f * Mathf.PI * 2f;
                    VoxelFactory.Cube(wt, new Vector3(Mathf.Cos(ang) * PadR, 0f, Mathf.Sin(ang) * PadR),
                        new Vector3(0.22f, 0.08f, 0.22f), i % 2 == 0 ? Color.white : glow, true, cast: false, collide: false);
                }
                padT[k] = wt;
            }
            foreach (var pl in PillarsAt) a.Column(pl, 3.4f, 1f, true);    // pilares de canto

            // muralha do coliseu com braseiros, aberta nas brechas
            for (int k = 0; k < 72; k++)
            {
                // 72 segments of 5 degrees each, offset by half a step so no segment centre sits
                // exactly on a diagonal.
                float ang = (k + 0.5f) / 72f * Mathf.PI * 2f;
                var d = new Vector3(Mathf.Cos(ang), 0, Mathf.Sin(ang));
                var p = d * (Rad + 0.55f);
                // Segments inside a gap are skipped, leaving the openings that Ground turns into
                // drops and Solid leaves passable.
                if (InGap(p.x, p.z)) continue;
                // Segments on the -z side are kept low so the wall does not hide the floor from
                // the camera.
                bool fore = d.z < -0.55f;                                  // lado da câmera: muro baixo
                float half = fore ? 0.55f : 1.3f;
                a.AddC(p + new Vector3(0, half * 0.5f - 0.3f, 0), new Vector3(1.55f, half + 0.6f, 1.55f), a.Jit(k % 2 == 0 ? stone : stone2, 0.03f), false);
                a.AddC(p + new Vector3(0, half + 0.05f, 0), new Vector3(1.6f, 0.12f, 1.6f), trim, false);
                if (!fore && k % 2 == 0)
                    a.AddC(p + new Vector3(0, half + 0.35f, 0), new Vector3(0.8f, 0.5f, 0.8f), stone, false);
                // Braziers go on about every ninth back segment only.
                if (!fore && k % 9 == 4) a.Brazier(p + new Vector3(0, half + 0.1f, 0), glow);
            }
            for (int k = 0; k < 4; k++)                                    // pilares ladeando as brechas + marcas no chão
            {
                // Gap centres at 45, 135, 225 and 315 degrees; the columns at ±13.5 degrees fall
                // just outside the 11 degree gap half-width.
                float ang = 45f + k * 90f;
                for (int s = -1; s <= 1; s += 2)
                {
                    float aa = (ang + s * 13.5f) * Mathf.Deg2Rad;
                    var d = new Vector3(Mathf.Cos(aa), 0, Mathf.Sin(aa));
                    bool fore = d.z < -0.3f;
                    a.Column(d * (Rad + 0.6f), fore ? 1.2f : PlatH + 2f, 1.1f, true);
                }
                var di = new Vector3(Mathf.Cos(ang * Mathf.Deg2Rad), 0, Mathf.Sin(ang * Mathf.Deg2Rad));
                for (int j = 0; j < 3; j++)
                    a.AddC(di * (Rad - 1.6f + j * 0.5f) + new Vector3(0, 0.03f, 0), new Vector3(0.5f, 0.05f, 0.5f), VoxelFactory.Hex("ff8a7a"), true);
            }

            // bandeiras dos times/jogadores na muralha
            for (int k = 0; k < R.teams && k < 8; k++)
            {
                // Banners are spread from 25 to 155 degrees, which puts them on the +z side away
                // from the camera; a single team gets the midpoint of 90 degrees.
                float lat = Mathf.Lerp(25f, 155f, R.teams > 1 ? (float)k / (R.teams - 1) : 0.5f) * Mathf.Deg2Rad;
                var d = new Vector3(Mathf.Cos(lat), 0, Mathf.Sin(lat));
                // A banner that would land in a gap is turned 14 degrees to sit on solid wall.
                if (InGap(d.x * Rad, d.z * Rad)) d = Quaternion.Euler(0, 14f, 0) * d;
                // In free-for-all the player's own colour is used when set; otherwise the team
                // colour.
                Color c = R.FFA && k < R.players.Count && R.players[k].color != Color.white ? R.players[k].color : R.TeamColor(k);
                a.Banner(d * (Rad + 2.2f), c, 5.5f, lat + Mathf.PI / 2f);
            }

            a.Backdrop(Rad + 6f, FallY);

            for (int k = 0; k < 8; k++)                            // spawns: anel de 13 m + topos das plataformas + centro
            {
                float ang = (22.5f + k * 45f) * Mathf.Deg2Rad;
                spots[k] = new Vector3(Mathf.Cos(ang) * 13f, 0f, Mathf.Sin(ang) * 13f);
            }
            // Scaling by 1.04 moves the spawn 0.46 m outward but keeps it inside the platform
            // square (centre 11.5, half-width 2.2).
            for (int k = 0; k < 4; k++) spots[8 + k] = Plats[k] * 1.04f + new Vector3(0, PlatH, 0);
            // Height BoltWarn equals the 1.4 m that Ground returns for the inner ring, so this
            // spot sits on top of it.
            spots[12] = new Vector3(0, BoltWarn, 0);
        }

        /// <summary>
        /// Fills a disc of radius rad with 0.6 m columns from just below y0 up to y1; a cell is
        /// kept when its centre lies within rad.
        /// </summary>
        void BuildTier(MgArena a, float rad, float y0, float y1, Color c1, Color c2, Color trim)
        {
            for (float x = -rad; x < rad; x += 0.6f)
                for (float z = -rad; z < rad; z += 0.6f)
                {
                    float cx = x + 0.3f, cz = z + 0.3f;
                    float d = Mathf.Sqrt(cx * cx + cz * cz);
                    if (d > rad) continue;
                    // The outer 0.45 m becomes the trim colour; inside, cells alternate c1 and c2
                    // in a 1.2 m checker.
                    Color c = d > rad - 0.45f ? trim
                        : a.Jit((Mathf.FloorToInt(cx / 1.2f) + Mathf.FloorToInt(cz / 1.2f) & 1) == 0 ? c1 : c2, 0.02f);
                    a.Add(new Vector3(x, y0 - 0.05f, z), new Vector3(x + 0.6f, y1, z + 0.6f), c, false);
                }
        }

        /// Plataforma-santuário: base, corpo, friso dourado, piso quadriculado, 4 pilares com capitel
        /// que brilha, faixas na face voltada ao centro e bandeira.
        void BuildBalcony(MgArena a, int k, Color s1, Color s2, Color gold, Color sky)
        {
            Vector3 pos = Plats[k];
            float s = PlatHalf * 2f;
            a.AddC(pos + new Vector3(0, 0.45f, 0), new Vector3(s + 0.4f, 0.9f, s + 0.4f), a.Jit(s2, 0.03f), false);       // base
            a.AddC(pos + new Vector3(0, 1.4f, 0), new Vector3(s, 1.1f, s), a.Jit(s1, 0.03f), false);                       // corpo
            a.AddC(pos + new Vector3(0, 1.98f, 0), new Vector3(s + 0.16f, 0.12f, s + 0.16f), gold, false);                 // friso dourado
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                {
                    // Centres of a 4 × 4 grid of tiles across the platform's 4.4 m top.
                    float x = pos.x - PlatHalf + (i + 0.5f) * s / 4f;
                    float z = pos.z - PlatHalf + (j + 0.5f) * s / 4f;
                    a.AddC(new Vector3(x, 2.12f, z), new Vector3(s / 4f - 0.06f, 0.16f, s / 4f - 0.06f), a.Jit((i + j & 1) == 0 ? balTop1 : balTop2, 0.02f), false);
                }
            for (int i = 0; i < 4; i++)                                                                                   // pilares + capitel que brilha
            {
                // Decodes i into the four corner signs: 0 (-,-), 1 (+,-), 2 (-,+), 3 (+,+).
                float sx = i % 2 == 0 ? -1f : 1f, sz = i < 2 ? -1f : 1f;
                var pl = pos + new Vector3(sx * (PlatHalf - 0.15f), 0, sz * (PlatHalf - 0.15f));
                a.AddC(pl + new Vector3(0, PlatH * 0.5f, 0), new Vector3(0.36f, PlatH, 0.36f), s2, false);
                a.AddC(pl + new Vector3(0, PlatH + 0.2f, 0), new Vector3(0.42f, 0.4f, 0.42f), s1, false);
                a.AddC(pl + new Vector3(0, PlatH + 0.5f, 0), new Vector3(0.24f, 0.24f, 0.24f), sky, true);
            }
            // Unit vector from the platform toward the arena centre; side is perpendicular to it
            // for spacing the two glowing strips.
            var outDir = -pos.normalized;                                                                                 // faixas na face voltada ao centro
            var side = new Vector3(-outDir.z, 0, outDir.x);
            for (int i = -1; i <= 1; i += 2)
                a.AddC(pos + outDir * (PlatHalf + 0.02f) + side * (i * 0.9f) + new Vector3(0, 1.1f, 0),
                    new Vector3(Mathf.Abs(side.x) * 0.16f + 0.04f, 1.6f, Mathf.Abs(side.z) * 0.16f + 0.04f), sky, true);
            a.AddC(pos + new Vector3(0, PlatH + 0.05f, 0), new Vector3(1.2f, 0.1f, 1.2f), gold, false);                    // laje dourada do altar
            // Only the platform at z -11.5 has z below -1, so it is the only one without a banner.
            if (pos.z > -1f)                                                                                              // sem bandeira na plataforma do lado da câmera
                a.Banner(pos - outDir * 1.9f + new Vector3(0, PlatH, 0), VoxelFactory.Hex("4aa8ff"), PlatH + 0.8f, Mathf.Atan2(outDir.z, outDir.x));
        }

        /// <summary>
        /// Same 7 m offset toward each platform used by Build, Tick, Assist and the bots.
        /// </summary>
        static Vector3 PadPos(int k) => Plats[k].normalized * 7f;

        /* =====================  consultas de terreno  ===================== */

        public override float Ground(float x, float z)
        {
            // Checks run outermost first: beyond the floor radius, then the inner ring, the outer
            // step and the platforms, and finally the open floor at 0.
            float d = x * x + z * z;
            if (d > Rad * Rad)
            {
                // Negative infinity marks a drop through a wall gap; outside the gaps the area
                // beyond the floor still reads as height 0, and Solid keeps players from reaching
                // it.
                if (InGap(x, z)) return float.NegativeInfinity;
                return 0f;
            }
            if (d < Tier2 * Tier2) return BoltWarn;
            if (d < Tier1 * Tier1) return 0.7f;
            for (int k = 0; k < Plats.Length; k++)
                if (Mathf.Abs(x - Plats[k].x) <= PlatHalf && Mathf.Abs(z - Plats[k].z) <= PlatHalf) return PlatH;
            return 0f;
        }

        public override bool Solid(float x, float z, MgPlayer p)
        {
            // The wall begins 0.4 m inside the floor edge and blocks everywhere except the gaps.
            if (x * x + z * z > (Rad - 0.4f) * (Rad - 0.4f) && !InGap(x, z)) return true;
            for (int k = 0; k < PillarsAt.Length; k++)
                if (Mathf.Abs(x - PillarsAt[k].x) < 0.85f && Mathf.Abs(z - PillarsAt[k].z) < 0.85f) return true;
            if (p != null)
            {
                float g = Ground(x, z);
                // A step more than 0.75 above the player's feet counts as a wall, so the platforms
                // (2.2) stop a grounded player but the 0.7 step does not.
                if (!float.IsNegativeInfinity(g) && g > p.pos.y + 0.75f) return true;
            }
            return false;
        }

        public override Vector3 SpawnPos(MgPlayer p)
        {
            // Only the host during play scores candidate spots; other cases use a fixed ring so
            // every machine computes the same place.
            if (R.Playing && R.IsHost)
            {
                var best = 0; float bestD = -1f;
                for (int k = 0; k < spots.Length; k++)
                {
                    float m = float.MaxValue;
                    foreach (var o in R.players) if (o != p && o.Active) m = Mathf.Min(m, (o.pos - spots[k]).sqrMagnitude);
                    // Marked bolts count as a distance multiplied by 1.5, so a spot near a bolt
                    // looks farther than it is and weighs less than one near a player at the same
                    // range.
                    foreach (var w in pending) m = Mathf.Min(m, (w.pos - spots[k]).sqrMagnitude * 1.5f);   // evita cair em raio marcado
                    // Random jitter of up to 10 (squared metres) breaks ties between similar
                    // spots. With no other players and no bolts every score stays at
                    // float.MaxValue and the first spot wins.
                    m += R.R01() * 10f;
                    if (m > bestD) { bestD = m; best = k; }
                }
                return spots[best];
            }
            int n = Mathf.Max(1, R.players.Count);
            // Spreads players around a 12.6 m ring by index, starting at 22.5 degrees.
            float ang = (22.5f + p.idx * 360f / n) * Mathf.Deg2Rad;
            var pos = new Vector3(Mathf.Cos(ang) * 12.6f, 0f, Mathf.Sin(ang) * 12.6f);
            // A spot on raised ground or in a gap is turned 20 degrees; if it is still raised it
            // falls back to one of the eight ring spawns.
            if (Ground(pos.x, pos.z) > 0.5f || InGap(pos.x, pos.z)) pos = Quaternion.Euler(0f, 20f, 0f) * pos;
            pos.y = Mathf.Max(0f, Ground(pos.x, pos.z));
            if (Ground(pos.x, pos.z) > 0.5f) pos = spots[p.idx % 8];
            return pos;
        }

        /* =====================  ciclo  ===================== */

        public override void OnBegin()
        {
            int n = R.players.Count;
            // Every per-player array is sized here from the player count, so Tick, HostTick and
            // the sync code must not run before OnBegin.
            lastHit = new int[n]; streak = new int[n]; lastHitT = new float[n]; fury = new float[n];
            padCd = new float[n]; dodgeFxT = new float[n]; botSwapped = new bool[n];
            // A Fisher–Yates shuffle from a seed derived from the round seed, so each machine
            // running it with the same seed gets the same class order.
            var rng = new System.Random(R.setup.seed * 5 + 3);
            var order = new int[Kits.Length];
            for (int k = 0; k < order.Length; k++) order[k] = k;
            for (int k = order.Length - 1; k > 0; k--)
            {
                int j = rng.Next(k + 1);
                int t = order[k]; order[k] = order[j]; order[j] = t;
            }
            foreach (var p in R.players)
            {
                lastHit[p.idx] = -1;
                // Players beyond the eighth wrap around: with 10 players, idx 8 gets the same
                // class as idx 0.
                p.spell = order[p.idx % order.Length];      // a classe fica no campo spell
                p.weapon = Def(p).id;
                p.ammo = 0;
                p.av?.SetWeapon(p.weapon);
            }
            marks.Clear(); pending.Clear();
            // wantKit -1 means no pending class change request.
            warnSeq = 0; finalOn = false; wantKit = -1;
        }

        public override void LocalAct(MgPlayer p, ref MgInput i, float dt)
        {
            var def = Def(p);
            // Flat aim direction; when the cursor is on the player it falls back to the facing
            // yaw.
            var dir = i.aim - p.pos; dir.y = 0f;
            if (dir.sqrMagnitude < 0.01f) dir = Quaternion.Euler(0f, p.yaw, 0f) * Vector3.forward;
            // Ranged weapons fire while the button is held; melee also accepts the press edge.
            if ((def.ranged ? i.attack : (i.attackDown || i.attack)) && p.actCd <= 0f)
            {
                // The local cooldown plus LocalSwing give the swing on screen at once, while R.Act
                // sends the action to the host.
                p.actCd = def.cd;
                R.LocalSwing(p, def, dir);
                R.Act(p, MgRunner.A_Attack, i.aim);
            }
            if (i.skillDown && p.skillCd <= 0f)
            {
                p.skillCd = SpellOf(p).cd;
                p.av?.Swing(4, 0.3f);
                R.Act(p, MgRunner.A_Skill, i.aim);
            }
            if (R.IsMe(p) && CanSwap(p))
            {
                // Each E press steps the requested class by one, wrapping after the last;
                // resetting wantSentT lets the request go out on the next check.
                if (i.useDown) { wantKit = ((wantKit >= 0 ? wantKit : p.spell) + 1) % Kits.Length; wantSentT = 0f; Sfx.Play(Snd.Click, 0.4f, 1.3f); }
                // The request is resent every 0.4 s until Apply sees the E_Kit event that sets
                // p.spell to the requested class.
                if (wantKit >= 0 && wantKit != p.spell && Time.unscaledTime - wantSentT > 0.4f)
                {
                    wantSentT = Time.unscaledTime;
                    R.Act(p, MgRunner.A_Use, p.pos, wantKit);            // pedido de troca (o host decide)
                }
            }
            // Clears the request once the class change has arrived.
            if (wantKit == p.spell && R.IsMe(p)) wantKit = -1;
        }

        int wantKit = -1;
        float wantSentT;

        /// <summary>
        /// Swapping is allowed while down, during post-respawn invulnerability, or in the first 4 s
        /// of the round; the host checks this again.
        /// </summary>
        bool CanSwap(MgPlayer p) => p.down || p.invulnT > 0f || R.clock < 4f;  // no início da rodada ou voltando à vida

        public override void HostAct(MgPlayer p, int kind, Vector3 aim, int extra)
        {
            if (kind == MgRunner.A_Use)                              // trocar de classe (extra = índice da classe)
            {
                // The host repeats the CanSwap test and only emits E_Kit for a real change; Apply
                // performs the swap on every machine.
                if (!CanSwap(p)) return;
                int k = Mathf.Clamp(extra, 0, Kits.Length - 1);
                if (k != p.spell) R.Emit(E_Kit, p.idx, k, 0, 0, 0, 0);
                return;
            }
            if (!p.Active) return;
            var dir = aim - p.pos; dir.y = 0f;
            if (kind == MgRunner.A_Attack)
            {
                var def = Def(p);
                if (p.hostActCd > 0f) return;
                // Host cooldown is 80 % of the weapon cooldown that LocalAct enforces.
                p.hostActCd = def.cd * 0.8f;
                if (def.ranged)
                {
                    float a0 = Mathf.Atan2(dir.x, dir.z) * Mathf.Rad2Deg;
                    for (int k = 0; k < def.pellets; k++)
                    {
                        // Pellets fan out symmetrically around the aim: 3 pellets with spread 8
                        // give offsets of -8, 0 and +8 degrees.
                        float off = def.pellets > 1 ? (k - (def.pellets - 1) * 0.5f) * def.spread : 0f;
                        R.HostShoot(p, def.proj, Quaternion.Euler(0f, a0 + off, 0f) * Vector3.forward);
                    }
                }
                else R.HostMelee(p, def, dir, 1f);
                return;
            }
            if (kind == MgRunner.A_Skill)
            {
                if (p.hostSkillCd > 0f) return;
                var s = SpellOf(p);
                // Same idea as the attack: the host accepts a new cast after 85 % of the spell
                // cooldown.
                p.hostSkillCd = s.cd * 0.85f;
                R.HostShoot(p, s.proj, dir);
            }
        }

        /// <summary>
        /// Every damage path ends here, so dodge immunity, fury and assist tracking hold for
        /// weapons, spells, bolts and area blasts alike.
        /// </summary>
        public override void HostDamage(MgPlayer a, MgPlayer v, float dmg, Vector3 kb, float launch, int src)
        {
            if (v == null || !v.Active) return;
            if ((v.anim & AnimBits.Dodge) != 0)                        // dash esquivo é intocável
            {
                // The dodge effect is sent at most once every 0.35 s per player so a burst of hits
                // does not flood events.
                if (Time.time - dodgeFxT[v.idx] > 0.35f) { dodgeFxT[v.idx] = Time.time; R.Emit(E_Dodge, v.idx, 0, 0, 0, 0, 0); }
                return;
            }
            if (a != null && a != v)
            {
                // Example: a 24 damage greatsword hit from a player with fury deals 24 × 1.35 =
                // 32.4.
                if (fury[a.idx] > 0f) dmg *= FuryMul;                  // fúria: +35% de dano
                // Records the attacker and time so a later fall or self-kill can be credited to
                // them in HostKill.
                lastHit[v.idx] = a.idx; lastHitT[v.idx] = R.clock;
            }
            float after = Mathf.Max(0f, v.hp - dmg);
            // Passes the clamped new hp; reaching 0 then goes on to HostKill.
            R.HostHit(a, v, after, kb, launch, 0.12f);
            if (after <= 0f) HostKill(a, v);
        }

        public override void HostKill(MgPlayer a, MgPlayer v)
        {
            // Players already down or dead are ignored, so repeated damage in one frame cannot
            // score twice.
            if (v == null || v.down || !v.alive) return;
            var killer = a;
            if (killer == null || killer == v)
                if (lastHit[v.idx] >= 0 && R.clock - lastHitT[v.idx] < 6f && R.Valid(lastHit[v.idx])) killer = R.players[lastHit[v.idx]];
            if (killer == v) killer = null;
            R.HostDown(v, killer, RespawnTime);
            lastHit[v.idx] = -1;
            // Read before the reset event below; HostKill only emits, and the streak counts
            // themselves are written when Apply handles E_Streak.
            int str = streak[v.idx];
            // Sending q 0 for the victim sets their streak back to zero in Apply.
            if (str > 0) R.Emit(E_Streak, v.idx, 0, 0, 0, 0, 0);        // quebrou a sequência de quem morreu
            if (killer == null) return;
            R.HostScore(killer, killer.score + 1);
            // A shutdown is announced only when the victim's streak was 3 or more; the byte fields
            // cap it at 255.
            if (str >= 3) R.Emit(E_Shut, killer.idx, Mathf.Min(str, 255), v.idx, 0, 0, 0);
            // Killer's streak goes up by one from its current value.
            R.Emit(E_Streak, killer.idx, Mathf.Min(streak[killer.idx] + 1, 255), 0, 0, 0, 0);
        }

        /// <summary>
        /// Falling through a gap is handled as a kill with no attacker, so the last-hit rule can
        /// still credit someone.
        /// </summary>
        public override void HostFell(MgPlayer p) => HostKill(null, p);

        /// <summary>
        /// Fallback weapon stats for a shot whose kind is not the owner's kit projectile; unknown
        /// kinds use the crossbow.
        /// </summary>
        static MgWeaponDef ProjWeapon(int kind)
        {
            switch (kind)
            {
                case MgRunner.P_Staff: return MgWeapons.Staff;
                case MgRunner.P_Pistol: return MgWeapons.Pistols;
                case MgRunner.P_Bow: return MgWeapons.Bow;
                default: return MgWeapons.Crossbow;
            }
        }
        /// <summary>
        /// Projectile kinds from 10 upward stand for spells, with kind 10 mapping to spell 0;
        /// anything else returns null and counts as a weapon shot.
        /// </summary>
        static MgSpellDef ProjSpell(int kind) =>
            (kind >= 10 && kind - 10 < MgWeapons.Spells.Length) ? MgWeapons.Spells[kind - 10] : null;

        MgWeaponDef ShotDef(MgProj pr)
        {
            // Damage comes from the owner's tuned kit weapon when its projectile kind matches, so
            // class tuning applies to shots too.
            var d = pr.owner != null ? Def(pr.owner) : null;           // o tiro usa a arma da classe do dono
            return d != null && d.ranged && d.proj == pr.kind ? d : ProjWeapon(pr.kind);
        }

        public override void HostProjHit(MgProj pr, MgPlayer v)
        {
            var dir = pr.dir;
            var spell = ProjSpell(pr.kind);
            if (spell == null)
            {
                // Staff bolts deal no contact damage here; HostProjEnd deals it as a blast.
                if (pr.kind == MgRunner.P_Staff) return;               // o cajado estoura no fim (HostProjEnd)
                var w = ShotDef(pr);
                HostDamage(pr.owner, v, w.dmg, dir * w.kb, 0f, w.id);
                return;
            }
            if (spell.area > 0) return;                                // magia de área: dano no HostProjEnd
            // Read before HostDamage, which ignores a dodging target but reports nothing back, so
            // the rider effects below must check the same flag.
            bool dodged = (v.anim & AnimBits.Dodge) != 0;
            // Spells with knockback above 15 also launch the target upward by 4.
            HostDamage(pr.owner, v, spell.dmg, dir * spell.kb, spell.kb > 15f ? 4f : 0f, MgProj.SpellBit + pr.kind);
            if (dodged) return;                                        // esquivou: nada dos efeitos acompanha o dano
            // Durations travel in milliseconds in the last field; Apply divides by 1000.
            if (spell.slow > 0f) R.Emit(E_Slow, v.idx, 0, 0, 0, 0, Mathf.RoundToInt(spell.slow * 1000f));
            if (spell.stun > 0f && v.Active) R.Emit(MgRunner.E_Stun, v.idx, 0, 0, 0, 0, Mathf.RoundToInt(spell.stun * 1000f));
            if (spell.heal > 0f && pr.owner != null && pr.owner.Active)
                R.Emit(E_Heal, pr.owner.idx, 0, 0, 0, 0, Mathf.RoundToInt(Mathf.Min(100f, pr.owner.hp + spell.heal) * 10f));
        }

        public override void HostProjEnd(MgProj pr, Vector3 at, MgPlayer hit)
        {
            bool slam = pr.kind == MgRunner.P_Slam;
            // Only the slam spell (Spells[0]) and staff shots have a blast; every other projectile
            // returns here.
            float area = slam ? MgWeapons.Spells[0].area : (pr.kind == MgRunner.P_Staff ? 1.6f : 0f);
            if (area <= 0f) return;
            float dmg = slam ? MgWeapons.Spells[0].dmg : ShotDef(pr).dmg;
            float kb = slam ? MgWeapons.Spells[0].kb : MgWeapons.Staff.kb;
            foreach (var q in R.players)
            {
                // Skips the owner, teammates, players not active and anyone still invulnerable.
                if (q == pr.owner || q.Mate(pr.owner) || !q.Active || q.invulnT > 0f) continue;
                var dd = q.pos - at; dd.y = 0f;
                // Reach is the area plus 0.4 m horizontally, and the player's height plus 1 must
                // be within 2 m of the impact height.
                if (dd.magnitude > area + 0.4f || Mathf.Abs(q.pos.y + 1f - at.y) > 2f) continue;
                // The directly hit player takes full damage and others in range 75 %; each is
                // pushed away from the impact, or along the shot when standing on it.
                HostDamage(pr.owner, q, dmg * (q == hit ? 1f : 0.75f), (dd.sqrMagnitude > 0.01f ? dd.normalized : pr.dir) * kb, 3f,
                    MgProj.SpellBit + pr.kind);
            }
        }

        public override bool HostPickup(MgPlayer p, int kind)
        {
            if (kind == PkHeal)
            {
                // Refusing at 99 hp or more leaves the orb in place for someone else.
                if (p.hp >= 99f) return false;                         // com vida cheia não come
                // q 1 marks the orb heal so Apply shows the green ring and sound; 45 hp capped at
                // 100 is sent in tenths.
                R.Emit(E_Heal, p.idx, 1, 0, 0, 0, Mathf.RoundToInt(Mathf.Min(100f, p.hp + 45f) * 10f));
                return true;
            }
            // 8000 is the fury time in milliseconds, which Apply turns into 8 s.
            if (kind == PkFury) { R.Emit(E_Fury, p.idx, 0, 0, 0, 0, 8000); return true; }
            return false;
        }

        public override Color PickupColor(int kind) => kind == PkHeal ? VoxelFactory.Hex("7aff8a") : VoxelFactory.Hex("ff5a3a");

        public override bool HostOver()
        {
            // Ends the round early once anyone reaches the kill goal; otherwise the Duration of
            // 150 s runs out.
            foreach (var p in R.players) if (p.score >= KillGoal) return true;
            return false;
        }
        public override long TeamKey(int team)
        {
            // Team score dominates; each member adds 1000 minus their deaths (capped at 999), so
            // fewer deaths break ties.
            long k = TeamScore(team) * 10000L;
            foreach (var p in R.players) if (p.team == team) k += 1000 - Mathf.Min(999, p.deaths);
            return k;
        }
        /// <summary>
        /// Kills weigh ten times a death: 5 kills and 2 deaths rank at 48.
        /// </summary>
        public override int PlayerKey(MgPlayer p) => p.score * 10 - p.deaths;

        /* =====================  loop do host (raios, orbes, assistências, bots)  ===================== */

        public override void HostStart()
        {
            // First bolt comes 9 s into the round and first orb at 4 s.
            strikeT = 9f;
            pickT = 4f;
        }

        public override void HostTick(float dt)
        {
            for (int k = 0; k < fury.Length; k++)
                if (lastHit[k] >= 0 && R.clock - lastHitT[k] > 6f) lastHit[k] = -1;   // assistência expirada

            pickT -= dt;
            if (pickT <= 0f)                               // orbe numa plataforma que esteja livre
            {
                pickT = R.RRange(7f, 10f);
                // Starts at a random platform and walks round to the first one with no live orb;
                // if all four have one, nothing spawns this cycle.
                int start = R.rng.Next(Plats.Length);
                for (int k = 0; k < Plats.Length; k++)
                {
                    int pk = (start + k) % Plats.Length;
                    if (platPick[pk] >= 0 && R.PickupLive(platPick[pk])) continue;
                    // 55 % heal, otherwise fury.
                    platPick[pk] = R.HostSpawnPickup(R.R01() < 0.55f ? PkHeal : PkFury,
                        Plats[pk] + new Vector3(0, PlatH, 0));
                    break;
                }
            }

            // The final storm starts in the last 30 s, but only in rounds longer than 45 s;
            // finalOn keeps it from firing twice.
            if (!finalOn && R.Left <= 30f && R.dur > 45f)
            {
                finalOn = true;
                R.Emit(E_Final, 0, 0, 0, 0, 0, 0);
            }

            strikeT -= dt;
            if (strikeT <= 0f)
            {
                // Normal volleys every 5–7.5 s; during the final storm every 2.2–3.2 s with two
                // bolts each.
                strikeT = finalOn ? R.RRange(2.2f, 3.2f) : R.RRange(5f, 7.5f);
                int n = finalOn ? 2 : 1;                               // tempestade final: o dobro de raios
                for (int k = 0; k < n; k++) HostWarn();
            }
            // Walks backwards so RemoveAt does not skip entries.
            for (int k = pending.Count - 1; k >= 0; k--)               // raio caiu: dano só pra quem estiver na área
            {
                var w = pending[k];
                w.t -= dt;
                if (w.t > 0f) continue;
                pending.RemoveAt(k);
                foreach (var p in R.players)
                {
                    if (!p.Active || p.invulnT > 0f) continue;
                    var dd = p.pos - w.pos; dd.y = 0f;
                    // Strike reach is BoltR plus 0.35 m horizontally and 2 m vertically, so
                    // players on platforms escape bolts on the floor.
                    if (dd.magnitude > BoltR + 0.35f || Mathf.Abs(p.pos.y - w.pos.y) > 2f) continue;
                    // No attacker is passed, so a bolt kill goes to the last hitter if within 6 s;
                    // damage 28, outward push 13 and upward launch 7.
                    HostDamage(null, p, 28f, (dd.sqrMagnitude > 0.01f ? dd.normalized : Vector3.forward) * 13f, 7f, 300);
                }
                // Sent after the damage so the client mark with the same id is replaced by the
                // strike effect.
                R.EmitAt(E_Strike, 0, 0, w.pos, w.id);
            }

            foreach (var p in R.players)                              // bot caído às vezes troca de classe
            {
                if (p.bot)
                {
                    // A bot back in play clears its flag so its next death can roll again.
                    if (!p.down) { botSwapped[p.idx] = false; continue; }
                    if (!botSwapped[p.idx])
                    {
                        botSwapped[p.idx] = true;
                        // 45 % chance to pick a random class, possibly the one it already has.
                        if (R.R01() < 0.45f) R.Emit(E_Kit, p.idx, R.rng.Next(Kits.Length), 0, 0, 0, 0);
                    }
                }
            }
        }

        /// Escolhe onde o próximo raio cai: perto de um jogador ativo ou num ponto solto da arena,
        /// sempre a até 15 m do centro e longe de outro raio marcado.
        void HostWarn()
        {
            var pos = Vector3.zero; bool ok = false;
            // Up to six attempts; if all fail, no bolt is placed this time.
            for (int tries = 0; tries < 6 && !ok; tries++)
            {
                MgPlayer target = null;
                // 75 % of attempts aim at a random active player, offset up to 1.4 m on each axis.
                if (R.R01() < 0.75f)
                {
                    int alive = 0;
                    foreach (var q in R.players) if (q.Active) alive++;
                    if (alive > 0)
                    {
                        int pick = R.rng.Next(alive);
                        // Walks the list counting active players down to the chosen one.
                        foreach (var q in R.players) if (q.Active) { if (pick-- == 0) { target = q; break; } }
                    }
                }
                if (target != null) pos = target.pos + new Vector3(R.RRange(-1.4f, 1.4f), 0, R.RRange(-1.4f, 1.4f));
                else
                {
                    // Otherwise a random point between 2 m and Rad minus 2 m from the centre.
                    float a = R.RRange(0f, Mathf.PI * 2f), d = R.RRange(2f, Rad - 2f);
                    pos = new Vector3(Mathf.Cos(a) * d, 0, Mathf.Sin(a) * d);
                }
                // Points beyond 15 m from the centre are rejected, which also drops
                // player-targeted points near the wall.
                if (pos.x * pos.x + pos.z * pos.z > (Rad - 1f) * (Rad - 1f)) continue;
                bool over = false;
                // Rejects a point within 3 m (squared distance 9) of another pending bolt.
                foreach (var w in pending) if ((w.pos - pos).sqrMagnitude < 9f) over = true;   // não empilha raio na mesma área
                if (!over) ok = true;
            }
            if (!ok) return;
            // Set to the ground height there, so a bolt on a platform or the inner ring lands on
            // its top.
            pos.y = Mathf.Max(0f, Ground(pos.x, pos.z));
            int id = ++warnSeq;
            pending.Add(new Warn { id = id, pos = pos, t = BoltWarn });
            R.EmitAt(E_Warn, 0, 0, pos, id);
        }

        /* =====================  apply (todos os clientes)  ===================== */

        public override void Apply(MgEv e)
        {
            // The position is rebuilt from the a, b and d fields through MgRunner.FromCm and the
            // bolt id comes from c; these events carry no player.
            if (e.t == E_Warn) { AddMark(e.c, MgRunner.FromCm(e.a, e.b, e.d)); return; }
            if (e.t == E_Strike) { Strike(e.c, MgRunner.FromCm(e.a, e.b, e.d)); return; }
            if (e.t == E_Final)
            {
                finalOn = true;
                Fx.Banner("TEMPESTADE FINAL!", "os raios caem em dobro", VoxelFactory.Hex("fff4a0"), 2f);
                Fx.Flash(VoxelFactory.Hex("fff4a0"), 0.3f);
                Sfx.Play(Snd.Thunder, 0.8f, 0.8f);
                return;
            }
            // Events from here on name a player in e.p; an invalid index is ignored.
            if (!R.Valid(e.p)) return;
            var p = R.players[e.p];

            if (e.t == E_Kit)
            {
                // The class index arrives in q and the weapon follows from the kit, so every
                // machine ends with matching spell and weapon.
                p.spell = Mathf.Clamp(e.q, 0, Kits.Length - 1);
                var k = KitOf(p);
                p.weapon = k.w.id;
                p.av?.SetWeapon(p.weapon);
                if (p.av != null && p.av.Visible)
                {
                    Fx.Pillar(p.av.root.position, k.color, 4f, 0.8f, 0.4f);
                    Fx.Text(k.name + "!", p.av.Head + Vector3.up * 0.4f, k.color, 1.1f, 1f);
                }
                if (R.IsMe(p))
                {
                    // Confirms the local request sent from LocalAct or Tick so it stops being
                    // resent.
                    if (wantKit == p.spell) wantKit = -1;
                    Fx.Banner(k.name.ToUpperInvariant(), k.role, k.color, 1.2f);
                    Sfx.Play(Snd.WeaponSwap, 0.6f, 1.1f);
                }
            }
            else if (e.t == E_Heal)
            {
                // hp was sent in tenths; q 1 marks an orb pickup and any other value a spell's
                // life steal.
                p.hp = e.c / 10f;
                if (p.av != null)
                {
                    var cc = e.q == 1 ? VoxelFactory.Hex("7aff8a") : VoxelFactory.Hex("e0a0ff");
                    Fx.Text("+vida", p.av.Head, cc, 0.9f, 0.8f);
                    Fx.Burst(p.av.Head, cc, 10, 4f, 0.14f, 0.6f, 14f, 0.6f);
                    if (e.q == 1) { Fx.Ring(p.av.root.position, 0.5f, cc, 20, 4f, 0.15f, 0.3f, 0.45f); Sfx.Play(Snd.Heal, 0.5f, 1.1f); }
                }
            }
            else if (e.t == E_Fury)
            {
                // Stored in seconds; the countdown runs in Tick and the host's value is also sent
                // in snapshots.
                if (fury != null && e.p < fury.Length) fury[e.p] = e.c / 1000f;
                if (p.av != null)
                {
                    Fx.Pillar(p.av.root.position, VoxelFactory.Hex("ff5a3a"), 5f, 1f, 0.5f);
                    Fx.Text("FÚRIA!", p.av.Head + Vector3.up * 0.4f, VoxelFactory.Hex("ff7a4a"), 1.2f, 1f);
                }
                Sfx.Play(Snd.UltCharge, 0.5f, 1.2f);
                if (R.IsMe(p)) Fx.Banner("FÚRIA!", "+35% de dano por 8 s", VoxelFactory.Hex("ff5a3a"), 1.4f);
            }
            else if (e.t == E_Dodge)
            {
                if (p.av != null && p.av.Visible)
                {
                    Fx.Text("esquiva!", p.av.Head + Vector3.up * 0.3f, VoxelFactory.Hex("c8f4ff"), 0.9f, 0.7f);
                    Fx.Burst(p.av.root.position + Vector3.up, Color.white, 10, 5f, 0.1f, 0.35f, 14f, 0.6f);
                    if (p.av.model != null) Fx.Afterimage(p.av.model, VoxelFactory.Hex("c8f4ff"), 0.3f, 0.7f, 0.7f);
                }
                Sfx.Play(Snd.Blink, 0.45f, 1.3f, 0.06f);
            }
            else if (e.t == E_Slow)
            {
                // Slow duration arrives in milliseconds and is stored in seconds.
                p.slowT = e.c / 1000f;
                if (p.av != null) Fx.Ring(p.av.root.position, 0.5f, VoxelFactory.Hex("8fe0ff"), 18, 3f, 0.15f, 0.3f, 0.45f);
            }
            else if (e.t == E_Streak)
            {
                // Writes the streak count that HostKill reads on the next kill.
                if (streak != null && e.p < streak.Length) streak[e.p] = e.q;
                // Announces at 3, at 5, and at every odd count from 7 on (7, 9, 11...).
                if (e.q == 3 || e.q == 5 || (e.q >= 7 && e.q % 2 == 1))
                {
                    string title = e.q >= 7 ? "é uma lenda da arena!" : (e.q >= 5 ? "está imparável!" : "está em sequência!");
                    R.Feed(p.name + " " + Loc.T(title) + " (" + e.q + ")", VoxelFactory.Hex("ffd23f"));
                    if (p.av != null) Fx.Text("x" + e.q, p.av.Head + Vector3.up * 0.6f, VoxelFactory.Hex("ffd23f"), 1.3f, 1.2f);
                    if (R.IsMe(p))
                    {
                        Fx.Banner(e.q >= 7 ? "LENDA DA ARENA!" : (e.q >= 5 ? "IMPARÁVEL!" : "EM SEQUÊNCIA!"),
                            e.q + " nocautes sem cair", VoxelFactory.Hex("ffd23f"), 1.6f);
                        Sfx.Play(Snd.LevelUp, 0.6f, 1.1f);
                    }
                }
            }
            else if (e.t == E_Shut)
            {
                // The shutdown victim's index comes in a, and the streak length in q.
                if (R.Valid(e.a))
                {
                    var c = R.players[e.a];
                    R.Feed(p.name + " " + Loc.T("acabou com a sequência de") + " " + c.name, p.color);
                    if (R.IsMe(p)) Fx.Banner("SEQUÊNCIA ENCERRADA!", "você parou " + c.name, VoxelFactory.Hex("ffd23f"), 1.4f);
                }
            }
        }

        /* =====================  cliente: marcas de raio  ===================== */

        void AddMark(int id, Vector3 pos)
        {
            // Without an arena root there is nothing to attach to, and the mark is not tracked at
            // all.
            if (R.arenaRoot == null) return;
            // The timer mirrors the host's BoltWarn so the fill reaches full size when the bolt is
            // due.
            var m = new Warn { id = id, pos = pos, t = BoltWarn };
            m.tr = VoxelFactory.Pivot(R.arenaRoot, pos + new Vector3(0, 0.06f, 0), "AvisoDeRaio");
            var col = VoxelFactory.Hex("fff4a0");
            for (int k = 0; k < 16; k++)                               // círculo de blocos pulsando = raio de 2.3 m
            {
                float a = k / 16f * Mathf.PI * 2f;
                var d = new Vector3(Mathf.Cos(a), 0, Mathf.Sin(a));
                // Each block is turned to follow the circle's tangent.
                VoxelFactory.Cube(m.tr, d * BoltR, new Vector3(0.4f, 0.06f, 0.4f),
                    k % 2 == 0 ? col : VoxelFactory.Hex("ffb23a"), true, cast: false, collide: false).transform.localRotation = Quaternion.Euler(0f, -a * Mathf.Rad2Deg, 0f);
            }
            VoxelFactory.Cube(m.tr, Vector3.zero, new Vector3(3.22f, 0.04f, 0.14f), col, true,
                cast: false, collide: false);
            VoxelFactory.Cube(m.tr, Vector3.zero, new Vector3(0.14f, 0.04f, 3.22f), col, true,
                cast: false, collide: false);
            m.fill = VoxelFactory.Pivot(m.tr, Vector3.zero, "Enche");
            VoxelFactory.Cube(m.fill, Vector3.zero, new Vector3(3.45f, 0.03f, 3.45f),
                VoxelFactory.Hex("ff8a3a"), true, cast: false, collide: false);
            // The fill starts at 5 % size and Tick grows it toward full size as the timer runs
            // down.
            m.fill.localScale = new Vector3(0.05f, 1f, 0.05f);
            marks.Add(m);
            Sfx.Play(Snd.Zap, 0.3f, 0.7f, 0.06f);
        }

        void Strike(int id, Vector3 pos)
        {
            // Removes the mark with this id; a mark that Tick already dropped is simply not found.
            for (int k = marks.Count - 1; k >= 0; k--)
                if (marks[k].id == id) { if (marks[k].tr != null) Object.Destroy(marks[k].tr.gameObject); marks.RemoveAt(k); }
            // Positions are relative to the arena origin, so R.origin is added for world effects.
            var wp = R.origin + pos;                                   // coluna de luz + flash branco
            Fx.Pillar(wp, VoxelFactory.Hex("fff4a0"), Rad, 1.3f, 0.45f);
            Fx.Pillar(wp, Color.white, Rad, 0.5f, 0.3f);
            Fx.Shockwave(wp, BoltR, VoxelFactory.Hex("fff4a0"), 1.2f);
            Fx.Burst(wp + Vector3.up * 0.5f, VoxelFactory.Hex("fff4a0"), 22, 9f, 0.16f, 0.6f, 14f, 0.6f);
            Fx.Ring(wp, 0.6f, VoxelFactory.Hex("ffb23a"), 26, 9f, 0.15f, 0.3f, 0.45f);
            Sfx.Play(Snd.Thunder, 0.65f, 1.05f, 0.06f);
            var me = R.Me;
            // Screen shake only within 8 m: at 0 m strength 0.25, falling to 0.06 near 8 m.
            float d = me != null ? (me.pos - pos).magnitude : 99f;
            if (d < 8f) Fx.Shake(Mathf.Lerp(0.25f, 0.06f, d / 8f), 0.2f);
        }

        /* =====================  visual  ===================== */

        public override void Tick(float dt)
        {
            float t = Time.time;
            for (int k = 0; k < padT.Length; k++)
                if (padT[k] != null)
                {
                    // Launch pad runes spin at 70 degrees per second and bob 6 cm, each pad offset
                    // by its index in phase.
                    padT[k].localRotation = Quaternion.Euler(0, t * 70f, 0);
                    padT[k].localPosition = PadPos(k) + new Vector3(0, 0.25f + Mathf.Sin(t * 3f + k) * 0.06f, 0);
                }
            for (int k = marks.Count - 1; k >= 0; k--)
            {
                var m = marks[k];
                m.t -= dt;
                if (m.tr == null) { marks.RemoveAt(k); continue; }
                // u goes from 0 when the mark appears to 1 when the bolt is due.
                float u = 1f - Mathf.Clamp01(m.t / BoltWarn);
                if (m.fill != null) m.fill.localScale = new Vector3(Mathf.Max(0.05f, u), 1, Mathf.Max(0.05f, u));
                // The ring pulses faster as the bolt gets closer, from 10 to 30 radians per
                // second.
                float p = 1f + Mathf.Sin(t * (10f + u * 20f)) * 0.04f;
                m.tr.localScale = new Vector3(p, 1, p);
                // A mark still present 1.5 s after it was due is removed even if no strike event
                // came.
                if (m.t < -1.5f) { Object.Destroy(m.tr.gameObject); marks.RemoveAt(k); }
            }

            // Arrays do not exist before OnBegin, so the per-player work waits for them.
            if (fury == null) return;
            for (int k = 0; k < R.players.Count && k < fury.Length; k++)
            {
                var p = R.players[k];
                // Both countdowns run in this visual tick on every machine, including the host, so
                // Assist and the fury bonus depend on Tick being called.
                if (padCd[k] > 0f) padCd[k] -= dt;
                if (fury[k] <= 0f) continue;
                fury[k] -= dt;
                // About 18 fury embers per second on average while the player is visible and up.
                if (p.av != null && p.av.Visible && !p.down && Random.value < dt * 18f)
                    Fx.Mote(p.av.root.position + new Vector3(Random.Range(-0.5f, 0.5f), Random.Range(0.3f, 1.9f), Random.Range(-0.5f, 0.5f)),
                        Vector3.up * 2.2f, VoxelFactory.Hex("ffb23a"), VoxelFactory.Hex("ff3a2a"), 0.18f, 0.5f, 0f);
            }

            var me = R.Me;
            if (me != null && me.down && R.Playing && !R.Paused && InputUtil.KeyDown(AVKey.E))
            {
                // E while down cycles the wished class; the host sends at once, while other
                // clients only set wantKit here and depend on LocalAct's repeat to send it.
                wantKit = ((wantKit >= 0 ? wantKit : me.spell) + 1) % Kits.Length;
                wantSentT = 0f;
                Sfx.Play(Snd.Click, 0.4f, 1.3f);
                if (R.IsHost) R.Act(me, MgRunner.A_Use, me.pos, wantKit);    // anfitrião troca na hora
            }
        }

        public override Vector3 Assist(MgPlayer p, Vector3 v)
        {
            // padCd is null before OnBegin, and players beyond the array are left untouched.
            if (padCd == null || p.idx >= padCd.Length) return v;
            // Only a grounded player at floor level off cooldown can be launched, so landing on a
            // platform does not retrigger a pad.
            if (!p.grounded || padCd[p.idx] > 0f || p.pos.y > 0.3f) return v;
            for (int k = 0; k < Plats.Length; k++)
            {
                var c = PadPos(k);
                float dx = p.pos.x - c.x, dz = p.pos.z - c.z;
                if (dx * dx + dz * dz > PadR * PadR) continue;
                // 0.8 s cooldown keeps one pad from firing again before the player leaves it.
                padCd[p.idx] = 0.8f;
                var push = (Plats[k] - c).normalized * 8.5f;
                // Upward speed 14 plus a horizontal push of 8.5 toward the pad's platform carries
                // the player onto its top at 2.2.
                p.vy = 14f; p.grounded = false; p.kb += push;
                if (p.av != null)
                {
                    Fx.Ring(R.origin + c, PadR, VoxelFactory.Hex("c8f4ff"), 20, 6f, 0.15f, 0.3f, 0.45f);
                    Fx.Burst(R.origin + c + Vector3.up * 0.4f, Color.white, 10, 6f, 0.12f, 0.4f, 14f, 0.6f);
                }
                Sfx.Play(Snd.Wind, 0.4f, 1.4f, 0.06f);
                return v + push;
            }
            return v;
        }

        public override float SpeedMul(MgPlayer p)
        {
            if (fury == null || p.idx >= fury.Length || fury[p.idx] <= 0f) return 1f;
            // Fury also gives 8 % extra move speed.
            return 1.08f;
        }

        /* =====================  bots  ===================== */

        public override void Bot(MgPlayer p, float dt, ref MgInput inp)
        {
            // Escaping a bolt overrides all other bot behaviour that tick.
            foreach (var w in marks)                                   // raio marcado: corre pro lado de fora do círculo
            {
                var d0 = p.pos - w.pos; d0.y = 0f;
                // Reacts within 0.8 m beyond the strike radius and at a similar height.
                if (d0.magnitude <= BoltR + 0.8f && Mathf.Abs(p.pos.y - w.pos.y) <= 2f)
                {
                    var dir = d0.sqrMagnitude > 0.01f ? d0.normalized : Vector3.right;
                    inp.move = R.Steer(p, p.pos + dir * 4f, 0.1f);
                    // Dashing gives dodge immunity, so a bot dashes when under 0.5 s remain, with
                    // a chance equal to its skill.
                    if (p.dashCd <= 0f && w.t < 0.5f && R.R01() < p.skill) inp.dash = true;   // esquiva no último instante
                    inp.aim = p.pos + dir; inp.hasAim = true;
                    return;
                }
            }
            // Every 3–6 s the bot decides again whether to go for an orb; botState holds the orb
            // id plus one, and 0 means none.
            if (p.botT3 <= 0f)                                         // às vezes busca um orbe
            {
                p.botT3 = R.RRange(3f, 6f);
                p.botState = 0;
                foreach (var pk in R.pickups)
                {
                    if (!pk.live) continue;
                    // A heal orb tempts it below 50 hp; a fury orb within about 11 m (squared
                    // distance 120) at 60 %; either only with no enemy within 3 m.
                    if ((pk.kind == PkHeal ? p.hp < 50f : (pk.pos - p.pos).sqrMagnitude < 120f && R.R01() < 0.6f)
                        && R.NearestEnemy(p, 3f) == null) { p.botState = 1 + pk.id; break; }
                }
            }
            p.botT3 -= dt;
            if (p.botState > 0)
            {
                MgPickup goal = null;
                foreach (var pk in R.pickups) if (pk.live && pk.id == p.botState - 1) { goal = pk; break; }
                // Gives up if the orb is gone or an enemy comes within 2.5 m.
                if (goal == null || R.NearestEnemy(p, 2.5f) != null) p.botState = 0;
                else
                {
                    var tgt = goal.pos;
                    // Orbs sit on platform tops, so a bot below them heads for the pad of the
                    // platform closest to the orb.
                    if (p.pos.y < PlatH - 0.8f)                        // abaixo da plataforma: vai ao impulso mais perto do orbe
                    {
                        int best = 0; float bestD = float.MaxValue;
                        for (int k = 0; k < Plats.Length; k++)
                        {
                            // Subtracting the orb's squared height leaves the horizontal distance,
                            // since platform centres are at height 0.
                            float d1 = (Plats[k] - goal.pos).sqrMagnitude - goal.pos.y * goal.pos.y;
                            if (d1 < bestD) { bestD = d1; best = k; }
                        }
                        tgt = PadPos(best);
                    }
                    inp.move = R.Steer(p, tgt, 0.05f);
                    inp.aim = tgt; inp.hasAim = true;
                    return;
                }
            }
            R.BotFight(p, dt, ref inp, Def(p), true);
            // Dodging projectiles needs the dash ready.
            if (p.dashCd > 0f) return;
            foreach (var q in R.projs)                                 // projétil vindo: esquiva de lado
            {
                if (!q.live || q.owner == p) continue;
                var rel = p.pos - q.pos; rel.y = 0f;
                // al is how far ahead along the shot's path the bot is; only shots within 4.5 m of
                // reaching it count.
                float al = Vector3.Dot(rel, q.dir);
                if (al < 0f || al > 4.5f) continue;
                var side = rel - q.dir * al;
                // The bot must be inside the shot's path, within its radius plus 0.7 m sideways.
                if (side.magnitude > q.radius + 0.7f) continue;
                // Reacts with chance skill × 0.6; otherwise it stops checking for this tick.
                if (R.R01() > p.skill * 0.6f) return;
                var pd = new Vector3(-q.dir.z, 0, q.dir.x);
                // Dashes perpendicular to the shot, to the side the bot is already on.
                if (Vector3.Dot(pd, side) < 0f) pd = -pd;
                inp.move = new Vector2(pd.x, pd.z); inp.dash = true;
                return;
            }
        }

        /* =====================  HUD  ===================== */

        public override void DrawHud()
        {
            var me = R.Me;
            if (me == null) return;
            var k = KitOf(me);
            var sp = SpellOf(me);
            var rect = new Rect(20f, Gui.H - 118f, 500f, 98f);
            Gui.RoundRect(rect, new Color(0.03f, 0.04f, 0.08f, 0.7f), 12f);
            Gui.RoundRect(new Rect(rect.x, rect.y + 10f, 5f, rect.height - 20f), k.color, 2f);
            Gui.Text(new Rect(rect.x + 18f, rect.y + 6f, 240f, 30f), k.name, 21, k.color, TextAnchor.MiddleLeft, FontStyle.Bold);
            Gui.Text(new Rect(rect.x + 18f, rect.y + 34f, 240f, 22f), k.w.name, 14, Gui.GlassSub, TextAnchor.MiddleLeft, FontStyle.Normal);
            // Dash bar fills over a 1.05 s cooldown; full when ready.
            float dr = me.dashCd > 0f ? 1f - Mathf.Clamp01(me.dashCd / 1.05f) : 1f;       // esquiva
            Gui.Text(new Rect(rect.x + 18f, rect.y + 56f, 120f, 18f), "esquiva", 12, Gui.GlassHint, TextAnchor.MiddleLeft, FontStyle.Normal);
            Gui.RoundRect(new Rect(rect.x + 18f, rect.y + 76f, 200f, 7f), new Color(1, 1, 1, 0.12f), 3f);
            Gui.RoundRect(new Rect(rect.x + 18f, rect.y + 76f, 200f * dr, 7f), dr >= 1f ? VoxelFactory.Hex("c8f4ff") : new Color(.5f, .6f, .7f), 3f);
            Gui.Text(new Rect(rect.x + 270f, rect.y + 6f, 220f, 30f), sp.name, 18, sp.color, TextAnchor.MiddleLeft, FontStyle.Bold);
            Gui.Text(new Rect(rect.x + 270f, rect.y + 34f, 220f, 20f), sp.desc, 13, Gui.GlassSub, TextAnchor.MiddleLeft, FontStyle.Normal);
            // Spell bar fill is the fraction of the spell cooldown elapsed.
            float sr = me.skillCd > 0f ? 1f - Mathf.Clamp01(me.skillCd / sp.cd) : 1f;            // magia
            Gui.RoundRect(new Rect(rect.x + 270f, rect.y + 62f, 210f, 8f), new Color(1, 1, 1, 0.12f), 4f);
            Gui.RoundRect(new Rect(rect.x + 270f, rect.y + 62f, 210f * sr, 8f), sr >= 1f ? sp.color : Color.Lerp(sp.color, Color.gray, .5f), 4f);
            // While fury lasts its remaining seconds replace the kill counter, rounded up.
            float f = fury != null && me.idx < fury.Length ? fury[me.idx] : 0f;
            if (f > 0f)
                Gui.Text(new Rect(rect.x + 270f, rect.y + 72f, 220f, 22f), "FÚRIA " + Mathf.CeilToInt(f) + " s", 14, VoxelFactory.Hex("ff7a4a"), TextAnchor.MiddleLeft, FontStyle.Bold);
            else
                Gui.Text(new Rect(rect.x + 270f, rect.y + 72f, 220f, 22f), "nocautes " + me.score + "  •  meta " + KillGoal, 14, Color.white, TextAnchor.MiddleLeft, FontStyle.Bold);

            // The picker shows whenever swapping is allowed, matching the host's CanSwap rule.
            if (CanSwap(me) && R.Playing) DrawKitPicker(me);
        }

        void DrawKitPicker(MgPlayer me)
        {
            int n = Kits.Length;
            float cw = 118f;
            // Highlights the wished class if one is pending, otherwise the current class.
            int sel = wantKit >= 0 ? wantKit : me.spell;
            var rect = new Rect(Gui.W / 2f - n * cw / 2f - 12f, Gui.H - 214f, n * cw + 24f, 104f);
            Gui.RoundRect(rect, new Color(0.03f, 0.04f, 0.08f, .72f), 14f);
            Gui.Text(new Rect(rect.x, rect.y + 6f, rect.width, 24), me.down ? "ESCOLHA A CLASSE  •  E: próxima (vale quando você voltar)" : "E: trocar de classe", 14, Gui.GlassSub, TextAnchor.MiddleCenter, FontStyle.Bold);
            for (int i = 0; i < n; i++)
            {
                var k = Kits[i];
                var cell = new Rect(rect.x + 12f + i * cw, rect.y + 34f, cw - 6f, 60f);
                bool sl = i == sel;
                Gui.RoundRect(cell, sl ? new Color(k.color.r * .4f, k.color.g * .4f, k.color.b * .4f, .95f) : new Color(1, 1, 1, 0.05f), 9f);
                if (sl) Gui.RoundFrame(cell, k.color, 2f, 9f);
                Gui.TextFit(new Rect(cell.x + 4, cell.y + 4, cell.width - 8, 24), k.name, KillGoal, sl ? Color.white : Gui.GlassSub, TextAnchor.MiddleCenter, FontStyle.Bold);
                Gui.TextFit(new Rect(cell.x + 4, cell.y + 30, cell.width - 8, 22), k.w.name, 12, sl ? k.color : Gui.GlassHint, TextAnchor.MiddleCenter, FontStyle.Normal);
            }
        }

        public override void DrawTag(MgPlayer p, float x, float y)
        {
            if (p.down) return;
            // Finds the top score and how many share it; LÍDER needs a single leader above zero.
            int best = 0, count = 0;
            foreach (var o in R.players)
            {
                if (o.score > best) { best = o.score; count = 1; }
                else if (o.score == best) count++;
            }
            if (best > 0 && count == 1 && p.score == best)
                Gui.Text(new Rect(x - 60f, y - 48f, 120f, 22f), "LÍDER", 14, VoxelFactory.Hex("ffd23f"), TextAnchor.MiddleCenter, FontStyle.Italic);
            else if (streak != null && p.idx < streak.Length && streak[p.idx] >= 3)
                Gui.Text(new Rect(x - 60f, y - 48f, 120f, 22f), "SEQUÊNCIA " + streak[p.idx], 13, VoxelFactory.Hex("ffb23a"), TextAnchor.MiddleCenter, FontStyle.Italic);
            if (fury != null && p.idx < fury.Length && fury[p.idx] > 0f)
                Gui.Text(new Rect(x - 60f, y + 8f, 120f, 20f), "FÚRIA", 12, VoxelFactory.Hex("ff7a4a"), TextAnchor.MiddleCenter, FontStyle.Italic);
        }

        /* =====================  sync  ===================== */

        public override void WriteSnap(BinaryWriter w)
        {
            // Order here must match ReadSnap exactly: the storm flag, then for each player in list
            // order one streak byte and fury in milliseconds.
            w.Write(finalOn);
            for (int k = 0; k < R.players.Count; k++)
            {
                var p = R.players[k];
                w.Write((byte)Mathf.Clamp(streak[p.idx], 0, 255));
                // Fury is capped at 65535 ms when packed, about 65.5 s.
                w.Write((ushort)Mathf.Clamp(Mathf.RoundToInt(fury[p.idx] * 1000f), 0, 65535));
            }
        }
        public override void ReadSnap(BinaryReader r)
        {
            finalOn = r.ReadBoolean();
            foreach (var p in R.players)
            {
                int st = r.ReadByte();
                float f = r.ReadUInt16() / 1000f;
                // Values are skipped when the arrays are missing, but the bytes are still read so
                // the stream stays aligned.
                if (streak != null && p.idx < streak.Length) streak[p.idx] = st;     // host-autoritativo: só visual no cliente
                if (fury != null && p.idx < fury.Length) fury[p.idx] = f;
                // The snapshot also forces each weapon to match the class in spell, so a missed
                // kit event is corrected here.
                int wid = KitOf(p).w.id;                                              // a arma segue o kit
                if (p.weapon != wid) p.weapon = wid;
                p.av?.SetWeapon(p.weapon);
            }
        }

        public override void Cleanup()
        {
            // Destroys the drawn bolt marks and drops the host's pending bolts so none survive
            // into the next round.
            foreach (var m in marks) if (m.tr != null) Object.Destroy(m.tr.gameObject);
            marks.Clear();
            pending.Clear();
        }
    }
}
