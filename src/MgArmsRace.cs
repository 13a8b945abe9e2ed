/*
 * Runs a weapon-ladder match on a shared minigame framework reached through R, where each kill
 * moves the killer one rung up the Ladder array. Build picks one of three seeded wall layouts plus
 * cover blocks, and records every solid footprint in walls so Solid can answer collision queries.
 * Kills are resolved on the host: HostKill emits either a ladder event or a winner event, and
 * Apply turns those events into weapon swaps, effects and the winner fields. Scores, ranking keys,
 * the HUD and snapshot reads all work from each player's ladder index, which is clamped into
 * Ladder wherever a weapon is looked up.
 */
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// CORRIDA ARMADA — a escada de armas.
    /// Cada abate troca a arma de quem abateu pela próxima da escada.
    /// Um abate com a última arma (as lâminas gêmeas) vence a partida.
    /// </summary>
    public class MgArmsRace : Minigame
    {
        /// <summary>
        /// Event codes sent through R.Emit and matched in Apply. E_Ladder carries the new rung in
        /// q, while E_Winner carries only the player index.
        /// </summary>
        const byte E_Ladder = 64;
        const byte E_Winner = 65;

        public override int Id { get { return 6; } }
        public override string Title { get { return "Corrida Armada"; } }
        public override string How { get { return "Cada abate troca a sua arma pela próxima da escada: pistolas, bestas, arco, cajado, lança, katana, espadão, martelo e, por último, as lâminas gêmeas. Quem fizer um abate com as lâminas gêmeas vence!"; } }
        public override string Goal { get { return "o primeiro abate com as lâminas gêmeas vence"; } }
        public override string Controls { get { return "WASD: andar  •  mouse: mirar  •  clique: atacar  •  Shift: impulso"; } }
        public override MgHint[] Hints { get { return new[] { MgGuide.Move, MgGuide.Aim, MgGuide.Attack("atacar"), MgGuide.Dash("impulso") }; } }
        public override MgTip[] Tips { get { return new[] { new MgTip(6, "Cada abate troca a sua arma pela próxima da escada."), new MgTip(16, "Último degrau: lâminas gêmeas. Um abate com elas e você vence!"), new MgTip(7, "Use o impulso para fugir e se reposicionar.") }; } }
        public override Color Accent { get { return VoxelFactory.Hex("ffd23f"); } }
        public override float Duration { get { return 150f; } }
        public override bool MouseAim { get { return true; } }
        public override int CameraMode { get { return 1; } }
        public override float CamDist { get { return 23f; } }
        public override float CamPitch { get { return 60f; } }
        public override Music Music { get { return SelvaNex.Music.Forgotten; } }
        /// <summary>
        /// The theme is an entry of Themes chosen by SeedPick with salt 61; Build uses the same
        /// helper with salt 62 to choose the layout.
        /// </summary>
        public override int Theme { get { return Themes[SeedPick(61, Themes.Length)]; } }
        /// <summary>
        /// Bounds is 0.5 below Half, the floor half-size used by Build.
        /// </summary>
        public override float Bounds { get { return 15.5f; } }
        public override bool ShowHp { get { return true; } }
        public override float RespawnTime { get { return 2.0f; } }
        public override string ScoreLabel { get { return "degrau"; } }

        // a escada de armas, do primeiro ao último degrau
        public static readonly int[] Ladder = { 4, 9, 3, 5, 41, 0, 8, 1, 11 };
        //  pistolas, bestas, arco, cajado, lança, katana, espadão, martelo, lâminas gêmeas
        private static readonly int[] Themes = { 4, 8, 10, 9 };

        // cores das paredes (redefinidas pelo tema em Build)
        Color wallC   = VoxelFactory.Hex("7a7088");
        /// <summary>
        /// These colours are only defaults: Build overwrites all four from the arena's stone and
        /// trim colours before it calls AddWall.
        /// </summary>
        Color wallTop = VoxelFactory.Hex("8a8298");
        Color wallChip= VoxelFactory.Hex("6a6278");
        Color wallGlow= VoxelFactory.Hex("8affc8");

        /// <summary>
        /// Footprints in the x/z plane, where Rect.x is world x and Rect.y is world z. Build only
        /// appends to this list, and Solid scans it.
        /// </summary>
        readonly System.Collections.Generic.List<Rect> walls = new System.Collections.Generic.List<Rect>();
        /// <summary>
        /// winner holds a player index, and -1 means no winner yet. It is set only by the E_Winner
        /// event or by ReadSnap, and it gates HostAct, HostKill and HostOver.
        /// </summary>
        int winnerTeam = -1;
        int winner = -1;

        /// <summary>
        /// Half-width of the square floor. Decals stay within Half-1, and the rim, braziers and
        /// gates sit at or beyond Half.
        /// </summary>
        const float Half = 16f;

        // 12 pontos de nascimento
        static readonly Vector3[] Spots =
        {
            new Vector3(-13, 0, -13), new Vector3(13, 0, 13), new Vector3(13, 0, -13), new Vector3(-13, 0, 13),
            new Vector3(0, 0, -13.5f), new Vector3(0, 0, 13.5f), new Vector3(-13.5f, 0, 0), new Vector3(13.5f, 0, 0),
            new Vector3(-6, 0, -6), new Vector3(6, 0, 6), new Vector3(6, 0, -6), new Vector3(-6, 0, 6)
        };

        public override void Build(MgArena a, System.Random r)
        {
            Color floor  = a.Floor, floor2 = a.Floor2;
            Color grass  = a.theme == 4 ? VoxelFactory.Hex("5a8a5a") : a.Grass;
            Color trim   = a.Trim;
            wallC    = a.Stone;
            wallTop  = Color.Lerp(a.Stone, Color.white, 0.15f);
            wallChip = a.Stone2;
            wallGlow = a.Trim;
            // The layout value is 0, 1 or 2. Layouts 1 and 2 have their own branches, and any
            // other value falls to the last branch.
            int layout = SeedPick(62, 3);
            Vector2[] spotPoints;

            a.TiledFloor(Half, 0, 2f, floor, floor2, 1f);
            // Scatters 60 flat decals within ±15 of the centre. Every fourth one (k = 0, 4, 8, …)
            // uses the fixed light colour and the rest use grass; both are jittered.
            for (int k = 0; k < 60; k++)
                a.AddC(new Vector3(a.Rf(-Half + 1, Half - 1), 0.03f, a.Rf(-Half + 1, Half - 1)),
                    new Vector3(a.Rf(0.3f, 1f), 0.06f, a.Rf(0.3f, 1f)),
                    a.Jit(k % 4 == 0 ? VoxelFactory.Hex("e8e2d4") : grass, 0.08f));
            a.Rim(Half, 0f, 1.6f);

            if (layout == 1)
            {
                // Rect(x, y, w, h) maps y to world z, so Rect(-10, 3, 4, 1.2) covers x -10..-6 and
                // z 3..4.2. The next rect starts at z 4.2, which joins the two into an L-shaped
                // corner.
                AddWall(a, new Rect(-10, 3, 4, 1.2f), 2.2f);
                AddWall(a, new Rect(-10, 4.2f, 1.2f, 2.8f), 2.2f);
                AddWall(a, new Rect(6, -4.2f, 4, 1.2f), 2.2f);
                AddWall(a, new Rect(8.8f, -7, 1.2f, 2.8f), 2.2f);
                AddWall(a, new Rect(6, 3, 4, 1.2f), 2.2f);
                AddWall(a, new Rect(8.8f, 4.2f, 1.2f, 2.8f), 2.2f);
                AddWall(a, new Rect(-10, -4.2f, 4, 1.2f), 2.2f);
                AddWall(a, new Rect(-10, -7, 1.2f, 2.8f), 2.2f);
                AddWall(a, new Rect(-3, -3, 2, 0.8f), 1.6f);
                AddWall(a, new Rect(1, 2.2f, 2, 0.8f), 1.6f);
                AddWall(a, new Rect(2.2f, -3, 0.8f, 2), 1.6f);
                AddWall(a, new Rect(-3, 1, 0.8f, 2), 1.6f);
                // These points are not walls yet; the loop after the branches turns each one into
                // a cover block.
                spotPoints = new[] { new Vector2(0, 8.5f), new Vector2(0, -8.5f), new Vector2(-8, 0), new Vector2(8, 0) };
            }
            else if (layout == 2)
            {
                AddWall(a, new Rect(-11, -5.6f, 7, 1.2f), 2.4f);
                AddWall(a, new Rect(4, 4.4f, 7, 1.2f), 2.4f);
                AddWall(a, new Rect(-0.6f, -11, 1.2f, 6), 2.4f);
                AddWall(a, new Rect(-0.6f, 5, 1.2f, 6), 2.4f);
                AddWall(a, new Rect(-6.6f, 1, 1.2f, 3), 2.0f);
                AddWall(a, new Rect(5.4f, -4, 1.2f, 3), 2.0f);
                spotPoints = new[] { new Vector2(-9, 9), new Vector2(9, -9), new Vector2(9.5f, 9.5f), new Vector2(-9.5f, -9.5f), new Vector2(0, 0) };
            }
            else
            {
                AddWall(a, new Rect(-9, -2.5f, 1.2f, 5), 2.4f);
                AddWall(a, new Rect(7.8f, -2.5f, 1.2f, 5), 2.4f);
                AddWall(a, new Rect(-2.5f, 7.8f, 5, 1.2f), 2.4f);
                AddWall(a, new Rect(-2.5f, -9, 5, 1.2f), 2.4f);
                AddWall(a, new Rect(-12, 6, 4, 1.2f), 2.0f);
                AddWall(a, new Rect(8, -7.2f, 4, 1.2f), 2.0f);
                AddWall(a, new Rect(5, 10, 1.2f, 4), 2.0f);
                AddWall(a, new Rect(-6.2f, -14, 1.2f, 4), 2.0f);
                spotPoints = new[] { new Vector2(-4.5f, 3.5f), new Vector2(4.5f, -3.5f), new Vector2(11, 3), new Vector2(-11, -3), new Vector2(0, 0) };
            }

            // Each cover point gets a 2.2 by 1.4 footprint centred on it, matching the base cube.
            // For example, (0, 8.5) blocks x -1.1..1.1 and z 7.8..9.2.
            foreach (Vector2 pp in spotPoints)
            {
                walls.Add(new Rect(pp.x - 1.1f, pp.y - 0.7f, 2.2f, 1.4f));
                a.AddC(new Vector3(pp.x, 0.45f, pp.y), new Vector3(2.2f, 0.9f, 1.4f), a.Jit(wallTop, 0.04f));
                a.AddC(new Vector3(pp.x, 1.0f, pp.y), new Vector3(2.4f, 0.2f, 1.6f), Color.Lerp(wallTop, Color.white, 0.1f));
                a.AddC(new Vector3(pp.x, 1.12f, pp.y), new Vector3(0.8f, 0.04f, 0.2f), trim, true);
                a.AddC(new Vector3(pp.x + 0.9f, 1.30f, pp.y + 0.5f), new Vector3(0.12f, 0.3f, 0.12f), VoxelFactory.Hex("f4e8c8"));
                a.AddC(new Vector3(pp.x + 0.9f, 1.52f, pp.y + 0.5f), new Vector3(0.08f, 0.12f, 0.08f), VoxelFactory.Hex("ffd27a"), true);
            }

            // Places braziers at x = -14, -10, … 14 (eight of them) along z 15.2, just inside the
            // far edge.
            for (float x = -14; x < Half; x += 4f) a.Brazier(new Vector3(x, 0, Half - 0.8f), trim);
            // Builds three gate frames at x = -10, 0 and 10 at z 17.2, beyond the far edge. Each
            // has two 6-tall posts, a lintel and a marked cube on top.
            for (int i = 0; i < 3; i++)
            {
                float x = -10 + i * 10;
                a.AddC(new Vector3(x - 1.6f, 3, Half + 1.2f), new Vector3(0.8f, 6, 0.8f), floor2);
                a.AddC(new Vector3(x + 1.6f, 3, Half + 1.2f), new Vector3(0.8f, 6, 0.8f), floor2);
                a.AddC(new Vector3(x, 6.2f, Half + 1.2f), new Vector3(4.2f, 0.8f, 0.8f), floor);
                a.AddC(new Vector3(x, 6.7f, Half + 1.2f), new Vector3(0.5f, 0.5f, 0.5f), trim, true);
            }
            a.Backdrop(Half + 6, -10);
        }

        /// <summary>
        /// Registers the footprint first, so it blocks movement, then stacks the visuals: a body of
        /// height h centred at h/2, a wider cap, a chip block offset along x, and glowing strips on
        /// both z faces.
        /// </summary>
        void AddWall(MgArena a, Rect r, float h)
        {
            walls.Add(r);
            Vector3 c = new Vector3(r.center.x, 0, r.center.y);
            a.AddC(c + Vector3.up * (h * 0.5f), new Vector3(r.width, h, r.height), a.Jit(wallC, 0.04f));
            a.AddC(c + Vector3.up * (h + 0.12f), new Vector3(r.width + 0.2f, 0.24f, r.height + 0.2f), wallTop);
            a.AddC(c + new Vector3(r.width * 0.25f, h + 0.4f, 0), new Vector3(r.width * 0.3f, 0.3f, r.height * 0.8f), wallChip);
            a.AddC(c + new Vector3(0, h * 0.5f, r.height * 0.5f + 0.02f), new Vector3(0.12f, h * 0.6f, 0.04f), wallGlow, true);
            a.AddC(c + new Vector3(0, h * 0.5f, -r.height * 0.5f - 0.02f), new Vector3(0.12f, h * 0.6f, 0.04f), wallGlow, true);
        }

        /// <summary>
        /// Pushes a spawn point out of walls, trying at most 12 times. Each try scales x and z by
        /// 0.9 toward the centre and shifts x by +0.6 or -0.6 in turn. For example, (13, 0, 13)
        /// becomes (12.3, 0, 11.7) after one try. If the point is still solid after 12 tries, it is
        /// returned anyway.
        /// </summary>
        Vector3 Free(Vector3 v)
        {
            for (int k = 0; k < 12 && Solid(v.x, v.z, null); k++) v = new Vector3(v.x * 0.9f + (k % 2 == 0 ? 0.6f : -0.6f), v.y, v.z * 0.9f);
            return v;
        }

        /// <summary>
        /// The player argument is ignored, so every player collides the same way. Rect.Contains
        /// includes the lower edges and excludes the upper ones.
        /// </summary>
        public override bool Solid(float x, float z, MgPlayer p)
        {
            var q = new Vector2(x, z);
            for (int i = 0; i < walls.Count; i++) if (walls[i].Contains(q)) return true;
            return false;
        }

        // host: o ponto mais longe dos adversários ativos (com um pouco de sorte)
        public override Vector3 SpawnPos(MgPlayer p)
        {
            // On the host, scores each of the 12 spots by its smallest squared distance to an
            // active opponent, adds R.R01()*8 of jitter, and keeps the highest. With no active
            // opponents, every score stays at float.MaxValue, small jitter cannot raise it, and
            // spot 0 is chosen.
            if (R.Playing && R.IsHost)
            {
                int best = 0; float bd = -1f;
                for (int s = 0; s < Spots.Length; s++)
                {
                    float dd = float.MaxValue;
                    foreach (MgPlayer o in R.players) if (!o.Mate(p) && o.Active) dd = Mathf.Min(dd, (o.pos - Spots[s]).sqrMagnitude);
                    dd += R.R01() * 8f;
                    if (dd > bd) { bd = dd; best = s; }
                }
                return Free(Spots[best]);
            }
            // cliente: posição determinística por equipe
            int slot = 0;
            foreach (MgPlayer o in R.players)
                if (o.team < p.team || (o.team == p.team && o.idx < p.idx)) slot++;
            Vector3 b = R.TeamBase(p.team, 12.5f);
            // With more than four teams, the slot indexes the 12 fixed spots and wraps around, so
            // a 13th player shares spot 0.
            if (R.teams > 4) return Free(Spots[slot % Spots.Length]);
            int ofs = 0;
            foreach (MgPlayer o in R.players) if (o.team == p.team && o.idx < p.idx) ofs++;
            // ofs is p's rank within its team. The offset runs along the line perpendicular to the
            // team base: ofs % 4 gives -1.95, -0.65, 0.65 or 1.95, and a fifth teammate wraps back
            // to -1.95.
            return Free(b + new Vector3(-b.z, 0, b.x).normalized * ((ofs % 4 - 1.5f) * 1.3f));
        }

        /// <summary>
        /// Puts every player back on the first rung and gives each avatar, if present, the matching
        /// weapon.
        /// </summary>
        public override void OnBegin()
        {
            foreach (MgPlayer p in R.players)
            {
                p.ladder = 0; p.weapon = Ladder[0];
                p.av?.SetWeapon(Ladder[0]);
            }
        }

        /// <summary>
        /// Clamps the rung, so -1 maps to Ladder[0] and 12 maps to Ladder[8]. A bad index therefore
        /// never throws here.
        /// </summary>
        MgWeaponDef Def(MgPlayer p) { return MgWeapons.Get(Ladder[Mathf.Clamp(p.ladder, 0, Ladder.Length - 1)]); }

        // -------------------------------------------------------- local
        public override void LocalAct(MgPlayer p, ref MgInput i, float dt)
        {
            // If the cursor is within 0.1 units of the player (sqrMagnitude < 0.01), the aim falls
            // back to the facing yaw. A held or fresh attack fires only when actCd has run out; it
            // plays the local swing and then sends an act of kind 1 with the raw aim point to
            // HostAct.
            MgWeaponDef d = Def(p);
            Vector3 aim = i.aim - p.pos; aim.y = 0;
            if (aim.sqrMagnitude < 0.01f) aim = Quaternion.Euler(0, p.yaw, 0) * Vector3.forward;
            if ((i.attack || i.attackDown) && p.actCd <= 0f)
            {
                p.actCd = d.cd;
                R.LocalSwing(p, d, aim);
                R.Act(p, 1, i.aim, 0);
            }
        }

        public override void HostAct(MgPlayer p, int kind, Vector3 aim, int extra)
        {
            // The host ignores other act kinds, inactive players and anything after a winner
            // exists. Its own cooldown is 80% of the weapon's, so a cd of 0.5 gives 0.4.
            if (kind != 1 || !p.Active || p.hostActCd > 0 || winner >= 0) return;
            MgWeaponDef d = Def(p);
            p.hostActCd = d.cd * 0.8f;
            Vector3 dir = aim - p.pos; dir.y = 0;
            if (d.ranged)
            {
                float baseAng = Mathf.Atan2(dir.x, dir.z) * Mathf.Rad2Deg;
                for (int k = 0; k < d.pellets; k++)
                {
                    // Spreads the pellets evenly around the aim angle. For example, 3 pellets with
                    // a spread of 10 fire at -10, 0 and +10 degrees, while one pellet flies
                    // straight.
                    float ofs = d.pellets > 1 ? (k - (d.pellets - 1) * 0.5f) * d.spread : 0f;
                    R.HostShoot(p, d.proj, Quaternion.Euler(0, baseAng + ofs, 0) * Vector3.forward);
                }
            }
            else R.HostMelee(p, d, dir, 1f);
        }

        public override void HostProjHit(MgProj pr, MgPlayer v)
        {
            // Kind 2 is skipped here because HostProjEnd applies its area damage. Kind 0 uses the
            // bow stats, kind 1 the pistols, and any other kind the crossbow.
            if (pr.kind == 2) return;
            MgWeaponDef d = pr.kind == 0 ? MgWeapons.Bow : (pr.kind == 1 ? MgWeapons.Pistols : MgWeapons.Crossbow);
            HostDamage(pr.owner, v, d.dmg, pr.dir * d.kb, 0f, d.id);
        }

        public override void HostProjEnd(MgProj pr, Vector3 at, MgPlayer hit)
        {
            // Splash within 1.9 horizontal units of the impact. The directly hit player takes 1.1×
            // staff damage and the others 0.8×. Knockback points away from the impact, or along
            // the projectile when the target is within 0.1 of it. The owner, teammates and
            // invulnerable players are excluded.
            if (pr.kind != 2) return;
            foreach (MgPlayer o in R.players)
            {
                if (o == pr.owner || o.Mate(pr.owner) || !o.Active || o.invulnT > 0) continue;
                Vector3 dv = o.pos - at; dv.y = 0;
                if (dv.magnitude > 1.9f) continue;
                HostDamage(pr.owner, o,
                    MgWeapons.Staff.dmg * (o == hit ? 1.1f : 0.8f),
                    (dv.sqrMagnitude > 0.01f ? dv.normalized : pr.dir) * MgWeapons.Staff.kb, 2f, MgWeapons.Staff.id);
            }
        }

        public override void HostKill(MgPlayer a, MgPlayer v)
        {
            // Once a winner exists, kills are ignored. Otherwise the victim is always downed, but
            // a self-kill or a kill with no killer gives no rung.
            if (winner >= 0) return;
            R.HostDown(v, a, RespawnTime);
            if (a == null || a == v) return;
            // a.ladder changes only when Apply handles the emitted E_Ladder, so lvl is the last
            // applied rung. A kill on rung 8 (the last index) emits the winner event; otherwise
            // the killer gets rung lvl+1 and the score lvl+1.
            int lvl = a.ladder;
            if (lvl >= Ladder.Length - 1) R.Emit(E_Winner, a.idx, 0, 0, 0, 0, 0);
            else
            {
                R.Emit(E_Ladder, a.idx, lvl + 1, 0, 0, 0, 0);
                R.HostScore(a, lvl + 1);
            }
        }

        /// <summary>
        /// A fall downs the player with no killer, so nobody climbs.
        /// </summary>
        public override void HostFell(MgPlayer p) { R.HostDown(p, null, RespawnTime); }
        public override bool HostOver() { return winner >= 0; }

        public override void Apply(MgEv e)
        {
            if (e.p >= R.players.Count) return;
            MgPlayer p = R.players[e.p];
            switch (e.t)
            {
                case E_Ladder:
                {
                    // up is computed before the rung is overwritten. A q that is not above the
                    // current rung shows the step-down text in place of the weapon name.
                    bool up = e.q > p.ladder;
                    p.ladder = Mathf.Clamp(e.q, 0, Ladder.Length - 1);
                    p.weapon = Ladder[p.ladder];
                    p.av?.SetWeapon(p.weapon);
                    if (p.av != null)
                    {
                        Fx.Text(up ? WeaponName(p.ladder) + "!" : "desceu um degrau!", p.av.Head + Vector3.up * 0.4f,
                            up ? Def(p).color : VoxelFactory.Hex("ff8a7a"), 1.2f, 1.2f);
                        if (up) Fx.Pillar(p.av.root.position, Def(p).color, 4, 0.8f, 0.4f);
                    }
                    // For the local player, reaching the last rung shows its banner, and any climb
                    // shows "degrau k+1 de 9". The up or down sound plays on every ladder event.
                    if (R.IsMe(p))
                    {
                        if (p.ladder == Ladder.Length - 1) Fx.Banner("ADAGAS!", "um abate e a vitória é sua", VoxelFactory.Hex("c8c8ff"), 2f);
                        else if (up) Fx.Banner(WeaponName(p.ladder).ToUpperInvariant(), "degrau " + (p.ladder + 1) + " de " + Ladder.Length, Def(p).color, 1.2f);
                        Sfx.Play(up ? Snd.OtherUp : Snd.OtherDown, 0.6f, 1.1f);
                    }
                    else if (up && p.ladder == Ladder.Length - 1) R.Feed(p.name + " " + Loc.T("chegou nas lâminas gêmeas!"), p.color);
                    break;
                }
                case E_Winner:
                    // Setting winner here makes HostOver return true and stops HostAct and
                    // HostKill.
                    winner = e.p; winnerTeam = p.team;
                    Fx.Banner(p.name + " VENCEU!", "abate com as lâminas gêmeas", Accent, 2.5f);
                    Fx.Flash(Color.white, 0.4f);
                    Sfx.Play(Snd.KatanaFinal, 0.7f);
                    break;
            }
        }

        static string WeaponName(int ladder) { return MgWeapons.Get(Ladder[Mathf.Clamp(ladder, 0, Ladder.Length - 1)]).name; }

        /// <summary>
        /// Returns the best rung+1 among the team's members, or 0 for an empty team. Members on
        /// rungs 2 and 5 give 6.
        /// </summary>
        public override int TeamScore(int team)
        {
            int best = 0;
            foreach (MgPlayer p in R.players) if (p.team == team) best = Mathf.Max(best, p.ladder + 1);
            return best;
        }

        public override long TeamKey(int team)
        {
            // Rung score dominates, then total kills, and winning adds a million. For example, a
            // score of 6 with 4 kills gives 6004.
            long key = TeamScore(team) * 1000L;
            foreach (MgPlayer p in R.players) if (p.team == team) key += p.kills;
            if (team == winnerTeam) key += 1000000L;
            return key;
        }

        public override int PlayerKey(MgPlayer p)
        {
            // For example, ladder 3, 4 kills and 2 deaths give 60 + 12 - 2 = 70. The winner gets
            // another 1000.
            return (p.idx == winner ? 1000 : 0) + p.ladder * 20 + p.kills * 3 - p.deaths;
        }

        // -------------------------------------------------------- bot
        public override void Bot(MgPlayer p, float dt, ref MgInput inp)
        {
            MgWeaponDef d = Def(p);
            // Bots fight with the weapon of their current rung.
            R.BotFight(p, dt, ref inp, d, false);
        }

        public override void DrawHud()
        {
            MgPlayer me = R.Me;
            int rungs = Ladder.Length;
            float step = 116f;
            // With 9 rungs, the panel is 9*116+20 = 1064 wide, centred horizontally and placed 78
            // above the bottom.
            Rect panel = new Rect(Gui.W / 2f - rungs * step / 2f - 10f, Gui.H - 78f, rungs * step + 20f, 62f);
            Gui.RoundRect(panel, new Color(0.03f, 0.04f, 0.08f, 0.66f), 12f);
            for (int k = 0; k < rungs; k++)
            {
                MgWeaponDef d = MgWeapons.Get(Ladder[k]);
                Rect r = new Rect(panel.x + 10 + k * step, panel.y + 8, step - 6, 46);
                // With no local player, cur and done are both false, so every rung is drawn as
                // pending.
                bool cur  = me != null && me.ladder == k;
                bool done = me != null && me.ladder > k;
                Gui.RoundRect(r, cur ? new Color(d.color.r * 0.4f, d.color.g * 0.4f, d.color.b * 0.4f, 0.95f)
                    : new Color(1, 1, 1, done ? 0.12f : 0.05f), 9f);
                if (cur) Gui.RoundFrame(r, d.color, 2f, 9f);
                Gui.TextFit(new Rect(r.x + 4, r.y + 2, r.width - 8, 24), d.name, 13,
                            cur ? Color.white : (done ? Gui.GlassHint : Gui.GlassSub), TextAnchor.MiddleCenter, 1);
                Gui.Text(new Rect(r.x, r.y + 24, r.width, 18), (k + 1).ToString(), 12, done ? Gui.GlassHint : d.color, TextAnchor.MiddleCenter, 0);
            }
            // quem está na frente
            MgPlayer top = null;
            // The leader is the highest rung, with ties broken by kills. Full ties keep the
            // earlier player in R.players.
            foreach (MgPlayer o in R.players) if (top == null || o.ladder > top.ladder || (o.ladder == top.ladder && o.kills > top.kills)) top = o;
            if (top != null)
            {
                Rect tr = new Rect(Gui.W - 330f, 130f, 310f, 56f);
                Gui.RoundRect(tr, new Color(0.03f, 0.04f, 0.08f, 0.66f), 12f);
                Gui.Text(new Rect(tr.x + 14, tr.y + 4, 200, 22), "NA FRENTE", 13, Gui.GlassSub, TextAnchor.MiddleLeft, 1);
                // Loc.Suspend is switched on only around drawing the player name and switched off
                // right after.
                Loc.Suspend = true;
                Gui.TextFit(new Rect(tr.x + 14, tr.y + 26, 180, 24), top.name, 16, top.color, TextAnchor.MiddleLeft, 1);
                Loc.Suspend = false;
                Gui.TextFit(new Rect(tr.x + 190, tr.y + 26, 110, 24), WeaponName(top.ladder), 14, Def(top).color, TextAnchor.MiddleRight, 1);
            }
        }

        public override void DrawTag(MgPlayer p, float x, float y)
        {
            // The final-rung tag is hidden while the player is down.
            if (p.ladder == Ladder.Length - 1 && !p.down)
                Gui.Text(new Rect(x - 60, y - 48, 120, 22), "ADAGAS", 14, VoxelFactory.Hex("c8c8ff"), TextAnchor.MiddleCenter, 2);
        }

        /// <summary>
        /// The winner index is written as a signed byte, so -1 survives the round trip.
        /// </summary>
        public override void WriteSnap(System.IO.BinaryWriter w) { w.Write((sbyte)winner); }
        public override void ReadSnap(System.IO.BinaryReader r)
        {
            // The winner is adopted only once and only for a valid player index. Then every
            // player's weapon and avatar are brought back in line with the weapon for their
            // clamped ladder value.
            int wn = r.ReadSByte();
            if (wn >= 0 && winner < 0 && wn < R.players.Count) { winner = wn; winnerTeam = R.players[wn].team; }
            foreach (MgPlayer p in R.players)
                if (p.weapon != Ladder[Mathf.Clamp(p.ladder, 0, Ladder.Length - 1)])
                { p.weapon = Ladder[Mathf.Clamp(p.ladder, 0, Ladder.Length - 1)]; p.av?.SetWeapon(p.weapon); }
        }
    }
}
