/*
 * Builds the Kitchen map's props and runs the fun monsters and their bosses. BagFillPools and
 * PickFunBoss choose what may spawn. BuildKitchen and the border builders scatter boxes, colliders
 * and blocker records through AddC, AddCol, blockers and Block. Each frame BagMobTick drives
 * quotes, ambient effects, ice-cream puddles and boss timers. Boss moves run inside HostRec so
 * their projectiles are recorded for the network. The timer dictionaries keyed by Fighter (mobT,
 * bossT1, bossT2) and the mobPuddles list are shared across frames, and BagMobReset clears them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public partial class SurvivorsMode : MonoBehaviour
    {
        /// <summary>
        /// Adds monsters to pool, elitePool and corruptPool. Contains checks stop duplicates when
        /// this runs again, but pool and elitePool are never cleared here, so they only grow. Only
        /// corruptPool is rebuilt, as an exact copy of pool.
        /// </summary>
        void BagFillPools()
        {
            // The map index is clamped to 0..4, so runMap 7 reads list 4 and runMap -1 reads list
            // 0.
            int mk = Mathf.Clamp(runMap, 0, 4);
            foreach (string nm in BagPools[mk])
            {
                // Names that give no definition (null) are skipped silently.
                MonsterDef d = MonsterDefs.FunNamed(nm);
                if (d != null && !pool.Contains(d)) pool.Add(d);
            }
            if (stageLevel >= 1)
                foreach (string nm in BagPoolExtra[mk])
                {
                    MonsterDef d = MonsterDefs.FunNamed(nm);
                    if (d != null && !pool.Contains(d)) pool.Add(d);
                }
            // If no name resolved, every fun monster becomes eligible, so the pool is never left
            // empty.
            if (pool.Count == 0) pool.AddRange(MonsterDefs.Fun);
            foreach (MonsterDef e in MonsterDefs.FunElites)
                if (!elitePool.Contains(e)) elitePool.Add(e);
            // Refilled after pool is complete, so it also holds the stage-extra monsters.
            corruptPool.Clear();
            corruptPool.AddRange(pool);
        }

        /// <summary>
        /// Returns a random boss id not yet in usedBosses, so each boss comes once per cycle.
        /// Example: with 4 bosses and 3 used, only the fourth can come; on the next call all are
        /// used, so the cycle restarts. It returns -1 only when FunBosses is empty.
        /// </summary>
        int PickFunBoss()
        {
            List<int> opt = new List<int>();
            foreach (MonsterDef bd in MonsterDefs.FunBosses)
                if (!usedBosses.Contains(bd.id)) opt.Add(bd.id);
            if (opt.Count == 0)
            {
                usedBosses.Clear();
                foreach (MonsterDef bd in MonsterDefs.FunBosses) opt.Add(bd.id);
            }
            if (opt.Count == 0) return -1;
            // The int overload of Random.Range excludes its maximum, so the index runs from 0 to
            // Count-1.
            int pick = opt[UnityEngine.Random.Range(0, opt.Count)];
            usedBosses.Add(pick);
            return pick;
        }

        // ---- borda de falésias ao fundo da orla ----
        void CopaBorder(Pal p)
        {
            // Cliffs sit 20 units inside the map half-size at random x steps of 60–110. Each cliff
            // is 6 stacked slabs whose width shrinks by sqrt(1 - 0.9t²): slab 0 is full width and
            // slab 5 (t≈0.83) is about 0.61 of it.
            float edge = MapHalf - 20f;
            for (float x = -edge; x < edge; x += R(60f, 110f))
            {
                float height = R(45f, 85f);
                float width = R(24f, 40f);
                // Every cliff is placed on the +z side only, jittered between -6 and +8 around the
                // edge.
                float z = edge + R(-6f, 8f);
                Color rock = Jit(H("7a7468"), 0.06f);
                for (int k = 0; k < 6; k++)
                {
                    float t = k / 6f;
                    float rw = width * Mathf.Sqrt(1f - t * t * 0.9f);
                    // Slab thickness height/6 + 1 is larger than the step height/6, so the slabs
                    // overlap with no gaps. Only the top slab (k == 5) is shaded.
                    AddC(new Vector3(x, height * t, z), new Vector3(rw * 2f, height / 6f + 1f, rw * 1.6f),
                         k == 5 ? Shade(rock, 1.1f) : rock, false);
                }
                // Each cliff also gets a lower side boulder, offset toward -x and -z.
                AddC(new Vector3(x - width * 0.4f, height * 0.35f, z - width * 0.5f),
                     new Vector3(width, height * 0.4f, width * 0.6f), Jit(H(""), 0.08f), false);
            }
        }

        // ---- Cozinha: talheres, pratos, panelas, açúcar, saleiros, cereal e pão gigantes ----
        void BuildKitchen(Pal p)
        {
            // Each prop type gets up to AK(n) tries. A try whose PickSpot fails is dropped, so the
            // counts are upper limits. Builders that take k use it to vary their shape or color.
            for (int k = 0; k < AK(16); k++)
            {
                Vector3 at;
                if (PickSpot(4f, 0.6f, 4f, out at)) GiantCutlery(at, k);
            }
            for (int k = 0; k < AK(20); k++)
            {
                Vector3 at;
                if (PickSpot(4.5f, 0.6f, 4f, out at)) PlateStack(at, k);
            }
            for (int k = 0; k < AK(12); k++)
            {
                Vector3 at;
                if (PickSpot(6f, 0.8f, 5f, out at)) GiantPot(at, k);
            }
            for (int k = 0; k < AK(60); k++)
            {
                Vector3 at;
                if (PickSpot(1.4f, 0.6f, 2f, out at)) SugarCube(at);
            }
            for (int k = 0; k < AK(14); k++)
            {
                Vector3 at;
                if (PickSpot(3f, 0.6f, 3f, out at)) Shakers(at);
            }
            for (int k = 0; k < AK(24); k++)
            {
                Vector3 at;
                if (PickSpot(2.4f, 0.6f, 2f, out at)) CerealRing(at, k);
            }
            for (int k = 0; k < AK(18); k++)
            {
                Vector3 at;
                if (PickSpot(3f, 0.6f, 3f, out at)) BreadLoaf(at);
            }
            // cubinhos de açúcar em volta de cada poça
            foreach (Vector3 pl in pools)
            {
                for (int k = 0; k < 3; k++)
                {
                    float ang = R(0f, Mathf.PI * 2f);
                    float dist = pl.z + R(3f, 6f);
                    float x = pl.x + Mathf.Cos(ang) * dist;
                    float z = pl.y + Mathf.Sin(ang) * dist;
                    float gy;
                    // A cube is placed only where FlatSpot accepts the ground, and it sits on the
                    // height FlatSpot returns.
                    if (FlatSpot(x, z, 0.8f, 0.5f, out gy)) SugarCube(new Vector3(x, gy, z));
                }
            }
        }

        /// <summary>
        /// The handle is 8 alternating blocks from -4 to +4.4 along fwd, with the head at +6. AddC
        /// takes no rotation, so box sizes mix |fwd| and |side| to stretch along the yaw. Example:
        /// yaw 0 gives fwd (0,0,1) and side (1,0,0), so each handle box is 1.2 by 1.5.
        /// </summary>
        void GiantCutlery(Vector3 b, int i)
        {
            Color handle = H("");
            Color steel = H("e8ecf2");
            float yaw = R(0f, 180f);
            Vector3 fwd = Quaternion.Euler(0f, yaw, 0f) * Vector3.forward;
            Vector3 side = Vector3.Cross(Vector3.up, fwd);
            for (int k = 0; k < 8; k++)
            {
                AddC(b + fwd * (k * 1.2f - 4f) + Vector3.up * 0.45f,
                     new Vector3(Mathf.Abs(fwd.x) * 1.3f + Mathf.Abs(side.x) * 1f + 0.2f, 0.9f,
                                 Mathf.Abs(fwd.z) * 1.3f + Mathf.Abs(side.z) * 1f + 0.2f),
                     k % 2 == 0 ? handle : steel, false);
            }
            Vector3 head = b + fwd * 6f + Vector3.up * 0.5f;
            // i % 3 picks the head: three parallel prongs, one wide flat blade, or one square
            // block.
            if (i % 3 == 0)
            {
                for (int t = -1; t <= 1; t++)
                    AddC(head + side * (t * 1.1f) + fwd * 1.2f,
                         new Vector3(Mathf.Abs(fwd.x) * 3f + 0.5f, 0.7f, Mathf.Abs(fwd.z) * 3f + 0.5f), steel, false);
            }
            else if (i % 3 == 1)
            {
                AddC(head + fwd * 1.2f,
                     new Vector3(Mathf.Abs(fwd.x) * 5f + Mathf.Abs(side.x) * 2.4f + 0.3f, 0.5f,
                                 Mathf.Abs(fwd.z) * 5f + Mathf.Abs(side.z) * 2.4f + 0.3f), steel, false);
            }
            else
            {
                AddC(head + fwd * 1.2f, new Vector3(3.2f, 1.2f, 3.2f), steel, false);
            }
            // The collider is 12 long along fwd, centred at +1, so it spans -5 to +7. That covers
            // the handle and the head.
            AddCol(b + fwd * 1f + Vector3.up * 0.5f,
                   new Vector3(Mathf.Abs(fwd.x) * 12f + 1.5f, 1f, Mathf.Abs(fwd.z) * 12f + 1.5f));
            // The blocker reach is a fixed 4, whatever the yaw.
            blockers.Add(new Vector4(b.x, b.z, 4f, 0f));
        }

        /// <summary>
        /// Stacks 3 to 8 plates (mr.Next(6) gives 0..5), each 0.5 higher with a small random
        /// offset, and puts one colored item on top. Example with count 4: plates sit from y 0.25
        /// to 1.75, the item at 2.4, and the collider is 2.4 tall centred at 1.2.
        /// </summary>
        void PlateStack(Vector3 b, int i)
        {
            int count = 3 + mr.Next(6);
            for (int k = 0; k < count; k++)
            {
                float r = R(3.6f, 4.2f);
                Vector3 off = new Vector3(R(-0.3f, 0.3f), 0f, R(-0.3f, 0.3f));
                Vector3 at = b + off + Vector3.up * (0.25f + k * 0.5f);
                AddC(at, new Vector3(r * 2f, 0.4f, r * 2f), H(""), false);
                // A thinner, slightly wider disc at the same height forms each plate's rim.
                AddC(at, new Vector3(r * 2.04f, 0.18f, r * 2.04f), H(""), false);
            }
            AddC(b + Vector3.up * (count * 0.5f + 0.4f), new Vector3(2f, 0.5f, 1.4f), H(i % 2 == 0 ? "c86a3a" : "e8c048"), false);
            AddCol(b + Vector3.up * (count * 0.25f + 0.2f), new Vector3(8f, count * 0.5f + 0.4f, 8f));
            blockers.Add(new Vector4(b.x, b.z, 4.2f, 0f));
        }

        /// <summary>
        /// The body is a box 2r wide and 5–8 tall, with a band at mid height. A lid and knob go on
        /// top and two handles stand out r + 0.8 to each side at 3/4 height. The collider matches
        /// the body and the blocker reach is r + 0.5.
        /// </summary>
        void GiantPot(Vector3 b, int i)
        {
            Color body = i % 2 == 0 ? H("") : H("e84848");
            float height = R(5f, 8f);
            float r = R(5f, 6f);
            AddC(b + Vector3.up * (height * 0.5f), new Vector3(r * 2f, height, r * 2f), body, false);
            AddC(b + Vector3.up * (height * 0.5f), new Vector3(r * 2.04f, height * 0.15f, r * 2.04f), Shade(body, 0.85f), false);
            AddC(b + Vector3.up * (height + 0.2f), new Vector3(r * 2.1f, 0.4f, r * 2.1f), H(""), false);
            AddC(b + Vector3.up * (height + 0.7f), new Vector3(1.2f, 0.8f, 1.2f), H(""), false);
            foreach (float s in new float[] { -1f, 1f })
                AddC(b + new Vector3(s * (r + 0.8f), height * 0.75f, 0f), new Vector3(1.6f, 0.5f, 1f), H(""), false);
            AddC(b + Vector3.up * (height + 2f), new Vector3(2f, 1.4f, 2f), new Color(1f, 1f, 1f), true);
            AddCol(b + Vector3.up * (height * 0.5f), new Vector3(r * 2f, height, r * 2f));
            blockers.Add(new Vector4(b.x, b.z, r + 0.5f, 0f));
        }

        /// <summary>
        /// The cube is sunk 0.1 into the ground. Its blocker goes through Block with reach 0.6·s,
        /// not through blockers.Add, so s = 2 gives 1.2.
        /// </summary>
        void SugarCube(Vector3 b)
        {
            float s = R(1.2f, 2f);
            AddC(b + Vector3.up * (s * 0.5f - 0.1f), Vector3.one * s, H("fffaf4"), false);
            AddC(b + new Vector3(s * 0.2f, s - 0.05f, 0f), new Vector3(s * 0.4f, 0.04f, s * 0.4f), H(""), false);
            AddCol(b + Vector3.up * (s * 0.5f), Vector3.one * s);
            Block(b, s * 0.6f);
        }

        /// <summary>
        /// Two shakers sit at x -1.6 and +1.6 (k·3.2 - 1.6). Each has its own 6.8-tall collider,
        /// but the pair shares one blocker of reach 3.4.
        /// </summary>
        void Shakers(Vector3 b)
        {
            foreach (int k in new int[] { 0, 1 })
            {
                Vector3 at = b + new Vector3(k * 3.2f - 1.6f, 0f, 0f);
                Color cap = k == 0 ? H("") : H("");
                AddC(at + Vector3.up * 3f, new Vector3(2f, 6f, 2f), H("e8f4fa"), false);
                AddC(at + Vector3.up * 2.5f, new Vector3(1.8f, 4.6f, 1.8f), k == 0 ? H("") : H(""), false);
                AddC(at + Vector3.up * 6.4f, new Vector3(2.1f, 0.8f, 2.1f), cap, false);
                AddCol(at + Vector3.up * 3.4f, new Vector3(2f, 6.8f, 2f));
            }
            blockers.Add(new Vector4(b.x, b.z, 3.4f, 0f));
        }

        /// <summary>
        /// 8 blocks are set every 45° on a circle of radius 1.6–2.2. The color cycles through the 5
        /// hues by i, so i = 7 takes the third. One square collider covers the whole ring, hole
        /// included.
        /// </summary>
        void CerealRing(Vector3 b, int i)
        {
            string[] hues = { "ff8a3a", "ffd04a", "ff6aa8", "8aff6a", "6ac8ff" };
            Color c = H(hues[i % hues.Length]);
            float r = R(1.6f, 2.2f);
            for (int k = 0; k < 8; k++)
            {
                float ang = k * Mathf.PI / 4f;
                AddC(b + new Vector3(Mathf.Cos(ang) * r, 0.5f, Mathf.Sin(ang) * r), new Vector3(1.2f, 1f, 1.2f), Jit(c, 0.06f), false);
            }
            Block(b, r + 0.6f);
            AddCol(b + Vector3.up * 0.5f, new Vector3(r * 2f + 1f, 1f, r * 2f + 1f));
        }

        /// <summary>
        /// Every size is scaled by s from 1 to 1.6, except the score-mark thickness of 0.15. The 4
        /// marks sit at x = -2.2, -0.7, 0.8 and 2.3 times s. The blocker reach is 3.6·s.
        /// </summary>
        void BreadLoaf(Vector3 b)
        {
            float s = R(1f, 1.6f);
            AddC(b + Vector3.up * (1.2f * s), new Vector3(7f * s, 2.4f * s, 3.4f * s), H("d8954a"), false);
            AddC(b + Vector3.up * (2.2f * s), new Vector3(6f * s, 1f * s, 2.8f * s), H("e8b06a"), false);
            for (int k = 0; k < 4; k++)
                AddC(b + new Vector3((-2.2f + k * 1.5f) * s, 2.75f * s, 0f), new Vector3(0.8f * s, 0.15f, 2.2f * s), H("f6d08a"), false);
            AddCol(b + Vector3.up * (1.3f * s), new Vector3(7f * s, 2.6f * s, 3.4f * s));
            blockers.Add(new Vector4(b.x, b.z, 3.6f * s, 0f));
        }

        // ---- borda da Cozinha: paredão de madeira nos quatro lados ----
        void KitchenBorder(Pal p)
        {
            // Sides 0 and 1 run along x at z = ±edge, and sides 2 and 3 run along z at x = ±edge.
            // Segments are 16 long every 16 units. across swaps the x and z sizes, so the long
            // dimension always follows the wall.
            float edge = MapHalf - 22f;
            for (int side = 0; side < 4; side++)
            {
                for (float t = -edge; t < edge; t += 16f)
                {
                    float x = side == 0 || side == 1 ? t : side == 2 ? edge : -edge;
                    float z = side == 0 ? edge : side == 1 ? -edge : t;
                    Color wood = Jit(H("b88a5a"), 0.05f);
                    bool across = side >= 2;
                    AddC(new Vector3(x, 9f, z), new Vector3(across ? 6f : 16f, 18f, across ? 16f : 6f), wood, false);
                    AddC(new Vector3(x, 18.4f, z), new Vector3(across ? 7f : 16.4f, 0.8f, across ? 16.4f : 7f), H(""), false);
                    // A 1-tall strip at mid height is 6.2 deep against a wall 6 thick, so it
                    // stands 0.1 out of each face.
                    AddC(new Vector3(x, 9f, z), new Vector3(across ? 6.2f : 1f, 1f, across ? 1f : 6.2f), H(""), false);
                }
            }
        }

        /// <summary>
        /// Returns true when the theme has handled this ground point, which skips the normal
        /// detail, and false to let normal detail run. Themes other than 1 and 4 always return
        /// false.
        /// </summary>
        bool BagDetail(float x, float gy, float z, int i, Pal p)
        {
            if (BagTheme == 1) // ---- orla ----
            {
                // dd is how far z lies past the shoreline at this x. Below 0, and in the 55–81
                // band, nothing is drawn but true is still returned.
                float dd = z - CopaShore(x);
                if (dd < 0f || (dd > 55f && dd < 81f)) return true; // mar + faixa de areia ficou pro modelo da praia
                if (dd < 55f)
                {
                    // For 0 ≤ dd < 55: i % 5 == 0 places a small chip colored by parity. Failing
                    // that, i % 17 == 0 places a two-strip cross. Example: i = 34 gives the cross,
                    // i = 10 gives a chip.
                    if (i % 5 == 0)
                        AddC(new Vector3(x, gy + 0.04f, z), new Vector3(0.18f, 0.06f, 0.14f),
                             i % 2 == 0 ? H("c44a3a") : H("e89a38"), false);
                    else if (i % 17 == 0)
                    {
                        AddC(new Vector3(x, gy + 0.03f, z), new Vector3(0.5f, 0.04f, 0.12f), H("f2c4b0"), false);
                        AddC(new Vector3(x, gy + 0.03f, z), new Vector3(0.12f, 0.04f, 0.5f), H("f2c4b0"), false);
                    }
                    return true;
                }
                return false; // no resto o chão segue o detalhe normal
            }
            // Always true, so the normal detail never runs in this theme. i % 3 wins over i % 5,
            // so i = 15 is a crumb and i = 5 is a neon strip with ns[1]. The strip's last flag is
            // set only on stage 2.
            if (BagTheme == 4) // migalhas e faixas neon no chão
            {
                if (i % 3 == 0)
                    AddC(new Vector3(x, gy + 0.05f, z), new Vector3(R(0.2f, 0.4f), 0.1f, R(0.2f, 0.4f)), Jit(H("e8b06a"), 0.1f), false);
                else if (i % 5 == 0)
                {
                    string[] ns = { "ff6aa8", "6ac8ff", "ffd04a", "8aff6a" };
                    AddC(new Vector3(x, gy + 0.03f, z), new Vector3(0.3f, 0.06f, 0.08f), H(ns[i % 4]), stageLevel == 2);
                }
                return true;
            }
            return false;
        }

        void BuildCopaSea()
        {
            GameObject sea = new GameObject("MarDeCopacabana");
            sea.transform.SetParent(mapRoot, false);
            // The sea is parented under mapRoot with local coordinates and built from the map
            // half-size and the stage.
            sea.AddComponent<BagSea>().Build(this, MapHalf, stageLevel);
        }

        /// <summary>
        /// Public access to CopaShore for callers outside this class.
        /// </summary>
        public float CopaShoreAt(float x)
        {
            return CopaShore(x);
        }

        /// <summary>
        /// When the timer runs out it is reset to 1.4–2.6 s, even if no one speaks. Reservoir
        /// sampling keeps the n-th candidate with chance 1/n, so one of 3 nearby fun monsters each
        /// speaks with chance 1/3. It takes only one pass over the list.
        /// </summary>
        void BagMobQuotes(float dt)
        {
            bagQuoteT -= dt;
            if (bagQuoteT > 0f) return;
            bagQuoteT = UnityEngine.Random.Range(1.4f, 2.6f);
            Vector3 cam = CamPos();
            Fighter pick = null; int n = 0;
            foreach (Fighter f in fighters)
            {
                if (f == null || !f.isMonster || !f.IsAlive || f.monsterDef == null || !f.monsterDef.fun) continue;
                // Squared distances are compared (576), which skips a square root. Only monsters
                // within 24 units of the camera can speak.
                if ((f.transform.position - cam).sqrMagnitude > 24f * 24f) continue;
                n++;
                if (UnityEngine.Random.Range(0, n) == 0) pick = f; // reservatório — no máx. um a cada 1.4–2.6 s
            }
            if (pick == null) return;
            // Elites take the lines of the base monster with the same model. A monster with no
            // entry in MobLines stays silent.
            string keyName = pick.monsterDef.elite ? BaseName(pick.monsterDef) : pick.monsterDef.name;
            string[] lines;
            if (!MobLines.TryGetValue(keyName, out lines)) return;
            // Monsters with a BagPurpleSparkle get text 1.35 times larger. The text height also
            // grows with the monster's scale.
            float ks = pick.GetComponent<BagPurpleSparkle>() != null ? 1.35f : 1f;
            BagFx.Say(pick.transform, lines[UnityEngine.Random.Range(0, lines.Length)],
                      pick.monsterDef.color, 2f, (1.6f + pick.monsterDef.scale * 1.2f) * ks, true);
        }

        /// <summary>
        /// Returns the name of the first fun monster sharing the elite's model, or the elite's own
        /// name when none matches.
        /// </summary>
        static string BaseName(MonsterDef e)
        {
            foreach (var d in MonsterDefs.Fun) if (d.model == e.model) return d.name;
            return e.name;
        }
        /// <summary>
        /// Clearing the Fighter-keyed timers stops old cooldowns carrying into a new run. The quote
        /// timer starts at 3 s, which delays the first line.
        /// </summary>
        void BagMobReset()
        {
            foreach (var pu in mobPuddles) if (pu.t != null) Destroy(pu.t.gameObject);
            mobPuddles.Clear();
            mobT.Clear(); bossT1.Clear(); bossT2.Clear();
            bagQuoteT = 3f;
        }
        /// <summary>
        /// Runs every frame. Ambient effects run on every machine, but puddle drops and boss
        /// attacks run only on the host for fighters it controls (not puppets), so they are not
        /// repeated on clients.
        /// </summary>
        void BagMobTick(float dt)
        {
            BagMobQuotes(dt);
            bool host = !NetClient;
            for (int i = 0; i < fighters.Count; i++)
            {
                Fighter f = fighters[i];
                if (f == null || !f.isMonster || !f.IsAlive || f.monsterDef == null) continue;
                if (!f.monsterDef.fun) continue;           // resto do jogo intocado
                MonsterDef d = f.monsterDef;
                Vector3 p = f.transform.position;
                // efeitos discretos
                if (UnityEngine.Random.value < dt * 2f && Fx.ExtraOk(p, 1, 30f))
                {
                    // The chance dt·2 per frame gives about two effects per second per monster at
                    // any frame rate, further limited by Fx.ExtraOk.
                    if (d.model == MModel.FunPot)
                        Fx.Mote(p + Vector3.up * (0.9f * d.scale), Vector3.up * 1.5f + UnityEngine.Random.insideUnitSphere * 0.3f,
                                new Color(1f, 1f, 1f), new Color(1f, 1f, 1f, 0f), 0.14f, 0.8f);
                    else if (d.model == MModel.FunChicken)
                        Fx.Sparks(p + Vector3.up * (0.85f * d.scale), Vector3.up, new Color(1f, 0.7f, 0.2f), 2, 4f, 1f, 0.2f);
                    else if (d.model == MModel.FunCloud)
                        Fx.Mote(p + Vector3.up * (1.2f * d.scale) + UnityEngine.Random.insideUnitSphere * 0.5f,
                                Vector3.down * 4f, new Color(0.6f, 0.85f, 1f), new Color(0.6f, 0.85f, 1f), 0.06f, 0.4f);
                    else if (d.model == MModel.FunIceCream)
                        Fx.Mote(p + Vector3.up * 0.6f, Vector3.down * 0.8f, d.color, d.color, 0.07f, 0.6f);
                }
                if (host && !f.puppet)
                {
                    if (d.model == MModel.FunIceCream)
                    {
                        // A new fighter reads 0 from TryGetValue, so it drops a puddle on its
                        // first tick and then every 1.8 s.
                        float t; mobT.TryGetValue(f, out t); t -= dt;
                        if (t <= 0f) { t = 1.8f; AddPuddle(p, d.elite ? 2f : 1.4f, d.color); }
                        mobT[f] = t;
                    }
                    if (d.boss) BossTick(f, dt);
                }
            }
            // poças decaindo (+ lentidão no jogador que pisa nelas)
            for (int i = mobPuddles.Count - 1; i >= 0; i--)
            {
                // The loop runs backward so RemoveAt does not skip the next puddle.
                Puddle pu = mobPuddles[i];
                pu.life -= dt;
                if (pu.life <= 0f)
                {
                    if (pu.t != null) Destroy(pu.t.gameObject);
                    mobPuddles.RemoveAt(i); continue;
                }
                // Shrinks over the last 0.6 s: life 0.3 gives scale 0.5, with a floor of 0.05.
                if (pu.t != null && pu.life < 0.6f) pu.t.localScale = Vector3.one * Mathf.Max(0.05f, pu.life / 0.6f);
                if (player != null && player.IsAlive)
                {
                    // Only the local player is checked. Slow(0.4) is applied again on every frame
                    // the player stays within the radius.
                    float d0 = Combat.Flat(player.transform.position - pu.p).magnitude;
                    if (d0 < pu.r) player.Slow(0.4f);
                }
            }
        }
        void AddPuddle(Vector3 p, float r, Color c)
        {
            // Past 24 puddles the oldest is removed before the new one is added, so at most 25
            // exist. Its object is destroyed too.
            if (mobPuddles.Count > 24) { var old = mobPuddles[0]; if (old.t != null) Destroy(old.t.gameObject); mobPuddles.RemoveAt(0); }
            p.y = GroundY(p.x, p.z) + 0.03f;
            Puddle pu = new Puddle { p = p, life = 5f, r = r };
            // Without root the puddle gets no visual but still slows and expires, since pu.t is
            // null-checked everywhere.
            if (root != null)
            {
                pu.t = VoxelFactory.Pivot(root, p, "Poca");
                VoxelFactory.Cube(pu.t, Vector3.zero, new Vector3(r * 1.8f, 0.03f, r * 1.5f), c, false, false, false, "v");
                VoxelFactory.Cube(pu.t, new Vector3(r * 0.3f, 0.005f, -r * 0.2f), new Vector3(r * 0.9f, 0.03f, r * 0.8f), Color.Lerp(c, Color.white, 0.35f), false, false, false, "v");
            }
            mobPuddles.Add(pu);
        }

        /// <summary>
        /// Each boss keeps two cooldowns in dictionaries. A value of 0 counts as unset and becomes
        /// 5 s for A and 9 s for B. Both keep counting below zero while no hero is within 40 units,
        /// so a move fires as soon as one comes close. A takes priority; when both are ready, B
        /// fires on the next tick. After that A repeats every 7 s and B every 11 s.
        /// </summary>
        void BossTick(Fighter f, float dt)
        {
            MonsterDef d = f.monsterDef;
            float t1, t2;
            bossT1.TryGetValue(f, out t1);
            bossT2.TryGetValue(f, out t2);
            if (t1 == 0f) t1 = 5f;
            if (t2 == 0f) t2 = 9f;
            t1 -= dt; t2 -= dt;
            float dist;
            Fighter target = NearestHero(f.transform.position, out dist);
            if (target != null && dist < 40f && !f.Busy)
            {
                if (t1 <= 0f) { t1 = 7f; HostRec(() => BossMoveA(f, target)); }
                else if (t2 <= 0f) { t2 = 11f; HostRec(() => BossMoveB(f, target)); }
            }
            bossT1[f] = t1; bossT2[f] = t2;
        }
        // roda com a gravação de mundo da rede ligada quando o online está ativo
        static void HostRec(Action a)
        {
            // A counter is used, not a bool, so nested calls keep recording until the outermost
            // ends. rec is read once, and finally decrements even if the action throws.
            bool rec = NetSync.WorldOn && I != null && I.NetOn;
            if (rec) NetSync.worldRec++;
            try { a(); } finally { if (rec) NetSync.worldRec--; }
        }

        // === Chefes: golpe A e golpe B por modelo
        HitInfo BossHit(Fighter f, float k, float stun = 0.25f)
        {
            // Damage is the definition's damage times k: dmg 20 with k 0.35 gives 7.
            HitInfo hi = new HitInfo();
            hi.attacker = f; hi.damage = f.monsterDef.dmg * k; hi.stun = stun;
            hi.fxColor = f.monsterDef.fx;
            return hi;
        }
        void BossSay(Fighter f, string text)
        {
            BagFx.Say(f.transform, text, f.monsterDef.color, 2.2f, 2f + f.monsterDef.scale * 1.4f, false);
        }
        void BossMoveA(Fighter f, Fighter target)
        {
            // Projectiles start at 1.2 times the boss's scale above its feet.
            MonsterDef d = f.monsterDef;
            Vector3 sp = f.transform.position + Vector3.up * (1.2f * d.scale);
            switch (d.model)
            {
                case MModel.FunBossPigeon: // MIGALHAS teleguiadas em leque
                {
                    for (int k = 0; k < 8; k++)
                    {
                        // A negative x rotation tilts forward upward, so the 8 crumbs fan out 45°
                        // apart, climbing at 30°, and then home in.
                        Vector3 dir = Quaternion.Euler(-30f, k * 45f, 0f) * Vector3.forward;
                        BagProj pr = BagProj.Fire(f, BagKind.Crumb, sp + dir, dir * 12f, BossHit(f, 0.35f, 0.25f), 3f, 1.6f);
                        pr.homing = 140f; pr.radius = 0.45f; pr.kb = 3f;
                        pr.Send();
                    }
                    BossSay(f, "Migalha pra todo mundo! RU!");
                    Sfx.Play(Snd.Honk, 0.7f, 0.6f, 0.06f);
                    break;
                }
                case MModel.FunBossFridge: // GELO DO FUNDO DO CONGELADOR
                {
                    for (int k = 0; k < 10; k++)
                    {
                        // 10 pieces land within 6 units of the target, each marked by a circle
                        // first. Each starts 0.6 higher than the last, so they land one after
                        // another. k % 3 == 0 gives 4 popsicles and 6 ice cubes.
                        Vector2 off = UnityEngine.Random.insideUnitCircle * 6f;
                        Vector3 lp = target.transform.position + new Vector3(off.x, 0f, off.y);
                        lp.y = GroundY(lp.x, lp.z);
                        Telegraph.Circle(lp, 1.4f, 0.9f, d.fx);
                        BagProj pr = BagProj.Fire(f, k % 3 == 0 ? BagKind.Popsicle : BagKind.IceCube,
                            lp + Vector3.up * (14f + k * 0.6f), Vector3.down * 2f, BossHit(f, 0.45f, 0.4f), 4f, 1.4f);
                        pr.gravity = 22f;
                        pr.explodeR = 1.5f; pr.explodeDmg = d.dmg * 0.45f; pr.kb = 4f;
                        // Slows only fighters that are not remote players.
                        pr.onHit = (Fighter h) => { if (!h.remotePlayer) h.Slow(1.5f); };
                        pr.Send();
                    }
                    BossSay(f, "Gelo do fundo do congelador!");
                    Sfx.Play(Snd.IceBig, 0.6f, 1.2f, 0.06f);
                    break;
                }
                case MModel.FunBossWasher: // CENTRÍFUGA — bolhas em espiral
                {
                    StartCoroutine(BubbleSpiral(f));
                    BossSay(f, "Ciclo de enxágue!");
                    break;
                }
                case MModel.FunBossPlates: // PRATOS EM LEQUE — voam e VOLTAM
                {
                    for (int k = 0; k < 12; k++)
                    {
                        // 12 plates spread 30° apart. Unlimited pierce (-1) and boomerang flight
                        // let them pass through targets on the way out and back.
                        Vector3 dir = Quaternion.Euler(0f, k * 30f, 0f) * Vector3.forward;
                        BagProj pr = BagProj.Fire(f, BagKind.Plate, sp + dir * 1.2f, dir * 15f, BossHit(f, 0.4f, 0.25f), 2.2f, 1.6f);
                        pr.pierce = -1; pr.radius = 0.7f; pr.kb = 6f;
                        pr.boomerang = true; pr.boomOut = 0.9f;
                        pr.Send();
                    }
                    BossSay(f, "LOUÇA VOANDO!");
                    Sfx.Play(Snd.Shatter, 0.6f, 1.4f, 0.06f);
                    break;
                }
            }
        }
        /// <summary>
        /// 18 steps, 0.09 s apart, make about 1.6 s. Each step turns 22°, so the two opposite arms
        /// sweep 396°, just over one full turn. The loop stops early if the boss dies or is
        /// destroyed.
        /// </summary>
        System.Collections.IEnumerator BubbleSpiral(Fighter f)
        {
            for (int k = 0; k < 18 && f != null && f.IsAlive; k++)
            {
                Vector3 sp = f.transform.position + Vector3.up * (1.2f * f.monsterDef.scale);
                for (int arm = 0; arm < 2; arm++)
                {
                    Vector3 dir = Quaternion.Euler(0f, k * 22f + arm * 180f, 0f) * Vector3.forward;
                    // The coroutine's steps run in later frames, after BossTick's HostRec has
                    // ended, so each shot is wrapped again to be recorded.
                    HostRec(() => {
                    BagProj pr = BagProj.Fire(f, BagKind.Bubble, sp + dir, dir * 9f, BossHit(f, 0.3f, 0.5f), 2.6f, 1.6f);
                    pr.radius = 0.55f; pr.kb = 2f;
                    pr.onEnd = (Vector3 pos) => // a bolha estoura no FINAL do voo
                    {
                        Sfx.Play(Snd.Pop, 0.3f, UnityEngine.Random.Range(0.9f, 1.4f), 0.06f);
                    };
                    pr.Send();
                    });
                }
                yield return new WaitForSeconds(0.09f);
            }
        }
        /// <summary>
        /// The pigeon boss spawns 4 relentless pigeons 3 units away to the north, east, south and
        /// west. The other three bosses start coroutines with the boss (and, for plates, the
        /// target).
        /// </summary>
        void BossMoveB(Fighter f, Fighter target)
        {
            MonsterDef d = f.monsterDef;
            Vector3 sp = f.transform.position;
            switch (d.model)
            {
                case MModel.FunBossPigeon: // REVOADA — chama pombos da praça
                {
                    MonsterDef pigeon = MonsterDefs.FunNamed("Pombo da Praça");
                    // If no definition is found, no pigeons spawn, but the line and sound still
                    // play.
                    if (pigeon != null)
                    {
                    for (int k = 0; k < 4; k++)
                    {
                        Vector3 off = Quaternion.Euler(0f, k * 90f, 0f) * Vector3.forward * 3f;
                        Fighter m = SpawnMob(pigeon, MobLevel, sp + off, 0.8f);
                        if (m != null && m.brain is MonsterBrain mb) mb.relentless = true;
                    }
                    }
                    BossSay(f, "RU-RU! ATAQUEM, SÚDITOS!");
                    Sfx.Play(Snd.Wind, 0.7f, 1.4f, 0.06f);
                    break;
                }
                case MModel.FunBossFridge: StartCoroutine(FridgeBlast(f)); break;
                case MModel.FunBossWasher: StartCoroutine(Centrifuge(f)); break;
                case MModel.FunBossPlates: StartCoroutine(ForkStabs(f, target)); break;
            }
        }
    }
}
