/*
 * Runs a free-for-all duel where each player carries a seeded spell and picks up limited-use
 * weapons that spawn on five central pedestals. Build picks one of three pillar layouts, and Solid
 * collides against that same array. Local input is turned into action requests (1 attack, 2 spell,
 * 3 grab) that reach HostAct on the host, which resolves shots, melee and grabs and broadcasts the
 * results as events. Ammo changes travel as events and are also carried in snapshots. The match
 * ends when any player or team reaches 15 kills.
 */
using System.Collections.Generic; using System.IO; using System.Text; using UnityEngine;
namespace SelvaNex {
// DUELO magico. Cada um tem uma MAGIA propria (mira com mouse direito).
// Nos pedestais do meio aparecem ARMAS de usos limitados — junte e derrube os outros.
public class MgArcaneDuel : Minigame {
    public override int Id => 4;
    public override string Title => "Duelo das Runas";
    public override string How => "Pegue as armas que aparecem nos pedestais do meio e derrube os outros. Cada um tem uma magia própria para acertar na mira com o botão direito. Armas têm usos limitados; quem cai volta de mãos livres.";
    public override string Goal => "cada um por si  •  mais abates vence (ou o primeiro a 15)";
    public override string Controls => "WASD: andar  •  mouse: mirar  •  clique: atacar  •  botão direito ou Q: magia  •  E: trocar de arma  •  Shift: impulso";
    public override MgHint[] Hints => new[] { MgGuide.Move, MgGuide.Aim, MgGuide.Attack("atacar"), MgGuide.Skill("magia"), MgGuide.Use("trocar de arma"), MgGuide.Dash("impulso") };
    public override MgTip[] Tips => new[] { new MgTip(5, "Pegue as armas que aparecem nos pedestais do meio."),
        new MgTip(17, "Cada arma tem uma magia: mire e use o botão direito."), new MgTip(7, "Use o impulso para sair da mira dos outros.") };
    public override Color Accent => VoxelFactory.Hex("ff5a6a");
    public override float Duration => 120;
    public override bool MouseAim => true; public override int CameraMode => 1; public override float CamDist => 24; public override float CamPitch => 58;
    public override Music Music => Music.Boss;
    /// <summary>
    /// Pickup id spawned on each pedestal, index-aligned with Pedestals; -1 means nothing has been
    /// spawned there yet.
    /// </summary>
    readonly int[] pedPick = { -1, -1, -1, -1, -1 };
    const float Rad = 17;
    static readonly int[] Themes = { 1, 7, 10, 9 };
    /// <summary>
    /// The seeded choice picks one of the four theme ids, so the same setup seed always gives the
    /// same theme.
    /// </summary>
    public override int Theme => Themes[SeedPick(41, Themes.Length)];
    /// <summary>
    /// Build replaces this with the seeded layout; Solid reads the same field, so pillar collision
    /// matches what was built.
    /// </summary>
    Vector3[] Pillars = PillarsClassic;
    static readonly Vector3[] PillarsRing = { new Vector3(9, 1, 0), new Vector3(-9, 1, 0), new Vector3(0, 1, 9), new Vector3(0, 1, -9), new Vector3(6.4f, 1, 6.4f), new Vector3(-6.4f, 1, 6.4f), new Vector3(6.4f, 1, -6.4f), new Vector3(-6.4f, 1, -6.4f) };
    static readonly Vector3[] PillarsCross = { new Vector3(7.5f, 1, 7.5f), new Vector3(-7.5f, 1, 7.5f), new Vector3(7.5f, 1, -7.5f), new Vector3(-7.5f, 1, -7.5f), new Vector3(10.5f, 1, 0), new Vector3(-10.5f, 1, 0), new Vector3(0, 1, 10.5f), new Vector3(0, 1, -10.5f) };
    static readonly Vector3[] PillarsClassic = { new Vector3(9, 1.1f, 4), new Vector3(-9, 1.1f, 4), new Vector3(9, 1.1f, -4), new Vector3(-9, 1.1f, -4), new Vector3(4, 1, 10), new Vector3(-4, 1, 10), new Vector3(4, 1, -10), new Vector3(-4, 1, -10) };
    /// <summary>
    /// HostTick draws weapon ids for pedestal spawns from this pool uniformly.
    /// </summary>
    static readonly int[] Pool = { 8, 1, 0, 41, 3, 4, 9, 5 };
    static readonly Vector3[] Pedestals = { Vector3.zero, new Vector3(5,0,0), new Vector3(-5,0,0), new Vector3(0,0,5), new Vector3(0,0,-5) };
    public override float Bounds => Rad;
    public override bool ShowHp => true;
    public override string ScoreLabel => "abates";
    public override float RespawnTime => 3;
    const int KillGoal = 15;
    /// <summary>
    /// Event codes handled in Apply.
    /// </summary>
    const byte E_Slow = 64, E_Heal = 65, E_Ammo = 66;

