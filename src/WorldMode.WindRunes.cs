/*
 * Places wind circles around the player and launches the player upward when one is crossed. The
 * world is split into 160-unit tiles, and each tile gets at most one circle. To pick it, the code
 * scores 16 hashed candidate points, then caches the result in runeTiles under RuneKey. Every 0.12
 * s a scan evaluates at most one new neighbouring tile and builds or destroys circle objects by
 * flat distance. Built circles are kept in runesLive. Each frame the live circles update their
 * glow and wisps, and they set the player's lift fields either to launch the player or to carry a
 * glider to the top. runeGen ties the cache to one generator, so a new generator clears everything
 * first.
 */
using System.Collections;
using System.Collections.Generic;
using Unity.Collections;
using UnityEngine;
using UnityEngine.Rendering;

namespace SelvaNex
{
    // Círculos de vento: sítios determinísticos por tile de 160u perto do jogador. Brilham quando
    // você se aproxima, e ao cruzar um deles o vento joga você para o alto. Ficam desligados em
    // céu, dungeon, casa, arena, abertura e corrupção.
    public partial class WorldMode
    {
        // melhor sítio do tile: chão válido com o relevo mais alto em volta; senão, às vezes um sítio sem relevo.
        bool TryEvalRuneTile(int tx, int tz, out WindRune rune)
        {
            // A null rune returned with true caches the tile as having no circle. Returning false
            // leaves the tile uncached, so a later scan tries it again.
            rune = null;
            // Tile origin in world units; for example tx = -1 gives x0 = -160, so the tile covers
            // [-160, 0).
            int x0 = tx * 160, z0 = tz * 160;
            int C = WorldGen.Half;
            // A tile lying wholly outside [-C, C) on either axis counts as done and empty, so it
            // is never checked again.
            if (x0 + 160 <= -C || x0 >= C || z0 + 160 <= -C || z0 >= C) return true;   // fora do mundo
            // Mixes gen.realm into the hash seed, so each realm lays out its circles differently
            // for the same tile.
            int sh = gen.realm * 7919;
            // best starts below zero, so the later best > 0 test tells whether any candidate had
            // enough relief.
            float best = -1f;
            Vector3 targetOut = Vector3.zero; float outHeight = 0f;
            Vector3 bareBest = Vector3.zero; bool anyBare = false;
            // k acts as the hash salt, so each of the 16 candidates is a different but repeatable
            // point in the tile.
            for (int k = 0; k < 16; k++)
            {
                // The hash bits are split up: the low 10 bits set x, the next 10 set z and the top
                // 8 break score ties.
                uint s = RuneHash(tx + sh, tz, k);
                float x = x0 + FarCell + (s & 1023) / 1023f * EgCell;   // 16..144 dentro do tile
                float z = z0 + FarCell + ((s >> 10) & 1023) / 1023f * EgCell;
                // Chunks are 32 units wide. If any candidate's chunk is not ready, the whole tile
                // stops, so it is never cached empty just because terrain was missing.
                int ch0 = Mathf.FloorToInt(x / 32f), cz0 = Mathf.FloorToInt(z / 32f);
                if (!gen.ChunkReady(ch0, cz0)) return false;
                if (!RuneSpotOk(x, z, out float gy)) continue;
                // peak is the largest ground rise above the spot found on the ring. Because it
                // starts at 0, lower ground never counts.
                float peak = 0f;
                // Eight directions 45° apart times four distances gives 32 ground samples per
                // candidate.
                for (int d = 0; d < 8; d++)
                {
                    float a = d * Mathf.PI / 4f;
                    Vector2 dir = new Vector2(Mathf.Cos(a), Mathf.Sin(a));
                    foreach (float dist in new[] { 9f, 18f, 26f, 34f })   // 9,18,26,34 — anel em volta do sítio
                    {
                        float g = gen.Ground(x + dir.x * dist, z + dir.y * dist);
                        peak = Mathf.Max(peak, g - gy);
                    }
                }
                // A candidate needs at least 8 units of rise within 34 units to count as a relief
                // site.
                if (peak >= 8f)
                {
                    // For example, peak 50 with top byte 128 scores 40 + 0.502 = 40.502. A peak of
                    // 40 with a higher top byte can beat it.
                    float sc = Mathf.Min(peak, 40f) + (s >> 24) / 255f;   // prefere o mais marcante
                    // The stored height uses the uncapped peak, even though the score was capped.
                    if (sc > best) { best = sc; targetOut = new Vector3(x, gy, z); outHeight = peak; }
                }
                else if (!anyBare) { anyBare = true; bareBest = new Vector3(x, gy, z); }
            }
            if (best > 0f)
            {
                // Rise + 8, clamped to 24..52: a peak of 10 gives 24, 30 gives 38 and 50 gives 52.
                rune = new WindRune { pos = targetOut, height = Mathf.Clamp(outHeight + 8f, 24f, 52f) };
                return true;
            }
            // sem relevo em volta: metade dos tiles ganha um círculo baixo
            if (anyBare && RuneHash(tx, tz + sh, 99) % 2u == 0u)
                rune = new WindRune { pos = bareBest, height = 24f };
            return true;
        }

