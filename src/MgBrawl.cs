/*
 * A last-team-standing brawl where each hit raises the victim's hp, used here as a damage
 * percentage, and a higher percentage multiplies knockback and launch, so players are knocked off
 * the arena and lose one of three lives. Build lays out a central disk, a ring of 24 separate edge
 * segments and four satellite islands, and Ground mirrors that same geometry to report where there
 * is footing. Clients predict swings in LocalAct and send them to HostAct, which applies its own
 * cooldowns. HostTick spawns hammer pickups and emits event 64 to crumble edge segments in
 * opposite pairs. Apply and Tick play out each crumble on every machine, and WriteSnap/ReadSnap
 * carry the crumbled-segment mask and ammo in snapshots.
 */
using System;
using System.IO;
using UnityEngine;

namespace SelvaNex
{
    // ================================================================
    //  PUNHOS & MARTELOS - MINIJOGO COMPLETO
    //  Battle: 110s, 3 vidas, o "%" sobe a cada golpe. Quanto mais alto,
    //  mais longe qualquer golpe voa. A borda da plataforma desmorona dos
    //  dois lados perto do fim.
    // ================================================================
    public class MgBrawl : Minigame
    {
        /// <summary>
        /// Radius of the solid inner disk; Ground treats everything inside it as floor regardless
        /// of crumbling.
        /// </summary>
        const float Inner = 7f;
        /// <summary>
        /// Outer radius of the crumbling ring; segments span from Inner to here.
        /// </summary>
        const float Outer = 11.5f;
        /// <summary>
        /// Radius of each satellite island, used both for Build's islands and for Ground's footing
        /// test.
        /// </summary>
        const float SatR = 2.6f;
        /// <summary>
        /// Distance from the centre to each island centre, leaving a gap of 15.2 - 2.6 - 11.5 = 1.1
        /// units beyond the ring edge.
        /// </summary>
        const float SatD = 15.2f;
        const int Segs = 24;
        /// <summary>
        /// Same value as the literal 64 event code that HostTick emits and Apply and ReadSnap
        /// handle for a crumbling segment.
        /// </summary>
        const byte E_Crumble = 64;
        /// <summary>
        /// Right-button skill; its cd sets the local skill cooldown, and the host uses 85% of it.
        /// </summary>
        static readonly MgWeaponDef Uppercut = new MgWeaponDef
        {
            id = 6, name = "Soco Trovão", style = 5, dmg = 14, range = 2.2f, arc = 60f, cd = 1.4f,
            kb = 10f, launch = 9f, swingDur = 0.35f, color = VoxelFactory.Hex("fff4a0"), sound = Snd.Thunder
        };
        static readonly int[] Themes = { 0, 6, 7, 10, 9 };
        /// <summary>
        /// Per-segment pivots created at the origin, so Tick can drop a whole segment by moving
        /// only the pivot's localPosition.
        /// </summary>
        readonly Transform[] seg = new Transform[Segs];
        readonly bool[] segGone = new bool[Segs];
        /// <summary>
        /// Seconds each gone segment has been falling, driving Tick's drop curve.
        /// </summary>
        readonly float[] segFall = new float[Segs];
        /// <summary>
        /// Index of the last player who damaged each victim, -1 for none; it is sized and reset in
        /// OnBegin.
        /// </summary>
        int[] lastHit;
        /// <summary>
        /// R.clock time of that last hit, used by HostFell's 6 second credit window.
        /// </summary>
        float[] lastHitT;
        readonly Vector3[] sats = new Vector3[4];
        /// <summary>
        /// Countdown in seconds to the next hammer spawn attempt.
        /// </summary>
        float hammerT;
        /// <summary>
        /// R.clock time at which the next pair of segments crumbles.
        /// </summary>
        float crumbleT;
        /// <summary>
        /// Segments scheduled so far; it rises by 2 per crumble step and stops the schedule at
        /// Segs.
        /// </summary>
        int crumbled;