    /// <summary>
    /// Starting uses for a grabbed weapon: 14 for ranged, 22 for melee.
    /// </summary>
    public static int Uses(int weapon) => MgWeapons.Get(weapon).ranged ? 14 : 22;

    public override void Build(MgArena a, System.Random r) {
        // Seed pick 0 gives the classic layout, 1 the ring and 2 the cross.
        int pick = SeedPick(42, 3); Pillars = pick == 1 ? PillarsRing : pick == 2 ? PillarsCross : PillarsClassic;
        var trim = a.Trim; var arc = Color.Lerp(a.Trim, a.Floor, 0.4f);
        var plat = Color.Lerp(a.Stone2, Color.black, 0.3f);
        a.Disk(Rad + 0.6f, 0, a.Floor, a.Floor2, 0.9f);
        // Draws 24 floor marks on each of two rings, radius 7.5 and radius 13.
        for (int i = 0; i < 24; i++) { float ang = i / 24f * Mathf.PI * 2; a.AddC(new Vector3(Mathf.Cos(ang) * 7.5f, 0.03f, Mathf.Sin(ang) * 7.5f), new Vector3(0.9f, 0.05f, 0.18f), trim, true); a.AddC(new Vector3(Mathf.Cos(ang) * 13, 0.03f, Mathf.Sin(ang) * 13), new Vector3(0.5f, 0.05f, 0.5f), arc, true); }
        foreach (var pd in Pedestals) { a.AddC(pd + new Vector3(0, 0.1f, 0), new Vector3(2.2f, 0.2f, 2.2f), plat, false); a.AddC(pd + new Vector3(0, 0.22f, 0), new Vector3(1.6f, 0.06f, 1.6f), a.Light, true); }
        foreach (var pil in Pillars) { var pp = new Vector3(pil.x, 0, pil.z);
            a.AddC(pp + new Vector3(0, 0.25f, 0), new Vector3(2.6f, 0.5f, 2.6f), plat, false);
            a.AddC(pp + new Vector3(0, 1.6f, 0), new Vector3(1.8f, 2.4f, 1.8f), a.Jit(a.Stone, 0.04f), false);
            a.AddC(pp + new Vector3(0, 1.6f, 0.92f), new Vector3(0.12f, 1.8f, 0.04f), trim, true); a.AddC(pp + new Vector3(0, 1.6f, -0.92f), new Vector3(0.12f, 1.8f, 0.04f), trim, true);
            a.AddC(pp + new Vector3(0, 3.0f, 0), new Vector3(2.1f, 0.3f, 2.1f), a.Stone2, false);
            a.Crystal(pp + new Vector3(0, 3.15f, 0), 0.6f, a.Trim);
        }
        // Builds 40 wall blocks at radius 17.9. Blocks with z below -0.5 (roughly 210° to 330°)
        // are low, at 0.5. The rest alternate between 1.6 and 1.1 in height. Braziers go on every
        // fifth block that is not low, which gives five braziers.
        for (int i = 0; i < 40; i++) { float ang = i / 40f * Mathf.PI * 2; var p = new Vector3(Mathf.Cos(ang), 0, Mathf.Sin(ang)); bool solid = p.z < -0.5f;
            float h = solid ? 0.5f : (i % 2 == 0 ? 1.6f : 1.1f);
            a.AddC(p * 17.9f + new Vector3(0, h * 0.5f, 0), new Vector3(1.6f, h, 1.6f), a.Jit(a.Stone2, 0.05f), false);
            if (!solid && i % 5 == 0) a.Brazier(p * 17.9f + new Vector3(0, h, 0), trim);
        }
        for (int t = 0; t < R.teams; t++) {
            // In free-for-all, the banner takes the colour of the first player on that team whose
            // colour is not white.
            Color tc = R.TeamColor(t); if (R.FFA) foreach (var p in R.players) if (p.team == t && p.color != Color.white) { tc = p.color; break; }
            a.Banner(R.TeamBase(t, Rad + 2.2f), tc, 5, 0);
        }
        a.Backdrop(Rad + 5, -10);
    }
    public override Vector3 SpawnPos(MgPlayer p) {
        // k counts teammates with a lower idx. Each player is offset sideways from the team base
        // by (k % 4 − 1.5) × 1.2: k=0 → −1.8, k=3 → +1.8, and the fifth teammate wraps back to
        // −1.8.
        var bp = R.TeamBase(p.team, 13); int k = 0; foreach (var o in R.players) if (o.team == p.team && o.idx < p.idx) k++;
        var right = new Vector3(-bp.z, 0, bp.x).normalized; return bp + right * ((k % 4 - 1.5f) * 1.2f);
    }
    public override bool Solid(float x, float z, MgPlayer p) {
        // 275.56 is 16.6², so movement stops at radius 16.6, inside the wall ring at 17.9.
        if (x * x + z * z > 275.56f) return true;
        // Each pillar blocks a 2×2 square around its centre.
        for (int i = 0; i < Pillars.Length; i++)
            if (Mathf.Abs(x - Pillars[i].x) < 1.0f && Mathf.Abs(z - Pillars[i].z) < 1.0f) return true;
        return false;
    }
    public override void OnBegin() {
        // Spells come from a generator seeded by the setup seed, so the same seed gives the same
        // spell assignment. Everyone starts unarmed (weapon −1, no ammo).
        var rr = new System.Random(R.setup.seed * 3 + 1);
        foreach (var p in R.players) { p.spell = rr.Next(MgWeapons.Spells.Length); p.weapon = -1; p.ammo = 0; p.av?.SetWeapon(-1); }
    }

