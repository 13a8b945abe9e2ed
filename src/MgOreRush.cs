/*
 * A team ore-collection minigame in which the host decides every change and broadcasts it as a
 * small event, and every peer, host included, applies it in Apply. Build must run first: it sizes
 * the per-team and per-player arrays, lays out the arena and fills the collider list used by
 * Solid. HostStart and HostTick spawn ore, toggle the golden vein and detect pickups and
 * deliveries. HostAct and HostDamage turn attacks into mining or spills. Tick only animates what
 * Apply created. WriteSnap and ReadSnap resend scores, carried values and live ores so late or
 * drifting peers converge on the host's state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace SelvaNex
{
    // "Corrida dos Minérios" — times correm para recolher minério em um
    // deserto com muitos obstáculos. O Minerador tem até 5 na mochila, levando as
    // pedras ao altar do time; quanto mais carrega, mais lento fica. Pode se socar
    // pra derrubar o minério do rival, e bater nas pedras para mais.
    public class MgOreRush : Minigame
    {
	    /// <summary>
	    /// Backpack capacity: pickup stops at this count, SpeedMul stops slowing past it, and bots
	    /// never aim above it.
	    /// </summary>
	    private const int MaxCarry = 5;

	    /// <summary>
	    /// Event payload layout: Apply reads these exact fields, so emit calls and Apply must
	    /// change together. Apply divides ore coordinates by 100 to get arena units.
	    /// </summary>
	    private const byte E_OreSpawn = 64; // c = id ; q = valor ; a/b = x,z
	    private const byte E_OreTake  = 65; // p = jogador ; c = id ; q = novo carry ; a = valor total do carry
	    private const byte E_Deliver  = 66; // p = jogador ; a = total na entrega ; c = placar novo do time
	    private const byte E_Spill    = 67; // p = jogador ; q = carry restante ; a = valor do cesto restante
	    private const byte E_Gold     = 68; // p = estado novo (1 ligado)
	    private const byte E_Mine     = 69; // p = veio (99 = central)

		/// <summary>
		/// Pool of ore records; dead entries are reused by the next spawn instead of being removed,
		/// so the list only grows.
		/// </summary>
		private readonly List<Ore> ores = new List<Ore>();
		/// <summary>
		/// Vein positions and their visual roots, kept index-aligned so E_Mine's index can address
		/// both and Tick can snap each root back to its rest position.
		/// </summary>
		private readonly List<Vector3> veins = new List<Vector3>();
		private readonly List<Transform> veinT = new List<Transform>();
		/// <summary>
		/// Each entry packs a circle collider as (x, radius, z). Rocks, crates, lamp posts, veins
		/// and the golden vein all land here.
		/// </summary>
		private readonly List<Vector3> rocks = new List<Vector3>();   // (x,raio,z) colisão
		/// <summary>
		/// Per-vein shake timers in seconds, set by E_Mine and counted down in Tick; sized for more
		/// veins than the eight Build creates.
		/// </summary>
		private readonly float[] veinShake = new float[16];
		/// <summary>
		/// Host-side ore id counter; pre-increment makes the first id 1, and ids tie spawn, pickup
		/// and snapshot entries together.
		/// </summary>
		private int oreSeq;
		private int[] teamScore;
		private int[] carryVal;       // valor total no cesto
		private bool[] carryGold;     // carrega ouro?
		private Vector3[] altars;
		private Transform[] altarT;
		/// <summary>
		/// goldT counts down to the next golden-vein toggle and spawnT to the next regular spawn;
		/// both are driven only by the host.
		/// </summary>
		private bool goldOn; private float goldT, spawnT;
		private Transform goldVein;

	    private static readonly int[] Themes = { 3, 8, 7, 6 };
	    private static readonly Color OreC = VoxelFactory.Hex("ff9a3c"), OreC2 = VoxelFactory.Hex("ffd27a"), GoldC = VoxelFactory.Hex("ffe03a");

	    public override int Id => (int)Modes.OreRush;
	    public override string Title => "Corrida dos Minérios";
	    public override string How => "Pegue as pedras de minério do chão (ou bata nos veios para soltar mais) e leve no cesto das costas até o altar do seu time. Até 5 por viagem, e quanto mais carrega, mais devagar anda. O minério dourado do Veio Dourado vale 3. Soque quem está carregando para derrubar metade da carga!";
	    public override string Goal => "o time que entregar mais minério vence"; public override string Controls => "WASD: andar  •  clique ou J: socar / minerar  •  Shift: impulso";
	    public override MgHint[] Hints => new[] { MgGuide.Move, new MgHint("socar / minerar", 3, new[] { "LMB", "J" }).Or(9), MgGuide.Dash("impulso") };
	    public override MgTip[] Tips => new[] { new MgTip(3, "Leve até 5 minérios por viagem até o altar do seu time."), new MgTip(9, "O Veio Dourado solta minério que vale 3!"), new MgTip(16, "Soque quem está carregando: metade da carga cai no chão.") };
	    public override Color Accent => VoxelFactory.Hex("ffb23a");
	    public override float Duration => 90; public override float MoveSpeed => 7f;
	    public override float CamDist => 34f; public override float CamPitch => 58f; public override Vector3 CamCenter => new Vector3(0, 0, -1.5f);
	    public override Music Music => Music.Desert;
	    public override int Theme => Themes[SeedPick(21, Themes.Length)];
	    /// <summary>
	    /// Seeded choice among three obstacle layouts, so every peer derives the same arena without
	    /// sending it.
	    /// </summary>
	    private int Layout => SeedPick(22, 3);
	    public override float Bounds => 15f;
	    public override string ScoreLabel => "minérios";

	    public override bool MouseAim => false;

	    /// <summary>
	    /// Builds static scenery and colliders from the seeded rng. Order matters: layouts that
	    /// call AddRock run before the altars array exists, which is why NearAltar recomputes team
	    /// bases itself.
	    /// </summary>
	    public override void Build(MgArena arena, System.Random rng)
	    {
		    int n = R.players.Count;
		    teamScore = new int[R.teams]; carryVal = new int[n]; carryGold = new bool[n];
		    float B = Bounds;
		    // chão de areia com duas variações
		    Color a = arena.Floor, b = arena.Floor2, line = Color.Lerp(arena.Stone, arena.Floor, .4f);
		    // Tiles of 2.5 units from -16 up to 14 (with B = 15) cover one unit past the playable
		    // bounds on every side.
		    for (float x = -B - 1; x < B + 1; x += 2.5f)
		    {
			    for (float z = -B - 1; z < B + 1; z += 2.5f)
			    {
				    double rnd = rng.NextDouble();
				    // One roll picks each tile: below .15 a slightly raised line-coloured tile,
				    // below .55 the first floor colour, otherwise the second (about 15/40/45
				    // percent).
				    arena.Add(new Vector3(x, -1, z), new Vector3(x + 2.5f, rnd < .15 ? .04f : 0, z + 2.5f), arena.Jit(rnd < .15 ? line : (rnd < .55 ? a : b), .04f), false);
			    }
		    }
		    arena.GroundDetail(B, .04f, false, 90);
		    // trilhos das vagonetes
		    for (float x = -B; x < B; x += 1.2f)
		    {
			    arena.AddC(new Vector3(x, .06f, .5f), new Vector3(1f, .08f, .12f), VoxelFactory.Hex("a8a8b0"), false);
			    arena.AddC(new Vector3(x, .06f, -.5f), new Vector3(1f, .08f, .12f), VoxelFactory.Hex("a8a8b0"), false);
			    arena.AddC(new Vector3(x + .3f, .03f, 0f), new Vector3(.25f, .06f, 1.3f), VoxelFactory.Hex("6a4224"), false);
		    }
		    // escarpas e pedras na borda
		    for (int i = 0; i < 36; i++)
		    {
			    float ang = i / 36f * Mathf.PI * 2;
			    Vector3 dir = new Vector3(Mathf.Cos(ang), 0, Mathf.Sin(ang));
			    // Scaling the circle by 1.3 and clamping to ±rr pushes the 36 points out onto a
			    // square border at distance B + 2.5.
			    float rr = B + 2.5f, rad = Mathf.Clamp(dir.x * rr * 1.3f, -rr, rr), rad2 = Mathf.Clamp(dir.z * rr * 1.3f, -rr, rr);
			    Vector3 p = new Vector3(rad, 0, rad2);
			    // Border pieces on the far negative-z side stay low (0.6 to 1.2 high) and skip
			    // crystals and braziers there.
			    bool minaFront = p.z < -B * .6f;
			    float ht = minaFront ? arena.Rf(.6f, 1.2f) : arena.Rf(3f, 6f);
			    arena.AddC(p + new Vector3(0, ht * .5f - .5f, 0), new Vector3(arena.Rf(3f, 4.5f), ht + 1, arena.Rf(3f, 4.5f)), arena.Jit(arena.Stone2, .06f), false);
			    arena.AddC(p + new Vector3(0, ht + .15f, 0), new Vector3(arena.Rf(2f, 3.5f), .4f, arena.Rf(2f, 3.5f)), arena.Jit(arena.Stone, .05f), false);
			    if (!minaFront && i % 3 == 0) arena.Crystal(p + new Vector3(0, ht + .3f, 0), arena.Rf(.6f, 1f), i % 2 == 0 ? OreC : VoxelFactory.Hex("8fe0ff"));
			    if (!minaFront && i % 4 == 1) arena.Brazier(p + new Vector3(-dir.x * 2f, 0, -dir.z * 2f), VoxelFactory.Hex("ffb23a"));
		    }
		    arena.Backdrop(B + 8f, -8);   // cenário de fundo
		    // Layout 1 places rock pairs on the diagonals, layout 2 a ring of crates and lamp
		    // posts, and any other value a ring of six boulders.
		    int layout = Layout;
		    switch (layout)
		    {
			    case 1:   // pedras grandes nos cantos diagonais
				    for (int i = 0; i < 4; i++)
				    {
					    float ang = i * Mathf.PI * .5f + Mathf.PI * .25f;
					    Vector3 dsp = new Vector3(Mathf.Cos(ang), 0, Mathf.Sin(ang)), side = new Vector3(-dsp.z, 0, dsp.x);
					    for (int k = -1; k <= 1; k += 2) AddRock(arena, dsp * 7.6f + side * (k * 1.5f), .85f, false);
				    }
				    break;
			    case 2:   // ciclo de postes com crates entre eles
				    for (int i = 0; i < 8; i++)
				    {
					    float ang = i / 8f * Mathf.PI * 2 + .3927f; Vector3 p = new Vector3(Mathf.Cos(ang) * 5.6f, 0, Mathf.Sin(ang) * 5.6f);
					    // Even slots become crates through AddRock; odd slots become lamp posts
					    // with a 0.4 collider unless they are within 4.2 of an altar.
					    if (i % 2 == 0) AddRock(arena, p, .8f, true);
					    else if (!NearAltar(p, 4.2f)) { arena.LampPost(p, 1.8f); rocks.Add(new Vector3(p.x, .4f, p.z)); }
				    }
				    break;
			    default:   // círculo aberto de pedrões
				    for (int i = 0; i < 6; i++) { float ang = i / 6f * Mathf.PI * 2 + .5f; AddRock(arena, new Vector3(Mathf.Cos(ang) * 6.5f, 0, Mathf.Sin(ang) * 6.5f), 1.1f, false); }
				    break;
		    }
		    // altares (um por time), em anel
		    altars = new Vector3[R.teams]; altarT = new Transform[R.teams];
		    for (int t = 0; t < R.teams; t++)
		    {
			    // Altars sit on the team base ring at radius 11.5. Deliveries, spawn points and
			    // bot goals all read this array.
			    Vector3 ap = R.TeamBase(t, 11.5f); altars[t] = ap;
			    Color tc = R.TeamColor(t);
			    arena.AddC(ap + new Vector3(0, .12f, 0), new Vector3(4.4f, .24f, 4.4f), VoxelFactory.Hex("d8d0c0"), false);                            // plataforma
			    arena.AddC(ap + new Vector3(0, .3f, 0), new Vector3(3.6f, .12f, 3.6f), Color.Lerp(tc, Color.black, .3f), false);
			    arena.AddC(ap + new Vector3(0, .38f, 0), new Vector3(2.6f, .06f, 2.6f), tc, true);
			    for (int k = 0; k < 4; k++)   // pilares das pontas
			    {
				    float sx = (k % 2 == 0 ? -1f : 1f) * 1.9f, sz = (k < 2 ? -1f : 1f) * 1.9f;
				    arena.AddC(ap + new Vector3(sx, .9f, sz), new Vector3(.4f, 1.6f, .4f), VoxelFactory.Hex("e8e2d4"), false);
				    arena.AddC(ap + new Vector3(sx, 1.8f, sz), new Vector3(.36f, .3f, .36f), tc, true);
			    }
			    arena.Banner(ap + new Vector3(0, 0, ap.z > 0 ? 2.3f : -2.3f) + new Vector3(ap.x > 0 ? 1.2f : -1.2f, 0, 0), tc, 4.5f);
			    // chama de deposição
			    var chama = VoxelFactory.Pivot(R.arenaRoot, ap + new Vector3(0, 1.4f, 0), "ChamaAltar");
			    VoxelFactory.Cube(chama, Vector3.zero, Vector3.one * .7f, tc, true, false, false, "v");
			    VoxelFactory.Cube(chama, Vector3.zero, Vector3.one * .45f, Color.Lerp(tc, Color.white, .6f), true, false, false, "v");
			    altarT[t] = chama;
		    }
		    // veios de minério (8), em dois anéis alternados
		    int vn = 8;
		    for (int i = 0; i < vn; i++)
		    {
			    // The π/8 offset rotates the ring; even indices sit at radius 9 and odd ones at
			    // 4.2, giving two alternating rings.
			    float ang = i / (float)vn * Mathf.PI * 2 + Mathf.PI / vn;
			    float rad = i % 2 == 0 ? 9f : 4.2f;
			    Vector3 pv = new Vector3(Mathf.Cos(ang) * rad, 0, Mathf.Sin(ang) * rad);
			    bool tooClose = false;
			    // A vein within 4 units of any altar is pulled 25 percent toward the centre so it
			    // does not crowd the delivery zone.
			    foreach (var al in altars) if ((al - pv).sqrMagnitude < 16) tooClose = true;
			    if (tooClose) pv *= .75f;
			    veins.Add(pv);
			    var vt = VoxelFactory.Pivot(R.arenaRoot, pv, "Veio");
			    VoxelFactory.Cube(vt, new Vector3(0, .6f, 0), new Vector3(1.8f, 1.2f, 1.6f), arena.Stone2, false, false, true, "v");
			    VoxelFactory.Cube(vt, new Vector3(.2f, 1.3f, .1f), new Vector3(1.2f, .6f, 1.1f), arena.Stone, false, false, true, "v");
			    for (int k = 0; k < 4; k++)   // cristais emergindo
			    {
				    var c2 = new Vector3(k % 2 == 0 ? -.55f : .55f, .5f + k * .25f, k < 2 ? -.6f : .55f);
				    var cr = VoxelFactory.Cube(vt, c2, new Vector3(.36f, .5f, .36f), k % 2 == 0 ? OreC : OreC2, true, false, false, "v");
				    cr.transform.localRotation = Quaternion.Euler(k * 20, k * 40, 15);
			    }
			    veinT.Add(vt);
			    rocks.Add(new Vector3(pv.x, .95f, pv.z));
		    }
		    // veio dourado (central fixo, ligado a cada ~24s)
		    goldVein = VoxelFactory.Pivot(R.arenaRoot, Vector3.zero, "VeioDourado");
		    VoxelFactory.Cube(goldVein, new Vector3(0, .5f, 0), new Vector3(2.2f, 1f, 2.2f), VoxelFactory.Hex("5a4a40"), false, false, true, "v");
		    for (int i = 0; i < 6; i++) { float ang = i / 6f * Mathf.PI * 2; VoxelFactory.Cube(goldVein, new Vector3(Mathf.Cos(ang) * .7f, 1.2f + (i % 3) * .3f, Mathf.Sin(ang) * .7f), new Vector3(.4f, .9f, .4f), GoldC, true, false, false, "v").transform.localRotation = Quaternion.Euler(Mathf.Sin(ang) * 25, 0, Mathf.Cos(ang) * 25); }
		    VoxelFactory.Cube(goldVein, new Vector3(0, 1.9f, 0), new Vector3(.5f, 1.2f, .5f), VoxelFactory.Hex("fff4a0"), true, false, false, "v");
		    // The golden vein blocks a 1.2 radius at the centre. The carry-colour hook that
		    // follows guards against a null or short carryGold array because avatars may query it
		    // for any player index.
		    rocks.Add(new Vector3(0, 1.2f, 0));
		    // minério carregado: o personagem fica dourado quando vale ouro
		    R.carryColor = p => carryGold != null && p.idx < carryGold.Length && carryGold[p.idx] ? GoldC : OreC;
	    }

	    /// <summary>
	    /// Uses TeamBase directly rather than the altars array because layout obstacles are placed
	    /// before that array is filled.
	    /// </summary>
	    bool NearAltar(Vector3 p, float dist)
	    {
		    for (int t = 0; t < R.teams; t++) if ((R.TeamBase(t, 11.5f) - p).sqrMagnitude < dist * dist) return true;
		    return false;
	    }
	    /// <summary>
	    /// Skips any obstacle whose centre is within 3.4 plus its own radius of an altar; otherwise
	    /// records its collider, then draws two stacked crates or a rock.
	    /// </summary>
	    void AddRock(MgArena a, Vector3 p, float rad, bool crate)
	    {
		    if (NearAltar(p, 3.4f + rad)) return;   // nunca tapa o altar!
		    rocks.Add(new Vector3(p.x, rad, p.z));
		    if (crate)
		    {
			    a.Crate(p + new Vector3(-.2f, 0, 0), 1.1f);
			    a.Crate(p + new Vector3(.35f, 1.1f, .1f), .8f);
		    }
		    else a.Rock(p, rad * 1.05f);
	    }

	    /// <summary>
	    /// Places players in front of their own altar, 2.6 units toward the arena centre, spread
	    /// sideways by rank among lower-indexed teammates. Ranks 0 to 3 get offsets of -1.65,
	    /// -0.55, 0.55 and 1.65. Without altars every offset collapses to the origin.
	    /// </summary>
	    public override Vector3 SpawnPos(MgPlayer p)
	    {
		    // volta pro seu altar: do lado do altar, minerador do seu lado
		    Vector3 back = altars != null && p.team < altars.Length ? altars[p.team] : Vector3.zero;
		    Vector3 out_ = -back; out_.y = 0;
		    Vector3 perp = new Vector3(-out_.z, 0, out_.x).normalized;
		    int k = 0;
		    foreach (var q in R.players) if (q.team == p.team && q.idx < p.idx) k++;
		    return back + out_.normalized * 2.6f + perp * ((k - 1.5f) * 1.1f);
	    }

	    // pedras, veios e crates como colisores: jogador não atravessa.
	    public override bool Solid(float x, float z, MgPlayer p)
	    {
		    // Linear scan over every collider circle; the player argument is not used, so
		    // SpawnNear can pass null.
		    for (int i = 0; i < rocks.Count; i++)
		    {
			    float dx = x - rocks[i].x, dz = z - rocks[i].z, r = rocks[i].y;
			    if (dx * dx + dz * dz < r * r) return true;
		    }
		    return false;
	    }

	    /// <summary>
	    /// Each carried ore removes 7.5 percent of speed: 5 ores give 1 - 0.375 = 0.625.
	    /// </summary>
	    public override float SpeedMul(MgPlayer p) => 1f - Mathf.Min(MaxCarry, p.carry) * 0.075f;   // cheio = 62% da velocidade

	    /// <summary>
	    /// Client side of the attack: it enforces a 0.45 s local cooldown, snaps aim to the nearest
	    /// enemy within 3 units, plays the swing, and asks the host for action kind 1 at a point 2
	    /// units ahead.
	    /// </summary>
	    public override void LocalAct(MgPlayer p, ref MgInput i, float dt)   // ataque: minerar/socar
	    {
		    if (!i.attackDown || p.actCd > 0) return;
		    p.actCd = .45f;
		    Vector3 dir = Quaternion.Euler(0, p.yaw, 0) * Vector3.forward;
		    var near = R.NearestEnemy(p, 3f);
		    // Aim only turns toward the enemy when it is more than 0.1 units away horizontally, so
		    // normalising never divides by a near-zero length.
		    if (near != null) { Vector3 d = near.pos - p.pos; d.y = 0; if (d.sqrMagnitude > .01f) { dir = d.normalized; p.yaw = Mathf.Atan2(dir.x, dir.z) * Mathf.Rad2Deg; } }
		    R.LocalSwing(p, MgWeapons.Hands, dir);
		    R.Act(p, 1, p.pos + dir * 2f, 0);
	    }

	    /// <summary>
	    /// Host resolves an attack in strict priority: a melee hit, else the first vein within 2.8
	    /// in list order, else the active golden vein within 3 of the centre. Each attack triggers
	    /// at most one of these.
	    /// </summary>
	    public override void HostAct(MgPlayer p, int kind, Vector3 aim, int extra)
	    {
		    // The host cooldown of 0.38 s is shorter than the local 0.45 s, so requests sent at
		    // the local rate are not rejected for arriving slightly early.
		    if (kind != 1 || p.hostActCd > 0) return;
		    p.hostActCd = .38f;
		    Vector3 dir = aim - p.pos; dir.y = 0;
		    // 1) acertou alguém: soco (quem carrega derruba minério)
		    if (R.HostMelee(p, MgWeapons.Hands, dir, 1f) > 0) return;
		    // 2) bateu num veio perto: sai minério
		    for (int i = 0; i < veins.Count; i++)
			    if ((veins[i] - p.pos).sqrMagnitude <= 2.8f * 2.8f)
			    {
				    R.Emit(E_Mine, i);
				    // Only 55 percent of vein hits yield a value-1 ore; the spark event is emitted
				    // on every hit.
				    if (R.R01() < .55f) SpawnNear(veins[i], 1, 1.8f);
				    return;
			    }
		    // 3) bateu na base do Veio Dourado
		    if (goldOn && p.pos.sqrMagnitude < 3f * 3f) { R.Emit(E_Mine, 99); if (R.R01() < .45f) SpawnNear(Vector3.zero, 3, 2.2f); }
	    }

		/// <summary>
		/// The incoming damage value is ignored; the hit reuses the victim's current hp with 1.3×
		/// knockback. A carrier then drops half the load rounded up, so 3 becomes 2 and 1 becomes
		/// 1.
		/// </summary>
		public override void HostDamage(MgPlayer a, MgPlayer v, float dmg, Vector3 kb, float launch, int src)
		{
			R.HostHit(a, v, v.hp, kb * 1.3f, 0f, 0.35f);
			// quem tá carregando solta metade no golpe (sem hp nem morte)
			if (v.carry > 0) HostSpill(v, Mathf.CeilToInt(v.carry * .5f));
		}

	    /// <summary>
	    /// Drops count ores at the victim's position. It broadcasts the reduced carry and value
	    /// before spawning the dropped pieces.
	    /// </summary>
	    void HostSpill(MgPlayer v, int count)
	    {
		    int val = carryVal[v.idx];
		    // Value is averaged with integer division and a floor of 1: carry 3 worth 5 gives 1
		    // per ore, so spilling 2 leaves carry 1 worth 3.
		    int eachV = v.carry > 0 ? Mathf.Max(1, val / v.carry) : 1;
		    int left = v.carry - count, lv = Mathf.Max(0, val - eachV * count);
		    R.Emit(E_Spill, v.idx, left, lv);
		    for (int k = 0; k < count; k++) SpawnNear(v.pos, eachV, 2.2f);
	    }

	    /// <summary>
	    /// Tries up to 8 random points at distance 1 to rad around c, clamped one unit inside the
	    /// bounds. The first point not inside a collider gets the ore; if all 8 fail, nothing
	    /// spawns.
	    /// </summary>
	    void SpawnNear(Vector3 c, int val, float rad)
	    {
		    for (int t = 0; t < 8; t++)
		    {
			    float ang = R.RRange(0, Mathf.PI * 2), d = R.RRange(1f, rad);
			    Vector3 p = c + new Vector3(Mathf.Cos(ang) * d, 0, Mathf.Sin(ang) * d);
			    p.x = Mathf.Clamp(p.x, -Bounds + 1, Bounds - 1); p.z = Mathf.Clamp(p.z, -Bounds + 1, Bounds - 1);
			    // Coordinates are sent through MgRunner.Cm; Apply divides them by 100 to get back
			    // to arena units.
			    if (!Solid(p.x, p.z, null)) { R.Emit(E_OreSpawn, 0, val, MgRunner.Cm(p.x), MgRunner.Cm(p.z), 0, ++oreSeq); return; }
		    }
	    }

		/// <summary>
		/// Seeds one ore beside each vein, schedules the first regular spawn after 1 s, and holds
		/// the golden vein off for the first 18 s.
		/// </summary>
		public override void HostStart()
		{
		    for (int i = 0; i < veins.Count; i++) SpawnNear(veins[i], 1, 2f);
		    spawnT = 1f; goldT = 18f;
		}

		/// <summary>
		/// Host simulation step. Every change goes out as an event, so local counters such as carry
		/// only change once Apply runs.
		/// </summary>
		public override void HostTick(float dt)
		{
		    int live = 0; foreach (var o in ores) if (o.live) live++;
		    spawnT -= dt;
		    // Live ore is capped at 10 plus 2 per player (26 with 8 players). The timer keeps
		    // counting below zero while the cap is reached, so spawning resumes on the first tick
		    // below it.
		    if (spawnT <= 0 && live < 10 + R.players.Count * 2)
		    {
			    // The interval eases from 0.9 s to 0.45 s over the match and is 30 percent longer
			    // with four or fewer players: halfway with 4 players gives 0.675 × 1.3 ≈ 0.88 s.
			    spawnT = Mathf.Lerp(.9f, .45f, R.clock / R.dur) * (R.players.Count <= 4 ? 1.3f : 1f);
			    int vi = R.rng.Next(veins.Count); SpawnNear(veins[vi], 1, 2.2f);
		    }
		    goldT -= dt;
		    // Turning the golden vein on keeps it open for 7 s and drops three value-3 ores at the
		    // centre; turning it off schedules the next opening 14 to 20 s later.
		    if (!goldOn && goldT <= 0) { R.Emit(E_Gold, 1); goldT = 7; for (int k = 0; k < 3; k++) SpawnNear(Vector3.zero, 3, 2.4f); }
		    else if (goldOn && goldT <= 0) { R.Emit(E_Gold, 0); goldT = R.RRange(14, 20); }
		    // pickup
		    foreach (var p in R.players)
		    {
			    // Per player each tick: pick up at most one ore within 1.15, deliver when within
			    // 2.3 of the own altar, and, while the punch animation bit is set, hit every
			    // unstunned enemy carrier within 1.3 and make each drop one ore.
			    if (!p.Active) continue;
			    if (p.carry < MaxCarry)
				    foreach (var o in ores)
				    {
					    if (!o.live) continue;
					    float dx = o.pos.x - p.pos.x, dz = o.pos.z - p.pos.z;
					    // The event carries the new totals (carry + 1 and the summed value) rather
					    // than deltas, so Apply simply overwrites them.
					    if (dx * dx + dz * dz <= 1.15f * 1.15f) { R.Emit(E_OreTake, p.idx, p.carry + 1, carryVal[p.idx] + o.val, 0, 0, o.id); break; }
				    }
			    if (p.carry > 0 && p.team < altars.Length)
			    {
				    Vector3 toAltar = altars[p.team] - p.pos; toAltar.y = 0;
				    // Delivery sends the new absolute team score in c, so Apply sets the score
				    // instead of adding to it.
				    if (toAltar.sqrMagnitude < 2.3f * 2.3f) R.Emit(E_Deliver, p.idx, 0, carryVal[p.idx], 0, 0, teamScore[p.team] + carryVal[p.idx]);
			    }
			    // soco de quem carrega
			    if ((p.anim & 1) != 0)
				    foreach (var v in R.players) if (v != p && !v.Mate(p) && v.Active && v.carry > 0 && v.stunT <= 0 && (v.pos - p.pos).sqrMagnitude < 1.3f * 1.3f) { Vector3 kd = (v.pos - p.pos).normalized; R.HostHit(p, v, v.hp, kd * 9f, 0f, .3f); HostSpill(v, 1); }
		    }
		}

		/// <summary>
		/// Runs on every peer, host included, and is the only place scores, carry, ore records and
		/// the gold flag change outside snapshots. Events for unknown player indices are ignored.
		/// </summary>
		public override void Apply(MgEv e)
		{
		    switch (e.t)
		    {
			    case E_OreSpawn:
			    {
				    Ore o = null;
				    // Reuses the first dead pool entry before allocating a new one, so the pool
				    // stays as large as the peak number of live ores.
				    foreach (var x in ores) if (!x.live) { o = x; break; }
				    if (o == null) { o = new Ore(); ores.Add(o); }
				    o.id = e.c; o.val = e.q; o.pos = new Vector3(e.a / 100f, 0, e.b / 100f); o.live = true; o.t0 = Time.time;
				    // Drops any leftover visual from the reused entry before building the new one.
				    if (o.tr != null) UnityEngine.Object.Destroy(o.tr.gameObject);
				    o.tr = BuildOre(o.val); o.tr.localPosition = o.pos;
				    Fx.Burst(R.origin + o.pos + Vector3.up * .4f, o.val > 1 ? GoldC : OreC, 6, 4, .12f, .4f, 14, .6f); break;
			    }
			    case E_OreTake:
			    {
				    foreach (var o in ores) if (o.live && o.id == e.c)
				    {
					    o.live = false;
					    if (o.tr != null) { Fx.Burst(o.tr.position + Vector3.up * .3f, o.val > 1 ? GoldC : OreC, 8, 4, .1f, .35f, 14, .6f); UnityEngine.Object.Destroy(o.tr.gameObject); o.tr = null; }
					    // Picking up any ore worth more than 1 marks the whole basket gold, which
					    // DrawTag and the carry colour hook read.
					    if (e.p < carryGold.Length && o.val > 1) carryGold[e.p] = true;   // vale por 3 no cesto
					    break;
				    }
				    // Carry and value come from the event rather than from adding the ore's value,
				    // so they hold even if the ore id was not found locally.
				    if (e.p < R.players.Count)
				    {
					    var p = R.players[e.p]; p.carry = e.q; carryVal[e.p] = e.a;
					    // Pickup pitch rises with the load: 1.4 empty-handed plus 0.08 per ore,
					    // reaching 1.8 at five.
					    Sfx.Play(Snd.Coin, .3f, 1.4f + p.carry * .08f);
					    if (p.carry >= MaxCarry && R.IsMe(p)) Fx.Banner("CESTO CHEIO!", "leve até o altar do time", OreC2, 1.2f);
				    }
				    break;
			    }
			    case E_Deliver:
			    {
				    if (e.p >= R.players.Count) break;
				    var p = R.players[e.p];
				    if (p.team < teamScore.Length) teamScore[p.team] = e.c;
				    p.score += e.a;
				    // The carry count is kept before zeroing so the burst scales with the load
				    // delivered: 10 + 4 per ore.
				    int lost = p.carry; p.carry = 0; carryVal[e.p] = 0; carryGold[e.p] = false;
				    if (p.team < altars.Length)
				    {
					    Vector3 ap = R.origin + altars[p.team] + Vector3.up * 1.4f;
					    Fx.Pillar(R.origin + altars[p.team], R.TeamColor(p.team), 7, 1.6f, .7f);
					    Fx.Burst(ap, OreC2, 10 + lost * 4, 7, .16f, .8f, 14, .6f);
					    Fx.Text("+" + e.a, ap + Vector3.up, R.TeamColor(p.team), 1.5f, 1.2f);
				    }
				    Sfx.Play(Snd.Loot, .6f, 1f + Mathf.Min(e.a, 10) * .03f); break;
			    }
			    case E_Spill:
			    {
				    if (e.p >= R.players.Count) break;
				    var p = R.players[e.p]; p.carry = e.q; carryVal[e.p] = e.a;
				    // The gold flag clears only when the spill empties the basket; a partial spill
				    // keeps it.
				    if (e.q == 0) carryGold[e.p] = false;
				    if (R.players[e.p].av != null) Fx.Text("derrubou!", R.players[e.p].av.Head, VoxelFactory.Hex("ff8a7a"), 1f, .9f);
				    Sfx.Play(Snd.Pluck, .5f, .8f); break;
			    }
			    case E_Gold:
			    {
				    // Effects play only when the vein opens; closing just flips the flag.
				    goldOn = e.p == 1;
				    if (goldOn) { Fx.Banner("VEIO DOURADO!", "minério dourado vale 3 no meio da mina", GoldC, 2f); Fx.Pillar(R.origin, GoldC, 12, 2f, 1.2f); Sfx.Play(Snd.Gong, .6f, 1.3f); }
				    break;
			    }
			    case E_Mine:
			    {
				    // Index 99 targets the golden vein at the centre; an out-of-range index falls
				    // back to the arena origin.
				    Fx.Sparks(e.p == 99 ? R.origin + Vector3.up * 1.2f : (e.p < veins.Count ? R.origin + veins[e.p] + Vector3.up : R.origin), Vector3.up, OreC2, 8, 7, .8f, .25f);
				    Sfx.Play(Snd.Mine, .45f, 1.2f, .06f);
				    if (e.p < veinShake.Length) veinShake[e.p] = .25f; break;
			    }
		    }
		}

	    /// <summary>
	    /// The root sits at ground level with a dark shadow plate; the spinning child is created
	    /// first because Tick fetches it as child 0.
	    /// </summary>
	    Transform BuildOre(int val)
	    {
		    var pv = VoxelFactory.Pivot(R.arenaRoot, Vector3.zero, "Minerio");
		    Transform t = VoxelFactory.Pivot(pv, new Vector3(0, .45f, 0), "Gira");
		    Color c = val > 1 ? GoldC : OreC;
		    VoxelFactory.Cube(t, Vector3.zero, new Vector3(.5f, .4f, .45f), VoxelFactory.Hex("6a5a52"), false, false, true, "v");
		    VoxelFactory.Cube(t, new Vector3(.12f, .16f, .05f), new Vector3(.3f, .36f, .3f), c, true, false, false, "v").transform.localRotation = Quaternion.Euler(20, 30, 10);
		    VoxelFactory.Cube(t, new Vector3(-.14f, .1f, -.08f), new Vector3(.22f, .26f, .22f), Color.Lerp(c, Color.white, .4f), true, false, false, "v").transform.localRotation = Quaternion.Euler(-15, 10, 25);
		    VoxelFactory.Cube(pv, new Vector3(0, .02f, 0), new Vector3(.9f, .03f, .9f), Color.Lerp(c, Color.black, .45f), true, false, false, "v");
		    // Gold ore is drawn 30 percent larger, matching the value test used for the gold
		    // colours.
		    if (val > 1) t.localScale = Vector3.one * 1.3f;
		    return pv;
	    }

		/// <summary>
		/// Visual-only animation that reads shared state and never mutates game state.
		/// </summary>
		public override void Tick(float dt)
		{
		    float now = Time.time;
		    foreach (var o in ores) if (o.live && o.tr != null)
		    {
			    Transform g = o.tr.GetChild(0);
			    float age = now - o.t0;
			    // New ore pops up in a sine arc during its first 0.35 s, peaking 1.2 units high at
			    // 0.175 s; the id offsets bob and spin phase so neighbours do not move in sync.
			    float pop = age < .35f ? Mathf.Sin(age / .35f * Mathf.PI) * 1.2f : 0;
			    g.localPosition = new Vector3(0, .45f + pop + Mathf.Sin(now * 3 + o.id) * .08f, 0);
			    g.localRotation = Quaternion.Euler(0, now * 70 + o.id * 30, 0);
		    }
		    for (int i = 0; i < veinT.Count; i++)
		    {
			    // While a shake timer runs, the vein jitters ±0.06 on x; afterwards it is reset
			    // exactly to its stored position.
			    if (veinShake[i] > 0) { veinShake[i] -= dt; veinT[i].localPosition = veins[i] + new Vector3(Mathf.Sin(now * 60) * .06f, 0, 0); }
			    else veinT[i].localPosition = veins[i];
		    }
		    if (goldVein != null)
		    {
			    // Open vein pulses between 1 and 1.08 scale, closed it shrinks to 0.86; 1 -
			    // exp(-6dt) eases toward the target independent of frame rate.
			    float pulse = goldOn ? 1f + Mathf.Abs(Mathf.Sin(now * 4)) * .08f : .86f;
			    goldVein.localScale = Vector3.Lerp(goldVein.localScale, Vector3.one * pulse, 1 - Mathf.Exp(-dt * 6));
			    // Fires when now*6 wraps within one frame, which gives about six motes per second.
			    if (goldOn && Mathf.Repeat(now * 6, 1) < dt * 6) Fx.Mote(R.origin + new Vector3(R.RRange(-1, 1), 2f, R.RRange(-1, 1)), Vector3.up * 2, GoldC, VoxelFactory.Hex("fff4a0"));
		    }
		    // Altar flames spin at 80 degrees per second and bob 0.15 units, phase-shifted per
		    // team.
		    if (altarT != null) for (int t = 0; t < altarT.Length; t++) if (altarT[t] != null) { altarT[t].localRotation = Quaternion.Euler(45, now * 80, 45); altarT[t].localPosition = altars[t] + new Vector3(0, 1.5f + Mathf.Sin(now * 2 + t) * .15f, 0); }
		}

		public override int TeamScore(int team)
		{
		    if (teamScore == null || team < 0 || team >= teamScore.Length) return 0;
		    return teamScore[team];
		}

		// bot: recolhe, entrega na base, rouba do carregador rival, mina as veias, pega o dourado
		public override void Bot(MgPlayer p, float dt, ref MgInput inp)
		{
		    // Picks a goal on a timer (0.7 s at skill 0, 0.3 s at skill 1) and steers toward it
		    // every frame. States: 0 ore, 1 deliver, 2 rob, 3 mine.
		    p.botT -= dt;
		    // Load target: 2 at skill 0, 4 at skill 0.5, 5 at skill 1.
		    int massa = Mathf.Clamp(2 + Mathf.RoundToInt(p.skill * 3), 2, MaxCarry);
		    bool fim = R.Left < 12;
		    Vector3 goal = p.botGoal;
		    if (p.botT <= 0)
		    {
			    p.botT = 0.3f + (1f - p.skill) * 0.4f;
			    // Heads home when full enough, in the last 12 seconds while carrying anything, or
			    // when already within 5 units of the altar with ore.
			    if (p.carry >= massa || (p.carry > 0 && fim) || (p.carry > 0 && (altars[p.team] - p.pos).sqrMagnitude < 25f)) { goal = altars[p.team]; p.botState = 1; }
			    else
			    {
				    MgPlayer rob = null;
				    // With probability 0.4 + 0.3·skill, it targets the first enemy carrying at
				    // least 2 ores within 6 units.
				    if (R.R01() < .4f + p.skill * .3f)
					    foreach (var e in R.players) if (!e.Mate(p) && e.Active && e.carry >= 2 && (e.pos - p.pos).sqrMagnitude < 36f) { rob = e; break; }
				    if (rob != null) { goal = rob.pos; p.botState = 2; p.botTarget = rob.idx; }
				    else
				    {
					    float best = float.MaxValue; bool got = false;
					    foreach (var o in ores) if (o.live)
					    {
						    // Distance is divided by value, so gold ore 6 units away scores like
						    // normal ore 2 away; noise shrinks as skill rises.
						    float dd = (o.pos - p.pos).magnitude / o.val + R.R01() * 2f * (1.2f - p.skill);
						    // A 4-point penalty steers teammates off ore another teammate is
						    // already heading for (within 1 unit of its goal).
						    foreach (var q in R.players) if (q != p && q.Mate(p) && (q.botGoal - o.pos).sqrMagnitude < 1f) dd += 4;   // evita o mesmo minério
						    if (dd < best) { best = dd; goal = o.pos; got = true; }
					    }
					    // With no ore on the ground, the bot mines a vein that rotates every 6
					    // seconds and differs by player index.
					    if (!got) { goal = veins[(p.idx + (int)(R.clock / 6)) % veins.Count]; p.botState = 3; }
					    else p.botState = 0;
				    }
			    }
			    p.botGoal = goal;
		    }
		    // Between replans, a robbing bot tracks the target's current position instead of the
		    // stored goal.
		    if (p.botState == 2 && p.botTarget >= 0 && p.botTarget < R.players.Count) goal = R.players[p.botTarget].pos;
		    inp.move = R.Steer(p, goal, .2f);
		    Vector3 tv = goal - p.pos; float dist = tv.magnitude;
		    if (p.botState == 2 && dist < 1.8f) inp.attackDown = true;           // soca o carregador
		    if (p.botState == 3 && dist < 2.6f) inp.attackDown = R.R01() < .3f;  // mina a veia
		    // Dashes only in the 1.6 to 3.5 range toward a rob target, with a per-frame chance
		    // scaling with skill.
		    if (p.botState == 2 && dist < 3.5f && dist > 1.6f && p.dashCd <= 0 && R.R01() < p.skill * .2f) inp.dash = true;
		    if (p.botState == 1 && p.dashCd <= 0 && dist > 6 && R.R01() < dt * p.skill) inp.dash = true;
		}

		public override void DrawTag(MgPlayer p, float x, float y)
		{
		    if (p.carry <= 0) return;
		    // Shows carry out of the cap above the name tag, in gold while the basket holds gold
		    // ore.
		    Gui.Text(new Rect(x - 40, y - 46, 80, 22), p.carry + "/" + MaxCarry, 15, carryGold[p.idx] ? GoldC : OreC2, TextAnchor.MiddleCenter, 1);
		}

	    /// <summary>
	    /// Bottom-left panel with the local player's carry and its total value, plus a centred
	    /// banner while the golden vein is open.
	    /// </summary>
	    public override void DrawHud()
	    {
		    var me = R.Me; if (me == null) return;
		    Rect r = new Rect(20, Gui.H - 84, 360, 60);
		    Gui.RoundRect(r, new Color(.03f, .04f, .08f, .66f), 12);
		    Gui.Text(new Rect(r.x + 16, r.y, 200, r.height), "Cesto  " + me.carry + " / " + MaxCarry, 20, OreC2, TextAnchor.MiddleLeft, 1);
		    Gui.Text(new Rect(r.x + 200, r.y, 150, r.height), "+" + carryVal[me.idx], 19, Color.white, TextAnchor.MiddleLeft, 1);
		    if (goldOn) Gui.Text(new Rect(0, 128, Gui.W, 30), "VEIO DOURADO ATIVO", 20, GoldC, TextAnchor.MiddleCenter, 2);
	    }

	    /// <summary>
	    /// Field order and widths must match ReadSnap exactly: team scores as shorts, per player a
	    /// value byte clamped to 0–255 and the gold flag, the gold state, then the live ore count
	    /// and ores.
	    /// </summary>
	    public override void WriteSnap(BinaryWriter w)
	    {
		    for (int i = 0; i < teamScore.Length; i++) w.Write((short)teamScore[i]);
		    for (int i = 0; i < carryVal.Length; i++) { w.Write((byte)Mathf.Clamp(carryVal[i], 0, 255)); w.Write(carryGold[i]); }
		    w.Write(goldOn);
		    int cnt = 0; foreach (var o in ores) if (o.live) cnt++;
		    w.Write((byte)Mathf.Min(255, cnt));
		    int n = 0;
		    // The count byte and this loop both stop at 255, so the reader never expects more
		    // entries than were written.
		    foreach (var o in ores) if (o.live && n < 255) { w.Write(o.id); w.Write((byte)o.val); w.Write((short)MgRunner.Cm(o.pos.x)); w.Write((short)MgRunner.Cm(o.pos.z)); n++; }
	    }

	    /// <summary>
	    /// Assumes the same team and player counts as the host, since array lengths drive how many
	    /// fields are read. Carry counts are not in the snapshot, only their values.
	    /// </summary>
	    public override void ReadSnap(BinaryReader r)
	    {
		    for (int i = 0; i < teamScore.Length; i++) teamScore[i] = r.ReadInt16();
		    for (int i = 0; i < carryVal.Length; i++) { carryVal[i] = r.ReadByte(); carryGold[i] = r.ReadBoolean(); }
		    bool go = r.ReadBoolean();
		    if (go != goldOn) goldOn = go;
		    int cnt = r.ReadByte();
		    var have = new HashSet<int>();
		    for (int i = 0; i < cnt; i++)
		    {
			    int id = r.ReadInt32(), val = r.ReadByte(); float x = r.ReadInt16() / 100f, z = r.ReadInt16() / 100f;
			    have.Add(id);
			    bool has = false; foreach (var o in ores) if (o.live && o.id == id) { has = true; break; }
			    // Missing ores are created through Apply with a synthetic spawn event so pooling
			    // and visuals follow the same path as live events.
			    if (!has) Apply(new MgEv { t = E_OreSpawn, q = (byte)val, a = (short)MgRunner.Cm(x), b = (short)MgRunner.Cm(z), c = id });
		    }
		    // Ores missing from the snapshot are removed only if they are older than one second,
		    // so a very recent local spawn that the snapshot may not yet list survives.
		    foreach (var o in ores) if (o.live && !have.Contains(o.id) && Time.time - o.t0 > 1f) { o.live = false; if (o.tr != null) { UnityEngine.Object.Destroy(o.tr.gameObject); o.tr = null; } }
	    }

	    /// <summary>
	    /// Empties the ore pool and removes the carry-colour hook installed in Build.
	    /// </summary>
	    public override void Cleanup() { ores.Clear(); R.carryColor = null; }

	    /// <summary>
	    /// pos is arena-local, tr is the visual root or null, and t0 is the local spawn time used
	    /// by the pop animation and the snapshot grace period.
	    /// </summary>
	    class Ore { public int id, val; public Vector3 pos; public bool live; public Transform tr; public float t0; }
    }
}