        public override int Id { get { return 5; } }
        public override string Title { get { return "Punhos & Martelos"; } }
        public override string How { get { return "Cada golpe soma dano % e quanto maior o %, mais longe a pessoa voa. Jogue os outros para fora da plataforma! Socos rápidos no clique, Soco Trovão no botão direito e martelos nas ilhotas em volta. Perto do fim a borda desmorona."; } }
        public override string Goal { get { return "3 vidas cada  •  o último time com vida vence"; } }
        public override string Controls { get { return "WASD: andar  •  mouse: mirar  •  clique: socar  •  botão direito ou Q: Soco Trovão  •  Espaço: pular  •  Shift: impulso"; } }
        public override MgHint[] Hints { get { return new[] { MgGuide.Move, MgGuide.Aim, MgGuide.Attack("socar"), MgGuide.Skill("Soco Trovão"), MgGuide.Jump("pular"), MgGuide.Dash("impulso") }; } }
        public override MgTip[] Tips { get { return new[] { new MgTip(4, "Quanto maior o %, mais longe a pessoa voa."), new MgTip(5, "Martelos aparecem nas ilhotas em volta."), new MgTip(20, "Perto do fim a borda desmorona: fique no meio!") }; } }

        public override Color Accent { get { return VoxelFactory.Hex("ff9a3c"); } }
        public override float Duration { get { return 110f; } }
        public override bool Elimination { get { return true; } }
        public override bool AllowJump { get { return true; } }
        public override bool MouseAim { get { return true; } }
        public override int CameraMode { get { return 1; } }
        public override float CamDist { get { return 25f; } }
        public override float CamPitch { get { return 54f; } }
        public override Music Music { get { return SelvaNex.Music.Arena; } }
        public override int Theme { get { return Themes[SeedPick(51, Themes.Length)]; } }
        /// <summary>
        /// SeedPick key 52 picks one of the three floor decoration patterns drawn in Build.
        /// </summary>
        int Layout { get { return SeedPick(52, 3); } }
        public override float Bounds { get { return 19f; } }
        public override float FallY { get { return -6f; } }
        public override float RespawnTime { get { return 2.0f; } }
        /// <summary>
        /// Respawned players come back at 0%.
        /// </summary>
        public override float RespawnHp { get { return 0f; } }
        public override bool ShowTeamScores { get { return false; } }