        // chão seguro pro sítio: andável, terra firme, plano, fora de estrada/água/povoado
        // e sem colisores no volume do círculo.
        bool RuneSpotOk(float x, float z, out float gy)
        {
            // gy is set before any rejection, because the out parameter must be assigned on every
            // return path.
            gy = gen.Ground(x, z);
            if (gy < 1.6f) return false;
            if (!gen.DryLand(x, z) || gen.IsRoadAt(x, z)) return false;
            var z0 = gen.ZoneAt(x, z);
            if (z0 == Zone.Forest || z0 == Zone.Ocean) return false;
            if (gen.InSettlement(x, z, FarCell)) return false;     // povoado + folga
            // Nine samples on a 3×3 grid with 2.4 spacing: k = 0 gives (-2.4, -2.4), k = 4 the
            // centre and k = 8 (2.4, 2.4).
            for (int k = 0; k < 9; k++)
            {
                float ox = (k % 3 - 1) * 2.4f, oz = (k / 3 - 1) * 2.4f;
                // Walkable takes integer cells, so the sample coordinates are floored first.
                if (!gen.Walkable(Mathf.FloorToInt(x + ox), Mathf.FloorToInt(z + oz))) return false;
                // Each sample must lie within 0.9 of the centre height, which keeps the circle on
                // flat ground.
                if (Mathf.Abs(gen.Ground(x + ox, z + oz) - gy) > 0.9f) return false;
                if (gen.IsWater(x + ox, z + oz) || gen.IsRoadAt(x + ox, z + oz)) return false;
            }
            // The box spans RuneR around the spot, from 0.3 to 6 above the ground.
            var lo = new Vector3(x - RuneR, gy + 0.3f, z - RuneR);
            var hi = new Vector3(x + RuneR, gy + 6f, z + RuneR);
            if (gen.StaticBlocked(lo, hi)) return false;
            // The capsule's lower end sits 1.3 above the ground, so the flat terrain under the
            // spot does not register as a hit. It checks every layer and ignores triggers.
            foreach (var col in Physics.OverlapCapsule(new Vector3(x, gy + 1.3f + RuneR, z), new Vector3(x, gy + 6.5f, z), RuneR, ~0, QueryTriggerInteraction.Ignore))
                if (col != null && col.GetComponentInParent<Fighter>() == null && !(col is CharacterController)) return false;
            return true;
        }

