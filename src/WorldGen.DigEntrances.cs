/*
 * Prepares chunk mesh copies for a square region in parallel and turns each copy into a scene
 * object. It also keeps a per-cell dig depth, which lowers the matching tile height, strips
 * non-colliding boxes from that cell and rebuilds the chunks that touch it. It places voxel cubes
 * for zone-dependent entrance arches, slab avenues, totems and sentinels. Last, it traces fall
 * paths: a ballistic landing point plus a downhill slide, and a downhill walk that halts at low
 * ground, keep-out zones, climbs or plateaus. ComputeRegion must run before BuildCopy for the same
 * ChunkCopy, because BuildCopy empties the copy it builds.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using UnityEngine;


namespace SelvaNex
{
    public partial class WorldGen
    {
        // Cópias prontas do mundo, calculadas fora do tempo de quadro.
        public List<ChunkCopy> ComputeRegion(int x0, int z0, int size, Vector2 startXZ)
        {
            // The area is ensured around the region's centre with a radius of half the side plus
            // FKCastleH. After that, chunks are only read from tiles that are already ready.
            EnsureArea(new Vector3(x0 + size * 0.5f, 0, z0 + size * 0.5f), size * 0.5f + FKCastleH);
            var list = new List<ChunkCopy>();
            // n counts whole chunks per side, and any remainder of size is dropped. For example, a
            // size of 64 with a ChunkSize of 16 gives n = 4 and 16 entries.
            int n = size / ChunkSize;
            for (int i = 0; i < n; i++)
                for (int j = 0; j < n; j++)
                {
                    int cx = x0 / ChunkSize + j, cz = z0 / ChunkSize + i;
                    // dist is the squared distance from the chunk centre to startXZ. It is used
                    // only to sort the list once all chunks are computed.
                    float dx = (cx + 0.5f) * ChunkSize - startXZ.x, dz = (cz + 0.5f) * ChunkSize - startXZ.y;
                    list.Add(new ChunkCopy { cx = cx, cz = cz, dist = dx * dx + dz * dz });
                }
            // Each chunk is computed on its own worker, and a failure only leaves that chunk's
            // render null. BuildCopy later skips such a chunk.
            Parallel.ForEach(list, c =>
            {
                try
                {
                    // Chunks are mapped to tiles 256 units wide. FloorDiv keeps negative
                    // coordinates in the correct tile.
                    int tx = FloorDiv(c.cx * ChunkSize, 256), tz = FloorDiv(c.cz * ChunkSize, 256);
                    // When the tile is missing or not ready, the copy keeps null render, col and
                    // wtop.
                    if (!readyTiles.TryGetValue(Key2(tx, tz), out Tile tl) || tl == null || !tl.ready) return;
                    List<Box> bl;
                    // staticBoxes is shared by the parallel workers, so the read is locked.
                    lock (staticBoxes) staticBoxes.TryGetValue(Key2(c.cx, c.cz), out bl);
                    var job = ComputeChunk(c.cx, c.cz, tl, bl);
                    if (job.fol != null)
                        foreach (var pr in job.fol) if (pr != null) Append(job.render, pr);
                    c.render = job.render; c.col = job.col; c.wtop = job.wtop;
                }
                catch (System.Exception e) { Debug.LogException(e); }
            });
            // The sort runs after the parallel pass, so the list is returned nearest chunk first.
            list.Sort((a, b) => a.dist.CompareTo(b.dist));
            return list;
        }
        /// <summary>
        /// Appends every list of `from` onto `to`. The lit and glow entries are indices into v, so
        /// they are shifted by the count v had before the append.
        /// </summary>
        static void Append(MB to, MB from)
        {
            // Example: if `to` holds 100 entries in v, a lit index 3 in `from` becomes 103.
            int off = to.v.Count;
            to.v.AddRange(from.v); to.n.AddRange(from.n); to.c.AddRange(from.c);
            foreach (int i in from.lit) to.lit.Add(i + off);
            foreach (int i in from.glow) to.glow.Add(i + off);
        }

        // Cria um trecho de cópia. Tudo é feito de uma vez.
        public GameObject BuildCopy(Transform parent, ChunkCopy c, System.Func<Vector3, Color32, Color32> tint)
        {
            // Returns null when there is nothing to build: the chunk was skipped in ComputeRegion,
            // or it has neither render vertices nor water.
            if (c == null || c.render == null) return null;
            if (c.render.v.Count == 0 && (c.wtop == null || c.wtop.v.Count == 0)) return null;
            // tint receives each vertex position with its colour, and it rewrites the colours of
            // the copy in place.
            if (tint != null)
                for (int i = 0; i < c.render.c.Count; i++) c.render.c[i] = tint(c.render.v[i], c.render.c[i]);
            // The render data gets the collision data col, while the water child below gets an
            // empty collision set and no shadows.
            var go = MakeObject(parent, "Trecho_" + c.cx + "_" + c.cz, c.render, c.col, litMat, glowMat, true);
            if (c.wtop != null && c.wtop.v.Count > 0)
            {
                var wg = MakeObject(go.transform, "Agua", c.wtop, new MB(), litMat, glowMat, false);
                var wr = wg.GetComponent<MeshRenderer>(); if (wr != null) wr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            }
            // Once these are cleared, a second BuildCopy on the same copy returns null.
            c.render = null; c.col = null; c.wtop = null;  // as cópias não precisam mais
            return go;
        }

        // Leitura do buraco de uma célula.
        public float DigAt(int x, int z)
        {
            // Undug cells read as depth 0. When nothing has been dug, the Count test skips the
            // lookup.
            return digs.Count > 0 && digs.TryGetValue(Key2(x, z), out var d) ? d : 0f;
        }

        private float DigOf(int x, int z)
        {
            return digs.Count > 0 && digs.TryGetValue(Key2(x, z), out var d) ? d : 0f;
        }

        // O "buraco" é local, leve (um dicionário) e só existe onde o jogador cavou.
        public bool CanDigCell(int x, int z, float extra)
        {
            // A cell is refused when it is outside the world, has any flag bit of the mask set,
            // would sink below 1.5, has no ready tile, or is covered by a colliding box.
            if (!InWorld(x, z)) return false;
            Cell(x, z, out float topY, out var zn, out byte blk);
            if ((blk & 47) != 0) return false;
            // Não cava buraco fundo demais.
            const float minTop = 1.5f;
            // Example: a topY of 3 with an extra of 2 leaves 1, which is under 1.5, so the dig is
            // refused.
            if (topY - extra < minTop) return false;
            var t = ReadyTileAt(x, z);
            if (t == null) return false;
            int ccx = FloorDiv(x, ChunkSize), ccz = FloorDiv(z, ChunkSize);
            // The tile keeps 64 box lists, one per chunk in an 8 by 8 grid, indexed by row z then
            // column x.
            var bs = t.boxes[FloorMod(ccz, 8) * 8 + FloorMod(ccx, 8)];
            // Tile boxes block only when they overlap the unit cell in X and Z and also pass the y
            // test. Static boxes block on the X and Z overlap alone, at any height.
            if (bs != null)
                foreach (var b in bs)
                    if (b.collide && b.min.x < x + 1f && b.max.x > x && b.min.z < z + 1f && b.max.z > z && b.min.y < topY + ChunkFadeTime) return false;
            // Caixas estáticas do trecho também impedem.
            if (staticBoxes.TryGetValue(Key2(ccx, ccz), out var sb))
                foreach (var b in sb)
                    if (b.collide && b.min.x < x + 1f && b.max.x > x && b.min.z < z + 1f && b.max.z > z) return false;
            return true;
        }

        // Define a profundidade do buraco de uma célula. Ao voltar para a profundidade
        // original, a célula volta ao estado sem entrada no dicionário.
        public void SetDig(int x, int z, float depth, bool rebuild = true)
        {
            // This also accepts a shallower depth: a smaller value raises the cell back up.
            long k = Key2(x, z);
            float oldD = DigOf(x, z);
            // Depth is clamped to 0..4, and changes under 0.01 after clamping do nothing.
            depth = Mathf.Clamp(depth, 0f, 4f);
            if (Mathf.Abs(oldD - depth) < 0.01f) return;
            // Zero depth removes the entry, so the dictionary only ever holds dug cells.
            if (depth <= 0) digs.TryRemove(k, out _); else digs[k] = depth;
            var t = ReadyTileAt(x, z);
            if (t != null)
            {
                int li = t.Local(x, z);
                // The height shifts by the change in depth. Example: going from 1 to 3 lowers h by
                // 2, and going back to 0 raises it by 3.
                t.h[li] += oldD - depth;   // corrige a altura da célula
                // Tira as caixas sem colisão dessa célula das caixas do tile.
                int ccx = FloorDiv(x, ChunkSize), ccz = FloorDiv(z, ChunkSize);
                // Non-colliding boxes whose X and Z span holds the cell centre are removed.
                // Restoring the depth does not add them back.
                var bs = t.boxes[FloorMod(ccz, 8) * 8 + FloorMod(ccx, 8)];
                if (bs != null)
                {
                    float fx = x + 0.5f, fz = z + 0.5f;
                    bs.RemoveAll(b => !b.collide && b.min.x <= fx && b.max.x >= fx && b.min.z <= fz && b.max.z >= fz);
                }
            }
            // Pass rebuild = false to change many cells and then rebuild them once through
            // RebuildCells.
            if (rebuild) RebuildAround(x, z);
        }

        // Reconstrói na hora o trecho da célula e os vizinhos quando ela encosta na borda.
        public void RebuildAround(int x, int z)
        {
            int cx = FloorDiv(x, ChunkSize), cz = FloorDiv(z, ChunkSize);
            // lx and lz are the cell's position inside its chunk. Example: with ChunkSize 16, x =
            // -1 gives cx = -1 and lx = 15, so chunk 0 is rebuilt too.
            int lx = x - cx * ChunkSize, lz = z - cz * ChunkSize;
            RebuildChunkNow(cx, cz);
            // A cell on an edge also rebuilds the chunk next to that edge. A corner cell rebuilds
            // two neighbours, but not the diagonal chunk.
            if (lx == 0) RebuildChunkNow(cx - 1, cz);
            if (lx == ChunkSize - 1) RebuildChunkNow(cx + 1, cz);
            if (lz == 0) RebuildChunkNow(cx, cz - 1);
            if (lz == ChunkSize - 1) RebuildChunkNow(cx, cz + 1);
        }

        private void RebuildChunkNow(int cx, int cz)
        {
            long ck = Key2(cx, cz);
            // Only chunks already present in built are rebuilt. Others are left to the normal
            // build path.
            if (parent == null || !built.TryGetValue(ck, out var gob)) return;
            Tile t0;
            // Pode ter sido descarregado.
            if (!tiles.TryGetValue(Key2(FloorDiv(cx, 8), FloorDiv(cz, 8)), out t0) || !t0.ready) return;
            // Visibility is read before the chunk is destroyed, so a hidden chunk stays hidden
            // after the rebuild. A null entry counts as hidden.
            bool visible = gob != null && gob.GetComponent<MeshRenderer>() != null && gob.GetComponent<MeshRenderer>().enabled;
            if (gob != null) DestroyChunk(gob);
            // These entries are cleared so BuildChunk starts this key afresh.
            built.Remove(ck); foliage.Remove(ck); hiddenChunks.Remove(ck);
            ForgetChunkFade(ck);
            BuildChunk(parent, cx, cz, t0);
            // Called again after BuildChunk, so any fade entry left for this key, including one
            // the build may add, is dropped.
            ForgetChunkFade(ck);
            if (!visible && built.TryGetValue(ck, out var ng) && ng != null)
            {
                var mr = ng.GetComponent<MeshRenderer>();
                if (mr != null) mr.enabled = false;
                hiddenChunks.Add(ck);
            }
        }

        // Reconstrói todo trecho que contém uma das células dadas, e os imediatamente
        // vizinhos quando a célula encosta na borda.
        public void RebuildCells(List<Vector2Int> cells)
        {
            // The set merges chunks shared by several cells, so each chunk is rebuilt once.
            var done = new HashSet<long>();
            foreach (var p in cells)
            {
                int cx = FloorDiv(p.x, ChunkSize), cz = FloorDiv(p.y, ChunkSize);
                int lx = p.x - cx * ChunkSize, lz = p.y - cz * ChunkSize;
                done.Add(Key2(cx, cz));
                if (lx == 0) done.Add(Key2(cx - 1, cz));
                if (lx == ChunkSize - 1) done.Add(Key2(cx + 1, cz));
                if (lz == 0) done.Add(Key2(cx, cz - 1));
                if (lz == ChunkSize - 1) done.Add(Key2(cx, cz + 1));
            }
            foreach (long ck in done)
                RebuildChunkNow((int)(ck >> 32), (int)(uint)ck);
        }

        /// <summary>
        /// Only the depth dictionary is emptied. Tile heights already changed by SetDig, and built
        /// meshes, are left as they are.
        /// </summary>
        public void ClearDigs()
        {
            digs.Clear();
        }

        // ===== ENTRADA
        // Molde da entrada em voxel na altura da fundacao (y e o chao orientado).
        public static EntranceFrame FrameOf(Vector3 p, Zone z, bool open)
        {
            // The frame is measured from p, and every z offset is added to p.z. A closed entrance
            // uses one fixed frame, whatever the zone.
            float g = p.y;
            if (!open) // cidade do Anel: arco de portao de castelo
                return new EntranceFrame
                {
                    frontZ = p.z + 1.2f, doorY = g + WorldGen.FallSteep, doorH = 5.2f,
                    halfW = 1.8f, pathZ = p.z - 3.95f, statueX = WorldGen.PondR
                };
            // Open entrances pick a frame by zone. Forest, Meadow and any other zone fall to
            // default.
            switch (z) // arcadas por bioma
            {
                case Zone.Desert: // arcada baixa em pedra quente
                    return new EntranceFrame { frontZ = p.z - 3.35f, doorY = g + 1.2f, doorH = 4.4f, halfW = 1.5f,
                        pathZ = p.z - 3.4f, statueX = 6.2f };
                case Zone.Ruins: // arcada de ruina, arco pleno
                    return new EntranceFrame { frontZ = p.z + 3.25f, doorY = g, doorH = 4.2f, halfW = 1.7f,
                        pathZ = p.z - 0.6f, statueX = 7.6f };
                case Zone.Jungle: // arcada baixa em calade
                    return new EntranceFrame { frontZ = p.z - 3.25f, doorY = g + 0.1f, doorH = 3.2f, halfW = 1.3f,
                        pathZ = p.z - 3.3f, statueX = 5.4f };
                case Zone.Ice: // abrigo de neve, ombreiras escorrendo
                    return new EntranceFrame { frontZ = p.z - 0.8f, doorY = g, doorH = 4.6f, halfW = 2.4f,
                        pathZ = p.z - 1.2f, statueX = 6.2f };
                case Zone.Swamp: // portal de casca e tijolo
                    return new EntranceFrame { frontZ = p.z - 0.7f, doorY = g, doorH = 4.4f, halfW = 2.3f,
                        pathZ = p.z - 1.2f, statueX = 9.6f };
                default: // Floresta, Planicie e fallback: arcada comum
                    return new EntranceFrame { frontZ = p.z - 0.7f, doorY = g, doorH = 4.4f, halfW = 2.3f,
                        pathZ = p.z - 1.2f, statueX = PondR };
            }
        }

        private void EntranceGrandeur(Vector3 p, Zone z, bool open, Color glow)
        {
            // Everything below is placed relative to the frame and to p. This includes the arch,
            // avenue, totems, sentinels and crystals, and the frame's pathZ anchors the avenue.
            var f = FrameOf(p, z, open);
            float g = p.y, cx = p.x; // g e o chao orientado da fundacao

            // paleta por bioma (arco e pedestais escuros, plataformas claras, tons de cada zona)
            Color dark, light, torch;
            // Zones not listed share the default palette.
            switch (z)
            {
                case Zone.Desert: dark = C("c9a25c"); light = C("e0c07a"); torch = C("ffd490"); break;
                case Zone.Ice: dark = C("2e4f80"); light = C("dfefff"); torch = C("ffe7a6"); break;
                case Zone.Jungle: dark = C("1d4a25"); light = C("86926c"); torch = C("f4d26a"); break;
                case Zone.Swamp: dark = C("55584a"); light = C("6c705c"); torch = C("33362c"); break;
                case Zone.Forest: dark = C("4a4654"); light = C("8e9484"); torch = C("2a2832"); break;
                case Zone.Ruins: dark = C("6a6670"); light = C("86828e"); torch = C("3a3640"); break;
                case Zone.Meadow: dark = C("8a8278"); light = C("a49c90"); torch = C("5a544c"); break;
                default: dark = C("4a4660"); light = C("d8e6ff"); torch = C("ffe7a6"); break;
            }
            // glowSoft is the glow colour moved 45% toward white.
            Color glowSoft = Color.Lerp(glow, Color.white, 0.45f);

            // ----- o arco: dois pedestais e pedras em semicirculo, runas acesas
            float halfW = f.halfW + 1f;
            // The pillars stand halfW = frame halfW + 1 from the centre. Example with the default
            // frame: doorY = g, doorH 4.4 and halfW 2.3 give archY = g + 3.135, a pillar offset of
            // 3.3 and a keystone top at g + 6.435.
            float archY = f.doorY + f.doorH - f.halfW * 0.55f; // arco um pouco sob a almofada
            float openZ = f.frontZ - 0.5f;
            foreach (float side in new[] { -1f, 1f })
            {
                Cube(cx + side * halfW, f.doorY - 0.05f, openZ, 1f, archY - f.doorY + 0.05f, 1f, dark);
                // Three glowing strips are spaced evenly up the inner face of each pillar.
                for (int i = 0; i < 3; i++)
                    Cube(cx + side * (halfW - 0.52f), f.doorY + 0.5f + i * (archY - f.doorY - 0.6f) / 3f,
                        openZ - 0.1f, 0.06f, 0.45f, 0.5f, glow, false, true);
                Cube(cx + side * halfW, f.doorY - 0.05f, openZ, 1.4f, 0.5f, 1.4f, torch);
            }
            // The angle runs from 0 to π over ElfSpotMirror + 1 stones, so the half circle starts
            // on the right pillar and ends on the left one. Stones alternate light and dark.
            for (int k = 0; k <= ElfSpotMirror; k++) // pedras do arco em semicirculo
            {
                float a = k / (float)ElfSpotMirror * Mathf.PI;
                float sx = cx + Mathf.Cos(a) * halfW, sy = archY + Mathf.Sin(a) * halfW;
                // Every third stone carries a jewel, except the two end stones.
                bool jewel = k % 3 == 0 && k != 0 && k != ElfSpotMirror;
                Cube(sx, sy - 0.5f, openZ, 1f, 1f, 1f, k % 2 == 0 ? light : dark);
                if (jewel) Cube(sx, sy - 0.22f, openZ - 0.52f, 0.42f, 0.42f, 0.06f, glow, false, true);
                // runa acesa atras do arco
                float rx2 = cx + Mathf.Cos(a) * (halfW - 0.62f), ry2 = archY + Mathf.Sin(a) * (halfW - 0.62f);
                // Runes sit 0.62 inside the stone ring and slightly in front of it in z.
                Cube(rx2, ry2 - 0.1f, openZ - 0.2f, 0.22f, 0.22f, 0.2f, glowSoft, false, true);
            }
            // keyY is the top of the half circle, the arch height plus its radius.
            float keyY = archY + halfW;           // cume do arco (a pedra-chave)
            Cube(cx, keyY - 0.7f, openZ - 0.1f, 1.6f, 1.7f, 1.3f, light);
            Cube(cx, keyY - 0.35f, openZ - 0.8f, 0.8f, 0.8f, 0.1f, glow, false, true);
            Cube(cx, keyY - 0.15f, openZ - 0.86f, 0.36f, 0.4f, 0.06f, glowSoft, false, true);
            // ornatos em degrau sobre a pedra-chave
            for (int side = 0; side < 2; side++)
            {
                // Three stepped ornaments per side get smaller and move outward as they rise, and
                // the top one glows.
                float s = side == 0 ? -1f : 1f;
                Cube(cx + s * 1.1f, keyY + 0.6f, openZ, 0.6f, 0.9f, 0.6f, dark);
                Cube(cx + s * 1.45f, keyY + 1.3f, openZ, 0.45f, 0.8f, 0.45f, light);
                Cube(cx + s * 1.7f, keyY + 1.95f, openZ, 0.3f, 0.6f, 0.3f, glow, false, true);
            }

            // ----- avenida de lajes alternadas a partir do portico
            float slabW = z == Zone.Swamp ? 3f : 3.6f;
            // Six slabs, each 2 long, alternate dark and light. Their centres run from pathZ - 1
            // to pathZ - 11, and each is 1.92 long, which leaves a 0.08 gap between slabs.
            float totalLen = 12f, slabCount = 6;
            for (int i = 0; i < slabCount; i++)
            {
                float zz = f.pathZ - i * (totalLen / slabCount) - (totalLen / slabCount) * 0.5f;
                Cube(cx, g - WorldGen.FallSteep, zz, slabW, 0.97f, totalLen / slabCount - 0.08f, i % 2 == 0 ? dark : light, floor: true);
                // Each slab has one thin glow strip just inside each long edge and a small square
                // in its centre.
                foreach (float side in new[] { -1f, 1f }) // frisos de runa pontilhados
                    Cube(cx + side * (slabW * 0.5f - 0.18f), g + 0.07f, zz, 0.14f, 0.03f, totalLen / slabCount * 0.55f, glowSoft, false, true);
                Cube(cx, g + 0.07f, zz, 0.5f, 0.03f, 0.5f, i % 2 == 0 ? glow : glowSoft, false, true);
            }
            // pilares-totem de cada lado: runa na face, fogo e cruz no topo
            for (int row = 0; row < 3; row++)
            {
                // Three totem rows stand at pathZ - 3.4, - 7.4 and - 11.4. Each totem is set 1.1
                // beyond the slab edge: 2.9 from the axis for 3.6-wide slabs, or 2.6 in Swamp.
                float pz = f.pathZ - 3.4f - row * 4f;
                foreach (float side in new[] { -1f, 1f })
                {
                float pxo = cx + side * (slabW * 0.5f + 1.1f);
                Cube(pxo, g -0.3f, pz, 0.9f, 0.6f, 0.9f, torch, floor: true); // pedestal
                Cube(pxo, g + 0.3f, pz, 0.5f, 2.4f, 0.5f, dark, floor: true);      // haste
                Cube(pxo, g + WorldGen.FallSteep, pz - 0.26f, 0.2f, 1.2f, 0.04f, glow, false, true); // runa vertical
                Cube(pxo, g + 2.7f, pz, 0.8f, 0.25f, 0.8f, light);                      // capitel
                Cube(pxo, g + 2.95f, pz, 0.42f, 0.8f, 0.42f, glow, false, true);              // labareda
                Cube(pxo, g + 3.75f, pz, 0.2f, 0.35f, 0.2f, glowSoft, false, true);           // cruz
            }
            }

            // ----- duas sentinelas dos lados, vestidas pela identidade do bioma e vigiando a avenida
            foreach (float side in new[] { -1f, 1f })
                Sentinel(cx + side * f.statueX, g, f.pathZ - 2.2f, dark, light, torch, glow, z);

            // ----- cristais acesos fora do eixo, alem das sentinelas
            foreach (float side in new[] { -1f, 1f })
            {
                // Crystal clusters stand 2.3 further out than the sentinels, level with the first
                // totem row.
                float jx = cx + side * (f.statueX + 2.3f);
                float jz = f.pathZ - 3.4f;
                Cube(jx, g - 0.2f, jz, 0.8f, V, 0.8f, glow, false, true);
                Cube(jx + side * 0.7f, g - 0.2f, jz + 0.5f, 0.55f, 1.7f, 0.55f, glow, false, true);
                Cube(jx - side * 0.5f, g - 0.2f, jz - 0.6f, 0.45f, 1.2f, 0.45f, glowSoft, false, true);
                Cube(jx, g + 2.4f, jz, 0.4f, 0.6f, 0.4f, glowSoft, false, true);
            }
        }
        /// <summary>
        /// Stacks cubes from a pedestal up to a helmet around (x, g, z), with the front facing -z.
        /// EntranceGrandeur passes its dark, light and torch colours in as stone, stone2 and dark.
        /// </summary>
        private void Sentinel(float x, float g, float z, Color stone, Color stone2, Color dark, Color glow, Zone zn)
        {
            Cube(x, g - 0.4f, z, V, 1.2f, V, dark, floor: true);                 // pedestal escuro
            Cube(x, g + 0.8f, z, 2.2f, 0.3f, 2.2f, stone2, floor: true);          // placa da base
            Cube(x, g + 0.35f, z - 1.31f, 1.6f, 0.12f, 0.04f, glow, false, true); // runa na parede do pedestal
            // Body parts are measured from b, 1.1 above the ground. The spear parts are measured
            // from g.
            float b = g + 1.1f; // base do corpo
            Cube(x, b, z + 0.1f, 1.9f, WorldGen.FallSteep, 1.4f, stone, floor: true);   // pelvis
            Cube(x, b + WorldGen.FallSteep, z + 0.1f, 1.6f, 1.4f, 1.2f, stone2, floor: true);       // torso
            Cube(x, b + WorldGen.FallSteep, z - 0.52f, 0.12f, 1.3f, 0.06f, dark);      // placa central do torso
            Cube(x, b + 2.3f, z + 0.1f, 1.7f, 1.4f, 1.1f, stone);      // ombreiras
            // Shoulders, arms and hands are mirrored. Swamp adds horns and Ice adds a plate on
            // each shoulder.
            foreach (float s in new[] { -1f, 1f })
            {
                Cube(x + s * 1f, b + 3.1f, z + 0.1f, 0.8f, 0.6f, 1.2f, stone2);    // ombro
                Cube(x + s * 1.15f, b + 3.55f, z + 0.1f, 0.5f, 0.3f, WorldGen.FallSteep, stone);  // pauldron
                Cube(x + s * 0.75f, b + 2f, z - 0.35f, 0.45f, 1.2f, 0.45f, stone); // braco
                Cube(x + s * 0.32f, b + 1.85f, z - 0.75f, 0.5f, 0.4f, 0.4f, stone2); // maozinha
                if (zn == Zone.Swamp) // chifres no pantano
                {
                    Cube(x + s * 1f, b + 3.7f, z + 0.1f, 0.18f, 0.35f, 0.18f, C("d8cfe0"));
                    Cube(x + s * 1f, b + 4.05f, z + 0.1f, 0.7f, 0.22f, 0.7f, glow, false, true);
                }
                if (zn == Zone.Ice) // placa de neve sobre o ombro
                    Cube(x + s * 1f, b + 3.7f, z + 0.1f, 0.85f, 0.12f, 1.25f, C("ffffff"));
            }
            Cube(x, b + 3.7f, z + 0.15f, 1.1f, 1.3f, 1.1f, stone2);    // pescoco
            Cube(x, b + 5f, z + 0.25f, 0.7f, 0.35f, 0.7f, stone);       // capacete
            Cube(x, b + 3.85f, z - 0.42f, 0.74f, 0.85f, 0.06f, C("000000")); // viseira
            foreach (float vs in new[] { -0.17f, 0.17f })
                Cube(x + vs, b + 4.25f, z - 0.47f, 0.14f, 0.09f, 0.04f, glow, false, true); // frestas dos olhos
            Cube(x, g + 1.1f, z - 0.95f, 0.36f, 1.9f, 0.14f, C("241f1f")); // lanca rente ao flanco
            Cube(x, g + 1.1f, z - 1.03f, 0.08f, 1.6f, 0.04f, glow, false, true);  // fio da runa
            Cube(x, g + 3f, z - 0.95f, 1.2f, 0.18f, 0.28f, C("d9b75a"));   // guarda dourada da lanca
            Cube(x, g + 3.18f, z - 0.95f, 0.16f, 0.5f, 0.16f, dark);
            Cube(x, g + 3.68f, z - 0.95f, 0.28f, 0.28f, 0.28f, glow, false, true);
        }

        public float StampedHeight(float x, float z)
        {
            // Terrain height with stamps applied, whereas the fall helpers below read RawHeight
            // without them.
            return ApplyStamps(x, z, RawHeight(x, z));
        }

        private float FallH(Vector2 p)
        {
            return RawHeight(p.x, p.y);
        }

        private static Vector2 FallRot(Vector2 v, float deg)
        {
            // Rotates counter-clockwise by deg degrees. Example: (1, 0) rotated by 90 gives about
            // (0, 1).
            float r = deg * Mathf.Deg2Rad, c = Mathf.Cos(r), s = Mathf.Sin(r);
            return new Vector2(v.x * c - v.y * s, v.x * s + v.y * c);
        }

        private static float FallRnd(Vector2 p, int salt)
        {
            // The point is rounded to a half-unit grid, and the low 24 bits of the hash are
            // divided by 2^24 to give a value in [0, 1). Example: (1.2, 3.4) hashes as (2, 7).
            return (Hash(Mathf.RoundToInt(p.x * 2f), Mathf.RoundToInt(p.y * 2f), salt) & 0xFFFFFF) / 16777216f;
        }

        /// <summary>
        /// Simulates a horizontal launch at speed v0 along d from height y0, then slides downhill.
        /// It returns the ground height at the resting point, or 1 over water.
        /// </summary>
        private float FallFoot(Vector2 from, float y0, Vector2 d, float v0, out Vector2 foot, out bool water)
        {
            water = false;
            float s = 0f;
            for (; s < 220f; s += 0.5f)
            {
                // Time is distance over v0, and the drop is 4.9 t², half of 9.8. Example: with v0
                // = 10, at s = 10 the body has fallen 4.9.
                float t = s / v0, y = y0 - 4.9f * t * t;
                float h = FallH(from + d * s);
                // Ground below 1.2 counts as water once the body is at or under 1.3. Otherwise it
                // lands when it comes within 0.3 of the ground.
                if (h < 1.2f) { if (y <= 1.3f) { water = true; break; } }
                else if (y <= h + 0.3f) break;
            }
            // After landing, it slides 1 unit at a time for at most 260 steps while the ground 3
            // units ahead is lower by at least V + 0.1. Water ends the slide.
            for (int i = 0; i < 260 && !water; i++)
            {
                float h = FallH(from + d * s), h2 = FallH(from + d * (s + 3f));
                if (h < 1.2f) { water = true; break; }
                if (h - h2 < V + 0.1f) break;
                s += 1f;
            }
            foot = from + d * s;
            // If the flight found no ground within 220, the foot is placed there. Land heights are
            // never reported below 1.
            return water ? 1f : Mathf.Max(FallH(foot), 1f);
        }

        /// <summary>
        /// Rejects p when a circle of radius r plus each feature's margin would touch a road, a
        /// train keep, a shrine, a world boss, the boss, the port, the hero sword, a lot, or a city
        /// (the last only when elf is false). Inside the elf city it adds further checks.
        /// </summary>
        private bool FallKeepOk(Vector2 p, float r, bool elf)
        {
            if (RoadDist(p.x, p.y) < r + 4f) return false;
            if (TrainKeep(p.x, p.y)) return false;
            // All distance tests compare squared values, so no square root is taken.
            if (!elf) foreach (var c in Cities) { var dd = c - p; if (dd.sqrMagnitude < (420f + r) * (420f + r)) return false; }
            for (int i = 0; i < shrineList.Count; i++)
            {
                float ex = shrineList[i].x - p.x, ez = shrineList[i].z - p.y, rr = r + WorldGen.ElfFloor;
                if (ex * ex + ez * ez < rr * rr) return false;
            }
            foreach (var wb in worldBosses)
            {
                float bx = wb.pos.x - p.x, bz = wb.pos.z - p.y, br = r + 30f;
                if (bx * bx + bz * bz < br * br) return false;
            }
            { float bx = bossPos.x - p.x, bz = bossPos.z - p.y, br = WorldGen.CapitalWall + r;
              // Around the boss, the clearance is CapitalWall plus r.
              if (bx * bx + bz * bz < br * br) return false; }
            { var dd = PortPos - p; if (dd.sqrMagnitude < (40f + r) * (40f + r)) return false; }
            if (hasHeroSword)
            {
                float sx = HeroSword.x - p.x, sz = HeroSword.z - p.y, rr = 44f + r;
                if (sx * sx + sz * sz < rr * rr) return false;
            }
            foreach (var l in lots)
            {
                float lx = l.x - p.x, lz = l.z - p.y, rr = 20f + r;
                if (lx * lx + lz * lz < rr * rr) return false;
            }
            if (elf && InElfCity(p.x, p.y))
            {
                // For road segments the distance to the line is used, and it must exceed r + 2.
                // Ponds and plazas add their own stored radius to r.
                if (!ElfSolidFree(p.x, p.y, r)) return false;
                foreach (var sg in elfRoadSegs)                 // so a linha da estrada conta -- nao a placa
                    if (SegDist2(p, new Vector2(sg.x, sg.y), new Vector2(sg.z, sg.w)) < (r + 2f) * (r + 2f)) return false;
                foreach (var pd in elfPonds)
                {
                    float px = pd.x - p.x, pz = pd.z - p.y, pr = pd.w + r + 1.5f;
                    if (px * px + pz * pz < pr * pr) return false;
                }
                foreach (var fp in elfPlazaFountains)
                {
                    float fx = fp.x - p.x, fz = fp.z - p.y, fr = 8f + r;
                    if (fx * fx + fz * fz < fr * fr) return false;
                }
                foreach (var pz in elfPlazas)
                {
                    float px = pz.x - p.x, pzz = pz.y - p.y, pr = pz.z + r;
                    if (px * px + pzz * pzz < pr * pr) return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Walks downhill from start in 2.5 steps and returns the points visited. reached is true
        /// only when ground under 0.95 is found.
        /// </summary>
        private List<Vector2> FallWalk(Vector2 start, Vector2 heading, float maxLen, bool elf, out bool reached)
        {
            var pts = new List<Vector2> { start };
            reached = false;
            Vector2 goal = start;
            bool hasGoal = false;
            // Rings of 24 directions, 15° apart, are searched every 6 units out to CapitalWall.
            // The first ring with a point under FallSteep sets goal to the point best aligned with
            // heading.
            for (float rad = 6f; rad <= WorldGen.CapitalWall && !hasGoal; rad += 6f)
            {
                // Starting at -2 lets any candidate win, even one pointing against heading.
                float best = -2f;
                for (int i = 0; i < 24; i++)
                {
                    var dir = FallRot(Vector2.right, i * 15f);
                    var q = start + dir * rad;
                    if (FallH(q) >= WorldGen.FallSteep) continue;
                    float dot = Vector2.Dot(dir, heading);
                    if (dot > best) { best = dot; goal = q; hasGoal = true; }
                }
            }
            // A start that is already low returns at once, with just the start point.
            if (FallH(start) < 0.95f) { reached = true; return pts; }
            Vector2 cur = start, cdir = heading;
            float curH = FallH(cur);
            int plateau = 0;
            for (float travel = 0f; travel < maxLen; travel += 2.5f)
            {
                // The walk steers toward goal when there is one. Otherwise it keeps its current
                // direction.
                Vector2 want = (hasGoal && (goal - cur).sqrMagnitude > 0.01f) ? (goal - cur).normalized : cdir;
                var pick = want;
                float bestScore = float.MaxValue;
                for (int i = -3; i <= 3; i++)
                {
                    // Seven candidates span ±60° in 20° steps. The score is the height ahead plus
                    // 0.12 per step of turn, plus 3 when the candidate turns away from the current
                    // direction (dot under 0.2).
                    var dd = FallRot(want, i * 20f);
                    float s = FallH(cur + dd * 2.5f) + Mathf.Abs(i) * 0.12f + (Vector2.Dot(dd, cdir) < 0.2f ? 3f : 0f);
                    if (s < bestScore) { bestScore = s; pick = dd; }
                }
                var next = cur + pick * 2.5f;
                float nh = FallH(next);
                // Reaching low ground appends that point and ends the walk as reached.
                if (nh < 0.95f) // terreno baixo: fim do caminho
                {
                    pts.Add(next); reached = true; break;
                }
                // Keep-out and climb stops do not add the rejected point.
                if (!FallKeepOk(next, 2.5f, elf)) break;
                // curH holds the lowest height so far, so climbs are measured from it. Example:
                // from curH 5 with a goal, 6.4 passes and 6.6 stops the walk.
                if (nh > curH + (hasGoal ? 1.5f : 0.3f)) break;
                if (!hasGoal)
                {
                    // Without a goal, three steps in a row that do not drop by 0.06 end the walk,
                    // and the third point is kept.
                    if (nh > curH - 0.06f) { if (++plateau >= 3) { pts.Add(next); break; } }
                    else plateau = 0;
                }
                pts.Add(next);
                // The walk also ends without reaching low ground once maxLen is used up.
                cur = next; cdir = pick; curH = Mathf.Min(curH, nh);
            }
            return pts;
        }
    }
}