        public override void Build(MgArena a, System.Random r)
        {
            Color floor = a.Floor, light = a.Floor2, trim = a.Trim;
            int layout = Layout;
            // Layouts 0 and 2 only decorate this disk; the playable shape is the same for all
            // three.
            a.Disk(Inner + 0.05f, 0f, floor, light, 0.75f);
            if (layout == 0)
            {
                // Layout 0 draws eight tapering spokes, alternating 4.5 and SatR long; at rr = 0.6
                // on a 4.5 spoke the cube side is 0.42 * (1 - 0.6/4.5) + 0.1 ≈ 0.46, shrinking
                // toward 0.1 at the tip.
                for (int k = 0; k < 8; k++)
                {
                    float ang = k / 8f * Mathf.PI * 2f;
                    float end = k % 2 == 0 ? 4.5f : SatR;
                    for (float rr = 0.6f; rr < end; rr += 0.5f)
                        a.AddC(new Vector3(Mathf.Cos(ang) * rr, 0.02f, Mathf.Sin(ang) * rr), new Vector3(0.42f * (1 - rr / end) + 0.1f, 0.04f, 0.42f * (1 - rr / end) + 0.1f), trim, rr < 1.2f);
                }
            }
            else if (layout == 1)
            {
                // Layout 1 draws 28 tiles on a 4.4 ring plus 14 smaller tiles on a 2.4 ring at the
                // even indices.
                for (int k = 0; k < 28; k++)
                {
                    float ang = k / 28f * Mathf.PI * 2f;
                    a.AddC(new Vector3(Mathf.Cos(ang) * 4.4f, 0.02f, Mathf.Sin(ang) * 4.4f), new Vector3(0.5f, 0.04f, 0.5f), trim, k % 4 == 0);
                    if (k % 2 == 0) a.AddC(new Vector3(Mathf.Cos(ang) * 2.4f, 0.02f, Mathf.Sin(ang) * 2.4f), new Vector3(0.3f, 0.04f, 0.3f), a.Light, true);
                }
                a.AddC(Vector3.up * 0.02f, new Vector3(1.2f, 0.05f, 1.2f), a.Light, true);
            }
            else
            {
                // Layout 2 draws 12 rays of eight tiles each (rr = 1.2 to 5.4 in 0.6 steps),
                // alternating trim and a darkened light colour.
                for (int k = 0; k < 12; k++)
                {
                    float ang = k / 12f * Mathf.PI * 2f;
                    for (float rr = 1.2f; rr < 5.6f; rr += 0.6f)
                        a.AddC(new Vector3(Mathf.Cos(ang) * rr, 0.02f, Mathf.Sin(ang) * rr), new Vector3(0.36f, 0.04f, 0.36f), k % 2 == 0 ? trim : Color.Lerp(light, Color.black, 0.15f));
                }
                a.AddC(Vector3.up * 0.02f, new Vector3(1.8f, 0.05f, 1.8f), trim, true);
            }
            // Each of the 24 segments covers 15 degrees, from k*15 to (k+1)*15, the same split
            // SegAt uses to map positions back to indices.
            for (int k = 0; k < Segs; k++)
            {
                float aa = k / (float)Segs * Mathf.PI * 2f;
                float bb = (k + 1) / (float)Segs * Mathf.PI * 2f;
                float mid = (aa + bb) * 0.5f;
                var tr = VoxelFactory.Pivot(R.arenaRoot, Vector3.zero, "Borda");
                Vector3 dir = new Vector3(Mathf.Cos(mid), 0f, Mathf.Sin(mid));
                // Arc length at the mid radius 9.25 plus a 0.08 overlap: 9.25 * 0.2618 + 0.08 ≈
                // 2.50 units.
                float wSeg = (Inner + Outer) * 0.5f * (bb - aa) + 0.08f;
                for (int rr = 0; rr < 3; rr++)
                {
                    // Three rows at radii 7.75, 9.25 and 10.75; each width is scaled by rm / 9.25
                    // so inner rows are narrower and the wedge closes without gaps.
                    float rm = Mathf.Lerp(Inner + 0.75f, Outer - 0.75f, rr / 2f);
                    var part = VoxelFactory.Cube(tr, dir * rm + Vector3.up * (-0.7f), new Vector3(wSeg * rm / ((Inner + Outer) * 0.5f), 1.4f, 1.5f), rr == 2 ? trim : (k + rr) % 2 == 0 ? floor : light, false, false, true);
                    // Turns each cube so its width runs along the ring's tangent at the segment's
                    // mid angle.
                    part.transform.localRotation = Quaternion.Euler(0f, -mid * Mathf.Rad2Deg + 90f, 0f);
                }
                VoxelFactory.Cube(tr, dir * ((Inner + Outer) * 0.5f) + Vector3.up * (-2f), new Vector3(wSeg, 1.4f, 2.4f), a.Stone2, false, false, true).transform.localRotation = Quaternion.Euler(0f, -mid * Mathf.Rad2Deg + 90f, 0f);
                // A gem on every third segment, eight in all, each parented to the segment so it
                // falls with it.
                if (k % 3 == 0)
                {
                    var gem = VoxelFactory.Cube(tr, dir * (Outer - 0.35f) + Vector3.up * 0.35f, new Vector3(0.36f, 0.5f, 0.36f), a.Light, true, false, false);
                    gem.name = "Joia";
                }
                seg[k] = tr;
            }
            for (int k = 0; k < 4; k++)
            {
                // Islands sit every 90 degrees, on the axes in layout 1 and rotated 45 degrees
                // otherwise.
                float ang = (k + (layout == 1 ? 0f : 0.5f)) * Mathf.PI * 0.5f;
                sats[k] = new Vector3(Mathf.Cos(ang) * SatD, 0f, Mathf.Sin(ang) * SatD);
                a.Island(new Vector3(sats[k].x, 0f, sats[k].z), SatR, VoxelFactory.Hex("7acb52"));
                a.Lantern(sats[k] + new Vector3(SatR * 0.6f, 0f, 0f), 1.6f);
            }
            for (int k = 0; k < 6; k++)
            {
                float aa = k / 6f * Mathf.PI * 2f + 0.3f;
                Vector3 bp = new Vector3(Mathf.Cos(aa) * 24f, -8f, Mathf.Sin(aa) * 24f);
                // Of six columns at radius 24, only those with positive z are built, which for
                // these angles is the first three.
                if (bp.z > 0f) a.Column(bp, a.Rf(8f, 12f), 1.4f, true);
            }
            a.Backdrop(Outer + 9.7f, FallY);
        }