        // banca de armas montada em `at`, virada para `face`, sob `parent`: balcão e toldo
        // opcionais, armaria lateral sempre.
        void WeaponStall(Transform parent, Vector3 at, Vector3 face, bool counter, bool roof,
            Color wood, Color cloth, Color cloth2)
        {
            // The pivot gets its world pose right after it is created, so every piece below is
            // laid out in stall space, with local +z along face.
            var t = VoxelFactory.Pivot(parent, Vector3.zero, "BancaDeArmas");
            // A near-zero face falls back to world forward, since LookRotation needs a usable
            // direction.
            t.position = at; t.rotation = Quaternion.LookRotation(face.sqrMagnitude > 0.001f ? face.normalized : Vector3.forward);
            Color darkW = Color.Lerp(wood, Color.black, 0.35f);
            Color steel = C("d8d2cc"), steelD = C("5c5e64");
            Color gold = C("e2b65a");
            Color leather = C("4a2e1c");
            // Every box is parented to the stall pivot, and only glow varies between calls.
            void Box(Vector3 c, Vector3 s, Color col, bool glow = false) => VoxelFactory.Cube(t, c, s, col, glow, false, true, "v");
            // Builds a fan of three blades on a pivot turned by yaw. Each blade tilts by lean
            // ±12°, so lean 4 gives -8°, 4° and 16°.
            void Radial(Vector3 p, float yaw, float lean)
            {
                var rk = VoxelFactory.Pivot(t, p, "Leque");
                rk.localRotation = Quaternion.Euler(0f, yaw, 0f);
                for (int i = -1; i <= 1; i++)
                {
                    var w = VoxelFactory.Pivot(rk, Vector3.zero, "Arma");
                    w.localRotation = Quaternion.Euler(lean + i * 12f, 0f, 0f);
                    VoxelFactory.Cube(w, new Vector3(0f, 0.55f, 0f), new Vector3(0.05f, 1.1f, 0.12f), steel, false, false, true, "v");
                    VoxelFactory.Cube(w, new Vector3(0f, 0.06f, 0f), new Vector3(0.07f, 0.1f, 0.28f), gold, false, false, true, "v");
                }
            }
            // The counter stands at z ≈ 1.1, toward the side the stall faces.
            if (counter)
            {
                Box(new Vector3(0, 0.5f, 1.1f), new Vector3(3.2f, 1f, 0.8f), wood);
                Box(new Vector3(0, 1.03f, 1.1f), new Vector3(3.34f, 0.06f, 0.92f), darkW);
                Box(new Vector3(0, 0.55f, 1.52f), new Vector3(3f, 0.16f, 0.04f), cloth);
                // espada deitada à esquerda, sobre o balcão
                var sw = VoxelFactory.Pivot(t, new Vector3(-0.9f, 1.1f, 1.05f), "NoBalcao");
                // Turning 90° about z lays the blade along x, across the counter top.
                sw.localRotation = Quaternion.Euler(0f, 0f, 90f);
                VoxelFactory.Cube(sw, new Vector3(0f, 0.35f, 0f), new Vector3(0.07f, 0.7f, 0.15f), steel, false, false, true, "v");
                VoxelFactory.Cube(sw, new Vector3(0f, -0.02f, 0f), new Vector3(0.08f, 0.06f, 0.36f), gold, false, false, true, "v");
                // peças à direita, no tampo, com brilho
                Box(new Vector3(0.5f, 1.12f, 1f), new Vector3(0.22f, 0.08f, 0.6f), steelD);
                Box(new Vector3(0.9f, 1.13f, 1.12f), new Vector3(0.5f, 0.1f, 0.34f), C("3a0f2c"));
                Box(new Vector3(0.9f, 1.19f, 1.12f), new Vector3(0.16f, 0.03f, 0.16f), C("9a46b8"), true);
                Box(new Vector3(1.35f, 1.16f, 0.95f), new Vector3(0.16f, 0.16f, 0.16f), C("8af0ff"), true);
            }
            if (roof)
            {
                // Four posts at x ±1.75 and z -0.7 / 1.55. Each is 2.9 tall and centred at 1.45,
                // so it runs from the ground to the awning.
                foreach (var p in new[] { new Vector2(-1.75f, -0.7f), new Vector2(1.75f, -0.7f), new Vector2(-1.75f, 1.55f), new Vector2(1.75f, 1.55f) })
                    Box(new Vector3(p.x, 1.45f, p.y), new Vector3(0.16f, 2.9f, 0.16f), darkW);
                // Four awning layers rise 0.16 each and shrink in width from 4.2 to 3.65, 3.1 and
                // 2.55, with the cloth colours alternating.
                for (int i = 0; i < 4; i++)
                    Box(new Vector3(0, 2.95f + i * 0.16f, 0.42f), new Vector3(4.2f - i * 0.55f, 0.16f, 2.9f - i * 0.45f), i % 2 == 0 ? cloth : cloth2);
                // Seven flaps, 0.6 apart from x -1.8 to 1.8, hang along the front edge of the
                // awning.
                for (int i = 0; i < 7; i++)
                    Box(new Vector3(-1.8f + i * 0.6f, 2.82f, 1.88f), new Vector3(0.44f, 0.22f, 0.04f), i % 2 == 0 ? cloth : cloth2);
                Box(new Vector3(0, 2.45f, 1.6f), new Vector3(1.3f, 0.42f, 0.06f), darkW);
                Box(new Vector3(0, 2.45f, 1.64f), new Vector3(0.9f, 0.08f, 0.02f), gold, true);
                Box(new Vector3(-0.38f, 2.45f, 1.64f), new Vector3(0.06f, 0.24f, 0.02f), gold, true);
            }
            // armaria lateral (sempre) — peça à direita, ao lado do balcão
            const float wx = 2.6f;
            // At wx = 2.6 the rack sits outside both the counter's 1.67 half-width and the roof
            // posts at 1.75.
            Box(new Vector3(wx, 0.05f, 0.2f), new Vector3(0.5f, 0.1f, 1.8f), darkW);
            Box(new Vector3(wx, 0.75f, -0.55f), new Vector3(0.12f, 1.5f, 0.12f), darkW);
            Box(new Vector3(wx, 0.75f, 0.95f), new Vector3(0.12f, 1.5f, 0.12f), darkW);
            Box(new Vector3(wx, 1.2f, 0.2f), new Vector3(0.1f, 0.08f, 1.6f), wood);
            // Both fans face sideways (yaw 90) and lean differently, so the blades do not overlap.
            Radial(new Vector3(wx, 0.12f, -0.25f), 90f, 4f);
            Radial(new Vector3(wx, 0.12f, 0.2f), 90f, -3f);
            var hv = VoxelFactory.Pivot(t, new Vector3(wx, 0.1f, 0.65f), "Martelo");
            hv.localRotation = Quaternion.Euler(-6f, 0f, 0f);
            VoxelFactory.Cube(hv, new Vector3(0f, 0.6f, 0f), new Vector3(0.08f, 1.2f, 0.08f), leather, false, false, true, "v");
            VoxelFactory.Cube(hv, new Vector3(0f, 1.2f, 0f), new Vector3(0.26f, 0.24f, 0.46f), steelD, false, false, true, "v");
            // The shield sits 0.12 outward from the rack and is turned 90°, so its face points
            // along local x.
            var shield = VoxelFactory.Pivot(t, new Vector3(wx + 0.12f, 0.9f, 0.2f), "Escudo");
            shield.localRotation = Quaternion.Euler(0f, 90f, 0f);
            VoxelFactory.Cube(shield, Vector3.zero, new Vector3(0.62f, 0.62f, 0.06f), cloth, false, false, true, "v");
            VoxelFactory.Cube(shield, new Vector3(0f, 0f, 0.04f), new Vector3(0.2f, 0.2f, 0.04f), gold, false, false, true, "v");
            VoxelFactory.Cube(shield, new Vector3(0f, 0f, 0.02f), new Vector3(0.7f, 0.08f, 0.04f), steelD, false, false, true, "v");
        }

