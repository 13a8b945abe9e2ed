/*
 * Runs the living side of the voxel world around the player each frame. SvApplyWeather maps the
 * weather code and biome onto the Background sky, fog and particles, and applies weather damage.
 * SvManageMobs and SvManageAnimals despawn far creatures and spawn new ones in a ring around the
 * player. Spawned mobs go into svMobs, fighters and dungeonMonsters, and those near spawn also go
 * into svCalmMobs, which SvCalmTick later prunes. Online, only the player picked by SvLeadsHere
 * spawns mobs for an area. SvOnKill, SvOnDeath, SvRespawn and SvSleep handle loot, death
 * penalties, respawning and resting, and SvClearLife wipes this state.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.InputSystem;

namespace SelvaNex
{
    /// <summary>
    /// The world mode: you live in the voxel world, with its weather, wild mobs
    /// and animals around you, loot from what you kill, and a respawn at your bed.
    /// </summary>
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>
        /// Pushes the weather state into bg on every call, but SetDebugWeather and ForceWeather run
        /// only when the wanted debug weather changes. The scalar region values and the sky mood
        /// are rewritten every time.
        /// </summary>
        void SvApplyWeather(Background bg, byte bio, bool under, float night, Vector3 pp)
        {
            if (bg == null) return;
            bg.noRain = false;
            bg.underground = under;
            bg.dryK = SvBiome.Hot(bio) ? 1f : 0f;
            // svWeather 1 and 6 both map to debug weather 1, 2 maps to 2, 3 maps to 3, and any
            // other code maps to 0. So weather 6 shows the base effect of 1, and its own sky and
            // motes are added further down.
            int want = svWeather == 1 || svWeather == 6 ? 1
                : svWeather == 2 ? 2 : svWeather == 3 ? 3 : 0;
            if (bg.debugWeather != want)
            {
                bg.SetDebugWeather(want);
                // Only debug weather 1 and 2 force weather on, with the second flag true just for
                // 2. Debug weather 0 and 3 force it off.
                if (want == 1 || want == 2) bg.ForceWeather(true, want == 2);
                else bg.ForceWeather(false, false);
                // Storing the applied value makes the check above skip the next frames until
                // svWeather changes again.
                bg.debugWeather = want;
            }
            // Snow is full in weather 3, a quarter in cold biomes otherwise, and zero elsewhere.
            // Dust is full in weather 4, 0.45 in weather 5, and zero otherwise.
            bg.regionSnow = svWeather == 3 ? 1f : SvBiome.Cold(bio) ? 0.25f : 0f;
            bg.regionDust = svWeather == 4 ? 1f : svWeather == 5 ? 0.45f : 0f;
            bg.regionCold = SvBiome.Cold(bio) ? 1f : 0f;
            bg.regionSwamp = bio == 7 ? 1f : 0f;
            // sky mood per biome
            Color top, mid;
            float haze = 0f;
            // Picks the biome's base sky. haze stays 0 unless a case sets it.
            switch (bio)
            {
                case 11:
                    top = new Color(0.32f, 0.16f, 0.46f); mid = new Color(0.5f, 0.3f, 0.7f); haze = 0.35f; break;
                case 5: case 6: // desert / sand sea
                    top = new Color(0.92f, 0.78f, 0.58f); mid = new Color(0.95f, 0.75f, 0.5f); break;
                case 4: case 10:
                    top = new Color(0.82f, 0.88f, 0.96f); mid = new Color(0.7f, 0.82f, 1f); break;
                case 7:
                    top = new Color(0.5f, 0.58f, 0.42f); mid = new Color(0.55f, 0.65f, 0.5f); haze = 0.15f; break;
                case 8:
                    top = new Color(0.55f, 0.75f, 0.55f); mid = new Color(0.55f, 0.8f, 0.6f); break;
                default:
                    top = new Color(0.68f, 0.82f, 0.95f); mid = new Color(0.55f, 0.72f, 1f); break;
            }
            // These weather overrides come after the biome switch, so they win over it. They
            // change only top and haze, and mid keeps the biome colour.
            if (svWeather == 4) { top = new Color(0.86f, 0.66f, 0.42f); haze = 0.4f; }
            if (svWeather == 3) { top = new Color(0.9f, 0.94f, 1f); haze = 0.3f; }
            if (svWeather == 6) { top = new Color(0.36f, 0.12f, 0.5f); haze = 0.6f; }
            bg.SetMood(top, mid, haze);
            // The fog colour is set only underground, and above ground it is reset to default.
            bg.underFog = under ? (bio == 11
                ? new Color(0.18f, 0.08f, 0.26f, 1f) : new Color(0.06f, 0.07f, 0.09f, 1f)) : default;
            // weather motes near the player, in the open
            if (svWeather == 4 && !under && UnityEngine.Random.value < Time.deltaTime * 30f)
            {
                // The chance per frame is deltaTime times 30, so about 30 motes spawn per second
                // at any frame rate. At 60 fps that is a 0.5 chance each frame. Motes start mostly
                // on the negative x side and move +x at 10 to 16, so they sweep past the player.
                Color dc = UnityEngine.Random.value < 0.5f ? VoxelFactory.Hex("e8c49a") : VoxelFactory.Hex("c98a5a");
                using (NetSync.Local())
                    Fx.Mote(pp + new Vector3(UnityEngine.Random.Range(-20f, 4f), UnityEngine.Random.Range(0.5f, 6f),
                        UnityEngine.Random.Range(-16f, 16f)),
                        new Vector3(UnityEngine.Random.Range(10f, 16f), 0.2f, UnityEngine.Random.Range(-1f, 1f)),
                        new Color(dc.r, dc.g, dc.b, 0.8f), new Color(dc.r, dc.g, dc.b, 0f),
                        UnityEngine.Random.Range(0.12f, 0.3f), 2.5f, 0f);
            }
            // About 20 motes per second start 12 above the player within 14 on x and z, and fall
            // straight down.
            if (svWeather == 6 && !under && UnityEngine.Random.value < Time.deltaTime * 20f)
                using (NetSync.Local())
                    Fx.Mote(pp + new Vector3(UnityEngine.Random.Range(-14f, 14f), 12f, UnityEngine.Random.Range(-14f, 14f)),
                        new Vector3(0f, -16f, 0f), new Color(0.75f, 0.35f, 1f, 0.9f), new Color(0.5f, 0.2f, 0.9f, 0f),
                        0.08f, 1.2f, 0f);
            // rare thunder strike in a storm
            if (player.IsAlive && !dead)
            {
                // Computed once and shared by the bolt check and the burn check below.
                bool cov = SvCovered(pp);
                if (svWeather == 2 && !under)
                {
                    // svBoltT counts down only while weather 2 holds above ground. On expiry it
                    // resets to 5 to 11 seconds, whether or not the strike finds ground.
                    svBoltT -= Time.deltaTime;
                    if (svBoltT <= 0f)
                    {
                        svBoltT = UnityEngine.Random.Range(5f, 11f);
                        // A strike lands within 22 on x and z. In the open, a quarter of strikes
                        // are moved to within 2.5 of the player.
                        Vector3 strike = pp + new Vector3(UnityEngine.Random.Range(-22f, 22f), 0f,
                            UnityEngine.Random.Range(-22f, 22f));
                        // occasionally a direct hit if you're in the open
                        if (UnityEngine.Random.value < 0.25f && !cov)
                            strike = pp + new Vector3(UnityEngine.Random.Range(-2.5f, 2.5f), 0f,
                                UnityEngine.Random.Range(-2.5f, 2.5f));
                        Vector3Int b = SvBlockOf(strike);
                        // Snaps the strike to the highest solid block in its column. A negative
                        // result means no ground was found, so the strike is dropped.
                        int topY = SvTopSolid(b.x, b.z, 127);
                        if (topY >= 0)
                        {
                            // World height is svOrigin.y plus the block index, plus 1 to stand on
                            // top of the block.
                            Vector3 gp = new Vector3(strike.x, svOrigin.y + topY + 1f, strike.z);
                            Fx.Lightning(gp + Vector3.up * 40f, gp, Storm.BoltColor, 0.35f, 12, 0.3f);
                            Fx.Flash(new Color(0.9f, 0.95f, 1f), 0.25f);
                            Sfx.Play(Snd.Thunder, 0.9f, UnityEngine.Random.Range(0.85f, 1.1f));
                            Fx.Ring(gp, 0.4f, Storm.BoltColor, 26, 6f, 0.2f, 0.25f, 0.5f);
                            if (!cov)
                            {
                                Vector3 flat = Combat.Flat(gp - pp);
                                // Damage lands only within 3.5 horizontally and 4 vertically, for
                                // 30% of max hp, with knockback pointing away from the strike. A
                                // covered player still sees and hears the bolt but takes no
                                // damage.
                                if (flat.magnitude < 3.5f && Mathf.Abs(gp.y - pp.y) < 4f)
                                {
                                    player.TakeHit(new HitInfo { damage = player.maxHp * 0.3f,
                                        knockback = Combat.Flat(pp - gp).normalized * 8f, launch = 6f, stun = 0.6f,
                                        heavy = true, fxColor = Storm.BoltColor });
                                    Fx.Shake(0.6f, 0.4f);
                                }
                            }
                        }
                    }
                }
                // corruption rain burns if you're exposed in the open
                if (svWeather == 6 && !under && !cov
                    && UnityEngine.Random.value < Time.deltaTime * 0.5f)
                {
                    // The chance per frame is deltaTime times 0.5, about one hit every two
                    // seconds. At 4% of max hp per hit, that averages about 2% per second while
                    // exposed.
                    player.TakeHit(new HitInfo { damage = player.maxHp * 0.04f, fxColor = new Color(0.7f, 0.3f, 1f) });
                    if (Time.time > svHurtMsgT)
                    {
                        // Throttles the warning to once every 8 seconds through svHurtMsgT.
                        svHurtMsgT = Time.time + 8f;
                        Fx.Text("a chuva corrompida queima: fique coberto", pp + Vector3.up * 2.6f,
                            new Color(0.85f, 0.55f, 1f), 0.7f, 1.8f);
                    }
                }
            }
        }

        /// <summary>
        /// Scans the player's column upward from two blocks above the player's block, for up to 28
        /// blocks, stopping below 128. For block y 60 it checks 62 to 89, and for y 110 it checks
        /// 112 to 127. The first solid block counts as cover, and value 255 is skipped before
        /// SvB.Solid is asked.
        /// </summary>
        bool SvCovered(Vector3 pp)
        {
            Vector3Int b = SvBlockOf(pp);
            for (int dy = b.y + 2; dy < Mathf.Min(128, b.y + 30); dy++)
            {
                byte c = SvGet(b.x, dy, b.z);
                if (c != 255 && SvB.Solid(c)) return true;
            }
            return false;
        }

        void SvClearLife()
        {
            // Releases ownership of each tracked mob before both mob lists are emptied.
            foreach (Fighter m in svMobs)
                if (m != null) ForgetOwnedMob(m);
            svMobs.Clear(); svCalmMobs.Clear();
            SvClearAnimals();
            ClearSpellFx();
            svWeather = 0; svWeatherName = "";
            Background bg = Background.I;
            // Debug weather -1 and zeroed region values undo what SvApplyWeather set.
            if (bg != null) { bg.SetDebugWeather(-1); bg.regionSnow = 0f; bg.regionDust = 0f; bg.dryK = 0f; }
        }

        // --- spawning around the player, arena-living style --------------------

        float SvHomeK(Vector3 p)
        {
            // Returns 1 within 70 of spawn horizontally, falling linearly to 0 at 380. At a
            // distance of 225 it gives 1 - 155/310 = 0.5.
            return 1f - Mathf.Clamp01((Combat.Flat(p - svSpawn).magnitude - 70f) / 310f);
        }

        void SvCalmTick()
        {
            // Makes calm mobs give up a target once it moves beyond max(3.5, aggro × 0.42), unless
            // they were hurt in the last 8 seconds. Aggro 10 gives 4.2 and aggro 5 gives 3.5.
            if (svCalmMobs.Count == 0) return;
            svCalmTmp.Clear();
            foreach (Fighter m in svCalmMobs)
            {
                // Null or dead mobs are collected first and removed after the loop, because
                // removing them inside the foreach would break the iteration.
                if (m == null || !m.IsAlive) { svCalmTmp.Add(m); continue; }
                var br = m.brain as MonsterBrain;
                // Mobs without a brain, target or def stay in the set untouched.
                if (br == null || br.target == null || m.monsterDef == null) continue;
                if (Time.time - m.lastHurtTime < 8f) continue; // still angry at you
                float lose = Mathf.Max(3.5f, m.monsterDef.aggro * 0.42f);
                if (Combat.Flat(br.target.transform.position - m.transform.position).magnitude > lose)
                    br.target = null;
            }
            foreach (Fighter f in svCalmTmp) svCalmMobs.Remove(f);
        }

        static MonsterDef SvDef(string name)
        {
            // The static lookup is built once, on the first call, from every named def that
            // carries none of the excluded flags and has a negative colossus value. The first def
            // with a given name wins.
            if (svDefByName == null)
            {
                svDefByName = new Dictionary<string, MonsterDef>();
                foreach (MonsterDef d in MonsterDefs.All)
                    if (d != null && !string.IsNullOrEmpty(d.name) && !d.boss && !d.raid && !d.fun
                        && !d.abyss && !d.sea && !d.giant && !d.elite && !d.dungeonBoss && !d.dungeonElite
                        && d.colossus < 0 && !d.corruptBoss && !svDefByName.ContainsKey(d.name))
                        svDefByName[d.name] = d;
            }
            // Unknown or excluded names return null, and the spawner skips those.
            svDefByName.TryGetValue(name, out MonsterDef def);
            return def;
        }

        bool SvLeadsHere(Vector3 pp)
        {
            // The conductor ranks -1, ahead of everyone. Roster members rank by their index, and
            // anyone absent ranks 999.
            int Rank(uint id) { if (id == svConductor) return -1; int i = svRoster.IndexOf(id); return i >= 0 ? i : 999; }
            // With no connection the local player always leads.
            if (!WorldNet.Online || WorldNet.I == null) return true; // solo: you run the world
            int mine = Rank(WorldNet.I.MyId);
            foreach (Fighter f in fighters)
            {
                if (f == null || !f.remotePlayer || !f.IsAlive) continue;
                if ((f.transform.position - pp).sqrMagnitude > 80f * 80f) continue;
                // Any living remote player within 80 who ranks lower takes over spawning here.
                if (Rank(f.netId) < mine) return false;
            }
            return true;
        }

        void SvManageMobs(Vector3 pp, byte bio, float night, bool under)
        {
            // Drops entries whose objects were destroyed elsewhere.
            svMobs.RemoveAll(m => m == null);
            // despawn / aggro-loss (the chunk the mob stood in may be gone;
            // other players can keep them alive near their own area)
            for (int i = svMobs.Count - 1; i >= 0; i--)
            {
                Fighter m = svMobs[i];
                Vector3 mp = m.transform.position;
                bool near = (mp - pp).sqrMagnitude < 75f * 75f;
                // A mob stays if it is within 75 of the local player or of any remote player.
                if (!near) { foreach (var f in fighters) { if (f != null && f.remotePlayer && ((f.transform.position - mp).sqrMagnitude < 75f * 75f)) { near = true; break; } } }
                if (!near || !m.IsAlive)
                {
                    // A mob killed within the last 2 seconds is kept for now. A far mob, or one
                    // dead longer, is removed from every list it was added to and destroyed.
                    if (m.IsAlive == false && Time.time - m.lastHurtTime < 2f) { } // killed moments ago
                    else { ForgetOwnedMob(m); fighters.Remove(m); dungeonMonsters.Remove(m);
                           if (m == boss) boss = null; Destroy(m.gameObject); svMobs.RemoveAt(i); }
                }
            }
            // Natural spawning is run by one player per area: the conductor, or
            // else the lowest-ranked player among those nearby.
            if (!SvLeadsHere(pp)) return;
            // Only living mobs within 60 count toward the cap.
            int count = 0;
            foreach (Fighter f in svMobs)
                if (f != null && f.IsAlive && (f.transform.position - pp).sqrMagnitude < 60f * 60f) count++;
            bool hostileNight = night > 0.55f && !under;
            // The base cap is 9 underground, 14 on a surface night with night above 0.55, and 7
            // otherwise, plus 2 for weather 2 or 6.
            int max = (under ? 9 : hostileNight ? 14 : 7) + (svWeather == 2 || svWeather == 6 ? 2 : 0); // storms and corruption rain stir the wild
            float hk0 = SvHomeK(pp);
            // Near home the cap shrinks toward 40% (55% on hostile nights), with a floor of 3, or
            // 2 for daytime surface at home. At spawn by day: round(7 × 0.4) = 3. On a night at
            // spawn: round(14 × 0.55) = 8.
            max = Mathf.Max(hk0 > 0.9f && !hostileNight && !under ? 2 : 3,
                Mathf.RoundToInt(max * Mathf.Lerp(1f, hostileNight ? 0.55f : 0.4f, hk0)));
            if (count >= max) return;
            // Up to six random sites 24 to 44 away are tried. The first valid one spawns one pack
            // and returns, so each call adds at most one pack.
            for (int t = 0; t < 6; t++)
            {
                float ang = UnityEngine.Random.value * Mathf.PI * 2f;
                float rad = UnityEngine.Random.Range(24f, 44f);
                Vector3 far = pp + new Vector3(Mathf.Cos(ang) * rad, 0f, Mathf.Sin(ang) * rad);
                Vector3Int b = SvBlockOf(far);
                var ch = SvChunkAt(b.x, b.z);
                // The site's chunk must be loaded with its column data.
                if (ch == null || !ch.hasCol) continue;
                // Underground, a floor is searched below a point 4 above the player's block.
                // Otherwise the column's top solid block is used.
                int topY = under ? SvFloorBelow(b.x, SvBlockOf(pp).y + 4, b.z, 14)
                                 : SvTopSolid(b.x, b.z, 127);
                if (topY < 0) continue;
                byte floor = SvGet(b.x, topY, b.z);
                // Floor values 8 and 7, leaves and station blocks reject the site, as does value 8
                // just above it.
                if (floor == 8 || floor == 7 || SvB.D[floor].leaves || SvB.D[floor].station) continue;
                if (SvGet(b.x, topY + 1, b.z) == 8) continue;
                Vector3 wpos = SvWorldOf(b.x, topY + 1, b.z) + new Vector3(0.5f, 0.1f, 0.5f);
                // Checks lights in every loaded chunk.
                if (SvLitNear(wpos, 9f)) continue; // campfire / torch keeps the wild away
                // The site counts as a cave underground, or when its floor is more than 6 below
                // the generated column height.
                bool cave = under || topY < svGen.Column(b.x, b.z).h - 6; // walled in on top
                byte biome = svGen.BiomeAt(b.x, b.z);
                Vector3 hereV = Combat.Flat(wpos - svSpawn);
                float dist = hereV.magnitude;
                float distK = Mathf.Clamp01(dist / 650f);
                float homeK = SvHomeK(wpos);
                // The pool is chosen in order: cave pool, then the night pool on 55% of
                // hostile-night rolls, then the safe pool near home, then the biome pool, with the
                // biome index clamped into the array.
                string[] pool = cave ? SvCaveMobs
                    : hostileNight && UnityEngine.Random.value < 0.55f ? SvNightMobs
                    : homeK > 0.5f ? SvSafeMobs
                    : SvBiomeMobs[Mathf.Clamp((int)biome, 0, SvBiomeMobs.Length - 1)];
                // Caves near home with a floor above 26 use the softer cave pool instead.
                if (cave && homeK > 0.5f && topY > 26) pool = SvSafeCaveMobs;
                MonsterDef def = SvDef(pool[UnityEngine.Random.Range(0, pool.Length)]);
                if (def == null) continue;
                int depth = Mathf.Max(0, 40 - topY);
                // The base level goes from 1 at spawn to the biome's level at 650 away.
                int basic = Mathf.RoundToInt(Mathf.Lerp(1f, SvBiomeLv[Mathf.Clamp((int)biome, 0, SvBiomeLv.Length - 1)],
                    distK));
                // Caves set a minimum from depth. A floor at 16 gives depth 24, so (3 + 8) × 0.75
                // at 325 away, which rounds to 8.
                if (cave) basic = Mathf.Max(basic, Mathf.RoundToInt((3 + depth / 3f) * Mathf.Lerp(0.5f, 1f, distK)));
                // Past 650 the level rises by one per 260, so 1170 away adds 2.
                basic += Mathf.Max(0, Mathf.RoundToInt((dist - 650f) / 260f)); // gear per ~260m out
                if (hostileNight) basic += homeK > 0.5f ? 1 : 2; // teeth when the wild comes alive
                // near home the wild is softer: less health and damage
                float hpMul = Mathf.Lerp(0.7f, 1f, distK);     // -30% health, homeward
                float dmgMul = Mathf.Lerp(0.5f, 1f, distK);    // -50% damage, homeward
                // fa grows from 1 at 900 away to 1.35 at 2500 and beyond. Biome 11 and deep caves
                // each multiply it by 1.2, so both together at the far limit give 1.35 × 1.2 × 1.2
                // ≈ 1.94.
                float fa = 1f + Mathf.Clamp01((dist - 900f) / 1600f) * 0.35f;
                if (biome == 11) fa *= 1.2f;
                if (cave && topY < 22) fa *= 1.2f; // the deep caves bite harder
                hpMul *= fa; dmgMul *= fa;
                // The def's pack range is clamped to 1 to 3, or 1 to 2 near home.
                int pack = Mathf.Clamp(UnityEngine.Random.Range(def.packMin, def.packMax + 1), 1, homeK > 0.5f ? 2 : 3);
                for (int s = 0; s < pack; s++)
                {
                    // The first mob stands on the site, and the rest scatter within 2.5 and start
                    // 0.5 higher.
                    Vector3 off = s == 0 ? Vector3.zero : new Vector3(UnityEngine.Random.Range(-2.5f, 2.5f), 0.5f, UnityEngine.Random.Range(-2.5f, 2.5f));
                    // Each mob's level is the base level plus -1, 0 or 1, clamped to 1 to 60.
                    Fighter spawned = SvSpawnMob(def, Mathf.Clamp(basic + UnityEngine.Random.Range(-1, 2), 1, 60), wpos + off);
                    if (spawned == null) continue;
                    // The multipliers apply after InitMonster set the stats, and hp is refilled to
                    // the scaled maximum.
                    spawned.maxHp *= hpMul; spawned.hp = spawned.maxHp;
                    spawned.damageMult *= dmgMul;
                    // homeK above 0.35 means within about 271 of spawn.
                    if (homeK > 0.35f) svCalmMobs.Add(spawned); // your land is quiet: they only answer threats
                }
                return;
            }
        }

        bool SvLitNear(Vector3 p, float r)
        {
            foreach (var c in svChunks.Values)
            {
                if (c.lights.Count == 0) continue;
                // Lights are stored relative to svOrigin, so they are shifted to world space
                // before the distance test.
                foreach (var l in c.lights) if ((l + svOrigin - p).sqrMagnitude < r * r) return true;
            }
            return false;
        }

        Fighter SvSpawnMob(MonsterDef def, int level, Vector3 pos)
        {
            // Without svRoot nothing spawns, and callers skip the null.
            if (svRoot == null) return null;
            GameObject go = new GameObject(def.name);
            go.transform.SetParent(svRoot, true);
            go.transform.position = pos;
            Fighter f = go.AddComponent<Fighter>();
            // The brain is anchored at the spawn position, with 10 extra leash.
            MonsterBrain brain = new MonsterBrain(def, pos);
            brain.leashBonus = 10f;
            f.InitMonster(def, level, brain);
            float a = UnityEngine.Random.value * Mathf.PI * 2f;
            f.facing = new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a));
            // These three lists and the owned-mob registration are what SvManageMobs undoes on
            // despawn.
            fighters.Add(f);
            dungeonMonsters.Add(f);
            svMobs.Add(f);
            RegisterOwnedMob(f, -1);
            go.AddComponent<WarpPop>().Restart(0.4f);
            return f;
        }

        void SvOnKill(MonsterDef d, int level, bool isBoss, Vector3 pos)
        {
            if (d == null) return;
            SvP.kills++;
            // XP is 10 + 4 × level, plus 120 for a boss, so a level 5 boss gives 150.
            SvGainXp(10 + level * 4 + (isBoss ? 120 : 0), "Combate");
            System.Random rr = svRng;
            Vector3 dp = pos + Vector3.up * 0.8f;
            // Each model rolls its own drops through Drop, and unlisted models use the default
            // pair.
            switch (d.model)
            {
                case MModel.Wolf: Drop(141, 0.7f, 1); Drop(142, 0.5f, 1); Drop(160, 0.5f, 1); break;
                case MModel.Boar: Drop(160, 1f, 2); Drop(141, 0.6f, 1); break;
                case MModel.Spider: Drop(143, 0.7f, 1); Drop(129, 0.6f, 2); break;
                case MModel.Skeleton: case MModel.Bones: Drop(142, 0.9f, 2); Drop(128, 0.4f, 1); break;
                case MModel.Goblin: case MModel.Orc: Drop(130, 0.5f, 2); Drop(137, 0.25f, 1); Drop(141, 0.3f, 1); break;
                case MModel.Corrupted: case MModel.Imp: Drop(136, 0.5f, 1); Drop(145, 0.15f, 1); break;
                case MModel.Yeti: Drop(68, 0.8f, 2); Drop(160, 0.6f, 1); break;
                case MModel.Golem: Drop(62, 1f, 3); Drop(132, 0.5f, 1); Drop(135, 0.2f, 1); break;
                case MModel.IceSpirit: case MModel.Puff: Drop(135, 0.3f, 1); Drop(6, 0.6f, 2); break;
                case MModel.Frog: Drop(160, 0.7f, 1); break;
                case MModel.Mushroom: Drop(166, 0.9f, 2); Drop(112, 0.3f, 1); break;
                case MModel.Scorpion: case MModel.Crab: Drop(160, 0.5f, 1); Drop(142, 0.4f, 1); break;
                case MModel.Treant: case MModel.Cactus: case MModel.Plant: Drop(26, 0.8f, 2); Drop(164, 0.5f, 2); break;
                case MModel.Undead: Drop(142, 0.6f, 1); Drop(160, 0.3f, 1); break;
                case MModel.Mimic: Drop(140, 0.8f, 2); Drop(135, 0.5f, 2); break;
                default: Drop(142, 0.3f, 1); Drop(129, 0.4f, 1); break;
            }
            // This extra drop has a 5% chance plus 0.2% per level, so 9% at level 20.
            if (rr.NextDouble() < 0.05 + level * 0.002) SvSpawnDrop(dp, 135, 1, false);

            // Rolls the chance on svRng and drops 1 to max inclusive at dp, 0.8 above the kill. rr
            // and dp are assigned before the switch calls this.
            void Drop(byte item, float chance, int max)
            {
                if (rr.NextDouble() < chance)
                    SvSpawnDrop(dp, item, rr.Next(1, max + 1), false);
            }
        }

        void SvOnDeath()
        {
            // Takes away a tenth of the XP needed for the next level, never going below 0.
            SvP.xp = Mathf.Max(0, SvP.xp - SvXpToNext(SvP.level) / 10);
            // Hunger halves but is raised to at least 30, so 20 becomes 30 and 80 becomes 40.
            svHunger = Mathf.Max(svHunger * 0.5f, 30f);
            svWarmth = 50f;
            SvStopMine();
            if (svDiving) SvEndDive(false);
            svAir = 1f;
        }

        void SvRespawn()
        {
            dead = false;
            canBeRevived = false;
            // The old player object is destroyed, and SpawnPlayer below makes a new one.
            if (player != null) { fighters.Remove(player); Destroy(player.gameObject); }
            // Held-item caches are reset before SvEquipHeld re-equips.
            svHeld = null; svHeldShown = int.MinValue; svLastHeld = int.MinValue;
            Vector3 at = svInv != null && svInv.hasBed
                ? new Vector3(svInv.bx, svInv.by, svInv.bz)
                : svSpawn;
            if (svInv != null && svInv.hasBed)
            {
                // Reads the block 0.6 below the stored bed point. Any value other than 255 or 83
                // means the bed is gone, so hasBed is cleared and the player returns to spawn.
                Vector3Int bb = SvBlockOf(at + Vector3.down * 0.6f);
                byte kind = SvGet(bb.x, bb.y, bb.z);
                if (kind != 255 && kind != 83)
                {
                    svInv.hasBed = false;
                    at = svSpawn;
                    Toast("Sua cama sumiu", "voltando para o começo do mundo",
                        new Color(1f, 0.6f, 0.4f));
                }
            }
            SpawnPlayer(at);
            curZone = (Zone)255;
            if (CameraRig.I != null)
            {
                CameraRig.I.follow = player.transform;
                CameraRig.I.SnapTo(player.transform.position + Vector3.up, CameraRig.I.followDist);
            }
            SvEquipHeld(true);
            ApplyStats(true);
            // If the destination area isn't ready, svLoading is set and its timer restarts.
            svLoading = !SvReadyAt(at);
            svLoadT = 0f;
            WarpIn(at, SvCol);
            Fx.Banner("DE VOLTA", svInv != null && svInv.hasBed ? "na sua cama" : "no começo do mundo",
                SvCol, 2.2f);
            // Saves right away, so a cleared bed flag persists.
            WorldSave.Save();
        }

        void SvSleep()
        {
            Background bg = Background.I;
            float night = bg != null ? bg.Night : 0f;
            // Resting always heals 35% of max hp and keeps warmth at 45 or more.
            if (player != null) player.Heal(player.maxHp * 0.35f, true);
            svWarmth = Mathf.Max(svWarmth, 45f);
            // online the night is shared by everyone: only solo sleep skips it
            if (night > 0.5f && (!WorldNet.Online || WorldNet.I == null) && bg != null)
            {
                bg.SetDebugTime(0.27f);
                Fx.Flash(Color.black, 1f);
                svHunger = Mathf.Max(0f, svHunger - 15f);
                Fx.Banner("BOM DIA!", "você dormiu até o amanhecer", SvGold, 2.4f);
            }
            else Fx.Text(night > 0.5f ? "descansou um pouco (a noite é a mesma para todos online)" : "descansou um pouco",
                player.transform.position + Vector3.up * 2.4f, SvCol, 0.7f, 1.6f);
            Sfx.Play(Snd.Heal, 0.6f, 0.9f);
        }

        // --- animals ----------------------------------------------------------

        void SvClearAnimals()
        {
            // Destroys each animal's object, then empties the list.
            foreach (var a in svAnimals)
                if (a != null && a.t != null) Destroy(a.t.gameObject);
            svAnimals.Clear();
        }

        void SvManageAnimals(Vector3 pp, byte bio, bool under)
        {
            // Animals beyond 80, or whose transform is gone, are removed, walking backwards for
            // RemoveAt.
            for (int i = svAnimals.Count - 1; i >= 0; i--)
            {
                var a = svAnimals[i];
                if (a.t != null && (a.t.position - pp).sqrMagnitude <= 80f * 80f) continue;
                if (a.t != null) Destroy(a.t.gameObject);
                svAnimals.RemoveAt(i);
            }
            // Nothing spawns underground or with 8 animals. After that, half of the calls do
            // nothing.
            if (under || svAnimals.Count >= 8) return;
            if (UnityEngine.Random.value > 0.5f) return;
            float ang = UnityEngine.Random.value * Mathf.PI * 2f;
            float rad = UnityEngine.Random.Range(22f, 46f);
            Vector3 far = pp + new Vector3(Mathf.Cos(ang) * rad, 0f, Mathf.Sin(ang) * rad);
            Vector3Int b = SvBlockOf(far);
            var chk = SvChunkAt(b.x, b.z);
            if (chk == null || !chk.hasCol) return;
            int topY = SvTopSolid(b.x, b.z, 127);
            // The surface must be at height 40 or above, on a grass top or floor value 6 or 4.
            if (topY < 40) return;
            byte floor = SvGet(b.x, topY, b.z);
            if (!SvB.IsGrassTop(floor) && floor != 6 && floor != 4) return;
            byte biome = svGen.BiomeAt(b.x, b.z);
            int kind;
            switch (biome)
            {
                // Biome 2 rolls twice: 40% give kind 2, 36% kind 3 and 24% kind 1.
                case 2: kind = UnityEngine.Random.value < 0.4f ? 2 : UnityEngine.Random.value < 0.6f ? 3 : 1; break;
                case 3: kind = UnityEngine.Random.value < 0.55f ? 0 : 1; break;
                case 4: kind = UnityEngine.Random.value < 0.5f ? 0 : 1; break;
                case 8: kind = 3; break;
                case 1: kind = 3; break;
                case 9: kind = 2; break;
                // Biomes not listed get no animals.
                default: return;
            }
            // The last argument is true only in biome 4.
            SvSpawnAnimal(kind, SvWorldOf(b.x, topY + 1, b.z) + new Vector3(0.5f, 0f, 0.5f), biome == 4);
        }
    }
}