        public override void OnBegin()
        {
            // lastHit arrays are indexed by p.idx, so each player's idx must be below the player
            // count.
            int n = R.players.Count;
            lastHit = new int[n];
            lastHitT = new float[n];
            foreach (var p in R.players)
            {
                // hp starts at 0 because it is the damage percentage, not health.
                p.hp = 0f;
                p.lives = 3;
                // Weapon 6 is what the avatar shows; Def treats any weapon other than 1 as fists.
                p.weapon = 6;
                p.ammo = 0;
                if (p.av != null) p.av.SetWeapon(6);
                lastHit[p.idx] = -1;
            }
        }

        public override Vector3 SpawnPos(MgPlayer p)
        {
            return R.RingSpawn(p, Inner - 2.5f);
        }

        /// <summary>
        /// Maps a position to its segment index. Atan2 gives (-pi, pi], shifted to [0, 2pi); for
        /// example (0, 1) gives pi/2, a quarter turn, so index 6. The clamp keeps an angle that
        /// rounds to a full turn inside 0..23.
        /// </summary>
        int SegAt(float x, float z)
        {
            float ang = Mathf.Atan2(z, x);
            if (ang < 0f) ang += Mathf.PI * 2f;
            return Mathf.Clamp(Mathf.FloorToInt(ang / (Mathf.PI * 2f) * Segs), 0, Segs - 1);
        }

        /// <summary>
        /// Returns 0 where there is floor and negative infinity where a player would fall: the
        /// disk, intact ring segments and the four islands count as floor.
        /// </summary>
        public override float Ground(float x, float z)
        {
            float d2 = x * x + z * z;
            if (d2 <= Inner * Inner) return 0f;
            if (d2 <= Outer * Outer)
                return segGone[SegAt(x, z)] ? Mathf.NegativeInfinity : 0f;
            for (int k = 0; k < 4; k++)
            {
                float dx = x - sats[k].x, dz = z - sats[k].z;
                if (dx * dx + dz * dz <= SatR * SatR) return 0f;
            }
            return Mathf.NegativeInfinity;
        }

        MgWeaponDef Def(MgPlayer p)
        {
            return p.weapon == 1 ? MgWeapons.Hammer : MgWeapons.Fists;
        }

        /// <summary>
        /// Client-side prediction of a swing. The basic attack wins and returns, so pressing both
        /// in one frame only punches.
        /// </summary>
        public override void LocalAct(MgPlayer p, ref MgInput i, float dt)
        {
            var def = Def(p);
            Vector3 dir = i.aim - p.pos; dir.y = 0f;
            // When the aim point is within 0.1 units of the player, the facing yaw gives the swing
            // direction.
            if (dir.sqrMagnitude < 0.01f) dir = Quaternion.Euler(0f, p.yaw, 0f) * Vector3.forward;
            if ((i.attackDown || i.attack) && p.actCd <= 0f)
            {
                p.actCd = def.cd;
                R.LocalSwing(p, def, dir);
                R.Act(p, 1, i.aim, 0);
                return;
            }
            if (i.skillDown && p.skillCd <= 0f && p.weapon != 1)
            {
                p.skillCd = Uppercut.cd;
                // A short 0.4 s basic-attack lockout after the Thunder Punch.
                p.actCd = 0.4f;
                R.LocalSwing(p, Uppercut, dir);
                R.Act(p, 2, i.aim, 0);
            }
        }