        // ---- Círculos de vento ----

        bool RunesOff => player == null || gen == null || inSky || inDungeon || inHome || inArenaPvp || inOpening || inCorruption;

        /// <summary>
        /// tx goes into the high 32 bits. The uint cast stops a negative tz from sign-extending
        /// over them, so tx = 1, tz = -1 gives 0x00000001_FFFFFFFF.
        /// </summary>
        static long RuneKey(int tx, int tz) { return ((long)tx << 32) ^ (uint)tz; }

        /// <summary>
        /// The math is unchecked, so overflow wraps instead of throwing. The result depends only on
        /// the three inputs, so a tile always yields the same candidates.
        /// </summary>
        static uint RuneHash(int a, int b, int c)   // determinístico e barato
        {
            unchecked
            {
                int h = a * 73856093 ^ b * 19349663 ^ c * 83492791 ^ (int)0x9E3779B9;
                h = (h ^ (int)((uint)h >> 13)) * 0x5BD1E995;
                return (uint)(h ^ (int)((uint)h >> 15));
            }
        }

        void UpdateWindRunes(float dt)
        {
            if (RunesOff)
            {
                // Only clears when something is built, so the disabled state costs nothing each
                // frame.
                if (runesLive.Count > 0) ClearWindRunes();
                return;
            }
            // When the generator changes, cached spots no longer match the terrain. ClearWindRunes
            // runs before runeTiles.Clear because it walks the cached tiles.
            if (!ReferenceEquals(runeGen, gen)) { ClearWindRunes(); runeTiles.Clear(); runeGen = gen; }
            var pp = player.transform.position;
            // Tile evaluation and spawn/despawn run at most every 0.12 s. Glow and triggers below
            // still run every frame.
            runeScanT -= dt;
            if (runeScanT <= 0f)
            {
                runeScanT = 0.12f;
                // The player's tile and its eight neighbours are checked in row order.
                int cx = Mathf.FloorToInt(pp.x / 160f), czx = Mathf.FloorToInt(pp.z / 160f);
                bool fresh = false;   // no máx 1 tile novo avaliado por scan — sem picos de avaliação
                for (int dz = -1; dz <= 1 && !fresh; dz++)
                    for (int dx = -1; dx <= 1 && !fresh; dx++)
                    {
                        long k = RuneKey(cx + dx, czx + dz);
                        // A false result from TryEvalRuneTile leaves fresh unset, so the loop goes
                        // on to the next missing tile in the same scan.
                        if (!runeTiles.ContainsKey(k) && TryEvalRuneTile(cx + dx, czx + dz, out var r))
                        { runeTiles[k] = r; fresh = true; }
                    }
                // Circles are built within 170 flat units and destroyed beyond RuneDespawnDist.
                // The gap between the two keeps them from rebuilding at the boundary.
                float tFar = 170f;
                foreach (var kv in runeTiles)
                {
                    var r = kv.Value; if (r == null) continue;
                    Vector3 dlRune = Combat.Flat(r.pos - pp);
                    float dFar = dlRune.magnitude;
                    bool built = r.go != null;
                    if (!built && dFar < tFar) { BuildWindRune(r); runesLive.Add(r); }
                    else if (built && dFar > RuneDespawnDist) { Object.Destroy(r.go.gameObject); r.go = null; runesLive.Remove(r); }
                }
                // Drops live entries that have no object, so the per-frame loop only handles built
                // circles.
                runesLive.RemoveAll(r => r.go == null);
            }
            float now = Time.time;
            foreach (var r in runesLive)
            {
                if (r.go == null) continue;
                Vector3 to = Combat.Flat(pp - r.pos);
                // near is 1 inside RuneTrigger and falls linearly to 0 over the next 8.8 units. It
                // is forced to 0 beyond 11, so RuneTrigger + 4.4 gives 0.5 only if that is under
                // 11.
                float d0 = to.magnitude, near = d0 < 11f ? 1f - Mathf.Clamp01((d0 - RuneTrigger) / 8.8f) : 0f;
                r.cd -= dt;
                // Idle glow is 0.6 and reaches 1.0 at full nearness. A recent crossing adds 0.4
                // until cd runs out. The glow moves 2.2 per second, so going from 0.6 to 1.0 takes
                // about 0.18 s.
                float target = 0.6f + 0.4f * near + (r.cd > 0f ? 0.4f : 0f);   // cruzado re-esquenta e vai descendo
                r.glow = Mathf.MoveTowards(r.glow, Mathf.Min(1f, target), dt * 2.2f);
                if (r.circle != null) r.circle.alpha = r.glow;
                // The inner circle fades in later than the outer one: glow 0.6 gives 0.45 and glow
                // 1 gives 0.95.
                if (r.inner != null) r.inner.alpha = Mathf.Clamp01(r.glow * 1.25f - 0.3f);
                // The ground mark pulses by ±4% at 2.3 rad/s.
                if (r.under != null) r.under.localScale = Vector3.one * (1f + 0.04f * Mathf.Sin(now * 2.3f));
                // Wisps only appear within 60 flat units, which limits motes to circles near the
                // player.
                if (d0 < 60f) WindRuneWisps(r, dt, near);
                // gatilho: centralizado no círculo, entre um pouco abaixo do chão e 2,4m acima dele
                bool rideH = pp.y < r.pos.y + 2.4f && pp.y > r.pos.y - 1.5f;
                // LaunchFromRune sets cd, so the same circle cannot fire again until it counts
                // down. CanRuneLaunch adds a 0.8 s gap across all circles.
                if (d0 < RuneTrigger && rideH && r.cd <= 0f && CanRuneLaunch)
                    LaunchFromRune(r);
                // A glider within 4.5 units below the top has its lift renewed every frame with a
                // 0.15 s expiry, so the lift ends soon after the glider leaves the column.
                if (player.gliding && d0 < 4.5f && pp.y < r.pos.y + r.height + 16f)
                {
                    player.liftTop = r.pos.y + r.height + 16f;   // lift ~9m/s até o topo
                    player.liftSpeed = 9f;
                    player.liftUntil = now + 0.15f;
                    // A chance of dt·6 per frame gives about six motes per second, whatever the
                    // frame rate.
                    if (Random.value < dt * 6f) using (NetSync.Local()) Fx.Mote(
                        pp + new Vector3(Random.Range(-1.5f, 1.5f), -1.5f, Random.Range(-1.5f, 1.5f)),
                        Vector3.up * 9f, Color.white, RuneWind, 0.06f, 0.6f, 0f);
                }
            }
            // For 1.6 s after a launch, while the player rises faster than 2 without gliding,
            // about 30 motes per second are spawned. Their velocity is perpendicular to their
            // offset, so they swirl around the player.
            if (now - runeLaunchedT < 1.6f && !player.gliding && !player.Grounded && player.vy > 2f && Random.value < dt * 30f)
                using (NetSync.Local()) { float a = Random.value * Mathf.PI * 2f; var o = new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * 1.1f;
                    Fx.Mote(pp + o + Vector3.up * Random.Range(0f, 1.6f), new Vector3(-o.z, 0f, o.x) * 3f + Vector3.down * 4f, Color.white, RuneWindHi, 0.05f, 0.4f, 0f); }
        }

