/*
 * Builds the island's glowing water motes and rune stones, and fires a burst when the player steps
 * onto a stone. It also draws countdown boxes over nearby bosses waiting to respawn, runs the
 * three-state Bram side quest, and manages the four skill keys of each weapon. AuriRuneStones
 * fills auriStones and auriStoneGrid, then sizes auriStoneNext, and AuriUpdateFx does nothing
 * until that array exists. Key slots live in Save.keySlots at index weapon × 4 + key, and
 * EnsureKeySlots grows that array and repairs weapon 2's keys before any slot is read or written.
 * Class skill cooldowns share the classReadyAt map, keyed by weapon and key.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        private void AuriWaterMotes(Vector3 center, Vector3 size, float rate)
        {
            GameObject go = new GameObject("LuzesDaAgua");
            go.transform.SetParent(auriNear, false);
            go.transform.position = center;
            ParticleSystem ps = go.AddComponent<ParticleSystem>();
            // The new system is stopped and cleared first because Unity rejects changes to
            // main.duration while a system is playing; Play is called only once everything is set.
            ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            var m = ps.main;
            m.loop = true;
            m.duration = 5f;
            m.maxParticles = 50;
            m.startLifetime = new ParticleSystem.MinMaxCurve(3f, 5f);
            m.startSpeed = 0f;
            m.startSize = new ParticleSystem.MinMaxCurve(0.08f, 0.18f);
            m.startColor = new ParticleSystem.MinMaxGradient(C("ffffff"), C("fff1c8"));
            // World simulation leaves emitted motes where they were born, even if auriNear moves.
            m.simulationSpace = ParticleSystemSimulationSpace.World;
            var em = ps.emission;
            em.rateOverTime = new ParticleSystem.MinMaxCurve(rate);
            var sh = ps.shape;
            sh.enabled = true;
            sh.shapeType = ParticleSystemShapeType.Box;
            sh.scale = size;
            var v = ps.velocityOverLifetime;
            v.enabled = true;
            // Velocity is read in the object's local axes, so the 0.12 to 0.35 rise follows the
            // object's up direction.
            v.space = ParticleSystemSimulationSpace.Local;
            v.x = new ParticleSystem.MinMaxCurve(-0.08f, 0.08f);
            v.y = new ParticleSystem.MinMaxCurve(0.12f, 0.35f);
            v.z = new ParticleSystem.MinMaxCurve(-0.08f, 0.08f);
            var col = ps.colorOverLifetime;
            col.enabled = true;
            Gradient g = new Gradient();
            // The alpha keys fade each mote in to 0.9 by 20% of its life, ease to 0.6 at 70%, and
            // fade out to 0 at death; the colour stays white so startColor decides the tint.
            g.SetKeys(new[]
            {
                new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f)
            }, new[]
            {
                new GradientAlphaKey(0f, 0f), new GradientAlphaKey(0.9f, 0.2f),
                new GradientAlphaKey(0.6f, 0.7f), new GradientAlphaKey(0f, 1f)
            });
            col.color = new ParticleSystem.MinMaxGradient(g);
            var noise = ps.noise;
            noise.enabled = true;
            noise.strength = 0.25f;
            noise.frequency = 0.35f;
            ParticleSystemRenderer r = go.GetComponent<ParticleSystemRenderer>();
            // One material is built on the first call and then shared by every later mote system;
            // Sprites/Default is the fallback when the RennemexAdditive resource is missing.
            if (auriSoftMat == null)
            {
                Shader sh2 = Resources.Load<Shader>("RennemexAdditive");
                // Render queue 3012 draws the motes after Unity's default transparent queue of
                // 3000.
                auriSoftMat = new Material(sh2 != null ? sh2 : Shader.Find("Sprites/Default"))
                { mainTexture = AuriSoftTex(), renderQueue = 3012 };
            }
            r.sharedMaterial = auriSoftMat;
            r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            r.receiveShadows = false;
            ps.Play();
        }

        // ============ pedras de runa ao redor da fonte ============
        // chave da grade de 12 u usada para achar a pedra sob o jogador
        private static long AuriStoneKey(int gx, int gz)
        {
            // gx fills the high 32 bits and gz the low 32, with gz cast to uint so a negative gz
            // cannot sign-extend over gx; for example gx = 0, gz = −1 gives 0x00000000FFFFFFFF,
            // while gx = −1, gz = 0 gives 0xFFFFFFFF00000000.
            return (long)gx << 32 ^ (uint)gz;
        }

        /// <summary>
        /// Each placement goes through AuriRuneStone, which appends the stone to auriStones and to
        /// its grid bucket, so a stone's index is fixed by the order of these calls.
        /// </summary>
        private void AuriRuneStones()
        {
            float fz = auriFountZ;
            // anel de 8 ao redor da fonte
            for (int i = 0; i < 8; i++)
            {
                // Starting at 22.5° and stepping 45° sets the eight stones between the axes, 19
                // units from (0, auriFountZ).
                float ang = (22.5f + i * 45f) * Mathf.Deg2Rad;
                AuriRuneStone(Mathf.Cos(ang) * 19f, fz + Mathf.Sin(ang) * 19f, 0.06f, 0.9f, i);
            }
            foreach (float s in new[] { -1f, 1f })
            {
                // Each call is mirrored across x = 0, and s picks a different glyph number for
                // each side.
                AuriRuneStone(s * 30f, fz, 0.06f, 0.85f, s > 0f ? 3 : 8);
                AuriRuneStone(s * 16f, 72f, 0.06f, 0.85f, s > 0f ? 4 : 1);
                AuriRuneStone(s * 12f, fz + 43.5f, 0.06f, 0.85f, s > 0f ? 6 : 9);
            }
            // uma grande em cada lado, cercada por cinco menores
            foreach (float s in new[] { -1f, 1f })
            {
                float cx = s * 100f;
                float cz = 20f;
                // The centre stone's half size of 1.3 is above 1, so it gets the corner studs in
                // AuriRuneStone, while the five around it at 0.85 do not.
                AuriRuneStone(cx, cz, 0f, 1.3f, s > 0f ? 2 : 7);
                for (int k = 0; k < 5; k++)
                {
                    // 72° steps from 18° put five stones on a pentagon of radius 11 around (±100,
                    // 20).
                    float ang = (18f + k * 72f) * Mathf.Deg2Rad;
                    AuriRuneStone(cx + Mathf.Cos(ang) * 11f, cz + Mathf.Sin(ang) * 11f, 0f, 0.85f, k + (s > 0f ? 5 : 0));
                }
            }
            // as do plano elevado
            float upper = 8.2f;
            // These stones sit at height 8.2, the raised plane, instead of at 0.
            foreach (float s in new[] { -1f, 1f })
            {
                AuriRuneStone(s * 24f, 4f, upper, 0.9f, s > 0f ? 1 : 5);
                AuriRuneStone(s * 24f, 22f, upper, 0.9f, s > 0f ? 2 : 6);
                AuriRuneStone(s * 14f, -110f, upper, 0.9f, s > 0f ? 3 : 7);
                AuriRuneStone(s * 42f, -40f, upper, 0.9f, s > 0f ? 4 : 8);
                AuriRuneStone(s * 42f, -110f, upper, 0.9f, s > 0f ? 0 : 9);
            }
            AuriRuneStone(0f, 8f, upper, 1.2f, 4);
            AuriRuneStone(0f, -104f, upper, 1.2f, 6);
            // espalhadas pelo chão da ilha, fora dos lotes ocupados
            for (float gx = -190f; gx <= 190f; gx += 13f)
            {
                // The scan covers x and z from −190 to 187 in steps of 13, which is 30 values per
                // axis and 900 cells in all; AH with salt 81 keeps about a third of them when its
                // remainder is below 36.
                for (float gz = -190f; gz <= 190f; gz += 13f)
                {
                    if (AH(gx, gz, 81) % 100 < 36)
                    {
                        // Each kept cell is nudged by (AH01 − 0.5) × 5 on each axis, using salts
                        // 82 and 83, so the stones do not line up on the grid.
                        float x = gx + (AH01(gx, gz, 82) - 0.5f) * 5f;
                        float z = gz + (AH01(gx, gz, 83) - 0.5f) * 5f;
                        // A stone is placed only if AuriInside passes with a margin of 14 and a 5
                        // × 5 box around it misses every rect in auriLots; its half size is 0.7
                        // plus 0.1 times the salt-84 remainder, so a remainder of 2 gives 0.9.
                        if (AuriInside(x, z, 14f) && !AuriHits(auriLots, new Rect(x - 2.5f, z - 2.5f, 5f, 5f)))
                            AuriRuneStone(x, z, 0f, 0.7f + AH(gx, gz, 84) % 3 * 0.1f, AH(gx, gz, 85));
                    }
                }
            }
            // One cooldown time per stone, index-aligned with auriStones; the zeros left by the
            // allocation let every stone fire on its first touch.
            auriStoneNext = new float[auriStones.Count];
        }

        // laje de pedra com contorno, moldura dourada e runa central
        private void AuriRuneStone(float x, float z, float y0, float half, int h)
        {
            // The parity of h alternates between two slab tones.
            Color slab = (h & 1) == 0 ? C("5e566a") : C("686072");
            // A dark border slab 0.1 wider on each side and 0.05 tall sits under the 0.09-tall
            // main slab, so the rest of the decoration starts at top = y0 + 0.09.
            AB(x - half - 0.1f, y0, z - half - 0.1f, x + half + 0.1f, y0 + 0.05f, z + half + 0.1f, C("4c4656"), false, 0f, false);
            AB(x - half, y0, z - half, x + half, y0 + 0.09f, z + half, slab, false, 0f, false);
            float top = y0 + 0.09f;
            Color gold = C("e9b64c");
            // The gold frame is inset to r = half − 0.2 (0.7 for half 0.9) and built from four
            // 0.05-wide strips; the two z-direction strips stop 0.05 short at each end so they
            // don't overlap the x-direction strips.
            float r = half - 0.2f;
            AB(x - r, top, z - r, x + r, top + 0.015f, z - r + 0.05f, gold, false, 1f, false);
            AB(x - r, top, z + r - 0.05f, x + r, top + 0.015f, z + r, gold, false, 1f, false);
            AB(x - r, top, z - r + 0.05f, x - r + 0.05f, top + 0.015f, z + r - 0.05f, gold, false, 1f, false);
            AB(x + r - 0.05f, top, z - r + 0.05f, x + r, top + 0.015f, z + r - 0.05f, gold, false, 1f, false);
            // Only the large stones (half 1.2 and 1.3 in the fixed layout) get four studs, inset
            // 0.25 inside the frame corners.
            if (half > 1f)
            {
                foreach (float sx in new[] { -1f, 1f })
                {
                    foreach (float sz in new[] { -1f, 1f })
                        AC(x + sx * (r - 0.25f), top + 0.012f, z + sz * (r - 0.25f), 0.08f, 0.012f, 0.08f, AGlow2, false, 1f, false);
                }
            }
            // The glyph cell scales with the stone: half 1.0 gives 0.24, half 0.7 gives 0.168.
            float cell = half * 0.24f;
            AGlyphFlat(h, x - 1.5f * cell, z - 2.5f * cell, cell, top, AGlow, 1f);
            // The stored centre comes from AW, and the same value picks the grid cell, so the
            // player checks in AuriUpdateFx compare against these numbers; the w component carries
            // the half size.
            Vector3 w = AW(x, top, z);
            int idx = auriStones.Count;
            auriStones.Add(new Vector4(w.x, w.y, w.z, half));
            // Cells are 12 units wide and floored, so negative coordinates round down: w.x = −5
            // falls in cell −1, not 0.
            long key = AuriStoneKey(Mathf.FloorToInt(w.x / 12f), Mathf.FloorToInt(w.z / 12f));
            if (!auriStoneGrid.TryGetValue(key, out List<int> bucket))
            {
                bucket = new List<int>();
                auriStoneGrid[key] = bucket;
            }
            bucket.Add(idx);
        }

        /// <summary>
        /// Large stones (half &gt; 1) release 10 motes and the rest 7; each mote starts at a random
        /// point within a disc of radius half and moves outward at 0.35 of its offset while rising
        /// 1.1 to 2.4.
        /// </summary>
        private void AuriStoneBurst(Vector3 p, float half)
        {
            Color mote = C("");
            using (NetSync.Local())
            {
                Fx.Burst(p + Vector3.up * 0.15f, C(""), 9, 2.8f, 0.08f, 0.8f, 2.5f, 1.4f, C("ffae3a"));
                int count = half > 1f ? 10 : 7;
                for (int i = 0; i < count; i++)
                {
                    Vector2 o = Random.insideUnitCircle * half;
                    Fx.Mote(p + new Vector3(o.x, 0.08f, o.y), new Vector3(o.x * 0.35f, Random.Range(1.1f, 2.4f), o.y * 0.35f),
                        mote, new Color(1f, 0.78f, 0.3f, 0f), Random.Range(0.07f, 0.13f), Random.Range(1.2f, 2.2f), -0.12f);
                }
            }
            // The sound plays after the NetSync.Local() scope has closed.
            Sfx.Play(Snd.Rune, 0.22f, 1.35f, 0.15f);
        }

        /// <summary>
        /// Works out which stone the player is standing on and fires that stone's burst once per
        /// step onto it, with at most one burst per stone every 2.2 seconds.
        /// </summary>
        private void AuriUpdateFx(Vector3 pp, bool near, float dist)
        {
            if (auriInscr != null)
            {
                // The inscription is toggled only when its visibility changes, shown within 4200
                // units and hidden beyond.
                bool show = dist < 4200f;
                if (auriInscr.gameObject.activeSelf != show)
                    auriInscr.gameObject.SetActive(show);
            }
            // The stone check runs only near the island, within 260 units, and only after
            // AuriRuneStones has built the stones.
            if (!near || dist > 260f || auriStoneNext == null || auriStones.Count == 0) return;
            int hit = -1;
            // Stones are searched only while the player's height is between auriY0 − 3 and auriY0
            // + 14.
            if (pp.y > auriY0 - 3f && pp.y < auriY0 + 14f)
            {
                int cx = Mathf.FloorToInt(pp.x / 12f);
                int cz = Mathf.FloorToInt(pp.z / 12f);
                // A stone reaches at most 1.3 + 0.2 = 1.5 units from its centre, which is less
                // than one 12-unit cell, so any stone under the player is in the player's cell or
                // one of the eight around it; the loops stop at the first hit.
                for (int dx = -1; dx <= 1 && hit < 0; dx++)
                {
                    for (int dz = -1; dz <= 1 && hit < 0; dz++)
                    {
                        if (!auriStoneGrid.TryGetValue(AuriStoneKey(cx + dx, cz + dz), out List<int> bucket)) continue;
                        for (int j = 0; j < bucket.Count; j++)
                        {
                            Vector4 s = auriStones[bucket[j]];
                            float reach = s.w + 0.2f;
                            // The test uses a square footprint of half + 0.2 on x and z and allows
                            // 1.1 units of height difference.
                            if (Mathf.Abs(pp.x - s.x) < reach && Mathf.Abs(pp.z - s.z) < reach && Mathf.Abs(pp.y - s.y) < 1.1f)
                            {
                                hit = bucket[j];
                                break;
                            }
                        }
                    }
                }
            }
            // Standing still on the same stone returns here every frame. Stepping off stores −1,
            // so stepping back on counts as a new entry, still subject to the cooldown.
            if (hit == auriStoneLast) return;
            auriStoneLast = hit;
            if (hit < 0 || hit >= auriStoneNext.Length) return;
            float now = Time.time;
            if (now < auriStoneNext[hit]) return;
            // The cooldown is set before the burst, so the stone cannot fire again for 2.2
            // seconds.
            auriStoneNext[hit] = now + 2.2f;
            Vector4 stone = auriStones[hit];
            AuriStoneBurst(new Vector3(stone.x, stone.y, stone.z), stone.w);
        }

        // ============ tempo de volta dos chefes ============
        private void DrawBossTimers()
        {
            // OnGUI runs several times per frame for different events; drawing only on Repaint
            // keeps each box from being handled more than once.
            if (cam == null || player == null || gen == null || inDungeon) return;
            if (Event.current.type != EventType.Repaint) return;
            // The list of boss spawn indices is cached and rebuilt only when the generator object
            // or its spawn count changes.
            if (!ReferenceEquals(bossIdxGen, gen) || bossIdxCount != gen.spawns.Count)
            {
                bossIdxGen = gen;
                bossIdxCount = gen.spawns.Count;
                bossSpawnIdx.Clear();
                for (int i = 0; i < gen.spawns.Count; i++)
                {
                    if (gen.spawns[i].boss) bossSpawnIdx.Add(i);
                }
            }
            Vector3 pp = player.transform.position;
            for (int i = 0; i < bossSpawnIdx.Count; i++)
            {
                SpawnSpot s = gen.spawns[bossSpawnIdx[i]];
                // Only boss spawns that are inactive and still have time left on their respawn get
                // a timer.
                if (!s.boss || s.active || s.respawnAt <= Time.time) continue;
                MonsterDef def = MonsterDefs.Get(s.def);
                bool colossus = def.colossus >= 0;
                // Colossus bosses show their timer within 220 units and others within 120,
                // measured on the flat ground plane and compared squared.
                float range = colossus ? 220f : 120f;
                if (Combat.Flat(s.pos - pp).sqrMagnitude > range * range) continue;
                // The label is raised by 14 units for colossi, 9 for dragons and 5 for other
                // bosses.
                BossTimerAt(s.pos + Vector3.up * (colossus ? 14f : s.dragon ? 9f : 5f), def.name, s.respawnAt - Time.time, def.fx);
            }
            SeaBossTimers((p, n, t, c) =>
            {
                // 67600 is 260², so sea boss timers show within 260 flat units.
                if (Combat.Flat(p - pp).sqrMagnitude < 67600f)
                    BossTimerAt(p, n, t, c);
            });
        }

        private void BossTimerAt(Vector3 world, string name, float left, Color c)
        {
            // The anchor bobs 0.25 units up and down at 1.6 rad/s; a negative screen z means the
            // point is behind the camera, and the box is skipped.
            Vector3 sp = cam.WorldToScreenPoint(world + Vector3.up * Mathf.Sin(Time.time * 1.6f) * 0.25f);
            if (sp.z < 0f) return;
            float x = sp.x / Gui.Scale;
            // Screen y is flipped because GUI y grows downward, and both axes are divided by
            // Gui.Scale into GUI units.
            float y = (Screen.height - sp.y) / Gui.Scale;
            // The time is rounded up, so 75.2 seconds gives 76 and the clock reads "1:16"; 0.3
            // seconds reads "0:01", never "0:00".
            int secs = Mathf.CeilToInt(left);
            string clock = (secs / 60) + ":" + (secs % 60).ToString("00");
            // The width grows 9 per name character plus 40, kept between 200 and 380; a
            // 20-character name gives 220.
            float w = Mathf.Clamp(name.Length * 9f + 40f, 200f, 380f);
            Rect box = new Rect(x - w / 2f, y - 30f, w, 60f);
            Gui.RoundRect(box, new Color(0.03f, 0.03f, 0.06f, 0.78f), 12f);
            Gui.RoundFrame(box, new Color(c.r, c.g, c.b, 0.85f), 1.5f, 12f);
            Gui.TextFit(new Rect(box.x + 10f, box.y + 4f, box.width - 20f, 24f), name, 15, c, TextAnchor.MiddleCenter, 1);
            Gui.Text(new Rect(box.x, box.y + 28f, box.width, 26f), "volta em " + clock, 18, Color.white, TextAnchor.MiddleCenter, 1);
        }

        // ============ missão secundária da Patrulheira Bram ============
        private BramQuest BramCur
        {
            get
            {
                // bramQ indexes BramQuests; a value past the end means every hunt is done and
                // returns null, which the callers treat as nothing to offer.
                if (Save.bramQ < 0 || Save.bramQ >= BramQuests.Length) return null;
                return BramQuests[Save.bramQ];
            }
        }

        /// <summary>
        /// bramState 0 means not accepted, 1 in progress and 2 ready to turn in; this moves an
        /// in-progress quest that already holds 50 kills to state 2, capping progress at 50.
        /// </summary>
        private void BramFixProgress()
        {
            if (Save.bramState == 1 && Save.bramProg >= 50)
            {
                Save.bramProg = 50;
                Save.bramState = 2;
            }
        }

        // qualquer abate conta
        private void BramOnKill(MonsterDef d, Vector3 pos)
        {
            BramQuest q = BramCur;
            if (q == null || Save.bramState != 1 || d == null) return;
            // Progress is capped at 50. Reaching it completes and rewards the quest on the spot,
            // and BramComplete resets bramState to 0, so the state-2 dialog reward is reached only
            // through BramFixProgress.
            Save.bramProg = Mathf.Min(50, Save.bramProg + 1);
            if (Save.bramProg >= 50)
            {
                BramComplete();
                return;
            }
            // The floating text appears only for kills below the goal.
            Fx.Text(q.title + "  " + Save.bramProg + "/" + 50, pos + Vector3.up * 3.5f, SideBlue, 0.85f, 1.4f);
        }

        private void BramComplete()
        {
            BramQuest q = BramCur;
            if (q == null) return;
            Save.gold += q.gold;
            GainXp(q.xp);
            // bramQ is advanced before the chat message is built, so the BramCur check there sees
            // the next quest, or null after the last one.
            Save.bramQ++;
            Save.bramState = 0;
            Save.bramProg = 0;
            ShowQuestDone("MISSÃO SECUNDÁRIA CONCLUÍDA", q.title, "Derrotou " + 50 + " monstros", "de Patrulheira Bram", SideBlue, q.xp, q.gold,
                System.Array.Empty<(string, Color)>());
            AddChat("Sistema", "Missão concluída: " + q.title + " (" + q.xp + " XP e " + q.gold + " Ygras)."
                + (BramCur != null ? " A Patrulheira Bram tem outra caçada para você." : ""), SideBlue);
            Sfx.Play(Snd.Victory, 0.7f, 1.2f, 0f);
            Sfx.Play(Snd.Coin, 0.8f, 1f, 0.06f);
            // Saving comes last, so the stored file holds the new quest index and the reset state
            // together.
            WorldSave.Save();
        }

        private void OpenBramDialog()
        {
            // Progress is repaired first so a saved quest at 50 kills opens the state-2 reward
            // branch.
            BramFixProgress();
            Dialog d = new Dialog { title = NpcBram, color = SideBlue };
            BramQuest q = BramCur;
            MqStep step = MqCur;
            // The extra lead-in appears only while the main quest's current step is a kill step
            // given by Bram and in progress; the remaining count is clamped at 0.
            string lead = step.kind == MqKind.Kill && step.npc == NpcBram && Save.mainState == 1
                ? "Você chegou rápido! Mas a estrada atrás de você ainda está cheia de monstros. Derrote mais "
                  + Mathf.Max(0, step.count - Save.mainProg) + " e volte a falar comigo.\n\n"
                : "";
            if (q == null)
            {
                d.text = lead + "Os prados nunca estiveram tão tranquilos. Obrigada por tudo, de verdade!";
                d.Add("Até mais", Close);
            }
            else if (Save.bramState == 0)
            {
                d.text = lead + q.intro + "\n\nRecompensa: " + q.xp + " XP e " + q.gold + " Ygras";
                d.Add("Aceitar: " + q.title, () =>
                {
                    // Accepting starts the count at 0 and saves at once, so the quest survives a
                    // reload.
                    Save.bramState = 1;
                    Save.bramProg = 0;
                    Fx.Banner("MISSÃO SECUNDÁRIA", q.title, SideBlue, 2.4f);
                    Sfx.Play(Snd.Click, 0.6f, 1.1f, 0f);
                    WorldSave.Save();
                    Close();
                }).F();
                d.Add("Agora não", Close);
            }
            else if (Save.bramState == 1)
            {
                d.text = lead + q.title + ": " + Save.bramProg + "/" + 50 + " monstros derrotados.\nOs prados contam com você!";
                d.Add("Até mais", Close);
            }
            else
            {
                d.text = "Incrível, você conseguiu! Os prados agradecem.";
                // This reward branch gives the same gold, XP and index advance as BramComplete,
                // but shows floating gold text in place of the quest-done screen and chat message.
                d.Add("Receber recompensa (" + q.xp + " XP, " + q.gold + " Ygras)", () =>
                {
                    Save.gold += q.gold;
                    if (player != null)
                        Fx.Text("+" + q.gold + " Ygras", player.transform.position + Vector3.up * 2.2f, SideBlue, 1f, 1.3f);
                    GainXp(q.xp);
                    Save.bramQ++;
                    Save.bramState = 0;
                    Save.bramProg = 0;
                    Sfx.Play(Snd.Coin, 0.8f, 1f, 0.06f);
                    WorldSave.Save();
                    Close();
                }).F();
            }
            // The dialog is built fully before it is assigned to dialog.
            dialog = d;
        }

        private Color BramCrystal()
        {
            if (BramCur == null) return Color.clear;
            // Blue while there is something to do with Bram (a quest to accept or one to turn in);
            // grey while the hunt is under way.
            return Save.bramState != 1 ? SideBlue : QuestGrey;
        }

        // linha no rastreador de Q
        private void BramQuestEntry(List<QEntry> list)
        {
            BramFixProgress();
            BramQuest q = BramCur;
            // Nothing is listed when all quests are done or the current one is not accepted yet.
            if (q == null || Save.bramState == 0) return;
            string status = Save.bramState != 1
                ? "Pronta para entregar à Patrulheira Bram"
                : "Em andamento  " + Save.bramProg + "/" + 50;
            list.Add(new QEntry
            {
                key = "bram", main = false, col = SideBlue, title = q.title,
                goal = Save.bramState != 1
                    ? "Concluída"
                    : "Derrote monstros (qualquer tipo, qualquer lugar)  " + Save.bramProg + "/" + 50,
                status = status, body = q.intro,
                reward = "Recompensa: " + q.xp + " XP e " + q.gold + " Ygras",
                foot = "Patrulheira Bram, na estrada dos Prados"
            });
        }

        // ============ teclas 1-4 e recargas ============
        private static int ClassKey(int w, int k)
        {
            // Packs weapon and key into one int, unique while k stays in 0..15; w = 3, k = 2 gives
            // 50.
            return w * 16 + k;
        }

        private float ClassCdLeft(int w, int k)
        {
            // A key with no stored time has never been used, so it counts as ready.
            if (!classReadyAt.TryGetValue(ClassKey(w, k), out float readyAt)) return 0f;
            return Mathf.Max(0f, readyAt - Time.time);
        }

        private void SetClassCd(int w, int k, float secs)
        {
            // Negative durations are clamped to 0, so the key is ready at once.
            classReadyAt[ClassKey(w, k)] = Time.time + Mathf.Max(0f, secs);
        }

        private void ResetKeyCooldowns()
        {
            // Clears the buff cooldowns, the class skill map and the current weapon's own key
            // cooldowns; other weapons' keyCd arrays are not touched here.
            for (int i = 0; i < buffCd.Length; i++) buffCd[i] = 0f;
            classReadyAt.Clear();
            if (player != null && player.weapon != null)
            {
                for (int i = 0; i < player.weapon.keyCd.Length; i++) player.weapon.keyCd[i] = 0f;
            }
        }

        // aliados vivos do time no raio (e até 8 u de altura), sempre com o jogador
        private List<Fighter> PartyAround(float radius = 12f)
        {
            List<Fighter> list = new List<Fighter>();
            if (player == null) return list;
            Vector3 pp = player.transform.position;
            foreach (Fighter f in fighters)
            {
                // Keeps living, non-monster fighters on the player's team, within the flat radius
                // and 8 units of height.
                if (f == null || !f.IsAlive || f.isMonster || f.team != player.team) continue;
                Vector3 fp = f.transform.position;
                if (Combat.Flat(fp - pp).magnitude > radius || Mathf.Abs(fp.y - pp.y) > 8f) continue;
                list.Add(f);
            }
            // The player is added last if the filters dropped them, for example while dead, so
            // callers always get at least one entry.
            if (!list.Contains(player)) list.Add(player);
            return list;
        }

        private int KeySlot(int w, int i)
        {
            EnsureKeySlots();
            // Weapon w owns slots w × 4 to w × 4 + 3; weapon 5 key 2 is slot 22. A bad index
            // returns −1, the same value as an empty key.
            int idx = w * 4 + i;
            if (Save.keySlots == null || w < 0 || i < 0 || i >= 4 || idx >= Save.keySlots.Length) return -1;
            return Save.keySlots[idx];
        }

        private void SetKeySlot(int w, int i, int code)
        {
            EnsureKeySlots();
            int idx = w * 4 + i;
            // Out-of-range writes are ignored rather than growing the array.
            if (Save.keySlots == null || w < 0 || i < 0 || i > 3 || idx >= Save.keySlots.Length) return;
            Save.keySlots[idx] = code;
        }

        // códigos >= 100 são habilidades de classe; abaixo, golpes do repertório da arma
        private bool KeyCodeOpen(int w, int code)
        {
            // The order matters: negatives and weapon-2 locks are rejected first, then class
            // skills use their own unlock check, and pool moves past PoolCount are refused.
            if (code < 0 || GrimLocked(w, code)) return false;
            if (code >= 100) return ClassSkills.Unlocked(Save, w, code - 100);
            Weapon weapon = WeaponRegistry.Sample(w);
            if (code >= weapon.PoolCount) return false;
            if (weapon.PoolIsAsc(code)) return AscensionTree.Ascended(Save, w);
            int mask = PassiveTree.UnlockMask(Save, w);
            // A pool move is open if the weapon always allows it, or if its bit is set in the
            // passive unlock mask; the code < 31 check keeps 1 << code within the positive bits of
            // an int.
            return weapon.AlwaysOpen(code) || (code < 31 && (mask & (1 << code)) != 0);
        }

        private bool GrimLocked(int w, int code)
        {
            // Only weapon 2 has locks: class skills that ClassSkills marks hidden, and pool moves
            // from code 2 up that are not ascension moves, so pool codes 0 and 1 stay open.
            if (w != 2 || code < 0) return false;
            if (code >= 100) return ClassSkills.HiddenSkill(w, code - 100);
            return code >= 2 && !WeaponRegistry.Sample(w).PoolIsAsc(code);
        }

        // limpa das teclas e do loadout da arma 2 o que ela não pode usar
        private void FixGrimKeys()
        {
            // Runs once per Save object; grimFixed is set before any change, so later
            // EnsureKeySlots calls skip it.
            if (Save == null || ReferenceEquals(grimFixed, Save) || Save.keySlots == null || Save.keySlots.Length < 12) return;
            grimFixed = Save;
            bool changed = false;
            for (int i = 0; i < 4; i++)
            {
                // Slots 8 to 11 belong to weapon 2 (2 × 4). Any pool move there is cleared,
                // because weapon 2's keys take only class skills.
                int code = Save.keySlots[8 + i];
                if (code >= 0 && (code < 100 || GrimLocked(2, code)))
                {
                    Save.keySlots[8 + i] = -1;
                    changed = true;
                }
            }
            if (Save.loadout != null && Save.loadout.Length >= 6)
            {
                int a = Save.LoadoutA(2);
                int b = Save.LoadoutB(2);
                if (GrimLocked(2, a) || GrimLocked(2, b))
                {
                    // A locked move is replaced by 0 or 1, whichever differs from the other slot.
                    // For example, a = 3, b = 5 gives a = 0 and then b = 1; a = 0, b = 4 keeps a
                    // and sets b = 1.
                    if (GrimLocked(2, a)) a = b == 0 ? 1 : 0;
                    if (GrimLocked(2, b) || b == a) b = a == 1 ? 0 : 1;
                    Save.loadout[4] = a;
                    Save.loadout[5] = b;
                    // The equipped weapon's live slots are updated only when weapon 2 is the one
                    // in hand.
                    if (player != null && Save.weapon == 2 && player.weapon != null)
                        player.weapon.SetSlots(a, b);
                    changed = true;
                }
            }
            // The freed keys are refilled with open class skills; changed covers only the clears
            // and loadout edits above.
            AutoFillKeys(2);
            if (changed) WorldSave.Save();
        }

        // 42 armas x 4 teclas
        private void EnsureKeySlots()
        {
            if (Save == null) return;
            // FixGrimKeys needs an array that already covers weapon 2's slots, so it runs here
            // only once the array is full size.
            if (!ReferenceEquals(grimFixed, Save) && Save.keySlots != null && Save.keySlots.Length >= 168)
                FixGrimKeys();
            // 168 is 42 weapons × 4 keys. A shorter array is copied into a new one with its
            // entries kept and the new slots set to −1.
            if (Save.keySlots != null && Save.keySlots.Length >= 168) return;
            bool fresh = Save.keySlots == null;
            int[] slots = new int[168];
            for (int i = 0; i < slots.Length; i++)
                slots[i] = Save.keySlots != null && i < Save.keySlots.Length ? Save.keySlots[i] : -1;
            Save.keySlots = slots;
            // Only a save that had no key array gets the automatic fill and the chat notice; a
            // grown array keeps its new slots empty.
            if (!fresh) return;
            foreach (int w in WeaponRegistry.ClassicAll)
            {
                if (w < 42) AutoFillKeys(w);
            }
            if (player != null)
                AddChat("Sistema", "As teclas 1-4 agora são habilidades da arma: monte a barra de cada arma no K (painel da esquerda). Os buffs gerais saíram da árvore e os pontos voltaram; cada arma tem buffs próprios na constelação dela.", Gui.Accent);
        }

        private void AutoFillKeys(int w)
        {
            // Weapons the player doesn't own are left untouched.
            if (!Save.OwnsWeapon(w)) return;
            Weapon weapon = WeaponRegistry.Sample(w);
            int a = Save.LoadoutA(w);
            int b = Save.LoadoutB(w);
            List<int> codes = new List<int>();
            // Class skills are offered first, then open pool moves that aren't already the
            // weapon's A or B loadout; weapon 2 gets class skills only. Once all four keys are
            // full, PlaceInFreeKey drops the rest.
            for (int i = 0; i < ClassSkills.Count(w); i++)
            {
                if (KeyCodeOpen(w, 100 + i)) codes.Add(100 + i);
            }
            if (w != 2)
            {
                for (int i = 0; i < weapon.PoolCount; i++)
                {
                    if (i != a && i != b && KeyCodeOpen(w, i)) codes.Add(i);
                }
            }
            foreach (int code in codes) PlaceInFreeKey(w, code);
        }

        private bool PlaceInFreeKey(int w, int code)
        {
            // A pool move already in the A or B loadout, or one already on a key of this weapon,
            // is refused, so no code appears twice.
            if (code < 100 && (code == Save.LoadoutA(w) || code == Save.LoadoutB(w))) return false;
            for (int i = 0; i < 4; i++)
            {
                if (Save.keySlots[w * 4 + i] == code) return false;
            }
            for (int i = 0; i < 4; i++)
            {
                // Any negative value counts as empty, and the first empty key from the left is
                // taken.
                if (Save.keySlots[w * 4 + i] < 0)
                {
                    Save.keySlots[w * 4 + i] = code;
                    return true;
                }
            }
            return false;
        }

        private string KeyName(int w, int code)
        {
            // Codes below 100 are looked up in the weapon's move pool and the rest as class skill
            // code − 100; KeyDesc and KeyCdMax split the same way.
            if (code < 100) return WeaponRegistry.Sample(w).PoolName(code);
            return ClassSkills.Get(w, code - 100).name;
        }

        private string KeyDesc(int w, int code)
        {
            if (code < 100) return WeaponRegistry.Sample(w).PoolDesc(code);
            return ClassSkills.Get(w, code - 100).desc;
        }

        private float KeyCdMax(int w, int code)
        {
            if (code < 100) return WeaponRegistry.Sample(w).PoolCd(code);
            return ClassSkills.Get(w, code - 100).cd;
        }

        private Color KeyColor(int w, int code)
        {
            if (code >= 100)
            {
                ClassSkillDef def = ClassSkills.Get(w, code - 100);
                // Summon skills take their colour from Summons.Colors with sub clamped to 0..7;
                // every other code uses the weapon's class colour.
                if (def.summon) return Summons.Colors[Mathf.Clamp(def.sub, 0, 7)];
            }
            return ClassSkills.ColorOf(w);
        }

        private void UpdateBuffSkills(float dt)
        {
            // The job tick and the perform cooldown run even when input is blocked, so timers keep
            // counting during chats and dialogs.
            JobTick(dt);
            UpdateClassPerformCd();
            if (player == null || InputLocked || chatOpen || dialog != null || dead || inSurvival)
            {
                // Blocked input also drops any queued key, so it can't fire once the block ends.
                keyQueued = -1;
                return;
            }
            if (perfKey >= 0 && player.weapon != null && player.weapon.PerformName != null && InputUtil.KeyDown(AVKey.C))
                StopClassPerform();
            // While SkillKeys is capturing a binding, key presses are not cast.
            if (SkillKeys.Capturing >= 0) return;
            for (int i = 0; i < 4; i++)
            {
                // SkillKeys bindings 2 to 5 map to keys 0 to 3.
                if (SkillKeys.Down(2 + i)) CastBuff(i, false);
            }
            // tecla apertada durante um golpe fica na fila por 0,4 s
            if (keyQueued >= 0)
            {
                if (Time.time - keyQueuedT > 0.4f)
                {
                    keyQueued = -1;
                    return;
                }
                if (player.weapon != null && !player.weapon.Busy)
                {
                    // The queue is cleared before the cast, so CastBuff starts with an empty
                    // queue; a queued key fires as soon as the weapon is no longer busy, within
                    // 0.4 seconds of keyQueuedT.
                    int queued = keyQueued;
                    keyQueued = -1;
                    CastBuff(queued, true);
                }
            }
        }
    }
}