        /// <summary>
        /// Host validation of actions sent by R.Act; kind 1 is the basic swing and kind 2 the
        /// Thunder Punch, which a hammer holder cannot use.
        /// </summary>
        public override void HostAct(MgPlayer p, int kind, Vector3 aim, int extra)
        {
            if (!p.Active) return;
            Vector3 dir = aim - p.pos; dir.y = 0f;
            if (kind == 1)
            {
                var def = Def(p);
                if (p.hostActCd > 0f) return;
                // Host timers run at 80% and 85% of the local ones, leaving slack for small
                // differences between client and host timing.
                p.hostActCd = def.cd * 0.8f;
                R.HostMelee(p, def, dir, 1f);
                if (p.weapon == 1)
                {
                    int left = p.ammo - 1;
                    // Reports the hammer uses left through event 7, with a last argument of 6 once
                    // none remain and 1 otherwise; HostPickup sends the same event with 8.
                    R.Emit(7, (byte)p.idx, (byte)Mathf.Max(0, left), 0, 0, 0, left <= 0 ? 6 : 1);
                }
            }
            else if (kind == 2 && p.weapon != 1)
            {
                if (p.hostSkillCd > 0f) return;
                p.hostSkillCd = Uppercut.cd * 0.85f;
                R.HostMelee(p, Uppercut, dir, 1f);
                R.EmitAt(17, 0, (byte)1, p.pos + dir.normalized * 1.2f, 0);
            }
        }

        /// <summary>
        /// Turns each hit into percentage-scaled knockback. At 30% a 14-damage hit gives np = 44, a
        /// knockback multiplier of 1 + 44/42 ≈ 2.05, launch (9 + 2) * (1 + 44/90) ≈ 16.4 for the
        /// Thunder Punch, and a third value of 0.12 + 44/500 ≈ 0.21. The percentage is capped at
        /// 999.
        /// </summary>
        public override void HostDamage(MgPlayer a, MgPlayer v, float dmg, Vector3 kb, float launch, int src)
        {
            float np = Mathf.Min(999f, v.hp + dmg);
            float mul = 1f + np / 42f;
            // Hits with no attacker keep the previous attacker on record.
            if (a != null) { lastHit[v.idx] = a.idx; lastHitT[v.idx] = R.clock; }
            R.HostHit(a, v, np, kb * mul, (launch + 2f) * (1f + np / 90f), 0.12f + np / 500f);
        }

        public override void HostFell(MgPlayer p)
        {
            if (!p.Active) return;
            int left = p.lives - 1;
            R.Emit(16, (byte)p.idx, (byte)Mathf.Max(0, left), 0, 0, 0, 0);
            // The last hitter is credited only if the hit came within 6 seconds; self-knockouts
            // score nothing.
            MgPlayer by = lastHit[p.idx] >= 0 && R.clock - lastHitT[p.idx] < 6f ? R.players[lastHit[p.idx]] : null;
            if (by != null && by != p) R.HostScore(by, by.score + 1);
            lastHit[p.idx] = -1;
            // Falling with a hammer also clears it through event 7.
            if (p.weapon == 1) R.Emit(7, (byte)p.idx, 0, 0, 0, 0, 6);
            if (left <= 0) R.HostOut(p, 1); else R.HostDown(p, by, RespawnTime);
        }

        public override bool HostPickup(MgPlayer p, int kind)
        {
            // A hammer holder cannot pick up another; otherwise event 7 grants 8 uses. The kind
            // argument is not used.
            if (p.weapon == 1) return false;
            R.Emit(7, (byte)p.idx, 8, 0, 0, 0, 1);
            return true;
        }

        public override Color PickupColor(int kind)
        {
            return MgWeapons.Hammer.color;
        }

        public override void HostStart()
        {
            // First hammer attempt 6 s in; crumbling starts at 55% of R.dur, which is 60.5 s if
            // R.dur is the 110 s Duration.
            hammerT = 6f;
            crumbleT = R.dur * 0.55f;
        }

