/*
 * Renders build plots as views and keeps them in sync with local and network edits. RenderView
 * rebuilds a view's cell index, marks every relevant chunk dirty, reapplies terrain digs and
 * recreates object GameObjects whose signature changed. RebuildDirty then meshes the dirty chunks
 * within a count and time budget, nearest to the player first. Local edits go through DoOp, which
 * applies the op, runs AfterOp for visual effects, queues the op for a batched send and restarts
 * the save timer; ops from the network in OnBuildSocial share the same Apply-then-AfterOp path.
 * CloseView undoes everything a view created, and local plots persist to per-slot files through a
 * temporary file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Unity.Netcode;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        // ===================== CONSTRUÇÃO — MOTOR DE VISÕES (PDF v8.3) =====================
        // Uma "visão" é um plot renderizado: vista cheia (bmView / homeView) ou vitrine (vizinho).
        // Lógica idêntica entre cheias, dummies e vitrines. buildViews vazia = nada construído.

        private void RenderView(BuildView v, bool now)   // monta chunks sujos e as plantações (§037.3)
        {
            // The cell index is rebuilt from scratch from plot.blocks, so erased blocks leave no
            // stale entries; AddCellIdx files each packed position under its chunk key.
            v.cells.Clear();
            foreach (KeyValuePair<int, ushort> kv in v.plot.blocks)
                AddCellIdx(v, kv.Key);
            // a base toda, natural + construído
            v.dirty.Clear();
            foreach (long key in v.chunks.Keys) v.dirty.Add(key);
            // lâmpadas do terreno sobrevivem ao remalhado do seu pedaço
            foreach (long key in v.decoLights.Keys) v.dirty.Add(key);
            if (v.nat != null) v.nat.AllChunks(v.dirty);
            foreach (long key in v.cells.Keys) v.dirty.Add(key);
            // With now false the chunks stay queued for a later budgeted call; int.MaxValue
            // disables both the count and the time budget, so every dirty chunk is meshed here.
            if (now)
                RebuildDirty(v, int.MaxValue);

            // o lote é autor do terreno: aplica os cortes (0 descortica, PDF v9.14)
            if (!v.island && gen != null && v.plot.digs.Count > 0)
            {
                // Only positions whose generator dig differs from the plot are collected, and they
                // are rebuilt together in one RebuildCells call after the loop.
                var need = new List<Vector2Int>();
                foreach (KeyValuePair<int, byte> kv in v.plot.digs)
                {
                    // recalcula a posição de cada dig a partir de origin atual (cobre terreno novo ou mudança de Seed)
                    int dgx = Mathf.FloorToInt(v.origin.x) + BuildCore.PX(kv.Key);
                    // World grid coordinates are the floored view origin plus the plot-relative
                    // offset of the packed key, so the same dig lands correctly if origin changes.
                    int dgz = Mathf.FloorToInt(v.origin.z) + BuildCore.PZ(kv.Key);
                    float cur = gen.DigAt(dgx, dgz);
                    // The stored byte is in half units, for example 3 becomes 1.5f; a stored 0
                    // gives a target of 0.
                    float want = kv.Value * 0.5f;
                    // A dig already within 0.01 of its target is skipped, so unchanged cells cause
                    // no terrain rebuild.
                    if (Mathf.Abs(cur - want) < 0.01f) continue;
                    gen.SetDig(dgx, dgz, want, false);
                    need.Add(new Vector2Int(dgx, dgz));
                }
                if (need.Count > 0) gen.RebuildCells(need);
            }

            // objetos: recria quem sumiu ou mudou; irrelevante sai (PDF v8.21)
            var keepObj = new HashSet<int>();

            // First pass: an object is kept only if its GameObject still exists and its stored
            // signature equals ObjSig; pen, fixed and pet kinds are never kept and so are always
            // recreated below.
            foreach (BuildObj o in v.plot.objs)
            {
                if (BuildCore.IsPen(o.kind) || BuildCore.IsFixed(o.kind) || BuildCore.IsPet(o.kind)) continue; // recriadas no fim
                GameObject cur;
                if (v.objGo.TryGetValue(o.id, out cur) && cur != null && v.objSig.TryGetValue(o.id, out long sg) && sg == ObjSig(o))
                    keepObj.Add(o.id);
            }
            // Everything not kept is dropped, including ids that only have an Interactable; the
            // Contains check stops an id from being dropped twice.
            var objGone = new List<int>();
            foreach (int id in v.objGo.Keys) if (!keepObj.Contains(id)) objGone.Add(id);
            foreach (int id in v.objIt.Keys) if (!keepObj.Contains(id) && !objGone.Contains(id)) objGone.Add(id);
            foreach (int id in objGone) DropObjGo(v, id);
            // Besides dropped ids, this also removes roof entries whose roof Transform has been
            // destroyed.
            v.roofs.RemoveAll(rf => rf.roof == null || !keepObj.Contains(rf.id));
            // Pens are cleared here because the second pass recreates every pen object through
            // BuildObjGo.
            ClearPens(v);
            foreach (BuildObj o in v.plot.objs)
            {
                // Second pass builds each object that was not kept, in plot order.
                if (keepObj.Contains(o.id)) continue;
                // um modelo que lança (num id podre, ou qualquer bug) arrasta o
                // lote e a base do terreno junto — cada objeto se defende sozinho
                try { BuildObjGo(v, o); }
                catch (Exception e)
                {
                    Debug.LogWarning("[Draziland] objeto " + o.kind + " do terreno: " + e.Message);
                    // BuildUtilModel opens buildRec only when it is null and flushes it at the
                    // end, so an exception in the middle would leave it open for the next object.
                    buildRec = null;   // sem registro órfão p/ o próximo FlushRec engolir
                    // A half-built child named after the id is destroyed, unless it is the
                    // GameObject currently registered for that id in objGo.
                    var junk = v.objRoot != null ? v.objRoot.Find("Obj_" + o.id) : null;
                    if (junk != null && !(v.objGo.TryGetValue(o.id, out GameObject cur) && cur == junk.gameObject))
                        Destroy(junk.gameObject);
                }
            }
            // cenário da ilha: remonta quando a assinatura muda
            if (v.island)
            {
                // Island scenery is built when missing and rebuilt only when SceneSig differs from
                // the stored signature.
                if (v.scenery == null || v.sceneSig != SceneSig(v)) BuildIslandScenery(v);
            }
            // pomar: no pano da casa (PDF v9.7)
            if (v.island && !v.peek) BuildGrove(v);
            // fixos: só na sua casa
            if (v.island && !v.peek && (object)v == homeView) SyncFixed(v);
            // Crops are only flagged here; RenderView does not rebuild them itself.
            v.cropDirty = true;
            // ready is set last, after chunks, digs and objects have been handled.
            v.ready = true;                   // interação só vale aqui (v8.27), no caminho compartilhado
        }

        /// <summary>
        /// Closes a view in a fixed order: remove it from buildViews, send any queued ops, save
        /// offline edits, announce leaving online, then destroy meshes, interactables, pens, grove,
        /// digs and the root.
        /// </summary>
        private void CloseView(BuildView v)
        {
            if (v == null) return;
            buildViews.Remove(v);
            // Flushing before the leave message keeps queued edits from being lost with the view.
            FlushOps(v);
            if (!WorldNet.Online && v.localDirty) SaveLocalPlot(v);   // última chance (PDF v8.17)
            if (WorldNet.Online && WorldNet.I != null && !v.island)
                WorldNet.I.SendSocial((byte)WorldNet.S.BuildLeave, w => w.Write(v.key));
            // chunks morrem já — Object.Destroy ADIA e dois CreateMesh do mesmo
            // tamanho reaproveitam a mesma struct nativa.
            foreach (GameObject go in v.chunks.Values) KillMeshGo(go);
            // Chunk meshes are killed before the dictionary is cleared, so no chunk GameObject is
            // left behind.
            v.chunks.Clear();
            v.decoLights.Clear();
            // Interactables this view registered are removed from the shared list so nothing can
            // be used after close.
            foreach (Interactable it in v.objIt.Values) interactables.Remove(it);
            v.objIt.Clear();
            foreach (Interactable it in v.extraIts) interactables.Remove(it);
            v.extraIts.Clear();
            if (v.cropGo != null) KillMeshGo(v.cropGo);
            ClearPens(v);
            ClearGrove(v);
            // Every dig of the plot is reset to 0 in the generator and rebuilt in one batch,
            // returning the terrain to its natural shape.
            if (!v.island && gen != null && v.plot.digs.Count > 0)
            {
                var rb = new List<Vector2Int>();
                foreach (KeyValuePair<int, byte> kv in v.plot.digs)
                {
                    int gx = Mathf.FloorToInt(v.origin.x) + BuildCore.PX(kv.Key);
                    int gz = Mathf.FloorToInt(v.origin.z) + BuildCore.PZ(kv.Key);
                    gen.SetDig(gx, gz, 0f, false);
                    rb.Add(new Vector2Int(gx, gz));
                }
                gen.RebuildCells(rb);
            }
            // Destroying the root also takes any remaining object GameObjects with it.
            if (v.root != null) Destroy(v.root.gameObject);
            // Build mode is exited only when the closed view is the build-mode view, as the last
            // step.
            if (bmView == v) ExitBuildMode();
        }

        /// Mata o GameObject E a malha: Destroy adia, e um CreateMesh do mesmo tamanho
        /// reusa a struct nativa desse GameObject.
        private static void KillMeshGo(GameObject go)
        {
            if (go == null) return;
            BmKillMeshes(go);
            Destroy(go);
        }

        private void CloseAllViews()
        {
            // Iterates backwards because CloseView removes each view from buildViews.
            for (int i = buildViews.Count - 1; i >= 0; i--) CloseView(buildViews[i]);
        }

        // ---------- blocos do plot: mesma indexação do mundo (§037.1) ----------
        private ushort ViewGet(BuildView v, int x, int yh, int z)
        {
            // Out-of-range positions read as 0; a built block overrides the natural one, and
            // without natural terrain unbuilt positions are 0.
            if (!BuildCore.PosOk(x, yh, z)) return 0;
            ushort b;
            if (v.plot.blocks.TryGetValue(BuildCore.Pack(x, yh, z), out b)) return b;
            return v.nat != null ? v.nat.Get(x, yh, z) : (ushort)0;
        }

        /// <summary>
        /// Looks at layer yh first and then yh - 1, returning the first layer whose VType is not 0;
        /// for example a block only at yh - 1 returns yh - 1 with its value, and two empty layers
        /// return -1 with val 0.
        /// </summary>
        private int ViewBlockAt(BuildView v, int x, int yh, int z, out ushort val)
        {
            val = ViewGet(v, x, yh, z);
            if (BuildCore.VType(val) != 0) return yh;
            val = ViewGet(v, x, yh - 1, z);
            if (BuildCore.VType(val) != 0) return yh - 1;
            val = 0;
            return -1;
        }

        private void AddCellIdx(BuildView v, int p)
        {
            // The chunk's set is created on first use; adding an existing position again changes
            // nothing.
            long key = BChunk(BuildCore.PX(p), BuildCore.PZ(p));
            HashSet<int> set;
            if (!v.cells.TryGetValue(key, out set)) v.cells[key] = set = new HashSet<int>();
            set.Add(p);
        }

        /// Marca o chunk do bloco e os vizinhos na borda (o mesher olha 1 bloco à frente).
        private void MarkBlockDirty(BuildView v, int x, int z)
        {
            v.dirty.Add(BChunk(x, z));
            // The & 15 mask gives the position inside a 16-wide chunk and also works for
            // negatives: x = 16 gives 0 and marks the chunk of x = 15, and x = -1 gives 15 and
            // marks the chunk of x = 0.
            int lx = x & 15, lz = z & 15;
            if (lx == 0) v.dirty.Add(BChunk(x - 1, z));
            if (lx == 15) v.dirty.Add(BChunk(x + 1, z));
            if (lz == 0) v.dirty.Add(BChunk(x, z - 1));
            if (lz == 15) v.dirty.Add(BChunk(x, z + 1));
        }

        private void RebuildDirty(BuildView v, int max)          // max = orçamento de pedaços do frame (§037.8)
        {
            // Without a generator nothing is meshed and the dirty set is left untouched.
            if (v.dirty.Count == 0 || gen == null) return;
            // Keys are copied into the reusable list because v.dirty is modified while iterating.
            bwTmpKeys.Clear();
            bwTmpKeys.AddRange(v.dirty);
            // Sorting happens only when the budget cannot cover every key, since with enough
            // budget order does not matter.
            if (bwTmpKeys.Count > 1 && max < bwTmpKeys.Count && player != null)
            {
                // mais perto de você PRIMEIRO: longe, meio frame de atraso passa despercebido.
                Vector3 rel = player.transform.position - v.origin;
                // The player's chunk is taken relative to the view origin; keys hold the chunk x
                // in the high 32 bits and z in the low 32, matching RebuildChunk.
                int pcx = Mathf.FloorToInt(rel.x) >> 4, pcz = Mathf.FloorToInt(rel.z) >> 4;
                bwTmpKeys.Sort((a, b) =>
                {
                    // Squared chunk distance decides order; with the player in chunk (2, 0), chunk
                    // (3, 0) at distance 1 comes before (0, 0) at distance 4.
                    int ax = (int)(a >> 32) - pcx, az = (int)a - pcz, bx = (int)(b >> 32) - pcx, bz = (int)b - pcz;
                    return (ax * ax + az * az).CompareTo(bx * bx + bz * bz);
                });
            }
            // Orçamento de tempo: ≥1 por frame, para depois de 5 ms.
            bool clk = max != int.MaxValue;
            // The stopwatch runs only for budgeted calls; an unlimited call ignores elapsed time.
            if (clk) bwWatch.Restart();
            int n = 0;
            foreach (long key in bwTmpKeys)
            {
                if (n >= max) return;
                // The n > 0 check ensures at least one chunk is rebuilt per call even if the first
                // one exceeds 5 ms; keys not reached stay in v.dirty for the next call.
                if (clk && n > 0 && bwWatch.ElapsedMilliseconds >= 5) return;
                n++;
                // The key is removed before rebuilding, so a chunk that throws is logged once and
                // not retried every frame.
                v.dirty.Remove(key);
                try { RebuildChunk(v, key); }
                catch (Exception e) { Debug.LogWarning("[Draziland] pedaço da construção " + key + ": " + e.Message); }
            }
        }

        private void RebuildChunk(BuildView v, long ck)
        {
            GameObject old;
            // The old mesh and its deco-light entry are removed first, so a chunk that ends up
            // empty keeps nothing from before.
            if (v.chunks.TryGetValue(ck, out old))
            {
                KillMeshGo(old);
                v.chunks.Remove(ck);
            }
            v.decoLights.Remove(ck);
            int cx = (int)(ck >> 32), cz = (int)ck;
            bwCells.Clear();
            // The meshed cells are the natural terrain cells of the chunk plus the built cells
            // indexed for it.
            if (v.nat != null) v.nat.CellsOf(cx, cz, bwCells);
            HashSet<int> set;
            if (v.cells.TryGetValue(ck, out set))
                foreach (int p in set)
                    bwCells.Add(p);
            // With no cells the chunk stays without a GameObject and is absent from v.chunks.
            if (bwCells.Count == 0) return;   // cavou num terreno liso: nada no pedaço
            var lit = new WorldGen.MB();
            var uns = new WorldGen.MB();
            DecoOut deco = NewChunkDeco(lit, uns, !v.peek);
            BuildMesher.Build((x, yh, z) => ViewGet(v, x, yh, z), bwCells, v.origin, lit, uns, deco);
            // A GameObject is made only when lit geometry, glass or tw has vertices.
            if (lit.v.Count == 0 && deco.glass.v.Count == 0 && deco.tw.v.Count == 0) return;
            GameObject go = WorldGen.MakeObject(v.root, "Blocos_" + cx + "_" + cz, lit, uns, gen.LitMat, gen.GlowMat, !v.peek);
            // Showcase views turn off shadow casting on the chunk renderer.
            if (v.peek)
            {
                var rb = go.GetComponent<MeshRenderer>();
                if (rb != null) rb.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            }
            DecoChunkExtras(v, ck, go.transform, deco);
            v.chunks[ck] = go;
        }

        private bool DoOp(BuildView v, BuildOp op)               // mutação local + auto-Apply + caminho único de rebuild (§037.5/8.20)
        {
            if (v == null) return false;
            // A rejected op has no effect at all: no visuals, no queue entry and no save.
            if (!v.plot.Apply(op, v.Now)) return false;
            AfterOp(v, op);
            v.outQ.Add(op);                   // cliente envia em lote; o host é quem manda ao resto (PDF v9.5)
            // At 300 queued ops the batch is sent at once, which limits packet size.
            if (v.outQ.Count >= 300) FlushOps(v);
            // Every accepted op restarts saveT at 2, which delays the local save while edits keep
            // coming.
            v.localDirty = true; v.saveT = 2f;   // salva após quietude (PDF v8.17)
            return true;
        }

        // envia o lote acumulado do plot (1 pacote); muito barato quando vazio
        private void FlushOps(BuildView v)
        {
            // An empty queue sends nothing.
            if (v.outQ.Count == 0) return;
            if (WorldNet.Online && WorldNet.I != null)
            {
                // The ops and key are copied, so clearing outQ below cannot change what the write
                // callback sends; the packet is the key, the count, then each op.
                var batch = new List<BuildOp>(v.outQ);
                string key = v.key;
                WorldNet.I.SendSocial((byte)WorldNet.S.BuildOps, w =>
                {
                    w.Write(key);
                    w.Write(batch.Count);
                    foreach (BuildOp bo in batch) bo.Write(w);
                });
            }
            // Offline the queue is simply discarded; persistence there goes through SaveLocalPlot.
            v.outQ.Clear();
        }

        // consequências VISUAIS de um op JÁ aplicado no plot (PDF v8.38). Nada de lógica de
        // jogo aqui.
        private void AfterOp(BuildView v, BuildOp op)
        {
            // Runs only after plot.Apply succeeded, so it reads the plot's new state.
            switch (op.k)
            {
                case BuildOp.KPlace:
                case BuildOp.KErase:
                {
                    int x = BuildCore.PX(op.a), z = BuildCore.PZ(op.a);
                    // Place adds the position to the cell index, and erase removes it from its
                    // chunk's set.
                    if (op.k == BuildOp.KPlace) AddCellIdx(v, op.a);
                    else
                    {
                        HashSet<int> set;
                        if (v.cells.TryGetValue(BChunk(x, z), out set)) set.Remove(op.a);
                    }
                    // The block's chunk and any bordering neighbours are remeshed, and crops are
                    // flagged since a block change can affect them.
                    MarkBlockDirty(v, x, z);
                    v.cropDirty = true;
                    break;
                }
                case BuildOp.KDig:        // cortes viram terreno (PDF v9.14)
                    if (!v.island && gen != null)
                    {
                        int gx = Mathf.FloorToInt(v.origin.x) + BuildCore.PX(op.a);
                        int gz = Mathf.FloorToInt(v.origin.z) + BuildCore.PZ(op.a);
                        // The level is read back from the plot after Apply; if the dig entry is
                        // gone, TryGetValue leaves 0 and the dig resets to flat.
                        byte lv; v.plot.digs.TryGetValue(op.a, out lv);
                        gen.SetDig(gx, gz, lv * 0.5f, true);
                    }
                    break;
                case BuildOp.KSpell:          // a magia no chão da casa (PDF v9.15); fixos montam na hora
                {
                    var mo = v.plot.FindObj(op.a);
                    if (mo != null) BuildObjGo(v, mo);
                    // A fixed object resyncs fixed items only on the home view and only when
                    // fixedFallback has entries.
                    if (mo != null && BuildCore.IsFixed(mo.kind) && v == homeView && fixedFallback.Count > 0)
                        SyncFixed(v);
                    break;
                }
                case BuildOp.KMove:
                case BuildOp.KSpawn:
                {
                    // Move and spawn rebuild the object from its current plot record; a missing id
                    // does nothing.
                    var mo = v.plot.FindObj(op.a);
                    if (mo != null) BuildObjGo(v, mo);
                    break;
                }
                case BuildOp.KUnspawn:
                    DropObjGo(v, op.a);
                    break;
                case BuildOp.KCrop:       // plantações (§037.3)
                case BuildOp.KSeedMark:
                case BuildOp.KWater:
                    v.cropDirty = true;
                    break;
                case BuildOp.KSize:       // moldar o terreno da ilha (metros inteiros, PDF v8.35)
                    // Resizing applies only to island views.
                    if (!v.island) break;
                    OnHomeSize(v);
                    break;
                case BuildOp.KWinter:     // neve/gelo: blocos do terreno, recompor a base
                    if (v.island) OnHomeTheme(v);
                    break;
            }
        }

        private void OnBuildSocial(byte sub, BinaryReader r)
        {
            switch (sub)
            {
                // Snapshot layout: key, rights byte, server time, length-prefixed plot bytes; a
                // plot that fails to parse is logged and ignored.
                case (byte)WorldNet.S.BuildState:
                {
                    string key = r.ReadString();
                    byte rights = r.ReadByte();
                    long now = r.ReadInt64();
                    int len = r.ReadInt32();
                    byte[] bytes = r.ReadBytes(len);
                    BuildPlot pl = null;
                    try { pl = BuildPlot.FromBytes(bytes); } catch (Exception e) { Debug.LogException(e); }
                    if (pl == null) break;
                    pl.key = key;
                    // Clock offset is server time minus local time, stored with the plot so later
                    // time checks use the server's clock.
                    long off = now - BuildCore.Now();
                    // Island keys are handed to OnHomeData before any view lookup.
                    if (BuildCore.IsIsland(key)) { OnHomeData(pl, rights, off); break; }
                    BuildView v = ViewByKey(key);
                    // Snapshots for a key with no open view are dropped.
                    if (v == null) break;
                    // cortes que o snapshot não tem voltam ao chão
                    if (gen != null && !v.island)
                        foreach (KeyValuePair<int, byte> kv in v.plot.digs)
                            if (!pl.digs.ContainsKey(kv.Key))
                                gen.SetDig(Mathf.FloorToInt(v.origin.x) + BuildCore.PX(kv.Key), Mathf.FloorToInt(v.origin.z) + BuildCore.PZ(kv.Key), 0f, true);
                    // Digs missing from the snapshot were reset just above, before the old plot is
                    // replaced.
                    v.plot = pl; v.clockOff = off;
                    // Bit value 2 of the rights byte grants building.
                    v.canBuild = (rights & 2) != 0;
                    // RenderView runs with now false, so chunk meshing is left to the budgeted
                    // rebuild.
                    RenderView(v, false);
                    break;
                }
                case (byte)WorldNet.S.BuildOps:
                {
                    string key = r.ReadString();
                    // This 32-bit field is read only to advance the stream.
                    r.ReadUInt32();
                    long now = r.ReadInt64();
                    int n = r.ReadInt32();
                    BuildView v = ViewByKey(key);
                    // Ops are read even when no view matches, keeping the reader aligned; each is
                    // applied with the packet's timestamp and its visuals follow only if Apply
                    // accepts it.
                    for (int i = 0; i < n; i++)
                    {
                        BuildOp op = BuildOp.Read(r);
                        if (v != null && v.plot.Apply(op, now)) AfterOp(v, op);
                    }
                    break;
                }
                case (byte)WorldNet.S.RemotePressed:
                {
                    string key = r.ReadString();
                    string nick = r.ReadString();
                    long now = r.ReadInt64();
                    int len = r.ReadInt32();
                    byte[] bytes = r.ReadBytes(len);
                    BuildPlot pl = null;
                    try { pl = BuildPlot.FromBytes(bytes); } catch (Exception e) { Debug.LogException(e); }
                    if (pl == null) break;
                    pl.key = key;
                    // The owner name falls back to the sender's nick when the plot carries none.
                    if (string.IsNullOrEmpty(pl.ownerName)) pl.ownerName = nick;
                    OnPeekIsland(pl, now - BuildCore.Now());
                    break;
                }
                case (byte)WorldNet.S.BuildErr:
                {
                    string key = r.ReadString();
                    string msg = r.ReadString();
                    // This one literal key is routed to HomeVisitFailed; other keys show a toast
                    // only when the message is not empty.
                    if (key == "isl:?") { HomeVisitFailed(msg); break; }
                    if (!string.IsNullOrEmpty(msg)) Toast("Construção", msg, C(""));
                    break;
                }
                case (byte)WorldNet.S.BuildLeave:
                    // Leave notices need no handling on this side.
                    break;
            }
        }

        // ---------- arquivo local (PDF v8.17/8.32) ----------
        private static string LocalPlotPath(string key)
        {
            // Errors creating the directory are swallowed; the file name carries the save slot, so
            // different slots keep separate plots.
            string dir = Path.Combine(Application.persistentDataPath, "construcao");
            try { Directory.CreateDirectory(dir); } catch { }
            return Path.Combine(dir, "s" + WorldSave.Slot + "_" + BuildCore.FileName(key));
        }

        /// <summary>
        /// Never returns null: a missing file, a failed read or a null parse all yield an empty
        /// plot with the key set.
        /// </summary>
        private static BuildPlot LoadLocalPlot(string key)
        {
            try
            {
                string p = LocalPlotPath(key);
                if (File.Exists(p))
                {
                    BuildPlot pl = BuildPlot.FromBytes(File.ReadAllBytes(p));
                    if (pl != null) { pl.key = key; return pl; }
                }
            }
            catch (Exception e) { Debug.LogException(e); }
            return new BuildPlot { key = key };
        }

        private static void SaveLocalPlot(BuildView v)          // gravação atômica: .tmp → troca (§037.5)
        {
            // localDirty is cleared before writing, so a failed write is logged and not retried
            // until another edit.
            v.localDirty = false;
            try
            {
                string path = LocalPlotPath(v.key);
                // The new data goes to a .tmp file first; the old file is deleted only after that
                // write succeeds, and then the .tmp is moved into place.
                File.WriteAllBytes(path + ".tmp", v.plot.ToBytes());
                if (File.Exists(path)) File.Delete(path);
                File.Move(path + ".tmp", path);
            }
            catch (Exception e) { Debug.LogException(e); }
        }

        // ---------- objetos do plot: cada um com um pedaço in-world e um lugar no mapa (§8.21) ----------
        private void BuildObjGo(BuildView v, BuildObj o)
        {
            // Any previous GameObject, Interactable, roof and pen for this id is removed first.
            DropObjGo(v, o.id);               // atualização no lugar: raro, então rebuild simples serve
            var go = new GameObject("Obj_" + o.id);
            go.transform.SetParent(v.objRoot, false);
            Vector3 wp = v.origin + new Vector3(BuildCore.OX(o.pos), BuildCore.OY(o.pos), BuildCore.OZ(o.pos));
            go.transform.position = wp;
            // Rotation is in 45 degree steps around Y, for example rot 2 gives 90 degrees.
            float ang = o.rot * 45f;
            go.transform.rotation = Quaternion.Euler(0f, ang, 0f);
            // Kinds are tried in order: item index range, pen, 100 to 102 as house types 0 to 2,
            // utility, fixed (offset by 140), pet; an unmatched kind still gets an empty
            // GameObject registered.
            if (o.kind >= 0 && o.kind < BuildItems.Length)
            {
                BuildItemModel(go.transform, o.kind, true);
                if (v.peek)   // vitrine petrificada não respira: a luz dos itens é overdraw cego (v9.14)
                    foreach (Light lt in go.GetComponentsInChildren<Light>(true)) Destroy(lt);
            }
            else if (BuildCore.IsPen(o.kind))
            {
                BuildPenModel(go.transform, o.kind, true);
                // Pens are set up right after their model, using the same world position.
                SetupPen(v, o, go.transform, wp);   // já carregado (pot cheio) nasce vivo; vizinho cria cultura (§037.6/9.6)
            }
            else if (o.kind >= 100 && o.kind < 103)
            {
                Transform roof = BuildHouse(go.transform, o.kind - 100);
                v.roofs.Add(new BuildRoof { id = o.id, roof = roof, pos = wp, rot = ang, type = o.kind - 100 });
                if (v.peek)
                    foreach (Light lt in go.GetComponentsInChildren<Light>(true)) Destroy(lt);   // luz de lareira/janela = overdraw cego na vitrine (§9.14)
            }
            else if (IsUtil(o.kind))
            {
                BuildUtilModel(go.transform, o.kind, true);
                // Showcase views get no Interactable, so nothing in them can be used.
                Interactable it = v.peek ? null : UtilInteractable(v, o.kind, wp, go.transform);
                if (it != null) { interactables.Add(it); v.objIt[o.id] = it; }
            }
            else if (BuildCore.IsFixed(o.kind))
            {
                Transform act = BuildFixedModel(go.transform, o.kind - 140, true);
                Interactable it = v.peek ? null : FixedInteractable(v, o.kind - 140, wp, go.transform, act);
                if (it != null) { interactables.Add(it); v.objIt[o.id] = it; }
            }
            else if (BuildCore.IsPet(o.kind))
                SetupIslandPet(v, o, go.transform, wp);
            // Registration happens last, so if a model throws the GameObject is not in objGo;
            // RenderView finds such leftovers by name.
            v.objGo[o.id] = go;
            v.objSig[o.id] = ObjSig(o);
        }

        // assinatura do objeto: posição, tipo e rotação (PDF v8.21)
        private static long ObjSig(BuildObj o) => (uint)o.pos | ((long)(o.kind & 0xFFFFF) << 32) | ((long)(o.rot & 7) << 52);

        /// <summary>
        /// Removes everything keyed by this id; for an unknown id the dictionary and list removals
        /// do nothing.
        /// </summary>
        private void DropObjGo(BuildView v, int id)
        {
            GameObject go;
            if (v.objGo.TryGetValue(id, out go) && go != null) Destroy(go);
            v.objGo.Remove(id);
            v.objSig.Remove(id);
            Interactable it;
            if (v.objIt.TryGetValue(id, out it)) interactables.Remove(it);
            v.objIt.Remove(id);
            v.roofs.RemoveAll(rf => rf.id == id);
            DropPen(v, id);
        }

        // a função do utilitário que mora no registro (PDF §8.24/8.26)
        private Interactable UtilInteractable(BuildView v, int kind, Vector3 pos, Transform t)
        {
            // The view is copied into a local that the well's lambda captures.
            BuildView view = v;
            switch (kind)
            {
                // Only kinds 110 to 114 get an interaction; any other utility kind returns null
                // and stays decorative.
                case 110: return new Interactable { pos = pos, radius = GainLife, prompt = "Usar a Bancada de Obras", use = () => OpenBench(null) };
                case 111: return new Interactable { pos = pos, radius = GainLife, prompt = "Cozinhar no fogão", use = () => OpenKitchen(false) };
                case 113: return new Interactable { pos = pos, radius = GainLife, prompt = "Usar a Mesa de Alquimia", use = () => OpenKitchen(true) };
                case 112: return new Interactable { pos = pos, radius = GainLife, prompt = "Poço: regar todas as plantações daqui", use = () => WaterAll(view) };
                // The build bag uses a fixed 2.4 radius, unlike the other utilities.
                case 114: return new Interactable { pos = pos, radius = 2.4f, prompt = "Ver a mochila de obras", use = () => OpenBuildBag() };
                default: return null;
            }
        }

        /// Modelos dos utilitários, localais, sem instanciar GameObject nem listener (PDF v8.26).
        private void BuildUtilModel(Transform p, int kind, bool solid)
        {
            // A recording is opened only for solid models when none is active, and then flushed at
            // the end; when one is already open it is left to whoever opened it.
            bool regF = solid && buildRec == null;
            if (regF) buildRec = new Dictionary<Transform, List<WorldGen.Box>> { [p] = new List<WorldGen.Box>() };
            Color madeira = C("8a6040"), ferro = C("3a3a42"), pedra = C("9a9690"), claro = C("c3ccd8");
            switch (kind)
            {
                case 110: // bancada de obras: esquife vivo (PDF v8.44; espátula=Rivet, visor=Lente, marfim=Cinzel, cruz=Dintel)
                    // In every case only the first call forwards solid; all later calls pass
                    // false.
                    HC(p, new Vector3(0, .8f, 0), new Vector3(1.8f, .14f, .9f), madeira, false, solid, true);
                    foreach (int bx in new[] { -1, 1 })
                        foreach (int by in new[] { -1, 1 }) HC(p, new Vector3(bx * .78f, .38f, by * .35f), new Vector3(.12f, .76f, .12f), ferro, false, false, true);
                    HC(p, new Vector3(-.4f, .95f, .1f), new Vector3(.4f, .16f, .4f), pedra, false, false, true);   // espátula
                    HC(p, new Vector3(.35f, .9f, -.15f), new Vector3(.5f, .06f, .12f), claro, false, false, true);  // visor
                    HC(p, new Vector3(.35f, .97f, -.15f), new Vector3(.1f, .1f, .3f), C("c08a52"), false, false, true); // marfim
                    HC(p, new Vector3(.5f, 1.0f, .25f), new Vector3(.3f, .3f, .3f), C("c08a52"), false, false, true);     // cruz
                    break;
                case 111: // cozinha (PDF v8.46): fogão c/ panela e duto
                    HC(p, new Vector3(0, .5f, 0), new Vector3(1.2f, 1, .9f), C("8a8478"), false, solid, true);   // pedra
                    HC(p, new Vector3(0, 1.02f, 0), new Vector3(1.3f, .06f, 1f), C("5a5650"), false, false, true);      // tampa
                    HC(p, new Vector3(0, .4f, -.46f), new Vector3(.6f, .4f, .04f), C(""), true, false, true);     // portinha da lenha
                    HC(p, new Vector3(-.25f, 1.15f, 0), new Vector3(.4f, .22f, .4f), C("3a3440"), false, false, true); // panela negra
                    HC(p, new Vector3(.3f, 1.12f, .1f), new Vector3(.36f, .14f, .36f), C(""), false, false, true);   // pitada verde (Ordo)
                    HC(p, new Vector3(.4f, 1.6f, .3f), new Vector3(.3f, 1f, .3f), C("7a746a"), false, false, true); // duto
                    break;
                case 112: // poço: regar tudo de uma vez (PDF v8.34)
                    HC(p, new Vector3(0, NarrIn, 0), new Vector3(1.6f, .9f, 1.6f), C("9a9690"), false, solid, true);      // corpo
                    HC(p, new Vector3(0, .86f, 0), new Vector3(1.2f, .04f, 1.2f), C(""), true, false, true);              // olho d'água
                    foreach (int sx in new[] { -1, 1 }) HC(p, new Vector3(sx * .7f, 1.5f, 0), new Vector3(.14f, 1.3f, .14f), ferro, false, false, true); // XIS
                    HC(p, new Vector3(0, 2.1f, 0), new Vector3(1.7f, .12f, .2f), ferro, false, false, true); // viga do sarrafo
                    HC(p, new Vector3(0, 2.35f, 0), new Vector3(2.0f, .12f, 1.4f), C("b85a3a"), false, false, true); // telhado (Incŭs)
                    HC(p, new Vector3(0, 1.6f, 0), new Vector3(.3f, .3f, .3f), madeira, false, false, true);         // balde de madeira
                    break;
                case 113: // Mesa de Alquimia — bancada + alambique
                    HC(p, new Vector3(0, .75f, 0), new Vector3(1.4f, .1f, .8f), ferro, false, solid, true); // tábua
                    foreach (int lx in new[] { -1, 1 }) HC(p, new Vector3(lx * .6f, .36f, 0), new Vector3(.12f, .72f, .7f), ferro, false, false, true); // pernas
                    HC(p, new Vector3(-.35f, .95f, 0), new Vector3(.24f, .3f, .24f), C("8a7aff"), true, false, true);   // alambique roxo
                    HC(p, new Vector3(.05f, .92f, .1f), new Vector3(.18f, .24f, .18f), C(""), true, false, true);       // bolha
                    HC(p, new Vector3(.4f, .98f, -.05f), new Vector3(.2f, .36f, .2f), C(""), true, false, true);        // frasco de gelo
                    HC(p, new Vector3(0, 1.3f, .3f), new Vector3(1.2f, .06f, .2f), madeira, false, false, true);       // estante de madeira na parede do fundo
                    break;
                default: // um escrínio genérico para novos utilitários
                    HC(p, new Vector3(0, .3f, 0), new Vector3(1f, .6f, .6f), madeira, false, solid, true);
                    HC(p, new Vector3(0, .66f, 0), new Vector3(1.04f, .14f, .64f), ferro, false, false, true);
                    HC(p, new Vector3(0, NarrIn, -.31f), new Vector3(.2f, .2f, .04f), C("d9b75a"), false, false, true);
                    break;
            }
            if (regF) FlushRec();
        }

        private void RebuildCrops(BuildView v)
        {
            // The flag is cleared at once, and the previous crop mesh is always removed, even if
            // no new one is built.
            v.cropDirty = false;
            if (v.cropGo != null)
            {
                KillMeshGo(v.cropGo);   // sempre destrói a anterior — mesmo que o plot tenha esvaziado
                v.cropGo = null;
            }
            // With no crops or no generator the view ends with no crop GameObject.
            if (v.plot.crops.Count == 0 || gen == null) return;
            var lit = new WorldGen.MB();
            long now = v.Now;
            int sig = 0;   // assinatura das plantações: estágio e rega
            foreach (KeyValuePair<int, BuildCrop> kv in v.plot.crops)
            {
                int px = BuildCore.PX(kv.Key), pyh = BuildCore.PYH(kv.Key), pz = BuildCore.PZ(kv.Key);
                Vector3 wp = v.origin + new Vector3(px, BuildCore.YOf(pyh), pz);
                int st = HomeFarm.Stage(kv.Value, now);
                bool wet = !BuildPlot.Dry(kv.Value, now);
                // Rolling hash of stage and watering: a wet crop at stage 1 gives 3, then a dry
                // crop at stage 2 gives 3 * 31 + 4 = 97; order follows the dictionary's
                // enumeration and int overflow wraps.
                sig = sig * 31 + st * 2 + (wet ? 1 : 0);
                HomeFarm.CropBoxes(lit, wp, kv.Value.type, st, wet);
            }
            v.cropSig = sig;
            // cropSig is stored even when no geometry results and no object is made.
            if (lit.v.Count == 0) return;
            // Crops pass an empty second buffer, and their renderer casts no shadows.
            v.cropGo = WorldGen.MakeObject(v.root, "Plantas", lit, new WorldGen.MB(), gen.LitMat, gen.GlowMat, false);
            var rnd = v.cropGo.GetComponent<MeshRenderer>();
            if (rnd != null) rnd.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off; // as plantas não fazem sombra
        }
    }
}