        // só lança quem está livre: vivo, a pé, sem montaria/asas/espada/taverna
        bool CanRuneLaunch => player != null && player.IsAlive && !dead && !onBoat && !Riding && !player.swimming && !player.diving
            && !player.flying && !player.sitting && !wingsOn && mySword == null && curTavern == null
            && Time.time - runeLaunchedT > 0.8f;   // 0,8s mínimo entre lançamentos

        void LaunchFromRune(WindRune r)
        {
            // The cooldown takes the value of RuneTrigger. Setting glow to 1 makes the circle
            // flare at once instead of easing up.
            r.cd = RuneTrigger; r.glow = 1f; runeLaunchedT = Time.time; runeLast = r;
            runeLaunchTop = r.pos.y + r.height;
            // The fast lift runs at 26 up to height - 10, but at least 4 above the circle: height
            // 38 gives a top 28 up and height 24 gives 14.
            player.liftSpeed = 26f; player.liftTop = r.pos.y + Mathf.Max(4f, r.height - 10f);
            player.liftUntil = Time.time + 2.4f;
            if (player.gliding) CloseGlider(false);   // abrir o planador de novo continua a 9 m/s até o topo
            Vector3 center = r.pos + Vector3.up * 0.1f;
            Fx.Ring(center, RuneR * 0.6f, RuneWindHi, 34, 12f, 0.2f, 0.26f, 0.5f);
            Fx.Ring(center, 0.81000006f, RuneWind, 22, 7f, 1.2f, 0.2f, 0.45f);
            Fx.Burst(center + Vector3.up * 0.6f, RuneWindHi, 22, 10f, 0.12f, 0.7f, -6f, 0.6f, null);
            // The coroutine gets copies of the position and height, so it keeps running even if
            // the circle is destroyed.
            StartCoroutine(RuneTornado(r.pos, r.height));
            Sfx.Play(Snd.Vortex, 0.75f, 1.25f);
            Sfx.Play(Snd.WingOpen, 0.7f, 0.9f);
            Sfx.Play(Snd.Wind, 0.6f, 0.8f);
            Fx.Shake(0.12f, 0.15f);
        }