        public override void HostTick(float dt)
        {
            hammerT -= dt;
            if (hammerT <= 0f)
            {
                hammerT = R.RRange(8f, 12f);
                // New hammers are only placed while fewer than three pickups exist: 60% of the
                // time on a random island centre, otherwise in the central 8 by 8 square.
                if (R.pickups.Count < 3)
                {
                    Vector3 pt = (R.R01() < 0.6f) ? sats[R.rng.Next(4)] : new Vector3(R.RRange(-4f, 4f), 0f, R.RRange(-4f, 4f));
                    R.HostSpawnPickup(1, pt);
                }
            }
            if (R.clock >= crumbleT && crumbled < Segs)
            {
                // Steps come every R.dur * 0.42 / 12 seconds, 3.85 s at 110 s, with a 0.8 s floor;
                // twelve steps of two segments clear all 24, the last at about 102.9 s.
                crumbleT = R.clock + Mathf.Max(0.8f, R.dur * 0.42f / 12f);
                // Step s starts at segment s*5 mod 24 and also drops the opposite one 12 away;
                // steps 0..5 give pairs 0/12, 5/17, 10/22, 15/3, 20/8 and 1/13, and the twelve
                // pairs cover every segment once. If the start is already gone it probes forward.
                int a = (crumbled / 2) * 5 % Segs;
                int tries = 0;
                while (tries < Segs && segGone[a]) { a = (a + 1) % Segs; tries++; }
                if (!segGone[a]) R.Emit(64, (byte)a, 0, 0, 0, 0, 0);
                int b = (a + 12) % Segs;
                if (!segGone[b]) R.Emit(64, (byte)b, 0, 0, 0, 0, 0);
                crumbled += 2;
                // Event 18 is emitted once, on the first crumble step.
                if (crumbled == 2) R.Emit(18, 1, 0, 0, 0, 0, 0);
            }
        }

        public override void Apply(MgEv e)
        {
            // The range and segGone checks make duplicate or replayed events harmless, which
            // ReadSnap relies on.
            if (e.t == 64 && e.p < Segs && !segGone[e.p])
            {
                segGone[e.p] = true;
                segFall[e.p] = 0f;
                var tr = seg[e.p];
                if (tr != null)
                {
                    float mid = (e.p + 0.5f) / Segs * Mathf.PI * 2f;
                    Vector3 pos = tr.position + new Vector3(Mathf.Cos(mid), 0f, Mathf.Sin(mid)) * ((Inner + Outer) * 0.5f);
                    Fx.Burst(pos, VoxelFactory.Hex("e8e2d4"), 10, 5f, 0.18f, 0.6f, 14f, 0.6f);
                }
                Sfx.Play(Snd.Shatter, 0.45f, 0.8f);
                Fx.Shake(0.08f, 0.12f);
            }
        }

