/*
 * Runs the farm animals of the island views each frame, places the fixed island utilities, and
 * draws the animal fair where pets are bought and released. UpdateFarmAnimals refreshes pen
 * markers every frame and their prompts every 0.4 s. It then ticks only the animals of views near
 * the player through TickAnimal, which relies on AnimalGround to pick walkable targets and follow
 * the terrain. SyncFixed asks the owner's plot to create each missing fixed object (kinds 140 to
 * 146); if that isn't done, it builds a local fallback that the next sync clears. The fair creates
 * pets with the same random-id build op that SyncFixed uses, and releases them with op 5.
 */
using System.Collections.Generic;
using UnityEngine;
using SelvaNex;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        void UpdateFarmAnimals(Vector3 pp)
        {
            float dt = Time.deltaTime, t = Time.time;
            // penPromptT counts down so prompt strings are rebuilt at most once per 0.4 s, while
            // icon visibility and spin still update every frame.
            penPromptT -= dt;
            bool promptTick = penPromptT <= 0f;
            if (promptTick) penPromptT = 0.4f;
            foreach (var pm in penMarks)
            {
                if (pm.icon == null || pm.v == null) continue;
                var o = pm.v.plot.FindObj(pm.id);
                long now = pm.v.Now;
                // When the pen object is gone, ready and hungry are both false, which hides both
                // marks.
                bool ready = o != null && pm.v.plot.PenReady(o, now, 0);
                bool hungry = o != null && pm.v.plot.PenHungry(pm.id);
                // The ready mark never shares the bowl icon.
                if (pm.icon.gameObject.activeSelf != ready) pm.icon.gameObject.SetActive(ready);
                // The bowl shows only when hungry and not ready, so at most one of the two marks
                // is visible.
                if (pm.hungry.gameObject.activeSelf != (hungry && !ready)) pm.hungry.gameObject.SetActive(hungry && !ready);
                if (ready)
                {
                    // A ready icon spins at 90 degrees per second and pulses its scale by up to 8
                    // percent.
                    pm.icon.rotation = Quaternion.Euler(0f, t * 90f, 0f);
                    pm.icon.localScale = Vector3.one * (1f + Mathf.Sin(t * 4f) * 0.08f);
                }
                if (hungry) pm.hungry.rotation = Quaternion.Euler(0f, t * 40f, 0f);
                if (promptTick && pm.it != null && o != null)
                {
                    // g is the good index used for GoodNames, PenSecs and Portions alike.
                    int g = PenIdx(o.kind);
                    // Only a viewer with canBuild gets the collect prompt; other viewers are told
                    // that only the owner collects.
                    if (ready) pm.it.prompt = pm.v.canBuild ? PenName(o.kind) + ": coletar " + HomeAnimals.GoodNames[g].ToLowerInvariant() : PenName(o.kind) + ": pronto (só o dono coleta)";
                    else if (hungry)
                    {
                        // The portion count depends on the pen's Extra value, and both feed
                        // options in the prompt show that same count.
                        int pn = HomeAnimals.Portions(g, pm.v.plot.Extra(pm.id));
                        pm.it.prompt = PenName(o.kind) + ": alimentar (" + FeedText(g, pn) + " ou " + RationText(pn) + ")";
                    }
                    else pm.it.prompt = PenName(o.kind) + ": " + HomeAnimals.GoodNames[g].ToLowerInvariant() + " em " + HomeAnimals.Left(BuildCore.PenSecs[g] - (now - pm.v.plot.pens[pm.id])) + "  •  carinho";
                }
            }
            foreach (var v in buildViews)
            {
                if (v.animals.Count == 0) continue;
                // Views whose origin lies farther than FallFxR from the player on the flat plane
                // are skipped, so their animals keep their last pose.
                bool frozenV = Combat.Flat(v.origin - pp).magnitude > FallFxR;
                foreach (var a in v.animals)
                {
                    if (a.t == null || frozenV) continue;
                    TickAnimal(a, pp, t, dt);
                }
            }
        }

        // Island ground: terrain beneath the animal, else the natural height column.
        float AnimalGround(FarmAnimal a, float x, float z, out bool ok)
        {
            // ok starts true and is cleared whenever the column is not walkable.
            ok = true;
            var v = a.v;
            RaycastHit hit;
            // The ray starts 4 above home height and reaches 9 down, so it only finds ground
            // between home.y+4 and home.y-5. It ignores triggers and any Fighter, and peek views
            // skip it.
            if (!v.peek && Physics.Raycast(new Vector3(x, a.home.y + 4f, z), Vector3.down, out hit, 9f, ~0, QueryTriggerInteraction.Ignore)
                && hit.collider.GetComponentInParent<Fighter>() == null)
            {
                // A normal with y below 0.6 is a slope steeper than about 53 degrees.
                if (hit.normal.y < 0.6f) ok = false;                 // walls/roofs are cliffs
                if (hit.point.y < v.origin.y + 0.2f) ok = false;     // falling off the island
                return hit.point.y;
            }
            // Without a physics hit, the natural height grid is read at the floored offset from
            // the view origin.
            if (v.nat != null)
            {
                int top = v.nat.Top(Mathf.FloorToInt(x - v.origin.x), Mathf.FloorToInt(z - v.origin.z));
                if (top <= 1) ok = false;
                return v.origin.y + top;
            }
            // With neither source, home height is returned with ok false, so callers refuse the
            // step instead of jumping.
            ok = false;
            return a.home.y;
        }

        void TickAnimal(FarmAnimal a, Vector3 pp, float t, float dt)
        {
            int k = a.kind;
            // bob decays toward zero at 1.5 per second and drives the hop added at the body offset
            // below.
            a.bob = Mathf.MoveTowards(a.bob, 0f, dt * 1.5f);
            // Kind 4 follows an analytic path with no ground checks and returns before the startle
            // and wander logic.
            if (k == 4)
            {   // chick: free bird flight above the island
                // phase gives each chick its own flight speed and offset.
                float f = t * (1.3f + (a.phase % 1f) * 0.8f) + a.phase;
                // The orbit radius swings around 0.8 with a per-chick extra, and the height bobs
                // 1.3 plus or minus 0.5 above home.
                var tgt = a.home + new Vector3(Mathf.Cos(f) * (0.8f + Mathf.Sin(f * 0.7f) * 0.6f + a.phase % 2f * 0.5f), 1.3f + Mathf.Sin(f * 1.9f) * 0.5f,
                    Mathf.Sin(f * 1.2f) * (0.8f + Mathf.Sin(f * 0.7f) * 0.6f + a.phase % 2f * 0.5f));
                var d = tgt - a.pos;
                a.pos = tgt;
                a.t.position = tgt;
                // Tiny moves are skipped so LookRotation never gets a near-zero vector.
                if (d.sqrMagnitude > 1e-6f) a.t.rotation = Quaternion.LookRotation(d.normalized);
                a.body.localScale = Vector3.one * (1f + Mathf.Sin(t * 60f + a.phase) * 0.05f);
                return;
            }
            // startle: a creature shies away from the nearby hero
            if (Combat.Flat(a.pos - pp).magnitude < (k == 0 ? 1.4f : 1f) && a.flee <= 0f)
            {
                Vector3 away = Combat.Flat(a.pos - pp).normalized;
                // If the player stands exactly on the animal, the flat direction is empty, so it
                // flees forward instead.
                if (away.sqrMagnitude < 0.01f) away = Vector3.forward;
                // The flee target is 2.5 away for kind 0, else 1.6. It is not checked for ground
                // here; the per-step check stops the animal at a cliff.
                a.target = a.pos + away * (k == 0 ? 2.5f : 1.6f);
                a.walking = true;
                a.flee = 1.2f;
                a.timer = 2f;
            }
            a.flee -= dt;
            a.timer -= dt;
            if (a.timer <= 0f)
            {
                // When a walk ends, the animal always idles; otherwise it idles with 45 percent
                // chance, for 1.5 to 4.5 s.
                if (a.walking || Random.value < 0.45f)
                {
                    a.walking = false;
                    a.timer = Random.Range(1.5f, 4.5f);
                }
                else
                {
                    float maxR = a.roam;
                    // Up to four points in the ring from 0.35 roam to roam around home are tried.
                    // If none is walkable, timer stays at or below zero and the choice repeats
                    // next frame.
                    for (int tries = 0; tries < 4; tries++)
                    {
                        // The angle covers a full turn of 2π radians.
                        float ang = Random.Range(0f, 6.2831855f), rad = Random.Range(maxR * 0.35f, maxR);
                        var c = a.home + new Vector3(Mathf.Cos(ang) * rad, 0f, Mathf.Sin(ang) * rad);
                        bool gok;
                        AnimalGround(a, c.x, c.z, out gok);
                        if (gok) { a.target = c; a.walking = true; a.timer = Random.Range(3f, 6f); break; }
                    }
                }
            }
            Vector3 dir = Combat.Flat(a.target - a.pos);
            float spd = a.speed * (a.flee > 0f ? 2.2f : 1f); // they run when startled
            // Within 0.15 of the target the animal counts as arrived and stops stepping.
            bool moving = a.walking && dir.magnitude > 0.15f;
            if (moving)
            {
                // The step is clamped to the remaining distance so it never overshoots: at speed 1
                // and dt 0.02 it moves 0.02.
                Vector3 st = dir.normalized * Mathf.Min(spd * dt, dir.magnitude);
                bool ok;
                float ny = AnimalGround(a, a.pos.x + st.x, a.pos.z + st.z, out ok);
                // A step is refused when the ground is not walkable or would change height by 1.1
                // or more; the animal then stops and idles 0.5 to 1.5 s.
                if (ok && Mathf.Abs(ny - a.pos.y) < 1.1f)
                {   // never walk off a cliff or into a wall
                    a.pos += st;
                    a.pos.y = Mathf.MoveTowards(a.pos.y, ny, dt * 6f); // smooth terrain glide
                }
                else { a.walking = false; a.timer = Random.Range(0.5f, 1.5f); }
                // Atan2(x, z) gives Unity yaw with zero along +Z, and the turn rate is 260 degrees
                // per second.
                a.yaw = Mathf.MoveTowardsAngle(a.yaw, Mathf.Atan2(dir.x, dir.z) * Mathf.Rad2Deg, dt * 260f);
            }
            else if (!a.walking && a.timer > 0f)
            {   // settling after having arrived (or reaching the spot you placed it on)
                // While idling, the height still eases toward the ground at 4 per second so a
                // placed animal settles onto the terrain.
                bool ok;
                float ny = AnimalGround(a, a.pos.x, a.pos.z, out ok);
                a.pos.y = Mathf.MoveTowards(a.pos.y, ny, dt * 4f);
            }
            a.t.position = a.pos;
            a.t.rotation = Quaternion.Euler(0f, a.yaw, 0f);
            // gait
            float wph = t * (k == 7 ? 9f : k == 0 || k == 6 ? 14f : 8f) + a.phase;
            float bounce = moving
                ? Mathf.Abs(Mathf.Sin(wph)) * (k == 7 ? 0.16f : k == 0 ? 0.05f : 0.035f)
                : Mathf.Sin(t * 2f + a.phase) * 0.006f;
            // The decaying bob adds a hop of up to 0.15 scaled by |sin(12t)| on top of the gait
            // bounce.
            a.body.localPosition = new Vector3(0f, bounce + a.bob * Mathf.Abs(Mathf.Sin(t * 12f)) * 0.15f, 0f);
            // Side-to-side roll only happens while moving, and kind 7 has none.
            a.body.localRotation = Quaternion.Euler(0f, 0f, moving ? Mathf.Sin(wph) * (k == 7 ? 0f : k == 0 || k == 6 ? 7f : 3f) : 0f);
            // nibbling/head
            float hph = !moving ? Mathf.Clamp01(Mathf.Sin(t * (k == 0 ? 3.1f : 0.9f) + a.phase * 2f) * 1.6f) : 0f;
            float px = k == 0 ? hph * 55f : hph * 32f;
            a.head.localRotation = Quaternion.Euler(px, !moving ? Mathf.Sin(t * 0.7f + a.phase) * 18f : 0f, 0f);
            // satisfaction by hunger/readiness: the view only.
            if (a.wool != null)
            {
                // The wool eases toward 1.12 when the pen is ready, 0.86 when hungry and 1
                // otherwise, at 0.6 per second.
                var o = a.v.plot.FindObj(a.pen);
                float s = o != null && a.v.plot.PenReady(o, a.v.Now, 0) ? 1.12f : a.v.plot.PenHungry(a.pen) ? 0.86f : 1f;
                float ws = Mathf.MoveTowards(a.wool.localScale.x, s, dt * 0.6f);
                a.wool.localScale = new Vector3(ws, ws, ws);
            }
        }

        // --- fixed island utilities (index 0..6 = ObjBench..ObjBench+4, bell altar, pet fair) ----
        static bool FixedIsUtil(int idx) => idx >= 0 && idx < 5;

        // Draw one fixed building (or utility). Returns the embedded royal bell for the altar, else null.
        Transform BuildFixedModel(Transform t, int idx, bool solid)
        {
            // Indices 0 to 4 map to utility kinds ObjBench+idx, 5 is the bell altar, and any other
            // index draws the fair.
            if (FixedIsUtil(idx)) { BuildUtilModel(t, ObjBench + idx, solid); return null; }
            if (idx == 5) return HomeBellAltar(t, solid);
            HomeFairModel(t, solid);
            return null;
        }

        // Its interaction (e-prompt).
        Interactable FixedInteractable(BuildView v, int idx, Vector3 pos, Transform t, Transform bell)
        {
            if (FixedIsUtil(idx)) return UtilInteractable(v, ObjBench + idx, pos, t);
            // The bell transform from BuildFixedModel is captured so using the altar rings that
            // bell before opening the island panel.
            if (idx == 5) return new Interactable { pos = pos, radius = 2f, prompt = "Ilha do Lar: visitas e expansão", available = () => inHome, use = () => { RingHomeBell(bell); OpenIslandPanel(); } };
            return new Interactable { pos = pos, radius = 2.6f, prompt = "Feira dos Animais", available = () => inHome, use = () => OpenHomeUi(6, 0) };
        }
        /// <summary>
        /// The same spot lookup feeds both SyncFixed and RestoreFixed, so a restored object returns
        /// exactly where it was first created.
        /// </summary>
        Vector3 FixedHomeLocal(int idx)
        {
            var s = HomeNature.Spots[FixedSpot[idx]];
            return HomeLocal(s.x, s.y);
        }
        /// <summary>
        /// Destroys the local fallback objects and unregisters their interactables; SyncFixedNow
        /// runs it first, so fallbacks never pile up across syncs.
        /// </summary>
        void ClearFixedFallback()
        {
            foreach (var g in fixedFallback) if (g != null) Destroy(g);
            fixedFallback.Clear();
            foreach (var it in fixedFallbackIts) interactables.Remove(it);
            fixedFallbackIts.Clear();
        }
        void SyncFixed(BuildView v)
        {   // guarded: creating a fixed object may re-sync the same view
            if (syncingFixed) return;
            syncingFixed = true;
            // The finally clears the flag even if SyncFixedNow throws, so later syncs are not
            // blocked.
            try { SyncFixedNow(v); }
            finally { syncingFixed = false; }
        }
        void SyncFixedNow(BuildView v)
        {
            ClearFixedFallback();
            // Fallbacks are cleared before this bail-out, so leaving the home view also removes
            // them.
            if (v == null || !v.island || v.peek || v != homeView) return;
            bool mine = v.mine && v.canBuild;
            bool land = false;
            for (int i = 0; i < 7; i++)
            {
                int kind = 140 + i;
                // A kind already present in the plot needs neither creation nor a fallback.
                if (v.plot.FindKind(kind) != null) continue;
                Vector3 raw = FixedHomeLocal(i);
                if (mine)
                {   // the owner creates the missing fixed object at its spot
                    int id;
                    // A random positive id is redrawn until no object in the plot uses it.
                    do { id = Random.Range(1, int.MaxValue); } while (v.plot.FindObj(id) != null);
                    // The kind sits in the low bits and the rotation from bit 16, so kind 142 with
                    // rotation 2 packs to 131214. On success the fallback is skipped; if DoOp
                    // refuses, a local fallback is built instead.
                    if (DoOp(v, new BuildOp(4, id, BuildCore.PackObj(raw.x, raw.y, raw.z), kind | FixedRot[i] << 16))) { land = true; continue; }
                }
                // not created here: the tool appears locally; the first editor to pass through will create
                // the authoritative object
                var fo = new GameObject("Fixo_" + i);
                fo.transform.SetParent(v.root, false);
                fo.transform.position = HomeWorld(raw);
                // Fixed rotations come in 45-degree steps.
                fo.transform.rotation = Quaternion.Euler(0f, FixedRot[i] * 45f, 0f);
                var bell = BuildFixedModel(fo.transform, i, true);
                var it = FixedInteractable(v, i, fo.transform.position, fo.transform, bell);
                // These interactables are tracked apart so ClearFixedFallback removes exactly
                // them.
                if (it != null) { interactables.Add(it); fixedFallbackIts.Add(it); }
                fixedFallback.Add(fo);
            }
            // Created ops are flushed once after the loop rather than per object.
            if (land) FlushOps(v);
        }
        bool RestoreFixed(int idx)
        {
            var v = homeView;
            // Only the owner with build rights on the home island may restore; anyone else gets a
            // toast and false.
            if (v == null || !inHome || !v.mine || !v.canBuild)
            { Toast("Só na sua ilha", "as ferramentas da ilha são refeitas na sua Ilha do Lar", C("ffd37f")); return false; }
            int kind = 140 + idx;
            Vector3 raw = FixedHomeLocal(idx);
            int pos = BuildCore.PackObj(raw.x, raw.y, raw.z);
            var cur = v.plot.FindKind(kind);
            bool ok;
            // An existing object is sent back to its spot and rotation with op 15; a missing one
            // is created with op 4, like in SyncFixed.
            if (cur != null) ok = DoOp(v, new BuildOp(15, cur.id, pos, FixedRot[idx]));
            else
            {
                int id;
                do { id = Random.Range(1, int.MaxValue); } while (v.plot.FindObj(id) != null);
                ok = DoOp(v, new BuildOp(4, id, pos, kind | FixedRot[idx] << 16));
            }
            if (!ok) return false;
            FlushOps(v);
            // A carried object is dropped so the restored tool isn't left held.
            if (bmCarry != 0) BmCancelCarry();
            using (NetSync.Local())
                Fx.Burst(HomeWorld(raw) + Vector3.up, BmCol, 18, 4f, 0.12f, 0.6f, 3f, 0.6f);
            return true;
        }

        void HomeFairModel(Transform p, bool solid)
        {
            // buildRec is swapped and restored at the end, so an outer recording is not disturbed
            // by this model.
            var prevRec = buildRec;
            // In solid mode, boxes are recorded under p and consumed by FlushRec; only the counter
            // and the side trough pass solid, so the rest is decorative.
            buildRec = solid ? new Dictionary<Transform, List<WorldGen.Box>> { [p] = new List<WorldGen.Box>() } : null;
            var wood = C("a87448"); var log = C("5a4231"); var straw = C("e8c860"); var red = C("d8483a"); var pc = C("f4efe4");
            HC(p, new Vector3(0f, 0.5f, 0f), new Vector3(2.6f, 1f, 0.9f), wood, false, solid);
            HC(p, new Vector3(0f, 1.04f, -0.05f), new Vector3(2.8f, 0.1f, 1.1f), C("c08a52"), false, false);
            HC(p, new Vector3(0f, 0.55f, -0.46f), new Vector3(2.4f, 0.12f, 0.03f), C("2a1812"), false, false);
            foreach (int sx in new[] { -1, 1 })
                foreach (int sz in new[] { -1, 1 })
                    HC(p, new Vector3(sx * 1.3f, 1.25f, sz * 0.55f), new Vector3(0.12f, 2.5f, 0.12f), log, false, false);
            // Seven 0.46-wide stripes alternate red and white, with centers from -1.38 to 1.38
            // across the awning.
            for (int i = 0; i < 7; i++) HC(p, new Vector3(-1.38f + i * 0.46f, 2.55f, -0.1f), new Vector3(0.46f, 0.12f, 1.6f), i % 2 == 0 ? red : pc, false, false);
            for (int i = 0; i < 7; i++) HC(p, new Vector3(-1.38f + i * 0.46f, 2.4f, -0.92f), new Vector3(0.46f, 0.22f, 0.06f), i % 2 == 0 ? red : pc, false, false);
            HC(p, new Vector3(0f, 2.95f, -0.2f), new Vector3(1.2f, 0.6f, 0.08f), C("1a1410"), false, false);
            HC(p, new Vector3(0f, 2.92f, -0.25f), new Vector3(0.22f, 0.18f, 0.02f), C("c03a2a"), false, false);
            for (int i = 0; i < 4; i++) HC(p, new Vector3(-0.15f + i * 0.1f, 3.08f - (i == 0 || i == 3 ? 0.04f : 0f), -0.25f), new Vector3(0.07f, 0.07f, 0.02f), C("e83a6a"), false, false);
            // feed trough (straw) with hay
            HC(p, new Vector3(-0.8f, 1.2f, -0.1f), new Vector3(0.45f, 0.2f, 0.4f), straw, false, false);
            for (int i = 0; i < 3; i++) HC(p, new Vector3(-0.92f + i * 0.12f, 1.33f, -0.1f), new Vector3(0.1f, 0.12f, 0.1f), C("c0a430"), false, false);
            // more troughs
            HC(p, new Vector3(0.05f, 1.2f, -0.1f), new Vector3(0.45f, 0.2f, 0.4f), straw, false, false);
            HC(p, new Vector3(0.05f, 1.36f, -0.1f), new Vector3(0.34f, 0.16f, 0.3f), pc, false, false);
            HC(p, new Vector3(0.85f, 1.2f, -0.1f), new Vector3(0.45f, 0.2f, 0.4f), straw, false, false);
            for (int i = 0; i < 3; i++) HC(p, new Vector3(0.75f + i * 0.1f, 1.34f, -0.1f), new Vector3(0.08f, 0.08f, 0.24f), C("f0eaf4"), false, false);
            // trough by the side
            HC(p, new Vector3(1.9f, 0.3f, 0.3f), new Vector3(0.8f, 0.6f, 0.6f), straw, false, solid);
            HC(p, new Vector3(1.9f, 0.7f, 0.3f), new Vector3(0.5f, 0.2f, 0.4f), C("f0d878"), false, false);
            // fence to the sides
            for (int i = 0; i < 4; i++) HC(p, new Vector3(-1.9f, 0.35f, -0.6f + i * 0.4f), new Vector3(0.08f, 0.7f, 0.08f), log, false, false);
            HC(p, new Vector3(-1.9f, 0.55f, 0f), new Vector3(0.06f, 0.08f, 1.3f), wood, false, false);
            HC(p, new Vector3(-1.9f, 0.3f, 0f), new Vector3(0.06f, 0.08f, 1.3f), wood, false, false);
            // oil lamp on the post, warm light
            HC(p, new Vector3(1.3f, 2.1f, -0.75f), new Vector3(0.24f, 0.3f, 0.24f), C("ffe8a0"), true, false);
            // The recorded boxes and the lamp glow are only made for solid builds.
            if (solid)
            {
                FlushRec();
                AddNightGlow(p.position + Vector3.up * 2.1f, C("ffe8a0"), 5f, 0.7f, true, 0.3f, 3f, p.position, 0.04f, 0f, 0.4f);
            }
            buildRec = prevRec;
        }

        /// <summary>
        /// Unlike AnimalGround, this always returns a height with no slope check. A null view gives
        /// 0, hits at or below origin.y+0.2 are ignored, and the grid height is at least 1 above
        /// origin.
        /// </summary>
        float IslandGround(BuildView v, float x, float z)
        {
            if (v == null) return 0f;
            RaycastHit hit;
            if (!v.peek && Physics.Raycast(new Vector3(x, v.origin.y + 60f, z), Vector3.down, out hit, 120f, ~0, QueryTriggerInteraction.Ignore)
                && hit.collider.GetComponentInParent<Fighter>() == null && hit.point.y > v.origin.y + 0.2f)
                return hit.point.y;
            if (v.nat != null) return v.origin.y + Mathf.Max(1, v.nat.Top(Mathf.FloorToInt(x - v.origin.x), Mathf.FloorToInt(z - v.origin.z)));
            return v.origin.y;
        }

        void SetupIslandPet(BuildView v, BuildObj o, Transform go, Vector3 pos)
        {
            // Kinds 150 to 159 become roaming pets; higher kinds become grazing farm animals.
            int ai = o.kind - 150;
            if (ai < 10)
            {   // pet: it roams your island
                // Peek views get no pet follower.
                if (v.peek) return;
                var pf = PetFollower.Create(go, null, ai, 0, pos + Vector3.up * 0.1f);
                pf.roam = true;
                pf.roamHome = pos;
                pf.roamRadius = 8f;
                // The ground lambda captures v, so the pet keeps sampling this island's surface.
                pf.roamGround = (x, z) => IslandGround(v, x, z);
            }
            else
            {   // farm animal: it lives there and grazes
                var fa = MakeAnimal(go, 8, o.id);
                // pen holds the object's id, so the wool satisfaction check reads this object's
                // pen state.
                fa.pen = o.id;
                fa.v = v;
                fa.home = pos;
                fa.roam = 9f;
                fa.pos = pos;
                fa.target = pos;
                fa.yaw = Random.Range(0f, 360f);
                // A random first timer staggers the animals' first decisions.
                fa.timer = Random.Range(0.5f, 2.5f);
                fa.t.position = pos;
                v.animals.Add(fa);
            }
        }

        void DrawFairUi()
        {
            var area = HomeFrame(1180, 760, "Feira dos Animais", "bichos soltos para alegrar a ilha, bichos a mais para os abrigos e abrigos novos", out bool backOnly);
            if (backOnly) return;
            Gui.Gold(new Rect(area.xMax - 190, area.y - 70, 160, 28), Save.gold, 16, TextAnchor.UpperLeft);
            float tw = 200;
            for (int i = 0; i < FairTabs.Length; i++)
                if (Gui.PillTab(new Rect(area.x + i * (tw + 8), area.y, tw, 36), FairTabs[i], FairTabIcons[i], FairCol, homeUiTab == i, 14)) { homeUiTab = i; homeScroll = Vector2.zero; }
            var m = new Rect(area.x, area.y + 50, area.width, area.height - 50);
            var v0 = homeView;
            // Buying is gated twice: on the home island, and only by its owner with build rights.
            if (v0 == null || !inHome) { Gui.Text(m, "a Feira só funciona na Ilha do Lar", 16, Gui.GlassSub, TextAnchor.MiddleCenter); return; }
            if (!v0.mine || !v0.canBuild) { Gui.Text(m, "só o dono da ilha compra na Feira", 16, Gui.GlassSub, TextAnchor.MiddleCenter); return; }
            // Tab 0 shows pets, tab 1 the herd, and any other value the pens.
            switch (homeUiTab)
            {
                case 0: FairPets(v0, m); return;
                case 1: FairHerd(v0, m); return;
                default: FairPens(v0, m); return;
            }
        }

        // --- tab 0: pets: roam the island ------------------------------------
        void FairPets(BuildView v, Rect m)
        {
            int n = v.plot.PetCount();
            Gui.Text(new Rect(m.x, m.y, m.width, 22), "Na sua ilha: " + n + " de " + 12 + "  •  eles passeiam perto da Feira; para soltar, use a lista embaixo de cada um", 13, Gui.GlassSub, TextAnchor.MiddleLeft);
            var g = new Rect(m.x, m.y + 30, m.width, m.height - 30);
            // Cards take 215 each (205 plus a 10 gap), the last needs no gap, and 18 is left for
            // the scrollbar. A width of 1100 gives 5 columns, so the 11 cards need 3 rows, 726
            // high.
            int cols = Mathf.Max(1, Mathf.FloorToInt((g.width - 18 + 10) / 215f));
            int rows = Mathf.CeilToInt(11 / (float)cols);
            homeScroll = GUI.BeginScrollView(g, homeScroll, new Rect(0, 0, g.width - 18, rows * 242f));
            for (int i = 0; i < 11; i++)
            {
                int k = 150 + i;
                var card = new Rect(i % cols * 215, i / cols * 242, 205, 232);
                var c = HomeAnimals.PetColor(i);
                HomeCard(card, FairCol, false, false);
                DrawIcon(new Rect(card.x + 54.5f, card.y + 8, 96, 96), ObjIcon(k), "paw", c);
                Gui.TextFit(new Rect(card.x + 8, card.y + 108, 189, 22), HomeAnimals.PetName(i), 16, Color.white, TextAnchor.MiddleCenter, FontStyle.Bold);
                int have = 0; BuildObj first = null;
                // have counts this kind in the plot, and first keeps the last match as the one to
                // release.
                foreach (var po in v.plot.objs) if (po.kind == k) { have++; first = po; }
                Gui.Text(new Rect(card.x + 8, card.y + 130, 189, 18), have > 0 ? "na ilha: " + have : "passeia pela ilha", 12, Gui.GlassSub, TextAnchor.MiddleCenter);
                int price = HomeAnimals.PetPrice[i];
                if (Gui.Button(new Rect(card.x + 12, card.yMax - 84, 181, 36), price.ToString("N0") + " Ygras", C("e0a94a"), 14, false)) FairBuyPet(v, i);
                // holding at least one, you can let it go: it returns to the nature zone, no refund
                if (have > 0 && Gui.Button(new Rect(card.x + 12, card.yMax - 42, 181, 30), "soltar um (sem reembolso)", Gui.PanelLight, 11, false))
                {
                    // The object is captured before the dialog opens, so the confirm action
                    // releases that one.
                    var rm = first;
                    dialog = new Dialog { title = "Soltar " + HomeAnimals.PetName(i) + "?", color = FairCol, text = "Ele volta para a natureza e sai da sua ilha." };
                    // Op 5 removes the object by id; it is flushed and saved only when DoOp
                    // accepts it.
                    dialog.Add("Soltar", () => { dialog = null; if (DoOp(v, new BuildOp(5, rm.id, 0, 0))) { FlushOps(v); WorldSave.Save(); } });
                    dialog.Add("Ficar com ele", () => dialog = null).F();
                }
            }
            GUI.EndScrollView();
        }
        void FairBuyPet(BuildView v, int i)
        {
            int price = HomeAnimals.PetPrice[i];
            // The cap of 12 is checked before gold, and BmFree skips the gold check.
            if (v.plot.PetCount() >= 12) { Toast("Ilha cheia", "no máximo " + 12 + " bichos soltos", C("ffd37f")); return; }
            if (!BmFree && Save.gold < price) { Toast("Ygras insuficientes", HomeAnimals.PetName(i) + " custa " + price.ToString("N0"), C("ffd37f")); return; }
            // appears near the feira with some variety
            var feira = v.plot.FindKind(146);
            // The pet appears around the fair object (kind 146) if one exists, else around the
            // player, both relative to the view origin.
            Vector3 lp = feira != null ? new Vector3(BuildCore.OX(feira.pos), BuildCore.OY(feira.pos), BuildCore.OZ(feira.pos)) : (Vector3)player.transform.position - v.origin;
            float ang = Random.value * Mathf.PI * 2f; lp += new Vector3(Mathf.Cos(ang) * 3.5f, 0, Mathf.Sin(ang) * 3.5f);
            // The height comes from IslandGround in world space and is converted back to a height
            // relative to the origin.
            lp.y = IslandGround(v, v.origin.x + lp.x, v.origin.z + lp.z) - v.origin.y;
            int id; do { id = Random.Range(1, int.MaxValue); } while (v.plot.FindObj(id) != null);
            int kpos = BuildCore.PackObj(lp.x, lp.y, lp.z);
            // Gold is only taken after the op is accepted, so a refused op costs nothing.
            if (!DoOp(v, new BuildOp(4, id, kpos, 150 + i))) return;
            if (!BmFree) Save.gold -= price;
            FlushOps(v);
            Sfx.Play(Snd.Coin, 0.7f, 1.1f, 0f);
            Toast("Feira dos Animais", HomeAnimals.PetName(i) + " chegou na sua ilha!", FairCol);
            using (NetSync.Local()) Fx.Burst(v.origin + lp + Vector3.up * 0.6f, C("ff7ab0"), 12, 2.5f, 0.12f, 0.7f, -1.5f, 0.6f);
            WorldSave.Save();
        }
    }
}