        IEnumerator RuneTornado(Vector3 at, float height)
        {
            float t = 0f, T = 1.3f;
            // The spin direction is random for each launch and sets both the swirl angle and the
            // tangential push.
            float spin = Random.value < 0.5f ? 1f : -1f;
            while (t < T)
            {
                t += Time.deltaTime;
                float k = 1f - t / T;   // intensidade que cai
                // At 60 fps and t = 0 this gives ceil(2.67) = 3 particles. Any positive k gives at
                // least one, and on the last pass k can fall to 0 or below, so none are spawned.
                int n = Mathf.CeilToInt(Time.deltaTime * 160f * k);     // partículas por frame caem junto com a intensidade
                using (NetSync.Local())
                    for (int i = 0; i < n; i++)
                    {
                        float a = Random.value * Mathf.PI * 2f + t * 9f * spin;
                        // The column grows from 8 at 30 units per second until it reaches the
                        // circle height.
                        float h = Random.Range(0f, Mathf.Min(height, 8f + t * 30f));
                        // The radius widens from 0.8 at the base to 2.6 at the top, with ±15%
                        // jitter. Max(1, height) prevents division by zero.
                        float rr = Mathf.Lerp(0.8f, 2.6f, h / Mathf.Max(1f, height))
                                 * Random.Range(0.85f, 1.15f);
                        var o = new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * rr;
                        var tg = new Vector3(-o.z, 0f, o.x).normalized * spin;
                        Fx.Mote(at + o + Vector3.up * h, tg * 9f + Vector3.up * 14f,
                            Color.white, Random.value < 0.5f ? RuneWind : RuneWindHi, Random.Range(0.05f, 0.1f), Random.Range(0.35f, 0.6f), 0f);
                    }
                yield return null;
            }
        }

