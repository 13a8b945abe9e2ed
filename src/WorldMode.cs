using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using Unity.Netcode;
using Unity.Services.Leaderboards;
using Unity.Services.Authentication;
using Unity.Services.Multiplayer;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        // All the decor panes share one material (unlit, queue after the opaque world): the panes pool
        // their verts into one mesh per chunk.
        static Material DecoGlassMat()
        {
            if (decoGlassMat != null) return decoGlassMat;
            var sh = Shader.Find("Sprites/Default");     // Built-in: vertex-colour, unlit, alpha-blended
            decoGlassMat = sh != null ? new Material(sh) { renderQueue = 3001, hideFlags = HideFlags.HideAndDontSave, name = "VidroDecoracao" } : VoxelFactory.UnlitBase;
            return decoGlassMat;
        }
        // A chunk's decor output: the solid render + the panes pool + the hint-glow pool, plus a
        // list for the chunk's lights when asked for.
        static DecoOut NewChunkDeco(WorldGen.MB render, WorldGen.MB col, bool lights) =>
            new DecoOut { render = render, col = col, glass = new WorldGen.MB(), tw = new WorldGen.MB(), lights = lights ? new List<DecoLight>() : null };

        // The chunk's pane pool → one unlit semi-transparent mesh, the hint-glow pool → one
        // glowing mesh with the per-vertex twinkle; the glow's lights go to the chunk's dict.
        void DecoChunkExtras(BuildView v, long ck, Transform chunk, DecoOut d)
        {
            if (d == null) return;
            if (d.glass != null && d.glass.v.Count > 0)
            {
                var gm = DecoGlassMat();
                var go = WorldGen.MakeObject(chunk, "Vidro", d.glass, new WorldGen.MB(), gm, gm);  // no collider
                var mr = go.GetComponent<MeshRenderer>();
                if (mr != null) { mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off; mr.receiveShadows = false; }
            }
            if (d.tw != null && d.tw.v.Count > 0 && gen != null)
            {
                // Glow hints share the overworld's glow material.
                var go = WorldGen.MakeObject(chunk, "Luzinhas", d.tw, new WorldGen.MB(), gen.GlowMat, gen.GlowMat);
                var mrW = go.GetComponent<MeshRenderer>();
                if (mrW != null) mrW.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                var mf = go.GetComponent<MeshFilter>();
                var tw = go.AddComponent<DecoTwinkle>();
                tw.mesh = mf != null ? mf.sharedMesh : null;
                if (tw.mesh != null) tw.mesh.MarkDynamic();
                tw.baseCols = d.tw.c.ToArray();
                tw.cur = (Color32[])tw.baseCols.Clone();
                tw.mode = d.twMode.ToArray(); tw.phase = d.twPhase.ToArray(); tw.shade = d.twShade.ToArray();
                if (tw.mode.Length != tw.baseCols.Length) Destroy(tw);
            }
            if (d.lights != null && d.lights.Count > 0 && !v.peek) v.decoLights[ck] = d.lights;
            else v.decoLights.Remove(ck);
        }

        void UpdateDeco(Vector3 pp)
        {
            // Glass follows the world lighting: it dims toward a cool tint at night.
            if (decoGlassMat != null)
            {
                float nt = Background.I != null ? Background.I.Night : 0f;
                var gc = Color.Lerp(Color.white, new Color(0.42f, 0.46f, 0.60f), nt * RiftClose);
                if (decoGlassMat.color != gc) decoGlassMat.color = gc;
            }
            UpdateDecoLights(pp);
            UpdateDecoUse(pp);
            UpdateDecoLadder(pp);
        }

        // The nearest decor lights in the build areas share a small pool of Lights — the chunks keep
        // their meshes, only the Lights move between them.
        void UpdateDecoLights(Vector3 pp)
        {
            int maxN = PerfTier.Level >= 2 ? 2 : PerfTier.Level == 1 ? 4 : 6;
            decoLightScan -= Time.deltaTime;
            if (decoLightScan <= 0f)
            {
                decoLightScan = 0.35f;
                decoLightTmp.Clear();
                foreach (var v in buildViews)
                {
                    if (!v.ready || v.peek || v.decoLights.Count == 0) continue;
                    foreach (var kv in v.decoLights)
                        foreach (var dl in kv.Value)
                        {
                            float d = (dl.pos - pp).sqrMagnitude;
                            if (d < 42f * 42f) decoLightTmp.Add(new KeyValuePair<float, DecoLight>(d, dl));
                        }
                }
                decoLightTmp.Sort((a, b) => a.Key.CompareTo(b.Key));
                decoLightPick.Clear();
                for (int i = 0; i < decoLightTmp.Count && decoLightPick.Count < maxN; i++)
                {
                    var dl = decoLightTmp[i].Value;
                    bool near = false;
                    foreach (var o in decoLightPick)
                        if ((o.pos - dl.pos).sqrMagnitude < 1.2f) { near = true; break; }
                    if (!near) decoLightPick.Add(dl);
                }
            }
            if (decoLightPick.Count == 0 && decoLightPool.Count == 0) return;
            while (decoLightPool.Count < Mathf.Min(maxN, decoLightPick.Count))
            {
                var go = new GameObject("LuzDecoracao");
                go.transform.SetParent(root, false);
                var l = go.AddComponent<Light>();
                l.type = LightType.Point; l.shadows = LightShadows.None;
                l.renderMode = LightRenderMode.ForcePixel;
                l.intensity = 0f;
                decoLightPool.Add(l);
                decoLightAt.Add(Vector3.zero);
                decoLightCur.Add(0f);
            }
            float night = Background.I != null ? Background.I.Night : 0f;
            // The lights grow stronger toward night.
            float glowCap = NarrOut + RollTime * night;
            float now = Time.time, dt = Time.deltaTime;
            for (int i = 0; i < decoLightPool.Count; i++)
            {
                var l = decoLightPool[i];
                if (l == null) continue;
                if (i >= decoLightPick.Count || i >= maxN)
                {
                    decoLightCur[i] = Mathf.MoveTowards(decoLightCur[i], 0f, dt * 3f);
                    l.intensity = decoLightCur[i];
                    if (l.enabled != decoLightCur[i] > 0.01f) l.enabled = decoLightCur[i] > 0.01f;
                    continue;
                }
                var dl = decoLightPick[i];
                if ((decoLightAt[i] - dl.pos).sqrMagnitude > 0.01f)
                {
                    decoLightAt[i] = dl.pos;
                    decoLightCur[i] = 0f;                                   // a new spot fades in from 0
                    l.transform.position = dl.pos;
                }
                l.color = dl.col; l.range = dl.range;
                float s = dl.pos.x * 0.37f + dl.pos.z * 0.21f;
                float flick = dl.flicker > 0f ? 1f - dl.flicker * (0.5f + 0.5f * Mathf.Sin(now * 9.3f + s) * Mathf.Sin(now * 5.1f + s * KPersp)) : 1f;
                decoLightCur[i] = Mathf.MoveTowards(decoLightCur[i], dl.inten * glowCap, dt * 2.5f);
                l.intensity = decoLightCur[i] * flick;
                if (!l.enabled) l.enabled = true;
            }
        }

        // ─────────────────────── single-block decor: use + seats ───────────────────────
        // Two interactables maintained by UpdateDeco: "Use (toggle)" for doors/hatches and
        // "Sit" for chair seats. Both come from DecoDefs data, not from a live object.

        void EnsureDecoIts()
        {
            if (decoUseIt == null)
                decoUseIt = new Interactable { pos = new Vector3(0f, -9999f, 0f), radius = 2.1f, prompt = "Abrir a porta",
                    available = () => decoUseOk, use = () => { if (decoUseView != null) DecoToggleAt(decoUseView, decoUseX, decoUseYh, decoUseZ); } };
            if (decoSeatIt == null)
                decoSeatIt = new Interactable { pos = new Vector3(0f, -9999f, 0f), radius = KPersp, prompt = "Sentar",
                    available = () => decoSeatOk && player != null && !player.sitting, use = () => SitDown(decoSeat) };
            if (!interactables.Contains(decoUseIt)) interactables.Add(decoUseIt);
            if (!interactables.Contains(decoSeatIt)) interactables.Add(decoSeatIt);
        }

        /// <summary>Scans the ready plots around the player at ~8 Hz (0.12 s) for the nearest
        /// door/hatch and the nearest chair seat. Only base cells count, so a multi-part piece is
        /// found once, through its base.</summary>
        void UpdateDecoUse(Vector3 pp)
        {
            decoScanT -= Time.deltaTime;
            if (decoScanT > 0f) return;
            decoScanT = 0.12f;
            bool any = false;
            foreach (var v in buildViews) if (v.ready && !v.peek) { any = true; break; }
            if (!any || player == null) { decoUseOk = decoSeatOk = false; return; }
            EnsureDecoIts();
            float bestT = 2.4f * 2.4f, bestS = 1.9f * 1.9f;
            BuildView useView = null; int useX = 0, useYh = 0, useZ = 0; Vector3 useAt = Vector3.zero; string useWhat = "";
            bool seatOk = false; Vector3 seatAt = Vector3.zero, seatWpos = Vector3.zero; float seatYaw = 0f; string seatLab = "Sentar";
            foreach (var v in buildViews)
            {
                if (!v.ready || v.peek || v.plot.blocks.Count == 0) continue;
                var rel = pp - v.origin;
                int rx = Mathf.FloorToInt(rel.x), rz = Mathf.FloorToInt(rel.z), rel_yh = BuildCore.YhOf(rel.y + 0.05f);
                for (int zz = -2; zz <= 2; zz++)
                    for (int xx = -2; xx <= 2; xx++)
                        for (int dy = -4; dy <= 3; dy++)
                        {
                            int x = rx + xx, yh = rel_yh + dy, z = rz + zz;
                            if (!BuildCore.PosOk(x, yh, z) || !v.plot.blocks.TryGetValue(BuildCore.Pack(x, yh, z), out var cv)) continue;
                            int t = BuildCore.VType(cv);
                            if (t < 64) continue;
                            var d = DecoDefs.Get(t);
                            if (d == null || (!d.toggle && d.Seat(DecoDefs.Var(cv)) < 0f)) continue;
                            DecoDefs.BaseCell(cv, x, yh, z, out int bx, out int byh, out int bz);
                            if (bx != x || byh != yh || bz != z) continue;     // not the base cell: the piece is found through its base
                            int rot = BuildCore.VRot(cv);
                            var origin = v.origin + new Vector3(bx, BuildCore.YOf(byh), bz);
                            if (d.toggle)    // door or hatch: prompt at the cell centre, at most one block up
                            {
                                var at = origin + new Vector3(0.5f, Mathf.Min(1f, d.Height(DecoDefs.Var(cv)) * 0.5f), 0.5f);
                                float sd = (at - pp).sqrMagnitude;
                                if (sd < bestT) { bestT = sd; useView = v; useX = bx; useYh = byh; useZ = bz; useAt = at; useWhat = (DecoDefs.Open(cv) ? "Fechar " : "Abrir ") + d.toggleWhat; }
                            }
                            float seatH = d.Seat(DecoDefs.Var(cv));
                            if (seatH >= 0f)    // chair: prompt at the seat cell, sit at the seat height above it
                            {
                                var seatCell = origin + DecoOut.RotP(new Vector3(0.5f, 0f, d.seatZ), rot);
                                float sd = (seatCell - pp).sqrMagnitude;
                                if (sd < bestS)
                                {
                                    bestS = sd; seatOk = true; seatAt = seatCell;
                                    seatYaw = DecoDefs.YawOf(rot); seatLab = d.seatLabel;
                                    seatWpos = seatCell + Vector3.up * seatH;
                                }
                            }
                        }
            }
            decoUseOk = useView != null;
            if (decoUseOk)
            {
                decoUseView = useView; decoUseX = useX; decoUseYh = useYh; decoUseZ = useZ;
                decoUseIt.pos = useAt; decoUseIt.prompt = useWhat;
            }
            else decoUseIt.pos = new Vector3(0f, -9999f, 0f);
            decoSeatOk = seatOk;
            if (seatOk && !(player.sitting && ReferenceEquals(sittingSeat, decoSeat)))   // don't move the seat under the player while they're on it
            {
                decoSeatIt.pos = seatAt; decoSeatIt.prompt = seatLab;
                decoSeat.pos = seatWpos; decoSeat.yaw = seatYaw; decoSeat.height = 0.03f; decoSeat.label = seatLab; decoSeat.taken = false;
            }
            if (!seatOk) decoSeatIt.pos = new Vector3(0f, -9999f, 0f);
        }

        /// <summary>Flips a door/hatch open or closed as a whole unit, including the other leaf of a
        /// mirrored double door.</summary>
        void DecoToggleAt(BuildView v, int x, int yh, int z)
        {
            if (v == null || !v.plot.blocks.TryGetValue(BuildCore.Pack(x, yh, z), out var cv)) return;
            var d = DecoDefs.Get(BuildCore.VType(cv));
            if (d == null || !d.toggle) return;
            DecoDefs.BaseCell(cv, x, yh, z, out int bx, out int byh, out int bz);
            if (!v.plot.blocks.TryGetValue(BuildCore.Pack(bx, byh, bz), out var bv)) return;
            bool open = !DecoDefs.Open(bv);
            int rot = BuildCore.VRot(bv);
            int variation = DecoDefs.Var(bv);
            var ops = new List<BuildOp>();
            void collect(int px, int ppyh, int pz, int pvar)
            {
                for (int p = 0; p < d.Parts(pvar); p++)
                {
                    DecoDefs.PartCell(d, pvar, rot, p, px, ppyh, pz, out int cx, out int cyh, out int cz);
                    int kk = BuildCore.Pack(cx, cyh, cz);
                    if (v.plot.blocks.TryGetValue(kk, out var ov) && BuildCore.VType(ov) == d.id)
                        ops.Add(new BuildOp(1, kk, DecoDefs.WithOpen(ov, open), 0));
                }
            }
            collect(bx, byh, bz, variation);
            // A mirrored double door toggles as one unit: the other leaf's base cell sits one step
            // along ±local-x, has the same type and rotation and the opposite mirror bit.
            if (d.mirrorBit)
            {
                bool mirror = (variation & 8) != 0;
                DecoDefs.LocalDir(rot, mirror ? -1 : 1, 0, out int ddx, out int ddz);
                if (v.plot.blocks.TryGetValue(BuildCore.Pack(bx + ddx, byh, bz + ddz), out var bov) &&
                    BuildCore.VType(bov) == d.id && BuildCore.VRot(bov) == rot && DecoDefs.Part(bov) == 0 &&
                    ((DecoDefs.Var(bov) & 8) != 0) != mirror)
                    collect(bx + ddx, byh, bz + ddz, DecoDefs.Var(bov));
            }
            // With build rights the ops go through DoOp; otherwise they are applied to the plot directly.
            bool auth = CanBuildView(v, out _);
            foreach (var o in ops)
            {
                if (auth) DoOp(v, o);
                else if (v.plot.Apply(o, v.Now)) AfterOp(v, o);
            }
            if (auth) FlushOps(v);
            var at = v.origin + new Vector3(bx + 0.5f, BuildCore.YOf(byh) + 0.8f, bz + 0.5f);
            bool altar = d.id == 67 || (d.id == 68 && variation > 0), rift = d.id == 96 && open;
            Sfx.Play(altar ? Snd.Flame : Snd.Click, altar ? 0.25f : 0.55f, open ? (altar ? 1.5f : 1.05f) : (altar ? 1.3f : 0.85f), 0f);
            if (rift)   // opening it also opens the build bag where building is allowed
            {
                using (NetSync.Scope ns = NetSync.Local())
                    Fx.Burst(at + Vector3.up * 0.2f, new Color(0.55f, 0.25f, 1f), 10, 2.5f, 0.07f, 0.5f, 3f, 0.6f, null);
                if (auth && InBuildArea) OpenBuildBag();
            }
        }

        // ─────────────────────── single-block decor: ladder + boarding ───────────────────────
        // While the player stands at a ladder cell, holding forward (or Space) climbs, holding back
        // slides down, and letting go in the air holds the player in place.
        void UpdateDecoLadder(Vector3 pp)
        {
            if (player == null || !player.IsAlive || player.sitting || player.mounted || onBoat || LockedBase) return;
            foreach (var v in buildViews)
            {
                if (!v.ready || v.peek || v.plot.blocks.Count == 0) continue;
                var rel = pp - v.origin;
                int rx = Mathf.FloorToInt(rel.x), rz = Mathf.FloorToInt(rel.z), rel_yh = BuildCore.YhOf(rel.y);
                bool near = false;
                for (int yy = rel_yh - 2; yy <= rel_yh + 1 && !near; yy++)
                    if (BuildCore.PosOk(rx, yy, rz) && v.plot.blocks.TryGetValue(BuildCore.Pack(rx, yy, rz), out var cv) && BuildCore.VType(cv) == 73)
                    {
                        float ly = BuildCore.YOf(yy);        // the FLOOR anchor
                        if (rel.y >= ly - 0.15f && rel.y < ly + 1.35f) near = true;   // at the ladder's height
                    }
                if (!near) continue;
                var mv = InputUtil.WASD();
                bool climbUp = mv.y > 0.2f || InputUtil.KeyHeld(AVKey.Space), climbDown = mv.y < -0.2f;
                if (climbUp) { player.vy = 3.6f; return; }       // up
                if (climbDown) { player.vy = -3.2f; return; }    // down: slide along it
                if (player.cc != null && !player.cc.isGrounded) player.vy = 0f;     // hugging the ladder — no slow glide down
                return;
            }
        }

        // ─────────────────────── single-block decor: building rules ───────────────────────

        // The chosen variation for a decor type — survives toggling tools in the same session.
        int BmDecoVar(int type)
        {
            var d = DecoDefs.Get(type);
            if (d == null) return 0;
            bmDecoVar.TryGetValue(type, out int vr);
            return Mathf.Clamp(vr, 0, d.Vars - 1);
        }

        void BmCycleDecoVar(int type, int dir)
        {
            var d = DecoDefs.Get(type);
            if (d == null || d.Vars <= 1) return;
            int vr = (BmDecoVar(type) + dir + d.Vars) % d.Vars;
            bmDecoVar[type] = vr;
            bmGhostSig = "";
            Sfx.Play(Snd.Click, 0.4f, 1.1f + vr * 0.03f, 0f);
            Toast(d.name, DecoDefs.VarName(type, vr) + "  •  " + (vr + 1) + "/" + d.Vars + "  •  R: próxima  •  Shift+R: anterior", BmCol);
        }

        /// <summary>Whether the value is a decor piece that opens and closes.</summary>
        static bool DecoToggleable(ushort val)
        {
            var d = DecoDefs.Get(BuildCore.VType(val));
            return d != null && d.toggle;
        }

        /// <summary>A decor cell needs air at the cell and directly above and below it, and no crop
        /// growing there.</summary>
        bool DecoCellFree(BuildView v, int x, int yh, int z)
        {
            return BuildCore.PosOk(x, yh, z) && BuildCore.VType(ViewGet(v, x, yh, z)) == 0 &&
                   BuildCore.VType(ViewGet(v, x, yh - 1, z)) == 0 && BuildCore.VType(ViewGet(v, x, yh + 1, z)) == 0 &&
                   !v.plot.crops.ContainsKey(BuildCore.Pack(x, yh, z));
        }

        /// <summary>Single-block decor placement: works out the cell, orientation and mirror bit,
        /// checks the backpack, the plot's block limit, free cells, the build area and fighters in
        /// the way, shows the ghost and places every part on click.</summary>
        void BmUseDeco(BuildView v, RaycastHit hit, int kind, int tx, int tyh, int tz, int type, bool click)
        {
            var d = DecoDefs.Get(type);
            BmPlaceCell(v, hit, kind, tx, tyh, tz, out int x, out int yh, out int z);
            int vr = BmDecoVar(type);
            // A wall piece aimed at a side face faces along the surface normal; everything else faces
            // the player, turned by the chosen rotation. A mirrored door takes the mirror bit when an
            // unmirrored leaf of the same kind stands to its left.
            var n = hit.normal;
            int rot;
            if (d.wall && Mathf.Abs(n.y) < 0.5f) rot = DecoDefs.RotFacing(n.x, n.z);
            else
            {
                var mid = v.origin + new Vector3(x + 0.5f, 0f, z + 0.5f);
                var to = (player != null ? player.transform.position : mid) - mid;
                rot = (DecoDefs.RotFacing(to.x, to.z) + bmRot) & 3;
            }
            if (d.mirrorBit)
            {
                vr &= 7;
                DecoDefs.LocalDir(rot, -1, 0, out int mdx, out int mdz);
                var left = ViewGet(v, x + mdx, yh, z + mdz);
                if (BuildCore.VType(left) == type && BuildCore.VRot(left) == rot && (DecoDefs.Var(left) & 8) == 0 && DecoDefs.Part(left) == 0) vr |= 8;
            }
            int parts = d.Parts(vr);
            bmOk = true; bmWhy = "";
            if (!BmFree && Save.blocks[type] <= 0) { bmOk = false; bmWhy = "sem " + d.name + " na mochila"; }
            else if (v.plot.blocks.Count + parts > v.plot.MaxBlocks) { bmOk = false; bmWhy = "limite de blocos deste terreno"; }
            else for (int p = 0; p < parts && bmOk; p++)
                {
                    DecoDefs.PartCell(d, vr, rot, p, x, yh, z, out int pdx, out int pyh, out int pdz);
                    if (!DecoCellFree(v, pdx, pyh, pdz))
                    {
                        bmOk = false;
                        bmWhy = parts > 1 ? "precisa de " + (d.Height(vr) > 1 ? d.Height(vr).ToString() + " blocos livres para cima" : "2 blocos livres") : "lugar ocupado";
                        continue;
                    }
                    if (!BmInArea(v, pdx + 0.5f, BuildCore.YOf(pyh), pdz + 0.5f, out var why)) { bmOk = false; bmWhy = why; continue; }
                    var wp = v.origin + new Vector3(pdx, BuildCore.YOf(pyh), pdz);
                    if (d.body && BmHitsFighter(wp + Vector3.one * 0.05f, wp + Vector3.one * 0.95f)) { bmOk = false; bmWhy = "tem alguém aí"; }
                }
            var val = DecoDefs.Make(type, vr, rot, false, 0);
            BmGhostDeco(v, x, yh, z, val, bmOk);
            if (!click) return;
            if (!bmOk)
            {
                Sfx.Play(Snd.Beep, 0.4f, 0.7f, 0f);
                if (bmWhy.Length > 0) Toast("Não dá para pôr", bmWhy, Color.red);
                return;
            }
            bool placed = true;
            for (int p = 0; p < parts; p++)
            {
                DecoDefs.PartCell(d, vr, rot, p, x, yh, z, out int pdx, out int pyh, out int pdz);
                if (!DoOp(v, new BuildOp(1, BuildCore.Pack(pdx, pyh, pdz), DecoDefs.Make(type, vr, rot, false, p), 0))) placed = false;
            }
            if (!placed) return;
            if (!BmFree) Save.blocks[type]--;
            Sfx.Play(Snd.Land, 0.5f, 1.2f + UnityEngine.Random.Range(-0.08f, 0.08f), 0f);
            using (NetSync.Scope ns = NetSync.Local())
                Fx.Burst(v.origin + new Vector3(x + 0.5f, BuildCore.YOf(yh) + 0.5f, z + 0.5f), d.VarColor(vr & 7), 8, 2.5f, 0.08f, 0.35f, 4f, 0.6f, null);
            if (player != null && !player.Busy) player.Pose(new Vector3(-80f, 0f, 0f), new Vector3(-30f, 10f, -10f), new Vector3(8f, 0f, 0f), 40f);
        }

        /// <summary>Removes a decor piece with all its parts and returns it to the backpack.</summary>
        void BmBreakDeco(BuildView v, int x, int yh, int z, ushort val, int tool)
        {
            int type = BuildCore.VType(val);
            var d = DecoDefs.Get(type);
            if (d == null) return;
            DecoDefs.BaseCell(val, x, yh, z, out int bx, out int byh, out int bz);
            int vr = DecoDefs.Var(val), rot = BuildCore.VRot(val);
            int n = Mathf.Max(1, d.Parts(vr)), got = 0;
            for (int p = 0; p < n; p++)
            {
                DecoDefs.PartCell(d, vr, rot, p, bx, byh, bz, out int px, out int pyh, out int pz);
                int kkk = BuildCore.Pack(px, pyh, pz);
                if (v.plot.blocks.TryGetValue(kkk, out var pv) && BuildCore.VType(pv) == type && DoOp(v, new BuildOp(2, kkk, 0, 0))) got++;
            }
            if (got == 0) return;
            Save.blocks[type]++;
            // Wear the tool only when it is the kind this piece wants.
            if (tool > 0 && d.tool >= 0 && BuildTools.Kind(tool) == d.tool) WearTool(tool);
            Sfx.Play(Snd.Shatter, 0.4f, 1.2f + UnityEngine.Random.Range(-0.1f, 0.1f), 0f);
            using (NetSync.Scope ns = NetSync.Local())   // the debris burst is cosmetic
                Fx.Burst(v.origin + new Vector3(bx + 0.5f, BuildCore.YOf(byh) + 0.5f, bz + 0.5f), d.VarColor(vr & 7), 12, 4f, 0.1f, 0.5f, 9f, 0.6f, null);
        }

        /// <summary>The boxes of a decor piece, as the decor emitter builds them, for the ghost
        /// preview and the prop cubes.</summary>
        static List<DecoBox> DecoBoxes(int type, int vr, int rot, bool open, Func<int, int, int, ushort> get = null, int x = 0, int yh = 64, int z = 0)
        {
            var dest = new DecoOut { list = new List<DecoBox>(), origin = Vector3.zero, rot = rot & 3 };
            var ctx = new DecoCtx { x = x, yh = yh, z = z, type = type, vr = vr, rot = rot & 3, open = open, part = 0, get = get, val = DecoDefs.Make(type, vr, rot, open, 0) };
            DecoDefs.Emit(dest, ctx);
            return dest.list;
        }

        /// <summary>Ghost of a decor piece at its base cell (closed, slightly enlarged boxes). The
        /// ghost mesh is reused until the value or the base cell changes.</summary>
        void BmGhostDeco(BuildView v, int x, int yh, int z, ushort val, bool ok)
        {
            string sig = "d" + val + "_" + x + "," + yh + "," + z;
            if (bmGhostSig != sig || bmGhost == null)
            {
                var boxes = DecoBoxes(BuildCore.VType(val), DecoDefs.Var(val), BuildCore.VRot(val), false, (qx, qyh, qz) => ViewGet(v, qx, qyh, qz), x, yh, z);
                var mb = new WorldGen.MB();
                foreach (var b in boxes) BuildMesher.Box(mb, b.a - Vector3.one * 0.004f, b.b + Vector3.one * 0.004f, Color.white, Color.white, false);
                if (mb.v.Count == 0) BuildMesher.Box(mb, Vector3.zero, Vector3.one, Color.white, Color.white, false);   // no boxes: outline the cell itself
                var ghostMat = BmGhostMat(ok);
                BmSetGhost(WorldGen.MakeObject(root, "Fantasma", mb, new WorldGen.MB(), ghostMat, ghostMat), sig);
            }
            bmGhost.transform.position = v.origin + new Vector3(x, BuildCore.YOf(yh), z);
            bmGhost.SetActive(true);
            BmPaint(ok);
        }

        /// <summary>Builds a piece's real geometry as cubes under a parent, one cube per box,
        /// centred on the parent and scaled from block units; glow boxes get the ghost look.</summary>
        static void DecoCubes(Transform p, int type, int vr, float scale)
        {
            var boxes = DecoBoxes(type, vr, 0, false, null, 0, 64, 0);
            var c = new Vector3(0.5f, 0f, 0.5f);
            foreach (var b in boxes)   // 1.0 = block, y 0 = the bottom of the piece
            {
                var mid = ((b.a + b.b) * 0.5f - c) * scale;
                var size = (b.b - b.a) * scale;
                var cube = VoxelFactory.Cube(p, mid, size, b.k == 2 ? Color.white : b.c, b.k == 1 || b.k == 3, false, false, "v");
                if (b.k == 2)
                {
                    var gr = cube.GetComponent<MeshRenderer>();
                    if (gr != null) gr.sharedMaterial = DragonLook.Ghost(b.c);
                }
            }
        }
    }
}