        /// <summary>
        /// Drops each gone segment 10 * t squared units: 10 after 1 s and 40 at 2 s, when it is
        /// hidden and then skipped.
        /// </summary>
        public override void Tick(float dt)
        {
            for (int k = 0; k < Segs; k++)
            {
                if (!segGone[k] || seg[k] == null || !seg[k].gameObject.activeSelf) continue;
                segFall[k] += dt;
                float yy = segFall[k];
                seg[k].localPosition = Vector3.down * (yy * yy * 10f);
                if (yy > 2f) seg[k].gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Bot brain. botT paces attacks and botT2 paces retargeting. safeR is the radius it tries
        /// to stay within: 6 if the segment at its angle is gone, else 9.7.
        /// </summary>
        public override void Bot(MgPlayer p, float dt, ref MgInput inp)
        {
            var def = Def(p);
            p.botT -= dt;
            p.botT2 -= dt;
            float d = new Vector2(p.pos.x, p.pos.z).magnitude;
            float safeR = segGone[SegAt(p.pos.x, p.pos.z)] ? Inner - 1f : Outer - 1.8f;
            // Beyond 12 units the bot is in the gap or on an island.
            bool onBridge = d > Outer + 0.5f;
            var tgt = R.Valid(p.botTarget) ? R.players[p.botTarget] : null;
            if (tgt == null || !tgt.Active || p.botT2 <= 0f)
            {
                tgt = R.NearestEnemy(p, 999f);
                p.botTarget = tgt != null ? tgt.idx : -1;
                p.botT2 = R.RRange(2f, 4f);
            }

            if (p.weapon != 1 && !onBridge)
            {
                foreach (var pk in R.pickups)
                {
                    // Each frame a pickup within 9 units is considered with chance 0.5 + 0.3 *
                    // skill. Low-skill bots only chase pickups inside the disk, and they jump and
                    // dash toward off-ring ones once within 1.2 of the edge.
                    if (!pk.live || (pk.pos - p.pos).sqrMagnitude >= 81f || R.R01() >= 0.5f + p.skill * 0.3f) continue;
                    if (pk.pos.magnitude < Inner || p.skill > 0.6f)
                    {
                        inp.move = R.Steer(p, pk.pos, 0.1f);
                        if ((pk.pos - p.pos).sqrMagnitude > 4f && new Vector2(pk.pos.x, pk.pos.z).magnitude > Outer)
                        {
                            inp.jumpDown = p.grounded && d > Outer - 1.2f;
                            inp.dash = inp.jumpDown;
                        }
                        return;
                    }
                }
            }

            // Off the ring the bot heads back to the centre, jumping and dashing on about half its
            // grounded frames.
            if (onBridge)
            {
                inp.move = R.Steer(p, Vector3.zero, 0.1f);
                inp.jumpDown = p.grounded && R.R01() < 0.5f;
                if (inp.jumpDown) inp.dash = true;
                return;
            }

            if (tgt == null) { inp.move = R.Steer(p, Vector3.zero, 0.6f); return; }
            var tp = new Vector3(tgt.pos.x, 0f, tgt.pos.z);
            Vector3 toward = tp.sqrMagnitude > 0.1f ? tp.normalized : Vector3.forward;
            // The stand point sits 1.1 units short of the target on the line from the centre, so
            // swings push the target outward; near the edge it is pulled 60% toward the centre.
            Vector3 stand = tp - toward * 1.1f;
            if (d > safeR) stand = Vector3.Lerp(stand, Vector3.zero, 0.6f);
            inp.move = R.Steer(p, stand, 0.2f);

            Vector3 to = tgt.pos - p.pos; to.y = 0f;
            float dist = to.magnitude;
            // Aim wobbles by up to 14 * (1 - skill) degrees, for example plus or minus 7 at skill
            // 0.5, and none at skill 1.
            float missOff = (1f - p.skill) * 14f * Mathf.Sin(Time.time * 2.7f + p.idx);
            inp.aim = p.pos + Quaternion.Euler(0f, missOff, 0f) * to;
            inp.hasAim = true;
            if (dist < def.range + 0.4f && p.botT <= 0f)
            {
                // A 50% chance of the Thunder Punch against targets above 55%.
                if (p.weapon != 1 && tgt.hp > 55f && p.skillCd <= 0f && R.R01() < 0.5f)
                {
                    inp.skillDown = true;
                    inp.skill = true;
                }
                else { inp.attack = true; inp.attackDown = true; }
                // The next attack waits cd times a random factor from 1 up to 1.9 - 0.8 * skill,
                // so 1 to 1.1 at skill 1 and 1 to 1.9 at skill 0.
                p.botT = def.cd * R.RRange(1f, 1.9f - p.skill * 0.8f);
            }
            // Dashes in only from 3 to 7 units away and well inside safeR, at about 1.2 * skill
            // times per second.
            if (dist > 3f && dist < 7f && p.dashCd <= 0f && d < safeR - 1f && R.R01() < dt * 1.2f * p.skill) inp.dash = true;
        }

        /// <summary>
        /// White to yellow over 0 to 50%, yellow to red over 50 to 120%, then solid red; 85% is
        /// halfway between yellow and red.
        /// </summary>
        static Color PctColor(float pct)
        {
            if (pct < 50f) return Color.Lerp(Color.white, VoxelFactory.Hex("ffd04a"), pct / 50f);
            if (pct < 120f) return Color.Lerp(VoxelFactory.Hex("ffd04a"), VoxelFactory.Hex("ff5a3a"), (pct - 50f) / 70f);
            return VoxelFactory.Hex("ff3a3a");
        }

        public override void DrawTag(MgPlayer p, float x, float y)
        {
            if (p.down || !p.alive) return;
            Gui.Text(new Rect(x - 50f, y - 52f, 100f, 28f), Mathf.RoundToInt(p.hp) + "%", 20, PctColor(p.hp), TextAnchor.MiddleCenter, 2);
            // Life pips sit 10 units apart around the tag; with three lives they start at x - 14,
            // x - 4 and x + 6.
            for (int k = 0; k < p.lives; k++)
                Gui.RoundRect(new Rect(x - 14f + k * 10 - (p.lives - 1) * 5 + 10f, y + 2f, 7f, 7f), VoxelFactory.Hex("ff5a7a"), 3f);
        }

        public override void DrawHud()
        {
            int n = R.players.Count;
            // Panels are at most 170 wide, share the screen width minus 80, and are centred as a
            // row.
            float each = Mathf.Min(170f, (Gui.W - 80f) / Mathf.Max(1, n));
            float x0 = Gui.W * 0.5f - each * n * 0.5f;
            for (int k = 0; k < n; k++)
            {
                var p = R.players[k];
                Rect rb = new Rect(x0 + k * each + 4f, Gui.H - 96f, each - 8f, 80f);
                Gui.RoundRect(rb, new Color(0.03f, 0.04f, 0.08f, p.alive ? 0.7f : 0.35f), 12f);
                Gui.RoundFrame(rb, p.color, R.IsMe(p) ? 2f : 1f, 12f);
                Loc.Suspend = true;
                Gui.TextFit(new Rect(rb.x + 8f, rb.y + 4f, rb.width - 16f, 20f), p.name, 13, p.color, TextAnchor.MiddleCenter, 1);
                Loc.Suspend = false;
                if (!p.alive) Gui.Text(new Rect(rb.x, rb.y + 26f, rb.width, 40f), "FORA", 22, new Color(1f, 1f, 1f, 0.4f), TextAnchor.MiddleCenter, 1);
                else
                {
                    Gui.Text(new Rect(rb.x, rb.y + 22f, rb.width, 36f), Mathf.RoundToInt(p.hp) + "%", 28, PctColor(p.hp), TextAnchor.MiddleCenter, 2);
                    // Pips are 16 apart and centred; with three lives their offsets from the panel
                    // centre are -21, -5 and 11.
                    for (int kk = 0; kk < p.lives; kk++)
                        Gui.RoundRect(new Rect(rb.x + rb.width * 0.5f - p.lives * 8 + kk * 16 + 3f, rb.yMax - 16f, 10f, 10f), VoxelFactory.Hex("ff5a7a"), 5f);
                    if (p.weapon == 1) Gui.Text(new Rect(rb.xMax - 40f, rb.y + 26f, 34f, 20f), "x" + p.ammo, 13, MgWeapons.Hammer.color, TextAnchor.MiddleRight, 1);
                }
            }
        }

        /// <summary>
        /// Packs the 24 gone flags into one int, then writes one clamped ammo byte per player;
        /// ReadSnap must read the same fields in the same player order.
        /// </summary>
        public override void WriteSnap(BinaryWriter w)
        {
            int mask = 0;
            for (int k = 0; k < Segs; k++) if (segGone[k]) mask |= 1 << k;
            w.Write(mask);
            foreach (var p in R.players) w.Write((byte)Mathf.Clamp(p.ammo, 0, 255));
        }

        public override void ReadSnap(BinaryReader r)
        {
            int mask = r.ReadInt32();
            // Only newly gone segments go through Apply, so their effects play and the fall starts
            // from there.
            for (int k = 0; k < Segs; k++)
                if ((mask & (1 << k)) != 0 && !segGone[k]) Apply(new MgEv { t = 64, p = (byte)k });
            foreach (var p in R.players) p.ammo = r.ReadByte();
        }
    }
}
