/*
 * Runs the corruption-point events, from a point's visuals to its horde waves, purification, abort
 * and map icons. CpBuildVis builds a corrupted or clean visual for a point; a corrupted one also
 * registers a purify prompt at its floating heart. CpStart opens an event, and UpdateCpEvent
 * advances it each frame, starting CpSpawnWave coroutines that spawn mobs through CpSpawnMob until
 * four waves are cleared; CpExposeHeart then adds a second purify prompt. CpPurify pays rewards,
 * records the point as done, sets its cooldown and rebuilds it clean, while CpAbort tears the
 * horde down. All of this shares cpEvent, which holds at most one active point because CpStart
 * refuses while it is set, plus the wave fields, cpMobs, cpFxRoot and cpPurifyI; coroutines
 * compare cpEvent by reference to stop once the event changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Unity.Netcode;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        // ---------- Eventos dos Pontos de Corrupção ----------
        // Cada ponto corrompido vira um evento de hordas: vença 4 ondas de Fraturados e purifique o Coração.
        // Concluído, o ponto marca cpDone e fica limpo até o cooldown acabar.
        void CpBuildVis(CorruptPoint c, bool clean)
        {
            // Box coordinates below are offsets from c.pos, since the mesh is later built under
            // this object and water checks add c.pos back; SetParent with false keeps the world
            // position assigned next.
            var pt = new GameObject("PontoDeCorrupcao_" + c.id);
            pt.transform.SetParent(root, false);
            pt.transform.position = c.pos;
            c.vis = pt.transform;
            c.visClean = clean;
            // rnd is seeded from the id's hash and drives only the ground tiles; the roots,
            // spokes, trunks and flowers use Rng instead.
            var rnd = new System.Random(c.id.GetHashCode());
            var boxes = new List<WorldGen.Box>();
            // The centre and box list go into shared fields before any helper such as Surf or
            // AltarRaftSpoke is called below.
            cpVisAt = c.pos; cpVisBoxes = boxes;
            if (!clean)
            {
                // The grid runs from -18 to 17 in 1.25 steps, 29 cells per axis; tiles are 1.28
                // wide, so neighbours overlap slightly and leave no seams.
                for (var x = -18f; x <= 18f; x += 1.25f)
                {
                    for (var z = -18f; z <= 18f; z += 1.25f)
                    {
                        var rr = Mathf.Sqrt(x * x + z * z) / 18f;
                        // rr is the normalised distance from the centre, and a tile is dropped
                        // with chance rr²·1.1: at rr 0.5 about 27% are skipped, near rr 0.95
                        // almost all are, so the stain frays at its edge.
                        if (rr > 1f || rnd.NextDouble() < rr * rr * 1.1f) continue;
                        if (gen.IsWater(c.pos.x + x, c.pos.z + z)) continue;
                        var top = Surf(x, z);
                        var v = (float)rnd.NextDouble();
                        var col = Color.Lerp(new Color(0.16f, 0.07f, 0.24f), new Color(0.3f, 0.13f, 0.42f), v);
                        // Up to 40% of a greyish-brown tone is blended in toward the rim, so the
                        // stain fades into the ground colour.
                        col = Color.Lerp(col, new Color(0.22f, 0.2f, 0.18f), rr * 0.4f);
                        boxes.Add(new WorldGen.Box(new Vector3(x - 0.64f, top + 0.01f, z - 0.64f),
                                                    new Vector3(x + 0.64f, top + 0.07f + v * 0.04f, z + 0.64f), col));
                    }
                }
                // Seven spokes are spaced 2π/7 apart, each jittered by up to ±0.2 radians, with
                // random length and width.
                var nSpokes = 7;
                for (var i = 0; i < nSpokes; i++)
                {
                    AltarRaftSpoke(Vector2.zero, i / (float)nSpokes * Mathf.PI * 2f + Rng(-0.2f, 0.2f), Rng(11f, 17f), Rng(0.22f, 0.34f), 0);
                }
                var nRoots = 14;
                for (var i = 0; i < nRoots; i++)
                {
                    var a = Rng(0f, Mathf.PI * 2f);
                    var d = Rng(4.5f, 15f);
                    var x0 = Mathf.Cos(a) * d;
                    var z0 = Mathf.Sin(a) * d;
                    var y0 = Surf(x0, z0);
                    // Roots closer than 8 units to the centre are 25% taller, so the cluster rises
                    // toward the altar.
                    var h = Rng(1.4f, 4.8f) * (d < 8f ? 1.25f : 1f);
                    var width = Rng(0.35f, 0.75f);
                    var segs = 5;
                    var lean = Rng(-0.12f, 0.12f);
                    var lean2 = Rng(-0.12f, 0.12f);
                    // Each root is five stacked segments whose half-width shrinks as width·(1 −
                    // 0.75·t0), so the top segment (t0 0.8) is 40% of the base; the lean offsets
                    // grow with height, bending the root.
                    for (var s = 0; s < segs; s++)
                    {
                        var t0 = s / (float)segs;
                        var t1 = (s + 1) / (float)segs;
                        var w = width * (1f - t0 * 0.75f);
                        var p = new Vector3(x0 + lean * t0 * h, y0 + t0 * h, z0 + lean2 * t0 * h);
                        var col = Color.Lerp(new Color(0.32f, 0.12f, 0.5f), new Color(0.62f, 0.32f, 0.9f), t0);
                        boxes.Add(new WorldGen.Box(new Vector3(p.x - w, p.y, p.z - w), new Vector3(p.x + w, y0 + t1 * h, p.z + w), col));
                        // A narrower second box per segment, 0.02 proud on z, forms a vein that
                        // brightens toward the tip.
                        boxes.Add(new WorldGen.Box(new Vector3(p.x - w * 0.35f, p.y, p.z - w - 0.02f),
                                                    new Vector3(p.x + w * 0.35f, y0 + t1 * h, p.z + w + 0.02f),
                                                    Color.Lerp(CpPurple, Color.white, 0.25f + t0 * 0.4f), true));
                    }
                }
                // Four dead trunks are placed 9–17 units out; a trunk that lands on water is
                // skipped rather than retried, so fewer may appear.
                for (var k = 0; k < 4; k++)
                {
                    var a = Rng(0f, Mathf.PI * 2f);
                    var d = Rng(9f, 17f);
                    var x0 = Mathf.Cos(a) * d;
                    var z0 = Mathf.Sin(a) * d;
                    if (gen.IsWater(c.pos.x + x0, c.pos.z + z0)) continue;
                    var y0 = Surf(x0, z0);
                    var hh = Rng(3.5f, 6f);
                    var col = new Color(0.18f, 0.15f, 0.17f);
                    boxes.Add(new WorldGen.Box(new Vector3(x0 - 0.35f, y0, z0 - 0.35f), new Vector3(x0 + 0.35f, y0 + hh, z0 + 0.35f), col));
                    for (var k2 = 0; k2 < 3; k2++)
                    {
                        var fy = y0 + hh * Rng(0.5f, 0.95f);
                        var sa = Rng(0f, Mathf.PI * 2f);
                        var sl = Rng(1f, 2.2f);
                        var sx = Mathf.Cos(sa);
                        var sz = Mathf.Sin(sa);
                        var p = new Vector3(x0, fy, z0);
                        var q = new Vector3(x0 + sx * sl, fy + 0.6f, z0 + sz * sl);
                        // Min and Max give a valid box whatever direction the branch points,
                        // padded 0.12 on every side.
                        boxes.Add(new WorldGen.Box(Vector3.Min(p, q) - Vector3.one * 0.12f, Vector3.Max(p, q) + Vector3.one * 0.12f,
                                                    Color.Lerp(col, CpPurple, 0.15f)));
                    }
                }
                // Three altar steps with half-widths 3.2, 2.3 and 1.4, each 0.45 tall, starting
                // 0.2 below the surface; the top step ends at Surf+1.15, where the runes and
                // heartY sit.
                for (var s = 0; s < 3; s++)
                {
                    var half = 3.2f - s * 0.9f;
                    boxes.Add(new WorldGen.Box(new Vector3(-half, Surf(0f, 0f) + s * 0.45f - 0.2f, -half),
                                                new Vector3(half, Surf(0f, 0f) + (s + 1) * 0.45f - 0.2f, half),
                                                Color.Lerp(new Color(0.24f, 0.2f, 0.28f), new Color(0.36f, 0.3f, 0.42f), s / 2f), false, true));
                }
                // Runas coladas no degrau mais alto
                boxes.Add(new WorldGen.Box(new Vector3(-0.15f, Surf(0f, 0f) + 1.15f, -2.2f), new Vector3(0.15f, Surf(0f, 0f) + 1.2f, 2.2f), CpPurple, true));
                boxes.Add(new WorldGen.Box(new Vector3(-2.2f, Surf(0f, 0f) + 1.15f, -0.15f), new Vector3(2.2f, Surf(0f, 0f) + 1.2f, 0.15f), CpPurple, true));
            }
            else
            {
                // Ponto limpo: flores espalhadas e um altar claro com runas douradas.
                for (var i = 0; i < 90; i++)
                {
                    var a = Rng(0f, Mathf.PI * 2f);
                    // Taking the square root of a uniform value spreads the flowers evenly over
                    // the 15-unit disc instead of bunching them at the centre.
                    var d = Mathf.Sqrt(Rng(0f, 1f)) * 15f;
                    var x0 = Mathf.Cos(a) * d;
                    var z0 = Mathf.Sin(a) * d;
                    if (gen.IsWater(c.pos.x + x0, c.pos.z + z0)) continue;
                    var y0 = Surf(x0, z0);
                    // Colours cycle yellow, white and lilac by i % 3, and every fifth flower head
                    // passes the extra flag.
                    var col = i % 3 == 0 ? new Color(1f, 0.92f, 0.55f) : (i % 3 == 1 ? new Color(1f, 1f, 1f) : new Color(0.85f, 0.75f, 1f));
                    boxes.Add(new WorldGen.Box(new Vector3(x0 - 0.04f, y0, z0 - 0.04f), new Vector3(x0 + 0.04f, y0 + 0.35f, z0 + 0.04f), new Color(0.35f, 0.65f, 0.3f)));
                    boxes.Add(new WorldGen.Box(new Vector3(x0 - 0.14f, y0 + 0.33f, z0 - 0.14f), new Vector3(x0 + 0.14f, y0 + 0.45f, z0 + 0.14f), col, i % 5 == 0));
                }
                // The clean altar has two steps with half-widths 2.6 and 1.6, each 0.4 tall,
                // topping out at Surf+0.6, which matches the clean heartY and the gold runes at
                // +0.62.
                for (var s = 0; s < 2; s++)
                {
                    var half = 2.6f - s * 1f;
                    boxes.Add(new WorldGen.Box(new Vector3(-half, Surf(0f, 0f) + s * 0.4f - 0.2f, -half),
                                                new Vector3(half, Surf(0f, 0f) + (s + 1) * 0.4f - 0.2f, half),
                                                Color.Lerp(new Color(0.62f, 0.6f, 0.56f), new Color(0.8f, 0.78f, 0.72f), s), false, true));
                }
                boxes.Add(new WorldGen.Box(new Vector3(-0.12f, Surf(0f, 0f) + 0.62f, -1.6f), new Vector3(0.12f, Surf(0f, 0f) + 0.66f, 1.6f), PurifyGold, true));
                boxes.Add(new WorldGen.Box(new Vector3(-1.6f, Surf(0f, 0f) + 0.62f, -0.12f), new Vector3(1.6f, Surf(0f, 0f) + 0.66f, 0.12f), PurifyGold, true));
            }
            // The mesh is built only when at least one box survived the water and chance checks.
            if (boxes.Count > 0) WorldGen.BuildBoxMesh(pt.transform, "Malha", boxes, gen.LitMat, gen.GlowMat, true);
            // heartY is the top of the altar variant just built: 1.15 above the surface when
            // corrupted, 0.6 when clean.
            var heartY = Surf(0f, 0f) + (clean ? 0.6f : 1.15f);
            if (!clean)
            {
                // Coração roxo rodando sobre o centro (só durante o evento)
                var heart = new GameObject("CoracaoDaCorrupcao").transform;
                heart.SetParent(pt.transform, false);
                // The heart floats 3.2 units above the top step; its three nested cubes are
                // rotated differently to give a faceted crystal.
                heart.localPosition = new Vector3(0f, heartY + 3.2f, 0f);
                c.heart = heart;
                var o1 = VoxelFactory.Cube(heart, Vector3.zero, new Vector3(1.5f, 2.6f, 1.5f), new Color(0.42f, 0.16f, 0.66f), true);
                o1.transform.localRotation = Quaternion.Euler(0f, 45f, 0f);
                var o2 = VoxelFactory.Cube(heart, Vector3.zero, new Vector3(1.1f, 3.3f, 1.1f), new Color(0.6f, 0.3f, 0.92f), true);
                o2.transform.localRotation = Quaternion.Euler(0f, 0f, 0f);
                VoxelFactory.Cube(heart, Vector3.zero, new Vector3(0.55f, 1.9f, 0.55f), new Color(1f, 0.85f, 1f), true);
                for (var i = 0; i < 6; i++)
                {
                    var a = i / 6f * Mathf.PI * 2f;
                    // Six shards ring the heart at radius 2.6, with heights following sin(2a)·0.5,
                    // so they rise and dip twice around the circle.
                    var s = VoxelFactory.Cube(heart, new Vector3(Mathf.Cos(a) * 2.6f, Mathf.Sin(a * 2f) * 0.5f, Mathf.Sin(a) * 2.6f),
                        new Vector3(0.35f, 0.7f, 0.35f), Color.Lerp(CpPurple, Color.white, 0.2f), true);
                    s.transform.localRotation = Quaternion.Euler(30f, a * Mathf.Rad2Deg, 20f);
                }
                heart.gameObject.AddComponent<CpHeartSpin>();
                var pl = new GameObject("Luz").AddComponent<Light>();
                pl.transform.SetParent(heart, false);
                pl.type = LightType.Point; pl.color = CpPurple; pl.range = 22f; pl.intensity = 2.2f; pl.shadows = LightShadows.None;
                LightPillar.Create(pt.transform, c.pos + Vector3.up * heartY, 90f, 2.2f, CpPurple);
                RuneCircle.Create(pt.transform, c.pos + Vector3.up * (heartY + 0.06f), 3.6f, CpPurple, 12f);
                // cpLocal is captured by the prompt's closures below to identify this point later.
                var cpLocal = c;
                // The prompt is usable only while this point is the active event and cpWave is at
                // least 4, which covers the exposed heart (4) and a running purification (5).
                // Using it is refused during a dungeon; in the main-quest phases L2P–L5P, when
                // cpId names this point, it runs MainPurifyInstance instead of CpPurify.
                c.useI = new Interactable
                {
                    pos = c.pos + Vector3.up * heartY, radius = 6f,
                    prompt = "Purificar: " + c.name + " (Nv " + c.lv + " · hordas de Fraturados)",
                    available = () => cpEvent != null && cpEvent.id == cpLocal.id && cpWave >= 4,
                    use = () =>
                    {
                        if (dungeonActive)
                        {
                            Sfx.Play(Snd.Nope);
                            AddChat("Sistema", "Termine " + dungeonMeta.Title + " antes de confinar a Corrupção aqui — Árvore Mãe e instâncias se travam (Itera 2).");
                            return;
                        }
                        var mainTut = mainQuest == MainQuestPhase.L2P ||
                                      mainQuest == MainQuestPhase.L3P || mainQuest == MainQuestPhase.L4P || mainQuest == MainQuestPhase.L5P;
                        if (mainTut && cpId == c.id && cpEvent != null && cpEvent.id == cpLocal.id)
                            StartCoroutine(MainPurifyInstance());
                        else StartCoroutine(CpPurify(cpLocal));
                    }
                };
                // Registered for good with the point; CpExposeHeart later adds cpPurifyI for the
                // same heart, and CpPurify's cpWave check stops a second start from either prompt.
                interactables.Add(c.useI);
            }
            else
            {
                // A clean point gets a shorter gold pillar and a weaker light, and registers no
                // prompt.
                LightPillar.Create(pt.transform, c.pos + Vector3.up * heartY, 30f, 1.2f, PurifyGold);
                var pl = new GameObject("Luz").AddComponent<Light>();
                pl.transform.SetParent(pt.transform, false);
                pl.transform.localPosition = new Vector3(0f, heartY + 2.5f, 0f);
                pl.type = LightType.Point; pl.color = PurifyGold; pl.range = 14f; pl.intensity = 1.2f; pl.shadows = LightShadows.None;
            }
        }

        void CpStart(CorruptPoint c)
        {
            // Does nothing while another event runs, or without a point or player; the first wave
            // starts after the 2.2 s countdown that UpdateCpEvent runs down.
            if (cpEvent != null || c == null || player == null) return;
            cpEvent = c;
            cpWave = 0;
            cpWaveStarted = false;
            cpWaveDelay = 2.2f;
            cpMobs.Clear();
            // A per-event container that CpEndFx destroys; CorruptVfx.Root is pointed at it here
            // and again before each effect call in CpSpawnMob and CpOnMobDied.
            cpFxRoot = new GameObject("HordaDaCorrupcao").transform;
            cpFxRoot.SetParent(root, false);
            CorruptVfx.Root = cpFxRoot;
            Fx.Banner("A CORRUPÇÃO DESPERTA", c.name + "  •  vença " + 4 + " ondas e purifique o Coração", CpPurple, 3.4f);
            Sfx.Play(Snd.Thunder, 0.8f, 0.6f);
            Sfx.Play(Snd.Vortex, 0.8f, 0.6f);
            Fx.Shake(0.5f, 0.6f);
            Fx.Ring(c.pos + Vector3.up * 0.5f, 1f, CpPurple, 64, 18f, 0.2f, 0.4f, 0.9f);
            RefreshMusic();
        }

        IEnumerator CpSpawnWave(CorruptPoint c, int wave)
        {
            // cpSpawning stays true for the whole coroutine, so UpdateCpEvent cannot mistake a
            // still-empty cpMobs for a cleared wave.
            cpSpawning = true;
            var defs = new List<MonsterDef>();
            var zone = MonsterDefs.ForZone(c.mobZone);
            // Only plain zone monsters are eligible; if none remain, the wave ends with nothing
            // spawned and UpdateCpEvent counts it as cleared on its next check.
            if (zone != null) foreach (var d in zone) if (!d.elite && !d.boss && !d.giant && !d.sea && !d.dummy && !d.raid && !d.abyss) defs.Add(d);
            if (defs.Count == 0) { cpSpawning = false; yield break; }
            // Wave indices 0–3 spawn 6, 9, 12 and 15 mobs; from index 2 a guard is added, and
            // index 3 also adds the herald, so cpWaveTotal is 6, 9, 13 and 17.
            var n = 6 + wave * 3;
            var guard = wave >= 2;
            cpWaveTotal = n + (wave == 3 ? 1 : 0) + (guard ? 1 : 0);
            Fx.Banner("ONDA " + (wave + 1) + "/" + 4, wave == 3 ? "o Arauto da Fratura chegou!" : "os Fraturados saem das fendas", CpPurple, 2.2f);
            Sfx.Play(Snd.Gong, 0.6f, 0.65f);
            for (var i = 0; i < n; i++)
            {
                // If the event was aborted or replaced, spawning stops before the next mob.
                if (!ReferenceEquals(cpEvent, c)) { cpSpawning = false; yield break; }
                CpSpawnMob(c, defs[UnityEngine.Random.Range(0, defs.Count)], false);
                yield return new WaitForSeconds(0.22f);
            }
            if (guard && ReferenceEquals(cpEvent, c))
            {
                // um guardião elite reforça a onda
                var elites = MonsterDefs.ElitesFor(c.mobZone);
                if (elites != null && elites.Count > 0)
                    CpSpawnMob(c, elites[UnityEngine.Random.Range(0, elites.Count)], false, true);
                else
                    CpSpawnMob(c, defs[UnityEngine.Random.Range(0, defs.Count)], false, true);
            }
            if (wave == 3)
            {
                var elite = MonsterDefs.ElitesFor(c.mobZone);
                // The herald uses a random elite of the zone, falling back to the first eligible
                // plain monster.
                var er = elite != null && elite.Count > 0 ? elite[UnityEngine.Random.Range(0, elite.Count)] : defs[0];
                yield return new WaitForSeconds(0.6f);
                if (ReferenceEquals(cpEvent, c)) CpSpawnMob(c, er, true);
            }
            cpSpawning = false;
        }

        void CpSpawnMob(CorruptPoint c, MonsterDef baseDef, bool herald, bool guard = false)
        {
            // Stats come from a clone, scaled by herald, guard or plain multipliers: a base hp of
            // 100 becomes 650, 320 or 210.
            var d = baseDef.CloneDef();
            d.name = herald ? "Arauto da Fratura (" + baseDef.name + ")" : baseDef.name + " Fraturado";
            d.scale = baseDef.scale * (herald ? 1.75f : (guard ? 1.45f : 1.2f));
            d.hp = baseDef.hp * (herald ? 6.5f : (guard ? 3.2f : 2.1f));
            d.dmg = baseDef.dmg * (herald ? 1.5f : (guard ? 1.4f : 1.3f));
            d.xpMult = baseDef.xpMult * (herald ? 6f : (guard ? 3f : 1.6f));
            d.aggro = 60f; d.leash = 140f; d.packMin = d.packMax = 1;
            var a = UnityEngine.Random.value * Mathf.PI * 2f;
            var r = UnityEngine.Random.Range(8f, 14f);
            // Mobs appear 8–14 units out at a random angle; on water the spawn is pulled to 5
            // units at the same angle, and that spot is not rechecked.
            var spawn = c.pos + new Vector3(Mathf.Cos(a) * r, 0f, Mathf.Sin(a) * r);
            // sem nascer dentro da água: aproxima do centro
            if (gen.IsWater(spawn.x, spawn.z)) spawn = c.pos + new Vector3(Mathf.Cos(a) * 5f, 0f, Mathf.Sin(a) * 5f);
            spawn.y = gen.Ground(spawn.x, spawn.z);
            CorruptVfx.Root = cpFxRoot;
            // Cada Fraturado nasce de uma fenda roxa própria.
            CorruptVfx.Rift(spawn, herald ? 6f : 3.4f, herald ? 3f : 1.8f, 0.3f, 0.9f, 0.4f, CpPurple, true);
            // The level follows the player but stays between c.lv and c.lv+4, then adds 1 plus the
            // bonus: with c.lv 5 and player 12, min 9, max 9, giving 10 plain, 11 guard, 12
            // herald; a level-3 player gets 6.
            var level = Mathf.Max(c.lv, Mathf.Min(Save.level, c.lv + 4)) + 1 + (herald ? 2 : (guard ? 1 : 0));
            var m = SpawnMonster(d, level, spawn, c.pos);
            // If SpawnMonster returns null, nothing is tracked for this mob.
            if (m == null) return;
            var mb = m.brain as MonsterBrain;
            if (mb != null) { mb.relentless = true; mb.target = player; }
            CorruptBody.Apply(m, 1.1f);
            // cpMobs is the list UpdateCpEvent checks to decide that a wave is cleared.
            cpMobs.Add(m);
            if (herald) { Fx.Shake(0.8f, 0.6f); Sfx.Play(Snd.WallSlam, 0.9f, 0.6f); }
        }

        void UpdateCpEvent(Vector3 pp, bool away)
        {
            // Assumes cpEvent is set, since c.vis is read with no null check on c.
            var c = cpEvent;
            if (away || player == null || !player.IsAlive || c.vis == null || Combat.Flat(c.pos - pp).magnitude > CpEventR)
            {
                // Leaving the radius, dying, losing the visual or the caller's away flag ends the
                // event, with a banner.
                CpAbort(true); return;
            }
            // Destroyed or dead mobs are pruned, so the empty-list check below sees only living
            // ones.
            cpMobs.RemoveAll(f => f == null || !f.IsAlive);
            // At 4 or beyond (heart exposed or purifying), only the abort checks above still run.
            if (cpWave >= 4) return;
            if (!cpWaveStarted)
            {
                cpWaveDelay -= Time.deltaTime;
                // The countdown must reach zero before the wave's coroutine starts; cpWaveStarted
                // stops a second start.
                if (cpWaveDelay <= 0f) { cpWaveStarted = true; StartCoroutine(CpSpawnWave(c, cpWave)); }
                return;
            }
            if (cpSpawning || cpMobs.Count > 0) return;
            // A wave is cleared once spawning has finished and no tracked mob is alive; after the
            // fourth (cpWave reaches 4) the heart is exposed instead of counting down again.
            cpWave++;
            cpWaveStarted = false;
            cpWaveDelay = 2.5f;
            if (cpWave >= 4) { CpExposeHeart(c); return; }
            Fx.Banner("ONDA VENCIDA", "a próxima vem aí…", PurifyGold, 1.6f);
        }

        void CpExposeHeart(CorruptPoint c)
        {
            Fx.Banner("O CORAÇÃO ESTÁ EXPOSTO!", "chegue perto e aperte F para purificar", PurifyGold, 3f);
            Sfx.Play(Snd.Shatter, 0.8f, 0.7f);
            if (c.heart != null) Fx.Ring(c.heart.position, 0.5f, PurifyGold, 48, 8f, 0f, 0.3f, 0.8f);
            var cpLocal = c;
            // Placed under the heart's x and z but 1 above the point's ground, so the 7-unit
            // radius reaches a player standing below the floating heart.
            cpPurifyI = new Interactable
            {
                pos = c.heart != null ? new Vector3(c.heart.position.x, c.pos.y + 1f, c.heart.position.z) : c.pos,
                radius = 7f, prompt = "Purificar o Coração da Corrupção",
                available = () => ReferenceEquals(cpEvent, cpLocal) && cpWave >= 4,
                use = () => StartCoroutine(CpPurify(cpLocal))
            };
            interactables.Add(cpPurifyI);
            RefreshMusic();
        }

        IEnumerator CpPurify(CorruptPoint c)
        {
            // Runs only for the active point and not while a purification is already running; both
            // prompts also require cpWave ≥ 4.
            if (!ReferenceEquals(cpEvent, c) || cpWave > 4) yield break;
            // cpWave past 4 marks a purify in progress; CpEndFx resets it to 0.
            cpWave = 5;
            // Removing cpPurifyI hides the exposed-heart prompt for the rest of the sequence.
            if (cpPurifyI != null) { interactables.Remove(cpPurifyI); cpPurifyI = null; }
            var hp = c.heart != null ? c.heart.position : c.pos + Vector3.up * 4f;
            Sfx.Play(Snd.UltCharge, 0.9f, 1f);
            for (var i = 0; i < 3; i++)
            {
                // Three rings 0.35 s apart shift from purple to gold as i/2 goes 0, 0.5, 1.
                Fx.Ring(hp, 0.3f, Color.Lerp(CpPurple, PurifyGold, i / 2f), 40, 4f + i * 2f, 0f, 0.25f, 0.5f);
                yield return new WaitForSeconds(0.35f);
            }
            Fx.Flash(new Color(1f, 0.95f, 0.75f), 0.6f);
            Fx.Pillar(c.pos, PurifyGold, 40f, 4f, 1.6f);
            Fx.Burst(hp, PurifyGold, 70, 14f, 0.22f, 1.2f, 14f, 0.6f);
            Fx.Burst(hp, new Color(0.85f, 0.6f, 1f), 40, 10f, 0.18f, 0.9f, 14f, 0.6f);
            Fx.Ring(c.pos + Vector3.up * 0.4f, 1f, PurifyGold, 80, 22f, 0.2f, 0.5f, 1f);
            Fx.Shake(0.6f, 0.5f);
            Sfx.Play(Snd.UltBoom, 0.8f, 1.3f);
            Sfx.Play(Snd.Victory, 0.9f, 1.1f);
            // recompensas: XP e Ygras (mais na primeira vez); o elite do bioma deixa loot
            var first = !CpEverPurified(c);
            // A first clear grants 80% of the XP to the next level at the point's level, later
            // clears 22%; gold is 30·lv or 10·lv, so a level-5 point pays 150 or 50 Ygras.
            var xp = Mathf.RoundToInt(WorldSave.XpToNext(Mathf.Max(1, c.lv)) * (first ? 0.8f : 0.22f));
            var gold = (first ? 30 : 10) * c.lv;
            Save.gold += gold;
            if (player != null) Fx.Text("+" + gold + " Ygras", player.transform.position + Vector3.up * 2.2f, PurifyGold, 1f, 1.4f);
            GainXp(xp);
            var elites = MonsterDefs.ElitesFor(c.mobZone);
            var elite0 = elites != null && elites.Count > 0 ? elites[0] : null;
            // Loot is dropped as the zone's first elite at one level above the point.
            if (elite0 != null) DropLoot(elite0, c.lv + 1, true, c.pos + Vector3.up * 0.5f, false);
            if (!Save.cpDone.Contains(c.id)) Save.cpDone.Add(c.id);
            CpSetCooldown(c);
            Fx.Banner("MISSÃO DE CAMPO CONCLUÍDA", c.name + "  •  +" + xp + " XP  •  volta em 5 min", PurifyGold, 3.6f);
            AddChat("Sistema", c.name + " foi purificado! A luz da Árvore Mãe volta a este lugar por 5 minutos.", PurifyGold);
            // cpEvent is cleared before the quest hooks and CpEndFx, so UpdateCpEvent stops and
            // waves read as 0 from here on.
            cpEvent = null;
            MainQuestOnPurify(c.id);
            ChronOnPurify(c.id);
            SideQuestOnPurify(c.id);
            CpEndFx();
            CpDropVis(c);
            // The corrupted visual is dropped, and the clean one is rebuilt only when the player
            // is within 280 units of the point.
            if (Combat.Flat(c.pos - (player != null ? player.transform.position : c.pos)).magnitude < 280f) CpBuildVis(c, true);
            WorldSave.Save();
            RefreshMusic();
        }

        // saiu de perto ou morreu: hordas e efeitos somem, o ponto continua corrompido
        void CpAbort(bool msg)
        {
            // Does nothing without an event; cpEvent is cleared first so any running spawn
            // coroutine stops at its next check.
            if (cpEvent == null) return;
            var c = cpEvent;
            cpEvent = null;
            foreach (var f in cpMobs) if (f != null)
            {
                if (f.IsAlive) Fx.Burst(f.transform.position + Vector3.up, CpPurple, 14, 5f, 0.14f, 0.6f, 14f, 0.6f);
                // Each mob is taken out of fighters before being destroyed; only living ones get
                // the purple burst.
                fighters.Remove(f);
                Destroy(f.gameObject);
            }
            cpMobs.Clear();
            if (cpPurifyI != null) { interactables.Remove(cpPurifyI); cpPurifyI = null; }
            CpEndFx();
            if (msg)
                Fx.Banner("A CORRUPÇÃO RECUOU", c.name + " continua corrompido  •  volte para purificar", CpPurple, 2.6f);
            RefreshMusic();
        }

        void CpEndFx()
        {
            // Resets everything wave-related and removes the event container; shared by
            // purification and abort.
            cpSpawning = false; cpWave = 0; cpWaveTotal = 0; cpWaveStarted = false;
            if (cpFxRoot != null) Destroy(cpFxRoot.gameObject);
            cpFxRoot = null;
        }

        // um Fraturado do ponto atual morreu – fenda escura no chão
        void CpOnMobDied(Fighter victim)
        {
            // Only mobs still tracked by the current event leave a crack; Remove returning false
            // filters out every other death.
            if (cpEvent == null || victim == null) return;
            if (!cpMobs.Remove(victim)) return;
            CorruptVfx.Root = cpFxRoot;
            CorruptVfx.Crack(victim.transform.position, 1.6f, CpPurple, 4f);
        }

        void DrawCpEventHud()
        {
            var c = cpEvent;
            if (c == null) return;
            // A 460×64 panel centred horizontally, 96 pixels from the top.
            var b = new Rect(Gui.W / 2f - 230f, 96f, 460f, 64f);
            Gui.RoundRect(b, new Color(0.06f, 0.02f, 0.1f, 0.82f), 14f);
            Gui.RoundFrame(b, new Color(CpPurple.r, CpPurple.g, CpPurple.b, 0.9f), 1.5f, 14f);
            Gui.TextFit(new Rect(b.x + 14, b.y + 6, b.width - 28, 24), c.name.ToUpperInvariant(), 17, new Color(0.95f, 0.8f, 1f), TextAnchor.MiddleCenter, 2);
            string s;
            float prog;
            // Once the heart is exposed the bar is full; otherwise killed is the count still alive
            // in cpMobs.
            if (cpWave >= 4) { s = "O Coração está exposto: aperte F perto dele"; prog = 1f; }
            else { var killed = cpMobs.Count; s = "Onda " + (cpWave + 1) + "/" + 4 + "  •  " + killed + " Fraturados restantes";
                // Progress is 1 − alive/total, forced to 0 while the wave is still spawning, so
                // the bar does not jump ahead.
                prog = cpWaveTotal > 0 ? 1f - killed / (float)cpWaveTotal : 0f; if (cpSpawning) prog = 0f; }
            Gui.TextFit(new Rect(b.x + 14, b.y + 28, b.width - 28, 18), s, 13, Color.white, TextAnchor.MiddleCenter, 1);
            var bar = new Rect(b.x + 18, b.yMax - 14, b.width - 36, 6);
            Gui.RoundRect(bar, new Color(1f, 1f, 1f, 0.12f), 3f);
            // The bar fills across all four waves: at wave index 1 with 3 of 9 left, prog is 0.667
            // and frac (1+0.667)/4 ≈ 0.42.
            var frac = (cpWave + Mathf.Clamp01(prog)) / 4f;
            if (cpWave >= 4) frac = 1f;
            Gui.RoundRect(new Rect(bar.x, bar.y, bar.width * frac, bar.height), Color.Lerp(CpPurple, PurifyGold, frac), 3f);
        }

        // ---------- Pontos de Corrupção nos minimapas ----------
        // Mapa grande: ícone por ponto e, com tips, popup com nível e estado.
        void DrawCorruptPointsMap(Rect r, float x0, float z0, float vw, float vh, float size, bool tips)
        {
            // Drawn only in realm 0; points not marked ok or whose screen position falls outside
            // the map rect are skipped.
            if (cpoints == null || gen == null || gen.realm != 0) return;

            foreach (var c in cpoints)
            {
                if (!c.ok) continue;
                var p = MapToScreen(r, x0, z0, vw, vh, c.pos);
                if (!r.Contains(p)) continue;
                // A positive cooldown marks the badge as purified and switches the tip to the time
                // left before corruption returns.
                var left = CpCooldownLeft(c);
                MapIcons.CorruptPointBadge(p, size, left > 0L, ReferenceEquals(cpEvent, c));
                if (!tips) continue;
                mapTips.Add(new MapTip
                {
                    pos = p, rad = size * 0.55f, title = c.name + "  ·  Nv " + c.lv,
                    sub = left > 0L ? "Purificado  •  a corrupção volta em " + CpTimeText(left)
                                    : "Ponto de corrupção: hordas de Fraturados e muita EXP" + (CpEverPurified(c) ? " (já purificado antes)" : "") + ". " + c.blurb,
                    col = left > 0L ? PurifyGold : CpPurple
                });
            }
        }

        // Pontos de Corrupção em minimapa pequeno (sem tooltip).
        void DrawCorruptPointsMini(Rect r, float x0, float z0, float size)
        {
            // Same filters as the large map, but the clean state comes from CpClean and no tips
            // are added.
            if (cpoints == null || gen == null || gen.realm != 0) return;

            foreach (var c in cpoints)
            {
                if (!c.ok) continue;
                if (!MiniAt(r, x0, z0, c.pos, out var p)) continue;
                MapIcons.CorruptPointBadge(p, size, CpClean(c), ReferenceEquals(cpEvent, c));
            }
        }
    }
}