        // wisps subindo em volta do círculo; mais perto = mais
        void WindRuneWisps(WindRune r, float dt, float near)
        {
            // Being near drains the timer up to six times faster, so the 0.18 s interval shrinks
            // to 0.03 s at near = 1.
            r.wispT -= dt * (1f + near * 5f);
            if (r.wispT > 0f) return;
            // The timer is reset rather than carried over, so each call emits at most one wisp.
            r.wispT = 0.18f;
            using (NetSync.Local())
            {
                float a = Random.value * Mathf.PI * 2f;
                Vector3 o = new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * Random.Range(0.3f, 2.295f);
                Fx.Mote(r.pos + o + Vector3.up * 0.2f, Vector3.up * Random.Range(3f, 5f + near * 6f) + new Vector3(-o.z, 0, o.x) * 0.6f,
                    Color.white, near > 0.3f ? RuneWindHi : RuneWind, Random.Range(0.04f, 0.07f), Random.Range(0.8f, 1.4f), 0f);
            }
        }

        // monta o círculo: marca no chão, dois círculos mágicos, três anéis de fitas girando e pontos em volta
        void BuildWindRune(WindRune r)
        {
            var t = new GameObject("CirculoDeVento").transform;
            // The circle is parented before it is positioned, so its world position is exactly
            // r.pos.
            t.SetParent(root, false);
            t.position = r.pos;
            r.go = t;
            r.under = RuneCircle.Create(t, r.pos + Vector3.up * 0.05f, 3.375f, new Color(RuneWind.r, RuneWind.g, RuneWind.b, 0.55f), 6f);
            using (NetSync.Local())
            {
                r.circle = MagicCircle.Create(r.pos + Vector3.up * 0.08f, MagicFx.Lying(Vector3.forward), RuneR, RuneWind, RuneWindHi, 0f, t);
                r.inner = MagicCircle.Create(r.pos + Vector3.up * 0.1f, MagicFx.Lying(Vector3.right), 1.296f, RuneWindHi, Color.white, 0f, t);
            }
            // The starting glow matches the idle target, so a new circle does not fade in.
            r.glow = 0.6f;
            r.circle.alpha = 0.6f;
            r.inner.alpha = 0.3f;
            // Three bands stack 1.05 apart from 0.5 up, with radii of 2.9, 2.45 and 2.0.
            for (int ring = 0; ring < 3; ring++)
            {
                var band = VoxelFactory.Pivot(t, new Vector3(0f, 0.5f + ring * 1.05f, 0f), "Vento");
                float rad = 2.9f - ring * 0.45f;
                for (int arm = 0; arm < 2; arm++)
                    for (int seg = 0; seg < 7; seg++)
                    {
                        // The two arms sit π apart, and seven segments span about 1.02 rad. The
                        // ring · 0.9 offset staggers the bands so their arms do not line up.
                        float a = arm * Mathf.PI + seg * 0.17f + ring * 0.9f;
                        // mid is 1 at segment 3 and 0.25 at both ends, so each ribbon is thicker
                        // and whiter in the middle.
                        float mid = 1f - Mathf.Abs(seg - 3f) / 4f;
                        VoxelFactory.Cube(band, new Vector3(Mathf.Cos(a) * rad, seg * 0.05f, Mathf.Sin(a) * rad), new Vector3(0.5f, 0.05f + 0.04f * mid, 0.06f),
                            Color.Lerp(RuneWind, Color.white, 0.35f + 0.3f * mid), true, false, false, "v").transform.localRotation = Quaternion.Euler(0f, -a * Mathf.Rad2Deg, 0f);
                    }
                var sp = band.gameObject.AddComponent<Spinner>();
                // Rings 0 and 2 spin at 150 and 210, while ring 1 counter-rotates at -130.
                sp.speed = new Vector3(0f, ring % 2 == 0 ? 150f + ring * 30f : -130f, 0f);
                sp.bobAmount = 0.15f + ring * 0.05f;
                sp.bobSpeed = 1.4f + ring * 0.3f;
            }
            var dots = VoxelFactory.Pivot(t, new Vector3(0f, 0.08f, 0f), "Pontos");
            // Twelve dots, 30° apart, sit at 1.35 × RuneR just outside the main circle.
            for (int i = 0; i < 12; i++)
            {
                float a = i / 12f * Mathf.PI * 2f;
                VoxelFactory.Cube(dots, new Vector3(Mathf.Cos(a) * (RuneR * 1.35f), 0f, Mathf.Sin(a) * (RuneR * 1.35f)), new Vector3(0.16f, 0.05f, 0.16f), RuneWindHi, true, false, false, "v");
            }
            dots.gameObject.AddComponent<Spinner>().speed = new Vector3(0f, -20f, 0f);
        }