    MgWeaponDef Def(MgPlayer p) => MgWeapons.Get(p.weapon);
    public override void LocalAct(MgPlayer p, ref MgInput i, float dt) {
        var w = Def(p);
        // If the cursor is within 0.1 of the player, the aim falls back to the facing yaw, so the
        // aim direction is never zero.
        var aim = i.aim - p.pos; aim.y = 0; if (aim.sqrMagnitude < 0.01f) aim = Quaternion.Euler(0, p.yaw, 0) * Vector3.forward;
        // Ranged weapons fire only on the held attack input, while melee also reacts to the press.
        // The local cooldown only paces requests; the host applies its own.
        if ((w.ranged ? i.attack : (i.attackDown || i.attack)) && p.actCd <= 0) { p.actCd = w.cd; R.LocalSwing(p, w, aim); R.Act(p, 1, i.aim); }
        // The spell index is clamped here and in every other Spells lookup, so an out-of-range
        // value still picks a valid spell.
        if (i.skillDown && p.skillCd <= 0) { var sp = MgWeapons.Spells[Mathf.Clamp(p.spell, 0, MgWeapons.Spells.Length - 1)]; p.skillCd = sp.cd; p.av?.Swing(4, 0.3f); R.Act(p, 2, i.aim); }
        if (i.useDown) R.Act(p, 3, p.pos); // pegar arma
    }
    public override void HostAct(MgPlayer p, int kind, Vector3 aim, int extra) {
        // Requests from inactive players are dropped. The direction is flattened to the ground
        // plane.
        if (!p.Active) return; var dir = aim - p.pos; dir.y = 0;
        if (kind == 1) {
            // The host cooldown is 80% of the weapon cooldown, shorter than the local one, so a
            // request that arrives slightly early still passes.
            var w = Def(p); if (p.hostActCd > 0) return; p.hostActCd = w.cd * 0.8f;
            if (w.ranged) { float yaw = Mathf.Atan2(dir.x, dir.z) * Mathf.Rad2Deg;
                // Pellets fan out symmetrically around the aim: with 3 pellets and 10° spread, the
                // offsets are −10°, 0° and +10°. A single pellet goes straight.
                for (int k = 0; k < w.pellets; k++) { float s = w.pellets > 1 ? (k - (w.pellets - 1) * 0.5f) * w.spread : 0; R.HostShoot(p, w.proj, Quaternion.Euler(0, yaw + s, 0) * Vector3.forward); } }
            else R.HostMelee(p, w, dir);
            // Only real weapons use up a charge; unarmed attacks (weapon −1) are free.
            if (p.weapon >= 0) HostUse(p);
        } else if (kind == 2) {
            if (p.hostSkillCd > 0) return; var sp = MgWeapons.Spells[Mathf.Clamp(p.spell, 0, MgWeapons.Spells.Length - 1)];
            // The spell cooldown on the host is 85% of the spell's cooldown.
            p.hostSkillCd = sp.cd * 0.85f; R.HostShoot(p, sp.proj, dir);
        } else if (kind == 3) { // pegar arma do chao
            // Takes the first live pickup within 1.8 units. Unlike HostPickup, this path swaps
            // weapons even when the player is already armed.
            foreach (var pk in R.pickups) { if (!pk.live) continue; var d = pk.pos - p.pos; d.y = 0;
                if (d.sqrMagnitude <= 1.8f * 1.8f) { Equip(p, pk.kind); R.Emit(20, p.idx, 0, 0, 0, 0, pk.id); break; } }
        }
    }
    /// <summary>
    /// Event 7 carries the number of uses and the weapon id. HostUse and HostKill send it with
    /// weapon −1 to disarm.
    /// </summary>
    void Equip(MgPlayer p, int weapon) => R.Emit(7, p.idx, Uses(weapon), 0, 0, 0, weapon);
    void HostUse(MgPlayer p) {
        // At 1 use left, the next use disarms. Otherwise the new count is broadcast: ammo 14 →
        // E_Ammo 13.
        int n = p.ammo - 1; if (n <= 0) R.Emit(7, p.idx, 0, 0, 0, 0, -1); else R.Emit(E_Ammo, p.idx, n, 0, 0, 0, 0);
    }
    /// <summary>
    /// Automatic pickups are refused while holding a weapon, so they never overwrite a weapon.
    /// </summary>
    public override bool HostPickup(MgPlayer p, int kind) { if (p.weapon >= 0) return false; Equip(p, kind); return true; }
    public override Color PickupColor(int kind) => MgWeapons.Get(kind).color;

