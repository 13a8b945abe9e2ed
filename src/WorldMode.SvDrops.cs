/*
 * Runs survival-mode world upkeep for WorldMode. Items on the ground fall, bounce, get pulled
 * toward the player, and are collected into the inventory and an on-screen pickup list. A coarse
 * far-terrain mesh is built on a worker task and swapped in on the main thread. Player stats,
 * hunger, warmth, weather, mana and spawn timers are also recomputed here. Drops share svDrops and
 * svFeed, which SvFlushDrops empties; the far mesh shares svFarTask, svFarGo and svFarMesh, which
 * SvClearFar resets.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Rendering;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        // ---------- itens no chão: queda, quique, ímã e coleta ----------
        private void SvUpdateDrops(Vector3 pp, float dt)
        {
            // Skips all work when there are no drops, no feed rows and no grab-pose timer running.
            if (svDrops.Count == 0 && svFeed.Count == 0 && svGrabT <= 0f) return;
            // Drops aim at a point 1.05 units above the player position, and every distance below
            // is measured to it.
            Vector3 head = pp + Vector3.up * 1.05f;
            float now = Time.time;
            // Pickup is blocked while the player is dead or the world is loading; in that state
            // magnetized drops are released below.
            bool canGrab = player != null && player.IsAlive && !dead && !svLoading;
            Camera cam = Camera.main;
            float reach = RippleSpeed + SvSkillReach();
            // Walks backwards so RemoveAt on the current index doesn't shift drops still to be
            // visited.
            for (int i = svDrops.Count - 1; i >= 0; i--)
            {
                SvDrop drop = svDrops[i];
                if (drop.t == null) { svDrops.RemoveAt(i); continue; }
                drop.age += dt;
                Vector3 pos = drop.t.position;
                float dist = (head - pos).magnitude;
                // A drop becomes magnetized once it is older than 0.35 s and within reach
                // (RippleSpeed plus the skill bonus), or after 25 s when within 48 units, so old
                // drops are pulled from further away.
                if (canGrab && !drop.magnet && ((drop.age > 0.35f && dist < reach) || (drop.age > 25f && dist < 48f)))
                {
                    drop.magnet = true;
                    // The starting kick goes up and away from the head, so the drop arcs out
                    // before the steering below bends it back.
                    drop.vel = Vector3.up * 3.5f + (pos - head).normalized * 1.2f;
                }
                if (drop.magnet)
                {
                    // Losing the ability to grab clears the magnet and sets landed false, so the
                    // drop falls under gravity next frame; continue also skips this frame's scale
                    // and spin update.
                    if (!canGrab) { drop.magnet = false; drop.landed = false; continue; }
                    // Target speed ramps from 7 to 22 as age*1.5 goes from 0 to 1; for example, at
                    // age 0.4 the speed is Lerp(7,22,0.6)=16.
                    float speed = Mathf.Lerp(7f, 22f, Mathf.Clamp01(drop.age * 1.5f));
                    Vector3 want = (head - pos).normalized * speed;
                    // Blending by 1-exp(-9dt) makes the steering depend only on elapsed time, so
                    // it behaves the same at any frame rate.
                    drop.vel = Vector3.Lerp(drop.vel, want, 1f - Mathf.Exp(-dt * 9f));
                    pos += drop.vel * dt;
                    drop.t.position = pos;
                    // Shrinks as the drop nears the head, using the distance from before this
                    // step: dist 0.7 gives scale 0.5, clamped to 0.4..1.
                    drop.scale = Mathf.Clamp(dist / 1.4f, 0.4f, 1f);
                    // Collected when the new position is within NarrIn of the head or the pre-step
                    // distance was under NarrOut.
                    if ((head - pos).magnitude < NarrIn || dist < NarrOut)
                    {
                        SvCollectDrop(drop, head);
                        Destroy(drop.t.gameObject);
                        svDrops.RemoveAt(i);
                        continue;
                    }
                }
                else if (!drop.landed)
                {
                    // Gravity is 4 in the wet state, otherwise GalHoldZ1.
                    drop.vel.y -= (drop.wet ? 4f : GalHoldZ1) * dt;
                    Vector3 next = pos + drop.vel * dt;
                    // The side test uses the next x and z at the current height, so only
                    // horizontal motion is blocked; id 255 counts as solid.
                    Vector3Int side = SvBlockOf(new Vector3(next.x, pos.y, next.z));
                    byte sideId = SvGet(side.x, side.y, side.z);
                    if (sideId == 255 || SvB.Solid(sideId))
                    {
                        // On a side hit, horizontal velocity reverses at a quarter of its size and
                        // this frame's horizontal move is cancelled.
                        drop.vel.x *= -0.25f;
                        drop.vel.z *= -0.25f;
                        next.x = pos.x;
                        next.z = pos.z;
                    }
                    float ground = SvDropGround(next);
                    // When SvDropGround returns NaN the drop is held in place with zero velocity
                    // and skips the rest of the frame, visuals included.
                    if (float.IsNaN(ground)) { drop.vel = Vector3.zero; continue; }
                    Vector3Int cell = SvBlockOf(next);
                    // Wet is recomputed from the block id at the new position, so it sets next
                    // frame's gravity.
                    drop.wet = SvGet(cell.x, cell.y, cell.z) == 8;
                    if (drop.wet)
                    {
                        // Wet motion loses 3*dt of its velocity each frame, about 5% at 60 fps.
                        drop.vel *= 1f - 3f * dt;
                        if (next.y < SvSeaY - 0.15f) drop.vel.y = Mathf.MoveTowards(drop.vel.y, 1.2f, 6f * dt);  // boia até a superfície
                    }
                    // 0.16 is the drop's resting height above the ground.
                    if (next.y - 0.16f <= ground)
                    {
                        next.y = ground + 0.16f;
                        // Falls faster than 2.6 units/s bounce, at most three times; for example,
                        // vel.y -5 comes back as +2.1, and horizontal speed is cut to 60%.
                        if (drop.vel.y < -2.6f && drop.bounces < 3)
                        {
                            drop.vel.y *= -0.42f;
                            drop.vel.x *= 0.6f;
                            drop.vel.z *= 0.6f;
                            drop.squash = 1f;
                            drop.bounces++;
                            // The click plays only on the first bounce and only within AltarTopR
                            // of the head point.
                            if (drop.bounces == 1 && dist < AltarTopR) Sfx.Play(Snd.Click, 0.12f, KPersp + UnityEngine.Random.value * NarrOut, 0f);
                        }
                        else
                        {
                            // Landing stops all motion and keeps at least 0.6 squash, so the
                            // settle shows a small squish.
                            drop.landed = true;
                            drop.vel = Vector3.zero;
                            drop.squash = Mathf.Max(drop.squash, 0.6f);
                        }
                    }
                    drop.t.position = next;
                }
                else
                {
                    float ground = SvDropGround(pos + Vector3.up * 0.2f);
                    // If the ground under a landed drop is now lower, as when its block was
                    // removed, the drop returns to falling.
                    if (!float.IsNaN(ground) && pos.y - NarrIn > ground + 0.05f) { drop.landed = false; continue; }
                    // Landed drops hover 0.32 above the ground and bob by ±0.07, with a per-drop
                    // phase so neighbours don't move in step.
                    if (!float.IsNaN(ground)) drop.t.position = new Vector3(pos.x, ground + 0.32f + Mathf.Sin(now * 2.4f + drop.phase) * 0.07f, pos.z);
                    // A chance of dt*0.6 per frame gives about 0.6 sparkles per second, and only
                    // for drops within 25 units.
                    if (UnityEngine.Random.value < dt * 0.6f && dist < 25f)
                    {
                        using (NetSync.Scope ns = NetSync.Local())
                        {
                            Fx.Mote(pos + UnityEngine.Random.insideUnitSphere * 0.2f, Vector3.up * 0.6f, new Color(1f, 0.95f, RollTime, 0.9f), new Color(1f, 0.9f, 0.5f, 0f), 0.05f, 0.6f, 0f);
                        }
                    }
                }
                // Squash decays at 4 per second, so a full squash lasts 0.25 s.
                drop.squash = Mathf.MoveTowards(drop.squash, 0f, dt * 4f);
                // The sine is 0 at squash 1, peaks at 0.4 at squash 0.5, and returns to 0, so the
                // deformation grows and then relaxes.
                float squish = Mathf.Sin(drop.squash * Mathf.PI) * 0.4f * (drop.squash > 0f ? 1f : 0f);
                // Stacks of more than one item are drawn 12% larger.
                float size = drop.scale * (drop.n > 1 ? 1.12f : 1f);
                drop.vis.localScale = new Vector3(size * (1f + squish), size * (1f - squish), size * (1f + squish));
                // Sprite drops face the camera; mesh drops spin on y and tumble on z only while
                // airborne.
                if (drop.sprite)
                {
                    if (cam != null) drop.vis.rotation = Quaternion.LookRotation(drop.vis.position - cam.transform.position);
                }
                else drop.vis.rotation = Quaternion.Euler(0f, now * 90f + drop.phase * 50f, drop.landed ? 0f : now * 200f);
            }
            if (svGrabT > 0f)
            {
                svGrabT -= dt;
                // The grab pose is cleared 0.28 s later, but only if the player isn't busy,
                // svMineKey is int.MinValue and no attack animation runs, so those poses aren't
                // cut off.
                if (svGrabT <= 0f && player != null && player.hasPose && !player.Busy && svMineKey == int.MinValue && svAtkAnimT < 0f) player.ClearPose();
            }
        }
        /// <summary>
        /// Credits the drop through SvAdd with the flag true and plays sound, particles and the
        /// reach pose; the caller destroys the object.
        /// </summary>
        private void SvCollectDrop(SvDrop drop, Vector3 at)
        {
            SvAdd(drop.id, drop.n, true);
            // Pickups less than 0.6 s apart raise the pitch by 0.07 up to 1.9, and a longer gap
            // resets it to 1.15; three quick pickups play at 1.15, 1.22 and 1.29.
            svPickPitch = Time.time - svPickT < 0.6f ? Mathf.Min(svPickPitch + 0.07f, 1.9f) : 1.15f;
            // Sounds closer than 0.045 s apart are skipped, but svPickT still updates, so the
            // pitch keeps climbing.
            if (Time.time - svPickT > 0.045f) Sfx.Play(Snd.Pop, NarrOut, svPickPitch, 0f);
            svPickT = Time.time;
            Color col = Color.Lerp(SvItems.ItemColor(drop.id), Color.white, 0.35f);
            using (NetSync.Scope ns = NetSync.Local())
            {
                Fx.Burst(at + player.facing * NarrOut, col, 6, GainLife, 0.06f, 0.35f, -1f, 0.6f, default(Color?));
                Fx.Mote(at + player.facing * NarrOut + Vector3.up * 0.2f, Vector3.up * 1.4f, new Color(1f, 1f, RiftClose, 1f), new Color(1f, 0.9f, 0.5f, 0f), 0.1f, 0.4f, 0f);
            }
            // The reach pose plays only in third person when nothing else drives the pose; svGrabT
            // lets SvUpdateDrops clear it.
            if (player != null && !player.Busy && svMineKey == int.MinValue && svAtkAnimT < 0f && !svFirstPerson)
            {
                player.Pose(new Vector3(-62f, -10f, AltarTopR), new Vector3(GalHoldZ0, 10f, -12f), new Vector3(22f, 0f, 0f), 30f);
                svGrabT = 0.28f;
            }
        }
        /// <summary>
        /// Puts every pending drop straight into the inventory (SvAdd with flag false), destroys
        /// their objects and empties both the drops and the pickup feed.
        /// </summary>
        private void SvFlushDrops()
        {
            foreach (SvDrop drop in svDrops)
            {
                if (drop == null) continue;
                if (drop.n > 0) SvAdd(drop.id, drop.n, false);
                if (drop.t != null) Destroy(drop.t.gameObject);
            }
            svDrops.Clear();
            svFeed.Clear();
        }

        // ---------- lista de coletas na tela ----------
        private void SvFeedAdd(int id, int n)
        {
            // Unscaled time keeps the feed timing independent of the game's time scale.
            float now = Time.unscaledTime;
            // A pickup whose id was shown in the last 3.2 s merges into that row: the count adds
            // up, the timer restarts and the pop replays.
            for (int i = 0; i < svFeed.Count; i++)
            {
                if (svFeed[i].id == id && now - svFeed[i].t < 3.2f)
                {
                    SvFeed row = svFeed[i];
                    row.n += n;
                    row.t = now;
                    row.pop = 1f;
                    svFeed[i] = row;
                    return;
                }
            }
            // New rows go at the end, and the list is then trimmed from the front to six rows.
            svFeed.Add(new SvFeed { id = id, n = n, t = now, pop = 1f });
            while (svFeed.Count > 6) svFeed.RemoveAt(0);
        }
        private void SvDrawFeed()
        {
            if (svFeed.Count == 0) return;
            float now = Time.unscaledTime;
            float x = Gui.W - 300f;
            float y = Gui.H - EgShowR;
            // Going backwards allows removal during the loop and puts the newest row in the lowest
            // slot.
            for (int i = svFeed.Count - 1; i >= 0; i--)
            {
                SvFeed row = svFeed[i];
                float age = now - row.t;
                // Rows older than RippleSpeed seconds are removed while drawing.
                if (age > RippleSpeed) { svFeed.RemoveAt(i); continue; }
                row.pop = Mathf.MoveTowards(row.pop, 0f, Time.unscaledDeltaTime * 4f);
                svFeed[i] = row;
                // Alpha stays 1 until the last 0.6 s of a row's life, then fades linearly to 0.
                float alpha = Mathf.Clamp01((RippleSpeed - age) / 0.6f);
                // New rows slide in from 60 px to the right over 0.15 s.
                float slide = Mathf.Clamp01(age / 0.15f);
                // The pop swells to 18% and settles, scaling the icon by up to 18% and the font by
                // 9%.
                float pop = Mathf.Sin(row.pop * Mathf.PI) * 0.18f;
                Rect box = new Rect(x + (1f - slide) * 60f, y, 270f, TrSpeed);
                Gui.RoundRect(box, new Color(0.04f, 0.06f, 0.08f, 0.62f * alpha), 10f);
                float icon = 26f * (1f + pop);
                SvIcons.Draw(new Rect(box.x + 8f + (26f - icon) / 2f, box.y + 4f + (26f - icon) / 2f, icon, icon), row.id, alpha);
                Color col = Color.Lerp(SvItems.ItemColor(row.id), Color.white, 0.55f);
                col.a = alpha;
                Gui.TextFit(new Rect(box.x + 42f, box.y, box.width - 48f, box.height), "+" + row.n + "  " + SvItems.Name(row.id), Mathf.RoundToInt(15f * (1f + pop * 0.5f)), col, TextAnchor.MiddleLeft, 1);
                // Each older row is drawn LairRSafe higher.
                y -= LairRSafe;
            }
        }

        // ---------- terreno distante (malha grossa montada em segundo plano) ----------
        private void SvUpdateFar(Vector3 pp)
        {
            if (svGen == null || svRoot == null) return;
            // A finished task is consumed on the main thread: a fault is logged, otherwise the
            // mesh is applied, and either way the slot is freed.
            if (svFarTask != null && svFarTask.IsCompleted)
            {
                if (svFarTask.IsFaulted) Debug.LogException(svFarTask.Exception);
                else SvApplyFar(svFarTask.Result);
                svFarTask = null;
            }
            // Only one build runs at a time.
            if (svFarTask != null) return;
            Vector3Int block = SvBlockOf(pp);
            // Shifting right and then left by 4 rounds down to a multiple of 16, negatives
            // included: -5 becomes -16.
            Vector2Int center = new Vector2Int(block.x >> 4 << 4, block.z >> 4 << 4);
            // Rebuilds only after the snapped centre has moved 40 blocks or more (squared distance
            // 1600).
            if (svFarHas && (center - svFarCenter).sqrMagnitude < 1600) return;
            svFarCenter = center;
            svFarHas = true;
            // Copies go into locals so the worker never reads fields the main thread may change.
            SvWorldGen gen0 = svGen;
            // For example, svViewR 8 gives a hole radius of 118.
            float hole = svViewR * 16 - 10f;
            int cx = center.x;
            int cz = center.y;
            svFarTask = Task.Run(() => SvBuildFar(gen0, cx, cz, hole));
        }
        private void SvApplyFar(SvFarOut o)
        {
            // Skipped if the root was torn down while the task ran.
            if (svRoot == null) return;
            // The object and mesh are created once and reused; later builds only replace the data.
            if (svFarGo == null)
            {
                svFarGo = new GameObject("SvLonge");
                svFarGo.transform.SetParent(svRoot, false);
                svFarGo.transform.position = svOrigin;
                svFarGo.AddComponent<MeshFilter>();
                MeshRenderer mr = svFarGo.AddComponent<MeshRenderer>();
                mr.sharedMaterial = gen.LitMat;
                mr.shadowCastingMode = ShadowCastingMode.Off;
                mr.receiveShadows = false;
            }
            if (svFarMesh == null)
            {
                svFarMesh = new Mesh { name = "SvLonge" };
                svFarGo.GetComponent<MeshFilter>().sharedMesh = svFarMesh;
            }
            svFarMesh.Clear();
            // UInt16 indices address at most 65535 vertices. The grid alone is 153*153=23409
            // vertices, and each island adds 8.
            svFarMesh.indexFormat = o.v.Count > 65000 ? IndexFormat.UInt32 : IndexFormat.UInt16;
            svFarMesh.SetVertices(o.v);
            svFarMesh.SetNormals(o.n);
            svFarMesh.SetColors(o.c);
            svFarMesh.SetTriangles(o.t, 0, true);
        }
        /// <summary>
        /// Forgets any running task without waiting for it, so its result is never applied, and the
        /// next SvUpdateFar starts a fresh build.
        /// </summary>
        private void SvClearFar()
        {
            if (svFarMesh != null) Destroy(svFarMesh);
            svFarMesh = null;
            if (svFarGo != null) Destroy(svFarGo);
            svFarGo = null;
            svFarTask = null;
            svFarHas = false;
        }
        /// <summary>
        /// Static, and it uses only its arguments, so it can run on a worker thread; it fills
        /// vertex, normal, colour and index lists for a height grid plus island quads.
        /// </summary>
        private static SvFarOut SvBuildFar(SvWorldGen g, int cx, int cz, float hole)
        {
            SvFarOut o = new SvFarOut();
            // Appends four vertices with one normal and an opaque colour, and the triangles
            // (0,1,2) and (0,2,3).
            void Quad(Vector3 a, Vector3 b, Vector3 c, Vector3 d, Vector3 normal, Color col)
            {
                int start = o.v.Count;
                o.v.Add(a);
                o.v.Add(b);
                o.v.Add(c);
                o.v.Add(d);
                for (int k = 0; k < 4; k++)
                {
                    o.n.Add(normal);
                    o.c.Add((Color32)new Color(col.r, col.g, col.b, 1f));
                }
                o.t.Add(start);
                o.t.Add(start + 1);
                o.t.Add(start + 2);
                o.t.Add(start);
                o.t.Add(start + 2);
                o.t.Add(start + 3);
            }
            // 153 samples at 4-unit spacing span 608 units per axis around the centre.
            int size = 153;
            float[] heights = new float[size * size];
            Color[] colors = new Color[size * size];
            List<(Vector3 top, float bot)> islands = new List<(Vector3 top, float bot)>();
            float holeSq = hole * hole;
            for (int row = 0; row < size; row++)
            {
                for (int col = 0; col < size; col++)
                {
                    int wx = cx + (col - SvFarHalf) * 4;
                    int wz = cz + (row - SvFarHalf) * 4;
                    SvWorldGen.Col column = g.Column(wx, wz);
                    byte surface = SvWorldGen.SurfaceBlock(column);
                    Color tint = SvB.D[surface].top;
                    // Height is column.h + 0.4.
                    float h = column.h + 1f - 0.6f;
                    // copa das florestas/selvas vista de longe
                    if ((column.biome == 3 || column.biome == 8 || (column.biome == 4 && column.temp > 0.22f)) && !column.river && column.h > IceRaidLevel)
                    {
                        // Forest-type columns above IceRaidLevel and off rivers are raised by 8
                        // (biome 8) or 5 and given a canopy tint.
                        float canopy = column.biome == 8 ? 8f : 5f;
                        h += canopy;
                        tint = column.biome == 4 ? new Color(0.2f, 0.4f, NarrOut) : column.biome == 8 ? new Color(0.22f, 0.55f, 0.2f) : new Color(NarrOut, 0.56f, 0.27f);
                    }
                    // Columns below IceRaidLevel are tinted halfway toward blue; above 96, the
                    // tint moves toward white except in biomes 5 and 6.
                    if (column.h < IceRaidLevel) tint = Color.Lerp(tint, new Color(0.2f, 0.4f, 0.55f), 0.5f);
                    if (column.h > 96 && column.biome != 5 && column.biome != 6) tint = Color.Lerp(tint, Color.white, RollTime);
                    heights[row * size + col] = h;
                    colors[row * size + col] = tint;
                    // Islands count only where islK exceeds 0.12 and they lie outside the hole.
                    if (column.islTop > 0 && column.islK > 0.12f)
                    {
                        float dx = wx - cx;
                        float dz = wz - cz;
                        if (dx * dx + dz * dz > holeSq) islands.Add((new Vector3(wx, column.islTop + 1f, wz), column.islBot));
                    }
                }
            }
            // Vertices are added in row-major order, so index row*size+col matches the triangle
            // pass.
            for (int row = 0; row < size; row++)
            {
                for (int col = 0; col < size; col++)
                {
                    int wx = cx + (col - SvFarHalf) * 4;
                    int wz = cz + (row - SvFarHalf) * 4;
                    o.v.Add(new Vector3(wx, heights[row * size + col], wz));
                    // Edge samples reuse their own height for the missing neighbour.
                    float left = heights[row * size + Mathf.Max(0, col - 1)];
                    float right = heights[row * size + Mathf.Min(size - 1, col + 1)];
                    float back = heights[Mathf.Max(0, row - 1) * size + col];
                    float front = heights[Mathf.Min(size - 1, row + 1) * size + col];
                    // Neighbours are 8 units apart, hence 8 for y; flat ground gives (0,1,0).
                    Vector3 normal = new Vector3(left - right, 8f, back - front).normalized;
                    o.n.Add(normal);
                    Color tint = colors[row * size + col];
                    // Flat ground gets the full extra 0.15 shade, and slopes get less.
                    float shade = RiftClose + 0.15f * normal.y;
                    o.c.Add((Color32)new Color(tint.r * shade, tint.g * shade, tint.b * shade, 1f));
                }
            }
            for (int row = 0; row < size - 1; row++)
            {
                for (int col = 0; col < size - 1; col++)
                {
                    // 76 is the middle index of 153, so fx and fz are the cell centre's world
                    // offset from cx and cz.
                    float fx = (col + 0.5f - 76f) * 4f;
                    float fz = (row + 0.5f - 76f) * 4f;
                    if (fx * fx + fz * fz < holeSq) continue;  // buraco onde os chunks de verdade estão
                    int i00 = row * size + col;
                    int i10 = i00 + 1;
                    int i01 = i00 + size;
                    int i11 = i01 + 1;
                    o.t.Add(i00);
                    o.t.Add(i01);
                    o.t.Add(i11);
                    o.t.Add(i00);
                    o.t.Add(i11);
                    o.t.Add(i10);
                }
            }
            // Each island gets a 4x4 quad facing up at islTop+1 and one facing down at islBot,
            // with the vertex order reversed.
            Color topCol = SvB.D[ItemHay].top;
            Color botCol = SvB.D[ItemSwing].side * RollTime;
            float half = 2f;
            foreach ((Vector3 top, float bot) isl in islands)
            {
                Vector3 p = isl.top;
                Quad(p + new Vector3(-half, 0f, -half), p + new Vector3(-half, 0f, half), p + new Vector3(half, 0f, half), p + new Vector3(half, 0f, -half), Vector3.up, topCol);
                Vector3 under = new Vector3(p.x, isl.bot, p.z);
                Quad(under + new Vector3(-half, 0f, -half), under + new Vector3(half, 0f, -half), under + new Vector3(half, 0f, half), under + new Vector3(-half, 0f, half), Vector3.down, botCol);
            }
            return o;
        }

        // ---------- atributos do jogador ----------
        private void SvApplyStats(bool fullHeal)
        {
            // Needs a player with a weapon; otherwise stats are left unchanged.
            if (player == null || player.weapon == null) return;
            SvProg prog = SvP;
            int level = Mathf.Max(1, prog.level);
            // Without fullHeal, the current health fraction is reapplied to the new maxHp at the
            // end.
            float hpFrac = fullHeal ? 1f : player.HpFrac;
            // Adds 7% per level above 1: level 5 gives 1.28.
            float lvlMult = 1f + 0.07f * (level - 1);
            int str = prog.attr[0];
            int agi = prog.attr[1];
            int vit = prog.attr[2];
            int wis = prog.attr[3];
            int def = prog.attr[4];
            int held = SvHeld;
            // Without a weapon held, damage uses a 0.5 tier factor.
            float tierDmg = SvItems.IsWeapon(held) ? SvItems.TierDmg[SvItems.WeaponTier(held)] : 0.5f;
            player.level = level;
            // For example, weapon MaxHp 100, level 5, vit 4 and node 1 at 0 give 100*0.6*1.28*1.2
            // ≈ 92.
            player.maxHp = player.weapon.MaxHp * 0.6f * lvlMult * (1f + vit * 0.05f + SvNode(1) * 0.05f);
            float weaponBonus = SvItems.IsWeapon(held) ? SvWeaponNodeBonus(SvItems.WeaponKind(held)) : 0f;
            player.damageMult = lvlMult * tierDmg * (1f + str * 0.04f + SvNode(0) * 0.06f + weaponBonus);
            // Each def point cuts damage taken by 2.5%, floored at NarrIn: def 20 gives 0.5.
            player.damageTakenMult = Mathf.Max(NarrIn, 1f - def * 0.025f - SvNode(7) * 0.04f);
            player.cooldownMult = Mathf.Max(0.5f, 1f - wis * 0.015f);
            player.moveMult = 1f + agi * 0.012f + SvNode(6) * 0.03f + SvNode(PTile) * 0.04f + (svSpeedT > 0f ? 0.15f : 0f);
            player.critChance = 0.05f + agi * 0.006f + SvNode(2) * 0.03f + SvNode(9) * 0.03f;
            player.critMult = 1.75f;
            player.atkSpeed = agi * 0.01f;
            // Fields not driven by attributes are reset on every call, so repeated calls don't
            // stack.
            player.executeBonus = 0f;
            player.ultGainMult = 1f;
            player.lifesteal = SvNode(4) * 0.02f;
            player.chainChance = 0f;
            player.dodgeCdMult = Mathf.Max(0.6f, 1f - agi * 0.01f);
            player.knockResist = Mathf.Min(0.6f, def * 0.012f);
            player.basicPower = 1f;
            player.healPower = 1f + wis * 0.02f;
            // The node bonus applies only when the held weapon's kind is 4.
            player.skillPower = 1f + wis * 0.04f + (held != 0 && SvItems.IsWeapon(held) && SvItems.WeaponKind(held) == 4 ? SvNode(PPolished) * 0.1f : 0f);
            player.ultPower = 1f;
            player.weaponTierMult = 1f;
            // Ensures at least one extra jump without lowering a higher count.
            player.extraJumps = Mathf.Max(player.extraJumps, 1);
            Weapon weapon = player.weapon;
            weapon.unlockMask = 3;
            weapon.SetSlots(0, 1);
            for (int i = 0; i < weapon.poolDmg.Length; i++)
            {
                weapon.poolDmg[i] = 0f;
                if (i < weapon.poolCdr.Length) weapon.poolCdr[i] = 0f;
            }
            weapon.ultDmg = 0f;
            player.hp = Mathf.Min(player.maxHp, player.maxHp * hpFrac);
            // A negative svMana means unset, and it is filled to the maximum.
            if (svMana < 0f) svMana = SvManaMax();
        }
        /// <summary>
        /// For example, attr[3] at 10 with node 16 at 0 gives 130.
        /// </summary>
        private float SvManaMax()
        {
            return 50f + SvP.attr[3] * 8f + SvNode(16) * 10f;
        }

        // ---------- sobrevivência: fome, calor, clima ----------
        private void SvUpdateLife(Vector3 pp)
        {
            if (svLoading || player == null) return;
            float dt = Time.deltaTime;
            Background bg = Background.I;
            Vector3Int block = SvBlockOf(pp);
            SvWorldGen.Col column = svGen.Column(block.x, block.z);
            byte biome = column.biome;
            bool under = svUnder;
            bool alive = player.IsAlive && !dead;
            float night = bg != null ? bg.Night : 0f;
            // Weather is re-rolled every 2 s and applied every frame, even after death; everything
            // past the alive check is skipped on death.
            svWeatherT -= dt;
            if (svWeatherT <= 0f)
            {
                svWeatherT = 2f;
                SvPickWeather(biome, night);
            }
            SvApplyWeather(bg, biome, under, night, pp);
            if (!alive) return;
            float moving = Combat.Flat(player.cmd.move).sqrMagnitude > 0.05f ? 1f : 0f;
            // Hunger burns 0.055/s idle, plus 0.03 when moving and 0.04 when busy, reduced by 10%
            // per node 14 level down to 40%.
            float burn = (0.055f + moving * 0.03f + (player.Busy ? 0.04f : 0f)) * Mathf.Max(0.4f, 1f - SvNode(14) * 0.1f);
            svHunger = Mathf.Max(0f, svHunger - burn * dt);
            // Later adjustments act on the earlier result, and the hot-biome rule replaces
            // everything before it with 76.
            float target = 50f;
            if (biome == 4) target = 28f;
            if (biome == 10 || column.h > 96) target = TunnelCeil;
            if (block.y > 88) target -= 8f;
            if (SvBiome.Hot(biome) && night < 0.4f && !under) target = 76f;
            target -= night * TunnelCeil;
            if (svWeather == 3) target -= 26f;
            if (svWeather == 5 && !under) target += AltarTopR;
            if (svWeather == 1 || svWeather == 2) target -= 6f;
            // Under cover, the target moves RollTime of the way toward 46.
            if (under) target = Mathf.Lerp(target, 46f, RollTime);
            float fire = SvFireNear(pp);
            // Fire nearness from 0 to 1 lifts the target toward at least CathGarden and never
            // lowers it.
            target = Mathf.Lerp(target, Mathf.Max(target, CathGarden), fire);
            if (svWarmBuffT > 0f)
            {
                svWarmBuffT -= dt;
                target = Mathf.Max(target, CorruptCrossL);
            }
            // Node 15 at 2 and attr[4] at 10 give 0.4, so warmth drops at 60% of the normal rate;
            // the cut is capped at 75%.
            float coldResist = 1f - Mathf.Min(0.75f, SvNode(15) * 0.15f + SvP.attr[4] * 0.01f);
            // Warmth falls at RuneTrigger*coldResist per second and rises at 3 per second.
            float rate = target < svWarmth ? RuneTrigger * coldResist : 3f;
            svWarmth = Mathf.MoveTowards(svWarmth, target, rate * dt);
            svTempLabel = svWarmth < 22f ? "Congelando!" : svWarmth < 35f ? "Frio" : svWarmth > GhX ? "Calor demais!" : svWarmth > 68f ? "Calor" : "Agradável";
            svLifeT -= dt;
            if (svLifeT <= 0f)
            {
                svLifeT = 2f;
                float hurt = 0f;
                string why = "";
                // Damage fractions add up, but why keeps only the last matching cause, so poison's
                // message wins.
                if (svHunger <= 0.01f) { hurt += 0.035f; why = "com fome: coma alguma coisa"; }
                if (svWarmth < 22f) { hurt += 0.03f; why = "congelando: fique perto de uma fogueira"; }
                if (svWarmth > 84f)
                {
                    hurt += 0.025f;
                    why = "calor demais: procure sombra ou água";
                    svHunger = Mathf.Max(0f, svHunger - 1f);
                }
                if (svPoisonT > 0f) { hurt += 0.03f; why = "enjoado"; }
                if (hurt > 0f)
                {
                    // Starving while freezing costs 6.5% of maxHp per 2-second tick, divided by
                    // damageTakenMult floored at NarrOut.
                    player.TakeHit(new HitInfo { damage = player.maxHp * hurt / Mathf.Max(NarrOut, player.damageTakenMult), fxColor = new Color(1f, 0.5f, 0.4f) });
                    // The hint shows at most once every 8 s.
                    if (Time.time > svHurtMsgT && why.Length > 0)
                    {
                        svHurtMsgT = Time.time + 8f;
                        Fx.Text(why, pp + Vector3.up * GainLife, new Color(1f, RollTime, 0.55f), RollTime, StageH);
                    }
                }
            }
            if (svPoisonT > 0f) svPoisonT -= dt;
            if (svSpeedT > 0f)
            {
                svSpeedT -= dt;
                if (svSpeedT <= 0f) ApplyStats(false);
            }
            // A regen buff adds 0.02, and warmth outside the comfortable range scales the total by
            // NarrOut.
            float regen = svHunger > EgAnimR ? 0.012f : svHunger > 35f ? 0.005f : 0f;
            if (svRegenT > 0f)
            {
                svRegenT -= dt;
                regen += 0.02f;
            }
            if (svWarmth < 30f || svWarmth > EgAnimR) regen *= NarrOut;
            player.regenPerSec = regen;
            float manaMax = SvManaMax();
            if (svMana < 0f) svMana = manaMax;
            // Mana refills at (2 + 0.15*attr[3]) * (1 + 0.2*node) per second; attr 10 with no node
            // gives 3.5.
            svMana = Mathf.Min(manaMax, svMana + (2f + SvP.attr[3] * 0.15f) * (1f + SvNode(PCrystal) * 0.2f) * dt);
            SvUpdateSpells(pp);
            svSpawnT -= dt;
            if (svSpawnT <= 0f)
            {
                // Spawning is managed once a second, while animals update every frame.
                svSpawnT = 1f;
                SvManageMobs(pp, biome, night, under);
                SvManageAnimals(pp, biome, under);
            }
            SvUpdateAnimals(pp, dt);
            SvCalmTick();
        }
        /// <summary>
        /// Scans a 9x5x9 box of blocks for four heat ids and returns the strongest heat in 0..1,
        /// based on distance to each block's centre.
        /// </summary>
        private float SvFireNear(Vector3 pp)
        {
            Vector3Int at = SvBlockOf(pp);
            float best = 0f;
            for (int y = at.y - 2; y <= at.y + 2; y++)
            {
                for (int z = at.z - 4; z <= at.z + 4; z++)
                {
                    for (int x = at.x - 4; x <= at.x + 4; x++)
                    {
                        byte id = SvGet(x, y, z);
                        if (id != 84 && id != 85 && id != 81 && id != 71) continue;
                        float dist = (SvWorldOf(x, y, z) + Vector3.one * 0.5f - pp).magnitude;
                        // Id 84 stays at 1 within 1.6 units and reaches 0 at 5.6; id 81 fades over
                        // 3.5 units; the others fall from RollTime by a quarter per unit.
                        float heat = id == 84 ? Mathf.Clamp01(1.4f - dist / 4f) : id == 81 ? Mathf.Clamp01(1f - dist / 3.5f) : Mathf.Clamp01(RollTime - dist / 4f);
                        if (heat > best) best = heat;
                    }
                }
            }
            return Mathf.Clamp01(best);
        }
        private void SvPickWeather(byte bio, float night)
        {
            // mesmo clima para todos: sorteado por janela de 6 minutos
            long slot = DateTimeOffset.UtcNow.ToUnixTimeSeconds() / 360L;
            // Both rolls hash only the current 6-minute UTC slot through the generator, with no
            // local randomness.
            float roll = svGen.Hash((int)(slot & 2147483647L), 7, 3, 71);
            float alt = svGen.Hash((int)(slot & 2147483647L), 9, 5, 73);
            // Roll below 0.38 gives 0, below 0.62 gives 1, below 0.8 gives 2, and alt splits the
            // rest between 1 and 2.
            int weather;
            if (roll < 0.38f) weather = 0;
            else if (roll < 0.62f) weather = 1;
            else if (roll < 0.8f) weather = 2;
            else weather = alt < 0.5f ? 1 : 2;
            // Non-clear weather is remapped by biome: cold gives 3, hot gives 4 or clear, PTile
            // gives 6; a clear, hot, low-night sky may become 5.
            if (weather > 0)
            {
                if (SvBiome.Cold(bio)) weather = 3;
                else if (SvBiome.Hot(bio)) weather = alt < 0.55f ? 4 : 0;
                else if (bio == PTile) weather = 6;
            }
            else if (SvBiome.Hot(bio) && night < NarrOut && alt > 0.55f) weather = 5;
            // A toast shows only on a change, and never for clear skies.
            if (weather == svWeather) return;
            svWeather = weather;
            string[] names = { "", "Chuva", "Tempestade de raios", "Nevasca", "Tempestade de areia", "Onda de calor", "Chuva corrompida" };
            svWeatherName = names[weather];
            if (weather == 0) return;
            string hint = weather switch
            {
                6 => "a chuva roxa queima: fique coberto",
                5 => "o sol castiga: fique na sombra",
                4 => "areia nos olhos: dá para ver pouco",
                3 => "o frio aperta: fogueira e Chá Quente",
                2 => "cuidado com os raios no descampado",
                _ => "o chão fica molhado"
            };
            Toast(names[weather], hint, new Color(RollTime, RiftClose, 1f));
        }
    }
}