        // destrói os círculos montados; os tiles avaliados ficam em cache para remontar
        void ClearWindRunes()
        {
            foreach (var r in runesLive)
                if (r.go != null) Object.Destroy(r.go.gameObject);
            runesLive.Clear();
            // Clearing go in the cache lets the next scan rebuild these tiles without evaluating
            // them again, because building is keyed on r.go being null.
            foreach (var r in runeTiles.Values)
                if (r != null) r.go = null;
        }

        // rastros de vento do voo: 14 LineRenderers com um material e uma textura de faixa suave
        // compartilhados, desligados até o uso.
        void InitWindTrails()
        {
            // The 4×32 texture only carries an alpha profile across the ribbon width, so the
            // colour comes from the renderer.
            var tex = new Texture2D(4, 32, TextureFormat.RGBA32, false);
            tex.wrapMode = TextureWrapMode.Clamp;
            tex.filterMode = FilterMode.Bilinear;
            tex.hideFlags = HideFlags.HideAndDontSave;
            for (int y = 0; y < 32; y++)
            {
                // e is the distance from the strip centre, from 0 to 1. Alpha stays full up to e =
                // 0.65 and then smoothsteps to 0: y = 0 gives e ≈ 0.969 and an alpha of about
                // 0.022.
                float e = Mathf.Abs((y + 0.5f) / 32f * 2f - 1f);
                float f = Mathf.Clamp01((1f - e) / 0.35f);
                f = f * f * (3f - 2f * f);
                for (int x = 0; x < 4; x++)
                    tex.SetPixel(x, y, new Color(1f, 1f, 1f, f));
            }
            tex.Apply();
            // Falls back to VoxelFactory's unlit shader when Sprites/Default is not found.
            var sh = Shader.Find("Sprites/Default");
            // Queue 3060 draws after Unity's default transparent queue of 3000.
            windMat = new Material(sh != null ? sh : VoxelFactory.UnlitBase.shader) { mainTexture = tex, renderQueue = 3060, hideFlags = HideFlags.HideAndDontSave };
            windRoot = new GameObject("WindTrails").transform; windRoot.SetParent(transform, false);
            windRibbons = new WindRibbon[14];
            // The width starts thin, is full from 0.3 to 0.85 of the length and tapers to 0.35 at
            // the end.
            var wc = new AnimationCurve(new Keyframe(0f, 0.05f), new Keyframe(0.3f, 1f), new Keyframe(0.85f, 1f), new Keyframe(1f, 0.35f));
            for (int i = 0; i < 14; i++)
            {
                var go = new GameObject("Vento" + i); go.transform.SetParent(windRoot, false);
                var lr = go.AddComponent<LineRenderer>();
                // Twenty-four world-space points per ribbon, so moving windRoot does not drag
                // trails that are already drawn.
                lr.useWorldSpace = true; lr.positionCount = 24;
                lr.sharedMaterial = windMat; lr.textureMode = LineTextureMode.Stretch;
                lr.alignment = LineAlignment.View; lr.numCornerVertices = 2; lr.numCapVertices = 2;
                lr.widthCurve = wc;
                lr.shadowCastingMode = ShadowCastingMode.Off; lr.receiveShadows = false;
                lr.enabled = false;
                // Each ribbon keeps its own Gradient and a four-key alpha array, so both can be
                // reused instead of allocated again.
                windRibbons[i] = new WindRibbon { lr = lr, grad = new Gradient(), ak = new GradientAlphaKey[4] };
            }
        }
    }
}