    /// <summary>
    /// Projectile kinds below 10 map to weapons; any kind other than 0, 1 or 2 is treated as the
    /// crossbow.
    /// </summary>
    static MgWeaponDef ProjWeapon(int kind) => kind switch { 0 => MgWeapons.Bow, 1 => MgWeapons.Pistols, 2 => MgWeapons.Staff, _ => MgWeapons.Crossbow };
    /// <summary>
    /// Kinds 10 and up map to spell index kind − 10. Kinds out of range return null and are treated
    /// as weapon shots.
    /// </summary>
    static MgSpellDef ProjSpell(int kind) => kind >= 10 && kind - 10 < MgWeapons.Spells.Length ? MgWeapons.Spells[kind - 10] : null;
    public override void HostProjHit(MgProj pr, MgPlayer v) {
        var dir = (Vector3)pr.dir;
        var sd = ProjSpell(pr.kind);
        if (sd != null) {
            if (sd.area > 0) return;                 // explode no fim
            // Spell damage is tagged with source 100 + kind, which keeps it apart from weapon ids.
            HostDamage(pr.owner, v, sd.dmg, dir * sd.kb, sd.kb > 15f ? 4f : 0, 100 + pr.kind);
            // Durations are sent in milliseconds through the int field, and Apply divides by 1000.
            if (sd.slow > 0) R.Emit(E_Slow, v.idx, 0, 0, 0, 0, Mathf.RoundToInt(sd.slow * 1000));
            if (sd.stun > 0) R.Emit(22, v.idx, 0, 0, 0, 0, Mathf.RoundToInt(sd.stun * 1000));
            // The new hp is capped at 100 and sent ×10 to keep one decimal: hp 90 + heal 25 → 1000
            // → Apply sets 100.
            if (sd.heal > 0 && pr.owner.Active) R.Emit(E_Heal, pr.owner.idx, 0, 0, 0, 0, Mathf.RoundToInt(Mathf.Min(100, pr.owner.hp + sd.heal) * 10));
        } else {
            if (pr.kind == 2) return;       // bola de fogo da vara explode no fim
            var w = ProjWeapon(pr.kind);
            HostDamage(pr.owner, v, w.dmg, dir * w.kb, 0, w.id);
        }
    }
    public override void HostProjEnd(MgProj pr, Vector3 at, MgPlayer hit) {
        // Only spell kind 10 (using Spells[0].area) and the staff bolt (radius 1.5) have a blast.
        float ar = pr.kind == 10 ? MgWeapons.Spells[0].area : (pr.kind == 2 ? 1.5f : 0);
        if (ar <= 0) return;
        float dm = pr.kind == 10 ? MgWeapons.Spells[0].dmg : MgWeapons.Staff.dmg;
        float kb = pr.kind == 10 ? MgWeapons.Spells[0].kb : MgWeapons.Staff.kb;
        foreach (var p in R.players) {
            if (p == pr.owner || p.Mate(pr.owner) || !p.Active || p.invulnT > 0) continue;
            // Adds 0.4 of tolerance to the radius. The directly hit player takes full damage and
            // others take 75%. Knockback points away from the blast centre, or along the
            // projectile when within 0.1 of it.
            var d = p.pos - at; d.y = 0; if (d.magnitude > ar + 0.4f) continue;
            HostDamage(pr.owner, p, dm * (p == hit ? 1f : 0.75f), (d.sqrMagnitude > 0.01f ? d.normalized : (Vector3)pr.dir) * kb, 3, 100 + pr.kind);
        }
    }
    public override void HostKill(MgPlayer a, MgPlayer v) {
        R.HostDown(v, a, RespawnTime);
        // A downed player loses their weapon. The attacker scores unless there is none or it was a
        // self-kill.
        if (v.weapon >= 0) R.Emit(7, v.idx, 0, 0, 0, 0, -1);
        if (a != null && a != v) R.HostScore(a, a.score + 1);
    }
    /// <summary>
    /// Falls have no attacker, so nobody scores.
    /// </summary>
    public override void HostFell(MgPlayer p) => HostKill(null, p);
    public override bool HostOver() { foreach (var p in R.players) if (p.score >= KillGoal) return true; for (int t = 0; t < R.teams; t++) if (TeamScore(t) >= KillGoal) return true; return false; }
    float spawnT;
    /// <summary>
    /// The first pedestal spawn comes 0.5 s after start.
    /// </summary>
    public override void HostStart() { spawnT = 0.5f; }
    public override void HostTick(float dt) {
        // After that, one check every 3.5 s refills at most one pedestal: the first empty one in
        // order. Filling all five from empty takes 0.5 + 4 × 3.5 = 14.5 s.
        spawnT -= dt; if (spawnT > 0) return; spawnT = 3.5f;
        for (int i = 0; i < Pedestals.Length; i++)
            if (pedPick[i] < 0 || !R.PickupLive(pedPick[i])) { int w = Pool[R.rng.Next(Pool.Length)]; pedPick[i] = R.HostSpawnPickup(w, Pedestals[i]); return; }
    }
    public override void Apply(MgEv e) {
        // Events for a player index beyond the list are ignored.
        if (e.p >= R.players.Count) return; var p = R.players[e.p];
        switch (e.t) {
            case E_Slow: p.slowT = e.c / 1000f; if (p.av != null) Fx.Ring(p.av.root.position, 0.5f, VoxelFactory.Hex("8fe0ff"), 18, 3f, 0.15f, 0.30f, 0.45f); break;
            case E_Heal: p.hp = e.c / 10f; if (p.av != null) { Fx.Text("+vida", p.av.Head, VoxelFactory.Hex("e0a0ff"), 0.9f, 0.8f);
                    Fx.Burst(p.av.Head, VoxelFactory.Hex("c06aff"), 8, 4f, 0.14f, 0.6f, 14f, 0.6f, null); } break;
            // The ammo count arrives in the q field, not in c.
            case E_Ammo: p.ammo = e.q; break;
        }
    }
    public override void Bot(MgPlayer p, float dt, ref MgInput inp) {
        // An unarmed bot heads for the nearest live pickup within 14 units, unless NearestEnemy
        // with 3 finds someone.
        if (p.weapon < 0) { // busca arma
            MgPickup best = null; float bd = 14 * 14;
            foreach (var pk in R.pickups) { if (!pk.live) continue; float d = (pk.pos - p.pos).sqrMagnitude; if (d < bd) { bd = d; best = pk; } }
            var en = R.NearestEnemy(p, 3);
            if (best != null && en == null) { inp.move = R.Steer(p, best.pos, 0.1f); inp.aim = best.pos; inp.hasAim = true;
                // Dashes only toward pickups farther than 5 units, with a chance of dt × 2 per
                // frame.
                if (p.dashCd <= 0f && bd > 5 * 5 && R.R01() < dt * 2) inp.dash = true; return; }
        }
        // Armed bots, and unarmed bots with no target pickup or an enemy close by, use the shared
        // fight routine.
        R.BotFight(p, dt, ref inp, Def(p), true);
    }

    public override void DrawHud() {
        var m = R.Me; if (m == null) return; var w = Def(m); var sp = MgWeapons.Spells[Mathf.Clamp(m.spell, 0, MgWeapons.Spells.Length - 1)];
        var r = new Rect(20, Gui.H - 110, 460, 90); Gui.RoundRect(r, new Color(0.03f, 0.04f, 0.08f, 0.7f), 12);
        Gui.Text(new Rect(r.x + 16, r.y + 8, 260, 30), w.name, 20, w.color, TextAnchor.MiddleLeft, 1);
        if (m.weapon >= 0) Gui.Text(new Rect(r.x + 16, r.y + 36, 260, 22), "usos " + m.ammo, 14, Gui.GlassSub, TextAnchor.MiddleLeft, 0);
        else Gui.Text(new Rect(r.x + 16, r.y + 36, 260, 22), "pegue uma arma no meio", 14, Gui.GlassSub, TextAnchor.MiddleLeft, 0);
        Gui.Text(new Rect(r.x + 250, r.y + 8, 200, 30), sp.name, 18, sp.color, TextAnchor.MiddleLeft, 1);
        Gui.Text(new Rect(r.x + 250, r.y + 34, 200, 20), sp.desc, 13, Gui.GlassSub, TextAnchor.MiddleLeft, 0);
        // Cooldown fill: skillCd 3 of a 6 s cooldown → f 0.5 → a 95-px bar. The bar stays greyed
        // until it is full.
        float f = m.skillCd > 0f ? 1f - Mathf.Clamp01(m.skillCd / sp.cd) : 1f;
        Gui.RoundRect(new Rect(r.x + 250, r.y + 62, 190, 8), new Color(1, 1, 1, 0.12f), 4);
        Gui.RoundRect(new Rect(r.x + 250, r.y + 62, 190 * f, 8), f >= 1 ? sp.color : Color.Lerp(sp.color, Color.gray, 0.5f), 4);
        // Place is 1 plus the number of players with a strictly higher score, so tied players
        // share a place.
        int place = 1; foreach (var o in R.players) if (o != m && o.score > m.score) place++;
        Gui.Text(new Rect(r.x + 16, r.y + 60, 230, 24), "abates " + m.score + "  •  " + place + "º de " + R.players.Count, 15, Color.white, TextAnchor.MiddleLeft, 1);
    }
    /// <summary>
    /// Ammo is written as one byte per player, clamped to 0–255. ReadSnap reads it back in the same
    /// player order, so both sides need the same player list and order.
    /// </summary>
    public override void WriteSnap(System.IO.BinaryWriter w) { foreach (var p in R.players) w.Write((byte)Mathf.Clamp(p.ammo, 0, 255)); }
    public override void ReadSnap(System.IO.BinaryReader r) { foreach (var p in R.players) p.ammo = r.ReadByte(); }
}
}
